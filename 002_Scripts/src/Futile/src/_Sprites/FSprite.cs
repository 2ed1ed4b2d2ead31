using System;

using UnityEngine;

/// <summary>
/// One atlas element drawn as a quad. Its size is the element's until it is sized (Width, Height, SetSize, or
/// its constraints); the anchor is the point of the quad at the node's position.
/// </summary>
public class FSprite : FQuadNode
{
	protected float mWidth;
	protected float mHeight;
	protected bool mIsSized;
	protected float mAnchorX = 0.5f;
	protected float mAnchorY = 0.5f;
	protected Vector2[] mLocalVertices = new Vector2[4];
	protected Vector2[] mLocalUVs = new Vector2[4];
	protected bool mAreLocalVerticesDirty = true;

	public FSprite (string elementName) : this (String.Empty, elementName)
	{
	}

	public FSprite (string name, string elementName) : base (name)
	{
		mNumberOfQuadsNeeded = 1;
		Init (Futile.AtlasManager.GetElementWithName (elementName));
	}

	public override void HandleElementChanged ()
	{
		if (!mIsSized) {
			mWidth = mElement.sourceSize.x;
			mHeight = mElement.sourceSize.y;
		}
		mAreLocalVerticesDirty = true;
		base.HandleElementChanged ();
	}

	public virtual void SetSprite (string elementName)
	{
		Init (Futile.AtlasManager.GetElementWithName (elementName));
	}

	public FAtlasElement Element {
		get { return mElement; }
	}

	#region Size and anchor

	public override float Width {
		get { return mWidth; }
		set { SetSize (value, mHeight); }
	}

	public override float Height {
		get { return mHeight; }
		set { SetSize (mWidth, value); }
	}

	public virtual void SetSize (float width, float height)
	{
		mIsSized = true;
		if (mWidth == width && mHeight == height) return;
		mWidth = width;
		mHeight = height;
		HandleShapeChanged ();
	}

	public void SetSize (Vector2 size)
	{
		SetSize (size.x, size.y);
	}

	public float AnchorX {
		get { return mAnchorX; }
		set {
			if (mAnchorX != value) {
				mAnchorX = value;
				HandleShapeChanged ();
			}
		}
	}

	public float AnchorY {
		get { return mAnchorY; }
		set {
			if (mAnchorY != value) {
				mAnchorY = value;
				HandleShapeChanged ();
			}
		}
	}

	/// <summary>The quad in the sprite's own space.</summary>
	public Rect TextureRect {
		get { return new Rect (-mAnchorX * mWidth, -mAnchorY * mHeight, mWidth, mHeight); }
	}

	protected void HandleShapeChanged ()
	{
		mAreLocalVerticesDirty = true;
		mIsMeshDirty = true;
	}

	#endregion

	public override void HandleResize ()
	{
		if (HasConstraints () && CalculateExtents ()) {
			SetSize (mExtents.width, mExtents.height);
			Position = new Vector2 (mExtents.xMin + mAnchorX * mExtents.width, mExtents.yMin + mAnchorY * mExtents.height);
		}

		for (int i = 0; i < mChildNodes.Count; ++i) {
			mChildNodes [i].HandleResize ();
		}
	}

	#region Drawing

	protected virtual void UpdateLocalVertices ()
	{
		mAreLocalVerticesDirty = false;
		Rect rect = TextureRect;
		mLocalVertices [0] = new Vector2 (rect.xMin, rect.yMax);
		mLocalVertices [1] = new Vector2 (rect.xMax, rect.yMax);
		mLocalVertices [2] = new Vector2 (rect.xMax, rect.yMin);
		mLocalVertices [3] = new Vector2 (rect.xMin, rect.yMin);
		mLocalUVs [0] = mElement.uvTopLeft;
		mLocalUVs [1] = mElement.uvTopRight;
		mLocalUVs [2] = mElement.uvBottomRight;
		mLocalUVs [3] = mElement.uvBottomLeft;
	}

	public override void PopulateRenderLayer ()
	{
		if (mOnStage && mNumberOfQuadsNeeded > 0) {
			if (mAreLocalVerticesDirty) UpdateLocalVertices ();

			FRenderLayerSpriteAtlas renderLayer;
			int startingIndex;
			GetRenderQuadInfo (out renderLayer, out startingIndex);

			Color color = mConcatenatedColor.CloneWithMultipliedAlpha (mConcatenatedAlpha);
			Vector4 additiveColor = (Vector4)ConcatenatedAdditiveTintColor;
			int vertexIndex = startingIndex * 4;

			for (int i = 0; i < mNumberOfQuadsNeeded * 4; ++i) {
				mConcatenatedMatrix.ApplyVector3FromLocalVector2 (ref renderLayer.vertices [vertexIndex + i], mLocalVertices [i], 0);
				renderLayer.uvs [vertexIndex + i] = mLocalUVs [i];
				renderLayer.colors [vertexIndex + i] = color;
				renderLayer.colors2 [vertexIndex + i] = additiveColor;
			}

			renderLayer.HandleVertsChange ();
		}

		base.PopulateRenderLayer ();
	}

	#endregion
}
