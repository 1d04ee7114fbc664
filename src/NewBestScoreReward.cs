/*
 * After a delay, shows the best-score reward popup and swings two gyros open, then closes them,
 * unless an after-game reward prompt is ready.
 */
using UnityEngine;
using System.Collections;
using static SQ.API;

public class NewBestScoreReward : MonoBehaviour
{	
	public MicroPopupHandler microPopupReward;
	public GameObject panelReward;

	public TweenRotation leftGyro;
	public TweenRotation rightGyro;

	public void StartRewardAnimation(float wait)
	{
		StartCoroutine(StartRewardAnimation_CR(wait));
	}

	IEnumerator StartRewardAnimation_CR(float wait)
	{
		yield return new WaitForSeconds(wait);
		// The check runs after the delay, so the handler's state at that moment decides; an
		// AfterGameRewardHandler must exist in the scene.
		if(FindObjectOfType<AfterGameRewardHandler>().isReadyToAsk == false)
		{
			microPopupReward.PopChoosenPopup(panelReward, false, 0F);
			Debug.Log ("Wait duration after opening:"+microPopupReward.GetComponent<TweenPosition>().duration);
			yield return new WaitForSeconds(microPopupReward.GetComponent<TweenPosition>().duration);
			
			Debug.Log ("Opening Gyros");
			leftGyro.PlayForward();
			rightGyro.PlayForward();
			// Gyros stay open 1.8 seconds, then the popup closes and both tweens play backwards.
			yield return new WaitForSeconds(1.8F);
			
			Debug.Log ("Closing popup and gyros");
			microPopupReward.ClosePopup();
			leftGyro.PlayReverse();
			rightGyro.PlayReverse();
		}
	}
}
