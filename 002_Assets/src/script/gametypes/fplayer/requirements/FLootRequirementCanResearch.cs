/*
 * Asks the player whether the named research can be started with the context's squad, and returns
 * True when that answer equals Result. Result defaults to true; set it to false to pass only while
 * the research is unavailable. A missing world, player or research gives NA.
 */
using UnityEngine;
using System;
using System.Xml;

[Serializable]
public class FLootRequirementCanResearch : FLootRequirement
{
    public string ResearchName;
    public bool Result;

    public override bool LoadXml(XmlElement root)
    {
        bool ret = base.LoadXml(root);
        if (ret == false)
            return false;
        // XmlElement.GetAttribute returns an empty string, not null, when the Research attribute
        // is absent.
        ResearchName = root.GetAttribute("Research");
        Result = root.GetAttrib("Result", true);
        return true;
    }
    
    protected override EvaluateReturnCode EvaluateCore(FLootContext context)
    {
        FPlayer player = context.Player;
        FSquad squad = context.Squad;

        if (FApp.World == null) {
            return EvaluateReturnCode.NA;
        }
        if (player == null) {
            return EvaluateReturnCode.NA;
        }

        FResearch research = player.GetResearch(ResearchName);
        if (research == null) {
            return EvaluateReturnCode.NA;
        }
        string failReason;
        // The fail reason is discarded; only the boolean answer is compared with Result.
        bool canResearch = player.CanResearch(research, squad, null, false, out failReason);
        if (canResearch == Result)
            return EvaluateReturnCode.True;
        else
            return EvaluateReturnCode.False;
    }
}
