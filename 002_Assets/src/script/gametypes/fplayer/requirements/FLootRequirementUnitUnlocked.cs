/*
 * Compares a unit's unlocked state in the player data against Unlocked, which defaults to true,
 * and requires a valid Unit attribute at load time. GetFailString resolves the unit's default item
 * type to get its visible name. When no such type exists, it falls back to the base message.
 */
using UnityEngine;
using System;
using System.Xml;

[Serializable]
public class FLootRequirementUnitUnlocked : FLootRequirement
{
    public bool Unlocked;
    public string UnitName;

    public override bool LoadXml(XmlElement root)
    {
        bool ret = base.LoadXml(root);
        if (ret == false)
            return false;

        Unlocked = root.GetAttrib("Unlocked", true);
        UnitName = root.GetAttrib("Unit", string.Empty);
        if (FUtil.Valid(UnitName) == false)
            return false;
        
        return true;
    }
    
    protected override EvaluateReturnCode EvaluateCore(FLootContext context)
    {
        // Reads the player data only, with no world or player checks, so it never returns NA.
        bool isUnlocked = context.PlayerData.IsUnitUnlocked(UnitName);

        if (isUnlocked == Unlocked)
            return EvaluateReturnCode.True;
        else
            return EvaluateReturnCode.False;
    }

    public override string GetFailString()
    {
        FItemType type = FApp.ItemTypeManager.GetDefaultType(UnitName);
        if (type == null)
            return base.GetFailString();
            
        return FLoc.Format("FailedRequirement.UnitUnlocked", type.VisibleName);
    }
}
