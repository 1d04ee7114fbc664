/*
 * Slows the game by setting Time.timeScale and both music pitches to ratio. A coroutine then calls
 * UnCool after time × ratio scaled seconds.
 */
using UnityEngine;
using System.Collections;
public class Cooler : MonoBehaviour {

	[HideInInspector]
	public bool needUnCool=false;
	[HideInInspector]
	public bool isCoolen=false;
	public ChronoScript chrono;

	public AudioSource  gameplaySourceAudio;
	public AudioSource  gameplaySecondSource;


	public float ratioStop= .5f;
	public float timeStop= 4.0f;


	public Cooler(){
	}
	public void CoolGame(float ratio = -1, float time = 4){
		// A ratio of zero or less falls back to ratioStop.
		if (ratio <= 0) {
			StartCoroutine(CoolGame_CR(ratioStop, time));
		} else {
			StartCoroutine (CoolGame_CR (ratio, time));

		}
	}

	public IEnumerator CoolGame_CR (float ratio, float time){
        Time.timeScale = ratio;
		gameplaySourceAudio.pitch = ratio;
		gameplaySecondSource.pitch = ratio;
		Debug.Log ("Pitch:" + gameplaySourceAudio.pitch);
		needUnCool = true;
		isCoolen = true;
		// WaitForSeconds counts scaled time, so this lasts about time real seconds.
		yield return new WaitForSeconds (time * ratio);
		if (needUnCool) {
			gameplaySourceAudio.pitch = 1;
			UnCool ();
			Debug.LogError("End Slow");
		}
	}
	
	public void UnCool(){
		needUnCool = false;
		isCoolen = false;
		// Cancels a pending timed revert so it cannot fire later.
		StopAllCoroutines ();
        Time.timeScale = 1f;
		gameplaySourceAudio.pitch = 1;
		gameplaySecondSource.pitch = 1;
	}
}
