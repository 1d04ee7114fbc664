// Stand-in for the CameraFade helper (fades the screen to a colour), for running the game outside Unity.
using UnityEngine;

// Nothing is drawn and nothing reads the overlay colour, so a fade has nothing to change.
public class CameraFade : MonoBehaviour
{
	public void StartFade(Color newScreenOverlayColor, float fadeDuration)
	{
	}
}
