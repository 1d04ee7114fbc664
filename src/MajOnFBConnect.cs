/*
 * Keeps a label showing the Facebook connection state, picking the male or female online text from
 * the gender stored by the handler. The static methods update every instance in the scene at once,
 * and the disconnect path also resets the profile picture.
 */
using UnityEngine;
using Facebook;

public class MajOnFBConnect : MonoBehaviour {

	public string offline ;
	public string onlineF ;
	public string onlineM ;
	public UILabel label ;

	void Start()
	{
		if(FB.IsLoggedIn) {
			OnFBConnect ();
		} else {
			OnFBDisconnect();
		}
	}



	void OnFBConnect()
	{
		Debug.Log ("CONNEXION A FACEBOOK");
		if (FacebookHandler.isMale) {
		label.text = onlineM;
		} else {
		label.text = onlineF;
		}
	}
	void OnFBDisconnect()
	{
		Debug.Log ("DECONNEXION A FACEBOOK");
		label.text = offline;
	}

	public static void GeneralOnFBConnect()
	{
		// FindGameObjectWithTag returns null when no object has this tag, so the popup must be
		// present for GetComponent to be reached.
		GameObject popup = GameObject.FindGameObjectWithTag("UIPopup");
		PopupHandler popupHandler = popup.GetComponent<PopupHandler> ();
		if(popupHandler != null) {
			popupHandler.ClosePopUp();
		}

		MajOnFBConnect[] labelUpdaters = FindObjectsOfType(typeof(MajOnFBConnect)) as MajOnFBConnect[];
		foreach (MajOnFBConnect labelUpdater in labelUpdaters) 
		{	
			labelUpdater.OnFBConnect ();
		}
	}
	public static void GeneralOnFBDisconnect()
	{
		// Expects an active FacebookProfilePicture in the scene, since FindObjectOfType only
		// returns active objects.
		FacebookProfilePicture profilePicture = FindObjectOfType<FacebookProfilePicture>();
		profilePicture.Reset();
		MajOnFBConnect[] labelUpdaters = FindObjectsOfType(typeof(MajOnFBConnect)) as MajOnFBConnect[];
		foreach (MajOnFBConnect labelUpdater in labelUpdaters) 
		{	
			labelUpdater.OnFBDisconnect ();
		}
	}

}
