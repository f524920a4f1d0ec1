/*
 * Keeps a squad idle until a randomized search timer runs out, and moves its units back into
 * formation whenever needed. When the timer fires, it tries auto-heal, then auto-attack, then
 * wander, in that order. If none of them starts anything, the timer is rolled again.
 */
using UnityEngine;

public class FSquadActionIdle : FSquadAction
{
    public enum States
    {
        None,
        Idle
    }

    /// <summary>
    /// A negative value means no countdown is running; Start always sets it to zero or more.
    /// </summary>
    protected float mSearchTimer = -1f;
    protected bool mDoSearch;

    protected States mState = States.None;

    public FSquadActionIdle()
        : base(FSquadAction.Types.Idle)
    {

    }

    public bool Start(bool immediateSearch)
    {
        if (!base.Start())
        {
            return false;
        }

        if (immediateSearch)
        {
            // A tiny positive value makes the search run on the first update.
            mSearchTimer = 0.001f;
        }
        else
        {
            ResetSearchTimer();
        }
        SetState(States.Idle);

        mActive = true;
        return true;
    }

    protected void SetState(States newState)
    {
        switch (newState)
        {
            case States.Idle:
                {
                }
                break;
        }

        mState = newState;
    }

    protected void ResetSearchTimer()
    {
        if (mSquad == null)
        {
            return;
        }

        // These are the lower and upper bounds of the range. Example: a timeout of 4 with a
        // variance of 2 gives a wait between 3 and 5 seconds.
        float offset = mSquad.Type.SearchTimeout - (mSquad.Type.SearchTimeoutVariance / 2f);
        float variance = mSquad.Type.SearchTimeout + (mSquad.Type.SearchTimeoutVariance / 2f);
        mSearchTimer = FRandom.Generic.RangeFloat(offset, variance);
    }

    public override void Update(float deltaTime)
    {
        if (!mActive || mPaused)
        {
            return;
        }

        if (mSquad.NeedsMoveToFormationPositions)
        {
            mSquad.DoMoveUnitsToSquadPositions(mCommandID, mID, FSquadAction.MoveTypes.Run);
        }

        switch (mState)
        {
            case States.Idle:
                {
                    if (mSearchTimer >= 0f)
                    {
                        mSearchTimer -= deltaTime;
                        if (mSearchTimer < 0f)
                        {
                            mDoSearch = true;
                        }
                    }

                    if (mDoSearch)
                    {
                        if (mSquad.CanHeal() && mSquad.AI.DoAutoHeal())
                        {
                            // Returns without clearing mDoSearch, so the search runs again on the
                            // next update if this action is still active.
                            return;
                        }
                        
                        if ((mSquad.Type.CanAutoAttack) && (mSquad.CanAttack()) && (mSquad.AI.DoSearchAutoAttack()))
                        {
                            return;
                        }
                        
                        if (mSquad.CanWander() && mSquad.AI.DoAutoWander())
                        {
                            return;
                        }
                        
                        ResetSearchTimer();
                        mDoSearch = false;
                    }
                }
                break;
        }
    }
}
