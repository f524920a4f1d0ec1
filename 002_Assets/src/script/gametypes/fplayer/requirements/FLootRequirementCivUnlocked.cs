/*
 * Passes when the unlocked state the player data reports for the named civ equals Unlocked, which
 * defaults to true. Setting Unlocked to false turns this into a check that the civ is still
 * locked. LoadXml fails when Civ is absent or not valid.
 */
using UnityEngine;
using System;
using System.Xml;

[Serializable]
public class FLootRequirementCivUnlocked : FLootRequirement
{
    public bool Unlocked;
    public string CivName;

    public override bool LoadXml(XmlElement root)
    {
        bool ret = base.LoadXml(root);
        if (ret == false)
            return false;

        Unlocked = root.GetAttrib("Unlocked", true);
        CivName = root.GetAttrib("Civ", string.Empty);
        if (FUtil.Valid(CivName) == false)
            return false;
        
        return true;
    }
    
    protected override EvaluateReturnCode EvaluateCore(FLootContext context)
    {
        bool isUnlocked = context.PlayerData.IsCivUnlocked(CivName);

        if (isUnlocked == Unlocked)
            return EvaluateReturnCode.True;
        else
            return EvaluateReturnCode.False;
    }
}
