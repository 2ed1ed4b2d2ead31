// Stand-in for Prime31's Chartboost plug-in (no ad network here): nothing is ever cached, so there is no
// interstitial or More Apps page to show; showing an interstitial answers that it failed to load.
using System;

public static class ChartBoostAndroid
{
	public static void init(string appId, string appSignature, bool requestInterstitialsInFirstSession) { }

	public static void onStart() { }

	public static void cacheInterstitial(string location) { }

	/// <summary>
	/// Always false in this stub; the plug-in reports whether an ad is cached.
	/// </summary>
	public static bool hasCachedInterstitial(string location) { return false; }

	public static void showInterstitial(string location)
	{
		ChartBoostAndroidManager.FailedToLoadInterstitial(location);
	}

	public static void cacheMoreApps() { }

	public static bool hasCachedMoreApps() { return false; }

	public static void showMoreApps() { }
}

#pragma warning disable 67 // events the stand-in never raises
public class ChartBoostAndroidManager
{
	public static event Action<string> didFinishInterstitialEvent;
	public static event Action<string> didFinishMoreAppsEvent;
	public static event Action<string> didShowInterstitialEvent;
	public static event Action<string> didFailToLoadInterstitialEvent;

	internal static void FailedToLoadInterstitial(string location)
	{
		if (didFailToLoadInterstitialEvent != null) didFailToLoadInterstitialEvent(location);
	}
}
