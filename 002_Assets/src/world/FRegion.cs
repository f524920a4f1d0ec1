/*
 * Reads a region from XML, including its names, visuals and campaign levels, and then, in later
 * passes, finishes each level and indexes it for lookup. Calls must go LoadXml, then PostLoad,
 * then name lookups. mLevelDictionary is created in LoadXml but only filled in PostLoad, so
 * GetLevel(string) and GetLevelFromFilename find nothing before then. Level IDs come from
 * FCampaignManager.mNextID, a counter shared across regions, so IDs keep counting from one region
 * to the next in load order.
 */
using System.Collections.Generic;
using System.Xml;


public class FRegion
{
    
	public FRegion()
	{
        
	}

	public string Name
	{ 
		get; set; 
	}
        
	public string NodeName
	{ 
		get; set; 
	}

	public string GOVisual
	{ 
		get; set; 
	}

	public string CorruptedGOVisual
	{ 
		get; set; 
	}


	protected List<FCampaignLevel> mLevels;
	public List<FCampaignLevel> Levels
	{
		get { return mLevels; }
	}
    
	protected Dictionary<string, FCampaignLevel> mLevelDictionary;

	public bool LoadXml(XmlElement root)
	{
		// Name and NodeName must both be present; if either is missing the load fails before any
		// levels are read.
		Name = root.GetAttribute("Name");
		if (FUtil.Valid(Name) == false)
		{
			return false;
		}
        
		NodeName = root.GetAttrib("NodeName", string.Empty);
		GOVisual = root.GetAttrib("GOVisual", string.Empty);
		CorruptedGOVisual = root.GetAttrib("CorruptedGOVisual", string.Empty);

		if (FUtil.Valid(NodeName) == false)
		{
			return false;
		}
        
		mLevels = new List<FCampaignLevel>();
		mLevelDictionary = new Dictionary<string, FCampaignLevel>();
		
		// Only child elements named Level are read; all other elements are ignored.
		foreach (XmlNode subNode in root.ChildNodes)
		{
			if (subNode.NodeType != XmlNodeType.Element)
			{
				continue;
			}

			XmlElement child = subNode as XmlElement;
			if(child.Name == "Level")
			{
				FCampaignLevel level = LoadLevelXml(child);
				if (level == null)
				{
					return false;
				}
			}

		}
        
		return true;
	}

	//Loads a new level from the XML and throws it into the old Levels
	public FCampaignLevel LoadLevelXml(XmlElement child)
	{
		FCampaignLevel level = new FCampaignLevel();
		if (level == null)
		{
			return null;
		}

		// Always set ID from local variable - XML does not set explicitly.
		level.ID = FCampaignManager.mNextID;
		// A level whose LoadXml fails is not added to mLevels and does not advance the counter,
		// but it is still returned. For example, with mNextID at 4, a good level gets ID 4 and
		// moves the counter to 5, while a failed one leaves 4 for the next level.
		bool result = level.LoadXml(child);
		if (result)
		{
			mLevels.Add(level);
			FCampaignManager.mNextID++;
		}
        
		return level;
	}

	public void PostLoad(FCampaignManager mgr)
	{
		// FinishLoad runs on each level before it is keyed, so AlternateKey is read after that
		// step; Dictionary.Add throws if two levels share an AlternateKey.
		for (int i=0; i<mLevels.Count; i++)
		{
			mLevels[i].FinishLoad(mgr);
			mLevelDictionary.Add(mLevels[i].AlternateKey, mLevels[i]);
		}
	}

	public void SetupLevelLinks(FCampaignManager m)
	{
		for (int i=0; i<mLevels.Count; i++)
		{
			mLevels[i].SetupLevelLinks(m);
		}
	}
    
	/// <summary>
	/// Walks the values comparing AlternateKey, the same value PostLoad used as the key, so it
	/// finds the same levels GetLevel(string) does, but by a linear search.
	/// </summary>
	public FCampaignLevel GetLevelFromFilename(string name)
	{
		foreach (KeyValuePair<string, FCampaignLevel> kv in mLevelDictionary)
		{
			if (kv.Value.AlternateKey == name)
			{
				return kv.Value;
			}
		}
        
		return null;
	}

	public FCampaignLevel GetLevel(string name)
	{
		FCampaignLevel level=null; 
		if (mLevelDictionary.TryGetValue(name, out level))
		{
			return level;
		}

		return null;
	}
    
	/// <summary>
	/// Linear search by ID; returns null if LoadXml has not yet created mLevels.
	/// </summary>
	public FCampaignLevel GetLevel(int id)
	{
		if (mLevels != null)
		{
			for (int i=0; i<mLevels.Count; i++)
			{
				if (mLevels[i].ID == id)
				{
					return mLevels[i];
				}
			}
		}
		return null;
	}
	/// <summary>
	/// Matches on ID in the same way as GetLevel(int).
	/// </summary>
	public FCampaignLevel GetStoryLevel(int storyLevel)
	{
		for (int i=0; i<mLevels.Count; i++)
		{
			if (mLevels[i].ID == storyLevel)
			{
				return mLevels[i];
			}
		}
		return null;
	}
}
