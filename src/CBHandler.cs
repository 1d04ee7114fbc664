/*
 * Sets up Chartboost when the component starts: automatic caching is turned on, rewarded videos
 * and interstitials are cached for two locations each, and cache callbacks log the location.
 * ShowAd and ShowInterstitial are static, so other code can show either kind of ad for any
 * location.
 */
using UnityEngine;
using ChartboostSDK;

public class CBHandler : MonoBehaviour
{
	void Start(){
		Chartboost.setAutoCacheAds(true);
		
		Chartboost.cacheRewardedVideo(CBLocation.TurnComplete);
		Chartboost.cacheRewardedVideo(CBLocation.GameOver);
		
		Chartboost.cacheInterstitial(CBLocation.Startup);
		Chartboost.cacheInterstitial(CBLocation.AlertFuel);
		
		Chartboost.didCacheInterstitial += HandledidCacheInterstitial;
		
		Chartboost.didCacheRewardedVideo += HandledidCacheRewardedVideo;
	}
	
	void HandledidCacheInterstitial (CBLocation location)
	{
		Debug.Log("Cached interstitial for location:" + location);
	}

	void HandledidCacheRewardedVideo (CBLocation location)
	{
		Debug.Log("Cached video for location:" + location);
	}

	public static void ShowAd(CBLocation location){
		Chartboost.showRewardedVideo(location);
	}
	
	public static void ShowInterstitial(CBLocation location){
		Chartboost.showInterstitial(location);
	}
}
