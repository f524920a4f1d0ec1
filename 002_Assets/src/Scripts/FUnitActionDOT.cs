/*
 * Applies damage over time to its unit until the unit dies or a set duration runs out. Start
 * validates the tool, records it as the source of the damage rate, tick interval and duration,
 * resets the clock and attaches a fire effect. Update adds frame time and deals one combined hit
 * for each tick boundary crossed. SetRemainingDuration can shorten, extend or remove the time
 * limit while the action runs, and both completion and Release destroy the attached effect.
 */
using UnityEngine;

public class FUnitActionDOT : FUnitAction
{
    protected float mTimeElapsed;
    protected FItemType mToolType;

    protected float mDuration;

    protected GameObject mFXGO;

    protected bool mFirstUpdate = true;

    public FUnitActionDOT() : 
            base(FUnitAction.Types.DOT)
    {
        mPersistent = true;
    }

    public FItemType ToolType
    {
        get
        {
            return mToolType;
        }
    }

    public override bool Stoppable
    {
        get
        {
            return false;
        }
    }

    public override void Initialize(FUnit unit)
    {
        base.Initialize(unit);
    }

    public override void Release()
    {
        StopFX();

        base.Release();
    }

    public bool Start(FItemType tool)
    {
        // A null tool, or a damage or interval value below epsilon, fails at once; the interval
        // check also keeps the divisions in Update from dividing by zero.
        if(tool == null || tool.DOT < FUtil.Epsilon || tool.DOTInterval < FUtil.Epsilon)
        {
            mResult = FUnitAction.Results.Failure;
            return false;
        }

        mToolType = tool;
        mTimeElapsed = 0.0f;
        mFirstUpdate = true;

        mDuration = tool.DOTDuration;

        StartFX();

        return true;
    }

    public override void Update(float deltaTime)
    {
        if(IsComplete)
        {
            return;
        }

        if(mFirstUpdate)
        {
            mFirstUpdate = false;
        }

        // Whole intervals are counted before and after adding the frame time, so a long frame can
        // cross several ticks: with interval 0.5, elapsed going from 0.4 to 1.1 crosses floors 0
        // to 2 and gives two hits.
        int prevInterval = Mathf.FloorToInt(mTimeElapsed / mToolType.DOTInterval);
        mTimeElapsed += deltaTime;
        int nextInterval = Mathf.FloorToInt(mTimeElapsed / mToolType.DOTInterval);

        if(nextInterval > prevInterval)
        {
            //apply DOT hit(s)
            float baseDamage = mToolType.DOT * mToolType.DOTInterval;

            int applyHitCount = nextInterval - prevInterval;

            Unit.DoDamage(null, null, null, baseDamage * applyHitCount, 1.0f, Unit.Position);
        }

        // A duration at or below epsilon, including the -1 set by SetRemainingDuration, means no
        // time limit, and only the unit's death ends the action.
        if(Unit.Dying || !Unit.Alive || 
            (mDuration > FUtil.Epsilon && mTimeElapsed > mDuration))
        {
            StopFX();
            mResult = FUnitAction.Results.Success;
        }
    }

    public void SetRemainingDuration(float duration)
    {
        if(duration < 0.0f)
        {
            mDuration = -1.0f;
            return;
        }

        // mDuration is measured from the action's start, so the remaining time is added to elapsed
        // time: elapsed 3 plus 2 gives an end at 5.
        mDuration = mTimeElapsed + duration;
    }

    public void StartFX()
    {
        GameObject go = FApp.PrefabPool.GetObject("FXFireDOT");
        if(go != null && mUnit != null && mUnit.GO != null)
        {
            mUnit.GO.AddAttachment(go, false);
            mFXGO = go;
        }
    }

    public void StopFX()
    {
        if(mFXGO != null)
        {
            Object.Destroy(mFXGO);
            mFXGO = null;
        }
    }
}
