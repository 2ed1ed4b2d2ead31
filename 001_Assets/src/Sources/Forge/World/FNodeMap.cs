/*
 * Holds the campaign map's level buttons, level sprites, grid models and foreground sprites, and
 * keeps them in step with campaign data and friend progress. Children arrive through AddChild,
 * often from ItemType elements read by ParseXmlElement. Buttons named "Auto" are bound in turn to
 * the next episode or the next level without a button, so the order in which children are added
 * decides which level each button shows. Refresh runs on HUD map page refreshes, and on rank
 * updates while the map is on stage. It refreshes every tracked node and places friends on the
 * buttons for their current levels. RefreshPathLayers re-adds paths, foreground sprites and
 * buttons so that they stack in that order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FNodeMap : FDimNode
{
    /// <summary>
    /// Keyed by LevelName, which for an episode button is the episode's name; Add throws on a
    /// second button with the same name.
    /// </summary>
    public Dictionary<string, FMapLevelGridButton> mLevelButtons = null;

    /// <summary>
    /// Buttons and level sprites in the order they were added; GetPrevLevelButton depends on this
    /// order.
    /// </summary>
    protected List<FNode> mLevelNodes = null;
    protected List<FNode> mForegroundSpriteNodes = null;
    protected List<FNode> mGridModelNodes = null;
    /// <summary>
    /// Index of the first campaign level without a button, which the next "Auto" button or level
    /// sprite takes; recomputed after each button is registered.
    /// </summary>
    protected int mLowestUnassignedLevelID = 0;
    /// <summary>
    /// ID of the next episode waiting for its own button; it only grows, by one per episode button.
    /// </summary>
    protected int mLowestUnassignedEpisodeID = 0;

    public FNodeMap()
    {
        mLevelButtons = new Dictionary<string, FMapLevelGridButton>();
        mLevelNodes = new List<FNode>();
        mForegroundSpriteNodes = new List<FNode>();
        mGridModelNodes = new List<FNode>();

        // Refresh runs on each HUD map page refresh from construction on, apart from the
        // rank-update subscription tied to the stage.
        FApp.HUD.PageMetaMap.RefreshEvent += Refresh;

        GridOriginOffset = new Vector2(0.0f, 0.0f);
        GridCellSize = new Vector2(50.0f, 50.0f);
        SpriteSize = new Vector2(96.0f, 96.0f);
        SortZIncrement = 10.0f;

        LastLevelPathOffset = Vector2.zero;
        LastLevelPathSortZ = 0.0f;

        // Starts from the first non-null episode at index 1 or later; if there is none the ID
        // stays 0.
        mLowestUnassignedEpisodeID = 0;
        for (int i = 1; i < FApp.CampaignManager.NumEpisodes; i++)
        {
            FCampaignEpisode episode = FApp.CampaignManager.GetEpisode(i);
            if (episode == null)
            {
                continue;
            }
            mLowestUnassignedEpisodeID = episode.ID;
            break;
        }
    }

    public Vector2 GridOriginOffset
    {
        get;
        set;
    }
    public Vector2 GridCellSize
    {
        get;
        set;
    }
    public Vector2 SpriteSize
    {
        get;
        set;
    }
    public float SortZIncrement
    {
        get;
        set;
    }
    public Vector2 LastLevelPathOffset
    {
        get;
        set;
    }
    public float LastLevelPathSortZ
    {
        get;
        set;
    }

    /// <summary>
    /// Returns the first level index whose level is null or has no button under its name, or -1
    /// once every level has one; e.g. with buttons only for levels 0 and 1 it returns 2.
    /// </summary>
    public int GetLowestUnassignedLevel()
    {
        for (int i = 0; i < FApp.CampaignManager.NumberLevels; i++)
        {
            FCampaignLevel level = FApp.CampaignManager.GetLevel(i);
            if (level == null)
            {
                return i;
            }

            if (GetLevelButton(level.Name) == null)
            {
                return i;
            }
        }

        return -1;
    }

    public override void AddChild(FNode node)
    {
        FMapLevelGridButton gridButton = node as FMapLevelGridButton;
        if (gridButton != null)
        {
            // E.g. if level 0 belongs to episode 1 and mLowestUnassignedEpisodeID is 1, the first
            // "Auto" button becomes the episode 1 button and the counter moves to 2; no level name
            // was registered, so the next "Auto" button still gets level 0.
            if (gridButton.LevelName == "Auto")
            {
                FCampaignLevel level = FApp.CampaignManager.GetLevel(mLowestUnassignedLevelID);
                if (level == null)
                {
                    // With no level to bind, the button is dropped without being added as a child.
                    return;
                }

                FCampaignEpisode episode = FApp.CampaignManager.GetEpisodeForLevel(level.Name);
                if (episode != null && episode.ID == mLowestUnassignedEpisodeID)
                {
                    gridButton.LevelName = episode.Name;
                    gridButton.Episode = true;

                    mLowestUnassignedEpisodeID += 1;
                }
                else
                {
                    gridButton.LevelName = level.Name;
                    gridButton.Episode = false;
                }
            }

            mLevelButtons.Add(gridButton.LevelName, gridButton);
            mLevelNodes.Add(gridButton);

            mLowestUnassignedLevelID = GetLowestUnassignedLevel();

            // Adding the path before the button places the path below it.
            base.AddChild(gridButton.Path);
        }

        FMapLevelSprite sprite = node as FMapLevelSprite;
        if (sprite != null)
        {
            // Sprites take the current lowest unbound level's name but register nothing, so they
            // do not advance mLowestUnassignedLevelID.
            FCampaignLevel level = FApp.CampaignManager.GetLevel(mLowestUnassignedLevelID);
            if (level != null)
            {
                sprite.LevelName = level.Name;
            }
            mLevelNodes.Add(sprite);
        }

        FMapLevelGridModel gridModel = node as FMapLevelGridModel;
        if (gridModel != null)
        {
            mGridModelNodes.Add(gridModel);
        }

        FMapLevelGridSprite gridSprite = node as FMapLevelGridSprite;
        if (gridSprite != null && gridSprite.ForegroundSprite)
        {
            mForegroundSpriteNodes.Add(gridSprite);
        }

        // Every node ends up as a child, tracked or not; grid buttons reach here too, after their
        // path.
        base.AddChild(node);
    }

    /// <summary>
    /// Re-adding existing children through the base method restacks them without touching the
    /// registries, which the override would try to fill again and throw on duplicate names; paths
    /// end below foreground sprites, which end below buttons.
    /// </summary>
    public void RefreshPathLayers()
    {
        foreach (KeyValuePair<string, FMapLevelGridButton> kv in mLevelButtons)
        {
            base.AddChild(kv.Value.Path);
        }
        foreach (FNode node in mForegroundSpriteNodes)
        {
            base.AddChild(node);
        }
        foreach (KeyValuePair<string, FMapLevelGridButton> kv in mLevelButtons)
        {
            base.AddChild(kv.Value);
        }
    }

    /// <summary>
    /// Returns the node just before this one only if it is a button; a sprite there, the first
    /// node, or a button not in the list (IndexOf gives -1, so index -2) all give null.
    /// </summary>
    public FMapLevelGridButton GetPrevLevelButton(FMapLevelGridButton button)
    {
        int index = mLevelNodes.IndexOf(button);
        index--;

        if (index >= 0 && index < mLevelNodes.Count)
        {
            return mLevelNodes[index] as FMapLevelGridButton;
        }

        return null;
    }

    public FMapLevelGridButton GetLevelButton(string levelName)
    {
        FMapLevelGridButton button = null;
        if (mLevelButtons.TryGetValue(levelName, out button))
        {
            return button;
        }
        return null;
    }

    protected override bool ParseXmlAttributes(FNode parent, System.Xml.XmlElement xmlNode)
    {
        if (!base.ParseXmlAttributes(parent, xmlNode))
        {
            return false;
        }

        // A missing OriginX or OriginY counts as 0.
        float x = xmlNode.GetAttrib("OriginX", 0);
        float y = xmlNode.GetAttrib("OriginY", 0);
        GridOriginOffset = new Vector2(x, y);

        return true;
    }

    protected override bool ParseXmlElement(FNode parent, System.Xml.XmlElement element)
    {
        // An ItemType element becomes a visual of the default item type named by its Type
        // attribute; the visual loads its own XML with this map as parent and then goes through
        // the AddChild override. A missing type, a failed creation or a failed load fails the
        // element.
        if (element.Name == "ItemType")
        {
            string typeStr = element.GetAttrib("Type");

            FItemType type = FApp.ItemTypeManager.GetDefaultType(typeStr);
            if (type == null)
            {
                return false;
            }

            FNode n = type.CreateVisual(null, FWorld.cDefaultTileSize);
            if (n == null)
            {
                return false;
            }

            bool success = n.LoadXml(this, element);
            if (!success)
            {
                return false;
            }

            AddChild(n);

            return true;
        }

        return base.ParseXmlElement(parent, element);
    }

    public override void Refresh()
    {
        for (int i = 0; i < mLevelNodes.Count; i++)
        {
            mLevelNodes[i].Refresh();
        }
        for (int i = 0; i < mGridModelNodes.Count; i++)
        {
            mGridModelNodes[i].Refresh();
        }

        // Only the first highlighted button found is raised.
        foreach (KeyValuePair<string, FMapLevelGridButton> kv in mLevelButtons)
        {
            if (kv.Value.IsHighlighted)
            {
                // Move to last so it is on top.
                base.AddChild(kv.Value);
                break;
            }
        }

        List<FFacebookFriend> fbFriendList;
        // Chinese-language builds take friends from the Yodo1 server list, others from Facebook
        // friend scores.
        if (Yodo1Manager.IsLanguageChinese())
        {
            fbFriendList = Yodo1SnsManager.Instance.ServerFriends;
        }
        else
        {
            fbFriendList = FFacebook.FriendScores;
        }


        foreach (FFacebookFriend friend in fbFriendList)
        {
            int currentLevelID = friend.CurrentLevelID;
            // For the local user, the entry's level is raised to the player's own current level
            // when it lags behind.
            if (friend.ID == FFacebook.UserID && currentLevelID < FApp.PlayerData.CurrentLevel)
            {
                currentLevelID = FApp.PlayerData.CurrentLevel;
            }

            FCampaignLevel level = FApp.CampaignManager.GetLevel(currentLevelID);
            if (level == null)
            {
                continue;
            }
            FMapLevelGridButton gridButton = null;
            mLevelButtons.TryGetValue(level.Name, out gridButton);
            if (gridButton == null)
            {
                continue;
            }

            gridButton.AddFBFriend(friend);
        }

        // Buttons are looked up by level name, so episode buttons, keyed by episode name, get
        // neither friends nor a SetupFBFriends call unless a level shares that name.
        for (int i = 0; i < FApp.CampaignManager.NumberLevels; i++)
        {
            FCampaignLevel level = FApp.CampaignManager.GetLevel(i);
            if (level == null)
            {
                continue;
            }
            FMapLevelGridButton gridButton = null;
            mLevelButtons.TryGetValue(level.Name, out gridButton);
            if (gridButton == null)
            {
                continue;
            }

            gridButton.SetupFBFriends();
        }
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Paired with the removal below so rank updates refresh the map only while it is on stage.
        FComboServer.RanksUpdatedEvent += Refresh;
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        FComboServer.RanksUpdatedEvent -= Refresh;
    }
}
