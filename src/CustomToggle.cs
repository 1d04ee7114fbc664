/*
 * Shows one of two sprites by setting their alpha and records which one is on. Start applies
 * startON only if Active has not already been called, so an early Active call keeps its state.
 * When ONSprite is unset, Start falls back to a UISprite on the same object.
 */
using UnityEngine;

public class CustomToggle : MonoBehaviour
{
	public UISprite ONSprite;

	public UISprite OFFSprite;

	public bool startON;

	private bool _isON;

	private bool forced;

	public bool isON
	{
		get
		{
			return this._isON;
		}
	}

	private void Start ()
	{
		if (this.ONSprite == null) {
			this.ONSprite = base.GetComponent<UISprite> ();
		}
		if (this.ONSprite == null) {
			Debug.LogError ("No UISprite detected");
		} else if (!this.forced) {
			if (this.startON) {
				this.ONSprite.alpha = 1f;
				this.OFFSprite.alpha = 0f;
				this._isON = true;
			} else {
				this.ONSprite.alpha = 0f;
				this.OFFSprite.alpha = 1f;
				this._isON = false;
			}
		}
	}

	public void Toggle ()
	{
		this.Active (!this.isON);
	}

	public void Active (bool really = true)
	{
		if (really) {
			this.OFFSprite.alpha = 0f;
			this.ONSprite.alpha = 1f;
		} else {
			this.OFFSprite.alpha = 1f;
			this.ONSprite.alpha = 0f;
		}
		this._isON = really;
		this.forced = true;
	}
}
