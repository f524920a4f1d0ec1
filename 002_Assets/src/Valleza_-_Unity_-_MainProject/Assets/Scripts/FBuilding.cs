/*
 * Two XML-loaded data records: a level-up dialogue entry with icon, text and stat and recipe
 * flags, and a building work order with cost, work time, icon and a loot table found by name
 * through FApp.LootTableManager.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Xml;
using Valleza.KnowledgeBase;

public class FLevelUpDialogueEntry {
    protected string mIcon;
    protected bool mIsStat = false;
    protected bool mIsRecipe = false;
    protected string mText = string.Empty;

    public string Icon {
        get {
            // Appends ".png" unless the name already ends with it, so "Gold" reads "Gold.png".
            if(!mIcon.EndsWith(".png")) {
                return mIcon+".png";
            }else {
                return mIcon;
            }
        }
        set {
            mIcon = value;
        }
    }
    public string Text { get { return mText; } set { mText = value; } }

    public bool IsStat { get { return mIsStat; } }
    public bool IsRecipe { get { return mIsRecipe; } }

    /// <summary>
    /// Returns false only for a null root; missing attributes become empty strings and false flags.
    /// </summary>
    public bool LoadXml(XmlElement root) {
        if(root == null) {
            return false;
        }

        mIcon = root.GetAttrib("Icon",string.Empty);
        mText = root.GetAttrib("Text",string.Empty);
        mIsStat = root.GetAttrib("Stat",false);
        mIsRecipe = root.GetAttrib("Recipe",false);

        return true;
    }
}

public class FBuildingWorkOrder {
    protected string mIcon;
    public string Name { get; set; }
    /// <summary>
    /// Localization keys are built from Name, e.g. Name "Mine" looks up
    /// "WorkOrder.Mine.DisplayName".
    /// </summary>
    public string DisplayName { get { return FLoc.GetString("WorkOrder."+Name+".DisplayName",false); } }
    public string Description { get { return FLoc.GetString("WorkOrder."+Name+".Description",false); } }
    public int Cost { get; set; }
    public int WorkTime { get; set; }
    public string Icon {
        get {
            // Checks Contains rather than EndsWith, so a name with ".png" anywhere is returned
            // unchanged.
            if(!mIcon.Contains(".png")) {
                return mIcon+".png";
            } else {
                return mIcon;
            }
        }
        set {
            mIcon = value;
        }
    }
    public string LootTable { get; set; }

    /// <summary>
    /// Returns false, leaving table null, when the manager has no table under LootTable.
    /// </summary>
    public bool GetLootTable(out FLootTable table) {
        table = FApp.LootTableManager.GetLootTable(LootTable);
        return table != null;
    }

    public static FBuildingWorkOrder CreateFromXML(XmlElement root) {
        // Missing attributes give cost and work time 0, the icon "GoldMinePortrait" (read back as
        // "GoldMinePortrait.png") and empty name and loot table; WorkTime comes from the
        // WorkTimeInSeconds attribute.
        return new FBuildingWorkOrder {
            Name = root.GetAttrib("Name",string.Empty),
            Cost = root.GetAttrib("Cost",0),
            WorkTime = root.GetAttrib("WorkTimeInSeconds",0),
            Icon = root.GetAttrib("Icon","GoldMinePortrait"),
            LootTable = root.GetAttrib("LootTable",string.Empty),
        };
    }
}
