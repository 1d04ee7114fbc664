/*
 * Drives a two-state UI button by swapping a pushed and an unpushed GameObject and moving the
 * label, the reflet sprite and the alternative label up or down by offset. Push and UnPush give
 * the press and the release, and both do nothing while isActive is false. TurnOff locks the button
 * in its pushed look with its collider disabled and clears isActive; TurnOn restores the unpushed,
 * lit look and sets isActive again. Each of the four public methods records the children's resting
 * positions on first use and places them from those, so repeated calls never stack the offset.
 */
using UnityEngine;

public class ButtonPusher : MonoBehaviour {
	
	public GameObject buttonUnpushed;
	public GameObject buttonPushed;
	public UISprite reflet;
	public UILabel label;
	public GameObject alternativeToLabel;
	public float offset;
	
	public GameObject buttonUnpushedLighted;
	
	public string spriteTurnedOnName;
	public string spriteTurnedOffName;
	
	public bool handleHD;
	
	private bool isActive = true;
	
	/// <summary>
	/// Vector3.one marks a resting position not yet recorded; only baseLabelPos is checked, so all
	/// three positions are captured together while it still holds that value.
	/// </summary>
	private Vector3 baseLabelPos = Vector3.one; 
	private Vector3 baseRefletPos = Vector3.one; 	
	private Vector3 baseAlternativeLabelPos = Vector3.one; 	
	
	// Use this for initialization
	void Start () {
		if (handleHD) {
			// Doubles the offset on HD screens once at start, e.g. 4 becomes 8; Push and TurnOff
			// then use the doubled value.
			offset = AMTools.isHD ? offset * 2 : offset;
		}
	}
	
	public void Push () {
		if (isActive) {
			
			Debug.Log("push");
			
			
			// Captured before anything moves, so the stored base is the unshifted position.
			if (baseLabelPos == Vector3.one) {
				if (label != null) {
					baseLabelPos = label.transform.localPosition;
				}

				if (reflet != null) {
					baseRefletPos = reflet.transform.localPosition;
				}

				if (alternativeToLabel != null) {
					baseAlternativeLabelPos = alternativeToLabel.transform.localPosition;
				}
			}
			
			if (buttonUnpushed.activeInHierarchy) {
				buttonUnpushed.SetActive(false);
			}
			if (!buttonPushed.activeInHierarchy) {
				buttonPushed.SetActive(true);
			}
			
			if (label != null) {
				// Built from the stored base, not the current position: base y 10 with offset 4
				// gives 14 however many times Push runs.
				label.transform.localPosition = new Vector3(
					baseLabelPos.x,
					baseLabelPos.y + offset,
					baseLabelPos.z);
			}

			if (reflet != null) {
				reflet.transform.localPosition = new Vector3(
					baseRefletPos.x,
					baseRefletPos.y + offset,
					baseRefletPos.z);
			}

			if (alternativeToLabel != null) {
				alternativeToLabel.transform.localPosition = new Vector3(
					baseAlternativeLabelPos.x,
					baseAlternativeLabelPos.y + offset,
					baseAlternativeLabelPos.z);
			}
			
			// The lit variant is hidden while pressed and shown again by UnPush.
			if (buttonUnpushedLighted != null) {
				if (buttonUnpushedLighted.activeInHierarchy) {
					buttonUnpushedLighted.SetActive(false);
				}
			}
		}
	}
	
	public void UnPush () {
		if (isActive) {
			if (!buttonUnpushed.activeInHierarchy) {
				buttonUnpushed.SetActive(true);
			}
			if (buttonPushed.activeInHierarchy) {
				buttonPushed.SetActive(false);
			}

			// Puts each child back at the position recorded by the first Push or Turn call.
			if (label != null) {
				label.transform.localPosition = baseLabelPos;
			}

			if (reflet != null) {
				reflet.transform.localPosition = baseRefletPos;
			}

			if (alternativeToLabel != null) {
				alternativeToLabel.transform.localPosition = baseAlternativeLabelPos;
			}
			
			if (buttonUnpushedLighted != null) {
				if (!buttonUnpushedLighted.activeInHierarchy) {
					buttonUnpushedLighted.SetActive(true);
				}
			}
		}
	}
	
	public void TurnOn () {
		
		if (baseLabelPos == Vector3.one) {
			if (label != null) {
				baseLabelPos = label.transform.localPosition;
			}

			if (reflet != null) {
				baseRefletPos = reflet.transform.localPosition;
			}

			if (alternativeToLabel != null) {
				baseAlternativeLabelPos = alternativeToLabel.transform.localPosition;
			}
		}
		
		buttonPushed.SetActive(false);
		buttonUnpushed.SetActive(true);
		buttonUnpushedLighted.SetActive(true);
		
		if (!string.IsNullOrEmpty(spriteTurnedOnName)) {
			buttonPushed.GetComponent<UISprite>().spriteName = spriteTurnedOnName;
		}
		
		// The collider sits on the parent of buttonPushed; enabling it lets the button take
		// touches again, and TurnOff disables it.
		buttonPushed.transform.parent.GetComponent<BoxCollider>().enabled = true;
		
		if (label != null) {
			label.transform.localPosition = baseLabelPos;
		}

		if (reflet != null) {
			reflet.transform.localPosition = baseRefletPos;
		}

		if (alternativeToLabel != null) {
			alternativeToLabel.transform.localPosition = baseAlternativeLabelPos;
		}
		
		
		Debug.Log(baseLabelPos);
		if (label != null) {
			Debug.Log(label.transform.localPosition);
		}
		
		// Push and UnPush respond again only after this.
		isActive = true;
	}
	
	public void TurnOff () {
		
		if (baseLabelPos == Vector3.one) {
			if (label != null) {
				baseLabelPos = label.transform.localPosition;
			}

			if (reflet != null) {
				baseRefletPos = reflet.transform.localPosition;
			}

			if (alternativeToLabel != null) {
				baseAlternativeLabelPos = alternativeToLabel.transform.localPosition;
			}
		}
	
		// Leaves the button showing its pushed state, so a turned-off button looks held down.
		buttonPushed.SetActive(true);
		buttonUnpushed.SetActive(false);
		buttonUnpushedLighted.SetActive(false);

		if (!string.IsNullOrEmpty(spriteTurnedOffName)) {
			buttonPushed.GetComponent<UISprite>().spriteName = spriteTurnedOffName;
		}

		buttonPushed.transform.parent.GetComponent<BoxCollider>().enabled = false;	

		if (label != null) {
			label.transform.localPosition = new Vector3(
				baseLabelPos.x,
				baseLabelPos.y + offset,
				baseLabelPos.z);
		}

		if (reflet != null) {
			reflet.transform.localPosition = new Vector3(
				baseRefletPos.x,
				baseRefletPos.y + offset,
				baseRefletPos.z);
		}

		if (alternativeToLabel != null) {
			alternativeToLabel.transform.localPosition = new Vector3(
				baseAlternativeLabelPos.x,
				baseAlternativeLabelPos.y + offset,
				baseAlternativeLabelPos.z);
		}
			
		isActive = false;
	}
}
