/*
 * Asks the player for the squad vacancy count for the named item and compares it with Count and
 * Count2 using the Op operator. CountTrainingUnits, which defaults to true, is passed through to
 * that query. It returns NA when there is no world or no player.
 */
using UnityEngine;
using System;
using System.Xml;

[Serializable]
public class FLootRequirementVacancyCount : FLootRequirement
{
    public string ItemName;
    public int Count1;
    public int Count2;
    public MathOperator Operator;
    public bool CountTrainingUnits = true;

    public override bool LoadXml(XmlElement root)
    {
        bool ret = base.LoadXml(root);
        if (ret == false)
            return false;
        // GetAttribute returns an empty string when the Item attribute is absent.
        ItemName = root.GetAttribute("Item");
        Count1 = root.GetAttrib("Count", Count1);
        Count2 = root.GetAttrib("Count2", Count2);

        string operatorString = root.GetAttrib("Op", string.Empty);
        Operator = GetMathOperator(operatorString);
        // When the attribute is absent this stays true, so training units are passed as counted.
        CountTrainingUnits = root.GetAttrib("CountTrainingUnits", true);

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
        int vacancyCount = context.Player.GetSquadVacancyCount(ItemName, CountTrainingUnits);

        return EvaluateCount(vacancyCount, Operator, Count1, Count2);
    }
}
