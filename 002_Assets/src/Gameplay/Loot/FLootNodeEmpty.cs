/*
 * Loot leaf that adds one null entry per roll to prefab, item and card lists, so a slot picked for
 * it comes back empty; string lists get nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class FLootNodeEmpty : FLootNode
{
    public FLootNodeEmpty()
    {
    }

    protected override void EvaluateOnce(FLootContext context, List<GameObject> resultPrefabs, FRandom random)
    {
		resultPrefabs.Add(null);
    }

	protected override void EvaluateOnce(FLootContext context, List<FItemType> resultItems, FRandom random)
	{
		resultItems.Add(null);
	}

	protected override void EvaluateOnce(FLootContext context, List<FCard> resultItems, FRandom random)
	{
		resultItems.Add(null);
	}

	protected override void EvaluateOnce(FLootContext context, List<string> resultItems, FRandom random)
	{
	}
}
