using System.Xml;
using System.Collections.Generic;

public class FCampaignEpisode
{
	protected List<int> mLevelIDs = new List<int>();

    public int ID
    {
        get;
        set;
    }

	public string Name
	{
		get;
		set;
	}

	public string IAPName
	{
		get;
		set;
	}

	public bool StartsUnlocked
	{
        get;
        set;
	}

	public int StarsToUnlock
	{
		get;
		set;
	}

    public bool LoadXml(XmlElement root)
    {
        Name = root.GetAttribute("Name");
        if (string.IsNullOrEmpty(Name))
        {
            return false;
        }

		IAPName = root.GetAttrib<string>("IAPName", null);
        StartsUnlocked = root.GetAttrib<bool>("StartsUnlocked", false);
        StarsToUnlock = root.GetAttrib<int>("StarsToUnlock", int.MaxValue);

        return true;
    }

    public string GetVisibleName()
    {
        //  try to load the name from localization
        string visName = FLoc.GetString("Episode." + Name + ".VisibleName", false);
        if (!string.IsNullOrEmpty(visName))
        {
            return visName;
        }

        //  default to a numbered name
        return FLoc.Format("Episode.DefaultName", ID + 1);
    }

	public void ResetLevelIDs ()
	{
        if (mLevelIDs == null)
        {
            mLevelIDs = new List<int>();
        }
        else
        {
            mLevelIDs.Clear();
        }
	}

	public void AddLevelID (int levelID)
	{
		mLevelIDs.Add (levelID);
	}

	public int GetNumLevelIDs ()
	{
		return mLevelIDs.Count;
	}

	public int GetLevelID (int index)
	{
		if (index >= 0 && index < mLevelIDs.Count)
		{
			return mLevelIDs[index];
		}

		return -1;
	}

	// Determines whether a given level ID is in our list of level IDs.
	//	levelID:	The level ID to find.
	// Returns TRUE if the level ID is in our list of level IDs.
	public bool ContainsLevelID (int levelID)
	{
		return mLevelIDs.Contains (levelID);
	}
}
