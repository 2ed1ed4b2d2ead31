using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

//===============================================================
// FResourceCollector
//	class that allows for accounting of resources that are gained 
//	by 'destroying' a particular item.  Meant to be a singleton.
//===============================================================
public class FResourceCollector {
	[Conditional("DEBUG_RESOURCE_COLLECTION")]
		public static void Log(string str)
	{
#if DEBUG_RESOURCE_COLLECTION
		if (str == null) {
			UnityEngine.Debug.Log("Resource Collection :: null string");
		} else {
			UnityEngine.Debug.Log("Resource Collection :: " + str);
		}
#endif
    }
	protected List<FResourceCollectorEntry> mResources;

	public FResourceCollector() {
		mResources = new List<FResourceCollectorEntry>();
	}

	public int NumberEntries { get { return mResources.Count; } }

	public void Clear() {
		mResources.Clear();
	}

	public FResourceCollectorEntry GetEntryByIndex(int index) {
		if (index < 0 || index >= mResources.Count) return null;
		return mResources[index];
	}

	public FResourceCollectorEntry GetEntryByResourceID(int id) {
		for (int i = 0; i < mResources.Count; i++) {
			if (mResources[i].ID == id) {
				return mResources[i];
			}
		}
		return null;
	}

	protected FResourceCollectorEntry GetOrCreateEntry(int id) {
		FResourceCollectorEntry e = GetEntryByResourceID(id);
		if (e != null) return e;

		e = new FResourceCollectorEntry();
		e.Type = FApp.ResourceManager.GetType(id);
		mResources.Add(e);

		return e;
	}

	public void AddAmount(int id, int v, int score, FItem item, FPoint2 location, bool matched) {
		FResourceCollectorEntry entry = GetOrCreateEntry(id);
		if (entry != null) {
			entry.Add(item, v, score, location, matched);
		}
	}

	public void GenerateLootForWildCard(FItem item, FPlayer killer) {
		List<string>  lootToRoll = new List<string>();

		for (int i = 0; i < mResources.Count; i++) {
			mResources[i].GenerateLootForWildCard(item, lootToRoll);
		}

		for (int i = 0; i < lootToRoll.Count; i++) {
			item.GenerateLoot (lootToRoll[i], item.CurrentTile.Point, killer, this, false, 0);
		}
	}
}
