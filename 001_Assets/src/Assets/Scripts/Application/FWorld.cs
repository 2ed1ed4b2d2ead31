using UnityEngine;
using System.Collections.Generic;

public partial class FWorld : MonoBehaviour
{
    // ============================== FUNCTIONS ==================================
    public void GetDirectionItems(FUnit unit, FPowerEntry pe, List<FItem> results, bool left, bool right, bool up, bool down)
    {
        // Nothing is added unless the unit, the entry and the tool type all exist.
        if ((pe == null) || (unit == null))
        {
            return;
        }

        FItemType toolType = pe.GetToolType(unit);
        if (toolType == null)
        {
            return;
        }

        if (left == true)
        {
            // This scratch list is shared by all four directions and cleared before each. Matches
            // gather in results, which is never cleared here, so the caller must empty it between
            // uses.
            mGetDirectionTempTargets.Clear();
            GetRowItems(pe.ItemType, unit.CurrentTile.Point, mGetDirectionTempTargets, true, false);

            int lockCounter = 0;

            for (int i = 0; i < mGetDirectionTempTargets.Count; i++)
            {
                // The scan in a direction ends at the first item the tool can't apply to, so
                // nothing past a blocking item is returned. The number of locked items passed so
                // far goes into the check.
                if (mGetDirectionTempTargets[i].CanApplyTool(toolType, unit, true, lockCounter) == false)
                {
                    break;
                }

                results.Add(mGetDirectionTempTargets[i]);

                if (mGetDirectionTempTargets[i].Locked == true)
                {
                    lockCounter++;

                    // Each direction keeps its own lock count, and a locked item is still added
                    // before the limit is checked. With DamageLockCount 2, a line of free, locked,
                    // free, locked, free yields the first four items and stops. A DamageLockCount
                    // of zero or less stops right after the first locked item.
                    if (lockCounter >= toolType.DamageLockCount)
                    {
                        break;
                    }
                }
            }
        }

        if (right == true)
        {
            mGetDirectionTempTargets.Clear();
            FApp.World.GetRowItems(pe.ItemType, unit.CurrentTile.Point, mGetDirectionTempTargets, false, true);

            int lockCounter = 0;

            for (int i = 0; i < mGetDirectionTempTargets.Count; i++)
            {
                if (mGetDirectionTempTargets[i].CanApplyTool(toolType, unit, true, lockCounter) == false)
                {
                    break;
                }

                results.Add(mGetDirectionTempTargets[i]);

                if (mGetDirectionTempTargets[i].Locked == true)
                {
                    lockCounter++;

                    if (lockCounter >= toolType.DamageLockCount)
                    {
                        break;
                    }
                }
            }
        }

        if (up == true)
        {
            mGetDirectionTempTargets.Clear();
            FApp.World.GetColumnItems(pe.ItemType, unit.CurrentTile.Point, mGetDirectionTempTargets, true, false);
            
            int lockCounter = 0;

            for (int i = 0; i < mGetDirectionTempTargets.Count; i++)
            {
                if (mGetDirectionTempTargets[i].CanApplyTool(toolType, unit, true, lockCounter) == false)
                {
                    break;
                }

                results.Add(mGetDirectionTempTargets[i]);

                if (mGetDirectionTempTargets[i].Locked == true)
                {
                    lockCounter++;

                    if (lockCounter >= toolType.DamageLockCount)
                    {
                        break;
                    }
                }
            }
        }

        if (down == true)
        {
            mGetDirectionTempTargets.Clear();
            FApp.World.GetColumnItems(pe.ItemType, unit.CurrentTile.Point, mGetDirectionTempTargets, false, true);
            
            int lockCounter = 0;

            for (int i = 0; i < mGetDirectionTempTargets.Count; i++)
            {
                if (mGetDirectionTempTargets[i].CanApplyTool(toolType, unit, true, lockCounter) == false)
                {
                    break;
                }

                results.Add(mGetDirectionTempTargets[i]);

                if (mGetDirectionTempTargets[i].Locked == true)
                {
                    lockCounter++;

                    if (lockCounter >= toolType.DamageLockCount)
                    {
                        break;
                    }
                }
            }
        }
    }
    
    // Gets all the tiles that are adjacent to, or diagonal from, the tile at the point.
    public void GetNeighborTiles(FPoint2 point, float range, List<FTile> results)
    {
        FTile basetile = GetTileFromPoint(point);

        if (basetile == null)
        {
            return; // if the base tile is null then there is nothing to do here.
        }

        int pX = point.x;
        int pY = point.y;

        FPoint2 testPoint = new FPoint2(-1, -1);

        // Cases 0 to 3 are the four orthogonal tiles and 4 to 7 the diagonals. The range check
        // still applies, so a small range can drop some of the eight.
        for (int t = 0; t < 8; t++)
        {
            switch (t)
            {
                case 0: testPoint.x = pX; testPoint.y = pY - 1; break;
                case 1: testPoint.x = pX + 1; testPoint.y = pY; break;
                case 2: testPoint.x = pX; testPoint.y = pY + 1; break;
                case 3: testPoint.x = pX - 1; testPoint.y = pY; break;
                case 4: testPoint.x = pX - 1; testPoint.y = pY - 1; break;
                case 5: testPoint.x = pX + 1; testPoint.y = pY - 1; break;
                case 6: testPoint.x = pX + 1; testPoint.y = pY + 1; break;
                case 7: testPoint.x = pX - 1; testPoint.y = pY + 1; break;
            }

            FTile testTile = GetTileFromPoint(testPoint);

            if (testTile == null) 
            {
                continue; // does this tile exist?
            }

            // Results are appended, never cleared. A negative range adds nothing.
            if (basetile.Point.DistanceTo(testTile.Point) <= range) 
            {
                results.Add(testTile);
            }
        }
    }
    
    // Gets all tiles that are in the same column as the tile with the passed in point.
    public void GetColumnTiles(FPoint2 point, float range, List<FTile> results)
    {
        FTile basetile = GetTileFromPoint(point);

        if (basetile == null)
        {
            return; // if the base tile is null then there is nothing to do here.
        }

        FPoint2 testPoint = new FPoint2(point.x, -1);
        
        for (int t = 0; t < mTileMap.Size.y; t++)
        {  
            testPoint.y = t;
            FTile testTile = GetTileFromPoint(testPoint);

            if (testTile == null)
            {
                continue; // does this tile exist?
            }

            // The base tile is in its own column and is included whenever range is zero or more.
            if (basetile.Point.DistanceTo(testTile.Point) <= range) 
            {
                results.Add(testTile);
            }
        }
    }

    // Gets all the tiles that are in the same row as the tile with the passed in point.
    public void GetRowTiles(FPoint2 point, float range, List<FTile> results)
    {
        FTile basetile = GetTileFromPoint(point);

        if (basetile == null)
        {
            return; // if the base tile is null then there is nothing to do here.
        }

        FPoint2 testPoint = new FPoint2(-1, point.y);
        
        for (int t = 0; t < mTileMap.Size.x; t++)
        {
            testPoint.x = t;
            FTile testTile = GetTileFromPoint(testPoint);

            if (testTile == null) 
            {
                continue; // does this tile exist?
            }

            // The base tile is in its own row and is included whenever range is zero or more.
            if (basetile.Point.DistanceTo(testTile.Point) <= range) 
            {
                results.Add(testTile);
            }
        }
    }

    // Gets all of the tiles that are within the given range of the passed in point.
    // The bounds are not a circle as one might expect, but like a box.
    // You could make this fit flush to the game board by making the size odd - example, 11x11, and using
    // center as the point (5, 5).
    public void GetMapTiles(FPoint2 point, float range, List<FTile> results)
    {
        FTile basetile = GetTileFromPoint(point);

        if (basetile == null)
        {
            return; // if the base tile is null then there is nothing to do here.
        }

        for (int t = 0; t < mTileMap.Size.y; t++)
        {
            for (int n = 0; n < mTileMap.Size.x; n++)
            {
                FTile testTile = GetTileFromPoint(n, t);
                if (testTile == null)
                {
                    continue; // does this tile exist?
                }

                if (basetile.Point.DistanceTo(testTile.Point) <= range)
                {
                    results.Add(testTile);
                }
            }
        }
    }

    // is any match possible on the board?
    public bool HasMatches()
    {
        float dummy;
        return CheckForMatch(false, 0, out dummy, null, true, true);
    }

    // Look for potential matches on the board without actually matching yet
    public FItem HasAnyMoves(List<FItem> matchedItems, out FItem match2, string requiredType = "")
    {
        using (new FScopedPerf("FWorld.HasAnyMoves"))
        {
            int requriredTypeID = FApp.ItemTypeManager.GetAbstractTypeID(requiredType);

            // loop through all tiles
            for (int y = 0; y < mTileMap.Size.y; y++)
            {
                for (int x = 0; x < mTileMap.Size.x; x++)
                {
                    FItem item1 = GetItemOnTile(x, y);
                    if (item1 == null)
                    {
                        continue; // if no item, cannot be a match
                    }
                    if (!item1.CanMove)
                    {
                        continue; // if an item cannot move we cannot move with it.
                    }

                    // Try swapping right
                    FItem item2 = GetItemOnTile(x + 1, y);
                    if (item2 == null)
                    {
                        // Even nulls are valid matches?
                        if (HasMatchOnSwapEmpty(item1, x + 1, y, matchedItems)) // calculates the match using match abstract types.
                        {
                            // check if this a required match
                            if (requriredTypeID >= 0)
                            {
                                bool found = false;
                                if (matchedItems != null)
                                {
                                    for (int i = 0; (i < matchedItems.Count) && (found == false); i++)
                                    {
                                        if (matchedItems[i].Type.IsType(requriredTypeID))
                                        {
                                            found = true;
                                        }
                                    }
                                }

                                if (found == false)
                                {
                                    if (matchedItems != null)
                                    {
                                        // Cleared so the items of a rejected candidate don't count
                                        // toward the next one.
                                        matchedItems.Clear();
                                    }
                                    // A rejected right swap still lets this tile try its down
                                    // swap.
                                    goto TrySwapDown;
                                }
                            }

                            // For a swap into an empty tile, both the return value and match2 are
                            // the moving item.
                            match2 = item1;
                            return item1;
                        }
                    }
                    else
                    {
                        if (item2.CanMove)
                        {
                            // Do we have a match after the swap?
                            if (HasMatchOnSwap(item1, item2, matchedItems))// calculates the match using match abstract types.
                            {
                                // check if this a required match
                                if (requriredTypeID >= 0)
                                {
                                    bool found = false;
                                    if (matchedItems != null)
                                    {
                                        for (int i = 0; (i < matchedItems.Count) && (found == false); i++)
                                        {
                                            if (matchedItems[i].Type.IsType(requriredTypeID))
                                            {
                                                found = true;
                                            }
                                        }
                                    }
                                    if (found == false)
                                    {
                                        if (matchedItems != null)
                                        {
                                            matchedItems.Clear();
                                        }
                                        goto TrySwapDown;
                                    }
                                }

                                // The item found in matchedItems is returned and the other one
                                // goes in match2. Without a list, item2 is returned.
                                if (matchedItems != null)
                                {
                                    if (matchedItems.Contains(item1))
                                    {
                                        match2 = item2;
                                        return item1;
                                    }
                                    else
                                    {
                                        match2 = item1;
                                        return item2;
                                    }
                                }
                                else
                                {
                                    match2 = item1;
                                    return item2;
                                }
                            }
                        }
                    }

                    // Try swapping down
                    TrySwapDown:
                    item2 = GetItemOnTile(x, y + 1);
                    if (item2 == null)
                    {
                        // Even nulls are valid matches?
                        if (HasMatchOnSwapEmpty(item1, x, y + 1, matchedItems)) // calculates the match using match abstract types.
                        {
                            if (requriredTypeID >= 0)
                            {
                                bool found = false;
                                if (matchedItems != null)
                                {
                                    for (int i = 0; (i < matchedItems.Count) && (found == false); i++)
                                    {
                                        if (matchedItems[i].Type.IsType(requriredTypeID))
                                        {
                                            found = true;
                                        }
                                    }
                                }
                                if (found == false)
                                {
                                    if (matchedItems != null)
                                    {
                                        matchedItems.Clear();
                                    }
                                    // A rejected down swap moves on to the next tile, because both
                                    // directions have now been tried.
                                    continue;
                                }
                            }

                            match2 = item1;
                            return item1;
                        }
                    }
                    else
                    {
                        if (item2.CanMove)
                        {
                            // Do we have a match after the swap?
                            if (HasMatchOnSwap(item1, item2, matchedItems))// calculates the match using match abstract types.
                            {
                                if (requriredTypeID >= 0)
                                {
                                    bool found = false;
                                    if (matchedItems != null)
                                    {
                                        for (int i = 0; (i < matchedItems.Count) && (found == false); i++)
                                        {
                                            if (matchedItems[i].Type.IsType(requriredTypeID))
                                            {
                                                found = true;
                                            }
                                        }
                                    }
                                    if (found == false)
                                    {
                                        if (matchedItems != null)
                                        {
                                            matchedItems.Clear();
                                        }
                                        continue;
                                    }
                                }

                                if (matchedItems != null)
                                {
                                    if (matchedItems.Contains(item1))
                                    {
                                        match2 = item2;
                                        return item1;
                                    }
                                    else
                                    {
                                        match2 = item1;
                                        return item2;
                                    }
                                }
                                else
                                {
                                    match2 = item1;
                                    return item2;
                                }
                            }
                        }
                    }
                }
            }
        }

        // Reached only when no tile has a matching swap. The first swap found, scanning row by
        // row, wins.
        match2 = null;
        return null;
    }

    // Attempts swapping two items, return true if there is a match after the swap, back out the swap before returning.
    public bool HasMatchOnSwap( FItem a, FItem b, List<FItem> matchedItems)
    {
        if (a == null || b == null)
        {
            return false;
        }

        // Don't swap if they are the same...
        if (a.Type.MatchKey == b.Type.MatchKey)
        {
            return false;
        }

        // Do the swap...
        if (DoSwap(a, b, b.CurrentTile, 0.0f, true) == false)
        {
            return false;
        }

        // Check for matches while we are still swapped.
        bool result = CheckForMatchLimitedScope(b, a, matchedItems, null);

        // always undo the swap.
        DoSwap(a, b, b.CurrentTile, 0.0f, true);

        // All done.
        return result;
    }

    // Attempts swapping a item to an empty place, return true if there is a match after the swap, back out the swap before returning
    public bool HasMatchOnSwapEmpty(FItem a, int x, int y, List<FItem> matchedItems)
    {
        if (a == null)
        {
            return false;
        }

        // The original tile is read before the swap moves the item. It is used both to move the
        // item back and as the vacated tile for the match check.
        FTile pa = a.CurrentTile;
        FTile pb = mTileMap.GetTile(x, y);

        // Do the swap...
        if (DoSwap(a, null, pb, 0.0f, true) == false)
        {
            return false;
        }

        // Check for matches while we are still swapped.
        bool result = CheckForMatchLimitedScope(null, a, matchedItems, pa);

        // always undo the swap.
        DoSwap(a, null, pa, 0.0f, true);

        // All done.
        return result;
    }

    // Attempt a shuffle of all world items, showing a message first.
    public void ShuffleBoard(System.Action<bool> postShuffleAction = null)
    {
        if (AllowShuffles == false) {
            return;
        }

        // Blocks a second dialog while one shuffle is pending. The flag is cleared only when
        // DelayedShuffleBoard runs.
        if (mAlreadyShuffling == true) {
            return;
        }

        mAlreadyShuffling = true;

        // The shuffle itself runs only when the dialog's OK callback fires.
        FApp.HUD.OpenOkDialog(FLoc.GetString("ShuffleTitle", false), FLoc.GetString("ShuffleExplanation", false), DelayedShuffleBoard, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Bottom, FPageOkDialog.AndroidBackButtonType.Button0);

        // This counts shuffle requests when the dialog opens, before the player confirms.
        FStat.ForcedShuffles.Add(1);
        mPostShuffleAction = postShuffleAction;
    }

    // Do a shuffle in a loop that tries to make sure there is at least one move.
    protected void DelayedShuffleBoard()
    {
        int counter = 0;
        FItem item = null;
        bool success = true;

        while (true)
        {
            DoShuffleBoard();

            // see if any moves are available, if yes, exit. if no, try again.
            if (HasAnyMoves(null, out item, string.Empty) != null)
            {
                break;
            }

            // Allows at most 11 shuffles. If none produces a move, success is false and the board
            // keeps the last shuffle.
            counter++;

            // try again this many times...
            if (counter > 10)
            {
                success = false;
                break;
            }
        }

        // Cleared before the callback, so the callback may ask for another shuffle.
        mAlreadyShuffling = false;

        // if we have a post shuffle action, call it...
        if (mPostShuffleAction != null)
        {
            mPostShuffleAction(success);
        }
    }

    // Do the actual shuffling code, return a time for how long the fills should take in order to gather the time of the longest stream.
    // This is to make all the fills start at the correct delay to make them look natural.
    // for instance, if the longest fill is 2 seconds, then all the fills below should start in 3 seconds.
    // a fill that takes 3 seconds should start 3 extra seconds than a fill that takes 0 seconds.
    // the return value of this function is the length of time that the longest fill will take. In the example above - 2 seconds.
    protected float DoShuffleBoard()
    {
        // Items are removed first, so the fill has the freed tiles to place them in.
        RemoveWorldItemsForShuffle();
        float longestFill = FApp.World.FillTiles2(string.Empty, true, false, false, true);

        return longestFill;
    }

    // Clear all the world items from the board that can be shuffled into new positions
    public void RemoveWorldItemsForShuffle()
    {
        mShuffleItems.Clear();
        mEmptyTilesForShuffle.Clear();

        // Clear all world items that can be shuffled...
        for (int y = 0; y < mTileMap.Size.y; y++)
        {
            for (int x = 0; x < mTileMap.Size.x; x++)
            {
                FItem item = GetItemOnTile(x, y);

                if (item == null)
                {
                    // Tiles that were already empty are recorded before any removal, so they can
                    // be told apart from tiles this shuffle empties.
                    mEmptyTilesForShuffle.Add(new Vector2(x, y));
                    continue; // not our problem...
                }

                // Non-world, locked and non-shuffleable items stay on their tiles.
                if (item.Player.IsWorld == false)
                {
                    continue; // not our problem...
                }

                // items that are locked can't be shuffled
                if (item.Locked == true)
                {
                    continue;
                }

                // Some items shouldn't be shuffled into new places. The post messages tiles for instance have an order to them...
                if (item.Type.Shuffleable == false)
                {
                    continue;
                }

                // The item is kept in the shuffle list even after it is destroyed.
                mShuffleItems.Add(item);
                DestroyItem(item); // these items have already been added to the queue for removal, so do it here
            }
        }
    }

    public void CalculatePotentialTilesForVillagers(FItemType placeType, bool highlight = true)
    {
        mPotentialVillagerTiles.Clear();
        mTempTiles.Clear();

        for (int x = 0; x < mTileMap.Size.x; x++)
        {
            for (int y = 0; y < mTileMap.Size.y; y++)
            {
                FTile tile = mTileMap.GetTile(x, y);
                if (tile == null)
                {
                    continue;
                }

                // If this is not a placement tile then move on...
                if (tile.AllowPlacement == false) // can't place units here
                {
                    mTempTiles.Add(tile);
                    continue;
                }

                // if this tile is passable (you can place things on it) and the place type is not passable then move on...
                if (tile.IsPassableFor(placeType) == false) // remove this check if we want units to land on units
                {
                    mTempTiles.Add(tile);
                    continue;
                }

                if (tile.ContainsItemsThatPreventTraining(false, null) == true) // remove this check if we want units to land on units
                {
                    mTempTiles.Add(tile);
                    continue;
                }

                mPotentialVillagerTiles.Add(tile);
            }
        }

        // Invalid tiles are coloured first, then the valid ones get an additive tint.
        if (highlight == true)
        {
            mTileMap.ColorTiles(mTempTiles, PlacementInvalidTint, true);
            mTileMap.AdditiveTintTiles(mPotentialVillagerTiles, PlacementValidTint, false);
        }
    }

    public void CalculatePowerTiles(FPowerEntry.Targets target, List<FTile> tiles, FPoint2 point, float range)
    {
        switch (target)
        {
            case FPowerEntry.Targets.Neighbors:
                GetNeighborTiles(point, range, tiles);
                break;

            case FPowerEntry.Targets.Column:
            case FPowerEntry.Targets.PickTargetColumn:
                GetColumnTiles(point, range, tiles);
                break;

            case FPowerEntry.Targets.Row:
                GetRowTiles(point, range, tiles);
                break;

            case FPowerEntry.Targets.Map:
            case FPowerEntry.Targets.PickTargetAny:
            case FPowerEntry.Targets.PickTargetLast:
                GetMapTiles(point, range, tiles);
                break;

            // The base tile lies in both its row and its column, so it is added twice when in
            // range. Any target not listed here adds nothing.
            case FPowerEntry.Targets.PickTargetDirection:
                GetRowTiles(point, range, tiles);
                GetColumnTiles(point, range, tiles);
                break;
        }
    }

    // ============================== APPLICATION EVENTS =========================
    public void OnDestroy()
    {
        // Stop listening for logs
        FLog.RemoveUpdateLogHandler(UpdateLogMessage);

        // Aggressively release any unused assets on world close...
        Resources.UnloadUnusedAssets();
    }

    // ============================== COUNTERS ===================================
    // This needs to be here because we can have items pending from matching and nodes waiting for them.
    public void WaitOnItem()
    {
        mWaitingOnItemCount++;
    }

    public void StopWaitOnItem()
    {
        // Clamped at zero, so an extra stop can't swallow a later wait. Two stops and then one
        // wait leave the count at 1.
        mWaitingOnItemCount--;
        if (mWaitingOnItemCount < 0)
        {
            mWaitingOnItemCount = 0;
        }
    }

    // ================================= UNDO =================================
    // This takes a snapshot (roughly) of the current board state. This allows us
    // to undo game play. Call before a turn is taken or anything else that can
    // upset the game play that might need to be undone.
    public void AddStateLayer()
    {
        // A null undo list turns undo recording off completely.
        if (mUndoStates == null) {
            return;
        }

        FStateLayer batch = new FStateLayer();
        batch.SetData();
        mUndoStates.Add(batch);
        // Only the newest UndoLimit layers are kept. With a limit of 5, the sixth add drops the
        // oldest at index 0.
        if (mUndoStates.Count > UndoLimit)
        {
            mUndoStates.RemoveAt(0);
        }
    }

    // Called when the user wants to back the game up to the last save state
    public void UndoState()
    {
        // Undo is only allowed on the control player's own turn, with no items pending.
        if (mTurnPlayerID != ControlPlayerID)
        {
            return;
        }
        
        if (WaitingOnItems == true)
            return;

        if (ControlPlayer.OnTurn == false)
            return;

        if ((mUndoStates == null) || (mUndoStates.Count <= 1)) {
            FApp.SoundManager.PlaySoundSet("UIFail");
            return;
        }

        // The last layer matches the present board, so undo drops it and reapplies the one before
        // it. That layer stays in the list, so repeated undos walk further back. At least two
        // layers are needed, because one must always remain.
        mUndoStates.RemoveAt(mUndoStates.Count - 1);
        mUndoStates[mUndoStates.Count - 1].Apply();

        FApp.HUD.PageGame.UpdateScore = true;
        FApp.HUD.PageGame.UpdateResources = true;
        FApp.HUD.PageGame.UpdateObjectives = true;
        ClearAllSelection(true);
    }

    public void FillState(FStateWorld s)
    {
        s.State = mState;
        s.NumberRounds = NumberRounds;
        s.NumberTrains = NumberTrains;
        s.NumberItemsMatched = NumberItemsMatched;
        s.NumberMatches = NumberMatches;
        s.NumberItemsUnlocked = NumberItemsUnlocked;
        s.NumberManualPowers = NumberManualPowers;

        s.RandomState = mRandom.CopyState();

        // New arrays are made for each snapshot, so later board changes don't alter a stored
        // layer. The world arrays must hold at least NumberAbstractTypes entries.
        s.AbstractItemCounts = new int[FApp.ItemTypeManager.NumberAbstractTypes];
        System.Array.Copy(mAbstractItemCounts, s.AbstractItemCounts, FApp.ItemTypeManager.NumberAbstractTypes);

        s.AbstractTrainCounts = new int[FApp.ItemTypeManager.NumberAbstractTypes];
        System.Array.Copy(mAbstractItemTrainCounts, s.AbstractTrainCounts, FApp.ItemTypeManager.NumberAbstractTypes);

        s.AbstractSpawnCounts = new int[FApp.ItemTypeManager.NumberAbstractTypes];
        System.Array.Copy(mAbstractItemSpawnCounts, s.AbstractSpawnCounts, FApp.ItemTypeManager.NumberAbstractTypes);

        s.AbstractKillCounts = new int[FApp.ItemTypeManager.NumberAbstractTypes];
        System.Array.Copy(mAbstractItemKillCounts, s.AbstractKillCounts, FApp.ItemTypeManager.NumberAbstractTypes);

        s.AbstractActiveCounts = new int[FApp.ItemTypeManager.NumberAbstractTypes];
        System.Array.Copy(mAbstractItemActiveCounts, s.AbstractActiveCounts, FApp.ItemTypeManager.NumberAbstractTypes);
    }

    // Put this in a method to make it easier to write undo.
    public void ApplyState(FStateWorld s)
    {
        mState = s.State;
        NumberRounds = s.NumberRounds;
        NumberTrains = s.NumberTrains;
        NumberItemsMatched = s.NumberItemsMatched;
        NumberMatches = s.NumberMatches;
        NumberItemsUnlocked = s.NumberItemsUnlocked;
        NumberManualPowers = s.NumberManualPowers;

        // Copying into the existing arrays, rather than assigning the snapshot's, leaves the
        // snapshot untouched so it can be applied again.
        mRandom.SetState(s.RandomState);
        System.Array.Copy(s.AbstractItemCounts, mAbstractItemCounts, FApp.ItemTypeManager.NumberAbstractTypes);
        System.Array.Copy(s.AbstractTrainCounts, mAbstractItemTrainCounts, FApp.ItemTypeManager.NumberAbstractTypes);
        System.Array.Copy(s.AbstractSpawnCounts, mAbstractItemSpawnCounts, FApp.ItemTypeManager.NumberAbstractTypes);
        System.Array.Copy(s.AbstractKillCounts, mAbstractItemKillCounts, FApp.ItemTypeManager.NumberAbstractTypes);
        System.Array.Copy(s.AbstractActiveCounts, mAbstractItemActiveCounts, FApp.ItemTypeManager.NumberAbstractTypes);

        // Objective state is recomputed from the restored counters.
        CheckObjectives(false, false, false);
    }

    public string GetObjectiveProgressText()
    {
        string s = string.Empty;

        for (int i = 0; i < mObjectives.Count; i++)
        {
            // Progress lines are joined with newlines and have no trailing newline. With no
            // objectives the result is empty.
            if (i == 0)
                s = mObjectives[i].GetProgressString();
            else
                s += "\n" + mObjectives[i].GetProgressString();
        }

        return s;
    }

    public bool GetObjectivesActive()
    {
        for (int i = 0; i < mObjectives.Count; i++)
        {
            if (mObjectives[i].Active)
                return true;
        }
        return false;
    }

    public FObjective GetObjective(string name) {
        for (int i = 0; i < mObjectives.Count; i++) {
            if (mObjectives[i].Name == name) {
                return mObjectives[i];
            }
        }

        return null;
    }

    public void TurnOnHitpointBars() {
        for (int i = 0; i < mUnits.Count; i++) {
            // Bars are turned on only for unlocked units, but turned off for all of them.
            if (mUnits[i].Locked == false) {
                mUnits[i].TurnOnHitpointBar();
            }
        }
    }

    public void TurnOffHitpointBars() {
        for (int i = 0; i < mUnits.Count; i++) {
            mUnits[i].TurnOffHitpointBar(false);
        }
    }

    // Fix all visual positions based on current logical values. This should only be needed if something has happened that has
    // prevented the game from keeping all of its state, like a level reload or the visuals only being tied directly to the game state.
    public void SyncItemVisuals()
    {
        for (int i = 0; i < mItems.Count; i++)
        {
            // Items whose type isn't visible have no visual to move.
            if (mItems[i].Type.Visible == false)
            {
                continue; // no visual to update
            }

            mItems[i].SetVisualPosition();
        }
    }

    // Replace an item with a newly trained unit of the given type on the same tile.
    public bool UpgradeTrainItem(FItem target, FItemType newType)
    {
        if ((target == null) || (newType == null))
        {
            return false;
        }

        // can the player train this new type?
        if (ControlPlayer.CanTrain(newType) == false)
        {
            return false;
        }

        FTile start = target.CurrentTile;
        if (start != null)
        {
            // The old item leaves its tile before the new unit is trained on the same point. A
            // false result from TrainUnit comes after the target was removed and queued for
            // destroy.
            start.RemoveItem(target);
        }

        // remove the old unit...
        FApp.World.QueueForDestroy(target);

        // Spawn new item...
        return TrainUnit(ControlPlayer, newType, start.Point, false);
    }

    // Take an existing unit on the board and turn it into a new type.
    public bool TransformItem(FItem target, FItemType newType)
    {
        if ((target == null) || (newType == null))
        {
            return false;
        }

        // change the unit...
        bool result = target.TransformType(newType);

        // Objectives are rechecked even when the transform reports failure.
        CheckObjectives(false, false, false);
        return result;
    }

    // This allows us to disable some items to make certain challenges a bit easier.
    // Items from spawns, eggs, loot, etc are not spawned if they are on the banned list.
    public bool IsItemForbidden(string itemTypeName)
    {
        if (mForbiddenItems == null)
        {
            return false;
        }

        // A null list means nothing is forbidden.
        return mForbiddenItems.Contains(itemTypeName);
    }

    // Activate the tap mode of a prize box.
    public bool DoPrizeboxTap(FItem item, bool doMatching = true)
    {
        string loot = null;

        // Look for a custom loat first
        for (int i = 0; i < mPrizeBoxes.Count; i++)
        {
            if (mPrizeBoxes[i].Box == item)
            {
                loot = string.Copy(mPrizeBoxes[i].LootTable);
                mPrizeBoxes.Remove(mPrizeBoxes[i]);
                break;
            }
        }

        // Default to global box loot.
        if (loot == null)
        {
            loot = item.Type.LootTable;
        }

        // some additional effect when we clear the box...
        FImpactEffect effect = FImpactEffectManager.GetImpactEffect("PrizeBox");
        if (effect != null)
        {
            effect.SpawnOnTarget(item);
        }

        // Spawn items from the prize-box's loot table.  Some of the loot tables are recursive.
        FPlayer player = GetPlayer(ControlPlayerID);
        if (item.CurrentTile != null)
        {
            item.GenerateLoot(loot, item.CurrentTile.Point, player, null, false, 0);
        }
        else
        {
            // Fallback if there is no current tile...
            item.GenerateLoot(loot, new FPoint2(0, 0), player, null, false, 0);
        }

        FApp.World.TrackAbstractItemKill(item.Type, 1);

        // force the prize box to be non selected
        ClearAllSelection(true);
        DestroyItem(item);

        // if available, run the matching...
        if (doMatching == true)
        {
            // The player waits for the prize box only when matching actually starts.
            if (mMatchManager.Start(MatchDelayAfterPlayerTurn) == true)
            {
                ControlPlayer.WaitForPrizeBox();
            }
        }

        CheckObjectives(true, false, false);
        return true;
    }

    public FItem SpawnPrizeBox(FPoint2 pt, string loot)
    {
        if (FApp.PlayerData.IsUnitUnlocked("PrizeBox") == false)
        {
            return null;
        }

        FItem item = SpawnItem(pt, "PrizeBox", 0, 0, true);
        if (item == null)
        {
            return null;
        }

        FPrizeBox prizeBox;
        prizeBox = new FPrizeBox();

        prizeBox.Box = item;
        prizeBox.LootTable = loot;
        // This records the round after the current one.
        prizeBox.SpawnedInRound = NumberRounds + 1;

        mPrizeBoxes.Add(prizeBox);

        // if this is the first time we are showing the prize box, then show some popup text about it.
        if (FApp.PlayerData.TaughtPrizeBox == false)
        {
            FApp.SoundManager.PlaySoundSet("UIMenuRise");
            FUIPopup popup = FApp.HUD.PageGame.StartPopup(null);	
            if (popup != null)
            {
                popup.DoTimeout = false;
                popup.Modal = true;

                FApp.HUD.PageGame.AddPauseButtonToPopup(popup);

                popup.SetItem(item, FLoc.GetString("PrizeBoxIntro.Title", false), FLoc.GetString("PrizeBoxIntro.Details", false), FLoc.GetString("OkButton", false), false, false);
                FApp.HUD.PageGame.FinishPopup(popup);
            }

            // The tutorial flag is set even if no popup could be opened, so the intro is never
            // retried.
            FApp.PlayerData.TaughtPrizeBox = true;
            FApp.HUD.PageGame.StopTrainCursor(true);
        }

        return item;
    }

    protected void ChangePrizeboxVisual(FItem box, string replaceWith)
    {
        FSprite spr = box.MainVisual as FSprite;
        if (spr != null)
        {
            string s = string.Copy(box.Type.Sprite);
            // Only the "_Small" part of the sprite name changes. "Chest_Small" with "_Large"
            // becomes "Chest_Large". A name without "_Small" is set unchanged.
            s = s.Replace("_Small", replaceWith);
            spr.SetSprite(s);
        }
    }

    protected void ZeroPrizeboxBar(FUIProgressBar bar)
    {
        if (bar != null)
        {
            bar.SetPercentage(0, true, true);
        }
    }

    protected void UpdatePrizeboxes()
    {
    }

    protected void UpdateConsumables(float deltaTime)
    {
        for (int i = 0; i < mConsumables.Count; i++)
        {
            // first frame is always start frame
            if (mConsumables[i].Ready)
            {
                // A consumable that can't start is removed before it is ever updated. Stepping i
                // back keeps the next entry from being skipped.
                if (mConsumables[i].Start() == false)
                {
                    // remove if couldn't start
                    mConsumables.RemoveAt(i);
                    i--;
                    continue;
                }
            }

            mConsumables[i].Update(deltaTime);
            if (mConsumables[i].Complete)
            {
                mConsumables.RemoveAt(i);
                i--;
            }
        }
    }

    public bool CanAddConsumable(string name) {
        if (name == null)
        {
            return false;
        }

        FConsumableProto proto = FApp.ConsumableManager.GetConsumableProto(name);
        if (proto == null)
        {
            return false;
        }

        // only one consumable active at a time.
        if (HasActiveConsumables())
        {
            return false;
        }

        // only allow if not waiting on player turn events...
        if (ControlPlayer.IsWaitingForMove == false)
        {
            return false;
        }

        if (WildcardActive || CollectAllActive)
        {
            return false;
        }

        // A consumable is created only to test CanStart and is then discarded. The checks must
        // stay the same as in AddConsumable.
        FConsumable consumable = FApp.ConsumableManager.CreateConsumable(name);
        if (consumable == null)
        {
            return false;
        }

        if (consumable.CanStart() == false)
        {
            return false;
        }

        return true;
    }

    // Add an effect that can activate over time and require user input to work properly
    public bool AddConsumable(string name)
    {
        if (name == null)
        {
            return false;
        }

        FConsumableProto proto = FApp.ConsumableManager.GetConsumableProto(name);
        if (proto == null)
        {
            return false;
        }

        // only one consumable active at a time.
        if (HasActiveConsumables())
        {
            return false;
        }

        // only allow if not waiting on player turn events...
        if (ControlPlayer.IsWaitingForMove == false)
        {
            return false;
        }

        if (WildcardActive || CollectAllActive)
        {
            return false;
        }

        FConsumable consumable = FApp.ConsumableManager.CreateConsumable(name);
        if (consumable == null)
        {
            return false;
        }

        if (consumable.CanStart() == false)
        {
            return false;
        }

        // The player must be set to wait before the consumable is queued.
        ControlPlayer.WaitForConsumables();
        mConsumables.Add(consumable);
        return true;
    }

    public bool HasActiveConsumables()
    {
        if (mConsumables.Count > 0)
        {
            return true;
        }

        return false;
    }

    // Play an animation on all the units in the world.  If playerID is negative, all are affected, otherwise
    // only specific players are affected.
    public void PlayAnimationOnUnits(int playerID, string animation, bool returnToIdle)
    {
        for (int i = 0; i < mUnits.Count; i++)
        {
            if ((playerID < 0) || (playerID == mUnits[i].Player.ID))
            {
                // Running node actions are stopped first, so the new animation isn't overridden.
                mUnits[i].StopNodeActions(false);
                mUnits[i].PlayAnimation(animation, false, returnToIdle, false);
            }
        }
    }

    public int CalculateMobThreat()
    {
        int threat = 0;
        for (int i = 0; i < mUnits.Count; i++)
        {
            // The threat is the sum of Threat over units owned by AI players.
            if (mUnits[i].Player.IsAI)
            {
                threat += mUnits[i].Type.Threat;
            }
        }

        return threat;
    }

    // If there are active objectives-based tips, maybe show one of them.
    public void DoTipAutoPopCheck() {
        if (FConfig.DontAutoPopTips) {
            return;
        }

        if (AllowAutoPopTips == false) {
            return;
        }

        FCampaignLevel level = FApp.CampaignManager.GetLevel(mName);
        if (level == null) {
            return;
        }

        // Only allow auto-pop tips until the level is beaten
        FLevelInfo info = FApp.PlayerData.GetLevelInfo(level.Name, true);
        if (info == null) {
            return;
        }

        if (info.Wins > 0) {
            return;
        }

        // only show these after a minimum amount of failures...
        if (info.Attempts < cMinAttemptsBeforeAutoTip) {
            return;
        }

        // Don't allow tips until enough turns have elapsed...
        if (NumberRounds <= mNextTipRound) {
            return;
        }

        // make list of active tips
        List<int> activeTips = new List<int>();
        for (int i = 0; i < mTips.Count; i++)
        {
            if (mTips[i].Active == true)
            {
                activeTips.Add(i);
            }
        }

        // If no active tips, then don't show one...
        if (activeTips.Count == 0) {
            return;
        }

        // pick a active tip to show
        int tip = Random.RangeIntExclusive(0, activeTips.Count);

        // show the tip
        if (FApp.HUD.PageGame != null && FApp.HUD.PageGame.DoFancyTipDisplay(mTips[activeTips[tip]]) == true) {
            // The next tip round moves only when a tip is actually shown, so a failed display is
            // retried on the next check.
            mNextTipRound = NumberRounds + cMinTurnsBetweenAutoTip;
        }
    }

    public bool CheckFailTips(out FTip tip) {
        tip = null;

        // always show fail tips for objectives (losing conditions for example)
        if (mFailedObjectiveTip != null) {
            tip = mFailedObjectiveTip;
            return true;
        }
        
        return CheckFailAttempts(out tip); // otherwise check if we can show some random ones...
    }

    // If there are active failure-based tips, maybe show one of them (if the fail conditions are met).
    protected bool CheckFailAttempts(out FTip tip) {
        bool show = false;
        tip = null;

        if (mFailTips.Count <= 0) {
            return false;
        }

        FCampaignLevel level = FApp.CampaignManager.GetLevel(mName);
        if (level == null) {
            return false;
        }

        // only show until the level has been won
        FLevelInfo info = FApp.PlayerData.GetLevelInfo(level.Name, true);
        if (info == null) {
            return false;
        }

        if (info.Wins > 0) {
            return false;
        }

        // make list of active tips for specified fail attempts
        List<FTip> activeTips = new List<FTip>();

        for (int i = 0; i < mFailTips.Count; i++)
        {
            // The current attempt is counted as well. With 2 recorded attempts, tips needing up to
            // 3 failures qualify.
            if (mFailTips[i].FailAttempts <= info.Attempts + 1)
            {
                activeTips.Add(mFailTips[i]);
            }
        }

        // If no active tips, then don't show one...
        if (activeTips.Count <= 0) {
            return false;
        }

        // we can show a fail tip, but keep displaying it until its beaten
        show = true;

        // pick a active tip to show
        int tipToShow = Random.RangeIntExclusive(0, activeTips.Count);

        // set the tip...
        tip = activeTips[tipToShow];

        return show;
    }

    public FTip GetTipByIndex(int index)
    {
        if (index < 0 || index >= mTips.Count)
        {
            return null;
        }
        return mTips[index];
    }

    public FTip GetTipByID(int id)
    {
        for (int i = 0; i < mTips.Count; i++)
        {
            if (mTips[i].ID == id)
            {
                return mTips[i];
            }
        }
        return null;
    }

    public void ActivateTip(string name, bool v)
    {
        for (int i = 0; i < mTips.Count; i++)
        {
            // Every tip with this name is changed, but only if its state differs. The HUD is
            // flagged only on a change.
            if (mTips[i].Name == name && mTips[i].Active != v)
            {
                if (v == true)
                {
                    mTips[i].MakeActive();
                }
                else
                {
                    mTips[i].MakeInactive();
                }
                    
                FApp.HUD.PageGame.UpdateTips = true;
            }
        }
    }

    // Check tips that are around...
    public void UpdateTips()
    {
        for (int i = 0; i < mTips.Count; i++)
        {
            mTips[i].Update();
        }
    }

    public void HandleOrientationChange()
    {
        SetTileSizeAndCenter();
    }

    public void SetTileSizeAndCenter()
    {
        // center on screen
        if (FApp.HUD.Portrait)
        {
            mRenderStageCenter = cPortraitStageCenter;
        }
        else
        {
            mRenderStageCenter = cLandscapeStageCenter;
        }

        // center stage
        if (mRenderStage != null)
        {
            mRenderStage.Position = mRenderStageCenter;
        }

        // adjust tile size by screen as well
        float prevTileX = TileSize.x;
        // Only the tile width is compared. A change in height alone skips the resize below.
        if (FApp.HUD.Portrait)
        {
            TileSize = cTallPortaitTileSize;
        }
        else
        {
            TileSize = cLandscapeTileSize;
        }

        // if no change, no need to readjust anything else...
        if (Mathf.Abs(TileSize.x - prevTileX) < float.Epsilon)
        {
            return;
        }

        // resize the tilemap
        if (mTileMap != null)
        {
            // The tile map is resized before items, and items take their new positions from their
            // tiles.
            mTileMap.UpdateTileSize();
        }

        // move all items to their new tile positions
        for (int i = 0; i < mItems.Count; i++)
        {
            mItems[i].UpdateTileSize();
        }
    }

    public void IncrementTootsEats(FItem item)
    {
        if (item == null)
        {
            return;
        }

        // With no valid type set, every item counts as an eat.
        if (FUtil.Valid(TootsEatType) == false)
        {
            NumberTootsEat++;
        }
        else
        {
            if (item.IsType(TootsEatType))
            {
                NumberTootsEat++;
            }
        }
    }

    public void CheckForEggGoals()
    {
        int typeID = FApp.ItemTypeManager.GetAbstractTypeID("StoneEgg");
        if (typeID < 0)
        {
            return;
        }

        // This returns early when no eggs are active.
        if (mAbstractItemActiveCounts[typeID] <= 0)
        {
            return;
        }

        for (int i = 0; i < mAbstractItemLists[typeID].Count; i++)
        {
            FTile tile = mAbstractItemLists[typeID][i].CurrentTile;
            if (tile == null) {
                continue;
            }
            // only eggs that have a terrain they die on...
            if (FUtil.Valid(mAbstractItemLists[typeID][i].Type.DiesOnTerrainName) == false) {
                continue;
            }
            FTerrainType deathTerrain = FApp.TerrainTypeManager.GetType(mAbstractItemLists[typeID][i].Type.DiesOnTerrainName);
            if (deathTerrain == null) {
                continue;
            }
            // An egg is killed when its tile's terrain matches the type it dies on.
            if (tile.Type == deathTerrain) {
                mAbstractItemLists[typeID][i].Kill(null, null, true, true, true, 0);
            }
        }
    }

    public int GetRowItemCount(int row, string itemType)
    {
        int typeID = FApp.ItemTypeManager.GetAbstractTypeID(itemType);
        if (typeID < 0 || typeID >= mAbstractItemLists.Count)
        {
            return 0;
        }

        int counter = 0;
        List<FItem> list = mAbstractItemLists[typeID];

        for (int i = 0; i < list.Count; i++)
        {
            FTile tile = list[i].CurrentTile;
            // Items without a tile are not counted.
            if (tile != null && tile.Point.y == row)
            {
                counter++;
            }
        }

        return counter;
    }
	
	
    // shut hints off by default
    public void StopHints()
    {
        // explicitly send item stop hint command to account for pending items
        for (int i = mItems.Count - 1; i >= 0; i--)
        {
            // Going backwards keeps the loop valid if an item leaves mItems during StopHint.
            mItems[i].StopHint();
        }
    }
	
    public void TurnOffTeachPanel() 
    {
        if(mTileMap != null)
        {
            FTerrainType teach = FApp.TerrainTypeManager.GetType("Teach");
            FTerrainType grass = FApp.TerrainTypeManager.GetType("Grass");

            // Matching runs only if some Teach terrain was turned into Grass, because only then
            // has the board changed.
            if(mTileMap.SwapTerrainType(teach, grass) > 0)
            {
                if (mMatchManager.Start(MatchDelayAfterPlayerTurn) == true)
                {
                    ControlPlayer.WaitForPrizeBox();
                }
            }
        }

        FApp.HUD.PageGame.EnableTeachPanel(false);
        TeachPanelOn = false;
    }

} // end of FWorld
