/*
 * Drives the local human player's turn as a state machine over HumanStates. StartTurn resets
 * per-turn flags and either waits for the world's items or calls StartRealTurn. Update, run each
 * frame, advances the state on world conditions: the match manager finishing, powers or
 * consumables settling, the destroy queue emptying. Player actions arrive through the WaitFor*
 * overrides. SetState runs each state's entry side effects before storing it. The same state
 * machine times the idle hints and tutorial gestures, and it records the board's available move
 * (mMatchHintItems, mMatchHintMoveItem, mMatchHintMoveItem2) for match hints and the
 * match-teaching swipe.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FPlayerHuman : FPlayer
{
  /// <summary>
  /// Lower bound for CurrentHintDelay when ResetHints shortens it after each automatic hint.
  /// </summary>
  public int cMinimumHintDelay = 3;
  #region Enums
  /// <summary>
  /// The turn moves through these states roughly in this order: WaitForStart, then WaitForMove,
  /// then a match, wildcard, powers or consumables wait, then WaitForAutoPowers, optionally
  /// WaitForAgeUp, then Done.
  /// </summary>
  public enum HumanStates
  {
    None,
    WaitForStart,
    WaitForMove,
    WaitForMatch,
    WaitForWildcard,
    WaitForPowers,
    WaitForConsumables,
    WaitForAutoPowers,
    WaitForAgeUp,
    Done,
  }
  #endregion Enums

  #region Fields
  // General
  protected  HumanStates  mState;

  // Turn
  protected bool          mHasMoved;
  /// <summary>
  /// Set when entering WaitForAutoPowers so that automatic powers run at most once per turn. Later
  /// match and age-up resolution then ends the turn instead of repeating them.
  /// </summary>
  protected bool          mHasAutoPowered;
  protected FUnit         mMovedUnit;

  // Special
  protected FUnit         mChieftain;

  // Hints
  protected List<FItem> mMatchHintItems;
  /// <summary>
  /// The pair of items that HasAnyMoves reports for a move. StartTeachingMatch animates a swipe
  /// from the first to the second.
  /// </summary>
  protected FItem mMatchHintMoveItem;
  protected FItem mMatchHintMoveItem2;
  protected bool mHintingMatch;
  protected List<FUnit>       mTempHintUnits;
  protected List<FItem>       mTempHintItems;

  // Teaching
  protected bool mTeachingMatch;
  protected bool mTeachingMove;
  protected bool mTeachingTrain;
  protected bool mTeachingTapTap;
  protected bool mTeachingPower;

  /// <summary>
  /// The state to resume after an age-up dialog closes. None means there is nothing to resume, and
  /// the turn proceeds to auto powers or Done.
  /// </summary>
  protected  HumanStates  mStateBeforeAgeUp;
  #endregion Fields

  #region Properties
  public HumanStates State
  {
    get { return mState; }
  }

  /// <summary>
  /// True once the player can no longer make a move this turn. Every state except None,
  /// WaitForStart and WaitForMove counts, as does being off turn.
  /// </summary>
  public override bool IsTurnOver
  {
    get
    {
      return (OnTurn == false ||
              mState == HumanStates.WaitForMatch ||
              mState == HumanStates.WaitForWildcard ||
              mState == HumanStates.WaitForPowers ||
              mState == HumanStates.WaitForConsumables ||
              mState == HumanStates.WaitForAutoPowers ||
              mState == HumanStates.WaitForAgeUp ||
              mState == HumanStates.Done);
    }
  }

  public override bool IsWaitingForMove
  {
    get { return (mState == HumanStates.WaitForMove); }
  }

  public float HintTime { get; set; }

  public float CurrentHintDelay { get; set; }

  public bool IsHinting
  {
    get { return (mHintingMatch); }
  }

  public float TeachingTime { get; set; }

  public float CurrentTeachingDelay { get; set; }

  public bool IsTeaching
  {
    // True while any tutorial gesture is showing. Update uses it to avoid starting a second
    // gesture over the first.
    get { return (mTeachingMatch || mTeachingMove || mTeachingTrain || mTeachingTapTap || mTeachingPower); }
  }
  #endregion Properties

  #region Core
  public override void Initialize()
  {
    base.Initialize();
    Type = Types.Human;
    mState = HumanStates.None;
    mChieftain = null;

    //Hinting
    HintTime = 0.0f;
    // Seeds the hint and teaching delays from world settings. ResetHints and ResetTeaching later
    // re-apply them each turn.
    CurrentHintDelay = FApp.World.HintDelay;

    mMatchHintItems = new List<FItem>();
    mMatchHintMoveItem = null;
    mMatchHintMoveItem2 = null;
    mHintingMatch = false;

    //Teaching
    TeachingTime = 0.0f;
    CurrentTeachingDelay = FApp.World.TeachingDelay;
    mTeachingMatch = false;
    mTeachingMove = false;
    mTeachingTrain = false;
    mTeachingTapTap = false;
    mTeachingPower = false;

    mStateBeforeAgeUp = HumanStates.None;

    mTempHintUnits = new List<FUnit>();
    mTempHintItems = new List<FItem>();
  }

  public override void StartGame()
  {
    base.StartGame();
    // Caps the Power resource at the player civilization's maximum once the game starts.
    mResources.SetMaximum("Power", FApp.PlayerCiv.MaximumPower);
  }

  public override bool AddItem(FItem item, FUnit unit)
  {
    if (!base.AddItem(item, unit))
    {
      return false;
    }

    // The chieftain is recognised by its type name and cached here, so GetChieftain needs no
    // search. RemoveItem clears the cache when that unit leaves.
    if (unit.Type.Name == "Chieftain")
    {
      mChieftain = unit;
    }

    return true;
  }

  public override bool RemoveItem(FItem item)
  {
    if (base.RemoveItem(item) == false)
    {
      return false;
    }

    FUnit unit = item as FUnit;
    if (unit != null)
    {
      if (unit == mChieftain)
      {
        mChieftain = null;
      }
    }

    return true;
  }

  public override FUnit GetChieftain()
  {
    return (mChieftain);
  }

  public override void StartTurn()
  {
    // ResetHints(true, false) restores the full hint delay for the new turn rather than keeping
    // any shortened value from the previous one.
    ResetHints(true, false);
    ResetTeaching();

    mHasMoved = false;
    mHasAutoPowered = false;
    mMovedUnit = null;
    mStateBeforeAgeUp = HumanStates.None;

    base.StartTurn();

    // If the world is still settling items, the real start is deferred. Update turns WaitForStart
    // into StartRealTurn once WaitingOnItems clears.
    if (FApp.World.WaitingOnItems)
    {
      SetState(HumanStates.WaitForStart);
    }
    else
    {
      StartRealTurn();
    }
  }

  public override void CheckHasMoves()
  {
    // Runs only for the controlling player, and only when matches are required and shuffles
    // allowed. It refreshes objectives and recomputes the hint move; if no move exists, it
    // shuffles the board.
    if(FApp.World.ControlPlayer == this)
    {
      FApp.World.CheckObjectives(true, false, false);

      //only need to check for hints in the automatic case
      if (FApp.World.RequireMatches == true
      && FApp.World.AllowShuffles == true)
      {
        if(FUtil.Valid(FApp.World.DesiredHintKey) == true)
        {
          // RequiredMatchKey temporarily restricts HasAnyMoves to the desired hint key and is
          // cleared right after. If no keyed move is found, the search is repeated without the
          // restriction.
          FApp.World.RequiredMatchKey = FApp.World.DesiredHintKey;

          mMatchHintMoveItem = FApp.World.HasAnyMoves(mMatchHintItems, out mMatchHintMoveItem2);
         
          FApp.World.RequiredMatchKey = string.Empty;

          if (mMatchHintItems.Count <= 0
          || mMatchHintMoveItem == null)
          {
            mMatchHintMoveItem = FApp.World.HasAnyMoves(mMatchHintItems, out mMatchHintMoveItem2);
          }
        }
        else
        {
          mMatchHintMoveItem = FApp.World.HasAnyMoves(mMatchHintItems, out mMatchHintMoveItem2);
        }

        // An empty hint list or a null move item means the board has no legal move, so the board
        // is shuffled.
        if (mMatchHintItems.Count <= 0
        || mMatchHintMoveItem == null)
        {
          NoMovesDetected();
        }
      }
    }
  }

  protected void NoMovesDetected()
  {
    mMatchHintItems.Clear();
    mMatchHintMoveItem = null;
    // The shuffle is asynchronous. PostShuffleBoard receives its result and sets the next state.
    FApp.World.ShuffleBoard(PostShuffleBoard);
  }

  protected void StartRealTurn()
  {
    if (FApp.HUD.PageGame.TurnWarningOn == true)
    {
      FApp.SoundManager.PlaySoundSet("TurnWarning");
    }
    FApp.World.SyncItemVisuals();

    // Must run before the match check: it can start a shuffle, and it fills the hint fields used
    // later in the turn.
    CheckHasMoves();

    // Existing matches or empty fillable tiles are resolved first. The state becomes WaitForMatch
    // only if the match manager actually starts; otherwise the player can move.
    if (FApp.World.HasMatches() == true
    || FApp.World.HasEmptyFillableTiles() == true)
    {
      if (FApp.World.MatchManager.Start() == true)
      {
        SetState(HumanStates.WaitForMatch);
      }
      else
      {
        SetState(HumanStates.WaitForMove);
      }
    }
    else
    {
      SetState(HumanStates.WaitForMove);
    }
 }

  public void PostShuffleBoard(bool goodShuffle)
  {
    // A shuffle that could not produce a playable board ends the game as a board-lock loss.
    if (goodShuffle == false)
    {
      FApp.World.QueueFinishGame(FWorld.OverStates.LoseBoardLock);
      return;
    }

    if (FApp.World.HasMatches() == true
    || FApp.World.HasEmptyFillableTiles() == true)
    {
      if (FApp.World.MatchManager.Start() == true)
      {
        SetState(HumanStates.WaitForMatch);
      }
      else
      {
        SetState(HumanStates.WaitForMove);
      }
    }
    else
    {
      SetState(HumanStates.WaitForMove);
    }
  }

  public override void ResetTeaching()
  {
    StopTeaching();

    TeachingTime = 0.0f;
    CurrentTeachingDelay = FApp.World.TeachingDelay;
  }

  /// <summary>
  /// Tries the gestures in a fixed priority order (move, train, match, tap-tap, power) and shows
  /// only the first one whose world flag and targets allow it.
  /// </summary>
  protected bool StartTeaching()
  {
    if (StartTeachingMove() == true)
    {
      return true;
    }

    if (StartTeachingTrain() == true)
    {
      return true;
    }

    if (StartTeachingMatch() == true)
    {
      return true;
    }

    if (StartTeachingTapTap() == true)
    {
      return true;
    }

    if (StartTeachingPower() == true)
    {
      return true;
    }

    return false;
  }

  protected bool StartTeachingMatch()
  {
    if (FApp.World == null)
    {
      return false;
    }

    if (FApp.World.TeachMatching == false)
    {
      return false;
    }

    // Needs both ends of the stored hint move. These are filled by CheckHasMoves or
    // StartMatchHint, so this gesture is skipped until a move has been found.
    if (mMatchHintMoveItem == null
    || mMatchHintMoveItem2 == null)
    {
      return false;
    }

    Vector2 p1 = mMatchHintMoveItem.GetScreenPosition();
    Vector2 p2 = mMatchHintMoveItem2.GetScreenPosition();
    FApp.HUD.PageGame.TeachTapAndSwipe(p1, p1, p2, 0.9f);
    mTeachingMatch = true;

    return true;
  }

  protected bool StartTeachingMove()
  {
    if (FApp.World == null)
    {
      return false;
    }

    if (FApp.World.TeachMovement == false)
    {
      return false;
    }

    // The shared temp list is cleared before each lookup. Only the first item found for each
    // trigger name is used.
    mTempHintItems.Clear();
    FApp.World.GetItemsByTriggerName(FApp.World.TeachMovementTarget1, mTempHintItems);
    if(mTempHintItems.Count <= 0)
    {
      return false;
    }

    FItem item1 = mTempHintItems[0];
    if (item1 == null || item1.CurrentTile == null)
    {
      return false;
    }

    Vector3 to1 = item1.Position;
    to1 = FApp.World.GetScreenPosition(to1);

    mTempHintItems.Clear();
    FApp.World.GetItemsByTriggerName(FApp.World.TeachMovementTarget2, mTempHintItems);
    if(mTempHintItems.Count <= 0)
    {
      return false;
    }

    FItem item2 = mTempHintItems[0];
    if (item2 == null || item2.CurrentTile == null)
    {
      return false;
    }

    // The swipe target starts at item1's own position and moves one unit toward item2 along
    // whichever axis separates them by more than one tile. For example, item1 at x 2 and item2 at
    // x 5 gives a target at item1's x plus 1. Items within one tile on both axes produce no
    // gesture.
    Vector3 to2 = item1.Position;
    if (Mathf.Abs(item1.CurrentTile.Point.x - item2.CurrentTile.Point.x) > 1)
    {
      if (item1.CurrentTile.Point.x < item2.CurrentTile.Point.x)
      {
        to2.x += 1;
      }
      else
      {
        to2.x -= 1;
      }
    }
    else if (Mathf.Abs(item1.CurrentTile.Point.y - item2.CurrentTile.Point.y) > 1)
    {
      if (item1.CurrentTile.Point.y < item2.CurrentTile.Point.y)
      {
        to2.y += 1;
      }
      else
      {
        to2.y -= 1;
      }
    }
    else
    {
      return false;
    }
    to2 = FApp.World.GetScreenPosition(to2);

    FApp.HUD.PageGame.TeachTapAndSwipe(to1, to1, to2, 0.9f);
    mTeachingMove = true;

    return true;
  }

  protected bool StartTeachingTrain()
  {
    if (FApp.World == null)
    {
      return false;
    }

    if (FApp.World.TeachTrain == false)
    {
      return false;
    }

    // The gesture starts at the first entry of the unit panel and ends on a board tile where a
    // villager could be trained.
    FNode node = FApp.HUD.PageGame.UnitPanel.GetEntry(0);
    Vector2 from = node.LocalToGlobal(Vector2.zero);

    FItemType unit = FApp.ItemTypeManager.GetDefaultType("Villager");

    Vector3 to = Vector2.zero;

    bool foundMob = false;
    if (FApp.World.TeachTrainFindMob == true
    && unit != null)
    {
      List<FItem> mobs = new List<FItem>();
      FApp.World.GetMapItems("Mobs", mobs);

      if (mobs.Count > 0)
      {
        // Checks the tiles to the left, right, +y and -y of each mob in turn. It stops at the
        // first tile that is passable for a villager and not blocked for training.
        for (int i = 0; i < mobs.Count && foundMob == false; i++)
        {
          FTile t = FApp.World.GetTileFromPoint(new FPoint2(mobs[i].CurrentTile.Point.x - 1, mobs[i].CurrentTile.Point.y));
          if(t != null && t.IsPassableFor(unit) == true && t.ContainsItemsThatPreventTraining(false, null) == false)
          {
            to = t.Point.ToVector3(0.5f);
            foundMob = true;
            break;
          }

          t = FApp.World.GetTileFromPoint(new FPoint2(mobs[i].CurrentTile.Point.x + 1, mobs[i].CurrentTile.Point.y));
          if(t != null && t.IsPassableFor(unit) == true && t.ContainsItemsThatPreventTraining(false, null) == false)
          {
            to = t.Point.ToVector3(0.5f);
            foundMob = true;
            break;
          }

          t = FApp.World.GetTileFromPoint(new FPoint2(mobs[i].CurrentTile.Point.x, mobs[i].CurrentTile.Point.y + 1));
          if(t != null && t.IsPassableFor(unit) == true && t.ContainsItemsThatPreventTraining(false, null) == false)
          {
            to = t.Point.ToVector3(0.5f);
            foundMob = true;
            break;
          }

          t = FApp.World.GetTileFromPoint(new FPoint2(mobs[i].CurrentTile.Point.x, mobs[i].CurrentTile.Point.y - 1));
          if(t != null && t.IsPassableFor(unit) == true && t.ContainsItemsThatPreventTraining(false, null) == false)
          {
            to = t.Point.ToVector3(0.5f);
            foundMob = true;
            break;
          }
        }
      }
    }

    if(foundMob == false)
    {
      // With no suitable mob tile, a fixed board coordinate is chosen by TeachTrainIndex. Any
      // other index leaves the target at zero.
      switch(FApp.World.TeachTrainIndex)
      {
        case 0://2.5, 3.5
          to = new Vector2(2.5f, 3.5f);
          break;
        case 1://0.5, 4.5
          to = new Vector2(0.5f, 4.5f);
          break;
        case 2://1.5, 7.5
          to = new Vector2(1.5f, 7.5f);
          break;
        case 3://3.5, 7.5
          to = new Vector2(3.5f, 7.5f);
          break;
        case 4://6.5, 7.5
          to = new Vector2(6.5f, 7.5f);
          break;
      }
    }

    Vector3 stemp = FApp.World.GetScreenPosition(to);
    FApp.HUD.PageGame.TeachTapAndSwipe(from, from, stemp, 0.3f);
    mTeachingTrain = true;

    return true;
  }

  protected bool StartTeachingTapTap()
  {
    if(FApp.World == null)
    {
      return false;
    }

    if(FApp.World.TeachTapTap == false)
    {
      return false;
    }

    FItem item1 = FApp.World.GetItemByTriggerName(FApp.World.TeachTapTapTarget1);
    FItem item2 = FApp.World.GetItemByTriggerName(FApp.World.TeachTapTapTarget2);
    
    if(item1 == null || item1.Node == null || item2 == null || item2.Node == null)
    {
      return false;
    }
    Vector2 target1 = item1.Node.LocalToGlobal(Vector2.zero);
    Vector2 target2 = item2.Node.LocalToGlobal(Vector2.zero);

    FApp.HUD.PageGame.TeachTapTap(target1, target2);
    mTeachingTapTap = true;

    return true;
  }

  protected bool StartTeachingPower()
  {
    if (FApp.World == null)
    {
      return false;
    }

    if (FApp.World.TeachPower == false)
    {
      return false;
    }

    FItem item = FApp.World.GetItemByTriggerName(FApp.World.TeachPowerTarget1);
    if(item == null || item.Node == null)
    {
      return false;
    }

    FItem item2 = FApp.World.GetItemByTriggerName(FApp.World.TeachPowerTarget2);
    if(item2 == null || item2.Node == null)
    {
      return false;
    }

    Vector2 target;
    // Points at the first target until it is selected, then at the second, so the gesture follows
    // the player through the two steps.
    if(item.Selected == false)
    {
      target = item.Node.LocalToGlobal(Vector2.zero);
    }
    else
    {
      target = item2.Node.LocalToGlobal(Vector2.zero);
    }
    FApp.HUD.PageGame.TeachTap(target, true);
    mTeachingPower = true;

    return true;
  }

  /// <summary>
  /// Clears only this player's teaching flags. Nothing here tells the HUD to hide a gesture already
  /// shown.
  /// </summary>
  public override void StopTeaching()
  {
    if (mTeachingMatch == true)
    {
      mTeachingMatch = false;
    }

    if (mTeachingMove == true)
    {
      mTeachingMove = false;
    }

    if (mTeachingTrain == true)
    {
      mTeachingTrain = false;
    }

    if (mTeachingTapTap == true)
    {
      mTeachingTapTap = false;
    }

    if (mTeachingPower == true)
    {
      mTeachingPower = false;
    }
  }
#endregion Core

  #region Hints
  /// <summary>
  /// Clears any active match hint and the stored move, and restarts the hint timer. The delay is
  /// either reset to the smaller of the world and player-data values (world 10 and player 6 gives
  /// 6) or shortened by one with a floor of cMinimumHintDelay (4 becomes 3, and 3 stays 3).
  /// </summary>
  public override void ResetHints(bool resetDelay, bool decrementDelay)
  {
    StopHints();

    HintTime = 0.0f;

    mMatchHintItems.Clear();
    mMatchHintMoveItem = null;

    if (resetDelay == true)
    {
      CurrentHintDelay = FApp.World.HintDelay;

      //check with player data
      if (CurrentHintDelay > FApp.PlayerData.HintDelay)
      {
        CurrentHintDelay = FApp.PlayerData.HintDelay;
      }

    }
    else if (decrementDelay == true)
    {
      CurrentHintDelay--;
      if (CurrentHintDelay < cMinimumHintDelay)
      {
        CurrentHintDelay = cMinimumHintDelay;
      }
    }

    mHintingMatch = false;
  }

  /// <summary>
  /// Uses the stored move if one exists; otherwise it recomputes the move, trying the desired hint
  /// key before any key. With no move at all it shuffles and returns false.
  /// </summary>
  public override bool StartMatchHint()
  {
    if (FApp.World.HintMatching == false)
    {
      return false;
    }

    //mMatchHintItems and mMatchHintMoveItem need to be calculated
    if (mMatchHintItems.Count <= 0
    || mMatchHintMoveItem == null)
    {
      mMatchHintItems.Clear();

      if(FUtil.Valid(FApp.World.DesiredHintKey) == true)
      {
        FApp.World.RequiredMatchKey = FApp.World.DesiredHintKey;
        mMatchHintMoveItem = FApp.World.HasAnyMoves(mMatchHintItems, out mMatchHintMoveItem2);
        FApp.World.RequiredMatchKey = string.Empty;
      }
      
      if (mMatchHintItems.Count <= 0
        || mMatchHintMoveItem == null)
      {
        mMatchHintMoveItem = FApp.World.HasAnyMoves(mMatchHintItems, out mMatchHintMoveItem2);
      }

      if (mMatchHintItems.Count <= 0
      || mMatchHintMoveItem == null)
      {
        NoMovesDetected();
        return false;
      }
    }

    // Clears hints elsewhere in the world before marking this move's items, so only one set of
    // items is highlighted.
    FApp.World.StopHints();

    //set all matchHintItemKeys to hinting
    for (int i = 0; i < mMatchHintItems.Count; i++)
    {
      mMatchHintItems[i].StartHint();
    }

    mHintingMatch = true;
    return true;
  }

  /// <summary>
  /// Only acts while a match hint is active. Calling it repeatedly, or before any hint, does
  /// nothing.
  /// </summary>
  public override void StopHints()
  {
    //stops match hints
    if (mMatchHintItems != null && mHintingMatch == true)
    {
      for (int i = 0; i < mMatchHintItems.Count; i++)
      {
        mMatchHintItems[i].StopHint();
      }
      mHintingMatch = false;
    }
  }
  #endregion Hints

  #region Events
  public override void NotifyAgeUpDialogClosed()
  {
    if (mState == HumanStates.WaitForAgeUp)
    {
      // Returns to the interrupted state if there is one and automatic powers have not yet run;
      // otherwise the turn ends.
      if (mStateBeforeAgeUp == HumanStates.None
          || mHasAutoPowered == true)
      {
        SetState(HumanStates.Done);
      }
      else
      {
        SetState(mStateBeforeAgeUp);
        mStateBeforeAgeUp = HumanStates.None;
      }
    }
  }
  #endregion Events

  #region Update
  /// <summary>
  /// Runs each state's entry side effects before storing the state. Entering WaitForAgeUp may
  /// instead jump straight to another state.
  /// </summary>
  protected void SetState(HumanStates newState)
  {
    switch (newState)
    {
      case HumanStates.WaitForStart:
        break;
      case HumanStates.WaitForMove:
        FApp.World.CheckObjectives(true, false, false);
        break;
      case HumanStates.WaitForMatch:
        // States where the board is resolving clear hints and tutorial gestures and request a
        // resource display refresh.
        StopTeaching();
        StopHints();

        FApp.HUD.PageGame.UpdateResources = true;
        FApp.World.ClearRandomKeyForLevel();
        break;
      case HumanStates.WaitForWildcard:
        StopTeaching();
        StopHints();

        FApp.HUD.PageGame.UpdateResources = true;
        break;
      case HumanStates.WaitForPowers:
        StopTeaching();
        StopHints();

        FApp.HUD.PageGame.UpdateResources = true;
        break;
      case HumanStates.WaitForConsumables:
        StopTeaching();
        StopHints();

        FApp.HUD.PageGame.UpdateResources = true;
        break;
      case HumanStates.WaitForAutoPowers:
        FApp.World.CheckObjectives(true, false, false);

        mHasAutoPowered = true;
        DoAutomaticPowers();
        break;
      case HumanStates.WaitForAgeUp:
        ShowAgeUp = false;
        // When SyncAge returns false, the state moves straight on with no dialog. The early return
        // keeps mState from being overwritten with WaitForAgeUp after the nested SetState has
        // already set the real next state.
        if(FApp.HUD.PageGame.SyncAge() == false)
        {
          if(mHasAutoPowered == true)
          {
            SetState(HumanStates.Done);
          }
          else if(mStateBeforeAgeUp != HumanStates.None)
          {
            SetState(mStateBeforeAgeUp);
            mStateBeforeAgeUp = HumanStates.None;
          }
          else
          {
            SetState(HumanStates.WaitForAutoPowers);
          }
          return;
        }
        break;
      case HumanStates.Done:
        // Ending the turn spends one "Turns" resource. IncrementTurnPlayer then hands play to the
        // next player.
        mResources.AdjustAmount("Turns", -1);
        OnTurn = false;
        FApp.World.IncrementTurnPlayer = true;
        FApp.HUD.PageGame.UpdateResources = true;
        break;
    }

    mState = newState;
  }

  public override void Update(float deltaTime)
  {
    base.Update(deltaTime);

    if (OnTurn == false
    || FApp.World == null)
    {
      return;
    }

    TurnTime += deltaTime;

    // Hint and teaching timers advance only while the game page is on top, so time spent in other
    // pages or dialogs does not count toward the delays.
    if (FApp.HUD.PageGame.IsTopPage == true)
    {
      HintTime += deltaTime;
      TeachingTime += deltaTime;
    }

    // While UpdateDelayTimer is positive, or items are still settling, the timers keep running but
    // no state logic executes.
    UpdateDelayTimer -= deltaTime;
    if (UpdateDelayTimer > 0.0f)
    {
      return;
    }

    if(FApp.World.WaitingOnItems)
    {
      return;
    }

    switch (mState)
    {
      case HumanStates.WaitForStart:
        StartRealTurn();
        break;
      case HumanStates.WaitForMove:
        if (TeachingTime > CurrentTeachingDelay
        && IsTeaching == false 
        && FApp.HUD.PageGame.NumberPopupsOpen <= 0)
        {
          // ResetTeaching restarts TeachingTime even if StartTeaching finds nothing to show, so
          // the next attempt waits another full delay.
          ResetTeaching();
          StartTeaching();
        }
      
        if(HintTime > CurrentHintDelay)
        {
          if (FApp.PlayerData.ManualHints == false
          || FApp.World.ForceAutomaticHints == true)
          {
            // ResetHints(false, true) restarts HintTime and shortens the delay. With a delay of 6,
            // hints come after more than 6, then 5, then 4, then 3 seconds of idling, and stay at
            // 3.
            ResetHints(false, true);
            StartMatchHint();
          }
        }

        if(ShowAgeUp == true
        && FApp.World.GameOver == false && FApp.World.QueuedOver == false)
        {
          mStateBeforeAgeUp = HumanStates.WaitForMove;
          SetState(HumanStates.WaitForAgeUp);
        }
        break;
      case HumanStates.WaitForMatch:
        if (FApp.World.MatchManager.Done == true)
        {
          // After matches settle: show a pending age-up first. Otherwise end the turn if auto
          // powers already ran, run them if the player has moved, or return to waiting for a move
          // (for example, after a cascade at turn start).
          if (ShowAgeUp == true
          && FApp.World.GameOver == false && FApp.World.QueuedOver == false)
          {
            mStateBeforeAgeUp = HumanStates.WaitForMatch;
            SetState(HumanStates.WaitForAgeUp);
          }
          else if (mHasAutoPowered == true)
          {
            SetState(HumanStates.Done);
          }
          else if (mHasMoved == true)
          {
            SetState(HumanStates.WaitForAutoPowers);
          }
          else
          {
            SetState(HumanStates.WaitForMove);
          }
        }
        break;
      case HumanStates.WaitForWildcard:
        if (FApp.World.MatchManager.Done == true)
        {
          SetState(HumanStates.WaitForMove);
        }
        break;
      case HumanStates.WaitForPowers:
        // Waits until every manual power has finished and the destroy queue is empty. It then
        // resolves any resulting matches before deciding the next state.
        if(HasUnitsWithManualPowersActive() == true)
        {
          return;
        }

        if(FApp.World.DestroyQueueHasItems == true)
        {
          return;
        }

        // The board has changed, so the stored hint move is discarded and the full delay restored.
        ResetHints(true, false);

        if (FApp.World.HasMatches() == true
        || FApp.World.HasEmptyFillableTiles() == true)
        {
          if (FApp.World.MatchManager.Start() == true)
          {
            SetState(HumanStates.WaitForMatch);
            return;
          }
        }

        if (mHasMoved == true)
        {
          SetState(HumanStates.WaitForAutoPowers);
        }
        else
        {
          SetState(HumanStates.WaitForMove);
        }
        break;
      case HumanStates.WaitForConsumables:
        if(FApp.World.HasActiveConsumables() == true)
        {
          return;
        }

        if(FApp.World.DestroyQueueHasItems == true)
        {
          return;
        }

        ResetHints(true, false);

        if (FApp.World.HasMatches() == true
        || FApp.World.HasEmptyFillableTiles() == true)
        {
          if (FApp.World.MatchManager.Start() == true)
          {
            SetState(HumanStates.WaitForMatch);
            return;
          }
        }

        if (mHasMoved == true)
        {
          SetState(HumanStates.WaitForAutoPowers);
        }
        else
        {
          SetState(HumanStates.WaitForMove);
        }
        break;
      case HumanStates.WaitForAutoPowers:
        // Automatic powers started on entering this state. Any matches they cause are resolved,
        // and each WaitForMatch pass returns here through Done since mHasAutoPowered is now set.
        if(FApp.World.DestroyQueueHasItems == true)
        {
          return;
        }

        if (FApp.World.HasMatches() == true
        || FApp.World.HasEmptyFillableTiles() == true)
        {
          if (FApp.World.MatchManager.Start() == true)
          {
            SetState(HumanStates.WaitForMatch);
            return;
          }
        }

        // Here mStateBeforeAgeUp is None, so closing the dialog leads to Done.
        if (ShowAgeUp == true
        && FApp.World.GameOver == false && FApp.World.QueuedOver == false)
        {
          SetState(HumanStates.WaitForAgeUp);
        }
        else
        {
          SetState(HumanStates.Done);
        }
        break;
      case HumanStates.Done:
        break;
    }
  }
  #endregion Update

  #region Resources
  public override void AdjustResourceAmount(int id, int amount)
  {
    base.AdjustResourceAmount(id, amount);
    // Any resource change by this player flags the HUD to redraw resources.
    FApp.HUD.PageGame.UpdateResources = true;
  }
  #endregion Resources

  #region AbilityLogic
  public override void DoAutomaticPowers()
  {
      for (int i = 0; i < mUnits.Count; i++)
      {
        mUnits[i].UseAutomaticPower();
      }
  }
  #endregion AbilityLogic

  #region Powers
  public override void WaitForMatch()
  {
    if (OnTurn == false)
    {
      return;
    }

    // A completed move marks the turn as moved, which routes the end of match resolution to
    // automatic powers. It also clears a forced selection and restores the minimum match count of
    // 3.
    mHasMoved = true;
    mMovedUnit = null;

    if(FUtil.Valid(FApp.World.ForcedSelectionItem))
    {
      FApp.World.ForcedSelectionItem = string.Empty;
    }

    if(FApp.World.MinimumMatchCount != 3)
    {
      FApp.World.MinimumMatchCount = 3;
    }

    SetState(HumanStates.WaitForMatch);
  }

  public override void WaitForWildcard()
  {
    if (OnTurn == false)
    {
      return;
    }

    SetState(HumanStates.WaitForWildcard);
  }

  public override void WaitForPowers(FUnit unit)
  {
    if (OnTurn == false)
    {
      return;
    }

    // Powers and consumables are accepted only while waiting for a move. Calls made during
    // resolution are ignored.
    if (mState != HumanStates.WaitForMove)
    {
      return;
    }

    SetState(HumanStates.WaitForPowers);
  }

  public override void WaitForConsumables()
  {
    if (OnTurn == false)
    {
      return;
    }

    if (mState != HumanStates.WaitForMove)
    {
      return;
    }

    SetState(HumanStates.WaitForConsumables);
  }

  public override void WaitForPrizeBox()
  {
    if (OnTurn == false)
    {
      return;
    }

    SetState(HumanStates.WaitForMatch);
  }

  public override void WaitForTeachOffFill()
  {
    if (OnTurn == false)
    {
      return;
    }

    SetState(HumanStates.WaitForMatch);
  }
  #endregion Powers

  #region Training
  public override bool CanTrain(FItemType it)
  {
    if (it == null)
    {
      return false;
    }

    // The team restriction applies only when the type asks for it and the team list is non-empty.
    // An empty list allows any type.
    if (it.ValidTeamMemberCheck == true
        && mTeamMembers.Count > 0
        && mTeamMembers.Contains(it) == false)
    {
      return false;
    }

    if(mResources.CanPayAmount(it.Cost) == false)
    {
      return false;
    }

    return true;
  }

  public override FItem Train(FItemType it, FPoint2 point)
  {
    if (it == null)
    {
      return null;
    }

    if (CanTrain(it) == false)
    {
      return null;
    }

    // CanTrain only checks that the cost is affordable. Payment can still fail, and it happens
    // before spawning, so a null result from SpawnItem comes after the cost is already paid.
    if(mResources.PayAmount(it.Cost) == false)
    {
      return null;
    }

    FApp.HUD.PageGame.UnblockResourceSync(it.Cost);
    FApp.HUD.PageGame.UpdateResources = true;

    float spawnDelay = 0.1f;
    float spawnTime = 0.2f;
    FItem train = FApp.World.SpawnItem(point, it.Name, spawnDelay, spawnTime, true);
    if (train == null)
    {
      return null;
    }

    FGoogleAnalytics.TrackEvent("Train", it.Name, string.Empty, 0);
    FFlurry.LogEvent("Train_" + it.Name);
    mTrainCount++;

    // The hint move is rechecked after the spawn delay plus the spawn time (0.1 + 0.2 = 0.3
    // seconds), once the new unit is on the board. CheckHasMoves may then shuffle if no move
    // remains.
    float waitTime = spawnDelay + spawnTime;

    FNodeActionSequence sequence = new FNodeActionSequence(
      new FNodeActionDelay(waitTime),
      new FNodeActionCallMethod(CheckHasMoves, true)
      );
    train.Node.AddAction(sequence);

    return train;
  }
  #endregion Training
}
