/*
 * Builds map-screen nodes from XML elements whose parent is an FNodeMap: a single sprite placed on
 * the map grid, a tiled background laid over the map, and a level button whose art switches
 * between locked and unlocked. Each class overrides ParseXmlAttributes, which first runs the base
 * parser, returns false for any parent that is not an FNodeMap, and then places the node with
 * simple constraints built from the map's grid cell size, offsets or stored path state. Level
 * buttons share FNodeMap.LastLevelPathOffset and LastLevelPathSortZ, so a RelPos button is placed
 * one diagonal grid step from the button parsed before it, and the order of elements in the XML
 * matters.
 */
using UnityEngine;
using System.Xml;

public class FMapLevelGridSprite : FNode
{
    /// <summary>
    /// Created by SetBackground on its first call and reused after that.
    /// </summary>
    protected FSprite mBackground;

    public FMapLevelGridSprite() : base("MapLevelGridSprite")
    {
        ForegroundSprite = false;
        Refresh();
    }

    public override float Width { get; set; }
    public override float Height { get; set; }

    public bool ForegroundSprite { get; set; }

    /// <summary>
    /// Only the first call adds the sprite as a child; later calls change its image and size, so
    /// the child is never added twice.
    /// </summary>
    public void SetBackground(string background, float width, float height)
    {
        bool needsAdd = true;
        if (mBackground == null) {
            mBackground = new FSprite(background);
        } else {
            mBackground.SetSprite(background);
            needsAdd = false;
        }

        mBackground.Width = width;
        mBackground.Height = height;

        if (needsAdd)
            AddChild(mBackground);
    }

    /// <summary>
    /// Returns false, leaving the node unplaced, when the base parse fails, the parent is not an
    /// FNodeMap, or the Sprite attribute is not valid.
    /// </summary>
    protected override bool ParseXmlAttributes(FNode parent, XmlElement xmlNode)
    {
        bool parsed = base.ParseXmlAttributes(parent, xmlNode);
        if (!parsed)
            return false;

        FNodeMap mapNode = parent as FNodeMap;
        if (mapNode == null)
            return false;

        string sprite = xmlNode.GetAttrib("Sprite");
        if (!FUtil.Valid(sprite))
            return false;

        // A missing extension is added, so "Rock" becomes "Rock.png" and "Rock.png" is left
        // unchanged.
        if (!sprite.Contains(".png"))
            sprite = sprite + ".png";

        // This method never sets Width or Height, so the size comes from whatever the base parse
        // set.
        SetBackground(sprite, Width, Height);

        sortZ = 100f;

        float gridX = xmlNode.GetAttrib("GX", 0f);
        float gridY = xmlNode.GetAttrib("GY", 0f);

        // Grid coordinates are scaled by the cell size; GX=3, GY=2 with cells of (64, 32) gives
        // (192, 64), and then GridOriginOffset is added.
        Vector2 u = new Vector2(gridX * mapNode.GridCellSize.x, gridY * mapNode.GridCellSize.y);
        u += mapNode.GridOriginOffset;

        bool flipX = xmlNode.GetAttrib("FlipX", false);
        bool flipY = xmlNode.GetAttrib("FlipY", false);
        // The flip negates the node's own scale, so the background child is mirrored along with
        // the node.
        if (flipX)
            mScaleX *= -1;
        if (flipY)
            mScaleY *= -1;

        AddSimpleConstraintX(Width, null, Sides.Left, Sides.Left, u.x);
        AddSimpleConstraintY(Height, null, Sides.Bottom, Sides.Bottom, u.y);

        ForegroundSprite = xmlNode.GetAttrib("ForegroundSprite", false);

        Refresh();

        return true;
    }
}


public class FMapLevelGridTiledSprite : FNode
{
    /// <summary>
    /// Holds every tile, so setting its Rotation turns the whole grid as one.
    /// </summary>
    protected FNode mTopLevel;
    protected float mAngle;


    public FMapLevelGridTiledSprite() : base("MapLevelGridTiledSprite")
    {
        Refresh();
    }

    /// <summary>
    /// The setter only stores the value; tiles that already exist keep their rotation, because
    /// SetBackground reads mAngle only while it builds them.
    /// </summary>
    public float Angle
    {
        get { return mAngle; }
        set { mAngle = value;  }
    }
    
    public override float Width { get; set; }
    public override float Height { get; set; }

    public override bool CanCull()
    {
        return false;
    }

    /// <summary>
    /// SetBackground does nothing while mTopLevel exists, so this must be called before the tiles
    /// can be rebuilt with a new sprite or size.
    /// </summary>
    public void ClearBackground()
    {
        if (mTopLevel != null) {
            RemoveChild(mTopLevel);
            mTopLevel = null;
        }
    }

    /// <summary>
    /// Builds the tiles once. The loops compare an int with a float, so a size of (4.5, 3.2) gives
    /// 5 columns by 4 rows, laid out from the origin at multiples of width and height.
    /// </summary>
    public void SetBackground(string background, float width, float height, Vector2 size)
    {
        if (mTopLevel == null) {

            mTopLevel = new FNode("MapLevelGridTiledSpriteTopLevel");
            for (int i = 0; i < size.x; ++i) {
                for (int j = 0; j < size.y; ++j) {
                    FSprite sprite = new FSprite(background);
                    sprite.Width = width;
                    sprite.Height = height;
                    sprite.Position = new Vector2(width * i, height * j);
                    mTopLevel.AddChild(sprite);
                }
            }

            // The rotation is set after all tiles are placed, so the grid turns as a single block.
            mTopLevel.Rotation = mAngle;
            AddChild(mTopLevel);
        }
    }

    protected override bool ParseXmlAttributes(FNode parent, XmlElement xmlNode)
    {
        bool parsed = base.ParseXmlAttributes(parent, xmlNode);
        if (!parsed)
            return false;

        FNodeMap level = parent as FNodeMap;
        if (level == null)
            return false;

        string sprite = xmlNode.GetAttrib("Sprite");
        if (!FUtil.Valid(sprite))
            return false;

        if (!sprite.Contains(".png"))
            sprite = sprite + ".png";

        // A zero size is rejected here, which also keeps the divisions below from dividing by
        // zero.
        if (Width == 0 || Height == 0)
            return false;

        mAngle = xmlNode.GetAttrib("Angle", 0f);

        // Adds two tiles per axis beyond the span of the map; a map 1000 wide with tiles 300 wide
        // gives 5.33, so the loop makes 6 columns covering 1800.
        float repeatX = (level.Width / Width) + 2f;
        float repeatY = (level.Height / Height) + 2f;
        Vector2 repeat = new Vector2(repeatX, repeatY);

        SetBackground(sprite, Width, Height, repeat);

        sortZ = 100f;

        float gridX = xmlNode.GetAttrib("GX", 0f);
        float gridY = xmlNode.GetAttrib("GY", 0f);
        float offsetX = xmlNode.GetAttrib("OffsetX", 0f);
        float offsetY = xmlNode.GetAttrib("OffsetY", 0f);

        // Unlike the single grid sprite, this adds OffsetX and OffsetY on top of the grid position
        // and reads no flip attributes.
        Vector2 u = new Vector2(gridX * level.GridCellSize.x + offsetX, gridY * level.GridCellSize.y + offsetY);
        u += level.GridOriginOffset;

        AddSimpleConstraintX(Width, null, Sides.Left, Sides.Right, u.x);
        AddSimpleConstraintY(Height, null, Sides.Bottom, Sides.Top, u.y);

        Refresh();

        return true;
    }

}

public class FMapLevelSprite : FNode
{
    protected FSlicedSprite mBackground;
    protected string mLevelName;
    /// <summary>
    /// Refresh picks one of these two names from the player's progress.
    /// </summary>
    protected string mUnlockedBackground;
    protected string mLockedBackground;

    public FMapLevelSprite() : base("MapLevelSprite")
    {
        Refresh();
    }

    public string LevelName
    {
        get { return mLevelName; }
        set { mLevelName = value; }
    }

    public void SetBackground(string background, float width, float height)
    {
        bool needsAdd = true;
        if (mBackground == null) {
            mBackground = new FSlicedSprite(background);
        } else {
            mBackground.SetSprite(background);
            needsAdd = false;
        }

        mBackground.Width = width;
        mBackground.Height = height;

        if (needsAdd)
            AddChild(mBackground);
    }

    protected override bool ParseXmlAttributes(FNode parent, XmlElement xmlNode)
    {
        bool parsed = base.ParseXmlAttributes(parent, xmlNode);
        if (!parsed)
            return false;

        FNodeMap mapNode = parent as FNodeMap;
        if (mapNode == null)
            return false;

        // Only Large, Medium and Small set the two image names. With a ButtonType, the level name
        // is "Auto" and the size comes from the map's SpriteSize.
        string buttonType = xmlNode.GetAttrib("ButtonType");
        if (FUtil.Valid(buttonType)) {
            mLevelName = "Auto";

            switch (buttonType) {
                case "Large":
                    mUnlockedBackground = "IslandLargeWon.png";
                    mLockedBackground = "IslandLarge.png";
                    break;

                case "Medium":
                    mUnlockedBackground = "IslandMedWon.png";
                    mLockedBackground = "IslandMed.png";
                    break;

                case "Small":
                    mUnlockedBackground = "IslandSmallWon.png";
                    mLockedBackground = "IslandSmall.png";
                    break;
            }

            SetBackground(mLockedBackground, mapNode.SpriteSize.x, mapNode.SpriteSize.y);
            
            Width = mapNode.SpriteSize.x;
            Height = mapNode.SpriteSize.y;
        } else {
            // On this path no sprite is created here; Refresh creates it later from
            // LockedBackground once the level is found.
            mLevelName = xmlNode.GetAttrib("Level");
            mUnlockedBackground = xmlNode.GetAttrib("Background");
            mLockedBackground = xmlNode.GetAttrib("LockedBackground");
        }

        string relPos = xmlNode.GetAttrib("RelPos");
        if (FUtil.Valid(relPos)) {

            // Starts from the offset and sortZ that the map kept from the previous button.
            var offset = mapNode.LastLevelPathOffset;
            float offsetZ = mapNode.LastLevelPathSortZ;

            // Each direction moves one cell on both axes. Left and Down raise sortZ by
            // SortZIncrement; Right and Up lower it. For example, an offset of (100, 50) with
            // cells of (40, 20) and "Up" gives (60, 70).
            switch (relPos) {
                case "Left":
                    offset.x += -mapNode.GridCellSize.x;
                    offset.y += -mapNode.GridCellSize.y;
                    offsetZ += mapNode.SortZIncrement;
                    break;

                case "Right":
                    offset.x += mapNode.GridCellSize.x;
                    offset.y += mapNode.GridCellSize.y;
                    offsetZ -= mapNode.SortZIncrement;
                    break;

                case "Up":
                    offset.x += -mapNode.GridCellSize.x;
                    offset.y += mapNode.GridCellSize.y;
                    offsetZ -= mapNode.SortZIncrement;
                    break;

                case "Down":
                    offset.x += mapNode.GridCellSize.x;
                    offset.y += -mapNode.GridCellSize.y;
                    offsetZ += mapNode.SortZIncrement;
                    break;
            }

            AddSimpleConstraintX(Width, null, Sides.Left, Sides.Right, offset.x);
            AddSimpleConstraintY(Height, null, Sides.Bottom, Sides.Top, offset.y);

            sortZ = offsetZ;

            // Saved so that the next RelPos button steps from this position.
            mapNode.LastLevelPathOffset = offset;
        }

        // Stored even when there is no RelPos, so the next button's sort order follows on from
        // this one.
        mapNode.LastLevelPathSortZ = sortZ;

        if (!FUtil.Valid(Name))
            Name = "MetaMapLevelSprite" + mLevelName;

        Refresh();

        return true;
    }

    /// <summary>
    /// Writes LastLevelPathOffset from this node's own Left and Bottom constraints, moved by half
    /// the size. A Left offset of 200 with width 80 gives x = 240; a Bottom offset of 100 with
    /// height 60 gives y = 70. An axis with no matching constraint stays 0, and if there are
    /// several, the last one wins.
    /// </summary>
    protected override bool ParseXmlElement(FNode parent, XmlElement element)
    {
        if (!base.ParseXmlElement(parent, element))
            return false;

        FNodeMap mapNode = parent as FNodeMap;
        if (mapNode == null)
            return false;

        var constraintOffset = Vector2.zero;
        for (int i = 0; i < mConstraints.Count; ++i)
        {
            if (mConstraints[i].Side == FNode.Sides.Left)
            {
                constraintOffset.x = mConstraints[i].ConstraintOffset + (Width / 2);
            }
            else if (mConstraints[i].Side == FNode.Sides.Bottom)
            {
                constraintOffset.y = mConstraints[i].ConstraintOffset - (Height / 2);
            }
        }

        mapNode.LastLevelPathOffset = constraintOffset;

        return true;
    }

    /// <summary>
    /// Returns early while the level name does not resolve to a campaign level. Otherwise it
    /// creates the sliced sprite at the current Width and Height if needed, then sets unlocked or
    /// locked art on every call.
    /// </summary>
    public override void Refresh()
    {
        var campaignLevel = FApp.CampaignManager.GetLevel(mLevelName);
        if (campaignLevel == null)
            return;

        if (mBackground == null)
            SetBackground(mLockedBackground, Width, Height);

        if (FApp.PlayerData.IsLevelUnlocked(mLevelName))
        {
            mBackground.SetSprite(mUnlockedBackground);
        }
        else
        {
            mBackground.SetSprite(mLockedBackground);
        }
    }
}
