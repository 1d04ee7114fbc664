using UnityEngine;

namespace FenreTorCore
{
	/// <summary>
	/// Drives the tweens of one object by group, as the answer buttons need.
	/// </summary>
	public class TweenEndEventTool : MonoBehaviour
	{
		/// <summary>
		/// Stops every tween of the object; toStart puts each back on its first value.
		/// </summary>
		public void CutTweens(bool toStart)
		{
			foreach (UITweener tween in GetComponents<UITweener>())
			{
				if (toStart)
					tween.Sample(0f, true);
				tween.enabled = false;
			}
		}

		public void PlayTweenGroup(int group)
		{
			foreach (UITweener tween in GetComponents<UITweener>())
			{
				if (tween.tweenGroup == group)
				{
					tween.ResetToBeginning();
					tween.PlayForward();
				}
			}
		}
	}
}
