/*
 * Shows one campaign level as a button on the meta map and keeps its look in step with campaign
 * and player data. Refresh chooses the locked or unlocked island, star cap, level number and, for
 * the current level, a bouncing arrow. When built from XML, the button takes its art and offsets
 * from a ButtonType preset or from explicit attributes. It can be placed one grid step from the
 * previous button through the parent map's shared LastLevelPathOffset and LastLevelPathSortZ.
 * Releasing the button opens a popup, and that popup's button starts the level.
 */
using System.Xml;
using UnityEngine;

public class FMapLevelButton : FUIButton
{
    protected string mLevelName;
    protected string mUnlockedBackground;
    protected string mLockedBackground;

    protected FSprite mLock;
    protected FSprite mCap;
    /// <summary>
    /// Vertical position of the star cap sprite, set by the ButtonType preset (24, 12 or 0).
    /// </summary>
    protected float mCapOffset;
    protected FSprite mHighlight;
    protected FLabel mLevelNumber;
    /// <summary>
    /// Vertical position shared by the level number label and the lock sprite.
    /// </summary>
    protected float mNumberOffset;

    /// <summary>
    /// Added to the button's position to anchor its popup 72 units higher.
    /// </summary>
    public static Vector2 PopupOffset = new Vector2(0, 72);
    /// <summary>
    /// Setting the level name also renames the node. ParseXmlAttributes writes mLevelName directly,
    /// so it does not rename the node this way.
    /// </summary>
    public string LevelName { get { return mLevelName; } set { mLevelName = value; Name = "MapLevelButton" + mLevelName; } }

    public FMapLevelButton() : base("MapLevelButton")
    {
        // The popup opens on release, even though the handler is named for press.
        HandleRelease += HandlePress;

        Refresh();
    }

    protected void HandlePress(FUIButton button, FTouch touch)
    {
        ShowPopup(false);
    }

    public void ShowPopup(bool force)
    {
        FCampaignLevel level = FApp.CampaignManager.GetLevel(mLevelName);
        if (level == null)
        {
            return;
        }

        // Acts as a toggle: tapping while any popup is open only closes it, with the drop sound.
        // Passing force skips this and always reopens.
        if (!force && FApp.HUD.PageMetaMap.HasPopups())
        {
            FApp.HUD.PageMetaMap.ClearPopups(null, false);
            FApp.SoundManager.PlaySoundSet("UIMenuDrop");
            return;
        }

        FApp.HUD.PageMetaMap.ClearPopups(null, false);
        FApp.SoundManager.PlaySoundSet("UIMenuRise");

        FUIPopup popup = FApp.HUD.PageMetaMap.StartPopup(null);
        if (popup != null)
        {
            // Locked levels get a title and details with no button. Other levels get a Replay
            // button, or a Play button when this is the current level, and only these two set
            // DoTimeout to false. Titles are one-based, so level ID 0 shows as 1.
            if (!FApp.PlayerData.IsLevelUnlocked(mLevelName))
            {
                string title = FLoc.Format("MetaMap.LockedLevelTitle", level.ID + 1);
                string body = FLoc.GetString("MetaMap.LockedLevelDetails");
                popup.SetString(this, false, LocalToLocal(mContainer, Position + PopupOffset), title, body, string.Empty, false);
            }
            else if (level.ID != FApp.PlayerData.CurrentLevel)
            {
                string title = FLoc.Format("MetaMap.LevelTitle", level.ID + 1, level.VisibleName);
                string button1 = FLoc.GetString("ReplayButton");
                popup.DoTimeout = false;
                // The popup's button is routed to ButtonCallback, which starts this button's
                // level.
                popup.ButtonEvent += ButtonCallback;
                popup.SetString(this, false, LocalToLocal(mContainer, Position + PopupOffset), title, string.Empty, button1, false);
            }
            else
            {
                string title = FLoc.Format("MetaMap.LevelTitle", level.ID + 1, level.VisibleName);
                string button1 = FLoc.GetString("PlayButton");
                popup.DoTimeout = false;
                popup.ButtonEvent += ButtonCallback;
                popup.SetString(this, false, LocalToLocal(mContainer, Position + PopupOffset), title, string.Empty, button1, false);
            }

            FApp.HUD.PageMetaMap.FinishPopup(popup);
        }
    }

    protected override bool ParseXmlAttributes(FNode parent, XmlElement xmlNode)
    {
        bool status = base.ParseXmlAttributes(parent, xmlNode);
        if (!status)
        {
            return false;
        }

        // Layout state lives on the parent map, so parsing fails outside an FNodeMap.
        FNodeMap nodeMap = (parent as FNodeMap);
        if (nodeMap == null)
        {
            return false;
        }

        string buttonType = xmlNode.GetAttrib("ButtonType");
        if (buttonType.Valid())
        {
            // Preset buttons take the literal level name "Auto". A ButtonType matching no case
            // leaves the background names and offsets as they were before SetBackground runs.
            mLevelName = "Auto";
            switch (buttonType)
            {
                case "Large":
                    mUnlockedBackground = "IslandLargeWon.png";
                    mLockedBackground = "IslandLarge.png";
                    mCapOffset = 24;
                    mNumberOffset = 44;
                    break;

                case "Medium":
                    mUnlockedBackground = "IslandMedWon.png";
                    mLockedBackground = "IslandMed.png";
                    mCapOffset = 12;
                    mNumberOffset = 32;
                    break;

                case "Small":
                    mUnlockedBackground = "IslandSmallWon.png";
                    mLockedBackground = "IslandSmall.png";
                    mCapOffset = 0;
                    mNumberOffset = 20;
                    break;
            }

            // The background is sized to the map's SpriteSize, and the button takes that size. The
            // constraints below use it to find the centre.
            SetBackground(mLockedBackground, nodeMap.SpriteSize.x, nodeMap.SpriteSize.y);
            Width = nodeMap.SpriteSize.x;
            Height = nodeMap.SpriteSize.y;
        }
        else
        {
            mLevelName = xmlNode.GetAttrib("Level");
            mUnlockedBackground = xmlNode.GetAttrib("Background");
            mLockedBackground = xmlNode.GetAttrib("LockedBackground");
        }

        string relPos = xmlNode.GetAttrib("RelPos");
        if (relPos.Valid())
        {
            Vector2 lastLevelPathOffset = nodeMap.LastLevelPathOffset;
            float lastLevelPathSortZ = nodeMap.LastLevelPathSortZ;

            // Each RelPos steps one grid cell diagonally from the previous button. With
            // GridCellSize (100,50) and last offset (200,300): Left gives (100,250), Right
            // (300,350), Up (100,350) and Down (300,250). Left and Down raise sortZ by
            // SortZIncrement; Right and Up lower it.
            switch (relPos)
            {
                case "Left":
                    lastLevelPathOffset.x += -nodeMap.GridCellSize.x;
                    lastLevelPathOffset.y += -nodeMap.GridCellSize.y;
                    lastLevelPathSortZ += nodeMap.SortZIncrement;
                    break;

                case "Right":
                    lastLevelPathOffset.x += nodeMap.GridCellSize.x;
                    lastLevelPathOffset.y += nodeMap.GridCellSize.y;
                    lastLevelPathSortZ -= nodeMap.SortZIncrement;
                    break;

                case "Up":
                    lastLevelPathOffset.x += -nodeMap.GridCellSize.x;
                    lastLevelPathOffset.y += nodeMap.GridCellSize.y;
                    lastLevelPathSortZ -= nodeMap.SortZIncrement;
                    break;

                case "Down":
                    lastLevelPathOffset.x += nodeMap.GridCellSize.x;
                    lastLevelPathOffset.y += -nodeMap.GridCellSize.y;
                    lastLevelPathSortZ += nodeMap.SortZIncrement;
                    break;
            }

            // The button's centre and middle are pinned at the offset, measured from the parent's
            // left and bottom. The constraints move only its position, not its size.
            AddSimpleConstraintX(Width, null, Sides.LEFT, Sides.CENTER, lastLevelPathOffset.x, ScaleControls.POSITION_ONLY);
            AddSimpleConstraintY(Height, null, Sides.BOTTOM, Sides.MIDDLE, lastLevelPathOffset.y, ScaleControls.POSITION_ONLY);

            sortZ = lastLevelPathSortZ;
            // Stored so that the next RelPos button chains from this one.
            nodeMap.LastLevelPathOffset = lastLevelPathOffset;
        }

        // The sort value is stored even when RelPos is absent, so an explicitly placed button
        // still seeds the next one in the chain.
        nodeMap.LastLevelPathSortZ = sortZ;

        if (!Name.Valid())
        {
            Name = "MetaMapLevelButton" + mLevelName;
        }

        Refresh();

        return true;
    }

    protected override bool ParseXmlElement(FNode parent, XmlElement element)
    {
        if (!base.ParseXmlElement(parent, element))
        {
            return false;
        }

        FNodeMap nodeMap = (parent as FNodeMap);
        if (nodeMap == null)
        {
            return false;
        }

        // Rebuilds the chain offset from this button's own constraints. A LEFT offset is shifted
        // by half the width to reach the centre, and a BOTTOM offset by minus half the height. For
        // example, LEFT 100 with Width 80 gives x = 140. A missing side stays 0, and a later
        // constraint on the same side overwrites an earlier one.
        Vector2 lastLevelPathOffset = Vector2.zero;

        for (int i = 0; i < mConstraints.Count; i++)
        {
            if (mConstraints[i].Side == Sides.LEFT)
            {
                lastLevelPathOffset.x = mConstraints[i].ConstraintOffset + Width / 2;
            }
            else if (mConstraints[i].Side == Sides.BOTTOM)
            {
                lastLevelPathOffset.y = mConstraints[i].ConstraintOffset - Height / 2;
            }
        }

        nodeMap.LastLevelPathOffset = lastLevelPathOffset;

        return true;
    }

    public void EnableCap(bool unlocked, int stars)
    {
        // The cap is created only once, sized to the background and placed at mCapOffset. Later
        // calls only swap its sprite.
        if (mCap == null)
        {
            mCap = new FSprite("LevelIndicator.png");
            mCap.Width = mBackground.Width;
            mCap.Height = mBackground.Height;
            mCap.y = mCapOffset;
            AddChild(mCap);
        }
        if (!unlocked)
        {
            mCap.SetSprite("LevelIndicatorLocked.png");
        }
        else
        {
            switch (stars)
            {
                case 0:
                    mCap.SetSprite("LevelIndicator.png");
                    break;

                case 1:
                    mCap.SetSprite("LevelIndicator1Star.png");
                    break;

                case 2:
                    mCap.SetSprite("LevelIndicator2Star.png");
                    break;

                case 3:
                    mCap.SetSprite("LevelIndicator3Star.png");
                    break;

                // A star count outside 0 to 3 keeps whatever cap sprite is already shown.
                default:
                    break;
            }
        }
    }

    public void EnableHighlight()
    {
        if (mHighlight != null)
        {
            return;
        }

        mHighlight = new FSprite("MetaMapArrow.png");
        // The arrow starts at Height and ping-pongs to 1.3 times Height every 0.9 seconds with no
        // end (-1 iterations). With Height 100 it bobs between 100 and 130.
        mHighlight.y = Height;
        GoTween tween = new GoTween(mHighlight, 0.9f, new GoTweenConfig().floatProp("y", Height * 1.3f)
                                                                         .setIterations(-1, GoLoopType.PingPong)
                                                                         .setEaseType(GoEaseType.SineInOut));
        Go.addTween(tween);

        AddChild(mHighlight);
    }

    public void DisableHighlight()
    {
        if (mHighlight == null)
        {
            return;
        }

        // The field is cleared after disposal, so the next EnableHighlight builds a fresh arrow.
        mHighlight.RemoveFromContainer();
        mHighlight.Dispose();
        mHighlight = null;
    }

    public void EnableLevelNumber(int levelID)
    {
        if (mLevelNumber == null)
        {
            // The label shows ID plus one, centred in the button and raised by mNumberOffset. An
            // existing label only updates its text and height.
            mLevelNumber = new FLabel("DimboBodyStroke", (levelID + 1).ToString());
            mLevelNumber.PointSize = 36;
            mLevelNumber.Color = FUtil.FromHex(Color, "ace7f2");
            mLevelNumber.Justify(Sides.CENTER, Sides.MIDDLE);
            mLevelNumber.AddSimpleConstraintX(Width, null, Sides.CENTER, Sides.CENTER);
            mLevelNumber.AddSimpleConstraintY(Height, null, Sides.MIDDLE, Sides.MIDDLE);
            mLevelNumber.y = mNumberOffset;
        }
        else
        {
            mLevelNumber.y = mNumberOffset;
            mLevelNumber.Text = (levelID + 1).ToString();
        }

        // Added to the button on every call, whether the label is new or reused.
        AddChild(mLevelNumber);
    }

    public void DisableLevelNumber()
    {
        // A label that exists but is off stage is kept for reuse instead of disposed.
        if (mLevelNumber == null || !mLevelNumber.OnStage)
        {
            return;
        }

        mLevelNumber.RemoveFromContainer();
        mLevelNumber.Dispose();
        mLevelNumber = null;
    }

    public void EnableLock()
    {
        if (mLock == null)
        {
            mLock = new FSprite("MetaMapLock.png");
            // The lock covers half the background in each dimension and sits at the number offset.
            mLock.Width = mBackground.Width/2;
            mLock.Height = mBackground.Height/2;
            mLock.y = mNumberOffset;
        }

        AddChild(mLock);
    }

    public void DisableLock()
    {
        // Like DisableLevelNumber, this returns early unless the lock is on stage.
        if (mLock == null || !mLock.OnStage)
        {
            return;
        }

        mLock.RemoveFromContainer();
        mLock.Dispose();
        mLock = null;
    }

    /// <summary>
    /// Does nothing when the level name resolves to no campaign level. Otherwise it always updates
    /// the cap first. Unlocked levels swap to the won background and show their number; locked
    /// levels swap back and drop the number. The arrow follows whether this level is the player's
    /// current one.
    /// </summary>
    public override void Refresh()
    {
        FCampaignLevel level = FApp.CampaignManager.GetLevel(mLevelName);
        if (level == null)
        {
            return;
        }

        bool unlocked = FApp.PlayerData.IsLevelUnlocked(mLevelName);

        EnableCap(unlocked, level.GetStarCount());

        if (unlocked)
        {
            mBackground.SetSprite(mUnlockedBackground);
            EnableLevelNumber(level.ID);
        }
        else
        {
            mBackground.SetSprite(mLockedBackground);
            DisableLevelNumber();
        }

        if (level.ID == FApp.PlayerData.CurrentLevel)
        {
            EnableHighlight();
        }
        else
        {
            DisableHighlight();
        }
    }

    public void ButtonCallback()
    {
        FCampaignLevel level = FApp.CampaignManager.GetLevel(mLevelName);
        if (level == null)
        {
            return;
        }

        FApp.SoundManager.PlaySoundSet("UIButton");

        // Popups close before the level starts. On success the game page is pushed beneath the map
        // page, and the map transitions out to reveal it. On failure the map stays, with its
        // popups already closed.
        FApp.HUD.PageMetaMap.ClearPopups(null, false);
        bool status = FApp.StartLevel(level);
        if (status)
        {
            FApp.HUD.PushPageUnder(FApp.HUD.PageGame, FApp.HUD.PageMetaMap);
            FApp.HUD.PageMetaMap.TransitionOut();
        }
    }
}
