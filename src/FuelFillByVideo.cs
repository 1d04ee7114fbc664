/*
 * Offers a rewarded video that refills fuel. CheckVideoAvailable shows the video button when the
 * device is online and an ad is cached, shows the FB button when online with no ad, and hides both
 * when offline. AskVideo subscribes to the Chartboost rewarded-video events, disables every
 * UICamera so the UI takes no input, mutes music and shows the ad. The event handlers turn input
 * back on. Completion grants the fuel. Closing or failing to load restores audio, unsubscribes,
 * and returns to play if any fuel remains.
 */
using UnityEngine;
using System;
using ChartboostSDK;

public class FuelFillByVideo : MonoBehaviour
{
	public MicroPopupHandler popupHandler;
	/// <summary>
	/// Static, so it is shared by all instances; it is set on reward and never cleared here.
	/// </summary>
	public static bool JustSawVideo = false;

	public GameObject buttonVideo;
	public GameObject buttonFB;

	public void CheckVideoAvailable()
	{
		if(SQ.API.Infos.internetReachable)
		{
			if (Chartboost.hasRewardedVideo(CBLocation.GameOver)) {
				Debug.Log ("Ad in cache => Show button");
				if(!buttonVideo.activeSelf)
					buttonVideo.SetActive(true);
				if(buttonFB.activeSelf)
					buttonFB.SetActive(false);
			} else {
				Debug.Log ("No Ad in cache => Can't show button");
				if(buttonVideo.activeSelf)
					buttonVideo.SetActive(false);
				if(!buttonFB.activeSelf)
					buttonFB.SetActive(true);
			}
		}
		else
		{
			if(buttonVideo.activeSelf)
				buttonVideo.SetActive(false);
			if(buttonFB.activeSelf)
				buttonFB.SetActive(false);
		}
	}

	public void AskVideo()
	{
		if (Chartboost.hasRewardedVideo (CBLocation.GameOver)) {
			Debug.Log ("Ad in cache => Show ad");
			SubscribeToCBEvents ();
			
			foreach (var item in GameObject.FindObjectsOfType<UICamera>())
			{
				item.enabled = false;
			}
			
			AudioController.ActiveMusics (false);
			CBHandler.ShowAd (CBLocation.GameOver);
		} else {
			Debug.Log ("No Ad in cache => Can't show ad");
		}
	}

	void OnVideoSuccesCallback()
	{
		Debug.Log ("VIDEO SUCCESS CALLBACK");

		AudioController.FetchPlayerPref ();

		JustSawVideo = true;

		// Caps the reward at the free space in the tank, e.g. max 10 and fuel 8 give min(3, 2) =
		// 2, so fuel becomes 10.
		int fuelGain = Mathf.Min(3,GameStatus.maxFuel-GameStatus.fuel);
		FuelHandler.SetFuel (GameStatus.fuel + fuelGain, true);

		// Reports the grant to the server with a UTC timestamp and the actual amount added, which
		// can be 0 when the tank is full.
		SQ.API.USER.ReplenishFuelVIDEO(DateTime.UtcNow.ToString("yyyy-M-d HH:mm:ss"),fuelGain);		
	}

	void OnVideoFailCallback()
	{
		// With fuel left, the popup closes and play resumes; at zero fuel the player stays on the
		// popup.
		if (GameStatus.fuel > 0) {
			popupHandler.ClosePopup();
			popupHandler.GetComponentInParent<PopupHandler>().GoPlay();
		}
		AudioController.FetchPlayerPref ();
		UnsubscribeFromCBEvents ();
	}

	void SubscribeToCBEvents()
	{
		// Removing first means repeated AskVideo calls never stack duplicate handlers, since
		// removing a handler that is not attached does nothing.
		UnsubscribeFromCBEvents ();
		Chartboost.didFailToLoadRewardedVideo += HandledidFailToLoadRewardedVideo;
		Chartboost.didDismissRewardedVideo += HandledidDismissRewardedVideo;
		Chartboost.didCloseRewardedVideo += HandledidCloseRewardedVideo;
		Chartboost.didCompleteRewardedVideo += HandledidCompleteRewardedVideo;
	}

	void UnsubscribeFromCBEvents()
	{
		Chartboost.didFailToLoadRewardedVideo -= HandledidFailToLoadRewardedVideo;
		Chartboost.didDismissRewardedVideo -= HandledidDismissRewardedVideo;
		Chartboost.didCloseRewardedVideo -= HandledidCloseRewardedVideo;
		Chartboost.didCompleteRewardedVideo -= HandledidCompleteRewardedVideo;
	}

	void HandledidCompleteRewardedVideo (CBLocation location, int reward)
	{
		OnVideoSuccesCallback();
	}

	void HandledidCloseRewardedVideo (CBLocation location)
	{
		foreach (var item in GameObject.FindObjectsOfType<UICamera>())
		{
			item.enabled = true;
		}
		OnVideoFailCallback();
	}

	/// <summary>
	/// Dismiss only restores input; it neither unsubscribes nor restores audio.
	/// </summary>
	void HandledidDismissRewardedVideo (CBLocation location)
	{
		foreach (var item in GameObject.FindObjectsOfType<UICamera>())
		{
			item.enabled = true;
		}
	}

	void HandledidFailToLoadRewardedVideo (CBLocation location, CBImpressionError error)
	{
		foreach (var item in GameObject.FindObjectsOfType<UICamera>())
		{
			item.enabled = true;
		}
		OnVideoFailCallback();
	}
}
