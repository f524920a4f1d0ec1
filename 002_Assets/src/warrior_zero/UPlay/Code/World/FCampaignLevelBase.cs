/*
 * Holds one campaign level's settings read from XML, plus the upgrade records the level offers.
 * Loading runs in stages. LoadXml reads the attributes and hands each child element to
 * ProcessChildNode. FinishLoad then loads the level's own file through the subclass's LoadLevel
 * and fills unset upgrade values from FCampaignManager defaults. SetupLevelLinks resolves
 * linked-level keys once every level exists. During play, the loot lookups combine this data with
 * the player's progress and the map subtype to pick a table name, CheckRequirements decides
 * unlocking, and ApplyWinEffects applies any configured win effects.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// One upgrade slot a level offers. Cost, CraftTimeInSeconds and MaxAmount hold -1 when the XML
/// left them unset, and FinishLoad replaces those with FCampaignManager defaults. An empty
/// LootTable on a Smith is filled the same way.
/// </summary>
public class UpgradeData
{
    public string UID
    {
        get;
        set;
    }

    public string DisplayName
    {
        get;
        set;
    }

    public int Cost
    {
        get;
        set;
    }

    public int CraftTimeInSeconds
    {
        get;
        set;
    }

    public string LootTable
    {
        get;
        set;
    }

    // used for gold mines so we can only have a fixed amount of income added to a player
    public int MaxAmount
    {
        get;
        set;
    }

    public LevelUpgradeType Type
    {
        get;
        set;
    }
}

/// <summary>
/// Subclasses supply GetFilename and LoadLevel. ProcessChildNode casts this object to
/// FCampaignLevel, so any subclass that reads a WinLevel element must be an FCampaignLevel.
/// </summary>
public abstract class FCampaignLevelBase
{
    public const string cBattleGroundBuildingType = "Battleground";

    public int ID
    {
        get;
        set;
    }

    public int EpisodeID
    {
        get;
        set;
    }

    /// <summary>
    /// Returns mAlternateKey when FUtil.Valid accepts it, otherwise GetFilename() with its default
    /// map subtype. The result prefixes the loot-table names built at load and is the key used for
    /// every player-data lookup below.
    /// </summary>
    public string AlternateKey
    {
        get
        {
            if( FUtil.Valid( mAlternateKey ) )
            {
                return mAlternateKey;
            }
            return GetFilename();
        }
    }

    public string ComicFile
    {
        get;
        set;
    }

    public string FirstWinLootTableName { get; set; }
    public string WinLootTableName
    {
        get;
        set;
    }

    public string LossLootTableName
    {
        get;
        set;
    }

    public string RepelWinLootTableName { get; set; }

    public string RepelLossLootTableName { get; set; }

    /// <summary>
    /// Filled from Require elements in XML order. Every entry must evaluate true for
    /// CheckRequirements to pass.
    /// </summary>
    public List<FLootRequirement> mRequirements = new List<FLootRequirement>();

    public List<FWinLevelData> WinLevelData
    {
        get
        {
            return mWinLevelData;
        }
    }

    protected bool mCanBeOccupied = true;
    /// <summary>
    /// Stays null unless a WinEffects element was loaded, in which case ApplyWinEffects does
    /// nothing.
    /// </summary>
    protected FEffectList mWinEffects;

    public bool StartsUnlocked
    {
        get;
        set;
    }

    public int GoldScore
    {
        get;
        set;
    }

    public int SilverScore
    {
        get;
        set;
    }

    public int BronzeScore
    {
        get;
        set;
    }

    public int GoldGold
    {
        get;
        set;
    }

    public int SilverGold
    {
        get;
        set;
    }

    public int BronzeGold
    {
        get;
        set;
    }

    public bool ShowPreGame
    {
        get;
        set;
    }

    public bool RequiresLife
    {
        get;
        set;
    }

    public bool SkipWinLoot
    {
        get;
        set;
    }

    public bool IsTower
    {
        get;
        set;
    }

    public bool ValidForFVPBattle
    {
        get;
        set;
    }

    protected string RequiredCivName
    {
        get;
        set;
    }

    protected const int cDefaultWinsToOwn = 1;
    protected const int cMinSecondsBeforeOccupyable = 3600; // One hour

    public int WinsToOwn
    {
        get;
        set;
    }

    protected List<string> mRequiredHumanCards = new List<string>();
    /// <summary>
    /// Non-FVP win levels in XML order. The loot lookups index this list by the player's progress,
    /// clamped to the last entry.
    /// </summary>
    public List<FWinLevelData> mWinLevelData = new List<FWinLevelData>();
    /// <summary>
    /// Holds the last FVP-flagged WinLevel only. It is kept out of mWinLevelData and so is not
    /// counted when WinsToOwn is capped.
    /// </summary>
    public FWinLevelData mFVPWinLevelData;
    /// <summary>
    /// Keys collected during load. SetupLevelLinks turns them into mLinkedLevels once all regions
    /// have loaded.
    /// </summary>
    public List<string> mLinkedLevelKeys = new List<string>();
    public List<FCampaignLevelBase> mLinkedLevels = new List<FCampaignLevelBase>();
 
    public List<string> RequiredHumanCards
    {
        get
        {
            return mRequiredHumanCards;
        }
    }

    public string P1Civ
    {
        get;
        set;
    }

    public float P1ResourceHandicap
    {
        get;
        set;
    }

    public string P2Civ
    {
        get;
        set;
    }

    public float P2ResourceHandicap
    {
        get;
        set;
    }

    protected FTerritoryData mTerritoryData;
    protected string mFilename;
    protected string mAlternateKey;

    public FTerritoryData TerritoryData
    {
        get
        {
            return mTerritoryData;
        }
    }

    protected List<UpgradeData> mPossibleUpgrades = new List<UpgradeData>();

    protected string mCurrentLootTable = string.Empty;
    protected int mCurrentCraftTimeInSeconds = -1;
    protected int mCurrentMaxCraftAmount = -1;

    public List<UpgradeData> PossibleUpgrades
    {
        get
        {
            return mPossibleUpgrades;
        }
    }

    public string AggregateBuildableType
    {
        get;
        set;
    }

    public bool HasFVPWinLevel
    {
        get
        {
            return mFVPWinLevelData != null;
        }
    }

    /// <summary>
    /// True when AggregateBuildableType ends with "Battleground". The loot lookups then measure
    /// progress by the player's BuildableLevel instead of the win count.
    /// </summary>
    public bool IsBattlegroundLevel
    {
        get
        {
            return AggregateBuildableType.EndsWith(cBattleGroundBuildingType);
        }
    }

    /// <summary>
    /// A story-town hybrid does not count as a story level, so a hybrid can still receive the
    /// legacy gold mine in LoadXml. Without territory data, both this and IsStoryTownHybrid are
    /// false.
    /// </summary>
    public bool IsStoryLevel
    {
        get
        {
            if ((TerritoryData != null) && TerritoryData.StoryLevel && !TerritoryData.StoryTownHybrid)
            {
                return true;
            }
            return false;
        }
    }

    public bool IsStoryTownHybrid
    {
        get
        {
            if ((TerritoryData != null) && TerritoryData.StoryTownHybrid)
            {
                return true;
            }
            return false;
        }
    }

    public List<FCampaignLevelBase> LinkedLevels
    {
        get
        {
            return mLinkedLevels;
        }
    }

    /// <summary>
    /// Returns false, before reading any other attribute, when Filename is missing or empty;
    /// otherwise it returns true.
    /// </summary>
    public virtual bool LoadXml(XmlElement root)
    {
        // Read before the children because the loot-table names built in ProcessChildNode are
        // prefixed with AlternateKey, which falls back to GetFilename().
        mAlternateKey = root.GetAttrib("AlternateKey", string.Empty);
        mFilename = root.GetAttribute("Filename");
        if (string.IsNullOrEmpty(mFilename))
        {
            return false;
        }

        StartsUnlocked = root.GetAttrib("StartsUnlocked", false);
        ShowPreGame = root.GetAttrib("ShowPreGame", true);
        RequiresLife = root.GetAttrib("RequiresLife", false);
        SkipWinLoot = root.GetAttrib("SkipWinLoot", false);
        WinsToOwn = root.GetAttrib("WinsToOwn", cDefaultWinsToOwn);
        RequiredCivName = root.GetAttrib("RequiredCivName", string.Empty);
        P2Civ = root.GetAttrib("P2Civ", string.Empty);
        P2ResourceHandicap = root.GetAttrib("P2ResourceHandicap", 1.0f);
        mCanBeOccupied = root.GetAttrib("CanBeOccupied", true);
        IsTower = root.GetAttrib("IsTower", false);
        ValidForFVPBattle = root.GetAttrib("ValidForFVPBattle", false);
        ComicFile = root.GetAttribute("Comic");
        AggregateBuildableType = root.GetAttrib("AggregateBuildableType", string.Empty);
        // Table names start as null and are set only by matching child elements. The lists the
        // children fill (upgrades, win levels, requirements, cards, link keys) are appended to and
        // are not cleared here.
        FirstWinLootTableName = null;
        WinLootTableName = null;
        LossLootTableName = null;
        RepelWinLootTableName = null;
        RepelLossLootTableName = null;

        // Each child goes through the overridable ProcessChildNode, so a subclass can handle
        // further element types by overriding it.
        foreach (XmlNode child in root.ChildNodes)
        {
            ProcessChildNode(child);
        }

        // legacy
        if (!IsStoryLevel && (mPossibleUpgrades.Count <= 0))
        {
            // This runs after the child loop because IsStoryLevel depends on the Territory
            // element. A non-story level with no Smith or GoldMine upgrades gets one GoldMine
            // whose -1 values FinishLoad later fills from manager defaults.
            UpgradeData gold = new UpgradeData();
            gold.UID = "GoldMine";
            gold.DisplayName = GetUpgradeDisplayName(LevelUpgradeType.GoldMine);
            gold.Cost = -1;
            gold.CraftTimeInSeconds = -1;
            gold.LootTable = string.Empty;
            gold.MaxAmount = -1;
            gold.Type = LevelUpgradeType.GoldMine;
            mPossibleUpgrades.Add(gold);
        }

        // Caps WinsToOwn at the number of non-FVP win levels. For example, WinsToOwn 3 with two
        // WinLevel entries becomes 2. With no win levels, the value read from XML is kept.
        if ((mWinLevelData.Count > 0) && (WinsToOwn > mWinLevelData.Count))
        {
            WinsToOwn = mWinLevelData.Count;
        }
        return true;
    }

    /// <summary>
    /// The default display name is the enum name, for example "GoldMine". It is only used for the
    /// legacy gold mine.
    /// </summary>
    protected virtual string GetUpgradeDisplayName(LevelUpgradeType type)
    {
        return type.ToString();
    }

    /// <summary>
    /// Dispatches on element name and ignores non-element nodes and unknown names. Order matters
    /// only for WinLevel elements, since each one's inline loot-table names carry its position
    /// among the non-FVP win levels already stored.
    /// </summary>
    protected virtual void ProcessChildNode(XmlNode child)
    {
        if (child.NodeType != XmlNodeType.Element)
        {
            return;
        }
        XmlElement element = child as XmlElement;
        if (element.Name == "WinEffects")
        {
            mWinEffects = FEffectList.CreateFromXml(element);
        }
        else if (element.Name == "RequiredHumanCards")
        {
            foreach (XmlNode cardChild in child.ChildNodes)
            {
                ProcessCardNode(cardChild);
            }
        }
        else if (element.Name == "Territory")
        {
            mTerritoryData = LoadTerritoryData(element);
        }
        else if (element.Name == "LinkedLevels")
        {
            foreach (XmlNode grandChild in element.ChildNodes)
            {
                if (grandChild.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                XmlElement grandElement = grandChild as XmlElement;
                if (grandElement.Name != "LinkedLevel")
                {
                    continue;
                }
                string alternateKey = grandElement.GetAttrib("AlternateKey", string.Empty);
                if (FUtil.Valid(alternateKey))
                {
                    mLinkedLevelKeys.Add(alternateKey);
                }
            }
        }
        else if (element.Name == "WinLevel")
        {
            // The cast requires this object to be an FCampaignLevel. CreateFromXml reads
            // WinLevelData.Count before this entry is added, so the inline loot names carry count
            // plus one.
            FWinLevelData winLevelData = FWinLevelData.CreateFromXml(element, (FCampaignLevel)this);
            if (winLevelData != null)
            {
                // A later FVP entry replaces an earlier one rather than adding to a list.
                if (winLevelData.IsFVP)
                {
                    mFVPWinLevelData = winLevelData;
                }
                else
                {
                    mWinLevelData.Add(winLevelData);
                }
            }
        }
        else if (element.Name == "Require")
        {
            FLootRequirement flr = FLootRequirement.CreateFromXml(element);
            if (flr != null)
            {
                mRequirements.Add(flr);
            }
        }
        else if (child.Name == "FirstWinLootTable")
        {
            // LoadWinLootTable receives the element and a name built from AlternateKey plus a
            // fixed suffix, and its return value is stored as the table name.
            FirstWinLootTableName = FLootTableManager.LoadWinLootTable(child, AlternateKey + "FirstWinLoot");
        }
        else if (child.Name == "WinLootTable")
        {
            WinLootTableName = FLootTableManager.LoadWinLootTable(child, AlternateKey + "WinLoot");
        }
        else if (child.Name == "LossLootTable")
        {
            LossLootTableName = FLootTableManager.LoadWinLootTable(child, AlternateKey + "LossLoot");
        }
        else if (child.Name == "RepelWinLootTable")
        {
            RepelWinLootTableName = FLootTableManager.LoadWinLootTable(child, AlternateKey + "RepelWinLoot");
        }
        else if (child.Name == "RepelLossLootTable")
        {
            RepelLossLootTableName = FLootTableManager.LoadWinLootTable(child, AlternateKey + "RepelLossLoot");
        }
        else if (child.Name == "UpgradeList")
        {
            foreach (XmlNode grandChild in child.ChildNodes)
            {
                if (grandChild.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                XmlElement grandElement = grandChild as XmlElement;
                // An object is created for every element child, but only Smith and GoldMine
                // elements are added; any other name is dropped.
                UpgradeData oData = new UpgradeData();
                // The DisplayName attribute, or the default key when it is absent, is passed to
                // FLoc.GetStringOrNull. Cost defaults to 3000, so FinishLoad's cost fallback
                // reaches a Smith only when the XML gives a negative Cost. MaxAmount is always -1
                // for smiths.
                if (grandElement.Name == "Smith")
                {
                    oData.DisplayName = FLoc.GetStringOrNull(grandElement.GetAttrib("DisplayName", "TerritoryUpgrade.Smith"));
                    oData.UID = grandElement.GetAttrib("UID", string.Empty);
                    oData.Cost = grandElement.GetAttrib("Cost", 3000);
                    oData.CraftTimeInSeconds = grandElement.GetAttrib("CraftTimeInSeconds", -1);
                    oData.LootTable = grandElement.GetAttrib("LootTable", string.Empty);
                    oData.MaxAmount = -1;
                    oData.Type = LevelUpgradeType.Smith;
                    mPossibleUpgrades.Add(oData);
                }
                else if (grandElement.Name == LevelUpgradeType.GoldMine.ToString())
                {
                    oData.DisplayName = FLoc.GetStringOrNull(grandElement.GetAttrib("DisplayName", "TerritoryUpgrade.GoldMine"));
                    oData.UID = grandElement.GetAttrib("UID", string.Empty);
                    oData.Cost = grandElement.GetAttrib("Cost", -1);
                    oData.CraftTimeInSeconds = grandElement.GetAttrib("CraftTimeInSeconds", -1);
                    oData.LootTable = string.Empty;
                    oData.MaxAmount = grandElement.GetAttrib("MaxAmount", -1);
                    oData.Type = LevelUpgradeType.GoldMine;
                    mPossibleUpgrades.Add(oData);
                }
            }
        }
    }

    /// <summary>
    /// Adds the Name of each Card element that FUtil.Valid accepts. Duplicates are kept, and other
    /// elements and non-element nodes are skipped.
    /// </summary>
    protected virtual void ProcessCardNode(XmlNode cardChild)
    {
        if (cardChild.NodeType != XmlNodeType.Element)
        {
            return;
        }
        XmlElement cardChildElement = cardChild as XmlElement;
        if (cardChildElement.Name == "Card")
        {
            string name = cardChildElement.GetAttrib("Name");
            if (FUtil.Valid(name))
            {
                mRequiredHumanCards.Add(name);
            }
        }
    }

    /// <summary>
    /// GX and GY become XPos and YPos, and each listed attribute has a default when absent. Size is
    /// not read, so it keeps the constructor's 221 by 260.
    /// </summary>
    public FTerritoryData LoadTerritoryData(XmlElement root)
    {
        return new FTerritoryData
            {
                XPos = root.GetAttrib("GX", 0.0f),
                YPos = root.GetAttrib("GY", 0.0f),
                TerritoryName = root.GetAttrib("TerritoryName", string.Empty),
                GOName = root.GetAttrib("GOName", string.Empty),
                GOVisual = root.GetAttrib("GOVisual", string.Empty),
                CorruptedGOVisual = root.GetAttrib("CorruptedGOVisual", string.Empty),
                StoryLevel = root.GetAttrib("StoryLevel", false),
                FauxVP = root.GetAttrib("FauxVP", false),
                StoryTownHybrid = root.GetAttrib("StoryTownHybrid", false)
            };
    }

    /// <summary>
    /// Second load stage, which needs the manager's defaults. LoadLevel reads the level's own file,
    /// then any upgrade value left negative or empty is replaced. If LoadLevel fails, it returns
    /// false and applies no defaults. Example: with no GenericData, a legacy gold mine ends with
    /// Cost 3000, CraftTimeInSeconds 5 and MaxAmount 100.
    /// </summary>
    public bool FinishLoad(FCampaignManager m)
    {
        // Load this level's data
        if (!LoadLevel(GetFilename()))
        {
            return false;
        }

        foreach (var upgrade in PossibleUpgrades)
        {
            switch (upgrade.Type)
            {
                case LevelUpgradeType.GoldMine:
                    if (upgrade.CraftTimeInSeconds < 0)
                    {
                        upgrade.CraftTimeInSeconds = m.DefaultUpgradeSecondsPerGold;
                    }

                    if (upgrade.Cost < 0)
                    {
                        upgrade.Cost = m.DefaultUpgradeCost;
                    }

                    if (upgrade.MaxAmount < 0)
                    {
                        upgrade.MaxAmount = m.DefaultUpgradeMaxGold;
                    }
                    break;
                // Smiths take DefaultSmithSeconds (3600 unless GenericData sets it) and take
                // DefaultSmithLoot when no loot table was given.
                case LevelUpgradeType.Smith:
                    if (upgrade.CraftTimeInSeconds < 0)
                    {
                        upgrade.CraftTimeInSeconds = m.DefaultSmithSeconds;
                    }

                    if (upgrade.Cost < 0)
                    {
                        upgrade.Cost = m.DefaultUpgradeCost;
                    }

                    if (string.IsNullOrEmpty(upgrade.LootTable))
                    {
                        upgrade.LootTable = m.DefaultSmithLoot;
                    }
                    break;
                default:
                    break;
            }
        }

        return true;
    }

    /// <summary>
    /// Must run after every level has loaded; FCampaignManager.PostLoad does this after all
    /// regions' PostLoad. A key that matches no level logs a warning but still adds null, so
    /// LinkedLevels can contain nulls. Calling it again appends the levels again.
    /// </summary>
    public void SetupLevelLinks(FCampaignManager m)
    {
        for (int i = 0; i < mLinkedLevelKeys.Count; i++)
        {
            if (!FUtil.Valid(mLinkedLevelKeys[i]))
            {
                continue;
            }

            FCampaignLevelBase levelData = m.GetLevelFromFilename(mLinkedLevelKeys[i]);
            if (levelData == null)
            {
                FAssert.Warn("Failed to find linked level's relevant city " + mLinkedLevelKeys[i]);
            }
            mLinkedLevels.Add(levelData);
        }
    }

    /// <summary>
    /// Also serves as the fallback for AlternateKey when no valid AlternateKey attribute was given.
    /// </summary>
    public abstract string GetFilename(FWorld.MapSubtype mapType = FWorld.MapSubtype.None);

    /// <summary>
    /// FinishLoad calls this with GetFilename()'s result, and a false return stops FinishLoad
    /// before defaults are applied.
    /// </summary>
    protected abstract bool LoadLevel(string filename = "");

    /// <summary>
    /// Medal score thresholds reset to 10000, 3000 and 1, and the gold rewards to 1500 each, so a
    /// file without Medals still has values. With several Medals elements the last one wins, and
    /// attributes missing from it fall back to the same numbers. Always returns true.
    /// </summary>
    protected bool LoadLevelXml(XmlElement root)
    {
        GoldScore = 10000;
        SilverScore = 3000;
        BronzeScore = 1;
        GoldGold = 1500;
        SilverGold = 1500;
        BronzeGold = 1500;

        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType != XmlNodeType.Element)
            {
                continue;
            }
            XmlElement element = child as XmlElement;
            if (element.Name == "Medals")
            {
                GoldScore = element.GetAttrib("Gold", 10000);
                SilverScore = element.GetAttrib("Silver", 3000);
                BronzeScore = element.GetAttrib("Bronze", 1);
                GoldGold = element.GetAttrib("GoldGold", 1500);
                SilverGold = element.GetAttrib("SilverGold", 1500);
                BronzeGold = element.GetAttrib("BronzeGold", 1500);
            }
        }

        return true;
    }

    /// <summary>
    /// Returns true with the upgrade's cost when index is below PossibleUpgrades.Count, otherwise
    /// false with cost 0. After FinishLoad, that cost includes any manager default.
    /// </summary>
    public bool GetUpgradeCost(int index, out int cost)
    {
        bool success = false;
        if (index < PossibleUpgrades.Count)
        {
            cost = PossibleUpgrades[index].Cost;
            success = true;
        }
        else
        {
            cost = 0;
        }
        return success;
    }

    /// <summary>
    /// A level counts as unlocked exactly when every requirement passes for this player.
    /// </summary>
    public bool IsLevelUnlocked(FPlayer player)
    {
        return CheckRequirements(player);
    }

    /// <summary>
    /// Picks the win loot table for this map subtype and returns string.Empty when nothing applies.
    /// FVP uses the FVP win level's table. Repel needs the level unlocked and a valid repel table.
    /// Every other subtype uses the progress-based chain below, and only for an unlocked level.
    /// </summary>
    public string GetWinLootTableName(FPlayerData playerData, FWorld.MapSubtype mapType)
    {
        switch (mapType)
        {
            case FWorld.MapSubtype.FVP:
                if (mFVPWinLevelData != null)
                {
                    return mFVPWinLevelData.WinLootTableName;
                }
                break;
            case FWorld.MapSubtype.None:
            case FWorld.MapSubtype.Story:
            case FWorld.MapSubtype.Town:
            default:
                if (playerData.IsLevelUnlocked(AlternateKey))
                {
					int numWins = 0;
					// Battleground levels measure progress by the player's BuildableLevel; other
					// levels use the stored win count.
					if(IsBattlegroundLevel)
					{
						numWins = playerData.GetLevelInfo(AlternateKey).BuildableLevel; 
					}
					else
					{
						numWins = playerData.GetLevelWins(AlternateKey);
					}

                    if ((mWinLevelData != null) && (mWinLevelData.Count > 0))
                    {
                        // Clamps progress into the list. With three entries, 0 wins picks index 0,
                        // 1 picks index 1, and 5 picks the last entry, index 2.
                        int winIndex = Mathf.Max(Mathf.Min(numWins, (mWinLevelData.Count - 1)), 0);
                        if (FUtil.Valid(mWinLevelData[winIndex].WinLootTableName))
                        {
                            return mWinLevelData[winIndex].WinLootTableName;
                        }
                    }

                    // Reached only when the chosen win level has no valid table. A player with no
                    // wins then gets FirstWinLootTable before the general WinLootTable is tried.
                    if (numWins == 0)
                    {
                        if (FUtil.Valid(FirstWinLootTableName))
                        {
                            return FirstWinLootTableName;
                        }
                    }

                    if (FUtil.Valid(WinLootTableName))
                    {
                        return WinLootTableName;
                    }
                }
                break;
            case FWorld.MapSubtype.Repel:
                if (playerData.IsLevelUnlocked(AlternateKey) && FUtil.Valid(RepelWinLootTableName))
                {
                    return RepelWinLootTableName;
                }
                break;
        }
        return string.Empty;
    }

    /// <summary>
    /// Uses the same selection as GetWinLootTableName, without the first-win step: the clamped win
    /// level's loss table first, then LossLootTableName.
    /// </summary>
    public string GetLossLootTableName(FPlayerData playerData, FWorld.MapSubtype mapType)
    {
        switch (mapType)
        {
            case FWorld.MapSubtype.FVP:
                if (mFVPWinLevelData != null)
                {
                    return mFVPWinLevelData.LossLootTableName;
                }
                break;
            case FWorld.MapSubtype.None:
            case FWorld.MapSubtype.Story:
            case FWorld.MapSubtype.Town:
            default:
                if (playerData.IsLevelUnlocked(AlternateKey))
                {
					int numWins = 0;
					if(IsBattlegroundLevel)
					{
						numWins = playerData.GetLevelInfo(AlternateKey).BuildableLevel; 
					}
					else
					{
						numWins = playerData.GetLevelWins(AlternateKey);
					}

                    if ((mWinLevelData != null) && (mWinLevelData.Count > 0))
                    {
                        int winIndex = Mathf.Max(Mathf.Min(numWins, (mWinLevelData.Count - 1)), 0);
                        if (FUtil.Valid(mWinLevelData[winIndex].LossLootTableName))
                        {
                            return mWinLevelData[winIndex].LossLootTableName;
                        }
                    }

                    if (FUtil.Valid(LossLootTableName))
                    {
                        return LossLootTableName;
                    }
                }
                break;
            case FWorld.MapSubtype.Repel:
                // Unlike the win lookup, this Repel case does not require the level to be
                // unlocked.
                if (FUtil.Valid(RepelLossLootTableName))
                {
                    return RepelLossLootTableName;
                }
                break;
        }
        return string.Empty;
    }

    /// <summary>
    /// Does nothing when no WinEffects element was loaded.
    /// </summary>
    public void ApplyWinEffects(FPlayerData playerData)
    {
        if (mWinEffects != null)
        {
            mWinEffects.Apply(playerData);
        }
    }

    /// <summary>
    /// Evaluates requirements in list order, each with a new FLootContext for the player, and stops
    /// at the first false. An empty list returns true.
    /// </summary>
    public bool CheckRequirements(FPlayer player)
    {
        for (int i = 0; i < mRequirements.Count; i++)
        {
            bool result = mRequirements[i].Evaluate(new FLootContext(player));
            if (!result)
            {
                return false;
            }
        }
        return true;
    }
}
