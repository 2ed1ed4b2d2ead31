/*
 * Loads a campaign of episodes and levels from XML assets, then answers questions about levels,
 * stars, scores and bonus gold from the player's saved progress. FCampaignManager.LoadXml(string)
 * walks the campaign file's Episode and Level elements, and each FCampaignLevel reads its entry
 * attributes, picking a map filename from experiment variants. Only after every entry loads does
 * each level's FinishLoad read its map file under "Maps/" for its name and medal thresholds, and
 * only then are named levels added to the name lookup. Level IDs follow load order and equal list
 * indexes. FOldScoreThresholdsEntry rates scores against thresholds kept in a separate data asset.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// One campaign level, filled from two sources: the campaign entry (filename, unlock flags, win
/// effects) and its map file (name and medal thresholds).
/// </summary>
[Serializable]
public class FCampaignLevel
{
    public int ID { get; set; }
    public int EpisodeID { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Builds a localization key from Name, e.g. Name "Forest" gives "Map.Forest.VisibleName"; Name
    /// stays null until the map file has loaded a Name element.
    /// </summary>
    public string VisibleName { get { return FLoc.GetString( "Map." + this.Name + ".VisibleName" , false ); } }
    public string Filename { get; set; }
    public bool StartsUnlocked { get; set; }
    public int GoldScore { get; set; }
    public int SilverScore { get; set; }
    public int BronzeScore { get; set; }
    public int GoldGold { get; set; }
    public int SilverGold { get; set; }
    public int BronzeGold { get; set; }
    public bool RequiresLife { get; set; }
    /// <summary>
    /// Any stored score above zero counts as a win.
    /// </summary>
    public bool Won { get { return ( FApp.PlayerData.GetLevelScore( this.Name ) > 0 ); } }

    /// <summary>
    /// Effects from the entry's WinEffects element; null when there is none, which every accessor
    /// below checks. If several WinEffects elements exist, the last one read is kept.
    /// </summary>
    protected FEffectList mWinEffects;

    public FCampaignLevel()
    {
    }

    public bool LoadXml( XmlElement root )
    {
        // Variants are tried in order, and each later check runs only while Filename is still
        // empty. The first experiment set to "B" whose attribute is non-empty supplies the
        // filename; otherwise the plain Filename attribute is used.
        if( FExperimentManager.GetExperimentValue( "LevelEx1" , null ) == "B" ) {
            Filename = root.GetAttribute( "FilenameEx1B" );
        }

        if( string.IsNullOrEmpty( Filename ) && FExperimentManager.GetExperimentValue( "LevelEx2" , null ) == "B" ) {
            Filename = root.GetAttribute( "FilenameEx2B" );
        }

        if( string.IsNullOrEmpty( Filename ) && FExperimentManager.GetExperimentValue( "LevelEx3" , null ) == "B" ) {
            Filename = root.GetAttribute( "FilenameEx3B" );
        }

        if( string.IsNullOrEmpty( Filename ) ) {
            Filename = root.GetAttribute( "Filename" );
        }

        // An entry with no usable filename is rejected, so the manager neither stores it nor uses
        // up an ID for it.
        if( string.IsNullOrEmpty( Filename ) ) {
            return false;
        }

        StartsUnlocked = root.GetAttrib( "StartsUnlocked" , false );
        // A missing attribute makes the level start locked and require a life.
        RequiresLife = root.GetAttrib( "RequiresLife" , true );

        foreach( XmlNode child in root.ChildNodes )
        {
            if( child.NodeType != XmlNodeType.Element )
                continue;

            XmlElement element = (XmlElement)child;
            if( element.Name == "WinEffects" )
            {
                mWinEffects = FEffectList.CreateFromXml( element );
            }
        }
        return true;
    }

    public bool FinishLoad( FCampaignManager m )
    {
        // The map filename was chosen in LoadXml, so LoadXml must have succeeded before this is
        // called.
        bool success = LoadLevel( Filename );

        if( success == false )
            return false;
        return true;
    }

    protected bool LoadLevel( string filename = "" )
    {
        if( string.IsNullOrEmpty( filename ) == true )
            return false;
        // A filename such as "Level01" is looked up as the asset "Maps/Level01".
        string path = "Maps/" + filename;
        XmlElement levelElement = FUtil.LoadXmlAsset( path );
        if( levelElement == null )
        {
            return false;
        }
        if( LoadLevelXml( levelElement ) == false )
        {
            return false;
        }
        return true;
    }

    protected bool LoadLevelXml( XmlElement root )
    {
        // Defaults are set before scanning so a map without a Medals element still has thresholds.
        // The same numbers fill any attribute missing from a Medals element.
        GoldScore = 10000;
        SilverScore = 3000;
        BronzeScore = 1;
        GoldGold = 1500;
        SilverGold = 1500;
        BronzeGold = 1500;
        foreach( XmlNode child in root.ChildNodes )
        {
            if( child.NodeType != XmlNodeType.Element )
                continue;
            XmlElement node = (XmlElement)child;
            if( node.Name == "Name" )
            {
                Name = node.GetAttribute( "Name" );
            }
            else if( node.Name == "Medals" )
            {
                GoldScore = node.GetAttrib<int>( "Gold" , 10000 );
                SilverScore = node.GetAttrib<int>( "Silver" , 3000 );
                BronzeScore = node.GetAttrib<int>( "Bronze" , 1 );
                GoldGold = node.GetAttrib<int>( "GoldGold" , 1500 );
                SilverGold = node.GetAttrib<int>( "SilverGold" , 1500 );
                BronzeGold = node.GetAttrib<int>( "BronzeGold" , 1500 );
            }
        }
        return true;
    }

    public void ApplyWinEffects()
    {
        if( mWinEffects != null )
        {
            mWinEffects.Apply();
        }
    }

    /// <summary>
    /// Applies every win effect except those whose exact type is FEffectUnlockNextLevel. The check
    /// compares exact types, so subclasses of it are still applied.
    /// </summary>
    public void ApplyPreviousLevelWinEffects()
    {
        if( mWinEffects != null )
        {
            for( int i = 0 ; i < mWinEffects.GetNumEffects() ; i++ )
            {
                FEffect effect = mWinEffects.GetEffect( i );
                if( effect != null && effect.GetType() != typeof( FEffectUnlockNextLevel ) )
                {
                    effect.Apply();
                }
            }
        }
    }

    /// <summary>
    /// This is different from ApplyWinEffects since it will only unlock the level.  This is
    /// needed for when a user uses an addon episode (special unlock) and we need to unlock that episode.
    /// </summary>
    public void Unlock( bool resetEpisodeTokeData = false )
    {
        FApp.PlayerData.UnlockLevel( this.Name , resetEpisodeTokeData );
    }

    public void GetUnlockStrings( List<string> r )
    {
        if( mWinEffects != null )
            mWinEffects.GetUnlockStrings( r );
    }

    public FItemType GetUnlockItemType()
    {
        if( mWinEffects != null )
            return mWinEffects.GetUnlockItemType();
        return null;
    }

    public FUpgrade GetUnlockUpgrade()
    {
        if( mWinEffects != null )
            return mWinEffects.GetUnlockUpgrade();
        return null;
    }

    public FNode GetUnlockVisual()
    {
        if( mWinEffects != null )
            return mWinEffects.GetUnlockVisual();
        return null;
    }

    public int GetStarCount()
    {
        int currentStars = FApp.PlayerData.GetLevelStars( this.Name );
        return currentStars;
    }

    /// <summary>
    /// Thresholds are inclusive lower bounds. With the defaults 1/3000/10000: score 0 gives 0
    /// stars, 2999 gives 1, 3000 gives 2 and 10000 gives 3. With the win check on, a level not yet
    /// won gives 0 whatever the score.
    /// </summary>
    public int ComputeStarCountForScore( int score , bool testWithWinCheck = true )
    {
        if( ( testWithWinCheck == true && !Won ) || score < BronzeScore )
        {
            return 0;
        }
        if( score < SilverScore )
        {
            return 1;
        }
        if( score < GoldScore )
        {
            return 2;
        }
        return 3;
    }

    /// <summary>
    /// Pays the gold of each medal tier newly reached. With default values, going from 1 to 3 stars
    /// pays SilverGold + GoldGold = 3000. No rise in stars, or star counts outside 0..3, pay 0.
    /// </summary>
    public int CalculateBonusGold( int oldStars , int newStars )
    {
        if( oldStars >= newStars )
        {
            return 0;
        }
        if( oldStars == 0 )
        {
            if( newStars == 1 )
            {
                return BronzeGold;
            }
            else if( newStars == 2 )
            {
                return BronzeGold + SilverGold;
            }
            else if( newStars == 3 )
            {
                return BronzeGold + SilverGold + GoldGold;
            }
        }
        else if( oldStars == 1 )
        {
            if( newStars == 2 )
            {
                return SilverGold;
            }
            else if( newStars == 3 )
            {
                return SilverGold + GoldGold;
            }
        }
        else if( oldStars == 2 )
        {
            if( newStars == 3 )
            {
                return GoldGold;
            }
        }
        return 0;
    }
}

/// <summary>
/// Star thresholds from the old scoring data. They use the same inclusive boundaries as
/// ComputeStarCountForScore but have no win check.
/// </summary>
public class FOldScoreThresholdsEntry
{
    /// <summary>
    /// Set to -1 when the data attribute is missing, so any score of -1 or more reaches that tier.
    /// </summary>
    public int BronzeScore;
    public int SilverScore;
    public int GoldScore;

    public int GetStarsForScore(int score)
    {
        if( score < BronzeScore )
        {
            return 0;
        }
        if( score < SilverScore )
        {
            return 1;
        }
        if( score < GoldScore )
        {
            return 2;
        }
        return 3;
    }
}

/// <summary>
/// Owns the episode and level lists. One of the LoadXml overloads must run first, because they
/// create the collections every other member reads.
/// </summary>
public class FCampaignManager
{
    protected List<FCampaignEpisode> mEpisodes;
    public List<FCampaignEpisode> Episodes { get { return mEpisodes; } }
    public int NumEpisodes { get { return mEpisodes.Count; } }

    protected List<FCampaignLevel> mLevels;
    /// <summary>
    /// Filled only by LoadXml(string) after map files load. Loading through LoadXml(XmlElement)
    /// alone leaves it empty, so name lookups then find nothing.
    /// </summary>
    protected Dictionary<string, FCampaignLevel> mLevelDictionary;
    public List<FCampaignLevel> Levels { get { return mLevels; } }
    public int NumberLevels { get { return mLevels.Count; } }

    /// <summary>
    /// Advanced only when a level entry loads, so level IDs are contiguous and match positions in
    /// mLevels.
    /// </summary>
    protected int mNextID;
    protected int mNextEpisodeID;
    protected string mFilename;

    /** used to support old scoring */
    protected Dictionary<string, FOldScoreThresholdsEntry> mOldScoreThresholds;

    public FCampaignManager()
    {
    }

    public static int PerksAvailableLevel = 5;

    public static FCampaignManager CreateFromXmlFile( string filename )
    {
        FCampaignManager manager = new FCampaignManager();
        // The manager is returned whether or not loading succeeded.
        manager.LoadXml( filename );

        return manager;
    }

    public bool LoadXml( string filename )
    {
        mFilename = filename;

        XmlElement root = FUtil.LoadXmlAsset( filename );
        if( root == null )
        {
            return false;
        }

        // If any single entry failed, this returns before FinishLoad runs, so no map file is read
        // for any level and the name lookup stays empty.
        if( LoadXml( root ) == false )
            return false;

        for( int i = 0 ; i < mLevels.Count ; i++ )
        {
            // FinishLoad's result is not checked. A level whose map failed keeps a null Name: it
            // stays in mLevels but is left out of the lookup. Dictionary.Add throws on a duplicate
            // level name.
            mLevels[i].FinishLoad( this );
            if( mLevels[i].Name != null )
                mLevelDictionary.Add( mLevels[i].Name , mLevels[i] );
        }

        return true;
    }

    public bool LoadXml( XmlElement root )
    {
        // Collections and counters are recreated, so a repeated load starts from nothing.
        mEpisodes = new List<FCampaignEpisode>();
        mLevels = new List<FCampaignLevel>();
        mLevelDictionary = new Dictionary<string , FCampaignLevel>();
        mNextID = 0;
        mNextEpisodeID = 0;
        bool res = true;

        foreach( XmlNode child in root.ChildNodes )
        {
            if( child.NodeType != XmlNodeType.Element )
                continue;

            XmlElement element = (XmlElement)child;

            if( element.Name == "Episode" )
            {
                FCampaignEpisode newEpisode = new FCampaignEpisode();
                // The episode ID is assigned up front but used up only if the episode is accepted.
                // For a rejected episode, its levels are skipped without marking the load as
                // failed.
                newEpisode.ID = mNextEpisodeID;

                if( newEpisode.LoadXml( element ) )
                {
                    mEpisodes.Add( newEpisode );
                    mNextEpisodeID++;
                }
                else
                {
                    continue;
                }

                foreach( XmlNode levelNode in element.ChildNodes )
                {
                    if( levelNode.NodeType != XmlNodeType.Element )
                        continue;
                    // Every child element of an episode is read as a level, whatever its tag. A
                    // failing one marks the result false, but loading continues.
                    FCampaignLevel level = LoadLevelXml( levelNode as XmlElement );
                    if( level != null )
                    {
                        level.EpisodeID = newEpisode.ID;
                        newEpisode.AddLevelID( level.ID );
                    }
                    else
                    {
                        res = false;
                    }
                }
            }
            else if( element.Name == "Level" )
            {
                // Top-level levels get no episode, so their EpisodeID keeps the int default 0 and
                // GetLevelsInEpisode(0) includes them.
                FCampaignLevel level = LoadLevelXml( element );
                if( level == null )
                {
                    res = false;
                }
            }
        }
        return res;
    }

    /// <summary>
    /// Load the node as a level and add it to the list of levels.
    /// </summary>
    /// <param name="child">Child.</param>
    public FCampaignLevel LoadLevelXml( XmlElement child )
    {
        FCampaignLevel level = new FCampaignLevel();

        level.ID = mNextID;
        bool res = level.LoadXml( child );
        if( res == true )
        {
            mLevels.Add( level );
            mNextID++;
        }
        else
        {
            return null;
        }
        return level;
    }

    public FCampaignLevel GetLevel( string name )
    {
        if( name == null )
        {
            return null;
        }

        FCampaignLevel level;
        if( mLevelDictionary.TryGetValue( name , out level ) )
        {
            return level;
        }
        return null;
    }

    public FCampaignLevel GetLevel( int id )
    {
        // Uses the ID as a list index, which holds because IDs follow list order.
        if( id >= 0 && id < mLevels.Count )
        {
            return mLevels[id];
        }
        return null;
    }

    public FCampaignLevel GetLevelThatUnlocks( FItemType it )
    {
        for( int i = 0 ; i < mLevels.Count ; i++ )
        {
            if( mLevels[i].GetUnlockItemType() == it )
            {
                return mLevels[i];
            }
        }
        return null;
    }

    public FCampaignEpisode GetEpisode( int index )
    {
        if( index >= 0 && index < mEpisodes.Count )
        {
            return mEpisodes[index];
        }
        return null;
    }

    public FCampaignEpisode GetEpisode( string episodeName )
    {
        foreach( FCampaignEpisode episode in mEpisodes )
        {
            if( episode == null )
                continue;
            // Names are compared ignoring case, and the first match wins.
            if( string.Compare( episode.Name , episodeName , StringComparison.OrdinalIgnoreCase ) == 0 )
                return episode;
        }
        return null;
    }

    public FCampaignEpisode GetEpisodeForLevel( string levelName )
    {
        if( string.IsNullOrEmpty( levelName ) )
            return null;
        if( mEpisodes == null )
            return null;

        FCampaignLevel level = GetLevel( levelName );
        if( level == null )
            return null;

        // EpisodeID is used as an index, which matches because episode IDs are also assigned
        // contiguously to accepted episodes.
        return GetEpisode( level.EpisodeID );
    }

    /// <summary>
    /// Sums stars only over the leading run of levels in load order and stops at the first level
    /// with none. For example, stars 3, 2, 0, 3 give 5.
    /// </summary>
    public int GetStarsInCampaign()
    {
        int result = 0;
        for( int i = 0 ; i < mLevels.Count ; i++ )
        {
            int stars = mLevels[i].GetStarCount();
            if( stars <= 0 )
            {
                break;
            }
            result += stars;
        }
        return result;
    }

    /// <summary>
    /// Stops at the first level without a positive score, the same way as the star total. For
    /// example, scores 500, 0, 900 give 500.
    /// </summary>
    public int GetScoreForCampaign()
    {
        int result = 0;
        for( int i = 0 ; i < mLevels.Count ; i++ )
        {
            int s = FApp.PlayerData.GetLevelScore( mLevels[i].Name );
            if( s <= 0 )
            {
                break;
            }
            result += s;
        }
        return result;
    }

    public List<FCampaignLevel> GetLevelsInEpisode(int id)
    {
        List<FCampaignLevel> levels = new List<FCampaignLevel>();
        for( int i = 0; i < mLevels.Count; i++ )
        {
            if( mLevels[i].EpisodeID == id)
            {
                levels.Add(mLevels[i]);
            }
        }
        return levels;
    }

    /// <summary>
    /// Reports nothing while any level of the episode lacks a star. Otherwise it reports
    /// completion, and perfection too if every level has 3 stars. Names use the one-based episode
    /// number, so episode ID 0 reports "CompleteEpisode1" and "Episode1Perfection".
    /// </summary>
    public void CheckForEpisodeAchievements(FCampaignLevel level)
    {
        if( level == null )
            return;

        int episodeId = level.EpisodeID;
        List<FCampaignLevel> levels = GetLevelsInEpisode(episodeId);
        bool completedEpisode = true;

        for( int i = 0; i < levels.Count; i++ )
        {
            int starCount = levels[i].GetStarCount();

            if( starCount <= 0 )
            {
                completedEpisode = false;
                return;
            }

            if (starCount < 3)
            {
                completedEpisode = false;
            }
        }

        FAchievementManager.ReportProgress( "CompleteEpisode" + (episodeId+1), 1f);
        if( completedEpisode )
        {
            FAchievementManager.ReportProgress( "Episode" + (episodeId+1) +"Perfection", 1f );
        }
    }

    public int ComputeStarsForScoreOnOldBuild( string levelName , int score )
    {
        if( mOldScoreThresholds == null )
        {
            // The dictionary is created before the asset loads, so a missing asset is not retried:
            // later calls see the empty dictionary and use the fallback below. Add throws on a
            // duplicate Name.
            mOldScoreThresholds = new Dictionary<string , FOldScoreThresholdsEntry>();

            XmlElement root = FUtil.LoadXmlAsset( "Data/OldScoreThresholds" );
            if( root != null )
            {
                for( int i = 0 ; i < root.ChildNodes.Count ; i++ )
                {
                    XmlNode node = root.ChildNodes[i];
                    if( node.NodeType != XmlNodeType.Element )
                        continue;

                    XmlElement element = node as XmlElement;

                    FOldScoreThresholdsEntry entry = new FOldScoreThresholdsEntry();
                    string name = element.GetAttrib<string>( "Name" );
                    entry.BronzeScore = element.GetAttrib( "Bronze" , -1 );
                    entry.SilverScore = element.GetAttrib( "Silver" , -1 );
                    entry.GoldScore = element.GetAttrib( "Gold" , -1 );

                    mOldScoreThresholds.Add( name , entry );
                }
            }
        }

        // The level must exist in the current campaign; otherwise the result is 0 even if old
        // thresholds exist for that name.
        FCampaignLevel level = GetLevel( levelName );
        if(level == null)
            return 0;

        int stars = 0;
        FOldScoreThresholdsEntry existingThresholds = FUtil.Get( mOldScoreThresholds, levelName );
        if( existingThresholds != null )
        {
            stars = existingThresholds.GetStarsForScore( score );
        }
        else//we should never hit this, but if for some reason we do then we will return the stars with regular formula. 
        {
            // Falls back to the current thresholds with the win check turned off.
            stars = level.ComputeStarCountForScore( score , false );
        }
        return stars;
    }
}
