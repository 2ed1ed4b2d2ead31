/*
 * Holds a match-board level's tuning values and live game state as a Unity component. Awake
 * registers the instance as FApp.World and resets every counter, list and tuning property to a
 * default. Initialize then loads a level XML from the Maps folder and hands it to InitializeXml,
 * so level data can override those defaults only when Initialize runs after Awake. The properties
 * mostly expose fields read-only or as settable tuning values. The state flags are derived from
 * mState and from the separate over, queued-finish and game-finish state fields.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

public partial class FWorld : MonoBehaviour
{
	public const int cMaxTiles = 9;
	/// <summary>
	/// Swap animation tuning: the skew amount and scale factor, with the GoEaseType easing curves
	/// applied to the skew and scale tweens.
	/// </summary>
	public const float cSwapSkew = 20f;
	public const float cSwapScale = 1.8f;
	public const GoEaseType cSkewEase = GoEaseType.QuintInOut;
	public const GoEaseType cScaleEase = GoEaseType.Linear;
	/// <summary>
	/// Reference tile size that TileScaleFactor divides by. The other sizes are per-layout
	/// alternatives; these are static but not readonly, so they can be reassigned at runtime.
	/// </summary>
	public static Vector2 cDefaultTileSize = new Vector2(80, 80);
	public static Vector2 cPortaitTileSize = new Vector2(80, 80);
	public static Vector2 cTallPortaitTileSize = new Vector2(84, 84);
	public static Vector2 cLandscapeTileSize = new Vector2(74, 74);
	/// <summary>
	/// Render stage centers for portrait and landscape layouts, in the same units as the tile
	/// sizes.
	/// </summary>
	public static Vector2 cPortraitStageCenter = new Vector2(0, -24);
	public static Vector2 cLandscapeStageCenter = new Vector2(24, 46);
	/// <summary>
	/// Auto-tip pacing thresholds. Awake seeds mNextTipRound from cMinTurnsBeforeFirstAutoTip, so
	/// with the default of 3 the earliest auto tip is round 3.
	/// </summary>
	public static int cMinAttemptsBeforeAutoTip = 3;
	public static int cMinTurnsBeforeFirstAutoTip = 3;
	public static int cMinTurnsBetweenAutoTip = 3;

	/// <summary>
	/// Static seeds start at -1 and are shared by every FWorld instance. BaseRandomSeed and
	/// FillRandomSeed read them back.
	/// </summary>
	protected static int sBaseRandomSeed = -1;
	protected static int sLevelRandomSeed = -1;

	/// <summary>
	/// Static generator shared across worlds. Unlike mRandom, Awake does not recreate it.
	/// </summary>
	protected static FRandom sFillRandom = new FRandom();
	protected static int LargePrizeboxRounds = 20;
	protected static int MediumPrizeboxRounds = 8;

	/// <summary>
	/// Cached type ID of the default "Hut" item type. It stays -1 until Initialize succeeds at
	/// least once.
	/// </summary>
	protected static int sHutID = -1;

	/// <summary>
	/// Highlight tints. All but PlacementInvalidTint have zero alpha.
	/// </summary>
	public static Color PlacementValidTint = new Color(0.0f, 0.0f, 0.0f, 0.0f);
	public static Color PlacementInvalidTint = new Color(0.5f, 0.5f, 0.5f, 1.0f);
	public static Color RangeTint = new Color(0.05f, 0.05f, 0.40f, 0.0f);
	public static Color EnemyRangeTint = new Color(0.40f, 0.05f, 0.05f, 0.0f);
	public static Color HintTint = new Color(0.2f, 0.3f, 0.2f, 0.0f);
	public static Color SelectionTint = new Color(0.3f, 0.3f, 0.0f, 0.0f);

	/// <summary>
	/// Public fields on a MonoBehaviour are serialized by Unity, so these come from the inspector
	/// rather than from Awake.
	/// </summary>
	public Vector3 DefaultWorldSize;
	public string DefaultTerrainType;

	/// <summary>
	/// mState drives the Pregame, Active, Paused and GameOver flags. mOverState records how the
	/// game ended and feeds Won and Loss.
	/// </summary>
	protected States mState;
	protected OverStates mOverState;
	protected List<FPlayer> mPlayers;
	protected int mNextItemID;
	protected int mUpdateNumber;
	protected FPather mPather;
	protected FTileMap mTileMap;
	protected List<FItem> mItems;
	protected List<FUnit> mUnits;
	/// <summary>
	/// Index into mPlayers, -1 (no turn player) until play starts. TurnPlayer bounds-checks it.
	/// </summary>
	protected int mTurnPlayerID;
	protected string mName;
	protected FUnit mSelectedUnit;
	protected FUnit.FPowerResults mSelectedUnitPowerResult;
	protected FItem mSelectedItem;
	protected FItem mTargetItem;
	protected FTile mLastTappedTile;
	protected FTile mInitialTappedTile;
	protected bool mIgnoreTapEnd;
	protected Vector2 mInitialTapPoint;
	protected Vector2 mLastTapPoint;
	protected FStage mRenderStage;
	protected Vector2 mRenderStageCenter;
	/// <summary>
	/// Scratch target and tile lists, each allocated once in Awake.
	/// </summary>
	protected List<FItem> mTempTargets;
	protected List<FItem> mTempTargets2;
	protected List<FItem> mCollectTileTargets;
	protected List<FItem> mUnlockNearbyTempTargets;
	protected List<FItem> mDMCTempTargets;
	protected List<FItem> mTrainTempTargets;
	protected List<FTile> mTempTiles;
	protected List<FTile> mTempHighlightRangeTiles;
	protected List<FObjective> mObjectives;
	protected List<FTip> mTips;
	protected List<FTip> mFailTips;
	protected List<string> mFailObjectiveTips;
	protected List<string> mFailedObjectives;
	protected FTip mFailedObjectiveTip;
	protected string mFailedObjectiveText;
	protected List<FItem> mGetDirectionTempTargets;
	protected FResourceCollector mCollectedResources;
	protected List<string> mTempStrings;
	/// <summary>
	/// Per-abstract-item-type tallies, all sized to FApp.ItemTypeManager.NumberAbstractTypes in
	/// Awake and indexed by the same abstract type index.
	/// </summary>
	protected int[] mAbstractItemCounts;
	protected int[] mAbstractItemTrainCounts;
	protected int[] mAbstractItemPowerCounts;
	protected int[] mAbstractItemSpawnCounts;
	protected int[] mAbstractItemKillCounts;
	protected int[] mAbstractItemActiveCounts;
	/// <summary>
	/// One item list per abstract type, in the same index order as the count arrays above.
	/// </summary>
	protected List<List<FItem>> mAbstractItemLists;
	protected FMatchManager mMatchManager;
	protected List<FTile> mPotentialVillagerTiles;
	/// <summary>
	/// Non-zero while items are pending. WaitingOnItems reports this as a bool.
	/// </summary>
	protected int mWaitingOnItemCount;
	protected List<FItem> mDestroyQueue;
	protected FRandom mRandom;
	/// <summary>
	/// Undo snapshot layers. UndoLimit defaults to 3.
	/// </summary>
	protected List<FStateLayer> mUndoStates;
	protected OverStates mQueueFinishState;
	/// <summary>
	/// mGameFinishState is set ahead of mOverState. GameMaybeOver reports it while mState may still
	/// be Active.
	/// </summary>
	protected float mGameFinishTimer;
	protected OverStates mGameFinishState;
	protected float mFireworkTimer;
	protected float mCheerTimer;
	protected FTriggerManager mTriggers;
	protected List<FItem> mShuffleItems;
	protected List<FItemType> mQueuedSpawns;
	protected List<List<FItemType>> mQueuedColumnSpawns;
	protected List<Vector2> mEmptyTilesForShuffle;
	protected List<string> mForbiddenItems;
	protected int mBonusGold;
	protected string mBackground;
	protected List<FPrizeBox> mPrizeBoxes;
	protected List<FConsumable> mConsumables;
	protected int mNextTipRound;
	protected List<FItem> mItemsSwapping;
	protected bool mAlreadyShuffling;
	protected Action<bool> mPostShuffleAction;
	protected bool mItemDesyncDetected;

	public float BonusResourcesPercentChanceToSpawnAtStart;
	public float BonusResourcesPercentChanceToSpawn;
	protected string mBonusGoldReason = string.Empty;
	/// <summary>
	/// The initializer and Awake both set 2, so the value holds even if Awake returns early.
	/// </summary>
	public int BonusResourcesExtraAmount = 2;

	//
	// Perk overrides
	//
	protected Dictionary<string, bool> mPerkOverrides = new Dictionary<string, bool>();
	public List<FPerkForceEntry> mPerksForced = new List<FPerkForceEntry>();

	//
	// # Properties
	//
	public States State
	{
		get { return mState; }
	}

	public bool Pregame
	{
		get { return mState == States.Pregame; }
	}

	public bool Active
	{
		get { return mState == States.Active; }
	}

	public bool Paused
	{
		get { return mState == States.Paused; }
	}

	public bool GameOver
	{
		get { return mState == States.Over; }
	}

	public bool GameMaybeOver
	{
		// True as soon as a finish state is pending, which can be before mState becomes Over.
		get { return mGameFinishState != OverStates.None; }
	}

	public OverStates GameFinishState
	{
		get { return mGameFinishState; }
	}

	public OverStates OverState
	{
		get { return mOverState; }
	}

	public OverStates QueueFinishState
	{
		get { return mQueueFinishState; }
	}

	public bool QueuedOver
	{
		// True whenever a finish state has been queued, independent of mState.
		get { return mQueueFinishState != OverStates.None; }
	}

	public bool Won
	{
		get { return mOverState == OverStates.Win; }
	}

	public bool Loss
	{
		get
		{
			// Only the three lose variants count as a loss. With mOverState at None, both Won and
			// Loss are false.
			return mOverState == OverStates.LoseTurns || mOverState == OverStates.LoseBoardLock || mOverState == OverStates.LoseObjective;
		}
	}

	public int UpdateNumber
	{
		get { return mUpdateNumber; }
	}

	public string Name
	{
		get { return mName; }
	}

	public string VisibleName
	{
		// Looks up the localization key "Map.<mName>.VisibleName". Before a level name is set,
		// mName is "World" from Awake.
		get { return FLoc.GetString("Map." + mName + ".VisibleName", false); }
	}

	public string Intro
	{
		get { return FLoc.GetString("Map." + mName + ".Intro", false); }
	}

	public FPather Pather
	{
		get { return mPather; }
	}

	public FTileMap TileMap
	{
		get { return mTileMap; }
	}

	public Vector3 CenterOfWorld { get; set; }

	public List<FItem> Items
	{
		get { return mItems; }
	}

	public List<FUnit> Units
	{
		get { return mUnits; }
	}

	public FPlayer TurnPlayer
	{
		get
		{
			// Returns null while mTurnPlayerID is the -1 default, or if it ever points past the
			// player list.
			if (mTurnPlayerID >= 0 && mTurnPlayerID < mPlayers.Count)
			{
				return mPlayers[mTurnPlayerID];
			}
			return null;
		}
	}

	public int TurnPlayerID
	{
		get { return mTurnPlayerID; }
	}

	public bool IncrementTurnPlayer { get; set; }
	public int NumberRounds { get; set; }
	public int LastMobSpawnRound { get; set; }

	public int MobSpawnInterval
	{
		// Rounds since the last mob spawn. Both values start at 1, so this begins at 0; with
		// NumberRounds 7 and LastMobSpawnRound 4 it is 3.
		get { return NumberRounds - LastMobSpawnRound; }
	}

	public bool OnFirstRound
	{
		// Awake starts NumberRounds at 1, so this is true until the round counter advances past 1.
		get { return NumberRounds <= 1; }
	}

	public FUnit SelectedUnit
	{
		get { return mSelectedUnit; }
	}

	public FItem SelectedItem
	{
		get { return mSelectedItem; }
	}

	public int ControlPlayerID { get; set; }

	public FPlayer ControlPlayer
	{
		// Resolves the player by ControlPlayerID, which Awake leaves at -1.
		get { return GetPlayer(ControlPlayerID); }
	}

	public FPlayer AIPlayer
	{
		// Finds the player by type rather than by ID.
		get { return GetPlayer(FPlayer.Types.AI); }
	}

	public FStage RenderStage
	{
		get { return mRenderStage; }
	}

	public Vector2 RenderStageCenter
	{
		get { return mRenderStageCenter; }
	}

	public Vector2 TileSize { get; set; }

	public float TileScaleFactor
	{
		// Scale relative to the 80-pixel default width. A landscape tile of 74 gives 0.925, and a
		// tall portrait tile of 84 gives 1.05.
		get { return TileSize.x / cDefaultTileSize.x; }
	}

	public int NumberTrains { get; set; }

	public FMatchManager MatchManager
	{
		get { return mMatchManager; }
	}

	public int NumberItemsUnlocked { get; set; }
	public int NumberTootsEat { get; set; }

	public List<FTile> PotentialVillagerTiles
	{
		get { return mPotentialVillagerTiles; }
	}

	public FRandom Random
	{
		get { return mRandom; }
	}

	public List<FStateLayer> UndoStates
	{
		get { return mUndoStates; }
	}

	public int NumberPlayers
	{
		get { return mPlayers.Count; }
	}

	public int NumberItemsMatched { get; set; }
	public int NumberMatches { get; set; }
	public int NumberManualPowers { get; set; }

	public List<FObjective> Objectives
	{
		get { return mObjectives; }
	}

	public List<FTip> Tips
	{
		get { return mTips; }
	}

	public FTriggerManager Triggers
	{
		get { return mTriggers; }
	}

	public string ForcedSelectionItem { get; set; }
	public string DesiredHintKey { get; set; }
	public string RequiredMatchKey { get; set; }

	public int BonusGold
	{
		get { return mBonusGold; }
	}

	public string BonusGoldReason
	{
		get { return mBonusGoldReason; }
	}

	public string Background
	{
		get { return mBackground; }
	}

	public bool WildcardActive { get; set; }
	public bool WildcardTriggered { get; set; }
	public bool CollectAllActive { get; set; }
	public bool CollectAllTriggered { get; set; }
	public string StartLootTable { get; set; }
	public string LootTable { get; set; }
	public string PrizeBoxLootTable { get; set; }
	public bool RequireMatches { get; set; }
	public bool AllowDiagonals { get; set; }
	public int MinimumMatchCount { get; set; }
	public bool AllowMultipleMatchTypes { get; set; }
	public bool MatchContiguous { get; set; }
	public int MinimumInitialSlideDistanceInPixels { get; set; }
	public float SwapTime { get; set; }
	public float FauxSwapTime { get; set; }
	public float MatchTimeBuffer { get; set; }
	public int LockHitpoints { get; set; }
	public int TurnWarnThreshold { get; set; }
	public float FallSpeed { get; set; }
	public int CascadeLimit { get; set; }
	public float MinimumBounceHeight { get; set; }
	public float MaximumBounceHeight { get; set; }
	public float MinimumBounceTime { get; set; }
	public float MaximumBounceTime { get; set; }
	public float SlideDelay { get; set; }
	public float MatchDelayAfterPlayerTurn { get; set; }
	public float SwipeDuration { get; set; }
	public float ResourceFlyoffMoveDuration { get; set; }
	public float ResourceFlyoffHoldDuration { get; set; }
	public int UndoLimit { get; set; }
	public float StunDamageMultiplier { get; set; }
	public bool AllowShuffles { get; set; }
	public bool TurnsOn { get; set; }
	public bool ResourcePanelOn { get; set; }
	public bool PowerPanelOn { get; set; }
	public bool TeachPanelOn { get; set; }
	public Vector2 TeachPanelStart { get; set; }
	public Vector2 TeachPanelEnd { get; set; }
	public bool UnitPanelOn { get; set; }
	public bool IntroPopupOn { get; set; }
	public string TootsEatType { get; set; }
	public string MobBaseName { get; set; }
	public int MobIncrement { get; set; }
	public bool ForceAutomaticHints { get; set; }
	public int HintDelay { get; set; }
	public bool HintMatching { get; set; }
	public int TeachingDelay { get; set; }
	public bool TeachMovement { get; set; }
	public string TeachMovementTarget1 { get; set; }
	public string TeachMovementTarget2 { get; set; }
	public bool TeachMatching { get; set; }
	public bool TeachAgeUp { get; set; }
	public bool TeachTrain { get; set; }
	public int TeachTrainIndex { get; set; }
	public bool TeachTrainFindMob { get; set; }
	public bool TeachTapTap { get; set; }
	public string TeachTapTapTarget1 { get; set; }
	public string TeachTapTapTarget2 { get; set; }
	public bool TeachPower { get; set; }
	public string TeachPowerTarget1 { get; set; }
	public string TeachPowerTarget2 { get; set; }
	public bool ManualUnitPowersEnabled { get; set; }
	public int AgeLimit { get; set; }
	public string Music { get; set; }
	public string FacebookLevelObjectID { get; set; }
	public bool AllowAutoPopTips { get; set; }

	public string ObjectiveFailedText
	{
		get { return mFailedObjectiveText; }
	}

	public int BonusGoldChieftain { get; set; }
	public int BonusScorePerTurn { get; set; }

	public int WaitingOnItemCount
	{
		get { return mWaitingOnItemCount; }
	}

	public bool WaitingOnItems
	{
		get { return WaitingOnItemCount > 0; }
	}

	public bool DestroyQueueHasItems
	{
		// Guards against a null queue as well as an empty one.
		get { return mDestroyQueue != null && mDestroyQueue.Count > 0; }
	}

	public List<FConsumable> Consumables
	{
		get { return mConsumables; }
	}

	public bool GameRegistered { get; set; }
	public int TipsShown { get; set; }
	public int TipsTapped { get; set; }
	public bool CheatedCompletion { get; set; }

	public bool ItemDesyncDetected
	{
		get { return mItemDesyncDetected; }
	}

	public int BaseRandomSeed
	{
		// Reads the static seed, so every instance reports the same value.
		get { return sBaseRandomSeed; }
	}

	public int FillRandomSeed
	{
		// Returns sLevelRandomSeed.
		get { return sLevelRandomSeed; }
	}

	public string PerkIntroString { get; set; }

	public List<FPerkForceEntry> PerksForced
	{
		get { return mPerksForced; }
	}

	//
	// # Constructor/"destructor"
	//
	void Awake()
	{
		// If there's no game, then abort our quest!
		if (FApp.Instance == null)
		{
			return;
		}
		
		// Publishes this component as the global world and renames its GameObject so it can be
		// found as "World".
		FApp.World = this;
		name = "World";

		// Don't forget to unregister this!
		FLog.AddUpdateLogHandler(UpdateLogMessage, true);

		mState = States.Pregame;
		mOverState = OverStates.None;
		mQueueFinishState = OverStates.None;

		// Player and item ID counters restart at 0 for each new world.
		mNextPlayerID = 0;
		mPlayers = new List<FPlayer>();
		mNextItemID = 0;
		mUpdateNumber = 0;
		CenterOfWorld = Vector3.zero;
		
		mItems = new List<FItem>();
		mUnits = new List<FUnit>();
		
		mTurnPlayerID = -1;
		
		mName = "World";

		IncrementTurnPlayer = false;
		NumberRounds = 1;
		LastMobSpawnRound = 1;

		ControlPlayerID = -1;
		mLastTappedTile = null;
		mInitialTappedTile = null;
		mInitialTapPoint = new Vector2(-1, -1);
		mIgnoreTapEnd = false;
		mLastTapPoint = new Vector2(-1, -1);

		// Fetches the Futile stage named "World" that this world renders into. The center starts
		// at the origin.
		mRenderStage = Futile.GetStage("World");
		mRenderStageCenter = Vector2.zero;
		
		NumberTrains = 0;
		NumberItemsMatched = 0;
		NumberMatches = 0;
		NumberManualPowers = 0;

		mMatchManager = new FMatchManager();
		mPotentialVillagerTiles = new List<FTile>();
		NumberItemsUnlocked = 0;
		NumberTootsEat = 0;

		mDestroyQueue = new List<FItem>();

		mRandom = new FRandom();
		mUndoStates = new List<FStateLayer>();

		mGameFinishTimer = 0.0f;
		mGameFinishState = OverStates.None;

		mBonusGold = 0;
		mBackground = "BackgroundSummer";

		mPrizeBoxes = new List<FPrizeBox>();

		WildcardActive = false;
		WildcardTriggered = false;

		CollectAllActive = false;
		CollectAllTriggered = false;

		// All six arrays and the list-of-lists share one length, so an abstract type index is
		// valid in every one. The zeroing loop repeats the C# array default; its real work is
		// adding one empty list per type.
		mAbstractItemCounts = new int[FApp.ItemTypeManager.NumberAbstractTypes];
		mAbstractItemTrainCounts = new int[FApp.ItemTypeManager.NumberAbstractTypes];
		mAbstractItemPowerCounts = new int[FApp.ItemTypeManager.NumberAbstractTypes];
		mAbstractItemSpawnCounts = new int[FApp.ItemTypeManager.NumberAbstractTypes];
		mAbstractItemKillCounts = new int[FApp.ItemTypeManager.NumberAbstractTypes];
		mAbstractItemActiveCounts = new int[FApp.ItemTypeManager.NumberAbstractTypes];
		mAbstractItemLists = new List<List<FItem>>();
		for (int i = 0; i < FApp.ItemTypeManager.NumberAbstractTypes; i++)
		{
			mAbstractItemCounts[i] = 0;
			mAbstractItemTrainCounts[i] = 0;
			mAbstractItemPowerCounts[i] = 0;
			mAbstractItemSpawnCounts[i] = 0;
			mAbstractItemKillCounts[i] = 0;
			mAbstractItemActiveCounts[i] = 0;
			List<FItem> abstractList = new List<FItem>();
			mAbstractItemLists.Add(abstractList);
		}
		// Starts at the 80x80 default, so TileScaleFactor is 1 until a layout changes it.
		TileSize = cDefaultTileSize;

		mSelectedUnit = null;
		mTempTargets = new List<FItem>();
		mTempTargets2 = new List<FItem>();
		mCollectTileTargets = new List<FItem>();
		
		mGetDirectionTempTargets = new List<FItem>();

		mUnlockNearbyTempTargets = new List<FItem>();

		mDMCTempTargets = new List<FItem>();

		mTrainTempTargets = new List<FItem>();

		mTempTiles = new List<FTile>();
		mTempHighlightRangeTiles = new List<FTile>();

		mCollectedResources = new FResourceCollector();

		mTempStrings = new List<string>();
		mObjectives = new List<FObjective>();

		mTips = new List<FTip>();
		mFailTips = new List<FTip>();
		mFailObjectiveTips = new List<string>();

		mFailedObjectives = new List<string>();
		mFailedObjectiveTip = null;
		mFailedObjectiveText = string.Empty;

		mTriggers = null;

		ForcedSelectionItem = string.Empty;

		DesiredHintKey = string.Empty;

		mShuffleItems = new List<FItem>();
		mQueuedSpawns = new List<FItemType>();
		mEmptyTilesForShuffle = new List<Vector2>();

		mForbiddenItems = new List<string>();

		LootTable = string.Empty;
		StartLootTable = string.Empty;
		PrizeBoxLootTable = string.Empty;

		// Default match rules: at least three orthogonal matches of a single type, with no
		// contiguity requirement.
		RequireMatches = true;
		AllowDiagonals = false;
		MinimumMatchCount = 3;
		AllowMultipleMatchTypes = false;
		MatchContiguous = false;
		MinimumInitialSlideDistanceInPixels = 10;
		SwapTime = 0.2f;
		FauxSwapTime = 0.2f;
		MatchTimeBuffer = 0.2f;
		LockHitpoints = 3;
		TurnWarnThreshold = 5;
		FallSpeed = 1000.0f;
		// Timing and physics defaults in seconds, except FallSpeed and the slide distance, which
		// are in pixel-based units.
		CascadeLimit = 2;
		MinimumBounceHeight = 1f;
		MaximumBounceHeight = 1f;
		MinimumBounceTime = 1f;
		MaximumBounceTime = 1f;
		SlideDelay = 0.02f;
		MatchDelayAfterPlayerTurn = 0.05f;
		SwipeDuration = 0.35f;
		ResourceFlyoffMoveDuration = 0.2f;
		ResourceFlyoffHoldDuration = 0.55f;
		UndoLimit = 3;
		StunDamageMultiplier = 1.5f;

		AllowShuffles = true;

		TurnsOn = true;
		ResourcePanelOn = true;
		PowerPanelOn = true;
		TeachPanelOn = false;
		TeachPanelStart = Vector2.zero;
		TeachPanelEnd = new Vector2(8, 1);
		UnitPanelOn = true;

		TootsEatType = string.Empty;
		MobBaseName = string.Empty;
		MobIncrement = 1;

		ForceAutomaticHints = false;
		HintDelay = 6;
		HintMatching = true;

		TeachingDelay = 3;
		TeachMovement = false;
		TeachMovementTarget1 = string.Empty;
		TeachMovementTarget2 = string.Empty;
		TeachMatching = false;
		TeachAgeUp = false;
		TeachTrain = false;
		TeachTrainIndex = 0;
		TeachTrainFindMob = false;
		TeachTapTap = false;
		TeachTapTapTarget1 = string.Empty;
		TeachTapTapTarget2 = string.Empty;
		TeachPower = false;
		TeachPowerTarget1 = string.Empty;
		TeachPowerTarget2 = string.Empty;
		ManualUnitPowersEnabled = true;
		AllowAutoPopTips = true;
		// Default age cap and end-of-level bonus values, unless level data changes them.
		AgeLimit = 4;

		BonusGoldChieftain = 50;
		BonusScorePerTurn = 1000;

		//Music
		Music = string.Empty;

		BonusResourcesPercentChanceToSpawn = 0.0f;
		BonusResourcesExtraAmount = 2;

		//
		// Booster init
		//
		mConsumables = new List<FConsumable>();

		//
		// Automatic tips
		//

		mNextTipRound = cMinTurnsBeforeFirstAutoTip;

		// Items swap processing
		mItemsSwapping = new List<FItem>();

		// Clears booster state held by the global resource manager, so boosters from a previous
		// world do not carry into this one.
		FApp.ResourceManager.ResetBoosters();
	}

	/// <summary>
	/// Returns false, leaving state untouched, when the filename is empty or the XML asset cannot
	/// be loaded. Only on success does it apply the level data, start level stats and send
	/// analytics.
	/// </summary>
	public bool Initialize(string filename = "")
	{
		if (string.IsNullOrEmpty(filename))
		{
			return false;
		}
		// For example, "Level1" becomes "Maps/Level1", loaded through FUtil.LoadXmlAsset.
		string levelPath = "Maps/" + filename;
		XmlElement root = FUtil.LoadXmlAsset(levelPath);
		if (root == null)
		{
			return false;
		}

		// Runs after Awake's defaults, so any values the XML sets replace them.
		InitializeXml(root);

		// Level stats start only once the XML has been applied.
		FStat.LevelStart();

		// cache hut id to check for save tips
		sHutID = FApp.ItemTypeManager.GetDefaultType("Hut").ID;

		// The event names read Name after InitializeXml, for example "Level_<Name>_Start". If the
		// XML sets no name, this is "World".
		FFlurry.LogEvent("Level_" + Name +"_Start");
		FGoogleAnalytics.TrackEvent(Name, "Start", string.Empty, 0L);

		return true;
	}
}
