/*
 * Keeps one amount and one cap per resource type registered with FApp.ResourceManager, and
 * supplies the arithmetic used for costs and storage: set, adjust, multiply, pay and compare.
 * Every change to an amount passes through SetAmount(int, float), which clamps it to zero and,
 * when a cap is set, to that cap; a Maximum below zero means no cap. The int overloads treat an id
 * as a list position, while the string overloads first resolve a name to its type ID. An unknown
 * name or an out-of-range id gives false or 0.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ValviLix;


public class FResourceEntry
{
	public FResourceEntry()
	{
	}

	public int ID
	{
		get
		{
			// -1 when no Type is set.
			if (Type == null)
			{
				return -1;
			}

			return Type.ID;
		}
	}

	public FResourceType Type
	{
		get; set;
	}

	public float Amount
	{
		get; set;
	}

	public float Maximum
	{
		get; set;
	}

	/// <summary>
	/// The new entry shares the same Type reference and copies Amount and Maximum.
	/// </summary>
	public FResourceEntry DeepCopy()
	{
		return new FResourceEntry() {
			Type = this.Type,
			Amount = this.Amount,
			Maximum = this.Maximum  
		};
	}
}

public class FResourceBucket
{
	/// <summary>
	/// Built by the first Initialize call with one entry per type the manager returns; later
	/// Initialize calls only zero the amounts and keep the types and caps.
	/// </summary>
	protected List<FResourceEntry> mResources;

	public FResourceBucket()
	{
		mResources = null;
		Initialize();
	}

	// Number of resources.
	public int NumberResources
	{
		// Reads the manager's current type count, not this bucket's entry count.
		get 
		{ 
			return FApp.ResourceManager.ResourceTypes.Count;
		}
	}

	public void Initialize()
	{
		if (mResources != null)
		{
			for (int i=0; i<mResources.Count; i++)
			{
				mResources[i].Amount = 0.0f;
			}
		}
		else
		{
			mResources = new List<FResourceEntry>();
			for (int i=0; i<FApp.ResourceManager.ResourceTypes.Count; i++)
			{
				FResourceType resource = FApp.ResourceManager.GetType(i);
				if (resource == null)
				{
					continue;
				}

				FResourceEntry entry = new FResourceEntry();
				entry.Type = resource;
				entry.Amount = 0.0f;
				// -1 marks the entry as uncapped.
				entry.Maximum = -1.0f;
				mResources.Add(entry);
			}
		}
	}

	/// <summary>
	/// Zeroes every amount first, then sets each named amount; names the manager does not know are
	/// ignored, and a null argument leaves all amounts at zero.
	/// </summary>
	public void Initialize(Dictionary<string, float> resources)
	{
		Initialize();

		if (resources == null)
		{
			return;
		}

		foreach (KeyValuePair<string, float> each in resources)
		{
			SetAmount(each.Key, each.Value);
		}
	}
	/// <summary>
	/// Same as the dictionary overload, with the integer amounts converted to float.
	/// </summary>
	public void Initialize(List<KeyValuePair<string,int>> resources)
	{
		Initialize();

		if (resources == null)
		{
			return;
		}

		foreach (KeyValuePair<string, int> each in resources)
		{
			SetAmount(each.Key, (float)each.Value);
		}
	}

	/// <summary>
	/// Includes only positive amounts, keyed by type name; for example, amounts 0, 5 and 2 give two
	/// pairs.
	/// </summary>
	public Dictionary<string, float> ToDictionary()
	{
		Dictionary<string, float> dict = new Dictionary<string, float>(mResources.Count);
		for (int i = 0; i < mResources.Count; i++)
		{
			FResourceEntry entry = mResources[i];
			if (entry.Amount <= 0.0f)
			{
				continue;
			}
			dict.Add(entry.Type.Name, entry.Amount);
		}
		return dict;
	}


	// Returns new bucket on success, NULL otherwise.
	public static FResourceBucket ParseXML(XmlElement root)
	{
		if (root == null)
		{
			return null;
		}

		FResourceBucket retVal = new FResourceBucket();

		bool result = ParseXML(root, retVal);
		if (result == false)
		{
			return null;
		}

		return retVal;
	}

	public static bool ParseXML(XmlElement root, FResourceBucket r)
	{
		if (root == null || r == null)
		{
			return false;
		}

		// Attributes.
		for (int i=0; i<FApp.ResourceManager.ResourceTypes.Count; i++)
		{
			// For a type whose Name is N, attribute N gives the amount and NMax gives the cap;
			// amounts of 0 or less and caps below 0 are skipped. The amount is set before the cap,
			// so N="50" with NMax="30" first stores 50 and then clamps it to 30.
			float resourceAmount = root.GetAttrib(FApp.ResourceManager.ResourceTypes[i].Name, 0.0f);
			if (resourceAmount > 0.0f)
			{
				r.SetAmount(i, resourceAmount);
			}
			float resourceMax = root.GetAttrib(FApp.ResourceManager.ResourceTypes[i].Name + "Max", -1.0f);
			if (resourceMax >= 0.0f)
			{
				r.SetMaximum(i, resourceMax);
			}
		}
        
		return true;
	}

	public FResourceBucket DeepCopy()
	{
		// Pairs entries by index; the copy's Types come from the manager's current types, not from
		// this bucket.
		FResourceBucket copy = new FResourceBucket();
		for (int i = 0; i < mResources.Count; i++)
		{
			copy.mResources[i].Amount = this.mResources[i].Amount;
			copy.mResources[i].Maximum = this.mResources[i].Maximum;
		}
		return copy;
	}

	public void ClearAmounts()
	{
		for (int i = 0; i < mResources.Count; i++)
		{
			mResources[i].Amount = 0.0f;
		}
	}

	public int GetNumberNonZeroResources()
	{
		int nonZeroResources = 0;
		for (int i = 0; i < mResources.Count; i++)
		{
			if (mResources[i].Amount > 0.0f)
			{
				nonZeroResources += 1;
			}
		}
		return nonZeroResources;
	}

	/// <summary>
	/// The index counts only entries with a positive amount. With amounts 0, 5, 0, 3, index 1
	/// returns resourceID 3 and amount 3, while index 2 returns false with -1 and 0.
	/// </summary>
	public bool GetNonZeroResource(int index, out int resourceID, out float resourceAmount)
	{
		int nonZeroResources = 0;
		for (int i = 0; i < mResources.Count; i++)
		{
			if (mResources[i].Amount > 0.0f)
			{
				if (nonZeroResources == index)
				{
					resourceID = i;
					resourceAmount = mResources[i].Amount;
					return true;
				}
				nonZeroResources += 1;
			}
		}

		resourceID=-1;
		resourceAmount = 0.0f;
		return false;
	}
	public bool GetFirstNonZeroResource(out int resourceID, out float resourceAmount)
	{
		for (int i = 0; i < mResources.Count; i++)
		{
			if (mResources[i].Amount > 0.0f)
			{
				resourceID = i;
				resourceAmount = mResources[i].Amount;
				return true;
			}
		}

		resourceID = -1;
		resourceAmount = 0.0f;
		return false;
	}
	// Accessors.
	public float GetAmount(int id)
	{
		if (id >= 0 && id < mResources.Count)
		{
			return mResources[id].Amount;
		}
		return 0.0f;
	}

	public float GetAmount(string name)
	{
		FResourceType resource = FApp.ResourceManager.GetType(name);
		if (resource == null)
		{
			return 0.0f;
		}

		return GetAmount(resource.ID);
	}

	/// <summary>
	/// Returns -1 when no amount is above zero; on a tie the lower index wins, because only a
	/// strictly larger amount replaces the best.
	/// </summary>
	public int GetHighestAmountResourceID()
	{
		int resourceID = -1;
		float maxAmount = 0;

		for (int i = 0; i < mResources.Count; i++)
		{
			if (mResources[i].Amount > maxAmount)
			{
				resourceID = i;
				maxAmount = mResources[i].Amount;
			}
		}
		return resourceID;
	}

	// Get resource handling nulls - static.
	public static float GetAmount(FResourceBucket bucket, string name)
	{
		if (bucket == null)
		{
			return 0.0f;
		}

		FResourceType resource = FApp.ResourceManager.GetType(name);
		if (resource == null)
		{
			return 0.0f;
		}

		return bucket.GetAmount(resource.ID);
	}

	// Get sum of all resources.
	public float GetTotalAmount()
	{
		float tot = 0;
		for (int i=0; i<mResources.Count; i++)
		{
			tot += mResources[i].Amount;
		}
		return tot;
	}

	// Set resources handling nulls - static.
	public static bool SetAmount(FResourceBucket bucket, string name, float value)
	{
		if (bucket == null)
		{
			return false;
		}

		FResourceType resource = FApp.ResourceManager.GetType(name);
		if (resource == null)
		{
			return false;
		}

		return bucket.SetAmount(resource.ID, value);
	}

	/// <summary>
	/// Clamping examples: with cap 100, 150 becomes 100 and -5 becomes 0; with cap -1, 150 stays
	/// 150.
	/// </summary>
	public bool SetAmount(int id, float v)
	{
		if (id >= 0 && id < mResources.Count)
		{
			mResources[id].Amount = v;
			if (mResources[id].Amount < 0.0f)
			{
				mResources[id].Amount = 0.0f;
			}
			else if (mResources[id].Maximum >= 0.0f
				&& mResources[id].Amount > mResources[id].Maximum)
			{
				mResources[id].Amount = mResources[id].Maximum;
			}

			return true;
		}
		return false;
	}

	public bool SetAmount(string name, float v)
	{
		FResourceType resource = FApp.ResourceManager.GetType(name);
		if (resource == null)
		{
			return false;
		}
		return SetAmount(resource.ID, v);
	}

	/// <summary>
	/// Goes through SetAmount, so the same clamps apply; for example, amount 10 adjusted by -25
	/// gives 0.
	/// </summary>
	public bool AdjustAmount(int id, float v)
	{
		if (id >= 0 && id < mResources.Count)
		{
			return SetAmount(id, mResources[id].Amount + v);
		}
		return false;
	}

	public bool MultiplyAmount(int id, float factor)
	{
		if (id >= 0 && id < mResources.Count)
		{
			return SetAmount(id, mResources[id].Amount * factor);
		}
		return false;
	}

	public bool AdjustAmount(string name, float v)
	{
		FResourceType resource = FApp.ResourceManager.GetType(name);
		if (resource == null)
		{
			return false;
		}
		return AdjustAmount(resource.ID, v);
	}

	/// <summary>
	/// Adds the other bucket's amounts entry by entry; per-entry results are ignored, and any
	/// non-null bucket returns true.
	/// </summary>
	public bool AdjustAmount(FResourceBucket amount)
	{
		if (amount == null)
		{
			return false;
		}
		for (int i=0; i<mResources.Count; i++)
		{			
			AdjustAmount(i, amount.GetAmount(i));
		}
		return true;
	}
	// mult
	public bool MultiplyAmount(float factor)
	{		
		for (int i=0; i<mResources.Count; i++)
		{			
			MultiplyAmount(i, factor);
		}
		return true;
	}

	/// <summary>
	/// An uncapped entry never counts as maxed.
	/// </summary>
	public bool IsMaxed(int id)
	{
		if (id >= 0 && id < mResources.Count)
		{
			if (mResources[id].Maximum >= 0.0f
				&& mResources[id].Amount >= mResources[id].Maximum)
			{
				return true;
			}
			return false;
		}
		return false;
	}

	public bool IsMaxed(string name)
	{
		FResourceType resource = FApp.ResourceManager.GetType(name);
		if (resource == null)
		{
			return false;
		}
		return IsMaxed(resource.ID);
	}

	/// <summary>
	/// Returns 0 for an out-of-range id, unlike the -1 an uncapped entry holds.
	/// </summary>
	public float GetMaximum(int id)
	{
		if (id >= 0 && id < mResources.Count)
		{
			return mResources[id].Maximum;
		}
		return 0.0f;
	}

	public float GetMaximum(string name)
	{
		FResourceType resource = FApp.ResourceManager.GetType(name);
		if (resource == null)
		{
			return 0.0f;
		}
		return GetMaximum(resource.ID);
	}

	public bool SetMaximum(string name, float v)
	{
		FResourceType resource = FApp.ResourceManager.GetType(name);
		if (resource == null)
		{
			return false;
		}
		return SetMaximum(resource.ID, v);
	}
	/// <summary>
	/// A cap lowered below the current amount cuts the amount down to the cap; a negative cap
	/// removes the limit and leaves the amount alone.
	/// </summary>
	public bool SetMaximum(int id, float v)
	{
		if (id >= 0 && id < mResources.Count)
		{
			mResources[id].Maximum = v;
			if (mResources[id].Maximum >= 0.0f
				&& mResources[id].Amount > mResources[id].Maximum)
			{
				mResources[id].Amount = mResources[id].Maximum;
			}

			return true;
		}
		return false;
	}

	public bool AdjustMaximum(int id, float v)
	{
		if (id >= 0 && id < mResources.Count)
		{
			return SetMaximum(id, mResources[id].Maximum+v);
		}
		return false;
	}

	public bool AdjustMaximum(string name, float v)
	{
		FResourceType resource = FApp.ResourceManager.GetType(name);
		if (resource == null)
		{
			return false;
		}
		return AdjustMaximum(resource.ID, v);
	}
	// Test Size - handle nulls.
	public bool CanPayAmount(FResourceBucket b)
	{
		if (b == null)
		{
			return true;
		}
		for (int i=0; i<mResources.Count; i++)
		{
			float bAmount = b.GetAmount(i);
			// Cost amounts below FUtil.Epsilon are ignored, so tiny costs never block a payment.
			if (bAmount < FUtil.Epsilon)
			{
				continue;
			}

			if (this.GetAmount(i) < bAmount)
			{
				return false;
			}
		}
        
		return true;
	}

	public bool CanPayAmount(int id, float amount)
	{
		// An out-of-range id reads as 0, so it can only pay an amount of 0 or less.
		if (this.GetAmount(id) < amount)
		{
			return false;
		}
		return true;
	}

	// Subtract.
	public bool PayAmount(FResourceBucket b)
	{
		if (b == null)
		{
			return true;
		}

		// The whole cost is checked before anything is taken, so a failed payment leaves every
		// amount unchanged.
		if (CanPayAmount(b) == false)
		{
			return false;
		}

		for (int i=0; i<mResources.Count; i++)
		{
			// Costs below Epsilon that the check skipped are still subtracted here, and SetAmount
			// keeps each result at zero or above.
			AdjustAmount(i, -b.GetAmount(i));
		}
		return true;
	}

	public bool PayAmount(int id, float amount)
	{
		if (CanPayAmount(id, amount) == false)
		{
			return false;
		}

		AdjustAmount(id, -amount);

		return true;
	}
    
	/// <summary>
	/// Rebuilds this bucket's caps from scratch. Each cap starts at the cap in
	/// FApp.PlayerVariables.PlayerResources, then every Vault or Mine adds its global storage for
	/// its resource type. Entities flagged IsBuilding always count; any other entity counts only
	/// while under construction with a BuildableLevel above 0. An entity under construction uses
	/// one level lower, so a Mine under construction at BuildableLevel 3 adds the storage for level
	/// 2.
	/// </summary>
	public void CalculateMaximums<T>(Dictionary<string, T> buildables)
		where T : Valleza.Shared.Data.IBuildableContainer
	{
		FResourceBucket newMax = new FResourceBucket();

		FResourceBucket basic = FApp.PlayerVariables.PlayerResources;
		int numberResources = NumberResources;
		for (int i = 0; i < numberResources; i++)
		{
			float baseMax = basic.GetMaximum(i);
			newMax.SetMaximum(i, baseMax);
		}

		foreach (KeyValuePair<string, T> kv in buildables)
		{
			// Vault or Mine.
			if (FUtil.Valid(kv.Value.AggregateBuildableType))
			{
				T entity = kv.Value;
				FBuildable buildable = null;
				if (FApp.BuildManager.GetBuildable(kv.Value.AggregateBuildableType, out buildable))
				{
					if (buildable.BuildingType == "Vault" || buildable.BuildingType == "Mine")
					{
						if (!entity.IsBuilding)
						{
							if (!entity.IsUnderConstruction)
							{
								continue;
							}
							else
							{
								// It doesn't get a level until it's built.
								if (kv.Value.BuildableLevel <= 0)
								{
									continue;
								}
							}

						}
						int level = entity.IsUnderConstruction ? (entity.BuildableLevel - 1) : entity.BuildableLevel;
						int storage = 0;
						if (buildable.GetGlobalStorage(level, out storage))
						{
							newMax.AdjustMaximum(buildable.ResourceType, storage);
						}
					}
				}
			}
		}

		// The new caps are copied in through SetMaximum, so any amount above its new cap is cut
		// down to it.
		for (int i = 0; i < numberResources; i++)
		{
			SetMaximum(i, newMax.GetMaximum(i));
		}
	}
}
