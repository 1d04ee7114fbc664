using UnityEngine;

/// <summary>
/// Asks the player to rate the game; the popup's own buttons answer (e.g. a WebRedirector).
/// </summary>
public class ReviewAsker : MonoBehaviour {

	public MicroPopupHandler popupHandler;
	public GameObject panelReview;

	static ReviewAsker instance;

	void Awake() {
		instance = this;
	}

	public static void AskSTATIC() {
		instance.popupHandler.PopChoosenPopup(instance.panelReview, true, 0f);
	}
}
