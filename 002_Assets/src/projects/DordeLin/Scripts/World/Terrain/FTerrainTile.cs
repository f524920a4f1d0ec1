using System.Collections.Generic;
using UnityEngine;

//! FTerrainTile
/*! Instances of this class are managed by an FTerrain instance.
 *
 *  The base FTerrain class is able to work without manually creating FTerrainTile instances. All you need to if deriving off of FTerrain is define your own initialization functions to create and manage FTerrainTiles.
 */
public class FTerrainTile
{
	/// <summary>
	/// These values are steps on a 0..255 map scale, read back by FindOverrideTypeByMapValue.
	/// </summary>
	public enum PassabilityOverrideTypes
	{
		Impassable = 0,
		Passable = 128,
		Default = 255
	};

	// Protected data variables
	protected FPoint2 mPosition = new FPoint2(-1, -1);	///<Index of this tile in the FTerrain.
	protected FTerrainType mTerrainType = null;		///<Terrain type (pass in FApp.TerrainTypeManager values) and FTerrain.AddTerrainType() to create a new instance.
	protected float mHeight = 0f;				///<Height of the tile at this tile's position.
	protected PassabilityOverrideTypes mPassabilityOverride = PassabilityOverrideTypes.Default;	///<Overrides the terrain type's passability unless set to Default.

	// --- PROPERTIES ---
	public FPoint2 Position
	{ get { return mPosition; } set { mPosition = value; } }
	public FTerrainType TerrainType
	{ get { return mTerrainType; } set { mTerrainType = value; } }
	public float Height
	{ get { return mHeight; } set { mHeight = value; } }
	public PassabilityOverrideTypes PassabilityOverride
	{ 
		get { return mPassabilityOverride; } 
		set 
		{ 
			// Tiles on the terrain's outer row or column are always forced Impassable, whatever
			// value is given. Position must be set before this.
			if (mPosition.x == 0 || mPosition.z == 0 || mPosition.x == FApp.World.Terrain.SizeX-1 || mPosition.z == FApp.World.Terrain.SizeZ-1)
			{
				mPassabilityOverride = PassabilityOverrideTypes.Impassable;
			}
			else
			{
				mPassabilityOverride = value;
			}
		} 
	}

	public bool Impassable
	{
		get
		{
			// Any override other than Default beats the terrain type. A tile with no type counts
			// as passable.
			if (mPassabilityOverride != PassabilityOverrideTypes.Default)
			{
				return (mPassabilityOverride == PassabilityOverrideTypes.Impassable);
			}

			if (mTerrainType == null)
			{
				return false;
			}

			return mTerrainType.Impassable;
		}
	}

	public FTerrainTile()
	{
	}

	//! Returns the center in world coordinates based on the grid spot.
	/*! The Y value is always 0. Developer should set the position's height based on the data stored in this tile as it sees fit. */
	public UnityEngine.Vector3 GetCenterInWorldCoords()
	{
		return new UnityEngine.Vector3((Position.x + 0.5f) * FTerrain.cTerrainTileSize.x, 0f, (Position.z + 0.5f) * FTerrain.cTerrainTileSize.z);
	}

	public bool IsTerrainPassableFor(FSquad squad)
	{
		if (squad == null)
		{
			return false;
		}

		if (FApp.World.Terrain.ObstructionManager == null)
		{
			return false;
		}

		int obstructionSize = squad.GetMaxObstructionSize();
		return FApp.World.Terrain.ObstructionManager.IsTerrainTilePassable(Position.x, Position.z, obstructionSize);
	}

	public bool IsPassableFor(FSquad squad, FSquad ignoreSquad, List<FSquad> ignoreSquads, bool ignoreMovingSquads, List<FSquad> avoidSquads)
	{
		if (squad == null)
		{
			return false;
		}

		if (FApp.World.Terrain.ObstructionManager == null)
		{
			return false;
		}

		// Obstructions are checked first. The safe-radius pass below runs only if the tile is
		// still passable.
		bool passable = FApp.World.Terrain.ObstructionManager.IsTilePassableFor(Position.x, Position.z, squad, ignoreSquad, ignoreSquads, ignoreMovingSquads);

		if (passable && avoidSquads != null)
		{
			float squadSafeRadius = squad.Type.BattlegroundSafeRadius;

			int count = avoidSquads.Count;
			Vector3 center = GetCenterInWorldCoords();
			for (int i=0; i<count; ++i)
			{
				if (squad == avoidSquads[i])
				{
					continue;
				}

				if (ignoreSquad == avoidSquads[i])
				{
					continue;
				}

				if (ignoreSquads != null)
				{
					if (ignoreSquads.Contains(avoidSquads[i]))
					{
						continue;
					}
				}

				float distance = avoidSquads[i].DistanceToObstruction(center, squad.GetObstructionSize());
				// The tile is blocked if it lies inside either squad's safe radius.
				if (distance < avoidSquads[i].Type.BattlegroundSafeRadius || distance < squadSafeRadius)
				{
					passable = false;
					break;
				}
			}
		}

		return passable;
	}

	public bool IsPassableFor(FItemType itemType, FSquad ignoreSquad, List<FSquad> ignoreSquads, bool ignoreMovingSquads, List<FSquad> avoidSquads)
	{
		if (itemType == null)
		{
			return false;
		}

		if (FApp.World.Terrain.ObstructionManager == null)
		{
			return false;
		}

		bool passable = FApp.World.Terrain.ObstructionManager.IsTilePassableFor(Position.x, Position.z, itemType, ignoreSquad, ignoreSquads, ignoreMovingSquads);

		if (passable && avoidSquads != null)
		{
			float squadSafeRadius = itemType.BattlegroundSafeRadius;

			int count = avoidSquads.Count;
			Vector3 center = GetCenterInWorldCoords();
			for (int i=0; i<count; ++i)
			{
				// There is no self check here, since an item is never in the squad list.
				if (ignoreSquad == avoidSquads[i])
				{
					continue;
				}

				if (ignoreSquads != null)
				{
					if (ignoreSquads.Contains(avoidSquads[i]))
					{
						continue;
					}
				}

				float distance = avoidSquads[i].DistanceToObstruction(center, itemType.ObstructionSize);
				if (distance < avoidSquads[i].Type.BattlegroundSafeRadius || distance < squadSafeRadius)
				{
					passable = false;
					break;
				}
			}
		}

		return passable;
	}

	//! Returns true if the terrain tile is passable. Does not consider mimimum tiles of the obstructionSize.
	public bool IsTerrainPassable(int obstructionSize = 1)
	{
		if (FApp.World.Terrain.ObstructionManager == null)
		{
			return false;
		}

		return FApp.World.Terrain.ObstructionManager.IsTerrainTilePassable(Position.x, Position.z, obstructionSize);
	}

	//! Returns true if the terrain tile is passable.
	public bool IsPassable(int obstructionSize = 1)
	{
		if (FApp.World.Terrain.ObstructionManager == null)
		{
			return false;
		}

		return FApp.World.Terrain.ObstructionManager.IsTilePassable(Position.x, Position.z, obstructionSize);
	}

	public void GetObstructingSquads(int obstructionSize, out List<FSquad> list)
	{
		list = null;
		List<FSquad> obstructing = FApp.World.Terrain.ObstructionManager.GetObstructingSquadsAtLocation(Position.x, Position.z, obstructionSize);
		if (obstructing != null)
		{
			// A copy, so the caller can change it without touching the manager's list. The result
			// is null when nothing is returned.
			list = new List<FSquad>(obstructing);
		}
	}

	/// <summary>
	/// Maps a 0..1 map value to the nearest override. For example, 0.4 gives 102, which is
	/// Passable, and 0.25 gives 63, which is Impassable. The cast truncates. On a tie, the lower
	/// value wins because only a strictly smaller distance replaces it.
	/// </summary>
	public static PassabilityOverrideTypes FindOverrideTypeByMapValue(float v)
	{
		int vInt = Mathf.Clamp((int)(v*255f), 0, 255);

		PassabilityOverrideTypes[] values = (PassabilityOverrideTypes[])System.Enum.GetValues(typeof(PassabilityOverrideTypes));

		PassabilityOverrideTypes selType = values[0];
		int selDistance = System.Math.Abs(vInt - (int)values[0]);

		for (int i=1; i<values.Length; ++i)
		{
			int distance = System.Math.Abs(vInt - (int)values[i]);

			if (distance < selDistance)
			{
				selType = values[i];
				selDistance = distance;
			}
		}

		return selType;
	}
}
