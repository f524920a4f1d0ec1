// Stand-in for Futile's FStage: the root node of one tree of nodes; each redraw recomputes every node and numbers depths (higher is on top) and facets.
using UnityEngine;

public class FStage : FNode
{
	protected bool mFacetsChanged;

	public int NextNodeDepth;
	public int NextFacetIndex;
	public FFacetRenderLayer RenderLayer = new FFacetRenderLayer();

	public FStage(string name) : base(name)
	{
		mStage = this;
		mNeedSpecialMatrices = true;
		mInverseConcatenatedMatrix = new FMatrix();
		mScreenConcatenatedMatrix = new FMatrix();
		mScreenInverseConcatenatedMatrix = new FMatrix();
		if (Futile.Screen != null)
		{
			SetExtentsToScreen();
		}
	}

	// nodes were added, removed or reordered: the facets are handed out anew in the new order
	public void HandleFacetsChanged()
	{
		mFacetsChanged = true;
	}

	// The stage's own position, scale and rotation place it on the screen; its nodes' concatenated matrices are stage-local.
	// Every node is recomputed (a node's UpdateMatrix between redraws would otherwise leave its children's matrices behind).
	public override void Redraw(bool shouldForceDirty, bool shouldUpdateDepth)
	{
		if (mFacetsChanged)
		{
			mFacetsChanged = false;
			RenderLayer.Clear();
		}
		NextFacetIndex = 0;

		mMatrixIsDirty = false;
		mMatrix.SetScaleSkewRotateT(mPosition.x, mPosition.y, mScaleX, mScaleY, mSkewXTan, mSkewYTan, mRotationSin, mRotationCos);
		mScreenConcatenatedMatrix.CopyValues(mMatrix);
		mScreenInverseConcatenatedMatrix.InvertAndCopyValues(mMatrix);
		mAlphaIsDirty = false;
		mConcatenatedAlpha = mAlpha * mVisibleAlpha;
		mConcatenatedColor = mColor;

		for (int i = 0; i < mChildNodes.Count; i++)
		{
			mChildNodes[i].Redraw(true, shouldUpdateDepth);
		}
	}
}
