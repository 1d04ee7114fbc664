/*
 * Awake keeps the screen awake and stores the scene references in GameStatus static fields.
 * StartGame enables the 2D cameras, resets navigation and the countdown, and plays the background
 * fade tweens.
 */
using UnityEngine;
using System.Collections;

public class GameInit : MonoBehaviour {

	public GameObject root;
	public GameObject hud;
	public GameObject alphaBackGroundGameTween;

	public GameStatus.DeviceModel defaultModel;

	
	public GameInit(){
	}

	public void Awake(){
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		GameStatus.deviceModel = defaultModel;
		GameStatus.root2D = root;
		GameStatus.hud = hud;
		Resources.UnloadUnusedAssets();
	}

	public void StartGame(){
		Debug.Log ("Starting level");
		GameStatus.root2D.GetComponentInChildren<Camera> ().enabled = true;
		GameStatus.root2D.GetComponentInChildren<UICamera>().enabled = true;
		GameStatus.root2D.GetComponent<GameNavigation> ().ResetAll ();
		GameStatus.root2D.GetComponent<GameNavigation> ().ResetRebour ();
		TweenAlpha[] tweens = alphaBackGroundGameTween.GetComponents<TweenAlpha> ();
		foreach (TweenAlpha t in tweens) {
			// Only group 1 tweens restart from the beginning; the others play forward from where
			// they are.
			if (t.tweenGroup == 1) {
				t.ResetToBeginning();
			}
			t.PlayForward ();
		}
	}
	IEnumerator ActivateRoot(GameObject root){
		// Activates the given root after a one-second delay.
		yield return new WaitForSeconds(1);
		root.SetActive (true);
	}

	}
