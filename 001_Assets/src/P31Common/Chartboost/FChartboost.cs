/*
 * Wraps the Chartboost Android plugin in static calls for interstitials and the More Games page.
 * Init must run first: it starts the plugin, attaches the event handlers and pre-caches More Games
 * and the "Default" and "Early" interstitial locations. After an ad finishes, its handler
 * re-caches it so the next show has content ready. The show and load-failure handlers close the
 * HUD's waiting-for-ad page.
 */
using UnityEngine;

public class FChartboost
{
    public static bool Available { get { return true; } }

    public static void Init()
    {
        ChartBoostAndroid.init( "YOUR_CHARTBOOST_APP_ID" , "YOUR_CHARTBOOST_APP_SIGNATURE" , true );
        ChartBoostAndroidManager.didFinishInterstitialEvent += didFinishInterstitialEvent;
        ChartBoostAndroidManager.didFinishMoreAppsEvent += didFinishMoreAppsEvent;
        ChartBoostAndroidManager.didShowInterstitialEvent += didShowInterstitialEvent;
        ChartBoostAndroidManager.didFailToLoadInterstitialEvent += didFailToLoadInterstitialEvent;
        ChartBoostAndroid.onStart();
        CacheMoreApps();
        CacheInterstitial( "Default" );
        CacheInterstitial( "Early" );
    }

    public static void CacheInterstitial( string locationName )
    {
        ChartBoostAndroid.cacheInterstitial( locationName );
    }

    /// <summary>
    /// Checking also requests a cache for a missing location, so polling this later can turn a
    /// false into a true.
    /// </summary>
    public static bool HasCachedInterstitial( string locationName )
    {
        bool has = ChartBoostAndroid.hasCachedInterstitial( locationName );

        if( !has )
        {
            CacheInterstitial( locationName );
        }

        return has;
    }

    public static void ShowInterstitial( string locationName )
    {
        ChartBoostAndroid.showInterstitial( locationName );
        // Logs a screen view under a fixed name right after the show request.
        FApp.TrackScreenView( "ChartboostInterstitial" );
    }

    public static void ShowMoreApps()
    {
        // With nothing cached, the player gets an OK dialog and a fresh cache request instead of
        // an empty screen.
        if( !ChartBoostAndroid.hasCachedMoreApps() )
        {
            FApp.HUD.OpenOkDialog( "More Games" , "Unable to download More Games. Please try again later." , null , FPageOkDialog.Styles.Normal , FUIPage.TransitionStyles.Fade , FPageOkDialog.AndroidBackButtonType.Button0 );
            CacheMoreApps();
            return;
        }

        ChartBoostAndroid.showMoreApps();
        FApp.TrackScreenView( "ChartboostMoreApps" );
    }

    public static void CacheMoreApps()
    {
        ChartBoostAndroid.cacheMoreApps();
    }

    public static bool HasCachedMoreApps()
    {
        return ChartBoostAndroid.hasCachedMoreApps();
    }
    public static void SetOkToShowInterstitials( bool ok )
    {
    }

    public static void didShowInterstitialEvent( string param )
    {
        FApp.HUD.PageWaitingForAd.CloseWaitingPage();
    }

    public static void didFailToLoadInterstitialEvent( string param )
    {
        FApp.HUD.PageWaitingForAd.CloseWaitingPage();
    }

    private static void didFinishInterstitialEvent( string param )
    {
        // The event parameter is passed on as the location name, so the location that just closed
        // is cached again.
        CacheInterstitial( param );
    }

    private static void didFinishMoreAppsEvent( string param )
    {
        CacheMoreApps();
    }
}
