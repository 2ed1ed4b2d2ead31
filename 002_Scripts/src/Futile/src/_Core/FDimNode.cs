using System;

using UnityEngine;

// A node with a size of its own (set explicitly, or by its constraints).
public class FDimNode : FNode
{
	protected float mWidth;
	protected float mHeight;

	public FDimNode () : base () {}

	public FDimNode (string name) : base (name) {}

	public override float Width {
		get { return mWidth; }
		set { mWidth = value; base.Width = value; }
	}

	public override float Height {
		get { return mHeight; }
		set { mHeight = value; base.Height = value; }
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
