// Stand-in for the AD2Play ad SDK, for running the game outside Unity: an ad is ready (none with GAME_NO_ADS=1) and draws nothing.
using System;

// Showing an ad closes it at once as if watched; with adsAvailable false there is no ad and OnErrorOccured runs.
public static class AD2Play
{
	public enum Positions { FullScreen, si }
	public enum ErrorCode { NoAdAvailable }

	internal static bool adsAvailable = Environment.GetEnvironmentVariable("GAME_NO_ADS") != "1";
	internal static string portalUrl;

	public static event Action OnAdClosed;
	public static event Action<string, ErrorCode> OnErrorOccured;

	public static void Configure(string url, string hash, string name)
	{
		portalUrl = url;
	}

	public static void showAd(Positions position, string zone)
	{
		if (!adsAvailable) { if (OnErrorOccured != null) OnErrorOccured("No ad available", ErrorCode.NoAdAvailable); return; }
		if (OnAdClosed != null) OnAdClosed();
	}
}
