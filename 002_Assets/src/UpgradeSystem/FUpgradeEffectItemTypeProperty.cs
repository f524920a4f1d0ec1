using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System;

//Upgrade for all units or buildings, for that matter of a specific item type
//(pawn, catapult, golem,it doesn't care)
public class FUpgradeEffectItemTypeProperty : FUpgradeEffectProperty<FItemType>
{
	public FUpgradeEffectItemTypeProperty()
	{
	}

	public int TargetTypeID
	{
		get
		{
			return mTargetTypeID;
		}
	}

	//Returns true if data loaded, false if bad XML
	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
		{
			return false;
		}

		mTargetTypeString = root.GetAttrib("TargetType");
		if (mTargetTypeString == null)
		{
			return false;
		}

		// TargetType is resolved once at load. A negative ID from ItemTypeManager fails the load.
		mTargetTypeID = FApp.ItemTypeManager.GetAbstractTypeID(mTargetTypeString);
		if (mTargetTypeID < 0)
		{
			return false;
		}

		mFlyoffString = root.GetAttrib("Flyoff");
		mDisplayString = root.GetAttrib("DisplayString", string.Empty);
        mIcon = root.GetAttrib("Icon", string.Empty);

		// Display defaults to true. False hides this effect from GetApplyInfo.
		mDisplay = root.GetAttrib("Display", true);

		return true;
	}

	//Applies the upgrade to the player's account, affecting all upgrades
	//of the specific item type to either *, =, +, or - the target value
	//by the given amount
	public override void Apply(FPlayerData playerData)
	{
		// Changes every item type of the abstract type through the global manager, and notifies
		// each type right after its own change.
		List<FItemType> itemTypes = FApp.ItemTypeManager.GetItemTypesWithAbstractType(mTargetTypeID);
		if (itemTypes == null)
		{
			return;
		}

		for (var index = 0; index < itemTypes.Count; index++)
		{
			FItemType itemType = itemTypes[index];
			Apply(itemType);
			itemType.NotifyChanges();
		}
	}

	//Applies the upgrade to all item types of the specific abstract types, for
	//the given player, but only if one is defined
	public override void ApplyPlayer(FPlayer player)
	{
		if (player == null)
		{
			return;
		}

		//Otherwise, get all item types for this abstract type, and include
		//everything, not, just those owned
		List<FItemType> itemTypes = new List<FItemType>();

		// GetItemTypes fills the list passed in. The list is new on each call, so it starts empty.
		player.GetItemTypes(mTargetTypeID, itemTypes);

		for (var index = 0; index < itemTypes.Count; index++)
		{
			FItemType itemType = itemTypes[index];
			Apply(itemType);
			itemType.NotifyChanges();
		}
	}

	//Applied on projectile creation, since we cannot update the stats
	//of in-flight projectiles, for, reasons that escape our brain. But,
	//the player expects the projectile to have the damage boosts, so do
	//that here
	public override void ApplyItem(FUnit item)
	{
		if (item != null)
		{
			// Applies to the unit's item type, not to the unit itself, and no NotifyChanges is
			// sent here.
			Apply(item.Type);
		}

		//If the flyoff string is defined, show a flyoff, since item upgrades
		//can show on a non-item as well, and as such the item itself may not
		//react to being upgraded
		if (item != null && FUtil.Valid(mFlyoffString))
		{
			item.FlyoffText(FLoc.Format(mFlyoffString, mValue), Color.green);
		}
	}

	//Unapply the upgrade for the global account
	public override void Unapply()
	{
		List<FItemType> itemTypes = FApp.ItemTypeManager.GetItemTypesWithAbstractType(mTargetTypeID);
		if (itemTypes == null)
		{
			return;
		}

		for (var index = 0; index < itemTypes.Count; index++)
		{
			FItemType itemType = itemTypes[index];
			Unapply(itemType);
			itemType.NotifyChanges();
		}
	}

	//Unapply the upgrade for a specific player (and their abstract type)
	public override void UnapplyPlayer(FPlayer player)
	{
		if (player == null)
		{
			return;
		}

		//Otherwise, get all item types for this abstract type, and include
		//everything, not, just those owned
		List<FItemType> itemTypes = new List<FItemType>();

		player.GetItemTypes(mTargetTypeID, itemTypes);

		for (var index = 0; index < itemTypes.Count; index++)
		{
			FItemType itemType = itemTypes[index];
			Unapply(itemType);
			itemType.NotifyChanges();
		}
	}

	//Unapply the upgrade to a specific item, if defined
	public override void UnapplyItem(FUnit item)
	{
		if (item != null)
		{
			Unapply(item.Type);
		}
	}

	//Determines if an upgrade should be displayed as locked, depending
	//on what the upgrade affects
	public override bool IsLocked()
	{
		if (string.IsNullOrEmpty(mTargetTypeString))
		{
			return true;
		}

		//Run through the player's unit unlocks, determining if any match our
		//stored unit name
		if (FApp.PlayerData != null && FApp.PlayerData.IsUnitUnlocked(mTargetTypeString))
		{
			// Unlock state is looked up by the TargetType string as written in the XML, not by the
			// resolved ID.
			return false;
		}

		return true;
	}

	//Gets a display string more in depth than all the other functions
	public override string GetApplyInfo()
	{
		string infoString = string.Empty;

		//Don't display info if designed
		if (!mDisplay)
		{
			return string.Empty;
		}

		List<FItemType> itemTypes = FApp.ItemTypeManager.GetItemTypesWithAbstractType(mTargetTypeID);
		//There are no item types to update, bail out now
		if (itemTypes == null || itemTypes.Count < 1)
		{
			// Returns the base empty string when the abstract type has no item types, even if a
			// display string is set.
			return base.GetApplyInfo();
		}

		if (FUtil.Valid(mDisplayString))
		{
			// A string value matches none of these checks, so it falls through to the generic
			// texts below.
			if (mValue.GetType() == typeof(bool))
			{
				infoString = FLoc.Format(mDisplayString, mValue.ToString());
			}
			else if (mValue.GetType() == typeof(int))
			{
				infoString = FLoc.Format(mDisplayString, mValue.ToString());
			}
			else if (mValue.GetType() == typeof(float))
			{
				infoString = FLoc.Format(mDisplayString, mValue.ToString());
			}
		}

		//If this is not available, try to construct one from generic strings
		if (!FUtil.Valid(infoString))
		{
			// Generic texts exist only for the listed property and op pairs. Any other combination
			// returns an empty string.
			if (PropertyName == "AvailableToBuild")
			{
				bool enable = false;

				if (mValue.GetType() == typeof(bool))
				{
					enable = (bool)mValue;
				}

				if (mOp == UpgradeEffectOps.Set && enable)
				{
					// The text names only the first item type in the list.
					infoString = FLoc.Format("UpgradeEffect.ItemTypeProperty.AvailableToBuild",
						itemTypes[0].VisibleName);
				}
			}
			else if (PropertyName == "MaximumSquadSize")
			{
				if (mOp == UpgradeEffectOps.Set)
				{
					infoString = FLoc.Format("UpgradeEffect.ItemTypeProperty.MaximumSquadSize",
						mValue.ToString());
				}
			}
			else if (PropertyName == "FoodCost")
			{
				if (mOp == UpgradeEffectOps.Multiply)
				{
					float value = 1.0f;

					// An int value leaves the default 1.0 in place, so an int multiplier never
					// gives the decreased-cost text. Only a float below 1.0, such as 0.8, does.
					// The same holds for the other cost properties.
					if (mValue.GetType() == typeof(float))
					{
						value = (float)mValue;
					}

					if (value < 1.0f)
					{
						infoString = FLoc.GetString("UpgradeEffect.ItemTypeProperty.FoodCost.Decreased");
					}
				}
			}
			else if (PropertyName == "WoodCost")
			{
				if (mOp == UpgradeEffectOps.Multiply)
				{
					float value = 1.0f;

					if (mValue.GetType() == typeof(float))
					{
						value = (float)mValue;
					}

					if (value < 1.0f)
					{
						infoString = FLoc.GetString("UpgradeEffect.ItemTypeProperty.WoodCost.Decreased");
					}
				}
			}
			else if (PropertyName == "StoneCost")
			{
				if (mOp == UpgradeEffectOps.Multiply)
				{
					float value = 1.0f;

					if (mValue.GetType() == typeof(float))
					{
						value = (float)mValue;
					}

					if (value < 1.0f)
					{
						infoString = FLoc.GetString("UpgradeEffect.ItemTypeProperty.StoneCost.Decreased");
					}
				}
			}
			else if (PropertyName == "PowerCost")
			{
				if (mOp == UpgradeEffectOps.Multiply)
				{
					float value = 1.0f;

					if (mValue.GetType() == typeof(float))
					{
						value = (float)mValue;
					}

					if (value < 1.0f)
					{
						infoString = FLoc.GetString("UpgradeEffect.ItemTypeProperty.PowerCost.Decreased");
					}
				}
			}
			else if (PropertyName == "Damage")
			{
				if (mOp == UpgradeEffectOps.Multiply)
				{
					float value = 1.0f;

					if (mValue.GetType() == typeof(float))
					{
						value = (float)mValue;
					}

					if (value > 1.0f)
					{
						infoString = FLoc.Format("UpgradeEffect.ItemTypeProperty.Damage.Increased",
							itemTypes[0].VisibleName);
					}
				}
				else if (mOp == UpgradeEffectOps.Add)
				{
					float value = 0.0f;

					// The Add texts need a float value above zero, so a ValueInt bonus shows
					// nothing.
					if (mValue.GetType() == typeof(float))
					{
						value = (float)mValue;
					}

					if (value > 0.0f)
					{
						if (FUtil.Valid(mDisplayString))
						{
							infoString = FLoc.Format(mDisplayString, value);
						}
						else
						{
							infoString = FLoc.Format("UpgradeEffect.ItemTypeProperty.Damage.Increased",
							itemTypes[0].VisibleName);
						}
					}
				}
			}
			else if (PropertyName == "MaximumHitpoints")
			{
				if (mOp == UpgradeEffectOps.Add)
				{
					float value = 0.0f;

					if (mValue.GetType() == typeof(float))
					{
						value = (float)mValue;
					}

					if (value > 0.0f)
					{
						if (FUtil.Valid(mDisplayString))
						{
							infoString = FLoc.Format(mDisplayString, value);
						}
						else
						{
							infoString = FLoc.Format("UpgradeEffect.ItemTypeProperty.Hitpoints.Increased", itemTypes[0].VisibleName);
						}
					}
				}
			}
			else if (PropertyName == "SlashArmor")
			{
				if (mOp == UpgradeEffectOps.Add)
				{
					float value = 0.0f;

					if (mValue.GetType() == typeof(float))
					{
						value = (float)mValue;
					}

					if (value > 0.0f)
					{
						if (FUtil.Valid(mDisplayString))
						{
							infoString = FLoc.Format(mDisplayString, value);
						}
						else
						{
							infoString = FLoc.Format("UpgradeEffect.ItemTypeProperty.SlashArmor.Increased",
								itemTypes[0].VisibleName);
						}
					}
				}
			}
			else if (PropertyName == "BluntArmor")
			{
				if (mOp == UpgradeEffectOps.Add)
				{
					float value = 0.0f;

					if (mValue.GetType() == typeof(float))
					{
						value = (float)mValue;
					}

					if (value > 0.0f)
					{
						if (FUtil.Valid(mDisplayString))
						{
							infoString = FLoc.Format(mDisplayString, value);
						}
						else
						{
							infoString = FLoc.Format("UpgradeEffect.ItemTypeProperty.BluntArmor.Increased",
								itemTypes[0].VisibleName);
						}
					}
				}
			}
		}

		return infoString;
	}

	public override string GetIcon()
	{
		string icon = string.Empty;

		List<FItemType> itemTypes = FApp.ItemTypeManager.GetItemTypesWithAbstractType(mTargetTypeID);
		//There are no item types to update, bail out now
		if (itemTypes == null || itemTypes.Count < 1)
		{
			return base.GetIcon();
		}

		// An explicit Icon attribute wins over the property-based defaults. Unlisted properties
		// get no icon.
		if (FUtil.Valid(mIcon))
		{
			icon = mIcon;
		}
		//If we have a damage effect, show a slash damage bonus icon for now
		else if (PropertyName == "Damage")
		{
			icon = "DamageIconSlash.png";
		}
		//Or hitpoints, show hitpoint icon
		else if (PropertyName == "MaximumHitpoints")
		{
			icon = "ResourceIconsHPMini.png";
		}
		else if (PropertyName == "SlashArmor")
		{
			icon = "ArmorIconSlash.png";
		}
		//Or blunt armor, show that icon, or pierce
		else if (PropertyName == "BluntArmor")
		{
			icon = "ArmorIconBlunt.png";
		}
		else if (PropertyName == "PierceArmor")
		{
			icon = "ArmorIconPierce.png";
		}
		else if (PropertyName == "SmashArmor")
		{
			icon = "ArmorIconSmash.png";
		}

		return icon;
	}

	protected string mFlyoffString;
	protected string mDisplayString;
    protected string mIcon;
	protected string mTargetTypeString;
	protected int mTargetTypeID;
	public bool mDisplay;
}
