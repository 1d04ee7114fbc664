/*
 * Static hub: PerturbateurFire raises OnPerturbateur for any subscribers. PlayerPrefs keys made of
 * perturbateur_ plus a name record which perturbateurs were already met.
 */
using UnityEngine;

public class PerturbateurHandler : MonoBehaviour {

	public delegate void OnPerturbateurDelegate();

	public static event OnPerturbateurDelegate OnPerturbateur;

	public static void PerturbateurFire(){

		if(OnPerturbateur != null){
			OnPerturbateur();
		}
	}

	/// <summary>
	/// The first query for an unknown name stores 0 and returns false; any nonzero stored value
	/// counts as met.
	/// </summary>
	public static bool HasAlreadyEnconterThisPerturbateur(string name){
		if(PlayerPrefs.HasKey("perturbateur_"+name)){
			return PlayerPrefs.GetInt("perturbateur_"+name)==0?false:true;
		}else{
			PlayerPrefs.SetInt("perturbateur_"+name,0);
			return false;
		}
	}

	public static void SetThisPerturbateurToAlreadyEncounter(string name){
		PlayerPrefs.SetInt("perturbateur_"+name,1);
	}
}
