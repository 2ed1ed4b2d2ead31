/*
 * FLabel is a text node that asks its font for lines of glyph quads, offsets them around an anchor
 * point and writes them into its share of a sprite-atlas render layer. Property setters only raise
 * dirty flags. RedrawPrep then handles them in a fixed order: shader, quad rebuild, mesh flags,
 * justification, local position. RedrawInternal copies the quads into the layer only when the mesh
 * is dirty. When shrink-to-fit is on, CreateTextQuads calls itself again, stepping the point size
 * by 2 until the text fits its constrained extents.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public  class FLabel : FQuadNode
	{
		/// <summary>
		/// Anchors give the fraction of the text's width and height that sits on the node's origin:
		/// 0 is left or bottom, 1 is right or top. UpdateJustification overwrites both.
		/// </summary>
		protected float mAnchorX = 0.5f;
		protected float mAnchorY = 0.5f;
		
		protected FNode.Sides mJustificationX = FNode.Sides.CenterX;
		protected FNode.Sides mJustificationY = FNode.Sides.CenterY;
		
		/// <summary>
		/// Lower limit for shrink-to-fit. ShrinkToFitContainer can replace it for each label
		/// through mMinPtSize.
		/// </summary>
		protected const float minPointSize = 14;
		protected float mMinPtSize = minPointSize;
		
		protected FFont mFont;
		protected string mFontName;
		protected string mText;
		
		/// <summary>
		/// Output of the font's layout, one entry per line. UpdateLocalPosition and
		/// PopulateRenderLayer walk it in the same line and quad order.
		/// </summary>
		protected List<FLetterQuadLine> mLetterQuadLines;
		protected bool mMeshIsDirty;
		
		/// <summary>
		/// PointSize always sets x and y to the same ratio of the wanted size to the font's native
		/// point size.
		/// </summary>
		protected Vector2 mLocalScale; //the scale to apply before the matrix
		
		protected FMatrix mLocalConcatenatedMatrix;
		
		protected float mLineHeightDelta;
		protected float mLetterSpacingDelta;
		
		/// <summary>
		/// Dirty flags read by RedrawPrep, so several property changes in one frame cause only one
		/// rebuild.
		/// </summary>
		protected bool mDoesTextNeedUpdate;
		protected bool mDoesLocalPositionNeedUpdate;
		protected bool mDoesJustificationNeedUpdate;
		
		protected bool mClipX = false;
		protected bool mClipY = false;
		
		/// <summary>
		/// Text bounds in unscaled local units, filled by UpdateLocalPosition. TextWidth and
		/// TextHeight scale them for callers.
		/// </summary>
		protected Rect mTextRect;

		protected FTextParams mTextParams;
		
		protected bool mShrinkToFitContainer = false;
		/// <summary>
		/// Cleared after a shrink step, so later fit passes can only shrink and the size cannot
		/// swing between growing and shrinking. Setting Text resets it.
		/// </summary>
		protected bool mTryExpand = true;
		protected float mDesiredPtSize;
		
		/// <summary>
		/// Created only for SDF fonts. The SDF shortcut properties return fixed defaults and ignore
		/// writes while this is null.
		/// </summary>
		protected FFontSDFInfo mSDFInfo;

		public FLabel (string name, string fontName, string text) : this (name, fontName, text, new FTextParams ()) {}

		public FLabel (string fontName, string text) : this (String.Empty, fontName, text, new FTextParams ()) { }
		public FLabel (string fontName) : this (fontName, String.Empty) { }

		/// <summary>
		/// The font must be registered under fontName, because mFont is used right away. The quads
		/// are built here, so the label has geometry before its first redraw.
		/// </summary>
		public FLabel (string name, string fontName, string text, FTextParams textParams) : base (name)
		{
			mLocalScale = Vector2.one;
			mLocalConcatenatedMatrix = new FMatrix ();
						
			mFontName = fontName;
			mText = text;
						
			mFont = Futile.AtlasManager.GetFontWithName (mFontName);

			mTextParams = textParams;
			Init (mFont.element);
			
			if (mFont.UseSDF) {
				mSDFInfo = new FFontSDFInfo ();
			}

			// UpdateShader only assigns the default shader for non-SDF fonts. For SDF fonts
			// mShader keeps whatever Init left.
			UpdateShader ();
			
			mDoesTextNeedUpdate = true;
			CreateTextQuads ();
		}

		/// <summary>
		/// Only stores the settings and flags a rebuild. The point size itself changes inside
		/// CreateTextQuads on the next rebuild.
		/// </summary>
		public void ShrinkToFitContainer (bool which, float desiredPtSize, float minPtSize = minPointSize)
		{
			mShrinkToFitContainer = which;
			mDoesTextNeedUpdate = true;
			mDesiredPtSize = desiredPtSize;
			mMinPtSize = minPtSize;
		}
		
		public string Text {
			get { return mText; }
			set { 
				// Skips the rebuild when the text is unchanged. Resets mTryExpand so new, shorter
				// text may grow back toward the desired size.
				if (mText != value) {
					mText = value;
					mDoesTextNeedUpdate = true;
					mTryExpand = true;
				}
			}
		}
		
		public float AnchorX {
			get { return mAnchorX;  }
			set {
				if (mAnchorX != value) {
					mAnchorX = value;
					mDoesLocalPositionNeedUpdate = true;
				}
			}
		}
		
		public float AnchorY {
			get { return mAnchorY;  }
			set {
				if (mAnchorY != value) {
					mAnchorY = value;
					mDoesLocalPositionNeedUpdate = true;
				}
			}
		}
		
		public FNode.Sides JustificationX {
			get { return mJustificationX;  }
			set { 
				if (mJustificationX != value) {
					mJustificationX = value;
					mDoesJustificationNeedUpdate = true;
				}
			}
		}
		
		public FNode.Sides JustificationY {
			get { return mJustificationY;  }
			set {
				if (mJustificationY != value) { 
					mJustificationY = value;
					mDoesJustificationNeedUpdate = true;
				}
			}
		}
		
		public float lineHeightDelta {
			get { return mLineHeightDelta; }
			set {
				if (mLineHeightDelta != value) {
					mLineHeightDelta = value;
					mDoesTextNeedUpdate = true;
				}
			}
		}
		
		public virtual Vector2 LocalScale {
			// Returns a new Vector2 built from the fields, not the stored field itself.
			get { return new Vector2 (mLocalScale.x, mLocalScale.y); }
			set { 
				mLocalScale = value; 
				mMatrixIsDirty = true;
			}
		}
		
		public string FontName {
			get { return mFontName; }
		}
		
		public FFont Font {
			get { return mFont; } 
		}
		
		/// <summary>
		/// Reads only the x scale. Example: native size 32, set to 16 gives scale 0.5, and the
		/// getter returns 0.5 × 32 = 16. It marks only the matrix dirty, not the text.
		/// </summary>
		public virtual float PointSize {
			get { return mLocalScale.x * mFont.PointSize; }
			set { 
				mLocalScale.x = value / mFont.PointSize;
				mLocalScale.y = value / mFont.PointSize;
				mMatrixIsDirty = true;
			}
		}
		
		public float letterSpacingDelta {
			get { return mLetterSpacingDelta; }
			set {
				if (mLetterSpacingDelta != value) {
					mLetterSpacingDelta = value;
					mDoesTextNeedUpdate = true;
				}
			}
		}
		
		/// <summary>
		/// Example: rect width 200, ScaleX 1 and local scale 0.5 give a TextWidth of 100.
		/// </summary>
		public float TextWidth {
			get { return mTextRect.width * ScaleX * mLocalScale.x; }
		}

		public float TextHeight {
			get { return mTextRect.height * ScaleY * mLocalScale.y; }
		}
		
		public FTextParams TextParams {
			get { return mTextParams; }
			set { mTextParams = value; }
		}

		public void Invalidate ()
		{
			mDoesTextNeedUpdate = true;
			mDoesJustificationNeedUpdate = true;
		}
		
		public bool Wrap {
			get { return mTextParams.Wrap; }
			set {
				mTextParams.Wrap = value;
				// Wrapping turns ClipX on so that UpdateJustification fills ClipWidth from the
				// extents. Turning wrap off leaves ClipX unchanged.
				if (value) mClipX = true;

				Invalidate ();
			}
		}
		
		public bool ClipX {
			get { return mClipX; }
			set {
				if (mClipX != value) {
					mClipX = value;
					Invalidate ();
				}
			}
		}
		
		public bool ClipY {
			get { return mClipY; }
			set { 
				if (mClipY != value) {
					mClipY = value;
					Invalidate (); 
				}
			}
		}
		
		/// <summary>
		/// Colour is written per vertex in PopulateRenderLayer, so a change only marks alpha dirty
		/// and the quads are not rebuilt.
		/// </summary>
		public override Color Color {
			get { return mColor; }
			set {
				if (mColor != value) {
					mColor = value;
					
					mAlphaIsDirty = true;
				}
			}
		}
		
		#region FFontSDFInfo Shortcuts

		/// <summary>
		/// Each SDF setter first releases the shader matched to the old settings and clears
		/// mShader, so RedrawPrep calls UpdateShader again.
		/// </summary>
		public Color OutlineColor {
			get {
				if(mSDFInfo == null) {
					return Color.white;
				}

				return mSDFInfo.OutlineColor;
			}
			set {
				if(mSDFInfo == null) return;
				ReleaseShader();
				mSDFInfo.OutlineColor = value;
			}
		}
		
		public Color ShadowColor {
			get {
				if(mSDFInfo == null) {
					return Color.white;
				}
				return mSDFInfo.ShadowColor;
			}
			set {
				if(mSDFInfo == null) return;
				ReleaseShader();
				mSDFInfo.ShadowColor = value;
			}
		}
		
		public float ShadowOffsetX {
			get {
				if(mSDFInfo == null) return 0;
				return mSDFInfo.ShadowOffsetX;
			}
			set {
				if(mSDFInfo == null) return;
				ReleaseShader();
				mSDFInfo.ShadowOffsetX = value;
			}
		}
		
		public float ShadowOffsetY {
			get {
				if(mSDFInfo == null) return 0;
				return mSDFInfo.ShadowOffsetY;
			}
			set {
				if(mSDFInfo == null) return;
				ReleaseShader();
				mSDFInfo.ShadowOffsetY = value;
			}
		}
		
		public bool ShadowEnabled {
			get {
				if(mSDFInfo == null) return false;
				return mSDFInfo.ShadowEnabled;
			}
			set {
				if(mSDFInfo == null) return;
				ReleaseShader();
				mSDFInfo.ShadowEnabled = value;
			}
		}
		
		public float SmoothingFactor {
			get {
				if(mSDFInfo == null) return 0;
				return mSDFInfo.SmoothingFactor;
			}
			set {
				if(mSDFInfo == null) return;
				ReleaseShader();
				mSDFInfo.SmoothingFactor = value;
			}
		}
		
		public float OutlineCenter {
			get {
				if(mSDFInfo == null) return 0;
				return mSDFInfo.OutlineCenter;
			}
			set {
				if(mSDFInfo == null) return;
				ReleaseShader();
				mSDFInfo.OutlineCenter = value;
			}
		}
		
		public float OutlineEnd {
			get { 
				if(mSDFInfo == null) return 0;
				return mSDFInfo.OutlineEnd;
			}
			set {
				if(mSDFInfo == null) return;
				ReleaseShader();
				mSDFInfo.OutlineEnd = value;
			}
		}
		
		#endregion
		
		public bool BlankMissingGlyphs {
			get; set;
		}
		
		/// <summary>
		/// The shader is released after the base dispose has run.
		/// </summary>
		public override void DelayedDispose()
		{
			base.DelayedDispose();
			ReleaseShader();
		}
		
		protected void UpdateShader () {
			if(!mFont.UseSDF) {
				mShader = FShader.DefaultShader;
				return;
			}
		}
		
		protected void ReleaseShader () {
			FFontMaterialManager.ReleaseFutileShader(mShader, mSDFInfo);
			mShader = null;
		}
		
		/// <summary>
		/// The flag is cleared first so that the recursive passes and a later RedrawPrep do not
		/// rebuild again. iterationCount limits the fit loop to 101 passes.
		/// </summary>
		public void CreateTextQuads(int iterationCount = 0) {
			mDoesTextNeedUpdate = false;


			if(iterationCount > 100) {
				return;
			}

			bool shouldShrink = false;

			float shrinkMultiplier = 1f;

			// The font is allowed to shrink only while at least 2 points remain above the minimum.
			// The multiplier is current size over desired size, e.g. 20 / 40 = 0.5.
			if(mShrinkToFitContainer) {
				if (PointSize - 2f >= mMinPtSize) {
					shouldShrink = true;
				}
				shrinkMultiplier = PointSize / mDesiredPtSize;
			}
				
			// The old count is kept so the stage is told only when the number of quads actually
			// changes.
			int oldNumberOfQuadsNeeded = mNumberOfQuadsNeeded;
			mLetterQuadLines = mFont.GetQuadInfoForText(mText, mTextParams, shouldShrink, shrinkMultiplier, BlankMissingGlyphs);

			mNumberOfQuadsNeeded = 0;
			int linesCount = mLetterQuadLines.Count;
			for (int i = 0; i < linesCount; ++i) 
			{
				mNumberOfQuadsNeeded += mLetterQuadLines[i].quads.Count;
			}


			//If things are already on stage, we need to make sure that we've got room for all of our quads
			//This code could be moved somewhere else. HandleQuadsChanged is a pretty heavy method.
			if(mOnStage) {
				int diff = mNumberOfQuadsNeeded - oldNumberOfQuadsNeeded;
				// The stage must reallocate room in the render layer when the quad count grows or
				// shrinks.
				if(diff != 0) mStage.HandleQuadsChanged();
			}
			// The quads are positioned here because the fit checks below read TextWidth and
			// TextHeight from the rect this call fills.
			UpdateLocalPosition();
			
			if (mShrinkToFitContainer) {
				// The label grows when either dimension falls below 90% of the extents. Example:
				// extents 200 wide and text 170 wide; 170 < 180, so the size goes up by 2, capped
				// at the desired size.
				float inset = 0.9f;

				float ptSize = PointSize;
				
				if (mTryExpand && ptSize < mDesiredPtSize - 0.1f) {
					if (TextWidth < Extents.width * inset || TextHeight < Extents.height * inset) {
						// Each growth step rebuilds and returns, so the shrink check runs only in
						// the deepest pass.
						PointSize = Mathf.Min (ptSize + 2, mDesiredPtSize);
						CreateTextQuads (iterationCount + 1);
						return;
					}
				}
				
				// The label shrinks when either dimension spills past the extents, by 2 down to
				// the minimum. Turning off expansion stops the next pass from growing it back.
				if (ptSize > mMinPtSize + 0.1f) {
					if (TextWidth > Extents.width || TextHeight > Extents.height) {
						PointSize = Mathf.Max (ptSize - 2, mMinPtSize);
						mTryExpand = false;
						CreateTextQuads (iterationCount + 1);
					}
				}
			}
		}
		
		/// <summary>
		/// Builds the matrix PopulateRenderLayer uses for quad corners: the concatenated node
		/// matrix pre-scaled by the local scale.
		/// </summary>
		protected override void UpdateLocalMatrix () {
			mLocalConcatenatedMatrix.PreScale(mLocalScale.x, mLocalScale.y, mConcatenatedMatrix);
		}
		
		/// <summary>
		/// Works in two passes: first the vertical bounds across all lines, then a horizontal
		/// offset for each line and the quad corners.
		/// </summary>
		public void UpdateLocalPosition() {
			mDoesLocalPositionNeedUpdate = false;
			
			// Sentinel values, so the first line always replaces them.
			float minXRecord = 100000000;
			float maxXRecord = -100000000;
			
			int linesCount = mLetterQuadLines.Count;
			
			float textYMin = float.MaxValue;
			float textYMax = float.MinValue;
			
			for (int L = 0; L < linesCount; ++L) 
			{
				FLetterQuadLine quadLine = mLetterQuadLines[L];
				
				textYMin = Math.Min(quadLine.bounds.yMin, textYMin);
				textYMax = Math.Max(quadLine.bounds.yMax, textYMax);
			}
			
			// Example: yMin -10, yMax 30 and anchorY 0.5 give -(-10 + 40 × 0.5) = -10. The font's
			// centering offset is then added in proportion to the anchor.
			float lineOffsetY = -(textYMin + (textYMax - textYMin) * mAnchorY);
			lineOffsetY += mAnchorY * mFont.VerticalCenteringOffset;
			
			for (int L = 0; L < linesCount; ++L) 
			{
				FLetterQuadLine quadLine = mLetterQuadLines[L];
				
				float lineWidth = quadLine.bounds.width;
				// Each line is anchored by its own width, so with anchorX 0.5 a 100-wide line gets
				// offset -50 and every line is centred on its own.
				var lineOffsetX = -lineWidth * mAnchorX;
				
				
				minXRecord = Math.Min(lineOffsetX, minXRecord);
				maxXRecord = Math.Max(lineOffsetX + lineWidth, maxXRecord);
				
				
				int quadsCount = quadLine.quads.Count;
				
				for (int i = 0; i < quadsCount; ++i) 
				{
					var quad = quadLine.quads[i];
					
					// Corners are computed from the line offsets, with the combined horizontal
					// scale passed to the quad.
					quad.CalculateVectors(lineOffsetX, lineOffsetY, ScaleX * mLocalScale.x);
						
				}
		}
			
			//This Rect is now in the internal coordinate system, which at the moment isn't even factoring in the overall scaling factor.
			mTextRect.x = minXRecord;
			// The stored y is the shifted minimum, so the rect matches where the quads were
			// placed. The width spans the widest line.
			mTextRect.y = textYMin + lineOffsetY;
			mTextRect.width = maxXRecord - minXRecord;
			mTextRect.height = textYMax - textYMin;
			
			// Makes sure RedrawInternal rewrites the vertices with the new corners.
			mMeshIsDirty = true;
		
		}
		
		/// <summary>
		/// Does nothing without constraints or computable extents; anchors and position then stay
		/// as they were.
		/// </summary>
		public void UpdateJustification () {
			mDoesJustificationNeedUpdate = false;

			if(!HasConstraints()) return;
			
			if(!CalculateExtents()) return;
			
			
			
			//Update text parameters regarding clipping
			if(mClipX) {
				// Clip sizes are turned into unscaled text units. Example: extents 300 wide,
				// ScaleX 1 and local scale 0.5 give a ClipWidth of 600.
				mTextParams.ClipWidth = (1.0f/(ScaleX*mLocalScale.x))*mExtents.width;
			}
			if(mClipY) {
				mTextParams.ClipHeight = (1.0f/(ScaleY*mLocalScale.y))*mExtents.height;
			}
			
			//X Position justifications
			switch (mJustificationX) {
			// The position is pinned to an extents edge and the anchor set to match, so that edge
			// of the text lines up. Sides values not listed here leave the position and anchor
			// untouched.
			case Sides.Left:
				mPosition.x = mExtents.xMin;
				mAnchorX = 0;
				break;
			case Sides.Right:
				mPosition.x = mExtents.xMax;
				mAnchorX = 1;
				break;
			case Sides.CenterX:
			// CenterY on the X axis is treated as horizontal centering.
			case Sides.CenterY:
				mPosition.x = mExtents.center.x;
				mAnchorX = 0.5f;
				break;			
			}
			
			switch (mJustificationY) {
			case Sides.Bottom:
				mPosition.y = mExtents.yMin;
				mAnchorY = 0;
				break;
			case Sides.Top:
				mPosition.y = mExtents.yMax;
				mAnchorY = 1;
				break;
			case Sides.CenterY:
			case Sides.CenterX:
				mPosition.y = mExtents.center.y;
				mAnchorY = 0.5f;
				break;
				
			}
			
			// The anchors may have changed, so the quads need new offsets.
			mDoesLocalPositionNeedUpdate = true;
		
		}
		
		/// <summary>
		/// Justification must come before local position because it rewrites the anchors that
		/// UpdateLocalPosition reads.
		/// </summary>
		public override void RedrawPrep(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty) {
			if(mShader == null) {
				UpdateShader();
			}
			
			if(mDoesTextNeedUpdate) {
				CreateTextQuads();
			}
			
			//If not being forced, we want to update everything that our own class handles,
			//even if our parent took care of position, matrix, and depth
			if(wasMatrixDirty || shouldForceDirty || shouldUpdateDepth)
				mMeshIsDirty = true;
			
			if(wasAlphaDirty || shouldForceDirty)
				mMeshIsDirty = true;
			
			if(mDoesJustificationNeedUpdate) {
				UpdateJustification();
			}
			
			if(mDoesLocalPositionNeedUpdate) {
				UpdateLocalPosition();
			}
		}
		
		public override void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty) {
			if(mMeshIsDirty) PopulateRenderLayer();
		}
		
		public override void PopulateRenderLayer() 
		{
			// Nothing is written when the label is off stage or has no quads. mMeshIsDirty then
			// stays set, and the base call still runs.
			if (mOnStage) {
				if(mNumberOfQuadsNeeded > 0) {
					mMeshIsDirty = false;
					
					FRenderLayerSpriteAtlas renderLayer;
					int startingIndex;
					GetRenderQuadInfo(out renderLayer, out startingIndex);
					
					Vector3[] vertices = renderLayer.vertices;
					Vector2[] uvs = renderLayer.uvs;
					Color[] colors = renderLayer.colors;
					Vector4[] colors2 = renderLayer.colors2;
					
					// Each quad takes 4 consecutive vertices from startingIndex × 4, in the order
					// top-left, top-right, bottom-right, bottom-left. Example: startingIndex 3
					// writes 12 to 15 first.
					int vertexIndex0 = startingIndex * 4;
					int vertexIndex1 = vertexIndex0 + 1;
					int vertexIndex2 = vertexIndex0 + 2;
					int vertexIndex3 = vertexIndex0 + 3;
					
					// Every vertex gets the same additive tint and the same alpha-multiplied
					// colour.
					Vector4 concatAdditiveColor = (Vector4)ConcatenatedAdditiveTintColor;
					
					Color colorVector = mConcatenatedColor.CloneWithMultipliedAlpha(mConcatenatedAlpha);

					int linesCount = mLetterQuadLines.Count;
					for (int L = 0; L < linesCount; ++L) 
					{
						var quadLine = mLetterQuadLines[L];

						
						var quadsCount = quadLine.quads.Count;
						
						for (int i = 0; i < quadsCount; ++i) 
						{
							var quad = quadLine.quads[i];
							
							mLocalConcatenatedMatrix.ApplyVector3FromLocalVector2 (ref vertices[vertexIndex0], quad.topLeft, 0);
							mLocalConcatenatedMatrix.ApplyVector3FromLocalVector2 (ref vertices[vertexIndex1], quad.topRight, 0);
							mLocalConcatenatedMatrix.ApplyVector3FromLocalVector2 (ref vertices[vertexIndex2], quad.bottomRight, 0);
							mLocalConcatenatedMatrix.ApplyVector3FromLocalVector2 (ref vertices[vertexIndex3], quad.bottomLeft, 0);
							
							uvs[vertexIndex0] = quad.uvTopLeft;
							uvs[vertexIndex1] = quad.uvTopRight;
							uvs[vertexIndex2] = quad.uvBottomRight;
							uvs[vertexIndex3] = quad.uvBottomLeft;
							
							colors[vertexIndex0] = colorVector;
							colors[vertexIndex1] = colorVector;
							colors[vertexIndex2] = colorVector;
							colors[vertexIndex3] = colorVector;
							
							colors2[vertexIndex0] = concatAdditiveColor;
							colors2[vertexIndex1] = concatAdditiveColor;
							colors2[vertexIndex2] = concatAdditiveColor;
							colors2[vertexIndex3] = concatAdditiveColor;
							
							vertexIndex0 += 4;
							vertexIndex1 += 4;
							vertexIndex2 += 4;
							vertexIndex3 += 4;
							
						}
						
					}
					
					
					// Tells the layer its vertex arrays changed.
					renderLayer.HandleVertsChange();
				}
			}
			
			base.PopulateRenderLayer();
		}
		
		/// <summary>
		/// Resets the position to the extents centre, lets justification move it to the chosen
		/// side, then re-offsets the quads. Children are resized whether or not this label has
		/// constraints.
		/// </summary>
		public override void HandleResize() {
			if(HasConstraints() && CalculateExtents()) {
				Position = mExtents.center;
				UpdateJustification();
				UpdateLocalPosition();
			} 
			
			//Because when your parent's rect changes, you might need to adjust your coordinates
			//Although this only happens for nodes that have constraints.
			//But when you have a constraint, your position needs to adjust
			//And when your position needs to adjust, that affects the children..
			//Important for navbars and things.
			for(int i = 0; i < mChildNodes.Count; ++i) {
				mChildNodes[i].HandleResize();
			}
		}

		/// <summary>
		/// Sets the X and Y alignment for the label's extents.
		/// </summary>
		/// <param name='jx'>
		/// The FNode.Sides to align along the X axis.
		/// </param>
		/// <param name='jy'>
		/// Optional FNode.Sides to align along the Y axis. Defaults to centering.
		/// </param>
		public void Justify(FNode.Sides jx, FNode.Sides jy = FNode.Sides.CenterY) {
			// Each setter flags justification only when its value changes.
			JustificationX = jx;
			JustificationY = jy;
		}

		/// <summary>
		/// This method just wraps setting X, Y, and Wrap to the same value.
		/// </summary>
		/// <param name='v'>
		/// True/false to Clip and Wrap.
		/// </param>
		public void ClipAndWrap(bool v) {
			// Wrap is set last. Setting it true also forces ClipX on, and every setter invalidates
			// the layout.
			ClipX = v;
			ClipY = v;
			Wrap = v;
		}

		/// <summary>
		/// Checks to see whether this label's font contains all of the characters in its text property.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the font has all the glyphs for its text; otherwise, <c>false</c>.
		/// </returns>
		public bool HasAllGlyphsForText() {
			// A label with no font reports that glyphs are missing instead of throwing.
			if(Font == null) return false;
			return Font.HasAllGlyphsForText(mText);
		}
	}
