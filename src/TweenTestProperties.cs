/*
 * Rewinds and replays every tweener on this object whose group equals targetGroup.
 */
using UnityEngine;


public class TweenTestProperties : MonoBehaviour
{
	public int targetGroup;

	public void LaunchTween(){
		foreach(UITweener tween in GetComponents<UITweener>()){
			if(tween.tweenGroup == targetGroup){
				tween.ResetToBeginning();
				tween.PlayForward();
			}
		}
	}
}
