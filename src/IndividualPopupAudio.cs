/*
 * Plays a popup's open or close clip through AudioController, choosing by the opening flag, so
 * that muted effects stay silent.
 */
using UnityEngine;

public class IndividualPopupAudio : MonoBehaviour {
	public AudioClip openSound;
	public AudioClip closeSound;

	public void PlaySound(bool opening)
	{
		if (opening)
			AudioController.PlayEffect(openSound);
		else
			AudioController.PlayEffect(closeSound);
	}
}
