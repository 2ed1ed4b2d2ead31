/*
 * Shows a timed info popup beside a unit in the world, with a title, a hit point bar and hitpoint
 * count, an attack value, and a slot that shows a power name, a spawn or resource countdown, or a
 * wake-up countdown. Initialize builds the child nodes through Layout, so it must run before
 * SetItem, which writes to mAttackLabel. SetItem reads the item, chooses the icon offsets and the
 * slot's contents, then calls SetString. SetString measures the title, sizes the popup, calls
 * Layout again and places the dialog beside the unit, and BoundToScreen keeps it on screen. Once
 * on stage the popup scales in, counts down Timeout each frame, then scales out, and on finishing
 * it removes itself from the HUD's popup stack and from its container.
 */
using UnityEngine;
using System.Collections.Generic;

public class FUIPopupUnit : FNode, IUIPopup
{
	/// <summary>
	/// Full-screen collider, parented only while Modal is true when Layout runs.
	/// </summary>
	protected FUICollider mScreenCollider;

	protected FNode mDialog;
	protected FUICollider mDialogCollider;
	protected FSlicedSprite mBackground;
	protected FSprite mPointer;
	protected FLabel mTitle;
	protected FSprite mAttackSprite;
	protected FLabel mAttackLabel;

	protected FSprite mPowerSprite;
	protected FLabel mPowerLabel;

	protected FUIProgressBar mHPBar;
	protected FLabel mHPBarLabel;

	public event System.Action ButtonEvent;

	protected FItem mItem;
	public FItem Item { get { return mItem; } }
	protected FNode mNode;
	public FNode Node { get { return mNode; } }

	/// <summary>
	/// Horizontal spacing for the attack and power icons. SetItem sets it to AttackXOffset when the
	/// unit has a power or spawns, otherwise to 0, before SetString calls Layout.
	/// </summary>
	protected float mAttackXOffset = AttackXOffset;

	/// <summary>
	/// Seconds the popup stays up before HandleUpdate starts the exit transition. It is also passed
	/// to the target highlight in SetItem.
	/// </summary>
	protected float mTimeout = 5f;
	public float Timeout { get { return mTimeout; } set { mTimeout = value; } }
	protected float mTimer = 0;
	public bool DoTimeout { get; set; }

	public bool TransitioningIn { get; set; }
	protected bool mTransitioningOut = false;
	public bool TransitioningOut { get; set; }
	public FNode DismissNode { get; set; }

	public bool BoundToScreenOn { get; set; }
	public bool Modal { get; set; }

	/// <summary>
	/// Set by SetItem when any behavior entry of the item's type is a Spawn action. It changes
	/// where Layout places the attack icon.
	/// </summary>
	protected bool mIsASpawner = false;

	/// <summary>
	/// Screen position beside the unit, on its right-hand side, that the dialog is anchored to.
	/// </summary>
	protected Vector2 mPointAtPosition = new Vector2(0, 0);
	protected Vector2 mSize = Vector2.zero;

	public static Vector2 DesiredSize = new Vector2(300f, 300f);
	public static Vector2 DesiredPointerSize = new Vector2(57f, 40f);
	public static int DesiredInfoIconSize = 48;
	public static int IconPointSize = 32;
	public static int ScreenBuffer = 6;

	public static int StringBufferSize = 24;
	public static int PointerBuffer = 14;
	public static string PowerIcon = "IconCurrencyPower.png";
	public static string SpawnIcon = "Timer.png";
	public static float AttackXOffset = 40f;
	/// <summary>
	/// 24 + 150 = 174: the width of the popup beyond its title text.
	/// </summary>
	public static float PopupMinWidth = StringBufferSize + 150;

	/// <summary>
	/// Resets the flags to non-modal, screen-bounded and timed, then builds the default 300 x 300
	/// layout. Modal is cleared before Layout, so the screen collider starts detached.
	/// </summary>
	public void Initialize()
	{
		Name = "PopupUnit";

		TransitioningIn = false;
		TransitioningOut = false;
		DismissNode = null;
		DoTimeout = true;
		BoundToScreenOn = true;
		Modal = false;
		mIsASpawner = false;

		Layout(DesiredSize.x, DesiredSize.y, false);
	}

	/// <summary>
	/// Sets the size of this node, the dialog, its collider and its background, and places all the
	/// info widgets inside it. Every child is created on the first call and reused afterwards, so
	/// each later call only re-applies the constraints for the new size. extraHeight pushes the HP
	/// bar down to make room for a title that wraps.
	/// </summary>
	protected void Layout(float sizeX, float sizeY, bool extraHeight)
	{
		mSize = new Vector2(sizeX, sizeY);
		AddSimpleConstraintX(sizeX, null, Sides.Center, Sides.Center, 0);
		AddSimpleConstraintY(sizeY, null, Sides.Middle, Sides.Middle, 0);

		// make screen collider
		if (mScreenCollider == null) { mScreenCollider = new FUICollider("PopupScreenCollider", false); }
		// Sized to the whole screen, so while it is attached a press anywhere is caught by the
		// popup.
		mScreenCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		mScreenCollider.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0);
		mScreenCollider.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0);
		if (Modal == true) { AddChild(mScreenCollider); }
		else { RemoveChild(mScreenCollider); }

		// make dialog
		if (mDialog == null) { mDialog = new FNode(Name); }
		mDialog.AddSimpleConstraintX(sizeX, null, Sides.Center, Sides.Center, 0);
		mDialog.AddSimpleConstraintY(sizeY, null, Sides.Middle, Sides.Middle, 0);

		AddChild(mDialog);

		// make dialog collider
		if (mDialogCollider == null) {
			mDialogCollider = new FUICollider("Popup", false);
			// Subscribed only when the collider is first created, so repeated layouts do not add
			// extra HandlePress handlers.
			mDialogCollider.SignalPress += HandlePress;
		}
		mDialogCollider.AddSimpleConstraintX(sizeX, null, Sides.Center, Sides.Center, 0);
		mDialogCollider.AddSimpleConstraintY(sizeY, null, Sides.Middle, Sides.Middle, 0);
		mDialog.AddChild(mDialogCollider);

		// make background
		if (mBackground == null) { mBackground = new FSlicedSprite("HintBox.png"); }
		mBackground.AddSimpleConstraintX(sizeX, null, Sides.Center, Sides.Center, 0);
		mBackground.AddSimpleConstraintY(sizeY, null, Sides.Middle, Sides.Middle, 0);
		mDialog.AddChild(mBackground);

		// make pointer
		if (mPointer == null) { mPointer = new FSprite("HintArrow.png"); }
		mPointer.AddSimpleConstraintY(DesiredPointerSize.y, null, Sides.Middle, Sides.Middle, 0);
		// The pointer starts on the left-hand side of the background, pointing back at the unit.
		// BoundToScreen may switch it to the right.
		SetLeftPointerConstraint();
		mDialog.AddChild(mPointer);

		Vector2 barSize = new Vector2( 200, 26 );
		Vector2 barBackSize = new Vector2( 192, 22 );
		if( mHPBar == null )
		{
			mHPBar = new FUIProgressBar( string.Empty );
			// The back image is 200 x 26 and the fill images are 192 x 22. The node is then scaled
			// to half width and 0.85 height.
			mHPBar.SetData( "HitPointBack.png", barSize, "HitPointFront.png", barBackSize, "HitPointFront.png", barBackSize );
			mHPBar.AddMidgroundPoint( 1.0f, Color.yellow );
			// The foreground colour runs from red at 40% to green at full health, and the bar
			// starts full.
			mHPBar.AddForegroundPoint( 0.4f, Color.red );
			mHPBar.AddForegroundPoint( 1.0f, Color.green );
			mHPBar.sortZ = 100f;

			mHPBar.ScaleX = 0.5f;
			mHPBar.ScaleY = 0.85f;

			mHPBar.SetPercentage( 1.0f, true, false );
		}

		// this is used because we don't have room for our hitpoint bar below the hit bar
		float sizeYOffset = 20;
		float centeringOffset = 0;

		if( mTitle != null ) {
			// A title taller than 42 (two lines) moves the bar further down and shifts the title
			// by 14 so that it stays centred.
			if( mTitle.TextHeight > 42 )
			{
				sizeYOffset = 30;
				centeringOffset = 14;
			}
		}

		if (extraHeight == true) {
			// For example, an extra-height layout gives 20 + 32 * 0.6 = 39.2.
			sizeYOffset += IconPointSize * 0.6f;
		}

		// We attach the hit point bar to the bottom of the popup
		mHPBar.AddSimpleConstraintX( 40, null, Sides.Right, Sides.Right, -40 );
		mHPBar.AddSimpleConstraintY( 18, null, Sides.Top, Sides.Top, sizeYOffset );
		mDialog.AddChild( mHPBar );

		if( mHPBarLabel == null )
		{
			mHPBarLabel = new FLabel( "DimboBodyStroke", string.Empty );
			mHPBarLabel.PointSize = IconPointSize;
			mHPBarLabel.Color = Color.white;
		}
		mHPBarLabel.AddSimpleConstraintX( DesiredInfoIconSize, mHPBar, Sides.Center, Sides.Center, 0 );
		mHPBarLabel.AddSimpleConstraintY( DesiredInfoIconSize, mHPBar, Sides.Middle, Sides.Middle, 0 );
		mDialog.AddChild( mHPBarLabel );

		// attach the title next to the attack portion of the popup
		if ( mTitle == null)
		{
			mTitle = new FLabel("DimboBodyStroke", string.Empty);
			mTitle.Color = Color.white;
			mTitle.Justify(Sides.Center, Sides.Middle);
		}
		mTitle.PointSize = IconPointSize;
		mTitle.ShrinkToFitContainer(true, IconPointSize, 22f);
		// The title gets whatever is left of the width after the fixed 174, so a 294-wide popup
		// leaves 120 for the title.
		float titleWidth = sizeX - PopupMinWidth;
		mTitle.AddSimpleConstraintX(titleWidth, mHPBar, Sides.Left, Sides.Right, -40);
		mTitle.AddSimpleConstraintY(IconPointSize + 5, mHPBar, Sides.Middle, Sides.Middle, centeringOffset);
		mDialog.AddChild(mTitle);

		// power icon
		if (mPowerSprite == null) { mPowerSprite = new FSprite( PowerIcon ); }
		// The power icon sits right of centre by mAttackXOffset. When the offset is 0 it lands on
		// the centre, where the attack icon also goes.
		mPowerSprite.AddSimpleConstraintX( DesiredInfoIconSize, null, Sides.Center, Sides.Center, mAttackXOffset);
		mPowerSprite.AddSimpleConstraintY( DesiredInfoIconSize, null, Sides.Bottom, Sides.Bottom, -10 );
		mDialog.AddChild(mPowerSprite);

		// power label
		if (mPowerLabel == null) {
			mPowerLabel = new FLabel("DimboBodyStroke", string.Empty);
			mPowerLabel.Color = Color.white;
			mPowerLabel.Justify(Sides.Center, Sides.Top);
		}
		mPowerLabel.PointSize = IconPointSize;
		mPowerLabel.ShrinkToFitContainer(true, IconPointSize, 14f);
		mPowerLabel.AddSimpleConstraintX(sizeX * 0.6f, null, Sides.Center, Sides.Center, 12);
		mPowerLabel.AddSimpleConstraintY(DesiredInfoIconSize, null, Sides.Middle, Sides.Middle, 0);
		mPowerSprite.AddChild(mPowerLabel);

		// attack icon
		if (mAttackSprite == null) { mAttackSprite = new FSprite("UpgradeStrength.png"); }
		// The attack icon is centred when there is no power slot. For a spawner it mirrors the
		// power icon to the left of centre. Otherwise it is inset from the left edge.
		if (mAttackXOffset == 0) {
			mAttackSprite.AddSimpleConstraintX(DesiredInfoIconSize, null, Sides.Center, Sides.Center, 0);
		}
		else if (mIsASpawner) {
			mAttackSprite.AddSimpleConstraintX(DesiredInfoIconSize, null, Sides.Center, Sides.Center, -mAttackXOffset);
		}
		else {
			mAttackSprite.AddSimpleConstraintX(DesiredInfoIconSize, null, Sides.Left, Sides.Left, mAttackXOffset);
		}
		mAttackSprite.AddSimpleConstraintY(DesiredInfoIconSize, null, Sides.Bottom, Sides.Bottom, -10);
		mDialog.AddChild(mAttackSprite);

		// attack label
		if (mAttackLabel == null) {
			mAttackLabel = new FLabel("DimboBodyStroke", string.Empty);
			mAttackLabel.PointSize = IconPointSize;
			mAttackLabel.Color = Color.white;
			mAttackLabel.Justify(Sides.Right, Sides.Top);
		}
		mAttackLabel.PointSize = IconPointSize;
		mAttackLabel.ShrinkToFitContainer(true, IconPointSize, 14f);
		mAttackLabel.AddSimpleConstraintX(DesiredInfoIconSize, null, Sides.Center, Sides.Center, 0);
		mAttackLabel.AddSimpleConstraintY(DesiredInfoIconSize, null, Sides.Middle, Sides.Middle, 0);
		mAttackSprite.AddChild(mAttackLabel);

		// Refreshes the HP bar from the current item on each layout. This only applies when the
		// item is an FUnit.
		if (Item != null) {
			FUnit unit = Item as FUnit;
			if (unit != null) {
				if (mHPBar != null && mHPBarLabel != null) {
					mHPBar.SetPercentage(unit.Health, true, true);
					mHPBarLabel.Text = unit.Hitpoints.ToString();
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds the popup from the stored item, then re-adds it to its container. Adding it again
	/// moves it to the top of the draw order. Without a stored item it does nothing.
	/// </summary>
	public void ReLayout()
	{
		if( mItem != null )
		{
			mTitle.PointSize = IconPointSize;
			SetItem( mItem );
			Container.AddChild(this); // this puts this on top
		}
	}

	protected void SetLeftPointerConstraint()
	{
		// The pointer is attached to the left edge of the background and rotated 90 degrees.
		// SetRightPointerConstraint mirrors this with -90.
		mPointer.AddSimpleConstraintX(DesiredPointerSize.x, mBackground, Sides.Left, Sides.Right, 18);
		mPointer.Rotation = 90; // CW
	}

	protected void SetRightPointerConstraint()
	{
		mPointer.AddSimpleConstraintX(DesiredPointerSize.x, mBackground, Sides.Right, Sides.Left, -17);
		mPointer.Rotation = -90; // CW
	}

	/// <summary>
	/// Moves the dialog back onto the screen vertically and slides the pointer the opposite way, so
	/// the pointer still lines up with the unit. If the dialog runs past the right edge, it moves
	/// to the alternate x, which is the unit's left side, and the pointer flips. The right-edge
	/// check uses the position from before the vertical shift.
	/// </summary>
	protected void BoundToScreen(Vector2 alternate)
	{
		if (BoundToScreenOn == false) { return; }

		Vector2 newPosition = mDialog.Position;
		bool hasChanged = false;

		// ScreenBuffer / 2 is integer division (6 / 2 = 3). mExtents is the size of this node.
		float topSide = mDialog.Position.y - (mExtents.height / 2) - ScreenBuffer/2;
		float bottomSide = mDialog.Position.y + (mExtents.height / 2) + ScreenBuffer;

		// check bottom of screen
		if (topSide < -Futile.Screen.HalfHeight)
		{
			// Example: half-height 384, dialog y -360, height 110. The first edge is -360 - 55 - 3
			// = -418, so the offset is 34 + 6 = 40. The dialog moves to y -320 and the pointer
			// shifts by -40 + 14 = -26.
			float areaOffScreen = ((-Futile.Screen.HalfHeight) - topSide) + ScreenBuffer;
			newPosition.y += areaOffScreen;
			mPointer.AddSimpleConstraintY(DesiredPointerSize.y, null, Sides.Middle, Sides.Middle, -areaOffScreen + PointerBuffer);
			hasChanged = true;
		}
		// check top of screen
		else if (bottomSide > Futile.Screen.HalfHeight)
		{
			float areaOffScreen = bottomSide - Futile.Screen.HalfHeight + ScreenBuffer;
			newPosition.y -= areaOffScreen;
			mPointer.AddSimpleConstraintY(DesiredPointerSize.y, null, Sides.Middle, Sides.Middle, areaOffScreen - PointerBuffer);
			hasChanged = true;
		}

		// check right of screen
		float rightSide = mDialog.Position.x + (mExtents.width / 2);
		if (rightSide > Futile.Screen.HalfWidth)
		{
			newPosition.x = alternate.x;
			SetRightPointerConstraint();
			hasChanged = true;
		}

		// We want to update if we've changed something
		if (hasChanged == true)
		{
			// The new pointer constraint takes effect only after HandleResize, so it runs before
			// the dialog is moved.
			mPointer.HandleResize();
			mDialog.Position = newPosition;
		}
	}

	// Setting up event handling
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// The per-frame hook is attached on stage entry and detached on removal. The timeout only
		// counts while the popup is on stage.
		Futile.Instance.SignalUpdate += HandleUpdate;

		TransitionIn();
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		Futile.Instance.SignalUpdate -= HandleUpdate;
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		// See you down the road.  Just give us a sec
		if (mTransitioningOut == false && DismissNode == null && DoTimeout == true)
		{
			mTimer += Time.deltaTime;
			if (mTimer >= mTimeout)
			{
				mTransitioningOut = true;
				TransitionOut();
			}
		}
	}

	// Transitions
	public void TransitionIn()
	{
		// Hides the dialog, then tweens alpha and horizontal scale from 0 to 1 together over 0.2 s
		// before clearing TransitioningIn. StopAllActions cancels any exit tween still running, so
		// that tween cannot finish and remove the popup.
		if (mDialog == null) {
			return;
		}
		mDialog.Alpha = 0;
		mDialog.ScaleX = 0;
		mDialog.StopAllActions();
		float time = 0.2f;

		FNodeActionSpawn spawn = new FNodeActionSpawn(
			  new FNodeActionTweenPropertyToFloat(time, "Alpha", 1.0f, GoEaseType.BackIn)
			, new FNodeActionTweenPropertyToFloat(time, "ScaleX", 1.0f, GoEaseType.BackIn)
		);

		FNodeActionSequence sequence = new FNodeActionSequence(spawn
			, new FNodeActionCallMethod( () => OnCompleteTransitionIn(null), true)
		);
		mDialog.AddAction(sequence);

		TransitioningIn = true;
	}


	protected void OnCompleteTransitionIn(AbstractGoTween tween)
	{
		TransitioningIn = false;
	}

	public void TransitionOut()
	{
		// Ignored while an exit is already running. Otherwise it cancels the entry tween and
		// shrinks and fades out over 0.1 s.
		if (mDialog == null) { return; }

		if (TransitioningOut == true) { return; } 

		mDialog.StopAllActions();
		float time = 0.1f;

		FNodeActionSpawn spawn = new FNodeActionSpawn(
			  new FNodeActionTweenPropertyToFloat(time, "Alpha", 0f, GoEaseType.BackIn)
			, new FNodeActionTweenPropertyToFloat(time, "ScaleX", 0f, GoEaseType.BackIn)
		);

		FNodeActionSequence sequence = new FNodeActionSequence(spawn
			, new FNodeActionCallMethod( () => OnCompleteTransitionOut(null), true)
		);
		mDialog.AddAction(sequence);
		TransitioningOut = true;
	}

	/// <summary>
	/// The end of every exit: the popup is taken off the HUD's stack and detached, which also
	/// unhooks its update through HandleRemovedFromStage.
	/// </summary>
	protected void OnCompleteTransitionOut(AbstractGoTween tween)
	{
		TransitioningOut = false;

		// Pull it from our stack
		FApp.HUD.RemovePopup(this);
		RemoveFromContainer();
	}

	/// <summary>
	/// Returns false and changes nothing when the item or its type is null. Otherwise it returns
	/// SetString's result.
	/// </summary>
	public bool SetItem(FItem item, FUnit.FPowerResults results = FUnit.FPowerResults.None)
	{
		if (item == null || item.Type == null) { return false; }

		mItem = item;
		mNode = item.Node;

		// First, detect if this unit is a spawner
		List<FBehaviorEntry> entries = item.Type.Behaviors;
		if (entries != null) {
			for (int i = 0; i < entries.Count; i++)
			{
				FBehaviorEntry.Actions action = entries[i].Action;
				if (action == FBehaviorEntry.Actions.Spawn)
				{
					mIsASpawner = true;
					continue;
				}
			}
		}

		Vector2 pointAtPosition;
		Vector2 pointAtPosition2;

		// We point to either side of the unit, left or right is fine, we just want to avoid covering up the unit

		pointAtPosition = item.Position;
		pointAtPosition.x += 0.75f;
		pointAtPosition = FApp.World.GetScreenPosition(pointAtPosition);
		pointAtPosition2 = item.Position;
		pointAtPosition2.x -= 0.75f;
		pointAtPosition2 = FApp.World.GetScreenPosition( pointAtPosition2 );
		int damageAmount = item.Type.GetDefaultDamageAmount();
		mAttackLabel.Text = damageAmount.ToString();

		// Set up our spacing for the attack icons and our buffer for what it is attached to
		FPowerEntry manualPower = item.Type.GetPower(FPowerEntry.Modes.Manual);
		FPowerEntry passivePower = item.Type.GetPower(FPowerEntry.Modes.Passive);
		// Any manual or passive power, or spawning, reserves a power slot, so the attack icon
		// moves off centre.
		if (manualPower != null || passivePower != null || mIsASpawner == true)
		{
			mAttackXOffset = AttackXOffset;
		}
		else
		{
			mAttackXOffset = 0f;
		}

		// The layout is rebuilt here. It has to happen before the slot below is filled, because
		// Layout re-parents mPowerSprite to the dialog every time.
		bool hasExtendedTitle = SetString( pointAtPosition, pointAtPosition2, item.Type.VisibleName );

		// Show a trickle, if the player is resources, show the time til timEnd
		if (passivePower != null && passivePower.Action == FPowerEntry.Actions.ResourceTrickle)
		{
			mDialog.AddChild(mPowerSprite);
			mPowerSprite.SetSprite("Timer.png");
			// A timer of 1 or less shows the localized "now" text instead of a number.
			if (item.ResourceTrickleTimer <= 1) {
				mPowerLabel.Text = FLoc.GetString("UnitPopupSpawnNow");
				mPowerLabel.Justify(Sides.Center, Sides.Top);
			}
			else {
				mPowerLabel.Text = item.ResourceTrickleTimer.ToString();
				mPowerLabel.Justify(Sides.Center, Sides.Top);
			}
			mDialog.ResizeChildren();
		}
		// Show a power icon, if it exists, else, display a spawnkin, if this is a spawner, display the spawn timer
		else if (manualPower == null)
		{
			if (mIsASpawner == true)
			{
				mDialog.AddChild(mPowerSprite);
				mPowerSprite.SetSprite(SpawnIcon);
				if (item.SpawnTimer <= 1) {
					mPowerLabel.Text = FLoc.GetString("UnitPopupSpawnNow");
					mPowerLabel.Justify(Sides.Center, Sides.Top);
				}
				else {
					mPowerLabel.Text = item.SpawnTimer.ToString();
					mPowerLabel.Justify(Sides.Center, Sides.Top);
				}
				mDialog.ResizeChildren();
			}
			// for sleeping enemies
			else if (item.Type.SleepTurns > 0) {
				mDialog.AddChild(mPowerSprite);
				mPowerSprite.SetSprite(SpawnIcon);
				if (item.SleepTurns <= 1) {
					mPowerLabel.Text = FLoc.GetString("UnitPopupAwakeNow");
					mPowerLabel.Justify(Sides.Center, Sides.Top);
				}
				else {
					mPowerLabel.Text = (item.SleepTurns-1).ToString();
					mPowerLabel.Justify(Sides.Center, Sides.Top);
				}
				mDialog.ResizeChildren();
			}
			else
			{
				// remove
				mDialog.RemoveChild(mPowerSprite);
			}
		}
		else
		{
			mPowerSprite.SetSprite(PowerIcon);
			mDialog.AddChild(mPowerSprite);
			mPowerLabel.Text = manualPower.VisibleName;
			mPowerLabel.Justify(Sides.Center, Sides.Top);
			mDialog.ResizeChildren();
		}

		// A negative ID means there is no target. Otherwise the target is highlighted for as long
		// as the popup lasts.
		if( item.CurrentTargetID >= 0 )
		{
			FItem target = FApp.World.GetItemByID( item.CurrentTargetID );
			if( target != null ) {
				target.TurnOnTargetEffect( mTimeout );
			}
		}
		return hasExtendedTitle;
	}

	/// <summary>
	/// Sizes the popup to fit the title. For example, a 120-wide single-line title gives a width of
	/// 174 + 120 = 294. A 50-wide title gives 224, which is raised to the 250 minimum. The height
	/// is 32 + 10 + 24 + 44 = 110, or 142 when the title is taller than 36 and wraps. A null or
	/// invalid title leaves the popup at 250 x 68. The method always returns true.
	/// </summary>
	public bool SetString(Vector2 pointAtPosition, Vector2 pointAtPosition2, string title )
	{
		float titleWidth = 0;
		float titleHeight = 0;

		string titleLabelString = (title != null) ? string.Copy(title) : null;

		// Bool for extra popup height.  this happens when other stuff (HP, resource status) is shown in the popup
		bool extraHeight = false;

		// Assess our texts
		if (FUtil.Valid(title) == true)
		{
			mTitle.Text = titleLabelString;
			mTitle.CreateTextQuads();
			if (mTitle.TextWidth > titleWidth) { titleWidth = mTitle.TextWidth; }
			if (mTitle.TextHeight > IconPointSize + 4) {
				titleHeight += IconPointSize;
				extraHeight = true;
			}

			titleHeight += IconPointSize + 10;
		}

		// Figure out our container size
		float sizeX = PopupMinWidth + titleWidth;
		float minSize = 250f;
		sizeX = Mathf.Max(sizeX, minSize);

		float sizeY = titleHeight;
		sizeY += StringBufferSize + 44;

		Layout(sizeX, sizeY, extraHeight);
		// The node is resized before the dialog is positioned, because BoundToScreen reads
		// mExtents.
		HandleResize();

		// Save off our positions
		mPointAtPosition = pointAtPosition;

		Vector2 screenPos = mPointAtPosition;
		// The dialog's centre is half its width right of the right-hand anchor, so its left edge
		// and pointer sit beside the unit. screenPos2 is the mirrored position on the left-hand
		// side.
		screenPos.x += mSize.x / 2;
		mDialog.Position = screenPos;

		Vector2 screenPos2 = pointAtPosition2;
		screenPos2.x -= mSize.x / 2;

		BoundToScreen(screenPos2);

		return true;
		
	}

	// Input handlers
	protected void HandlePress(FUICollider collider, FTouch touch)
	{
		if (Modal == true) { return; }

		FApp.World.ClearAllSelection(true);
		TransitionOut();
	}

	/// <summary>
	/// Raises ButtonEvent if anything is subscribed, then dismisses the popup.
	/// </summary>
	protected void HandleButtonPress(FUIButton button, FTouch touch)
	{
		if (ButtonEvent != null) ButtonEvent();
		TransitionOut();
	}

}
