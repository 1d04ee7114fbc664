/*
 * Tracks tutorial steps in PlayerPrefs under "tutoStep" plus the step, where any nonzero value
 * means cleared. A step with no key is stored as 0 and reported as not cleared. The int and string
 * overloads share keys, so step 3 and "3" match.
 */
using UnityEngine;

public static class TutoHandler
{

	public static bool debugFullTuto = false;

	public static bool TutoStepIsCleared(int step)
	{
		if(PlayerPrefs.HasKey("tutoStep"+step.ToString())){
			return PlayerPrefs.GetInt("tutoStep"+step.ToString()) == 0 ? false : true;
		}
		else{
			PlayerPrefs.SetInt("tutoStep"+step.ToString(), 0);
			return false;
		}
	}
	public static bool TutoStepIsCleared(string step)
	{
		// On a DLC decor, every named step counts as cleared without touching PlayerPrefs.
		if(GameStatus.isOnDLCDecor){
			return true;
		}
		
		if(PlayerPrefs.HasKey("tutoStep"+step.ToString())){
			return PlayerPrefs.GetInt("tutoStep"+step.ToString()) == 0 ? false : true;
		}
		else{
			PlayerPrefs.SetInt("tutoStep"+step.ToString(), 0);
			return false;
		}
	}

	public static void ClearStep(int step)
	{
		PlayerPrefs.SetInt("tutoStep"+step.ToString(), 1);
	}
	
	public static void ClearStep(string step)
	{
		PlayerPrefs.SetInt("tutoStep"+step.ToString(), 1);
	}
}
