/*
 * In HD mode, doubles the clip offset, clip region and edge softness of the UIPanel on the same
 * object once, at Awake.
 */
using UnityEngine;

public class ClippingHD : MonoBehaviour
{
	private UIPanel panel;

	private void Awake()
	{
		if (AMTools.isHD)
		{
			this.panel = base.GetComponent<UIPanel>();
			this.panel.clipOffset = this.panel.clipOffset * 2f;
			this.panel.baseClipRegion = this.panel.baseClipRegion * 2f;
			this.panel.clipSoftness = this.panel.clipSoftness * 2f;
		}
	}
}
