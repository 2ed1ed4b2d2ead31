using System;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

public class FApp
{
    public const float cTimeMultitaskedOutForProgressRefresh = 60.0f;   //  If the app has been in the background longer than this, request the FComboServerUserProgress on return
    public const float cTimeMultitaskedOutForPendingReceipts = 30.0f;   //  If the app has been in the background longer than this, retry processing pending receipts on return
    public const float cTimeMultitaskedOutForStatSession = 300.0f;      //  If the app has been in the background longer than this, start a new stat session on return
    protected static FApp mInstance;
    protected static bool mNeedsBootstrap = true;
    protected StreamWriter mLogFile;
    protected static bool mInitComplete;
    protected static bool mFirstDidBecomeActiveCall = true;

    [DllImport("native")]
    protected static extern void MonoInterface_Init(string dataPath);
    
    #region Accessors
    //  Singleton instance
    public static FApp Instance
    {
        get
        {
            if (mInstance == null)
            {
                Init();
            }
            return mInstance;
        }
    }
    
    public static FWorld World
    {
        get;
        set;
    }

    public static FHUD HUD
    {
        get;
        set;
    }

    public static FSoundManager SoundManager
    {
        get;
        set;
    }

    public static FLootTableManager LootTableManager
    {
        get;
        set;
    }

    public static FObjectManager ObjectManager
    {
        get;
        set;
    }

    public static FTerrainTypeManager TerrainTypeManager
    {
        get;
        set;
    }

    public static FItemTypeManager ItemTypeManager
    {
        get;
        set;
    }

    public static FAgeManager AgeManager
    {
        get;
        set;
    }

    public static FConsumableManager ConsumableManager
    {
        get;
        set;
    }

    public static FResourceManager ResourceManager
    {
        get;
        set;
    }

    public static FCampaignManager CampaignManager
    {
        get;
        set;
    }

    public static FLazyPrefabPool PrefabPool
    {
        get;
        set;
    }

    public static bool NeedsBootstrap
    {
        get { return mNeedsBootstrap; }
        set { mNeedsBootstrap = value; }
    }

    public static AudioListener Listener
    {
        get;
        set;
    }

    public static string UserConfigFilename
    {
        get { return Application.persistentDataPath + "/UserConfig.txt"; }
    }

    public static string LastLevelName
    {
        get;
        set;
    }

    public static FPlayerData PlayerData
    {
        get;
        set;
    }

    public static FPlayerCiv PlayerCiv
    {
        get;
        set;
    }

    public static bool QueueShowRequests
    {
        get;
        set;
    }

    public static DateTime TimeUserMultitaskedOut
    {
        get;
        set;
    }
    #endregion

    #region Profiling
    [System.Diagnostics.Conditional("DEBUG_STARTUP_TIMING")]
    public static void StartupTiming(string str)
    {
    }
    #endregion

    #region Initialization & Shutdown

    static void GlobalExceptionHandler(object sender, UnhandledExceptionEventArgs args)
    {
    }

    public static void Init()
    {
		Debug.Log("FApp.Init 1");
        if (mInstance != null)
        {
            return; // We're already Init'd
        }

        GameObject Yodo1ManagerObj =new GameObject("Yodo1Manager");
        Yodo1ManagerObj.AddComponent<Yodo1Manager>();
        UnityEngine.Object.DontDestroyOnLoad(Yodo1ManagerObj);
		Debug.Log("FApp.Init 2");
        #if !UNITY_EDITOR
        AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(GlobalExceptionHandler);
        #endif

        MonoInterface_Init(Application.dataPath);

        FTestFlight.Init();
        FDelayedDestroyQueue.Init();
        FPluginRelay.Init();

        FConfig.Init();
        FPhysicsLayers.Init();
        AddNodeConstructorInfo();
        
        FBucketer.Init("Data/Buckets");

		Debug.Log ("FApp.Init 3");
        mInstance = new FApp();

		NeedsBootstrap = true;

        ParseConfigs();
        FVersionInfo.Init();

        if (FConfig.LogFileOn)
        {
            FLog.Init("Combo.txt", 3);
        }

        FGameCircle.Init();
        FGooglePlayGames.Init();
        FLeaderboardManager.Init();

		Debug.Log("FApp.Init 4");
		int targetFrameRate = 60;
		Application.targetFrameRate = targetFrameRate;

        string locale;
        if (!string.IsNullOrEmpty(FConfig.ForceLocale))
        {
            locale = FConfig.ForceLocale;
        }
        else
        {
            locale = FLoc.SystemLocale;
        }

        string language;
        if (!string.IsNullOrEmpty(FConfig.ForceLanguage))
        {
            language = FConfig.ForceLanguage;
        }
        else
        {
            language = FLoc.SystemLanguage;
        }
        
        FLoc.SetLocaleAndLanguage(locale, language);

        GameObject futileGO = new GameObject("Futile");
        futileGO.AddComponent<Futile>();

        bool needsOpenGLZTest = true;
        FutileParams futileParams = new FutileParams(
            true,
            true,
            true,
            needsOpenGLZTest);

        futileParams.AddResolutionLevel(768.0f, 1.0f, 1.0f, "HD");
        futileParams.AddResolutionLevel(1536.0f, 2.0f, 2.0f, "HD2");

        futileParams.Origin = new Vector2(0.5f, 0.5f);

        Futile.Instance.Init(futileParams);
        Futile.AtlasManager.LoadAtlas("Atlases/UIAtlas");
        Futile.AtlasManager.LoadAtlas("Atlases/WorldAtlas");
        Futile.AtlasManager.LoadAtlas("Atlases/MetaGame");
        Futile.AtlasManager.LoadAtlas("Atlases/MainMenuAtlas");

        foreach (string atlas in FLoc.AdditionalAtlases)
        {
            Futile.AtlasManager.LoadAtlas(atlas);
        }
        
        Futile.AtlasManager.LoadImage("Backgrounds/BackgroundSummer");
        Futile.AtlasManager.LoadImage("Backgrounds/BackgroundWinter");
        
        FTextParams textParams = new FTextParams();
        foreach (FLocFontEntry locFontEntry in FLoc.FontEntries)
        {
            textParams.PointSize = locFontEntry.PointSize;
            textParams.lineHeightOffset = locFontEntry.LineHeightOffset;
            Futile.AtlasManager.LoadFont(locFontEntry.Name,
                locFontEntry.Image + Futile.ResourceSuffix + ".png",
                locFontEntry.Config + Futile.ResourceSuffix, textParams, false, -1, 1.0f);
        }
        
        Futile.SpriteAnimManager.LoadAnimFile("Atlases/SpriteAnims");
        
        //  Create the UI stage
        FStage stage = new FStage("UI");
        Futile.AddStage(stage);
        
        //  Create the Debug stage
        stage = new FStage("Debug");
        Futile.AddStage(stage);
        
        PrefabPool = FLazyPrefabPool.CreateFromXmlFile("Data/PrefabPool");
        
        FProfileManager.Init();   
        PlayerData = new FPlayerData();
        PlayerData.PreLoad();
        FStat.Init();
        FExperimentManager.Init();

        FImpactEffectManager.Init();
        FAnimDefManager.Init();

        FCustomizationManager.Init();
        FGOTreeManager.Init();
        
        ResourceManager = FResourceManager.CreateFromXmlFile("Data/Resources");
        SoundManager = FSoundManager.CreateFromXmlFile("Data/SoundSets");
        ItemTypeManager = FItemTypeManager.CreateFromXmlFile("Data/ItemTypes");
        TerrainTypeManager = FTerrainTypeManager.CreateFromXmlFile("Data/TerrainTypes");
        LootTableManager = FLootTableManager.CreateFromXmlFile("Data/Loot");
        CampaignManager = FCampaignManager.CreateFromXmlFile("Data/Campaign");
        AgeManager = FAgeManager.CreateFromXmlFile("Data/Ages");
        ConsumableManager = FConsumableManager.CreateFromXmlFile("Data/Consumables");

        FPerkManager.Init();
        FUpgradeManager.Init();

        PlayerData.Load(true);
        PlayerCiv = new FPlayerCiv();

        FUpgradeManager.ApplyOwnedUpgrades();
        
        //will cause a failure if the object already exists
        if (HUD == null)
        {
            GameObject goHUD = GameObject.Find("HUD");
            if (goHUD == null)
            {
                goHUD = PrefabPool.GetObject("HUD");
            }
            
            if (goHUD != null)
            {
                goHUD.name = "HUD";  // remove the (Clone) identifier
                UnityEngine.Object.DontDestroyOnLoad(goHUD);
                HUD = goHUD.GetComponent<FHUD>();
            }
        }

        FDownloadManager.Init();

        if (!Yodo1Manager.IsLanguageChinese())
        {
            FFacebook.Init(FVersionInfo.FacebookAppID);
        }
        
        FTwitter.Init("TWITTER_CONSUMER_KEY", "TWITTER_CONSUMER_SECRET");
        FIAPManager.Init();
        FStorekit.Init();
        FChartboost.Init();
        FTapjoy.Init();
        FAdManager.Init();
        FTipManager.Init();
        FNewsManager.Init();

        FAdManager.PostAppInit();
        FNewsManager.DidBecomeActive();

        FPluginRelay.Instance.AppInitComplete();

        LastLevelName = string.Empty;
        TimeUserMultitaskedOut = DateTime.MaxValue;
        mInitComplete = true;
        DidBecomeActive();
    }

    public static void ResetUpgradeableData()
    {
        PlayerCiv.Init();
        ItemTypeManager = FItemTypeManager.CreateFromXmlFile("Data/ItemTypes");
        FUpgradeManager.ResetUpgradeableData();
    }

    public static void ParseConfigs()
    {        
        TextAsset globalConfig = (TextAsset)Resources.Load("GameConfig", typeof(TextAsset));

        if (globalConfig != null)
        {
            FConfigCore.ProcessString(globalConfig.text);
        }

        ParseLocalUserConfig();
    }

    public static void ParseLocalUserConfig()
    {
        // If it doesn't exist, don't worry about it.  Can't be the first launch,
        // because we just reset config to global state.
        if (File.Exists(UserConfigFilename))
        {
            TextReader userStream = new StreamReader(UserConfigFilename);
            FConfigCore.ProcessString(userStream.ReadToEnd());
        }
    }

    public static void ConfigSaved()
    {
        // Order matters here, since we overwrite user config
        // resource files after we do the full refresh
        ParseConfigs();
    }

    public static bool CreateWorld(string mapFilename)
    {
        if (World != null)
        {
            DestroyWorld();
        }
        
        //  Create the World stage
        Futile.AddStageAtIndex(new FStage("World") {ShouldSortByZ = true}, 0);
        
        PrefabPool.GetObject("WorldDefault");

        if (World == null)
        {
            return false;
        }

        bool success = World.Initialize(mapFilename);
        
        if (!success)
        {
            DestroyWorld();
            return false;
        }
        return true;
    }
    
    public static void DestroyWorld()
    {
        if (World != null)
        {
            Time.timeScale = 1.0f;
            World.ReleaseStuff();
            World.enabled = false;
            UnityEngine.Object.Destroy(World.gameObject);
            World = null;
            Futile.RemoveStage(Futile.GetStage("World"));
        }
    }
    #endregion

    #region Event Handling
    public static void WillResignActive()
    {
        if (PlayerData.NotifyLives && PlayerData.Lives == 0)
        {
            int seconds = PlayerData.SecondsToFullLives();
            string str = FLoc.GetString("Notification.LivesFull", false);
            FNotification.Create(str, seconds, PlayerData.MaximumLives);
        }

        TimeUserMultitaskedOut = DateTime.UtcNow;

        FAdManager.WillResignActive();
        FNewsManager.WillResignActive();
        
        if (PlayerData != null)
        {
            PlayerData.RealSave(null, true);
        }
    }


    /// <summary>
    /// Handle things in the Application that should get notified when we should be active
    /// </summary>
    public static void DidBecomeActive()
    {
        //do nothing if called before init, because singletons may not be in ready
        if (!mInitComplete)
        {
            return;
        }
        
        FNotification.ClearAll();
        FNotification.SetBadgeNumber(0);
        
        TimeSpan timeMultitasked = DateTime.UtcNow - TimeUserMultitaskedOut;
        if (mFirstDidBecomeActiveCall || timeMultitasked.TotalSeconds >= cTimeMultitaskedOutForProgressRefresh)
        {
            FComboServer.GetUserProgress();
        }
        
        if (timeMultitasked.TotalSeconds >= cTimeMultitaskedOutForPendingReceipts)
        {
            FStorekit.ProcessPendingReceipts();
        }
        
        if (mFirstDidBecomeActiveCall || timeMultitasked.TotalSeconds >= cTimeMultitaskedOutForStatSession)
        {
            FStat.SessionStart();
        }
        
        TimeUserMultitaskedOut = DateTime.MaxValue;

        FAdManager.DidBecomeActive();
        if (Yodo1Manager.IsLanguageChinese())
        {
            Yodo1SnsManager.Instance.DidBecomeActive (null);
        }
        else
        {
            FFacebook.DidBecomeActive();
        }
        FNewsManager.DidBecomeActive();
        
        mFirstDidBecomeActiveCall = false;
    }
    #endregion
    
    #region Tracking
    public static void TrackScreenView(string screenName)
    {
        // appending "ScreenView" to all screen names so they are easy to find in the analytics reports
        FTestFlight.PassCheckpoint ("ScreenView_" + screenName);
        FFlurry.LogEvent ("ScreenView_" + screenName);
        FGoogleAnalytics.TrackView (screenName);
    }

    public static bool IsInternetReachable()
    {
        AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
        return activity.Call<bool>("IsInternetReachable");
    }

    public static bool IsYodo1VungleShow()
    {
        AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
        return activity.Call<bool>("IsYodo1VungleShow");
    }
    
    public static bool IsYodo1KtShow()
    {
        AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
        return activity.Call<bool>("IsYodo1KtShow");
    }
    public static int VungleReward()
    {
        AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
        return activity.Call<int>("VungleReward");
    }

    public static void TrackEvent(string eventName)
    {
        FFlurry.LogEvent(eventName);                
        FGoogleAnalytics.TrackEvent("uncategorized", eventName, string.Empty, -1);
    }
    #endregion

    public static void AddNodeConstructorInfo()
    {
        FNode.AddConstructorInfo("Map", typeof(FNodeMap));
        FNode.AddConstructorInfo("MapLevelButton", typeof(FMapLevelButton));
        FNode.AddConstructorInfo("MapLevelSprite", typeof(FMapLevelSprite));
        FNode.AddConstructorInfo("MapLevelGridButton", typeof(FMapLevelGridButton));
        FNode.AddConstructorInfo("MapLevelGridSprite", typeof(FMapLevelGridSprite));
        FNode.AddConstructorInfo("MapLevelGridModel", typeof(FMapLevelGridModel));
        FNode.AddConstructorInfo("MapLevelGridTiledSprite", typeof(FMapLevelGridTiledSprite));
    }

    public static bool StartLevel(int levelID)
    {
        FCampaignLevel campaignLevel = CampaignManager.GetLevel(levelID);
        if (campaignLevel == null)
        {
            return false;
        }

        return StartLevel(campaignLevel);
    }

    public static bool StartLevel(FCampaignLevel level)
    {
        if (level.RequiresLife && !PlayerData.UseLife(true))
        {
            //Show the out of lives popup.
            HUD.ShowGetLives(FPageGetLives.DialogType.OutofLives, true);
            return false;
        }

        HUD.LoadLevel(level.Filename);
        return true;
    }

	public static FCampaignLevel GetCurrentWorldLevel()
	{
		if (World == null)
		{
			return null;
		}
		
		return CampaignManager.GetLevel(World.Name);
	}

    public static void IddictionPromoHack()
    {
        if(!FConfig.IddictionPromo)
        {
            return;
        }
        if(PlayerData.HasPurchasedNonConsumableIAP("IddictionPromo"))
        {
            return;
        }

        FIAPPack pack = FIAPManager.GetPack("IddictionPromo");
        pack.Apply(false, false);
        FIAPPack itemPack = FIAPManager.GetPack(FIAPPack.TalnoriaPromoItemName);
        FUpgrade upgrade = string.IsNullOrEmpty(itemPack.Customization) ? null : 
                                       FUpgradeManager.GetUpgrade(itemPack.Customization);
        FVisualDefinition visDef = new FVisualDefinition();
        if(upgrade == null)
        {
            visDef.SetData(itemPack.Icon, string.Empty, string.Empty);
        }
        else
        {
            visDef = upgrade.VisualDefinition;
        }
        HUD.OpenVisualOKDialog(visDef, string.Empty, pack.VisibleName, pack.Details, null,
                               FUIPage.TransitionStyles.Fade,
                               FPageOkDialog.AndroidBackButtonType.Button0, true);
    }

    public static void ReloadPlayerData()
    {
        if(PlayerData != null)
        {
            PlayerData.Save();
        }

        FComboServer.ResetServerState();
        
        PlayerData = new FPlayerData();
        PlayerData.Load(false);

        if(FProfileManager.ActiveProfile.IsDefault)
        {
            FComboServer.GetUserProgress();
        }
    }
}
