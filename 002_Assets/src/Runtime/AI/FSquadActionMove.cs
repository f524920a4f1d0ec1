/*
 * Drives one squad move as a state machine. Start records the target and range and enters Path,
 * which asks the pather for waypoints and orders the units to their squad positions; Update then
 * steps the squad toward each waypoint in turn. Blocked steps and failed repaths go to
 * WaitForRepath, which retries after a delay up to a limit. Fail and Success set the action's
 * result and clear the path mesh. A target squad is tracked live: the move succeeds once within
 * range, fails if the target dies, and repaths when it drifts far from the recorded aim.
 */
using System.Collections.Generic;
using UnityEngine;

// Moves the squad's position along a path on the tile grid; the units follow their formation spots (leash points).
public class FSquadActionMove : FSquadAction
{
    public enum States
    {
        None = 0,
        Path,
        Move,
        WaitForRepath,
        Fail,
        Success
    }

    public enum PathTypes
    {
        Normal = 0,
        StraightLine
    }

    /// <summary>
    /// Horizontal distance a target squad may move away from the recorded aim before a repath.
    /// </summary>
    public static float cTargetMovementLimit = 4.0f;
    public static float cRepathDelay = 0.5f;
    /// <summary>
    /// Number of repath waits allowed in a row. The count resets whenever a waypoint is reached.
    /// </summary>
    public static int cMaxRepathAttempts = 5;
    public static float cMoveEpsilon = 0.0001f;

    protected FSquadActionTarget mTarget;
    protected FPath mPath = new FPath();
    protected int mCurrentWaypoint = -1;
    protected float mRange;
    protected FSquadAction.MoveTypes mMoveType = FSquadAction.MoveTypes.Run;
    protected States mState = States.None;
    protected float mRepathTimer;
    protected int mRepathAttempts;

    public FSquadActionMove() : base(Types.Move)
    {
        PathType = PathTypes.Normal;
        CheckObstructions = true;
        ShowEndMoveMarker = true;
    }

    public PathTypes PathType { get; set; }

    public bool CheckObstructions { get; set; }

    public bool AttackMove { get; set; }

    public bool ShowEndMoveMarker { get; set; }

    public bool SurroundPositionMove { get; set; }

    public States State
    {
        get { return mState; }
    }

    public FSquadAction.MoveTypes MoveType
    {
        get { return mMoveType; }
    }

    public override FSquad TargetSquad
    {
        get { return (mTarget == null) ? null : mTarget.Squad; }
    }

    public override Vector3 TargetPosition
    {
        get
        {
            if (mTarget == null)
                return base.TargetPosition;
            if (mTarget.Squad != null)
                return mTarget.Squad.Position;
            return mTarget.Position;
        }
    }

    public bool Start(FSquad target, float range, FSquadAction.MoveTypes moveType)
    {
        if (target == null)
            return false;

        return Start(target, target.Position, range, moveType);
    }

    public bool Start(FSquad target, Vector3 targetPos, float range, FSquadAction.MoveTypes moveType)
    {
        if (!base.Start())
            return false;

        if (!mSquad.Moveable)
            return false;

        if (target != null)
            targetPos = target.Position;

        mTarget = new FSquadActionTarget(target, targetPos);
        mRange = range;
        mMoveType = moveType;
        mRepathAttempts = 0;
        mActive = true;

        // Returns false only when pathing ends in Fail. From state None a failed search goes
        // straight to Fail, not to WaitForRepath.
        return SetState(States.Path);
    }

    public bool CurrentMoveEndpoint(out Vector3 endpoint)
    {
        // Only a path that is being followed or waited on has a real endpoint. Otherwise the
        // target position is given and false is returned.
        if ((mState == States.Move || mState == States.WaitForRepath) && mPath.Waypoints.Count > 0)
        {
            endpoint = mPath.LastWaypoint.Waypoint;
            return true;
        }

        endpoint = TargetPosition;
        return false;
    }

    public override void Release()
    {
        mPath.ClearMesh();
        base.Release();
    }

    protected bool SetState(States newState)
    {
        switch (newState)
        {
            case States.Path:
                {
                    FPather.PathResult result = FindPath();
                    if (result == FPather.PathResult.InRangeAtStart)
                        return SetState(States.Success);

                    // Following starts at index 1, so waypoint 0 is never walked to, and a path of
                    // one waypoint already counts as arrived.
                    if ((result == FPather.PathResult.Complete || result == FPather.PathResult.Partial) && mPath.Waypoints.Count <= 1)
                        return SetState(States.Success);

                    if (result != FPather.PathResult.Complete && result != FPather.PathResult.Partial)
                    {
                        // A failed search during a move waits and retries; a failed search before
                        // any move fails at once.
                        if (mState == States.Move || mState == States.WaitForRepath)
                            return SetState(States.WaitForRepath);
                        return SetState(States.Fail);
                    }

                    mCurrentWaypoint = 1;
                    mSquad.DoMoveUnitsToSquadPositions(mCommandID, mID, mMoveType);

                    mPath.ShowEndMoveMarker = ShowEndMoveMarker;
                    // The path mesh is built only for squads of FApp.World.ControlPlayer.
                    if (ShowEndMoveMarker && mSquad.Player != null && mSquad.Player == FApp.World.ControlPlayer)
                        mPath.MakeMesh();

                    newState = States.Move;
                }
                break;

            case States.WaitForRepath:
                // Every entry counts. With cMaxRepathAttempts at 5, the sixth wait in a row
                // without reaching a waypoint becomes Fail.
                ++mRepathAttempts;
                if (mRepathAttempts > cMaxRepathAttempts)
                    return SetState(States.Fail);
                mRepathTimer = cRepathDelay;
                break;

            case States.Fail:
                mPath.ClearMesh();
                mResult = Results.Failure;
                mState = newState;
                // Fail is the only state that makes SetState return false, and Start and Update
                // stop on that.
                return false;

            case States.Success:
                mPath.ClearMesh();
                mSquad.AI.LastMoveTime = FApp.World.GameTime;
                mResult = Results.Success;
                break;
        }

        mState = newState;
        return true;
    }

    protected FPather.PathResult FindPath()
    {
        FTerrain terrain = FApp.World.Terrain;
        Vector3 start = mSquad.Position;
        Vector3 goal = TargetPosition;

        mPath.Clear();
        // StartObstructed is reset before each search and read in UpdateMove.
        mPath.StartObstructed = false;

        if (PathType == PathTypes.StraightLine)
            return FApp.World.Pather.FindStraightLinePath(terrain, start, goal, mSquad, mPath, mRange);

        return FApp.World.Pather.FindPath(terrain, start, goal, mSquad, mTarget.Squad, mPath, mRange, !SurroundPositionMove);
    }

    public override void Update(float deltaTime)
    {
        if (IsComplete || !mActive || mPaused)
            return;

        if (!mSquad.Alive || mSquad.Dying || !mSquad.Moveable)
        {
            SetState(States.Fail);
            return;
        }

        mSquad.AI.LastMoveTime = FApp.World.GameTime;

        FSquad targetSquad = mTarget.Squad;
        if (targetSquad != null)
        {
            if (!targetSquad.Alive || targetSquad.Dying)
            {
                SetState(States.Fail);
                return;
            }

            // SurroundPositionMove skips this range check, so such moves follow the path to its
            // end.
            if (!SurroundPositionMove && mSquad.DistanceToSquad(targetSquad) <= mRange)
            {
                SetState(States.Success);
                return;
            }

            Vector3 targetDelta = targetSquad.Position - mTarget.Position;
            targetDelta.y = 0;
            // For example, a target recorded at (0,0,0) that is now at (3,0,3) has moved about
            // 4.24, which is at least 4, so the aim is reset and a new path is searched.
            if (targetDelta.magnitude >= cTargetMovementLimit)
            {
                mTarget.Position = targetSquad.Position;
                // Stops this tick if the repath failed or already finished the move.
                if (!SetState(States.Path) || IsComplete)
                    return;
            }
        }

        switch (mState)
        {
            case States.Move:
                UpdateMove(deltaTime);
                break;

            case States.WaitForRepath:
                mRepathTimer -= deltaTime;
                if (mRepathTimer <= 0)
                    SetState(States.Path);
                break;
        }
    }

    protected void UpdateMove(float deltaTime)
    {
        if (mCurrentWaypoint < 0 || mCurrentWaypoint >= mPath.Waypoints.Count)
        {
            SetState(States.Success);
            return;
        }

        float speed = GetMoveSpeed();
        // A speed near zero could never reach a waypoint, so the move fails instead of stalling.
        if (speed < FUtil.Epsilon)
        {
            SetState(States.Fail);
            return;
        }

        Vector3 position = mSquad.Position;
        Vector3 waypoint = mPath.Waypoints[mCurrentWaypoint].Waypoint;
        Vector3 dir = waypoint - position;
        dir.y = 0;
        float distance = dir.magnitude;
        // For example, speed 5 and deltaTime 0.1 give a step of 0.5. A waypoint 2 away gets 0.5
        // closer; one 0.3 away is reached and snapped to.
        float step = speed * deltaTime;

        bool reachedWaypoint = (distance <= step || distance < cMoveEpsilon);
        Vector3 newPosition = position;
        if (reachedWaypoint)
        {
            // Only x and z snap; height comes from ClampToGround after the move.
            newPosition.x = waypoint.x;
            newPosition.z = waypoint.z;
        }
        else
        {
            // dir scaled by step / distance has length step.
            newPosition += dir * (step / distance);
        }

        // On the first leg of a path that starts obstructed, obstruction checks are off so that
        // the squad can leave its blocked start.
        bool leavingObstructedStart = mPath.StartObstructed && mCurrentWaypoint <= 1;
        if (CheckObstructions && !leavingObstructedStart)
        {
            List<FSquad> blockers;
            if (IsBlocked(newPosition, out blockers))
            {
                // With AttackMove, an enemy among the blockers ends the move as a success; any
                // other block waits to repath. In both cases the squad does not move this tick.
                if (AttackMove && HasEnemy(blockers))
                    SetState(States.Success);
                else
                    SetState(States.WaitForRepath);
                return;
            }
        }

        // Skipped at near-zero distance to avoid dividing by it.
        if (distance > cMoveEpsilon)
            mSquad.SetFacing(dir / distance);

        mSquad.SetPosition(newPosition);
        mSquad.ClampToGround();

        if (reachedWaypoint)
        {
            mRepathAttempts = 0;
            ++mCurrentWaypoint;
            if (mCurrentWaypoint >= mPath.Waypoints.Count)
                SetState(States.Success);
        }
    }

    protected float GetMoveSpeed()
    {
        // Charging takes precedence over the requested move type.
        if (mSquad.Charging || mMoveType == FSquadAction.MoveTypes.Charge)
            return mSquad.ChargeSpeed;
        if (mMoveType == FSquadAction.MoveTypes.Walk)
            return mSquad.WalkSpeed;
        return mSquad.RunSpeed;
    }

    protected bool IsBlocked(Vector3 newPosition, out List<FSquad> blockers)
    {
        blockers = null;
        FTerrainTile tile = FApp.World.Terrain.GetTileFromWorldPoint(newPosition);
        // Steps within the squad's own center tile, or off the tile grid, never count as blocked.
        if (tile == null || tile == mSquad.CenterTile)
            return false;

        List<FSquad> ignore = new List<FSquad>();
        // The target squad is left out of the passability test so that it does not block the way
        // to itself.
        if (mTarget.Squad != null)
            ignore.Add(mTarget.Squad);

        if (tile.IsPassableFor(mSquad, null, ignore, true, null))
            return false;

        // blockers is filled only on a blocked result; HasEnemy accepts null.
        tile.GetObstructingSquads(mSquad.GetMaxObstructionSize(), out blockers);
        return true;
    }

    protected bool HasEnemy(List<FSquad> squads)
    {
        if (squads == null || mSquad.Player == null)
            return false;

        for (int i = 0; i < squads.Count; ++i)
        {
            if (squads[i] != mSquad && mSquad.Player.IsEnemy(squads[i].PlayerID))
                return true;
        }
        return false;
    }
}
