/*
 * Asks the player whether the named item is available, and returns True when the answer equals
 * Result; with Result false, the requirement checks for unavailability. The name goes straight to
 * the player without first resolving an item type. It returns NA when there is no world or no
 * player.
 */
using UnityEngine;
using System;
using System.Xml;

[Serializable]
public class FLootRequirementItemAvailable : FLootRequirement
{
    public string ItemName;
    public bool Result;

    public override bool LoadXml(XmlElement root)
    {
        bool ret = base.LoadXml(root);
        if (ret == false)
            return false;
        // GetAttribute gives an empty string when the Item attribute is absent.
        ItemName = root.GetAttribute("Item");
        Result = root.GetAttrib("Result", true);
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

        bool itemAvailable = context.Player.IsAvailable(ItemName);

        if (itemAvailable == Result)
            return EvaluateReturnCode.True;
        else
            return EvaluateReturnCode.False;
    }
}
