/*
 * Builds one special-offer tile for an in-app purchase pack: a sliced background, an icon sprite
 * and a name label, each placed by constraints against sizes from FPageSpecialOffer. SetupItem can
 * run again on the same node; the background and label are reused, while the icon sprite is
 * released and created anew on each call.
 */
using System;

using UnityEngine;

public class FSpecialOfferItem : FNode
{
	// Protected
	protected FSlicedSprite mItemBG;
	protected FNode mItemVisual;
	protected FLabel mItemInfo;
	
	public FSpecialOfferItem(string name)
		: base(name)
	{
	}
	
	public void SetupItem(string iap)
	{
		FIAPPack pack = FIAPManager.GetPack(iap);
		// An unknown pack id returns early and leaves any children from an earlier call as they
		// were.
		if( pack == null )
			return;
		// A pack without an icon gets a default image, and a name without the .png suffix gets
		// one, so "Gold" becomes "Gold.png".
		string iconName = string.IsNullOrEmpty(pack.Icon) ? "PurchaseGold02.png" : pack.Icon;
		if( !iconName.EndsWith(".png") )
			iconName += ".png";
		
		if( mItemBG == null )
			mItemBG = new FSlicedSprite("SpecialOfferItemBG"+iap, "ButtonInternalOutline.png");
		mItemBG.AddSimpleConstraintX(FPageSpecialOffer.cItemBGSize.x, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0);
		mItemBG.AddSimpleConstraintY(FPageSpecialOffer.cItemBGSize.y, null, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y, 0);
		this.AddChild(mItemBG);
		
		if( mItemVisual != null )
		{
			FVisualDefinition.ReleaseNode(mItemVisual);
			mItemVisual = null;
		}
		mItemVisual = new FSprite("SpecialOfferVisual"+iap, iconName);
		mItemVisual.AddSimpleConstraintX(FPageSpecialOffer.cItemSize.x, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0);
		// The icon is anchored 15 units below the tile's top edge, while the label below is
		// anchored to the bottom edge.
		mItemVisual.AddSimpleConstraintY(FPageSpecialOffer.cItemSize.y, null, FNode.Sides.TOP, FNode.Sides.TOP, 15);
		this.AddChild(mItemVisual);
		
		if( mItemInfo == null )
			mItemInfo = new FLabel("SpecialOfferItemInfo"+iap, "DimboBody", pack.VisibleName);
		mItemInfo.Text = pack.VisibleName;
		mItemInfo.PointSize = 42f;
		mItemInfo.ShrinkToFitContainer(true, 42f, 14f);
		mItemInfo.Color = FLoc.GetFontColor("SpecialOffer.Generic.ItemInfo", FUtil.FromHex(this.Color, "4C260C"));
		mItemInfo.AddSimpleConstraintX(FPageSpecialOffer.cItemBGSize.x - 10, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0);
		mItemInfo.AddSimpleConstraintY(50, null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, -5);
		this.AddChild(mItemInfo);
	}
}
