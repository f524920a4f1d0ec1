/*
 * Holds one player's game state and answers the rules questions the rest of the game asks about
 * it. That state covers civ, alliances, per-player copies of item types, researches, resources,
 * population, squads and units, equipped cards and hero respawns. Construction runs Initialize,
 * which builds the local item-type copies and loads researches; ParseXML and the card and alliance
 * setup methods then fill in scenario data before StartGame. During play the world adds and
 * removes squads and units through AddSquad, RemoveSquad, AddUnit and RemoveUnit, which keep
 * population and item statistics in step, while CanTrain gates TrainSquad and TrainUnit, which pay
 * costs from the resource bucket. Update drives age-ups and hero respawns each tick, and many
 * virtual members return false, null or nothing here so subclasses can override them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using UnityEngine;
using ValviLix;

//===============================================================================
// A player of the game
// World is ID 0, Human is ID 1, and AI start at ID 2.
// Human does not have to be ID  1.
//===============================================================================
public class FPlayer
{
	//==============
	// Constructor
	//==============
	public FPlayer()
	{
		// Initialize is virtual, so a subclass override runs from this base constructor, before
		// the subclass constructor body. It also needs FApp.ItemTypeManager to exist, because it
		// sizes arrays and copies item types from it.
		Initialize();
	}

	//=====================
	// Public Enumerations
	//=====================
	public enum Indicator
	{
		Unknown,
		Player1,
		Player2,
	};

	/// <summary>
	/// IsWorld, IsHuman and IsAI read this value, whereas InitializeAlliances identifies the world
	/// only by player ID 0.
	/// </summary>
	public enum Types
	{
		None,	
		World, 	
		Human, 	
		AI,  
	}

	public enum Alliances
	{
		None,	// not relevant to currently selected player
		Self, 	// self
		Ally, 	// ally
		NonAlly, // not an ally. used by protoarmies
		Enemy, 	// enemy
		Neutral, // neutral - can't be attacked unless attacked first
	}

	//==================
	// Public Variables
	//==================
	public static int cDefaultNumCards = 5;

	//===================
	// Public Properties
	//===================
	public int ID 					{ get; set; }
	public string Name 				{ get; set; }
	public string VisibleName 		{ get; set; }
	public Color Color 				{ get; set; }
	/// <summary>
	/// Joins name and ID with no separator; straight after Initialize this yields "NoName-1".
	/// </summary>
	public string LogName			{ get { return Name+ID; } }
	public Types Type 				{ get; set; }
	public bool IsWorld 			{ get { return Type == Types.World; } }		
	public bool IsHuman 			{ get { return Type == Types.Human; } }
	public bool IsAI 				{ get { return Type == Types.AI; } }
	public FCiv Civ 				{ get; set; }
	public Vector3 CameraStart 		{ get; set; }	// world coords
	public bool HasCameraStart 		{ get; set; }	// whether camera start is valid
	public List<FUnit> Units 		{ get { return mUnits; } }
	public List<FUnit> UnitsTrained { get { return mUnitsTrained; } }
	public List<FUnit> UnitsKilled 	{ get { return mUnitsKilled;} }
	public bool HasUnits 
	{ 
		get 
		{
			// A null list and an empty list both report false.
			if( mUnits != null && mUnits.Count > 0 ) 
			{
				return true;
			}
			return false;
		}
	}
	public List<FSquad> Squads 				{ get { return mSquads; } }
	public List<FSquad> BadgedSquads 		{ get { return mBadgedSquads; } }
	/// <summary>
	/// AddSquad and RemoveSquad raise this whenever a badged squad type enters or leaves the list.
	/// Any assignment through this setter clears it, whatever value is passed.
	/// </summary>
	public bool BadgedSquadsChanged 
	{ 
		get { return mBadgedSquadsChanged; } 
		set { mBadgedSquadsChanged = false; }
	}
	public Dictionary<int, FCard> EquippedCards { get { return mEquippedCards; } }
	public List<FHeroRespawn> HeroRespawns { get { return mHeroRespawns; } }
	public float SquadPowerCooldownRateMultiplier { get; set; }		
	public float StunDamageMultiplier { get; set; }	
	public bool IsCityPlanner { get; set; }
	public float AIDifficulty { get; set; }
	public bool ForceAttack { get; set; }
	/// <summary>
	/// The base player refuses attack, train and build permission and ignores assignments;
	/// subclasses can override these members.
	/// </summary>
	public virtual bool AllowAttack 
	{ 
		get { return false; }
		set {} 
	}
	public virtual bool AllowTrain 	
	{ 
		get { return false; } 
		set {}
	}
	public virtual bool AllowBuild 	
	{ 
		get { return false; } 
		set {} 
	}
	public virtual bool HasAI 			
	{ 
		get { return false; } 
	}
	public float SalvageBonusMultiplier { get; set; }
	public bool HasMetamapBuildings 
	{ 
		get { return mMetamapBuildings != null && mMetamapBuildings.Count > 0; }
	}	
	/// <summary>
	/// Age only changes inside UpdateAge; writing NewAge records the requested age, which the next
	/// Update applies.
	/// </summary>
	public int Age { get { return mAge; } }
	public int NewAge { get { return mNewAge; } set { SetNewAge(value); } }
	public int Score 
	{ 
		get { return mScore; } 
		set 
		{
			mScore = value;
			// Only the controlling player's score changes flag the HUD for a refresh. When
			// FApp.World is null, no flag is set.
			if( FApp.World != null && FApp.World.ControlPlayer == this )
			{
				FApp.HUD.PageGame.UpdateScore = true;
			}
		} 
	}
	public int BonusScore 
	{ 
		get; set; 
	}
	public bool ObjectivesGameWin 	{ get { return mObjectivesGameWin; } set { mObjectivesGameWin = value; } }
	public bool TriggerLoss 		{ get { return mTriggerLoss; } 		set { mTriggerLoss = value; } }
	public FResourceBucket Resources 				{ get { return mResources; } }
	public FResourceBucket CollectedResources 		{ get { return mCollectedResources; } }
	public FResourceBucket SpentResources 			{ get { return mSpentResources; } }
	public float ResourceHandicap 	{ get { return mResourceHandicap; } set { mResourceHandicap = value; } }
	public int TrainCount 			{ get { return mTrainCount; } }
	public virtual int PopCap 	
	{ 
		get 
		{
			// A non-negative override wins over the accumulated cap: with override 50 and mPopCap
			// 80 the getter returns 50, while the default -1 falls through to mPopCap. Setting
			// PopCap writes only mPopCap, so it has no visible effect while an override is active.
			if( mPopCapOverride >= 0 )
			{
				return mPopCapOverride;
			}
			return mPopCap;
		} 
		set { SetPopCap(value); }
	}
	public int PopCount 			{ get { return mPopCount; } }
	public int FuturePopCount 		{ get { return mFuturePopCount; } set { mFuturePopCount = value;; } }
	/// <summary>
	/// Any assignment resets the override to -1, turning it off; a specific override value only
	/// comes from ParseXML, which writes the field directly.
	/// </summary>
	public int PopCapOverride 		{ get { return mPopCapOverride; } set { mPopCapOverride = -1; } }
	public FSquad InitialSpawnPointSquad 	{ get { return mInitialSpawnPointSquad; } }
    public float LastDamagedTime { get; set; } 
    public float LastAttackTime { get; set; } 
    /// <summary>
    /// Both times start at -20 in Initialize, so this reads -20 until damage or an attack time is
    /// recorded.
    /// </summary>
    public float LastBattleTime { get { return Mathf.Max(LastDamagedTime, LastAttackTime); } }
	public bool NoSquadsLost { get; set; }
	public int StartingFood { get; set; }
	public int StartingWood { get; set; }
	public int StartingStone { get; set; }
	public HashSet<FCardLevel> AppliedCardLevels { get; set; }
	
	
	//====================
	// Protected Variables
	//====================
	protected List<FItemType> mLocalItemTypes;
	/// <summary>
	/// Current members only; AddUnit, RemoveUnit, AddSquad and RemoveSquad keep these lists in step
	/// with population and active-count statistics.
	/// </summary>
	protected List<FUnit> mUnits;	
	/// <summary>
	/// History lists. A unit enters mUnitsTrained on AddUnit and mUnitsKilled on RemoveUnit, and
	/// neither list is pruned here, so a unit can appear in both.
	/// </summary>
	protected List<FUnit> mUnitsTrained;	
	protected List<FUnit> mUnitsKilled;	
	protected List<FSquad> mSquads;	 
	/// <summary>
	/// The subset of mSquads whose type is Badged, maintained alongside it by AddSquad and
	/// RemoveSquad.
	/// </summary>
	protected List<FSquad> mBadgedSquads;
	protected bool mBadgedSquadsChanged;
	protected FResourceBucket mResources;			// amounts + maximums
	protected FResourceBucket mCollectedResources;	// amounts only
	protected FResourceBucket mSpentResources;		// amounts only
	protected float mResourceHandicap;				// for giving easier amounts to easier difficulty levels humans/AI	
	protected int mScoreMultiplier;
	protected List<string> mTempStrings;
	protected int mTrainCount;						// how many items the AI trained overall
	/// <summary>
	/// Keyed by power name; a name appears after its first TrackPowerUse call. Created once with
	/// the object, so Initialize does not reset it; the same holds for the equipped cards and hero
	/// respawns below.
	/// </summary>
	protected Dictionary<string,int> mPowerUseCounts = new Dictionary<string, int>();
	/// <summary>
	/// Indexed by item type ID and sized to the default-type count at Initialize; every reader and
	/// writer ignores IDs outside that range.
	/// </summary>
	protected int[] mItemCounts;
	/// <summary>
	/// Goes up on AddUnit and AddSquad and down on RemoveUnit and RemoveSquad, while mItemCounts
	/// only goes up from those calls. This array counts what exists now; mItemCounts counts
	/// everything ever added.
	/// </summary>
	protected int[] mItemActiveCounts;
	protected int[] mItemKillCounts;
	/// <summary>
	/// The outer index is the player ID that owned the killed item type; TrackItemKill appends
	/// zero-filled arrays until that index exists.
	/// </summary>
	protected List<int[]> mItemKillCountsPerPlayer;
	/// <summary>
	/// Scratch list shared by GetAvailableBuildSiteCount and GetAvailableCastleSiteCount; each
	/// clears it before filling it from the world.
	/// </summary>
	protected List<FSquad> mTempBuildSites = new List<FSquad>();
	protected int mPopCap;							// how much overall pop capacity	
	protected int mPopCount;						// how much overall pop count
	protected int mFuturePopCount;					// use in AI thinking so it knows that buildings once done will support trained units
	protected int mPopCapOverride;					// for ignoring the civ's pop cap (if -1 use the cap value)
	protected Dictionary<int, FCard> mEquippedCards = new Dictionary<int, FCard>();
	/// <summary>
	/// Filled by InitializeAlliances and null until then. SetAlliance and the alliance queries read
	/// its Count, so alliances must be initialized before any of them is called.
	/// </summary>
	protected List<Alliances> mAlliances;			// indexed by player id, value is alliance level
	protected int mAge;								// current age of this player
	protected int mNewAge;							// age ups requested
	protected int mScore;							// game score
	/// <summary>
	/// Keyed by research name and rebuilt from the research data asset on each Initialize.
	/// </summary>
	protected Dictionary<string,FResearch> mResearches;	
	protected bool mObjectivesGameWin;				// flags win from objectives
	protected bool mTriggerLoss;	
	/// <summary>
	/// Kept so that RemoveBuildingResearches can unapply the same effects GiveBuildingResearches
	/// applied.
	/// </summary>
	protected List<FBuildingInfo> mMetamapBuildings;	// buildings per location	
	protected List<FHeroRespawn> mHeroRespawns = new List<FHeroRespawn>();
	/// <summary>
	/// Queue of pending trigger names, created on first use by AddTriggerNameAssignment and
	/// consumed by TrainSquad.
	/// </summary>
	protected List<FTriggerNameAssignment> mTriggerNameAssignments;
	/// <summary>
	/// The first squad of the initial-spawn abstract type added to this player; cleared only when
	/// that same squad is removed.
	/// </summary>
	protected FSquad mInitialSpawnPointSquad;

	//====================
	// Virtual Methods
	//====================
	public virtual void Initialize()
	{
		// ID -1 and the placeholder name mark a player not yet filled from data. Every list,
		// bucket and counter below is recreated, so calling Initialize again discards that state.
		ID				= -1;
		Name			= "NoName"; 
		VisibleName		= string.Empty;

		// ID of -1 means it was never loaded from file
		switch( Type ) 
		{		
			// The color follows the current Type. When Initialize runs from the constructor, Type
			// still holds its default None, so the default branch picks white.
			case Types.Human:	Color = FUtil.FromHex(Color, "23d3f9");	break;
			case Types.World:	Color = Color.yellow;					break;
			case Types.AI:		Color = FUtil.FromHex(Color, "c22b2b"); break;
			default:			Color = Color.white;					break;
		}	
		Civ 					= null;
		CameraStart 			= new Vector3(-1.0f, -1.0f, -1.0f);
		HasCameraStart 			= false;	
		IsCityPlanner 			= false;
		AIDifficulty 			= 0.0f;
		mLocalItemTypes			= new List<FItemType>();
		mUnits					= new List<FUnit>();
		mUnitsTrained			= new List<FUnit>();
		mUnitsKilled			= new List<FUnit>();
		mSquads					= new List<FSquad>();
		mBadgedSquads			= new List<FSquad>();
		mResources				= new FResourceBucket();
		mCollectedResources		= new FResourceBucket();
		mSpentResources			= new FResourceBucket();
		mResourceHandicap		= 1.0f;
		mScoreMultiplier		= 1;
		mTempStrings			= new List<string>();
		mAge					= 0;
		mNewAge					= 0;
		mScore					= 0;
		BonusScore				= 0;
		ObjectivesGameWin		= false;  
		TriggerLoss				= false;
        
		// stats
		mTrainCount 			= 0;	
		// All three statistic arrays share one length, the number of default item types at this
		// moment; types with IDs past that length are not counted.
		mItemCounts				= new int[FApp.ItemTypeManager.GetNumDefaultTypes()];		
		mItemActiveCounts		= new int[FApp.ItemTypeManager.GetNumDefaultTypes()];	
		mItemKillCounts			= new int[FApp.ItemTypeManager.GetNumDefaultTypes()];
		mItemKillCountsPerPlayer= new List<int[]>();			
		for( int i=0; i < FApp.ItemTypeManager.GetNumDefaultTypes(); i++ )
		{
			mItemCounts[i] = 0;
			mItemActiveCounts[i] = 0;
			mItemKillCounts[i] = 0;
		}

		mPopCap					= 0;
		mPopCount				= 0;
		mFuturePopCount			= 0;
		mPopCapOverride			= -1;
        
		// power
		SquadPowerCooldownRateMultiplier	= 1.0f;             
		StunDamageMultiplier				= 2.0f;

		// loot
		SalvageBonusMultiplier	= 1.0f;
		
		// info
		mInitialSpawnPointSquad		= null;

		// times
		LastDamagedTime			= -20.0f;
		LastAttackTime 			= -20.0f;
		NoSquadsLost			= true;
		StartingFood			= 0;
		StartingWood			= 0;
		StartingStone			= 0;
		AppliedCardLevels		= new HashSet<FCardLevel>();

		// These run last. Each local item-type copy and each research is given this player as its
		// owner, and CopyLocalItemTypes replaces any earlier copies.
		CopyLocalItemTypes();
		LoadResearches();
	}

	// ALLIANCES //////////////////////////////////////////////////////////////
	public static Alliances GetAllianceFromString(string alliance)
	{
		// Returns None for an invalid string or for any text that is not an exact, case-sensitive
		// enum member name, so callers cannot tell an explicit "None" from a parse failure.
		if( FUtil.Valid(alliance) == false )
		{
			return Alliances.None;
		}

		if( Enum.IsDefined(typeof(Alliances), alliance) == true )
		{
			return (Alliances)Enum.Parse(typeof(Alliances), alliance); 
		}

		return Alliances.None;	// failed
	}

	// XML PARSING ///////////////////////////////////////////////////////////
	public virtual void ParseXML(XmlElement root, FPlayerParams playerParams)
	{
		// An absent or empty Color attribute keeps the color chosen in Initialize.
		string color = root.GetAttrib("Color");
		if( !string.IsNullOrEmpty(color) )
		{
			Color = FUtil.ColorFromHex(color);
		}

		// A VisibleName attribute is a localization key looked up through FLoc; without one the
		// internal Name is shown.
		string visibleName = root.GetAttrib("VisibleName", string.Empty);
		if( FUtil.Valid(visibleName) )
		{
			VisibleName = FLoc.GetString(visibleName);
		}
		else
		{
			VisibleName = Name;
		}

		// pop cap addition
        int popCapAdd = root.GetAttrib("PopCapAddition", 0);
		// The bonus is added to the existing cap, so parsing twice adds it twice. PopCapOverride
		// is then written to the field directly, bypassing the property setter, which can only
		// reset it.
		mPopCap += popCapAdd;

		// pop cap override (This flag does not apply to Civ)
		mPopCapOverride = root.GetAttrib("PopCapOverride", -1);

		// default civ name
		if( playerParams != null && FUtil.Valid(playerParams.CivName) )
		{
			// A civ named in playerParams takes precedence, because Civ is then non-null and every
			// Civ child element below is ignored; otherwise the first Civ element sets it.
			Civ = FApp.CivManager.GetCiv(playerParams.CivName);			
		}		

		// parse
		foreach( XmlNode node in root.ChildNodes )
		{
			// Comments, whitespace and other non-element nodes are skipped.
			if( node.NodeType != XmlNodeType.Element ) 
			{
				continue;
			}
			XmlElement element = (XmlElement)(node as XmlElement); 
			if( element.Name == "Civ" && Civ == null )
			{
				string name = element.GetAttrib("Name",string.Empty);
				Civ = FApp.CivManager.GetCiv(name);						
			}
			else if( element.Name == "Resource" )
			{
				string name = element.GetAttrib("Name",string.Empty);
				int amount = element.GetAttrib("Amount",0);
				// A missing Maximum gives -1, which AdjustResourceMaximum treats as having no
				// maximum.
				int maximum = element.GetAttrib("Maximum",-1);
				// Resources are filtered by the civ only once one is known, so a Resource element
				// placed before the Civ element is accepted unchecked. Amounts go through the
				// handicap but are not counted as collected.
				if( Civ == null || Civ.IsValidResource(name) )
				{
					SetResourceAmount(name, (float)amount, (float)maximum, false, true); // do not count as collected, but do handicap
				}
			}
			else if( element.Name == "CameraStart" )
			{
				string position = element.GetAttrib("Position",string.Empty);
				if( FUtil.Valid(position) )
				{
					// A Position string takes priority over separate coordinates.
					CameraStart = FParse.ParseVector(position);
					HasCameraStart = true;
				}
				else if( element.HasAttribute("X") || element.HasAttribute("Y") )
				{
					// When an X or Y attribute is present, the coordinate form reads X and Z and
					// takes the height from the world's default camera height.
					float x = element.GetAttrib("X", 0.0f);
					float z = element.GetAttrib("Z", 0.0f);
					Vector3 p = new Vector3(x, FWorld.GetDefaultCameraHeight(), z);
					// A point within epsilon of the origin leaves the camera start unset.
					if( p.magnitude > FUtil.Epsilon )
					{
						CameraStart = p;
						HasCameraStart = true;
					}
				}
			}
		}
	}

	//==========
	// AI Logic
	//==========
	public virtual string GetStrategy()
	{
		return null;
	}
	
	// PROGRESSION CARDS /////////////////////////////////////////////////////////
	public virtual Dictionary<string, int> GetCardLevels()
	{
		return null;
	}

	public virtual void SetCardLevels(Dictionary<string, int> levels)
	{
	}

	//==========
	// AI Logic
	//==========

	public virtual string FindAIStrategyForSpecificCards(string civ, List<string> specificCards)
	{
		return string.Empty;
	}
	
	public virtual bool InitializeAIWithRandomStrategy(FRandom random = null)
	{
		return false;
	}
	
	public virtual bool InitializeAI(string filename)
	{
		return false;
	}

	//=================
	// DIPLOMACY LOGIC
	//=================
	public virtual void InitializeAlliances(int numberPlayers)
	{
		// Rebuilds the table for player IDs 0 to numberPlayers-1: the own ID gets Self, player 0
		// gets Neutral, and the rest get Enemy. For the world player, every other entry is
		// Neutral. With ID 2 and three players the table is Neutral, Enemy, Self; for ID 0 it is
		// Self, Neutral, Neutral. Allies only appear through later SetAlliance calls.
		if( mAlliances != null )
		{
			mAlliances.Clear();
		}
		else
		{
			mAlliances = new List<Alliances>();
		}

		for( int i=0; i < numberPlayers; i++ )
		{
			// The Self test comes first, so the world player still marks itself Self rather than
			// Neutral; a player whose ID is -1 or outside the range gets no Self entry.
			if( i == ID ) 
			{
				mAlliances.Add(Alliances.Self); 
			}
			else if( i == 0 || ID == 0 )	// the world is neutral to us; we are neutral to the world
			{
				mAlliances.Add(Alliances.Neutral); 
			}
			else
			{
				mAlliances.Add(Alliances.Enemy); 
			}
		}
	}

	public virtual void SetAlliance(int playerID, Alliances a)
	{
		// The own entry stays Self, and out-of-range IDs are ignored instead of growing the table.
		if( playerID == ID )
		{
			// can't set self
			return;
		}
		if( playerID < 0 || playerID >= mAlliances.Count )
		{
			return;
		}
		mAlliances[playerID] = a;
	}

	public Alliances GetAlliance(int playerID)
	{
		if( playerID < 0 || playerID >= mAlliances.Count )
		{
			return Alliances.None;
		}
		// Out-of-range IDs, including -1, report None.
		return mAlliances[playerID];	// method for external code to call
	}

	public bool IsAlly(int playerID)
	{
		if( playerID < 0 || playerID >= mAlliances.Count )
		{
			return false;
		}
		// Self counts as an ally, so ally-wide totals such as GetAllyWinLossValue include this
		// player itself.
		if( mAlliances[playerID] == Alliances.Self || mAlliances[playerID] == Alliances.Ally )
		{
			return true;
		}
		return false;	// method for external code to call
	}

	public bool IsEnemy(int playerID)
	{
		if( playerID < 0 || playerID >= mAlliances.Count )
		{
			return false;
		}
		if( mAlliances[playerID] == Alliances.Enemy )
		{
			return true;
		}
		return false;	// method for external code to call
	}

	public bool IsNeutral(int playerID)
	{
		if( playerID < 0 || playerID >= mAlliances.Count )
		{
			return false;
		}
		if( mAlliances[playerID] == Alliances.Neutral )
		{
			return true;
		}
		return false;	// method for external code to call
	}

	//=======================
	// ITEM TYPES AVAILABLITY
	//=======================
	public bool IsAvailable(string itemName)
	{
		// True as soon as one concrete type under the abstract name passes IsAvailable; an empty
		// list gives false.
		List<FItemType> its = FApp.ItemTypeManager.GetItemTypesWithAbstractType(itemName);
		for( int i=0; i < its.Count; i++ )
		{
			if( IsAvailable(its[i]) )
			{
				return true;
			}
		}
		return false;
	}

	public bool IsAvailable(FItemType it)
	{
		// Without a civ nothing is available; otherwise the civ must accept the item by name.
		if( it == null || Civ == null )
		{
			return false;
		}
		if( Civ.IsValidItem(it.Name) == false )
		{
			return false;
		}

		bool available = true;	// start optimistic
		// Only squad types of non-world players are further checked, against this player's local
		// copy, whose AvailableToBuild flag can differ from the shared definition. Units and
		// world-owned squads pass once the civ accepts them.
		if( it.IsSquad == true && IsWorld == false && available == true ) 
		{           
			FItemType uniqueIt = GetLocalItemType(it);	// get local item type
			if( uniqueIt.AvailableToBuild == false )
			{
				return false;
			}
		}
		return true;
	}

	public bool IsValidItem(FItemType it)
	{
		if( it == null || Civ == null )
		{
			return false;
		}
		return Civ.IsValidItem(it.Name);
	}
	
	public bool IsValidItem(int id)
	{
		if( Civ == null )
		{
			return false;
		}
		return Civ.IsValidItem(id);
	}
	
	// GET AN ITEM TYPE ///////////////////////////////////////////////////////
	public FItemType GetItemType(string name)
	{
		// Resolves the name to the shared default type, then swaps in this player's copy when one
		// exists, so callers see per-player modifications.
		return GetLocalItemType(FApp.ItemTypeManager.GetDefaultType(name));
	}

	public FItemType GetItemType(FItemType it)
	{
		return GetLocalItemType(it);
	}
	
	public void GetItemTypes(string itemType, List<FItemType> its, bool enforceValidItems = true)
	{
		int typeID = FApp.ItemTypeManager.GetAbstractTypeID(itemType);
		GetItemTypes(typeID, its, enforceValidItems);
	}

	public void GetItemTypes(int typeID, List<FItemType> its, bool enforceValidItems = true)
	{
		// The output list is appended to, never cleared. Each shared type is replaced by the local
		// copy before the civ validity filter, which enforceValidItems can turn off.
		List<FItemType> defaultItemTypes = FApp.ItemTypeManager.GetItemTypesWithAbstractType(typeID);
		if( defaultItemTypes == null )
		{
			return;
		}
		for( int i=0; i < defaultItemTypes.Count; i++ )
		{
			FItemType it = GetLocalItemType(defaultItemTypes[i]);
			if( enforceValidItems == true && IsValidItem(it) == false )
			{
				continue;
			}
			its.Add(it);
		}
	}

	public FItemType GetLocalItemType(FItemType canonicalIT)
	{
		if( canonicalIT == null )
		{
			return null;
		}
		// The local list is indexed by the shared type's ID, so lookups depend on
		// CopyLocalItemTypes having built it in the manager's list order. A missing list, a
		// shorter list or a null slot falls back to the shared type instead of failing.
		if( mLocalItemTypes == null || mLocalItemTypes.Count <= canonicalIT.ID )
		{
			return canonicalIT;
		}
		if( mLocalItemTypes[canonicalIT.ID] == null )
		{
			return canonicalIT;
		}
		return mLocalItemTypes[canonicalIT.ID];
	}

	protected void CopyLocalItemTypes()
	{
		if( mLocalItemTypes == null )
		{
			mLocalItemTypes = new List<FItemType>();		
		}
		else
		{
			mLocalItemTypes.Clear();
		}
        
		for( int i=0; i < FApp.ItemTypeManager.ItemTypes.Count; i++ )
		{
			FItemType modelIT = FApp.ItemTypeManager.ItemTypes[i];
			// Each shared type is deep-copied with this player as owner; a null copy is skipped.
			FItemType localIT = modelIT.DeepCopy(this);
			if( localIT == null )
			{
				continue;
			}
			localIT.Player = this;
			mLocalItemTypes.Add(localIT);
		}

		// Fixups run in a second pass, only after every copy is already in the list.
		for( int i = 0; i < mLocalItemTypes.Count; i++ )
		{
			mLocalItemTypes[i].FixupLoad(this);
		}
	}

	// ITEM TYPE CHANGES //////////////////////////////////////////////////////
	public void NotifyTypeChanges(FItemType it)
	{
		// Types that are not this player's local copies are ignored, so callers need to pass a
		// value from GetItemType or GetLocalItemType.
		if( mLocalItemTypes.Contains(it) == false )
		{
			return;
		}
		for( int i = 0; i < mSquads.Count; i++ )
		{
			// A squad is notified when its own type is the changed one, when it holds units of
			// that type, or when its units use a tool of that type.
			if( mSquads[i].Type == it || mSquads[i].ContainsUnitsOfType(it) == true || mSquads[i].UnitsUseToolOfType(it) == true )
			{
				mSquads[i].NotifyTypeChanges(it);
			}
		}
	}

	public virtual void NotifyDamageTaken(FSquad squad, FSquad attackingSquad, bool squadIsResponding)
	{
	}

	// RESEARCH ///////////////////////////////////////////////////////////////
	protected bool LoadResearches()
	{
		// Returns false when the data asset cannot be loaded, without touching mResearches.
		XmlElement root= FUtil.LoadXmlAsset("Data/Researches");
		if( root == null )
		{
			return false;
		}
		return LoadResearchesXml(root);
	}
	
	protected bool LoadResearchesXml(XmlElement root)
	{
		// success turns false if any Research element fails to load, but loading continues with
		// the rest.
		bool success = true;
		if( mResearches == null )
		{
			mResearches = new Dictionary<string, FResearch>();	
		}
		else
		{
			mResearches.Clear();
		}
		foreach( XmlNode node in root.ChildNodes )
		{
			if( node.NodeType != XmlNodeType.Element ) 
			{
				continue;
			}
			if( node.Name == "Research" )
			{
				FResearch r = new FResearch();
				bool loaded = r.LoadXml(node as XmlElement);
				if( loaded )
				{
					r.Player = this;
					// Dictionary.Add throws on a second research with the same name, so research
					// names in the data must be unique.
					mResearches.Add(r.Name, r);
				}
				else
				{
					success = false;
				}
			}
		}

		// Ranks are computed in a separate pass, only after every research is in the dictionary.
		foreach( KeyValuePair<string, FResearch> pair in mResearches )
		{
			FResearch r = pair.Value;
			if( r == null )
			{
                
				continue;
			}
			r.CalculateRank();
		}
        
		return success;
	}
	
	public FResearch GetResearch(string name)
	{
		if( FUtil.Valid(name) == false )
		{
            
			return null;
		}
		FResearch r;
		if( mResearches.TryGetValue(name, out r) == false )
		{
            
			return null;
		}
		return r;
	}
	
	public bool HasResearch(string name)
	{
		if( FUtil.Valid(name) == false )
		{
            
			return false;
		}
		FResearch r;
		if( mResearches.TryGetValue(name, out r) == false )
		{
            
			return false;
		}
		// A known research counts only while its Active flag is set; unknown or invalid names give
		// false.
		return r.Active;
	}

	public bool GrantResearch(string name)
	{
		if( FUtil.Valid(name) == false )
		{
            
			return false;
		}
		FResearch r;
		if( mResearches.TryGetValue(name, out r) == false )
		{
            
			return false;
		}
		if( r == null )
		{
			return false;
		}
		string text;	// Unused text
		// The purchase result is returned, and its message text is discarded.
		return r.Purchase(null, out text);
	}
	
	public FResearch FindChildResearch(FResearch r)
	{
		if( r == null )
		{
			return null;
		}
		// Returns the first research found whose Prereq names r. Dictionary order is unspecified,
		// so with several children any one of them may come back.
		foreach( KeyValuePair<string,FResearch> pair in mResearches )
		{
			FResearch child = pair.Value;
			if( child.Prereq == r.Name )
			{
				return child;
			}
		}
		return null;
	}	
	
	public int GetAbstractItemCount(string abstractTypeName)
	{
		// Sums lifetime counts over every concrete type under the abstract name, using the shared
		// types' IDs; an unknown name returns 0.
		int ID = FApp.ItemTypeManager.GetAbstractTypeID(abstractTypeName);
		if( ID == -1 )
		{
			return 0;
		}

		List<FItemType> its = FApp.ItemTypeManager.GetItemTypesWithAbstractType(ID);
		if( its == null )
		{
			return 0;
		}
				
		int count = 0;
		for( int i=0; i < its.Count; i++ ) 
		{
			count += GetItemCount(its[i]);	
		}
		return count;
	}

	public int GetItemCount(FItemType t)
	{
		if( mItemCounts == null ) 
		{
            
			return 0;
		}
		if( t == null ) 
		{
            
			return 0;
		}
		// IDs outside the array read as 0.
		if( t.ID < 0 || t.ID >= mItemCounts.Length ) 
		{
            
			return 0;
		}		
		return mItemCounts[t.ID];
	}
	
	public void TrackItem(FItemType t, int count=1)
	{
		if( t == null )
		{
            
			return;
		}
		if( mItemCounts == null )
		{
			return;
		}
		// Out-of-range IDs are dropped without error; count can be any integer the caller passes.
		if( t.ID >= 0 && t.ID < mItemCounts.Length ) 
		{
			mItemCounts[t.ID] += count;      
		}
	}

	// progress = current cost paid
	// research = full cost
	public bool IsResearching(FResearch researchType, out float progress)
	{
		// progress stays 0 unless a matching train action is found. Then it holds that action's
		// value, and the search stops at the first hit among this player's squads.
		progress = 0.0f;
		for( int i=0; i < mSquads.Count; i++ )
		{
			FSquad s = mSquads[i];
			if( s == null )
			{
				continue;
			}
			if( s.AI.IsTraining == false )
			{
				continue;
			}
			// Train actions are fetched by index, 0 to count-1, on each squad that reports
			// training.
			int count = s.AI.GetActionCountByType(FSquadAction.Types.Train);
			for( int c=0; c < count; c++ )
			{				
				FSquadActionTrain a = (FSquadActionTrain)s.AI.GetActionByType(FSquadAction.Types.Train, c, true);
				if( a == null )
				{
					continue;
				}
				if( a.GetResearchProgress(researchType, out progress) == true )
				{
					return true;
				}
			}
		}
		return false;
	}

	//===================================
	// MANAGE TRAINING OF SQUADS & UNITS
	//===================================
	protected bool MightTrain(FSquad s)
	{
		// Counts a squad that is currently training and either belongs to this player or is a
		// world-owned building; squads of other non-world players are excluded.
		if( s.Player != this )
		{
			if( s.Player.IsWorld == false )
			{
				return false;
			}
			if( s.Type.IsType(FApp.ItemTypeManager.BuildingID) == false )
			{
				return false;
			}
		}
		
		if( s.AI.IsTraining == false )
		{
			return false;
		}
		
		return true;
	}
	
	public int GetAbstractItemTrainingCount(string abstractTypeName)
	{
		int ID = FApp.ItemTypeManager.GetAbstractTypeID(abstractTypeName);
		if( ID == -1 )
		{
			return 0;
		}

		List<FItemType> its = FApp.ItemTypeManager.GetItemTypesWithAbstractType(ID);
		if( its == null )
		{
			return 0;
		}
				
		int count = 0;
		// Scans every squad in the world, not just this player's, so training in world-owned
		// buildings is included. Each concrete type is converted to this player's copy and passed
		// with this player to the squad's count.
		for( int i=0; i < FApp.World.Squads.Count; i++ )
		{			
			FSquad s = FApp.World.Squads[i];
			if( s == null ) 
			{
				continue;
			}

			if( MightTrain(s) == false )
			{
				continue;
			}

			for( int j=0; j < its.Count; j++ )
			{
				FItemType it = GetItemType(its[j]);
				count += s.AI.GetItemTrainingCount(it, this);
			}			
		}
		return count;
	}
	
	public int GetItemTrainingCount(FItemType it)
	{
		if( it == null ) 
		{
            
			return 0;
		}

		int ret = 0;			
		// Same scan as GetAbstractItemTrainingCount for a single type, using it exactly as passed.
		for( int i=0; i < FApp.World.Squads.Count; i++ )
		{
			FSquad s = FApp.World.Squads[i];
			if( s == null ) 
			{
				continue;
			}

			if( MightTrain(s) == false )
			{
				continue;
			}

			ret += s.AI.GetItemTrainingCount(it, this);
		}
		return ret;
	}
	
	//=====================================
	// MANAGE THE ACTIVE SQUADS & UNITS/IT
	//=====================================
	public int GetAbstractItemActiveCount(string typeName)
	{	
		int ID = FApp.ItemTypeManager.GetAbstractTypeID(typeName);
		if( ID == -1 )
		{
			return 0;
		}

		List<FItemType> its = FApp.ItemTypeManager.GetItemTypesWithAbstractType(ID);
		if( its == null )
		{
			return 0;
		}
				
		int count = 0;
		// Each concrete type is mapped to this player's copy before its active count is read.
		for( int i=0; i < its.Count; i++ ) 
		{
			FItemType it = GetItemType(its[i]);
			count += GetItemActiveCount(it);	
		}
		
		return count;
	}
	
	public int GetItemActiveCount(FItemType t)
	{
		if( mItemActiveCounts == null ) 
		{
            
			return 0;
		}
		if( t == null ) 
		{
            
			return 0;
		}
		if( t.ID < 0 || t.ID >= mItemActiveCounts.Length ) 
		{
            
			return 0;
		}		
		return mItemActiveCounts[t.ID];
	}
	
	public void TrackItemActive(FItemType t, int count=1)
	{
		if( t == null )
		{
            
			return;
		}
		if( mItemActiveCounts == null )
		{
			return;
		}
		// Mirrors TrackItem on the active array; unlike the lifetime count, UntrackItemActive
		// decrements it again.
		if( t.ID >= 0 && t.ID < mItemActiveCounts.Length ) 
		{
			mItemActiveCounts[t.ID] += count;	        
		}
	}
		
	public void UntrackItemActive(FItemType t)
	{
		if( t == null )
		{
            
			return;
		}
		if( mItemActiveCounts == null )
		{
			return;
		}
		
		// Decrements by one with no lower bound. AddUnit and AddSquad are paired with RemoveUnit
		// and RemoveSquad to keep increments and decrements matched.
		if( t.ID >= 0 && t.ID < mItemActiveCounts.Length ) 
		{
			mItemActiveCounts[t.ID] --;	        
		}
    }
	
	// Generically find all 'alive' units and check to see if they are of a certain type (Used for heroes)
	public int GetUnitAliveCount(string typeName)
	{
		// The abstract ID only validates the name. Matching uses IsType with the name itself and
		// counts units that are alive and not dying.
		int ID = FApp.ItemTypeManager.GetAbstractTypeID(typeName);
		if( ID == -1 )
		{
			return 0;
		}

		if( mUnits == null ) 
		{
            
			return 0;
		}
		
		int count = 0;
		for( int i=0; i < mUnits.Count; i++ )
		{
			if( mUnits[i] != null && mUnits[i].Alive == true && mUnits[i].Dying == false && mUnits[i].IsType(typeName) == true )
			{
				count++;	            
			}
		}
		return count;
	}
	
	public int GetAbstractItemKillCount(string abstractTypeName)
	{
		int ID = FApp.ItemTypeManager.GetAbstractTypeID(abstractTypeName);
		if( ID == -1 )
		{
			return 0;
		}

		List<FItemType> its = FApp.ItemTypeManager.GetItemTypesWithAbstractType(ID);
		if( its == null )
		{
			return 0;
		}
				
		int count = 0;
		for( int i=0; i < its.Count; i++ ) 
		{
			count += GetItemKillCount(its[i]);	
		}		
		return count;
	}
	
	public int GetAbstractItemKillCountOfPlayer(string abstractTypeName, int enemyPlayerID)
	{
		int ID = FApp.ItemTypeManager.GetAbstractTypeID(abstractTypeName);
		if( ID == -1 )
		{
			return 0;
		}

		List<FItemType> its = FApp.ItemTypeManager.GetItemTypesWithAbstractType(ID);
		if( its == null )
		{
			return 0;
		}
				
		int count = 0;
		// Sums kills of the concrete types under the name that were owned by player enemyPlayerID.
		for( int i=0; i < its.Count; i++ ) 
		{
			count += GetItemKillCountOfPlayer(its[i], enemyPlayerID);	
		}		
		return count;
	}
	
	public int GetItemKillCount(FItemType t)
	{
		if( mItemKillCounts == null ) 
		{
            
			return 0;
		}
		if( t == null ) 
		{
            
			return 0;
		}
		if( t.ID < 0 || t.ID >= mItemKillCounts.Length ) 
		{
            
			return 0;
		}		
		return mItemKillCounts[t.ID];
	}
	
	public int GetItemKillCountOfPlayer(FItemType t, int enemyPlayerID)
	{
		if( t == null ) 
		{
            
			return 0;
		}
		if( mItemKillCountsPerPlayer == null )
		{
			return 0;
		}

		// An enemy ID for which no kill was ever tracked reads as 0.
		if( enemyPlayerID < 0 || enemyPlayerID >= mItemKillCountsPerPlayer.Count )
		{
			return 0;
		}

		int[] itemCounts = mItemKillCountsPerPlayer[enemyPlayerID];
		if( itemCounts == null )
		{
			return 0;
		}
		
		if( t.ID < 0 || t.ID >= itemCounts.Length ) 
		{            
			return 0;
		}
		
		return itemCounts[t.ID];
	}
	
	public void TrackItemKill(FItemType t, int count=1)
	{
		if( t == null )
		{            
			return;
		}
		
		if( mItemKillCounts == null )
		{
			return;
		}

		// generic count
		if( t.ID >= 0 && t.ID < mItemKillCounts.Length ) 
		{
			// The per-type total is recorded first, whoever owned the killed type.
			mItemKillCounts[t.ID] += count;      	
		}
		// The owner is the killed type's player, so t needs a Player set, as local copies have.
		int enemyID = t.Player.ID;
		if( enemyID >= 0 )
		{		
			// Grows the per-player table up to enemyID with zeroed arrays. With Count 1 and
			// enemyID 3, arrays for indices 1, 2 and 3 are appended before the kill is added.
			for( int i=mItemKillCountsPerPlayer.Count; i <= enemyID; i++ )
			{
				int[] kills = new int[FApp.ItemTypeManager.GetNumDefaultTypes()];
				for( int c=0; c < FApp.ItemTypeManager.GetNumDefaultTypes(); c++)
				{
					kills[c] = 0;
				}

				mItemKillCountsPerPlayer.Add(kills);
			}

			// per player
			mItemKillCountsPerPlayer[enemyID][t.ID] += count;  
		}
	}

	// POWER USE TRACKING /////////////////////////////////////////////////////////
	public int GetPowerUseCount(string powerTypeName)
	{
		if( string.IsNullOrEmpty(powerTypeName) )
		{
			return 0;
		}
		// Unknown power names read as 0.
		if( mPowerUseCounts == null || mPowerUseCounts.ContainsKey(powerTypeName) == false )
		{
			return 0;
		}
		return mPowerUseCounts[powerTypeName];
	}
	
	public int GetPowerUseCount(FPowerEntry powerType)
	{
		if( powerType == null )
		{
			return 0;
		}
		return GetPowerUseCount(powerType.Name);
	}

	public void TrackPowerUse(FPowerEntry powerType, int count=1)
	{
		if( powerType == null )
		{
			return;
		}
		TrackPowerUse(powerType.Name, count);
	}

	public void TrackPowerUse(string powerTypeName, int count=1)
	{
		if( string.IsNullOrEmpty(powerTypeName) )
		{
			return;
		}
		if( mPowerUseCounts == null )
		{
			return;
		}
		// The first use of a name stores count itself and later uses add to it, so two calls with
		// count 1 give 2.
		if( mPowerUseCounts.ContainsKey(powerTypeName) == false )
		{
			mPowerUseCounts.Add(powerTypeName, count);
		}
		else
		{
			mPowerUseCounts[powerTypeName] += count;
		}
	}

	//=================================
	// ADD & REMOVE UNITS & SQUADS
	//=================================	
	// do not call directly. call world function.
	public virtual bool AddUnit(FUnit unit)
	{
		if( unit == null )
		{
			return false;
		}
		// A null or already-listed unit returns false before any counter changes, so a repeat call
		// cannot double the population figures.
		if( mUnits.Contains(unit) )
		{
			return false;
		}
		
		mUnits.Add(unit);
		// mUnitsTrained is a history list; a unit re-added after removal is not listed twice
		// there.
		if( mUnitsTrained.Contains(unit) == false )
		{
			mUnitsTrained.Add(unit);
		}
		// Lifetime and active counts both rise by one, then the type's population capacity and
		// population cost are added.
		TrackItem(unit.Type, 1);
		TrackItemActive(unit.Type, 1);
		mPopCap 		+= unit.Type.PopCapAddition;
		mPopCount 		+= unit.Type.PopCount;
		// The unit gets its owner's ID only after all bookkeeping is done.
		unit.SetPlayerID(ID);
		return true;
	}

	// do not call directly. call world function.
	public virtual bool RemoveUnit(FUnit unit)
	{
		if( unit == null )
		{
			return false;
		}
		if( mUnits.Contains(unit) == false )
		{
			return false;
		}
        
		// Reverses AddUnit's population changes, clamping each at zero; the lifetime count in
		// mItemCounts is left untouched.
		mPopCap 	-= unit.Type.PopCapAddition;
		if( mPopCap < 0 )
		{
			mPopCap = 0;
		}
		mPopCount 	-= unit.Type.PopCount;
		if( mPopCount < 0 )
		{
			mPopCount = 0;
		}
		UntrackItemActive(unit.Type);
		mUnits.Remove(unit);
		// Removed units are kept in mUnitsKilled whatever the reason they left, and their player
		// ID becomes -1.
		if( mUnitsKilled.Contains(unit) == false )
		{
			mUnitsKilled.Add(unit);
		}
		unit.SetPlayerID(-1);		
		return true;
	}

	// do not call directly. call world function.
	public virtual bool AddSquad(FSquad squad)
	{
		if( squad == null )
		{
            
			return false;
		}
		// A duplicate add returns false before any counter changes.
		if( mSquads.Contains(squad) )
		{
            
			return false;
		}
		
		mSquads.Add(squad);
		TrackItem(squad.Type, 1);
		TrackItemActive(squad.Type, 1);
		mPopCap 	+= squad.Type.PopCapAddition;
		mPopCount 	+= squad.Type.PopCount;
		// Badged squads are also listed in mBadgedSquads, and the change flag is raised.
		if( squad.Type.Badged == true )
		{
			mBadgedSquads.Add(squad);
			mBadgedSquadsChanged = true;
		}

		// Only the first squad of the initial-spawn type is remembered; later ones do not replace
		// it.
		if( squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.RefInitialSpawnSquad) && mInitialSpawnPointSquad == null )
		{
			mInitialSpawnPointSquad = squad;
		}

		// Effects are added before SetPlayer, and the UI node position is refreshed for the new
		// owner afterwards.
		AddSquadEffects(squad);
		squad.SetPlayer(this);
		squad.UpdateUINodePosition();
		return true;
	}

	// do not call directly. call world function.
	public virtual bool RemoveSquad(FSquad squad)
	{
		if( squad == null )
		{
            
			return false;
		}
		if( mSquads.Contains(squad) == false )
		{
            
			return false;
		}

		// check initial spawn point squad reference
		if( mInitialSpawnPointSquad == squad )
		{
			// The initial spawn reference is dropped only when this exact squad leaves.
			mInitialSpawnPointSquad = null;
		}

		// Effects come off first, while the squad still belongs to this player; SetPlayer(null) is
		// the last step.
		RemoveSquadEffects(squad);

		// badges
		if( squad.Type.Badged == true )
		{
			mBadgedSquads.Remove(squad);
			mBadgedSquadsChanged = true;
		}
		
		// pops
		mPopCap 	-= squad.Type.PopCapAddition;
		if( mPopCap < 0 )
		{
			mPopCap = 0;
		}
		mPopCount 	-= squad.Type.PopCount;
		if( mPopCount < 0 )
		{
			mPopCount = 0;
		}

		// track
		UntrackItemActive(squad.Type);
		// Like RemoveUnit, this reverses the active count and population but leaves the lifetime
		// count in place.
		mSquads.Remove(squad);
		squad.SetPlayer(null);		
		return true;
	}

	public virtual void AddSquadEffects(FSquad squad)
	{
		// The base version does nothing beyond the null check; subclasses can override both effect
		// hooks.
		if( squad == null )
		{
            
			return;
		}
	}
	
	public virtual void RemoveSquadEffects(FSquad squad)
	{
		if( squad == null )
		{
            
			return;
		}
	}	
	
	// SQUADS /////////////////////////////////////////////////////////////////
	public int GetSquadCount(string itemType)
	{
		int count = 0;
		for( int i=0; i < mSquads.Count; i++ )
		{
			if( mSquads[i].IsType(itemType) )
			{
				count ++;
			}
		}
		return count;
	}
	
	// move squads with this type to the squad list, starting at the first squad added
	public int GetSquads(string itemType, bool onlyIdle, List<FSquad> squads)
	{
		// Appends to squads without clearing it and returns the list's total size. A list already
		// holding 2 squads plus 3 matches returns 5, not 3.
		for( int i=0; i < mSquads.Count; i++ )
		{
			if( mSquads[i].IsType(itemType) )
			{
				// With onlyIdle, a matching squad is added only if its AI reports idle.
				if( onlyIdle == true )
				{
					if( mSquads[i].AI.IsIdle )
					{
						squads.Add(mSquads[i]);
					}
				}
				else
				{
					squads.Add(mSquads[i]);
				}
			}
		}
		return squads.Count;
	}

	// returns the first squad of a specific type found
	public FSquad GetFirstSquadOfType(string itemType)
	{
		// Returns the earliest-added match, since mSquads keeps insertion order.
		for( int i=0; i < mSquads.Count; i++ )
		{
			if( mSquads[i].IsType(itemType) )
			{
				return mSquads[i];				
			}
		}
		return null;
	}

	public virtual int GetSquadVacancyCount(string itemName, bool countTrainingUnits)
	{
		int vacancies = 0;
		for( int i=0; i < mSquads.Count; i++ )
		{
			if( mSquads[i].IsType(itemName) == false )
			{
				continue;
			}
			// With countTrainingUnits, GetNumberAvailableSlots is called with -1; otherwise slots
			// taken by training are excluded.
			if( countTrainingUnits == true )
			{
				vacancies += mSquads[i].GetNumberAvailableSlots(-1);
			}
			else
			{
				vacancies += mSquads[i].GetNumberAvailableSlotsExcludingTraining();
			}
		}
		return vacancies;
	}
	
	public virtual float GetSquadWinLossValue()
	{
		float ret = 0.0f;
		// Sum of each squad's own win/loss value; a player without squads scores 0.
		for( int i=0; i < mSquads.Count; i++ )
		{
			ret += mSquads[i].GetWinLossValue();
		}
		return ret;
	}
	
	public virtual float GetResourceWinLossValue()
	{
		// The resource contribution is the bucket's total amount across all resources.
		float ret = mResources.GetTotalAmount();
		return ret;
	}

	//=====================
	// GAME MANAGER EVENTS
	//=====================	
	// do not call directly. called by the game manager at start of game
	public virtual void StartGame()
	{
		// Collected and spent totals restart here, so resources granted during setup do not count
		// as collected.
		mCollectedResources.ClearAmounts();
		mSpentResources.ClearAmounts();

		for( int i=0; i < mSquads.Count; i++ )
		{
			mSquads[i].UpdateUINodePosition(); 
		}

		// give the civ's pop cap for its starting squads
		if( Civ != null )
		{
			// The civ's initial cap is added on top of caps from squads already added and any XML
			// PopCapAddition; calling StartGame twice adds it twice.
			mPopCap += Civ.InitialPopCap;
		}
	}

	// called by FSquad to allow players to maintain their own lists of targetable squads
	public virtual void	AddAITargetableSquad(FSquad squad)
	{
	}
	/// <summary>
	/// The base player keeps no targetable list; subclasses can override both methods.
	/// </summary>
	public virtual void	RemoveAITargetableSquad(FSquad squad)
	{
	}
	
	public virtual void Update(float deltaTime)
	{
		// Age changes are applied every tick, but hero respawn timers only advance while the world
		// is active.
		UpdateAge();
		if (FApp.World.Active)
			UpdateHeroRespawns(deltaTime);
		
	}

	//========================
	// MANAGE PURCHASED ITEMS
	//========================
	protected bool HasItemPrereqLimitPerTrainerSquad(FItemType it, FSquad trainerSquad, out string failMessage)
	{
		// A null item fails with an empty message. A null trainer passes, since there is nothing
		// to count against.
		failMessage = string.Empty;
		if( it == null )
		{
			return false;
		}
		if( trainerSquad == null )
		{
			return true;
		}

		int itemCountInParentByTrainer = 0;
		for( int i = 0; i < Squads.Count; i ++ )
		{
			// Counts this player's squads of the item's abstract type that were trained by this
			// trainer. The limit is exclusive: with PrereqItemTypeCount 2, a trainer with 2 such
			// squads is refused.
			int typeID = FApp.ItemTypeManager.GetAbstractTypeID(it.Name);
			if( Squads[i].TrainerSquadID == trainerSquad.ID && Squads[i].IsType(typeID) == true )
			{
				itemCountInParentByTrainer++;
			}
		}

		bool passed = itemCountInParentByTrainer < it.PrereqItemTypeCount;
		if( passed == false )
		{
			failMessage = FLoc.Format("Train.ItemTypePrereqNotMetLimitPerTrainerSquad", trainerSquad.Type.VisibleName, it.PrereqItemTypeCount);
		}
		return passed;
	}
	
	protected bool HasItemPrereqAvailableHeroesToPick(FItemType it, FSquad trainerSquad, out string failMessage)
	{
		failMessage = string.Empty;
		if( it == null )
		{
			return false;
		}
		
		// The trainer is not used. The check compares the number of unlocked hero units in the
		// player data with PrereqItemTypeCount and needs at least that many.
		List<FItemType> heroes = FApp.PlayerData.GetUnlockedUnitsOfType("HumanAvailableHero");

		bool passed = heroes.Count >= it.PrereqItemTypeCount;
		if( passed == false )
		{
			failMessage = FLoc.GetString("Train.ItemTypePrereqNotMetAvailableHeroesToPick");
		}
		return passed;
	}
	
	public bool HasItemPrereqs(FItemType it, FSquad trainerSquad, out string failMessage)
	{	
		failMessage = string.Empty;
		
		if( it == null )
		{
			return false;
		}
		
		// A set prereq function decides alone, and an unrecognised function value passes. Only
		// when no function is set is the named prereq item type checked, needing at least
		// PrereqItemTypeCount active items of it. Those failures leave failMessage empty, which
		// CanTrain then fills.
		if( it.PrereqFuncType != FItemType.PrereqFuncTypes.None )
		{
			if( it.PrereqFuncType == FItemType.PrereqFuncTypes.LimitPerTrainerSquad )
			{
				return HasItemPrereqLimitPerTrainerSquad(it, trainerSquad, out failMessage);
			}
			else if( it.PrereqFuncType == FItemType.PrereqFuncTypes.AvailableHeroesToPick )
			{
				return HasItemPrereqAvailableHeroesToPick(it, trainerSquad, out failMessage);
			}
		}
		else if( FUtil.Valid(it.PrereqItemType) )
		{
			// there exists another item type this it is dependent on. check count of item type.
			int count = GetAbstractItemActiveCount(it.PrereqItemType);			
			// check that this is a reasonabe amount
			return count >= it.PrereqItemTypeCount;
		}
		
		// passed
		return true;
	}
	
	//====================
	// MANAGE PURCHASABLE
	//====================
	public virtual bool CanResearch(FResearch research, FSquad trainerSquad, FResourceBucket overrideCost, bool prepaid, out string failMessage)
	{
		failMessage = string.Empty;

		if( research == null )
		{
			return false;
		}
		// Checks run in order: availability, one queued copy per research, trainer offers it,
		// affordability. The first failure sets the localized message.
		if( research.Available() == false )
		{
			failMessage = FLoc.Format("Research.NotAvailable", research.VisibleName);
			return false;
		}

		// only queue one of each research type
		float networkProgress = 0.0f;
		// A research already being trained in any of this player's squads cannot be queued again.
		if( IsResearching(research, out networkProgress) == true )
		{
			failMessage = FLoc.Format("Research.AlreadyResearching", research.VisibleName);
			return false;
		}

		// if trainer specified it cannot research something it does not offer to research
		if( trainerSquad != null )
		{
			// A trainer that does not offer the research refuses it; with no trainer this check is
			// skipped.
			if( trainerSquad.Type.HasResearch(research) == false )
			{
				failMessage = FLoc.Format("Research.WrongSquad", research.VisibleName, trainerSquad.Type.VisibleName);
				return false;
			}
		}

		// Prepaid requests skip the cost check; otherwise overrideCost, when given, replaces the
		// research's own cost.
		if( prepaid == false )
		{
			FResourceBucket cost = research.Cost;
			if( overrideCost != null )
			{
				cost = overrideCost;
			}

			if( mResources.CanPayAmount(cost) == false )
			{
				failMessage = FLoc.Format("Research.CannotAfford", research.VisibleName);
				return false;
			}
		}
		return true;
	}

	// called by the UI to check if at least one item in the trainer can be trained; currently only used on network game
	public bool CanTrainSomething()
	{
		string failMessage = string.Empty;
		// Looks for a living building of this player that has a train list.
		for( int i=0; i < mSquads.Count; i ++ )
		{
			FSquad s = mSquads[i];
			
			if( s.Alive == false || s.Dying == true )
			{
				continue;
			}

			// Only buildings can train things.
			if( s.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building) == false )
			{
				continue;
			}
			
			if( s.Type.HasTrains() == false )
			{
				continue;
			}
			
			// if it's already training, it obviously can train more things
			if( s.AI.IsTraining == true )
			{
				// A building that is already training returns true immediately, without checking
				// its items.
				return true;
			}
			
			// Otherwise each trainable item is tested with CanTrain at normal cost and with no
			// action ignored; the first success returns true.
			for( int t=0; t < s.Type.Trains.Count; t++ )
			{
				if( CanTrain(s.Type.Trains[t], s, null, false, -1, out failMessage) == true )
				{
					return true;
				}
			}
		}
		return false;
	}
	
	// NOTE:
	// overrideCost = cost to use instead of the default cost (some techs use this)
	// prepaid = true if resources already 'paid for' - like when loading from a save
	public virtual bool CanTrain(FItemType it, FSquad trainerSquad, FResourceBucket overrideCost, bool prepaid, int ignoreActionID, out string failMessage)
	{
		// Checks run in a fixed order, and the first failure returns false with a localized
		// message. The order is unlock override, population, age, availability, prereqs, campaign
		// and per-type caps, hero cap, trainer capacity and state, then cost.
		failMessage = string.Empty;

		if( it == null )
		{
			return false;
		}
		
		// An unlock override that is set and false blocks training ahead of every other check.
		if( it.UnlockOverrideSet == true && it.UnlockOverride == false )
		{
			failMessage = FLoc.Format("Train.NotAvailable", it.VisibleName);
			return false;
		}
		
		if( it.PopCount > 0 )
		{
			// Free population is cap minus current count minus reserved future count. With PopCap
			// 20, PopCount 15 and FuturePopCount 3 there are 2 free, so an item with PopCount 3 is
			// refused. Items with no population cost skip this; the message comes from the civ, so
			// Civ must be set here.
			int pips = PopCap - PopCount - FuturePopCount;
			if( it.PopCount > pips )
			{
				failMessage = FLoc.GetString(Civ.HitPopCapMessage);
				return false;
			}
		}
			
		// A negative PrereqAge means no age requirement; age 1 gets its own message, and every
		// other age shares the second one.
		if( it.PrereqAge >= 0 && Age < it.PrereqAge )
		{
			if( it.PrereqAge == 1 )
			{
				failMessage = FLoc.GetString("Train.AgePrereqNotMet1");
			}
			else
			{
				failMessage = FLoc.GetString("Train.AgePrereqNotMet2");
			}
			return false;
		}
			
		// should never need this if building list is set up correctly
		if( IsAvailable(it) == false )
		{
			failMessage = FLoc.Format("Train.NotAvailable", it.VisibleName);
			return false;
		}
		
		// check if we meet a prereq that this it would require
		if( HasItemPrereqs(it, trainerSquad, out failMessage) == false )
		{
			// Fills in a message when the prereq check failed without one, naming the configured
			// failure item type when it resolves.
			if( string.IsNullOrEmpty(failMessage) )
			{
				// some settings for training prohibition are done in world data prior toreading player prereqs which are done later.
				// this leaves it blank sometimes and we can't have that, so error message temporarily because if-statement logic now seems to be fixed.
				FItemType preit = GetItemType(it.PrereqFailItemType);
				if( preit != null )
				{
					failMessage = FLoc.Format("Train.ItemTypePrereqNotMet", preit.VisibleName);
				}
				else
				{
					failMessage = FLoc.Format("Train.NotAvailableYet", it.VisibleName);
				}
			}
			return false;
		}	
		
		// squad quotas for campaign
		// This is a campaign restriction only. Currently only used by armory.
		if( FApp.World.Style == FGameStyle.Types.Campaign && it.MaxCampaignCount >= 0 )
		{
			// This cap applies only in campaign style and only when MaxCampaignCount is
			// non-negative, counting active items under the item's name.
			int itemCount = GetAbstractItemActiveCount(it.Name);
			if( itemCount >= it.MaxCampaignCount ) 
			{
				failMessage = FLoc.Format("Train.HitCampaignSquadCap", it.VisibleName, it.MaxCampaignCount);
				return false;
			}
		}

		// a squad's max limit
		if( it.MaxCount >= 0 )
		{
			// MaxCount is checked twice, first against active items alone, then against active
			// plus in-training. With MaxCount 2, one active and one training, the second check
			// refuses a third.
			int itemCount = GetAbstractItemActiveCount(it.Name);
			if( itemCount >= it.MaxCount )
			{
				failMessage = FLoc.Format("Train.HitSquadCap", it.VisibleName, it.MaxCount);
				return false;
			}

			int itemTrainingCount = GetAbstractItemTrainingCount(it.Name);
			if( (itemCount + itemTrainingCount) >= it.MaxCount ) 
			{
				failMessage = FLoc.Format("Train.HitSquadTrainCap", it.VisibleName, it.MaxCount);
				return false;
			}
		}	
		
		// hero quotas
		if( FApp.World.HeroSquadCap >= 0 && it.IsSquad && it.IsType(FApp.ItemTypeManager.AbstractTypeIDs.MajorHero) ) 	
		{			
			// The hero cap applies only to squad types of the MajorHero abstract type when the
			// world sets a non-negative cap, and counts active MajorHero items.
			int heroCount = GetAbstractItemActiveCount("MajorHero");
			if( heroCount >= FApp.World.HeroSquadCap ) 
			{
				failMessage = FLoc.Format("Train.HitHeroSquadCap", FApp.World.HeroSquadCap);
				return false;
			}			
		}
		
		// trainer squad queueing prereqs
		if( trainerSquad != null )
		{
			if( trainerSquad.Type.CanTrain(it) == false )
			{
				failMessage = FLoc.Format("Train.TrainerSquadCannotTrainUnit", trainerSquad.Type.VisibleName, it.VisibleName);
				return false;
			}
			
			// ignoreActionID is forwarded to the slot count; the message differs for buildings and
			// other trainers.
			if( trainerSquad.IsFull() == true || trainerSquad.GetNumberAvailableSlots(ignoreActionID) <= 0 )    
			{
				if( trainerSquad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building) )
				{
					failMessage = FLoc.Format("Train.BuildingIsFull", trainerSquad.Type.VisibleName);
				}
				else
				{
					failMessage = FLoc.Format("Train.HeroIsFull", trainerSquad.Type.VisibleName);
				}
				return false;
			}

			if( trainerSquad.AI.IsResearching ) 
			{			
				// if you're already researching you can still queue more research if the research allows queueing
				FResearch r = trainerSquad.AI.GetFirstActiveResearch();
				// A trainer that is researching may still queue when its first active research
				// allows queues; upgrading always blocks.
				if( r != null && r.AllowQueues == false )
				{
					failMessage = FLoc.Format("Research.SquadIsResearching", trainerSquad.Type.VisibleName, r.VisibleName);
					return false;
				}
			}
			
			if( trainerSquad.AI.IsUpgrading ) 
			{			
				failMessage = FLoc.Format("Research.SquadIsUpgrading", trainerSquad.Type.VisibleName);
				return false;
			}
		}

		// enough resources
		if( prepaid == false )
		{
			// Same cost rule as CanResearch: prepaid skips it, and overrideCost replaces the
			// item's cost.
			FResourceBucket cost = it.Cost;
			if( overrideCost != null )
			{
				cost = overrideCost;
			}

			if( mResources.CanPayAmount(cost) == false )
			{
				if( it.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building) )
				{
					failMessage = FLoc.Format("Train.CannotAffordBuilding", it.VisibleName);
				}
				else
				{
					failMessage = FLoc.Format("Train.CannotAfford", it.VisibleName);
				}
				return false;
			}
		}
		return true;
	}

	// overrideCost = cost to use instead of the default cost (some techs use this)
	// prepaid = true if resources already 'paid for' - like when loading from a save
	public virtual FSquad TrainSquad(FItemType it, Vector3 position, float rotation, FSquad trainerSquad, 
									 FResourceBucket overrideCost, bool prepaid, bool ignorePrereqs, int ignoreActionID, out string failMessage)
	{
		// Validates type and tile, runs CanTrain unless ignorePrereqs, pays unless prepaid and
		// asks the world to create the squad. Then it applies the trainer link, facing, sound,
		// spawn effect, trigger name, stats, loot and rally move, in that order.
		failMessage = string.Empty;

		if( it == null || it.IsSquad == false )
		{
			failMessage = "Invalid ItemType or ItemType is not a squad.";
			return null;
		}

		// Types forced to the world can only be trained by the world player.
		if( it.ForceToWorld == true && this.IsWorld == false )
		{
			failMessage = "Not world player.";
			return null;
		}

		// The target tile must exist and pass IsPassable(1); these checks run even when
		// ignorePrereqs is true.
		FTerrainTile tile = FApp.World.GetTileFromWorldPoint(position);
		if( tile == null )
		{
			failMessage = "Invalid tile.";
			return null;
		}
		if( tile.IsPassable(1) == false )
		{
			failMessage = "Tile not passable.";
			return null;
		}

		// check prereqs
		if( ignorePrereqs == false )
		{
			// CanTrain receives the same override cost and prepaid flag, so its affordability
			// check matches what is paid below.
			if( CanTrain(it, trainerSquad, overrideCost, prepaid, ignoreActionID, out failMessage) == false )
			{
				return null;
			}
		}

		// pay the cost
		if( prepaid == false )
		{
			FResourceBucket cost = it.Cost;
			if( overrideCost != null )
			{
				cost = overrideCost;
			}
			// The cost is taken and recorded as spent before the world creates the squad, and the
			// HUD's resource sync for that amount is unblocked.
			if( mResources.PayAmount(cost) == false )
			{
				failMessage = "Cannot pay, but this should have been caught earlier.";
				return null;
			}
			mSpentResources.AdjustAmount(cost);
			FApp.HUD.PageGame.UnblockResourceSync(cost);
		}
		
		// create the squad
		FSquad newS = FApp.World.CreateSquad(it, position, this);
		if( newS == null )
		{
			failMessage = "World squad create failed.";
			return null;
		}

		// track the trainer squad id for when unit dies for queueing training queue to the next unit down the queue
		if( it.TrackTrainerSquad )
		{
			// The trainer's ID is stored only for types that track their trainer;
			// HasItemPrereqLimitPerTrainerSquad counts squads by this ID.
			if( trainerSquad != null )
			{
				if( trainerSquad != null )
				{
					if( trainerSquad != null )
					{
						newS.TrainerSquadID = trainerSquad.ID;
					}
				}
			}
		}
		
		// facing
		if( Mathf.Abs(rotation) > FUtil.Epsilon )
		{
			// rotation is in degrees and converted to radians; values within epsilon of zero keep
			// the default facing.
			newS.RotateFacing(rotation*Mathf.Deg2Rad);
		}
		
		// Spawn sounds play only for the controlling player's squads, while the spawn effect plays
		// for every player.
		if( FApp.World.ControlPlayer == this )
		{
			FApp.SoundManager.PlaySoundSet(it.SpawnSoundSet); 		
		}
		
		FImpactEffect effect = FImpactEffectManager.GetImpactEffect(newS.Type.SpawnEffect);			
		if( effect != null )
		{
			effect.SpawnOnTarget(newS);
		}

		// trigger name assignment
		if( mTriggerNameAssignments != null )
		{
			// Consumes the first pending assignment whose abstract type matches, so two
			// assignments for the same type name two successive squads in the order they were
			// added.
			for( int i = 0; i < mTriggerNameAssignments.Count; i ++ )
			{
				if( newS.IsType(mTriggerNameAssignments[i].ItemTypeID) )
				{
					newS.TriggerName = mTriggerNameAssignments[i].TriggerName;
					mTriggerNameAssignments.RemoveAt(i);
					break;
				}
			}
		}

		// record some stats
		mTrainCount ++;
		FApp.HUD.PageGame.UpdateResources = true;
		// The Score property flags the HUD only for the controlling player; the explicit flag here
		// sets it for any player.
		if( it.Score > 0 )
		{
			Score += it.Score;
			FApp.HUD.PageGame.UpdateScore = true;
		}

		// AI may have squads that have loot generated their inventories
		if( FUtil.Valid(it.CreateLootTable) && IsCityPlanner == true )
		{
			// Loot is generated only for city-planner players, and only when the type names a loot
			// table.
			newS.GenerateLoot(it.CreateLootTable, this, null);
		}

		// A coordinate equal to float.MaxValue means no rally point. Otherwise the squad runs to
		// the center of the rally tile under a fresh command ID.
		if( trainerSquad != null && trainerSquad.RallyAtTile.x < float.MaxValue && trainerSquad.RallyAtTile.y < float.MaxValue )
		{
			FTerrainTile destinationTile = FApp.World.Terrain.GetTile((int)trainerSquad.RallyAtTile.x, (int)trainerSquad.RallyAtTile.y);	
			if( destinationTile != null )
			{
				Vector3 destination = destinationTile.GetCenterInWorldCoords();
				newS.AI.DoMove(destination, -1, FApp.World.GetNextCommandID(), FSquadAction.MoveTypes.Run);
			}
		}
		
		return newS;
	}

	// overrideCost = cost to use instead of the default cost (some techs use this)
	// prepaid = true if resources already 'paid for' - like when loading from a save
	public virtual FUnit TrainUnit(FItemType it, Vector3 position, FSquad leaderSquad, FSquad trainerSquad, 
								   FResourceBucket overrideCost, bool prepaid, bool ignorePrereqs, int ignoreActionID, out string failMessage)
	{
		// Same sequence as TrainSquad for a unit attached to leaderSquad, but without the
		// world-only check, trainer link, facing, trigger names, loot or rally move.
		failMessage = string.Empty;

		if( it == null || it.IsUnit == false )
		{
			failMessage = "Invalid ItemType or ItemType is not a unit.";
			return null;
		}

		FTerrainTile tile = FApp.World.GetTileFromWorldPoint(position);
		if( tile == null )
		{
			failMessage = "Invalid tile.";
			return null;
		}
		if( tile.IsPassable(1) == false )
		{
			failMessage = "Tile not passable.";
			return null;
		}

		// check prereqs
		if( ignorePrereqs == false )
		{
			if( CanTrain(it, trainerSquad, overrideCost, prepaid, ignoreActionID, out failMessage) == false )
			{
				return null;
			}
		}

		// pay the cost
		if( prepaid == false )
		{
			FResourceBucket cost = it.Cost;
			if( overrideCost != null )
			{
				cost = overrideCost;
			}
			if( mResources.PayAmount(cost) == false )
			{
				failMessage = "Cannot pay, but this should have been caught earlier.";
				return null;
			}
			mSpentResources.AdjustAmount(cost);
			FApp.HUD.PageGame.UnblockResourceSync(cost);
		}

		// create the unit
		FUnit newU = FApp.World.CreateUnit(it, position, this, leaderSquad);
		if( newU == null )
		{
			failMessage = "World unit create failed.";
			return null;
		}

		if( FApp.World.ControlPlayer == this )
		{
			FApp.SoundManager.PlaySoundSet(it.SpawnSoundSet); 		
		}
		
		FImpactEffect effect = FImpactEffectManager.GetImpactEffect(newU.Type.SpawnEffect);			
		if( effect != null )
		{
			effect.SpawnOnTarget(newU, null, false);
		}

		// record some stats
		mTrainCount ++;
		FApp.HUD.PageGame.UpdateResources = true;

		if( it.Score > 0 )
		{
			Score += it.Score;
			FApp.HUD.PageGame.UpdateScore = true;
		}

		return newU;
	}
	
	//================
	// RESOURCE LOGIC
	//================
	public float GetCollectedResourceAmount(string name)
	{
		return mCollectedResources.GetAmount(name);
	}

	public float GetSpentResourceAmount(string name)
	{
		return mSpentResources.GetAmount(name);
	}

	public float GetResourceAmount(string name)
	{
		return mResources.GetAmount(name);
	}

	public float GetResourceAmount(int id)
	{
		return mResources.GetAmount(id);
	}

	// call for initial setup
	public virtual void SetResourceAmount(string name, float amount, float max, bool countAsCollected, bool handicap)
	{
		// The name is resolved to a resource ID through the resource manager.
		SetResourceAmount(FApp.ResourceManager.GetID(name), amount, max, countAsCollected, handicap);
	}

	public virtual void SetResourceAmount(int id, float amount, float max, bool countAsCollected, bool handicap)
	{
		// Sets the maximum first, then the amount. The handicap scales the stored amount: amount
		// 100 with handicap 0.5 stores 50.
		mResources.SetMaximum(id, max);
		float a = amount;
		if( handicap)
		{
			a *= mResourceHandicap;
		}
		mResources.SetAmount(id, a);
		// The positive test uses the unscaled amount, but the handicapped value is what is added
		// to the collected total.
		if( amount > 0.0f && countAsCollected )
		{
			mCollectedResources.AdjustAmount(id, a);
		}
		FApp.HUD.PageGame.UpdateResources = true;
	}

	// negative amount means subtract
	public virtual void AdjustResourceAmount(string name, float amount, bool handicap, bool countAsCollected=true)
	{
		AdjustResourceAmount(FApp.ResourceManager.GetID(name), amount, handicap, countAsCollected);
	}

	// negative amount means subtract
	public virtual void AdjustResourceAmount(int id, float amount, bool handicap, bool countAsCollected=true)
	{
		// Negative amounts are scaled by the handicap too, and they never count as collected,
		// since only positive amounts reach the collected bucket.
		float a = amount;
		if( handicap)
		{
			a *= mResourceHandicap;
		}
		mResources.AdjustAmount(id, a);
		if( amount > 0.0f && countAsCollected )
		{
			mCollectedResources.AdjustAmount(id, a);
		}
		FApp.HUD.PageGame.UpdateResources = true;
	}

	// refund a cancelled purchase: subtract from spent resources, and add to available resources
	public void RefundResources(FResourceBucket b)
	{
		// The same bucket is applied to both the available and the spent totals; no HUD sync
		// unblocking happens here.
		mResources.AdjustAmount(b);
		mSpentResources.AdjustAmount(b);
		FApp.HUD.PageGame.UpdateResources = true;
	}

	public bool CanPayResourceAmount(FResourceBucket b)
	{
		// A null cost is treated as affordable.
		if( b == null )
		{
			return true;
		}
		return mResources.CanPayAmount(b);
	}

	public bool PayResourceAmount(FResourceBucket b)
	{
		if( b == null )
		{
			return true;
		}
		// The HUD is flagged only when the payment succeeded.
		bool ret = mResources.PayAmount(b);
		mSpentResources.AdjustAmount(b);
		if( ret == true )
		{
			FApp.HUD.PageGame.UpdateResources = true;
		}
		return ret;		
	}

	public float GetResourceMaximum(string name)
	{
		return mResources.GetMaximum(name);
	}

	public void AdjustResourceMaximum(string name, float v)
	{
		// A maximum below -epsilon, such as the -1 default from ParseXML, means uncapped, and it
		// is left untouched.
		if( mResources.GetMaximum(name) < -1.0f*FUtil.Epsilon ) 
		{
			// this resource has no maximum
			return;
		}
		mResources.AdjustMaximum(name, v);
		FApp.HUD.PageGame.UpdateResources = true;
	}

	public void AdjustResourceMaximum(int id, float v)
	{		
		if( mResources.GetMaximum(id) < -1.0f*FUtil.Epsilon ) 
		{
			// this resource has no maximum
			return;
		}
		mResources.AdjustMaximum(id, v);
		FApp.HUD.PageGame.UpdateResources = true;
	}

	public virtual float GetAvailableResourceAmount(string name)
	{
		// The base player reports 0 for any resource; subclasses can override.
		return 0.0f;
	}

	public virtual float GetAvailableResourceAmount(int id)
	{
		return 0.0f;
	}

	//============
	// WORLD LOGIC
	//============
	// units
	public bool HasHurtUnits()
	{
		// Stops at the first unit below its maximum hitpoints.
		for( int i=0; i < mUnits.Count; i++)
		{
			if( mUnits[i].Hitpoints < mUnits[i].MaximumHitpoints )
			{
				return true;
			}
		}
		return false;
	}

	public bool HealUnits()
	{
		bool healed = false;
		for( int i=0; i < mUnits.Count; i++)
		{
			if( mUnits[i].Hitpoints < mUnits[i].MaximumHitpoints )
			{
				// Heals each hurt unit by its full maximum, and reports whether any unit was below
				// it.
				mUnits[i].DoHeal(mUnits[i].MaximumHitpoints);
				healed = true;
			}
		}
		return healed;
	}

	//=============
	// AI. LOGIC 
	//=============	
	[Conditional("FALSE")]
	public void Log(string text)
	{
	}

	public virtual void ActivateProtoArmy(string armyName, bool activate)
	{
	}

	public virtual void ResetArmies()
	{
	}

	public virtual void SetWave(string waveName)
	{
	}

	// to test if AI is working
	public virtual string GetStatusText()
	{
		// Summary of name, ID and squad count only.
		string ret = "Player: " + Name + ", ID=" + ID + ", #Sqds=" + mSquads.Count;
		return ret;
	}

	//==================
	// AVAILABLE LOGIC
	//==================
	// use these methods to tell how many free squads are left
	public int GetAvailableBuildSiteCount(bool owned, bool worldOwned)
	{
		int count = 0;
		// Owned sites are scanned only when at least one SquadBuildSite is active, which skips the
		// squad loop when there are none.
		if( owned && GetAbstractItemActiveCount("SquadBuildSite") > 0 )
		{
			for( int i=0; i < mSquads.Count; i ++ )
			{
				FSquad squad = mSquads[i];
				
				if( squad.Alive == false || squad.Dying == true )
				{
					continue;
				}

				if( squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadBuildSite) == false )
				{
					continue;
				}

				// Build sites that have guardians are skipped.
				if( squad.Guardians != null && squad.Guardians.Count > 0 )
				{
					// untaken squad has no guardians
					continue;
				}

				// A site linked to a control point counts only if this player owns the point and
				// the point is not under construction. When the site names a control-point type,
				// the point must also be of that type. Sites without a control point pass.
				if( squad.ControlPoint != null )
				{
					if( squad.ControlPoint.Player != this )
					{
						continue;
					}

					if( squad.ControlPoint.IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadControlPointConstruction) )
					{
						continue;
					}

					if( FUtil.Valid(squad.ControlPointItemType) && squad.ControlPoint.IsType(squad.ControlPointItemType) == false )
					{
						continue;
					}
				}
				
				count++;
			}
		}
		// World-owned loose sites are added without any of the filters above.
		if( worldOwned )
		{
			mTempBuildSites.Clear();
			FApp.World.GetMapSquads("SquadBuildSiteLoose", mTempBuildSites);
			count += mTempBuildSites.Count;
		}
		return count;
	}

	// player arg indicates whether to search for owned or unowned build sites
	public int GetAvailableCastleSiteCount(List<FSquad> returnList, bool countNoPlayerAsFail)
	{
		// Counts living control points with no guardians that this player can control, passing
		// countNoPlayerAsFail straight through. Matches are also appended to returnList when one
		// is given, without clearing it.
		int count = 0;
		mTempBuildSites.Clear();
		FApp.World.GetMapSquads("SquadControlPoint", mTempBuildSites);
		for( int i=0; i < mTempBuildSites.Count; i ++ )
		{
			FSquad squad = mTempBuildSites[i];
			
			if( squad.Alive == false || squad.Dying == true )
			{
				continue;
			}

			if( squad.Guardians != null && squad.Guardians.Count > 0 )
			{
				// untaken squad has no guardians
				continue;
			}

			if( squad.IsControlPointControllable(this, countNoPlayerAsFail) == false )
			{
				continue;
			}

			count++;
			if( returnList != null )
			{
				returnList.Add(squad);
			}
		}
		return count;
	}

	// AGE-UP LOGIC ///////////////////////////////////////////////////////////
	public void GiveBuildingResearches(List<FBuildingInfo> buildings)
	{
		if( buildings == null )
		{
			return;
		}
		
		// The list is stored so RemoveBuildingResearches can undo the same effects later.
		mMetamapBuildings = buildings;

		for( int b = 0; b < buildings.Count; b ++ )
		{
			FBuildingInfo metaBuilding = buildings[b];
			if( metaBuilding == null )
			{
				continue;
			}
			FBuildable metaBuildable;
			if( FApp.BuildManager.GetBuildable(metaBuilding.AggregateBuildableType, out metaBuildable) == true )
			{
 				// building gives the researches of every level up to its own
				for( int l = 0; l <= metaBuilding.BuildableLevel; l ++ )
				{
					int count;
					// For each building, effects of levels 0 through its own level are applied, so
					// a level 2 building applies levels 0, 1 and 2; levels without effect data are
					// skipped.
					if( metaBuildable.GetNumEffects(l, out count) == false )
					{
						continue;
					}
					for( int e = 0; e < count; e ++  ) 
					{
						FUpgradeEffect ue = metaBuildable.GetEffect(l, e);
						if( ue == null ) 
						{
							continue;
						}
						// Only player-property and item-type-property effects are applied here;
						// other effect kinds are ignored.
						if( ue is FUpgradeEffectPlayerProperty || ue is FUpgradeEffectItemTypeProperty )
						{
							ue.ApplyPlayer(this);									
						}
					}
				}
			}
		}
	}

	public void GiveBonusStartingResources()
	{
		// Bonus starting amounts bypass the handicap and do not count as collected; zero or
		// negative values add nothing.
		if( StartingFood > 0 )
		{
			AdjustResourceAmount(FApp.ResourceManager.ResourceIDs.Food, StartingFood, false, false);
		}
		if( StartingWood > 0 )
		{
			AdjustResourceAmount(FApp.ResourceManager.ResourceIDs.Wood, StartingWood, false, false);
		}
		if( StartingStone > 0 )
		{
			AdjustResourceAmount(FApp.ResourceManager.ResourceIDs.Stone, StartingStone, false, false);
		}
	}

	public void RemoveBuildingResearches()
	{
		if( mMetamapBuildings == null )
		{
			return;
		}

		// Starting amounts are snapshotted because unapplying effects can change them.
		int prevFood = StartingFood;
		int prevWood = StartingWood;
		int prevStone = StartingStone;
		for( int b = 0; b < mMetamapBuildings.Count; b ++ )
		{
			FBuildingInfo metaBuilding = mMetamapBuildings[b];
			if( metaBuilding == null )
			{
				continue;
			}
			FBuildable metaBuildable;
			if( FApp.BuildManager.GetBuildable(metaBuilding.AggregateBuildableType, out metaBuildable) == true )
			{
				// building removes the researches of every level up to its own
				for( int l = 0; l <= metaBuilding.BuildableLevel; l ++ )
				{
					int count;
					if( metaBuildable.GetNumEffects(l, out count) == false )
					{
						continue;
					}
					for( int e = 0; e < count; e ++  ) 
					{
						FUpgradeEffect ue = metaBuildable.GetEffect(l, e);
						if( ue == null ) 
						{
							continue;
						}
						// Unapplies the same effect kinds GiveBuildingResearches applied, over the
						// same level range.
						if( ue is FUpgradeEffectPlayerProperty || ue is FUpgradeEffectItemTypeProperty )
						{
							ue.UnapplyPlayer(this);	
						}
					}
				}
			}
		}

		// Each starting amount's change is pushed into the live resources. StartingFood falling
		// from 200 to 100 removes 100 food, again without handicap or collected counting.
		if( StartingFood != prevFood )
		{
			AdjustResourceAmount(FApp.ResourceManager.ResourceIDs.Food, StartingFood-prevFood, false, false);
		}
		if( StartingWood != prevWood )
		{
			AdjustResourceAmount(FApp.ResourceManager.ResourceIDs.Wood, StartingWood-prevWood, false, false);
		}
		if( StartingStone != prevStone )
		{
			AdjustResourceAmount(FApp.ResourceManager.ResourceIDs.Stone, StartingStone-prevStone, false, false);
		}
		// Clearing the list makes a second call do nothing.
		mMetamapBuildings = null;
	}

	public List<FBuildingInfo> GetMetamapBuildings()
	{
		return mMetamapBuildings;
	}

	public virtual void SetAndApplyEquippedCards(FPlayerParams playerParams)
	{
		// The dictionary is emptied even when playerParams is null, leaving no cards equipped.
		mEquippedCards.Clear();
		if( playerParams == null )
		{
			return;
		}
				
		// clear out the slots specified
		for( int i = 0; i < FPlayerData.DefaultNumberOfCardSlots; i++ )
		{
			// Slots 0 to DefaultNumberOfCardSlots-1 start empty, then the slots named by the
			// parameters are overwritten; named slots outside that range are added as well.
			mEquippedCards[i] = null;
		}

		// set the specified cards individually so we don't have to know anything about how many cards
		foreach( KeyValuePair<int, FCard> pair in playerParams.EquippedCards )
		{
			mEquippedCards[pair.Key] = pair.Value;
		}

		// Slot cards are applied first. The ambassador is applied afterwards with its XP and is
		// not placed in a slot.
		ApplyEquippedCards();

		// ambassador
		if( FUtil.Valid(playerParams.EquippedAmbassador) )
		{
			FCard ambassador = FApp.CardManager.GetCard(playerParams.EquippedAmbassador);
			if( ambassador != null )
			{
				ambassador.ApplyWithXP(this, playerParams.AmbassadorCardXP);
			}
		}
	}

	// PROGRESSION CARDS //////////////////////////////////////////////////////
	public virtual void ResetCardLevels(FCampaignLevel level, bool maintainPreviousLevel=false)
	{
	}
	
	public virtual void ChooseCards(FCampaignLevel level, bool apply=true, FRandom random = null)
	{
	}
	
	public virtual bool EquipCard(FCard card, int slot, int xp=-1)
	{
		// A card the civ rejects, a card locked for this player, or a consumable with no count
		// left is refused; a null card skips all three and clears the slot.
		if( Civ != null && card != null && Civ.IsValidCard(card) == false )
		{
			return false;
		}

		// check that card is unlocked
		bool unlocked = true;
		if( unlocked == true && card != null && card.IsLocked(this) )
		{
			return false;
		}

		if( card != null && card.Consumable && card.GetCount(this) <= 0 )
		{
			return false;
		}
		
		bool ret = false;
		// Only slots 0 to cDefaultNumCards-1 are accepted, which is 0 to 4 with the default of 5.
		if( mEquippedCards != null && slot >= 0 && slot < cDefaultNumCards )
		{
			if( card == null )
			{
				// Clearing a slot plays the sound of the card being removed, if it has one.
				if( mEquippedCards[slot] != null && FUtil.Valid(mEquippedCards[slot].SoundSet) )
				{
					FApp.SoundManager.PlaySoundSet(mEquippedCards[slot].SoundSet);
				}
				mEquippedCards[slot] = null;
			}
			else
			{
				// Equipping only fills the slot; ApplyEquippedCards is what applies the cards.
				mEquippedCards[slot] = card;
				if( FUtil.Valid(card.SoundSet) )
				{
					FApp.SoundManager.PlaySoundSet(card.SoundSet);
				}
			}
			ret = true;			
		}
		return ret;
	}
	
	public FCard GetCardInSlot(int slot)
	{
		// Slots that are absent from the dictionary return null.
		if( mEquippedCards != null && mEquippedCards.ContainsKey(slot))
		{
			return mEquippedCards[slot];
		}
		return null;
	}

	public bool IsCardEquipped(FCard card)
	{
		bool ret = false;
		if( mEquippedCards != null && card != null )
		{
			foreach( KeyValuePair<int,FCard> pair in mEquippedCards )
			{
				if( pair.Value == card )
				{
					ret = true;
					break;
				}
			}
		}
		return ret;
	}
	
	public int GetCardSlot(FCard card)
	{
		// Returns the key of the first slot holding this exact card object, or -1.
		int ret = -1;
		if( mEquippedCards != null )
		{
			foreach( KeyValuePair<int,FCard> pair in mEquippedCards )
			{
				if( pair.Value == card )
				{
					ret = pair.Key;
					break;
				}
			}
		}
		return ret;
	}
	
	public bool IsCardEquipped(string cardName)
	{
		bool ret = false;
		if( mEquippedCards != null )
		{
			foreach( KeyValuePair<int,FCard> pair in mEquippedCards )
			{
				// Matches by card name rather than by object.
				if( pair.Value != null && pair.Value.Name == cardName )
				{
					ret = true;
					break;
				}
			}
		}
		return ret;
	}
	
	public Dictionary<int, FCard> GetEquippedCards()
	{
		return mEquippedCards;
	}
	
	public int GetNumValidEquippedCards()
	{
		int ret = 0;
		foreach( KeyValuePair<int,FCard> pair in mEquippedCards )
		{
			// Counts slots holding a card with a valid name; empty slots are not counted.
			if( pair.Value != null && FUtil.Valid(pair.Value.Name) )
			{
				ret ++;
			}
		}
		return ret;
	}

	public virtual void EquipAndApplyBattlegroundCards(List<Valleza.Server.Data.FBattlegroundPlacement> bgcards)
	{
		if( bgcards == null )
		{
			return;
		}
		// Rebuilds both the respawn list and the equipped cards from the placements. Slots are
		// numbered consecutively over accepted cards, so a skipped placement leaves no gap.
		int slot = 0;
		mHeroRespawns.Clear();
		mEquippedCards.Clear();
		for( int i = 0; i < bgcards.Count; i ++ )
		{
			Valleza.Server.Data.FBattlegroundPlacement bgcard = bgcards[i];
			if( FUtil.Valid(bgcard.HeroName) )
			{
				FCard card = FApp.CardManager.GetCard(bgcard.HeroName);
				if( card != null )
				{
					// Placements whose card the civ rejects are skipped, and so are all of them
					// when the player has no civ.
					if( Civ == null || Civ.IsValidCard(card) == false )
					{
						continue;
					}
					// Cards whose item type is forced to the world are not applied here.
					if( card.ItemType.ForceToWorld == false )
					{
						// handled after creation by respawn system
						card.Apply(this);
					}
					// The placement's X and Z become the hero's initial spawn point at height 0,
					// and the slot number is used both as spawn order and as the age argument.
					Vector3 point = new Vector3(bgcard.X, 0, bgcard.Z);
					mEquippedCards[slot] = card;
					AddHeroRespawn(card.ItemType, slot, slot, point);
					slot ++;
				}
			}
		}
	}

	public virtual void ApplyEquippedCards()
	{
		string text = "================   Player (" + Name + ")  has these cards equipped\n";
		int order = 0;
		// Every card-driven respawn is rebuilt from the current slots.
		mHeroRespawns.Clear();
		foreach( KeyValuePair<int,FCard> pair in mEquippedCards )
		{
			if( pair.Value != null )
			{
				text += "slot " + pair.Key + "  (" + pair.Value.Name + ")\n";
				// Civ-rejected cards are skipped before numbering, so spawn order counts only
				// accepted cards, while the slot key is passed as the age argument.
				if( Civ != null && Civ.IsValidCard(pair.Value) == false )
				{
					continue;
				}
				// Cards forced to the world are not applied here, but still get a respawn entry.
				if( pair.Value.ItemType.ForceToWorld == false )
				{
					// handled after creation by respawn system
					pair.Value.Apply(this);
				}
				if( pair.Value.ItemType != null )
				{
					AddHeroRespawn(pair.Value.ItemType, order, pair.Key );
					order ++;
				}
			}
			else
			{
				text += "slot " + pair.Key + "  is empty\n";
			}
		}
		text += "================   and has these things available to build\n";
		for( int i=0; i < mLocalItemTypes.Count; i++ )
		{
			if( mLocalItemTypes[i].AvailableToBuild )
			{
				text += "   (" + mLocalItemTypes[i].Name + ")\n";
			}
		}
	}

	public virtual int GetCardXP(string cardName)
	{
		// The base player reports 1 for card XP and card cost, and GetCardCount returns the XP
		// value.
		return 1;	// some card legacy
	}

	public virtual int GetCardCount(string cardName)
	{
		return GetCardXP(cardName);	// some card legacy
	}

	public virtual int GetCardCost(string cardName)
	{
		return 1;	// some card legacy
	}

	public virtual int GetSumEquippedCardLevels(out bool fromRequired)
	{		
		int sum = 0;
		fromRequired = false;
		
		// equipped cards:	
		if( mEquippedCards == null ) 
		{
			return sum;
		}
		
		// Reads slots 0 to Count-1 by key and adds each non-empty card's level; fromRequired stays
		// false in this base version.
		for( int i = 0; i < mEquippedCards.Count; i++ ) 
		{
			if( mEquippedCards[i] == null )
			{
				continue;
			}
			sum += mEquippedCards[i].GetLevel(this);
		}
		return sum;
	}

	//======================
	// PRIVATE AGE-UP LOGIC
	//======================
	public void SetPopCap(int v)
	{
		// Writes the base cap directly, replacing what squads, units and the civ had added.
		mPopCap = v;
	}
	
	public void SetNewAge(int v)
	{
		// Only records the request; UpdateAge applies it on the next Update.
		mNewAge = v;
	}
	
	protected void UpdateAge()
	{
		// Nothing happens without a civ, or when the requested age equals the current one.
		if( Civ == null )
		{
			return;
		}

		if( mAge == mNewAge )
		{
			return;
		}

		// Any age change flags the resource panel.
		FApp.HUD.PageGame.UpdateResources = true;

		// only age up to new ages, not backwards
		if( mNewAge < mAge )
		{
			// A lower requested age is adopted at once, without celebration, squad upgrades or
			// sound.
			mAge = mNewAge;
			return; 
		}

		// age up
		mAge = mNewAge;
		
		// celebration ///////////////////////////
		FCivAge newAge = Civ.GetAge(mAge);
		// An age the civ does not define skips the celebration but still runs the squad upgrades
		// below.
		if( newAge != null )
		{
			// The celebration is placed at the resource panel when that panel is on stage,
			// otherwise at the fixed position 512, 512.
			UnityEngine.Vector2 pos = new UnityEngine.Vector2(512.0f, 512.0f);
			if( FApp.HUD.PageGame.ResourcePanel != null && FApp.HUD.PageGame.ResourcePanel.OnStage )
			{
				pos = FApp.HUD.PageGame.LocalToLocal(FApp.HUD.PageGame.ResourcePanel, UnityEngine.Vector2.zero);
			}
			if( FApp.World.ControlPlayer == this )
			{
				FApp.HUD.PageGame.TextCelebration(FLoc.Format("Player.AgeUp", newAge.VisibleName), newAge.VisualDefinition, 0, UnityEngine.Vector2.zero, pos, Color);
			}
			else if( FApp.World.UpdateNumber > 5 )
			{
				// Other players' age-ups are announced only after the world's update count passes
				// 5.
				FApp.HUD.PageGame.TextCelebration(FLoc.Format("OtherPlayer.AgeUp", VisibleName, newAge.VisibleName), newAge.VisualDefinition, 0, UnityEngine.Vector2.zero, pos, Color);
			}
		}
		///////////////////////////////////////////

		// NOW WE make a thorough pass thru our squads and see which need upgrade

		FSquad newSquad = null;
		string fail = string.Empty;		
		// Upgrades are chosen by civ name. Realm castles and citadels become citadels at age 1 and
		// fortresses at age 2, and Corrupted spires become bladed spires at age 1. Other civs get
		// no upgrades.
		for( int i=0; i < mSquads.Count; ++i )
		{
			FSquad s = mSquads[i];
			FItemType newType = null;
			if( Civ.Name == "Realm" )
			{
				if( s.IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadCastle) == false && s.IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadCitadel) == false ) 
				{
					continue;
				}

				if( mAge == 1 )
				{
					newType = GetItemType("SquadCitadel");
				}
				else if( mAge == 2 )
				{
					newType = GetItemType("SquadFortress");
				}
			}
			else if( Civ.Name == "Corrupted" )
			{
				if( s.IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadSpire) == false ) 
				{
					continue;
				}

				if( mAge == 1 )
				{
					newType = GetItemType("SquadBladedSpire");
				}
			}

			// A squad is skipped when no new type applies, when it already has that type, or when
			// the player cannot build it.
			if( newType == null || newType == s.Type || IsAvailable(newType) == false ) 
			{
				continue;
			}
			
			// HIT IT!
			FApp.World.UpgradeSquad(s, newType, this, true, true, true, true, out fail, out newSquad);
		}

		// The age-up sound plays for every player that ages up, not only the controlling one.
		FApp.SoundManager.PlaySoundSet("UI_Age_Up"); 
	}
    
	//=====================
	// WIN/LOSS CALCULATION
	//=====================
	public float GetRelativeWinLossValue()
	{
		// Ally total divided by enemy total: allies 300 and enemies 150 give 2.0. An enemy total
		// below epsilon returns 2 instead of dividing.
		float AllyWinLoss = GetAllyWinLossValue();
		float EnemyWinLoss = GetEnemyWinLossValue();

		// to not divide by 0
		if( EnemyWinLoss < FUtil.Epsilon )
		{
			// winning twice as good, hahahahaha
			return 2;
		}

		// just need to get a difference - the higher the better for the player
		float winloss = AllyWinLoss / EnemyWinLoss;
		return winloss;
	}

	public int GetAllyWinLossValue()
	{
		int ret = 0;
        // Sums over players 0 to NumberPlayers-1, skipping the world, with squad and resource
        // values each floored to an integer per player.
        for( int i=0; i < FApp.World.NumberPlayers; i ++ )
        {
            FPlayer p = FApp.World.GetPlayer(i);
            if( p.IsWorld ) continue;
            // IsAlly includes Self, so this player's own value is part of the ally total.
            if( IsAlly(p.ID) == false )
            {
                continue;
            }
            ret += Mathf.FloorToInt(p.GetSquadWinLossValue());
            ret += Mathf.FloorToInt(p.GetResourceWinLossValue());
        }		
		return ret;		
	}

	public int GetEnemyWinLossValue()
	{
		int ret = 0;		
        for( int i=0; i < FApp.World.NumberPlayers; i ++ )
        {
            FPlayer p = FApp.World.GetPlayer(i);
            if( p.IsWorld ) continue;
            // Only players marked Enemy count; neutral and allied players are left out.
            if( IsEnemy(p.ID) == false )
            {
                continue;
            }
            ret += Mathf.FloorToInt(p.GetSquadWinLossValue());
            ret += Mathf.FloorToInt(p.GetResourceWinLossValue());
        }
		return ret;		
	}

	// ASSIGN NAMES TO TRIGGER SQUADS TO BE SPAWNED LATER /////////////////////
	public void AddTriggerNameAssignment(string itemTypeName, string triggerName)
	{
		// Assignments with an unknown type name or an empty trigger name are dropped.
		int itemTypeID = FApp.ItemTypeManager.GetAbstractTypeID(itemTypeName);
		if( itemTypeID == -1 )
		{
			return;
		}
		if( string.IsNullOrEmpty(triggerName) )
		{
			return;
		}
		if( mTriggerNameAssignments == null )
		{
			mTriggerNameAssignments = new List<FTriggerNameAssignment>();
		}

		FTriggerNameAssignment nameAssign = new FTriggerNameAssignment();
		nameAssign.ItemTypeID = itemTypeID;
		nameAssign.TriggerName = triggerName;
		// Queued in order; TrainSquad removes each one as it names a squad.
		mTriggerNameAssignments.Add(nameAssign);
	}

	// HEROES AND RESPAWNS ////////////////////////////////////////////////////
	public bool AddHeroRespawn(FItemType heroType, int spawnOrder, int age, Vector3? initialSpawnPoint=null)
	{
		if( heroType == null )
		{
            
			return false;
		}

		// --------------------------------------------------------------------------
		// DEPRECATED
		// --------------------------------------------------------------------------
		// war camp respawn when researched - legacy thing that doesn't happen anymore
		if( FApp.World.ControlPlayer == this )
		{
			// For the controlling player only, a negative spawn order is refused for respawning
			// heroes, and a spawn order already in the list is refused.
			if( spawnOrder < 0 && heroType.Respawns == true )
			{
				return false;
			}
			for( int i=0; i < mHeroRespawns.Count; i++ )
			{
				if( mHeroRespawns[i].SpawnOrder == spawnOrder )
				{
					return false;
				}
			}
		}
		// --------------------------------------------------------------------------

		FHeroRespawn newHeroRespawn = new FHeroRespawn();
		// The entry is kept only if Start succeeds with this player, type, order and age.
		if( newHeroRespawn.Start(this, heroType, spawnOrder, age) == false )
		{
            
			return false;
		}

		// A null point leaves the initial spawn position unset.
		newHeroRespawn.InitialSpawnPosition = initialSpawnPoint;
		mHeroRespawns.Add(newHeroRespawn);

		return true;
	}

	public void ResetHeroRespawn(FItemType heroType) 
	{
		if( heroType == null )
		{
			return;
		}
		if( mHeroRespawns == null )
		{
			return;
		}
		
		// NoSquadsLost is cleared on every call with a hero type, even when no entry matches.
		NoSquadsLost = false;

		for( int i = 0; i < mHeroRespawns.Count; i ++ )
		{
			// Resets only the first entry of this hero type whose state is not Waiting.
			if( mHeroRespawns[i].HeroType.ID == heroType.ID && mHeroRespawns[i].State != FHeroRespawn.States.Waiting )
			{
				mHeroRespawns[i].Reset();
				break;
			}
		}
	}

	// SEARCH RESPAWN LIST FOR ITEM TYPE //////////////////////////////////////
	public FHeroRespawn GetHeroRespawnByBadgeID(int badgeID)
	{
		// Badge IDs are matched against spawn order, the value the card methods pass to
		// AddHeroRespawn.
		for( int i=0; i < mHeroRespawns.Count; i ++ )
		{
			if( mHeroRespawns[i].SpawnOrder == badgeID )
			{
				return mHeroRespawns[i];
			}
		}
		return null;
	}
	
	protected void UpdateHeroRespawns(float deltaTime)
	{
		bool removed = false;
		for( int i = 0; i < mHeroRespawns.Count; i ++ )
		{
			// Every entry is updated first. Completed entries are removed only when their hero
			// type does not respawn; respawning entries stay for the badge UI.
			mHeroRespawns[i].Update(deltaTime);

			// handle deletion of respawn object; completed respawns of respawning heroes are kept so the hero can be badged in the ui control panel
			if( mHeroRespawns[i].Complete == true )
			{
				if( mHeroRespawns[i].HeroType.Respawns == false )
				{
					// delete respawn if the hero does not respawn anymore
					mHeroRespawns.RemoveAt(i);
					removed = true;
					// Stepping back keeps the loop from skipping the entry that shifted into slot
					// i.
					i--; // dont skip
				}
			}
		}

		// The HUD badges are refreshed once after the loop, and only if something was removed.
		if( removed == true )
		{
			FApp.HUD.PageGame.RefreshHeroBadges();
		}
	}

	public void ClearHeroBadgeIDs()
	{
		// Resets badge IDs to -1 on every badged squad without taking them out of the list.
		for( int i=0; i < mBadgedSquads.Count; i ++ )
		{
			mBadgedSquads[i].BadgeID = -1;
		}
	}

	// DIFFICULTY MODIFIERS ///////////////////////////////////////////////////
	public virtual void SetAllowAttackResponse(bool v)
	{
	}

	// minimap icon managing //////////////////////////////////////////////////
	public virtual void AssignObjectiveMinimapIcon(string itemTypeName, string icon)
	{
		List<FItemType> its = new List<FItemType>();
		// Only this player's valid local copies of the type get the new icon, so other players'
		// copies keep theirs.
		GetItemTypes(itemTypeName, its, true);
		for( int i = 0; i < its.Count; i ++ )
		{
			its[i].MinimapIcon = icon;
		}
		// Every squad of this player then drops and re-adds its minimap icon, whether or not its
		// type changed.
		for( int i = 0; i < Squads.Count; i ++ )
		{
			Squads[i].RemoveMinimapIcon(false);
			Squads[i].AddMinimapIcon(false);
		}
	}
}
