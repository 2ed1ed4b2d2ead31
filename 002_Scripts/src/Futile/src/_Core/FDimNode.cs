using System;

using UnityEngine;

// A node with a size of its own (set explicitly, or by its constraints): its children lay out within that size.
public class FDimNode : FNode
{
	protected float mWidth;
	protected float mHeight;

	public FDimNode () : base () {}

	public FDimNode (string name) : base (name) {}

	public override float Width {
		get { return mWidth; }
		set { mWidth = value; base.Width = value; mHasExtents = true; }
	}

	public override float Height {
		get { return mHeight; }
		set { mHeight = value; base.Height = value; mHasExtents = true; }
	}

	public override void HandleResize ()
	{
		if (HasConstraints () && CalculateExtents ()) {
			Position = mExtents.center;
			mWidth = mExtents.width;
			mHeight = mExtents.height;
		}
		ResizeChildren ();
	}
}
