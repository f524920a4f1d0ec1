/*
 * Holds one phase of a computer player's behaviour, built from an XML element: action frequencies,
 * loot tables for training, building and research, proto armies, triggers and gathering rules.
 * While active, Update advances per-action timers. When a timer reaches its frequency, Update
 * calls back into the owning FPlayerAI to train, build, research or gather, or checks whether to
 * resign. For gathering, ParseXml fills the min/max bucket and the resource order.
 * CalculateGatherAllocation turns these and the current villager count into per-resource gatherer
 * counts, exposed through GatherAllocation. ParseXml must run before Update, and the FPlayerAI
 * passed in must be non-null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class FAIWave
{
    /// <summary>
    /// These are static and not const, so changing them changes the starting values of every wave
    /// created afterwards. Each wave copies them into its cart fields at construction.
    /// </summary>
    public static int cDefaultCartMaximumDanger = 25000;
    public static float cDefaultCartPreferenceWeight = 1000.0f;
    public static float cDefaultCartDistanceWeight = 1000.0f;
    public static float cDefaultCartDangerDistance = 20.0f;
    
    // Common
    protected FPlayerAI mPlayerAI = null;
    protected string mName = string.Empty;
    protected bool mActive = false;
    protected List<FAIArmy> mProtoArmies = new List<FAIArmy>();
    protected FTriggerManager mTriggers = null;

    // High level actions
    protected bool mAllowAttack = true;
    protected bool mAllowTrain = true;
    protected bool mAllowBuild = true;

    // Training
    protected float mTrainTimer = 0.0f;
    /// <summary>
    /// A frequency of zero or below, such as this -1 default, turns the action off, because Update
    /// fires only when 0 &lt; frequency. The same holds for the other frequencies.
    /// </summary>
    protected float mTrainFrequency = -1.0f;
    protected FLootTable mTrainLootTable = null;

    // Building
    protected float mBuildTimer = 0.0f;
    protected float mBuildFrequency = -1.0f;
    protected FLootTable mBuildLootTable = null;

    // Researching
    protected float mResearchTimer = 0.0f;
    protected float mResearchFrequency = -1.0f;
    protected FLootTable mResearchLootTable = null;

    // Gathering
    protected float mCartTimer = 0.0f;
    protected float mCartFrequency = -1;
    protected float mCartMaxDistance = -1.0f;
    protected float mCartPreferenceWeight = cDefaultCartPreferenceWeight;
    protected float mCartDistanceWeight = cDefaultCartDistanceWeight;
    protected int mCartMaximumDanger = cDefaultCartMaximumDanger;
    protected float mCartDangerDistance = cDefaultCartDangerDistance;

    protected List<FGatherPriority> mGatherPriorities = new List<FGatherPriority>();
    /// <summary>
    /// Resource IDs in gathering order. Names from Pri0 to Pri4 come first, then ParseXml appends
    /// the civ defaults that are not already present.
    /// </summary>
    protected List<int> mResourcePriority = new List<int>();
    /// <summary>
    /// Per resource, the amount is the minimum number of gatherers and the maximum is the cap.
    /// Fractional values are floored when read.
    /// </summary>
    protected FResourceBucket mGatherMinMax = new FResourceBucket();
    /// <summary>
    /// Output of CalculateGatherAllocation: villagers per resource, cleared and rebuilt on every
    /// cart tick.
    /// </summary>
    protected FResourceBucket mGatherAllocation = new FResourceBucket();

    // resigning
    protected float mResignTimer = 0.0f;
    protected float mResignFrequency = -1.0f;
    /// <summary>
    /// Once true it stays true, and Update stops calling UpdateResign.
    /// </summary>
    protected bool mResignTendered = false;
    /// <summary>
    /// Compared against the player's win/loss values in UpdateResign.
    /// </summary>
    protected float mResignDifference = 1000.0f;
    protected float mResignMinimum = 400.0f;

    /// <summary>
    /// The player AI is kept for the wave's lifetime; ParseXml and GetProtoArmy(FSquad) return
    /// early when it is null, and Update calls it directly.
    /// </summary>
    public FAIWave(FPlayerAI p)
    {
        mPlayerAI = p;
    }

    // Accessors
    public FPlayerAI PlayerAI
    {
        get { return mPlayerAI; }
    }

    public string Name
    {
        get { return mName; }
    }

    public bool Active
    {
        get { return mActive; }
    }

    public FTriggerManager Triggers
    {
        get { return mTriggers; }
    }

    public bool AllowAttack
    {
        get { return mAllowAttack; }
        set { mAllowAttack = value; }
    }

    public bool AllowTrain
    {
        get { return mAllowTrain; }
        set { mAllowTrain = value; }
    }

    public bool AllowBuild
    {
        get { return mAllowBuild; }
        set { mAllowBuild = value; }
    }

    public float TrainTimer
    {
        get { return mTrainTimer; }
    }

    public float TrainFrequency
    {
        get { return mTrainFrequency; }
    }

    public FLootTable TrainLootTable
    {
        get { return mTrainLootTable; }
    }

    public float BuildTimer
    {
        get { return mBuildTimer; }
    }

    public float BuildFrequency
    {
        get { return mBuildFrequency; }
    }

    public FLootTable BuildLootTable
    {
        get { return mBuildLootTable; }
    }

    public float ResearchTimer
    {
        get { return mResearchTimer; }
    }

    public float ResearchFrequency
    {
        get { return mResearchFrequency; }
    }

    public FLootTable ResearchLootTable
    {
        get { return mResearchLootTable; }
    }

    public float CartTimer
    {
        get { return mCartTimer; }
    }

    public float CartFrequency
    {
        get { return mCartFrequency; }
    }

    public float CartMaxDistance
    {
        get { return mCartMaxDistance; }
    }

    public float CartPreferenceWeight
    {
        get { return mCartPreferenceWeight; }
    }

    public float CartDistanceWeight
    {
        get { return mCartDistanceWeight; }
    }
  
    public int CartMaximumDanger
    {
        get { return mCartMaximumDanger; }
    }

    public float CartDangerDistance
    {
        get { return mCartDangerDistance; }
    }

    public List<FGatherPriority> GatherPriorities
    {
        get { return mGatherPriorities; }
    }

    public FResourceBucket GatherMinMax
    {
        get { return mGatherMinMax; }
    }

    public FResourceBucket GatherAllocation
    {
        get { return mGatherAllocation; }
    }

    public float ResignTimer
    {
        get { return mResignTimer; }
    }

    public float ResignFrequency
    {
        get { return mResignFrequency; }
    }

    public bool ResignTendered
    {
        get { return mResignTendered; }
    }

    public float ResignDifference
    {
        get { return mResignDifference; }
    }

    public float ResignMinimum
    {
        get { return mResignMinimum; }
    }

    /// <summary>
    /// Every attribute falls back to the field's current value, so a missing attribute keeps the
    /// defaults above. Active is the exception and defaults to false. Lists are appended to, so
    /// calling this twice adds duplicates.
    /// </summary>
    public void ParseXml(XmlElement root)
    {
        if (root == null)
        {
            return;
        }

        if (mPlayerAI == null)
        {
            return;
        }

        mName = root.GetAttrib("Name", string.Empty);
        if (!FUtil.Valid(mName))
        {
        }

        mActive = root.GetAttrib("Active", false);

        mAllowAttack = root.GetAttrib("AllowAttack", mAllowAttack);
        mAllowTrain = root.GetAttrib("AllowTrain", mAllowTrain);
        mAllowBuild = root.GetAttrib("AllowBuild", mAllowBuild);

        mTrainFrequency = root.GetAttrib("TrainFrequency", mTrainFrequency);
        mBuildFrequency = root.GetAttrib("BuildFrequency", mBuildFrequency);
        mResearchFrequency = root.GetAttrib("ResearchFrequency", mResearchFrequency);
        mCartFrequency = root.GetAttrib("CartFrequency", mCartFrequency);
        mCartMaxDistance = root.GetAttrib("CartMaxDistance", mCartMaxDistance);
        // These three attribute names drop the Cart prefix that the fields use; CartDangerDistance
        // keeps it.
        mCartPreferenceWeight = root.GetAttrib("PreferenceWeight", mCartPreferenceWeight);
        mCartDistanceWeight = root.GetAttrib("DistanceWeight", mCartDistanceWeight);
        mCartMaximumDanger = root.GetAttrib("MaximumDanger", mCartMaximumDanger);
        mCartDangerDistance = root.GetAttrib("CartDangerDistance", mCartDangerDistance);

        mResignFrequency = root.GetAttrib("ResignFrequency", mResignFrequency);
        mResignDifference = root.GetAttrib("ResignDifference", mResignDifference);
        mResignMinimum = root.GetAttrib("ResignMinimum", mResignMinimum);

        foreach (XmlNode childNode in root.ChildNodes)
        {
            if (childNode.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement childElement = childNode as XmlElement;

            // A loot table that fails to load is set back to null, so callers see no table rather
            // than a partial one. A loaded table is named from the AI name, the wave name and a
            // suffix; for example "AI1" and "Rush" give "AI1RushTrainLootTable". A repeated
            // element replaces the earlier table.
            if (childElement.Name == "TrainLootTable")
            {
                mTrainLootTable = new FLootTable();

                bool ok = mTrainLootTable.LoadXml(childElement);
                if (ok == true)
                {
                    mTrainLootTable.Name = mPlayerAI.Name + mName + "TrainLootTable";
                }
                else
                {
                    mTrainLootTable = null;
                }
            }
            else if (childElement.Name == "BuildLootTable")
            {
                mBuildLootTable = new FLootTable();

                bool ok = mBuildLootTable.LoadXml(childElement);
                if (ok == true)
                {
                    mBuildLootTable.Name = mPlayerAI.Name + mName + "BuildLootTable";
                }
                else
                {
                    mBuildLootTable = null;
                }
            }
            else if (childElement.Name == "ResearchLootTable")
            {
                mResearchLootTable = new FLootTable();

                bool ok = mResearchLootTable.LoadXml(childElement);
                if (ok == true)
                {
                    mResearchLootTable.Name = mPlayerAI.Name + mName + "ResearchLootTable";
                }
                else
                {
                    mResearchLootTable = null;
                }
            }
            else if (childElement.Name == "ProtoArmy")
            {
                FAIArmy army = new FAIArmy(mPlayerAI, this, null);
                // The return value is read as the army's active state; armies inactive at parse
                // time are not kept.
                bool active = army.ParseXml(childElement);
                if (active == false)
                {
                    continue;
                }

                mProtoArmies.Add(army);
            }
            else if (childElement.Name == "Triggers")
            {
                // Named from the player AI name and the wave Name; a second Triggers element
                // replaces the first.
                mTriggers = FTriggerManager.CreateFromXml(mPlayerAI.Name + Name, childElement, string.Empty);
            }
            else if (childElement.Name == "DefaultGatherPriorities")
            {
                // Both default elements append entries, so listing them more than once adds
                // duplicates. GetGatherPriority takes the highest match, so the duplicates do not
                // change its result.
                SetDefaultGatherPriorities(true);
            }
            else if (childElement.Name == "DefaultGatherPrioritiesNoCaches")
            {
                SetDefaultGatherPriorities(false);
            }
            else if (childElement.Name == "GatherPriorities")
            {
                // Replaces the whole min/max bucket, while the Pri attributes below only append to
                // the order.
                mGatherMinMax = FResourceBucket.ParseXML(childElement);

                // Empty or missing Pri attributes are skipped, and a repeated name keeps its first
                // position. For example, Pri0="Wood", Pri1="Food", Pri2="Wood" gives [Wood, Food].
                for (int i = 0; i < 5; ++i)
                {
                    string resourceName = childElement.GetAttrib("Pri" + i, string.Empty);
                    if (FUtil.Valid(resourceName))
                    {
                        int resourceID = FApp.ResourceManager.GetID(resourceName);
                        if (mResourcePriority.Contains(resourceID) == false)
                        {
                            mResourcePriority.Add(resourceID);
                        }
                    }
                }
            }
        }

        // Default resource priorities if one wasn't specified.
        if (mPlayerAI.Civ == null || mPlayerAI.Civ.Name == "Realm")
        {
            int foodID = FApp.ResourceManager.ResourceIDs.Food;
            if (mResourcePriority.Contains(foodID) == false)
            {
                mResourcePriority.Add(foodID);
            }

            int woodID = FApp.ResourceManager.ResourceIDs.Wood;
            if (mResourcePriority.Contains(woodID) == false)
            {
                mResourcePriority.Add(woodID);
            }

            int stoneID = FApp.ResourceManager.ResourceIDs.Stone;
            if (mResourcePriority.Contains(stoneID) == false)
            {
                mResourcePriority.Add(stoneID);
            }

        }
        else
        {
            int powerID = FApp.ResourceManager.ResourceIDs.Power;
            if (mResourcePriority.Contains(powerID) == false)
            {
                mResourcePriority.Add(powerID);
            }

            int soulsID = FApp.ResourceManager.ResourceIDs.Souls;
            if (mResourcePriority.Contains(soulsID) == false)
            {
                mResourcePriority.Add(soulsID);
            }

            int foodID = FApp.ResourceManager.ResourceIDs.Food;
            if (mResourcePriority.Contains(foodID) == false)
            {
                mResourcePriority.Add(foodID);
            }

            int woodID = FApp.ResourceManager.ResourceIDs.Wood;
            if (mResourcePriority.Contains(woodID) == false)
            {
                mResourcePriority.Add(woodID);
            }
        }
    }

    /// <summary>
    /// Higher numbers win in GetGatherPriority. When caches are excluded they are still listed, at
    /// 0, so GetGatherPriority returns 0 for them instead of the 1.0 given to unlisted types.
    /// </summary>
    protected void SetDefaultGatherPriorities(bool includeCaches)
    {
        if (mPlayerAI == null)
        {
            return;
        }

        // Given a default civ/realm, fill in the right default gather priorities.
        if (mPlayerAI.Civ == null || mPlayerAI.Civ.Name == "Realm")
        {
            // default use food, wood, stone gathering with the highest priority.
            if (includeCaches == true)
            {
                mGatherPriorities.Add(new FGatherPriority(FApp.ItemTypeManager.GetAbstractTypeID("SquadLuckyCache"), 103));
                mGatherPriorities.Add(new FGatherPriority(FApp.ItemTypeManager.GetAbstractTypeID("SquadFoodCache"), 102));
                mGatherPriorities.Add(new FGatherPriority(FApp.ItemTypeManager.GetAbstractTypeID("SquadWoodCache"), 101));
                mGatherPriorities.Add(new FGatherPriority(FApp.ItemTypeManager.GetAbstractTypeID("SquadStoneCache"), 100));
            }
            mGatherPriorities.Add(new FGatherPriority(FApp.ItemTypeManager.GetAbstractTypeID("SquadFarmFood"), 52));
            mGatherPriorities.Add(new FGatherPriority(FApp.ItemTypeManager.GetAbstractTypeID("SquadFarmWood"), 51));
            mGatherPriorities.Add(new FGatherPriority(FApp.ItemTypeManager.GetAbstractTypeID("SquadFarmStone"), 50));
            mGatherPriorities.Add(new FGatherPriority(FApp.ItemTypeManager.GetAbstractTypeID("SquadFoodCollectionSite"), 12));
            mGatherPriorities.Add(new FGatherPriority(FApp.ItemTypeManager.GetAbstractTypeID("SquadWoodCollectionSite"), 11));
            mGatherPriorities.Add(new FGatherPriority(FApp.ItemTypeManager.GetAbstractTypeID("SquadStoneCollectionSite"), 10));
            
            if (includeCaches == false)
            {
                mGatherPriorities.Add(new FGatherPriority(FApp.ItemTypeManager.GetAbstractTypeID("SquadLuckyCache"), 0));
                mGatherPriorities.Add(new FGatherPriority(FApp.ItemTypeManager.GetAbstractTypeID("SquadFoodCache"), 0));
                mGatherPriorities.Add(new FGatherPriority(FApp.ItemTypeManager.GetAbstractTypeID("SquadWoodCache"), 0));
                mGatherPriorities.Add(new FGatherPriority(FApp.ItemTypeManager.GetAbstractTypeID("SquadStoneCache"), 0));
            }
        }
        else
        {
            // default use power, souls, food, wood gathering with the highest priority.    
            if (includeCaches == true)
            {
                mGatherPriorities.Add(new FGatherPriority(FApp.ItemTypeManager.GetAbstractTypeID("SquadLuckyCache"), 102));
                mGatherPriorities.Add(new FGatherPriority(FApp.ItemTypeManager.GetAbstractTypeID("SquadPowerCache"), 101));
                mGatherPriorities.Add(new FGatherPriority(FApp.ItemTypeManager.GetAbstractTypeID("SquadSoulsCache"), 100));
            }
            mGatherPriorities.Add(new FGatherPriority(FApp.ItemTypeManager.GetAbstractTypeID("SquadFarmPower"), 50));
            mGatherPriorities.Add(new FGatherPriority(FApp.ItemTypeManager.GetAbstractTypeID("SquadFarmSouls"), 50));
            mGatherPriorities.Add(new FGatherPriority(FApp.ItemTypeManager.GetAbstractTypeID("SquadFoodCollectionSite"), 11));
            mGatherPriorities.Add(new FGatherPriority(FApp.ItemTypeManager.GetAbstractTypeID("SquadWoodCollectionSite"), 10));

            if (includeCaches == false)
            {
                mGatherPriorities.Add(new FGatherPriority(FApp.ItemTypeManager.GetAbstractTypeID("SquadLuckyCache"), 0));
                mGatherPriorities.Add(new FGatherPriority(FApp.ItemTypeManager.GetAbstractTypeID("SquadPowerCache"), 0));
                mGatherPriorities.Add(new FGatherPriority(FApp.ItemTypeManager.GetAbstractTypeID("SquadSoulsCache"), 0));
            }
        }
    }

    /// <summary>
    /// First match by name, including inactive armies; null when none matches.
    /// </summary>
    public FAIArmy GetProtoArmy(string name)
    {
        for (int i = 0; i < mProtoArmies.Count; i++)
        {
            if (mProtoArmies[i].Name == name)
            {
                return mProtoArmies[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first proto army in list order that has a HeroType, is active, matches the
    /// squad's type and is under its instance limit. A negative InstanceLimit means no limit. For
    /// example, a limit of 2 with 2 live instances moves on to the next army.
    /// </summary>
    public FAIArmy GetProtoArmy(FSquad squad)
    {
        if (squad == null)
        {
            return null;
        }

        if (mPlayerAI == null)
        {
            return null;
        }

        for (int i = 0; i < mProtoArmies.Count; i++)
        {
            if (!FUtil.Valid(mProtoArmies[i].HeroType))
            {
                continue;
            }

            if (mProtoArmies[i].Active == false)
            {
                continue;
            }

            if (squad.IsType(mProtoArmies[i].HeroType) == false)
            {
                continue;
            }

            if (mProtoArmies[i].InstanceLimit > -1)
            {
                int currentInstances = mPlayerAI.GetInstanceCount(mProtoArmies[i]);
                if (currentInstances >= mProtoArmies[i].InstanceLimit)
                {
                    continue;
                }
            }

            return mProtoArmies[i];
        }

        return null;
    }

    public void Activate(bool activate)
    {
        mActive = activate;
    }

    /// <summary>
    /// Triggers update before the timers on each frame. Each timer grows every frame even when its
    /// action is off, and at most one firing happens per action per call.
    /// </summary>
    public void Update(float deltaTime)
    {
        if (mActive == false)
        {
            return;
        }

        // For each wave we have a timer.
        if (mTriggers != null)
        {
            mTriggers.Update(deltaTime, mPlayerAI, false);
        }

        mTrainTimer += deltaTime;
        if (0.0f < mTrainFrequency && mTrainFrequency <= mTrainTimer)
        {
            // The timer resets to zero instead of subtracting the frequency, so the overshoot is
            // lost. With frequency 5, timer 4.9 and delta 0.3, it fires at 5.2 and the extra 0.2
            // is dropped.
            mTrainTimer = 0.0f;
            mPlayerAI.UpdateTrain();
        }

        mBuildTimer += deltaTime;
        if (0.0f < mBuildFrequency && mBuildFrequency <= mBuildTimer)
        {
            mBuildTimer = 0.0f;
            mPlayerAI.UpdateBuild();
        }

        mResearchTimer += deltaTime;
        if (0.0f < mResearchFrequency && mResearchFrequency <= mResearchTimer)
        {
            mResearchTimer = 0.0f;
            mPlayerAI.UpdateResearch();
        }

        mCartTimer += deltaTime;
        if (0.0f < mCartFrequency && mCartFrequency <= mCartTimer)
        {
            mCartTimer = 0.0f;
            // Allocation is recomputed just before UpdateGather so it reflects the current
            // villager count.
            CalculateGatherAllocation();
            mPlayerAI.UpdateGather();
        }

        // The resign timer keeps growing after a resign is tendered, but the condition below stops
        // it from firing again.
        mResignTimer += deltaTime;
        if (0.0f < mResignFrequency && mResignFrequency <= mResignTimer &&
            mResignTendered == false)
        {
            mResignTimer = 0.0f;
            UpdateResign();
        }
    }

    /// <summary>
    /// First test: the enemy's lead is above ResignDifference and the ally value is below
    /// ResignMinimum. For example, ally 300 and enemy 1500 give a delta of 1200, which is above
    /// 1000, and 300 is below 400, so the AI offers to resign.
    /// </summary>
    protected void UpdateResign()
    {
        if (mResignTendered == true)
        {
            return;
        }

        int allyPower = mPlayerAI.GetAllyWinLossValue();
        int enemyPower = mPlayerAI.GetEnemyWinLossValue();

        int delta = enemyPower - allyPower;
        if (delta > mResignDifference && allyPower < mResignMinimum)
        {
            mResignTendered = true;
            mPlayerAI.OfferResign();
            return;
        }

        // check the strength of the enemy.
        int allyBuildings = mPlayerAI.GetSquadCount("Building");
        int allyMilitary = 0;
        if (allyBuildings <= 0)
        {
            allyMilitary = mPlayerAI.GetSquadCount("MilitarySquad");
            if (allyMilitary <= 0)
            {
                mResignTendered = true;
                mPlayerAI.OfferResign();
                return;
            }
        }
    }

    /// <summary>
    /// Needs a non-empty mResourcePriority, which ParseXml's defaults provide. Example with 12
    /// villagers, order [Food, Wood, Stone], mins 3/2/0 and maxes 5/4/1: the first pass gives
    /// 3/2/0, leaving 7. The second pass brings it to 5/4/1, leaving 2. All three are then at their
    /// max, so limits are dropped and the last two go to Stone and then Food, ending at 6/4/2.
    /// </summary>
    public void CalculateGatherAllocation()
    {
        mGatherAllocation.ClearAmounts();

        // Look at the min/max, stay within the bounds, don't deviate if population decreases, etc.
        int population = mPlayerAI.GetAbstractItemActiveCount("VillagerSquad");
        if (population <= 0)
        {
            // nothing to do.
            return;
        }

        // first pass into allocation, is setting the min amount
        for (int i = 0; i < mResourcePriority.Count; ++i)
        {
            // how many gatherers do we need to allocate to this resource to fill the min amount?
            int amount = (int)Mathf.Floor(mGatherMinMax.GetAmount(mResourcePriority[i]));
            // Minimums are clamped to the villagers left. Mins of 3 and 2 with 4 villagers give 3
            // and 1, and later resources stay at 0 from ClearAmounts.
            if (amount > population)
            {
                amount = population;
            }

            population -= amount;

            mGatherAllocation.SetAmount(mResourcePriority[i], amount);

            if (population <= 0)
            {
                // we can't support the minimums!
                break;
            }
        }

        // second pass distributing any leftover villagers across maximums that we can accept.
        int curResource = 0;
        int lastResource = -1;
        bool respectLimit = true;
        while (population > 0)
        {
            // can accept this gathering?
            int allocation = (int)Mathf.Floor(mGatherAllocation.GetAmount(mResourcePriority[curResource]));
            int max = (int)Mathf.Floor(mGatherMinMax.GetMaximum(mResourcePriority[curResource]));
            if (respectLimit == true && allocation >= max)
            {
                // exit?
                if (lastResource == curResource)
                {
                    // switch strategies (stop respecting the limit)
                    respectLimit = false;
                    // keep going with the next resource
                    curResource++;
                    if (curResource >= mResourcePriority.Count)
                    {
                        // reset the resource to start over
                        curResource = 0;
                    }
                }
                else
                {
                    curResource++;
                    if (curResource >= mResourcePriority.Count)
                    {
                        if (lastResource < 0)
                        {
                            // we're done, we have no one willing to accept.
                            break;
                        }
                        curResource = 0;
                    }
                }
            }
            else
            {
                population--;
                mGatherAllocation.AdjustAmount(mResourcePriority[curResource], 1);
                lastResource = curResource;
                curResource++;
                if (curResource >= mResourcePriority.Count)
                {
                    // reset the resource to start over
                    curResource = 0;
                }

                if (population <= 0)
                {
                    // we've allocated everyone that we can!
                    break;
                }
            }
        }
    }

    /// <summary>
    /// A squad can match several type entries, so the highest matching priority wins, starting from
    /// -1. A squad that matches nothing returns 1.0, and a null squad returns 0. For example, with
    /// the Realm defaults and caches included, a food cache returns 102.
    /// </summary>
    public float GetGatherPriority(FSquad s)
    {
        if (s == null)
        {
            return 0.0f;
        }

        float priority = -1.0f;
        bool found = false;
        for (int i = 0; i < mGatherPriorities.Count; ++i)
        {
            if (!s.IsType(mGatherPriorities[i].TypeID)) 
            {
                continue;
            }

            found = true;

            if (mGatherPriorities[i].Priority > priority)
            {
                priority = mGatherPriorities[i].Priority;
            }
        }

        if (found)
        {
            return priority;
        }

        // we don't have a prioritization setting, so gather it.
        return 1.0f;
    }

    /// <summary>
    /// Floors the stored minimum; 2.7 gives 2.
    /// </summary>
    public int GetMinimumNumberGatherers(int resourceID)
    {
        int amount = (int)Mathf.Floor(mGatherMinMax.GetAmount(resourceID));
        return amount;
    }

    /// <summary>
    /// Floors the stored maximum the same way.
    /// </summary>
    public int GetMaximumNumberGatherers(int resourceID)
    {
        int amount = (int)Mathf.Floor(mGatherMinMax.GetMaximum(resourceID));
        return amount;
    }
}
