/*
 * Swaps the UITexture between normal and pushed texture, size and position. Push also sets alpha
 * to 0.7, which Release leaves unchanged. Disable is the pushed look. The texture is fetched on
 * demand in case these run before Start.
 */
using UnityEngine;

public class ShadowHandler : MonoBehaviour {

	public Texture normalTexture;
	public Texture pushedTexture;
	
	public Vector2 normalSize;
	public Vector2 pushedSize;

	public Vector3 normalPosition;
	public Vector3 pushedPosition;

	UITexture uiTexture;

	void Start () {
		uiTexture = GetComponent<UITexture>();
	}

	public void Push() {
		if(uiTexture == null) {
			uiTexture = GetComponent<UITexture>();
		}
		uiTexture.mainTexture = pushedTexture;
		uiTexture.alpha = 0.7f;
		uiTexture.width = (int)pushedSize.x;
		uiTexture.height = (int)pushedSize.y;
		transform.localPosition = pushedPosition;
	}

	public void Release() {
		if(uiTexture == null) {
			uiTexture = GetComponent<UITexture>();
		}
		uiTexture.mainTexture = normalTexture;
		uiTexture.width = (int)normalSize.x;
		uiTexture.height = (int)normalSize.y;
		transform.localPosition = normalPosition;
	}

	public void Disable() {
		Push();
	}
}
