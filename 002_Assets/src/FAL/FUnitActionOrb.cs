/*
 * Drives a pickup orb unit through three states. Pop launches it on a ballistic arc from the spawn
 * point to a ground point cScatterDistance away. Wait holds it there for cWaitDuration. Seek moves
 * it in a straight line toward a live unit of the target player, heals that unit on contact and
 * queues the orb for destruction. A lifetime timer ends the action after cLifetime seconds in any
 * state, so an orb that never reaches a target still goes away.
 */
using System.Collections.Generic;
using UnityEngine;

// A dropped orb: it pops out around where it spawned, then flies to a unit of the target player
// (the weakest of the preferred squad first) and heals it by its type's Heal.
public class FUnitActionOrb : FUnitAction
{
    public enum States
    {
        None,
        Pop,
        Wait,
        Seek
    }

    public static float cScatterDistance = 2.0f;
    public static float cPopHeight = 2.0f;
    public static float cPopDuration = 0.5f;
    public static float cWaitDuration = 0.5f;
    public static float cDefaultSpeed = 10.0f;
    public static float cPickupDistance = 0.5f;
    public static float cLifetime = 15.0f;

    protected States mState = States.None;
    protected FPlayer mTargetPlayer;
    protected FSquad mPreferredSquad;
    protected FUnit mTargetUnit;
    protected Vector3 mStartPoint;
    protected Vector3 mVelocity;
    protected float mGravity;
    protected float mFlightTime;
    protected float mTimer;
    protected float mLifeTimer;

    public FUnitActionOrb() :
            base(FUnitAction.Types.Orb)
    {
    }

    public override bool Stoppable
    {
        get { return false; }
    }

    public override FUnit Target
    {
        get { return mTargetUnit; }
    }

    public bool Start(FUnit unit, float order, Vector3 spawnPosition, FPlayer targetPlayer, FSquad preferredSquad)
    {
        // mUnit, the orb unit this action moves, must already be set; the unit argument is only
        // checked for null.
        if (!base.Start() || unit == null || mUnit == null || targetPlayer == null)
        {
            return false;
        }

        // order is a fraction of a full turn, so a non-finite value is reset to 0 to keep the
        // scatter point finite.
        if (float.IsNaN(order) || float.IsInfinity(order))
        {
            order = 0.0f;
        }

        mTargetPlayer = targetPlayer;
        mPreferredSquad = preferredSquad;
        mTargetUnit = null;
        mLifeTimer = 0.0f;

        // Worked example: order 0.25 gives an angle of PI/2, so the orb lands cScatterDistance (2)
        // along +z from the spawn point, at the terrain height there. Orbs given evenly spaced
        // orders spread out in a ring.
        float angle = order * Mathf.PI * 2.0f;
        Vector3 scatter = spawnPosition + new Vector3(Mathf.Cos(angle), 0.0f, Mathf.Sin(angle)) * cScatterDistance;
        scatter.y = FApp.World.GetTerrainHeight(scatter);

        mStartPoint = spawnPosition;
        mUnit.SetPosition(spawnPosition, false);
        // The arc peaks cPopHeight above the higher of its two ends. The speed passed in is
        // cScatterDistance / cPopDuration, which is 2 / 0.5 = 4 with the defaults.
        float peak = Mathf.Max(spawnPosition.y, scatter.y) + cPopHeight;
        FUtil.ComputeProjectileTimeVelocityAndGravity(spawnPosition, scatter, peak, cScatterDistance / cPopDuration, ref mFlightTime, ref mVelocity, ref mGravity);
        mTimer = 0.0f;
        mState = States.Pop;
        mActive = true;
        return true;
    }

    public override void Update(float deltaTime)
    {
        if (IsComplete || !mActive)
        {
            return;
        }

        // The lifetime counts across every state, so the orb is removed after cLifetime seconds
        // even while it is still seeking.
        mLifeTimer += deltaTime;
        if (mLifeTimer > cLifetime)
        {
            Finish();
            return;
        }

        switch (mState)
        {
            case States.Pop:
                {
                    mTimer += deltaTime;
                    // Clamping t to mFlightTime puts the orb exactly on the landing point on the
                    // frame the timer overshoots.
                    float t = Mathf.Min(mTimer, mFlightTime);
                    Vector3 position = mStartPoint + mVelocity * t;
                    // Position is start plus velocity times t, then minus half of gravity times t
                    // squared on y.
                    position.y -= 0.5f * mGravity * t * t;
                    mUnit.SetPosition(position, false);
                    if (mTimer >= mFlightTime)
                    {
                        mTimer = 0.0f;
                        mState = States.Wait;
                    }
                }
                break;

            case States.Wait:
                mTimer += deltaTime;
                if (mTimer >= cWaitDuration)
                {
                    mState = States.Seek;
                }
                break;

            case States.Seek:
                UpdateSeek(deltaTime);
                break;
        }
    }

    protected void UpdateSeek(float deltaTime)
    {
        // A new target is chosen whenever the current one dies, so the orb switches units instead
        // of stopping. With nothing to choose, the orb stays where it is until a target appears or
        // its lifetime runs out.
        if (mTargetUnit == null || !mTargetUnit.Alive || mTargetUnit.Dying)
        {
            mTargetUnit = ChooseTarget();
            if (mTargetUnit == null)
            {
                return;
            }
        }

        Vector3 dir = mTargetUnit.Position - mUnit.Position;
        float distance = dir.magnitude;
        if (distance <= cPickupDistance)
        {
            // The heal amount is the Heal value of the orb's own item type, and the orb finishes
            // on the same frame.
            mTargetUnit.DoHeal(mUnit.Type.Heal);
            Finish();
            return;
        }

        // Worked example: run speed 8 over a 0.05 s frame moves 0.4 units. If the target is nearer
        // than one step, the orb snaps onto it and heals on the next frame's distance check.
        float speed = (mUnit.Type.RunSpeed > FUtil.Epsilon) ? mUnit.Type.RunSpeed : cDefaultSpeed;
        float step = speed * deltaTime;
        if (step >= distance)
        {
            mUnit.SetPosition(mTargetUnit.Position, false);
        }
        else
        {
            mUnit.SetPosition(mUnit.Position + dir * (step / distance), false);
        }
    }

    protected FUnit ChooseTarget()
    {
        FSquad squad = mPreferredSquad;
        // Falls back to the nearest live, non-empty, moveable squad of the target player when the
        // preferred squad is missing or gone. The preferred squad itself is not checked for
        // Moveable.
        if (squad == null || !squad.Alive || squad.Dying || squad.Units.Count <= 0)
        {
            squad = null;
            float closest = -1.0f;
            List<FSquad> squads = mTargetPlayer.Squads;
            for (int i = 0; i < squads.Count; i++)
            {
                FSquad candidate = squads[i];
                if (!candidate.Alive || candidate.Dying || candidate.Units.Count <= 0 || !candidate.Type.Moveable)
                {
                    continue;
                }
                float distance = candidate.DistanceToPoint(mUnit.Position);
                // The first eligible squad sets closest, so the starting value of -1 is never
                // compared.
                if (squad == null || distance < closest)
                {
                    squad = candidate;
                    closest = distance;
                }
            }
        }
        if (squad == null)
        {
            return null;
        }

        FUnit weakest = null;
        for (int i = 0; i < squad.Units.Count; i++)
        {
            FUnit unit = squad.Units[i].Unit;
            if (unit == null || !unit.Alive || unit.Dying)
            {
                continue;
            }
            // Picks the unit with the lowest Health among live units; on a tie the earlier unit in
            // the squad's list is kept.
            if (weakest == null || unit.Health < weakest.Health)
            {
                weakest = unit;
            }
        }
        return weakest;
    }

    protected void Finish()
    {
        // Both pickup and timeout end here: Success is set first, then the orb unit is queued for
        // destruction.
        mResult = FUnitAction.Results.Success;
        FApp.World.QueueForDestroy(mUnit);
    }
}
