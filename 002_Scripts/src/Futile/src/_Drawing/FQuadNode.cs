/*
 * Base for nodes that own one private render layer: any dirty state seen in a redraw marks the
 * mesh dirty, PopulateRenderLayer refills it and clears the flag, and the layer is made on demand
 * at the node's quad count.
 */
using System;

using UnityEngine;

/// <summary>
/// A node drawn as quads from one atlas element: subclasses say how many quads they need and fill them in PopulateRenderLayer.
/// </summary>
public class FQuadNode : FNode
{
	protected FAtlasElement mElement;
	protected FShader mShader;
	protected int mNumberOfQuadsNeeded;
	protected bool mIsMeshDirty = true;
	protected FRenderLayerSpriteAtlas mRenderLayer;

	public FQuadNode () : base ()
	{
	}

	public FQuadNode (string name) : base (name)
	{
	}

	public virtual void Init (FAtlasElement element)
	{
		mElement = element;
		if (mShader == null) mShader = FShader.DefaultShader;
		HandleElementChanged ();
	}

	public virtual void HandleElementChanged ()
	{
		mIsMeshDirty = true;
	}

	public void GetRenderQuadInfo (out FRenderLayerSpriteAtlas layer, out int startIndex)
	{
		// Made on first request, and again after DelayedDispose dropped it.
		if (mRenderLayer == null) mRenderLayer = new FRenderLayerSpriteAtlas ();
		mRenderLayer.SetQuadCount (mNumberOfQuadsNeeded);
		layer = mRenderLayer;
		// The layer belongs to this node alone, so its quads start at zero.
		startIndex = 0;
	}

	public override void RedrawInternal (bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
	{
		// A changed transform, alpha, depth or a forced redraw needs the quads rewritten, not only
		// a new element.
		if (wasMatrixDirty || wasAlphaDirty || shouldForceDirty || shouldUpdateDepth) mIsMeshDirty = true;
		if (mIsMeshDirty) PopulateRenderLayer ();
	}

	public virtual void PopulateRenderLayer ()
	{
		// Until the flag is cleared here, every redraw refills the quads.
		mIsMeshDirty = false;
	}

	public override void DelayedDispose ()
	{
		base.DelayedDispose ();
		mRenderLayer = null;
	}
}
