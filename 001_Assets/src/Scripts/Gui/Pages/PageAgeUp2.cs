/*
 * Runs a picker dialog where the player chooses an item type from a horizontal, two-row scrolling
 * list. It either assigns that type to an age (Normal, Teach and Done modes) or upgrades an
 * existing item (Building mode). Layout creates each node once and re-applies its constraints on
 * every call, then shows one of two title panels depending on Mode. HandleAddedToStage refills the
 * list from the item type manager and clears the selection. SelectItem records the chosen entry
 * and type, and FillSelectedItemPanel rebuilds the header panel from that state. The select or buy
 * button calls ForceSelection, which applies the choice and animates the dialog out.
 */
using System.Collections.Generic;

using UnityEngine;

using P31RestKit;

public class FPageAgeUp2 : FUIPage
{
    /// <summary>
    /// Building mode lists the upgrade types of Item, uses the buy button and uses the building
    /// title panel. Every other value lists "TownItems" types and uses the plain select button. In
    /// this class, Teach and Done differ from Normal only in the instruction text shown while
    /// nothing is selected.
    /// </summary>
    public enum Modes
    {
        Normal = 0,
        Teach,
        Building,
        Done
    };

    /// <summary>
    /// Target age for a selection made outside Building mode. ForceSelection does nothing in those
    /// modes while this is null.
    /// </summary>
    public FAge Age { get; set; }
    /// <summary>
    /// Existing item that Building mode upgrades. Its type's IngameUpgradeType names the list of
    /// choices, and FillEntries leaves the list empty when this is null.
    /// </summary>
    public FItem Item { get; set; }
    public Modes Mode { get; set; }
    public float MinimumTimeLength { get; set; }
    public float MaximumTimeLength { get; set; }
    
    protected FUICollider mBackground;

    protected FNode mDialog;

    protected FNode mTitlePanel;
    protected FSlicedSprite mTitleBackground;
    protected FLabel mTitle;
    protected List<FSprite> mTitleAccentSprites;
    protected FUIButton mCloseButton;

    protected FNode mBuildingTitlePanel;
    protected FLabel mBuildingTitle;
    protected FUIButton mBuildingCloseButton;

    protected FNode mEntryPanel;
    protected FSlicedSprite mEntryBackground;

    /// <summary>
    /// Header panel above the list that holds the selected item's details. FillSelectedItemPanel
    /// returns at once until Layout has created it, so nothing can be filled before the first
    /// layout.
    /// </summary>
    protected FSlicedSprite mSelectedItemBackground;
    protected FNode mSelectedItemHolder;
    protected FNode mSelectedItemVisual;
    protected FLabel mSelectedItemName;
    protected FLabel mSelectedItemInstructions;
    protected FNode mSelectedItemDataPanel;
    protected FUIButton mSelectedItemSelectButton;
    protected FUIButton mSelectedItemBuyButton;
    protected FSprite mSelectedItemBuyCostIcon;
    protected FLabel mSelectedItemBuyCost;
    protected FUIVisualText mSelectedItemCost;
    protected FUIVisualText mSelectedItemDamage;
    protected FUIVisualText mSelectedItemHealth;
    protected FSprite mSelectedItemPower;
    protected FLabel mSelectedItemPowerName;
    protected FLabel mSelectedItemPowerDetails;
    protected FLabel mSelectedItemLockDetails;
    /// <summary>
    /// Base point size for the instructions and the power name. Power details use this value minus
    /// 6, so with the default 32 they start at 26 and can shrink to 14.
    /// </summary>
    public float cSelectedItemNamePointSize = 32.0f;

    protected FUIScrollList mEntryList;
    protected FLabel mDetails;

    /// <summary>
    /// The current selection. SelectItem sets it, and FillEntries and ClearItem clear it, always
    /// together with mSelectedItemType.
    /// </summary>
    protected FAgeUpEntry mSelectedEntry;
    /// <summary>
    /// Drives FillSelectedItemPanel. When null, the panel shows instructions; otherwise it shows
    /// stats, power and lock details for this type.
    /// </summary>
    protected FItemType mSelectedItemType;

    /// <summary>
    /// Entries created by the last FillEntries call. The list is cleared at the start of each fill,
    /// together with the scroll list's items.
    /// </summary>
    protected List<FAgeUpEntry> mEntries = new List<FAgeUpEntry>();

    public FPageAgeUp2() 
        : base("PageAgeUp")
    {
        // Defaults to Normal mode with no age or item. Building mode needs Item set before
        // HandleAddedToStage, because FillEntries builds nothing without it.
        Age = null;
        Item = null;
        Mode = Modes.Normal;
        MinimumTimeLength = 0.3f;
        MaximumTimeLength = 1.0f;
    }

    public static Vector2 cDialogSize = new Vector2(640.0f, 624.0f);
    public static Vector2 cTitleSize = new Vector2(640.0f, 128.0f);
    public static Vector2 cTitleBuffer = new Vector2(48.0f, 32.0f);
    public static Vector2 cAgeSpriteSize = new Vector2(96.0f, 96.0f);
    public static Vector2 cTitleAccentSize = new Vector2(64.0f, 64.0f);

    public static Vector2 cEntryPanelSize = new Vector2(576.0f, 528.0f);
    public static Vector2 cScrollSize = new Vector2(520.0f, 256.0f);

    public static Vector2 cSelectedItemHeaderSize = new Vector2(480.0f, 192.0f);

    public static Vector2 cSelectedItemVisualSize = new Vector2(96.0f, 96.0f);
    public static Vector2 cSelectedItemHolderSize = new Vector2(160.0f, 192.0f);

    /// <summary>
    /// Cell size handed to the scroll list. With cScrollSize 256 high, two rows of 128 fit exactly,
    /// which matches the row count of 2 passed to LayoutRows.
    /// </summary>
    public static Vector2 cEntrySize = new Vector2(128.0f, 128.0f);
    public static Vector2 cEntryVisualSize = new Vector2(82.0f, 82.0f);
    public static Vector2 cEntryBackgroundSize = new Vector2(128.0f, 128.0f);
    public static float cEntryNamePointSize = 24.0f;

    public static Vector2 cEntryResourceIconSize = new Vector2(48.0f, 48.0f);
    public static float cEntryResourcePointSize = 36.0f;

    /// <summary>
    /// Sets the slide-in-from-bottom transition and lower-page darkening, then runs the first
    /// Layout, which creates every child node and the empty selection panel.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        TransitionStyle = TransitionStyles.Bottom;
        TransitionDialogInTime = 0.4f;
        TransitionDialogOutTime = 0.4f;

        DarkenLowerPages = true;

        Layout(LayoutStyles.SetParentContainer);
    }

    /// <summary>
    /// Each child is built only when its field is still null; after that, the constraints are
    /// re-applied on every call. Calling this again therefore repositions the existing nodes and
    /// re-picks the title panel for the current Mode.
    /// </summary>
    public override void Layout(LayoutStyles style)
    {
        base.Layout(style);

        if(mBackground == null)
        {
            mBackground = new FUICollider("BackgroundAgeUp", false);
            mBackground.SignalPress += HandleBackgroundTap;
        }

        // The collider size is rounded down to whole pixels, so a screen width of 1136.7 gives
        // 1136.
        mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Normal);
        mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Normal);
        AddChild(mBackground);

        Vector2 dialogSize = new Vector2(cDialogSize.x, cDialogSize.y);
        if(mDialog == null)
        {
            mDialog = new FNode("DialogAgeUp");
        }
        mDialog.AddSimpleConstraintX(dialogSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Normal);
        mDialog.AddSimpleConstraintY(dialogSize.y, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Normal);
        AddChild(mDialog);

        if(mEntryPanel == null)
        {
            mEntryPanel = new FNode("DialogAgeUpEntryPanel");
        }
        mEntryPanel.AddSimpleConstraintX(cEntryPanelSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Normal);
        mEntryPanel.AddSimpleConstraintY(cEntryPanelSize.y, null, Sides.Bottom, Sides.Bottom, 0.0f, ScaleControls.Normal);
        mDialog.AddChild(mEntryPanel);

        if(mEntryBackground == null)
        {
            mEntryBackground = new FSlicedSprite("DialogBG01.png", -1.0f);
        }
        mEntryBackground.AddSimpleConstraintX(cEntryPanelSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Normal);
        // The background is 32 taller than the panel (528 + 32 = 560) and bottom-aligned, so it
        // reaches 32 past the panel's height.
        mEntryBackground.AddSimpleConstraintY(cEntryPanelSize.y + 32.0f, null, Sides.Bottom, Sides.Bottom, 0.0f, ScaleControls.Normal);
        mEntryPanel.AddChild(mEntryBackground);

        if(mSelectedItemBackground == null)
        {
            mSelectedItemBackground = new FSlicedSprite("ButtonInternal.png", -1.0f);
        }
        mSelectedItemBackground.AddSimpleConstraintX(cSelectedItemHeaderSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Normal);
        // The vertical offset comes from the panel height: 528 - 40 = 488.
        mSelectedItemBackground.AddSimpleConstraintY(cSelectedItemHeaderSize.y, null, Sides.Bottom, Sides.Top, cEntryPanelSize.y - 40.0f, ScaleControls.Normal);
        mEntryPanel.AddChild(mSelectedItemBackground);
        // Called here because mSelectedItemBackground has just been created. On the first Layout,
        // this builds the panel in its no-selection state.
        FillSelectedItemPanel();

        if(mEntryList == null)
        {
            // Scrolling is horizontal only, and zoom is off. Initialize runs just once, when the
            // list is created.
            mEntryList = new FUIScrollList("DialogAgeUpEntryList");
            mEntryList.Initialize(cScrollSize, cEntrySize);
            mEntryList.CanScrollY = false;
            mEntryList.CanZoom = false;
        }
        mEntryList.AddSimpleConstraintX(cScrollSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Normal);
        mEntryList.AddSimpleConstraintY(cScrollSize.y, null, Sides.Bottom, Sides.Bottom, 28.0f, ScaleControls.Normal);
        mEntryList.SignalDeselect += HandleDeselect;
        mDialog.AddChild(mEntryList);
        // Rows are laid out again here and again in FillEntries after items are added. The
        // deselect distance is half a cell, which is 64.
        mEntryList.LayoutRows(cScrollSize, cEntrySize, 2, true);
        mEntryList.HandleResize();
        mEntryList.DeselectDistance = cEntrySize.x * 0.5f;
        mEntryList.ClipToExtents = true;

        if(mTitlePanel == null)
        {
            mTitlePanel = new FNode("DialogAgeUpTitlePanel");
        }
        mTitlePanel.AddSimpleConstraintX(cTitleSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Normal);
        mTitlePanel.AddSimpleConstraintY(cTitleSize.y, null, Sides.Top, Sides.Top, 0.0f, ScaleControls.Normal);

        if(mTitleAccentSprites == null)
        {
            // Both accents use the same sprite. The second is mirrored with ScaleX -1 and the
            // opposite rotation, so the pair frames the title symmetrically.
            mTitleAccentSprites = new List<FSprite>();
            FSprite accent = new FSprite("LeafAccent01.png");
            mTitleAccentSprites.Add(accent);
            accent = new FSprite("LeafAccent01.png");
            mTitleAccentSprites.Add(accent);
        }
        mTitleAccentSprites[0].AddSimpleConstraintX(cTitleAccentSize.x, null, Sides.Left, Sides.Center, 0.0f, ScaleControls.Normal);
        mTitleAccentSprites[0].AddSimpleConstraintY(cTitleAccentSize.y, null, Sides.Middle, Sides.Middle, -16.0f, ScaleControls.Normal);
        mTitleAccentSprites[0].Rotation = -100.0f;
        mTitlePanel.AddChild(mTitleAccentSprites[0]);
        mTitleAccentSprites[1].AddSimpleConstraintX(cTitleAccentSize.x, null, Sides.Right, Sides.Center, 0.0f, ScaleControls.Normal);
        mTitleAccentSprites[1].AddSimpleConstraintY(cTitleAccentSize.y, null, Sides.Middle, Sides.Middle, -16.0f, ScaleControls.Normal);
        mTitleAccentSprites[1].ScaleX = -1.0f;
        mTitleAccentSprites[1].Rotation = 100.0f;
        mTitlePanel.AddChild(mTitleAccentSprites[1]);

        if(mTitleBackground == null)
        {
            mTitleBackground = new FSlicedSprite("ObjectivePanel.png", -1.0f);
        }
        mTitleBackground.AddSimpleConstraintX(cTitleSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Normal);
        mTitleBackground.AddSimpleConstraintY(cTitleSize.y, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Normal);
        mTitlePanel.AddChild(mTitleBackground);

        if(mTitle == null)
        {
            mTitle = new FLabel("DimboBodyStroke", string.Empty);
            mTitle.Color = Color.white;
            mTitle.Text = FLoc.GetString("AgeUp.Title");
        }
        // The title starts at 58 points and may shrink to 14 to fit a box 640 - 48 - 70 = 522 wide
        // and 128 - 32 = 96 high.
        float pointSize = 58.0f;
        mTitle.PointSize = pointSize;
        mTitle.ShrinkToFitContainer(true, pointSize, 14.0f);
        mTitle.AddSimpleConstraintX(cTitleSize.x - cTitleBuffer.x - 70.0f, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Normal);
        mTitle.AddSimpleConstraintY(cTitleSize.y - cTitleBuffer.y, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Normal);
        mTitleBackground.AddChild(mTitle);

        if(mCloseButton == null)
        {
            mCloseButton = new FUIButton(Name + "CloseButton");
            // The collider is doubled in both directions, so the 40x40 button responds to a larger
            // touch area than its sprite.
            mCloseButton.SetColliderSizeScale(2.0f, 2.0f);
            mCloseButton.SetBackground("Close03.png");
            mCloseButton.HandleRelease += HandleCloseButton;
        }
        mCloseButton.AddSimpleConstraintX(40.0f, null, Sides.Right, Sides.Right, -28.0f, ScaleControls.Normal);
        mCloseButton.AddSimpleConstraintY(40.0f, null, Sides.Top, Sides.Top, -15.0f, ScaleControls.Normal);
        mTitleBackground.AddChild(mCloseButton);

        if(mBuildingTitlePanel == null)
        {
            mBuildingTitlePanel = new FNode("DialogAgeUpBuildingTitlePanel");
        }
        mBuildingTitlePanel.AddSimpleConstraintX(cEntryPanelSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Normal);
        // The offset of 560 (528 + 32) is the same height given to mEntryBackground, so this
        // 64-high strip lines up with the top of that background.
        mBuildingTitlePanel.AddSimpleConstraintY(64.0f, null, Sides.Bottom, Sides.Top, cEntryPanelSize.y + 32.0f, ScaleControls.Normal);

        if(mBuildingTitle == null)
        {
            mBuildingTitle = new FLabel("DimboBodyStroke", FLoc.GetString("Building.Picker.Title"));
            mBuildingTitle.PointSize = 42.0f;
            mBuildingTitle.Color = Color.white;
            mBuildingTitle.Justify(Sides.Center, Sides.Middle);
        }
        mBuildingTitle.AddSimpleConstraintX(cEntryPanelSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Normal);
        mBuildingTitle.AddSimpleConstraintY(64.0f, null, Sides.Middle, Sides.Middle, -2.0f, ScaleControls.Normal);
        mBuildingTitlePanel.AddChild(mBuildingTitle);

        if(mBuildingCloseButton == null)
        {
            mBuildingCloseButton = new FUIButton(Name + "CloseButton");
            mBuildingCloseButton.SetColliderSizeScale(2.0f, 2.0f);
            mBuildingCloseButton.SetBackground("Close03.png");
            mBuildingCloseButton.HandleRelease += HandleBuildingCloseButton;
        }
        mBuildingCloseButton.AddSimpleConstraintX(40.0f, null, Sides.Right, Sides.Right, -16.0f, ScaleControls.Normal);
        mBuildingCloseButton.AddSimpleConstraintY(40.0f, mBuildingTitle, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Normal);
        mBuildingTitlePanel.AddChild(mBuildingCloseButton);

        // Only one title panel is attached at a time. Building mode uses the strip with its own
        // close button, and every other mode uses the leaf-framed title. A change of Mode takes
        // effect at the next Layout.
        if(Mode == Modes.Building)
        {
            mDialog.RemoveChild(mTitlePanel);
            mDialog.AddChild(mBuildingTitlePanel);
        }
        else
        {
            mDialog.AddChild(mTitlePanel);
            mDialog.RemoveChild(mBuildingTitlePanel);
        }

        ResizeChildren();
    }

    /// <summary>
    /// The list is refilled each time the page reaches the stage, so any selection from an earlier
    /// showing is dropped before the dialog transitions in.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        ResizeChildren();
        FillEntries();

        TransitionIn(mDialog);
    }

    /// <summary>
    /// Returns without touching anything when there is no world. In Building mode with no Item, it
    /// returns after emptying the list.
    /// </summary>
    protected void FillEntries()
    {
        if(FApp.World == null)
        {
            return;
        }

        mEntries.Clear();

        mEntryList.RemoveItems();
        List<FItemType> types = new List<FItemType>();
        if(Mode == Modes.Building)
        {
            if(Item == null)
            {
                return;
            }
		    FApp.ItemTypeManager.GetDefaultTypes(Item.Type.IngameUpgradeType, types);
        }
        else
        {
            FApp.ItemTypeManager.GetDefaultTypes("TownItems", types);
        }
		// Outside Building mode, types that are not Placeable are skipped. In Building mode, types
		// with LockPoints above zero are skipped. For example, a placeable type with LockPoints 3
		// is listed in Normal mode but not in Building mode.
		for(int i = 0; i < types.Count; i++)
		{
            if(Mode != Modes.Building && !types[i].Placeable)
            {
                continue;
            }
            if(Mode == Modes.Building && types[i].LockPoints > 0)
            {
                continue;
            }
			FAgeUpEntry entry = new FAgeUpEntry();
			entry.Initialize(this, types[i]);
            entry.AddSimpleConstraintX(cEntrySize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Normal);
            entry.AddSimpleConstraintY(cEntrySize.y, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Normal);
            mEntryList.AddItem(entry);
			mEntries.Add(entry);
			entry.Collider.SetParentContainerCollider(mEntryList.GetCollider());
		}
        // After adding items, the rows are laid out again for the new count and the scroll
        // position returns to the start.
        mEntryList.LayoutRows(cScrollSize, cEntrySize, 2, true);
        mEntryList.HandleResize();
        mEntryList.SetScrollPosition(Vector2.zero);

        // The old entries were removed, so the selection is reset and the panel rebuilt into its
        // instruction state.
        mSelectedEntry = null;
        mSelectedItemType = null;
        FillSelectedItemPanel();
    }

    protected void HandleBackgroundTap(FUICollider collider, FTouch touch)
    {

    }

    /// <summary>
    /// When the scroll list reports a deselect, any popups on the HUD are cleared.
    /// </summary>
    protected void HandleDeselect()
    {
        FApp.HUD.ClearPopups();
    }

    /// <summary>
    /// Rebuilds the header from mSelectedItemType, mSelectedEntry and Mode. Most widgets are
    /// created once and then attached or detached as needed. The item visual is the exception: it
    /// is disposed and recreated on every call.
    /// </summary>
    public void FillSelectedItemPanel()
    {
        if(mSelectedItemBackground == null)
        {
            return;
        }

        Vector2 buffer = new Vector2(12.0f, 6.0f);

        if(mSelectedItemVisual != null)
        {
            // Tweens on the old visual are killed before it is disposed, so no running tween keeps
            // animating a disposed node.
            Go.killAllAbstractTweensWithTarget(mSelectedItemVisual);
            if(mSelectedItemVisual.OnStage)
            {
                mSelectedItemVisual.RemoveFromContainer();
            }
            mSelectedItemVisual.Dispose();
            mSelectedItemVisual = null;
        }

        if(mSelectedItemHolder == null)
        {
            mSelectedItemHolder = new FNode();
        }
        mSelectedItemHolder.AddSimpleConstraintX(cSelectedItemHolderSize.x, null, Sides.Right, Sides.Right, -buffer.x, ScaleControls.Normal);
        mSelectedItemHolder.AddSimpleConstraintY(cSelectedItemHolderSize.y, null, Sides.Top, Sides.Top, 0.0f, ScaleControls.Normal);
        mSelectedItemBackground.AddChild(mSelectedItemHolder);

        // With no selection, a placeholder sprite is centred in the holder. Otherwise the type's
        // own visual is pinned 12 below the top (buffer.y times 2).
        if(mSelectedItemType == null)
        {
            mSelectedItemVisual = new FSprite("AgeBarUnselected.png");
            mSelectedItemVisual.AddSimpleConstraintX(cSelectedItemVisualSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Normal);
            mSelectedItemVisual.AddSimpleConstraintY(cSelectedItemVisualSize.y, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Normal);
        }
        else
        {
            mSelectedItemVisual = mSelectedItemType.CreateVisual(null, cSelectedItemVisualSize);
            mSelectedItemVisual.AddSimpleConstraintX(cSelectedItemVisualSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Normal);
            mSelectedItemVisual.AddSimpleConstraintY(cSelectedItemVisualSize.y, null, Sides.Top, Sides.Top, -buffer.y * 2.0f, ScaleControls.Normal);
        }
        if(mSelectedItemVisual != null)
        {
            mSelectedItemHolder.AddChild(mSelectedItemVisual);
        }

        Vector2 resourceIconSize = new Vector2(48.0f, 48.0f);

        if(mSelectedItemCost == null)
        {
            mSelectedItemCost = new FUIVisualText("AgeUpPanelSelectedItemCost");
            mSelectedItemCost.SetTextColor(Color.white);
            mSelectedItemCost.JustifyText(resourceIconSize.x, resourceIconSize.y, Sides.Right, Sides.Right, 0.0f, Sides.Bottom, Sides.Bottom, 0.0f);
        }
        // A resourceType of -1 means there is no cost. It stays -1 when nothing is selected, which
        // keeps the cost badge hidden below.
        int resourceType = -1;
        int resourceAmount = 0;
        if(mSelectedItemType != null)
        {
            resourceType = mSelectedItemType.Cost.GetPrimaryResourceID();
            resourceAmount = mSelectedItemType.Cost.GetAmount(resourceType);
        }

        // The cost badge appears only outside Building mode and only when a primary resource
        // exists. In Building mode, the cost is shown on the buy button instead.
        if(resourceType >= 0
           && Mode != Modes.Building
           && mSelectedItemHolder != null)
        {
            mSelectedItemCost.SetSpriteResource(resourceType, true);
            mSelectedItemCost.SetText(resourceAmount.ToString(), FHUD.DefaultTitleFont, 28.0f);
            mSelectedItemCost.JustifyText(resourceIconSize.x, resourceIconSize.y, Sides.Right, Sides.Right, 0.0f, Sides.Bottom, Sides.Bottom, 0.0f);
            mSelectedItemCost.AddSimpleConstraintX(resourceIconSize.x, null, Sides.Right, Sides.Right, -28.0f, ScaleControls.Normal);
            mSelectedItemCost.AddSimpleConstraintY(resourceIconSize.y, null, Sides.Top, Sides.Top, -76, ScaleControls.Normal);
            mSelectedItemBackground.AddChild(mSelectedItemCost);
        }
        else
        {
            mSelectedItemBackground.RemoveChild(mSelectedItemCost);
        }

        // The select and buy buttons take the same spot at the bottom of the holder. The block
        // near the end of this method decides which one, if either, stays attached.
        if(mSelectedItemSelectButton == null)
        {
            mSelectedItemSelectButton = new FUIButton("AgeUpPanelSelectedItemSelectButton");
            mSelectedItemSelectButton.SetBackground("ButtonConfirm.png");
            mSelectedItemSelectButton.SetText(FLoc.GetString("SelectButton"), "DimboBodyStroke", 32.0f, float.MinValue);
            mSelectedItemSelectButton.HandleRelease += HandleSelectedItemButton;
        }
        mSelectedItemSelectButton.AddSimpleConstraintX(cSelectedItemHolderSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Normal);
        mSelectedItemSelectButton.AddSimpleConstraintY(64.0f, null, Sides.Bottom, Sides.Bottom, buffer.y, ScaleControls.Normal);
        mSelectedItemHolder.AddChild(mSelectedItemSelectButton);

        if(mSelectedItemBuyButton == null)
        {
            mSelectedItemBuyButton = new FUIButton("AgeUpPanelSelectedItemSelectButton");
            mSelectedItemBuyButton.SetBackground("ButtonConfirm.png");
            mSelectedItemBuyButton.HandleRelease += HandleSelectedItemButton;
        }
        mSelectedItemBuyButton.AddSimpleConstraintX(cSelectedItemHolderSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Normal);
        mSelectedItemBuyButton.AddSimpleConstraintY(64.0f, null, Sides.Bottom, Sides.Bottom, buffer.y, ScaleControls.Normal);
        mSelectedItemHolder.AddChild(mSelectedItemBuyButton);

        if(mSelectedItemInstructions == null)
        {
            mSelectedItemInstructions = new FLabel(FHUD.DefaultBodyFont, FLoc.GetString("UnitPickerAgeInstructions"));
            mSelectedItemInstructions.Color = FLoc.GetFontColor("PageAgeUp.SelectedItemInstructions", Color.FromHex("BD742A"));
            mSelectedItemInstructions.ClipAndWrap(true);
            // The instruction width is the header width less four buffers and the holder: 480 - 48
            // - 160 = 272.
            mSelectedItemInstructions.AddSimpleConstraintX(cSelectedItemHeaderSize.x - (buffer.x * 4.0f) - cSelectedItemHolderSize.x, null, Sides.Left, Sides.Left, buffer.x, ScaleControls.Normal);
            mSelectedItemInstructions.AddSimpleConstraintY(cSelectedItemHeaderSize.y - (buffer.y * 2.0f), null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Normal);
        }
        mSelectedItemInstructions.PointSize = cSelectedItemNamePointSize;
        mSelectedItemInstructions.ShrinkToFitContainer(true, cSelectedItemNamePointSize, 14.0f);
        // The text is chosen per mode. Teach and Done both take the fallback branch.
        if(Mode == Modes.Building)
        {
            mSelectedItemInstructions.Text = FLoc.GetString("Building.Picker.Instructions");
        }
        else if(Mode == Modes.Normal)
        {
            mSelectedItemInstructions.Text = FLoc.GetString("UnitPickerAgeInstructions");
        }
        else
        {
            mSelectedItemInstructions.Text = FLoc.GetString("UnitPickerAgeTeach");
        }

        if(mSelectedItemDataPanel == null)
        {
            mSelectedItemDataPanel = new FNode("AgeUpPanelSelectedItemData");
        }
        // The data panel is given the header width less two buffers and the holder: 480 - 24 - 160
        // = 296.
        mSelectedItemDataPanel.AddSimpleConstraintX(cSelectedItemHeaderSize.x - (buffer.x * 2.0f) - cSelectedItemHolderSize.x, null, Sides.Left, Sides.Left, buffer.x, ScaleControls.Normal);
        mSelectedItemDataPanel.AddSimpleConstraintY(cSelectedItemHeaderSize.y - (buffer.y * 2.0f), null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Normal);

        if(mSelectedItemBuyCostIcon == null)
        {
            mSelectedItemBuyCostIcon = new FSprite("IconCurrencyGold.png");
        }
        // The icon switches to the cost resource's icon. It keeps its current sprite when the
        // lookup returns null, for example while resourceType is still -1.
        if(mSelectedItemType != null)
        {
            FResourceType resource = FApp.ResourceManager.GetType(resourceType);
            if(resource != null)
            {
                mSelectedItemBuyCostIcon.SetSprite(resource.Icon);
            }
        }
        mSelectedItemBuyCostIcon.AddSimpleConstraintX(32.0f, null, Sides.Left, Sides.Left, 24.0f, ScaleControls.Normal);
        mSelectedItemBuyCostIcon.AddSimpleConstraintY(32.0f, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Normal);
        mSelectedItemBuyButton.AddChild(mSelectedItemBuyCostIcon);

        if(mSelectedItemBuyCost == null)
        {
            mSelectedItemBuyCost = new FLabel(FHUD.DefaultTitleFont, string.Empty);
            mSelectedItemBuyCost.PointSize = 32.0f;
            mSelectedItemBuyCost.Color = Color.white;
            mSelectedItemBuyCost.ShrinkToFitContainer(true, 48.0f, 14.0f);
            mSelectedItemBuyCost.Justify(Sides.Left, Sides.Middle);
        }
        if(mSelectedItemType != null)
        {
            mSelectedItemBuyCost.Text = resourceAmount.ToString();

            // A type the control player cannot train only greys the buy button; its handler still
            // fires. ForceSelection then relies on UpgradeTrainItem returning false to refuse the
            // upgrade.
            if(FApp.World != null
               && FApp.World.ControlPlayer != null
               && !FApp.World.ControlPlayer.CanTrain(mSelectedItemType))
            {
                mSelectedItemBuyButton.Color = Color.grey;
            }
            else
            {
                mSelectedItemBuyButton.Color = Color.white;
            }
        }
        mSelectedItemBuyCost.AddSimpleConstraintX(72.0f, mSelectedItemBuyCostIcon, Sides.Right, Sides.Left, 8.0f, ScaleControls.Normal);
        mSelectedItemBuyCost.AddSimpleConstraintY(48.0f, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Normal);
        mSelectedItemBuyButton.AddChild(mSelectedItemBuyCost);

        Vector2 statIconSize = new Vector2(64.0f, 64.0f);

        if(mSelectedItemHealth == null)
        {
            mSelectedItemHealth = new FUIVisualText("AgeUpPanelSelectedItemDamage");
            mSelectedItemHealth.SetVisualAsSprite("IconCurrencyLife.png");
            mSelectedItemHealth.SetTextColor(Color.white);
            mSelectedItemHealth.JustifyText(statIconSize.x, statIconSize.y, Sides.Right, Sides.Right, 0.0f, Sides.Bottom, Sides.Bottom, 0.0f);
        }
        // Health and damage are shown only for a selection. Damage is anchored to the right of
        // health with a 12 gap, and both sit on the panel's bottom edge.
        if(mSelectedItemType != null)
        {
            mSelectedItemHealth.SetText(mSelectedItemType.MaximumHitpoints.ToString(), FHUD.DefaultTitleFont, 28.0f);
            mSelectedItemHealth.JustifyText(statIconSize.x, statIconSize.y, Sides.Right, Sides.Right, 0.0f, Sides.Bottom, Sides.Bottom, 0.0f);
            mSelectedItemHealth.AddSimpleConstraintX(statIconSize.x, null, Sides.Left, Sides.Left, 48.0f, ScaleControls.Normal);
            mSelectedItemHealth.AddSimpleConstraintY(statIconSize.y, null, Sides.Bottom, Sides.Bottom, 0.0f, ScaleControls.Normal);
            mSelectedItemDataPanel.AddChild(mSelectedItemHealth);
        }
        else
        {
            mSelectedItemDataPanel.RemoveChild(mSelectedItemHealth);
        }

        if(mSelectedItemDamage == null)
        {
            mSelectedItemDamage = new FUIVisualText("AgeUpPanelSelectedItemDamage");
            mSelectedItemDamage.SetVisualAsSprite("UpgradeStrength.png");
            mSelectedItemDamage.SetTextColor(Color.white);
            mSelectedItemDamage.JustifyText(statIconSize.x, statIconSize.y, Sides.Right, Sides.Right, 0.0f, Sides.Bottom, Sides.Bottom, 0.0f);
        }
        if(mSelectedItemType != null)
        {
            mSelectedItemDamage.SetText(mSelectedItemType.GetDefaultDamageAmount().ToString(), FHUD.DefaultTitleFont, 28.0f);
            mSelectedItemDamage.JustifyText(statIconSize.x, statIconSize.y, Sides.Right, Sides.Right, 0.0f, Sides.Bottom, Sides.Bottom, 0.0f);
            mSelectedItemDamage.AddSimpleConstraintX(statIconSize.x, mSelectedItemHealth, Sides.Right, Sides.Left, buffer.x, ScaleControls.Normal);
            mSelectedItemDamage.AddSimpleConstraintY(statIconSize.y, null, Sides.Bottom, Sides.Bottom, 0.0f, ScaleControls.Normal);
            mSelectedItemDataPanel.AddChild(mSelectedItemDamage);
        }
        else
        {
            mSelectedItemDataPanel.RemoveChild(mSelectedItemDamage);
        }

        // The power icon's constraints are set once, at creation, 48 in from the left and just
        // below the top.
        if(mSelectedItemPower == null)
        {
            mSelectedItemPower = new FSprite("IconCurrencyPower.png");
            mSelectedItemPower.AddSimpleConstraintX(48.0f, null, Sides.Left, Sides.Left, 48.0f, ScaleControls.Normal);
            mSelectedItemPower.AddSimpleConstraintY(48.0f, null, Sides.Top, Sides.Top, -buffer.y, ScaleControls.Normal);
        }

        if(mSelectedItemPowerName == null)
        {
            mSelectedItemPowerName = new FLabel(FHUD.DefaultBodyFont, string.Empty);
            mSelectedItemPowerName.Color = FLoc.GetFontColor("PageAgeUp.SelectedItemPowerName", Color.FromHex("7B4700"));
            mSelectedItemPowerName.AddSimpleConstraintY(48.0f, null, Sides.Top, Sides.Top, -buffer.y, ScaleControls.Normal);
        }
        // In Building mode, the power name is centred across the 296-wide data area. In other
        // modes it is left-justified in a 200-wide box to the right of the power icon.
        if(Mode == Modes.Building)
        {
            mSelectedItemPowerName.Justify(Sides.Center, Sides.Middle);
            mSelectedItemPowerName.AddSimpleConstraintX(cSelectedItemHeaderSize.x - (buffer.x * 2.0f) - cSelectedItemHolderSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Normal);
        }
        else
        {
            mSelectedItemPowerName.Justify(Sides.Left, Sides.Middle);
            mSelectedItemPowerName.AddSimpleConstraintX(200.0f, mSelectedItemPower, Sides.Right, Sides.Left, buffer.x, ScaleControls.Normal);
        }

        if(mSelectedItemPowerDetails == null)
        {
            mSelectedItemPowerDetails = new FLabel(FHUD.DefaultBodyFont, string.Empty);
            mSelectedItemPowerDetails.Color = FLoc.GetFontColor("PageAgeUp.SelectedItemPowerDetails", Color.FromHex("BD742A"));
            mSelectedItemPowerDetails.ClipAndWrap(true);
            mSelectedItemPowerDetails.Justify(Sides.Center, Sides.Top);
            mSelectedItemPowerDetails.AddSimpleConstraintX(cSelectedItemHeaderSize.x - (buffer.x * 2.0f) - cSelectedItemHolderSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Normal);
            // The details box is twice the base point size high (32 * 2 = 64) and sits under the
            // power name.
            mSelectedItemPowerDetails.AddSimpleConstraintY(cSelectedItemNamePointSize * 2.0f, mSelectedItemPowerName, Sides.Bottom, Sides.Top, 0.0f, ScaleControls.Normal);
        }

        if(mSelectedItemType != null)
        {
            // The power icon is attached only when the type has a manual power. The name text is
            // attached regardless, built from the type's name; a type named "Archer" reads the key
            // "Power.ArcherManual.VisibleName".
            FPowerEntry powerEntry = mSelectedItemType.GetPower(FPowerEntry.Modes.Manual);
            if(powerEntry != null)
            {
                mSelectedItemDataPanel.AddChild(mSelectedItemPower);
            }
            else
            {
                mSelectedItemDataPanel.RemoveChild(mSelectedItemPower);
            }
            mSelectedItemPowerName.Text = FLoc.GetString("Power." + mSelectedItemType.Name + "Manual.VisibleName");
            mSelectedItemPowerName.PointSize = cSelectedItemNamePointSize;
            mSelectedItemPowerName.ShrinkToFitContainer(true, cSelectedItemNamePointSize, 14.0f);
            mSelectedItemDataPanel.AddChild(mSelectedItemPowerName);

            // When a passive power exists, its Amount and Frequency are passed as format arguments
            // to the details string. Otherwise the same key is read without arguments.
            powerEntry = mSelectedItemType.GetPower(FPowerEntry.Modes.Passive);
            if(powerEntry != null)
            {
                mSelectedItemPowerDetails.Text = FLoc.Format("Power." + mSelectedItemType.Name + "Manual.Details", new object[] {
                    powerEntry.Amount,
                    powerEntry.Frequency
                });
                mSelectedItemPowerDetails.PointSize = cSelectedItemNamePointSize - 6.0f;
                mSelectedItemPowerDetails.ShrinkToFitContainer(true, cSelectedItemNamePointSize - 6.0f, 14.0f);
                mSelectedItemDataPanel.AddChild(mSelectedItemPowerDetails);
            }
            else
            {
                mSelectedItemPowerDetails.Text = FLoc.GetString("Power." + mSelectedItemType.Name + "Manual.Details");
                mSelectedItemPowerDetails.PointSize = cSelectedItemNamePointSize - 6.0f;
                mSelectedItemPowerDetails.ShrinkToFitContainer(true, cSelectedItemNamePointSize - 6.0f, 14.0f);
                mSelectedItemDataPanel.AddChild(mSelectedItemPowerDetails);
            }
        }
        else
        {
            mSelectedItemDataPanel.RemoveChild(mSelectedItemPower);
            mSelectedItemDataPanel.RemoveChild(mSelectedItemPowerName);
            mSelectedItemDataPanel.RemoveChild(mSelectedItemPowerDetails);
        }

        if(mSelectedItemLockDetails == null)
        {
            mSelectedItemLockDetails = new FLabel(FHUD.DefaultBodyFont, string.Empty);
            mSelectedItemLockDetails.PointSize = 28.0f;
            mSelectedItemLockDetails.Color = Color.red;
            mSelectedItemLockDetails.ClipAndWrap(true);
            mSelectedItemLockDetails.Justify(Sides.Center, Sides.Middle);
            // The lock text sits 256 wide to the right of the damage stat and is centred on it
            // vertically. These constraints are set only when the label is created.
            mSelectedItemLockDetails.AddSimpleConstraintX(256.0f, mSelectedItemDamage, Sides.Right, Sides.Left, buffer.x, ScaleControls.Normal);
            mSelectedItemLockDetails.AddSimpleConstraintY(statIconSize.y, mSelectedItemDamage, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Normal);
        }

        // An unlocked entry gets the buy button in Building mode and the select button in other
        // modes, and its lock text is hidden. A locked entry gets neither button and shows the
        // lock text. With no entry or no type, both buttons are removed.
        if(mSelectedItemType != null && mSelectedEntry != null)
        {
            mSelectedItemLockDetails.Text = GetLockedString(mSelectedItemType, mSelectedEntry.ItemAge, mSelectedEntry.Mode);
            if(mSelectedEntry.Mode == FAgeUpEntry.Modes.Unlocked)
            {
                if(Mode == Modes.Building)
                {
                    mSelectedItemHolder.RemoveChild(mSelectedItemSelectButton);
                    mSelectedItemHolder.AddChild(mSelectedItemBuyButton);
                }
                else
                {
                    mSelectedItemHolder.AddChild(mSelectedItemSelectButton);
                    mSelectedItemHolder.RemoveChild(mSelectedItemBuyButton);
                }
                mSelectedItemDataPanel.RemoveChild(mSelectedItemLockDetails);
            }
            else
            {
                mSelectedItemHolder.RemoveChild(mSelectedItemSelectButton);
                mSelectedItemHolder.RemoveChild(mSelectedItemBuyButton);
                mSelectedItemDataPanel.AddChild(mSelectedItemLockDetails);
            }
        }
        else
        {
            mSelectedItemHolder.RemoveChild(mSelectedItemSelectButton);
            mSelectedItemHolder.RemoveChild(mSelectedItemBuyButton);
        }

        // The instructions and the data panel never share the header. One is attached and the
        // other removed, according to whether a type is selected.
        if(mSelectedItemType == null)
        {
            mSelectedItemBackground.AddChild(mSelectedItemInstructions);
            mSelectedItemBackground.RemoveChild(mSelectedItemDataPanel);
        }
        else
        {
            mSelectedItemBackground.RemoveChild(mSelectedItemInstructions);
            mSelectedItemBackground.AddChild(mSelectedItemDataPanel);
        }

        ResizeChildren();
    }

    /// <summary>
    /// Unselects the entry and forgets the type, but does not rebuild the panel. The header keeps
    /// showing the old details until FillSelectedItemPanel is called.
    /// </summary>
    public void ClearItem()
    {
        if(mSelectedEntry != null)
        {
            mSelectedEntry.Unselect();
            mSelectedEntry = null;
        }
        mSelectedEntry = null;
        mSelectedItemType = null;
    }

    /// <summary>
    /// Choosing the entry that is already selected does nothing, so the panel is not rebuilt.
    /// Otherwise the previous entry's Unselect is called before the new entry and type are stored
    /// and the panel is refilled.
    /// </summary>
    public void SelectItem(FAgeUpEntry entry, FItemType it)
    {
        if(mSelectedEntry == entry)
        {
            return;
        }
        if(mSelectedEntry != null)
        {
            mSelectedEntry.Unselect();
            mSelectedEntry = null;
        }
        mSelectedEntry = entry;
        mSelectedItemType = it;
        FillSelectedItemPanel();
    }

    /// <summary>
    /// In Building mode, both Item and a type are needed. A failed UpgradeTrainItem plays the fail
    /// sound and keeps the dialog open. In other modes, both Age and a type are needed. If either
    /// value is missing, nothing happens, not even a sound.
    /// </summary>
    public void ForceSelection()
    {
        if(FApp.World == null)
        {
            return;
        }

        if(Mode == Modes.Building)
        {
            if(Item != null && mSelectedItemType != null)
            {
                if(!FApp.World.UpgradeTrainItem(Item, mSelectedItemType))
                {
                    FApp.SoundManager.PlaySoundSet("UIFail");
                    return;
                }
                FApp.SoundManager.PlaySoundSet("UIButton");
                FApp.World.ClearAllSelection(true);
                TransitionOut(mDialog);
            }
        }
        else
        {
            if(Age != null && mSelectedItemType != null)
            {
                FApp.SoundManager.PlaySoundSet("UIButton");
                // Assigns the chosen type to the age through the game page, notifies the control
                // player that the dialog is closing, then animates out.
                FApp.HUD.PageGame.SetTeamMember(Age, mSelectedItemType);
                FApp.World.ControlPlayer.NotifyAgeUpDialogClosed();
                TransitionOut(mDialog);
            }
        }
    }

    protected void HandleSelectedItemButton(FUIButton button, FTouch touch)
    {
        ForceSelection();
    }

    /// <summary>
    /// The title close button notifies the control player of the closing. The building close button
    /// instead clears the world's selection.
    /// </summary>
    protected void HandleCloseButton(FUIButton button, FTouch touch)
    {
        if(FApp.World == null)
        {
            return;
        }

        FApp.SoundManager.PlaySoundSet("UIMenuDrop");
        FApp.World.ControlPlayer.NotifyAgeUpDialogClosed();
        TransitionOut(mDialog);
    }

    protected void HandleBuildingCloseButton(FUIButton button, FTouch touch)
    {
        if(FApp.World == null)
        {
            return;
        }

        FApp.SoundManager.PlaySoundSet("UIMenuDrop");
        FApp.World.ClearAllSelection(true);
        TransitionOut(mDialog);
    }

    /// <summary>
    /// The back key follows whichever close button matches the mode. It returns true in every case,
    /// including when there is no world and nothing else is done.
    /// </summary>
    public override bool HandleAndroidBackButton()
    {
        if(FApp.World == null)
        {
            return true;
        }

        if(Mode == Modes.Building)
        {
            FApp.World.ClearAllSelection(true);
        }
        else
        {
            FApp.World.ControlPlayer.NotifyAgeUpDialogClosed();
        }
        TransitionOut(mDialog);
        return true;
    }

    /// <summary>
    /// Maps a lock mode to its display text. Unlocked, or any mode not listed, gives an empty
    /// string, as does a null type.
    /// </summary>
    public string GetLockedString(FItemType it, FAge age, FAgeUpEntry.Modes mode)
    {
        if(it == null)
        {
            return string.Empty;
        }

        if(mode == FAgeUpEntry.Modes.LockedLocked)
        {
            // When no campaign level unlocks the type, a generic message is used. Otherwise the
            // text is formatted with the level's ID plus 2.
            FCampaignLevel level = FApp.CampaignManager.GetLevelThatUnlocks(it);
            if(level == null)
            {
                return FLoc.GetString("ItemType.DetailTextLocked");
            }
            return FLoc.Format("ItemType.DetailTextLockedLevel", level.ID + 2);
        }
        else if(mode == FAgeUpEntry.Modes.LockedTeamMember)
        {
            return FLoc.GetString("ItemType.DetailTextTeamMemberLocked");
        }
        else if(mode == FAgeUpEntry.Modes.LockedAge)
        {
            // Names the required age when one is given, and falls back to a generic age message
            // when it is null.
            if(age == null)
            {
                return FLoc.GetString("ItemType.DetailTextAgeLocked");
            }
            return FLoc.Format("ItemType.DetailTextAgeLockedAge", age.VisibleName);
        }
        else if(mode == FAgeUpEntry.Modes.LockedForbidden)
        {
            return FLoc.GetString("ItemType.DetailTextForbiddenLocked");
        }

        return string.Empty;
    }
}
