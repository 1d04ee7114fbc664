/*
 * In HD mode, doubles the from and to positions of every TweenPosition on the object. Do is
 * public, and each further call doubles them again.
 */
using UnityEngine;

public class TweenPositionHD : MonoBehaviour
{
	private TweenPosition[] tweens;

	private TweenPosition tween;

	private void Awake()
	{
		this.Do();
	}

	public void Do()
	{
		if (AMTools.isHD)
		{
			this.tweens = base.GetComponents<TweenPosition>();
			for (int i = 0; i < this.tweens.Length; i++)
			{
				this.tween = this.tweens[i];
				this.tween.from = this.tween.from * 2f;
				this.tween.to = this.tween.to * 2f;
			}
		}
	}
}
