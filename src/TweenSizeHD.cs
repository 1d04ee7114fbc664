/*
 * In HD mode, doubles the from and to values of the object's TweenWidth, TweenHeight or both, as
 * chosen by Resize, once at Awake.
 */
using UnityEngine;

public class TweenSizeHD : MonoBehaviour
{
	public TweenSizeHD.TypeResize Resize;

	private TweenWidth tweenWidth;

	private TweenHeight tweenHeight;

	private void Awake()
	{
		if (AMTools.isHD)
		{
			this.tweenWidth = base.GetComponent<TweenWidth>();
			this.tweenHeight = base.GetComponent<TweenHeight>();
			if (this.Resize == TweenSizeHD.TypeResize.Both)
			{
				// Values are integers, so a width tween from 120 to 240 becomes 240 to 480; each
				// tween that the chosen mode touches must exist on the object.
				this.tweenWidth.from = this.tweenWidth.from * 2;
				this.tweenWidth.to = this.tweenWidth.to * 2;
				this.tweenHeight.from = this.tweenHeight.from * 2;
				this.tweenHeight.to = this.tweenHeight.to * 2;
			}
			else if (this.Resize == TweenSizeHD.TypeResize.Height)
			{
				this.tweenHeight.from = this.tweenHeight.from * 2;
				this.tweenHeight.to = this.tweenHeight.to * 2;
			}
			else if (this.Resize == TweenSizeHD.TypeResize.Width)
			{
				this.tweenWidth.from = this.tweenWidth.from * 2;
				this.tweenWidth.to = this.tweenWidth.to * 2;
			}
		}
	}

	public enum TypeResize
	{
		Both,
		Width,
		Height
	}
}
