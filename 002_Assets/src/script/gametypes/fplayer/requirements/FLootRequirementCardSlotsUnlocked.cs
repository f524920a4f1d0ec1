/*
 * Compares the number of card slots the player data reports as unlocked against Amount and Amount2
 * using the Op operator. No world or player checks are made; the count is read directly from
 * context.PlayerData.
 */
using UnityEngine;
using System;
using System.Xml;

[Serializable]
public class FLootRequirementCardSlotsUnlocked : FLootRequirement
{
    public int Amount1;
    public int Amount2;
    public MathOperator Operator;

    public override bool LoadXml(XmlElement root)
    {
        bool ret = base.LoadXml(root);
        if (ret == false)
            return false;

        // The defaults are the current field values, so a missing attribute leaves 0 on a fresh
        // instance.
        Amount1 = root.GetAttrib("Amount", Amount1);
        Amount2 = root.GetAttrib("Amount2", Amount2);

        string operatorString = root.GetAttrib("Op", string.Empty);
        Operator = GetMathOperator(operatorString);

        return true;
    }

    protected override EvaluateReturnCode EvaluateCore(FLootContext context)
    {
        int unlockCount = context.PlayerData.NumCardSlotsUnlocked;
        
        return EvaluateCount(unlockCount, Operator, Amount1, Amount2);
    }
}
