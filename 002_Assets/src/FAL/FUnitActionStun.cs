/*
 * Plays the Stun animation and may first slide the unit along knockbackOffset over
 * knockbackDuration. It succeeds once the slide is done and the stun duration has passed, or at
 * once if the unit dies.
 */
using UnityEngine;

// The unit can do nothing for the duration; a knockback slides it by an offset first.
public class FUnitActionStun : FUnitAction
{
    protected float mDuration;
    protected float mTimeElapsed;
    protected bool mKnockback;
    protected float mKnockbackDuration;
    protected Vector3 mKnockbackStart;
    protected Vector3 mKnockbackOffset;

    public FUnitActionStun() :
            base(FUnitAction.Types.Stun)
    {
    }

    public override bool Stoppable
    {
        get { return false; }
    }

    public bool Start(float duration, bool knockback, float knockbackDuration, Vector3 knockbackOffset)
    {
        if (!base.Start() || mUnit == null)
        {
            return false;
        }

        mDuration = duration;
        mTimeElapsed = 0.0f;
        // A near-zero offset turns knockback off. The floor on the duration keeps the
        // interpolation from dividing by zero.
        mKnockback = knockback && knockbackOffset.magnitude > FUtil.Epsilon;
        mKnockbackDuration = Mathf.Max(knockbackDuration, FUtil.Epsilon);
        mKnockbackStart = mUnit.Position;
        mKnockbackOffset = knockbackOffset;

        if (mKnockback)
        {
            // The unit turns to face against the offset, toward where the push came from.
            mUnit.FacePosition(mUnit.Position - knockbackOffset);
        }
        mUnit.PlayAnimation("Stun", mUnit.GetAnimationSpeed(), mID, true);
        mActive = true;
        return true;
    }

    public override void Update(float deltaTime)
    {
        if (IsComplete || !mActive)
        {
            return;
        }

        if (!mUnit.Alive || mUnit.Dying)
        {
            mResult = FUnitAction.Results.Success;
            return;
        }

        mTimeElapsed += deltaTime;
        if (mKnockback)
        {
            // The slide is linear: with a 0.2 s knockback, at 0.1 s the unit is halfway along the
            // offset.
            float t = Mathf.Clamp01(mTimeElapsed / mKnockbackDuration);
            mUnit.SetPosition(mKnockbackStart + mKnockbackOffset * t, true);
            if (t >= 1.0f)
            {
                mKnockback = false;
            }
        }

        // Stun time counts from Start and includes the slide, so a knockback longer than the
        // duration extends the stun to the end of the slide.
        if (!mKnockback && mTimeElapsed >= mDuration)
        {
            mResult = FUnitAction.Results.Success;
        }
    }

    public override bool ProcessEndTag()
    {
        return true;
    }

    public override bool ProcessLoopTag()
    {
        return true;
    }
}
