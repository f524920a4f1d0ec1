using System.Collections.Generic;
using System.Xml;

//This class holds all relvant information for one upgrade
public class FUpgrade
{
	public FUpgrade()
	{
	}

	public string Name
	{
		get
		{
			return mName;
		}
	}

	public string VisibleName
	{
		get
		{
			return mVisibleName;
		}
	}

	public string Details
	{
		get
		{
			return mDetails;
		}
	}

	public string CategoryName
	{
		get
		{
			return mCategoryName;
		}
	}

	public FUpgradeCategory Category
	{
		get;
		set;
	}

	/// <summary>
	/// Customization and IAP status depend only on whether FUtil.Valid accepts the stored string.
	/// Both strings default to string.Empty when the attribute is absent.
	/// </summary>
	public bool IsCustomization
	{
		get
		{
			return FUtil.Valid(mCustomizationCategory);
		}
	}

	public string CustomizationCategory
	{
		get
		{
			return mCustomizationCategory;
		}
	}

	public bool IsIAP
	{
		get
		{
			return FUtil.Valid(mIAPName);
		}
	}

	public string IAPName
	{
		get
		{
			return mIAPName;
		}
	}

	public string Prereq
	{
		get
		{
			return mPrereq;
		}
	}

	public FResourceBucket Cost
	{
		get
		{
			return mCost;
		}
	}

	public FVisualDefinition VisualDefinition
	{
		get
		{
			return mVisualDefinition;
		}
	}

	public bool Hidden
	{
		get;
		set;
	}

	public bool StartsUnlocked
	{
		get;
		set;
	}

	public bool StartsOwned
	{
		get;
		set;
	}

	public bool Applied
	{
		get;
		set;
	}

	public int Rank
	{
		get;
		set;
	}

	public int MaximumRank
	{
		get;
		set;
	}

	public bool ShowInStore
	{
		get;
		set;
	}

	//Reads an XML element describing an upgrade
	public bool LoadXml(XmlElement root)
	{
		//Load name and make sure we have one
		mName = root.GetAttrib("Name");
		// Name is the only required attribute. It keys ownership, unlock and new flags in
		// FPlayerData, the prereq lookup and the localization keys below.
		if (mName == null)
		{
			return false;
		}

		//Load whether or not the player knows about upgrade from the start
		Hidden = root.GetAttrib("Hidden", false);
		//Load upgrade category and reset the linked FUpgradeCategory
		mCategoryName = root.GetAttrib("Category");
		// Category is cleared on every load and is only set again through its public setter.
		Category = null;
		mPrereq = root.GetAttrib("Prereq");
		//Load whether the player can buy the upgrade straight away
		StartsUnlocked = root.GetAttrib("StartsUnlocked", false);
		//Load whether the player owns the upgrade from the start
		StartsOwned = root.GetAttrib("StartsOwned", false);

		//Load what slot in an account this upgrade works for
		mCustomizationCategory = root.GetAttrib("CustomizationCategory", string.Empty);

        mIAPName = root.GetAttrib("IAPName", string.Empty);

		ShowInStore = root.GetAttrib("ShowInStore", false);

		//Loop through all sub-nodes of this node
		foreach (XmlNode node in root.ChildNodes)
		{
			// Comment, text and whitespace nodes are skipped, and unknown element names are
			// ignored.
			if (node.NodeType != XmlNodeType.Element)
			{
				continue;
			}

			XmlElement element = node as XmlElement;
			if (node.Name == "Effect")
			{
				//Create an effect from this XML
                FUpgradeEffect effect = FUpgradeEffect.CreateFromXmlNode(element);

				//Store the effect in our effect collection
				if (effect != null)
				{
					// Effects with an unknown Type or bad XML come back null and are dropped
					// without failing the upgrade. The list is never cleared, so loading the same
					// instance twice keeps the earlier effects.
					mEffects.Add(effect);
				}
			}
			else if (node.Name == "Cost")
			{
				//Load this node into a resource bucket
				mCost = FResourceBucket.ParseXML(element);
			}
			else if (node.Name == "Visual")
			{
				//Load a visual definition
				mVisualDefinition = FVisualDefinition.CreateFromXmlNode(element);
			}
		}

		//Use the name to figure out the title/details defintions in the loc file
		mVisibleName = FLoc.GetString("Upgrade." + Name + ".VisibleName", true);
		// Keys follow Upgrade.<Name>.<Field>, e.g. Name "Sword" reads "Upgrade.Sword.VisibleName"
		// and "Upgrade.Sword.Details".
		mDetails = FLoc.GetString("Upgrade." + Name + ".Details", true);

		//We haven't applied this upgrade yet, so set it to that
		Applied = false;
		//Reset rank and maximum rank of the upgrade
		Rank = 0;
		// Only CalculateRank gives these real values.
		MaximumRank = 0;

		return true;
	}

	//Determines if a player can afford the upgrade
	public bool CanAfford(FPlayerData playerData)
	{
		// Only gold is compared, and against the unfloored cost, while the purchase methods spend
		// the floored amount. For example, a cost of 12.7 is compared as 12.7 but 12 is spent.
		if (playerData.Gold >= mCost.GetAmount(FApp.ResourceManager.ResourceIDs.Gold))
			return true;

		return false;
	}

	public bool IsOwned(FPlayerData playerData)
	{
		return playerData.IsUpgradeOwned(Name);
	}

	public bool IsPrereqOwned(FPlayerData playerData)
	{
		// No prereq counts as not owned here, whereas AvailableForPurchase treats it as no
		// requirement.
		if (!FUtil.Valid(Prereq))
		{
			return false;
		}

		FUpgrade upgrade = FApp.UpgradeManager.GetUpgrade(Prereq);
		if (upgrade == null)
		{
			return false;
		}

		return upgrade.IsOwned(playerData);
	}

	public void MakeOwned(FPlayerData playerData)
	{
		playerData.MakeUpgradeOwned(Name);
		// Unlike Purchase, this does not save the player data.
		Apply(playerData);
	}

	public bool AvailableForPurchase(FPlayerData playerData)
	{
		//See if we own this already
		if (IsOwned(playerData))
			return false;

		if (IsLocked(playerData))
			return false;

		//See if we have a child now
		if (FUtil.Valid(Prereq))
		{
			//Get the upgrade this one is a child of, if there
			//is one

			FUpgrade prereq = FApp.UpgradeManager.GetUpgrade(Prereq);

			// A prereq name the manager cannot find blocks purchase as if the prereq were not
			// owned.
			if (prereq == null || !prereq.IsOwned(playerData))
			{
				return false;
			}
		}

		return true;
	}

	public bool Purchase(FPlayerData playerData
		, bool freeAndForced = false)
	{
		// freeAndForced skips the afford and availability checks and spends nothing. Ownership is
		// still granted and saved.
		if (!freeAndForced)
		{
			if(!CanAfford(playerData))
			{
				return false;
			}

			//Check to see if this upgrade is available first
			if (!AvailableForPurchase(playerData))
			{
				return false;
			}

			//Make the gold cost, this will force the gold
			//data store to reset
			playerData.SpendResource(FApp.ResourceManager.ResourceIDs.Gold, UnityEngine.Mathf.FloorToInt(mCost.GetAmount(FApp.ResourceManager.ResourceIDs.Gold)));
		}

		//Report achievement
		if (Category != null && !string.IsNullOrEmpty(Category.ItemType))
		{
			// Progress is reported on forced grants too.
			FAchievementManager.ReportProgress("Upgrade" + Category.ItemType, 1.0f);
		}

		//Make this upgrade owned
		playerData.MakeUpgradeOwned(Name);
		// Ownership is saved before the effects run.
		playerData.Save();

		//Apply this upgrade
		Apply(playerData);

		return true;
	}

	public bool PurchaseCustomization(FPlayerData playerData, string itemType
		, bool freeAndForced = false)
	{
		//Force cost, and other checks not to take place if we're setting this
		//customization up, i.e. replaying parts of the IAP
		if (!freeAndForced)
		{
			if(!CanAfford(playerData))
			{
				return false;
			}

			//Check to see if this upgrade is available first
			if (!AvailableForPurchase(playerData))
			{
				return false;
			}

			//Make the gold cost, this will force the gold
			//data store to reset
			playerData.SpendResource(FApp.ResourceManager.ResourceIDs.Gold,
				UnityEngine.Mathf.FloorToInt(mCost.GetAmount(FApp.ResourceManager.ResourceIDs.Gold)));
		}

		// Apply is not called here, so Applied is untouched. Effects run only through
		// ApplyCustomization, and only when itemType is non-empty. No achievement is reported.
		GenericPurchaseCustomiziation(playerData, itemType);

		return true;
	}

	public bool PurchaseCustomizationAsIAP(FPlayerData playerData)
	{
		// Only checks availability. Nothing is spent, owned or saved here.
		return AvailableForPurchase(playerData);
	}

	protected void GenericPurchaseCustomiziation(FPlayerData playerData,
		string itemType)
	{
		//Make this upgrade owned
		playerData.MakeUpgradeOwned(Name);
		playerData.Save();

		//Apply itself. As long as we're a customization, this should be ok,
		//since the apply method should only apply customizations
		if (!string.IsNullOrEmpty(itemType))
		{
			ApplyCustomization(itemType);
		}
	}

	public void Apply(FPlayerData playerData)
	{
		//Technically all upgrades will be applied on game
		//init for a player, but we still need to keep track
		//in the event of new upgrades being added. So, if
		//we have already been applied, don't bother doing
		//anything
		if (Applied && !IsCustomization)
		{
			return;
		}

		// Applied is set before the effects run. Customizations skip the guard above and rerun
		// their effects on every call.
		Applied = true;

		//Go through the effects of this upgrade and apply it
		for (var index = 0; index < mEffects.Count; index++)
		{
			mEffects[index].Apply(playerData);
		}
	}

	//Apply an upgrade to a specific item
	public void ApplyItem(FUnit item)
	{
		if (item == null)
		{
			return;
		}

		for (var index = 0; index < mEffects.Count; index++)
		{
			mEffects[index].ApplyItem(item);
		}
	}

	//Apply an upgrade to a specific item type, to be used in customization apply
	//events
	public void ApplyCustomization(string itemType)
	{
		//If this upgrade is not a customization, don't do anything
		if (!IsCustomization)
		{
			return;
		}

		for (var index = 0; index < mEffects.Count; index++)
		{
			mEffects[index].Apply(itemType);
		}
	}

	//Determines if an upgrade effect is equipped, but loops through
	//all effects to check, useful for something like a full set of
	//customizations being equipped
	public bool IsCustomizationEquipped(string overrideItemType)
	{
		//If we're not a customization, don't do anything
		if (!IsCustomization)
		{
			return false;
		}

		// A customization with no effects counts as equipped. A single unequipped effect makes the
		// whole upgrade unequipped.
		bool isEquipped = true;

		for (var index = 0; index < mEffects.Count; index++)
		{
			if (!mEffects[index].IsCustomizationEquipped(overrideItemType))
			{
				isEquipped = false;
				break;
			}
		}

		return isEquipped;
	}

	//Unlocker function
	public void Unlock(FPlayerData playerData)
	{
		playerData.UnlockUpgrade(Name);
	}

	//Checker for is locked
	public bool IsLocked(FPlayerData playerData)
	{
		return !playerData.IsUpgradeUnlocked(Name);
	}

	public bool IsNew()
	{
		// Uses the global FApp.PlayerData rather than a passed-in record. Owned upgrades are never
		// new.
		return !IsOwned(FApp.PlayerData) && FApp.PlayerData.IsUpgradeNew(Name);
	}

	public void SetNew(bool v)
	{
		FApp.PlayerData.SetUpgradeNew(Name, v);
	}

	public void Reset()
	{
		//Reset applying this upgrade so that
		//the player can change this option
		//in a new game
		Applied = false;
	}

	/// <summary>
	/// Parents must be ranked before children, because Rank reads the parent's current Rank.
	/// Example: A has no prereq, B needs A and C needs B. Ranking B after A gives Rank 1, then the
	/// walk finds C and MaximumRank becomes 2.
	/// </summary>
	public void CalculateRank(FUpgradeManager manager)
	{
		if (!FUtil.Valid(Prereq))
		{
			Rank = 0;
		}
		else
		{
			FUpgrade parent = manager.GetUpgrade(Prereq);
			if (parent == null)
			{
				Rank = 0;
			}
			else
			{
				Rank = parent.Rank + 1;
			}
		}

		//Now, go through the whole chain and
		//calculate how high the chain goes
		FUpgrade current = this;

		MaximumRank = Rank;

		while(true)
		{
			// Follows one child per step, so the chain is measured along whichever child
			// FindChildUpgrade returns.
			FUpgrade next = manager.FindChildUpgrade(current);
			if (next == null)
			{
				break;
			}

			MaximumRank++;
			current = next;
		}
	}
	#region Internal members

	protected string mName;
	protected string mVisibleName;
	protected string mDetails;
	protected string mCategoryName;
	protected string mCustomizationCategory;	//Upgrade can model affect player account
	protected string mIAPName;					//Name of in-app-purchase, if any
	protected List<FUpgradeEffect> mEffects = new List<FUpgradeEffect>();
	protected string mPrereq;					//Upgrade this one is a child of, if any
	protected FResourceBucket mCost;			//Cost to buy this upgrade
	protected FVisualDefinition mVisualDefinition;	//What a gui representation of
													//this item 
	#endregion
}
