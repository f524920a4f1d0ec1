/*
 * Keeps the unit rooted, with a root effect attached, until its duration passes or the unit dies.
 * The action is marked persistent and cannot be stopped. A duration at or below Epsilon also never
 * expires, because only a positive duration is checked.
 */
using UnityEngine;

// Holds the unit in place (its squad is not moveable while a unit is rooted) for a duration; a duration below zero lasts until set again.
public class FUnitActionRoot : FUnitAction
{
    protected float mDuration;
    protected float mTimeElapsed;
    protected GameObject mFXGO;

    public FUnitActionRoot() :
            base(FUnitAction.Types.Root)
    {
        mPersistent = true;
    }

    public override bool Stoppable
    {
        get { return false; }
    }

    public override void Release()
    {
        // The effect object is destroyed before the base release, so releasing a root early leaves
        // no effect on the unit.
        StopFX();
        base.Release();
    }

    public bool Start(float duration)
    {
        if (!base.Start() || mUnit == null)
        {
            return false;
        }

        mDuration = duration;
        mTimeElapsed = 0.0f;
        StartFX();
        mActive = true;
        return true;
    }

    public void SetRemainingDuration(float duration)
    {
        if (duration < 0.0f)
        {
            mDuration = -1.0f;
            return;
        }

        // The remaining time counts from now: 2 s elapsed plus a duration of 3 sets mDuration to
        // 5.
        mDuration = mTimeElapsed + duration;
    }

    public override void Update(float deltaTime)
    {
        if (IsComplete)
        {
            return;
        }

        mTimeElapsed += deltaTime;
        if (mUnit.Dying || !mUnit.Alive || (mDuration > FUtil.Epsilon && mTimeElapsed > mDuration))
        {
            StopFX();
            mResult = FUnitAction.Results.Success;
        }
    }

    protected void StartFX()
    {
        GameObject go = FApp.PrefabPool.GetObject("FXRoot");
        // The effect is kept only when both the pooled object and the unit's game object exist.
        if (go != null && mUnit.GO != null)
        {
            mUnit.GO.AddAttachment(go, false);
            mFXGO = go;
        }
    }

    protected void StopFX()
    {
        if (mFXGO != null)
        {
            Object.Destroy(mFXGO);
            mFXGO = null;
        }
    }
}
