/*
 * In HD mode, doubles the UIStretch border padding once, at Awake.
 */
using UnityEngine;

public class StretchHD : MonoBehaviour
{
	private UIStretch stretch;

	private void Awake()
	{
		if (AMTools.isHD)
		{
			this.stretch = base.GetComponent<UIStretch>();
			this.stretch.borderPadding = this.stretch.borderPadding * 2f;
		}
	}
}
