/*
 * Holds one friend's social profile: name, ID, star and score totals, highest level, per-level
 * scores and stars, and a profile picture. The ID fixes the atlas element name that the picture is
 * registered under. UpdateAtlases downloads the picture, and its setter then loads the picture
 * into the atlas manager. Totals and the highest level can only rise through their setters.
 */
using UnityEngine;
using System.Collections.Generic;

public class FFacebookFriend
{
	/// <summary>
	/// The atlas element name stays null until ID is assigned.
	/// </summary>
	public FFacebookFriend()
	{
	}
	
	public FFacebookFriend( string name, string id, int totalStars, int highestLevel = 0 )
	{
		Name = name;
		ID = id;
		Score = totalStars;
		mHighestLevel = highestLevel;
		
		mProfileAtlasElementName = id + "_FBProfileImage";
	}
	
	public string Name { get; set; }
#region ID
	protected string mID = null;
	public string ID
	{
		get
		{
			return mID;
		}
		set
		{
			mID = value;
			mProfileAtlasElementName = mID + "_FBProfileImage";
		}
	}
#endregion  ID

#region Score
	protected int mTotalStars = 0;
	public int Score
	{
		get
		{
			return mTotalStars;
		}
		set
		{
			// Values lower than or equal to the current total are ignored, so the total never
			// decreases. For example, setting 5 when it holds 8 keeps 8.
			if( value > mTotalStars )
			{
				mTotalStars = value;
			}
		}
	}
	
	// Same as Score, just with a better naming scheme
	public int TotalStars
	{
		get { return Score; }
		set{ Score = value; }
	}
	
	public int TotalScore
	{
		get
		{
			return mTotalScore;
		}
		set
		{
			if( value > mTotalScore )
			{
				mTotalScore = value;
			}
		}
	}
	protected int mTotalScore = 0;
#endregion  Score

#region CurrentLevelID
	protected int mHighestLevel = 0;
	public int CurrentLevelID
	{
		get
		{
			return mHighestLevel;
		}
		set
		{
			// Same rule as Score: only a higher level replaces the stored one.
			if( value > mHighestLevel )
			{
				mHighestLevel = value;
			}
		}
	}
#endregion  CurrentLevelID

#region ProfileImage
	protected Texture2D mProfileImage = null;
	public Texture2D ProfileImage
	{
		get
		{
			return mProfileImage;
		}
		set
		{
			mProfileImage = value;
			
			// Registers the texture under the ID-derived name that ProfileAtlasElementName
			// returns.
			Futile.AtlasManager.LoadAtlasFromTexture( mProfileAtlasElementName, ProfileImage );
		}
	}
#endregion  ProfileImage
#region ProfileAtlasElementName
	protected string mProfileAtlasElementName = null;
	public string ProfileAtlasElementName
	{
		get
		{
			return mProfileAtlasElementName;
		}
	}
#endregion  ProfileAtlasElementName

#region LevelScores
	protected Dictionary<string, int> mLevelScores = new Dictionary<string, int>();
	public Dictionary<string, int> LevelScores
	{
		get
		{
			return mLevelScores;
		}
	}
	public int GetScoreForLevel( string levelName )
	{
		if( levelName == null )
		{
			return 0;
		}
		
		int score = 0;
		// TryGetValue leaves score at 0 when the level has no entry, so unknown levels read as
		// zero.
		LevelScores.TryGetValue( levelName, out score );
		return score;
	}
	public void SetScoreForLevel( string levelName, int score )
	{
		if( levelName == null )
		{
			return;
		}
		
		// Unlike the totals, per-level values are overwritten even when lower.
		LevelScores[ levelName ] = score;
	}
#endregion  LevelScores

#region LevelStars
	protected Dictionary<string, int> mLevelStars = new Dictionary<string, int>();
	public Dictionary<string, int> LevelStars
	{
		get
		{
			return mLevelStars;
		}
	}
	public int GetStarsForLevel( string levelName )
	{
		if( levelName == null )
		{
			return 0;
		}
		
		int stars = 0;
		LevelStars.TryGetValue( levelName, out stars );
		return stars;
	}
	public void SetStarsForLevel( string levelName, int stars )
	{
		if( levelName == null )
		{
			return;
		}
		
		LevelStars[ levelName ] = stars;
	}
#endregion  LevelStars

	public void UpdateAtlases()
	{
		// Once a picture has been set, later calls skip the download.
		if( ProfileImage != null )
		{
			return;
		}
				
		int imageWidth = 64;
		int imageHeight = 64;
		
		// We need to scale the image down if we're running Hi-Res.
		if( Futile.ResourceScale > 1.1f )
		{
			imageWidth *= 2;
			imageHeight *= 2;
		}
		else if( Futile.ResourceScale < 0.9f )
		{
			imageWidth /= 2;
			imageHeight /= 2;
		}
		
		// We want to see how the device handles memory in order to load the appropriately-sized profile pic.
		if( SystemInfo.systemMemorySize > 400 )
		{
			imageWidth *= 2;
			imageHeight *= 2;
		}
		
		// Size starts at 64. It becomes 128 above resource scale 1.1 or 32 below 0.9, then doubles
		// again on devices reporting over 400 MB of memory. For example, scale 2 with 1024 MB
		// requests 256 by 256.
		string url = string.Format( "http://graph.facebook.com/{0}/picture?width={1}&height={2}", ID, imageWidth, imageHeight );
		
		FDownloadEntry downloadEntry = FDownloadManager.DownloadURL( url, true, true, 86400 );
		// The picture is assigned only in the success callback. It goes through the setter, which
		// also loads it into the atlas.
		downloadEntry.Succeeded += delegate(FDownloadEntry entry)
		{
			ProfileImage = downloadEntry.MakeTexture2D();
			return true;
		};
	}
}
