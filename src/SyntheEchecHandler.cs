/*
 * Shows exactly one of three result panels, chosen by the level type, the zero-fault flag and
 * whether the freeze bonus is unlocked.
 */
using UnityEngine;

public class SyntheEchecHandler : MonoBehaviour{

	public GameObject normalSynthe, zeroFauteSynthe, noBonusSynthe;
	
	/// <summary>
	/// The zero-fault flag matters only for Zero levels; on other levels a locked freeze shows the
	/// no-bonus panel, otherwise the normal one.
	/// </summary>
	public void UpdateSynthe(bool zeroFaute)
	{
		//Cas : Sans bonus
		if(GameStatus.level.typeLevel == Level.TypeLevel.Zero)
		{			
			//Cas : Push A
			if(zeroFaute)
			{
				normalSynthe.SetActive(false);
				zeroFauteSynthe.SetActive(true);
				noBonusSynthe.SetActive(false);
			}
			//Cas : Push rien
			else
			{
				normalSynthe.SetActive(true);
				zeroFauteSynthe.SetActive(false);
				noBonusSynthe.SetActive(false);
			}
		}
		//Cas : Avec bonus
		else
		{
			//Cas : Sans FREEZE
			if(!BonusHandler.isFreezeUnlocked)
			{
				normalSynthe.SetActive(false);
				zeroFauteSynthe.SetActive(false);
				noBonusSynthe.SetActive(true);
			}
			else
			{
				normalSynthe.SetActive(true);
				zeroFauteSynthe.SetActive(false);
				noBonusSynthe.SetActive(false);
			}
		}
	}
}
