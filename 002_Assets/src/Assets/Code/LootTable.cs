/*
 * Loot rules, loot tables and the loot a player wins. Two requirements test a loot context:
 * whether a squad's faction matches, and which of three squad kinds is most numerous for a chosen
 * set of players. A named table hands XML loading and evaluation to a root FLootNodeAnd.
 * FMatchLootCollection tallies resources, recipes and cards parsed from dotted strings such as
 * "Resource.X" or "Card.Name.X", and can turn those tallies back into the same strings. The
 * manager keeps tables by name and applies won loot to player data. It also keeps chance-based
 * prefab replacements: they are added, rolled when a prefab is requested, pruned on floor changes
 * and cleared at game over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

[System.Serializable]
public class FLootRequirementFaction : FLootRequirement
{
    /// <summary>
    /// Compared by equality with the squad type's faction. Unrecognised attribute text loads as
    /// None, and None never counts as a match, so "Any" matches only squads whose own faction is
    /// Any.
    /// </summary>
    public FItemType.Factions Faction;
    /// <summary>
    /// The expected match outcome; false turns the requirement into "squad is not of this faction".
    /// </summary>
    public bool Result;

    public FLootRequirementFaction()
    {
    }

    /// <summary>
    /// Fails if the base attributes fail or the Faction attribute is missing or invalid. An unknown
    /// faction name does not fail; it loads as None. Result defaults to true.
    /// </summary>
    public override bool LoadXml(XmlElement root)
    {
        bool valid = base.LoadXml(root);
        if (!valid)
        {
            return false;
        }

        string factionName = root.GetAttrib("Faction", String.Empty);
        if(!factionName.Valid())
        {
            return false;
        }

        switch(factionName)
        {
            case("Water"):
                this.Faction = FItemType.Factions.Water;
                break;
            case("Fire"):
                this.Faction = FItemType.Factions.Fire;
                break;
            case("Earth"):
                this.Faction = FItemType.Factions.Earth;
                break;
            case("Any"):
                this.Faction = FItemType.Factions.Any;
                break;
            default:
                this.Faction = FItemType.Factions.None;
                break;
        }
        this.Result = root.GetAttrib("Result", true);
        return true;
    }

    /// <summary>
    /// Returns NA when there is no world or no squad in the context. Example: Faction Fire, Result
    /// false, Water squad: the match is false, which equals Result, so the answer is True.
    /// </summary>
    protected override FLootRequirement.EvaluateReturnCode EvaluateCore(FLootContext context)
    {
        FSquad squad = context.Squad;

        if(FApp.World == null)
        {
            return EvaluateReturnCode.NA;
        }

        if(squad == null)
        {
            return EvaluateReturnCode.NA;
        }

        bool p = false;

        // The None check keeps a squad with no faction from matching a requirement that also
        // loaded as None.
        if(squad.Type.Faction != FItemType.Factions.None && squad.Type.Faction == this.Faction)
        {
            p = true;
        }

        if(p == this.Result)
        {
            return EvaluateReturnCode.True;
        }
        return EvaluateReturnCode.False;
    }
}

//Dominant squad for cards
[System.Serializable]
public class FLootRequirementDominantSquad : FLootRequirement
{
    public string ItemType;

    public FLootRequirementDominantSquad()
    {
    }

    public override bool LoadXml(XmlElement root)
    {
        bool valid = base.LoadXml(root);
        if(!valid)
        {
            return false;
        }

        // Compared only with the literals "ArcherSquad", "BruteSquad" and "SwordsmanSquad"; any
        // other value, including the empty string from a missing attribute, never evaluates True.
        this.ItemType = root.GetAttribute("Item");
        return true;
    }

    /// <summary>
    /// Sums the active squad counts of the three kinds over the chosen players. It picks the
    /// dominant kind and returns True only when ItemType names it.
    /// </summary>
    protected override FLootRequirement.EvaluateReturnCode EvaluateCore(FLootContext context)
    {
        FPlayer player = context.Player;

        if(FApp.World == null)
        {
            return EvaluateReturnCode.NA;
        }

        if(player == null)
        {
            return EvaluateReturnCode.NA;
        }

        int sword = 0;
        int archer = 0;
        int brute = 0;

        // Target choice goes in this order: an alliance relation first, then a player name, and
        // otherwise the context player itself. With a relation, every player index whose alliance
        // to the context player equals it is summed, and null players are skipped.
        if(this.TargetPlayerRelation != FPlayerStatus.PlayerAlliance.None)
        {
            for(int p = 0; p < FApp.World.NumberPlayers; p++)
            {
                if(player.GetAlliance(p) == this.TargetPlayerRelation)
                {
                    FPlayer player2 = FApp.World.GetPlayer(p);
                    if(player2 != null)
                    {
                        sword += player2.GetAbstractItemActiveCount("SwordsmanSquad");
                        archer += player2.GetAbstractItemActiveCount("ArcherSquad");
                        brute += player2.GetAbstractItemActiveCount("BruteSquad");
                    }
                }
            }
        }
        else if(this.TargetPlayerName.Valid())
        {
            // An unknown named player gives NA rather than False, unlike the relation branch,
            // which simply skips missing players.
            FPlayer player2 = FApp.World.GetPlayer(this.TargetPlayerName);
            if(player2 == null)
            {
                return EvaluateReturnCode.NA;
            }
            sword += player2.GetAbstractItemActiveCount("SwordsmanSquad");
            archer += player2.GetAbstractItemActiveCount("ArcherSquad");
            brute += player2.GetAbstractItemActiveCount("BruteSquad");
        }
        else
        {
            sword += player.GetAbstractItemActiveCount("SwordsmanSquad");
            archer += player.GetAbstractItemActiveCount("ArcherSquad");
            brute += player.GetAbstractItemActiveCount("BruteSquad");
        }

        bool p2 = false;

        // Ties go to archer first, then brute; swordsman wins only when strictly largest. Example:
        // sword 3, archer 3, brute 1 gives archer, and all zero also gives archer.
        if(archer >= sword && archer >= brute)
        {
            p2 = this.ItemType == "ArcherSquad";
        }
        else if(brute >= sword && brute >= archer)
        {
            p2 = this.ItemType == "BruteSquad";
        }
        else
        {
            p2 = this.ItemType == "SwordsmanSquad";
        }

        if(!p2)
        {
            return EvaluateReturnCode.False;
        }
        return EvaluateReturnCode.True;
    }
}

[System.Serializable]
public class FLootTable
{
    public string Name;
    /// <summary>
    /// Created with the table, so LoadXml fills an existing root from the same element that holds
    /// the Name attribute.
    /// </summary>
    public FLootNode Root = new FLootNodeAnd();

    public FLootTable()
    {
    }

    /// <summary>
    /// Each overload differs only in the element type of the caller's result list, which Root fills
    /// using the given context and random source.
    /// </summary>
    public void Evaluate(FLootContext context, List<GameObject> resultPrefabs, FRandom random)
    {
        this.Root.Evaluate(context, resultPrefabs, random);
    }

    public void Evaluate(FLootContext context, List<FItemType> resultItems, FRandom random)
    {
        this.Root.Evaluate(context, resultItems, random);
    }

    public void Evaluate(FLootContext context, List<FCard> resultItems, FRandom random)
    {
        this.Root.Evaluate(context, resultItems, random);
    }

    public void Evaluate(FLootContext context, List<string> resultItems, FRandom random)
    {
        this.Root.Evaluate(context, resultItems, random);
    }

    /// <summary>
    /// Success depends only on Root; a table with no Name can still load as valid, and the manager
    /// then skips it.
    /// </summary>
    public bool LoadXml(XmlElement xmlRoot)
    {
        this.Name = xmlRoot.GetAttribute("Name");

        return this.Root.LoadXml(xmlRoot);
    }
}

public class FLootReplacement
{
    public GameObject OldPrefab;
    public GameObject NewPrefab;
    /// <summary>
    /// Compared with a draw between 0 and 1 using &lt;=, so a Chance of 1 or more always replaces.
    /// </summary>
    public float Chance = 1f;
    /// <summary>
    /// Negative means FloorChange never removes this entry; otherwise it is removed once the new
    /// floor ID reaches this value.
    /// </summary>
    public int StopAfterFloorID = -1;

    public FLootReplacement()
    {
    }

    /// <summary>
    /// Draws from the world's shared random, so FApp.World must exist and each call advances that
    /// sequence.
    /// </summary>
    public bool ShouldReplace()
    {
        float random = FApp.World.Random.RangeFloat(0f, 1f);
        if(random <= this.Chance)
        {
            return true;
        }
        return false;
    }
}

public class FMatchLootCollection
{
    /// <summary>
    /// Counts keyed by resource name; recipes below work the same way, and cards are keyed by the
    /// card object.
    /// </summary>
    public Dictionary<string, int> resources;
    public Dictionary<string, int> recipes;
    public Dictionary<FCard, int> cards;

    public FMatchLootCollection()
    {
        this.resources = new Dictionary<string, int>();
        this.recipes = new Dictionary<string, int>();
        this.cards = new Dictionary<FCard, int>();
    }

    /// <summary>
    /// The passed dictionaries are kept by reference, so later additions change the caller's
    /// dictionaries too. Null arguments are replaced with empty ones so the Add methods never meet
    /// null.
    /// </summary>
    public FMatchLootCollection(Dictionary<string, int> theResources, Dictionary<string, int> theRecipes, Dictionary<FCard, int> theCards)
    {
        this.resources = theResources;
        this.recipes = theRecipes;
        this.cards = theCards;
        if(this.resources == null)
        {
            this.resources = new Dictionary<string, int>();
        }
        if(this.recipes == null)
        {
            this.recipes = new Dictionary<string, int>();
        }
        if(this.cards == null)
        {
            this.cards = new Dictionary<FCard, int>();
        }
    }

    /// <summary>
    /// Each entry counts once; repeated strings add up through AddLootItem.
    /// </summary>
    public void AddLootList(List<string> loot)
    {
        for(int p = 0; p < loot.Count; p++)
        {
            this.AddLootItem(loot[p], 1);
        }
    }

    public void AddLootDictionary(Dictionary<string, int> dict)
    {
        foreach(KeyValuePair<string, int> keyValuePair in dict)
        {
            this.AddLootItem(keyValuePair.Key, keyValuePair.Value);
        }
    }

    /// <summary>
    /// Adds the other collection's counts into this one and leaves the other collection unchanged.
    /// </summary>
    public void AddMatchLootCollection(FMatchLootCollection loot)
    {
        foreach(KeyValuePair<string, int> resource in loot.resources)
        {
            this.AddResource(resource.Key, resource.Value);
        }
        foreach(KeyValuePair<string, int> recipe in loot.recipes)
        {
            this.AddRecipe(recipe.Key, recipe.Value);
        }
        foreach(KeyValuePair<FCard, int> card in loot.cards)
        {
            this.AddCard(card.Key, card.Value);
        }
    }

    //value will try to split by ".", 
    //the first arg should be the type of loot , "Card", "Resource", "Recipe"
    //However if first arg is a card, the second arg can be "Name", or "Rarity" follwing_by the name or rarity of the card to add to the loot
    public void AddLootItem(string loot, int amount = 1)
    {
        // "Resource.X" and "Recipe.X" need exactly two parts, so a name containing a dot is
        // dropped. "Card.Name.X" looks the card up by name. "Card.Rarity.R" or
        // "Card.Rarity.R.Civ.C" draws one random card of that rarity, from civ C when given or a
        // null civ otherwise. The whole amount goes to that single drawn card. Unknown prefixes,
        // names, rarities or empty results are ignored without error.
        string[] parts = loot.Split('.');
        if(parts.Length > 0)
        {
            if(parts[0] == "Resource")
            {
                if(parts.Length == 2)
                {
                    this.AddResource(parts[1], amount);
                }
            }
            else if(parts[0] == "Recipe")
            {
                if(parts.Length == 2)
                {
                    this.AddRecipe(parts[1], amount);
                }
            }
            else if(parts[0] == "Card" && parts.Length >= 3)
            {
                if(parts[1] == "Name")
                {
                    FCard card = FApp.CardManager.GetCard(parts[2]);
                    if(card != null)
                    {
                        this.AddCard(card, amount);
                    }
                }
                else if(parts[1] == "Rarity" && parts[2].Valid())
                {
                    FCiv civ = null;
                    if(parts.Length > 4 && parts[3] == "Civ")
                    {
                        civ = FApp.CivManager.GetCiv(parts[4]);
                    }
                    FCard.RarityTypes rarity =  FCard.RarityTypes.Unknown;
                    if(FUtil.EnumTryParse<FCard.RarityTypes>(parts[2], ref rarity))
                    {
                        FCard card = FApp.CardManager.GetRandomCard(civ, rarity);
                        if(card != null)
                        {
                            AddCard(card, amount);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds to an existing count or inserts a new one; amounts are not checked, so a negative
    /// amount lowers the count.
    /// </summary>
    public void AddResource(string resourceType, int amount = 1)
    {
        if(resources.ContainsKey(resourceType))
        {
            this.resources[resourceType] += amount;
        }
        else
        {
            this.resources.Add(resourceType, amount);
        }
    }

    public void AddRecipe(string recipeName, int amount = 1)
    {
        if(recipes.ContainsKey(recipeName))
        {
            this.recipes[recipeName] += amount;
        }
        else
        {
            this.recipes.Add(recipeName, amount);
        }
    }

    public void AddCard(FCard card, int amount = 1)
    {
        if(this.cards.ContainsKey(card))
        {
            this.cards[card] += amount;
        }
        else
        {
            this.cards.Add(card, amount);
        }
    }

    //Using Passable key value pair in place of dictionary
    public void FromPassableList(List<KeyValuePair<string,int>> list)
    {
        // Clears first, so a null list leaves the collection empty. Cards come back through the
        // "Card.Name." form, which ToPassableList writes.
        resources.Clear();
        recipes.Clear();
        cards.Clear();
        if(list == null)
        {
            return;
        }

        for(int i = 0; i < list.Count; i++)
        {
            KeyValuePair<string,int> val = list[i];
            this.AddLootItem(val.Key, val.Value);
        }
    }
    //Using Passable key value pair in place of dictionary
    public List<KeyValuePair<string,int>> ToPassableList()
    {
        // The prefixes match what AddLootItem parses, so FromPassableList can rebuild this
        // collection from the result.
        List<KeyValuePair<string,int>> list = new List<KeyValuePair<string, int>>();
        if(resources != null)
        {
            foreach(KeyValuePair<string,int> pair in this.resources)
            {
                list.Add(new KeyValuePair<string, int>("Resource." + pair.Key, pair.Value));
            }
        }

        if(recipes != null)
        {
            foreach(KeyValuePair<string, int> pair in this.recipes)
            {
                list.Add(new KeyValuePair<string, int>("Recipe." + pair.Key, pair.Value));
            }
        }
        if(cards != null)
        {
            foreach(KeyValuePair<FCard, int> pair in this.cards)
            {
                list.Add(new KeyValuePair<string, int>("Card.Name." + pair.Key.Name, pair.Value));
            }
        }
        return list;
    }

    //Returns a dictionary with annotations for how to sort it...
    public Dictionary<string, int> ToDictionary()
    {
        // Uses the same keys as ToPassableList. Because Dictionary.Add throws on a repeated key,
        // two distinct cards that share a Name would throw here.
        Dictionary<string, int> dictionary = new Dictionary<string, int>();
        if(resources != null)
        {
            foreach(KeyValuePair<string, int> pair in this.resources)
            {
                dictionary.Add("Resource." + pair.Key, pair.Value);
            }
        }

        if(recipes != null)
        {
            foreach(KeyValuePair<string, int> pair in this.recipes)
            {
                dictionary.Add("Recipe." + pair.Key, pair.Value);
            }
        }
        if(cards != null)
        {
            foreach(KeyValuePair<FCard, int> pair in this.cards)
            {
                dictionary.Add("Card.Name." + pair.Key.Name, pair.Value);
            }
        }
        return dictionary;
    }

    public string GetFirstRecipeName()
    {
        string recipeName = String.Empty;
        if(this.recipes != null && recipes.Count > 0)
        {
            // Returns an empty string when there are no recipes. "First" is whatever the
            // dictionary enumerates first.
            recipeName = this.recipes.Keys.ElementAt(0);
        }
        return recipeName;
    }
}

public class FLootTableManager
{
    /// <summary>
    /// Keyed by table name; the first table loaded under a name is kept.
    /// </summary>
    public Dictionary<string, FLootTable> LootTables = new Dictionary<string, FLootTable>();

    /// <summary>
    /// Card name to count, filled by ApplyWinLoot. Only LoopThroughLoot clears it, so direct calls
    /// to ApplyWinLoot add to the earlier data.
    /// </summary>
    public Dictionary<string, int> LastWonCardData = new Dictionary<string, int>();

    /// <summary>
    /// One list per original prefab; GetReplacement tries the newest entry first.
    /// </summary>
    protected Dictionary<GameObject, List<FLootReplacement>> mLootReplacements = new Dictionary<GameObject, List<FLootReplacement>>();

    public FLootTableManager()
    {
    }
    
    /// <summary>
    /// A missing asset gives an empty manager rather than null, and the load result is discarded.
    /// </summary>
    public static FLootTableManager CreateFromXmlFile(string filename)
    {
        FLootTableManager manager = new FLootTableManager();
        XmlElement xmlRoot = FUtil.LoadXmlAsset(filename);
        if(xmlRoot != null)
        {
            manager.LoadXml(xmlRoot);
        }
        return manager;
    }

    public bool LoadXml(XmlElement root)
    {
        // Stays true unless some child table fails to load; tables skipped for a missing or
        // duplicate name do not change it.
        bool error = true;
        foreach(XmlNode node in root.ChildNodes)
        {
            if(node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            FLootTable lootTable = new FLootTable();
            bool valid = lootTable.LoadXml(node as XmlElement);
            if(valid)
            {
                if(!lootTable.Name.Valid())
                {
                    continue;
                }
                if(LootTables.ContainsKey(lootTable.Name))
                {
                    continue;
                }
                else
                {
                    LootTables.Add(lootTable.Name, lootTable);
                }
            }
            else
            {
                error = false;
            }
        }

        return error;
    }

    public FLootTable GetLootTable(string name)
    {
        FLootTable lootTable = null;
        // Returns null for an unknown name.
        if(this.LootTables.TryGetValue(name, out lootTable))
        {
            return lootTable;
        }
        return null;
    }

    /// <summary>
    /// Returns the name the caller should use for this table, or null if loading fails. A named
    /// table returns its own name; if that name is already registered, the existing table is kept
    /// and the new one discarded. An unnamed table takes nameToUse. Example: no Name and nameToUse
    /// "W" registers it as "W", or keeps an existing "W"; either way it returns "W". It registers
    /// through FApp.LootTableManager, not through an instance.
    /// </summary>
    public static string LoadWinLootTable(XmlNode child, string nameToUse)
    {
        string lootTableName = null;

        FLootTable lootTable = new FLootTable();
        bool valid = lootTable.LoadXml(child as XmlElement);
        if(valid)
        {
            bool replace = false;
            if(!lootTable.Name.Valid())
            {
                lootTable.Name = nameToUse;
                replace = true;
            }
            else
            {
                lootTableName = lootTable.Name;
            }

            if(FApp.LootTableManager.GetLootTable(lootTable.Name) != null)
            {
                if(replace)
                {
                    lootTableName = lootTable.Name;
                }
            }
            else
            {
                if(FApp.LootTableManager.AddLootTable(lootTable))
                {
                    if(replace)
                    {
                        lootTableName = lootTable.Name;
                    }
                }
            }
        }

        return lootTableName;
    }

    /// <summary>
    /// Appends, so one prefab can have several replacements, each with its own chance and floor
    /// limit.
    /// </summary>
    public void AddLootReplacement(GameObject oldPrefab, GameObject newPrefab, float chance = 1f, int stopAfterFloorID = -1)
    {
        FLootReplacement repl = new FLootReplacement();
        repl.OldPrefab = oldPrefab;
        repl.NewPrefab = newPrefab;
        repl.Chance = chance;
        repl.StopAfterFloorID = stopAfterFloorID;
        List<FLootReplacement> replacements =  null;
        if(!this.mLootReplacements.TryGetValue(oldPrefab, out replacements) || replacements == null)
        {
            replacements = new List<FLootReplacement>();
            mLootReplacements[oldPrefab] = replacements;
        }
        replacements.Add(repl);
    }

    public GameObject GetReplacement(GameObject prefab)
    {
        List<FLootReplacement> replacements =  null;
        if(!mLootReplacements.TryGetValue(prefab, out replacements) || replacements == null)
        {
            return prefab;
        }

        // Walks from newest to oldest and returns the first entry whose roll passes. Example: two
        // entries with chance 0.5 each give 50% newest, 25% older and 25% the original prefab.
        for(int i = replacements.Count - 1; i >= 0; i--)
        {
            FLootReplacement repl = replacements[i];
            if(repl.ShouldReplace())
            {
                return repl.NewPrefab;
            }
        }
        return prefab;
    }

    /// <summary>
    /// Walking backwards keeps indices valid after RemoveAt. Only the lists are changed, not the
    /// dictionary being enumerated. Example: an entry with StopAfterFloorID 3 survives
    /// FloorChange(2) and is removed by FloorChange(3). Emptied lists stay in the dictionary and
    /// simply yield the original prefab.
    /// </summary>
    public void FloorChange(int newFloorID)
    {
        foreach(KeyValuePair<GameObject, List<FLootReplacement>> pair in mLootReplacements)
        {
            List<FLootReplacement> replacements = pair.Value;
            if(replacements == null)
            {
                continue;
            }

            for(int i = replacements.Count - 1;i >= 0; i--)
            {
                if(replacements[i].StopAfterFloorID < 0)
                {
                    continue;
                }

                if(newFloorID >= replacements[i].StopAfterFloorID)
                {
                    replacements.RemoveAt(i);
                }
            }
        }
    }

    public void GameOver()
    {
        this.mLootReplacements.Clear();
    }

    /// <summary>
    /// Returns false and leaves the existing table in place when the name is taken.
    /// </summary>
    public bool AddLootTable(FLootTable lootTable)
    {
        if(this.LootTables.ContainsKey(lootTable.Name))
        {
            return false;
        }
        this.LootTables.Add(lootTable.Name, lootTable);
        return true;
    }

    //Helper methods
    public void LoopThroughLoot(List<string> winLoot, FPlayer player, FMatchLootCollection matchLoot, bool fromStartup = false)
    {
        this.LoopThroughLoot(winLoot, new FLootContext(player), matchLoot, fromStartup);
    }

    public void LoopThroughLoot(List<string> winLoot, FLootContext context, FMatchLootCollection matchLoot, bool fromStartup = false)
    {
        string debugLoot = "============    Win Loot  =================\n";
        LastWonCardData.Clear();

        // Empties the caller's list. Equal strings are merged into one call with a count; for
        // example, two "Recipe.A" entries and one "Card.Name.X" become AddLootItem("Recipe.A", 2)
        // and AddLootItem("Card.Name.X", 1). Merging means repeated "Card.Rarity" strings draw one
        // card with a larger amount, not several cards. Null entries are dropped.
        while(winLoot.Count > 0)
        {
            if(winLoot[0] == null)
            {
                winLoot.RemoveAt(0);
                continue;
            }

            int amount = 1;
            for(int i = 1; i < winLoot.Count; i++)
            {
                if(winLoot[i] == winLoot[0])
                {
                    amount++;
                    winLoot.RemoveAt(i);
                    i--;
                }
            }
            debugLoot += "> " + winLoot[0] + " <  amount = " + amount + "\n";
            matchLoot.AddLootItem(winLoot[0], amount);
            winLoot.RemoveAt(0);
        }

        // Applies the whole collection, including anything it held before this call.
        this.ApplyWinLoot(context, matchLoot);
    }

    public void ApplyWinLoot( FLootContext context, FMatchLootCollection matchLoot)
    {
        // context.PlayerData must be set. Card totals in LastWonCardData are keyed by card name,
        // so different cards with one name add together.
        FPlayerData playerData = context.PlayerData;
        playerData.ApplyMatchLoot(matchLoot);

        if(matchLoot.cards != null)
        {
            foreach(KeyValuePair<FCard, int> card in matchLoot.cards)
            {
                if(this.LastWonCardData.ContainsKey(card.Key.Name))
                {
                    this.LastWonCardData[card.Key.Name] += card.Value;
                }
                else
                {
                    this.LastWonCardData.Add(card.Key.Name, card.Value);
                }
            }
        }
    }
}
