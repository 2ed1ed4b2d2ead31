/*
 * Loads an ordered list of ages from an XML asset and measures the player's progress through them
 * with FApp.World.NumberItemsMatched. FAgeManager numbers each successfully loaded age from 0 in
 * file order, so an age's ID equals its list index, which GetAge(int) and FAge.GetProgress rely on
 * to find the previous age. Each UnlockCount is a running item total: an age is complete once the
 * matched count reaches it, and its progress bar covers only the items between the previous age's
 * total and its own.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Scoopy;

public class FAge
{
    public FAge()
    {
    }

    public int ID { get; set; }
    public string Name { get; set; }
    public string VisibleName { get; set; }
    public int UnlockCount { get; set; }

    public bool IsComplete
    {
        // False whenever no world exists.
        get { return FApp.World != null && UnlockCount <= FApp.World.NumberItemsMatched; }
    }

    public bool LoadXml(XmlElement root)
    {
        Name = root.GetAttribute("Name");
        if (string.IsNullOrEmpty(Name)) {
            return false;
        }

        // Localised under the key "Age.<Name>.VisibleName", falling back to Name when no string is
        // found.
        VisibleName = FLoc.GetString("Age." + Name + ".VisibleName", false);
        if (string.IsNullOrEmpty(VisibleName)) {
            VisibleName = Name;
        }

        UnlockCount = root.GetAttrib("UnlockCount", 0);

        return true;
    }

    public float GetProgress()
    {
        if (FApp.World == null)
            return 0f;

        int numItemsMatched = FApp.World.NumberItemsMatched;

        // current age is complete - bar is full
        if (UnlockCount <= numItemsMatched)
            return 1f;

        // game's first age - no previous age to subtract from current goal
        if (ID == 0)
            return (float)numItemsMatched / (float)UnlockCount;
        
        // progress within current age is fraction of items collected
        // excluding items required by previous age
        int numItemsForPreviousAge = FApp.AgeManager.GetAge(ID - 1).UnlockCount;
        // A matched count below the previous age's total shows an empty bar.
        if (numItemsForPreviousAge > numItemsMatched)
            return 0f;

        int requiredForCurrentAge = UnlockCount - numItemsForPreviousAge;
        numItemsMatched -= numItemsForPreviousAge;

        // Example: a previous total of 10, a current total of 25 and 16 matched give (16 − 10) /
        // (25 − 10) = 0.4. This point is reached only when UnlockCount > matched ≥ the previous
        // total, so the divisor is positive.
        return (float)numItemsMatched / (float)requiredForCurrentAge;
    }
}

public class FAgeManager
{
    protected List<FAge> mAges;
    protected Dictionary<string, FAge> mAgesDictionary;
    protected int mNextID;
    protected string mFilename;

    public FAgeManager()
    {
    }

    public int NumberAges { get { return mAges.Count; } }
    public List<FAge> Ages { get { return mAges; } }

    public static FAgeManager CreateFromXmlFile(string filename)
    {
        // The manager is returned whether or not loading succeeded.
        FAgeManager mgr = new FAgeManager();
        mgr.LoadXml(filename);
        return mgr;
    }

    public bool LoadXml(string filename)
    {
        mFilename = filename;

        XmlElement root = FUtil.LoadXmlAsset(filename);
        if (root == null) {
            return false;
        }
        
        return LoadXml(root);
    }

    public bool LoadXml(XmlElement root)
    {
        // Reloading discards earlier ages and restarts IDs at 0.
        mAges = new List<FAge>();
        mAgesDictionary = new Dictionary<string, FAge>();
        mNextID = 0;

        bool success = true;
        foreach (XmlNode node in root.ChildNodes) {
            if (node.NodeType != XmlNodeType.Element)
                continue;

            FAge age = new FAge();

            // mNextID advances only on success, so a rejected element leaves no gap in the IDs.
            age.ID = mNextID;

            bool didSucceed = age.LoadXml(node as XmlElement);
            if (didSucceed) {
                mAges.Add(age);
                // Dictionary.Add throws on a repeated Name, and the exception leaves this method.
                mAgesDictionary.Add(age.Name, age);
                mNextID++;
            } else
                success = false;
        }

        return success;
    }

    public FAge GetAge(string name)
    {
        if (name == null)
            return null;
        
        FAge age;
        if (mAgesDictionary.TryGetValue(name, out age)) {
            return age;
        } else {
            return null;
        }
    }

    public FAge GetAge(int id)
    {
        // An out-of-range ID returns null.
        if (id >= 0 && id < mAges.Count)
            return mAges[id];
        else
            return null;
    }

    /// <summary>
    /// Returns -1 for a null or unknown name.
    /// </summary>
    public int GetID(string name)
    {
        if (name == null)
            return -1;
        
        FAge age;
        if (mAgesDictionary.TryGetValue(name, out age)) {
            return age.ID;
        } else {
            return -1;
        }
    }
}
