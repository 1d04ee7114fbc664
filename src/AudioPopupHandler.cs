/*
 * Lets a popup play a clip through AudioController so that the effects setting is respected.
 */
using UnityEngine;

public class AudioPopupHandler : MonoBehaviour
{
		public void PlaySound (AudioClip clip)
		{
				AudioController.PlayEffect (clip);
		}
}
