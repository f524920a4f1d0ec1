/*
 * Builds requirement objects from XML and evaluates them against a loot context. A static table
 * maps each listed subclass's name, minus the FLootRequirement prefix, to its type. CreateFromXml
 * finds the Type attribute (or element name) in that table, creates the subclass and lets its
 * LoadXml read the settings. Subclasses implement EvaluateCore and use the protected helpers,
 * which all reach Compare with an operator from GetMathOperator.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

// Op="GTE" (or ">=") compares a count with Amount; Between takes Amount <= count <= Amount2
public enum MathOperator
{
	LT,
	LTE,
	EQ,
	NEQ,
	GT,
	GTE,
	Between,
}

// A condition on loot nodes, triggers, buildables, cards, recipes and levels:
// <Require Type="PlayerLevel" Level="3" Op="GTE" TargetPlayer="..." TargetRelation="Enemy" FailString="loc.key"/>
// Type names the subclass FLootRequirement<Type>; without a Type attribute the element name does.
[Serializable]
public abstract class FLootRequirement
{
	/// <summary>
	/// Lets EvaluateCore report a requirement that does not apply, separately from a failed check.
	/// </summary>
	public enum EvaluateReturnCode
	{
		NA,
		True,
		False,
	}

	public static class EPlayerRelation
	{
		public const FPlayer.Alliances Self = FPlayer.Alliances.Self;
	}

	/// <summary>
	/// Filled once by the static constructor and read by CreateFromXml; for example,
	/// FLootRequirementPlayerLevel is stored under PlayerLevel.
	/// </summary>
	protected static Dictionary<string, Type> mRequirementTypes = new Dictionary<string, Type>();

	// players compared: the context's player (Self), the named player, or every player in this relation to the context's player
	public FPlayer.Alliances TargetPlayerRelation = FPlayer.Alliances.Self;
	public string TargetPlayerName = string.Empty;
	protected string mFailString = string.Empty;

	static FLootRequirement()
	{
		Type[] types = new Type[]
		{
			typeof(FLootRequirementAvailableResourceAmount), typeof(FLootRequirementBuildingLevel),
			typeof(FLootRequirementCanAfford), typeof(FLootRequirementCanResearch),
			typeof(FLootRequirementCanTrain), typeof(FLootRequirementCardEquipped),
			typeof(FLootRequirementCardSlotsUnlocked), typeof(FLootRequirementCardUnlocked),
			typeof(FLootRequirementCardXP), typeof(FLootRequirementCivUnlocked),
			typeof(FLootRequirementCurrentAge), typeof(FLootRequirementItemAvailable),
			typeof(FLootRequirementLevelOwned), typeof(FLootRequirementLevelUnlocked),
			typeof(FLootRequirementOpponentLevel), typeof(FLootRequirementPlayerLevel),
			typeof(FLootRequirementPowerCount), typeof(FLootRequirementRelativeWinLossValue),
			typeof(FLootRequirementResourceAmount), typeof(FLootRequirementTriggerVariable),
			typeof(FLootRequirementUnitUnlocked), typeof(FLootRequirementVacancyCount),
			typeof(FLootRequirementFaction), typeof(FLootRequirementDominantSquad),
		};
		foreach (Type type in types)
		{
			// Dictionary.Add throws on a repeated key, so two classes with the same suffix would
			// make the type initializer fail.
			mRequirementTypes.Add(type.Name.Substring("FLootRequirement".Length), type);
		}
	}

	public static FLootRequirement CreateFromXml(XmlElement root)
	{
		string typeName = root.GetAttrib("Type", root.Name);
		Type type;
		if (!mRequirementTypes.TryGetValue(typeName, out type))
		{
			Debug.LogWarning("FLootRequirement: unknown requirement type '" + typeName + "'");
			return null;
		}
		// Activator.CreateInstance needs each listed subclass to have a public parameterless
		// constructor.
		FLootRequirement requirement = (FLootRequirement)Activator.CreateInstance(type);
		// Callers get null both for an unknown type and for a subclass whose LoadXml rejects the
		// element.
		if (!requirement.LoadXml(root))
		{
			Debug.LogWarning("FLootRequirement: bad requirement " + root.OuterXml);
			return null;
		}
		return requirement;
	}

	public virtual bool LoadXml(XmlElement root)
	{
		// Missing attributes leave the target name empty, the relation Self and the fail string
		// empty; GetFailString later swaps an empty fail string for the generic key.
		TargetPlayerName = root.GetAttrib("TargetPlayer", string.Empty);
		TargetPlayerRelation = FPlayer.GetAllianceFromString(root.GetAttrib("TargetRelation", "Self"));
		mFailString = root.GetAttrib("FailString", string.Empty);
		return true;
	}

	// a requirement that does not apply where it is asked (no battle, no player) does not hold anything back
	public bool Evaluate(FLootContext context)
	{
		return EvaluateCore(context) != EvaluateReturnCode.False;
	}

	protected abstract EvaluateReturnCode EvaluateCore(FLootContext context);

	public virtual string GetFailString()
	{
		return FLoc.GetString(mFailString.Valid() ? mFailString : "FailedRequirement.Generic");
	}

	public virtual bool GetProgressValue(out float progressValue)
	{
		// With no measurable progress it returns false, so callers should check the result before
		// reading progressValue.
		progressValue = 0.0f;
		return false;
	}

	public static MathOperator GetMathOperator(string op)
	{
		// Null, empty and whitespace-only text all map to GTE, so a requirement without Op means
		// at least Amount.
		switch (op == null ? string.Empty : op.Trim())
		{
			case "":
			case ">=":
				return MathOperator.GTE;
			case "<":
				return MathOperator.LT;
			case "<=":
				return MathOperator.LTE;
			case "=":
			case "==":
				return MathOperator.EQ;
			case "!=":
				return MathOperator.NEQ;
			case ">":
				return MathOperator.GT;
		}
		// Text that is not one of the symbols is parsed as an enum name such as Between; an
		// unrecognized name logs a warning naming GTE.
		MathOperator result = MathOperator.GTE;
		if (!op.EnumTryParse<MathOperator>(ref result))
		{
			Debug.LogWarning("FLootRequirement: unknown operator '" + op + "', using GTE");
		}
		return result;
	}

	protected static bool Compare(float value, MathOperator op, float amount1, float amount2)
	{
		switch (op)
		{
			case MathOperator.LT:
				return value < amount1;
			case MathOperator.LTE:
				return value <= amount1;
			case MathOperator.EQ:
				// Equality is tested within FUtil.Epsilon rather than exactly.
				return Mathf.Abs(value - amount1) <= FUtil.Epsilon;
			case MathOperator.NEQ:
				return Mathf.Abs(value - amount1) > FUtil.Epsilon;
			case MathOperator.GT:
				return value > amount1;
			case MathOperator.Between:
				return value >= amount1 && value <= amount2;
			// GTE lands here; amount2 is read only by Between.
			default:
				return value >= amount1;
		}
	}

	// relativeToStart compares what was gained since originalCount instead of the count itself
	protected EvaluateReturnCode EvaluateCount(int count, MathOperator op, int amount1, int amount2 = 0, bool relativeToStart = false, int originalCount = 0)
	{
		// Example: count 12 and originalCount 9 with relativeToStart give value 3, which is then
		// compared with amount1.
		int value = relativeToStart ? count - originalCount : count;
		return Compare(value, op, amount1, amount2) ? EvaluateReturnCode.True : EvaluateReturnCode.False;
	}

	protected EvaluateReturnCode EvaluateCountFloat(float value, MathOperator op, float amount1, float amount2)
	{
		return Compare(value, op, amount1, amount2) ? EvaluateReturnCode.True : EvaluateReturnCode.False;
	}

	// how far an "at least" requirement has come, 0..1; false for the other operators
	protected bool EvaluateProgress(int count, int originalCount, MathOperator op, int amount1, int amount2, bool relativeToStart, out float progress)
	{
		progress = 0.0f;
		// GT passes only at amount1 + 1, so that is its target, and Between measures toward its
		// lower bound. Example: GT, amount1 4, count 3 gives target 5 and progress 0.6.
		int target = op == MathOperator.Between ? amount1 : amount1 + (op == MathOperator.GT ? 1 : 0);
		if ((op != MathOperator.GTE && op != MathOperator.GT && op != MathOperator.Between) || target <= 0)
		{
			return false;
		}
		int value = relativeToStart ? count - originalCount : count;
		// Clamp01 holds a loss below originalCount at 0 and an overshoot at 1.
		progress = Mathf.Clamp01((float)value / target);
		return true;
	}
}
