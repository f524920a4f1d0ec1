/*
 * Checks the level of the player's building of a given aggregate type against Level, treating a
 * building under construction as one level lower. AI players pass without a check when ApplyToAI
 * is false. GetFailString looks up the buildable to get its display name. It then picks a
 * GTE-specific message, or a generic one that includes the operator's localized text.
 */
using System;
using System.Xml;
using UnityEngine;

[Serializable]
public class FLootRequirementBuildingLevel : FLootRequirement
{
	public string AggregateBuildableType = string.Empty;
	public int Level = 1;
    public MathOperator Operator;
    /// <summary>
    /// Defaults to true and is read from the ApplyToAI attribute in LoadXml.
    /// </summary>
    private bool applyToAI = true;

	public override bool LoadXml(XmlElement root)
	{
		bool ret = base.LoadXml(root);
        if (ret == false)
        {
            return false;
        }
		AggregateBuildableType = root.GetAttrib("AggregateBuildableType", string.Empty);
		Level = root.GetAttrib("Level", 1);
		string operatorString = root.GetAttrib("Op", string.Empty);
		Operator = GetMathOperator(operatorString);
        applyToAI = root.GetAttrib("ApplyToAI", true);
        return true;
    }

	protected override EvaluateReturnCode EvaluateCore(FLootContext context)
	{
        if (context != null && context.Player != null && context.Player.IsAI && !applyToAI)
        {
            return EvaluateReturnCode.True;
        }

		FPlayerData playerData = context.PlayerData;

		// If the player has no building of this type, the requirement returns False rather than
		// NA.
		FLevelInfo info = playerData.FindBuildingOfAggregateType(AggregateBuildableType);
		if (info != null)
		{
			int buildableLevel = info.BuildableLevel;
			// we want constructing buildings to "count" their in-construction level, not their post-construction
			// level, so we're going to subtract 1 from both figures.
			int requiredLevel = Level - 1;
			// Example: a building under construction with BuildableLevel 4, checked against Level
			// 4, is compared as 3 against 3. A building under construction at level 0 returns
			// False without any comparison.
			if (info.IsUnderConstruction)
			{
				if (buildableLevel > 0)
				{
					buildableLevel--;
				}
				else 
				{
					return EvaluateReturnCode.False;
				}
			}
			return EvaluateCount(buildableLevel, Operator, requiredLevel);
		}
		else 
		{
			return EvaluateReturnCode.False;
		}
	}

	public override string GetFailString()
	{
		FBuildable buildable = null;
		// When no buildable matches the type, the base class message is used.
		bool foundBuildable = FApp.BuildManager.GetBuildable(AggregateBuildableType, out buildable);
		if (!foundBuildable)
		{
			return base.GetFailString();
		}
		if (Operator == MathOperator.GTE)
		{
			return FLoc.Format("FailedRequirement.BuildingLevel.GTE", Level.ToString(), buildable.VisibleName);
		}
		else
		{
			string suffix = FLoc.GetString("FailedRequirement.MathOperator." + Operator.ToString(), false);
			return FLoc.Format("FailedRequirement.BuildingLevel.Generic", buildable.VisibleName, suffix, Level.ToString());
		}
	}
}
