/*
 * Finds routes across the terrain tile grid with an A* search for either a squad or a single unit,
 * and writes them into an FPath as world-space waypoints. FindPath snaps the start, and optionally
 * the goal, to passable tiles, and returns early if already in range. It then expands up to 1000
 * nodes over eight neighbours and keeps the lowest-estimate node as the end of a partial path. The
 * chain of nodes becomes tile-center waypoints, and SmoothPath removes waypoints that have clear
 * lines. Search nodes are pooled in mUnusedPoints, and CleanUp returns them there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class FPatherPoint : IComparable
{
    public FPoint2 Point;
    public FPatherPoint PrevPoint;
    /// <summary>
    /// Steps from the start tile; each move adds 1, diagonal moves included.
    /// </summary>
    public float Cost;
    public float Estimate;


    public FPatherPoint()
    {

    }

    /// <summary>
    /// AllocateInit creates the Point object, while Init reuses it and invalidates it. A node must
    /// go through AllocateInit once before Init is used on it.
    /// </summary>
    public void AllocateInit()
    {
        Point = new FPoint2(0, 0);
        PrevPoint = null;
        Cost = 0;
        Estimate = 0;
    }
    public void Init()
    {
        Point.Invalidate();
        PrevPoint = null;
        Cost = 0;
        Estimate = 0;
    }

    /// <summary>
    /// Orders nodes by Cost + Estimate, so the heap yields the lowest total first; cost 3 +
    /// estimate 4 = 7 comes before cost 2 + estimate 6 = 8. Equal totals return 0, and anything
    /// that is not an FPatherPoint throws.
    /// </summary>
    public int CompareTo(object obj)
    {
        FPatherPoint p = obj as FPatherPoint;
        if (p == null)
            throw new ArgumentException("comparing to non FPatherPoint");

        if (Cost + Estimate < p.Cost + p.Estimate)
        {
            return -1;
        }
        else if (Cost + Estimate > p.Cost + p.Estimate)
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }
}

public class FPather
{
    public FPather()
    {
        mClosedPoints = new List<FPatherPoint>();

        mOpenPoints = new FMinHeap<FPatherPoint>();

        mUnusedPoints = new List<FPatherPoint>();
        // Preallocates 100 pooled nodes; more are allocated whenever the pool is empty.
        for (int nodeIndex = 0; nodeIndex < 100; nodeIndex++)
        {
            FPatherPoint node = new FPatherPoint();
            node.AllocateInit();
            mUnusedPoints.Add(node);
        }

        mPassablePoints = new List<FPatherPoint>();

        mIgnoreSquads = new List<FSquad>();

        mGoal = new FPoint2(-1, -1);

        mSourceSquad = null;
        mTargetSquad = null;

        mSourceUnit = null;
        mTargetUnit = null;

        CleanUp();
    }

    public enum PathResult
    {
        None,
        Fail,
        Partial,
        Complete,
        InRangeAtStart,
        /// <summary>
        /// NoValidTiles has the same value as Fail, so callers can't tell the two apart.
        /// </summary>
        NoValidTiles = Fail,
    }





    /// <summary>
    /// Returns nodes from the closed list, the open heap (through its Clear, given the pool) and
    /// the passable list to mUnusedPoints, then resets per-search state. Passable points and
    /// ignored squads are cleared too. They must therefore be added after CleanUp, because a
    /// FindPath on a dirty pather runs CleanUp and discards them.
    /// </summary>
    public void CleanUp()
    {
        for (int pointIndex = 0; pointIndex < mClosedPoints.Count; pointIndex++)
        {
            mUnusedPoints.Add(mClosedPoints[pointIndex]);
        }
        mClosedPoints.Clear();


        mOpenPoints.Clear(mUnusedPoints);


        for (int pointIndex = 0; pointIndex < mPassablePoints.Count; pointIndex++)
        {
            mUnusedPoints.Add(mPassablePoints[pointIndex]);
        }
        mPassablePoints.Clear();

        mIgnoreSquads.Clear();

        mBest = null;
        mBestEstimate = -1;

        mGoal.Invalidate();

        mSourceSquad = null;
        mTargetSquad = null;

        mSourceUnit = null;
        mTargetUnit = null;

        mClean = true;
        mProcessedPoints.Clear();
    }
    /// <summary>
    /// Adds each tile the squad covers to mPassablePoints; the search expands those tiles even when
    /// IsTilePassable rejects them.
    /// </summary>
    public void AddPassablePoints(FSquad s)
    {
        if (s == null)
            return;

        for (int index = 0; index < s.Tiles.Count; index++)
        {
            AddPassablePoint(s.Tiles[index].Position);
        }
    }
    /// <summary>
    /// Takes a node from the pool, or allocates one when the pool is empty. The node goes back to
    /// the pool when the list already contains it.
    /// </summary>
    public void AddPassablePoint(FPoint2 p)
    {
        FPatherPoint passablePoint;
        if (mUnusedPoints.Count > 0)
        {
            passablePoint = mUnusedPoints[mUnusedPoints.Count - 1];
            mUnusedPoints.RemoveAt(mUnusedPoints.Count - 1);
            passablePoint.Init();
        }
        else
        {
            passablePoint = new FPatherPoint();
            passablePoint.AllocateInit();
        }

        passablePoint.Point.x = p.x;
        passablePoint.Point.z = p.z;

        if (mPassablePoints.Contains(passablePoint) == false)
        {
            mPassablePoints.Add(passablePoint);
        }
        else
        {
            mUnusedPoints.Add(passablePoint);
        }
    }

    public PathResult FindPath(FTerrain terrain, Vector3 start, Vector3 goal, FSquad sourceSquad, FSquad target, FPath path, float range, bool adjustPointGoal)
    {
        return FindPath(terrain, start, goal, sourceSquad, target, null, null, path, range, adjustPointGoal);
    }
    public PathResult FindPath(FTerrain terrain, Vector3 start, Vector3 goal, FUnit sourceUnit, FUnit target, FPath path, float range, bool adjustPointGoal)
    {
        return FindPath(terrain, start, goal, null, null, sourceUnit, target, path, range, adjustPointGoal);
    }
    /// <summary>
    /// The range test uses the whole-tile Manhattan distance between the start and goal tiles. The
    /// line walk's callback returns true for a null or impassable tile, and otherwise records that
    /// tile's center. A blocked line ends at the last recorded center, or fails if none was
    /// recorded; an open line ends at the exact goal.
    /// </summary>
    public PathResult FindStraightLinePath(FTerrain terrain, Vector3 start, Vector3 goal, FSquad sourceSquad, FPath path, float range)
    {
        FPoint2 startTempPoint = new FPoint2(start);
        int distToGoal = startTempPoint.ManhattanDistanceTo(new FPoint2(goal), null, null);
        if (distToGoal <= range)
        {
            return PathResult.InRangeAtStart;
        }

        path.Clear();
        path.AddWaypointAtStart(start);



        Vector3 lastNonObstructedPoint = Vector2.zero;
        bool lastNonObstructedPointSet = false;
        bool endPointObstructed = terrain.TestTilesAlongLine2D(start, goal, FUtil.Epsilon, (int x, int z) =>
            {
                FTerrainTile tile = terrain.GetTile(x, z);
                if (tile == null)
                    return true;


                if (tile.IsTerrainPassableFor(sourceSquad) == false)
                {
                    return true;
                }

                lastNonObstructedPoint = tile.GetCenterInWorldCoords();
                lastNonObstructedPointSet = true;
                return false;
            });
        if (endPointObstructed)
        {
            if (lastNonObstructedPointSet == false)
            {
                return PathResult.Fail;
            }
            
            path.AddWaypoint(lastNonObstructedPoint);
        }
        else
        {
            path.AddWaypoint(goal);
        }

        return PathResult.Complete;
    }

    /// <summary>
    /// Tiles off the grid count as blocked. A squad is checked with its own rules and with
    /// mIgnoreSquads excluded; without a squad, the generic size-1 check applies.
    /// </summary>
    protected bool IsTilePassable(FTerrainTile tile)
    {
        if (tile == null)
            return false; 


        if (mSourceSquad != null)
        {
            if (tile.IsPassableFor(mSourceSquad, null, mIgnoreSquads, true, null) == false)
            {
                return false;
            }
        }
        else
        {
            if (tile.IsPassable(1) == false)
            {
                return false;
            }
        }

        return true;
    }
    
    /// <summary>
    /// Measures squad to target squad or squad to target unit when there is a target. For a unit
    /// pair it measures from a circle of the source unit's obstruction size to the target's
    /// rectangle. Otherwise it uses the flat XZ distance between the two points.
    /// </summary>
    protected float DistanceToGoal(Vector3 start, Vector3 goal)
    {
        float distToGoal = 0;
        if (mSourceSquad != null)
        {
            if (mTargetSquad != null || mTargetUnit != null)
            {
                if (mTargetSquad != null)
                {
                    distToGoal = mSourceSquad.DistanceToSquad(mTargetSquad, start);
                }
                else if (mTargetUnit != null)
                {
                    distToGoal = mSourceSquad.DistanceToPoint(mTargetUnit.Position);
                }
            }
            else
            {
                Vector3 diff = goal - start;
                diff.y = 0;
                distToGoal = diff.magnitude;
            }
        }
        else if (mSourceUnit != null && mTargetUnit != null)
        {
            Vector3 closestPoint = Vector3.zero;
            distToGoal = FUtil.DistanceCircleToRectangle(new Vector3(start.x, 0, start.z), mSourceUnit.Type.ObstructionSize.x, mTargetUnit.GetRect(), ref closestPoint);
        }
        else
        {
            Vector3 diff = goal - start;
            diff.y = 0;
            distToGoal = diff.magnitude;
        }


        return distToGoal;
    }




    protected PathResult FindPath(FTerrain terrain, Vector3 start, Vector3 goal, FSquad sourceSquad, FSquad targetSquad, FUnit sourceUnit, FUnit targetUnit, FPath path, float range, bool adjustPointGoal)
    {
        // A previous search leaves the pather dirty; cleaning here returns its nodes to the pool
        // before the new search uses them.
        if (mClean == false)
        {
            CleanUp();
        }

        if (sourceSquad == null && sourceUnit == null)
        {
            return PathResult.Fail;
        }

        FPoint2 startTempPoint = new FPoint2(start);
        FPoint2 goalTempPoint = new FPoint2(goal);

        mClean = false;
        mGoal = new FPoint2(goalTempPoint);

        mSourceSquad = sourceSquad;
        mSourceUnit = sourceUnit;

        mTargetSquad = targetSquad;
        mTargetUnit = targetUnit;

        // The start moves to the nearest passable tile; this path only ever sets StartObstructed
        // to true, never back to false.
        FPoint2 newStartTempPoint = terrain.FindClosestPassableTile(startTempPoint, IsTilePassable);
        if (startTempPoint.x != newStartTempPoint.x || startTempPoint.z != newStartTempPoint.z)
        {
            startTempPoint = newStartTempPoint;
            path.StartObstructed = true;
        }
        // Only point goals are moved to a passable tile; a squad or unit target keeps the goal
        // tile as given.
        if (adjustPointGoal && mTargetSquad == null && mTargetUnit == null)
        {
            mGoal = terrain.FindClosestPassableTile(mGoal, IsTilePassable);
        }

        // The target squad's tiles are ignored, so they don't make IsTilePassable fail for the
        // source squad.
        if (mTargetSquad != null)
        {
            mIgnoreSquads.Add(targetSquad);
        }



        // Range is tested against both the raw goal and the center of the possibly adjusted goal
        // tile; either one being in range ends the call.
        float distToGoal = DistanceToGoal(start, goal);
        float distToGoal2 = DistanceToGoal(start, new Vector3(mGoal.x + 0.5f, 0, mGoal.z + 0.5f));
        if (distToGoal <= range || distToGoal2 <= range)
        {
            return PathResult.InRangeAtStart;
        }



        AddOpenNode(startTempPoint, null, terrain);

        bool goalReached = false;
        int numIterations = 0;
        FPoint2 temp = new FPoint2(-1, -1);

        int maxTries = 8;
        // Stops when the open heap empties or after 1000 nodes have been expanded, whichever comes
        // first.
        while (mOpenPoints.Count > 0 && numIterations < 1000)
        {
            FPatherPoint p = GetBestOpenNode();

            // The goal test runs only when a node beats the best estimate so far, or is the first
            // one. mBest ends as the closest node by estimate, and it becomes the end of a partial
            // path when the goal is not reached.
            if (p.Estimate < mBestEstimate || mBest == null)
            {
                mBest = p;
                mBestEstimate = p.Estimate;

                
                float dist1 = DistanceToGoal(p.Point.ToVector3(0.5f), goal);
        
                if (dist1 <= range || p.Point == mGoal)
                {
                    goalReached = true;
                    break;
                }
            }

            int tempX = p.Point.x;
            int tempZ = p.Point.z;

            // Tries the four edge neighbours first, then the four diagonals; AddOpenNode gives all
            // eight the same step cost of 1.
            for (int tryIndex = 0; tryIndex < maxTries; tryIndex++)
            {
                switch (tryIndex)
                {
                    case 0:
                        temp.x = tempX;
                        temp.z = tempZ - 1;
                        break;
                    case 1:
                        temp.x = tempX + 1;
                        temp.z = tempZ;
                        break;
                    case 2:
                        temp.x = tempX;
                        temp.z = tempZ + 1;
                        break;
                    case 3:
                        temp.x = tempX - 1;
                        temp.z = tempZ;
                        break;
                    case 4:
                        temp.x = tempX - 1;
                        temp.z = tempZ - 1;
                        break;
                    case 5:
                        temp.x = tempX + 1;
                        temp.z = tempZ - 1;
                        break;
                    case 6:
                        temp.x = tempX + 1;
                        temp.z = tempZ + 1;
                        break;
                    case 7:
                        temp.x = tempX - 1;
                        temp.z = tempZ + 1;
                        break;
                }

                FTerrainTile tile = terrain.GetTile(temp);
                if (tile == null)
                {
                    continue;
                }

                // Tiles listed in mPassablePoints skip the passability test.
                if (InPassablePoints(temp) == false && IsTilePassable(tile) == false)
                {
                    continue;
                }

                // Tiles that AddOpenNode already recorded in mProcessedPoints are skipped rather
                // than queued again with a lower cost.
                bool processed = mProcessedPoints.Contains(temp);
                if (processed)
                {
                    continue;
                }

                AddOpenNode(temp, p, terrain);
            }

            mClosedPoints.Add(p);
            numIterations++;
        }

        if (mBest == null)
        {
            return PathResult.Fail;
        }


        BuildPath(mBest, path);
        // BuildPath yields tile coordinates at y 0, so this moves every waypoint to its tile
        // center and sets y to 0.5.
        path.Offset(new Vector3(0.5f, 0.5f, 0.5f));  // this is the world offset to the center of the tile

        // An unreached goal with at most one waypoint means the search never got past the start
        // tile.
        if (!goalReached && path.Waypoints.Count <= 1)
        {
            return PathResult.Fail;
        }


        // Prepends the exact start position when it differs from the first waypoint, which is a
        // tile center.
        if (path.Waypoints.Count < 1 || FUtil.EpsilonEqual(start, path.Waypoints[0].Waypoint) == false)
        {
            path.AddWaypointAtStart(start);
        }
        // The exact goal is appended only when it lies in the same tile as the last waypoint. With
        // a tile size of 1, a goal at (4.2, 0, 7.9) and a last waypoint at (4.5, 0.5, 7.5) both
        // floor to tile (4, 7), so the goal is added.
        if (goalReached && path.Waypoints.Count > 0)
        {
            if (FUtil.EpsilonEqual(goal, path.Waypoints[path.Waypoints.Count - 1].Waypoint) == false)
            {
                int goalXIndex = Mathf.FloorToInt(goal.x / FTerrain.cTerrainTileSize.x);
                int goalZIndex = Mathf.FloorToInt(goal.z / FTerrain.cTerrainTileSize.z);

                int pathXIndex = Mathf.FloorToInt(path.Waypoints[path.Waypoints.Count - 1].Waypoint.x / FTerrain.cTerrainTileSize.x);
                int pathZIndex = Mathf.FloorToInt(path.Waypoints[path.Waypoints.Count - 1].Waypoint.z / FTerrain.cTerrainTileSize.z);

                if (goalXIndex == pathXIndex && goalZIndex == pathZIndex)
                {
                    path.AddWaypoint(goal);
                }
            }
        }

        SmoothPath(path);
        

        if (goalReached)
        {
            return PathResult.Complete;
        }
        else
        {
            return PathResult.Partial;
        }
    }

    /// <summary>
    /// Follows PrevPoint links back from the end node and prepends each one, so the waypoints come
    /// out in start-first order.
    /// </summary>
    protected void BuildPath(FPatherPoint end, FPath path)
    {
        path.AddWaypointAtStart(end.Point.ToVector3(0));

        FPatherPoint p = end;
        while (p.PrevPoint != null)
        {

            p = p.PrevPoint;

            path.AddWaypointAtStart(p.Point.ToVector3(0));
        }
    }

    /// <summary>
    /// Working back from the last waypoint, finds the earliest waypoint with an unobstructed line
    /// to it, removes every waypoint in between, and continues from there. With waypoints 0..4, if
    /// 4→0 is blocked but 4→1 is clear, numCanSkip is 1. Waypoints 3 and 2 are removed and the walk
    /// resumes at 1, which ends the loop.
    /// </summary>
    protected void SmoothPath(FPath path)
    {
        if (path.Length <= 2)
        {
            return;
        }

        if (FApp.World == null || FApp.World.Terrain == null)
        {
            return;
        }

        FTerrain terrain = FApp.World.Terrain;




        for (int index = path.Length - 1; index >= 2;)
        {
            int numCanSkip = 0;
            // Only waypoints up to index-2 are tested, since the one at index-1 is already
            // adjacent. If all are blocked, numCanSkip becomes index-1, nothing is removed, and
            // the walk steps back by one.
            for (int index2 = 0; index2 < index - 1; index2++)
            {
                bool obstructed = terrain.TestTilesAlongLine2D(path.Waypoints[index].Waypoint, path.Waypoints[index2].Waypoint, FUtil.Epsilon,
                    (int x, int z) =>
                    {
                        FTerrainTile tile = terrain.GetTile(x, z);
                        if (IsTilePassable(tile) == false)
                        {
                            return true;
                        }
                        return false;
                    });

                if (!obstructed)
                {
                    break;
                }
                numCanSkip++;
            }

            for (int indexToSkip = index - 1; indexToSkip >= numCanSkip + 1; indexToSkip--)
            {
                path.RemoveWaypoint(indexToSkip);
            }

            index = numCanSkip;
        }
    }

    protected bool InClosedPoints(FPoint2 temp)
    {
        for (int nodeIndex = 0; nodeIndex < mClosedPoints.Count; nodeIndex++)
        {
            if (temp == mClosedPoints[nodeIndex].Point)
            {
                return true;
            }
        }

        return false;
    }
    protected bool InOpenPoints(FPoint2 temp)
    {
        for (int nodeIndex = 0; nodeIndex < mOpenPoints.Count; nodeIndex++)
        {
            if (temp == mOpenPoints.Data[nodeIndex].Point)
            {
                return true;
            }
        }

        return false;
    }

    protected bool InPassablePoints(FPoint2 temp)
    {
        for (int nodeIndex = 0; nodeIndex < mPassablePoints.Count; nodeIndex++)
        {
            if (temp == mPassablePoints[nodeIndex].Point)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Uses a pooled node when one is available. The estimate passes the target unit and squad to
    /// ManhattanDistanceTo along with the goal tile. The tile is recorded in mProcessedPoints, so
    /// it won't be queued again.
    /// </summary>
    protected void AddOpenNode(FPoint2 p, FPatherPoint prev, FTerrain terrain)
    {
        FPatherPoint newNode;
        if (mUnusedPoints.Count > 0)
        {
            newNode = mUnusedPoints[mUnusedPoints.Count - 1];
            mUnusedPoints.RemoveAt(mUnusedPoints.Count - 1);
            newNode.Init();
        }
        else
        {
            newNode = new FPatherPoint();
            newNode.AllocateInit();
        }

        newNode.Point.x = p.x;
        newNode.Point.z = p.z;
        newNode.PrevPoint = prev;

        if (prev != null)
        {
            newNode.Cost = prev.Cost + 1;
        }
        else
        {
            newNode.Cost = 0;
        }

        newNode.Estimate = p.ManhattanDistanceTo(mGoal, mTargetUnit, mTargetSquad);

        mOpenPoints.Insert(newNode);
        mProcessedPoints.Add(newNode.Point);
    }
    /// <summary>
    /// Returns null on an empty heap; FindPath calls it only while the heap is non-empty.
    /// </summary>
    protected FPatherPoint GetBestOpenNode()
    {
        if (mOpenPoints.Count <= 0)
        {
            return null;
        }

        return mOpenPoints.ExtractMin();
    }
    





    protected List<FPatherPoint> mClosedPoints;

    protected FMinHeap<FPatherPoint> mOpenPoints;

    protected List<FPatherPoint> mUnusedPoints;

    /// <summary>
    /// Tiles the search treats as passable regardless of IsTilePassable; filled through
    /// AddPassablePoint(s).
    /// </summary>
    protected List<FPatherPoint> mPassablePoints;

    protected List<FSquad> mIgnoreSquads;

    protected FPatherPoint mBest;
    /// <summary>
    /// Stays -1 until the first node is evaluated; FindPath also checks for mBest being null.
    /// </summary>
    protected float mBestEstimate;

    protected FPoint2 mGoal;

    protected FSquad mSourceSquad;
    protected FSquad mTargetSquad;

    protected FUnit mSourceUnit;
    protected FUnit mTargetUnit;
    
    /// <summary>
    /// False from the start of a FindPath call until the next CleanUp.
    /// </summary>
    protected bool mClean;


    protected HashSet<FPoint2> mProcessedPoints = new HashSet<FPoint2>();
}
