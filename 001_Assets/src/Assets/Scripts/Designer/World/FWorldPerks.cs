using UnityEngine;

// The FWorld members its callers use that none of its other parts declare: the state enums, the
// objective and tip limits of the game page, and the map's perk rules (PerkOverride, PerkForce).
public partial class FWorld : MonoBehaviour {
	public const int cMaxObjectives = 3;
	public const int cMaxTips = 3;

	public enum States { Pregame, Active, Paused, Over }
	public enum OverStates { None, Win, LoseTurns, LoseBoardLock, LoseObjective, Quit }
	public enum BonusItemReasons { TurnsRemaining, NewStars, ChieftainAlive, GoldMultiplier, Building }


	// Perks are offered before a level when any perk is unlocked for it
	public bool ArePerksEnabled() {
		foreach (FPerk perk in FPerkManager.Perks.Values) {
			if (perk.IsUnlocked())
				return true;
		}
		return false;
	}


	/// <summary>
	/// True only when the map sets a rule for this perk; enable then says whether that rule turns
	/// it on or off, and is false when there is none.
	/// </summary>
	public bool GetPerkOverride(string name, out bool enable) {
		return mPerkOverrides.TryGetValue(name, out enable);
	}


	/// <summary>
	/// Any index out of range gives null rather than throwing.
	/// </summary>
	public FPerkForceEntry GetPerkForced(int index) {
		if (index < 0 || index >= mPerksForced.Count)
			return null;
		return mPerksForced[index];
	}


	/// <summary>
	/// Names must match exactly, case included.
	/// </summary>
	public bool IsPerkForced(string name) {
		for (int i = 0; i < mPerksForced.Count; ++i) {
			if (mPerksForced[i].Name == name)
				return true;
		}
		return false;
	}


	public void SetResourceBoostInfo(float percentChanceToSpawnAtStart, float percentChanceToSpawn, int extraAmount) {
		BonusResourcesPercentChanceToSpawnAtStart = percentChanceToSpawnAtStart;
		BonusResourcesPercentChanceToSpawn = percentChanceToSpawn;
		BonusResourcesExtraAmount = extraAmount;
	}


	// A random tile where an item of the type may be placed at the start, in place of a plain
	// matchable item (not one that is dying: an item was placed there already); x is -1 when there is none.
	public FPoint2 GetStartItemSpawnPoint(string itemType) {
		FItemType type = FApp.ItemTypeManager.GetDefaultType(itemType);
		mTempTiles.Clear();
		// An unknown item type leaves the list empty, so the result is (-1, -1).
		for (int y = 0; type != null && y < mTileMap.Size.y; ++y) {
			for (int x = 0; x < mTileMap.Size.x; ++x) {
				FTile tile = mTileMap.GetTile(x, y);
				if (tile == null || !tile.IsPassableFor(type))
					continue;
				FItem item = tile.GetItem();
				// Only a live, unlocked, matchable item of another type may be replaced; an item
				// of this type is never swapped for itself.
				if (item != null && (!item.Alive || item.Locked || !item.Type.Matchable || item.Type == type))
					continue;
				mTempTiles.Add(tile);
			}
		}

		if (mTempTiles.Count == 0)
			return new FPoint2(-1, -1);
		return new FPoint2(mTempTiles[mRandom.RangeIntExclusive(0, mTempTiles.Count)].Point);
	}
}
