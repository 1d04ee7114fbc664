/*
 * Wraps the static Facebook helper with game-level feed posts and app-request invitations, filling
 * a blank title, message or link with a default before handing it on. A scene object registers
 * itself as the shared instance in Awake, and callers reach it through that static field. The
 * default callbacks parse the dialog's JSON reply, count a reply carrying a cancelled or error
 * value as failure, and raise the static OnPublish or OnInvit event. The invitation type is kept
 * in a static field rather than passed through the request, so the type reported with OnInvit is
 * the one from the most recent FBInvit or FBInvitWithCallback call.
 */
using UnityEngine;
using Facebook;

public class FacebookActions : MonoBehaviour {


	//Variables
	public static FacebookActions instance;
	public delegate void OnPublishDelegate(bool succes);
	public static event OnPublishDelegate OnPublish;
	public static event OnInvitDelegate OnInvit;
	public enum INVITATION_TYPE
	{
		FUEL_GAIN = 1,
		STEP_UNLOCK = 2,
	}
	public delegate void OnInvitDelegate(bool succes, INVITATION_TYPE type, FBResult result);

	/// <summary>
	/// Read only by FBInvitCallback; a second invite started before the first reply arrives
	/// overwrites it.
	/// </summary>
	public static INVITATION_TYPE lastInvitType = INVITATION_TYPE.STEP_UNLOCK;
	/// <summary>
	/// Pool for AttributeRandom; its length bounds the random index, so entries can be added
	/// without touching that method.
	/// </summary>
	private string[] registeredMessages = new string[4] {
		"Je veux te ratatiner sur SpeedQuizz… A toi de jouer !",
		"Sur SpeedQuizz tu joueras, me battre tu essaieras (enfin, te lever tôt tu devras !)",
		"Je te cartonne sur SpeedQuizz... C'est quand tu veux !",
		"On se fait un petit SpeedQuizz rapidos ?"
	};

	//Methods

	void Awake()
	{
		instance = this;
	}

	void AttributeRandom (ref string mess)
	{
		// Random.Range with int arguments excludes the upper bound, so for four entries the index
		// runs from 0 to 3.
		mess = registeredMessages[Random.Range (0, registeredMessages.Length)];
	}
		
	public void FBPublish(string titre = "", string message = "", string link = "", FacebookDelegate myCallback = null)
	{
		Debug.Log ("Args : TITLE : " + (string.IsNullOrEmpty (titre) ? "Hello World ! Ceci est un message de test." : titre) + " // MESSAGE : " + (string.IsNullOrEmpty (message) ? "Publication test via SpeedQuizz" : message) + " // LINK : " + (string.IsNullOrEmpty (link) ? "www.racegame.example" : link));

		string descrip = string.IsNullOrEmpty (message) ? "Rejoins moi dans cette course folle !" : message;
		string tit = string.IsNullOrEmpty(titre) ? SQ.API.Infos.FBuserName + " a débloqué une nouvelle voiture !" : titre;

		// Only the link, link name and link caption slots get values: the title goes in as link
		// name and the description as caption. With no callback given, FBPublishCallBack reports
		// the outcome.
		FacebookHandler.Publish (
			myCallback == null ? FBPublishCallBack : myCallback ,
			string.Empty ,
			string.IsNullOrEmpty(link) ? "www.racegame.example" : link,
			tit,//titre
			descrip,//message
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty, 
			string.Empty
		); 
	}

	void FBPublishCallBack(FBResult result)
	{
		SimpleJSON.JSONNode outputJson = SimpleJSON.JSONClass.Parse (result.Text);
		Debug.LogWarning(result.Text);
		// Success means both the cancelled and the error value in the reply are empty.
		bool success = (string.IsNullOrEmpty (outputJson ["cancelled"].Value) && string.IsNullOrEmpty (outputJson ["error"].Value));
		if (success)
		{
			Debug.LogWarning("FacebookPublishCallBack : Has Been Published");
		}
		else
		{
			Debug.LogError ("FacebookPublishCallBack : Has Been Cancelled");
		}
		if (OnPublish != null) {
			OnPublish (success);
		}
	}

	public void FBInvit(INVITATION_TYPE type, string title = "", string message = "")
	{
		lastInvitType = type;
		string mess = message;
		if (string.IsNullOrEmpty (mess)) {
			AttributeRandom (ref mess);
		}
		// Caps the request at one recipient and passes no preset recipient list or extra data.
		FacebookHandler.Invit (
			 FBInvitCallback ,
			string.IsNullOrEmpty(title) ? "SpeedQuizz" :  title,
			mess,
			1 ,
			null ,
			string.Empty
		);

	}

	/// <summary>
	/// Same as FBInvit, but the caller's callback replaces FBInvitCallback, so OnInvit is not
	/// raised on this path; lastInvitType is still updated.
	/// </summary>
	public void FBInvitWithCallback(INVITATION_TYPE type, FacebookDelegate callback, string title = "", string message = "")
	{
		lastInvitType = type;
		string mess = message;
		if (string.IsNullOrEmpty (mess)) {
			AttributeRandom (ref mess);
		}
		FacebookHandler.Invit (
			callback ,
			string.IsNullOrEmpty(title) ? "SpeedQuizz" :  title,
			mess,
			1 ,
			null ,
			string.Empty
		);
		
	}
		
	void FBInvitCallback(FBResult result)
	{
		Debug.Log ("Facebook Invit : " + result.Text);
		SimpleJSON.JSONNode outputJson = SimpleJSON.JSONClass.Parse (result.Text);
		bool success = (string.IsNullOrEmpty (outputJson ["cancelled"].Value) && string.IsNullOrEmpty (outputJson ["error"].Value));
		if (success)
		{
			// Even without cancelled or error values, error code 4201 in the reply counts as
			// failure.
			if (!string.IsNullOrEmpty (outputJson ["error_code"].Value) && outputJson ["error_code"].AsInt == 4201)
			{
				success = false;
			}
			// A reply listing no recipients also counts as failure; an empty to array gives Count
			// 0 and success false.
			if (outputJson ["to"].Count < 1) {
				success = false;
			}
		} 
		if (success)
		{
			Debug.LogWarning("Invit sended to : ");
			for (int i = 0; i < outputJson ["to"].Count; i++) {
				Debug.LogWarning (outputJson ["to"] [i].Value);
			}
		}
		if (OnInvit != null) {
			OnInvit (success, lastInvitType, result);
		}
	}


}
