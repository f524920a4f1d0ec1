/*
 * Start hands the stun and any knockback to the units and records the squad's start point and
 * offset. Update then moves the squad itself along the same offset, and sets success once both the
 * knockback and the stun duration are over.
 */
using UnityEngine;

// The squad's units are stunned for a while; with knockback the squad and its units slide away from the hit.
public class FSquadActionStun : FSquadAction
{
    public static float cKnockbackDistance = 2.0f;
    public static float cKnockbackDuration = 0.25f;

    protected float mDuration;
    protected float mTimeElapsed;
    protected bool mKnockback;
    protected Vector3 mKnockbackStart;
    protected Vector3 mKnockbackOffset;

    public FSquadActionStun() : base(Types.Stun)
    {
    }

    public override bool Stoppable
    {
        get { return false; }
    }

    public override bool PreventsDamageResponse
    {
        get { return true; }
    }

    public bool Start(float duration, bool knockback, Vector3 knockbackDir)
    {
        if (!base.Start())
            return false;

        mDuration = duration;
        mTimeElapsed = 0;
        mKnockbackStart = mSquad.Position;
        mKnockbackOffset = Vector3.zero;

        knockbackDir.y = 0;
        // Knockback needs a nonzero horizontal direction. It is dropped, leaving a plain stun,
        // when the tile at the end of the 2-unit push is missing or not passable.
        mKnockback = knockback && knockbackDir.magnitude > FUtil.Epsilon;
        if (mKnockback)
        {
            mKnockbackOffset = knockbackDir.normalized * cKnockbackDistance;
            FTerrainTile endTile = FApp.World.Terrain.GetTileFromWorldPoint(mKnockbackStart + mKnockbackOffset);
            if (endTile == null || !endTile.IsTerrainPassableFor(mSquad))
            {
                mKnockback = false;
                mKnockbackOffset = Vector3.zero;
            }
        }

        mSquad.DoStunUnits(duration, mKnockback, cKnockbackDuration, mKnockbackOffset, mCommandID, mID);
        mActive = true;
        return true;
    }

    public override void Update(float deltaTime)
    {
        if (IsComplete || !mActive)
            return;

        mTimeElapsed += deltaTime;

        if (mKnockback)
        {
            // The push is linear over cKnockbackDuration: at 0.1 s, t is 0.4 and the squad is 0.8
            // along the offset.
            float t = Mathf.Clamp01(mTimeElapsed / cKnockbackDuration);
            mSquad.SetPosition(mKnockbackStart + mKnockbackOffset * t);
            mSquad.ClampToGround();
            if (t >= 1.0f)
                mKnockback = false;
        }

        // A stun shorter than the knockback still lasts until the push ends; for example, a
        // duration of 0.1 finishes at the 0.25 s tick.
        if (!mKnockback && mTimeElapsed >= mDuration)
            mResult = Results.Success;
    }
}
