/*
 * Holds the per-level definition of one kind of building read from XML, plus per-player counts
 * read through FApp.PlayerData. CreateFromXmlNode builds the object and hands each level element
 * to ParseLevelNodes. That fills one BuildableLevelData per level and offers every child element
 * to a set of parsers, each of which acts only on its own tag. The level list is the shared state:
 * the getters take a level index, check it with IsLevelIndexOk and read that entry.
 * CalculateAndApplyCollection combines these getters with the player's resource limits to work out
 * a building's yield at collection time, and optionally writes the result back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using System.Xml;

/// <summary>
/// A building definition made of descriptive attributes and an ordered list of level data, where
/// index 0 is the first level. Its accessors answer per-level questions with a bool success plus an
/// out value.
/// </summary>
public class FBuildable
{
    public FBuildable() { }
	
    public string DisplayName { get; set; }

    public string ResourceType { get; set; }
    public string BuildingType { get; set; }
    public string TabType { get; set; }
    /// <summary>
    /// Filled only by CreateFromXmlNode, which translates DisplayName through FLoc; it stays null
    /// when DisplayName is not valid.
    /// </summary>
    public string VisibleName { get; set; }

    /// <summary>
    /// Counts the parsed level entries, so valid level indices run from 0 to NumLevels - 1.
    /// </summary>
    public int NumLevels { get { return this.mBuildableLevelData.Count; } }
    /// <summary>
    /// Key for player data lookups, building counts and IsWorker; it is a plain concatenation with
    /// no separator.
    /// </summary>
    public string AggregateBuildableType { get { return ResourceType + BuildingType; } }
    /// <summary>
    /// Per-player limit stored outside this object under the ResourceType + BuildingType key. It
    /// reads 0 when the player has no entry, and a write is dropped when no entry exists.
    /// </summary>
    public int MaxCount {
        get
        {
            FBuildable.BuildablePlayerData playerData
               = FApp.PlayerData.GetPlayerBuildable(ResourceType + BuildingType);
            if(playerData != null)
                return playerData.MaxCount;

            return 0;
        }
        set
        {
            FBuildable.BuildablePlayerData playerData
               = FApp.PlayerData.GetPlayerBuildable(ResourceType + BuildingType);
            if (playerData != null)
                playerData.MaxCount = value;
        }
    }

    /// <summary>
    /// Follows the same storage and lookup rules as MaxCount: it reads 0 when the entry is missing
    /// and ignores writes without an entry.
    /// </summary>
    public int Count {

        get
        {
            FBuildable.BuildablePlayerData playerData
                = FApp.PlayerData.GetPlayerBuildable(ResourceType + BuildingType);

            if (playerData != null)
                return playerData.Count;

            return 0;
        }
        set
        {
            FBuildable.BuildablePlayerData playerData
               = FApp.PlayerData.GetPlayerBuildable(ResourceType + BuildingType);
            if (playerData != null)
                playerData.Count = value;
        }
    }
        
    public string Icon { get; set; }
    public bool CanSellLastBuilding { get; set; }

    /// <summary>
    /// Expects levels as grandchildren: each element child of root is a container whose element
    /// children are levels. Levels from several containers are therefore appended in document
    /// order.
    /// </summary>
    public static FBuildable CreateFromXmlNode(XmlElement root)
    {
        FBuildable buildable = new FBuildable();
        buildable.DisplayName = root.GetAttrib("DisplayName", string.Empty);
        buildable.ResourceType = root.GetAttrib("ResourceType", string.Empty);
        buildable.BuildingType = root.GetAttrib("BuildingType", string.Empty);
        buildable.TabType = root.GetAttrib("TabType", string.Empty);
        buildable.Icon = root.GetAttrib("Icon", string.Empty);
        buildable.CanSellLastBuilding = root.GetAttrib("CanSellLastBuilding", false);

        // Adds the extension only when ".png" appears nowhere in the name, so "hut" becomes
        // "hut.png" while "hut.png" is left as is.
        if (FUtil.Valid(buildable.Icon) && !buildable.Icon.Contains(".png"))
            buildable.Icon += ".png";

        // Parse the level data.
        foreach (XmlNode node in root.ChildNodes)
        {
            // Text, comment and whitespace nodes are skipped so only elements reach the level
            // parser.
            if (node.NodeType != XmlNodeType.Element)
                continue;
            
            XmlElement childEle = node as XmlElement;
            ParseLevelNodes(childEle, buildable);
        }
        
        // Cache our visible name.
        if(FUtil.Valid(buildable.DisplayName))
            buildable.VisibleName = FLoc.GetString(buildable.DisplayName, false);

        return buildable;
    }

    /// <summary>
    /// Creates one BuildableLevelData per element child and reads its attributes with defaults:
    /// Cost 1, other numbers 0, strings empty. Each entry's level index is its position among all
    /// parsed levels.
    /// </summary>
    protected static void ParseLevelNodes(XmlElement root, FBuildable buildable)
    {
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
                continue;
            
            // this should at least be a level node
            XmlElement levelEle = node as XmlElement;
            FBuildable.BuildableLevelData levelData = new FBuildable.BuildableLevelData();
            
            // cost, go visual
            levelData.mCost = levelEle.GetAttrib("Cost", 1);
            levelData.mGOVisual = levelEle.GetAttrib("GOVisual", string.Empty);
            levelData.mCapacity = levelEle.GetAttrib("Capacity", 0);
            levelData.mGlobalStorage = levelEle.GetAttrib("GlobalStorage", 0);
            levelData.mPortrait = levelEle.GetAttrib("Portrait", string.Empty);
            // RateInSeconds is stored as seconds per produced item, and
            // CalculateAndApplyCollection divides elapsed seconds by it.
            levelData.mProductionRate = levelEle.GetAttrib("RateInSeconds", 0.0f);
            levelData.mBuildTime = levelEle.GetAttrib("BuildTimeInSeconds", 0.0f);
            levelData.mLootTableName = levelEle.GetAttrib("LootTable", string.Empty);

            // Every element child is offered to all seven parsers, and each one acts only when the
            // element name matches its own tag. Unknown tags are therefore ignored, and the order
            // of children matters only among entries of the same kind.
            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (childNode.NodeType != XmlNodeType.Element)
                    continue;

                XmlElement childEle = childNode as XmlElement;
                if (childEle == null)
                    continue;

                ParseRequirementsNodes(childEle, levelData);
                ParseEffectNodes(childEle, levelData);
                ParseWorkOrderNodes(childEle, levelData);
                ParseDefenseNodes(childEle, levelData);
                ParseStoryEventNodes(childEle, levelData);
                ParseLevelUpDialogueNodes(childEle, levelData);
                ParseEscalatingCostNodes(childEle, levelData);
            }

            buildable.mBuildableLevelData.Add(levelData);
        }
    }

    // Requirements.
    protected static void ParseRequirementsNodes(XmlElement root, BuildableLevelData buildableLevelData)
    {
        if (root == null)
            return;

        // Only a "Require" element yields a requirement, and a null result from
        // FLootRequirement.CreateFromXml is dropped.
        if (String.Equals(root.Name, "Require"))
        {
            FLootRequirement requirement = FLootRequirement.CreateFromXml(root);
            if (requirement != null)
            {
                buildableLevelData.mRequirements.Add(requirement);
            }
        }
    }
    // Effects.
    protected static void ParseEffectNodes(XmlElement root, BuildableLevelData buildableLevelData)
    {
        if (root == null)
            return;

        // Effects are kept in document order, which is the order ApplyEffects runs them and the
        // index order GetEffect uses.
        if (String.Equals(root.Name, "Effect"))
        {
            FUpgradeEffect effect = FUpgradeEffect.CreateFromXmlNode(root);
            if (effect != null)
            {
                buildableLevelData.mEffects.Add(effect);
            }
        }
    }
    // Work Orders.
    protected static void ParseWorkOrderNodes(XmlElement root, FBuildable.BuildableLevelData buildableLevelData)
    {
        if (root == null) 
            return;

        // Work orders stored here belong to this level alone; GetWorkOrders merges them with those
        // of all lower levels.
        if(String.Equals(root.Name, "WorkOrder"))
        {
            FBuildingWorkOrder workOrder = FBuildingWorkOrder.CreateFromXML(root);
            if (workOrder != null)
            {
                buildableLevelData.mWorkOrders.Add(workOrder);
            }
        }
    }

    /// <summary>
    /// Reads a "Defenses" container and builds each "Defense" child, keeping it only if
    /// LevelDefense.Valid passes.
    /// </summary>
    protected static void ParseDefenseNodes(XmlElement root, FBuildable.BuildableLevelData buildableLevelData)
    {
        if (root == null)
            return;

        if (String.Equals(root.Name, "Defenses"))
        {
            foreach(XmlNode node in root.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element)
                    continue;

                XmlElement childEle = node as XmlElement;
                if(String.Equals(childEle.Name, "Defense"))
                {
                    LevelDefense defense = LevelDefense.CreateFromXML(childEle);
                    if(defense.Valid())
                        buildableLevelData.mDefenses.Add(defense);
                }
            }
        }
    }

    protected static void ParseStoryEventNodes(XmlElement root, FBuildable.BuildableLevelData buildableLevelData)
    {
        if (root == null)
            return;

        if (String.Equals(root.Name, "StoryEvents"))
        {
            // The container's TutorialName and LevelName are copied onto every event that loads,
            // so all events in one container share them.
            string tutorialName = string.Empty;
            string levelName = string.Empty;
            tutorialName = root.GetAttrib("TutorialName", string.Empty);
            levelName = root.GetAttrib("LevelName", string.Empty);
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element)
                    continue;

                FStoryEvent storyEvent = new FStoryEvent();

                XmlElement childEle = node as XmlElement;
                if (childEle != null)
                {
                    bool valid = storyEvent.LoadXml(childEle);
                    if (valid)
                    {
                        // The list is created only when the first event loads. A level without
                        // valid events keeps mStoryEvents null, and GetStoryEvents then returns
                        // null for it.
                        if (buildableLevelData.mStoryEvents == null)
                        {
                            buildableLevelData.mStoryEvents = new List<FStoryEvent>();
                        }
                        storyEvent.TutorialName = tutorialName;
                        storyEvent.LevelName = levelName;
                        buildableLevelData.mStoryEvents.Add(storyEvent);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Collects the "Entry" children that load successfully; as with story events, the list stays
    /// null when none load.
    /// </summary>
    protected static void ParseLevelUpDialogueNodes(XmlElement root, FBuildable.BuildableLevelData buildableLevelData)
    {
        if (root == null)
            return;

        if (String.Equals(root.Name, "LevelUpDialogue"))
        {
            foreach (XmlNode node in root.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element)
                    continue;
                
                XmlElement childEle = node as XmlElement;
                if (childEle != null && String.Equals(childEle.Name, "Entry"))
                {
                    FLevelUpDialogueEntry dialogueEntry = new FLevelUpDialogueEntry();
                    if(!dialogueEntry.LoadXml(childEle))
                        continue;

                    if (buildableLevelData.mLevelUpDialogueEntries == null)
                    {
                        buildableLevelData.mLevelUpDialogueEntries = new List<FLevelUpDialogueEntry>();
                    }
                    buildableLevelData.mLevelUpDialogueEntries.Add(dialogueEntry);
                }
            }
        }
    }

    /// <summary>
    /// Builds a map from active building count to cost out of "Cost" children.
    /// </summary>
    protected static void ParseEscalatingCostNodes(XmlElement root, FBuildable.BuildableLevelData buildableLevelData)
    {
        if (root == null)
            return;

        if (String.Equals(root.Name, "EscalatingCosts"))
        {
            foreach(XmlNode node in root.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element)
                    continue;

                XmlElement childEle = node as XmlElement;
                if (String.Equals(childEle.Name, "Cost"))
                {
                    // The map is created before the attributes are checked. A container whose Cost
                    // entries are all rejected therefore leaves an empty map, and GetCost then
                    // fails for that level.
                    if (buildableLevelData.mEscalatingCosts == null)
                    {
                        buildableLevelData.mEscalatingCosts = new Dictionary<int, int>();
                    }

                    // Missing attributes default to -1, so absent and negative values are both
                    // skipped.
                    int costCount = childEle.GetAttrib("Count", -1);
                    int costAmount = childEle.GetAttrib("Amount", -1);

                    if(costCount < 0 || costAmount < 0)
                    {
                        continue;
                    }

                    // A repeated Count replaces the earlier amount, so the last entry in the
                    // document wins.
                    if (buildableLevelData.mEscalatingCosts.ContainsKey(costCount))
                    {
                        buildableLevelData.mEscalatingCosts[costCount] = costAmount;
                    }
                    else
                    {
                        buildableLevelData.mEscalatingCosts.Add(costCount, costAmount);
                    }
                }
            }
        }
    }
	
	/// <summary>
	/// Fails with the max-level message when level is outside the parsed levels, then checks worker
	/// availability. It evaluates every requirement without stopping at the first failure, so
	/// failString lists each failed requirement's text followed by a newline.
	/// </summary>
	public bool CheckRequirements(FPlayer player, int level, out string failString)
	{
        failString = string.Empty;
        bool requirementsMet = true;

        if(level < 0 || level >= this.mBuildableLevelData.Count)
        {
            failString = FLoc.GetString("Buildable.MaxLevel", false);
            return false;
        }

        if (!FApp.BuildManager.IsWorkerAvailable())
        {
            // Dependent hut is always buildable regardless if we are out of
            // available workers.
            if (!(this.IsWorker() && level == 0))
            {
                failString = FLoc.GetString("Buildable.NoFreeVillagers", false);
                return false;
            }
        }

        int requirementCount = this.mBuildableLevelData[level].mRequirements.Count;
        for( int i = 0; i < requirementCount; ++i )
        {
            // A fresh FLootContext for the player is built for each requirement.
            bool success = this.mBuildableLevelData[level].mRequirements[i].Evaluate(new FLootContext(player) );
            if (success == false)
            {
                failString += this.mBuildableLevelData[level].mRequirements[i].GetFailString() + "\n";
                requirementsMet = false;
            }
        }
        return requirementsMet;
	}

    public bool IsWorker()
    {
        // Compares the concatenated type key, so ResourceType and BuildingType must together spell
        // exactly this value.
        return AggregateBuildableType == "VillagerHut";
    }
	
	/// <summary>
	/// Runs one level's effects in stored order and does nothing when the level index is at or past
	/// the end of the list.
	/// </summary>
	public void ApplyEffects(int level)
	{
        if (this.mBuildableLevelData == null || this.mBuildableLevelData.Count <= level)
            return;

        // player will always be called in the actual call should take place elsewhere
        FPlayerData player = null;

        for (int i = 0; i < this.mBuildableLevelData[level].mEffects.Count; ++i)
        {
            // Skip hero effects, they are processed during login.
            if (this.mBuildableLevelData[level].mEffects[i] is FUpgradeEffectItemTypeProperty || this.mBuildableLevelData[level].mEffects[i] is FUpgradeEffectPlayerProperty)
                continue;

            // Each effect's Apply receives the null player declared above.
            this.mBuildableLevelData[level].mEffects[i].Apply(player);
        }
	}

    /// <summary>
    /// Uses mCost when the level has no escalating map or the caller passes false. Otherwise the
    /// cost comes from the map entry chosen by how many of these buildings are active at this
    /// level. It returns false, with cost 0, for a bad index, an empty map or no usable key.
    /// </summary>
    public bool GetCost(int level, out int cost, bool useEscalatingCosts = true)
    {
        cost = 0;
        if (!this.IsLevelIndexOk(level))
            return false;

        BuildableLevelData levelData = this.mBuildableLevelData[level];

        if (levelData.mEscalatingCosts == null || !useEscalatingCosts)
        {
            cost = levelData.mCost;
        }
        else
        {
            if (levelData.mEscalatingCosts.Count == 0)
                return false;

            int activeCount = FApp.BuildManager.GetBuildingCount(this.ResourceType + this.BuildingType, level, true);
                                      
            int minimumIndex = -1;
            // Picks the exact key if present, or else the largest key below activeCount, and
            // dictionary order does not change the result. With keys {0, 2, 5}, activeCount 3
            // gives key 2 and activeCount 5 gives key 5. With keys {1, 2}, activeCount 0 gives no
            // match.
            foreach (KeyValuePair<int, int> cpair in levelData.mEscalatingCosts)
            {
                if (cpair.Key == activeCount)
                {
                    minimumIndex = cpair.Key;
                    break;
                }
                else if (cpair.Key > minimumIndex && cpair.Key < activeCount)
                {
                    minimumIndex = cpair.Key;
                }
            }

            if (minimumIndex < 0)
                return false;

            cost = levelData.mEscalatingCosts[minimumIndex];
        }
        return true;
    }

	/// <summary>
	/// Like the getters below, it resets the out value first and returns false for a level outside
	/// the parsed range, so callers must check the result before using the value.
	/// </summary>
	public bool GetBuildTime(int level, out float buildTime)
	{
        buildTime = 0.0f;
        if(!this.IsLevelIndexOk(level))
            return false;

        buildTime = this.mBuildableLevelData[level].mBuildTime;
        return true;
	}
	
	public bool GetProductionRate(int level, out float productionRate)
	{
        productionRate = 0.0f;
        if(!this.IsLevelIndexOk(level))
            return false;
        
        productionRate = this.mBuildableLevelData[level].mProductionRate;
        return true;
	}

    public bool GetCapacity(int level, out int capacity)
    {
        capacity = 0;
        if (!this.IsLevelIndexOk(level))
            return false;

        capacity = this.mBuildableLevelData[level].mCapacity;
        return true;
    }

    public bool GetGlobalStorage(int level, out int storage)
    {
        storage = 0;
        if (!this.IsLevelIndexOk(level))
            return false;

        storage = this.mBuildableLevelData[level].mGlobalStorage;
        return true;
    }
	
	/// <summary>
	/// Unlike the plain getters, it also fails when the loot table manager returns null for the
	/// stored table name.
	/// </summary>
	public bool GetLootTable(int level, out FLootTable lootTable)
	{
        lootTable = null;
        if(!this.IsLevelIndexOk(level))
            return false;

        lootTable = FApp.LootTableManager.GetLootTable(this.mBuildableLevelData[level].mLootTableName);
        return lootTable != null;
	}
	
	public bool GetGOVisual(int level, out string visual)
	{
        visual = string.Empty;
        if(!this.IsLevelIndexOk(level))
            return false;

        visual = this.mBuildableLevelData[level].mGOVisual;
        return true;
	}

	public bool GetPortrait(int level, out string portrait)
	{
        portrait = string.Empty;
        if (!this.IsLevelIndexOk(level))
            return false;

        portrait = this.mBuildableLevelData[level].mPortrait;
        // Adds the extension whenever the name does not already end with it. Unlike Icon, a name
        // that contains ".png" elsewhere still gets one appended.
        if (!portrait.EndsWith(".png"))
            portrait = portrait + ".png";

        return true;
	}
	
	public bool GetNumEffects(int level, out int numEffects)
	{
        // A bad level index yields -1 here, unlike the other getters, which leave 0 or an empty
        // value.
        numEffects = -1;
        if(!this.IsLevelIndexOk(level))
            return false;

        numEffects = this.mBuildableLevelData[level].mEffects.Count;
        return true;
	}
	
	/// <summary>
	/// Returns null for a bad level or for an index outside that level's effect list.
	/// </summary>
	public FUpgradeEffect GetEffect(int level, int index)
	{
        if(!this.IsLevelIndexOk(level))
        {
            return null;
        }

        if(index < 0 || index >= this.mBuildableLevelData[level].mEffects.Count)
        {
            return null;
        }
		
        return this.mBuildableLevelData[level].mEffects[index];
	}

    /// <summary>
    /// Returns a new list with the work orders of levels 0 through level, in level order, or null
    /// for a bad index. For example, level 2 offers its own orders plus those of levels 0 and 1.
    /// </summary>
    public List<FBuildingWorkOrder> GetWorkOrders(int level)
    {
        if (!this.IsLevelIndexOk(level))
        {
            return null;
        }

        List<FBuildingWorkOrder> workOrders = new List<FBuildingWorkOrder>();

        for (int i = 0; i <= level; ++i )
        {
            workOrders.AddRange(mBuildableLevelData[i].mWorkOrders);
        }

        return workOrders;
    }

    public bool GetWorkOrderByName(int level, string orderName, out FBuildingWorkOrder workOrder)
    {
        workOrder = null;
        List<FBuildingWorkOrder> workOrders = this.GetWorkOrders(level);
        if (workOrders != null && workOrders.Count > 0)
        {
            for(int i = 0; i < workOrders.Count; ++i)
            {
                // The first match wins, so an order name repeated at several levels resolves to
                // the lowest level's entry.
                if (workOrders[i] != null && workOrders[i].Name == orderName)
                {
                    workOrder = workOrders[i];
                    break;
                }
            }
        }
        return workOrder != null;
    }
    
    /// <summary>
    /// Returns the level's own list rather than a copy, so changes made by the caller alter the
    /// parsed data.
    /// </summary>
    public List<LevelDefense> GetDefenses(int level)
    {
        if (!this.IsLevelIndexOk(level))
        {
            return null;
        }

        return this.mBuildableLevelData[level].mDefenses;
    }

    public bool GetDefenseByName(int level, string defenseName, out LevelDefense defense)
    {
        defense = null;
        if (!this.IsLevelIndexOk(level))
        {
            return false;
        }

        // Only the given level is searched, unlike work orders, which accumulate across levels.
        for (int i = 0; i < this.mBuildableLevelData[level].mDefenses.Count; ++i )
        {
            if (this.mBuildableLevelData[level].mDefenses[i].Name == defenseName)
            {
                defense = this.mBuildableLevelData[level].mDefenses[i];
                break;
            }
        }
        return defense != null;
    }

    public List<FStoryEvent> GetStoryEvents(int level)
    {
        if (!this.IsLevelIndexOk(level))
        {
            return null;
        }

        return this.mBuildableLevelData[level].mStoryEvents;
    }

    protected bool IsLevelIndexOk(int level)
    {
        return !(level < 0 || level >= this.mBuildableLevelData.Count);
    }

    /// <summary>
    /// Prefers the explicit Icon and falls back to the icon of the building's resource type, with
    /// factories using the Inventory resource's icon. It returns an empty string when neither gives
    /// a result.
    /// </summary>
    public string GetIcon()
    {
        if (FUtil.Valid(this.Icon))
            return this.Icon;
        
        if (FUtil.Valid(this.ResourceType))
        {
            string resourceType = this.ResourceType;
            if(this.BuildingType == "Factory")
                resourceType = "Inventory";

            FResourceType costResType = FApp.ResourceManager.GetType(resourceType);
            if(costResType != null)
                return costResType.Icon;
        }

        return string.Empty;
    }

    /// <summary>
    /// True once no next level exists: with 3 levels, current level 2 gives 2 + 1 &gt;= 3. A
    /// definition with no levels reports level 0 as max, and negative levels are never max.
    /// </summary>
    public bool IsMaxLevel( int currentLevel )
    {
        if (currentLevel < 0)
            return false;

        if (currentLevel + 1 >= this.mBuildableLevelData.Count)
            return true;

        return false;
    }

    /// <summary>
    /// Ignores the loot table and yields one entry naming the recipe with the prefix "Recipe.". The
    /// list is empty when context or levelInfo is null.
    /// </summary>
    public List<string> GetWorkOrderLootItems(FLootContext context, FLevelInfo levelInfo, FBuildingWorkOrder workOrder)
    {
        List<string> collection = new List<string>();
        if (context == null || levelInfo == null)
            return collection;

        collection.Add("Recipe." + workOrder.Name);
        return collection;
    }

    /// <summary>
    /// Evaluates the level's loot table with a random source built from levelInfo.GUID. Nothing is
    /// produced without a loot table or a valid GUID, and a GUID string that does not parse makes
    /// the Guid constructor throw.
    /// </summary>
    public List<string> GetLootItems(FLootContext context, FLevelInfo levelInfo)
    {
        List<string> collection = new List<string>();

        FLootTable lootTable = null;
        if(GetLootTable(levelInfo.BuildableLevel, out lootTable) && FUtil.Valid(levelInfo.GUID))
        {
            FRandom random = new FRandom(new Guid(levelInfo.GUID));
            lootTable.Evaluate(context, collection, random);
        }

        return collection;
    }

    /// <summary>
    /// Takes the random source from the caller, so repeated calls, as in the factory loop below,
    /// draw from one shared FRandom.
    /// </summary>
    public List<string> GetLootItems(FLootContext context, FLevelInfo levelInfo, FRandom random)
    {
        List<string> collection = new List<string>();

        FLootTable lootTable = null;
        if (GetLootTable(levelInfo.BuildableLevel, out lootTable) && random != null)
        {
            lootTable.Evaluate(context, collection, random);
        }

        return collection;
    }
    
    /// <summary>
    /// Works out a building's yield at timeOfCollect. Buildings with ready work orders grant
    /// recipes; otherwise timed production since UpgradeTimer is used, and factories roll their
    /// loot table once per item. The return value is capped by free space in the target resource,
    /// while buildingContentsAmount keeps the uncapped count.
    /// </summary>
    public int CalculateAndApplyCollection(FLootContext context, FLevelInfo levelInfo,
        DateTime timeOfCollect, bool applyCollection, out int buildingContentsAmount,
        FMatchLootCollection collectedLoot, bool payingGems)
    {
        // When no collection is passed, a local one is used; its loot still reaches the player on
        // apply, but the caller cannot read it.
        if (collectedLoot == null)
            collectedLoot = new FMatchLootCollection();

        buildingContentsAmount = 0;
        int itemsProduced = 0;
        float interval = 0.0f;
        string firstResource = this.ResourceType;

        // Factories or buildings with work orders (Library) are handled differently.
        List<string> removeList = new List<string>();
        // WorkOrders maps recipe names to start times. An order is ready once its recipe's
        // WorkTime has passed since then, or at once when payingGems is set.
        if (levelInfo.WorkOrders != null && levelInfo.WorkOrders.Count > 0)
        {
            FBuildingWorkOrder order = null;
            foreach (KeyValuePair<string, DateTime> pair in levelInfo.WorkOrders)
            {
                FRecipe recipe = FApp.RecipeManager.GetRecipe(pair.Key);
                if(recipe == null)
                    continue;

                order = new FBuildingWorkOrder();
                order.Name = recipe.Name;
                order.WorkTime = recipe.WorkTime;

                TimeSpan worktime = timeOfCollect - pair.Value;
                if (worktime.TotalSeconds < order.WorkTime && !payingGems)
                    continue;

                // Currently couldn't care less for the dynamic parts of the loot
                // so just check if the recipe itself grants us anything.
                firstResource = "Inventory";
                // Each order that gets this far resets both counters. After the loop they describe
                // only the last such order: 1 if it granted a recipe, or 0 if it was skipped
                // because Inventory was full.
                itemsProduced = 0;
                buildingContentsAmount = 0;

                // A full Inventory resource skips the order and leaves it in place for a later
                // collection.
                if (context.PlayerData.GetResourceAmount(FApp.ResourceManager.ResourceIDs.Inventory)
                    >= context.PlayerData.GetResourceMax(FApp.ResourceManager.ResourceIDs.Inventory))
                {
                    continue;
                }

                List<string> collectedItems = this.GetWorkOrderLootItems(context, levelInfo, order);
                if (collectedItems.Count > 0)
                {
                    collectedLoot.AddLootList(collectedItems);
                    itemsProduced += 1;
                    buildingContentsAmount += 1;
                    // Granted orders are queued here and removed after the loop, because
                    // levelInfo.WorkOrders is still being enumerated.
                    removeList.Add(order.Name);
                }
            }
        }

        // A work item has been produced.
        if (itemsProduced > 0)
        {
            // Only an applied collection consumes the orders and clears the GUID; otherwise
            // levelInfo keeps them.
            if (applyCollection)
            {
                levelInfo.GUID = null;
                foreach (string recipeName in removeList)
                {
                    if (!levelInfo.RemoveWorkOrder(recipeName))
                    {
                    }
                }
            }
        }
        else
        {
            // Elapsed time is measured from UpgradeTimer, which each applied collection below
            // moves to timeOfCollect, or earlier when items overflow.
            TimeSpan timeElapsed = timeOfCollect - levelInfo.UpgradeTimer;

            // A missing or non-positive rate ends the call with 0, which also guards the division
            // below.
            if (!GetProductionRate(levelInfo.BuildableLevel, out interval) || interval <= 0.0f)
                return 0;

            int capacity = 0;
            if (!GetCapacity(levelInfo.BuildableLevel, out capacity))
                return 0;
            
            // Divides elapsed seconds by seconds per item, rounds, then caps by capacity. For
            // example, 127 s at 10 s per item gives 12.7, which rounds to 13, and a capacity of 10
            // cuts that to 10.
            itemsProduced = Mathf.RoundToInt((float)timeElapsed.TotalSeconds / interval);
            itemsProduced = Mathf.Min(itemsProduced, capacity);
            buildingContentsAmount = itemsProduced;
            
            // Handle factories.
            if (this.BuildingType == "Factory")
            {
                // Factory output counts against the Inventory resource, and the loot table is
                // rolled only while Inventory has room. The rolled items go into collectedLoot
                // rather than being added as a resource amount.
                firstResource = "Inventory";

                if (context.PlayerData.GetResourceAmount(FApp.ResourceManager.ResourceIDs.Inventory)
                    < context.PlayerData.GetResourceMax(FApp.ResourceManager.ResourceIDs.Inventory))
                {
                    if (FUtil.Valid(levelInfo.GUID) == true)
                    {
                        // One FRandom built from the GUID is shared by all rolls, so each produced
                        // item draws the next values instead of rebuilding the source.
                        FRandom random = new FRandom(new Guid(levelInfo.GUID));
                        for (int i = 0; i < itemsProduced; ++i)
                        {
                            List<string> collectedItems = this.GetLootItems(context, levelInfo, random);
                            if (collectedItems.Count > 0)
                            {
                                collectedLoot.AddLootList(collectedItems);
                            }
                        }
                    }
                    // On apply the GUID is cleared whenever Inventory had room, even when the GUID
                    // was not valid.
                    if (applyCollection)
                        levelInfo.GUID = null;
                }
            }
        }

        // Resource calculation.
        if (itemsProduced == 0)
            return 0;
        
        // Calculate capped production.
        int emptySpaceInResourceManager = context.PlayerData.GetResourceMax(firstResource) - context.PlayerData.GetResourceAmount(firstResource);
        // Free space is the target resource's maximum minus its current amount. It can be
        // negative, and the Max below then turns the granted count into 0.
        float overflowTimeInSeconds = 0.0f;
        if (itemsProduced > emptySpaceInResourceManager)
        {
            // Items that do not fit are turned back into time. For example, 10 produced with 4
            // free at 10 s per item gives 60 s of overflow, so UpgradeTimer is set 60 s before
            // timeOfCollect. In the work order path interval stays 0, so no time is carried over.
            overflowTimeInSeconds = ((float)(itemsProduced - emptySpaceInResourceManager) * interval);
            if (applyCollection)
                levelInfo.UpgradeTimer = timeOfCollect.AddSeconds(-(double)overflowTimeInSeconds);

            itemsProduced = Mathf.Max(emptySpaceInResourceManager, 0);
        }
        else if (applyCollection)
        {
            // Everything fit, so production restarts from the collection time.
            levelInfo.UpgradeTimer = timeOfCollect;
        }
        
        // Inventory output arrives through the loot entries gathered above, so only other
        // resources are added by amount.
        if (firstResource != "Inventory")
        {
            collectedLoot.AddResource(firstResource, itemsProduced);
        }

        if (applyCollection)
        {
            // Player data changes only here and only on apply, so a call with applyCollection
            // false returns the yield without granting it.
            context.PlayerData.ApplyMatchLoot(collectedLoot);
        }
        
        // Returns the capped count; for work orders and factories it counts items rather than
        // resource units added.
        return itemsProduced;
    }

    /// <summary>
    /// Returns null for a bad index or when the level has no loaded dialogue entries.
    /// </summary>
    public List<FLevelUpDialogueEntry> GetLevelUpDialogueEntries(int level)
    {
        if (!this.IsLevelIndexOk(level))
        {
            return null;
        }

        return this.mBuildableLevelData[level].mLevelUpDialogueEntries;
    }

    /// <summary>
    /// Holds the parsed levels in document order; the list index is the level number used by every
    /// getter.
    /// </summary>
    protected List<BuildableLevelData> mBuildableLevelData = new List<BuildableLevelData>();
    #region private classes
    // structure kept private for now
    protected class BuildableLevelData
    {
        /// <summary>
        /// Base cost used when the level has no escalating map or the caller opts out of it. The
        /// XML reader gives 1 when the attribute is missing, not this 0.
        /// </summary>
        public int mCost = 0;
        public string mGOVisual = string.Empty;
        public string mPortrait = string.Empty;
        public float mBuildTime = 0.0f;

        // Tutorial events related to the building.
        public List<FStoryEvent> mStoryEvents = null;
        // Dialogues entries which will be shown when this building is leveled.
        public List<FLevelUpDialogueEntry> mLevelUpDialogueEntries = null;
        // Escalating costs dictionary, the key is the count of the active
        // buildings and the value is the cost.
        public Dictionary<int, int> mEscalatingCosts = null;

        /// <summary>
        /// A level passes CheckRequirements only when every entry evaluates true.
        /// </summary>
        public List<FLootRequirement> mRequirements = new List<FLootRequirement>();
        /// <summary>
        /// Read only through GetGlobalStorage.
        /// </summary>
        public int mGlobalStorage = 0;
        /// <summary>
        /// Upper bound on the items that one timed collection can produce.
        /// </summary>
        public int mCapacity = 0;
        /// <summary>
        /// Seconds per produced item, read from RateInSeconds.
        /// </summary>
        public float mProductionRate = 0.0f;
        /// <summary>
        /// May hold item-type and player property effects, which ApplyEffects skips.
        /// </summary>
        public List<FUpgradeEffect> mEffects = new List<FUpgradeEffect>();
        public string mLootTableName = string.Empty;
        /// <summary>
        /// Holds only this level's orders; GetWorkOrders combines them with those of lower levels.
        /// </summary>
        public List<FBuildingWorkOrder> mWorkOrders = new List<FBuildingWorkOrder>();

        public List<LevelDefense> mDefenses = new List<LevelDefense>();
    }
    #endregion
        
    #region class for player data
    /// <summary>
    /// Per-player counters for one building type, looked up in FApp.PlayerData by the concatenated
    /// type key.
    /// </summary>
    public class BuildablePlayerData
    {
        public BuildablePlayerData() { }

        public int MaxCount { get; set; }
        public int Count { get; set; }
    }
    #endregion

    /// <summary>
    /// A defense a level allows, holding its limits from XML and the resolved FDefense.
    /// </summary>
    public class LevelDefense
    {
        public LevelDefense() { }

        public string Name { get; set; }
        public int MaxCount { get; set; }
        public int MaxLevel { get; set; }

        public FDefense Defense { get; set; }

        /// <summary>
        /// Requires a name that FUtil.Valid accepts, MaxCount above 0, MaxLevel of 0 or more, and a
        /// resolved defense that itself passes Valid. MaxCount defaults to 0, so XML without it is
        /// rejected.
        /// </summary>
        public bool Valid()
        {
            return FUtil.Valid(Name) &&
                   MaxCount > 0 &&
                   MaxLevel >= 0 &&
                   Defense != null &&
                   Defense.Valid();
        }

        /// <summary>
        /// Resolves the defense through FApp.DefenseManager by Name. The lookup result is not
        /// checked here, so rejection is left to Valid.
        /// </summary>
        public static LevelDefense CreateFromXML(XmlElement root)
        {
            LevelDefense levelDef = new LevelDefense();

            levelDef.Name = root.GetAttrib("Name", string.Empty);
            FDefense def;
            if(!FApp.DefenseManager.GetDefense(levelDef.Name, out def))
            {}
            levelDef.Defense = def;
            levelDef.MaxCount = root.GetAttrib("MaxCount", 0);
            levelDef.MaxLevel = root.GetAttrib("MaxLevel", 0);
            return levelDef;
        }

    }
}
