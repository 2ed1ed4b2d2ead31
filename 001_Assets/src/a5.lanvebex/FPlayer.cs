/*
 * Models one game participant: its type, age, owned items and units, current and collected
 * resource buckets, score and per-age team picks. The constructor runs the virtual Initialize, and
 * subclasses override the empty virtual hooks for turns, waiting, training, hints and teaching.
 * Resource changes go through AdjustResourceAmount, which keeps both buckets and every unit's
 * power resources in step. StartTurn resets turn timers, starts each unit, trickles resources when
 * the world has more than one round and then checks objectives, while Update advances the age from
 * the world's matched-item count.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FPlayer
{
	#region Constructor Finalizer

	public FPlayer()
	{
		this.Initialize();
	}

	#endregion
	#region Public Enumerations

	public enum Types
	{
		None,
		World,
		Human,
		AI,
	}

	#endregion
	#region Public Properties

	public int ID { get; set; }
	public string Name { get; set; }
	public Types Type { get; set; }
	public int Age { get; set; }

	public bool IsWorld
	{
		get { return (this.Type == Types.World); }
	}

	public bool IsHuman
	{
		get { return (this.Type == Types.Human); }
	}

	public bool IsAI
	{
		get { return (this.Type == Types.AI); }
	}

	public float UpdateDelayTimer { get; set; }
	public bool OnTurn { get; set; }

	/// <summary>
	/// Subclasses may override this; the base treats the turn as over as soon as OnTurn is cleared.
	/// </summary>
	public virtual bool IsTurnOver
	{
		get { return (this.OnTurn == false); }
	}

	public virtual bool IsWaitingForMove
	{
		get { return false; }
	}

	public float TurnTime { get; set; }

	public List<FUnit> Units
	{
		get { return mUnits; }
	}

	public List<FItemType> TeamMembers
	{
		get { return mTeamMembers; }
	}

	/// <summary>
	/// Reports false both for a null list and for an empty one.
	/// </summary>
	public bool HasUnits
	{
		get
		{
			if ((mUnits == null) || (mUnits.Count <= 0)) return false;
			return true;
		}
	}

	/// <summary>
	/// Writes are kept only while FApp.World exists and its game is not yet registered; otherwise
	/// they are dropped, so RemoveItem's deductions and ApplyState cannot change a registered
	/// score.
	/// </summary>
	public int Score
	{
		get { return mScore; }
		set
		{
			if (FApp.World != null && FApp.World.GameRegistered == false)
			{
				mScore = value;
			}
			return;
		}
	}

	/// <summary>
	/// Created on first access; Initialize does not reset it.
	/// </summary>
	public FScoreAccounting ScoreAccounting
	{
		get
		{
			if (mScoreAccounting == null)
			{
				mScoreAccounting = new FScoreAccounting();
			}
			return mScoreAccounting;
		}
	}
	public int BonusScore { get; set; }		// Score this player got for things like having resources left matching a well above the level, and will go into high score table, but isn't intended to be part of level star scores

	public FResourceBucket Resources
	{
		get { return mResources; }
	}

	public FResourceBucket CollectedResources
	{
		get { return mCollectedResources; }
	}

	public int TrainCount
	{
		get { return mTrainCount; }
	}

	public int TurnDamageTaken { get; set; }

	public bool ShowAgeUp { get; set; }

	public int TurnsSincePower { get; set; }

	public float CritChance { get; set; }

	public float CritDamageFactor { get; set; }

	public int DamageBonus { get; set; }

	#endregion
	#region Public Methods

	/// <summary>
	/// Runs from the constructor, so a subclass override executes before the subclass constructor
	/// body. Calling it again replaces the item, unit and resource containers but leaves both
	/// per-age pick lists untouched.
	/// </summary>
	public virtual void Initialize()
	{
		this.ID = -1;
		this.Name = "NoName";
		this.Type = Types.None;
		this.Age = -1;
		mItems = new List<FItem>();
		mUnits = new List<FUnit>();
		mUnitsToMove = new List<FUnit>();
		mResources = new FResourceBucket();
		mCollectedResources = new FResourceBucket();
		mScoreMultiplier = 1;
		mMadeAMatch = false;
		mTeamMembers = new List<FItemType>();
		mTempStrings = new List<string>();

		this.OnTurn = false;
		this.TurnTime = 0.0f;
		this.Score = 0;
		this.BonusScore = 0;
		mTrainCount = 0;
		this.ShowAgeUp = false;
		this.TurnsSincePower = 0;
		this.CritChance = 0.0f;
		this.CritDamageFactor = 1.0f;
		this.DamageBonus = 0;
	}

	/// <summary>
    /// This function will parse the XML node for Team Members
    /// </summary>
    /// <param name="root">The XML element to parse the team members from.</param>
	public void ParseTeamMembers(XmlElement root)
	{
		foreach (XmlNode node1 in root.ChildNodes)
		{
			if (node1.NodeType != XmlNodeType.Element) continue;
			XmlElement e = node1 as XmlElement;
			if (e.Name == "TeamMember")
			{
				// Item
				string itemName = e.GetAttribute("Item");
				FItemType itemType = FApp.ItemTypeManager.GetDefaultType(itemName);

				// Age
				string ageName = e.GetAttribute("Age");
				FAge age = FApp.AgeManager.GetAge(ageName);

				// Entries whose item or age name does not resolve are skipped.
				if (itemType == null || age == null) continue;

				// A delayed pick is only stored for its age; it joins the team later, when
				// UpdateAge promotes it through SetTeamMemberForAge.
				bool delay = e.GetAttrib("Delay", false);
				if (delay)
				{
					// Pads with nulls so age.ID is a valid index, e.g. age ID 3 on an empty list
					// adds four entries, and the slots never set stay null.
					while (age.ID >= mDelayPickedForAge.Count)
					{
						mDelayPickedForAge.Add(null);
					}
					mDelayPickedForAge[age.ID] = itemType;
				}
				else
				{
					this.SetTeamMemberForAge(age, itemType);
				}
			}
		}
	}

	/// <summary>
	/// Returns false only for null; a type already on the team is not added again but still reports
	/// true.
	/// </summary>
	public bool AddTeamMember(FItemType it)
	{
		if (it == null) return false;
		if (mTeamMembers == null) mTeamMembers = new List<FItemType>();
		if (mTeamMembers.Contains(it) == false)
		{
			mTeamMembers.Add(it);
		}
		return true;
	}

	/// <summary>
	/// Overwrites any earlier pick for this age while the earlier type stays in TeamMembers; each
	/// call also reports the pick to both analytics services.
	/// </summary>
	public void SetTeamMemberForAge(FAge age, FItemType itemType)
	{
		this.AddTeamMember(itemType);
		while (age.ID >= mPickedForAge.Count)
		{
			mPickedForAge.Add(null);
		}
		mPickedForAge[age.ID] = itemType;
		FGoogleAnalytics.TrackEvent(age.Name, "PickUnit", itemType.Name);
		FFlurry.LogEvent(age.Name + "_PickUnit", new string[]{"Unit", itemType.Name});
	}

	/// <summary>
	/// Returns null for an out-of-range age ID and for padded slots that were never set.
	/// </summary>
	public FItemType GetTeamMemberForAge(int ageID)
	{
		if (ageID < 0 || ageID >= mPickedForAge.Count) return null;
		return mPickedForAge[ageID];
	}

	public FItemType GetDelayTeamMemberForAge(int ageID)
	{
		if (ageID < 0 || ageID >= mDelayPickedForAge.Count) return null;
		return mDelayPickedForAge[ageID];
	}

	/// <summary>
	/// Keeps mUnitsToMove ordered by tile x, then y. Example: with units at (1,2) and (3,0), adding
	/// (1,5) passes (1,2) because its y is not greater, stops at (3,0), and gives
	/// (1,2),(1,5),(3,0); equal positions go after existing ones.
	/// </summary>
	protected void AddToUnitsToMove(FUnit unit)
	{
		if (unit == null) return;
		for (int i = 0; i < mUnitsToMove.Count; i++)
		{
			FUnit u = mUnitsToMove[i];
			if (u.CurrentTile.Point.x < unit.CurrentTile.Point.x) continue;
			if (u.CurrentTile.Point.x == unit.CurrentTile.Point.x &&
				u.CurrentTile.Point.y <= unit.CurrentTile.Point.y) continue;
			mUnitsToMove.Insert(i, unit);
			return;
		}
		mUnitsToMove.Add(unit);
	}

	/// <summary>
	/// Rejects null and items already owned; the unit, when given, is appended only after the item
	/// is accepted, and the item is tagged with this player's ID.
	/// </summary>
	public virtual bool AddItem(FItem item, FUnit unit)
	{
		if (item == null) return false;

		if (mItems.Contains(item) == true) return false;
		mItems.Add(item);
		if (unit != null) mUnits.Add(unit);
		item.SetPlayerID(this.ID);
		return true;
	}

	public virtual bool RemoveItem(FItem item)
	{
		if (item == null) return false;
		if (mItems.Contains(item) == false) return false;

		// Takes back the score the item earned and shows it as red fly-off text rising 80 units;
		// the deduction still passes through the Score setter.
		if (item.AwardedScore == true)
		{
			if (item.Type.Score > 0)
			{
				this.Score -= item.Type.Score;
				FApp.HUD.PageGame.UpdateScore = true;
				FApp.HUD.PageGame.FlyoffText2(FLoc.Format("FlyoffTextFormat", item.Type.Score), FApp.World.GetVisualPosition(item.Position),
					FApp.World.GetVisualPosition(item.Position) + new Vector2(0.0f, 80.0f), Color.red, Color.white, 1.0f);
			}
		}

		mItems.Remove(item);
		mUnits.Remove(item as FUnit);
		item.SetPlayerID(-1);
		return true;
	}

	public virtual FUnit GetChieftain()
	{
		return null;
	}

	public bool HasUnitsWithManualPowersActive()
	{
		for (int i = 0; i < mUnits.Count; i++)
		{
			if (mUnits[i].IsPowerActive(FPowerEntry.Modes.Manual) == true) return true;
		}
		return false;
	}

	/// <summary>
	/// Timers and OnTurn are reset before the units start, and objectives are checked last, after
	/// any trickle resources have been added.
	/// </summary>
	public virtual void StartTurn()
	{
		this.TurnTime = 0.0f;
		this.UpdateDelayTimer = 0.0f;
		this.OnTurn = true;
		this.TurnsSincePower++;
		for (int i = 0; i < mUnits.Count; i++)
		{
			mUnits[i].StartTurn();
		}
		if (FApp.World.NumberRounds > 1) this.AwardTrickleResources();
		FApp.World.CheckObjectives(false, false, false);
	}

	public virtual void NotifyAgeUpDialogClosed()
	{
		return;
	}

	public virtual void StartGame()
	{
		mCollectedResources.ClearAmounts();
	}

	public virtual void Update(float deltaTime)
	{
		this.UpdateAge();
	}

	/// <summary>
	/// Advances at most one age per call. Example: at age 1, if age 2 exists, is within the world's
	/// AgeLimit and needs 10 matched items while 12 have been matched, Age becomes 2, and the next
	/// call tests age 3.
	/// </summary>
	public void UpdateAge()
	{
		// Increase age if the unlock count of the next age is reached
		FAge age = FApp.AgeManager.GetAge(this.Age + 1);
		if (age == null) return;
		if (age.ID > FApp.World.AgeLimit) return;
		if (age.UnlockCount > FApp.World.NumberItemsMatched) return;
		this.Age = age.ID;
		if (FApp.World.ControlPlayer == this && this.GetResourceAmount("Turns") > 1)		// Don't cause age ups on first turn of first level of first campaign
		{
			// For the controlling player, a delayed pick for the new age is promoted and marked
			// with a firework on the first panel entry if that entry is on stage; without such a
			// pick or without a unit panel, ShowAgeUp is raised instead.
			FItemType pick = FApp.World.ControlPlayer.GetDelayTeamMemberForAge(age.ID);
			if (pick != null && FApp.HUD.PageGame.UnitPanel != null)
			{
				FApp.World.ControlPlayer.SetTeamMemberForAge(age, pick);
				FApp.HUD.PageGame.UnitPanel.SyncAge();
				
				// Firework
				FNode entry = FApp.HUD.PageGame.UnitPanel.GetEntry(0);
				if (entry != null && entry.OnStage == true)
				{
					FApp.HUD.CreateFirework(FApp.HUD.PageGame.LocalToLocal(FApp.HUD.PageGame.UnitPanel, entry.Position), string.Empty);
				}
			}
			else
			{
				FApp.World.ControlPlayer.ShowAgeUp = true;
			}
		}
	}

	public virtual void WaitForMatch()
	{
		return;
	}

	public virtual void WaitForWildcard()
	{
		return;
	}

	public virtual void WaitForPowers(FUnit unit)
	{
		return;
	}

	public virtual void WaitForConsumables()
	{
		return;
	}

	public virtual void WaitForPrizeBox()
	{
		return;
	}

	public virtual void WaitForTeachOffFill()
	{
		return;
	}

	public virtual void CheckHasMoves()
	{
		return;
	}

	public virtual bool CanTrain(FItemType it)
	{
		return false;
	}

	public virtual FItem Train(FItemType it, FPoint2 point)
	{
		return null;
	}

	//----

	public int GetCollectedResourceAmount(string name)
	{
		return mCollectedResources.GetAmount(name);
	}

	public int GetResourceAmount(string name)
	{
		return mResources.GetAmount(name);
	}

	public int GetResourceAmount(int resourceID)
	{
		return mResources.GetAmount(resourceID);
	}

	/// <summary>
	/// Resolves the name to an ID and calls the virtual ID overload, so subclass overrides of it
	/// also see name-based changes.
	/// </summary>
	public virtual void AdjustResourceAmount(string name, int amount)
	{
		AdjustResourceAmount(FApp.ResourceManager.GetID(name), amount);
		return;
	}

	/// <summary>
	/// Negative amounts lower only the current bucket; positive ones also raise the collected
	/// totals and, for Power, reset TurnsSincePower. Example: +3 Power adds 3 to both buckets and
	/// sets TurnsSincePower to 0. Every unit receives the change, whatever its sign.
	/// </summary>
	public virtual void AdjustResourceAmount(int id, int amount)
	{
		mResources.AdjustAmount(id, amount);
		if (amount > 0)
		{
			mCollectedResources.AdjustAmount(id, amount);
			if (id == FApp.ResourceManager.GetID("Power")) this.TurnsSincePower = 0;
		}
		for (int i = 0; i < mUnits.Count; i++)
		{
			mUnits[i].AdjustPowerResourceAmount(id, amount);
		}
	}

	public bool CanPayResourceAmount(FResourceBucket b)
	{
		return mResources.CanPayAmount(b);
	}

	public bool PayResourceAmount(FResourceBucket b)
	{
		return mResources.PayAmount(b);
	}

	/// <summary>
	/// For each item that is neither locked nor stunned, awards a positive passive ResourceBonus
	/// power whose resource matches resourceID, queueing its fly-off before the amount is added.
	/// </summary>
	public virtual void AwardPassiveResourceBonus(int resourceID)
	{
		for (int i = 0; i < mItems.Count; i++)
		{
			FItem item = mItems[i];
			if (item.Locked == true || item.Stunned == true) continue;
			FPowerEntry pen = item.GetPower(FPowerEntry.Modes.Passive);
			if (pen == null) continue;
			if (pen.Action != FPowerEntry.Actions.ResourceBonus) continue;
			int id = FApp.ResourceManager.GetID(pen.ItemType);
			if (id != resourceID) continue;
			int amount = pen.Amount;
			if (amount <= 0) continue;
			FApp.HUD.PageGame.QueueFlyoffResource(resourceID, -1, amount,
				FApp.World.GetScreenPosition(item.CurrentTile.Point));
			this.AdjustResourceAmount(resourceID, amount);
		}
	}

	/// <summary>
	/// ResourceTrickleTimer counts the turns between awards. Example with Frequency 3: after an
	/// award the timer is 3, the next two calls bring it to 2 and 1 and skip, and the third reaches
	/// 0 and awards again; a timer already at 0 awards at once.
	/// </summary>
	public virtual void AwardTrickleResources()
	{
		mTempStrings.Clear();
		for (int i = 0; i < mItems.Count; i++)
		{
			FItem item = mItems[i];
			if (item.Locked == true || item.Stunned == true) continue;
			FPowerEntry pen = item.GetPower(FPowerEntry.Modes.Passive);
			if (pen == null) continue;
			if (pen.Action != FPowerEntry.Actions.ResourceTrickle) continue;
			if (item.ResourceTrickleTimer > 0)
			{
				item.ResourceTrickleTimer--;
				if (item.ResourceTrickleTimer > 0) continue;
			}
			int id = FApp.ResourceManager.GetID(pen.ItemType);
			int amount = pen.Amount;
			if (amount <= 0) continue;
			// A maxed resource is skipped before the timer is reset, so the item tries again on
			// the next call.
			if (mResources.IsMaxed(id)) continue;
			FApp.HUD.PageGame.QueueFlyoffResource(id, -1, amount,
				FApp.World.GetScreenPosition(item.CurrentTile.Point));
			this.AdjustResourceAmount(id, amount);
			// Sound sets are gathered without duplicates so each plays once per call, however many
			// items trickled.
			if (mTempStrings.Contains(pen.StartSoundSet) == false)
			{
				mTempStrings.Add(pen.StartSoundSet);
			}
			item.ResourceTrickleTimer = pen.Frequency;
		}
		for (int i = 0; i < mTempStrings.Count; i++)
		{
			FApp.SoundManager.PlaySoundSet(mTempStrings[i]);
		}
	}

	/// <summary>
	/// This function will have the player do any automatic powers.
	/// </summary>
	public virtual void DoAutomaticPowers()
	{
		return;
	}
	
	public virtual void ResetTeaching()
	{
		return;
	}

    public virtual void StopTeaching()
    {
        return;
    }

	public virtual void ResetHints(bool resetDelay = true, bool decrementDelay = false)
	{
		return;
	}

    public virtual void StopHints()
    {
        return;
    }

	/// <summary>
	/// Captures the ID, score and current resources; collected resources, items and units are not
	/// part of the state.
	/// </summary>
	public void FillState(FStatePlayer s)
	{
		s.PlayerID = this.ID;
		s.Score = this.Score;
		s.Resources = mResources.DeepCopy();
	}

	/// <summary>
	/// The score is restored through the Score setter, so it is ignored once the game is
	/// registered; the player ID is not restored.
	/// </summary>
	public void ApplyState(FStatePlayer s)
	{
		this.Score = s.Score;
		mResources = s.Resources.DeepCopy();
	}

	public bool HasHurtUnits()
	{
		for (int i = 0; i < mUnits.Count; i++)
		{
			if (mUnits[i].Hitpoints >= mUnits[i].MaximumHitpoints) continue;
			return true;
		}
		return false;
	}
	

	/// <summary>
	/// Heals every hurt unit by its maximum hitpoints and returns whether any unit was hurt.
	/// </summary>
	public bool HealUnits()
	{
		bool heal = false;
		for (int i = 0; i < mUnits.Count; i++)
		{
			if (mUnits[i].Hitpoints >= mUnits[i].MaximumHitpoints) continue;
			mUnits[i].DoHeal(mUnits[i].MaximumHitpoints);
			heal = true;
		}
		return heal;
	}


	public virtual bool StartMatchHint()
	{
		return false;
	}

	#endregion
	#region Protected Members

	protected List<FItem> mItems;
	protected List<FUnit> mUnits;
	protected List<FUnit> mUnitsToMove;
	protected FResourceBucket mResources;
	protected FResourceBucket mCollectedResources;
	protected List<FItemType> mTeamMembers;
	/// <summary>
	/// Indexed by age ID with null padding; initialized here rather than in Initialize.
	/// </summary>
	protected List<FItemType> mPickedForAge = new List<FItemType>();
	protected List<FItemType> mDelayPickedForAge = new List<FItemType>();
	protected List<string> mTempStrings;
	protected int mTrainCount;
	protected int mScore;
	protected FScoreAccounting mScoreAccounting;
	protected int mScoreMultiplier;
	protected bool mMadeAMatch;

	#endregion
}
