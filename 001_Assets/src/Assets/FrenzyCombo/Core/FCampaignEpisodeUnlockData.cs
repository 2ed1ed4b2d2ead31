using System;
using System.Collections.Generic;

public class FCampaignEpisodeUnlockData  {
    public string EpisodeName
    {
        get;
        set;
    }
	
	public bool Unlocked
	{
		get;
		set;
	}

	// List of Facebook friend IDs.
	protected List<string> mFacebookFriendIDs = new List<string>();

	public List<string> FacebookFriendIDs
	{
		get
		{
			return mFacebookFriendIDs;
		}
	}

	// Get the number of Facebook friend IDs.
	// Returns the number of friend IDs.
	public int GetNumFacebookFriendIDs ()
	{
		return mFacebookFriendIDs.Count;
	}
	
	// Get a Facebook friend ID from its index.
	//	friendIndex:	Friend index.
	// Returns friend ID corresponding to that indes, or NULL if the friend index is invalid.
	public string GetFacebookFriendID (int friendIndex)
	{
		if (friendIndex >= 0 && friendIndex < mFacebookFriendIDs.Count)
		{
			return mFacebookFriendIDs[friendIndex];
		}
		
		return null;
	}
	
	// Try to add a Facebook friend ID.
	// Returns TRUE if the friend ID was added, and FALSE if the friend ID was already in the list.
	public bool AddFacebookFriendID (string friendID)
	{
		if (!mFacebookFriendIDs.Contains (friendID))
		{
			mFacebookFriendIDs.Add (friendID);
			return true;
		}
		
		return false;
	}
}
