/*
 * In HD mode, doubles a UISprite's width, height or both once, at Awake.
 */
using UnityEngine;

public class SlicedHD : MonoBehaviour
{
	public SlicedHD.Side side;

	private void Awake()
	{
		if (AMTools.isHD)
		{
			UISprite sprite = base.GetComponent<UISprite>();
			if (this.side == SlicedHD.Side.Both)
			{
				sprite.width = sprite.width * 2;
				sprite.height = sprite.height * 2;
			}
			else if (this.side == SlicedHD.Side.Horizontal)
			{
				sprite.width = sprite.width * 2;
			}
			else
			{
				sprite.height = sprite.height * 2;
			}
		}
	}

	public enum Side
	{
		Both,
		Horizontal,
		Vertical
	}
}
