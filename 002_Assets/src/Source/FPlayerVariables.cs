/*
 * Holds player-wide tuning read from one XML asset: level thresholds with their win loot tables, a
 * resource bucket, a few scalar settings and a slot-to-age map. CreateFromXmlFile builds an
 * instance, fills it through LoadXml and makes sure PlayerResources is non-null. GetPlayerLevel
 * and GetWinLootTable then read the level list that LoadXml filled in element order.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FPlayerVariables
{
	// PlayerLevelInfo[i] is what reaching level i + 1 takes (total XP) and gives (a loot table)
	public class LevelInfo
	{
		public int XP;
		public string WinLootTable;
	}

	protected List<LevelInfo> mPlayerLevelInfo = new List<LevelInfo>();
	/// <summary>
	/// Keyed by the Slot attribute of each SlotAges child; a repeated slot keeps the last Age read.
	/// </summary>
	protected Dictionary<int, int> mSlotAges = new Dictionary<int, int>();

	public List<LevelInfo> PlayerLevelInfo { get { return mPlayerLevelInfo; } }
	/// <summary>
	/// Equals the number of PlayerLevels entries loaded, so a player past the last threshold
	/// reports this value as their level.
	/// </summary>
	public int MaxLevel { get { return mPlayerLevelInfo.Count; } }
	public FResourceBucket PlayerResources { get; set; }
	public string AllowSellRecipesLevel { get; set; }
	public int NewOpponentCost { get; set; }
	public float FVPBoatRechargeTime { get; set; }
	public int ManaCostToPlay { get; set; }
	public Dictionary<int, int> SlotAges { get { return mSlotAges; } }

	public static FPlayerVariables CreateFromXmlFile(string filename)
	{
		FPlayerVariables variables = new FPlayerVariables();
		XmlElement root = FUtil.LoadXmlAsset(filename);
		if (root != null)
		{
			variables.LoadXml(root);
		}
		// Covers both a missing asset and an asset without a PlayerResources element, so callers
		// can use the bucket without a null check; LoadXml's return value is not consulted here.
		if (variables.PlayerResources == null)
		{
			variables.PlayerResources = new FResourceBucket();
		}
		return variables;
	}

	/// <summary>
	/// Returns true when at least one level entry exists. Entries are appended to the list, so each
	/// LevelInfo's index follows element order across all PlayerLevels blocks.
	/// </summary>
	public bool LoadXml(XmlElement root)
	{
		AllowSellRecipesLevel = root.GetAttrib("AllowSellRecipesLevel", string.Empty);
		NewOpponentCost = root.GetAttrib("NewOpponentCost", 0);
		FVPBoatRechargeTime = root.GetAttrib("FVPBoatRechargeTime", 0.0f);
		ManaCostToPlay = root.GetAttrib("ManaCostToPlay", 0);

		foreach (XmlNode node in root.ChildNodes)
		{
			XmlElement element = node as XmlElement;
			if (element == null)
			{
				continue;
			}

			if (element.Name == "PlayerResources")
			{
				PlayerResources = FResourceBucket.ParseXML(element);
			}
			else if (element.Name == "PlayerLevels")
			{
				foreach (XmlNode levelNode in element.ChildNodes)
				{
					XmlElement levelElement = levelNode as XmlElement;
					if (levelElement == null)
					{
						continue;
					}
					LevelInfo info = new LevelInfo();
					info.XP = levelElement.GetAttrib("XP", 0);
					info.WinLootTable = levelElement.GetAttrib("WinLootTable", string.Empty);
					mPlayerLevelInfo.Add(info);
				}
			}
			else if (element.Name == "SlotAges")
			{
				foreach (XmlNode slotNode in element.ChildNodes)
				{
					XmlElement slotElement = slotNode as XmlElement;
					if (slotElement != null)
					{
						// A missing Age yields 1 and a missing Slot yields 0, as passed to
						// GetAttrib.
						mSlotAges[slotElement.GetAttrib("Slot", 0)] = slotElement.GetAttrib("Age", 1);
					}
				}
			}
		}
		return mPlayerLevelInfo.Count > 0;
	}

	// the number of levels whose XP is reached; the percent runs from this level's XP to the next one's
	public int GetPlayerLevel(int xp, out float percentToNextLevel)
	{
		int level = 0;
		// Counts levels from the front until one needs more XP than given. With thresholds 100,
		// 250, 500 and xp 300, the loop stops at 2, start is 250, end is 500 and the percent is 50
		// / 250 = 0.2.
		while (level < mPlayerLevelInfo.Count && mPlayerLevelInfo[level].XP <= xp)
		{
			level++;
		}
		// Past the last threshold, for example xp 600 with the thresholds above, the level is 3
		// and the bar reads full.
		if (level >= mPlayerLevelInfo.Count)
		{
			percentToNextLevel = 1.0f;
			return level;
		}
		int start = level == 0 ? 0 : mPlayerLevelInfo[level - 1].XP;
		int end = mPlayerLevelInfo[level].XP;
		// Two equal thresholds would give a zero span, so the bar reads full instead of dividing
		// by zero.
		percentToNextLevel = end > start ? Mathf.Clamp01((float)(xp - start) / (end - start)) : 1.0f;
		return level;
	}

	public string GetWinLootTable(int levelIndex)
	{
		// Index 0 is the table for reaching level 1; out-of-range indexes, including negatives,
		// give an empty string.
		if (levelIndex < 0 || levelIndex >= mPlayerLevelInfo.Count)
		{
			return string.Empty;
		}
		return mPlayerLevelInfo[levelIndex].WinLootTable;
	}
}
