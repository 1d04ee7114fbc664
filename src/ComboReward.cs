/*
 * After a caller-chosen delay, pops the reward panel, keeps it up for its opening tween plus 0.3
 * seconds, then closes it.
 */
using UnityEngine;
using System.Collections;
using static SQ.API;

public class ComboReward : MonoBehaviour
{	
	public MicroPopupHandler microPopupReward;
	public GameObject panelReward;

	public void StartRewardAnimation(float wait)
	{
		StartCoroutine(StartRewardAnimation_CR(wait));
	}

	IEnumerator StartRewardAnimation_CR(float wait)
	{
		yield return new WaitForSeconds(wait);
		microPopupReward.PopChoosenPopup(panelReward, false, 0F);
		Debug.Log ("Wait duration after opening:"+microPopupReward.GetComponent<TweenPosition>().duration);
		// The 0.3 second wait on the next line is the only time the panel stays fully open before
		// closing.
		yield return new WaitForSeconds(microPopupReward.GetComponent<TweenPosition>().duration);
		yield return new WaitForSeconds(0.3F);
		Debug.Log ("Closing popup and gyros");
		microPopupReward.ClosePopup();
	}
}
