/*
 * Compares a named trigger variable from the context's trigger manager against Value and Value2
 * using the Op operator. It returns NA when the context has no trigger manager or the variable
 * does not exist. Progress is computed on demand from the world's trigger manager, not the
 * context's: it is the variable's value divided by Value, clamped to 0..1.
 */
using System;
using System.Xml;
using UnityEngine;

[Serializable]
public class FLootRequirementTriggerVariable : FLootRequirement
{
	public string VariableName = string.Empty;
	public int VariableValue1;
	public int VariableValue2;
	public MathOperator Operator;

	public override bool LoadXml(XmlElement root) 
	{
		bool ret = base.LoadXml(root);
		if (ret == false)
		{
			return false;
		}
		// The defaults are the current field values, so an absent Name keeps the empty string.
		VariableName = root.GetAttrib("Name", VariableName);
		VariableValue1 = root.GetAttrib("Value", VariableValue1);
		VariableValue2 = root.GetAttrib("Value2", VariableValue2);

		string operatorString = root.GetAttrib("Op", string.Empty);
		Operator = GetMathOperator(operatorString);

		return true;
	}

	protected override EvaluateReturnCode EvaluateCore(FLootContext context)
	{
		FTriggerManager tm = context.Triggers;
		if (tm == null)
		{
			return EvaluateReturnCode.NA;
		}
		FTriggerVariable tv = tm.GetVariable(VariableName, false);
		if (tv == null)
		{
			return EvaluateReturnCode.NA;
		}
		return EvaluateCount(tv.Value, Operator, VariableValue1, VariableValue2);
	}

	public override bool GetProgressValue(out float progressValue) 
	{
		progressValue = 0f;
		if (FApp.World == null || FApp.World.Triggers == null) {
			return false;
		}
		FTriggerManager tm = FApp.World.Triggers;
		if (tm == null)
		{
			return false;
		}
		FTriggerVariable tv = tm.GetVariable(VariableName, false);
		if (tv == null)
		{
			return false;
		}
		// Example: a value of 3 with Value 10 gives 0.3, and a value of 15 clamps to 1. Value2 and
		// the operator are not used here.
		progressValue = Mathf.Clamp01((float) tv.Value / (float) VariableValue1);
		return true;
	}
}
