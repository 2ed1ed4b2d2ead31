/*
 * Implements a scene-graph node: children are kept in draw order, and each node has a local
 * transform, alpha and colours that Redraw folds top-down into concatenated values while clearing
 * dirty flags. Attaching or detaching a subtree pushes stage membership down through it, and order
 * changes notify the stage. Constraint layout computes each node's extents in its parent's space
 * from sides of the parent or of other nodes; HandleResize lays out a node first and then its
 * children in list order. Nodes can also be built from XML through a static element-name registry,
 * and each node carries a list of running actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using UnityEngine;

// A constraint on one side of a node, against a side of another node (null = the parent's extents).
public class FNodeConstraint
{
	/// <summary>
	/// Side of the constrained node; together with RelativeSide it decides the axis recorded in
	/// IsX.
	/// </summary>
	public FNode.Sides Side;
	public FNode RelativeTo;
	public FNode.Sides RelativeSide;
	/// <summary>
	/// Added to the anchor position, in units of the parent's space.
	/// </summary>
	public float ConstraintOffset;
	public float Size = -1; // >= 0: a simple constraint that also gives the size on its axis
	public FNode.ScaleControls ScaleControl;
	/// <summary>
	/// Axis the constraint belongs to; adding constraints removes earlier ones by this flag.
	/// </summary>
	public bool IsX;
}

public class FNode
{
	#region Enums

	// Names of equal meaning are equal values; every centre name is the centre on the axis it is used for.
	public enum Sides
	{
		/// <summary>
		/// Bottom reads yMin and Top reads yMax, so y grows upward in layout.
		/// </summary>
		Left = 0, LEFT = Left,
		Right = 1, RIGHT = Right,
		Top = 2, TOP = Top,
		Bottom = 3, BOTTOM = Bottom,
		/// <summary>
		/// As the node's own side, Center becomes a Y constraint when paired with Top, Bottom,
		/// HEIGHT or CenterY, and an X constraint otherwise.
		/// </summary>
		Center = 4, CenterX = Center, CENTER = Center, CENTER_X = Center, CENTER_H = Center, Centre = Center, MiddleX = Center,
		/// <summary>
		/// WIDTH and HEIGHT only fix the axis in IsXSide; for positions they count as the centre,
		/// with fraction 0.5.
		/// </summary>
		WIDTH = 5,
		HEIGHT = 6,
		/// <summary>
		/// As the node's own side, CenterY always puts the constraint on Y.
		/// </summary>
		CenterY = 7, CENTER_Y = CenterY, CENTER_V = CenterY, VCentre = CenterY, Middle = CenterY, MIDDLE = CenterY, MiddleY = CenterY,
	}

	public enum ScaleControls
	{
		Both = 0, ScaleBoth = Both, SCALE_BOTH = Both, All = Both, Scale = Both, Always = Both,
		Normal = 1, None = Normal, NONE = Normal, Nothing = Normal, Zero = Normal, Unscaled = Normal, POSITION_ONLY = Normal,
		ScaleIfScalingUp = 2,
		ScaleFromParent = 3,
		ChangeScaleIfNeededAllowShrink = 4,
		OnlyResaveSizeWhenResizing = 5,
		Pixels = 6,
		FloorPow2 = 7,
		AbsMax = 8,
	}

	public enum LayoutStyles
	{
		Normal, None, Portrait, Landscape, Horizontal, Vertical, AllChildren, CenterOnLandscape, CenterOnPortrait,
		ConstraintLayout, Desktop, FullscreenBottom, IgnoreResizeHorizontal, LeftToRight, Position, SetParentContainer,
		ShortLandscape, ShowRowWithCoverImage, Tablet, ThumbScreen, TopToBottom, WithinParent,
	}

	#endregion

	#region Fields

	protected string mName;
	/// <summary>
	/// Parent link; HandleChildAdded sets it and RemoveChild clears it.
	/// </summary>
	protected FNode mContainer;
	/// <summary>
	/// Draw order: index 0 is drawn first, and Redraw and resizing walk the list front to back.
	/// </summary>
	protected List<FNode> mChildNodes = new List<FNode> ();
	/// <summary>
	/// Stage this subtree is attached to; it is only meaningful while mOnStage is true and is set
	/// to null on removal.
	/// </summary>
	protected FStage mStage;
	protected bool mOnStage;

	protected Vector2 mPosition;
	protected float mScaleX = 1;
	protected float mScaleY = 1;
	protected float mRotation;
	protected float mSkewX;
	protected float mSortZ;
	protected bool mVisible = true;
	protected bool mShouldSortByZ;

	protected float mAlpha = 1;
	/// <summary>
	/// Product of this node's alpha and every ancestor's alpha, recomputed in Redraw when alpha is
	/// dirty. The colours below combine the same way, except that tints add.
	/// </summary>
	protected float mConcatenatedAlpha = 1;
	protected Color mColor = Color.white;
	protected Color mConcatenatedColor = Color.white;
	protected Color mAdditiveTintColor = new Color (0, 0, 0, 0);
	protected Color mConcatenatedAdditiveTintColor = new Color (0, 0, 0, 0);

	protected FMatrix mMatrix = new FMatrix ();
	/// <summary>
	/// Local matrix combined with every ancestor's matrix.
	/// </summary>
	protected FMatrix mConcatenatedMatrix = new FMatrix ();
	/// <summary>
	/// Every transform setter and every reparenting sets this flag. Redraw clears it after
	/// rebuilding both matrices and then forces all children to recompute.
	/// </summary>
	protected bool mMatrixIsDirty = true;
	/// <summary>
	/// Set by alpha, colour, tint, visibility and reparenting changes.
	/// </summary>
	protected bool mAlphaIsDirty = true;

	/// <summary>
	/// Layout rect in the parent's space; its centre becomes Position after layout. Filled by
	/// CalculateExtents, UpdateExtentsFromChildren or SetExtentsToScreen.
	/// </summary>
	protected Rect mExtents;
	/// <summary>
	/// Only those three methods set it; the Width and Height setters change mExtents but leave this
	/// flag false.
	/// </summary>
	protected bool mHasExtents;
	protected bool mUseChildExtents;
	protected bool mClipToExtents;
	/// <summary>
	/// A simple constraint is always alone on its axis; otherwise there is at most one constraint
	/// per own side and axis.
	/// </summary>
	protected List<FNodeConstraint> mConstraints = new List<FNodeConstraint> ();

	protected List<FNodeAction> mActions = new List<FNodeAction> ();

	/// <summary>
	/// Static, so a single registry is shared by every node: it maps an XML element name to the
	/// node type created for it.
	/// </summary>
	protected static Dictionary<string, Type> sConstructorInfo = new Dictionary<string, Type> ();

	#endregion

	public FNode () {}

	public FNode (string name)
	{
		mName = name;
	}

	#region Properties

	public string Name {
		get { return mName; }
		set { mName = value; }
	}

	public Vector2 Position {
		get { return mPosition; }
		set { mPosition = value; mMatrixIsDirty = true; }
	}

	public float x {
		get { return mPosition.x; }
		set { mPosition.x = value; mMatrixIsDirty = true; }
	}

	public float y {
		get { return mPosition.y; }
		set { mPosition.y = value; mMatrixIsDirty = true; }
	}

	public float Scale {
		get { return mScaleX; }
		// Setting Scale changes both axes, but reading it returns only ScaleX.
		set { mScaleX = value; mScaleY = value; mMatrixIsDirty = true; }
	}

	public float ScaleX {
		get { return mScaleX; }
		set { mScaleX = value; mMatrixIsDirty = true; }
	}

	public float ScaleY {
		get { return mScaleY; }
		set { mScaleY = value; mMatrixIsDirty = true; }
	}

	public float Rotation {
		get { return mRotation; }
		set { mRotation = value; mMatrixIsDirty = true; }
	}

	public float SkewX {
		get { return mSkewX; }
		set { mSkewX = value; mMatrixIsDirty = true; }
	}

	// Children are drawn in sortZ order (equal sortZ keep their order).
	public bool ShouldSortByZ {
		get { return mShouldSortByZ; }
		set { mShouldSortByZ = value; }
	}

	/// <summary>
	/// Only read when the parent has ShouldSortByZ set.
	/// </summary>
	public float sortZ {
		get { return mSortZ; }
		set { mSortZ = value; }
	}

	public float Alpha {
		get { return mAlpha; }
		set {
			// Clamped to 0..1, so 1.5 becomes 1; setting the current value again leaves the dirty
			// flag untouched.
			float a = Mathf.Clamp01 (value);
			if (mAlpha != a) {
				mAlpha = a;
				mAlphaIsDirty = true;
			}
		}
	}

	public virtual Color Color {
		get { return mColor; }
		set {
			if (mColor != value) {
				mColor = value;
				mAlphaIsDirty = true;
			}
		}
	}

	public Color AdditiveTintColor {
		get { return mAdditiveTintColor; }
		set {
			if (mAdditiveTintColor != value) {
				mAdditiveTintColor = value;
				mAlphaIsDirty = true;
			}
		}
	}

	public Color ConcatenatedAdditiveTintColor {
		get { return mConcatenatedAdditiveTintColor; }
	}

	public bool Visible {
		get { return mVisible; }
		set {
			if (mVisible != value) {
				mVisible = value;
				// Both flags are set so that, on becoming visible, Redraw recomputes this node and
				// forces its children, which were skipped while it was hidden.
				mMatrixIsDirty = true;
				mAlphaIsDirty = true;
				if (mOnStage) mStage.HandleQuadsChanged ();
			}
		}
	}

	public virtual float Width {
		get { return mExtents.width; }
		// Keeps the horizontal centre: extents at x -50 with width 100 (centre 0), set to width
		// 40, give x -20. HasExtents is not changed.
		set { mExtents = new Rect (mExtents.center.x - value * 0.5f, mExtents.y, value, mExtents.height); }
	}

	public virtual float Height {
		get { return mExtents.height; }
		// Keeps the vertical centre, in the same way Width keeps the horizontal one.
		set { mExtents = new Rect (mExtents.x, mExtents.center.y - value * 0.5f, mExtents.width, value); }
	}

	public Rect Extents {
		get { return mExtents; }
	}

	public bool HasExtents {
		get { return mHasExtents; }
	}

	public bool UseChildExtents {
		get { return mUseChildExtents; }
		set { mUseChildExtents = value; }
	}

	public virtual bool ClipToExtents {
		get { return mClipToExtents; }
		set { mClipToExtents = value; }
	}

	public bool OnStage {
		get { return mOnStage; }
	}

	public FNode Container {
		get { return mContainer; }
	}

	public int ChildCount {
		get { return mChildNodes.Count; }
	}

	public FNode GetChildAt (int index)
	{
		// Throws ArgumentOutOfRangeException for an index outside 0..ChildCount-1.
		return mChildNodes[index];
	}

	// The child's place in the draw order (0 is drawn first); -1 if it is not a child.
	public int GetChildIndex (FNode node)
	{
		return mChildNodes.IndexOf (node);
	}

	// Always up to date, even between frames.
	public FMatrix ConcatenatedMatrix {
		get {
			// Reads the parent's property in turn, so each read rebuilds the whole ancestor chain;
			// the dirty flags are left for Redraw to clear.
			UpdateConcatenatedMatrixNow ();
			return mConcatenatedMatrix;
		}
	}

	public List<FNodeAction> Actions {
		get { return mActions; }
	}

	#endregion

	#region Hierarchy

	public virtual void AddChild (FNode node)
	{
		int index = mChildNodes.IndexOf (node);
		// Already a child: only the order may change, and the child's stage state is untouched. If
		// it is already last, nothing changes and the stage is not notified.
		if (index >= 0) {
			// Re-adding moves the child to the top of the draw order.
			if (index != mChildNodes.Count - 1) {
				mChildNodes.RemoveAt (index);
				mChildNodes.Add (node);
				HandleChildOrderChanged ();
			}
			return;
		}
		// The node is detached from its old parent first, which also takes it off that stage
		// before it may join this one.
		if (node.mContainer != null) node.mContainer.RemoveChild (node);
		mChildNodes.Add (node);
		HandleChildAdded (node);
	}

	// Puts node just below (drawn before) the given child.
	public void AddChildBefore (FNode node, FNode before)
	{
		// A node cannot be placed before itself.
		if (node == before) return;
		// If before is not a child of this node, the call falls back to appending on top.
		if (before == null || before.mContainer != this) {
			AddChild (node);
			return;
		}
		if (mChildNodes.Contains (node)) {
			// The node is removed before IndexOf(before) is read, so the index reflects the shift:
			// B,C,A with A placed before B gives A,B,C.
			mChildNodes.Remove (node);
			mChildNodes.Insert (mChildNodes.IndexOf (before), node);
			HandleChildOrderChanged ();
			return;
		}
		if (node.mContainer != null) node.mContainer.RemoveChild (node);
		mChildNodes.Insert (mChildNodes.IndexOf (before), node);
		HandleChildAdded (node);
	}

	protected void HandleChildAdded (FNode node)
	{
		// Both flags are set so the child recomputes against its new parent on the next Redraw.
		node.mContainer = this;
		node.mMatrixIsDirty = true;
		node.mAlphaIsDirty = true;
		if (mOnStage) {
			// The stage is handed over before HandleAddedToStage so the recursion can pass it
			// further down.
			node.mStage = mStage;
			node.HandleAddedToStage ();
			mStage.HandleQuadsChanged ();
		}
	}

	protected void HandleChildOrderChanged ()
	{
		if (mOnStage) mStage.HandleQuadsChanged ();
	}

	public virtual void RemoveChild (FNode node)
	{
		// Null and nodes belonging to another container are ignored, so removing a stranger does
		// nothing.
		if (node == null || node.mContainer != this) return;
		bool wasOnStage = node.mOnStage;
		// Stage-removal callbacks run while the node is still in the list and still linked to its
		// container.
		if (wasOnStage) node.HandleRemovedFromStage ();
		mChildNodes.Remove (node);
		node.mContainer = null;
		node.mStage = null;
		// The stage is only notified when the removed subtree was on it.
		if (wasOnStage && mStage != null) mStage.HandleQuadsChanged ();
	}

	public void RemoveFromContainer ()
	{
		if (mContainer != null) mContainer.RemoveChild (this);
	}

	public bool HasChild (FNode node)
	{
		// Checks the child's container link, not the list.
		return node != null && node.mContainer == this;
	}

	public void MoveToTop ()
	{
		// Unlike AddChild, this notifies the stage even when the node is already on top.
		if (mContainer == null) return;
		mContainer.mChildNodes.Remove (this);
		mContainer.mChildNodes.Add (this);
		mContainer.HandleChildOrderChanged ();
	}

	public void MoveToBottom ()
	{
		if (mContainer == null) return;
		mContainer.mChildNodes.Remove (this);
		mContainer.mChildNodes.Insert (0, this);
		mContainer.HandleChildOrderChanged ();
	}

	public T FindNodeOfType<T> () where T : FNode
	{
		// Searches depth-first: this node first, then each child's subtree in draw order,
		// returning the first match.
		T found = this as T;
		if (found != null) return found;
		for (int i = 0; i < mChildNodes.Count; ++i) {
			found = mChildNodes[i].FindNodeOfType<T> ();
			if (found != null) return found;
		}
		return null;
	}

	public virtual void HandleAddedToStage ()
	{
		mOnStage = true;
		mMatrixIsDirty = true;
		mAlphaIsDirty = true;
		for (int i = 0; i < mChildNodes.Count; ++i) {
			FNode child = mChildNodes[i];
			// Each child receives the stage before its own call, so the whole subtree ends up
			// sharing it. Children already on stage are not re-entered.
			child.mStage = mStage;
			if (!child.mOnStage) child.HandleAddedToStage ();
		}
	}

	public virtual void HandleRemovedFromStage ()
	{
		mOnStage = false;
		for (int i = 0; i < mChildNodes.Count; ++i) {
			FNode child = mChildNodes[i];
			// This node is marked first; each child's subtree then leaves the stage before that
			// child's stage reference is cleared.
			if (child.mOnStage) child.HandleRemovedFromStage ();
			child.mStage = null;
		}
	}

	// Not called by the framework: subclasses subscribe it to Futile.Instance.SignalUpdate.
	protected virtual void HandleUpdate () {}

	public virtual void Refresh () {}

	public virtual bool CanCull ()
	{
		return true;
	}

	public virtual void SetAnimSpeed (float speed, bool recursive = true)
	{
		// The base class changes nothing on itself; it only passes the speed down, and always
		// recursively.
		if (!recursive) return;
		for (int i = 0; i < mChildNodes.Count; ++i) mChildNodes[i].SetAnimSpeed (speed, true);
	}

	// Removes the node from its container and disposes it after the given time.
	public void BeginLifespan (float seconds)
	{
		FNodeActionSequence life = new FNodeActionSequence (new FNodeActionDelay (seconds), new FNodeActionCallMethod (EndLifespan));
		// Survives StopAllActions(true), so damage handling does not cancel the timed removal.
		life.IgnoreStopOnDamage = true;
		AddAction (life);
	}

	protected void EndLifespan ()
	{
		// The node is removed first so its container and stage are updated before the subtree is
		// torn down.
		RemoveFromContainer ();
		Dispose ();
	}

	public virtual void Dispose ()
	{
		StopAllActions ();
		// Children are disposed last to first; the bound check keeps the index valid if a child's
		// Dispose removes entries from this list.
		for (int i = mChildNodes.Count - 1; i >= 0; --i) {
			if (i < mChildNodes.Count) mChildNodes[i].Dispose ();
		}
		// Subclass hook that runs after all children have been disposed.
		DelayedDispose ();
	}

	public virtual void DelayedDispose () {}

	#endregion

	#region Matrices and coordinates

	protected void UpdateMatrix ()
	{
		mMatrix.SetScaleRotateSkewTranslate (mPosition.x, mPosition.y, mScaleX, mScaleY, mRotation, mSkewX);
	}

	protected void UpdateConcatenatedMatrixNow ()
	{
		UpdateMatrix ();
		if (mContainer != null) {
			// Uses the parent's property, which recurses up to the root.
			mConcatenatedMatrix.ConcatAndCopyValues (mContainer.ConcatenatedMatrix, mMatrix);
		} else {
			mConcatenatedMatrix.CopyValues (mMatrix);
		}
	}

	// Called after the concatenated matrix changes.
	protected virtual void UpdateLocalMatrix () {}

	public Vector2 LocalToGlobal (Vector2 localVector)
	{
		return ConcatenatedMatrix.GetNewTransformedVector (localVector);
	}

	public Vector2 GlobalToLocal (Vector2 globalVector)
	{
		return ConcatenatedMatrix.GetInverse ().GetNewTransformedVector (globalVector);
	}

	// Into the space of the stage's children (the stage's own transform left out).
	public Vector2 LocalToStage (Vector2 localVector)
	{
		FMatrix m = new FMatrix ();
		// Walks up to the first FStage, or to the root if there is none, combining each local
		// matrix. The stage's own position is left out: with the stage at (5,5) this gives
		// (120,30) where LocalToGlobal gives (125,35).
		for (FNode n = this; n != null && !(n is FStage); n = n.mContainer) {
			n.UpdateMatrix ();
			m.ConcatAndCopyValues (n.mMatrix, m);
		}
		return m.GetNewTransformedVector (localVector);
	}

	// A point in source's space, in this node's space.
	public Vector2 LocalToLocal (FNode source, Vector2 point)
	{
		// Passes through global space: the point goes from source's space to global, then into
		// this node's space.
		return GlobalToLocal (source.LocalToGlobal (point));
	}

	#endregion

	#region Redraw

	public virtual void Redraw (bool shouldForceDirty, bool shouldUpdateDepth)
	{
		// Sorting first means the children below are walked in their sorted order.
		if (mShouldSortByZ) SortChildrenByZ ();

		// The flags are captured before being cleared, so RedrawPrep, RedrawInternal and the
		// children still learn what changed.
		bool wasMatrixDirty = mMatrixIsDirty;
		bool wasAlphaDirty = mAlphaIsDirty;

		if (shouldForceDirty || mMatrixIsDirty) {
			mMatrixIsDirty = false;
			UpdateMatrix ();
			if (mContainer != null) {
				// Reads the parent's field rather than its property: parents redraw before their
				// children in this top-down pass, so the parent's value is already current.
				mConcatenatedMatrix.ConcatAndCopyValues (mContainer.mConcatenatedMatrix, mMatrix);
			} else {
				mConcatenatedMatrix.CopyValues (mMatrix);
			}
			UpdateLocalMatrix ();
		}

		if (shouldForceDirty || mAlphaIsDirty) {
			mAlphaIsDirty = false;
			if (mContainer != null) {
				// Example: parent alpha 0.5 and own alpha 0.5 give 0.25. Colours multiply per
				// channel and tints add.
				mConcatenatedAlpha = mContainer.mConcatenatedAlpha * mAlpha;
				mConcatenatedColor = mContainer.mConcatenatedColor * mColor;
				mConcatenatedAdditiveTintColor = mContainer.mConcatenatedAdditiveTintColor + mAdditiveTintColor;
			} else {
				mConcatenatedAlpha = mAlpha;
				mConcatenatedColor = mColor;
				mConcatenatedAdditiveTintColor = mAdditiveTintColor;
			}
		}

		RedrawPrep (shouldForceDirty, shouldUpdateDepth, wasMatrixDirty, wasAlphaDirty);
		RedrawInternal (shouldForceDirty, shouldUpdateDepth, wasMatrixDirty, wasAlphaDirty);

		// Any change here must propagate, because each child's concatenated values depend on this
		// node's.
		bool forceChildren = shouldForceDirty || wasMatrixDirty || wasAlphaDirty;
		for (int i = 0; i < mChildNodes.Count; ++i) {
			FNode child = mChildNodes[i];
			// Invisible children and their whole subtrees are skipped and keep their old
			// concatenated values.
			if (child.mVisible) child.Redraw (forceChildren, shouldUpdateDepth);
		}
	}

	protected void SortChildrenByZ ()
	{
		// One pass looks for the first out-of-order pair, so an already sorted list causes no
		// allocation and no stage notification.
		for (int i = 1; i < mChildNodes.Count; ++i) {
			if (mChildNodes[i].mSortZ < mChildNodes[i - 1].mSortZ) {
				// OrderBy is stable, so children with equal sortZ keep their existing order.
				List<FNode> sorted = mChildNodes.OrderBy (n => n.mSortZ).ToList ();
				mChildNodes.Clear ();
				mChildNodes.AddRange (sorted);
				HandleChildOrderChanged ();
				return;
			}
		}
	}

	public virtual void RedrawPrep (bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty) {}

	public virtual void RedrawInternal (bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty) {}

	#endregion

	#region Layout

	public void AddSimpleConstraintX (float size, FNode relativeTo = null, Sides relativeSide = Sides.Center, Sides mySide = Sides.Center, float offset = 0, ScaleControls scaleControl = ScaleControls.Both)
	{
		AddSimpleConstraint (true, size, relativeTo, relativeSide, mySide, offset, scaleControl);
	}

	public void AddSimpleConstraintX (float size, Sides relativeSide, Sides mySide, float offset = 0, ScaleControls scaleControl = ScaleControls.Both)
	{
		AddSimpleConstraint (true, size, null, relativeSide, mySide, offset, scaleControl);
	}

	public void AddSimpleConstraintY (float size, FNode relativeTo = null, Sides relativeSide = Sides.Center, Sides mySide = Sides.Center, float offset = 0, ScaleControls scaleControl = ScaleControls.Both)
	{
		AddSimpleConstraint (false, size, relativeTo, relativeSide, mySide, offset, scaleControl);
	}

	public void AddSimpleConstraintY (float size, Sides relativeSide, Sides mySide, float offset = 0, ScaleControls scaleControl = ScaleControls.Both)
	{
		AddSimpleConstraint (false, size, null, relativeSide, mySide, offset, scaleControl);
	}

	// Places mySide at relativeTo's relativeSide + offset, with the given size on that axis; replaces the axis' constraints.
	protected void AddSimpleConstraint (bool isX, float size, FNode relativeTo, Sides relativeSide, Sides mySide, float offset, ScaleControls scaleControl)
	{
		// Every constraint on the axis is dropped, so a simple constraint is always alone on its
		// axis.
		mConstraints.RemoveAll (c => c.IsX == isX);
		FNodeConstraint constraint = new FNodeConstraint ();
		constraint.IsX = isX;
		// Negative sizes become 0, which keeps Size >= 0 as the mark of a simple constraint.
		constraint.Size = Mathf.Max (0, size);
		constraint.RelativeTo = relativeTo;
		constraint.RelativeSide = relativeSide;
		constraint.Side = mySide;
		constraint.ConstraintOffset = offset;
		constraint.ScaleControl = scaleControl;
		mConstraints.Add (constraint);
	}

	// Places mySide at relativeTo's relativeSide + offset; two opposite sides stretch the node.
	public void AddConstraint (Sides mySide, FNode relativeTo, Sides relativeSide, float offset, ScaleControls scaleControl = ScaleControls.Both)
	{
		// The axis comes from both sides; for example, Center against Top is a Y constraint.
		bool isX = IsXSide (mySide, relativeSide);
		// Drops the axis' simple constraint and any earlier constraint for the same own side, so a
		// Left and Right pair can coexist and stretch the node.
		mConstraints.RemoveAll (c => c.IsX == isX && (c.Size >= 0 || c.Side == mySide));
		FNodeConstraint constraint = new FNodeConstraint ();
		constraint.IsX = isX;
		constraint.RelativeTo = relativeTo;
		constraint.RelativeSide = relativeSide;
		constraint.Side = mySide;
		constraint.ConstraintOffset = offset;
		constraint.ScaleControl = scaleControl;
		mConstraints.Add (constraint);
	}

	protected static bool IsXSide (Sides side, Sides otherSide)
	{
		if (side == Sides.Left || side == Sides.Right || side == Sides.WIDTH) return true;
		if (side == Sides.Top || side == Sides.Bottom || side == Sides.HEIGHT || side == Sides.CenterY) return false;
		// The own side decides first. Only Center, WIDTH-less centre names and other unlisted own
		// sides fall through to the other side, where anything not vertical counts as X.
		return otherSide != Sides.Top && otherSide != Sides.Bottom && otherSide != Sides.HEIGHT && otherSide != Sides.CenterY;
	}

	public bool HasConstraints ()
	{
		return mConstraints.Count > 0;
	}

	public void SetExtentsToScreen ()
	{
		// Screen-sized and centred on the origin of the parent's space.
		mExtents = new Rect (-Futile.Screen.HalfWidth, -Futile.Screen.HalfHeight, Futile.Screen.Width, Futile.Screen.Height);
		mHasExtents = true;
	}

	// The node's extents in its own space (centred on its origin); without extents of its own, its parent's.
	public bool GetLocalExtents (out Rect rect)
	{
		if (mHasExtents) {
			// Own extents are re-centred on 0,0, because layout puts Position at their centre.
			rect = new Rect (-mExtents.width * 0.5f, -mExtents.height * 0.5f, mExtents.width, mExtents.height);
			return true;
		}
		if (mContainer != null && mContainer.GetLocalExtents (out rect)) {
			// Inherited: the parent's local rect shifted by this node's position. A parent rect at
			// x -200 with this node at x 50 gives x -250.
			rect.x -= mPosition.x;
			rect.y -= mPosition.y;
			return true;
		}
		rect = new Rect ();
		return false;
	}

	// The rect a constraint measures against, in the parent's space.
	protected bool GetConstraintRect (FNode relativeTo, out Rect rect)
	{
		// Null or the parent: the parent's own-space rect, which is the space this node's Position
		// lives in.
		if (relativeTo == null || relativeTo == mContainer) {
			if (mContainer == null) {
				rect = new Rect ();
				return false;
			}
			return mContainer.GetLocalExtents (out rect);
		}
		// A sibling with extents already stores them in the shared parent space.
		if (relativeTo.mContainer == mContainer && relativeTo.mHasExtents) {
			rect = relativeTo.mExtents;
			return true;
		}
		// Without extents, a box of relativeTo's Width and Height, which subclasses may override,
		// is centred on its position.
		float w = relativeTo.Width;
		float h = relativeTo.Height;
		if (relativeTo.mHasExtents) {
			w = relativeTo.mExtents.width;
			h = relativeTo.mExtents.height;
		}
		if (relativeTo.mContainer == mContainer) {
			rect = new Rect (relativeTo.mPosition.x - w * 0.5f, relativeTo.mPosition.y - h * 0.5f, w, h);
			return true;
		}
		if (mContainer == null) {
			rect = new Rect ();
			return false;
		}
		// Elsewhere in the tree: two opposite corners are carried into the parent's space, and
		// min/max is taken so any flip from the transforms still yields a valid rect.
		Vector2 p0 = mContainer.LocalToLocal (relativeTo, new Vector2 (-w * 0.5f, -h * 0.5f));
		Vector2 p1 = mContainer.LocalToLocal (relativeTo, new Vector2 (w * 0.5f, h * 0.5f));
		rect = MinMaxRect (Mathf.Min (p0.x, p1.x), Mathf.Min (p0.y, p1.y), Mathf.Max (p0.x, p1.x), Mathf.Max (p0.y, p1.y));
		return true;
	}

	protected static Rect MinMaxRect (float xMin, float yMin, float xMax, float yMax)
	{
		// Rect takes a position and a size, hence the subtraction.
		return new Rect (xMin, yMin, xMax - xMin, yMax - yMin);
	}

	protected static float SideValue (Rect rect, Sides side, bool isX)
	{
		switch (side) {
		case Sides.Left: return rect.xMin;
		case Sides.Right: return rect.xMax;
		case Sides.Bottom: return rect.yMin;
		case Sides.Top: return rect.yMax;
		// Centres, WIDTH and HEIGHT read the centre of the constraint's axis.
		default: return isX ? rect.center.x : rect.center.y;
		}
	}

	protected static float SideFraction (Sides side)
	{
		// Fraction of the node's size lying below its chosen side: 0 at the min edge, 1 at the max
		// edge, 0.5 otherwise.
		switch (side) {
		case Sides.Left:
		case Sides.Bottom: return 0;
		case Sides.Right:
		case Sides.Top: return 1;
		default: return 0.5f;
		}
	}

	// Works out mExtents (parent space) from the constraints; false when what they refer to has no extents.
	public bool CalculateExtents ()
	{
		float xMin, xMax, yMin, yMax;
		// If X fails, Y is not tried, and mExtents and mHasExtents stay as they were.
		if (!CalculateAxis (true, out xMin, out xMax)) return false;
		if (!CalculateAxis (false, out yMin, out yMax)) return false;
		mExtents = MinMaxRect (xMin, yMin, xMax, yMax);
		mHasExtents = true;
		return true;
	}

	protected bool CalculateAxis (bool isX, out float min, out float max)
	{
		// Defaults when the axis has no constraints: the current size centred on the current
		// position.
		float size = isX ? Width : Height;
		float center = isX ? mPosition.x : mPosition.y;
		min = center - size * 0.5f;
		max = center + size * 0.5f;

		bool hasMin = false, hasMax = false, hasCenter = false;
		float minValue = 0, maxValue = 0, centerValue = 0;
		Rect rect;
		for (int i = 0; i < mConstraints.Count; ++i) {
			FNodeConstraint c = mConstraints[i];
			if (c.IsX != isX) continue;
			// One missing reference rect fails the whole axis.
			if (!GetConstraintRect (c.RelativeTo, out rect)) return false;
			// Anchor in parent space; for a parent rect at x -384 with width 768, Left plus 10
			// gives -374.
			float anchor = SideValue (rect, c.RelativeSide, isX) + c.ConstraintOffset;
			if (c.Size >= 0) {
				// Simple constraints return at once. A Left anchor of -374 with size 100 gives
				// -374..-274, and a Top anchor of 492 with size 50 gives 442..492.
				min = anchor - SideFraction (c.Side) * c.Size;
				max = min + c.Size;
				return true;
			}
			float fraction = SideFraction (c.Side);
			if (fraction == 0) { hasMin = true; minValue = anchor; }
			else if (fraction == 1) { hasMax = true; maxValue = anchor; }
			else { hasCenter = true; centerValue = anchor; }
		}

		// Precedence is both edges, then min, then max, then centre, so a centre is ignored
		// whenever an edge is present. Two edges stretch the node, with max held at or above min:
		// anchors -349 and 349 give width 698, while crossed anchors give width 0.
		if (hasMin && hasMax) {
			min = minValue;
			max = Mathf.Max (minValue, maxValue);
		} else if (hasMin) {
			min = minValue;
			max = minValue + size;
		} else if (hasMax) {
			max = maxValue;
			min = maxValue - size;
		} else if (hasCenter) {
			min = centerValue - size * 0.5f;
			max = centerValue + size * 0.5f;
		}
		return true;
	}

	public virtual void HandleResize ()
	{
		// The node's own layout comes first, so children measure against its updated extents.
		// Setting Position marks the matrix dirty; if CalculateExtents fails, Position is left
		// unchanged.
		if (HasConstraints () && CalculateExtents ()) {
			Position = mExtents.center;
		}
		ResizeChildren ();
	}

	public void ResizeChildren ()
	{
		for (int i = 0; i < mChildNodes.Count; ++i) {
			// Runs in list order: a node constrained to a sibling must come after that sibling, or
			// it reads the sibling's old extents.
			mChildNodes[i].HandleResize ();
		}
		// Child extents are gathered after the children have laid out, and only for nodes without
		// constraints of their own.
		if (mUseChildExtents && !HasConstraints ()) UpdateExtentsFromChildren ();
	}

	// Extents that just hold the children (UseChildExtents).
	protected void UpdateExtentsFromChildren ()
	{
		bool any = false;
		Rect union = new Rect ();
		for (int i = 0; i < mChildNodes.Count; ++i) {
			FNode child = mChildNodes[i];
			// Children without extents don't count; if none have extents, the node keeps its old
			// ones.
			if (!child.mHasExtents) continue;
			union = any ? MinMaxRect (Mathf.Min (union.xMin, child.mExtents.xMin), Mathf.Min (union.yMin, child.mExtents.yMin),
			                               Mathf.Max (union.xMax, child.mExtents.xMax), Mathf.Max (union.yMax, child.mExtents.yMax)) : child.mExtents;
			any = true;
		}
		if (!any) return;
		// Children's extents are in this node's space; adding the position moves the union into
		// the parent's space, like other extents.
		mExtents = new Rect (union.x + mPosition.x, union.y + mPosition.y, union.width, union.height);
		mHasExtents = true;
	}

	#endregion

	#region Actions

	public void AddAction (FNodeAction action)
	{
		// An action already in the list is not added twice, but Start is still called again.
		action.Node = this;
		if (!mActions.Contains (action)) mActions.Add (action);
		action.Start ();
	}

	// fromDamage: actions marked IgnoreStopOnDamage keep running.
	public void StopAllActions (bool fromDamage = false)
	{
		// Works on a snapshot so the loop stays valid if Stop changes mActions.
		List<FNodeAction> actions = new List<FNodeAction> (mActions);
		for (int i = 0; i < actions.Count; ++i) {
			if (fromDamage && actions[i].IgnoreStopOnDamage) continue;
			actions[i].Stop ();
		}
	}

	public void StopTweenActionsOfProperty (string propertyName)
	{
		List<FNodeAction> actions = new List<FNodeAction> (mActions);
		for (int i = 0; i < actions.Count; ++i) {
			if (actions[i].TweensProperty (propertyName)) actions[i].Stop ();
		}
	}

	// Kills the GoKit tweens on this node.
	public void KillTweens ()
	{
		Go.killAllTweensWithTarget (this);
	}

	#endregion

	#region XML

	public static void AddConstructorInfo (string elementName, Type type)
	{
		// Registering a name again replaces its type.
		sConstructorInfo[elementName] = type;
	}

	protected static FNode ConstructFromElementName (string elementName)
	{
		Type type;
		if (!sConstructorInfo.TryGetValue (elementName, out type)) return null;
		// Activator needs a public parameterless constructor; a registered type that is not an
		// FNode yields null.
		return Activator.CreateInstance (type) as FNode;
	}

	// Builds the node tree of a Resources XML file; the root element must have a registered constructor.
	public static FNode CreateFromXmlFile (FNode parent, string resourcePath)
	{
		// A missing resource returns null; malformed XML makes LoadXml throw XmlException.
		TextAsset asset = Resources.Load (resourcePath) as TextAsset;
		if (asset == null) return null;
		XmlDocument doc = new XmlDocument ();
		doc.LoadXml (asset.text);
		XmlElement root = doc.DocumentElement;
		FNode node = ConstructFromElementName (root.Name);
		if (node == null) return null;
		// The node is not added to parent; parent is only passed down to the attribute and element
		// parsers.
		if (!node.LoadXml (parent, root)) return null;
		return node;
	}

	public bool LoadXml (FNode parent, XmlElement element)
	{
		// Attributes are parsed first, so Width and Height are set before child elements add
		// constraints and children.
		if (!ParseXmlAttributes (parent, element)) return false;
		foreach (XmlNode child in element.ChildNodes) {
			XmlElement childElement = child as XmlElement;
			// The result is ignored, so an element with no registered type, such as <Unknown/>, is
			// skipped and loading goes on.
			if (childElement != null) ParseXmlElement (parent, childElement);
		}
		return true;
	}

	protected virtual bool ParseXmlAttributes (FNode parent, XmlElement element)
	{
		if (element.HasAttribute ("Name")) Name = element.GetAttribute ("Name");
		// Width and then Height go through the setters, which keep the centre and leave HasExtents
		// false; a later layout pass turns them into extents.
		if (element.HasAttribute ("Width")) Width = ParseFloat (element.GetAttribute ("Width"));
		if (element.HasAttribute ("Height")) Height = ParseFloat (element.GetAttribute ("Height"));
		return true;
	}

	// <Constraint Side="Left" RelativeSide="Left" Offset="10" [Size="100"]/> against the parent's extents;
	// any element with a registered constructor becomes a child.
	protected virtual bool ParseXmlElement (FNode parent, XmlElement element)
	{
		if (element.Name == "Constraint") {
			// Enum.Parse is case-sensitive here and throws on a missing or unknown Side name; Left
			// and LEFT both parse to the same value.
			Sides side = (Sides)Enum.Parse (typeof(Sides), element.GetAttribute ("Side"));
			// RelativeSide defaults to the node's own side.
			Sides relativeSide = element.HasAttribute ("RelativeSide") ? (Sides)Enum.Parse (typeof(Sides), element.GetAttribute ("RelativeSide")) : side;
			// A missing or unparsable Offset gives 0.
			float offset = ParseFloat (element.GetAttribute ("Offset"));
			if (element.HasAttribute ("Size")) {
				float size = ParseFloat (element.GetAttribute ("Size"));
				// The axis is chosen from the two sides, as in AddConstraint.
				if (IsXSide (side, relativeSide)) AddSimpleConstraintX (size, null, relativeSide, side, offset);
				else AddSimpleConstraintY (size, null, relativeSide, side, offset);
			} else {
				AddConstraint (side, null, relativeSide, offset);
			}
			return true;
		}
		FNode node = ConstructFromElementName (element.Name);
		if (node == null) return false;
		// Children are loaded with this node as their parent and are added only after loading
		// succeeds.
		if (!node.LoadXml (this, element)) return false;
		AddChild (node);
		return true;
	}

	protected static float ParseFloat (string s)
	{
		float f;
		// InvariantCulture makes "1.5" read the same under any locale; on failure TryParse leaves
		// f at 0.
		float.TryParse (s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f);
		return f;
	}

	#endregion
}
