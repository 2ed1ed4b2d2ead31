/*
 * Holds game-wide settings as static members on top of FConfigCore, so they are read and written
 * without an instance. Most are plain auto-properties with no side effects, but some setters act
 * at once: turning music off fades it out, changing the reporting percent or details calls
 * FMixpanel.UpdateReportingPercent, and a supported antialias value is pushed to Unity's
 * QualitySettings. The ad and rating-request properties keep no value here; each forwards to a
 * static member of FAdManager. Init must run to record this subclass's type in the base.
 */
using UnityEngine;

public class FConfig : FConfigCore
{
    /// <summary>
    /// Stores this subclass's type in the inherited mDerivedType field, so it must run before
    /// anything that reads that field.
    /// </summary>
    public static void Init()
    {
        mDerivedType = typeof(FConfig);
    }

    //
    // General settings.
    //
    private static bool mMusic = true;              // Should music be on?
    public static bool Music
    {
        get { return mMusic; }
        // Only switching off does more than store the flag: with a sound manager present it calls
        // FadeOutMusic(1f) before false is stored. Setting true only stores the flag and starts no
        // music here, and with no sound manager yet the flag changes without any fade.
        set
        {
            if (FApp.SoundManager != null && value == false)
                FApp.SoundManager.FadeOutMusic(1f);
            mMusic = value;
        }
    } // Music

    public static bool LogFileOn { get; set; }

    public static bool ResetAchievementsWithData { get; set; }

    public static bool ColorBlindFPSGraph { get; set; }

    public static string ForceLocale { get; set; }

    public static string ForceLanguage { get; set; }

    public static bool TestMeta { get; set; }

    public static bool ShortFinishSequence { get; set; }

    public static bool DisableFacebook { get; set; }

    public static bool AlwaysShowAds { get; set; }

    public static bool IddictionPromo { get; set; }

    public static bool AllowStarterPack { get; set; }

    public static int StarterPackOfferTimeInSeconds { get; set; }

    public static bool DontAutoPopRequests { get; set; }

    public static bool DontAutoPopTips { get; set; }

    public static bool ShowHalloweenItems { get; set; }

    public static bool ShowXmasItems { get; set; }

    public static bool ShowNewVanityItems { get; set; }

    public static bool AlwaysUseDynamicFacebookNames { get; set; }

    public static bool NewResourceFlyoffs { get; set; }

    public static bool EnableLeaderboards { get; set; }

    public static bool EnableStarBar { get; set; }

    // Seconds until client requests a new score update (for things like leaderboards)
    protected static int mGetScoresCacheSeconds = 30;
    /// <summary>
    /// Plain backing field with no checks, so zero or negative values are stored as given.
    /// </summary>
    public static int GetScoresCacheSeconds
    {
        get { return mGetScoresCacheSeconds; }
        set
        {
            mGetScoresCacheSeconds = value;
        }
    }

    protected static float mMixpanelReportingPercent = 100.0f;
    public static float MixpanelReportingPercent
    {
        get { return mMixpanelReportingPercent; }
        set
        {
            // The new value is stored before UpdateReportingPercent is called, so anything that
            // call reads from this class already holds it.
            mMixpanelReportingPercent = value;
            FMixpanel.UpdateReportingPercent();
        }
    }
    
    protected static string mMixpanelReportingDetails = null;
    public static string MixpanelReportingDetails
    {
        get { return mMixpanelReportingDetails; }
        set
        {
            // Changing the details triggers the same UpdateReportingPercent call as the percent
            // does, again after the field is written.
            mMixpanelReportingDetails = value;
            FMixpanel.UpdateReportingPercent();
        }
    }
    
    //
    // Ads.
    //
    public static float GameTimeBetweenRatingRequests
    {
        // This and each property down to MinLevelForAds has no backing field in this class: get
        // and set go straight to the same-named static member of FAdManager, so a change made on
        // either side is seen from the other.
        get {
            return FAdManager.GameTimeBetweenRatingRequests; }
        set {
            FAdManager.GameTimeBetweenRatingRequests = value; }
    } // GameTimeBetweenRatingRequests

    public static float CalendarTimeBetweenRatingRequests
    {
        get {
            return FAdManager.CalendarTimeBetweenRatingRequests; }
        set {
            FAdManager.CalendarTimeBetweenRatingRequests = value; }
    } // CalendarTimeBetweenRatingRequests

    public static float GameTimeToIgnoreSessionCount
    {
        get {
            return FAdManager.GameTimeToIgnoreSessionCount; }
        set {
            FAdManager.GameTimeToIgnoreSessionCount = value; }
    } // GameTimeToIgnoreSessionCount

    public static int NumSessionsBeforeRatingRequest
    {
        get {
            return FAdManager.NumSessionsBeforeRatingRequest; }
        set {
            FAdManager.NumSessionsBeforeRatingRequest = value; }
    } // NumSessionsBeforeRatingRequest

    public static float GameTimeBetweenAds
    {
        get {
            return FAdManager.GameTimeBetweenAds; }
        set {
            FAdManager.GameTimeBetweenAds = value; }
    } // GameTimeBetweenAds

    public static float CalendarTimeBetweenAds
    {
        get {
            return FAdManager.CalendarTimeBetweenAds; }
        set {
            FAdManager.CalendarTimeBetweenAds = value; }
    } // CalendarTimeBetweenAds

    public static float TimeSinceAppStartedBeforeAd
    {
        get {
            return FAdManager.TimeSinceAppStartedBeforeAd; }
        set {
            FAdManager.TimeSinceAppStartedBeforeAd = value; }
    } // TimeSinceAppStartedBeforeAd
    
    public static int AttemptsSinceAppStartedBeforeAd
    {
        get { return FAdManager.AttemptsSinceAppStartedBeforeAd; }
        set { FAdManager.AttemptsSinceAppStartedBeforeAd = value; }
    } // AttemptsSinceAppStartedBeforeAd

    public static float TimeSinceMultitaskToBeNewSession
    {
        get {
            return FAdManager.TimeSinceMultitaskToBeNewSession; }
        set {
            FAdManager.TimeSinceMultitaskToBeNewSession = value; }
    } // TimeSinceMultitaskToBeNewSession

    public static float ChartboostMoreGamesWeight
    {
        get {
            return FAdManager.ChartboostMoreGamesWeight; }
        set {
            FAdManager.ChartboostMoreGamesWeight = value; }
    } // ChartboostMoreGamesWeight

    public static int AttemptsBetweenAds
    {
        get {
            return FAdManager.AttemptsBetweenAds; }
        set {
            FAdManager.AttemptsBetweenAds = value; }
    } // AttemptsBetweenAds

    public static int NumSessionsBeforeAds
    {
        get {
            return FAdManager.NumSessionsBeforeAds; }
        set {
            FAdManager.NumSessionsBeforeAds = value; }
    } // NumSessionsBeforeAds

    public static int MinLevelForAds
    {
        get {
            return FAdManager.MinLevelForAds; }
        set {
            FAdManager.MinLevelForAds = value; }
    } // MinLevelForAds

    /////////////////////////////////////////
    /////////////////Graphics////////////////
    /////////////////////////////////////////
    protected static string mFacebookIcon = "http://studio.example/images/FB-CMPostIcon02-200x200.png";

    /// <summary>
    /// Starts at -1, which is outside the accepted set, so QualitySettings keeps its own value
    /// until a supported value goes through the setter.
    /// </summary>
    public static int mAntialias = -1;
    public static int Antialias
    {
        get { return mAntialias; }
        set
        {
            mAntialias = value;
            // Only 0, 2, 4 and 8 reach QualitySettings.antiAliasing. Any other value, such as 3,
            // is still stored and returned by the getter, but the render setting stays as it was.
            if(mAntialias == 0 || mAntialias == 2 || mAntialias == 4 ||
                mAntialias == 8)
            {
                QualitySettings.antiAliasing = mAntialias;
            }
        }
    }

    public static int mBitDepth = -1;
    public static int BitDepth
    {
        get { return mBitDepth; }
        set
        {
            mBitDepth = value;
            if(mBitDepth == 16)
            {
            }
            else if(mBitDepth == 32)
            {
            }
        }
    }

    public static string FacebookIcon
    {
        get { return mFacebookIcon; }
        set { mFacebookIcon = value; }
    }

    public static string WaitTimer { get; set; }
}
