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
		GameObject p = GameObject.FindGameObjectWithTag("UIPopup");
		PopupHandler g = p.GetComponent<PopupHandler> ();
		if(g != null) {
			g.ClosePopUp();
		}

		MajOnFBConnect[] dataCollectPoints = FindObjectsOfType(typeof(MajOnFBConnect)) as MajOnFBConnect[];
		foreach (MajOnFBConnect dataPoint in dataCollectPoints) 
		{	
			dataPoint.OnFBConnect ();
		}
	}
	public static void GeneralOnFBDisconnect()
	{
		FacebookProfilePicture Obj = FindObjectOfType<FacebookProfilePicture>();
		Obj.Reset();
		MajOnFBConnect[] dataCollectPoints = FindObjectsOfType(typeof(MajOnFBConnect)) as MajOnFBConnect[];
		foreach (MajOnFBConnect dataPoint in dataCollectPoints) 
		{	
			dataPoint.OnFBDisconnect ();
		}
	}

}
