/*
 * Holds a rectangular grid of terrain tiles, split into 16 by 16 tile chunks, and answers height,
 * type and passability queries against it. Tiles live in one flat array indexed row by row as z *
 * SizeX + x, and chunks live in a list indexed z * mNumChunksX + x. The XML-driven CreateTerrain
 * sizes the grid and fills tile types and heights from textures. It then builds the chunk objects
 * and the obstruction manager, spread over several frames. Height and type edits mark the affected
 * chunks dirty, and the Refresh methods or Update rebuild them later, while a line walker and a
 * breadth-first search give callers tile traversal and nearest-passable-tile lookups.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

public class FTerrain
{
    public static int cTerrainLayerIndex = 9;
    public static Vector3 cTerrainTileSize = new Vector3(1.0f, 0f, 1.0f);
    /// <summary>
    /// Static fields initialize in textual order, so cTerrainTileSize must stay declared above
    /// this; the tile counts it reads are compile-time constants. With unit tiles a chunk spans 16
    /// by 16 world units.
    /// </summary>
    public static Vector3 cTerrainChunkSize = new Vector3(cTerrainTileSize.x * FTerrain.cTerrainNumTilesPerChunkX,
                                                          0.0f,
                                                          cTerrainTileSize.z * FTerrain.cTerrainNumTilesPerChunkZ);

    /// <summary>
    /// Stored tile heights are normalized to 0..1; multiplying by this gives world height, so a
    /// stored 0.5 is 2 world units.
    /// </summary>
    public const float cTerrainMaxHeight                 = 4.0f;
    public const int   cTerrainNumTilesPerChunkX         = 16;
    public const int   cTerrainNumTilesPerChunkZ         = 16;
    public const float cFadeDistInv                      = 1.0f / 3.0f;
    public const float cWaterFadeDistInv = 1.0f / 2.0f;

    /// <summary>
    /// Chunk counts along each axis; the tile dimensions are these times 16, so they are always
    /// whole multiples of a chunk.
    /// </summary>
    protected int mNumChunksX = 0;
    protected int mNumChunksZ = 0;
    protected GameObject mTerrainGameObject;
    protected List<FTerrainChunk> mChunks;
    protected string mMinimapTexName;
    /// <summary>
    /// One tile per grid cell, row-major: tile (x, z) sits at z * SizeX + x.
    /// </summary>
    protected FTerrainTile[] mTileData;
    protected FObstructionManager mObstructionManager;

    /// <summary>
    /// Returns true when a tile is acceptable to FindClosestPassableTile.
    /// </summary>
    public delegate bool PassabilityFunc(FTerrainTile tile);

    #region accessors
    public int SizeX { get { return mNumChunksX * cTerrainNumTilesPerChunkX; } }
    public int SizeZ { get { return mNumChunksZ * cTerrainNumTilesPerChunkZ; } }
    public string MinimapTexName { get { return mMinimapTexName; } }
    public GameObject GO { get { return mTerrainGameObject; } }
    public FObstructionManager ObstructionManager { get { return mObstructionManager; } }
    #endregion

    #region chunks
    public int GetNumChunksX()
    {
        return mNumChunksX;
    }
    public int GetNumChunksZ()
    {
        return mNumChunksZ;
    }
    /// <summary>
    /// Only the flattened index is range-checked, not x and z separately; returns null before
    /// CreateTerrain has built the list.
    /// </summary>
    public FTerrainChunk GetChunk(int x, int z)
    {
        if (mChunks == null)
        {
            return null;
        }

        int index = z * mNumChunksX + x;
        if (index >= 0 && index < mChunks.Count)
        {
            return mChunks[index];
        }

        return null;
    }
    #endregion

    #region Tile Accessors
    public FTerrainTile GetTile(FPoint2 p)
    {
        return GetTile(p.x, p.z);
    }
    /// <summary>
    /// Rejects each coordinate outside the grid and returns null, so callers can treat null as
    /// off-map.
    /// </summary>
    public FTerrainTile GetTile(int x, int z)
    {
        if (mTileData == null)
        {
            return null;
        }

        if (x < 0 || x >= SizeX)
        {
            return null;
        }
        if (z < 0 || z >= SizeZ)
        {
            return null;
        }
        return mTileData[z * SizeX + x];
    }
    /// <summary>
    /// Takes the flat row-major index used by mTileData, as the flood fill in
    /// FindClosestPassableTile does.
    /// </summary>
    public FTerrainTile GetTile(int index)
    {
        if (mTileData == null)
        {
            return null;
        }
        if (index < 0 || index >= (SizeX * SizeZ))
        {
            return null;
        }
        return mTileData[index];
    }

    /// <summary>
    /// Converts world coordinates to a tile by dividing by tile size; unlike the Vector3 overload
    /// it does not clamp, and returns null only when the resulting flat index falls outside the
    /// array.
    /// </summary>
    public FTerrainTile GetTileFromWorldPoint(int x, int z)
    {
        if (mTileData == null)
        {
            return null;
        }

        int tileX = Mathf.FloorToInt(x / cTerrainTileSize.x);
        int tileZ = Mathf.FloorToInt(z / cTerrainTileSize.z);
        int tileIndex = (tileZ * (mNumChunksX * cTerrainNumTilesPerChunkX) + tileX);
        if (tileIndex >= 0 && tileIndex < mTileData.Length)
        {
            return mTileData[tileIndex];
        }
        return null;
    }
    /// <summary>
    /// Clamps into the grid first, so any point, even far off the map, maps to the nearest edge
    /// tile; for example (-3, 0, 5.7) gives tile (0, 5).
    /// </summary>
    public FTerrainTile GetTileFromWorldPoint(Vector3 point)
    {
        if (mTileData == null)
        {
            return null;
        }

        int tileX = Mathf.FloorToInt(point.x / cTerrainTileSize.x);
        int tileZ = Mathf.FloorToInt(point.z / cTerrainTileSize.z);

        tileX = Mathf.Clamp(tileX, 0, SizeX - 1);
        tileZ = Mathf.Clamp(tileZ, 0, SizeZ - 1);

        int tileIndex = (tileZ * (mNumChunksX * cTerrainNumTilesPerChunkX) + tileX);
        if (tileIndex >= 0 && tileIndex < mTileData.Length)
        {
            return mTileData[tileIndex];
        }

        return null;
    }

    /// <summary>
    /// Clamps negatives to zero and caps each axis at SizeX or SizeZ; returns (0, 0) when no tiles
    /// exist.
    /// </summary>
    public FPoint2 GetTilePosFromWorldPointClamped(Vector3 point)
    {
        if (mTileData == null)
        {
            return FPoint2.zero;
        }

        int tileX = Mathf.FloorToInt(point.x / cTerrainTileSize.x);
        int tileZ = Mathf.FloorToInt(point.z / cTerrainTileSize.z);

        if (tileX < 0)
        {
            tileX = 0;
        }
        if (tileZ < 0)
        {
            tileZ = 0;
        }
        if (tileX > SizeX)
        {
            tileX = SizeX;
        }
        if (tileZ > SizeZ)
        {
            tileZ = SizeZ;
        }

        return new FPoint2(tileX, tileZ);
    }
    #endregion
    /// <summary>
    /// Returns Vector3.zero when tiles are missing or (x, z) is off the grid; otherwise the tile
    /// computes its own center.
    /// </summary>
    public Vector3 GetTileCenterInWorldCoords(int x, int z)
    {
        if (mTileData == null)
        {
            return Vector3.zero;
        }

        FTerrainTile terrainTile = GetTile(x, z);
        if (terrainTile == null)
        {
            return Vector3.zero;
        }

        return terrainTile.GetCenterInWorldCoords();
    }

    /// <summary>
    /// Clamps x and z independently to the extents from GetTerrainExtents, leaving y untouched;
    /// wasOutOfBounds is true if either axis moved. Example: with 4 by 4 chunks the extents are
    /// 0..64, so (70, 1, -2) becomes (64, 1, 0).
    /// </summary>
    public Vector3 ClampPosToTerrainExtents(Vector3 pos, out bool wasOutOfBounds)
    {
        float minX, maxX, minZ, maxZ;
        GetTerrainExtents(out minX, out maxX, out minZ, out maxZ);

        wasOutOfBounds = false;
        if (pos.x < minX)
        {
            pos.x = minX;
            wasOutOfBounds = true;
        }
        else if (pos.x > maxX)
        {
            pos.x = maxX;
            wasOutOfBounds = true;
        }

        if (pos.z < minZ)
        {
            pos.z = minZ;
            wasOutOfBounds = true;
        }
        else if (pos.z > maxZ)
        {
            pos.z = maxZ;
            wasOutOfBounds = true;
        }

        return pos;
    }
    public void GetTerrainExtents(out float minX,
                                  out float maxX,
                                  out float minZ,
                                  out float maxZ)
    {
        minX = 0f;
        // Extents come from chunk counts, so they cover the grid after truncation to whole chunks,
        // not the raw Width and Height attributes.
        maxX = mNumChunksX * cTerrainChunkSize.x;
        minZ = 0f;
        maxZ = mNumChunksZ * cTerrainChunkSize.z;
    }


    /// <summary>
    /// Each step may be skipped. If no chunk count results from the attributes or the type map, the
    /// coroutine ends without building anything and mChunks stays as it was.
    /// </summary>
    public IEnumerator CreateTerrain(XmlElement childNode)
    {
        if (childNode == null)
        {
            yield break;
        }

        int width = childNode.GetAttrib("Width", 0);
        int height = childNode.GetAttrib("Height", 0);
        if (width > 0 && height > 0)
        {
            SetSizeInTiles(width, height);
        }

        // Create the terrain types from the map file
        string terrainTypeMapName = childNode.GetAttrib("TerrainTypeMap");
        if (false == string.IsNullOrEmpty(terrainTypeMapName))
        {
            // Runs before the chunk-count checks below because, when Width or Height were absent,
            // it sizes the grid from the type map texture.
            LoadTerrainTypeMapData(terrainTypeMapName);
        }

        if (mNumChunksX <= 0)
        {
            yield break;
        }
        if (mNumChunksZ <= 0)
        {
            yield break;
        }

        string heightMapName = childNode.GetAttrib("HeightMap");
        if (false == string.IsNullOrEmpty(heightMapName))
        {
            // Must follow sizing, since it writes into the existing mTileData and does nothing if
            // the array is missing or too small.
            LoadHeightMapData(heightMapName);
        }

        mMinimapTexName = childNode.GetAttrib("Minimap");

        // Chunk and obstruction-manager creation runs as a nested coroutine, so this coroutine
        // completes only after the terrain is fully built.
        yield return FGameUtil.StartCoroutine(CreateTerrain());
    }

    /// <summary>
    /// Integer division drops partial chunks: 100 by 40 tiles gives 6 by 2 chunks, so the grid
    /// becomes 96 by 32 tiles. mTileData is replaced with fresh tiles, discarding any earlier data.
    /// </summary>
    protected void SetSizeInTiles(int widthInTiles, int heightInTiles)
    {
        mNumChunksX = widthInTiles / cTerrainNumTilesPerChunkX;

        mNumChunksZ = heightInTiles / cTerrainNumTilesPerChunkZ;

        int widthTiles = mNumChunksX * cTerrainNumTilesPerChunkX;
        int heightTiles = mNumChunksZ * cTerrainNumTilesPerChunkZ;

        mTileData = new FTerrainTile[widthTiles * heightTiles];
        for (int i = 0; i < widthTiles * heightTiles; ++i)
        {
            mTileData[i] = new FTerrainTile();
        }
    }

    /// <summary>
    /// Reads the red channel of each sampled pixel as the normalized height (0..1), then unloads
    /// the texture. Returns early, leaving heights unchanged, if the texture is missing or empty or
    /// the grid is not allocated at the current size.
    /// </summary>
    protected void LoadHeightMapData(string heightMapName)
    {
        Texture2D tex2d = Resources.Load(heightMapName, typeof(Texture)) as Texture2D;
        if (tex2d == null)
        {
            return;
        }

        if (tex2d.width <= 0 || tex2d.height <= 0)
        {
            return;
        }

        int widthTiles = mNumChunksX * cTerrainNumTilesPerChunkX;
        int heightTiles = mNumChunksZ * cTerrainNumTilesPerChunkZ;
        if (mTileData == null)
        {
            return;
        }
        if (mTileData.Length < widthTiles * heightTiles)
        {
            return;
        }

        // Create the height map
        for (int z = 0; z < heightTiles; ++z)
        {
            for (int x = 0; x < widthTiles; ++x)
            {
                // Map the terrain tiles to the texture pixel coordinates
                // - Terrain can use non-power-of-two textures and won't scale cleanly to the texture size.
                // - Map the tile coordinate in the range (0 to terrain_tile_count) to the range of (0 to texture_size)
                // - Index into the texture pixel as is, allowing linear filtering to smooth out the edges between tiles

                int pixelX = x;
                if (widthTiles != tex2d.width)
                {
                    // Example: 96 tiles over a 128-pixel texture maps tile 48 to pixel 64; when
                    // the sizes match, pixels map one to one.
                    pixelX = (int)((float)pixelX / (float)widthTiles * tex2d.width);
                }

                int pixelY = z;
                if (heightTiles != tex2d.height)
                {
                    pixelY = (int)((float)pixelY / (float)heightTiles * tex2d.height);
                }

                Color pixelColor = tex2d.GetPixel(pixelX, pixelY);
                mTileData[z * widthTiles + x].Height = pixelColor.r;
            }
        }

        Resources.UnloadAsset(tex2d);
    }

    #region BulkTiles
    /// <summary>
    /// Clamps to the nearest edge tile rather than rejecting off-grid coordinates, and returns
    /// world height, the stored value times cTerrainMaxHeight.
    /// </summary>
    public float GetTileHeight(int tileX, int tileZ)
    {
        if (mTileData == null)
        {
            return 0f;
        }

        int widthTiles = mNumChunksX * cTerrainNumTilesPerChunkX;
        int heightTiles = mNumChunksZ * cTerrainNumTilesPerChunkZ;
        if (widthTiles <= 0)
        {
            return 0f;
        }
        if (heightTiles <= 0)
        {
            return 0f;
        }

        tileX = Mathf.Clamp(tileX, 0, widthTiles - 1);
        tileZ = Mathf.Clamp(tileZ, 0, heightTiles - 1);
        int index = tileZ * widthTiles + tileX;
        if (index < 0 || index >= mTileData.Length)
        {
            return 0f;
        }

        return mTileData[index].Height * cTerrainMaxHeight;
    }
    #endregion

    /// <summary>
    /// Interpolates world height inside a tile cell, treating tile heights as vertices at integer
    /// coordinates. The cell is split along its diagonal from (a_X, a_Z) to (b_X, b_Z), and the
    /// point's triangle is chosen by comparing its fractional offsets. Coordinates off the grid
    /// clamp to edge vertices.
    /// </summary>
    public float GetHeight(float worldX, float worldZ)
    {
        int widthTiles = mNumChunksX * cTerrainNumTilesPerChunkX;
        int heightTiles = mNumChunksZ * cTerrainNumTilesPerChunkZ;
        if (widthTiles <= 0)
        {
            return 0f;
        }
        if (heightTiles <= 0)
        {
            return 0f;
        }
        if (mTileData == null)
        {
            return 0f;
        }
        if (mTileData.Length < widthTiles * heightTiles)
        {
            return 0f;
        }

        // Find the 3 height map locations the point is between
        float fX = worldX / cTerrainTileSize.x;
        float fZ = worldZ / cTerrainTileSize.z;
        int a_X = Mathf.FloorToInt(fX);
        int a_Z = Mathf.FloorToInt(fZ);
        float uv_X = fX - a_X;
        float uv_Z = fZ - a_Z;

        // Clamping b to the last index makes the far edge reuse the edge vertex, so heights stay
        // flat past the map edge instead of reading out of range.
        a_X = Mathf.Clamp(a_X, 0, widthTiles - 1);
        int b_X = Mathf.Clamp(a_X + 1, 0, widthTiles - 1);

        a_Z = Mathf.Clamp(a_Z, 0, heightTiles - 1);
        int b_Z = Mathf.Clamp(a_Z + 1, 0, heightTiles - 1);

        // Calc barycentric coords
        Vector2 ta = new Vector2(0f, 0f);
        Vector2 tb = new Vector2(1f, 1f);
        Vector2 tc;

        float ha = mTileData[a_Z * widthTiles + a_X].Height * cTerrainMaxHeight;
        float hb = mTileData[b_Z * widthTiles + b_X].Height * cTerrainMaxHeight;
        float hc = 0f;

        // Below the diagonal (uv_Z < uv_X) the third vertex is the +x neighbour, otherwise it is
        // the +z neighbour. Example: offsets (0.25, 0.5) pick the +z corner and give weights u =
        // 0.5, v = 0.25, w = 0.25.
        if (uv_Z < uv_X)
        {
            tc = new Vector2(1f, 0f);
            hc = mTileData[a_Z * widthTiles + b_X].Height * cTerrainMaxHeight;
        }
        else
        {
            tc = new Vector2(0f, 1f);
            hc = mTileData[b_Z * widthTiles + a_X].Height * cTerrainMaxHeight;
        }

        float u = 0f;
        float v = 0f;
        float w = 0f;
        CalcBarycentricCoords(ta, tb, tc, new Vector2(uv_X, uv_Z), ref u, ref v, ref w);

        // The weights sum to 1, so the result equals ha at the cell's origin corner and hb at the
        // opposite corner.
        float height = (ha * u) + (hb * v) + (hc * w);
        return height;
    }

    /// <summary>
    /// Dot-product solution for the weights of p relative to triangle a, b, c: v weights b, w
    /// weights c and u = 1 - v - w weights a. For both unit-square triangles GetHeight passes, the
    /// divisor works out to 1, so it is never zero there.
    /// </summary>
    protected void CalcBarycentricCoords(Vector2 a,
                                         Vector2 b,
                                         Vector2 c,
                                         Vector2 p,
                                         ref float u,
                                         ref float v,
                                         ref float w)

    {
        // Compute vectors        
        Vector2 v0 = b - a;
        Vector2 v1 = c - a;
        Vector2 v2 = p - a;

        // Compute dot products
        float dot00 = Vector2.Dot(v0, v0);
        float dot01 = Vector2.Dot(v0, v1);
        float dot11 = Vector2.Dot(v1, v1);
        float dot20 = Vector2.Dot(v2, v0);
        float dot21 = Vector2.Dot(v2, v1);

        // Compute barycentric coordinates
        float invDenom = dot00 * dot11 - dot01 * dot01;
        v = (dot11 * dot20 - dot01 * dot21) / invDenom;
        w = (dot00 * dot21 - dot01 * dot20) / invDenom;
        u = 1f - v - w;
    }

    /// <summary>
    /// Takes a world height, normalizes it by cTerrainMaxHeight and clamps it to 0..1, so 6.0
    /// stores 1.0 (4 world units). Off-grid indices are ignored.
    /// </summary>
    public void SetHeight(int vertIndexX, int vertIndexZ, float height)
    {
        if (mTileData == null)
        {
            return;
        }

        if (vertIndexX < 0 || vertIndexZ < 0 || vertIndexX >= SizeX || vertIndexZ >= SizeZ)
        {
            return;
        }

        float clampedHeight = Mathf.Clamp(height / cTerrainMaxHeight, 0f, 1.0f);
        mTileData[vertIndexZ * SizeX + vertIndexX].Height = clampedHeight;

        DirtyChunkMeshes(vertIndexX, vertIndexZ);
    }

    /// <summary>
    /// Unlike SetHeight, amount is added straight to the stored normalized value, so 0.25 raises
    /// the tile by one world unit before clamping to 0..1.
    /// </summary>
    public void AddHeight(int vertIndexX, int vertIndexZ, float amount)
    {
        if (mTileData == null)
        {
            return;
        }

        if (vertIndexX < 0 || vertIndexZ < 0 || vertIndexX >= SizeX || vertIndexZ >= SizeZ)
        {
            return;
        }

        float newHeight = mTileData[vertIndexZ * SizeX + vertIndexX].Height + amount;
        newHeight = Mathf.Clamp(newHeight, 0f, 1.0f);
        mTileData[vertIndexZ * SizeX + vertIndexX].Height = newHeight;

        DirtyChunkMeshes(vertIndexX, vertIndexZ);
    }

    /// <summary>
    /// Marks the chunk owning this vertex dirty, plus neighbours that share it. A vertex on the
    /// first column or row of a chunk also lies on the edge of the chunk at -x or -z, so that mesh
    /// must rebuild too. Example: vertex (32, 5) belongs to chunk (2, 0) and also dirties chunk (1,
    /// 0).
    /// </summary>
    protected void DirtyChunkMeshes(int vertIndexX, int vertIndexZ)
    {
        int chunkX = vertIndexX / cTerrainNumTilesPerChunkX;
        int chunkZ = vertIndexZ / cTerrainNumTilesPerChunkZ;

        if (chunkX < mNumChunksX && chunkZ < mNumChunksZ)
        {
            mChunks[chunkZ * mNumChunksX + chunkX].SetMeshDirty(true);
        }

        bool includeLeftChunk = chunkX > 0 && vertIndexX % cTerrainNumTilesPerChunkX == 0;
        bool includeTopChunk = chunkZ > 0 && vertIndexZ % cTerrainNumTilesPerChunkZ == 0;
        // When the vertex is on both edges, the diagonal -x, -z chunk shares it as well.
        if (includeLeftChunk && includeTopChunk)
        {
            // Also dirty the left, the upper, and the upper left chunk
            mChunks[chunkZ * mNumChunksX + (chunkX - 1)].SetMeshDirty(true);
            mChunks[(chunkZ - 1) * mNumChunksX + chunkX].SetMeshDirty(true);
            mChunks[(chunkZ - 1) * mNumChunksX + (chunkX - 1)].SetMeshDirty(true);
        }
        else if (includeLeftChunk)
        {
            // Also dirty the chunk to the left
            mChunks[(chunkZ - 0) * mNumChunksX + (chunkX - 1)].SetMeshDirty(true);
        }
        else if (includeTopChunk)
        {
            // Also dirty the chunk above
            mChunks[(chunkZ - 1) * mNumChunksX + chunkX].SetMeshDirty(true);
        }
    }

    /// <summary>
    /// Rebuilds every chunk whose mesh was marked dirty by SetHeight or AddHeight; height edits do
    /// not show until this runs.
    /// </summary>
    public void RefreshDirtyChunkMeshes()
    {
        for (int i = 0; i < mChunks.Count; ++i)
        {
            if (mChunks[i].IsMeshDirty())
            {
                mChunks[i].RebuildMesh();
            }
        }
    }
    /// <summary>
    /// Same pattern for textures marked dirty by SetTerrainType.
    /// </summary>
    public void RefreshDirtyChunkTextures()
    {
        for (int i = 0; i < mChunks.Count; ++i)
        {
            if (mChunks[i].IsTextureDirty())
            {
                mChunks[i].RebuildTexture();
            }
        }
    }

    /// <summary>
    /// Per-frame check that rebuilds any chunk texture reported lost, skipping chunks already
    /// rebuilding so a second rebuild is not started.
    /// </summary>
    public void Update()
    {
        for (int i = 0; i < mChunks.Count; ++i)
        {
            if (mChunks[i].IsTextureRebuilding())
            {
                continue;
            }

            if (false == mChunks[i].IsTextureLost())
            {
                continue;
            }

            mChunks[i].RebuildTexture();
        }
    }

    /// <summary>
    /// Silently ignores off-grid coordinates and invalid type indices. A real change resets any
    /// passability override to Default before the obstruction manager recomputes that tile.
    /// </summary>
    public void SetTerrainType(int x, int z, int terrainTypeIndex)
    {
        if (x < 0 || z < 0 || x >= SizeX || z >= SizeZ)
        {
            return;
        }

        if (terrainTypeIndex < 0 || terrainTypeIndex >= FApp.TerrainTypeManager.TerrainTypes.Count)
        {
            return;
        }

        FTerrainType newTerrainType = FApp.TerrainTypeManager.TerrainTypes[terrainTypeIndex];
        int tileIndex = z * SizeX + x;

        // A matching ID returns early, so the override is kept and no textures are dirtied.
        if (mTileData[tileIndex].TerrainType.ID == newTerrainType.ID)
        {
            return;
        }

        mTileData[tileIndex].TerrainType = newTerrainType;
        mTileData[tileIndex].PassabilityOverride = FTerrainTile.PassabilityOverrideTypes.Default;

        if (ObstructionManager != null)
        {
            ObstructionManager.RefreshTerrainTilePassability(x, z);
        }

        // Every chunk containing x±1 or z±1 is dirtied, so tiles on a chunk edge also dirty the
        // neighbouring chunk. Example: x = 16 gives minChunkX 0 (from tile 15) and maxChunkX 1,
        // while x = 20 stays within chunk 1.
        int minChunkX = x / cTerrainNumTilesPerChunkX;
        int maxChunkX = minChunkX;
        int minChunkZ = z / cTerrainNumTilesPerChunkZ;
        int maxChunkZ = minChunkZ;
        if (x > 0)
        {
            minChunkX = (x - 1) / cTerrainNumTilesPerChunkX;
        }
        if (x < (SizeX - 1))
        {
            maxChunkX = (x + 1) / cTerrainNumTilesPerChunkX;
        }
        if (z > 0)
        {
            minChunkZ = (z - 1) / cTerrainNumTilesPerChunkZ;
        }
        if (z < (SizeZ - 1))
        {
            maxChunkZ = (z + 1) / cTerrainNumTilesPerChunkZ;
        }

        for (int chunkX = minChunkX; chunkX <= maxChunkX; ++chunkX)
        {
            for (int chunkZ = minChunkZ; chunkZ <= maxChunkZ; ++chunkZ)
            {
                FTerrainChunk terrainChunk = GetChunk(chunkX, chunkZ);
                if (terrainChunk != null)
                {
                    terrainChunk.SetTextureDirty(true);
                }
            }
        }
    }

    /// <summary>
    /// The override is kept until SetTerrainType changes the tile's type; the obstruction manager
    /// recomputes the tile right away.
    /// </summary>
    public void SetTerrainPassabilityOverride(int x, int z, FTerrainTile.PassabilityOverrideTypes overrideType)
    {
        if (x < 0 || z < 0 || x >= SizeX || z >= SizeZ)
        {
            return;
        }

        int tileIndex = z * SizeX + x;

        mTileData[tileIndex].PassabilityOverride = overrideType;

        if (ObstructionManager != null)
        {
            ObstructionManager.RefreshTerrainTilePassability(x, z);
        }
    }

    /// <summary>
    /// Maps each sampled pixel's colour to a terrain type and its alpha to a passability override.
    /// If no size was set yet, the texture's pixel size defines the grid, truncated to whole
    /// chunks. Each tile's Position is also set here, and FindClosestPassableTile returns that
    /// value.
    /// </summary>
    protected void LoadTerrainTypeMapData(string terrainTypeMapName)
    {
        Texture2D tex2d = Resources.Load(terrainTypeMapName, typeof(Texture)) as Texture2D;
        if (tex2d == null)
        {
            return;
        }

        if (tex2d.width <= 0 || tex2d.height <= 0)
        {
            return;
        }

        if (mNumChunksX <= 0 || mNumChunksZ <= 0)
        {
            SetSizeInTiles(tex2d.width, tex2d.height);
            if (mNumChunksX <= 0 || mNumChunksZ <= 0)
            {
                return;
            }
        }

        int widthTiles = mNumChunksX * cTerrainNumTilesPerChunkX;
        int heightTiles = mNumChunksZ * cTerrainNumTilesPerChunkZ;
        if (mTileData == null)
        {
            return;
        }
        if (mTileData.Length < widthTiles * heightTiles)
        {
            return;
        }

        for (int z = 0; z < heightTiles; ++z)
        {
            for (int x = 0; x < widthTiles; ++x)
            {
                // Map the terrain tiles to the texture pixel coordinates
                // - Terrain can use non-power-of-two textures and won't scale cleanly to the texture size.
                // - Map the tile coordinate in the range (0 to terrain_tile_count) to the range of (0 to texture_size)
                // - Index into the texture pixel as is, allowing linear filtering to smooth out the edges between tiles

                int pixelX = x;
                if (widthTiles != tex2d.width)
                {
                    pixelX = (int)((float)pixelX / (float)widthTiles * tex2d.width);
                }

                int pixelY = z;
                if (heightTiles != tex2d.height)
                {
                    pixelY = (int)((float)pixelY / (float)heightTiles * tex2d.height);
                }

                Color pixelColor = tex2d.GetPixel(pixelX, pixelY);

                // Find which terrain type enum this corresponds to.
                FTerrainType terrainType = FApp.TerrainTypeManager.FindTypeByMapValue(pixelColor);

                int tileIndex = z * widthTiles + x;
                mTileData[tileIndex].Position = new FPoint2(x, z);
                mTileData[tileIndex].TerrainType = terrainType;
                mTileData[tileIndex].PassabilityOverride = FTerrainTile.FindOverrideTypeByMapValue(pixelColor.a);
            }
        }

        Resources.UnloadAsset(tex2d);
    }

    /// <summary>
    /// Clamps to the nearest edge tile; returns null when there is no grid.
    /// </summary>
    public FTerrainType GetTileTerrainType(int tileX, int tileZ)
    {
        if (mTileData == null)
        {
            return null;
        }

        int widthTiles = mNumChunksX * cTerrainNumTilesPerChunkX;
        int heightTiles = mNumChunksZ * cTerrainNumTilesPerChunkZ;
        if (widthTiles <= 0)
        {
            return null;
        }
        if (heightTiles <= 0)
        {
            return null;
        }

        tileX = Mathf.Clamp(tileX, 0, widthTiles - 1);
        tileZ = Mathf.Clamp(tileZ, 0, heightTiles - 1);
        int index = tileZ * widthTiles + tileX;
        if (index >= 0 && index < mTileData.Length)
        {
            return mTileData[index].TerrainType;
        }
        return null;
    }

    /// <summary>
    /// Returns true when there is no tile data; off-grid coordinates clamp, so they report the
    /// nearest edge tile.
    /// </summary>
    public bool IsTilePassable(int tileX, int tileZ)
    {
        if (mTileData == null)
        {
            return true;
        }

        int widthTiles = mNumChunksX * cTerrainNumTilesPerChunkX;
        int heightTiles = mNumChunksZ * cTerrainNumTilesPerChunkZ;
        tileX = Mathf.Clamp(tileX, 0, widthTiles - 1);
        tileZ = Mathf.Clamp(tileZ, 0, heightTiles - 1);
        int index = tileZ * widthTiles + tileX;
        if (index >= 0 && index < mTileData.Length)
        {
            return (false == mTileData[index].Impassable);
        }

        return true;
    }

    /// <summary>
    /// Chunks are created row by row with x varying fastest, so list order matches GetChunk's z *
    /// mNumChunksX + x. While the loading page is on, the loop yields a frame whenever the spinner
    /// asks for one. The obstruction manager is built last, after all chunks exist.
    /// </summary>
    protected IEnumerator CreateTerrain()
    {
        if (mChunks == null)
        {
            mChunks = new List<FTerrainChunk>();
        }
        else
        {
            mChunks.Clear();
        }

        FTerrainTextureBuilder.StartTextureCreation();

        mTerrainGameObject = new GameObject("Terrain");

        for (uint i = 0; i < mNumChunksZ; ++i)
        {
            for (uint j = 0; j < mNumChunksX; ++j)
            {
                FTerrainChunk chunk = new FTerrainChunk();
                chunk.CreateTerrainChunk(this, mTerrainGameObject, (int)j, (int)i);
                mChunks.Add(chunk);

                if(FApp.HUD.PageLoading.On)
                {
                    bool forceLoadingUpdate = FApp.HUD.PageLoading.UpdateSpinner();
                    if(forceLoadingUpdate)
                    {
                        yield return null;
                    }
                }
            }
        }

        mObstructionManager = new FObstructionManager();
        mObstructionManager.Init(this);
    }

    /// <summary>
    /// Destroys each chunk, the root GameObject and the obstruction manager; the chunk list itself
    /// is cleared by the next CreateTerrain.
    /// </summary>
    public void DestroyTerrain()
    {
        for (int i = 0; i < mChunks.Count; ++i)
        {
            mChunks[i].DestroyTerrainChunk();
        }

        if (mTerrainGameObject != null)
        {
            GameObject.Destroy(mTerrainGameObject);
            mTerrainGameObject = null;
        }

        if (mObstructionManager != null)
        {
            mObstructionManager.Destroy();
            mObstructionManager = null;
        }
    }

    /// <summary>
    /// Return true to stop the walk at tile (x, z).
    /// </summary>
    public delegate bool TestFunc(int x, int z);
    /// <summary>
    /// Walks the tiles a segment crosses in order, calling test on each and returning true at the
    /// first tile where test does. Tile coordinates come from truncating world coordinates, which
    /// matches the unit tile size. length_to_x and length_to_z hold the fraction of the segment at
    /// which the next x or z boundary is crossed, and the smaller one decides the step. Example:
    /// (0.5, 0.5) to (2.5, 1.5) visits (0,0), (1,0), (1,1), (2,1).
    /// </summary>
    public bool TestTilesAlongLine2D(Vector3 start, Vector3 end, float cornerEpsilon, TestFunc test)
    {
        int start_tile_x = (int)start.x;
        int start_tile_z = (int)start.z;
        int end_tile_x = (int)end.x;
        int end_tile_z = (int)end.z;

        float vx = end.x - start.x;
        float vz = end.z - start.z;

        int fdir_x = (vx > 0f) ? 1 : (vx < 0f) ? -1 : 0;
        int fdir_z = (vz > 0f) ? 1 : (vz < 0f) ? -1 : 0;

        // A zero-length segment tests only its starting tile.
        if(fdir_x == 0 && fdir_z == 0)
        {
            return test(start_tile_x, start_tile_z);
        }

        // Axis-aligned segments would divide by zero below, so they walk a straight run of tiles
        // that includes both ends.
        if(fdir_x == 0)
        {
            if(start_tile_z < end_tile_z)
            {
                for(int z = start_tile_z; z <= end_tile_z; ++z)
                {
                    if(test(start_tile_x, z))
                    {
                        return true;
                    }
                }
            }
            else
            {
                for(int z = start_tile_z; z >= end_tile_z; --z)
                {
                    if(test(start_tile_x, z))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        if(fdir_z == 0)
        {
            if(start_tile_x < end_tile_x)
            {
                for(int x = start_tile_x; x <= end_tile_x; ++x)
                {
                    if(test(x, start_tile_z))
                    {
                        return true;
                    }
                }
            }
            else
            {
                for(int x = start_tile_x; x >= end_tile_x; --x)
                {
                    if(test(x, start_tile_z))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        float length_to_x;
        // Fraction of the segment up to the first x boundary: start.x 0.5 with vx 2 gives (1 -
        // 0.5) / 2 = 0.25.
        if(fdir_x > 0)
        {
            length_to_x = (cTerrainTileSize.x - (start.x % cTerrainTileSize.x)) / vx;
        }
        else
        {
            length_to_x = (start.x % cTerrainTileSize.x) / -vx;
        }

        float length_to_z;
        if(fdir_z > 0)
        {
            length_to_z = (cTerrainTileSize.z - (start.z % cTerrainTileSize.z)) / vz;
        }
        else
        {
            length_to_z = (start.z % cTerrainTileSize.z) / -vz;
        }
     
        // fdir / v equals 1 / |v|, the fraction of the segment needed to cross one whole tile on
        // that axis.
        float x_ratio = fdir_x / vx;
        float z_ratio = fdir_z / vz;

        int tileX = start_tile_x;
        int tileZ = start_tile_z;

        // The walk stops once either axis moves past its end tile.
        while(((fdir_x > 0) ? (tileX <= end_tile_x) : (tileX >= end_tile_x)) &&
              ((fdir_z > 0) ? (tileZ <= end_tile_z) : (tileZ >= end_tile_z)))
        {
            bool result = test(tileX, tileZ);
            if(result)
            {
                return true;
            }

            float abs_diff = Mathf.Abs(length_to_x - length_to_z);
            // Boundaries crossed within cornerEpsilon of each other count as passing through a
            // corner, so both axes step together and the two side tiles are never tested.
            if(abs_diff < cornerEpsilon)
            {
                length_to_x += x_ratio;
                length_to_z += z_ratio;

                tileX += fdir_x;
                tileZ += fdir_z;
            }
            else if(length_to_x < length_to_z || (abs_diff < FUtil.Epsilon && fdir_z < 0))
            {
                // Reached when the x boundary comes first, or on a near-exact tie within
                // FUtil.Epsilon while moving toward -z.
                length_to_x += x_ratio;

                tileX += fdir_x;
            }
            else
            {
                length_to_z += z_ratio;

                tileZ += fdir_z;
            }
        }

        return false;
    }

    #region FindClosestPassableTile

    // Flood fill algo based on:
    // http://en.wikipedia.org/wiki/Flood_fill
    protected static Queue<int> floodFillIndices = new Queue<int>(100);
    /// <summary>
    /// The queue and the visited bits are static, so every terrain shares them and
    /// FindClosestPassableTile calls must not overlap; reusing them avoids allocating per search.
    /// </summary>
    protected static System.Collections.BitArray tileEverQueued = new System.Collections.BitArray(1);

    /// <summary>
    /// Accepts the nearest tile that IsPassable reports passable for the item type's
    /// MaxObstructionSize; a null tile is rejected.
    /// </summary>
    public FPoint2 FindClosestPassableTile(FPoint2 start, FItemType itemType)
    {
        FPoint2 result = FindClosestPassableTile(start, delegate(FTerrainTile tileToTest)
            {
                if (tileToTest == null)
                {
                    return false;
                }

                if (false == tileToTest.IsPassable(itemType.MaxObstructionSize))
                {
                    return false;
                }

                return true;
            });
        return result;
    }
    /// <summary>
    /// Uses the tile's IsPassableFor check with ignoreSquad passed through, instead of the
    /// size-only check.
    /// </summary>
    public FPoint2 FindClosestPassableTile(FPoint2 start, FItemType itemType, FSquad ignoreSquad)
    {
        FPoint2 result = FindClosestPassableTile(start, delegate(FTerrainTile tileToTest)
            {
                if (tileToTest == null)
                {
                    return false;
                }

                if (false == tileToTest.IsPassableFor(itemType, ignoreSquad, null, false, null))
                {
                    return false;
                }

                return true;
            });
        return result;
    }
    /// <summary>
    /// Passes avoidSquads to IsPassableFor with no ignored squad.
    /// </summary>
    public FPoint2 FindClosestPassableTileBattlegroundEditor(FPoint2 start, FItemType itemType, List<FSquad> avoidSquads)
    {
        FPoint2 result = FindClosestPassableTile(start, delegate(FTerrainTile tileToTest)
        {
            if (tileToTest == null)
            {
                return false;
            }

            if (false == tileToTest.IsPassableFor(itemType, null, null, false, avoidSquads))
            {
                return false;
            }

            return true;
        });
        return result;
    }

    /// <summary>
    /// Passes both ignoreSquad and avoidSquads to the same IsPassableFor check.
    /// </summary>
    public FPoint2 FindClosestPassableTileBattlegroundEditor(FPoint2 start, FItemType itemType, FSquad ignoreSquad, List<FSquad> avoidSquads)
    {
        FPoint2 result = FindClosestPassableTile(start, delegate(FTerrainTile tileToTest)
        {
            if (tileToTest == null)
            {
                return false;
            }

            if (false == tileToTest.IsPassableFor(itemType, ignoreSquad, null, false, avoidSquads))
            {
                return false;
            }

            return true;
        });
        return result;
    }

    /// <summary>
    /// Breadth-first flood fill from start over 4-connected neighbours, so the first accepted tile
    /// has the fewest orthogonal steps from start. Ties go to whichever tile was queued first, in
    /// the order left, right, +z, -z. If no tile passes, the clamped start is returned.
    /// </summary>
    public FPoint2 FindClosestPassableTile(FPoint2 start, PassabilityFunc passFunc)
    {
        int maxTiles = SizeX * SizeZ;

        // Ensure start is in bounds
        start.x = Mathf.Clamp(start.x, 0, SizeX - 1);
        start.z = Mathf.Clamp(start.z, 0, SizeZ - 1);

        floodFillIndices.Clear();

        // Resize the bit array, but try not to reallocate unless necessary
        if (tileEverQueued.Length != maxTiles)
        {
            tileEverQueued.Length = maxTiles;
        }
        tileEverQueued.SetAll(false);

        // Each index is marked when it is queued, not when it is dequeued, so no tile enters the
        // queue twice.
        int index = start.z * SizeX + start.x;
        floodFillIndices.Enqueue(index);
        tileEverQueued[index] = true;
        while (floodFillIndices.Count > 0)
        {
            index = floodFillIndices.Dequeue();
            FTerrainTile tile = GetTile(index);
            if (tile == null)
            {
                continue;
            }

            // Test Tile
            if (passFunc(tile))
            {
                return tile.Position;
            }
            else
            {
                // Enqueue 4 neighboring faces
                int left = index - 1;
                int right = index + 1;
                int up = index + SizeX;
                int down = index - SizeX;
                // The index % SizeX checks stop left and right from wrapping into the neighbouring
                // row: with SizeX 32, index 64 is x 0 and has no left neighbour, and index 63 is x
                // 31 and has no right neighbour.
                if (index % SizeX != 0 && left >= 0 && left < maxTiles && false == tileEverQueued[left])
                {
                    tileEverQueued[left] = true;
                    floodFillIndices.Enqueue(left);
                }

                if (index % SizeX != SizeX - 1 && right >= 0 && right < maxTiles && false == tileEverQueued[right])
                {
                    tileEverQueued[right] = true;
                    floodFillIndices.Enqueue(right);
                }

                // Up and down need only the array bounds, since stepping by SizeX never changes x.
                if (up >= 0 && up < maxTiles && false == tileEverQueued[up])
                {
                    floodFillIndices.Enqueue(up);
                    tileEverQueued[up] = true;
                }

                if (down >= 0 && down < maxTiles && false == tileEverQueued[down])
                {
                    tileEverQueued[down] = true;
                    floodFillIndices.Enqueue(down);
                }
            }
        }

        return start;
    }
    #endregion

    /// <summary>
    /// Tests the tiles under an axis-aligned footprint whose edges are floored to tile indices,
    /// with the upper bounds exclusive. Example: center (5, 5) and size (2, 2) give x and z from 4
    /// to 5, four tiles in all. Any tile off the map, or any tile failing IsPassable(1), makes the
    /// footprint obstructed.
    /// </summary>
    public bool IsObstructed(Vector3 center, Vector3 size)
    {
        int left = Mathf.FloorToInt(center.x - (size.x * 0.5f));
        int right = Mathf.FloorToInt(center.x + (size.x * 0.5f));
        int bottom = Mathf.FloorToInt(center.z - (size.z * 0.5f));
        int top = Mathf.FloorToInt(center.z + (size.z * 0.5f));

        for (int z = bottom; z < top; ++z)
        {
            for (int x = left; x < right; ++x)
            {
                FTerrainTile terrainTile = GetTile(x, z);
                if (null == terrainTile)
                {
                    return true;
                }
                else if (false == terrainTile.IsPassable(1))
                {
                    return true;
                }
            }
        }

        return false;
    }
}
