/*
 * Compares a campaign level's unlocked state in the player data against Unlocked, which defaults
 * to true. A valid level name is required at load time. The fail message uses the level's full
 * visible name with no map subtype, while the owned check uses the short name.
 */
using UnityEngine;
using System;
using System.Xml;

[Serializable]
public class FLootRequirementLevelUnlocked : FLootRequirement
{
    public bool Unlocked;
    public string LevelName;

    public override bool LoadXml(XmlElement root)
    {
        bool ret = base.LoadXml(root);
        if (ret == false)
            return false;

        Unlocked = root.GetAttrib("Unlocked", true);
        LevelName = root.GetAttrib("Level", string.Empty);
        if (FUtil.Valid(LevelName) == false)
            return false;
        
        return true;
    }
    
    protected override EvaluateReturnCode EvaluateCore(FLootContext context)
    {
        bool isUnlocked = context.PlayerData.IsLevelUnlocked(LevelName);

        if (isUnlocked == Unlocked)
            return EvaluateReturnCode.True;
        else
            return EvaluateReturnCode.False;
    }

    public override string GetFailString()
    {
        FCampaignLevel level = FApp.CampaignManager.GetLevel(LevelName);
        // If the campaign manager does not know the level, the base class message is used.
        if (level == null)
            return base.GetFailString();
            
        return FLoc.Format("FailedRequirement.LevelUnlocked", new object[] { level.VisibleName(FWorld.MapSubtype.None) });
    }
}
