using System.Collections.Generic;
using UnityEngine;

//===============================================================
// FResourceCollectorGrouping
//===============================================================
public class FResourceCollectorGrouping {
	protected FPoint2						mMinPoint;
	protected FPoint2						mMaxPoint;
	protected List<FRCGE>					mEntries;
	protected bool							mRow = false;
	protected int							mAmount = 0;
	protected int							mScore = 0;
	protected string						mWildCardLootTable = string.Empty;

	public FResourceCollectorGrouping(bool row) {
		mEntries	= new List<FRCGE>();
		mRow		= row;
		mAmount		= 0;
		mScore		= 0;
		mWildCardLootTable = string.Empty;
	}

	public bool						Column				{ get { return !mRow; } }
	public bool						Row					{ get { return mRow; } }
	public int						Count				{ get { if (mEntries != null) return mEntries.Count; return 0; } }
	public FPoint2					MinPoint			{ get { return mMinPoint; } }
	public FPoint2					MaxPoint			{ get { return mMaxPoint; } }
	public int						Amount				{ get { return mAmount; } }
	public int						Score				{ get { return mScore; } }
	public string					WildCardLootTable	{ get { return mWildCardLootTable; } }
	public FItem					SingleItem			{ get { if (mEntries != null && mEntries.Count == 1) return mEntries[0].Item; return null; } }


	public List<FRCGE>				Entries				{ get { return mEntries; } }

	public bool Add (FItem item, FPoint2 p, int amount, int score, bool matched) {
		// If this is a brand new grouping, we just add the item and return true
		if (mEntries.Count <= 0) {
			FRCGE ent	= new FRCGE();
			ent.Point	= p;
			ent.Item	= item;
			if (item != null) {
				mWildCardLootTable = item.Type.LootTable;
			}
			ent.Amount	= amount;
			ent.Score	= score;
			ent.Matched = matched;
			mEntries.Add(ent);
			mMinPoint	= p;
			mMaxPoint	= p;
			mScore		= score;
			mAmount		= amount;
			return true;
		}

		// If this is a row grouping, we'll return false if the point is NOT on the same line.
		// We don't yet add anything,  false means that this grouping can't deal with the point
		// based on the rules of this type of grouping
		if (Row && mEntries[0].Point.y != p.y)		return false;

		// Do the reverse, check for column match for a column grouping
		if (Column && mEntries[0].Point.x != p.x)	return false;

		// If we manage to make it here, just add the rest and then return true for 'deal-with'
		FRCGE ent2		= new FRCGE();
		ent2.Point		= p;
		ent2.Item		= item;
		if (!mWildCardLootTable.Valid() && item != null) {
			mWildCardLootTable = item.Type.LootTable;
		}
		ent2.Amount		= amount;
		ent2.Score		= score;
		ent2.Matched	= matched;

		mEntries.Add(ent2);

		mAmount			+= amount;
		mScore			+= score;

		// Update min and max bounds
		if (Row) {
			if (p.x < mMinPoint.x) {
				mMinPoint = p;
			} else if (p.x > mMaxPoint.x) {
				mMaxPoint = p;
			}
		} else {
			if (p.y < mMinPoint.y) {
				mMinPoint = p;
			} else if (p.y > mMaxPoint.y) {
				mMaxPoint = p;
			}
		}
		
		return true;
	}

	public bool ContainsItem(FItem item) {
		for (int i = 0; i < mEntries.Count; i++) {
			if (mEntries[i].Item == item) {
				return true;
			}
		}
		return false;
	}

	public FPoint2 GetRandomPoint() {
		if (mEntries.Count <= 0)	return new FPoint2 (0, 0);
		return mEntries[FApp.World.Random.RangeIntExclusive(0, mEntries.Count)].Point;
	}
	
	public FItem GetFirstValidItem() {
		for (int i = 0; i < mEntries.Count; i++) {
			if (mEntries[i].Item != null)		return mEntries[i].Item;
		}
		return null;
	}

	public Vector3 GetMidPoint() {
		if (mEntries.Count <= 0)	return Vector3.zero;

		Vector3 total = Vector3.zero;
		for (int i = 0; i < mEntries.Count; i++) {
			total.x += mEntries[i].Point.x;
			total.y += mEntries[i].Point.y;
		}

		total /= (float) mEntries.Count;
		return total;
	}

	public FPoint2 FindPrizeBoxPoint(int desiredIndex) {
		// first check for the desired index - this is the index of the resource that's supposed to spawn the loot
		if (desiredIndex >= 0 && desiredIndex < mEntries.Count && mEntries[desiredIndex].Item != null && mEntries[desiredIndex].Matched)
			return mEntries[desiredIndex].Point;
		
		// if we don't have a valid item at the desired index (which is probably -1), we'll just return the first place we find a valid point
		for (int i = 0; i < mEntries.Count; i++) {
			if (mEntries[i].Item != null && mEntries[i].Matched) {
				return mEntries[i].Point;
			}
		}
		return new FPoint2(-1, -1);
	}

	public FPoint2 FindPrizeBoxPoint(FPoint2 pt) {
		// If a point was passed, we'll search specifically for that point first
		if (pt.x >= 0 && pt.y >= 0) {
			for (int i = 0; i < mEntries.Count; i++) {
				if (mEntries[i].Point == pt && mEntries[i].Item != null && mEntries[i].Matched) {
					return mEntries[i].Point;
				}
			}
		}
		
		// If the point wasn't valid, or if it didn't have any valid item at that point, we'll just return the first valid point
		for (int i = 0; i < mEntries.Count; i++) {
			if (mEntries[i].Item != null && mEntries[i].Matched) {
				return mEntries[i].Point;
			}
		}
		return new FPoint2(-1, -1);
	}

	//----------------------------------------------------------
	// SortItems
	//----------------------------------------------------------
	public void SortItems (List<FItem> results, bool right, bool left, bool down) {
		for (int i = 0; i < mEntries.Count; i++) {
			FItem item = mEntries[i].Item;
			if (item == null)				continue;
			if (item.CurrentTile == null)	continue;

			bool done = false;
			for (int j = 0; j < results.Count; j++) {
				// Is this resource one to the right?  Then we want to do a post-order on it...
				if (right && results[j].CurrentTile.Point.x <= item.CurrentTile.Point.x)	continue;
				if (left && results[j].CurrentTile.Point.x >= item.CurrentTile.Point.x)		continue;
				// Is this resource one to the down?  Then we want to do a post-order on it...
				if (down && results[j].CurrentTile.Point.y >= item.CurrentTile.Point.y)		continue;

				results.Insert(j, item);
				done = true;
				break;
			}

			if (!done) {
				results.Add(item);
			}
		}
	}

	//-----------------------------------------------------------
	// GenerateLootForWildCard
	//-----------------------------------------------------------
	public void GenerateLootForWildCard(FItem item, List<string> lootToRoll) {
		if (mEntries.Count <= 0)				return;
		if (item == null)						return;
		if (item.CurrentTile == null)			return;

		FPoint2 firstPoint = mEntries[0].Point;
		FPoint2 wildCardPoint = item.CurrentTile.Point;
		if (Row) {
			// if the wildcard is in the row we're appending to...
			if (item.CurrentTile.Point.y == firstPoint.y) {
				int wildcardX = wildCardPoint.x;
				if (mEntries.Count > 1) { 
					for (int i = 0; i < mEntries.Count; i++) {
						if (mEntries[i].Item == null)		return;
						int entryX = mEntries[i].Point.x;
						// if that row in which the wildcard is placed has a matched item that is one square to the left or right of the wildcard, that constitutes an 'extra specific loot' item - roll that.
						if (entryX == wildcardX + 1 || entryX == wildcardX - 1) {
							lootToRoll.Add(mWildCardLootTable);
							return;
						}
					}
				} else if (mEntries.Count == 1) {
				// if there's only one match and we replace it with a wildcard, then that counts as a specific loot item
					lootToRoll.Add(mWildCardLootTable);
				}
			}
		} else {
			// if the wildcard is in the column we're appending to...
			if (item.CurrentTile.Point.x == firstPoint.x) {
				int wildcardY = wildCardPoint.y;
				if (mEntries.Count > 1) { 
					for (int i = 0; i < mEntries.Count; i++) {
						if (mEntries[i].Item == null)		return;
						int entryY = mEntries[i].Point.y;
						// if that column in which the wildcard is placed has a matched item that is one square to the up or down of the wildcard, that constitutes an 'extra specific loot' item - roll that.
						if (entryY == wildcardY + 1 || entryY == wildcardY - 1) {
							lootToRoll.Add(mWildCardLootTable);
							return;
						}
					}
				} else if (mEntries.Count == 1) {
				// if there's only one match and we replace it with a wildcard, then that counts as a specific loot item
					lootToRoll.Add(mWildCardLootTable);
				}
			}
		}
	}
}
