using System;
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

#region FAbstractType
/// <summary>
/// These types define general rules about how items and squads behave.
/// You may assign multiple abstract types to a single item or squad, and many behaviors
/// are controlled by abstract type overrides.
/// </summary>
public class FAbstractType {
	/// <summary>
	/// ID comes from GetOrCreateAbstractTypeID, which hands out IDs in creation order from the
	/// manager's counter.
	/// </summary>
	public string Name;
	public int ID;
}
#endregion

#region FAbstractTypeIDCollection

/// <summary>
/// Contains free access per-item abstract type ids.
/// These are cached at load time and provide an optimization against looking up abstract types by name frequently.
/// </summary>
public class FAbstractTypeIDCollection {

	///<summary> See: AbstractTypes </summary>
	public int Building = -1;
	///<summary> See: AbstractTypes </summary>
	public int Cache = -1;
	///<summary> See: AbstractTypes </summary>
	public int Castles = -1;
	///<summary> See: AbstractTypes </summary>
	public int Lakes = -1;
	///<summary> See: AbstractTypes </summary>
	public int MajorHero = -1;
	///<summary> See: AbstractTypes </summary>
	public int RefInitialSpawnSquad = -1;
	///<summary> See: AbstractTypes </summary>
	public int SquadBuildSite = -1;
	///<summary> See: AbstractTypes </summary>
	public int SquadCastle = -1;
	///<summary> See: AbstractTypes </summary>
	public int SquadCitadel = -1;
	///<summary> See: AbstractTypes </summary>
	public int SquadControlPoint = -1;
	///<summary> See: AbstractTypes </summary>
	public int SquadSpire = -1;
	///<summary> See: AbstractTypes </summary>
	public int SquadFoodCache = -1;
	///<summary> See: AbstractTypes </summary>
	public int SquadWoodCache = -1;
	///<summary> See: AbstractTypes </summary>
	public int SquadStoneCache = -1;
	///<summary> See: AbstractTypes </summary>
	public int SquadPowerCache = -1;
	///<summary> See: AbstractTypes </summary>
	public int SquadSoulsCache = -1;
	///<summary> See: AbstractTypes </summary>
	public int CollectionSite = -1;
	///<summary> See: AbstractTypes </summary>
	public int MilitarySquad = -1;
	///<summary> See: AbstractTypes </summary>
	public int SquadFortress = -1;
	///<summary> See: AbstractTypes </summary>
	public int SquadCatapultTower = -1;
	///<summary> See: AbstractTypes </summary>
	public int SquadBladedSpire = -1;
	///<summary> See: AbstractTypes </summary>
	public int FarmBuilding = -1;
	///<summary> See: AbstractTypes </summary>
	public int VillagerSquad = -1;
	///<summary> See: AbstractTypes </summary>
	public int SquadControlPointConstruction = -1;
	///<summary> See: AbstractTypes </summary>
	public int ConstructingUnit = -1;
	///<summary> See: AbstractTypes </summary>
	public int HealerUnit = -1;
	///<summary> See: AbstractTypes </summary>
	public int Stunnable = -1;
	///<summary> See: AbstractTypes </summary>
	public int Hero = -1;
	///<summary> See: AbstractTypes </summary>
	public int CPAITargetable = -1;
	///<summary> See: AbstractTypes </summary>
	public int Birds = -1;
	///<summary> See: AbstractTypes </summary>
	public int Constructing = -1;
	///<summary> See: AbstractTypes </summary>
	public int Collectable = -1;
	///<summary> See: AbstractTypes </summary>
	public int SquadLuckyCache = -1;
	///<summary> See: AbstractTypes </summary>
	public int GuardSquad = -1;
	///<summary> See: AbstractTypes </summary>
	public int SquadBuildSiteLoose = -1;
	///<summary> See: AbstractTypes </summary>
	public int BerzerkTool = -1;
	///<summary> See: AbstractTypes </summary>
	public int DangerSquad = -1;
	///<summary> See: AbstractTypes </summary>
	public int RealmSquadControlPointConstruction = -1;
	///<summary> See: AbstractTypes </summary>
	public int CorruptedSquadControlPointConstruction = -1;
}

#endregion

#region FItemTypeManager

public class FItemTypeManager {
	
	protected List<FItemType> mItemTypes;
	public List<FItemType> ItemTypes { get { return mItemTypes; } }

	protected Dictionary<string, FItemType> mItemTypesDictionary = null;
	protected int mNextID = 0;
	protected string mFilename;

	// structures for list of abstract types
	protected Dictionary<string, FAbstractType> mAbstractTypes = null;
	protected int mNextAbstractTypeID = 0;
	/// <summary>
	/// IDs are handed out one after another, so this count is also the next ID to assign, and every
	/// existing ID lies below it.
	/// </summary>
	public int NumberAbstractTypes { get { return mNextAbstractTypeID; } }

	public FAbstractTypeIDCollection AbstractTypeIDs = new FAbstractTypeIDCollection();
	
	// A cached table of ItemTypes per abstract type, for fast access.
	protected Dictionary<int, List<FItemType>> mTypesForAbstractType = new Dictionary<int, List<FItemType>>();

	public FItemType WildcardItemType { get; set; }
	
	protected int mAutoAttackableID = -1;
	public int AutoAttackableID { get { return mAutoAttackableID; } }
	
	protected int mMeleeAttackableID = -1;
	public int MeleeAttackableID { get { return mMeleeAttackableID; } }
	
	protected int mRangeAttackableID = -1;
	public int RangeAttackableID { get { return mRangeAttackableID; } }
		
	protected int mBuildingID = -1;
	public int BuildingID { get { return mBuildingID; } }
	
	///Used when rolling loot, so we don't allocate every time we have to
	protected List<FItemType> mLootResults;

	// Create from xml file
	public static FItemTypeManager CreateFromXmlFile(string filename) {
		// The load result is not checked here. A failed load still returns the manager, with
		// tables that may be empty or partly filled.
		FItemTypeManager result = new FItemTypeManager();
		result.LoadXml(filename);
		return result;
	}
	
	// Load xml from data file
	public bool LoadXml(string filename) {
		
		mFilename = filename;
		
		// Load xml
		XmlElement xmlRoot = FUtil.LoadXmlAsset(filename);
		if (xmlRoot == null)
			return false;
		
		// Deserialize from xml
		if (LoadXml(xmlRoot) == false)
			return false;
		
		return true;
	}
	
	///Called once at load time, it just caches off all of the abstract type ids that free-access variables are based on
	protected void CacheAbstractTypes() {
		// Uses GetAbstractTypeID rather than the create variant, so any name not yet registered
		// when this runs stays -1. It runs after all items have loaded, so names registered during
		// item loading are found.
		FAbstractTypeIDCollection idObj = AbstractTypeIDs;
		idObj.Building = GetAbstractTypeID("Building");
		idObj.Cache = GetAbstractTypeID("Cache");
		idObj.Castles = GetAbstractTypeID("Castles");
		idObj.Lakes = GetAbstractTypeID("Lakes");
		idObj.MajorHero = GetAbstractTypeID("MajorHero");
		idObj.RefInitialSpawnSquad = GetAbstractTypeID("RefInitialSpawnSquad");
		idObj.SquadBuildSite = GetAbstractTypeID("SquadBuildSite");
		idObj.SquadCastle = GetAbstractTypeID("SquadCastle");
		idObj.SquadCitadel = GetAbstractTypeID("SquadCitadel");
		idObj.SquadControlPoint = GetAbstractTypeID("SquadControlPoint");
		idObj.SquadSpire = GetAbstractTypeID("SquadSpire");
		idObj.SquadFoodCache = GetAbstractTypeID("SquadFoodCache");
		idObj.SquadWoodCache = GetAbstractTypeID("SquadWoodCache");
		idObj.SquadStoneCache = GetAbstractTypeID("SquadStoneCache");
		idObj.SquadPowerCache = GetAbstractTypeID("SquadPowerCache");
		idObj.SquadSoulsCache = GetAbstractTypeID("SquadSoulsCache");
		idObj.CollectionSite = GetAbstractTypeID("CollectionSite");
		idObj.MilitarySquad = GetAbstractTypeID("MilitarySquad");
		idObj.SquadFortress = GetAbstractTypeID("SquadFortress");
		idObj.SquadCatapultTower = GetAbstractTypeID("SquadCatapultTower");
		idObj.SquadBladedSpire = GetAbstractTypeID("SquadBladedSpire");
		idObj.FarmBuilding = GetAbstractTypeID("FarmBuilding");
		idObj.VillagerSquad = GetAbstractTypeID("VillagerSquad");
		idObj.SquadControlPointConstruction = GetAbstractTypeID("SquadControlPointConstruction");
		idObj.ConstructingUnit = GetAbstractTypeID("ConstructingUnit");
		idObj.HealerUnit = GetAbstractTypeID("HealerUnit");
		idObj.Stunnable = GetAbstractTypeID("Stunnable");
		idObj.Hero = GetAbstractTypeID("Hero");
		idObj.CPAITargetable = GetAbstractTypeID("CPAITargetable");
		idObj.Birds = GetAbstractTypeID("Birds");
		idObj.Constructing = GetAbstractTypeID("Constructing");
		idObj.Collectable = GetAbstractTypeID("Collectable");
		idObj.SquadLuckyCache = GetAbstractTypeID("SquadLuckyCache");
		idObj.GuardSquad = GetAbstractTypeID("GuardSquad");
		idObj.SquadBuildSiteLoose = GetAbstractTypeID("SquadBuildSiteLoose");
		idObj.BerzerkTool = GetAbstractTypeID("BerzerkTool");
		idObj.DangerSquad = GetAbstractTypeID("DangerSquad");
		idObj.RealmSquadControlPointConstruction = GetAbstractTypeID("RealmSquadControlPointConstruction");
		idObj.CorruptedSquadControlPointConstruction = GetAbstractTypeID("CorruptedSquadControlPointConstruction");
	}
	
	// Load from xml data file
	public bool LoadXml(XmlElement root) {
		
		bool success = true;
		mItemTypes = new List<FItemType>();
		mItemTypesDictionary = new Dictionary<string, FItemType>();
		mNextID = 0;

		mAbstractTypes = new Dictionary<string, FAbstractType>();
		
		// Cache off common abstract type IDs
		GetOrCreateAbstractTypeID("All");
		GetOrCreateAbstractTypeID("None");
		mAutoAttackableID = GetOrCreateAbstractTypeID("AutoAttackable");
		mMeleeAttackableID = GetOrCreateAbstractTypeID("MeleeAttackable");
		mRangeAttackableID = GetOrCreateAbstractTypeID("RangeAttackable");
		mBuildingID = GetOrCreateAbstractTypeID("Building");
		
		foreach (XmlNode node in root.ChildNodes) {
			
			// Ignore all but element nodes
			if (node.NodeType != XmlNodeType.Element)
				continue;
			
			FItemType itemType = null;
			XmlElement xmlElement = node as XmlElement;
			
			// A Parent type must already be loaded, so it has to appear earlier in the file.
			// Otherwise the element is skipped without marking the load as failed.
			string name = xmlElement.GetAttrib<string>("Parent", string.Empty);
			if (!string.IsNullOrEmpty(name)) {
				FItemType tempType = GetDefaultType(name);
				if (tempType != null) {
					// The child starts as a copy of its parent and then loads its own element into
					// that copy.
					itemType = tempType.DeepCopy(null);
				} else {
					continue;
				}
			}
			
			if (itemType == null) {
				itemType = new FItemType();
				if (itemType == null)
					continue;
			}
			
			// Remember and consume unique id
			itemType.ID = mNextID;
			
			// Load type
			bool itemLoaded = itemType.LoadXml(this, xmlElement);
			if (itemLoaded == true) {
				mItemTypes.Add(itemType);
				// Dictionary.Add throws on a duplicate name, which aborts the whole load.
				mItemTypesDictionary.Add(itemType.Name, itemType);
				
				// Link to each relevant abstract type
				foreach (int abstractTypeID in itemType.AbstractTypes)
				{
					List<FItemType> matchingTypes = GetItemTypesWithAbstractType(abstractTypeID);
					
					// Add new collection if there weren't any previously
					if (matchingTypes == null)
					{
						matchingTypes = new List<FItemType>();
						mTypesForAbstractType[abstractTypeID] = matchingTypes;
					}
					
					matchingTypes.Add(itemType);
				}
				
				// Consume id
				mNextID++;
			} else {
				success = false;
			}
		}

				
		// Cross references and cached IDs are set up only when every element loaded. After a
		// failure, AbstractTypeIDs keep their previous values and WildcardItemType is not updated.
		if (success) {
			// Allow types to fixup cross references to other types, now that all types are loaded
			for (int i = 0; i < mItemTypes.Count; i++) {
				mItemTypes[i].FixupLoad(this);
			}
			
            // Null if the data defines no type named Wildcard.
            WildcardItemType = GetDefaultType("Wildcard");

			CacheAbstractTypes();
		}
		
		return success;
	}

	public int GetNumDefaultTypes() {
		if (mItemTypes == null) {
			return 0;
		} else {
			return mItemTypes.Count;
		}
	}
	
	/// <summary>
	/// Requires a prior LoadXml. A null name is answered here because Dictionary.TryGetValue throws
	/// on a null key.
	/// </summary>
	public FItemType GetDefaultType(string name) {
		if (name == null)
			return null;
	
		FItemType result;
		if (mItemTypesDictionary.TryGetValue(name, out result) == true) {
			return result;
		} else {
			return null;
		}
	}

	/// <summary>
	/// Linear scan over all abstract types. Returns null for an unknown ID.
	/// </summary>
	public string GetAbstractTypeName(int id) {
		foreach (KeyValuePair<string, FAbstractType> item in mAbstractTypes) {
			if (item.Value.ID == id) {
				return item.Value.Name;
			}
		}
		return null;
	}
	
	// Get abstract type id for string name, or -1 if not found
	public int GetAbstractTypeID(string name) {
		if (name == null)
			return -1;

		FAbstractType result;
		if (mAbstractTypes.TryGetValue(name, out result) == true) {
			return result.ID;
		} else {
			return -1;
		}
	}

	
	// Get (or create) abstract type id for string name
	public int GetOrCreateAbstractTypeID(string name) {

		// name must not be null, as TryGetValue throws on a null key. Repeated calls with the same
		// name return the same ID.
		FAbstractType result;
		if (mAbstractTypes.TryGetValue(name, out result) == true) {
			return result.ID;
		}
		
		result = new FAbstractType();
		result.Name = name;
		result.ID = mNextAbstractTypeID;
		mAbstractTypes.Add(result.Name, result);
		mNextAbstractTypeID++;
		return result.ID;
	}

	public List<FItemType> RollItems(FPlayer player, FLootTable loot, FTriggerManager triggers = null, FSquad squad = null) {

		if (loot == null)
			return null;
		
		// The result list is reused across calls and cleared here. A returned list stays valid
		// only until the next RollItems call, so callers that keep results must copy them.
		if (mLootResults == null) {
			mLootResults = new List<FItemType>();
		} else {
			mLootResults.Clear();
		}

		// Without explicit triggers, the world's trigger manager is used.
		FLootContext context = new FLootContext { Player=player, Squad=squad };
		if(triggers !=null) {
			context.Triggers = triggers;
		} else {
			context.Triggers = FApp.World.Triggers;
		}
		loot.Evaluate(context, mLootResults, FApp.World.Random);

		return mLootResults;
	}
	
	/// Given an abstract type ID, returns a list of all item types matching
	/// the abstract type.  THIS LIST SHOULD NEVER BE MODIFIED.
	/// (Returns null if no matching item types exist.)
	public List<FItemType> GetItemTypesWithAbstractType(string abstractType) {
		// An unknown name maps to -1, which normally finds no list and returns null.
		return GetItemTypesWithAbstractType(GetAbstractTypeID(abstractType));
	}
	
	/// <summary>
	/// The returned list is the cached index itself, shared with every caller.
	/// </summary>
	public List<FItemType> GetItemTypesWithAbstractType(int abstractTypeID) {
		List<FItemType> result = null;
		mTypesForAbstractType.TryGetValue(abstractTypeID, out result);
		return result;
	}
	
	public FItemType GetRandomTypeWithAbstractType(string abstractType) {
		int abstractTypeId = GetAbstractTypeID(abstractType);
		if (abstractTypeId < 0)
			return null;
			
		List<FItemType> types = GetItemTypesWithAbstractType(abstractTypeId);
		// A missing or empty list returns null here, so the index range below is never empty.
		if (types == null || types.Count <= 0)
			return null;

		// Draws from FRandom.Generic, not the world random source that RollItems uses.
		int index = FRandom.Generic.RangeIntExclusive(0, types.Count);
		return types[index];
	}
	
}

#endregion

#region FLazyPrefabPool

public class FLazyPrefabPool {
	
	protected Dictionary<string, GameObject> mPrefabs;
	protected string mFilename;

	public FLazyPrefabPool() { }

	// Create from xml file
	public static FLazyPrefabPool CreateFromXmlFile(string filename) {
		FLazyPrefabPool result = new FLazyPrefabPool();
		result.LoadXml(filename);
		return result;
	}
	
	// Load xml from data file
	public bool LoadXml(string filename) {
		
		mFilename = filename;
		
		// Load xml
		XmlElement xmlRoot = FUtil.LoadXmlAsset(filename);
		if (xmlRoot == null)
			return false;
		
		// Deserialize from xml
		if (LoadXml(xmlRoot) == false)
			return false;
		
		return true;
	}
	
	// Load from xml data file
	public bool LoadXml(XmlElement root) {
		
		mPrefabs = new Dictionary<string, GameObject>();
		
		bool success = true;
		foreach (XmlNode node in root.ChildNodes) {
			
			// Ignore all but element nodes
			if (node.NodeType != XmlNodeType.Element)
				continue;
			
			XmlElement xmlElement = node as XmlElement;
			
			// Entries without a Name or Prefab, or whose asset Resources.Load cannot find, are
			// skipped and do not make the load fail.
			string prefabName = xmlElement.GetAttribute("Name");
			if (string.IsNullOrEmpty(prefabName))
				continue;
			
			string assetPath = xmlElement.GetAttribute("Prefab");
			if (string.IsNullOrEmpty(assetPath))
				continue;

			GameObject prefab = Resources.Load(assetPath) as GameObject;
			if (prefab == null)
				continue;

			// A duplicate Name throws from Dictionary.Add.
			mPrefabs.Add(prefabName, prefab);
		}
		
		return success;
	}
	
	/// <summary>
	/// Requires a prior LoadXml. Returns null for an unknown name.
	/// </summary>
	public GameObject GetPrefab(string prefabName) {

		GameObject result;
		if (mPrefabs.TryGetValue(prefabName, out result) == true) {
			return result;
		}
		
		return null;
	}
	
	public GameObject GetObject(string prefabName) {
		GameObject prefab = GetPrefab(prefabName);
		if (prefab == null)
			return null;
		
		// Every call creates a new instance, and nothing is reused.
		GameObject instance = GameObject.Instantiate(prefab) as GameObject;
		
		return instance;
	}
	
	public void ReleaseObject(GameObject o) {
		// Destroys the instance outright. Unity defers the actual destruction until after the
		// current frame's update.
		GameObject.Destroy(o);
	}
}

#endregion


#region FLineRendererSegment

public class FLineRendererSegment {
	public Vector3 Position = Vector3.zero;
	public float StartTime = -1.0f;
}

#endregion
