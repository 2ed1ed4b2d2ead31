using System;
using UnityEngine;

// A rectangle that takes touches. While on stage it is known to the touch manager, which gives each new touch
// to the topmost visible collider under it; that collider keeps the touch until it is released or cancelled.
public class FUICollider : FNode
{
	// The activation distance of a collider that sets none but sits in a scroll node (or has a parent container).
	public const float cDefaultContainerActivationDistance = 40.0f;

	protected Vector2 mSize;
	protected FUICollider mParentContainerCollider;

	public event Action<FUICollider, FTouch> SignalPress;
	public event Action<FUICollider, FTouch> SignalRelease;
	public event Action<FUICollider, FTouch> SignalCancel;
	public event Action<FUICollider, FTouch> SignalMove;

	public FUICollider () : this (string.Empty, false) { }

	public FUICollider (string name) : this (name, false) { }

	// drawDebug: the collider would be drawn for debugging; nothing is drawn here.
	public FUICollider (string name, bool drawDebug) : base (name)
	{
	}

	// How far a touch may move from where it was pressed before the press turns into a cancel; 0 never cancels.
	public float ReleaseActivationDistance { get; set; }

	public override float Width {
		get { return mSize.x; }
		set { mSize.x = value; }
	}

	public override float Height {
		get { return mSize.y; }
		set { mSize.y = value; }
	}

	public void SetSize (float width, float height)
	{
		mSize = new Vector2 (width, height);
	}

	// A drag that cancels this collider's press is handed on to this one (a button in a scrolling list).
	public void SetParentContainerCollider (FUICollider collider)
	{
		mParentContainerCollider = collider;
	}

	// The collider set above, else the collider of the scroll node this one sits in (none for a scroll node's own).
	public FUICollider ParentContainerCollider {
		get {
			if (mParentContainerCollider != null) {
				return mParentContainerCollider;
			}
			for (FNode node = Container; node != null; node = node.Container) {
				FScrollNode scroll = node as FScrollNode;
				if (scroll != null && scroll.Collider != null) {
					return scroll.Collider != this ? scroll.Collider : null;
				}
			}
			return null;
		}
	}

	// The distance set, else the default when there is a parent container to hand the drag to; 0: none.
	protected float ActivationDistance {
		get {
			if (ReleaseActivationDistance > 0) {
				return ReleaseActivationDistance;
			}
			return ParentContainerCollider != null ? cDefaultContainerActivationDistance : 0;
		}
	}

	public bool ContainsPoint (Vector2 globalPoint)
	{
		Vector2 local = GlobalToLocal (globalPoint);
		return Mathf.Abs (local.x) <= mSize.x * 0.5f && Mathf.Abs (local.y) <= mSize.y * 0.5f;
	}

	public override void HandleResize ()
	{
		if (HasConstraints () && CalculateExtents ()) {
			Position = mExtents.center;
			SetSize (mExtents.width, mExtents.height);
		}

		ResizeChildren ();
	}

	public override void HandleAddedToStage ()
	{
		base.HandleAddedToStage ();
		FTouchManager.AddCollider (this);
	}

	public override void HandleRemovedFromStage ()
	{
		FTouchManager.RemoveCollider (this);
		base.HandleRemovedFromStage ();
	}

	#region Touch (called by FTouchManager)

	internal void TouchPress (FTouch touch)
	{
		if (SignalPress != null) {
			SignalPress (this, touch);
		}
	}

	// Returns the collider that owns the touch afterwards: this one, the parent container it was handed to, or null.
	internal FUICollider TouchMove (FTouch touch)
	{
		float distance = ActivationDistance;
		if (distance > 0 && (touch.Position - touch.StartPosition).magnitude > distance) {
			TouchCancel (touch);

			FUICollider container = ParentContainerCollider;
			if (container == null || !container.OnStage) {
				return null;
			}
			touch.StartPosition = touch.Position;
			container.TouchPress (touch);
			return container;
		}

		if (SignalMove != null) {
			SignalMove (this, touch);
		}
		return this;
	}

	internal void TouchRelease (FTouch touch)
	{
		if (ActivationDistance > 0 && !ContainsPoint (touch.Position)) {
			TouchCancel (touch);
			return;
		}

		if (SignalRelease != null) {
			SignalRelease (this, touch);
		}
	}

	internal void TouchCancel (FTouch touch)
	{
		if (SignalCancel != null) {
			SignalCancel (this, touch);
		}
	}

	#endregion
}
