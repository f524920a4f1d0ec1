/*
 * Holds a tile coordinate on the terrain grid, with x and z as tile indexes. It converts world
 * positions to tiles and back through FTerrain.cTerrainTileSize, and it counts tile steps to a
 * goal or to a target's footprint. It compares by value, so it works as a hash key.
 */
using System;
using UnityEngine;

public struct FPoint2 : IEquatable<FPoint2>
{
    public static readonly FPoint2 zero = new FPoint2(0, 0);

    public int x;
    public int z;

    public FPoint2(int x, int z)
    {
        this.x = x;
        this.z = z;
    }

    public FPoint2(FPoint2 p)
    {
        x = p.x;
        z = p.z;
    }

    public FPoint2(Vector3 worldPoint)
    {
        // Flooring, not truncation, puts negative positions in negative tiles: with tiles 2 units
        // wide, world x 5.9 gives tile 2 and -0.1 gives tile -1.
        x = Mathf.FloorToInt(worldPoint.x / FTerrain.cTerrainTileSize.x);
        z = Mathf.FloorToInt(worldPoint.z / FTerrain.cTerrainTileSize.z);
    }

    public void Invalidate()
    {
        x = -1;
        z = -1;
    }

    // world position of the tile; an offset of 0.5 is the tile's center
    public Vector3 ToVector3(float offset = 0.5f)
    {
        return new Vector3((x + offset) * FTerrain.cTerrainTileSize.x, 0f, (z + offset) * FTerrain.cTerrainTileSize.z);
    }

    // tile steps to the goal, or to the nearest tile under the target squad's or unit's obstruction
    public int ManhattanDistanceTo(FPoint2 goal, FUnit targetUnit, FSquad targetSquad)
    {
        // A target squad or unit replaces the goal tile: the distance is then measured to the edge
        // of its footprint.
        if (targetSquad != null)
        {
            return DistanceToFootprint(targetSquad.Position, targetSquad.GetObstructionSize());
        }
        if (targetUnit != null && targetUnit.Type != null)
        {
            return DistanceToFootprint(targetUnit.Position, targetUnit.Type.ObstructionSize);
        }
        return Math.Abs(x - goal.x) + Math.Abs(z - goal.z);
    }

    /// <summary>
    /// Spans size tiles around the tile under center and counts the steps outside that span on each
    /// axis, 0 when inside. With x 3 tiles around tile 4 the span is 3 to 5, so a point at x 5, z 2
    /// against a z span of 7 to 9 is 0 + 5 = 5 steps. RoundToInt rounds halves to even, so a size
    /// of 2 covers the centre tile and the next one up. Max keeps at least one tile for sizes under
    /// 1.
    /// </summary>
    private int DistanceToFootprint(Vector3 center, Vector3 size)
    {
        FPoint2 c = new FPoint2(center);
        int minX = c.x - Mathf.RoundToInt((size.x - 1) * 0.5f);
        int maxX = Mathf.Max(minX, minX + Mathf.RoundToInt(size.x) - 1);
        int minZ = c.z - Mathf.RoundToInt((size.z - 1) * 0.5f);
        int maxZ = Mathf.Max(minZ, minZ + Mathf.RoundToInt(size.z) - 1);
        int dx = Math.Max(0, Math.Max(minX - x, x - maxX));
        int dz = Math.Max(0, Math.Max(minZ - z, z - maxZ));
        return dx + dz;
    }

    public bool Equals(FPoint2 other)
    {
        return x == other.x && z == other.z;
    }

    public override bool Equals(object obj)
    {
        return obj is FPoint2 && Equals((FPoint2)obj);
    }

    public override int GetHashCode()
    {
        return (x * 397) ^ z;
    }

    public static bool operator ==(FPoint2 a, FPoint2 b)
    {
        return a.x == b.x && a.z == b.z;
    }

    public static bool operator !=(FPoint2 a, FPoint2 b)
    {
        return a.x != b.x || a.z != b.z;
    }
}
