/*
 * Keeps two grids over the terrain tiles. One holds a passability flag read from each terrain
 * tile; the other lists the squads whose tiles occupy each tile. A per-squad index list lets a
 * squad be removed from the grid in one call. Passability queries check a square block of tiles
 * around a position: every tile must be in bounds and passable terrain, with no squad present
 * except the asking squad, ignored squads, or, when asked, squads whose AI is moving. Init must
 * run before any query; before Init and after Destroy every passability query returns false.
 */
using System.Collections.Generic;
using UnityEngine;

// Keeps, per terrain tile, the terrain's passability and the squads whose obstruction covers the tile.
// A size n asks for the n x n block of tiles around a tile, centered as FSquad.AddToTiles centers a squad.
public class FObstructionManager
{
    protected FTerrain mTerrain;
    protected int mSizeX = 0;
    protected int mSizeZ = 0;
    protected bool[] mTerrainImpassable;
    protected List<FSquad>[] mTileSquads;
    /// <summary>
    /// Maps each squad to the flat tile indices it was added to, so RemoveObstruction visits only
    /// those tiles.
    /// </summary>
    protected Dictionary<FSquad, List<int>> mSquadTiles = new Dictionary<FSquad, List<int>>();
    /// <summary>
    /// A shared result list reused by GetObstructingSquadsAtLocation. Each call clears it, so a
    /// caller must copy the contents before calling again.
    /// </summary>
    protected List<FSquad> mTempSquads = new List<FSquad>();

    public void Init(FTerrain terrain)
    {
        mTerrain = terrain;
        mSizeX = terrain.SizeX;
        mSizeZ = terrain.SizeZ;
        // Both arrays are flat and indexed z * mSizeX + x; tile (3, 2) on a map 10 tiles wide is
        // index 23.
        mTerrainImpassable = new bool[mSizeX * mSizeZ];
        mTileSquads = new List<FSquad>[mSizeX * mSizeZ];
        mSquadTiles.Clear();

        for (int z = 0; z < mSizeZ; ++z)
        {
            for (int x = 0; x < mSizeX; ++x)
            {
                // Each flag is a snapshot that changes only through RefreshTerrainTilePassability.
                RefreshTerrainTilePassability(x, z);
            }
        }
    }

    public void Destroy()
    {
        mTerrain = null;
        mTerrainImpassable = null;
        mTileSquads = null;
        mSquadTiles.Clear();
        mTempSquads.Clear();
        mSizeX = 0;
        mSizeZ = 0;
    }

    public void RefreshTerrainTilePassability(int x, int z)
    {
        if (mTerrainImpassable == null || !InBounds(x, z))
        {
            return;
        }

        FTerrainTile tile = mTerrain.GetTile(x, z);
        // A missing tile counts as impassable.
        mTerrainImpassable[z * mSizeX + x] = (tile == null || tile.Impassable);
    }

    public void AddObstruction(FSquad squad)
    {
        if (squad == null || mTileSquads == null)
        {
            return;
        }

        // Adding a squad again first removes its old tiles, so moving a squad means re-adding it
        // and leaves no stale entries.
        RemoveObstruction(squad);

        List<int> indices = new List<int>();
        for (int i = 0; i < squad.Tiles.Count; ++i)
        {
            FTerrainTile tile = squad.Tiles[i];
            if (tile == null || !InBounds(tile.Position.x, tile.Position.z))
            {
                continue;
            }

            int index = tile.Position.z * mSizeX + tile.Position.x;
            if (mTileSquads[index] == null)
            {
                mTileSquads[index] = new List<FSquad>();
            }
            // A tile listed twice in squad.Tiles is recorded once, which keeps removal
            // one-for-one.
            if (!mTileSquads[index].Contains(squad))
            {
                mTileSquads[index].Add(squad);
                indices.Add(index);
            }
        }
        mSquadTiles[squad] = indices;
    }

    public void RemoveObstruction(FSquad squad)
    {
        List<int> indices;
        if (squad == null || !mSquadTiles.TryGetValue(squad, out indices))
        {
            return;
        }

        if (mTileSquads != null)
        {
            for (int i = 0; i < indices.Count; ++i)
            {
                List<FSquad> squads = mTileSquads[indices[i]];
                if (squads == null)
                {
                    continue;
                }
                squads.Remove(squad);
                if (squads.Count <= 0)
                {
                    // Emptied lists are set back to null, and the query loops skip null tiles.
                    mTileSquads[indices[i]] = null;
                }
            }
        }
        mSquadTiles.Remove(squad);
    }

    public bool IsTerrainTilePassable(int x, int z, int obstructionSize)
    {
        if (mTerrainImpassable == null)
        {
            return false;
        }

        int minX, maxX, minZ, maxZ;
        GetBlock(x, z, obstructionSize, out minX, out maxX, out minZ, out maxZ);
        for (int j = minZ; j < maxZ; ++j)
        {
            for (int i = minX; i < maxX; ++i)
            {
                // Any tile of the block that lies off the map makes the whole block impassable.
                if (!InBounds(i, j) || mTerrainImpassable[j * mSizeX + i])
                {
                    return false;
                }
            }
        }
        return true;
    }

    public bool IsTilePassable(int x, int z, int obstructionSize)
    {
        return IsBlockPassable(x, z, obstructionSize, null, null, null, false);
    }

    public bool IsTilePassableFor(int x, int z, FSquad squad, FSquad ignoreSquad, List<FSquad> ignoreSquads, bool ignoreMovingSquads)
    {
        if (squad == null)
        {
            return false;
        }
        return IsBlockPassable(x, z, squad.GetMaxObstructionSize(), squad, ignoreSquad, ignoreSquads, ignoreMovingSquads);
    }

    public bool IsTilePassableFor(int x, int z, FItemType itemType, FSquad ignoreSquad, List<FSquad> ignoreSquads, bool ignoreMovingSquads)
    {
        if (itemType == null)
        {
            return false;
        }
        // The larger of the x and z obstruction sizes is used, truncated to an int, so 2.0 by 3.0
        // gives a 3 x 3 block. No squad is passed as the asker, so only the ignore arguments
        // exclude squads.
        int size = (int)Mathf.Max(itemType.ObstructionSize.x, itemType.ObstructionSize.z);
        return IsBlockPassable(x, z, size, null, ignoreSquad, ignoreSquads, ignoreMovingSquads);
    }

    public List<FSquad> GetObstructingSquadsAtLocation(int x, int z, int obstructionSize)
    {
        mTempSquads.Clear();
        if (mTileSquads == null)
        {
            return mTempSquads;
        }

        int minX, maxX, minZ, maxZ;
        GetBlock(x, z, obstructionSize, out minX, out maxX, out minZ, out maxZ);
        for (int j = minZ; j < maxZ; ++j)
        {
            for (int i = minX; i < maxX; ++i)
            {
                if (!InBounds(i, j))
                {
                    continue;
                }
                List<FSquad> squads = mTileSquads[j * mSizeX + i];
                if (squads == null)
                {
                    continue;
                }
                for (int s = 0; s < squads.Count; ++s)
                {
                    // A squad that covers several tiles in the block is listed only once.
                    if (!mTempSquads.Contains(squads[s]))
                    {
                        mTempSquads.Add(squads[s]);
                    }
                }
            }
        }
        return mTempSquads;
    }

    protected bool IsBlockPassable(int x, int z, int obstructionSize, FSquad squad, FSquad ignoreSquad, List<FSquad> ignoreSquads, bool ignoreMovingSquads)
    {
        // This check also ensures every tile of the block is in bounds, which is why the loop
        // below indexes mTileSquads without calling InBounds.
        if (!IsTerrainTilePassable(x, z, obstructionSize))
        {
            return false;
        }

        int minX, maxX, minZ, maxZ;
        GetBlock(x, z, obstructionSize, out minX, out maxX, out minZ, out maxZ);
        for (int j = minZ; j < maxZ; ++j)
        {
            for (int i = minX; i < maxX; ++i)
            {
                List<FSquad> squads = mTileSquads[j * mSizeX + i];
                if (squads == null)
                {
                    continue;
                }
                for (int s = 0; s < squads.Count; ++s)
                {
                    FSquad other = squads[s];
                    if (other == squad || other == ignoreSquad)
                    {
                        continue;
                    }
                    if (ignoreSquads != null && ignoreSquads.Contains(other))
                    {
                        continue;
                    }
                    // Moving squads are skipped only when asked, and only if their AI reports
                    // IsMoving; every other squad on a tile blocks it.
                    if (ignoreMovingSquads && other.AI != null && other.AI.IsMoving)
                    {
                        continue;
                    }
                    return false;
                }
            }
        }
        return true;
    }

    protected void GetBlock(int x, int z, int obstructionSize, out int minX, out int maxX, out int minZ, out int maxZ)
    {
        int size = Mathf.Max(1, obstructionSize);
        // Worked example: size 3 at x 10 covers 9 to 11. For even sizes the half step rounds to
        // even, so size 2 at x 10 covers 10 to 11 and size 4 covers 8 to 11. Sizes below 1 count
        // as 1.
        minX = x - Mathf.RoundToInt((size - 1) * 0.5f);
        maxX = minX + size;
        minZ = z - Mathf.RoundToInt((size - 1) * 0.5f);
        maxZ = minZ + size;
    }

    protected bool InBounds(int x, int z)
    {
        return x >= 0 && z >= 0 && x < mSizeX && z < mSizeZ;
    }
}
