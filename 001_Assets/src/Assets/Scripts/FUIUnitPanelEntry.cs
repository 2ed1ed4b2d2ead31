/*
 * A training-panel entry that shows either one age (a progress bar that turns into a nub once the
 * age completes) or one trainable unit (an animated visual plus a cost icon). The owning panel
 * calls Initialize and Layout, then switches the entry with SetAge or SetItemType. SyncAge,
 * SyncUnit and TurnPassed keep it current as the game runs. The mode field decides which branch
 * every update, sync and touch handler takes. Pressing and then dragging a unit entry off its
 * collider starts the train cursor on the game page, and releasing the touch trains the unit.
 */
using UnityEngine;

public class FUIUnitPanelEntry : FNode
{
	public enum Modes
	{
		None,
		Age,
		Unit
	}

	/// <summary>
	/// Starts as the default enum value; Layout and LayoutHorizontal overwrite it.
	/// </summary>
	protected FNode.LayoutStyles mLayoutStyle = new LayoutStyles();
	
	protected FUIUnitPanel mUnitPanel = null;
	/// <summary>
	/// new Modes() gives Modes.None, so the entry ignores age and unit logic until SetAge or
	/// SetItemType succeeds.
	/// </summary>
	protected FUIUnitPanelEntry.Modes mMode = new Modes();

	// Generics
	protected FUICollider mCollider = null;
	protected FSprite mAgeSpriteBackground = null;
	protected FUIProgressBar mAgeProgressBar = null;
	protected FNode mVisual = null;
	protected FSprite mResourceIcon = null;
	protected FLabel mResourceCost = null;

	protected bool mSelected = false;
	/// <summary>
	/// Set only by a press in Unit mode; HandleMove and HandleRelease do nothing while it is false,
	/// so age entries never reach the drag-to-train path.
	/// </summary>
	protected bool mTapInProgress = false;
	protected Vector2 mPositionOffset = Vector2.zero;
	protected Vector2 mPopupOffset = Vector2.zero;

	// Unit specific
	protected FItemType mItemType = null;	
	/// <summary>
	/// Affordability seen on the previous SyncUnit call; a change in it triggers the "now
	/// affordable" effect.
	/// </summary>
	protected bool mPreviousCanTrain = false;

	// Age specific
	
	protected FAge mAge = null;
	/// <summary>
	/// Turn count at which the next reminder pulse is due; -1 means none is scheduled, which also
	/// keeps HandleUpdate refreshing the progress bar.
	/// </summary>
	protected int mAgeReminderTurn = -1;

	public FUIUnitPanelEntry()
	{
	}

	public FNode.LayoutStyles LayoutStyle
	{
		get
		{
			return mLayoutStyle;
		}		
	}

	public FUIUnitPanelEntry.Modes Mode
	{
		get
		{
			return mMode;
		}	
	}

    public FItemType ItemType
    {
        get
        {
            return mItemType;
        }

        set
        {
            SetItemType(value);
        }
    }

    public FAge Age
    {
        get
        {
            return mAge;
        }

        set
        {
            SetAge(value);
        }
    }

	public bool Selected
	{
		get
		{
			return mSelected;
		}
	}

	public Vector2 PopupOffset
	{
		get
		{
			return mPopupOffset;
		}
	}

	public FNode Visual
	{
		get
		{
			return mVisual;
		}
	}

	/// <summary>
	/// The panel reference is only stored here; the name becomes "PanelEntry" plus the age or item
	/// name once one is assigned.
	/// </summary>
	public void Initialize(FUIUnitPanel up)
	{
		mUnitPanel = up;

        Name = "PanelItem";
	}

	public void Layout(FNode.LayoutStyles style)
	{
		mLayoutStyle = style;

		LayoutHorizontal();
	}

	/// <summary>
	/// Each node is built only while its field is null, so repeated layout passes reuse the same
	/// collider, sprites and label and don't subscribe the touch handlers twice.
	/// </summary>
	protected void LayoutAllocate()
	{
		if (mCollider == null)
		{
			mCollider = new FUICollider("PanelEntry");
			mCollider.SignalPress += HandlePress;
			mCollider.SignalRelease += HandleRelease;
			mCollider.SignalMove += HandleMove;
		}

        if (mAgeSpriteBackground == null)
        {
            mAgeSpriteBackground = new FSprite("AgebarHole.png");		
        }

        if (mAgeProgressBar == null)
        {
            mAgeProgressBar = new FUIProgressBar(string.Empty);
            // The front bar is 4 units narrower and 4 units shorter than the back bar (8 against
            // 12), so the back shows as a border around the fill.
            mAgeProgressBar.SetData("HitPointBack.png", new Vector2(FUIUnitPanel.cAgeSpriteHorizontalSize.x, 12.0f),
                                 "HitPointFront.png", new Vector2(FUIUnitPanel.cAgeSpriteHorizontalSize.x - 4.0f, 8.0f));
            mAgeProgressBar.SetPercentage(0.0f, true, true);
            mAgeProgressBar.DefaultForegroundColor = FUtil.FromHex(Color, "45e56d");
		}

		if (mResourceIcon == null)
		{
			mResourceIcon = new FSprite("WhiteSquare.png");
		}

		if (mResourceCost == null)
		{
			// The cost label is later parented to the resource icon and justified to its
			// bottom-right corner.
			mResourceCost = new FLabel("DimboBodyStroke", string.Empty);
			mResourceCost.PointSize = 28.0f;
			mResourceCost.Justify(Sides.Right, Sides.Bottom);
		}
	}

	/// <summary>
	/// Lays out one horizontal entry. Widescreen scales sizes by the page's up-scale and lifts the
	/// cost icon by 10 units.
	/// </summary>
	public void LayoutHorizontal()
	{
		mLayoutStyle = LayoutStyles.Horizontal;

		LayoutAllocate();

        float scale = 1.0f;
        float ofst = 0.0f;

        if (Futile.Screen.IsWidescreen())
        {
            scale = FPageGame.cWidescreenUpScale;
            ofst = 10.0f;
        }

        mCollider.AddSimpleConstraintX(FUIUnitPanel.cEntryHorizontalSize.x * scale);
        mCollider.AddSimpleConstraintY(FUIUnitPanel.cEntryHorizontalSize.y);
        AddChild(mCollider);

        mAgeSpriteBackground.AddSimpleConstraintX(FUIUnitPanel.cAgeSpriteHorizontalSize.x * scale);
        mAgeSpriteBackground.AddSimpleConstraintY(FUIUnitPanel.cAgeSpriteHorizontalSize.y * scale, null, Sides.Top, Sides.Top, -12.0f);
        AddChild(mAgeSpriteBackground);

        mAgeProgressBar.AddSimpleConstraintX(FUIUnitPanel.cAgeSpriteHorizontalSize.x * scale);
        mAgeProgressBar.AddSimpleConstraintY(12.0f * scale, null, Sides.Bottom, Sides.Center);
        mAgeSpriteBackground.AddChild(mAgeProgressBar);

        mResourceIcon.AddSimpleConstraintX(FUIUnitPanel.cEntryResourceIconSize.x * scale, null, Sides.Right, Sides.Right);
        mResourceIcon.AddSimpleConstraintY(FUIUnitPanel.cEntryResourceIconSize.y * scale, null, Sides.Bottom, Sides.Bottom, -ofst);
		mResourceCost.AddSimpleConstraintX(FUIUnitPanel.cEntryResourceIconSize.x * scale);
        mResourceCost.AddSimpleConstraintY(FUIUnitPanel.cEntryResourceIconSize.y * scale);		
        mResourceIcon.AddChild(mResourceCost);
        AddChild(mResourceIcon);
		
		// Re-applies the current content with force so visuals are rebuilt under the new
		// constraints; an age takes priority if both fields are somehow set.
		if (mAge != null)
		{
			SetAge(mAge, true);
		}
		else if (mItemType != null)
		{
			SetItemType(mItemType, true);
		}

		// Popups open half an entry height above the entry's centre.
		mPopupOffset = new Vector2(0, FUIUnitPanel.cEntryHorizontalSize.y / 2.0f);

		HandleResize();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		// Subscribing on stage entry and unsubscribing on removal keeps per-frame updates limited
		// to visible entries.
		Futile.Instance.SignalUpdate += HandleUpdate;
	}
	
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		
		Futile.Instance.SignalUpdate -= HandleUpdate;
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		
		// Runs only for an age entry with no reminder scheduled, so the bar is refreshed every
		// frame until the age completes.
		if ((Mode == FUIUnitPanelEntry.Modes.Age) &&
			(mAgeProgressBar != null) &&
			(mAgeReminderTurn < 0) &&
			(mAge != null))
		{
            mAgeProgressBar.SetPercentage(mAge.GetProgress(), false, false);

			if (mAge.IsComplete &&
				(mAgeSpriteBackground != null))
			{
                float scale = 1.0f;

                if (Futile.Screen.IsWidescreen())
                {
                    scale = FPageGame.cWidescreenUpScale;
                }

                // On completion the hole sprite is swapped for the larger nub sprite and the bar
                // is detached. Storing a reminder turn also stops this block from running again.
                // If there is no world or control player, the turn stays -1 and the block repeats
                // each frame.
                mAgeSpriteBackground.SetSprite("AgebarNub.png");
                mAgeSpriteBackground.AddSimpleConstraintX(FUIUnitPanel.cAgeSpriteHorizontalSize2.x * scale);
                mAgeSpriteBackground.AddSimpleConstraintY(FUIUnitPanel.cAgeSpriteHorizontalSize2.y * scale, null, Sides.Top, Sides.Top, -18.0f);
				
				if (mAgeProgressBar != null)
				{
					mAgeSpriteBackground.RemoveChild(mAgeProgressBar);
				}
				
				if ((FApp.World != null) &&
					(FApp.World.ControlPlayer != null))
				{
					// Example: with Turns at 20 and an interval of 3, this stores 18.
					mAgeReminderTurn = FApp.World.ControlPlayer.GetResourceAmount("Turns") - FUIUnitPanel.cAgeSelectReminderInterval + 1;
				}
				
				HandleResize();
			}
		}
	}

	/// <summary>
	/// Pulses the completed-age nub to remind the player, at most once per reminder interval.
	/// </summary>
	public void TurnPassed()
	{
		if ((mAge == null) ||
			(mMode != Modes.Age))
		{
			return;
		}
		
		if (!mAge.IsComplete)
		{
			return;
		}
		
		// No reminder is scheduled until HandleUpdate has seen the age complete.
		if (mAgeReminderTurn < 0)
		{
			return;
		}
		
		if ((FApp.World != null) &&
			(FApp.World.ControlPlayer != null))
		{
			int turns = FApp.World.ControlPlayer.GetResourceAmount("Turns");
			
			// Continuing the example: Turns 19 and 18 return here. At 17 the pulse plays and the
			// mark moves to 15, so the next pulse comes at 14, three turns later.
			if (turns >= mAgeReminderTurn)
			{
				return;
			}
			
			mAgeReminderTurn -= FUIUnitPanel.cAgeSelectReminderInterval;
		}

		// Any running pulse is killed and scale and tint are reset first, so pulses don't stack or
		// start from a mid-tween state.
		Go.killAllTweensWithTarget(mAgeSpriteBackground);
		mAgeSpriteBackground.Scale = 1.0f;
        mAgeSpriteBackground.AdditiveTintColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);

        // Each 0.2 s leg grows the nub to 1.03 and tints it. Six ping-pong iterations bring it
        // back to its rest state at the end.
        GoTween tween = new GoTween(mAgeSpriteBackground, 0.2f, new GoTweenConfig()
            .floatProp("Scale", 1.03f)
            .colorProp("AdditiveTintColor", FWorld.HintTint)
            .setIterations(6, GoLoopType.PingPong));

		Go.addTween(tween);
	}

    /// <summary>
    /// Tweens are killed before the node is disposed so none keep targeting it. The field is
    /// nulled, which later null checks (such as the end-of-frame callback in SyncUnit) rely on.
    /// </summary>
    protected void ClearVisuals()
    {
        if (mVisual != null)
        {
            Go.killAllAbstractTweensWithTarget(mVisual);

            if (mVisual.OnStage)
            {
                mVisual.RemoveFromContainer();
            }

            mVisual.Dispose();
            mVisual = null;
        }
    }

    /// <summary>
    /// Resets the entry between games; the visual and mode are left for the next SetAge or
    /// SetItemType call to replace.
    /// </summary>
    public void StartGame()
    {
        mAge = null;
        mAgeReminderTurn = -1;
        mItemType = null;
        Select(false, true);
        mTapInProgress = false;

        mResourceIcon.Color = Color.white;       
    }

    /// <summary>
    /// Shows an age. Ignored after game over or once game over is queued. Without force, re-setting
    /// the same age in Age mode is skipped. A null age only clears the visual and keeps the
    /// previous mode and fields.
    /// </summary>
    public void SetAge(FAge age, bool force = false)
    {
        if (FApp.World != null)
        {
            if (FApp.World.GameOver || FApp.World.QueuedOver)
            {
                return;
            }
        }

        if (!force &&
			(mAge == age) &&
            (mMode == Modes.Age))
		{
			return;
		}

		ClearVisuals();

        if (age == null)
		{
			return;
		}

        mAge = age;
		mItemType = null;
		mMode = Modes.Age;
		Select(false, true);
		mTapInProgress = false;        

        if (mAgeSpriteBackground != null)
        {
            mAgeSpriteBackground.SetSprite("AgebarHole.png");
        }

        // Re-attaches the bar that HandleUpdate detaches on completion, and restores the hole
        // sprite and its original size, so a reused entry starts over.
        if (mAgeProgressBar != null)
        {
            mAgeSpriteBackground.AddChild(mAgeProgressBar);
        }

        float scale = 1.0f;

        if (Futile.Screen.IsWidescreen())
        {
            scale = FPageGame.cWidescreenUpScale;
        }

        mAgeSpriteBackground.AddSimpleConstraintX(FUIUnitPanel.cAgeSpriteHorizontalSize.x * scale);
        mAgeSpriteBackground.AddSimpleConstraintY(FUIUnitPanel.cAgeSpriteHorizontalSize.y * scale, null, Sides.Top, Sides.Top, -12.0f);

        Name = "PanelEntry" + age.Name;
        mCollider.Name = Name;

        SyncAge();
	}

	/// <summary>
	/// Refreshes an age entry: it shows the age bar in place of the cost icon. If the player
	/// already has a team member for that age, the entry switches to Unit mode through SetItemType.
	/// Ages above the world's limit are left untouched.
	/// </summary>
	public void SyncAge()
	{
        if ((mMode != Modes.Age))
        {
            return;
        }

        if (mAge.ID > FApp.World.AgeLimit)
        {
            return;
        }

        ClearVisuals();

		RemoveChild(mResourceIcon);
        AddChild(mAgeSpriteBackground);

        Color = Color.white;
        FItemType item = FApp.World.ControlPlayer.GetTeamMemberForAge(mAge.ID);

        if (item != null)
        {
            SetItemType(item);
        }

        HandleResize();
	}

	/// <summary>
	/// Shows a trainable unit. sameitem is captured before fields change so SyncUnit can tell a new
	/// type from a forced refresh.
	/// </summary>
	public void SetItemType(FItemType it, bool force = false)
	{
		bool sameitem = (mItemType == it);
		
		if (!force &&
            (sameitem) &&
            (mMode == Modes.Unit))
		{
			return;
		}

		ClearVisuals();
		
        if (it == null)
		{
			return;
		}

        mItemType = it;
		mAge = null;
		mMode = Modes.Unit;
		Select(false, true);
		mTapInProgress = false;        
        Name = "PanelEntry" + it.Name;
        mCollider.Name = Name;
        	
		float additionalscale = 1.0f;
        float updown = FUIUnitPanel.cEntryHorizontalUnitOffset.y;

        if (Futile.Screen.IsWidescreen())
        {
            FNode.LayoutStyles layout = FApp.HUD.PageGame.LayoutStyle;

            if (layout == LayoutStyles.Vertical)
            {
                // The up-scale is only partly applied. For example, an up-scale of 1.5 gives 1.15
                // in the vertical layout and 1.35 in the horizontal one. HandleResize repeats this
                // exact calculation, so the two must be changed together.
                additionalscale = (((FPageGame.cWidescreenUpScale - 1.0f) * 0.3f) + 1.0f);
            }
            else
            {
                additionalscale = (((FPageGame.cWidescreenUpScale - 1.0f) * 0.7f) + 1.0f);
            }

            if (FApp.HUD.PageGame.LayoutStyle == LayoutStyles.Vertical)
            {
                updown -= 10.0f;
            }
        }

		Vector2 size = new Vector2(FUIUnitPanel.cEntryUnitSize.x * additionalscale, FUIUnitPanel.cEntryUnitSize.y * additionalscale);
        mVisual = it.CreateVisual(null, size);
		mVisual.AddSimpleConstraintX(size.x, null, Sides.Left, Sides.Left, FUIUnitPanel.cEntryHorizontalUnitOffset.x);		
		mVisual.AddSimpleConstraintY(size.y, null, Sides.Top, Sides.Top, updown);
		AddChild(mVisual);
        // A unit entry hides the age background; SyncAge does the reverse with the cost icon.
        RemoveChild(mAgeSpriteBackground);

		// There is one icon and one label, so each resource with a positive cost overwrites the
		// previous one and the last such resource is shown. Resources with zero or negative cost
		// are skipped.
		for (int i = 0; i < FApp.ResourceManager.ResourceTypes.Count; i++)
		{
			int amount = it.Cost.GetAmount(i);

			if (amount <= 0)
			{
				continue;
			}

			mResourceIcon.SetSprite(FApp.ResourceManager.ResourceTypes[i].StrokedIcon);
			mResourceCost.Text = amount.ToString();
			AddChild(mResourceIcon);
		}

		// Passing true for a new type makes SyncUnit treat the update as a change, so an
		// affordable new unit plays the "now affordable" effect at once.
		SyncUnit(!sameitem);

		mPositionOffset = Vector2.zero;
		
		HandleResize();
	}

	/// <summary>
	/// Refreshes a unit entry's visibility and affordability tint. It needs a world and control
	/// player, and returns silently without them.
	/// </summary>
	public void SyncUnit(bool initial = false)
	{
		if (mMode != Modes.Unit)
		{
			return;
		}

		if ((FApp.World == null) ||
		    (FApp.World.ControlPlayer == null))
		{
			return;
		}

        // While this unit is being dragged to train, its panel visual is hidden so it appears to
        // have left the panel.
        if (FApp.HUD.PageGame.TeamMemberToTrain == mItemType)
		{
			mVisual.Visible = false;
		}
		else
		{		
			// Only a visual that was hidden pops back in: after a 0.2 s wait, three 0.1 s steps
			// take scale 1.5, 1.2, 1.0 and alpha 0.6, 0.8, 1.0.
			if (!mVisual.Visible)
			{
				mVisual.StopAllActions(false);
			
				mVisual.Alpha = 0.0f;
				mVisual.Scale = 0.1f;

				FNodeActionSequence single = new FNodeActionSequence
					(
						new FNodeActionDelay(0.2f),
						new FNodeActionSpawn
						(
							new FNodeActionTweenPropertyToFloat(0.1f, "Scale", 1.5f),
							new FNodeActionTweenPropertyToFloat(0.1f, "Alpha", 0.6f)
						),
						new FNodeActionSpawn
						(
							new FNodeActionTweenPropertyToFloat(0.1f, "Scale", 1.2f),
							new FNodeActionTweenPropertyToFloat(0.1f, "Alpha", 0.8f)
						),
						new FNodeActionSpawn
						(
							new FNodeActionTweenPropertyToFloat(0.1f, "Scale", 1.0f),
							new FNodeActionTweenPropertyToFloat(0.1f, "Alpha", 1.0f)
						)
					);

				mVisual.AddAction(single);
			}
			
			mVisual.Visible = true;
		}
		
		bool canafford = FApp.World.ControlPlayer.CanTrain(mItemType);
		// True on a new type or when affordability flipped, so the effect below plays only on a
		// change to affordable, not on every sync.
		bool calm = (initial || (canafford != mPreviousCanTrain));	
		mPreviousCanTrain = canafford;
		
		if (canafford)
		{
			mVisual.Color = Color.white;
			mVisual.SetAnimSpeed(1.0f, true);
			mResourceIcon.Color = Color.white;
		
			if (calm)
			{			
				// The effect is placed at the entry's global position on the UI stage, drawn above
				// other UI (sortZ 1000), and lasts 1.5 s.
				FNode fx = new FGameObjectNode("Prefabs/FX/FXNowAffordable");
				fx.sortZ = 1000.0f;
				fx.Position = LocalToGlobal(Vector2.zero);				
				fx.BeginLifespan(1.5f);
                FApp.HUD.UIStage.AddChild(fx);
				
				mVisual.StopAllActions(false);

				// Scale punch of 1.7, 1.3, 1.0 with a fading additive white, 0.1 s per step.
				FNodeActionSequence sequence = new FNodeActionSequence
				(			                 
					new FNodeActionSpawn
					(
						new FNodeActionTweenPropertyToFloat(.1f, "Scale", 1.7f),
						new FNodeActionTweenPropertyToColor(.1f, "AdditiveTintColor", new Color(.5f, .5f, .5f, 0.0f))
					),
					new FNodeActionSpawn
					(
						new FNodeActionTweenPropertyToFloat(.1f, "Scale", 1.3f),
						new FNodeActionTweenPropertyToColor(.1f, "AdditiveTintColor", new Color(.4f, .4f, .4f, 0.0f))
					),
					new FNodeActionSpawn
					(
						new FNodeActionTweenPropertyToFloat(.1f, "Scale", 1.0f),
						new FNodeActionTweenPropertyToColor(.1f, "AdditiveTintColor", new Color(0, 0, 0, 0.0f))
					)
				);

				mVisual.AddAction(sequence);
			}
		}
		else
		{		
            // Unaffordable units are greyed, and their animation is frozen at speed 0.
            mVisual.Color = Color.grey;
            // There appears to be a Unity bug in which setting color in the same update for 
            // an animation causes an invalid array index of -1
            // As a work-around, execute it at the end of the frame
            FGameUtil.ExecuteAtEndOfFrame(() => 
			                              {
                                                    // The visual may have been cleared before the end of
                                                    // the frame, hence the check.
                                                    if (mVisual != null)
                                                    {
				                                        mVisual.SetAnimSpeed(0, true);
			                                        }
			                              });

			mResourceIcon.Color = Color.grey;
		}
	}
	
	/// <summary>
	/// Force writes the value even when unchanged; no other state depends on it here.
	/// </summary>
	public void Select(bool v, bool force = false)
    {
		if ((mSelected == v) && !force)
		{
			return;
		}
		
		mSelected = v;
	}
	
	/// <summary>
	/// Centres the entry on its computed extents and sizes the collider to the floored width and
	/// height. It then re-applies the unit visual's constraints, using the same scale as
	/// SetItemType, before resizing every child.
	/// </summary>
	public override void HandleResize()
	{
        if (HasConstraints())
		{
            if (CalculateExtents())
            {
                Position = mExtents.center;

                if (mCollider != null)
                {
                    mCollider.SetSize(Mathf.FloorToInt(mExtents.width), Mathf.FloorToInt(mExtents.height));
                }
            }
        }

        if (mVisual != null)
        {
            float additionalscale = 1.0f;
            float updown = FUIUnitPanel.cEntryHorizontalUnitOffset.y;

            if (Futile.Screen.IsWidescreen())
            {
				FNode.LayoutStyles layout = FApp.HUD.PageGame.LayoutStyle;
				
				if (layout == LayoutStyles.Vertical)
				{
					additionalscale = (((FPageGame.cWidescreenUpScale - 1.0f) * 0.3f) + 1.0f);
				}
				else
				{
					additionalscale = (((FPageGame.cWidescreenUpScale - 1.0f) * 0.7f) + 1.0f);
				}

				if (FApp.HUD.PageGame.LayoutStyle == LayoutStyles.Vertical)
				{
					updown -= 10.0f;
				}
            }

            Vector2 size = new Vector2(FUIUnitPanel.cEntryUnitSize.x * additionalscale, FUIUnitPanel.cEntryUnitSize.y * additionalscale);
            mVisual.AddSimpleConstraintX(size.x, null, Sides.Left, Sides.Left, FUIUnitPanel.cEntryHorizontalUnitOffset.x);
            mVisual.AddSimpleConstraintY(size.y, null, Sides.Top, Sides.Top, updown);
        }

        for (int i = 0; i < mChildNodes.Count; i++)
        {
            mChildNodes[i].HandleResize();
        }
    }

    protected void HandlePress(FUICollider collider, FTouch touch)
    {
        if (FApp.World.GameOver || FApp.World.QueuedOver)
        {
            return;
        }

        // The returned count is the number of popups that were closed, which is used below so a
        // tap that dismisses a popup doesn't open a new one.
        int count = FApp.HUD.ClearPopups(this);
		
        FApp.World.ClearAllSelection(true);
        FUIPopup popup = null;
		
		if (mMode == Modes.Age)
		{
			// Reached ages open the age-up screen. Locked ages explain why: the world age limit,
			// or how many more matches are needed.
			if (FApp.World.ControlPlayer.Age >= mAge.ID)
			{
				FApp.SoundManager.PlaySoundSet("UIMenuRise");
			
				bool success = FApp.HUD.OpenAgeUp(mAge);
			}
			else if (count <= 0)
			{
                popup = FApp.HUD.PageGame.StartPopup(null);

                if (popup != null)
                {
                    if (mAge.ID > FApp.World.AgeLimit)
                    {
                        popup.SetString(touch.Position, touch.Position, string.Empty, FLoc.Format("PopupAgeLockedLimit", mAge.VisibleName), string.Empty, false);
                        FApp.HUD.PageGame.FinishPopup(popup);
                    }
                    else
                    {
                        // Example: an unlock count of 10 with 7 items matched gives 3, so the
                        // plural text is used; 1 or less uses the singular text.
                        int count2 = mAge.UnlockCount - FApp.World.NumberItemsMatched;

                        if (count2 > 1)
                        {
                            popup.SetString(touch.Position, touch.Position, string.Empty, FLoc.Format("PopupAgeLocked", count2), string.Empty, false);
                        }
                        else
                        {
                            popup.SetString(touch.Position, touch.Position, string.Empty, FLoc.Format("PopupAgeLockedSingular", count2), string.Empty, false);
                        }

                        FApp.HUD.PageGame.FinishPopup(popup);
                    }
                }
            }			
		}
		else
		{
			// Unit taps only mark the touch and shrink slightly; training starts in HandleMove
			// once the touch leaves the entry.
			mTapInProgress = true;
			Go.to(this, 0.025f, new GoTweenConfig().floatProp("Scale", 0.95f));
		}
	}
	
	protected void HandleRelease(FUICollider collider, FTouch touch)
    {
		if (!mTapInProgress)
		{
			return;
		}
		
		// Selected means a drag has already started the train cursor, so lifting the finger trains
		// at the touch point.
		if ((mMode == Modes.Unit) &&
			(mSelected))
		{
			FApp.HUD.PageGame.TrainTeamMember(mItemType, touch);
			FApp.SoundManager.PlaySoundSet("UIUnselectUnit");
		}
		
		mTapInProgress = false;
		Go.to(this, 0.05f, new GoTweenConfig().floatProp("Scale", 1.0f));
	
		FApp.World.ClearAllSelection(true);
	}
	
	protected void HandleMove(FUICollider collider, FTouch touch)
    {
		if (!mTapInProgress)
		{
			return;
		}
		
		// Once selected, moves just drive the train cursor.
		if ((mMode == Modes.Unit) &&
			(mSelected))
		{
			FApp.HUD.PageGame.UpdateTrainCursor(touch);
		}
		else
		{
			// Moves still inside the entry keep the tap pending.
			if (collider.ContainsPoint(touch.Position))
			{
				return;
			}

            // A touch that leaves the screen ends the tap as a release.
            if (!FApp.HUD.IsOnScreen(touch.Position))
            {
                HandleRelease(collider, touch);
                return;
            }
			
			if ((mMode == Modes.Unit) &&
				(FApp.HUD.TopPage == FApp.HUD.PageGame))
			{
                FApp.HUD.ClearPopups(null);

				// Dragging out of an affordable unit selects it, marks the tiles it can be placed
				// on, starts the cursor and hides the panel visual. An unaffordable one just ends
				// the tap.
				if (FApp.World.ControlPlayer.CanTrain(mItemType))
				{
					FApp.SoundManager.PlaySoundSet("UISelectUnit");
					Select(true);
					
					FApp.World.CalculatePotentialTilesForVillagers(mItemType, true);					
					FApp.HUD.PageGame.StartTrainCursor(touch, mItemType);
					mVisual.Visible = false;
				}
				else
				{
					HandleRelease(collider, touch);
				}
			}
		}		
	}
}
