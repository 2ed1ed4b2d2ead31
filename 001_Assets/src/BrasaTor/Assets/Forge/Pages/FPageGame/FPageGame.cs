/*
 * Runs the in-game heads-up display. It builds and places the world background and frame, the
 * pause and hint buttons, and the objective, tip, score, resource, turn, power, unit and teach
 * panels for portrait or landscape. It also turns presses on a full-screen collider into tap
 * start, move and end calls on the world. Initialize sets defaults before any node exists. Layout
 * creates and places the nodes, and runs again from CheckLayout on rotation or a world size
 * change; StartGame resets per-game state on top of that layout. Each frame HandleUpdate runs the
 * Sync method for each raised flag (resources, score, turn score, objectives, tips). Queuing a
 * resource flyoff blocks that resource's sync until the flyoff lands and UnblockResourceSync
 * refreshes the display. Teaching aids chain through tween callbacks, and the wildcard lesson
 * advances through TeachingWildcardState.
 */
using System.Collections.Generic;

using UnityEngine;



public class FPageGame : FUIPage {
    /// <summary>
    /// Size of the consumable instruction panel. Layout sizes the holder, its collider and the
    /// panel to this, and sizes the label inside to 348.8 by 84 (width less 87.2, height less 21).
    /// The panel rests 105 below the holder centre, the same as this height. StartCollectAll and
    /// StopCollectAll slide its y between 0 and -105.
    /// </summary>
    protected const float cConsumableInstructionWidth = 436;
    protected const float cConsumableInstructionHeight = 105;

    /// <summary>
    /// Sentinel consumable ID. When FlyoffResource gets a negative resource ID together with this
    /// consumable ID, it uses FPerkManager.VisualDefinition instead of looking up a consumable
    /// proto.
    /// </summary>
    public const int HackyPerkConsumableID = -999;

    /// <summary>
    /// Timing of a TextCelebration prize box: it grows toward the page centre in cTimeToCenter,
    /// stays for cTimeAtCenter, then shrinks toward its end point in cTimeToEnd.
    /// </summary>
    public static float cTimeToCenter = 0.25f;
    public static float cTimeAtCenter = 1.7f;
    public static float cTimeToEnd = 0.2f;
    /// <summary>
    /// Total prize box time, 0.25 + 1.7 + 0.2 = 2.15 seconds, which ApplyItemBonus waits after each
    /// box. Static initialisers run in textual order, so this sum is computed once from the three
    /// values above. Changing them at run time does not update it.
    /// </summary>
    public static float cPrizeboxPopTimer = cTimeToCenter + cTimeAtCenter + cTimeToEnd;

    /// <summary>
    /// Padding added to the world's pixel size to get the frame size: a 720 by 720 world gives a
    /// 744 by 744 frame. The portrait score panel width is derived from that frame.
    /// </summary>
    public static int cBorderLayoutSize = 24;

    /// <summary>
    /// Offsets subtracted from a target point to place the teaching sprites. The tap ring rests at
    /// the point plus (5, -8), and the hand rests at the point plus (40, -40).
    /// </summary>
    public static Vector2 cHandHotspot					= new Vector2(-40.0f, 40.0f);
    public static Vector2 cTapHotspot					= new Vector2(-5.0f, 8.0f);
    public static Vector2 cTapSize						= new Vector2(96.0f, 96.0f);
    public static Vector2 cHandSize						= new Vector2(96.0f, 96.0f);

    /// <summary>
    /// Objective icon box, 108 by 72. Layout gives each icon's visual a relative size of 72/108 by
    /// 1, so the picture is square inside the wider box. The progress text gets the 72 pixels left
    /// beside the 36-pixel category icon.
    /// </summary>
    public static Vector2 cObjectiveIconSize			= new Vector2(108.0f, 72.0f);
    public static int cObjectiveIconSpacing				= 8;
    public static Vector2 cObjectiveIconForegroundSize	= new Vector2(36.0f, 36.0f);
    /// <summary>
    /// Starting point size for objective progress text. SyncObjectives lowers the text of all
    /// incomplete icons to the smallest size that shrink-to-fit allowed among them.
    /// </summary>
    public static float cObjectiveIconPointSize         = 36.0f;

    /// <summary>
    /// Tip icon box. The tip panel sizes and icon offsets in Layout are built from it: with three
    /// tips in a portrait row the panel is 56*3 + 24*2 = 216 wide before the widescreen factor.
    /// </summary>
    public static Vector2 cTipIconSize					= new Vector2(56.0f, 56.0f);
    /// <summary>
    /// Tip background scale relative to the icon, so a 56-pixel icon gets a background 1.4 times
    /// that size.
    /// </summary>
    public static Vector2 cTipBackgroundRelativeSize    = new Vector2(1.4f, 1.4f);
    public static int cTipIconSpacing					= 24;
    public static Vector2 cTipIconForegroundSize		= new Vector2(24.0f, 24.0f);

    public static int cMaximumPowerSprites				= 6;

    /// <summary>
    /// Additive tint that the turn counter background ping-pongs toward while StartTurnWarning's
    /// endless loop runs.
    /// </summary>
    public static Color cTurnWarnTint					= new Color(0.4f, 0.2f, 0.2f, 0.0f);

    /// <summary>
    /// Friend marker size on the score bar. Each marker node and its tab button use this size, and
    /// its 22 by 21 picture is inset 7 from the left and 4 from the top.
    /// </summary>
    public static Vector2 cScoreBarIconSize             = new Vector2(34.0f, 42.0f);
    public static Vector2 cScoreBarIconPictureSize      = new Vector2(22.0f, 21.0f);
    /// <summary>
    /// Score colours. Initialize overwrites these field defaults with hex values, and SyncScore
    /// returns the score text to ScoreTextColor after its pop tween.
    /// </summary>
    public Color ScoreTextColor                         = Color.yellow;
    public Color ScoreBarColor1                         = Color.yellow;
    public Color ScoreBarColor2                         = Color.yellow;
    public Color ScoreBarColor3                         = Color.yellow;

    /// <summary>
    /// Factor applied on widescreen screens to objective panel sizes, spacing and icon scale, to
    /// tip icons and to the portrait resource panel. For example, a 388-wide objective panel
    /// becomes 543.2.
    /// </summary>
    public static float cWidescreenUpScale				= 1.4f;

    /// <summary>
    /// World size in pixels (tiles times tile size), set by Layout and used to place the
    /// background, frame and teach panel. It holds (-1, -1) until the first Layout.
    /// </summary>
    protected FPoint2 mWorldLayoutSize			        = new FPoint2(-1, -1);

    /// <summary>
    /// Full-screen collider whose press, move and release signals become the world's tap calls
    /// through the HandleBackgroundTap methods.
    /// </summary>
    protected FUICollider mBackgroundCollider;

    /// <summary>
    /// Full-screen collider attached only during wildcard teaching. Its presses either end the
    /// lesson once it is over or flash the control to press next.
    /// </summary>
    protected FUICollider mTeachingCollider;

    /// <summary>
    /// Collider 10 pixels larger than the objective panel, attached in the PlaceItem lesson step so
    /// taps there also reach HandleTeachingTapStart.
    /// </summary>
    protected FUICollider mTeachingColliderObjectives;

    protected FGradientNode mTopBackground;
    protected FGradientNode mBottomBackground;
    protected FGradientNode mLeftBackground;
    protected FGradientNode mRightBackground;
    protected FSlicedSprite mBackground;

    protected FNode mObjectivePanel;
    protected FSlicedSprite mObjectivePanelBackground;
    protected FUICollider mObjectiveCollider;
    protected List<FUIVisualText> mObjectiveIcons;

    protected FNode mTipPanel;
    protected List<FUIVisualText> mTipIcons;

    protected FUIButton mPauseButton;
    protected FUIButton mHintButton;

    protected FNode mTurnPanel;
    protected FSprite mTurnsBackground;
    protected FSprite mTurnsForeground;
    protected FSprite mTurnsIcon;
    protected FUIPinballText mTurnsText;
    /// <summary>
    /// Turn count seen by the previous SyncResources. The initial -1 makes the first sync count as
    /// a change, so the unit panel gets TurnPassed, while the pulse test (count below the last one)
    /// cannot fire on that first sync.
    /// </summary>
    protected int mLastTurnCount                = -1;
    protected bool mTurnWarningOn;
    protected bool mTurnPanelEnabled;

    protected FNode mResourcePanel;
    protected FSlicedSprite mResourcePanelBackground;
    protected FResourceDisplayNode mGoldDisplay;
    protected FResourceDisplayNode mFoodDisplay;
    protected FResourceDisplayNode mWoodDisplay;
    protected FResourceDisplayNode mStoneDisplay;
    protected bool mResourcePanelEnabled;

    protected FNode mPowerPanel;
    /// <summary>
    /// Crystal sprites and their backgrounds, matched by index. Crystal i is a child of background
    /// i and is attached only while i is below the player's power. Both lists grow to the civ's
    /// MaximumPower and are never shrunk.
    /// </summary>
    protected List<FSprite> mPowerSprites;
    protected List<FSprite> mPowerSpriteBackgrounds;
    protected bool mPowerPanelEnabled;

    protected FNode mScorePanel;
    protected FSlicedSprite mScorePanelBackground;
    protected FSlicedSprite mScoreBarOverlay;
    protected FUIPinballText mScoreText;
    protected FUIProgressBar mScoreBar;
    protected FSprite mScoreStar;
    protected FUICollider mScoreStarCollider;
    /// <summary>
    /// Thresholds for the current level in bronze, silver, gold order, filled by StartGame.
    /// SyncScore builds its bar bands from entries 1 and 2 only.
    /// </summary>
    protected List<int> mMedalScores            = new List<int>();
    /// <summary>
    /// Star band currently shown (0, 1 or 2). The value -1 forces the next SyncScoreBar call to
    /// refresh, even for band 0.
    /// </summary>
    protected int mLastScoreStarCount           = -1;
    /// <summary>
    /// Three friend marker nodes. Their tab buttons and pictures sit at the same indexes in the
    /// next two lists.
    /// </summary>
    protected List<FNode> mScoreBarIcons        = new List<FNode>();
    protected List<FSprite> mScoreBarPictures   = new List<FSprite>();
    protected List<FUIButton> mScoreBarIconButtons = new List<FUIButton>();
    /// <summary>
    /// Layout sets this to 300 by 44 before creating the score bar. Friend marker positions are
    /// scaled by its width.
    /// </summary>
    protected Vector2 mScoreBarSize             = new Vector2(224.0f, 48.0f);
    protected bool mRetrievingFriendScores;

    protected FNode mTeachPanel;
    protected FLabel mTeachPanelText;
    /// <summary>
    /// Queue of teach panel texts, holding at most two. Index 0 is the text on screen, and index 1
    /// is the text that replaces it once the slide-out finishes.
    /// </summary>
    protected List<string> mTeachPanelStrings   = new List<string>();
    protected bool mTeachPanelEnabled;
    protected Vector2 mTeachPanelSize           = Vector2.one; /// point size that the teach panel should be

    protected FUIUnitPanel mUnitPanel;
    protected bool mUnitPanelEnabled;

    protected FNode mContextHintPanel;
    protected FNode mContextHintTextHolder;
    protected FLabel mContextHintText;

    protected FNode mConsumableInstructionHolder;
    protected FNode mConsumableInstructionPanel;
    protected FLabel mConsumableInstructionText;

    protected FSlicedSprite mBorder;

    /// <summary>
    /// Slot 0 holds the press point; slot 1 holds the latest move or release point of the current
    /// tap.
    /// </summary>
    protected Vector2[] mTapPoints				= new Vector2[2];
    protected bool mTapInProgress;
    /// <summary>
    /// realtimeSinceStartup at the last accepted press. ClearTap sets it to -1, and a release does
    /// not reset it.
    /// </summary>
    protected float mTapStartTime;
    /// <summary>
    /// Incremented on each accepted press. ClearTap sets it to 0, so the first tap of a game has ID
    /// 1.
    /// </summary>
    protected int mTapID			            = -1;

    protected FNode mTrainCursor;
    protected bool mTrainCursorActive;
    /// <summary>
    /// Tiles tinted by UpdateTrainCursor for the current power preview. The next update restores
    /// their placement tint and empties the list.
    /// </summary>
    protected List<FTile> mPowerTiles		    = new List<FTile>();

    protected FSprite mTeachTap;
    protected FSprite mTeachHand;
    protected bool mTeachingTap;
    protected bool mTeachingSwipe;
    /// <summary>
    /// Queued follow-ups for the tap animation. TeachTapAndSwipe stores a swipe, which starts when
    /// the tap ring finishes shrinking. TeachTapTap stores a second tap point, which plays when the
    /// first tap completes.
    /// </summary>
    protected bool mQueuedTeachSwipe;
    protected float mQueuedTeachSwipeLength;
    protected Vector2 mQueuedTeachSwipeStart = Vector2.zero;
    protected Vector2 mQueuedTeachSwipeEnd = Vector2.zero;
    protected bool mQueuedTeachTap;
    protected Vector2 mQueuedTeachTapPoint = Vector2.zero;

    /// <summary>
    /// ID of the resource named Power, looked up in Initialize; it stays -1 until then.
    /// </summary>
    protected int PowerResourceID = -1;

    /// <summary>
    /// Resource display nodes keyed by their ResourceID, filled as Layout creates gold, food, wood
    /// and stone. SyncResources and BounceResourceIcon go through this map.
    /// </summary>
    protected Dictionary<int, FResourceDisplayNode> mResourceDisplayNodesByID = new Dictionary<int, FResourceDisplayNode>();
    /// <summary>
    /// True for a resource ID while a flyoff for it is travelling. Here SyncResources consults it
    /// only for power, so the crystal count changes only when the flyoff lands.
    /// </summary>
    protected Dictionary<int, bool> mBlockingResourceSyncByID = new Dictionary<int, bool>();
    /// <summary>
    /// Flyoff requests waiting to start. HandleUpdate plays and clears all of them on its next run,
    /// and QueueFlyoffResource spaces new end points only against entries still waiting.
    /// </summary>
    protected List<FResourceFlyoffEntry> mQueuedFlyoffs = new List<FResourceFlyoffEntry>();
    /// <summary>
    /// Flyoff nodes in parabolic motion. HandleUpdate advances each one and drops it from the list
    /// when its motion reports done.
    /// </summary>
    protected List<FUIVisualText> mResourceFlyoffs = new List<FUIVisualText>();

    /// <summary>
    /// Bonus awards gathered by AppendItemBonus and played in order by ApplyItemBonus.
    /// </summary>
    protected List<FBonusItemEntry> mBonusItemItems = new List<FBonusItemEntry>();

    /// <summary>
    /// Pulse effect on the consumable button. At most one exists, because TurnOnWildcardFX creates
    /// it only when this field is null.
    /// </summary>
    protected FNode mWildcardFX;



    /// <summary>	Gets the first tap point.  Continues to return the same value during tap sequence </summary>

    public Vector2 FirstTapPoint {
        // Returns the press point only while a tap is in progress. After release this reads zero,
        // even though the point is still stored.
        get {
            if (mTapInProgress) return mTapPoints[0];
            return Vector2.zero;
        }
    }



    /// <summary>	Gets the last tap point. </summary>
    /// <value> returns the last pointer position during a particular tap duration </value>

    public Vector2 LastTapPoint {
        get {
            // Zero when no tap is running. A press writes only slot 0, so until the first move of
            // a new tap this returns the last point of the previous tap.
            if (mTapInProgress) return mTapPoints[1];
            return Vector2.zero;
        }
    }



    /// <summary>	Gets the time at which the current tap started. </summary>

    public float TapStartTime {
        get {
            // Still returns the last press time after release; only ClearTap resets it to -1.
            return mTapStartTime;
        }
    }



    /// <summary>	Gets the identifier of the current tap. </summary>

    public int TapID {
        get {
            // Lets callers tell taps apart, since each accepted press in HandleBackgroundTapStart
            // adds one.
            return mTapID;
        }
    }



    /// <value> Used by the framework to ensure that an up-to-date score is displayed on stage. </value>

    /// <summary>	Update Score Value. </summary>

    public bool UpdateScore {
        // HandleUpdate calls SyncScore while this is true. SyncScore clears it once the world and
        // controlling player exist.
        get;
        set;
    }



    /// <summary>	True to trigger an animation to show the turn score. </summary>

    public bool ShowTurnScore {
        // HandleUpdate runs SyncTurnScore while this is true. That method counts the turns down
        // into the score and clears the flag.
        get;
        set;
    }

    /// <value>	Used by the framework to ensure that an up-to-date resource display exists on stage. </value>
    public bool UpdateResources {
        // Polled by HandleUpdate every frame. SyncResources clears it only after all its guards
        // pass, so the sync is retried until the world, player and display nodes exist.
        get;
        set;
    }

    /// <summary>	The framework will leave the age icon alone unless this value is set to true. </summary>
    public bool UpdateAge {
        get;
        set;
    }

    /// <summary>	Sync the objectives by explicitly calling SyncObjectives.
    /// Updates the stage only when UpdateObjectives is set to true. </summary>
    public bool UpdateObjectives {
        // HandleUpdate calls SyncObjectives(false) while this is true. SyncObjectives leaves it
        // set while the world has no objectives, so in that case the call repeats every frame.
        get;
        set;
    }

    /// <summary>
    /// HandleUpdate calls SyncTips(false) while this is true. ShowTip and IntroDismissed set it so
    /// the icons are rebuilt on the next frame.
    /// </summary>
    public bool UpdateTips {
        get;
        set;
    }
    
    /// <summary>	Gets a value indicating whether the turn warning is on. </summary>

    public bool TurnWarningOn {
        get {
            return mTurnWarningOn;
        }
    }



    /// <summary>	Gets or sets the team member to train. </summary>
    /// <value>	The team member to train. </value>

    public FItemType TeamMemberToTrain {
        // Item type being placed. StartTrainCursor sets it, ClearTeamMemberToTrain sets it back to
        // null, and UpdateTrainCursor reads it once the cursor is active.
        get;
        set;
    }



    /// <value>	Gets or sets the resource flyoff size. </value>

    /// <summary>	Gets or sets the size of the resource flyoff. </summary>

    public Vector2 ResourceFlyoffSize {
        // Box size of each flyoff node, 72 by 72 from Initialize. QueueFlyoffResource also uses it
        // as the overlap distance between end points.
        get;
        set;
    }



    /// <summary>	Gets or sets the resource flyoff spacing. </summary>

    public float ResourceFlyoffSpacing {
        // Extra gap kept between queued flyoff end points; Initialize sets 4.
        get;
        set;
    }



    /// <summary>	Gets the node that contains resource display nodes. </summary>

    public FNode ResourcePanel {
        get {
            return mResourcePanel;
        }
    }



    /// <summary>	Gets the food icon node. </summary>

    public FNode ResourcePanelFood {
        get {
            // Null until Layout creates the display. The wood, stone and gold properties below
            // behave the same way.
            if (mFoodDisplay == null) return null;
            return mFoodDisplay.Icon;
        }
    }



    /// <summary>	Gets the wood icon node. </summary>

    public FNode ResourcePanelWood {
        get {
            if (mWoodDisplay == null) return null;
            return mWoodDisplay.Icon;
        }
    }



    /// <summary>	Gets the stone icon node. </summary>

    public FNode ResourcePanelStone {
        get {
            if (mStoneDisplay == null) return null;
            return mStoneDisplay.Icon;
        }
    }



    /// <summary>	Gets the gold icon node. </summary>

    public FNode ResourcePanelGold {
        get {
            if (mGoldDisplay == null) return null;
            return mGoldDisplay.Icon;
        }
    }



    /// <summary>	Gets the objective panel node. </summary>

    public FNode ObjectivePanel {
        get {
            return mObjectivePanel;
        }
    }



    /// <summary>	Gets the first objective icon. </summary>

    public FNode ObjectiveIcon1 {
        get {
            // Null when fewer icons exist. The icon may still be off stage if SyncObjectives
            // removed it for a level with fewer objectives.
            if (mObjectiveIcons == null || mObjectiveIcons.Count < 1) return null;
            return mObjectiveIcons[0];
        }
    }



    /// <summary>	Gets the second objective icon. </summary>

    public FNode ObjectiveIcon2 {
        get {
            if (mObjectiveIcons == null || mObjectiveIcons.Count < 2) return null;
            return mObjectiveIcons[1];
        }
    }



    /// <summary>	Gets the third objective icon. </summary>

    public FNode ObjectiveIcon3 {
        get {
            if (mObjectiveIcons == null || mObjectiveIcons.Count < 3) return null;
            return mObjectiveIcons[2];
        }
    }



    /// <summary>	Gets the tip panel node. </summary>

    public FNode TipPanel {
        get {
            return mTipPanel;
        }
    }



    /// <summary>	Gets the turn panel node. </summary>

    public FNode TurnPanel {
        get {
            return mTurnPanel;
        }
    }



    /// <summary>	Gets the power panel node. </summary>

    public FNode PowerPanel {
        get {
            return mPowerPanel;
        }
    }



    /// <summary>	Gets the first power icon. </summary>

    public FNode PowerIcon1 {
        get {
            // Returns the crystal background node, which holds the crystal as a child.
            // GetPositionForResource uses the second one as the power flyoff target.
            if (mPowerSpriteBackgrounds == null || mPowerSpriteBackgrounds.Count < 1) return null;
            return mPowerSpriteBackgrounds[0];
        }
    }



    /// <summary>	Gets the second power icon. </summary>

    public FNode PowerIcon2 {
        get {
            if (mPowerSpriteBackgrounds == null || mPowerSpriteBackgrounds.Count < 2) return null;
            return mPowerSpriteBackgrounds[1];
        }
    }



    /// <summary>	Gets the third power icon. </summary>

    public FNode PowerIcon3 {
        get {
            if (mPowerSpriteBackgrounds == null || mPowerSpriteBackgrounds.Count < 3) return null;
            return mPowerSpriteBackgrounds[2];
        }
    }



    /// <summary>	Gets the fourth power icon. </summary>

    public FNode PowerIcon4 {
        get {
            if (mPowerSpriteBackgrounds == null || mPowerSpriteBackgrounds.Count < 4) return null;
            return mPowerSpriteBackgrounds[3];
        }
    }



    /// <summary>	Gets the fifth power icon. </summary>

    public FNode PowerIcon5 {
        get {
            if (mPowerSpriteBackgrounds == null || mPowerSpriteBackgrounds.Count < 5) return null;
            return mPowerSpriteBackgrounds[4];
        }
    }



    /// <summary>	Gets the sixth power icon. </summary>

    public FNode PowerIcon6 {
        get {
            if (mPowerSpriteBackgrounds == null || mPowerSpriteBackgrounds.Count < 6) return null;
            return mPowerSpriteBackgrounds[5];
        }
    }



    /// <value>	Gets the unit panel. </value>

    /// <summary>	Gets the unit panel. </summary>

    public FUIUnitPanel UnitPanel {
        get {
            return mUnitPanel;
        }
    }



    /// <value>	Gets the node for the consumable button. </value>

    /// <summary>	Gets the consumable button. </summary>

    public FNode ConsumableButton {
        get {
            // Reads through the unit panel, which Layout creates, so Layout must have run before
            // this is used.
            return mUnitPanel.ConsumableButton;
        }
    }



    /// <summary>	Sets a value indicating whether any world introduction popup is active. </summary>

    public bool ShowingIntro {
        // Set when HandleUpdate pushes the objectives page as the intro, and cleared by
        // IntroDismissed.
        get;
        set;
    }



    /// <summary>	Sets a countdown timer so we can show the intro as soon as possible but avoid
    /// glitches related to showing the intro in the same frame as gameplay back-end initialization. </summary>

    public int ShowIntro {
        // Frames left before the intro check. Initialize sets it to -1 and StartGame to 10.
        // HandleUpdate counts it down only while it is positive and a world exists, and acts when
        // it reaches 0. TriggerTeachWildcard shows its popup at once only when this is not above
        // 0.
        get;
        set;
    }



    /// <summary>	Gets or sets a value indicating whether this instance is currently teaching wildcard. </summary>

    public bool TeachingWildcard {
        // True from TriggerTeachWildcard until StopTeachingWildcard. While it is set, presses on
        // the background and the teaching colliders flash the target instead of clearing popups.
        get;
        set;
    }



    /// <returns>	The teaching wildcard state. </returns>

    public FWildcardTeachingStates TeachingWildcardState {
        // Current wildcard lesson step. Layout attaches the teaching collider only in the
        // PanelClosed, PanelOpen, PanelStartedOpen and UseButton steps.
        get;
        set;
    }



    /// <summary>	Class constructor. </summary>

    public FPageGame(string name) : base(name) { }



    /// <summary>	Initializes this instance. 	
    /// This function is called before GameObjects and Touch Points are created for this Node. </summary>

    public override void Initialize() {
        // Runs before Layout, so node fields are still null here and only values and flags are
        // set.
        base.Initialize();

        ClearTap();

        // All sync flags start off; StartGame turns on resources, score and objectives.
        UpdateScore = false;
        ShowTurnScore = false;
        UpdateObjectives = false;
        UpdateResources = false;
        UpdateAge = false;
        UpdateTips = false;

        TeamMemberToTrain = null;

        ResourceFlyoffSize = new Vector2(72.0f, 72.0f);
        ResourceFlyoffSpacing = 4.0f;

        ShowingIntro = false;
        // -1 keeps HandleUpdate's intro countdown idle until StartGame sets it to 10.
        ShowIntro = -1;

        TeachingWildcard = false;
        TeachingWildcardState = FWildcardTeachingStates.WildcardNotActive;

        FullScreen = true;

        // The score text created later in Layout picks up ScoreTextColor from here.
        ScoreTextColor = FUtil.FromHex(Color, "d7dee2");
        ScoreBarColor1 = FUtil.FromHex(Color, "ff9e2a");
        ScoreBarColor2 = FUtil.FromHex(Color, "33e1e7");
        ScoreBarColor3 = FUtil.FromHex(Color, "f4e61d");

        // Flyoff filtering, the power meter sync and FX sync blocking all compare against this ID.
        PowerResourceID = FApp.ResourceManager.GetID("Power");
    }



    /// <summary>	Adds controls to the HUD </summary>

    public override void Layout(FNode.LayoutStyles style) {
        // Rebuilds the page for the given style. Each node is created on the first call and its
        // signal handlers are subscribed only then. Later calls, such as from CheckLayout on
        // rotation or a world size change, reapply constraints and re-add children without
        // subscribing handlers twice.
        base.Layout(style);

        // Consume all touches that propagate to layer below, this node is re-used throughout.

        if (mBackgroundCollider == null) {
            mBackgroundCollider = new FUICollider("BackgroundGame", false);
            mBackgroundCollider.SignalPress += HandleBackgroundTapStart;
            mBackgroundCollider.SignalMove += HandleBackgroundTapMove;
            mBackgroundCollider.SignalRelease += HandleBackgroundTapEnd;
        }
        // Resized on every layout, so a rotation swaps its width and height.
        mBackgroundCollider.SetSize(
            Mathf.FloorToInt(Futile.Screen.Width),
            Mathf.FloorToInt(Futile.Screen.Height));
        mBackgroundCollider.AddSimpleConstraintX(
            Futile.Screen.Width, null,
            FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
        mBackgroundCollider.AddSimpleConstraintY(
            Futile.Screen.Height, null,
            FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
        AddChild(mBackgroundCollider); // Consumes touches

        if (mTeachingCollider == null) {
            mTeachingCollider = new FUICollider("GameTeachingCollider", false);
            mTeachingCollider.SignalPress += HandleTeachingTapStart;
        }
        mTeachingCollider.SetSize(
            Mathf.FloorToInt(Futile.Screen.Width),
            Mathf.FloorToInt(Futile.Screen.Height));
        mTeachingCollider.AddSimpleConstraintX(
            Futile.Screen.Width, null,
            FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
        mTeachingCollider.AddSimpleConstraintY(
            Futile.Screen.Height, null,
            FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
        // The teaching collider is attached only in these four lesson steps; in any other step a
        // relayout does not add it.
        if (TeachingWildcardState == FWildcardTeachingStates.WildcardPanelClosed ||
            TeachingWildcardState == FWildcardTeachingStates.WildcardPanelOpen ||
            TeachingWildcardState == FWildcardTeachingStates.WildcardPanelStartedOpen ||
            TeachingWildcardState == FWildcardTeachingStates.WildcardUseButton) {
            AddChild(mTeachingCollider); // Consumes touches
        }

        // Defaults used without a world: a 9 by 9 grid of default tiles centred on the origin.
        Vector2 offset = Vector2.zero;
        Vector2 tileSize = FWorld.cDefaultTileSize;
        int worldWidth = 9;
        int worldHeight = 9;

        if (FApp.World != null) {
            tileSize = FApp.World.TileSize;
            worldWidth = FApp.World.TileMap.Size.x;
            worldHeight = FApp.World.TileMap.Size.y;
            offset = FApp.World.RenderStageCenter;
        }

        // World size in pixels; for example, 9 tiles of 80 pixels give 720.
        mWorldLayoutSize.x = Mathf.FloorToInt(worldWidth * tileSize.x);
        mWorldLayoutSize.y = Mathf.FloorToInt(worldHeight * tileSize.y);

        // World edges in page coordinates around the render stage centre. With a height of 720 and
        // an offset.y of 40, top = 360 + 40 = 400 and bottom = -360 + 40 = -320.
        int worldTop = Mathf.FloorToInt(mWorldLayoutSize.y / 2 + offset.y);
        int worldBottom = Mathf.FloorToInt(-mWorldLayoutSize.y / 2 + offset.y);
        int worldLeft = Mathf.FloorToInt(-mWorldLayoutSize.x / 2 + offset.x);
        int worldRight = Mathf.FloorToInt(mWorldLayoutSize.x / 2 + offset.x);

        // check if we need to layout the background or make the world overlap the background

        float w = Futile.Screen.Width;
        // The background is a square of side w: the screen height in portrait and the screen width
        // otherwise.
        if (style == FNode.LayoutStyles.Portrait) w = Futile.Screen.Height;

        // Sliced-sprite insets, measured from each screen edge to the world edge. On a 768-wide
        // screen with worldLeft at -360 and worldRight at 360, bgLeft = -360 + 384 = 24 and
        // bgRight = 384 - 360 = 24.
        float bgLeft = worldLeft + Futile.Screen.HalfWidth;
        float bgRight = Futile.Screen.HalfWidth - worldRight;
        float bgTop = Futile.Screen.HalfHeight - worldTop;
        float bgBottom = worldBottom + Futile.Screen.HalfHeight;

        // The square background overhangs the shorter screen side, so half the difference is added
        // to those two insets. A 768 by 1024 portrait screen adds 128 to the left and right
        // insets.
        if (style == FNode.LayoutStyles.Portrait) {
            bgLeft += (Futile.Screen.Height - Futile.Screen.Width) / 2;
            bgRight += (Futile.Screen.Height - Futile.Screen.Width) / 2;
        } else {
            bgTop += (Futile.Screen.Width - Futile.Screen.Height) / 2;
            bgBottom += (Futile.Screen.Width - Futile.Screen.Height) / 2;
        }

        // The sliced sprite is built once. Later layouts swap its sprite and insets only when a
        // world exists, and keep the previous ones otherwise.
        if (mBackground == null) {
            if (FApp.World != null) mBackground  = new FSlicedSprite("Backgrounds/" + FApp.World.Background, bgLeft, bgTop, bgRight, bgBottom);
            else mBackground  = new FSlicedSprite("Backgrounds/BackgroundSummer", bgLeft, bgTop, bgRight, bgBottom);

            mBackground.SlicedUVs = false;
        } else {
            if (FApp.World != null) mBackground.SetSprite("Backgrounds/" + FApp.World.Background, bgLeft, bgTop, bgRight, bgBottom);
        }
        // With the interior hidden, only the slices around the inset rectangle are drawn.
        mBackground.ShowInterior = false;
        mBackground.AddSimpleConstraintX(
            w, null,
            FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
        mBackground.AddSimpleConstraintY(
            w, null,
            FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
        AddChild(mBackground);

        // PAUSE button

        if (mPauseButton == null) {
            mPauseButton = new FUIButton();
            mPauseButton.Name = "ButtonPause";
            mPauseButton.HandleRelease += HandlePauseButton;
        }
        mPauseButton.SetBackground("Pause01.png", 56.0f, 80.0f);

        // Placement is shared with LayoutPauseButton, so another page's pause button can be placed
        // the same way.
        LayoutPauseButton(mPauseButton, style);
        AddChild(mPauseButton);

        // HINT button

        if (mHintButton == null) {
            mHintButton = new FUIButton();
            mHintButton.Name = "ButtonHint";
            mHintButton.HandleRelease += HandleHintButton;
        }
        mHintButton.SetBackground("TipsButton.png", 56.0f, 80.0f);

        // The hint button mirrors the pause button: it sits in the top-right corner, tilted +10
        // degrees where the pause button is tilted -10. TurnOnHintButton, later in Layout, takes
        // it off again when manual hints are off.
        mHintButton.AddSimpleConstraintX(56.0f, null, FNode.Sides.Right, FNode.Sides.Right, -1.0f);
        mHintButton.AddSimpleConstraintY(80.0f, null, FNode.Sides.Top, FNode.Sides.Top, -1.0f);
        mHintButton.Rotation = 10.0f;
        AddChild(mHintButton);

        // world frame
        Vector2 borderSize = new Vector2(mWorldLayoutSize.x + cBorderLayoutSize, mWorldLayoutSize.y + cBorderLayoutSize);

        // The frame is the world rectangle plus cBorderLayoutSize and shares the world's centre
        // offset. Most panels below are constrained to it, so it is laid out first.
        if (mBorder == null) {
            mBorder = new FSlicedSprite("FrameEmpty.png");
        }
        mBorder.AddSimpleConstraintX(
            borderSize.x, null,
            FNode.Sides.CenterX, FNode.Sides.CenterX, offset.x);
        mBorder.AddSimpleConstraintY(
            borderSize.y, null,
            FNode.Sides.CenterY, FNode.Sides.CenterY, offset.y);
        AddChild(mBorder);

        // OBJECTIVES PANEL ETC

        if (mObjectivePanel == null) {
            mObjectivePanel = new FNode("ObjectivePanel");
        }
        if (mObjectivePanelBackground == null) {
            mObjectivePanelBackground = new FSlicedSprite("ObjectivePanel.png");
        }

        // Icons are created once, one per FWorld.cMaxObjectives. The layout code below indexes
        // icons 0 to 2 directly, so it relies on at least three existing.
        if (mObjectiveIcons == null) {
            mObjectiveIcons = new List<FUIVisualText>();

            for (int i = 0; i < FWorld.cMaxObjectives; ++i) {
                FUIVisualText t = new FUIVisualText("ObjectiveIcon" + i);

                t.SetVisualAsSprite("WhiteSquare.png");
                // A relative width of 72/108 makes the visual as wide as it is tall inside the 108
                // by 72 box.
                t.SetVisualSizeRelative(new Vector2(cObjectiveIconSize.y / cObjectiveIconSize.x, 1.0f));

                t.SetForegroundSprite("WhiteSquare.png");
                // The category icon sits at the bottom-left corner, shifted left by half its width
                // (18 pixels).
                t.SetForegroundSpriteSize(cObjectiveIconForegroundSize.x, cObjectiveIconForegroundSize.y, FNode.Sides.Left, FNode.Sides.Left, FNode.Sides.Bottom, FNode.Sides.Bottom, new Vector2(-cObjectiveIconForegroundSize.x / 2.0f, 0.0f));
                t.SetForegroundSprite2("ObjectiveIconsCheck.png");
                t.SetForegroundSprite2Size(cObjectiveIconForegroundSize, FNode.Sides.CenterX, FNode.Sides.CenterX, FNode.Sides.Bottom, FNode.Sides.Bottom, new Vector2(0.0f, 0.0f));

                t.SetText(string.Empty, FHUD.DefaultTitleFont, cObjectiveIconPointSize);
                t.SetTextColor(FUtil.FromHex(Color, "F9FF00"));
                // The text area is 108 - 36 = 72 wide and shifted 18 right to clear the category
                // icon. The text stays empty until SyncObjectives fills it.
                t.JustifyText(cObjectiveIconSize.x - cObjectiveIconForegroundSize.x, cObjectiveIconSize.y, FNode.Sides.Left, FNode.Sides.Left, cObjectiveIconForegroundSize.x / 2, FNode.Sides.Bottom, FNode.Sides.Bottom, 0.0f);
                t.SetTextShrinkToFit(true, 36.0f);

                mObjectiveIcons.Add(t);
            }
        }

        if (mObjectiveCollider == null) {
            mObjectiveCollider = new FUICollider("Objectives", false);
            mObjectiveCollider.SignalPress += HandleObjectiveTap;
        }

        if (mTeachingColliderObjectives == null) {
            mTeachingColliderObjectives = new FUICollider("GameTeachingColliderObjectives", false);
            mTeachingColliderObjectives.SignalPress += HandleTeachingTapStart;
        }

        if (style == FNode.LayoutStyles.Portrait) {
            // objectives below the world, right side

            float panelWidth = cObjectiveIconSize.x * FWorld.cMaxObjectives + cObjectiveIconSpacing * (FWorld.cMaxObjectives - 1) + 48;
            // The panel fits the icons in a row plus a 48-pixel margin: with three objectives it
            // is 108*3 + 8*2 + 48 = 388 wide and 72 + 48 = 120 tall.
            float panelHeight = cObjectiveIconSize.y + 48;

            Vector2 size = new Vector2(cObjectiveIconSize.x, cObjectiveIconSize.y);
            int spacing = cObjectiveIconSpacing;
            float iconRight = 48.0f;
            // Widescreen scales panel sizes and spacing by 1.4 (388 becomes 543.2) and sets the
            // icon nodes' scale instead of changing their constraints. The icons' left margin
            // grows by 1.8, from 48 to 86.4.
            if (Futile.Screen.IsWidescreen()) {
                panelWidth *= cWidescreenUpScale;
                panelHeight *= cWidescreenUpScale;
                size.x *= cWidescreenUpScale;
                size.y *= cWidescreenUpScale;
                spacing = (int)(spacing * cWidescreenUpScale);
                mObjectiveIcons[0].Scale = cWidescreenUpScale;
                mObjectiveIcons[1].Scale = cWidescreenUpScale;
                mObjectiveIcons[2].Scale = cWidescreenUpScale;
                iconRight *= 1.8f;
            } else {
                mObjectiveIcons[0].Scale = 1.0f;
                mObjectiveIcons[1].Scale = 1.0f;
                mObjectiveIcons[2].Scale = 1.0f;
            }

            mObjectivePanel.AddSimpleConstraintX(
                panelWidth, null,
                FNode.Sides.Right, FNode.Sides.Right, -64.0f);
            mObjectivePanel.AddSimpleConstraintY(
                panelHeight, mBorder,
                FNode.Sides.Top, FNode.Sides.Bottom, 32.0f);
            AddChild(mObjectivePanel);

            // The teaching collider is 10 pixels larger than the panel in each direction and
            // shares its anchors, so it covers the panel during the PlaceItem lesson step.
            mTeachingColliderObjectives.SetSize(Mathf.FloorToInt(panelWidth + 10.0f), Mathf.FloorToInt(panelHeight + 10.0f));
            mTeachingColliderObjectives.AddSimpleConstraintX(
                (panelWidth + 10.0f), null,
                FNode.Sides.Right, FNode.Sides.Right, -64.0f);
            mTeachingColliderObjectives.AddSimpleConstraintY(
                (panelHeight + 10.0f), null,
                FNode.Sides.Top, FNode.Sides.Bottom, 32.0f);

            mObjectivePanelBackground.AddSimpleConstraintX(
                panelWidth, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
            mObjectivePanelBackground.AddSimpleConstraintY(
                panelHeight, null,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
            mObjectivePanelBackground.Rotation = 0.0f;
            mObjectivePanel.AddChild(mObjectivePanelBackground);

            // Icons sit side by side. Left offsets start at iconRight and grow by the scaled
            // size.x plus spacing for each icon, giving 48, 164 and 280 on a normal screen.
            mObjectiveIcons[0].AddSimpleConstraintX(
                cObjectiveIconSize.x, null,
                FNode.Sides.Left, FNode.Sides.Left, iconRight);
            mObjectiveIcons[0].AddSimpleConstraintY(
                cObjectiveIconSize.y, null,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 16.0f);
            mObjectivePanel.AddChild(mObjectiveIcons[0]);

            mObjectiveIcons[1].AddSimpleConstraintX(
                cObjectiveIconSize.x, null,
                FNode.Sides.Left, FNode.Sides.Left, size.x + spacing + iconRight);
            mObjectiveIcons[1].AddSimpleConstraintY(
                cObjectiveIconSize.y, null,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 16.0f);
            mObjectivePanel.AddChild(mObjectiveIcons[1]);

            mObjectiveIcons[2].AddSimpleConstraintX(
                cObjectiveIconSize.x, null,
                FNode.Sides.Left, FNode.Sides.Left, (size.x * 2) + (spacing * 2) + iconRight);
            mObjectiveIcons[2].AddSimpleConstraintY(
                cObjectiveIconSize.y, null,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 16.0f);
            mObjectivePanel.AddChild(mObjectiveIcons[2]);

            mObjectiveCollider.AddSimpleConstraintX(
                panelWidth, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
            mObjectiveCollider.AddSimpleConstraintY(
                panelHeight, null,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
            mObjectivePanel.AddChild(mObjectiveCollider);
        } else {
            // objectives top right

            float panelWidth = cObjectiveIconSize.x + 48;
            // Landscape stacks the icons in a column: 108 + 48 = 156 wide and 72*3 + 8*2 + 64 =
            // 296 tall with three objectives.
            float panelHeight = cObjectiveIconSize.y * FWorld.cMaxObjectives + cObjectiveIconSpacing * (FWorld.cMaxObjectives - 1) + 64;

            Vector2 size = new Vector2(cObjectiveIconSize.x, cObjectiveIconSize.y);
            int spacing = cObjectiveIconSpacing;
            float iconTop = 24.0f;
            float iconRight = 32.0f;
            if (Futile.Screen.IsWidescreen()) {
                panelWidth *= cWidescreenUpScale;
                panelHeight *= cWidescreenUpScale;
                size.x *= cWidescreenUpScale;
                size.y *= cWidescreenUpScale;
                spacing = (int)(spacing * cWidescreenUpScale);
                mObjectiveIcons[0].Scale = cWidescreenUpScale;
                mObjectiveIcons[1].Scale = cWidescreenUpScale;
                mObjectiveIcons[2].Scale = cWidescreenUpScale;
                iconTop *= 1.8f;
                iconRight *= 1.8f;
            } else {
                mObjectiveIcons[0].Scale = 1.0f;
                mObjectiveIcons[1].Scale = 1.0f;
                mObjectiveIcons[2].Scale = 1.0f;
            }

            mObjectivePanel.AddSimpleConstraintX(
                panelWidth, null,
                FNode.Sides.Right, FNode.Sides.Right, 24.0f);
            mObjectivePanel.AddSimpleConstraintY(
                panelHeight, null,
                FNode.Sides.Top, FNode.Sides.Top, -144.0f);
            AddChild(mObjectivePanel);

            mTeachingColliderObjectives.SetSize(Mathf.FloorToInt(panelWidth + 10.0f), Mathf.FloorToInt(panelHeight + 10.0f));
            mTeachingColliderObjectives.AddSimpleConstraintX(
                (panelWidth + 10.0f), null,
                FNode.Sides.Right, FNode.Sides.Right, 24.0f);
            mTeachingColliderObjectives.AddSimpleConstraintY(
                (panelHeight + 10.0f), null,
                FNode.Sides.Top, FNode.Sides.Top, -144.0f);

            // The background art is rotated -90 degrees, so its X constraint takes the panel
            // height and its Y constraint the panel width.
            mObjectivePanelBackground.AddSimpleConstraintX(
                panelHeight, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
            mObjectivePanelBackground.AddSimpleConstraintY(
                panelWidth, null,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
            mObjectivePanelBackground.Rotation = -90.0f;
            mObjectivePanel.AddChild(mObjectivePanelBackground);

            // Column offsets from the panel top are -iconTop, then a further size.y + spacing down
            // for each icon, giving -24, -104 and -184 on a normal screen.
            mObjectiveIcons[0].AddSimpleConstraintX(
                cObjectiveIconSize.x, null,
                FNode.Sides.Left, FNode.Sides.Left, iconRight);
            mObjectiveIcons[0].AddSimpleConstraintY(
                cObjectiveIconSize.y, null,
                FNode.Sides.Top, FNode.Sides.Top, -iconTop);
            mObjectivePanel.AddChild(mObjectiveIcons[0]);

            mObjectiveIcons[1].AddSimpleConstraintX(
                cObjectiveIconSize.x, null,
                FNode.Sides.Left, FNode.Sides.Left, iconRight);
            mObjectiveIcons[1].AddSimpleConstraintY(
                cObjectiveIconSize.y, null,
                FNode.Sides.Top, FNode.Sides.Top, -(size.y + spacing) - iconTop);
            mObjectivePanel.AddChild(mObjectiveIcons[1]);

            mObjectiveIcons[2].AddSimpleConstraintX(
                cObjectiveIconSize.x, null,
                FNode.Sides.Left, FNode.Sides.Left, iconRight);
            mObjectiveIcons[2].AddSimpleConstraintY(
                cObjectiveIconSize.y, null,
                FNode.Sides.Top, FNode.Sides.Top, -((size.y + spacing) * 2) - iconTop);
            mObjectivePanel.AddChild(mObjectiveIcons[2]);

            mObjectiveCollider.AddSimpleConstraintX(
                panelWidth, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
            mObjectiveCollider.AddSimpleConstraintY(
                panelHeight, null,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
            mObjectivePanel.AddChild(mObjectiveCollider);
        }

        // Fills the icons from the current world; it returns at once when there is no world or no
        // objectives.
        SyncObjectives(true);

        // TIP PANEL ETC

        float tipScale = 1.0f;
        // Widescreen scales tip icons by 1.4. The foreground sizes take this value only when the
        // icons are first created below.
        if (Futile.Screen.IsWidescreen()) tipScale = cWidescreenUpScale;

        if (mTipPanel == null) {
            mTipPanel = new FNode("TipPanel");
        }

        // Tip icons are created once. Data starts as the icon index and is replaced by the tip ID
        // in SyncTips, which HandleTipButton and DoFancyTipDisplay look up.
        if (mTipIcons == null) {
            mTipIcons = new List<FUIVisualText>();

            for (int i = 0; i < FWorld.cMaxTips; ++i) {
                FUIVisualText t = new FUIVisualText("TipIcon" + i);

                t.SetVisualAsSprite("WhiteSquare.png");
                t.SetVisualSizeRelative(new Vector2(cTipIconSize.y / cTipIconSize.x, 1.0f));

                t.SetBackgroundSizeRelative(cTipBackgroundRelativeSize);

                t.SetForegroundSprite("WhiteSquare.png");
                t.SetForegroundSpriteSize(cTipIconForegroundSize.x * tipScale, cTipIconForegroundSize.y * tipScale, FNode.Sides.Left, FNode.Sides.Left, FNode.Sides.Bottom, FNode.Sides.Bottom, new Vector2(0.0f, 0.0f));
                t.SetForegroundSprite2("ObjectiveIconsCheck.png");
                Vector2 foregroungSize = new Vector2(cTipIconForegroundSize.x * tipScale, cTipIconForegroundSize.y * tipScale);
                t.SetForegroundSprite2Size(foregroungSize, FNode.Sides.Left, FNode.Sides.Left, FNode.Sides.Bottom, FNode.Sides.Bottom, new Vector2(cTipIconForegroundSize.x, 0.0f));

                t.SetText(string.Empty, FHUD.DefaultTitleFont, 40);
                t.SetTextColor(FUtil.FromHex(Color, "F9FF00"));
                t.JustifyText(cTipIconSize.x * tipScale, cTipIconSize.y * tipScale, FNode.Sides.Left, FNode.Sides.Left, -4.0f, FNode.Sides.Top, FNode.Sides.Top, 4.0f);

                t.AddCollider();
                t.HandleRelease += HandleTipButton;
                t.Data = i;

                mTipIcons.Add(t);
            }
        }
        // DoFancyTipDisplay tweens icon positions away, so every layout puts them back at the
        // origin before the constraints apply.
        for (int i = 0; i < FWorld.cMaxTips; ++i) {
            mTipIcons[i].Position = Vector2.zero;
        }

        if (style == FNode.LayoutStyles.Portrait) {
            // tips top left

            float panelWidth = cTipIconSize.x * FWorld.cMaxTips + cTipIconSpacing * (FWorld.cMaxTips - 1);
            // A row of icons: with three tips the panel is 56*3 + 24*2 = 216 wide, scaled by
            // tipScale in the constraint.
            float panelHeight = cTipIconSize.y;

            mTipPanel.AddSimpleConstraintX(
                panelWidth * tipScale, null,
                FNode.Sides.Left, FNode.Sides.Left, 72.0f);
          
            // Widescreen screens get a fixed 30-pixel gap at the top; others use half the icon
            // spacing, 12.
            if (Futile.Screen.IsWidescreen()) {
                mTipPanel.AddSimpleConstraintY(
                    panelHeight * tipScale, null,
                    FNode.Sides.Top, FNode.Sides.Top, -30.0f);
            } else {
                mTipPanel.AddSimpleConstraintY(
                    panelHeight * tipScale, null,
                    FNode.Sides.Top, FNode.Sides.Top, -cTipIconSpacing / 2);
            }

            mTipIcons[0].AddSimpleConstraintX(
               cTipIconSize.x * tipScale, null,
                FNode.Sides.Left, FNode.Sides.Left, 0.0f);
            mTipIcons[0].AddSimpleConstraintY(
                cTipIconSize.y * tipScale, null,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
            mTipPanel.AddChild(mTipIcons[0]);

            // Icons step right by (56 + 24) * tipScale, giving 0, 80 and 160 on a normal screen.
            mTipIcons[1].AddSimpleConstraintX(
                cTipIconSize.x * tipScale, null,
                FNode.Sides.Left, FNode.Sides.Left, (cTipIconSize.x + cTipIconSpacing) * tipScale);
            mTipIcons[1].AddSimpleConstraintY(
                cTipIconSize.y * tipScale, null,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
            mTipPanel.AddChild(mTipIcons[1]);

            mTipIcons[2].AddSimpleConstraintX(
                cTipIconSize.x * tipScale, null,
                FNode.Sides.Left, FNode.Sides.Left, (cTipIconSize.y + cTipIconSpacing) * 2 * tipScale);
            mTipIcons[2].AddSimpleConstraintY(
                cTipIconSize.y * tipScale, null,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
            mTipPanel.AddChild(mTipIcons[2]);
        } else {
            // tips in a column

            float panelWidth = cTipIconSize.x;
            // Landscape column: 56 wide and 56*3 + 24*2 = 216 tall with three tips.
            float panelHeight = cTipIconSize.y * FWorld.cMaxTips + cTipIconSpacing * (FWorld.cMaxTips - 1);

            if (Futile.Screen.IsWidescreen()) {
                // On widescreen the column is tied to the frame's right side. Otherwise it sits
                // cTipIconSpacing in from the page's left edge at unscaled width.
                mTipPanel.AddSimpleConstraintX(
                panelWidth * tipScale, mBorder,
                FNode.Sides.Left, FNode.Sides.Right, -80.0f);
            } else {
                mTipPanel.AddSimpleConstraintX(
                    panelWidth, null,
                    FNode.Sides.Left, FNode.Sides.Left, cTipIconSpacing);
            }

            mTipPanel.AddSimpleConstraintY(
                panelHeight * tipScale, null,
                FNode.Sides.Top, FNode.Sides.Top, -154.0f);

            mTipIcons[0].AddSimpleConstraintX(
                cTipIconSize.x * tipScale, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
            mTipIcons[0].AddSimpleConstraintY(
                cTipIconSize.y * tipScale, null,
                FNode.Sides.Top, FNode.Sides.Top, 0.0f);
            mTipPanel.AddChild(mTipIcons[0]);

            mTipIcons[1].AddSimpleConstraintX(
                cTipIconSize.x * tipScale, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
            // Icons step down by (56 + 24) * tipScale, giving 0, -80 and -160 on a normal screen.
            mTipIcons[1].AddSimpleConstraintY(
                cTipIconSize.y * tipScale, null,
                FNode.Sides.Top, FNode.Sides.Top, -(cTipIconSize.x + cTipIconSpacing) * tipScale);
            mTipPanel.AddChild(mTipIcons[1]);

            mTipIcons[2].AddSimpleConstraintX(
                cTipIconSize.x * tipScale, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
            mTipIcons[2].AddSimpleConstraintY(
                cTipIconSize.y * tipScale, null,
                FNode.Sides.Top, FNode.Sides.Top, -(cTipIconSize.x * 2 + cTipIconSpacing * 2) * tipScale);
            mTipPanel.AddChild(mTipIcons[2]);
        }
        // The tip panel is taken off stage when the page is added and again in StartGame. Tips are
        // synced here only if SyncTips has already put the panel back.
        if (mTipPanel.OnStage) {
            SyncTips(true);
        }

        // SCORE PANEL ETC

        mScoreBarSize = new Vector2(300.0f, 44.0f);
        // The score bar size is fixed at 300 by 44 on every layout. The portrait score panel spans
        // the frame width less one tile (with 80-pixel tiles and a 744 frame, 664). Landscape uses
        // a fixed 348.
        Vector2 panelSize = new Vector2(borderSize.x - tileSize.x, 72.0f);
        if (style != FNode.LayoutStyles.Portrait) {
            panelSize.x = 348.0f;
        }
        Vector2 scorePanelSize = new Vector2(panelSize.x, 72.0f);

        if (mScorePanel == null) {
            mScorePanel = new FNode("ScorePanel");
        }
        // Portrait hangs the score panel from the frame's bottom side and landscape from its top
        // side, which is why the friend markers are rotated 180 degrees in landscape.
        if (style == FNode.LayoutStyles.Portrait) {
            mScorePanel.AddSimpleConstraintX(
                panelSize.x, mBorder,
                FNode.Sides.Right, FNode.Sides.Right, -4.0f);
            mScorePanel.AddSimpleConstraintY(
                panelSize.y, mBorder,
                FNode.Sides.Top, FNode.Sides.Bottom, -14.0f);
        } else {
            mScorePanel.AddSimpleConstraintX(
                panelSize.x, mBorder,
                FNode.Sides.Right, FNode.Sides.Right, 0.0f);
            mScorePanel.AddSimpleConstraintY(
                panelSize.y, mBorder,
                FNode.Sides.Bottom, FNode.Sides.Top, 14.0f);
        }

        if (mScorePanelBackground == null) {
            mScorePanelBackground = new FSlicedSprite("HudPanel.png");
        }
        if (style == FNode.LayoutStyles.Portrait) {
            mScorePanelBackground.AddSimpleConstraintX(
                scorePanelSize.x, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
            mScorePanelBackground.AddSimpleConstraintY(
                scorePanelSize.y, null,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
            mScorePanelBackground.ScaleY = 1.0f;
        } else {
            mScorePanelBackground.AddSimpleConstraintX(
                scorePanelSize.x, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
            mScorePanelBackground.AddSimpleConstraintY(
                scorePanelSize.y, null,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
            mScorePanelBackground.ScaleY = -1.0f;
        }

        // Created once at 0% with the one-star foreground; SyncScoreBar swaps the foreground as
        // bands are reached.
        if (mScoreBar == null) {
            mScoreBar = new FUIProgressBar(string.Empty);
            // The foreground is 14 pixels narrower than the 300-pixel background.
            mScoreBar.SetData("SocialMeterBG.png", mScoreBarSize, "SocialMeterTopOneStar.png", new Vector2(mScoreBarSize.x - 14.0f, mScoreBarSize.y));
            mScoreBar.SetPercentage(0.0f, true, true);
        }

        if (style == FNode.LayoutStyles.Portrait ) {
            mScoreBar.AddSimpleConstraintX(
                mScoreBarSize.x, null,
                FNode.Sides.Left, FNode.Sides.Left, 64.0f);
            mScoreBar.AddSimpleConstraintY(
                mScoreBarSize.y, null,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
        } else {
            mScoreBar.AddSimpleConstraintX(
                mScoreBarSize.x, null,
                FNode.Sides.Right, FNode.Sides.Right, 0.0f);
            mScoreBar.AddSimpleConstraintY(
                mScoreBarSize.y, null,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
        }

        if (mScoreBarOverlay == null) {
            mScoreBarOverlay = new FSlicedSprite("AgeBarBG.png");
        }
        if (style == FNode.LayoutStyles.Portrait) {
            mScoreBarOverlay.AddSimpleConstraintX(
                mScoreBarSize.x, mScoreBar,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
            mScoreBarOverlay.AddSimpleConstraintY(
                mScoreBarSize.y + 4.0f, mScoreBar,
                FNode.Sides.CenterY, FNode.Sides.CenterY, -2.0f);
        } else {
            mScoreBarOverlay.AddSimpleConstraintX(
                mScoreBarSize.x, mScoreBar,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
            mScoreBarOverlay.AddSimpleConstraintY(
                mScoreBarSize.y + 4.0f, mScoreBar,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
        }

        // The star and its collider are 82 pixels in portrait and 64 in landscape. The collider
        // follows the star, and releasing it opens the level star summary.
        if (mScoreStar == null) {
            mScoreStar = new FSprite("ScoreStar1.png");
        }
        if (style == FNode.LayoutStyles.Portrait) {
            mScoreStar.AddSimpleConstraintX(
                82.0f, mScoreBar,
                FNode.Sides.Left, FNode.Sides.CenterX, -14.0f);
            mScoreStar.AddSimpleConstraintY(
                82.0f, null,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
        } else {
            mScoreStar.AddSimpleConstraintX(
                64.0f, mScoreBar,
                FNode.Sides.Left, FNode.Sides.CenterX, -12.0f);
            mScoreStar.AddSimpleConstraintY(
                64.0f, null,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
        }

        if (mScoreStarCollider == null) {
            mScoreStarCollider = new FUICollider("ScoreStarCollider", false);
            mScoreStarCollider.SignalRelease += HandleScoreStarButton;
        }
        if (style == FNode.LayoutStyles.Portrait) {
            mScoreStarCollider.AddSimpleConstraintX(
                82.0f, mScoreStar,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
            mScoreStarCollider.AddSimpleConstraintY(
                82.0f, mScoreStar,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
        } else {
            mScoreStarCollider.AddSimpleConstraintX(
                64.0f, mScoreStar,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
            mScoreStarCollider.AddSimpleConstraintY(
                64.0f, mScoreStar,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
        }

        // Three friend markers are created once, each a node holding a tab button and a picture.
        // They are not attached here; FillScoreBarScores places and attaches the markers it fills.
        if (mScoreBarIcons.Count <= 0) {
            for (int i = 0; i < 3; ++i) {
                FNode n = new FNode();
                mScoreBarIcons.Add(n);
                n.AddSimpleConstraintX(
                    cScoreBarIconSize.x, null,
                    FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
                n.AddSimpleConstraintY(
                    cScoreBarIconSize.y, null,
                    FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);

                FUIButton b = new FUIButton("FriendButton" + i);
                b.HandleRelease += HandleScoreBarIconButton;
                b.SetBackground("SocialBarTabs.png");
                b.AddSimpleConstraintX(
                    cScoreBarIconSize.x, null,
                    FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
                b.AddSimpleConstraintY(
                    cScoreBarIconSize.y, null,
                    FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
                n.AddChild(b);
                mScoreBarIconButtons.Add(b);

                FSprite s = new FSprite("ButtonInternalFacebook.png");
                s.AddSimpleConstraintX(
                    cScoreBarIconPictureSize.x, null,
                    FNode.Sides.Left, FNode.Sides.Left, 7.0f);
                s.AddSimpleConstraintY(
                    cScoreBarIconPictureSize.y, null,
                    FNode.Sides.Top, FNode.Sides.Top, -4.0f);
                n.AddChild(s);
                mScoreBarPictures.Add(s);
            }
        }

        // Markers already on the bar are re-anchored for the new orientation, the same way
        // FillScoreBarScores places them: at 0 degrees against the bar's bottom in portrait, and
        // rotated 180 against its top in landscape.
        for (int i = 0; i < mScoreBarIcons.Count; ++i) {
            if (mScoreBarIcons[i].OnStage) {
                if (LayoutStyle == FNode.LayoutStyles.Portrait) {
                    mScoreBarIcons[i].AddSimpleConstraintY(
                        cScoreBarIconSize.y, null,
                        FNode.Sides.Top, FNode.Sides.Bottom, -6.0f);
                    mScoreBarIcons[i].Rotation = 0.0f;
                    mScoreBarPictures[i].Rotation = 0.0f;
                } else {
                    mScoreBarIcons[i].AddSimpleConstraintY(
                        cScoreBarIconSize.y, null,
                        FNode.Sides.Bottom, FNode.Sides.Top, 6.0f);
                    mScoreBarIcons[i].Rotation = 180.0f;
                    mScoreBarPictures[i].Rotation = 180.0f;
                }
            }
        }

        // The score label starts as "000" and is right-justified, so the counting number keeps a
        // fixed right edge.
        if (mScoreText == null) {
            mScoreText = new FUIPinballText("DimboBodyStroke", "000");
            mScoreText.PointSize = 32;
            mScoreText.Color = ScoreTextColor;
            mScoreText.Justify(FNode.Sides.Right, FNode.Sides.CenterY);
        }
        mScoreText.AddSimpleConstraintX(
            mScoreBarSize.x - 32.0f, mScoreBar,
            FNode.Sides.Right, FNode.Sides.Right, -28.0f);
        mScoreText.AddSimpleConstraintY(
            mScoreBarSize.y, mScoreBar,
            FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);

        // The panel background is shown only in portrait; a relayout to landscape takes it off
        // again.
        if (style == FNode.LayoutStyles.Portrait) {
            mScorePanel.AddChild(mScorePanelBackground);
        } else {
            mScorePanel.RemoveChild(mScorePanelBackground);
        }
        mScorePanel.AddChild(mScoreBar);
        mScorePanel.AddChild(mScoreBarOverlay);
        mScorePanel.AddChild(mScoreStar);
        mScorePanel.AddChild(mScoreStarCollider);
        mScorePanel.AddChild(mScoreText);
        AddChild(mScorePanel);

        // RESOURCE DISPLAY, TURN DISPLAY AND POWER DISPLAY

        int resourceSize = 56;
        // Sizes passed to each resource display's own Layout. Widescreen portrait widens the icon
        // spacing from 28 to 38.
        int resourceSpacing = 92;
        int iconSpacing = 28;
        if (Futile.Screen.IsWidescreen() && (style == FNode.LayoutStyles.Portrait)) {
            iconSpacing = 38;
        }

        if (mResourcePanel == null) {
            mResourcePanel = new FNode("ResourcePanel");
        }
        if (mResourcePanelBackground == null) {
            mResourcePanelBackground = new FSlicedSprite("HudPanel.png");
        }

        // Each display is created once and registered under its ResourceID for SyncResources and
        // BounceResourceIcon. Its own Layout is rerun for the current style on every call.
        if (mGoldDisplay == null) {
            mGoldDisplay = new FResourceDisplayNode("Gold", "IconCurrencyGold.png");
            mResourceDisplayNodesByID[mGoldDisplay.ResourceID] = mGoldDisplay;
        }
        mGoldDisplay.Layout(style, resourceSize, iconSpacing, resourceSpacing);
        if (mFoodDisplay == null) {
            mFoodDisplay = new FResourceDisplayNode("Food", "IconCurrencyFood.png");
            mResourceDisplayNodesByID[mFoodDisplay.ResourceID] = mFoodDisplay;
        }
        mFoodDisplay.Layout(style, resourceSize, iconSpacing, resourceSpacing);
        if (mWoodDisplay == null) {
            mWoodDisplay = new FResourceDisplayNode("Wood", "IconCurrencyLumber.png");
            mResourceDisplayNodesByID[mWoodDisplay.ResourceID] = mWoodDisplay;
        }
        mWoodDisplay.Layout(style, resourceSize, iconSpacing, resourceSpacing);
        if (mStoneDisplay == null) {
            mStoneDisplay = new FResourceDisplayNode("Stone", "IconCurrencyStone.png");
            mResourceDisplayNodesByID[mStoneDisplay.ResourceID] = mStoneDisplay;
        }
        mStoneDisplay.Layout(style, resourceSize, iconSpacing, resourceSpacing);

        // Portrait uses a 320 by 72 panel hung from the frame's top, scaled by 1.4 on widescreen.
        // Food, Wood, Stone and Gold are chained in a row 8 pixels apart, and the background is
        // flipped vertically.
        if (style == FNode.LayoutStyles.Portrait) {
            Vector2 panelSize2 = new Vector2(320.0f, 72.0f);
            Vector2 bgSize2 = new Vector2(320.0f, 72.0f);
            float foodSpacingX = 8;
            if (Futile.Screen.IsWidescreen()) {
                panelSize2.Scale(new Vector2(cWidescreenUpScale, cWidescreenUpScale));
                bgSize2.Scale(new Vector2(cWidescreenUpScale, cWidescreenUpScale));
                foodSpacingX = 8;
            }
            mResourcePanel.AddSimpleConstraintX(
                panelSize2.x, mBorder,
                FNode.Sides.Right, FNode.Sides.Right, -4.0f);
            mResourcePanel.AddSimpleConstraintY(
                 panelSize2.y, mBorder,
                FNode.Sides.Bottom, FNode.Sides.Top, 18.0f);

            mResourcePanelBackground.AddSimpleConstraintX(
                bgSize2.x, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
            mResourcePanelBackground.AddSimpleConstraintY(
                bgSize2.y, null,
                FNode.Sides.Bottom, FNode.Sides.Bottom, -4.0f);
            mResourcePanelBackground.ScaleX = 1.0f;
            mResourcePanelBackground.ScaleY = -1.0f;
            mResourcePanelBackground.Rotation = 0.0f;
            mResourcePanel.AddChild(mResourcePanelBackground);

            mFoodDisplay.AddSimpleConstraintX(
                resourceSize, null,
                FNode.Sides.Left, FNode.Sides.Left, 58.0f);
            mFoodDisplay.AddSimpleConstraintY(
                resourceSize, null,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
            mResourcePanel.AddChild(mFoodDisplay);
            mWoodDisplay.AddSimpleConstraintX(
                resourceSize, mFoodDisplay,
                FNode.Sides.Right, FNode.Sides.Left, foodSpacingX);
            mWoodDisplay.AddSimpleConstraintY(
                resourceSize, mFoodDisplay,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
            mResourcePanel.AddChild(mWoodDisplay);
            mStoneDisplay.AddSimpleConstraintX(
                resourceSize, mWoodDisplay,
                FNode.Sides.Right, FNode.Sides.Left, foodSpacingX);
            mStoneDisplay.AddSimpleConstraintY(
                resourceSize, mWoodDisplay,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
            mResourcePanel.AddChild(mStoneDisplay);
            mGoldDisplay.AddSimpleConstraintX(
                resourceSize, mStoneDisplay,
                FNode.Sides.Right, FNode.Sides.Left, foodSpacingX);
            mGoldDisplay.AddSimpleConstraintY(
                resourceSize, mStoneDisplay,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
            mResourcePanel.AddChild(mGoldDisplay);

        } else {
            // Landscape uses a 72 by 640 column tied to the frame's right side. The background art
            // is rotated -90 degrees, so its sizes are swapped, and the displays are chained from
            // Gold through Stone and Wood to Food.
            Vector2 panelSize2 = new Vector2(72.0f, 640.0f);
            Vector2 bgSize2 = new Vector2(72.0f, 640.0f);
            float goldSpacingY = 8;
            mResourcePanel.AddSimpleConstraintX(
                panelSize2.x, mBorder,
                FNode.Sides.Left, FNode.Sides.Right, 18.0f);
            mResourcePanel.AddSimpleConstraintY(
                panelSize2.y, mBorder,
                FNode.Sides.Top, FNode.Sides.Top, -24.0f);

            mResourcePanelBackground.AddSimpleConstraintX(
                bgSize2.y, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, -4.0f);
            mResourcePanelBackground.AddSimpleConstraintY(
                bgSize2.x, null,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
            mResourcePanelBackground.ScaleX = 1.0f;
            mResourcePanelBackground.ScaleY = 1.0f;
            mResourcePanelBackground.Rotation = -90.0f;
            mResourcePanel.AddChild(mResourcePanelBackground);

            mGoldDisplay.AddSimpleConstraintX(
                resourceSize, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, -2.0f);
            mGoldDisplay.AddSimpleConstraintY(
                resourceSize, null,
                FNode.Sides.Top, FNode.Sides.Top, -334.0f);
            mResourcePanel.AddChild(mGoldDisplay);
            mStoneDisplay.AddSimpleConstraintX(
                resourceSize, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, -2.0f);
            mStoneDisplay.AddSimpleConstraintY(
                resourceSize, mGoldDisplay,
                FNode.Sides.Bottom, FNode.Sides.Top, -goldSpacingY);
            mResourcePanel.AddChild(mStoneDisplay);
            mWoodDisplay.AddSimpleConstraintX(
                resourceSize, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, -2.0f);
            mWoodDisplay.AddSimpleConstraintY(
                resourceSize, mStoneDisplay,
                FNode.Sides.Bottom, FNode.Sides.Top, -goldSpacingY);
            mResourcePanel.AddChild(mWoodDisplay);
            mFoodDisplay.AddSimpleConstraintX(
                resourceSize, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, -2.0f);
            mFoodDisplay.AddSimpleConstraintY(
                resourceSize, mWoodDisplay,
                FNode.Sides.Bottom, FNode.Sides.Top, -goldSpacingY);
            mResourcePanel.AddChild(mFoodDisplay);

        }

        // Panels are always laid out but attached only when enabled, so EnableResourcePanel can
        // later show them already in place.
        if (!mResourcePanelEnabled) {
            RemoveChild(mResourcePanel);
        } else {
            AddChild(mResourcePanel);
        }
        // Runs after the displays exist. It updates the boost symbols on wood, food and stone, not
        // on gold.
        SyncBoost(); // sets up resource panel cash bonus symbols

        // TURN PANEL

        if (mTurnPanel == null) {
            mTurnPanel = new FNode("TurnPanel");
        }
        if (mTurnsBackground == null) {
            mTurnsBackground = new FSprite("TurnCounterTop.png");
        }
        if (mTurnsForeground == null) {
            mTurnsForeground = new FSprite("TurnCounter.png");
        }
        if (mTurnsText == null) {
            mTurnsText = new FUIPinballText("DimboBodyStroke", "0");
        }

        // The turn counter hangs off the score panel in portrait and off the resource panel in
        // landscape, so those panels are laid out before it.
        if (style == FNode.LayoutStyles.Portrait) {
            mTurnPanel.AddSimpleConstraintX(
                96.0f, mScorePanel,
                FNode.Sides.Right, FNode.Sides.CenterX, -236.0f);
            mTurnPanel.AddSimpleConstraintY(
                96.0f, mScorePanel,
                FNode.Sides.CenterY, FNode.Sides.CenterY, -4.0f);

            mTurnsBackground.AddSimpleConstraintX(
                76.0f, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
            mTurnsBackground.AddSimpleConstraintY(
                76.0f, null,
                FNode.Sides.Top, FNode.Sides.Top, 0.0f);

            mTurnsForeground.AddSimpleConstraintX(
                96.0f, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 7.0f);
            mTurnsForeground.AddSimpleConstraintY(
                80.0f, null,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);

            mTurnsText.PointSize = 42;
            mTurnsText.AddSimpleConstraintX(
                96.0f, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
            mTurnsText.AddSimpleConstraintY(
                96.0f, null,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 15.0f);
        } else {
            mTurnPanel.AddSimpleConstraintX(
                96.0f, mResourcePanel,
                FNode.Sides.CenterX, FNode.Sides.CenterX, -18.0f);
            mTurnPanel.AddSimpleConstraintY(
                96.0f, mResourcePanel,
                FNode.Sides.Top, FNode.Sides.Top, 6.0f);

            mTurnsBackground.AddSimpleConstraintX(
                76.0f, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
            mTurnsBackground.AddSimpleConstraintY(
                76.0f, null,
                FNode.Sides.Top, FNode.Sides.Top, 0.0f);

            mTurnsForeground.AddSimpleConstraintX(
                96.0f, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 7.0f);
            mTurnsForeground.AddSimpleConstraintY(
                80.0f, null,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);

            mTurnsText.PointSize = 42;
            mTurnsText.AddSimpleConstraintX(
                96.0f, null,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
            mTurnsText.AddSimpleConstraintY(
                96.0f, null,
                FNode.Sides.CenterY, FNode.Sides.CenterY, 15.0f);
        }

        mTurnPanel.AddChild(mTurnsBackground);
        mTurnPanel.AddChild(mTurnsForeground);
        mTurnPanel.AddChild(mTurnsText);

        if (!mTurnPanelEnabled) {
            RemoveChild(mTurnPanel);
        } else {
            AddChild(mTurnPanel);
        }

        // POWER PANEL

        if (mPowerPanel == null) {
            mPowerPanel = new FNode("PowerPanel");
        }

        // The crystal lists grow to the civ's current MaximumPower and never shrink. The loops
        // below lay out only the first powerMax entries.
        int powerMax = FApp.PlayerCiv.MaximumPower;
        if (mPowerSprites == null) {
            // create the power sprites here

            mPowerSprites = new List<FSprite>();
            mPowerSpriteBackgrounds = new List<FSprite>();
            for (int i = 0; i < powerMax; ++i) {
                FSprite sprite = new FSprite("Crystal.png");
                mPowerSprites.Add(sprite);

                sprite = new FSprite("CrystalBG.png");
                mPowerSpriteBackgrounds.Add(sprite);
            }
        } else {
            int difference = powerMax - mPowerSprites.Count;
            if (difference > 0) {
                for (int i = 0; i < difference; ++i) {
                    FSprite sprite = new FSprite("Crystal.png");
                    mPowerSprites.Add(sprite);

                    sprite = new FSprite("CrystalBG.png");
                    mPowerSpriteBackgrounds.Add(sprite);
                }
            }
        }

        // Portrait row: the panel allows 30 pixels per crystal. Each background is 30 wide and
        // sits 26 further left than the last, so neighbours overlap by 4; with six crystals the
        // last is offset -130.
        if (style == FNode.LayoutStyles.Portrait) {
            mPowerPanel.AddSimpleConstraintX(
                30 * powerMax, mScorePanel,
                FNode.Sides.Right, FNode.Sides.CenterX, -96.0f);
            mPowerPanel.AddSimpleConstraintY(
                60.0f, mScorePanel,
                FNode.Sides.CenterY, FNode.Sides.CenterY, -2.0f);

            for (int i = 0 ; i < powerMax; ++i) {
                mPowerSpriteBackgrounds[i].AddSimpleConstraintX(
                    30.0f, null,
                    FNode.Sides.Right, FNode.Sides.Right, -26 * i);
                mPowerSpriteBackgrounds[i].AddSimpleConstraintY(
                    60.0f, null,
                    FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);

                mPowerPanel.AddChild(mPowerSpriteBackgrounds[i]);

                mPowerSprites[i].AddSimpleConstraintX(
                    30.0f, null,
                    FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
                mPowerSprites[i].AddSimpleConstraintY(
                    60.0f, null,
                    FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);

                mPowerSpriteBackgrounds[i].AddChild(mPowerSprites[i]);

                mPowerSpriteBackgrounds[i].Rotation = 0;
            }
        } else {
            mPowerPanel.AddSimpleConstraintX(
                60.0f, mResourcePanel,
                FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
            mPowerPanel.AddSimpleConstraintY(
                30 * powerMax, mResourcePanel,
                FNode.Sides.Bottom, FNode.Sides.Bottom, 274.0f);

            // Landscape column: the backgrounds are rotated 90 degrees and stepped up 30 each from
            // 64, so six crystals sit at 64 through 214.
            for (int i = 0; i < powerMax; ++i) {
                mPowerSpriteBackgrounds[i].AddSimpleConstraintX(
                    30.0f, null,
                    FNode.Sides.CenterX, FNode.Sides.CenterX, -2.0f);

                mPowerSpriteBackgrounds[i].AddSimpleConstraintY(
                    60.0f, null,
                    FNode.Sides.Bottom, FNode.Sides.Bottom, 30 * i + 64);

                mPowerPanel.AddChild(mPowerSpriteBackgrounds[i]);

                mPowerSprites[i].AddSimpleConstraintX(
                    30.0f, null,
                    FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
                mPowerSprites[i].AddSimpleConstraintY(
                    60.0f, null,
                    FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);

                mPowerSpriteBackgrounds[i].AddChild(mPowerSprites[i]);

                mPowerSpriteBackgrounds[i].Rotation = 90;
            }
        }

        if (!mPowerPanelEnabled) {
            RemoveChild(mPowerPanel);
        } else {
            AddChild(mPowerPanel);
        }

        // UNIT PANEL

        if (mUnitPanel == null) {
            mUnitPanel = new FUIUnitPanel();
        }
        mUnitPanel.LayoutHorizontal(style);

        Vector2 unitSize = new Vector2(mUnitPanel.HorizontalSize.x, mUnitPanel.HorizontalSize.y);
        mUnitPanel.AddSimpleConstraintX(
            unitSize.x, null,
            FNode.Sides.Left, FNode.Sides.Left, -1.0f);
        mUnitPanel.AddSimpleConstraintY(
            unitSize.y, null,
            FNode.Sides.Bottom, FNode.Sides.Bottom, -4.0f);
        // The unit panel is attached and resized before a disabled panel is removed, so its
        // constraints are resolved either way.
        AddChild(mUnitPanel);
        mUnitPanel.HandleResize();
        if (!mUnitPanelEnabled) {
            RemoveChild(mUnitPanel);
        }

        // TEACH TEXT LABEL

        if (mTeachPanel == null) {
            // Clipping hides the teach text while SetTeachPanelText slides it in from one side and
            // out the other.
            mTeachPanel = new FNode("TeachPanel");
            mTeachPanel.ClipToExtents = true;
        }
        AddChild(mTeachPanel);
        // Needs mBorder and a world; without a world the panel keeps its previous size and
        // constraints.
        CalculateTeachPanelSize();

        if (mTeachPanelText == null) {
            mTeachPanelText = new FLabel(FHUD.DefaultBodyFont, string.Empty);
            mTeachPanelText.PointSize = 36.0f;
            mTeachPanelText.ShrinkToFitContainer(true, mTeachPanelText.PointSize);
        }
        // The text box is 16 pixels smaller than the panel in each direction and shrinks its
        // 36-point text to fit.
        mTeachPanelText.AddSimpleConstraintX(
            mTeachPanelSize.x - 16.0f, null,
            FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
        mTeachPanelText.AddSimpleConstraintY(
            mTeachPanelSize.y - 16.0f, null,
            FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
        mTeachPanel.AddChild(mTeachPanelText);

        // Sync the components that have been set to update

        SyncResources();
        mUnitPanel.SyncAge();

        ResizeChildren();

        // Turn off and on the manual hint button if we need to.

        TurnOnHintButton(FApp.PlayerData.ManualHints);

        // CONSUMABLE INSTRUCTION
        if (mConsumableInstructionHolder == null) {
            // Built once but not attached: StartCollectAll adds the holder and StopCollectAll
            // removes it. The holder's own collider matches the panel size.
            mConsumableInstructionHolder = new FNode("ConsumableInstructionHolder");
            FUICollider colliderC = new FUICollider("ConsumableInstructionHolderCollider", false);
            colliderC.AddSimpleConstraintX(cConsumableInstructionWidth, mConsumableInstructionHolder, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
            colliderC.AddSimpleConstraintY(cConsumableInstructionHeight, mConsumableInstructionHolder, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
            mConsumableInstructionHolder.AddChild(colliderC);
            mConsumableInstructionPanel = new FSlicedSprite("ObjectivePanel.png");
            mConsumableInstructionText = new FLabel("DimboBody", string.Empty);
            mConsumableInstructionText.PointSize = 32.0f;
            mConsumableInstructionText.ShrinkToFitContainer(true, 32.0f, 10.0f);
            mConsumableInstructionText.Color = FLoc.GetFontColor("DialogBG01.DefaultTitle", FUtil.FromHex(Color, "4C260C"));
            mConsumableInstructionText.ClipAndWrap(true);
            mConsumableInstructionPanel.AddChild(mConsumableInstructionText);
            mConsumableInstructionHolder.AddChild(mConsumableInstructionPanel);
        }
        // Re-anchored on every layout. The holder sits 31 right and 9 up from the unit panel
        // centre, and the panel starts 105 below the holder, its hidden position.
        mConsumableInstructionHolder.AddSimpleConstraintX(cConsumableInstructionWidth, mUnitPanel, FNode.Sides.CenterX, FNode.Sides.CenterX, 31.0f);
        mConsumableInstructionHolder.AddSimpleConstraintY(cConsumableInstructionHeight, mUnitPanel, FNode.Sides.CenterY, FNode.Sides.CenterY, 9.0f);
        mConsumableInstructionPanel.AddSimpleConstraintX(cConsumableInstructionWidth, mConsumableInstructionHolder, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
        mConsumableInstructionPanel.AddSimpleConstraintY(cConsumableInstructionHeight, mConsumableInstructionHolder, FNode.Sides.CenterY, FNode.Sides.CenterY, -105.0f);
        mConsumableInstructionText.AddSimpleConstraintX(cConsumableInstructionWidth - 87.2f, mConsumableInstructionPanel, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
        mConsumableInstructionText.AddSimpleConstraintY(cConsumableInstructionHeight - 21.0f, mConsumableInstructionPanel, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
    }



    /// <summary>	Checks if we need to layout the page. </summary>

    public override void CheckLayout() {
        // Lays the page out again when the HUD orientation differs from the current style.
        // Otherwise it relays out in the same style when the world's tile map size differs from
        // mWorldLayoutSize.
        if (FApp.HUD.Portrait && LayoutStyle != FNode.LayoutStyles.Portrait) Layout(FNode.LayoutStyles.Portrait);
        else if (FApp.HUD.Landscape && LayoutStyle != FNode.LayoutStyles.Landscape) Layout(FNode.LayoutStyles.Landscape);
        else {
            // check for world size change 
            if (FApp.World != null) {
                if (FApp.World.TileMap.Size.x != mWorldLayoutSize.x || FApp.World.TileMap.Size.y != mWorldLayoutSize.y) {
                    // world size has changed 
                    Layout(LayoutStyle);
                }
            }
        }
    }



    /// <summary>	Applies spacing or style changes to the pause button. </summary>

    public void LayoutPauseButton(FNode pauseButton, FNode.LayoutStyles style) {
        // Top-left corner, 56 by 80, tilted -10 degrees; public so another page's pause button can
        // be placed identically.
        pauseButton.AddSimpleConstraintX(56.0f, null, FNode.Sides.Left, FNode.Sides.Left, 1.0f);
        pauseButton.AddSimpleConstraintY(80.0f, null, FNode.Sides.Top, FNode.Sides.Top, -1.0f);
		pauseButton.Rotation = -10.0f;
    }
    /// <summary>
    /// Moves this page's pause button to the top of its container.
    /// </summary>
    public void AddPauseButtonToPopup(FUIPopup popup) { if (mPauseButton != null) mPauseButton.MoveToTop(); }



    /// <summary>
    /// Resets tap state for a new game: no tap in progress, a start time of -1 and an ID of 0, so
    /// the next press becomes tap 1.
    /// </summary>
    protected void ClearTap() {
        mTapInProgress = false;
        mTapStartTime = -1;
        mTapID = 0;
    }




    /// <summary>	Handles extra logic when this page is added to the stage. </summary>

    public override void HandleAddedToStage() {
        base.HandleAddedToStage();

        // Subscribed on add and unsubscribed on remove. The two must stay paired, or one
        // orientation change would call the handler more than once.
        Futile.Screen.SignalOrientationChange += HandleOrientationChange;

        // Drops any train cursor left from before and disposes its visual.
        StopTrainCursor(true);

        // Tips stay hidden until SyncTips re-adds the panel.
        if (mTipPanel != null) {
            mTipPanel.RemoveFromContainer();
        }
    }



    /// <summary>	Handles the removed from stage event. </summary>

    public override void HandleRemovedFromStage() {
        base.HandleRemovedFromStage();
        Futile.Screen.SignalOrientationChange -= HandleOrientationChange;

        // Ambient audio fades out over 0.25 seconds when the game page leaves the stage.
        FApp.SoundManager.FadeOutAmbientBed(0.25f);
    }



    /// <summary>	Handles the resize event. </summary>

    public override void HandleResize() {
        base.HandleResize();
    }



    /// <summary>	Handles the orientation change event. </summary>

    public virtual void HandleOrientationChange() {
        // Only forwards the rotation to the world; the HUD itself is relaid out when CheckLayout
        // sees the new orientation.
        if (FApp.World != null) FApp.World.HandleOrientationChange();
    }



    /// <summary>	Handles the PAUSE button release event. </summary>

    protected void HandlePauseButton(FUIButton button, FTouch touch) {
        // Does nothing without a world. Otherwise it clears popups and pushes the pause page
        // before pausing the world.
        if (FApp.World == null) return;

        FApp.HUD.ClearPopups();
        FApp.SoundManager.PlaySoundSet("UIButton");

        FApp.HUD.PushPage(FApp.HUD.PagePause);
        FApp.World.PauseGame();
    }



    /// <summary>	Handles Android Back Button events when this Node is active. </summary>

    public override bool HandleAndroidBackButton() {
        // Always returns true, so the back press is consumed. When the world is already paused
        // nothing is pushed, so repeated presses do not stack pause pages.
        if (FApp.World == null) return true;
        if (FApp.World.Paused) return true;

        FApp.HUD.ClearPopups();

        FApp.HUD.PushPage(FApp.HUD.PagePause);
        FApp.World.PauseGame();

        return true;
    }



    /// <summary>	Handles the hint button release event. </summary>

    protected void HandleHintButton(FUIButton button, FTouch touch) {
        if (FApp.World == null) return;

        FApp.HUD.ClearPopups();
        FApp.SoundManager.PlaySoundSet("UIButton");

        // Asks the controlling player to show a match hint.
        FApp.World.ControlPlayer.StartMatchHint();
    }



    /// <summary>	Handles the tip button release event. </summary>

    protected void HandleTipButton(FUIVisualText button, FTouch touch) {
        if (FApp.World == null) return;

        // Data holds the tip ID written by SyncTips. Missing or completed tips are ignored, so
        // each tip's popup opens from its button at most once.
        FTip tip = FApp.World.GetTipByID(button.Data);

        if (tip == null) return;
        if (tip.Complete) return;

        FApp.HUD.ClearPopups();
        FApp.SoundManager.PlaySoundSet("UIButton");

        ShowTip(tip);
    }


    /// <summary>	Handles the button release event that opens the score summary screen. </summary>

    protected void HandleScoreStarButton(FUICollider collider, FTouch touch) {
        // Active only when the star bar config flag is on. It opens the star summary for the
        // current level in its mid-game situation.
        if (FConfig.EnableStarBar == true) {
            FPageLevelStarSummary page = FApp.HUD.PageLevelStarSummary;

            page.LevelName = FApp.World.Name;
            page.Situation = FPageLevelStarSummary.SituationType.MidGame;

            FApp.HUD.PushPage(page);
        }
    }



    /// <summary>	Shows the popup for the selected tip. </summary>

    protected void ShowTip(FTip tip, bool autoPop = false) {
        // The auto-popped path, used by DoFancyTipDisplay, passes ResetTipTweenedValues as the
        // dialog callback to undo the icon's move. A tapped tip slides its dialog in from the
        // bottom in portrait and from the right in landscape.
        if (autoPop) {
            FApp.HUD.OpenVisualOKDialog(tip.VisualDefinition, string.Empty, tip.Title, tip.Details, ResetTipTweenedValues);
        } else if (LayoutStyle == FNode.LayoutStyles.Portrait) {
            FApp.HUD.OpenVisualOKDialog(tip.VisualDefinition, string.Empty, tip.Title, tip.Details, null, FUIPage.TransitionStyles.Bottom);
        } else {
            FApp.HUD.OpenVisualOKDialog(tip.VisualDefinition, string.Empty, tip.Title, tip.Details, null, FUIPage.TransitionStyles.Right);
        }

        // Counts the tap and marks the tip complete; setting UpdateTips makes the next frame
        // rebuild the icons.
        FApp.World.TipsTapped++;
        tip.MakeComplete();
        UpdateTips = true;
    }

    /// <summary>
    /// Puts every tip icon back at the origin with scale 1 after DoFancyTipDisplay moved and
    /// enlarged one.
    /// </summary>
    protected void ResetTipTweenedValues() {
        for (int i = 0; i < FWorld.cMaxTips; ++i) {
            mTipIcons[i].Position = Vector2.zero;
            mTipIcons[i].Scale = 1.0f;
        }
    }



    /// <summary>	Performs a witty animation for the tip/hint button, before showing the popup. </summary>
    /// <returns>	true if it can start the animation for this tip. </returns>

    public bool DoFancyTipDisplay(FTip tip) {
        if (tip == null) {
            return false;
        }

        if (tip.Complete) {
            return false;
        }

        // Finds the icon showing this tip by matching Data against the tip ID, and returns false
        // if no icon shows it.
        FNode n = null;
        for (int i = 0; i < FWorld.cMaxTips; ++i) {
            if (mTipIcons[i].Data == tip.ID) {
                n = mTipIcons[i];
                break;
            }
        }
        if (n != null) {
            // The target is the negated stage translation of the icon, applied as the icon's local
            // Position.
            Vector2 reverseOffset = new Vector2(-n.ConcatenatedMatrix.tx, -n.ConcatenatedMatrix.ty);

            CreateTipFX();

            // The position tween (0.3 s) and the scale to 2 (0.1 s) run together alongside a 0.3 s
            // arrow trail. The popup opens only after the spawn finishes.
            float moveTime = 0.3f;
            float scaleSize = 2.0f;
            float scaleTime = 0.1f;

            FNode fxTrail = new FGameObjectNode("Prefabs/FX/FXArrowTrail");
            fxTrail.BeginLifespan(moveTime);
            n.AddChild(fxTrail);
            FNodeActionSpawn moveAction = new FNodeActionSpawn(
                                                  new FNodeActionTweenPropertyToVector2(moveTime, "Position", reverseOffset, GoEaseType.QuadInOut),
                                                  new FNodeActionTweenPropertyToFloat(scaleTime, "Scale", scaleSize, GoEaseType.QuadInOut));
            FNodeActionSequence moveSequence = new FNodeActionSequence(moveAction, new FNodeActionCallMethod(() => {
                ShowTip(tip, true);
            }));
            n.AddAction(moveSequence);

            return true;
        }

        return false;
    }



    /// <summary>	Handles the objective button release event. </summary>

    protected void HandleObjectiveTap(FUICollider button, FTouch touch) {
        FApp.HUD.ClearPopups();
        // Ignored before the game starts, after it ends, or while a background tap is in progress,
        // so a drag that crosses the panel does not open the objectives page.
        if (FApp.World == null || FApp.World.Pregame || FApp.World.GameOver) return;

        if (mTapInProgress) return;
        FApp.SoundManager.PlaySoundSet("UIMenuRise");
        FApp.HUD.PushPage(FApp.HUD.PageObjectives);
    }



    /// <summary>	Handles the score bar icon button release. </summary>

    protected void HandleScoreBarIconButton(FUIButton button, FTouch touch) {
        FCampaignLevel level = FApp.CampaignManager.GetLevel(FApp.World.Name);
        if (level == null) return;

        FFacebookFriend usedFriend = null;
        // FillScoreBarScores sets mData to the friend shown. The type must match exactly;
        // otherwise the overlay opens with no focused friend.
        if (button != null && button.mData != null) {
            if (button.mData.GetType() == typeof(FFacebookFriend)) {
                usedFriend = button.mData as FFacebookFriend;
            }
        }

        FApp.SoundManager.PlaySoundSet("UIButton");

        // The overlay transitions out toward the touch point and focuses this level's friend
        // score, with the friends list and start dialog turned off.
        FApp.HUD.PageMetaMapButtonOverlay.TransitionOutPosition = touch.Position;
        FApp.HUD.PageMetaMapButtonOverlay.LevelName = FApp.World.Name;
        FApp.HUD.PageMetaMapButtonOverlay.ShowFriendsOnThisLevel = false;
        FApp.HUD.PageMetaMapButtonOverlay.LevelStartDialog = false;
        FApp.HUD.PageMetaMapButtonOverlay.FocusOnFriendsScore = usedFriend;
        FApp.HUD.PushPage(FApp.HUD.PageMetaMapButtonOverlay);

    }



    /// <summary>	Handles the teach tap start event so that we can dismiss a wildcard popup. </summary>

    protected void HandleTeachingTapStart(FUICollider button, FTouch touch) {
        // Once the lesson has ended, the first press removes both teaching colliders and resets
        // the state. During the lesson it flashes the next target.
        if (!TeachingWildcard) {
            mTeachingCollider.RemoveFromContainer();
            mTeachingColliderObjectives.RemoveFromContainer();
            TeachingWildcardState = FWildcardTeachingStates.WildcardNotActive;
        } else {
            Flash();
        }
    }



    /// <summary>	Handles the background tap start event so that we can dismiss a wildcard popup. </summary>

    protected void HandleBackgroundTapStart(FUICollider button, FTouch touch) {
        // While teaching, a press flashes the target instead of clearing popups, so the lesson
        // popups stay up.
        if (TeachingWildcard) {
            Flash();
        } else {
            FApp.HUD.ClearPopups();
        }

        if (FApp.World == null || FApp.World.Pregame || FApp.World.GameOver) return;

        // One tap at a time: a second press during a tap is ignored, and the first press's point
        // and time are kept.
        if (!mTapInProgress) {
            mTapPoints[0] = touch.Position;

            mTapInProgress = true;
            // Real time is used, so the start time is not affected by Unity's time scale.
            mTapStartTime = Time.realtimeSinceStartup;
            mTapID++;

            FApp.World.TapStart(touch.Position);
        }
    }



    /// <summary>	Updates the player's tap and mouse location. </summary>

    protected void HandleBackgroundTapMove(FUICollider button, FTouch touch) {
        if (FApp.World == null || FApp.World.Pregame || FApp.World.GameOver) return;

        // Moves are forwarded only while the press that started the tap is active.
        if (mTapInProgress) {
            mTapPoints[1] = touch.Position;

            FApp.World.TapInProgress(touch.Position);
        }
    }



    /// <summary>	Updates the player's tap and mouse location.  </summary>

    protected void HandleBackgroundTapEnd(FUICollider button, FTouch touch) {
        // Releases are dropped before the game starts or after it ends. A tap started earlier then
        // stays marked in progress until ClearTap runs in StartGame.
        if (FApp.World == null || FApp.World.Pregame || FApp.World.GameOver) return;

        if (mTapInProgress) {
            mTapPoints[1] = touch.Position;

            mTapInProgress = false;

            FApp.World.TapEnd(touch.Position);
        }
    }



    /// <summary>	Per-frame processing. </summary>

    protected override void HandleUpdate() {
        base.HandleUpdate();

        // Order matters here: resources sync first so the turn and power counts are current, then
        // the intro countdown runs, then the flagged syncs, the queued flyoffs and finally the
        // parabolic flyoff motion.
        if (UpdateResources) SyncResources();

        // check if we have any popups to show

        if (ShowIntro > 0 && FApp.World != null) {
            // Counts down once per frame. With 10 from StartGame, the intro decision happens on
            // the tenth frame: if the world has an intro popup the objectives page opens as the
            // intro and perk choices are cleared; otherwise tips are shown silently.
            ShowIntro--;
            if (ShowIntro <= 0) {
                bool popupOn = FApp.World.IntroPopupOn;
                if (popupOn) {
                    ShowingIntro = true;
                    FApp.HUD.PageObjectives.IsIntro = true;
                    FApp.HUD.PushPage(FApp.HUD.PageObjectives);
                    FApp.HUD.PagePerks.ClearChoices();
                } else {
                    SyncTips(true);
                }
            }
        }

        // sync stuff

        if (UpdateScore) SyncScore();
        if (ShowTurnScore) SyncTurnScore();
        if (UpdateObjectives) SyncObjectives(false);
        if (UpdateTips) SyncTips(false);

        // queued flyoffs on stage check

        for (int i = 0; i < mQueuedFlyoffs.Count; ++i) {
            // Flyoffs queued since the last frame start now. The queue is then emptied, so later
            // queue calls space their end points only against new entries.
            FlyoffResource(mQueuedFlyoffs[i]);
        }
        mQueuedFlyoffs.Clear();

        if (FApp.World != null) {
            // update parabolic resource flyoffs

            for (int i = 0; i < mResourceFlyoffs.Count; ++i) {
                // Each flyoff's motion advances here. When it is done, it leaves the list; in the
                // old flyoff mode it also fades over the move duration after the hold, then
                // removes itself. Decrementing i after RemoveAt keeps the next entry from being
                // skipped.
                bool done = mResourceFlyoffs[i].UpdateParabolicMotion();
                if (done) {
                    if (!FConfig.NewResourceFlyoffs) {
                        GoTweenFlow flow = new GoTweenFlow();
                        GoTween tweenAlpha = new GoTween(mResourceFlyoffs[i],
                            FApp.World.ResourceFlyoffMoveDuration,
                            new GoTweenConfig().floatProp("Alpha", 0.0f).
                                onComplete(mResourceFlyoffs[i].RemoveFromContainer));
                        flow.insert(FApp.World.ResourceFlyoffHoldDuration, tweenAlpha);
                        flow.play();
                    }
                    mResourceFlyoffs.RemoveAt(i);
                    --i;
                }
            }
        }
    }



    /// <summary>	Synchronise the interface display with the cash bonus. </summary>

    public void SyncBoost() {
        // Updates the boost symbols on wood, food and stone, then re-resolves the resource panel's
        // children; gold is not included.
        mWoodDisplay.SyncBoost();
        mFoodDisplay.SyncBoost();
        mStoneDisplay.SyncBoost();
        mResourcePanel.ResizeChildren();
    }



    /// <summary>	Updates the resource display on screen. </summary>

    protected void SyncResources() {
        // All guards come before UpdateResources is cleared. A missing world, player or display
        // node leaves the flag set, so HandleUpdate retries on the next frame.
        if (FApp.World == null) return;

        FPlayer player = FApp.World.ControlPlayer;
        if (player == null) return;

        if (mGoldDisplay == null || mFoodDisplay == null || mWoodDisplay == null || mStoneDisplay == null) return;
        if (mTurnsText == null) return;
        if (mPowerPanel == null || mPowerSprites == null) return;

        UpdateResources = false;

        // Each registered display refreshes its own value.
        foreach (KeyValuePair<int, FResourceDisplayNode> kvp in mResourceDisplayNodesByID) {
            kvp.Value.SyncResources();
        }

        // Sync the number of turns, and the turn bar color, flash
        // for the last X turns if the low resource indicator is turned on

        int resourceValue = player.GetResourceAmount("Turns");
        // The turn counter shows at most 99; 150 turns are displayed as 99.
        if (resourceValue > 99) {
            mTurnsText.SetNumber(99, 0.0f, true);
        } else {
            mTurnsText.SetNumber(resourceValue, 0.0f, true);
        }

        // The warning runs while 1 to TurnWarnThreshold turns are left. With a threshold of 5, the
        // flash starts at 5, and each drop into or within the range (6 to 5, 5 to 4) adds a 1.5 s
        // pulse. At 0 or above 5 the flash stops.
        if (resourceValue <= FApp.World.TurnWarnThreshold && resourceValue > 0) {
            if (!TurnWarningOn) StartTurnWarning();

            if (resourceValue < mLastTurnCount) {
                if (mTurnsBackground != null) {
                    FNode fxPulse = new FGameObjectNode("Prefabs/FX/FXTurnPulse");
                    fxPulse.BeginLifespan(1.5f);
                    mTurnsBackground.AddChild(fxPulse);
                }
            }
        } else {
            if (TurnWarningOn) StopTurnWarning();
        }

        // Any change in the turn count, including the first sync from -1, tells an on-stage unit
        // panel that a turn passed.
        if (resourceValue != mLastTurnCount) {
            if (mUnitPanel != null && mUnitPanel.OnStage) {
                mUnitPanel.TurnPassed();
            }
        }

        mLastTurnCount = resourceValue;

        // Sync the power meter

        if (!IsBlockingResourceSync(PowerResourceID)) {
            // Skipped while a power flyoff is travelling, so crystals appear when it lands.
            // Crystal i is attached while i is below power, so a power of 3 shows the first three.
            // Crystals whose background is off stage are left alone.
            int power = player.GetResourceAmount("Power");
            for (int i = 0; i < mPowerSprites.Count && i < FApp.PlayerCiv.MaximumPower; ++i) {
                if (!mPowerSpriteBackgrounds[i].OnStage) continue;
                if (i < power) {
                    if (!mPowerSprites[i].OnStage) {
                        mPowerSpriteBackgrounds[i].AddChild(mPowerSprites[i]);
                    }
                } else {
                    if (mPowerSprites[i].OnStage) {
                        mPowerSpriteBackgrounds[i].RemoveChild(mPowerSprites[i]);
                    }
                }
            }
        }

        // Sync unit panel

        if (mUnitPanel.OnStage) {
            // Relies on Layout having created the unit panel.
            mUnitPanel.SyncResources();
        }
    }



    /// <summary>	Turns on wildcard FX. </summary>

    public void TurnOnWildcardFX() {
        // Creates the pulse only if none exists, so repeated calls keep a single effect on the
        // consumable button.
        if (mWildcardFX == null) {
            mWildcardFX = new FGameObjectNode("Prefabs/FX/FXTurnPulse");
            mUnitPanel.ConsumableButton.AddChild(mWildcardFX);
        }
    }



    /// <summary>	Turns off wildcard FX. </summary>

    public void TurnOffWildcardFX() {
        if (mWildcardFX != null) {
            // Disposes the effect and clears the field so the next TurnOnWildcardFX creates a
            // fresh one.
            mWildcardFX.Dispose();
            mWildcardFX = null;
        }
    }



    /// <summary>	Synchronises the age display on the interface. </summary>

    public bool SyncAge() {
        // Returns false when there is no world, the game is over or queued to end, or the unit
        // panel is hidden.
        if (FApp.World == null || FApp.World.GameOver || FApp.World.QueuedOver) return false;
        if (!mUnitPanel.OnStage) return false;

        mUnitPanel.SyncAge();

        // check if we should pop the age up for local players
        FAge age = FApp.AgeManager.GetAge(FApp.World.ControlPlayer.Age);
        // An age-up page opens only when the player has no team member for the current age. True
        // means it opened and any train cursor was stopped.
        if (age != null) {
            FItemType member = FApp.World.ControlPlayer.GetTeamMemberForAge(age.ID);
            if (member == null) {
                bool didAgeUp = FApp.HUD.OpenAgeUp(age);
                if (!didAgeUp) return false;

                FApp.HUD.PageGame.StopTrainCursor();
                return true;
            }
        }

        return false;
    }



    /// <summary>	Begin displaying the resource count flash to warn the player that
    /// they are running low on resources.         </summary>

    public void StartTurnWarning() {
        if (mTurnsBackground == null || mTurnsText == null) return;
        if (mTurnWarningOn) return;

        float warnTime = 0.4f;

        // Existing tweens are killed first so the loops do not stack. Both loops run endlessly (-1
        // iterations) with ping-pong every 0.4 s: the tint moves toward cTurnWarnTint and the text
        // scale between 1 and 1.15.
        Go.killAllAbstractTweensWithTarget(mTurnsBackground);
        mTurnsBackground.AdditiveTintColor = FUtil.TransparentBlack;
        Go.to(mTurnsBackground, warnTime,
             new GoTweenConfig().colorProp("AdditiveTintColor", cTurnWarnTint).
                            setIterations(-1, GoLoopType.PingPong).
                            setEaseType(GoEaseType.SineInOut));

        Go.killAllAbstractTweensWithTarget(mTurnsText);
        mTurnsText.Scale = 1.0f;
        Go.to(mTurnsText, warnTime,
             new GoTweenConfig().floatProp("Scale", 1.15f).
                            setIterations(-1, GoLoopType.PingPong).
                            setEaseType(GoEaseType.SineInOut));

        mTurnWarningOn = true;
    }



    /// <summary>	Stops the resource count warning display. </summary>

    public void StopTurnWarning() {
        if (mTurnsBackground == null || mTurnsText == null) return;
        if (!mTurnWarningOn) return;

        // Kills the endless loops and returns the tint and scale to rest over 0.05 s.
        Go.killAllAbstractTweensWithTarget(mTurnsBackground);
        Go.to(mTurnsBackground, 0.05f,
             new GoTweenConfig().colorProp("AdditiveTintColor", FUtil.TransparentBlack));

        Go.killAllAbstractTweensWithTarget(mTurnsText);
        Go.to(mTurnsText, 0.05f, new GoTweenConfig().floatProp("Scale", 1.0f));

        mTurnWarningOn = false;
    }



    /// <summary>	Updates the interface score display. </summary>

    protected void SyncScore(bool doTween = true, float syncTime = 0.4f, bool finishPrevious = true) {
        // doTween controls the pop animation, syncTime the counting duration, and finishPrevious
        // whether a running count first jumps to its end. SyncTurnScore passes false for both, so
        // its 1 s count runs without a pop.
        if (FApp.World == null) return;

        FPlayer player = FApp.World.ControlPlayer;
        if (player == null) return;

        UpdateScore = false;
        if (mScoreText != null) {
            if (finishPrevious) mScoreText.Finish();
            mScoreText.SetNumber(player.Score, syncTime, false);
            // Pop: scale to 1.2 and turn cyan in 0.05 s, hold for 0.2 s, then return to scale 1
            // and ScoreTextColor in 0.1 s. A zero score does not pop.
            if (player.Score > 0 && doTween) {
                Go.killAllAbstractTweensWithTarget(mScoreText);
                mScoreText.Scale = 1.0f;
                mScoreText.Color = ScoreTextColor;

                GoTween firstTween = new GoTween(mScoreText, 0.05f, new GoTweenConfig().floatProp("Scale", 1.2f).colorProp("Color", Color.cyan));
                GoTween secondTween = new GoTween(mScoreText, 0.1f, new GoTweenConfig().floatProp("Scale", 1.0f).colorProp("Color", ScoreTextColor));
                GoTweenChain tweenChain = new GoTweenChain();
                tweenChain.append(firstTween)
                      .appendDelay(0.2f)
                      .append(secondTween);
                tweenChain.play();
            }
        }

        // Bands: below silver the bar fills toward silver; below gold it fills from silver to
        // gold; above gold it fills from gold by gold's own size. With medals 1/3999/10000, a
        // score of 2000 gives 2000/3999 = 0.50, 6000 gives 2001/6001 = 0.33, and 15000 gives
        // 5000/10000 = 0.50. Entering a band swaps the star once through SyncScoreBar.
        if (mMedalScores != null && mMedalScores.Count >= 3 && mScoreBar != null && mScoreStar != null) {
            float percentage = 0.0f;
            if (player.Score < mMedalScores[1]) {
                if (mLastScoreStarCount != 0) SyncScoreBar(0);
                percentage = (float)player.Score / (float)mMedalScores[1];
            } else if (player.Score < mMedalScores[2]) {
                if (mLastScoreStarCount != 1) SyncScoreBar(1);
                percentage = (float)player.Score - (float)mMedalScores[1];
                percentage /= (float)mMedalScores[2] - (float)mMedalScores[1];
            } else {
                if (mLastScoreStarCount != 2) SyncScoreBar(2);
                percentage = (float)player.Score - (float)mMedalScores[2];
                percentage /= (float)mMedalScores[2];
            }
            mScoreBar.SetPercentage(percentage, false);
        } else {
            mScoreBar.SetPercentage(0.0f, false);
        }
    }



    /// <summary>	Synchronise the score bar icon on the interface. </summary>

    protected void SyncScoreBar(int starCount, bool silent = false) {
        // Returns unless the band changed, so the art swap, fireworks and friend score request
        // happen once per band. silent skips the fireworks, as StartGame does for band 0.
        if (mLastScoreStarCount == starCount) return;
        if (mMedalScores.Count <= 0) return;
        if (FApp.World == null) return;

        switch (starCount) {
            case 0:
                mScoreStar.SetSprite("ScoreStar1.png");
                mScoreBar.SetForeground("SocialMeterTopOneStar.png");
                break;
            case 1:
                mScoreStar.SetSprite("ScoreStar2.png");
                mScoreBar.SetForeground("SocialMeterTopTwoStar.png");
                if (!silent) {
                    FApp.HUD.CreateFirework(mScoreStar.LocalToStage(Position), "Prefabs/FX/FXStarGainSilver");
                }
                break;
            case 2:
                mScoreStar.SetSprite("ScoreStar3.png");
                mScoreBar.SetForeground("SocialMeterTopThreeStar.png");
                if (!silent) {
                    FApp.HUD.CreateFirework(mScoreStar.LocalToStage(Position), "Prefabs/FX/FXStarGainGold");
                }
                break;
        }

        mLastScoreStarCount = starCount;

        // Friend scores arrive later through ScoreBarScoresReturned; the failure callback does
        // nothing.
        FCampaignLevel level = FApp.CampaignManager.GetLevel(FApp.World.Name);
        if (level != null) {
            FFacebook.GetTopScoresOfFriends(level.Name,
                                            ScoreBarScoresReturned,
                                            (levelName) => { },
                                            true);
        }
    }



    /// <summary>	Returns the result of attempting to retrieve a friend score. </summary>

    protected void ScoreBarScoresReturned(string levelName, List<FFacebookFriend> friendScores) {
        // The reply can arrive after the level has changed, so it is dropped unless the level name
        // still matches the current world's level.
        if (mMedalScores.Count <= 0) return;
        if (FApp.World == null) return;

        FCampaignLevel level = FApp.CampaignManager.GetLevel(FApp.World.Name);
        if (level == null) return;
        if (level.Name != levelName) return;

        if (friendScores != null && friendScores.Count > 0) {
            FillScoreBarScores(friendScores);
        }
    }



    /// <summary>	Synchronise the score bar icon on the interface. </summary>

    protected void FillScoreBarScores(List<FFacebookFriend> scores) {
        if (mScoreBar == null) return;
        if (FApp.World == null) return;

        FCampaignLevel level = FApp.CampaignManager.GetLevel(FApp.World.Name);
        if (level == null) return;

        // ensure all icons are not on the screen at the moment
        for (int i = 0; i < mScoreBarIcons.Count; ++i) {
            // Markers are taken off first, so a reply with no usable friends leaves the bar empty.
            mScoreBarIcons[i].RemoveFromContainer();
        }
        if (scores == null || scores.Count <= 0) return;

        if (mLastScoreStarCount < 0 || mLastScoreStarCount >= mMedalScores.Count) return;

        // Score range of the current band. With medals 1/3999/10000, band 0 runs from (3999 - 1) *
        // 0.2 = 799.6 to 3999, band 1 from 3999 to 10000, and band 2 from 10000 to 20000 (twice
        // gold).
        float lowEnd = 1.0f;
        if (mLastScoreStarCount > 0) lowEnd = mMedalScores[mLastScoreStarCount];
        float highEnd = 1.0f;
        if (mLastScoreStarCount < mMedalScores.Count - 1) highEnd = mMedalScores[mLastScoreStarCount + 1];
        else highEnd = mMedalScores[2] * 2;
        if (mLastScoreStarCount == 0) lowEnd = (highEnd - lowEnd) * 0.20f;

        // remove any scores on my side of the score bar and map levels to the score bar positions
        List<FFacebookFriend> workingList = new List<FFacebookFriend>();
        // Keeps only friends whose score for this level lies inside the band, so every marker
        // lands on the bar.
        for (int i = 0; i < scores.Count; ++i) {
            int levelScore = scores[i].LevelScores[level.Name];
            if (levelScore >= lowEnd && levelScore <= highEnd) {
                workingList.Add(scores[i]);
            }
        }

        // Fills up to three markers with friends drawn at random without repeats, stopping early
        // when the list runs out.
        for (int i = 0; i < mScoreBarIcons.Count && i < mScoreBarPictures.Count && workingList.Count > 0; ++i) {
            // pull out a random friend
            int removeIndex = FRandom.Generic.RangeIntExclusive(0, workingList.Count);
            if (removeIndex < 0 || removeIndex >= workingList.Count) break;
            FFacebookFriend friend = workingList[removeIndex];

            int levelScore = friend.LevelScores[level.Name];

            // create a label for this friend's score
            if (FUtil.Valid(friend.ProfileAtlasElementName) == false) {
                // Uses the friend's profile picture only when its atlas element is loaded, and the
                // default picture otherwise.
                mScoreBarPictures[i].SetSprite("ButtonInternalFacebook.png");
            } else if (Futile.AtlasManager.GetElementWithName(friend.ProfileAtlasElementName) != null) {
                mScoreBarPictures[i].SetSprite(friend.ProfileAtlasElementName);
            } else {
                mScoreBarPictures[i].SetSprite("ButtonInternalFacebook.png");
            }

            // Marker x is the score's fraction of the band times the 300-pixel bar width. In band
            // 1, a score of 7000 gives (7000 - 3999) / 6001 * 300 ≈ 150.
            float percent = (levelScore - lowEnd) / (highEnd - lowEnd);
            percent *= mScoreBarSize.x;

            mScoreBarIcons[i].AddSimpleConstraintX(
                cScoreBarIconSize.x, null,
                FNode.Sides.Left, FNode.Sides.CenterX, percent);
            if (LayoutStyle == FNode.LayoutStyles.Portrait) {
                mScoreBarIcons[i].AddSimpleConstraintY(
                    cScoreBarIconSize.y, null,
                    FNode.Sides.Top, FNode.Sides.Bottom, -6.0f);
                mScoreBarIcons[i].Rotation = 0.0f;
                mScoreBarPictures[i].Rotation = 0.0f;
            } else {
                mScoreBarIcons[i].AddSimpleConstraintY(
                    cScoreBarIconSize.y, null,
                    FNode.Sides.Bottom, FNode.Sides.Top, 6.0f);
                mScoreBarIcons[i].Rotation = 180.0f;
                mScoreBarPictures[i].Rotation = 180.0f;
            }

            mScoreBar.AddChild(mScoreBarIcons[i]);

            // Stores the friend on the marker's button so HandleScoreBarIconButton can focus that
            // friend.
            mScoreBarIconButtons[i].mData = friend;

            // remove this friend from the working list
            workingList.RemoveAt(removeIndex);
        }
        mScoreBar.ResizeChildren();
    }



    /// <summary>	Performs the animation sequence needed to reveal the turn score, and syncs the score too. </summary>

    protected void SyncTurnScore() {
        if (FApp.World == null) return;

        FPlayer player = FApp.World.ControlPlayer;
        if (player == null) return;

        // Counts the turn label down to 0 over 1 s, while a swipe effect runs from the turn label
        // to the score label in 0.4 s. The score then counts up over the same second without a
        // pop.
        ShowTurnScore = false;

        float time = 1.0f;

        if (mTurnsText != null) {
            mTurnsText.Finish();
            mTurnsText.SetNumber(0, time, false);

            // Perform the flyoff here

            if (FApp.World != null) {
                Vector2 sourcePoint = new Vector2(mTurnsText.ConcatenatedMatrix.tx, mTurnsText.ConcatenatedMatrix.ty);
                Vector2 destPoint = new Vector2(mScoreText.ConcatenatedMatrix.tx, mScoreText.ConcatenatedMatrix.ty);
                FUISwipe fx = new FUISwipe();
                fx.Start(FApp.HUD.PageGame, sourcePoint, destPoint, FApp.World.TileSize.x / 2.0f, FUISwipe.Styles.Match5, time * 0.4f);
            }
        }

        SyncScore(false, time, false);
    }



    /// <summary>	Removes all awarded item bonuses from the request list. </summary>

    public void ClearItemBonus() {
        mBonusItemItems.Clear();
    }



	/// <summary>	Appends an award to the item bonus list. </summary>

    public void AppendItemBonus(FBonusItemEntry entry) {
        mBonusItemItems.Add(entry);
    }



    /// <summary>	Applies the current bonuses to the interface. </summary>

    public void ApplyItemBonus() {
        // Builds one sequence for all entries. Each prize box is followed by a 2.15 s wait and
        // each gold or turn count-up by a 0.5 s wait, so two entries that have both take 2 * (2.15
        // + 0.5) = 5.3 s.
        FNodeActionSequence items = new FNodeActionSequence();

        float timer = cPrizeboxPopTimer;
        float delay = 0.5f;
        
        for (int i = 0; i < mBonusItemItems.Count; ++i) {
            // startPoint and entry are declared inside the loop, so each lambda captures its own
            // values rather than the last iteration's.
            Vector2 startPoint;
            FBonusItemEntry entry = mBonusItemItems[i];
            FNodeAction prizeBoxAction = null;
            FNodeAction flyoffSoundAction = null;

            if (entry.BonusReason == FWorld.BonusItemReasons.TurnsRemaining) {
                startPoint = new Vector2(mTurnsText.ConcatenatedMatrix.tx, mTurnsText.ConcatenatedMatrix.ty);

                // Gold awarded for remaining turns shows no prize box, only the gold count-up.
                if (entry.BonusType != FBonusItemTypes.BIT_Gold) {
                    prizeBoxAction = new FNodeActionCallMethod(() => BonusItemEffect(startPoint, entry, timer));
                }
            } else if (entry.BonusReason == FWorld.BonusItemReasons.Building) {
                // Building bonuses start at the chieftain; with no chieftain there is no prize
                // box.
                if (FApp.World != null) {
                    FUnit chief = FApp.World.ControlPlayer.GetChieftain();
                    if (chief != null) {
                        startPoint = new Vector2(chief.Node.ConcatenatedMatrix.tx, chief.Node.ConcatenatedMatrix.ty);

                        prizeBoxAction = new FNodeActionCallMethod(() => BonusItemEffect(startPoint, entry, timer));
                    }
                }
            } else if (entry.BonusReason == FWorld.BonusItemReasons.GoldMultiplier) {
                startPoint = Vector2.zero;

                prizeBoxAction = new FNodeActionCallMethod(() => BonusItemEffect(startPoint, entry, timer));
            } else if (entry.BonusReason == FWorld.BonusItemReasons.NewStars) {
                startPoint = Vector2.zero;

                prizeBoxAction = new FNodeActionCallMethod(() => BonusItemEffect(startPoint, entry, timer));
            }

            // Gold adds to the gold label over 0.5 s and turn bonuses run BonusScoreEffect; other
            // types add no count-up step.
            if (entry.BonusType == FBonusItemTypes.BIT_Gold) {
                flyoffSoundAction = new FNodeActionCallMethod(() => {
                    mGoldDisplay.Text.AddNumber(entry.Amount, delay, false);
                });
            } else if (entry.BonusType == FBonusItemTypes.BIT_Turn) {
                flyoffSoundAction = new FNodeActionCallMethod(() => BonusScoreEffect(delay));
            }

            if (prizeBoxAction != null) {
                items.AddAction(prizeBoxAction);
                items.AddAction(new FNodeActionDelay(timer));
            }
            if (flyoffSoundAction != null) {
                items.AddAction(flyoffSoundAction);
                items.AddAction(new FNodeActionDelay(delay));
            }
        }

        // Runs on this page's action list, so the steps play out over time after this method
        // returns.
        AddAction(items);
    }



    /// <summary>	Adds score number to countdown. </summary>

    protected void BonusScoreEffect(float delay) {
        // Counts the turn label to 0 and syncs the score with its pop.
        mTurnsText.SetNumber(0, delay, false);
        SyncScore(true, 0.4f, true);
    }



    /// <summary>	Does an effect where a resource/score flies off towards its display. </summary>

    protected void BonusItemEffect(Vector2 startPoint, FBonusItemEntry entry, float duration) {
        // A turn bonus flies toward the score label with the turns visual; any other bonus flies
        // toward the gold icon with the gold visual. No celebration is shown when Info is empty.
        Vector2 endPoint = new Vector2(mGoldDisplay.Icon.ConcatenatedMatrix.tx, mGoldDisplay.Icon.ConcatenatedMatrix.ty);
        FResourceType type = FApp.ResourceManager.GetType("Gold");
        if (entry.BonusType == FBonusItemTypes.BIT_Turn) {
            type = FApp.ResourceManager.GetType("Turns");
            endPoint = new Vector2(mScoreText.ConcatenatedMatrix.tx, mScoreText.ConcatenatedMatrix.ty);
        }
        if (string.IsNullOrEmpty(entry.Info) == false) {
            TextCelebration(entry.Info, type.VisualDefinition, entry.Amount, startPoint, endPoint, Color.white);
        }
    }



    /// <summary>	Updates the interface objective icons and text. </summary>

    protected void SyncObjectives(bool initialSetup) {
        // Returns before clearing UpdateObjectives when there are no objectives. Icons are indexed
        // by objective, so objectives must not outnumber the icons Layout created.
        if (FApp.World == null || FApp.World.Objectives == null || FApp.World.Objectives.Count == 0) return;

        UpdateObjectives = false;

        int i;

        // set size of visual text shrink to fit text in icons
        float pointSize = cObjectiveIconPointSize;

        // update objective icons and text

        for (i = 0; i < FApp.World.Objectives.Count; ++i) {
            // Initial setup attaches the icons and sets their picture and category icon; later
            // calls refresh only the text and check marks.
            if (initialSetup) {
                if (!mObjectiveIcons[i].OnStage) {
                    mObjectivePanel.AddChild(mObjectiveIcons[i]);
                }
                if (FApp.World.Objectives[i].VisualDefinition != null) mObjectiveIcons[i].SetVisual(FApp.World.Objectives[i].VisualDefinition);
                else mObjectiveIcons[i].SetVisualAsSprite(FApp.World.Objectives[i].Icon);
                mObjectiveIcons[i].SetVisualSizeRelative(new Vector2(cObjectiveIconSize.y / cObjectiveIconSize.x, 1.0f));

                // set visual category icon
                if (FUtil.Valid(FApp.World.Objectives[i].CategoryIcon)) {
                    mObjectiveIcons[i].SetForegroundSprite(FApp.World.Objectives[i].CategoryIcon);
                    mObjectiveIcons[i].EnableForegroundSprite(true);
                } else {
                    mObjectiveIcons[i].EnableForegroundSprite(false);
                }
            }

            // Completed objectives show the check mark and no text. Others show their progress and
            // record the smallest shrink-to-fit size.
            if (FApp.World.Objectives[i].Completed) {
                mObjectiveIcons[i].SetText(string.Empty);
                mObjectiveIcons[i].EnableForegroundSprite2(true);
                mObjectivePanel.ResizeChildren();
            } else {
                mObjectiveIcons[i].SetText(FApp.World.Objectives[i].GetNumberProgressString());
                float textFitSize = mObjectiveIcons[i].UpdateTextShrinkToFit();
                if (textFitSize < pointSize) pointSize = textFitSize;
                mObjectiveIcons[i].EnableForegroundSprite2(false);
            }
        }
        
        // set text size to the smallest size from above so they are all the same and fit their objective icons
        if (Mathf.Abs( pointSize - cObjectiveIconPointSize) > float.Epsilon ) {
            // All incomplete icons share the smallest fitted size so their text matches: fits of
            // 36, 30 and 33 give 30 for all. Nothing changes when every fit stayed at 36.
            for (i = 0; i < FApp.World.Objectives.Count; ++i) {
                if (!FApp.World.Objectives[i].Completed) { // dont adjust text size of completed objectives
                    mObjectiveIcons[i].SetTextPointSize(pointSize);
                }
            }
        }

        // After the loop, i equals the objective count. The panel width is recomputed for it (two
        // objectives give 108*2 + 8 + 48 = 272), and the unused icons are removed.
        if (initialSetup) {
            // make sure any extra objectives are removed

            float panelWidth = cObjectiveIconSize.x * i + cObjectiveIconSpacing * (i - 1) + 48;
            for (; i < mObjectiveIcons.Count; ++i) {
                if (mObjectiveIcons[i].OnStage) mObjectivePanel.RemoveChild(mObjectiveIcons[i]);
            }

            // Only portrait resizes the panel to the count, with a widescreen height of 72 * 1.4 +
            // 58 = 158.8. Landscape keeps the size Layout gave it.
            if (LayoutStyle == FNode.LayoutStyles.Portrait) {
                // reposition all objective icons

                float panelHeight = cObjectiveIconSize.y + 48;
                if (Futile.Screen.IsWidescreen()) {
                    panelWidth *= cWidescreenUpScale;
                    panelHeight = cObjectiveIconSize.y * cWidescreenUpScale + 58.0f;
                }

                mObjectivePanel.AddSimpleConstraintX(
                    panelWidth, null,
                    FNode.Sides.Right, FNode.Sides.Right, -64.0f);
                mObjectivePanel.AddSimpleConstraintY(
                    panelHeight, mBorder,
                    FNode.Sides.Top, FNode.Sides.Bottom, 32.0f);

                mObjectiveCollider.AddSimpleConstraintX(
                    panelWidth, null,
                    FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
                mObjectiveCollider.AddSimpleConstraintY(
                    panelHeight, null,
                    FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);

                mObjectivePanelBackground.AddSimpleConstraintX(
                    panelWidth, null,
                    FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
                mObjectivePanelBackground.AddSimpleConstraintY(
                    panelHeight, null,
                    FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
            }
            // The score, turn, power and unit panels are then moved to the top so they stay above
            // the objective panel.
            AddChild(mObjectivePanel);

            if (mScorePanel != null && mScorePanel.OnStage) {
                mScorePanel.MoveToTop();
            }
            if (mTurnPanel != null && mTurnPanel.OnStage) {
                mTurnPanel.MoveToTop();
            }
            if (mPowerPanel != null && mPowerPanel.OnStage) {
                mPowerPanel.MoveToTop();
            }
            if (mUnitPanel != null && mUnitPanel.OnStage) {
                mUnitPanel.MoveToTop();
            }
        }
    }
    


    /// <summary>	Updates the interface tip icons and text. </summary>

    protected void SyncTips(bool silent) {
        // Shows the panel and fills icons in order with active tips, up to the icon count. j walks
        // the world's tips and i the icons, so inactive tips leave no gaps.
        if (FApp.World == null || FApp.World.Tips == null) return;

        UpdateTips = false;

        AddChild(mTipPanel);
        // Re-adds the unit panel after the tip panel when it is enabled.
        if (mUnitPanelEnabled) {
            EnableUnitPanel(true);
        }

        int i = 0;
        int firstNewTipIndex = -1;

        // update tip icons and text

        for (int j = 0; j < FApp.World.Tips.Count && i < mTipIcons.Count; ++j) {
            FTip tip = FApp.World.Tips[j];
            if (tip == null || tip.Active == false) continue;

            if (!mTipIcons[i].OnStage) {
                mTipPanel.AddChild(mTipIcons[i]);
            }
            if (FUtil.Valid(tip.Background)) mTipIcons[i].SetBackground(tip.Background);
            mTipIcons[i].SetVisual(tip.VisualDefinition);

            // set visual overlay icon
            if (FUtil.Valid(tip.IconOverlay)) {
                mTipIcons[i].SetForegroundSprite(tip.IconOverlay);
                mTipIcons[i].EnableForegroundSprite(true);
            } else {
                mTipIcons[i].EnableForegroundSprite(false);
            }

            // set text overlay
            if (FUtil.Valid(tip.TextOverlay)) {
                mTipIcons[i].SetText(tip.TextOverlay, FHUD.DefaultTitleFont, 24);
            } else {
                mTipIcons[i].SetText(string.Empty, FHUD.DefaultTitleFont, 24);
            }

            mTipIcons[i].EnableForegroundSprite2(false);

            // Tip taps and DoFancyTipDisplay look up the tip ID stored here.
            mTipIcons[i].Data = tip.ID;

            // animate the newly activated tips if we are told to (major appears instance)

            if (tip.NewlyActive) {
                // A new tip grows from 0 to 1.2 in 0.2 s and settles to 1 in 0.1 s, and is counted
                // once in TipsShown. Clearing NewlyActive keeps the next sync from replaying it.
                mTipIcons[i].Scale = 0.0f;
                GoTween sizeFirst = new GoTween(mTipIcons[i], 0.2f, new GoTweenConfig().floatProp("Scale", 1.2f));
                GoTween sizeSecond = new GoTween(mTipIcons[i], 0.1f, new GoTweenConfig().floatProp("Scale", 1.0f));
                GoTweenChain tweenChain = new GoTweenChain();
                tweenChain.append(sizeFirst).append(sizeSecond);
                tweenChain.play();

                if (!silent) {
                    FApp.SoundManager.PlaySoundSet("NewTip");
                }
                firstNewTipIndex = i;
                FApp.World.TipsShown++;
                tip.NewlyActive = false;
            } else if (tip.NeedsAttention) {
                // A tip that needs attention wiggles: it tilts to -10 at scale 1.1, makes six 0.2
                // s ping-pong swings to +10 with the hint tint, then returns to rest. The flag is
                // cleared so the wiggle plays once.
                mTipIcons[i].Scale = 1.0f;
                mTipIcons[i].Scale = 1.0f;
                GoTween firstTween = new GoTween(mTipIcons[i], 0.05f, new GoTweenConfig().floatProp("Scale", 1.1f).floatProp("Rotation", -10.0f));
                GoTween secondTween = new GoTween(mTipIcons[i], 0.2f, new GoTweenConfig().floatProp("Rotation", 10.0f).colorProp("AdditiveTintColor", FWorld.HintTint).setIterations(6, GoLoopType.PingPong));
                GoTween thirdTween = new GoTween(mTipIcons[i], 0.05f, new GoTweenConfig().floatProp("Scale", 1.0f).floatProp("Rotation", 0.0f));
                GoTweenChain popUp = new GoTweenChain();
                popUp.append(firstTween).append(secondTween).append(thirdTween);
                popUp.play();
                tip.NeedsAttention = false;
            }

            ++i;
        }

        // remove tips that should not be showing anymore

        for (; i < mTipIcons.Count; ++i) {
            // Icons past the last active tip are taken off.
            if (mTipIcons[i].OnStage) {
                mTipPanel.RemoveChild(mTipIcons[i]);
            }
        }

        ResizeChildren();

        // One firework 0.3 s later marks that at least one new tip appeared.
        if (firstNewTipIndex >= 0) {
            FNodeActionSequence tipFireworkSequence = new FNodeActionSequence(
                                                          new FNodeActionDelay(0.3f),
                                                          new FNodeActionCallMethod(CreateTipFX));
            mTipPanel.AddAction(tipFireworkSequence);
        }
    }



    protected void CreateTipFX() {
        FApp.HUD.CreateFirework(mTipPanel.LocalToStage(Position), "Prefabs/FX/FXGiftBoxGeneric");
    }



    /// <summary>	Performs initialization before a game is started.  Finalizes layout of
    /// interface into its current orientation as well as synchronizing resources.           </summary>

    public void StartGame() {
        CheckLayout(); // only latches latest state.  called when the game is started

        // set defaults

        ClearTap();

        // Score, resources and objectives sync on the first frame of the game.
        UpdateResources = true;
        UpdateScore = true;
        UpdateObjectives = true;

        mUnitPanel.StartGame();

        // hide objectives if there are none

        bool objectivesOn = false;
        // A world with no objectives hides the panel; otherwise the panel is filled with initial
        // setup.
        if (FApp.World != null && FApp.World.Objectives.Count == 0) {
            RemoveChild(mObjectivePanel);
        } else {
            if (!mObjectivePanel.OnStage) {
                AddChild(mObjectivePanel);
            }
            SyncObjectives(true);
            objectivesOn = true;
        }

        // Tips stay hidden until the intro countdown or IntroDismissed syncs them.
        RemoveChild(mTipPanel);
        if (objectivesOn) {
            ResizeChildren();
        }

        // turn off warnings

        StopTurnWarning();

        FApp.HUD.RemovePagesOver(this);

        // Delays the intro decision by ten HandleUpdate frames.
        ShowIntro = 10;

        // main bars 

        mMedalScores.Clear();
        // Medal thresholds come from the campaign level, or 1/3999/10000 when there is no level.
        if (FApp.World != null) {
            FCampaignLevel level = FApp.CampaignManager.GetLevel(FApp.World.Name);
            if (level != null) {
                mMedalScores.Add(level.BronzeScore);
                mMedalScores.Add(level.SilverScore);
                mMedalScores.Add(level.GoldScore);
            }
        }
        if (mMedalScores.Count <= 0) {
            mMedalScores.Add(1);
            mMedalScores.Add(3999);
            mMedalScores.Add(10000);
        }
        if (mScoreBar != null) {
            // Setting -1 forces SyncScoreBar to run silently for band 0, which also requests
            // friend scores for the new level.
            mLastScoreStarCount = -1;
            SyncScoreBar(0, true);
            mScoreBar.SetPercentage(0.0f);
        }
        if (mScoreStar != null) {
            mScoreStar.SetSprite("ScoreStar1.png");
        }

        // Plays the world's own music if it is set, otherwise the ambient theme.
        if ( FApp.World != null && FUtil.Valid(FApp.World.Music) ) FApp.SoundManager.PlayMusic(FApp.World.Music, fadeInTime: 0.25f );
        else FApp.SoundManager.PlayAmbientBed("AmbientTheme", fadeInStartDelay: 0.25f );

        if (mTeachPanelText.OnStage) {
            mTeachPanelText.Text = string.Empty;
        }

        TurnOnHintButton(FApp.PlayerData.ManualHints);

        TurnOffWildcardFX();
    }



    /// <summary>	Handles any actions the UI needs to take once an intro popup has been dismissed. </summary>

    public void IntroDismissed() {
        if( ShowingIntro == true) {
            ShowingIntro = false;
        }

        // Tips appear on the next frame, and a pending wildcard lesson shows its first popup after
        // the default 0.5 s.
        UpdateTips = true;

        if (TeachingWildcard == true) {
            TeachWildcardInitialPopupDelayed();
        }
    }



    /// <summary>	Handles any actions the UI needs to take if an objective has failed. </summary>

    public void ShowObjectiveFailed(FWorld.OverStates reason) {
        // we want to call the visuals for the loss condition
        FNode icon = null;
        // The last failed objective among the first three is chosen. Without one, nothing is
        // scheduled and the finish sequence is not started from here.
        if (FApp.World.Objectives.Count > 0 && FApp.World.Objectives[0].Failed) {
            icon = ObjectiveIcon1;
        }
        if (FApp.World.Objectives.Count > 1 && FApp.World.Objectives[1].Failed) {
            icon = ObjectiveIcon2;
        }
        if (FApp.World.Objectives.Count > 2 && FApp.World.Objectives[2].Failed) {
            icon = ObjectiveIcon3;
        }

        // A 2.5 s pulse plays at the icon and the icon is re-added to the panel; the world's
        // finish sequence starts once the delay ends.
        if (icon != null  &&FApp.World != null) {
            float timeToWait = 2.5f;

            FNode fxPulse = new FGameObjectNode("Prefabs/FX/FXTurnPulse");
            fxPulse.BeginLifespan(timeToWait);
            fxPulse.Position = icon.Position;
            mObjectivePanel.AddChild(fxPulse);
            mObjectivePanel.AddChild(icon);
            FNodeActionSequence fireworkSequence = new FNodeActionSequence(
                new FNodeActionDelay(timeToWait),
                new FNodeActionCallMethod(() => FApp.World.StartFinishSequence(reason)));
            icon.AddAction(fireworkSequence);
        }

    }



    /// <summary>	Resets state of interface to be ready for a new game. </summary>

    public void FinishGame() {
        // Forces popups closed, stops the turn warning, removes the pages above this one and
        // queues empty teach text.
        FApp.HUD.ClearPopups(null, true);
        StopTurnWarning();
        FApp.HUD.RemovePagesOver(this);

        SetTeachPanelText(string.Empty);
    }



    /// <summary>	Starts a floating score at a provided position. </summary>

    public void FlyoffScore(int score, Vector2 screenPosition) {
        // The label pops from scale 0.01 to 1 in 0.3 s, then rises 80 pixels and fades over 0.7 s
        // before removing itself.
        FLabel label = new FLabel("DimboBodyStroke", score.ToString());
        label.PointSize = 36.0f;
        label.Position = screenPosition;
        label.Scale = 0.01f;
        AddChild(label);

        Vector2 endPoint = screenPosition;
        endPoint.y += 80.0f;

        GoTween showScore = new GoTween(label, 0.3f, new GoTweenConfig().floatProp("Scale", 1.0f));
        GoTween moveScore = new GoTween(label, 0.7f,
            new GoTweenConfig().vector2Prop("Position", endPoint).floatProp("Alpha", 0.0f).
                onComplete(label.RemoveFromContainer));
        GoTweenChain flow = new GoTweenChain();
        flow.append(showScore).append(moveScore);
        flow.play();
    }



    /// <summary>	Creates and animates a moving resource bond per the provided settings. </summary>

    public void QueueFlyoffResource(int resourceID, int consumableID, int amount, Vector2 startScreenPosition) {
        if (FApp.World == null) return;

        // The end point is one tile toward the centre in x. With 80-pixel tiles, a start at x =
        // 200 ends at 120 and a start at x = -50 ends at 30.
        Vector2 endScreenPosition = startScreenPosition;
        if (startScreenPosition.x > 0.0f) endScreenPosition.x -= FApp.World.TileSize.x;
        else endScreenPosition.x += FApp.World.TileSize.x;
        QueueFlyoffResource(resourceID, consumableID, amount, startScreenPosition, endScreenPosition);
    }



    public void QueueFlyoffResource(int resourceID, int consumableID, int amount, Vector2 startScreenPosition, Vector2 endScreenPosition) {
        bool iterate = true;

        float yEnd = endScreenPosition.y;

        // Pushes yEnd clear of every queued end point within flyoff size plus spacing on both
        // axes: below the other if yEnd is negative, above it otherwise, rechecking all entries
        // after each push. With a size of 72 and spacing of 4, an entry ending at (100, 50) moves
        // a new end at (120, 60) to y = 127.
        while (iterate) {
            iterate = false;
            for (int i = 0; i < mQueuedFlyoffs.Count; ++i) {
                float leftX = mQueuedFlyoffs[i].EndScreenPosition.x - ResourceFlyoffSize.x - (ResourceFlyoffSpacing);
                float rightX = mQueuedFlyoffs[i].EndScreenPosition.x + ResourceFlyoffSize.x + (ResourceFlyoffSpacing);
                if (endScreenPosition.x < leftX || endScreenPosition.x > rightX) continue;

                float endY = mQueuedFlyoffs[i].EndScreenPosition.y - ResourceFlyoffSize.y - (ResourceFlyoffSpacing);
                float maxEndY = mQueuedFlyoffs[i].EndScreenPosition.y + ResourceFlyoffSize.y + (ResourceFlyoffSpacing);
                if (yEnd < endY || yEnd > maxEndY) continue;

                if (yEnd < 0.0f) {
                    yEnd = endY - 1.0f;
                    iterate = true;
                    break;
                } else {
                    yEnd = maxEndY + 1.0f;
                    iterate = true;
                    break;
                }
            }
        }

        FResourceFlyoffEntry entry = new FResourceFlyoffEntry();
        entry.ResourceID = resourceID;
        entry.ConsumableID = consumableID;
        entry.Amount = amount;
        entry.StartScreenPosition = startScreenPosition;
        entry.EndScreenPosition.x = endScreenPosition.x;
        entry.EndScreenPosition.y = yEnd;

        // The resource stays blocked from syncing until the flyoff lands and calls
        // UnblockResourceSync.
        BlockResourceSync(resourceID);

        mQueuedFlyoffs.Add(entry);
    }

     

    public void FlyoffResource(FResourceFlyoffEntry e) {
        FlyoffResource(e.ResourceID, e.ConsumableID, e.Amount, e.StartScreenPosition, e.EndScreenPosition);
    }



    public void FlyoffResource(int resourceID, int consumableID, int amount, Vector2 startScreenPosition) {
        if (FApp.World == null) return;

        // Unlike the queued form, this always ends one tile to the right.
        Vector2 endScreenPosition = startScreenPosition;
        endScreenPosition.x += FApp.World.TileSize.x;
        FlyoffResource(resourceID, consumableID, amount, startScreenPosition, endScreenPosition);
    }



    public void BlockResourceSync(int resourceID) {
        mBlockingResourceSyncByID[resourceID] = true;
    }

    public void UnblockResourceSync(int resourceID) {
        // Resyncs only when the flag was set, so unblocking a resource that was not blocked does
        // no work.
        bool resync = FUtil.Get<int, bool>(mBlockingResourceSyncByID, resourceID);
        mBlockingResourceSyncByID[resourceID] = false;
        if (resync) {
            SyncResources();
        }
    }

    public void UnblockResourceSync(FResourceBucket bucket) {
        // Unblocks each resource in the bucket with a positive amount; entries with zero or
        // negative amounts stay as they are.
        foreach (FResourceEntry entry in bucket.Resources) {
            if (entry.Amount > 0) UnblockResourceSync(entry.ID);
        }
    }



    public void FlyoffResource(int resourceID, int consumableID, int amount, Vector2 startScreenPosition, Vector2 endScreenPosition) {
        if (FApp.World == null) return;

        // Power flyoffs are skipped while the world's power panel is off.
        if (resourceID == PowerResourceID && !FApp.World.PowerPanelOn) return;

        FUIVisualText fuivt = new FUIVisualText("FlyoffResource" + resourceID + consumableID + amount);
        fuivt.AddConstraints(ResourceFlyoffSize.x, ResourceFlyoffSize.y);
        // Non-negative IDs are resources. Negative IDs are consumables, with HackyPerkConsumableID
        // selecting the perk visual. An unknown consumable returns before the node is added.
        if (resourceID >= 0) {
            fuivt.SetSpriteResource(resourceID);
        } else {
            FVisualDefinition visual;
            if (consumableID == HackyPerkConsumableID) {
                visual = FPerkManager.VisualDefinition;
            } else {
                FConsumableProto proto = FApp.ConsumableManager.GetConsumableProto(consumableID);
                if (proto == null) return;
                visual = proto.VisualDefinition;
            }
            fuivt.SetVisual(visual);
        }
        // The amount badge goes on the right side when the flyoff moves right, and on the left
        // side otherwise.
        if (startScreenPosition.x < endScreenPosition.x) {
            fuivt.SetTextBackground(48.0f, 40.0f, 7.0f, FNode.Sides.Right, FNode.Sides.Bottom, 8.0f, -8.0f);
        } else {
            fuivt.SetTextBackground(48.0f, 40.0f, 7.0f, FNode.Sides.Left, FNode.Sides.Bottom, 8.0f, -8.0f);
        }
        fuivt.SetText(FLoc.Format("ResourceFlyoffText", amount), FHUD.DefaultTitleFont, 40);
        // Try and color the text based on the resource
        if (resourceID >= 0) {
            fuivt.SetTextColor( FApp.ResourceManager.GetType(resourceID).FlyoffTextColor ); 	
        } else {
            fuivt.SetTextColor(Color.white);
        }
        fuivt.JustifyText(ResourceFlyoffSize.x, ResourceFlyoffSize.y, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
        AddChild(fuivt);

        // Resizes immediately so the new constraints apply before the start position, the 0.01
        // scale and the 0 alpha are set.
        fuivt.HandleResize(); // apply new constraints instantly
        fuivt.Position = startScreenPosition;
        fuivt.Scale = 0.01f;
        fuivt.Alpha = 0.0f;

        if (FConfig.NewResourceFlyoffs) {
            // check the resource type, and handle the power special case
            FResourceType resourceType = FApp.ResourceManager.GetType(resourceID);
            // Power that is not yet full flies to the next crystal through PowerFlyoff instead.
            if (resourceType != null && resourceType.Name == "Power" && !FApp.World.ControlPlayer.Resources.IsMaxed("Power")) {
                PowerFlyoff(startScreenPosition);
            } else {    // normal case
                // calculate end point of flyoff

                Vector2 fxEndScreenPosition = GetPositionForResource(resourceID);
                // The target is the resource's HUD icon. A zero result means none was found, and
                // the flyoff then ends at its own end point.
                if (fxEndScreenPosition == Vector2.zero) {
                    fxEndScreenPosition = endScreenPosition;
                }

                // calculate flyoff time scale

                float holdTime = 0.25f;
                float alphaTime = 0.25f;
                float scaleTime = 0.25f;
                float alphaEndTime = 0.4f;
                float scaleEndTime = 0.4f;
                float pauseTime = 0.5f;
                float resourceMoveTime = 0.35f;
                float plopTime = 0.0f;
                // Final travel time scales with distance at 1700 pixels per second, so 850 pixels
                // takes 0.5 s.
                float speed = Vector2.Distance(endScreenPosition, fxEndScreenPosition) / 1700.0f;

                // play flyoff and handle sounds

                FNodeActionSequence seq = null;
                // Straight case (same x): fade and grow in 0.25 s while moving to the end point,
                // wait 0.5 s, fly to the icon, then unblock and bounce the icon, fade out over 0.4
                // s and remove.
                if (Mathf.Abs(startScreenPosition.x - endScreenPosition.x) < float.Epsilon) {
                    seq = new FNodeActionSequence(
                        new FNodeActionSpawn(
                            new FNodeActionTweenPropertyToFloat(alphaTime, "Alpha", 1.0f, GoEaseType.SineIn),
                            new FNodeActionTweenPropertyToFloat(scaleTime, "Scale", 1.0f, GoEaseType.BackIn),
                            new FNodeActionTweenPropertyToVector2(holdTime, "Position", endScreenPosition, GoEaseType.SineIn)),
                        new FNodeActionDelay(pauseTime),
                        new FNodeActionSpawn(
                            new FNodeActionTweenPropertyToVector2(speed, "Position", fxEndScreenPosition, GoEaseType.SineInOut),
                            new FNodeActionTweenPropertyToFloat(speed, "Scale", 0.75f, GoEaseType.SineInOut),
                            new FNodeActionTweenPropertyToFloat(speed, "Scale", 0.50f, GoEaseType.SineOut)),
                        new FNodeActionDelay(plopTime),
                        new FNodeActionCallMethod(() => {
                            UnblockResourceSync(resourceID);
                            BounceResourceIcon(resourceID); }),
                        new FNodeActionSpawn(
                            new FNodeActionTweenPropertyToFloat(alphaEndTime, "Alpha", 0.0f, GoEaseType.SineOut),
                            new FNodeActionTweenPropertyToFloat(scaleEndTime, "Scale", 0.01f, GoEaseType.BackOut)),
                        new FNodeActionCallMethod(() => fuivt.RemoveFromContainer())
                    );
                } else {
                    // Parabolic case: arc from the start to the end point, peaking one tile above
                    // the start, over 0.35 s while HandleUpdate drives the motion. The same wait,
                    // flight, unblock and fade as the straight case follow.
                    fuivt.StartParabolicMotion(startScreenPosition, endScreenPosition, startScreenPosition.y + FApp.World.TileSize.y, resourceMoveTime);
                    mResourceFlyoffs.Add(fuivt);
                    seq = new FNodeActionSequence(
                        new FNodeActionSpawn(
                            new FNodeActionTweenPropertyToFloat(alphaTime, "Alpha", 1.0f, GoEaseType.SineIn),
                            new FNodeActionTweenPropertyToFloat(scaleTime, "Scale", 1.0f, GoEaseType.BackIn)),
                        new FNodeActionDelay(resourceMoveTime + pauseTime),
                        new FNodeActionSpawn(
                            new FNodeActionTweenPropertyToVector2(speed, "Position", fxEndScreenPosition, GoEaseType.SineInOut),
                            new FNodeActionTweenPropertyToFloat(speed, "Scale", 0.75f, GoEaseType.SineInOut),
                            new FNodeActionTweenPropertyToFloat(speed, "Scale", 0.50f, GoEaseType.SineOut)),
                        new FNodeActionDelay(plopTime),
                        new FNodeActionCallMethod(() => {
                            UnblockResourceSync(resourceID);
                            BounceResourceIcon(resourceID); }),
                        new FNodeActionSpawn(
                            new FNodeActionTweenPropertyToFloat(alphaEndTime, "Alpha", 0.0f, GoEaseType.SineOut),
                            new FNodeActionTweenPropertyToFloat(scaleEndTime, "Scale", 0.01f, GoEaseType.BackOut)),
                        new FNodeActionCallMethod(() => fuivt.RemoveFromContainer())
                    );
                }

                fuivt.AddAction(seq);
            }
        } else {
            // Old mode: grow over the world's move duration and fade in over 0.25 s. Straight
            // flyoffs move and fade out after the move plus hold; parabolic ones arc over 1.5
            // times the move duration, and HandleUpdate fades them.
            float scaleTime = 0.25f;
            GoTweenFlow flow = new GoTweenFlow();
            GoTween tweenScale = new GoTween(fuivt,
                    FApp.World.ResourceFlyoffMoveDuration,
                    new GoTweenConfig().floatProp("Scale", 1.0f));
            GoTween tweenAlpha = new GoTween(fuivt,
                scaleTime,
                new GoTweenConfig().floatProp("Alpha", 1.0f));
            if (Mathf.Abs(startScreenPosition.x - endScreenPosition.x) < float.Epsilon) {
                GoTween tweenMove = new GoTween(fuivt,
                    FApp.World.ResourceFlyoffMoveDuration,
                    new GoTweenConfig().vector2Prop("Position", endScreenPosition));
                GoTween tweenEnd = new GoTween(fuivt,
                    FApp.World.ResourceFlyoffMoveDuration,
                    new GoTweenConfig().floatProp("Alpha", 0.0f).
                        onComplete(fuivt.RemoveFromContainer));
                flow.insert(0.0f, tweenScale).
                    insert(0.0f, tweenAlpha).
                    insert(0.0f, tweenMove).
                    insert(FApp.World.ResourceFlyoffMoveDuration + FApp.World.ResourceFlyoffHoldDuration, tweenEnd);
                flow.play();
            } else {
                flow.insert(0.0f, tweenScale).
                    insert(0.0f, tweenAlpha);
                flow.play();
                fuivt.StartParabolicMotion(startScreenPosition, endScreenPosition, startScreenPosition.y + FApp.World.TileSize.y, FApp.World.ResourceFlyoffMoveDuration * 1.5f);
                mResourceFlyoffs.Add(fuivt);
            }
        }
    }



    /// <summary>	Gets a screen space position that represents each resource type. </summary>

    public Vector2 GetPositionForResource(int resourceID) {
        // Maps resource names to HUD nodes and returns their global origin; power uses the second
        // crystal. Unknown resources or missing nodes give Vector2.zero, which callers read as no
        // target.
        FResourceType resource = FApp.ResourceManager.GetType(resourceID);
        if (resource != null) {
            if (resource.Name == "Food" && ResourcePanelFood != null) {
                return ResourcePanelFood.LocalToGlobal(Vector2.zero);
            } else if (resource.Name == "Wood" && ResourcePanelWood != null) {
                return ResourcePanelWood.LocalToGlobal(Vector2.zero);
            } else if (resource.Name == "Stone" && ResourcePanelStone != null) {
                return ResourcePanelStone.LocalToGlobal(Vector2.zero);
            } else if (resource.Name == "Gold" && ResourcePanelGold != null) {
                return ResourcePanelGold.LocalToGlobal(Vector2.zero);
            } else if (resource.Name == "Turns" && mTurnPanel != null) {
                return mTurnPanel.LocalToGlobal(Vector2.zero);
            } else if (resource.Name == "Power" && PowerIcon2 != null) {
                return PowerIcon2.LocalToGlobal(Vector2.zero);
            }
        }
        return Vector2.zero;
    }



    /// <summary>	Creates and animates a moving fx object per the provided settings. </summary>

    public void FlyoffFX(string effectName, Vector2 startScreenPosition, Vector2 endScreenPosition, string endEffectName, float durationPerDistance, bool syncResources) {
        // Both points are converted into this page's space. Travel time is distance times
        // durationPerDistance, so 500 pixels at 0.001 takes 0.5 s, and the effect lives 0.2 s
        // longer than that.
        startScreenPosition = GlobalToLocal(startScreenPosition);
        endScreenPosition = GlobalToLocal(endScreenPosition);
        Vector2 offset = endScreenPosition - startScreenPosition;
        float travelDuration = offset.magnitude;
        travelDuration *= durationPerDistance;

        FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(effectName);
        if (impactEffect == null) return;
        // Returns without an effect if the name is unknown or spawning fails.
        FNode fx = impactEffect.SpawnNode(null, travelDuration + 0.2f);
        if (fx == null) return;

        fx.Position = startScreenPosition;
        AddChild(fx);

        GoTweenFlow flow = new GoTweenFlow();
        // Without an end effect the node just moves and is removed. With one, completion goes
        // through FlyoffFXComplete, and syncResources blocks power sync until then.
        if (FUtil.Valid(endEffectName) == false) {
            GoTween tween = new GoTween(fx,
                travelDuration,
                new GoTweenConfig().vector2Prop("Position", endScreenPosition).
                    onComplete(fx.RemoveFromContainer));
            flow.insert(0.0f, tween);
            flow.play();
        } else {
            if (syncResources) BlockResourceSync(PowerResourceID);
            GoTween tween = new GoTween(fx,
                travelDuration,
                new GoTweenConfig().vector2Prop("Position", endScreenPosition).
                    onComplete(completedTween => FlyoffFXComplete(completedTween, fx, endScreenPosition, endEffectName, syncResources)));
            flow.insert(0.0f, tween);
            flow.play();
        }
    }



    public void FlyoffFXComplete(AbstractGoTween tween, FNode fx, Vector2 endScreenPosition, string endEffectName, bool unblockPowerSync) {
        fx.RemoveFromContainer();
        // Unblocks power, which resyncs if it was blocked, and syncs again. Then it spawns the end
        // effect at the arrival point if that effect exists.
        if (unblockPowerSync) {
            UnblockResourceSync(PowerResourceID);
            SyncResources();
        }
        if (FUtil.Valid(endEffectName)) {
            FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(endEffectName);
            if (impactEffect != null) {
                FNode n = impactEffect.SpawnNode(null);
                if (n != null) {
                    n.Position = endScreenPosition;
                    AddChild(n);
                }
            }
        }
    }



    /// <summary>	Creates and animates a prize box for the provided text, with a texture and count. </summary>

    public void TextCelebration(string text, FVisualDefinition vd, int count, Vector2 startScreenPosition, Vector2 endScreenPosition, Color rayColor) {
        // Needs a visual definition; without one nothing is shown.
        if (vd == null) return;

        float timeToCenter = cTimeToCenter;
        float timeAtCenter = cTimeAtCenter;
        float timeToEnd = cTimeToEnd;

        // A 512 by 256 group holding a ray that rotates endlessly (one turn per 2 s) behind the
        // visual and its count, with the text along the bottom.
        FNode node = new FNode();
        node.AddSimpleConstraintX(512.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
        node.AddSimpleConstraintY(256.0f, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);

        FSprite ray = new FSprite("Godray.png");
        ray.AddSimpleConstraintX(512.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
        ray.AddSimpleConstraintY(512.0f, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 64.0f);
        ray.Color = rayColor;
        node.AddChild(ray);
        GoTween rayRotationTween = new GoTween(ray, 2.0f,
            new GoTweenConfig().floatProp("Rotation", 360.0f).setIterations(-1).setEaseType(GoEaseType.Linear));
        Go.addTween(rayRotationTween);

        FUIVisualText visual = new FUIVisualText(string.Empty);
        visual.SetVisual(vd);
        // The count is formatted with group separators for the current culture, for example
        // 12,500.
        visual.SetText(string.Format("{0:n0}", count), "DimboBodyStroke", 48.0f);
        visual.JustifyText(96.0f, 96.0f, FNode.Sides.Right, FNode.Sides.Right, 0.0f, FNode.Sides.Bottom, FNode.Sides.Bottom, 0.0f);
        visual.AddSimpleConstraintX(128.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
        visual.AddSimpleConstraintY(128.0f, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 64.0f);
        node.AddChild(visual);

        FLabel textLabel = new FLabel("DimboBodyStroke", text);
        textLabel.PointSize = 36.0f;
        textLabel.AddSimpleConstraintX(512.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
        textLabel.AddSimpleConstraintY(128.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 0.0f);
        textLabel.Justify(FNode.Sides.CenterX, FNode.Sides.Top);
        node.AddChild(textLabel);

        AddChild(node);
        node.CalculateExtents();
        node.ResizeChildren();

        // Starts at zero scale at the start point, reaches the page origin at full size in 0.25 s,
        // holds for 1.7 s, then shrinks toward the end point in 0.2 s and removes itself.
        node.Scale = 0.0f;
        node.Position = startScreenPosition;

        GoTween timeToCenterTween = new GoTween(node,
            timeToCenter,
            new GoTweenConfig().floatProp("Scale", 1.0f).
                floatProp("Alpha", 1.0f).
                vector2Prop("Position", Vector2.zero).
                setEaseType(GoEaseType.QuadInOut));

        GoTween timeToEndTween = new GoTween(node,
            timeToEnd,
            new GoTweenConfig().
                floatProp("Scale", 0.0f).
                floatProp("Alpha", 0.0f).
                vector2Prop("Position", endScreenPosition).
                setEaseType(GoEaseType.QuadInOut).
                onComplete(node.RemoveFromContainer));

        GoTweenFlow flow = new GoTweenFlow();
        flow.insert(0.0f, timeToCenterTween).
            insert(timeToCenter + timeAtCenter, timeToEndTween);
        flow.play();

        FApp.SoundManager.PlaySoundSet("UITextCelebration");
    }



    /// <summary>	Creates and animates a moving text bond per the provided settings. </summary>

    public void FlyoffText2(string text, Vector2 start, Vector2 end, Color startColor, Color endColor, float length = 1.0f) {
        FUIVisualText label = new FUIVisualText(string.Empty);
        label.SetText(text, "DimboBodyStroke", 36.0f);
        label.Color = startColor;
        label.Position = start;
        AddChild(label);

        // The timeline scales with length. For a length of 1: pop to 1.25 over 0 to 0.1 s and back
        // by 0.2 s, shift colour from 0.1 to 1.0 s, move from 0 to 1 s, and fade from 0.8 to 1.0 s
        // before removal.
        GoTween scaleFirst = new GoTween(label, 0.1f * length, new GoTweenConfig().floatProp("Scale", 1.25f));
        GoTween scaleSecond = new GoTween(label, 0.1f * length, new GoTweenConfig().floatProp("Scale", 1.0f));
        GoTween colorFirst = new GoTween(label, 0.9f * length, new GoTweenConfig().colorProp("Color", endColor));
        GoTween position = new GoTween(label, length, new GoTweenConfig().vector2Prop("Position", end));
        GoTween fadeOut = new GoTween(label, 0.2f * length,
            new GoTweenConfig().floatProp("Alpha", 0.0f).
                onComplete(label.RemoveFromContainer));

        GoTweenFlow flow = new GoTweenFlow();
        flow.insert(0.0f, scaleFirst).
            insert(0.0f, position).
            insert(0.1f * length, scaleSecond).
            insert(0.1f * length, colorFirst).
            insert(length - 0.2f * length, fadeOut);
        flow.play();
    }



    /// <summary>	Fade and remove the page from the container. </summary>

    protected void OnCompleteFadeOut(AbstractGoTween tween) {
        // Removes the page from whichever container holds it, if any.
        if (mContainer != null) mContainer.RemoveChild(this);
    }



    /// <summary>	Triggers the guides for wildcard training.  Stays on top of the ConsumablesPanel which
    /// will already be open and shows a hand over the wildcard.  On touch, hides the guiding hints and pops
    /// a biscuit letting the player know what to do next.  If they somehow close the panel, set them back to
    /// the reset. </summary>

    public void TriggerTeachWildcard() {
        TeachingWildcard = true;
        // The first lesson step depends on whether the consumable panel is closed.
        if (UnitPanel.ConsumablePanelClosed == true ) {
            TeachingWildcardState = FWildcardTeachingStates.WildcardPanelClosed;
        } else {
            TeachingWildcardState = FWildcardTeachingStates.WildcardPanelStartedOpen;
        }
        // Grants one wildcard and saves the player data at once.
        FApp.PlayerData.AddConsumable("Wildcard", 1, true, true);
        FApp.PlayerData.TeachingWildcardReceived = true;
        FApp.PlayerData.Save();

        // If the intro countdown has finished, the popup is scheduled now; otherwise it waits for
        // IntroDismissed.
        if (ShowIntro <= 0) {
            TeachWildcardInitialPopupDelayed();
        }
    }



    /// <summary>	Teach wildcard initial popup delayed. </summary>

    public void TeachWildcardInitialPopupDelayed(float delay = 0.5f) {
        // Does nothing outside the lesson. It clears tints left by Flash, then schedules the popup
        // as an action on the unit panel after the delay.
        if (TeachingWildcard == false) return;

        ClearPopups();

        // turn off colors on the consumables panel and wildcard button
        UnitPanel.ConsumableButton.AdditiveTintColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        if (UnitPanel.GetWildcard(false) != null) {
            UnitPanel.GetWildcard(false).AdditiveTintColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        }

        FNodeActionSequence seq = new FNodeActionSequence(
            new FNodeActionDelay(delay),
            new FNodeActionCallMethod(TeachWildcardInitialPopup)
        );
        UnitPanel.AddAction(seq);
    }

    /// <summary>	Creates the biscuits that describe the consumables. </summary>
    protected void TeachWildcardInitialPopup() {
        // Rechecks the unit panel's lesson colliders, then adds the teaching collider and the unit
        // panel before opening the popup.
        UnitPanel.CheckForTeachingWildcardColliders();
        AddChild(mTeachingCollider);
        AddChild(mUnitPanel);

        FUIPopup p = StartPopup();
        if (p == null) return;

        p.DoTimeout = false;
        p.ForcedFlowModal = true;
        p.FlashNode = true;

        Vector2 offset = new Vector2(0.0f, 10.0f);
        // PanelClosed points at the consumable button without a button. PanelStartedOpen shows an
        // OK button as a plain modal and moves to PanelOpen when pressed. Any other step points at
        // the wildcard itself.
        if (TeachingWildcardState == FWildcardTeachingStates.WildcardPanelClosed) {
            p.SetString(UnitPanel.ConsumableButton, true, offset, FLoc.GetString("Map.Map017.Teach.Consumables.Title"), FLoc.GetString("Map.Map017.Teach.Consumables.Details"), string.Empty);
        } else if (TeachingWildcardState == FWildcardTeachingStates.WildcardPanelStartedOpen) {
            p.SetString(UnitPanel.ConsumableButton, true, offset, FLoc.GetString("Map.Map017.Teach.ConsumablesLandscape.Title"), FLoc.GetString("Map.Map017.Teach.ConsumablesLandscape.Details"), FLoc.GetString("OkButton"), true);
            p.ForcedFlowModal = false;
            p.Modal = true;
            p.ButtonEvent += TeachingWildcardStartedOpenEvent;
        } else {
            p.SetString(UnitPanel.GetWildcard(false), true, offset, FLoc.GetString("Map.Map017.Teach.Wildcard.Title"), FLoc.GetString("Map.Map017.Teach.Wildcard.Details"), string.Empty);
        }
        FinishPopup(p);

    }

    /// <summary>	Handles the button touch event for the Teaching Tap Start popup.   Sets to show the next, different popup. </summary>
    public void TeachingWildcardStartedOpenEvent() {
        // Moves to the open step and reopens the lesson popup after 0.1 s.
        TeachingWildcardState = FWildcardTeachingStates.WildcardPanelOpen;
        TeachWildcardInitialPopupDelayed(0.1f);
    }



    /// <summary>	Teach wildcard use button popup delayed. </summary>

    public void TeachWildcardUseButtonPopupDelayed(FNode node, float delay = 0.1f) {
        ClearPopups();

        // The delay runs as an action on the given node.
        FNodeActionSequence seq = new FNodeActionSequence(
            new FNodeActionDelay(delay),
            new FNodeActionCallMethod(() => {
                TeachWildcardUseButtonPopup(node);
            })
        );
        node.AddAction(seq);
    }

    /// <summary>	Creates the biscuits that describe the wildcard use button. </summary>
    protected void TeachWildcardUseButtonPopup(FNode node) {
        // Enters the use-button step and points a popup at the node.
        TeachingWildcardState = FWildcardTeachingStates.WildcardUseButton;
        AddChild(mTeachingCollider);
        AddChild(mUnitPanel);

        FUIPopup p = StartPopup();
        if (p == null) return;

        p.DoTimeout = false;
        p.ForcedFlowModal = true;
        p.FlashNode = true;

        Vector2 offset = new Vector2(0.0f, 10.0f);
        p.SetString(node, true, offset, FLoc.GetString("Map.Map017.Teach.UseWildcard.Title"), FLoc.GetString("Map.Map017.Teach.UseWildcard.Details"), string.Empty);
        FinishPopup(p);
    }



    /// <summary>	Turn off the next stage of teaching the wildcard; logic for after they open the wildcard boon.          </summary>

    public void TurnOffTeachingWildcard() {
        ClearPopups();
        mTeachingCollider.RemoveFromContainer();

        UnitPanel.ConsumableButton.AdditiveTintColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        if (UnitPanel.GetWildcard(false) != null) {
            UnitPanel.GetWildcard(false).AdditiveTintColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        }
        
        // Closes the consumable panel and moves to PlaceItem, where the objectives collider
        // catches taps so Flash can hint the forced item.
        UnitPanel.CloseConsumables(true, true);

        TeachingWildcardState = FWildcardTeachingStates.WildcardPlaceItem;
        AddChild(mTeachingColliderObjectives);
        mTeachingColliderObjectives.HandleResize();
    }



    /// <summary>	Stop teaching wildcard; finish up the logic of teaching the wildcard. </summary>

    public void StopTeachingWildcard() {
        // Acts only during the lesson. The main teaching collider is left attached; the next press
        // on it removes it, because TeachingWildcard is now false.
        if (TeachingWildcard) {
            ClearPopups();
            TeachingWildcard = false;
            UnitPanel.CheckForTeachingWildcardColliders();
            FApp.PlayerData.TaughtWildcard = true;
            RemoveChild(mTeachingColliderObjectives);
        }
    }



    /// <summary>	Flash, on Teaching Tap Start, the thing the player should be pressing next. </summary>

    public void Flash() {
        if (TeachingWildcard == false) return;

        // In the panel and use-button steps, flashes the consumable button if the panel is closed
        // and the wildcard otherwise. After killing earlier tweens, it runs six 0.15 s ping-pongs
        // from no tint to the hint tint.
        if (TeachingWildcardState == FWildcardTeachingStates.WildcardPanelOpen ||
            TeachingWildcardState == FWildcardTeachingStates.WildcardPanelClosed || 
            TeachingWildcardState == FWildcardTeachingStates.WildcardUseButton) {
            FNode n = null;
            if (UnitPanel.ConsumablePanelClosed) {
                n = UnitPanel.ConsumableButton;
            } else {
                n = UnitPanel.GetWildcard(true);
            }
            if (n != null) {
                n.AdditiveTintColor = new Color(0f, 0f, 0f, 0.0f);
                Go.killAllTweensWithTarget(n);
                GoTween flashTween = new GoTween(n, 0.15f, new GoTweenConfig().colorProp("AdditiveTintColor", FUIPopup.HintTint).setIterations(6, GoLoopType.PingPong));
                Go.addTween(flashTween);
            }
        }

        // In PlaceItem, hints the world's forced selection item, found by its trigger name.
        if (TeachingWildcardState == FWildcardTeachingStates.WildcardPlaceItem && FApp.World != null && string.IsNullOrEmpty( FApp.World.ForcedSelectionItem) == false ) {
            FItem item = FApp.World.GetItemByTriggerName(FApp.World.ForcedSelectionItem);
            item.StartHint();
        }
    }



    /// <summary>	Clears the user selected team member. </summary>

    protected void ClearTeamMemberToTrain() {
        // Also clears the unit panel's selection when the panel is shown.
        TeamMemberToTrain = null;

        if (mUnitPanel.OnStage) {
            mUnitPanel.ClearSelection();
        }
    }



    /// <summary>	Called if we get a bad training location for the team member we are trying to train at this time. </summary>

    protected void TrainTeamMemberFailed() {
        FApp.SoundManager.PlaySoundSet("UIFail");

        // Looks up the panel icon before StopTrainCursor, which clears TeamMemberToTrain. The
        // cursor node is kept aside because StopTrainCursor(false) clears the field without
        // disposing the node.
        FNode node = mUnitPanel.GetVisualForItemType(TeamMemberToTrain);

        FNode visual = mTrainCursor;
        StopTrainCursor(false);

        FNodeAction action;
        // With an icon, the cursor flies back to it in 0.2 s at scale 1 and is removed; without
        // one, it shrinks and fades in 0.1 s.
        if (node != null) {
            action =
                new FNodeActionSequence(
                    new FNodeActionSpawn(
                        new FNodeActionTweenPropertyToVector2(0.2f, "Position", node.LocalToGlobal(Vector2.zero), GoEaseType.Linear),
                        new FNodeActionTweenPropertyToFloat(0.2f, "Scale", 1.0f, GoEaseType.Linear)),
                    new FNodeActionCallMethod(() => visual.RemoveFromContainer(), false));
        } else {
            action =
                new FNodeActionSequence(
                    new FNodeActionSpawn(
                        new FNodeActionTweenPropertyToFloat(0.1f, "Scale", 0.0f, GoEaseType.Linear),
                        new FNodeActionTweenPropertyToFloat(0.1f, "Alpha", 0.0f, GoEaseType.Linear)));
        }

        visual.AddAction(action);
    }



    /// <summary>	Trains the provided team member to the provided location on the current player board.
    /// Notifies user if a training location is bad, which technically should never happen.         </summary>

    public bool TrainTeamMember(FItemType it, FTouch touch) {
        if (it == null || FApp.World == null) return false;

        // Uses the tile under the touch. A miss or a failed train plays the failure animation and
        // returns false.
        FTile tile = FApp.World.GetTileFromTouch(touch.Position, 1.0f);
        if (tile == null) {
            TrainTeamMemberFailed();
            return false;
        }

        bool trained = FApp.World.TrainUnit(FApp.World.ControlPlayer, it, tile.Point, true);
        if (!trained) {
            TrainTeamMemberFailed();
        }

        return trained;
    }



    /// <summary>	Start a train cursor given an item type from the GUI. </summary>

    public void StartTrainCursor(FTouch touch, FItemType itemType) {
        if (itemType == null) return;

        // Replaces any existing cursor with a 96 by 96 visual of the item type at the touch point.
        if (mTrainCursor != null) {
            mTrainCursor.Dispose();
            mTrainCursor = null;
        }
        mTrainCursor = itemType.CreateVisual(null, new Vector2(96.0f, 96.0f));
        // If the item type gives no visual, nothing starts and TeamMemberToTrain is left
        // unchanged.
        if (mTrainCursor == null) return;

        mTrainCursor.AddSimpleConstraintX(
            96.0f, null,
            FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
        mTrainCursor.AddSimpleConstraintY(
            96.0f, null,
            FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);

        AddChild(mTrainCursor);

        mTrainCursor.HandleResize();
        mTrainCursor.Position = touch.Position;

        mTrainCursorActive = true;
        TeamMemberToTrain = itemType;
    }



    /// <summary>	Updates the train cursor position. </summary>

    public void UpdateTrainCursor(FTouch touch) {
        if (mTrainCursor == null || !mTrainCursor.OnStage || !mTrainCursorActive) return;
        if (FApp.World == null) return;

        mTrainCursor.Position = touch.Position;

        // reset power tiles
        if (mPowerTiles.Count > 0) {
            // Restores the previous preview: tiles in PotentialVillagerTiles get the valid
            // placement tint and the rest get the invalid colour.
            for (int i = 0; i < mPowerTiles.Count; ++i) {
                if (FApp.World.PotentialVillagerTiles.Contains(mPowerTiles[i])) {
                    mPowerTiles[i].SetAdditiveTint(FWorld.PlacementValidTint, false);
                    mPowerTiles[i].SetColor(Color.white, true);
                } else {
                    mPowerTiles[i].SetAdditiveTint(FUtil.TransparentBlack, false);
                    mPowerTiles[i].SetColor(FWorld.PlacementInvalidTint, true);
                }
            }
            mPowerTiles.Clear();
        }

        FTile root = FApp.World.GetTileFromTouch(touch.Position, 1.0f);
        if (root == null) return;

        // The preview uses the automatic power, or the manual one if there is none, and the tool
        // type's maximum range around the tile under the touch.
        FPowerEntry entry = TeamMemberToTrain.GetPower(FPowerEntry.Modes.Automatic);
        if (entry == null) {
            entry = TeamMemberToTrain.GetPower(FPowerEntry.Modes.Manual);
        }
        if (entry == null) return;

        FItemType it = entry.GetToolType();
        if (it == null) return;

        // new power tiles

        FApp.World.CalculatePowerTiles(entry.Target, mPowerTiles, root.Point, it.MaximumRange);
        FApp.World.TileMap.ColorTiles(mPowerTiles, Color.white);
        FApp.World.TileMap.AdditiveTintTiles(mPowerTiles, FWorld.RangeTint);
    }



    /// <summary>	Stops the train cursor and releases any intermediate resources used for training. </summary>

    public void StopTrainCursor(bool killVisual = true) {
        // With killVisual false, the cursor node stays alive for the caller to animate. The field
        // is cleared either way, and the selection and unit panel are reset.
        if (mTrainCursor != null && killVisual) {
            if (mTrainCursor.OnStage) {
                RemoveChild(mTrainCursor);
            }
            mTrainCursor.Dispose();
        }
        mTrainCursor = null;
        mTrainCursorActive = false;
        ClearTeamMemberToTrain();
        mUnitPanel.Refresh();
    }



    /// <summary>	Attempts to set the team member we are training for the current player. </summary>

    public void SetTeamMember(FAge age, FItemType it) {
        if (age == null || it == null) return;
        if (FApp.World == null) return;

        // Stores the choice on the player and mirrors it in the unit panel if the panel is shown.
        FApp.World.ControlPlayer.SetTeamMemberForAge(age, it);

        if (mUnitPanel.OnStage) mUnitPanel.SetItemType(age, it);
    }



    /// <summary>
    /// Remembers the choice so Layout honours it, and attaches or removes the panel now if it
    /// exists. The other Enable methods below work the same way.
    /// </summary>
    public void EnableTurnPanel(bool v) {
        mTurnPanelEnabled = v;
        if (mTurnPanel != null) {
            if (!mTurnPanelEnabled) {
                RemoveChild(mTurnPanel);
            } else {
                AddChild(mTurnPanel);
            }
        }
    }          



    public void EnableResourcePanel(bool v) {
        mResourcePanelEnabled = v;
        if (mResourcePanel != null) {
            if (!mResourcePanelEnabled) {
                RemoveChild(mResourcePanel);
            } else {
                AddChild(mResourcePanel);
            }
        }
    }



    public void EnablePowerPanel(bool v) {
        mPowerPanelEnabled = v;
        if (mPowerPanel != null) {
            if (!mPowerPanelEnabled) {
                RemoveChild(mPowerPanel);
            } else {
                AddChild(mPowerPanel);
            }
        }
    }



    public void EnableUnitPanel(bool v) {
        mUnitPanelEnabled = v;
        if (mUnitPanel != null) {
            if (!mUnitPanelEnabled) {
                RemoveChild(mUnitPanel);
            } else {
                AddChild(mUnitPanel);
            }
        }
    }



    /// <summary>
    /// Tints the page and the world's render stage over the same duration, killing earlier tweens
    /// on both first.
    /// </summary>
    public override void TweenColor(Color color, float duration) {
        Go.killAllAbstractTweensWithTarget(this);
        Go.to(this, duration, new GoTweenConfig().colorProp("Color", color));

        if (FApp.World != null) {
            Go.killAllAbstractTweensWithTarget(FApp.World.RenderStage);
            Go.to(FApp.World.RenderStage, duration, new GoTweenConfig().colorProp("Color", color));
        }
    }



    public void CelebratePower(int index) {
        // Runs only for an enabled panel and an index that exists, is on stage and is below
        // MaximumPower.
        if (!mPowerPanelEnabled) return;

        if (mPowerSpriteBackgrounds == null || mPowerSpriteBackgrounds.Count <= index) return;
        if (!mPowerSpriteBackgrounds[index].OnStage || index >= FApp.PlayerCiv.MaximumPower) return;

        FApp.HUD.CreateFirework(mPowerSpriteBackgrounds[index].LocalToStage(Position), "Prefabs/FX/FXPowerGain");
    }



    public void CelebrateConsumables() {
        // Needs an enabled unit panel whose consumable button is on stage; the firework is placed
        // at the button's position mapped from the unit panel into this page.
        if (!mUnitPanelEnabled || mUnitPanel == null || mUnitPanel.ConsumableButton == null) return;

        if (!mUnitPanel.ConsumableButton.OnStage) return;

        FApp.HUD.CreateFirework(LocalToLocal(mUnitPanel, mUnitPanel.ConsumableButton.Position));
    }



    /// <summary>	Shows a tap image to guide the player. </summary>

    public bool TeachTap(Vector2 point, bool fadeOut = true) {
        // Returns false while a tap is already showing. The sprites are created once and reused.
        if (mTeachingTap) return false;
        if (mTeachTap == null) mTeachTap = new FSprite("HandTap.png");
        if (mTeachHand == null) mTeachHand = new FSprite("Hand01.png");

        // times

        float alphaTime = 0.1f;
        float inTime = 0.25f;
        float tapTime = 0.1f;
        float scaleTime = 0.15f;
        float outTime = 0.2f;
        float endTime = 0.5f;

        // calculate positions

        Vector2 handHotspot = new Vector2(-40.0f, 20.0f);

        // The tap ring rests at the point plus (5, -8), at scale 1.2 and invisible until its
        // tween. The hand starts 40 right and 20 below its resting point and slides in.
        mTeachTap.Position = point - cTapHotspot;
        mTeachTap.Width = cTapSize.x;
        mTeachTap.Height = cTapSize.y;
        mTeachTap.Scale = 1.2f;
        mTeachTap.Alpha = 0.0f;
        AddChild(mTeachTap);

        mTeachHand.SetSprite("Hand01.png");
        mTeachHand.Scale = 1.0f;
        mTeachHand.Width = cHandSize.x;
        mTeachHand.Height = cHandSize.y;
        mTeachHand.Alpha = 0.0f;

        Vector2 handPoint = point;
        handPoint -= cHandHotspot;
        Vector2 handOffset = handPoint;
        handOffset -= handHotspot;

        mTeachHand.Position = handOffset;
        AddChild(mTeachHand);

        // tap tween

        GoTween handAppear = new GoTween(mTeachTap, tapTime, new GoTweenConfig().floatProp("Alpha", 1.0f));
        GoTween handShrink = new GoTween(mTeachTap, scaleTime,
            new GoTweenConfig().floatProp("Scale", 0.8f).onStart(SwitchHandSprite).onComplete(StartQueuedSwipe));
        GoTween handDisappear = new GoTween(mTeachTap, endTime,
            new GoTweenConfig().floatProp("Alpha", 0.0f).onComplete(TeachTapComplete));

        // hand tween

        GoTween handAlphaIn = new GoTween(mTeachHand, alphaTime, new GoTweenConfig().floatProp("Alpha", 1.0f));
        GoTween handToPoint = new GoTween(mTeachHand, inTime,
            new GoTweenConfig().vector2Prop("Position", handPoint).setEaseType(GoEaseType.QuadInOut));
        GoTween handAlphaOut = new GoTween(mTeachHand, endTime, new GoTweenConfig().floatProp("Alpha", 0.0f));

        // do the tween sequence

        GoTweenFlow flow = new GoTweenFlow();
        // Timeline: the hand fades in over 0 to 0.1 s and slides to the point over 0.1 to 0.35 s.
        // The ring appears over 0.25 to 0.35 s and shrinks to 0.8 over 0.35 to 0.5 s, switching
        // the hand sprite at its start and starting any queued swipe at its end. With fadeOut,
        // both fade from 0.55 s over 0.5 s, and the ring's fade ends in TeachTapComplete.
        flow.insert(0.0f, handAlphaIn);
        flow.insert(alphaTime, handToPoint);
        flow.insert(alphaTime + inTime - tapTime, handAppear);
        flow.insert(alphaTime + inTime, handShrink);
        // Without fadeOut, this tap never reaches TeachTapComplete; TeachTapAndSwipe relies on the
        // swipe to finish and clear the flags.
        if (fadeOut) {
            flow.insert(alphaTime + inTime + outTime, handDisappear);
            flow.insert(alphaTime + inTime + outTime, handAlphaOut);
        }
        flow.play();

        mTeachingTap = true;
        return true;
    }



    protected void TeachTapComplete(AbstractGoTween tween) {
        // Plays a queued second tap; otherwise it tells the controlling player that teaching has
        // stopped.
        if (mTeachTap != null) mTeachTap.RemoveFromContainer();
        if (mTeachHand != null) mTeachHand.RemoveFromContainer();
        mTeachingTap = false;
        if (mQueuedTeachTap) {
            TeachTap(mQueuedTeachTapPoint);
            mQueuedTeachTap = false;
        } else {
            if (FApp.World != null) FApp.World.ControlPlayer.StopTeaching();
        }
    }



    protected void SwitchHandSprite(AbstractGoTween tween) {
        if (mTeachHand != null) {
            mTeachHand.SetSprite("Hand02.png");
        }
    }



    protected void StartQueuedSwipe(AbstractGoTween tween) {
        if (mQueuedTeachSwipe) {
            TeachSwipe(mQueuedTeachSwipeStart, mQueuedTeachSwipeEnd, mQueuedTeachSwipeLength);
            mQueuedTeachSwipe = false;
        }
    }



    /// <summary>	Shows a swipe image to guide the player. </summary>

    public bool TeachSwipe(Vector2 start, Vector2 end, float swipeLength) {
        // Needs the sprites from an earlier TeachTap. Duration is the distance times swipeLength
        // per tile width: a swipeLength of 0.2 with 80-pixel tiles over 160 pixels gives 0.0025 *
        // 160 = 0.4 s.
        if (mTeachingSwipe || mTeachTap == null || mTeachHand == null) return false;
        if (FApp.World == null) return false;

        float distance = (end - start).magnitude;
        float timePerTile = swipeLength / FApp.World.TileSize.x;
        float windupTime = 0.25f;
        float durationTime = timePerTile * distance;
        float outTime = 0.25f;

        // tap tween

        Vector2 tapEnd = end;
        tapEnd -= cTapHotspot;
        GoTween handSlide = new GoTween(mTeachTap, durationTime, new GoTweenConfig().vector2Prop("Position", tapEnd).setEaseType(GoEaseType.QuadInOut));
        GoTween handDisappear = new GoTween(mTeachTap, outTime, new GoTweenConfig().floatProp("Alpha", 0.0f).onComplete(TeachSwipeComplete));

        // hand tween

        Vector2 handEnd = end;
        handEnd -= cHandHotspot;
        GoTween tapSlide = new GoTween(mTeachHand, durationTime, new GoTweenConfig().vector2Prop("Position", handEnd).setEaseType(GoEaseType.QuadInOut));
        GoTween tapDisappear = new GoTween(mTeachHand, outTime, new GoTweenConfig().floatProp("Alpha", 0.0f));

        // do the tween sequence

        GoTweenFlow flow = new GoTweenFlow();
        // Both sprites slide together. 0.25 s after arriving they fade over 0.25 s, and the ring's
        // fade calls TeachSwipeComplete.
        flow.insert(0.0f, tapSlide);
        flow.insert(0.0f, handSlide);
        flow.insert(durationTime + windupTime, handDisappear);
        flow.insert(durationTime + windupTime, tapDisappear);
        flow.play();

        mTeachingSwipe = true;
        return true;
    }



    public void TeachSwipeComplete(AbstractGoTween tween) {
        // Clears both the tap and swipe flags, since a swipe follows a tap that did not complete
        // on its own.
        if (mTeachHand != null) mTeachHand.RemoveFromContainer();
        mTeachingSwipe = false;
        mTeachingTap = false;
        if (FApp.World != null) FApp.World.ControlPlayer.StopTeaching();
    }



    /// <summary>	Shows a tap then swipe.    </summary>

    public void TeachTapAndSwipe(Vector2 tapPoint, Vector2 swipeStart, Vector2 swipeEnd, float swipeLength) {
        // Refuses while any aid is running or queued. The tap plays without fading, and the stored
        // swipe starts when the ring finishes shrinking.
        if (mTeachingTap || mTeachingSwipe || mQueuedTeachSwipe || mQueuedTeachTap) return;

        TeachTap(tapPoint, false);

        // also start the swipe teaching aid
        mQueuedTeachSwipe = true;
        mQueuedTeachSwipeStart = swipeStart;
        mQueuedTeachSwipeEnd = swipeEnd;
        mQueuedTeachSwipeLength = swipeLength;
    }



    /// <summary>	Shows a tap then another tap.    </summary>

    public void TeachTapTap(Vector2 tapPoint1, Vector2 tapPoint2) {
        if (mTeachingTap || mTeachingSwipe || mQueuedTeachSwipe || mQueuedTeachTap) return;

        // The first tap fades normally, and its completion starts the second.
        TeachTap(tapPoint1);

        // also start the second tap teaching aid
        mQueuedTeachTap = true;
        mQueuedTeachTapPoint = tapPoint2;
    }



    /// <summary>	Stop tap anda swipe teaching visuals. </summary>

    public void StopTapAndSwipeTeaching() {
        // Returns unless an aid is running or queued. Otherwise it kills the tweens, fades both
        // sprites in 0.01 s and removes them, clears every flag and calls the controlling player's
        // StopTeaching.
        if (!mTeachingTap &&
            !mTeachingSwipe &&
            !mQueuedTeachSwipe &&
            !mQueuedTeachTap) return;

        if (mTeachTap != null) {
            Go.killAllAbstractTweensWithTarget(mTeachTap);
            Go.to(mTeachTap, 0.01f,
                new GoTweenConfig().floatProp("Alpha", 0.0f).
                    onComplete(mTeachTap.RemoveFromContainer));
        }

        if (mTeachHand != null) {
            Go.killAllAbstractTweensWithTarget(mTeachHand);
            Go.to(mTeachHand, 0.01f, new GoTweenConfig().floatProp("Alpha", 0.0f).
                    onComplete(mTeachHand.RemoveFromContainer));
        }

        mTeachingTap = false;
        mTeachingSwipe = false;
        mQueuedTeachSwipe = false;
        mQueuedTeachTap = false;

        if (FApp.World != null) FApp.World.ControlPlayer.StopTeaching();
    }



    /// <summary>	Stop teaching. </summary>

    public void StopTeaching() {
        StopTapAndSwipeTeaching();
    }



    /// <summary>	Clear popups. </summary>

    public override int ClearPopups(FNode dismissingNode = null, bool force = false) {
        // After the base closes popups, an on-stage unit panel closes its consumable entries in
        // landscape or its consumable panel in portrait. The base count is returned unchanged.
        int closedCount = base.ClearPopups(dismissingNode, force);

        // close the consumable panel / icons if they are open
        if (mUnitPanel != null && mUnitPanel.OnStage) {
            if (LayoutStyle == FNode.LayoutStyles.Landscape) {
                mUnitPanel.CloseAllConsumableEntries(true, false);
            } else {
                mUnitPanel.CloseConsumables(false, true);
            }
        }

        return closedCount;
    }



    /// <summary>	Turn on the manual tips button, off if on is false. </summary>

    public void TurnOnHintButton(bool v) {
        if (mHintButton == null) return;

        // Makes no change when the button is already in the wanted state.
        if (mHintButton.OnStage == v) return;

        if (v) AddChild(mHintButton);
        else RemoveChild(mHintButton);
    }



    /// <summary>	Triggers a power flyoff towards the next power icon. </summary>

    public void PowerFlyoff(Vector2 startPoint) {
        // Targets the HUD node named for the current power count. If that node is missing or off
        // stage, the effect flies to (1024, 1024). Travel takes 0.001 s per pixel, and power sync
        // is blocked until arrival.
        int power = FApp.World.ControlPlayer.GetResourceAmount("Power");
        Vector2 endPoint = new Vector2(1024, 1024);
        FNode nendPower = FApp.HUD.GetNodeByName("PowerIcon" + power.ToString());
        if (nendPower != null && nendPower.OnStage) endPoint = nendPower.LocalToGlobal(Vector2.zero);

        FApp.HUD.PageGame.FlyoffFX("PowerCollect", startPoint, endPoint, "PowerCollectEnd", 0.001f, true);
    }



    /// <summary>	Sets the teaching panel text.  </summary>

    public void SetTeachPanelText(string text) {
        // Ignored when the panel is disabled or two texts are already queued.
        if (mTeachPanelText == null || !mTeachPanelEnabled) return;

        if (mTeachPanelStrings.Count >= 2) {
            return;
        }

        // With nothing showing, the text slides in from the right edge to the centre in 0.4 s.
        // With text showing, the new text is queued and the current one slides out to the left in
        // 0.2 s; 0.15 s later TeachPanelTextTransitionOutComplete slides the queued text in.
        bool doOut = false;
        if (mTeachPanelStrings.Count > 0) {
            doOut = true;
        }
        mTeachPanelStrings.Add(text);

        if (doOut) {
            Vector2 endLocation = new Vector2(-mTeachPanelSize.x, 0.0f);
            FNodeActionSequence seq = new FNodeActionSequence(
                new FNodeActionTweenPropertyToVector2(0.20f, "Position", endLocation, GoEaseType.QuadInOut),
                new FNodeActionDelay(0.15f),
                new FNodeActionCallMethod(() => TeachPanelTextTransitionOutComplete()));
            mTeachPanelText.AddAction(seq);
            FApp.SoundManager.PlaySoundSet("UITeachPanelOut");
        } else {
            mTeachPanelText.Text = text;
            mTeachPanelText.Position = new Vector2(mTeachPanelSize.x, 0.0f);
            FNodeActionSequence seq = new FNodeActionSequence(
                new FNodeActionTweenPropertyToVector2(0.40f, "Position", Vector2.zero, GoEaseType.QuadInOut));
            mTeachPanelText.AddAction(seq);
            FApp.SoundManager.PlaySoundSet("UITeachPanelIn");
        }
    }



    /// <summary>	When the teaching panel has slid off screen, bring it back on. </summary>

    public void TeachPanelTextTransitionOutComplete() {
        if (mTeachPanelText == null || !mTeachPanelEnabled) return;
        if (mTeachPanelStrings.Count <= 0) return;

        // Drops the text that just left. If another is queued, it becomes index 0 and slides in
        // from the right.
        mTeachPanelStrings.RemoveAt(0);
        if (mTeachPanelStrings.Count <= 0) return;

        mTeachPanelText.Text = mTeachPanelStrings[0];
        mTeachPanelText.Position = new Vector2(mTeachPanelSize.x, 0.0f);
        FNodeActionSequence seq = new FNodeActionSequence(
            new FNodeActionTweenPropertyToVector2(0.40f, "Position", Vector2.zero, GoEaseType.QuadInOut));
        mTeachPanelText.AddAction(seq);
        FApp.SoundManager.PlaySoundSet("UITeachPanelIn");
    }



    public void EnableTeachPanel(bool v) {
        // While disabled, SetTeachPanelText ignores new text.
        mTeachPanelEnabled = v;
        if (mTeachPanel != null) {
            if (!mTeachPanelEnabled) {
                RemoveChild(mTeachPanel);
            } else {
                AddChild(mTeachPanel);
            }
        }
    }



    /// <summary>	Calculate a point size such that the teach label stretches
    /// out over a specified section of the world horizontally.    </summary>

    protected void CalculateTeachPanelSize() {
        if (FApp.World == null) return;

        Vector2 tileSize = FApp.World.TileSize;
        // The size covers the inclusive tile range from TeachPanelStart to TeachPanelEnd: start
        // (1, 0) to end (7, 1) with 80-pixel tiles gives 7*80 by 2*80 = 560 by 160.
        mTeachPanelSize = new Vector2(Mathf.FloorToInt((FApp.World.TeachPanelEnd.x - FApp.World.TeachPanelStart.x + 1) * tileSize.x),
            Mathf.FloorToInt((FApp.World.TeachPanelEnd.y - FApp.World.TeachPanelStart.y + 1) * tileSize.y));
        // Offsets are measured from the world's left and bottom edges by the start tile, and the
        // panel centre is tied to the frame's left and bottom sides.
        int offsetX = Mathf.FloorToInt(-mWorldLayoutSize.x / 2 + FApp.World.TeachPanelStart.x * tileSize.x);
        int offsetY = Mathf.FloorToInt(-mWorldLayoutSize.y / 2 + FApp.World.TeachPanelStart.y * tileSize.y);
        mTeachPanel.AddSimpleConstraintX(
            mTeachPanelSize.x, mBorder,
            FNode.Sides.CenterX, FNode.Sides.Left, offsetX);
        mTeachPanel.AddSimpleConstraintY(
            mTeachPanelSize.y, mBorder,
            FNode.Sides.CenterY, FNode.Sides.Bottom, offsetY);
    }



    /// <summary>	Shows the context hint.    </summary>

    public void ShowContextHint(string text, Color color) {
    }



    /// <summary>	Hides the context hint.    </summary>

    public void HideContextHint() {
    }



    /// <summary>	Show that the player is in wait state. </summary>

    public void ShowWait(Vector2 point) {
        // FullScreen flashes the world grey and pulses a large wait sprite at the render stage
        // centre. AtTap grows and spins a wait sprite at the point. Any other setting shows
        // nothing, and each sprite removes itself at the end.
        if (FConfig.WaitTimer == "FullScreen") {
            FApp.World.RenderStage.AddAction(new FNodeActionSequence(
                new FNodeActionTweenPropertyToColor(0.1f, "AdditiveTintColor", new Color(0.3f, 0.3f, 0.3f, 0.0f)),
                new FNodeActionTweenPropertyToColor(0.2f, "AdditiveTintColor", new Color(0.1f, 0.1f, 0.1f, 0.0f)),
                new FNodeActionTweenPropertyToColor(0.1f, "AdditiveTintColor", new Color(0.0f, 0.0f, 0.0f, 0.0f))));
            FSprite waitSprite = new FSprite("Wait.png");
            waitSprite.Position = FApp.World.RenderStageCenter;
            waitSprite.Scale = 2.5f;
            waitSprite.Alpha = 0.0f;
            AddChild(waitSprite);
            FNodeActionSequence seq = new FNodeActionSequence(
                new FNodeActionSpawn(
                    new FNodeActionTweenPropertyToFloat(0.1f, "Alpha", 1.0f),
                    new FNodeActionTweenPropertyToFloat(0.1f, "Scale", 2.8f)),
                new FNodeActionSpawn(
                    new FNodeActionTweenPropertyToFloat(0.1f, "Alpha", 0.5f),
                    new FNodeActionTweenPropertyToFloat(0.1f, "Scale", 3.0f)),
                new FNodeActionSpawn(
                    new FNodeActionTweenPropertyToFloat(0.2f, "Alpha", 0.0f),
                    new FNodeActionTweenPropertyToFloat(0.2f, "Scale", 3.1f)),
                new FNodeActionCallMethod(() => waitSprite.RemoveFromContainer()));
            waitSprite.AddAction(seq);
        } else if (FConfig.WaitTimer == "AtTap") {
            FSprite waitSprite = new FSprite("Wait.png");
            waitSprite.Position = point;
            AddChild(waitSprite);
            FNodeActionSequence seq = new FNodeActionSequence(
                new FNodeActionSpawn(
                    new FNodeActionTweenPropertyToFloat(0.3f, "Alpha", 0.5f, GoEaseType.QuadIn),
                    new FNodeActionTweenPropertyToFloat(0.3f, "Scale", 2.5f, GoEaseType.QuadOut)),
                new FNodeActionSpawn(
                    new FNodeActionTweenPropertyToFloat(0.3f, "Alpha", 0.0f, GoEaseType.QuadIn),
                    new FNodeActionTweenPropertyToFloat(0.3f, "Rotation", 180.0f, GoEaseType.Linear)),
                new FNodeActionCallMethod(() => waitSprite.RemoveFromContainer()));
            waitSprite.AddAction(seq);
        }
    }



    /// <summary>	Returns whether the given resource ID will have its visuals updated during this frame. </summary>

    public bool IsBlockingResourceSync(int resourceID) {
        return FUtil.Get(mBlockingResourceSyncByID, resourceID);
    }



    /// <summary>	Finds the FResourceDisplayNode associated with the provided resource ID and makes it
    /// bounce by calling its BounceIcon function. </summary>

    public void BounceResourceIcon(int resourceID) {
        // Only gold, food, wood and stone are registered, so other resources such as power or
        // turns are ignored.
        FResourceDisplayNode display = FUtil.Get(mResourceDisplayNodesByID, resourceID);
        if (display != null) {
            display.BounceIcon();
        }
    }



    /// <summary>	Starts the visual sequence to trigger collecting cash or tokens of cash. </summary>

    public void StartCollectAll() {
        // The wildcard pulse starts even when the instruction text is empty. Only with text is the
        // holder attached and the panel slid from -105 up to 0 in 0.3 s.
        TurnOnWildcardFX();

        string additionalInfoDialog = FLoc.GetString("Consumable.CollectAll.Instructions");
        if (string.IsNullOrEmpty(additionalInfoDialog)) return;

        AddChild(mConsumableInstructionHolder);
        mConsumableInstructionHolder.HandleResize();

        mConsumableInstructionText.Text = additionalInfoDialog;

        mConsumableInstructionPanel.StopAllActions();
        mConsumableInstructionPanel.AddAction(new FNodeActionTweenPropertyToFloat(0.30f, "y", 0.0f, GoEaseType.BackIn));
    }



    /// <summary>	Stops the visual sequence to hide cash or tokens of cash. </summary>

    public void StopCollectAll() {
        TurnOffWildcardFX();

        // Stops any slide in progress, slides the panel back down to -105 in 0.3 s, then removes
        // the holder.
        mConsumableInstructionPanel.StopAllActions();
        mConsumableInstructionPanel.AddAction(
            new FNodeActionSequence(
                new FNodeActionTweenPropertyToFloat(0.30f, "y", -105.0f, GoEaseType.QuadIn), 
                new FNodeActionCallMethod( () => RemoveChild(mConsumableInstructionHolder), false) ));
    }
}
