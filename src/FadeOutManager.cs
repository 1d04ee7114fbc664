/*
 * Tracks whether a decor music source is on, and stops and disables it when an AudioController
 * fade-out completes.
 */
using UnityEngine;

public class FadeOutManager : MonoBehaviour {
	public bool SoundEnabled = false;
	private void StopMusic(AudioSource source)
	{
		source.Stop();
		source.enabled = false;
	}
}
