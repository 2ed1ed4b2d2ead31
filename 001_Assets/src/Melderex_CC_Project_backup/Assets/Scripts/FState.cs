/*
 * Captures the whole world state as a list of FState records and rebuilds it later.
 * FStateLayer.SetData asks each tile item, each player and the world to fill a record. Apply
 * destroys all items and replays the records in the same order: items first, then players, then
 * the world. FStateItem restores one item by creating it anew and passing itself to ApplyState.
 */
using System.Collections.Generic;
using UnityEngine;

public class FState
{
	public virtual void Initialize()
	{
	}

	public virtual void Apply()
	{
	}
}

public class FStateItem : FState
{
	/// <summary>
	/// Point must exist before Initialize runs, because Initialize calls Point.Zero on it.
	/// </summary>
	public FStateItem()
	{
		Point = new FPoint2();
		Initialize();
	}

	public int PlayerID { get; set; }
	public FPoint2 Point { get; set; }
	public FItemType ItemType { get; set; }
	public bool AwardedScore { get; set; }
	public int LockHitpoints { get; set; }
	public int Hitpoints { get; set; }
	public int SleepTurns { get; set; }
	public FBehaviorEntry.Directions LastMoveDirection { get; set; }
	public FResourceBucket PassivePowerResources { get; set; }
	public FResourceBucket AutomaticPowerResources { get; set; }
	public FResourceBucket ManualPowerResources { get; set; }

	//------------------------------------------------------
	//------------------------------------------------------
	public override void Initialize()
	{
		// -1 is the default player ID; Apply passes it to GetPlayer unchanged.
		PlayerID = -1;
		Point.Zero();
		ItemType = null;
		AwardedScore = false;
		LockHitpoints = 0;
		Hitpoints = 0;
		SleepTurns = 0;
		LastMoveDirection = FBehaviorEntry.Directions.None;
		PassivePowerResources = null;
		AutomaticPowerResources = null;
		ManualPowerResources = null;
	}

	//------------------------------------------------------
	//------------------------------------------------------
	public override void Apply()
	{ 
		// A null result from CreateItem is tolerated, and that record is then skipped.
		FItem item = FApp.World.CreateItem(ItemType, Point, FApp.World.GetPlayer(PlayerID));
		if (item != null) item.ApplyState(this);
	}
}

public class FStateLayer
{
	protected List<FState> mStates;
	protected List<FItem> mTempItems;
	protected int mID;
	/// <summary>
	/// Shared by all layers; each new layer takes the next ID, starting at 0.
	/// </summary>
	protected static int mNextID = 0;

	public FStateLayer()
	{
		mStates = new List<FState>();
		mTempItems = new List<FItem>();
		mID = mNextID;
		++mNextID;
	}

	//------------------------------------------------------
	//------------------------------------------------------
	public void Clear()
	{
		// Only the records are cleared; the layer keeps its ID.
		mStates.Clear();
	}

	//------------------------------------------------------
	//------------------------------------------------------
	public void SetData()
	{
		mStates.Clear();
		for (int i = 0; i < FApp.World.TileMap.Size.y; ++i)
		{
			for (int j = 0; j < FApp.World.TileMap.Size.x; ++j)
			{
				FTile tile = FApp.World.TileMap.GetTile(j, i);
				if (tile == null) continue;
				// mTempItems is a reused buffer, cleared for each tile so items from earlier tiles
				// are not recorded twice.
				mTempItems.Clear();
				tile.GetItems(mTempItems, false, false);
				for (int k = 0; k < mTempItems.Count; ++k)
				{
					FStateItem item_state = new FStateItem();
					mTempItems[k].FillState(item_state);
					mStates.Add(item_state);
				}
			}
		}

		for (int i = 0; i < FApp.World.NumberPlayers; ++i)
		{
			FStatePlayer player_state = new FStatePlayer();
			FApp.World.GetPlayer(i).FillState(player_state);
			mStates.Add(player_state);
		}

		FStateWorld world_state = new FStateWorld();
		FApp.World.FillState(world_state);
		mStates.Add(world_state);
	}

	//------------------------------------------------------
	//------------------------------------------------------
	public void Apply()
	{
		// Existing items are destroyed first, so replaying the records recreates each item once.
		FApp.World.DestroyItems();
		for (int i = 0; i < mStates.Count; ++i)
		{
			mStates[i].Apply();
		}
	}
}
