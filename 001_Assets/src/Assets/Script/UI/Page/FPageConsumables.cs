/*
 * Shows a popup of consumable buttons, one for each consumable prototype, placed next to the HUD
 * node named "ConsumableButton" and sized from the prototype count. Layout builds the dialog,
 * panel, background and buttons once and reuses them, stacking the buttons vertically for the
 * WithinParent style and horizontally otherwise. HandleAddedToStage fixes the transition point,
 * refreshes the counts through UpdateInventory and fades the dialog in. Tapping a button either
 * uses the consumable in the world or, when the player has none, opens a yes/no prompt whose yes
 * path calls PurchaseConsumable. The background, the Android back button and an orientation change
 * all close the dialog.
 */
using System.Collections.Generic;
using UnityEngine;

public class FPageConsumables : FUIPage
{
    public static Vector2 cEntrySize = new Vector2(72.0f, 72.0f);
    public static Vector2 cEntryVisualSize = new Vector2(72.0f, 72.0f);
    /// <summary>
    /// Gap kept between neighbouring entries and between the entries and the dialog edge along the
    /// stacking direction.
    /// </summary>
    public static Vector2 cEntryBuffer = new Vector2(8.0f, 8.0f);
    public static float cEntryCountPointSize = 36.0f;

    protected FUICollider mBackground;
    /// <summary>
    /// Recomputed on each Layout and read by CalculateAnchorPoint, so it must be set before the
    /// anchor is computed.
    /// </summary>
    protected Vector2 mDialogSize = Vector2.zero;
    protected FNode mDialog;
    protected FNode mEntryPanel;
    protected FSlicedSprite mEntryBackground;
    /// <summary>
    /// Button i matches prototype index i only when no prototype was null while building; otherwise
    /// the count differs and UpdateInventory does nothing.
    /// </summary>
    protected List<FUIVisualText> mButtons;

    public FPageConsumables() : base("PageConsumables")
    {
    }

    public override void Initialize()
    {
        base.Initialize();

        // FadePosition uses TransitionInPosition and TransitionOutPosition, which
        // HandleAddedToStage sets from the HUD button.
        TransitionStyle = TransitionStyles.FadePosition;
        TransitionDialogInTime = 0.15f;
        TransitionDialogOutTime = 0.15f;

        Layout(LayoutStyles.WithinParent);
    }

    public override void Layout(FNode.LayoutStyles style)
    {
        base.Layout(style);

        // The collider is created once so that HandleBackgroundTap is subscribed only once,
        // however often Layout runs.
        if (mBackground == null)
        {
            mBackground = new FUICollider("BackgroundConsumables");
            mBackground.SignalPress += HandleBackgroundTap;
        }
        // Sized to the whole screen so that taps which miss the buttons reach HandleBackgroundTap
        // and close the popup.
        mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Scale);
        mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Scale);
        AddChild(mBackground);

        if (style == FNode.LayoutStyles.WithinParent)
        {
            // With 3 prototypes, WithinParent gives 72+8 = 80 wide and 72*3 + 8*4 = 248 high; the
            // other style swaps this to 248 wide and 80 high.
            mDialogSize = new Vector2(cEntrySize.x + cEntryBuffer.x,
                                           (cEntrySize.y * FApp.ConsumableManager.NumberConsumableProtos) + (cEntryBuffer.y * (FApp.ConsumableManager.NumberConsumableProtos + 1)));
        }
        else
        {
            mDialogSize = new Vector2((cEntrySize.x * FApp.ConsumableManager.NumberConsumableProtos) + (cEntryBuffer.x * (FApp.ConsumableManager.NumberConsumableProtos + 1)),
                                           cEntrySize.y + cEntryBuffer.y);
        }

        // The dialog holds the entry panel and its background.  The background holds the buttons.

        if (mDialog == null)
        {
            mDialog = new FNode("DialogConsumables");
        }
        mDialog.AddSimpleConstraintX(mDialogSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Scale);
        mDialog.AddSimpleConstraintY(mDialogSize.y, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Scale);
        AddChild(mDialog);

        if (mEntryPanel == null)
        {
            mEntryPanel = new FNode("DialogConsumablesEntryPanel");
        }
        mEntryPanel.AddSimpleConstraintX(mDialogSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Scale);
        mEntryPanel.AddSimpleConstraintY(mDialogSize.y, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Scale);
        mDialog.AddChild(mEntryPanel);

        if (mEntryBackground == null)
        {
            mEntryBackground = new FSlicedSprite("ButtonInternal.png");
        }
        mEntryBackground.AddSimpleConstraintX(mDialogSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Scale);
        mEntryBackground.AddSimpleConstraintY(mDialogSize.y, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Scale);
        mEntryPanel.AddChild(mEntryBackground);

        if (mButtons == null)
        {
            mButtons = new List<FUIVisualText>();
        }
        // Buttons are rebuilt only when their count differs from the prototype count; existing
        // buttons are kept and UpdateInventory refreshes their numbers later.
        if (mButtons.Count != FApp.ConsumableManager.NumberConsumableProtos)
        {
            mButtons.Clear();

            for (int consumableIndex = 0; consumableIndex < FApp.ConsumableManager.NumberConsumableProtos; consumableIndex++)
            {
                FConsumableProto consumableProto = FApp.ConsumableManager.GetConsumableProto(consumableIndex);
                if (consumableProto == null)
                {
                    continue;
                }

                FUIVisualText button = new FUIVisualText("ConsumableButton" + consumableIndex);
                // The prototype index is stored on the button, and HandleButton passes it back to
                // GetConsumableProto.
                button.Data = consumableIndex;
                button.SetVisual(consumableProto.VisualDefinition, 0.0f);

                int consumableAmount = FApp.PlayerData.GetConsumableAmount(consumableProto.Name);
                // Amounts over 99 show a localized string at 36 points instead of the number,
                // which uses 28 points.
                if (consumableAmount > 99)
                {
                    button.SetText(FLoc.GetString("AmountOneHundredOrMore", false), "DimboBodyStroke", 36.0f);
                }
                else
                {
                    button.SetText(consumableAmount.ToString(), "DimboBodyStroke", 28);
                }
                // Pins the count text to the bottom-right corner of the 72x72 entry.
                button.JustifyText(cEntrySize.x, cEntrySize.y,
                                    Sides.Right, Sides.Right, 0.0f, Sides.Bottom, Sides.Bottom, 0.0f);
                button.AddCollider();
                button.HandleRelease += HandleButton;

                mButtons.Add(button);
            }
        }

        if (style == LayoutStyles.WithinParent)
        {
            for (int buttonIndex = 0; buttonIndex < mButtons.Count; buttonIndex++)
            {
                mButtons[buttonIndex].AddSimpleConstraintX(cEntrySize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Scale);
                // Bottom offset is 8 + 80*i, so i=0 sits at 8, i=1 at 88 and i=2 at 168; index 0
                // is lowest, and in a 248-high dialog the top button ends at 240, leaving 8 above
                // it.
                mButtons[buttonIndex].AddSimpleConstraintY(cEntrySize.y, null, Sides.Bottom, Sides.Bottom, cEntryBuffer.y + ((cEntrySize.y + cEntryBuffer.y) * buttonIndex), ScaleControls.Scale);
                mEntryBackground.AddChild(mButtons[buttonIndex]);
            }
        }
        else
        {
            for (int buttonIndex = 0; buttonIndex < mButtons.Count; buttonIndex++)
            {
                // Right offset is -(8 + 80*i), so index 0 is rightmost at -8, then -88, then -168.
                mButtons[buttonIndex].AddSimpleConstraintX(cEntrySize.x, null, Sides.Right, Sides.Right, -cEntryBuffer.x - ((cEntrySize.x + cEntryBuffer.x) * buttonIndex), ScaleControls.Scale);
                mButtons[buttonIndex].AddSimpleConstraintY(cEntrySize.y, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Scale);
                mEntryBackground.AddChild(mButtons[buttonIndex]);
            }
        }

        // Runs after mDialogSize has been updated, because the anchor offset depends on the dialog
        // size.
        Vector2 anchorPoint = CalculateAnchorPoint();
        mDialog.Position = anchorPoint;

        ResizeChildren();
    }

    /// <summary>
    /// Returns zero when the HUD button is missing or has no extents. WithinParent puts the dialog
    /// centre above the button centre by half the button height plus half the dialog height; the
    /// other style moves it left by half the button width plus half the dialog width. The point is
    /// then converted between the button's container space and this page's container space.
    /// </summary>
    protected Vector2 CalculateAnchorPoint()
    {
        FNode consumableButton = FApp.HUD.GetNodeByName("ConsumableButton");
        if (consumableButton == null || !consumableButton.HasExtents)
        {
            return Vector2.zero;
        }

        Vector2 anchor = Vector2.zero;
        if (LayoutStyle == LayoutStyles.WithinParent)
        {
            anchor.x = consumableButton.Extents.center.x;
            anchor.y = consumableButton.Extents.center.y + consumableButton.Extents.height / 2 + mDialogSize.y / 2;
        }
        else
        {
            anchor.x = consumableButton.Extents.center.x - consumableButton.Extents.width / 2 - mDialogSize.x / 2;
            anchor.y = consumableButton.Extents.center.y;
        }

        anchor = mContainer.LocalToLocal(consumableButton.Container, anchor);
        return anchor;
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // Unsubscribed in HandleRemovedFromStage, so orientation changes are handled only while
        // the page is on stage.
        Futile.Screen.SignalOrientationChange += HandleOrientationChange;

        // Recomputed on every show so the transition follows where the HUD button is now; using
        // the same point for in and out makes the dialog leave toward where it came from.
        Vector2 anchorPoint = CalculateAnchorPoint();
        TransitionInPosition = anchorPoint;
        TransitionOutPosition = anchorPoint;

        // Counts may have changed while the page was hidden, so they are refreshed before the
        // dialog fades in.
        UpdateInventory();

        TransitionIn(mDialog, null);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        Futile.Screen.SignalOrientationChange -= HandleOrientationChange;
    }

    public virtual void HandleOrientationChange()
    {
        // An orientation change closes the popup rather than laying it out again.
        TransitionOut(mDialog, null);
    }

    protected void UpdateInventory()
    {
        // Returns early because the loop below indexes mButtons by prototype index.
        if (mButtons.Count != FApp.ConsumableManager.NumberConsumableProtos)
        {
            return;
        }

        for (int consumableIndex = 0; consumableIndex < FApp.ConsumableManager.NumberConsumableProtos; consumableIndex++)
        {
            FConsumableProto consumableProto = FApp.ConsumableManager.GetConsumableProto(consumableIndex);
            if(consumableProto == null)
            {
                continue;
            }

            int consumableAmount = FApp.PlayerData.GetConsumableAmount(consumableProto.Name);
            if (consumableAmount > 99)
            {
                mButtons[consumableIndex].SetText(FLoc.GetString("AmountOneHundredOrMore", false));
            }
            else
            {
                mButtons[consumableIndex].SetText(consumableAmount.ToString());
            }
        }
    }

	protected void HandleBackgroundTap(FUICollider collider, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIMenuDrop");
		TransitionOut(mDialog, null);
	}

	public override bool HandleAndroidBackButton()
	{
		TransitionOut(mDialog, null);
		return true;
	}

    protected void HandleButton(FUIVisualText button, FTouch touch)
    {
        if (button == null)
        {
            return;
        }

        FConsumableProto proto = FApp.ConsumableManager.GetConsumableProto(button.Data);
        if (proto == null)
        {
            return;
        }

        // With zero or fewer left, a purchase prompt opens and the popup stays open behind it.
        if (FApp.PlayerData.GetConsumableAmount(proto.Name) <= 0)
        {
            FApp.SoundManager.PlaySoundSet("UIButton");

            FApp.HUD.OpenYesNoDialog(
                FLoc.GetString("Consumable.Out.Title"),
                FLoc.Format("Consumable.Out.Details", proto.VisibleName, proto.BuyAmount, proto.BuyCost),
                FLoc.GetString("YesButton"),
                delegate() { PurchaseConsumable(proto.ID); },
                FLoc.GetString("NoButton"),
                null,
                FPageOkDialog.Styles.Normal,
                TransitionStyles.Right,
                FPageOkDialog.AndroidBackButtonType.Button1);

            return;
        }

        // With no world, the code skips the use step and simply closes the popup.
        if (FApp.World != null)
        {
            // When it is not the controlling player's turn, the tap is ignored and the popup stays
            // open.
            if (FApp.World.ControlPlayer == null || !FApp.World.ControlPlayer.OnTurn)
            {
                return;
            }

            // A refused consumable plays the fail sound and leaves the popup open.
            if (!FApp.World.AddConsumable(proto.Name))
            {
                FApp.SoundManager.PlaySoundSet("UIFail");
                return;
            }
        }

        TransitionOut(mDialog, null);
    }

    protected void PurchaseConsumable(int consumableID)
    {
        FConsumableProto consumableProto = FApp.ConsumableManager.GetConsumableProto(consumableID);
        if (consumableProto == null)
        {
            return;
        }

        // A failed purchase leaves the counts unchanged; a successful one refreshes them in place
        // and keeps the popup open.
        if (!consumableProto.Purchase())
        {
            FApp.SoundManager.PlaySoundSet("UIConsumablePurchaseFail");
            return;
        }

        FApp.SoundManager.PlaySoundSet("UIConsumablePurchaseSuccess");
        UpdateInventory();
    }

}
