/*
 * Runs a unit's death as a small state machine. Start chooses SniperDeath or ordinary Death from
 * the death type, the killer position and whether the unit has the needed animation. SetState does
 * each state's entry work: removing attachments, stopping particles, playing the animation,
 * capturing a decal material, or computing a ballistic arc for ExplosionDeath. Update advances the
 * timers, moves the unit along the arc and fades the decal or the unit. ProcessEndTag moves Death
 * or SniperDeath into Fade, and when the Fade timer runs out Update calls FinishDeath.
 */
using UnityEngine;

public class FUnitActionDeath : FUnitAction
{
    /// <summary>
    /// Both start at cDeathTimeout; ProcessEndTag can raise mTimeoutToUse to the building timeout
    /// before Fade copies it into mTimer.
    /// </summary>
    protected float mTimer = cDeathTimeout;
    protected float mTimeoutToUse = cDeathTimeout;

    public enum States
    {
        None,
        Death,
        Fade,
        ExplosionDeath,
        SniperDeath
    }
    protected States mState;

    protected string mDeathType;
    /// <summary>
    /// Material instance of the optional DecalPlane child, with its starting alpha, so Update can
    /// fade the decal during Death.
    /// </summary>
    protected Material mDecalMaterialInstance;
    protected float mDecalMaterialStartAlpha;

    public static float cDeathTimeout = 0.25f;
    public static float cBuildingDeathPostAnimTimeout = 5.0f;

    protected float mCapParticleLifetime = -1.0f;

    /// <summary>
    /// Null when no killer position is known; both special cases in Start require a value.
    /// </summary>
    protected Vector3? mKillerPoint;

    public static float cExplosionDeathSpeed = 4.0f;
    public static float cExplosionDeathHeight = 1.0f;
    public static float cExplosionDeathDistance = 6.0f;

    protected float mGravity;
    protected float mFlightTime;
    protected Vector3 mStartPoint = Vector3.zero;
    protected Vector3 mEndPoint = Vector3.zero;
    protected Vector3 mInitialVelocity = Vector3.zero;

    public FUnitActionDeath(Vector3? killerPosition, string deathType, float capParticleLifetime = -1.0f) : 
            base(FUnitAction.Types.Death)
    {
        CapParticleLifetime = capParticleLifetime;
        mKillerPoint = killerPosition;
        mDeathType = deathType;
    }

    public override bool Stoppable
    {
        get
        {
            return false;
        }
    }

    public float CapParticleLifetime
    {
        get
        {
            return mCapParticleLifetime;
        }
        set
        {
            mCapParticleLifetime = value;
        }
    }

    public override bool Start()
    {
        if(!base.Start())
        {
            return false;
        }

        // A special death needs the matching death type, a killer position and the unit's
        // animation; anything else falls back to ordinary Death.
        if(mDeathType == "Explosion" && mKillerPoint.HasValue && mUnit.HasAnim("Flail"))
        {
            SetState(States.Death);
        }
        else if(mDeathType == "SniperShot" && mKillerPoint.HasValue && mUnit.HasAnim("SniperDeath"))
        {
            SetState(States.SniperDeath);
        }
        else
        {
            SetState(States.Death);
        }
        mActive = true;

        return true;
    }

    protected void SetState(States newState)
    {
        switch(newState)
        {
            case States.Death:
                {
                    mUnit.RemoveAttachments(true);

                    mUnit.GO.StopParticleSystemsAndTrailsRecursive(CapParticleLifetime);

                    if(mUnit.Type.Name == "Rabbit")
                    {
                        FImpactEffect effect = FImpactEffectManager.GetImpactEffect(mUnit.Type.DeathEffect);
                        if(effect != null)
                        {
                            effect.SpawnAtPosition(mUnit.Position);
                        }
                    }

                    // When the Death animation cannot play, the nested SetState enters Fade and
                    // the return stops this call from then overwriting mState with Death.
                    if(mUnit.PlayAnimation("Death", mUnit.GetAnimationSpeed(), mID, true))
                    {
                        // The timer covers at least cDeathTimeout even when the clip is shorter.
                        mTimer = Mathf.Max(mUnit.GOW.GetCurrentAnimaitonDuration(), cDeathTimeout);
                    }
                    else
                    {
                        SetState(States.Fade);
                        return;
                    }

                    mDecalMaterialInstance = null;
                    Transform decalPlane = mUnit.GO.transform.FindChild("DecalPlane");
                    if(decalPlane != null)
                    {
                        mDecalMaterialInstance = decalPlane.GetComponent<Renderer>().material;
                        mDecalMaterialStartAlpha = mDecalMaterialInstance.color.a;
                    }
                }
                break;

            case States.Fade:
                {
                    // Fade lasts mTimeoutToUse: 0.25 s normally, or 5 s for buildings once
                    // ProcessEndTag has run.
                    mTimer = mTimeoutToUse;
                    if(mUnit.Type.FadeOnDeath)
                    {
                        mUnit.GO.SetAlphaShaderRecursive();
                    }
                }
                break;

            case States.SniperDeath:
                {
                    mUnit.RemoveAttachments(true);

                    mUnit.GO.StopParticleSystemsAndTrailsRecursive(CapParticleLifetime);

                    if(mKillerPoint.HasValue)
                    {
                        // The unit turns toward the killer before the SniperDeath animation plays.
                        mUnit.FacePosition(mKillerPoint.Value);
                    }

                    // Same fallback as Death: with no animation, go straight to Fade and keep that
                    // state.
                    if(!mUnit.PlayAnimation("SniperDeath", mUnit.GetAnimationSpeed(), mID, true))
                    {
                        SetState(States.Fade);
                        return;
                    }
                }
                break;

            case States.ExplosionDeath:
                {
                    // Colliders are turned off for the flight.
                    Collider[] colliders = mUnit.GO.GetComponentsInChildren<Collider>();
                    for(int i = 0; i < colliders.Length; i++)
                    {
                        colliders[i].enabled = false;
                    }

                    mStartPoint = mUnit.Position;
                    mEndPoint = mStartPoint;
                    // A killer closer than 0.5 units (squared 0.25) gives little or no direction,
                    // so the unit is pushed away from its squad centre instead, or in a random
                    // direction if it also sits on that centre.
                    if(Vector3.SqrMagnitude(mStartPoint - mKillerPoint.Value) < 0.25f)
                    {
                        if(Vector3.SqrMagnitude(mStartPoint - mUnit.Squad.Position) < 0.25f)
                        {
                            Vector3 direction = FApp.World.Random.RangeVector3(-1.0f, 1.0f).normalized;
                            mEndPoint += direction * cExplosionDeathDistance;
                        }
                        else
                        {
                            mEndPoint += Vector3.Normalize(mStartPoint - mUnit.Squad.Position) * cExplosionDeathDistance;
                        }
                    }
                    else
                    {
                        mEndPoint += Vector3.Normalize(mStartPoint - mKillerPoint.Value) * cExplosionDeathDistance;
                    }
                    // The landing point is placed on the terrain, and the arc peaks at least 1
                    // unit above the start and never below the landing point.
                    mEndPoint.y = FApp.World.GetTerrainHeight(mEndPoint);
                    float peakHeight = Mathf.Max(mStartPoint.y + cExplosionDeathHeight, mEndPoint.y);

                    FUtil.ComputeProjectileTimeVelocityAndGravity(mStartPoint, mEndPoint, peakHeight, cExplosionDeathSpeed, 
                        ref mFlightTime, ref mInitialVelocity, ref mGravity);

                    // The flight time computed for the arc becomes the countdown.
                    mTimer = mFlightTime;
                    mUnit.PlayAnimation("Flail", mUnit.GetAnimationSpeed(), mID, true);

                    if(mUnit.Squad != null)
                    {
                        mUnit.Squad.RemoveUnit(mUnit);
                    }
                }
                break;
        }

        mState = newState;
    }

    public override void Update(float deltaTime)
    {
        if(!mActive || mPaused)
        {
            return;
        }

        switch(mState)
        {
            case States.Death:
                // The decal alpha follows the remaining timer: with start alpha 0.8 and 0.125 s
                // left, 0.125 / 0.25 * 0.8 = 0.4. Death itself never leaves this state;
                // ProcessEndTag does.
                mTimer -= deltaTime;
                if(mDecalMaterialInstance != null)
                {
                    mDecalMaterialInstance.color = mDecalMaterialInstance.color.CloneWithNewAlpha(
                        Mathf.Clamp01((mTimer / cDeathTimeout) * mDecalMaterialStartAlpha));
                }
                break;

            case States.SniperDeath:
                // Nothing is timed here; SniperDeath waits for ProcessEndTag.
                break;

            case States.ExplosionDeath:
                mTimer -= deltaTime;
                if(mTimer <= 0.0f)
                {
                    mTimer = cDeathTimeout;
                    mUnit.SetPosition(mEndPoint, true);
                    SetState(States.Fade);
                }
                else
                {
                    // Position is rebuilt from the launch point each frame: with vertical speed 4,
                    // gravity 10 and 0.5 s flown, the height offset is 2 - 1.25 = 0.75.
                    float timeSinceLaunch = mFlightTime - mTimer;
                    float x = timeSinceLaunch * mInitialVelocity.x;
                    float y = (timeSinceLaunch * mInitialVelocity.y) - (0.5f * mGravity * timeSinceLaunch * timeSinceLaunch);
                    float z = timeSinceLaunch * mInitialVelocity.z;
                    Vector3 newPos = new Vector3(x, y, z) + mStartPoint;
                    mUnit.SetPosition(newPos, false);
                }
                break;

            case States.Fade:
                {
                    mTimer -= deltaTime;
                    if(mUnit.Type.FadeOnDeath)
                    {
                        // The ratio uses cDeathTimeout even when the timer is longer, so a
                        // building with 5 s stays fully opaque until its last 0.25 s.
                        mUnit.Alpha = Mathf.Clamp(mTimer / cDeathTimeout, 0.0f, 1.0f);
                    }

                    if(mTimer <= 0.0f)
                    {
                        mUnit.FinishDeath();
                    }
                }
                break;
        }
    }

    public override bool ProcessEndTag()
    {
        if(mState == States.Death || mState == States.SniperDeath)
        {
            // Buildings wait cBuildingDeathPostAnimTimeout before FinishDeath instead of the short
            // default.
            if(mUnit.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building))
            {
                mTimeoutToUse = cBuildingDeathPostAnimTimeout;
            }

            SetState(States.Fade);
        }
        return true;
    }
}
