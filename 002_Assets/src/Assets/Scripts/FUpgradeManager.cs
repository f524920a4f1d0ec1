/*
 * Loads upgrades and upgrade categories from one XML asset and answers queries about them for a
 * given player's data. CreateFromXmlFile loads every element first and then runs FixupCategories,
 * because ranks and category membership rely on all upgrades already being present. Upgrades are
 * keyed by name; categories are kept both keyed by name and in file order, and the ordered list
 * drives wrap-around category navigation. The counting and random-pick queries walk categories
 * rather than the upgrade dictionary.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

public class FUpgradeManager
{
	protected Dictionary<string, FUpgrade> mUpgrades = new Dictionary<string, FUpgrade>();
	protected Dictionary<string, FUpgradeCategory> mUpgradeCategories = new Dictionary<string, FUpgradeCategory>();
	/// <summary>
	/// Holds the same objects as mUpgradeCategories, but in the order they appear in the file.
	/// </summary>
	protected List<FUpgradeCategory> mUpgradeCategoriesList = new List<FUpgradeCategory>();
	
	public Dictionary<string, FUpgrade> Upgrades { get { return mUpgrades; } }
	public Dictionary<string, FUpgradeCategory> UpgradeCategories { get { return mUpgradeCategories; } }
	public List<FUpgradeCategory> UpgradeCategoriesList { get { return mUpgradeCategoriesList; } }
	
	public static FUpgradeManager CreateFromXmlFile(string filename)
	{
		FUpgradeManager upgradeManager = new FUpgradeManager();
		
		// Only a failed asset load makes this return null, because LoadXml always reports success.
		XmlElement root = FUtil.LoadXmlAsset(filename);
		if (root == null)
			return null;
		
		bool ok = upgradeManager.LoadXml(root);
		if (!ok)
			return null;
		
		// do some post-load fixup of stuff that depends on other upgrades being loaded/existing in the upgrade manager list
		upgradeManager.FixupCategories();
		
		return upgradeManager;
	}
	
	protected void FixupCategories()
	{
		// Only upgrades with a category name get a rank and are added to a category; an unknown
		// category name is skipped.
		foreach (KeyValuePair<string, FUpgrade> kvp in Upgrades)
		{
			FUpgrade u = kvp.Value;
			if (u == null || !FUtil.Valid(u.CategoryName))
				continue;
			
			// recalc rank now
			u.CalculateRank(this);
			
			// stuff everyone in a category
			FUpgradeCategory uc = GetUpgradeCategory(u.CategoryName);
			if (uc != null)
				uc.AddUpgrade(u);
		}
	}
	
	public bool LoadXml(XmlElement root)
	{
		// Non-element nodes are skipped and unknown element names are ignored; an element whose
		// own load fails is dropped silently.
		foreach (XmlNode child in root.ChildNodes)
		{
			if (child.NodeType != XmlNodeType.Element)
				continue;
			
			if (child.Name == "Upgrade")
			{
				FUpgrade upgrade = new FUpgrade();
				bool ok = upgrade.LoadXml(child as XmlElement);
				if (ok)
					mUpgrades.Add(upgrade.Name, upgrade);
			}
			else if (child.Name == "Category")
			{
				FUpgradeCategory upgradeCategory = new FUpgradeCategory();
				bool ok = upgradeCategory.LoadXml(child as XmlElement);
				if (ok)
				{
					mUpgradeCategories.Add(upgradeCategory.Name, upgradeCategory);
					mUpgradeCategoriesList.Add(upgradeCategory);
				}
			}
		}
		
		return true;
	}
	
	public FUpgrade GetUpgrade(string name)
	{
		if (name == null)
			return null;
		
		FUpgrade upgrade;
		if (!mUpgrades.TryGetValue(name, out upgrade))
			return null;
		
		return upgrade;
	}
	
	public FUpgradeCategory GetUpgradeCategory(string name)
	{
		if (name == null)
			return null;
		
		FUpgradeCategory upgradeCategory;
		if (!mUpgradeCategories.TryGetValue(name, out upgradeCategory))
			return null;
		
		return upgradeCategory;
	}
	
	/// <summary>
	/// Wraps around: with three categories, the one at index 2 yields index 0; a category not in
	/// the list yields null.
	/// </summary>
	public FUpgradeCategory GetNextUpgradeCategory(FUpgradeCategory uc)
	{
		for (int i = 0; i < mUpgradeCategoriesList.Count; ++i)
		{
			if (mUpgradeCategoriesList[i] == uc)
			{
				if (i < mUpgradeCategoriesList.Count - 1)
					return mUpgradeCategoriesList[i + 1];
				else
					return mUpgradeCategoriesList[0];	// wrap to beginning
			}
		}
		
		return null;	// not found
	}
	
	/// <summary>
	/// Wraps around: the first category yields the last one; a category not in the list yields
	/// null.
	/// </summary>
	public FUpgradeCategory GetPreviousUpgradeCategory(FUpgradeCategory uc)
	{
		for (int i = 0; i < mUpgradeCategoriesList.Count; ++i)
		{
			if (mUpgradeCategoriesList[i] == uc)
			{
				if (i > 0)
					return mUpgradeCategoriesList[i - 1];
				else
					return mUpgradeCategoriesList[mUpgradeCategoriesList.Count - 1];	// wrap to end
			}
		}
		
		return null;	// not found
	}
	
	public void ApplyOwnedUpgrades(FPlayerData playerData)
	{
		foreach (KeyValuePair<string, FUpgrade> kvp in mUpgrades)
		{
			FUpgrade u = kvp.Value;
			// Customization upgrades are left out, so only owned normal upgrades are applied to
			// the player data.
			if (u.IsOwned(playerData) && !u.IsCustomization)	// don't re-apply customizations...only normal upgrade become part of the playerData
				u.Apply(playerData);
		}
	}
	
	// This counts total upgrades (including customization upgrades) so make sure you pass false in for includeCustomizations if you're using this for a common "how many upgrades" use case
	public int GetAvailableAndAffordableUpgradeCount(FPlayerData playerData, string forCategory = "", bool includeCustomizations = true)
	{
		// A category name that is empty or unknown falls back to the total over all categories.
		if (!string.IsNullOrEmpty(forCategory) && mUpgradeCategories.ContainsKey(forCategory))
		{
			FUpgradeCategory c = mUpgradeCategories[forCategory];
			return c.GetAvailableAndAffordableUpgradeCount(playerData, includeCustomizations);
		}
		
		int count = 0;
		foreach (KeyValuePair<string, FUpgradeCategory> kvp in mUpgradeCategories)
		{
			FUpgradeCategory uc = kvp.Value;
			count += uc.GetAvailableAndAffordableUpgradeCount(playerData, includeCustomizations);
		}
		
		return count;
	}
	
	public int GetNewUpgradeCount(FPlayerData playerData)
	{
		int count = 0;
		foreach (KeyValuePair<string, FUpgrade> kvp in mUpgrades)
		{
			FUpgrade u = kvp.Value;
			if (u.IsNew())
				++count;
		}
		
		return count;
	}
	
	public FUpgrade GetRandomAvailableAndAffordableUpgrade(FPlayerData playerData, bool skipViewed = false, bool allowCustomizations = true)
	{
		List<FUpgrade> upgrades = new List<FUpgrade>();
		foreach (KeyValuePair<string, FUpgradeCategory> kvp in mUpgradeCategories)
		{
			FUpgradeCategory uc = kvp.Value;
			// Every category appends its matches to the shared list, so the random pick is uniform
			// over upgrades, not over categories; an empty list returns null.
			uc.GetAvailableAndAffordableUpgrades(playerData, upgrades, true, skipViewed, allowCustomizations);
		}
		
		if (upgrades.Count > 0)
		{
			int index = FRandom.Generic.RangeIntExclusive(0, upgrades.Count);
			return upgrades[index];
		}

		return null;
	}
	
	public void ResetUpgradeableData()
	{
		foreach (KeyValuePair<string, FUpgrade> kvp in mUpgrades)
		{
			FUpgrade u = kvp.Value;
			u.Reset();
		}
	}

	public FUpgrade FindChildUpgrade(FUpgrade u)
	{
		if (u == null)
			return null;
		
		foreach (KeyValuePair<string, FUpgrade> kvp in mUpgrades)
		{
			FUpgrade u2 = kvp.Value;
			// Returns the first upgrade whose Prereq is this upgrade's name; with several such
			// upgrades, which one is found follows dictionary enumeration order.
			if (u2.Prereq == u.Name)
				return u2;
		}
		
		return null;
	}

    public static int mUpgradeFlowCheckCounter = 0;
    public static int cUpgradeFlowCheckCount = 4;
    public bool CheckForUpgradeFlow()
    {
        // The counter is decremented but never goes below zero: from 2, the first call gives 1 and
        // false, the next gives 0 and true, and later calls stay at 0 and true.
        mUpgradeFlowCheckCounter = Math.Max(mUpgradeFlowCheckCounter - 1, 0);
        if (mUpgradeFlowCheckCounter <= 0)
        {
            return true;
        }

        return false;
    }
}
