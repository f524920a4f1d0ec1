/*
 * Compares the player's current age against Age and Age2 using the Op operator. It returns NA when
 * there is no world or no player.
 */
using UnityEngine;
using System;
using System.Xml;

[Serializable]
public class FLootRequirementCurrentAge : FLootRequirement
{
	public int Age1;
	public int Age2;
	public MathOperator Operator;

	public override bool LoadXml(XmlElement root) {
		bool ret = base.LoadXml(root);
		if (ret == false) {
			return false;
		}
		// Both ages default to 0 when their attributes are absent.
		Age1 = root.GetAttrib("Age", 0);
		Age2 = root.GetAttrib("Age2", 0);

		string operatorString = root.GetAttrib("Op", string.Empty);
		Operator = GetMathOperator(operatorString);

		return true;
	}

	protected override EvaluateReturnCode EvaluateCore(FLootContext context)
	{
		FPlayer player = context.Player;

		if (FApp.World == null) {
			return EvaluateReturnCode.NA;
		}
		if (player == null) {
			return EvaluateReturnCode.NA;
		}

		return EvaluateCount(context.Player.Age, Operator, Age1, Age2);
	}


}
