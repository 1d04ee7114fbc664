/*
 * In HD mode, doubles a UIAnchor's relative and pixel offsets on one or both axes and then enables
 * the anchor. An instance with children unset does this for itself in Awake and then for each
 * dependant in its list that has children set. Instances with children set skip their own Awake
 * work, so they are doubled only through a root that lists them.
 */
using UnityEngine;

public class AnchorHD : MonoBehaviour
{
	public AnchorHD[] anchorsDependant;

	public bool children;

	private UIAnchor anchor;

	public AnchorHD.Side side;

	private void Awake()
	{
		if (AMTools.isHD && !this.children)
		{
			this.RepositionNow();
			AnchorHD[] anchorHDArray = this.anchorsDependant;
			for (int i = 0; i < anchorHDArray.Length; i++)
			{
				AnchorHD anchorHD = anchorHDArray[i];
				if (anchorHD.children)
				{
					anchorHD.RepositionNow();
				}
			}
		}
	}

	/// <summary>
	/// Both scales whole vectors, so a pixelOffset of (10, -4) becomes (20, -8); Horizontal and
	/// Vertical scale only x or only y. The anchor is enabled last, after its offsets are written.
	/// </summary>
	public void RepositionNow()
	{
		Debug.Log(string.Concat("Repositioning ", base.name));
		this.anchor = base.GetComponent<UIAnchor>();
		if (this.side == AnchorHD.Side.Both)
		{
			this.anchor.relativeOffset = this.anchor.relativeOffset * 2f;
			this.anchor.pixelOffset = this.anchor.pixelOffset * 2f;
		}
		else if (this.side == AnchorHD.Side.Horizontal)
		{
			this.anchor.relativeOffset.x = this.anchor.relativeOffset.x * 2f;
			this.anchor.pixelOffset.x = this.anchor.pixelOffset.x * 2f;
		}
		else if (this.side == AnchorHD.Side.Vertical)
		{
			this.anchor.relativeOffset.y = this.anchor.relativeOffset.y * 2f;
			this.anchor.pixelOffset.y = this.anchor.pixelOffset.y * 2f;
		}
		this.anchor.enabled = true;
	}

	public enum Side
	{
		Both,
		Vertical,
		Horizontal
	}
}
