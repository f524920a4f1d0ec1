/*
 * Keeps a unit idle while regenerating its health. Entering Idle arms a random bored countdown and
 * asks Update to make sure an animation is playing. When the countdown expires, Update sets a
 * flag, and the next ProcessLoopTag switches to Bored. A loop or end tag while Bored returns to
 * Idle, which re-arms the countdown. Both states regenerate health once enough time has passed
 * since the last damage, with a heal effect spawned at most every cHealFXInterval seconds.
 */
using UnityEngine;

public class FUnitActionIdle : FUnitAction
{
    protected bool mDoBored;
    protected bool mCheckForIdleAnimation;
    public static float cBoredTimeoutVariance = 7;

    public static float cMinIdleSpeed = 0.9f;
    public static float cMaxIdleSpeed = 1.05f;

    protected float mRegenerateTimer = -1;

    protected float mBoredTimer = -1;

    public enum States
    {
        None,
        Idle,
        Bored,
    }
    protected States mState;

    protected float mLastHealFXTime = -1.0f;
    public static float cHealFXInterval = 2.5f;

    public FUnitActionIdle() : 
        base(FUnitAction.Types.Idle)
    {
        
    }

    public override bool Start()
    {
        if(!base.Start())
        {
            return false;
        }

        SetState(States.Idle);
        mActive = true;

        // A negative time marks that no heal effect has shown yet, so the first heal shows one at
        // once.
        mLastHealFXTime = -1;

        return true;
    }
    protected void SetState(States newState)
    {
        switch(newState)
        {
            case States.Idle:
                mCheckForIdleAnimation = true;
                ResetBoredTimer();
                break;

            case States.Bored:
                mUnit.PlayAnimation("Bored", mUnit.GetAnimationSpeed(), mID, true);
                break;
        }

        mState = newState;
    }
    protected void ResetBoredTimer()
    {
        if(mUnit == null)
        {
            return;
        }

        // The countdown is uniform in timeout ± variance/2: timeout 10 and variance 4 give 8 to 12
        // seconds.
        float min = mUnit.Type.BoredTimeout - mUnit.Type.BoredTimeoutVariance / 2.0f;
        float max = mUnit.Type.BoredTimeout + mUnit.Type.BoredTimeoutVariance / 2.0f;
        mBoredTimer = FRandom.Generic.RangeFloat(min, max);
    }
    protected void ResetAnimationSpeed()
    {
        // Each idle start picks an animation speed between 0.9 and 1.05.
        mAnimationSpeed = FRandom.Generic.RangeFloat(cMinIdleSpeed, cMaxIdleSpeed);
        mUnit.AI.UpdateAnimationSpeed(false);
    }
    public override void Update(float deltaTime)
    {
        if(!mActive || mPaused)
        {
            return;
        }

        switch(mState)
        {
            case States.Idle:
                UpdateRegeneration(deltaTime);

                // A negative timer is not running; after it expires it stays negative until the
                // next Idle entry re-arms it, so mDoBored is set once per countdown.
                if(mBoredTimer >= 0.0f)
                {
                    mBoredTimer -= deltaTime;
                    if(mBoredTimer < 0.0f)
                    {
                        mDoBored = true;
                        break;
                    }
                }

                if(mCheckForIdleAnimation)
                {
                    mCheckForIdleAnimation = false;
                    // A negative animation type ID means nothing is playing, so Idle starts at a
                    // fresh speed; otherwise the current animation is tagged with this action's ID
                    // and left running.
                    if(mUnit.GetCurrentAnimTypeID() < 0)
                    {
                        ResetAnimationSpeed();
                        mUnit.PlayAnimation("Idle", mUnit.GetAnimationSpeed(), mID, true);
                    }
                    else
                    {
                        mUnit.SetCurrentAnimActionID(mID);
                    }
                }
                break;

            case States.Bored:
                UpdateRegeneration(deltaTime);
                break;
        }
    }
    protected void UpdateRegeneration(float deltaTime)
    {
        if(mUnit.AtFullHealth)
        {
            return;
        }

        if(mUnit.Type.RegenerateRate < FUtil.Epsilon)
        {
            return;
        }

        float timeSinceHadDamageTime = 0.0f;
        // A squad member measures its regeneration delay from its squad's inactive time rather
        // than from its own last damage.
        if(mUnit.Squad != null)
        {
            timeSinceHadDamageTime = Unit.Squad.GetTimeInactive();
        }
        else
        {
            timeSinceHadDamageTime = FApp.World.GameTime - mUnit.LastDamageTime;
        }
        if(timeSinceHadDamageTime < mUnit.Type.RegenerateDelay)
        {
            return;
        }

        float timeSinceLastFX = FApp.World.GameTime - mLastHealFXTime;
        if(mLastHealFXTime < 0.0f ||
            timeSinceLastFX > cHealFXInterval)
        {
            FImpactEffect effect = FImpactEffectManager.GetImpactEffect("FXWaterHealSingle");
            if(effect != null)
            {
                effect.SpawnOnTarget(Unit, null, false);
            }

            mLastHealFXTime = FApp.World.GameTime;
        }
        

        // Healing is rate times frame time, e.g. 5 per second over 0.02 s heals 0.1.
        float amount = mUnit.Type.RegenerateRate * deltaTime;
        mUnit.DoHeal(amount);
    }

    public override bool ProcessEndTag()
    {
        if(mState == States.Bored)
        {
            SetState(States.Idle);
        }
        return true;
    }

    public override bool ProcessLoopTag()
    {
        // Bored only starts at a loop point of the idle animation, and the flag is cleared so it
        // starts once.
        if(mState == States.Idle && mDoBored)
        {
            SetState(States.Bored);
            mDoBored = false;
        }
        else if(mState == States.Bored)
        {
            SetState(States.Idle);
        }
        return true;
    }
}
