/*
 * Draws a polyline as a chain of flat-coloured quads, one quad per segment between consecutive
 * points, with mitred corners where segments meet. Callers edit the point and colour lists. Once
 * the node is on stage, the per-frame update signal runs UpdateLocalVertices, which rebuilds the
 * local corner vertices and the quad count and tells the stage when that count changes.
 * RedrawInternal then has PopulateRenderLayer transform those vertices into the render layer,
 * sampling the centre of a white element so the vertex colours alone set the colour.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
	
	public class FLineNode : FQuadNode
	{
		protected float mLineWidth = 1;
		protected List<Vector2> mPoints = new List<Vector2>();
		protected List<Color> mColors = new List<Color>();
		protected List<Vector2> mLocalVertices = new List<Vector2>();
		protected bool mIsMeshDirty = true;
		protected bool mAreLocalVerticesDirty = true;
		
		
		protected FLineNode() {}
		
		public FLineNode(float lineWidth = 1)  {
			LineWidth = lineWidth;
			
			// A plain white element lets every vertex colour show through unchanged.
			mElement = Futile.AtlasManager.GetElementWithName("WhiteSquare.png", false);
			
			mShader = FShader.DefaultShader;
			
			// With no points yet, the node starts with no quads in the render layer.
			mNumberOfQuadsNeeded = 0;
			HandleElementChanged();
		}
		

		public float LineWidth {
			get { return mLineWidth; }
			set { mLineWidth = value; }
		}
		
		/// <summary>
		/// Replacing the list marks the vertices dirty, but editing it in place does not (AddPoint
		/// edits in place), so call Invalidate afterwards.
		/// </summary>
		public List<Vector2> Points {
			get { return mPoints; }	
			set { mPoints = value; mAreLocalVerticesDirty = true; }
		}
		
		/// <summary>
		/// Colour i is applied at point i, so PopulateRenderLayer reads one more colour than there
		/// are quads and Colors needs as many entries as Points.
		/// </summary>
		public List<Color> Colors {
			get { return mColors; }	
			set { mColors = value; mAreLocalVerticesDirty = true; }
		}
			
		public void Invalidate() {
			mAreLocalVerticesDirty = true;
		}
		
		public override void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty) {
			// Any change of transform, depth or alpha, or a forced redraw, means the vertices must
			// be rewritten into the render layer.
			if(wasMatrixDirty || shouldForceDirty || shouldUpdateDepth || wasAlphaDirty) {
				mIsMeshDirty = true;
			}

			if(mIsMeshDirty) PopulateRenderLayer();
		}
		
		public override void HandleAddedToStage() {
			base.HandleAddedToStage();
			
			Futile.Instance.SignalUpdate += HandleUpdate;
		}
		
		
		protected override void HandleUpdate ()
		{
			base.HandleUpdate ();
			if(mAreLocalVerticesDirty) {
				// Quad count before the rebuild; a different count afterwards means the stage has
				// to resize its render layers.
				int origQuadNum = mNumberOfQuadsNeeded;
				UpdateLocalVertices();
				//Tell the stage so that it can adjust its render layers accordingly
				if(origQuadNum != mNumberOfQuadsNeeded) mStage.HandleQuadsChanged();
			}
		}
		
		/// <summary>
		/// Each pair of consecutive points becomes one quad. Two vertices sit at the earlier point,
		/// offset by half the width along the start normal. Two sit at the later point, offset
		/// along the join normal, so neighbouring quads share an edge. Example: points (0,0),(10,0)
		/// with width 2 give normal (0,1) and vertices (0,-1),(0,1),(10,1),(10,-1).
		/// </summary>
		protected virtual void UpdateLocalVertices() {
			mAreLocalVerticesDirty = false;
			mIsMeshDirty = true;
			
			if(mPoints.Count < 2) {
				mNumberOfQuadsNeeded = 0;
				return;
			}
			
			
			mNumberOfQuadsNeeded = mPoints.Count-1;
			
			mLocalVertices.Clear();
			
			// Left-hand perpendicular of the first segment: a direction (dx,dy) gives (-dy,dx).
			Vector2 normal = new Vector2(mPoints[0].y - mPoints[1].y, mPoints[1].x - mPoints[0].x);
			normal.Normalize();
			
			int lastIndex = 0;
			
			float lineTweak = LineWidth*0.5f;
			Vector2 bNormal;
			
			for(int q = 1; q < mPoints.Count; q++) {

				var newNormal = new Vector2(mPoints[lastIndex].y - mPoints[q].y, mPoints[q].x - mPoints[lastIndex].x);
				newNormal.Normalize();
				
				if(q == mPoints.Count - 1) {
					bNormal = newNormal;
				}
				else {
					//average to get bevel
					Vector2 inc = mPoints[q] - mPoints[lastIndex];
					inc.Normalize();
					
					Vector2 outg = mPoints[q+1] - mPoints[q];
					outg.Normalize();
					
					var avg = inc + outg;
					var mag = avg.magnitude;
					
					// Miter join. Example: for (0,0)->(10,0)->(10,10), the averaged direction is
					// (0.707,0.707) and its perpendicular is (-0.707,0.707). Its dot with the
					// segment normal (0,1) is 0.707, so it scales to (-1,1), which keeps both
					// edges half a width from their segments. Dots below 0.05 cap the scale at 20.
					if(mag > FUtil.Epsilon) { 
						
						avg *= (1/mag);
					
						bNormal = new Vector2(-avg.y,avg.x);
						
						var dt = Vector2.Dot(bNormal, newNormal);
		
						
						var scaleFactor = (dt < 0.05f) ? 20 : (1/dt);
						bNormal *= scaleFactor;
					}
					else {
						
						// A turn of nearly 180 degrees cancels the averaged direction, so the
						// incoming segment's perpendicular is used instead.
						bNormal = new Vector2(-inc.y,inc.x);
					}
					
					
				}
				
				mLocalVertices.Add(mPoints[lastIndex] - lineTweak*normal); //BOTTOM-LEFT
				mLocalVertices.Add(mPoints[lastIndex] + lineTweak*normal); //BOTTOM-RIGHT
				
				mLocalVertices.Add(mPoints[q] + lineTweak*bNormal);  //TOP-RIGHT
				mLocalVertices.Add(mPoints[q] - lineTweak*bNormal);  //TOP-LEFT
				
				// The join normal becomes the start edge of the next quad.
				normal = bNormal;
				
				++lastIndex;
				
			}
		}

		public override void PopulateRenderLayer() {
			if(mOnStage) {
				if(mNumberOfQuadsNeeded > 0) {
					mIsMeshDirty = false;
					
					FRenderLayerSpriteAtlas renderLayer;
					int startingIndex;
					GetRenderQuadInfo(out renderLayer, out startingIndex);
					
					Vector3[] vertices = renderLayer.vertices;
					Vector2[] uvs = renderLayer.uvs;
					Color[] colors = renderLayer.colors;
					Vector4[] colors2 = renderLayer.colors2;

					
					//First get local coords for all vertices (AAARGH that's a lot of garbage)
					Vector4 concatAdditiveColor = (Vector4)ConcatenatedAdditiveTintColor;
					
					// Vertices are transformed into a new array on each redraw, keeping the order
					// of mLocalVertices.
					Vector3[] transformedVertices = new Vector3[mLocalVertices.Count];
					for(int i = 0; i < mLocalVertices.Count; ++i) {
						mConcatenatedMatrix.ApplyVector3FromLocalVector2(ref transformedVertices[i], mLocalVertices[i], 0.0f);
					}
					Vector2 centerUV = 0.5f*(mElement.uvBottomLeft + mElement.uvTopRight);
					
					
					//Set up quads
					int vertexIndex0 = startingIndex*4;
					int c = (int)mNumberOfQuadsNeeded*4;
					for(int q = 0; q < c; q+=1, ++vertexIndex0) {
						vertices[vertexIndex0] = transformedVertices[q];
						uvs[vertexIndex0] = centerUV; //UV - force vertex coloring
						colors2[vertexIndex0] = concatAdditiveColor;
					}

					
					// The first two vertices of quad q take mColors[q] and the last two take
					// mColors[q+1], each multiplied by the concatenated colour, so the colour
					// blends along each segment.
					for(int q = 0; q < mNumberOfQuadsNeeded; ++q) {
						colors[(startingIndex+q)*4] = mColors[q] * mConcatenatedColor;
						colors[(startingIndex+q)*4+1] = mColors[q] * mConcatenatedColor;
						
						colors[(startingIndex+q)*4+2] = mColors[q+1] * mConcatenatedColor;
						colors[(startingIndex+q)*4+3] = mColors[q+1] * mConcatenatedColor;
						
					}
					
					
					renderLayer.HandleVertsChange();
					
				}
			}
			
			base.PopulateRenderLayer();
		}
		
		public void AddPoint(Vector2 p, Color c) {
			Points.Add(p);
			Colors.Add(c);
		}
	}
