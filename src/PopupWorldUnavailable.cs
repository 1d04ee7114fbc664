/*
 * Opens the world-unavailable panel through popupAlert, blocking touches, with no auto-close.
 */
using UnityEngine;

public class PopupWorldUnavailable : MonoBehaviour {

	public MicroPopupHandler popupAlert;
	public GameObject popupWorldUnavailable;

	public void ToggleWorldUnavailable()
	{
		popupAlert.PopChoosenPopup (popupWorldUnavailable, true, 0f);
	}
}
