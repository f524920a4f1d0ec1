/*
 * Tests whether a named card is unlocked in the player data, and returns True when that equals
 * Unlocked, which defaults to true. LoadXml rejects the element when Card is not valid.
 * GetFailString uses the card's visible name. When FailStringSuffix is set, it extends the message
 * key with that suffix.
 */
using UnityEngine;
using System;
using System.Xml;

[Serializable]
public class FLootRequirementCardUnlocked : FLootRequirement
{
    public bool Unlocked;
    public string CardName;
    public string FailStringSuffix;

    public override bool LoadXml(XmlElement root)
    {
        bool ret = base.LoadXml(root);
        if (ret == false)
            return false;

        Unlocked = root.GetAttrib("Unlocked", true);
        CardName = root.GetAttrib("Card", string.Empty);
        // An invalid card name returns here, before FailStringSuffix is read.
        if (FUtil.Valid(CardName) == false)
            return false;

        FailStringSuffix = root.GetAttrib("FailStringSuffix", string.Empty);
        
        return true;
    }
    
    protected override EvaluateReturnCode EvaluateCore(FLootContext context)
    {
        bool isUnlocked = context.PlayerData.IsCardUnlocked(CardName);

        if (isUnlocked == Unlocked)
            return EvaluateReturnCode.True;
        else
            return EvaluateReturnCode.False;
    }

    public override string GetFailString()
    {
        FCard card = FApp.CardManager.GetCard(CardName);
        if (card == null)
            return base.GetFailString();
        // Example: a FailStringSuffix of X selects the key FailedRequirement.CardUnlocked.X.
        if (FUtil.Valid(FailStringSuffix))
            return FLoc.Format("FailedRequirement.CardUnlocked." + FailStringSuffix, card.VisibleName);
        else
            return FLoc.Format("FailedRequirement.CardUnlocked", card.VisibleName);        
    }

}
