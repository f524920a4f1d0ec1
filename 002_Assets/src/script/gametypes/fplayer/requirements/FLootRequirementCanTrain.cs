/*
 * Resolves the named item type through the player and asks CanTrain with the context's squad. It
 * returns True when the answer equals Result. Example: with Result set to false, a player who
 * cannot train the item yields True. A missing world, player or item type gives NA.
 */
using UnityEngine;
using System;
using System.Xml;

[Serializable]
public class FLootRequirementCanTrain : FLootRequirement
{
    public string ItemName;
    public bool Result;

    public override bool LoadXml(XmlElement root)
    {
        bool ret = base.LoadXml(root);
        if (ret == false)
            return false;
        // Read with XmlElement.GetAttribute, so a missing Item attribute gives an empty string.
        ItemName = root.GetAttribute("Item");
        Result = root.GetAttrib("Result", true);
        return true;
    }
    
    protected override EvaluateReturnCode EvaluateCore(FLootContext context)
    {
        FPlayer player = context.Player;

        FSquad squad = context.Squad;

        if (FApp.World == null) {
            return EvaluateReturnCode.NA;
        }
        if (player == null) {
            return EvaluateReturnCode.NA;
        }

        FItemType type = player.GetItemType(ItemName);
        if (type == null) {
            return EvaluateReturnCode.NA;
        }
        string failReason;
        // Only the boolean is used; the fail reason is dropped.
        bool canTrain = player.CanTrain(type, squad, null, false, -1, out failReason);
        if (canTrain == Result)
            return EvaluateReturnCode.True;
        else
            return EvaluateReturnCode.False;
    }
}
