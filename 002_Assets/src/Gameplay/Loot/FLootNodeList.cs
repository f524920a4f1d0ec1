/*
 * Composite loot nodes whose children are parsed from their XML child elements. FLootNodeList
 * turns each child element into a node wrapped in a list entry. FLootNodeAnd rolls every child on
 * each roll. FLootNodeOr picks one child per roll by weight, among those whose requirements pass.
 * An Or entry's weight can vary by round: it is given as a ByRound list of round=weight pairs and
 * interpolated between the listed rounds.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

[Serializable]
public class FLootNodeListEntry
{
	public FLootNode Node;

	public FLootNodeListEntry()
	{
    }

	public virtual bool LoadXml(XmlElement root)
	{
		return true;
	}
}

[Serializable]
public abstract class FLootNodeList : FLootNode
{
	public List<FLootNodeListEntry> Entries = new List<FLootNodeListEntry>();
	
	protected FLootNodeList()
	{
	}

	/// <summary>
	/// The base takes Require children. Any other element is built into a node and loaded, and it
	/// is added only when both the node's and the entry's LoadXml succeed, so a bad child is
	/// dropped while its siblings still load.
	/// </summary>
	protected override bool ParseXmlElement(XmlElement element)
	{
		bool result = base.ParseXmlElement(element);
		if (result) { return result; }

		FLootNode node = FLootNode.AllocateNodeForXmlNode(element);

		if (node == null)
		{
			return false;
		}

		result = node.LoadXml(element);
		if (result)
		{
			FLootNodeListEntry entry = AllocateListEntry();
			entry.Node = node;
			result = entry.LoadXml(element);
			if (result)
			{
				Entries.Add(entry);
			}
		}
		
		return true;
	}

	/// <summary>
	/// Subclasses override this to attach their own entry data, as FLootNodeOr does for weights.
	/// </summary>
	protected virtual FLootNodeListEntry AllocateListEntry()
	{
		return new FLootNodeListEntry();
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
	}
}

[Serializable]
public class FLootNodeAnd : FLootNodeList
{
	public FLootNodeAnd()
	{
    }

    public override bool LoadXml(XmlElement root)
    {
		base.LoadXml(root);

        return true;
    }

    /// <summary>
    /// Each child rolls its own count and checks its own requirements, and their results are
    /// appended in entry order.
    /// </summary>
    protected override void EvaluateOnce(FLootContext context, List<GameObject> resultPrefabs, FRandom random)
    {
		int count = Entries.Count;
		for (int i = 0; i < count; ++i)
		{
			Entries[i].Node.Evaluate(context, resultPrefabs, random);
		}
    }
	
	protected override void EvaluateOnce(FLootContext context, List<FItemType> resultItems, FRandom random)
	{
		int count = Entries.Count;
		for (int i = 0; i < count; ++i)
		{
			Entries[i].Node.Evaluate(context, resultItems, random);
		}
	}

	protected override void EvaluateOnce(FLootContext context, List<FCard> resultItems, FRandom random)
	{
		int count = Entries.Count;
		for (int i = 0; i < count; ++i)
		{
			Entries[i].Node.Evaluate(context, resultItems, random);
		}
	}

	protected override void EvaluateOnce(FLootContext context, List<string> resultItems, FRandom random)
	{
		int count = Entries.Count;
		for (int i = 0; i < count; ++i)
		{
			Entries[i].Node.Evaluate(context, resultItems, random);
		}
	}
}

/// <summary>
/// One round-to-weight key of an Or entry's weight.
/// </summary>
public class FLootNodeOrWeightByRound
{
    public int Round;
    public int Weight;
    
    public FLootNodeOrWeightByRound(int round, int weight)
    {
        Round = round;
        Weight = weight;
    }
}

[Serializable]
public class FLootNodeListEntryOr : FLootNodeListEntry
{
	/// <summary>
	/// Keys are kept in XML order, and GetWeightForRound reads them as ascending rounds.
	/// </summary>
	protected List<FLootNodeOrWeightByRound> mWeightsByRound = new List<FLootNodeOrWeightByRound>();

	public FLootNodeListEntryOr()
	{
    }

    /// <summary>
    /// Always the weight at round 0; this is the value FLootNodeOr uses.
    /// </summary>
    public int Weight
    {
        get
        {
            int round = 0;
            int weight = GetWeightForRound(round);
            return weight;
        }
    }
    
    /// <summary>
    /// A round at or before the first key takes that key's weight, and one after the last key takes
    /// the last weight. A round between two keys is interpolated with FUtil.LerpIntRound. Example:
    /// with keys 0=10 and 10=30, round 5 uses fraction (5 - 0) / (10 - 0) = 0.5 between 10 and 30.
    /// </summary>
    public int GetWeightForRound(int round)
    {
        if (round <= mWeightsByRound[0].Round) { return mWeightsByRound[0].Weight; }
        for (int i = 1; i < mWeightsByRound.Count; ++i)
        {
            if (round <= mWeightsByRound[i].Round)
            {
                FLootNodeOrWeightByRound prev = mWeightsByRound[i - 1];
                FLootNodeOrWeightByRound next = mWeightsByRound[i];
                int interp = FUtil.LerpIntRound(prev.Weight, next.Weight, (float)(round - prev.Round) / (float)(next.Round - prev.Round));
                return interp;
            }
        }
        return mWeightsByRound[mWeightsByRound.Count - 1].Weight;
    }

	public override bool LoadXml(XmlElement root)
	{
		// Example: Weight="ByRound0=10,10=30" gives keys 0=10 and 10=30. Pairs whose numbers fail
		// to parse are left out.
		string weightAttrib = root.GetAttribute("Weight").Trim();

        if (weightAttrib.StartsWith("ByRound"))
        {
            weightAttrib = FUtil.TrimPrefix(weightAttrib, "ByRound");
            string[] keyVals = weightAttrib.Split(',');
            foreach (string keyValStr in keyVals)
            {
                string[] keyVal = keyValStr.Split('=');
                int round;
                int weight;
                if (FParse.TryInt(keyVal[0], out round) && FParse.TryInt(keyVal[1], out weight))
                {
                    mWeightsByRound.Add(new FLootNodeOrWeightByRound(round, weight));
                }
            }
        }
        else
        {
            int weight = root.GetAttrib("Weight", 1);
		    // A plain weight, 1 by default, becomes a single key at int.MaxValue, so every round
		    // falls at or before it and gets that weight.
		    mWeightsByRound.Add(new FLootNodeOrWeightByRound(int.MaxValue, weight));
		}

		return true;
	}
}

[Serializable]
public class FLootNodeOr : FLootNodeList
{
	public FLootNodeOr()
	{
    }

    public override bool LoadXml(XmlElement root)
    {
		base.LoadXml(root);

        return true;
    }

    protected override void EvaluateOnce(FLootContext context, List<GameObject> resultPrefabs, FRandom random)
    {
		// Draws raw from RangeInt(0, total - 1), then walks the entries that pass their
		// requirements, adding weights until raw is below the running sum. Example: with weights
		// 1, 3 and 2, raw 0 picks the first entry, 1 to 3 the second, and 4 or more the third.
		int total = ComputeTotalWeight(context);
		if (total <= 0) { return; }

        if (random == null) { random = new FRandom(); }
		int raw = random.RangeInt(0, total - 1);
		
		int count = Entries.Count;

		int runningTotal = 0;
		for (int i = 0; i < count; ++i)
		{
			FLootNodeListEntryOr entry = Entries[i] as FLootNodeListEntryOr;

            // Skips the same entries that ComputeTotalWeight skips, so the total and this walk
            // agree.
            if (!entry.Node.CheckRequirements(context)) { continue; }

            runningTotal += entry.Weight;

			if (raw < runningTotal)
			{
				// The chosen child still rolls its own count, so it may add several results or
				// none.
				entry.Node.Evaluate(context, resultPrefabs, random);
				break;
			}
		}
    }
	
	/// <summary>
	/// Same weighted pick as the prefab overload, writing to item lists.
	/// </summary>
	protected override void EvaluateOnce(FLootContext context, List<FItemType> resultItems, FRandom random)
	{
		int total = ComputeTotalWeight(context);
		if (total <= 0) { return; }
		
        if (random == null) { random = new FRandom(); }
		int raw = random.RangeInt(0, total - 1);
		
		int count = Entries.Count;
		
		int runningTotal = 0;
		for (int i = 0; i < count; ++i)
		{
			FLootNodeListEntryOr entry = Entries[i] as FLootNodeListEntryOr;

            if (!entry.Node.CheckRequirements(context)) { continue; }

            runningTotal += entry.Weight;
			
			if (raw < runningTotal)
			{
				entry.Node.Evaluate(context, resultItems, random);
				break;
			}
		}
	}

	/// <summary>
	/// Same weighted pick, writing to card lists.
	/// </summary>
	protected override void EvaluateOnce(FLootContext context, List<FCard> resultItems, FRandom random)
	{
		int total = ComputeTotalWeight(context);
		if (total <= 0) { return; }
		
        if (random == null) { random = new FRandom(); }
		int raw = random.RangeInt(0, total - 1);
		
		int count = Entries.Count;
		
		int runningTotal = 0;
		for (int i = 0; i < count; ++i)
		{
			FLootNodeListEntryOr entry = Entries[i] as FLootNodeListEntryOr;

            if (!entry.Node.CheckRequirements(context)) { continue; }

            runningTotal += entry.Weight;
			
			if (raw < runningTotal)
			{
				entry.Node.Evaluate(context, resultItems, random);
				break;
			}
		}
	}

	/// <summary>
	/// Same weighted pick, writing to string lists.
	/// </summary>
	protected override void EvaluateOnce(FLootContext context, List<string> resultItems, FRandom random)
	{
		int total = ComputeTotalWeight(context);
		if (total <= 0) { return; }
		
        if (random == null) { random = new FRandom(); }
		int raw = random.RangeInt(0, total - 1);
		
		int count = Entries.Count;
		
		int runningTotal = 0;
		for (int i = 0; i < count; ++i)
		{
			FLootNodeListEntryOr entry = Entries[i] as FLootNodeListEntryOr;

            if (!entry.Node.CheckRequirements(context)) { continue; }

            runningTotal += entry.Weight;
			
			if (raw < runningTotal)
			{
				entry.Node.Evaluate(context, resultItems, random);
				break;
			}
		}
	}

	/// <summary>
	/// Gives every Or child an entry that reads the Weight attribute.
	/// </summary>
	protected override FLootNodeListEntry AllocateListEntry()
	{
		return new FLootNodeListEntryOr();
	}

	/// <summary>
	/// Sums the round-0 weights of entries whose requirements pass; a total of zero or less makes
	/// the roll add nothing.
	/// </summary>
	protected int ComputeTotalWeight(FLootContext context)
	{
		int total = 0;

		int count = Entries.Count;
		for (int i = 0; i < count; ++i)
		{
			FLootNodeListEntryOr entry = Entries[i] as FLootNodeListEntryOr;

			if (!entry.Node.CheckRequirements(context)) { continue; }

			total += entry.Weight;
		}

		return total;
	}
}
