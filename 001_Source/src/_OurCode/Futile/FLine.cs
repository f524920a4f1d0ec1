/*
 * Draws a polyline as a strip of quads, one per segment between consecutive points, all textured
 * from the middle of a white-square atlas element so vertex colors alone tint them. Setting Points
 * or Colors, or calling Invalidate, marks the local vertices dirty, and each update signal
 * rebuilds them and tells the stage when the quad count changes. RedrawInternal marks the mesh
 * dirty on matrix or depth changes, and PopulateRenderLayer writes transformed positions, UVs,
 * tints and per-point colors into the render layer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FLineNode : FFacetElementNode
{
	protected float mLineWidth = 1;
	protected List<Vector2> mPoints = new List<Vector2>();
	protected List<Color> mColors = new List<Color>();
	
	protected List<Vector2> mLocalVertices = new List<Vector2>();
	
	protected bool mIsMeshDirty = true;
	protected bool mAreLocalVerticesDirty = true;

	protected FLineNode () : base ()
	{
	}
	
	public FLineNode (float lineWidth = 1) 
	{
		LineWidth = lineWidth;

		mElement = Futile.AtlasManager.GetElementWithName("WhiteSquare.png");	
		
		mShader = FShader.DefaultShader;

		// No quads are wanted until UpdateLocalVertices sees at least two points.
		mNumberOfFacetsNeeded = 0;
		HandleElementChanged();
		Init (FFacetType.Quad, mElement, 1);
	}
		
	public float LineWidth 
	{
		get { return mLineWidth; } 
		// A new width shows only after the next rebuild, which Points, Colors or Invalidate
		// trigger.
		set { mLineWidth = value; }
	}
	
	public List<Vector2> Points 
	{
		// Adding through the returned list, as AddPoint does, sets no dirty flag; call Invalidate
		// afterwards.
		get { return mPoints; } 
		set 
		{ 
			mPoints = value; 
			mAreLocalVerticesDirty = true; 
		}
	}

	public List<Color> Colors 
	{
		get { return mColors; } 
		set 
		{ 
			mColors = value; 
			mAreLocalVerticesDirty = true; 
		}
	}

	public override void Invalidate()
	{
		mAreLocalVerticesDirty = true; 	}
	
	public override void RedrawInternal (bool shouldForceDirty, bool shouldUpdateDepth,bool wasMatrixDirty, bool wasAlphaDirty)
	{
		if(shouldUpdateDepth) UpdateFacets();
		
		if(wasMatrixDirty || shouldForceDirty || shouldUpdateDepth)
		{
			mIsMeshDirty = true;
		}
		
		if(mIsMeshDirty) PopulateRenderLayer();		
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// Removing first keeps repeated stage entries from subscribing twice.
		Futile.Instance.SignalUpdate -= HandleUpdate;	
		Futile.Instance.SignalUpdate += HandleUpdate;
	}
	
	protected override void HandleUpdate()
	{
		base.HandleUpdate(); //don't remove

		if(mAreLocalVerticesDirty)
		{
			// Saved so a change in quad count can be reported to the stage.
			int oldFacetsNeeded = mNumberOfFacetsNeeded;
			UpdateLocalVertices();
			
			//update the stage draw orders if needed
			if(oldFacetsNeeded != mNumberOfFacetsNeeded && mStage != null) mStage.HandleFacetsChanged();
		}
	}
	
	protected virtual void UpdateLocalVertices () 
	{
		mAreLocalVerticesDirty = false;
		mIsMeshDirty = true;
		if (mPoints.Count < 2) 
		{
			mNumberOfFacetsNeeded = 0;
			return;
		}	
		
		mNumberOfFacetsNeeded = mPoints.Count - 1;
		mLocalVertices.Clear();

		// Perpendicular (-dy, dx) of the first segment; for (0,0) to (10,0) it is (0,1), so width
		// 2 starts at (0,-1) and (0,1).
		Vector2 normal = new Vector2(mPoints[0].y - mPoints[1].y, mPoints[1].x - mPoints[0].x);
		normal.Normalize();				
		float halfLineWidth = 0.5f * LineWidth;
		Vector2 nextNormal;

		for (int i = 0, j = 1; j < mPoints.Count; i++, j++) 
		{
			Vector2 normal2 = new Vector2(mPoints[i].y - mPoints[j].y, mPoints[j].x - mPoints[i].x);
			normal2.Normalize();
			
			if (j == mPoints.Count - 1) 
			{
				nextNormal = normal2;
			} 
			else 
			{
				Vector2 l1 = mPoints[j] - mPoints[i];
				l1.Normalize();
				Vector2 l2 = mPoints[j + 1] - mPoints[j];
				l2.Normalize();
				// Sum of unit directions; its perpendicular bisects the joint, and dividing by its
				// dot with this segment's normal keeps both edges half a width away, capped at 20
				// for sharp turns. For (0,0),(10,0),(10,10) with width 2 the joint normal becomes
				// (-1,1), giving corners (9,1) and (11,-1).
				Vector2 miter = l1 + l2;
				float miterlen = miter.magnitude;
				if (miterlen > FUtil.Epsilon) 
				{
					miter *= 1.0f / miterlen;
					nextNormal = new Vector2(-miter.y, miter.x);
					const float miterMin = 0.05f;
					const float miterMax = 20f;
					float miterdot = Vector2.Dot(nextNormal, normal2);
					float miterLimit;
					if (miterdot < miterMin) 
					{
						miterLimit = miterMax;
					} 
					else 
					{
						miterLimit = 1.0f / miterdot;
					}
					nextNormal *= miterLimit;
				} 
				else 
				{
					// The path doubles back, so the miter has no direction.
					nextNormal = new Vector2(-l1.y, l1.x);
				}
			}

			mLocalVertices.Add(mPoints[i] - halfLineWidth * normal);
			mLocalVertices.Add(mPoints[i] + halfLineWidth * normal);
			mLocalVertices.Add(mPoints[j] + halfLineWidth * nextNormal);
			mLocalVertices.Add(mPoints[j] - halfLineWidth * nextNormal);
			
			// The next quad starts from this joint, so neighbouring quads share an edge.
			normal = nextNormal;
		}
	}
	
	public override void PopulateRenderLayer ()
	{
		// An index of -1 means the stage has assigned no facets.
		if(mOnStage && _firstFacetIndex != -1)
		{
			mIsMeshDirty = false;
			
			Vector3[] vertices = _renderLayer.vertices;
			Vector2[] uvs = _renderLayer.uvs;
			
			Color[] colors = _renderLayer.colors;
			
			Vector4[] colors2 = _renderLayer.colors2;
            Vector4 concatTint = ConcatenatedAdditiveTintColor;
			
			Vector3[] globalVertices = new Vector3[mLocalVertices.Count];
			for(int c = 0; c < mLocalVertices.Count; c++)
			{
				mConcatenatedMatrix.ApplyVector3FromLocalVector2(ref globalVertices[c],mLocalVertices[c]);	
			}
			
			Vector2 midUV = 0.5f * (mElement.uvBottomLeft + mElement.uvTopRight);
			
			int firstIndex = _firstFacetIndex*4;
			int vcount = mNumberOfFacetsNeeded*4;
			
			// Skips writing when the vertex list is shorter than the quad count needs.
			if(vcount > mLocalVertices.Count)
			{
				return;
			}
			
			for(int q = 0; q < vcount; q++)
			{
				vertices[firstIndex] = globalVertices[q];
				uvs[firstIndex] = midUV;
				
                colors2[firstIndex] = concatTint;
				
				firstIndex++;
			}
			
			
			for(int c = 0; c < mNumberOfFacetsNeeded; c++)
			{
				// Start corners take point c's color and end corners point c+1's, so Colors needs
				// as many entries as Points.
				colors[(_firstFacetIndex + c)*4+0] = mColors[c] * mConcatenatedColor;
				colors[(_firstFacetIndex + c)*4+1] = mColors[c] * mConcatenatedColor;
				colors[(_firstFacetIndex + c)*4+2] = mColors[c+1] * mConcatenatedColor;
				colors[(_firstFacetIndex + c)*4+3] = mColors[c+1] * mConcatenatedColor;
			}			
			
			_renderLayer.HandleVertsChange();
		}
		
		base.PopulateRenderLayer();
	}
	
     public void AddPoint (Vector2 p, Color c) 
     {
         Points.Add(p);
         Colors.Add(c);
     }
}
