/*
 * Shows its object only while the SDK is initialized, logged in and online, rechecking on enable
 * and on each Facebook connect.
 */
using UnityEngine;

public class FacebookInvitationController : MonoBehaviour {

	void Awake() 
	{
		FacebookHandler.OnFBConnect += Compute;
	}
	void OnDestroy()
	{
		FacebookHandler.OnFBConnect -= Compute;
	}
	void OnEnable() 
	{
		Compute ();
	}
	void Compute()
	{
		if (FB.IsInitialized && FB.IsLoggedIn && SQ.API.Infos.internetReachable) {
			gameObject.SetActive (true);
		} else {
			gameObject.SetActive (false);
		}
	}
}
