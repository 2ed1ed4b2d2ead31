/*
 * A UI row showing one consumable's title, details and a Use or Buy button, laid out with size
 * constraints that are larger on widescreen. Initialize must succeed before Open, because Open
 * adds the entry to the consumable panel stored there. Open and Close fade Alpha over 0.1 seconds,
 * and Close detaches the entry once its fade ends. The action button passes the consumable to the
 * unit panel. During the wildcard tutorial, these actions flash the game page instead: opening any
 * other entry, closing the wildcard entry, or tapping the background.
 */
using UnityEngine;

public class FUIConsumableEntry : FNode
{
	protected FUICollider mCollider;
	protected FSlicedSprite mBackground;
	protected FUIUnitPanel mUnitPanel;
	protected FNode mConsumablePanel;
	
	protected FConsumableProto mConsumableProto;
	
	protected FLabel mTitle;
	protected FLabel mDetails;
	
	protected FUIButton mActionButton;
	/// <summary>
	/// Shared by all entries; the button's layout size is this times the widescreen scale.
	/// </summary>
	public static Vector2 cActionButtonSize = new Vector2(130, 64);
	/// <summary>
	/// Initialize raises this to 52 on widescreen; it caps the button text's shrink-to-fit here and
	/// in UpdateConsumableInventory.
	/// </summary>
	protected float cButPtSize = 42;
	
	/// <summary>
	/// Set by Open and Close when they proceed, not when the tutorial guard returns early; Close
	/// clears it before its fade finishes.
	/// </summary>
	protected bool mOpen;
	
	public FUIConsumableEntry(int data)
	{
		Data = data;
	}

	public bool IsOpen
	{
		get { return mOpen; }
	}

	public int ConsumableCount
	{
		// Reads the player inventory on every call rather than caching it.
		get { return FApp.PlayerData.GetConsumableAmount(mConsumableProto.Name); }
	}
	
	public FNode ActionButton
	{
		get { return mActionButton; }
	}

	public FConsumableProto ConsumableProto
	{
		get { return mConsumableProto; }
	}

	public int Data
	{
		get; set;
	}
	
	public void Initialize(FUIUnitPanel p, FNode cPanel, FConsumableProto cProto )
	{
		// Any null leaves the entry unnamed and unlaid out.
		if (p == null || cPanel == null || cProto == null) 
		{
			return;
		}

		Name = "ConsumableEntry" + cProto.Name;

		mUnitPanel = p;
		mConsumablePanel = cPanel;
		mConsumableProto = cProto;
		
		// Normal-screen defaults; widescreen scales entry and button sizes by
		// cConsumableMultiplier and moves the title in 10 units.
		float cscale = 1;
		float ploc = 0;
		float cx = 5;

		float titlePointSize = 32;
		float detailsPointSize = 26;

		if (Futile.Screen.IsWidescreen())
		{
			cscale = FUIUnitPanel.cConsumableMultiplier;
			ploc = 10;
			titlePointSize = 42;
			detailsPointSize = 36;
			cButPtSize = 52;
		}

		// Widgets are created once, so a repeated Initialize reuses them without subscribing
		// handlers again.
		if (mCollider == null)
		{
			mCollider = new FUICollider(Name);
			mCollider.SignalPress += HandleBackgroundTap;
			mCollider.ReleaseActivationDistance = 40;
		}

		// Collider and background get the same scaled size, so the tap area covers the whole
		// background.
		mCollider.AddSimpleConstraintX(FUIUnitPanel.cConsumableEntryEntrySize.x * cscale, null, Sides.Right, Sides.Right, 0);
		mCollider.AddSimpleConstraintY(FUIUnitPanel.cConsumableEntryEntrySize.y * cscale, null, Sides.Bottom, Sides.Bottom, 0);
		AddChild(mCollider);

		if (mBackground == null)
		{
			mBackground = new FSlicedSprite("DialogBG02.png");
		}

		mBackground.AddSimpleConstraintX(FUIUnitPanel.cConsumableEntryEntrySize.x * cscale, null, Sides.Right, Sides.Right, 0);
		mBackground.AddSimpleConstraintY(FUIUnitPanel.cConsumableEntryEntrySize.y * cscale, null, Sides.Bottom, Sides.Bottom, 0);
		AddChild(mBackground);

		if (mTitle == null)
		{
			mTitle = new FLabel("DimboBodyStroke", mConsumableProto.VisibleName);
		}

		mTitle.PointSize = titlePointSize;
		
		mTitle.AddSimpleConstraintX(300, null, Sides.Left, Sides.Left, ploc);
		mTitle.AddSimpleConstraintY(titlePointSize + 10, null, Sides.Top, Sides.Top, 0);
		AddChild(mTitle);

		if (mDetails == null)
		{
			mDetails = new FLabel("DimboBody", mConsumableProto.Details);
		}
		
		// Details shrink between 14 and detailsPointSize to fit the 275-unit-wide box.
		mDetails.ShrinkToFitContainer(true, detailsPointSize, 14);
		mDetails.PointSize = detailsPointSize;
		
		// Details line up with the title's left edge, offset 9 (4 + cx).
		mDetails.AddSimpleConstraintX(275 * cscale, mTitle, Sides.Left, Sides.Left, 4 + cx);
		mDetails.AddSimpleConstraintY(detailsPointSize + 10 , null, Sides.VCentre, Sides.VCentre, 0);
		AddChild(mDetails);
		
		if (mActionButton == null)
		{
			mActionButton = new FUIButton("UpgradeBuyButton");
			mActionButton.SetBackground("ButtonConfirm.png", cActionButtonSize.x, cActionButtonSize.y, string.Empty);
			mActionButton.HandleRelease += HandleActionButton;
		}

		// With one or more owned, the button reads Use: white if a world exists and can take this
		// consumable, else grey. With zero owned it reads Buy and is always white.
		if (FApp.PlayerData.GetConsumableAmount(mConsumableProto.Name) > 0)
		{
			mActionButton.SetText(FLoc.GetString( "UseButton" ), "DimboBodyStroke", cButPtSize);

			if (FApp.World != null && FApp.World.CanAddConsumable(mConsumableProto.Name))
			{
				mActionButton.Color = Color.white;
			}
			else
			{
				mActionButton.Color = Color.grey;
			}
		}
		else
		{
			mActionButton.SetText(FLoc.GetString( "BuyButton" ), "DimboBodyStroke", cButPtSize);
			mActionButton.Color = Color.white;
		}
		
		mActionButton.TextShrinkToFitContainer(true, cButPtSize);
		
		mActionButton.AddSimpleConstraintX(cActionButtonSize.x * cscale, null, Sides.Centre, Sides.Centre, -16);
		mActionButton.AddSimpleConstraintY(cActionButtonSize.y * cscale, null, Sides.Bottom, Sides.Bottom, 0);
		
		AddChild(mActionButton);
		
		// Applies the constraints added above.
		ResizeChildren();
	}
	
	/// <summary>
	/// Use and Buy both reach the same DoActionConsumable call; only the proto is passed on.
	/// </summary>
	protected void HandleActionButton(FUIButton button, FTouch touch)
	{
		if (mConsumableProto == null || mUnitPanel == null) 
		{
			return;
		}

		// We're using the wildcard, so we need to stop teaching it.
		if (FApp.HUD.PageGame.TeachingWildcard && mConsumableProto.Name == "Wildcard")
		{
			FApp.HUD.PageGame.TurnOffTeachingWildcard();
		}

		// do the action to use the consumable.
		mUnitPanel.DoActionConsumable(mConsumableProto);
	}
	
	/// <summary>
	/// Runs the same action as the button but skips the wildcard tutorial check.
	/// </summary>
	public void HandleEmpty()
	{
		if (mConsumableProto == null || mUnitPanel == null) 
		{
			return;
		}
	
		mUnitPanel.DoActionConsumable(mConsumableProto);
	}
	
	protected void HandleBackgroundTap(FUICollider collider, FTouch touch)
	{
		// Outside the tutorial a background tap does nothing.
		if (FApp.HUD.PageGame.TeachingWildcard)
		{
			FApp.HUD.PageGame.Flash();
		}
	}
	
	public void UpdateConsumableInventory()
	{
		if (mConsumableProto == null || mActionButton == null) 
		{
			return;
		}
		
		if (FApp.PlayerData.GetConsumableAmount(mConsumableProto.Name) > 0)
		{
			// Same rule as in Initialize; the text starts at 42 and then shrinks to at most
			// cButPtSize.
			mActionButton.SetText(FLoc.GetString( "UseButton" ), "DimboBodyStroke", 42);

			if (FApp.World != null && FApp.World.CanAddConsumable(mConsumableProto.Name))
			{
				mActionButton.Color = Color.white;
			}
			else
			{
				mActionButton.Color = Color.grey;
			}
		}
		else
		{
			mActionButton.SetText(FLoc.GetString( "BuyButton" ), "DimboBodyStroke", 42);
			mActionButton.Color = Color.white;
		}
		
		mActionButton.TextShrinkToFitContainer(true, cButPtSize);
	}
	
	public void Open()
	{ 
		// Can't open a consumable if we can't use it!
		if (FApp.HUD.PageGame.TeachingWildcard && mConsumableProto != null && mConsumableProto.Name != "Wildcard")
		{
			FApp.HUD.PageGame.Flash();
			return;
		}

		// Refreshes the button, since inventory or world state may have changed since Initialize.
		UpdateConsumableInventory();
		mConsumablePanel.AddChild(this);
	
		MoveToBottom();
		mConsumablePanel.ResizeChildren();
		
		FApp.SoundManager.PlaySoundSet("UIMenuRiseFast");
		GoTween tempTween;
		GoTweenConfig cfg;
		
		// Kills a pending Close fade, whose completion would otherwise detach the entry just
		// reopened.
		Go.killAllAbstractTweensWithTarget(this);
		Alpha = 0.0f;
		cfg = new GoTweenConfig().floatProp( "Alpha", 1.0f , false);
		cfg.setEaseType(GoEaseType.QuadInOut);
		tempTween = Go.to(this, 0.1f, cfg);

		mOpen = true;

		// Only the wildcard entry shows the tutorial popup that points at its action button.
		if (FApp.HUD.PageGame.TeachingWildcard && mConsumableProto != null && mConsumableProto.Name == "Wildcard")
		{
			FApp.HUD.PageGame.TeachWildcardUseButtonPopupDelayed(mActionButton);
		}
	}
	
	/// <summary>
	/// silent only skips the sound; closeEvenIfWildcardIsActive bypasses the tutorial guard.
	/// </summary>
	public void Close(bool silent = false, bool closeEvenIfWildcardIsActive = false)
	{
		// Can't close the wildcard while it is being taught.
		if (FApp.HUD.PageGame.TeachingWildcard && mConsumableProto != null &&
			mConsumableProto.Name == "Wildcard" && !closeEvenIfWildcardIsActive)
		{
			FApp.HUD.PageGame.Flash();
			return;
		}

		GoTween tempTween;
		GoTweenConfig cfg;
		
		if (!silent) 
		{
			FApp.SoundManager.PlaySoundSet("UIMenuDropFast");
		}

		Go.killAllAbstractTweensWithTarget(this);
		cfg = new GoTweenConfig().floatProp( "Alpha", 0.0f , false);
		cfg.setEaseType(GoEaseType.QuadInOut);
		// Detaching waits for the fade to end, while IsOpen reports closed at once.
		cfg.onComplete( RemoveFromContainer);
		tempTween = Go.to(this, 0.1f, cfg);
		
		mOpen = false;
	}
}
