/*
 * Screen-side Facebook helpers: a connect action that logs in through the static handler, plus
 * coroutines that wait on the handler's shared requestDone flag before using the data its
 * callbacks stored. A profile picture arrives in two stages, first its URL through the Graph API
 * and then the image itself, each stage ending when the flag is set again. Friend results are laid
 * out into the grid's children in order, one panel per friend.
 */
using UnityEngine;
using System.Collections;
using Facebook;

public class FacebookLogin : MonoBehaviour
{
	public GameObject grid;
	public Texture2D missingProfileTexture;

	private bool gridUpdated;

	void Start()
	{
	}

	public void Connect()
	{
			DebugStreamer.message = "Logged In : " +FB.IsLoggedIn;
			
			// Opens the dialog only once the SDK is initialized and no session exists;
			// LoginCallback then fetches the user info.
			if(FacebookHandler.isInit && !FB.IsLoggedIn)
			{
			FB.Login ("email,friends_online_presence,friends_about_me,user_about_me,user_photos,friends_photos,publish_stream,user_friends", FacebookHandler.LoginCallback);
			}
	}

	void PublishOnFacebook()
	{
		DebugStreamer.message = "Starting publishing";
		FacebookHandler.requestDone = false;
		FacebookHandler.GetMyUserName();
		StartCoroutine(WaitForPublish());
	}

	IEnumerator WaitForPublish()
	{
		while(!FacebookHandler.requestDone)
		{
			yield return null;
		}
	
		// Leaves the flag cleared for the next request once the name has arrived.
		FacebookHandler.requestDone = false;
	}

	void GetProfilePicture(GameObject caller)
	{
		DebugStreamer.message = "Getting profile picture";
		FacebookHandler.requestDone = false;
		// GetMyProfilePicture does not use the id passed here and queries the current user.
		FacebookHandler.GetMyProfilePicture(FB.UserId);
		StartCoroutine(WaitForTexture(caller));
	}

	IEnumerator WaitForTexture(GameObject targetTexture)
	{
		while(!FacebookHandler.requestDone)
		{
			yield return null;
		}
		// RetrieveTexture clears requestDone before its first yield, so the second loop waits for
		// the download instead of passing at once.
		StartCoroutine(FacebookHandler.RetrieveTexture(FacebookHandler.profilePictureURL));
		
		while(!FacebookHandler.requestDone)
		{
			yield return null;
		}
		targetTexture.GetComponent<UITexture>().mainTexture = FacebookHandler.profilePicture;
		
		FacebookHandler.requestDone = false;
	}

	void SearchFriends()
	{
		FacebookHandler.RetrieveRandomFriends(3);
		StartCoroutine(WaitForFriends());
	}
	
	IEnumerator WaitForFriends()
	{
		while(!FacebookHandler.requestDone)
		{
			yield return null;
		}
		int i = 0;
		// Needs one grid child per friend, since panel i is the grid's child i.
		while(i<FacebookHandler.facebookFriends.Count)
		{
			WWW www = new WWW (FacebookHandler.facebookFriends[i].profilePictureURL);
			
			yield return www;
			
			Transform panel = grid.transform.GetChild (i);
			panel.GetComponent<FacebookFriendHandler> ().facebookFriend = FacebookHandler.facebookFriends[i];
			
			DebugStreamer.message = "Facebook Image Loaded : " + www.texture.ToString() + " for user " + FacebookHandler.facebookFriends[i].name;
			if(FacebookHandler.facebookFriends[i].profilePictureURL.Contains("gif"))
				panel.GetComponentInChildren<UITexture>().mainTexture = missingProfileTexture; 
			else
			{
				Texture2D tex = new Texture2D(100,100); 
				www.LoadImageIntoTexture(tex);
				panel.GetComponentInChildren<UITexture>().mainTexture = tex;
			}
			
			panel.GetComponentInChildren<UITexture>().MakePixelPerfect();
			panel.GetComponentInChildren<UILabel>().text = FacebookHandler.facebookFriends[i].name;
			
			i++;
		}
	}
	
	
	void AppRequest(GameObject caller)
	{
		// Builds a one-element recipient array from the friend stored on the clicked panel.
		FacebookFriend friend = caller.GetComponent<FacebookFriendHandler>().facebookFriend;
		Debug.Log("Friend ID : " + friend.id);

		string[] toArray = new string[]{friend.id};
	}

	void LogAppRequest(FBResult result)
	{


	}


}
