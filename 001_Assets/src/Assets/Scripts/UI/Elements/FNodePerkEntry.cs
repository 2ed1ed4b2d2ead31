using UnityEngine;

///
/// Perk entry for Pinball -- one perk with description text, title text, and a toggle
///
public class FNodePerkEntry : FNode {
	
	#region IVars
	
	public event System.Action<FNodePerkEntry> PerkChangedEvent;
	
	protected FSlicedSprite mBackground;
	protected FUICollider mBackgroundCollider;
	protected FNode mButtonBackground;
	protected FUIVisualText mButton;
	protected Vector2 mButtonBGSize;
	
	protected FUIToggleButton mToggle;
	protected FSprite mToggleLock;
	protected bool mActivated = false;
	
	protected FNode mIdleFX;
	
	protected FLabel mPerkName;
	protected FLabel mPerkDetails;
	#endregion
	
	#region Properties
	public FUIToggleButton Toggle {
		get { return this.mToggle; }
	}

	public bool Activated {
		get {
			return this.mActivated;
		}
		set {
			if ( this.mActivated != value ) {
			
				// set the toggle
				this.mActivated = value;
				this.Refresh();

				// fire event
				if (null != this.PerkChangedEvent) {
					this.PerkChangedEvent( this );
				}
			}
		}
	}
	
	public FPerk Perk { get; set; }
	#endregion


	/// <summary>
	/// Initialize instance without a perk.
	/// </summary>
	public FNodePerkEntry() : base() {
		this.Perk = null;
	}
	
	/// <summary>
	/// Initialize instance with provided perk ref and size.
	/// </summary>
	/// <param name="size"></param>
	/// <param name="perk"></param>
	public FNodePerkEntry( Vector2 size, FPerk perk ): base() {
		this.Initialize( size, perk );
	}
	
	
	#region Runtime
	
	/// <summary>
	/// Initialize instance
	/// </summary>
	/// <param name="size"></param>
	/// <param name="perk"></param>
	public void Initialize( Vector2 size, FPerk perk ) {
		if (null == perk) {
			return;
		}

		this.Perk = perk;

		// background
		if (null == this.mBackground) {
			this.mBackground = new FSlicedSprite("BoostEntryBG","DialogBGStoneInset.png");
		}
		this.mBackground.AddSimpleConstraintX( size.x );
		this.mBackground.AddSimpleConstraintY( size.y );
		this.AddChild( this.mBackground );
		
		// background input
		if (null == this.mBackgroundCollider) {
			this.mBackgroundCollider = new FUICollider("BoostEntryBGCollider",false);			
			this.mBackgroundCollider.SignalRelease += this.HandlePerkBG;
		}
		
		this.mBackgroundCollider.AddSimpleConstraintX( size.x );
		this.mBackgroundCollider.AddSimpleConstraintY( size.y );
		this.AddChild( this.mBackgroundCollider );
		
		
		float baseButW = size.y - 26f;
		this.mButtonBGSize = new Vector2(baseButW, baseButW); 
		
		// button background
		if (null == this.mButtonBackground) {
			this.mButtonBackground = new FNode("PerkBackground");
		}
		this.mButtonBackground.AddSimpleConstraintX( baseButW, null, FConst.CONST_LEFT, FConst.CONST_LEFT, 13f );
		this.mButtonBackground.AddSimpleConstraintY( baseButW );
		this.AddChild( this.mButtonBackground );
		
		
		// perk button
		if (null == this.mButton) {
			this.mButton = new FUIVisualText("PerkButton");
			this.mButton.SetVisual( this.Perk.VisualDefinition );
			this.mButton.HandleRelease += this.HandlePerkButton;
		}
		
		// make button collider a little wider than the button
		
		float cbw = 1.15f;
		float colw = baseButW * cbw;
		this.mButton.AddCollider();
		this.mButton.AddSimpleConstraintX( colw );
		this.mButton.AddSimpleConstraintY( colw );
		
		this.mButtonBackground.AddChild( this.mButton );
		

		
		// toggle button
		if (null == this.mToggle) {
			this.mToggle = new FUIToggleButton("TogglePerk");
			this.mToggle.SetForeground("ButtonOn.png");
			this.mToggle.SetForegroundUnchecked("ButtonOff.png");
			this.mToggle.HandleRelease += this.HandleToggleButton;
		}
		float baseTogW = baseButW * 0.85f;
		this.mToggle.AddSimpleConstraintX( baseTogW, null, FConst.CONST_RIGHT, FConst.CONST_RIGHT, -13f );
		this.mToggle.AddSimpleConstraintY( baseTogW );
		this.AddChild( this.mToggle );
		
		// toggle button - lock
		if (null == this.mToggleLock) {
			this.mToggleLock = new FSprite("MetaMapLock.png");
			this.mToggleLock.AddSimpleConstraintX(baseTogW);
			this.mToggleLock.AddSimpleConstraintY(baseTogW);
		}
		
		
		// initialize toggle state
		this.Activated = false;
		
		// indicator for fx 
		if (null != this.mIdleFX) {
			this.mButtonBackground.RemoveChild( this.mIdleFX );
		}
		
		Vector2 outPad = new Vector2(10f, 9f);

		float labSep = 2f;

		
		// title
		if (null == this.mPerkName) {
			this.mPerkName = new FLabel("DimboBodyStroke", this.Perk.VisibleName);
			this.mPerkName.Color = Color.white;
			this.mPerkName.ShrinkToFitContainer(true, 48f, 12f);
		}
		this.mPerkName.AddConstraint(FConst.CONST_LEFT, this.mButtonBackground, FConst.CONST_RIGHT, outPad.x);
		this.mPerkName.AddConstraint(FConst.CONST_RIGHT, this.mToggle, FConst.CONST_LEFT, -outPad.x);
		this.mPerkName.AddSimpleConstraintY( 0.67f*this.mButtonBGSize.y, null, FConst.CONST_TOP, FConst.CONST_TOP, -outPad.y );
		this.AddChild( this.mPerkName );
		
		// detail
		if (null == this.mPerkDetails) {
			this.mPerkDetails = new FLabel("DimboBody", this.Perk.Details);
			this.mPerkDetails.Color = FUtil.FromHex(this.Color, "DDDDFF");
			this.mPerkDetails.ShrinkToFitContainer(true, 36f, 12f);
		}
		this.mPerkDetails.AddConstraint(FConst.CONST_LEFT, this.mButtonBackground, FConst.CONST_RIGHT, outPad.x);
		this.mPerkDetails.AddConstraint(FConst.CONST_RIGHT, this.mToggle, FConst.CONST_LEFT, -outPad.x);
		this.mPerkDetails.AddConstraint(FConst.CONST_TOP, this.mPerkName, FConst.CONST_BOTTOM, -labSep);
		this.mPerkDetails.AddConstraint(FConst.CONST_BOTTOM, null, FConst.CONST_BOTTOM, outPad.y);
		this.AddChild( this.mPerkDetails );
	}

	
	#endregion

	#region Internals
	
	/// <summary>
	/// Handle a perk button click (target for button & bg for increased hitbox clarity).
	/// </summary>
	/// <param name="collider">Collider.</param>
	/// <param name="touch">Touch.</param>
	protected void HandlePerkBG(FUICollider collider, FTouch touch) {
		this.DoPerkButton( this.mButton, touch );
	}
	
	/// <summary>
	/// Handle a perk button click.
	/// </summary>
	/// <param name="button">Button.</param>
	/// <param name="touch">Touch.</param>
	protected void HandlePerkButton(FUIVisualText button, FTouch touch) {
		this.DoPerkButton( button, touch );
	}
	
	/// <summary>
	/// Do the perk button activose (activation or deactivation based on current state).
	/// </summary>
	/// <param name="button">Button.</param>
	/// <param name="touch">Touch.</param>
	protected void DoPerkButton(FUIVisualText button, FTouch touch) {
		if (null == this.Perk) {
			return;
		}
		
		// if perk is unavailable no toggle
		if (false == this.IsPerkAvailable()) {
			return;
		}

		// if can't activate or deactivate, show popup (but don't change state)
		if ( false == this.Activated && false == FApp.HUD.PagePerks.IsPerkOkToActivate( this.Perk )) {
			FApp.HUD.PagePerks.ShowForcedPopupIfNeeded();
			return;
		}
		if ( true == this.Activated && false == FApp.HUD.PagePerks.IsPerkOkToDeactivate( this.Perk )) {
			FApp.HUD.PagePerks.ShowForcedPopupIfNeeded();
			return;
		}
		
		int numActivated = FApp.HUD.PagePerks.GetNumActivated();

		if (false == this.Activated && FApp.PlayerData.Perks - numActivated < 0) {
			
			FApp.SoundManager.PlaySoundSet("UIButton");
			this.Refresh();

			// player does not have enough perk inventory to activate a perk - suggest purchase
			FIAPPack pack = FPagePerks.GetJustInTimePerksPack();
			if (null != pack) {
				
				FApp.HUD.PagePurchaseItem.SetStoreItemIAP( pack, 
				          				() => { this.DoPerkButton(button, touch); } 
				          				, () => { this.Refresh(); } );
				FApp.HUD.PagePurchaseItem.CloseAfterPurchase = true;
				FApp.HUD.PushPage(FApp.HUD.PagePurchaseItem);
			}
			
		} else {
			this.Activated = (false == this.Activated);
			FApp.SoundManager.PlaySoundSet("UIButton");
			if (this.Activated) {
				
				// when you click the button, make a FX
				FNode node = new FGameObjectNode("Prefabs/FX/FXBoosterPickStart");
				node.sortZ = 1000f;
				node.BeginLifespan(1.5f);
				node.Position = new Vector2(0f,0f);
				
				// show idle FX beneath button
				if (null == this.mIdleFX) {
					this.mIdleFX = new FGameObjectNode("Prefabs/FX/FXBoosterPickIdle");
					this.mIdleFX.sortZ = 1000f;
					this.mIdleFX.Position = new Vector2(0f,0f);
				}
				this.mButtonBackground.AddChild(this.mIdleFX);
				this.mButton.MoveToTop();
				
				this.mButtonBackground.AddChild(node);
			} else {
				if (null != this.mIdleFX) {
					this.mButtonBackground.RemoveChild( this.mIdleFX );
				}
			}
		}
	
	}
	
	/// <summary>
	/// Handle a perk toggle click on the toggle button.
	/// </summary>
	/// <param name="button">Button.</param>
	/// <param name="touch">Touch.</param>
	protected void HandleToggleButton(FUIButton button, FTouch touch) {
		this.HandlePerkButton( null, touch );
	}
	
	/// <summary>
	/// Whether the perk option is available.
	/// </summary>
	/// <returns><c>true</c>, if perk was enabled, <c>false</c> otherwise.</returns>
	public bool IsPerkAvailable() {
		if (null == this.Perk) {
			return false;
		}
		
		// if perk is unlocked, yep
		if (true == this.Perk.IsUnlocked()) {
			return true;
		}
		return false;
	}
	
	#endregion
	
	#region FNode

	public override void Refresh ()
	{
		base.Refresh ();

		// toggle availability based on perk set and make sure lock is not a child
		if (this.IsPerkAvailable()) {
			
			if (false == this.Activated && FApp.HUD.PagePerks.IsPerkOkToActivate( this.Perk ) ||
				true == this.Activated && FApp.HUD.PagePerks.IsPerkOkToDeactivate( this.Perk )) {
				this.mToggle.Enable(true, false);
			} else {
				this.mToggle.Enable(false, false);
			}
			this.mToggleLock.RemoveFromContainer();
			
		// locked
		} else {
			this.mToggle.Enable(false, false);
			this.mToggle.AddChild( this.mToggleLock );
		}
		
		if (null != this.mButton) {
			this.mButton.ResizeChildren();
		}
		if (null != this.mToggle) {
			this.mToggle.Checked = this.Activated;
		}
		
		// stop idle FX if non-active
		if (null != this.mButtonBackground && false == this.Activated && null != this.mIdleFX) {
			this.mButtonBackground.RemoveChild(this.mIdleFX);
		}
	}
	#endregion
}
