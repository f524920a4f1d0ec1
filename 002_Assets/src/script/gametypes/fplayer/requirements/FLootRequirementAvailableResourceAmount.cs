/*
 * Reads how much of one named resource the player has available, floors it to an integer, and
 * compares it against Amount and Amount2 using the Op operator. LoadXml fills these settings from
 * XML attributes. The first evaluation that gets past the world and player checks stores the count
 * as a baseline for RelativeToStart comparisons. Every evaluation also caches a progress value,
 * which GetProgressValue later returns.
 */
using UnityEngine;
using System;
using System.Xml;

[Serializable]
public class FLootRequirementAvailableResourceAmount : FLootRequirement
{
    public int Amount1;
    public int Amount2;
    public MathOperator Operator;
    public string ResourceName;
    public bool RelativeToStart;
    protected int mOriginalCount;
    protected bool mHasProgress;
    protected float mProgress;
    /// <summary>
    /// Stays true until an evaluation gets past the NA checks, so early NA returns leave the
    /// baseline unset.
    /// </summary>
    protected bool mFirstEvaluation = true;

    public override bool LoadXml(XmlElement root)
    {
        bool ret = base.LoadXml(root);
        if (ret == false)
            return false;
        ResourceName = root.GetAttrib("Resource", string.Empty);
        Amount1 = root.GetAttrib("Amount", Amount1);
        Amount2 = root.GetAttrib("Amount2", Amount2);

        string operatorString = root.GetAttrib("Op", string.Empty);
        Operator = GetMathOperator(operatorString);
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
        // Example: 12.7 available floors to 12 before the comparison and the progress computation.
        int count = Mathf.FloorToInt(player.GetAvailableResourceAmount(ResourceName));

        if (mFirstEvaluation)
        {
            mOriginalCount = count;
            mFirstEvaluation = false;
        }

        mHasProgress = EvaluateProgress(count, mOriginalCount, Operator, Amount1, Amount2, RelativeToStart, out mProgress);

        return EvaluateCount(count, Operator, Amount1, Amount2, RelativeToStart, mOriginalCount);
    }

    /// <summary>
    /// Returns the values cached by the latest evaluation; before any evaluation these are 0 and
    /// false.
    /// </summary>
    public override bool GetProgressValue(out float progressValue)
    {
        progressValue = mProgress;
        return mHasProgress;
    }
}
