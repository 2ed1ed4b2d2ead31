using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

/// <summary>
/// Class representing a button in the grid that represents a selectable level
/// </summary>
public class FMapLevelGridButton : FUIButton {
    /// <summary>
    /// The name of the JSON description of a level
    /// </summary>
    protected string mLevelName;

    /// <summary>
    /// name of the image of the background of this button when the level is unlocked
    /// </summary>
    protected string mUnlockedBackground;

    /// <summary>
    /// name of the image of the background of this button when the level is locked
    /// </summary>
    protected string mLockedBackground;

    /// <summary>
    /// lock graphic that goes on top of the background when the level is locked
    /// </summary>
    protected FSprite mLock;

    /// <summary>
    /// "cap" graphic that goes on top of the button, used for star counts
    /// </summary>
    protected FSprite mCap;

    /// <summary>
    /// trail that connects this level's button to the next one, drawn on top of the graphics of this button but below
    /// the buttons directly
    /// </summary>
    protected FSprite mPath;

    /// <summary>
    /// y offset for the "cap"
    /// </summary>
    protected float mCapOffset;

    /// <summary>
    /// offset applied to popups opened from this button
    /// </summary>
    public static Vector2 PopupOffset = new Vector2(0.0f, 72.0f);

    /// <summary>
    /// value of color used for level buttons when that level is locked
    /// </summary>
    protected static Color LockedColor = Color.grey;

    /// <summary>
    /// value of color used for level buttons when that level is unlocked and doesn't have any stars
    /// </summary>
    protected static Color NoStarColor = Color.grey;

    /// <summary>
    /// value of color used for level buttons when that level is unlocked and has 1 star
    /// </summary>
    protected static Color OneStarColor = Color.grey;

    /// <summary>
    /// value of color used for level buttons when that level is unlocked and has 2 stars
    /// </summary>
    protected static Color TwoStarColor = Color.grey;

    /// <summary>
    /// value of color used for level buttons when that level is unlocked and has 3 stars
    /// </summary>
    protected static Color ThreeStarColor = Color.grey;

    /// <summary>
    /// list of facebook friends that have leaderboard scores on this level. Will be used to decorate the button
    /// </summary>
    protected List<FFacebookFriend> mFBFriends = new List<FFacebookFriend>();

    /// <summary>
    /// list of overlay nodes used by facebook friends
    /// </summary>
    protected   List<FNode>         mFriendNodes = new List<FNode>();

    /// <summary>
    /// value of color used for trail when that level is locked
    /// </summary>
    protected static Color          LockedPathColor = Color.grey;

    /// <summary>
    /// value of color used for trail when that level is unlocked and doesn't have any stars
    /// </summary>
    protected static Color          NoStarPathColor = Color.grey;

    /// <summary>
    /// value of color used for trail when that level is unlocked and has 1 star
    /// </summary>
    protected static  Color         OneStarPathColor = Color.grey;

    /// <summary>
    /// value of color used for trail when that level is unlocked and has 2 stars
    /// </summary>
    protected static Color          TwoStarPathColor = Color.grey;

    /// <summary>
    /// value of color used for trail when that level is unlocked and has 3 stars
    /// </summary>
    protected static Color          ThreeStarPathColor = Color.grey;

    /// <summary>
    /// value of color used for episodes map node when the episode is unlocked or current
    /// </summary>
    protected static Color          EpisodeColor = Color.white;

    /// <summary>
    /// value of color used for episodes map node path color
    /// </summary>
    protected static Color          EpisodePathColor = Color.grey;

    /// <summary>
    /// Width of the trail in pixels
    /// </summary>
    protected static float          PathSize = 50.0f;

    /// <summary>
    /// y offset of the trail in pixels
    /// </summary>
    protected static float          PathYOffset = 30.0f;
   
    /// <summary>
    /// trail showing how to walk from this button to the next button
    /// </summary>
    public FSprite Path
    {
        get { return(mPath); }
    }

    /// <summary>
    /// true if the length of the trail has been determined
    /// </summary>
    public bool PathValid
    {
        // Becomes true once DrawPath has computed a nonzero length, and nothing here resets it.
        get { return(mPathLength > 0.0f); }
    }

    /// <summary>
    /// y offset for the level number and lock
    /// </summary>
    protected float mNumberOffset;

    /// <summary>
    /// length of the trail, 0 if it hasn't been determined yet
    /// </summary>
    protected float mPathLength;

    /// <summary>
    /// arrow sprite pointing down at a level
    /// </summary>
    protected FSprite mHighlight;

    /// <summary>
    /// holds the number on the button for the level (this is a visual representation of the level's ID+1)
    /// </summary>
    protected FLabel mLevelNumber;

    /// <summary>
    /// child of this button that optionally shows the star count for an episode node
    /// </summary>
    protected FGetLivesButton mStarCountButton;

    /// <summary>
    /// name of the JSON level description that is represented by this node
    /// </summary>
    public string LevelName
    {
        get { return(mLevelName); }
        set
        {
            mLevelName = value;
            // Renaming keeps Name tied to the current level.
            Name = "MapLevelButton" + mLevelName;
        }
    }

    /// <summary>
    /// True if this button represents an episode node
    /// </summary>
    public bool     Episode { get; set; }

    /// <summary>
    /// True if this is a generic button and has coming soon text, etc
    /// </summary>
    public bool     GenericButton { get; set; }

    /// <summary>
    /// True if this button is highlighted (if the level this represents is the next available level), false
    /// if not
    /// </summary>
    public bool     IsHighlighted
    {
        get { return(mHighlight != null); }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public FMapLevelGridButton() : base("MapLevelGridButton")
    {
        // Opens the popup on release, with levelStartDialog true.
        HandleRelease += HandlePress;
        // These colors are static, so every construction resets the values shared by all buttons.
        // The grey initializers only hold until the first button is built.
        LockedColor = FUtil.FromHex(Color, "6d7996");
        NoStarColor = FUtil.FromHex(Color, "e9eaa5");
        OneStarColor = FUtil.FromHex(Color, "f5981b");
        TwoStarColor = FUtil.FromHex(Color, "58e1bf");
        ThreeStarColor = FUtil.FromHex(Color, "eee70a");
        LockedPathColor = FUtil.FromHex(Color, "6d7996");
        NoStarPathColor = FUtil.FromHex(Color, "cdce8c");
        OneStarPathColor = FUtil.FromHex(Color, "ae6c14");
        TwoStarPathColor = FUtil.FromHex(Color, "3d9b8a");
        ThreeStarPathColor = FUtil.FromHex(Color, "bdb708");
        EpisodeColor = Color.white;
        EpisodePathColor = FUtil.FromHex(Color, "80cf25");
        Episode = false;
        GenericButton = false;

        UseChildExtents = true;

        // Runs before LevelName and the XML attributes are set. ParseXmlAttributes calls Refresh
        // again once they are.
        Refresh();
    }

    /// <summary>
    /// The button is pressed
    /// </summary>
    /// <param name="button">The button being pressed</param>
    /// <param name="touch">The touch that pressed the button</param>
    protected void HandlePress(FUIButton button, FTouch touch)
    {
        ShowPopup(false, touch.Position, true);
    }

    /// <summary>
    /// show the popup dialog for choosing this level or starting this level
    /// </summary>
    /// <param name="force">true to show the level start dialog regardless of whether we've played this level before</param>
    /// <param name="pos">Position to transition into</param>
    public void ShowPopup(bool force, Vector2 pos, bool levelStartDialog)
    {
        if (GenericButton)
        {
            FApp.HUD.PageEpisodeUnlock.TransitionOutPosition = pos;
            // An empty episode name, together with ComingSoonDialog, shows the coming-soon
            // variant.
            FApp.HUD.PageEpisodeUnlock.EpisodeName = string.Empty;
            FApp.HUD.PageEpisodeUnlock.ComingSoonDialog = true;
            FApp.HUD.PushPage(FApp.HUD.PageEpisodeUnlock);
            FApp.SoundManager.PlaySoundSet("UIMenuRise");
        }
        else if (Episode)
        {
            FCampaignEpisode episode = FApp.CampaignManager.GetEpisode(mLevelName);
            // An unknown episode name opens nothing.
            if (episode == null)
            {
                return;
            }

            FApp.HUD.PageEpisodeUnlock.TransitionOutPosition = pos;
            FApp.HUD.PageEpisodeUnlock.EpisodeName = mLevelName;
            FApp.HUD.PageEpisodeUnlock.ComingSoonDialog = false;
            FApp.HUD.PushPage(FApp.HUD.PageEpisodeUnlock);
            FApp.SoundManager.PlaySoundSet("UIMenuRise");
            Yodo1SnsManager.Instance.DidBecomeActive(FApp.HUD.PageMetaMap.UpdateRequests);
        }
        else
        {
            FCampaignLevel level = FApp.CampaignManager.GetLevel(mLevelName);
            if (level == null)
            {
                return;
            }

            FApp.HUD.PageMetaMapButtonOverlay.TransitionOutPosition = pos;
            FApp.HUD.PageMetaMapButtonOverlay.LevelName = mLevelName;
            // Friends on the level are shown only when this isn't the level start dialog.
            FApp.HUD.PageMetaMapButtonOverlay.ShowFriendsOnThisLevel = !levelStartDialog;
            FApp.HUD.PageMetaMapButtonOverlay.LevelStartDialog = levelStartDialog;
            FApp.HUD.PageMetaMapButtonOverlay.FocusOnFriendsScore = null;
            FApp.HUD.PushPage(FApp.HUD.PageMetaMapButtonOverlay);
            FApp.SoundManager.PlaySoundSet("UIMenuRise");
            Yodo1SnsManager.Instance.DidBecomeActive(FApp.HUD.PageMetaMap.UpdateRequests);
        }
    }

    /// <summary>
    /// parse the xml definition for this object
    /// </summary>
    /// <param name="parent">The parent of this button, specifying rows and columns for grid layout</param>
    /// <param name="xmlNode">portion of the xml file that defines this object</param>
    /// <returns>true if successful, false if not</returns>
    protected override bool ParseXmlAttributes
        (
            FNode parent,
            XmlElement xmlNode
        )
    {
        bool success = base.ParseXmlAttributes(parent, xmlNode);
        if (!success)
        {
            return (false);
        }

        // Grid buttons can only be parsed under an FNodeMap, which supplies the sprite size, cell
        // size and origin.
        FNodeMap parentMap = parent as FNodeMap;
        if (parentMap == null)
        {
            return (false);
        }

        // determine which type of button this is
        string buttonType = xmlNode.GetAttrib("ButtonType");
        // ButtonType is required even for episode nodes, where its value is otherwise ignored.
        if (!FUtil.Valid(buttonType))
        {
            return (false);
        }

        float width = 98.0f;
        float height = 132.0f;
        Episode = xmlNode.GetAttrib("Episode", false);

        // Placeholder until LevelName is assigned. Generic buttons clear it instead.
        mLevelName = "Auto";

        if (Episode)
        {
            // episode specific overrides
            mUnlockedBackground = "TotemEpisode.png";
            mLockedBackground = "TotemEpisode.png";
            mCapOffset = 0.0f;
            mNumberOffset = 7.0f;
            width = 120.0f;
            height = 132.0f;
        }
        else
        {
            // A ButtonType not listed here leaves the background names and cap offset as they
            // were.
            switch (buttonType)
            {
                case "Generic":
                {
                    mLockedBackground = xmlNode.GetAttrib("LockedBackground");
                    mUnlockedBackground = xmlNode.GetAttrib("UnlockedBackground");
                    width = xmlNode.GetAttrib("Width", width);
                    height = xmlNode.GetAttrib("Height", height);
                    mCapOffset = 0.0f;
                    mNumberOffset = 7.0f;
                    mLevelName = string.Empty;
                    GenericButton = true;
                    break;
                }
                case "Large":
                {
                    mUnlockedBackground = "TotemOpen.png";
                    mLockedBackground = "TotemLocked.png";
                    mCapOffset = 0.0f;
                    mNumberOffset = 7.0f;
                    break;
                }
                case "Medium":
                {
                    mUnlockedBackground = "IslandMedWon.png";
                    mLockedBackground = "IslandMed.png";
                    mCapOffset = 12.0f;
                    break;
                }
                case "Small":
                {
                    mUnlockedBackground = "IslandSmallWon.png";
                    mLockedBackground = "IslandSmall.png";
                    mCapOffset = 0.0f;
                    break;
                }
            }
        }


        // The trail is created only on the first parse. A later parse keeps its image and flips.
        if (mPath == null)
        {
            string trailName = xmlNode.GetAttrib("RoadName", "MetaMapsRoadsMed.png");
            bool flipX = xmlNode.GetAttrib("FlipX", false);
            bool flipY = xmlNode.GetAttrib("FlipY", false);
            mPath = new FSprite(trailName);
            if (flipX)
            {
                mPath.ScaleX *= -1.0f;
            }
            if (flipY)
            {
                mPath.ScaleY *= -1.0f;
            }
        }

        // Starts with the locked background. Refresh swaps in the unlocked one when the level is
        // unlocked.
        SetBackground(mLockedBackground, parentMap.SpriteSize.x, parentMap.SpriteSize.y);
        Width = width;
        Height = height;
        sortZ = 200.0f;

        float gx = xmlNode.GetAttrib("GX", 0.0f);
        float gy = xmlNode.GetAttrib("GY", 0.0f);

        // Grid coordinates are in cells. GX 2 with a cell width of 100 gives x = 200 plus the
        // origin offset.
        Vector2 position = new Vector2( gx * parentMap.GridCellSize.x, gy * parentMap.GridCellSize.y);
        position += parentMap.GridOriginOffset;

        AddSimpleConstraintX(Width, null, Sides.Left, Sides.MiddleX, position.x);
        AddSimpleConstraintY(Height, null, Sides.Bottom, Sides.Top, position.y);

        // A name already set by the base parse is kept. Otherwise it is built from mLevelName,
        // which may still be the placeholder here.
        if (!FUtil.Valid(Name))
        {
            Name = "MetaMapLevelButton" + mLevelName;
        }

        Refresh();
        return(true);
    }

    /// <summary>
    /// Enables the star count "cap" on this button
    /// </summary>
    public void EnableCap(bool unlocked, int stars)
    {
        if (mCap == null)
        {
            mCap = new FSprite("LevelIndicator.png");
            mCap.Width = 75.0f;
            mCap.Height = 75.0f;
            // The cap's y and size are fixed when the sprite is first created, so a later change
            // of mCapOffset doesn't move it.
            mCap.y = mCapOffset;
            mCap.AddSimpleConstraintX(75.0f, null, Sides.Left, Sides.Left, 0.0f);
            mCap.AddSimpleConstraintY(75.0f, null, Sides.MiddleY, Sides.MiddleY, 0.0f);
            AddChild(mCap);
        }

        // Locked levels and zero stars hide the cap, which stays allocated for reuse. Refresh
        // always passes zero stars for episodes, so they never show it.
        if (!unlocked || stars == 0)
        {
            RemoveChild(mCap);
            return;
        }

        // A star count outside 1 to 3 keeps the previous sprite and constraints, but the cap is
        // still shown.
        switch (stars)
        {
            case 1:
                mCap.SetSprite("ScoreStar1.png");
                mCap.AddSimpleConstraintX(55.0f, null, Sides.Left, Sides.Left, -10.0f);
                mCap.AddSimpleConstraintY(55.0f, null, Sides.MiddleY, Sides.MiddleY, 0.0f);
                break;
            case 2:
                mCap.SetSprite("ScoreStar2.png");
                mCap.AddSimpleConstraintX(75.0f, null, Sides.Left, Sides.Left, -15.0f);
                mCap.AddSimpleConstraintY(75.0f, null, Sides.MiddleY, Sides.MiddleY, 0.0f);
                break;
            case 3:
                mCap.SetSprite("ScoreStar3.png");
                mCap.AddSimpleConstraintX(75.0f, null, Sides.Left, Sides.Left, -15.0f);
                mCap.AddSimpleConstraintY(75.0f, null, Sides.MiddleY, Sides.MiddleY, -14.0f);
                break;
        }

        AddChild(mCap);
    }

    /// <summary>
    /// Enable the highlight overlay
    /// </summary>
    public void EnableHighlight()
    {
        // Already highlighted. Returning here avoids stacking a second arrow and tween.
        if (mHighlight != null)
        {
            return;
        }

        mHighlight = new FSprite("MetaMapArrow.png");
        mHighlight.x = Episode ? Width * 0.6f : 0.0f;
        // With Height 132 the arrow bobs between y 105.6 and 171.6. For episodes it is shifted
        // right by 0.6 of Width, which is 72 for a node 120 wide.
        mHighlight.y = Height * 0.8f;

        // bob the arrow up and down to add a little flair
        Go.addTween(new GoTween(mHighlight, 0.9f, new GoTweenConfig()
               .floatProp("y", Height * 1.3f)
               .setIterations(-1, GoLoopType.PingPong)
               .setEaseType(GoEaseType.SineInOut)));

        AddChild(mHighlight);
    }

    /// <summary>
    /// Disable the highlight overlay
    /// </summary>
    public void DisableHighlight()
    {
        if (mHighlight != null)
        {
            mHighlight.RemoveFromContainer();
            mHighlight.Dispose();
            mHighlight = null;
        }
    }

    /// <summary>
    /// Enables the level number on this button
    /// </summary>
    public void EnableLevelNumber(int levelID)
    {
        float pointSize = 36.0f;
        if (mLevelNumber == null)
        {
            // Shows the zero-based ID as one-based, so ID 0 reads "1".
            mLevelNumber = new FLabel("DimboBodyStroke", (levelID + 1).ToString());
            mLevelNumber.PointSize = pointSize;
            mLevelNumber.Color = FLoc.GetFontColor("MetaMap.LevelNumber", Color.white);
            mLevelNumber.Justify(Sides.MiddleY, Sides.Top);
            mLevelNumber.AddSimpleConstraintX(pointSize, null, Sides.MiddleX, Sides.MiddleX, 2.0f);
            mLevelNumber.AddSimpleConstraintY(pointSize, null, Sides.MiddleY, Sides.MiddleY, mNumberOffset);
        }
        else
        {
            mLevelNumber.Text = (levelID + 1).ToString();
        }
        // Reset before shrinking, so a size reduced for an earlier, longer number doesn't carry
        // over. Text shrinks from 36 down to no less than 14.
        mLevelNumber.PointSize = pointSize;
        mLevelNumber.ShrinkToFitContainer(true, pointSize, 14.0f);

        AddChild(mLevelNumber);
    }

    /// <summary>
    /// Disables the level number on this button
    /// </summary>
    public void DisableLevelNumber()
    {
        // A label that exists but isn't on stage is kept rather than disposed.
        if (mLevelNumber == null || !mLevelNumber.OnStage)
        {
            return;
        }

        mLevelNumber.RemoveFromContainer();
        mLevelNumber.Dispose();
        mLevelNumber = null;
    }

    /// <summary>
    /// enables the lock image on this button
    /// </summary>
    public void EnableLock()
    {
        if ( mLock == null )
        {
            mLock = new FSprite("MetaMapLock.png");
            // Half the background size, measured when the lock is first created.
            mLock.Width = mBackground.Width / 2.0f;
            mLock.Height = mBackground.Height / 2.0f;
            mLock.y = mNumberOffset;
        }
        AddChild(mLock);
    }

    /// <summary>
    /// disables the lock image on this button
    /// </summary>
    public void DisableLock()
    {
        if (mLock == null || !mLock.OnStage)
        {
            return;
        }
        mLock.RemoveFromContainer();
        mLock.Dispose();
        mLock = null;
    }

    /// <summary>
    /// This enables showing the # of stars this episode requires and how many you have
    /// </summary>
    public void EnableEpisodeStarCount()
    {
        FCampaignEpisode episode = FApp.CampaignManager.GetEpisode(mLevelName);
        if (episode == null)
        {
            return;
        }

        // Resized first so that Height, which sizes the star icon, is current. With Height 132 the
        // icon is about 43.6 and the offset about 74.1.
        ResizeChildren();

        float starIconSize = Height * 0.33f;
        float starIconOffset = starIconSize * 1.7f; // this is the position in the icon for the star to render
        float textSize = 32.0f;
        if (mStarCountButton == null)
        {
            mStarCountButton = new FGetLivesButton("GridButtonStarCount");
            mStarCountButton.SetBackground("DialogBG02.png");
            // The initial label text is replaced by SetLabel below on every call.
            mStarCountButton.AddIconAndLabel("ScoreStar3.png",
                                             FApp.PlayerData.Stars + "/" + episode.StarsToUnlock,
                                             starIconOffset,
                                             textSize,
                                             -(starIconOffset * 0.5f),
                                             20);
            mStarCountButton.JustifyText(Sides.Left, Sides.Top);
            // Pressing the star count opens the same popup as pressing the button.
            mStarCountButton.HandleRelease += HandlePress;
        }
        mStarCountButton.Color = GetEpisodeNodeColor();
        mStarCountButton.AddSimpleConstraintX(Width * 1.3f, null, Sides.MiddleX, Sides.MiddleX, 0.0f);
        mStarCountButton.AddSimpleConstraintY(starIconSize * 1.6f, null, Sides.Bottom, Sides.MiddleY, 5.0f);
        AddChild(mStarCountButton);

        if (episode.StartsUnlocked)
        {
            mStarCountButton.SetLabel(FLoc.GetString("Episode.Button.Free"), textSize);
        }
        else if (episode.StarsToUnlock == int.MaxValue)
        {
            mStarCountButton.SetLabel(FLoc.GetString("Episode.Button.Unknown"), textSize);
        }
        else
        {
            // Clamped so the label never shows more stars than needed. For example, 40 owned of 30
            // needed shows 30 of 30.
            int currentStars = Mathf.Min(FApp.PlayerData.Stars, episode.StarsToUnlock);
            mStarCountButton.SetLabel(FLoc.Format("Episode.Button.XofY", currentStars, episode.StarsToUnlock), textSize);
        }

        // The star count button was just added after the highlight, so the arrow is moved back
        // above it.
        if (IsEpisodeCurrentNode() && mHighlight != null)
        {
            // ensure the highlight is always on top
            mHighlight.MoveToTop();
        }
    }

    /// <summary>
    /// This disables showing the # of stars this episode requires and how many you have
    /// </summary>
    public void DisableEpisodeStarCount()
    {
        if (mStarCountButton == null || !mStarCountButton.OnStage)
        {
            return;
        }

        // Only detached, not disposed. EnableEpisodeStarCount reuses it and reapplies its color
        // and constraints.
        mStarCountButton.RemoveFromContainer();
    }

    /// <summary>
    /// add a facebook friend to the list of ones that need to be rendered on this level button
    /// </summary>
    /// <param name="friend">Facebook friend to add</param>
    public void AddFBFriend(FFacebookFriend friend)
    {
        mFBFriends.Add(friend);
    }

    /// <summary>
    /// refresh this button based on the underlying campaign data
    /// </summary>
    public override void Refresh()
    {
        bool unlocked = false;
        int  stars = 0;
        FCampaignLevel level = null;

        // Generic buttons are always drawn locked, with no stars.
        if (GenericButton)
        {
            stars = 0;
            unlocked = false;
        }
        else if (Episode)
        {
            FCampaignEpisode episode = FApp.CampaignManager.GetEpisode(mLevelName);
            if (episode == null)
            {
                return;
            }

            // Episodes never carry stars.
            stars = 0;
            unlocked = FApp.PlayerData.IsEpisodeUnlocked(mLevelName);
        }
        else
        {
            level = FApp.CampaignManager.GetLevel(mLevelName);
            if (level == null)
            {
                return;
            }

            unlocked = FApp.PlayerData.IsLevelUnlocked(mLevelName);
            stars = level.GetStarCount();

            // if this level belongs to an episode that isn't unlocked, force this level to be locked
            FCampaignEpisode episode = FApp.CampaignManager.GetEpisodeForLevel(mLevelName);
            if (episode != null && !FApp.PlayerData.IsEpisodeUnlocked(episode.Name))
            {
                unlocked = false;
            }
        }

        // The trail is updated before the cap and background.
        DrawPath();

        // star count 
        EnableCap(unlocked, stars);

        // apply the appropriate background and star count graphics
        if (unlocked)
        {
            mBackground.SetSprite(mUnlockedBackground);
            if (level != null)
            {
                EnableLevelNumber(level.ID);
            }
            else
            {
                DisableLevelNumber();
            }

            // percentage of stars this level has
            switch (stars)
            {
                case 0:
                    Color c = NoStarColor;
                    mBackground.Color = c;
                    BackgroundColorNormal = c;
                    break;
                case 1:
                    c = OneStarColor;
                    mBackground.Color = c;
                    BackgroundColorNormal = c;
                    break;
                case 2:
                    c = TwoStarColor;
                    mBackground.Color = c;
                    BackgroundColorNormal = c;
                    break;
                case 3:
                    c = ThreeStarColor;
                    mBackground.Color = c;
                    BackgroundColorNormal = c;
                    break;
            }
        }
        else
        {
            mBackground.SetSprite(mLockedBackground);
            DisableLevelNumber();
           
            // future locked level; just stay the normal color
            mBackground.Color = Color.white;
        }

        // show the score for an episode on the button
        if (Episode)
        {
            Color c = GetEpisodeNodeColor();
            BackgroundColorNormal = c;
            mBackground.Color = c;

            EnableEpisodeStarCount();
            if (IsEpisodeCurrentNode())
            {
                EnableHighlight();
            }
            else
            {
                DisableHighlight();
            }
        }
        else if (level != null && level.ID == FApp.PlayerData.CurrentLevel && unlocked)
        {
            EnableHighlight();
        }
        else
        {
            DisableHighlight();
        }

        // Friends are dropped on every refresh. This is why SetupFBFriends has to run after all
        // buttons have refreshed and been given their friends again.
        mFBFriends.Clear();

        // delete all the facebook friend overlay nodes
        foreach (FNode friendNode in mFriendNodes)
        {
            friendNode.RemoveFromContainer();
        }
        mFriendNodes.Clear();

        ResizeChildren();
    }

    /// <summary>
    /// Add friend overlay nodes to this level button. MUST be called after all levels have been refreshed so
    /// all friends have been transmitted to all levels
    /// </summary>
    public void SetupFBFriends()
    {
        int maxCount = 3;
        int numNodes = mFBFriends.Count;
        float offset = 10.0f;

        foreach(FFacebookFriend friend in mFBFriends)
        {
            if (friend.ProfileImage != null)
            {
                // x is 10 times the number of friends still to place, capped at 3, so earlier
                // friends sit further out. Example: five friends give offsets 30, 30, 30, 20, 10.
                float x = offset * Mathf.Min(numNodes, maxCount);
                float size = 64.0f;
                float innerSize = 80.0f;

                FUIButton button = new FUIButton("FriendButton");
                button.SetBackground(friend.ProfileAtlasElementName);
                button.StringData = friend.ID;
                button.HandleRelease += HandleFriendButton;
                button.AddSimpleConstraintX(size, this, Sides.Right, Sides.Left, 10.0f + x);
                button.AddSimpleConstraintY(size, this, Sides.Top, Sides.Top, x);
                mFriendNodes.Add(button);
                // Added to this button's Container rather than to the button itself, so Container
                // must be non-null here. The nodes are tracked in mFriendNodes so Refresh can
                // remove them.
                Container.AddChild(button);


                FSlicedSprite background = new FSlicedSprite("DialogFrame.png");
                background.AddSimpleConstraintX(innerSize, null, Sides.MiddleX, Sides.MiddleX, 0);
                background.AddSimpleConstraintY(innerSize, null, Sides.Top, Sides.Top, 0);
                button.AddChild(background);

                button.HandleResize();
            }
            
            // Counted down even for friends without a profile image, so those leave a gap in the
            // stack.
            --numNodes;
        }
    }

    protected void HandleFriendButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        // The page is pushed before the friend is selected on it.
        FApp.HUD.PushPage(FApp.HUD.PageLeaderboards);
        FApp.HUD.PageLeaderboards.SetFriend(button.StringData);
    }

    /// <summary>
    /// Callback for after the button is pressed
    /// </summary>
    public void ButtonCallback()
    {
        // Episode nodes don't start levels here.
        if (Episode)
        {
            return;
        }

        FCampaignLevel level = FApp.CampaignManager.GetLevel(mLevelName);
        if (level == null)
        {
            return;
        }

        FApp.SoundManager.PlaySoundSet("UIButton");

        FApp.HUD.PageMetaMap.ClearPopups(null, false);
        // Popups are cleared before the level starts. On success the game page goes under the map,
        // so the map's transition out reveals it.
        bool success = FApp.StartLevel(level);
        if (success)
        {
            FApp.HUD.PushPageUnder(FApp.HUD.PageGame, FApp.HUD.PageMetaMap);
            FApp.HUD.PageMetaMap.TransitionOut();
        }
    }

    /// <summary>
    /// Set the appropriate graphics and color for the trail that represents this button's link to the next button
    /// </summary>
    public void DrawPath()
    {
        bool unlocked = false;
        int stars = 0;
        bool start = false;

        if (GenericButton)
        {
            unlocked = false;
            stars = 0;
            start = false;
        }
        else if (Episode)
        {
            unlocked = FApp.PlayerData.IsEpisodeUnlocked(mLevelName);
            stars = 0;
            start = false;
        }
        else
        {
            FCampaignLevel level = FApp.CampaignManager.GetLevel(mLevelName);
            if (level == null)
            {
                return;
            }

            // Only a level whose ID equals NumberLevels loses its trail.
            if (level.ID == FApp.CampaignManager.NumberLevels)
            {
                mPath.RemoveFromContainer();
                return;
            }

            FCampaignLevel prevLevel = FApp.CampaignManager.GetLevel(level.ID - 1);
            // Returns early when the previous level can't be found, except for the first level (ID
            // 0), which has none. The trail color is then left as it was.
            if (prevLevel == null && level.ID != 0)
            {
                return;
            }

            unlocked = FApp.PlayerData.IsLevelUnlocked(level.Name);
            stars = level.GetStarCount();
            start = level.ID == 0;

            // if this level belongs to an episode that isn't unlocked, force this level to be locked
            FCampaignEpisode episode = FApp.CampaignManager.GetEpisodeForLevel(mLevelName);
            if (episode != null && !FApp.PlayerData.IsEpisodeUnlocked(episode.Name))
            {
                unlocked = false;
            }
        }

        // only lay out the path once its length has been determined, so as not to undo the tweening
        if (mPathLength <= 0.0f)
        {
            Vector2 connectVector;
            if (start)
            {
                connectVector = new Vector2(250.0f, PathSize);
                // The first level has no previous button, so it uses a fixed link 250 wide. A zero
                // Position is taken to mean layout hasn't happened yet.
                if (Position == Vector2.zero)
                {
                    return;
                }
            }
            else
            {
                FMapLevelGridButton prevButton = FApp.HUD.PageMetaMap.GetPrevLevelButton(this);
                if (prevButton == null)
                {
                    return;
                }
                connectVector = new Vector2(Position.x - prevButton.Position.x, Position.y - prevButton.Position.y);
            }
            mPathLength = connectVector.magnitude;
            if (mPathLength <= 0.0f)
            {
                return;
            }

            // Midpoint of the link, set back from this button toward the previous one and lowered
            // by PathYOffset. Example: previous at (100,100) and this at (400,500) give
            // connectVector (300,400), length 500 and center (250,270).
            Vector2 drawCenter = new Vector2(connectVector.x * 0.5f, connectVector.y * 0.5f + PathYOffset);
            drawCenter.Set(Position.x - drawCenter.x, Position.y - drawCenter.y);
            // For (300,400) the angle is about 53.13 degrees, so Rotation becomes about -53.13.
            float traversalAngle = Mathf.Atan2(connectVector.y, connectVector.x) * Mathf.Rad2Deg;
            mPath.Rotation = -traversalAngle;
            mPath.Width = mPathLength;
            mPath.Height = PathSize;
            mPath.Position = drawCenter;
        }

        // this sets up the graphics and color
        if (GenericButton)
        {
            mPath.Color = LockedPathColor;
        }
        else if (Episode)
        {
            mPath.Color = GetEpisodePathColor();
        }
        else if (!unlocked)
        {
            mPath.Color = LockedPathColor;
        }
        else
        {
            switch (stars)
            {
                case 0:
                    mPath.Color = NoStarPathColor;
                    break;
                case 1:
                    mPath.Color = OneStarPathColor;
                    break;
                case 2:
                    mPath.Color = TwoStarPathColor;
                    break;
                case 3:
                    mPath.Color = ThreeStarPathColor;
                    break;
            }

            FMapLevelGridButton prevButton = FApp.HUD.PageMetaMap.GetPrevLevelButton(this);
            // A trail leaving an episode node takes that episode's path color in place of the star
            // color. This applies only to unlocked levels.
            if (prevButton != null && prevButton.Episode)
            {
                // if the previous node is an episode, make the whole path the episode path color
                // just to be consistent
                mPath.Color = prevButton.GetEpisodePathColor();
            }
        }
    }

    /// <summary>
    /// returns true if this episode should be rendered as the current level highlighted state
    /// </summary>
    /// <returns></returns>
    protected bool IsEpisodeCurrentNode()
    {
        bool retval = false;
        FCampaignEpisode episode = FApp.CampaignManager.GetEpisode(mLevelName);
        // True only for a locked episode at or before the episode of the player's current level.
        // For example, locked episode 2 counts while the current level is in episode 3.
        if (episode != null && !FApp.PlayerData.IsEpisodeUnlocked(episode.Name))
        {
            // get the episode from the level we're on
            FCampaignLevel current = FApp.CampaignManager.GetLevel(FApp.PlayerData.CurrentLevel);
            if (current != null)
            {
                FCampaignEpisode currentEpisode = FApp.CampaignManager.GetEpisodeForLevel(current.Name);
                if (currentEpisode != null && currentEpisode.ID >= episode.ID)
                {
                    retval = true;
                }
            }
        }

        return(retval);
    }

    /// <summary>
    /// get the color for this episode node
    /// </summary>
    /// <returns></returns>
    protected Color GetEpisodeNodeColor()
    {
        // Unlocked and current episodes share EpisodeColor. All others use LockedColor.
        if (FApp.PlayerData.IsEpisodeUnlocked(mLevelName) || IsEpisodeCurrentNode())
        {
            return (EpisodeColor);
        }
        return (LockedColor);
    }

    /// <summary>
    /// get the color for the line leading to this episode map node
    /// </summary>
    /// <returns></returns>
    protected Color GetEpisodePathColor()
    {
        if (FApp.PlayerData.IsEpisodeUnlocked(mLevelName) || IsEpisodeCurrentNode())
        {
            return (EpisodePathColor);
        }
        return (LockedPathColor);
    }
}
