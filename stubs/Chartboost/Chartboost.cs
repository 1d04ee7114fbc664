// Stand-in for the Chartboost SDK (ChartboostSDK), for running the game outside Unity: ads are ready (none with GAME_NO_ADS=1) and draw nothing.
using System;

namespace ChartboostSDK
{
	public sealed class CBLocation
	{
		readonly string name;
		CBLocation(string name) { this.name = name; }
		public override string ToString() { return name; }

		public static readonly CBLocation Startup = new CBLocation("Startup");
		public static readonly CBLocation TurnComplete = new CBLocation("Turn Complete");
		public static readonly CBLocation GameOver = new CBLocation("Game Over");
		// The game's own location, for the low-fuel alert.
		public static readonly CBLocation AlertFuel = new CBLocation("Alert Fuel");
	}

	public enum CBImpressionError { NoAdFound = 6 }

	// Showing an ad raises the events of an ad watched to the end; with adsAvailable false there is
	// no ad and the failure event runs.
	public static class Chartboost
	{
		internal static bool adsAvailable = Environment.GetEnvironmentVariable("GAME_NO_ADS") != "1";
		internal const int reward = 10;

		public static event Action<CBLocation> didCacheInterstitial, didDisplayInterstitial, didClickInterstitial, didCloseInterstitial, didDismissInterstitial;
		public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial, didFailToLoadRewardedVideo;
		public static event Action<CBLocation> didCacheRewardedVideo, didCloseRewardedVideo, didDismissRewardedVideo;
		public static event Action<CBLocation, int> didCompleteRewardedVideo;

		public static void setAutoCacheAds(bool autoCacheAds)
		{
		}

		public static void cacheInterstitial(CBLocation location)
		{
			if (adsAvailable && didCacheInterstitial != null) didCacheInterstitial(location);
		}

		public static void cacheRewardedVideo(CBLocation location)
		{
			if (adsAvailable && didCacheRewardedVideo != null) didCacheRewardedVideo(location);
		}

		public static bool hasRewardedVideo(CBLocation location) { return adsAvailable; }

		public static void showInterstitial(CBLocation location)
		{
			if (!adsAvailable) { if (didFailToLoadInterstitial != null) didFailToLoadInterstitial(location, CBImpressionError.NoAdFound); return; }
			if (didDisplayInterstitial != null) didDisplayInterstitial(location);
			if (didCloseInterstitial != null) didCloseInterstitial(location);
			if (didDismissInterstitial != null) didDismissInterstitial(location);
		}

		public static void showRewardedVideo(CBLocation location)
		{
			if (!adsAvailable) { if (didFailToLoadRewardedVideo != null) didFailToLoadRewardedVideo(location, CBImpressionError.NoAdFound); return; }
			if (didCompleteRewardedVideo != null) didCompleteRewardedVideo(location, reward);
			if (didCloseRewardedVideo != null) didCloseRewardedVideo(location);
			if (didDismissRewardedVideo != null) didDismissRewardedVideo(location);
		}
	}
}
