/*
 * Tracks one level's per-player progress: its lock or ownership state with the previous value,
 * score and win counters, the buildable placed on it with its upgrade state and timer, work
 * orders, defense placements, equipped card sets per civ and story-event flags. An instance starts
 * with defaults from the constructor. It is then filled either by Load from XML or by
 * GetFromServerData from a server record, and it is written back by Save, which must use the same
 * element and attribute names that Load reads. State changes go through SetUnlocked, SetOwned and
 * SetOccupied, each of which records the prior state; SyncState later copies the current state
 * into the previous one and can persist player data. Several methods reach into the shared FApp
 * build, recipe and player-data objects.
 */
using Valleza.Shared.Data;
using System;
using System.Collections.Generic;
using System.Xml;

public class FLevelInfo : IBuildableContainer
{
    /// <summary>
    /// Current and previous values are saved by name, and on load any name that is not a member
    /// falls back to Locked.
    /// </summary>
    public enum LevelStates
    {
        Locked,
        Unlocked,
        Owned,
        Occupied
    }

    /// <summary>
    /// Loaded by name, and an unknown stored name falls back to None. UnderConstruction lowers
    /// EffectiveLevel by one.
    /// </summary>
    public enum LevelUpgradeState
    {
        None,
        UnderConstruction,
        Building
    }

    /// <summary>
    /// Members are saved as element names under the story-event status nodes and parsed back by
    /// name, so renaming a member drops its saved flags.
    /// </summary>
    public enum StoryType
    {
        StoryEvent,
        GameOverStoryEvent,
        PickerStoryEvent,
        WinLevelStoryEvent,
        RedirectStoryEvent,

        /// <summary>
        /// Placed last, so its numeric value equals the number of members before it, five.
        /// </summary>
        Count
    }

    /// <summary>
    /// Changed only by the Set methods, Load and GetFromServerData; each Set transition first
    /// copies the old value into mPreviousLevelState.
    /// </summary>
    protected LevelStates mLevelState;
    protected LevelStates mPreviousLevelState;

    /// <summary>
    /// Sets the timestamps to the current UTC time, the strings to empty rather than null and the
    /// collections to empty, so IsWorker, the work-order methods and Save can run on a fresh
    /// instance.
    /// </summary>
    public FLevelInfo()
    {
        LastCollectionTime = FApp.UtcNow;
        LastWinTime = FApp.UtcNow;

        UpgradeState = LevelUpgradeState.None;
        PreviousUpgradeState = LevelUpgradeState.None;

        UpgradeTimer = FApp.UtcNow;
        UpgradeUID = String.Empty;
        FakeOccupier = String.Empty;

        BuildableLevel = 0;
        AggregateBuildableType = String.Empty;
        GUID = String.Empty;

        WorkOrders = new Dictionary<string, DateTime>();
        Defenses = new List<BattlegroundPlacement>();
        DestroyedDefenses = new List<BattlegroundPlacement>();
    }

    // PROGRESSION

    public int Score { get; set; }
    public int Stars { get; set; }
    public int Attempts { get; set; }
    public int Wins { get; set; }
    public int FVPWins { get; set; }

    public DateTime LastCollectionTime { get; set; }
    public DateTime LastWinTime { get; set; }

    public LevelStates State { get { return mLevelState; } }
    public LevelStates PreviousState { get { return mPreviousLevelState; } }

    public LevelUpgradeState PreviousUpgradeState { get; set; }
    public LevelUpgradeState UpgradeState { get; set; }
    public DateTime UpgradeTimer { get; set; }
    public string UpgradeUID { get; set; }
    public string FakeOccupier { get; set; }

    /// <summary>
    /// Flags keyed by story type. Loading adds only keys that are not already present, so entries
    /// set before Load are kept.
    /// </summary>
    public Dictionary<StoryType, bool> mStoryEventsShown = new Dictionary<StoryType, bool>();
    /// <summary>
    /// GetWantToShowStoryEvents returns the first key whose flag is true, in dictionary enumeration
    /// order.
    /// </summary>
    public Dictionary<StoryType, bool> mStoryEventsNeedsShown = new Dictionary<StoryType, bool>();


    public int BattlegroundVersion { get; set; }

    public int BuildableLevel { get; set; }
    /// <summary>
    /// For example, BuildableLevel 3 while UnderConstruction reads as 2, and level 0 under
    /// construction reads as -1.
    /// </summary>
    public int EffectiveLevel
    {
        get
        {
            return UpgradeState == LevelUpgradeState.UnderConstruction ? BuildableLevel - 1 : BuildableLevel;
        }
    }
    public string AggregateBuildableType { get; set; }
    public string GUID { get; set; }
    public Dictionary<string, DateTime> WorkOrders { get; set; }
    public List<BattlegroundPlacement> Defenses { get; set; }
    public List<BattlegroundPlacement> DestroyedDefenses { get; set; }

    public bool IsUnderConstruction { get { return (UpgradeState == LevelUpgradeState.UnderConstruction); } }
    public bool IsBuilding { get { return (UpgradeState == LevelUpgradeState.Building); } }
    /// <summary>
    /// This is an exact, case-sensitive comparison that needs AggregateBuildableType to be
    /// non-null; the constructor and GetFromServerData set it to an empty string instead of null.
    /// </summary>
    public bool IsWorker
    {
        get
        {
            return AggregateBuildableType.Equals("VillagerHut");
        }
    }

    /// <summary>
    /// Keyed by civ name. Entries are created on demand by GetEquippedCivCards and persisted by
    /// SaveEquippedCivCards.
    /// </summary>
    protected Dictionary<string, FEquippedCivCards> mEquippedCivCards = new Dictionary<string, FEquippedCivCards>();

    /// <summary>
    /// Moves the collection and upgrade timestamps earlier so that elapsed-time checks treat the
    /// span as already passed; for example, a one-hour span makes LastCollectionTime an hour older.
    /// LastWinTime and the work-order timers are left unchanged.
    /// </summary>
    public void FastForwardByTime(TimeSpan span)
    {
        LastCollectionTime -= span;
        UpgradeTimer -= span;
    }

    /// <summary>
    /// Marks the current state as seen by copying it into the previous state, then saves all player
    /// data unless doSave is false.
    /// </summary>
    public void SyncState(bool doSave = true)
    {
        mPreviousLevelState = mLevelState;
        if (doSave)
            FApp.PlayerData.Save();
    }

    public bool Locked { get { return (mLevelState == LevelStates.Locked); } }
    /// <summary>
    /// True for Unlocked, Owned and Occupied alike.
    /// </summary>
    public bool Unlocked { get { return (mLevelState != LevelStates.Locked); } }
    public bool Occupied { get { return (mLevelState == LevelStates.Occupied); } }
    public bool Owned { get { return (mLevelState == LevelStates.Owned); } }

    /// <summary>
    /// Only an Owned level can become Occupied. From any other state the call does nothing, and the
    /// previous state is left as it was.
    /// </summary>
    public void SetOccupied()
    {
        if (CanBeOccupied())
        {
            mPreviousLevelState = mLevelState;
            mLevelState = LevelStates.Occupied;
        }
    }

    public bool CanBeOccupied()
    {
        if (mLevelState == LevelStates.Owned)
            return true;
        return false;
    }

    /// <summary>
    /// With ignorePreviousState the previous state is recorded as Owned, so the Occupied test below
    /// cannot skip the buildable setup. Otherwise, a level that was Occupied keeps its current
    /// buildable.
    /// </summary>
    public void SetOwned(bool ignorePreviousState = false, FCampaignLevel level = null)
    {
        if (ignorePreviousState)
        {
            mPreviousLevelState = LevelStates.Owned;
        }
        else
        {
            mPreviousLevelState = mLevelState;
        }

        mLevelState = LevelStates.Owned;

        // Resets the buildable to level 0 in the Building state with the campaign level's type,
        // replacing any earlier buildable data.
        if (mPreviousLevelState != LevelStates.Occupied && level != null && level.AggregateBuildableType.Valid())
        {
            UpgradeState = LevelUpgradeState.Building;
            BuildableLevel = 0;
            AggregateBuildableType = level.AggregateBuildableType;

            FBuildable buildable = null;
            if (FApp.BuildManager.GetBuildable(level.AggregateBuildableType, out buildable))
            {
                float waitTime = 0;
                // If no production rate is defined for level 0, the method returns here, so
                // CalculateResourceMaximums is not called on that path.
                if (!buildable.GetProductionRate(BuildableLevel, out waitTime))
                    return;

                if (waitTime > 0)
                {
                    int capacity = 0;
                    if (buildable.GetCapacity(BuildableLevel, out capacity))
                    {
                        // Backdates the timer by wait time times capacity, in seconds; for
                        // example, a wait of 30 and a capacity of 10 set it 300 seconds before
                        // now.
                        UpgradeTimer = FApp.UtcNow.AddSeconds(-(waitTime * capacity));
                    }
                }
            }
        }

        FApp.PlayerData.CalculateResourceMaximums();
    }

    /// <summary>
    /// Only a Locked level moves to Unlocked, and a level whose WinsToOwn is zero then goes
    /// straight to Owned. Trace: Locked becomes Unlocked, then SetOwned records Unlocked as the
    /// previous state, so the buildable setup runs whenever the campaign level has a buildable
    /// type.
    /// </summary>
    public void SetUnlocked(FCampaignLevel level = null)
    {
        if (mLevelState == LevelStates.Locked)
        {
            mPreviousLevelState = mLevelState;
            mLevelState = LevelStates.Unlocked;
        }

        if (null != level && 0 == level.WinsToOwn)
        {
            SetOwned(false, level);
        }
    }

    /// <summary>
    /// Whether each field is written as an attribute or as a child must match what Load reads;
    /// enums are written by name.
    /// </summary>
    public void Save(XmlElement root)
    {
        root.AddAttribute("LevelState", mLevelState.ToString());
        root.AddAttribute("PreviousLevelState", mPreviousLevelState.ToString());
        root.AddAttribute("UpgradeState", UpgradeState.ToString());
        root.AddAttribute("PreviousUpgradeState", PreviousUpgradeState.ToString());

        root.AddAttribute("Score", Score);
        root.AddAttribute("Stars", Stars);
        root.AddAttribute("Attempts", Attempts);
        root.AddAttribute("Wins", Wins);
        root.AddAttribute("FVPWins", FVPWins);

        // Load passes the current UTC time as the fallback when reading these timestamps back.
        root.AddChild("LastCollectionTime", LastCollectionTime);
        root.AddChild("LastWinTime", LastWinTime);

        root.AddChild("UpgradeTimer", UpgradeTimer);
        root.AddChild("UpgradeUID", UpgradeUID);
        root.AddAttribute("FakeOccupier", FakeOccupier);
        root.AddAttribute("BattlegroundVersion", BattlegroundVersion);

        root.AddChild("BuildableLevel", BuildableLevel);
        root.AddChild("AggregateBuildableType", AggregateBuildableType);

        root.AddChild("GUID", GUID);

        SaveStoryEventStatus(root);
        SaveEquippedCivCards(root);

        if (WorkOrders != null)
            root.AddChildDictDateTimeTicks("WorkOrders", WorkOrders, "WorkOrder", "Timer", "Entry");

        if (Defenses != null)
        {
            XmlElement defensesNode = root.AddChild("Defenses");
            for (int i = 0; i < Defenses.Count; ++i)
            {
                var placement = Defenses[i];
                // TriggerName is stored under MapName and DefenseName under Name, and Load reads
                // the same keys.
                XmlElement node = defensesNode.AddChild("Item", "GUID", placement.GUID, "Name", placement.DefenseName, "MapName", placement.TriggerName, "X", placement.X, "Z", placement.Z);
                node.AddChild("LastUpgradeTime", placement.LastUpgradeTime);
            }
        }

        if (DestroyedDefenses != null)
        {
            XmlElement defensesNode = root.AddChild("DestroyedDefenses");
            for (int i = 0; i < DestroyedDefenses.Count; ++i)
            {
                var placement = DestroyedDefenses[i];
                XmlElement node = defensesNode.AddChild("Item", "GUID", placement.GUID, "Name", placement.DefenseName, "MapName", placement.TriggerName, "X", placement.X, "Z", placement.Z);
                node.AddChild("LastUpgradeTime", placement.LastUpgradeTime);
            }
        }
    }

    public void Load(XmlElement root, string name)
    {
        // Enum.IsDefined on a string is case-sensitive and rejects numeric strings such as "2"
        // that Enum.Parse would accept; any rejected value resets the state to Locked.
        string value = root.GetAttrib("LevelState", mLevelState.ToString());
        if (Enum.IsDefined(typeof(LevelStates), value))
            mLevelState = (LevelStates)Enum.Parse(typeof(LevelStates), value);
        else
            mLevelState = LevelStates.Locked;

        value = root.GetAttrib("PreviousLevelState", mPreviousLevelState.ToString());
        if (Enum.IsDefined(typeof(LevelStates), value))
            mPreviousLevelState = (LevelStates)Enum.Parse(typeof(LevelStates), value);
        else
            mPreviousLevelState = LevelStates.Locked;

        value = root.GetAttrib("UpgradeState", UpgradeState.ToString());
        if (Enum.IsDefined(typeof(LevelUpgradeState), value))
            UpgradeState = (LevelUpgradeState)Enum.Parse(typeof(LevelUpgradeState), value);
        else
            UpgradeState = LevelUpgradeState.None;

        value = root.GetAttrib("PreviousUpgradeState", PreviousUpgradeState.ToString());
        if (Enum.IsDefined(typeof(LevelUpgradeState), value))
            PreviousUpgradeState = (LevelUpgradeState)Enum.Parse(typeof(LevelUpgradeState), value);
        else
            PreviousUpgradeState = LevelUpgradeState.None;

        // Each counter passes its current value as the fallback to GetAttrib.
        Score = root.GetAttrib("Score", Score);
        Stars = root.GetAttrib("Stars", Stars);
        Attempts = root.GetAttrib("Attempts", Attempts);
        Wins = root.GetAttrib("Wins", Wins);
        FVPWins = root.GetAttrib("FVPWins", FVPWins);

        LastCollectionTime = root.GetChildValue("LastCollectionTime", FApp.UtcNow);
        LastWinTime = root.GetChildValue("LastWinTime", FApp.UtcNow);

        UpgradeTimer = root.GetChildValue("UpgradeTimer", FApp.UtcNow);
        UpgradeUID = root.GetChildValue("UpgradeUID", String.Empty);
        FakeOccupier = root.GetAttrib("FakeOccupier", String.Empty);
        BattlegroundVersion = root.GetAttrib("BattlegroundVersion", BattlegroundVersion);

        BuildableLevel = root.GetChildValue("BuildableLevel", 0);
        AggregateBuildableType = root.GetChildValue("AggregateBuildableType", String.Empty);

        // Keeps the buildable only if the build manager knows its type and the stored level is
        // below that buildable's NumLevels; for example, level 5 on a buildable with 5 levels is
        // cleared.
        if (!String.IsNullOrEmpty(AggregateBuildableType) && (FApp.BuildManager != null))
        {
            FBuildable buildable = null;
            if (!FApp.BuildManager.GetBuildable(AggregateBuildableType, out buildable))
            {
                // Clear this buildable information as it is no longer recognized
                BuildableLevel = 0;
                AggregateBuildableType = String.Empty;
                UpgradeState = LevelUpgradeState.None;
            }
            else if (BuildableLevel >= buildable.NumLevels)
            {
                // Clear this buildable information as it's level is higher than the levels that we support
                BuildableLevel = 0;
                AggregateBuildableType = String.Empty;
                UpgradeState = LevelUpgradeState.None;
            }
        }
        else
        {
            // Reached when there is no type or no build manager; in either case any stored level
            // is discarded.
            if (BuildableLevel != 0)
                BuildableLevel = 0;
        }

        // A new GUID string is generated as the fallback on every load, so a level saved without
        // one gets a fresh id.
        GUID = root.GetChildValue("GUID", Guid.NewGuid().ToString());

        // Civ cards and story flags are added into the existing dictionaries, not put in place of
        // them.
        LoadEquippedCivCards(root);
        LoadStoryEventStatus(root);
        LoadStoryEventNeedsShownStatus(root);

        // Replaces the whole work-order map with the stored one.
        WorkOrders = root.GetChildDictDateTimeTicks("WorkOrders", "WorkOrder", "Timer");
        Defenses = new List<BattlegroundPlacement>();
        XmlElement node = root.GetChild("Defenses");
        if (null != node)
        {
            foreach (XmlNode defensesNode in node)
            {
                // Skips comments, whitespace and any element not named Item.
                if (defensesNode.NodeType != XmlNodeType.Element || defensesNode.Name != "Item")
                    continue;

                XmlElement placementNode = defensesNode as XmlElement;
                BattlegroundPlacement placement = new BattlegroundPlacement();
                placement.GUID = placementNode.GetAttrib("GUID", placement.GUID);
                placement.DefenseName = placementNode.GetAttrib("Name", placement.DefenseName);
                placement.TriggerName = placementNode.GetAttrib("MapName", placement.TriggerName);
                placement.X = placementNode.GetAttrib("X", placement.X);
                placement.Z = placementNode.GetAttrib("Z", placement.Z);
                placement.LastUpgradeTime = placementNode.GetChildValue("LastUpgradeTime", placement.LastUpgradeTime);

                // A placement that lacks a valid GUID or defense name is dropped instead of being
                // kept with empty values.
                if (placement.GUID.Valid() && placement.DefenseName.Valid())
                    Defenses.Add(placement);
            }
        }

        // Read under the same rules as Defenses, but from the DestroyedDefenses node.
        DestroyedDefenses = new List<BattlegroundPlacement>();
        node = root.GetChild("DestroyedDefenses");
        if (null != node)
        {
            foreach (XmlNode defensesNode in node)
            {
                if (defensesNode.NodeType != XmlNodeType.Element || defensesNode.Name != "Item")
                    continue;

                XmlElement placementNode = defensesNode as XmlElement;
                BattlegroundPlacement placement = new BattlegroundPlacement();
                placement.GUID = placementNode.GetAttrib("GUID", placement.GUID);
                placement.DefenseName = placementNode.GetAttrib("Name", placement.DefenseName);
                placement.TriggerName = placementNode.GetAttrib("MapName", placement.TriggerName);
                placement.X = placementNode.GetAttrib("X", placement.X);
                placement.Z = placementNode.GetAttrib("Z", placement.Z);
                placement.LastUpgradeTime = placementNode.GetChildValue("LastUpgradeTime", placement.LastUpgradeTime);

                if (placement.GUID.Valid() && placement.DefenseName.Valid())
                    DestroyedDefenses.Add(placement);
            }
        }
    }

    /// <summary>
    /// Each civ becomes a Civ element carrying its name, and FEquippedCivCards.Save writes that
    /// civ's cards inside it.
    /// </summary>
    protected void SaveEquippedCivCards(XmlElement root)
    {
        XmlElement civ = root.AddChild("EquippedCivCards");

        foreach (KeyValuePair<string, FEquippedCivCards> entry in mEquippedCivCards)
        {
            FEquippedCivCards equippedCivCards = entry.Value;

            XmlElement node = civ.AddChild("Civ", "Name", entry.Key);
            equippedCivCards.Save(node);
        }
    }

    /// <summary>
    /// A missing node leaves the current map untouched, and a child element without a Name
    /// attribute is skipped. Each named element creates or reuses that civ's entry and replaces its
    /// card map.
    /// </summary>
    protected void LoadEquippedCivCards(XmlElement root)
    {
        XmlElement civs = root.GetChild("EquippedCivCards");
        if (null == civs)
            return;

        foreach (XmlNode civCardNode in civs.ChildNodes)
        {
            if (civCardNode.NodeType != XmlNodeType.Element)
                continue;

            XmlElement civCards = civCardNode as XmlElement;
            string civName = civCards.GetAttrib("Name");
            if (null == civName)
                continue;
            FEquippedCivCards equippedCivCards = GetEquippedCivCards(civName, true);
            equippedCivCards.Load(civCards);
        }
    }

    /// <summary>
    /// Returns null for a name that fails Valid(). An unknown name also returns null unless
    /// createIfMissing is set, in which case an empty set is added and returned.
    /// </summary>
    public FEquippedCivCards GetEquippedCivCards(string civName, bool createIfMissing = false)
    {
        if (!civName.Valid())
            return null;

        FEquippedCivCards equippedCivCards = null;
        if (!mEquippedCivCards.TryGetValue(civName, out equippedCivCards))
        {
            if (createIfMissing)
            {
                equippedCivCards = new FEquippedCivCards();
                mEquippedCivCards[civName] = equippedCivCards;
            }
            else
            {
                return null;
            }
        }

        return equippedCivCards;
    }

    /// <summary>
    /// Returns the live dictionary, so changes made by callers affect what is saved.
    /// </summary>
    public Dictionary<string, FEquippedCivCards> GetAllEquippedCivCards()
    {
        return mEquippedCivCards;
    }

    /// <summary>
    /// Replaces the civ's set with card-name-to-slot pairs and skips empty slots. Because the keys
    /// are card names, a card placed in two slots keeps only the slot enumerated last. Each placed
    /// card is marked as not new, and an unlocked consumable loses one XP with a floor of zero, so
    /// XP 0 stays 0 and XP 3 becomes 2.
    /// </summary>
    public void SetEquippedCards(string civName, Dictionary<int, FCard> cards)
    {

        FEquippedCivCards equippedCivCards = GetEquippedCivCards(civName, true);
        equippedCivCards.EquippedCards.Clear();

        foreach (KeyValuePair<int, FCard> entry in cards)
        {
            if (null == entry.Value)
                continue;

            equippedCivCards.EquippedCards[entry.Value.Name] = entry.Key;
            FApp.PlayerData.SetCardNew(entry.Value.Name, false);
            if (entry.Value.Consumable && FApp.PlayerData.CardsUnlocked.ContainsKey(entry.Value.Name))
                FApp.PlayerData.CardsUnlocked[entry.Value.Name].XP = Math.Max(0, FApp.PlayerData.CardsUnlocked[entry.Value.Name].XP - 1);
        }
    }

    /// <summary>
    /// Builds a level from a server record. Timestamps, the upgrade id, the buildable level and the
    /// battleground version are copied only when they differ from their empty defaults, so unset
    /// server fields keep the constructor's values.
    /// </summary>
    public static FLevelInfo GetFromServerData(Valleza.Shared.Data.Player.Level serverLevel)
    {
        FLevelInfo levelInfo = new FLevelInfo();

        // ToUniversalTime treats a DateTime of Unspecified kind as local time before converting
        // it.
        if (serverLevel.LastCollectionTime != DateTime.MinValue)
            levelInfo.LastCollectionTime = serverLevel.LastCollectionTime.ToUniversalTime();
        if (serverLevel.LastWinTime != DateTime.MinValue)
            levelInfo.LastWinTime = serverLevel.LastWinTime.ToUniversalTime();
        if (serverLevel.UpgradeTimer != DateTime.MinValue)
            levelInfo.UpgradeTimer = serverLevel.UpgradeTimer.ToUniversalTime();
        if (serverLevel.UpgradeUID != String.Empty)
            levelInfo.UpgradeUID = serverLevel.UpgradeUID;
        if (serverLevel.BuildableLevel != 0)
            levelInfo.BuildableLevel = serverLevel.BuildableLevel;
        // Without a buildable type the level is forced to 0, and a log line is written if the
        // server sent a nonzero level.
        if (serverLevel.AggregateBuildableType == null)
        {
            levelInfo.AggregateBuildableType = String.Empty;
            if (0 != levelInfo.BuildableLevel)
                FLog.Info("[PLAYER DATA SYNC ERROR] Level is Locked, but we're telling it to have a buildable level. Setting BuildableLevel to zero.");
            levelInfo.BuildableLevel = 0;
        }
        else
            levelInfo.AggregateBuildableType = serverLevel.AggregateBuildableType;

        if (serverLevel.BattlegroundVersion != 0)
            levelInfo.BattlegroundVersion = serverLevel.BattlegroundVersion;

        // Current and previous states both come from the server, so the level starts with no
        // pending transition.
        levelInfo.mLevelState = serverLevel.State.ToPlayerData();
        levelInfo.mPreviousLevelState = serverLevel.State.ToPlayerData();
        levelInfo.Wins = serverLevel.WinCount;
        levelInfo.FVPWins = serverLevel.FVPWinCount;
        levelInfo.UpgradeState = serverLevel.UpgradeState.ToPlayerData();
        levelInfo.PreviousUpgradeState = levelInfo.UpgradeState;
        levelInfo.GUID = serverLevel.GUID;

        levelInfo.mEquippedCivCards = new Dictionary<string, FEquippedCivCards>();
        if (serverLevel.CivCardSets != null)
        {
            foreach (KeyValuePair<string, Dictionary<string, int>> dict in serverLevel.CivCardSets)
            {
                // Wraps the server's own dictionary, so later edits to these cards change that
                // dictionary too.
                levelInfo.mEquippedCivCards[dict.Key] = new FEquippedCivCards(dict.Value);
            }
        }

        if (serverLevel.WorkOrders != null)
        {
            foreach (KeyValuePair<string, DateTime> workOrder in serverLevel.WorkOrders)
            {
                DateTime timer = workOrder.Value.ToUniversalTime();
                levelInfo.WorkOrders.Add(workOrder.Key, timer);
            }
        }

        // A new list is built from the server's entries, so adding or removing placements here
        // does not change the server's list.
        if (serverLevel.Defenses != null)
            levelInfo.Defenses = new List<BattlegroundPlacement>(serverLevel.Defenses);

        if (serverLevel.DestroyedDefenses != null)
            levelInfo.DestroyedDefenses = new List<BattlegroundPlacement>(serverLevel.DestroyedDefenses);

        return levelInfo;
    }

    /// <summary>
    /// Refuses a name that is already present and leaves its timer unchanged; new timers are stored
    /// in UTC.
    /// </summary>
    public bool AddWorkOrder(string workOrder, DateTime timer)
    {
        if (WorkOrders.ContainsKey(workOrder))
            return false;

        WorkOrders.Add(workOrder, timer.ToUniversalTime());
        return true;
    }

    public bool RemoveWorkOrder(string workOrder)
    {
        if (!WorkOrders.ContainsKey(workOrder))
            return false;
        return WorkOrders.Remove(workOrder);
    }

    public bool GetWorkOrderTimer(string workOrder, out DateTime timer)
    {
        if (WorkOrders.TryGetValue(workOrder, out timer))
            return true;
        return false;
    }

    /// <summary>
    /// Updates only an existing order, and an unknown name is ignored.
    /// </summary>
    public void SetWorkOrderTimer(string workOrder, DateTime timer)
    {
        if (!WorkOrders.ContainsKey(workOrder))
            return;

        WorkOrders[workOrder] = timer.ToUniversalTime();
    }

    public Dictionary<string, DateTime> GetAllWorkOrders()
    {
        return WorkOrders;
    }

    public int GetWorkOrderCount()
    {
        if (WorkOrders == null)
            return 0;
        return WorkOrders.Count;
    }

    /// <summary>
    /// An order is ready once the time since its timer reaches the recipe's WorkTime in seconds;
    /// for example, WorkTime 60 with 45 seconds elapsed returns false with timeRemaining 15.
    /// Unknown recipes also return false with timeRemaining 0.
    /// </summary>
    public bool IsWorkOrderReady(KeyValuePair<string, DateTime> workOrder, out double timeRemaining)
    {
        timeRemaining = 0;
        bool isReady = false;
        if (workOrder.Value.Year == 1) // isDateTimeSet will look like this: {01/01/0001 00:00:00}. We don't want this person in our hut
            return isReady;
        FRecipe recipe = FApp.RecipeManager.GetRecipe(workOrder.Key);
        if (recipe == null)
            return isReady;

        TimeSpan workTime = FApp.UtcNow - workOrder.Value;
        if (workTime.TotalSeconds >= recipe.WorkTime) // Order is ready!
        {
            timeRemaining = 0;
            isReady = true;
        }
        else // Order not ready yet... Let's see how long remains
            timeRemaining = (recipe.WorkTime - workTime.TotalSeconds);

        return isReady;
    }

    /// <summary>
    /// Stops at the first ready order, and returns false for a null or empty map.
    /// </summary>
    public bool IsAnyWorkOrderReady()
    {
        bool isReady = false;
        if (WorkOrders == null)
            return isReady;

        double timeRemaining = -1;
        foreach (KeyValuePair<string, DateTime> workOrder in WorkOrders)
        {
            if (IsWorkOrderReady(workOrder, out timeRemaining))
            {
                isReady = true;
                break;
            }
        }

        return isReady;
    }
    /// <summary>
    /// Each entry becomes a child element named after its story type, with a WasShown or NeedsShown
    /// attribute that holds the flag.
    /// </summary>
    protected void SaveStoryEventStatus(XmlElement root)
    {
        if (root == null)
            return;
        XmlElement status = root.AddChild("StoryEventStatus");
        foreach (KeyValuePair<StoryType, bool> entry in mStoryEventsShown)
        {
            XmlElement node = status.AddChild(entry.Key.ToString());
            node.AddAttribute("WasShown", entry.Value);
        }

        XmlElement storyEventNeedsShownStatusList = root.AddChild("StoryEventNeedsShownStatus");
        foreach (KeyValuePair<StoryType, bool> entry in mStoryEventsNeedsShown)
        {
            XmlElement node = storyEventNeedsShownStatusList.AddChild(entry.Key.ToString());
            node.AddAttribute("NeedsShown", entry.Value);
        }
    }

    /// <summary>
    /// An element name that is not a StoryType member makes Enum.Parse throw; the catch skips that
    /// element so the rest still load.
    /// </summary>
    protected void LoadStoryEventStatus(XmlElement root)
    {
        XmlElement status = root.GetChild("StoryEventStatus");
        if (status == null)
            return;
        foreach (XmlNode node in status.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
                continue;
            XmlElement statusNode = node as XmlElement;
            try
            {
                StoryType key = (StoryType)Enum.Parse(typeof(StoryType), statusNode.Name);
                if (!mStoryEventsShown.ContainsKey(key))
                {
                    bool wasShown = statusNode.GetAttrib("WasShown", false);
                    mStoryEventsShown.Add(key, wasShown);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Reads the NeedsShown flags by element name, adding only story types not already in the map.
    /// </summary>
    protected void LoadStoryEventNeedsShownStatus(XmlElement root)
    {
        XmlElement needsShownNode = root.GetChild("StoryEventNeedsShownStatus");
        if (needsShownNode == null)
            return;
        foreach (XmlNode node in needsShownNode.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
                continue;
            XmlElement needsShownObject = node as XmlElement;
            StoryType key = (StoryType)Enum.Parse(typeof(StoryType), needsShownObject.Name);
            if (!mStoryEventsNeedsShown.ContainsKey(key))
            {
                bool needsShown = needsShownObject.GetAttrib("NeedsShown", false);
                mStoryEventsNeedsShown.Add(key, needsShown);
            }
        }
    }

    /// <summary>
    /// False for a story type that was never recorded.
    /// </summary>
    public bool GetWasStoryEventShown(StoryType storyType)
    {
        if (mStoryEventsShown != null && mStoryEventsShown.ContainsKey(storyType))
        {
            return mStoryEventsShown[storyType];
        }
        return false;
    }

    /// <summary>
    /// storyType is StoryEvent whenever the result is false.
    /// </summary>
    public bool GetWantToShowStoryEvents(out StoryType storyType)
    {
        storyType = StoryType.StoryEvent;
        if (mStoryEventsNeedsShown == null)
        {
            return false;
        }
        foreach (var needsShownEntry in mStoryEventsNeedsShown)
        {
            if (needsShownEntry.Value)
            {
                storyType = needsShownEntry.Key;
                return true;
            }
        }
        return false;
    }
}
