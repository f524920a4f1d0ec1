/*
 * Upgrade effect types that are each configured from the attributes of one XML element and then
 * applied to, or removed from, a player or a shared object. Every LoadXml first runs the base
 * loader and fails if it fails, then reads its own attributes. The player property effect adds
 * display text and icon choices for upgrade info. The customization effect sets or checks a choice
 * in FCustomizationManager. The spawn effect resolves a player, a squad, an item type and a
 * location in turn. The research effect edits one property of a named research and reverses
 * numeric ops on removal.
 */
using System.Xml;
using UnityEngine;

public class FUpgradeEffectPlayerProperty : FUpgradeEffectProperty<FPlayer>
{
	/// <summary>
	/// Starts false, so GetApplyInfo returns empty until LoadXml runs; LoadXml then defaults it to
	/// true when the Display attribute is absent.
	/// </summary>
	protected bool			mDisplay = false;
	protected string		mDisplayString;
	protected string		mIcon;
	
	public FUpgradeEffectPlayerProperty()
	: base()
	{
		mDisplayString = string.Empty;
		mIcon = string.Empty;
	}
	
	public override bool LoadXml(XmlElement root)
	{
		// The base loader must succeed first; on failure none of the display fields are read.
		if (!base.LoadXml(root))
			return false;

		mDisplayString = root.GetAttrib("DisplayString", string.Empty);
		mIcon = root.GetAttrib("Icon", string.Empty);
		mDisplay = root.GetAttrib("Display", true);
		return true;
	}
	
	public override void ApplyPlayer(FPlayer player)
	{
		if (player == null)
			return;
		
		Apply(player);
	}
	
	public override void UnapplyPlayer(FPlayer player)
	{
		if (player == null)
			return;
		
		Unapply(player);
	}
	
	/// <summary>
	/// Builds the text in three tiers: a configured DisplayString, then built-in keys for two known
	/// properties, then the base text.
	/// </summary>
	public override string GetApplyInfo()
	{
		string displayString = string.Empty;
		
		// A hidden effect returns empty even when a DisplayString or a built-in key would apply.
		if (!mDisplay)
			return string.Empty;	// don't allow any applyinfo
		
		if (FUtil.Valid(mDisplayString))
		{
			// Only bool, int and float values are formatted into the custom string; any other
			// value type leaves displayString empty and falls through to the next tiers.
			if (mValue.GetType() == typeof(bool))
				displayString = FLoc.Format(mDisplayString, mValue.ToString());
			else if (mValue.GetType() == typeof(int))
				displayString = FLoc.Format(mDisplayString, mValue.ToString());
			else if (mValue.GetType() == typeof(float))
				displayString = FLoc.Format(mDisplayString, mValue.ToString());
		}
		
		if (!FUtil.Valid(displayString))
		{
			// The built-in text appears only for a positive float with the Add op: a value of 50f
			// with Add is formatted, while an int 50 or a Subtract op falls back to the base text.
			if (PropertyName == "StartingFood")
			{
				float startingFood = 0f;
				if (mValue.GetType() == typeof(float))
					startingFood = (float)mValue;
				if (startingFood > 0 && mOp == UpgradeEffectOps.Add)
					displayString = FLoc.Format("UpgradeEffect.PlayerProperty.StartingFood", mValue.ToString());
			}
			else if (PropertyName == "SalvageBonusMultiplier")
			{
				float salvageBonusMultiplier = 0f;
				if (mValue.GetType() == typeof(float))
					salvageBonusMultiplier = (float)mValue;
				if (salvageBonusMultiplier > 0 && mOp == UpgradeEffectOps.Add)
					displayString = FLoc.Format("UpgradeEffect.PlayerProperty.SalvageBonusMultiplier", mValue.ToString());
			}
		}
		
		if (!FUtil.Valid(displayString))
			return base.GetApplyInfo();	// fallback to original implementation
		return displayString;
	}
	
	public override string GetIcon()
	{
		string icon = string.Empty;
		
		// An explicit Icon attribute wins over the built-in icons for the two known properties.
		if (FUtil.Valid(mIcon))
			icon = mIcon;
		else if (PropertyName == "StartingFood")
			icon = "IconCurrencyFood.png";
		else if (PropertyName == "SalvageBonusMultiplier")
			icon = "IconCurrencyFire.png";
		
		if (!FUtil.Valid(icon))
			return base.GetIcon();	// fallback to original implementation
		return icon;
	}
}

public class FUpgradeEffectCustomization : FUpgradeEffect
{
	protected string mItemType;
	protected string mCustomizationCategory;
	protected string mCustomizationOption;
	
	public FUpgradeEffectCustomization()
	: base()
	{
	}
	
	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		
		// The item type may be "Any", which Apply and IsCustomizationEquipped treat like no item
		// type.
		mItemType = root.GetAttrib("ItemType");
		mCustomizationCategory = root.GetAttrib("Category");
		mCustomizationOption = root.GetAttrib("Option");
		return true;
	}
	
	/// <summary>
	/// A non-empty override item type wins; without one, the effect only acts when its own ItemType
	/// names a specific type.
	/// </summary>
	public override void Apply(string overrideItemType)
	{
		if (!FUtil.Valid(mCustomizationCategory) || !FUtil.Valid(mCustomizationOption))
			return;
		
		string itemType = overrideItemType;
		if (!FUtil.Valid(itemType))
		{
			if (!FUtil.Valid(mItemType) || mItemType == "Any")
				return;	// no specific item type to customize
			itemType = mItemType;
		}
		
		FCustomizationManager.SetCustomizationChoice(itemType, mCustomizationCategory, mCustomizationOption);
	}
	
	/// <summary>
	/// Resolves the item type the same way Apply does and reports whether the stored choice for
	/// that category equals this effect's option.
	/// </summary>
	public override bool IsCustomizationEquipped(string overrideItemType)
	{
		if (!FUtil.Valid(mCustomizationCategory) || !FUtil.Valid(mCustomizationOption))
			return false;
		
		string itemType = overrideItemType;
		if (!FUtil.Valid(itemType))
		{
			if (!FUtil.Valid(mItemType) || mItemType == "Any")
				return false;
			itemType = mItemType;
		}
		
		return FCustomizationManager.GetCustomizationChoice(itemType, mCustomizationCategory, true) == mCustomizationOption;
	}
}

public class FUpgradeEffectSpawnItem : FUpgradeEffect
{
	protected string	mItemToSpawn;
	protected string	mSpawnSquad;
	protected string	mSpawnSquadType;
	protected string	mPlayer;
	
	public FUpgradeEffectSpawnItem()
	: base()
	{
	}
	
	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		
		mItemToSpawn = root.GetAttrib("ItemToSpawn");
		mSpawnSquad = root.GetAttrib("SpawnSquad");
		mSpawnSquadType = root.GetAttrib("SpawnSquadType");
		mPlayer = root.GetAttrib("Player");
		
		// Loading fails unless an item is named and at least one squad source, trigger name or
		// squad type, is given.
		if (!FUtil.Valid(mItemToSpawn) || (!FUtil.Valid(mSpawnSquad) && !FUtil.Valid(mSpawnSquadType)))
			return false;
		
		return true;
	}
	
	public override void ApplyPlayer(FPlayer player)
	{
		// The player is resolved in order: the caller's player, then the player named by the
		// Player attribute, then the world player.
		FPlayer spawnPlayer = player;
		if (spawnPlayer == null)
		{
			if (FUtil.Valid(mPlayer))
				spawnPlayer = FApp.World.GetPlayer(mPlayer);
			if (spawnPlayer == null)
				spawnPlayer = FApp.World.WorldPlayer;
		}
		if (spawnPlayer == null)
			return;
		
		// A squad found by trigger name takes precedence; otherwise the first squad of the
		// resolved player whose IsType matches SpawnSquadType is used.
		FSquad spawnSquad = FApp.World.GetSquadByTriggerName(mSpawnSquad);
		if (spawnSquad == null)
		{
			if (FUtil.Valid(mSpawnSquadType))
			{
				for (int i = 0; i < spawnPlayer.Squads.Count; ++i)
				{
					if (spawnPlayer.Squads[i].IsType(mSpawnSquadType))
					{
						spawnSquad = spawnPlayer.Squads[i];
						break;
					}
				}
			}
			
			if (spawnSquad == null)
				return;
		}
		
		// The item type is looked up through the resolved player, so a different player can
		// resolve the same name differently.
		FItemType itemType = spawnPlayer.GetItemType(mItemToSpawn);
		if (itemType == null)
			return;
		
		Vector3 spawnLocation;
		if (!FApp.World.FindSpawnLocationInWorld(spawnSquad, itemType, out spawnLocation))
		{
			// no location found; too crowded or something
			return;
		}
	}
}

public class FUpgradeEffectResearchProperty : FUpgradeEffect
{
	protected string mResearchName;
	protected string mProperty;
	protected UpgradeEffectOps mOp;
	protected object mValue;
	
	public FUpgradeEffectResearchProperty()
	{
	}
	
	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
		
		mResearchName = root.GetAttrib("ResearchName");
		if (string.IsNullOrEmpty(mResearchName))
			return false;
		
		mProperty = root.GetAttrib("Property");
		if (string.IsNullOrEmpty(mProperty))
			return false;
		
		string opStr = root.GetAttrib("Op");

		// An Op attribute that does not parse fails the whole load.
		if (!FUtil.EnumTryParse<UpgradeEffectOps>(opStr, ref mOp))
			return false;
		
		// The value attributes are read in order, so a later one wins when several are present:
		// ValueString over ValueBool over ValueInt over ValueFloat.
		float valueFloat = 0.0f;
		if (root.GetAttrib("ValueFloat", ref valueFloat))
			mValue = valueFloat;
		
		int valueInt = 0;
		if (root.GetAttrib("ValueInt", ref valueInt))
			mValue = valueInt;
		
		bool valueBool = false;
		if (root.GetAttrib("ValueBool", ref valueBool))
			mValue = valueBool;
		
		string valueString = root.GetAttrib("ValueString");
		if (valueString != null)
			mValue = valueString;
		
		// Loading fails when no value attribute was found, so ApplyPlayer can read mValue's type
		// without a null check.
		if (mValue == null)	// no value specified?
			return false;
		
		return true;
	}
	
	public override void ApplyPlayer(FPlayer player)
	{
		if (player == null)
			return;
		
		FResearch research = player.GetResearch(mResearchName);
		if (research == null)
			return;
		
		if (mProperty == "Prereq")
		{
			if (mValue.GetType() == typeof(string))
				research.Prereq = (string)mValue;	// replaces previous setting
		}
		else if (mProperty == "ExclusivePrereq")
		{
			if (mValue.GetType() == typeof(string))
				research.ExclusivePrereq = (string)mValue;	// replaces previous setting
		}
		else if (mProperty == "Cost")
		{
			if (mValue.GetType() == typeof(float) || mValue.GetType() == typeof(int))
			{
				// Cost is changed by scaling: the op and value are applied to a base of 1.0 and
				// the result is passed to MultiplyAmount.
				float newVal = (float)CalculateNewPropertyValue(mOp, 1.0f, mValue, typeof(float));
				research.Cost.MultiplyAmount(newVal);
			}
		}
		else if (mProperty == "TrainTime")
		{
			if (mValue.GetType() == typeof(float) || mValue.GetType() == typeof(int))
			{
				float origValue = research.TrainTime;
				float newVal = (float)CalculateNewPropertyValue(mOp, origValue, mValue, typeof(float));
				research.TrainTime = newVal;
			}
		}
		else if (mProperty == "Active")
		{
			if (mValue.GetType() == typeof(bool))
				research.Active = (bool)mValue;
		}
	}
	
	/// <summary>
	/// Only Cost, TrainTime and Active are reversed; Prereq and ExclusivePrereq changes stay in
	/// place.
	/// </summary>
	public override void UnapplyPlayer(FPlayer player)
	{
		if (player == null)
			return;
		
		// Each arithmetic op maps to its inverse; Set has no inverse and keeps Set, so undoing a
		// Set on TrainTime applies the same value again.
		UpgradeEffectOps inverseOp = mOp;
		switch (mOp)
		{
		case UpgradeEffectOps.Set:
			break;	// bah, not much we can do here...we may want to tag some items with their original value pre-effect and insert that value back in on unapply
		case UpgradeEffectOps.Add:
			inverseOp = UpgradeEffectOps.Subtract;
			break;
		case UpgradeEffectOps.Subtract:
			inverseOp = UpgradeEffectOps.Add;
			break;
		case UpgradeEffectOps.Multiply:
			inverseOp = UpgradeEffectOps.Divide;
			break;
		case UpgradeEffectOps.Divide:
			inverseOp = UpgradeEffectOps.Multiply;
			break;
		}		
		
		FResearch research = player.GetResearch(mResearchName);
		if (research == null)
			return;
		
		if (mProperty == "Cost")
		{
			if (mValue.GetType() == typeof(float) || mValue.GetType() == typeof(int))
			{
				float newVal = (float)CalculateNewPropertyValue(inverseOp, 1.0f, mValue, typeof(float));
				research.Cost.MultiplyAmount(newVal);
			}
		}
		else if (mProperty == "TrainTime")
		{
			if (mValue.GetType() == typeof(float) || mValue.GetType() == typeof(int))
			{
				float origValue = research.TrainTime;
				float newVal = (float)CalculateNewPropertyValue(inverseOp, origValue, mValue, typeof(float));
				research.TrainTime = newVal;
			}
		}
		else if (mProperty == "Active")
		{
			if (mValue.GetType() == typeof(bool))
				research.Active = !(bool)mValue;
		}
	}
}

public class FUpgradeEffectPlayerVariableProperty : FUpgradeEffectProperty<FPlayerVariables>
{
	
	public FUpgradeEffectPlayerVariableProperty()
	: base()
	{
	}
	
	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;
				
		return true;
	}
	
	/// <summary>
	/// The passed player data is ignored; the effect always targets the global FApp.PlayerVariables
	/// object.
	/// </summary>
	public override void Apply(FPlayerData player)
	{
		Apply(FApp.PlayerVariables);
	}
}
