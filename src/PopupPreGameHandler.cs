/*
 * Starts a game directly: it finds the 2D root on demand, switches navigation to the game screen,
 * then tells the InitGame object to start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static SQ.API;

public class PopupPreGameHandler : MonoBehaviour{

	public void PlayDirect()
	{
		// Fills the static root from GameInit when it is missing; a GameInit must then exist in
		// the scene.
		if(GameStatus.root2D == null)
		{
			GameStatus.root2D = FindObjectOfType<GameInit>().root;
			Debug.LogError("GameStatus.root2D was null, now it is : " );
			Debug.Log(GameStatus.root2D);
		}
		else
		{
			Debug.Log("GameStatus.root2D was OK" );
		}
		GameStatus.root2D.GetComponent<GameNavigation>().GoGame();
				
		Debug.Log("Play Direct");
		
		GameObject initGame = GameObject.Find("InitGame");
		// DontRequireReceiver avoids an error when nothing handles StartGame, but an active object
		// named InitGame must exist.
		initGame.SendMessage("StartGame", SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// After one second, turns off the Camera and UICamera under the first child of the object
	/// tagged PlateauRoot.
	/// </summary>
	IEnumerator DisableCam()
	{
		yield return new WaitForSeconds(1F);
		Debug.Log("Disabling PlateauRoot");
		
		GameObject plateauUI = GameObject.FindGameObjectWithTag("PlateauRoot");
		 plateauUI.transform.GetChild(0).GetComponentInChildren<Camera>().enabled = false;
		 plateauUI.transform.GetChild(0).GetComponentInChildren<UICamera>().enabled = false;
	}
}
