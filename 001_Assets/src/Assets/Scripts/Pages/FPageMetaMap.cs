/*
 * Runs the full-screen level map page: a scrollable, zoomable map loaded from XML, a HUD bar along
 * the bottom with navigation and social buttons, and a top panel with lives, gold, stars and an
 * offer button. Layout can run more than once: each node is created only the first time and its
 * constraints are reapplied on every call. While the page is on stage it listens to player-data
 * and request events, updates the lives countdown every frame and retries deferred gold updates;
 * leaving the stage drops those handlers and saves the scroll position for the next return. Scroll
 * tweens move between levels and play the episode-unlock ceremony. A forced upgrade flow runs in
 * order: SetupForForcedUpgradeFlow or TestForForcedUpgradeFlow picks an item, CheckForcedFlow runs
 * when a scroll tween ends, StartForcedUpgradeFlow shows a dialog, TriggerForcedUpgradeFlow
 * darkens the page and pins a popup to the upgrade button, and HandleUpgradesButton ends the flow.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Yodo1SDK.KRConstant;
using Yodo1SDK.KRSNS;

// ==================================================================================
public class FPageMetaMap : FUIPage
// ==================================================================================
{
    /// <summary>
    /// A value of -1 means no level is focused yet, and AnimateToNextLevel returns false while it
    /// stays negative. FocusOnLevel, AnimateFromLevelToLevel and EpisodeAnimation set it.
    /// </summary>
    protected int mCurrentLevelID = -1;
    /// <summary>
    /// A full-screen input trap. TransitionOut adds it and OnCompleteTransitionOut removes it, so
    /// taps during the outgoing animation land on it and not on the map or buttons.
    /// </summary>
    protected FUICollider mLoadingCollider = null;
    /// <summary>
    /// Root node for all visible content. The transition in and out animate this node, not the page
    /// itself.
    /// </summary>
    protected FNode mDialog = null;
    protected FScrollNode mMapScroll = null;
    /// <summary>
    /// Built once from the XML data. Level and episode buttons are looked up on it by name, and its
    /// Height sets the starting zoom.
    /// </summary>
    protected FNodeMap mMap = null;
    protected FNode mHUDBar = null;
    protected FSprite mHUDBarBackground = null;
    protected FUIButton mBackButton = null;
    protected FUIButton mUpgradeButton = null;
    protected FUIButton mStoreButton = null;
    protected FUIButton mLeaderboardsButton = null;
    protected FSprite mUpgradeLeaf1;
    protected FSprite mUpgradeLeaf2;
    protected FSprite mUpgradeIcon = null;
    protected FSlicedSprite mUpgradeCountBackground = null;
    protected FLabel mUpgradeCount = null;
    protected FUIButton mRequestButton = null;
    protected FLabel mRequestCount = null;
    protected FUIButton mFBButton = null;
    protected FNode mLifePanel = null;
    protected FLabel mLivesText = null;
    protected FLabel mAddLivesText = null;
    protected FLabel mNextLifeText = null;
    protected FUIButton mRefillLivesButton = null;
    protected FSprite mGoldIcon = null;
    protected FUIPinballText mGoldText = null;
    /// <summary>
    /// Set by Refresh, and by UpdateGold when the gold label does not exist yet. HandleUpdate
    /// checks it every frame, so the gold label catches up on the next frame after the request.
    /// </summary>
    protected bool mNeedToUpdateGold = false;
    protected FUIButton mSpecialOfferButton = null;
    protected FLabel mSpecialOfferText = null;
    protected FUIButton mStarCountButton = null;
    protected FLabel mStarCountText = null;
    /// <summary>
    /// Enabled in OnCompleteTransitionIn only when the player has zero stars; HandleUpdate then
    /// keeps repeating the tap hint on mShowTapForLevel.
    /// </summary>
    protected bool DoShowTap = false;
    /// <summary>
    /// Offset passed to the forced-upgrade popup's SetString, which places it relative to the
    /// upgrade button.
    /// </summary>
    public Vector2 mForcedPopupOffset = new Vector2(0.0f, 10.0f);

    /// <summary>
    /// Counts down by the frame time. It starts at 0, so the first hint shows on the first update,
    /// and each reset to cTimeBetweenTaps puts hints at 0, 3, 6 … seconds.
    /// </summary>
    protected float mShowTapTimer = 0f;
    protected string mShowTapForLevel = "Map001";
    protected static float cTimeBetweenTaps = 3.0f;

    /// <summary>
    /// Captured in HandleRemovedFromStage and used once in HandleAddedToStage, then cleared so a
    /// later return does not reuse an old position.
    /// </summary>
    protected DisplayState mSavedDisplayState = null;
    /// <summary>
    /// Raised at the very end of Refresh, after the star count, upgrade badge, request button and
    /// offer button have all been updated.
    /// </summary>
    public event System.Action RefreshEvent;

    /// <summary>
    /// Gray tint that DarkenForUpgradeFlow applies to the background nodes while a forced upgrade
    /// flow is showing.
    /// </summary>
    Color darkenColor = new Color(0.6f, 0.6f, 0.6f);

    public FUIPage mForcedUpgradeDialog = null;
    /// <summary>
    /// Set by TriggerForcedUpgradeFlow and cleared by the ClearPopups override, so it is non-null
    /// only while that popup may still be up.
    /// </summary>
    public FUIPopup mForcedUpgradePopup = null;

    /// <summary>
    /// Created in Layout only when the app-level check there passes; pressing it calls
    /// FVersionInfo.ShowVungle.
    /// </summary>
    protected FUIButton mYodo1FreeButton = null;

    /// <summary>
    /// CheckForcedFlow treats any value other than None as a request to run the upgrade flow
    /// instead of opening the level popup. TriggerGenericFlow resets the state to None.
    /// </summary>
    public enum ForcedFlowStates
    {
        None,
        FirstForcedFlow,    // this is the first flow that is forcing a unlocked upgrade
        NormalFlow          // this is a capped flow that triggers an upgrade to look at
    }


    /// <summary>
    /// Gates only UpdateLives. It is set true in Initialize and again whenever a transition in
    /// completes.
    /// </summary>
    public bool AllowUpdates { get; set; }

    // ==============================================
    public FPageMetaMap(string name): base(name)
    // ==============================================
    {
    }


    // ==============================================
    public override void Initialize()
    // ==============================================
    {
        base.Initialize();
        TransitionDialogInTime = 0.5f;
        TransitionDialogOutTime = 0.75f;
        // Layout creates every child node, so it has to run before anything reads them. The
        // cover-image style picks the wider HUD bar and the smaller starting zoom.
        Layout(LayoutStyles.ShowRowWithCoverImage);
        AllowUpdates = true;

        // No forced flow is pending at start. SetupForForcedUpgradeFlow or
        // TestForForcedUpgradeFlow arm one later.
        InForcedFlow = false;
        TriggerForcedFlow = ForcedFlowStates.None;
        CheckForEpisodeRequests = false;
        CheckForStarterPack = false;
        FullScreen = true;
    }

    /// <summary>
    /// TriggerForcedUpgradeFlow uses this node as the parent when it starts the forced popup.
    /// </summary>
    public FNode HUDBar
    {
        get
        {
            return this.mHUDBar;
        }
    }

    /// <summary>
    /// Exposed as an FNode so the forced popup can be anchored to the upgrade button and the button
    /// can be re-added to the bar.
    /// </summary>
    public FNode UpgradeButton
    {
        get
        {
            return this.mUpgradeButton;
        }
    }
    /// <summary>
    /// True from TriggerForcedUpgradeFlow until the upgrades button is pressed. While it is set,
    /// the Android back button does nothing.
    /// </summary>
    public bool InForcedFlow {get;set;}
    public ForcedFlowStates TriggerForcedFlow {get;set;}
    /// <summary>
    /// StartForcedUpgradeFlow and TriggerGenericFlow read .Category from this item directly, so one
    /// of the setup methods has to assign it before either runs.
    /// </summary>
    public FUpgrade ForcedFlowUpgradeItem{get;set;}
    /// <summary>
    /// One-shot flag: AutoPopRequests clears it as soon as it reads it.
    /// </summary>
    public bool CheckForEpisodeRequests {get;set;}
    /// <summary>
    /// When set, each completed transition in asks the player data to check for the starter pack.
    /// </summary>
    public bool CheckForStarterPack {get;set;}

    // ==============================================
    public override void Layout(LayoutStyles style)
    // ==============================================
    {
        base.Layout(style);

        float screenWidth = Futile.Screen.Width;
        float screenHeight = Futile.Screen.Height;

        // Center the X and Y. Page's node will be full screen.. this will offset it AND scale it
        this.AddSimpleConstraintX(screenWidth, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        this.AddSimpleConstraintY(screenHeight, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);

        // LoadingCollider gets added to the stage when a transition happens, and removed when it completes
        if(mLoadingCollider == null)
        {
            // Created only on the first Layout; later calls reuse the same collider and just
            // reapply its size and constraints.
            mLoadingCollider = new FUICollider("MetaMapButtonOverlayCollider");
        }
        
        // The float screen size is truncated to int, so a width of 1136.6 becomes 1136.
        mLoadingCollider.SetSize((int)Futile.Screen.Width, (int)Futile.Screen.Height);
        mLoadingCollider.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mLoadingCollider.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        // NOTE: Don't resize this node to any values. It is full stage size, and very specific. 
        RemoveChild(mLoadingCollider);
        
        if(mDialog == null)
        {
            mDialog = new FNode("MapBackground");
        }

        mDialog.AddSimpleConstraintX(screenWidth, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mDialog.AddSimpleConstraintY(screenHeight, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);

        AddChild(mDialog);

        if (mMap == null)
        {
            // Loaded and its path layers refreshed only once. Later Layout calls keep this map
            // instance and its state.
            mMap = FNode.CreateFromXmlFile(null, "Data/MetaMap") as FNodeMap;
            mMap.RefreshPathLayers();
        }

        if(mMapScroll == null)
        {
            mMapScroll = new FScrollNode("MetaMapScroll", mMap);
            // A press anywhere on the scroll area goes to HandleBackgroundPress, which decides
            // whether open popups should be dismissed.
            mMapScroll.Collider.SignalPress += HandleBackgroundPress;
            mMapScroll.ClipToExtents = true;
        }
        
        // All four edges are pinned to mDialog, so the scroll view always fills the page's root
        // node.
        mMapScroll.AddConstraint(Sides.Left, mDialog, Sides.Left, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mMapScroll.AddConstraint(Sides.Right, mDialog, Sides.Right, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mMapScroll.AddConstraint(Sides.Top, mDialog, Sides.Top, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mMapScroll.AddConstraint(Sides.Bottom, mDialog, Sides.Bottom, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        
        mDialog.AddChild(mMapScroll);


        if (mHUDBar == null)
        {
            mHUDBar = new FNode("HUDBar");
        }

        // Set the size and position of the HUDBar
        float hudBarOffsetX = -7f;
        float hudBarOffsetY = -7f;
        float hudBarWidth = 90f;
        // hudBarHeight is the X extent passed to AddSimpleConstraintX, and hudBarWidth (90) is the
        // Y extent. On a 1024-wide screen the X extent is 563.2, or 768 in the cover-image style.
        float hudBarHeight = screenWidth * 0.55f;
        if(style == LayoutStyles.ShowRowWithCoverImage)
        {
            hudBarHeight = screenWidth * 0.75f;
        }
        // Anchors the bar to the bottom-left of mDialog, nudged -7 on both axes.
        mHUDBar.AddSimpleConstraintX(hudBarHeight, mDialog, Sides.Left, Sides.Left, hudBarOffsetX, ScaleControls.OnlyResaveSizeWhenResizing);
        mHUDBar.AddSimpleConstraintY(hudBarWidth, mDialog, Sides.Bottom, Sides.Bottom, hudBarOffsetY, ScaleControls.OnlyResaveSizeWhenResizing);
        mDialog.AddChild(mHUDBar);

        if (mHUDBarBackground == null)
        {
            mHUDBarBackground = new FSprite("HUDBarBackground", "MetaMapHUDBar.png");
        }
        mHUDBarBackground.AddSimpleConstraintX(hudBarHeight, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mHUDBarBackground.AddSimpleConstraintY(hudBarWidth, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mHUDBar.AddChild(mHUDBarBackground);


        // Back button
        if (mBackButton == null)
        {
            mBackButton = new FUIButton("BackButton");
            // Scales the touch area to 1.7 times the button so the small home icon is easier to
            // hit.
            mBackButton.SetColliderSizeScale(1.7f, 1.7f);
            mBackButton.SetBackground("UIHome.png");
            mBackButton.HandleRelease += HandleBackButton;
        }
        // Inset from the bar's left by 3% of its X extent, so 768 gives 23.04.
        mBackButton.AddSimpleConstraintX(54.0f, mHUDBar, Sides.Left, Sides.Left, hudBarHeight * 0.03f, ScaleControls.OnlyResaveSizeWhenResizing);
        mBackButton.AddSimpleConstraintY(54.0f, mHUDBar, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mHUDBar.AddChild(mBackButton);


        // Upgrades button
        if (mUpgradeButton == null)
        {
            // The two leaf sprites are created only together with the upgrade button, so they are
            // made once and reused on every later Layout.
            string leafSprite = "LeafAccent01.png";
            mUpgradeLeaf1 = new FSprite(leafSprite);
            mUpgradeLeaf1.Rotation = 65f;
            mUpgradeLeaf2 = new FSprite(leafSprite);
            mUpgradeLeaf2.Rotation = 135f;
            float upgradeTextSize = 32f;
            mUpgradeButton = new FUIButton("UpgradesButton");
            mUpgradeButton.SetBackground("ButtonConfirm.png");
            mUpgradeButton.SetText(FLoc.GetString("UpgradesButton"), "DimboBodyStroke", upgradeTextSize, 10.0f);
            // Text starts at 32 points and shrinks so longer localized labels still fit the
            // 210-wide button.
            mUpgradeButton.TextShrinkToFitContainer(true, upgradeTextSize);
            mUpgradeButton.HandleRelease += HandleUpgradesButton;
        }
        float upgradeButtonOffset = 0f;
        mUpgradeButton.AddSimpleConstraintX(210f, mHUDBar, Sides.Left, Sides.Left, 90f, ScaleControls.OnlyResaveSizeWhenResizing);
        // The button's Y size is 75% of the 90 bar, which is 67.5.
        mUpgradeButton.AddSimpleConstraintY(hudBarWidth * 0.75f, mHUDBar, Sides.Middle, Sides.Middle, upgradeButtonOffset, ScaleControls.OnlyResaveSizeWhenResizing);
        mHUDBar.AddChild(mUpgradeButton);
        float upgradeLeafSize = 38f;
        float upgradeLeafOffset1 = 12f;
        float upgradeLeafOffset2 = 2f;
        // Both leaves sit on the button's right edge, one at the top and one at the bottom with
        // the offset mirrored (+2/−2), rotated 65° and 135°.
        mUpgradeLeaf1.AddSimpleConstraintX(upgradeLeafSize, mUpgradeButton, Sides.Right, Sides.Right, upgradeLeafOffset1, ScaleControls.OnlyResaveSizeWhenResizing);
        mUpgradeLeaf1.AddSimpleConstraintY(upgradeLeafSize, mUpgradeButton, Sides.Top, Sides.Top, upgradeLeafOffset2, ScaleControls.OnlyResaveSizeWhenResizing);
        mHUDBar.AddChild(mUpgradeLeaf1);
        mUpgradeLeaf2.AddSimpleConstraintX(upgradeLeafSize, mUpgradeButton, Sides.Right, Sides.Right, upgradeLeafOffset1, ScaleControls.OnlyResaveSizeWhenResizing);
        mUpgradeLeaf2.AddSimpleConstraintY(upgradeLeafSize, mUpgradeButton, Sides.Bottom, Sides.Bottom, -upgradeLeafOffset2, ScaleControls.OnlyResaveSizeWhenResizing);
        mHUDBar.AddChild(mUpgradeLeaf2);
        
        mHUDBar.AddChild(mUpgradeButton);


        if(mUpgradeCountBackground == null)
        {
            mUpgradeCountBackground = new FSlicedSprite("ButtonInternal.png", -1f);
            mUpgradeCountBackground.Color = FUtil.FromHex(this.Color, "C61C32");
        }
        // Count badge near the upgrade button's corner. Refresh rewrites these constraints when
        // the count changes.
        mUpgradeCountBackground.AddSimpleConstraintX(32f, null, Sides.Right, Sides.Center, -8f, ScaleControls.OnlyResaveSizeWhenResizing);
        mUpgradeCountBackground.AddSimpleConstraintY(32f, null, Sides.Top, Sides.Middle, -8f, ScaleControls.OnlyResaveSizeWhenResizing);
        mUpgradeButton.AddChild(mUpgradeCountBackground);

        if(mUpgradeCount == null)
        {
            mUpgradeCount = new FLabel("DimboBodyStroke", "##");
            mUpgradeCount.PointSize = 24f;
        }
        mUpgradeCount.AddSimpleConstraintX(32f, mUpgradeCountBackground, Sides.Center, Sides.Center, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mUpgradeCount.AddSimpleConstraintY(32f, mUpgradeCountBackground, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        // Placeholder only. The Refresh call at the end of Layout replaces it with the real count,
        // or hides the badge when the count is zero.
        mUpgradeCount.Text = "1";
        mUpgradeButton.AddChild(mUpgradeCount);

        float storeButtonTextSize = 32f;

        // Store button
        if (mStoreButton == null)
        {
            mStoreButton = new FUIButton("StoreButton");
            mStoreButton.SetBackground("ButtonConfirm.png");
            mStoreButton.SetText(FLoc.GetString("StoreButton"), "DimboBodyStroke", storeButtonTextSize, float.MinValue);
            mStoreButton.HandleRelease += HandleStoreButton;
        }
        mStoreButton.TextShrinkToFitContainer(true, storeButtonTextSize);
        // The store button is chained after the upgrade button with a 10 gap. Leaderboards and
        // requests chain after it the same way, forming one row.
        mStoreButton.AddSimpleConstraintX(120f, mUpgradeButton, Sides.Right, Sides.Left, 10f, ScaleControls.OnlyResaveSizeWhenResizing);
        mStoreButton.AddSimpleConstraintY(hudBarWidth * 0.75f, mHUDBar, Sides.Middle, Sides.Middle, upgradeButtonOffset, ScaleControls.OnlyResaveSizeWhenResizing);
        mHUDBar.AddChild(mStoreButton);



        // Leaderboards appear only when the config allows them and a login exists: the WECHAT SNS
        // login on the Chinese-language path, otherwise the Facebook login. This is checked only
        // when Layout runs.
        bool bHaveLeaderboards = FConfig.EnableLeaderboards && (Yodo1Manager.IsLanguageChinese() ? 
                                                                Yodo1SnsManager.Instance.IsLogin(KRSNSType.WECHAT) :
                                                                FFacebook.IsLoggedIn());
        if (bHaveLeaderboards)
        {
            // Leaderboards button
            if (mLeaderboardsButton == null)
            {
                mLeaderboardsButton = new FUIButton("LeaderboardsButton");
                mLeaderboardsButton.SetBackground("ButtonConfirm.png", 96f, 96f, string.Empty, -1f);
                mLeaderboardsButton.SetForeground("UILeaderBoards.png", 64f, 64f);
                mLeaderboardsButton.HandleRelease += HandleLeaderboardsButton;
            }
            mLeaderboardsButton.AddSimpleConstraintX(hudBarWidth * 0.75f, mStoreButton, Sides.Right, Sides.Left, 10.0f, ScaleControls.OnlyResaveSizeWhenResizing);
            mLeaderboardsButton.AddSimpleConstraintY(hudBarWidth * 0.75f, mHUDBar, Sides.Middle, Sides.Middle, upgradeButtonOffset, ScaleControls.OnlyResaveSizeWhenResizing);

            mHUDBar.AddChild(mLeaderboardsButton);
        }

        // Requests button
        if(mRequestButton == null)
        {
            mRequestButton = new FUIButton("RequestButton");
            mRequestButton.SetColliderSizeScale(1.2f, 2.0f);
            mRequestButton.SetBackground("MailButton.png");
            mRequestButton.HandleRelease += HandleRequestButton;
        }
        // With leaderboards the request button follows them in the row. Without them it is pinned
        // to the bar's right, inset 10% of the bar's X extent (76.8 for 768).
        if(bHaveLeaderboards && mLeaderboardsButton != null)
        {
            mRequestButton.AddSimpleConstraintX(70f, mLeaderboardsButton, Sides.Right, Sides.Left, 10f, ScaleControls.OnlyResaveSizeWhenResizing);
        }
        else
        {
            mRequestButton.AddSimpleConstraintX(70f, null, Sides.Right, Sides.Right, -hudBarHeight * 0.1f, ScaleControls.OnlyResaveSizeWhenResizing);
        }
        mRequestButton.AddSimpleConstraintY(50f, null, Sides.Top, Sides.Top, 5f, ScaleControls.OnlyResaveSizeWhenResizing);
        mHUDBar.AddChild(mRequestButton);


        // Request count
        if(mRequestCount == null)
        {
            // The label starts empty; UpdateRequests fills in the count and shows or hides it.
            mRequestCount = new FLabel("DimboBodyStroke", string.Empty);
            mRequestCount.PointSize = 22f;
            mRequestCount.Text = string.Empty;
        }
        mRequestCount.AddSimpleConstraintX(24f, null, Sides.Right, Sides.Right, -7f, ScaleControls.OnlyResaveSizeWhenResizing);
        mRequestCount.AddSimpleConstraintY(24f, null, Sides.Bottom, Sides.Bottom, 6f, ScaleControls.OnlyResaveSizeWhenResizing);
        mRequestButton.AddChild(mRequestCount);

        // FB Button
        if(mFBButton == null)
        {
            mFBButton = new FUIButton("HUDBarFBButton");
            mFBButton.SetBackground("ButtonInternalFacebook.png");
        }
        // Right inset is 10% of the bar's X extent plus 5, so 768 gives -81.8.
        mFBButton.AddSimpleConstraintX(60f, mHUDBar, Sides.Right, Sides.Right, -hudBarHeight * 0.1f - 5f, ScaleControls.OnlyResaveSizeWhenResizing);
        mFBButton.AddSimpleConstraintY(60f, mHUDBar, Sides.Top, Sides.Top, 20f, ScaleControls.OnlyResaveSizeWhenResizing);
        mHUDBar.AddChild(mFBButton);

        mHUDBar.HandleResize();

        // Set up the scroll node (SCROLLING NEEDS THE MAP NODE TO LAY OUT ITSELF)
        // Scale it so it fills the screen
        float scrollZoom = (Futile.Screen.Height / mMap.Height);

        if (style == LayoutStyles.ShowRowWithCoverImage)
        {
            scrollZoom *= 0.8f;
            // The cover-image style allows zooming out less far (0.55 hard, 0.7 soft) than the
            // other style (0.5 and 0.65). Every style allows zooming in up to 3×.
            mMapScroll.HardMinZoomScale = 0.55f;
            mMapScroll.MinZoomScale = 0.7f;

        }
        else
        {
            mMapScroll.HardMinZoomScale = 0.5f;
            mMapScroll.MinZoomScale = 0.65f;
        }
        mMapScroll.MaxZoomScale = 3f;

        mMapScroll.SetZoomScale(scrollZoom);


        // Life panel is a node which has: inc button, lives text, timer to next life, and gold
        if(mLifePanel == null)
        {
            // Unlike most nodes here, the panel's constraints are set only when it is created, so
            // later Layout calls keep the 400×96 placement 92 from the left.
            mLifePanel = new FNode();
            mLifePanel.Name = "MetamapLifePanel";
            mLifePanel.AddSimpleConstraintX(400.0f, null, Sides.Left, Sides.Left, 92.0f, ScaleControls.OnlyResaveSizeWhenResizing);
            mLifePanel.AddSimpleConstraintY(96.0f, null, Sides.Top, Sides.Top, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        }
        mDialog.AddChild(mLifePanel);

        // Refill lives button
        if(mRefillLivesButton == null)
        {
            mRefillLivesButton = new FUIButton("RefillLives");
            mRefillLivesButton.SetBackground("IconCurrencyLife.png");
            // A press opens the buy-lives dialog unless HandleRefillLivesButton finds nothing to
            // offer.
            mRefillLivesButton.HandleRelease += HandleRefillLivesButton;
        }
        mRefillLivesButton.AddSimpleConstraintX(72f, null, Sides.Left, Sides.Left, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mRefillLivesButton.AddSimpleConstraintY(72f, null, Sides.Top, Sides.Top, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mLifePanel.AddChild(mRefillLivesButton);


        // Add lives text
        if(mAddLivesText == null)
        {
            // The plus sign sits on the refill button. UpdateLives removes it when no life timer
            // is running and adds it back when one is.
            mAddLivesText = new FLabel("DimboBodyStroke", FLoc.GetString("GetLives.PlusSign"));
            mAddLivesText.PointSize = 56f;
            mAddLivesText.Justify(Sides.Left, Sides.Top);
        }
        mAddLivesText.AddSimpleConstraintX(48.0f, null, Sides.Left, Sides.Left, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mAddLivesText.AddSimpleConstraintY(48.0f, null, Sides.Top, Sides.Top, 10.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mRefillLivesButton.AddChild(mAddLivesText);

        // Number of lives
        if(mLivesText == null)
        {
            // Lives count in the refill button's bottom-right corner. UpdateLives rewrites the
            // text every frame.
            mLivesText = new FLabel("DimboBodyStroke", string.Empty);
            mLivesText.PointSize = 42f;
            mLivesText.Justify(Sides.Right, Sides.Bottom);
        }
        mLivesText.AddSimpleConstraintX(48f, null, Sides.Right, Sides.Right, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mLivesText.AddSimpleConstraintY(48f, null, Sides.Bottom, Sides.Bottom, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mRefillLivesButton.AddChild(mLivesText);


        // Add next life text
        if(mNextLifeText == null)
        {
            mNextLifeText = new FLabel("DimboBody", string.Empty);
            // Color comes from the localization font table, with the hex color as the fallback.
            mNextLifeText.Color = FLoc.GetFontColor("MetaMap.NextLifeText", FUtil.FromHex(this.Color, "4C260C"));
            mNextLifeText.Justify(Sides.Center, Sides.Middle);
        }
        float lifeTextPointSize = 24f;
        mNextLifeText.PointSize = lifeTextPointSize;
        // Shrinks from 24 down to 14 points to fit the 240-wide slot centred below the refill
        // button.
        mNextLifeText.ShrinkToFitContainer(true, lifeTextPointSize, 14f);
        mNextLifeText.AddSimpleConstraintX(240f, mRefillLivesButton, Sides.Center, Sides.Center, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mNextLifeText.AddSimpleConstraintY(34f, mRefillLivesButton, Sides.Bottom, Sides.Top, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mLifePanel.AddChild(mNextLifeText);


        // Gold icon
        if(mGoldIcon == null)
        {
            mGoldIcon = new FSprite("IconCurrencyGold.png");
        }
        // Placed 12 to the right of the refill button, aligned to its top.
        mGoldIcon.AddSimpleConstraintX(72f, mRefillLivesButton, Sides.Right, Sides.Left, 12f, ScaleControls.OnlyResaveSizeWhenResizing);
        mGoldIcon.AddSimpleConstraintY(72f, mRefillLivesButton, Sides.Top, Sides.Top, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mLifePanel.AddChild(mGoldIcon);


        // Gold text
        if(mGoldText == null)
        {
            mGoldText = new FUIPinballText("DimboBodyStroke", "0");
            // The n0 format adds group separators and no decimals, so 12345 shows as "12,345" in
            // an English culture. SetNumber animates the digits toward the new value.
            mGoldText.FormatString = "{0:n0}";
            mGoldText.Justify(Sides.Left, Sides.Bottom);
        }
        mGoldText.PointSize = 42f;
        mGoldText.ShrinkToFitContainer(true,42f,14f);
        mGoldText.AddSimpleConstraintX(130f, mGoldIcon, Sides.Center, Sides.Left, 0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mGoldText.AddSimpleConstraintY(48f, mGoldIcon, Sides.Bottom, Sides.Bottom, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mGoldIcon.AddChild(mGoldText);


        // Starter kit button
        if(mSpecialOfferButton == null)
        {
            mSpecialOfferButton = new FUIButton("MetaMapSpecialOfferButton");
            mSpecialOfferButton.SetBackground("StarterKitIcon.png");
            mSpecialOfferButton.HandleRelease += HandleSpecialOfferButton;
        }
        mSpecialOfferButton.AddSimpleConstraintX(150f, null, Sides.Right, Sides.Right, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        // Constraints are reapplied even when the button is not attached; the check below and
        // Refresh decide whether it is shown.
        mSpecialOfferButton.AddSimpleConstraintY(46f, null, Sides.Top, Sides.Top, -20.0f, ScaleControls.OnlyResaveSizeWhenResizing);

        if(mSpecialOfferText == null)
        {
            float pointSize = 42f;
            // The label always uses the generic offer string, whatever offer is active.
            mSpecialOfferText = new FLabel("SpecialOfferMetaMapLabel", "DimboBodyStroke", FLoc.GetString("SpecialOffer.Generic.Splash2Info"));
            mSpecialOfferText.PointSize = pointSize;
            mSpecialOfferText.ShrinkToFitContainer(true, pointSize, 14f);
        }
        mSpecialOfferText.AddSimpleConstraintX(100f, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mSpecialOfferText.AddSimpleConstraintY(82f, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mSpecialOfferButton.AddChild(mSpecialOfferText);


        // The button is attached only while the starter-pack offer is valid. Refresh repeats this
        // check so the button can appear or vanish without another Layout.
        if(FApp.PlayerData.StarterPackOfferValid())
        {
            mLifePanel.AddChild(mSpecialOfferButton);
        }
        else
        {
            mSpecialOfferButton.RemoveFromContainer();
        }

        // Add a star count, showing how many stars we have
        if(mStarCountButton == null)
        {
            mStarCountButton = new FUIButton("MetaMapStarCountSprite");
            mStarCountButton.SetBackground("StarIcon.png");
            // A press opens an informational OK dialog about stars.
            mStarCountButton.HandleRelease += HandleStarCountButton;
        }
        // Placed relative to the life panel's right side, -10.
        mStarCountButton.AddSimpleConstraintX(72f, mLifePanel, Sides.Left, Sides.Right, -10f, ScaleControls.OnlyResaveSizeWhenResizing);
        mStarCountButton.AddSimpleConstraintY(72f, null, Sides.Top, Sides.Top, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mDialog.AddChild(mStarCountButton);

        if (mStarCountText == null)
        {
            // Set from player data when created; Refresh keeps it current afterwards.
            mStarCountText = new FLabel("MetaMapStarCountText", "DimboBodyStroke", FApp.PlayerData.Stars.ToString());
            mStarCountText.PointSize = 42f;
            mStarCountText.ShrinkToFitContainer(true, 42f, 14f);
            mStarCountText.JustificationX = Sides.Right;
            mStarCountText.JustificationY = Sides.Bottom;
        }
        mStarCountText.AddSimpleConstraintX(80f, mStarCountButton, Sides.Center, Sides.Center, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mStarCountText.AddSimpleConstraintY(48f, mStarCountButton, Sides.Bottom, Sides.Bottom, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
        mDialog.AddChild(mStarCountText);

        // The free button is built and attached only when this app-level check passes during
        // Layout.
        if (FApp.IsYodo1VungleShow())
        {
            if (mYodo1FreeButton == null)
            {
                mYodo1FreeButton = new FUIButton("Yodo1Free");
                mYodo1FreeButton.SetBackground("Yodo1ButtonFree.png");
                mYodo1FreeButton.SetText(FLoc.GetString("Button.Label.Free"), "DimboBodyStroke", 32f, -26f);
                mYodo1FreeButton.JustifyText(Sides.Right, Sides.Bottom);
                mYodo1FreeButton.HandleRelease += HandleYodo1FreeButton;
            }
            mYodo1FreeButton.TextShrinkToFitContainer(true, 32f);
            mYodo1FreeButton.AddSimpleConstraintX(72f, null, Sides.Right, Sides.Right, -40f, ScaleControls.OnlyResaveSizeWhenResizing);
            mYodo1FreeButton.AddSimpleConstraintY(72f, null, Sides.Top, Sides.Top, -10f, ScaleControls.OnlyResaveSizeWhenResizing);
            mDialog.AddChild(mYodo1FreeButton);
        }

        // Refresh runs before ResizeChildren so that the badge constraints and shown or hidden
        // nodes it changes are included in this resize.
        Refresh();

        ResizeChildren();

    }

    protected void HandleYodo1FreeButton(FUIButton button, FTouch touch)
    {
        FVersionInfo.ShowVungle();
    }

    // ==============================================
    public override void HandleAddedToStage()
    // ==============================================
    {
        base.HandleAddedToStage();

        // Starts the transition in of mDialog; work that must wait for the animation to finish is
        // in OnCompleteTransitionIn.
        TransitionIn(mDialog);

        // Each handler added here is removed in HandleRemovedFromStage. A subscription without its
        // matching removal would keep updating this page's nodes after it leaves the stage.
        // Refresh is hooked to both the level and the upgrade events.
        FApp.PlayerData.PlayerGoldChangedEvent += UpdateGold;
        FApp.PlayerData.PlayerLivesChangedEvent += UpdateLives;
        FApp.PlayerData.LevelsUnlockedChangedEvent += Refresh;
        FApp.PlayerData.UpgradesOwnedChangedEvent += Refresh;
        FApp.PlayerData.EpisodeUnlockedEvent += this.EpisodeUnlocked;
        FFacebook.RequestsChangedEvent += this.UpdateRequestsAction;

        FApp.SoundManager.PlayMusic("MapTheme");

        // Syncs the request button now instead of waiting for the next RequestsChangedEvent.
        UpdateRequests();

        // Show ad if needed
        FAdManager.PossiblyShowAd();

        FApp.IddictionPromoHack();

        Refresh();

        // Restores the scroll position saved on the last removal, once, then forgets it.
        if(mSavedDisplayState != null)
        {
            FocusOnPosition(mSavedDisplayState.ScrollPosition);
            mSavedDisplayState = null;
        }
    }

    // ==============================================
    public override void HandleRemovedFromStage()
    // ==============================================
    {
        base.HandleRemovedFromStage();

        FApp.PlayerData.PlayerGoldChangedEvent -= UpdateGold;
        FApp.PlayerData.PlayerLivesChangedEvent -= UpdateLives;
        FApp.PlayerData.LevelsUnlockedChangedEvent -= Refresh;
        FApp.PlayerData.UpgradesOwnedChangedEvent -= Refresh;
        FApp.PlayerData.EpisodeUnlockedEvent -= this.EpisodeUnlocked;
        FFacebook.RequestsChangedEvent -= this.UpdateRequestsAction;

        // Saves where the map was scrolled so the same view comes back on the next visit.
        mSavedDisplayState = new DisplayState(mMapScroll.ScrollPosition);
    }


    // ==============================================
        protected override void HandleUpdate()
    // ==============================================
    {
        base.HandleUpdate();

        // Runs every frame, so the next-life countdown stays current without a separate timer.
        UpdateLives();

        if (mNeedToUpdateGold)
        {
            UpdateGold();
        }
        
        if (DoShowTap)
        {
            mShowTapTimer -= Time.deltaTime;
            if (mShowTapTimer <= 0f)
            {
                // Resetting before the call gives a steady 3-second spacing between hints.
                mShowTapTimer = cTimeBetweenTaps;
                ShowLevelTap(mShowTapForLevel);
            }
        }
        
    }

    // =========================================
    public void HUDBarForce(FNode node)
    // =========================================
    {
            // TriggerForcedUpgradeFlow calls this with the upgrade button just before anchoring
            // the forced popup to it.
            mHUDBar.AddChild(node);
    }
           
    // ==============================================
    protected void UpdateGold()
    // ==============================================
    {
        
        // The label is created in Layout, so an event that arrives before then only sets the flag,
        // and HandleUpdate retries each frame until the label exists. The number animates to the
        // new value over 0.2 seconds.
        if (mGoldText != null)
        {
            mGoldText.SetNumber(FApp.PlayerData.Gold, 0.2f, false);
            mNeedToUpdateGold = false;
        }
        else
        {
            mNeedToUpdateGold = true;
        }
    }

    // ==============================================
    protected void UpdateLives()
    // ==============================================
    {
        
        // Reads mLivesText, mNextLifeText and mRefillLivesButton without null checks. AllowUpdates
        // is first set true in Initialize after Layout has created them.
        if (AllowUpdates)
        {
            mLivesText.Text = FApp.PlayerData.Lives.ToString();

            int secondsToNextLife = FApp.PlayerData.SecondsToNextLife();
            
            // A value of zero or less means no life is pending, so the countdown text is cleared
            // and the plus sign is removed.
            if (secondsToNextLife <= 0)
            {
                mNextLifeText.Text = "";
                
                mRefillLivesButton.RemoveChild(mAddLivesText);
                
            }
            else
            {
                mRefillLivesButton.AddChild(mAddLivesText);
                
                // Splits the seconds for the localized format, so 125 seconds becomes 2 minutes
                // and 5 seconds.
                int numMinutes = secondsToNextLife / 60;
                int numSeconds = secondsToNextLife % 60;
                mNextLifeText.Text = FLoc.Format("NextLifeInMinSec", numMinutes, numSeconds);

            }
        }
        
    }

    // ==============================================
    protected void HandleBackButton(FUIButton button, FTouch touch)
    // ==============================================
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        // Leaves the map by popping this page and then pushing the main menu page.
        FApp.HUD.PopPage(this, false);
        FApp.HUD.PushPage(FApp.HUD.PageMainMenu);
    }

    // ==============================================
    public override bool HandleAndroidBackButton()
    // ==============================================
    {
        // During a forced upgrade flow the press is reported as handled but ignored, so the player
        // has to go through the upgrades button. Outside the flow it works like the on-screen back
        // button.
        if (InForcedFlow)
            return true;
        
        FApp.HUD.PopPage(this, false);
        FApp.HUD.PushPage(FApp.HUD.PageMainMenu);
        
        return true;
    }

    // ==============================================
    protected override void OnCompleteTransitionIn(AbstractGoTween tween)
    // ==============================================
    {

        // Clean up all pages under this page
        FApp.HUD.RemovePagesUnder(this);

        // Lets the per-frame lives update run again once the map is fully shown.
        AllowUpdates = true;

        // Destroy the world
        if (FApp.World != null)
        {
            // Any game world still alive is torn down once the map has finished coming in.
            FApp.DestroyWorld();
        }

        // Does anything only when CheckForEpisodeRequests was set beforehand, for example by
        // UpdateRequestsAction.
        AutoPopRequests();

        // Show the tap only if it's the first time playing
        if (FApp.PlayerData != null &&
            FApp.PlayerData.Stars == 0)
        {
            DoShowTap = true;
            // A timer of 0 makes the first tap hint show on the very next HandleUpdate.
            mShowTapTimer = 0f;
            mShowTapForLevel = "Map001";
        }
        else
        {
            DoShowTap = false;
        }

        if(CheckForStarterPack)
        {
            FApp.PlayerData.CheckForStarterPack();
        }
    }

    // ==============================================
    public void ShowLevelTap(string level = "Map001")
    // ==============================================
    {
        // If the map has no button with this name, no hint is shown.
        FMapLevelGridButton node = this.mMap.GetLevelButton(level);

        if (node != null)
        {
            ShowTap(node.Position, this.mMap, true);
        }
    }

    // ==============================================
    protected void AutoPopRequests()
    // ==============================================
    {
        // The config flag turns off auto-popping completely, and CheckForEpisodeRequests stays set
        // in that case.
        if (FConfig.DontAutoPopRequests == true)
        {
            return;
        }
        
        // We do an auto pop if we need the player to be aware
        // of an important request that has just come in.
        
        if (CheckForEpisodeRequests)
        {
            // Cleared before the login check, so one armed check is used up even when the player
            // is not logged in.
            CheckForEpisodeRequests = false;
            if(Yodo1Manager.IsLanguageChinese() ? Yodo1SnsManager.Instance.IsLogin(KRSNSType.WECHAT) : FComboServer.IsLoggedIn())
            {
                bool foundImportantRequest = false;
                // Requests come from the SNS manager on the Chinese-language path and from the
                // Facebook requests otherwise.
                Dictionary<string, FFacebookRequest> requests = Yodo1Manager.IsLanguageChinese() ? Yodo1SnsManager.Instance.mRequests : FFacebook.Requests;
                // Stops at the first life request, episode-token request or received episode token
                // and opens the requests view once. A dictionary holding only other request types
                // opens nothing.
                foreach (KeyValuePair<string, FFacebookRequest> entry in requests)
                {
                    switch (entry.Value.RequestType)
                    {
                        case FFacebookRequestType.RequestLife:
                            foundImportantRequest = true;
                            break;
                        case FFacebookRequestType.RequestEpisodeToken:
                            foundImportantRequest = true;
                            break;
                        
                        case FFacebookRequestType.ReceiveEpisodeToken:
                            foundImportantRequest = true;
                            break;
                    }

                    if(foundImportantRequest)
                    {
                        FApp.HUD.ShowRequests();
                        break;
                    }
                }
            }
        }
        
    }

    // ==============================================
    public override bool TransitionOut()
    // ==============================================
    {
        // Trap inputs while doing a transition
        AddChild(mLoadingCollider);
        
        TransitionOut(mDialog);
        
        // Returns true after starting the transition on mDialog.
        return true;
    }

    // ==============================================
    protected override void OnCompleteTransitionOut(AbstractGoTween tween)
    // ==============================================
    {
        base.OnCompleteTransitionOut(tween);
        // Removing the trap here leaves input working the next time the page is shown.
        RemoveChild(mLoadingCollider);
    }

    // ==============================================
    public override int ClearPopups(FNode dismissingNode = null, bool force = false)
    // ==============================================
    {
        int numPopups = base.ClearPopups(dismissingNode, force);
        // Any popup the base class cleared may include the forced-upgrade popup, so the reference
        // is dropped. The base count is still returned.
        mForcedUpgradePopup = null;
        return numPopups;
    }
    
    // ==============================================
    protected void HandleUpgradesButton(FUIButton button, FTouch touch)
    // ==============================================
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        // The upgrades page is pushed before it is configured below, and the map's popups are
        // cleared after the push.
        FApp.HUD.PushPage(FApp.HUD.PageUpgrades);
        ClearPopups();

        if (InForcedFlow)
        {
            // The first flow hands control to the upgrades page's own forced flow. The normal flow
            // just opens the list and tab that hold the chosen item.
            if (TriggerForcedFlow == ForcedFlowStates.FirstForcedFlow)
            {
                FApp.HUD.PageUpgrades.TriggerForcedFlow();
            }
            else if (TriggerForcedFlow == ForcedFlowStates.NormalFlow)
            {
                FApp.HUD.PageUpgrades.SetListAndTabForItem(ForcedFlowUpgradeItem);
            }
            // Ends the flow here: the flag is cleared, the tint is restored and the button stops
            // flashing.
            InForcedFlow = false;
            DarkenForUpgradeFlow(false);
            mUpgradeButton.ClearFlash();
        }

        // Hands UpdateRequests to the SNS manager as a callback.
        Yodo1SnsManager.Instance.DidBecomeActive(UpdateRequests);
    }
    
    // ==============================================
    protected void HandleStoreButton(FUIButton button, FTouch touch)
    // ==============================================
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageStore);
        ClearPopups();

        Yodo1SnsManager.Instance.DidBecomeActive(UpdateRequests);
    }
    
    // ==============================================
    protected void HandleLeaderboardsButton(FUIButton button, FTouch touch)
    // ==============================================
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageLeaderboards);
    }

    // ==============================================
    protected void HandleRequestButton(FUIButton button, FTouch touch)
    // ==============================================
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        FApp.HUD.ShowRequests();
    }

    // ==============================================
    protected void HandleRefillLivesButton(FUIButton button, FTouch touch)
    // ==============================================
    {
        bool valid = true;
        // Does nothing, not even the click sound, only when lives are at the maximum and nothing
        // can be bought. With 5 of 5 lives and a purchase available, the dialog still opens.
        if (FApp.PlayerData.Lives >= FApp.PlayerData.MaximumLives &&
            !FPageGetLives.HaveIAPAvailableToBuy())
        {
            valid = false;
        }

        if (valid)
        {
            FApp.SoundManager.PlaySoundSet("UIButton");
            FApp.HUD.ShowGetLives(FPageGetLives.DialogType.BuyLives, false);
        }
        
        Yodo1SnsManager.Instance.DidBecomeActive(UpdateRequests);
    }
    
    // ==============================================
    protected void HandleSpecialOfferButton(FUIButton button, FTouch touch)
    // ==============================================
    {
        // The "Generic" offer name opens nothing; any other name opens the special-offer page for
        // that offer.
        if (FApp.PlayerData.SpecialOfferName != "Generic")
        {
            FApp.HUD.PageSpecialOffer.SetupAndDisplay(FApp.PlayerData.SpecialOfferName);
        }
    }

    // ==============================================
    protected void HandleStarCountButton(FUIButton button, FTouch touch)
    // ==============================================
    {
        FVisualDefinition definition = new FVisualDefinition();
        // Builds a one-off dialog that shows the star icon with localized title and body text.
        definition.SetData("StarIcon.png", "", "");

        FApp.HUD.OpenVisualOKDialog(definition, "", FLoc.GetString("MetaMapStarButton.Title"), FLoc.GetString("MetaMapStarButton.Body"));
    }


    // ==============================================
    protected void HandleBackgroundPress(FUICollider button, FTouch touch)
    // ==============================================
    {
        // The child node under the start of the touch, or null for empty background.
        FNode touchedNode = mMapScroll.TouchStartChildNode;

        // Empty background with popups open plays a whoosh and clears them. A press on a node that
        // no popup contains clears them silently. A press inside a popup, or on empty background
        // with no popups, does nothing.
        if ((touchedNode == null && HasPopups()) ||
            (touchedNode != null && !HasPopupsThatContain(touchedNode)))
        {
            if (touchedNode == null)
            {
                FApp.SoundManager.PlaySoundSet("UIWhooshDown");
            }

            ClearPopups();
        }
    }

    // ==============================================
    public bool AnimateToNextLevel()
    // ==============================================
    {
        // Needs an earlier focus. The next level is the current ID plus one, so 12 leads to 13,
        // and a missing level returns false.
        if (mCurrentLevelID < 0)
        {
            return false;
        }
        
        FCampaignLevel level1 = FApp.CampaignManager.GetLevel(mCurrentLevelID);
        if (level1 == null)
        {
            return false;
        }
        
        FCampaignLevel level2 = FApp.CampaignManager.GetLevel(level1.ID + 1);
        if (level2 == null)
        {
            return false;
        }
        
        return AnimateFromLevelToLevel(level1, level2, true, 1.0f);
    }

    // ==============================================
    public FMapLevelGridButton GetPrevLevelButton(FMapLevelGridButton button)
    // ==============================================
    {
        if (mMap == null)
        {
            return null;
        }
        
        return mMap.GetPrevLevelButton(button);
    }

    // ==============================================
    public FMapLevelGridButton GetLevelButton(string levelName)
    // ==============================================
    {
        if (mMap == null)
        {
            return null;
        }
        
        return mMap.GetLevelButton(levelName);
    }

    // ==============================================
    public bool AnimateFromLevelToLevel(FCampaignLevel a, FCampaignLevel b, bool popupLevelDialog, float time = 1.0f)
    // ==============================================
    {
        if (a == null || b == null)
        {
            return false;
        }
        
        // Snaps the view to level a at once, then tweens to b.
        if (!FocusOnLevel(a))
        {
            return false;
        }
        
        // We are a composite, so now also look up the button from the controller
        FMapLevelGridButton node = mMap.GetLevelButton(b.Name);

        if (node == null)
        {
            return false;
        }

        // Update this
        mCurrentLevelID = b.ID;

        if (FApp.HUD.PageRateApp.OnStage)
        {
            return false;
        }

        // Now set up the tween to move the map to the appropriate place
        Vector2 v = mMapScroll.GetScrollPositionForCentering(node.Position);
        GoTweenConfig config = new GoTweenConfig()
            .vector2Prop("ScrollPosition", v)
            .setEaseType(GoEaseType.QuadInOut);

        if(popupLevelDialog)
        {
            // CheckForcedFlow runs only when the tween finishes, and picks between the
            // forced-upgrade flow and b's level popup.
            config.onComplete(tween => CheckForcedFlow(tween, b));
        }

        // Tweens mMapScroll's ScrollPosition over time seconds as a single-tween chain.
        GoTween t = new GoTween(mMapScroll, time, config);
        GoTweenChain chain = new GoTweenChain();
        chain.append(t);
        chain.play();

        return true;
    }

    // ==============================================
    public void EpisodeUnlocked()
    // ==============================================
    {
        // Find the new level
        FCampaignLevel newLevel = FApp.CampaignManager.GetLevel(FApp.PlayerData.CurrentLevel);

        if (newLevel == null)
        {
            return;
        }

        FCampaignEpisode episode = FApp.CampaignManager.GetEpisode(newLevel.EpisodeID);

        if (episode == null)
        {
            return;
        }

        FMapLevelGridButton node = this.mMap.GetLevelButton(episode.Name);


        // The level before the current one must exist, so this returns quietly when the current
        // level has no predecessor.
        FCampaignLevel previousLevel = FApp.CampaignManager.GetLevel(FApp.PlayerData.CurrentLevel - 1);

        if (previousLevel == null)
        {
            return;
        }

        // Now set up the tween to move the map to the appropriate place
        Vector2 v = mMapScroll.GetScrollPositionForCentering(node.Position);
        float scrollTime = 1.0f;
        float secondaryFanfareTime = 0.45f;
        // The map scroll runs as its own action for 1 second while the sequence below waits the
        // same 1 second on the episode button.
        FNodeActionTweenPropertyToVector2 firstSweep = new FNodeActionTweenPropertyToVector2(scrollTime, "ScrollPosition", v, GoEaseType.QuadInOut);
        mMapScroll.AddAction(firstSweep);
        // Timeline: sound and first firework at 1.0 s, more fireworks at 1.45 s and 1.9 s, the
        // scroll to the new level at 3.4 s, then lives at 4.4 s. Refresh runs at 5.4 s, or at 4.4
        // s when no lives are needed.
        FNodeActionSequence sequence= new FNodeActionSequence(new FNodeAction[] {
            new FNodeActionDelay(scrollTime),
            new FNodeActionCallMethod(() => {FApp.SoundManager.PlaySoundSet("FinishWin");}, true),
            new FNodeActionCallMethod(() => {EpisodeFanfare(node);}, true),
            new FNodeActionDelay(secondaryFanfareTime),
            new FNodeActionCallMethod(() => {EpisodeFanfare(node);}, true),
            new FNodeActionDelay(secondaryFanfareTime),
            new FNodeActionCallMethod(() => {EpisodeFanfare(node);}, true),
            new FNodeActionDelay(1.5f),
            new FNodeActionCallMethod(() => {EpisodeAnimation(newLevel);}, true),
            new FNodeActionDelay(1.0f),
        });
        // Computed when the sequence is built, not when it runs: with a maximum of 5 and 2 lives,
        // 3 are added 4.4 s later.
        int livesRequired = FApp.PlayerData.MaximumLives - FApp.PlayerData.Lives;
        if (livesRequired > 0) {
            sequence.AddAction(new FNodeActionCallMethod(() => {RefillLives(livesRequired);}, true));
            sequence.AddAction(new FNodeActionDelay(1.0f));
        }
        sequence.AddAction(new FNodeActionCallMethod(Refresh, true));

        // The sequence runs on the episode button node, not on the page.
        node.AddAction(sequence);
    }

    // ==============================================
    protected void EpisodeFanfare(FMapLevelGridButton episode)
    // ==============================================
    {
        // Ceremony 2 - Firework (big)
        FApp.HUD.CreateFirework(episode.LocalToStage(Position), "Prefabs/FX/FXGiftBoxGeneric");
        FApp.SoundManager.PlaySoundSet("Firework");
    }

    // ==============================================
    protected void EpisodeAnimation(FCampaignLevel newLevel)
    // ==============================================
    {
        FMapLevelGridButton node = this.mMap.GetLevelButton(newLevel.Name);
        if (node == null) {
            return;
        }

        // Scrolls from the episode button to the new level's button over 1 second and records it
        // as the current level.
        float scrollTime = 1.0f;
        Vector2 v = mMapScroll.GetScrollPositionForCentering(node.Position);
        GoTweenConfig animConfig = new GoTweenConfig()
                .vector2Prop("ScrollPosition", v)
                .setEaseType(GoEaseType.QuadInOut);
        GoTween animateTween = new GoTween(mMapScroll, scrollTime, animConfig);
        GoTweenChain scrollchain = new GoTweenChain();
        scrollchain.append(animateTween);
        scrollchain.play();

        mCurrentLevelID = newLevel.ID;
    }

    // ==============================================
    protected void RefillLives(int livesRequired)
    // ==============================================
    {
        // Ceremony 3 - add lives, firework
        FApp.HUD.CreateFirework(this.mLifePanel.LocalToStage(mRefillLivesButton.Position), "Prefabs/FX/FXGiftBoxGeneric");
        FApp.PlayerData.AddLife(livesRequired, true);
    }
    
    // ==============================================
    protected void OpenLevelPopup(AbstractGoTween tween, FCampaignLevel level)
    // ==============================================
    {
        
        if (level == null)
        {
            return;
        }
        
        FMapLevelGridButton node = null;
        FCampaignEpisode episode = FApp.CampaignManager.GetEpisodeForLevel(level.Name);

        // While the level's episode is still locked, the popup opens on the episode's button
        // instead of the level's own button.
        if (episode != null &&
            !FApp.PlayerData.IsEpisodeUnlocked(episode.Name))
        {
            node = this.mMap.GetLevelButton(episode.Name);
        }
        else
        {
            node = this.mMap.GetLevelButton(level.Name);
        }

        if (node == null)
        {
            return;
        }

        // Opens the popup on the chosen button with no offset.
        node.ShowPopup(true, Vector2.zero, true);
    }

    // ==============================================
    public bool FocusOnLevel(FCampaignLevel level)
    // ==============================================
    {
        if (level == null)
        {
            return false;
        }
        
        if (mMapScroll == null)
        {
            return false;
        }
        
        FMapLevelGridButton node = mMap.GetLevelButton(level.Name);

        if (node == null)
        {
            return false;
        }
        
        // Jumps straight to the centred position with no tween, and records the level as current.
        Vector2 v = mMapScroll.GetScrollPositionForCentering(node.Position);
        mMapScroll.SetScrollPosition(v);
        mCurrentLevelID = level.ID;
        return true;
    }

    // ==============================================
    public bool FocusOnPosition(Vector2 position)
    // ==============================================
    {
        if (mMapScroll == null)
        {
            return false;
        }
        
        // Sets the scroll position directly, with no animation and no bounds handling here.
        mMapScroll.SetScrollPosition (position);

        return true;
    }

    // ==============================================
    public override void Refresh()
    // ==============================================
    {
        
        base.Refresh();
        // Gold is not set here: the flag makes HandleUpdate animate it on the next frame.
        mNeedToUpdateGold = true;
        mStarCountText.Text = FApp.PlayerData.Stars.ToString();

        if(mUpgradeCountBackground != null && mUpgradeCount != null)
        {
            // A count of zero or less hides the badge. A count of 1–99 uses the 32-wide badge, and
            // above 99 it widens to 42 with a -10 offset, so 120 gets the wider badge.
            int upgradeCount = FUpgradeManager.GetAvailableAndAffordableUpgradeCount(string.Empty, false);
            if(upgradeCount <= 0)
            {
                mUpgradeCountBackground.Visible = false;
                mUpgradeCount.Visible = false;
            }
            else
            {
                if(upgradeCount > 99)
                {
                    mUpgradeCountBackground.AddSimpleConstraintX(42f, null, Sides.Right, Sides.Center, -10f, ScaleControls.OnlyResaveSizeWhenResizing);
                }
                else
                {
                    mUpgradeCountBackground.AddSimpleConstraintX(32f, null, Sides.Right, Sides.Center, -8f, ScaleControls.OnlyResaveSizeWhenResizing);
                }
                // Refresh uses a -10 Y offset, where the first Layout uses -8, so the badge sits
                // slightly differently once a count is shown.
                mUpgradeCountBackground.AddSimpleConstraintY(32f, null, Sides.Top, Sides.Middle, -10f, ScaleControls.OnlyResaveSizeWhenResizing);

                mUpgradeCount.AddSimpleConstraintX(32f, mUpgradeCountBackground, Sides.Center, Sides.Center, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);
                mUpgradeCount.AddSimpleConstraintY(32f, mUpgradeCountBackground, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.OnlyResaveSizeWhenResizing);

                mUpgradeCountBackground.Visible = true;
                mUpgradeCount.Visible = true;
                mUpgradeCount.Text = upgradeCount.ToString();
                // Re-solves the button's children so the new badge constraints take effect now.
                mUpgradeButton.ResizeChildren();
            }
        }
        
        UpdateRequests();
        // Attaches the offer button while the offer is valid and detaches it otherwise, so an
        // expired offer disappears on the next refresh.
        if(FApp.PlayerData.StarterPackOfferValid() && mLifePanel != null && mSpecialOfferButton != null)
        {

            mLifePanel.AddChild(mSpecialOfferButton);
            mLifePanel.ResizeChildren();
        }
        else if(mSpecialOfferButton != null)
        {
            mSpecialOfferButton.RemoveFromContainer();
        }

        // Notify listeners that hold references to this page.
        if (RefreshEvent != null)
        {
            RefreshEvent();
        }
    }

    // ==============================================
    public void UpdateRequestsAction()
    // ==============================================
    {
        // This is the event that is fired once the requests are updated
        UpdateRequests();
        // On the non-Chinese path every change in requests arms one auto-pop check; on the Chinese
        // path the flag is cleared, so this event never auto-pops there.
        CheckForEpisodeRequests = !Yodo1Manager.IsLanguageChinese();
        AutoPopRequests();
    }

    // ==============================================
    public void UpdateRequests()
    // ==============================================
    {
        // Without the matching login, the request and Facebook buttons are removed and the count
        // is hidden.
        if(Yodo1Manager.IsLanguageChinese() ? !Yodo1SnsManager.Instance.IsLogin(KRSNSType.WECHAT) : !FComboServer.IsLoggedIn())
        {
            mHUDBar.RemoveChild(mRequestButton);
            mHUDBar.RemoveChild(mFBButton);
            mRequestCount.Visible = false;
            return;
        }
        
        // We don't need an assertion inside a node like this
        // In fact, this function may be called in modal state or 
        // something, so just bail
        if(mRequestCount == null)
        {
            return;
        }
        
        // Counts requests from the same source AutoPopRequests walks: the SNS manager's dictionary
        // or the Facebook requests.
        int requestCount = Yodo1Manager.IsLanguageChinese() ? Yodo1SnsManager.Instance.mRequests.Count : FFacebook.Requests.Count;

        // With no requests, the mail button is removed. In both branches the Facebook button is
        // removed.
        if(requestCount <= 0)
        {
            mHUDBar.RemoveChild(mRequestButton);
            mHUDBar.RemoveChild(mFBButton);
            
            mRequestCount.Visible = false;
        }
        else
        {
            mHUDBar.AddChild(mRequestButton);
            mHUDBar.RemoveChild(mFBButton);
            
            mRequestCount.Visible = true;
            string query = requestCount.ToString();
            
            // Bounces only when the shown number changes, 5 frames later: 2 to 3 bounces and 3 to
            // 3 does not. The text is compared before it is updated below.
            if(query != mRequestCount.Text)
            {
                FNodeActionSequence sequence = new FNodeActionSequence(new FNodeAction[] { new FNodeActionDelayFrame(5), new FNodeActionCallMethod(BounceMail, true) });
                mHUDBar.AddAction(sequence);
            }
            mRequestCount.Text = query;
        }
        // Re-solves the bar layout after buttons were added or removed.
        mHUDBar.ResizeChildren();
    }
    
    // =================================
    public void BounceMail()
    // =================================
    {
        // Uses the current position as the rest point, then rises 15, drops back, rises 8 and
        // settles, taking 0.9 seconds in all.
        Vector2 original = new Vector2(mRequestButton.Position.x, mRequestButton.Position.y);
        Vector2 high = new Vector2(mRequestButton.Position.x, mRequestButton.Position.y + 15);
        Vector2 middle = new Vector2(mRequestButton.Position.x, mRequestButton.Position.y + 8);
        GoEaseType easeType = GoEaseType.SineInOut;

        FNodeActionSequence sequence = new FNodeActionSequence(
            new FNodeAction[] {
                new FNodeActionTweenPropertyToVector2(0.2f, "Position", high, easeType),
                new FNodeActionTweenPropertyToVector2(0.2f, "Position", original, easeType),
                new FNodeActionTweenPropertyToVector2(0.2f, "Position", middle, easeType),
                new FNodeActionTweenPropertyToVector2(0.3f, "Position", original, easeType),
            }
            );

        mRequestButton.AddAction(sequence);
    }

    // =================================
    protected void TriggerForcedUpgradeFlow()
    // =================================
    {
        // Earlier popups are cleared first so the modal forced popup is the only one showing.
        ClearPopups();
        
        // Handle the purchase of a random upgrade that is available
        FApp.SoundManager.PlaySoundSet("UIMenuRise");

        // First darken background, then show the moving to flash upgrade button
        DarkenForUpgradeFlow(true);

        // The popup is parented to the HUD bar. If none can be started, the method stops here and
        // InForcedFlow stays false.
        mForcedUpgradePopup = StartPopup(HUDBar);
        if (mForcedUpgradePopup == null)
        {
            return;
        }

        // The popup never times out, blocks other input and flashes its target, so the player is
        // steered to the upgrade button.
        mForcedUpgradePopup.DoTimeout = false;
        mForcedUpgradePopup.Modal = true;
        mForcedUpgradePopup.DoForcedFlowButtonLayout = true;
        HUDBarForce(UpgradeButton);
        mForcedUpgradePopup.SetString(UpgradeButton, true, mForcedPopupOffset, FLoc.GetString("ForcedUpgradePopupTitle"), FLoc.GetString("ForcedUpgradePopupBody"));
        mForcedUpgradePopup.FlashNode = true;
        
        FinishPopup(mForcedUpgradePopup);

        // Set only after the popup is finished, which turns on the back-button block.
        InForcedFlow = true;
    }

    // ==============================================
    public void StartForcedUpgradeFlow(bool force=false)
    // ==============================================
    {
        // A null category means there is nothing to show, so the method returns before touching
        // any state.
        if (ForcedFlowUpgradeItem.Category == null)
        {
            return; // no upgrade!
        }

        // In the first flow the player is given gold equal to the item's cost and the item is
        // unlocked. Closing the dialog then runs TriggerForcedUpgradeFlow.
        if (TriggerForcedFlow == ForcedFlowStates.FirstForcedFlow)
        {
            // Unlock the upgrade
            FApp.PlayerData.EarnGold(ForcedFlowUpgradeItem.Cost);
            ForcedFlowUpgradeItem.Unlock();
            
            FApp.HUD.OpenVisualOKDialog(ForcedFlowUpgradeItem.Category.VisualDefinition,
                                        "",
                                        FLoc.GetString("ForcedUpgradeDialogTitle"),
                                        FLoc.Format("ForcedUpgradeDialogBody", ForcedFlowUpgradeItem.Cost), 
                                        TriggerForcedUpgradeFlow);
        }
        else if(force || FApp.PlayerData.NumTimesInUpgradeFlow < FPlayerData.MaxNumTimesInFullUpgradeFlow)
        {
            FApp.HUD.OpenVisualOKDialog(ForcedFlowUpgradeItem.Category.VisualDefinition,
                                        "",
                                        FLoc.Format("GenericForcedUpgradeDialogTitle", ForcedFlowUpgradeItem.VisibleName),
                                        FLoc.Format("GenericForcedUpgradeDialogBody", ForcedFlowUpgradeItem.Category.VisibleName, ForcedFlowUpgradeItem.Details), 
                                        TriggerForcedUpgradeFlow);
            FApp.PlayerData.NumTimesInUpgradeFlow++;
        }
    }

    // ===============================================
    public void SetupForForcedUpgradeFlow(FUpgrade upgrade)
    // ===============================================
    {
        // Only set this stuff up for forced flow if the upgrade is not already owned
        if (!upgrade.IsOwned())
        {
            TriggerForcedFlow = ForcedFlowStates.FirstForcedFlow;
            ForcedFlowUpgradeItem = upgrade;
            FApp.HUD.PageUpgrades.ForcedFlowUpgradeItem = upgrade;
        }
    }

    // ======================================================
    public FUpgrade TestForForcedUpgradeFlow()
    // ======================================================
    {
        // Picks a random upgrade that is available and affordable. When one exists it arms the
        // normal flow and marks the upgrade as viewed; null leaves the state as it was.
        FUpgrade upgrade = FUpgradeManager.GetRandomAvailableAndAffordableUpgrade(true);
        if (upgrade != null)
        {
            TriggerForcedFlow = ForcedFlowStates.NormalFlow;
            ForcedFlowUpgradeItem = upgrade;
            FApp.HUD.PageUpgrades.ForcedFlowUpgradeItem = upgrade;
            FApp.PlayerData.MakeUpgradeViewed(upgrade.Name);
        }
        return upgrade;
    }

    /// <summary>
    /// Used once the use counter has reached its cap. It resets the trigger to None and shows the
    /// upgrade's info dialog with no callback, so there is no darkening, no popup and InForcedFlow
    /// is not changed.
    /// </summary>
    public void TriggerGenericFlow()
    {
        if (ForcedFlowUpgradeItem.Category == null)
        {
            return; // no upgrade!
        }
        TriggerForcedFlow = ForcedFlowStates.None;
        FApp.HUD.OpenVisualOKDialog(ForcedFlowUpgradeItem.Category.VisualDefinition, 
                                    "",
                                    FLoc.Format("GenericForcedUpgradeDialogTitle", ForcedFlowUpgradeItem.VisibleName),
                                    FLoc.Format("GenericForcedUpgradeDialogBody", ForcedFlowUpgradeItem.Category.VisibleName, ForcedFlowUpgradeItem.Details));
    }

    // ======================================================
    public void CheckForcedFlow(AbstractGoTween tween, FCampaignLevel level)
    // ======================================================
    {
        // Runs when the scroll tween in AnimateFromLevelToLevel completes. An armed trigger runs
        // the full flow while under the cap and the generic dialog after it. With no trigger, the
        // level popup opens unless the starter-pack check returns true.
        if (TriggerForcedFlow != ForcedFlowStates.None)
        {
            if (FApp.PlayerData.NumTimesInUpgradeFlow < FPlayerData.MaxNumTimesInFullUpgradeFlow)
            {
                StartForcedUpgradeFlow();
            }
            else
            {
                TriggerGenericFlow();
            }
        }
        else
        {
            if (!FApp.PlayerData.CheckForStarterPack())
            {
                OpenLevelPopup(tween, level);
            }
        }
    }
    /// <summary>
    /// Holds the map scroll position kept between a removal from the stage and the next add.
    /// </summary>
    protected class DisplayState
    {
        public DisplayState(Vector2 scrollPosition)
        {
            ScrollPosition = scrollPosition;
        }
        public Vector2 ScrollPosition { get; set; }
    }
    protected void DarkenForUpgradeFlow(bool darken)
    {
        // Tints the map, life panel, bar background and most bar buttons gray, or white to undo
        // it. The upgrade button, its leaves and the star count are not tinted, so the button
        // stands out during the forced flow.
        Color darkenColorTarget = darken ? darkenColor : Color.white;
        mMapScroll.Color = darkenColorTarget;
        mLifePanel.Color = darkenColorTarget;
        mHUDBarBackground.Color = darkenColorTarget;
        mBackButton.Color = darkenColorTarget;
        mStoreButton.Color = darkenColorTarget;
        mRequestButton.Color = darkenColorTarget;
        mFBButton.Color = darkenColorTarget;
    }
}
