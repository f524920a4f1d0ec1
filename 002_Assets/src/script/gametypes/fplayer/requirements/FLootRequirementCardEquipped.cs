/*
 * Loads a card name from the CardName attribute and rejects the XML when FUtil.Valid fails on it.
 * EvaluateCore returns False for every context and never reads the card name.
 */
using UnityEngine;
using System;
using System.Xml;

[Serializable]
public class FLootRequirementCardEquipped : FLootRequirement
{
    public string mCardName;

    public override bool LoadXml(XmlElement root)
    {
        bool ret = base.LoadXml(root);
        if (ret == false)
            return false;
        mCardName = root.GetAttrib("CardName", string.Empty);
        if (FUtil.Valid(mCardName) == false)
        {
            return false;
        }
        return true;
    }

    protected override EvaluateReturnCode EvaluateCore(FLootContext context)
    {
        return EvaluateReturnCode.False;
    }
}
