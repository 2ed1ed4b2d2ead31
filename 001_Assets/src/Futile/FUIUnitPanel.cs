/*
 * Builds and drives an in-game HUD bar: a row of per-age unit entries, plus a consumables panel
 * that slides between a closed (in) and an open (out) position. LayoutHorizontal creates the child
 * nodes once and reapplies their size constraints on every call. It then records the panel's in
 * and out positions, which HandleResize later uses to snap the panel into place. Taps on the
 * activator, the scroll bar, the panel collider and the add buttons all route into
 * OpenConsumables, CloseConsumables and ToggleConsumableEntry. Those methods share the
 * mConsumablePanelIn flag and the parallel consumable lists. The wildcard teaching states of the
 * game page override the normal open and close rules throughout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns every child node it lays out. The four consumable lists are parallel, so index i in each
/// refers to the same consumable.
/// </summary>
public class FUIUnitPanel : FNode {
    protected FNode.LayoutStyles mLayoutStyle; // the style which we are currently layed out
    /// <summary>
    /// Starting size before any layout: (384 + 6*4, 120) = (408, 120). LayoutHorizontal recomputes
    /// it from the world's age count.
    /// </summary>
    protected Vector2 mHorizontalSize = new Vector2(((float) (384 + FUIUnitPanel.cEntrySpacing * 4)), 120f); // the size of the outline
    protected FUICollider mCollider; // Receives touches to move the map around
    protected FUICollider mTeachingColliderUnits;
    protected FUICollider mTeachingColliderConsumables;
    protected FSlicedSprite mBackground;
    protected List<FUIUnitPanelEntry> mEntries; // display entries inside the bar

    // Consumables
    protected FNode mConsumablePanel;
    protected FSlicedSprite mConsumablePanelBackground;
    protected FUICollider mConsumablePanelCollider;
    protected Vector2 mConsumablePanelSize = Vector2.zero;
    protected FUIVisualText mConsumableActivator;
    protected List<FSlicedSprite> mConsumableButtonBGs;
    protected List<FUIButton> mConsumableAddButtons;
    protected List<FUIVisualText> mConsumableButtons;
    protected FUIButton mConsumablePanelDownBar;
    protected FSprite mConsumablePanelDownSprite;
    /// <summary>
    /// Position the panel rests at when closed. It is read back from the panel right after the
    /// resize pass in LayoutHorizontal.
    /// </summary>
    protected Vector2 mConsumablePanelInPosition = Vector2.zero;
    /// <summary>
    /// Open position, equal to the in position plus the scaled out offset.
    /// </summary>
    protected Vector2 mConsumablePanelOutPosition = Vector2.zero;
    protected List<FUIConsumableEntry> mConsumableEntries;
    /// <summary>
    /// True means the panel is closed (in); false means it is open (out). Every toggle handler
    /// reads this flag to choose between opening and closing.
    /// </summary>
    protected bool mConsumablePanelIn = true;
    /// <summary>
    /// Background node of the button whose proto is named "Wildcard". It is found during layout and
    /// reparented into the panel during the teaching flow.
    /// </summary>
    protected FNode mWildcardNode;

    // LAYOUT
    public static int cAgeSelectReminderInterval = 3;        // Number of turns to wait to remind users they can select their age
    /// <summary>
    /// Size factor applied to consumable widgets on widescreen, whatever the layout style.
    /// </summary>
    public static float cConsumableMultiplier = 1.2f;
    /// <summary>
    /// Widescreen factor for the bar in every style except Vertical, which takes
    /// FPageGame.cWidescreenUpScale instead.
    /// </summary>
    public static float cUnitPanelWidescreenUpscale = 1.6f;
    public static float cAddButSize = 36;
    public static int cEntrySpacing = 6;
    /// <summary>
    /// Fixed count of unit entries. StartGame only proceeds when the age manager reports exactly
    /// this many ages.
    /// </summary>
    public static int cNumberEntries = 4;
    public static Vector2 cEntryHorizontalOffset = new Vector2(0f, 16);
    public static Vector2 cEntryHorizontalSize = new Vector2(96f, 96f);
    public static Vector2 cAgeSpriteHorizontalSize = new Vector2(80f, 46f);
    public static Vector2 cAgeSpriteHorizontalSize2 = new Vector2(80f, 52f);
    public static Vector2 cEntryHorizontalAgeOffset = new Vector2(0f, -4);
    public static Vector2 cEntryHorizontalAgeSize = new Vector2(72f, 72f);
    public static Vector2 cEntryHorizontalUnitOffset = new Vector2(-2f, 0f);
    public static Vector2 cEntryUnitSize = new Vector2(82f, 82f);                    // Dimensions of the unit icon
    public static Vector2 cEntryResourceIconSize = new Vector2(40f, 40f);
    public static Vector2 cConsumableButtonSize = new Vector2(72f, 72f);             // Dimensions of the consumable button
    public static Vector2 cConsumableEntrySize = new Vector2(72f, 72f);
    public static Vector2 cConsumableEntryVisualSize = new Vector2(72, 72f);
    public static Vector2 cConsumableEntryBuffer = new Vector2(0f, 0f);
    public static float cConsumableEntryCountPointSize = 36;
    public static Vector2 cConsumablePanelHorizontalOutOffset = new Vector2(0, 338f);     // Where to move the consumables panel horizontally
    public static Vector2 cConsumableEntryEntrySize = new Vector2(440f, 82f); // The size of the thing that gets used.
    /// <summary>
    /// Data value that marks the activator button. HandleConsumableButton uses it to tell the
    /// activator apart from the per-consumable buttons, whose data values run 0, 1, 2 and so on, so
    /// it must stay above the number of shown consumables.
    /// </summary>
    public static int cConsumableMenuButtonDataValue = 999;

    /// <summary>
    /// False while a layout is in progress. HandleResize only snaps the panel to its in or out
    /// position once this is true.
    /// </summary>
    protected bool PanelPositionsSet {
        get;
        set;
    }

    public FNode.LayoutStyles LayoutStyle {
        get { return mLayoutStyle; }
    }

    public Vector2 HorizontalSize {
        get { return mHorizontalSize; }
    }

    /// <summary>
    /// Returns the activator only after at least one per-consumable button has been built;
    /// otherwise returns null.
    /// </summary>
    public FUIVisualText ConsumableButton {
        get {
            if (mConsumableActivator != null && mConsumableButtons.Count > 0) {
                return mConsumableActivator;
            }
            return null;
        }
    }

    public bool ConsumablePanelClosed {
        get { return mConsumablePanelIn; }
    }

    public bool ConsumablePanelOpen {
        get { return !mConsumablePanelIn; }
    }

    public FUIUnitPanel() : base("UIUnitPanel") {
        PanelPositionsSet = false;
    }

    // UIBAR --------------------------------------------------------------------------------------------------------

    public void Layout(LayoutStyles style) {
        // LayoutHorizontal overwrites mLayoutStyle with Horizontal, so the stored style is always
        // Horizontal after this call. The passed style still picks the widescreen scale and
        // decides whether the panel starts open.
        mLayoutStyle = style;
        LayoutHorizontal(style);
    }

    public void LayoutHorizontal(LayoutStyles style) {
        // Cleared first so the HandleResize call part-way through this method does not snap the
        // panel to positions from a previous layout.
        PanelPositionsSet = false;
        mLayoutStyle = FNode.LayoutStyles.Horizontal;
        if (FApp.World == null) {
            return;
        }
        // AgeLimit is treated as the highest age index, inclusive, so a limit of 3 gives 4 slots.
        // This matches the i <= AgeLimit test in SyncAge.
        int ageCount = FApp.World.AgeLimit + 1;

        float widescreenUpScale = 1f;
        float widescreenConsUpScale = 1f;
        if (Futile.Screen.IsWidescreen()) {
            if (style == FNode.LayoutStyles.Vertical) {
                widescreenUpScale = FPageGame.cWidescreenUpScale;
            } else {
                widescreenUpScale = cUnitPanelWidescreenUpscale;
            }
            widescreenConsUpScale = cConsumableMultiplier;
        }

        // Example with 4 ages on a non-widescreen screen: width = 96*4 + 6*4 + 72 + 24 = 504 and
        // height = 72. On widescreen in Horizontal style both are multiplied by 1.6, giving
        // (806.4, 115.2).
        mHorizontalSize = new Vector2((cEntryHorizontalSize.x * ageCount + cEntrySpacing * ageCount + cConsumableButtonSize.x + 24) * widescreenUpScale, 72f * widescreenUpScale);
        AddSimpleConstraintX(mHorizontalSize.x, null, Sides.Center, Sides.Center);
        AddSimpleConstraintY(mHorizontalSize.y, null, Sides.Top, Sides.Top);

        // Each child is created only on the first layout. Its constraints are reapplied on every
        // layout, so repeated calls reuse the same nodes at the new sizes.
        if (mCollider == null) {
            mCollider = new FUICollider("UIUnitPanelCollider", false);
        }
        mCollider.AddSimpleConstraintX(mHorizontalSize.x, null, Sides.Center, Sides.Center);
        mCollider.AddSimpleConstraintY(mHorizontalSize.y, null, Sides.Top, Sides.Top);
        mCollider.SetSize(Mathf.FloorToInt(mHorizontalSize.x), Mathf.FloorToInt(mHorizontalSize.y));
        AddChild(mCollider);

        if (mTeachingColliderUnits == null) {
            mTeachingColliderUnits = new FUICollider("UIUnitPanelTeachingColliderUnits");
            mTeachingColliderUnits.SignalPress += HandleTeachingPanelCollider;
        }
        // The units teaching collider is 10 units larger than the bar on each axis so it fully
        // covers the bar.
        mTeachingColliderUnits.AddSimpleConstraintX(mHorizontalSize.x + 10, null, Sides.Center, Sides.Center);
        mTeachingColliderUnits.AddSimpleConstraintY(mHorizontalSize.y + 10, null, Sides.Top, Sides.Top);
        mTeachingColliderUnits.SetSize(Mathf.FloorToInt(mHorizontalSize.x + 10), Mathf.FloorToInt(mHorizontalSize.y + 10));
        // Attached here only while some teaching state is active.
        // CheckForTeachingWildcardColliders later adds or removes it based on the TeachingWildcard
        // flag.
        if (FApp.HUD.PageGame.TeachingWildcardState != FWildcardTeachingStates.NotTeaching) {
            AddChild(mTeachingColliderUnits);
        }

        if (mBackground == null) {
            mBackground = new FSlicedSprite("HudPanel.png", -1f);
            mBackground.ScaleX = -1;
            mBackground.Rotation = 0f;
        }
        mBackground.AddSimpleConstraintX(mHorizontalSize.x + 48f, null, Sides.Center, Sides.Center);
        mBackground.AddSimpleConstraintY(mHorizontalSize.y, null, Sides.Top, Sides.Top);
        AddChild(mBackground);

        // Entries are built once, cNumberEntries of them, and never rebuilt when the age count
        // changes.
        if (mEntries == null) {
            mEntries = new List<FUIUnitPanelEntry>();
            for (int i = 0; i < cNumberEntries; i++) {
                FUIUnitPanelEntry entry = new FUIUnitPanelEntry();
                entry.Initialize(this);
                mEntries.Add(entry);
            }
        }

        float compensation = 0f;
        if (Futile.Screen.IsWidescreen()) {
            compensation = 20f;
        }
        FNode prev = null;
        // Lays the entries out left to right. The first is anchored to the bar's left edge, past
        // the activator area, and each later entry is anchored to the right of the one before.
        for (int i = 0; i < mEntries.Count; i++) {
            FUIUnitPanelEntry entry = mEntries[i];
            entry.LayoutHorizontal();
            AddChild(entry);
            if (prev == null) {
                // Left inset: 6/2 uses integer division and gives 3, so the inset is 3 + 6 + 72 -
                // 8 = 73, or 93 on widescreen with the 20 compensation.
                entry.AddSimpleConstraintX(cEntryHorizontalSize.x * widescreenUpScale, null, Sides.Left, Sides.Left, cEntrySpacing / 2 + cEntrySpacing + cConsumableButtonSize.x - 8f + compensation);
            } else {
                entry.AddSimpleConstraintX(cEntryHorizontalSize.x * widescreenUpScale, prev, Sides.Right, Sides.Left, cEntrySpacing + cEntryHorizontalOffset.x);
            }
            entry.AddSimpleConstraintY(cEntryHorizontalSize.y, null, Sides.Top, Sides.Top, cEntryHorizontalOffset.y);
            prev = entry;
        }

        int consumablesCount = FApp.ConsumableManager.NumberConsumableProtos;
        // Example on non-widescreen: (72*1 + 0, 430*1) = (72, 430). The height takes the bar's
        // scale, which depends on style, while the width takes the consumable scale.
        mConsumablePanelSize = new Vector2(cConsumableEntrySize.x * widescreenConsUpScale + cConsumableEntryBuffer.x, 430f * widescreenUpScale);
        if (mConsumablePanel == null) {
            mConsumablePanel = new FNode("DialogConsumables");
        }
        mConsumablePanel.AddSimpleConstraintX(mConsumablePanelSize.x, null, Sides.Left, Sides.Left, 2);    // Compensate for some odd pixel alignment issues
        mConsumablePanel.AddSimpleConstraintY(mConsumablePanelSize.y, null, Sides.Bottom, Sides.Bottom, 16);
        AddChild(mConsumablePanel);

        if (mConsumablePanelBackground == null) {
            mConsumablePanelBackground = new FSlicedSprite("ButtonInternal.png", -1f);
            mConsumablePanelBackground.Color = FUtil.FromHex(Color, "0000006F");
        }
        mConsumablePanelBackground.AddSimpleConstraintX(mConsumablePanelSize.x, null, Sides.Center, Sides.Center);
        mConsumablePanelBackground.AddSimpleConstraintY(mConsumablePanelSize.y, null, Sides.Top, Sides.Top);
        mConsumablePanel.AddChild(mConsumablePanelBackground);

        if (mTeachingColliderConsumables == null) {
            mTeachingColliderConsumables = new FUICollider("UIUnitPanelTeachingColliderConsumables");
            mTeachingColliderConsumables.SignalPress += HandleTeachingPanelCollider;
        }
        // The consumables teaching collider is 15 wider and 60 taller than the panel. It is only
        // parented into the panel by CheckForTeachingWildcardColliders.
        Vector2 teachingConsumableColliderSize = new Vector2(mConsumablePanelSize.x + 15, mConsumablePanelSize.y + 60f);
        mTeachingColliderConsumables.AddSimpleConstraintX(teachingConsumableColliderSize.x, null, Sides.Center, Sides.Center);
        mTeachingColliderConsumables.AddSimpleConstraintY(teachingConsumableColliderSize.y, null, Sides.Top, Sides.Top);
        mTeachingColliderConsumables.SetSize(Mathf.FloorToInt(teachingConsumableColliderSize.x), Mathf.FloorToInt(teachingConsumableColliderSize.y));

        if (mConsumablePanelCollider == null) {
            mConsumablePanelCollider = new FUICollider("ColliderConsumablePanel", false);
            mConsumablePanelCollider.SignalPress += HandleConsumablePanelCollider;
        }
        mConsumablePanelCollider.AddSimpleConstraintX(mConsumablePanelSize.x, null, Sides.Center, Sides.Center);
        mConsumablePanelCollider.AddSimpleConstraintY(mConsumablePanelSize.y, null, Sides.Top, Sides.Top);
        mConsumablePanel.AddChild(mConsumablePanelCollider);

        // The activator is set up once. Its data value is the reserved menu value, and it shares
        // HandleConsumableButton with the per-consumable buttons.
        if (mConsumableActivator == null) {
            mConsumableActivator = new FUIVisualText("ConsumableActivator");
            mConsumableActivator.SetVisualAsSprite("ConsumableIcon.png");
            mConsumableActivator.Data = cConsumableMenuButtonDataValue;
            mConsumableActivator.SetText(FApp.PlayerData.GetTotalConsumableAmount(false).ToString(), "DimboBodyStroke", 28f);
            mConsumableActivator.JustifyText((cConsumableButtonSize.x) * widescreenConsUpScale, (cConsumableButtonSize.y) * widescreenConsUpScale,
                Sides.Center, Sides.Center, 0, Sides.Middle, Sides.Middle, 6);
            mConsumableActivator.AddCollider();
            mConsumableActivator.HandleRelease += HandleConsumableButton;
        }
        mConsumableActivator.AddSimpleConstraintX((cConsumableButtonSize.x) * widescreenConsUpScale, null, Sides.Left, Sides.Left, 4);
        mConsumableActivator.AddSimpleConstraintY((cConsumableButtonSize.x) * widescreenConsUpScale, null, Sides.Middle, Sides.Middle, 4);
        AddChild(mConsumableActivator);

        if (mConsumableButtonBGs == null) {
            mConsumableButtonBGs = new List<FSlicedSprite>();
        }
        if (mConsumableButtons == null) {
            mConsumableButtons = new List<FUIVisualText>();
        }
        if (mConsumableEntries == null) {
            mConsumableEntries = new List<FUIConsumableEntry>();
        }
        if (mConsumableAddButtons == null) {
            mConsumableAddButtons = new List<FUIButton>();
        }
        // Create buttons for each of the consumables
        if (mConsumableButtons.Count != consumablesCount) {
            // Detaches the old widgets from their parents before the lists are cleared, so no
            // stale node stays on screen.
            for (int i = 0; i < mConsumableButtonBGs.Count; i++) {
                mConsumableButtonBGs[i].RemoveFromContainer();
            }

            for (int i = 0; i < mConsumableButtons.Count; i++) {
                mConsumableButtons[i].RemoveFromContainer();
            }

            for (int i = 0; i < mConsumableAddButtons.Count; i++) {
                mConsumableAddButtons[i].RemoveFromContainer();
            }

            for (int i = 0; i < mConsumableEntries.Count; i++) {
                mConsumableEntries[i].RemoveFromContainer();
            }

            mConsumableButtonBGs.Clear();
            mConsumableButtons.Clear();
            mConsumableAddButtons.Clear();
            mConsumableEntries.Clear();

            // Counts only the consumables actually shown. It becomes each widget's data value,
            // which therefore doubles as its index into the parallel lists used by
            // ToggleConsumableEntry.
            int currentDataValue = 0;
            for (int i = 0; i < FApp.ConsumableManager.NumberConsumableProtos; i++) {
                FConsumableProto protoConsumable = FApp.ConsumableManager.GetConsumableProto(i);
                if (protoConsumable == null) {
                    continue;
                }
                if (!protoConsumable.ShowInGame) {
                    continue;
                }
                FSlicedSprite bg = new FSlicedSprite("ConsumableButtonBG", "ButtonConfirm.png", -1f);
                mConsumableButtonBGs.Add(bg);
                FUIVisualText but = new FUIVisualText("ConsumableButton" + currentDataValue);
                but.Data = currentDataValue;
                but.SetVisual(protoConsumable.VisualDefinition);
                // Add a button
                FUIButton butAddButton = new FUIButton("ConsumableAddButton");
                butAddButton.SetBackground("AddButton.png");
                butAddButton.HandleRelease += HandleAddBut;
                butAddButton.Data = currentDataValue;
                mConsumableAddButtons.Add(butAddButton);

                int currentConsAmount = FApp.PlayerData.GetConsumableAmount(protoConsumable.Name);
                // Counts above 99 show a localized string at a smaller point size (24) instead of
                // the number.
                if (currentConsAmount > 99) {
                    but.SetText(FLoc.GetString("AmountOneHundredOrMore"), "DimboBodyStroke", 24f);
                } else {
                    but.SetText(currentConsAmount.ToString(), "DimboBodyStroke", 28f);
                }
                but.JustifyText(cConsumableEntrySize.x * widescreenUpScale, cConsumableEntrySize.y * widescreenUpScale,
                    Sides.Right, Sides.Right, 2, Sides.Middle, Sides.Middle, -4);
                but.AddCollider();
                but.HandleRelease += HandleConsumableButton;
                mConsumableButtons.Add(but);

                // Each entry gets the same data value as its button, which is how
                // GetProtoFromButtonData maps a button back to its proto.
                FUIConsumableEntry entry = new FUIConsumableEntry(currentDataValue);
                entry.Initialize(this, mConsumablePanel, protoConsumable);
                mConsumableEntries.Add(entry);
                currentDataValue++;     // Only increment the data value if this one actually gets displayed, this is designed for allowing less than the full amount of items to be displayed.
            }
        }
        float buttonSize = cConsumableButtonSize.y;
        float entrySize = cConsumableEntrySize.y;
        if (Futile.Screen.IsWidescreen()) {
            buttonSize *= cConsumableMultiplier;
            entrySize *= cConsumableMultiplier;
        }
        float offset = 0;
        float spriteShrink = 0.7f;
        mWildcardNode = null;
        for (int i = 0; i < mConsumableButtons.Count; i++) {
            // Vertical offset of row i. Non-widescreen, with button and entry heights of 72 and a
            // buffer of 0: i=0 gives -(72 - 72 + 24) = -24, i=1 gives -96, i=2 gives -168, so rows
            // are spaced one entry height apart.
            offset = -(cConsumableEntryBuffer.y + buttonSize + (entrySize + cConsumableEntryBuffer.y) * (i-1) + 24);
            mConsumableButtonBGs[i].AddSimpleConstraintX(cConsumableEntrySize.x * widescreenConsUpScale, null, Sides.Center, Sides.Center);
            mConsumableButtonBGs[i].AddSimpleConstraintY(cConsumableEntrySize.y * widescreenConsUpScale, null, Sides.Bottom, Sides.Bottom, offset);
            mConsumablePanel.AddChild(mConsumableButtonBGs[i]);

            // The icon is sized to 70% of its background, for example 72*0.7 = 50.4.
            mConsumableButtons[i].AddSimpleConstraintX((cConsumableEntrySize.x) * widescreenConsUpScale * spriteShrink, null, Sides.Center, Sides.Center);
            mConsumableButtons[i].AddSimpleConstraintY((cConsumableEntrySize.y) * widescreenConsUpScale * spriteShrink, null, Sides.Top, Sides.Top);
            mConsumableButtons[i].ColliderScalar = 1.3f;
            mConsumableButtonBGs[i].AddChild(mConsumableButtons[i]);

            int currentConsAmount = 0;
            FConsumableProto protoConsumable = GetProtoFromButtonData(mConsumableButtons[i].Data);
            if (protoConsumable != null) {
                currentConsAmount = FApp.PlayerData.GetConsumableAmount(protoConsumable.Name);
            }

            mConsumableAddButtons[i].AddSimpleConstraintX(cAddButSize, null, Sides.Right, Sides.Center, 0);
            mConsumableAddButtons[i].AddSimpleConstraintY(cAddButSize, null, Sides.Middle, Sides.Middle, -1);
            // The add button is only attached while the player holds none of that consumable;
            // UpdateConsumableInventory keeps this in sync later.
            if (currentConsAmount > 0) {
                mConsumableButtonBGs[i].RemoveChild(mConsumableAddButtons[i]);
            } else {
                mConsumableButtonBGs[i].AddChild(mConsumableAddButtons[i]);
            }
            if (protoConsumable.Name == "Wildcard") {
                mWildcardNode = mConsumableButtonBGs[i];
            }

            // Re-initialized on every layout with its existing proto, so the entry picks up the
            // current panel.
            mConsumableEntries[i].Initialize(this, mConsumablePanel, mConsumableEntries[i].ConsumableProto);
            mConsumableEntries[i].AddSimpleConstraintX(cConsumableEntryEntrySize.x * widescreenConsUpScale, mConsumableButtonBGs[i], Sides.Right, Sides.Left, -12);
            mConsumableEntries[i].AddSimpleConstraintY(entrySize, mConsumableButtonBGs[i], Sides.Top, Sides.Top);
            mConsumableEntries[i].Alpha = 0f;
            mConsumablePanel.AddChild(mConsumableEntries[i]);
            // Moved below its siblings in the panel so the entry's own graphics stay under the
            // button rows.
            mConsumableEntries[i].MoveToBottom();
        }

        float consBarSize = 32;
        if (mConsumablePanelDownBar == null) {
            mConsumablePanelDownBar = new FUIButton("ConsumableScroll");
            mConsumablePanelDownBar.SetBackground("ConsumableScroll.png", mConsumablePanelSize.x + 6, consBarSize * widescreenUpScale);
            mConsumablePanelDownBar.HandleRelease += HandleConsumablesBar;
        }
        mConsumablePanelDownBar.AddSimpleConstraintX(mConsumablePanelSize.x + 6, null, Sides.Center, Sides.Center);
        mConsumablePanelDownBar.AddSimpleConstraintY(consBarSize * widescreenUpScale, null, Sides.Bottom, Sides.Top, 3);
        mConsumablePanel.AddChild(mConsumablePanelDownBar);

        if(mConsumablePanelDownSprite == null) {
            mConsumablePanelDownSprite = new FSprite("ConsumableScrollCircle.png");
        }
        mConsumablePanelDownSprite.AddSimpleConstraintX(consBarSize * widescreenUpScale, null, Sides.Center, Sides.Center);
        mConsumablePanelDownSprite.AddSimpleConstraintY(consBarSize * widescreenUpScale, null, Sides.Top, Sides.Top);
        // Rotation 180 with ScaleX -1 is the closed look of the scroll circle. OpenConsumables
        // flips it to 0 and 1, and CloseConsumables restores it.
        mConsumablePanelDownSprite.Rotation = 180;              // Need to ensure we have it facing down at beginning
        mConsumablePanelDownSprite.ScaleX = -1;                 // This needs to be true as well
        mConsumablePanelDownBar.AddChild(mConsumablePanelDownSprite);

        // PanelPositionsSet is still false here, so only the base resize runs. The in position is
        // then read from the panel as it stands after that pass.
        HandleResize();

        mConsumablePanelInPosition = mConsumablePanel.Position;
        // Example on widescreen: (0, 338) * 1.2 = (0, 405.6) added to the in position.
        Vector2 consumablePanelOutOffset = new Vector2(cConsumablePanelHorizontalOutOffset.x * widescreenConsUpScale, cConsumablePanelHorizontalOutOffset.y * widescreenConsUpScale);
        mConsumablePanelOutPosition = mConsumablePanelInPosition + consumablePanelOutOffset;
        PanelPositionsSet = true;

        // Read the total from the player profile
        UpdateConsumableInventory();

        CheckForTeachingWildcardColliders();

        // When we have done a layout, ensure that we are in our switch so that the animations are appropriate.
        if (!FApp.HUD.PageGame.TeachingWildcard) {
            mConsumablePanelIn = true;
            CloseAllConsumableEntries(true);                        // This is for the opening animation
            for (int i = 0; i < mConsumableButtons.Count; i++) {
                mConsumableButtonBGs[i].Visible = false;
            }

            if (FApp.World != null && !FApp.World.WildcardActive) {
                if (style == FNode.LayoutStyles.Vertical) {
                    OpenConsumables();
                } else {
                    CloseConsumables();
                }
            }
        }
    }

    /// <summary>
    /// Linear search for the entry whose data value matches. Returns null when no entry carries
    /// that value.
    /// </summary>
    protected FConsumableProto GetProtoFromButtonData(int data) {
        for (int i = 0; i < mConsumableEntries.Count; i++) {
            if (mConsumableEntries[i].Data == data) {
                return mConsumableEntries[i].ConsumableProto;
            }
        }
        return null;
    }

    /// <summary>
    /// Syncs the teaching colliders with the game page's TeachingWildcard flag. While teaching, the
    /// panel is re-added to this node, and the wildcard's background is pulled into the panel once
    /// the state reaches WildcardPanelOpen.
    /// </summary>
    public void CheckForTeachingWildcardColliders() {
        if (FApp.HUD.PageGame.TeachingWildcard) {
            AddChild(mTeachingColliderUnits);

            AddChild(mConsumablePanel);
            mConsumablePanel.AddChild(mTeachingColliderConsumables);
            if (mWildcardNode != null && FApp.HUD.PageGame.TeachingWildcardState == FWildcardTeachingStates.WildcardPanelOpen) {
                mConsumablePanel.AddChild(mWildcardNode);
            }
            if (FApp.HUD.PageGame.TeachingWildcardState == FWildcardTeachingStates.WildcardPanelClosed) {
                // Raises the activator above its siblings, including the re-added panel, in the
                // WildcardPanelClosed teaching state.
                mConsumableActivator.MoveToTop();
            }
        } else {
            RemoveChild(mTeachingColliderUnits);

            mConsumablePanel.RemoveChild(mTeachingColliderConsumables);
            mConsumableActivator.MoveToTop();
        }
    }

    /// <summary>
    /// After a resize, places the consumable panel directly at its in or out position without
    /// animation, once LayoutHorizontal has recorded those positions.
    /// </summary>
    public override void HandleResize() {
        base.HandleResize();
        if (PanelPositionsSet) {
            if (FApp.HUD.PageGame.TeachingWildcard) {
                // These three teaching states require the panel to be out. In WildcardUseButton
                // the wildcard entry is also opened so its use button can be shown.
                if (FApp.HUD.PageGame.TeachingWildcardState == FWildcardTeachingStates.WildcardPanelStartedOpen || 
                    FApp.HUD.PageGame.TeachingWildcardState == FWildcardTeachingStates.WildcardPanelOpen || 
                    FApp.HUD.PageGame.TeachingWildcardState == FWildcardTeachingStates.WildcardUseButton) {
                    OpenConsumables();
                    // Stops any running slide tween so it does not move the panel away from the
                    // snapped position.
                    mConsumablePanel.StopAllActions();
                    mConsumablePanel.Position = mConsumablePanelOutPosition;
                    if (FApp.HUD.PageGame.TeachingWildcardState == FWildcardTeachingStates.WildcardUseButton) {
                        if (mConsumableButtons != null) {
                            for (int i = 0; i < mConsumableButtons.Count; i++) {
                                FConsumableProto proto = GetProtoFromButtonData(mConsumableButtons[i].Data);
                                if (proto.Name == "Wildcard") {
                                    mConsumableEntries[i].Open();
                                    break;
                                }
                            }
                        }
                    }
                } else if(FApp.HUD.PageGame.TeachingWildcardState == FWildcardTeachingStates.WildcardPanelClosed) {
                    // Passes true to bypass the teaching guard in CloseConsumables, which would
                    // otherwise refuse to close while teaching.
                    CloseConsumables(false, true);
                    mConsumablePanel.StopAllActions();
                    mConsumablePanel.Position = mConsumablePanelInPosition;
                }
                CheckForTeachingWildcardColliders();
            } else {
                // Outside teaching, the panel stays out only in Vertical page layout with no
                // active wildcard; in every other case it is snapped in.
                if (FApp.HUD.PageGame.LayoutStyle == FNode.LayoutStyles.Vertical && FApp.World != null && !FApp.World.WildcardActive) {
                    OpenConsumables();
                    mConsumablePanel.StopAllActions();
                    mConsumablePanel.Position = mConsumablePanelOutPosition;
                } else {
                    CloseConsumables();
                    mConsumablePanel.StopAllActions();
                    mConsumablePanel.Position = mConsumablePanelInPosition;
                }
            }
        }
    }

    public override void HandleAddedToStage() {
        base.HandleAddedToStage();
        // Refresh is subscribed while this node is on stage and removed when it leaves, so
        // inventory changes only redraw a visible panel. Refresh also runs immediately to catch
        // changes made while off stage.
        FApp.PlayerData.ConsumablesChangedEvent += Refresh;
        Refresh();
    }
    public override void HandleRemovedFromStage() {
        base.HandleRemovedFromStage();
        FApp.PlayerData.ConsumablesChangedEvent -= Refresh;
    }

    public override void Refresh() {
        base.Refresh();
        UpdateConsumableInventory();
        for (int i = 0; i < mEntries.Count; i++) {
            mEntries[i].SyncUnit();
        }
    }

    protected void UpdateConsumableInventory() {
        // Skips the update when more buttons exist than protos.
        if (mConsumableButtons.Count > FApp.ConsumableManager.NumberConsumableProtos) {
            return;
        }
        // The activator shows the total count across all consumables, with the same over-99 rule
        // as the individual buttons.
        int currentConsAmount = FApp.PlayerData.GetTotalConsumableAmount(false);
        if (currentConsAmount > 99) {
            mConsumableActivator.SetText(FLoc.GetString("AmountOneHundredOrMore"));
        } else {
            mConsumableActivator.SetText(currentConsAmount.ToString());
        }
        for (int i = 0; i < mConsumableButtons.Count; i++) {
            currentConsAmount = 0;
            FConsumableProto protoConsumable = GetProtoFromButtonData(mConsumableButtons[i].Data);
            if (protoConsumable == null) {
                continue;
            }
            currentConsAmount = FApp.PlayerData.GetConsumableAmount(protoConsumable.Name);
            mConsumableEntries[i].UpdateConsumableInventory();
            // A count of zero switches the background to the empty sprite and shows the add
            // button; a positive count restores the confirm sprite and removes it.
            if (currentConsAmount <= 0) {
                mConsumableButtonBGs[i].SetSprite("ButtonEmpty.png");
                mConsumableButtonBGs[i].AddChild(mConsumableAddButtons[i]);
            } else {
                mConsumableButtonBGs[i].SetSprite("ButtonConfirm.png");
                mConsumableButtonBGs[i].RemoveChild(mConsumableAddButtons[i]);
            }
            if (currentConsAmount > 99) {
                mConsumableButtons[i].SetText(FLoc.GetString("AmountOneHundredOrMore"));
            } else if (currentConsAmount > 0) {
                mConsumableButtons[i].SetText(currentConsAmount.ToString());
            } else {
                // With none left, the label is blank so only the add button shows.
                mConsumableButtons[i].SetText(string.Empty);
            }
            // Re-fits the background's children after its sprite and children may have changed.
            mConsumableButtonBGs[i].ResizeChildren();
        }
    }

    public void StartGame() {
        // Ensure that some entries are able to show every age that the world knows about
        if (FApp.AgeManager.NumberAges != mEntries.Count) {
            return;
        }

        for (int i = 0; i < FApp.AgeManager.NumberAges; i++) {
            mEntries[i].StartGame();
            mEntries[i].Age = FApp.AgeManager.Ages[i];
        }

        SyncAge();
    }

    public void SyncResources() {
        for (int i = 0; i < mEntries.Count; i++) {
            mEntries[i].SyncUnit();
        }
    }

    public void SyncAge() {
        if (FApp.World == null || FApp.World.ControlPlayer == null) {
            return;
        }
        for (int i = 0; i < mEntries.Count; i++) {
            if (mEntries[i].Age != null) {
                mEntries[i].SyncAge();
            }
            // Entry i is shown when it is at most one past the player's age and within the world's
            // age limit. For example, age 0 with limit 3 shows entries 0 and 1.
            if(i <= FApp.World.ControlPlayer.Age + 1 && FApp.World.AgeLimit >= i) {
                AddChild(mEntries[i]);
                mEntries[i].HandleResize();
            } else {
                RemoveChild(mEntries[i]);
            }
        }
        // Raised after the entries are re-added so the panel and activator still draw above them.
        mConsumablePanel.MoveToTop();
        mConsumableActivator.MoveToTop();
    }

    public void ClearSelection() {
        for (int i = 0; i < mEntries.Count; i++) {
            mEntries[i].Select(false);
        }
    }

    /// <summary>
    /// Sets the item type on the first entry whose age matches, putting it on stage if needed.
    /// Other entries are left unchanged.
    /// </summary>
    public void SetItemType(FAge age, FItemType it) {
        for (int i = 0; i < mEntries.Count; i++) {
            if (mEntries[i].Age == age) {
                if (!mEntries[i].OnStage) {
                    AddChild(mEntries[i]);
                }
                mEntries[i].ItemType = it;
                mEntries[i].HandleResize();
                break;
            }
        }
    }

    /// <summary>
    /// Finds the button of the consumable named "Wildcard". With useButton set and that entry open,
    /// it returns the entry's action button instead, when there is one. Returns null before any
    /// layout or when no wildcard is shown.
    /// </summary>
    public FNode GetWildcard(bool useButton = false) {
        if (mConsumableButtons == null) {
            return null;
        }
        FNode returnVal = null;
        for (int i = 0; i < mConsumableButtons.Count; i++) {
            FConsumableProto protoConsumable = GetProtoFromButtonData(mConsumableButtons[i].Data);
            if (protoConsumable.Name == "Wildcard") {
                returnVal = mConsumableButtons[i];
                if (useButton && mConsumableEntries[i].IsOpen) {
                    if(mConsumableEntries[i].ActionButton != null) {
                        returnVal = mConsumableEntries[i].ActionButton;
                    }
                }
                break;
            }
        }
        return returnVal;
    }

    public FNode GetEntry(int index) {
        if (mEntries == null || mEntries.Count <= index) {
            return null;
        }
        return mEntries[index];
    }

    /// <summary>
    /// The add button's data value is the consumable index, so the tap toggles the matching entry.
    /// </summary>
    protected void HandleAddBut(FUIButton button, FTouch touch) {
        if (mConsumablePanel == null || button == null) {
            return;
        }
        ToggleConsumableEntry(button.Data);
    }

    protected void HandleConsumableButton(FUIVisualText button, FTouch touch) {
        if (mConsumablePanel == null || button == null) {
            return;
        }
        // The activator toggles the whole panel. Every other button toggles its own entry.
        if (button.Data == cConsumableMenuButtonDataValue) {
            bool in_out = mConsumablePanelIn;
            if (in_out) {
                OpenConsumables();
            } else {
                CloseConsumables();
            }
            return;
        }
        ToggleConsumableEntry(button.Data);
    }

    protected void HandleConsumablesBar(FUIButton button, FTouch touch) {
        bool in_out = mConsumablePanelIn;
        if (in_out) {
            OpenConsumables();
        } else {
            CloseConsumables();
        }
    }

    /// <summary>
    /// Treats the argument as a proto index in the consumable manager. A failed purchase only plays
    /// the fail sound; a success also refreshes the counts shown.
    /// </summary>
    protected void PurchaseConsumable(int consumableID) {
        FConsumableProto itemToPurchase = FApp.ConsumableManager.GetConsumableProto(consumableID);
        if (itemToPurchase == null) {
            return;
        }

        if (!itemToPurchase.Purchase()) {
            FApp.SoundManager.PlaySoundSet("UIConsumablePurchaseFail");
            return;
        }

        // Play a sound
        FApp.SoundManager.PlaySoundSet("UIConsumablePurchaseSuccess");

        // Update cons count
        UpdateConsumableInventory();
    }

    /// <summary>
    /// Taps on either teaching collider do nothing except flash the game page.
    /// </summary>
    protected void HandleTeachingPanelCollider(FUICollider collider, FTouch touch) {
        FApp.HUD.PageGame.Flash();
    }

    protected void HandleConsumablePanelCollider(FUICollider collider, FTouch touch) {
        if(mConsumablePanel == null) {
            return;
        }
        bool in_out = mConsumablePanelIn;
        if(in_out) {
            OpenConsumables();
        } else {
            CloseConsumables();
        }
    }

    /// <summary>
    /// Does nothing when already closed, or while teaching unless the first argument overrides it.
    /// With closePanel false, the entries close and the sound plays, but the panel stays out and
    /// the flag keeps saying open.
    /// </summary>
    public void CloseConsumables(bool closeEvenIfWildcardIsActive = false, bool closePanel = true) {
        if (mConsumablePanelIn) {
            return;
        }
        if (FApp.HUD.PageGame.TeachingWildcard && !closeEvenIfWildcardIsActive) {
            return;
        }
        CloseAllConsumableEntries(true, closeEvenIfWildcardIsActive);
        FApp.SoundManager.PlaySoundSet("UIMenuDropFast");
        if (closePanel) {
            // Flip the ribbon
            mConsumablePanelDownSprite.Rotation = 180f;
            mConsumablePanelDownSprite.ScaleX = -1;
            for (int i = 0; i < mConsumableButtons.Count; i++) {
                mConsumableButtonBGs[i].Visible = false;
            }

            // Any running open tween is stopped so the 0.1 second slide back to the in position
            // starts from the current spot.
            mConsumablePanel.StopAllActions();
            FNodeActionTweenPropertyToVector2 fadeOut = new FNodeActionTweenPropertyToVector2(0.1f, "Position", mConsumablePanelInPosition, GoEaseType.QuadInOut);
            mConsumablePanel.AddAction(fadeOut);

            mConsumablePanelIn = true;
        }
    }

    /// <summary>
    /// Does nothing when already open or while a wildcard is active in the world. During teaching
    /// it only proceeds from the WildcardPanelClosed state, which it advances to WildcardPanelOpen;
    /// other teaching states just flash the page.
    /// </summary>
    public void OpenConsumables() {
        if(!mConsumablePanelIn) {
            return;
        }
        if (FApp.World != null && FApp.World.WildcardActive) {
            return;
        }

        CheckForTeachingWildcardColliders();
        if (FApp.HUD.PageGame.TeachingWildcard) {
            if (FApp.HUD.PageGame.TeachingWildcardState != FWildcardTeachingStates.WildcardPanelClosed) {
                FApp.HUD.PageGame.Flash();
                return;
            } else {
                FApp.HUD.PageGame.TeachingWildcardState = FWildcardTeachingStates.WildcardPanelOpen;
            }
        }
        // Flip the ribbon
        mConsumablePanelDownSprite.Rotation = 0f;
        mConsumablePanelDownSprite.ScaleX = 1;
        for (int i = 0; i < mConsumableButtons.Count; i++) {
            mConsumableButtonBGs[i].Visible = true;
        }

        FApp.SoundManager.PlaySoundSet("UIMenuRiseFast");
        mConsumablePanel.StopAllActions();
        // Uses a sequence so the teaching popup is scheduled only after the 0.1 second slide out
        // has finished, and only when the objectives page is not open.
        FNodeActionSequence seq = new FNodeActionSequence();
        FNodeActionTweenPropertyToVector2 fadeIn = new FNodeActionTweenPropertyToVector2(0.1f, "Position", mConsumablePanelOutPosition, GoEaseType.QuadInOut);
        seq.AddAction(fadeIn);
        if (FApp.HUD.PageGame.TeachingWildcard && !FApp.HUD.PageOpen(FApp.HUD.PageObjectives)) {
            seq.AddAction(new FNodeActionCallMethod(() => {
                FApp.HUD.PageGame.TeachWildcardInitialPopupDelayed(0.2f);
            }, true));
        }
        mConsumablePanel.AddAction(seq);

        mConsumablePanelIn = false;
    }

    /// <summary>
    /// Opening one entry closes all the others, so at most one entry is open at a time. Tapping an
    /// open entry closes it. Out-of-range indexes are ignored.
    /// </summary>
    public void ToggleConsumableEntry(int index) {
        if(index < 0 || index >= mConsumableEntries.Count) {
            return;
        }
        if(mConsumableEntries[index].IsOpen) {
            CloseConsumableEntry(index);
        } else {
            for(int i = 0; i < mConsumableEntries.Count; i++) {
                if(index == i) {
                    OpenConsumableEntry(i);
                } else {
                    CloseConsumableEntry(i);
                }
            }
        }
    }

    public void OpenConsumableEntry(int index) {
        if (FApp.World != null && FApp.World.WildcardActive) {
            return;
        }
        if (index < 0 || index >= mConsumableEntries.Count) {
            return;
        }
        if (mConsumableEntries[index].IsOpen) {
            return;
        }
        // An entry with a count of zero is handed to HandleEmpty instead of being opened.
        if (mConsumableEntries[index].ConsumableCount == 0) {
            mConsumableEntries[index].HandleEmpty();
        } else {
            mConsumableEntries[index].Open();
        }
    }

    public void CloseConsumableEntry(int index) {
        if(index < 0 || index >= mConsumableEntries.Count) {
            return;
        }
        if (!mConsumableEntries[index].IsOpen) {
            return;
        }
        mConsumableEntries[index].Close();
    }

    public void CloseAllConsumableEntries(bool silent, bool closeEvenIfWildcardIsActive = false) {
        for (int i = 0; i < mConsumableEntries.Count; i++) {
            mConsumableEntries[i].Close(silent, closeEvenIfWildcardIsActive);
        }
    }

    /// <summary>
    /// With none of the consumable left, it opens the purchase page for the store pack named after
    /// the proto and returns; if no pack is found, only the sound plays. With a world, the
    /// consumable is only applied on the controlling player's turn, and a rejected use plays the
    /// fail sound.
    /// </summary>
    public void DoActionConsumable(FConsumableProto pc) {
        if (pc == null) {
            return;
        }

        // Offer a purchase when none are left
        if (FApp.PlayerData.GetConsumableAmount(pc.Name) <= 0) {
            FApp.SoundManager.PlaySoundSet("UIButton");
            FIAPPack pack = FIAPManager.GetPack(pc.Name);
            if (pack != null) {
                FApp.HUD.PagePurchaseItem.SetStoreItemIAP(pack);
                FApp.HUD.PagePurchaseItem.CloseAfterPurchase = true;
                FApp.HUD.PushPage(FApp.HUD.PagePurchaseItem);
            }
            return;
        }

        // Is this world based
        if (FApp.World != null) {
            if (FApp.World.ControlPlayer == null || !FApp.World.ControlPlayer.OnTurn) {
                return;
            }
            // Perform action
            if (!FApp.World.AddConsumable(pc.Name)) {
                FApp.SoundManager.PlaySoundSet("UIFail");
                return;
            }
        }

        bool closePanel = true;
        // In Vertical layout the entries close but the panel itself stays out.
        if (FApp.HUD.PageGame.LayoutStyle == FNode.LayoutStyles.Vertical) {
            closePanel = false;
        }
        CloseConsumables(false, closePanel);
    }

    // Turn event handler
    public void TurnPassed() {
        for (int i = 0; i < mEntries.Count; i++) {
            if (mEntries[i].OnStage) {
                mEntries[i].TurnPassed();
            }
        }
    }

    /// <summary>
    /// Returns the visual of the first entry with this item type, or null when none matches.
    /// </summary>
    public FNode GetVisualForItemType(FItemType itemType) {
        for (int i = 0; i < mEntries.Count; i++) {
            if (mEntries[i].ItemType == itemType) {
                return mEntries[i].Visual;
            }
        }
        return null;
    }
}
