/*
 * Adapts the shop panel to the parent camera's aspect ratio by rescaling it and rewriting the y
 * endpoint of its position tweens.
 */
using UnityEngine;

public class ShopMenuSquareFix : MonoBehaviour {

	void Start () {
		// Aspect up to 1.4 (4:3 is 1.33) keeps scale 1 and y 59, up to 1.5 uses 1.1 and 14, and
		// wider uses 1.1 and -50; group 0 tweens take the value as their end, group 1 as their
		// start.
		if(GetComponentInParent<Camera>().aspect <= 1.5f) {
			if(GetComponentInParent<Camera>().aspect <= 1.4f) {
				transform.localScale = Vector3.one;
				foreach(TweenPosition tween in GetComponents<TweenPosition>()) {
					if(tween.tweenGroup == 0) {
						tween.to.y = 59.0f;
					} else if(tween.tweenGroup == 1) {
						tween.from.y = 59.0f;
					}
				}
			}
			else {
				transform.localScale = Vector3.one * 1.1f;
				foreach(TweenPosition tween in GetComponents<TweenPosition>()) {
					if(tween.tweenGroup == 0) {
						tween.to.y = 14.0f;
					} else if(tween.tweenGroup == 1) {
						tween.from.y = 14.0f;
					}
				}
			}
		}
		else {
			transform.localScale = Vector3.one * 1.1f;
			foreach(TweenPosition tween in GetComponents<TweenPosition>()) {
				if(tween.tweenGroup == 0) {
					tween.to.y = -50.0f;
				} else if(tween.tweenGroup == 1) {
					tween.from.y = -50.0f;
				}
			}
		}
	}
}
