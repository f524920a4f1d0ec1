/*
 * Drives a farm squad's look while it is being harvested. Collect actions register their squad IDs
 * through AddCollectingSquadID. The first ID switches the farm to Grow, and removing the last ID
 * switches it back to Idle. Only farm buildings get the looping harvest animation, particles and
 * ambient sound in Grow; other farms play the harvest on demand through PlayHarvestAnimation.
 */
using UnityEngine;
using System.Collections.Generic;

public class FSquadActionFarm : FSquadAction
{
    public enum States
    {
        None,
        Idle,
        Grow,
    }

    protected States mState = States.None;
    /// <summary>
    /// IDs of the squads collecting here; duplicates are never added.
    /// </summary>
    protected List<int> mCollectingSquadIDs = new List<int>();
    /// <summary>
    /// Ambient sound started in Grow or by PlayHarvestAnimation; null when none is playing, so only
    /// one is started at a time.
    /// </summary>
    protected FAudioHelper mAudioHelper = null;

    public FSquadActionFarm()
        : base(FSquadAction.Types.Farm)
    {

    }

    public States State
    {
        get { return mState; }
    }

    public override void Release()
    {
        base.Release();
        if (mAudioHelper != null)
        {
            mAudioHelper.FadeOut(0f);
            mAudioHelper = null;
        }
    }

    public override void Initialize(FSquad squad)
    {
        base.Initialize(squad);
        // Marked persistent so the farm keeps this action for its whole life instead of ending it.
        mPersistent = true;
    }

    public override bool Start()
    {
        if (!base.Start())
        {
            return false;
        }

        // A random speed within the idle range keeps neighbouring farms from animating in sync.
        float speedModifier = FRandom.Generic.RangeFloat(FUnitActionIdle.cMinIdleSpeed, FUnitActionIdle.cMaxIdleSpeed);
        mSquad.DoUnitsPlayAnim(-1f, "Idle", false, speedModifier, -1, mID);

        SetState(States.Idle);

        return true;
    }

    protected void SetState(States newState)
    {
        switch (newState)
        {
            case States.Idle:
                {
                    mActive = true;

                    mSquad.DoUnitsPlayAnim(-1f, "Idle", false, 1f, -1, mID);
                    if (mSquad.Type.IsType(FApp.ItemTypeManager.AbstractTypeIDs.FarmBuilding))
                    {
                        mSquad.DoUnitsStopParticleSystemsRecursive(0.1f);
                    }

                    // The sound is faded out only when the type has an ambient sound set.
                    if(!string.IsNullOrEmpty(mSquad.Type.AmbientSoundSet) && mAudioHelper != null)
                    {
                        mAudioHelper.FadeOut(0.0f);
                        mAudioHelper = null;
                    }
                
                }
                break;
            case States.Grow:
                {
                    if (mSquad.Type.IsType(FApp.ItemTypeManager.AbstractTypeIDs.FarmBuilding))
                    {
                        float speedModifier = FRandom.Generic.RangeFloat(FUnitActionIdle.cMinIdleSpeed, FUnitActionIdle.cMaxIdleSpeed);
                        mSquad.DoUnitsPlayAnim(-1f, "Harvest", false, speedModifier, -1, mID);

                        mSquad.DoUnitsPlayParticleSystemsRecursive();
                        mSquad.DoUnitsSetAnimationSpeedModifier(1f);

                        if (!string.IsNullOrEmpty(mSquad.Type.AmbientSoundSet) && mAudioHelper == null)
                        {
                            mAudioHelper = FApp.SoundManager.PlaySoundSetAtPoint(mSquad.Type.AmbientSoundSet, mSquad.Position, 1.0f, 1.0f, true, false);
                        }

                    }

                }
                break;
        }

        mState = newState;
    }

    public void AddCollectingSquadID(int squadID)
    {
        for (int i = 0; i < mCollectingSquadIDs.Count; ++i)
        {
            if (mCollectingSquadIDs[i] == squadID)
            {
                return;
            }
        }
        mCollectingSquadIDs.Add(squadID);

        if (mState != States.Grow)
        {
            SetState(States.Grow);
        }
    }

    public void RemoveCollectingSquadID(int squadID)
    {
        for (int i = 0; i < mCollectingSquadIDs.Count; ++i)
        {
            if (mCollectingSquadIDs[i] == squadID)
            {
                mCollectingSquadIDs.RemoveAt(i);

                // Idle is entered only once the last collector has left.
                if (mCollectingSquadIDs.Count <= 0 && mState != States.Idle)
                {
                    SetState(States.Idle);
                }
                return;
            }
        }
    }

    /// <summary>
    /// Does nothing for farm buildings, whose harvest already loops in Grow; other farms play one
    /// harvest each time a collecting villager fires an attack tag.
    /// </summary>
    public void PlayHarvestAnimation()
    {
        if (mSquad.Type.IsType(FApp.ItemTypeManager.AbstractTypeIDs.FarmBuilding))
        {
            return;
        }
        
        float speedModifier = FRandom.Generic.RangeFloat(FUnitActionIdle.cMinIdleSpeed, FUnitActionIdle.cMaxIdleSpeed);
        mSquad.DoUnitsPlayAnim(-1f, "Harvest", false, speedModifier, -1, mID);

        mSquad.DoUnitsPlayParticleSystemsRecursive();
        mSquad.DoUnitsSetAnimationSpeedModifier(1f);

        if (!string.IsNullOrEmpty(mSquad.Type.AmbientSoundSet) && mAudioHelper == null)
        {
            mAudioHelper = FApp.SoundManager.PlaySoundSetAtPoint(mSquad.Type.AmbientSoundSet, mSquad.Position, 1.0f, 1.0f, false, true);
        }
    }

}
