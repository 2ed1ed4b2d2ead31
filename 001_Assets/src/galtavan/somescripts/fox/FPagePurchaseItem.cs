/*
 * Shows a modal purchase dialog for one store item, which is a consumable, an upgrade or an IAP
 * pack. Layout builds the node tree, or reuses nodes already built, and Initialize calls it so the
 * labels and buttons exist before a SetStoreItem method writes into them. The cost button's
 * handler branches on mStoreItemType. Consumable and upgrade purchases complete at once inside
 * this page. An IAP purchase goes through FIAPManager.BuyPack, and a spinner overlay stays up
 * until ConfirmIAPPurchase or CancelIAPPurchase runs. The Refresh methods recompute the question
 * text and the button's enabled state and tint after each change.
 */
using System;
using UnityEngine;

public class FPagePurchaseItem : FUIPage
{
    /// <summary>
    /// Picks which branch of HandlePurchaseButtonPress runs and which of mConsumable, mUpgrade or
    /// mIAPPack it reads; with None a press only plays the button sound.
    /// </summary>
    public enum StoreItemTypes
    {
        None = 0,
        IAP,
        Consumable,
        Upgrade
    }

    /// <summary>
    /// Tint put on mDialog while an IAP purchase is pending; ConfirmIAPPurchase and
    /// CancelIAPPurchase set it back to white.
    /// </summary>
    protected static Color mDarkenColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
    protected static float mItemPicSize = 100.0f;
    
    /// <summary>
    /// Collider sized to the full screen and added behind the dialog on every Layout.
    /// </summary>
    protected FUICollider mBackground;
    
    protected FNode mDialog;
    protected FLabel mTitle;
    protected FLabel mDetails;
    protected FLabel mPurchaseQuestion;
    protected FSlicedSprite mDialogBackground;
    protected FUIButton mBackButton;
    
    protected FStoreItem mItem;
    protected FSlicedSprite mVisualBackground;
    protected FNode mItemVisual;
    protected FLabel mVisualTitle;
    protected FUICollider mCollider;
    protected FUIButton mCostButton;
    
    /// <summary>
    /// Set by each SetStoreItem method; the item fields of the other kinds are not cleared, so this
    /// value alone decides which one is used.
    /// </summary>
    protected StoreItemTypes mStoreItemType = StoreItemTypes.None;
    protected FConsumableProto mConsumable;
    protected FUpgrade mUpgrade;
    protected FIAPPack mIAPPack;

    /// <summary>
    /// Spinner and its full-screen collider are built in Layout but added to the page only while an
    /// IAP purchase is in flight.
    /// </summary>
    protected FSprite mSpinner;
    protected FUICollider mSpinnerCollider;

    protected Vector2 mItemBGSize = new Vector2(150.0f, 180.0f);
    protected Vector2 mDialogSize = new Vector2(668.0f, 530.0f);
    
    protected FMapLevelGridTiledSprite mTopPattern;
    protected Vector2 mSize;

    protected FNode mCharacter;
    protected static Vector2 cCharacterSize = new Vector2(180f, 180f);

    /// <summary>
    /// Handlers are added with += on each SetStoreItemConsumable call that passes one, and are not
    /// removed in this class; it is invoked after each successful consumable purchase.
    /// </summary>
    protected event System.Action mPurchaseAction;
    
    /// <summary>
    /// Unlike mPurchaseAction, these are replaced by assignment in SetStoreItemIAP; the cancel
    /// handler also fires from the back button and the Android back handler.
    /// </summary>
    protected event System.Action mIAPPurchaseCompleteAction;
    protected event System.Action mIAPPurchaseCanceledAction;
    
    /// <summary>
    /// Read only by ConfirmIAPPurchase, where true closes the dialog after a repeatable pack is
    /// bought; Initialize resets it to false.
    /// </summary>
    public bool CloseAfterPurchase { get; set; }
    
    public FStoreItem StoreItem { get { return mItem; } set { mItem = value; } }
    
    /// <summary>
    /// Sets a position transition here, but Initialize later switches TransitionStyle to Bottom.
    /// </summary>
    public FPagePurchaseItem (string name) : base (name)
    {
        TransitionStyle = FUIPage.TransitionStyles.Position;
        TransitionInPosition = new Vector2(0.0f, 0.0f);
        TransitionOutPosition = new Vector2(0.0f, 800.0f);
        
        DarkenLowerPages = true;
        CloseAfterPurchase = false;
    }
    
    public override void Initialize ()
    {
        base.Initialize();
        
        DarkenLowerPages = true;
        TransitionStyle = FUIPage.TransitionStyles.Bottom;
        // Layout must run before any SetStoreItem call, because those methods dereference
        // mCostButton, mTitle and the other controls without null checks.
        Layout(LayoutStyles.ThumbScreen);

        CloseAfterPurchase = false;
    }
    
    /// <summary>
    /// Each control is created only when its field is null, but it is re-constrained and re-added
    /// on every call, so Layout can run again without duplicating controls; the character is the
    /// exception and is rebuilt with a fresh random type each time.
    /// </summary>
    public override void Layout (LayoutStyles style)
    {
        base.Layout(style);
        
        if (mBackground == null)
        {
            mBackground = new FUICollider("PurchaseItem", false);
        }
        
        mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0.0f, FNode.ScaleControls.Both);
        mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0.0f, FNode.ScaleControls.Both);
        
        AddChild(mBackground);
        
        if (mDialog == null)
        {
            mDialog = new FNode("DialogPurchaseItem");
        }
        
        // Centres the dialog at 668 x 530; the background, pattern and label widths below are all
        // derived from mDialogSize.
        mDialog.AddSimpleConstraintX(mDialogSize.x, null, Sides.Center, Sides.Center, 0.0f, FNode.ScaleControls.Both);
        mDialog.AddSimpleConstraintY(mDialogSize.y, null, Sides.Middle, Sides.Middle, 0.0f, FNode.ScaleControls.Both);
        AddChild(mDialog);
        
        if (mDialogBackground == null)
        {
            mDialogBackground = new FSlicedSprite("DialogBG02.png");
        }
        
        mDialogBackground.AddSimpleConstraintX(mDialogSize.x, null, Sides.Center, Sides.Center, 0.0f, FNode.ScaleControls.Both);
        mDialogBackground.AddSimpleConstraintY(mDialogSize.y, null, Sides.Middle, Sides.Middle, 0.0f, FNode.ScaleControls.Both);
        mDialog.AddChild(mDialogBackground);
        
        // top pattern
        if (mTopPattern == null)
        {
            mTopPattern = new FMapLevelGridTiledSprite();
            mTopPattern.Color = FUtil.FromHex(Color, "266DA84D");
            mTopPattern.Angle = 90.0f;
        }
        
        // Tile count is rounded down and the tile width is stretched to fill: 648 / 216 gives
        // exactly 3 tiles of 216, while a 700-wide dialog would give 680 / 216 = 3 tiles of about
        // 226.7; patternWidth has to stay at least 216 so tileCount is not zero.
        float cPatternHeight = 70.0f;
        float tileWidth = 216.0f;
        float patternWidth = mDialogSize.x - 20.0f;
        int tileCount = (int)(patternWidth / tileWidth);
        tileWidth = patternWidth / tileCount;
        // Cleared first because Layout can run again on the same sprite before SetBackground is
        // applied.
        mTopPattern.ClearBackground();
        mTopPattern.SetBackground("DialogPattern.png", cPatternHeight, tileWidth, new Vector2(1.0f, tileCount));
        // The offset moves left by half the pattern and right by half a tile; with 648 and 216
        // that is -324 + 108 = -216.
        mTopPattern.AddSimpleConstraintX(patternWidth, null, Sides.Center, Sides.Center, (patternWidth * -0.5f) + (tileWidth * 0.5f)); // match pattern set up
        mTopPattern.AddSimpleConstraintY(cPatternHeight, null, Sides.Top, Sides.Top, -25.0f);
        
        mDialog.AddChild(mTopPattern);
        
        float tSpacing = 22.0f;
        float tHeight = 64.0f;
        if (mTitle == null)
        {
            mTitle = new FLabel("DimboBodyStroke", string.Empty);
            mTitle.PointSize = tHeight;
            mTitle.Color = Color.white;
            // The title starts at 64 points and can shrink down to 14 to fit its width of 668 -
            // 120 = 548.
            mTitle.ShrinkToFitContainer(true, tHeight, 14.0f);
        }
        
        float tWidth = mDialogSize.x - 120.0f;
        mTitle.AddSimpleConstraintX(tWidth, null, Sides.Center, Sides.Center, 0.0f, FNode.ScaleControls.Both);
        mTitle.AddSimpleConstraintY(tHeight, null, Sides.Top, Sides.Top, -25.0f, FNode.ScaleControls.Both);
        mDialog.AddChild(mTitle);
        
        float dSize = 32.0f;
        if (mDetails == null)
        {
            mDetails = new FLabel("DimboBody", string.Empty);
            mDetails.Color = FUtil.FromHex(Color, "FFFFFF");
            mDetails.ClipAndWrap(true);
        }
        
        mDetails.PointSize = dSize;
        mDetails.ShrinkToFitContainer(true, dSize, 14.0f);
        
        mDetails.AddSimpleConstraintX(mDialogSize.x * 0.93f, null, Sides.Center, Sides.Center, 0.0f, FNode.ScaleControls.Both);
        // Placed relative to mTitle with the 22-point spacing, and the visual background below is
        // in turn placed relative to mDetails, so moving the title moves the whole stack.
        mDetails.AddSimpleConstraintY(72.0f, mTitle, Sides.Bottom, Sides.Top, -tSpacing, FNode.ScaleControls.Both);
        mDialog.AddChild(mDetails);
        
        if (mBackButton == null)
        {
            mBackButton = new FUIButton("BackButton");
            // The collider is scaled up 2x2 around the 50-point close icon.
            mBackButton.SetColliderSizeScale(2.0f, 2.0f);
            mBackButton.SetBackground("Close03.png");
            mBackButton.HandleRelease += HandleBackButton;
        }
        
        mBackButton.AddSimpleConstraintX(50.0f, mDialogBackground, Sides.Right, Sides.Right, -24.0f);
        mBackButton.AddSimpleConstraintY(50.0f, mDialogBackground, Sides.Top, Sides.Top, -24.0f);
        mDialog.AddChild(mBackButton);
        
        if (mPurchaseQuestion == null)
        {
            mPurchaseQuestion = new FLabel("DimboBody", string.Empty);
            mPurchaseQuestion.PointSize = 32.0f;
            mPurchaseQuestion.Color = FUtil.FromHex(Color, "FFFFFF");
            mPurchaseQuestion.Text = FLoc.GetString("PurchaseQuestion");
            mPurchaseQuestion.ShrinkToFitContainer(true, 32.0f, 12.0f);
            mPurchaseQuestion.ClipAndWrap(true);
        }
        
        mPurchaseQuestion.AddSimpleConstraintX(mDialogSize.x * 0.93f, null, Sides.Center, Sides.Center, 0.0f, FNode.ScaleControls.Both);
        mPurchaseQuestion.AddSimpleConstraintY(92.0f, null, Sides.Bottom, Sides.Bottom, tSpacing, FNode.ScaleControls.Both);
        mDialog.AddChild(mPurchaseQuestion);
        
        if (mVisualBackground == null)
        {
            mVisualBackground = new FSlicedSprite("ButtonInternal.png");
        }
        
        mVisualBackground.AddSimpleConstraintX(mItemBGSize.x, null, Sides.Center, Sides.Center, 0.0f, FNode.ScaleControls.Both);
        // Height is 180 * 0.9 = 162, anchored to mDetails with a 10-point gap.
        mVisualBackground.AddSimpleConstraintY(mItemBGSize.y * 0.9f, mDetails, Sides.Bottom, Sides.Top, -10.0f, FNode.ScaleControls.Both);
        mDialog.AddChild(mVisualBackground);
        
        float vtWidth = mItemBGSize.x * 0.9f;
        float vtHeight = 48;
        if (mVisualTitle == null)
        {
            mVisualTitle = new FLabel("DimboBodyStroke", string.Empty);
            mVisualTitle.Color = Color.white;
            mVisualTitle.PointSize = vtHeight;
            mVisualTitle.ShrinkToFitContainer(true, vtHeight, 14.0f);
        }
        
        // Constrained to mItemVisual, which is assigned only by SetVisual or SetStoreItemIAP, so
        // on the first Layout this reference is null.
        mVisualTitle.AddSimpleConstraintX(vtWidth, mItemVisual, Sides.Right, Sides.Center, -10.0f, FNode.ScaleControls.Both);
        mVisualTitle.AddSimpleConstraintY(vtHeight, mItemVisual, Sides.Bottom, Sides.Bottom, 0.0f, FNode.ScaleControls.Both);
        mVisualBackground.AddChild(mVisualTitle);
        
        if (mCostButton == null)
        {
            mCostButton = new FUIButton("StoreItemButton");
            mCostButton.SetBackground("ButtonConfirm.png");
            mCostButton.SetText(string.Empty, "DimboBodyStroke", 32.0f);
            mCostButton.HandleRelease += HandlePurchaseButtonPress;
        }
        
        mCostButton.AddSimpleConstraintX(mItemBGSize.x * 1.02f, null, Sides.Center, Sides.Center, 0.0f, FNode.ScaleControls.Both);
        // Works out to 153 wide (150 * 1.02) and 57.6 high (180 * 0.32), placed against the item
        // background.
        mCostButton.AddSimpleConstraintY(mItemBGSize.y * 0.32f, null, Sides.Bottom, Sides.Top, -5.0f, FNode.ScaleControls.Both);
        mVisualBackground.AddChild(mCostButton);
        
        if (mSpinnerCollider == null)
        {
            mSpinnerCollider = new FUICollider("PurchaseItemSpinnerCollider", false);
        }
        
        // Sized and constrained like mBackground so the overlay spans the whole screen when it is
        // added during an IAP purchase.
        mSpinnerCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mSpinnerCollider.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0.0f, FNode.ScaleControls.Both);
        mSpinnerCollider.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0.0f, FNode.ScaleControls.Both);
        
        if (mSpinner == null)
        {
            mSpinner = new FSprite("UIGear.png");
            // A repeat with a count of -1 wraps a tween that adds 360 degrees of rotation every
            // 1.5 seconds.
            mSpinner.AddAction(new FNodeActionRepeat(-1, new FNodeActionTweenPropertyByFloat(1.5f, "Rotation", 360.0f)));
        }
        
        mSpinner.AddSimpleConstraintX(64.0f, null, Sides.Center, Sides.Center, 0.0f, FNode.ScaleControls.Both);
        mSpinner.AddSimpleConstraintY(64.0f, null, Sides.Middle, Sides.Middle, 0.0f, FNode.ScaleControls.Both);
        
        mSpinnerCollider.AddChild(mSpinner);

        // The old character is stopped and released before a new one is made, so repeated Layout
        // calls do not pile up character nodes; after this block mCharacter is always null.
        if (mCharacter != null)
        {
            mCharacter.StopAllActions();
            FVisualDefinition.ReleaseNode(mCharacter);
            mCharacter = null;
        }
        
        if (mCharacter == null)
        {
            string cType = string.Empty;
            // The exclusive range yields 0 to 5, so one of the six cases always matches and the
            // default branch does not run.
            int cRand = FRandom.Generic.RangeIntExclusive(0, 6);
            switch (cRand)
            {
                case 0:
                    cType = "Chieftain";
                    break;
                case 1:
                    cType = "Warrior";
                    break;
                case 2:
                    cType = "Villager";
                    break;
                case 3:
                    cType = "Priest";
                    break;
                case 4:
                    cType = "Archer";
                    break;
                case 5:
                    cType = "Hunter";
                    break;
                default:
                    break;
            }
            
            FItemType iType = FApp.ItemTypeManager.GetDefaultType(cType);
            // If no default item type exists for the chosen name, mCharacter stays null and the
            // dialog has no character.
            if (iType != null)
            {
                mCharacter = iType.CreateVisual(null, FWorld.cDefaultTileSize);
            }
        }

        if (mCharacter != null)
        {
            mCharacter.AddSimpleConstraintX(cCharacterSize.x, null, Sides.Left, Sides.Left, 36.0f);
            mCharacter.AddSimpleConstraintY(cCharacterSize.y, null, Sides.Middle, Sides.Middle, -60.0f);
            mDialog.AddChild(mCharacter);
            
            // The victory loop is added only when the visual is an FGameObjectNode whose animation
            // definition has a "Victory" animation.
            FGameObjectNode goNode = mCharacter as FGameObjectNode;
            if (goNode != null)
            {
                int victoryAnimID = FAnimDefManager.GetAnimTypeID("Victory");
                if (goNode.AnimDef.HasAnim(victoryAnimID))
                {
                    FNodeActionRepeat viAction = new FNodeActionRepeat(-1, new FNodeActionPlayAnimType(victoryAnimID, true, null));
                    mCharacter.AddAction(viAction);
                }
            }
        }

        // Runs after every child and constraint above has been set up.
        ResizeChildren();
    }
    
    public void SetStoreItemConsumable(FConsumableProto pc, System.Action purchaseAction = null)
    {
        mStoreItemType = StoreItemTypes.Consumable;
        
        // Sets the item visual, the title, the per-purchase quantity in the visual label and the
        // details; RefreshStoreItemConsumable then writes the question text and the button tint.
        SetVisual(pc.VisualDefinition);
        mCostButton.SetText(FLoc.GetString("BuyButton"));
        mTitle.Text = pc.VisibleName;
        mVisualTitle.Text = pc.BuyAmount.ToString();
        mDetails.Text = pc.Details;
        mConsumable = pc;
        
        if (purchaseAction != null)
        {
            mPurchaseAction += purchaseAction;
        }
        
        RefreshStoreItemConsumable();
    }
    
    /// <summary>
    /// Upgrades take no callback; the cost button shows the numeric cost, and the visual label is
    /// cleared.
    /// </summary>
    public void SetStoreItemUpgrade(FUpgrade upgrade)
    {
        mStoreItemType = StoreItemTypes.Upgrade;
        
        SetVisual(upgrade.VisualDefinition);
        mCostButton.SetText(upgrade.Cost.ToString(), "DimboBodyStroke", 32.0f);
        mTitle.Text = upgrade.VisibleName;
        mVisualTitle.Text = string.Empty;
        mDetails.Text = upgrade.Details;
        mUpgrade = upgrade;
        mPurchaseQuestion.Text = FLoc.GetString("PurchaseQuestion");
        
        RefreshStoreItemUpgrade();
    }
    
    public void SetStoreItemIAP(FIAPPack pack, System.Action completeAction = null, System.Action canceledAction = null)
    {
        mStoreItemType = StoreItemTypes.IAP;
        
        // Falls back to a default icon when Icon is null or empty, and adds the extension when it
        // is missing, so an icon of "Gems" becomes "Gems.png".
        string visual = string.IsNullOrEmpty(pack.Icon) ? "PurchaseGold02.png" : pack.Icon;
        if (!visual.EndsWith(".png"))
        {
            visual += ".png";
        }
        
        if (mItemVisual != null)
        {
            FVisualDefinition.ReleaseNode(mItemVisual);
            mItemVisual = null;
        }
        // The sprite is made directly rather than through a visual definition, yet it is still
        // released through FVisualDefinition.ReleaseNode when the next visual replaces it.
        mItemVisual = new FSprite("PurchaseItemIAPVisual", visual);
        SetItemVisualConstraints();
        
        // With no network, or a pack that reports not ready, the button is disabled and shows the
        // no-connection text instead of a price.
        if (Application.internetReachability == NetworkReachability.NotReachable ||
            !pack.IsReady())
        {
            mCostButton.SetText(FLoc.GetString("NoConnection"), "DimboBodyStroke", 32.0f);
            mCostButton.Enable(false);
        }
        else
        {
            // Real-money packs show the store's formatted price string; packs in any other
            // currency show their numeric Cost.
            mCostButton.SetText(pack.Currency == FPlayerData.Currency.Money ? pack.ExternalCostString : pack.Cost.ToString(), "DimboBodyStroke", 32.0f);
            mCostButton.Label.BlankMissingGlyphs = true;
            mCostButton.Enable(true);
        }
        
        mTitle.Text = pack.VisibleName;
        mVisualTitle.Text = string.Empty;
        
        // When a consumable proto has the same name as the pack, the details come from a per-pack
        // localisation key formatted with that proto's BoostAmount; otherwise the pack's own
        // Details text is used.
        FConsumableProto cProto = FApp.ConsumableManager.GetConsumableProto(pack.Name);
        if (cProto != null)
        {
            mDetails.Text = FLoc.Format("IAP." + pack.Name + ".Details", cProto.BoostAmount);
        }
        else
        {
            mDetails.Text = pack.Details;
        }
        
        mIAPPack = pack;
        mPurchaseQuestion.Text = FLoc.GetString("PurchaseQuestion");
        
        RefreshStoreItemIAP();
        
        // Assigned after the refresh, and they replace any callbacks left from an earlier pack.
        mIAPPurchaseCompleteAction = completeAction;
        mIAPPurchaseCanceledAction = canceledAction;
    }
    
    /// <summary>
    /// Empty arguments leave the current text alone; call this after a SetStoreItem method, since
    /// those overwrite the title and details.
    /// </summary>
    public void SetAlternateText(string title = "", string details = "")
    {
        if (!string.IsNullOrEmpty(title))
        {
            mTitle.Text = title;
        }
        
        if (!string.IsNullOrEmpty(details))
        {
            mDetails.Text = details;
        }
    }
    
    protected void RefreshStoreItemConsumable()
    {
        if (mConsumable == null)
        {
            return;
        }
        
        int amount = FApp.PlayerData.GetConsumableAmount(mConsumable.Name);
        // An amount of 0 switches to the out-of-stock message; any other amount shows the purchase
        // question with the current count.
        if (amount == 0)
        {
            mPurchaseQuestion.Text = FLoc.Format("Consumable.Out.Details", mConsumable.VisibleName, mConsumable.BuyAmount, mConsumable.BuyCost);
        }
        else
        {
            mPurchaseQuestion.Text = FLoc.Format("PurchaseQuestion.Consumable", amount, mConsumable.VisibleName, mConsumable.BuyAmount, mConsumable.BuyCost);
        }
        
        // The button stays enabled even when the player cannot afford the item and is only tinted
        // gray, so a press can still show the insufficient-funds popup.
        mCostButton.Enable(true);
        
        if (mConsumable.CanAfford())
        {
            mCostButton.Color = Color.white;
        }
        else
        {
            mCostButton.Color = Color.gray;
        }
    }
    
    protected void RefreshStoreItemUpgrade()
    {
        if (mUpgrade == null)
        {
            return;
        }
        
        // Same pattern as the consumable refresh: the button is always enabled, and gray means
        // unaffordable.
        mPurchaseQuestion.Text = FLoc.Format("PurchaseQuestion.Upgrade", mUpgrade.VisibleName, mUpgrade.Cost);
        
        mCostButton.Enable(true);
        
        if (mUpgrade.CanAfford() == true)
        {
            mCostButton.Color = Color.white;
        }
        else
        {
            mCostButton.Color = Color.gray;
        }
    }
    
    protected void RefreshStoreItemIAP()
    {
        if (mIAPPack == null)
        {
            return;
        }
        
        // Unlike the other two refresh methods, this one disables the button and tints it gray
        // when no purchase is possible.
        if (Application.internetReachability == NetworkReachability.NotReachable ||
            !mIAPPack.IsReady())
        {
            mPurchaseQuestion.Text = FLoc.GetString("IAP.NoConnection");
            mCostButton.Enable(false);
            mCostButton.Color = Color.gray;
        }
        else
        {
            // Non-money packs reuse the upgrade question format with their numeric cost.
            mPurchaseQuestion.Text = mIAPPack.Currency == FPlayerData.Currency.Money ?
                FLoc.Format("PurchaseQuestion.IAP", mIAPPack.PurchaseDetailName, mIAPPack.ExternalCostString) :
                FLoc.Format("PurchaseQuestion.Upgrade", mIAPPack.PurchaseDetailName, mIAPPack.Cost);
            mPurchaseQuestion.BlankMissingGlyphs = true;
            mCostButton.Enable(true);
            mCostButton.Color = Color.white;
        }
    }
    
    public void SetVisual (FVisualDefinition visualDef, float animSpeed = 0.0f)
    {
        // A null definition leaves the current visual in place; once the old visual is released, a
        // null AllocateNode result leaves the page with no visual.
        if (visualDef == null)
        {
            return;
        }
        
        if (mItemVisual != null)
        {
            FVisualDefinition.ReleaseNode(mItemVisual);
            mItemVisual = null;
        }
        mItemVisual = visualDef.AllocateNode();
        if (mItemVisual == null)
        {
            return;
        }
        
        SetItemVisualConstraints();
            
        if (FUtil.Valid(Name))
        {
            // A "StoreItemVisual" suffix is added to the page name only when FUtil.Valid accepts
            // the name.
            mItemVisual.Name = Name + "StoreItemVisual";
        }
            
        mItemVisual.SetAnimSpeed(animSpeed);
    }
    
    /// <summary>
    /// Requires a non-null mItemVisual and the mVisualBackground built by Layout; the visual is a
    /// 100-point square raised 20 points from the background's bottom.
    /// </summary>
    protected void SetItemVisualConstraints()
    {
        mItemVisual.AddSimpleConstraintX(mItemPicSize, null, Sides.Center, Sides.Center, 0.0f);
        mItemVisual.AddSimpleConstraintY(mItemPicSize, null, Sides.Bottom, Sides.Bottom, 20.0f);
        mVisualBackground.AddChild(mItemVisual);
    }
    
    public override void HandleAddedToStage ()
    {
        base.HandleAddedToStage();
        
        // Only mDialog transitions; the full-screen background is not animated.
        TransitionIn(mDialog);
    }
    
    protected void HandleBackButton (FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        ClearPopups();
        TransitionOut(mDialog);
        
        // Non-null only after SetStoreItemIAP was given a cancel handler.
        if (mIAPPurchaseCanceledAction != null)
        {
            mIAPPurchaseCanceledAction();
        }
    }
    
    /// <summary>
    /// Acts like the back button without its sound, and returns true for every item type.
    /// </summary>
    public override bool HandleAndroidBackButton()
    {
        ClearPopups();
        TransitionOut(mDialog);
        if (mIAPPurchaseCanceledAction != null)
        {
            mIAPPurchaseCanceledAction();
        }
        return true;
    }
    
    protected void HandlePurchaseButtonPress (FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        // Each kind is handled only when its field is set as well, so a type without its item
        // falls through and does nothing.
        if (mStoreItemType == StoreItemTypes.Consumable && mConsumable != null)
        {
            if (mConsumable.CanAfford() == false)
            {
                FApp.SoundManager.PlaySoundSet("UIConsumablePurchaseFail");
                
                // Shows "InsufficientFunds" at the touch position, anchored to the cost button,
                // for 1 second, and stops before any purchase is attempted.
                FUIPopup popup = StartPopup();
                popup.SetString(mCostButton, false, touch.Position, string.Empty, FLoc.GetString("InsufficientFunds"), string.Empty, false, false);
                popup.Timeout = 1.0f;
                FinishPopup(popup);
                
                return;
            }

            // Purchase can still fail after the affordability check passes; then only the fail
            // sound plays.
            if (mConsumable.Purchase() == false)
            {
                FApp.SoundManager.PlaySoundSet("UIConsumablePurchaseFail");
                return;
            }
            
            FApp.SoundManager.PlaySoundSet("UIConsumablePurchaseSuccess");
            // Refreshed so the question text shows the new owned amount and the tint shows whether
            // another purchase is affordable.
            RefreshStoreItemConsumable();
            
            PlayFanfare();
            
            if (mPurchaseAction != null)
            {
                mPurchaseAction();
            }
        }
        else if (mStoreItemType == StoreItemTypes.Upgrade && mUpgrade != null)
        {
            if (mUpgrade.CanAfford() == false)
            {
                FApp.SoundManager.PlaySoundSet("UIConsumablePurchaseFail");
                
                FUIPopup popup = StartPopup();
                popup.SetString(mCostButton, false, touch.Position, string.Empty, FLoc.GetString("InsufficientFunds"), string.Empty, false, false);
                popup.Timeout = 1.0f;
                FinishPopup(popup);
                
                return;
            }
    
            // Affordability is checked here, and ConfirmUpgradePurchase then does the purchase and
            // the closing.
            ConfirmUpgradePurchase();
            
            RefreshStoreItemUpgrade();
        }
        else if (mStoreItemType == StoreItemTypes.IAP && mIAPPack != null)
        {
            // The overlay and darkened dialog stay up until the store calls back through
            // ConfirmIAPPurchase or CancelIAPPurchase.
            RefreshStoreItemIAP();
            AddChild(mSpinnerCollider);
            mDialog.Color = mDarkenColor;
            
            FIAPManager.BuyPack(mIAPPack.Name, ConfirmIAPPurchase, CancelIAPPurchase);
        }
    }
    
    protected void ConfirmUpgradePurchase()
    {
        if (mUpgrade == null)
        {
            return;
        }

        // On failure, only the fail sound plays and the dialog stays open.
        if (mUpgrade.Purchase(false) == false)
        {
            FApp.SoundManager.PlaySoundSet("UIUpgradePurchaseFail");
            return;
        }
        
        PlayFanfare();

        FApp.SoundManager.PlaySoundSet("UIUpgradePurchaseSuccess");
        mCostButton.Enable(false);
        
        // The close waits 0.4 seconds and is run as an action on mCostButton, so the fanfare can
        // show before the dialog transitions out.
        FNodeActionSequence delayThenHide = new FNodeActionSequence(new FNodeAction[] {
            new FNodeActionDelay(0.4f),
            new FNodeActionCallMethod(
                delegate() {
                    ClearPopups();
                    TransitionOut(mDialog);
                })
        });
        mCostButton.AddAction(delayThenHide);
        
        // Refreshes the HUD pages after a successful purchase.
        FApp.HUD.RefreshPages();
    }
    
    protected void ConfirmIAPPurchase()
    {
        // The overlay and tint are restored before the null check, so the dialog is usable again
        // even when no pack is stored.
        RemoveChild(mSpinnerCollider);
        mDialog.Color = Color.white;
        
        if (mIAPPack == null)
        {
            return;
        }
        
        PlayFanfare();
        
        FApp.SoundManager.PlaySoundSet("UIUpgradePurchaseSuccess");
        // Packs that can be bought again stay open for another purchase unless CloseAfterPurchase
        // is set; otherwise the dialog closes after 0.4 seconds, as it does for upgrades.
        if (mIAPPack.SinglePurchase || CloseAfterPurchase)
        {
            mCostButton.Enable(false);
            FNodeActionSequence delayThenHide = new FNodeActionSequence(new FNodeAction[] {
                new FNodeActionDelay(0.4f),
                new FNodeActionCallMethod(
                    delegate() {
                        ClearPopups();
                        TransitionOut(mDialog);
                    })
            });
            mCostButton.AddAction(delayThenHide);
        }
        
        // The completion callback runs before the HUD refresh, whether or not the dialog is
        // closing.
        if (mIAPPurchaseCompleteAction != null)
        {
            mIAPPurchaseCompleteAction();
        }
        
        FApp.HUD.RefreshPages();
    }
    
    protected void CancelIAPPurchase()
    {
        RemoveChild(mSpinnerCollider);
        mDialog.Color = Color.white;
        
        if (mIAPPurchaseCanceledAction != null)
        {
            mIAPPurchaseCanceledAction();
        }
    }
    
    /// <summary>
    /// Places two effect nodes at plus and minus half the cost button's width, tilted -30 and +30
    /// degrees, drawn at sortZ 1000 with a 1.5-second lifespan; a 153-wide button puts them at x =
    /// -76.5 and 76.5.
    /// </summary>
    protected void PlayFanfare()
    {
        float widthOffset = mCostButton.Width * 0.5f;
        
        FNode pair1 = new FGameObjectNode("Prefabs/FX/FXGiftBoxGold");
        pair1.sortZ = 1000.0f;
        pair1.BeginLifespan(1.5f);
        pair1.Position = new Vector2(-widthOffset, 0.0f);
        pair1.Rotation = -30.0f;
        
        FNode pair2 = new FGameObjectNode("Prefabs/FX/FXGiftBoxGold");
        pair2.sortZ = 1000.0f;
        pair2.BeginLifespan(1.5f);
        pair2.Position = new Vector2(widthOffset, 0.0f);
        pair2.Rotation = 30.0f;
        
        mCostButton.AddChild(pair1);
        mCostButton.AddChild(pair2);
    }
}
