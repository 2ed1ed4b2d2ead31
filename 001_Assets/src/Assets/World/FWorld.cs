/*
 * Finds and resolves runs of matching items on the world's tile grid, and provides lookups for
 * items by tile, row, column, neighbourhood, abstract type and trigger name. CheckForMatch scans
 * every row and then every column, building each run in the shared list mTempTargets.
 * CheckForMatchInternal copies each run that is long enough into mTempTargets2, skipping items
 * already there. In probe mode the first qualifying run is reported and nothing changes; otherwise
 * the gathered items go once to DoMatchCollect. DoMatchCollect applies the match tool, scores each
 * resource grouping, spawns prize boxes, unlocks neighbours and starts the HUD swipes, flyoffs,
 * announcement and sounds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class FWorld : MonoBehaviour
{
    //-------------  Methods   --------------------------------------
    public bool CheckForMatch(bool doMatch, int scoreMultiplier, out float timeToDelay, List<FItem> matchedItems = null, bool horizontalValid = true, bool verticalValid = true)
    {
        // With doMatch false this returns at the first qualifying run, adds only that run to
        // matchedItems and collects nothing. With doMatch true it keeps scanning both passes and
        // collects every qualifying item in one DoMatchCollect call at the end. horizontalValid
        // and verticalValid switch off a pass. The return value is true whenever some run
        // qualified. timeToDelay tells the caller how long the match animations need.
        using(new FScopedPerf("FWorld.CheckForMatch"))
        {
            // mTempTargets2 gathers qualifying items from both passes. It is cleared only here, so
            // items from a previous call are never collected again.
            mTempTargets2.Clear();
            timeToDelay = 0.0f;
            
            if (horizontalValid)
            {
                for (int y = 0; y < mTileMap.Size.y; ++y)
                {
                    // Runs never carry over from one row to the next, so the open run is reset at
                    // the start of each row.
                    mTempTargets.Clear();
                    for (int x = 0; x < mTileMap.Size.x; ++x)
                    {
                        FItem item = GetItemOnTile(x, y);
                        
                        // An empty tile, or an item that cannot match, ends the open run. The run
                        // is offered to CheckForMatchInternal and then dropped.
                        if (item == null || !item.CanMatch)
                        {                            
                            if (CheckForMatchInternal(mTempTargets2, mTempTargets))
                            {
                                // Probe mode stops at the first qualifying run, so matchedItems
                                // gets just that run and the board is left untouched.
                                if (doMatch == false)
                                {
                                    if (matchedItems != null)
                                    {
                                        for (int loop = 0; loop < mTempTargets.Count; ++loop)
                                        {
                                            matchedItems.Add(mTempTargets[loop]);
                                        }
                                    }
                                    // Every horizontal match uses the same flat delay of one
                                    // MatchTimeBuffer, whatever its length.
                                    timeToDelay = MatchTimeBuffer;
                                    return true;
                                }
                            }
                            // In match mode a qualifying run is already copied into mTempTargets2,
                            // so clearing it here loses nothing.
                            mTempTargets.Clear();
                        }
                        else
                        {
                            // The first matchable item after a break opens a new run.
                            if (mTempTargets.Count <= 0)
                            {
                                mTempTargets.Add(item);
                            }
                            else
                            {
                                // Is the matchAny?
                                if (mTempTargets[0].Type.MatchKey == FItemType.MatchAnyMatchKey)
                                {
                                    // The head of the run is a match-any item, so the new item is
                                    // put in front and becomes the head whose key later items must
                                    // equal. Example: [Wild], then Red gives [Red, Wild], and one
                                    // more Red makes [Red, Wild, Red]. The new item is taken
                                    // whatever its key.
                                    mTempTargets.Insert(0, item);
                                }
                                else
                                {
                                    // If there is an overriding required match key active in the world and the item doesn't
                                    // have it, it won't count as a match and closes off the current run
                                    if ((item.Type.MatchKey == mTempTargets[0].Type.MatchKey || item.Type.MatchKey == FItemType.MatchAnyMatchKey)
                                        && (!FUtil.Valid(RequiredMatchKey) || item.Type.MatchKey == RequiredMatchKey))
                                    {
                                        // An item extends the run when its key equals the head's
                                        // key or is the match-any key. While a valid
                                        // RequiredMatchKey is set, even a match-any item breaks
                                        // the run unless its own key equals RequiredMatchKey.
                                        mTempTargets.Add(item);
                                    }
                                    else
                                    {
                                        // A mismatching item closes the run, which is offered for
                                        // a match before a new run starts.
                                        if (CheckForMatchInternal(mTempTargets2, mTempTargets))
                                        {
                                            if (!doMatch)
                                            {
                                                if (matchedItems != null)
                                                {
                                                    for (int loop = 0; loop < mTempTargets.Count; ++loop)
                                                    {
                                                        matchedItems.Add(mTempTargets[loop]);
                                                    }
                                                }
                                                timeToDelay = MatchTimeBuffer;
                                                return true;
                                            }
                                        }
                                        // going to start a new row, so need to sneak in the previous item on if we find something
                                        // useful
                                        FItem lastItem = GetItemOnTile((x - 1), y);
                                        // The new run starts with the item that broke the old one.
                                        // A wildcard-type item on the previous tile is added after
                                        // it, so it can count in both runs. Example: Red Red Wild
                                        // Blue Blue gives [Red, Red, Wild] and [Blue, Wild, Blue].
                                        // CheckForMatchInternal keeps the shared wildcard only
                                        // once in mTempTargets2.
                                        mTempTargets.Clear();
                                        mTempTargets.Add(item);

                                        // sneak in the last item
                                        if (lastItem != null && lastItem.Type == FApp.ItemTypeManager.WildcardItemType)
                                        {
                                            mTempTargets.Add(lastItem);
                                        }
                                    }
                                }
                            }
                        }                        
                    }
                    // The run still open at the end of the row has no breaking tile after it, so
                    // it is checked here. In match mode a qualifying run is cleared; a short run
                    // stays in mTempTargets.
                    if (CheckForMatchInternal(mTempTargets2, mTempTargets))
                    {
                        if (doMatch == false)
                        {
                            if (matchedItems != null)
                            {
                                for (int loop = 0; loop < mTempTargets.Count; ++loop)
                                {
                                    matchedItems.Add(mTempTargets[loop]);
                                }
                            }
                            timeToDelay = MatchTimeBuffer;
                            return true;
                        }
                        else
                        {
                            mTempTargets.Clear();
                        }
                    }
                }

                // After the last row, mTempTargets holds whatever was left uncleared from that
                // row. If that is non-empty, the horizontal pass sets timeToDelay to
                // MatchTimeBuffer.
                if (mTempTargets.Count > 0)
                {
                    timeToDelay = MatchTimeBuffer;
                }
            }

            // The vertical pass follows the horizontal one with x and y swapped. It reuses
            // mTempTargets, while mTempTargets2 keeps growing, so an item in both a row run and a
            // column run is collected once.
            if (verticalValid)
            {
                for (int x = 0; x < mTileMap.Size.x; ++x)
                {
                    mTempTargets.Clear();
                    for (int y = 0; y < mTileMap.Size.y; ++y)
                    {
                        FItem item = GetItemOnTile(x, y);
                        
                        if (item == null || !item.CanMatch)
                        {
                            if (CheckForMatchInternal(mTempTargets2, mTempTargets))
                            {
                                // The vertical delay grows with run length and can only raise
                                // timeToDelay, so the larger of the horizontal delay and the
                                // longest column run's delay is kept. Unlike the horizontal pass,
                                // this also happens in match mode.
                                float delay = GetVerticalDelayTime(mTempTargets.Count);
                                if (timeToDelay < delay)
                                {
                                    timeToDelay = delay;
                                }
                                if (doMatch == false)
                                {
                                    if (matchedItems != null)
                                    {
                                        for (int loop = 0; loop < mTempTargets.Count; ++loop)
                                        {
                                            matchedItems.Add(mTempTargets[loop]);
                                        }
                                    }
                                    return true;
                                }
                            }
                            // The run is dropped here whether or not it qualified, as in the
                            // horizontal pass.
                            mTempTargets.Clear();
                        }
                        else
                        {
                            if (mTempTargets.Count <= 0)
                            {
                                mTempTargets.Add(item);
                            }
                            else
                            {
                                 // Is the matchAny?
                                if (mTempTargets[0].Type.MatchKey == FItemType.MatchAnyMatchKey)
                                {
                                    // Same match-any head handling as in the row scan: the new
                                    // item becomes the head.
                                    mTempTargets.Insert(0, item);
                                }
                                else
                                {
                                    // If there is an overriding required match key active in the world and the item doesn't
                                    // have it, it won't count as a match and closes off the current run
                                    if ((item.Type.MatchKey == mTempTargets[0].Type.MatchKey || item.Type.MatchKey == FItemType.MatchAnyMatchKey)
                                        && (!FUtil.Valid(RequiredMatchKey) || item.Type.MatchKey == RequiredMatchKey))
                                    {
                                        // Same key and RequiredMatchKey rule as in the row scan.
                                        mTempTargets.Add(item);
                                    }
                                    else
                                    {
                                        if (CheckForMatchInternal(mTempTargets2, mTempTargets))
                                        {
                                            // A column run closed by a mismatching item gets the
                                            // same length-based delay.
                                            float delay = GetVerticalDelayTime(mTempTargets.Count);
                                            if (timeToDelay < delay)
                                            {
                                                timeToDelay = delay;
                                            }
                                            if (!doMatch)
                                            {
                                                if (matchedItems != null)
                                                {
                                                    for (int loop = 0; loop < mTempTargets.Count; ++loop)
                                                    {
                                                        matchedItems.Add(mTempTargets[loop]);
                                                    }
                                                }
                                                return true;
                                            }
                                        }

                                        // going to start a new row, so need to sneak in the previous item on if we find something
                                        // useful
                                        FItem lastItem = GetItemOnTile(x , (y - 1));
                                        mTempTargets.Clear();
                                        mTempTargets.Add(item);

                                        // sneak in the last item
                                        if (lastItem != null && lastItem.Type == FApp.ItemTypeManager.WildcardItemType)
                                        {
                                            mTempTargets.Add(lastItem);
                                        }
                                    }
                                }
                            }
                        }                        
                    }
                    // The run reaching the end of the column is checked here, since no breaking
                    // tile follows it.
                    if (CheckForMatchInternal(mTempTargets2, mTempTargets))
                    {
                        float delay = GetVerticalDelayTime(mTempTargets.Count);
                        if (timeToDelay < delay)
                        {
                            timeToDelay = delay;
                        }
                        if (doMatch == false)
                        {
                            if (matchedItems != null)
                            {
                                for (int loop = 0; loop < mTempTargets.Count; ++loop)
                                {
                                    matchedItems.Add(mTempTargets[loop]);
                                }
                            }
                            return true;
                        }
                        else
                        {
                            mTempTargets.Clear();
                        }
                    }
                }
            }

            // Nothing qualified, or both passes were off. In probe mode, reaching this point also
            // means no run was found.
            if (mTempTargets2.Count <= 0)
            {
                return false;
            }

            // In match mode the caller receives every collected item from both passes, in the
            // order they entered mTempTargets2.
            if (matchedItems != null)
            {
                for (int loop = 0; loop < mTempTargets2.Count; ++loop)
                {
                    matchedItems.Add(mTempTargets2[loop]);
                }
            }

            // All qualifying items are collected in a single call with score awarded, so the score
            // tiers and sounds reflect the whole move.
            DoMatchCollect(mTempTargets2, scoreMultiplier, true);
            return true;
        }
    }
    
    /// <summary>
    /// Sums a geometric series that starts at MatchTimeBuffer and halves each step. Example: a
    /// buffer of 0.4 and number 3 give 0.4 + 0.2 + 0.1 = 0.7. The result stays below twice the
    /// buffer, and number 0 or less returns 0.
    /// </summary>
    protected float GetVerticalDelayTime(int number)
    {
        float ret = 0.0f;
        float time = MatchTimeBuffer;
        for (int loop = 0; loop < number; ++loop)
        {
            ret += time;
            time /= 2.0f;
        }
        return ret;
    }

    /// <summary>
    /// Returns true only when temp holds at least MinimumMatchCount items. It then adds each item
    /// of temp to matchedList unless it is already there. temp is left unchanged; callers clear it
    /// themselves.
    /// </summary>
    protected bool CheckForMatchInternal(List<FItem> matchedList, List<FItem> temp)
    {
        if (temp.Count < MinimumMatchCount)
        {
            return false;
        }

        for (int loop = 0; loop < temp.Count; ++loop)
        {
            if (!matchedList.Contains(temp[loop]))
            {
                matchedList.Add(temp[loop]);
            }
        }
        return true;
    }

    /// <summary>
    /// Resolves a set of matched items and returns the score after overallScoreMultiplier. The
    /// score is returned even when awardScore is false, in which case it is not credited to the
    /// player. An empty list returns 0 before any side effect.
    /// </summary>
    public int DoMatchCollect(List<FItem> targets, int overallScoreMultiplier, bool awardScore)
    {
        if (targets.Count <= 0)
        {
            return 0;
        }

        // Every target is counted, wildcards included.
        NumberItemsMatched += targets.Count;

        // Add any additional amount to gathered resources based on player bonus setting
        int bonusResourcesAmount = 0;
        // Each unlocked bonus resource adds BonusResourcesExtraAmount. Example: two such items
        // with an extra amount of 3 give 6. The total goes only to the first normal grouping
        // scored below and is then zeroed; T or L specials never receive it.
        for (int i = 0; i < targets.Count; ++i)
        {
            if (targets[i].IsBonusResource == true && targets[i].Locked == false)
            {
                bonusResourcesAmount += BonusResourcesExtraAmount;
            }
        }


        // Neighbours are unlocked only for matches of three or more items;
        // UnlockNearbyItemsOnMatch repeats this check.
        if (targets.Count >= 3)
        {
            UnlockNearbyItemsOnMatch(targets);
        }

        // mTempStrings collects the distinct collect sound sets, which are played once each at the
        // end.
        mTempStrings.Clear();

        // mCollectedResources is refilled by the ApplyTool calls below, and its entries drive all
        // the scoring that follows.
        mCollectedResources.Clear();


        // Every matched item receives this generic tool type, so the items and their tiles process
        // the match as a tool use.
        FItemType match3Type = FApp.ItemTypeManager.GetDefaultType("ToolGeneric");
        List<FItem> wildcardTargets = new List<FItem>();
        for (int targetLoop = 0; targetLoop < targets.Count; ++targetLoop)
        {
            if (!string.IsNullOrEmpty(targets[targetLoop].Type.CollectSoundSet))
            {
                if (!mTempStrings.Contains(targets[targetLoop].Type.CollectSoundSet))
                {
                    mTempStrings.Add(targets[targetLoop].Type.CollectSoundSet);
                }
            }            

            // Skip wildcards, they will get added last
            if (targets[targetLoop].Type == FApp.ItemTypeManager.WildcardItemType)
            {
                wildcardTargets.Add(targets[targetLoop]);
                continue;
            }
            
            // This is kind of hack but we need to force the items to apply something to the gathering structure
            // in order to the collector to work correctly, but don't actually want then to apply anything in the normal
            // manner... Deep breath y'all
            FTile wasLocation = targets[targetLoop].CurrentTile;
            // The tile is read before ApplyTool runs, and DoTileMatch then acts on that stored
            // tile.
            targets[targetLoop].ApplyTool(ControlPlayer, mCollectedResources, null, match3Type, -1);
            wasLocation.DoTileMatch(ControlPlayer, null, match3Type);
        }
        // Wildcards go through the same two steps, after all other items.
        for (int wildcardLoop = 0; wildcardLoop < wildcardTargets.Count; ++wildcardLoop)
        {
            FTile wasLocation = wildcardTargets[wildcardLoop].CurrentTile;
            wildcardTargets[wildcardLoop].ApplyTool(ControlPlayer, mCollectedResources, null, match3Type, -1);
            wasLocation.DoTileMatch(ControlPlayer, null, match3Type);
        }

        // These counters decide the Power gain, the announcement variant, the stats and the final
        // tier sound.
        int num4MatchBouses = 0;
        int num5MatchBonuses = 0;
        int numSpecialBoosts = 0;
        int totalScore = 0;

        // nicePoint is the screen point for the Power flyoff and the announcement. A T or L
        // special always sets it; otherwise the first grouping of four or more sets it.
        Vector2 nicePoint = Vector2.zero;
        bool gotNicePoint = false;

    
        // Each entry holds the collected groupings for one resource ID; empty or missing entries
        // are skipped.
        for (int loop = 0; loop < mCollectedResources.NumberEntries; ++loop)
        {
            FResourceCollectorEntry entry = mCollectedResources.GetEntryByIndex(loop);
            if (entry == null || entry.Count <= 0)
            {
                continue;
            }

            List<FResourceCollectorGrouping> tlList = new List<FResourceCollectorGrouping>();

            int tlIndex = -1;
            // When CheckForTorL reports a special shape, it fills tlList with two groupings and
            // sets tlIndex to the joint's entry in the first one. Only those two groupings are
            // scored for this entry, and none of its groups is scored separately.
            if (FResourceCollectorEntry.SpecialMatches.None != entry.CheckForTorL(tlList, out tlIndex))
            {
                // Super special T or L bonus
                NumberMatches++;
                numSpecialBoosts++;
                float specialBoost = FApp.PlayerCiv.FiveMatchResourceMultiplier;
                // Example: amounts 3 and 3 with a multiplier of 2.0 give 12, and BoostAmount for
                // this resource is added on top.
                int specialBoostedAmount = Mathf.RoundToInt((float)((tlList[0].Amount + tlList[1].Amount)) * specialBoost);
                specialBoostedAmount += FApp.ResourceManager.BoostAmount(entry.ID);

                ControlPlayer.AdjustResourceAmount(entry.ID, specialBoostedAmount);
                ControlPlayer.AwardPassiveResourceBonus(entry.ID);


                int specialBoostModifier = 5;

                // Example: group scores of 30 and 30 give (30 + 30) * 5 = 300.
                int specialScore = (tlList[0].Score + tlList[1].Score) * specialBoostModifier;
                totalScore += specialScore;
                if (awardScore)
                {
            
                    // Use the joint point for the flyoff
                    FItem fly = tlList[0].Entries[tlIndex].Item;
                    // The flyoff shows the running totalScore of this call, taken from the item at
                    // the joint or, if that is empty, the first valid item in the group.
                    if (fly == null)
                    {
                        // Try and find a valid item from this set
                        fly = tlList[0].GetFirstValidItem();
                    }
                    if (fly != null)
                    {                    
                        FApp.HUD.PageGame.FlyoffScore(totalScore, (Vector2)GetScreenPosition(fly.Position));
                    }
                }
                
                // Both arms use the five-match swipe style whatever their lengths.
                ShowSwipe(tlList[0], 5, false);
                ShowSwipe(tlList[1], 5, false);


                Vector3 spawnPos = tlList[0].GetMidPoint();
                Vector3 targPos = tlList[1].GetMidPoint();
                
                
                // The resource flyoff travels from the first arm's midpoint to the second arm's.
                FApp.HUD.PageGame.QueueFlyoffResource(entry.ID, -1, specialBoostedAmount, GetScreenPosition(spawnPos), GetScreenPosition(targPos));

                nicePoint = GetScreenPosition(spawnPos);
                gotNicePoint = true;

                // Only entries flagged as Matched play the effect, all with the same delay of half
                // a SwipeDuration.
                mDMCTempTargets.Clear();
                for (int i = 0; i < tlList[0].Entries.Count; ++i)
                {
                    if (tlList[0].Entries[i].Item != null && tlList[0].Entries[i].Matched == true)
                    {
                        mDMCTempTargets.Add(tlList[0].Entries[i].Item);
                    }
                }
                for (int i = 0; i < tlList[1].Entries.Count; ++i)
                {
                    if (tlList[1].Entries[i].Item != null && tlList[1].Entries[i].Matched == true)
                    {
                        mDMCTempTargets.Add(tlList[1].Entries[i].Item);
                    }
                }
                for (int i = 0; i < mDMCTempTargets.Count; ++i)
                {
                    mDMCTempTargets[i].PlayMatchedEffect(SwipeDuration * 0.5f);
                }
                

                FApp.SoundManager.PlaySoundSet("Match5");
                // The prize box goes at the point found from the joint; a negative coordinate
                // means no place was found.
                FPoint2 specialPoint = tlList[0].FindPrizeBoxPoint(tlIndex);
                if (specialPoint.x >= 0 && specialPoint.y >= 0)
                {
                    SpawnPrizeBox(specialPoint, PrizeBoxLootTable);
                }

            }
            else
            {
                for (int groupLoop = 0; groupLoop < entry.Groups.Count; ++groupLoop)
                {
                    FResourceCollectorGrouping ret = entry.Groups[groupLoop];
                    // A grouping of one is skipped when it is a column, or when PartOfLargerGroup
                    // finds its item in a larger grouping, so that item is scored only once.
                    // Groupings of two are not filtered and score at the base multiplier.
                    if (ret.Count == 1)
                    {
                        // could be a single Column being painfully evaluated, or could be
                        // a single column in with nothing else
                        if (ret.Column || ret.Count <= 0)
                        {
                            continue;
                        }

                        // One piece, but is it part of a TorL situation?
                        FResourceCollectorGrouping partControlList;
                        partControlList = entry.PartOfLargerGroup(ret.SingleItem, 1, false, true);
                        if (partControlList != null)
                            continue;
                    }
                    // Tiers: five or more uses the five-match multiplier, scores 4x and tries a
                    // prize box. Four uses the four-match multiplier and scores 2x. Anything
                    // smaller uses the base multiplier and 1x.
                    float boost = FApp.PlayerCiv.BaseMatchResourceMultiplier;
                    int scoreBoost = 1;

                    if (ret.Count >= 5)
                    {
                        boost = FApp.PlayerCiv.FiveMatchResourceMultiplier;
                        scoreBoost = 4;
                        num5MatchBonuses++;

                        // The prize box aims at the run's third cell, two steps from MinPoint
                        // along the run; for a row starting at x = 1 it tries x = 3.
                        FPoint2 tryPoint = new FPoint2(ret.MinPoint);
                        if (ret.Row == true)
                        {
                            tryPoint.x += 2;
                        }
                        else
                        {
                            tryPoint.y += 2;
                        }

                        FPoint2 actualPoint = ret.FindPrizeBoxPoint(tryPoint);
                        if (actualPoint.x >= 0 && actualPoint.y >= 0)
                        {
                            SpawnPrizeBox(actualPoint, PrizeBoxLootTable);
                        }


                    }
                    else if (ret.Count >= 4)
                    {
                        boost = FApp.PlayerCiv.FourMatchResourceMultiplier;
                        scoreBoost = 2;
                        num4MatchBouses++;
                    }
                    if (ret.Count >= 3)
                    {
                        NumberMatches++;
                    }
                    // Example: Amount 4 with boost 1.5 gives 6, then BoostAmount and any pending
                    // bonus-resource amount are added.
                    int amountToAdd = Mathf.RoundToInt((float)ret.Amount * boost);

                    amountToAdd += FApp.ResourceManager.BoostAmount(entry.ID);
                    amountToAdd += bonusResourcesAmount;
                    bonusResourcesAmount = 0;

                    ControlPlayer.AdjustResourceAmount(entry.ID, amountToAdd);
                    bool inLastColumn = false;
                    // For a board 8 tiles wide, a MaxPoint.x of 7 reaches the last column. The row
                    // swipe and flyoff then run back toward the left.
                    if (ret.MaxPoint.x >= ((int)mTileMap.Size.x - 1))
                    {
                        // Removing the last tile in the row.. need some special safety code for swiping
                        inLastColumn = true;
                    }
                    // The score flyoff starts at the grouping's midpoint moved half a tile in x
                    // and y.
                    Vector3 flyPos = ret.GetMidPoint();
                    flyPos.x += 0.5f;
                    flyPos.y += 0.5f;

                    if (ret.Count >= 3)
                    {
                        ControlPlayer.AwardPassiveResourceBonus(entry.ID);
                    }

                    
                    // Example: a Score of 30 in a group of four adds 60. The overall multiplier is
                    // applied only at the end.
                    int scoreToAdd = ret.Score * scoreBoost;
                    totalScore += scoreToAdd;
                    if (awardScore)
                    {
                    
                        FApp.HUD.PageGame.FlyoffScore(scoreToAdd, (Vector2)GetScreenPosition(flyPos));
                    }
                    ShowSwipe(ret, ret.Count, inLastColumn);

                    // Spawn and flyoff points are tile coordinates converted with
                    // GetScreenPosition. SortItems fills mDMCTempTargets in an order that makes
                    // the staggered effects follow the flyout direction.
                    Vector3 spawnPos = Vector3.zero;
                    Vector3 flyOffPos = Vector3.zero;
                    mDMCTempTargets.Clear();
                    if (ret.Row == true)
                    {
                        if (inLastColumn)
                        {
                            spawnPos.x = ret.MinPoint.x + 1;
                            spawnPos.y = ret.MaxPoint.y + 0.5f;
                            flyOffPos.x = ret.MinPoint.x - 0.25f;
                            flyOffPos.y = ret.MinPoint.y + 0.5f;

                            // sort the items for the Delay to match the resources flyout
                            ret.SortItems(mDMCTempTargets, false, true, false);
                        }
                        else
                        {
                            spawnPos.x = ret.MaxPoint.x;
                            spawnPos.y = ret.MaxPoint.y + 0.5f;
                            flyOffPos.x = ret.MaxPoint.x + 1.25f;
                            flyOffPos.y = ret.MinPoint.y + 0.5f;

                            // sort the items for the Delay to match the resources flyout
                            ret.SortItems(mDMCTempTargets, true, false, false);
                        }
                    }
                    else
                    {
                        // A column flyout spawns from the top end of the grouping and flies off
                        // below MinPoint.
                        spawnPos = ret.MaxPoint.ToVector3(0.5f);

                        if (inLastColumn)
                        {
                            flyOffPos.x = ret.MinPoint.x - 0.5f;
                        }
                        else
                        {
                            flyOffPos.x = ret.MinPoint.x + 0.5f;
                        }
                        flyOffPos.y = ret.MinPoint.y - 0.25f;

                        // sort the items for the Delay to match the resources flyout
                        ret.SortItems(mDMCTempTargets, false, false, true);
                    }



                    FApp.HUD.PageGame.QueueFlyoffResource(entry.ID, -1, amountToAdd, GetScreenPosition(spawnPos), GetScreenPosition(flyOffPos));

                    for (int destroyLoop = 0; destroyLoop < mDMCTempTargets.Count; ++destroyLoop)
                    {
                        // The delays are staggered along the sorted items: with a SwipeDuration of
                        // 1, three items start at 0.4, 0.6 and 0.8.
                        mDMCTempTargets[destroyLoop].PlayMatchedEffect(SwipeDuration * 0.4f + SwipeDuration * 0.2f * destroyLoop);
                    }

                    // Only the first grouping of four or more sets nicePoint, and only if no
                    // earlier grouping or special has set it.
                    if (ret.Count >= 4 && gotNicePoint == false)
                    {
                        nicePoint = GetScreenPosition(spawnPos);
                        gotNicePoint = true;
                    }
                }
            }        

        }
        
        FApp.HUD.PageGame.UpdateResources = true;
        // Each bonus match is worth one Power. Example: one four-match and one T or L special add
        // 2, but only while PowerPanelOn is set and Power isn't at its maximum. The announcement
        // is still shown when Power is maxed, using its full variant.
        if (num4MatchBouses + num5MatchBonuses + numSpecialBoosts > 0 && PowerPanelOn == true)
        {
            bool powerMaxed = ControlPlayer.Resources.IsMaxed("Power");
            if (powerMaxed == false)
            {
                ControlPlayer.AdjustResourceAmount("Power", num4MatchBouses + num5MatchBonuses + numSpecialBoosts);

                if (gotNicePoint)
                {
                    FApp.HUD.PageGame.PowerFlyoff(nicePoint);
                }
                else
                {
                    int retNum = ControlPlayer.GetResourceAmount("Power");
                    FApp.HUD.PageGame.CelebratePower(retNum - 1);
                }
            }
            if (gotNicePoint == true)
            {
                // The announcement is moved 100 units from nicePoint on y, by decreasing a
                // positive y and increasing any other.
                if (nicePoint.y > 0.0f)
                {
                    nicePoint.y = nicePoint.y - 100.0f;
                }
                else
                {
                    nicePoint.y = nicePoint.y + 100.0f;
                }
                Match4Announce(nicePoint, powerMaxed, (num5MatchBonuses > 0 || numSpecialBoosts > 0));
            }
        }

        // The multiplier is applied after all flyoffs, so the flyoffs show unmultiplied scores,
        // while the return value and the awarded score are multiplied.
        totalScore *= overallScoreMultiplier;

        if (awardScore)
        {
            ControlPlayer.Score += totalScore;
            FApp.HUD.PageGame.UpdateScore = true;
            
            ControlPlayer.ScoreAccounting.ItemsGathered += totalScore;
        }

        // The stats are recorded on every call, including zero counts.
        FStat.Match4.Add(num4MatchBouses);
        FStat.Match5.Add(num5MatchBonuses);
        FStat.MatchSpecial.Add(numSpecialBoosts);

        // Each distinct collect sound plays once, then one tier sound. T or L specials aren't
        // counted in num5MatchBonuses, so a special-only match ends with Match3 here after playing
        // Match5 in the loop.
        for (int i = 0; i < mTempStrings.Count; ++i)
        {
            FApp.SoundManager.PlaySoundSet(mTempStrings[i]);
        }
        
        if (num5MatchBonuses > 0)
        {
            FApp.SoundManager.PlaySoundSet("Match5");
        }
        else if (num4MatchBouses > 0)
        {
            FApp.SoundManager.PlaySoundSet("Match4");
        }
        else
        {
            FApp.SoundManager.PlaySoundSet("Match3");
        }

        return totalScore;
    }

    /// <summary>
    /// Draws one swipe across a grouping in screen space. Rows run left to right, or right to left
    /// when inLastColumn is set. Columns run from above MaxPoint down to MinPoint. A count of 3 or
    /// 4 picks that style; any other count, including counts below 3, uses Match5.
    /// </summary>
    protected void ShowSwipe(FResourceCollectorGrouping grp, int count, bool inLastColumn = false)
    {
        Vector3 spos, epos;
        if (grp.Row == true)
        {
            if (inLastColumn)
            {
                // The reversed row swipe starts one tile past MaxPoint.x and ends a quarter tile
                // into MinPoint.
                spos = GetScreenPosition(new Vector3(grp.MaxPoint.x + 1, grp.MaxPoint.y + 0.5f, 0));
                epos = GetScreenPosition(new Vector3(grp.MinPoint.x + 0.25f, grp.MinPoint.y + 0.5f, 0));
            }
            else
            {
                spos = GetScreenPosition(new Vector3(grp.MinPoint.x, grp.MinPoint.y + 0.5f, 0));
                epos = GetScreenPosition(new Vector3(grp.MaxPoint.x + 0.75f, grp.MaxPoint.y + 0.5f, 0));
            }
        }
        else
        {
            // The column swipe starts one tile above MaxPoint.y and ends a quarter tile above
            // MinPoint.y.
            spos = GetScreenPosition(new Vector3(grp.MaxPoint.x + 0.5f, grp.MaxPoint.y + 1, 0));
            epos = GetScreenPosition(new Vector3(grp.MinPoint.x + 0.5f, grp.MinPoint.y + 0.25f, 0.25f));
        }

        FUISwipe swipe = new FUISwipe(string.Empty);
        if (count == 3)
        {
            swipe.Start(FApp.HUD.PageGame, spos, epos, FUISwipe.Styles.Match3);
        }
        else if (count == 4)
        {
            swipe.Start(FApp.HUD.PageGame, spos, epos, FUISwipe.Styles.Match4);
        }
        else
        {
            swipe.Start(FApp.HUD.PageGame, spos, epos, FUISwipe.Styles.Match5);
        }
    }

    /// <summary>
    /// Builds a temporary title-and-details popup at a screen position. match5 picks the title,
    /// alreadyFull picks the details text and animation, and the node removes itself when its
    /// sequence ends.
    /// </summary>
    public void Match4Announce(Vector2 position, bool alreadyFull, bool match5)
    {
        FNode container = new FNode("m4announce");

        // Attention       
        string titleText;
        if (match5)
        {
            titleText = FLoc.GetString("Match5.Announce.Title");
        }
        else
        {
            titleText = FLoc.GetString("Match4.Announce.Title");
        }

        FLabel attention = new FLabel("m4title", "DimboBodyStroke", titleText);
        attention.PointSize = 55;
        attention.Color = FUtil.ColorFromHex("03f2ed");
        container.AddChild(attention);

        string details;
        if (alreadyFull)
        {
            details = FLoc.GetString("Match4.Announce.DetailsFull");
        }
        else
        {
            details = FLoc.GetString("Match4.Announce.Details");
        }

        FLabel detailLabel = new FLabel("m4details", "DimboBodyStroke", details);
        detailLabel.PointSize = 35;
        detailLabel.Position = new Vector2(0, -40);

        // A grey details line marks the already-full variant.
        if (alreadyFull)
        {
            detailLabel.Color = FUtil.ColorFromHex("bbbbbb");
        }

        container.AddChild(detailLabel);


        // The container is added to the page before its position is clamped to the page extents.
        FApp.HUD.PageGame.AddChild(container);
        // Make sure it is fully on screen horizontally
        float detailWidth = (0.5f * Mathf.Max(attention.TextWidth, detailLabel.TextWidth)) + 25;
        if ((position.x - detailWidth) < FApp.HUD.PageGame.Extents.xMin)
        {
            position.x = FApp.HUD.PageGame.Extents.xMin + detailWidth;
        }
        if ((position.x + detailWidth) > FApp.HUD.PageGame.Extents.xMax)
        {
            position.x = FApp.HUD.PageGame.Extents.xMax - detailWidth;
        }
        container.Position = position;
        // The popup starts tiny and transparent, so the sequence below animates it in.
        container.Scale = 0.01f;
        container.Alpha = 0;

        FNodeAction seq;
        if (alreadyFull)
        {
            // Full variant: it scales to 1 with a back ease while fading in over 0.25 s, holds 1
            // s, then slides by (0, -30) and fades over 0.2 s before removing itself.
            seq = new FNodeActionSequence(
                        new FNodeActionSpawn(

                            new FNodeActionTweenPropertyToFloat(0.25f, "Scale", 1.0f, GoEaseType.BackEaseOut),
                            new FNodeActionTweenPropertyToFloat(0.25f, "Alpha", 1.0f)
                            ),
                        new FNodeActionDelay(1),
                        new FNodeActionSpawn(

                            new FNodeActionTweenPropertyByVector2(0.2f, "Position", new Vector2(0, -30), GoEaseType.BackEaseIn),
                            new FNodeActionTweenPropertyToFloat(0.2f, "Alpha", 0.0f, GoEaseType.SineEaseIn)
                            ),
                        new FNodeActionCallMethod(delegate() { container.RemoveFromContainer(); }, true)
                        );
        }
        else   // normal Match4Announcment
        {
            // Normal variant: it overshoots to cSwapScale and returns to 1 over 0.15 s each while
            // fading in over 0.25 s, holds 1 s, then shrinks to 0.25 and fades over 0.2 s before
            // removing itself.
            seq = new FNodeActionSequence(
                        new FNodeActionSpawn(

                            new FNodeActionSequence(
                                    new FNodeActionTweenPropertyToFloat(0.15f, "Scale", cSwapScale),
                                    new FNodeActionTweenPropertyToFloat(0.15f, "Scale", 1.0f)
                                ),
                            new FNodeActionTweenPropertyToFloat(0.25f, "Alpha", 1.0f)
                            ),
                        new FNodeActionDelay(1),
                        new FNodeActionSpawn(

                            new FNodeActionTweenPropertyToFloat(0.2f, "Scale", 0.25f),
                            new FNodeActionTweenPropertyToFloat(0.2f, "Alpha", 0.0f, GoEaseType.SineEaseIn)
                            ),
                        new FNodeActionCallMethod(delegate() { container.RemoveFromContainer(); }, true)
                        );
        }



        container.AddAction(seq);
    }

    /// <summary>
    /// Unlocks each locked item with UnlockWithNearbyMatch that sits on a tile next to a matched
    /// item, in the four directions. Items are gathered first and deduplicated, so an item next to
    /// several matched items gets Unlock(1) only once. Lists of fewer than three items do nothing.
    /// </summary>
    protected void UnlockNearbyItemsOnMatch(List<FItem> items)
    {
        if (items == null || items.Count < 3)
        {
            return;
        }

        mUnlockNearbyTempTargets.Clear();
        int i = 0;
        for (int loop = 0; loop < items.Count; ++loop)
        {
            // Every item on the neighbour tile is checked, not only the one GetItem returns.
            FTile tile = mTileMap.GetTile(items[loop].CurrentTile.Point.x - 1, items[loop].CurrentTile.Point.y);
            if (tile != null)
            {
                for (i = 0; i < tile.Items.Count; ++i)
                {
                    FItem item = tile.Items[i];
                    if (item != null && mUnlockNearbyTempTargets.Contains(item) == false && item.Locked == true
                        && item.Type.UnlockWithNearbyMatch == true)
                    {
                        mUnlockNearbyTempTargets.Add(item);
                    }
                }
            }
            tile = mTileMap.GetTile(items[loop].CurrentTile.Point.x + 1, items[loop].CurrentTile.Point.y);
            if (tile != null)
            {
                for (i = 0; i < tile.Items.Count; ++i)
                {
                    FItem item = tile.Items[i];
                    if (item != null && mUnlockNearbyTempTargets.Contains(item) == false && item.Locked == true
                        && item.Type.UnlockWithNearbyMatch == true)
                    {
                        mUnlockNearbyTempTargets.Add(item);
                    }
                }
            }
            tile = mTileMap.GetTile(items[loop].CurrentTile.Point.x, items[loop].CurrentTile.Point.y - 1);
            if (tile != null)
            {
                for (i = 0; i < tile.Items.Count; ++i)
                {
                    FItem item = tile.Items[i];
                    if (item != null && mUnlockNearbyTempTargets.Contains(item) == false && item.Locked == true
                        && item.Type.UnlockWithNearbyMatch == true)
                    {
                        mUnlockNearbyTempTargets.Add(item);
                    }
                }
            }


            tile = mTileMap.GetTile(items[loop].CurrentTile.Point.x, items[loop].CurrentTile.Point.y + 1);
            if (tile != null)
            {
                for (i = 0; i < tile.Items.Count; ++i)
                {
                    FItem item = tile.Items[i];
                    if (item != null && mUnlockNearbyTempTargets.Contains(item) == false && item.Locked == true
                        && item.Type.UnlockWithNearbyMatch == true)
                    {
                        mUnlockNearbyTempTargets.Add(item);
                    }
                }
            }
        }

        // Unlocking happens after the scan, so the Locked checks above see the state from before
        // this match.
        for (i = 0; i < mUnlockNearbyTempTargets.Count; ++i)
        {
            mUnlockNearbyTempTargets[i].Unlock(1);
        }
        
    }


    /// <summary>
    /// All three overloads end in the tile version, which returns null when no tile is given.
    /// </summary>
    public FItem GetItemOnTile(FPoint2 p)
    {
        return GetItemOnTile(mTileMap.GetTile(p));
    }
    public FItem GetItemOnTile(int x, int y)
    {
        return GetItemOnTile(mTileMap.GetTile(x, y));
    }
    public FItem GetItemOnTile(FTile tile)
    {
        if (tile == null)
        {
            return null;
        }
        return tile.GetItem();
    }

    /// <summary>
    /// Checks the four orthogonal neighbours in the order x - 1, x + 1, y - 1, y + 1 and returns
    /// the first whose terrain type matches, or null if none does.
    /// </summary>
    public FTile GetAdjacentTileType(int x, int y, FTerrainType terrainType)
    {
        FTile tile;

        tile = mTileMap.GetTile(x - 1, y);
        if (tile != null && tile.Type == terrainType)
        {
            return tile;
        }
        tile = mTileMap.GetTile(x + 1, y);
        if (tile != null && tile.Type == terrainType)
        {
            return tile;
        }
        tile = mTileMap.GetTile(x, y - 1);
        if (tile != null && tile.Type == terrainType)
        {
            return tile;
        }
        tile = mTileMap.GetTile(x, y + 1);
        if (tile != null && tile.Type == terrainType)
        {
            return tile;
        }

        return null;
    }

    /// <summary>
    /// Picks a random tile that holds an item, excluding safeUnit's whole row and column, items
    /// whose Name equals safeType, and, when skipLocked is set, locked items. Returns null when no
    /// tile qualifies.
    /// </summary>
    public FTile GetRandomTile(FUnit safeUnit, string safeType, bool skipLocked)
    {
        mTempTiles.Clear();
        for (int y = 0; y < mTileMap.Size.y; ++y)
        {
            if (safeUnit != null)
            {
                if (y == safeUnit.CurrentTile.Point.y)
                {
                    continue;
                }
            }
            for (int x = 0; x < mTileMap.Size.x; ++x)
            {
                if (safeUnit != null)
                {
                    if (x == safeUnit.CurrentTile.Point.x)
                    {
                        continue;
                    }
                }
                FTile tile = mTileMap.GetTile(x, y);
                if (tile == null)
                {
                    continue;
                }
                FItem item = tile.GetItem();
                if (item == null)
                {
                    continue;
                }

                if (safeType == item.Name)
                {
                    continue;

                }

                if (skipLocked == true && item.Locked == true)
                {
                    continue;
                }

                mTempTiles.Add(tile);
            }
        }

        if (mTempTiles.Count <= 0)
        {
            return null;
        }
        int pick = Random.RangeIntExclusive(0, mTempTiles.Count);
        return mTempTiles[pick];
    }

    public bool LockRandomItem()
    {
        // No unit is spared and locked items are skipped, so only an unlocked item can be picked.
        FTile tile = GetRandomTile(null, string.Empty, true);
        if (tile == null)
        {
            return false;
        }
        FItem item = tile.GetItem();
        if (item == null)
        {
            return false;
        }

        // The chosen item is locked with LockHitpoints; the method returns false only when no tile
        // or item was found.
        item.Lock(LockHitpoints);

        return true;
    }

    /// <summary>
    /// Appends the items around point to results without clearing it. Cases 0 to 3 are the
    /// orthogonal neighbours, so diagonal set to false just stops after them. An empty or null
    /// itemType accepts any item, and positions without an item are skipped.
    /// </summary>
    public void GetNeighborItems(string itemType, FPoint2 point, List<FItem> results, bool diagonal = true)
    {
        int x = point.x;
        int y = point.y;

        FPoint2 other = new FPoint2(-1, -1);
        int count = 8;
        if (diagonal == false)
        {
            count = 4;
        }
        for (int loop = 0; loop < count; ++loop)
        {
            switch (loop)
            {
                case 0: // top
                    other.x = x;
                    other.y = y - 1;
                    break;
                case 1: // right
                    other.x = x + 1;
                    other.y = y;
                    break;
                case 2: // bottom
                    other.x = x;
                    other.y = y + 1;
                    break;
                case 3: // left
                    other.x = x - 1;
                    other.y = y;
                    break;
                case 4: // upper left
                    other.x = x - 1;
                    other.y = y - 1;
                    break;
                case 5: // upper right
                    other.x = x + 1;
                    other.y = y - 1;
                    break;
                case 6: // lower right
                    other.x = x + 1;
                    other.y = y + 1;
                    break;
                case 7: // lower left
                    other.x = x - 1;
                    other.y = y + 1;
                    break;
            }

            FItem item = GetItemOnTile(other);
            if (item == null)
            {
                continue;
            }

            if (string.IsNullOrEmpty(itemType) || item.IsType(itemType))
            {
                results.Add(item);
            }
        }
    }

    public void GetColumnItems(string itemType, FPoint2 point, List<FItem> results, bool up = true, bool down = true)
    {
        // The x stays fixed at the point's column; only y changes in the scans below.
        FPoint2 other = new FPoint2(point.x, -1);

        if (up == true)
        {
            // The y + 1 direction is scanned first, nearest first, and the point itself is never
            // included.
            for (int yloop = point.y + 1; yloop < mTileMap.Size.y; ++yloop)
            {
                other.y = yloop;
                FItem item = GetItemOnTile(other);
                if (item == null)
                {
                    continue;
                }
                if (string.IsNullOrEmpty(itemType) || item.IsType(itemType))
                {
                    results.Add(item);
                }
            }
        }
        if (down == true)
        {
            // The y - 1 direction follows, from the nearest tile down to y = 0.
            for (int yloop = point.y - 1; yloop >= 0; --yloop)
            {
                other.y = yloop;
                FItem item = GetItemOnTile(other);
                if (item == null)
                {
                    continue;
                }
                if (string.IsNullOrEmpty(itemType) || item.IsType(itemType))
                {
                    results.Add(item);
                }
            }
        }
    }

    public void GetRowItems(string itemType, FPoint2 point, List<FItem> results, bool left = true, bool right = true)
    {
        // Scans left from x - 1 down to 0 first, then right to the map edge, nearest first each
        // way, with the same type filter as the other scans.
        FPoint2 other = new FPoint2(-1, point.y);

        if (left == true)
        {
            for (int xloop = point.x - 1; xloop >= 0; --xloop)
            {
                other.x = xloop;
                FItem item = GetItemOnTile(other);
                if (item == null)
                {
                    continue;
                }
                if (string.IsNullOrEmpty(itemType) || item.IsType(itemType))
                {
                    results.Add(item);
                }
            }
        }
        if (right == true)
        {
            for (int xloop = point.x + 1; xloop < mTileMap.Size.x; ++xloop)
            {
                other.x = xloop;
                FItem item = GetItemOnTile(other);
                if (item == null)
                {
                    continue;
                }
                if (string.IsNullOrEmpty(itemType) || item.IsType(itemType))
                {
                    results.Add(item);
                }
            }
        }
    }


    public void GetMapItems(string itemType, List<FItem> results)
    {
        // An unknown type or an ID outside mAbstractItemLists adds nothing. Otherwise every listed
        // item of that abstract type is appended, whatever tile it is on.
        int type = FApp.ItemTypeManager.GetAbstractTypeID(itemType);
        if (type < 0 || type >= mAbstractItemLists.Count)
        {
            return;
        }

        List<FItem> targets = mAbstractItemLists[type];
        for (int loop = 0; loop < targets.Count; ++loop)
        {
            results.Add(targets[loop]);
        }
    }

	public FItem GetItemByTriggerName(string name)
	{
		// Returns the first item in mItems order whose TriggerName equals name, or null if none
		// does.
		for (int i = 0; i < mItems.Count; ++i)
		{
			if (mItems[i].TriggerName == name)
			{
				return mItems[i];
			}
		}
		
		return null;
	}
	
	public void GetItemsByTriggerName(string name, List<FItem> results)
	{
		// Appends every item whose TriggerName equals name, in mItems order, without clearing
		// results.
		for (int i = 0; i < mItems.Count; ++i)
		{
			if (mItems[i].TriggerName == name)
			{
				results.Add(mItems[i]);
			}
		}
	}
    


}
