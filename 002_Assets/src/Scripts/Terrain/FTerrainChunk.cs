/*
 * Owns one square terrain chunk's GameObject. CreateTerrainChunk builds it with a mesh filter, a
 * renderer and a per-chunk material, fills the mesh from the world terrain's tile heights through
 * RebuildMesh, and hands the material to FTerrainTextureBuilder to render its texture. Dirty flags
 * let callers mark the mesh or texture for a later RebuildMesh or RebuildTexture.
 * mTextureRebuilding keeps a second texture build from starting before SetTextureBuildComplete is
 * called. Each mesh rebuild also rebuilds the bounds quadtree that IntersectRay uses for ray
 * picking, and DestroyTerrainChunk frees the mesh, render texture, material and GameObject.
 */
using UnityEngine;

public class FTerrainChunk
{
	/// <summary>
	/// Chunk coordinates stay at -1 until CreateTerrainChunk assigns real ones.
	/// </summary>
	public FTerrainChunk()
	{
		X = -1;
		Z = -1;
		mMeshDirty = false;
		mTextureDirty = false;
		mTextureRebuilding = false;
	}

	public int X { get; set; }
	public int Z { get; set; }

	public void SetMeshDirty(bool dirty) 	
	{ 
		mMeshDirty = dirty; 
	}
	
	public bool IsMeshDirty() 	
	{ 
		return mMeshDirty; 
	}

	public void SetTextureDirty(bool dirty) 	
	{ 
		mTextureDirty = dirty; 
	}
	
	public bool IsTextureDirty()	
	{ 
		return mTextureDirty; 
	}

    /// <summary>
    /// True only when the material's main texture is exactly a RenderTexture whose GPU resource is
    /// not created. A missing renderer, material or texture, or any other texture type, reports
    /// false. Needs CreateTerrainChunk to have run, since mGameObject is read without a null check.
    /// </summary>
    public bool IsTextureLost()
    {
        MeshRenderer chunkRenderer = mGameObject.GetComponent(typeof(MeshRenderer)) as MeshRenderer;
        if (chunkRenderer == null)
        {
            return false;
        }

        Material material = chunkRenderer.sharedMaterial;
        if (material == null)
        {
            return false;
        }

        if (material.mainTexture == null)
        {
            return false;
        }
        
        if (material.mainTexture.GetType() != typeof(RenderTexture))
        {
            return false;
        }
        
        bool isCreated = (material.mainTexture as RenderTexture).IsCreated();

        return !isCreated;
    }

	public bool IsTextureRebuilding() 		
	{ 
		return mTextureRebuilding; 
	}

	public void SetTextureBuildComplete()	
	{ 
		mTextureRebuilding = false; 
	}

	public bool CreateTerrainChunk(FTerrain parentTerrain, GameObject terrainGameObject, int x, int z)
	{
		X = x;
		Z = z;

		mGameObject = new GameObject("TerrainChunk (" + X.ToString() + "," + Z.ToString() + ")", new System.Type[] { typeof(MeshFilter), typeof(MeshRenderer) } );
		mGameObject.transform.parent = terrainGameObject.transform;
		mGameObject.layer = FTerrain.cTerrainLayerIndex;

		Mesh	terrainMesh		= new Mesh();
		
		// The mesh must be on the filter before RebuildMesh runs, because RebuildMesh reads it
		// back from the filter and returns without building if none is there.
		MeshFilter chunkFilter = mGameObject.GetComponent(typeof(MeshFilter)) as MeshFilter;
		if (chunkFilter != null)
		{
			chunkFilter.sharedMesh = terrainMesh;
		}
		
		RebuildMesh();

		// Each chunk gets its own material instance, which DestroyTerrainChunk destroys along with
		// its main render texture.
		Material chunkMaterial = new Material(Shader.Find("DordeLin/IXTENORTerrain"));
		
		chunkMaterial.color	= Color.white;
		
		MeshRenderer chunkRenderer = mGameObject.GetComponent(typeof(MeshRenderer)) as MeshRenderer;
		if (chunkRenderer != null)
		{
			chunkRenderer.sharedMaterial = chunkMaterial;
			chunkRenderer.receiveShadows = true;
			chunkRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		}
		
		// Set before the builder starts so that RebuildTexture will not start a second build; it
		// stays true until SetTextureBuildComplete is called.
		mTextureRebuilding = true;
		FTerrainTextureBuilder.SetupTextureBuilding(parentTerrain, X, Z, chunkMaterial, this);

		return true;
	}
	
	public void RebuildMesh()
	{
		// Cleared first, so the flag is reset even when there is no mesh to fill. Heights come
		// from FApp.World.Terrain, not from the terrain passed to CreateTerrainChunk.
		mMeshDirty = false;

		Mesh	terrainMesh		= null;
		
		MeshFilter chunkFilter = mGameObject.GetComponent(typeof(MeshFilter)) as MeshFilter;
		if (chunkFilter != null)
		{
			terrainMesh = chunkFilter.sharedMesh;
		}

		if (terrainMesh == null)
		{
			return;
		}
		
		Vector3 chunkPos = new Vector3(X * FTerrain.cTerrainChunkSize.x, 0.0f, Z * FTerrain.cTerrainChunkSize.z);
		
		float	uSize 			= FTerrain.cTerrainChunkSize.x / FTerrain.cTerrainNumTilesPerChunkX;
		float	vSize 			= FTerrain.cTerrainChunkSize.z / FTerrain.cTerrainNumTilesPerChunkZ;
		
		// These counts only match the loops below when a chunk is 16 × 16 tiles: 17 × 17 = 289
		// vertices, and 16 × 16 tiles × 2 triangles × 3 = 1536 indices. The UV divisor of 16 and
		// row stride of 17 below rest on the same size.
		int		vertexCount 	= 289;
		int		indexCount 		= 1536;
		
		float	xyDistance		= 2.0f;
		float	xNormalScale	= xyDistance / (FTerrain.cTerrainTileSize.x * 2.0f);
		float	zNormalScale	= xyDistance / (FTerrain.cTerrainTileSize.z * 2.0f);
		
		FTerrain	terrain		= FApp.World.Terrain;
		
		float terrainWidth	= terrain.SizeX * FTerrain.cTerrainTileSize.x;
		float terrainDepth	= terrain.SizeZ * FTerrain.cTerrainTileSize.z;
		
		Vector3[]	terrainVertices		= new Vector3[vertexCount];
		Vector3[]	terrainNormals		= new Vector3[vertexCount];
		Vector2[]	terrainUV			= new Vector2[vertexCount];
		Color[]		terrainColors		= new Color[vertexCount];
	
		int i = 0;
		for (int z = 0; z <= FTerrain.cTerrainNumTilesPerChunkZ; z++)
		{
			for (int x = 0; x <= FTerrain.cTerrainNumTilesPerChunkX; x++)
			{
				// Global tile indices, so neighbouring chunks read the same heights for their
				// shared edge vertices and the seams line up.
				int xTile = (X * FTerrain.cTerrainNumTilesPerChunkX) + x;
				int zTile = (Z * FTerrain.cTerrainNumTilesPerChunkZ) + z;
					
				float height = terrain.GetTileHeight(xTile, zTile);

				terrainVertices[i].x	= chunkPos.x + (uSize * x);
				terrainVertices[i].y	= height;
				terrainVertices[i].z	= chunkPos.z + (vSize * z);
				
				float leftHeight 		= terrain.GetTileHeight(xTile - 1, zTile);
				float rightHeight 		= terrain.GetTileHeight(xTile + 1, zTile);
				float upHeight 			= terrain.GetTileHeight(xTile, zTile + 1);
				float downHeight 		= terrain.GetTileHeight(xTile, zTile - 1);
				
				// Central-difference normal. With a tile size of 1 both scales are 1, so left 3,
				// right 1 and equal up and down give (2, 1, 0), which normalises to about (0.89,
				// 0.45, 0).
				Vector3 normal			= new Vector3(((leftHeight - rightHeight) * xNormalScale), 1.0f, ((downHeight - upHeight) * zNormalScale));
				normal.Normalize();
			
				terrainNormals[i]		= normal;
			
				terrainUV[i].x			= x / 16.0f;
				terrainUV[i].y			= z / 16.0f;

				// Distance from the vertex to the nearest terrain edge, divided by 3 and clamped.
				// A vertex 1.5 units from an edge gets grey 0.5, any vertex 3 or more units in is
				// white, and a negative distance clamps to black.
				float normDist = Mathf.Min(terrainVertices[i].x, terrainVertices[i].z, terrainWidth - terrainVertices[i].x, terrainDepth - terrainVertices[i].z);
				normDist = Mathf.Clamp(normDist * 1.0f / 3.0f, 0.0f, 1.0f);
				
				terrainColors[i] = new Color(normDist, normDist, normDist, 1.0f);
				
				i++;
			}
		}
		
		terrainMesh.vertices 	= terrainVertices;
		terrainMesh.normals 	= terrainNormals;
		terrainMesh.uv 			= terrainUV;
		terrainMesh.colors		= terrainColors;
		

		int[] terrainIndices 	= new int[indexCount];
		int	index				= 0;
		
		for (int y = 0; y < FTerrain.cTerrainNumTilesPerChunkZ; y++)
		{
			for (int x	= 0; x < FTerrain.cTerrainNumTilesPerChunkX; x++)
			{
				// Vertices are stored row by row with 17 per row. Each tile becomes two triangles
				// that share the br–tl diagonal, the same split FTerrainChunkBoundQuadNode uses
				// for its ray tests.
				int	bl = x + (y * 17);
				int	br = bl + 1;
				int	tl = bl + FTerrain.cTerrainNumTilesPerChunkX + 1;
				int	tr = tl + 1;
				
				terrainIndices[index + 0] = bl;
				terrainIndices[index + 1] = tl;
				terrainIndices[index + 2] = br;
				terrainIndices[index + 3] = br;
				terrainIndices[index + 4] = tl;
				terrainIndices[index + 5] = tr;
				
				index += 6;
			}
		}
		terrainMesh.SetTriangles(terrainIndices, 0);
		
		// The vertices have moved, so the bounds are recomputed to match the new heights.
		terrainMesh.RecalculateBounds();
		
		BuildBoundsQuadTree();
	}

    public void RebuildTexture()
    {
        // While a build is running, mTextureDirty is left set, so a later call can pick up the
        // change after SetTextureBuildComplete.
        if (mTextureRebuilding)
        {
            return;
        }

        mTextureDirty = false;

        if (FApp.World == null)
        {
            return;
        }

        if (FApp.World.Terrain == null)
        {
            return;
        }

        MeshRenderer chunkRenderer = mGameObject.GetComponent(typeof(MeshRenderer)) as MeshRenderer;
        if (chunkRenderer == null)
        {
            return;
        }

        Material material = chunkRenderer.sharedMaterial;
        if (material == null)
        {
            return;
        }

        mTextureRebuilding = true;
        FTerrainTextureBuilder.SetupTextureBuilding(FApp.World.Terrain, X, Z, material, this);
    }

	/// <summary>
	/// Builds a new flat two-triangle quad over this chunk's footprint at the given height, with no
	/// normals or UVs.
	/// </summary>
	public Mesh BuildSimpleCollisionMesh(float chunkHeight)
	{
		Mesh	collisionMesh = new Mesh();

		Vector3 chunkPos = new Vector3(X * FTerrain.cTerrainChunkSize.x, 0.0f, Z * FTerrain.cTerrainChunkSize.z);
		
		Vector3[] vertices = new Vector3[4];

		vertices[0] = new Vector3(chunkPos.x, chunkHeight, chunkPos.z);
		vertices[1] = new Vector3(chunkPos.x + FTerrain.cTerrainChunkSize.x, chunkHeight, chunkPos.z);
		vertices[2] = new Vector3(chunkPos.x, chunkHeight, chunkPos.z + FTerrain.cTerrainChunkSize.z);
		vertices[3] = new Vector3(chunkPos.x + FTerrain.cTerrainChunkSize.x, chunkHeight, chunkPos.z + FTerrain.cTerrainChunkSize.z);

		collisionMesh.vertices = vertices;

		int[] indices 	= new int[6];
		indices[0] 		= 0;
		indices[1] 		= 2;
		indices[2] 		= 1;

		indices[3] 		= 1;
		indices[4] 		= 2;
		indices[5] 		= 3;

		collisionMesh.SetTriangles(indices, 0);

		return collisionMesh;
	}
	
	public void DestroyTerrainChunk()
	{
		// A second call does nothing, because mGameObject is cleared at the end.
		if (mGameObject != null)
		{
			MeshFilter meshFilter = mGameObject.GetComponent(typeof(MeshFilter)) as MeshFilter;
			if (meshFilter != null)
			{
				if (meshFilter.sharedMesh != null)
				{
					Object.Destroy(meshFilter.sharedMesh);
					meshFilter.sharedMesh = null;
				}
			}
			
			MeshRenderer chunkRenderer = mGameObject.GetComponent(typeof(MeshRenderer)) as MeshRenderer;
			if (chunkRenderer != null)
			{
				// The render texture is released from the GPU before it is destroyed.
				RenderTexture texture = chunkRenderer.sharedMaterial.mainTexture as RenderTexture;
				if (texture != null)
				{
		            texture.DiscardContents();
		            texture.Release();
		            Object.Destroy(texture);
				}

				Object.Destroy(chunkRenderer.sharedMaterial);
				chunkRenderer.sharedMaterial = null;
			}
			
			Object.Destroy(mGameObject);
			mGameObject = null;
		}
	}

	public bool IntersectRay(Ray ray, out float isectDist)
	{
		// Stays -1 when there is no quadtree; the quadtree is only built by RebuildMesh.
		isectDist = -1;
		if (mBoundsQuadTree != null)
		{
			return mBoundsQuadTree.IntersectRay(ray, out isectDist);
		}

		return false;
	}

	public void BuildBoundsQuadTree()
	{
		// The root node starts at this chunk's first tile index and spans the chunk's world width
		// in x, rounded down.
		mBoundsQuadTree = new FTerrainChunkBoundQuadNode(X * FTerrain.cTerrainNumTilesPerChunkX, Z * FTerrain.cTerrainNumTilesPerChunkZ, Mathf.FloorToInt(FTerrain.cTerrainChunkSize.x), null);
	}

	protected GameObject				mGameObject;
	
	protected bool						mMeshDirty;

	protected bool						mTextureDirty;
	protected bool						mTextureRebuilding;

	protected FTerrainChunkBoundQuadNode	mBoundsQuadTree;
}
