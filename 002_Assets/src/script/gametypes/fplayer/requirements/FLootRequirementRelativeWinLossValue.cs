/*
 * Compares the player's relative win/loss value, which is a float, against Count and Count2 using
 * the Op operator. The float comparison helper is used, so fractional thresholds are kept. It
 * returns NA when there is no world or no player.
 */
using UnityEngine;
using System;
using System.Xml;

[Serializable]
public class FLootRequirementRelativeWinLossValue : FLootRequirement
{
    public float Count1;
    public float Count2;
    public MathOperator Operator;

    public override bool LoadXml(XmlElement root)
    {
        bool ret = base.LoadXml(root);
        if (ret == false)
            return false;
        // Both thresholds default to the current field values, which are 0 on a fresh instance.
        Count1 = root.GetAttrib("Count", Count1);
        Count2 = root.GetAttrib("Count2", Count2);

        string operatorString = root.GetAttrib("Op", string.Empty);
        Operator = GetMathOperator(operatorString);

        return true;
    }

    protected override EvaluateReturnCode EvaluateCore(FLootContext context)
    {
        FPlayer player = context.Player;

        if (FApp.World == null)
        {
            return EvaluateReturnCode.NA;
        }
        if (player == null)
        {
            return EvaluateReturnCode.NA;
        }
        float percent = context.Player.GetRelativeWinLossValue();

        return EvaluateCountFloat(percent, Operator, Count1, Count2);
    }
}
