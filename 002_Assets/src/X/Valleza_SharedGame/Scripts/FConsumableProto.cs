/*
 * Loads consumable and booster definitions from an XML asset and handles buying and granting them.
 * FConsumableManager.LoadXml turns each child element of the root into an FConsumableProto, whose
 * own LoadXml reads attributes, localized text, an optional Icon and two use counters. Each loaded
 * proto goes into a list and a name dictionary chosen by its Booster flag, and lookups by name or
 * id search consumables before boosters. Purchases and gifts change the player's stock through
 * FApp.PlayerData, while the manager's stat methods copy each proto's counters into an analytics
 * dictionary.
 */
using System;
using System.Xml;
using System.Collections.Generic;

public class FConsumableProto
{
	public FConsumableProto() { }

	public int ID { get; set; }
	public string Name { get; set; }
	public string VisibleName { get; set; }
	public string Details { get; set; }
	public FVisualDefinition VisualDefinition { get; set; }

	// Store values
	public int BuyCost { get; set; }
	public int BuyAmount { get; set; }
	public int MaxCount { get; set; }
	public bool ShowInStore { get; set; }

	public bool Booster { get; set; }
	public string Resource { get; set; }
	public int BoostAmount { get; set; }
	public bool InstantApply { get; set; }

	public FStatItemCounterInt UseStat { get; set; }
	public FStatItemCounterInt UsePaidStat { get; set; }

	/// <summary>
	/// Returns false only when the Name attribute is missing or invalid; every other attribute has
	/// a default, so an element with just a Name loads as a bundle of 3 costing 50000 with MaxCount
	/// at int.MaxValue.
	/// </summary>
	public bool LoadXml(XmlElement root)
	{
		Name = root.GetAttribute("Name");
		if (FUtil.Valid(Name) == false)
			return false;

		VisibleName = FLoc.GetString("Consumable." + Name + ".VisibleName", false);
		if (FUtil.Valid(VisibleName) == false)
			VisibleName = Name;

		BuyCost = root.GetAttrib("BuyCost", 50000);
		BuyAmount = root.GetAttrib("BuyAmount", 3);
		MaxCount = root.GetAttrib("MaxCount", int.MaxValue);
		ShowInStore = root.GetAttrib("ShowInStore", false);
		Booster = root.GetAttrib("Booster", false);
		Resource = root.GetAttrib("Resource", string.Empty);
		BoostAmount = root.GetAttrib("BoostAmount", 0);
		InstantApply = root.GetAttrib("InstantApply", false);

		// Runs after BoostAmount is read because that value is the only format argument.
		Details = FLoc.Format("Consumable." + Name + ".Details", new object[] { BoostAmount });

		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
				continue;
			XmlElement entry = node as XmlElement;

			// Visual Representation
			{
				// Only Icon children are used; if several appear, the last one sets
				// VisualDefinition.
				if (node.Name == "Icon")
				{
					VisualDefinition = FVisualDefinition.CreateFromXmlNode(entry);
				}
			}
		}

		// The prefix keeps the two kinds apart: a booster named Speed counts under boost_Speed and
		// boost_Speed_paid, a consumable of that name under consumable_Speed and
		// consumable_Speed_paid.
		if(Booster == true)
		{
			UseStat = FStat.GetOrCreateStat<FStatItemCounterInt>("boost_" + Name);
			UsePaidStat = FStat.GetOrCreateStat<FStatItemCounterInt>("boost_" + Name + "_paid");
		}
		else
		{
			UseStat = FStat.GetOrCreateStat<FStatItemCounterInt>("consumable_" + Name);
			UsePaidStat = FStat.GetOrCreateStat<FStatItemCounterInt>("consumable_" + Name + "_paid");
		}
		return true;
	}

	/// <summary>
	/// Gold equal to BuyCost is enough, so with the default cost the player needs at least 50000.
	/// </summary>
	public bool CanAfford()
	{
		if (FApp.PlayerData.Gold >= BuyCost)
			return true;

		return false;
	}

	/// <summary>
	/// Spends BuyCost gold, grants one BuyAmount bundle and saves, in that order; nothing changes
	/// when CanAfford fails, and MaxCount is not checked here.
	/// </summary>
	public bool Purchase()
	{
		if (CanAfford() == false)
			return false;

		FApp.PlayerData.SpendResource(FApp.ResourceManager.ResourceIDs.Gold, BuyCost);
		FApp.PlayerData.AddConsumable(Name, BuyAmount, false);
		FApp.PlayerData.Save();
		return true;
	}

	/// <summary>
	/// Grants at least one bundle with no gold check: with BuyAmount 3, a count of 1 grants 3 and a
	/// count of 5 grants 5.
	/// </summary>
	public bool PurchaseAsIAP(int count)
	{
		FApp.PlayerData.AddConsumable(Name, Math.Max(BuyAmount, count), false);
		FApp.PlayerData.Save();
		return true;
	}

	/// <summary>
	/// Passes true as the last AddConsumable argument where the purchase paths pass false, and does
	/// not save the player data itself.
	/// </summary>
	public void Gift(int amount = 1)
	{
		FApp.PlayerData.AddConsumable(Name, amount, true);
	}

}

public class FConsumableManager
{
	protected List<FConsumableProto> mConsumableProtos;
	protected List<FConsumableProto> mBoosterProtos;
	protected Dictionary<string, FConsumableProto> mConsumableProtosDictionary;
	protected Dictionary<string, FConsumableProto> mBoosterProtosDictionary;

	/// <summary>
	/// Advances only after a proto loads, so ids run across both lists without gaps: if elements A,
	/// B and C load, fail and load, A gets 0 and C also gets 1.
	/// </summary>
	protected int mNextID;
	protected string mFilename;

	public List<FConsumableProto> ConsumableProtos { get { return mConsumableProtos; } }
	public int NumberConsumableProtos { get { return mConsumableProtos.Count; } }
	public List<FConsumableProto> BoosterProtos { get { return mBoosterProtos; } }
	public int NumberBoosterProtos { get { return mBoosterProtos.Count; } }

	public static FConsumableManager CreateFromXmlFile(string filename)
	{
		FConsumableManager cm = new FConsumableManager();
		cm.LoadXml(filename);
		return cm;
	}

	public bool LoadXml(string filename)
	{
		mFilename = filename;
		XmlElement root = FUtil.LoadXmlAsset(filename);
		if (root == null)
			return false;

		if (LoadXml(root) == false)
			return false;

		return true;
	}

	/// <summary>
	/// Replaces all four collections first, so a reload discards earlier protos. Names must be
	/// unique within each group, since Dictionary.Add throws on a repeated key; a consumable and a
	/// booster may share a name.
	/// </summary>
	public bool LoadXml(XmlElement root)
	{
		mConsumableProtos = new List<FConsumableProto>();
		mConsumableProtosDictionary = new Dictionary<string, FConsumableProto>();
		mBoosterProtos = new List<FConsumableProto>();
		mBoosterProtosDictionary = new Dictionary<string, FConsumableProto>();
		mNextID = 0;

		bool success = true;
		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
				continue;

			FConsumableProto consumableProto = new FConsumableProto();
			if (consumableProto == null)
				continue;

			consumableProto.ID = mNextID;
			bool loaded = consumableProto.LoadXml(node as XmlElement);
			if (loaded)
			{
				if (consumableProto.Booster == true)
				{
					mBoosterProtos.Add(consumableProto);
					mBoosterProtosDictionary.Add(consumableProto.Name, consumableProto);
				}
				else
				{
					mConsumableProtos.Add(consumableProto);
					mConsumableProtosDictionary.Add(consumableProto.Name, consumableProto);
				}
				mNextID += 1;
			}
			else
			{
				// A failed element marks the whole load failed, but the remaining elements are
				// still read.
				success = false;
			}
		}

		return success;
	}

	/// <summary>
	/// A name held by both groups resolves to the consumable.
	/// </summary>
	public FConsumableProto GetConsumableProto(string name)
	{
		if (name == null)
			return null;

		FConsumableProto cp;
		if (mConsumableProtosDictionary.TryGetValue(name, out cp))
			return cp;
		else if (mBoosterProtosDictionary.TryGetValue(name, out cp))
			return cp;

		return null;
	}

	public FConsumableProto GetConsumableProto(int id)
	{
		for (int i = 0; i < mConsumableProtos.Count; ++i)
		{
			if (mConsumableProtos[i].ID == id)
				return mConsumableProtos[i];

		}
		for (int i = 0; i < mBoosterProtos.Count; ++i)
		{
			if (mBoosterProtos[i].ID == id)
				return mBoosterProtos[i];

		}

		return null;
	}

	public FConsumable CreateConsumable(string name)
	{
		FConsumableProto consumableProto = GetConsumableProto(name);
		if (consumableProto == null)
			return null;

		FConsumable consumable = null;

		if (consumable == null)
			return null;

		consumable.Initialize(consumableProto, -1);

		return consumable;
	}

	/// <summary>
	/// Uses SessionTotal where AddLevelStats uses Current, and also records each stock under a key
	/// ending in _inv; keys already in info are overwritten.
	/// </summary>
	public void AddSessionStats(Dictionary<string, object> info)
	{
		for (int i = 0; i < mConsumableProtos.Count; ++i)
		{
			FStatItemCounterInt stat = mConsumableProtos[i].UseStat;
			info[stat.Name] = stat.SessionTotal;
			stat = mConsumableProtos[i].UsePaidStat;
			info[stat.Name] = stat.SessionTotal;

			string name = mConsumableProtos[i].Name;
			info["consumable_" + name + "_inv"] = FApp.PlayerData.GetConsumableAmount(name);
		}
		for (int i = 0; i < mBoosterProtos.Count; ++i)
		{
			FStatItemCounterInt stat = mBoosterProtos[i].UseStat;
			info[stat.Name] = stat.SessionTotal;
			stat = mBoosterProtos[i].UsePaidStat;
			info[stat.Name] = stat.SessionTotal;

			string name = mBoosterProtos[i].Name;
			info["boost_" + name + "_inv"] = FApp.PlayerData.GetConsumableAmount(name);
		}
	}

	public void AddLevelStats(Dictionary<string, object> info)
	{
		for (int i = 0; i < mConsumableProtos.Count; ++i)
		{
			FStatItemCounterInt stat = mConsumableProtos[i].UseStat;
			info[stat.Name] = stat.Current;
			stat = mConsumableProtos[i].UsePaidStat;
			info[stat.Name] = stat.Current;
		}
		for (int i = 0; i < mBoosterProtos.Count; ++i)
		{
			FStatItemCounterInt stat = mBoosterProtos[i].UseStat;
			info[stat.Name] = stat.Current;
			stat = mBoosterProtos[i].UsePaidStat;
			info[stat.Name] = stat.Current;
		}
	}
}
