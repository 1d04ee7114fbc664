/*
 * Refreshes one garage slot to show its car as locked, chosen or selectable. It looks the car up
 * in CarGarageHandler's static list by the sprite's name and compares it with the player's current
 * car. It runs on enable and whenever CarGarageHandler refreshes every slot. When called after an
 * unlock, the slot holding the newly unlocked car also springs its scroll view to bring that car
 * into view.
 */
using UnityEngine;

public class CarGarage : MonoBehaviour {

	private const string CHOOSEN = "CHOISI";
	private const string TO_BE_CHOOSED = "CHOISIR";
	private const string LOCKED = "BLOQUÉ";

	public UISprite carSprite;
	private UIScrollView parentScrollView;
	public UISprite button;
	public GameObject DisabledCar;
	public GameObject ChoosenCar;
	public GameObject[] EnabledObjects;
	public UILabel labelButton;

	void OnEnable () {
		CheckButtonColor (false);
	}
	
	public void CheckButtonColor (bool unlockCar) {
		// The grandparent is switched on for the duration so the activeInHierarchy checks reflect
		// the slot's own objects; its previous state is restored at the end.
		var tmpParentState = this.transform.parent.parent.gameObject.activeSelf;
		this.transform.parent.parent.gameObject.SetActive(true);
		if ( unlockCar && CarGarageHandler.lastCarUnlocked == this.carSprite.spriteName) {			
			if ( this.parentScrollView == null)
				this.parentScrollView = this.GetComponent<UIDragScrollView>().scrollView;
			
			if ( this.parentScrollView == null)
				this.parentScrollView = this.GetComponentInParent<UIScrollView>();
			
			Debug.Log("UNLOCKIIIIIING");
			// Target x is the slot's negated local x plus half the sprite width, e.g. x 600 and
			// width 200 give -500, with spring strength 10.
			SpringPanel.Begin(this.parentScrollView.gameObject, new Vector3((-this.transform.localPosition.x), this.parentScrollView.transform.localPosition.y, 0) + new Vector3(this.carSprite.width/2f,0,0), 10);
		}
			
		// A spriteName missing from listCarsDatas (the list is empty until the server answers) shows
		// the slot locked; the answer refreshes every slot.
		var car = CarGarageHandler.GetCarsByName(this.carSprite.spriteName);
		if ( car == null || car.unlocked == false ) {
			labelButton.text = LOCKED;
			
			foreach (GameObject t in EnabledObjects) {
				if ( t.activeInHierarchy  ) {
					t.SetActive(false);
				}
			}
			
			if ( !DisabledCar.activeInHierarchy ) {
				DisabledCar.SetActive(true);
			}
			
			if ( ChoosenCar.activeInHierarchy ) {
				ChoosenCar.SetActive(false);
			}
			
			this.carSprite.color = new Color(0,0,0,0.35f);
			this.carSprite.transform.parent.collider.enabled = false;
		} else if (this.carSprite.spriteName == GameStatus.carHandler.playerPrefCar ) {
			labelButton.text = CHOOSEN;

			this.carSprite.color = Color.white;
			this.carSprite.transform.parent.collider.enabled = false;
			
			if ( !ChoosenCar.activeInHierarchy ) {
				ChoosenCar.SetActive(true);
			}
			
			foreach (GameObject t in EnabledObjects) {
				if ( t.activeInHierarchy  ) {
					t.SetActive(false);
				}
			}
			
			if ( this.parentScrollView == null)
				this.parentScrollView = this.GetComponent<UIDragScrollView>().scrollView;
			
			if ( this.parentScrollView == null)
				this.parentScrollView = this.GetComponentInParent<UIScrollView>();
			} else {
			// Selectable: the extra objects are shown, the overlays hidden and the collider turned
			// on so the player can choose it.
			labelButton.text = TO_BE_CHOOSED;
			
			foreach (GameObject t in EnabledObjects) {
				if ( !t.activeInHierarchy  ) {
					t.SetActive(true);
				}	
			}
			
			if ( DisabledCar.activeInHierarchy ) {
				DisabledCar.SetActive(false);
			}
			
			if ( ChoosenCar.activeInHierarchy ) {
				ChoosenCar.SetActive(false);
			}
			
			this.carSprite.color = Color.white;
			this.carSprite.transform.parent.collider.enabled = true;
		}
		
		this.transform.parent.parent.gameObject.SetActive(tmpParentState);
		
	}
}
