/*
 * Drives a grid board unit. It tracks hitpoints, sleep and stun turn counters, a list of per-frame
 * actions, and powers that are readied, primed with targets, paid for and then fired. Update runs
 * each frame: it kills a unit left at zero hitpoints, refreshes power readiness and the upgrade
 * effect, runs the hitpoint-bar and bored timers, and advances the action list, adding an idle
 * action when the list empties. A power goes from GetPowerReady (entries built on first use)
 * through UpdatePowerReady and PrimePower (target lists) to UsePower, which stores
 * mPendingPowerEntry and schedules FirePendingPower inside animation sequences. DoDamage and
 * DoHeal change hitpoints and drive the bar, flyoff text, splash to side tiles, knockback and the
 * death sequence, with long sequences bracketed by WorldWait and StopWorldWait.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//-----------------------------------------------------------------------------
// FUnit
//-----------------------------------------------------------------------------
public class FUnit: FItem //Решили сделать, чтобы объекты создавались при запуске. Все настройки - приватные, но ничего не сохраняются между сессиями. Потом напсиали, что это лишняя сложность, так что пусть будут статическими переменами, которыми можно быстро команжировать
{
	/// <summary>
	/// Offset of the hitpoint bar from the unit's node, in unscaled pixels; it is multiplied by the
	/// world's TileScaleFactor wherever it is applied, so a factor of 2 gives (0, -70).
	/// </summary>
	public static Vector2 cHitpointBarOffset = new Vector2(0f, -35f);
	/// <summary>
	/// Seconds the hitpoint bar stays up after the last TurnOnHitpointBar before Update fades it
	/// out, unless the player data keeps bars always on.
	/// </summary>
	public static float		cHitpointBarTimeout = 3f;
	public static float		cMinBoredTimer = 5f, cMaxBoredTimer = 15f;  //Сколько бездействовать, чтобы они расстроились
	/// <summary>
	/// Outcome codes returned by PrimePower and CanPrimePower; only Success means a target list was
	/// found.
	/// </summary>
	public enum				FPowerResults { None, FailUnknown, FailNoPower, FailNoTarget, Success, FailTypeMissing }
	
    #region Properties
    /// <summary>
    /// Raw hitpoint store; the Hitpoints setter does not write it directly but routes through
    /// SetHitpoints, so damage and heal side effects run.
    /// </summary>
    protected int mHitpoints = 1;							
    public List<FUnitAction> Actions                        { get { return mActions; } }
	/// <summary>
	/// True while at least one queued action is a Move action.
	/// </summary>
	public bool IsMoving									{ get { return (GetActionCountByType(FUnitAction.Types.Move) > 0); } }
	public override int Hitpoints		{ get { return mHitpoints; } set { SetHitpoints(value); } }
	/// <summary>
	/// Fraction of maximum hitpoints, for example 3 of 10 gives 0.3; the bar shows this value.
	/// </summary>
	public float Health					{ get { return (float)Hitpoints / (float)mType.MaximumHitpoints; } }
	/// <summary>
	/// Any positive counter counts as sleeping, even though SyncSleepFX only shows the sleep
	/// visuals above one.
	/// </summary>
	public bool Sleeping				{ get { return (mSleepTurns > 0); } }
	public override int SleepTurns		{ get { return mSleepTurns; } }
	public int TurnsPowerReady			{ get { return mTurnsPowerReady; } set { mTurnsPowerReady = value; } }
	public bool IsDying					{ get; set; }
	public int StunTurns				{ get; set; }
	public override bool Stunned		{ get { return (StunTurns > 0); } }
	public override int CurrentTargetID	{ get { return mCurrentTargetID; } }
	#endregion
	
	#region Fields
    /// <summary>
    /// Actions updated each frame in list order; Update removes completed ones and adds an idle
    /// action when none remain.
    /// </summary>
    protected List<FUnitAction> mActions = new List<FUnitAction>();
	protected int mSleepTurns;
    /// <summary>
    /// Scratch lists, each cleared and refilled by one method (FirePendingPower, FindValidTargets
    /// or PrimePower, and DoPowerWork), so their contents are only meaningful until that method
    /// runs again.
    /// </summary>
    protected FPath mTempPath = new FPath();
	protected List<FPowerReadyEntry> mPowerReady = new List<FPowerReadyEntry>();
	protected List<FItem> mTempFireItems = new List<FItem>();
	protected List<FItem> mTempPrimeItems = new List<FItem>();
	/// <summary>
	/// Upgrade types filtered in SetType (non-null, unlocked, not forbidden by the world);
	/// CanDoIngameUpgrade reads this list every frame.
	/// </summary>
	protected List<FItemType> mTempIUTypes = new List<FItemType>();
	protected List<FItem> mTempHealItems = new List<FItem>();
	/// <summary>
	/// Power that UsePower has paid for and scheduled but that FirePendingPower has not yet fired;
	/// null otherwise. While it is set, the bored timer is paused.
	/// </summary>
	protected FPowerReadyEntry mPendingPowerEntry;
	/// <summary>
	/// Effect nodes created on first use and attached as children of mNode; ReleaseVisual disposes
	/// the power-ready and upgrade ones.
	/// </summary>
	protected FNode mPowerReadyEffect, mIngameUpgradeEffect, mSleepFXNode, mStunFXNode;
	protected int mTurnsPowerReady;
	/// <summary>
	/// ID of the item this unit last targeted or, for AI units, was last hurt by; -1 means none.
	/// </summary>
	protected int mCurrentTargetID = -1;
	protected FUIProgressBar mHitpointBar;
	/// <summary>
	/// Seconds left before the hitpoint bar fades; -1 means no countdown is running.
	/// </summary>
	protected float mHitpointBarTimer = -1f;
	/// <summary>
	/// Seconds left before the bored animation; a negative value stops the countdown until
	/// ResetBoredTimer runs again.
	/// </summary>
	protected float mBoredTimer = -1f;
	/// <summary>
	/// Set only for impale powers with more than one projectile; when set, DoPowerWork applies the
	/// tool to each item in mImpaleHits at most once.
	/// </summary>
	protected bool mTrackImpaleHits;
	protected HashSet<FItem> mImpaleHits = new HashSet<FItem>();
	#endregion
	
	#region Virtual Methods
	public override void Initialize()
    {
		base.Initialize();
		// Starts the bored countdown at a random time between cMinBoredTimer and cMaxBoredTimer.
		ResetBoredTimer();
    }
	
	protected void ResetBoredTimer()
	{
		mBoredTimer = FRandom.Generic.RangeFloat(cMinBoredTimer, cMaxBoredTimer);
	}
	
    /// <summary>
    /// Applies a new type: on success it resets hitpoints, sleep and stun to the type's defaults,
    /// fills the manual power charge for StartCharged types, and rebuilds the list of usable
    /// upgrade types. Returns false and changes nothing here if the base class rejects the type.
    /// </summary>
    public override bool SetType(FItemType newType, FPlayer owner)
    {
        if (!base.SetType(newType, owner)) return false;
        mHitpoints = mType.MaximumHitpoints;
		mSleepTurns = mType.SleepTurns;
		StunTurns = 0;
		// Refreshes the visuals for the full hitpoints without forcing the bar on, since the unit
		// is undamaged.
		SyncHitpoints(false);
		if (Type.StartCharged)
		{
			// This call creates the manual power entry if the type defines one, so its charge can
			// be filled straight away.
			FPowerReadyEntry pre = GetPowerReady(FPowerEntry.Modes.Manual);
			if (pre != null)
				pre.FullyRecharge();
		}
		if (Type.HasIngameUpgrades)
		{
			mTempIUTypes.Clear();
			FApp.ItemTypeManager.GetDefaultTypes(Type.IngameUpgradeType, mTempIUTypes);
			// Removes in place while walking forward; each removal steps i back so the item that
			// slides into slot i is checked too.
			for (int i = 0; i < mTempIUTypes.Count; i++)
			{
				if (mTempIUTypes[i] == null)
				{
					mTempIUTypes.RemoveAt(i);
					i--;
					continue;
				}
				if (mTempIUTypes[i].IsUnlocked() == false)
				{
					mTempIUTypes.RemoveAt(i);
					i--;
					continue;
				}
				if (FApp.World.IsItemForbidden(mTempIUTypes[i].Name))
				{
					mTempIUTypes.RemoveAt(i);
					i--;
					continue;
				}
			}
		}
        return true;
    }
	
	protected override void InitializeVisual()
	{
		base.InitializeVisual();
		// The bar is only built for types that show hitpoints; without it, SyncHitpoints and the
		// bar toggles do nothing.
		if (mType.ShowHitpoints) CreateHitpointBar();
	}
	
	protected void CreateHitpointBar()
	{
		// Without a scene node there is nothing to attach the bar to, so mHitpointBar stays null.
		if (mNode == null) return;
		mHitpointBar = new FUIProgressBar(string.Empty);
		mHitpointBar.SetData("HitPointBack.png", new Vector2(74f, 18f), "HitPointFront.png", new Vector2(68f, 12f), "HitPointFront.png", new Vector2(68f, 12f));
		// The midground and foreground color points are given as fractions of the bar's fill.
		mHitpointBar.AddMidgroundPoint(1f, Color.yellow);
		mHitpointBar.AddForegroundPoint(0.4f, Color.red);
		mHitpointBar.AddForegroundPoint(1f, Color.green);
		// Position and scale depend on TileScaleFactor, and UpdateTileSize repeats these three
		// assignments when the tile size changes.
		mHitpointBar.Position = cHitpointBarOffset * FApp.World.TileScaleFactor;
		mHitpointBar.sortZ = 100f;
		mHitpointBar.ScaleX = 0.9f * FApp.World.TileScaleFactor;
		mHitpointBar.ScaleY = 0.75f * FApp.World.TileScaleFactor;
		mHitpointBar.SetPercentage(1f, true, false);
	}
	
	/// <summary>
	/// Shows the bar at full alpha if it is not already shown, and each call restarts the fade
	/// countdown that Update runs.
	/// </summary>
	public override void TurnOnHitpointBar()
	{
		if ((mNode == null) || (mHitpointBar == null)) return;
		if (!mHitpointBar.OnStage)
		{
			mHitpointBar.Alpha = 1f;
			mNode.AddChild(mHitpointBar);
		}
		mHitpointBarTimer = cHitpointBarTimeout;
	}
	
	/// <summary>
	/// With instant false, the bar fades its Alpha to zero over 0.2 seconds and then detaches
	/// itself through RemoveFromContainer.
	/// </summary>
	public override void TurnOffHitpointBar(bool instant = true)
	{
		if ((mNode == null) || (mHitpointBar == null)) return;
		if (instant) mNode.RemoveChild(mHitpointBar);
		else
		{
			GoTween goTween = new GoTween(mHitpointBar, 0.2f, new GoTweenConfig().floatProp("Alpha", 0f).onComplete(mHitpointBar.RemoveFromContainer), null);
			GoTweenChain goTweenChain = new GoTweenChain();
			goTweenChain.append(goTween);
			goTweenChain.play();
		}
	}
	
	protected void CreatePowerReadyEffect()
	{
		if (mNode == null) return;
		FGameObjectNode goNode = new FGameObjectNode("Prefabs/FX/FXPoweredUp");
		goNode.sortZ = -1f;
		goNode.Scale = FApp.World.TileScaleFactor;
		mPowerReadyEffect = goNode;
	}
	
    /// <summary>
    /// Shown only for units that are neither locked nor stunned, and the node is created the first
    /// time it is needed.
    /// </summary>
    public void TurnOnPowerReadyEffect()
    {
        if ((Locked) || (Stunned)) return;
		if (mPowerReadyEffect == null) CreatePowerReadyEffect();
        if (!mPowerReadyEffect.OnStage) mNode.AddChild(mPowerReadyEffect);
    }
	
    /// <summary>
    /// Detaches the glow but keeps the node, so it can be shown again without being rebuilt.
    /// </summary>
    public void TurnOffPowerReadyEffect()
    {
        if (mPowerReadyEffect == null) return;
        if (mPowerReadyEffect.OnStage) mNode.RemoveChild(mPowerReadyEffect);
    }
	
	protected void CreateIngameUpgradeEffect()
	{
		if (mNode == null) return;
		FGameObjectNode goNode = new FGameObjectNode("Prefabs/FX/FXBuildingSiteReady");
		goNode.sortZ = 100f;
		goNode.Scale = FApp.World.TileScaleFactor;
		mIngameUpgradeEffect = goNode;
	}
	
    /// <summary>
    /// Same pattern as the power-ready glow; Update turns this on and off each frame from
    /// CanDoIngameUpgrade.
    /// </summary>
    public void TurnOnIngameUpgradeEffect()
    {
        if ((Locked) || (Stunned)) return;
		if (mIngameUpgradeEffect == null) CreateIngameUpgradeEffect();
        if (!mIngameUpgradeEffect.OnStage) mNode.AddChild(mIngameUpgradeEffect);
    }
	
    public void TurnOffIngameUpgradeEffect()
    {
        if (mIngameUpgradeEffect == null) return;
        if (mIngameUpgradeEffect.OnStage) mNode.RemoveChild(mIngameUpgradeEffect);
    }
   
	/// <summary>
	/// Disposes the bar and both glow nodes and nulls the fields, so later Turn...On calls rebuild
	/// them; the sleep and stun nodes are not touched here.
	/// </summary>
	public override void ReleaseVisual()
	{
		base.ReleaseVisual();
		if (mHitpointBar != null)
		{
			mHitpointBar.Dispose();
			mHitpointBar = null;
		}
		if (mPowerReadyEffect != null)
		{
			mPowerReadyEffect.Dispose();
			mPowerReadyEffect = null;
		}
		if (mIngameUpgradeEffect != null)
		{
			mIngameUpgradeEffect.Dispose();
			mIngameUpgradeEffect = null;
		}
	}
	
    public override void ReleaseStuff()
    {
        base.ReleaseStuff();
        // Do all the actions (right now this just stops locked movement)
        DoStop();
    }
	//для инфо о юните
	public FPowerReadyEntry GetPowerReadyExternal(FPowerEntry.Modes mode)
	{
		return GetPowerReady(mode, false);
	}
	
	//Генерит FPowerReadyEntry на основе FPowerEntry  из ItemType
	protected FPowerReadyEntry GetPowerReady(FPowerEntry.Modes mode, bool createIfNeeded = true)
	{
		for (int i = 0; i < mPowerReady.Count; i++)
		{
			if (mPowerReady[i].Power.Mode == mode)
				return mPowerReady[i];
		}
		if (createIfNeeded)
		{
			FPowerEntry powerEntry = mType.GetPower(mode);
			if (powerEntry == null) return null;
			FPowerReadyEntry pre = new FPowerReadyEntry(powerEntry);
			pre.Reset(true);
			mPowerReady.Add(pre);
			return pre;
		}
		return null;
	}
	
	/// <summary>
	/// Called once per turn; sleep counts down before stun.
	/// </summary>
	public void StartTurn()
	{
		ReduceSleep();
		ReduceStun();
	}
	
	/// <summary>
	/// Counts the stun down and clamps it at zero, for example StunTurns 1 minus 3 gives 0, then
	/// updates the dizzy effect.
	/// </summary>
	public void ReduceStun(int value = 1)
	{
		if (StunTurns <= 0) return;
		StunTurns -= value;
		if (StunTurns < 0) StunTurns = 0;
		SyncStunFX();
	}
	
	/// <summary>
	/// Only types with a positive SleepTurns count down; the counter is clamped at zero and the
	/// sleep visuals are refreshed.
	/// </summary>
	public void ReduceSleep(int value = 1)
	{
		if (mType.SleepTurns <= 0) return;
		mSleepTurns -= value;
		if (mSleepTurns < 0) mSleepTurns = 0;
		SyncSleepFX();
	}
	
	/// <summary>
	/// Puts the unit back to sleep for the full count given by its type.
	/// </summary>
	public void GoToSleep()
	{
		mSleepTurns = mType.SleepTurns;
		SyncSleepFX();
	}
	
	/// <summary>
	/// Needs both an animation definition and a game-object visual, or it does nothing. Sleep
	/// visuals show only while more than one turn is left: with SleepTurns 3 the unit sleeps at 3
	/// and 2 and returns to Idle when the counter reaches 1.
	/// </summary>
	public void SyncSleepFX()
	{
		FAnimDef nad = GetAnimDef();
		FGameObjectNode goNode = mMainVisual as FGameObjectNode;
		if ((nad == null) || (goNode == null)) return;
		if (mSleepTurns > 1)
		{
			int sleepAnimTypeID = FAnimDefManager.GetAnimTypeID("Sleep");
			// The Sleep animation plays only if the definition has it and it is not already
			// playing; the sleep effect is enabled either way.
			if (nad.HasAnim(sleepAnimTypeID))
			{
				if (goNode.GetCurrentAnimTypeID() != sleepAnimTypeID)
				{
					StopNodeActions(false);
					PlayAnimation("Sleep", false, false, false);
				}
			}
			EnableSleepFX();
		}
		else
		{
			if (goNode.GetCurrentAnimTypeID() != 0)//0 is Idle in ANIMTYPES
				PlayAnimation("Idle", false, true, false);// когда просыпается, переод возвращается в Idle
				
			DisableSleepFX();
		}
	}
	
	public void SyncStunFX()
	{
		if (Stunned) EnableStunFX();
		else DisableStunFX();
	}
	
	/// <summary>
	/// Types with hitpoint layers show damage by changing the visual: the layer picked from the
	/// current hitpoints sets the model or sprite and pulses alpha and scale. Other types use the
	/// bar, which is forced on, or shown once the unit is below maximum, and its fill is set only
	/// while it is on stage.
	/// </summary>
	public override void SyncHitpoints(bool force = false)
	{
		if (Type.HasHitpointLayers)
		{
			FHitpointLayer hl = Type.GetHitpointLayer(Hitpoints);
			if (hl != null)
			{
				if (!string.IsNullOrEmpty(hl.GOTreeName))// Если есть визуальная модель
					SetMainVisualGOTree(hl.GOTreeName);
				else if (!string.IsNullOrEmpty(hl.Sprite))
					SyncMainVisual(hl.Sprite);
				float randValue = 0f;
				// Adds a random extra of up to AlphaTimeRandom seconds to the pulse period; with
				// AlphaTime 1 and random 0.5 the period falls between 1 and 1.5.
				if (hl.AlphaTimeRandom > 0f) randValue = FRandom.Generic.RangeFloat(0f, hl.AlphaTimeRandom);
				SyncVisualAlpha(hl.MinimumAlpha, hl.MaximumAlpha, hl.AlphaTime + randValue);
				randValue = 0f;
				if (hl.ScaleTimeRandom > 0f) randValue = FRandom.Generic.RangeFloat(0f, hl.ScaleTimeRandom);
				SyncVisualScale(hl.MinimumScale, hl.MaximumScale, hl.ScaleTime + randValue);
			}
		}
		else if (mHitpointBar != null)
		{
			if (force || (Hitpoints < mType.MaximumHitpoints)) TurnOnHitpointBar();
			if (mHitpointBar.OnStage) mHitpointBar.Percentage = Health;
		}
	}
	
    #endregion  Virtual Methods

    #region Actions
    //-------------------------------------------------------------------------
    // Action Functions
	//-------------------------------------------------------------------------
	public int GetActionCountByType(FUnitAction.Types type)
	{
		// Counts queued actions of the given type; IsMoving and IsPowerActive are built on this.
		int count = 0;
        for (int i = 0; i < mActions.Count; i++)
        {
            if (mActions[i].Type == type) count++;
        }
        return count;
	}
	
	public FUnitAction GetActionByType(FUnitAction.Types type)
	{
		for (int i = 0; i < mActions.Count; i++)
		{
			if (mActions[i].Type == type) return mActions[i];
		}
		return null;
	}

    /// <summary>
    /// Appends the action without starting it; callers such as DoIdle start it first.
    /// </summary>
    protected virtual bool AddAction(FUnitAction newAction)
    {
        if (newAction == null) return false;
        mActions.Add(newAction);
        return true;
    }

    /// <summary>
    /// Releases the action before removing it from the list.
    /// </summary>
    protected virtual bool RemoveAction(FUnitAction action)
    {
        if (action == null) return false;
        action.Release();
        mActions.Remove(action);
        return true;
    }

    /// <summary>
    /// Releases every action, then empties the list.
    /// </summary>
    protected virtual void RemoveAllActions()
    {
        for (int i = 0; i < mActions.Count; i++)
        {
            mActions[i].Release();
        }
        for (int i = 0; i < mActions.Count; )
        {
            mActions.RemoveAt(i);
        }
    }

    #endregion Actions

    #region Overrides
    //-------------------------------------------------------------------------
    // Overrides
	//-------------------------------------------------------------------------
	public virtual bool IsIdle()
    {
        // True when every queued action is an Idle action, and also when the list is empty.
        for (int i = 0; i < mActions.Count; i++)
        {
            if (mActions[i].Type != FUnitAction.Types.Idle) return false;
        }
        return true;
    }
	
	/// <summary>
	/// True only when the type has upgrades, at least one filtered upgrade type is left, and the
	/// controlling player can train one of them.
	/// </summary>
	public bool CanDoIngameUpgrade()
	{
		if (Type.HasIngameUpgrades == false) return false;
		if (mTempIUTypes.Count <= 0) return false;
		for (int i = 0; i < mTempIUTypes.Count; i++)
		{
			if (FApp.World.ControlPlayer.CanTrain(mTempIUTypes[i]) == false) continue;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Per-frame driver. The order matters: the paused and dead checks come first, a unit at zero
	/// hitpoints in an active world is killed before anything else runs, and the action list is
	/// advanced last so that an empty list gets an idle action in the same frame.
	/// </summary>
	public virtual void Update(float deltaTime)
    {
		if (FApp.World.Paused) return;
        if (Alive == false) return;
		// IsDying is checked so a unit whose death sequence is already playing is not killed
		// twice.
		if ((FApp.World.Active) && (mHitpoints <= 0) && (!IsDying)) { Kill(); return; }
		if ((HasPower(FPowerEntry.Modes.Manual)) && (!Locked) && (!Stunned))
			UpdatePowerReady(FPowerEntry.Modes.Manual);
		if (Type.HasIngameUpgrades)
		{
			if (CanDoIngameUpgrade()) TurnOnIngameUpgradeEffect();
			else TurnOffIngameUpgradeEffect();
		}
		// Fades the bar once its countdown passes zero, and sets the timer to -1 so the fade
		// starts only once.
		if ((FApp.PlayerData.HitpointBarsAlwaysOn == false)
			&& (mHitpointBar != null)
			&& (mHitpointBar.OnStage)
			&& (mHitpointBarTimer > 0f))
		{
			mHitpointBarTimer -= deltaTime;
			if (mHitpointBarTimer <= 0f)
			{
				TurnOffHitpointBar(false);
				mHitpointBarTimer = -1f;
			}
		}
		// Locked units keep their locked animation playing, restarting it only when a different
		// animation has taken over.
		if (Locked)
		{
			if (FUtil.Valid(mType.LockedAnim))
			{
				int animTypeID = FAnimDefManager.GetAnimTypeID(mType.LockedAnim);
				FAnimDef animDef = GetAnimDef();
				FGameObjectNode goNode = mMainVisual as FGameObjectNode;
				if ((goNode != null) && (animDef != null) && (animDef.HasAnim(animTypeID)) && (goNode.GetCurrentAnimTypeID() != animTypeID))
				{
					PlayAnimation(mType.LockedAnim, false, false, false);
				}
			}
			// Changes the node's animation speed only when the type's value differs from 1.
			if (Mathf.Abs(Type.LockedAnimSpeed - 1f) > float.Epsilon)
			{
				mNode.SetAnimSpeed(Type.LockedAnimSpeed, true);
			}
		}
		// The bored countdown runs only while the unit is idle and free: no pending power, game
		// not possibly over, and not dying, locked, stunned or asleep.
		if ((mBoredTimer >= 0f)
			&& (mPendingPowerEntry == null)
			&& (FApp.World.GameMaybeOver == false)
			&& (IsDying == false)
			&& (Locked == false)
			&& (Stunned == false)
			&& (Sleeping == false))
		{
			mBoredTimer -= deltaTime;
			if (mBoredTimer < 0f)
			{
				// The timer is restarted only if the Bored animation actually plays; if it does
				// not, the timer stays negative and the countdown stops until something calls
				// ResetBoredTimer.
				if (PlayAnimation("Bored", false, true, false))
				{
					mBoredTimer = FRandom.Generic.RangeFloat(cMinBoredTimer, cMaxBoredTimer);
				}
			}
		}
        // Completed actions are released and removed during the loop, and stepping i back keeps
        // the next action from being skipped.
        for (int i = 0; i < mActions.Count; i++)
        {
            FUnitAction action = mActions[i];
            action.Update(deltaTime);
            if (action.IsComplete)
            {
                action.Release();
                mActions.Remove(action);
                i--;
            }
        }
        if (mActions.Count <= 0) DoIdle();
    }
	
	/// <summary>
	/// Returns 0 when there is no manual power or it does not recharge, and the entry's charge
	/// otherwise; note that this call can create the entry.
	/// </summary>
	public override int GetManualPowerCharge()
	{
		FPowerReadyEntry pre = GetPowerReady(FPowerEntry.Modes.Manual);
		if ((pre == null) || (pre.Power.Recharge == false)) return 0;
		return pre.GetCharge();
	}
	
	/// <summary>
	/// Recomputes whether the power can be paid for and stores it in the entry's Ready flag. The
	/// manual glow is switched only when that value changes, so calling this every frame does not
	/// re-add nodes. Returns null when manual powers are disabled or the type has no power for the
	/// mode.
	/// </summary>
	protected FPowerReadyEntry UpdatePowerReady(FPowerEntry.Modes mode)
	{
		if ((FApp.World.ManualUnitPowersEnabled == false) && (mode == FPowerEntry.Modes.Manual)) return null;
        FPowerReadyEntry pre = GetPowerReady(mode);
		if (pre == null) return null;
		bool canPayForPower = CanPayForPower(mode);
		if (canPayForPower != pre.Ready)
		{
			if (mode == FPowerEntry.Modes.Manual)
			{
				if (canPayForPower) TurnOnPowerReadyEffect();
				else TurnOffPowerReadyEffect();
			}
			pre.Ready = canPayForPower;
		}
		return pre;
	}
	
	/// <summary>
	/// Moves the unit and its visual, and when the point falls on a different, existing tile, moves
	/// the unit's registration from the old tile to the new one. Points off the grid leave the tile
	/// membership as it was.
	/// </summary>
	public override void SetPosition(float x, float y)
    {
        Vector3 pos = new Vector3(x, y, ZDepth);
        mPosition = pos;
        SetVisualPosition();
        FTile tile = FApp.World.GetTileFromPoint(pos);
		if ((mCurrentTile != tile) && (tile != null))
        {
            if (mCurrentTile != null) mCurrentTile.RemoveItem(this);
            tile.AddItem(this);
			// Types with PlaceTerrainUnder repaint the tile they enter with that terrain, and only
			// when it differs from the current one.
			if (!string.IsNullOrEmpty(mType.PlaceTerrainUnder))
			{
				FTerrainType tt = FApp.TerrainTypeManager.GetType(mType.PlaceTerrainUnder);
				if (tile.Type != tt) tile.Type = tt;
			}
        }
    }
    
	/// <summary>
	/// Central damage routine; it returns true when the hit was accepted, even if hitpoints did not
	/// drop. The amount is the tool's Damage, or damageAmount when no tool is given, and it is then
	/// adjusted for a crit, the attacker's flat bonus, secondary halving and stun. After that it
	/// applies stun, records the AI's attacker, may splash to side tiles, shows flyoff text, may
	/// knock the unit back, and either plays a hit reaction or starts the death sequence.
	/// </summary>
	public override bool DoDamage(FPlayer player, FUnit unit, FItemType toolType, bool primaryDamage, int damageAmount = 0)
    {
		// Without a damaging tool and without an explicit amount there is nothing to apply.
		if (((toolType == null) || (toolType.Damage <= 0)) && (damageAmount == 0)) return false;
		if (IsDying) return true;//можемуже умереть, чтобы каждый раз не жди смерти
		if ((mAlive == false) || (IsDying) || (Player == null)) return false;
		// Unless the type allows it, hits from the unit's own player or from that player's units
		// are ignored.
		if (mType.SamePlayerDamage == false)
			if ((player == Player) || ((unit != null) && (unit.Player == Player))) return false;
		FApp.SoundManager.PlaySoundSetAtPoint(mType.DamageSoundSet, mPosition);
		TurnOnHitpointBar();
		int removeAmount = damageAmount;
		int bonus = 0;
		bool crit = false;
		if (toolType != null)
		{
			removeAmount = toolType.Damage;
			// Only primary hits from crit-capable tools can crit. Example: Damage 4 and
			// CritDamageFactor 1.5 give round(6) = 6, so the bonus is 2 and the total 6. With
			// Damage 2 and a factor of 1.2, round(2.4) = 2 would give a bonus of 0, which is
			// raised to 1.
			if ((primaryDamage) && (toolType.CanCrit))
			{
				if (unit.Player.CritChance > 0f)
				{
					float critRoll = FApp.World.Random.RangeFloat(0f, 1f);
					if (critRoll <= unit.Player.CritChance)
					{
						crit = true;
						int magnifiedDamage = (int)Mathf.Round(removeAmount * unit.Player.CritDamageFactor);
						bonus = magnifiedDamage - removeAmount;
						if (bonus < 1) bonus = 1;
						removeAmount += bonus;
						CritAnnounce();
					}
				}
				// A positive flat damage bonus from the attacker's player is added on top, and the
				// hit is also treated as a crit for the flyoff text.
				if (unit.Player.DamageBonus > 0)
				{
					crit = true;
					bonus = unit.Player.DamageBonus;
					removeAmount += bonus;
				}
			}
		}
		// Secondary hits, such as the splash below, do half damage with integer division and at
		// least 1: 5 becomes 2, and 1 becomes 0 and is then raised to 1.
		if (!primaryDamage)
		{
			removeAmount /= 2;
			if (removeAmount <= 0) removeAmount = 1;
		}
		// A stunned target takes damage scaled by the world multiplier and rounded down; for
		// example 5 with a multiplier of 1.5 gives 7.
		if (Stunned) removeAmount = Mathf.FloorToInt((float)removeAmount * FApp.World.StunDamageMultiplier);
		Vector3 flyoffTextEndPosition = mPosition;
		flyoffTextEndPosition.y += 1;
		// Types that ignore damage, and tools that ice, leave hitpoints unchanged; the result is
		// clamped at zero.
		if ((Type.IgnoreActualDamage == false) && ((toolType == null) || (!toolType.Ices))) mHitpoints -= removeAmount;
		if (mHitpoints < 0) mHitpoints = 0;
		// Stun is applied only if the unit survives, and it replaces any remaining stun count
		// rather than adding to it.
		if ((mHitpoints > 0) && (toolType != null) && (toolType.StunTurns > 0)) StunTurns = toolType.StunTurns;
		if (Player.IsAI && (unit != null))
		{
			// Keep track of who hurt us last if we're AI
			if (mCurrentTargetID < 0) mCurrentTargetID = unit.ID;
			else 
			{
				// The recorded attacker is replaced when the previous one no longer exists or has
				// a type that does no default damage.
				FItem currentTarget = FApp.World.GetItemByID(mCurrentTargetID);
				if ((currentTarget == null) || (currentTarget.Type.GetDefaultDamageAmount() <= 0)) mCurrentTargetID = unit.ID;
			}
		}
		SyncHitpoints(false);
		SyncStunFX();
		// Being hit restarts the bored countdown.
		ResetBoredTimer();
		
		// Orthogonal splash: dx and dy are this unit's tile minus the attacker's tile. For a
		// straight hit, the two tiles beside this unit across the hit line are chosen. For
		// example, attacker (3,5) and target (3,4) give dx 0, so (2,4) and (4,4) are picked. A
		// diagonal hit picks one vertical and one horizontal neighbour. Splash hits pass
		// primaryDamage false, so they are halved and cannot splash, crit or knock back again.
		if ((primaryDamage) && (toolType != null) && (toolType.OrthogonalAOE) && (unit != null))
		{
			int dx = CurrentTile.Point.x - unit.CurrentTile.Point.x;
			int dy = CurrentTile.Point.y - unit.CurrentTile.Point.y;
			FItem orthBenefit1 = null, orthBenefit2 = null;
			if (dx < 0) //right
			{
				if (dy < 0) //up
				{
					orthBenefit1 = FApp.World.GetItemOnTile(CurrentTile.Point.x, CurrentTile.Point.y + 1);
					orthBenefit2 = FApp.World.GetItemOnTile(CurrentTile.Point.x + 1, CurrentTile.Point.y);
				}
				else if (dy == 0) //left or right
				{
					orthBenefit1 = FApp.World.GetItemOnTile(CurrentTile.Point.x, CurrentTile.Point.y - 1);
					orthBenefit2 = FApp.World.GetItemOnTile(CurrentTile.Point.x, CurrentTile.Point.y + 1);
				}
				else if (dy > 0) //down
				{
					orthBenefit1 = FApp.World.GetItemOnTile(CurrentTile.Point.x, CurrentTile.Point.y - 1);
					orthBenefit2 = FApp.World.GetItemOnTile(CurrentTile.Point.x + 1, CurrentTile.Point.y);
				}
			}
			else if (dx == 0) //up or down
			{
				orthBenefit1 = FApp.World.GetItemOnTile(CurrentTile.Point.x - 1, CurrentTile.Point.y);
				orthBenefit2 = FApp.World.GetItemOnTile(CurrentTile.Point.x + 1, CurrentTile.Point.y);
			}
			else if (dx > 0) //left
			{
				if (dy < 0) //up
				{
					orthBenefit1 = FApp.World.GetItemOnTile(CurrentTile.Point.x, CurrentTile.Point.y + 1);
					orthBenefit2 = FApp.World.GetItemOnTile(CurrentTile.Point.x - 1, CurrentTile.Point.y);
				}
				else if (dy == 0) //left or right
				{
					orthBenefit1 = FApp.World.GetItemOnTile(CurrentTile.Point.x, CurrentTile.Point.y - 1);
					orthBenefit2 = FApp.World.GetItemOnTile(CurrentTile.Point.x, CurrentTile.Point.y + 1);
				}
				else if (dy > 0) //down
				{
					orthBenefit1 = FApp.World.GetItemOnTile(CurrentTile.Point.x, CurrentTile.Point.y - 1);
					orthBenefit2 = FApp.World.GetItemOnTile(CurrentTile.Point.x - 1, CurrentTile.Point.y);
				}
			}
			if ((orthBenefit1 != null) && (orthBenefit1.CanApplyTool(toolType, this)))
			{
				orthBenefit1.DoDamage(player, unit, toolType, false);
			}
			if ((orthBenefit2 != null) && (orthBenefit2.CanApplyTool(toolType, this)))
			{
				orthBenefit2.DoDamage(player, unit, toolType, false);
			}
		}
		
		// With a crit the flyoff shows the base amount at once and the bonus 0.25 seconds later in
		// the Perk color; otherwise it shows the whole amount in red. Icing tools show nothing.
		if ((Type.AnnounceDamage) && ((toolType == null) || (!toolType.Ices)))
		{
			int newAmount;
			if (crit)
			{
				newAmount = removeAmount - bonus;
				Color whee = FLoc.GetFontColor("Perk", Color.red);
				FGameUtil.DelayExecute(0.25f, () => { FApp.HUD.PageGame.FlyoffText2(FLoc.Format("FlyoffTextFormat", bonus), GetScreenPosition(), FApp.World.GetScreenPosition(flyoffTextEndPosition), whee, whee); });
			}
			else newAmount = removeAmount;
			FApp.HUD.PageGame.FlyoffText2(FLoc.Format("FlyoffTextFormat", newAmount), GetScreenPosition(), FApp.World.GetScreenPosition(flyoffTextEndPosition), Color.red, Color.red);
		}

		// Knockback pushes the unit along the attacker-to-target direction, one tile per step.
		// With the attacker at (2,2), the target at (3,2) and Knockback 2, the tiles checked are
		// (4,2) and then (5,2). A step stops at a missing or impassable tile, an immovable item,
		// an item owned by a human or AI player, or an item that cannot be collected, and the move
		// takes 0.1 seconds per tile moved.
		if ((primaryDamage) && (unit != null) && (toolType.Knockback > 0) && (Type.Moveable))
		{
			int dx = CurrentTile.Point.x - unit.CurrentTile.Point.x;
			int dy = CurrentTile.Point.y - unit.CurrentTile.Point.y;
			FTile movedTile = null;
			int knockbackDone = 0;
			for (int i = 0; i < toolType.Knockback; i++)
			{
				FTile tile = FApp.World.GetTileFromPoint(CurrentTile.Point.x + (dx * (knockbackDone + 1)), CurrentTile.Point.y + (dy * (knockbackDone + 1)));
				if (tile == null) break;
				if (tile.IsPassableFor(mType) == false) break;
				FItem it = tile.GetItem();
				if (it != null)
				{
					if (it.CanMove == false) break;
					if ((it.Player.IsHuman) || (it.Player.IsAI)) break;
					if (FApp.World.CollectItemOnTile(tile) == false) break;
				}
				movedTile = tile;
				knockbackDone++;
			}
			if (movedTile != null)
			{
				FApp.World.DoSwap(this, null, movedTile, 0.1f * knockbackDone, true);
			}
		}

		// A survivor plays a hit reaction facing the attacker. AI-owned units also hold the world
		// wait until the hit animation ends.
		if (mHitpoints > 0)
		{
			if (Player.IsAI)
			{
                WorldWait();
                StopNodeActions(true);
				mNode.AddAction(new FNodeActionSequence(new FNodeAction[]
				{
					new FNodeActionPlayAnimType(GetHitAnimationType(unit), true, this, false, false),
					new FNodeActionCallMethod(delegate() { StopWorldWait("hit anim finish"); }),
					new FNodeActionPlayAnimType(AnimTypes.Idle, true, this, true, false),
				}));
			}
			else
			{
				// An icing tool on a non-AI unit does not animate. Instead it clears the manual
				// power state and glows, then turns the unit into the type named "Ice" plus its
				// own type name.
				if ((toolType == null) || (!toolType.Ices)) mNode.AddAction(new FNodeActionSequence(new FNodeAction[]
					{
						new FNodeActionPlayAnimType(GetHitAnimationType(unit), true, this, false, false),
						new FNodeActionPlayAnimType(AnimTypes.Idle, true, this, true, false),
					}));
				else
				{
					FPowerReadyEntry pre = GetPowerReady(FPowerEntry.Modes.Manual);
					if (pre != null) pre.Reset(false);
					TurnOffPowerReadyEffect();
					TurnOffIngameUpgradeEffect();
					FApp.World.TransformItem(this, FApp.ItemTypeManager.GetDefaultType("Ice"+Type.Name));
				}
			}
			return true;
		}
		// The unit dies: a tool-specific loot table, when present, is rolled here, and Kill is
		// then told not to spawn the default loot.
		bool spawnLoot = true;
		if (toolType != null)
		{
			FToolEntry te = mType.GetToolEntry(toolType.Name);
			if ((te != null) && (string.IsNullOrEmpty(te.LootTable) == false))
			{
				GenerateLoot(te.LootTable, CurrentTile.Point, player, null);
				spawnLoot = false;
			}
		}
        // WorldWait holds the world until the last step of the sequence calls StopWorldWait.
        // IsDying is set first so that later hits return at once and Update does not call Kill
        // again.
        WorldWait();
        IsDying = true;
        StopNodeActions(true);
        float deathAnimTime = 0.1f;
        mNode.AddAction(new FNodeActionSequence(new FNodeAction[]
			{
				new FNodeActionPlayAnimType(AnimTypes.Death, true, this, false, false),
                new FNodeActionCallMethod(delegate ()
                {
                    // When a pet dies, its player's chieftain plays the Cry animation.
                    if (Type.IsPet)
                    {
                        FUnit chieftain = Player.GetChieftain();
                        if (chieftain != null)
                        {
                            chieftain.StopNodeActions(false);
                            chieftain.PlayAnimation("Cry", false, true, false);
                        }
                    }
                }, false),
                new FNodeActionDelay(deathAnimTime),
                new FNodeActionTweenPropertyToFloat(deathAnimTime, "Alpha", 0f),
				new FNodeActionCallMethod(delegate() { Kill(player, null, spawnLoot, true); }),
				new FNodeActionCallMethod(delegate() { StopWorldWait("death anim finish"); }),
			}));
		// Destroying this type costs the controlling player turns and returns early, so no score
		// is credited for it. The celebration flies toward the turn panel when it is on stage, and
		// toward a fixed fallback screen position otherwise.
		if (mType.TurnsLostWhenDestroyed > 0)
		{
			FApp.World.ControlPlayer.AdjustResourceAmount("Turns", -mType.TurnsLostWhenDestroyed);
			Vector2 screenPosition = new Vector2(1024f, 1024f);
			FNode turnPanel = FApp.HUD.GetNodeByName("TurnPanel");
			if ((turnPanel != null) && (turnPanel.OnStage))
				screenPosition = FApp.HUD.PageGame.LocalToLocal(turnPanel, Vector2.zero);
			FResourceType resourceType = FApp.ResourceManager.GetType("Turns");
			if (resourceType != null)
			{
				if (mType.TurnsLostWhenDestroyed == 1)
					FApp.HUD.PageGame.TextCelebration(FLoc.GetString("LoseTurnSingular"), resourceType.VisualDefinition, -1, FApp.World.GetScreenPosition(CurrentTile.Point.ToVector3(0.5f)), screenPosition, Color.red);
				else FApp.HUD.PageGame.TextCelebration(FLoc.Format("LoseTurnPlural", mType.TurnsLostWhenDestroyed), resourceType.VisualDefinition, -mType.TurnsLostWhenDestroyed, FApp.World.GetScreenPosition(CurrentTile.Point.ToVector3(0.5f)), screenPosition, Color.red);
			}
			FApp.World.CheckObjectives(false, false, false);
			return true;
		}
        // Score is credited to the attacking player, split between desert items and defeated
        // enemies in the score accounting.
        if (player != null)
        {
            if (Type.IsType("DesertItems")) player.ScoreAccounting.DesertCleared += Type.Score;
            else player.ScoreAccounting.EnemiesDefeated += Type.Score;
            player.Score += Type.Score;
            FApp.HUD.PageGame.UpdateScore = true;
        }
        return true;
    }
	
	/// <summary>
	/// Tile matches damage the unit only when the type has DecrementHitpointsOnTileMatch.
	/// </summary>
	public override bool DoTileMatch(FPlayer player, FUnit unit, FItemType toolType)
	{
		if (Type.DecrementHitpointsOnTileMatch) return DoDamage(player, unit, toolType, true);//w, будет выполнятьИх, если написано, что будет 
		return false;
	}
	
	/// <summary>
	/// Sets hitpoints through the normal paths: lowering them runs DoDamage with no attacker for
	/// the difference, so sound, bar and death all apply, and raising them runs DoHeal. Setting the
	/// current value calls DoHeal(0), which does nothing.
	/// </summary>
	public void SetHitpoints(int amount)
	{
		if (amount < Hitpoints) DoDamage(null, null, null, true, Hitpoints - amount);
		else DoHeal(amount - Hitpoints);
	}
	
	/// <summary>
	/// Restores saved hitpoints without any damage or heal side effects, capped at the type's
	/// maximum, and forces the bar on.
	/// </summary>
	public override void SetHitpointsOnLoad(int amount)
	{
		mHitpoints = amount;
		if (mHitpoints < 0) mHitpoints = 1;
		else if (mHitpoints > (int)MaximumHitpoints) mHitpoints = (int)MaximumHitpoints;
		SyncHitpoints(true);
		TurnOnHitpointBar();
	}

	/// <summary>
	/// Heals at most the missing hitpoints and returns how many were restored. For example, with a
	/// maximum of 10, current 7 and amount 5, only 3 are added. Non-positive amounts return 0 with
	/// no effect.
	/// </summary>
	public override int DoHeal(int amount)
    {
		if (amount <= 0) return 0;
		int removeAmount = MaximumHitpoints - mHitpoints;//высчиыняет количество раны, чтобы больше ХП не прибавить
		if (removeAmount >  amount) removeAmount = amount;
		mHitpoints += removeAmount;
		SyncHitpoints(true);
		TurnOnHitpointBar();
        return removeAmount;
    }
	
	public override void Kill(FPlayer killer = null, FResourceCollector collector = null, bool spawnLoot = false, bool playEffects = false, bool countKill = true, int bonusAmount = 0)
	{
		// Queued actions are stopped and released before the base kill runs.
		DoStop();
		base.Kill(killer, collector, spawnLoot, playEffects, countKill, 0);
	}
	
    /// <summary>
    /// Creates and starts an idle action and queues it only if Start succeeds; Update calls this
    /// whenever the action list is empty.
    /// </summary>
    public virtual bool DoIdle()
    {
        // If we don't move, default to idle
        FUnitActionIdle newAction = new FUnitActionIdle();
        newAction.Initialize(this);
        if (!newAction.Start()) return false;
        AddAction(newAction);
        return true;
    }

    public void DumpState()
    {
        for (int i = 0; i < mActions.Count; i++)
        {
            mActions[i].DumpState();
        }
    }

    // Have the unit stop what it's doing
    public void DoStop()
    {
        RemoveAllActions();
    }

    /// <summary>
    /// The base unit has no such behaviour and returns false.
    /// </summary>
    public virtual bool DoSomething()//Заставить пойти на другой тайл, где он что-либо атакует. Применяется для тех, что со способностями, чтобы атаковали рядом с ними,  а не на нем . Называется способностями FPowerEntry.Modes.Action
    { 
		return false; 
	}
    #endregion Overrides

    #region Powers
    //-------------------------------------------------------------------------
    // Power Functions
	//-------------------------------------------------------------------------
	public bool CanPayForPower(FPowerEntry.Modes mode)
	{
		FPowerEntry pe = Type.GetPower(mode);
		if (pe == null) return false;
		if (pe.Cost == null) return true;//Бесплатно
		if (pe.Recharge)
		{
			FPowerReadyEntry pre = GetPowerReady(pe.Mode);
			if (pre == null) return false;
			return pre.CanPayResourceAmount(pe.Cost);
		}
		return Player.CanPayResourceAmount(pe.Cost);
	}
	
	/// <summary>
	/// Same choice of payer as CanPayForPower, but it actually spends the cost. Only player-paid
	/// manual powers used by a human are counted in the powers-used statistic.
	/// </summary>
	public bool PayForPower(FPowerEntry.Modes mode)
	{
		FPowerEntry pe = Type.GetPower(mode);
		if (pe == null) return false;
		if (pe.Cost == null) return true;
		if (pe.Recharge)
		{
			FPowerReadyEntry pre = GetPowerReady(pe.Mode);
			if (pre == null) return false;
			return pre.PayResourceAmount(pe.Cost);
		}
		if ((mode == FPowerEntry.Modes.Manual) && (Player.IsHuman)) FStat.PowersUsed.Add(1);
		return Player.PayResourceAmount(pe.Cost);
	}
	
	/// <summary>
	/// Dry run of PrimePower: it checks readiness and targets but leaves the entry unprimed and its
	/// targets unchanged.
	/// </summary>
	public FPowerResults CanPrimePower(FPowerEntry.Modes mode, string targetType)
	{
		return PrimePower(mode, targetType, false);
	}
	
	/// <summary>
	/// Fills mTempPrimeItems, the list PrimePower passes in as results, with items of the power's
	/// item type found by the world query for the power's target shape. It then filters them. Heal
	/// powers drop this unit and fully healed items, AI owners drop this unit and locked items, and
	/// every shape except PickTargetDirection drops this unit and items the tool cannot apply to.
	/// Unknown target shapes return without adding anything.
	/// </summary>
	public void FindValidTargets(FPowerEntry pe, List<FItem> results)
	{
		if (results == null) return;
		FItemType toolType = pe.GetToolType(this);
		switch  (pe.Target)
		{
			case FPowerEntry.Targets.Neighbors:
			case FPowerEntry.Targets.PickNeighbors:
			FApp.World.GetNeighborItems(pe.ItemType, CurrentTile.Point, mTempPrimeItems);
			break;
			case FPowerEntry.Targets.Column:
			FApp.World.GetColumnItems(pe.ItemType, CurrentTile.Point, mTempPrimeItems);
			break;
			case FPowerEntry.Targets.Row:
			FApp.World.GetRowItems(pe.ItemType, CurrentTile.Point, mTempPrimeItems);
			break;
			case FPowerEntry.Targets.Map:
			FApp.World.GetMapItems(pe.ItemType, mTempPrimeItems);
			break;
			case FPowerEntry.Targets.PickTargetAny:
			case FPowerEntry.Targets.PickTargetLast:
			FApp.World.GetMapItems(pe.ItemType, mTempPrimeItems);
			break;
			case FPowerEntry.Targets.PickTargetColumn:
			FApp.World.GetColumnItems(pe.ItemType, CurrentTile.Point, mTempPrimeItems);
			break;
			case FPowerEntry.Targets.PickTargetDirection:
			FApp.World.GetDirectionItems(this, pe, mTempPrimeItems, true, true, true, true);
			break;
			default:
			return;
		}
		if (pe.Action == FPowerEntry.Actions.Heal)
		{
			mTempPrimeItems.Remove(this);
			for (int i = 0; i < mTempPrimeItems.Count; i++)
			{
				if (mTempPrimeItems[i].Hitpoints >= mTempPrimeItems[i].MaximumHitpoints)
				{
					mTempPrimeItems.RemoveAt(i);
					i--;
					continue;
				}
			}
		}
		if (Player.IsAI)
		{
			mTempPrimeItems.Remove(this);
			for (int i = 0; i < mTempPrimeItems.Count; i++)//Чтобы не трогала заблокированные объекты
			{
				if (mTempPrimeItems[i].Locked)
				{
					mTempPrimeItems.RemoveAt(i);
					i--;
					continue;
				}
			}
		}
		if (pe.Target != FPowerEntry.Targets.PickTargetDirection)
		{
			mTempPrimeItems.Remove(this);
			for (int i = 0; i < mTempPrimeItems.Count; i++)
			{
				if (mTempPrimeItems[i].CanApplyTool(toolType, this) == false)
				{
					mTempPrimeItems.RemoveAt(i);
					i--;
					continue;
				}
			}
		}
	}
	
	/// <summary>
	/// Checks that the power exists and is ready, then collects valid targets, optionally keeps
	/// only those of matchTargetType, and, for PickTargetLast, narrows the list to the previous
	/// target if it is still valid. When actuallyPrime is set, it copies the targets into the
	/// entry, lights their target effects for manual powers, and marks the entry primed.
	/// </summary>
	public FPowerResults PrimePower(FPowerEntry.Modes mode, string matchTargetType = "", bool actuallyPrime = true)
	{
		FPowerEntry pe = Type.GetPower(mode);
		if (pe == null) return FPowerResults.FailUnknown;
		FPowerReadyEntry pre = UpdatePowerReady(mode);
		if (pre == null) return FPowerResults.FailUnknown;
		if (pre.Ready == false) return FPowerResults.FailNoPower;
		mTempPrimeItems.Clear();
		FindValidTargets(pe, mTempPrimeItems);
		if (FUtil.Valid(matchTargetType))
		{
			for (int i = 0; i < mTempPrimeItems.Count; i++)
			{
				if (mTempPrimeItems[i].IsType(matchTargetType) == false)
				{
					mTempPrimeItems.RemoveAt(i);
					i--;
				}
			}
			// A type filter that removes every target fails here, before the PickTargetLast
			// narrowing runs.
			if (mTempPrimeItems.Count <= 0) return FPowerResults.FailNoTarget;
		}
		if (pe.Target == FPowerEntry.Targets.PickTargetLast)
		{
			FItem lastTarget = FApp.World.GetItemByID(mCurrentTargetID);
			if ((lastTarget != null) && (mTempPrimeItems.Contains(lastTarget)))
			{
				mTempPrimeItems.Clear();
				mTempPrimeItems.Add(lastTarget);
			}
		}
		if (mTempPrimeItems.Count <= 0) return FPowerResults.FailNoTarget;
		if (actuallyPrime)
		{
			if (pre.Targets == null) return FPowerResults.FailUnknown;
			pre.Targets.Clear();
			for (int i = 0; i < mTempPrimeItems.Count; i++)
				pre.Targets.Add(mTempPrimeItems[i]);
			if (mode == FPowerEntry.Modes.Manual)
			{
				for (int i = 0; i < pre.Targets.Count; i++)
					pre.Targets[i].TurnOnPowerTargetEffect();
			}
			pre.Primed = true;
		}
		return FPowerResults.Success;
	}
	
	/// <summary>
	/// Manual power entry point; the target matters only for powers that pick a target, and it must
	/// be one of the primed targets when a human uses it.
	/// </summary>
	public bool UseManualPower(FItem target = null, FItemType targetItemType = null)//null если powerEntry.Pick !=true ,а также targetItemType и toolType не null, который создаем заблаговременно
	{
		bool results = UsePower(FPowerEntry.Modes.Manual, target, targetItemType);
        return results;
    }

    public bool UseAutomaticPower()
    {
        return UsePower(FPowerEntry.Modes.Automatic, null, null);
	}

   /// <summary>
   /// Starts a power. Automatic powers, and manual powers used by an AI, are primed here; human
   /// manual powers must already be primed. The method checks readiness and targets, chooses the
   /// selected target, pays, and queues an animation sequence that calls FirePendingPower. Returns
   /// false, with nothing paid, if any step fails.
   /// </summary>
   public bool UsePower(FPowerEntry.Modes mode, FItem target, FItemType targetItemType)
    {
		if ((IsDying) || (Locked) ||  (Stunned)) return false;
		if ((FApp.World.ManualUnitPowersEnabled == false) && (mode == FPowerEntry.Modes.Manual)) return false;
        // If an automatic power, prime it first
        if (mode == FPowerEntry.Modes.Automatic)
        {
            FPowerResults results = PrimePower(mode);
            if (results != FPowerResults.Success) return false;
        }
        else if ((mode == FPowerEntry.Modes.Manual) && (Player.IsAI))
        {
            // If this is the manual power and we're an AI, automatically pick whatever we can
            FPowerResults results = PrimePower(mode);
            if (results != FPowerResults.Success) return false;
        }
        FPowerReadyEntry pre = GetPowerReady(mode);
		if (pre == null) return false;
        // If the power doesn't have enough targets, don't do this power
		if ((pre.Ready == false) || (pre.Primed == false) || (pre.Targets == null) || (pre.Targets.Count <= 0)) return false;
		// A power that is still pending is fired now, so the new one does not overwrite it
		// unfired.
		if (mPendingPowerEntry != null) FirePendingPower();
        // Stop any unit actions
        mNode.StopAllActions(false);
        mPendingPowerEntry = pre;
        if (mPendingPowerEntry.Power.PickTarget)
        {
            if (mode == FPowerEntry.Modes.Manual)
            {
                if (Player.IsHuman)
                {
                    if ((target == null) || (mPendingPowerEntry.ContainsTarget(target) == false))
                    {
                        mPendingPowerEntry = null;
                        return false;
                    }
                    mPendingPowerEntry.SelectedTarget = target;
                }
                else
                {
                    // We appear to be an AI, so ignore the target given to us and choose for ourselves
                    mPendingPowerEntry.SelectedTarget = mPendingPowerEntry.GetClosestTarget(this);
                }
            }
            else if ((mode == FPowerEntry.Modes.Automatic) && (target == null))
            {
                // Find the best target for us
                mPendingPowerEntry.SelectedTarget = mPendingPowerEntry.GetClosestTarget(this);
            }
        }
        // Records the chosen target as the unit's current target, or clears it when the power has
        // no single selected target.
        if (mPendingPowerEntry.SelectedTarget != null) mCurrentTargetID = mPendingPowerEntry.SelectedTarget.ID;
        else mCurrentTargetID = -1;
        // If this doesn't work, it's the same as it being still DoPower, so cancel and do nothing
        if (!PayForPower(mPendingPowerEntry.Power.Mode))
        {
            mPendingPowerEntry = null;
            return false;
        }
		mPendingPowerEntry.TargetItemType = targetItemType;
        FApp.SoundManager.PlaySoundSetAtPoint(mPendingPowerEntry.Power.StartSoundSet, mPosition);
        // The world waits until the power's sequence calls StopWorldWait; the non-instant sequence
        // below does not call it.
        WorldWait();
        if (mode == FPowerEntry.Modes.Manual) FApp.World.NumberManualPowers++;
        if (mPendingPowerEntry.Power.StartEffect != null) mPendingPowerEntry.Power.StartEffect.SpawnOnTarget(this);
        // AI units without a game-object model fire straight away and then pause 0.4 seconds
        // before releasing the world.
        if ((Player.IsAI)&&(!FUtil.Valid(Type.GOTreeName)))
        {
            // Simple AI attack, just wait a moment and then complete the power
            mNode.AddAction(new FNodeActionSequence(new FNodeAction[]
            {
                new FNodeActionCallMethod(FirePendingPower),
				new FNodeActionDelay(0.4f),
				new FNodeActionCallMethod(delegate() { StopWorldWait("attack anim finish"); }),
                new FNodeActionPlayAnimType(AnimTypes.Idle, true, this, true, false),
            }));
        }
        else
        {
            int animType = mPendingPowerEntry.Power.AnimationType;
            // A directional animation is chosen by the offset to the target, and any horizontal
            // offset takes priority over the vertical one. A negative animation ID means the
            // direction has no animation of its own, so the default is used.
            if ((mPendingPowerEntry.Power.DirectionalAnimation) && (mPendingPowerEntry.SelectedTarget != null))
            {
                float dx = mPendingPowerEntry.SelectedTarget.Position.x - Position.x;
                float dy = mPendingPowerEntry.SelectedTarget.Position.y - Position.y;
                if (Mathf.Abs(dx) > float.Epsilon)
                {
                    if (dx < 0.0f) animType = mPendingPowerEntry.Power.AnimationLeftType;
                    else animType = mPendingPowerEntry.Power.AnimationRightType;
                }
                else if (dy < 0.0f) animType = mPendingPowerEntry.Power.AnimationDownType;
                else animType = mPendingPowerEntry.Power.AnimationUpType;
                if (animType < 0) animType = mPendingPowerEntry.Power.AnimationType;
            }
            if (mPendingPowerEntry.Power.Instant)
            {
                mNode.AddAction(new FNodeActionSequence(new FNodeAction[]
                {
                    new FNodeActionPlayAnimType(animType, true, this, false, false),
                    new FNodeActionCallMethod(FirePendingPower),
					new FNodeActionCallMethod(delegate() { StopWorldWait("attack anim finish"); }),
                    new FNodeActionPlayAnimType(AnimTypes.Idle, true, this, true, false),
                }));
            }
            else
            {
                mNode.AddAction(new FNodeActionSequence(new FNodeAction[]
                {
                    new FNodeActionPlayAnimType(animType, true, this, false, false),
                    new FNodeActionCallMethod(FirePendingPower),
                    new FNodeActionPlayAnimType(AnimTypes.Idle, true, this, true, false),
                }));
            }
        }
        // Update the stats
        if (mode == FPowerEntry.Modes.Manual) FApp.World.TrackAbstractItemPower(Type);
        return true;
    }

    /// <summary>
    /// Carries out the pending power and then clears it. Instant powers apply their effect
    /// directly: a spawn action replaces the target's tile item, a single picked target gets
    /// DoPowerWork, and otherwise every primed target does. Non-instant powers queue projectile
    /// actions instead, and FinishPower then resets the entry.
    /// </summary>
    protected void FirePendingPower()
    {
		if ((FApp.World != null) && (FApp.World.GameRegistered)) return;
        if (mPendingPowerEntry == null)
        {
            ClearPendingPower();
            return;
        }
		ResetBoredTimer();
        FItemType toolType = mPendingPowerEntry.Power.GetToolType(this);
        if (mPendingPowerEntry.Power.Instant)
        {
            // Spawn actions collect whatever is on the target tile and spawn the first result type
            // there.
            if ((mPendingPowerEntry.Power.Action == FPowerEntry.Actions.Spawn)
                && (mPendingPowerEntry.SelectedTarget != null)
                && (mPendingPowerEntry.SelectedTarget.CurrentTile != null)
                && (mPendingPowerEntry.Power.ItemType2.Count > 0))
            {
                // There's only ever one result item type for spawn actions
                FApp.World.CollectItemOnTile(mPendingPowerEntry.SelectedTarget.CurrentTile);					
                FItem spawnItem = FApp.World.SpawnItem(mPendingPowerEntry.SelectedTarget.CurrentTile.Point, mPendingPowerEntry.Power.ItemType2[0], 0f, 0f);				
                if (spawnItem != null)
                {
                    if (mPendingPowerEntry.Power.ImpactEffect != null) mPendingPowerEntry.Power.ImpactEffect.SpawnOnTarget(spawnItem);
                }
                ClearPendingPower();
                return;
            }
			if ((mPendingPowerEntry.Power.PickTarget) && (mPendingPowerEntry.Power.TargetAll == false) && (mPendingPowerEntry.SelectedTarget != null))
			{
				// The end sound plays only when the work actually did something.
				if (DoPowerWork(mPendingPowerEntry.SelectedTarget, toolType, mPendingPowerEntry.Power.Action, mPendingPowerEntry.Power)) FApp.SoundManager.PlaySoundSet(mPendingPowerEntry.Power.EndSoundSet);
			}
			else if (mPendingPowerEntry.Targets.Count > 0)
			{
				bool didAtLeastOne = false;
				for (int i = 0; i < mPendingPowerEntry.Targets.Count; i++)
				{
					if (DoPowerWork(mPendingPowerEntry.Targets[i], toolType, mPendingPowerEntry.Power.Action, mPendingPowerEntry.Power)) didAtLeastOne = true;
				}
				if (didAtLeastOne) FApp.SoundManager.PlaySoundSet(mPendingPowerEntry.Power.EndSoundSet);
			}
            ClearPendingPower();
            return;
        }
        FUnitActionProjectile newAction = new FUnitActionProjectile();
        if ((mPendingPowerEntry.Power.PickTarget) && (mPendingPowerEntry.Power.TargetAll == false) && (mPendingPowerEntry.SelectedTarget != null))
        {
            Vector3 endPosition = mPendingPowerEntry.SelectedTarget.Position;
            newAction.Initialize(this);
            newAction.StartSingle(mPendingPowerEntry.Power, mPosition, endPosition, mPendingPowerEntry.SelectedTarget);
			newAction.TargetItemType = mPendingPowerEntry.TargetItemType;
            AddAction(newAction);
            if (mPendingPowerEntry.Power.Impale)
            {
                // Extra impale projectiles fan out from the main shot, alternating sides with a
                // growing angle. With 5 projectiles and a spread of 10, the four extras fly at
                // +10, -10, +20 and -20 degrees. Each flies to the tool's MaximumRange and skips
                // the selected target. Hits are tracked when there is more than one projectile, so
                // each item is struck only once.
                mTrackImpaleHits = (mPendingPowerEntry.Power.NumberProjectiles > 1);
                if (mTrackImpaleHits) mImpaleHits.Clear();
                float bonusAngleAmount = mPendingPowerEntry.Power.ProjectileSpread;
                if (toolType != null)
                {
                    // Loop the number of projectiles less one because the main projectile already fires
                    for (int i = 0; i < mPendingPowerEntry.Power.NumberProjectiles - 1; i++)
                    {
                        float angle = bonusAngleAmount;
                        if ((i % 2) == 1)
                        {
                            angle = -bonusAngleAmount;
                            bonusAngleAmount += mPendingPowerEntry.Power.ProjectileSpread;
                        }
                        Quaternion rotation = Quaternion.Euler(0.0f, 0.0f, angle);
                        Vector3 toVector = (endPosition - mPosition);
                        toVector.z = 0f;
                        toVector.Normalize();
                        toVector = rotation * toVector;
                        FUnitActionProjectile newImpaleAction = new FUnitActionProjectile();
                        Vector3 impaleEnd = toVector * mPendingPowerEntry.Power.GetToolType(this).MaximumRange;
                        impaleEnd += mPosition;
                        newImpaleAction.Initialize(this);
                        newImpaleAction.StartSingle(mPendingPowerEntry.Power, mPosition, impaleEnd, null);
						newImpaleAction.TargetItemType = mPendingPowerEntry.TargetItemType;
						newImpaleAction.InvalidTarget = mPendingPowerEntry.SelectedTarget;
                        newImpaleAction.ClearWait = false;
                        AddAction(newImpaleAction);
                    }
                }
            }
        }
        else if (mPendingPowerEntry.Targets.Count > 0)
        {
            // Direction powers fire one projectile along the row or column toward the selected
            // target, ending at the last item the world finds in that direction. A target that is
            // not in line, or a direction with no items, leaves without finishing or clearing the
            // pending power.
            if (mPendingPowerEntry.Power.Target == FPowerEntry.Targets.PickTargetDirection)
            {
                if (mPendingPowerEntry.SelectedTarget != null)
                {
                    // Pick a direction based on the target
                    bool right = false;
                    bool left = false;
                    bool up = false;
                    bool down = false;
                    if (CurrentTile.Point.x == mPendingPowerEntry.SelectedTarget.CurrentTile.Point.x)
                    {
                        // Vertical - up or down
                        if (CurrentTile.Point.y > mPendingPowerEntry.SelectedTarget.CurrentTile.Point.y)
                        {
                            down = true;
                        }
                        else up = true;
                    }
                    else if (CurrentTile.Point.y == mPendingPowerEntry.SelectedTarget.CurrentTile.Point.y)
                    {
                        // Horizontal - left or right
                        if (CurrentTile.Point.x > mPendingPowerEntry.SelectedTarget.CurrentTile.Point.x)
                        {
                            right = true;
                        }
                        else left = true;
                    }
                    else
                    {
                        // Can't happen really, since we can only select the one in that line
                        return;
                    }
                    mTempFireItems.Clear();
                    FApp.World.GetDirectionItems(this, mPendingPowerEntry.Power, mTempFireItems, right, left, up, down);
                    if (mTempFireItems.Count <= 0) return;
                    Vector3 endPosition = mTempFireItems[mTempFireItems.Count - 1].Position;
                    newAction.Initialize(this);
                    newAction.StartMultiple(mPendingPowerEntry.Power, mPosition, endPosition, mTempFireItems);
					newAction.TargetItemType = mPendingPowerEntry.TargetItemType;
                    AddAction(newAction);
                }
            }
        }
        else return;
        FinishPower(mPendingPowerEntry);
        ClearPendingPower();
    }
	
	/// <summary>
	/// Applies the power's tool to one target and returns whether it had any effect; the impact
	/// effect spawns only in that case. For Heal actions, any healing beyond what the target needed
	/// is passed on to other items of the power's type within the tool's MaximumRange of the
	/// target. Example: Heal 5 on a target at 8 of 10 leaves 3 to share out, and each DoHeal
	/// subtracts what it actually restored.
	/// </summary>
	public bool DoPowerWork(FItem target, FItemType toolType, FPowerEntry.Actions action, FPowerEntry powerEntry)
	{
		if (target == null) return false;
		// Tools marked DoTileMatchWhenUsed also trigger a tile match on the target's tile, and
		// this happens before the tool is applied.
		if (toolType.DoTileMatchWhenUsed) target.CurrentTile.DoTileMatch(Player, this, toolType);
		bool didAnything = false;
		if ((action == FPowerEntry.Actions.Attack) || (action == FPowerEntry.Actions.Work) || (action == FPowerEntry.Actions.Heal))
		{
			if ((mTrackImpaleHits == false) || (mImpaleHits.Contains(target) == false))
			{
				if (mTrackImpaleHits) mImpaleHits.Add(target);
				int oldHitpoints = target.Hitpoints;
				didAnything = target.ApplyTool(Player, null, this, toolType, -1);
				if ((didAnything == true) && (action == FPowerEntry.Actions.Heal))
				{
					int healthAmount = toolType.Heal - (target.MaximumHitpoints - oldHitpoints);
					if ((toolType.GroupHealRange > 0f) && (healthAmount > 0))
					{
						mTempHealItems.Clear();
						FApp.World.GetMapItems(powerEntry.ItemType, mTempHealItems);
						mTempHealItems.Remove(this);
						mTempHealItems.Remove(target);
						for (int i = 0; i < mTempHealItems.Count; i++)
						{
							if (healthAmount <= 0) break;
							float distance = target.DistanceToItemFloat(mTempHealItems[i]);
							if (distance > toolType.MaximumRange) continue;
							healthAmount -= mTempHealItems[i].DoHeal(healthAmount);
						}
					}
				}
			}
		}
		if (powerEntry.ImpactEffect != null)
		{
			if (didAnything) powerEntry.ImpactEffect.SpawnOnTarget(target);
		}
		// Small animation where the unit moves toward the target and back
		if ((Player.IsAI) && (powerEntry.Instant)&&(!FUtil.Valid(Type.GOTreeName)))
		{
        // For instant attacks by AI units without a model, any running tweens on the node are
        // killed, and the node then lunges to the target in 0.1 seconds, pauses 0.1 and returns in
        // 0.2.
        Go.killAllAbstractTweensWithTarget(mNode);
        GoTween tween1 = new GoTween(mNode, 0.1f, new GoTweenConfig().vector2Prop("Position", target.GetCurrentVisualPosition()));
        GoTween tween2 = new GoTween(mNode, 0.2f, new GoTweenConfig().vector2Prop("Position", GetCurrentVisualPosition()));
        GoTweenChain tweenChain = new GoTweenChain();
        tweenChain.append(tween1);
        tweenChain.appendDelay(0.1f);
        tweenChain.append(tween2);
        tweenChain.play();
		}
		return didAnything;
	}
		
	protected void ClearPendingPower()
    {
        mPendingPowerEntry = null;
    }
	
	public override void ProcessAttackTag()
	{
		// Another way to fire the pending power; after firing, the pending entry is cleared, so a
		// second call does nothing.
		FirePendingPower();
	}

    public void CancelPower(FPowerEntry.Modes mode)
    {
        FinishPower(GetPowerReady(mode));
    }
    
	/// <summary>
	/// Ends a primed power: it turns off the target effects and the manual glow, resets the entry,
	/// then recomputes readiness, which can switch the glow back on if the power is still
	/// affordable. Unprimed or missing entries are ignored.
	/// </summary>
	public void FinishPower(FPowerReadyEntry pre)
    {
		if ((pre == null) || (pre.Primed == false)) return;
        if (pre.Targets != null)
        {
            for (int i = 0; i < pre.Targets.Count; i++)
                pre.Targets[i].TurnOffPowerTargetEffect();
        }
        if (pre.Power.Mode == FPowerEntry.Modes.Manual) TurnOffPowerReadyEffect();
        pre.Reset(false);
        UpdatePowerReady(pre.Power.Mode);
    }

    public void ClearPowerTargetEffects(FPowerEntry.Modes mode)
    {
        // This call can create the entry, which will then have no targets to clear.
        FPowerReadyEntry pre = GetPowerReady(mode);
        if ((pre == null) || (pre.Targets == null)) return;
        for (int i = 0; i < pre.Targets.Count; i++)
            pre.Targets[i].TurnOffPowerTargetEffect();
    }

    /// <summary>
    /// Uses the lookup that does not create entries, so a power that was never touched reports
    /// false.
    /// </summary>
    public bool IsPowerReady(FPowerEntry.Modes mode)
    {
        FPowerReadyEntry pre = GetPowerReady(mode, false);
        if (pre == null) return false;
        return pre.Ready;
    }

    public bool IsPowerPrimed(FPowerEntry.Modes mode)
    {
        FPowerReadyEntry pre = GetPowerReady(mode, false);
        if (pre == null) return false;
        return pre.Primed;
    }

    public bool IsPowerActive(FPowerEntry.Modes mode)
    {
        return (GetActionCountByType(FUnitAction.Types.Projectile) > 0);
    }

    /// <summary>
    /// Adjusts the resource with this id in every power entry created so far; entries not yet
    /// created are not affected.
    /// </summary>
    public void AdjustPowerResourceAmount(int id, int amount)
    {
        for (int i = 0; i < mPowerReady.Count; i++)
        {
            mPowerReady[i].AdjustResourceAmount(id, amount);
        }
    }
    #endregion Power


    #region Save/Load
    //-------------------------------------------------------------------------
    // Save/Load Functions
	//-------------------------------------------------------------------------
	public override void FillState(FStateItem s)
	{
		base.FillState(s);
		s.Hitpoints = mHitpoints;
		s.SleepTurns = mSleepTurns;
		// Saves a deep copy of each power pool, so later spending does not change the saved state.
		// These calls create any power entries the type defines that did not exist yet.
		FPowerReadyEntry pre = GetPowerReady(FPowerEntry.Modes.Automatic);
		if ((pre != null) && (pre.Resources != null)) s.AutomaticPowerResources = pre.Resources.DeepCopy();
		pre = GetPowerReady(FPowerEntry.Modes.Manual);
		if ((pre != null) && (pre.Resources != null)) s.ManualPowerResources = pre.Resources.DeepCopy();
		pre = GetPowerReady(FPowerEntry.Modes.Passive);
		if ((pre != null) && (pre.Resources != null)) s.PassivePowerResources = pre.Resources.DeepCopy();
	}
	
	public override void ApplyState(FStateItem s)
	{
		base.ApplyState(s);
		mHitpoints = s.Hitpoints;
		mSleepTurns = s.SleepTurns;
		FPowerReadyEntry pre = GetPowerReady(FPowerEntry.Modes.Automatic);
		// Applies deep copies of the saved pools. Only the manual power then recomputes Ready, so
		// its glow matches the restored pool.
		if ((pre != null) && (s.AutomaticPowerResources != null)) pre.Resources = s.AutomaticPowerResources.DeepCopy();
		pre = GetPowerReady(FPowerEntry.Modes.Manual);
		if ((pre != null) && (s.ManualPowerResources != null))
		{
			pre.Resources = s.ManualPowerResources.DeepCopy();
			UpdatePowerReady(FPowerEntry.Modes.Manual);
		}
		pre = GetPowerReady(FPowerEntry.Modes.Passive);
		if ((pre != null) && (s.PassivePowerResources != null)) pre.Resources = s.PassivePowerResources.DeepCopy();
	}
	#endregion Save/Load


    #region FX
    //-------------------------------------------------------------------------
    // FX Functions
	//-------------------------------------------------------------------------
	public void EnableSleepFX()
	{
		// Built once and reused; each call adds it under mNode again, and DisableSleepFX only
		// detaches it.
		if (mSleepFXNode == null)
		{
			mSleepFXNode = new FGameObjectNode("Prefabs/FX/FXSleep");
			mSleepFXNode.sortZ = 1f;
			mSleepFXNode.Scale = FApp.World.TileScaleFactor;
		}
		mNode.AddChild(mSleepFXNode);
	}
	
	public void DisableSleepFX()
	{
		if (mSleepFXNode != null) mSleepFXNode.RemoveFromContainer();
	}
	
	public void EnableStunFX()
	{
		if (mStunFXNode == null)
		{
			mStunFXNode = new FGameObjectNode("Prefabs/FX/FXDizzy");
			mStunFXNode.sortZ = 1f;
			mStunFXNode.Scale = FApp.World.TileScaleFactor;
		}
		mNode.AddChild(mStunFXNode);
	}
	
	public void DisableStunFX()
	{
		if (mStunFXNode != null) mStunFXNode.RemoveFromContainer();
	}
	
	/// <summary>
	/// Chooses a hit animation from where the attacker stands: any horizontal offset gives HitLeft
	/// or HitRight, otherwise a positive vertical offset gives HitDown and anything else HitUp. The
	/// result falls back to HitUp when there is no attacker, no animation definition, or the chosen
	/// animation is missing.
	/// </summary>
	public int GetHitAnimationType(FItem attacker)//Как будет укусен
	{
		FAnimDef nad = GetAnimDef();
		if ((attacker == null) || (nad == null)) return (int)AnimTypes.HitUp;
		float dx = attacker.Position.x - Position.x;
		float dy = attacker.Position.y - Position.y;
		int animTypeID = -1;
		if (Mathf.Abs(dx) > float.Epsilon)
		{
			if (dx < 0.0f) animTypeID = FAnimDefManager.GetAnimTypeID("HitLeft");
			else animTypeID = FAnimDefManager.GetAnimTypeID("HitRight");
		}
		else if (dy > 0.0f) animTypeID = FAnimDefManager.GetAnimTypeID("HitDown");
		else animTypeID = FAnimDefManager.GetAnimTypeID("HitUp");
		if (nad.HasAnim(animTypeID)) return animTypeID;
		else return (int)AnimTypes.HitUp;
	}
	
	
	/// <summary>
	/// Reapplies TileScaleFactor to every effect node that exists and to the bar's offset and
	/// scale, using the same factors as when they were created.
	/// </summary>
	public override void UpdateTileSize()//Вызывается если изменилась Сцена
	{
		if (FApp.World == null) return;
		base.UpdateTileSize();
		if (mPowerReadyEffect != null) mPowerReadyEffect.Scale = FApp.World.TileScaleFactor;
		if (mIngameUpgradeEffect != null) mIngameUpgradeEffect.Scale = FApp.World.TileScaleFactor;
		if (mSleepFXNode != null) mSleepFXNode.Scale = FApp.World.TileScaleFactor;
		if (mStunFXNode != null) mStunFXNode.Scale = FApp.World.TileScaleFactor;
		if (mHitpointBar != null)
		{
			mHitpointBar.Position = cHitpointBarOffset * FApp.World.TileScaleFactor;
			mHitpointBar.ScaleX = 0.9f * FApp.World.TileScaleFactor;
			mHitpointBar.ScaleY = 0.75f * FApp.World.TileScaleFactor;
		}
	}
	#endregion FX


    #region AI
    //-------------------------------------------------------------------------
    // AI Functions
	//-------------------------------------------------------------------------
	public virtual bool FindTarget(FPowerEntry.Modes mode = FPowerEntry.Modes.Automatic)
	{
        // The base unit finds no target and returns false.
        return false;
    }
    #endregion AI


    #region Misc
    //-------------------------------------------------------------------------
    // Misc Functions
	//-------------------------------------------------------------------------
	public void CritAnnounce()//"Критический удар", мигает
	{
	    FLabel announce = new FLabel("CritTitle", "DimboBodyStroke", FLoc.GetString("CriticalHit"));
	    announce.PointSize = 35f;
	    announce.Color = FLoc.GetFontColor("Perk", Color.red);
	    FApp.HUD.PageGame.AddChild(announce);
	    Vector2 screenPosition = FApp.World.GetVisualPosition(this.Position);
	    // The label is kept inside the page by a horizontal margin of half its text width plus 25.
	    // For example, with a width of 200 the margin is 125, so with xMin at 0 a label at x 50 is
	    // moved to 125.
	    float radius = (0.5f * (Mathf.Max(announce.TextWidth, announce.TextWidth))) + 25f;

	
		if (screenPosition.x - radius < FApp.HUD.PageGame.Extents.xMin)
		{
			screenPosition.x = FApp.HUD.PageGame.Extents.xMin + radius;
		}
		
		if (screenPosition.x + radius > FApp.HUD.PageGame.Extents.xMax)
		{
			screenPosition.x = FApp.HUD.PageGame.Extents.xMax - radius;
		}
		
	
	    announce.Position = screenPosition;
	    // The label starts invisible at 0.01 scale. It grows to 1.8 and settles back to 1 while
	    // fading in over 0.25 seconds.
	    announce.Scale = 0.01f;
	    announce.Alpha = 0f;
	    FNodeAction fna = new FNodeActionSequence(new FNodeAction[]
	    {
			new FNodeActionSpawn(new FNodeAction[]
			{
				new FNodeActionSequence(new FNodeAction[]
				{
					new FNodeActionTweenPropertyToFloat(0.15f, "Scale", 1.8f),
					new FNodeActionTweenPropertyToFloat(0.15f, "Scale", 1f),
				}),
				new FNodeActionTweenPropertyToFloat(0.25f, "Alpha", 1f),
			}),
			new FNodeActionDelay(1f),
			new FNodeActionSpawn(new FNodeAction[]
			{
			    new FNodeActionTweenPropertyToFloat(0.2f, "Scale", 0.25f),
			    new FNodeActionTweenPropertyToFloat(0.2f, "Alpha", 0f, GoEaseType.QuadOut)
		  	}),
		    new FNodeActionCallMethod(delegate() 
			{
				announce.RemoveFromContainer();
			}),
	    });
	    announce.AddAction(fna);
	}
	#endregion Misc
}
