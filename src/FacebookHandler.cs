/*
 * Static gateway to the Facebook SDK. It initializes and logs in, posts feed stories and app
 * requests, and runs Graph API queries whose callbacks write their results into public static
 * fields. Callers coordinate through the requestDone and fullrequestDone flags: they clear one
 * before a request and poll until the matching callback sets it back. A login, or an init that
 * finds a session already open, leads to GetUserInfos. Its callback copies the name, the email and
 * a derived password into the shared account info, then fetches the friend list.
 */
using UnityEngine;
using System.Collections;
using Facebook;
using System.Collections.Generic;
using System.Runtime;

public static class FacebookHandler
{
	
	
	public static string profilePictureURL;
	
	public static Texture2D profilePicture;
	
	/// <summary>
	/// Reads PlayerPrefs on every get. On the first read with no stored key it stores 0 yet returns
	/// true, so later reads return false unless a caller sets the value.
	/// </summary>
	public static bool needMajPermission
	{
		get
		{
			if(PlayerPrefs.HasKey("needMajPermission"))
			{
				_needMajPermission = PlayerPrefs.GetInt("needMajPermission") == 1 ? true : false;
			}
			else
			{
				PlayerPrefs.SetInt("needMajPermission", 0);
				_needMajPermission = true;
			}
			return _needMajPermission;
		}
		set
		{
			PlayerPrefs.SetInt("needMajPermission", value ? 1 : 0);
		}
	}
	/// <summary>
	/// Defaults to false and stores that default on first read; the setter stores 1 or 0.
	/// </summary>
	public static bool needLateSync
	{
		get
		{
			if(PlayerPrefs.HasKey("needLateSync"))
			{
				if(PlayerPrefs.GetInt("needLateSync") == 1)
				{
					_needLateSync = true;
				}
				else
				{
					_needLateSync = false;
				}
			}
			else
			{
				PlayerPrefs.SetInt("needLateSync", 0);
				_needLateSync = false;
			}
			return _needLateSync;
		}
		set
		{
			PlayerPrefs.SetInt("needLateSync", value ? 1 : 0);
		}
	}
	public static List<FacebookFriend> facebookFriends;
	/// <summary>
	/// Backing caches, only refreshed and returned by the getters above.
	/// </summary>
	private static bool _needMajPermission;
	private static bool _needLateSync;

	public static Coroutine SaveUserInfos;

	public static bool isInit = false;



	//USER INFO
	public static string userName = null;
	/// <summary>
	/// Shared completion flag that callers clear before a request. CallBackTextureAPI, CallBackAPI,
	/// GetMail and RetrieveTexture set it again, as does RetrieveFriendProfilePictureURL once three
	/// friends are stored.
	/// </summary>
	public static bool requestDone = true;
	/// <summary>
	/// Cleared when Login opens the dialog, and set again once CallBackInvitableFriends has stored
	/// the friend list.
	/// </summary>
	public static bool fullrequestDone = true;
	public static string anonymousName = null;
	public static string anonymousPwd = null;
	public static string userMail = null;

	public static bool isMale = false ;

	public static bool loginDone = false;

	public static string friends = null;
	public static Dictionary<string,string> friendDicoIDName = new Dictionary<string, string>();


	/// <summary>
	/// Set when Login has to initialize the SDK first, so that OnInitComplete opens the login
	/// afterwards.
	/// </summary>
	private static bool needToDirectLog = false;

	public delegate void OnFBConnectDelegate();
	public static event OnFBConnectDelegate OnFBConnect;

	/// <summary>
	/// Init callback. It marks the handler ready and loads user info for a session that is already
	/// open. It also resumes a login that Login postponed, provided the account info reports
	/// internet as reachable.
	/// </summary>
	public static void OnInitComplete()
	{
		DebugStreamer.message = "Facebook API initialized";
		FB.ActivateApp();
		Debug.LogWarning("Facebook API initialized");

		isInit = true;

		if (FB.IsLoggedIn) {
			GetUserInfos();
		}
		if (needToDirectLog && SQ.API.Infos.internetReachable) {
			Login ();
		}
	}

	public static void hideUnityDelegate( bool gettingFocus ) {
		Debug.LogError (gettingFocus ? "Getting Focus => FB.Init() ? " : " Loosing Focus ... what to do ? ");
	}


	public static void Login() 
	{
		loginDone = false;
		needToDirectLog = false;
		Debug.Log ("FBLogin ... ");
		// The flag makes OnInitComplete perform the login once init reports completion, so this
		// call returns without opening a dialog.
		if (!FB.IsInitialized) {
			Debug.Log ("But FB was not initialized => Init");
			FB.Init(OnInitComplete,null);
			needToDirectLog = true;
			return;
		} 
		fullrequestDone = false;
		FB.Login ("email,public_profile,user_friends" , LoginCallbackPOPUP);
	}
	
	/// <summary>
	/// Callback for Login. It marks the login finished whatever the outcome; only when the SDK
	/// reports a session does it fetch user info and raise OnFBConnect.
	/// </summary>
	public static void LoginCallbackPOPUP(FBResult result)
	
	{
		loginDone = true;
		SimpleJSON.JSONNode outputJson = SimpleJSON.JSONClass.Parse (result.Text);
		Debug.LogError("FB Logged in : " + outputJson["is_logged_in"].AsBool);

		if (FB.IsLoggedIn) {
			GetUserInfos();
			if (OnFBConnect != null) {
				OnFBConnect ();
			}
		}
	}
	/// <summary>
	/// Callback used by the login calls in FacebookLogin and FacebookProfilePicture; unlike
	/// LoginCallbackPOPUP it does not raise OnFBConnect.
	/// </summary>
	public static void LoginCallback(FBResult result)
	{
		SimpleJSON.JSONNode outputJson = SimpleJSON.JSONClass.Parse (result.Text);
		loginDone = true ;
		Debug.LogError("FB Logged in : " + FB.IsLoggedIn);
		if (FB.IsLoggedIn)
		{
			GetUserInfos();
		} 
	}
	
	/// <summary>
	/// Does nothing without a session; otherwise it logs out and resets the profile picture and
	/// labels through MajOnFBConnect.
	/// </summary>
	public static void LogOut()
	{
		if (FB.IsLoggedIn) 
		{
			FB.Logout();
			MajOnFBConnect.GeneralOnFBDisconnect();
		}
	}
	
	
	/// <summary>
	/// Hands the arguments to FB.Feed in the same order, with null in the properties slot before
	/// the callback.
	/// </summary>
	public static void Publish(FacebookDelegate callback, string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "", string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "")
	{
		FB.Feed(
			toId, 
			link, 
			linkName, 
			linkCaption, 
			linkDescription, 
			picture, 
			mediaSource, 
			actionName, 
			actionLink, 
			reference, 
			null,
			callback
		);

	}
	public static void Invit(FacebookDelegate callback, string title = "", string message = "", int? maxRecipients = null, string[] to = null, string data = "")
	{
	
		// Reorders the arguments for FB.AppRequest: message and recipients first, then no filters
		// and no excluded ids, then the recipient cap, data, title and callback.
		FB.AppRequest(
			message,
			to,
			null,
			null,
			maxRecipients,
			data,
			title, 
			callback
		);
		
	}
	/// <summary>
	/// The fbID argument is not used; the query targets the logged-in user and asks for a 128 by
	/// 128 picture, whose URL CallBackTextureAPI stores.
	/// </summary>
	public static void GetMyProfilePicture(string fbID = "") 
	{
		FB.API("/v2.1/me?fields=picture.width(128).height(128)", HttpMethod.GET, CallBackTextureAPI);
	}
	/// <summary>
	/// Same query for another user id. Both queries share CallBackTextureAPI, so whichever reply
	/// arrives last sets profilePictureURL.
	/// </summary>
	public static void GetProfilePicture(string fbID)
	{

		FB.API("/v2.1/"+fbID+"?fields=picture.width(128).height(128)", HttpMethod.GET, CallBackTextureAPI);
	}

	public static void GetInvitableFriends(string fbID = "") 
	{	
		Debug.Log ("GetInvitableFriends");
		// Asks for the friends edge with id, name and picture; CallBackInvitableFriends parses the
		// reply.
		FB.API("/v2.1/me?fields=friends{id,name,picture}", HttpMethod.GET, CallBackInvitableFriends);
	}

	static void CallBackInvitableFriends(FBResult result)
	{
		SimpleJSON.JSONNode outputJson = SimpleJSON.JSONClass.Parse (result.Text);
		// The list is replaced, not appended to, so it holds only the friends from this reply.
		// With no friends data the loop runs zero times and leaves the list empty.
		facebookFriends = new List<FacebookFriend>();
		Debug.LogError ("CallBackInvitableFriends // BRUT : " + result.Text);
		for (int i = 0; i < outputJson ["friends"] ["data"].Count; i++) {
			facebookFriends.Add(new FacebookFriend(
				(string)outputJson["friends"]["data"][i]["id"],
				(string)outputJson["friends"]["data"][i]["name"],
				(string)outputJson["friends"]["data"][i]["picture"]["data"]["url"]
			));
		}
		// Releases callers waiting on fullrequestDone, which Login cleared.
		fullrequestDone = true;
	}
	static void CallBackPublish(FBResult result)
	{
	}
	
	public static void GetMyUserName() 
	{
		Debug.Log ("GetMyUserName");
		FB.API("/v2.1/me", HttpMethod.GET, CallBackAPI, null);
	}



	static void CallBackTextureAPI(FBResult reponse)
	{
		SimpleJSON.JSONNode outputJson = SimpleJSON.JSONClass.Parse (reponse.Text);
		profilePictureURL = outputJson["picture"]["data"]["url"].Value;
		requestDone = true;
		DebugStreamer.message = "Profile picture downloaded";
	}


	
	/// <summary>
	/// Coroutine to be run with StartCoroutine. It clears requestDone, waits for the download and
	/// stores the texture before setting the flag again.
	/// </summary>
	public static IEnumerator RetrieveTexture(string url)
	{
		requestDone = false;
		WWW www= new WWW (url);
		
		yield return www;
		
		profilePicture = www.texture;
		requestDone = true;
		
	}





	static void CallBackAPI(FBResult reponse)
	{
		SimpleJSON.JSONNode outputJson = SimpleJSON.JSONClass.Parse (reponse.Text);
		userName = outputJson["name"].Value;
		SQ.API.Infos.userName = userName;
		requestDone = true ;
		Debug.LogError ("FB userName : " + userName);
		DebugStreamer.message = "Publishing finished";
	}
	
	
	
	
	/// <summary>
	/// Clears requestDone and requests random friend ids through an FQL query, appending the number
	/// as the query's limit.
	/// </summary>
	public static void RetrieveRandomFriends(int number)
	{
		requestDone = false;
		FB.API("/v2.1/fql?q=SELECT+uid+FROM+user+WHERE+uid+IN+(+SELECT+uid2+FROM+friend+WHERE+uid1+=+me()+)+ORDER+BY+rand()+limit+"+number ,HttpMethod.GET , CreateFriends);
	}

	static void CreateFriends(FBResult result)
	{

	}

	/// <summary>
	/// Appends one friend from a single-user reply; the list must already exist, for example from
	/// an earlier CallBackInvitableFriends.
	/// </summary>
	public static void RetrieveFriendProfilePictureURL (FBResult result)
	{
		
		SimpleJSON.JSONNode outputJson = SimpleJSON.JSONClass.Parse (result.Text);
		facebookFriends.Add(new FacebookFriend(
			outputJson["id"].Value,
			outputJson["name"].Value,
			outputJson["picture"]["data"]["url"].Value
		));

		Debug.Log ("Friend Object Count:" + facebookFriends.Count);
		
		// With two entries already stored, the third call sets requestDone; a fourth leaves the
		// flag unchanged.
		if(facebookFriends.Count == 3)
		{
			requestDone = true;
		}
	}


	public static void GetUserEmail()
	{
		Debug.Log ("GetUserEmail" );
		requestDone = false;
		FB.API("/v2.1/me?fields=email" ,HttpMethod.GET , GetMail);
	}

	static void GetMail (FBResult result)
	{
		SimpleJSON.JSONNode outputJson = SimpleJSON.JSONClass.Parse (result.Text);
		userMail = (string)outputJson["email"];
		SQ.API.Infos.userEmail = userMail;
		Debug.LogError ("FB usermail : " + userMail);
		requestDone = true ;

	}

	/// <summary>
	/// An empty id queries the logged-in user with explicit fields; any other id fetches that
	/// user's default fields. Both replies go to CallBackUserInfo.
	/// </summary>
	public static void GetUserInfos(string fbID = "")
	{
		Debug.Log ("Get FBUser Infos : " + fbID);
		if(fbID == string.Empty) {
			FB.API ("/v2.1/me?fields=id,name,gender,email", HttpMethod.GET, CallBackUserInfo);
		} else {
			FB.API ("/v2.1/"+fbID, HttpMethod.GET, CallBackUserInfo);
		}

	}
		
	/// <summary>
	/// Keeps the previous account name and password as the anonymous ones before the shared account
	/// info is overwritten with Facebook values.
	/// </summary>
	public static void CallBackUserInfo(FBResult result)
	{
		SimpleJSON.JSONNode outputJson = SimpleJSON.JSONClass.Parse (result.Text);
		userName = outputJson["name"].Value;
		userMail = outputJson["email"].Value;

		anonymousPwd = SQ.API.Infos.userPassword;
		anonymousName = SQ.API.Infos.userName;

		// Without an email in the reply, a placeholder address built from the Facebook id is used
		// instead.
		if(string.IsNullOrEmpty(userMail))
		{
			userMail = outputJson["id"].Value + "@emptymail.com";
		}


		SQ.API.Infos.userName = userName;
		SQ.API.Infos.FBuserName = userName;

		isMale = outputJson["gender"].Value == "male" ;
		SQ.API.Infos.userEmail = userMail;
		Debug.LogError ("---- Connected to FB w/ FBid : " + FB.UserId + " -----");
		// The account password becomes a hash of the Facebook user id together with the secret key
		// from the shared account info.
		SQ.API.Infos.userPassword =  AMTools.HashStringArray (new string[] { FB.UserId , SQ.API.Infos.secretKey });

		// Chains the friend fetch, whose callback later sets fullrequestDone.
		GetInvitableFriends ();
	}
	
}
