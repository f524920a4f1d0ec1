/*
 * Loads one FBuildable per child element of a data file, keyed by its AggregateBuildableType, and
 * answers questions about the player's buildings of each type. Counts, worker availability and
 * popup texts are not stored: each call computes them from FApp.PlayerData.LevelInfo, whose
 * entries carry a building type, level and upgrade state. IsStanding decides which of those
 * entries count in the standing-only counts and the popup totals.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using UnityEngine;

// The buildings the player can place on owned territories (Data/Buildables), by aggregate type (ResourceType + BuildingType).
public class FBuildableManager
{
	/// <summary>
	/// Type keys looked up in mBuildables and LevelInfo: the castle's levels gate MaxCount, and
	/// each standing villager hut supplies one worker.
	/// </summary>
	public const string cCastleType = "PlayerCastle";
	public const string cWorkerType = "VillagerHut";

	protected Dictionary<string, FBuildable> mBuildables = new Dictionary<string, FBuildable>();

	public Dictionary<string, FBuildable> Buildables { get { return mBuildables; } }

	public static FBuildableManager CreateFromXmlFile(string filename)
	{
		// A missing or malformed file leaves an empty manager rather than null.
		FBuildableManager manager = new FBuildableManager();
		XmlElement root = FUtil.LoadXmlAsset(filename);
		if (root != null)
		{
			manager.LoadXml(root);
		}
		return manager;
	}

	public bool LoadXml(XmlElement root)
	{
		bool result = true;
		foreach (XmlNode node in root.ChildNodes)
		{
			XmlElement element = node as XmlElement;
			if (element == null)
			{
				continue;
			}
			// Every element child becomes a buildable; text and comment nodes are skipped by the
			// cast above.
			FBuildable buildable = FBuildable.CreateFromXmlNode(element);
			string key = buildable.AggregateBuildableType;
			// Entries with no type key, no levels, or a key seen before are rejected; for a
			// repeated key the first entry stays, loading goes on, and the false result reports
			// that something was skipped.
			if (!key.Valid() || buildable.NumLevels == 0 || mBuildables.ContainsKey(key))
			{
				Debug.LogWarning("FBuildableManager: bad or repeated buildable '" + key + "'");
				result = false;
				continue;
			}
			mBuildables.Add(key, buildable);
		}
		return result;
	}

	public bool GetBuildable(string aggregateBuildableType, out FBuildable buildable)
	{
		buildable = null;
		if (aggregateBuildableType == null)
		{
			return false;
		}
		return mBuildables.TryGetValue(aggregateBuildableType, out buildable);
	}

	// counts and caps are rebuilt from the owned territories (FPageMetaMap applies each building's effects again)
	public void ResetBuildables()
	{
		foreach (FBuildable buildable in mBuildables.Values)
		{
			buildable.Count = 0;
			buildable.MaxCount = 0;
		}
	}

	// a building stands once it is built; an upgrade keeps it standing at its old level
	protected static bool IsStanding(FLevelInfo info)
	{
		return info.IsBuilding || (info.IsUnderConstruction && info.BuildableLevel > 0);
	}

	protected List<FLevelInfo> GetBuildings(string aggregateBuildableType)
	{
		List<FLevelInfo> buildings = new List<FLevelInfo>();
		if (FApp.PlayerData == null || !aggregateBuildableType.Valid())
		{
			return buildings;
		}
		foreach (KeyValuePair<string, FLevelInfo> kvp in FApp.PlayerData.LevelInfo)
		{
			// An entry counts as a building of this type once its upgrade state is anything but
			// None, which includes buildings still under construction.
			if (kvp.Value != null && kvp.Value.AggregateBuildableType == aggregateBuildableType
				&& kvp.Value.UpgradeState != FLevelInfo.LevelUpgradeState.None)
			{
				buildings.Add(kvp.Value);
			}
		}
		return buildings;
	}

	public int GetBuildingCount(string aggregateBuildableType)
	{
		// Counts every building of the type, including those being built for the first time.
		return GetBuildingCount(aggregateBuildableType, 0, false);
	}

	// buildings of this type at minLevel or above; standingOnly leaves out the ones still being built for the first time
	public int GetBuildingCount(string aggregateBuildableType, int minLevel, bool standingOnly)
	{
		int count = 0;
		foreach (FLevelInfo info in GetBuildings(aggregateBuildableType))
		{
			if (standingOnly && !IsStanding(info))
			{
				continue;
			}
			if (info.EffectiveLevel >= minLevel)
			{
				count++;
			}
		}
		return count;
	}

	// every construction or upgrade under way takes one villager
	public int GetUpgradingBuildingCount()
	{
		int count = 0;
		if (FApp.PlayerData == null)
		{
			return count;
		}
		foreach (KeyValuePair<string, FLevelInfo> kvp in FApp.PlayerData.LevelInfo)
		{
			// Counts any entry with a building type that is under construction, whatever the type,
			// so first builds and upgrades each take a worker.
			if (kvp.Value != null && kvp.Value.AggregateBuildableType.Valid() && kvp.Value.IsUnderConstruction)
			{
				count++;
			}
		}
		return count;
	}

	public bool IsWorkerAvailable()
	{
		// Only standing huts supply workers: with 2 standing huts and 1 job under way, 1 < 2
		// leaves a worker free; a hut under its first construction counts as a job but not as a
		// worker.
		return GetUpgradingBuildingCount() < GetBuildingCount(cWorkerType, 0, true);
	}

	public bool CanSell(FBuildable buildable)
	{
		if (buildable == null)
		{
			return false;
		}
		// Without CanSellLastBuilding, selling needs at least two standing buildings of the type,
		// so that one remains.
		return buildable.CanSellLastBuilding || GetBuildingCount(buildable.AggregateBuildableType, 0, true) > 1;
	}

	// the first castle level above the current one that raises how many of this type may be built, -1 when none does
	public int GetNextCastleLevelForMaxCountIncrease(string aggregateBuildableType)
	{
		FBuildable castle;
		if (!GetBuildable(cCastleType, out castle))
		{
			return -1;
		}
		FLevelInfo castleInfo;
		int castleLevel = FApp.PlayerData.GetCastleLevel(out castleInfo);
		// Only castle levels above the current one are scanned: at level 2 with 5 levels, that
		// means levels 3 and 4.
		for (int level = castleLevel + 1; level < castle.NumLevels; level++)
		{
			int numEffects;
			castle.GetNumEffects(level, out numEffects);
			for (int i = 0; i < numEffects; i++)
			{
				FUpgradeEffectBuildingProperty effect = castle.GetEffect(level, i) as FUpgradeEffectBuildingProperty;
				if (effect == null)
				{
					continue;
				}
				string effectType;
				string propertyName;
				UpgradeEffectOps op;
				effect.GetEffectInfo(out effectType, out propertyName, out op);
				// Only Add or Set on this type's MaxCount counts; other ops or properties do not
				// raise the cap.
				if (effectType == aggregateBuildableType && propertyName == "MaxCount"
					&& (op == UpgradeEffectOps.Add || op == UpgradeEffectOps.Set))
				{
					return level;
				}
			}
		}
		return -1;
	}

	// what one building gives: the effects of its levels so far
	protected List<string> GetBuffLines(FLevelInfo levelInfo, FBuildable buildable)
	{
		List<string> lines = new List<string>();
		// Covers levels 0 through EffectiveLevel inclusive, so a negative level gives no lines;
		// effects without apply text are skipped.
		for (int level = 0; level <= levelInfo.EffectiveLevel; level++)
		{
			int numEffects;
			buildable.GetNumEffects(level, out numEffects);
			for (int i = 0; i < numEffects; i++)
			{
				FUpgradeEffect effect = buildable.GetEffect(level, i);
				string info = effect != null ? effect.GetApplyInfo() : null;
				if (info.Valid())
				{
					lines.Add(info);
				}
			}
		}
		return lines;
	}

	public string GetPopupBuffInfo(FLevelInfo levelInfo, FBuildable buildable)
	{
		if (levelInfo == null || buildable == null)
		{
			return string.Empty;
		}
		return string.Join("\n", GetBuffLines(levelInfo, buildable).ToArray());
	}

	// the effects of every building of this type, a repeated one as "count x effect"
	public string GetTotalPopupBuffInfo(FLevelInfo levelInfo, FBuildable buildable)
	{
		if (buildable == null)
		{
			return string.Empty;
		}
		List<string> order = new List<string>();
		Dictionary<string, int> counts = new Dictionary<string, int>();
		foreach (FLevelInfo info in GetBuildings(buildable.AggregateBuildableType))
		{
			if (!IsStanding(info))
			{
				continue;
			}
			foreach (string line in GetBuffLines(info, buildable))
			{
				// Lines keep the order of their first appearance; if two standing buildings give
				// the same line, it appears once with count 2, formatted through
				// Buildable.BuffCount.
				if (!counts.ContainsKey(line))
				{
					counts[line] = 0;
					order.Add(line);
				}
				counts[line]++;
			}
		}
		StringBuilder sb = new StringBuilder();
		foreach (string line in order)
		{
			if (sb.Length > 0)
			{
				sb.Append('\n');
			}
			sb.Append(counts[line] > 1 ? FLoc.Format("Buildable.BuffCount", counts[line], line) : line);
		}
		return sb.ToString();
	}

	protected void GetEconomy(FLevelInfo levelInfo, FBuildable buildable, out int perHour, out int storage)
	{
		// Levels below 0 are read as level 0.
		int level = Mathf.Max(0, levelInfo.EffectiveLevel);
		float rate;
		buildable.GetProductionRate(level, out rate);
		// The rate is treated as seconds per unit: 36 gives 3600 / 36 = 100 per hour, and a rate
		// near zero gives 0 instead of a division by zero.
		perHour = rate > FUtil.Epsilon ? Mathf.RoundToInt(3600.0f / rate) : 0;
		buildable.GetCapacity(level, out storage);
	}

	protected string GetResourceName(FBuildable buildable)
	{
		FResourceType type = FApp.ResourceManager.GetType(buildable.ResourceType);
		// Falls back to the raw resource id when the type is unknown.
		return type != null ? type.VisibleName : buildable.ResourceType;
	}

	public string GetPopupEconomyInfo(FLevelInfo levelInfo, FBuildable buildable)
	{
		if (levelInfo == null || buildable == null)
		{
			return string.Empty;
		}
		int perHour;
		int storage;
		GetEconomy(levelInfo, buildable, out perHour, out storage);
		return FLoc.Format("Buildable.EconomyInfo", perHour, GetResourceName(buildable), storage);
	}

	public string GetTotalPopupEconomyInfo(FLevelInfo levelInfo, FBuildable buildable)
	{
		if (buildable == null)
		{
			return string.Empty;
		}
		int totalPerHour = 0;
		int totalStorage = 0;
		// Only standing buildings are summed, so a first build in progress adds nothing, while a
		// building being upgraded adds its old level's output.
		foreach (FLevelInfo info in GetBuildings(buildable.AggregateBuildableType))
		{
			if (!IsStanding(info))
			{
				continue;
			}
			int perHour;
			int storage;
			GetEconomy(info, buildable, out perHour, out storage);
			totalPerHour += perHour;
			totalStorage += storage;
		}
		return FLoc.Format("Buildable.EconomyInfo", totalPerHour, GetResourceName(buildable), totalStorage);
	}
}
