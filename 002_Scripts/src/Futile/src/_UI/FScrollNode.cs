using UnityEngine;

// A view onto a larger node: dragging inside it moves the content (ScrollPosition is the content's position),
// kept within limits so the content always covers the view where it is larger than the view.
public class FScrollNode : FNode
{
	protected FNode mNodeToScroll;
	protected FUICollider mCollider;
	protected bool mTouchStarted;
	protected Vector2 mDragStartScrollPos;
	protected Vector2 mDragStartTouchPos;
	protected float mZoomScale = 1.0f;

	public FScrollNode (string name) : base (name)
	{
		CanScrollX = true;
		CanScrollY = true;
		CanZoom = true;
		MinZoomScale = 1.0f;
		MaxZoomScale = 1.0f;
		HardMinZoomScale = 1.0f;
	}

	public FScrollNode (string name, FNode content) : this (name)
	{
		mNodeToScroll = content;
		AddChild (mNodeToScroll);
		Initialize ();
	}

	public bool CanScrollX { get; set; }

	public bool CanScrollY { get; set; }

	public bool CanZoom { get; set; }

	public float MinZoomScale { get; set; }

	public float MaxZoomScale { get; set; }

	public float HardMinZoomScale { get; set; }

	public FUICollider Collider {
		get { return mCollider; }
	}

	// The direct child of the content that was under the touch when the current drag started, or null.
	public FNode TouchStartChildNode { get; protected set; }

	public FUICollider GetCollider ()
	{
		return mCollider;
	}

	// The collider covers the view, under the content so the content's own colliders get their touches first.
	public void Initialize ()
	{
		if (mCollider == null) {
			mCollider = new FUICollider (Name + "Collider", false);
			mCollider.SignalPress += HandleTapStart;
			mCollider.SignalMove += HandleTapMove;
			mCollider.SignalRelease += HandleTapEnd;
			mCollider.SignalCancel += HandleTapEnd;
		}

		AddChild (mCollider);
		mCollider.MoveToBottom ();
	}

	#region Scrolling

	public Vector2 ScrollPosition {
		get { return mNodeToScroll != null ? mNodeToScroll.Position : Vector2.zero; }
		set { SetScrollPosition (value); }
	}

	public float MinScrollX {
		get { return -ExtraSize ().x; }
	}

	public float MaxScrollX {
		get { return ExtraSize ().x; }
	}

	public float MinScrollY {
		get { return -ExtraSize ().y; }
	}

	public float MaxScrollY {
		get { return ExtraSize ().y; }
	}

	public void SetScrollPosition (Vector2 position)
	{
		if (mNodeToScroll == null) {
			return;
		}

		mNodeToScroll.Position = new Vector2 (Mathf.Clamp (position.x, MinScrollX, MaxScrollX),
		                                      Mathf.Clamp (position.y, MinScrollY, MaxScrollY));
	}

	// The scroll position that puts a point of the content (in the content's space) at the middle of the view.
	public Vector2 GetScrollPositionForCentering (Vector2 contentPoint, bool clampToLimits = true)
	{
		Vector2 position = new Vector2 (-contentPoint.x * mZoomScale, -contentPoint.y * mZoomScale);
		if (clampToLimits) {
			position.x = Mathf.Clamp (position.x, MinScrollX, MaxScrollX);
			position.y = Mathf.Clamp (position.y, MinScrollY, MaxScrollY);
		}
		return position;
	}

	public void SetZoomScale (float scale)
	{
		mZoomScale = Mathf.Clamp (scale, HardMinZoomScale, MaxZoomScale);
		if (mNodeToScroll != null) {
			mNodeToScroll.Scale = mZoomScale;
		}
		SetScrollPosition (ScrollPosition);
	}

	// Half of how much larger the (zoomed) content is than the view, on each axis.
	protected Vector2 ExtraSize ()
	{
		if (mNodeToScroll == null || mCollider == null) {
			return Vector2.zero;
		}

		return new Vector2 (Mathf.Max (0, mNodeToScroll.Width * mZoomScale - mCollider.Width) * 0.5f,
		                    Mathf.Max (0, mNodeToScroll.Height * mZoomScale - mCollider.Height) * 0.5f);
	}

	#endregion

	public override void HandleResize ()
	{
		if (HasConstraints () && CalculateExtents ()) {
			Position = mExtents.center;
			if (mCollider != null) {
				mCollider.SetSize (mExtents.width, mExtents.height);
			}
		}

		ResizeChildren ();
	}

	#region Touch

	protected virtual void HandleTapStart (FUICollider collider, FTouch touch)
	{
		mTouchStarted = true;
		mDragStartScrollPos = ScrollPosition;
		mDragStartTouchPos = GlobalToLocal (touch.Position);
		TouchStartChildNode = FindChildAt (touch.Position);
	}

	protected virtual void HandleTapMove (FUICollider collider, FTouch touch)
	{
		if (!mTouchStarted) {
			return;
		}

		Vector2 delta = GlobalToLocal (touch.Position) - mDragStartTouchPos;
		SetScrollPosition (new Vector2 (mDragStartScrollPos.x + (CanScrollX ? delta.x : 0),
		                                mDragStartScrollPos.y + (CanScrollY ? delta.y : 0)));
	}

	protected virtual void HandleTapEnd (FUICollider collider, FTouch touch)
	{
		mTouchStarted = false;
	}

	// The topmost direct child of the content whose rectangle holds the point.
	protected FNode FindChildAt (Vector2 globalPoint)
	{
		if (mNodeToScroll == null) {
			return null;
		}

		Vector2 local = mNodeToScroll.GlobalToLocal (globalPoint);
		for (int i = mNodeToScroll.ChildCount - 1; i >= 0; --i) {
			FNode child = mNodeToScroll.GetChildAt (i);
			Vector2 d = local - child.Position;
			if (Mathf.Abs (d.x) <= Mathf.Abs (child.Width * child.ScaleX) * 0.5f &&
			    Mathf.Abs (d.y) <= Mathf.Abs (child.Height * child.ScaleY) * 0.5f) {
				return child;
			}
		}
		return null;
	}

	#endregion
}
