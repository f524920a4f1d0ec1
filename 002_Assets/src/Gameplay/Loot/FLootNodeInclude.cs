/*
 * Puts another loot table's tree into this one by name. LoadXml reads the Name attribute. Every
 * EvaluateOnce overload resolves that name through FApp.LootTableManager each time it evaluates,
 * then passes the same context, result list and random source to that table's root.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

// <Include Name="OtherTable"/>: what the named loot table gives, looked up when evaluated (it may come later in the file)
[Serializable]
public class FLootNodeInclude : FLootNode
{
	public string Name;

	public FLootNodeInclude()
	{
	}

	public override bool LoadXml(XmlElement root)
	{
		base.LoadXml(root);

		Name = root.GetAttribute("Name");

		// Loading fails when FUtil.Valid rejects the name, whatever the base class load returned.
		return FUtil.Valid(Name);
	}

	protected FLootNode GetIncludedRoot()
	{
		FLootTable table = FApp.LootTableManager != null ? FApp.LootTableManager.GetLootTable(Name) : null;
		// A missing manager and a missing table both end here, so the node logs a warning and adds
		// nothing.
		if (table == null)
		{
			Debug.LogWarning("FLootNodeInclude: no loot table '" + Name + "'");
			return null;
		}
		return table.Root;
	}

	protected override void EvaluateOnce(FLootContext context, List<GameObject> resultPrefabs, FRandom random)
	{
		FLootNode included = GetIncludedRoot();
		if (included != null)
		{
			included.Evaluate(context, resultPrefabs, random);
		}
	}

	protected override void EvaluateOnce(FLootContext context, List<FItemType> resultItems, FRandom random)
	{
		FLootNode included = GetIncludedRoot();
		if (included != null)
		{
			included.Evaluate(context, resultItems, random);
		}
	}

	protected override void EvaluateOnce(FLootContext context, List<FCard> resultItems, FRandom random)
	{
		FLootNode included = GetIncludedRoot();
		if (included != null)
		{
			included.Evaluate(context, resultItems, random);
		}
	}

	protected override void EvaluateOnce(FLootContext context, List<string> resultItems, FRandom random)
	{
		FLootNode included = GetIncludedRoot();
		if (included != null)
		{
			included.Evaluate(context, resultItems, random);
		}
	}
}
