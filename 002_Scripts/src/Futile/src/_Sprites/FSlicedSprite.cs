/*
 * Builds nine-slice geometry: the insets and ShowInterior set the quad count and array sizes, and
 * UpdateLocalVertices cuts the texture rect along four x and four y edges, picks matching UV
 * edges, then writes each quad's corners. Changing the quad count tells the stage to refresh
 * depths; SlicedUVs only reshapes.
 */
using System;

using UnityEngine;

/// <summary>
/// A sprite drawn as nine quads (eight without the interior): the borders keep their size while the sprite is
/// sized. A negative inset means a third of the element's smaller side.
/// </summary>
public class FSlicedSprite : FSprite
{
	protected float mInsetLeft;
	protected float mInsetTop;
	protected float mInsetRight;
	protected float mInsetBottom;
	protected bool mSlicedUVs = true;
	protected bool mShowInterior = true;

	/// <summary>
	/// The default border of -1 gives every side the third-of-element inset.
	/// </summary>
	public FSlicedSprite (string elementName, float border = -1) : this (String.Empty, elementName, border)
	{
	}

	public FSlicedSprite (string name, string elementName, float border = -1) : base (name, elementName)
	{
		SetInsets (border, border, border, border);
	}

	public FSlicedSprite (string elementName, float insetLeft, float insetTop, float insetRight, float insetBottom) : base (String.Empty, elementName)
	{
		SetInsets (insetLeft, insetTop, insetRight, insetBottom);
	}

	public void SetSprite (string elementName, float border)
	{
		SetSprite (elementName, border, border, border, border);
	}

	public void SetSprite (string elementName, float insetLeft, float insetTop, float insetRight, float insetBottom)
	{
		SetSprite (elementName);
		SetInsets (insetLeft, insetTop, insetRight, insetBottom);
	}

	protected void SetInsets (float insetLeft, float insetTop, float insetRight, float insetBottom)
	{
		mInsetLeft = insetLeft;
		mInsetTop = insetTop;
		mInsetRight = insetRight;
		mInsetBottom = insetBottom;
		UpdateQuadCount ();
	}

	/// <summary>False maps the element across the whole sprite instead of keeping its borders.</summary>
	public bool SlicedUVs {
		get { return mSlicedUVs; }
		set {
			mSlicedUVs = value;
			HandleShapeChanged ();
		}
	}

	public bool ShowInterior {
		get { return mShowInterior; }
		set {
			mShowInterior = value;
			UpdateQuadCount ();
		}
	}

	protected void UpdateQuadCount ()
	{
		int oldNumberOfQuadsNeeded = mNumberOfQuadsNeeded;
		mNumberOfQuadsNeeded = mShowInterior ? 9 : 8;
		// Arrays are replaced only when the count changes: 36 corners with the interior, 32
		// without.
		if (mLocalVertices.Length != mNumberOfQuadsNeeded * 4) {
			mLocalVertices = new Vector2[mNumberOfQuadsNeeded * 4];
			mLocalUVs = new Vector2[mNumberOfQuadsNeeded * 4];
		}
		HandleShapeChanged ();
		// The stage refreshes depths on its next redraw only when the number of quads changed, and
		// only while on stage.
		if (mOnStage && oldNumberOfQuadsNeeded != mNumberOfQuadsNeeded) mStage.HandleQuadsChanged ();
	}

	protected float Inset (float inset)
	{
		// Resolved when vertices are built, so it follows the current element: a 30x60 element
		// gives 10.
		return inset < 0 ? Mathf.Min (mElement.sourceSize.x, mElement.sourceSize.y) / 3 : inset;
	}

	protected override void UpdateLocalVertices ()
	{
		mAreLocalVerticesDirty = false;
		Rect rect = TextureRect;
		Rect uv = mElement.uvRect;
		Vector2 source = mElement.sourceSize;

		// the insets shrink together when the sprite is narrower than both
		float left = Inset (mInsetLeft);
		float right = Inset (mInsetRight);
		float bottom = Inset (mInsetBottom);
		float top = Inset (mInsetTop);
		// Example: insets of 10 and 10 on a 15 wide sprite give fitX 0.75 and x edges 0, 7.5, 7.5,
		// 15, so the middle column has no width; zero insets keep the fit at 1.
		float fitX = (left + right > rect.width && left + right > 0) ? rect.width / (left + right) : 1;
		float fitY = (bottom + top > rect.height && bottom + top > 0) ? rect.height / (bottom + top) : 1;

		float[] xs = { rect.xMin, rect.xMin + left * fitX, rect.xMax - right * fitX, rect.xMax };
		float[] ys = { rect.yMin, rect.yMin + bottom * fitY, rect.yMax - top * fitY, rect.yMax };
		float[] us = new float[4];
		float[] vs = new float[4];
		if (mSlicedUVs) {
			// the element's borders, at most half of it each
			float[] uSteps = { 0, Mathf.Min (left / source.x, 0.5f), 1 - Mathf.Min (right / source.x, 0.5f), 1 };
			// Example: a 10 border on a 30 wide element takes a third of the UV width; a border
			// over half the element is capped at half, so opposite UV edges never cross.
			float[] vSteps = { 0, Mathf.Min (bottom / source.y, 0.5f), 1 - Mathf.Min (top / source.y, 0.5f), 1 };
			for (int i = 0; i < 4; ++i) {
				us [i] = uv.xMin + uv.width * uSteps [i];
				vs [i] = uv.yMin + uv.height * vSteps [i];
			}
		} else {
			for (int i = 0; i < 4; ++i) {
				// Each UV edge sits at the same fraction of the element as its vertex edge does of
				// the sprite, so borders stretch with it; a zero-size rect puts every edge at the
				// first.
				us [i] = uv.xMin + uv.width * (rect.width > 0 ? (xs [i] - rect.xMin) / rect.width : 0);
				vs [i] = uv.yMin + uv.height * (rect.height > 0 ? (ys [i] - rect.yMin) / rect.height : 0);
			}
		}

		int v = 0;
		// Quads go top row first, left to right, each as top-left, top-right, bottom-right,
		// bottom-left; ys[row + 1] is a row's top edge.
		for (int row = 2; row >= 0; --row) {
			for (int column = 0; column < 3; ++column) {
				// Skipping the centre leaves eight quads, the count UpdateQuadCount set.
				if (row == 1 && column == 1 && !mShowInterior) continue;
				mLocalVertices [v] = new Vector2 (xs [column], ys [row + 1]);
				mLocalVertices [v + 1] = new Vector2 (xs [column + 1], ys [row + 1]);
				mLocalVertices [v + 2] = new Vector2 (xs [column + 1], ys [row]);
				mLocalVertices [v + 3] = new Vector2 (xs [column], ys [row]);
				mLocalUVs [v] = new Vector2 (us [column], vs [row + 1]);
				mLocalUVs [v + 1] = new Vector2 (us [column + 1], vs [row + 1]);
				mLocalUVs [v + 2] = new Vector2 (us [column + 1], vs [row]);
				mLocalUVs [v + 3] = new Vector2 (us [column], vs [row]);
				v += 4;
			}
		}
	}
}
