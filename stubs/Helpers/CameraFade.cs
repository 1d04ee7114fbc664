// Stand-in for the CameraFade helper (fades the screen to a colour), for running the game outside Unity.
using UnityEngine;

// Nothing is drawn here: the overlay colour goes from where it is to the new colour over the duration.
public class CameraFade : MonoBehaviour
{
	internal Color overlay = Color.clear;
	Color from, to;
	float duration, elapsed;

	public void StartFade(Color newScreenOverlayColor, float fadeDuration)
	{
		from = overlay;
		to = newScreenOverlayColor;
		duration = fadeDuration;
		elapsed = 0f;
		if (duration <= 0f) overlay = to;
	}

	void Update()
	{
		if (duration <= 0f || elapsed >= duration) return;
		elapsed += Time.deltaTime;
		overlay = Color.Lerp(from, to, elapsed / duration);
	}
}
