/*
 * Compares the opponent level reported by the current world's campaign level against Amount using
 * the Op operator. Only one threshold is supported.
 */
using UnityEngine;
using System;
using System.Xml;

[Serializable]
public class FLootRequirementOpponentLevel : FLootRequirement
{
    public int Amount;
    public MathOperator Operator;

    public override bool LoadXml(XmlElement root)
    {
        bool ret = base.LoadXml(root);
        if (ret == false)
            return false;

        Amount = root.GetAttrib("Amount", Amount);
        string operatorString = root.GetAttrib("Op", string.Empty);
        Operator = GetMathOperator(operatorString);
       
        return true;
    }
    
    protected override EvaluateReturnCode EvaluateCore(FLootContext context)
    {
        // Stays NA unless both the world and its campaign level exist.
        EvaluateReturnCode ret = EvaluateReturnCode.NA;

        if (FApp.World != null && FApp.World.CampaignLevel != null)
        {
            int opponentLevel = FApp.World.CampaignLevel.GetOpponentLevel();
            ret = EvaluateCount(opponentLevel, Operator, Amount);
        }

        return ret;
    }

    public override string GetFailString()
    {
        // Without a world or a campaign level, the base message is used.
        if (FApp.World == null)
            return base.GetFailString();
        if (FApp.World.CampaignLevel == null)
            return base.GetFailString();

        return "TODO";
    }
}
