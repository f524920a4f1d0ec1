/*
 * Moves a unit toward a target unit or point. Start copies the target and, unless a move is
 * already under way, enters Path. Each Update first checks for completion (path exhausted, or
 * target unit within range) and repaths when the target unit has drifted from its recorded
 * position. Path either asks the world pather for a route or, without pathing, builds a straight
 * two-point line. Move steers toward the current waypoint at the type's rotation rate and steps
 * along waypoints. Speed comes from the squad's walk, run or charge speed, with a boost for
 * lagging squad members, and animation speed follows it. A charging squad overrides the move type
 * and adds a charge trail.
 */
using UnityEngine;

public class FUnitActionMove : FUnitAction
{
    /// <summary>
    /// A copy made in Start; its Position is updated when the target unit moves far enough to force
    /// a new path.
    /// </summary>
    protected FUnitActionTarget mTarget;
    protected FPath mPath = new FPath();
    protected float mRange;
    /// <summary>
    /// Index into mPath.Waypoints: -1 until Move sets it to 1, so waypoint 0 is never steered to.
    /// The straight-line path puts the unit's own position there.
    /// </summary>
    protected int mCurrentWaypoint = -1;
    public static float cTargetMovementLimit = 1.0f;
    protected FUnitAction.MoveTypes mMoveType;
    public static float MoveEpsilon = 0.0001f;

    protected FUnitActionMove.States mState;

    protected bool mDoPathing = true;

    public enum States
    {
        None,
        Path,
        Move,
        Fail,
        Success
    }

    public FUnitActionMove() : 
            base(FUnitAction.Types.Move)
    {
    }

    public static float cSquadMoveCatchUpThreshold = 0.3f;
    public static float cSquadMoveCatchUpMaxThreshold = 3.0f;
    public static float cSquadMoveCatchUpAmount = 1.6f;

    public static float cMaxAngleRotateWhileMoving = 30.0f;

    protected GameObject mUnitChargeTrailObject;

    public override FUnit Target
    {
        get
        {
            if(mTarget != null)
                return mTarget.Unit;
            return null;
        }
    }

    public FUnitAction.MoveTypes MoveType
    {
        get
        {
            return mMoveType;
        }
    }

    public Vector3 CurrentVelocity
    {
        get;
        set;
    }

    public override Vector3 TargetPosition
    {
        get
        {
            if(mTarget != null)
            {
                if(mTarget.Unit != null)
                {
                    return mTarget.Unit.Position;
                }
                return mTarget.Position;
            }

            return Vector3.zero;
        }
    }

    public override void Initialize(FUnit unit)
    {
        base.Initialize(unit);
        mTarget = null;
        mRange = 0.0f;
        mPath.Clear();
        mCurrentWaypoint = -1;
        mMoveType = FUnitAction.MoveTypes.Walk;
        mDoPathing = true;

        mState = States.None;
        CurrentVelocity = Vector3.zero;
    }

    protected bool SetState(States newState)
    {
        // Every transition zeroes the velocity; only the Move step sets it again.
        CurrentVelocity = Vector3.zero;
        switch(newState)
        {
            case States.Path:
                mPath.Clear();
                mCurrentWaypoint = -1;

                StopUnitChargeTrail();                         
                break;

            case States.Move:
                // Only Move can refuse: SetState returns false for a type that can't move and
                // leaves the state unchanged.
                if(!mUnit.Type.Moveable)
                {
                    return false;
                }

                mCurrentWaypoint = 1;
                PlayMoveAnim();

                FUnitAction.MoveTypes moveType = GetMoveType();
                if(moveType == FUnitAction.MoveTypes.Charge)
                {
                    StartUnitChargeTrail();
                }
                break;

            case States.Fail:
                mResult = FUnitAction.Results.Failure;
                break;

            case States.Success:
                mResult = FUnitAction.Results.Success;
                break;
        }

        mState = newState;

        return true;
    }

    public override void Update(float deltaTime)
    {
        if(IsComplete)
        {
            return;
        }

        if(mPath.Waypoints == null)
        {
            SetState(States.Fail);
            return;
        }

        // Running past the last waypoint counts as success.
        if(mCurrentWaypoint >= mPath.Waypoints.Count)
        {
            SetState(States.Success);
            return;
        }

        if(mTarget.Unit != null && mDoPathing)
        {
            float dist = mUnit.DistanceToUnit(mTarget.Unit);
            // Reaching the range of a target unit ends the move early, before the path is
            // finished.
            if(dist <= mRange)
            {
                SetState(States.Success);
                return;
            }

            // The target must drift at least cTargetMovementLimit (1 unit) from its recorded
            // position before a new path is requested; a 0.6 unit drift keeps the current path.
            Vector3 diff = mTarget.Unit.Position - mTarget.Position;
            float magnitude = diff.magnitude;
            if(magnitude >= cTargetMovementLimit)
            {
                mTarget.Position = mTarget.Unit.Position;

                if(!SetState(States.Path))
                {
                    SetState(States.Fail);
                    return;
                }
            }
        }

        switch(mState)
        {
            case States.Path:
                if(mDoPathing)
                {
                    FPather.PathResult result = FApp.World.Pather.FindPath(FApp.World.Terrain, mUnit.Position, mTarget.Position, mUnit, mTarget.Unit,
                        mPath, mRange, true);
                    // The pather can report the unit already in range, or no route; any other
                    // result goes on to Move with the filled path.
                    if(result == FPather.PathResult.InRangeAtStart)
                    {
                        SetState(States.Success);
                        return;
                    }
                    else if(result == FPather.PathResult.NoValidTiles ||
                        result == FPather.PathResult.Fail)
                    {
                        SetState(States.Fail);
                        return;
                    }
                }
                else if(mTarget != null)
                {
                    // Without pathing, the path is a straight segment from the current position to
                    // the target point.
                    mPath.Clear();
                    mPath.AddWaypoint(mUnit.Position);
                    mPath.AddWaypoint(mTarget.Position);
                }
                else
                {
                    SetState(States.Fail);
                    return;
                }

                SetState(States.Move);
                break;
            case States.Move:
                {
                    Vector3 p = mPath.Waypoints[mCurrentWaypoint].Waypoint;

                    Vector3 dir = p - mUnit.Position;
                    // Height is ignored, so a waypoint counts as reached by horizontal distance;
                    // the final snap to p sets the height as well.
                    dir.y = 0.0f;

                    bool reachedWaypoint = true;
                    float dirMagnitude = dir.magnitude;
                    if(dirMagnitude > MoveEpsilon)
                    {
                        Vector3 newForward = dir;
                        newForward.Normalize();

                        float rotationSpeed = mUnit.Type.RotationRate;
                        if(rotationSpeed > 0.0f)
                        {
                            Vector3 currentForward = mUnit.Forward;
                            currentForward.y = 0.0f;
                            currentForward.Normalize();

                            Vector3 newForwardFlat = newForward;
                            newForwardFlat.y = 0.0f;
                            newForwardFlat.Normalize();

                            float angle = Vector3.Angle(currentForward, newForwardFlat);
                            // The unit turns at most RotationRate * deltaTime degrees per frame,
                            // and if it faces more than 30 degrees away it only turns that frame:
                            // at 180 deg/s and 0.02 s it turns 3.6 degrees, and at 90 degrees off
                            // it stays in place.
                            float angleRotation = rotationSpeed * deltaTime;
                            if(angle > angleRotation)
                            {
                                newForward = Vector3.RotateTowards(currentForward, newForwardFlat, angleRotation * Mathf.Deg2Rad, 0.0f);

                                if(angle > cMaxAngleRotateWhileMoving)
                                {
                                    mUnit.SetForward(newForward);
                                    return;
                                }
                            }
                        }

                        mUnit.SetForward(newForward);

                        Vector3 moveVec = newForward;
                        FUnitAction.MoveTypes moveType = GetMoveType();

                        float moveSpeed = 1.0f;
                        if(moveType == FUnitAction.MoveTypes.Run)
                            moveSpeed *= mUnit.Squad.RunSpeed;
                        else if(moveType == FUnitAction.MoveTypes.Charge)
                            moveSpeed *= mUnit.Squad.ChargeSpeed;
                        else
                            moveSpeed *= mUnit.Squad.WalkSpeed;

                        // The reported velocity uses the base speed, before any catch-up boost.
                        CurrentVelocity = moveVec * moveSpeed;

                        // A squad member more than 0.3 units from its waypoint speeds up: the
                        // distance beyond 0.3, capped at 3, is scaled to at most 1.6 extra. At 1.8
                        // units, 1.5 / 3 * 1.6 = 0.8, so speed becomes 1.8 times normal; from 3.3
                        // units on it is 2.6 times.
                        if(dirMagnitude > cSquadMoveCatchUpThreshold && moveType != FUnitAction.MoveTypes.Charge &&
                            SquadAction)
                        {
                            //move faster to try and catch up
                            float catchUpDist = dirMagnitude - cSquadMoveCatchUpThreshold;
                            if(catchUpDist > cSquadMoveCatchUpMaxThreshold)
                            {
                                catchUpDist = cSquadMoveCatchUpMaxThreshold;
                            }
                            float catchUpPercent = catchUpDist / cSquadMoveCatchUpMaxThreshold;
                            catchUpPercent *= cSquadMoveCatchUpAmount;

                            moveSpeed *= (catchUpPercent + 1.0f);
                        }

                        // The animation speed uses the boosted speed so the animation matches the
                        // faster movement.
                        UpdateAnimSpeed(moveSpeed);

                        moveVec *= moveSpeed * deltaTime;

                        float moveVecMag = moveVec.magnitude;
                        // A step that would reach or pass the waypoint is not taken;
                        // reachedWaypoint stays true and the unit snaps onto the waypoint instead.
                        if(moveVecMag < dirMagnitude)
                        {
                            Vector3 newPosition = mUnit.Position + moveVec;
                            mUnit.SetPosition(newPosition, true);
                            reachedWaypoint = false;
                        }
                    }

                    if(reachedWaypoint)
                    {
                        mUnit.SetPosition(p, true);

                        bool wait = true;
                        // A squad action whose squad AI is still moving holds on the current
                        // waypoint instead of advancing, so it does not complete while the squad
                        // moves.
                        if(mUnit.Squad.AI.IsMoving && SquadAction)
                        {
                            wait = false;
                        }

                        if(wait)
                        {
                            mCurrentWaypoint++;

                            if(mCurrentWaypoint >= mPath.Waypoints.Count)
                            {
                                mResult = FUnitAction.Results.Success;
                            }
                        }
                    }
                }
                break;
        }
    }

    public bool Start(FUnit target, float range, FUnitAction.MoveTypes moveType, bool doPathing)
    {
        if(target == null)
        {
            return false;
        }

        return Start(new FUnitActionTarget(target, target.Position), range, moveType, doPathing);
    }

    public bool Start(FUnitActionTarget target, float range, FUnitAction.MoveTypes moveType, bool doPathing)
    {
        if(mUnit == null)
        {
            return false;
        }

        // A new target object is made, so later updates to mTarget.Position leave the caller's
        // target unchanged.
        mTarget = new FUnitActionTarget(target.Unit, target.Position);

        // During Move only the target is replaced: move type, range and pathing flag stay, and no
        // new path is started here.
        if(mState != States.Move)
        {
            mActive = true;
            mMoveType = moveType;
            mRange = range;
            mDoPathing = doPathing;

            SetState(States.Path);
        }

        return true;
    }

    protected void UpdateAnimSpeed(float movementSpeed)
    {
        float runSpeed = 1.0f;
        FUnitAction.MoveTypes moveType = GetMoveType();
        if(moveType == FUnitAction.MoveTypes.Run)
            runSpeed = mUnit.Squad.RunSpeed;
        else if(moveType == FUnitAction.MoveTypes.Charge)
            runSpeed = mUnit.Squad.ChargeSpeed;
        else
            runSpeed = mUnit.Squad.WalkSpeed;

        // A base speed below epsilon leaves the animation speed as it was, so the division never
        // happens.
        if(runSpeed < FUtil.Epsilon)
            return;

        // Animation speed is movement speed over base speed, clamped to 0.1 to 10: the 1.8 times
        // catch-up speed plays the animation at 1.8.
        mAnimationSpeed = Mathf.Clamp(movementSpeed / runSpeed, 0.1f, 10.0f);
        mUnit.AI.UpdateAnimationSpeed(true);
    }

    public void PlayMoveAnim()
    {
        FUnitAction.MoveTypes moveType = GetMoveType();
        string animName = "Run";
        float runSpeed = 1.0f;
        if(moveType == FUnitAction.MoveTypes.Run)
        {
            animName = "Run";
            runSpeed = mUnit.Squad.RunSpeed;
        }
        else if(moveType == FUnitAction.MoveTypes.Charge)
        {
            animName = "Charge";
            runSpeed = mUnit.Squad.ChargeSpeed;
        }
        else
        {
            animName = "Walk";
            runSpeed = mUnit.Squad.WalkSpeed;
        }

        // Passing the base speed gives a ratio of 1, so a move starts at normal animation speed.
        UpdateAnimSpeed(runSpeed);
        mUnit.PlayAnimation(animName, mUnit.GetAnimationSpeed(), mID, true);
    }

    public override void Release()
    {
        StopUnitChargeTrail();
        base.Release();
    }

    public void UpdateSquadMove(Vector3 p, int commandID, FUnitAction.MoveTypes moveType)
    {
        if(mPath == null)
        {
            return;
        }

        // Only straight-line squad moves with exactly two waypoints are retargeted; pathed moves
        // are left alone.
        if(mPath.Waypoints.Count != 2 || mDoPathing || !mSquadAction)
        {
            return;
        }
        
        mPath.UpdateLastWaypoint(p);

        mCommandID = commandID;
        mMoveType = moveType;

        // Steering goes back to the endpoint, and the charge trail is shown or removed to match
        // the new move type.
        mCurrentWaypoint = 1;

        FUnitAction.MoveTypes movementType = GetMoveType();
        if(movementType == FUnitAction.MoveTypes.Charge)
        {
            StartUnitChargeTrail();
        }
        else
        {
            StopUnitChargeTrail();
        }

    }

    public bool IsMovingTo(Vector3 p)
    {
        if(mPath == null)
        {
            return false;
        }

        if(mPath.Waypoints.Count < 2)
        {
            return false;
        }

        Vector3 diff = mPath.LastWaypoint.Waypoint - p;
        diff.y = 0.0f;

        // Only horizontal position is compared, so a target differing only in height still
        // matches.
        if(diff.magnitude < FUtil.Epsilon)
        {
            return true;
        }

        return false;
    }

    protected void StartUnitChargeTrail()
    {
        // At most one trail is attached; a second call does nothing while it exists.
        if(mUnitChargeTrailObject != null)
        {
            return;
        }

        if(mUnit == null || mUnit.GO == null)
        {
            return;
        }

        GameObject go = FApp.PrefabPool.GetObject("UnitChargeTrail");
        if(go != null)
        {
            float height = 0.0f;
            go.transform.localPosition = new Vector3(0.0f, height, 0.0f);

            mUnit.GO.AddAttachment(go, false);
            mUnitChargeTrailObject = go;
        }
    }

    protected void StopUnitChargeTrail()
    {
        if(mUnitChargeTrailObject != null)
        {
            Object.Destroy(mUnitChargeTrailObject);
            mUnitChargeTrailObject = null;
        }
    }

    protected FUnitAction.MoveTypes GetMoveType()
    {
        // A charging squad overrides the stored move type, and speed, animation and trail choices
        // all go through this method.
        if(mUnit.Squad != null && mUnit.Squad.Charging)
        {
            return MoveTypes.Charge;
        }

        return mMoveType;
    }
}
