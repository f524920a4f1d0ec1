/*
 * Turns taps on the game world into world commands and moves the camera over the terrain. A tap
 * first gathers the squads under the touch and orders them by a relationship priority list. When
 * the control player has a non-building squad selected, enemies rank above allies, and a cache or
 * attack target that squad can act on is swapped to the front. The first squad in the list is
 * passed to the world as a squad tap; with none, the terrain hit point becomes a ground tap. The
 * camera helpers shift a squad's position along the view ray down to height zero, then centre on
 * it or nudge it inside a screen safe zone. MoveCameraSoSquadOnscreen reads the safe-zone offsets
 * that CalculateLookAtPosBoundaries stores.
 */
using System;
using Random = System.Random;
using System.Collections.Generic;
using UnityEngine;

public class FWorldTouchableInterface : FCameraTouchableInterface
{
    protected enum SquadRelationships
    {
        SelfSquad,
        SelfBuilding,
        AllySquad,
        AllyBuilding,
        EnemySquad,
        EnemyBuilding,
    };


    public FWorldTouchableInterface(Camera camera)
        : base(camera)
    {
        mStartZoomDistance = 55.0f;
    }

    public override int TouchPriority
    {
        get { return -100000; }
    }

    /// <summary>
    /// True only when the world reports a control-player selection and at least one selected squad
    /// is not a building. An empty selection leaves allBuildings true, so the result is false.
    /// </summary>
    protected bool IsControlPlayerSquadSelected()
    {
        if (FApp.World == null)
        {
            return false;
        }

        if (FApp.World.IsControlPlayerSquadSelected() == false)
        {
            return false;
        }

        if (FApp.World.SelectedSquads == null)
        {
            return false;
        }

        bool allBuildings = true;
        for (int i = 0; i < FApp.World.SelectedSquads.Count; i++)
        {
            FSquad squad = FApp.World.SelectedSquads[i];
            if (squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building) == false)
            {
                allBuildings = false;
                break;
            }
        }

        return allBuildings == false;
    }

    /// <summary>
    /// Builds a priority order, collects the squads under the tap in that order, and hands the
    /// first non-null one to the world. The ground is used only when no squad matched.
    /// </summary>
    protected override void TapHandler(Vector3 screenPos)
    {
        ///////////////////////////////////////
        // figure out how we prioritize our clicks
        SquadRelationships[] priorities = new SquadRelationships[6];
        // The default order puts own units first, then allies, then enemies, with squads before
        // buildings in each group.
        priorities[0] = SquadRelationships.SelfSquad;
        priorities[1] = SquadRelationships.SelfBuilding;
        priorities[2] = SquadRelationships.AllySquad;
        priorities[3] = SquadRelationships.AllyBuilding;
        priorities[4] = SquadRelationships.EnemySquad;
        priorities[5] = SquadRelationships.EnemyBuilding;

        // if we have a player squad selected, flip our priorities for enemies and allies
        // this is a little special case but it's so that we can touch_attack
        if (IsControlPlayerSquadSelected() == true)
        {
            priorities[0] = SquadRelationships.SelfSquad;
            priorities[1] = SquadRelationships.SelfBuilding;
            priorities[2] = SquadRelationships.EnemySquad;
            priorities[3] = SquadRelationships.EnemyBuilding;
            priorities[4] = SquadRelationships.AllySquad;
            priorities[5] = SquadRelationships.AllyBuilding;
        }

        // see if there are any nearby squads, sorted by our priority list
        List<FSquad> squads = null;
        // The out list stays null when the raycast misses or no squad fits any category.
        GetSquadAtScreenPos(screenPos, priorities, out squads);

        // special case - we have a player squad selected, didn't tap on our own squad/base
        if (squads != null && IsControlPlayerSquadSelected() == true)
        {
            // This may swap a collectable cache or an attackable non-ally into index 0 in place,
            // so the loop below taps that target first.
            CheckForWorkableSquad(squads);
        }

        // process
        if (squads != null)
        {
            // The return after the first non-null entry stops the tap from also reaching the
            // ground.
            for (int i = 0; i < squads.Count; i++)
            {
                if (squads[i] != null)
                {
                    FApp.World.TapOnSquad(squads[i]);
                    return;
                }
            }
        }

        // fall through to moving us anywhere we tapped
        Vector3 movePos = new Vector3(0f, 0f, 0f);
        // If the terrain raycast misses, the tap does nothing.
        if (FApp.World.RaycastScreenPosToTerrain(screenPos, out movePos) == true)
        {
            FApp.World.TapOnGround(movePos);
        }
    }

    /// <summary>
    /// Only the first selected squad is checked against the targets. Targets are tried in priority
    /// order, and any squad it already works on is skipped. A target qualifies if it is a cache
    /// whose type that squad can collect, or an attackable type not owned by an ally of that
    /// squad's player. The first target that qualifies is swapped with index 0. For example, with
    /// [A, B], where A fits neither test and B is an enemy squad of an attackable type, the list
    /// becomes [B, A].
    /// </summary>
    protected void CheckForWorkableSquad(List<FSquad> squadPriorities)
    {
        if (FApp.World == null)
        {
            return;
        }

        if (FApp.World.IsControlPlayerSquadSelected() == false)
        {
            return;
        }

        if (FApp.World.SelectedSquads == null || FApp.World.SelectedSquads.Count <= 0)
        {
            return;
        }

        if (squadPriorities == null)
        {
            return;
        }

        FSquad selectedSquad = FApp.World.SelectedSquads[0];
        if (selectedSquad == null)
        {
            return;
        }

        for (int i = 0; i < squadPriorities.Count; i++)
        {
            if (squadPriorities[i] == null)
            {
                continue;
            }

            // skip any squad we're already working on
            if (selectedSquad.IsWorkingOnSquad(squadPriorities[i]) == true)
            {
                continue;
            }

            bool workingOn = false;

            // if we clicked on a cache (regardless of resource) and our selected squad can collect resources,
            // then swap it to be our first squad
            bool isCache = squadPriorities[i].IsType(FApp.ItemTypeManager.AbstractTypeIDs.Cache);
            if (isCache == true)
            {
                bool canCollect = selectedSquad.CanCollect(squadPriorities[i].Type);
                if (canCollect == true)
                {
                    workingOn = canCollect;
                }
            }

            // if we're clicking on an enemy squad
            bool isAttackableType = squadPriorities[i].IsAttackableType();
            // Ally ownership is judged from the selected squad's player, not from the world's
            // control player.
            if (isAttackableType == true && selectedSquad.Player.IsAlly(squadPriorities[i].PlayerID) == true)
            {
                isAttackableType = false;
            }
            if (isAttackableType == true)
            {
                workingOn = true;
            }

            // swap the selected squad if we should
            if (workingOn == true)
            {
                FSquad squad = squadPriorities[0];
                squadPriorities[0] = squadPriorities[i];
                squadPriorities[i] = squad;
                return;
            }
        }
    }

    protected override void ShowLetterBoxHandler()
    {
        FApp.HUD.PageGame.ShowSquadPowerUI(true);
    }

    /// <summary>
    /// For each priority in turn, the method scans the raycast hits. Matching squads are appended
    /// and removed from the hit list so a later priority cannot add them again. Own squads that are
    /// already selected are held back and appended after the unselected ones of the same category,
    /// so a tap on a stack favours an unselected own squad. For example, hits on an ally squad A
    /// and an enemy squad E give [A, E] with the default order, and [E, A] once a non-building own
    /// squad is selected. The ally cases accept any owner the control player does not treat as an
    /// enemy.
    /// </summary>
    protected void GetSquadAtScreenPos(Vector3 screenPos, SquadRelationships[] priorities, out List<FSquad> resultSquads)
    {
        resultSquads = null;

        if (FApp.World == null)
        {
            return;
        }

        if (priorities == null)
        {
            return;
        }

        FPlayer controlPlayer = FApp.World.ControlPlayer;
        if (controlPlayer == null)
        {
            return;
        }

        List<FSquad> squads = null;
        bool returnValue = FApp.World.RaycastScreenPosToAllSquads(screenPos, out squads);
        if (returnValue == false)
        {
            return;
        }
        if (squads == null)
        {
            return;
        }

        for (int j = 0; j < priorities.Length; j++)
        {
            // if we hit anything, loop through all the squads we got back
            List<FSquad> selectedSquads = null;

            for (int i = 0; i < squads.Count; i++)
            {
                FSquad squad = squads[i];
                if (squad == null)
                {
                    continue;
                }

                bool isBuilding = squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building);
                bool shouldInclude = false;
                switch (priorities[j])
                {
                    case SquadRelationships.SelfSquad:
                        if (isBuilding == false && controlPlayer.ID == squad.PlayerID)
                        {
                            if (squad.Selected == true)
                            {
                                if (selectedSquads == null)
                                {
                                    selectedSquads = new List<FSquad>();
                                }
                                selectedSquads.Add(squad);
                            }
                            else
                            {
                                shouldInclude = true;
                            }
                        }
                        break;
                    case SquadRelationships.SelfBuilding:
                        if (isBuilding == true && controlPlayer.ID == squad.PlayerID)
                        {
                            if (squad.Selected == true)
                            {
                                if (selectedSquads == null)
                                {
                                    selectedSquads = new List<FSquad>();
                                }
                                selectedSquads.Add(squad);
                            }
                            else
                            {
                                shouldInclude = true;
                            }
                        }
                        break;
                    case SquadRelationships.AllySquad:
                        if (isBuilding == false && controlPlayer.IsEnemy(squad.PlayerID) == false)
                        {
                            shouldInclude = true;
                        }
                        break;
                    case SquadRelationships.AllyBuilding:
                        if (isBuilding == true && controlPlayer.IsEnemy(squad.PlayerID) == false)
                        {
                            shouldInclude = true;
                        }
                        break;
                    case SquadRelationships.EnemySquad:
                        if (isBuilding == false && controlPlayer.IsEnemy(squad.PlayerID) == true)
                        {
                            shouldInclude = true;
                        }
                        break;
                    case SquadRelationships.EnemyBuilding:
                        if (isBuilding == true && controlPlayer.IsEnemy(squad.PlayerID) == true)
                        {
                            shouldInclude = true;
                        }
                        break;
                }

                if (shouldInclude == true)
                {
                    if (resultSquads == null)
                    {
                        resultSquads = new List<FSquad>();
                    }

                    resultSquads.Add(squad);

                    // Decrementing i after RemoveAt keeps the index on the element that moved into
                    // the freed slot.
                    squads.RemoveAt(i);
                    i--;
                }
            }

            // go through the selected squads if we have any
            if (selectedSquads != null)
            {
                if (resultSquads == null)
                {
                    resultSquads = new List<FSquad>();
                }

                for (int i = 0; i < selectedSquads.Count; i++)
                {
                    resultSquads.Add(selectedSquads[i]);
                }
            }
        }
    }

    public override void SetCameraPos(Vector3 pos)
    {
        FApp.World.SetCameraPos(pos);
    }

    /// <summary>
    /// The squad's height is cancelled along the camera's view direction, and the camera then flies
    /// to that ground-level point. Nothing happens during a flight when camera movement is not
    /// allowed.
    /// </summary>
    public void CenterCameraOnSquad(FSquad squad)
    {
        if (squad == null)
        {
            return;
        }

        FWorld world = FApp.World;
        if (world == null)
        {
            return;
        }

        if (mFlyingData.Count > 0 && IsCameraMovementAllowed() == false)
        {
            return;
        }

        Vector3 pos = squad.Position;
        // Moving the point by y/dot along forward drops its height to zero. For example, with y =
        // 2 and a 45° downward view, dot ≈ 0.707, so the point moves about 2.83 units and its y
        // falls by 2.
        if (Mathf.Abs(pos.y) > FUtil.Epsilon)
        {
            Vector3 lookDir = mCamera.transform.forward;
            lookDir.Normalize();
            float dot = Vector3.Dot(lookDir, new Vector3(0f, -1f, 0f));
            // A dot near zero or negative means the camera looks level or upward, so the view ray
            // never reaches the ground and the method gives up.
            if (dot < FUtil.Epsilon)
            {
                return;
            }

            float magLength = pos.y / dot;

            Vector3 moveBack = lookDir * magLength;
            pos += moveBack;
        }

        CenterCameraOnPoint(pos, cFlyingDuration, true, false);
    }

    /// <summary>
    /// The camera pans only as far as needed to bring the squad's ground point inside the safe zone
    /// around the current look-at point. A squad already inside produces no move.
    /// </summary>
    public void MoveCameraSoSquadOnscreen(FSquad squad)
    {
        if (squad == null)
        {
            return;
        }

        FWorld world = FApp.World;
        if (world == null)
        {
            return;
        }

        Vector3 pos = squad.Position;

        if (Mathf.Abs(pos.y) > FUtil.Epsilon)
        {
            Vector3 lookDir = mCamera.transform.forward;
            lookDir.Normalize();
            float dot = Vector3.Dot(lookDir, new Vector3(0f, -1f, 0f));
            if (dot < FUtil.Epsilon)
            {
                return;
            }

            float magLength = pos.y / dot;

            Vector3 moveBack = lookDir * magLength;
            pos += moveBack;
        }

        Vector3 lookPos;
        float magnitude;
        if (GetLookAtTerrainPoint(out lookPos, out magnitude) == false)
        {
            return;
        }

        float moveX = pos.x - lookPos.x;
        float moveZ = pos.z - lookPos.z;

        float resultMoveX = 0f;
        float resultMoveZ = 0f;

        // The minimum x offset is negative, so multiplying by -2 gives a positive full width at
        // the min-z edge. The max-z edge uses twice the maximum x offset.
        float maxSafeOffsetX = mTerrainSafeZoneOffsetMin.x * -2f;
        float minSafeOffsetX = mTerrainSafeZoneOffsetMax.x * 2f;

        float curSafeOffsetX = maxSafeOffsetX;
        // get our top and bottom zones
        if (moveZ > mTerrainSafeZoneOffsetMax.y)
        {
            resultMoveZ = moveZ - mTerrainSafeZoneOffsetMax.y;
            curSafeOffsetX = minSafeOffsetX;
        }
        else if (moveZ < mTerrainSafeZoneOffsetMin.y)
        {
            resultMoveZ = moveZ - mTerrainSafeZoneOffsetMin.y;
            curSafeOffsetX = maxSafeOffsetX;
        }
        else
        {
            // Between the two z edges the allowed width is interpolated. With min = (-20, -10) and
            // max = (30, 15), moveZ = 2.5 gives percent 0.5 and width 50. A moveX of 30 against
            // the half-width of 25 then gives resultMoveX = 5.
            float percentZone = (moveZ - mTerrainSafeZoneOffsetMin.y) / (mTerrainSafeZoneOffsetMax.y - mTerrainSafeZoneOffsetMin.y);
            curSafeOffsetX = Mathf.Lerp(maxSafeOffsetX, minSafeOffsetX, percentZone);
        }

        float offset = curSafeOffsetX * 0.5f;
        if (moveX < -offset)
        {
            resultMoveX = moveX + offset;
        }
        else if (moveX > offset)
        {
            resultMoveX = moveX - offset;
        }

        if (Mathf.Abs(resultMoveX) < FUtil.Epsilon && Mathf.Abs(resultMoveZ) < FUtil.Epsilon)
        {
            return;
        }

        Vector3 moveTo = lookPos + new Vector3(resultMoveX, 0f, resultMoveZ);
        CenterCameraOnPoint(moveTo, cFlyingDuration, true, false);
    }

    /// <summary>
    /// Finds the unit whose GameObject was hit by scanning every world unit, and returns that
    /// unit's squad. The result is null if nothing was hit or no unit owns the hit object.
    /// </summary>
    public FSquad GetSquadAtScreenPos(Vector3 screenPos)
    {
        if (FApp.World == null)
        {
            return null;
        }

        GameObject hitGO = null;
        if (FApp.World.RaycastScreenPosToUnits(screenPos, out hitGO))
        {
            for (int i = 0; i < FApp.World.Units.Count; i++)
            {
                FUnit unit = FApp.World.Units[i];
                if (unit.GO == hitGO)
                {
                    return unit.Squad;
                }
            }
        }

        return null;
    }

    protected override bool RaycastScreenPosToSurface(Vector3 screenPoint, out Vector3 collisionPoint)
    {
        if (FApp.World == null)
        {
            collisionPoint = Vector3.zero;
            return false;
        }

        // If the terrain raycast misses, the world's screen-to-terrain conversion result and its
        // success flag are used instead.
        bool returnValue = FApp.World.RaycastScreenPosToTerrain(screenPoint, out collisionPoint);
        if (returnValue == false)
        {
            returnValue = FApp.World.ConvertScreenPosToTerrainPos(screenPoint, out collisionPoint);
        }

        return returnValue;
    }

    /// <summary>
    /// Chunk-based boundaries are set first and remain in place if any screen projection below
    /// fails. Otherwise the visible ground footprint replaces them. The soft boundary is inset by
    /// 25% of the footprint on each side, and the hard boundary extends 50% beyond each side. The
    /// arguments are the minimum corner, then the size. For example, an X extent of 0..400 with a
    /// projected width of 100 gives soft 25..375 and hard -50..450.
    /// </summary>
    protected override void CalculateLookAtPosBoundaries()
    {
        if (FApp.World == null)
        {
            return;
        }

        float minX, maxX, minZ, maxZ;

        FApp.World.Terrain.GetTerrainExtents(out minX, out maxX, out minZ, out maxZ);

        // set our boundaries
        mLookAtPosBoundaries.Set(minX + FTerrain.cTerrainChunkSize.x,
                                 minZ + FTerrain.cTerrainChunkSize.z,
                                 maxX - minX - (2.0f * FTerrain.cTerrainChunkSize.x),
                                 maxZ - minZ - (2.0f * FTerrain.cTerrainChunkSize.z));

        mHardLookAtPosBoundaries.Set(minX - FTerrain.cTerrainChunkSize.x * cRestoreExponent,
                                     minZ - FTerrain.cTerrainChunkSize.z * cRestoreExponent,
                                     maxX - minX + (3.0f * FTerrain.cTerrainChunkSize.x),
                                     maxZ - minZ + (3.0f * FTerrain.cTerrainChunkSize.z));

        // what is our 'safe zone' on screen
        Vector3 bottomLeft = new Vector3(0f, 0f, 0f);
        Vector3 topRight = new Vector3(Futile.Screen.PixelWidth, Futile.Screen.PixelHeight, 0f);
        Vector3 proj1;
        if (FApp.World.ConvertScreenPosToTerrainPos(bottomLeft, out proj1) == false)
        {
            return;
        }
        Vector3 proj2;
        if (FApp.World.ConvertScreenPosToTerrainPos(topRight, out proj2) == false)
        {
            return;
        }

        // These are the ground width and depth covered between the bottom-left and top-right
        // screen corners.
        float projectWidth = proj2.x - proj1.x;
        float projectHeight = proj2.z - proj1.z;
        mTerrainSizeOnScreen = new Vector2(projectWidth, projectHeight);

        float safeZone = 200.0f;
        float safeZoneHeight = 175.0f;
        Vector3 safeP1 = new Vector3(safeZone, safeZoneHeight, 0f);
        Vector3 safeP2 = new Vector3(Futile.Screen.PixelWidth * 0.5f, Futile.Screen.PixelHeight * 0.5f, 0f);
        Vector3 safeP3 = new Vector3(Futile.Screen.PixelWidth - safeZone, Futile.Screen.PixelHeight - safeZoneHeight, 0f);

        // calculate our safezone out of what proj we have
        Vector3 proj3;
        if (FApp.World.ConvertScreenPosToTerrainPos(safeP1, out proj3) == false)
        {
            return;
        }
        Vector3 proj4;
        if (FApp.World.ConvertScreenPosToTerrainPos(safeP2, out proj4) == false)
        {
            return;
        }
        Vector3 proj5;
        if (FApp.World.ConvertScreenPosToTerrainPos(safeP3, out proj5) == false)
        {
            return;
        }

        // set the safe zone to the difference from proj5, 4, and 3
        mTerrainSafeZoneOffsetMin.Set(proj3.x - proj4.x, proj3.z - proj4.z);
        mTerrainSafeZoneOffsetMax.Set(proj5.x - proj4.x, proj5.z - proj4.z);

        // calculate our padding based on our projected terrain area: mLookAtPosBoundaries
        float boundaryWidth = 0.25f * projectWidth;
        float boundaryHeight = 0.25f * projectHeight;

        mLookAtPosBoundaries.Set(minX + boundaryWidth,
                                 minZ + boundaryHeight,
                                 maxX - minX - (2.0f * boundaryWidth),
                                 maxZ - minZ - (2.0f * boundaryHeight));

        boundaryWidth = -0.5f * projectWidth;
        boundaryHeight = -0.5f * projectHeight;

        mHardLookAtPosBoundaries.Set(minX + boundaryWidth,
                                     minZ + boundaryHeight,
                                     maxX - minX - (2.0f * boundaryWidth),
                                     maxZ - minZ - (2.0f * boundaryHeight));
    }

}
