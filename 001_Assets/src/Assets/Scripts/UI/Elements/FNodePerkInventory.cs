///
/// Perk Inventory for Pinball (contains a button to show store to purcchase more inventory
/// Contains count of inventory available
///
public class FNodePerkInventory : FNode {

	#region IVars
	
	protected FUIButton mButton;
	protected FUIPinballText mCountPinball;
	#endregion
	
	#region Properties
	
	public FUIPinballText CountPinball {
		get { return this.mCountPinball; }
	}
	#endregion


	public FNodePerkInventory( float size ) : base() {

		// button
		this.mButton = new FUIButton("PerkInventoryButton");
		this.mButton.SetBackground("ButtonBooster02.png", size, size);
		this.mButton.AddSimpleConstraintX(size);
		this.mButton.AddSimpleConstraintY(size);
		this.mButton.HandleRelease += (button, touch) => {
			this.ShowPerkPurchase();
		};
		this.AddChild( this.mButton );

		// perk icon
		float aSize = 0.7f * size;
		FSprite perks = new FSprite("PerksIcon.png");
		perks.AddSimpleConstraintX(aSize);
		perks.AddSimpleConstraintY(aSize);
		this.mButton.AddChild( perks );

		// inventory number
		this.mCountPinball = new FUIPinballText("DimboBodyStroke", string.Empty);
		this.mCountPinball.PointSize = 30f;
		this.mCountPinball.ShrinkToFitContainer(true, this.mCountPinball.PointSize, 5f);
		this.mCountPinball.AddSimpleConstraintX(	0.45f * size,
		                                      null, FConst.CONST_RIGHT, FConst.CONST_RIGHT, -6f );
		this.mCountPinball.AddSimpleConstraintY(	0.4f * size,
		                                      null, FConst.CONST_BOTTOM, FConst.CONST_BOTTOM, 6f );
		this.mButton.AddChild( this.mCountPinball );
	}
	

	#region Runtime
	
	/// <summary>
	/// Show the purchase page for the just-in-time perks pack, if one is available.
	/// </summary>
	protected void ShowPerkPurchase() {
		
		// just-in-time purchase perks pack if available
		FIAPPack pack = FPagePerks.GetJustInTimePerksPack();
		if (null != pack) {
			FApp.HUD.PagePurchaseItem.CloseAfterPurchase = true;
			FApp.HUD.PagePurchaseItem.SetStoreItemIAP( pack , null, null );
			FApp.HUD.PushPage( FApp.HUD.PagePurchaseItem );
		}
	}
	
	#endregion
}
