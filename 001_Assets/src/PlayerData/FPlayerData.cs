/*
 * Holds one player's saved progress and settings in memory and moves it to and from a single XML
 * save document. Load is split into two steps. PreLoad reads and parses the profile's save file,
 * and Load then resets every field to its defaults before overlaying whatever the parsed document
 * holds, so fields missing from older saves keep their defaults. Save only raises the NeedSave
 * flag; RealSave builds the XML tree and writes it through FSaveFile. Most mutators raise a change
 * event after updating state so listeners can react. Lives regenerate over time by measuring
 * UtcNow against LifeRegenTime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using UnityEngine;
using PreviewLabs;


public class FPlayerData
{
    /// <summary>
    /// Value written as the Version attribute of the save root; loading reads it back and returns
    /// it to the caller.
    /// </summary>
    public static int CurrentVersion = 1;
    public static bool DefaultHitpointBarsAlwaysOn = false;
    public static bool DefaultManualHints = false;
    public static int DefaultMaximumLives = 5;
    public static float DefaultEffectVolume = 0.9f;
    public static float DefaultMusicVolume = 0.5f;
    public static float DefaultHintDelay = 6.0f;
    public static int DefaultSecondsPerLife = 1800;
    /// <summary>
    /// Price in gold of a full lives refill bought with gold through TempRefillLives.
    /// </summary>
    public static int TempRefillLivesCost = 50000;
    public static int TempRefillTurnsCost = 50000;
    /// <summary>
    /// Number of turns granted when TempRefillTurns resurrects the current game.
    /// </summary>
    public static int TempRefillTurnsAmount = 5;
    public static float DefaultDoubleTapTimeout = 0.25f;
    public static int DefaultSecondsBetweenSendingGifts = 86400; // 24 hours or so
    /// <summary>
    /// Count of distinct friend tokens that AddUnlockTokenToNextEpisode needs before it marks an
    /// episode unlocked.
    /// </summary>
    public static int NumFriendTokensToUnlockEpisode = 3;
    public static int MaxNumTimesInFullUpgradeFlow = 3;

    /// <summary>
    /// CurrentLevel at or above this value makes the starter pack offer available.
    /// </summary>
    public static int cStarterPackLevel = 16;
    /// <summary>
    /// Offer lifetime used when FConfig.StarterPackOfferTimeInSeconds is not positive; it is also
    /// the re-show delay in that case.
    /// </summary>
    public static int cSpecialOfferViewTime = 172800; // two days in seconds
    public static int cNextSpecialOfferViewTime = 86400; // one day in seconds

    /// <summary>
    /// Payment kinds accepted by CanPayCost and PayCost; only Gold can actually be paid.
    /// </summary>
    public enum Currency
    {
        None,
        Gold,
        Money
    }

    /// <summary>
    /// Set to CurrentVersion by Init; the version read from a save is returned rather than stored
    /// here.
    /// </summary>
    protected int mVersion;
    /// <summary>
    /// Recreated whenever Filename is assigned, so PreInit must run before PreLoad or RealSave use
    /// it.
    /// </summary>
    protected FSaveFile mSaveFile;
    protected string mFilename;

    protected int mGold;
    protected int mLives;
    protected int mPerks;


    public bool BlockSaves; // Set externally to non-clear if you would like to prevent the game from accidentally saving data. Useful if you know your previous attempts at reading, writing, or deserializing data failed and are now in a corrupt state.

    /// <summary>
    /// Parsed save held between PreLoad and Load; Load sets it back to null once it has been read.
    /// </summary>
    protected XmlDocument mLoadedXmlDoc;

    /// <summary>
    /// Raised by EarnGold and SpendGold after the balance changes.
    /// </summary>
    public event Action PlayerGoldChangedEvent;
    /// <summary>
    /// Raised on every assignment to Lives, including clamping assignments, so a single operation
    /// can raise it twice.
    /// </summary>
    public event Action PlayerLivesChangedEvent;
    public event Action LevelsUnlockedChangedEvent;
    public event Action UnitsUnlockedChangedEvent;
    public event Action PerksUnlockedChangedEvent;
    public event Action UpgradesUnlockedChangedEvent;
    public event Action UpgradesOwnedChangedEvent;
    public event Action NewThingsChangedEvent;
    public event Action ConsumablesChangedEvent;
    public event Action EpisodeUnlockedEvent;
	
    public string Filename
    {
        get { return mFilename; }
        set 
        { 
            mFilename = value; 
            // The new save file takes its last flag from whether the active profile is the default
            // one.
            mSaveFile = new FSaveFile(Filename, true, true, FProfileManager.ActiveProfile.IsDefault);
        }
    }
	
    public int Gold { get { return mGold; } }
    public void         EarnGold( int amount )
    {
        // No bounds are checked, so a negative amount lowers the balance.
        mGold += amount;
        FStat.GoldEarned.Add( amount );
        if( PlayerGoldChangedEvent != null )
            PlayerGoldChangedEvent();
    }

    public void         SpendGold( int amount )
    {
        // The balance is not checked here; callers such as PayCost and TempRefillLives compare
        // Gold with the price first.
        mGold -= amount;
        FStat.GoldSpent.Add( amount );
        if( PlayerGoldChangedEvent != null )
            PlayerGoldChangedEvent();
    }

    public int Lives
    {
        get{ return mLives; }
        set
        { 
            mLives = value;
            if( PlayerLivesChangedEvent != null )
                PlayerLivesChangedEvent();
        }
    }

    /// <summary>
    /// Sums only positive level scores, so levels stored with zero or a negative score add nothing.
    /// </summary>
    public int TotalScore
    {
        get
        {
            int totalScore = 0;
            foreach (KeyValuePair<string, FLevelInfo> kvp in mLevelInfo)
            {
                if (kvp.Value.Score > 0)
                    totalScore += kvp.Value.Score;
                
            }
            return totalScore;
        }
    }
    public int MaximumLives { get; set; }
    public float EffectVolume { get; set; }
    public float MusicVolume { get; set; }
    public float HintDelay { get; set; }
    public int CurrentLevel { get; set; }
    public DateTime LifeRegenTime { get; set; }
    public int SecondsPerLife { get; set; }
    public bool HitpointBarsAlwaysOn { get; set; }
    public bool ManualHints { get; set; }
    public bool NotifyLives { get; set; }
    public int Stars { get; set; }
    public string ComboServerSessionToken { get; set; }
    public float DoubleTapTimeout { get; set; }
    public DateTime ShowedAdCalendarTime { get; set; }
    public int ShowedAdAttemptCount { get; set; }
    public DateTime AskedToRateCalendarTime { get; set; }

    public DateTime     InstalledDateTime { get; set; }
    public DateTime     SessionStartDateTime { get; set; }
    public DateTime     SessionSavedDateTime { get; set; }
    public bool         SessionSavedDateTimeLocked { get; set; }
    public Guid         PlayerGuid { get; set; }
    public int          NumSessions { get; set; }
    public int          TotalLevelAttempts { get; set; }
    public int          TotalWins { get; set; }
    public int          SessionLevelAttempts { get; set; }
    public int          SessionWins { get; set; }
    public string       RatedVersion { get; set; }
    public int          TipIndex { get; set; }
    public bool			TaughtPrizeBox { get; set; }
    public int          NumTimesInUpgradeFlow { get; set; }
    public int          LastNewsItemSeen { get; set; }
    public bool         TeachingWildcardReceived { get; set; }
    public bool			TaughtWildcard { get; set; }
    public bool         WonLastAttempt { get; set; }
    public DateTime     SpecialOfferTimeRemaining { get; set; }
    public DateTime     StarterPackNextViewTime { get; set; }
    public string       SpecialOfferName { get; set; }

    /// <summary>
    /// Perk count is raised by loading, which converts old booster stock into perks, and by
    /// EarnPerks; no change event is raised for it.
    /// </summary>
    public int Perks { get { return mPerks; } }
    public void         EarnPerks( int amount )
    {
        mPerks += amount;
    }

    public void         SpendPerks( int amount )
    {
        mPerks -= amount;
    }

    public bool         NeedToShowConvertedBoostsToPerks { get; set; }
    public bool         NeedToShowPerksInfo { get; set; }
    
    /// <summary>
    /// Per-episode unlock state together with the friend tokens collected toward unlocking it.
    /// </summary>
    protected List<FCampaignEpisodeUnlockData> mEpisodesUnlocked = new List<FCampaignEpisodeUnlockData>();
    protected Dictionary<string, bool> mUnitsUnlocked = new Dictionary<string, bool>();
    protected Dictionary<string, bool> mPerksUnlocked = new Dictionary<string, bool>();
    protected Dictionary<string, bool> mUpgradesUnlocked = new Dictionary<string, bool>();
    /// <summary>
    /// Maps each owned upgrade to its purchase order: starting upgrades get 0, and purchases get
    /// increasing values from GetNextUpgradeOrder.
    /// </summary>
    protected Dictionary<string, int> mUpgradesOwnedOrder = new Dictionary<string, int>();
    protected Dictionary<string, bool> mUpgradesViewedInForcedFlow = new Dictionary<string, bool>();
    /// <summary>
    /// Shared set of "new" flags for units and upgrades; keys carry a "Unit" or "Upgrade" prefix so
    /// the two kinds never collide.
    /// </summary>
    protected Dictionary<string, bool> mNewThings = new Dictionary<string, bool>();
    protected Dictionary<string, FConsumableInfo> mConsumableInfo = new Dictionary<string, FConsumableInfo>();
    protected Dictionary<string, bool> mNonConsumableIAPs = new Dictionary<string, bool>();
    protected Dictionary<string, DateTime> mLastGiftSentTimes = new Dictionary<string, DateTime>();

    protected Dictionary<string, string> mExperimentInit = new Dictionary<string, string>();

    protected Dictionary<string, FLevelInfo> mLevelInfo = new Dictionary<string, FLevelInfo>();

    /// <summary>
    /// These getters hand out the live collections, so callers that modify them change the saved
    /// state directly.
    /// </summary>
    public List<FCampaignEpisodeUnlockData> EpisodesUnlocked { get { return mEpisodesUnlocked; } }
    public Dictionary<string, bool> UnitsUnlocked { get { return mUnitsUnlocked; } }
    public Dictionary<string, bool> PerksUnlocked { get { return mPerksUnlocked; } }
    public Dictionary<string, bool> UpgradesUnlocked { get { return mUpgradesUnlocked; } }
    public Dictionary<string, int> UpgradesOwnedOrder { get { return mUpgradesOwnedOrder; } }
    public Dictionary<string, bool> UpgradesViewedInForcedFlow { get { return mUpgradesViewedInForcedFlow; } }
    public Dictionary<string, bool> NewThings { get { return mNewThings; } }
    public Dictionary<string, FConsumableInfo> ConsumableInfo { get { return mConsumableInfo; } }
    public Dictionary<string, bool> NonConsumableIAPs { get { return mNonConsumableIAPs; } }
    public Dictionary<string, DateTime> LastGiftSentTimes { get { return mLastGiftSentTimes; } }
    public Dictionary<string, string> ExperimentInit { get { return mExperimentInit; } }
    public Dictionary<string, FLevelInfo> LevelInfo { get { return mLevelInfo; } }

    /// <summary>
    /// Set by Load; RealSave refuses to write until it is true, so a save that has not been loaded
    /// is never overwritten with defaults.
    /// </summary>
    public bool HasLoaded { get; set; }
    /// <summary>
    /// Raised by Save and cleared at the end of a successful RealSave.
    /// </summary>
    public bool NeedSave { get; set; }
    /// <summary>
    /// Set when RealSave is asked for a normal save while a previous write is still running.
    /// </summary>
    public bool QueuedSave { get; set; }
    public bool IsBuyer { get; set; }
    public bool CommentReward { get; set; }
        
    //
    // Save/Load
    //
    
    public void PreInit()
    {
        // MinValue and Empty act as "not yet known" markers that PreLoadXml and HandleInstall test
        // for.
        InstalledDateTime = DateTime.MinValue;
        PlayerGuid = Guid.Empty;
        // Assigning Filename also builds the FSaveFile for the active profile.
        Filename = FProfileManager.ActiveProfile.Filename;  // remember what file we're writing
    }

    /// <summary>
    /// When fromLoad is true, PreInit is skipped so the filename, install time and player id
    /// already set by PreLoad survive the reset.
    /// </summary>
    public void Init(bool fromLoad)
    {
        mVersion = CurrentVersion;
        if (!fromLoad )
        {
            // Only a fresh start (not a load) clears identity and rebinds the save file.
            PreInit();
        }

        mGold = 0;
        Lives = DefaultMaximumLives;
        MaximumLives = DefaultMaximumLives;
        EffectVolume = DefaultEffectVolume;
        MusicVolume = DefaultMusicVolume;
        HintDelay = DefaultHintDelay;
        CurrentLevel = 0;
        LifeRegenTime = DateTime.MinValue;
        ShowedAdCalendarTime = DateTime.UtcNow;
        ShowedAdAttemptCount = 0;
        AskedToRateCalendarTime = DateTime.UtcNow;
        SessionStartDateTime = DateTime.UtcNow;
        SessionSavedDateTime = DateTime.UtcNow;
        // Locked means RealSave writes SessionSavedDateTime as it stands instead of stamping the
        // current time.
        SessionSavedDateTimeLocked = true;
        NumSessions = 0;
        TotalLevelAttempts = 0;
        TotalWins = 0;
        SessionLevelAttempts = 0;
        SessionWins = 0;
        WonLastAttempt = false;
        // "NeverRated" is neither the "NeverAsk" sentinel nor a version string, so CanAskToRate
        // returns true after a reset.
        RatedVersion = "NeverRated";
        SecondsPerLife = DefaultSecondsPerLife;
        HitpointBarsAlwaysOn = DefaultHitpointBarsAlwaysOn;
        ManualHints = DefaultManualHints;
        NotifyLives = false;
        Stars = 0;
        ComboServerSessionToken = null;
        DoubleTapTimeout = DefaultDoubleTapTimeout;
        TipIndex = 0;
        TaughtPrizeBox = false;
        NumTimesInUpgradeFlow = 0;
        LastNewsItemSeen = -1;
        TeachingWildcardReceived = false;
        TaughtWildcard = false;
        SpecialOfferTimeRemaining = DateTime.MinValue;
        SpecialOfferName = "Generic";
        // MaxValue keeps the starter pack from showing until CheckForStarterPack sets a real time.
        StarterPackNextViewTime = DateTime.MaxValue;
        mPerks = 0;
        NeedToShowConvertedBoostsToPerks = false;
        NeedToShowPerksInfo = false;

        // The reset methods run with clear set to true, which empties each collection and then
        // adds the entries that start unlocked or owned.
        ResetEpisodeLocks();
        ResetLevelInfo();
        ResetUnitLocks();
        ResetUpgradeLocks();
        ResetOwnedUpgrades();
        ResetViewedUpgrades();
        ResetConsumables();
        ResetNonConsumables();
        ResetNewThings();
        ResetLastGiftSentTimes();
        ResetExperimentInit();
        ResetPerkLocks();
        FCustomizationManager.ResetPlayerData();

        CommentReward = false;
    }

    /// <summary>
    /// Only marks the data dirty; the write itself happens when RealSave runs.
    /// </summary>
    public void Save()
    {
        NeedSave = true;
    }
    
    /// <summary>
    /// With no backup name this writes the profile save; a backup name writes a separate file and
    /// waits for it to finish. blockUntilDone only applies to the profile save.
    /// </summary>
    public void RealSave( string toBackupFilename = null, bool blockUntilDone = false )
    {
        // Blocks writing before a load has filled the data, which would replace real progress with
        // defaults.
        if( HasLoaded == false )
            return;

        if( BlockSaves )
            return;

        // A profile save cannot start while another is being written, so the request is remembered
        // in QueuedSave instead. Backup saves skip this check.
        if( toBackupFilename == null && mSaveFile.SaveInProgess )
        {
            QueuedSave = true;
            return;
        }
        QueuedSave = false;

        Stopwatch s = Stopwatch.StartNew();

        // The root element is named ComboSave and carries the current version as an attribute.
        XmlElement root = FUtil.CreateXmlDoc( "ComboSave", new object[]
        {
            "Version", CurrentVersion
        });

        root.AddChild( "Gold", Gold );
        root.AddChild( "Lives", Lives );
        root.AddChild( "MaximumLives", MaximumLives );
        root.AddChild( "EffectVolume", EffectVolume );
        root.AddChild( "MusicVolume", MusicVolume );
        root.AddChild( "HintDelay", HintDelay );
        root.AddChild( "CurrentLevel", CurrentLevel );
        root.AddChild( "LifeRegenTime", LifeRegenTime );

        root.AddChild( "ShowedAdCalendarTime", ShowedAdCalendarTime );
        root.AddChild( "ShowedAdAttemptCount", ShowedAdAttemptCount );
        root.AddChild( "AskedToRateCalendarTime", AskedToRateCalendarTime );

        root.AddChild( "InstalledDateTime", InstalledDateTime );
        root.AddChild( "SessionStartDateTime", SessionStartDateTime );
        // While unlocked, each save stamps the current time as the last save time.
        if( SessionSavedDateTimeLocked == false )
            SessionSavedDateTime = DateTime.UtcNow;
        root.AddChild( "SessionSavedDateTime", SessionSavedDateTime );
        root.AddChild( "PlayerGuid", PlayerGuid.ToString() );
        root.AddChild( "NumSessions", NumSessions );
        root.AddChild( "TotalLevelAttempts", TotalLevelAttempts );
        root.AddChild( "TotalWins", TotalWins );
        root.AddChild( "RatedVersion", RatedVersion );

        root.AddChild( "SecondsPerLife", SecondsPerLife );
        root.AddChild( "HitpointBarsAlwaysOn", HitpointBarsAlwaysOn );
        root.AddChild( "ManualHints", ManualHints );
        root.AddChild( "NotifyLives", NotifyLives );

        // Level data is written in the LevelInfo format; LoadLevelInfo also accepts the older
        // LevelsUnlocked and LevelScores forms.
        SaveLevelInfo( root );
        root.AddChildDict( "UnitsUnlocked", mUnitsUnlocked, "Unit", "Unlocked", "Entry" );
        root.AddChildDict( "PerksUnlocked", mPerksUnlocked, "Perk", "Unlocked", "Entry" );
        root.AddChildDict( "UpgradesUnlocked", mUpgradesUnlocked, "Upgrade", "Unlocked", "Entry" );
        root.AddChildDict( "UpgradesOwnedOrder", mUpgradesOwnedOrder, "Upgrade", "Order", "Entry" );
        root.AddChildDict( "UpgradesViewedInForcedFlow", mUpgradesViewedInForcedFlow, "Upgrade", "Viewed", "Entry" );
        root.AddChildDict( "NewThings", mNewThings, "Thing", "New", "Entry" );
        SaveConsumableInfo( root );
        root.AddChildDict( "NonConsumableIAPs", mNonConsumableIAPs, "IAP", "Purchased", "Entry" );
        // Gift times are written in ticks form, and LoadXml reads them with the matching ticks
        // reader.
        root.AddChildDictDateTimeTicks( "LastGiftSentTimes", mLastGiftSentTimes, "UserID", "Time", "Entry" );

        root.AddChildDict( "ExperimentInit", mExperimentInit, "Experiment", "Init", "Entry" );

        root.AddChild( "Stars", Stars );
        // The token element is left out when there is no token, and loading then gets null back.
        if( ComboServerSessionToken != null )
            root.AddChild( "ComboServerSessionToken", ComboServerSessionToken );
        root.AddChild( "DoubleTapTimeout", DoubleTapTimeout );
        root.AddChild( "TipIndex", TipIndex );
        root.AddChild( "TaughtPrizeBox", TaughtPrizeBox );
        root.AddChild( "NumTimesInUpgradeFlow", NumTimesInUpgradeFlow );
        root.AddChild( "LastNewsItemSeen", LastNewsItemSeen );
        root.AddChild( "TeachingWildcardReceived", TeachingWildcardReceived );
        root.AddChild( "TaughtWildcard", TaughtWildcard );
        root.AddChild( "WonLastAttempt", WonLastAttempt );
        root.AddChild( "SpecialOfferTimeRemaining", SpecialOfferTimeRemaining );
        root.AddChild( "StarterPackNextViewTime", StarterPackNextViewTime );
        root.AddChild( "SpecialOfferName", SpecialOfferName );
        root.AddChild( "IsBuyer", IsBuyer );
        root.AddChild( "Perks", Perks );
        root.AddChild( "NeedToShowConvertedBoostsToPerks", NeedToShowConvertedBoostsToPerks );
        root.AddChild( "NeedToShowPerksInfo", NeedToShowPerksInfo );
        root.AddChild( "CommentReward", CommentReward );

        SaveEpisodesUnlocked( root );

        FCustomizationManager.SavePlayerData( root );

        FStat.SavePlayerData( root );

        // A profile save goes through the existing mSaveFile with the XML tree; a backup goes
        // through a new FSaveFile with the document converted to a string.
        if( toBackupFilename == null )
        {
            mSaveFile.Save( root );
            if( blockUntilDone )
            {
                // Spins until the write reports completion when the caller asked to block.
                while( mSaveFile.SaveInProgess )
                {}
            }
        }
        else
        {
            FSaveFile backupFile = new FSaveFile( toBackupFilename, false, false, false );
            backupFile.Save( root.ConvertDocToString() );

            while( backupFile.SaveInProgess )
            {}
        }

        // After writing, progress is pushed to one of two online services depending on whether the
        // language check reports Chinese.
        if( Yodo1Manager.IsLanguageChinese() )
        {
            Yodo1SnsManager.Instance.SetUserProgress();
        }
        else
        {
            FComboServer.SetUserProgress();
        }

        s.Stop();

        // Reached only when the write was started; early returns above leave NeedSave set.
        NeedSave = false;
    }

    /// <summary>
    /// Writes one Level child per dictionary entry under a LevelInfo element, with the level name
    /// in the Name attribute and the remaining fields written by FLevelInfo.Save.
    /// </summary>
    protected void        SaveLevelInfo( XmlElement root )
    {
        // create int attribute child
        XmlElement parent = root.AddChild( "LevelInfo" );

        foreach( KeyValuePair<string, FLevelInfo> kvp in mLevelInfo )
        {
            FLevelInfo li = kvp.Value;
            XmlElement chElem = parent.AddChild( "Level", null, new object[]
            {
                "Name", kvp.Key
            });

            li.Save( chElem );
        }
    }

    /// <summary>
    /// Reads older save formats first: a LevelsUnlocked table where only true entries unlock a
    /// level, and a LevelScores table. The newer LevelInfo elements are read after them, so when
    /// both exist their data is applied last.
    /// </summary>
    protected void        LoadLevelInfo( XmlElement root )
    {
        Dictionary<string, bool> unlockInfo = root.GetChildDictBool( "LevelsUnlocked", "Level", "Unlocked", true );
        if( unlockInfo != null )
        {
            foreach( KeyValuePair<string, bool> kvp in unlockInfo )
            {
                if( kvp.Value == true )
                {
                    FLevelInfo li = GetLevelInfo( kvp.Key, true );
                    li.Unlocked = true;
                }
            }
        }

        Dictionary<string, int> scoreInfo = root.GetChildDictInt( "LevelScores", "Level", "Score", true );
        if( scoreInfo != null )
        {
            foreach( KeyValuePair<string, int> kvp in scoreInfo )
            {
                FLevelInfo li = GetLevelInfo( kvp.Key, true );
                li.Score = kvp.Value;
            }
        }

        XmlElement parent = root.GetChild( "LevelInfo" );
        if( parent == null )
            return;

        // Non-element nodes and elements with no Name attribute are skipped; every named element
        // gets an entry, created if needed.
        foreach( XmlNode node in parent.ChildNodes )
        {
            if( node.NodeType != XmlNodeType.Element )
                continue;

            XmlElement chElem = node as XmlElement;
            string levelName = chElem.GetAttrib( "Name" );
            if( levelName == null )
                continue;

            FLevelInfo li = GetLevelInfo( levelName, true );
            li.Load( chElem, levelName );
        }
    }

    /// <summary>
    /// Mirrors SaveLevelInfo: one ConsumableInfo child per entry, named by the Name attribute and
    /// filled by FConsumableInfo.Save.
    /// </summary>
    protected void        SaveConsumableInfo( XmlElement root )
    {
        // create int attribute child
        XmlElement parent = root.AddChild( "ConsumableInfo" );

        foreach( KeyValuePair<string, FConsumableInfo> kvp in mConsumableInfo )
        {
            FConsumableInfo ci = kvp.Value;
            XmlElement chElem = parent.AddChild( "ConsumableInfo", null, new object[]
            {
                "Name", kvp.Key
            });

            ci.Save( chElem );
        }
    }

    /// <summary>
    /// Reads the older Consumables table and the newer ConsumableInfo elements, and drops any name
    /// the consumable manager does not know. Stock of booster consumables is not kept; each
    /// positive booster amount is added to mPerks and flags NeedToShowConvertedBoostsToPerks.
    /// </summary>
    protected void        LoadConsumableInfo( XmlElement root )
    {
        Dictionary<string, int> consumableInfo = root.GetChildDictInt( "Consumables", "Consumable", "Amount", false );
        if( consumableInfo != null )
        {
            foreach( KeyValuePair<string, int> kvp in consumableInfo )
            {
                string cName = kvp.Key;
                FConsumableProto cons = FApp.ConsumableManager.GetConsumableProto( cName );
                if( cons == null )
                    continue;

                if( cons.Booster && kvp.Value > 0 )
                {
                    mPerks += kvp.Value;
                    NeedToShowConvertedBoostsToPerks = true;
                }

                else if( kvp.Value > 0 )
                {
                    // Older saves recorded no split between free and paid stock, so the whole
                    // amount is treated as free.
                    FConsumableInfo ci = GetConsumableInfo( cName, true );
                    ci.Amount = kvp.Value;
                    ci.FreeAmount = kvp.Value;
                }
            }
        }

        XmlElement parent = root.GetChild( "ConsumableInfo" );
        if( parent == null )
            return;

        FConsumableInfo wildcardInfo = null;
        foreach( XmlNode node in parent.ChildNodes )
        {
            if( node.NodeType != XmlNodeType.Element )
                continue;

            XmlElement chElem = node as XmlElement;
            string itemName = chElem.GetAttrib( "Name" );
            if( itemName == null )
                continue;

            FConsumableProto cons = FApp.ConsumableManager.GetConsumableProto( itemName );
            if( cons == null )
                continue;

            // Booster elements are parsed into a throwaway object only to read their amount for
            // the perk conversion.
            if( cons.Booster )
            {
                FConsumableInfo ci = new FConsumableInfo();
                ci.Load( chElem );
                if( ci.Amount > 0 )
                {
                    mPerks += ci.Amount;
                    NeedToShowConvertedBoostsToPerks = true;
                }
            }
            else
            {
                FConsumableInfo ci = GetConsumableInfo( itemName, true );
                ci.Load( chElem );
                
                if( itemName == "Wildcard" )
                {
                    wildcardInfo = ci;
                }
            }
        }

        // Wildcard stock is moved into CollectAll. For example, Wildcard 2 (free 1) plus
        // CollectAll 3 (free 0) becomes CollectAll 5 (free 1) and Wildcard 0.
        if( wildcardInfo != null && wildcardInfo.Amount > 0  )
        {
            FConsumableInfo ci = GetConsumableInfo( "CollectAll", true );
            if( ci != null )
            {
                ci.Amount += wildcardInfo.Amount;
                ci.FreeAmount += wildcardInfo.FreeAmount;

                wildcardInfo.Amount = 0;
                wildcardInfo.FreeAmount = 0;
            }
        }
    }

    /// <summary>
    /// Writes each episode as an Episode element with Name and Unlocked attributes and one Friend
    /// child per collected friend token.
    /// </summary>
    protected void              SaveEpisodesUnlocked( XmlElement root )
    {
        XmlElement parent = root.AddChild( "EpisodesUnlocked" );

        foreach( FCampaignEpisodeUnlockData uData in mEpisodesUnlocked )
        {
            XmlElement episodeElement = parent.AddChild( "Episode" );
            episodeElement.AddAttribute( "Name", uData.EpisodeName );
            episodeElement.AddAttribute( "Unlocked", uData.Unlocked.ToString() );

            for( int i = 0; i < uData.GetNumFacebookFriendIDs(); i++ )
            {
                episodeElement.AddChild( "Friend", uData.GetFacebookFriendID( i ) );
            }
        }
    }


    /// <summary>
    /// Runs PreInit, reads the save file and parses it into mLoadedXmlDoc, then returns the saved
    /// version. It returns 0 when there is no data, no root, or the parse throws. When the file
    /// holds no data, the player is treated as a new install.
    /// </summary>
    public int PreLoad()
    {
        PreInit();
        mSaveFile.Load();
        string s = mSaveFile.DataAsUTF8String;
        int savedVersion = 0;
        if( s != null )
        {
            mLoadedXmlDoc = new XmlDocument();
            // Parse failures are swallowed here; Load later only reads the document if it has a
            // root element.
            try
            {
                mLoadedXmlDoc.LoadXml( s );

                XmlElement rootElem = mLoadedXmlDoc.DocumentElement;
                if( rootElem == null )
                    return 0;

                savedVersion = PreLoadXml( rootElem );
            }
            catch( Exception )
            {
            }
        }
        else
        {
            // this is our first save, make up an id etc.
            HandleInstall();
        }

        return savedVersion;
    }

    /// <summary>
    /// Pass split as true when PreLoad has already been called, so the file is not read twice.
    /// </summary>
    public void Load( bool split )
    {
        if( !split )
            PreLoad();

        // Reset to defaults first, so anything missing from the save keeps its default instead of
        // stale in-memory data.
        Init( true );
        HasLoaded = true;

        if( mLoadedXmlDoc != null && mLoadedXmlDoc.DocumentElement != null )
            LoadXml( mLoadedXmlDoc.DocumentElement );

        // These steps run after the XML is applied because they depend on the loaded lives,
        // volumes, CurrentLevel and scores.
        CalculateLivesOnLoad();
        ForceOptions();
        ApplyUnlockedLevelWinEffects();
        UpdateStarInfo();

        // clear the document
        mLoadedXmlDoc = null;
    }

    /// <summary>
    /// Reads only the version, install time and player id. HandleInstall runs when either of the
    /// last two is missing, so older saves get an identity without losing progress.
    /// </summary>
    public int PreLoadXml( XmlElement root )
    {
        int savedVersion = root.GetAttrib( "Version", 0 );

        // if these don't exist set them
        InstalledDateTime = root.GetChildValue( "InstalledDateTime", DateTime.MinValue );
        string pg = root.GetChildValue( "PlayerGuid", (string)null );
        if( pg != null )
            PlayerGuid = new Guid( pg );

        if( InstalledDateTime == DateTime.MinValue || PlayerGuid == Guid.Empty )
            HandleInstall();

        return savedVersion;
    }

    /// <summary>
    /// Overlays every saved field onto the defaults set by Init, keeping the same element names
    /// RealSave writes.
    /// </summary>
    public int LoadXml( XmlElement root )
    {
        int savedVersion = root.GetAttrib( "Version", 0 );

        mGold = root.GetChildValue( "Gold", 0 );
        Lives = root.GetChildValue( "Lives", DefaultMaximumLives );
        MaximumLives = root.GetChildValue( "MaximumLives", DefaultMaximumLives );
        EffectVolume = root.GetChildValue( "EffectVolume", DefaultEffectVolume );
        MusicVolume = root.GetChildValue( "MusicVolume", DefaultMusicVolume );
        HintDelay = root.GetChildValue( "HintDelay", DefaultHintDelay );
        CurrentLevel = root.GetChildValue( "CurrentLevel", 0 );
        LifeRegenTime = root.GetChildValue( "LifeRegenTime", DateTime.MinValue );
        ShowedAdCalendarTime = root.GetChildValue( "ShowedAdCalendarTime", DateTime.UtcNow );
        ShowedAdAttemptCount = root.GetChildValue( "ShowedAdAttemptCount", 0 );
        AskedToRateCalendarTime = root.GetChildValue( "AskedToRateCalendarTime", DateTime.UtcNow );
        SessionStartDateTime = root.GetChildValue( "SessionStartDateTime", DateTime.UtcNow );
        SessionSavedDateTime = root.GetChildValue( "SessionSavedDateTime", DateTime.UtcNow );
        NumSessions = root.GetChildValue( "NumSessions", 0 );
        // These fields pass their current value as the second argument, which is the value Init
        // just set.
        TotalLevelAttempts = root.GetChildValue( "TotalLevelAttempts", TotalLevelAttempts );
        TotalWins = root.GetChildValue( "TotalWins", TotalWins );
        RatedVersion = root.GetChildValue( "RatedVersion", "NeverRated" );
        SecondsPerLife = root.GetChildValue( "SecondsPerLife", DefaultSecondsPerLife );
        HitpointBarsAlwaysOn = root.GetChildValue( "HitpointBarsAlwaysOn", DefaultHitpointBarsAlwaysOn );
        ManualHints = root.GetChildValue( "ManualHints", ManualHints );
        NotifyLives = root.GetChildValue( "NotifyLives", NotifyLives );

        // "Boosters" is read first and "Perks" second, so a Perks element takes precedence.
        // LoadConsumableInfo runs later and adds converted booster stock on top of this value.
        mPerks = root.GetChildValue( "Boosters", mPerks );
        mPerks = root.GetChildValue( "Perks", mPerks );
        NeedToShowConvertedBoostsToPerks = root.GetChildValue( "NeedToShowConvertedBoostsToPerks", NeedToShowConvertedBoostsToPerks );
        // NeedToShowPerksInfo uses true rather than its Init value, unlike the neighbouring
        // fields.
        NeedToShowPerksInfo = root.GetChildValue( "NeedToShowPerksInfo", true );

        LoadLevelInfo( root );
        mUnitsUnlocked = root.GetChildDictBool( "UnitsUnlocked", "Unit", "Unlocked", false );
        mPerksUnlocked = root.GetChildDictBool( "PerksUnlocked", "Perk", "Unlocked", false );
        mUpgradesUnlocked = root.GetChildDictBool( "UpgradesUnlocked", "Upgrade", "Unlocked", false );
        mUpgradesOwnedOrder = root.GetChildDictInt( "UpgradesOwnedOrder", "Upgrade", "Order", false );
        // An older boolean UpgradesOwned table is merged in, with each true entry stored at order
        // 0 like a starting upgrade.
        Dictionary<string, bool> legacyUpgradesOwned = root.GetChildDictBool( "UpgradesOwned", "Upgrade", "Owned", false );
        if( legacyUpgradesOwned != null )
        {
            foreach( KeyValuePair<string, bool> kvp in legacyUpgradesOwned )
            {
                if( kvp.Value == true )
                    mUpgradesOwnedOrder[kvp.Key] = 0;
            }
        }

        mUpgradesViewedInForcedFlow = root.GetChildDictBool( "UpgradesViewedInForcedFlow", "Upgrade", "Viewed", false );
        mNewThings = root.GetChildDictBool( "NewThings", "Thing", "New", false );
        LoadConsumableInfo( root );
        mNonConsumableIAPs = root.GetChildDictBool( "NonConsumableIAPs", "IAP", "Purchased", false );
        mLastGiftSentTimes = root.GetChildDictDateTimeTicks( "LastGiftSentTimes", "UserID", "Time", false );
        mExperimentInit = root.GetChildDictString( "ExperimentInit", "Experiment", "Init", false );

        Stars = root.GetChildValue( "Stars", 0 );
        ComboServerSessionToken = root.GetChildValue( "ComboServerSessionToken", (string)null );
        DoubleTapTimeout = root.GetChildValue( "DoubleTapTimeout", DefaultDoubleTapTimeout );
        TipIndex = root.GetChildValue( "TipIndex", 0 );
        TaughtPrizeBox = root.GetChildValue( "TaughtPrizeBox", false );
        NumTimesInUpgradeFlow = root.GetChildValue( "NumTimesInUpgradeFlow", 0 );
        LastNewsItemSeen = root.GetChildValue( "LastNewsItemSeen", -1 );
        TeachingWildcardReceived = root.GetChildValue( "TeachingWildcardReceived", false );
        // TaughtWildcard is forced on whenever the teaching wildcard was received, even if the
        // saved flag is false.
        TaughtWildcard = ( root.GetChildValue( "TaughtWildcard", false ) || TeachingWildcardReceived ); // make it the same as -Wildcard- (legacy condition)
        WonLastAttempt = root.GetChildValue( "WonLastAttempt", false );
        SpecialOfferTimeRemaining = root.GetChildValue( "SpecialOfferTimeRemaining", DateTime.MinValue );
        StarterPackNextViewTime = root.GetChildValue( "StarterPackNextViewTime", DateTime.MaxValue );
        SpecialOfferName = root.GetChildValue( "SpecialOfferName", "Generic" );
        IsBuyer = root.GetChildValue( "IsBuyer", false );
        CommentReward = root.GetChildValue( "CommentReward", false );

        LoadEpisodesUnlocked( root );

        FCustomizationManager.LoadPlayerData( root );
        FStat.LoadPlayerData( root );

        // With clear set to false, these calls only create any collection that came back null and
        // add the entries that start unlocked or owned, leaving loaded entries in place.
        ResetEpisodeLocks( false );
        ResetLevelInfo( false );
        ResetUnitLocks( false );
        ResetUpgradeLocks( false );
        ResetOwnedUpgrades( false );
        ResetViewedUpgrades( false );
        ResetNewThings( false );
        ResetConsumables( false );
        ResetNonConsumables( false );
        ResetLastGiftSentTimes( false );
        ResetExperimentInit( false );

        // fix up partial wins at end of campaign:
        if( CurrentLevel != FApp.CampaignManager.Levels.Count )
        {
            // When CurrentLevel already has stars and is not the campaign end, the player is moved
            // on and the next level is unlocked; a level 7 with stars, for example, becomes level
            // 8.
            FCampaignLevel level = FApp.CampaignManager.GetLevel( CurrentLevel );
            if( level != null && level.GetStarCount() > 0 )
            {
                FCampaignLevel nextLevel = FApp.CampaignManager.GetLevel( CurrentLevel + 1 );
                if( nextLevel != null )
                {
                    CurrentLevel++;
                    nextLevel.Unlock( false );
                }
            }
        }

        return savedVersion;
    }

    /// <summary>
    /// Replaces the episode list from the EpisodesUnlocked element. It returns false and leaves the
    /// list empty when the element is absent.
    /// </summary>
    protected bool         LoadEpisodesUnlocked( XmlElement root )
    {
        mEpisodesUnlocked = new List<FCampaignEpisodeUnlockData>();
        XmlElement episodesElement = root.GetChild( "EpisodesUnlocked" );
        if( episodesElement == null )
            return false;

        foreach (XmlNode node in episodesElement.ChildNodes)
        {
            if( node.NodeType != XmlNodeType.Element )
                continue;

            XmlElement chElem = node as XmlElement;
            string episodeName = chElem.GetAttrib( "Name" );
            if( string.IsNullOrEmpty( episodeName ) )
                continue;

            FCampaignEpisodeUnlockData uData = new FCampaignEpisodeUnlockData();
            mEpisodesUnlocked.Add( uData );
            uData.EpisodeName = episodeName;
            
			// Unlocked stays false unless the attribute is present and GetAttrib reports that it
			// read it.
			bool unlocked = false;
            uData.Unlocked = false;
            if( chElem.GetAttrib( "Unlocked", ref unlocked ) )
                uData.Unlocked = unlocked;

            // The inner text of each child node with non-empty text is taken as a friend id,
            // whatever the child's element name.
            foreach (XmlNode frNode in node.ChildNodes)
            {
                if( !string.IsNullOrEmpty( frNode.InnerText ) )
                    uData.AddFacebookFriendID( frNode.InnerText );
            }
        }
        return true;
    }

    /// <summary>
    /// Stores a single value in PlayerPrefs, separately from the XML save, so RealSave does not
    /// write it.
    /// </summary>
    public void SaveGenericKey( string name, string value )
    {
		PreviewLabs.PlayerPrefs.SetString( name, value );
    }

    public string LoadGenericKey( string name, string defaultValue )
    {
        return PreviewLabs.PlayerPrefs.GetString( name, defaultValue );
    }

    //
    // UTILITY
    //
    
    public void ForceOptions()
    {
        // Pushes the stored volumes to the sound manager when one exists; the data is still kept
        // if it does not.
        if( FApp.SoundManager != null )
        {
            FApp.SoundManager.EffectVolume = EffectVolume;
            FApp.SoundManager.MusicVolume = MusicVolume;
        }
    }
    
    /// <summary>
    /// Wipes all progress and PlayerPrefs, then restores the session token, install time and player
    /// id, because Init(false) resets the last two through PreInit. It then marks the data for
    /// saving and clears server-side progress.
    /// </summary>
    public void ClearAll()
    {
        string tempComboSessions = ComboServerSessionToken;

        PreviewLabs.PlayerPrefs.DeleteAll();

        DateTime tempInstalledDT = InstalledDateTime;
        Guid tempPlayerGuid = PlayerGuid;

        Init( false );
        ForceOptions();
        FApp.ResetUpgradeableData();

        ComboServerSessionToken = tempComboSessions;
        InstalledDateTime = tempInstalledDT;
        PlayerGuid = tempPlayerGuid;

        Save();

        FComboServer.ClearUserProgress();
    }

    /// <summary>
    /// Same reset as ClearAll, except that lives, the regeneration timestamp and both volumes are
    /// also restored after Init(false).
    /// </summary>
    public void ClearAllExceptPurchases()
    {
        PreviewLabs.PlayerPrefs.DeleteAll();

        int tempLives = Lives;
        DateTime tempLifeDT = LifeRegenTime;
        string tempComboSessions = ComboServerSessionToken;
        DateTime tempInstalledDT = InstalledDateTime;
        Guid tempPlayerGuid = PlayerGuid;
        float tempEffectVol = EffectVolume;
        float tempMusicVol = MusicVolume;

        Init( false );
        FApp.ResetUpgradeableData();

        Lives = tempLives;
        LifeRegenTime = tempLifeDT;
        ComboServerSessionToken = tempComboSessions;
        InstalledDateTime = tempInstalledDT;
        PlayerGuid = tempPlayerGuid;
        EffectVolume = tempEffectVol;
        MusicVolume = tempMusicVol;

        Save();

        FComboServer.ClearUserProgress();
    }

    /// <summary>
    /// Returns false and logs analytics when there are no lives. Otherwise it spends one and, if
    /// lives were full before, starts the regeneration clock now.
    /// </summary>
    public bool UseLife( bool save = true )
    {
        if( Lives <= 0 )
        {
            FGoogleAnalytics.TrackEvent( "Lives", "UseAtZero" );
            FFlurry.LogEvent( "Lives_UseAtZero" );
            return false;
        }

        Lives--;
        // For example, with MaximumLives 5 and Lives 5, Lives becomes 4 and 4+1 >= 5 restarts the
        // clock. With Lives 3, the running clock is left alone.
        if( Lives + 1 >= MaximumLives )
            LifeRegenTime = DateTime.UtcNow;

        FGoogleAnalytics.TrackEvent( "Lives", "Use" );
        FFlurry.LogEvent( "Lives_Use" );

        if( save )
            Save();

        return true;
    }

    /// <summary>
    /// Clamps at MaximumLives: Lives 4 plus 3 with a maximum of 5 gives 5. LifeRegenTime is not
    /// changed.
    /// </summary>
    public void AddLife( int amount, bool save = true )
    {
        Lives += amount;
        if( Lives > MaximumLives )
            Lives = MaximumLives;

        if( save )
            Save();
    }

    public void UpdateLives()
    {
        CalculateLivesOnLoad();
    }

    /// <summary>
    /// Adds one life for each full SecondsPerLife since LifeRegenTime, stopping at the maximum.
    /// With 1800 s per life, Lives 2 of 5 and 4000 s elapsed, Lives becomes 4 and 400 s remain. The
    /// clock is then moved to now minus 400 s so the partial interval carries over.
    /// </summary>
    protected void CalculateLivesOnLoad()
    {
        // When lives are full the timer is not advanced here; UseLife restarts it when the first
        // life is spent.
        if( Lives >= MaximumLives )
            return; // it's full, need to record that we're full at this time

        int preExtra = Lives;

        TimeSpan elapsed = DateTime.UtcNow - LifeRegenTime;
        TimeSpan livesSpan = TimeSpan.FromSeconds( SecondsPerLife );
        while( elapsed.TotalSeconds >= SecondsPerLife )
        {
            Lives++;
            if( Lives >= MaximumLives )
            {
                Lives = MaximumLives;
                LifeRegenTime = DateTime.UtcNow;
                return;
            }
            elapsed = elapsed.Subtract( livesSpan );
        }

        if( preExtra < Lives )
        {
            LifeRegenTime = DateTime.UtcNow;
            LifeRegenTime -= elapsed;
        }
    }

    /// <summary>
    /// Time left until the next life arrives. With 1800 s per life and 400 s since LifeRegenTime,
    /// it returns 1400. It returns 0 when lives are full or when the elapsed time would already
    /// refill every missing life.
    /// </summary>
    public int SecondsToNextLife()
    {
        if( Lives >= MaximumLives )
            return 0;

        TimeSpan t = DateTime.UtcNow - LifeRegenTime;
        TimeSpan l = TimeSpan.FromSeconds( SecondsPerLife );
        if( t.TotalSeconds > l.TotalSeconds * ( MaximumLives - Lives ) )
            return 0;
        while( t.TotalSeconds >= SecondsPerLife )
        {
            t = t.Subtract( l );
        }
        int elapsedSeconds = Mathf.FloorToInt( (float)t.TotalSeconds );
        return SecondsPerLife - elapsedSeconds;
    }

    /// <summary>
    /// Next-life wait plus a full interval for each further missing life. With Lives 2 of 5 and
    /// 1400 s to the next, it returns 1400 + 2 × 1800 = 5000.
    /// </summary>
    public int SecondsToFullLives()
    {
        if( Lives >= MaximumLives )
            return 0;

        int next = SecondsToNextLife();
        int numRemaining = MaximumLives - Lives - 1;
        if( numRemaining > 0 )
            next += numRemaining * SecondsPerLife;

        return next;
    }

    /// <summary>
    /// forGold charges TempRefillLivesCost and fails when the balance is too low; without it, lives
    /// refill at no charge.
    /// </summary>
    public bool TempRefillLives( bool forGold )
    {
        if( forGold )
        {
            if( Gold < TempRefillLivesCost )
            {
                FGoogleAnalytics.TrackEvent( "Lives", "RefillFail" );
                FFlurry.LogEvent( "Lives_RefillFail" );
                return false;
            }
            SpendGold( TempRefillLivesCost );
        }

        Lives = MaximumLives;
        Save();

        FGoogleAnalytics.TrackEvent( "Lives", "Refill" );
        FFlurry.LogEvent( "Lives_Refill" );

        return true;
    }

    /// <summary>
    /// The gold check happens before resurrecting, but gold is only spent after ResurrectGame
    /// succeeds, so a failed resurrect costs nothing.
    /// </summary>
    public bool TempRefillTurns( bool forGold )
    {
        if( FApp.World == null )
            return false;

        if( forGold && Gold < TempRefillTurnsCost )
        {
            FGoogleAnalytics.TrackEvent( "Turns", "RefillFail" );
            FFlurry.LogEvent( "Turns_RefillFail" );

            return false;
        }

        if( FApp.World.ResurrectGame( TempRefillTurnsAmount ) != false )
        {
            if( forGold )
            {
                SpendGold( TempRefillTurnsCost );
            }

            Save();

            FGoogleAnalytics.TrackEvent( "Turns", "Refill" );
            FFlurry.LogEvent( "Turns_Refill" );

            return true;
        }
        return false;
    }

    /// <summary>
    /// Episode names are matched without regard to case here and in the other episode lookups;
    /// unknown or empty names count as locked.
    /// </summary>
    public bool IsEpisodeUnlocked( string episodeName )
    {
        if( string.IsNullOrEmpty( episodeName ) )
            return false;

        foreach( FCampaignEpisodeUnlockData uData in mEpisodesUnlocked )
        {
            if( string.Compare( uData.EpisodeName, episodeName, StringComparison.OrdinalIgnoreCase ) == 0 )
            {
                return uData.Unlocked;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the number of friend tokens collected for the episode, or 0 when it has no entry.
    /// </summary>
    public int GetNumUnlockTokens( string episodeName )
    {
        if( string.IsNullOrEmpty( episodeName ) )
            return 0;

        foreach( FCampaignEpisodeUnlockData uData in mEpisodesUnlocked )
        {
            if( string.Compare( uData.EpisodeName, episodeName, StringComparison.OrdinalIgnoreCase ) == 0 )
            {
                return uData.FacebookFriendIDs.Count;
            }
        }
        return 0;
    }

    /// <summary>
    /// Marks an existing entry unlocked or appends a new unlocked one, and returns it. An empty
    /// name returns null. No event is raised here.
    /// </summary>
    public FCampaignEpisodeUnlockData   UnlockEpisode( string episodeName )
    {
        if( string.IsNullOrEmpty( episodeName ) )
            return null;

        foreach( FCampaignEpisodeUnlockData uData in mEpisodesUnlocked )
        {
            if( string.Compare( uData.EpisodeName, episodeName, StringComparison.OrdinalIgnoreCase ) == 0 )
            {
                uData.Unlocked = true;
                return uData;
            }
        }

        FCampaignEpisodeUnlockData newData = new FCampaignEpisodeUnlockData();
        newData.EpisodeName = episodeName;
        newData.Unlocked = true;
        mEpisodesUnlocked.Add( newData );

        return newData;
    }

    /// <summary>
    /// Finds the first episode whose IAPName matches, unlocks it and discards its collected friend
    /// tokens. Names that match no episode change nothing.
    /// </summary>
    public void             UnlockEpisodeWithIAP( string iapName )
    {
        FCampaignEpisode episode = null;
        for( int i = 0; i < FApp.CampaignManager.NumEpisodes; i++ )
        {
            FCampaignEpisode ce = FApp.CampaignManager.GetEpisode( i );
            if( ce != null && string.Compare( ce.IAPName, iapName, StringComparison.OrdinalIgnoreCase ) == 0 )
            {
                episode = ce;
                break;
            }
        }

        if( episode != null )
        {
            FCampaignEpisodeUnlockData uData = UnlockEpisode( episode.Name );
            if( uData != null && uData.FacebookFriendIDs != null )
                uData.FacebookFriendIDs.Clear();
        }
    }

    /// <summary>
    /// Records a friend's token toward a still-locked episode, creating its entry if needed. Once
    /// the count reaches NumFriendTokensToUnlockEpisode (3), the episode unlocks and
    /// EpisodeUnlockedEvent fires. Tokens are ignored for episodes that are already unlocked.
    /// </summary>
    public void             AddUnlockTokenToNextEpisode( string facebookFriendID, string episodeName )
    {
        if( string.IsNullOrEmpty( facebookFriendID ) || string.IsNullOrEmpty( episodeName ) )
            return;

        FCampaignEpisode episode = FApp.CampaignManager.GetEpisode( episodeName );
        if( episode == null )
            return;

        FCampaignEpisodeUnlockData uData = null;
        foreach( FCampaignEpisodeUnlockData current in mEpisodesUnlocked )
        {
            if( string.Compare( current.EpisodeName, episode.Name, StringComparison.OrdinalIgnoreCase ) == 0 )
            {
                uData = current;
                break;
            }
        }

        if( uData == null )
        {
            uData = new FCampaignEpisodeUnlockData();
            uData.EpisodeName = episode.Name;
            uData.Unlocked = false;
            mEpisodesUnlocked.Add( uData );
        }

        if( uData.Unlocked )
            return;

        uData.AddFacebookFriendID( facebookFriendID );
        if( uData.GetNumFacebookFriendIDs() >= NumFriendTokensToUnlockEpisode )
        {
            uData.Unlocked = true;
            if( EpisodeUnlockedEvent != null )
                EpisodeUnlockedEvent();
        }
    }

    /// <summary>
    /// unlockTo below 0 unlocks every episode; otherwise indices 0..unlockTo are unlocked, capped
    /// at the last episode. For example, 2 unlocks episodes 0, 1 and 2.
    /// </summary>
    public void UnlockAllEpisodes( int unlockTo = -1 )
    {
        if( mEpisodesUnlocked == null )
            mEpisodesUnlocked = new List<FCampaignEpisodeUnlockData>();
        
        int lastEpisodeIndex = FApp.CampaignManager.NumEpisodes - 1;
        if( unlockTo >= 0 )
            lastEpisodeIndex = Math.Min( unlockTo, lastEpisodeIndex );

        for( int i = 0; i <= lastEpisodeIndex; i++ )
        {
            FCampaignEpisode episode = FApp.CampaignManager.GetEpisode( i );
            if( episode == null )
                continue;

            UnlockEpisode( episode.Name );
        }
        
    }

    public void             ResetEpisodeLocks( bool clear = true )
    {
        if( mEpisodesUnlocked == null )
            mEpisodesUnlocked = new List<FCampaignEpisodeUnlockData>();
        else if( clear )
            mEpisodesUnlocked.Clear();

        // After a reset the first episode is unlocked whenever the campaign has one.
        FCampaignEpisode ep0 = FApp.CampaignManager.GetEpisode( 0 );
        if( ep0 != null )
            UnlockEpisode( ep0.Name );
    }

    /// <summary>
    /// Returns the stored entry or null. With createIfMissing it adds an empty entry, so it returns
    /// null only for a null name.
    /// </summary>
    public FConsumableInfo      GetConsumableInfo( string name, bool createIfMissing = false )
    {
        if( name == null )
            return null;

        FConsumableInfo ci = null;
        if( mConsumableInfo.TryGetValue( name, out ci ) == false )
        {
            if( createIfMissing == false )
                return null;

            ci = new FConsumableInfo();
            mConsumableInfo[name] = ci;
        }
        return ci;
    }

    /// <summary>
    /// Same lookup-or-create rule as GetConsumableInfo, applied to level entries.
    /// </summary>
    public FLevelInfo           GetLevelInfo( string levelName, bool createIfMissing = false )
    {
        if( levelName == null )
            return null;

        FLevelInfo li = null;
        if( mLevelInfo.TryGetValue( levelName, out li ) == false )
        {
            if( createIfMissing == false )
                return null;

            li = new FLevelInfo();
            mLevelInfo[levelName] = li;
        }
        return li;
    }

    public bool                 IsLevelUnlocked( string levelName )
    {
        FLevelInfo li = GetLevelInfo( levelName );
        if( li == null )
            return false;

        return li.Unlocked;
    }

    public void                 ResetLevelInfo( bool clear = true )
    {
        if( mLevelInfo == null )
            mLevelInfo = new Dictionary<string, FLevelInfo>();
        else if( clear )
            mLevelInfo.Clear();

        // Re-unlocks every level flagged StartsUnlocked; with clear set to false, levels already
        // loaded keep their data.
        for( int i = 0; i < FApp.CampaignManager.NumberLevels; i++ )
        {
            FCampaignLevel level = FApp.CampaignManager.GetLevel( i );
            if( level == null )
                continue;

            if( level.StartsUnlocked )
                UnlockLevel( level.Name );
        }
    }

        /// <summary>
        /// unlockTo of 0 or less unlocks every level without touching scores. A positive unlockTo
        /// unlocks levels 0..unlockTo-1 and scores all but the last of them. For example, 5 unlocks
        /// levels 0–4, scores 0–3, and sets CurrentLevel to 4.
        /// </summary>
        public void                 UnlockAllLevels( int unlockTo = -1, string scoreLevel = "Gold" )
    {
        if( mLevelInfo == null )
            mLevelInfo = new Dictionary<string, FLevelInfo>();

        int unlockCount = FApp.CampaignManager.NumberLevels;
        if( unlockTo > 0 )
            unlockCount = Math.Min( unlockCount, unlockTo );

        for( int i = 0; i < unlockCount; i++ )
        {
            FCampaignLevel level = FApp.CampaignManager.GetLevel( i );
            if( level == null )
                continue;

            UnlockLevel( level.Name );

            // don't win last level
            if( unlockTo > 0 && i < unlockCount - 1 )
            {
                // An empty tier or "Gold" uses GoldScore, "Bronze" uses BronzeScore, and any other
                // text falls back to SilverScore.
                if( string.IsNullOrEmpty( scoreLevel ) )
                {
                    SetLevelScore( level.Name, level.GoldScore );
                }
                else if( String.Compare( scoreLevel, "Gold", ignoreCase: true ) == 0)
                {
                    SetLevelScore( level.Name, level.GoldScore );
                }
                else if( String.Compare( scoreLevel, "Bronze", ignoreCase: true ) == 0 )
                {
                    SetLevelScore( level.Name, level.BronzeScore );
                }
                else
                {
                    SetLevelScore( level.Name, level.SilverScore );
                }
            }
        }
        CurrentLevel = unlockCount - 1;
        ApplyUnlockedLevelWinEffects();
    }

    /// <summary>
    /// A null name is ignored. An already-unlocked level returns before the stat reset and before
    /// the event.
    /// </summary>
    public void                 UnlockLevel( string name, bool resetEpisodeTokeData = false )
    {
        FLevelInfo li = GetLevelInfo( name, true );
        if( li == null )
            return;

        if( li.Unlocked )
            return;
        
        if( resetEpisodeTokeData )
        {
            FStat.EpisodeTokensReceived.Clear();
        }

        li.Unlocked = true;

        if( LevelsUnlockedChangedEvent != null )
            LevelsUnlockedChangedEvent();
    }

    /// <summary>
    /// Returns -1 for an unknown level so callers can tell it apart from a level with zero stars.
    /// </summary>
    public int                  GetLevelStars( string levelName )
    {
        FLevelInfo li = GetLevelInfo( levelName );
        if( li == null )
            return -1;

        return li.Stars;
    }

    public int                  GetLevelScore( string levelName )
    {
        FLevelInfo li = GetLevelInfo( levelName );
        if( li == null )
            return -1;

        return li.Score;
    }

    /// <summary>
    /// Raises the level's stars and score but never lowers them, and adds any gained stars to the
    /// Stars total. It returns the number of stars gained: with 1 stored star and a score worth 3,
    /// Stars grows by 2 and 2 is returned. Unknown levels return 0 and change nothing.
    /// </summary>
    public int                  SetLevelScore( string name, int score, int newStars = -1 )
    {
        FCampaignLevel level = FApp.CampaignManager.GetLevel( name );
        if( level == null )
            return 0;

        FLevelInfo li = GetLevelInfo( name, true );
        int starCount = li.Stars;
        // A negative newStars means the count is derived from the score by the level itself.
        if( newStars < 0 )
        {
            newStars = level.ComputeStarCountForScore( score, false );
        }

        if( newStars > starCount )
        {
            Stars += ( newStars - starCount );
            li.Stars = newStars;
        }

        int oldScore = li.Score;
        if( score > oldScore )
        {
            li.Score = score;
        }

        if( newStars <= starCount )
            return 0;

        return newStars - starCount;
    }

    public bool                 IsUnitUnlocked( string unitName )
    {
        if( unitName == null )
            return false;

        bool unlocked;
        if( mUnitsUnlocked.TryGetValue( unitName, out unlocked ) == false )
            return false;

        return unlocked;
    }

    /// <summary>
    /// Marks every item type flagged StartsUnlocked; it stops early when the manager has no item
    /// list.
    /// </summary>
    public void                 ResetUnitLocks( bool clear = true )
    {
        if( mUnitsUnlocked == null )
            mUnitsUnlocked = new Dictionary<string, bool>();
        else if( clear )
            mUnitsUnlocked.Clear();

        var items = FApp.ItemTypeManager.ItemTypes;
        if ( items == null )
            return;
        
        int itemsCount = items.Count;
        for( int i = 0; i < itemsCount; i++ )
        {
            if( items[i].StartsUnlocked )
                mUnitsUnlocked[items[i].Name] = true;
        }
    }

    /// <summary>
    /// A newly unlocked unit is also flagged as new, which raises NewThingsChangedEvent before
    /// UnitsUnlockedChangedEvent.
    /// </summary>
    public void                 UnlockUnit( string name )
    {
        if( IsUnitUnlocked( name ) )
            return;

        mUnitsUnlocked[name] = true;
        SetUnitNew( name, true );

        if( UnitsUnlockedChangedEvent != null )
            UnitsUnlockedChangedEvent();
    }

    public bool                 IsPerkUnlocked( string perkName )
    {
        if( perkName == null )
            return false;

        bool unlocked;
        if( mPerksUnlocked.TryGetValue( perkName, out unlocked ) == false )
            return false;

        return unlocked;
    }

    /// <summary>
    /// Perks have no starting set, so this only creates or empties the dictionary.
    /// </summary>
    public void                 ResetPerkLocks( bool clear = true )
    {
        if( mPerksUnlocked == null )
            mPerksUnlocked = new Dictionary<string, bool>();
        else if( clear )
            mPerksUnlocked.Clear();
    }

    /// <summary>
    /// Unlike units and upgrades, unlocking a perk does not set a new flag.
    /// </summary>
    public void                 UnlockPerk( string name )
    {
        if( IsPerkUnlocked( name ) )
            return;

        mPerksUnlocked[name] = true;

        if( PerksUnlockedChangedEvent != null )
            PerksUnlockedChangedEvent();
    }

    public bool IsUpgradeUnlocked( string upgradeName )
    {
        if( upgradeName == null )
            return false;

        bool isUnlocked = false;

        if (!mUpgradesUnlocked.TryGetValue(upgradeName, out isUnlocked))
        {
            return false;
        }
        else
        {
            return isUnlocked;
        }
    }

    /// <summary>
    /// Resets the locked state of all upgrades. If clear is true the unlocked dictionary is cleared. If the dictionary is null it is initialized.
    /// </summary>
    /// <param name="clear">Indicates if we should explicitly clear the dictionary if it exists.</param>
    public void ResetUpgradeLocks(bool clear = true)
    {
        // Clear only matters when the dictionary already exists; a null one is replaced by an
        // empty one.
        if ( mUpgradesUnlocked == null )
        {
            mUpgradesUnlocked = new Dictionary<string, bool>();
        }
        else if ( clear )
        {
            mUpgradesUnlocked.Clear();
        }

        Dictionary<string, FUpgrade> upgrades = FUpgradeManager.Upgrades;

        if (upgrades == null)
        {
            return;
        }
        foreach( KeyValuePair<string, FUpgrade> kvp in upgrades )
        {
            FUpgrade upgrade = kvp.Value;
            if( upgrade.StartsUnlocked )
            {
                mUpgradesUnlocked[upgrade.Name] = true;
            }
        }
    }

    /// <summary>
    /// Unlocks an upgrade if it isn't already unlocked. Dispatches an event if the request was successful.
    /// </summary>
    /// <param name="name">A key into the upgrades dictionary to indicate an specific upgrade.</param>
    public void UnlockUpgrade(string name)
    {
        if( IsUpgradeUnlocked( name ) )
        {
            return;
        }

        mUpgradesUnlocked[name] = true;

        // The new flag is raised before UpgradesUnlockedChangedEvent, so listeners of either event
        // see both changes.
        SetUpgradeNew( name, true );

        if (UpgradesUnlockedChangedEvent != null)
        {
            UpgradesUnlockedChangedEvent();
        }
    }

    public bool HasUpgradeBeenViewed( string upgradeName )
    {
        if( upgradeName == null )
            return false;

        bool viewedInFullFlow = false;
        if( mUpgradesViewedInForcedFlow.TryGetValue( upgradeName, out viewedInFullFlow ) == false )
        {
            return false;
        }

        return viewedInFullFlow;
    }

    /// <summary>
    /// Upgrades the player starts owning count as already viewed, so they are kept out of the
    /// forced viewing flow.
    /// </summary>
    public void             ResetViewedUpgrades( bool clear = true )
    {
        if( mUpgradesViewedInForcedFlow == null )
            mUpgradesViewedInForcedFlow = new Dictionary<string, bool>();
        else if( clear )
            mUpgradesViewedInForcedFlow.Clear();

        Dictionary<string, FUpgrade> upgrades = FUpgradeManager.Upgrades;
        if( upgrades == null )
            return;

        foreach( KeyValuePair<string, FUpgrade> kvp in upgrades )
        {
            FUpgrade upgrade = kvp.Value;
            if( upgrade.StartsOwned )
            {
                mUpgradesViewedInForcedFlow[upgrade.Name] = true;
            }
        }
    }

    /// <summary>
    /// The view is reported to the social service before it is recorded locally; a repeat call
    /// returns before both.
    /// </summary>
    public void             MakeUpgradeViewed( string name )
    {
        if( HasUpgradeBeenViewed( name ) )
            return;

        Yodo1SnsManager.Instance.SetUpgradesViewedInForcedFlow( name, null, null );

        mUpgradesViewedInForcedFlow[name] = true;
       
    }

    /// <summary>
    /// Owned means an entry exists with an order of 0 or more.
    /// </summary>
    public bool             IsUpgradeOwned( string upgradeName )
    {
        if( upgradeName == null )
            return false;

        int order = -1;
        if( mUpgradesOwnedOrder.TryGetValue( upgradeName, out order ) == false )
            return false;

        if( order >= 0 )
            return true;

        return false;
    }

    /// <summary>
    /// Starting upgrades get order 0, which marks them owned and keeps them below every purchase
    /// order.
    /// </summary>
    public void             ResetOwnedUpgrades( bool clear = true )
    {
        if( mUpgradesOwnedOrder == null )
            mUpgradesOwnedOrder = new Dictionary<string, int>();
        else if( clear )
            mUpgradesOwnedOrder.Clear();

        Dictionary<string, FUpgrade> upgrades = FUpgradeManager.Upgrades;
        if( upgrades == null )
            return;

        foreach( KeyValuePair<string, FUpgrade> kvp in upgrades )
        {
            FUpgrade upgrade = kvp.Value;
            if( upgrade.StartsOwned )
            {
                mUpgradesOwnedOrder[upgrade.Name] = 0;
            }
        }
    }

    /// <summary>
    /// Returns one more than the highest stored order: {0, 2, 5} gives 6, and an empty or all-zero
    /// table gives 1.
    /// </summary>
    protected int   GetNextUpgradeOrder()
    {
        int max = 0; // start at 1
        foreach( KeyValuePair<string, int> kvp in mUpgradesOwnedOrder )
        {
            if( kvp.Value > max )
                max = kvp.Value;
        }
        return max + 1;
    }

    /// <summary>
    /// The purchase is reported to the social service, then stored with the next order number so
    /// the order of buying is kept.
    /// </summary>
    public void             MakeUpgradeOwned( string name )
    {
        if( IsUpgradeOwned( name ) )
            return;

        Yodo1SnsManager.Instance.SetUpgradesOwnedOrder( name );

        mUpgradesOwnedOrder[name] = GetNextUpgradeOrder();

        if( UpgradesOwnedChangedEvent != null )
            UpgradesOwnedChangedEvent();
    }

    public bool IsUnitNew( string name )
    {
        return IsThingNew( "Unit" + name );
    }

    public bool IsUpgradeNew( string name )
    {
        return IsThingNew( "Upgrade" + name );
    }

    public bool IsThingNew( string thingName )
    {
        if( thingName == null )
            return false;

        bool isNew = false;
        if( mNewThings.TryGetValue( thingName, out isNew ) == false )
            return false;

        return isNew;
    }

    public void ResetNewThings( bool clear = true )
    {
        if( mNewThings == null )
            mNewThings = new Dictionary<string, bool>();
        else if( clear )
            mNewThings.Clear();
    }

    public void SetUnitNew( string name, bool v )
    {
        SetThingNew( "Unit" + name, v );
    }

    public void SetUpgradeNew( string name, bool v )
    {
        SetThingNew( "Upgrade" + name, v );
    }
    
    /// <summary>
    /// The event fires only when the flag actually changes. Clearing a flag removes the key instead
    /// of storing false.
    /// </summary>
    public void SetThingNew( string name, bool v )
    {
        if( v )
        {
            if( IsThingNew( name ) )
                return;

            mNewThings[name] = true;
        }
        else
        {
            if( IsThingNew( name ) == false )
                return;

            mNewThings.Remove( name );
        }

        if( NewThingsChangedEvent != null )
            NewThingsChangedEvent();
    }
    
    /// <summary>
    /// Counts the attempt on the level, in the lifetime totals and in the session totals.
    /// WonLastAttempt reflects only this call.
    /// </summary>
    public void AddLevelAttempt( string levelName, bool win )
    {
        FLevelInfo li = GetLevelInfo( levelName, true );
        if( li == null )
            return;

        li.Attempts++;
        TotalLevelAttempts++;
        SessionLevelAttempts++;
        if( win )
        {
            li.Wins++;
            TotalWins++;
            SessionWins++;
            WonLastAttempt = true;
        }
        else
        {
            WonLastAttempt = false;
        }
    }

    /// <summary>
    /// Builds a JSON array of the names of unlocked levels, for example ["L1","L2"], or [] when
    /// none is unlocked. Names are inserted exactly as stored.
    /// </summary>
    public string GetLevelsUnlockedJSON()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append( "[" );
        bool any = false;
        foreach( KeyValuePair<string, FLevelInfo> kvp in mLevelInfo )
        {
            if( kvp.Value.Unlocked == false )
                continue;

            builder.Append( "\"" );
            builder.Append( kvp.Key );
            builder.Append( "\"," );
            any = true;
        }
        if( any == true )
            builder.Length--; // chops off the last comma
        builder.Append( "]" );

        return builder.ToString();
    }

    /// <summary>
    /// Lists only the keys whose value is true: {A:true, B:false, C:true} gives ["A","C"].
    /// </summary>
    protected string BuildJSONUnlockSnippet( Dictionary<string,bool> unlockDict )
    {
        var builder = new System.Text.StringBuilder();
        builder.Append( "[" );
        bool any = false;
        foreach( KeyValuePair<string, bool> kvp in unlockDict )
        {
            if( kvp.Value == false )
                continue;

            builder.Append( "\"" );
            builder.Append( kvp.Key );
            builder.Append( "\"," );
            any = true;
        }
        if( any == true )
            builder.Length--; // chops off the last comma
        builder.Append( "]" );

        return builder.ToString();
    }

    public string GetUnitsUnlockedJSON()
    {
        return BuildJSONUnlockSnippet( UnitsUnlocked );
    }

    public string GetUpgradesUnlockedJSON()
    {
        return BuildJSONUnlockSnippet( UpgradesUnlocked );
    }

    /// <summary>
    /// Lists every key in the owned table regardless of its order value, starting upgrades
    /// included.
    /// </summary>
    public string GetUpgradesOwnedJSON()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append( "[" );
        bool any = false;
        foreach( KeyValuePair<string, int> kvp in mUpgradesOwnedOrder )
        {
            builder.Append( "\"" );
            builder.Append( kvp.Key );
            builder.Append( "\"," );
            any = true;
        }
        if( any == true )
            builder.Length--; // chops off the last comma
        builder.Append( "]" );
        
        return builder.ToString();
    }
    
    /// <summary>
    /// Counts only consumables flagged ShowInGame. Booster stock is added only when includeBoosters
    /// is true.
    /// </summary>
    public int GetTotalConsumableAmount( bool includeBoosters = false )
    {
        int amount = 0;

        foreach( KeyValuePair<string, FConsumableInfo> kvp in mConsumableInfo )
        {
            FConsumableProto cons = FApp.ConsumableManager.GetConsumableProto( kvp.Key );

            if( cons.ShowInGame == false )
                continue;

            if( includeBoosters == true || cons.Booster == false )
                amount += kvp.Value.Amount;
        }
        return amount;
    }

    public int GetConsumableAmount( string name )
    {
        FConsumableInfo ci = GetConsumableInfo( name );
        if( ci == null )
            return 0;

        return ci.Amount;
    }

    /// <summary>
    /// Rejects unknown names. The total and the free share are each capped at MaxCount unless
    /// forcedTeaching is set. For example, 8 plus 5 with a MaxCount of 10 stores 10. The free share
    /// grows only when free is true.
    /// </summary>
    public bool AddConsumable( string name, int amount, bool free, bool forcedTeaching = false )
    {
        FConsumableProto cons = FApp.ConsumableManager.GetConsumableProto( name );

        if( cons == null )
            return false;

        FConsumableInfo ci = GetConsumableInfo( name, true );
        if( ci == null )
            return false;

        ci.Amount += amount;
        if( forcedTeaching == false )
            ci.Amount = Mathf.Min( ci.Amount, cons.MaxCount );

        if( free == true )
        {
            ci.FreeAmount += amount;
            if( forcedTeaching == false )
                ci.FreeAmount = Mathf.Min( ci.FreeAmount, cons.MaxCount );
        }

        if( ConsumablesChangedEvent != null )
            ConsumablesChangedEvent();

        return true;
    }

    /// <summary>
    /// Fails when there is no stock. Both counts are floored at 0. UseStat grows by one per call
    /// whatever the amount. UsePaidStat grows only when no free stock was left: with Amount 3 and
    /// Free 1, the first spend uses the free unit and the next one counts as paid.
    /// </summary>
    public bool SpendConsumable( string name, int amount )
    {
        FConsumableProto cons = FApp.ConsumableManager.GetConsumableProto( name );

        if( cons == null )
            return false;

        FConsumableInfo ci = GetConsumableInfo( name );
        if( ci == null )
            return false;

        if( ci.Amount <= 0 )
            return false;

        ci.Amount -= amount;
        ci.Amount = Mathf.Max( ci.Amount, 0 );

        cons.UseStat.Add( 1 );

        if( ci.FreeAmount > 0 )
        {
            ci.FreeAmount -= amount;
            ci.FreeAmount = Mathf.Max( ci.FreeAmount, 0 );
        }
        else
        {
            cons.UsePaidStat.Add( 1 );
        }


        if( ConsumablesChangedEvent != null )
            ConsumablesChangedEvent();
        
        return true;
    }

    /// <summary>
    /// Consumables have no starting set; the change event fires even when nothing was stored.
    /// </summary>
    public void ResetConsumables( bool clear = true )
    {
        if( mConsumableInfo == null )
            mConsumableInfo = new Dictionary<string, FConsumableInfo>();
        else if( clear )
            mConsumableInfo.Clear();
        
        if( ConsumablesChangedEvent != null )
            ConsumablesChangedEvent();
    }

    /// <summary>
    /// The player can be asked unless RatedVersion is the "NeverAsk" sentinel or equals the running
    /// version string.
    /// </summary>
    public bool CanAskToRate()
    {
        if( RatedVersion == "NeverAsk" )
            return false;

        if( RatedVersion == FVersionInfo.GetVersionString() )
            return false;

        return true;
    }

    /// <summary>
    /// The amount is floored before comparing, so 99.9 needs only 99 gold. Money and None always
    /// report false.
    /// </summary>
    public bool CanPayCost( Currency currency, float amount )
    {
        int iAmount = Mathf.FloorToInt( amount );
        
        switch( currency )
        {
            case Currency.Gold:
                return Gold >= iAmount;
            case Currency.Money:
                return false;
            default:
                return false;
        }
    }
    
    /// <summary>
    /// Floors the amount, then spends gold when there is enough. Money returns false without
    /// saving. None matches no case, so nothing is charged and the call saves and returns true.
    /// </summary>
    public bool PayCost( Currency currency, float amount, bool save = true )
    {
        int iAmount = Mathf.FloorToInt( amount );
        
        switch( currency )
        {
            case Currency.Gold:
                if( Gold < iAmount )
                    return false;
                SpendGold( iAmount );
                break;
            case Currency.Money:
                return false;
        }
        
        if( save )
            Save();
        
        return true;
    }
    
    public void ResetNonConsumables( bool clear = true )
    {
        if( mNonConsumableIAPs == null )
            mNonConsumableIAPs = new Dictionary<string, bool>();
        else if( clear )
            mNonConsumableIAPs.Clear();
    }
    
    /// <summary>
    /// Stores the purchase flag only; it is written at the next RealSave.
    /// </summary>
    public void PurchaseNonConsumableIAP( string name )
    {
        mNonConsumableIAPs[name] = true;
    }
    
    public bool HasPurchasedNonConsumableIAP( string name )
    {
        if( name == null )
            return false;
        
        bool bought = false;
        if( mNonConsumableIAPs.TryGetValue( name, out bought ) == false )
            return false;
        
        return bought;
    }
    
    /// <summary>
    /// Unlocks and reapplies win effects for every level before CurrentLevel, capped at the last
    /// level. CurrentLevel 3 covers levels 0–2, and CurrentLevel 0 or 1 covers nothing and level 0
    /// respectively.
    /// </summary>
    public void ApplyUnlockedLevelWinEffects()
    {
        int count = Math.Min( CurrentLevel - 1, FApp.CampaignManager.NumberLevels - 1 );
        for( int i = 0; i <= count; i++ )
        {
            FCampaignLevel level = FApp.CampaignManager.GetLevel( i );
            if( level == null )
                continue;
            
            level.Unlock( false );
            level.ApplyPreviousLevelWinEffects();
        }
    }

    public void ResetLastGiftSentTimes( bool clear = true )
    {
        if( mLastGiftSentTimes == null )
            mLastGiftSentTimes = new Dictionary<string, DateTime>();
        else if( clear )
            mLastGiftSentTimes.Clear();
    }
    
    public void ResetExperimentInit( bool clear = true )
    {
        if( mExperimentInit == null )
            mExperimentInit = new Dictionary<string, string>();
        else if( clear )
            mExperimentInit.Clear();
    }

    /// <summary>
    /// A recipient with no record can always receive a gift. Otherwise
    /// DefaultSecondsBetweenSendingGifts (86400) seconds must have passed since the last recorded
    /// gift.
    /// </summary>
    public bool CanSendGift( string recipientUserID )
    {
        if( mLastGiftSentTimes == null || recipientUserID == null )
            return true;
        
        if( mLastGiftSentTimes.ContainsKey( recipientUserID ) == false )
            return true;
        
        DateTime lastTime = mLastGiftSentTimes[recipientUserID];
        TimeSpan elapsed = DateTime.UtcNow - lastTime;
        return elapsed.TotalSeconds >= DefaultSecondsBetweenSendingGifts;
    }

    /// <summary>
    /// Stamps the current UTC time, which later calls to CanSendGift measure against.
    /// </summary>
    public void SetGiftSent( string recipientUserID )
    {
        if( mLastGiftSentTimes == null || recipientUserID == null )
            return;
        mLastGiftSentTimes[recipientUserID] = DateTime.UtcNow;
    }

    public int GetUpgradesUnlockedCount()
    {
        int count = 0;
        foreach( var kvp in mUpgradesUnlocked )
        {
            if( kvp.Value == true )
                count++;
        }
        return count;
    }

    /// <summary>
    /// Counts every entry in the owned table, starting upgrades included.
    /// </summary>
    public int GetUpgradesOwnedCount()
    {
        return mUpgradesOwnedOrder.Count;
    }

    /// <summary>
    /// Fills in whichever identity value is missing: a player id made from 16 bytes of
    /// cryptographic randomness, and the install time. It then starts the install report coroutine.
    /// </summary>
    protected void HandleInstall()
    {
        if( PlayerGuid == Guid.Empty )
        {
            var bytes = new byte[16];
            (new System.Security.Cryptography.RNGCryptoServiceProvider()).GetBytes( bytes );
            PlayerGuid = new Guid( bytes );
        }

        if( InstalledDateTime == DateTime.MinValue )
        {
            InstalledDateTime = DateTime.UtcNow;
        }

        FGameUtil.StartCoroutine( WaitToReportInstall() );
    }

    /// <summary>
    /// Waits up to 10 frames for the build number to become known, then logs the install event
    /// whether or not it did.
    /// </summary>
    public IEnumerator WaitToReportInstall()
    {
        int failsafeCount = 10;
        while( FVersionInfo.CoreBuildNumber < 0 && failsafeCount > 0 )
        {
            yield return null;
            failsafeCount--;
        }
        
        FMixpanel.LogEvent( "install" );
    }

    /// <summary>
    /// Maps the player id to a number from 0 to 1 using its first four bytes as an unsigned integer
    /// divided by uint.MaxValue. A randomizer first hashes the id with SHA-1, so different
    /// randomizers split players into unrelated groups.
    /// </summary>
    public float        GetRandomSubsetScore( byte[] randomizer = null )
    {
        var pid = PlayerGuid.ToByteArray();
        if( randomizer != null )
            pid = FUtil.SHA1Hash( FUtil.Concat<byte>( pid, randomizer ) );

        uint idUint = BitConverter.ToUInt32( pid, 0 );
        float idScore = ((float)idUint) / uint.MaxValue;

        return idScore;
    }

    /// <summary>
    /// The percent argument is out of 100: 25 admits players whose score is below 0.25.
    /// </summary>
    public bool         IsInRandomSubset( float percent, byte[] randomizer = null )
    {
        if( GetRandomSubsetScore( randomizer ) < .01f * percent )
            return true;
        return false;
    }

    /// <summary>
    /// Rebuilds the Stars total from stored scores and grants bonus gold for any stars that a
    /// recomputation adds. SetLevelScore adds the gained stars to Stars, and the old stars are
    /// added here. For example, old 1 and recomputed 3 gives 2 + 1 = 3.
    /// </summary>
    public void             UpdateStarInfo()
    {
        Stars = 0;
        foreach( var kvp in LevelInfo )
        {
            // Negative star counts are raised to 0 before the comparison, so they cannot lower the
            // total.
            if( kvp.Value.Stars < 0 )
                kvp.Value.Stars = 0;

            int oldStars = kvp.Value.Stars;
            int newStars = SetLevelScore( kvp.Key, kvp.Value.Score );

            if( newStars > 0 )
            {
                int totalNewStars = oldStars + newStars;
                FCampaignLevel level = FApp.CampaignManager.GetLevel( kvp.Key );
                if( level != null )
                {
                    int af = level.CalculateBonusGold( oldStars, totalNewStars );
                    EarnGold( af );
                    
                }
            }

            if( oldStars > 0 )
                Stars += oldStars;
        }
    }

    /// <summary>
    /// The offer is valid only while allowed by config, at or past the starter pack level, named,
    /// unexpired, not yet bought, and accepted by the pack's own check.
    /// </summary>
    public bool         StarterPackOfferValid()
    {
        if( FConfig.AllowStarterPack )
        {
            if( CurrentLevel >= cStarterPackLevel &&
                SpecialOfferName != "Generic" &&
                SpecialOfferTimeRemaining > DateTime.UtcNow)
            {
                var pack = FIAPManager.GetPack( SpecialOfferName );
                if( pack != null && FApp.PlayerData.HasPurchasedNonConsumableIAP( SpecialOfferName ) == false &&
                    pack.ValidateSpecialOffer() == true )
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// When the player first reaches the starter pack level, the offer starts with an expiry of now
    /// plus the configured time, or 172800 s. It is shown whenever its next view time has passed.
    /// Each successful showing delays the next by half the configured time, or by
    /// cSpecialOfferViewTime when none is configured. Returns whether the offer was shown.
    /// </summary>
    public bool         CheckForStarterPack()
    {
        bool sawOffer = false;
        if( FConfig.AllowStarterPack)
        {
            bool dirty = false;
            if( CurrentLevel >= cStarterPackLevel && SpecialOfferName == "Generic" )
            {
                // trigger initial start
                SpecialOfferName = "StarterPack";
                int showTime = ( FConfig.StarterPackOfferTimeInSeconds > 0 ) ? (int)FConfig.StarterPackOfferTimeInSeconds : cSpecialOfferViewTime; 
                SpecialOfferTimeRemaining = DateTime.UtcNow + TimeSpan.FromSeconds( showTime );
                StarterPackNextViewTime = DateTime.UtcNow;
                dirty = true;
            }
            
            if( SpecialOfferName != "Generic" && 
                SpecialOfferTimeRemaining > DateTime.UtcNow && 
                StarterPackNextViewTime <= DateTime.UtcNow )
            {
                sawOffer = FApp.HUD.PageSpecialOffer.SetupAndDisplay( SpecialOfferName );
                if( sawOffer  )
                {
                    // For example, a configured 7200 s gives a two-hour offer that can be shown
                    // again every 3600 s.
                    int showTime = ( FConfig.StarterPackOfferTimeInSeconds > 0 ) ? (int)(FConfig.StarterPackOfferTimeInSeconds * 0.5f) : cSpecialOfferViewTime; 
                    StarterPackNextViewTime = DateTime.UtcNow + TimeSpan.FromSeconds( showTime );
                }
            }
            
            if( dirty == true )
            {
                Save();
            }
        }
        return sawOffer;
    }
    /// <summary>
    /// Acts on the global FApp.PlayerData instance rather than on this object, then marks it for
    /// saving.
    /// </summary>
    public void NewSession()
    {
        FApp.PlayerData.NumSessions++;
        FApp.PlayerData.SessionLevelAttempts = 0;
        FApp.PlayerData.SessionWins = 0;
        FApp.PlayerData.Save();
    }

    /// <summary>
    /// Overwrites any existing value for the experiment.
    /// </summary>
    public void SetExperimentInit( string experiment, string initValue )
    {
        mExperimentInit[experiment] = initValue;
    }
    
    public string GetExperimentInit( string experiment )
    {
        string ret = mExperimentInit.Get<string, string>( experiment );
        return ret;
    }

    /// <summary>
    /// Calls to PDLog are kept only in builds that define DEBUG_PLAYER_SAVE_DATA.
    /// </summary>
    [Conditional( "DEBUG_PLAYER_SAVE_DATA" )]
    public void PDLog( string str )
    {
        if( BlockSaves )
            return;
    }
}
