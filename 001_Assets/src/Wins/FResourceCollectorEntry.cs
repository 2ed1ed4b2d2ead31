using System.Collections.Generic;
using UnityEngine;

//===============================================================
// FResourceCollectorEntry
//===============================================================
public class FResourceCollectorEntry {
	public enum SpecialMatches {
		None,
		T5,
		T4,
		T3,
		L
	}
	protected List<FPoint2>					mPoints;
	protected Vector3						mLocationsTotal;
	protected List<FResourceCollectorGrouping> mGroups;

	public FResourceCollectorEntry() {
		Type = null;
		mPoints = new List<FPoint2>();
		mGroups = new List<FResourceCollectorGrouping>();
	}

	public int ID {
		get {
			if (Type == null)	return -1;
			return Type.ID;
		}
	}
	public FResourceType		Type { get; set; }
	public int					Count { get { return mPoints.Count; } }
	public List<FPoint2>		Points { get { return mPoints; } }
	public List<FResourceCollectorGrouping>						Groups { get { return mGroups; } }

	public void Add (FItem item, int amount, int score, FPoint2 point, bool matched) {
		mPoints.Add(point);

		bool rowDealtWith = false;
		bool columnDealtWith = false;
		for (int i = 0; i < mGroups.Count; i++) {
			if (mGroups[i].Add(item, point, amount, score, matched)) {
				if (mGroups[i].Row) {
					rowDealtWith = true;
				} else {
					columnDealtWith = true;
				}
			}
		}

		if (!rowDealtWith) {
			FResourceCollectorGrouping group = new FResourceCollectorGrouping(true);
			group.Add(item, point, amount, score, matched);
			mGroups.Add(group);
		}

		if (!columnDealtWith) {
			FResourceCollectorGrouping group = new FResourceCollectorGrouping(false);
			group.Add(item, point, amount, score, matched);
			mGroups.Add(group);
		}
	}

	public FResourceCollectorGrouping PartOfLargerGroup(FItem item, int size, bool row, bool column) {
		for (int i = 0; i < mGroups.Count; i++) {
			// if the group is not big enough, we don't need to search for the item in it.
			if (mGroups[i].Count <= size)			continue;
			
			// if we're not allowed any rows, and this group is a row grouping, skip it
			if (mGroups[i].Row && !row)				continue;
			// if we're not allowed any columns, and this group is a column grouping, skip it
			if (mGroups[i].Column && !column)		continue;
			if (mGroups[i].ContainsItem(item)) {
				return mGroups[i];
			}
		}
		return null;
	}

	public SpecialMatches CheckForTorL(List<FResourceCollectorGrouping> specialGroupings, out int specialGrouping0Index) {
		FPoint2 tp1 = new FPoint2(-1, -1);
		FPoint2 tp2 = new FPoint2(-1, -1);
		bool tIsSpecial;
		bool oIsSpecial;
		specialGrouping0Index = -1;

		for (int i = 0; i < mGroups.Count; i++) {
			if (mGroups[i].Count >= 3) {
				for (int j = i + 1; j < mGroups.Count; j++) {
					if (mGroups[j].Count >= 3) {
						// OK, now we've got two groups of three or more - are their points equal?
						for (int tk = 0; tk < mGroups[i].Count; tk++) {
							tp1 = mGroups[i].Entries[tk].Point;

							// figure out if the T-bar is a special point (at the start or end of the T-bar grouping)
							if (tp1 == mGroups[i].MinPoint || tp1 == mGroups[i].MaxPoint) {
								tIsSpecial = true;
							} else {
								tIsSpecial = false;
							}

							for (int ok = 0; ok < mGroups[j].Count; ok++) {
								tp2 = mGroups[j].Entries[ok].Point;


								// figure out if the other bar is a special point (at the start or end of the other bar)
								if (tp2 == mGroups[j].MinPoint || tp2 == mGroups[j].MaxPoint) {
									oIsSpecial = true;
								} else {
									oIsSpecial = false;
								}

								if (tp1 == tp2) {
									specialGroupings.Add(mGroups[i]);
									specialGroupings.Add(mGroups[j]);
									specialGrouping0Index = tk;

									if (mGroups[i].Count == 5 || mGroups[j].Count == 5)	return SpecialMatches.T5;
									if (mGroups[i].Count == 4 || mGroups[j].Count == 4)	return SpecialMatches.T4;
									if (tIsSpecial && oIsSpecial)	return SpecialMatches.L;
									return SpecialMatches.T3;
								}
							}
						}
					}
				}
			}
		}

		return SpecialMatches.None;
	}

	public void GenerateLootForWildCard(FItem item, List<string> lootToRoll) {
		for (int i = 0; i < mGroups.Count; i++) {
			mGroups[i].GenerateLootForWildCard(item, lootToRoll);
		}
	}

}
