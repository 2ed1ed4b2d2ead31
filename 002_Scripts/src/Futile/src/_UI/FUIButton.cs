/*
 * Builds a button from a sliced background, an optional border, an optional foreground sprite and
 * an optional label, and turns its collider's press, release and cancel into the button's own
 * events. Every size change goes through UpdateSize. UpdateSize picks one size (the size set on
 * the button, else the background's, else the foreground's) and passes it to the extents, the
 * background, the border and the collider. Visual feedback is done with Go tweens on each part,
 * and each new tween replaces the part's running ones.
 */
using System;
using UnityEngine;

// One button of a two-button dialog (FPageOkDialog.SetupDoubleGenericButton).
public class GenericButtonInfo
{
	public string buttonText;
	public float pointSize;
	public Action press;
	public Vector2 size;
}

// A button: a sliced background (with an optional border), an optional foreground sprite and label, and a collider
// the button's size. Pressing tweens the parts to their pressed colour and scale; releasing inside raises
// HandleRelease; a drag further than the collider's activation distance cancels. A disabled button only raises
// HandleDisabled.
public class FUIButton : FNode
{
	/// <summary>
	/// This is given to the collider, so a press turns into a cancel once the touch moves more than
	/// 40 stage units from its start, or ends outside the collider.
	/// </summary>
	public const float cDefaultReleaseActivationDistance = 40.0f;
	public const float cDefaultTextBorder = 10.0f;
	public static Color cDisabledColor = new Color (0.5f, 0.5f, 0.5f);
	public static Color cFlashTint = new Color (0.4f, 0.4f, 0.4f, 0.0f);

	protected FSlicedSprite mBackground;
	protected FSlicedSprite mBackgroundBorder;
	protected FSlicedSprite mForeground;
	protected FLabel mLabel;
	protected FUICollider mCollider;
	/// <summary>
	/// When false, presses still arrive from the collider, but they only raise HandleDisabled, and
	/// releases and cancels are ignored.
	/// </summary>
	protected bool mEnabled = true;

	/// <summary>
	/// This is set by Width, Height or constraints. Size uses it only when both axes are positive.
	/// </summary>
	protected Vector2 mSize;
	/// <summary>
	/// This is non-zero only when SetBackground got a positive width and height. While it is
	/// non-zero, UpdateSize leaves the background and border at their own size.
	/// </summary>
	protected Vector2 mBackgroundSize;
	protected Vector2 mColliderSizeScale = Vector2.one;

	public object mData;

	public event Action<FUIButton, FTouch> HandleTap;
	public event Action<FUIButton, FTouch> HandleDisabled;
	public event Action<FUIButton, FTouch> HandleRelease;
	public event Action<FUIButton, FTouch> HandleCancel;

	public FUIButton () : this (string.Empty) { }

	public FUIButton (string name) : base (name)
	{
		ForegroundColorNormal = Color.white;
		ForegroundColorPressed = new Color (0.8f, 0.8f, 0.8f);
		BackgroundColorNormal = Color.white;
		BackgroundColorPressed = new Color (0.8f, 0.8f, 0.8f);
		ScaleNormal = 1.0f;
		ScalePressed = 0.95f;
		TweenTime = 0.05f;

		mCollider = new FUICollider (name, false);
		// Only press, release and cancel are subscribed. The collider handles moves itself,
		// cancelling past the activation distance.
		mCollider.SignalPress += HandleTouchBegin;
		mCollider.SignalRelease += HandleTouchRelease;
		mCollider.SignalCancel += HandleTouchCancel;
		mCollider.ReleaseActivationDistance = cDefaultReleaseActivationDistance;
		AddChild (mCollider);
	}

	#region Properties

	public int Data { get; set; }

	public string StringData { get; set; }

	public FLabel Label {
		get { return mLabel; }
	}

	public FUICollider Collider {
		get { return mCollider; }
	}

	public string Text {
		get { return mLabel != null ? mLabel.Text : string.Empty; }
		set { SetText (value); }
	}

	public Color ForegroundColorNormal { get; set; }

	public Color ForegroundColorPressed { get; set; }

	public Color BackgroundColorNormal { get; set; }

	public Color BackgroundColorPressed { get; set; }

	public float ScaleNormal { get; set; }

	public float ScalePressed { get; set; }

	public float TweenTime { get; set; }

	public override float Width {
		// This returns the width from Size, not mSize. With mSize at (100, 0) and a 50x30
		// background, this getter returns 50.
		get { return Size.x; }
		set {
			mSize.x = value;
			base.Width = value;
			UpdateSize ();
		}
	}

	public override float Height {
		get { return Size.y; }
		set {
			mSize.y = value;
			base.Height = value;
			UpdateSize ();
		}
	}

	// The size set on the button, else its background's, else its foreground's.
	protected Vector2 Size {
		get {
			// Both axes must be positive. For example, mSize (120, 0) with a 200x60 background
			// gives 200x60.
			if (mSize.x > 0 && mSize.y > 0) {
				return mSize;
			}
			if (mBackground != null) {
				return new Vector2 (mBackground.Width, mBackground.Height);
			}
			if (mForeground != null) {
				return new Vector2 (mForeground.Width, mForeground.Height);
			}
			return mSize;
		}
	}

	#endregion

	#region Parts

	public void SetBackground (string sprite, float width = -1, float height = -1, string border = "", float borderSize = -1)
	{
		if (mBackground == null) {
			mBackground = new FSlicedSprite (sprite, borderSize);
			mBackground.Color = BackgroundColorNormal;
			AddChild (mBackground);
			mBackground.MoveToBottom ();
		}
		else {
			mBackground.SetSprite (sprite, borderSize);
		}

		if (!string.IsNullOrEmpty (border)) {
			if (mBackgroundBorder == null) {
				mBackgroundBorder = new FSlicedSprite (border, borderSize);
				mBackgroundBorder.Color = BackgroundColorNormal;
				// AddChildBefore places the border under the background, and then the background
				// moves to the bottom again. The result is background, then border, with the other
				// parts over both.
				AddChildBefore (mBackgroundBorder, mBackground);
				mBackground.MoveToBottom ();
			}
			else {
				mBackgroundBorder.SetSprite (border, borderSize);
			}
		}

		// Calling without a size resets this to zero, so the background follows the button's size
		// again.
		mBackgroundSize = (width > 0 && height > 0) ? new Vector2 (width, height) : Vector2.zero;
		if (mBackgroundSize.x > 0) {
			mBackground.Width = width;
			mBackground.Height = height;
			if (mBackgroundBorder != null) {
				mBackgroundBorder.Width = width;
				mBackgroundBorder.Height = height;
			}
		}

		UpdateSize ();
	}

	public void SetBackgroundColor (Color color)
	{
		BackgroundColorNormal = color;
		if (mBackground != null) {
			mBackground.Color = color;
		}
	}

	public void SetForeground (string sprite, float size)
	{
		SetForeground (sprite, size, size);
	}

	public void SetForeground (string sprite, float width = -1, float height = -1, float borderSize = -1)
	{
		if (mForeground == null) {
			mForeground = new FSlicedSprite (sprite, borderSize);
			mForeground.Color = ForegroundColorNormal;
			if (mLabel != null) {
				// The foreground is inserted before the label so the label draws over it.
				AddChildBefore (mForeground, mLabel);
			}
			else {
				AddChild (mForeground);
			}
		}
		else {
			mForeground.SetSprite (sprite, borderSize);
		}

		if (width > 0 && height > 0) {
			SetForegroundSize (width, height);
		}
		UpdateSize ();
	}

	public virtual void SetForegroundSize (float width, float height)
	{
		if (mForeground != null) {
			mForeground.Width = width;
			mForeground.Height = height;
		}
	}

	// offset: the space kept free at the label's left and right; float.MinValue leaves the default.
	public void SetText (string text, string fontName, float pointSize, float offset = float.MinValue)
	{
		// A different font needs a new FLabel, so the old one is dropped and a new one starts in
		// the normal foreground colour.
		if (mLabel != null && mLabel.FontName != fontName) {
			RemoveChild (mLabel);
			mLabel = null;
		}

		if (mLabel == null) {
			mLabel = new FLabel (Name + "Label", fontName, text);
			mLabel.Color = ForegroundColorNormal;
			AddChild (mLabel);
		}

		mLabel.Text = text;
		mLabel.PointSize = pointSize;

		// With the default border of 10, a 200-wide button leaves the label 180 units between its
		// side constraints.
		float border = (offset == float.MinValue) ? cDefaultTextBorder : offset;
		mLabel.AddConstraint (Sides.Left, null, Sides.Left, border);
		mLabel.AddConstraint (Sides.Right, null, Sides.Right, -border);
		mLabel.AddConstraint (Sides.Top, null, Sides.Top, 0);
		mLabel.AddConstraint (Sides.Bottom, null, Sides.Bottom, 0);
		mLabel.HandleResize ();
	}

	public void SetText (string text)
	{
		// This does nothing until the other SetText overload has created the label.
		if (mLabel != null) {
			mLabel.Text = text;
		}
	}

	public void JustifyText (Sides x, Sides y)
	{
		if (mLabel != null) {
			mLabel.Justify (x, y);
		}
	}

	public virtual void TextShrinkToFitContainer (bool which, float ptSize)
	{
		if (mLabel != null) {
			mLabel.ShrinkToFitContainer (which, ptSize);
		}
	}

	// The collider is the button's size times this (a small button easier to hit).
	public void SetColliderSizeScale (float x, float y)
	{
		mColliderSizeScale = new Vector2 (x, y);
		UpdateSize ();
	}

	// Background and border follow the button's size unless given their own; the collider always does.
	// Without constraints the button's size is its extents, for the label's constraints to measure.
	protected void UpdateSize ()
	{
		Vector2 size = Size;

		if (!HasConstraints () && size.x > 0 && size.y > 0) {
			// The extents rectangle is centred on the current position. A 100x40 button at (10, 0)
			// gets the rectangle from (-40, -20) with size 100x40.
			mExtents = new Rect (mPosition.x - size.x * 0.5f, mPosition.y - size.y * 0.5f, size.x, size.y);
			mHasExtents = true;
		}

		// The background and border are resized only for a size set on the button itself, and only
		// when SetBackground gave them no size of their own.
		if (mBackgroundSize.x <= 0 && mSize.x > 0 && mSize.y > 0) {
			if (mBackground != null) {
				mBackground.Width = size.x;
				mBackground.Height = size.y;
			}
			if (mBackgroundBorder != null) {
				mBackgroundBorder.Width = size.x;
				mBackgroundBorder.Height = size.y;
			}
		}

		// For example, a scale of (1.5, 1.5) on an 80x40 button gives a 120x60 collider.
		mCollider.SetSize (size.x * mColliderSizeScale.x, size.y * mColliderSizeScale.y);
	}

	public override void HandleResize ()
	{
		// Constraints take priority: the computed extents replace the stored size and the position
		// before UpdateSize spreads them to the parts.
		if (HasConstraints () && CalculateExtents ()) {
			Position = mExtents.center;
			mSize = new Vector2 (mExtents.width, mExtents.height);
		}
		UpdateSize ();

		ResizeChildren ();
	}

	#endregion

	#region State

	public void Enable (bool v, bool force = false)
	{
		// Setting the same state again is skipped unless forced. The tint covers the whole node,
		// and the parts' normal and pressed colours are unchanged.
		if (!force && mEnabled == v) {
			return;
		}

		mEnabled = v;
		Color = v ? Color.white : cDisabledColor;
	}

	// Draws the eye to the button: its tint pulses a few times.
	public void Flash ()
	{
		// Clearing first makes a second Flash restart the pulse instead of stacking tweens on
		// AdditiveTintColor.
		ClearFlash ();

		FNodeActionSequence pulse = new FNodeActionSequence (
			new FNodeActionTweenPropertyToColor (0.15f, "AdditiveTintColor", cFlashTint, GoEaseType.QuadInOut),
			new FNodeActionTweenPropertyToColor (0.15f, "AdditiveTintColor", new Color (0, 0, 0, 0), GoEaseType.QuadInOut));
		// Three pulses of 0.15 s up and 0.15 s down take 0.9 s in all.
		AddAction (new FNodeActionRepeat (3, pulse));
	}

	public void ClearFlash ()
	{
		StopTweenActionsOfProperty ("AdditiveTintColor");
		// This resets the tint after stopping the tweens, so a cleared flash does not stay
		// half-tinted.
		AdditiveTintColor = new Color (0, 0, 0, 0);
	}

	#endregion

	#region Touch

	public virtual void HandleTouchBegin (FUICollider button, FTouch touch)
	{
		if (!mEnabled) {
			CheckHandleDisabled (touch);
			return;
		}

		// The pressed look starts before HandleTap listeners run.
		TweenToPressed ();
		CheckHandleTap (touch);
	}

	public virtual void HandleTouchRelease (FUICollider button, FTouch touch)
	{
		if (!mEnabled) {
			return;
		}

		TweenToNormal ();
		CheckHandleRelease (touch);
	}

	public virtual void HandleTouchCancel (FUICollider button, FTouch touch)
	{
		if (!mEnabled) {
			return;
		}

		TweenToNormal ();
		CheckHandleCancel (touch);
	}

	protected void CheckHandleTap (FTouch touch)
	{
		if (HandleTap != null) {
			HandleTap (this, touch);
		}
	}

	protected void CheckHandleDisabled (FTouch touch)
	{
		if (HandleDisabled != null) {
			HandleDisabled (this, touch);
		}
	}

	protected void CheckHandleRelease (FTouch touch)
	{
		if (HandleRelease != null) {
			HandleRelease (this, touch);
		}
	}

	protected void CheckHandleCancel (FTouch touch)
	{
		if (HandleCancel != null) {
			HandleCancel (this, touch);
		}
	}

	protected virtual void TweenToPressed ()
	{
		TweenPart (mBackground, BackgroundColorPressed, ScalePressed);
		TweenPart (mBackgroundBorder, BackgroundColorPressed, ScalePressed);
		TweenPart (mForeground, ForegroundColorPressed, ScalePressed);
		// NaN skips the scale, so the label changes colour but keeps its size.
		TweenPart (mLabel, ForegroundColorPressed, float.NaN);
	}

	protected virtual void TweenToNormal ()
	{
		TweenPart (mBackground, BackgroundColorNormal, ScaleNormal);
		TweenPart (mBackgroundBorder, BackgroundColorNormal, ScaleNormal);
		TweenPart (mForeground, ForegroundColorNormal, ScaleNormal);
		TweenPart (mLabel, ForegroundColorNormal, float.NaN);
	}

	// Tweens a part's colour, and its scale unless that is NaN.
	protected void TweenPart (FNode part, Color color, float scale)
	{
		if (part == null) {
			return;
		}

		GoTweenConfig config = new GoTweenConfig ().colorProp ("Color", color);
		if (!float.IsNaN (scale)) {
			config.floatProp ("Scale", scale);
		}
		// Killing earlier tweens lets a quick press and release retarget from the current colour
		// and scale.
		Go.killAllTweensWithTarget (part);
		Go.to (part, TweenTime, config);
	}

	#endregion
}
