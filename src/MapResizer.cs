using UnityEngine;

public class MapResizer : MonoBehaviour
{
	public int minHeight;

	public float ratio;

	private void Awake()
	{
		// The region takes the screen's width and height, in screen pixels.
		transform.GetComponent<UIPanel>().baseClipRegion = new Vector4(0f, 0f, Screen.width, Screen.height);
	}
}
