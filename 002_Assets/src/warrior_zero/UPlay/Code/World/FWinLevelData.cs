/*
 * Describes one win level of a campaign level: card and AI settings, resource handicaps, the level
 * file, the FVP flag, the opponent, its win and loss loot tables and any story events.
 * CreateFromXml builds an instance from a WinLevel element. The owning FCampaignLevelBase then
 * keeps it as its FVP entry or appends it to its win-level list. Loot tables written as child
 * elements replace the names given by attributes.
 */
using System.Collections.Generic;
using System.Xml;

public class FWinLevelData
{
    public int CardLevel
    {
        get;
        set;
    }

    public bool RelativeToPlayer
    {
        get;
        set;
    }

    public float AIDifficulty
    {
        get;
        set;
    }

    public float P1ResourceHandicap
    {
        get;
        set;
    }

    public float P2ResourceHandicap
    {
        get;
        set;
    }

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

    public string Filename
    {
        get;
        set;
    }

    public bool IsFVP
    {
        get;
        set;
    }

    public string OpponentName
    {
        get;
        set;
    }

    /// <summary>
    /// Stays null unless at least one story event loads, so readers must allow null.
    /// </summary>
    public List<FStoryEvent> mStoryEvents;

    /// <summary>
    /// LoadXml always returns true, so this returns the loaded object.
    /// </summary>
    public static FWinLevelData CreateFromXml(XmlElement root, FCampaignLevel level)
    {
        FWinLevelData newLevelData = new FWinLevelData();
        bool success = newLevelData.LoadXml(root, level);
        if (!success)
        {
            return null;
        }

        return newLevelData;
    }

    /// <summary>
    /// Reads the attributes first. Both handicaps are -1 when absent, and the loot names are empty
    /// until a child element or attribute sets them.
    /// </summary>
    public bool LoadXml(XmlElement root, FCampaignLevel level)
    {
        CardLevel = root.GetAttrib("CardLevel", 1);
        RelativeToPlayer = root.GetAttrib("RelativeToPlayer", false);
        AIDifficulty = root.GetAttrib("AIDifficulty", 0f);
        P1ResourceHandicap = root.GetAttrib("P1ResourceHandicap", -1f);
        P2ResourceHandicap = root.GetAttrib("P2ResourceHandicap", -1f);
        WinLootTableName = root.GetAttrib("WinLootTableName", string.Empty);
        LossLootTableName = root.GetAttrib("LossLootTableName", string.Empty);
        Filename = root.GetAttrib("Filename", string.Empty);
        IsFVP = root.GetAttrib("FVP", false);
        OpponentName = root.GetAttrib("OpponentName", string.Empty);

        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            if (child.Name == "WinLootTable")
            {
                // The name index is the count of win levels the owner already holds plus one,
                // because this entry has not been added yet. For example, with AlternateKey "Keep"
                // and two entries stored, the table is named "Keep3WinLoot".
                int lootIndex = 0;
                if (level.WinLevelData != null)
                {
                    lootIndex = level.WinLevelData.Count;
                }

                ++lootIndex;
                WinLootTableName = FLootTableManager.LoadWinLootTable(child, level.AlternateKey + lootIndex + "WinLoot");
            }
            else if (child.Name == "LossLootTable")
            {
                // Uses the same index rule as the win table, so an entry's win and loss tables
                // share its number.
                int lootIndex = 0;
                if (level.WinLevelData != null)
                {
                    lootIndex = level.WinLevelData.Count;
                }

                ++lootIndex;
                LossLootTableName = FLootTableManager.LoadWinLootTable(child, level.AlternateKey + lootIndex + "LossLoot");
            }
            else if (child.Name == "StoryEvents")
            {
                // TutorialName and LevelName come from the StoryEvents element and are copied onto
                // every event inside it.
                XmlElement element = child as XmlElement;
                string tutorialName = string.Empty;
                string levelName = string.Empty;
                if (element != null)
                {
                    tutorialName = element.GetAttrib("TutorialName", string.Empty);
                    levelName = element.GetAttrib("LevelName", string.Empty);
                }

                foreach (XmlNode grandChild in child.ChildNodes)
                {
                    if (grandChild.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    XmlElement childElement = grandChild as XmlElement;
                    FStoryEvent storyEvent = new FStoryEvent();
                    // Only events whose own LoadXml succeeds are kept, and the list is created at
                    // the first such event.
                    if (storyEvent.LoadXml(childElement))
                    {
                        if (mStoryEvents == null)
                        {
                            mStoryEvents = new List<FStoryEvent>();
                        }

                        storyEvent.TutorialName = tutorialName;
                        storyEvent.LevelName = levelName;
                        mStoryEvents.Add(storyEvent);
                    }
                }
            }
        }

        return true;
    }
}
