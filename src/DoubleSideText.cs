/*
 * Flips this object about X in four 90-degree TweenRotation steps to show text on its back. The
 * text appears at the edge-on point, stays for timeDisplay, and is cleared on the way back. rdy
 * blocks a new flip while one is running.
 */
using UnityEngine;
using System.Collections;

public class DoubleSideText : MonoBehaviour {


	public TextMesh backText;
	TweenRotation _tweenR;
	/// <summary>
	/// Fetches the component lazily on first use.
	/// </summary>
	TweenRotation tweenR{
		get{
			if(_tweenR==null)_tweenR = GetComponent<TweenRotation>();
			return _tweenR;
		}
	}
	string baseTxt = "Vous etes meilleurs\n\nque 42% des gens";
	float baseTime = 4;
	bool rdy = true;
	Quaternion baseRotation = Quaternion.identity;

	void OnEnable () {
		transform.localRotation = baseRotation;
		backText.text = string.Empty;
		rdy = true;
	}
	public void ResetRotation(){
		transform.localRotation = baseRotation;
		backText.text = string.Empty;
	}
	void Update () {

	}

	public void ClickDisplay(){
		// Replays the last stored text, and only when the internet is reachable.
		if (SQ.API.Infos.internetReachable) {
			StartSimpleDisplay (baseTxt, baseTime, .1f);
		}
	}

	public void StartSimpleDisplay(string txt, float timeDisplay = .5f, float timeDelay = .1f){
		// The text is stored even when the request is refused.
		baseTxt = txt;
		if (rdy) {
			StartCoroutine (StartSimpleDisplayCR (txt, timeDisplay, timeDelay));
		} else {
			Debug.LogError("Can't Start SimpleDisplay ");
		}
	}
	
	IEnumerator StartSimpleDisplayCR(string txt, float timeDisplay, float timeDelay){


		backText.gameObject.SetActive(false);
		transform.localRotation = Quaternion.identity;
		rdy = false;

		tweenR.from.x = 0;
		tweenR.to.x = 90;
		tweenR.delay = timeDelay;
		tweenR.duration = .15f;

		tweenR.ResetToBeginning();
		tweenR.PlayForward();
		// Waits frame by frame until the tween reaches its end.
		while (tweenR.tweenFactor <1) {
			yield return null;
		}
		// Swapped at 90 degrees, when the face is edge-on and the change cannot be seen.
		backText.gameObject.SetActive(true);
		backText.text = txt;


		tweenR.from.x = 90;
		tweenR.to.x = 180;
		tweenR.delay = 0;
		tweenR.duration = .15f;

		tweenR.ResetToBeginning();
		tweenR.PlayForward();
		while (tweenR.tweenFactor <1) {
			yield return null;
		}		
		tweenR.from.x = 180;
		tweenR.to.x = 270;

		// The delay before the third step is what keeps the text on screen.
		tweenR.delay = timeDisplay;
		tweenR.duration = .15f;
		
		tweenR.ResetToBeginning();
		tweenR.PlayForward();
		while (tweenR.tweenFactor <1) {
			yield return null;
		}
		backText.gameObject.SetActive(false);
		backText.text = string.Empty;
		tweenR.from.x = 270;
		tweenR.to.x = 360;
		tweenR.delay = 0;


		tweenR.ResetToBeginning();
		tweenR.PlayForward();
		while (tweenR.tweenFactor <1) {
			yield return null;
		}
		rdy = true;

		// 360 degrees matches identity, so this snaps back to the start pose.
		transform.localRotation = Quaternion.identity;


	}


}
