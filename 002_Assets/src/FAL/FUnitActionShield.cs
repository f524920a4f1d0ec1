/*
 * Plays the Shield animation. End and loop tags are consumed without ending the action, so the
 * action runs on indefinitely.
 */
using UnityEngine;

// The unit raises its shield and holds it until it is given something else.
public class FUnitActionShield : FUnitAction
{
    public FUnitActionShield() :
            base(FUnitAction.Types.Shield)
    {
    }

    public override bool Start()
    {
        if (!base.Start() || mUnit == null)
        {
            return false;
        }

        mUnit.PlayAnimation("Shield", mUnit.GetAnimationSpeed(), mID, true);
        mActive = true;
        return true;
    }

    public override void Update(float deltaTime)
    {
        if (IsComplete || !mActive)
        {
            return;
        }

        // The unit's death, or dying, is the only condition that sets a result.
        if (!mUnit.Alive || mUnit.Dying)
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
