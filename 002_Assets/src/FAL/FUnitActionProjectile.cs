/*
 * Moves a projectile unit to a target point, either in a straight line or on a ballistic arc. On
 * arrival it applies the projectile's item type as a tool at the impact point, may spawn another
 * unit there, and queues itself for destruction. Start fixes the whole flight in advance, so
 * Update only evaluates the position for the elapsed time and never retargets.
 */
using UnityEngine;

// Flies the projectile unit (its type is the tool it carries) on an arc to the target and applies the tool on impact.
public class FUnitActionProjectile : FUnitAction
{
    public static float cDefaultSpeed = 15.0f;

    protected FUnit mOwnerUnit;
    protected FPlayer mOwnerPlayer;
    protected FUnitActionTarget mTarget;
    protected Vector3 mStartPoint;
    protected Vector3 mEndPoint;
    protected Vector3 mVelocity;
    protected float mGravity;
    protected float mFlightTime;
    protected float mTimeElapsed;

    public FUnitActionProjectile() :
            base(FUnitAction.Types.Projectile)
    {
    }

    public override bool Stoppable
    {
        get { return false; }
    }

    public override FUnit Target
    {
        get { return (mTarget != null) ? mTarget.Unit : null; }
    }

    public override Vector3 TargetPosition
    {
        get { return mEndPoint; }
    }

    public override FItemType Tool
    {
        get { return (mUnit != null) ? mUnit.Type : null; }
    }

    public bool Start(FUnit ownerUnit, FUnitActionTarget target)
    {
        if (!base.Start() || mUnit == null || mUnit.Type == null || target == null)
        {
            // A failed start is marked Failure here instead of leaving the action without a
            // result.
            mResult = FUnitAction.Results.Failure;
            return false;
        }

        FItemType type = mUnit.Type;
        mOwnerUnit = ownerUnit;
        mOwnerPlayer = (ownerUnit != null) ? ownerUnit.Player : mUnit.Player;
        // The target is copied into a new object, so the caller's target object is not kept.
        mTarget = new FUnitActionTarget(target.Unit, target.Position);
        mStartPoint = mUnit.Position;
        mEndPoint = target.Position;
        // Spread moves only the horizontal landing point, by up to ProjectileSpread on x and z;
        // the height stays the target's.
        if (type.ProjectileSpread > FUtil.Epsilon)
        {
            Vector3 spread = FApp.World.Random.RangeVector3(-type.ProjectileSpread, type.ProjectileSpread);
            mEndPoint.x += spread.x;
            mEndPoint.z += spread.z;
        }

        float speed = (type.RunSpeed > FUtil.Epsilon) ? type.RunSpeed : cDefaultSpeed;
        Vector3 ground = mEndPoint - mStartPoint;
        ground.y = 0.0f;
        if (type.StraightLineProjectile)
        {
            // Worked example: 30 units at speed 15 gives a 2 s flight at 15 units per second. The
            // Epsilon floor keeps a zero-length shot from dividing by zero.
            mFlightTime = Mathf.Max((mEndPoint - mStartPoint).magnitude / speed, FUtil.Epsilon);
            mVelocity = (mEndPoint - mStartPoint) / mFlightTime;
            mGravity = 0.0f;
        }
        else
        {
            // Extra height is capped at half the horizontal range. For example, a 3 + 1 request
            // over a 6-unit shot is cut to 3. A negative sum adds no height.
            float arc = Mathf.Min(type.ProjectileParabolicHeight + type.ProjectileArcExaggeration, 0.5f * ground.magnitude);
            float peak = Mathf.Max(mStartPoint.y, mEndPoint.y) + Mathf.Max(arc, 0.0f);
            FUtil.ComputeProjectileTimeVelocityAndGravity(mStartPoint, mEndPoint, peak, speed, ref mFlightTime, ref mVelocity, ref mGravity);
        }

        mTimeElapsed = 0.0f;
        FaceVelocity(mVelocity);
        mActive = true;
        return true;
    }

    public override void Update(float deltaTime)
    {
        if (IsComplete || !mActive)
        {
            return;
        }

        mTimeElapsed += deltaTime;
        if (mTimeElapsed >= mFlightTime)
        {
            mUnit.SetPosition(mEndPoint, false);
            Impact();
            return;
        }

        float t = mTimeElapsed;
        Vector3 position = mStartPoint + mVelocity * t;
        position.y -= 0.5f * mGravity * t * t;
        mUnit.SetPosition(position, false);
        FaceVelocity(mVelocity);
    }

    protected void Impact()
    {
        FItemType tool = mUnit.Type;
        float multiplier = (mActionParams != null) ? mActionParams.WorkMultiplier : 1.0f;

        FUnit targetUnit = mTarget.Unit;
        // A dead or dying target no longer counts. With collision checks on, the target must also
        // lie within the hit radius, which is at least one terrain tile, of the landing point.
        if (targetUnit != null && (!targetUnit.Alive || targetUnit.Dying))
        {
            targetUnit = null;
        }
        if (targetUnit != null && tool.ProjectileCheckCollisions)
        {
            float hitRadius = Mathf.Max(tool.ProjectileHitRadius, FTerrain.cTerrainTileSize.x);
            if (targetUnit.DistanceToPoint(mUnit.Position) > hitRadius)
            {
                targetUnit = null;
            }
        }

        // The tool is applied when a live target was hit, when the shot aimed at ground with no
        // target unit, or when the tool does area damage. A missed single-target shot applies
        // nothing.
        if (targetUnit != null || mTarget.Unit == null || tool.DoesAOEDamage)
        {
            FApp.World.ApplyTool(tool, targetUnit, mOwnerPlayer, mOwnerUnit, mUnit.Position, multiplier);
        }

        if (FUtil.Valid(tool.ProjectileSpawnUnit))
        {
            // The spawned type is looked up among the owner's item types when there is an owner
            // player, otherwise among the default types.
            FItemType spawnType = (mOwnerPlayer != null) ? mOwnerPlayer.GetItemType(tool.ProjectileSpawnUnit) : FApp.ItemTypeManager.GetDefaultType(tool.ProjectileSpawnUnit);
            if (spawnType != null)
            {
                FApp.World.CreateUnit(spawnType, mUnit.Position, mOwnerPlayer, null);
            }
        }

        mResult = FUnitAction.Results.Success;
        FApp.World.QueueForDestroy(mUnit);
    }

    protected void FaceVelocity(Vector3 velocity)
    {
        // Only the horizontal part of the velocity sets the facing, so a vertical shot keeps its
        // old facing.
        velocity.y = 0.0f;
        if (velocity.magnitude > FUtil.Epsilon)
        {
            mUnit.SetForward(velocity.normalized);
        }
    }
}
