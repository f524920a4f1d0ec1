/*
 * Loads card definitions from XML into FCard objects, each holding an ordered list of FCardLevel
 * entries read from a Levels element, plus two display descriptions. Levels are cumulative XP
 * thresholds. Most level, progress, cost and XP-needed queries walk the list in order and stop at
 * the first threshold the XP has not reached. Each FCardLevel falls back on the manager's
 * DefaultCardLevels entry at the same index for XP, costs and recipes. Upgrade requirements are
 * checked against both that default entry and the card's own level. ApplyWithXP applies each
 * reached level's effects once and records the applied levels on the player.
 */
using System;
using System.Xml;
using System.Collections.Generic;

using UnityEngine;

/////////////////////////////////////////////////////////

public class FCardLevel
{
	public static int cDefaultManaCost = FCardManager.DefaultManaCost;

	public int CostToPlay { get; set; }

	public int XP { get; set; }

	public int UpgradeCost { get; set; }

	/// <summary>
	/// Effects that Apply runs on the player once this level's requirements pass.
	/// </summary>
	protected List<FUpgradeEffect> mEffects = new List<FUpgradeEffect>();

	public List<FUpgradeEffect> Effects { get { return mEffects; } }

	public string UpgradeString { get; set; }
	public string UpgradeData0 { get; set; }
	public string UpgradeData1 { get; set; }
	public string UpgradeData2 { get; set; }

	public List<FLootRequirement> Requirements = new List<FLootRequirement>();

	public Dictionary<string, int> Recipes = new Dictionary<string, int>();

	/////////////////////////////////////////////////////////
	// public

	public static FCardLevel CreateFromXmlNode(FCardManager manager, XmlElement root, int level)
	{
		FCardLevel newObject = new FCardLevel();

		// Fallback upgrade cost doubles for each level above 1, so level 2 gives 500 and level 3
		// gives 1000, while level 1 is forced to 25000. These values are used only when the
		// manager has no default level at this index.
		int defaultCardUpgradeCost = 250;
		for (int l = 1; l < level; l++)
		{
			defaultCardUpgradeCost *= 2;
		}
		if (level == 1)
		{
			defaultCardUpgradeCost = 25000;
		}

		int defaultXP = 1;
		int defaultCostToUpgrade = defaultCardUpgradeCost;
		int defaultCostToPlay = FCardManager.DefaultManaCost;

		// Levels are 1-based, so level 1 maps to index 0, and level 0 or below is clamped to index
		// 0.
		int levelIndex  = Mathf.Max(level - 1, 0);
		Dictionary<string, int> defaultRecipes = new Dictionary<string, int>();
		if (manager.DefaultCardLevels != null && manager.DefaultCardLevels.Count > levelIndex )
		{
			defaultXP = manager.DefaultCardLevels[levelIndex].XP;
			defaultCostToUpgrade = manager.DefaultCardLevels[levelIndex].UpgradeCost;
			defaultCostToPlay = manager.DefaultCardLevels[levelIndex].CostToPlay;
			// The default dictionary is only read here; its entries are copied into the new level
			// below, so the two dictionaries are not shared.
			defaultRecipes = manager.DefaultCardLevels[levelIndex].Recipes;
		}

		// Attributes on the Level element override the defaults gathered above.
		newObject.CostToPlay = root.GetAttrib("CostToPlay", defaultCostToPlay);
		newObject.XP = root.GetAttrib("XP", defaultXP);
		newObject.UpgradeCost = root.GetAttrib("UpgradeCost", defaultCostToUpgrade);
		newObject.UpgradeString = root.GetAttrib("UpgradeString", string.Empty);
		newObject.UpgradeData0 = root.GetAttrib("UpgradeData0", string.Empty);
		newObject.UpgradeData1 = root.GetAttrib("UpgradeData1", string.Empty);
		newObject.UpgradeData2 = root.GetAttrib("UpgradeData2", string.Empty);

		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
				continue;

			XmlElement element = node as XmlElement;

			// Only Effect, Require and Recipe children are read; other elements are ignored, and a
			// null parse result is dropped.
			if (node.Name == "Effect")
			{
				FUpgradeEffect upgradeEffect = FUpgradeEffect.CreateFromXmlNode(element);
				if (upgradeEffect != null)
				{
					newObject.Effects.Add(upgradeEffect);
				}
			}
			else if (node.Name == "Require")
			{
				FLootRequirement requirement = FLootRequirement.CreateFromXml(element);
				if (requirement != null)
				{
					newObject.Requirements.Add(requirement);
				}
			}
			else if (node.Name == "Recipe")
			{
				string name = element.GetAttrib("Name", string.Empty);
				int count = element.GetAttrib("Count", 1);

				if (name != string.Empty)
				{
					// Dictionary.Add throws if one level lists the same recipe Name twice; a
					// Recipe without a Name is skipped.
					newObject.Recipes.Add(name, count);
				}
			}
		}

		// The defaults apply only when this element gave no valid Recipe. A single own recipe
		// replaces the whole default set instead of merging with it.
		if(newObject.Recipes.Count <= 0)
		{
			foreach (var pair in defaultRecipes)
			{
				newObject.Recipes.Add(pair.Key, pair.Value);
			}
		}

		return newObject;
	}

	/// <summary>
	/// Every requirement must pass, each evaluated with a fresh FLootContext, and the check stops
	/// at the first failure. An empty list passes.
	/// </summary>
	public bool CheckRequirements(FPlayer player)
	{
		int numRequirements = Requirements.Count;
		for (int i = 0; i < numRequirements; i++)
		{
			bool passed = Requirements[i].Evaluate(new FLootContext(player));
			if (!passed)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Unlike CheckRequirements, this evaluates every requirement and joins the fail text of each
	/// failing one, each line ending in a newline. The result is empty when all pass.
	/// </summary>
	public string GetFailedRequirement(FPlayer player)
	{
		string str = string.Empty;

		int numRequirements = Requirements.Count;
		for (int i = 0; i < numRequirements; i++)
		{
			bool passed = Requirements[i].Evaluate(new FLootContext(player));
			if (!passed)
			{
				str += Requirements[i].GetFailString() + "\n";
			}
		}
		return str;
	}

	/// <summary>
	/// If any requirement fails, no effect is applied and the caller is not told.
	/// </summary>
	public void Apply(FPlayer player)
	{
		if (CheckRequirements(player))
		{
			for (int i = 0; i < mEffects.Count; i++)
			{
				mEffects[i].ApplyPlayer(player);
			}
		}
	}

	/// <summary>
	/// A custom UpgradeString, formatted with the three data values, takes precedence; otherwise
	/// there is one line per effect.
	/// </summary>
	public string GetUpgradeString()
	{
		string str = string.Empty;
		if (UpgradeString.Valid())
		{
			str = FLoc.Format(UpgradeString, UpgradeData0, UpgradeData1, UpgradeData2);
		}
		else if (Effects != null)
		{
			for (int i = 0; i < Effects.Count; i++)
			{
				str += Effects[i].GetApplyInfo() + "\n";
			}
		}

		return str;
	}

}

public class FCard
{
	/////////////////////////////////////////////////////////
	// Public

	public string Name { get; set; }

	public FItemType ItemType { get; set; }

	public string Portrait { get; set; }

	public string VisibleName { get; set; }

	public string Details { get; set; }

	public bool StartsUnlocked { get; set; }

	public bool Consumable { get; set; }

	public enum RarityTypes
	{
		Common,
		Uncommon,
		Rare,
		Unknown, //Also the default rarity in case the card doesn't have a rarity attribute set
		Any
	};

	/// <summary>
	/// Stays Unknown until LoadXml parses a Rarity attribute.
	/// </summary>
	protected RarityTypes mRarity = RarityTypes.Unknown;

	public RarityTypes Rarity
	{
		get { return mRarity; }
		set { mRarity = value; }
	}

	public int NumLevels
	{
		get { return mCardLevels.Count; }
	}

	protected List<FCardLevel> mCardLevels = new List<FCardLevel>();

	public List<FCardLevel> LevelInfo { get { return mCardLevels; } }

	/// <summary>
	/// Buy price used when the card element has no CostToBuy attribute.
	/// </summary>
	protected static int cCostToBuy = 20;

	public int CostToBuy { get; set; }

	public bool CanBeAmbassador { get; set; }

	public string SoundSet { get; set; }

	public string Faction { get; set; }

	public virtual bool LoadXml(FCardManager manager, XmlElement root)
	{
		Name = root.GetAttrib("Name", string.Empty);

		// Name is the only required attribute; without it loading stops and the card should be
		// discarded. Name also keys localisation and player XP lookups.
		if (!Name.Valid())
		{
			return false;
		}

		string itemTypeString = root.GetAttrib("ItemType", string.Empty);
		if (itemTypeString.Valid())
		{
			ItemType = FApp.ItemTypeManager.GetDefaultType(itemTypeString);
		}
		else
		{
			ItemType = null;
		}

		Portrait = root.GetAttrib("Portrait", string.Empty);
		// Because the test is Contains, any value holding ".png" anywhere is kept as is; "hero"
		// becomes "hero.png".
		if (Portrait.Valid() && !Portrait.Contains(".png"))
		{
			Portrait = Portrait + ".png";
		}

		VisibleName = FLoc.GetString("Card." + Name + ".VisibleName", true);
		Details = FLoc.GetString("Card." + Name + ".Details", true);

		string rarity = root.GetAttrib("Rarity", "Unknown");
		// EnumTryParse writes into mRarity by ref; on failure the rarity is reset to Unknown.
		if (!FUtil.EnumTryParse(rarity, ref mRarity))
		{
			Rarity = RarityTypes.Unknown;
		}

		Consumable = root.GetAttrib("Consumable", false);

		CostToBuy = root.GetAttrib("CostToBuy", cCostToBuy);

		CanBeAmbassador = root.GetAttrib("CanBeAmbassador", false);

		SoundSet = root.GetAttrib("SoundSet", (string)null);

		Faction = root.GetAttrib("Faction", "Any");

		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
				continue;

			XmlElement element = node as XmlElement;

			if (node.Name == "Levels")
			{
				// Each Levels element appends to the same list, but level numbering restarts at 1
				// for each call, so default levels are matched from index 0 again.
				LoadCardLevels(manager, element, mCardLevels);
			}
			else if (node.Name == "VisualInfo")
			{
				FVisualInfo visInfo = FVisualInfo.CreateFromXmlNode(element);
				// A later VisualInfo of the same type replaces an earlier one.
				if (visInfo.Type == FVisualInfo.VisualInfoTypes.Display)
				{
					mVisualInfo = visInfo;
				}
				if (visInfo.Type == FVisualInfo.VisualInfoTypes.DetailedDisplay)
				{
					mDetailedVisualInfo = visInfo;
				}
			}
		}

		// After loading, both visual infos are non-null, falling back to constructor defaults.
		if (mVisualInfo == null)
		{
			mVisualInfo = new FVisualInfo();
		}

		if (mDetailedVisualInfo == null)
		{
			mDetailedVisualInfo = new FVisualInfo();
		}

		StartsUnlocked = root.GetAttrib("StartsUnlocked", false);

		return true;
	}

	public static void LoadCardLevels(FCardManager manager, XmlElement root, List<FCardLevel> cardLevels)
	{
		// Numbering counts only Level elements, so the n-th Level child takes its defaults from
		// DefaultCardLevels index n-1.
		int level = 1;
		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
				continue;

			XmlElement element = node as XmlElement;
			if (node.Name == "Level")
			{
				FCardLevel newLevel = FCardLevel.CreateFromXmlNode(manager, element, level);
				cardLevels.Add(newLevel);
				level = level + 1;
			}
		}
	}

	public int GetLevel(FPlayer player)
	{
		// A null player gives 1, and so does a card with no levels. Otherwise counting starts at 0
		// and adds one per leading threshold reached, skipping null entries. Example: thresholds
		// 0, 10, 30 and 15 XP give 2. This differs from GetLevelForXP, which returns 0 for 0 XP.
		int level = 1;
		if (player != null)
		{
			if (mCardLevels.Count > 0)
			{
				level = 0;
			}

			int xp = player.GetCardXP(Name);
			for (int i = 0; i < mCardLevels.Count; i++)
			{
				if (mCardLevels[i] != null)
				{
					if (xp >= mCardLevels[i].XP)
					{
						level = level + 1;
					}
					else
					{
						break;
					}
				}
			}
		}
		return level;
	}

	public int GetCount(FPlayer player)
	{
		if (player != null)
		{
			return player.GetCardCount(Name);
		}

		return 0;
	}

	public bool CheckCardLevelRequirements(int i, FPlayer player)
	{
		// The index is 0-based. The manager's default level must pass first, then the card's own
		// level. An index past either list counts as passing for that list.
		bool canUpgrade = true;
		if (i < FApp.CardManager.DefaultCardLevels.Count)
		{
			canUpgrade = FApp.CardManager.DefaultCardLevels[i].CheckRequirements(player);
		}
		if (canUpgrade && i < mCardLevels.Count)
		{
			canUpgrade = mCardLevels[i].CheckRequirements(player);
		}

		return canUpgrade;
	}

	public void Unlock(FPlayer player, FPlayerData playerData, int count = 1)
	{
		// Only human players get the card recorded in playerData.
		if (player.IsHuman)
		{
			playerData.UnlockCard(Name, count, null);
		}
	}

	public bool CanUpgrade(int level, FPlayer player)
	{
		if (CheckCardLevelRequirements(level, player))
		{
			return true;
		}

		return false;
	}

	public string GetFailedReqirement(int level, FPlayer player)
	{
		string str = string.Empty;
		// Fail text from the default level takes precedence; the card's own level is consulted
		// only when the default gives none.
		if (level < FApp.CardManager.DefaultCardLevels.Count)
		{
			str = FApp.CardManager.DefaultCardLevels[level].GetFailedRequirement(player);
		}
		if (!str.Valid())
		{
			str = mCardLevels[level].GetFailedRequirement(player);
		}

		return str;
	}

	public int GetMaxUpgradeCount(int count, int curXP, FPlayer player)
	{
		// Limits how much XP may be added so the card does not pass a level whose requirements
		// fail. Example: thresholds 10, 30, 60, curXP 15, count 50. curLevel is 0 and endLevel is
		// 2. If all levels pass, the last passing level wins, giving 60-15=45. If only level 0
		// passes, 10-15=-5 is clamped to 0.
		int curLevel = GetLevelForXP(curXP) - 1;
		int endLevel = GetLevelForXP(curXP + count) - 1;

		if (curLevel == endLevel)
		{
			return count;
		}

		int desiredLevel = mCardLevels.Count - 1;
		if (endLevel < mCardLevels.Count - 1)
		{
			desiredLevel = endLevel;
		}

		if (curLevel < 0)
		{
			curLevel = 0;
		}

		// Stays 1 if no level in the range passes its requirements; the result is finally clamped
		// to 0..count.
		int maxCount = 1;
		for (int i = curLevel; i <= desiredLevel; i++)
		{
			if (mCardLevels[i] != null && CheckCardLevelRequirements(i, player))
			{
				maxCount = mCardLevels[i].XP - curXP;
			}
		}

		if (maxCount > count)
		{
			maxCount = count;
		}

		if (maxCount < 0)
		{
			maxCount = 0;
		}
		
		return maxCount;
	}

	public float GetProgressToNextLevel(FPlayerData playerData = null)
	{
		if (playerData == null)
		{
			playerData = FApp.PlayerData;
		}

		// Fraction of the way from the previous threshold to the first unreached one, plus 10% of
		// the remainder, so a pending level yields 0.1..1. Example: thresholds 10, 30 and 15 XP
		// give 5/20=0.25, plus 0.075, which is 0.325. Once every threshold is reached, or when
		// there are no levels, the result is 1.
		float progress = 1.0f;
		int xp = playerData.GetCardXP(Name);
		for (int i = 0; i < mCardLevels.Count; i++)
		{
			if (mCardLevels[i] != null && xp < mCardLevels[i].XP)
			{
				int progress1 = mCardLevels[i].XP - xp;
				int progress2 = mCardLevels[i].XP;
				if (i > 0)
				{
					progress2 -= mCardLevels[i - 1].XP;
				}
				int progress3 = progress2 - progress1;
				if (progress2 > 0)
				{
					progress = ((float)(progress3) / (progress2));
					progress = Mathf.Clamp01(progress);

					float menuBar = (1.0f - progress) * 0.1f;
					progress += menuBar;
				}

				break;
			}
		}

		return progress;
	}

	public int GetCostToUpgrade(FPlayerData playerData = null)
	{
		if (playerData == null)
		{
			playerData = FApp.PlayerData;
		}

		// Returned when every threshold is reached, there are no levels, or two thresholds are
		// equal.
		const int defaultCost = 50;
		int costToUpgrade = defaultCost;
		int xp = playerData.GetCardXP(Name);
		for (int i = 0; i < mCardLevels.Count; i++)
		{
			if (mCardLevels[i] != null && xp < mCardLevels[i].XP)
			{
				int progress1 = mCardLevels[i].XP - xp;
				int progress2 = mCardLevels[i].XP;
				if (i > 0)
				{
					progress2 -= mCardLevels[i - 1].XP;
				}
				int progress3 = progress2 - progress1;
				if (progress2 > 0)
				{
					// The next level's UpgradeCost is scaled by the fraction still missing,
					// floored, with a minimum of 1. Example: thresholds 10, 30, UpgradeCost 200
					// and 15 XP give 0.75*200=150.
					float fProgress = 1f - ((float)(progress3) / (progress2));
					float fCost = (mCardLevels[i].UpgradeCost * fProgress);
					costToUpgrade = Mathf.Max(Mathf.FloorToInt(fCost), 1);
				}

				break;
			}
		}

		return costToUpgrade;
	}

	public int GetLevelForXP(int xp)
	{
		// Consumables are always level 1. 0 XP gives 0 even when the first threshold is 0.
		if (Consumable)
		{
			return 1;
		}

		if (xp == 0)
		{
			return 0;
		}

		// Example with thresholds 10, 30: 5 XP gives 0, 10 gives 1, 20 gives 1, 30 gives 2 and 99
		// gives 2 (the count).
		for (int i = 0; i < mCardLevels.Count; i++)
		{
			if (mCardLevels[i] != null)
			{
				if (xp < mCardLevels[i].XP)
				{
					return i;
				}
				else if (xp == mCardLevels[i].XP)
				{
					return i + 1;
				}
			}
		}

		return mCardLevels.Count;
	}

	public float GetProgressForXP(int xp)
	{
		// Same fraction as GetProgressToNextLevel but without clamping or the 10% bonus; it is 1
		// past the last threshold.
		float progress = 1f;
		for (int i = 0; i < mCardLevels.Count; i++)
		{
			if (mCardLevels[i] != null && xp < mCardLevels[i].XP)
			{
				int progress1 = mCardLevels[i].XP - xp;
				int progress2 = mCardLevels[i].XP;
				if (i > 0)
				{
					progress2 -= mCardLevels[i - 1].XP;
				}
				int progress3 = progress2 - progress1;
				if (progress2 > 0)
				{
					progress = ((float)(progress3) / (progress2));
				}
				break;
			}
		}

		return progress;
	}

	public int GetXPNeededForNextLevel(FPlayerData playerData = null)
	{
		if (playerData == null)
		{
			playerData = FApp.PlayerData;
		}

		// Stays 0 when every threshold is already reached.
		int needed = 0;

		if (Consumable)
		{
			return 1;
		}

		int xp = playerData.GetCardXP(Name);
		for (int i = 0; i < mCardLevels.Count; i++)
		{
			if (mCardLevels[i] != null && xp < mCardLevels[i].XP)
			{
				needed = mCardLevels[i].XP - xp;
				break;
			}
		}

		return needed;
	}

	public int GetXPForMaxLevel(FPlayer player, bool checkRequirements = false)
	{
		int maxXP = 0;

		if (Consumable)
		{
			return 1;
		}

		if (player == null)
		{
			return 1;
		}

		// The highest level index whose requirements pass wins; the scan does not stop at a
		// failing level.
		if (checkRequirements)
		{
			for (int i = 0; i < mCardLevels.Count; i++)
			{
				if (CheckCardLevelRequirements(i, player))
				{
					maxXP = mCardLevels[i].XP;
				}
			}
		}
		else
		{
			maxXP = mCardLevels[mCardLevels.Count - 1].XP;
		}

		return maxXP;
	}

	public int GetXPForLevel(int level)
	{
		int neededXP = 0;

		if (Consumable)
		{
			return 1;
		}

		// The level is 1-based. Levels at or past the count clamp to the last threshold, and level
		// 0 or below yields 0.
		if (mCardLevels.Count > 0 && level >= mCardLevels.Count && mCardLevels[mCardLevels.Count - 1] != null)
		{
			return mCardLevels[mCardLevels.Count - 1].XP;
		}

		for (int i = 0; i < mCardLevels.Count; i++)
		{
			if (mCardLevels[i] != null && level == i + 1)
			{
				neededXP = mCardLevels[i].XP;
				break;
			}
		}

		return neededXP;
	}

	public void Apply(FPlayer player)
	{
		if (player == null)
		{
			return;
		}

		int xp = player.GetCardXP(Name);

		ApplyWithXP(player, xp);
	}

	public void ApplyWithXP(FPlayer player, int xp)
	{
		if (player == null)
		{
			return;
		}

		// AppliedCardLevels holds FCardLevel instances, so repeated calls apply each reached level
		// once. A level is recorded even when FCardLevel.Apply skipped its effects for failed
		// requirements, so later calls do not retry it.
		for (int i = 0; i < mCardLevels.Count; i++)
		{
			if (mCardLevels[i] != null)
			{
				if (xp >= mCardLevels[i].XP)
				{
					if (!player.AppliedCardLevels.Contains(mCardLevels[i]))
					{
						mCardLevels[i].Apply(player);
						player.AppliedCardLevels.Add(mCardLevels[i]);
					}
				}
				else
				{
					break;
				}
			}
		}
	}

	public int GetCostForXP(int xp)
	{
		int level = GetLevelForXP(xp);
		return GetCostForLevel(level);
	}

	public int GetCostForLevel(int level)
	{
		// A 1-based level is clamped into the list: levels 0 and 1 both use index 0, and level 5
		// on a three-level card uses index 2.
		int levelIndex = Mathf.Min(mCardLevels.Count - 1, Mathf.Max(0, level - 1));
		return mCardLevels[levelIndex].CostToPlay;
	}

	public Dictionary<string, int> GetRecipesForNextLevel(FPlayer player)
	{
		if (player == null)
		{
			return null;
		}

		// GetLevel is 1-based, and using it as a 0-based index selects the level after the current
		// one. It is null once the last level is reached.
		int level = GetLevel(player);
		if (level >= NumLevels)
		{
			return null;
		}
		return GetRecipesForLevel(level);
	}

	public Dictionary<string, int> GetRecipesForLevel(int level)
	{
		if (level < 0 || level >= mCardLevels.Count)
		{
			return null;
		}
		return mCardLevels[level].Recipes;
	}

	public bool HaveRecipesToUpgrade(FPlayer player, Dictionary<string, int> inventory)
	{
		if (player == null || inventory == null)
		{
			return false;
		}
		Dictionary<string, int> recipes = GetRecipesForNextLevel(player);

		if (recipes == null)
		{
			return false;
		}

		// Each recipe must be in the inventory with at least the required count, and a missing key
		// fails. An empty recipe set returns true.
		foreach (var pair in recipes)
		{
			int count = 0;
			if (inventory.TryGetValue(pair.Key, out count))
			{
				if (pair.Value > count)
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		return true;
	}

	public FItemType GetHeroItemType()
	{
		// The item type counts as a hero only when its first item exists and is badged.
		if (ItemType == null || ItemType.Items == null || ItemType.Items[0] == null || !ItemType.Items[0].Badged)
		{
			return null;
		}
		return ItemType.Items[0];
	}

	//--------------------------------------

	protected FVisualInfo mVisualInfo;

	public FVisualInfo VisualInfo
	{
		get
		{
			return mVisualInfo;
		}
	}

	protected FVisualInfo mDetailedVisualInfo;

	public FVisualInfo DetailedVisualInfo
	{
		get
		{
			return mDetailedVisualInfo;
		}
	}

	//--------------------------------------

	public bool IsLocked(FPlayer player)
	{
		// Unlock state is read from the global FApp.PlayerData, not from the player passed in;
		// non-human players are never locked.
		if (player.IsHuman)
		{
			return !FApp.PlayerData.IsCardUnlocked(Name);
		}
		return false;
	}

	public bool IsNew()
	{
		return FApp.PlayerData.IsCardNew(Name);
	}

	public void SetNew(bool v)
	{
		FApp.PlayerData.SetCardNew(Name, v);
	}

	public string GetPortrait()
	{
		// Falls back from the card portrait to the item type's portrait, then to its icon, and
		// gives empty when there is no item type.
		if (Portrait.Valid())
		{
			return Portrait;
		}

		if (ItemType == null)
		{
			return string.Empty;
		}

		if (ItemType.Portrait.Valid())
		{
			return ItemType.Portrait;
		}

		return ItemType.Icon;
	}
} // FCard
