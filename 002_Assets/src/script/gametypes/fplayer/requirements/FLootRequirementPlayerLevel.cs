/*
 * Checks the human player's level, read from the player data, against Level, which defaults to 1,
 * using the Op operator. Players that are not human fail, and a missing player gives NA.
 * GetFailString picks a GTE message keyed by FailStringSuffix, or a generic message that includes
 * the operator's text.
 */
using UnityEngine;
using System;
using System.Xml;

[Serializable]
public class FLootRequirementPlayerLevel : FLootRequirement
{
    public MathOperator Operator;
    /// <summary>
    /// The default gives the key FailedRequirement.PlayerLevel.GTE.Generic when Op is GTE.
    /// </summary>
    public string FailStringSuffix = "Generic";
    public int PlayerLevel;

    public override bool LoadXml(XmlElement root)
    {
        bool ret = base.LoadXml(root);
        if (ret == false)
            return false;

        PlayerLevel = root.GetAttrib("Level", 1);
        string operatorString = root.GetAttrib("Op", string.Empty);
        Operator = GetMathOperator(operatorString);
        FailStringSuffix = root.GetAttrib("FailStringSuffix", "Generic");
        return true;
    }

    protected override EvaluateReturnCode EvaluateCore(FLootContext context)
    {
        FPlayer player = context.Player;
        if (player == null)
        {
            return EvaluateReturnCode.NA;
        }
        if (player.IsHuman)
        {
            int playerLevel = context.PlayerData.GetPlayerLevel();
            return EvaluateCount(playerLevel, Operator, PlayerLevel);
        }

        // A player that is not human returns False, not NA.
        return FLootRequirement.EvaluateReturnCode.False;
    }

    public override string GetFailString()
    {
        // The operator text is used only by the non-GTE message.
        string suffix = FLoc.GetString("FailedRequirement.MathOperator." + Operator.ToString(), false);
        if (Operator == MathOperator.GTE)
        {
            return FLoc.Format("FailedRequirement.PlayerLevel.GTE." + FailStringSuffix, PlayerLevel);
        }
        else
        {
            return FLoc.Format("FailedRequirement.PlayerLevel", suffix, PlayerLevel);
        }
    }
}
