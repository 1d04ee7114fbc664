/*
 * Manages one music source per decor, registering all of them with AudioController on Awake and
 * fading them in or out over 2 seconds. The FadeOutManager.SoundEnabled flag on each source
 * records whether it is currently on, so a fade skips sources already in the target state. Only
 * the decor whose name matches GameStatus.currentDecorLoadedName is faded in.
 */
using UnityEngine;

[System.Serializable]
public class DecorSound
{
	public AudioSource sourceMusic;
	public string decorName;
}

public class DecorMusicHandler : MonoBehaviour
{
		public Transform anchorTransform;
		private Transform cameraTransform;
		private Vector3 projectedCameraPosition;

		public DecorSound[]  decors;
		private DecorSound nearer;
		
		private Vector3 tempVector;

		private float startTime;

		private float refreshTime = 1;

		private bool activated = true;

		private bool forcedDisabled = false;

		void Start ()
		{

		}

		void Awake ()
		{
				for (int i = 0; i < decors.Length; i++) {
                        AudioController.RegisterMusic(decors[i].sourceMusic);
				}
		}

		void Update ()
		{

		}

		public void ReEnable ()
		{
                FadeIn(0);
		}

		public void DisableMusics ()
		{
                FadeOut(0);
		}

		public void FadeOut (float delay = 0)
		{
				for (int i = 0; i < decors.Length; i++) {
						FadeOutManager manager = decors [i].sourceMusic.GetComponent<FadeOutManager> ();
						// Sources without a FadeOutManager are never faded; the flag is cleared
						// before the fade starts so that a repeated call does not start a second
						// fade.
						if (manager != null && manager.SoundEnabled) {
								manager.SoundEnabled = false;
                                AudioController.FadeOutMusic(decors[i].sourceMusic.gameObject, decors[i].sourceMusic, 2 ,delay);
						}
				}
		}

		public void FadeIn (float delay = 0)
		{
				for (int i = 0; i < decors.Length; i++) {
						FadeOutManager manager = decors [i].sourceMusic.GetComponent<FadeOutManager> ();
						if (manager != null && (!manager.SoundEnabled)
								&& (decors [i].decorName == GameStatus.currentDecorLoadedName)) {
								manager.SoundEnabled = true;
								// The source is re-enabled and restarted first because the
								// StopMusic call at the end of a fade-out stopped and disabled it.
								decors [i].sourceMusic.enabled = true;
								decors [i].sourceMusic.Play ();
                                AudioController.FadeInMusic(decors[i].sourceMusic.gameObject, decors[i].sourceMusic, 2, delay);
						}
				}
		}
		
}
