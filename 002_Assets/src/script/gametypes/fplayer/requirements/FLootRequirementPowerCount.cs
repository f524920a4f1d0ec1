/*
 * Counts how often a named power has been used and compares the total against Count and Count2
 * using the Op operator. The count comes either from one player or from the sum over every player
 * in a given relation to the context player. The relation and the target name come from the
 * inherited TargetPlayerRelation and TargetPlayerName. The first evaluation that produces a count
 * stores it as a baseline for RelativeToStart checks, and every evaluation caches progress for
 * GetProgressValue.
 */
using UnityEngine;
using System;
using System.Xml;

[Serializable]
public class FLootRequirementPowerCount : FLootRequirement
{
    public int Count1;
    public int Count2;
    public MathOperator Operator;
    public string PowerName;
    public bool RelativeToStart;
	protected int mOriginalCount;
	protected bool mHasProgress;
	protected float mProgress;
    protected bool mFirstEvaluation = true;

    public override bool LoadXml(XmlElement root)
    {
        bool ret = base.LoadXml(root);
        if (ret == false)
            return false;
        Count1 = root.GetAttrib("Count", Count1);
        // Unlike Count, Count2 falls back to 0 rather than the current field value.
        Count2 = root.GetAttrib("Count2", 0);

        string operatorString = root.GetAttrib("Op", string.Empty);
        Operator = GetMathOperator(operatorString);
        PowerName = root.GetAttribute("Power");
        RelativeToStart = root.GetAttrib("RelativeToStart", false);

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

        int useCount = 0;

        // Example: if two players match the relation, with 2 and 5 uses, useCount is 7.
        if (TargetPlayerRelation != EPlayerRelation.Self)
        {
            for (int i = 0; i < FApp.World.NumberPlayers; i++)
            {
                if (player.GetAlliance(i) != TargetPlayerRelation)
                    continue;

                FPlayer otherPlayer = FApp.World.GetPlayer(i);
                if (otherPlayer != null)
                {
                    useCount += otherPlayer.GetPowerUseCount(PowerName);
                }
            }
        }
        else
        {
            // With Self, a valid TargetPlayerName selects that player by name; otherwise the
            // context player is counted.
            if (FUtil.Valid(TargetPlayerName))
            {
                FPlayer otherPlayer = FApp.World.GetPlayer(TargetPlayerName);
                if (otherPlayer == null)
                {
                    // A named player that cannot be found gives NA before any baseline is
                    // recorded.
                    return EvaluateReturnCode.NA;
                }
                useCount = otherPlayer.GetPowerUseCount(PowerName);
            }
            else
            {
                useCount = player.GetPowerUseCount(PowerName);
            }
        }

        // Only the first count is kept; later evaluations compare against it and never refresh it.
        if (mFirstEvaluation)
        {
            mOriginalCount = useCount;
            mFirstEvaluation = false;
        }

		mHasProgress = EvaluateProgress(useCount, mOriginalCount, Operator, Count1, Count2, RelativeToStart, out mProgress);

        return EvaluateCount(useCount, Operator, Count1, Count2, RelativeToStart, mOriginalCount);

    }

	/// <summary>
	/// Returns the values from the latest evaluation; before any evaluation these are 0 and false.
	/// </summary>
	public override bool GetProgressValue(out float progressValue)
	{
		progressValue = mProgress;
		return mHasProgress;
	}
}
