/*
 * Loot leaf holding one item type, looked up from the Name attribute through the item type
 * manager, and added to item lists on each roll; other result types get nothing. LoadXml reports
 * failure when the name does not resolve, and a list parent then leaves the node out.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

[Serializable]
public class FLootNodeItem : FLootNode
{
	public FItemType Item;

	public FLootNodeItem()
	{
    }

	public override bool LoadXml(XmlElement root)
	{
		base.LoadXml(root);

		string name = root.GetAttribute("Name");
        Item = FApp.ItemTypeManager.GetDefaultType(name);
        if (Item != null) { return true; }

		return false;
	}

	protected override void EvaluateOnce(FLootContext context, List<GameObject> resultPrefabs, FRandom random)
	{
	}

	protected override void EvaluateOnce(FLootContext context, List<FItemType> resultItems, FRandom random)
	{
		resultItems.Add(Item);
	}

	protected override void EvaluateOnce(FLootContext context, List<FCard> resultItems, FRandom random)
	{
	}

	protected override void EvaluateOnce(FLootContext context, List<string> resultItems, FRandom random)
	{
	}
}
