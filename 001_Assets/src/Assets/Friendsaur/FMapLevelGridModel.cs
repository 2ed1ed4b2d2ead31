using System.Xml;
using UnityEngine;

/// <summary>
/// extremely simple node that is just meant to be a decoration in the MetaMap
/// </summary>
public class FMapLevelGridModel : FNode 
{
    // collider that makes this model clickable
    protected FUICollider mCollider;

    /// <summary>
    /// item type that is drawn for this node
    /// </summary>
    protected FItemType mItemType;

    /// <summary>
    /// built node representing this model
    /// </summary>
    protected FNode mVisualNode;

    /// <summary>
    /// upgrade button that points the way to upgrades that the player can currently afford
    /// </summary>
    protected FUIButton mUpgradeButton;

    /// <summary>
    /// category of upgrades this object is for (or empty/null if there aren't any upgrade affordable for this model)
    /// </summary>
    protected string mUpgradeCategory = string.Empty;

    

    /// <summary>
    /// constructor
    /// </summary>
    public FMapLevelGridModel() : base("MapLevelGridModel") 
    {
        Refresh();
    }

    /// <summary>
    /// True if this model is clickable
    /// </summary>
    protected bool Clickable { get; set; }

    /// <summary>
    ///  our width
    /// </summary>
    public override float Width { get; set; }

    /// <summary>
    ///  our height
    /// </summary>
    public override float Height { get; set; }

    /// <summary>
    /// parse the xml definition for this object
    /// </summary>
    /// <param name="parent">The parent of this model, specifying rows and columns for grid layout</param>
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

        FNodeMap parentMap = parent as FNodeMap;
        if (parentMap == null)
        {
            return (false);
        }

        string modelType = xmlNode.GetAttrib("ModelType");
        mItemType = FApp.ItemTypeManager.GetDefaultType(modelType);
        if (mItemType == null)
        {
            return (false);
        }

        Clickable = xmlNode.GetAttrib("Clickable", false);
        if (Clickable)
        {
            if (mCollider == null)
            {
                mCollider = new FUICollider("GridModelColl", false);
                mCollider.SignalRelease += HandleRelease;
            }
            mCollider.AddSimpleConstraintX(Width, null, Sides.MiddleX, Sides.MiddleX, 0.0f);
            mCollider.AddSimpleConstraintY(Height, null, Sides.Top, Sides.Top, 0.0f);
            AddChild(mCollider);
        }

        mVisualNode = mItemType.CreateVisual(null, FWorld.cDefaultTileSize);
        if (mVisualNode == null)
        {
            return (false);
        }

        bool status = mVisualNode.LoadXml(this, xmlNode);
        if (!status)
        {
            return (false);
        }

        float gx = xmlNode.GetAttrib("GX", 0.0f);
        float gy = xmlNode.GetAttrib("GY", 0.0f);

        Vector2 position = new Vector2( gx * parentMap.GridCellSize.x, gy * parentMap.GridCellSize.y);
        position += parentMap.GridOriginOffset;

        mUpgradeCategory = xmlNode.GetAttrib("UpgradeCategory", string.Empty);
        if (!string.IsNullOrEmpty(mUpgradeCategory) && FUpgradeManager.GetAvailableAndAffordableUpgradeCount(mUpgradeCategory,true) > 0)
        {
            mUpgradeButton = new FUIButton("MMGMUpgradeButton");
            mUpgradeButton.SetBackground("MetaMapUpgrade.png");
            mUpgradeButton.HandleRelease += HandleUpgradePress;
            mUpgradeButton.AddSimpleConstraintX(40.0f, null, Sides.MiddleX, Sides.MiddleX, 0.0f);
            mUpgradeButton.AddSimpleConstraintY(66.25f, null, Sides.Bottom, Sides.MiddleY, 0.0f);

            // bob the upgrade button up and down to add a little flair
            Go.addTween(new GoTween(mUpgradeButton, 0.9f, new GoTweenConfig()
                   .floatProp("y", Height * 1.2f)
                   .setIterations(-1, GoLoopType.PingPong)
                   .setEaseType(GoEaseType.SineInOut)));

            AddChild(mUpgradeButton);
        }

        AddChild(mVisualNode);
        AddSimpleConstraintX(Width, null, Sides.Left, Sides.MiddleX, position.x);
        AddSimpleConstraintY(Height, null, Sides.Bottom, Sides.Top, position.y);

        Refresh();

        return (true);
    }

    /// <summary>
    /// Refresh the appearance of this node
    /// </summary>
    public override void Refresh()
    {
        base.Refresh();

        if (mUpgradeButton != null)
        {
            mUpgradeButton.KillTweens();
            // bob the upgrade button up and down to add a little flair
            Go.addTween(new GoTween(mUpgradeButton, 0.9f, new GoTweenConfig()
                   .floatProp("y", Height * 1.2f)
                   .setIterations(-1, GoLoopType.PingPong)
                   .setEaseType(GoEaseType.SineInOut)));
        }

        if (mVisualNode != null)
        {
            mVisualNode.AddAction(new FNodeActionPlayAnimType(AnimTypes.Idle, true, null));
        }
    }

    /// <summary>
    /// The upgrade button is pressed
    /// </summary>
    /// <param name="button">The button being pressed</param>
    /// <param name="touch">The touch that pressed the button</param>
    protected void HandleUpgradePress(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PageUpgrades.FillAllWithName(mUpgradeCategory);
        FApp.HUD.PushPage(FApp.HUD.PageUpgrades);
    }

    /// <summary>
    /// render a popup with the description of this unit type
    /// </summary>
    /// <param name="collider">The collider that was hit</param>
    /// <param name="touch">The touch that hit it</param>
    protected void HandleRelease(FUICollider collider, FTouch touch)
    {
        FApp.HUD.PageUnitInfo.ItemType = mItemType;
        FApp.HUD.PushPage(FApp.HUD.PageUnitInfo);
    }
}
