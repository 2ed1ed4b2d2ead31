/*
 * Runs one match on the world: it creates and tracks items and units, drives the per-frame loop,
 * decides when the match ends, and records the result. It also handles tile lookup, selection and
 * tapping for the human player. Update advances turns while the match is active, then ticks
 * triggers, consumables, players and units, then flushes the destroy queue into CheckObjectives.
 * CheckObjectives either queues a finish reason or calls StartFinishSequence, which sets
 * mGameFinishState and a timer that Update counts down before pushing the game-over page.
 * RegisterGame sets mState to Over and then awards score, lives, stars and gold, sends analytics
 * and saves. A loss by objective registers at once, while a win registers only after PopPrizebox
 * has emptied mPrizeBoxes.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Text;
using System.Resources;
using System.Collections;
using System.Collections.Generic;
using Yodo1SDK.KRSNS;

//----------------------------------------
public partial class FWorld : MonoBehaviour
{
    /// <summary>
    /// Builds an item of the given type at world coordinates and registers it everywhere it must be
    /// tracked. It returns null, with no ID used, when the type is null, when no owner can be
    /// resolved, or when the type's class is neither Item nor Mob. The steps run in a set order:
    /// Initialize, then the ID, then SetType with the owner, then position. Registration comes
    /// next, followed by owner.AddItem, statistics, locking and finally the forced trigger name.
    /// </summary>
    public FItem CreateItem(FItemType newType, float x, float y, FPlayer player = null)
    {
        if (newType == null)
        {
            return null;
        }

        // Player
        FPlayer owner = player;
        // Owner resolution only runs when no player is passed in. SpawnAsHuman is tested before
        // SpawnAsAI, so a type with both flags set goes to the human player. A type with neither
        // flag goes to the World player.
        if (owner == null)
        {
            if (newType.SpawnAsHuman)
            {
                owner = GetPlayer(FPlayer.Types.Human);
            }
            else if (newType.SpawnAsAI)
            {
                owner = GetPlayer(FPlayer.Types.AI);
            }
            else
            {
                owner = GetPlayer(FPlayer.Types.World);
            }
            // If no player of the wanted type exists, nothing is created, and mNextItemID and
            // MobIncrement are left unchanged.
            if (owner == null)
            {
                return null;
            }
        }

        // Create item
        FItem item = null;
        FUnit unit = null;
        FMob mob = null;
        // Only the Item and Mob classes produce an object. Any other class leaves item null, and
        // the check below returns before an ID is taken.
        switch (newType.Class)
        {
            case FItemType.Classes.Item:
                item = new FItem();
                break;
            // A mob is held in three locals. unit feeds mUnits and owner.AddItem, and item carries
            // the common path that follows.
            case FItemType.Classes.Mob:
                mob = new FMob();
                unit = mob;
                item = mob;

                // Apply TriggerName if this is a Mob
                if (FUtil.Valid(MobBaseName) && newType.IsType("Mobs"))
                {
                    // The trigger name is MobBaseName followed by the counter. For example, base
                    // "Mob" with MobIncrement 3 gives "Mob3" and the counter moves to 4. The
                    // counter advances only for mobs of the "Mobs" type while MobBaseName passes
                    // FUtil.Valid.
                    item.TriggerName = MobBaseName + MobIncrement.ToString();
                    MobIncrement++;
                }
                break;
        }

        if (item == null)
        {
            return null;
        }

        item.Initialize();

        // Apply a new id
        item.ID = mNextItemID;
        // IDs are handed out from mNextItemID only after every early return, so they keep
        // increasing with no gaps caused by failed creations. GetItemByID matches against these
        // values.
        mNextItemID++;

        // Apply the type
        item.SetType(newType, owner);
        item.SetPosition(x, y);

        // Track the item
        mItems.Add(item);
        // Only mobs enter mUnits, which is the list Update ticks every frame. Plain items live
        // only in mItems.
        if (unit != null)
        {
            mUnits.Add(unit);
        }

        // Add the item
        owner.AddItem(item, unit);

        // Track surprise effect
        if (owner.IsAI && item.Type.Threat > 0)
        {
            // An AI-owned item whose type has positive Threat stamps the current round into
            // LastMobSpawnRound.
            LastMobSpawnRound = NumberRounds;
        }

        // Track various statistics
        TrackAbstractItem(newType, 1);
        // Statistics are recorded twice: for the type with a count of one, and for the live item
        // itself.
        TrackAbstractItemActive(item);

        // Check for immediate lock
        if (item.Type.Locked)
        {
            // Types flagged Locked start locked with the type's LockPoints.
            item.Lock(item.Type.LockPoints);
        }

        // Handle forced trigger name
        if (FUtil.Valid(item.Type.ForcedTriggerName))
        {
            // This runs last, so a type's ForcedTriggerName overwrites any name built from
            // MobBaseName above.
            item.TriggerName = item.Type.ForcedTriggerName;
        }

        return item;
    }

    /// <summary>
    /// The z component is dropped. Only x and y reach the main overload.
    /// </summary>
    public FItem CreateItem(FItemType newType, Vector3 position, FPlayer owner = null)
    {
        return CreateItem(newType, position.x, position.y, owner);
    }

    public FItem CreateItem(FItemType newType, FPoint2 position, FPlayer owner = null)
    {
        // Treats the point as a tile index and centres the item inside that tile. For example,
        // tile (2,5) becomes (2.5,5.5), and GetTileFromPoint(Vector3) floors that back to (2,5).
        return CreateItem(newType, position.x + 0.5f, position.y + 0.5f, owner);
    }

    /// <summary>
    /// Does a linear scan of mItems, so cost grows with the item count. Negative IDs are rejected
    /// without scanning, and an ID with no match also yields null.
    /// </summary>
    public FItem GetItemByID(int id)
    {
        if (id < 0)
        {
            return null;
        }

        for (int i = 0; i < mItems.Count; i++)
        {
            if (mItems[i].ID == id)
            {
                return mItems[i];
            }
        }
        return null;
    }
    /// <summary>
    /// Runs once per frame. Either the finish branch or the active branch runs, never both. The
    /// finish branch handles GameOver or GameMaybeOver; the active branch advances turns and the
    /// match manager. Triggers, consumables, players, units and the destroy queue are processed
    /// every frame after that branch, whatever the state.
    /// </summary>
    private void Update()
    {
        using (new FScopedPerf("FWorld.Update"))
        {
            float dt = Time.deltaTime;

            // Update numbers
            mUpdateNumber++;

            // Handle game finish
            if (GameOver || GameMaybeOver)
            {
                if (mGameFinishTimer > 0.0f)
                {
                    mGameFinishTimer -= dt;
                    // The page is pushed only on the frame the timer crosses zero. After that the
                    // timer is no longer positive, so this block is skipped from then on.
                    if (mGameFinishTimer <= 0.0f)
                    {
                        // Running out of turns gets its own page. Every other finish state uses
                        // the generic game-over page.
                        if (GameFinishState == OverStates.LoseTurns)
                        {
                            FApp.HUD.PushPage(FApp.HUD.PageGameOutOfTurns);
                        }
                        else
                        {
                            FApp.HUD.PushPage(FApp.HUD.PageGameOver);
                        }
                    }
                    else
                    {
                        // Fireworks

                        if (mFireworkTimer > 0.0f)
                        {
                            // mFireworkTimer is positive only after a win, because
                            // StartFinishSequence sets it to 0.01 for a win and -1 otherwise.
                            // Losses therefore never spawn fireworks. After each spawn the timer
                            // is re-armed with a random 0.15 to 0.35 seconds.
                            mFireworkTimer -= dt;
                            if (mFireworkTimer <= 0.0f)
                            {
                                CreateRandomFirework();
                                mFireworkTimer = FRandom.Generic.RangeFloat(0.15f, 0.35f);
                            }
                        }

                        // Cheer
                        if (mCheerTimer > 0.0f)
                        {
                            // mCheerTimer starts at 0.1 from StartFinishSequenceWin or
                            // StartFinishSequenceLose. It fires once, playing Victory or Defeat on
                            // the control player's units depending on Won.
                            mCheerTimer -= dt;
                            if (mCheerTimer <= 0.0f)
                            {
                                if (Won)
                                {
                                    PlayAnimationOnUnits(ControlPlayer.ID, "Victory", false);
                                }
                                else
                                {
                                    PlayAnimationOnUnits(ControlPlayer.ID, "Defeat", false);
                                }
                                // A negative value fails the positive check above, so the cheer
                                // animation is triggered only once per finish sequence.
                                mCheerTimer = -1.0f;    // Long enough
                            }
                        }
                    }
                }
            }
            else if (Active)
            {
                // Handle current turn player
                if (!WaitingOnItems)
                {
                    // A new turn player is chosen only while WaitingOnItems is false. It happens
                    // when no player has been picked yet (negative ID) or when IncrementTurnPlayer
                    // is set. ResurrectGame sets the ID to 0 directly, so this does not fire again
                    // after a resurrection.
                    if (mTurnPlayerID < 0 || IncrementTurnPlayer)
                    {
                        SetNextTurnPlayer();
                    }
                }

                // Update the match manager
                mMatchManager.Update(dt);
            }

            // Update world animations
            if (mTriggers != null)
            {
                // mTriggers may be null, and the guard lets a world without triggers still update.
                mTriggers.Update(dt);
            }

            UpdateConsumables(dt);

            // Clear state variables
            mItemsSwapping.Clear();

            // Update players
            for (int i = 0; i < mPlayers.Count; i++)
            {
                mPlayers[i].Update(dt);
            }

            // Update units
            for (int i = 0; i < mUnits.Count; i++)
            {
                mUnits[i].Update(dt);
            }

            // Handle destroy queue
            if (mDestroyQueue.Count > 0)
            {
                // The queue is flushed after players and units have updated this frame. Each
                // entry's TypeID is compared before DestroyItem is called on it, so a destroyed
                // hut is noted.
                bool hutDestroyed = false;

                for (int i = 0; i < mDestroyQueue.Count; i++)
                {
                    if (mDestroyQueue[i].TypeID == sHutID)
                    {
                        hutDestroyed = true;
                    }

                    DestroyItem(mDestroyQueue[i]);
                }
                // The queue is emptied only after every entry has been destroyed.
                mDestroyQueue.Clear();

                // Objectives are checked with neither immediate flag. A destroyed hut sets the
                // special-loss flag, so if an objective has failed, the objective-failed display
                // is shown instead of a normal finish.
                CheckObjectives(false, false, hutDestroyed);
            }
        }
    }
    /// <summary>
    /// PauseGame and ResumeGame each check mState themselves. A toggle outside the Active and
    /// Paused states therefore changes nothing.
    /// </summary>
    public void TogglePause()
    {
        if (Paused)
        {
            ResumeGame();
        }
        else
        {
            PauseGame();
        }
    }
    public void PauseGame()
    {
        // Only an active match can be paused. Pregame and Over are left as they are.
        if (mState != States.Active)
        {
            return;
        }

        mState = States.Paused;
    }
    public void ResumeGame()
    {
        // Only a paused match can resume.
        if (mState != States.Paused)
        {
            return;
        }

        mState = States.Active;
    }
    public void StartGame()
    {
        // Runs only once, from Pregame. Objectives are notified before players, and a second call
        // returns here without notifying anyone.
        if (mState != States.Pregame)
        {
            return;
        }

        mState = States.Active;

        // Notify objectives
        for (int i = 0; i < mObjectives.Count; i++)
        {
            mObjectives[i].StartGame();
        }

        // Notify players
        for (int i = 0; i < mPlayers.Count; i++)
        {
            mPlayers[i].StartGame();
        }
    }
    /// <summary>
    /// Updates every objective, then picks at most one outcome in this order: all completed means a
    /// win, any failed means a loss by objective, otherwise no turns left means a loss by turns.
    /// The immediate flags choose between starting the finish sequence now and only queueing the
    /// reason. With no objectives the method returns at once, so such a level never finishes
    /// through here.
    /// </summary>
    public void CheckObjectives(bool winImmediate, bool loseImmediate, bool triggerSpecialLoss = false)
    {
        // Check for win conditions
        if (mObjectives.Count <= 0)
        {
            return;
        }

        FApp.HUD.PageGame.UpdateObjectives = true;

        // An objective counts as done when it is Completed or is a FailObjective. For example, one
        // completed objective plus one FailObjective gives everyCompleted true. Because the win
        // test is made first, it takes priority over any failure recorded in the same pass.
        bool everyCompleted = true;
        bool oneFailed = false;

        // Both lists are rebuilt on every call, so only objectives failed in this pass supply tips
        // and texts.
        mFailObjectiveTips.Clear();
        mFailedObjectives.Clear();

        // Update each objective
        for (int i = 0; i < mObjectives.Count; i++)
        {
            mObjectives[i].Update();

            // Track states
            if ((!mObjectives[i].Completed) && (!mObjectives[i].FailObjective))
            {
                everyCompleted = false;
            }
            if (mObjectives[i].Failed)
            {
                oneFailed = true;

                // Add failure tip if available
                if (!string.IsNullOrEmpty(mObjectives[i].FailedTipName))
                {
                    // Only failed objectives with a non-empty tip name or fail text contribute.
                    // Objectives with empty strings are skipped and do not enter the random picks
                    // below.
                    mFailObjectiveTips.Add(mObjectives[i].FailedTipName);
                }

                if (!string.IsNullOrEmpty(mObjectives[i].FailText))
                {
                    mFailedObjectives.Add(mObjectives[i].FailText);
                }
            }
        }

        // Check game finish states
        if (everyCompleted)
        {
            if (winImmediate)
            {
                StartFinishSequence(OverStates.Win);
            }
            else
            {
                QueueFinishGame(OverStates.Win);
            }
        }
        else if (oneFailed)
        {
            if (mFailObjectiveTips.Count > 0)
            {
                // One failed objective's tip is picked at random from the list. For example, with
                // two tips the index lands on one of the two entries. The fail text below is
                // chosen separately, so the tip and the text can come from different objectives.
                int randomIndex = Random.RangeIntExclusive(0, mFailObjectiveTips.Count);
                mFailedObjectiveTip = FTipManager.GetFailTip(mFailObjectiveTips[randomIndex]);
            }

            if (mFailedObjectives.Count > 0)
            {
                int randomIndex = Random.RangeIntExclusive(0, mFailedObjectives.Count);
                mFailedObjectiveText = mFailedObjectives[randomIndex];
            }

            // The special-loss flag takes priority over loseImmediate. StartSpecialFinishSequence
            // only shows the objective-failed display and sets no finish state.
            if (triggerSpecialLoss)
            {
                StartSpecialFinishSequence(OverStates.LoseObjective);
            }
            else if (loseImmediate)
            {
                StartFinishSequence(OverStates.LoseObjective);
            }
            else
            {
                QueueFinishGame(OverStates.LoseObjective);
            }
        }
        else if (TurnsOn &&
                 ControlPlayer.GetResourceAmount("Turns") <= 0)
        {
            // The turns test is reached only when no objective failed and not all are done. It
            // also requires TurnsOn and a Turns resource at or below zero.
            if (loseImmediate)
            {
                StartFinishSequence(OverStates.LoseTurns);
            }
            else
            {
                QueueFinishGame(OverStates.LoseTurns);
            }
        }
    }
    /// <summary>
    /// Continues a finished match by granting extra turns. It returns false when there are no
    /// players or when the match was already registered. Otherwise it clears both the queued and
    /// the active finish state and the finish timer, adds the turns, and starts the turn of the
    /// player at list index 0.
    /// </summary>
    public bool ResurrectGame(int turns)
    {
        if (mPlayers == null ||
            mPlayers.Count <= 0)
        {
            return false;
        }

        // StartFinishSequence registers objective losses at once, which sets Over. So only a
        // LoseTurns finish, or a finish that was queued but not started, can reach the code below.
        if (mState == States.Over)
        {
            return false;
        }

        // Play cool effect
        FApp.SoundManager.PlaySoundSet("ResurrectGame");

        PlayAnimationOnUnits(ControlPlayer.ID, "Victory", true);

        // Turnify
        ControlPlayer.AdjustResourceAmount("Turns", turns);

        // Clear state
        mQueueFinishState = OverStates.None;
        // Clearing mGameFinishState lets a later StartFinishSequence run again, because its guard
        // checks for None. Zeroing the timer stops Update's countdown.
        mGameFinishState = OverStates.None;
        mGameFinishTimer = 0.0f;

        // Start player turn
        mTurnPlayerID = 0;
        // The ID is set before StartTurn, so Update sees a valid turn player and does not call
        // SetNextTurnPlayer.
        mPlayers[mTurnPlayerID].StartTurn();

        // Stop raining
        FApp.HUD.StopRain();

        return true;
    }
    public void QueueFinishGame(OverStates reason)
    {
        // The first queued reason wins, and later calls are ignored until ResurrectGame resets it
        // to None. This method only records the reason and starts no sequence itself.
        if (mQueueFinishState != OverStates.None)
        {
            return;
        }

        mQueueFinishState = reason;
    }
    public void StartSpecialFinishSequence(OverStates reason)
    {
        // Only shows the objective-failed display. It neither sets mGameFinishState nor registers
        // the game.
        FApp.HUD.PageGame.ShowObjectiveFailed(reason);
    }
    // Finish the game properly
    public void StartFinishSequence(OverStates reason)
    {
        // Only the first call per match takes effect, so repeated objective checks cannot restart
        // the sequence or its timers.
        if (mGameFinishState != OverStates.None)
        {
            return;
        }

        mGameFinishState = reason;

        FApp.HUD.PageGame.FinishGame();

        // Only reasons other than LoseTurns and Win are registered here. A win registers through
        // PopPrizebox once the prize boxes have popped. LoseTurns is left unregistered here, which
        // keeps ResurrectGame open for it.
        if (reason != OverStates.LoseTurns &&
            reason != OverStates.Win)
        {
            // Register wins immediately to prevent quitting exploits
            RegisterGame(reason);
        }

        if (reason == OverStates.Win)
        {
            // The win duration comes from the prize-box count. A 0.01 firework timer makes the
            // first firework appear on the next frames.
            mGameFinishTimer = StartFinishSequenceWin();
            mFireworkTimer = 0.01f;
        }
        else
        {
            mGameFinishTimer = StartFinishSequenceLose();
            mFireworkTimer = -1.0f; // Disable firework spawn
        }
    }
    // Do the game registration so it's not affected by
    // glitches (e.g. quits while gameover is animating)
    public void RegisterGame(OverStates reason)
    {
        // Setting mState to Over right below makes registration happen at most once. Later calls,
        // from PopPrizebox or a second finish path, return here.
        if (mState == States.Over)
        {
            return;
        }

        // Over
        mState = States.Over;
        mOverState = reason;

        FApp.HUD.StopRain();

        // Get the level
        FCampaignLevel selectedLevel = FApp.CampaignManager.GetLevel(mName);

        // Calculate total score from remaining score
        if (reason == OverStates.Win)
        {
            // Unused turns become score, floored. For example, 3 turns at 250 per turn adds 750 to
            // Score, BonusScore and the TurnsRemaining accounting. This happens before the star
            // count below, so leftover turns can raise the stars earned.
            int turnsUnused = ControlPlayer.Resources.GetAmount("Turns");
            if (turnsUnused > 0)
            {
                int totalBonusScore = Mathf.FloorToInt(BonusScorePerTurn * turnsUnused);
                ControlPlayer.Score += totalBonusScore;
                ControlPlayer.BonusScore = totalBonusScore;
                ControlPlayer.ScoreAccounting.TurnsRemaining += totalBonusScore;
            }

            // Notify level we won
            if (selectedLevel != null)
            {
                // CurrentLevel advances only when the won level is the current one and is not the
                // last. For example, with 20 levels, winning level 19 (the last) does not advance,
                // and replaying an earlier level does not either.
                if (selectedLevel.ID == FApp.PlayerData.CurrentLevel &&
                    selectedLevel.ID < (FApp.CampaignManager.NumberLevels - 1))
                {
                    FApp.PlayerData.CurrentLevel++;
                }
                // The new current level is mirrored to the SNS user only for a Chinese-language
                // client that is logged in to that service.
                if (Yodo1Manager.IsLanguageChinese() && Yodo1SnsManager.Instance.IsLogin(KRSNSType.GameCenter)) {
                    Yodo1SnsManager.Instance.snsUser.CurrentLevelID = FApp.PlayerData.CurrentLevel;
                }
                selectedLevel.ApplyWinEffects();
            }

            // Facebook
            FFacebook.PublishLevelStory(FacebookLevelObjectID);
            // A win gives back one life.
            FApp.PlayerData.AddLife(1, false);
        }
        else
        {
            // Add another life for losing on first turn (before any moves made)
            if (OnFirstRound)
            {
                FApp.PlayerData.AddLife(1, false);
            }

            // Track lives hitting zero on losing
            if (FApp.PlayerData.Lives <= 0)
            {
                // This event is reported to both Google Analytics and Flurry.
                FGoogleAnalytics.TrackEvent("Lives", "HitZeroWithLoss", string.Empty, 0);

                FFlurry.LogEvent("Lives_HitZeroWithLoss");
            }
        }

        // Update level presis (if we're not on first turn)
        if (!OnFirstRound &&
            selectedLevel != null)
        {
            // Attempts are recorded only after the first round, so a loss before any move does not
            // count as an attempt.
            bool wonLevel = (reason == OverStates.Win);
            FApp.PlayerData.AddLevelAttempt(selectedLevel.Name, wonLevel);
        }

        // If the level was won, then update stars for level (if score was better)
        int newStarScore = 0;
        int amountOfStars = 0;
        int newStarsUnlocked = 0;
        if (reason == OverStates.Win)
        {
            if (selectedLevel != null)
            {
                // The star count uses the final score, which already includes the unused-turn
                // bonus added above.
                amountOfStars = selectedLevel.ComputeStarCountForScore(ControlPlayer.Score, false);
            }
            // The stored best score is replaced only when beaten, so newStarScore stays 0 on a
            // weaker replay. CalculateBonusGold treats newStarScore as the number of stars gained,
            // and newStarsUnlocked reports the full star count only when that number is positive.
            if (ControlPlayer.Score > FApp.PlayerData.GetLevelScore(mName)) {
                newStarScore = FApp.PlayerData.SetLevelScore(mName, ControlPlayer.Score, -1);
            }
            if (newStarScore > 0)
            {
                newStarsUnlocked = amountOfStars;
            }

            // Achievements
            if (selectedLevel != null)
            {
                FApp.CampaignManager.CheckForEpisodeAchievements(selectedLevel);
            }

            // Leaderboards
            FLeaderboardManager.ReportScore(FLeaderboardManager.LeaderboardTypes.TotalStars, FApp.CampaignManager.GetStarsInCampaign());
            // Leaderboards are reported after the level score is saved, so the campaign totals
            // include this result.
            FLeaderboardManager.ReportScore(FLeaderboardManager.LeaderboardTypes.TotalScore, FApp.CampaignManager.GetScoreForCampaign());

            FFacebook.PostHighScore(FApp.PlayerData.Stars, true);
        }

        // Award gold
        mBonusGold = CalculateBonusGold(reason, amountOfStars, newStarScore, selectedLevel);

        // Track game stats in analytics
        if (!OnFirstRound &&
            selectedLevel != null &&
            !CheatedCompletion)
        {
            // Analytics are sent only past the first round, for a known level, and when completion
            // was not cheated. Flurry and Google Analytics receive bucketed strings, while
            // Mixpanel receives mostly raw numbers.
            int attemptTurns = ControlPlayer.Resources.GetAmount("Turns");
            string attemptStateTurns = FBucketer.Bucket("Turns", attemptTurns);
            string attemptStateTrainCount = FBucketer.Bucket("UnitCount", ControlPlayer.TrainCount);
            int attemptGoldAmount = ControlPlayer.CollectedResources.GetAmount("Gold");
            string attemptStateGold = FBucketer.Bucket("GameResources", attemptGoldAmount);
            int attemptFoodAmount = ControlPlayer.CollectedResources.GetAmount("Food");
            string attemptStateFood = FBucketer.Bucket("GameResources", attemptFoodAmount);
            int attemptWoodAmount = ControlPlayer.CollectedResources.GetAmount("Wood");
            string attemptStateWood = FBucketer.Bucket("GameResources", attemptWoodAmount);
            int attemptStoneAmount = ControlPlayer.CollectedResources.GetAmount("Stone");
            string attemptStateStone = FBucketer.Bucket("GameResources", attemptStoneAmount);
            string attemptStateTurnDamage = FBucketer.Bucket("TurnDamageTaken", ControlPlayer.TurnDamageTaken);

            // Flurry - Level
            Dictionary<string, string> parameters = new Dictionary<string,string>();
            parameters["TurnsLeft"] = attemptStateTurns;
            parameters["TrainCount"] = attemptStateTrainCount;
            parameters["Gold"] = attemptStateGold;
            parameters["Food"] = attemptStateFood;
            parameters["Wood"] = attemptStateWood;
            parameters["Stone"] = attemptStateStone;
            parameters["TurnDamageTaken"] = attemptStateTurnDamage;

            // Teach units used
            for (int i = 0; i < FApp.AgeManager.Ages.Count; i++)
            {
                // Ages with no team member picked are skipped, so the parameter set can vary in
                // size.
                FItemType type = ControlPlayer.GetTeamMemberForAge(i);
                if (type == null)
                {
                    continue;
                }
                parameters[FApp.AgeManager.Ages[i].Name + "_UnitPick"] = type.Name;
            }

            // The event name joins the level name and the over state, for example "Level_" plus
            // the name plus "_Win".
            FFlurry.LogEvent("Level_" + this.Name + "_" + mOverState.ToString(), parameters);

            // End state of the level
            FFlurry.LogEvent("CollectedResources", "Gold", attemptStateGold, "Food", attemptStateFood, "Wood", attemptStateWood, "Stone", attemptStateStone);

            // GA
            FGoogleAnalytics.TrackEvent(this.Name, mOverState.ToString(), string.Empty, attemptTurns);
            FGoogleAnalytics.TrackEvent(this.Name, "TrainCount", attemptStateTrainCount, ControlPlayer.TrainCount);
            FGoogleAnalytics.TrackEvent(this.Name, "Gold", attemptStateGold, attemptGoldAmount);

            // Mixpanel - Level complete or fail
            var statsLevel = new Dictionary<string, object>();
            // The outcome is tested through the enum's name. Every non-win reason gets a
            // loss_type, and reasons not listed here fall to "UNKNOWN".
            if (mOverState.ToString() != "Win")
			{
				statsLevel["win"] = 0;
                switch (reason)
                {
                    case OverStates.LoseTurns:
                        statsLevel["loss_type"] = "TURNS";
                        break;
                    case OverStates.LoseObjective:
                        statsLevel["loss_type"] = "OBJECTIVE";
                        break;
                    case OverStates.Quit:
                        statsLevel["loss_type"] = "QUIT";
                        break;
                    default:
                        statsLevel["loss_type"] = "UNKNOWN";
                        break;
                }
			}
			else
			{
				statsLevel["win"] = 1;
			}
			statsLevel["turns_remaining"] = attemptTurns;
			statsLevel["turns_taken"] = NumberRounds;
			// The level is reported one-based, so the level with ID 0 is sent as 1.
			statsLevel["level"] = selectedLevel.ID + 1;
			statsLevel["level_name"] = selectedLevel.Name;
			statsLevel["train_count"] = ControlPlayer.TrainCount;
			statsLevel["score"] = ControlPlayer.Score;
			// Earned gold adds the collected amount and the bonus. For example, 120 collected plus
			// 50 bonus is reported as 170.
			statsLevel["gold_earned"] = attemptGoldAmount + mBonusGold;
			statsLevel["gold_collected"] = attemptGoldAmount;
			statsLevel["gold_bonus"] = mBonusGold;
			statsLevel["stone_earned"] = attemptStoneAmount;
			statsLevel["wood_earned"] = attemptWoodAmount;
			statsLevel["food_earned"] = attemptFoodAmount;
            statsLevel["stars_unlocked"] = newStarsUnlocked;
            statsLevel["stars"] = amountOfStars;
            statsLevel["turn_damage_taken"] = ControlPlayer.TurnDamageTaken;
			statsLevel["match4"] = FStat.Match4.Current;
			statsLevel["match5_raw"] = FStat.Match5.Current;
			statsLevel["match_special"] = FStat.MatchSpecial.Current;
			// match5 combines raw Match5 with MatchSpecial, while match5_raw keeps Match5 alone.
			statsLevel["match5"] = FStat.Match5.Current + FStat.MatchSpecial.Current;
			statsLevel["crystals_used"] = FStat.PowersUsed.Current;
			statsLevel["lives_remaining"] = FApp.PlayerData.Lives;
			statsLevel["shuffles_forced"] = FStat.ForcedShuffles.Current;
            statsLevel["tips_shown"] = TipsShown;
            statsLevel["tips_tapped"] = TipsTapped;

            // Add consumable status
            FApp.ConsumableManager.AddLevelStats(statsLevel);

            // Add perk status
            FPerkManager.AddLevelStats(statsLevel);

            // Add win counts
            FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(selectedLevel.Name, true);
            if (levelInfo != null)
            {
                // first_win is 1 only when the outcome is a win and the level info shows exactly
                // one win. In every other case it is 0.
                if (levelInfo.Wins == 1 && mOverState == OverStates.Win)
				{
					statsLevel["first_win"] = 1;
				}
				else
				{
					statsLevel["first_win"] = 0;
				}
				statsLevel["win_number"] = levelInfo.Wins;
                statsLevel["attempt_number"] = levelInfo.Attempts;
            }

            // Teach units used
            for (int i = 0; i < FApp.AgeManager.Ages.Count; i++)
            {
                FItemType type = ControlPlayer.GetTeamMemberForAge(i);
                if (type == null)
                {
                    continue;
                }
                statsLevel[FApp.AgeManager.Ages[i].Name + "_UnitPick"] = type.Name;
            }

			// Add objectives added
			for (int i = 0; i < mObjectives.Count; i++)
            {
                if (mObjectives[i].Failed)
                {
                    statsLevel["objective_" + i] = -1;
                }
                else
                {
                    // Progress becomes a whole percentage clamped to 0 to 100, and 100 is kept for
                    // completed objectives. For example, Progress 0.996 rounds to 100 but is
                    // reported as 99 unless Completed. A failed objective is reported as -1.
                    int progress = (int) Mathf.Round(100.0f * mObjectives[i].Progress);
                    if (progress < 0)
                    {
                        progress = 0;
                    }
                    if (progress > 100)
                    {
                        progress = 100;
                    }
                    if (mObjectives[i].Completed)
                    {
                        progress = 100;
                    }
                    else if (progress > 99)
                    {
                        // Will only show complete when completed
                        progress = 99;
                    }
                    statsLevel["objective_" + i] = progress;
                }
            }

            FMixpanel.LogEvent("level_event", statsLevel);
        }

        // Set after analytics and before saving, once all result bookkeeping above has run.
        GameRegistered = true;

        // Save game
        FApp.PlayerData.EarnGold(ControlPlayer.Resources.GetAmount("Gold") + mBonusGold);
        // The gold banked is the in-match gold plus mBonusGold, and the player data is then saved.
        // For example, 120 collected plus 50 bonus banks 170.
        FApp.PlayerData.Save();
    }
    /// <summary>
    /// Adds up the bonus gold and, along the way, builds the mBonusGoldReason text and the HUD
    /// bonus entries. A win can add gold for new stars and for a living chieftain. The gold
    /// multiplier applies on any outcome. The unused-turn entry is score only and adds no gold. The
    /// return value excludes the collected gold itself.
    /// </summary>
    public int CalculateBonusGold(OverStates reason, int starCount, int starDifference, FCampaignLevel level)
    {
        int bonusGold = 0;

        // Clearing first keeps entries from an earlier call from piling up on the HUD.
        FApp.HUD.PageGame.ClearItemBonus();

        // Create reason
        mBonusGoldReason = FLoc.Format("GoldCollected", ControlPlayer.Resources.GetAmount("Gold"));

        // Win
        if (reason == OverStates.Win)
        {
            int turnsUnused = ControlPlayer.Resources.GetAmount("Turns");

            // New stars
            int newStarsBonusAmount = 0;
            if (starDifference > 0 &&
                level != null)
            {
                // The star bonus covers the range from the old count to the new one. For example,
                // 3 stars with a difference of 2 asks the level for the bonus from 1 to 3.
                newStarsBonusAmount = level.CalculateBonusGold(starCount - starDifference, starCount);
                bonusGold += newStarsBonusAmount;
            }

            // Add score bonus
            FBonusItemEntry newBonus = new FBonusItemEntry();
            newBonus.BonusType = FBonusItemTypes.BIT_Score;
            newBonus.BonusReason = BonusItemReasons.TurnsRemaining;
            // This entry is display only. RegisterGame has already added the turn score to
            // ControlPlayer.Score, and nothing here changes bonusGold.
            newBonus.Amount = (BonusScorePerTurn * turnsUnused);
            // Exactly one turn uses the singular text key. Zero or several turns use the plural
            // key.
            if (turnsUnused == 1)
            {
                newBonus.Info = FLoc.Format("TurnsLeftShort1", turnsUnused);
            }
            else
            {
                newBonus.Info = FLoc.Format("TurnsLeftShort", turnsUnused);
            }
            FApp.HUD.PageGame.AppendItemBonus(newBonus);

            // Add new stars bonus if exists
            if (starDifference > 0 &&
                newStarsBonusAmount > 0)
            {
                // The singular key is chosen when the total star count is one, not when one star
                // is new.
                if (starCount == 1)
                {
                    mBonusGoldReason += FLoc.Format("NewMedalGoldSingular", starCount, newStarsBonusAmount);
                }
                else
                {
                    mBonusGoldReason += FLoc.Format("NewMedalGold", starCount, starDifference, newStarsBonusAmount);
                }

                newBonus = new FBonusItemEntry();
                newBonus.BonusType = FBonusItemTypes.BIT_Gold;
                newBonus.BonusReason = BonusItemReasons.NewStars;
                newBonus.Amount = newStarsBonusAmount;
                if (starCount == 1)
                {
                    newBonus.Info = FLoc.Format("NewMedalGoldShortSingular", starCount);
                }
                else
                {
                    newBonus.Info = FLoc.Format("NewMedalGoldShort", starCount);
                }
                FApp.HUD.PageGame.AppendItemBonus(newBonus);
            }

            // Check for chieftain alive
            FUnit chieftain = ControlPlayer.GetChieftain();
            // The chieftain bonus needs the chieftain to exist and to have positive hitpoints at
            // registration time.
            if (chieftain != null &&
                chieftain.Hitpoints > 0)
            {
                bonusGold += BonusGoldChieftain;
                mBonusGoldReason += FLoc.Format("ChieftainAlive", BonusGoldChieftain);

                newBonus = new FBonusItemEntry();
                newBonus.BonusType = FBonusItemTypes.BIT_Gold;
                newBonus.BonusReason = BonusItemReasons.ChieftainAlive;
                newBonus.Amount = BonusGoldChieftain;
                newBonus.Info = FLoc.GetString("ChieftainAliveShort");
                FApp.HUD.PageGame.AppendItemBonus(newBonus);
            }
        }

        // Always

        // Add gold multiplier items
        int goldBonus = 0;
        // Applies only when the multiplier exceeds 1 by more than FUtil.Epsilon. The extra is the
        // collected gold times the excess, truncated. For example, a multiplier of 1.5 on 120 gold
        // gives 60, while 1.0 gives nothing.
        if (FApp.PlayerCiv.GoldMultiplier - 1.0f > FUtil.Epsilon)
        {
            goldBonus += (int)(ControlPlayer.Resources.GetAmount("Gold") * (FApp.PlayerCiv.GoldMultiplier - 1.0f));
            bonusGold += goldBonus;

            if (goldBonus > 0)
            {
                mBonusGoldReason += FLoc.Format("GoldMultiplierBonusGold", goldBonus);

                FBonusItemEntry newBonus = new FBonusItemEntry();
                newBonus.BonusType = FBonusItemTypes.BIT_Gold;
                newBonus.BonusReason = BonusItemReasons.GoldMultiplier;
                newBonus.Amount =  goldBonus;
                newBonus.Info = FLoc.Format("GoldMultiplierBonusGoldShort", FApp.PlayerCiv.GoldMultiplier);
                FApp.HUD.PageGame.AppendItemBonus(newBonus);
            }
        }

        // Apply to popup
        if (bonusGold > 0)
        {
            // The total shown is the bonus plus the collected gold. With no bonus only a space is
            // appended and ApplyItemBonus is not called.
            mBonusGoldReason += FLoc.Format("GameOverTotalBonusGold", bonusGold + ControlPlayer.Resources.GetAmount("Gold"));
            FApp.HUD.PageGame.ApplyItemBonus();
        }
        else
        {
            mBonusGoldReason += " ";
        }

        return bonusGold;
    }
    /// <summary>
    /// Starts the loss effects and returns 3 seconds, which Update counts down before pushing the
    /// game-over page.
    /// </summary>
    protected float StartFinishSequenceLose()
    {
        mCheerTimer = 0.1f; // Just pass the point where the animation is allowed to cancel

        // Sound effect
        FApp.SoundManager.PlaySoundSet("FinishLose");

        // Make it rain
        FApp.HUD.MakeItRain(30.0f, true);

        // Darken
        FApp.HUD.PageGame.Darken(2.0f, false);

        return 3.0f;
    }
    protected float StartFinishSequenceWin()
    {
        mCheerTimer = 0.1f; // Just pass the point where the animation is allowed to cancel

        // Sound effect
        FApp.SoundManager.PlaySoundSet("FinishWin");

        // The win duration is one second plus one pop interval, plus one more interval for a
        // living chieftain, plus one per prize box. For example, with a 0.5 interval, a living
        // chieftain and 2 boxes the total is 1 + 0.5 + 0.5 + 1.0 = 3.0.
        float minimumTimer = 1.0f + FPageGame.cPrizeboxPopTimer;

        // Check for extra timer before opening boxes
        FUnit chieftain = ControlPlayer.GetChieftain();
        if (chieftain != null &&
            chieftain.Hitpoints > 0)
        {
            minimumTimer += FPageGame.cPrizeboxPopTimer;
        }

        minimumTimer += (FPageGame.cPrizeboxPopTimer * mPrizeBoxes.Count);

        // Start first prizebox popping
        PopPrizebox();

        return minimumTimer;
    }
    /// <summary>
    /// Pops the first prize box and schedules itself again after cPrizeboxPopTimer through a
    /// coroutine on the Futile instance. It re-checks mPrizeBoxes each time, and the chain ends
    /// only when the list is empty. At that point the win is registered.
    /// </summary>
    protected void PopPrizebox()
    {
        // Pop off next prizebox (if we have any)
        if (mPrizeBoxes.Count > 0)
        {
            mOverState = OverStates.Win;
            DoPrizeboxTap(mPrizeBoxes[0].Box, false);
            ((MonoBehaviour)Futile.Instance).StartCoroutine(DoWaitForNextPrizebox(FPageGame.cPrizeboxPopTimer));
        }
        else
        {
            RegisterGame(OverStates.Win);
        }
    }
    /// <summary>
    /// Waits the given seconds and then continues the prize-box chain. It is started on the Futile
    /// instance rather than on this component.
    /// </summary>
    protected IEnumerator DoWaitForNextPrizebox(float timeInSeconds)
    {
        yield return new WaitForSeconds(timeInSeconds);
        PopPrizebox();
    }
    protected void CreateRandomFirework()
    {
        FNode newFirework = null;
        // The result of RangeInt(0, 1) chooses between the two firework prefabs.
        if (FRandom.Generic.RangeInt(0, 1) == 0)
        {
            newFirework = new FGameObjectNode("Prefabs/FX/FXFireworks01");
        }
        else
        {
            newFirework = new FGameObjectNode("Prefabs/FX/FXFireworks02");
        }
        // A large sortZ draws the firework above other UI stage content.
        newFirework.sortZ = 1000.0f;

        // The position is uniform over the whole screen, which is centred on the origin and spans
        // the half extents in each direction.
        Vector2 position = new Vector2(FRandom.Generic.RangeFloat(-Futile.Screen.HalfWidth, Futile.Screen.HalfWidth), FRandom.Generic.RangeFloat(-Futile.Screen.HalfHeight, Futile.Screen.HalfHeight));
        newFirework.Position = position;
        // The node is given a 1.5-second lifespan before it is added to the UI stage.
        newFirework.BeginLifespan(1.5f);

        FApp.HUD.UIStage.AddChild(newFirework);

        // Firework sound effect
        FApp.SoundManager.PlaySoundSet("Firework");
    }
    public void UpdateLogMessage(ref string text, bool forUnityConsole)
    {
        // Only non-console log text is prefixed with the update number. For example, update 42
        // gives "UN: 42:  " before the text.
        if (!forUnityConsole)
        {
            text = "UN: " + UpdateNumber + ":  " + text;
        }
    }
    public FTile GetTileFromPoint(FPoint2 point)
    {
        return mTileMap.GetTile(point);
    }
    public FTile GetTileFromPoint(int x, int y)
    {
        return mTileMap.GetTile(x, y);
    }
    public FTile GetTileFromPoint(Vector3 point)
    {
        // Floors world coordinates to a tile index. For example, (2.7, 5.1) maps to tile (2,5),
        // the reverse of the half-unit centring in CreateItem.
        return mTileMap.GetTile(Mathf.FloorToInt(point.x), Mathf.FloorToInt(point.y));
    }
    /// <summary>
    /// Converts a touch position into a tile, with the map centred on mRenderStageCenter. For
    /// example, 10 by 8 tiles of 64 by 64 give a 640 by 512 map. With centre (0,0) the origin is
    /// (-320,-256), so a touch at (0,0) becomes (320,256), which is tile (5,4). A point outside the
    /// map returns null.
    /// </summary>
    public FTile GetTileFromTouch(Vector2 point, float scale = 1.0f)
    {
        // Size of entire map
        Vector2 mapSize = new Vector2(mTileMap.Size.x * TileSize.x, mTileMap.Size.y * TileSize.y);

        // Top-Left of map
        Vector2 mapOrigin = new Vector2(-mapSize.x / 2.0f + mRenderStageCenter.x, -mapSize.y / 2.0f + mRenderStageCenter.y);

        // Position of point in local space
        Vector2 pointInMap = point - mapOrigin;

        // Ensure point possible
        if (pointInMap.x < 0.0f ||
            pointInMap.y < 0.0f)
        {
            return null;
        }

        // Compute index
        int x = Mathf.FloorToInt(pointInMap.x / TileSize.x);
        int y = Mathf.FloorToInt(pointInMap.y / TileSize.y);

        // Check in bounds
        if (x < 0 ||
            y < 0 ||
            x >= mTileMap.Size.x ||
            y >= mTileMap.Size.y)
        {
            // Points past the right or top edge give indices of at least Size and are rejected
            // here.
            return null;
        }

        // Get tile
        return mTileMap.GetTile(x, y);
    }
    /// <summary>
    /// Replaces the current selection with the given item, or clears it when the item is null.
    /// While TeachPower is active, the teaching target cannot be deselected and no other item can
    /// be selected. The old selection and unit state are cleared before the new item is checked, so
    /// a blocked new item leaves nothing selected.
    /// </summary>
    protected void SelectItem(FItem item, bool playSound)
    {
        if (mSelectedItem == item)
        {
            return;
        }

        // If an item is already selected, deselect it
        if (mSelectedItem != null)
        {
            // Cannot unselect during the power teaching
            if (TeachPower)
            {
                // Returning here leaves both the teaching target and any selected unit untouched.
                if (mSelectedItem.TriggerName == TeachPowerTarget1)
                {
                    return;
                }
            }
            mSelectedItem.Select(false, Color.white, false);
            mSelectedItem = null;
            if (playSound)
            {
                FApp.SoundManager.PlaySoundSet("UIUnselectUnit");
            }
        }

        // The selected unit's power effects, the additive tints and the context hint are cleared
        // on every change, including a change to null.
        if (mSelectedUnit != null)
        {
            mSelectedUnit.ClearPowerTargetEffects(FPowerEntry.Modes.Manual);
            mTileMap.ClearAdditiveTileTints();
            mSelectedUnit = null;
            FApp.HUD.PageGame.HideContextHint();
        }

        // Select item (if any)
        if (item != null)
        {
            // Check if locking selections
            if (FUtil.Valid(ForcedSelectionItem) &&
                (item.TriggerName != ForcedSelectionItem))
            {
                // When ForcedSelectionItem is set, only the item with that trigger name can be
                // selected.
                return;
            }

            // Don't select anything other than the assigned teaching item
            if (TeachPower)
            {
                if (item.TriggerName != TeachPowerTarget1)
                {
                    return;
                }
            }

            mSelectedItem = item;
            item.Select(true, Color.white, true);
            if (playSound)
            {
                FApp.SoundManager.PlaySoundSet("UISelectUnit");
            }

            // Track the selected unit if it is a usable mob
            if (item.IsMob && !item.Locked && !item.Stunned)
            {
                // Only mobs that are neither locked nor stunned become the selected unit. Other
                // items stay selected without unit tracking or hitpoint bars.
                mSelectedUnit = item as FUnit;
                TurnOnHitpointBars();

                if (mSelectedUnit != null)
                {
                    // The context hint appears only when the unit's manual power is primed and has
                    // a power entry.
                    FPowerReadyEntry powerReady = mSelectedUnit.GetPowerReadyExternal(FPowerEntry.Modes.Manual);
                    if (powerReady != null &&
                        powerReady.Primed)
                    {
                        FPowerEntry power = powerReady.Power;
                        if (power != null)
                        {
                            FApp.HUD.PageGame.ShowContextHint(FLoc.Format("ContextHint.Power", power.VisibleName, power.Details), FUtil.ColorFromHex("03f2ed"));
                        }
                    }
                }
            }

            // Disable hint timers - only needed if hints are on
            FPlayer player = GetPlayer(ControlPlayerID);
            if (player != null)
            {
                // The hint timers and teaching are reset on every successful selection.
                player.ResetHints();
                player.StopTeaching();
            }

            // Hide tap and swipe after they tap a unit
            FApp.HUD.PageGame.StopTapAndSwipeTeaching();

            // Pop info if AI or of relevant types
            if (item.Player.IsAI)
            {
                // Locked AI items are selected without a popup.
                if (!item.Locked)
                {
                    FUIPopupUnit popup = FApp.HUD.PageGame.StartUnitPopup();
                    if (popup != null)
                    {
                        popup.SetItem(item);
                        FApp.HUD.PageGame.FinishPopup(popup);
                    }
                }
            }
            else if ((item.Type.Name == "VictoryFlag") || 
                     (item.Type.Name == "Totem") || 
                     (item.IsType("Buildings") && (item.Type.Name != "Hut")))
            {
                // The player's own VictoryFlag, Totem and buildings other than the Hut get the
                // info popup. This branch is tested before the upgrade picker, so those types
                // never open the picker.
                FUIPopupUnit popup = FApp.HUD.PageGame.StartUnitPopup();
                if (popup != null)
                {
                    popup.SetItem(item);
                    FApp.HUD.PageGame.FinishPopup(popup);
                }
            }
            else if (item.Type.HasIngameUpgrades)
            {
                FApp.HUD.OpenBuildingPicker(item);
            }
        }
    }
    /// <summary>
    /// Tints the tiles a unit's power can reach. It prefers the manual power and falls back to the
    /// automatic one. The shared list mTempHighlightRangeTiles is cleared on each call and reused.
    /// The control player's units use RangeTint, and all others use EnemyRangeTint.
    /// </summary>
    protected void HighlightRange(FUnit unit)
    {
        if (unit == null)
        {
            return;
        }

        // Select the range tiles of the power
        FPowerEntry powerEntry = null;
        powerEntry = unit.GetPower(FPowerEntry.Modes.Manual);

        // Check for an automatic power too
        // (secondary priority to manual)
        if (powerEntry == null)
        {
            powerEntry = unit.GetPower(FPowerEntry.Modes.Automatic);
        }

        // Don't work with no powers
        if (powerEntry == null)
        {
            return;
        }

        // Get the power type here
        FItemType powerType = powerEntry.GetToolType(unit);
        if (powerType != null)
        {
            mTempHighlightRangeTiles.Clear();
            // The range is measured from the unit's current tile using the tool type's
            // MaximumRange.
            CalculatePowerTiles(powerEntry.Target, mTempHighlightRangeTiles, unit.CurrentTile.Point, powerType.MaximumRange);

            if (unit.Player == ControlPlayer)
            {
                TileMap.AdditiveTintTiles(mTempHighlightRangeTiles, RangeTint);
            }
            else
            {
                TileMap.AdditiveTintTiles(mTempHighlightRangeTiles, EnemyRangeTint);
            }
        }
    }
    protected void TargetItem(FItem item, bool playSound)
    {
        // Only tracks the target reference and plays sounds. Unlike SelectItem, it applies no
        // visual selection.
        if (mTargetItem == item)
        {
            return;
        }

        // If an item already targeted, deselect it
        if (mTargetItem != null)
        {
            mTargetItem = null;
            if (playSound)
            {
                FApp.SoundManager.PlaySoundSet("UIUnselectUnit");
            }
        }

        // Target item (if any)
        if (item != null)
        {
            mTargetItem = item;
            if (playSound)
            {
                FApp.SoundManager.PlaySoundSet("UISelectUnit");
            }
        }
    }
    /// <summary>
    /// Resets the selection, the target and all tap tracking. It returns early, changing nothing,
    /// while TeachPower is active and the selected unit is the teaching target.
    /// </summary>
    public void ClearAllSelection(bool playSound = true)
    {
        // Cannot leave during the power teaching
        if (TeachPower)
        {
            if (mSelectedUnit != null)
            {
                if (mSelectedUnit.TriggerName == TeachPowerTarget1)
                {
                    return;
                }
            }
        }

        // Clear
        if (mSelectedUnit != null)
        {
            mSelectedUnit.ClearPowerTargetEffects(FPowerEntry.Modes.Manual);
        }

        SelectItem(null, playSound);
        // The power result resets after SelectItem has cleared the unit.
        mSelectedUnitPowerResult = FUnit.FPowerResults.None;

        TargetItem(null, false);

        mLastTappedTile = null;
        mInitialTappedTile = null;
        // (-1,-1) marks that no tap has been recorded.
        mInitialTapPoint = new Vector2(-1.0f, -1.0f); // Not possible position
        mIgnoreTapEnd = false;
        mLastTapPoint = new Vector2(-1.0f, -1.0f);

        // Villagers
        mPotentialVillagerTiles.Clear();

        mTileMap.ClearTileColors();
        mTileMap.ClearAdditiveTileTints();

        FApp.HUD.PageGame.StopTrainCursor();

        // Hide the HINT on deselect - only needed in selection hints
        if (!FUtil.Valid(ForcedSelectionItem))
        {
            ControlPlayer.ResetHints();
            ControlPlayer.ResetTeaching();
        }
    }
    public bool PlayerCanTap()
    {
        // Is player on their turn
        FPlayer player = GetPlayer(ControlPlayerID);
        // A tap is allowed only when the control player exists, is on turn and is waiting for a
        // move.
        if (player == null || !player.OnTurn || !player.IsWaitingForMove)
        {
            return false;
        }

        return true;
    }
    protected void CollectItemsOfType(string type)
    {
        // Only collect while the human player is waiting for a move
        FPlayerHuman human = FApp.World.ControlPlayer as FPlayerHuman;
        // Collection happens only when the control player is a human waiting for a move and not in
        // teaching. Otherwise nothing changes.
        if ((human != null) && human.IsHuman && human.IsWaitingForMove && !human.IsTeaching)
        {
            FApp.World.StopHints();

            // Collect all items
            List<FItem> items = new List<FItem>();
            GetMapItems(type, items);

            // Gather the unlocked, stompable items
            List<FItem> unlockSources = new List<FItem>();
            // Kills every unlocked, TrainStompable item of the type for the control player,
            // walking the list from the end. The killed items are then passed to
            // UnlockNearbyItemsOnMatch.
            for (int i = items.Count - 1; i >= 0; i--)
            {
                // Skip those locked
                if (items[i].Locked)
                {
                    continue;
                }

                // Trample check
                if (!items[i].Type.TrainStompable)
                {
                    continue;
                }

                // Track it
                unlockSources.Add(items[i]);

                int amountBonus = 0;
                if (items[i].IsBonusResource)
                {
                    // A bonus resource passes BonusResourcesExtraAmount to Kill, while ordinary
                    // items pass 0.
                    amountBonus = BonusResourcesExtraAmount;
                }
                items[i].Kill(ControlPlayer, null, true, true, true, amountBonus);
            }

            // Unlock nearby items due to the match
            UnlockNearbyItemsOnMatch(unlockSources);
        }
    }
}
