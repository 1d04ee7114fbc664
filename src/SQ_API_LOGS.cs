/*
 * Posts ad-revenue logs and device details to the server's log endpoints through coroutines. On
 * success it raises completion events, and on failure it reports the request name and error to the
 * event manager. In both cases the response is then handed to Network.ValidateAPIResult.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class SQ_API_LOGS : MonoBehaviour
{
		private string subUrl = "/log";
		
		public delegate void OnSaveAdsLogDelegate ();

		public event OnSaveAdsLogDelegate OnSaveAdsLogFinished;
		
		public delegate void OnSendDeviceDelegate ();

		public event OnSendDeviceDelegate OnSendDeviceFinished;
	
		private float requestAdsLogTime = 0f;
	
	
	
	
		private void SaveAdsLogFinished ()
		{
				// Assets are unloaded only when a listener is attached.
				if (OnSaveAdsLogFinished != null) {
						
						OnSaveAdsLogFinished ();
						Resources.UnloadUnusedAssets ();
				}
		}
	
		public void SaveAdsLog (string source, System.DateTime validatedAt, float profit)
		{
				StartCoroutine (SaveAdsLogCR (source, validatedAt, profit));
		}
	
		private IEnumerator SaveAdsLogCR (string source, System.DateTime validatedAt, float profit)
		{
				requestAdsLogTime = Time.time;
		
				// Starts a connectivity check and waits frame by frame until it finishes or the
				// ping times out; if the internet is then unreachable, nothing is sent and no
				// event fires.
				SQ.API.Network.CheckInternet ();
				
				while (!(SQ.API.Infos.pingHasTimeOut || SQ.API.Infos.connectionHasBeenChecked)) {
						yield return null;
				}
		
				if (SQ.API.Infos.internetReachable) {
						string url = SQ.API.Infos.baseUrl + subUrl + "/ads";
						Debug.Log (url);
				
						WWWForm saveForm = new WWWForm ();
			
						saveForm.AddField ("source", source);
						// The time is sent in UTC with month and day not zero-padded, and profit
						// is formatted in the invariant culture so the decimal separator is always
						// a dot.
						saveForm.AddField ("validatedAt", validatedAt.ToUniversalTime ().ToString ("yyyy-M-d HH:mm:ss"));
						saveForm.AddField ("profit", profit.ToString (System.Globalization.CultureInfo.InvariantCulture));
						
						WWW www = new WWW (url, saveForm);
						
						yield return www;
			
			
						// A null error counts as success.
						if (www.error == null) {
								SaveAdsLogFinished ();
						} else {
								if (string.IsNullOrEmpty (www.error)) {
	
								} else {
										Debug.LogError (www.error);
								}
				
								SQ.API.EventManager.RequestFailed ("SAVE_LOG_ADS", www.error);
						}
			
			
						SQ.API.Network.ValidateAPIResult (www);
				}
		}
	
	
		private void SendDeviceFinished ()
		{
				if (OnSendDeviceFinished != null) {
						
						OnSendDeviceFinished ();
						Resources.UnloadUnusedAssets ();
				}
		}
	
		public void SendDevice ()
		{
				StartCoroutine (SendDeviceCR ());
		}
	
		private IEnumerator SendDeviceCR ()
		{
				// Unlike SaveAdsLog, no fresh connectivity check runs here; the current
				// reachability flag is used as is.
				if (SQ.API.Infos.internetReachable) {
						string url = SQ.API.Infos.baseUrl + subUrl + "/device";
						Debug.Log (url);
				
						WWWForm saveForm = new WWWForm ();
			
						saveForm.AddField ("model", SystemInfo.deviceModel);
						saveForm.AddField ("os", SystemInfo.operatingSystem);
			
						WWW www = new WWW (url, saveForm);
						
						yield return www;
			
			
						if (www.error == null) {
								SendDeviceFinished ();
						} else {
								if (string.IsNullOrEmpty (www.error)) {
	
								} else {
										Debug.LogError (www.error);
								}
				
								SQ.API.EventManager.RequestFailed ("SEND_DEVICES", www.error);
						}
			
			
						SQ.API.Network.ValidateAPIResult (www);
				}
		}
	
}
