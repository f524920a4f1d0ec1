/*
 * Base for nodes of a loot tree that is loaded from XML and rolled at runtime.
 * AllocateNodeForXmlNode maps an element name to a node subclass. LoadXml reads the count range
 * and Require children and hands other child elements to ParseXmlElement for subclasses. Each
 * Evaluate overload checks the requirements, rolls a repeat count from MinCount and MaxCount, and
 * calls the matching abstract EvaluateOnce that many times, appending to the caller's list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

[Serializable]
public abstract class FLootNode
{
	public int MinCount = 1;
	public int MaxCount = 1;

    public List<FLootRequirement> Requirements = new List<FLootRequirement>();

	protected FLootNode()
	{
	}

	/// <summary>
	/// Element names are compared exactly; any name not listed here gives null.
	/// </summary>
	public static FLootNode AllocateNodeForXmlNode(XmlNode xmlNode)
	{
		if (xmlNode.Name == "String")
		{
			return new FLootNodeString();
		}
		else if (xmlNode.Name == "Empty")
		{
			return new FLootNodeEmpty();
		}
		else if (xmlNode.Name == "And")
		{
			return new FLootNodeAnd();
		}
		else if (xmlNode.Name == "Or")
		{
			return new FLootNodeOr();
		}
		else if (xmlNode.Name == "Include")
		{
			return new FLootNodeInclude();
		}
		else if (xmlNode.Name == "Item")
		{
			return new FLootNodeItem();
		}
		else if (xmlNode.Name == "Card")
		{
			return new FLootNodeCard();
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Every requirement must pass; an empty list passes, and checking stops at the first failure.
	/// </summary>
	public virtual bool CheckRequirements(FLootContext context)
	{
		int count = Requirements.Count;

        for (int i = 0; i < count; ++i)
        {
            bool result = Requirements[i].Evaluate(context);
			if (!result)
			{
				return false;
			}
        }

		return true;
	}

	public virtual void Evaluate(FLootContext context, List<GameObject> resultPrefabs, FRandom random)
	{
		if (!CheckRequirements(context)) { return; }

        // A null generator is replaced so callers may pass null, and that instance then goes down
        // to the whole subtree.
        if (random == null) { random = new FRandom(); }
		// A count of 0 makes this node add nothing for this call.
		int count = random.RangeInt(MinCount, MaxCount);
		for (int i = 0; i < count; ++i)
        {
            EvaluateOnce(context, resultPrefabs, random);
        }
	}

    protected abstract void EvaluateOnce(FLootContext context, List<GameObject> resultPrefabs, FRandom random);


	public virtual void Evaluate(FLootContext context, List<FItemType> resultItems, FRandom random)
	{
		if (!CheckRequirements(context)) { return; }

		if (random == null) { random = new FRandom(); }
		int count = random.RangeInt(MinCount, MaxCount);
		for (int i = 0; i < count; ++i)
		{
			EvaluateOnce(context, resultItems, random);
		}
	}
	
	protected abstract void EvaluateOnce(FLootContext context, List<FItemType> resultItems, FRandom random);
	
	public virtual void Evaluate(FLootContext context, List<FCard> resultItems, FRandom random)
	{
		if (!CheckRequirements(context)) { return; }
		
		if (random == null) { random = new FRandom(); }
		int count = random.RangeInt(MinCount, MaxCount);
		for (int i = 0; i < count; ++i)
		{
			EvaluateOnce(context, resultItems, random);
		}
	}

	protected abstract void EvaluateOnce(FLootContext context, List<FCard> resultItems, FRandom random);
    
    public virtual void Evaluate(FLootContext context, List<string> resultItems, FRandom random)
    {
        if (!CheckRequirements(context)) { return; }
        
        if (random == null) { random = new FRandom(); }
        int count = random.RangeInt(MinCount, MaxCount);
        for (int i = 0; i < count; ++i)
        {
            EvaluateOnce(context, resultItems, random);
        }
    }
	
	protected abstract void EvaluateOnce(FLootContext context, List<string> resultItems, FRandom random);

	public virtual bool LoadXml(XmlElement root)
	{
        int count;
        // A single Count attribute sets both bounds. Otherwise a missing MinCount or MaxCount
        // reads as -1 and is filled in below.
        if (FParse.TryInt(root.GetAttribute("Count"), out count))
        {
            MinCount = count;
            MaxCount = count;
        }
        else
        {
            MinCount = root.GetAttrib("MinCount", -1);
            MaxCount = root.GetAttrib("MaxCount", -1);
        }

		// With neither bound the range is 1..1, one bound alone copies to the other, and reversed
		// bounds are swapped. Examples: MinCount 3 alone gives 3..3, and MinCount 5 with MaxCount
		// 2 gives 2..5.
		if (MinCount < 0)
		{
			if (MaxCount < 0)
			{
				MaxCount = 1;
			}
			MinCount = MaxCount;
		}
		if (MaxCount < 0)
		{
			MaxCount = MinCount;
		}
		if (MaxCount < MinCount)
		{
			FUtil.Swap(ref MinCount, ref MaxCount);
		}

		bool result = true;

		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element) { continue; }
			XmlElement element = node as XmlElement;
			if (element == null)
			{
				continue;
			}

			// The return value is not used, so unrecognised children are skipped.
			ParseXmlElement(element);
		}
		
		// The result depends only on PostLoadXml; a child that fails to load does not change it.
		if (!PostLoadXml())
		{
			result = false;
		}
	
		return result;
	}
	
	/// <summary>
	/// Returns true when it took the element. Subclasses call this first and parse their own
	/// children only when it returns false. A Require element counts as taken even when
	/// CreateFromXml gives null.
	/// </summary>
	protected virtual bool ParseXmlElement(XmlElement element)
	{
		if (element.Name == "Require")
		{
			FLootRequirement req = FLootRequirement.CreateFromXml(element);
			if (req != null)
			{
                Requirements.Add(req);
			}
			
			return true;
		}

        return false;
	}

	/// <summary>
	/// Runs after all children are read; returning false makes LoadXml report failure.
	/// </summary>
	protected virtual bool PostLoadXml()
	{
		return true;
	}
}
