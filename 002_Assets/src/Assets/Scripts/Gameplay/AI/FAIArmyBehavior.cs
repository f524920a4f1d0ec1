/*
 * Runs one behavior of an AI army (capture, attack, patrol or train) against the army's hero
 * squad. FAIArmy.Update calls Update every frame. Update picks a period, using the combat period
 * while the hero was recently active, waits for any attack-move order to finish, advances the
 * timer, and then dispatches by type, with Attack, Patrol and Capture gated behind ValidateSize.
 * Between executions, Attack and Patrol behaviors may redirect a moving hero through
 * UpdateAttackMove. Targets are ranked in CalculateAttackTargets using the army's priority and TTK
 * methods and FAttackTarget's sort.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

public class FAIArmyBehavior
{
    // ?:Set
    public enum Types
    {
        /// <summary>
        /// None can be parsed but does nothing when executed.
        /// </summary>
        None,
        Capture, // Capture bases
        Attack, // Attack enemies
        Patrol, // Move between positions
        Train, // Produce units
    }

    // ?:Internal
    protected FPlayerAI mPlayerAI;
    protected FAIArmy mArmy;

    protected Types mType;
    /// <summary>
    /// Seconds accumulated toward the current period; reset to zero each time the period elapses.
    /// </summary>
    protected float mTimer;
    /// <summary>
    /// Desired-size wait: it grows only while mMinimumSizeMet is true, and ValidateSize restarts it
    /// whenever the minimum is newly met.
    /// </summary>
    protected float mDesiredSizeTimer;
    protected bool mMinimumSizeMet;
    protected int mExecutionCount;
    protected float mAttackMoveTimer;
    /// <summary>
    /// When true, executions wait until the player AI reports an enemy attack. It is read from XML
    /// and can be overridden in DeepCopy for Attack behaviors.
    /// </summary>
    protected bool mRequiresEnemyAttack;

    // ?:Set
    protected float mFrequency = 2;
    protected float mCombatFrequency = 2;
    protected float mCombatFrequencyTimeout = 5;
    protected int mMinimumSize = 1;
    protected int mDesiredSize = 3;
    protected int mMaximumSize = 6;
    protected float mDesiredSizeTimeout = 30;
    protected List<Vector3> mPositions = new List<Vector3>();
    /// <summary>
    /// -1 means there is no limit on executions.
    /// </summary>
    protected int mExecutionLimit = -1;
    /// <summary>
    /// -1 disables attack-move scanning.
    /// </summary>
    protected float mAttackMoveFrequency = -1;
    protected float mAttackMoveDistance = 15;
    /// <summary>
    /// Starts true, so the first Update waits until the hero is neither moving nor working; it is
    /// set again after each attack-move order.
    /// </summary>
    protected bool mAttackMoveActive = true;

    // ?:Temps
    protected List<FSquad> mTempCommandSquads = new List<FSquad>();
    protected List<FAttackTarget> mAttackTargets = new List<FAttackTarget>();
    /// <summary>
    /// Squad ID of the base being captured, or -1 for none. It is kept across calls so the same
    /// base is pursued until it leaves the world player or a command fails.
    /// </summary>
    protected int mCaptureTargetID = -1;

    // ?:Get
    public Types Type { get { return mType; } }
    public float Timer { get { return mTimer; } }
    public float Frequency { get { return mFrequency; } }
    public float CombatFrequency { get { return mCombatFrequency; } }
    public float CombatFrequencyTimeout { get { return mCombatFrequencyTimeout; } }
    public int MinimumSize { get { return mMinimumSize; } }
    public int MaximumSize { get { return mMaximumSize; } }
    public List<Vector3> Positions { get { return mPositions; } }
    public int ExecutionCount { get { return mExecutionCount; } }
    public int ExecutionLimit { get { return mExecutionLimit; } }
    public bool RequiresEA { get { return mRequiresEnemyAttack; } }

    public FAIArmyBehavior(FAIArmy army)
    {
        mType = Types.None;
        mArmy = army;
        mPlayerAI = mArmy.PlayerAI;
    }

    /// <summary>
    /// Copies settings only; timers, the execution count, the capture target and the attack-move
    /// state all start fresh in the copy.
    /// </summary>
    public FAIArmyBehavior DeepCopy(FAIArmy army)
    {
        // Copy
        FAIArmyBehavior copy = new FAIArmyBehavior(army);
        copy.mType = mType;
        copy.mFrequency = mFrequency;
        copy.mCombatFrequency = mCombatFrequency;
        copy.mCombatFrequencyTimeout = mCombatFrequencyTimeout;
        copy.mMinimumSize = mMinimumSize;
        copy.mDesiredSize = mDesiredSize;
        copy.mMaximumSize = mMaximumSize;
        copy.mDesiredSizeTimeout = mDesiredSizeTimeout;
        for (int i = 0; i < mPositions.Count; i++)
        {
            copy.Positions.Add(mPositions[i]);
        }
        copy.mExecutionLimit = mExecutionLimit;
        copy.mAttackMoveFrequency = mAttackMoveFrequency;
        copy.mAttackMoveDistance = mAttackMoveDistance;

        // AI Run Settings
        copy.mRequiresEnemyAttack = mRequiresEnemyAttack;
        // For Attack behaviors only, a True or False override from the player AI replaces the
        // copied RequiresEnemyAttack value; any other override value leaves the XML setting.
        if (copy.mType == Types.Attack)
        {
            if (mPlayerAI.AttacksRequireEnemyAttackOverride == FPlayerAI.AIBool.True)
            {
                copy.mRequiresEnemyAttack = true;
            }
            else if (mPlayerAI.AttacksRequireEnemyAttackOverride == FPlayerAI.AIBool.False)
            {
                copy.mRequiresEnemyAttack = false;
            }
        }

        return copy;
    }

    public bool ParseXml(XmlElement root)
    {
        if (root == null)
        {
            return false;
        }
        if (mArmy == null)
        {
            return false;
        }

        // Attributes
        string typeString = root.GetAttrib("Type");
        // Fails without a parsable Type attribute, which makes FAIArmy drop the behavior.
        if (!FUtil.EnumTryParse(typeString, ref mType))
        {
            return false;
        }
        mFrequency = root.GetAttrib("Frequency", mFrequency);
        // CombatFrequency falls back to the Frequency just read, not to its own initializer, so
        // Frequency="4" on its own gives both periods 4.
        mCombatFrequency = root.GetAttrib("CombatFrequency", mFrequency);
        mCombatFrequencyTimeout = root.GetAttrib("CombatFrequencyTimeout", mCombatFrequencyTimeout);
        mMinimumSize = root.GetAttrib("MinimumSize", mMinimumSize);
        mDesiredSize = root.GetAttrib("DesiredSize", mDesiredSize);
        mMaximumSize = root.GetAttrib("MaximumSize", mMaximumSize);
        mDesiredSizeTimeout = root.GetAttrib("DesiredSizeTimeout", mDesiredSizeTimeout);
        mExecutionLimit = root.GetAttrib("ExecutionLimit", mExecutionLimit);
        mAttackMoveFrequency = root.GetAttrib("AttackMoveFrequency", mAttackMoveFrequency);
        mAttackMoveDistance = root.GetAttrib("AttackMoveDistance", mAttackMoveDistance);
        mRequiresEnemyAttack = root.GetAttrib("RequiresEnemyAttack", mRequiresEnemyAttack);

        // Children
        foreach (XmlNode childNode in root.ChildNodes)
        {
            if (childNode.NodeType != XmlNodeType.Element)
            {
                continue;
            }
            XmlElement childElement = childNode as XmlElement;

            // Position
            if (childElement.Name == "Position")
            {
                float x = childElement.GetAttrib("X", 0.0f);
                float z = childElement.GetAttrib("Z", 0.0f);
                // Positions lie on the ground plane: only X and Z are read, missing ones default
                // to 0, and Y is always 0.
                AddPosition(new Vector3(x, 0.0f, z));
            }
        }

        return true;
    }

    public void AddPosition(Vector3 p)
    {
        mPositions.Add(p);
    }

    public void Update(float deltaTime)
    {
        // Safety
        if (mArmy == null)
        {
            return;
        }
        if (mArmy.Hero == null)
        {
            return;
        }

        // Timer
        float frequency = mFrequency;
        // A hero inactive for less than CombatFrequencyTimeout runs on the combat period. Example:
        // with a timeout of 5 and 3 seconds of inactivity, CombatFrequency is used.
        if (mArmy.Hero.GetTimeInactive() < mCombatFrequencyTimeout)
        {
            frequency = mCombatFrequency;
        }

        // Attack Move
        if (mAttackMoveActive)
        {
            if (mArmy.Hero.AI.IsMoving || mArmy.Hero.AI.IsWorking)
            {
                return;
            }
            else
            {
                mAttackMoveActive = false;
            }
        }

        // Update Timers
        if (mMinimumSizeMet)
        {
            // The desired-size wait grows every frame the minimum is met, even before an enemy
            // attack has allowed executions.
            mDesiredSizeTimer += deltaTime;
        }

        if (mRequiresEnemyAttack && !mPlayerAI.EnemyHasAttacked)
        {
            return;
        }

        mTimer += deltaTime;
        // Between executions, Attack and Patrol behaviors check for attack-move retargeting, and a
        // true result restarts the period.
        if (mTimer < frequency)
        {
            // Attack Move
            if (mType == Types.Attack || mType == Types.Patrol)
            {
                if (UpdateAttackMove(deltaTime))
                {
                    mTimer = 0;
                }
            }
            return;
        }
        // The timer resets even when the execution limit below blocks this run.
        mTimer = 0;

        // Execution Limit
        if (mExecutionLimit >= 0 && mExecutionCount >= mExecutionLimit)
        {
            return;
        }

        // Execute
        switch (mType)
        {
            case Types.None:
            {
                break;
            }
            case Types.Attack:
            {
                if (!ValidateSize())
                {
                    break;
                }
                if (UpdateAttack())
                {
                    IncrementExecution();
                    mAttackMoveTimer = 0;
                }
                break;
            }
            case Types.Train:
            {
                // Safety
                if (mArmy.Hero.AI.IsActuallyWorking)
                {
                    break;
                }

                if (UpdateTrain())
                {
                    IncrementExecution();
                }
                break;
            }
            case Types.Patrol:
            {
                if (!ValidateSize())
                {
                    break;
                }
                if (UpdatePatrol())
                {
                    mAttackMoveTimer = 0;
                }
                break;
            }
            case Types.Capture:
            {
                if (!ValidateSize())
                {
                    break;
                }
                UpdateCapture(deltaTime);
                break;
            }
        }
    }

    /// <summary>
    /// Decides whether the hero's squad may act. A full squad always may. Otherwise it needs at
    /// least MinimumSize units (trains excluded), at most MaximumSize units plus trains, and either
    /// DesiredSize units or DesiredSizeTimeout seconds since the minimum was met. Example with
    /// sizes 1/3/6 and a timeout of 30: 2 units pass the minimum, restart the wait, and are
    /// accepted once 30 seconds have accumulated, unless a third unit arrives first.
    /// </summary>
    protected bool ValidateSize()
    {
        if (mArmy.Hero == null)
        {
            return false;
        }

        // Count
        int u = mArmy.Hero.Units.Count;
        int t = mArmy.Hero.GetNumberUnitsAndTrains();

        // Full
        if (mArmy.Hero.IsFull())
        {
            return true;
        }

        // Minimum Size
        if (u < mMinimumSize)
        {
            // Dropping below the minimum makes the wait restart from zero when the minimum is met
            // again.
            mMinimumSizeMet = false;
            return false;
        }

        // Maximum Size
        if (t > mMaximumSize)
        {
            return false;
        }

        // Minimum Size Reset
        if (!mMinimumSizeMet)
        {
            mDesiredSizeTimer = 0.0f;
            mMinimumSizeMet = true;
        }

        // Desired Size
        if (u >= mDesiredSize)
        {
            return true;
        }
        if (mDesiredSizeTimer >= mDesiredSizeTimeout)
        {
            return true;
        }

        return false;
    }

    protected void IncrementExecution()
    {
        mExecutionCount++;
    }

    /// <summary>
    /// Returns true when the hero is already within half the control radius of the target base or
    /// when the settle command was accepted. Returns false when the hero is busy, no site is
    /// available, or the command fails.
    /// </summary>
    public bool UpdateCapture(float deltaTime)
    {
        // Busy
        if (mArmy.Hero.AI.IsMoving || mArmy.Hero.AI.IsWorking || mArmy.Hero.AI.IsCollecting)
        {
            return false;
        }

        // Previous Target
        FSquad targetBase = null;
        if (mCaptureTargetID > -1)
        {
            targetBase = FApp.World.GetSquadByID(mCaptureTargetID);
            // A stored target is dropped once its squad is gone or no longer belongs to the world
            // player, for example after it has been captured.
            if (targetBase == null || !targetBase.Player.IsWorld)
            {
                mCaptureTargetID = -1;
                targetBase = null;
            }
        }

        // Target Acquistion
        if (targetBase == null)
        {
            mTempCommandSquads.Clear();
            mPlayerAI.GetAvailableCastleSiteCount(mTempCommandSquads, false);
            if (mTempCommandSquads.Count <= 0)
            {
                return false;
            }
            // The first entry the player AI put in the list becomes the target.
            targetBase = mTempCommandSquads[0];

            // Store capture target
            mCaptureTargetID = targetBase.ID;
        }

        // Arrival Detector
        float targetDist = mArmy.Hero.DistanceToSquad(targetBase);
        // Arrival does not clear mCaptureTargetID, so GetIdle keeps reporting busy and FAIArmy
        // keeps skipping later Attack and Patrol behaviors until the base changes owner.
        if (targetDist < FSquad.cControlPointControlRadius / 2)
        {
            return true;
        }

        // Command Settle
        mTempCommandSquads.Clear();
        if (mArmy.Hero == null || !mArmy.Hero.CanBeCommanded())
        {
            return false;
        }
        mTempCommandSquads.Add(mArmy.Hero);
        bool b = FApp.World.CommandSquads(mTempCommandSquads, targetBase.Position, true, true);
        if (!b)
        {
            // Clearing the target lets the next run choose a site afresh.
            mCaptureTargetID = -1;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Retargets a hero that is on the move. After AttackMoveFrequency seconds of continuous
    /// movement, it ranks targets within AttackMoveDistance using attack-move priorities and orders
    /// an attack on the best one if it differs from the current target. Example: a frequency of 1
    /// with 0.5-second frames scans on the second moving frame, and any frame spent stationary
    /// resets the count.
    /// </summary>
    public bool UpdateAttackMove(float deltaTime)
    {
        // Safety
        if (mArmy.Hero == null)
        {
            return false;
        }
        if (!mPlayerAI.AllowAttack)
        {
            return false;
        }

        // Timer
        if (mAttackMoveFrequency < 0)
        {
            return false;
        }
        if (!mArmy.Hero.AI.IsMoving)
        {
            mAttackMoveTimer = 0;
            return false;
        }
        mAttackMoveTimer += deltaTime;
        if (mAttackMoveTimer < mAttackMoveFrequency)
        {
            return false;
        }
        mAttackMoveTimer = 0;

        // Calculate priority targets
        CalculateAttackTargets(mAttackMoveDistance, attackMove: true);

        // Safety
        if (mAttackTargets.Count <= 0 || mAttackTargets[0] == null)
        {
            return false;
        }

        // Target Hasn't Changed
        if (mAttackTargets[0].TargetSquad == mArmy.Hero.AI.GetTargetSquad())
        {
            return false;
        }

        // Command Attack
        mTempCommandSquads.Clear();
        if (mArmy.Hero == null || !mArmy.Hero.CanBeCommanded())
        {
            return false;
        }
        mTempCommandSquads.Add(mArmy.Hero);
        bool ok = FApp.World.CommandSquads(mTempCommandSquads, mAttackTargets[0].TargetSquad, true, string.Empty);
        if (!ok)
        {
            return false;
        }

        // Marks an attack-move order so that Update pauses this behavior until the hero stops
        // moving and working.
        mAttackMoveActive = true;
        return false;
    }

    /// <summary>
    /// Retargets only an idle hero. Returns true when an attack order on the top-ranked target is
    /// accepted, which Update counts as an execution.
    /// </summary>
    public bool UpdateAttack()
    {
        // Safety
        if (mArmy.Hero == null)
        {
            return false;
        }
        if (!mPlayerAI.AllowAttack)
        {
            return false;
        }

        // Don't update the target until the unit is idle
        if (mArmy.Hero.AI.IsMoving || mArmy.Hero.AI.IsWorking || mArmy.Hero.AI.IsCollecting)
        {
            return false;
        }

        // Calculate priority targets
        CalculateAttackTargets();

        // Safety
        if (mAttackTargets.Count <= 0 || mAttackTargets[0] == null)
        {
            return false;
        }

        // Command Attack
        mTempCommandSquads.Clear();
        if (mArmy.Hero == null || !mArmy.Hero.CanBeCommanded())
        {
            return false;
        }
        mTempCommandSquads.Add(mArmy.Hero);
        bool ok = FApp.World.CommandSquads(mTempCommandSquads, mAttackTargets[0].TargetSquad, true, string.Empty);
        if (!ok)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Uses the same command path as UpdateAttack, but with a target chosen by the caller and only
    /// for Attack behaviors; it does not count an execution.
    /// </summary>
    public bool ForceAttack(FSquad targetSquad)
    {
        // Safety
        if (mArmy.Hero == null)
        {
            return false;
        }
        if (targetSquad == null)
        {
            return false;
        }
        if (mType != Types.Attack)
        {
            return false;
        }
        if (!mPlayerAI.AllowAttack)
        {
            return false;
        }

        // Don't update the target until the unit is idle
        if (mArmy.Hero.AI.IsMoving || mArmy.Hero.AI.IsWorking || mArmy.Hero.AI.IsCollecting)
        {
            return false;
        }

        // Command Attack
        mTempCommandSquads.Clear();
        if (mArmy.Hero == null || !mArmy.Hero.CanBeCommanded())
        {
            return false;
        }
        mTempCommandSquads.Add(mArmy.Hero);
        bool ok = FApp.World.CommandSquads(mTempCommandSquads, targetSquad, true, string.Empty);
        if (!ok)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Rebuilds mAttackTargets from the player AI's targetable squads. It skips dead, dying and
    /// allied squads, squads with a priority below epsilon, and, when maxDistanceLimit is positive,
    /// squads farther away than the limit. The TTK and distance ranges of the kept squads go to
    /// each target's CalculatePriority before sorting, and callers use index 0 as the chosen
    /// target.
    /// </summary>
    protected void CalculateAttackTargets(float maxDistanceLimit = -1, bool attackMove = false)
    {
        // Clear
        mAttackTargets.Clear();

        // Known TTKs and Distances
        float minTTK = 0, maxTTK = 0;
        float minDist = 0, maxDist = 0;

        // Population
        int numSquads = mPlayerAI.TargetableSquads.Count;
        for (int i = 0; i < numSquads; i++)
        {
            // Squad
            FSquad s = mPlayerAI.TargetableSquads[i];

            // Check status
            if (!s.Alive || s.Dying)
            {
                continue;
            }

            // Allies
            if (mPlayerAI.IsAlly(s.PlayerID))
            {
                continue;
            }

            // Priority
            float priority = mArmy.GetAttackPriority(s, attackMove);
            if (priority < FUtil.Epsilon)
            {
                continue;
            }

            // TTK
            float ttk = mArmy.CalculateTTK(s);

            // Distance
            float dist = mArmy.Hero.DistanceToSquad(s);
            if (maxDistanceLimit > 0)
            {
                if (dist > maxDistanceLimit)
                {
                    // Don't attack things too far away
                    continue;
                }
            }

            // Add
            mAttackTargets.Add(new FAttackTarget(mPlayerAI, priority, s, ttk, dist));

            // Record Distances
            if (mAttackTargets.Count <= 1)
            {
                minTTK = ttk;
                maxTTK = ttk;
                minDist = dist;
                maxDist = dist;
            }
            else
            {
                if (ttk < minTTK)
                {
                    minTTK = ttk;
                }
                if (ttk > maxTTK)
                {
                    maxTTK = ttk;
                }
                if (dist < minDist)
                {
                    minDist = dist;
                }
                if (dist > maxDist)
                {
                    maxDist = dist;
                }
            }
        }

        // Calculate Priority
        for (int i = 0; i < mAttackTargets.Count; i++)
        {
            mAttackTargets[i].CalculatePriority(mArmy, minTTK, maxTTK, minDist, maxDist);
        }

        // Sort Priority
        mAttackTargets.Sort();
    }

    /// <summary>
    /// Starts one unit from the army's train loot table when the squad is below MaximumSize and a
    /// slot is free. Only the first rolled item type is used; it is resolved through the player AI
    /// and checked with CanTrain before DoTrain.
    /// </summary>
    protected bool UpdateTrain()
    {
        // Safety
        if (mArmy.Hero == null)
        {
            return false;
        }
        if (!mPlayerAI.AllowTrain)
        {
            return false;
        }

        // Check maximum
        int u = mArmy.Hero.GetNumberUnitsAndTrains();
        if (mMaximumSize > -1 && u >= mMaximumSize)
        {
            return false;
        }

        // Count available
        int numAvailable = mArmy.Hero.GetNumberAvailableSlots();
        // Free slots are capped at the room left under the maximum. Example: a maximum of 6, a
        // count of 4 units and trains, and 5 free slots give 2.
        if (numAvailable > mMaximumSize - u)
        {
            numAvailable = mMaximumSize - u;
        }
        if (numAvailable <= 0)
        {
            return false;
        }

        // Train unit
        FTriggerManager tm = null;
        if (mPlayerAI.CurrentWave != null)
        {
            // When there is a current wave, its triggers are passed to the roll.
            tm = mPlayerAI.CurrentWave.Triggers;
        }
        List<FItemType> itemTypes = FApp.ItemTypeManager.RollItems(mPlayerAI, mArmy.TrainLootTable, tm, mArmy.Hero);
        if (itemTypes == null || itemTypes.Count <= 0)
        {
            return false;
        }

        // ItemType
        FItemType it = mPlayerAI.GetItemType(itemTypes[0]);

        // Validate
        string unmetRequirements;
        if (!mPlayerAI.CanTrain(it, mArmy.Hero, null, false, -1, out unmetRequirements))
        {
            return false;
        }

        // Do Train
        if (!mArmy.Hero.AI.DoTrain(it, mArmy.Hero))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Sends an idle hero to the position after the one nearest to it, wrapping around to the
    /// first. Example: with three positions and the hero nearest index 2, it goes to index 0.
    /// </summary>
    protected bool UpdatePatrol()
    {
        // Safety
        if (mArmy.Hero == null)
        {
            return false;
        }

        // Don't interrupt
        if (mArmy.Hero.AI.IsMoving || mArmy.Hero.AI.IsWorking)
        {
            return false;
        }

        // Safety
        if (Positions.Count < 2)
        {
            return false;
        }

        // Closest Position
        int closestIndex = 0;
        float closestDist = 0.0f;
        for (int i = 0; i < Positions.Count; i++)
        {
            float d = mArmy.Hero.DistanceToPoint(Positions[i]);
            if (i == 0 || d < closestDist)
            {
                closestIndex = i;
                closestDist = d;
            }
        }

        // Next Position
        int nextIndex = (closestIndex + 1) % Positions.Count;

        // Command Settle
        mTempCommandSquads.Clear();
        if (mArmy.Hero == null || !mArmy.Hero.CanBeCommanded())
        {
            return false;
        }
        mTempCommandSquads.Add(mArmy.Hero);
        bool ok = FApp.World.CommandSquads(mTempCommandSquads, Positions[nextIndex], true, true);

        // Countable
        if (nextIndex >= Positions.Count - 1)
        {
            IncrementExecution();
        }

        return ok;
    }

    /// <summary>
    /// A missing hero counts as idle. Attack and Capture are busy while the hero moves, works or
    /// collects, and Capture is also busy while a target base is stored; otherwise the hero AI's
    /// IsIdle decides.
    /// </summary>
    public bool GetIdle()
    {
        if (mArmy.Hero == null)
        {
            return true;
        }

        switch (mType)
        {
            case Types.Attack:
            {
                if (mArmy.Hero.AI.IsMoving || mArmy.Hero.AI.IsWorking || mArmy.Hero.AI.IsCollecting)
                {
                    return false;
                }
                break;
            }
            case Types.Capture:
            {
                if (mArmy.Hero.AI.IsMoving || mArmy.Hero.AI.IsWorking || mArmy.Hero.AI.IsCollecting)
                {
                    return false;
                }
                if (mCaptureTargetID > -1)
                {
                    return false;
                }
                break;
            }
        }

        return mArmy.Hero.AI.IsIdle;
    }
}
