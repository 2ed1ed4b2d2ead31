/*
 * Drives a board mob from the behavior list of its item type. Each turn DoSomething first
 * refreshes the current target through FindTarget, counts down the spawn timer, and then runs the
 * Move, AutomaticPower and Spawn entries in list order. A successful entry marked StopAction puts
 * the mob to sleep and ends the turn. Targeting tries, in order, a Lure on the map, the existing
 * target if it is still in range, the weakest valid target in range, and finally the first items
 * found along the mob's row and column. Moving either swaps with a neighbouring item or steps into
 * an empty tile, and the last successful direction is saved and restored with the rest of the item
 * state.
 */
using System.Collections.Generic;
using UnityEngine;

public class FMob : FUnit
{
    /// <summary>
    /// Direction of the last successful move, read by the Last direction. It is None until a move
    /// succeeds and is set back to None when a swap fails.
    /// </summary>
    protected FBehaviorEntry.Directions mLastMoveDirection;

    /// <summary>
    /// Scratch lists reused by FindTarget and DoMove. Each is cleared before it is filled, so its
    /// contents only hold during a single call.
    /// </summary>
    protected List<FItem> mTempFindTargetItems = new List<FItem>();
    protected List<FItem> mTempFindTargetItems2 = new List<FItem>();
    protected List<FItem> mTempItems = new List<FItem>();

    public FMob()
    {
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    /// <summary>
    /// When the base type change succeeds, SpawnTimer is seeded from the InitialDelay of Spawn
    /// behaviors. If there are several Spawn entries, the loop overwrites the timer each time, so
    /// the last entry's delay is the one kept.
    /// </summary>
    public override bool SetType(FItemType newType, FPlayer owner)
    {
        if (!base.SetType(newType, owner))
        {
            return false;
        }

        List<FBehaviorEntry> behaviors = Type.Behaviors;
        if (behaviors != null)
        {
            for (int i = 0; i < behaviors.Count; i++)
            {
                FBehaviorEntry.Actions action = behaviors[i].Action;
                if (action != FBehaviorEntry.Actions.Spawn)
                {
                    continue;
                }

                SpawnTimer = behaviors[i].InitialDelay;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns true only when an entry both succeeded and has StopAction set. A turn in which
    /// behaviors ran without stopping still returns false.
    /// </summary>
    public override bool DoSomething()
    {
        if (!Type.HasBehaviors)
        {
            return false;
        }

        if (Sleeping || Stunned || Locked)
        {
            return false;
        }

        // Runs before the behaviors so that the Target direction in DoMove and ShowTarget use an
        // up-to-date mCurrentTargetID. The return value is ignored.
        FindTarget();
        // The timer goes down once per turn until it reaches zero. After a spawn with Frequency 3,
        // the next turns take it 3→2 (blocked), 2→1 (blocked), then 1→0, and on that turn DoSpawn
        // sees 0 and may spawn again.
        if (SpawnTimer > 0)
        {
            SpawnTimer--;
        }

        List<FBehaviorEntry> behaviors = Type.Behaviors;
        bool r = false;
        for (int i = 0; i < behaviors.Count; i++)
        {
            switch (behaviors[i].Action)
            {
                case FBehaviorEntry.Actions.Move:
                    r = DoMove(behaviors[i]);
                    break;

                case FBehaviorEntry.Actions.AutomaticPower:
                    r = DoAutomaticPower(behaviors[i]);
                    break;

                case FBehaviorEntry.Actions.Spawn:
                    r = DoSpawn(behaviors[i]);
                    break;
            }

            if (r && behaviors[i].StopAction)
            {
                GoToSleep();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Needs both a power for the given mode and a tool type for that power. If either is missing
    /// it returns false and leaves mCurrentTargetID unchanged.
    /// </summary>
    public override bool FindTarget(FPowerEntry.Modes mode = FPowerEntry.Modes.Automatic)
    {
        FPowerEntry power = mType.GetPower(mode);
        if (power == null)
        {
            return false;
        }

        FItemType toolType = power.GetToolType(this);
        if (toolType == null)
        {
            return false;
        }

        //check for lures
        if (FApp.World.GetAbstractItemActiveCount("Lure") > 0)
        {
            mTempFindTargetItems.Clear();
            FApp.World.GetMapItems("Lure", mTempFindTargetItems);
            if (mTempFindTargetItems.Count > 0)
            {
                // A Lure overrides every other rule. The first Lure listed is taken, with no range
                // or lock check.
                mCurrentTargetID = mTempFindTargetItems[0].ID;
                return true;
            }
        }

        //check if current target still exists and is in range
        if (mCurrentTargetID >= 0)
        {
            // The current target is kept only if it still exists, is not locked, and is within the
            // tool's MaximumRange. Otherwise the ID is cleared to -1 before a new search.
            FItem current = FApp.World.GetItemByID(mCurrentTargetID);
            if (current != null && !current.Locked)
            {
                float dist = DistanceToItemFloat(current);
                if (dist <= toolType.MaximumRange)
                {
                    return true;
                }
            }

            mCurrentTargetID = -1;
        }

        //otherwise, let's choose a new one
        //get all tiles within our range that have valid targets
        mTempFindTargetItems.Clear();
        FindValidTargets(power, mTempFindTargetItems);
        // PickBestTarget returns -1 when FindValidTargets found nothing, and in that case the
        // search falls through to the row and column scan.
        mCurrentTargetID = PickBestTarget(mTempFindTargetItems);
        if (mCurrentTargetID >= 0)
        {
            return true;
        }

        //didn't find a target within range, so let's see if we have items in the same row/coumn
        mTempFindTargetItems.Clear();
        mTempFindTargetItems2.Clear();

        // From each of the four line scans, only the first item returned is kept, giving at most
        // four candidates. If none is found, mCurrentTargetID stays -1 and the method returns
        // false.
        FApp.World.GetColumnItems(power.ItemType, CurrentTile.Point, mTempFindTargetItems, false, true); //check up column
        if (mTempFindTargetItems.Count > 0)
        {
            mTempFindTargetItems2.Add(mTempFindTargetItems[0]);
        }

        mTempFindTargetItems.Clear();
        FApp.World.GetRowItems(power.ItemType, CurrentTile.Point, mTempFindTargetItems, false, true); //check left row
        if (mTempFindTargetItems.Count > 0)
        {
            mTempFindTargetItems2.Add(mTempFindTargetItems[0]);
        }

        mTempFindTargetItems.Clear();
        FApp.World.GetRowItems(power.ItemType, CurrentTile.Point, mTempFindTargetItems, true, false); //check right row
        if (mTempFindTargetItems.Count > 0)
        {
            mTempFindTargetItems2.Add(mTempFindTargetItems[0]);
        }

        mTempFindTargetItems.Clear();
        FApp.World.GetColumnItems(power.ItemType, CurrentTile.Point, mTempFindTargetItems, true, false); //check down column
        if (mTempFindTargetItems.Count > 0)
        {
            mTempFindTargetItems2.Add(mTempFindTargetItems[0]);
        }

        mCurrentTargetID = PickBestTarget(mTempFindTargetItems2);
        if (mCurrentTargetID < 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Tracks two minimums in one pass: the lowest hitpoints overall and the lowest among items
    /// whose CanAttack is true. The attacking one wins if it exists. Example: A (hp 5, cannot
    /// attack), B (hp 8, can attack), C (hp 3, cannot attack) gives B's ID. Ties keep the earlier
    /// item because the comparison is a strict less-than.
    /// </summary>
    protected int PickBestTarget(List<FItem> items)
    {
        if (items == null || items.Count <= 0)
        {
            return -1;
        }

        int lowestHpPriority = -1;
        int lowestHpPriorityID = -1;

        int lowestHp = -1;
        int lowestHpID = -1;

        for (int i = 0; i < items.Count; i++)
        {
            if (lowestHpID < 0 || items[i].Hitpoints < lowestHp)
            {
                lowestHp = items[i].Hitpoints;
                lowestHpID = items[i].ID;
            }

            if (items[i].CanAttack())
            {
                if (lowestHpPriorityID < 0 || items[i].Hitpoints < lowestHpPriority)
                {
                    lowestHpPriority = items[i].Hitpoints;
                    lowestHpPriorityID = items[i].ID;
                }
            }
        }

        if (lowestHpPriorityID >= 0)
        {
            return lowestHpPriorityID;
        }

        return lowestHpID;
    }

    /// <summary>
    /// Up is y+1 and Down is y-1. Any picks one of the four neighbours at random. Last resolves the
    /// stored direction, and since that is only ever Up, Down, Left, Right or None, the recursion
    /// goes at most one level deep. Target, TargetType and None give null.
    /// </summary>
    protected FTile GetTileByBehaviorDirection(FBehaviorEntry.Directions d)
    {
        int cX = CurrentTile.Point.x;
        int cY = CurrentTile.Point.y;
        switch (d)
        {
            case FBehaviorEntry.Directions.Up:
                return FApp.World.TileMap.GetTile(cX, cY + 1);
            case FBehaviorEntry.Directions.Down:
                return FApp.World.TileMap.GetTile(cX, cY - 1);
            case FBehaviorEntry.Directions.Left:
                return FApp.World.TileMap.GetTile(cX - 1, cY);
            case FBehaviorEntry.Directions.Right:
                return FApp.World.TileMap.GetTile(cX + 1, cY);
            case FBehaviorEntry.Directions.Any:
                // RangeIntExclusive(0, 4) selects among the four cases below, and the null after
                // the switch is only reached for a value outside them.
                int rand = FApp.World.Random.RangeIntExclusive(0, 4);
                switch (rand)
                {
                    case 0:
                        return FApp.World.TileMap.GetTile(cX, cY + 1);
                    case 1:
                        return FApp.World.TileMap.GetTile(cX, cY - 1);
                    case 2:
                        return FApp.World.TileMap.GetTile(cX - 1, cY);
                    case 3:
                        return FApp.World.TileMap.GetTile(cX + 1, cY);
                }

                return null;
            case FBehaviorEntry.Directions.Last:
                if (mLastMoveDirection == FBehaviorEntry.Directions.None)
                {
                    return null;
                }

                return GetTileByBehaviorDirection(mLastMoveDirection);
            case FBehaviorEntry.Directions.CurrentTile:
                return FApp.World.TileMap.GetTile(cX, cY);
        }

        return null;
    }

    /// <summary>
    /// Returns null when there is no tile, otherwise whatever GetItem gives for that tile, which
    /// may itself be null for an empty tile.
    /// </summary>
    protected FItem GetItemOnTileByBehaviorDirection(FBehaviorEntry.Directions d)
    {
        FTile t = GetTileByBehaviorDirection(d);
        if (t == null)
        {
            return null;
        }

        return t.GetItem();
    }


    /// <summary>
    /// Direction from a toward b. Only y is compared when both share a column; otherwise only x is
    /// compared, so a diagonal offset reads as Left or Right. Example: a at (2,2) and b at (3,5)
    /// gives Right. The same tile, or a missing tile, gives None.
    /// </summary>
    protected FBehaviorEntry.Directions GetBehaviorDirection(FItem a, FItem b)
    {
        if (a.CurrentTile == null || b.CurrentTile == null)
        {
            return FBehaviorEntry.Directions.None;
        }

        if (a.CurrentTile.Point.x == b.CurrentTile.Point.x)
        {
            if (a.CurrentTile.Point.y < b.CurrentTile.Point.y)
            {
                return FBehaviorEntry.Directions.Up;
            }

            if (a.CurrentTile.Point.y > b.CurrentTile.Point.y)
            {
                return FBehaviorEntry.Directions.Down;
            }
        }
        else
        {
            if (a.CurrentTile.Point.x < b.CurrentTile.Point.x)
            {
                return FBehaviorEntry.Directions.Right;
            }

            if (a.CurrentTile.Point.x > b.CurrentTile.Point.x)
            {
                return FBehaviorEntry.Directions.Left;
            }
        }

        return FBehaviorEntry.Directions.None;
    }

    /// <summary>
    /// Collects possible swap partners in mTempItems, filters them, then either steps into the
    /// empty tile in reqDirection or swaps with a randomly chosen surviving partner. Returns true
    /// only when a swap was started.
    /// </summary>
    protected bool DoMove(FBehaviorEntry behavior)
    {
        if (behavior == null)
        {
            return false;
        }

        if (!Alive)
        {
            return false;
        }

        mTempItems.Clear();

        FItem swapItem = null;
        FBehaviorEntry.Directions reqDirection = FBehaviorEntry.Directions.None;

        switch (behavior.Direction)
        {
            case FBehaviorEntry.Directions.Up:
            case FBehaviorEntry.Directions.Down:
            case FBehaviorEntry.Directions.Left:
            case FBehaviorEntry.Directions.Right:
                swapItem = GetItemOnTileByBehaviorDirection(behavior.Direction);
                if (swapItem != null)
                {
                    mTempItems.Add(swapItem);
                }

                reqDirection = behavior.Direction;
                break;

            case FBehaviorEntry.Directions.Any:
            {
                // Any gathers every neighbour and leaves reqDirection at None. If every neighbour
                // is then filtered out, the empty-tile step finds no tile and the move fails.
                FApp.World.GetNeighborItems(string.Empty, CurrentTile.Point, mTempItems, false);
                break;
            }

            case FBehaviorEntry.Directions.Last:
                if (mLastMoveDirection == FBehaviorEntry.Directions.None)
                {
                    return false;
                }

                swapItem = GetItemOnTileByBehaviorDirection(mLastMoveDirection);
                if (swapItem != null)
                {
                    mTempItems.Add(swapItem);
                }

                reqDirection = mLastMoveDirection;
                break;

            case FBehaviorEntry.Directions.Target:
            {
                FItem target = FApp.World.GetItemByID(mCurrentTargetID);
                if (target == null || target.CurrentTile == null || CurrentTile == null || target.Locked)
                {
                    return false;
                }

                // Below is checked first, then right, then left, and anything else counts as Up,
                // including a target above or on the same tile. Example: mob at (4,4) and target
                // at (6,2) gives Down, even though the target is also to the right.
                if (target.CurrentTile.Point.y < CurrentTile.Point.y)
                {
                    reqDirection = FBehaviorEntry.Directions.Down;
                }
                else if (target.CurrentTile.Point.x > CurrentTile.Point.x)
                {
                    reqDirection = FBehaviorEntry.Directions.Right;
                }
                else if (target.CurrentTile.Point.x < CurrentTile.Point.x)
                {
                    reqDirection = FBehaviorEntry.Directions.Left;
                }
                else
                {
                    reqDirection = FBehaviorEntry.Directions.Up;
                }

                swapItem = GetItemOnTileByBehaviorDirection(reqDirection);
                if (swapItem != null)
                {
                    mTempItems.Add(swapItem);
                }

                break;
            }

            case FBehaviorEntry.Directions.TargetType:
            {
                // Replaces the target chosen by FindTarget with the first map item of
                // behavior.ItemType, or -1 if there is none. This choice then holds for ShowTarget
                // and for the rest of the turn.
                mCurrentTargetID = -1;
                if (FApp.World.GetAbstractItemActiveCount(behavior.ItemType) > 0)
                {
                    mTempFindTargetItems.Clear();
                    FApp.World.GetMapItems(behavior.ItemType, mTempFindTargetItems);
                    if (mTempFindTargetItems.Count > 0)
                    {
                        mCurrentTargetID = mTempFindTargetItems[0].ID;
                    }
                }

                if (mCurrentTargetID < 0)
                {
                    return false;
                }

                FItem target = FApp.World.GetItemByID(mCurrentTargetID);
                if (target == null || target.CurrentTile == null || CurrentTile == null)
                {
                    return false;
                }

                if (target.CurrentTile.Point.y < CurrentTile.Point.y)
                {
                    reqDirection = FBehaviorEntry.Directions.Down;
                }
                else if (target.CurrentTile.Point.x > CurrentTile.Point.x)
                {
                    reqDirection = FBehaviorEntry.Directions.Right;
                }
                else if (target.CurrentTile.Point.x < CurrentTile.Point.x)
                {
                    reqDirection = FBehaviorEntry.Directions.Left;
                }
                else
                {
                    reqDirection = FBehaviorEntry.Directions.Up;
                }

                swapItem = GetItemOnTileByBehaviorDirection(reqDirection);
                if (swapItem != null)
                {
                    mTempItems.Add(swapItem);
                }

                break;
            }

            default:
                return false;
        }

        // A candidate is removed when either side cannot pass onto the other's tile, when it
        // cannot move or is dead, or when it belongs to this mob's player or to a human player and
        // is not Eggs. Each i-- after RemoveAt keeps the loop from skipping the next item.
        for (int i = 0; i < mTempItems.Count; i++)
        {
            FTile t = mTempItems[i].CurrentTile;
            if (!t.IsPassableFor(this) || !CurrentTile.IsPassableFor(mTempItems[i]))
            {
                mTempItems.RemoveAt(i);
                i--;
                continue;
            }

            if (!mTempItems[i].CanMove || !mTempItems[i].Alive)
            {
                mTempItems.RemoveAt(i);
                i--;
                continue;
            }

            if (mTempItems[i].Player == Player || mTempItems[i].Player.IsHuman)
            {
                if (!mTempItems[i].IsType("Eggs"))
                {
                    mTempItems.RemoveAt(i);
                    i--;
                }
            }
        }

        // With no partner left, the mob only moves into a tile that exists and is empty, swapping
        // with nothing.
        if (mTempItems.Count <= 0)
        {
            FTile t = GetTileByBehaviorDirection(reqDirection);
            if (t == null)
            {
                return false;
            }

            if (t.GetItem() != null)
            {
                return false;
            }

            if (!FApp.World.DoSwap(this, null, t, FApp.World.SwapTime))
            {
                return false;
            }

            // The direction is recorded only after DoSwap has accepted the move.
            mLastMoveDirection = reqDirection;
            ShowTarget(0.5f);
            if (!string.IsNullOrEmpty(behavior.Sound))
            {
                FApp.SoundManager.PlaySoundSet(behavior.Sound);
            }

            return true;
        }

        // Picks uniformly among the remaining partners.
        int rand = FApp.World.Random.RangeIntExclusive(0, mTempItems.Count);
        FItem swapWith = mTempItems[rand];
        FTile tile = swapWith.CurrentTile;
        // TransformGas counts the eat first. Eggs are killed and replaced by a GasGoldOre spawned
        // on the same tile, which becomes the swap partner. Any other item becomes the default
        // type named "Gas" plus its type name, if such a type exists, and is otherwise left
        // unchanged.
        if (behavior.TransformGas)
        {
            FApp.World.IncrementTootsEats(swapWith);
            if (swapWith.IsType("Eggs"))
            {
                swapWith.Kill();
                swapWith = FApp.World.SpawnItem(tile.Point, "GasGoldOre", 0, 0, true);
            }
            else
            {
                string gasType = "Gas" + swapWith.Type.Name;
                FItemType gasActualType = FApp.ItemTypeManager.GetDefaultType(gasType);
                if (gasActualType != null)
                {
                    FApp.World.TransformItem(swapWith, gasActualType);
                }
            }
        }

        if (swapWith != null)
        {
            // The direction is computed from the two items' tiles before the swap call and is
            // reset to None below if the swap is refused.
            mLastMoveDirection = GetBehaviorDirection(this, swapWith);
        }

        if (!FApp.World.DoSwap(this, swapWith, tile, FApp.World.SwapTime))
        {
            mLastMoveDirection = FBehaviorEntry.Directions.None;
            return false;
        }

        ShowTarget(0.5f);
        if (!string.IsNullOrEmpty(behavior.Sound))
        {
            FApp.SoundManager.PlaySoundSet(behavior.Sound);
        }

        return true;
    }

    /// <summary>
    /// Delegates to the inherited UseAutomaticPower, and its result decides whether StopAction
    /// applies.
    /// </summary>
    protected bool DoAutomaticPower(FBehaviorEntry behavior)
    {
        if (behavior == null)
        {
            return false;
        }

        return UseAutomaticPower();
    }

    protected bool DoSpawn(FBehaviorEntry behavior)
    {
        if (behavior == null)
        {
            return false;
        }

        // A negative Frequency skips the timer check, so such a spawn entry is never held back by
        // SpawnTimer.
        if (behavior.Frequency >= 0)
        {
            if (SpawnTimer > 0)
            {
                return false;
            }
        }

        FTile t = GetTileByBehaviorDirection(behavior.Direction);
        if (t == null)
        {
            return false;
        }

        // The spawned type comes from ItemType. If that is not valid, the first type rolled from
        // LootTable for the world's ControlPlayer is used. With neither available, nothing spawns.
        string newType = behavior.ItemType;
        if (!FUtil.Valid(newType))
        {
            if (!FUtil.Valid(behavior.LootTable))
            {
                return false;
            }
            else
            {
                List<FItemType> list = FApp.ItemTypeManager.RollItems(FApp.World.ControlPlayer, FApp.LootTableManager.GetLootTable(behavior.LootTable), null);
                if (list == null || list.Count <= 0)
                {
                    return false;
                }
                else
                {
                    newType = list[0].Name;
                }
            }
        }

        // Nothing spawns on a tile that already holds the same type or holds items that block
        // training.
        if (t.ContainsItemType(newType))
        {
            return false;
        }

        if (t.ContainsItemsThatPreventTraining(true, this))
        {
            return false;
        }

        // With Remove set, the mob is killed before SpawnItem runs, so it is gone even if the
        // spawn then fails.
        if (behavior.Remove)
        {
            Kill();
        }

        FItem spawn = FApp.World.SpawnItem(t.Point, newType, 0, 0, behavior.Force);
        if (spawn != null)
        {
            // The timer restarts only after a spawn actually produced an item.
            SpawnTimer = behavior.Frequency;
            // The effect and its sound are only created when the target tile has a sprite.
            if (!string.IsNullOrEmpty(behavior.BehaviorEffect) && t.Sprite != null)
            {
                CreateEffect(behavior.BehaviorEffect, spawn, behavior.Sound);
            }

            FApp.World.PlayMobAnnounceAnimAndEffects(spawn, false);
            return true;
        }

        return false;
    }

    /// <summary>
    /// The impact effect and the sound are independent of each other: the sound still plays when
    /// the effect name finds no effect.
    /// </summary>
    protected void CreateEffect(string effect, FItem newItem, string effectSound)
    {
        FImpactEffect e = FImpactEffectManager.GetImpactEffect(effect);
        if (e != null)
        {
            e.SpawnOnTarget(newItem);
        }

        if (!string.IsNullOrEmpty(effectSound))
        {
            FApp.SoundManager.PlaySoundSet(effectSound);
        }
    }

    /// <summary>
    /// Adds the last move direction to the base item state, and ApplyState restores it, so the Last
    /// direction survives a save and load.
    /// </summary>
    public override void FillState(FStateItem s)
    {
        base.FillState(s);
        s.LastMoveDirection = mLastMoveDirection;
    }

    public override void ApplyState(FStateItem s)
    {
        base.ApplyState(s);
        mLastMoveDirection = s.LastMoveDirection;
    }

    /// <summary>
    /// Turns on the target effect of the current target for the given duration. Nothing happens
    /// when there is no target or the ID no longer resolves to an item. Moves call it with 0.5.
    /// </summary>
    public void ShowTarget(float duration = 1)
    {
        if (mCurrentTargetID < 0)
        {
            return;
        }

        FItem tempTarget = FApp.World.GetItemByID(mCurrentTargetID);
        if (tempTarget != null)
        {
            tempTarget.TurnOnTargetEffect(duration);
        }
    }
}
