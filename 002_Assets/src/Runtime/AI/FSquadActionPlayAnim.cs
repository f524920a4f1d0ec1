/*
 * Tells the units to play the animation once, at Start. After that, Update only watches the
 * elapsed time or the units to set the result.
 */
using UnityEngine;

// The squad's units play one animation, for a duration or (duration <= 0) until they are done with it.
public class FSquadActionPlayAnim : FSquadAction
{
    protected float mDuration;
    protected float mTimeElapsed;
    protected bool mHoldOrLoopAtEnd;

    public FSquadActionPlayAnim() : base(Types.PlayAnim)
    {
    }

    public bool Start(float duration, string animName, bool holdOrLoopAtEnd)
    {
        if (!base.Start())
            return false;

        mDuration = duration;
        mTimeElapsed = 0;
        mHoldOrLoopAtEnd = holdOrLoopAtEnd;

        mSquad.DoUnitsPlayAnim(duration, animName, holdOrLoopAtEnd, 1.0f, mCommandID, mID);
        mActive = true;
        return true;
    }

    public override void Update(float deltaTime)
    {
        if (IsComplete || !mActive || mPaused)
            return;

        mTimeElapsed += deltaTime;

        // A positive duration ends on time alone. With no duration and holdOrLoopAtEnd set, Update
        // never sets a result.
        if (mDuration > 0)
        {
            if (mTimeElapsed >= mDuration)
                mResult = Results.Success;
            return;
        }

        if (!mHoldOrLoopAtEnd && UnitActionsDone())
            mResult = Results.Success;
    }
}
