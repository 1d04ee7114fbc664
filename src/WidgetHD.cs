/*
 * In HD mode, doubles the UIWidget's width and height once, at Awake.
 */
using UnityEngine;

public class WidgetHD : MonoBehaviour
{
	private UIWidget widget;

	private void Awake()
	{
		if (AMTools.isHD)
		{
			this.widget = base.GetComponent<UIWidget>();
			this.widget.width = this.widget.width * 2;
			this.widget.height = this.widget.height * 2;
		}
	}
}
