/*
 * Compares the XP stored in the player data for a named card against Amount and Amount2 using the
 * Op operator. GetFailString expresses the threshold as a hero level instead of raw XP.
 */
using UnityEngine;
using System;
using System.Xml;

[Serializable]
public class FLootRequirementCardXP : FLootRequirement
{
    public int Amount1;
    public int Amount2;
    public MathOperator Operator;
    public string CardName;

    public override bool LoadXml(XmlElement root)
    {
        bool ret = base.LoadXml(root);
        if (ret == false)
            return false;

        CardName = root.GetAttrib("Card", string.Empty);
        Amount1 = root.GetAttrib("Amount", Amount1);
        Amount2 = root.GetAttrib("Amount2", Amount2);

        string operatorString = root.GetAttrib("Op", string.Empty);
        Operator = GetMathOperator(operatorString);

        return true;
    }

    protected override EvaluateReturnCode EvaluateCore(FLootContext context)
    {
        int xp = context.PlayerData.GetCardXP(CardName);

        return EvaluateCount(xp, Operator, Amount1, Amount2);
    }

    public override string GetFailString()
    {
        FCard card = FApp.CardManager.GetCard(CardName);
        if (card == null)
            return base.GetFailString();

        // The operator text comes from a key built from the enum name; for example, GTE reads
        // FailedRequirement.MathOperator.GTE.
        string suffix = FLoc.GetString("FailedRequirement.MathOperator." + Operator.ToString(), false);
        // Only Amount1 is converted to a level through the card; Amount2 does not appear in the
        // message.
        int level = card.GetLevelForXP(Amount1);
        return FLoc.Format("FailedRequirement.HeroLevel", card.VisibleName, suffix, level.ToString());        
    }
}
