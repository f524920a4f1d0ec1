/*
 * Loot leaf holding a string from the Name attribute, which it adds to string lists on each roll
 * and to no other result type. LoadXml fails when FUtil.Valid rejects the name, and a list parent
 * then drops the node.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

[Serializable]
public class FLootNodeString : FLootNode
{
	public string Name;

	public FLootNodeString()
	{
    }

	public override bool LoadXml(XmlElement root)
	{
		base.LoadXml(root);

		Name = root.GetAttribute("Name");

        if (FUtil.Valid(Name)) { return true; }

		return false;
	}

	protected override void EvaluateOnce(FLootContext context, List<GameObject> resultPrefabs, FRandom random)
	{
	}

	protected override void EvaluateOnce(FLootContext context, List<FItemType> resultItems, FRandom random)
	{
	}

	protected override void EvaluateOnce(FLootContext context, List<FCard> resultItems, FRandom random)
	{
	}

	protected override void EvaluateOnce(FLootContext context, List<string> resultItems, FRandom random)
	{
		if (FUtil.Valid(Name))
		{
			resultItems.Add(Name);
		}
	}
}
