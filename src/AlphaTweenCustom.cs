using UnityEngine;
using System.Collections;

/// <summary>
/// Fades this widget out (true) or back in (false) over duration seconds.
/// </summary>
public class AlphaTweenCustom : MonoBehaviour {

	public float duration = 0.5f;

	public void TweenAlpha(bool fadeOut) {
		StopAllCoroutines();
		StartCoroutine(Fade(fadeOut ? 0f : 1f));
	}

	IEnumerator Fade(float to) {
		UIWidget widget = GetComponent<UIWidget>();
		float from = widget.alpha;
		for (float t = 0f; t < duration; t += Time.deltaTime) {
			widget.alpha = Mathf.Lerp(from, to, t / duration);
			yield return null;
		}
		widget.alpha = to;
	}
}
