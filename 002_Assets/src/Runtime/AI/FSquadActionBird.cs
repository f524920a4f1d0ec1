/*
 * Moves a flying squad through an endless wander. After Start, Birth picks a random point, and
 * Path builds a two-waypoint straight route from the current position. Move steers toward the
 * second waypoint each frame and returns to Path with a new point when it reaches the waypoint or
 * its move timer runs out. Movement writes position and facing straight to the squad, eases speed
 * and height toward randomly drawn targets, and alternates Flap and Glide animations. Going more
 * than cOffMapKillDistance past the terrain edge, or failing to build a path, enters Fail, which
 * kills the squad.
 */
using UnityEngine;

public class FSquadActionBird : FSquadAction
{
    #region Public Members

    /// <summary>
    /// Rate of change of speed per second toward mDesiredSpeed.
    /// </summary>
    public static float cAcceleration = 1.0f;
    /// <summary>
    /// Horizontal distance below which the bird snaps exactly onto the waypoint.
    /// </summary>
    public static float cMoveEpsilon = 0.01f;
    /// <summary>
    /// Each animation start draws a playback multiplier uniformly between these two bounds.
    /// </summary>
    public static float cMinAnimationSpeed = 0.9f;
    public static float cMaxAnimationSpeed = 1.1f;
    /// <summary>
    /// Each new target draws its cruise altitude uniformly between cMinHeight and cMaxHeight.
    /// </summary>
    public static float cMinHeight = 8.0f;
    public static float cMaxHeight = 12.0f;
    public static float cOffMapKillDistance = 10.0f;

    #endregion

    #region Member Variables

    protected FSquadActionTarget mTarget;
    protected float mSpeed;
    protected float mDesiredSpeed;
    /// <summary>
    /// Horizontal distance within which the current waypoint counts as reached.
    /// </summary>
    protected float mRange = 2.0f;
    /// <summary>
    /// Largest turn in radians handed to Vector3.RotateTowards, applied once per UpdateMove call
    /// whatever the deltaTime.
    /// </summary>
    protected float mTurnLimit = 0.01f;
    protected FPath mPath = new FPath();
    protected int mCurrentWaypoint = -1;
    /// <summary>
    /// Counts down to the next Flap/Glide swap; a negative value means no swap is armed.
    /// </summary>
    protected float mAnimationTimer = -1.0f;
    /// <summary>
    /// Counts down to abandoning the current target for a new one; a negative value means it is
    /// unarmed.
    /// </summary>
    protected float mMoveTimer = -1.0f;
    protected FSquadActionBird.States mState;
    protected FSquadActionBird.AnimationStates mAnimationState;
    protected float mDesiredHeight = FSquadActionBird.cMinHeight;

    #endregion

    #region Constructor

    public FSquadActionBird() : base(Types.Bird)
    {
     
    }

    #endregion

    #region Editor Interface

    public enum States
    {
        None = 0,
        Birth,
        Path,
        Move,
        Fail,
    }

    public enum AnimationStates
    {
        None = 0,
        Flap,
        Glide
    }

    #endregion

    #region Properties

    public FSquadActionBird.States State
    {
        get { return mState; }
    }

    #endregion

    #region Methods

    public override void Initialize(FSquad squad)
    {
        base.Initialize(squad);
        mPersistent = true;
        mPostGamePersistent = true;
    }

    public override bool Start()
    {
        if (false == base.Start())
            return false;

        mActive = true;
        SetState(FSquadActionBird.States.Birth);
        return true;
    }

    /// <summary>
    /// Runs the entry work for the requested state, then records it. Path needs a target and Move
    /// needs at least one waypoint; otherwise the recursive call records Fail and kills the squad.
    /// The early return then keeps Fail rather than the requested state.
    /// </summary>
    protected void SetState(FSquadActionBird.States newState)
    {
        switch (newState)
        {
            case FSquadActionBird.States.Birth:
                // Starts at walk speed; mDesiredSpeed is set later, by FindNewTargetPosition.
                mSpeed = mSquad.WalkSpeed;
                SetAnimationState(FSquadActionBird.AnimationStates.Flap);
                break;

            case FSquadActionBird.States.Path:
                if (null == mTarget)
                {
                    SetState(FSquadActionBird.States.Fail);
                    return;
                }

                mPath.Clear();
                mPath.AddWaypoint(mSquad.Position);
                mPath.AddWaypoint(mTarget.Position);
                break;

            case FSquadActionBird.States.Move:
                if (mPath.Waypoints.Count <= 0)
                {
                    SetState(FSquadActionBird.States.Fail);
                    return;
                }

                // Waypoint 0 is the start position, so with two or more waypoints steering begins
                // at index 1.
                if (mPath.Waypoints.Count > 1)
                    mCurrentWaypoint = 1;
                else
                    mCurrentWaypoint = 0;
                break;

            case FSquadActionBird.States.Fail:
                mSquad.Kill(null, null);
                break;
        }

        mState = newState;
    }

    public override void Update(float deltaTime)
    {
        if (false == mActive || mPaused)
            return;

        // Is this bird far enough off the known world that we can kill it and call it a day?
        if (mSquad.Position.x < -cOffMapKillDistance ||
            mSquad.Position.z < -cOffMapKillDistance ||
            mSquad.Position.x > (FApp.World.Terrain.SizeX * FTerrain.cTerrainTileSize.x) + cOffMapKillDistance ||
            mSquad.Position.z > (FApp.World.Terrain.SizeZ * FTerrain.cTerrainTileSize.z) + cOffMapKillDistance)
        {
            // The world extent is tile count times tile size per axis. For example, 64 tiles of
            // size 2 give 128, so with the default margin the bird dies beyond x 138 or below x
            // -10.
            SetState(FSquadActionBird.States.Fail);
            return;
        }

        switch (mState)
        {
            case FSquadActionBird.States.Birth:
                // Birth lasts one Update: it picks a target here, and Path builds the route on the
                // next call.
                FindNewTargetPosition();
                SetState(FSquadActionBird.States.Path);
                break;

            case FSquadActionBird.States.Path:
                // Path switches to Move and steps in the same call, so rebuilding a route costs no
                // frame of motion.
                SetState(FSquadActionBird.States.Move);
                UpdateMove(deltaTime);
                break;

            case FSquadActionBird.States.Move:
                UpdateMove(deltaTime);
                break;
        }
    }

    /// <summary>
    /// Advances both timers first. If the move timer expires, the bird retargets and skips motion
    /// this frame. Otherwise it applies the position and facing from ComputeDesiredPosition and
    /// snaps the units to the squad. Passing the last waypoint picks a new target, and the Path
    /// state then rebuilds the route on the next Update.
    /// </summary>
    protected void UpdateMove(float deltaTime)
    {
        if (mAnimationTimer >= 0)
        {
            mAnimationTimer -= deltaTime;
            if (mAnimationTimer < 0)
            {
                FlipAnimation();
            }
        }

        if (mMoveTimer >= 0)
        {
            mMoveTimer -= deltaTime;
            if (mMoveTimer < 0)
            {
                FindNewTargetPosition();
                SetState(FSquadActionBird.States.Path);
                return;
            }
        }

        Vector3 desiredPosition = mSquad.Position;
        Vector3 desiredFacing = mSquad.Facing;
        bool hitWaypoint = ComputeDesiredPosition(ref desiredPosition, ref desiredFacing, deltaTime);

        mSquad.SetPosition(desiredPosition);
        mSquad.Facing = desiredFacing;
        mSquad.ForceUnitsToSquadPositions(true);

        if (true == hitWaypoint)
        {
            ++mCurrentWaypoint;
            if (mCurrentWaypoint >= mPath.Waypoints.Count)
            {
                FindNewTargetPosition();
                SetState(FSquadActionBird.States.Path);
            }
        }

    }

    /// <summary>
    /// Returns true when the current waypoint is reached or cannot be read, which makes UpdateMove
    /// advance or retarget. Only horizontal distance is measured; height is eased separately toward
    /// mDesiredHeight.
    /// </summary>
    public bool ComputeDesiredPosition(ref Vector3 desiredPosition, ref Vector3 desiredFacing, float deltaTime)
    {
        desiredPosition = mSquad.Position;
        desiredFacing = mSquad.Facing;

        if (null == mPath || null == mPath.Waypoints || mPath.Waypoints.Count <= mCurrentWaypoint || null == mPath.Waypoints[mCurrentWaypoint])
            return true; // We might be in trouble here...

        Vector3 moveToPoint = mPath.Waypoints[mCurrentWaypoint].Waypoint;
        Vector3 moveVector = moveToPoint - mSquad.Position;
        moveVector.y = 0.0f;
        float distance = moveVector.magnitude;
        if (distance < cMoveEpsilon)
        {
            desiredPosition = moveToPoint;
            return true;
        }

        bool hitWaypoint = false;
        if (distance < mRange)
            hitWaypoint = true;

        moveVector.Normalize();

        // Travel follows the turned facing rather than the direct line, so the route bends
        // gradually toward the waypoint.
        Vector3 newFacing = Vector3.RotateTowards(mSquad.Facing, moveVector, mTurnLimit, 0.0f);

        // Ramps speed by cAcceleration per second and clamps it at the target; for example, speed
        // 3, desired 5 and deltaTime 0.5 give 3.5.
        if (mSpeed > mDesiredSpeed)
        {
            mSpeed -= cAcceleration * deltaTime;
            if (mSpeed < mDesiredSpeed)
                mSpeed = mDesiredSpeed;
        }
        else
        {
            mSpeed += cAcceleration * deltaTime;
            if (mSpeed > mDesiredSpeed)
                mSpeed = mDesiredSpeed;
        }

        float deltaMove = deltaTime * mSpeed;

        float newHeight = mSquad.Position.y;
        // Vertical rate equals current forward speed, so climb and descent match the horizontal
        // pace.
        float deltaHeight = mSpeed * deltaTime;
        // Climbing plays Flap and descending plays Glide, with the swap timer disabled so nothing
        // interrupts them. On reaching the height, the bird switches to Glide after a climb or
        // Flap after a descent, and arms the swap timer.
        if (newHeight < mDesiredHeight)
        {
            newHeight += deltaHeight;
            if (newHeight > mDesiredHeight)
            {
                newHeight = mDesiredHeight;
                SetAnimationState(FSquadActionBird.AnimationStates.Glide);
                ResetAnimationTimer();
            }
            else
            {
                SetAnimationState(FSquadActionBird.AnimationStates.Flap);
                mAnimationTimer = -1;
            }
        }
        else if (newHeight > mDesiredHeight)
        {
            newHeight -= deltaHeight;
            if (newHeight < mDesiredHeight)
            {
                newHeight = mDesiredHeight;
                SetAnimationState(FSquadActionBird.AnimationStates.Flap);
                ResetAnimationTimer();
            }
            else
            {
                SetAnimationState(FSquadActionBird.AnimationStates.Glide);
                mAnimationTimer = -1;
            }
        }
        else if (mAnimationTimer < 0)
        {
            ResetAnimationTimer();
        }

        // The step is deltaMove along the new facing; the y part is then replaced by the eased
        // height.
        desiredPosition = newFacing * deltaMove;
        desiredPosition = desiredPosition + mSquad.Position;
        desiredPosition.y = newHeight;

        desiredFacing = newFacing;

        return hitWaypoint;
    }

    protected void FlipAnimation()
    {
        if (mAnimationState == FSquadActionBird.AnimationStates.Glide)
            SetAnimationState(FSquadActionBird.AnimationStates.Flap);
        else
            SetAnimationState(FSquadActionBird.AnimationStates.Glide);

        ResetAnimationTimer();
    }

    /// <summary>
    /// Returns early when the state is unchanged, so the animation is not restarted each frame
    /// while climbing or descending.
    /// </summary>
    protected void SetAnimationState(FSquadActionBird.AnimationStates newState)
    {
        if (newState == mAnimationState)
            return;

        switch (newState)
        {
            case FSquadActionBird.AnimationStates.Flap:
                SetAnimation("Flap");
                break;

            case FSquadActionBird.AnimationStates.Glide:
                SetAnimation("Glide");
                break;
        }

        mAnimationState = newState;
    }

    protected void SetAnimation(string animationName)
    {
        // A random multiplier makes each restart play at a slightly different speed.
        float speedMult = FRandom.Generic.RangeFloat(FSquadActionBird.cMinAnimationSpeed, FSquadActionBird.cMaxAnimationSpeed);
        mSquad.DoUnitsPlayAnim(-1.0f, animationName, false, speedMult, -1, mID);
    }

    protected void ResetAnimationTimer()
    {
        if (null == mSquad)
            return;

        // Swap delay is uniform within SearchTimeout plus or minus half of SearchTimeoutVariance;
        // for example, 4 and 2 give 3 to 5 seconds.
        float min = mSquad.Type.SearchTimeout - (mSquad.Type.SearchTimeoutVariance / 2);
        float max = mSquad.Type.SearchTimeout + (mSquad.Type.SearchTimeoutVariance / 2);
        mAnimationTimer = FRandom.Generic.RangeFloat(min, max);
    }

    protected void FindNewTargetPosition()
    {
        // The direction comes from a cube sample normalized together with its y part, so the
        // horizontal offset can be shorter than distance. The y is then overwritten by the new
        // cruise height.
        Vector3 randomDir = FApp.World.Random.RangeVector3(-1, 1);
        randomDir.Normalize();
        // Distance falls between half of WanderDistance and all of it; for example, 20 yields 10
        // to 20.
        float distance = FApp.World.Random.RangeFloat(0, mSquad.Type.WanderDistance / 2) + (mSquad.Type.WanderDistance / 2);
        Vector3 randomPoint = randomDir * distance;
        randomPoint = randomPoint + mSquad.Position;
        mDesiredHeight = FApp.World.Random.RangeFloat(FSquadActionBird.cMinHeight, FSquadActionBird.cMaxHeight);
        randomPoint.y = mDesiredHeight;

        mDesiredSpeed = FRandom.Generic.RangeFloat(mSquad.WalkSpeed, mSquad.RunSpeed);

        // Allows 50% more than the straight travel time at the desired speed; for example,
        // distance 15 at speed 5 gives 4.5 seconds.
        mMoveTimer = (distance / mDesiredSpeed) * 1.5f;

        // The target keeps a null squad; only its position is reused across retargets.
        if (mTarget == null)
            mTarget = new FSquadActionTarget(null, randomPoint);
        else
            mTarget.Position = randomPoint;
    }
    #endregion
}
