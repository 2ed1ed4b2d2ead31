using System;
using System.Collections.Generic;

using UnityEngine;

// A root of the node tree; its extents are the screen, origin at the centre.
public class FStage : FNode
{
	protected bool mQuadsChanged = true;

	public FStage (string name) : base (name)
	{
		mStage = this;
		SetExtentsToScreen ();
	}

	// The quads (their number or order) changed: the next redraw refreshes every node's depth.
	public void HandleQuadsChanged ()
	{
		mQuadsChanged = true;
	}

	public override void HandleAddedToStage ()
	{
		mStage = this;
		base.HandleAddedToStage ();
	}

	public override void HandleResize ()
	{
		SetExtentsToScreen ();
		ResizeChildren ();
	}

	public override void Redraw (bool shouldForceDirty, bool shouldUpdateDepth)
	{
		bool updateDepth = shouldUpdateDepth || mQuadsChanged;
		mQuadsChanged = false;
		base.Redraw (shouldForceDirty, updateDepth);
	}
}
