/*
 * Static front for the freeze and slow bonuses, driving the Freezer and Cooler components that
 * Awake finds on the same object. Awake must run before any static member is used, because every
 * one of them reads those two fields. Freeze and Cool each check that neither effect is active and
 * that stock remains. They then count the use, decrement the stock, write it to the Players table,
 * refresh the HUD, start the effect and raise the matching event.
 */
using UnityEngine;

public class BonusHandler : MonoBehaviour {

	public delegate void OnSlowDelegate ();
	public static event OnSlowDelegate OnSlow;

	public delegate void OnFreezeDelegate ();
	public static event OnFreezeDelegate OnFreeze;

	/// <summary>
	/// Shared by every static member and set only in Awake.
	/// </summary>
	static Freezer freezer;
	static Cooler cooler;
	public enum bonusType {
		freeze,
		slow
	};
	public BonusHandler(){
	}

	public static bool isFrozen{
		get{ return freezer.isFrozen; }
	}
	public static bool isSlowed{
		get{ return cooler.isCoolen; }
	}

	public static float levelWhereYouUnlockSlow = 8;
	public static float levelWhereYouUnlockFreeze = 9;

	public static bool isSlowUnlocked{
		get{ 
			GameStatus.biggestLevel=0;
			if(GameStatus.biggestLevel>=levelWhereYouUnlockSlow){
				return true;
			}else{
				return false;
			}
		}
	}
	public static bool isFreezeUnlocked{
		get{ 
			GameStatus.biggestLevel=0;
			if(GameStatus.biggestLevel>=levelWhereYouUnlockFreeze){
				return true;
			}else{
				return false;
			}
		}
	}

	void Awake(){
		freezer = GetComponent<Freezer> ();
		cooler = GetComponent<Cooler> ();
	}
	
	static void SlowFire(){
		if (OnSlow != null) {
			OnSlow (); // if there are subscribers, fire the event
		}
	}
	static void FreezeFire(){
		if (OnFreeze != null) {
			OnFreeze (); // if there are subscribers, fire the event
		}
	}

	static void UseBonusAction(){
		// Keeps a running count of bonus uses across sessions, starting at 1 on first use.
		if (!PlayerPrefs.HasKey ("BonusUsed")) {
			PlayerPrefs.SetInt ("BonusUsed", 1);
		} else {
			PlayerPrefs.SetInt ("BonusUsed", PlayerPrefs.GetInt ("BonusUsed") + 1);
		}
	}

	public static void UnFreeze(){
		if (freezer.isFrozen) {
			freezer.UnFreeze ();
		}
	}
	public void Freeze_NonStatic(){
		Freeze ();
	}
	public static void Freeze(){
		if (!freezer.isFrozen && !cooler.isCoolen && GameStatus.nbFreeze>0) {
			UseBonusAction ();
			GameStatus.nbFreeze--; 
			DatabaseHandler.database.UpdateTable ("Players", new System.Collections.Generic.List<SQLiteAPIData>{
				new SQLiteAPIData("freeze", GameStatus.nbFreeze)
			},"1");
			HUDMajValue.UpdateTxtAll ();
			// A negative time makes the freeze wait for UnFreeze instead of ending on a timer.
			freezer.FreezeGame (-1f);
			FreezeFire ();
		}else if(GameStatus.nbFreeze<=0){
			Debug.LogError("Error : Not enought Freeze : "+GameStatus.nbFreeze);	
		}else if(freezer.isFrozen){
			Debug.LogError("Error : Already frozen");	
		}else if(cooler.isCoolen){
			Debug.LogError("Error : Can't frooze, Already slowed");		
		}
	}
	public static void UnCool(){
		cooler.UnCool ();
	}
	public void Cool_NonStatic(){
		Cool ();
	}
	public static void Cool(){
		if (!cooler.isCoolen && !freezer.isFrozen && GameStatus.nbSlow>0) {
            UseBonusAction ();
			GameStatus.nbSlow--; 
			DatabaseHandler.database.UpdateTable ("Players", new System.Collections.Generic.List<SQLiteAPIData>{
				new SQLiteAPIData("slow", GameStatus.nbSlow)
			},"1");
			HUDMajValue.UpdateTxtAll ();
			// Sets timeScale to 0.3 and waits 6 × 0.3 = 1.8 scaled seconds, which is about 6 real
			// seconds at that scale.
			cooler.CoolGame (.3f, 6f);
			SlowFire ();
		}else if(GameStatus.nbSlow<=0){
			Debug.LogError("Error : Not enought Slow : "+GameStatus.nbSlow);	
		}else if(freezer.isFrozen){
			Debug.LogError("Error : Can't slow, Already frozen");	
		}else if(cooler.isCoolen){
			Debug.LogError("Error : Already slowed");		
		}
	}
}
