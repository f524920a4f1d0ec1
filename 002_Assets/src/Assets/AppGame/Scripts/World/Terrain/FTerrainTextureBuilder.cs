/*
 * Renders a terrain chunk's blended ground texture once into a 512x512 render texture and gives it
 * to the chunk's material. SetupTextureBuilding first collects the type IDs of the chunk's tiles
 * plus a one-tile border. If only one ID is found, it puts that type's sprite on the material.
 * Otherwise it creates a temporary object holding an orthographic camera and this component,
 * builds a mesh with one submesh per type, and renders it at once. The camera callbacks swap the
 * mesh's layer around that render, hand the result to the material, free the mesh and its
 * materials, and mark the chunk done.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

//! FTerrainTextureBuilder is a utility class for building up and rendering texture-based terrain chunks.
public class FTerrainTextureBuilder : MonoBehaviour
{
	// ---- Static

	public static int cTextureBuilderLayer = 27;			// Arbitrary; probably change
	/// <summary>
	/// Builder objects sit on this layer outside their own render, and the builder cameras' culling
	/// mask leaves it out.
	/// </summary>
	public static int cTextureBuilderLayerDisabled = 28;	// Arbitrary; probably change
	/// <summary>
	/// Side length in pixels of the square render texture. With 32-unit quads and a 16-tile chunk
	/// edge, the mesh spans exactly this many units.
	/// </summary>
	private const int cTextureWidth = 512;
	private const int cTextureHeight = 512;
	private const string cBlendShaderName = "DordeLin/IXTENORTerrainTextureBlend";

	/// <summary>
	/// Counts the chunks since the last StartTextureCreation call that needed a rendered blend
	/// texture rather than a single sprite.
	/// </summary>
	protected static int mNumTexturesGenerated;

	// ---- Protected data

	protected GameObject mGameObject;
	protected Camera mCamera;
	/// <summary>
	/// Render target handed to mMaterial in OnPostRender. The field is cleared afterwards, leaving
	/// the texture with the material.
	/// </summary>
	protected RenderTexture mRenderTexture;
	/// <summary>
	/// Chunk material that receives the finished texture.
	/// </summary>
	protected Material mMaterial;
	protected FTerrainChunk mTerrainChunk;
	/// <summary>
	/// Frames to wait before the layer swap and hand-off run. SetupTextureBuilding sets it to 0 so
	/// that the immediate render does the work.
	/// </summary>
	protected int mDelayNumFrames;
	/// <summary>
	/// 18x18 grid of type IDs, stored row by row, covering the chunk's tiles plus a one-tile
	/// border. -1 marks tiles outside the map.
	/// </summary>
	protected int[] mTileTerrainTypes;
	/// <summary>
	/// Distinct IDs from mTileTerrainTypes in ascending order. Each entry gets one submesh and one
	/// material.
	/// </summary>
	protected List<int> mUniqueTerrainTypes;

	/// <summary>
	/// Resets the generated-texture counter before a batch of SetupTextureBuilding calls.
	/// </summary>
	public static void StartTextureCreation()
	{
		mNumTexturesGenerated = 0;
	}

	/// <summary>
	/// Returns false when inputs are missing or no usable type or texture is found, and true once
	/// the material has a texture or a builder has rendered. Both branches finish within this call,
	/// because RenderImmediate triggers the camera callbacks that complete the hand-off.
	/// </summary>
	public static bool SetupTextureBuilding(FTerrain terrain, int chunkX, int chunkZ, Material material, FTerrainChunk terrainChunk)
	{
		// Error check
		if (terrain == null || material == null)
		{
			return false;
		}

		// Determine which tile types are used in this chunk
		int[] tileTerrainTypes = null;
		List<int> uniqueTerrainTypes = null;
		BuildTileTerrainTypesArray(terrain, chunkX, chunkZ, out tileTerrainTypes, out uniqueTerrainTypes);

		// If every tile, including the border, is off the map, the list is empty and there is
		// nothing to draw.
		if (tileTerrainTypes == null || uniqueTerrainTypes == null || uniqueTerrainTypes.Count == 0)
		{
			return false;
		}

		// If only one type used, assign it to the material and be done with it
		if (uniqueTerrainTypes.Count == 1)
		{
			FTerrainType terrainType = FApp.TerrainTypeManager.GetType(uniqueTerrainTypes[0]);
			if (terrainType == null)
			{
				terrainType = FApp.TerrainTypeManager.GetDefaultType(); // Use default terrain type if this is an unrecognized terrain type ID (possibly loading an old map after making some deletions)
			}
			if (terrainType == null)
			{
				return false;
			}

			string tileSprite = terrainType.GetSprite(0, 0);
			if (string.IsNullOrEmpty(tileSprite))
			{
				return false;
			}

			Texture tileTexture = Resources.Load(tileSprite, typeof(Texture)) as Texture;;
			if (tileTexture == null)
			{
				return false;
			}

			// Only a RenderTexture is destroyed, since those are the ones this builder makes per
			// chunk. A texture from Resources.Load is left alone.
			if (material.mainTexture != null)
			{
				if (material.mainTexture.GetType() == typeof(RenderTexture))
				{
					Destroy(material.mainTexture);
				}
			}
			material.mainTexture = tileTexture;

			if (terrainChunk != null)
			{
				terrainChunk.SetTextureBuildComplete();
			}

			return true;
		}
		else
		{
			++mNumTexturesGenerated;
		}

		// Create game object to hold this chunk
		GameObject chunkGameObject = new GameObject("TerrainTextureBuilder(" + chunkX.ToString() + "," + chunkZ.ToString() + ")");
		// Starts on the disabled layer so no builder camera sees it until its own OnPreCull.
		chunkGameObject.layer = cTextureBuilderLayerDisabled;

		// Create child object to contain the camera
		GameObject cameraGameObject = new GameObject();
		cameraGameObject.layer = cTextureBuilderLayerDisabled;
		cameraGameObject.transform.parent = chunkGameObject.transform;

		// Add camera
		Camera cam = cameraGameObject.AddComponent<Camera>();
		cam.name = "TerrainTextureBuilderCamera";
		cam.clearFlags = CameraClearFlags.SolidColor;
		cam.backgroundColor = Color.black;
		cam.depth = 50;
		// The clip range from -100 to 500 around the camera at z -10 covers the flat mesh at z 0.
		cam.nearClipPlane = -100;
		cam.farClipPlane = 500;
		cam.rect = new Rect(0f, 0f, 1f, 1f);
		cam.aspect = 1f;
		cam.orthographic = true;
		// This next line is important for rendering at 512x512 exactly.
		cam.orthographicSize = 256f;

		// We need to ensure that we're rendering exactly centered over the terrain, no matter how big it is
		Vector3 cameraPosition = new Vector3(0f, 0f, -10f);
		if (Futile.IsOpenGL == false)
		{
			// Half a unit is half a pixel at this scale.
			cameraPosition.x += 0.5f;	// Needed for Direct3D only.
			cameraPosition.y += 0.5f;	// Needed for Direct3D only.
		}
		// CalculateMeshStartOffset ignores the chunk coordinates, so every builder's camera and
		// mesh sit at the same world position.
		cameraPosition += CalculateMeshStartOffset(chunkX, chunkZ);
		cam.transform.position = cameraPosition;

		// Set camera to render to RenderTexture
		RenderTexture renderTexture = new RenderTexture(cTextureWidth, cTextureWidth, 0, RenderTextureFormat.ARGB32);
		renderTexture.filterMode = FilterMode.Bilinear;
		renderTexture.wrapMode = TextureWrapMode.Clamp;
		renderTexture.useMipMap = true;
		cam.targetTexture = renderTexture;

		// Set the culling mask so we only see the terrain (and not anything else that's in the world)
		cam.cullingMask = (1 << cTextureBuilderLayer);

		// Allow camera to render
		cam.enabled = true;

		// Create TerrainTextureBuilder component
		FTerrainTextureBuilder builderComponent = cameraGameObject.AddComponent<FTerrainTextureBuilder>();
		builderComponent.mGameObject = chunkGameObject;
		builderComponent.mMaterial = material;
		builderComponent.mTerrainChunk = terrainChunk;
		builderComponent.mCamera = cam;
		builderComponent.mTileTerrainTypes = tileTerrainTypes;
		builderComponent.mUniqueTerrainTypes = uniqueTerrainTypes;
		// A zero delay lets OnPreCull and OnPostRender act on the very first render.
		builderComponent.mDelayNumFrames = 0;
		builderComponent.mRenderTexture = renderTexture;

		// Build the mesh and create the new textures
		builderComponent.CreateMesh(chunkX, chunkZ);

		// Render it now, so we get the unalterned results
		builderComponent.RenderImmediate();
		return true;
	}

	/// <summary>
	/// Looks up a type ID in mTileTerrainTypes by chunk-local tile coordinates, where -1 and the
	/// tiles-per-chunk count address the border ring. Coordinates beyond the border are clamped
	/// onto it, and -1 is returned when no grid is stored.
	/// </summary>
	protected int GetTileTerrainType(int tileX, int tileZ)
	{
		// Validate/Clamp x/z range
		if (tileX < -1)
			tileX = -1;
		if (tileX > FTerrain.cTerrainNumTilesPerChunkX)
			tileX = FTerrain.cTerrainNumTilesPerChunkX;
		if (tileZ < -1)
			tileZ = -1;
		if (tileZ > FTerrain.cTerrainNumTilesPerChunkZ)
			tileZ = FTerrain.cTerrainNumTilesPerChunkZ;

		// Example: tile (0,0) maps to 19, (-1,-1) maps to 0, and (16,16) maps to 323, the last
		// entry when a chunk has 16 tiles per side. The stride 18 only fits that size.
		int index = (tileZ + 1) * 18 + (tileX + 1);

		if (mTileTerrainTypes != null)
		{
			if (index >= 0 && index < mTileTerrainTypes.Length)
			{
				return mTileTerrainTypes[index];
			}
		}

		return -1;
	}

	// ---- Protected methods

	protected static void BuildTileTerrainTypesArray(FTerrain terrain, int chunkX, int chunkZ, out int[] tileTerrainTypes, out List<int> uniqueTerrainTypes)
	{
		// 18 per side is one border tile on each side of a 16-tile chunk edge, so this value must
		// change together with the chunk size.
		int terrainTypesArrayLen = 18 * 18;
		tileTerrainTypes = new int[terrainTypesArrayLen];
		uniqueTerrainTypes = new List<int>();

		if (terrain == null)
		{
			for (int i = 0; i < terrainTypesArrayLen; ++i)
				tileTerrainTypes[i] = -1;
		}

		// Compute x/z terrain tile offsets
		int xstart = chunkX * FTerrain.cTerrainNumTilesPerChunkX;
		int zstart = chunkZ * FTerrain.cTerrainNumTilesPerChunkZ;

		int tileCounter = 0;
		// Fills rows from z -1 up to and including the tile count, matching the index formula in
		// GetTileTerrainType.
		for (int rCount = -1; rCount <= FTerrain.cTerrainNumTilesPerChunkZ; ++rCount)
		{
			for (int lCount = -1; lCount <= FTerrain.cTerrainNumTilesPerChunkX; ++lCount)
			{
				// Build tilemap type index
				int xtile = xstart + lCount;
				int ztile = zstart + rCount;
				FTerrainType terrainType = null;
				// Tiles outside the terrain, such as the border of an edge chunk, get -1.
				if (xtile >= 0 && xtile < terrain.GetNumChunksX() * FTerrain.cTerrainNumTilesPerChunkX &&
					ztile >= 0 && ztile < terrain.GetNumChunksZ() * FTerrain.cTerrainNumTilesPerChunkZ)
				{
					terrainType = terrain.GetTileTerrainType(xstart + lCount, zstart + rCount);
				}
				if (terrainType != null)
				{
					tileTerrainTypes[tileCounter] = terrainType.ID;
				}
				else
				{
					tileTerrainTypes[tileCounter] = -1;
				}

				++tileCounter;
			}
		}

		// Builds a sorted, duplicate-free list by insertion. Example: IDs 3, 1, 3, 2 give [3],
		// then [1,3], then no change, then 2 stops before 3 at index 1, giving [1,2,3].
		for (int i = 0; i < tileTerrainTypes.Length; ++i)
		{
			int curTerrainType = tileTerrainTypes[i];
			// Tiles off the map add no layer.
			if (curTerrainType == -1)
				continue;

			int insertIndex = 0;

			for (int j = 0; j < uniqueTerrainTypes.Count; ++j)
			{
				if (uniqueTerrainTypes[j] == curTerrainType)
				{
					// -1 flags a duplicate so that nothing is inserted.
					insertIndex = -1;
					break;
				}

				if (curTerrainType < uniqueTerrainTypes[j])
					break;

				insertIndex++;
			}

			if (insertIndex != -1)
			{
				uniqueTerrainTypes.Insert(insertIndex, curTerrainType);
			}
		}
	}

	/// <summary>
	/// Builds one quad grid per unique type, all sharing one vertex array. Submesh i starts at
	/// vertex i*N*4, where N is the tiles per chunk, and has its own material.
	/// </summary>
	protected void CreateMesh(int chunkX, int chunkZ)
	{
		Mesh chunkMesh = new Mesh();

		MeshFilter meshFilter = mGameObject.AddComponent<MeshFilter>();
		if (meshFilter != null)
		{
			meshFilter.sharedMesh = chunkMesh;
		}

		MeshRenderer meshRenderer = mGameObject.AddComponent<MeshRenderer>();
		meshRenderer.receiveShadows = false;
		meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

		// This builds quads on the grid, and assigns texture coordinates to those quads to create a terrain texture
		int numCellsInChunk = FTerrain.cTerrainNumTilesPerChunkX * FTerrain.cTerrainNumTilesPerChunkZ;
		int numIndicesInSubMesh = numCellsInChunk * 6;
		int numVerticesInSubMesh = numCellsInChunk * 4;
		// Example: 16x16 tiles and three types give 256 cells, 1024 vertices per submesh, 3072
		// vertices in total, and 1536 indices per submesh.
		int numVertices = numVerticesInSubMesh * mUniqueTerrainTypes.Count;

		// Create arrays to hold mesh info (vertices, tex coords, and indices)
		Vector3[] vertices = new Vector3[numVertices];
		Vector2[] texCoords = new Vector2[numVertices];
		Vector2[] texCoords2 = new Vector2[numVertices];

		int[][] indicesList = new int[mUniqueTerrainTypes.Count][];
		Material[] materials = new Material[mUniqueTerrainTypes.Count];

		// Create a sub-mesh for each terrain type
		for (int chunkType = 0; chunkType < mUniqueTerrainTypes.Count; ++chunkType)
		{
			// Create this chunk type's indices array
			int[] subMeshIndices = new int[numIndicesInSubMesh];

			// Determine terrain type
			int terrainType = mUniqueTerrainTypes[chunkType];

			// Build submesh, tex coords, and material for this grouping of terrain types
			Material subMeshMaterial = null;
			// Writes this type's block of vertices and UVs into the shared arrays and fills
			// subMeshIndices.
			CreateTextureLayerSubMesh(chunkType, terrainType, chunkX, chunkZ, ref vertices, ref subMeshIndices, ref texCoords, ref texCoords2, out subMeshMaterial);

			indicesList[chunkType] = subMeshIndices;
			materials[chunkType] = subMeshMaterial;
		}

		// Assign arrays to mesh
		chunkMesh.vertices = vertices;
		chunkMesh.uv = texCoords;
		chunkMesh.uv2 = texCoords2;

		// Assign submeshes to mesh
		chunkMesh.subMeshCount = mUniqueTerrainTypes.Count;
		for (int chunkType = 0; chunkType < mUniqueTerrainTypes.Count; ++chunkType)
		{
			chunkMesh.SetTriangles(indicesList[chunkType], chunkType);
		}

		// Assign materials to mesh renderer
		if (meshRenderer != null)
		{
			// Material i draws submesh i.
			meshRenderer.sharedMaterials = materials;
		}
	}

	/// <summary>
	/// Lays out 32-unit quads for every tile of the chunk in this layer's vertex block. uv steps
	/// across the layer texture in 1/16 increments, and uv2 picks a blend mask from the atlas. A
	/// tile of this layer gets the full mask and a tile of a higher ID gets none. A lower ID,
	/// including -1, gets a mask from DetermineTextureMaskAndRotation, so this layer spills over
	/// its edges.
	/// </summary>
	protected void CreateTextureLayerSubMesh(int subMeshIndex, int terrainTypeID, int chunkX, int chunkZ, ref Vector3[] vertices, ref int[] indices, ref Vector2[] texCoords, ref Vector2[] texCoords2, out Material material)
	{
		material = null;
		Texture maskTexture = null;

		// Compute mesh start offset
		Vector3 meshStartOffset = new Vector3(-256f, -256f, 0f);
		meshStartOffset += CalculateMeshStartOffset(chunkX, chunkZ);

		float quadSizeX = 32f;
		float quadSizeZ = 32f;
		float quadTexCoordSizeX = (1f / 16);
		float quadTexCoordSizeZ = (1f / 16);

		int subMeshStartVert = subMeshIndex * (FTerrain.cTerrainNumTilesPerChunkX * FTerrain.cTerrainNumTilesPerChunkZ * 4);
		int arrayIndex = 0;

		// Go through all quads in the grid and calculate verts, tex coords, etc.
		for (int rowCount = 0; rowCount < FTerrain.cTerrainNumTilesPerChunkZ; ++rowCount)
		{
			for (int columnCount = 0; columnCount < FTerrain.cTerrainNumTilesPerChunkX; ++columnCount)
			{
				// Calculate verts
				float currX = meshStartOffset.x + (quadSizeX * columnCount);
				float currY = meshStartOffset.y + (quadSizeZ * rowCount);
				float currZ = meshStartOffset.z;

				float currTexX = quadTexCoordSizeX * columnCount;
				float currTexY = quadTexCoordSizeZ * rowCount;

				// Vertex order per quad is bottom-left, bottom-right, top-left, top-right, and the
				// rotation cases and indices below rely on it. Calling Set on an array element
				// changes the stored struct in place.
				vertices[subMeshStartVert].Set(currX, currY, currZ);
				vertices[subMeshStartVert + 1].Set(currX + quadSizeX, currY, currZ);
				vertices[subMeshStartVert + 2].Set(currX, currY + quadSizeZ, currZ);
				vertices[subMeshStartVert + 3].Set(currX + quadSizeX, currY + quadSizeZ, currZ);
				
				texCoords[subMeshStartVert].Set(currTexX, currTexY);
				texCoords[subMeshStartVert + 1].Set(currTexX + quadTexCoordSizeX, currTexY);
				texCoords[subMeshStartVert + 2].Set(currTexX, currTexY + quadTexCoordSizeZ);
				texCoords[subMeshStartVert + 3].Set(currTexX + quadTexCoordSizeX, currTexY + quadTexCoordSizeZ);

				// Determine blend mask to use for this quad
				int curTileTerrainType = GetTileTerrainType(columnCount, rowCount);
				TerrainTextureBlendMasks atlasElementType = TerrainTextureBlendMasks.MaskNone;
				int rotation = 0;
				bool flipped = false;
				if (curTileTerrainType == terrainTypeID)
				{
					atlasElementType = TerrainTextureBlendMasks.MaskAll;
					rotation = 0;
				}
				else if (curTileTerrainType > terrainTypeID)
				{
					atlasElementType = TerrainTextureBlendMasks.MaskNone;
					rotation = 0;
				}
				else
				{
					DetermineTextureMaskAndRotation(terrainTypeID, columnCount, rowCount, out atlasElementType, out rotation, out flipped);
				}

				// Passes world tile coordinates and both type IDs; the returned name is looked up
				// in the atlas.
				string maskNames = FApp.TerrainTypeManager.ChooseTerrainTextureBlendMask(atlasElementType, chunkX * FTerrain.cTerrainNumTilesPerChunkX + columnCount, chunkZ * FTerrain.cTerrainNumTilesPerChunkZ + rowCount, terrainTypeID, curTileTerrainType);

				// Get UVs from atlas element
				FAtlasElement atlasElement = Futile.AtlasManager.GetElementWithName(maskNames, false);
				// When no element is found, this quad's uv2 stays at zero and maskTexture keeps
				// its last value.
				if (atlasElement != null && atlasElement.Atlas != null)
				{
					// The material gets the atlas of the last quad whose element was found, so one
					// layer's masks are expected to share an atlas.
					maskTexture = atlasElement.Atlas.Texture;

					Vector2 tempaTexCoords2 = atlasElement.uvBottomLeft;
					Vector2 tempbTexCoords2 = atlasElement.uvBottomRight;
					Vector2 tempcTexCoords2 = atlasElement.uvTopLeft;
					Vector2 tempdTexCoords2 = atlasElement.uvTopRight;

					// Flip x if necessary
					if (flipped)
					{
						Vector2 swapHolder = tempaTexCoords2;
						tempaTexCoords2 = tempcTexCoords2;
						tempcTexCoords2 = swapHolder;
						swapHolder = tempbTexCoords2;
						tempbTexCoords2 = tempdTexCoords2;
						tempdTexCoords2 = swapHolder;
					}

					if (rotation == 0)
					{
						texCoords2[subMeshStartVert] = tempaTexCoords2;
						texCoords2[subMeshStartVert + 1] = tempbTexCoords2;
						texCoords2[subMeshStartVert + 2] = tempcTexCoords2;
						texCoords2[subMeshStartVert + 3] = tempdTexCoords2;
					}
					else if (rotation == 1)
					{
						// 90 degree rotation
						texCoords2[subMeshStartVert] = tempbTexCoords2;
						texCoords2[subMeshStartVert + 1] = tempdTexCoords2;
						texCoords2[subMeshStartVert + 2] = tempaTexCoords2;
						texCoords2[subMeshStartVert + 3] = tempcTexCoords2;
					}
					else if (rotation == 2)
					{
						// 180 degree rotation
						texCoords2[subMeshStartVert] = tempdTexCoords2;
						texCoords2[subMeshStartVert + 1] = tempcTexCoords2;
						texCoords2[subMeshStartVert + 2] = tempbTexCoords2;
						texCoords2[subMeshStartVert + 3] = tempaTexCoords2;
					}
					else
					{
						// 270 degree rotation
						texCoords2[subMeshStartVert] = tempcTexCoords2;
						texCoords2[subMeshStartVert + 1] = tempaTexCoords2;
						texCoords2[subMeshStartVert + 2] = tempdTexCoords2;
						texCoords2[subMeshStartVert + 3] = tempbTexCoords2;
					}
				}
				
				// Triangles (0,2,1) and (1,2,3) wind clockwise as seen from the camera at negative
				// z, so they are front faces.
				indices[arrayIndex] = subMeshStartVert;
				indices[arrayIndex + 1] = subMeshStartVert + 2;
				indices[arrayIndex + 2] = subMeshStartVert + 1;
				indices[arrayIndex + 3] = subMeshStartVert + 1;
				indices[arrayIndex + 4] = subMeshStartVert + 2;
				indices[arrayIndex + 5] = subMeshStartVert + 3;

				subMeshStartVert += 4;
				arrayIndex += 6;
			}
		}

		// maskTexture is null if no quad found an element, and then the material gets no mask
		// texture.
		material = CreateTextureLayerMaterial(terrainTypeID, chunkX, chunkZ, maskTexture);
		// The render queue equals the layer index, so layers draw in ascending type ID and higher
		// IDs land on top.
		material.renderQueue = subMeshIndex;
	}

	/// <summary>
	/// Chooses a blend mask for a tile not of this layer, based on which of its eight neighbours
	/// are. Edge neighbours decide first; diagonals matter only when no edge matches, or to add
	/// corners beside one or two edges. Rotation counts quarter turns: left, up, right and down
	/// edges map to 0 to 3, and the up-left, up-right, down-right and down-left corners map the
	/// same way.
	/// </summary>
	protected void DetermineTextureMaskAndRotation(int terrainTypeID, int tileX, int tileZ, out TerrainTextureBlendMasks atlasElementType, out int rotation, out bool flipped)
	{
		const int cLeft = 1;
		const int cUp = 2;
		const int cRight = 4;
		const int cDown = 8;
		const int cUpLeft = 16;
		const int cUpRight = 32;
		const int cDownRight = 64;
		const int cDownLeft = 128;

		int matchingTileBits = 0;
		int numMatchingTiles = 0;
		atlasElementType = TerrainTextureBlendMasks.MaskNone;
		rotation = 0;
		flipped = false;

		// Build matching tile terrain type
		if (GetTileTerrainType(tileX - 1, tileZ) == terrainTypeID)
		{
			matchingTileBits |= cLeft;
			numMatchingTiles++;
		}
		if (GetTileTerrainType(tileX, tileZ + 1) == terrainTypeID)
		{
			matchingTileBits |= cUp;
			numMatchingTiles++;
		}
		if (GetTileTerrainType(tileX + 1, tileZ) == terrainTypeID)
		{
			matchingTileBits |= cRight;
			numMatchingTiles++;
		}
		if (GetTileTerrainType(tileX, tileZ - 1) == terrainTypeID)
		{
			matchingTileBits |= cDown;
			numMatchingTiles++;
		}
		
		int matchingDiagTileBits = 0;
		int numMatchingDiagTiles = 0;

		// Build matching tile terrain type for diagonals
		if (GetTileTerrainType(tileX - 1, tileZ + 1) == terrainTypeID)
		{
			matchingDiagTileBits |= cUpLeft;
			numMatchingDiagTiles++;
		}
		if (GetTileTerrainType(tileX + 1, tileZ + 1) == terrainTypeID)
		{
			matchingDiagTileBits |= cUpRight;
			numMatchingDiagTiles++;
		}
		if (GetTileTerrainType(tileX + 1, tileZ - 1) == terrainTypeID)
		{
			matchingDiagTileBits |= cDownRight;
			numMatchingDiagTiles++;
		}
		if (GetTileTerrainType(tileX - 1, tileZ - 1) == terrainTypeID)
		{
			matchingDiagTileBits |= cDownLeft;
			numMatchingDiagTiles++;
		}

		// No matching neighbour leaves MaskNone at rotation 0.
		if (numMatchingTiles == 0 && numMatchingDiagTiles == 0)
		{
			return;
		}
		else if (numMatchingTiles == 0)
		{
			switch (numMatchingDiagTiles)
			{
			case 1:
				atlasElementType = TerrainTextureBlendMasks.Mask1Corner;
				// An up-left match alone keeps rotation 0.
				if ((matchingDiagTileBits & cUpRight) != 0)
				{
					rotation = 1;
				}
				else if ((matchingDiagTileBits & cDownRight) != 0)
				{
					rotation = 2;
				}
				else if ((matchingDiagTileBits & cDownLeft) != 0)
				{
					rotation = 3;
				}
				break;
			case 2:
				if (matchingDiagTileBits == (cUpLeft | cDownRight))
				{
					// Opposite corners
					atlasElementType = TerrainTextureBlendMasks.Mask2CornersOpp;
				}
				else if (matchingDiagTileBits == (cUpRight | cDownLeft))
				{
					// Opposite corners
					atlasElementType = TerrainTextureBlendMasks.Mask2CornersOpp;
					rotation = 1;
				}
				else
				{
					atlasElementType = TerrainTextureBlendMasks.Mask2CornersAdj;
					// For adjacent pairs, up-left with up-right gives 1, up-right with down-right
					// gives 2, and down-left with down-right gives 3. The remaining pair, up-left
					// with down-left, stays at 0.
					if (((matchingDiagTileBits & cUpLeft) | (matchingDiagTileBits & cUpRight)) == (cUpLeft | cUpRight))
					{
						rotation = 1;
					}
					else if (((matchingDiagTileBits & cUpRight) | (matchingDiagTileBits & cDownRight)) == (cUpRight | cDownRight))
					{
						rotation = 2;
					}
					else if (((matchingDiagTileBits & cDownLeft) | (matchingDiagTileBits & cDownRight)) == (cDownLeft | cDownRight))
					{
						rotation = 3;
					}
				}
				break;
			case 3:
				atlasElementType = TerrainTextureBlendMasks.Mask3Corners;
				// Rotation follows the missing corner: down-left gives 1, up-left 2, up-right 3,
				// and down-right 0.
				if ((matchingDiagTileBits & cDownLeft) == 0)
				{
					rotation = 1;
				}
				else if ((matchingDiagTileBits & cUpLeft) == 0)
				{
					rotation = 2;
				}
				else if ((matchingDiagTileBits & cUpRight) == 0)
				{
					rotation = 3;
				}
				break;
			case 4:
				atlasElementType = TerrainTextureBlendMasks.Mask4Corners;
				break;
			}
		}
		else if (numMatchingTiles == 1)
		{
			atlasElementType = TerrainTextureBlendMasks.Mask1Edge;
			// These are the two diagonals on the side opposite the matching edge. Example: a left
			// edge with both up-right and down-right matching gives Mask1Edge2Corners at rotation
			// 0.
			int corner1 = 0;
			int corner2 = 0;

			if (matchingTileBits == cLeft)
			{
				rotation = 0;
				corner1 = cUpRight;
				corner2 = cDownRight;
			}
			else if (matchingTileBits == cUp)
			{
				rotation = 1;
				corner1 = cDownRight;
				corner2 = cDownLeft;
			}
			else if (matchingTileBits == cRight)
			{
				rotation = 2;
				corner1 = cDownLeft;
				corner2 = cUpLeft;
			}
			else if (matchingTileBits == cDown)
			{
				rotation = 3;
				corner1 = cUpLeft;
				corner2 = cUpRight;
			}

			// Determine corners
			if ((matchingDiagTileBits & corner1) != 0 &&
			    (matchingDiagTileBits & corner2) != 0)
			{
				atlasElementType = TerrainTextureBlendMasks.Mask1Edge2Corners;
			}
			else if ((matchingDiagTileBits & corner1) != 0)
			{
				atlasElementType = TerrainTextureBlendMasks.Mask1Edge1Corner;
			}
			else if ((matchingDiagTileBits & corner2) != 0)
			{
				atlasElementType = TerrainTextureBlendMasks.Mask1Edge1Corner;
				// When only the second corner matches, the same mask is used mirrored.
				flipped = true;
			}
		}
		else if (numMatchingTiles == 2)
		{
			if (matchingTileBits == (cLeft | cRight))
			{
				atlasElementType = TerrainTextureBlendMasks.Mask2EdgesOpp;
			}
			else if (matchingTileBits == (cUp | cDown))
			{
				atlasElementType= TerrainTextureBlendMasks.Mask2EdgesOpp;
				rotation = 1;
			}
			else
			{
				// Adjacent edges
				atlasElementType = TerrainTextureBlendMasks.Mask2EdgesAdj;
				// This is the diagonal facing away from both matching edges. Example: left and up
				// edges plus down-right give Mask2EdgesAdj1Corner at rotation 0.
				int corner = 0;
				if (matchingTileBits == (cLeft | cUp))
				{
					corner = cDownRight;
				}
				else if (matchingTileBits == (cUp | cRight))
				{
					rotation = 1;
					corner = cDownLeft;
				}
				else if (matchingTileBits == (cRight | cDown))
				{
					rotation = 2;
					corner = cUpLeft;
				}
				else if (matchingTileBits == (cDown | cLeft))
				{
					rotation = 3;
					corner = cUpRight;
				}

				if ((matchingDiagTileBits & corner) != 0)
				{
					atlasElementType = TerrainTextureBlendMasks.Mask2EdgesAdj1Corner;
				}
			}
		}
		else if (numMatchingTiles == 3)
		{
			atlasElementType = TerrainTextureBlendMasks.Mask3Edges;
			// Rotation follows the missing edge: down gives 1, left 2, up 3, and right 0.
			if ((matchingTileBits & cDown) == 0)
			{
				rotation = 1;
			}
			else if ((matchingTileBits & cLeft) == 0)
			{
				rotation = 2;
			}
			else if ((matchingTileBits & cUp) == 0)
			{
				rotation = 3;
			}
		}
		else if (numMatchingTiles == 4)
		{
			atlasElementType = TerrainTextureBlendMasks.Mask4Edges;
		}
	}

	/// <summary>
	/// Builds a blend-shader material with this type's first sprite as the main texture and the
	/// mask atlas in _MaskTex. An unknown type or empty sprite falls back to the default type, and
	/// a failed load leaves mainTexture unset.
	/// </summary>
	protected Material CreateTextureLayerMaterial(int terrainTypeID, int chunkX, int chunkZ, Texture maskTex)
	{
		// Create the material (based off our custom shader that blends textures)
		Material layerMaterial = new Material(Shader.Find(cBlendShaderName));
		layerMaterial.color = Color.white;

		string tileSprite = string.Empty;
		FTerrainType tileType = FApp.TerrainTypeManager.GetType(terrainTypeID);
		if (tileType != null)
		{
			tileSprite = tileType.GetSprite(0, 0);
		}

		if (string.IsNullOrEmpty(tileSprite))
		{
			tileType = FApp.TerrainTypeManager.GetDefaultType();
			if (tileType != null)
			{
				tileSprite = tileType.GetSprite(0, 0);
			}
		}

		Texture tileTex = Resources.Load(tileSprite, typeof(Texture)) as Texture;
		if (tileTex != null)
		{
			layerMaterial.mainTexture = tileTex;
		}

		// Set tile mask
		if (maskTex != null)
		{
			layerMaterial.SetTexture("_MaskTex", maskTex);
		}

		return layerMaterial;
	}

	protected static Vector3 CalculateMeshStartOffset(int chunkX, int chunkZ)
	{
		// Returns the same offset for every chunk, so all builder meshes overlap in world space
		// and are told apart only by layer.
		Vector3 meshStartOffset = new Vector3(0, -256f, 0);
		return meshStartOffset;
	}

	/// <summary>
	/// Counts the delay down and re-enables the camera once it runs out. With a delay of 0, the
	/// camera is already enabled.
	/// </summary>
	public void Update()
	{
		mDelayNumFrames--;
		if (mDelayNumFrames > 0)
			return;

		if (mCamera != null)
		{
			mCamera.enabled = true;
		}
	}

	public void RenderImmediate()
	{
		if (mCamera != null)
		{
			mCamera.Render();
		}
	}

	/// <summary>
	/// Detaches the render texture so the camera no longer targets the texture the material now
	/// uses.
	/// </summary>
	public void OnDestroy()
	{
		if (mCamera != null)
		{
			mCamera.targetTexture = null;
		}
	}

	// Will be called before the Terrain Mesh is rendered to the texture
	public void OnPreCull()
	{
		// While a delay is pending, the mesh stays on the disabled layer and the camera draws only
		// the background.
		if (mDelayNumFrames > 0)
			return;

		if (mGameObject != null)
		{
			// Moves the root and its direct children onto the visible layer; deeper descendants
			// are not changed.
			mGameObject.layer = cTextureBuilderLayer;
			foreach (Transform t in mGameObject.transform)
			{
				if (t != null && t.gameObject != null)
					t.gameObject.layer = cTextureBuilderLayer;
			}
		}
	}
	
	// Will be called after the Terrain Mesh is rendered to the texture
	public void OnPostRender()
	{
		if (mDelayNumFrames > 0)
			return;

		if (mGameObject != null)
		{
			// Puts the objects back on the disabled layer so other builder cameras do not draw
			// this mesh.
			mGameObject.layer = cTextureBuilderLayerDisabled;
			foreach (Transform t in mGameObject.transform)
			{
				if (t != null && t.gameObject != null)
					t.gameObject.layer = cTextureBuilderLayerDisabled;
			}
		}

		// Determine which texture to assign to the material
		Texture matTexture = null;
		matTexture = mRenderTexture;

		// Assign generated texture to material
		if (mMaterial != null)
		{
			if (mMaterial.mainTexture != null)
			{
				if (mMaterial.mainTexture.GetType() == typeof(RenderTexture))
				{
					Destroy(mMaterial.mainTexture);
				}
			}
			mMaterial.mainTexture = matTexture;

			// Clearing the reference makes any later render of this camera skip the hand-off.
			mMaterial = null;
		}

		mRenderTexture = null;

		// Clean up mesh so we don't leak memory
		if (mGameObject != null)
		{
			// The mesh and the per-layer materials were created by CreateMesh and are destroyed
			// here.
			MeshFilter meshFilter = mGameObject.GetComponent(typeof(MeshFilter)) as MeshFilter;
			if (meshFilter != null && meshFilter.sharedMesh != null)
			{
				Destroy(meshFilter.sharedMesh);
				meshFilter.sharedMesh = null;
			}

			MeshRenderer meshRenderer = mGameObject.GetComponent(typeof(MeshRenderer)) as MeshRenderer;
			if (meshRenderer != null && meshRenderer.sharedMaterials != null)
			{
				for (int i = 0; i < meshRenderer.sharedMaterials.Length; ++i)
				{
					if (meshRenderer.sharedMaterials[i] != null)
					{
						Destroy(meshRenderer.sharedMaterials[i]);
					}
				}
			}

			// Deactivating the root also stops the camera child from rendering again.
			mGameObject.SetActive(false);
			FDelayedDestroyQueue.RequestDestroy(mGameObject, false);
			mGameObject = null;
		}

		// Level data is done building for this chunk
		if (mTerrainChunk != null)
		{
			mTerrainChunk.SetTextureBuildComplete();
			mTerrainChunk = null;
		}
	}
}
