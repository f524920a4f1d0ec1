/*
 * Loads resource definitions from XML and turns amounts of time or resources into gem prices.
 * LoadXml reads the gem rates from the root, then makes one FResourceType per child element,
 * numbered in file order so an ID is also its index in the list, with a name dictionary for
 * lookups by name. Afterwards the known resource names are resolved into the IDs record. Every
 * positive gem cost is raised to at least MinimumGemCost.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FResourceType
{
	public int ID { get; set; }
	public string Name { get; set; }
	public string VisibleName { get; set; }
	public string Icon { get; set; }
	public string MiniIcon { get; set; }
	public string SoundFX { get; set; }
	public Color FlyoffTextColor { get; set; }
	public bool CanBeStolen { get; set; }

	// gems paid for one unit of this resource
	public float GemValue { get; set; }

	/// <summary>
	/// Percents of the available amount taken after a win or a loss, read by GetStealAmount.
	/// </summary>
	protected float mStealPercentWin;
	protected float mStealPercentLoss;

	public bool LoadXml(XmlElement root)
	{
		Name = root.GetAttrib("Name", string.Empty);
		if (!Name.Valid())
		{
			return false;
		}

		// Falls back to the raw Name when the localized lookup gives nothing valid.
		VisibleName = FLoc.GetString("Resource." + Name + ".VisibleName", false);
		if (!VisibleName.Valid())
		{
			VisibleName = Name;
		}
		// AddPng runs before the MiniIcon fallback, so a missing MiniIcon reuses Icon with its
		// extension already added.
		Icon = AddPng(root.GetAttrib("Icon", string.Empty));
		MiniIcon = AddPng(root.GetAttrib("MiniIcon", string.Empty));
		if (!MiniIcon.Valid())
		{
			MiniIcon = Icon;
		}
		SoundFX = root.GetAttrib("SoundFX", string.Empty);
		FlyoffTextColor = FUtil.FromHex(Color.white, root.GetAttrib("FlyoffTextColor", string.Empty));
		CanBeStolen = root.GetAttrib("CanBeStolen", false);
		mStealPercentWin = root.GetAttrib("StealPercentWin", 0.0f);
		mStealPercentLoss = root.GetAttrib("StealPercentLoss", 0.0f);
		GemValue = root.GetAttrib("GemValue", 0.0f);
		return true;
	}

	protected static string AddPng(string icon)
	{
		// Appends only when .png appears nowhere in the text: "sword" becomes "sword.png", and an
		// empty value stays empty.
		if (icon.Valid() && !icon.Contains(".png"))
		{
			icon += ".png";
		}
		return icon;
	}

	// the part of what a defender holds that an attacker takes; a negative maximum means no cap applies
	public float GetStealAmount(bool capToMaximum, bool win, int amount, float maximum)
	{
		if (!CanBeStolen || amount <= 0)
		{
			return 0.0f;
		}
		float available = amount;
		// Example: amount 1000, maximum 400, win percent 25: available is capped at 400 and the
		// result is Floor(400 * 25 / 100) = 100.
		if (capToMaximum && maximum >= 0.0f && available > maximum)
		{
			available = maximum;
		}
		float percent = win ? mStealPercentWin : mStealPercentLoss;
		return Mathf.Floor(available * percent / 100.0f);
	}
}

public class FResourceManager
{
	/// <summary>
	/// Each field stays -1 when the file defines no resource of that name.
	/// </summary>
	public class IDs
	{
		public int Gold = -1;
		public int Gems = -1;
		public int Food = -1;
		public int Mana = -1;
		public int Inventory = -1;
		public int Wood = -1;
		public int Stone = -1;
		public int Medals = -1;
		public int Water = -1;
		public int Goods = -1;
		public int Souls = -1;
		public int Power = -1;
	}

	protected List<FResourceType> mResourceTypes = new List<FResourceType>();
	protected Dictionary<string, FResourceType> mResourceTypesByName = new Dictionary<string, FResourceType>();
	protected IDs mResourceIDs = new IDs();
	protected float mGemsPerHour;
	protected int mMinimumGemCost = 1;

	public List<FResourceType> ResourceTypes { get { return mResourceTypes; } }
	public IDs ResourceIDs { get { return mResourceIDs; } }

	public static FResourceManager CreateFromXmlFile(string filename)
	{
		FResourceManager manager = new FResourceManager();
		// If the asset cannot be loaded, the manager is returned with no resources and the default
		// gem settings.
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
		mGemsPerHour = root.GetAttrib("GemsPerHour", 0.0f);
		mMinimumGemCost = root.GetAttrib("MinimumGemCost", 1);

		foreach (XmlNode node in root.ChildNodes)
		{
			XmlElement element = node as XmlElement;
			if (element == null)
			{
				continue;
			}

			FResourceType type = new FResourceType();
			// A repeated name keeps the first definition; loading goes on with the next element,
			// but the method returns false.
			if (!type.LoadXml(element) || mResourceTypesByName.ContainsKey(type.Name))
			{
				Debug.LogWarning("FResourceManager: bad or repeated resource in " + element.OuterXml);
				result = false;
				continue;
			}
			// Taking the ID from the list length keeps it equal to the index that GetType(int)
			// reads.
			type.ID = mResourceTypes.Count;
			mResourceTypes.Add(type);
			mResourceTypesByName.Add(type.Name, type);
		}

		// Runs after every child is loaded, so a name defined anywhere in the file is found.
		mResourceIDs.Gold = GetID("Gold");
		mResourceIDs.Gems = GetID("Gems");
		mResourceIDs.Food = GetID("Food");
		mResourceIDs.Mana = GetID("Mana");
		mResourceIDs.Inventory = GetID("Inventory");
		mResourceIDs.Wood = GetID("Wood");
		mResourceIDs.Stone = GetID("Stone");
		mResourceIDs.Medals = GetID("Medals");
		mResourceIDs.Water = GetID("Water");
		mResourceIDs.Goods = GetID("Goods");
		mResourceIDs.Souls = GetID("Souls");
		mResourceIDs.Power = GetID("Power");
		return result;
	}

	public FResourceType GetType(int id)
	{
		if (id < 0 || id >= mResourceTypes.Count)
		{
			return null;
		}
		return mResourceTypes[id];
	}

	public FResourceType GetType(string name)
	{
		FResourceType type;
		if (name == null || !mResourceTypesByName.TryGetValue(name, out type))
		{
			return null;
		}
		return type;
	}

	public int GetID(string name)
	{
		FResourceType type = GetType(name);
		return type == null ? -1 : type.ID;
	}

	public bool IsValidType(string name)
	{
		return GetType(name) != null;
	}

	public string GetResourceIcon(string name, bool mini = false)
	{
		FResourceType type = GetType(name);
		if (type == null)
		{
			return string.Empty;
		}
		return mini ? type.MiniIcon : type.Icon;
	}

	public int GetGemCostForTime(int seconds)
	{
		// Zero or negative time costs nothing and skips the minimum. Example: 90 seconds at 60
		// GemsPerHour is 1.5 gems, rounded up to 2.
		if (seconds <= 0)
		{
			return 0;
		}
		return Mathf.Max(mMinimumGemCost, Mathf.CeilToInt(seconds * mGemsPerHour / 3600.0f));
	}

	public int GetGemCostForTime(TimeSpan elapsed, int totalSeconds)
	{
		// Charges for the time left: total 600 with 599.2 elapsed leaves 0.8, rounded up to 1
		// second; elapsed past the total costs 0.
		return GetGemCostForTime(Mathf.CeilToInt(totalSeconds - (float)elapsed.TotalSeconds));
	}

	public int GetGemCostForResource(int resourceID, int amount)
	{
		FResourceType type = GetType(resourceID);
		if (type == null || amount <= 0)
		{
			return 0;
		}
		// Example: 250 units at GemValue 0.01 is 2.5, rounded up to 3; a GemValue of 0 still costs
		// MinimumGemCost.
		return Mathf.Max(mMinimumGemCost, Mathf.CeilToInt(amount * type.GemValue));
	}

	public int GetGemCostForGold(int amount)
	{
		// Returns 0 when no Gold resource was loaded, because its ID is then -1 and GetType(-1)
		// returns null.
		return GetGemCostForResource(mResourceIDs.Gold, amount);
	}
}
