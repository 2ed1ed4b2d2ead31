using System.Collections.Generic;
using UnityEngine;

// Reads the mouse (Unity's one-finger touch) each frame and turns it into press, move and release on colliders.
// A press goes to the topmost visible collider under it in draw order (later stages over earlier ones, later
// children over earlier ones), which keeps the touch until release. Started by the first collider put on stage.
public static class FTouchManager
{
	static List<FUICollider> mColliders = new List<FUICollider> ();
	static Futile mSubscribedTo;
	static FTouch mTouch;
	static FUICollider mOwner;

	public static void AddCollider (FUICollider collider)
	{
		if (mSubscribedTo != Futile.Instance && Futile.Instance != null) {
			if (mSubscribedTo != null) {
				mSubscribedTo.SignalUpdate -= HandleUpdate;
			}
			mSubscribedTo = Futile.Instance;
			mSubscribedTo.SignalUpdate += HandleUpdate;
			mTouch = null;
			mOwner = null;
		}

		if (!mColliders.Contains (collider)) {
			mColliders.Add (collider);
		}
	}

	public static void RemoveCollider (FUICollider collider)
	{
		mColliders.Remove (collider);
	}

	// Unity's screen position (pixels, origin bottom-left) in stage coordinates (origin at the centre, y up).
	static Vector2 ScreenToStage (Vector3 screenPosition)
	{
		return new Vector2 ((screenPosition.x / Screen.width - 0.5f) * Futile.Screen.Width,
		                    (screenPosition.y / Screen.height - 0.5f) * Futile.Screen.Height);
	}

	static void HandleUpdate ()
	{
		if (Futile.Screen == null) {
			return;
		}

		Vector2 position = ScreenToStage (Input.mousePosition);

		if (Input.GetMouseButtonDown (0)) {
			if (mTouch != null) {
				End (mTouch.Position);
			}
			Begin (position);
		}
		else if (mTouch != null && Input.GetMouseButton (0) && position != mTouch.Position) {
			Move (position);
		}

		if (mTouch != null && !Input.GetMouseButton (0)) {
			End (position);
		}
	}

	static void Begin (Vector2 position)
	{
		mTouch = new FTouch (position);
		mOwner = FindTopmost (position);
		if (mOwner != null) {
			mOwner.TouchPress (mTouch);
		}
	}

	static void Move (Vector2 position)
	{
		mTouch.Position = position;
		if (mOwner != null) {
			mOwner = mOwner.OnStage ? mOwner.TouchMove (mTouch) : null;
		}
	}

	static void End (Vector2 position)
	{
		FTouch touch = mTouch;
		FUICollider owner = mOwner;
		mTouch = null;
		mOwner = null;

		touch.Position = position;
		if (owner != null && owner.OnStage) {
			owner.TouchRelease (touch);
		}
	}

	static FUICollider FindTopmost (Vector2 position)
	{
		FUICollider best = null;
		List<int> bestOrder = null;

		for (int i = 0; i < mColliders.Count; ++i) {
			FUICollider collider = mColliders[i];
			if (!IsTouchable (collider, position)) {
				continue;
			}

			List<int> order = DrawOrder (collider);
			if (order[0] < 0) {
				continue; // its stage is not one of Futile's
			}
			if (best == null || CompareOrder (order, bestOrder) > 0) {
				best = collider;
				bestOrder = order;
			}
		}

		return best;
	}

	// On stage, under the point, visible with all its containers, and inside every clipping scroll node around it.
	static bool IsTouchable (FUICollider collider, Vector2 position)
	{
		if (!collider.OnStage || !collider.ContainsPoint (position)) {
			return false;
		}

		for (FNode node = collider; node != null; node = node.Container) {
			if (!node.Visible) {
				return false;
			}

			FScrollNode scroll = node as FScrollNode;
			if (scroll != null && scroll.ClipToExtents && scroll.Collider != null && scroll.Collider != collider &&
			    !scroll.Collider.ContainsPoint (position)) {
				return false;
			}
		}

		return true;
	}

	// The stage's index among Futile's stages, then the index of each node among its container's children.
	static List<int> DrawOrder (FNode node)
	{
		List<int> order = new List<int> ();
		while (node.Container != null) {
			order.Insert (0, node.Container.GetChildIndex (node));
			node = node.Container;
		}
		order.Insert (0, Futile.GetStageIndex (node as FStage));
		return order;
	}

	static int CompareOrder (List<int> a, List<int> b)
	{
		for (int i = 0; i < a.Count && i < b.Count; ++i) {
			if (a[i] != b[i]) {
				return a[i].CompareTo (b[i]);
			}
		}
		return a.Count.CompareTo (b.Count);
	}
}
