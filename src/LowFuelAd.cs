/*
 * Shows an AD2Play ad on request, unless a rewarded video was just watched; in that case the flag
 * is only cleared. While the ad is up, UI input on every camera is turned off and audio is muted,
 * and closing the ad restores both. If AD2Play reports an error, input is restored and a
 * Chartboost interstitial for the fuel alert location is shown instead. That interstitial's
 * callbacks restore the volume and then unsubscribe themselves.
 */
using UnityEngine;
using ChartboostSDK;

public class LowFuelAd : MonoBehaviour {

	public void ShowAd(){
		if(!FuelFillByVideo.JustSawVideo){
			// Handlers are added on each call and removed in both callbacks, so each ad keeps
			// exactly one pair.
			AD2Play.OnAdClosed += PubSuccedCallBack;
			AD2Play.OnErrorOccured += PubFailCallBack;
			
			
			// Every camera must carry a UICamera; turning it off stops taps from reaching the game
			// under the ad.
			Camera[] cameras = Camera.allCameras;
			for(int i = 0; i < cameras.Length;i++){
				cameras[i].GetComponent<UICamera>().enabled = false;
			}
			AudioListener.volume = 0;
			// The portal string passed to Configure depends on whether the device is a tablet.
			if(!Xitti.IsTablet()){
				AD2Play.Configure("www.phone-portal.example/home", SQ.API.Infos.myAppHash, "SpeedQuizz");
			}else{
				AD2Play.Configure("www.tablet-portal.example/home", SQ.API.Infos.myAppHash, "SpeedQuizz");
			}
			AD2Play.showAd(AD2Play.Positions.si, string.Empty);
		}else{
			FuelFillByVideo.JustSawVideo = false;
		}
	}
	
	void PubSuccedCallBack(){
		AudioListener.volume = 1;
		Camera[] cameras = Camera.allCameras;
		for(int i = 0; i < cameras.Length;i++){
			cameras[i].GetComponent<UICamera>().enabled = true;
		}
		AD2Play.OnAdClosed -= PubSuccedCallBack;
		AD2Play.OnErrorOccured -= PubFailCallBack;
	}
	
	void PubFailCallBack(string error, AD2Play.ErrorCode errorCode){
		
		Debug.LogError(errorCode + " : " + error);
		
		Camera[] cameras = Camera.allCameras;
		for(int i = 0; i < cameras.Length;i++){
			cameras[i].GetComponent<UICamera>().enabled = true;
		}
		
		// Subscribed just before the interstitial is shown; a click, close, dismiss or failed load
		// removes all five through DisableEvents.
		Chartboost.didDisplayInterstitial += DidDisplayInterstitial;
		Chartboost.didDismissInterstitial += HandledidDismissInterstitial;
		Chartboost.didCloseInterstitial += HandledidCloseInterstitial;
		Chartboost.didClickInterstitial += HandledidClickInterstitial;
		Chartboost.didFailToLoadInterstitial += HandledidFailToLoadInterstitial;
		
		CBHandler.ShowInterstitial(CBLocation.AlertFuel);
		
		AD2Play.OnAdClosed -= PubSuccedCallBack;
		AD2Play.OnErrorOccured -= PubFailCallBack;
	}

	void HandledidClickInterstitial (CBLocation location)
	{
		AudioListener.volume = 1;
		DisableEvents();
	}
	
	void HandledidFailToLoadInterstitial (CBLocation location, CBImpressionError error)
	{
		Debug.Log("Error loading ad " + location + " with code " + error);
		AudioListener.volume = 1;
		// A failed load caches the fuel alert interstitial again for next time.
		Chartboost.cacheInterstitial(CBLocation.AlertFuel);
		
		DisableEvents();
	}
	
	void DisableEvents(){
		Chartboost.didClickInterstitial -= HandledidClickInterstitial;
		Chartboost.didDisplayInterstitial -= DidDisplayInterstitial;
		Chartboost.didDismissInterstitial -= HandledidDismissInterstitial;
		Chartboost.didCloseInterstitial -= HandledidCloseInterstitial;
		Chartboost.didFailToLoadInterstitial -= HandledidFailToLoadInterstitial;
	}
	
	void HandledidCloseInterstitial (CBLocation location)
	{
		AudioListener.volume = 1;
		DisableEvents();
	}

	void HandledidDismissInterstitial (CBLocation location)
	{
		AudioListener.volume = 1;
		DisableEvents();
	}
	
	void DidDisplayInterstitial (CBLocation location)
	{
		// Showing the ad mutes audio; each of the other handlers sets it back to 1.
		AudioListener.volume = 0;
	}
}
