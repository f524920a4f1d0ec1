/*
 * Plays one animation on the unit and decides when the action succeeds. With a duration it ends by
 * time; without one it ends at the animation's end tag. With holdOrLoopAtEnd it never ends by
 * itself, though the unit's death always ends it. Attack tags are counted so a caller can read how
 * many fired.
 */
using UnityEngine;

// Plays one animation: for a duration, to its end, or held/looped (holdOrLoopAtEnd) until the unit is given something else.
public class FUnitActionPlayAnim : FUnitAction
{
    protected float mDuration;
    protected float mTimeElapsed;
    protected bool mHoldOrLoopAtEnd;
    protected bool mAnimPlaying;
    protected int mAttackTagFiredCount;

    public FUnitActionPlayAnim() :
            base(FUnitAction.Types.PlayAnim)
    {
    }

    public int AttackTagFiredCount
    {
        get { return mAttackTagFiredCount; }
    }

    public bool Start(float duration, int animID, bool holdOrLoopAtEnd, float animSpeedMultiplier)
    {
        if (!Begin(duration, holdOrLoopAtEnd, animSpeedMultiplier))
        {
            return false;
        }
        // mAnimPlaying records whether the unit accepted the animation, which Update checks when
        // no duration is set.
        mAnimPlaying = mUnit.PlayAnimation(animID, -1, mUnit.GetAnimationSpeed(), mID, true);
        return true;
    }

    public bool Start(float duration, string animName, bool holdOrLoopAtEnd, float animSpeedMultiplier)
    {
        if (!Begin(duration, holdOrLoopAtEnd, animSpeedMultiplier))
        {
            return false;
        }
        mAnimPlaying = mUnit.PlayAnimation(animName, mUnit.GetAnimationSpeed(), mID, true);
        return true;
    }

    protected bool Begin(float duration, bool holdOrLoopAtEnd, float animSpeedMultiplier)
    {
        if (!base.Start() || mUnit == null)
        {
            return false;
        }

        mDuration = duration;
        mTimeElapsed = 0.0f;
        mHoldOrLoopAtEnd = holdOrLoopAtEnd;
        mAttackTagFiredCount = 0;
        // The multiplier is stored in the base field mAnimationSpeed; the PlayAnimation calls
        // themselves pass the unit's current speed.
        mAnimationSpeed = animSpeedMultiplier;
        mActive = true;
        return true;
    }

    public override void Update(float deltaTime)
    {
        if (IsComplete || !mActive || mPaused)
        {
            return;
        }

        if (!mUnit.Alive || mUnit.Dying)
        {
            mResult = FUnitAction.Results.Success;
            return;
        }

        mTimeElapsed += deltaTime;
        // A positive duration takes precedence over the end tag. For example, duration 1.5 ends
        // the action on the first frame that elapsed time reaches 1.5 s, whether or not the clip
        // has finished.
        if (mDuration > FUtil.Epsilon)
        {
            if (mTimeElapsed >= mDuration)
            {
                mResult = FUnitAction.Results.Success;
            }
        }
        else if (!mAnimPlaying && !mHoldOrLoopAtEnd)
        {
            // no such animation: nothing to wait for
            mResult = FUnitAction.Results.Success;
        }
    }

    public override bool ProcessAttackTag()
    {
        mAttackTagFiredCount++;
        return true;
    }

    public override bool ProcessEndTag()
    {
        // The end tag finishes only an action with no duration and no hold. With a duration the
        // timer decides; with hold or loop the tag is consumed without effect.
        if (mDuration <= FUtil.Epsilon && !mHoldOrLoopAtEnd)
        {
            mResult = FUnitAction.Results.Success;
        }
        return true;
    }

    public override bool ProcessLoopTag()
    {
        return true;
    }
}
