/*
 * Plays music as an optional intro followed by a looping track. With one clip, secondSource loops
 * that clip; otherwise source plays clips[0] once and a coroutine then switches to clips[1]
 * looping on secondSource. Only the first two clips are ever used.
 */
using UnityEngine;
using System.Collections;

public class AudioSequence : MonoBehaviour
{
		//Panel of clip
		public AudioClip[] clips;

		public AudioSource source;
		public AudioSource secondSource;

		public float delay;
		
		IEnumerator lastCoroutine;
	
	//Checked
		public void LaunchSequence (float customDelay = 0)
		{
				lastCoroutine = null;
				AudioController.RegisterMusic (source);
                AudioController.RegisterMusic(secondSource);
                // When music is off the volumes are left as registration or earlier muting set
                // them.
                if (AudioController.musicsEnabled)
                {
					source.volume = 1;
					source.pitch = 1;
					secondSource.volume = 1;
					secondSource.pitch = 1;
                }
					//If there is only one clip in the serie
				if (clips.Length == 1) {
						secondSource.clip = clips [0];
						if (customDelay > 0)
								secondSource.PlayDelayed (customDelay);
						else
								secondSource.PlayDelayed (delay);
						secondSource.loop = true;
				}

				//Else multiple clips in the serie
				else {
						source.loop = false;
						source.clip = clips [0];
						if (customDelay > 0)
								source.PlayDelayed (customDelay);
						else
								source.PlayDelayed (delay);

						secondSource.clip = clips [1];
						if (customDelay > 0)
								lastCoroutine = SetSecondSound (clips [0].length + customDelay);
						else
								lastCoroutine = SetSecondSound (clips [0].length + delay);
						StartCoroutine (lastCoroutine);
				}
		}
	
	//Checked

		IEnumerator SetSecondSound (float time)
		{
				// Real time is used, so the switch still happens while Time.timeScale is zero.
				float currentTime = Time.realtimeSinceStartup;
				while ((Time.realtimeSinceStartup - currentTime) < time) {
						yield return null;
				}
				source.Stop ();
				secondSource.loop = true;
				secondSource.Play ();
		}
	
	//Checked
		public void StopSequence ()
		{
				source.Stop ();
				secondSource.Stop ();

				// Cancelling the pending switch stops secondSource from being restarted after the
				// sequence has been stopped.
				if (lastCoroutine != null) {
						StopCoroutine (lastCoroutine);
				}
		}

}
