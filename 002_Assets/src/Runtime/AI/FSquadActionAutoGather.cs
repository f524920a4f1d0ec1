/*
 * Makes its squad generate loot on a fixed period. Start validates a loot table and a positive
 * frequency and enters Gather, which arms a countdown of frequency seconds. Each Update subtracts
 * the frame time, calls GenerateLoot for the squad's player at zero, and rearms the countdown.
 * mResult is never set, so IsComplete stays false and the action is marked persistent in
 * Initialize.
 */
using UnityEngine;

public class FSquadActionAutoGather : FSquadAction
{
    #region Public Enums

    public enum States
    {
        None = 0,
        Idle,
        Gather
    }

    #endregion

    #region Member Variables

    protected string mLootTable = string.Empty;
    protected float mFrequency;
    protected float mTimer = -1.0f;
    protected FSquadActionAutoGather.States mState;

    #endregion

    #region Constructor

    public FSquadActionAutoGather() : base(Types.AutoGather)
    {

    }

    #endregion

    #region Methods

    public override void Initialize(FSquad squad)
    {
        base.Initialize(squad);
        mPersistent = true;
    }

    /// <summary>
    /// Rejects a loot table that FUtil.Valid refuses and any frequency of zero or less. The action
    /// then stays inactive, because only entering Gather sets mActive.
    /// </summary>
    public bool Start(string lootTable, int frequency)
    {
        if (false == base.Start())
            return false;

        if (false == FUtil.Valid(lootTable) || frequency <= 0)
            return false;

        mLootTable = lootTable;
        mFrequency = frequency;

        SetState(FSquadActionAutoGather.States.Gather);
        return true;
    }

    protected void SetState(FSquadActionAutoGather.States newState)
    {
        switch (newState)
        {
            case FSquadActionAutoGather.States.Idle:
                break;

            case FSquadActionAutoGather.States.Gather:
                mActive = true;
                ResetTimer();
                break;
        }

        mState = newState;
    }

    protected void ResetTimer()
    {
        // Counts down from the frequency in seconds; for example, frequency 5 at 60 frames per
        // second gives loot about every 300 frames.
        mTimer = mFrequency;
    }

    public override void Update(float deltaTime)
    {
        if (false == mActive || mPaused)
            return;

        switch (mState)
        {
            case FSquadActionAutoGather.States.Idle:
                {
                    break;
                }

            case FSquadActionAutoGather.States.Gather:
                {
                    float deltaT = deltaTime;

                    mTimer -= deltaT;

                    // A single large deltaTime yields at most one loot call per Update, because
                    // the timer is reset to the full period and the overshoot is dropped.
                    if (mTimer <= 0)
                    {
                        mSquad.GenerateLoot(mLootTable, mSquad.Player, null);
                        ResetTimer();
                    }

                    break;
                }
        }
    }

    #endregion
}
