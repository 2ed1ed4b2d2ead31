/*
 * Loads resource type definitions from an XML asset and offers lookups by ID and by name, plus a
 * map of boost amounts per resource. LoadXml builds every collection, so it must run before any
 * lookup or booster call; the constructor leaves them all null. Each valid element gets the next
 * sequential ID, which is also its index in the list. The list of resources usable in events feeds
 * the random event pick, and the booster methods translate names to IDs through the same name
 * dictionary.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

//===============================================================
// FResourceManager
//===============================================================
public class FResourceManager {
	/// <summary>
	/// The ID of each entry equals its index here, which is what lets GetType(int) index the list
	/// directly.
	/// </summary>
	protected List<FResourceType>		mResources;
	protected List<FResourceType>		mEventResources;	// Resources that you can get from resource events in the world
	protected Dictionary<string, FResourceType> mResourcesDictionary;
	protected int						mNextID;
	protected string					mFilename;

    /// <summary>
    /// Maps a resource ID to its boost amount; only non-negative IDs are ever stored.
    /// </summary>
    protected Dictionary<int, int>      mBoostedResources;

	//---------------------------------------------------------------

	//---------------------------------------------------------------
	public FResourceManager() {
	}

	//---------------------------------------------------------------
	public int NumberResources	{ get { return mResources.Count; } }
	public List<FResourceType> ResourceTypes { get { return mResources; } }

	//---------------------------------------------------------------
	public static FResourceManager CreateFromXmlFile(string filename) {
		FResourceManager mgr = new FResourceManager();
		mgr.LoadXml(filename);
		return mgr;
	}

	//---------------------------------------------------------------
	public bool LoadXml(string filename) {
		mFilename = filename;
		XmlElement root = FUtil.LoadXmlAsset(filename);
		if (root == null) return false;

		return LoadXml(root);
	}

	//---------------------------------------------------------------
	public bool LoadXml(XmlElement root) {
		// Reloading replaces all collections and restarts IDs at zero, so earlier boosts are
		// discarded too.
		mResources = new List<FResourceType>();
		mEventResources = new List<FResourceType>();
		mResourcesDictionary = new Dictionary<string, FResourceType>();
        mBoostedResources = new Dictionary<int, int>();
		mNextID = 0;

		bool allValid = true;
		foreach (XmlNode node in root.ChildNodes) {
			if (node.NodeType != XmlNodeType.Element)
				continue;
			// Try to parse
			FResourceType rt = new FResourceType();
			if (rt == null)
				continue;
			// The ID is set before parsing, but mNextID only advances on success, so IDs stay
			// gapless: with A valid, B invalid and C valid, A gets 0 and C gets 1.
			rt.ID = mNextID;
			bool valid = rt.LoadXml(node as XmlElement);
			if (valid) {
				mResources.Add(rt);
                // Dictionary.Add throws on a duplicate name, which would stop the load partway.
                mResourcesDictionary.Add(rt.Name, rt);
				if (rt.UseableInEvents) {
					mEventResources.Add(rt);
				}

				mNextID++;
			} else {
				// An invalid element makes the result false, but the remaining elements are still
				// loaded.
				if (rt != null)
					allValid = false;
			}
		}

		return allValid;
	}

	//---------------------------------------------------------------
	public FResourceType GetType(string name) {
		FResourceType val;
		if (mResourcesDictionary.TryGetValue(name, out val)) {
			return val;
		}

		return null;
	}

	//---------------------------------------------------------------
	public FResourceType GetType(int id) {
		// Any ID outside the list, including -1 from a failed name lookup, returns null.
		if (id >= 0 && id < mResources.Count) {
			return mResources[id];
		}

		return null;
	}

	//---------------------------------------------------------------
	public int GetID(string name) {
		FResourceType val;
		if (mResourcesDictionary.TryGetValue(name, out val)) {
			return val.ID;
		}

		// -1 marks an unknown name; the booster methods below depend on it.
		return -1;
	}

	//--------------------------------------------------------------
	public int GetRandomEventResourceID() {
		if (mEventResources == null || mEventResources.Count <= 0) return -1;

		int index = FApp.World.Random.RangeIntExclusive(0, mEventResources.Count);
		return mEventResources[index].ID;
	}

    //--------------------------------------------------------------
    public void ResetBoosters()
    {
        mBoostedResources.Clear();
    }

    //--------------------------------------------------------------
    public void SetBooster(string name, int boostAmount, bool instantApply)
    {
        int resID = GetID(name);
        if (resID >= 0)
        {
            if (instantApply)
            {
                // With instantApply and no world present, the boost is neither applied nor
                // recorded.
                if (FApp.World != null)
                {
                    FApp.World.ControlPlayer.AdjustResourceAmount(resID, boostAmount);
                    mBoostedResources[resID] = boostAmount;
                }
            }
            else
            {
                mBoostedResources[resID] = boostAmount;
            }
        }
        else
        {
            Debug.LogWarning("Trying to boost a resource that does not exist: " + name + ".");
        }
    }

    //--------------------------------------------------------------
    public bool IsBoosted(string name)
    {
        int resID = GetID(name);
        // An unknown name yields -1, which SetBooster never stores, so this returns false.
        if (mBoostedResources.ContainsKey(resID))
        {
            return true;
        }

        return false;
    }

    //--------------------------------------------------------------
    public int BoostAmount(string name)
    {
        int resID = GetID(name);
        return BoostAmount(resID);
    }

    //--------------------------------------------------------------
    public int BoostAmount(int id)
    {
        int amount;
        // Resources without a boost, and unknown names, report 0.
        if (mBoostedResources.TryGetValue(id, out amount))
        {
            return amount;
        }

        return 0;
    }
}
