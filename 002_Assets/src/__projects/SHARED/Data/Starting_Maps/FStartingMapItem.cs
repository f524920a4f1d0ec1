/*
 * Describes one item placed on a starting map and turns it into a live squad or unit in
 * FApp.World. It holds a tile position with a sub-tile offset, a rotation and an owner. It names
 * what to spawn in one of four ways: abstract type, loot table, defense or item type. It also
 * holds trigger, control point, guard and leader links, stored by name. An item can be built from
 * an existing squad, unit or battleground placement, or read from and written to an XML "Tile"
 * element. SpawnItem creates the object and remembers it, and the forwarding setters keep that
 * created squad or unit in step with later edits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Valleza.Server.Data;

public class FStartingMapItem {
    /// <summary>
    /// -1 in X or Z means no tile has been set; LoadXml uses the same default when the attribute is
    /// missing.
    /// </summary>
    protected int mX = -1;                    //In tile terms
    protected int mZ = -1;
    /// <summary>
    /// Only the x and z parts are saved, and LoadXml always sets y to 0.
    /// </summary>
    protected Vector3 mOffset = Vector3.zero; //In world terms, this is typically < 1.0f * TileScale
    /// <summary>
    /// Radians, measured from +Z toward +X. A facing of (1,0,0) gives Atan2(1,0) = π/2, which is
    /// saved as 90 degrees.
    /// </summary>
    protected float mRotation;
    protected FPlayer mPlayer;
    protected FItemType mItemType;
    protected string mLootTableName;
    /// <summary>
    /// Has no public property; it is set only by LoadXml and Copy. When valid, it takes priority
    /// over every other type source in both SaveXml and SpawnItem.
    /// </summary>
    protected string mAbstractType;
    protected string mTriggerName;
    protected string mControlPointName;
    protected string mControlPointItemType;
    protected string mGuardTargetName;
    protected string mHeroTypeName;
    protected string mLeaderName;
    /// <summary>
    /// -1 means not set; only values above zero are saved or applied to a spawned unit.
    /// </summary>
    protected int mHitpoints = -1;
    protected bool mSkipDeathReplacement;
    /// <summary>
    /// float.MaxValue in a coordinate means no point is set. SaveXml and SpawnItem use these
    /// vectors only when both coordinates are below MaxValue.
    /// </summary>
    protected Vector2 mSpawnAt = new Vector2(float.MaxValue, float.MaxValue);
    protected Vector2 mRallyAt = new Vector2(float.MaxValue, float.MaxValue);
    /// <summary>
    /// Filled by the squad, unit and placement constructors or by SpawnItem. The forwarding setters
    /// push their changes onto these objects.
    /// </summary>
    protected FSquad mCreatedSquad;
    protected FUnit mCreatedUnit;
    protected FDefense mDefense;
    /// <summary>
    /// Chooses which item type the defense yields in SpawnItem. The placement constructor fills it
    /// from the placement's XP.
    /// </summary>
    protected int mDefenseLevel;
    public int X { get { return mX; } set { mX = value; } }
    public int Z { get { return mZ; } set { mZ = value; } }
    public Vector3 Offset { get { return mOffset; } set { mOffset = value; } }

    public FPlayer Player { get { return mPlayer; } set { mPlayer = value; } }
    /// <summary>
    /// Read-only; it is set only by the squad and unit constructors and by LoadXml.
    /// </summary>
    public FItemType ItemType { get { return mItemType; } }
    public string LootTableName { get { return mLootTableName; } set { mLootTableName = value; } }
    /// <summary>
    /// TriggerName, ControlPointName, GuardTargetName and SkipDeathReplacement route through Set
    /// methods that also update the created objects; the other setters only store the value.
    /// </summary>
    public string TriggerName { get { return mTriggerName; } set { SetTriggerName(value); } }
    public string ControlPointName { get { return mControlPointName; } set { SetControlPointName(value); } }
    public string ControlPointItemType { get { return mControlPointItemType; } set { mControlPointItemType = value; } }
    public string GuardTargetName { get { return mGuardTargetName; } set { SetGuardTargetName(value); } }
    public string HeroTypeName { get { return mHeroTypeName; } set { mHeroTypeName = value; } }
    public string LeaderName { get { return mLeaderName; } set { mLeaderName = value; } }
    public int Hitpoints { get { return mHitpoints; } set { mHitpoints = value; } }
    public bool SkipDeathReplacement { get { return mSkipDeathReplacement; } set { SetSkipDeathReplacement(value); } }
    public Vector2 SpawnAt { get { return mSpawnAt; } set { mSpawnAt = value; } }
    public Vector2 RallyAt { get { return mRallyAt; } set { mRallyAt = value; } }

    public FSquad CreatedSquad { get { return mCreatedSquad; } set { mCreatedSquad = value; } }
    public FUnit CreatedUnit { get { return mCreatedUnit; } set { mCreatedUnit = value; } }
    public FDefense Defense { get { return mDefense; } set { mDefense = value; } }
    /// <summary>
    /// Negative levels clamp to zero, so assigning -3 stores 0.
    /// </summary>
    public int DefenseLevel { get { return mDefenseLevel; } set { mDefenseLevel = Mathf.Max(0,value); } }

    /// <summary>
    /// Leaves every field at its default; Copy starts from this.
    /// </summary>
    public FStartingMapItem() { }

    /// <summary>
    /// Captures the position, owner and type of a squad that already exists, and links it as the
    /// created squad so later setter changes reach it.
    /// </summary>
    public FStartingMapItem(FSquad squad) {
        SetPosition(squad.Position);
        mPlayer = squad.Player;
        mItemType = squad.Type;
        mCreatedSquad = squad;
        UpdateRotation();
    }

    public FStartingMapItem(FUnit unit) {
        SetPosition(unit.Position);
        mPlayer = unit.Player;
        mItemType = unit.Type;
        mCreatedUnit = unit;
        UpdateRotation();
    }

    /// <summary>
    /// If the placement lacks a valid defense name, a squad or a valid trigger name, the item stays
    /// at its defaults (tile -1,-1, no player). No item type is set here; the defense supplies one
    /// at spawn time, and the offset stays zero.
    /// </summary>
    public FStartingMapItem(FBattlegroundPlacement placement) {
        if (!placement.DefenseName.Valid() || placement.Squad == null || !placement.TriggerName.Valid()) {
            return;
        }
        mX = placement.X;
        mZ = placement.Z;

        mPlayer = placement.Squad.Player;
        mCreatedSquad = placement.Squad;
        mTriggerName = placement.TriggerName;
        mDefense = placement.Defense;
        mDefenseLevel = placement.XP;

        UpdateRotation();
    }

    /// <summary>
    /// Every setting is duplicated except the created squad and unit. The copy is therefore not
    /// linked to any live object, and its setters change only itself.
    /// </summary>
    public FStartingMapItem Copy() {
        FStartingMapItem copy = new FStartingMapItem();
        copy.mX = mX;
        copy.mZ = mZ;
        copy.mOffset = mOffset;
        copy.mRotation = mRotation;
        copy.mPlayer = mPlayer;
        copy.mItemType = mItemType;
        copy.mLootTableName = mLootTableName;
        copy.mAbstractType = mAbstractType;
        copy.mTriggerName = mTriggerName;
        copy.mControlPointName = mControlPointName;
        copy.mControlPointItemType = mControlPointItemType;
        copy.mGuardTargetName = mGuardTargetName;
        copy.mHeroTypeName = mHeroTypeName;
        copy.mLeaderName = mLeaderName;
        copy.mHitpoints = mHitpoints;
        copy.mSkipDeathReplacement = mSkipDeathReplacement;
        copy.mSpawnAt = mSpawnAt;
        copy.mRallyAt = mRallyAt;
        copy.mDefense = mDefense;
        copy.mDefenseLevel = mDefenseLevel;
        return copy;
    }

    /// <summary>
    /// The tile is clamped, but the offset needs a real tile. When the point lies off the terrain,
    /// the clamped tile is stored and the previous offset is kept. Example: a tile centred at
    /// (10,0,20) and pos (10.3,0,19.8) give an offset of (0.3,0,-0.2).
    /// </summary>
    public void SetPosition(Vector3 pos) {
        //By allowing off map tiles, moving the object on or off the map is simpler if the map changes size
        FPoint2 tilePos = FApp.World.GetTilePosFromWorldPointClamped(pos);
        mX = tilePos.x;
        mZ = tilePos.z;

        FTerrainTile tileAtPos = FApp.World.GetTileFromWorldPoint(pos);
        if (tileAtPos == null) { return; }
        Vector3 tileCenter = tileAtPos.GetCenterInWorldCoords();
        mOffset = pos - tileCenter;
    }


    /// <summary>
    /// Inverse of SetPosition: the tile centre plus the offset. It returns Vector3.zero when the
    /// tile does not exist on the terrain.
    /// </summary>
    public Vector3 GetPosition() {
        FTerrainTile tile = FApp.World.GetTileFromTilePosition(mX, mZ); //returns null if the tile doesn't exist on the terrain
        if (tile == null) { return Vector3.zero; }

        Vector3 worldPos = tile.GetCenterInWorldCoords();
        worldPos += mOffset;

        return worldPos;
    }

    /// <summary>
    /// A created squad's facing wins over a created unit's forward vector. With neither object
    /// present, the rotation is left unchanged.
    /// </summary>
    public void UpdateRotation() {
        if (CreatedSquad != null) {
            mRotation = Mathf.Atan2(CreatedSquad.Facing.x, CreatedSquad.Facing.z);
        } else if (CreatedUnit != null) {
            mRotation = Mathf.Atan2(CreatedUnit.Forward.x, CreatedUnit.Forward.z);
        }
    }

    public void SetPlayer(int playerIndex) {
        // Nothing happens if the player is unchanged or if the index falls outside 0 to
        // NumberPlayers-1.
        if (Player != null && Player.ID == playerIndex) { return; }
        if (playerIndex < 0 || playerIndex >= FApp.World.NumberPlayers) { return; }
        Player = FApp.World.GetPlayer(playerIndex);

        if (CreatedSquad != null) {
            CreatedSquad.SetPlayer(null); //Important to clear it first, because SetPlayer() doesn't do much unless the player match
            CreatedSquad.SetPlayer(Player);
        } else if (CreatedUnit != null) {
            // Units are reassigned by index, while squads take the player object.
            CreatedUnit.SetPlayerID(playerIndex);
        }
    }
    /// <summary>
    /// Sets the name on the created squad and unit alike, when they exist.
    /// </summary>
    public void SetTriggerName(string triggerName) {
        mTriggerName = triggerName;
        if (mCreatedSquad != null) { mCreatedSquad.TriggerName = triggerName; }
        if (mCreatedUnit != null) { mCreatedUnit.TriggerName = triggerName; }
    }

    /// <summary>
    /// Does nothing when the name is unchanged. Otherwise the created squad is first removed from
    /// its old control point's build sites, then attached to the squad whose trigger name matches.
    /// If no squad matches, the created squad keeps no control point, but the name is still stored.
    /// </summary>
    public void SetControlPointName(string controlPointName) {
        if (mControlPointName == controlPointName) { return; }

        if (mCreatedSquad != null) {
            if (mCreatedSquad.ControlPoint != null) {
                mCreatedSquad.ControlPoint.RemoveBuildSite(mCreatedSquad);
                mCreatedSquad.ControlPoint = null;
            }

            FSquad cp = FApp.World.GetSquadByTriggerName(controlPointName);
            if (cp != null) {
                mCreatedSquad.ControlPoint = cp;
                cp.AddBuildSite(mCreatedSquad);
            }
        }
        mControlPointName = controlPointName;
    }

    /// <summary>
    /// Follows the same steps as SetControlPointName, using guard and guardian lists instead of
    /// build sites.
    /// </summary>
    public void SetGuardTargetName(string guardTargetName) {
        if (mGuardTargetName == guardTargetName) { return; }

        if (mCreatedSquad != null) {
            if (mCreatedSquad.GuardTarget != null) {
                mCreatedSquad.GuardTarget.RemoveGuardian(mCreatedSquad);
                mCreatedSquad.GuardTarget = null;
            }

            FSquad guard = FApp.World.GetSquadByTriggerName(guardTargetName);
            if (guard != null) {
                mCreatedSquad.GuardTarget = guard;
                guard.AddGuardian(mCreatedSquad);
            }
        }
        mGuardTargetName = guardTargetName;
    }

    public void SetSkipDeathReplacement(bool v) {
        if (mSkipDeathReplacement == v) { return; }
        mSkipDeathReplacement = v;
        // Only squads carry this flag; a created unit is not touched.
        if (mCreatedSquad != null) { mCreatedSquad.SkipDeathReplacement = v; }
    }

    /// <summary>
    /// Replaces the "%gid" wildcard in the names with the given group ID.
    /// </summary>
    public void ReplaceWildcardStrings(int groupID) {
        // With groupID 3, the name "Gate_%gid" becomes "Gate_3". The assignments go through the
        // properties, so the trigger, control point and guard renames also relink the created
        // objects.
        string groupIDStr = groupID.ToString();
        if (TriggerName != null) { TriggerName = TriggerName.Replace("%gid", groupIDStr); }
        if (ControlPointName != null) { ControlPointName = ControlPointName.Replace("%gid", groupIDStr); }
        if (GuardTargetName != null) { GuardTargetName = GuardTargetName.Replace("%gid", groupIDStr); }
        if (LeaderName != null) { LeaderName = LeaderName.Replace("%gid", groupIDStr); }
    }

    //*************************** Load/Save Xml ***************************
    public bool LoadXml(System.Xml.XmlElement root, bool checkValidPlayer) {
        // Without a world, the method fails before any field is changed.
        if (FApp.World == null) { return false; }
        mX = root.GetAttrib<int>("X", -1);
        mZ = root.GetAttrib<int>("Z", -1);

        float offsetX = root.GetAttrib<float>("OffsetX", 0.0f);
        float offsetZ = root.GetAttrib<float>("OffsetZ", 0.0f);
        mOffset.Set(offsetX, 0.0f, offsetZ);

        // Read as degrees and converted to radians, matching SaveXml, which writes whole degrees.
        mRotation = root.GetAttrib("Rotation", 0) * Mathf.Deg2Rad;

        // The attribute holds a player name, matching what SaveXml writes.
        if (root.HasAttribute("Player")) { mPlayer = FApp.World.GetPlayer(root.GetAttribute("Player")); }
        // With checkValidPlayer set, a missing or unknown player fails the load.
        if (checkValidPlayer && mPlayer == null) { return false; }

        // Type sources are checked in the order abstract type, loot table, defense, item; the
        // first valid one wins and later ones are not read. This is the same priority SaveXml and
        // SpawnItem use.
        mAbstractType = root.GetAttribute("AbstractItem");
        if (!mAbstractType.Valid()) {
            mLootTableName = root.GetAttribute("LootItem");
            FLootTable lootTable = null;
            if (mLootTableName.Valid()) {
                lootTable = FApp.LootTableManager.GetLootTable(mLootTableName);
                if (lootTable == null) {
                    //An unknown loot table name is cleared
                    mLootTableName = string.Empty;
                }
            }
            if (lootTable == null) {
                string defenseName = root.GetAttribute("DefenseName");
                if (defenseName.Valid()) {
                    FApp.DefenseManager.GetDefense(defenseName, out mDefense);
                }
                if (mDefense == null) {     //Couldn't find or create a defense
                    string itemName = root.GetAttribute("Item");
                    if (itemName.Valid()) {
                        // The item name resolves against the player's own types when a player is
                        // known, otherwise against the defaults. An unknown name fails the load
                        // after the position and player fields are already overwritten, but a
                        // missing Item attribute does not fail it.
                        if (mPlayer != null) {
                            mItemType = mPlayer.GetItemType(itemName);
                        } else {
                            mItemType = FApp.ItemTypeManager.GetDefaultType(itemName);
                        }
                        if (mItemType == null) { return false; }
                    }
                }
            }
        }

        // These are read whatever type source was chosen. They go straight into the fields, not
        // through the setters, so no live objects are updated.
        mTriggerName = root.GetAttrib<string>("TriggerName");
        mControlPointName = root.GetAttribute("ControlPoint");
        mControlPointItemType = root.GetAttribute("ControlPointItemType");
        mGuardTargetName = root.GetAttribute("Guard");
        mHeroTypeName = root.GetAttribute("HeroType");
        mLeaderName = root.GetAttribute("Leader");

        // Missing spawn and rally attributes fall back to float.MaxValue, meaning unset.
        mSpawnAt.x = root.GetAttrib("SpawnAtTileX", float.MaxValue);
        mSpawnAt.y = root.GetAttrib("SpawnAtTileY", float.MaxValue);
        mRallyAt.x = root.GetAttrib("RallyAtTileX", float.MaxValue);
        mRallyAt.y = root.GetAttrib("RallyAtTileY", float.MaxValue);
        mHitpoints = root.GetAttrib("Hitpoints", -1);
        mSkipDeathReplacement = root.GetAttrib("SkipDeathReplacement", false);
        return true;
    }

    /// <summary>
    /// Adds a "Tile" child under root. Offsets and rotation within FUtil.Epsilon of zero, empty
    /// strings and unset points or hitpoints are left out. The method always returns true.
    /// </summary>
    public bool SaveXml(System.Xml.XmlElement root) {
        System.Xml.XmlElement elem = root.AddChild("Tile");
        elem.AddAttribute("X", mX);
        elem.AddAttribute("Z", mZ);
        if (Mathf.Abs(mOffset.x) > FUtil.Epsilon) { elem.AddAttribute("OffsetX", mOffset.x); }
        if (Mathf.Abs(mOffset.z) > FUtil.Epsilon) { elem.AddAttribute("OffsetZ", mOffset.z); }
        if (mPlayer != null) { elem.AddAttribute("Player", mPlayer.Name); }
        if (Mathf.Abs(mRotation) > FUtil.Epsilon) {
            // The cast truncates, so 0.5 rad (about 28.6°) is saved as 28.
            elem.AddAttribute("Rotation", (int)(mRotation * Mathf.Rad2Deg));
        }
        // Only one type source is written, in the same priority order LoadXml reads.
        if (mAbstractType.Valid()) {
            elem.AddAttribute("AbstractItem", mAbstractType);
        } else if (mLootTableName.Valid()) {
            elem.AddAttribute("LootItem", mLootTableName);
        } else if (mDefense != null) {
            elem.AddAttribute("DefenseName", mDefense.Name);
            elem.AddAttribute("DefenseLevel", mDefenseLevel);
        } else if (mItemType != null) {
            elem.AddAttribute("Item", mItemType.Name);
        }

        if (mTriggerName.Valid()) { elem.AddAttribute("TriggerName", mTriggerName); }
        if (mControlPointName.Valid()) { elem.AddAttribute("ControlPoint", mControlPointName); }
        if (mControlPointItemType.Valid()) { elem.AddAttribute("ControlPointItemType", mControlPointItemType); }
        if (mGuardTargetName.Valid()) { elem.AddAttribute("Guard", mGuardTargetName); }
        if (mHeroTypeName.Valid()) { elem.AddAttribute("HeroType", mHeroTypeName); }
        if (mLeaderName.Valid()) { elem.AddAttribute("Leader", mLeaderName); }

        if (mSpawnAt.x < float.MaxValue && mSpawnAt.y < float.MaxValue) {
            elem.AddAttribute("SpawnAtTileX", mSpawnAt.x);
            elem.AddAttribute("SpawnAtTileY", mSpawnAt.y);
        }

        if (mRallyAt.x < float.MaxValue && mRallyAt.y < float.MaxValue) {
            elem.AddAttribute("RallyAtTileX", mRallyAt.x);
            elem.AddAttribute("RallyAtTileY", mRallyAt.y);
        }

        if (mHitpoints > 0) {
            elem.AddAttribute("Hitpoints", mHitpoints);
        }

        if (mSkipDeathReplacement) { elem.AddAttribute("SkipDeathReplacement", true); }
        return true;
    }


    //Instantiates or updates the item.  If overridePos is set, use that world position instead of the one on the tile
    public bool SpawnItem(Vector3? overridePos) {
        // Resolves a spawn type by priority, computes the world position, then creates a squad or
        // unit and applies the stored links. It returns false when there is no world or terrain,
        // no type resolves, the tile is invalid, no passable tile is found or creation fails.
        if (FApp.World == null) { return false; }
        FTerrain terrain = FApp.World.Terrain;
        if (terrain == null) { return false; }

        //There are a number of ways to specify the the item type.
        FItemType spawnType = null;
        if (mAbstractType.Valid()) {
            // The type is picked at random on each call, so repeated spawns can differ; the pick
            // is then mapped to the player's own version.
            spawnType = FApp.ItemTypeManager.GetRandomTypeWithAbstractType(mAbstractType);
            if (spawnType != null) {
                spawnType = mPlayer.GetItemType(spawnType);
            }
        }
        if (spawnType == null && mLootTableName.Valid()) {
            FLootTable lootTable = FApp.LootTableManager.GetLootTable(mLootTableName);
            if (lootTable != null) {
                List<FItemType> loot = FApp.ItemTypeManager.RollItems(mPlayer, lootTable, null, null);
                if (loot != null && loot.Count > 0) {
                    // Only the first rolled item is used.
                    spawnType = loot[0];
                }
            }
        }
        if (spawnType == null && mDefense != null) {
            // The defense level selects which of the defense's types is spawned.
            spawnType = mDefense.GetItemType(mDefenseLevel);
            if(spawnType != null) {
                spawnType = mPlayer.GetItemType(spawnType);
            }
        }
        if (spawnType == null && mItemType != null) {
            spawnType = mItemType;
        }
        if (spawnType == null) { return false; }

        Vector3 worldPos = Vector3.zero;
        // An override position skips the tile lookup and the passability move.
        if (overridePos != null) {
            worldPos = overridePos.Value;
        } else { //Position is specified via this starting map item
            FTerrainTile tile = terrain.GetTile(mX, mZ);
            if(tile == null || tile.TerrainType == null) { return false; }

            // Only moveable types are relocated; a fixed item is placed on its tile even when that
            // tile is impassable. The lambda accepts only non-null, passable tiles.
            if (spawnType.Moveable && !tile.IsPassable(1)) { //Move the target tile to a passable tile if the unit can move
                FPoint2 pt = terrain.FindClosestPassableTile(new FPoint2(mX, mZ), (FTerrainTile tileToTest) => {
                    if (tileToTest == null) {
                        return false;
                    }
                    if (!tileToTest.IsPassable(1)) {
                        return false;
                    }
                    return true;
                });
                FTerrainTile newTile = terrain.GetTile(pt.x, pt.z);
                // The returned point is checked again, and the spawn fails if it is still not
                // passable.
                if (newTile == null || !newTile.IsPassable(1)) { return false; }

                tile = newTile;
            }

            worldPos = tile.GetCenterInWorldCoords();
            // The stored offset is applied to whichever tile was finally chosen.
            worldPos += mOffset;
        }

        if (spawnType.IsSquad) {
            FSquad newSquad = null;
            // With a defense, the squad comes from a battleground placement built from this item
            // rather than from CreateSquad, so worldPos is not used on this path.
            if(mDefense != null) {
                FBattlegroundPlacement placement = new FBattlegroundPlacement(this);
                if (!FApp.World.AddBattlegroundPlacementToWorld(placement, mPlayer, true, true)) {
                    return false;
                }
                newSquad = placement.Squad;

            }
            else {  
                newSquad = FApp.World.CreateSquad(spawnType, worldPos, mPlayer);
            }
            if (newSquad == null) { return false; }

            if (Mathf.Abs(mRotation) > FUtil.Epsilon) { newSquad.RotateFacing(mRotation); }
            if (mTriggerName.Valid()) { newSquad.TriggerName = mTriggerName; }
            if (mControlPointItemType.Valid()) { newSquad.ControlPointItemType = mControlPointItemType; }
            // Control point, guard and leader links are resolved by trigger name at spawn time, so
            // their targets must already be spawned for the link to form.
            if (mControlPointName.Valid()) {
                FSquad cp = FApp.World.GetSquadByTriggerName(mControlPointName);
                if (cp != null) {
                    newSquad.ControlPoint = cp;
                    cp.AddBuildSite(newSquad);
                }
            }

            if (mGuardTargetName.Valid()) {
                FSquad guard = FApp.World.GetSquadByTriggerName(mGuardTargetName);
                if (guard != null) {
                    newSquad.GuardTarget = guard;
                    guard.AddGuardian(newSquad);
                }
            }

            if (mSpawnAt.x < float.MaxValue && mSpawnAt.y < float.MaxValue) { newSquad.SpawnAtTile = mSpawnAt; }
            if (mRallyAt.x < float.MaxValue && mRallyAt.y < float.MaxValue) { newSquad.RallyAtTile = mRallyAt; }

            // Always assigned, so a false value also overwrites the new squad's setting.
            newSquad.SkipDeathReplacement = mSkipDeathReplacement;
            mCreatedSquad = newSquad;
        } else {
            FUnit newUnit = FApp.World.CreateUnit(spawnType, worldPos, mPlayer, null);
            if (newUnit == null) { return false; }

            if (Mathf.Abs(mRotation) > FUtil.Epsilon) { newUnit.Rotate(mRotation); }
            if (mTriggerName.Valid()) { newUnit.TriggerName = mTriggerName; }
            // Hitpoints are applied only when a positive value was stored.
            if (mHitpoints > 0) { newUnit.SetHitpointsOnLoad(mHitpoints); }

            if (mLeaderName.Valid()) {
                FSquad squad = FApp.World.GetSquadByTriggerName(mLeaderName);
                // The unit joins the leader squad only if that squad's type can train the unit's
                // type; otherwise it stays on its own.
                if (squad != null && squad.Type.CanTrain(newUnit.Type)) {
                    squad.AddUnit(newUnit, false, false);
                }
            }
            mCreatedUnit = newUnit;
        }

        return true;
    }
}
