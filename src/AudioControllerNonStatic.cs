/*
 * Exposes the static AudioController to scene objects and UI events, and loads the saved audio
 * settings on Start.
 */
using UnityEngine;

public class AudioControllerNonStatic : MonoBehaviour
{
		void Start ()
		{
                AudioController.FetchPlayerPref();
		}

		public void ToggleMusics ()
		{
				// If no music is registered yet, the source on the object named MusicLevel is
				// registered first so the toggle has something to mute.
				if (AudioController.musiques.Count == 0)
						AudioController.RegisterMusic (GameObject.Find ("MusicLevel").GetComponent<AudioSource> ());
				AudioController.ToggleMusics ();
		}

		public void ToggleEffects ()
		{
				AudioController.ToggleEffects ();
		}

		public void PlayEffect (AudioClip clip)
		{
            AudioController.PlayEffect(clip);
		}

		public void PlayEffect (AudioSource source)
		{
            AudioController.PlayEffect(source);
		}
}
