/*
 * Passes when the player can pay the cost of the named item type. It returns NA when there is no
 * world, no player, or no item type with that name. The type is looked up through the player, so
 * each player's own item type and cost are used.
 */
using UnityEngine;
using System;
using System.Xml;

[Serializable]
public class FLootRequirementCanAfford : FLootRequirement
{
    public string ItemName;

    public override bool LoadXml(XmlElement root)
    {
        bool ret = base.LoadXml(root);
        if (ret == false)
            return false;

        ItemName = root.GetAttrib("ItemName", string.Empty);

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
        FItemType itemType = player.GetItemType(ItemName);
        if (itemType == null)
        {
            return EvaluateReturnCode.NA;
        }
        bool ret = player.CanPayResourceAmount(itemType.Cost);
        if (ret)
            return EvaluateReturnCode.True;
        else
            return EvaluateReturnCode.False;
    }
}
