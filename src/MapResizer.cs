using System.Runtime.CompilerServices;
using UnityEngine;

public class MapResizer : MonoBehaviour
{
	public int minHeight;

	public float ratio;

	public MapResizer()
	{
	}

	private void Awake()
	{
		// The region takes the screen's width and height, in screen pixels.
		base.transform.GetComponent<UIPanel>().baseClipRegion = new Vector4(0f, 0f, (float)Screen.width, (float)Screen.height);
	}
}
