/*
 * Switches a level button between normal, pushed and disabled looks. Stars handed in through
 * PopulateStars have their positions saved, so Push can lower them and Release can restore them.
 * Call ResetStarsList before PopulateStars so the star list and the saved positions stay aligned
 * by index. Push, Release and Disable may run before Start, so CheckSprite fetches the sprite on
 * demand. Disable and ReleaseShadow also switch the pushed inner shadow sprite and forward to
 * shadowHandler.
 */
using UnityEngine;
using System.Collections.Generic;

public class PushedHandler : MonoBehaviour {

	public string normalButtonName;
	public string pushedButtonName;

	public Vector3 normalButtonLocalPosition;
	public Vector3 pushedButtonLocalPosition;

	public GameObject[] blinkingSprites;
	
	public UISprite normalInnerShadow;
	public UISprite pushedInnerShadow;

	UISprite uiSprite;
	List<GameObject> stars = new List<GameObject>();
	List<Vector3> saveStarsPosition = new List<Vector3>();

	public GameObject labelLevel;
	public Vector3 labelLevelNormalLocalPosition;
	public Vector3 labelLevelPushedLocalPosition;

	public ShadowHandler shadowHandler;

	public string pushedInnerShadowEnabledName;
	public string pushedInnerShadowDisabledName;

	void Start () {
		uiSprite = GetComponent<UISprite>();
	}

	public void Push() {
		CheckSprite();
		for (int i = 0; i < blinkingSprites.Length; i++) {
			blinkingSprites[i].SetActive(false);
		}
		foreach(GameObject go in stars) {
			Vector3 position = go.transform.localPosition;
			// Lowers each star by 7.49 units to follow the pressed button.
			position.y -= 7.49f;

			go.transform.localPosition = position;
		}
		normalInnerShadow.enabled = false;
		normalInnerShadow.GetComponent<TweenAlpha>().enabled = false;
		pushedInnerShadow.GetComponent<TweenAlpha>().enabled = false;
		pushedInnerShadow.alpha = 1;
		labelLevel.transform.localPosition = labelLevelPushedLocalPosition;
		uiSprite.spriteName = pushedButtonName;
		uiSprite.MakePixelPerfect();
	}

	public void Release() {
		CheckSprite();
		for (int i = 0; i < blinkingSprites.Length; i++) {
			blinkingSprites[i].SetActive(true);
		}
		for(int i = 0; i < stars.Count; i++) {
			// Restores each star to the position saved when it was added.
			stars[i].transform.localPosition = saveStarsPosition[i];
		}
		normalInnerShadow.enabled = true;
		// Inner shadow tweens restart only on buttons without stars.
		if(stars.Count == 0) {
			normalInnerShadow.GetComponent<TweenAlpha>().enabled = true;
			pushedInnerShadow.GetComponent<TweenAlpha>().enabled = true;
		}
		pushedInnerShadow.alpha = 0;
		uiSprite.spriteName = normalButtonName;
		labelLevel.transform.localPosition = labelLevelNormalLocalPosition;
		uiSprite.MakePixelPerfect();
	}

	/// <summary>
	/// Shows the pressed layout with the disabled inner shadow sprite, and does not move stars or
	/// hide blinking sprites.
	/// </summary>
	public void Disable() {
		CheckSprite();
		labelLevel.transform.localPosition = labelLevelPushedLocalPosition;
		uiSprite.MakePixelPerfect();
		normalInnerShadow.enabled = false;
		pushedInnerShadow.alpha = 1;
		pushedInnerShadow.spriteName = pushedInnerShadowDisabledName;
		shadowHandler.Disable();
	}

	/// <summary>
	/// Calls Release, then makes sure the inner shadow uses its enabled sprite and the shadow
	/// returns to its normal look.
	/// </summary>
	public void ReleaseShadow() {
		Release();
		normalInnerShadow.enabled = true;
		pushedInnerShadow.alpha = 0;
		pushedInnerShadow.spriteName = pushedInnerShadowEnabledName;
		shadowHandler.Release();
	}

	public void ResetStarsList() {
		stars = new List<GameObject>();
		saveStarsPosition = new List<Vector3>();
	}

	/// <summary>
	/// Records each star's current local position, which Release later treats as the resting place.
	/// </summary>
	public void PopulateStars(List<GameObject> stars) {
		this.stars.AddRange(stars);
		for(int i = 0; i < this.stars.Count; i++) {
			this.saveStarsPosition.Add(this.stars[i].transform.localPosition);
		}
	}

	void CheckSprite() {
		if(uiSprite == null) {
			uiSprite = GetComponent<UISprite>();
		}
	}

}
