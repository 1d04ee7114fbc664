/*
 * Plays a reward popup with a gyro animation at most once per universe number, persisting the
 * highest universe already rewarded in PlayerPrefs so the reward is not repeated across sessions.
 */
using UnityEngine;
using System.Collections;
using static SQ.API;

public class BarrageReward : MonoBehaviour
{	
	public MicroPopupHandler microPopupReward;
	public GameObject panelReward;
	public TweenPosition Gyros;
	
	/// <summary>
	/// The first read stores -1, so universe 0 is the lowest that can be rewarded; the setter is
	/// only reached with a value above the stored one, so the stored number only grows.
	/// </summary>
	int lastNumUniverseRewarded
	{
		get
		{
			if(!PlayerPrefs.HasKey("lastNumUniverseRewarded"))
			{
				PlayerPrefs.SetInt ("lastNumUniverseRewarded", -1);
			}
			return PlayerPrefs.GetInt("lastNumUniverseRewarded");
		}
		set
		{
			PlayerPrefs.SetInt("lastNumUniverseRewarded", value);
		}
	}

	/// <summary>
	/// With the default of -2 the check always fails, since the stored value never drops below -1.
	/// For example, a stored 3 lets 4 play and skips 2.
	/// </summary>
	public void StartRewardAnimation(int numUniverse = -2)
	{
		if(numUniverse > lastNumUniverseRewarded)
		{
			lastNumUniverseRewarded = numUniverse;
			StartCoroutine(StartRewardAnimation_CR(0F));
		}
	}

	IEnumerator StartRewardAnimation_CR(float wait)
	{
		yield return new WaitForSeconds(wait);
		microPopupReward.PopChoosenPopup(panelReward, false, 0F);
		Gyros.ResetToBeginning();
		Debug.Log ("Wait duration after opening:"+microPopupReward.GetComponent<TweenPosition>().duration);
		// Waits for the popup's opening tween, so the gyros start only after the panel is fully
		// shown; they are not reversed when the popup closes.
		yield return new WaitForSeconds(microPopupReward.GetComponent<TweenPosition>().duration);
		Gyros.PlayForward();
		yield return new WaitForSeconds(4F);
		Debug.Log ("Closing popup and gyros");
		microPopupReward.ClosePopup();
	}
}
