/*
 * Builds a defense definition from one XML element. Its attributes fill the string properties, and
 * every Level element under a Levels child becomes one entry in a per-level list, indexed from 0
 * in document order. Callers query a level through the bool-returning getters, which report
 * whether that level exists. GetItemType turns a level's ItemType attribute into an item type
 * through FApp.ItemTypeManager, and Valid ties these together by requiring a name, a type and a
 * resolvable item type at level 0.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FDefense
{
	/// <summary>
	/// One parsed Level element; mSquadName holds the element's ItemType attribute.
	/// </summary>
	protected class DefenseLevelData
	{
		public int mCost;
		public int mBuildTime;
		public string mSquadName;
	}

	public string Name { get; set; }
	public string DefenseType { get; set; }
	public string TabType { get; set; }
	public string Portrait { get; set; }
	public string Icon { get; set; }
	public string CageItemType { get; set; }

	protected string mVisibleName = string.Empty;
	public string VisibleName
	{
		get
		{
			// Looked up lazily and cached; while the cached text is not valid the lookup repeats
			// on each read. For Name "Wall" the key is "Defense.Wall.VisibleName".
			if (!FUtil.Valid(mVisibleName) && FUtil.Valid(Name))
			{
				mVisibleName = FLoc.GetString(string.Format("Defense.{0}.VisibleName", Name), false);
			}
			
			return mVisibleName;
		}
	}

	protected List<DefenseLevelData> mLevelData = new List<DefenseLevelData>();

	public static FDefense CreateFromXmlNode(XmlElement root)
	{
		FDefense result = new FDefense();

		result.Name = root.GetAttrib("Name", string.Empty);
		result.DefenseType = root.GetAttrib("Type", string.Empty);
		result.TabType = root.GetAttrib("TabType", string.Empty);
		result.Portrait = root.GetAttrib("Portrait", string.Empty);
		result.Icon = root.GetAttrib("Icon", string.Empty);
		result.CageItemType = root.GetAttrib("CageItemType", string.Empty);

		// Several Levels children append to the same list, so their Level elements are numbered
		// consecutively.
		foreach (XmlNode childNode in root.ChildNodes)
		{
			if (childNode.NodeType != XmlNodeType.Element)
				continue;

			XmlElement childElement = childNode as XmlElement;
			if (childElement.Name == "Levels")
			{
				ParseLevelNodes(childElement, result);
			}
		}

		return result;
	}

	protected static void ParseLevelNodes(XmlElement root, FDefense defense)
	{
		foreach (XmlNode childNode in root.ChildNodes)
		{
			if (childNode.NodeType != XmlNodeType.Element)
				continue;

			XmlElement childElement = childNode as XmlElement;
			if (childElement.Name != "Level")
				continue;

			DefenseLevelData levelData = new DefenseLevelData();
			// Missing attributes default to 0 cost, 0 seconds and an empty item type, and such a
			// level still takes an index.
			levelData.mCost = childElement.GetAttrib("Cost", 0);
			levelData.mBuildTime = childElement.GetAttrib("BuildTimeInSeconds", 0);
			levelData.mSquadName = childElement.GetAttrib("ItemType", string.Empty);
			defense.mLevelData.Add(levelData);
		}
	}

	public bool Valid()
	{
		return FUtil.Valid(Name) && FUtil.Valid(DefenseType) && GetItemType(0) != null;
	}

	protected DefenseLevelData GetLevelData(int level)
	{
		DefenseLevelData result = null;

		// Out-of-range levels give null: with three levels, 0 to 2 resolve while 3 or -1 do not.
		if (level >= 0 && level < mLevelData.Count)
		{
			result = mLevelData[level];
		}

		return result;
	}

	public bool GetCost(int level, out int cost)
	{
		cost = 0;
		DefenseLevelData data = GetLevelData(level);
		if (data != null)
		{
			cost = data.mCost;
		}

		return data != null;
	}

	public bool GetBuildTime(int level, out int seconds)
	{
		seconds = 0;
		DefenseLevelData data = GetLevelData(level);
		if (data != null)
		{
			seconds = data.mBuildTime;
		}

		return data != null;
	}

	public bool GetSquadName(int level, out string squadItemType)
	{
		squadItemType = null;
		DefenseLevelData data = GetLevelData(level);
		if (data != null)
		{
			squadItemType = data.mSquadName;
		}

		// Reports success only for a valid name, so a level that exists with an empty ItemType
		// still returns false.
		return FUtil.Valid(squadItemType);
	}

	public FItemType GetItemType(int level)
	{
		FItemType result = null;
		string itemTypeName;
		if (GetSquadName(level, out itemTypeName))
		{
			// Resolves the level's ItemType name to its default item type; a name with no default
			// type gives null.
			result = FApp.ItemTypeManager.GetDefaultType(itemTypeName);
		}

		return result;
	}

	public bool GetItemType(int level, out FItemType item)
	{
		item = GetItemType(level);
		return item != null;
	}

	public FItemType GetCageItemType()
	{
		// CageItemType is passed as read, without the validity check applied to squad names.
		return FApp.ItemTypeManager.GetDefaultType(CageItemType);
	}
}
