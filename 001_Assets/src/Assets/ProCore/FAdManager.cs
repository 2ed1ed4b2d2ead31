/*
 * Chooses and shows interstitial ads and app-rating prompts, and decides when either is allowed.
 * FAdManager holds named FAdPlacement objects loaded from the Data/AdPlacements resource or from
 * an XML string. Each placement holds FAdPlacementEntry subclasses built from a Provider attribute
 * and picks one by weighted random draw or by cycling. PossiblyShowAd is the gate: it checks
 * session timing, prefers a rating prompt when one is allowed, then checks spacing rules stored in
 * FApp.PlayerData before showing the "Default" placement. DidBecomeActive and WillResignActive
 * track activation so that a long absence starts a new session, and no placement is shown until a
 * session has been recorded.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Scoopy;

/// <summary>
/// One ad source inside a placement. Its share of a random draw depends on whether the player is a
/// buyer.
/// </summary>
public class FAdPlacementEntry
{
    protected string mProviderPlacement;
    protected string mProviderPlacementLandscape;

    protected int mNormalWeight;
    protected int mBuyerWeight;

    public FAdPlacementEntry()
    {
    }

    public int NormalWeight
    {
        get { return mNormalWeight; }
    }

    public int BuyerWeight
    {
        get { return mBuyerWeight; }
    }

    public int Weight
    {
        // Uses BuyerWeight when player data exists and marks the player as a buyer, otherwise
        // NormalWeight. An entry whose weight is 0 gets no share of the random pool.
        get {
            if (FApp.PlayerData != null && FApp.PlayerData.IsBuyer)
                return mBuyerWeight;
            else
                return mNormalWeight;
        }
    }

    public virtual bool IsReady()
    {
        // Base entries are always ready; the Chartboost and BXP subclasses narrow this.
        return true;
    }

    /// <summary>
    /// No-op defaults. FAdPlacementEntryBXP overrides all four of these hooks, while
    /// FAdPlacementEntryChartboost overrides only Show.
    /// </summary>
    public virtual void Show() { }
    public virtual void AdPanelClosed() { }
    public virtual void AdPanelDismiss() { }
    public virtual void AdPanelTap() { }

    protected static FAdPlacementEntry AllocateEntryForProvider(string provider)
    {
        // The Provider attribute must be exactly "Chartboost" or "BXP". Any other value yields
        // null, and CreateFromXml drops the element.
        if (provider == "Chartboost")
            return new FAdPlacementEntryChartboost();
        else if (provider == "BXP")
            return new FAdPlacementEntryBXP();
        else
            return null;
    }

    /// <summary>
    /// Returns null when the provider is unknown or LoadXml rejects the element, and
    /// FAdPlacement.LoadXml then skips it.
    /// </summary>
    public static FAdPlacementEntry CreateFromXml(XmlElement root)
    {
        FAdPlacementEntry entry = AllocateEntryForProvider(root.GetAttribute("Provider"));
        if (entry == null)
            return null;

        bool success = entry.LoadXml(root);
        if (!success)
            return null;

        return entry;
    }

    protected virtual bool LoadXml(XmlElement root)
    {
        // TryParse sets the out field to 0 when the attribute is missing or not numeric, so such
        // an entry gets weight 0 for that kind of player.
        int.TryParse(root.GetAttribute("Weight"), out mNormalWeight);
        int.TryParse(root.GetAttribute("BuyerWeight"), out mBuyerWeight);

        mProviderPlacement = root.GetAttribute("ProviderPlacement");
        // ProviderPlacement is the only required attribute; the landscape variant may be empty.
        if (string.IsNullOrEmpty(mProviderPlacement))
            return false;

        mProviderPlacementLandscape = root.GetAttribute("ProviderPlacementLandscape");
        return true;
    }

}

public class FAdPlacementEntryChartboost : FAdPlacementEntry
{
    public FAdPlacementEntryChartboost()
    {
    }

    public override void Show() 
    {
        // The waiting page is pushed before the interstitial is requested for this placement.
        FApp.HUD.PushPage(FApp.HUD.PageWaitingForAd);
        FChartboost.ShowInterstitial(mProviderPlacement);
    }
    public override bool IsReady()
    {
        // Not ready while FFacebook reports a login in progress. Otherwise it is ready only when
        // FChartboost has an interstitial cached for this placement.
        return FFacebook.LoggingIn ? false : FChartboost.HasCachedInterstitial(mProviderPlacement);
    }    
}

/// <summary>
/// House-ad entry: its ProviderPlacement is fetched through FDownloadManager with caching and shown
/// on the HUD house-ad page, and ClickURL is handed on when the ad is tapped.
/// </summary>
public class FAdPlacementEntryBXP : FAdPlacementEntry
{
    /// <summary>
    /// 7 × 24 × 3600 = 604800 seconds, passed as the cache lifetime to every DownloadURL call here.
    /// </summary>
    public const float cAdCacheTTL = 604800f; // 7 days

    /// <summary>
    /// Set when the placement is found in the cache at load, or when a precache download finishes.
    /// It is consulted only when mReadyOnlyIfCached is set.
    /// </summary>
    protected bool mAdInCache = false;
    /// <summary>
    /// The download whose events this entry is listening to, or null when there is none.
    /// ClearHandlers detaches its handlers and nulls it.
    /// </summary>
    protected FDownloadEntry mDownloadEntry;
    protected string mClickURL;
    protected bool mReadyOnlyIfCached;
    protected bool mPrecache;
    protected string mTrackingName;

    public FAdPlacementEntryBXP()
    {
    }

    public string TrackingName
    {
        // Falls back to ProviderPlacement, since LoadXml stores null for an empty TrackingName
        // attribute.
        get { return mTrackingName != null ? mTrackingName : mProviderPlacement; }
    }

    public override bool IsReady()
    {
        // Without ReadyOnlyIfCached the entry is ready even when nothing is cached yet, and Show
        // then starts the download.
        if (mReadyOnlyIfCached && !mAdInCache)
            return false;

        return true;
    }

    public override void Show() 
    {
        // A new download starts only when none is held; a precache download started in LoadXml is
        // reused instead.
        if (mDownloadEntry == null) {
            string placement = mProviderPlacement;
            // On landscape screens the landscape placement is used when one is configured,
            // otherwise the portrait one.
            if (Futile.Screen.IsLandscape && !string.IsNullOrEmpty(mProviderPlacementLandscape))
                placement = mProviderPlacementLandscape;

            mDownloadEntry = FDownloadManager.DownloadURL(placement, true, true, cAdCacheTTL);
            mDownloadEntry.Failed += LoadFromCacheFailed;
        }
        // Attached on both paths, so the texture reaches the house-ad page when the held download
        // completes.
        mDownloadEntry.Succeeded += LoadFromCacheSucceeded;

        FApp.HUD.PageHouseAd.Setup(this);
        FApp.HUD.PushPage(FApp.HUD.PageHouseAd);
        // Each show, tap and dismiss is logged to both FFlurry and FGoogleAnalytics under
        // TrackingName.
        FFlurry.LogEvent("BXPAd_Show", new String[]{ "TrackingName", TrackingName });
        FGoogleAnalytics.TrackEvent("BXPAd", "Show", TrackingName);
    }

    public override void AdPanelTap()
    {
        FPluginRelay.Instance.HandleCustomURL(mClickURL);
        FFlurry.LogEvent("BXPAd_Tap", new String[]{ "TrackingName", TrackingName });
        FGoogleAnalytics.TrackEvent("BXPAd", "Tap", TrackingName);
    }

    public override void AdPanelDismiss()
    {
        FFlurry.LogEvent("BXPAd_Dismiss", new String[]{ "TrackingName", TrackingName });
        FGoogleAnalytics.TrackEvent("BXPAd", "Dismiss", TrackingName);
    }

    protected override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
            return false;

        mClickURL = root.GetAttribute("ClickURL");

        bool boolVal;
        if (bool.TryParse(root.GetAttribute("Precache"), out boolVal))
            mPrecache = boolVal;

        if (bool.TryParse(root.GetAttribute("ReadyOnlyIfCached"), out boolVal))
            mReadyOnlyIfCached = boolVal;

        mTrackingName = root.GetAttribute("TrackingName");
        if (string.IsNullOrEmpty(mTrackingName))
            mTrackingName = null;

        // Only the portrait ProviderPlacement is checked and precached. A cached placement marks
        // the entry ready at once; otherwise, with Precache on, the download starts here and
        // DownloadSucceeded marks it cached.
        if (FDownloadManager.IsInCache(mProviderPlacement)) {
            mAdInCache = true;
        } else if (mPrecache) {
            mDownloadEntry = FDownloadManager.DownloadURL(mProviderPlacement, true, true, cAdCacheTTL);
            mDownloadEntry.Succeeded += DownloadSucceeded;
        }

        return true;
    }

    public override void AdPanelClosed() 
    { 
        ClearHandlers();
    }

    /// <summary>
    /// Detaches every handler this class may have attached and forgets the entry, so later events
    /// from that download no longer reach this object. Removing a handler that was never attached
    /// has no effect on a C# event.
    /// </summary>
    protected void ClearHandlers()
    {
        if (mDownloadEntry != null) {
            mDownloadEntry.Succeeded -= DownloadSucceeded;
            mDownloadEntry.Succeeded -= LoadFromCacheSucceeded;
            mDownloadEntry.Failed -= LoadFromCacheFailed;
            mDownloadEntry = null;
        }
    }

    protected bool LoadFromCacheSucceeded(FDownloadEntry entry)
    {
        // Turns the downloaded data into a texture and gives it to the house-ad page under the
        // file name of the original URL, then detaches.
        Texture2D texture = entry.MakeTexture2D();
        FApp.HUD.PageHouseAd.SetMainTexture(Path.GetFileName(entry.OriginalURL), texture);
        ClearHandlers();
        return true;
    }

    protected void LoadFromCacheFailed(FDownloadEntry entry, string errorMessage)
    {
        // When the download fails, the house-ad page is turned off.
        FApp.HUD.PageHouseAd.TurnOff();
        ClearHandlers();
    }

    protected bool DownloadSucceeded(FDownloadEntry entry)
    {
        // Precache completion only marks the ad as cached; nothing is shown.
        mAdInCache = true;
        ClearHandlers();
        return true;
    }

}

/// <summary>
/// Named group of entries. Show picks one according to mSelectType and shows it, or does nothing
/// when no entry is ready.
/// </summary>
public class FAdPlacement
{
    public enum SelectTypes
    {
        Random,                 // All ready entries are thrown into a pool where weights determine the odds
        Cycle,                  // Just go through them in order
        ShuffledCycle,          // Go through in order, but shuffle positions each time the cycle rolls over
    }

    protected SelectTypes mSelectType;
    /// <summary>
    /// Index of the entry last returned by cycling. LoadXml sets it to the last index, so the first
    /// cycle starts at 0.
    /// </summary>
    protected int mCurrentIndex;

    protected List<FAdPlacementEntry> mEntries = new List<FAdPlacementEntry>();

    public FAdPlacement()
    {
    }

    public string Name { get; set; }

    /// <summary>
    /// Sums the weights of ready entries, draws num, then walks the ready entries again, adding up
    /// weights until num falls below the running sum. Example: ready weights 3 and 1 give a pool of
    /// 4; num 2 stops at the first entry (2 &lt; 3), while num 3 passes on to the second (3 &lt;
    /// 4).
    /// </summary>
    protected FAdPlacementEntry SelectRandom()
    {
        int pool = 0;
        foreach (FAdPlacementEntry entry in mEntries) {
            if (entry.IsReady())
                pool += entry.Weight;
        }

        // No ready entry, or only zero weights among the ready ones, gives null.
        if (pool <= 0)
            return null;

        int num = FRandom.Generic.RangeInt(0, pool - 1);
        int sum = 0;
        foreach (FAdPlacementEntry entry in mEntries) {
            if (!entry.IsReady())
                continue;
            sum += entry.Weight;
            if (num < sum)
                return entry;
        }

        return null;
    }

    /// <summary>
    /// Advances at most Count steps from the last pick and returns the first ready entry, so every
    /// entry is tried once before null is returned. Example: with three entries and index 2, the
    /// step to 0 rolls over; if entry 0 is not ready, the next step returns entry 1 if it is ready.
    /// </summary>
    protected FAdPlacementEntry SelectCycle(bool shuffleOnRollover)
    {
        for (int i = 0; i < mEntries.Count; i++) {
            mCurrentIndex++;
            if (mCurrentIndex >= mEntries.Count) {
                // On rollover with more than two entries, an index from 0 to Count-2 is swapped
                // into position 0 and the rest is shuffled from position 1. The swap never brings
                // the last-slot entry into position 0. With two or fewer entries the order is
                // kept.
                if (shuffleOnRollover && mEntries.Count > 2) {
                    int shuffleEntry = (int)FRandom.Generic.RangeUInt(0, (uint)(mEntries.Count - 2));

                    FAdPlacementEntry savedEntry = mEntries[shuffleEntry];
                    mEntries[shuffleEntry] = mEntries[0];
                    mEntries[0] = savedEntry;

                    FUtil.Shuffle(mEntries, 1, -1);
                }

                mCurrentIndex = 0;
            }
            if (mEntries[mCurrentIndex].IsReady())
                return mEntries[mCurrentIndex];
        }
        return null;
    }

    protected FAdPlacementEntry Select()
    {
        switch (mSelectType) {
            case SelectTypes.Random:
                return SelectRandom();

            case SelectTypes.Cycle:
                return SelectCycle(false);

            case SelectTypes.ShuffledCycle:
                return SelectCycle(true);

            default:
                return null;
        }

    }

    public void Show()
    {
        FAdPlacementEntry entry = Select();
        if (entry != null)
            entry.Show();
    }

    /// <summary>
    /// Requires a Name and a SelectType that parses into SelectTypes. Children are filtered by
    /// FNewsManager.ShouldLoad, rejected entries are dropped, and at least one entry must survive
    /// or the whole placement is rejected.
    /// </summary>
    public bool LoadXml(XmlElement root)
    {
        Name = root.GetAttribute("Name");
        if (string.IsNullOrEmpty(Name))
            return false;

        if (!FUtil.EnumTryParse(root.GetAttribute("SelectType"), ref mSelectType))
            return false;

        foreach (XmlNode childNode in root.ChildNodes) {

            if (childNode.NodeType != XmlNodeType.Element) {
                continue;
            }
          
            XmlElement child = childNode as XmlElement;
            if (child == null)
                continue;
                
            if (!FNewsManager.ShouldLoad(child))
                continue;
            
            FAdPlacementEntry entry = FAdPlacementEntry.CreateFromXml(child);
            if (entry != null)
                mEntries.Add(entry);
        }

        if (mEntries.Count <= 0)
            return false;

        mCurrentIndex = mEntries.Count - 1;
        return true;
    }

}

public class FAdManager
{
    /// <summary>
    /// Placements keyed by Name. A later placement with the same Name replaces the earlier one.
    /// </summary>
    protected static Dictionary<string, FAdPlacement> mPlacements = new Dictionary<string, FAdPlacement>();

    // The player must have played N levels game-time seconds before this can happen.
    public static float GameTimeBetweenRatingRequests = 1200f;  // 20 minutes

    // Even if they are above, N seconds must have passed since last user rating request.
    public static float CalendarTimeBetweenRatingRequests = 24f * 1f * 3600f;  // 1 day

    public static float GameTimeToIgnoreSessionCount = 3600f;  // 60 minutes

    // ASO Rating - must be N sessions into game before asking them to rate the app
    public static int NumSessionsBeforeRatingRequest = 3;

    // The session which manages ad requests - can't show ads until after the Nth session.
    public static int NumSessionsBeforeAds = 1;

    // Outside of the first session, we can request ads this many game-time seconds
    // after the last ad was shown before it can be eligible again.
    public static float GameTimeBetweenAds = 30f;      // 30 seconds

    // Even if they are above, N seconds must have passed since last ad showing request.
    public static float CalendarTimeBetweenAds = 5f * 60f;  // 5 minutes

    // Must wait until after so many Level Attempts for the last Ad Request show-time for another ad
    public static int AttemptsBetweenAds = 2;

    // Min level needed to show ad.
    public static int MinLevelForAds = 10;

    // Wait at least this many seconds after becoming active before allowing ads during a session.
    public static float TimeSinceAppStartedBeforeAd = 120f; // 2 mins

    // Wait at least this many level attempts in a session before allowing ads during it.
    public static int AttemptsSinceAppStartedBeforeAd = 1;

    // When you resign and become active again within this number of real time seconds,
    // the system will keep using when we became active to make decisions, instead of when we
    // originally became active.  If it's beyond the number of seconds below, we start a new session.
    public static float TimeSinceMultitaskToBeNewSession = 300f; // 5 minutes

    // For "more apps" ads
    public static float ChartboostMoreGamesWeight = 1f;

    /// <summary>
    /// Stays MaxValue until NewSession runs. UtcNow minus it is then negative, so
    /// IsTooEarlyInSession reports true before the first session.
    /// </summary>
    protected static DateTime TimeWeBecameActive = DateTime.MaxValue;
    /// <summary>
    /// Starting at MinValue makes the first DidBecomeActive see a huge gap and start a session.
    /// </summary>
    protected static DateTime TimeWeResignedActive = DateTime.MinValue;
    /// <summary>
    /// Gate for ShowAdPlacement. It is set only when NewSession finds player data.
    /// </summary>
    protected static bool mFirstSessionRecorded = false;

    public static Texture2D testTexture = null;

    public static void PossiblyShowAd()
    {
        if (IsTooEarlyInSession()) 
        {
            return;
        }

        // A rating prompt takes the slot instead of an ad. SaveRatingTime also records the ad
        // time, so the next ad still waits the normal spacing.
        if (CanAskToRate()) {
            ShowUserRateDialog();
            return;
        }

        if (!CanShowDefaultAd())
        {
            return;
        }

        // The time is saved before showing, so spacing counts even when the placement is missing
        // or none of its entries is ready.
        SaveDefaultAdTime();
        ShowAdPlacement("Default");
    }

    protected static void ShowAdPlacement(string placementName)
    {
        if (!mFirstSessionRecorded)
            return;

        FAdPlacement placement = GetAdPlacement(placementName);
        if (placement == null) 
        {
            return;
        }
        // When IsLocalChinese is true, Yodo1Manager.AdInstlShow is used and the placement's
        // entries are not shown, though the placement must still exist.
        if (Yodo1Manager.IsLocalChinese())
        {
            Yodo1Manager.AdInstlShow();
        }else{
            placement.Show();
        }
    }
    
    public static void SaveDefaultAdTime()
    {
        // Stores the UTC time and the current attempt total; CanShowDefaultAd measures both of its
        // gaps from these values.
        FApp.PlayerData.ShowedAdCalendarTime = DateTime.UtcNow;
        FApp.PlayerData.ShowedAdAttemptCount = FApp.PlayerData.TotalLevelAttempts;
        FApp.PlayerData.Save();
    }

    public static bool CanShowDefaultAd()
    {
        // Example: 2 sessions (more than 1), level 12 (at least 10), 14 attempts against 12 at the
        // last ad (gap 2, at least 2) and 400 seconds since then (at least 300) give true. Any
        // single failing check returns false, and AlwaysShowAds skips them all.
        int unshownAttemptCount = FApp.PlayerData.TotalLevelAttempts - FApp.PlayerData.ShowedAdAttemptCount;
        TimeSpan calendarTimeSinceLastShown = DateTime.UtcNow - FApp.PlayerData.ShowedAdCalendarTime;

        if (FConfig.AlwaysShowAds)
            return true;

        if (FApp.PlayerData.NumSessions <= NumSessionsBeforeAds)
        {
            return false;
        }

        if (FApp.PlayerData.CurrentLevel < MinLevelForAds)
            return false;

        if (unshownAttemptCount < AttemptsBetweenAds) 
        {
            return false;
        }

        if (calendarTimeSinceLastShown.TotalSeconds < CalendarTimeBetweenAds) 
        {
            return false;
        }

        return true;
    }

    public static void SaveRatingTime()
    {
        FApp.PlayerData.AskedToRateCalendarTime = DateTime.UtcNow;
        SaveDefaultAdTime();
    }

    public static bool CanAskToRate()
    {
        // The player data's own check must pass first.
        if (!FApp.PlayerData.CanAskToRate())
        {
            return false;
        }

        // Needs more than 3 sessions, and at least 86400 seconds since the last prompt.
        if (FApp.PlayerData.NumSessions <= NumSessionsBeforeRatingRequest)
        {
            return false;
        }

        if ((DateTime.UtcNow - FApp.PlayerData.AskedToRateCalendarTime).TotalSeconds < CalendarTimeBetweenRatingRequests)
        {
            return false;
        }

        return true;
    }

    public static void UserRateYes()
    {
        Application.OpenURL("market://details?id=com.dordelin.cavemansmash");
        // Records the current version string as the rated one.
        FApp.PlayerData.RatedVersion = FVersionInfo.GetVersionString();
    }

    public static void UserRateDeclined()
    {
    }

    public static void UserRateNever()
    {
        // Stores the fixed marker "NeverAsk" in place of a version string.
        FApp.PlayerData.RatedVersion = "NeverAsk";
    }

    public static void ShowUserRateDialog()
    {
        SaveRatingTime();
        FApp.HUD.PushPage(FApp.HUD.PageRateApp);
    }

    public static void DidBecomeActive()
    {
        // Example: resigning at 0 s and returning at 400 s gives 400 > 300, so a new session
        // starts. Returning at 200 s continues the old session and keeps the earlier
        // TimeWeBecameActive.
        TimeSpan timeSinceMultitask = DateTime.UtcNow - TimeWeResignedActive;
        // Overwritten here as well, so if WillResignActive is not called, the next gap is measured
        // from this activation.
        TimeWeResignedActive = DateTime.UtcNow;

        if (timeSinceMultitask.TotalSeconds > TimeSinceMultitaskToBeNewSession)
            NewSession();
    }

    protected static void NewSession()
    {
        // Set before the null check, so session timing restarts even without player data; only
        // mFirstSessionRecorded is then left unchanged.
        TimeWeBecameActive = DateTime.UtcNow;
        if (FApp.PlayerData == null) return;    // Multitask details, then hit Quit on it before we got here.  Signout screen still has to work.

        FApp.PlayerData.NewSession();
        mFirstSessionRecorded = true;
    }

    public static void Init()
    {
        LoadDefaultPlacements();
    }

    public static void LoadDefaultPlacements()
    {
        XmlDocument xmlDocument = new XmlDocument();

        try {
            // Load XML file
            TextAsset textAsset = (TextAsset) Resources.Load("Data/AdPlacements", typeof(TextAsset));
            // Load and parse failures are swallowed. Since mPlacements is cleared only inside
            // LoadXml, a failure before that point keeps the current placements.
            xmlDocument.LoadXml(textAsset.text);
            XmlElement root = xmlDocument.DocumentElement;
            if (root == null) {
                return;
            }

            // Go
            LoadXml(root);

        } catch (Exception) {
            return;
        }
    }

    public static void LoadXmlStringPlacements(string xmlStr)
    {
        XmlDocument xmlDocument = new XmlDocument();
        
        try {
            // Load XML file
            xmlDocument.LoadXml(xmlStr);
            XmlElement root = xmlDocument.DocumentElement;
            if (root == null) {
                return;
            }
            
            // Go
            LoadXml(root);
            
        } catch (Exception) {
            return;
        }
    }

    public static bool LoadXml(XmlElement root)
    {
        // All placements are replaced, and the method returns true even if none loads.
        mPlacements.Clear();
        foreach (XmlNode childNode in root.ChildNodes) {
            
            if (childNode.NodeType != XmlNodeType.Element) {
                continue;
            }
            
            XmlElement child = childNode as XmlElement;
            if (child == null)
                continue;
            
            if (!FNewsManager.ShouldLoad(child))
                continue;
            
            FAdPlacement placement = new FAdPlacement();
            bool success = placement.LoadXml(child);
            if (success)
                mPlacements[placement.Name] = placement;
        }
        
        return true;
    }

    public static void PostAppInit()
    {
        if (mFirstSessionRecorded)
            return;
    }

    public static void WillResignActive() { TimeWeResignedActive = DateTime.UtcNow; }

    public static bool IsTooEarlyInSession()
    {
        // Example: 90 seconds after activation is too early (less than 120). After 120 seconds it
        // stays too early until this session has at least one level attempt.
        TimeSpan timeSinceAppActivation = DateTime.UtcNow - TimeWeBecameActive;

        if (FConfig.AlwaysShowAds)
            return false;

        if (timeSinceAppActivation.TotalSeconds < TimeSinceAppStartedBeforeAd)
            return true;

        if (FApp.PlayerData.SessionLevelAttempts < AttemptsSinceAppStartedBeforeAd)
            return true;

        return false;
    }

    public static void ShowMoreGames()
    {
        // Without a connection an OK dialog is shown and FChartboost is not called.
        if (!FApp.IsInternetReachable()) {
            FApp.HUD.OpenOkDialog("More Games", "You must be connected to the Internet to view More Games.");
            return;
        }

        FChartboost.ShowMoreApps();
    }

    public static FAdPlacement GetAdPlacement(string name)
    {
        FAdPlacement placement = null;
        if (mPlacements.TryGetValue(name, out placement))
            return placement;

        return null;
    }

}
