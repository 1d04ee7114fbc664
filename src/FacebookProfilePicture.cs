/*
 * Replaces a UITexture's image with a Facebook profile picture and can restore the texture it had
 * when enabled. The retrieval coroutines wait for the handler to finish initializing and request
 * the picture URL. They poll the shared requestDone flag until the URL callback has run, then
 * download the image and assign it only if the download reports no error. With no session the
 * texture is left unchanged.
 */
using UnityEngine;
using System.Collections;

public class FacebookProfilePicture : MonoBehaviour {

	public GameObject spriteVoiture;

	private Vector3 spritePosition;

	private Texture initialTex;

	private void OnEnable()
	{
		// Captured on each enable, so Reset restores the texture present at the last enable.
		initialTex = GetComponent<UITexture>().mainTexture;
	}

	void Update()
	{
	}

	IEnumerator CheckFacebookConnection()
	{
		StartCoroutine(InternetChecker.CheckConnection());
		
		while(!GameStatus.internetChecked)
		{
			yield return null;
		}
		
		if(GameStatus.haveInternetConnection)
		{
			
			// Logs in only when no player row has Facebook id '0' and no session exists, then
			// waits on requestDone before fetching the picture.
			if(DatabaseHandler.database.SelectAllFromTable("Players", "facebookID = '0'", -1).Count == 0 && !FB.IsLoggedIn)
			{
				
				FacebookHandler.requestDone = false;
				FB.Login ("email,friends_about_me,user_about_me,friends_photos,publish_stream,user_games_activity,user_friends", FacebookHandler.LoginCallback);
				while(!FacebookHandler.requestDone)
				{
					yield return null;
				}
				StartCoroutine(RetrieveMyFacebookPicture());
				
			}
		}
		else
		{
			// While offline, waits five seconds and starts a fresh copy of this check.
			yield return new WaitForSeconds(5.0f);
			StartCoroutine(CheckFacebookConnection());
		}
	}
	public void Reset()
	{
		Debug.Log("Reset Car FB Photo ");
		// Skips the restore when no texture was captured.
		if (initialTex != null) {
			GetComponent<UITexture> ().mainTexture = initialTex;
		}
	}
	public IEnumerator RetrieveMyFacebookPicture()
	{
		while(!FacebookHandler.isInit)
		{
			yield return null;
		}
		if(FB.IsLoggedIn)
		{
			Debug.Log("Retrieve My Facebook Picture ");
			GetComponent<UITexture>().enabled = true;
			FacebookHandler.requestDone = false;
			FacebookHandler.GetMyProfilePicture(string.Empty);

			while(!FacebookHandler.requestDone)
			{
				yield return null;
			}
			
			
			string pictureUrl = FacebookHandler.profilePictureURL;
			
			WWW www = new WWW(pictureUrl);
			yield return www;
			
			if(www.error == null)
			{
				GetComponent<UITexture>().mainTexture = www.texture;
			}
		}
	}
	
	public void RetrieveFacebookPicture(string fbID)
	{
		// Runs on this component, so the download stops if its object is deactivated.
		StartCoroutine (RetrieveFacebookPicture_CR (fbID));
	}

	
	public IEnumerator RetrieveFacebookPicture_CR(string fbID)
	{
		while(!FacebookHandler.isInit)
		{
			yield return null;
		}

		if(FB.IsLoggedIn)
		{
			GetComponent<UITexture>().enabled = true;
			FacebookHandler.requestDone = false;
			FacebookHandler.GetProfilePicture(fbID);
			
			while(!FacebookHandler.requestDone)
			{
				yield return null;
			}
			
			string pictureUrl = FacebookHandler.profilePictureURL;

			WWW www = new WWW(pictureUrl);
			yield return www;
			
			if(www.error == null)
			{
				GetComponent<UITexture>().mainTexture = www.texture;
			}
		}
	}
}
