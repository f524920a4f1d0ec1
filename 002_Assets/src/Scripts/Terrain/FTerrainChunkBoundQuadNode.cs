/*
 * Builds a height-bounds quadtree over a square of terrain tiles and uses it to pick the terrain
 * with a ray. The constructor splits each node into four quarter-size children until the half size
 * would fall below cLeafLevelTileSize. Leaves scan the world terrain's corner heights to set their
 * box, and parents enlarge their box by each child's box. IntersectRay descends only into boxes
 * the ray hits and, in leaves, tests the two triangles of each tile.
 */
using UnityEngine;

public class FTerrainChunkBoundQuadNode
{
	public FTerrainChunkBoundQuadNode(int x, int z, int size, FTerrainChunkBoundQuadNode parent)
	{
		mParent = parent;

		// Example: size 16 gives children of size 8, then 4. At size 4 the half is 2, which is
		// below the limit, so a 16-tile root ends with 16 leaves of 4 × 4 tiles.
		int childSize = size / 2;

		if (childSize >= FTerrainChunkBoundQuadNode.cLeafLevelTileSize)
		{
			mSWChild = new FTerrainChunkBoundQuadNode(x, z, childSize, this);
			mSEChild = new FTerrainChunkBoundQuadNode(x + childSize, z, childSize, this);
			mNWChild = new FTerrainChunkBoundQuadNode(x, z + childSize, childSize, this);
			mNEChild = new FTerrainChunkBoundQuadNode(x + childSize, z + childSize, childSize, this);

			mBounds.Encapsulate(mSWChild.mBounds);
			mBounds.Encapsulate(mSEChild.mBounds);
			mBounds.Encapsulate(mNWChild.mBounds);
			mBounds.Encapsulate(mNEChild.mBounds);
		}
		else
		{
			float minHeight = float.MaxValue;
			float maxHeight = float.MinValue;

			// Uses <= so the far row and column of corner heights are included; a 4-tile leaf
			// reads 5 × 5 heights.
			for (int xx = 0; xx <= FTerrainChunkBoundQuadNode.cLeafLevelTileSize; xx++)
			{
				for (int zz = 0; zz <= FTerrainChunkBoundQuadNode.cLeafLevelTileSize; zz++)
				{
					int xTile = x + xx;
					int zTile = z + zz;

					float tileHeight = FApp.World.Terrain.GetTileHeight(xTile, zTile);

					minHeight 		= Mathf.Min(minHeight, tileHeight);
					maxHeight 		= Mathf.Max(maxHeight, tileHeight);
				}
			}

			Vector3 minVertex 		= new Vector3(x, minHeight, z);
			Vector3 maxVertex 		= new Vector3(x + size, maxHeight, z + size);

			mBounds.SetMinMax(minVertex, maxVertex);
		}
	}

	public bool IntersectRay(Ray ray, out float isectDist)
	{
		isectDist = -1;

		bool	intersects = mBounds.IntersectRay(ray);
		if (intersects == false)
		{
			return false;
		}

		// Children are tried in SW, SE, NW, NE order, and the first child that reports a hit ends
		// the search, with isectDist set by that child.
		if (mSWChild != null)
		{
			if (mSWChild.IntersectRay(ray, out isectDist) == true)
			{
				return true;
			}

			if (mSEChild.IntersectRay(ray, out isectDist) == true)
			{
				return true;
			}

			if (mNWChild.IntersectRay(ray, out isectDist) == true)
			{
				return true;
			}
		
			if (mNEChild.IntersectRay(ray, out isectDist) == true)
			{
				return true;
			}
		}
		else
		{
			// Leaf boxes start on whole tile indices, so rounding the min corner recovers the
			// leaf's first tile.
			int x = Mathf.RoundToInt(mBounds.min.x);
			int z = Mathf.RoundToInt(mBounds.min.z);

			for (int xx = 0; xx < FTerrainChunkBoundQuadNode.cLeafLevelTileSize; xx++)
			{
				for (int zz = 0; zz < FTerrainChunkBoundQuadNode.cLeafLevelTileSize; zz++)
				{
					int xTile = x + xx;
					int zTile = z + zz;

					float height11 = FApp.World.Terrain.GetTileHeight(xTile, zTile);
					float height21 = FApp.World.Terrain.GetTileHeight(xTile + 1, zTile);
					float height12 = FApp.World.Terrain.GetTileHeight(xTile, zTile + 1);
					float height22 = FApp.World.Terrain.GetTileHeight(xTile + 1, zTile + 1);

					Vector3 vertex11 = new Vector3(xTile, height11, zTile);
					Vector3 vertex21 = new Vector3(xTile + FTerrain.cTerrainTileSize.x, height21, zTile);
					Vector3 vertex12 = new Vector3(xTile, height12, zTile + FTerrain.cTerrainTileSize.z);
					Vector3 vertex22 = new Vector3(xTile + FTerrain.cTerrainTileSize.x, height22, zTile + FTerrain.cTerrainTileSize.z);

					// Same diagonal as the rendered mesh: triangles (11, 12, 21) and (21, 12, 22),
					// and the first one hit returns.
					intersects = FUtil.IntersectRayTriangle(ray, vertex11, vertex12, vertex21, ref isectDist);
					if (intersects)
					{
						return true;
					}
					else
					{
						intersects = FUtil.IntersectRayTriangle(ray, vertex21, vertex12, vertex22, ref isectDist);
						if (intersects)
						{
							return true;
						}
					}
				}
			}
		}

		return false;
	}


	// member variables

	private const int	cLeafLevelTileSize	= 4;

	protected FTerrainChunkBoundQuadNode	mNWChild;
	protected FTerrainChunkBoundQuadNode	mNEChild;
	protected FTerrainChunkBoundQuadNode	mSWChild;
	protected FTerrainChunkBoundQuadNode	mSEChild;
	protected FTerrainChunkBoundQuadNode	mParent;

	/// <summary>
	/// Starts as a zero-size box at the origin. Leaves replace it with SetMinMax, and parents
	/// enlarge it with Encapsulate.
	/// </summary>
	protected Bounds	mBounds				= new Bounds();
}
