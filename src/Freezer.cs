/*
 * Freezes play by stopping the chronometer, muting both music sources and playing the freeze
 * sound. With a time of zero or more it waits and then restores everything. A negative time keeps
 * the freeze until UnFreeze, which restores the volumes, stops coroutines and resumes the
 * chronometer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Freezer : MonoBehaviour {

	[HideInInspector]
	public bool needUnfreeze=false;
	[HideInInspector]
	public bool isFrozen=false;
	public ChronoScript chrono;
	public AudioSource sourceFreeze;
	public AudioSource sourceMusic;
	public AudioSource secondMusicSource;
	private float saveVolume;
	public float timeStop = -1; //-1 for infinity freeze;

   
	public Freezer () {
	}
	public void FreezeGame(float time = -1){
		// Zero selects the timeStop field, whose default of -1 means no timeout.
		if (time == 0) {
			StartCoroutine(FreezeGame_CR(timeStop));
		} else {
			StartCoroutine(FreezeGame_CR(time));
		}
	}
	public IEnumerator FreezeGame_CR (float time = -1){
        chrono.FreezeChrono ();
		// UnFreeze clears this, so an expiring wait does not resume a second time.
		needUnfreeze = true;
		// The music volume is saved so UnFreeze can restore both music sources to it; a freeze over
		// a running one keeps the volume saved before it.
		if (!isFrozen) saveVolume = sourceMusic.volume;
		isFrozen = true;
		sourceMusic.volume = 0f;
        secondMusicSource.volume = 0f;
        sourceFreeze.Play();

        if (time>=0)
		{
			yield return new WaitForSeconds(time);
			if(needUnfreeze){
                chrono.ResumeChrono();
                isFrozen = false;
                AudioListener.pause = false;
                sourceFreeze.Stop();
                sourceMusic.volume = saveVolume;
                secondMusicSource.volume = saveVolume;
			}
		}
			
	}
	public void UnFreeze(){
		needUnfreeze = false;
		isFrozen = false;
        sourceFreeze.Stop();
        sourceMusic.volume = saveVolume;
        secondMusicSource.volume = saveVolume;
        // Ends any timed wait still pending from FreezeGame_CR.
        StopAllCoroutines ();

        chrono.ResumeChrono();
	}
}
