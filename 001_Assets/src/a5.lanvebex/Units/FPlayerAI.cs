using System;
using System.Collections.Generic;

public class FPlayerAI : FPlayer
{
	#region Constructor Finalizer

	public FPlayerAI()
    {
		return;
	}

    #endregion
	#region Public Methods

    public override void Initialize()
    {
		base.Initialize();
		this.Type = Types.AI;
    }

    public override void StartTurn()
    {
		base.StartTurn();

		if (FApp.World.NumberRounds < 2)
		{
			this.SetState(AIStates.Done);
			return;
		}

		this.DoAutomaticPowers();
		this.RechargeUnits();
		if (FApp.World.WaitingOnItems)
		{
			this.SetState(AIStates.WaitForStart);
		}
		else
		{
			this.StartRealTurn();
		}
    }

	protected void StartRealTurn()
	{
		mUnitsToMove.Clear();
		mTempUnits.Clear();

		// Build a list of units that need to move
		for (int i = 0; i < mUnits.Count; i++)
		{
			if (mUnits[i].Sleeping == true ||
			    mUnits[i].Stunned == true ||
				mUnits[i].Locked == true) continue;

			// If necessary, only consider units that can see a lure
			if (mUnits[i].Type.AlwaysMoves == true)
			{
				this.AddToUnitsToMove(mUnits[i]);
				continue;
			}
			if (FApp.World.GetAbstractItemActiveCount("Lure") <= 0)
			{
				if (mUnits[i].CanPrimePower(FPowerEntry.Modes.Automatic, string.Empty) == FUnit.FPowerResults.Success) continue;
			}
			else
			{
				if (mUnits[i].CanPrimePower(FPowerEntry.Modes.Automatic, "Lure")
					== FUnit.FPowerResults.Success) continue;
			}
			this.AddToUnitsToMove(mUnits[i]);
		}

		// if no Units can do anything on a particular turn, then skip the turn
		if (mUnitsToMove.Count > 0)
		{
			this.SetState(AIStates.Actions);
		}
		else
		{
			this.SetState(AIStates.Done);
		}
	}

    #endregion
	#region Internal Members
	
	public enum AIStates
	{
		None,
		Actions,
		WaitForActions,
		WaitForStart,
		WaitForMatch,
		Done,
	}

	protected void SetState(AIStates newState)
	{
		switch (newState)
		{
			case AIStates.Actions:
				break;
			case AIStates.WaitForActions:
				break;
			case AIStates.WaitForMatch:
				break;
			case AIStates.Done:
				break;
		}
		mState = newState;
	}

	#endregion

	public override void Update(float deltaTime)
	{
		base.Update(deltaTime);
		if (this.OnTurn == false) return;
		this.TurnTime += deltaTime;
		this.UpdateDelayTimer -= deltaTime;
		if (this.UpdateDelayTimer > 0.0f) return;
		if (FApp.World.WaitingOnItems == true) return;
		if (FApp.World.DestroyQueueHasItems == true) return;
		switch (mState)
		{
			case AIStates.WaitForStart:
			{
				this.StartRealTurn();
				break;
			}
			case AIStates.Actions:
			{
				// Start any units that act primarily without waiting for a move
				Boolean started = false;

				// If there is an active Lure, every unit moves right away
				bool waitingForLure = false;
				if (FApp.World.GetAbstractItemActiveCount("Lure") > 0)
				{
					waitingForLure = true;
				}

				for (int i = 0; i < mUnitsToMove.Count; i++)
				{
					FUnit u = mUnitsToMove[i];
					if (u.Type.AlwaysMoves == false && waitingForLure == false) continue;
					mUnitsToMove.Remove(u);
					i--;
					if (u.DoSomething() == true)
					{
						started = true;
					}
				}

				// Start the rest of the units, trying to prefer as many things as possible
				// if not waiting for a lure

				if (waitingForLure == false)
				{
					while (mUnitsToMove.Count > 0)
					{
						int bestHP = -1;
						int bestDistPath = -1;
						FUnit best = null;
						for(int i = 0; i < mUnitsToMove.Count; i++)
						{
							// Find the target for the unit
							if (mUnitsToMove[i].CurrentTargetID < 0)
							{
								if (mUnitsToMove[i].FindTarget(FPowerEntry.Modes.Automatic) == false) continue;
							}
							FItem item = FApp.World.GetItemByID(mUnitsToMove[i].CurrentTargetID);
							if (item == null)
							{
								if (mUnitsToMove[i].FindTarget(FPowerEntry.Modes.Automatic) == true)
								{
									item = FApp.World.GetItemByID(mUnitsToMove[i].CurrentTargetID);
								}
								if (item == null) continue;
							}

							// A unit is favored if it has less HP remaining,
							// or it has an equal remaining HP, but a shorter path

							int distPath = mUnitsToMove[i].DistanceToItem(item);
							
							if (best == null || item.Hitpoints < bestHP)
							{
								best = mUnitsToMove[i];
								bestHP = item.Hitpoints;
								bestDistPath = distPath;
							}
							else if (item.Hitpoints == bestHP && distPath < bestDistPath)
							{
								best = mUnitsToMove[i];
								bestHP = item.Hitpoints;
								bestDistPath = distPath;
							}
						}
						// There should be a best Unit by now...
						if (best == null)
						{
							// Unless the target cannot be found because of an ice block or something...
							// In that case, pick a random Unit to move.
							int firstIndex = FApp.World.Random.RangeIntExclusive(0, mUnitsToMove.Count);
							best = mUnitsToMove[firstIndex];
						}
	
						mUnitsToMove.Remove(best);

						if (best.DoSomething() == true)
						{
							started = true;
							break;
						}
					}
				}

				// If nothing was done, then it doesn't matter because nothing "can be found" to destroy by running a new match
				if (started == false)
				{
					this.SetState(AIStates.Done);
					break;
				}

				// If requested items might appear from the match, wait for the match
				if (FApp.World.HasMatches() == true ||
					FApp.World.HasEmptyFillableTiles() == true ||
					FApp.World.GetAbstractItemCount("StoneEgg") > 0)
				{
					if (FApp.World.MatchManager.Start() == true)
					{
						this.SetState(AIStates.WaitForMatch);
					}
					else
					{
						this.SetState(AIStates.Done);
					}
					break;
				}

				// Wait for actions because items may be newly destroyed that don't cause new items, but something still needs to happen
				// This is essential for doubleheaded ogres because the death of one double-headed ogre is independent of the detroy order
				this.SetState(AIStates.WaitForActions);
				this.UpdateDelayTimer = 0.15f;
				break;
			}
			case AIStates.WaitForMatch:
			{
				if (FApp.World.MatchManager.Done == true) this.SetState(AIStates.Done);
				break;
			}
			case AIStates.WaitForActions:
			{
				this.SetState(AIStates.Done);
				break;
			}
			case AIStates.Done:
			{
				this.OnTurn = false;
				FApp.World.IncrementTurnPlayer = true;
				break;
			}
		}
		return;
	}

	/// <summary>
	/// This function will have the Units do any automatic powers.
	/// </summary>
	public override void DoAutomaticPowers()
	{
		if (FApp.World.NumberRounds <= 1) return;
		for (int i = 0; i < mUnits.Count; i++)
		{
			if (mUnits[i].Sleeping == true ||
			    mUnits[i].Stunned == true) continue;

			// If a manual power resource is full, the computer should try to use it
			// Do not execute the automatic power if an existing manual power is used
			if (mUnits[i].UseManualPower(null, null) == true) continue;

			mUnits[i].UseAutomaticPower();
		}
	}

	public void RechargeUnits()
	{
		if (FApp.World.NumberRounds <= 1) return;
		for (int i = 0; i < mUnits.Count; i++)
		{
			if (mUnits[i].Sleeping == true ||
			    mUnits[i].Stunned == true ||
				mUnits[i].Locked == true) continue;
			mUnits[i].AdjustPowerResourceAmount(FApp.ResourceManager.GetID("Power"), 1);
		}
	}
	
	protected AIStates mState;
	protected List<FUnit> mTempUnits = new List<FUnit>();
}
