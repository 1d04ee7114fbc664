/*
 * Shows the bonus button's normal look with its collider on when freeze or slow is unlocked, and
 * the off look otherwise.
 */
using UnityEngine;

public class BonusAvailable : MonoBehaviour {
	public BoxCollider collider;
	public GameObject normalButton;
	public GameObject offButton;

	static BonusAvailable instance;

	void Start () {
		instance = this;
	}

	/// <summary>
	/// Start must have run first, since it sets instance.
	/// </summary>
	public static void UpdateAvailability() {
		if(!BonusHandler.isFreezeUnlocked && !BonusHandler.isSlowUnlocked) {
			instance.collider.enabled = false;
			instance.normalButton.SetActive(false);
			instance.offButton.SetActive(true);
		} else {
			instance.collider.enabled = true;
			instance.normalButton.SetActive(true);
			instance.offButton.SetActive(false);
		}
	}
}
