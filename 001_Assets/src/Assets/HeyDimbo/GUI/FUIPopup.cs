/*
 * Shows a timed hint bubble with an optional title, body text, button and arrow pointer, placed
 * above a world item, a scene node or a pair of screen points. Initialize lays out every part
 * once, and each SetString call then measures the strings, re-runs Layout at the measured size,
 * places the dialog above the target and lets BoundToScreen push it back inside the screen or flip
 * it below. Adding the popup to the stage subscribes it to the update loop and starts the grow-in
 * tween. The timer, taps or the button then run TransitionOut, which shrinks the dialog and
 * removes it from the HUD and from its container. ReLayout repeats whichever placement path last
 * ran, using the texts already shown.
 */
using System;
using System.Linq;
using UnityEngine;

public class FUIPopup : FNode, IUIPopup {
	/// <summary>
	/// Additive tint used by Flash; its alpha is zero, so only the RGB channels are added during a
	/// pulse.
	/// </summary>
	public static Color						HintTint				= new Color(.5f, .7f, .5f, 0);
	public static float						cMaxPopupWidth			= 614.4f;

	protected static float					cTitlePtSize			= 36;
	protected static float					cTextPtSize				= 30;

	/// <summary>
	/// Sentinel for mPointAtPosition2; ReLayout skips the raw-position path while the field still
	/// holds this value.
	/// </summary>
	public static Vector2					UnInitedVec2			= new Vector2(float.MaxValue, float.MaxValue);
	public static Vector2					DesiredSize				= new Vector2(cMaxPopupWidth, 98);
	public static Vector2					DesiredPointerSize		= new Vector2(57, 40);
	public static Vector2					DesiredButtonSize		= new Vector2(128, 64);

	/// <summary>
	/// Gap in pixels kept between the dialog and the screen edge when BoundToScreen shifts it
	/// sideways.
	/// </summary>
	public static int						ScreenBuffer			= 4;
	/// <summary>
	/// Subtracted from the sideways shift given to the pointer, so the arrow moves slightly less
	/// than the dialog does.
	/// </summary>
	public static int						PointerBuffer			= 7;
	/// <summary>
	/// Extra lift added above the target point when a pointer is shown, leaving room for the arrow
	/// under the box.
	/// </summary>
	public static int						PointerOffsetBottom		= 17;
	public static int						PointerOffsetTop		= 21;
	/// <summary>
	/// Padding added to both the measured width and the measured height in SetString.
	/// </summary>
	public static int						StringBufferSize		= 24;

	public event Action						ButtonEvent				= null;

	protected FUICollider					mScreenCollider;
	
	protected FNode							mDialog;
	protected FUICollider					mDialogCollider;

	protected FSlicedSprite					mBackground;
	protected FSprite						mPointer;
	protected FLabel						mTitle;
	protected FLabel						mText;
	protected FUIButton						mButton;

	protected FItem							mItem					= null;
	protected FNode							mNode					= null;
	protected float							mTimeout				= 5;
	protected float							mTimer					= 0;
	/// <summary>
	/// Latches the timeout so HandleUpdate calls TransitionOut at most once; this field is separate
	/// from the TransitioningOut property.
	/// </summary>
	protected bool							mTransitioningOut		= false;
	
	protected bool							mAllowReposition		= false;
	protected Vector2						mOffset					= new Vector2(0, 0);
	protected Vector2						mPointAtPosition		= new Vector2(0, 0);
	protected Vector2						mPointAtPosition2		= UnInitedVec2;
	protected bool							mUsePointer				= true;
	protected bool							mForceTopPointer		= false;
	protected bool							mPointAtNode			= false;

	protected Vector2						mSize					= Vector2.zero;

	public FItem							Item					{ get { return mItem; } }
	public FNode							Node					{ get { return mNode; } }
	public float							Timeout					{ get { return mTimeout; } set { mTimeout = value; } }

	public bool								DoTimeout				{ get; set; }
	public bool								TransitioningIn			{ get; set; }
	public bool								TransitioningOut		{ get; set; }
	public FNode							DismissNode				{ get; set; }
	public bool								DismissWithScreenTap	{ get; set; }
	public bool								BoundToScreenOn			{ get; set; }
	public bool								Modal					{ get; set; }
	public bool								ForcedFlowModal			{ get; set; }
	public bool								DoForcedFlowButtonLayout{ get; set; }
	public bool								FlashNode				{ get; set; }

	public FUICollider						ScreenCollider			{ get { return mScreenCollider; } }

	/// <summary>
	/// Must run before any SetString call, because SetString writes into mTitle, mText and mButton,
	/// which only exist after a Layout that requested them.
	/// </summary>
	public void Initialize() {
		Name = "Popup";

		TransitioningIn					= false;
		TransitioningOut				= false;
		DismissNode						= null;
		DismissWithScreenTap			= false;
		DoTimeout						= true;
		BoundToScreenOn					= true;
		Modal							= false;
		ForcedFlowModal					= false;
		FlashNode						= false;
		mPointAtNode					= false;
		DoForcedFlowButtonLayout		= false;

		// Lays out every part at the default size so that all child nodes are created; later
		// SetString calls resize and prune them.
		Layout(DesiredSize.x, DesiredSize.y, 44, 36, true, true, true, true);
	}

	/// <summary>
	/// Every call adds fresh constraints and reuses child nodes that already exist. Parts switched
	/// off are removed and disposed, so the next call that needs them creates them again. The
	/// titleSizeY and textSizeY arguments are not read.
	/// </summary>
	protected void Layout(float sizeX, float sizeY, float titleSizeY, float textSizeY, bool useTitle, bool useText, bool useButton, bool usePointer) {
		mSize = new Vector2(sizeX, sizeY);

		AddSimpleConstraintX(sizeX,						null,			FNode.Sides.CenterX,	FNode.Sides.CenterX,	0,		FNode.ScaleControls.ScaleIfScalingUp);
		AddSimpleConstraintY(sizeY,						null,			FNode.Sides.CenterY,	FNode.Sides.CenterY,	0,		FNode.ScaleControls.ScaleIfScalingUp);

		if (mScreenCollider == null) {
			mScreenCollider									= new FUICollider("PopupScreenCollider", false);
			mScreenCollider.SignalPress						+= HandleScreenPress;
		}

		// The full-screen tap catcher is constrained to twice the screen size, so taps anywhere
		// around the dialog still reach it.
		mScreenCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		mScreenCollider.AddSimpleConstraintX(Futile.Screen.Width * 2,	null,			FNode.Sides.CenterX,	FNode.Sides.CenterX,	0,		FNode.ScaleControls.ScaleIfScalingUp);
		mScreenCollider.AddSimpleConstraintY(Futile.Screen.Height * 2,	null,			FNode.Sides.CenterY,	FNode.Sides.CenterY,	0,		FNode.ScaleControls.ScaleIfScalingUp);

		// Modal and DismissWithScreenTap are read only here, so they must be set before SetString
		// or Layout runs for screen taps to be caught.
		if (Modal || DismissWithScreenTap) {
			AddChild(mScreenCollider);
		}
		else {
			RemoveChild(mScreenCollider);
		}

		if (mDialog == null) {
			mDialog											= new FNode(Name);
		}
		mDialog.AddSimpleConstraintX(sizeX,				null,			FNode.Sides.CenterX,	FNode.Sides.CenterX,	0,		FNode.ScaleControls.ScaleIfScalingUp);
		mDialog.AddSimpleConstraintY(sizeY,				null,			FNode.Sides.CenterY,	FNode.Sides.CenterY,	0,		FNode.ScaleControls.ScaleIfScalingUp);

		AddChild(mDialog);
		
		if (mDialogCollider == null) {
			mDialogCollider									= new FUICollider("Popup", false);
			mDialogCollider.SignalPress						+= HandlePress;
		}

		mDialogCollider.AddSimpleConstraintX(sizeX,					null,		FNode.Sides.CenterX,	FNode.Sides.CenterX,	0,		FNode.ScaleControls.ScaleIfScalingUp);

		// With a pointer, the collider is two arrow heights taller than the box, so taps on the
		// arrow count too (98 + 2 × 40 = 178).
		if (usePointer) {
			mDialogCollider.AddSimpleConstraintY(sizeY + DesiredPointerSize.y * 2,	null,		FNode.Sides.CenterY,	FNode.Sides.CenterY,	0,		FNode.ScaleControls.ScaleIfScalingUp);
		}
		else {
			mDialogCollider.AddSimpleConstraintY(sizeY,					null,		FNode.Sides.CenterY,	FNode.Sides.CenterY,	0,		FNode.ScaleControls.ScaleIfScalingUp);
		}

		mDialog.AddChild(mDialogCollider);

		if (mBackground == null) {
			mBackground										= new FSlicedSprite("HintBox.png");
		}

		mBackground.AddSimpleConstraintX(sizeX,				null,			FNode.Sides.CenterX,	FNode.Sides.CenterX,	0,		FNode.ScaleControls.ScaleIfScalingUp);
		mBackground.AddSimpleConstraintY(sizeY,				null,			FNode.Sides.CenterY,	FNode.Sides.CenterY,	0,		FNode.ScaleControls.ScaleIfScalingUp);

		mDialog.AddChild(mBackground);

		mUsePointer											= usePointer;

		if (mUsePointer) {
			if (mPointer == null) {
				mPointer										= new FSprite("HintArrow.png");

			}

			mPointer.AddSimpleConstraintX(DesiredPointerSize.x,	null,		FNode.Sides.CenterX,	FNode.Sides.CenterX,	0,		FNode.ScaleControls.ScaleIfScalingUp);
			SetBottomPointerConstraint();

			mDialog.AddChild(mPointer);
		}
		else if (mPointer != null) {
			TurnOffPointer();
		}

		if (useTitle) {
			if (mTitle == null) {
				mTitle											= new FLabel("DimboBody", string.Empty);
				mTitle.PointSize								= cTitlePtSize;
				mTitle.Color									= FLoc.GetFontColor("Popup.ItemTitle", Color.FromHex("19224F"));
			}

			mTitle.AddSimpleConstraintX(sizeX,					null,		FNode.Sides.CenterX,	FNode.Sides.CenterX,	0,		FNode.ScaleControls.ScaleIfScalingUp);
			// An empty title has near-zero text height, so the point size is used as its height
			// instead.
			if (mTitle.TextHeight <= .1f) {
				mTitle.AddSimpleConstraintY(cTitlePtSize,		null,		FNode.Sides.Top,		FNode.Sides.Top,	-8,		FNode.ScaleControls.ScaleIfScalingUp);
			}
			else {
				mTitle.AddSimpleConstraintY(mTitle.TextHeight,	null,		FNode.Sides.Top,		FNode.Sides.Top,	-8,		FNode.ScaleControls.ScaleIfScalingUp);
			}

			mDialog.AddChild(mTitle);
		}
		else if (mTitle != null) {
			mDialog.RemoveChild(mTitle);
			mTitle.Dispose();
			mTitle											= null;
		}

		if (useText) {
			if (mText == null) {
				mText											= new FLabel("DimboBody", string.Empty);
				mText.PointSize									= cTextPtSize;
				mText.Color										= FLoc.GetFontColor("Popup.ItemDesc", Color.FromHex("37568C"));
			}

			mText.AddSimpleConstraintX(sizeX,					null,		FNode.Sides.CenterX,	FNode.Sides.CenterX,	0,		FNode.ScaleControls.ScaleIfScalingUp);

			// Hangs the body text below the title when there is one; otherwise the text is centred
			// in the box.
			if (mTitle != null) {
				mText.AddSimpleConstraintY(mText.TextHeight,	mTitle,		FNode.Sides.Bottom,	FNode.Sides.Top,	-2,		FNode.ScaleControls.ScaleIfScalingUp);
			}
			else {
				mText.AddSimpleConstraintY(mText.TextHeight,	null,		FNode.Sides.CenterY,	FNode.Sides.CenterY,	0,		FNode.ScaleControls.ScaleIfScalingUp);
			}

			mDialog.AddChild(mText);
		}
		else if (mText != null) {
			mDialog.RemoveChild(mText);
			mText.Dispose();
			mText											= null;
		}

		if (useButton) {
			if (mButton == null) {
				mButton											= new FUIButton("PopupButton");
				mButton.SetBackground("ButtonInternal.png");
				mButton.SetBackgroundColor(Color.FromHex("edd92d"));
				mButton.SetText(string.Empty,			"DimboBodyStroke",	36, float.MinValue);
				mButton.HandleRelease							+= HandleButtonPress;

			}
			// Without body text, the button sits at the right edge below the title instead of
			// centred below the text.
			if (useText) {
				mButton.AddSimpleConstraintX(DesiredButtonSize.x,	null,		FNode.Sides.CenterX,	FNode.Sides.CenterX,	0,		FNode.ScaleControls.ScaleIfScalingUp);
				mButton.AddSimpleConstraintY(DesiredButtonSize.y,	mText,		FNode.Sides.Bottom,	FNode.Sides.Top,	-4,		FNode.ScaleControls.ScaleIfScalingUp);
			}
			else {
				mButton.AddSimpleConstraintX(DesiredButtonSize.x,	null,		FNode.Sides.Right,	FNode.Sides.Right,	-16,	FNode.ScaleControls.ScaleIfScalingUp);
				mButton.AddSimpleConstraintY(DesiredButtonSize.y,	mTitle,		FNode.Sides.Bottom,	FNode.Sides.Top,	-4,		FNode.ScaleControls.ScaleIfScalingUp);
			}

			mDialog.AddChild(mButton);
		}
		else if (mButton != null) {
			mDialog.RemoveChild(mButton);
			mButton.Dispose();
			mButton											= null;
		}
	}

	/// <summary>
	/// Default arrow placement under the background box, pointing down at a target below the
	/// dialog.
	/// </summary>
	protected void SetBottomPointerConstraint() {
		mPointer.AddSimpleConstraintY(DesiredPointerSize.y, mBackground, FNode.Sides.Bottom, FNode.Sides.Top, 11, FNode.ScaleControls.ScaleIfScalingUp);
		mPointer.Rotation							= 0;
	}

	/// <summary>
	/// Moves the arrow to the top edge and turns it 180 degrees, for when BoundToScreen places the
	/// dialog below its target.
	/// </summary>
	protected void SetTopPointerConstraint() {
		mPointer.AddSimpleConstraintY(DesiredPointerSize.y, mBackground, FNode.Sides.Top, FNode.Sides.Bottom, -8, FNode.ScaleControls.ScaleIfScalingUp);
		mPointer.Rotation							= 180;
	}

	protected void TurnOffPointer() {
		if (mPointer == null) {
			return;
		}

		mDialog.RemoveChild(mPointer);
		mPointer.Dispose();
		mPointer									= null;
		mUsePointer									= false;
	}

	/// <summary>
	/// Shifts the dialog horizontally back onto the screen and moves the pointer the opposite way
	/// so it still aims at the target. Example: half width 512, dialog x 450 and width 200 give
	/// right = 550, diff = 550 − 512 + 4 = 42, new x = 408, and the pointer offset becomes 42 − 7 =
	/// 35.
	/// </summary>
	protected void BoundToScreen(Vector2 verticalAlternate, bool forceTopPointer = false) {
		if (!BoundToScreenOn) {
			return;
		}

		float left										= mDialog.Position.x - mExtents.width / 2f;
		float right										= mDialog.Position.x + mExtents.width / 2f;
		bool changed									= false;

		Vector2 pos										= mDialog.Position;

		if (left < -Futile.Screen.HalfWidth) {
			float diff									= -Futile.Screen.HalfWidth - left + ScreenBuffer;
			pos.x										+= diff;

			if (mUsePointer) {
				mPointer.AddSimpleConstraintX(DesiredPointerSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, -diff + PointerBuffer, FNode.ScaleControls.ScaleIfScalingUp);					
			}

			changed										= true;
		}
		else if (right > Futile.Screen.HalfWidth) {
			float diff									= right - Futile.Screen.HalfWidth + ScreenBuffer;
			pos.x										-= diff;

			if (mUsePointer) {
				mPointer.AddSimpleConstraintX(DesiredPointerSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, diff - PointerBuffer, FNode.ScaleControls.ScaleIfScalingUp);
			}

			changed										= true;
		}

		// If the top edge would leave the screen, or a top pointer is forced, the dialog drops to
		// the alternate y below the target and the arrow flips.
		float top										= mDialog.Position.y + mExtents.height / 2f;
		if (top > Futile.Screen.HalfHeight || forceTopPointer) {
			pos.y										= verticalAlternate.y;

			if (mUsePointer) {
				SetTopPointerConstraint();
			}

			changed										= true;
		}
		
		// Position is written only when something changed, and after the pointer resizes to its
		// new constraints.
		if (changed) {
			if (mUsePointer) {
				mPointer.HandleResize();
			}

			mDialog.Position							= pos;
		}
	}

	/// <summary>
	/// Showing the popup starts both the update loop that drives the timeout and the grow-in
	/// animation.
	/// </summary>
	public override void HandleAddedToStage() {
		base.HandleAddedToStage();

		Futile.Instance.SignalUpdate					+= HandleUpdate;

		TransitionIn();
	}

	public override void HandleRemovedFromStage() {
		base.HandleRemovedFromStage();

		Futile.Instance.SignalUpdate					-= HandleUpdate;
	}

	protected override void HandleUpdate() {
		base.HandleUpdate();

		// The timer runs only while auto-dismiss is on and no DismissNode is set. With the default
		// mTimeout of 5, the popup starts closing on the first frame where at least 5 seconds have
		// passed.
		if (!mTransitioningOut && DismissNode == null && DoTimeout) {
			mTimer										+= Time.deltaTime;

			if (mTimer >= mTimeout) {
				mTransitioningOut						= true;
				TransitionOut();
			}
		}
	}

	public void TransitionIn() {
		if (mDialog == null) {
			return;
		}

		// The dialog starts invisible and zero-width. Alpha and x-scale then grow together to 1
		// over 0.2 s with a BackOut ease, after which TransitioningIn clears.
		mDialog.Alpha									= 0;
		mDialog.ScaleX									= 0;

		float duration									= .2f;
		FNodeActionSpawn spawn							= new FNodeActionSpawn(new FNodeAction[] {
			new FNodeActionTweenPropertyToFloat(duration, "Alpha", 1, GoEaseType.BackOut),
			new FNodeActionTweenPropertyToFloat(duration, "ScaleX", 1, GoEaseType.BackOut),
		});

		FNodeActionSequence seq							= new FNodeActionSequence(new FNodeAction[] {
			spawn,
			new FNodeActionCallMethod(OnCompleteTransitionIn)
		});

		mDialog.AddAction(seq);

		TransitioningIn									= true;
	}

	protected void OnCompleteTransitionIn() {
		TransitioningIn									= false;
	}

	public void TransitionOut() {
		if (mDialog == null) {
			return;
		}

		// Repeated dismiss requests from the timer, taps or the button are ignored while the close
		// is already running.
		if (TransitioningOut) {
			return;
		}

		// Stops the grow-in if it is still running, so the two tweens do not fight over Alpha and
		// ScaleX.
		mDialog.StopAllActions(false);

		float duration									= .1f;
		FNodeActionSpawn spawn							= new FNodeActionSpawn(new FNodeAction[] {
			new FNodeActionTweenPropertyToFloat(duration, "Alpha", 0, GoEaseType.QuadInOut),
			new FNodeActionTweenPropertyToFloat(duration, "ScaleX", 0, GoEaseType.QuadInOut),
		});

		FNodeActionSequence seq							= new FNodeActionSequence(new FNodeAction[] {
			spawn,
			new FNodeActionCallMethod(() => OnCompleteTransitionOut(null))
		});

		mDialog.AddAction(seq);

		TransitioningOut								= true;
	}

	/// <summary>
	/// Runs after the shrink tween. It unregisters the popup from the HUD and detaches it; the
	/// tween argument is not used.
	/// </summary>
	protected void OnCompleteTransitionOut(AbstractGoTween tween) {
		TransitioningOut								= false;
		FApp.HUD.RemovePopup(this);
		RemoveFromContainer();
	}

	/// <summary>
	/// Returns false for a null item or an item with a null Type. Otherwise the item's world
	/// position is offset half a unit up and half a unit down, each converted to screen space, and
	/// these become the anchor above and the alternate anchor below.
	/// </summary>
	public bool SetItem(FItem item, string title, string text, string buttonText, bool usePointer, bool forceTopPointer = false) {
		if (item == null || item.Type == null) {
			return false;
		}

		mItem											= item;
		mNode											= item.Node;

		Vector2 pointAtPosition2						= (Vector2)item.Position;
		pointAtPosition2.y								+= .5f;

		Vector2 pointAtPosition							= (Vector2)FApp.World.GetScreenPosition((Vector3)pointAtPosition2);

		pointAtPosition2.y								= item.Position.y - .5f;

		Vector2 pointAtPosition3						= (Vector2)FApp.World.GetScreenPosition((Vector3)pointAtPosition2);

		return SetString(pointAtPosition, pointAtPosition3, title, text, buttonText, usePointer, forceTopPointer);
	}

	public bool SetString(FNode node, bool allowReposition, Vector2 offset, string title, string text, string buttonText = "", bool usePointer = false, bool forceTopPointer = false) {
		Vector2 pointAtPosition;
		Vector2 pointAtPosition2;

		// With no node, the offset itself serves as both the upper and the lower anchor.
		if (node == null) {
			pointAtPosition								= offset;
			pointAtPosition2							= offset;			
		}
		else {
			// Anchors sit half the node's height above and below the offset point. They are in
			// global space when the popup has no container yet, and otherwise in the container's
			// space.
			if (mContainer == null) {
				float height							= 0;
				if (node.HasExtents) {
					height								= node.Extents.height / 2f;
				}

				pointAtPosition							= node.LocalToGlobal(new Vector2(offset.x, offset.y + height));
				pointAtPosition2						= node.LocalToGlobal(new Vector2(offset.x, offset.y - height));
			}
			else {
				float height							= 0;
				if (node.HasExtents) {
					height								= node.Extents.height / 2f;
				}

				pointAtPosition							= mContainer.LocalToLocal(node, new Vector2(offset.x, offset.y + height));
				pointAtPosition2						= mContainer.LocalToLocal(node, new Vector2(offset.x, offset.y - height));
			}
		}

		mNode											= node;

		// Records the node path so ReLayout can rebuild placement from the node's current
		// position.
		mPointAtNode									= true;
		mOffset											= offset;

		return SetString(pointAtPosition, pointAtPosition2, title, text, buttonText, usePointer, forceTopPointer);
	}

	/// <summary>
	/// Sizes the box from its contents, then positions it. Example: title 200 × 40, text 300 × 60
	/// and a button give width max(200, 300, 128) + 24 + 20 = 344. The height is 40 + 6 + 60 + 64 +
	/// 24 = 194.
	/// </summary>
	public bool SetString(Vector2 pointAtPosition, Vector2 pointAtPosition2, string title, string text, string buttonText, bool usePointer, bool forceTopPointer = false) {
		float width										= 0;
		float titleHeight								= 0;
		float textHeight								= 0;
		float desiredHeight								= 0;

		// FUtil.Valid gates each part; a part that fails it is also switched off in the Layout
		// call below.
		if (FUtil.Valid(title)) {
			mTitle.Text									= title;
			mTitle.CreateTextQuads();
			if (mTitle.TextWidth > width) {
				width									= mTitle.TextWidth;
			}

			desiredHeight								+= mTitle.TextHeight + 6;
			titleHeight									= mTitle.TextHeight;
		}

		if (FUtil.Valid(text)) {
			mText.Text									= text;
			mText.CreateTextQuads();

			if (mText.TextWidth > width) {
				width									= mText.TextWidth;
			}

			desiredHeight								+= mText.TextHeight;
			textHeight									= mText.TextHeight;
		}

		if (FUtil.Valid(buttonText)) {
			mButton.SetText(buttonText);
			if (DesiredButtonSize.x > width) {
				width									= DesiredButtonSize.x;
			}

			desiredHeight								+= DesiredButtonSize.y;
		}

		float textPad									= 20f;
		width											+= StringBufferSize + textPad;
		desiredHeight									+= StringBufferSize;
		// Width is capped at 614.4; the title and text are fitted to the cap in the next steps.
		width											= Mathf.Min(width, cMaxPopupWidth);

		// A title wider than the cap is shrunk with ShrinkToFitContainer, given cTitlePtSize and
		// 14, rather than wrapped.
		if (FUtil.Valid(title) && (mTitle.TextWidth > width)) {
			mTitle.ShrinkToFitContainer(true, cTitlePtSize, 14);
			mTitle.CreateTextQuads();
		}

		// Long body text wraps to the box width minus the text padding, and the height the wrap
		// adds is added to the box height.
		if (FUtil.Valid(text) && (mText.TextWidth > width)) {
			float height0								= mText.TextHeight;

			mText.Wrap									= true;
			mText.AddSimpleConstraintX(width - textPad, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.ScaleIfScalingUp);

			mText.UpdateJustification();
			mText.CreateTextQuads();

			float diff									= mText.TextHeight - height0;
			desiredHeight								+= diff;
		}

		Layout(width, desiredHeight, titleHeight, textHeight, FUtil.Valid(title), FUtil.Valid(text), FUtil.Valid(buttonText), usePointer);
		HandleResize();

		mPointAtPosition								= pointAtPosition;
		mPointAtPosition2								= pointAtPosition2;
		mForceTopPointer								= forceTopPointer;
		mUsePointer										= usePointer;

		// Centres the dialog above the upper anchor by half its height, plus the pointer lift.
		// Example: anchor y 100 and height 194 give 100 + 97 + 17 = 214.
		Vector2 pointAtPos								= mPointAtPosition;
		pointAtPos.y									+= mSize.y / 2;

		if (usePointer) {
			pointAtPos.y								+= PointerOffsetBottom;
		}

		mDialog.Position								= pointAtPos;

		// Alternate centre below the lower anchor. Example: anchor y 60 gives 60 − 97 − 21 = −58,
		// which BoundToScreen uses only when it flips the dialog.
		Vector2 pointAtPos2								= pointAtPosition2;
		pointAtPos2.y									-= mSize.y / 2;

		if (usePointer) {
			pointAtPos2.y								-= PointerOffsetTop;
		}

		BoundToScreen(pointAtPos2, forceTopPointer);

		return true;
	}

	/// <summary>
	/// Re-runs placement with the current texts. An item takes precedence over a node, which takes
	/// precedence over stored raw points. If none of these was ever set, only the re-add happens.
	/// </summary>
	public void ReLayout() {
		string title									= mTitle != null ? mTitle.Text : string.Empty;
		string text										= mText != null ? mText.Text : string.Empty;
		string buttonText								= mButton != null ? mButton.Text : string.Empty;
		bool buttonLayout								= false;

		if (mItem != null) {
			SetItem(mItem, title, text, buttonText, mUsePointer, mForceTopPointer);
		}
		else if (mPointAtNode && mNode != null) {
			buttonLayout								= DoForcedFlowButtonLayout;
			SetString(mNode, mAllowReposition, mOffset, title, text, buttonText, mUsePointer, mForceTopPointer);
		}
		else if (mPointAtPosition2 != UnInitedVec2) {
			SetString(mPointAtPosition, mPointAtPosition2, title, text, buttonText, mUsePointer, mForceTopPointer);
		}

		// Needs an existing container. Re-adding moves the popup to the top of that container's
		// children.
		Container.AddChild(this);

		// For forced-flow button layout, the target node is raised above the popup after the
		// re-add.
		if (buttonLayout) {
			mNode.MoveToTop();
		}
	}

	/// <summary>
	/// A modal popup flashes and a tap-to-dismiss popup closes; when both flags are set, both
	/// happen.
	/// </summary>
	protected void HandleScreenPress(FUICollider collider, FTouch touch) {
		if (Modal) {
			Flash();
		}

		if (DismissWithScreenTap) {
			TransitionOut();
		}
	}

	/// <summary>
	/// Taps on the dialog itself close it unless it is modal or forced-flow modal, in which case it
	/// only flashes.
	/// </summary>
	protected void HandlePress(FUICollider collider, FTouch touch) {
		if (Modal || ForcedFlowModal) {
			Flash();
		}
		else {
			TransitionOut();
		}
	}

	protected void Flash() {
		if (mDialog == null || !mDialog.OnStage) {
			return;
		}

		// Resets the tint and cancels earlier tint tweens so that repeated taps restart the pulse.
		// Each flash is 3 cycles of 0.15 s in and 0.15 s out, 0.9 s in total.
		mDialog.AdditiveTintColor									= new Color(0, 0, 0, 0);
		mDialog.StopTweenActionsOfProperty("AdditiveTintColor");

		FNodeActionTweenPropertyToColor tweenIn						= new FNodeActionTweenPropertyToColor(0.15f, "AdditiveTintColor", HintTint, GoEaseType.QuadInOut);
		FNodeActionTweenPropertyToColor tweenOut					= new FNodeActionTweenPropertyToColor(0.15f, "AdditiveTintColor", FUtil.TransparentBlack, GoEaseType.QuadInOut);
		FNodeActionSequence seq										= new FNodeActionSequence();
		seq.AddAction(tweenIn);
		seq.AddAction(tweenOut);

		FNodeActionRepeat repeat									= new FNodeActionRepeat(3, seq);

		mDialog.AddAction(repeat);

		// When FlashNode is set, the target node pulses in step with the dialog.
		if (FlashNode && mNode != null) {
			mNode.AdditiveTintColor									= new Color(0, 0, 0, 0);
			mNode.StopTweenActionsOfProperty("AdditiveTintColor");

			tweenIn													= new FNodeActionTweenPropertyToColor(0.15f, "AdditiveTintColor", HintTint, GoEaseType.QuadInOut);
			tweenOut												= new FNodeActionTweenPropertyToColor(0.15f, "AdditiveTintColor", FUtil.TransparentBlack, GoEaseType.QuadInOut);
			seq														= new FNodeActionSequence();
			seq.AddAction(tweenIn);
			seq.AddAction(tweenOut);

			repeat													= new FNodeActionRepeat(3, seq);

			mNode.AddAction(repeat);
		}
	}

	/// <summary>
	/// Listeners on ButtonEvent run before the close starts.
	/// </summary>
	protected void HandleButtonPress(FUIButton button, FTouch touch) {
		if (ButtonEvent != null) {
			ButtonEvent();
		}

		TransitionOut();
	}
}
