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
		// Height goes into the region's width slot and width into its height slot, in screen
		// pixels.
		base.transform.GetComponent<UIPanel>().baseClipRegion = new Vector4(0f, 0f, (float)Screen.height, (float)Screen.width);
	}
}
