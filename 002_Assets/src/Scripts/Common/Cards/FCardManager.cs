/*
 * Loads card definitions from an XML asset into a dictionary keyed by card name, together with
 * shared defaults (mana cost and a fallback level map), and answers lookups over those cards. The
 * lookups search by card name, by the name of a card's item type, by abstract item type with an
 * optional civ filter, and at random by civ and rarity. RollCards evaluates a loot table, merges
 * repeated cards into one entry with a count and unlocks them for human players. Several methods
 * reach into FApp's item type, civ and player data managers, so those must be set up before they
 * are called.
 */
using System.Xml;
using System.Collections.Generic;
using UnityEngine;
using ValviLix;

public class FCardManager
{
    /// <summary>
    /// Keyed by each FCard's Name as it was read from XML; Dictionary.Add throws on a repeated
    /// name, so a file with two cards of the same name stops loading at the second one.
    /// </summary>
    protected Dictionary<string, FCard> mCards = new Dictionary<string, FCard>();  // F Card objects contain all the cross-session data
    /// <summary>
    /// ReadDefaultData fills this from a Levels element inside DefaultData.
    /// </summary>
    public List<FCardLevel> DefaultCardLevels = new List<FCardLevel>();              // Default level map for cards that don't load a level map (used by debug funcs)

    // General
    public static int DefaultManaCost = 1;

    //-----------------------------------------------------------

    #region Members

    //-----------------------------------------------------------

    public Dictionary<string, FCard> Cards
    {
        // Hands out the live dictionary, so callers that change it change the manager's card set.
        get { return mCards; }
    }

    #endregion

    //=============================================================

    #region Functions

    public static FCardManager CreateFromXmlFile(string filename)
    {
        // Returns null if the asset cannot be read or LoadXml fails; LoadXml as written returns
        // true, so in practice only a missing or unreadable asset gives null.
        FCardManager ret = new FCardManager();

        XmlElement root = FUtil.LoadXmlAsset(filename);
        if (root == null)
        {
            return null;
        }

        bool success = ret.LoadXml(root);
        if (!success)
        {
            return null;
        }

        return ret;
    }

    /// <summary>
    /// Walks the root's element children: each Card element becomes an FCard and each DefaultData
    /// element updates the shared defaults; elements with other names are ignored.
    /// </summary>
    public bool LoadXml(XmlElement root)
    {
        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            if (child.Name == "Card")
            {
                FCard card = new FCard();
                // The card gets this manager so it can load its own data against it; a card that
                // fails to load is dropped without failing the whole file.
                bool success = card.LoadXml(this, child as XmlElement);
                if (success)
                {
                    mCards.Add(card.Name, card);
                }
            }
            else if (child.Name == "DefaultData")
            {
                XmlElement defaultRoot = child as XmlElement;
                if (defaultRoot != null)
                {
                    ReadDefaultData(defaultRoot);
                }
            }
        }

        return true;
    }

    protected void ReadDefaultData(XmlElement root)
    {
        // DefaultManaCost is static, so reading it here changes it for every manager; the current
        // value is the fallback, so a DefaultData without the attribute keeps whatever value was
        // set before.
        DefaultManaCost = root.GetAttrib("DefaultManaCost", DefaultManaCost);

        // Children
        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            if (child.Name == "Levels")
            {
                // Levels are appended to DefaultCardLevels, so several Levels elements add up
                // rather than replace each other.
                FCard.LoadCardLevels(this, child as XmlElement, DefaultCardLevels);
            }
        }
    }

    public FCard GetCard(string name)
    {
        // Dictionary.TryGetValue throws on a null key, so null is handled here and gives null like
        // an unknown name.
        if (name == null)
        {
            return null;
        }

        FCard c;
        if (mCards.TryGetValue(name, out c) == false)
        {
            return null;
        }

        return c;
    }

    /// <summary>
    /// Linear scan that returns the first card whose item type name matches; dictionary order is
    /// not defined, so if several cards share an item type, which one comes back is not fixed.
    /// </summary>
    public FCard FindCard(string unitName)
    {
        if (!FUtil.Valid(unitName))
        {
            return null;
        }
        foreach (KeyValuePair<string, FCard> pair in Cards)
        {
            FCard card = pair.Value;
            if (card == null || card.ItemType == null)
            {
                continue;
            }
            if (card.ItemType.Name == unitName)
            {
                return card;
            }
        }
        return null;
    }

    public List<FCard> GetCardsOfItemType(string itemTypeName, string civName=null)
    {
        // Returns null when the name is empty or no item types match, but an empty list when types
        // exist and no card fits.
        if (!FUtil.Valid(itemTypeName))
        {
            return null;
        }

        // Gathers every item type under the given abstract type, so one call can return cards of
        // several concrete types.
        List<FItemType> itemTypes = FApp.ItemTypeManager.GetItemTypesWithAbstractType(itemTypeName);
        if (itemTypes == null || itemTypes.Count <= 0)
        {
            return null;
        }

        // A civ name that does not resolve leaves civ null, and then no civ filter is applied.
        FCiv civ = null;
        if (FUtil.Valid(civName))
        {
            civ = FApp.CivManager.GetCiv(civName);
        }

        List<FCard> results = new List<FCard>();
        foreach (KeyValuePair<string, FCard> pair in Cards)
        {
            FCard card = pair.Value as FCard;
            if (card == null || card.ItemType == null)
            {
                continue;
            }
            // FCiv.IsValidCard returns true for a civ with no card list, so such a civ filters
            // nothing out.
            if (civ != null)
            {
                if (!civ.IsValidCard(card.Name))
                {
                    continue;
                }
            }
            if (itemTypes.Contains(card.ItemType))
            {
                results.Add(card);
            }
        }
        return results;
    }

    /// <summary>
    /// Builds the candidate list first and then picks one entry with FRandom.Generic; returns null
    /// when no card fits the civ and rarity filters.
    /// </summary>
    public FCard GetRandomCard(FCiv civ, FCard.RarityTypes rarity=FCard.RarityTypes.Any)
    {
        List<FCard> choices = new List<FCard>();

        foreach (KeyValuePair<string, FCard> pair in mCards)
        {
            if (civ != null)
            {
                if (!civ.IsValidCard(pair.Value))
                {
                    continue;
                }
            }

            // Any matches every card regardless of its own rarity; otherwise the card's Rarity
            // must equal the requested one.
            if (rarity == FCard.RarityTypes.Any)
            {
                choices.Add(pair.Value);
                continue;
            }

            if (rarity == pair.Value.Rarity)
            {
                choices.Add(pair.Value);
                continue;
            }
        }

        if (choices.Count > 0)
        {
            int index = FRandom.Generic.RangeIntExclusive(0, choices.Count);
            return choices[index];
        }

        return null;
    }

    public void PrintCardLevels(string title, Dictionary<string, int> cardLevels)
    {
        string txt = title + "\n";
        txt += "-------------------------\n";

        // Each key must name a loaded card, because the result of GetCard is used without a null
        // check. Each line shows the stored XP and the level the card computes from it.
        if (cardLevels == null)
        {
            txt += "no card levels defined\n";
        }
        else
        {
            foreach (KeyValuePair<string, int> pair in cardLevels)
            {
                FCard c = FApp.CardManager.GetCard(pair.Key);
                int level = c.GetLevelForXP(pair.Value);

                txt += "   '" + pair.Key + "'  xp = " + pair.Value + "  level = " + level.ToString() + "\n";
            }
        }
    }

    #region Unlocking and Selling

    /// <summary>
    /// True as soon as one card is both unlocked and still flagged new for the player; locked cards
    /// are never counted.
    /// </summary>
    public bool AnyNewCards()
    {
        foreach (KeyValuePair<string, FCard> pair in mCards)
        {
            if (FApp.PlayerData.IsCardUnlocked(pair.Key))
            {
                if (FApp.PlayerData.IsCardNew(pair.Key))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns null only when there is no loot table; otherwise a list with each rolled card once,
    /// in the order of its first appearance.
    /// </summary>
    public List<FCard> RollCards(FPlayer player, FPlayerData playerData, FLootTable loot, FRandom random = null)
    {
        if (loot == null)
        {
            return null;
        }

        List<FCard> things = new List<FCard>();
        List<FCard> results = new List<FCard>();

        // Triggers come from the world when there is one; the random source is the passed instance
        // first, then the world's Random, then FRandom.Generic.
        FLootContext context = new FLootContext();
        context.Player = player;
        if (FApp.World != null)
        {
            context.Triggers = FApp.World.Triggers;
            if (random == null)
            {
                random = FApp.World.Random;     // Use world Random only if no instance is already passed
            }
        }
        if (random == null)
        {
            random = FRandom.Generic;
        }

        // Fills things with the rolled cards, which may hold nulls and repeats.
        loot.Evaluate(context, things, random);

        int numCards = 0;
        // Takes the first entry each round and folds every later copy into it. Example: [A, B, A,
        // null, A] gives A with count 3 and leaves [B, null]; B is handled next with count 1, and
        // the null is dropped.
        while (things.Count > 0)
        {
            if (things[0] == null)
            {
                things.RemoveAt(0);
                continue;
            }

            // Count the number of that type
            int num = 1;
            for (int i = 1; i < things.Count; i++)
            {
                // Copies are found with the == operator on the card objects.
                if (things[i] == things[0])
                {
                    ++num;
                    things.RemoveAt(i);
                    // Stepping back after RemoveAt keeps the loop from skipping the element that
                    // moved into slot i.
                    i--;
                }
            }

            // Add to results
            if (player.IsHuman)
            {
                // Only human players get the unlock, but every player's rolled cards still go into
                // the results.
                things[0].Unlock(player, playerData, num);
            }

            results.Add(things[0]);

            things.RemoveAt(0);

            ++numCards;
        }

        return results;

    }

    #endregion

    #endregion
}
