using System;
using UnityEngine;

public class FStoreItemButton : FUIButton
{
	protected FSprite mIcon;
	protected FLabel mButtonLabel;

	public FStoreItemButton(string name) : base(name)
	{
	}
	
	public FSprite Icon
	{
		get
		{
			return mIcon;
		}
	}
	
	/// <summary>
	/// Centres the icon (and any existing label text) horizontally in buttonWidth. With no text, a
	/// 35-wide icon in a 200-wide button starts at (200-35)*0.5 = 82.5. With text 100 wide and
	/// spacing 5, the total is 140, so the icon starts at 30 and the label's left edge at 70.
	/// </summary>
	public void AddIcon(string iconName, float iconSize, float iconLabelSpacing, float buttonWidth)
	{
		//starting position by centering icon in the mCostButton
		float startingPos = (buttonWidth - iconSize) * 0.5f;

		// If we have text, adjust the start position to center both the icon and text
		float labelWidth = 0f;
		// The label is repositioned whenever it has text, even when iconName is null, so room for
		// the icon is still reserved.
		if(mLabel != null && !string.IsNullOrEmpty(mLabel.Text))
		{
			// Get the total scale available for drawing
			float availableWidth = buttonWidth;
			// This converts the button width into the label's unscaled units; for example, a scale
			// of 0.5 turns 200 into 400. Scales at or below Epsilon are skipped to avoid dividing
			// by zero.
			if (mLabel.LocalScale.x > FUtil.Epsilon)
			{
				availableWidth /= mLabel.LocalScale.x;
			}

			// Rebuild text with proper ClipWidth for acurate TextWidth
			mLabel.TextParams.ClipWidth = availableWidth;
			// The text quads are rebuilt with the new ClipWidth before TextWidth is read, so the
			// width used for centring matches what will be drawn.
			mLabel.CreateTextQuads(0);
			labelWidth = mLabel.TextWidth;

			float totalWidth = iconSize + iconLabelSpacing + labelWidth;
			startingPos = (buttonWidth - totalWidth) * 0.5f;

			mLabel.AddSimpleConstraintX(labelWidth, null, FNode.Sides.Left, FNode.Sides.Left, startingPos + iconSize + iconLabelSpacing, FNode.ScaleControls.ChangeScaleIfNeededAllowShrink);
		}

		if(iconName != null)
		{
			mIcon = new FSprite(iconName);
			// The icon's left edge sits at startingPos and it is centred vertically, both within a
			// square of iconSize.
			mIcon.AddSimpleConstraintX(iconSize, null, FNode.Sides.Left, FNode.Sides.Left, startingPos, FNode.ScaleControls.ChangeScaleIfNeededAllowShrink);
			mIcon.AddSimpleConstraintY(iconSize, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.ChangeScaleIfNeededAllowShrink);
			AddChild(mIcon);
		}
	}
	
	/// <summary>
	/// Does nothing when no icon was added. Otherwise it detaches the icon and clears the field so
	/// Icon returns null.
	/// </summary>
	public void RemoveIcon()
	{
		if(mIcon != null)
		{
			RemoveChild(mIcon);
			mIcon = null;
		}
	}
}

/// <summary>
/// FStoreItem
/// </summary>
public class FStoreItem : FUIScrollListItem 
{
	/// <summary>
	/// This is static, so every store item shares it. Both the visual from SetVisual and the sprite
	/// for IAP packs use it for width and height.
	/// </summary>
	protected static float mItemPicSize = 100;
	/// <summary>
	/// These are fractions of the item size for the cost button. The x fraction is also passed to
	/// AddIcon as the button width, so the icon's centring matches the button's constraint.
	/// </summary>
	protected static Vector2 mCostButtonSizeMultiplier = new Vector2(0.94f, 0.22f);

	/// <summary>
	/// The value chosen here decides which branch GenericHandlePress takes and which of
	/// mConsumable, mUpgrade or mIAPPack it reads.
	/// </summary>
	public enum StoreItemTypes
	{
		None,
		IAP,
		Consumable,
		Upgrade
	}
	
	protected FNode mPanel = null;
	protected FSlicedSprite mBackground = null;
	protected FNode mItemVisual = null;
	protected FLabel mName = null;
	protected FUICollider mCollider = null;
	protected FStoreItemButton mCostButton = null;
	protected FSprite mOwnedCheckmark = null;
	
	protected StoreItemTypes mStoreItemType = StoreItemTypes.None;
	protected FConsumableProto mConsumable = null;
	protected FUpgrade mUpgrade = null;
	protected FIAPPack mIAPPack = null;

	/// <summary>
	/// Kept so the InitializeX methods can compute the cost button width for AddIcon after
	/// Initialize returns.
	/// </summary>
	protected Vector2 mPanelSize;

	//constructor
	public FStoreItem()
	{
	}
	
	/// <summary>
	/// Initialize
	/// </summary>
	protected void Initialize(Vector2 size)
	{
		// Each child node is created only while its field is null, but the constraints and
		// AddChild run on every call. Event handlers are subscribed only at creation, so calling
		// Initialize again does not attach them twice.
		base.Initialize();
		mPanelSize = size;
		
		if(mPanel == null)
		{
			mPanel = new FNode("StoreItemPanel");
		}
		// The panel takes 90% of the width and 76% of the height, hanging 4 units below the item's
		// top. The background just behind it is 77% tall.
		mPanel.AddSimpleConstraintX(size.x * 0.9f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.ChangeScaleIfNeededAllowShrink);
		mPanel.AddSimpleConstraintY(size.y * 0.76f, null, FNode.Sides.Top, FNode.Sides.Top, -4, FNode.ScaleControls.ChangeScaleIfNeededAllowShrink);
		AddChild(mPanel);
		
		if(mBackground == null)
		{
			mBackground = new FSlicedSprite("ButtonInternal.png", -1);
		}
		mBackground.AddSimpleConstraintX(size.x * 0.9f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.ChangeScaleIfNeededAllowShrink);
		mBackground.AddSimpleConstraintY(size.y * 0.77f, null, FNode.Sides.Top, FNode.Sides.Top, -4, FNode.ScaleControls.ChangeScaleIfNeededAllowShrink);
		mPanel.AddChild(mBackground);
		
		if(mCollider == null)
		{
			mCollider = new FUICollider(Name, false);
			mCollider.SignalRelease += HandleRelease;
		}
		// The collider spans the whole item, so a release anywhere on it reaches HandleRelease.
		mCollider.AddSimpleConstraintX(size.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.ChangeScaleIfNeededAllowShrink);
		mCollider.AddSimpleConstraintY(size.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.ChangeScaleIfNeededAllowShrink);
		AddChild(mCollider);
		
		float nameWidth = size.x * 0.8f;
		float nameHeight = 32;
		if(mName == null)
		{
			mName = new FLabel("DimboBody", string.Empty);
			// The colour comes from the localisation font table, falling back to the given hex
			// value.
			mName.Color = FLoc.GetFontColor("DialogBG01.DefaultTitle", FUtil.FromHex(this.Color, "4C260C"));
			mName.PointSize = nameHeight;
			// Long names shrink to fit the 32-point line, down to a minimum of 14.
			mName.ShrinkToFitContainer(true, nameHeight, 14f);
		}
		mName.AddSimpleConstraintX(nameWidth, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.ChangeScaleIfNeededAllowShrink);
		mName.AddSimpleConstraintY(nameHeight, null, FNode.Sides.Top, FNode.Sides.Top, -15f, FNode.ScaleControls.ChangeScaleIfNeededAllowShrink);
		mPanel.AddChild(mName);
		
		if(mOwnedCheckmark == null)
		{
			mOwnedCheckmark = new FSprite("Checkmark.png");
		}
		// The checkmark is pinned to the panel's bottom-right corner but is not added here. The
		// upgrade and IAP initialisers attach or detach it.
		mOwnedCheckmark.AddSimpleConstraintX(62f, mPanel, FNode.Sides.Right, FNode.Sides.Right, 0, FNode.ScaleControls.ChangeScaleIfNeededAllowShrink);
		mOwnedCheckmark.AddSimpleConstraintY(62f, mPanel, FNode.Sides.Bottom, FNode.Sides.Bottom, 0, FNode.ScaleControls.ChangeScaleIfNeededAllowShrink);
		
		if(mCostButton == null)
		{
			mCostButton = new FStoreItemButton("StoreItemButton");
			mCostButton.SetBackground("ButtonConfirm.png");
			mCostButton.SetText(FLoc.GetString("StoreViewButton"), "DimboBodyStroke", 32, Single.MinValue);
			// Button releases go to the same handler path as collider releases.
			mCostButton.HandleRelease += HandleButtonPress;
		}	
		// For an item sized 200x300, the button is 188 wide and 66 tall, aligned to the item's
		// bottom.
		mCostButton.AddSimpleConstraintX(size.x * mCostButtonSizeMultiplier.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.ChangeScaleIfNeededAllowShrink);
		mCostButton.AddSimpleConstraintY(size.y * mCostButtonSizeMultiplier.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 0, FNode.ScaleControls.ChangeScaleIfNeededAllowShrink);
		AddChild(mCostButton);
	}
	
	public void InitializeUpgrade(FUpgrade upgrade, Vector2 mScrollListItemSize)
	{
		// The type is set first, and Initialize must run before SetVisual and AddIcon, because
		// those need mPanel, mCostButton and mPanelSize.
		mStoreItemType = StoreItemTypes.Upgrade;
		Initialize(mScrollListItemSize);
		
		SetVisual(upgrade.VisualDefinition);
		mCostButton.AddIcon("IconCurrencyGold.png", 35, 5, mPanelSize.x * mCostButtonSizeMultiplier.x);
		mName.Text = upgrade.VisibleName;
		mUpgrade = upgrade;
		
		// Any upgrade not available for purchase gets a grey button and the checkmark, whatever
		// the reason.
		if(!mUpgrade.AvailableForPurchase())
		{
			mCostButton.Color = Color.gray;
			mPanel.AddChild(mOwnedCheckmark);
		}
		else
		{
			mCostButton.Color = Color.white;
			mPanel.RemoveChild(mOwnedCheckmark);
		}
	}
	
	public void InitializeIAP(FIAPPack pack, Vector2 mScrollListItemSize)
	{
		mStoreItemType = StoreItemTypes.IAP;
		Initialize(mScrollListItemSize);
		// Falls back to a default image when the pack has no icon, and appends the extension when
		// it is missing, so "Gems" becomes "Gems.png".
		string s = string.IsNullOrEmpty(pack.Icon) ? "PurchaseGold02.png" : pack.Icon;
		if(!s.EndsWith(".png"))
		{
			s += ".png";
		}
		// IAP packs get a plain sprite from the icon name rather than a node from a visual
		// definition.
		mItemVisual = new FSprite("StoreIAPVisual", s);
		mItemVisual.AddSimpleConstraintX(mItemPicSize, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.ChangeScaleIfNeededAllowShrink);
		mItemVisual.AddSimpleConstraintY(mItemPicSize, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 30, FNode.ScaleControls.ChangeScaleIfNeededAllowShrink);
		mPanel.AddChild(mItemVisual);
		
		// Only gold packs show the currency icon; other packs keep the label alone.
		if(pack.Currency == FPlayerData.Currency.Gold)
		{
			mCostButton.AddIcon("IconCurrencyGold.png", 35, 5, mPanelSize.x * mCostButtonSizeMultiplier.x);
		}
		mName.Text = pack.VisibleName;
		mIAPPack = pack;
		
		// There are three states here: an owned single-purchase pack is grey with a checkmark, a
		// pack with an unbought prereq is grey without one, and anything else is white.
		if(pack.SinglePurchase && FApp.PlayerData.HasPurchasedNonConsumableIAP(pack.Name))
		{
			mPanel.AddChild(mOwnedCheckmark);
			mCostButton.Color = Color.gray;
		}
		else if(!string.IsNullOrEmpty(pack.Prereq) && !FApp.PlayerData.HasPurchasedNonConsumableIAP(pack.Prereq))
		{
			mPanel.RemoveChild(mOwnedCheckmark);
			mCostButton.Color = Color.gray;
		}
		else
		{
			mPanel.RemoveChild(mOwnedCheckmark);
			mCostButton.Color = Color.white;
		}
	}
	
	public void InitializeConsumable(FConsumableProto pc, Vector2 mScrollListItemSize)
	{
		mStoreItemType = StoreItemTypes.Consumable;
		Initialize(mScrollListItemSize);
		SetVisual(pc.VisualDefinition);
		mCostButton.AddIcon("IconCurrencyGold.png", 35, 5, mPanelSize.x * mCostButtonSizeMultiplier.x);
		mName.Text = pc.VisibleName;
		mConsumable = pc;
		mCostButton.Color = Color.white;
	}

	//set the visual
	public void SetVisual(FVisualDefinition visualDef, float animSpeed = 0f)
	{
		// A null definition leaves any current visual in place.
		if(visualDef == null) return;
		
		// Remove existing visuals
		if(mItemVisual != null)
		{
			// The previous node is returned through ReleaseNode before a new one is allocated, so
			// only one visual is attached at a time.
			FVisualDefinition.ReleaseNode(mItemVisual);
			mItemVisual = null;
		}
		
		//add the icon to the button panel
		mItemVisual = visualDef.AllocateNode();
		// If allocation yields nothing, mItemVisual stays null and the panel shows no visual.
		if(mItemVisual == null) return;
		mItemVisual.AddSimpleConstraintX(mItemPicSize, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.ChangeScaleIfNeededAllowShrink);
		mItemVisual.AddSimpleConstraintY(mItemPicSize, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 30, FNode.ScaleControls.ChangeScaleIfNeededAllowShrink);
		if(FUtil.Valid(Name))
		{
			mItemVisual.Name = Name + "StoreItemVisual";
		}
		mPanel.AddChild(mItemVisual);
		
		//animate the icon
		mItemVisual.SetAnimSpeed(animSpeed, true);
	}
	
	/// <summary>
	/// Handle presses
	/// </summary>
	protected void HandleRelease(FUICollider collider, FTouch touch)
	{
		// Both the full-item collider and the cost button end up in GenericHandlePress.
		GenericHandlePress(touch);
	}
	protected void HandleButtonPress(FUIButton button, FTouch touch)
	{
		GenericHandlePress(touch);
	}
	protected void GenericHandlePress(FTouch touch)
	{
		// The sound plays and the store's popups are cleared before the type check, so this also
		// happens for None.
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PageStore.ClearPopups();
		switch(mStoreItemType)
		{
		case StoreItemTypes.Consumable:
			if(mConsumable != null)
			{
				// The callback refreshes the store page, so its items reflect the result once the
				// purchase page reports back.
				FApp.HUD.PagePurchaseItem.SetStoreItemConsumable(mConsumable, delegate()
				{
					FApp.HUD.PageStore.Refresh();
				});
				FApp.HUD.PushPage(FApp.HUD.PagePurchaseItem);
			}
			break;
		case StoreItemTypes.Upgrade:
			if(mUpgrade != null)
			{
				// Reasons are checked in order: locked, then prereq not owned, then already owned,
				// then a generic message. Only the first match is shown, anchored to the cost
				// button.
				if(!mUpgrade.AvailableForPurchase())
				{
					FApp.SoundManager.PlaySoundSet("UIFail");
					FUpgrade preReq = FUpgradeManager.GetUpgrade(mUpgrade.Prereq);
					FUIPopup p = FApp.HUD.PageStore.StartPopup();
					if(mUpgrade.IsLocked())//upgrade is optionally locked
					{
						p.SetString(mCostButton, true, Vector2.zero, string.Empty, FLoc.GetString("PurchaseUpgradeFailLocked"), string.Empty);
					}
					else if(preReq != null && !preReq.IsOwned())//pre-req upgrade exists and we've not yet unlocked it
					{
						p.SetString(mCostButton, true, Vector2.zero, string.Empty,
						            FLoc.Format("PurchaseUpgradeFailPrereqDescription", preReq.VisibleName), string.Empty);
					}
					else if(mUpgrade.IsOwned())//already owned
					{
						p.SetString(mCostButton, true, Vector2.zero, string.Empty,
						            FLoc.Format("PurchaseUpgradeFailAlreadyOwned", mUpgrade.VisibleName), string.Empty);
					}
					else//safety net, we should've never gotten here
					{
						p.SetString(mCostButton, true, Vector2.zero, string.Empty,
						            FLoc.GetString("PurchaseUpgradeFailPrereqDescriptionGeneric"), string.Empty);
					}
					// The timeout is set before FinishPopup, so the popup dismisses itself after
					// 2.
					p.Timeout = 2;
					FApp.HUD.PageStore.FinishPopup(p);
				}
				else
				{
					FApp.HUD.PagePurchaseItem.SetStoreItemUpgrade(mUpgrade);
					FApp.HUD.PushPage(FApp.HUD.PagePurchaseItem);
				}
			}
			break;
		case StoreItemTypes.IAP:
			if(mIAPPack != null)
			{
				//check prereqs
				bool showMessage = false;
				string message = null;
				// These checks mirror the grey states set in InitializeIAP.
				if(mIAPPack.SinglePurchase && FApp.PlayerData.HasPurchasedNonConsumableIAP(mIAPPack.Name))
				{
					//already purchased
					message = FLoc.Format("IAP.Single.Owned", mIAPPack.VisibleName);
					showMessage = true;
				}
				else if(!string.IsNullOrEmpty(mIAPPack.Prereq) && !FApp.PlayerData.HasPurchasedNonConsumableIAP(mIAPPack.Prereq))
				{
					FIAPPack pack = FIAPManager.GetPack(mIAPPack.Prereq);
					// If the prereq pack cannot be found, no message is set and the purchase page
					// opens as usual.
					if(pack != null)
					{
						//has a pre-req that hasn't been purchased yet
						message = FLoc.Format("IAP.MustBuyPrereq", pack.VisibleName);
						showMessage = true;
					}
				}
				
				if(showMessage)
				{
					FUIPopup p = FApp.HUD.PageStore.StartPopup();
					p.SetString(mCostButton, true, Vector2.zero, string.Empty, message, string.Empty);
					p.Timeout = 2;
					FApp.HUD.PageStore.FinishPopup(p);
				}
				else
				{
					FApp.HUD.PagePurchaseItem.SetStoreItemIAP(mIAPPack, null, null);
					FApp.HUD.PushPage(FApp.HUD.PagePurchaseItem);
				}
			}
			break;
		default:
			break;
		}
	}
}
