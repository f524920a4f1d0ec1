using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

//! @class FItemType
/*! FItemType represents the stats of units, resources, buildings and anything
	else that exists in the game world, and is a singularly important class. */
[System.Serializable]
public class FItemType
{
	protected bool mInitialized = false;

	/// <summary>
	/// These are the resolved types, filled from mLoadItems by one of the FixupLoad overloads.
	/// </summary>
	protected List<FItemType> mItems;
	/// <summary>
	/// These are item names as read from XML, kept so the list can be resolved again against a
	/// player's instances.
	/// </summary>
	protected List<string> mLoadItems;

	protected List<FItemType> mTrains;
	protected List<string> mLoadTrains;

	// Abstract types will be names, Edible, Food, Nutritional, Building, Wall, Gate ...
	protected HashSet<int> mAbstractTypes;

	//! The 'Name' property is the identity of the object in the \c ItemTypeManager.
	public int ID { get; set; }
	public string Name { get; set; }
	// Number at end of name to be displayed
	public int DisplayLevel { get; set; }

	// Level-specific internal name to allow distinct strings.
	protected string mVisibleName;

	/// <summary>
	/// The getter formats the level into the name only when DisplayLevel is above zero, and the
	/// setter stores the plain name. With DisplayLevel 0 or less, the stored name comes back
	/// unchanged.
	/// </summary>
	public string VisibleName
	{
		get
		{
			if(DisplayLevel <= 0)
				return mVisibleName;
			return FLoc.Format("ItemType.LevelDisplay", mVisibleName, DisplayLevel );
		}

		set
		{
			mVisibleName = value;
		}
	}

	public HashSet<int> AbstractTypes
	{
		get{ return mAbstractTypes; }
	}
	
	/// <summary>
	/// This resolves the loaded names against the manager's default types, and unknown names are
	/// dropped. With a null or empty name list, mItems or mTrains is left as it was, so a RemoveAll
	/// with no later entries does not clear an already resolved list.
	/// </summary>
	public void FixupLoad(FItemTypeManager itm)
	{
		if(mLoadItems != null && mLoadItems.Count > 0){
			if(mItems == null)
				mItems = new List<FItemType>();
			else
				mItems.Clear();
			
			for(int i = 0; i < mLoadItems.Count; ++i)
			{
				FItemType it = itm.GetDefaultType(mLoadItems[i]);
				if(it != null)
					mItems.Add(it);
			}
		}

		if(mLoadTrains != null && mLoadTrains.Count > 0){
			if(mTrains == null)
				mTrains = new List<FItemType>();
			else
				mTrains.Clear();
			
			for(int i = 0; i < mLoadTrains.Count; ++i)
			{
				FItemType it = itm.GetDefaultType(mLoadTrains[i]);
				if(it != null)
					mTrains.Add(it);
			}
		}
	}

	/// <summary>
	/// A copy with a null player is a default type. With a player, the item and train lists stay as
	/// names until FixupLoad(player) is called on the copy.
	/// </summary>
	public FItemType DeepCopy(FPlayer player = null)
	{
		FItemType it = new FItemType();

		it.ID = this.ID;
		it.Name = this.Name;
		// mVisibleName is passed rather than VisibleName because the getter appends the level.
		// Copying the formatted text would store it, and a level above zero would then be shown
		// twice.
		it.VisibleName = this.mVisibleName;
		it.DisplayLevel = this.DisplayLevel;

		if(this.mAbstractTypes == null)
			it.mAbstractTypes = null;
		else
		{
			// The copy gets a new set, so AbstractType changes on the copy do not reach the
			// source.
			it.mAbstractTypes = new HashSet<int>(this.mAbstractTypes);
		}

		DeepCopyClient(it, player);
	
		return it;
	}

	/// <summary>
	/// The reset runs only once per instance. A second LoadXml on the same object keeps every value
	/// from the first. Most attributes in LoadXmlClient use the current value as their default, so
	/// the second element acts as an overlay on the first.
	/// </summary>
	protected void Initialize()
	{
		if(mInitialized)
			return;
		
		Name = string.Empty;
		VisibleName = string.Empty;
		DisplayLevel = 0;
		InitializeClient();
	}

	public bool LoadXml(FItemTypeManager manager, XmlElement root)
	{
		Initialize();
		
		Name = root.GetAttrib("Name", string.Empty);
		// This returns false before any abstract type or localized text is set, leaving only the
		// Initialize defaults.
		if(string.IsNullOrEmpty(Name))
			return false;
		
		// Every type is also an abstract type of its own name, so IsType(Name) holds for it and
		// for any type that adds that name.
		int absType = manager.GetOrCreateAbstractTypeID(Name);

		// None of the prefabs have AbstractType="All" or anything explicitly, but
		//  in Python I was checking for IsType('All') in certain scenarios.  By default,
		//  inject the 'All' type.
		if (mAbstractTypes == null)
		{
			// "All" is added only when the set is first created. On an overlay load the existing
			// set, including any AbstractType removals, is kept.
			mAbstractTypes = new HashSet<int>();
			mAbstractTypes.Add(manager.GetAbstractTypeID("All"));
		}
		
		mAbstractTypes.Add(absType);

		VisibleName = FLoc.GetString("ItemType."+Name+".VisibleName", true);

		DisplayLevel = root.GetAttrib("DisplayLevel", 0);
	
		LoadXmlClient(manager, root);	

		return true;
	}

	//! Determine if this item type is an instance of the given typeID (per \c AbstractTypes).
	public bool IsType(int typeID)
	{
		// mAbstractTypes is created in LoadXml, so this needs a loaded type or a copy of one.
		return mAbstractTypes.Contains(typeID);
	}

	//! Determine if this item type is an instance of the given typeName (per \c AbstractTypes).
	public bool IsType(string typeName)
	{
		// This looks the name up with GetAbstractTypeID on the global manager, not
		// GetOrCreateAbstractTypeID.
		int typeID = FApp.ItemTypeManager.GetAbstractTypeID(typeName);
		return IsType(typeID);
	}

	//! The player that owns this \c ItemType instance.  Type instances are copied from the default, so per player, the type is unique.
	public FPlayer Player { get; set; }

	//! Get the current player ID, or -1 if there is no current player.
	public int PlayerID
	{
		get{ return Player == null ? -1 : Player.ID; }
	}

	//! Is this \c ItemType per player (true) or is it the default type (false)?
	public bool Instanced
	{
		// Default types from the manager have no Player; per-player copies get one from DeepCopy.
		get{ return Player != null; }
	}

	public enum Classes
	{
		None,
		Tool,
		Unit,
		Squad,
		Any,
	}

	public Classes Class { get; set; }

	public enum Factions
	{
		None,
		Water,
		Earth,
		Fire,
		Any,
	}

	public Factions Faction { get; set; }

	public bool IsTool
	{ 
		get{ return Class == Classes.Tool; }
	}

	public bool IsUnit
	{
		get{ return Class == Classes.Unit; }
	}

	public bool IsSquad
	{
		get{ return Class == Classes.Squad; }
	}

	protected List<FPowerEntry> mPowers;
	public List<FPowerEntry> PowerEntries
	{
		get { return mPowers; }
	} 

	public int UpgradeLevel { get; set; }

	//! The string to display in the build menu - describes the unit, buff, etc.
	public string Details {get; set; }

	//! The name of the icon to be used in the build menu.
	public string Icon { get; set; }

	//! The name of the icon to be used in the natural selection screen.
	public string Portrait { get; set; }

	/// <summary>
	/// Portrait must not be null. InitializeClient sets it to empty, and LoadXmlClient keeps the
	/// current value as its default.
	/// </summary>
	public bool HasPortrait { get{return Portrait.Length > 0;} }
	
	//! The name of the icon to be used as a pip while selected in the battleground.
	public string SelectionPip { get; set; }

	//! The name of the icon to be used when this item type is shown on the minimap.
	public string MinimapIcon { get; set; }

	//! The size of the indicator when displayed on the minimap.  <c>-1</c> to match the Item size.
	public int MinimapIconSize { get; set; }

	//! The name of the \c GOTree to use in order to create visuals.
	public string GOTreeName { get; set; }

	//! Can this item type be seen?  Usually, will be true.
	public bool Visible { get; set; }

	//! Set to the resource name if this ItemType is in fact a type of resource (ie, Food is a resource, Unit is not).
	public string Resource { get; set; }

	public bool IsResource
	{
		get { return !string.IsNullOrEmpty(Resource); }
	}

	//! Set to the resource site type if this ItemType represents a placeable resource.
	public string ResourceSiteType { get; set; }

	//! Set to the consumable type if this item type is consumable (like food).
	public string Consumable { get; set; }

	public bool IsConsumable
	{
		get { return Consumable.Valid(); }
	}

	//! The amount of pop that this unit consumes.
	public int PopCount { get; set; }

	//! The additional amount of pop that buildings add.
	public int PopCapAddition { get; set; }

	//! Force this unit type to appear towards the front of units in the battleground (as opposed to behind trees, buildings, etc.)
	public bool ForceToWorld { get; set; }

	//! The running speed of this unit.
	public float RunSpeed { get; set; }

	//! The walking speed of this unit.
	public float WalkSpeed { get; set; }

	//! The charging speed of this unit.  Derived from RunSpeed.
	public float ChargeSpeed { get { return RunSpeed * 4f; } }

	//! The rate at which this unit can rotate in the world.  Default is -1.
	public float RotationRate { get; set; }

	//! How far a unit will move before going into a "walking" animation state.
	public float MinimumMoveDistance { get; set; }

	public float LeashDistance { get; set; }

	/// <summary>
	/// The test is against -Epsilon, so a LeashDistance of 0 still counts as a leash and only
	/// negative values turn it off. The default is 16.
	/// </summary>
	public bool HasLeash { get { return LeashDistance > -FUtil.Epsilon; } }

	//! Can this unit move, or does it stay put where it is?
	public bool Moveable { get; set; }

	//! Does this object have obstructions, meaning units will be forced to path-find around it.
	public bool Obstructs { get; set; }

	//! The size the obstruction box around this object (will be expanded out from the object's position).
	public Vector3 ObstructionSize { get; set; }

	/// <summary>
	/// This uses the larger horizontal extent, ignores Y and truncates to int. For example, a size
	/// of (2.7, 1, 1.5) gives 2.
	/// </summary>
	public int MaxObstructionSize
	{
		get { return (int) Mathf.Max(ObstructionSize.x, ObstructionSize.z); }
	}

	/// <summary>
	/// This is half the larger horizontal extent, so the default size of Vector3.one gives 0.5.
	/// </summary>
	public float ObstructionRadius
	{
		get{ return Mathf.Max(ObstructionSize.x, ObstructionSize.z) * 0.5f; }
	}

	public Vector3 PlacementSize { get; set; }

	//! How much radius around this object units will refuse to idle.
	public float BattlegroundSafeRadius { get; set; }

	//! Show the floating range indicator when this item type is selected (if a unit, typically).
	public bool ShowAttackRange { get; set; }

	//! Can this \c ItemType be built in the battleground?
	public bool Placeable { get; set; }

	public bool Badged { get; set; }
	
	public float LOS { get; set; }

	//! For units.  The amount of hit points at full health.
	public float MaximumHitpoints { get; set; }

	public int Threat { get; set; }

	//! The amount of these units that may exist in the world.
	public int MaxCount { get; set; }

	//! The amount of these units that may exist in the world during a campaign.
	public int MaxCampaignCount { get; set; }

	//! The amount of hit points a unit regenerates per second (after the delay).
	public float RegenerateRate { get; set; }

	//! How long after a unit takes damage it must wait before it can start health regeneration.
	public float RegenerateDelay { get; set; }

	public bool AvailableToBuild { get; set; }

	//! Does this unit want its own attack position in the formation, or can it re-use a surrounding position.
	public bool UsesSurroundPosition { get; set;}

	//! Can this unit be selected in the battleground?
	public bool Selectable { get; set; }

	//! Can this unit be selected ONLY in the Battleground editor?
	public bool BattlegroundEditorSelectOnly { get; set; }

	//! Can this unit be rotated by the player?
	public bool Rotateable { get; set; }

	//! Rotate this unit randomly when it is created in the battleground?
	public bool RandomlyRotateOnCreation { get; set; }

	//! When rotating the unit's appearance, rotate only this named bone (and all children).
	public string RotationBoneName { get; set; }

	public bool ClampToGround { get; set; }

	public bool ClampToHeight0 { get; set; }

	public bool BeautifyObject { get; set; }

	//! Offset of the target point of a unit.
	public Vector2 ObjectivePickOffset { get; set; }

	//! The offset to the hotspot bone, or where effects appear above the unit/hero.
	public Vector3 HotspotOffset { get; set; }

	//! The bone name for effect bones.
	public string HotspotName { get; set; }

	public bool HasIdleAction { get; set; }

	
	public bool HasBirthAction { get; set; }

	public float SearchTimeout { get; set; }

	public float SearchTimeoutVariance { get; set; }

	public float BoredTimeout { get; set; }

	public float BoredTimeoutVariance { get; set; }

	//! Wander a little area at idle, or squat in place at idle?
	public bool Wanders { get; set; }

	//! Maximum distance a unit will wander when idling (wander must be true).
	public float WanderDistance { get; set; }

	//! How long does it take in game time to create this unit from the building?
	public float TrainTime { get; set; }

	public string DefaultTrainItem { get; set; }

	//! How long will the unit be dead when it dies?
	public float RespawnTime { get; set; }

	//! Whether the unit respawns or not, will be taken from RespawnTime
	public bool Respawns { get { return RespawnTime > 0; } }

	public string OnSpawnAttack { get; set; }

	public string OnDeathAttack { get; set; }

	public float BerzerkMultiplier { get; set; }
	
	//! The minimum range that this unit can attack another unit from.
	public float MinimumRange { get; set; }

	//! The maximum range that this unit can attack another unit from.
	public float MaximumRange { get; set; }

	//! How long between attacks that this unit can do
	public float AttackDelay { get; set;}

	public string AttackDelaySound { get; set; }

	//! Is this unit a melee attacker?
	public bool Melee { get; set; }

	//! Does this unit have a projectile?
	public bool Projectile { get; set; }

	//! Where will the projectile be created (overridden if a bone is set)?
	public Vector3 ProjectileLaunchOffset { get; set; }

	//! The name of the bone to launch the projectile from.
	public string ProjectileLaunchBone { get; set; }

	//! How high in the arc does the projectile go?
	public float ProjectileParabolicHeight { get; set; }

	//! How much does the arc of the projectile exaggerate?
	public float ProjectileArcExaggeration { get; set; }

	//! Does the projectile depend on collisions to do damage?
	public bool ProjectileCheckCollisions { get; set; }

	//! An item type to spawn when the projectile hits its destination.
	public string ProjectileSpawnUnit { get; set; }

	//! How fast the projectile spins.
	public float ProjectileRotationSpeed { get; set; }

	public float ProjectileSpread { get; set; }

	public float ProjectileHitRadius { get; set; }

	public float ProjectilePositionPrediction { get; set; }

	//! How many projectiles should be created per shot?
	public int ProjectileCount { get; set; }

	//! Is the projectile flying perfectly straight at its target?
	public bool StraightLineProjectile { get; set; }

	//! Does this projectile want to target a unit, or a location?
	public bool TargetLocation { get; set; }

	//! How much extra build power does this unit give?
	public float BuildEmpower { get; set; }

	public bool DoesBuildEmpower { get { return BuildEmpower > 0; } }

	//! How much does this heal?
	public float Heal { get; set; }

	public bool DoesHeal { get { return Heal > 0; } }

	//! How much damage does this do?
	public float Damage { get; set; }

	public bool DoesDamage { get { return Damage > 0; } }

	//! How much radius around the hit location is also included in the damage?
	public float DamageAOERadius { get; set; }

	public bool DoesAOEDamage { get { return DamageAOERadius > 0; } }
	//! How much damage does the DOT do each interval?
	public float DOT { get; set; }

	/// <summary>
	/// DOTChance defaults to 1, so a DOT value alone enables it unless a chance of 0 is loaded.
	/// </summary>
	public bool DoesDOT { get { return DOT > 0 && DOTChance > 0; } }

	//! How long does the DOT last?
	public float DOTDuration { get; set; }

	//! How long between each damage application for the DOT?
	public float DOTInterval { get; set; }

	//! How much chance (0 - 1) does the DOT have to do damage at each interval?
	public float DOTChance { get; set; }

	//! How much chance (0 - 1) does the attack have to deliver a critical hit?
	public float CritChance { get; set; }

	//! How much more damage than normal will our crit deliver?
	public float CritMultiplier { get; set; }

	//! How long will we stun units hit by this attack, if at all?
	public float StunDuration { get; set; }

	public bool DoesStun { get { return StunDuration > 0; } }

	//! How long will we root units hit by this attack, if at all?
	public float RootDuration { get; set; }

	public bool DoesRoot { get { return RootDuration > 0; } }

	//! Deal this much bonus damage to units that are stunned already.
	public float DamageBonusToStunned { get; set; }

	public bool HasDamageBonusToStunned { get { return DamageBonusToStunned > 0; } }

	public bool SquadPowerTool { get; set; }

	public bool SquadPowerUnlocked { get; set; }
	//! For projectiles, when the target unit dies, will that extra damage get "spilled" over onto another nearby unit?
	public bool DamageSpillover { get; set; }
	//! For non-projectiles.  When attacking a unit, damage all units in their squad instead of just the one unit.
	public bool DamageAllSquadUnits { get; set; }

	public bool CanAutoAttack { get; set; }

	public FDamageType DamageType { get; set; }

	public bool OrthogonalAOE { get; set; }

	//! For non-projectiles trying to heal, the distance from a unit within their group that will be healed.
	public float GroupHealRange { get; set; }

	//! Allow same player damage for this attack.
	public bool SamePlayerDamage { get; set; }

	public int Knockback { get; set; }

	public string CreateLootTable { get; set; }

	public string LootTable { get; set; }

	//! Destroy this unit after use.
	public bool SingleUse { get; set; }

	//! How much time between uses of this type of unit.
	public float Cooldown { get; set; }

	public bool KillOnSelect { get; set; }

	//! Track the squad that trained this unit's position
	public bool TrackTrainerSquad { get; set; }

	//! Destroy the squad that trained this unit when this unit dies, if it's being tracked.
	public bool DestroyTrackedTraineeSquads { get; set; }

	//! Is it sellable?
	public bool CanSell { get; set; }

	public bool ResearchesMutuallyExclusive { get; set; }

	public string CritterLootTable { get; set; }

	//! The sound to play when clicking on the item type icon in the build menu.  This sound must exist in the SoundSet \c ItemTypeSounds.
	public string SelectSoundSet { get; set; }

	//! The sound to play when acknowledging a move command in the battleground.  This sound must exist in the SoundSet \c ItemTypeSounds.
	public string MoveSoundSet { get; set; }

	//! The sound to play when acknowledging an attack command in the battleground.  This sound must exist in the SoundSet \c ItemTypeSounds.
	public string AttackSoundSet { get; set; }

	//! The sound to play when acknowledging a generic command in the battleground.  This sound must exist in the SoundSet \c ItemTypeSounds.
	public string AckSoundSet { get; set; }

	//! The sound to play when healing in the battleground.  This sound must exist in the SoundSet \c ItemTypeSounds.
	public string HealSoundSet { get; set; }

	//! The sound to play when spawning in the battleground.  This sound must exist in the SoundSet \c ItemTypeSounds.
	public string SpawnSoundSet { get; set; }

	public string SpawnEffect { get; set; }
	
	//! The sound to play ambiently. This sound must exist in the SoundSet \c ItemTypeSounds.
	public string AmbientSoundSet { get; set; }

	public FBuildingImpactEffectSet.BuildingImpactTypes BuildingImpactType { get; set; }

	public string BuildingDamageEffectSet { get; set; }

	public string DamageEffect { get; set; }

	public string DeathEffect { get; set; }

	public float DeathEffectTime { get; set; }

	public string DeathReplacement { get; set; }

	public bool FadeOnDeath { get; set; }

	public string UnitKillSequence { get; set; }

	public List<FItemType> Items
	{ 
		get { return mItems; }
	}

	public List<FItemType> Trains
	{
		get { return mTrains; }
	}

	public string ActiveBuilding { get; set; }

	//! Can a player train multiple units at once?
	public bool AllowQueuedTrains { get; set; }

	protected List<string> mResearches;
	public List<string> Researches
	{
		get { return mResearches; }
	}

	protected List<FProductionEntry> mProductions;
	public List<FProductionEntry> Productions
	{
		get { return mProductions; }
	}

	protected List<FArmorEntry> mArmors;
	public List<FArmorEntry> Armors
	{
		get { return mArmors; }
	}

	protected List<FPersistentUnitActionEntry> mPersistentUnitActions;
	public List<FPersistentUnitActionEntry> PersistentUnitActions
	{
		get { return mPersistentUnitActions; }
	}

	public int Score { get; set; }

	protected FResourceBucket mCost;
	public FResourceBucket Cost
	{
		get{ return mCost; }
	}

	protected FUnitModifier mUnitModifier;
	public FUnitModifier UnitModifier
	{
		get{ return mUnitModifier;}
	}

	public bool StartsUnlocked { get; set; }

	protected bool mUnlockOverride = false;
	protected bool mUnlockOverrideSet = false;

	public string IngameUpgradeType { get; set; }

	public bool PickHeroOnCreate { get; set; }

	public string ResearchOnHeroActivate { get; set; }

	public FCustomization Customization { get; set; }

	public FFormation.Types FormationType { get; set; }

	//! The name of the ItemType that must exist already in a player's inventory to become eligible.
	public string PrereqItemType { get; set; }

	public string PrereqFailItemType { get; set; }

	//! The amount of the ItemType that is required before the extra functionality is allowed.
	public int PrereqItemTypeCount { get; set; }

	//! The type of logic function to use (like limit per trainer squad, or available heroes to pick).
	public PrereqFuncTypes PrereqFuncType { get; set; }
	public enum PrereqFuncTypes
	{
		None,
		LimitPerTrainerSquad,
		AvailableHeroesToPick
	}

	public int PrereqAge { get; set; }

	public float FoodCost
	{
		get{ return FResourceBucket.GetAmount(mCost, "Food"); }
		// MakeCost runs first so the cost setters work on a type that had no Cost node.
		set{ MakeCost(); mCost.SetAmount("Food", value); }
	}

	public float WoodCost
	{
		get{ return FResourceBucket.GetAmount(mCost, "Wood"); }		
		set{ MakeCost(); mCost.SetAmount("Wood", value);}
	}

	public float StoneCost
	{
		get{ return FResourceBucket.GetAmount(mCost, "Stone"); }
		set{ MakeCost(); mCost.SetAmount("Stone", value);}
	}

	public float PowerCost
	{
		get{ return FResourceBucket.GetAmount(mCost, "Power"); }
		set{ MakeCost(); mCost.SetAmount("Power", value);}
	}

	public float SoulsCost
	{
		get{ return FResourceBucket.GetAmount(mCost, "Souls"); }
		set{ MakeCost(); mCost.SetAmount("Souls", value);}
	}

	public int MaximumFarms { get; set; }

	public int MaximumSquadSize { get; set; }

	/// <summary>
	/// The armor setters only update an entry already loaded from an Armor node. On a type with no
	/// matching entry the value is dropped and the getter returns 0.
	/// </summary>
	public float SlashArmor
	{
		get{ return GetArmor("Slash"); }
		set { SetArmor("Slash", value); }
	}

	public float BluntArmor
	{
		get{ return GetArmor("Blunt"); }
		set { SetArmor("Blunt", value); }
	}

	public float SmashArmor
	{
		get{ return GetArmor("Smash"); }
		set { SetArmor("Smash", value); }
	}

	public float PierceArmor
	{
		get{ return GetArmor("Pierce"); }
		set { SetArmor("Pierce", value); }
	}

	protected FResourceBucket mResourceCapacity;
	public FResourceBucket ResourceCapacity
	{
		get{ return mResourceCapacity;}
	}

	protected FResourceBucket mResourceGenerationRate;
	public FResourceBucket ResourceGenerationRate
	{
		get{ return mResourceGenerationRate;}
	}


	protected FResourceBucket mInfiniteResourceGenerationRate;
	public FResourceBucket InfiniteResourceGenerationRate
	{
		get{ return mInfiniteResourceGenerationRate;}
	}

	public bool InfiniteResources { get; set; }

	public int WorkerLimit { get; set; }

	public float FoodGenerationRate
	{
		get{ return FResourceBucket.GetAmount(ResourceGenerationRate, "Food");}
		// Unlike the cost setters, these never create the bucket; it exists only when a
		// ResourceGenerationRate node was loaded. The infinite rates below depend on an
		// InfiniteResourceGenerationRate node the same way.
		set{ FResourceBucket.SetAmount(ResourceGenerationRate, "Food", value);}
	}

	public float WoodGenerationRate
	{
		get{ return FResourceBucket.GetAmount(ResourceGenerationRate, "Wood");}
		set{ FResourceBucket.SetAmount(ResourceGenerationRate, "Wood", value);}
	}

	public float StoneGenerationRate
	{
		get{ return FResourceBucket.GetAmount(ResourceGenerationRate, "Stone");}
		set{ FResourceBucket.SetAmount(ResourceGenerationRate, "Stone", value);}
	}

	public float PowerGenerationRate
	{
		get{ return FResourceBucket.GetAmount(ResourceGenerationRate, "Power");}
		set{ FResourceBucket.SetAmount(ResourceGenerationRate, "Power", value);}
	}

	public float SoulsGenerationRate
	{
		get{ return FResourceBucket.GetAmount(ResourceGenerationRate, "Souls");}
		set{ FResourceBucket.SetAmount(ResourceGenerationRate, "Souls", value);}
	}

	public float InfiniteFoodGenerationRate
	{
		get{ return FResourceBucket.GetAmount(InfiniteResourceGenerationRate, "Food");}
		set{ FResourceBucket.SetAmount(InfiniteResourceGenerationRate, "Food", value);}
	}

	public float InfiniteWoodGenerationRate
	{
		get{ return FResourceBucket.GetAmount(InfiniteResourceGenerationRate, "Wood");}
		set{ FResourceBucket.SetAmount(InfiniteResourceGenerationRate, "Wood", value);}
	}

	public float InfiniteStoneGenerationRate
	{
		get{ return FResourceBucket.GetAmount(InfiniteResourceGenerationRate, "Stone");}
		set{ FResourceBucket.SetAmount(InfiniteResourceGenerationRate, "Stone", value);}
	}

	public float InfinitePowerGenerationRate
	{
		get{ return FResourceBucket.GetAmount(InfiniteResourceGenerationRate, "Power");}
		set{ FResourceBucket.SetAmount(InfiniteResourceGenerationRate, "Power", value);}
	}

	public float InfiniteSoulsGenerationRate
	{
		get{ return FResourceBucket.GetAmount(InfiniteResourceGenerationRate, "Souls");}
		set{ FResourceBucket.SetAmount(InfiniteResourceGenerationRate, "Souls", value);}
	}
	
	public float DamageTakenMultiplier { get; set; }
	//! Can update how well a unit's armor will protect it.
	public float ArmorMultiplier { get; set; }

	//! Sets the animation of the power named "Attack".
	public string AttackPowerAnimation
	{
		get{ return "Attack"; }
		
		set
		{
			// Only an existing "Attack" power is changed; without one the value is dropped. An
			// invalid string stores -1, the same value ParsePowerNode uses when no animation is
			// given.
			FPowerEntry pe = this.GetPower("Attack");
			if(pe != null)
			{
				var animType = value;
				
				if(animType.Valid())
					pe.AnimationType = FAnimDefManager.GetOrCreateAnimTypeID(animType);
				else
					pe.AnimationType = -1;
			}
		}
	}

	public float HealOnAttackAmount { get; set; }
	public float LeechLifeOnAttackAmount { get; set; }

	public string DamageTypeName
	{		
		get{ return string.Empty; }
		
		set
		{
			var damageType = value;
			
			if(damageType != null)
			{
				DamageType = FApp.DamageTypeManager.GetType(damageType);

				if(DamageType == null)
					DamageType = FApp.DamageTypeManager.GetType(0);
			}

			// Set Damage before this property, because the fallback to type 0 only applies when
			// Damage is already above zero. An unknown name also falls back to type 0, and null
			// leaves the current type.
			if(DamageType == null && Damage > 0)
			{
				DamageType = FApp.DamageTypeManager.GetType(0);
			}
		}				        
	} 

	

	//! Make this unit unlocked or locked, overriding current logic.
	public bool UnlockOverride
	{
		get{ return mUnlockOverride; }
		set{ mUnlockOverride = value; mUnlockOverrideSet = true; }
	}

	public bool UnlockOverrideSet
	{
		get{ return mUnlockOverrideSet; }
		set{ mUnlockOverrideSet = value; }

	}

	/// <summary>
	/// This sets the defaults that every LoadXmlClient attribute falls back to. Resource buckets
	/// stay null until their node is loaded. DamageType stays null until a DamageType attribute or
	/// a positive Damage assigns one.
	/// </summary>
	protected void InitializeClient()
	{
		Player = null;

		UpgradeLevel = 1;
		Details = string.Empty; 

		Class = Classes.None;
		Faction = Factions.None;
		BattlegroundEditorSelectOnly = false;
		Icon = "WhiteSquare.png";
		Portrait = string.Empty;
		SelectionPip = string.Empty;
		MinimapIcon = string.Empty;
		MinimapIconSize = -1;

		GOTreeName = string.Empty;
		Visible = true;
		Selectable = true;
		Rotateable = true;
		RandomlyRotateOnCreation = false;
		RotationBoneName = string.Empty;
		ClampToGround = true;
		ClampToHeight0 = false;
		
		BeautifyObject = false;
		
		Resource = string.Empty;
		ResourceSiteType = string.Empty;
		Consumable = string.Empty;
		Moveable = true;
		Obstructs = false;
		ObstructionSize = Vector3.one;
		PlacementSize =  Vector3.one;
		BattlegroundSafeRadius = 0f;
		ShowAttackRange = false;
		ObjectivePickOffset = Vector2.zero;
		HotspotOffset = Vector3.zero;
		HotspotName = string.Empty;
		
		Placeable = false;
		Badged = false;

		HasIdleAction = false;
		HasBirthAction = false;

		Wanders = false;
		WanderDistance = 5f;
		SearchTimeout = 0.4f;
		SearchTimeoutVariance = 0.2f;
		BoredTimeout = 20f;
		BoredTimeoutVariance = 7f;

		TrainTime = 0f;
		DefaultTrainItem = string.Empty;

		RespawnTime = 0f;

		OnSpawnAttack = string.Empty;
		OnDeathAttack = string.Empty;

		BerzerkMultiplier = 0f;

		LOS = 10f;

		// Should default yes
		AllowQueuedTrains = true;

		ActiveBuilding = string.Empty;

		SelectSoundSet = "GenericSelect";
		MoveSoundSet = "GenericMoveAck";
		AttackSoundSet = "GenericAttackAck";
		AckSoundSet = "GenericAck";
		HealSoundSet = string.Empty;
		SpawnSoundSet = string.Empty;
		SpawnEffect = string.Empty;
		AmbientSoundSet = string.Empty;

		BuildingImpactType = FBuildingImpactEffectSet.BuildingImpactTypes.Small;
		BuildingDamageEffectSet = string.Empty;

		DamageEffect = string.Empty;
		DeathEffect = string.Empty;
		DeathEffectTime = 1f;

		DeathReplacement = string.Empty;

		FadeOnDeath = false;
		UnitKillSequence = string.Empty;
		MaximumHitpoints = 1f;
		RegenerateRate = 0f;
		RegenerateDelay = 3f;
		MinimumRange = 0f;
		MaximumRange = 0f;
		AttackDelay = 1f;
		AttackDelaySound = string.Empty;
		Melee = false;
		Projectile = false;
		ProjectileLaunchOffset = Vector3.zero;
		ProjectileLaunchBone = string.Empty;
		ProjectileParabolicHeight = 0f;
		ProjectileArcExaggeration = 1f;
		ProjectileCheckCollisions = false;
		ProjectileSpawnUnit = string.Empty;
		ProjectileRotationSpeed = 0f;
		ProjectileSpread = -1f;
		ProjectileHitRadius = 3f;
		ProjectilePositionPrediction = 1.0f;
		ProjectileCount = 1;
		StraightLineProjectile = false;
		TargetLocation = false;
		BuildEmpower = 0f;
		Heal = 0f;
		Damage = 0f;
		DamageType = null;
		DamageAOERadius = 0f;
		DOT = 0f;
		DOTDuration = 0f;
		DOTInterval = 0f;
		DOTChance = 1f;
		CritChance = 0f;
		CritMultiplier = 2f;
		StunDuration = 0f;
		RootDuration = 0f;
		DamageBonusToStunned = 0f;
		SquadPowerTool = false;
		SquadPowerUnlocked = false;
		DamageSpillover = false;
		DamageAllSquadUnits = false;
		CanAutoAttack = true;
		OrthogonalAOE = false;
		GroupHealRange = 0f;
		SamePlayerDamage = false;
		Knockback = 0;
		Threat = 0;
		MaxCount = -1;
		MaxCampaignCount = -1;

		PopCount = 0;
		PopCapAddition = 0;
		ForceToWorld = false;

		RunSpeed= 1f;
		WalkSpeed = 1f;
		RotationRate = -1f;
		MinimumMoveDistance = 0.1f;
		
		LeashDistance = 16f;

		SingleUse = false;
		Cooldown = -1f;
		KillOnSelect = false;
		TrackTrainerSquad = false;
		DestroyTrackedTraineeSquads = false;
		CanSell = false;
		AvailableToBuild = false;
		UsesSurroundPosition = true;
		ResearchesMutuallyExclusive = false;
		CritterLootTable = string.Empty;
		CreateLootTable = string.Empty;
		LootTable = string.Empty;
		Score = 0;
		StartsUnlocked = false;
        IngameUpgradeType = string.Empty;
		PickHeroOnCreate = false;
        ResearchOnHeroActivate = string.Empty;

		MaximumFarms = 0;
		MaximumSquadSize = 4;

		FormationType = FFormation.Types.Circle; 

		PrereqItemType = string.Empty;
		PrereqFailItemType = string.Empty;
		PrereqItemTypeCount = 0;
		PrereqFuncType = PrereqFuncTypes.None;
		PrereqAge = -1;

		mResourceCapacity = null;
		mResourceGenerationRate = null;
		mInfiniteResourceGenerationRate = null;

		InfiniteResources = false;
		WorkerLimit = -1;

		DamageTakenMultiplier = 1.0f;
		ArmorMultiplier = 1f;

		mUnlockOverride = false;
		mUnlockOverrideSet = false;
		
		// This is set last so that Initialize skips the reset on every later LoadXml.
		mInitialized = true;
	}



	protected bool LoadXmlClient(FItemTypeManager manager, XmlElement root)
	{
		Details = FLoc.GetString("ItemType." + Name + ".Details", true);

		// Only the presence of the attribute is tested, not its value. With several present, Unit
		// wins over Squad, and Squad over Tool. With none, Class keeps its current value.
		if(root.HasAttribute("Unit"))
			Class = Classes.Unit;
		else if(root.HasAttribute("Squad"))
			Class = Classes.Squad;
		else if(root.HasAttribute("Tool"))
			Class = Classes.Tool;
		
		var faction = root.GetAttrib("Faction", string.Empty);
		if(faction.Valid()){                                                   
			// Enum.IsDefined with a string matches names exactly, so case must agree. An unknown
			// or absent faction becomes None rather than keeping the earlier value; PrereqFuncType
			// below behaves the same way.
			if(Enum.IsDefined( typeof( Factions), faction ))
				Faction = (Factions)Enum.Parse(typeof(Factions), faction);
			else
				Faction = Factions.None;
		}
		else
			Faction = Factions.None;
		Icon = root.GetAttrib("Icon", Icon);
		// ".png" is appended unless the text already contains it anywhere. For example, "Archer"
		// becomes "Archer.png" and "Archer.png" is left alone. Empty values stay empty.
		if(!string.IsNullOrEmpty(Icon) && !Icon.Contains(".png"))
			Icon += ".png";
		Portrait = root.GetAttrib("Portrait", Portrait);
		if(!string.IsNullOrEmpty(Portrait) && !Portrait.Contains(".png"))
			Portrait += ".png";
		SelectionPip = root.GetAttrib("SelectionPip", SelectionPip);
		if(!string.IsNullOrEmpty(SelectionPip) && !SelectionPip.Contains(".png"))
			SelectionPip += ".png";
		MinimapIcon = root.GetAttrib("MinimapIcon", MinimapIcon);
		if(!string.IsNullOrEmpty(MinimapIcon) && !MinimapIcon.Contains(".png"))
			MinimapIcon += ".png";
		MinimapIconSize = root.GetAttrib("MinimapIconSize", MinimapIconSize);
		GOTreeName = root.GetAttrib("GOTree", GOTreeName);
		Visible = root.GetAttrib("Visible", Visible);
		Selectable = root.GetAttrib("Selectable", Selectable);
		BattlegroundEditorSelectOnly = root.GetAttrib("EditorSelectOnly", BattlegroundEditorSelectOnly);
		Rotateable = root.GetAttrib("Rotateable", Rotateable);
		RandomlyRotateOnCreation = root.GetAttrib("RandomlyRotateOnCreation", RandomlyRotateOnCreation);
		RotationBoneName = root.GetAttrib("RotationBoneName", RotationBoneName);
		ClampToGround = root.GetAttrib("ClampToGround", ClampToGround);
		ClampToHeight0 = root.GetAttrib("ClampToHeight0", ClampToHeight0);
		
		BeautifyObject = root.GetAttrib("BeautifyObject", BeautifyObject);
		
		Resource = root.GetAttrib("Resource", Resource);
		ResourceSiteType = root.GetAttrib("ResourceSiteType", ResourceSiteType);
		Consumable = root.GetAttrib("Consumable", Consumable);
		Moveable = root.GetAttrib("Moveable", Moveable);
		Obstructs = root.GetAttrib("Obstructs", Obstructs);
		// Each axis is read on its own, so an element may override only X and keep Y and Z.
		ObstructionSize = new Vector3(root.GetAttrib("ObstructionSizeX", ObstructionSize.x),
		                        root.GetAttrib("ObstructionSizeY", ObstructionSize.y),
		                        root.GetAttrib("ObstructionSizeZ", ObstructionSize.z));
		PlacementSize = new Vector3(root.GetAttrib("PlacementSizeX", PlacementSize.x),
		                        root.GetAttrib("PlacementSizeY", PlacementSize.y),
		                        root.GetAttrib("PlacementSizeZ", PlacementSize.z));
		// This and ShowAttackRange use fixed defaults rather than the current value, so on an
		// overlay load an absent attribute resets them. The same holds for StartsUnlocked,
		// SingleUse, PickHeroOnCreate, ResearchOnHeroActivate, TrackTrainerSquad and
		// DestroyTrackedTraineeSquads.
		BattlegroundSafeRadius = root.GetAttrib("BattlegroundSafeRadius", 0f);
		ShowAttackRange = root.GetAttrib("ShowAttackRange", false);
		Placeable = root.GetAttrib("Placeable", Placeable);
		ObjectivePickOffset = new Vector2(root.GetAttrib("ObjectivePickOffsetX", ObjectivePickOffset.x), root.GetAttrib("ObjectivePickOffsetY", ObjectivePickOffset.y));
		HotspotOffset = new Vector3(root.GetAttrib("HotspotOffsetX", HotspotOffset.x), root.GetAttrib("HotspotOffsetY", HotspotOffset.y), root.GetAttrib("HotspotOffsetZ", HotspotOffset.z));
		HotspotName = root.GetAttrib("HotspotName", HotspotName);
		Badged = root.GetAttrib("Badged", Badged);
		
		HasIdleAction = root.GetAttrib("HasIdleAction", HasIdleAction);
		HasBirthAction = root.GetAttrib("HasBirthAction", HasBirthAction);
		Wanders = root.GetAttrib("Wanders", Wanders);
		WanderDistance = root.GetAttrib("WanderDistance", WanderDistance);
		SearchTimeout = root.GetAttrib("SearchTimeout", SearchTimeout);
		SearchTimeoutVariance = root.GetAttrib("SearchTimeoutVariance", SearchTimeoutVariance);
		BoredTimeout = root.GetAttrib("BoredTimeout", BoredTimeout);
		BoredTimeoutVariance = root.GetAttrib("BoredTimeoutVariance", BoredTimeoutVariance);
		TrainTime = root.GetAttrib("TrainTime", TrainTime);
		DefaultTrainItem = root.GetAttrib("DefaultTrainItem", DefaultTrainItem);

		RespawnTime = root.GetAttrib("RespawnTime", RespawnTime);

		OnSpawnAttack = root.GetAttrib("OnSpawnAttack", OnSpawnAttack);
		OnDeathAttack = root.GetAttrib("OnDeathAttack", OnDeathAttack);

		BerzerkMultiplier = root.GetAttrib("BerzerkMultiplier", BerzerkMultiplier);

		LOS = root.GetAttrib("LOS", LOS);

		// Should default yes
		AllowQueuedTrains = root.GetAttrib("AllowQueuedTrains", AllowQueuedTrains);

		ActiveBuilding = root.GetAttrib("ActiveBuilding", ActiveBuilding );
		
		SelectSoundSet = root.GetAttrib("SelectSound", SelectSoundSet);
		MoveSoundSet = root.GetAttrib("MoveSound", MoveSoundSet);
		AttackSoundSet = root.GetAttrib("AttackSound", AttackSoundSet);
		AckSoundSet = root.GetAttrib("AckSound", AckSoundSet);
		HealSoundSet = root.GetAttrib("HealSound", HealSoundSet);
		SpawnSoundSet = root.GetAttrib("SpawnSound", SpawnSoundSet);
		SpawnEffect = root.GetAttrib("SpawnEffect", SpawnEffect);
		AmbientSoundSet = root.GetAttrib("AmbientSound", AmbientSoundSet);

		BuildingDamageEffectSet = root.GetAttrib("BuildingDamageEffectSet", BuildingDamageEffectSet);
		
		DamageEffect = root.GetAttrib("DamageEffect", DamageEffect);
		DeathEffect = root.GetAttrib("DeathEffect", DeathEffect);
		DeathEffectTime = root.GetAttrib("DeathEffectTime", DeathEffectTime);
		
		DeathReplacement = root.GetAttrib("DeathReplacement", DeathReplacement);
		FadeOnDeath = root.GetAttrib("FadeOnDeath", FadeOnDeath );
		UnitKillSequence = root.GetAttrib("UnitKillSequence", UnitKillSequence );
		
		string buildingImpactType = root.GetAttrib("BuildingImpactType", string.Empty );
		if(!string.IsNullOrEmpty(buildingImpactType) && Enum.IsDefined( typeof(FBuildingImpactEffectSet.BuildingImpactTypes), buildingImpactType )){
			BuildingImpactType = (FBuildingImpactEffectSet.BuildingImpactTypes)Enum.Parse(typeof(FBuildingImpactEffectSet.BuildingImpactTypes), buildingImpactType);
		}
		
		MaximumHitpoints = root.GetAttrib("MaximumHitpoints", MaximumHitpoints );
		RegenerateRate = root.GetAttrib("RegenerateRate", RegenerateRate );
		RegenerateDelay = root.GetAttrib("RegenerateDelay", RegenerateDelay);
		
		MinimumRange = root.GetAttrib("MinimumRange", MinimumRange);
		MaximumRange = root.GetAttrib("MaximumRange", MaximumRange);
		AttackDelay = root.GetAttrib("AttackDelay", AttackDelay);
		AttackDelaySound = root.GetAttrib("AttackDelaySound", AttackDelaySound);
		Melee = root.GetAttrib("Melee", Melee);
		Projectile = root.GetAttrib("Projectile", Projectile);
		ProjectileLaunchOffset = new Vector3(root.GetAttrib("ProjectileLaunchOffsetX",ProjectileLaunchOffset.x), 
		                               root.GetAttrib("ProjectileLaunchOffsetY",ProjectileLaunchOffset.y), 
		                               root.GetAttrib("ProjectileLaunchOffsetZ",ProjectileLaunchOffset.z));
		ProjectileLaunchBone = root.GetAttrib("ProjectileLaunchBone", ProjectileLaunchBone);
		ProjectileParabolicHeight = root.GetAttrib("ProjectileParabolicHeight", ProjectileParabolicHeight);
		ProjectileArcExaggeration = root.GetAttrib("ProjectileArcExaggeration", ProjectileArcExaggeration);
		ProjectileCheckCollisions = root.GetAttrib("ProjectileCheckCollisions", ProjectileCheckCollisions);
		ProjectileSpawnUnit = root.GetAttrib("ProjectileSpawnUnit", ProjectileSpawnUnit);
		ProjectileRotationSpeed = root.GetAttrib("ProjectileRotationSpeed", ProjectileRotationSpeed);
		ProjectileSpread = root.GetAttrib("ProjectileSpread", ProjectileSpread);
		ProjectileCount = root.GetAttrib("ProjectileCount", ProjectileCount);
		ProjectileHitRadius = root.GetAttrib("ProjectileHitRadius", ProjectileHitRadius);
		ProjectilePositionPrediction = root.GetAttrib("ProjectilePositionPrediction", ProjectilePositionPrediction);
		StraightLineProjectile = root.GetAttrib("StraightLineProjectile", StraightLineProjectile);
		TargetLocation = root.GetAttrib("TargetLocation", TargetLocation);
		
		BuildEmpower = root.GetAttrib("BuildEmpower", BuildEmpower);
		Heal = root.GetAttrib("Heal", Heal);
		Damage = root.GetAttrib("Damage", Damage);
		var damageType = root.GetAttrib("DamageType");

		// A DamageType attribute naming an unknown type falls back to type 0. With no attribute
		// the current type stays. A type that still has none but deals damage also gets type 0, so
		// any damaging type carries a damage type after loading.
		if(damageType != null)
		{
			DamageType = FApp.DamageTypeManager.GetType(damageType);
			
			if(DamageType == null)
				DamageType = FApp.DamageTypeManager.GetType(0);
		}
		
		if(DamageType == null && Damage > 0)
			DamageType = FApp.DamageTypeManager.GetType(0);

		DamageAOERadius = root.GetAttrib("DamageAOERadius", DamageAOERadius);
		DOT = root.GetAttrib("DOT", DOT);
		DOTDuration = root.GetAttrib("DOTDuration", DOTDuration);
		DOTInterval = root.GetAttrib("DOTInterval", DOTInterval);
		DOTChance = root.GetAttrib("DOTChance", DOTChance);
		CritChance = root.GetAttrib("CritChance", CritChance);
		CritMultiplier = root.GetAttrib("CritMultiplier", CritMultiplier);
		StunDuration = root.GetAttrib("StunDuration", StunDuration);
		RootDuration = root.GetAttrib("RootDuration", RootDuration);
		DamageBonusToStunned = root.GetAttrib("DamageBonusToStunned", DamageBonusToStunned);
		SquadPowerTool = root.GetAttrib("SquadPowerTool", SquadPowerTool);
		SquadPowerUnlocked = root.GetAttrib("SquadPowerUnlocked", SquadPowerUnlocked);
		DamageSpillover = root.GetAttrib("DamageSpillover", DamageSpillover);
		DamageAllSquadUnits = root.GetAttrib("DamageAllSquadUnits", DamageAllSquadUnits);
		CanAutoAttack = root.GetAttrib("CanAutoAttack", CanAutoAttack);
		OrthogonalAOE = root.GetAttrib("OrthogonalAOE", OrthogonalAOE);
		GroupHealRange = root.GetAttrib("GroupHealRange", GroupHealRange);
		SamePlayerDamage = root.GetAttrib("SamePlayerDamage", SamePlayerDamage);
		Knockback = root.GetAttrib("Knockback", Knockback);
		
		Threat = root.GetAttrib("Threat", Threat);
		MaxCount = root.GetAttrib("MaxCount", MaxCount);
		MaxCampaignCount = root.GetAttrib("MaxCampaignCount", MaxCampaignCount);
		AvailableToBuild = root.GetAttrib("AvailableToBuild", AvailableToBuild);
		UsesSurroundPosition = root.GetAttrib("UsesSurroundPosition", UsesSurroundPosition);
		
		PopCount = root.GetAttrib("PopCount", PopCount);
		PopCapAddition = root.GetAttrib("PopCapAddition", PopCapAddition);
		ForceToWorld = root.GetAttrib("ForceToWorld", ForceToWorld);
		
		RunSpeed = root.GetAttrib("RunSpeed", RunSpeed);
		WalkSpeed = root.GetAttrib("WalkSpeed", WalkSpeed);
		RotationRate = root.GetAttrib("RotationRate", RotationRate);
		MinimumMoveDistance = root.GetAttrib("MinimumMoveDistance", MinimumMoveDistance);
		LeashDistance = root.GetAttrib("LeashDistance", LeashDistance);

		CreateLootTable = root.GetAttrib("CreateLootTable", CreateLootTable);
		LootTable = root.GetAttrib("LootTable", LootTable);

		Score = root.GetAttrib("Score", Score);
		StartsUnlocked = root.GetAttrib("StartsUnlocked", false);
		IngameUpgradeType = root.GetAttrib ("IngameUpgradeType", IngameUpgradeType);
		MaximumFarms = root.GetAttrib("MaximumFarms", MaximumFarms);
		MaximumSquadSize = root.GetAttrib("MaximumSquadSize", MaximumSquadSize);
		
		SingleUse = root.GetAttrib("SingleUse", false);
		Cooldown = root.GetAttrib("Cooldown", Cooldown);
		KillOnSelect = root.GetAttrib("KillOnSelect", KillOnSelect);
		
		PickHeroOnCreate = root.GetAttrib("PickHeroOnCreate", false);
		ResearchOnHeroActivate = root.GetAttrib("ResearchOnHeroActivate", string.Empty);
		
		TrackTrainerSquad = root.GetAttrib("TrackTrainerSquad", false);
		DestroyTrackedTraineeSquads = root.GetAttrib("DestroyTrackedTraineeSquads", false);
		
		CanSell = root.GetAttrib("CanSell", CanSell);
		ResearchesMutuallyExclusive = root.GetAttrib("ResearchesMutuallyExclusive", ResearchesMutuallyExclusive);
		
		DamageTakenMultiplier = root.GetAttrib("DamageTakenMultiplier", DamageTakenMultiplier);
		ArmorMultiplier = root.GetAttrib("ArmorMultiplier", ArmorMultiplier);
		CritterLootTable = root.GetAttrib("CritterLootTable", CritterLootTable);
		
		PrereqItemType = root.GetAttrib("PrereqItemType", PrereqItemType);
		PrereqFailItemType = root.GetAttrib("PrereqFailItemType", PrereqFailItemType);
		PrereqItemTypeCount = root.GetAttrib("PrereqItemTypeCount", PrereqItemTypeCount);
		WorkerLimit = root.GetAttrib("WorkerLimit", WorkerLimit);
		
		string prereqFuncType = root.GetAttrib("PrereqFuncType", string.Empty);
		if(!string.IsNullOrEmpty(prereqFuncType)){
			if(System.Enum.IsDefined( typeof( PrereqFuncTypes), prereqFuncType ))
				PrereqFuncType = (PrereqFuncTypes)Enum.Parse(typeof(PrereqFuncTypes), prereqFuncType);
			else
				PrereqFuncType = PrereqFuncTypes.None;
		}
		else
			PrereqFuncType = PrereqFuncTypes.None;
		PrereqAge = root.GetAttrib("PrereqAge", PrereqAge);
		
		// Customization is replaced only when the attribute is present.
		string customColors = root.GetAttrib("Customization");
		if(customColors != null){
			Customization = FCustomizationManager.GetCustomization( customColors );
		}
		
		// The presence of the attribute alone triggers this. It drops powers kept from an earlier
		// load before this element's Power nodes are appended, so an overlay can replace the power
		// list instead of extending it.
		if(root.HasAttribute("ClearPowers") && mPowers != null){
			mPowers.Clear();
			mPowers = null;
		}

		foreach(XmlNode node in root.ChildNodes)
		{
			if(node.NodeType != XmlNodeType.Element)
				continue;
			
			if(node.Name == "Cost"){
				// Each Cost node replaces the whole bucket, so the last one wins and its amounts
				// are not merged with an earlier load.
				mCost = FResourceBucket.ParseXML(node as XmlElement);
			}
			else if(node.Name == "Power"){
				FPowerEntry powerEntry = ParsePowerNode(node as XmlElement);
				if(powerEntry != null){
					if(mPowers == null)
						mPowers = new List<FPowerEntry>();

					// RemoveAll clears only the entries gathered so far, including those from
					// earlier loads. Power nodes after it in document order are kept. Item, Train
					// and Research nodes follow the same rule.
					if(powerEntry.Name == "RemoveAll")
						mPowers.Clear();
					else
						mPowers.Add(powerEntry);
				}
			}
			else if(node.Name == "Item")
			{
				var itemType = ParseItemNode(node as XmlElement);
				if(itemType.Valid())
				{
					if(mLoadItems == null)
						mLoadItems = new List<string>();

					if(itemType == "RemoveAll")
						mLoadItems.Clear();
					else
						mLoadItems.Add(itemType);
				}
			}
			else if(node.Name == "Train")
			{
				var trainType = ParseItemNode(node as XmlElement);
				if(trainType != null)
				{
					if(mLoadTrains == null)
						mLoadTrains = new List<string>();

					if(trainType == "RemoveAll")
						mLoadTrains.Clear();
					else
						mLoadTrains.Add(trainType);
				}
			}
			else if(node.Name == "Research")
			{
				var research = ParseItemNode(node as XmlElement);
				if(research.Valid())
				{
					if(mResearches == null)
						mResearches = new List<string>();
					
					if(research == "RemoveAll")
						mResearches.Clear();
					else
						mResearches.Add(research);
				}
			}
			else if(node.Name == "Armor")
			{
				var armor = ParseArmorNode(node as XmlElement);
				if(armor != null)
				{
					if(mArmors == null)
						mArmors = new List<FArmorEntry>();
					
					// Armor entries are appended with no removal or duplicate check. GetArmor and
					// SetArmor use the first entry for a damage type, so a later entry for the
					// same type is never read by them.
					mArmors.Add(armor);
				}
			}
			else if(node.Name == "PersistentUnitAction"){
				FPersistentUnitActionEntry persistentEntry = ParsePersistentUnitActionNode(node as XmlElement);
				if(persistentEntry != null){
					if(mPersistentUnitActions == null)
						mPersistentUnitActions = new List<FPersistentUnitActionEntry>();
					
					mPersistentUnitActions.Add(persistentEntry);
				}
			}
			else if(node.Name == "AbstractType"){
				// Remove can also take out "All" or the type's own name added in LoadXml, since
				// those ids live in the same set.
				ParseAbstractTypeNode(manager, node as XmlElement);
			}
			else if(node.Name == "Production")
			{
				var production = ParseProductionNode(node as XmlElement);
				if(production != null)
				{
					if(mProductions == null)
						mProductions = new List<FProductionEntry>();
					
					mProductions.Add(production);
				}
			}
			else if(node.Name == "UnitModifier"){
				mUnitModifier = FUnitModifier.ParseXML(node as XmlElement);			
			}
			else if(node.Name == "ResourceCapacity"){
				mResourceCapacity = FResourceBucket.ParseXML(node as XmlElement);
				XmlElement ele = node as XmlElement;
				if(ele != null){
					// InfiniteResources is read only when this node is present; otherwise the
					// current value stays.
					InfiniteResources = ele.GetAttrib("InfiniteResources", false);
				}
			}
			else if(node.Name == "ResourceGenerationRate"){
				mResourceGenerationRate = FResourceBucket.ParseXML(node as XmlElement);
			}
			else if(node.Name == "InfiniteResourceGenerationRate"){
				mInfiniteResourceGenerationRate = FResourceBucket.ParseXML(node as XmlElement);
			}
		}

		// This is read after the child nodes. An absent or unknown value keeps the current
		// formation.
		string newFormation = root.GetAttrib("FormationType", string.Empty);
		if(!string.IsNullOrEmpty(newFormation) && Enum.IsDefined( typeof( FFormation.Types ), newFormation )){
			FormationType = (FFormation.Types)Enum.Parse(typeof(FFormation.Types), newFormation);
		}

		return true;
	}

	protected void DeepCopyClient(FItemType it, FPlayer player = null)
	{
		it.Class = this.Class;
		it.Faction = this.Faction;
		// Copying the flag keeps a LoadXml on the copy from resetting its copied values back to
		// defaults.
		it.mInitialized = this.mInitialized;
		// The owner comes from the argument, not from this object. A copy made without a player is
		// a default type even when it is copied from an instance.
		it.Player = player;
		it.UpgradeLevel = this.UpgradeLevel;
		it.Details = this.Details;
		it.Icon = this.Icon;
		it.Portrait = this.Portrait;
		it.SelectionPip = this.SelectionPip;
		it.MinimapIcon = this.MinimapIcon;
		it.MinimapIconSize = this.MinimapIconSize;
		it.GOTreeName = this.GOTreeName;
		it.Visible = this.Visible;
		it.Selectable = this.Selectable;
		it.BattlegroundEditorSelectOnly = this.BattlegroundEditorSelectOnly;
		it.Rotateable = this.Rotateable;
		it.RandomlyRotateOnCreation = this.RandomlyRotateOnCreation;
		it.RotationBoneName = this.RotationBoneName;
		it.ClampToGround = this.ClampToGround;
		it.ClampToHeight0 = this.ClampToHeight0;
		
		it.BeautifyObject = this.BeautifyObject;
		it.Resource = this.Resource;
		it.ResourceSiteType = this.ResourceSiteType;
		it.Consumable = this.Consumable;
		it.Moveable = this.Moveable;
		it.Obstructs = this.Obstructs;
		it.ObstructionSize = this.ObstructionSize;
		it.PlacementSize =  this.PlacementSize;
		it.BattlegroundSafeRadius = this.BattlegroundSafeRadius;
		it.ShowAttackRange = this.ShowAttackRange;
		it.Placeable = this.Placeable;
		it.ObjectivePickOffset = this.ObjectivePickOffset;
		it.HotspotOffset = this.HotspotOffset;
		it.HotspotName = this.HotspotName;
		it.Badged = this.Badged;
		
		it.HasIdleAction = this.HasIdleAction;
		it.HasBirthAction = this.HasBirthAction;
		it.Wanders = this.Wanders;
		it.WanderDistance = this.WanderDistance;
		it.SearchTimeout = this.SearchTimeout;
		it.SearchTimeoutVariance = this.SearchTimeoutVariance;
		it.BoredTimeout = this.BoredTimeout;
		it.BoredTimeoutVariance = this.BoredTimeoutVariance;
		it.TrainTime = this.TrainTime;
		it.DefaultTrainItem = this.DefaultTrainItem;

		it.RespawnTime = this.RespawnTime;

		it.OnSpawnAttack = this.OnSpawnAttack;
		it.OnDeathAttack = this.OnDeathAttack;

		it.BerzerkMultiplier = this.BerzerkMultiplier;

		it.LOS = this.LOS;
		it.AllowQueuedTrains = this.AllowQueuedTrains;
		it.ActiveBuilding = this.ActiveBuilding;
		it.SelectSoundSet = this.SelectSoundSet;
		it.MoveSoundSet = this.MoveSoundSet;
		it.AttackSoundSet = this.AttackSoundSet;
		it.AckSoundSet = this.AckSoundSet;
		it.HealSoundSet = this.HealSoundSet;
		it.SpawnSoundSet = this.SpawnSoundSet;
		it.SpawnEffect = this.SpawnEffect;
		it.AmbientSoundSet = this.AmbientSoundSet;

		it.BuildingImpactType = this.BuildingImpactType;
		it.BuildingDamageEffectSet = this.BuildingDamageEffectSet;
		
		it.DamageEffect = this.DamageEffect;
		it.DeathEffect = this.DeathEffect;
		it.DeathEffectTime = this.DeathEffectTime;
		it.DeathReplacement = this.DeathReplacement;
		it.FadeOnDeath = this.FadeOnDeath;
		it.UnitKillSequence = this.UnitKillSequence;
		it.MaximumHitpoints = this.MaximumHitpoints;
		it.RegenerateRate = this.RegenerateRate;
		it.RegenerateDelay = this.RegenerateDelay;
		it.MinimumRange = this.MinimumRange;
		it.MaximumRange = this.MaximumRange;
		it.AttackDelay = this.AttackDelay;
		it.AttackDelaySound = this.AttackDelaySound;
		it.Melee = this.Melee;
		it.Projectile = this.Projectile;
		it.ProjectileLaunchOffset = this.ProjectileLaunchOffset;
		it.ProjectileLaunchBone = this.ProjectileLaunchBone;
		it.ProjectileParabolicHeight = this.ProjectileParabolicHeight;
		it.ProjectileArcExaggeration = this.ProjectileArcExaggeration;
		it.ProjectileCheckCollisions = this.ProjectileCheckCollisions;
		it.ProjectileSpawnUnit = this.ProjectileSpawnUnit;
		it.ProjectileRotationSpeed = this.ProjectileRotationSpeed;
		it.ProjectileSpread = this.ProjectileSpread;
		it.ProjectileCount = this.ProjectileCount;
		it.ProjectileHitRadius = this.ProjectileHitRadius;
		it.ProjectilePositionPrediction = this.ProjectilePositionPrediction;
		it.StraightLineProjectile = this.StraightLineProjectile;
		it.TargetLocation = this.TargetLocation;
		it.BuildEmpower = this.BuildEmpower;
		it.Heal = this.Heal;
		it.Damage = this.Damage;
		// DamageType and Customization are shared references. The cost, modifier, buckets, armors,
		// actions, powers and productions are copied through their own DeepCopy.
		it.DamageType = this.DamageType;
		it.DamageAOERadius = this.DamageAOERadius;
		it.DOT = this.DOT;
		it.DOTDuration = this.DOTDuration;
		it.DOTInterval = this.DOTInterval;
		it.DOTChance = this.DOTChance;
		it.CritChance = this.CritChance;
		it.CritMultiplier = this.CritMultiplier;
		it.StunDuration = this.StunDuration;
		it.RootDuration = this.RootDuration;
		it.DamageBonusToStunned = this.DamageBonusToStunned;
		it.SquadPowerTool = this.SquadPowerTool;
		it.SquadPowerUnlocked = this.SquadPowerUnlocked;
		it.DamageSpillover = this.DamageSpillover;
		it.DamageAllSquadUnits = this.DamageAllSquadUnits;
		it.CanAutoAttack = this.CanAutoAttack;
		it.OrthogonalAOE = this.OrthogonalAOE;
		it.GroupHealRange = this.GroupHealRange;
		it.SamePlayerDamage = this.SamePlayerDamage;
		it.Knockback = this.Knockback;
		it.Threat = this.Threat;
		it.MaxCount = this.MaxCount;
		it.MaxCampaignCount = this.MaxCampaignCount;
		it.AvailableToBuild = this.AvailableToBuild;
		it.UsesSurroundPosition = this.UsesSurroundPosition;
		
		it.PopCount = this.PopCount;
		it.PopCapAddition = this.PopCapAddition;
		it.ForceToWorld = this.ForceToWorld;
		
		it.RunSpeed = this.RunSpeed;
		it.WalkSpeed = this.WalkSpeed;
		it.RotationRate = this.RotationRate;
		it.MinimumMoveDistance = this.MinimumMoveDistance;
		it.LeashDistance = this.LeashDistance;

		it.CreateLootTable = this.CreateLootTable;
		it.LootTable = this.LootTable;
		
		it.IngameUpgradeType = this.IngameUpgradeType;
		it.MaximumFarms = this.MaximumFarms;
		it.MaximumSquadSize = this.MaximumSquadSize;
		
		it.SingleUse = this.SingleUse;
		it.Cooldown = this.Cooldown;
		it.KillOnSelect = this.KillOnSelect;

		it.PrereqItemType = this.PrereqItemType;
		it.PrereqFailItemType = this.PrereqFailItemType;
		it.PrereqItemTypeCount = this.PrereqItemTypeCount;
		it.PrereqFuncType = this.PrereqFuncType;
		it.PrereqAge = this.PrereqAge;
		
		it.PickHeroOnCreate = this.PickHeroOnCreate;
		it.ResearchOnHeroActivate = this.ResearchOnHeroActivate;

		it.TrackTrainerSquad = this.TrackTrainerSquad;
		it.DestroyTrackedTraineeSquads = this.DestroyTrackedTraineeSquads;
		it.CanSell = this.CanSell;
		it.ResearchesMutuallyExclusive = this.ResearchesMutuallyExclusive;
		
		it.DamageTakenMultiplier = this.DamageTakenMultiplier;
		it.ArmorMultiplier = this.ArmorMultiplier;
		it.CritterLootTable = this.CritterLootTable;
		
		it.Score = Score;
		
		if(this.mCost != null)
			it.mCost = this.mCost.DeepCopy();
		
		if(this.mUnitModifier != null)
			it.mUnitModifier = this.mUnitModifier.DeepCopy();
		
		it.StartsUnlocked = this.StartsUnlocked;
		it.mUnlockOverride = this.mUnlockOverride;
		it.mUnlockOverrideSet = this.mUnlockOverrideSet;
		
		it.Customization = this.Customization;
		
		it.FormationType = this.FormationType;

		if(mResourceCapacity != null)
			it.mResourceCapacity = mResourceCapacity.DeepCopy();
		
		if(mResourceGenerationRate != null)
			it.mResourceGenerationRate = mResourceGenerationRate.DeepCopy();

		if(mInfiniteResourceGenerationRate != null)
			it.mInfiniteResourceGenerationRate = mInfiniteResourceGenerationRate.DeepCopy();

		it.InfiniteResources = InfiniteResources;
		it.WorkerLimit = WorkerLimit;
		
		// A per-player copy takes only the names, so FixupLoad(player) can resolve them to that
		// player's own instances. A default copy with resolved lists reuses the same FItemType
		// objects in a new list and leaves its name list null. FixupLoad on that copy then keeps
		// the copied entries, and GetBuffsString finds nothing to compare.
		if(this.mItems == null || player != null)
		{
			if(this.mLoadItems != null){
				it.mLoadItems = new List<string>();
				for(int i = 0; i < mLoadItems.Count; ++i)
					it.mLoadItems.Add(mLoadItems[i]);
			}
		}
		else
		{
			it.mItems = new List<FItemType>();
			for(int i = 0; i < mItems.Count; ++i)
				it.mItems.Add(mItems[i]);
		}
		
		if(this.mTrains == null || player != null)
		{
			if(this.mLoadTrains != null){
				it.mLoadTrains = new List<string>();
				for(int i = 0; i < mLoadTrains.Count; ++i)
					it.mLoadTrains.Add(mLoadTrains[i]);
			}
		}
		else
		{
			it.mTrains = new List<FItemType>();
			for(int i = 0; i < mTrains.Count; ++i)
				it.mTrains.Add(mTrains[i]);
		}
		
		if(this.mResearches != null)
		{
			it.mResearches = new List<string>();
			for(int i = 0; i < mResearches.Count; ++i){
				it.mResearches.Add(mResearches[i]);
			}
		}
		
		if(this.mArmors != null)
		{
			it.mArmors = new List<FArmorEntry>();
			for(int i = 0; i < mArmors.Count; ++i){
				var copy = mArmors[i].DeepCopy();
				it.mArmors.Add(copy);
			}
		}
		
		if(this.mPersistentUnitActions != null)
		{
			it.mPersistentUnitActions = new List<FPersistentUnitActionEntry>();
			for(int i = 0; i < mPersistentUnitActions.Count; ++i){
				var copy = mPersistentUnitActions[i].DeepCopy();
				it.mPersistentUnitActions.Add(copy);
			}
		}
		
		if(this.mPowers != null)
		{
			it.mPowers = new List<FPowerEntry>();
			
			for(int i = 0; i < mPowers.Count; ++i){
				var copy = mPowers[i].DeepCopy();
				it.mPowers.Add(copy);
			}
		}
		
		if(this.mProductions != null)
		{
			it.mProductions = new List<FProductionEntry>();
			
			for(int i = 0; i < mProductions.Count; ++i){
				var copy = mProductions[i].DeepCopy();
				it.mProductions.Add(copy);
			}
		}
	}

	//! Parse a generic item type node.
	protected string ParseItemNode(XmlElement root)
	{
		return root.GetAttrib("Name", string.Empty);
	}

	//! Parse a generic color node.
	protected Color ParseColorNode(XmlElement root)
	{
		// Missing channels default to 1, so an empty node gives opaque white.
		var r = root.GetAttrib("R", 1f);
		var g = root.GetAttrib("G", 1f);
		var b = root.GetAttrib("B", 1f);
		var a = root.GetAttrib("A", 1f);
		
		return new Color(r, g, b, a);
	}

	//! Parse an armor node - damage absorption.
	protected FArmorEntry ParseArmorNode(XmlElement root)
	{
		var entry = new FArmorEntry();

		// Per unit type.
		var damageType = root.GetAttrib("DamageType");
		
		if(damageType.Valid())
			entry.DamageType = FApp.DamageTypeManager.GetType(damageType);

		// This returns null when DamageType is missing or unknown, and LoadXmlClient then skips
		// the node. Absolute defaults to true.
		if(entry.DamageType == null)
			return null;
		
		entry.Amount = root.GetAttrib("Amount", 0f);
		
		entry.Absolute = root.GetAttrib("Absolute", true);
		
		return entry;
	}
	
	protected FPersistentUnitActionEntry ParsePersistentUnitActionNode(XmlElement root)
	{
		var entry = new FPersistentUnitActionEntry();
		
		var animationType = root.GetAttrib("Type");
		// Type must match an FUnitAction.Types name exactly or the node is dropped. Duration
		// defaults to -1.
		if(animationType.Valid() && Enum.IsDefined( typeof (FUnitAction.Types), animationType) )
			entry.ActionType = (FUnitAction.Types)Enum.Parse (typeof (FUnitAction.Types), animationType);
		else
			return null;
		
		entry.ToolName = root.GetAttrib("Tool", string.Empty);
		entry.Duration = root.GetAttrib("Duration", -1f);
		
		return entry;
	}
	
	//! Parse a power node - a weapon, gloves, tool, bag, etc.
	protected FPowerEntry ParsePowerNode(XmlElement root)
	{
		var entry = new FPowerEntry();
		
		entry.Name = root.GetAttrib("Name", string.Empty);

		if(!string.IsNullOrEmpty(entry.Name))
		{
			// The keys use the owning type's Name, so Name must be set before powers are parsed,
			// as LoadXml does. For example, type "Archer" with power "Attack" gives
			// "Power.Archer.Attack.VisibleName".
			entry.VisibleName = FLoc.GetString("Power." + Name + "." + entry.Name + ".VisibleName", true);
			entry.Instructions = FLoc.GetString("Power." + Name + "." + entry.Name + ".Instructions", true);
		}
            
		var action = root.GetAttrib("Action", string.Empty);
		if(!string.IsNullOrEmpty(action) ){
			if(System.Enum.IsDefined( typeof( FPowerEntry.Actions), action))
				entry.Action = (FPowerEntry.Actions)Enum.Parse(typeof(FPowerEntry.Actions), action);
			else
				entry.Action = FPowerEntry.Actions.None;
		}
		else
			entry.Action = FPowerEntry.Actions.None;
		
		entry.Amount = root.GetAttrib("Amount", 0);			
		
		var animationType = root.GetAttrib("Animation", string.Empty);
		if(animationType.Valid())
			entry.AnimationType = FAnimDefManager.GetOrCreateAnimTypeID(animationType);
		else
			entry.AnimationType = -1;
		
		entry.ToolName = root.GetAttrib("Tool", string.Empty);
		
		entry.TargetType = root.GetAttrib("TargetType", string.Empty);
		
		var playerRelation = root.GetAttrib("TargetPlayerRelation", string.Empty);
		if(!string.IsNullOrEmpty(playerRelation) ){
			if(System.Enum.IsDefined( typeof( FPlayer.Alliances), playerRelation))
				entry.TargetPlayerRelation = (FPlayer.Alliances)Enum.Parse(typeof(FPlayer.Alliances), playerRelation);
			else
				entry.TargetPlayerRelation = FPlayer.Alliances.None;
		}
		else
			entry.TargetPlayerRelation = FPlayer.Alliances.None;
		
		var impactEffect = root.GetAttrib("ImpactEffect");
		if(impactEffect != null){
			entry.ImpactEffect = FImpactEffectManager.GetImpactEffect( impactEffect );
		}
		
		var startEffect = root.GetAttrib("StartEffect");
		if(startEffect.Valid()){
			entry.StartEffect = FImpactEffectManager.GetImpactEffect( startEffect );
		}
		
		var launchEffect = root.GetAttrib("LaunchEffect");
		if(launchEffect.Valid()){
			entry.LaunchEffect = FImpactEffectManager.GetImpactEffect( launchEffect );
		}
		
		var ongoingEffect = root.GetAttrib("OngoingEffect");
		if(ongoingEffect.Valid()){
			entry.OngoingEffect = FImpactEffectManager.GetImpactEffect( ongoingEffect );
		}

		var targetEffect = root.GetAttrib("TargetEffect");
		if(targetEffect.Valid()){
			entry.TargetEffect = FImpactEffectManager.GetImpactEffect( targetEffect );
		}
		
		// When absent, these default to a speed of 6, one projectile, a spread of 20 and a heal
		// timer of 20.
		entry.ProjectileSpeed = root.GetAttrib("ProjectileSpeed", 6f);
		entry.NumberProjectiles = root.GetAttrib("NumberProjectiles", 1);
		entry.ProjectileSpread = root.GetAttrib("ProjectileSpread", 20f);
		entry.HealTimer = root.GetAttrib("HealTimer", 20f);
		
		entry.Icon = root.GetAttrib("Icon", string.Empty);
		
		foreach(XmlNode node in root.ChildNodes)
		{
			if(node.NodeType != XmlNodeType.Element)
				continue;
			
			var element = node as XmlElement;
			
			// Only Cost children are read, and a later one replaces an earlier one.
			if(node.Name == "Cost"){
				entry.Cost = FResourceBucket.ParseXML(element);
			}
		}
		
		return entry;
	}

	//! Parse an abstract type node - This unit type is a defensive structure, etc.
	protected void ParseAbstractTypeNode(FItemTypeManager manager, XmlElement root)
	{
		var name = root.GetAttrib("Name", string.Empty);

		var id = manager.GetOrCreateAbstractTypeID(name);

		bool remove = root.GetAttrib("Remove", false);

		if(remove)
		{
			// mAbstractTypes exists here because LoadXml creates it before LoadXmlClient runs.
			mAbstractTypes.Remove(id);
		}
		else
		{
			mAbstractTypes.Add(id);
		}
	}

	protected FProductionEntry ParseProductionNode(XmlElement root)
	{
		// Frequency defaults to 10 when absent.
		return new FProductionEntry()
		{
			LootTable = root.GetAttrib("LootTable", string.Empty),
			Frequency = (int)root.GetAttrib("Frequency", 10)
		};
	}

	protected FResourceEntry ParseResourceEntryNode(XmlElement root)
	{
		var resType = root.GetAttrib("Resource", string.Empty);
		// Returns null without a Resource attribute.
		if(!resType.Valid())	
			return null;


		return new FResourceEntry()
		{
			Type = FApp.ResourceManager.GetType(resType),
			Amount = root.GetAttrib("Amount", 0),
			Maximum = root.GetAttrib("Maximum", 0)
		};
	}

	//! Many of the item types are defined in terms of player's defaults.  Call this function AFTER you have attached a \c Player to this \c ItemType.
	public void FixupLoad(FPlayer player)
	{
		// This works like the manager overload but resolves against this player's own instances.
		// It does nothing with a null player.
		if(player == null)
			return;
		
		if(this.mLoadItems != null && this.mLoadItems.Count > 0){
			if(this.mItems == null)
				this.mItems = new List<FItemType>();
			else
				this.mItems.Clear();
			
			for(int i = 0; i < this.mLoadItems.Count; ++i)
			{
				FItemType it = player.GetItemType(this.mLoadItems[i]);
				if(it != null)
					mItems.Add(it);
			}
		}
		
		if(this.mLoadTrains != null && this.mLoadTrains.Count > 0){
			if(this.mTrains == null)
				this.mTrains = new List<FItemType>();
			else
				this.mTrains.Clear();
			
			for(int i = 0; i < this.mLoadTrains.Count; ++i)
			{
				FItemType it = player.GetItemType(this.mLoadTrains[i]);
				if(it != null)
					mTrains.Add(it);
			}
		}
	}

	//! Get a power by name, if it exists.
	public FPowerEntry GetPower(string name)
	{
		if(mPowers == null)
			return null;
		
		for(int i = 0; i < mPowers.Count; ++i)
			if(mPowers[i].Name == name)
				return mPowers[i];
		
		return null;
	}

	//! Get the first power matching the name and target type specified.
	public FPowerEntry GetPower(string name, FItemType targetType)
	{
		if(mPowers == null)
			return null;
		
		for(int i = 0; i < mPowers.Count; ++i)
		{
			if(mPowers[i].Name != name)
				continue;
			
			// A power with no TargetType matches any target, and a null target skips the check.
			if(targetType != null && mPowers[i].TargetType.Valid() && !targetType.IsType(mPowers[i].TargetType))
				continue;
			
			return mPowers[i];
		}
		
		return null;
	}

	//! An easier way to see if you have a particular power.
	public bool HasPower(string name)
	{
		return GetPower(name) != null;
	}

	public bool HasPower(FPowerEntry entry)
	{
		if(mPowers == null)
			return false;
		
		return mPowers.Contains(entry);
	}

	public bool HasAttackPower()
	{
		return HasPower(FPowerEntry.Actions.Attack, null) != null;
	}
	
	public bool HasHealPower(){
		return HasPower(FPowerEntry.Actions.Heal, null) != null;
	}
	
	public bool HasCollectPower(FItemType targetType){
		return HasPower(FPowerEntry.Actions.Collect, targetType) != null;
	}
	
	public bool HasBuildPower(FItemType targetType){
		return HasPower(FPowerEntry.Actions.Build, targetType) != null;
	}


	/// <summary>
	/// This returns the matching entry, or null, rather than a bool.
	/// </summary>
	public FPowerEntry HasPower(FPowerEntry.Actions actionType, FItemType targetType)
	{
		if(mPowers == null)
			return null;
		
		for(int i = 0; i < mPowers.Count; ++i)
		{
			if(mPowers[i].Action != actionType)
				continue;
			
			// With a target and a power TargetType, the power also needs a tool type resolvable
			// for this Player, or the entry is skipped. A null target returns the first power with
			// that action, so HasAttackPower and HasHealPower ignore target and tool.
			if(targetType != null && mPowers[i].TargetType.Valid())
			{
				var toolType = mPowers[i].GetToolType(Player);
				if(toolType == null)
					continue;
				if(!targetType.IsType(mPowers[i].TargetType))
					continue;
			}

			return mPowers[i];
		}
		
		return null;
	}
	
	public float GetPowerDamage(string name)
	{
		FPowerEntry power = this.GetPower(name);
		if(power == null)
			return 0;
		
		// The damage comes from the power's tool type, not from this type's own Damage. It is 0
		// when the power or the tool is missing.
		FItemType toolType = power.GetToolType (Player);
		if(toolType == null)
			return 0;
		
		return toolType.Damage;
	}
	
	public void SetPowerDamage(string name, float v)
	{
		FPowerEntry power = this.GetPower(name);
		if(power != null){
			FItemType toolType = power.GetToolType(Player);
			
			// Only per-player instances are written. A default type from the manager is shared, so
			// its tool damage is never changed here.
			if(toolType != null && toolType.Instanced){
				toolType.Damage = v;
			}
		}
	}
	
	public int GetPowerNumberProjectiles(string name)
	{
		FPowerEntry power = this.GetPower(name);
		if(power == null)
			return 0;
		
		return power.NumberProjectiles;
	}
	
	public void SetPowerNumberProjectiles(string name, int v)
	{
		FPowerEntry power = this.GetPower(name);
		if(power != null){
			// This writes the power entry directly. Each copy has its own entries from
			// DeepCopyClient, so only this type changes.
			power.NumberProjectiles = v;
		}
	}

	//! Create a game-world visual for this item type.
	public FNode CreateVisual(FUnit item, Vector2 visualSize)
	{
		FNode visual = null;
		
		if(!string.IsNullOrEmpty(GOTreeName))
		{
			var go = FGOTreeManager.Build(GOTreeName, item);
			if(go == null)
				return null; // error
			
			var goNode = new FGameObjectNode(go.Base, false, go.BasePrefab);
			goNode.AnimDef = go.AnimDef;

			goNode.AnchorX = go.AnchorOffset.x;
			goNode.AnchorY = go.AnchorOffset.y;

			goNode.CanonicalSizeX = go.CanonicalSize.x;
			goNode.CanonicalSizeY = go.CanonicalSize.y;

			goNode.CanonicalRotation = go.CanonicalRotation;

			goNode.sortZ = 0f;

			// Scaling applies only when the widths differ by more than Epsilon. For example, a
			// canonical width of 2 and a visual width of 3 give a scale of 1.5. Height is not
			// used.
			if(Mathf.Abs(go.CanonicalSize.x - visualSize.x) > FUtil.Epsilon)
				goNode.Scale = visualSize.x/go.CanonicalSize.x;
			
			visual = goNode;
		}
		else
		{
			// No GOTreeName means no visual, and callers get null just as on a build failure.
			return null;
		}

		return visual;
	}

	//! Unlock the \c ItemType in the player's data.
	public void Unlock()
	{
		FApp.PlayerData.UnlockUnit(Name);
	}

	//! Is this \c ItemType Unlocked?
	public bool IsUnlocked()
	{
		// Once UnlockOverride is set, the stored player data is ignored until UnlockOverrideSet is
		// cleared.
		if ( mUnlockOverrideSet )
		{
			return mUnlockOverride;
		}
		else
		{
			return FApp.PlayerData.IsUnitUnlocked(Name);
		}
	}

	//! Is this unit 'new'?
	public bool IsNew()
	{
		return FApp.PlayerData.IsUnitNew(Name);
	}

	//! Force this unit to newness or oldness.
	public void SetNew(bool v)
	{
		FApp.PlayerData.SetUnitNew(Name, v);
	}

	public bool HasItems()
	{
		if(mItems == null || mItems.Count <= 0)
			return false;
		
		return true;
	}
	
	public bool HasTrains()
	{
		if(mTrains == null || mTrains.Count <= 0)
			return false;
		
		return true;
	}

	public bool CanTrain(FItemType trainType)
	{
		// Types are matched by ID, so a player's instance and the default type with the same ID
		// both count. trainType must not be null.
		if(mTrains != null && mTrains.Count > 0)
			for(int i = 0; i < mTrains.Count; ++i)
				if(mTrains[i].ID == trainType.ID)
					return true;
		
		return false;
	}


	


	public bool HasResearches()
	{
		if(mResearches == null || mResearches.Count <= 0)
			return false;
		
		return true;
	}

	//! Determine if the specific research is in this \c ItemType's research list.
	public bool HasResearch(FResearch r)
	{
		if(r == null)
			return false;
		
		if(mResearches == null)
			return false;
		
		for(int i = 0; i < mResearches.Count; ++i){
			// Researches are held as names, so this compares against r.Name.
			if(mResearches[i] == r.Name)
				return true;
		}
		
		return false;
	}	

	//! Does this unit type have the Trains or Researches parameter (and thus show the Build Menu)?
	public bool HasBuildMenu()
	{
		// A valid IngameUpgradeType shows the menu even with no trains, researches or sell option.
		if(IngameUpgradeType.Valid())
			return true;

		return HasResearches() || HasTrains() || CanSell;
	}

	//! Inform the player this \c ItemType has changed.  If you change an equippable item, for example, then inform the player so UI can be updated.
	public void NotifyChanges()
	{
		// Default types have no Player, so changes to them notify no one.
		if(Player == null)
			return;
		
		Player.NotifyTypeChanges(this);
	}
	
	public bool HasArmors()
	{
		if(mArmors == null || mArmors.Count <= 0)
			return false;
		
		return true;
	}

	//! Get the amount of armor this has for the particular damage type (like Slash or Blunt).
	public float GetArmor(string damageTypeString)
	{
		if(this.mArmors == null)
			return 0;
		
		FDamageType damageType = FApp.DamageTypeManager.GetType(damageTypeString);
		if(damageType == null)
			return 0f;
		
		// This returns the amount of the first entry whose damage type is the same object the
		// manager returns.
		for(int i = 0; i < mArmors.Count; ++i)
			if(mArmors[i].DamageType == damageType)
				return mArmors[i].Amount;
		
		return 0f;
	}
	
	public void SetArmor(string damageTypeString, float value)
	{
		if(this.mArmors == null)
			return;
		
		FDamageType damageType = FApp.DamageTypeManager.GetType(damageTypeString);
		if(damageType == null)
			return;
		
		for(int i = 0; i < mArmors.Count; ++i)
			if(mArmors[i].DamageType == damageType)
		{
			mArmors[i].Amount = value;
			return;
		}
	}

	//! Shows in the build menu and in the natural selection screen.
	public string GetButtonBackgroundPrefix()
	{
		switch(Faction){
		case Factions.Water:
			return "PortraitBgWater";
		case Factions.Earth:
			return "PortraitBgEarth";
		case Factions.Fire:
			return "PortraitBgFire";
		}
		// None, Any and any other value fall back to the Water background.
		return "PortraitBgWater";
	}
	
	public void MakeCost()
	{
		if(mCost == null)
			mCost = new FResourceBucket();
	}
	
	//! Describe how the loaded items differ from their default types.
	public string GetBuffsString()
	{
		// Each loaded item as this player holds it is compared against the default type of the
		// same name. An item missing its instance, attack power, tool type or default is skipped.
		string buffsStr = string.Empty;
		
		if(this.Player == null)
			return buffsStr;
		
		if(mLoadItems == null)
			return buffsStr;
		
		foreach(var loadItem in mLoadItems)
		{
			var heroItemType = this.Player.GetItemType(loadItem);
			if(heroItemType == null)
				continue;
			
			var heroPower = heroItemType.GetPower("Attack");
			if(heroPower == null)
				continue;
			
			var heroAttackType = heroPower.GetToolType(Player);
			if(heroAttackType == null)
				continue;
			
			var rawItemType = FApp.ItemTypeManager.GetDefaultType(loadItem);
			if(rawItemType == null)
				continue;
			
			var rawPower = rawItemType.GetPower("Attack");
			if(rawPower == null)
				continue;
			
			var rawAttackType = rawPower.GetToolType(null);
			if(rawAttackType == null)
				continue;
			
			// The sign is always written as "+". A damage of 12 against 10 gives "+2", and 8
			// against 10 gives "+-2".
			if(heroAttackType.Damage != rawAttackType.Damage)
			{
				var damageType = heroAttackType.DamageType;
				// A changed damage with no damage type skips the rest of that item, including its
				// range, HP and armor lines.
				if(damageType == null)
					continue;
				
				buffsStr += "\n+" + (heroAttackType.Damage - rawAttackType.Damage) + " " + damageType.VisibleName;
			}
			
			if(heroAttackType.MaximumRange != rawAttackType.MaximumRange){
				buffsStr += "\n+" + (heroAttackType.MaximumRange - rawAttackType.MaximumRange) + " Range";
			}
			
			if(heroItemType.MaximumHitpoints != rawItemType.MaximumHitpoints){
				buffsStr += "\n+" + (heroItemType.MaximumHitpoints - rawItemType.MaximumHitpoints) + " Max HP";
			}
			
			if(heroItemType.SlashArmor != rawItemType.SlashArmor){
				buffsStr += "\n+" + (heroItemType.SlashArmor - rawItemType.SlashArmor) + " Slash Armor";
			}
			
			if(heroItemType.BluntArmor != rawItemType.BluntArmor){
				buffsStr += "\n+" + (heroItemType.BluntArmor - rawItemType.BluntArmor) + " Blunt Armor";
			}
			
			if(heroItemType.PierceArmor != rawItemType.PierceArmor){
				buffsStr += "\n+" + (heroItemType.PierceArmor - rawItemType.PierceArmor) + " Pierce Armor";
			}
		}
		
		return buffsStr;
	}

	//! Represent all the buffs by analyzing the diff between this item type and the default.
	public List<FBuffData> GetBuffsData()
	{
		// No Player gives null, whereas no loaded items gives an empty list.
		if(this.Player == null)
			return null;
		
		var buffsList = new List<FBuffData>();
		
		if(mLoadItems == null)
			return buffsList;
		
		foreach(var loadItem in mLoadItems)
		{
			var heroItemType = this.Player.GetItemType(loadItem);
			if(heroItemType == null)
				continue;

			// Only badged items produce entries.
			if(!heroItemType.Badged)
				continue;
			
			var heroPower = heroItemType.GetPower("Attack");
			if(heroPower == null)
				continue;
			
			var heroAttackType = heroPower.GetToolType(Player);
			if(heroAttackType == null)
				continue;
			
			var rawItemType = FApp.ItemTypeManager.GetDefaultType(loadItem);
			if(rawItemType == null)
				continue;

			var rawPower = rawItemType.GetPower("Attack");
			if(rawPower == null)
				continue;
			
			var rawAttackType = rawPower.GetToolType(null);
			if(rawAttackType == null)
				continue;
			
			// Entries are added whenever the total is above Epsilon, even with zero bonus. For
			// example, 100 HP against a default of 100 gives a bonus of 0 and a total of 100.
			if(heroItemType.MaximumHitpoints > FUtil.Epsilon)
			{
				var buff = new FBuffData();
				buff.Name = "Max HP";               
				buff.Icon = "ResourceIconsHPMini.png";
				buff.Bonus = heroItemType.MaximumHitpoints - rawItemType.MaximumHitpoints;
				buff.Total = heroItemType.MaximumHitpoints;
				buffsList.Add(buff);	
			}
			
			if(heroAttackType.Damage > FUtil.Epsilon)
			{
				var damageType = heroAttackType.DamageType;
				// As in GetBuffsString, a missing damage type skips the rest of this item.
				if(damageType == null)
					continue;
				
				var buff = new FBuffData();
				buff.Name = damageType.VisibleName;
				buff.Icon = damageType.Icon;
				buff.Bonus = heroAttackType.Damage - rawAttackType.Damage;
				buff.Total = heroAttackType.Damage;
				buffsList.Add(buff);			
			}
			
			if(heroAttackType.MaximumRange > FUtil.Epsilon){
				var buff = new FBuffData();
				buff.Name = "Range";
				buff.Icon = "UnitIconArcher.png";
				buff.Bonus = heroAttackType.MaximumRange - rawAttackType.MaximumRange;
				buff.Total = heroAttackType.MaximumRange;
				buffsList.Add(buff);
			}
			
			if(heroItemType.SlashArmor > FUtil.Epsilon){
				var damageType = FApp.DamageTypeManager.GetType("Slash");
				string iconName = "Debug.png";
				// The icon falls back to "Debug.png" when the damage type is unknown.
				if(damageType != null)
					iconName = damageType.ArmorIcon;
				
				var buff = new FBuffData();
				buff.Name = "Slash Armor";
				buff.Icon = iconName;
				buff.Bonus = heroItemType.SlashArmor - rawItemType.SlashArmor;
				buff.Total = heroItemType.SlashArmor;
				buffsList.Add(buff);			
			}
			
			if(heroItemType.BluntArmor > FUtil.Epsilon){
				var damageType = FApp.DamageTypeManager.GetType("Blunt");
				string iconName = "Debug.png";
				if(damageType != null)
					iconName = damageType.ArmorIcon;
				
				var buff = new FBuffData();
				buff.Name = "Blunt Armor";
				buff.Icon = iconName;
				buff.Bonus = heroItemType.BluntArmor - rawItemType.BluntArmor;
				buff.Total = heroItemType.BluntArmor;
				buffsList.Add(buff);			
			}

			if(heroItemType.PierceArmor > FUtil.Epsilon){
				var damageType = FApp.DamageTypeManager.GetType("Pierce");
				string iconName = "Debug.png";
				if(damageType != null)
					iconName = damageType.ArmorIcon;
				
				var buff = new FBuffData();
				buff.Name = "Pierce Armor";
				buff.Icon = iconName;
				buff.Bonus = heroItemType.PierceArmor - rawItemType.PierceArmor;
				buff.Total = heroItemType.PierceArmor;
				buffsList.Add(buff);			
			}
		}
		
		return buffsList;
	}
}
