/*
 * In HD mode, doubles a UILabel's font size and, depending on its overflow mode, its box. The
 * resulting font size is saved so that RestoreLabelSize can set the label back to it later.
 */
using UnityEngine;

public class HDFont : MonoBehaviour
{
	public Vector2 customDistanceEffect;

	private int saveSize;

	private UILabel label;

	private void Awake()
	{
		this.label = base.GetComponent<UILabel>();
		if (AMTools.isHD)
		{
			// ResizeFreely doubles only the font size, ResizeHeight also doubles the width but not
			// the height, and ShrinkContent and ClampContent double width, height and font size.
			if (this.label.overflowMethod == UILabel.Overflow.ResizeFreely)
			{
				this.label.fontSize = this.label.fontSize * 2;
			}
			else if (this.label.overflowMethod == UILabel.Overflow.ShrinkContent)
			{
				this.label.width = this.label.width * 2;
				this.label.height = this.label.height * 2;
				this.label.fontSize = this.label.fontSize * 2;
			}
			else if (this.label.overflowMethod == UILabel.Overflow.ResizeHeight)
			{
				this.label.width = this.label.width * 2;
				this.label.fontSize = this.label.fontSize * 2;
			}
			else if (this.label.overflowMethod == UILabel.Overflow.ClampContent)
			{
				this.label.width = this.label.width * 2;
				this.label.height = this.label.height * 2;
				this.label.fontSize = this.label.fontSize * 2;
			}
			if (this.label.effectStyle != UILabel.Effect.None)
			{
				// The distance comes from customDistanceEffect, not the label's current value, so
				// (1, 1) yields (2, 2).
				this.label.effectDistance = this.customDistanceEffect * 2f;
			}
		}
		// Also saved in SD mode, where it is the unchanged size.
		this.saveSize = this.label.fontSize;
	}

	/// <summary>
	/// The text is reprocessed only when the size actually differs.
	/// </summary>
	public void RestoreLabelSize()
	{
		if (this.label.fontSize != this.saveSize)
		{
			this.label.fontSize = this.saveSize;
			this.label.ProcessText();
		}
	}
}
