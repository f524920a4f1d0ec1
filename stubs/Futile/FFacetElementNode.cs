// Stand-in for Futile's facet nodes (FFacetElementNode, FFacetType, FShader, FFacetRenderLayer): nodes drawn as quads of an atlas element in their stage's render layer; the vertex arrays are kept, nothing is drawn.
using UnityEngine;

/// <summary>
/// Facets are only counted here: on a depth update each node on stage takes the next run of facet
/// indices from its stage and grows the layer's vertex arrays to match, and joining or leaving a
/// stage tells the stage its facets changed.
/// </summary>
public class FFacetType
{
	public static readonly FFacetType Quad = new FFacetType("Quad", 4);

	public string Name;
	public int VertsPerFacet;

	public FFacetType(string name, int vertsPerFacet)
	{
		Name = name;
		VertsPerFacet = vertsPerFacet;
	}
}

public class FShader
{
	public static readonly FShader DefaultShader = new FShader("Normal");

	public string Name;

	public FShader(string name)
	{
		Name = name;
	}
}

public class FFacetRenderLayer
{
	public Vector3[] vertices = new Vector3[0];
	public Vector2[] uvs = new Vector2[0];
	public Color[] colors = new Color[0];
	public Vector4[] colors2 = new Vector4[0];
	public int VertsChangeCount;

	public void Clear()
	{
		vertices = new Vector3[0];
		uvs = new Vector2[0];
		colors = new Color[0];
		colors2 = new Vector4[0];
	}

	public void EnsureVertexCount(int count)
	{
		if (vertices.Length >= count)
		{
			return;
		}
		System.Array.Resize(ref vertices, count);
		System.Array.Resize(ref uvs, count);
		System.Array.Resize(ref colors, count);
		System.Array.Resize(ref colors2, count);
	}

	public void HandleVertsChange()
	{
		VertsChangeCount++;
	}
}

public class FFacetElementNode : FNode
{
	protected FAtlasElement mElement;
	protected FShader mShader;
	protected FFacetType mFacetType = FFacetType.Quad;
	protected int mNumberOfFacetsNeeded;
	protected int _firstFacetIndex = -1;
	protected FFacetRenderLayer _renderLayer;

	public FFacetElementNode() : base()
	{
	}

	public FFacetElementNode(string name) : base(name)
	{
	}

	protected void Init(FFacetType facetType, FAtlasElement element, int numberOfFacetsNeeded)
	{
		mFacetType = facetType;
		mElement = element;
		mNumberOfFacetsNeeded = numberOfFacetsNeeded;
		if (mShader == null)
		{
			mShader = FShader.DefaultShader;
		}
		HandleElementChanged();
	}

	protected virtual void HandleElementChanged()
	{
		if (mStage != null)
		{
			mStage.HandleFacetsChanged();
		}
	}

	// the node's facets follow those of the nodes below it in its stage's render layer
	protected void UpdateFacets()
	{
		if (!mOnStage || mStage == null)
		{
			_firstFacetIndex = -1;
			return;
		}
		_renderLayer = mStage.RenderLayer;
		_firstFacetIndex = mStage.NextFacetIndex;
		mStage.NextFacetIndex += mNumberOfFacetsNeeded;
		_renderLayer.EnsureVertexCount(mStage.NextFacetIndex * mFacetType.VertsPerFacet);
	}

	public override void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
	{
		if (shouldUpdateDepth)
		{
			UpdateFacets();
		}
	}

	public override void HandleAddedToStage()
	{
		bool wasOnStage = mOnStage;
		base.HandleAddedToStage();
		if (!wasOnStage && mStage != null)
		{
			mStage.HandleFacetsChanged();
		}
	}

	public override void HandleRemovedFromStage()
	{
		if (mOnStage && mStage != null)
		{
			mStage.HandleFacetsChanged();
		}
		base.HandleRemovedFromStage();
		_firstFacetIndex = -1;
	}
}
