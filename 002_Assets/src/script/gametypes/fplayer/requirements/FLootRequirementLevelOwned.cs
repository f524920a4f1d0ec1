/*
 * Checks whether a campaign level is owned or occupied according to the player data, and returns
 * True when that equals Owned. LoadXml fails without a valid Level attribute. GetFailString names
 * the level by its short visible name, with no map subtype. If the campaign manager has no such
 * level, it falls back to the base message.
 */
using UnityEngine;
using System;
using System.Xml;

[Serializable]
public class FLootRequirementLevelOwned : FLootRequirement
{
    public bool Owned;
    public string LevelName;

    public override bool LoadXml(XmlElement root)
    {
        bool ret = base.LoadXml(root);
        if (ret == false)
            return false;

        Owned = root.GetAttrib("Owned", true);
        LevelName = root.GetAttrib("Level", string.Empty);
        if (FUtil.Valid(LevelName) == false)
            return false;
        
        return true;
    }
    
    protected override EvaluateReturnCode EvaluateCore(FLootContext context)
    {
        // An occupied level counts the same as an owned one in this check.
        bool isOwned = context.PlayerData.IsLevelOwnedOrOccupied(LevelName);

        if (isOwned == Owned)
            return EvaluateReturnCode.True;
        else
            return EvaluateReturnCode.False;
    }

    public override string GetFailString()
    {
        FCampaignLevel level = FApp.CampaignManager.GetLevel(LevelName);
        if (level == null)
            return base.GetFailString();
            
        return FLoc.Format("FailedRequirement.LevelOwned", new object[] { level.VisibleNameShort(FWorld.MapSubtype.None) } );
    }
}
