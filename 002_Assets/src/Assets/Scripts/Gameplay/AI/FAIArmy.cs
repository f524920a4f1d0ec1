/*
 * Holds one AI player's army: its settings come from XML or from a DeepCopy of another army, and
 * each frame Update finds a hero squad and then runs the army's behaviors in list order. The hero
 * is the squad that every behavior commands, and until one is found Update returns before any
 * behavior runs. Target scoring data flows the other way: behaviors call GetAttackPriority and
 * CalculateTTK here to rank enemy squads. A copy made by DeepCopy records its source as ProtoArmy,
 * which makes it Instanced and changes how Activate handles the hero.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FAIArmy
{
    // ?:Set
    public static float cDefaultPreferenceWeight = 1000;
    public static float cDefaultDistanceWeight = 500;
    public static float cDefaultTTKWeight = 500;
    /// <summary>
    /// Fallback weights that ParseXml applies when the matching attribute is absent; the
    /// multiple-attack weight is the only negative one.
    /// </summary>
    public static float cDefaultMultipleAttackWeight = -100;

    // ?:Internal
    protected FPlayerAI mPlayerAI;
    protected FAIWave mWave;
    /// <summary>
    /// Source army for copies made by DeepCopy; a non-null value is what makes this army Instanced.
    /// </summary>
    protected FAIArmy mProtoArmy;

    protected bool mActive;
    protected FSquad mHero;
    /// <summary>
    /// Seconds since the last hero search. Update grows it only while there is no hero and resets
    /// it to zero when a search runs.
    /// </summary>
    protected float mFindHeroTimer;
    protected FLootTable mTrainLootTable;

    // ?:Set
    protected string mName = string.Empty;
    protected string mHeroType = string.Empty;
    protected string mHeroTriggerName = string.Empty;
    protected float mFindHeroFrequency = 1;
    protected List<FAIArmyBehavior> mBehaviors = new List<FAIArmyBehavior>();
    protected List<FTypePriority> mAttackPriorities = new List<FTypePriority>();
    protected int mInstanceLimit = -1;

    // ?:Temps
    protected List<FSquad> mTempCommandSquads = new List<FSquad>();
    protected List<FSquad> mTempSearchResults = new List<FSquad>();

    // ?:Get
    public FPlayerAI PlayerAI { get { return mPlayerAI; } }
    public FAIWave Wave { get { return mWave; } }
    public FAIArmy ProtoArmy { get { return mProtoArmy; } }
    public string Name { get { return mName; } set { mName = value; } }
    public bool Active { get { return mActive; } }
    public List<FAIArmyBehavior> Behaviors { get { return mBehaviors; } }
    public string HeroType { get { return mHeroType; } }
    public FSquad Hero { get { return mHero; } set { mHero = value; } }
    public List<FTypePriority> AttackPriorities { get { return mAttackPriorities; } }
    public FLootTable TrainLootTable { get { return mTrainLootTable; } }
    public bool Idle { get { return GetIdle(); } }
    /// <summary>
    /// ParseXml sets this to true when the attribute is absent, but an army that is never parsed
    /// keeps the auto-property default of false.
    /// </summary>
    public bool CanRespondToAttacks { get; set; }
    public int InstanceLimit { get { return mInstanceLimit; } }
    /// <summary>
    /// True when the army was built with a proto army, as DeepCopy does; armies loaded straight
    /// from XML return false.
    /// </summary>
    public bool Instanced
    {
        get
        {
            // Normal AI Units don't need this
            if (mProtoArmy == null)
            {
                return false;
            }
            return true;
        }
    }
    public float PreferenceWeight { get; set; }
    public float DistanceWeight { get; set; }
    public float TTKWeight { get; set; }
    public float MultipleAttackWeight { get; set; }

    public FAIArmy(FPlayerAI p, FAIWave w, FAIArmy protoArmy)
    {
        mPlayerAI = p;
        mWave = w;
        mProtoArmy = protoArmy;
    }

    /// <summary>
    /// Returns null for an instanced army, so a copy cannot be copied again. Settings and behaviors
    /// are duplicated, but runtime state such as the hero and the find-hero timer starts fresh in
    /// the copy.
    /// </summary>
    public FAIArmy DeepCopy()
    {
        // Not allowed on instanced
        if (Instanced)
        {
            return null;
        }

        // Create Copy
        FAIArmy copy = new FAIArmy(mPlayerAI, mWave, this);
        copy.mName = mName;
        copy.mActive = mActive;
        copy.mHeroType = mHeroType;
        copy.mHeroTriggerName = mHeroTriggerName;
        copy.mFindHeroFrequency = mFindHeroFrequency;
        for (int i = 0; i < mBehaviors.Count; i++)
        {
            // Each behavior is copied with the new army as its owner, so its Update commands the
            // copy's hero and not this army's.
            FAIArmyBehavior ab = mBehaviors[i].DeepCopy(copy);
            copy.Behaviors.Add(ab);
        }
        for (int i = 0; i < mAttackPriorities.Count; i++)
        {
            FTypePriority tp = mAttackPriorities[i].DeepCopy(copy);
            copy.AttackPriorities.Add(tp);
        }
        // The loot table reference is shared rather than duplicated, so both armies roll from the
        // same FLootTable object.
        copy.mTrainLootTable = mTrainLootTable;
        copy.PreferenceWeight = PreferenceWeight;
        copy.DistanceWeight = DistanceWeight;
        copy.TTKWeight = TTKWeight;
        copy.MultipleAttackWeight = MultipleAttackWeight;
        copy.CanRespondToAttacks = CanRespondToAttacks;
        copy.mInstanceLimit = mInstanceLimit;
        return copy;
    }

    /// <summary>
    /// Returns false only when the element or the player AI is missing; bad children are skipped
    /// rather than treated as fatal. Calling it again appends to the existing priority and behavior
    /// lists.
    /// </summary>
    public bool ParseXml(XmlElement root)
    {
        if (root == null)
        {
            return false;
        }
        if (mPlayerAI == null)
        {
            return false;
        }

        // Attributes
        mName = root.GetAttrib("Name", string.Empty);
        mActive = root.GetAttrib("Active", false);
        mHeroType = root.GetAttrib("HeroType", string.Empty);
        mHeroTriggerName = root.GetAttrib("HeroTriggerName", string.Empty);
        // Attributes read with the current field as their default keep the field initializer value
        // when absent; for example, FindHeroFrequency stays 1.
        mFindHeroFrequency = root.GetAttrib("FindHeroFrequency", mFindHeroFrequency);
        PreferenceWeight = root.GetAttrib("PreferenceWeight", cDefaultPreferenceWeight);
        DistanceWeight = root.GetAttrib("DistanceWeight", cDefaultDistanceWeight);
        TTKWeight = root.GetAttrib("TTKWeight", cDefaultTTKWeight);
        MultipleAttackWeight = root.GetAttrib("MultipleAttackWeight", cDefaultMultipleAttackWeight);
        CanRespondToAttacks = root.GetAttrib("CanRespondToAttacks", true);
        mInstanceLimit = root.GetAttrib("InstanceLimit", mInstanceLimit);

        // Children
        foreach (XmlNode childNode in root.ChildNodes)
        {
            if (childNode.NodeType != XmlNodeType.Element)
            {
                continue;
            }
            XmlElement childElement = childNode as XmlElement;

            if (childElement.Name == "AttackPriority")
            {
                FTypePriority at = FTypePriority.ParseTypePriorityNode(childElement);
                if (at != null)
                {
                    mAttackPriorities.Add(at);
                }
            }
            else if (childElement.Name == "TrainLootTable")
            {
                mTrainLootTable = new FLootTable();
                bool ok = mTrainLootTable.LoadXml(childElement);
                if (ok)
                {
                    // The name uses mName as read from the attribute. The wave-plus-hero-type
                    // fallback below is applied later, so it is not reflected in this name.
                    mTrainLootTable.Name = mPlayerAI.Name + mName + "TrainLootTable";
                }
                else
                {
                    // A failed load clears the table, including one set by an earlier
                    // TrainLootTable element; when there are several such elements, the last one
                    // decides.
                    mTrainLootTable = null;
                }
            }
            else if (childElement.Name == "Behavior")
            {
                FAIArmyBehavior ab = new FAIArmyBehavior(this);
                // A behavior whose ParseXml fails, such as one with an unknown Type, is not added.
                if (ab.ParseXml(childElement))
                {
                    mBehaviors.Add(ab);
                }
            }
        }

        // Safety
        if (!FUtil.Valid(mName))
        {
            // Without a Name, the army is named after its wave and hero type: wave "North" with
            // hero type "Knight" gives "NorthKnight". With no wave or an invalid hero type, the
            // name is left as parsed.
            if (mWave != null && FUtil.Valid(mHeroType))
            {
                mName = mWave.Name + mHeroType;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns the first behavior of the given type in list order, or null; later behaviors of the
    /// same type are never reached.
    /// </summary>
    public FAIArmyBehavior GetBehavior(FAIArmyBehavior.Types t)
    {
        for (int i = 0; i < mBehaviors.Count; i++)
        {
            if (mBehaviors[i].Type == t)
            {
                return mBehaviors[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Only instanced armies touch the hero here: deactivating drops it, and activating searches at
    /// once instead of waiting for Update's timer. Non-instanced armies just flip the flag.
    /// </summary>
    public void Activate(bool activate)
    {
        mActive = activate;
        if (Instanced)
        {
            if (!mActive)
            {
                mHero = null;
            }
            else if (mHero == null)
            {
                FindHero();
            }
        }
    }

    /// <summary>
    /// Tries the trigger name first and then the hero type. If neither yields a squad, mHero stays
    /// null and Update retries on its next timer tick.
    /// </summary>
    protected void FindHero()
    {
        // Safety
        if (mHero != null)
        {
            return;
        }

        // TriggerName
        if (mHero == null && FUtil.Valid(mHeroTriggerName))
        {
            FSquad foundHero = FApp.World.GetSquadByTriggerName(mHeroTriggerName);
            if (foundHero != null)
            {
                // A squad found by trigger name is skipped when the player AI already maps it to
                // an army.
                if (mPlayerAI.GetArmy(foundHero) == null)
                {
                    mHero = foundHero;
                    return;
                }
            }
        }

        // Type
        if (mHero == null && FUtil.Valid(mHeroType))
        {
            mHero = mPlayerAI.FindHero(this, mHeroType);
            if (mHero != null)
            {
                return;
            }
        }
    }

    public void ResetHero()
    {
        mHero = null;
    }

    public void StartGame()
    {
        for (int i = 0; i < mAttackPriorities.Count; i++)
        {
            mAttackPriorities[i].StartGame();
        }
    }

    /// <summary>
    /// Does nothing while the army is inactive. With no hero, the search runs once every
    /// mFindHeroFrequency seconds, and a frequency of zero or less disables the timed search.
    /// Behaviors run only in frames where a hero exists.
    /// </summary>
    public void Update(float deltaTime)
    {
        // Activate
        if (!mActive || mPlayerAI == null)
        {
            return;
        }

        // Find Hero
        if (mHero == null)
        {
            mFindHeroTimer += deltaTime;
            // Example: with a frequency of 1 and 0.4-second frames, the search runs on the third
            // frame (1.2 >= 1), and then the timer restarts at zero.
            if (mFindHeroFrequency > 0 && mFindHeroTimer >= mFindHeroFrequency)
            {
                mFindHeroTimer = 0;
                FindHero();
                if (mHero == null)
                {
                    return;
                }
            }
            else
            {
                return;
            }
        }

        // Behaviors
        bool capturing = false;
        // Order matters here. Once a Capture behavior reports that it is not idle, Attack and
        // Patrol behaviors after it in the list are skipped this frame, while ones before it have
        // already run. Train behaviors are not skipped.
        for (int i = 0; i < mBehaviors.Count; i++)
        {
            if (capturing && (mBehaviors[i].Type == FAIArmyBehavior.Types.Attack || mBehaviors[i].Type == FAIArmyBehavior.Types.Patrol))
            {
                continue;
            }

            mBehaviors[i].Update(deltaTime);

            // Listen to Capture Status
            if (mBehaviors[i].Type == FAIArmyBehavior.Types.Capture)
            {
                capturing = !mBehaviors[i].GetIdle();
            }
        }
    }

    /// <summary>
    /// Returns the highest Priority (or AttackMovePriority when attackMove is set) among entries
    /// whose type matches the squad and whose PlayerID is -1 or the squad's owner. Example:
    /// matching entries of 2 and 5 give 5, no match gives 1.0, and a null squad gives 0, which
    /// CalculateAttackTargets treats as not targetable.
    /// </summary>
    public float GetAttackPriority(FSquad s, bool attackMove)
    {
        if (s == null)
        {
            return 0;
        }

        // Permutations
        float pri = -1;
        bool found = false;
        for (int i = 0; i < mAttackPriorities.Count; i++)
        {
            // Type
            if (!s.IsType(mAttackPriorities[i].TypeID))
            {
                continue;
            }

            // Player
            if (mAttackPriorities[i].PlayerID > -1)
            {
                if (mAttackPriorities[i].PlayerID != s.Player.ID)
                {
                    continue;
                }
            }

            // Found
            found = true;
            if (attackMove)
            {
                if (mAttackPriorities[i].AttackMovePriority > pri)
                {
                    pri = mAttackPriorities[i].AttackMovePriority;
                }
            }
            else
            {
                if (mAttackPriorities[i].Priority > pri)
                {
                    pri = mAttackPriorities[i].Priority;
                }
            }
        }

        // Default
        if (found)
        {
            return pri;
        }

        return 1.0f;
    }

    public bool HasUnitsOfType(string type)
    {
        if (mHero == null)
        {
            return false;
        }
        return mHero.HasUnitsOfType(type);
    }

    /// <summary>
    /// Returns how many units the hero is short of the Attack behavior's MinimumSize. Example with
    /// a minimum of 4: if GetNumberUnitsAndTrains returns 3, the result is 1; counting only Units
    /// with 1 unit gives 3. Returns 0 when there is no hero, the hero is full, there is no Attack
    /// behavior, or the minimum is negative.
    /// </summary>
    public int GetNumberVacancies(bool countTrainingUnits)
    {
        // Safety
        if (mHero == null)
        {
            return 0;
        }

        // Full
        if (mHero.IsFull())
        {
            return 0;
        }

        // Get Desired Size
        FAIArmyBehavior ab = GetBehavior(FAIArmyBehavior.Types.Attack);
        if (ab == null || ab.MinimumSize < 0)
        {
            return 0;
        }

        // Get Count
        int unitsCount = 0;
        if (countTrainingUnits)
        {
            unitsCount = mHero.GetNumberUnitsAndTrains();
        }
        else
        {
            unitsCount = mHero.Units.Count;
        }

        // Vacancies
        if (unitsCount >= ab.MinimumSize)
        {
            return 0;
        }
        return ab.MinimumSize - unitsCount;
    }

    /// <summary>
    /// For each living target unit, takes the tool the hero picks for an Attack on it, divides the
    /// unit's hitpoints by CalculateDamage for that tool with a factor of 1.0, and sums the
    /// results. Example: two 100 HP units taking 25 and 50 give 4 + 2 = 6. Units with no tool or
    /// near-zero damage add nothing, and the result is 0 without a target, a hero, or its Hero.
    /// </summary>
    public float CalculateTTK(FSquad target)
    {
        // Safety
        if (target == null || mHero == null || mHero.Hero == null)
        {
            return 0.0f;
        }

        // TTK
        float ttk = 0;
        for (int i = 0; i < target.Units.Count; i++)
        {
            // Unit
            FUnit targetUnit = target.Units[i].Unit;

            // Check status
            if (!targetUnit.Alive || targetUnit.Dying)
            {
                continue;
            }

            // Get Tool
            FItemType tool = mHero.Hero.GetTool("Attack", targetUnit);
            if (tool == null)
            {
                continue;
            }

            // Ignore 0 damage
            float damage = targetUnit.CalculateDamage(tool, 1.0f);
            if (damage < FUtil.Epsilon)
            {
                continue;
            }

            // Calculate TTK
            float curTTK = targetUnit.Hitpoints / damage;

            // Sum over all units
            ttk += curTTK;
        }

        return ttk;
    }

    /// <summary>
    /// When the army has an Attack behavior, that behavior's ForceAttack result is returned as is,
    /// so the checks below apply only to armies without one.
    /// </summary>
    public bool ForceAttack(FSquad targetSquad)
    {
        // Attack Behavior
        FAIArmyBehavior ab = GetBehavior(FAIArmyBehavior.Types.Attack);
        if (ab != null)
        {
            return ab.ForceAttack(targetSquad);
        }

        // Safety
        if (mHero == null)
        {
            return false;
        }
        if (targetSquad == null)
        {
            return false;
        }
        if (!mPlayerAI.AllowAttack)
        {
            return false;
        }

        // Don't update the target until the unit is idle
        if (mHero.AI.IsMoving || mHero.AI.IsWorking || mHero.AI.IsCollecting)
        {
            return false;
        }

        // Command Attack
        mTempCommandSquads.Clear();
        if (Hero == null || !Hero.CanBeCommanded())
        {
            return false;
        }
        mTempCommandSquads.Add(Hero);
        bool ok = FApp.World.CommandSquads(mTempCommandSquads, targetSquad, true, string.Empty);
        return ok;
    }

    /// <summary>
    /// True only when every behavior is idle; an army with no behaviors counts as idle.
    /// </summary>
    public bool GetIdle()
    {
        for (int i = 0; i < mBehaviors.Count; i++)
        {
            if (!mBehaviors[i].GetIdle())
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Compares the hero's current target squad by reference; returns false when there is no hero.
    /// </summary>
    public bool HasTarget(FSquad target)
    {
        if (mHero == null)
        {
            return false;
        }
        if (mHero.AI.GetTargetSquad() == target)
        {
            return true;
        }
        return false;
    }

    public FSquad GetTargetSquad()
    {
        if (mHero == null)
        {
            return null;
        }
        return mHero.AI.GetTargetSquad();
    }
}
