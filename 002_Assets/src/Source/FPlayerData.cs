/*
 * Holds one player's saved progress and moves it between memory, an XML save file and snapshots
 * pushed by the server. The progress covers resources, lives, level and territory records, cards,
 * towers, unlocks, recipe inventory, options and session counters. Loading runs PreLoad, which
 * reads identity fields, then Load, which calls Init(true) to reset everything to defaults and
 * LoadXml to lay the stored values over them. Server context and delta events replace or patch the
 * in-memory maps, then PostServerLoad recomputes derived state. Save only raises flags and queues
 * callbacks; RealSave writes the file, and it does nothing until HasLoaded is set. Many mutators
 * raise a matching change event so listeners can refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using System.Xml;
using Valleza.Analytics.Events;
using Valleza.Server;
using Valleza.Server.Data;
using Valleza.Shared.Data;

public class FPlayerData
{
	public string BoatFVPLevel { get; set; }
	/// <summary>
	/// Written as the Version attribute of every save. On load, a stored version of 1 or less
	/// forces NumCardSlots back to the default. A stored GUID is used as-is only when the version
	/// is above 0.
	/// </summary>
	public static int CurrentVersion = 2;

    /// <summary>
    /// Filled lazily by GetPlayerBuildable, one entry per aggregate buildable type. Nothing in this
    /// class saves or loads it.
    /// </summary>
    protected Dictionary<string, FBuildable.BuildablePlayerData> mPlayerBuildables = new Dictionary<string, FBuildable.BuildablePlayerData>();

    /// <summary>
    /// Subscribes to the static server events so snapshots and deltas update this instance's maps.
    /// The handlers run for as long as the subscription lasts.
    /// </summary>
    public FPlayerData()
    {
        FServer.ContextReceived += OnContextReceived;
        FServer.DeltaReceived += OnDeltaReceived;
    }

    ~FPlayerData()
    {
        FServer.ContextReceived -= OnContextReceived;
        FServer.DeltaReceived -= OnDeltaReceived;
    }

	public static string LastSaveToken = string.Empty;

	public event System.Action PlayerXPChangedEvent;
	public event System.Action PlayerGoldChangedEvent;
	public event System.Action PlayerGemsChangedEvent;
	public event System.Action PlayerGoodsChangedEvent;
	public event System.Action PlayerManaChangedEvent;
	public event System.Action PlayerWaterChangedEvent;
	public event System.Action PlayerLivesChangedEvent;
	public event System.Action LevelsUnlockedChangedEvent;
	public event System.Action UnitsUnlockedChangedEvent;
	public event System.Action UpgradesUnlockedChangedEvent;
	public event System.Action UpgradesOwnedChangedEvent;
	public event System.Action NewThingsChangedEvent;
	public event System.Action ConsumablesChangedEvent;
	public event System.Action CardsUnlockedChangedEvent;
	public event System.Action CardLevelChangedEvent;
	public event System.Action SquadPowersUnlockedChangedEvent;
	public event System.Action InventoryChangedEvent;
	
	/// <summary>
	/// Each assignment builds a new FSaveFile for the path, using the active profile's IsDefault
	/// flag. PreInit or Init must therefore set Filename before PreLoad or RealSave touch
	/// mSaveFile.
	/// </summary>
	public string Filename
	{
		get { return mFilename; }
		set
		{
			mFilename = value;
			// The file object is rebuilt even when the same path is assigned again, as Init does
			// right after PreInit.
			mSaveFile = new FSaveFile( Filename, true, true, FProfileManager.ActiveProfile.IsDefault, true, null, null );
		}
	}

	protected int mVersion;
	protected FSaveFile mSaveFile;
	protected string mFilename;

	/// <summary>
	/// The bucket passed to InitResources is kept here as the template. mResources is a deep copy
	/// of it, so earning and spending never change the template.
	/// </summary>
	protected FResourceBucket mInitialResources;
	protected FResourceBucket mResources;
	/// <summary>
	/// Builds a new dictionary snapshot on each read, so changing the result does not touch the
	/// bucket. Returns null before InitResources has run.
	/// </summary>
	public Dictionary<string, float> Resources
	{
		get
		{
			Dictionary<string, float> dict = null;
			if ( mResources != null )
			{
				dict = mResources.ToDictionary();
			}
			return dict;
		}
	}

	/// <summary>
	/// Returns 0 until a bucket exists. Otherwise the stored float is cut to an int toward zero, so
	/// 12.9 gold reads as 12. Gems, Goods, Mana and Water below follow the same pattern.
	/// </summary>
	public int Gold
	{
		get
		{
			if ( mResources == null )
			{
				return 0;
			}
			return ( int ) mResources.GetAmount( FApp.ResourceManager.ResourceIDs.Gold );
		}
	}

	public int Gems
	{
		get
		{
			if ( mResources == null )
			{
				return 0;
			}
			return ( int ) mResources.GetAmount( FApp.ResourceManager.ResourceIDs.Gems );
		}
	}

	public int Goods
	{
		get
		{
			if ( mResources == null )
			{
				return 0;
			}
			return ( int ) mResources.GetAmount( FApp.ResourceManager.ResourceIDs.Goods );
		}
	}

	public int Mana
	{
		get
		{
			if ( mResources == null )
			{
				return 0;
			}
			return ( int ) mResources.GetAmount( FApp.ResourceManager.ResourceIDs.Mana );
		}
	}

	/// <summary>
	/// Reads the bucket maximum rather than the amount. That maximum is recalculated by
	/// CalculateResourceMaximums from the building data in mLevelInfo.
	/// </summary>
	public int MaxMana
	{
		get
		{
			if ( mResources == null )
			{
				return 0;
			}
			return ( int ) mResources.GetMaximum( FApp.ResourceManager.ResourceIDs.Mana );
		}
	}

	public int Water
	{
		get
		{
			if ( mResources == null )
			{
				return 0;
			}
			return ( int ) mResources.GetAmount( FApp.ResourceManager.ResourceIDs.Water );
		}
	}

	protected int mLives;
	/// <summary>
	/// The setter raises PlayerLivesChangedEvent on every assignment, even when the value does not
	/// change. It does not clamp; AddLife and CalculateLivesOnLoad keep the count at or below
	/// MaximumLives.
	/// </summary>
	public int Lives
	{
		get { return mLives; }
		set
		{
			mLives = value;
			if ( PlayerLivesChangedEvent != null )
			{
				PlayerLivesChangedEvent();
			}
		}
	}

	public static int DefaultMaximumLives = 5;
	public int MaximumLives { get; set; }

	public static float DefaultEffectVolume = 1.0f;
	public float EffectVolume { get; set; }

	public static float DefaultMusicVolume = 0.5f;
	public float MusicVolume { get; set; }

	public static float DefaultHintDelay = 6.0f;
	public float HintDelay { get; set; }

	public int CurrentStoryLevel { get; set; }

	public DateTime LifeRegenTime { get; set; }

	public DateTime ShowedAdCalendarTime { get; set; }
	public int ShowedAdAttemptCount { get; set; }
	public DateTime AskedToRateCalendarTime { get; set; }

	/// <summary>
	/// One life regenerates every 1800 seconds (30 minutes).
	/// </summary>
	public static int DefaultSecondsPerLife = 60 * 30;
	public int SecondsPerLife { get; set; }

	/// <summary>
	/// Set by Load after Init. RealSave returns without writing while this is false, so nothing can
	/// be saved before a load.
	/// </summary>
	public bool HasLoaded { get; set; }

	/// <summary>
	/// Save only sets these flags. RealSave clears both once a write has been started, and leaves
	/// them set when it returns early.
	/// </summary>
	public bool NeedSave { get; set; }
	public bool NeedServerSave { get; set; }
	/// <summary>
	/// Set when RealSave is called while the previous main-file write is still running. The next
	/// RealSave that gets past that check clears it.
	/// </summary>
	public bool QueuedSave { get; set; }
	public bool IsBuyer { get; set; }
	/// <summary>
	/// Recreated empty by ApplyUnlockedLevelWinEffects. Whatever the list holds after the
	/// previous-level win effects have run is then applied in order.
	/// </summary>
	public List<FEffectUnlockNextLevel> UnlockNextLevels;
	/// <summary>
	/// When true, RealSave returns before building any XML and PDLog does nothing.
	/// </summary>
	public bool BlockSaves;

	protected static List<int> mExtraPlayerLevelCheatGold =
		new List<int>( new int[] { 0, 600, 1900, 5100, 9600, 16100, 24700, 36200, 50700, 69300,
									92500, 120700, 154500, 194200, 239600 } );

	// Temping until IAP
	public static int TempRefillLivesCost = 50000;
	/// <summary>
	/// Gold price and number of turns used by TempRefillTurns.
	/// </summary>
	public static int TempRefillTurnsCost = 50000;
	public static int TempRefillTurnsAmount = 5;

	public bool HitpointBarsAlwaysOn { get; set; }
	public static bool DefaultHitpointBarsAlwaysOn = false;

	public bool ManualHints { get; set; }
	public static bool DefaultManualHints = false;

	public int Stars { get; set; }


	public string ComboServerSessionToken { get; set; }

	public float DoubleTapTimeout { get; set; }
	public static float DefaultDoubleTapTimeout = 0.5f;

	// Session
	public DateTime InstalledDateTime { get; set; }
	public string InstalledTimeZone { get; set; }

	public DateTime SessionStartDateTime { get; set; }
	public DateTime LastSessionDateTime { get; set; }
	public string LastSessionTimeZone { get; set; }
	public DateTime SessionSavedDateTime { get; set; }
	public bool SessionSavedDateTimeLocked { get; set; }

	public Guid PlayerGuid { get; set; }

	public int NumSessions { get; set; }
	public int TotalLevelAttempts { get; set; }
	public int TotalWins { get; set; }

	public int ConsecutiveDaysPlayed { get; set; }

	/// <summary>
	/// 86400 seconds, one day. CanSendGift uses it as the minimum gap between gifts to the same
	/// recipient.
	/// </summary>
	public static int DefaultSecondsBetweenSendingGifts = 60 * 60 * 24;

	public string RatedVersion{ get; set; }

	public int TipIndex { get; set; }
	public static int NumFriendTokensToUnlockEpisode = 3;
	public bool TaughtPrizeBox { get; set; }
	public int NumTimesInUpgradeFlow { get; set; }
	public static int MaxNumTimesInFullUpgradeFlow = 3;

	public int LastNewsItemSeen { get; set; }

	public bool TaughtBoosters { get; set; }

	public string MajorHero { get; set; }

	/// <summary>
	/// NumCardSlots is the total number of slots. NumCardSlotsUnlocked counts the open ones, and
	/// UnlockCardSlot raises it one at a time up to that total.
	/// </summary>
	public static int DefaultNumberOfCardSlots = 3;
	public static int InitialNumberOfCardSlots = 1;
	public int NumCardSlots { get; set; }
	public int NumCardSlotsUnlocked { get; set; }
	
	public DateTime LastOccupationTime { get; set; }
	public DateTime LastTributeCollectionTime { get; set; }

	public string LastCivPlayed { get; set; }
	public bool AmbassadorSlotUnlocked { get; set; }
	public static int cAmbassadorSlot = 5;

	/// <summary>
	/// Appended to a map's file name to name the win loot table loaded from that map's XML in
	/// FigureOutWinLoot.
	/// </summary>
	protected static string LootSuffix = "CheatWinLoot";

	public string LastSeenAttack { get; set; }

	public string LastSentAttackForTelemetry { get; set; }

	/// <summary>
	/// A key stored with false is treated the same as a missing key by IsUnitUnlocked. LoadXml
	/// replaces this dictionary outright, so a reference taken earlier from UnitsUnlocked can go
	/// stale. Several other dictionaries below are also replaced by LoadXml or OnContextReceived.
	/// </summary>
	protected Dictionary<string, bool> mUnitsUnlocked = new Dictionary<string, bool>();
	public Dictionary<string, bool> UnitsUnlocked
	{ get { return mUnitsUnlocked; } }

	protected Dictionary<string, bool> mUpgradesUnlocked = new Dictionary<string, bool>();
	public Dictionary<string, bool> UpgradesUnlocked
	{ get { return mUpgradesUnlocked; } }

	/// <summary>
	/// An upgrade counts as owned when its key is present with a value of 0 or more. Purchases get
	/// increasing order numbers from GetNextUpgradeOrder, while start-owned upgrades and the older
	/// UpgradesOwned save format use 0.
	/// </summary>
	protected Dictionary<string, int> mUpgradesOwnedOrder = new Dictionary<string, int>();
	public Dictionary<string, int> UpgradesOwnedOrder
	{ get { return mUpgradesOwnedOrder; } }

	/// <summary>
	/// Keys are a category prefix ("Unit", "Upgrade", "Card", "SquadPower") joined to a name, for
	/// example "UnitArcher". SetThingNew stores only true values and removes the key when an item
	/// is marked as seen.
	/// </summary>
	protected Dictionary<string, bool> mNewThings = new Dictionary<string, bool>();
	public Dictionary<string, bool> NewThings
	{ get { return mNewThings; } }

	protected Dictionary<string, FConsumableInfo> mConsumableInfo = new Dictionary<string, FConsumableInfo>();
	public Dictionary<string, FConsumableInfo> ConsumableInfo
	{ get { return mConsumableInfo; } }

	protected Dictionary<string, bool> mNonConsumableIAPs = new Dictionary<string, bool>();
	public Dictionary<string, bool> NonConsumableIAPs
	{ get { return mNonConsumableIAPs; } }

	/// <summary>
	/// Keyed by recipient user id. The value is the UTC time of the last gift to that recipient;
	/// CanSendGift and SetGiftSent use it.
	/// </summary>
	protected Dictionary<string, DateTime> mLastGiftSentTimes = new Dictionary<string, DateTime>();
	public Dictionary<string, DateTime> LastGiftSentTimes
	{ get { return mLastGiftSentTimes; } }

	protected Dictionary<string, string> mExperimentInit = new Dictionary<string, string>();
	public Dictionary<string, string> ExperimentInit
	{ get { return mExperimentInit; } }

	/// <summary>
	/// FPlayerCard.XP doubles as the card count, since GetCardCount returns it. IsCardUnlocked
	/// treats an entry with 0 XP as unlocked only for consumable cards.
	/// </summary>
	protected Dictionary<string, FPlayerCard> mCardsUnlocked = new Dictionary<string, FPlayerCard>();
	public Dictionary<string, FPlayerCard> CardsUnlocked
	{ get { return mCardsUnlocked; } }

	/// <summary>
	/// Keyed by tower name. SetTower removes the entry when its card is cleared, so an entry with
	/// an empty hero card is never kept.
	/// </summary>
	protected Dictionary<string, FTower> mTowers = new Dictionary<string, FTower>();
	public Dictionary<string, FTower> Towers
	{ get { return mTowers; } }

	protected Dictionary<string, bool> mSquadPowersUnlocked = new Dictionary<string, bool>();
	public Dictionary<string, bool> SquadPowersUnlocked
	{ get { return mSquadPowersUnlocked; } }

	protected Dictionary<string, bool> mCivsUnlocked = new Dictionary<string, bool>();
	public Dictionary<string, bool> CivsUnlocked
	{ get { return mCivsUnlocked; } }

	/// <summary>
	/// Returns a new list of the keys, so changing the list does not affect mCardsUnlocked.
	/// </summary>
	public List<String> CardNamesUnlocked
	{
		get
		{
			List<string> strings;
			if ( mCardsUnlocked != null )
			{
				strings = new List<String>( mCardsUnlocked.Keys );
			}
			else
			{
				strings = new List<String>();
			}
			return strings;
		}
	}

	protected Dictionary<string, int> mInventory = new Dictionary<string, int>();
	public Dictionary<string, int> Inventory { get { return mInventory; } }

	/// <summary>
	/// Net gain per recipe since the last ResetInventoryGains. Entries stay positive and are
	/// removed when they reach 0. mTotalInventoryGains is kept as the running sum of the same
	/// changes.
	/// </summary>
	protected Dictionary<string, int> mInventoryGains = new Dictionary<string, int>();
	public Dictionary<string, int> InventoryGains { get { return mInventoryGains; } }

	public int TotalInventoryGains { get { return mTotalInventoryGains; } }
	protected int mTotalInventoryGains = 0;

	/// <summary>
	/// Keyed by level name (the campaign level's AlternateKey). GetLevelInfo with createIfMissing
	/// adds entries on demand. OnContextReceived swaps in a whole new dictionary.
	/// </summary>
	protected Dictionary<string, FLevelInfo> mLevelInfo = new Dictionary<string, FLevelInfo>();
	public Dictionary<string, FLevelInfo> LevelInfo { get { return mLevelInfo; } }

	public int SessionLevelAttempts { get; set; }
	public int SessionWins { get; set; }

	// Replays
	public bool WonLastAttempt { get; set; }

	// Bubble for level ups
	public bool PlayerLeveledUp { get; set; }

	protected FPlayer mHumanPlayer;
	/// <summary>
	/// Created on first read and reused afterwards. It is the player passed to campaign requirement
	/// checks, loot evaluation and card upgrade counts.
	/// </summary>
	public FPlayer HumanPlayer
	{ get
		{
			if ( mHumanPlayer == null )
			{
				mHumanPlayer = new FPlayerHuman();
			}
			return mHumanPlayer;
		}
	}

	/// <summary>
	/// Stays null until RefreshMetamapPlayer runs; GetUpgradableHeroCount reads it.
	/// </summary>
	protected FPlayer mMetamapPlayer;
	public FPlayer MetamapPlayer
	{
		get { return mMetamapPlayer; }
	}

	/// <summary>
	/// CalculateOccupations does nothing until this many seconds have passed since
	/// LastOccupationTime. It also uses this as the size of each simulated time step.
	/// </summary>
	public static int DefaultSecondsBetweenOccupations = 10;
	
	/// <summary>
	/// The getter reads mResources with no null check, so InitResources must have run first. The
	/// setter acts only when the value changes. On a level-up it flags PlayerLeveledUp, grants the
	/// loot of each level crossed and rechecks campaign unlocks; the XP event fires on any change.
	/// </summary>
	public int PlayerXP
	{
		get
		{ return (int) mResources.GetAmount( "XP" ); }

		set
		{
			int oldXP = (int) mResources.GetAmount( "XP" );
			if ( oldXP != value )
			{
				// Levels are compared before and after the write. Going from level 3 to 5 makes
				// CheckPlayerLevelWinEffects grant the tables for levels 3 and 4.
				int oldLevel = GetPlayerLevel();
				mResources.SetAmount( "XP", value );
				int newLevel = GetPlayerLevel();
				if ( newLevel > oldLevel )
				{
					PlayerLeveledUp = true;
					CheckPlayerLevelWinEffects( oldLevel, newLevel );
					CheckCampaignRequirements();
				}
				if ( PlayerXPChangedEvent != null )
				{
					PlayerXPChangedEvent();
				}
			}
		}
	}

	/// <summary>
	/// Recomputes every resource maximum from the level records, which hold building data. It then
	/// raises every resource event except Lives, because any maximum may have changed.
	/// </summary>
	public void CalculateResourceMaximums()
	{
		mResources.CalculateMaximums<FLevelInfo>( mLevelInfo );
		if ( PlayerGoldChangedEvent != null )
		{
			PlayerGoldChangedEvent();
		}
		if ( PlayerGemsChangedEvent != null )
		{
			PlayerGemsChangedEvent();
		}
		if ( PlayerGoodsChangedEvent != null )
		{
			PlayerGoodsChangedEvent();
		}
		if ( PlayerManaChangedEvent != null )
		{
			PlayerManaChangedEvent();
		}
		if ( PlayerWaterChangedEvent != null )
		{
			PlayerWaterChangedEvent();
		}
		if ( PlayerXPChangedEvent != null )
		{
			PlayerXPChangedEvent();
		}
	}

	/// <summary>
	/// Collects buildings the player has built. A record counts when it has an aggregate buildable
	/// type and is either fully built, or under construction with a level above 0 (its earlier
	/// level still stands).
	/// </summary>
	public List<FBuildingInfo> GetLocalBuildingInfo()
	{
		List<FBuildingInfo> buildings = new List<FBuildingInfo>();
		IEnumerable<KeyValuePair<string, FLevelInfo>> buildingLevels = LevelInfo.Where( x =>
			( x.Value != null ) && x.Value.AggregateBuildableType.Valid() &&
			( ( x.Value.UpgradeState == FLevelInfo.LevelUpgradeState.Building ) ||
			  ( ( x.Value.UpgradeState == FLevelInfo.LevelUpgradeState.UnderConstruction ) && ( x.Value.BuildableLevel > 0 ) ) ) );

		foreach ( KeyValuePair<string, FLevelInfo> kvp in buildingLevels )
		{
			if ( kvp.Value != null )
			{
				buildings.Add( new FBuildingInfo( kvp.Value ) );
			}
		}

		return buildings;
	}

	/// <summary>
	/// Creates and stores an empty entry on the first request for a type, so later calls return the
	/// same object.
	/// </summary>
	public FBuildable.BuildablePlayerData GetPlayerBuildable( string aggregateBuildableType )
	{
		if ( mPlayerBuildables.ContainsKey( aggregateBuildableType ) )
		{
			return mPlayerBuildables[aggregateBuildableType];
		}

		FBuildable.BuildablePlayerData buildable = new FBuildable.BuildablePlayerData();
		mPlayerBuildables.Add( aggregateBuildableType, buildable );
		return buildable;
	}

	/// <summary>
	/// Builds a new map-layer player on each call and replaces the old one. It copies card levels
	/// from HumanPlayer, grants researches from the current buildings, then applies card effects;
	/// the card levels must be set before the effects are applied.
	/// </summary>
	public void RefreshMetamapPlayer()
	{
		mMetamapPlayer = new FPlayerHuman();
		mMetamapPlayer.Name = "MetamapPlayer";
		mMetamapPlayer.Civ = FApp.CivManager.GetCiv( "Realm" );
		mMetamapPlayer.SetCardLevels( HumanPlayer.GetCardLevels() );
		mMetamapPlayer.GiveBuildingResearches( GetLocalBuildingInfo() );
		ApplyCardUpgradeEffects( mMetamapPlayer );
	}

	/// <summary>
	/// Uses the first record whose aggregate type is "PlayerCastle". A castle under construction
	/// reports one level lower, floored at 0: level 3 under construction gives 2, and level 0 gives
	/// 0. With no castle it returns 0 and sets levelInfo to null.
	/// </summary>
	public int GetCastleLevel( out FLevelInfo levelInfo )
	{
		levelInfo = null;
		foreach ( KeyValuePair<string, FLevelInfo> kvp in mLevelInfo )
		{
			if ( kvp.Value.AggregateBuildableType.Valid() && ( kvp.Value.AggregateBuildableType == "PlayerCastle" ) )
			{
				levelInfo = kvp.Value;
				if ( kvp.Value.UpgradeState == FLevelInfo.LevelUpgradeState.UnderConstruction )
				{
					return Math.Max( kvp.Value.BuildableLevel - 1, 0 );
				}
				return kvp.Value.BuildableLevel;
			}
		}

		return 0;
	}

	/// <summary>
	/// Same castle search over a candidate opponent's levels. There is no construction adjustment,
	/// and it returns 0 when there is no castle.
	/// </summary>
	public int GetCandidateOpponentCastleLevel( FCandidateOpponent candidateOpponent )
	{
		foreach ( KeyValuePair<string, FCandidateOpponentLevel> kvp in candidateOpponent.Levels )
		{
			if ( kvp.Value.AggregateBuildableType.Valid() && ( kvp.Value.AggregateBuildableType == "PlayerCastle" ) )
			{
				return kvp.Value.BuildableLevel;
			}
		}

		return 0;
	}

	/// <summary>
	/// Returns the first record in dictionary order whose aggregate type matches, or null if none
	/// does.
	/// </summary>
	public FLevelInfo FindBuildingOfAggregateType( string aggregateType )
	{
		foreach ( KeyValuePair<string, FLevelInfo> kvp in mLevelInfo )
		{
			if ( kvp.Value.AggregateBuildableType == aggregateType )
			{
				return kvp.Value;
			}
		}

		return null;
	}

	/// <summary>
	/// Each loot collection may be null. Resources go through EarnResource, which updates stats and
	/// events. Recipes go through HandleGainRecipe, which requests a local save for each entry, and
	/// cards through UnlockCard. Entries with keys that fail Valid() are skipped.
	/// </summary>
	public void ApplyMatchLoot( FMatchLootCollection matchLoot )
	{
		if ( matchLoot.resources != null )
		{
			foreach ( KeyValuePair<string, int> kvp in matchLoot.resources )
			{
				if ( kvp.Key.Valid() )
				{
					EarnResource( kvp.Key, kvp.Value );
				}
			}
		}

		if ( matchLoot.recipes != null )
		{
			foreach ( KeyValuePair<string, int> kvp in matchLoot.recipes )
			{
				if ( kvp.Key.Valid() )
				{
					HandleGainRecipe( kvp.Key, kvp.Value );
				}
			}
		}

		if ( matchLoot.cards != null )
		{
			foreach ( KeyValuePair<FCard, int> kvp in matchLoot.cards )
			{
				UnlockCard( kvp.Key.Name, kvp.Value );
			}
		}
	}

	/// <summary>
	/// The string and int overloads resolve the resource type and pass it to the FResourceType
	/// version.
	/// </summary>
	public int GetResourceAmount( string resource )
	{
		FResourceType rType = FApp.ResourceManager.GetType( resource );
		return GetResourceAmount( rType );
	}

	public int GetResourceAmount( int resourceID )
	{
		FResourceType rType = FApp.ResourceManager.GetType( resourceID );
		return GetResourceAmount( rType );
	}

	/// <summary>
	/// "XP" reports progress within the current level, not the total. "Inventory" reports the
	/// number of distinct recipes, so {A:3, B:1} gives 2. Any other type reads the bucket, or 0
	/// before one exists.
	/// </summary>
	public int GetResourceAmount( FResourceType rType )
	{
		if ( rType.Name == "XP" )
		{
			return FApp.PlayerData.GetXPObtainedForNextLevel();
		}

		if ( rType.Name == "Inventory" )
		{
			return mInventory.Count;
		}

		int amount = 0;
		if ( mResources != null )
		{
			amount = ( int ) mResources.GetAmount( rType.ID );
		}
		return amount;
	}

	public int GetResourceMax( string resource )
	{
		FResourceType rType = FApp.ResourceManager.GetType( resource );
		return GetResourceMax( rType );
	}

	public int GetResourceMax( int resourceID )
	{
		FResourceType rType = FApp.ResourceManager.GetType( resourceID );
		return GetResourceMax( rType );
	}

	/// <summary>
	/// For XP the maximum is the XP span of the current level; PlayerLevelInfo[n].XP is the total
	/// needed to leave level n. With thresholds [100, 250, 450], level 1 gives 250 - 100 = 150 and
	/// level 0 gives 100.
	/// </summary>
	public int GetResourceMax( FResourceType rType )
	{
		if ( rType.Name == "XP" )
		{
			// A level at or above MaxLevel is clamped to MaxLevel - 1 so the table index stays in
			// range. The top level therefore reports the last span.
			int level = GetPlayerLevel();
			if ( level >= FApp.PlayerVariables.MaxLevel )
			{
				level = FApp.PlayerVariables.MaxLevel - 1;
			}
			if ( level == 0 )
			{
				return FApp.PlayerVariables.PlayerLevelInfo[level].XP;
			}
			return FApp.PlayerVariables.PlayerLevelInfo[level].XP - FApp.PlayerVariables.PlayerLevelInfo[level - 1].XP;
		}

		int maximum = 0;
		if ( mResources != null )
		{
			maximum = ( int ) mResources.GetMaximum( rType.ID );
		}
		return maximum;
	}

	public void EarnResource( string resource, int amount )
	{
		FResourceType rType = FApp.ResourceManager.GetType( resource );
		EarnResource( rType, amount );
	}

	public void EarnResource( int resourceID, int amount )
	{
		FResourceType rType = FApp.ResourceManager.GetType( resourceID );
		EarnResource( rType, amount );
	}

	/// <summary>
	/// Adds to the bucket by ID, then records stats for Gold, Gems and XP and raises the matching
	/// event. XP added this way skips the PlayerXP setter, so no level-up loot or campaign recheck
	/// happens here.
	/// </summary>
	public void EarnResource( FResourceType rType, int amount )
	{
		mResources.AdjustAmount( rType.ID, amount );
		switch ( rType.Name )
		{
			case "Gold":
				FStat.GoldEarned.Add( amount );
				if ( PlayerGoldChangedEvent != null )
				{
					PlayerGoldChangedEvent();
				}
				break;
			case "Gems":
				FStat.GemsEarned.Add( amount );
				if ( PlayerGemsChangedEvent != null )
				{
					PlayerGemsChangedEvent();
				}
				break;
			case "Goods":
				if ( PlayerGoodsChangedEvent != null )
				{
					PlayerGoodsChangedEvent();
				}
				break;
			case "Mana":
				if ( PlayerManaChangedEvent != null )
				{
					PlayerManaChangedEvent();
				}
				break;
			case "Water":
				if ( PlayerWaterChangedEvent != null )
				{
					PlayerWaterChangedEvent();
				}
				break;
			case "XP":
				FStat.PlayerXPEarned.Add( amount );
				if ( PlayerXPChangedEvent != null )
				{
					PlayerXPChangedEvent();
				}
				break;
			default:
				break;
		}
	}

	public void SpendResource( string resource, int amount )
	{
		FResourceType rType = FApp.ResourceManager.GetType( resource );
		SpendResource( rType, amount );
	}

	public void SpendResource( int resourceID, int amount )
	{
		FResourceType rType = FApp.ResourceManager.GetType( resourceID );
		SpendResource( rType, amount );
	}

	/// <summary>
	/// Clamps the spend to what is held. With 30 gold, spending 50 takes 30, and GoldSpent records
	/// 30. Only Gold and Gems record spending stats.
	/// </summary>
	public void SpendResource( FResourceType rType, int amount )
	{
		int curAmount = ( int ) mResources.GetAmount( rType.ID );
		// The current amount is cut to an int first, so a fractional remainder (e.g. 0.5) can stay
		// in the bucket.
		int spendAmount = Math.Min( amount, curAmount );
		mResources.AdjustAmount( rType.ID, -spendAmount );
		switch ( rType.Name )
		{
			case "Gold":
				FStat.GoldSpent.Add( spendAmount );
				if ( PlayerGoldChangedEvent != null )
				{
					PlayerGoldChangedEvent();
				}
				break;
			case "Gems":
				FStat.GemsSpent.Add( spendAmount );
				if ( PlayerGemsChangedEvent != null )
				{
					PlayerGemsChangedEvent();
				}
				break;
			case "Goods":
				if ( PlayerGoodsChangedEvent != null )
				{
					PlayerGoodsChangedEvent();
				}
				break;
			case "Mana":
				if ( PlayerManaChangedEvent != null )
				{
					PlayerManaChangedEvent();
				}
				break;
			case "Water":
				if ( PlayerWaterChangedEvent != null )
				{
					PlayerWaterChangedEvent();
				}
				break;
			case "XP":
				if ( PlayerXPChangedEvent != null )
				{
					PlayerXPChangedEvent();
				}
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Clears install time, time zone and GUID so PreLoadXml and HandleInstall can detect a first
	/// run. It then sets Filename, which creates mSaveFile.
	/// </summary>
	public void PreInit()
	{
		InstalledDateTime = DateTime.MinValue;
		InstalledTimeZone = String.Empty;
		
		PlayerGuid = Guid.Empty;

		Filename = FProfileManager.ActiveProfile.Filename;
	}

	/// <summary>
	/// Resets every field to its default and rebuilds the unlock maps from game data. With fromLoad
	/// false it also wipes identity through PreInit. Load calls Init(true) so the identity read by
	/// PreLoad survives while everything else is reset before LoadXml.
	/// </summary>
	public void Init( bool fromLoad )
	{
		mVersion = CurrentVersion;

		if ( !fromLoad )
		{
			PreInit();
		}

		// Must come before PlayerXP = 0, because the PlayerXP setter reads mResources.
		InitResources( FApp.PlayerVariables.PlayerResources );
		Filename = FProfileManager.ActiveProfile.Filename;
		Lives = DefaultMaximumLives;
		MaximumLives = DefaultMaximumLives;
		EffectVolume = DefaultEffectVolume;
		MusicVolume = DefaultMusicVolume;
		HintDelay = DefaultHintDelay;
		CurrentStoryLevel = 1;
		// Goes through the setter. XP only falls or stays here, so no level-up loot is granted;
		// the XP event fires only if the fresh bucket's XP was not already 0.
		PlayerXP = 0;
		LifeRegenTime = DateTime.MinValue;

		ShowedAdCalendarTime = DateTime.MinValue;
		AskedToRateCalendarTime = DateTime.MinValue;

		ShowedAdAttemptCount = 0;
		SessionLevelAttempts = 0;
		SessionWins = 0;

		SessionStartDateTime = FApp.UtcNow;
		SessionSavedDateTime = FApp.UtcNow;

		LastSessionDateTime = FApp.UtcNow;
		LastSessionTimeZone = String.Empty;
		SessionSavedDateTimeLocked = true;

		NumSessions = 0;
		TotalLevelAttempts = 0;
		TotalWins = 0;

		ConsecutiveDaysPlayed = 1;

		WonLastAttempt = false;
		PlayerLeveledUp = false;

		RatedVersion = "NeverRated";

		SecondsPerLife = DefaultSecondsPerLife;

		HitpointBarsAlwaysOn = DefaultHitpointBarsAlwaysOn;
		ManualHints = DefaultManualHints;

		Stars = 0;

		ComboServerSessionToken = null;

		DoubleTapTimeout = DefaultDoubleTapTimeout;

		TipIndex = 0;
		TaughtPrizeBox = false;
		NumTimesInUpgradeFlow = 0;
		LastNewsItemSeen = -1;

		TaughtBoosters = false;

		MajorHero = "SquadQuinn";

		NumCardSlots = DefaultNumberOfCardSlots;
		NumCardSlotsUnlocked = InitialNumberOfCardSlots;

		LastOccupationTime = FApp.UtcNow;
		LastTributeCollectionTime = FApp.UtcNow;
		LastCivPlayed = "Realm";
		AmbassadorSlotUnlocked = false;

		LastSeenAttack = null;

		LastSentAttackForTelemetry = null;

		// The inventory is cleared in place. The Reset calls with their default clear=true empty
		// each map and then add the start-unlocked entries from game data. ResetLevelInfo also
		// unlocks starting levels through UnlockLevel.
		Inventory.Clear();
		ResetEpisodeLocks();
		ResetLevelInfo();
		ResetUnitLocks();
		ResetUpgradeLocks();
		ResetOwnedUpgrades();
		ResetConsumables();
		ResetNonConsumables();
		ResetNewThings();
		ResetCardLocks();
		ResetLastGiftSentTimes();
		ResetExperimentInit();
		ResetCivLocks();
		FCustomizationManager.ResetPlayerData();
	}

	/// <summary>
	/// Moves the occupation and tribute timestamps, and each level's own timers, back by span so
	/// time-based checks act as if span had passed. It then requests a save.
	/// </summary>
	public void FastForwardByTime( TimeSpan span )
	{
		LastOccupationTime -= span;
		LastTributeCollectionTime -= span;

		foreach ( KeyValuePair<string, FLevelInfo> kvp in mLevelInfo )
		{
			kvp.Value.FastForwardByTime( span );
		}
		
		Save();
	}

	/// <summary>
	/// Keeps the template and works on a deep copy, so resetting can copy the template again.
	/// </summary>
	public void InitResources( FResourceBucket resources )
	{
		mInitialResources = resources;
		mResources = resources.DeepCopy();
	}

	/// <summary>
	/// Only marks work for RealSave. A later call overwrites NeedServerSave, so Save(false) after
	/// Save() leaves the server flag false. A callback is added to PostSave and runs once, after
	/// the next RealSave that writes.
	/// </summary>
	public void Save( bool saveToServer = true, Action callback = null )
	{
		NeedSave = true;
		NeedServerSave = saveToServer;
		if ( callback != null )
		{
			PostSave += callback;
		}
	}

	/// <summary>
	/// Callbacks queued by Save. RealSave invokes them after starting the write, then clears the
	/// list.
	/// </summary>
	protected event System.Action PostSave;

	/// @brief Save out player data.
	public void RealSave( string toBackupFilename = null, bool blockUntilDone = false )
	{
		// RealSave builds the full XML tree and writes it. A null toBackupFilename targets the
		// profile file, while a backup name writes a separate file and waits for it to finish.
		if ( !HasLoaded )
		{
			return;
		}

		if ( BlockSaves )
		{
			return;
		}

		// Only the main-file path is deferred while a write is running. The save flags stay set
		// because they are cleared only at the end of this method.
		if ( toBackupFilename == null && mSaveFile.SaveInProgess )
		{
			QueuedSave = true;
			return;
		}

		QueuedSave = false;



		Stopwatch save = Stopwatch.StartNew();
		
		// Root element "ComboSave" carries the current version. Every value below is a child
		// element that LoadXml reads back by the same name.
		XmlElement rootNode = FUtil.CreateXmlDoc( "ComboSave", "Version", CurrentVersion );
		
		rootNode.AddChild( "Gold", ( int ) Gold );
		rootNode.AddChild( "Gems", ( int ) Gems );
		rootNode.AddChild( "Goods", ( int ) Goods );
		rootNode.AddChild( "Mana", ( int ) Mana );
		rootNode.AddChild( "Water", ( int ) Water );
		rootNode.AddChild( "Lives", Lives );
		rootNode.AddChild( "MaximumLives", MaximumLives );
		rootNode.AddChild( "EffectVolume", EffectVolume );
		rootNode.AddChild( "MusicVolume", MusicVolume );
		rootNode.AddChild( "HintDelay", HintDelay );
		rootNode.AddChild( "PlayerXP", PlayerXP );

		rootNode.AddChild( "LifeRegenTime", LifeRegenTime );

		rootNode.AddChild( "ShowedAdCalendarTime", ShowedAdCalendarTime );
		rootNode.AddChild( "ShowedAdAttemptCount", ShowedAdAttemptCount );

		rootNode.AddChild( "AskedToRateCalendarTime", AskedToRateCalendarTime );

		rootNode.AddChild( "InstalledDateTime", InstalledDateTime );
		rootNode.AddChild( "InstalledTimeZone", InstalledTimeZone );

		rootNode.AddChild( "SessionStartDateTime", SessionStartDateTime );
		rootNode.AddChild( "LastSessionDateTime", LastSessionDateTime );
		rootNode.AddChild( "LastSessionTimeZone", LastSessionTimeZone );
		
		rootNode.AddChild( "ConsecutiveDaysPlayed", ConsecutiveDaysPlayed );
		
		// The saved-session time is refreshed from DateTime.UtcNow only while unlocked. Init sets
		// the lock, so after Init this keeps the time Init stored.
		if ( !SessionSavedDateTimeLocked )
		{
			SessionSavedDateTime = DateTime.UtcNow;
		}
		rootNode.AddChild( "SessionSavedDateTime", SessionSavedDateTime );
		// The GUID is stored as text; PreLoadXml and LoadXml parse it back with new Guid(string).
		rootNode.AddChild( "PlayerGuid", PlayerGuid.ToString() );
		rootNode.AddChild( "NumSessions", NumSessions );
		rootNode.AddChild( "TotalLevelAttempts", TotalLevelAttempts );

		rootNode.AddChild( "WonLastAttempt", WonLastAttempt );
		rootNode.AddChild( "PlayerLeveledUp", PlayerLeveledUp );

		rootNode.AddChild( "RatedVersion", RatedVersion );

		rootNode.AddChild( "SecondsPerLife", SecondsPerLife );
		rootNode.AddChild( "HitpointBarsAlwaysOn", HitpointBarsAlwaysOn );
		rootNode.AddChild( "ManualHints", ManualHints );

		// Level records are written first. The dictionaries that follow use key and value names
		// matching the GetChildDict* reads in LoadXml.
		SaveLevelInfo( rootNode );
		rootNode.AddChildDict( "UnitsUnlocked", mUnitsUnlocked, "Unit", "Unlocked", "Entry" );
		rootNode.AddChildDict( "UpgradesUnlocked", mUpgradesUnlocked, "Upgrade", "Unlocked", "Entry" );
		rootNode.AddChildDict( "UpgradesOwnedOrder", mUpgradesOwnedOrder, "Upgrade", "Order", "Entry" );
		rootNode.AddChildDict( "NewThings", mNewThings, "Thing", "New", "Entry" );
		SaveConsumableInfo( rootNode );
		rootNode.AddChildDict( "NonConsumableIAPs", mNonConsumableIAPs, "IAP", "Purchased", "Entry" );
		rootNode.AddChildDictDateTimeTicks( "LastGiftSentTimes", mLastGiftSentTimes, "UserID", "Time", "Entry" );
		rootNode.AddChildDict( "ExperimentInit", mExperimentInit, "Experiment", "Init", "Entry" );

		rootNode.AddChild( "Stars", Stars );

		// The token element is written only when a token exists. LoadXml reads a missing element
		// as null.
		if ( ComboServerSessionToken != null )
		{
			rootNode.AddChild( "ComboServerSessionToken", ComboServerSessionToken );
		}

		rootNode.AddChild( "DoubleTapTimeout", DoubleTapTimeout );

		rootNode.AddChild( "TipIndex", TipIndex );
		rootNode.AddChild( "TaughtPrizeBox", TaughtPrizeBox );
		rootNode.AddChild( "NumTimesInUpgradeFlow", NumTimesInUpgradeFlow );
		rootNode.AddChild( "LastNewsItemSeen", LastNewsItemSeen );

		rootNode.AddChild( "TaughtBoosters", TaughtBoosters );

		rootNode.AddChild( "MajorHero", MajorHero );

		rootNode.AddChild( "NumCardSlots", NumCardSlots );
		rootNode.AddChild( "NumCardSlotsUnlocked", NumCardSlotsUnlocked );
		SaveHeroCards( rootNode );

		SaveTowers( rootNode );

		SaveInventory( rootNode );

		rootNode.AddChild( "LastOccupationTime", LastOccupationTime );
		rootNode.AddChild( "LastTributeCollectionTime", LastTributeCollectionTime );

		rootNode.AddChild( "LastCivPlayed", LastCivPlayed );
		rootNode.AddChild( "AmbassadorSlotUnlocked", AmbassadorSlotUnlocked );

		rootNode.AddChild( "IsBuyer", IsBuyer );

		rootNode.AddChildDict( "SquadPowersUnlocked", mSquadPowersUnlocked, "SquadPower", "Unlocked", "Entry" );

		rootNode.AddChildDict( "CivsUnlocked", mCivsUnlocked, "Civ", "Unlocked", "Entry" );

		rootNode.AddChild( "LastSeenAttack", LastSeenAttack );
		rootNode.AddChild( "LastSentAttackForTelemetry", LastSentAttackForTelemetry );

		SaveEpisodesUnlocked( rootNode );
		// The customization and stat systems add their own sections to the same root, and LoadXml
		// reads them back through their LoadPlayerData methods.
		FCustomizationManager.SavePlayerData( rootNode );
		FStat.SavePlayerData( rootNode );
		// With blockUntilDone, the main path spins until the save file reports the write finished.
		// Otherwise it returns while the write may still be running.
		if ( toBackupFilename == null )
		{
			mSaveFile.Save( rootNode );
			if ( blockUntilDone )
			{
				while ( mSaveFile.SaveInProgess )
				{
				}
			}
		}
		else
		{
			// A backup uses a temporary FSaveFile with the text form of the document and always
			// waits for it. mSaveFile and QueuedSave are left untouched.
			FSaveFile tempSaveFile = new FSaveFile( toBackupFilename, false, false, false, true );
			tempSaveFile.Save( rootNode.ConvertDocToString() );
			while ( tempSaveFile.SaveInProgess )
			{
			}
		}

		// Callbacks run once the write has been started, then the event is cleared. Each Save
		// callback therefore fires for one RealSave only.
		if ( PostSave != null )
		{
			PostSave();
			PostSave = null;
		}

		save.Stop();

		// Clearing here means a Save call made during a PostSave callback is dropped.
		NeedSave = false;
		NeedServerSave = false;
	}

	/// <summary>
	/// Writes one Card element per unlocked card with Name and XP. The battleground attributes are
	/// written only when a deployment is set, and LoadHeroCards keeps the current values when they
	/// are absent.
	/// </summary>
	protected void SaveHeroCards( XmlElement root )
	{
		XmlElement cardsNode = root.AddChild( "HeroCards" );

		foreach ( KeyValuePair<string, FPlayerCard> kvp in mCardsUnlocked )
		{
			FPlayerCard playerCard = kvp.Value;
			XmlElement cardNode = cardsNode.AddChild( "Card", null, "Name", kvp.Key );
			cardNode.AddAttribute( "XP", playerCard.XP );

			if ( playerCard.BattlegroundDeployment != null )
			{
				cardNode.AddAttribute( "BattlegroundDeployment", playerCard.BattlegroundDeployment );
				cardNode.AddAttribute( "BattlegroundX", playerCard.BattlegroundX );
				cardNode.AddAttribute( "BattlegroundZ", playerCard.BattlegroundZ );
			}
		}
	}

	/// <summary>
	/// Merges into the existing map instead of replacing it. Unknown names get a new record, built
	/// from the card catalog when the card exists and blank otherwise. Current values act as
	/// defaults for attributes missing from the element. Elements without a valid Name are skipped.
	/// </summary>
	protected void LoadHeroCards( XmlElement root )
	{
		XmlElement cardsNode = root.GetChild( "HeroCards" );
		if ( cardsNode == null )
		{
			return;
		}

		foreach ( XmlNode child in cardsNode.ChildNodes )
		{
			if ( child.NodeType != XmlNodeType.Element )
			{
				continue;
			}

			XmlElement cardElement = child as XmlElement;
			string name = cardElement.GetAttrib( "Name" );
			if ( !( name.Valid() ) )
			{
				continue;
			}

			FPlayerCard playerCard = null;
			FCard card = null;
			// A record already present, for example a start-unlocked card, is updated in place
			// rather than replaced.
			if ( !mCardsUnlocked.TryGetValue( name, out playerCard ) )
			{
				card = FApp.CardManager.GetCard( name );
				if ( card == null )
				{
					playerCard = new FPlayerCard();
				}
				else
				{
					playerCard = new FPlayerCard( card );
				}
				mCardsUnlocked[name] = playerCard;
			}

			playerCard.XP = cardElement.GetAttrib( "XP", playerCard.XP );

			playerCard.BattlegroundDeployment = cardElement.GetAttrib( "BattlegroundDeployment", playerCard.BattlegroundDeployment );
			playerCard.BattlegroundX = cardElement.GetAttrib( "BattlegroundX", playerCard.BattlegroundX );
			playerCard.BattlegroundZ = cardElement.GetAttrib( "BattlegroundZ", playerCard.BattlegroundZ );
		}
	}

	/// <summary>
	/// Writes one Tower element per tower, with the hero card as an attribute and SlotTime as a
	/// child element.
	/// </summary>
	protected void SaveTowers( XmlElement root )
	{
		XmlElement towersNode = root.AddChild( "Towers" );

		foreach ( KeyValuePair<string, FTower> kvp in mTowers )
		{
			FTower tower = kvp.Value;
			XmlElement towerNode = towersNode.AddChild( "Tower", null, "Name", kvp.Key );
			towerNode.AddAttribute( "HeroCard", tower.HeroCard );
			towerNode.AddChild( "SlotTime", tower.SlotTime );
		}
	}

	/// <summary>
	/// Merges towers into mTowers the same way LoadHeroCards merges cards. A missing HeroCard or
	/// SlotTime keeps the current value.
	/// </summary>
	protected void LoadTowers( XmlElement root )
	{
		XmlElement towersNode = root.GetChild( "Towers" );
		if ( towersNode == null )
		{
			return;
		}

		foreach ( XmlNode child in towersNode.ChildNodes )
		{
			if ( child.NodeType != XmlNodeType.Element )
			{
				continue;
			}

			XmlElement towerElement = child as XmlElement;
			string name = towerElement.GetAttrib( "Name" );
			if ( !( name.Valid() ) )
			{
				continue;
			}

			FTower tower = null;
			if ( !mTowers.TryGetValue( name, out tower ) )
			{
				tower = new FTower();
				mTowers[name] = tower;
			}

			tower.HeroCard = towerElement.GetAttrib( "HeroCard", tower.HeroCard );
			tower.SlotTime = towerElement.GetChildValue( "SlotTime", tower.SlotTime );
		}
	}

	/// <summary>
	/// Writes one Recipe element per inventory entry, with Name and Count attributes.
	/// </summary>
	protected void SaveInventory( XmlElement root )
	{
		XmlElement inventoryNode = root.AddChild( "Inventory" );

		foreach ( KeyValuePair<string, int> kvp in mInventory )
		{
			XmlElement recipeNode = inventoryNode.AddChild( "Recipe", null, "Name", kvp.Key );
			recipeNode.AddAttribute( "Count", kvp.Value );
		}
	}

	/// <summary>
	/// Skips elements that are not named Recipe, have no valid name, or have a count of 0 or less.
	/// Counts are added to existing entries, so an inventory holding A:2 that loads A:3 ends with
	/// 5. On the normal load path Init has already emptied it.
	/// </summary>
	protected void LoadInventory( XmlElement root )
	{
		XmlElement inventoryNode = root.GetChild( "Inventory" );
		if ( inventoryNode == null )
		{
			return;
		}

		foreach ( XmlNode child in inventoryNode.ChildNodes )
		{
			if ( child.NodeType != XmlNodeType.Element )
			{
				continue;
			}

			XmlElement recipeElement = child as XmlElement;
			if ( recipeElement.Name != "Recipe" )
			{
				continue;
			}

			string name = recipeElement.GetAttrib( "Name", string.Empty );
			if ( !name.Valid() )
			{
				continue;
			}

			int count = recipeElement.GetAttrib( "Count", 0 );
			if ( count <= 0 )
			{
				continue;
			}

			int oldCount = 0;
			if ( mInventory.TryGetValue( name, out oldCount ) )
			{
				mInventory[name] += count;
			}
			else
			{
				mInventory.Add( name, count );
			}
		}
	}

	/// <summary>
	/// Positive deltas add to the recorded gain. Negative deltas subtract at most the recorded
	/// gain, so using items not gained since the last reset changes nothing. Example: gain 2 and
	/// delta -5 give a change of -2, the entry is removed and the total drops by 2. Null names and
	/// a zero delta return without raising the event.
	/// </summary>
	private void ModifyInventoryGains( string recipe, int delta )
	{
		if ( string.IsNullOrEmpty( recipe ) || delta == 0 )
			return;

		int gain;
		if ( mInventoryGains.TryGetValue( recipe, out gain ) )
		{
			int deltaInventory;
			// The subtraction is capped at the current gain so a stored gain never goes negative.
			if ( delta > 0 )
				deltaInventory = delta;
			else
				deltaInventory = -Mathf.Min( gain, -delta );

			int newGain = gain + deltaInventory;
			mInventoryGains[recipe] = newGain;
			mTotalInventoryGains += deltaInventory;

			if ( newGain <= 0 )
				mInventoryGains.Remove( recipe );
		}
		else if ( delta > 0 )
		{
			// A negative delta for a recipe with no recorded gain falls through both branches and
			// changes nothing, but the event below still fires.
			mInventoryGains.Add( recipe, delta );
			mTotalInventoryGains += delta;
		}

		if ( InventoryChangedEvent != null )
		{
			InventoryChangedEvent();
		}
	}

	/// <summary>
	/// Clears all gains and the total, and raises the inventory event so displays of the gains can
	/// reset.
	/// </summary>
	public void ResetInventoryGains()
	{
		mInventoryGains.Clear();
		mTotalInventoryGains = 0;
		if ( InventoryChangedEvent != null )
		{
			InventoryChangedEvent();
		}
	}

	/// <summary>
	/// Writes one Level element per record, named by its key; each FLevelInfo writes its own
	/// contents inside.
	/// </summary>
	protected void SaveLevelInfo( XmlElement root )
	{
		XmlElement infoNode = root.AddChild( "LevelInfo" );

		foreach ( KeyValuePair<string, FLevelInfo> kvp in mLevelInfo )
		{
			FLevelInfo levelInfo = kvp.Value;
			XmlElement levelNode = infoNode.AddChild( "Level", null, "Name", kvp.Key );
			levelInfo.Save( levelNode );
		}
	}

	/// <summary>
	/// Reads the older LevelsUnlocked and LevelScores sections first when present, creating records
	/// for them. It then loads the LevelInfo section, which can overwrite those values, and finally
	/// recomputes CurrentStoryLevel.
	/// </summary>
	protected void LoadLevelInfo( XmlElement root )
	{
		// Only entries stored as unlocked are applied; a false entry creates no record.
		Dictionary<string, bool> levelsUnlocked = root.GetChildDictBool( "LevelsUnlocked", "Level", "Unlocked", true );
		if ( levelsUnlocked != null )
		{
			foreach ( KeyValuePair<string, bool> kvp in levelsUnlocked )
			{
				if ( kvp.Value )
				{
					FLevelInfo playerLevelInfo = GetLevelInfo( kvp.Key, true );
					playerLevelInfo.SetUnlocked();
				}
			}
		}

		Dictionary<string, int> levelScores = root.GetChildDictInt( "LevelScores", "Level", "Score", true );
		if ( levelScores != null )
		{
			foreach ( KeyValuePair<string, int> kvp in levelScores )
			{
				FLevelInfo playerLevelInfo = GetLevelInfo( kvp.Key, true );
				playerLevelInfo.Score = kvp.Value;
			}
		}

		XmlElement infoNode = root.GetChild( "LevelInfo" );
		if ( infoNode == null )
		{
			return;
		}

		foreach ( XmlNode child in infoNode.ChildNodes )
		{
			if ( child.NodeType != XmlNodeType.Element )
			{
				continue;
			}

			XmlElement levelElement = child as XmlElement;
			string name = levelElement.GetAttrib( "Name" );
			if ( name == null )
			{
				continue;
			}

			FLevelInfo playerLevelInfo = GetLevelInfo( name, true );
			playerLevelInfo.Load( levelElement, name );
		}

		CurrentStoryLevel = 1; // if none found, give us back our first level as current story
		// After the reset to 1, CurrentStoryLevel becomes the ID of the last record in dictionary
		// order whose campaign level has TerritoryData. This is not necessarily the highest ID.
		foreach ( KeyValuePair<string, FLevelInfo> kvp in mLevelInfo )
		{
			FCampaignLevel campaignLevel = FApp.CampaignManager.GetLevel( kvp.Key );
			if ( campaignLevel != null )
			{
				if ( campaignLevel.TerritoryData != null )
				{
					CurrentStoryLevel = campaignLevel.ID;
				}
			}
		}
	}

	/// <summary>
	/// Writes one ConsumableInfo element per record, named by its key; each record writes its own
	/// fields.
	/// </summary>
	protected void SaveConsumableInfo( XmlElement root )
	{
		XmlElement infoNode = root.AddChild( "ConsumableInfo" );

		foreach ( KeyValuePair<string, FConsumableInfo> kvp in mConsumableInfo )
		{
			FConsumableInfo consumableInfo = kvp.Value;
			XmlElement levelNode = infoNode.AddChild( "ConsumableInfo", null, "Name", kvp.Key );
			consumableInfo.Save( levelNode );
		}
	}

	/// <summary>
	/// An older Consumables section, when present, supplies amounts. Entries above 0 are treated as
	/// wholly free, so Amount and FreeAmount are equal. The ConsumableInfo section is then loaded
	/// per entry on top of them.
	/// </summary>
	protected void LoadConsumableInfo( XmlElement root )
	{
		Dictionary<string, int> consums = root.GetChildDictInt( "Consumables", "Consumable", "Amount" );
		if ( consums != null )
		{
			foreach ( KeyValuePair<string, int> kvp in consums )
			{
				if ( kvp.Value > 0 )
				{
					FConsumableInfo consumableInfo = GetConsumableInfo( kvp.Key, true );
					consumableInfo.Amount = kvp.Value;
					consumableInfo.FreeAmount = kvp.Value;
				}
			}
		}

		XmlElement infoNode = root.GetChild( "ConsumableInfo" );
		if ( infoNode == null )
		{
			return;
		}

		foreach ( XmlNode child in infoNode.ChildNodes )
		{
			if ( child.NodeType != XmlNodeType.Element )
			{
				continue;
			}

			XmlElement consumableElement = child as XmlElement;
			string name = consumableElement.GetAttrib( "Name" );
			if ( name == null )
			{
				continue;
			}

			FConsumableInfo consumableInfo = GetConsumableInfo( name, true );
			consumableInfo.Load( consumableElement );
		}
	}
	
	protected void SaveEpisodesUnlocked( XmlElement root )
	{
	}
	
	/// <summary>
	/// Calls PreInit, reads the save file as UTF-8 and parses it into mLoadedXmlDoc, which Load
	/// uses later. Only identity fields are applied here, through PreLoadXml. An exception from
	/// parsing or from PreLoadXml is caught and the version stays 0. With no saved data at all the
	/// install path runs.
	/// </summary>
	public int PreLoad()
	{
		PreInit();
		mSaveFile.Load();
		string save = mSaveFile.DataAsUTF8String;
		int version = 0;
		if ( save != null )
		{
			mLoadedXmlDoc = new XmlDocument();
			try
			{
				mLoadedXmlDoc.LoadXml( save );
				XmlElement root = mLoadedXmlDoc.DocumentElement;
				if ( root == null )
				{
					return version;
				}
				version = PreLoadXml( root );
			}
			catch ( System.Exception )
			{
			}
		}
		else
		{
			// No saved data means a first run: a GUID and install time are created and the install
			// report is scheduled.
			HandleInstall();
		}
		return version;
	}

	/// <summary>
	/// Holds the document parsed by PreLoad until Load consumes it; Load sets it back to null at
	/// the end.
	/// </summary>
	protected XmlDocument mLoadedXmlDoc;
	
	/// <summary>
	/// split true means the caller already ran PreLoad separately, for example to read identity
	/// early. The order is: reset with Init(true), allow saving, lay the saved document over the
	/// defaults, push the volumes to the sound manager.
	/// </summary>
	public void Load( bool split )
	{
		if ( !split )
		{
			PreLoad();
		}
		Init( true );

		// Set before LoadXml, so a RealSave triggered during the load is no longer skipped by the
		// HasLoaded check.
		HasLoaded = true;

		if ( ( mLoadedXmlDoc != null ) && ( mLoadedXmlDoc.DocumentElement != null ) )
		{
			LoadXml( mLoadedXmlDoc.DocumentElement );
		}
		
		ForceOptions();
		mLoadedXmlDoc = null;
	}

	/// <summary>
	/// Sets XP to the threshold at index MaxLevel - 1 through the FApp.PlayerData setter, so the
	/// level-up loot for every level crossed is granted. It then unlocks every campaign level with
	/// state sync and refreshes the map page if it is showing.
	/// </summary>
	public void UnlockLevelsWithPlayerLevel()
	{
		FApp.PlayerData.PlayerXP = FApp.PlayerVariables.PlayerLevelInfo[FApp.PlayerVariables.MaxLevel - 1].XP;

		for ( int i = 0; i < FApp.CampaignManager.NumberLevels; i++ )
		{
			FCampaignLevel campaignLevel = FApp.CampaignManager.GetLevel( i );
			if ( campaignLevel == null )
			{
				continue;
			}

			UnlockLevel( campaignLevel.AlternateKey, true );
		}

		if ( ( FApp.HUD.PageMetaMap != null ) && ( FApp.HUD.PageMetaMap.On ) )
		{
			FApp.HUD.PageMetaMap.Refresh();
		}
	}

	/// <summary>
	/// Runs after a server snapshot is applied. It regenerates lives for the time that has passed,
	/// applies volumes, replays the win effects of won levels, recomputes maximums from the new
	/// building data and sends the session-begin analytics event.
	/// </summary>
	public void PostServerLoad()
	{
		CalculateLivesOnLoad();
		ForceOptions();
		
		ApplyUnlockedLevelWinEffects();
		CalculateResourceMaximums();

		SessionBeginEvent sessionEvent = new SessionBeginEvent();
		sessionEvent.SetData();
		sessionEvent.Send();
	}

	public void ApplyPlayerLevelCheat()
	{
	}

	/// <summary>
	/// Reads only the version, install time, time zone and GUID, so identity is known before Init
	/// resets the rest. A stored GUID in a version 0 file is replaced by a new random one. With no
	/// stored GUID, PlayerGuid stays empty from PreInit, which triggers HandleInstall below.
	/// </summary>
	public int PreLoadXml( XmlElement root )
	{
		int version = root.GetAttrib( "Version", 0 );
		
		InstalledDateTime = root.GetChildValue( "InstalledDateTime", DateTime.MinValue );
		InstalledTimeZone = root.GetChildValue( "InstalledTimeZone", String.Empty );
		
		string playerGuidStr = root.GetChildValue( "PlayerGuid", null );
		if ( playerGuidStr != null )
		{
			if ( version > 0 )
			{
				PlayerGuid = new Guid( playerGuidStr );
			}
			else
			{
				CreatePlayerGuid();
			}
		}

		// Either value still missing means the install has not been recorded.
		if ( ( InstalledDateTime == DateTime.MinValue ) || ( PlayerGuid == Guid.Empty ) )
		{
			HandleInstall();
		}
		return version;
	}

	/// <summary>
	/// Copies server level GUIDs only onto records that already exist locally; unknown levels are
	/// ignored.
	/// </summary>
	public void UpdateLevelGuids( Player playerData )
	{
		if ( ( playerData != null ) && ( playerData.Levels != null ) )
		{
			foreach ( KeyValuePair<string, Valleza.Shared.Data.Player.Level> kvp in playerData.Levels )
			{
				FLevelInfo levelInfo;
				if ( mLevelInfo.TryGetValue( kvp.Key, out levelInfo ) )
				{
					if ( playerData.Levels[kvp.Key] != null )
					{
						levelInfo.GUID = playerData.Levels[kvp.Key].GUID;
					}
				}
			}
		}
	}

	/// <summary>
	/// Unlike UpdateLevelGuids, this creates a record through FApp.PlayerData for any level key it
	/// has not seen before, then stores the new GUID. Entries with a null GUID are skipped.
	/// </summary>
	public void OnDeltaReceived( PlayerDelta delta, Command context )
	{
		if ( delta.NewLevelGuids != null )
		{
			foreach ( KeyValuePair<string, string> kvp in delta.NewLevelGuids )
			{
				string levelGuid = kvp.Value;
				if ( levelGuid != null )
				{
					string key = kvp.Key;
					// The returned record is null only when the key fails Valid().
					FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo( key, true );
					if ( levelInfo != null )
					{
						levelInfo.GUID = levelGuid;
					}
				}
			}
		}
	}

	/// <summary>
	/// Replaces local state with the server snapshot. Resources are re-initialised. Times are taken
	/// only when the server sends a value other than MinValue, converted to UTC. Levels are
	/// rebuilt, with TotalWins recounted. Cards and civs are replaced only when sent, while the
	/// inventory is always replaced. PostServerLoad then recomputes the derived state.
	/// </summary>
	public void OnContextReceived( PlayerContext context )
	{
		Valleza.Shared.Data.Player player = context.Player;

		// The bucket is re-initialised from the server's resource map instead of being restored
		// from the template.
		mResources.Initialize( player.Resources );
		LastCivPlayed = player.LastCivPlayed;
		if ( player.LastOccupationTime != DateTime.MinValue )
		{
			LastOccupationTime = player.LastOccupationTime.ToUniversalTime();
		}
		if ( player.LastTributeCollectionTime != DateTime.MinValue )
		{
			LastTributeCollectionTime = player.LastTributeCollectionTime.ToUniversalTime();
		}

		// Recounted from scratch as normal wins plus FVP wins for each level. Two levels with 3+1
		// and 2+0 wins give 6.
		TotalWins = 0;
		if ( player.Levels != null )
		{
			// The old map is kept only so each new record can inherit which story events were
			// shown or still need showing.
			Dictionary<string, FLevelInfo> oldLevelInfo = mLevelInfo;
			mLevelInfo = new Dictionary<string, FLevelInfo>();
			foreach ( KeyValuePair<string, Valleza.Shared.Data.Player.Level> entry in player.Levels )
			{
				TotalWins += entry.Value.WinCount + entry.Value.FVPWinCount;
				mLevelInfo.Add( entry.Key, FLevelInfo.GetFromServerData( entry.Value ) );

				// pull out any boss level stage event stuff that still needs to show
				if ( oldLevelInfo.ContainsKey( entry.Key ) )
				{
					mLevelInfo[entry.Key].mStoryEventsShown = oldLevelInfo[entry.Key].mStoryEventsShown;
					mLevelInfo[entry.Key].mStoryEventsNeedsShown = oldLevelInfo[entry.Key].mStoryEventsNeedsShown;
				}
			}
		}

		ConsecutiveDaysPlayed = context.Player.ConsecutiveDaysPlayed;

		// Cards are replaced only when the server sends a card map; null entries in it are
		// dropped.
		if ( player.Cards != null )
		{
			mCardsUnlocked = new Dictionary<string, FPlayerCard>();
			foreach ( KeyValuePair<string, Valleza.Shared.Data.Player.Card> entry in player.Cards )
			{
				if ( entry.Value != null )
				{
					mCardsUnlocked[entry.Key] = new FPlayerCard( entry.Value );
				}
			}
		}
		
		if ( player.Civs != null )
		{
			mCivsUnlocked = new Dictionary<string, bool>();
			foreach ( KeyValuePair<string, Valleza.Shared.Data.Player.Civ> entry in player.Civs )
			{
				if ( entry.Value != null )
				{
					mCivsUnlocked[entry.Key] = entry.Value.Unlocked;
				}
			}
		}

		// The inventory becomes empty when the server sends no recipes. Otherwise it gets a copy,
		// so later local edits do not change the server object.
		mInventory = new Dictionary<string, int>();
		if ( player.Recipes != null )
		{
			mInventory = new Dictionary<string, int>( player.Recipes );
		}
		// Taken straight from the server rather than derived from the level records as
		// LoadLevelInfo does.
		CurrentStoryLevel = player.CurrentStoryLevel;
		
		PostServerLoad();
	}
	
	/// <summary>
	/// Lays saved values over the defaults Init just set. Each read's fallback matches Init's
	/// default, so a missing element leaves the default in place. The Reset calls with clear=false
	/// run after the maps are read, adding start-unlocked items from game data without dropping
	/// saved entries. Resource amounts are restored last, after maximums are recomputed from the
	/// loaded buildings.
	/// </summary>
	public int LoadXml( XmlElement root )
	{
		int version = root.GetAttrib( "Version", 0 );
		
		// XP is written to the bucket directly, skipping the setter, so loading grants no level-up
		// loot and raises no XP event.
		mResources.SetAmount( "XP", root.GetChildValue( "PlayerXP", 0 ) );
		Lives = root.GetChildValue( "Lives", DefaultMaximumLives );
		MaximumLives = root.GetChildValue( "MaximumLives", DefaultMaximumLives );
		EffectVolume = root.GetChildValue( "EffectVolume", DefaultEffectVolume );
		MusicVolume = root.GetChildValue( "MusicVolume", DefaultMusicVolume );
		HintDelay = root.GetChildValue( "HintDelay", DefaultHintDelay );
		
		LifeRegenTime = root.GetChildValue( "LifeRegenTime", DateTime.MinValue );

		ShowedAdCalendarTime = root.GetChildValue( "ShowedAdCalendarTime", DateTime.MinValue );
		ShowedAdAttemptCount = root.GetChildValue( "ShowedAdAttemptCount", 0 );

		AskedToRateCalendarTime = root.GetChildValue( "AskedToRateCalendarTime", DateTime.MinValue );
		TotalLevelAttempts = root.GetChildValue( "TotalLevelAttempts", 0 );
		TotalWins = root.GetChildValue( "TotalWins", 0 );
		ConsecutiveDaysPlayed = root.GetChildValue( "ConsecutiveDaysPlayed", 1 );

		// Filled in here only when PreLoad left the install time unset.
		if ( InstalledDateTime == DateTime.MinValue )
		{
			InstalledDateTime = FApp.UtcNow;
			System.TimeZone localZone = System.TimeZone.CurrentTimeZone;
			TimeSpan currentOffset = localZone.GetUtcOffset( FApp.Now );
			// TimeSpan.Hours keeps only the whole hours of the offset, so an offset of -5:30 is
			// stored as "-5".
			InstalledTimeZone = currentOffset.Hours.ToString();
		}
		
		SessionStartDateTime = root.GetChildValue( "SessionStartDateTime", FApp.UtcNow );
		SessionSavedDateTime = root.GetChildValue( "SessionSavedDateTime", FApp.UtcNow );
		
		LastSessionDateTime = root.GetChildValue( "LastSessionDateTime", FApp.UtcNow );
		LastSessionTimeZone = root.GetChildValue( "LastSessionTimeZone", String.Empty );
		
		// Read here only if PreLoad left the GUID empty. A save with no GUID gets a new random
		// one.
		if ( PlayerGuid == Guid.Empty )
		{
			string playerGuidStr = root.GetChildValue( "PlayerGuid", null );
			if ( playerGuidStr != null )
			{
				PlayerGuid = new Guid( playerGuidStr );
			}
			else
			{
				CreatePlayerGuid();
			}
		}

		NumSessions = root.GetChildValue( "NumSessions", 0 );
		WonLastAttempt = root.GetChildValue( "WonLastAttempt", false );
		PlayerLeveledUp = root.GetChildValue( "PlayerLeveledUp", false );
		RatedVersion = root.GetChildValue( "RatedVersion", "NeverRated" );

		SecondsPerLife = root.GetChildValue( "SecondsPerLife", DefaultSecondsPerLife );

		HitpointBarsAlwaysOn = root.GetChildValue( "HitpointBarsAlwaysOn", DefaultHitpointBarsAlwaysOn );
		// The fallback is the current value, which Init set to DefaultManualHints.
		ManualHints = root.GetChildValue( "ManualHints", ManualHints );

		LoadLevelInfo( root );

		// These assignments replace whole dictionaries. The Reset*(false) calls further down
		// create an empty dictionary where needed and add the start-unlocked entries.
		mUnitsUnlocked = root.GetChildDictBool( "UnitsUnlocked", "Unit", "Unlocked" );
		mUpgradesUnlocked = root.GetChildDictBool( "UpgradesUnlocked", "Upgrade", "Unlocked" );
		mUpgradesOwnedOrder = root.GetChildDictInt( "UpgradesOwnedOrder", "Upgrade", "Order" );
		// The older UpgradesOwned format has no order; owned upgrades are given order 0, which
		// counts as owned.
		Dictionary<string, bool> upgradesOwned = root.GetChildDictBool( "UpgradesOwned", "Upgrade", "Owned" );
		if ( upgradesOwned != null )
		{
			foreach ( KeyValuePair<string, bool> kvp in upgradesOwned )
			{
				if ( kvp.Value )
				{
					mUpgradesOwnedOrder[kvp.Key] = 0;
				}
			}
		}
		mNewThings = root.GetChildDictBool( "NewThings", "Thing", "New" );
		LoadConsumableInfo( root );
		mNonConsumableIAPs = root.GetChildDictBool( "NonConsumableIAPs", "IAP", "Purchased" );
		mLastGiftSentTimes = root.GetChildDictDateTimeTicks( "LastGiftSentTimes", "UserID", "Time" );
		mExperimentInit = root.GetChildDictString( "ExperimentInit", "Experiment", "Init" );

		Stars = root.GetChildValue( "Stars", 0 );

		ComboServerSessionToken = root.GetChildValue( "ComboServerSessionToken", null );

		DoubleTapTimeout = root.GetChildValue( "DoubleTapTimeout", DefaultDoubleTapTimeout );

		TipIndex = root.GetChildValue( "TipIndex", 0 );
		TaughtPrizeBox = root.GetChildValue( "TaughtPrizeBox", false );
		NumTimesInUpgradeFlow = root.GetChildValue( "NumTimesInUpgradeFlow", 0 );
		LastNewsItemSeen = root.GetChildValue( "LastNewsItemSeen", -1 );

		TaughtBoosters = root.GetChildValue( "TaughtBoosters", false );

		MajorHero = root.GetChildValue( "MajorHero", "SquadQuinn" );

		NumCardSlots = root.GetChildValue( "NumCardSlots", DefaultNumberOfCardSlots );
		// Saves from version 1 or earlier fall back to the default total slot count, whatever they
		// stored.
		if ( version <= 1 )
		{
			NumCardSlots = DefaultNumberOfCardSlots;
		}
		// The fallback here is DefaultNumberOfCardSlots (3), not the InitialNumberOfCardSlots (1)
		// that Init uses, so a save without this element opens all three slots.
		NumCardSlotsUnlocked = root.GetChildValue( "NumCardSlotsUnlocked", DefaultNumberOfCardSlots );
		LoadHeroCards( root );

		LoadTowers( root );

		LoadInventory( root );

		LastOccupationTime = root.GetChildValue( "LastOccupationTime", FApp.UtcNow );
		LastTributeCollectionTime = root.GetChildValue( "LastTributeCollectionTime", FApp.UtcNow );
		LastCivPlayed = root.GetChildValue( "LastCivPlayed", "Realm" );
		AmbassadorSlotUnlocked = root.GetChildValue( "AmbassadorSlotUnlocked", false );

		IsBuyer = root.GetChildValue( "IsBuyer", false );

		LoadEpisodesUnlocked( root );
		mSquadPowersUnlocked = root.GetChildDictBool( "SquadPowersUnlocked", "SquadPower", "Unlocked" );
		mCivsUnlocked = root.GetChildDictBool( "CivsUnlocked", "Civ", "Unlocked" );

		LastSeenAttack = root.GetChildValue( "LastSeenAttack", null );

		LastSentAttackForTelemetry = root.GetChildValue( "LastSentAttackForTelemetry", null );

		FCustomizationManager.LoadPlayerData( root );
		FStat.LoadPlayerData( root );

		// clear=false keeps the loaded entries and adds what game data marks as starting unlocked.
		ResetEpisodeLocks( false );
		ResetLevelInfo( false );
		ResetUnitLocks( false );
		ResetUpgradeLocks( false );
		ResetOwnedUpgrades( false );
		ResetNewThings( false );
		ResetConsumables( false );
		ResetNonConsumables( false );
		ResetCardLocks( false );
		ResetLastGiftSentTimes( false );
		ResetExperimentInit( false );
		// Maximums are recomputed from the loaded level records before the amounts below are
		// restored.
		CalculateResourceMaximums();
		// Amounts missing from the save load as 0, not as the template's starting amounts.
		mResources.SetAmount( FApp.ResourceManager.ResourceIDs.Gold, root.GetChildValue( "Gold", 0 ) );
		mResources.SetAmount( FApp.ResourceManager.ResourceIDs.Gems, root.GetChildValue( "Gems", 0 ) );
		mResources.SetAmount( FApp.ResourceManager.ResourceIDs.Goods, root.GetChildValue( "Goods", 0 ) );
		mResources.SetAmount( FApp.ResourceManager.ResourceIDs.Mana, root.GetChildValue( "Mana", 0 ) );
		mResources.SetAmount( FApp.ResourceManager.ResourceIDs.Water, root.GetChildValue( "Water", 0 ) );

		return version;
	}
	
	protected bool LoadEpisodesUnlocked( XmlElement root )
	{

		return true;
	}

	public void SaveGenericKey( string name, string value )
	{
		PreviewLabs.PlayerPrefs.SetString( name, value );
	}

	public string LoadGenericKey( string name, string defaultValue )
	{
		return PreviewLabs.PlayerPrefs.GetString( name, defaultValue );
	}

	/// <summary>
	/// Pushes the stored volumes to the sound manager when one exists. Load and PostServerLoad both
	/// call it after the values change.
	/// </summary>
	public void ForceOptions()
	{
		if ( FApp.SoundManager != null )
		{
			FApp.SoundManager.EffectVolume = EffectVolume;
			FApp.SoundManager.MusicVolume = MusicVolume;
		}
	}

	/// <summary>
	/// Deletes every PlayerPrefs key and captures lives, regen time, session token, install time,
	/// time zone and GUID. It then reinitialises with Init(false), which wipes identity, and
	/// restores those captured values. With resetServer the reset waits for the server's
	/// clear-progress callback before running.
	/// </summary>
	public void ClearAllExceptPurchases( bool resetServer, Action callback = null )
	{
		PreviewLabs.PlayerPrefs.DeleteAll();

		// Go Ahead And Stash These Off
		int lives = Lives;
		// These values are captured before Init(false) overwrites them, and restored inside
		// PostReset.
		DateTime lifeRegenTime = LifeRegenTime;
		string sessionToken = ComboServerSessionToken;
		DateTime savedInstalledDateTime = InstalledDateTime;
		string savedInstalledTimeZone =  InstalledTimeZone;
		Guid savedGuid = PlayerGuid;

		// Runs now or after the server reply. The caller's callback runs last, after the captured
		// values are back.
		Action PostReset = () =>
		{
			Init( false );
			ForceOptions();
			FApp.ResetUpgradeableData();
			
			Lives = lives;
			LifeRegenTime = lifeRegenTime;
			ComboServerSessionToken = sessionToken;
			InstalledDateTime = savedInstalledDateTime;
			InstalledTimeZone = savedInstalledTimeZone;
			PlayerGuid = savedGuid;

			if ( callback != null )
			{
				callback();
			}
		};

		if ( resetServer )
		{
			FServer.ClearProgress( null, () => { PostReset(); } );
		}
		else
		{
			PostReset();
		}
	}
	
	/// <summary>
	/// Clears progress on the server and locally, then asks the main menu, options and map pages to
	/// refresh if they exist.
	/// </summary>
	public void DoResetStuff()
	{
		FApp.PlayerData.ClearAllExceptPurchases( true );

		if ( FApp.HUD.PageMainMenu != null )
		{
			FApp.HUD.PageMainMenu.UpdateButtonState();
		}
		if ( FApp.HUD.PageOptions != null )
		{
			FApp.HUD.PageOptions.SyncSettings();
		}
		if ( FApp.HUD.PageMetaMap != null )
		{
			FApp.HUD.PageMetaMap.Refresh();
		}
	}
	
	/// <summary>
	/// Moves a level one step through its states for testing. Locked becomes Unlocked (event 1).
	/// Unlocked runs a simulated win with loot, an attempt and win effects (event 0). Owned becomes
	/// Occupied (event 3), and Occupied becomes Owned (event 2). The change is sent as a cheat
	/// command when the server is enabled, and a local save follows. It returns false only for a
	/// null level or when no record can be made.
	/// </summary>
	public bool TestNextTerritoryState( FCampaignLevel level )
	{
		if ( level == null )
		{
			return false;
		}

		// With no record, UnlockLevel creates one through GetLevelInfo(name, true), so the second
		// lookup normally finds it.
		FLevelInfo playerLevelInfo = GetLevelInfo( level.AlternateKey );
		if ( playerLevelInfo == null )
		{
			UnlockLevel( level.AlternateKey );
			playerLevelInfo = GetLevelInfo( level.AlternateKey );
			if ( playerLevelInfo == null )
			{
				return false;
			}
		}
		
		int eventType = -1;

		if ( playerLevelInfo.State == FLevelInfo.LevelStates.Owned )
		{
			// Peace Treaty!
			TimeSpan peaceTreagyTimespan = new TimeSpan( 2, 0, 0 );
			// A win 30 minutes ago is moved back by two hours, so it reads as 2.5 hours old.
			TimeSpan curTimespan = FApp.UtcNow - playerLevelInfo.LastWinTime;
			if ( curTimespan < peaceTreagyTimespan )
			{
				playerLevelInfo.LastWinTime -= peaceTreagyTimespan;
			}
			// An Owned level that cannot be occupied keeps its state but still reports event 3.
			if ( level.CanBeOccupied )
			{
				playerLevelInfo.SetOccupied();
			}
			// event "Added a peace pact with a town you already own"
			eventType = 3;
		}
		else if ( playerLevelInfo.State == FLevelInfo.LevelStates.Occupied )
		{
			playerLevelInfo.SetOwned();
			// event "Conquered a town"
			eventType = 2;
		}
		else if ( playerLevelInfo.State == FLevelInfo.LevelStates.Locked )
		{
			playerLevelInfo.SetUnlocked( level );
			// event "revealed a new town"
			eventType = 1;
		}
		else if ( playerLevelInfo.State == FLevelInfo.LevelStates.Unlocked )
		{
			// Goto the winning page
			FigureOutWinLoot( level );
			AddLevelAttempt( level.AlternateKey, FWorld.MapSubtype.None, true );
			level.ApplyWinEffects( this );
			// event "Reset Battleground"
			eventType = 0;
		}

		// eventType stays -1 only when the state matches none of the four cases, and then nothing
		// is sent or saved.
		if ( ( eventType >= 0 ) && ( eventType <= 3 ) )
		{
			// With the server enabled, the local save happens only in the reply callback, after
			// the server applies the change.
			if ( FServer.EnableServer )
			{
				FServer.Player.Cheat( CheatCommand.Categories.ToggleLevelState, level.AlternateKey, eventType, () =>
				{
					FApp.PlayerData.Save( false );
				} );
			}
			else
			{
				FApp.PlayerData.Save( false );
			}
		}

		FApp.PlayerData.CheckCampaignRequirements();

		return true;
	}

	public bool IsTerritoryOccupied( FCampaignLevel level )
	{
		if ( level == null )
		{
			return false;
		}

		FLevelInfo playerLevelInfo = GetLevelInfo( level.AlternateKey );
		if ( playerLevelInfo == null )
		{
			return false;
		}

		return playerLevelInfo.State == FLevelInfo.LevelStates.Occupied;
	}

	/// <summary>
	/// At most two territories can be occupied at once; CalculateOccupations checks this before and
	/// during its loop.
	/// </summary>
	protected int MaxOccupiedTerritories()
	{
		return 2;
	}
	
	/// <summary>
	/// Candidates are records reporting Owned whose campaign level exists and can be occupied.
	/// </summary>
	protected bool OccupyRandomTerritory()
	{
		List<FLevelInfo> ownedLevels = new List<FLevelInfo>();
		foreach ( KeyValuePair<string, FLevelInfo> kvp in mLevelInfo )
		{
			FLevelInfo playerLevelInfo = kvp.Value;
			if ( !playerLevelInfo.Owned )
			{
				continue;
			}

			FCampaignLevel campaignLevel = FApp.CampaignManager.GetLevel( kvp.Key );
			if ( campaignLevel == null )
			{
				continue;
			}

			if ( !campaignLevel.CanBeOccupied )
			{
				continue;
			}

			ownedLevels.Add( playerLevelInfo );
		}

		if ( ownedLevels.Count > 0 )
		{
			// The upper bound is exclusive, so the index falls within the list.
			int randomNum = FRandom.Generic.RangeIntExclusive(0, ownedLevels.Count);
			ownedLevels[randomNum].SetOccupied();
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Simulates the time since LastOccupationTime in 10-second steps, capped at seven days. Each
	/// step rolls a chance and may occupy a random owned territory. It stops once the cap of two or
	/// the number of occupiable levels is reached. The timestamp moves to now only after a success,
	/// so time keeps building up between failed checks.
	/// </summary>
	public bool CalculateOccupations()
	{
		TimeSpan delta = FApp.UtcNow - LastOccupationTime;
		if ( delta.TotalSeconds < DefaultSecondsBetweenOccupations )
		{
			return false;
		}

		// Capping at seven days bounds the loop at 60480 steps.
		TimeSpan maxSimTime = new TimeSpan( 7, 0, 0, 0 );
		if ( delta > maxSimTime )
		{
			delta = maxSimTime;
		}

		int unlockCount = 0;
		int occupiedCount = 0;
		int maxOccupiableLevels = 0;
		foreach ( KeyValuePair<string, FLevelInfo> kvp in mLevelInfo )
		{
			FLevelInfo levelInfo = kvp.Value;
			if ( levelInfo.Unlocked )
			{
				unlockCount++;
			}
			if ( levelInfo.Occupied )
			{
				occupiedCount++;
			}

			FCampaignLevel campaignLevel = FApp.CampaignManager.GetLevel( kvp.Key );
			if ( campaignLevel == null )
			{
				continue;
			}
			if ( campaignLevel.CanBeOccupied )
			{
				++maxOccupiableLevels;
			}
		}

		// Nothing can be occupied when occupied records already match or exceed unlocked ones, or
		// either limit is reached.
		if ( occupiedCount >= unlockCount )
		{
			return false;
		}

		if ( occupiedCount >= FApp.PlayerData.MaxOccupiedTerritories() )
		{
			return false;
		}

		if ( occupiedCount >= maxOccupiableLevels )
		{
			return false;
		}

		TimeSpan secondSpan = TimeSpan.FromSeconds( DefaultSecondsBetweenOccupations );
		bool success = false;
		// Example: 35 seconds elapsed gives steps at 35, 25 and 15, so three rolls; the remaining
		// 5 seconds stop the loop.
		while ( delta.TotalSeconds >= DefaultSecondsBetweenOccupations )
		{
			// chance to occupy?
			int chance = FRandom.Generic.RangeInt(-10, 10);
			// Only a roll of 0 or above attempts an occupation.
			if ( chance >= 0 )
			{
				if ( OccupyRandomTerritory() )
				{
					success = true;
					occupiedCount++;
					if ( occupiedCount >= FApp.PlayerData.MaxOccupiedTerritories() )
					{
						break;
					}
					if ( occupiedCount >= maxOccupiableLevels )
					{
						break;
					}
				}
			}

			delta = delta.Subtract( secondSpan );
		}

		// Leaving the timestamp alone on failure means the next call simulates the same time span
		// again.
		if ( success )
		{
			LastOccupationTime = FApp.UtcNow;
		}

		return success;
	}

	/// <summary>
	/// Scans every tower and returns the last one in iteration order holding the card, or null.
	/// </summary>
	public FTower GetTowerForCard( string cardName )
	{
		FTower card = null;
		foreach ( KeyValuePair<string, FTower> e in Towers )
		{
			if ( ( e.Value != null ) && ( e.Value.HeroCard == cardName ) )
			{
				card = e.Value;
			}
		}

		return card;
	}
	
	/// <summary>
	/// Refuses when no lives are left. The regen timer starts only when the lost life was taken
	/// from a full stock: with a maximum of 5, going 5 → 4 starts the timer, while 4 → 3 keeps the
	/// running one.
	/// </summary>
	public bool UseLife( bool save = true )
	{
		if ( Lives <= 0 )
		{
			return false;
		}

		--Lives;
		// Lives has already been decremented, so Lives + 1 is the count before this call.
		if ( Lives + 1 >= MaximumLives )
		{
			LifeRegenTime = FApp.UtcNow;
		}

		if ( save )
		{
			Save();
		}

		return true;
	}

	/// <summary>
	/// Adds lives and clamps the result to MaximumLives; each assignment raises the lives event.
	/// </summary>
	public void AddLife( int amount, bool save = true )
	{
		Lives += amount;
		if ( Lives > MaximumLives )
		{
			Lives = MaximumLives;
		}

		if ( save )
		{
			Save();
		}
	}

	public void UpdateLives()
	{
		CalculateLivesOnLoad();
	}
	
	/// <summary>
	/// Grants one life for every full SecondsPerLife since LifeRegenTime. Reaching the maximum
	/// resets the timer to now. Otherwise the leftover time is kept: with 1800 seconds per life, 2
	/// of 5 lives and 4000 seconds elapsed, two lives are added and the timer becomes now minus 400
	/// seconds.
	/// </summary>
	protected void CalculateLivesOnLoad()
	{
		if ( Lives >= MaximumLives )
		{
			// no free lives if we're already at max already
			return;
		}

		int oldLives = Lives;

		TimeSpan deltaSpan = FApp.UtcNow - LifeRegenTime;
		TimeSpan secondSpan = TimeSpan.FromSeconds( SecondsPerLife );
		// Each pass removes one life's worth of time and raises the lives event through the
		// setter.
		while ( deltaSpan.TotalSeconds >= SecondsPerLife )
		{
			++Lives;
			if ( Lives >= MaximumLives )
			{
				Lives = MaximumLives;
				LifeRegenTime = FApp.UtcNow;
				return;
			}
			deltaSpan = deltaSpan.Subtract( secondSpan );
		}

		// The timer moves only when at least one life was granted, so partial progress is not lost
		// on calls that grant nothing.
		if ( oldLives < Lives )
		{
			LifeRegenTime = FApp.UtcNow;
			LifeRegenTime -= deltaSpan;
		}
	}
	
	/// <summary>
	/// Returns 0 when full, or when enough time has passed to refill every missing life. Otherwise
	/// it returns what is left of the current life: with 1800 seconds per life, 3 of 5 lives and
	/// 2000 seconds elapsed, the remainder is 200, so 1600 is returned.
	/// </summary>
	public int SecondsToNextLife()
	{
		if ( Lives >= MaximumLives )
		{
			return 0;
		}

		TimeSpan deltaSpan = FApp.UtcNow - LifeRegenTime;
		TimeSpan secondSpan = TimeSpan.FromSeconds( SecondsPerLife );
		// This check returns 0 before CalculateLivesOnLoad has granted the lives.
		if ( deltaSpan.TotalSeconds > secondSpan.TotalSeconds * ( MaximumLives - Lives ) )
		{
			return 0;
		}

		while ( deltaSpan.TotalSeconds >= SecondsPerLife )
		{
			deltaSpan = deltaSpan.Subtract( secondSpan );
		}

		// Whole seconds into the current life; the fraction is dropped, so the result rounds up by
		// up to a second.
		int secondsLeft = Mathf.FloorToInt( ( float ) ( deltaSpan.TotalSeconds ) );

		return SecondsPerLife - secondsLeft;
	}

	/// <summary>
	/// The gold path requires and spends the fixed cost; the free path just refills. Both fill
	/// lives to the maximum and request a save.
	/// </summary>
	public bool TempRefillLives( bool forGold )
	{
		if ( forGold )
		{
			if ( Gold < TempRefillLivesCost )
			{
				return false;
			}
			SpendResource( FApp.ResourceManager.ResourceIDs.Gold, TempRefillLivesCost );
		}

		Lives = MaximumLives;
		Save();
		return true;
	}

	/// <summary>
	/// Needs a running world. Gold is checked first but charged only after ResurrectGame succeeds,
	/// so a failed resurrection costs nothing.
	/// </summary>
	public bool TempRefillTurns( bool forGold )
	{
		if ( FApp.World == null )
		{
			return false;
		}

		if ( forGold && ( Gold < TempRefillTurnsCost ) )
		{
			return false;
		}
		
		if ( !FApp.World.ResurrectGame( TempRefillTurnsAmount ) )
		{
			return false;
		}
		
		if ( forGold )
		{
			SpendResource( FApp.ResourceManager.ResourceIDs.Gold, TempRefillTurnsCost );
		}

		Save();
		return true;
	}

	public bool IsEpisodeUnlocked( string episodeName )
	{
		return true;
	}

	public int GetNumUnlockTokens( string episodeName )
	{
		if ( string.IsNullOrEmpty( episodeName ) )
			return 0;

        return 0;
    }

	public FCampaignEpisodeUnlockData UnlockEpisode( string episodeName )
	{

		return null;
	}

	public void UnlockEpisodeWithIAP( string iapName )
	{

	}
	
	public void AddUnlockTokenToNextEpisode( string facebookFriendID, string episodeName )
	{
		if ( string.IsNullOrEmpty( facebookFriendID ) || string.IsNullOrEmpty( episodeName ) )
		{
			return;
		}
	}

	public void UnlockAllEpisodes( int unlockTo = -1 )
	{
	}
	
	public void ResetEpisodeLocks( bool clear = true )
	{

	}

	/// <summary>
	/// A null name returns null. A missing entry returns null unless createIfMissing is set, in
	/// which case an empty record is stored and returned.
	/// </summary>
	public FConsumableInfo GetConsumableInfo( string name, bool createIfMissing = false )
	{
		if ( name == null )
		{
			return null;
		}

		FConsumableInfo consumableInfo = null;
		if ( !mConsumableInfo.TryGetValue( name, out consumableInfo ) )
		{
			if ( !createIfMissing )
			{
				return null;
			}
			consumableInfo = new FConsumableInfo();
			mConsumableInfo[name] = consumableInfo;
		}

		return consumableInfo;
	}
	
	/// <summary>
	/// Names failing Valid() return null. Missing records are created and stored only when
	/// createIfMissing is set.
	/// </summary>
	public FLevelInfo GetLevelInfo( string levelName, bool createIfMissing = false )
	{
		if ( !levelName.Valid() )
		{
			return null;
		}

		FLevelInfo levelInfo = null;
		if ( !mLevelInfo.TryGetValue( levelName, out levelInfo ) )
		{
			if ( !createIfMissing )
			{
				return null;
			}
			levelInfo = new FLevelInfo();
			mLevelInfo[levelName] = levelInfo;
		}

		return levelInfo;
	}

	/// <summary>
	/// The creation flag is passed to both the level lookup and the civ lookup within the level
	/// record.
	/// </summary>
	public FEquippedCivCards GetEquippedCivCards( string levelName, string civName, bool createIfMissing = false )
	{
		if ( !levelName.Valid() || !civName.Valid() )
		{
			return null;
		}

		FLevelInfo levelInfo = GetLevelInfo( levelName, createIfMissing );
		if ( levelInfo == null )
		{
			return null;
		}

		return levelInfo.GetEquippedCivCards( civName, createIfMissing );
	}

	/// <summary>
	/// Needs both the local unlocked flag and the campaign level's own requirement check against
	/// HumanPlayer. An unknown campaign level counts as locked.
	/// </summary>
	public bool IsLevelUnlocked( string levelName )
	{
		FLevelInfo levelInfo = GetLevelInfo( levelName );
		if ( levelInfo == null )
		{
			return false;
		}

		if ( levelInfo.Unlocked )
		{
			FCampaignLevel campaignLevel = FApp.CampaignManager.GetLevel( levelName );
			if ( campaignLevel == null )
			{
				return false;
			}

			return campaignLevel.IsLevelUnlocked( HumanPlayer );
		}
		return false;
	}
	
	/// <summary>
	/// With no record, curState stays Locked and the result is false.
	/// </summary>
	public bool IsLevelOwned( string levelName, out FLevelInfo.LevelStates curState )
	{
		curState = FLevelInfo.LevelStates.Locked;

		FLevelInfo levelInfo = GetLevelInfo( levelName );
		if ( levelInfo == null )
		{
			return false;
		}

		curState = levelInfo.State;
		return levelInfo.Owned;
	}
	
	public bool IsLevelOwnedOrOccupied( string levelName )
	{
		FLevelInfo levelInfo = GetLevelInfo( levelName );
		if ( levelInfo == null )
		{
			return false;
		}

		return levelInfo.Owned || levelInfo.Occupied;
	}
	
	/// <summary>
	/// clear=true empties the records; false keeps loaded ones. Starting levels are then unlocked
	/// with state sync, and UnlockLevel skips any already unlocked. LastCivPlayed is reset only
	/// when clearing.
	/// </summary>
	public void ResetLevelInfo( bool clear = true )
	{
		if ( mLevelInfo == null )
		{
			mLevelInfo = new Dictionary<string, FLevelInfo>();
		}
		else if ( clear )
		{
			mLevelInfo.Clear();
		}

		for ( int i = 0; i < FApp.CampaignManager.NumberLevels; i++ )
		{
			FCampaignLevel campaignLevel = FApp.CampaignManager.GetLevel( i );
			if ( campaignLevel == null )
			{
				continue;
			}

			bool startUnlocked = campaignLevel.StartsUnlocked;
			if ( startUnlocked )
			{
				UnlockLevel( campaignLevel.AlternateKey, true );
			}
		}

		if ( clear )
		{
			LastCivPlayed = "Realm";
		}
	}
	
	/// <summary>
	/// All three overloads delegate to PlayerVariables.GetPlayerLevel, which maps total XP to a
	/// level index.
	/// </summary>
	public int GetPlayerLevel()
	{
		return ( GetPlayerLevel( PlayerXP ) );
	}
	
	public int GetPlayerLevel( int XP )
	{
		float percentToNextLevel;
		return ( FApp.PlayerVariables.GetPlayerLevel( XP, out percentToNextLevel ) );
	}
	
	public int GetPlayerLevel( out float percentToNextLevel )
	{
		return ( FApp.PlayerVariables.GetPlayerLevel( PlayerXP, out percentToNextLevel ) );
	}

	/// <summary>
	/// Adds exactly the XP still needed through the setter, so the level-up effects run. At
	/// MaxLevel the amount is 0 and nothing changes.
	/// </summary>
	public void LevelUpPlayer()
	{
		int amount = GetXPNeededForNextLevel();
		PlayerXP += amount;
	}

	/// <summary>
	/// XP gained since the current level began; 0 at MaxLevel. With thresholds [100, 250] and 180
	/// XP at level 1, this returns 80.
	/// </summary>
	public int GetXPObtainedForNextLevel()
	{
		int currentLevel = GetPlayerLevel();
		if ( currentLevel == FApp.PlayerVariables.MaxLevel )
		{
			return ( 0 );
		}
		if ( currentLevel == 0 )
		{
			return ( PlayerXP );
		}
		return ( PlayerXP - FApp.PlayerVariables.PlayerLevelInfo[currentLevel - 1].XP );
	}

	/// <summary>
	/// XP still missing to leave the current level: with the same thresholds and 180 XP, 250 - 180
	/// = 70.
	/// </summary>
	public int GetXPNeededForNextLevel()
	{
		int currentLevel = GetPlayerLevel();
		if ( currentLevel == FApp.PlayerVariables.MaxLevel )
		{
			return ( 0 );
		}
		return ( FApp.PlayerVariables.PlayerLevelInfo[currentLevel].XP - PlayerXP );
	}
	
	/// <summary>
	/// Walks campaign levels in index order and handles story levels only. Each is unlocked and
	/// forced to Owned; a record with no wins gets one win and its win loot. With unlockTo &gt; 0,
	/// only campaign indices below totalLevels - 1 get their gold score, and the walk stops after
	/// unlockTo story levels. The win effects of the level where it stopped are then applied.
	/// </summary>
	public void UnlockAllLevels( int unlockTo = -1 )
	{
		if ( mLevelInfo == null )
		{
			mLevelInfo = new Dictionary<string, FLevelInfo>();
		}

		int totalLevels = FApp.CampaignManager.NumberLevels;
		// totalLevels bounds the score-setting check only; the loop itself always walks the full
		// campaign.
		if ( unlockTo > 0 )
		{
			totalLevels = Math.Min( totalLevels, unlockTo );
		}

		int maxStoryLevel = 1;

		int numStoryLevels = 0;
		FCampaignLevel forceEnd = null;
		for ( int i = 0; i < FApp.CampaignManager.NumberLevels; i++ )
		{
			FCampaignLevel campaignLevel = FApp.CampaignManager.GetLevel( i );
			if ( campaignLevel == null )
			{
				continue;
			}
			
			if ( !campaignLevel.IsStoryLevel )
			{
				continue;
			}
			
			numStoryLevels++;

			UnlockLevel( campaignLevel.AlternateKey, true );
			// With unlockTo 3, totalLevels is at most 3, so scores are set only for indices 0 and
			// 1.
			if ( ( unlockTo > 0 ) && ( i < totalLevels - 1 ) )
			{
				SetLevelScore( campaignLevel.AlternateKey, campaignLevel.GoldScore );
			}
			
			// Set owned
			FLevelInfo forceOwned = GetLevelInfo( campaignLevel.AlternateKey );
			if ( forceOwned != null )
			{
				forceOwned.SetOwned( true, campaignLevel );
				if ( forceOwned.Wins == 0 )
				{
					forceOwned.Wins = 1;
					FigureOutWinLoot( campaignLevel );
				}
			}

			if ( campaignLevel.ID > maxStoryLevel )
			{
				maxStoryLevel = campaignLevel.ID;
			}
			
			// numStoryLevels already counts this level, so with unlockTo 3 the walk stops at the
			// third story level.
			if ( ( unlockTo > 0 ) && ( numStoryLevels + 1 > unlockTo ) )
			{
				forceEnd = campaignLevel;
				break;
			}
		}
		
		// Win effects are applied here only when the walk stopped early.
		if ( forceEnd != null )
		{
			forceEnd.ApplyWinEffects( this );
		}

		CurrentStoryLevel = maxStoryLevel;

		ApplyUnlockedLevelWinEffects();
	}

	/// <summary>
	/// Skips null levels, levels with no map file for the current map type, levels marked
	/// SkipWinLoot and levels already owned. The table is chosen in order: the level's override,
	/// then a WinLootTable defined in the map's XML, then "GenericWinLoot".
	/// </summary>
	protected void FigureOutWinLoot( FCampaignLevel level, bool fromStartup = false )
	{
		if ( level == null )
		{
			return;
		}

		// Without a world the map type defaults to None when picking the file and table.
		FWorld.MapSubtype mapType = FWorld.MapSubtype.None;
		if ( FApp.World != null )
		{
			mapType = FApp.World.MapType;
		}

		if ( !level.GetFilename( mapType ).Valid() )
		{
			return;
		}

		if ( level.SkipWinLoot )
		{
			return;
		}

		FLevelInfo levelInfo = GetLevelInfo( level.AlternateKey );
		if ( ( levelInfo != null ) && ( levelInfo.Owned ) )
		{
			return;
		}

		// The generic table is the fallback when neither the level nor its map names one.
		string lootTableName = "GenericWinLoot";
		string overrideTableName = level.GetWinLootTableName( this, mapType );
		if ( overrideTableName.Valid() )
		{
			lootTableName = overrideTableName;
		}
		else
		{
			string mapAssetName = "Maps/" + level.GetFilename( mapType );
			XmlElement mapDocument = FUtil.LoadXmlAsset( mapAssetName );
			if ( mapDocument == null )
			{
				return;
			}

			foreach ( XmlNode child in mapDocument.ChildNodes )
			{
				if ( child.NodeType != XmlNodeType.Element )
				{
					continue;
				}

				XmlElement element = child as XmlElement;
				if ( element.Name == "WinLootTable" )
				{
					// A loaded table is registered under the map's file name plus LootSuffix. A
					// later WinLootTable element in the same map replaces the choice.
					string realLootName = FLootTableManager.LoadWinLootTable( element, level.GetFilename( mapType ) + LootSuffix );
					if ( realLootName.Valid() )
					{
						lootTableName = realLootName;
					}
				}
			}
		}

		if ( lootTableName.Valid() )
		{
			FLootTable lootTable = FApp.LootTableManager.GetLootTable( lootTableName );
			List<string> itemList = new List<string>();
			// The generator is seeded from the level record's GUID, so the same record always
			// produces the same loot list.
			FRandom random = new FRandom( new Guid( GetLevelInfo( level.AlternateKey ).GUID ) );
			lootTable.Evaluate( new FLootContext( HumanPlayer ), itemList, random );

			FMatchLootCollection playerLoot = new FMatchLootCollection();
			FApp.LootTableManager.LoopThroughLoot( itemList, HumanPlayer, playerLoot, fromStartup );
		}
	}

	/// <summary>
	/// Creates the record if needed and returns early when it is already unlocked, skipping the
	/// sync and the event. When the campaign requirements pass, the level is unlocked. Otherwise a
	/// full requirement sweep runs, which may unlock other levels. The sync and
	/// LevelsUnlockedChangedEvent then run either way.
	/// </summary>
	public void UnlockLevel( string name, bool forceSync = false )
	{
		FLevelInfo levelInfo = GetLevelInfo( name, true );
		if ( levelInfo == null )
		{
			return;
		}

		// Returning here makes repeated unlock calls cheap and keeps the event from firing again.
		if ( levelInfo.Unlocked )
		{
			return;
		}

		FCampaignLevel campaignLevel = FApp.CampaignManager.GetLevel( name );
		if ( campaignLevel.IsLevelUnlocked(HumanPlayer ) )
		{
			levelInfo.SetUnlocked( campaignLevel );
		}
		else
		{
			CheckCampaignRequirements();
		}

		// forceSync asks the record to sync its state, as ResetLevelInfo and UnlockAllLevels
		// require.
		if ( forceSync )
		{
			levelInfo.SyncState();
		}

		if ( LevelsUnlockedChangedEvent != null )
		{
			LevelsUnlockedChangedEvent();
		}
	}

	/// <summary>
	/// Grants the player-level loot table for each level from oldLevel to newLevel - 1, using the
	/// shared generator. Levels with no table name are skipped.
	/// </summary>
	protected void CheckPlayerLevelWinEffects( int oldLevel, int newLevel )
	{
		for ( int i = oldLevel; i < newLevel; ++i )
		{
			string lootTable = FApp.PlayerVariables.GetWinLootTable( i );
			if ( lootTable.Valid() )
			{
				FLootTable table = FApp.LootTableManager.GetLootTable( lootTable );
				List<string> itemList = new List<string>();
				table.Evaluate( new FLootContext( HumanPlayer ), itemList, FRandom.Generic );

				FMatchLootCollection playerLoot = new FMatchLootCollection();
				FApp.LootTableManager.LoopThroughLoot( itemList, HumanPlayer, playerLoot );
			}
		}
	}

	/// <summary>
	/// Records are created only for levels whose requirements pass. A locked record that now passes
	/// is unlocked.
	/// </summary>
	public void CheckCampaignRequirements()
	{
		for ( int i = 0; i < FApp.CampaignManager.NumberLevels; i++ )
		{
			FCampaignLevel campaignLevel = FApp.CampaignManager.GetLevel( i );
			if ( campaignLevel == null )
			{
				continue;
			}
			
			bool meetsRequirements = campaignLevel.IsLevelUnlocked(HumanPlayer );
			// createIfMissing equals meetsRequirements, so levels failing their requirements get
			// no record.
			FLevelInfo levelInfo = GetLevelInfo( campaignLevel.AlternateKey, meetsRequirements );
			if ( levelInfo == null )
			{
				continue;
			}

			if ( levelInfo.Locked && meetsRequirements )
			{
				levelInfo.SetUnlocked( campaignLevel );
				// FauxVP territories get their upgrade timer set one full recharge period in the
				// past, so that time has already elapsed when the territory unlocks.
				if ( campaignLevel.TerritoryData.FauxVP )
				{
					levelInfo.UpgradeTimer = FApp.UtcNow.AddSeconds( -FApp.PlayerVariables.FVPBoatRechargeTime );
				}
			}
		}
	}

	public int GetLevelWins( string levelName )
	{
		FLevelInfo levelInfo = GetLevelInfo( levelName );
		if ( levelInfo != null )
		{
			return ( levelInfo.Wins );
		}

		return 0;
	}

	/// <summary>
	/// Stars and score return -1 when no record exists, while GetLevelWins returns 0.
	/// </summary>
	public int GetLevelStars( string levelName )
	{
		FLevelInfo levelInfo = GetLevelInfo( levelName );
		if ( levelInfo == null )
		{
			return ( -1 );
		}

		return ( levelInfo.Stars );
	}

	public int GetLevelScore( string levelName )
	{
		FLevelInfo levelInfo = GetLevelInfo( levelName );
		if ( levelInfo == null )
		{
			return ( -1 );
		}

		return ( levelInfo.Score );
	}

	/// <summary>
	/// Stars are computed from the score unless given, and both stars and score only ever rise. The
	/// total Stars grows by the increase, which is also returned. Example: 1 star stored and a
	/// score worth 3 adds 2 to Stars and returns 2.
	/// </summary>
	public int SetLevelScore( string name, int score, int newStars = -1 )
	{
		FCampaignLevel campaignLevel = FApp.CampaignManager.GetLevel( name );
		if ( campaignLevel == null )
		{
			return ( 0 );
		}

		FLevelInfo levelInfo = GetLevelInfo( name, true );

		int existingStars = levelInfo.Stars;
		// Passing newStars of 0 or more skips the campaign's star calculation.
		if ( newStars < 0 )
		{
			newStars = campaignLevel.ComputeStarCountForScore( score, false );
		}
		// A lower star count never reduces the level's stars or the total.
		if ( newStars > existingStars )
		{
			Stars += ( newStars - existingStars );
			levelInfo.Stars = newStars;
		}

		int existingScore = levelInfo.Score;
		if ( score > existingScore )
		{
			levelInfo.Score = score;
		}

		// Returns 0 when no stars were gained, even if the score rose.
		if ( newStars <= existingStars )
		{
			return 0;
		}

		return ( newStars - existingStars );
	}

	/// <summary>
	/// Raises the level's stars only, without updating the total Stars as SetLevelScore does.
	/// </summary>
	public void SetLevelStars( string name, int stars )
	{
		FCampaignLevel campaignLevel = FApp.CampaignManager.GetLevel( name );
		if ( campaignLevel == null )
		{
			return;
		}
		
		FLevelInfo levelInfo = GetLevelInfo( name, true );

		if ( levelInfo.Stars < stars )
		{
			levelInfo.Stars = stars;
		}
	}

	/// <summary>
	/// Null names and unknown names both read as locked.
	/// </summary>
	public bool IsUnitUnlocked( string unitName )
	{
		if ( unitName == null )
		{
			return false;
		}

		bool unlocked;
		if ( !mUnitsUnlocked.TryGetValue( unitName, out unlocked ) )
		{
			return false;
		}

		return unlocked;
	}
	
	/// <summary>
	/// clear=true empties the map; either way, item types marked StartsUnlocked are set to true.
	/// </summary>
	public void ResetUnitLocks( bool clear = true )
	{
		if ( mUnitsUnlocked == null )
		{
			mUnitsUnlocked = new Dictionary<string, bool>();
		}
		else if ( clear )
		{
			mUnitsUnlocked.Clear();
		}

		List<FItemType> itemTypes = FApp.ItemTypeManager.ItemTypes;
		if ( itemTypes == null )
		{
			return;
		}
		for ( int i = 0; i < itemTypes.Count; i++ )
		{
			if ( itemTypes[i].StartsUnlocked )
			{
				mUnitsUnlocked[itemTypes[i].Name] = true;
			}
		}
	}

	/// <summary>
	/// Unlocks the matching card first, on every call, even when the unit is already unlocked. The
	/// unit itself is marked unlocked and new, and the event raised, only the first time.
	/// </summary>
	public void UnlockUnit( string name )
	{
		// FindCard may match a card for this unit name; when it does, UnlockCard adds one count to
		// it.
		FCard card = FApp.CardManager.FindCard( name );
		if ( card != null )
		{
			UnlockCard( card.Name );
		}

		if ( IsUnitUnlocked( name ) )
		{
			return;
		}

		mUnitsUnlocked[name] = true;
		SetUnitNew( name, true );
		if ( UnitsUnlockedChangedEvent != null )
		{
			UnitsUnlockedChangedEvent();
		}
	}

	/// <summary>
	/// Looks up each unlocked unit's default item type and keeps those that are of abstractType;
	/// names with no item type are skipped.
	/// </summary>
	public List<FItemType> GetUnlockedUnitsOfType( string abstractType )
	{
		List<FItemType> itemList = new List<FItemType>();

		FItemType itemType;
		foreach ( KeyValuePair<string, bool> kvp in mUnitsUnlocked )
		{
			if ( kvp.Value )
			{
				itemType = FApp.ItemTypeManager.GetDefaultType( kvp.Key );
				if ( ( itemType != null ) && ( itemType.IsType( abstractType ) ) )
				{
					itemList.Add( itemType );
				}
			}
		}

		return ( itemList );
	}

	public bool IsUpgradeUnlocked( string upgradeName )
	{
		if ( upgradeName == null )
		{
			return false;
		}

		bool unlocked;
		if ( !mUpgradesUnlocked.TryGetValue( upgradeName, out unlocked ) )
		{
			return false;
		}

		return unlocked;
	}

	/// <summary>
	/// clear=true empties the map; upgrades marked StartsUnlocked are then set to true.
	/// </summary>
	public void ResetUpgradeLocks( bool clear = true )
	{
		if ( mUpgradesUnlocked == null )
		{
			mUpgradesUnlocked = new Dictionary<string, bool>();
		}
		else if ( clear )
		{
			mUpgradesUnlocked.Clear();
		}

		Dictionary<string, FUpgrade> upgrades = FApp.UpgradeManager.Upgrades;
		if ( upgrades == null )
		{
			return;
		}

		foreach ( KeyValuePair<string, FUpgrade> kvp in upgrades )
		{
			FUpgrade upgrade = kvp.Value;
			if ( upgrade.StartsUnlocked )
			{
				mUpgradesUnlocked[upgrade.Name] = true;
			}
		}
	}

	public void UnlockUpgrade( string name )
	{
		if ( IsUpgradeUnlocked( name ) )
		{
			return;
		}

		mUpgradesUnlocked[name] = true;
		SetUpgradeNew( name, true );
		if ( UpgradesUnlockedChangedEvent != null )
		{
			UpgradesUnlockedChangedEvent();
		}
	}

	/// <summary>
	/// Owned means the key is present with an order of 0 or more.
	/// </summary>
	public bool IsUpgradeOwned( string upgradeName )
	{
		if ( upgradeName == null )
		{
			return false;
		}

		int order = -1;
		if ( !mUpgradesOwnedOrder.TryGetValue( upgradeName, out order ) )
		{
			return false;
		}

		if ( order >= 0 )
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Start-owned upgrades get order 0, below every purchase order GetNextUpgradeOrder hands out.
	/// </summary>
	public void ResetOwnedUpgrades( bool clear = true )
	{
		if ( mUpgradesOwnedOrder == null )
		{
			mUpgradesOwnedOrder = new Dictionary<string, int>();
		}
		else if ( clear )
		{
			mUpgradesOwnedOrder.Clear();
		}

		Dictionary<string, FUpgrade> upgrades = FApp.UpgradeManager.Upgrades;
		if ( upgrades == null )
		{
			return;
		}

		foreach ( KeyValuePair<string, FUpgrade> kvp in upgrades )
		{
			FUpgrade upgrade = kvp.Value;
			if ( upgrade.StartsOwned )
			{
				mUpgradesOwnedOrder[upgrade.Name] = 0;
			}
		}
	}

	/// <summary>
	/// One more than the highest order stored; an empty map or only zeros gives 1. For {A:0, B:2}
	/// it returns 3.
	/// </summary>
	protected int GetNextUpgradeOrder()
	{
		int maxNum = 0;
		foreach ( KeyValuePair<string, int> kvp in mUpgradesOwnedOrder )
		{
			if ( kvp.Value > maxNum )
			{
				maxNum = kvp.Value;
			}
		}

		return ( maxNum + 1 );
	}

	/// <summary>
	/// Already-owned upgrades keep their original order, so re-buying does not reorder them.
	/// </summary>
	public void MakeUpgradeOwned( string name )
	{
		if ( IsUpgradeOwned( name ) )
		{
			return;
		}

		mUpgradesOwnedOrder[name] = GetNextUpgradeOrder();
		if ( UpgradesOwnedChangedEvent != null )
		{
			UpgradesOwnedChangedEvent();
		}
	}

	/// <summary>
	/// The prefixes must match the ones used by the SetXNew methods, since both build the same key.
	/// </summary>
	public bool IsUnitNew( string name )
	{
		return IsThingNew( "Unit" + name );
	}

	public bool IsUpgradeNew( string name )
	{
		return IsThingNew( "Upgrade" + name );
	}

	public bool IsCardNew( string name )
	{
		return IsThingNew( "Card" + name );

	}

	public bool IsThingNew( string thingName )
	{
		if ( thingName == null )
		{
			return false;
		}

		bool newThing;
		if ( !mNewThings.TryGetValue( thingName, out newThing ) )
		{
			return false;
		}

		return newThing;
	}

	public void ResetNewThings( bool clear = true )
	{
		if ( mNewThings == null )
		{
			mNewThings = new Dictionary<string, bool>();
		}
		else if ( clear )
		{
			mNewThings.Clear();
		}
	}

	public void SetUnitNew( string name, bool v )
	{
		SetThingNew( "Unit" + name, v );
	}

	public void SetUpgradeNew( string name, bool v )
	{
		SetThingNew( "Upgrade" + name, v );
	}

	public void SetCardNew( string name, bool v )
	{
		SetThingNew( "Card" + name, v );
	}

	/// <summary>
	/// An invalid tower name returns null. An unknown tower with no valid card returns null and
	/// nothing is created. The same card returns the tower without saving. A new valid card is
	/// assigned, its slot time stamped and a save requested. An invalid card on a known tower
	/// removes the tower, saves and returns null.
	/// </summary>
	public FTower SetTower( string TowerName, string cardName )
	{
		if ( !TowerName.Valid() )
		{
			return null;
		}

		FTower tower = null;
		// Towers are created only when a card is being placed.
		if ( !mTowers.TryGetValue( TowerName, out tower ) )
		{
			if ( !cardName.Valid() )
			{
				return null;
			}

			tower = new FTower();
			mTowers[TowerName] = tower;
		}

		// Comparing before any change avoids resetting SlotTime and saving when the card is the
		// same.
		if ( tower.HeroCard == cardName )
		{
			// no actual change
			return tower;
		}

		if ( cardName.Valid() )
		{
			tower.HeroCard = cardName;
			tower.SlotTime = FApp.UtcNow;
			Save();
			return tower;
		}

		// clear out the stored card
		mTowers.Remove( TowerName );

		Save();

		return null;
	}

	public void SetSquadPowerNew( string name, bool v )
	{
		SetThingNew( "SquadPower" + name, v );
	}

	/// <summary>
	/// True is stored as a key and false removes the key. The event fires only when the state
	/// actually changes.
	/// </summary>
	public void SetThingNew( string name, bool v )
	{
		if ( v )
		{
			if ( IsThingNew( name ) )
			{
				return;
			}

			mNewThings[name] = true;
		}
		else
		{
			if ( !IsThingNew( name ) )
			{
				return;
			}

			mNewThings.Remove( name );
		}

		if ( NewThingsChangedEvent != null )
		{
			NewThingsChangedEvent();
		}
	}
	
	/// <summary>
	/// Every call counts an attempt on the level, the total and the session. A win also counts
	/// wins, may advance the story level, grant ownership and show story events. Repel matches, won
	/// or lost, set the level owned and remove destroyed defenses that are unknown or of type
	/// "Merc".
	/// </summary>
	public void AddLevelAttempt( string levelName, FWorld.MapSubtype mapType, bool win )
	{
		FLevelInfo levelInfo = GetLevelInfo( levelName, true );
		if ( levelInfo == null )
		{
			return;
		}

		// The record is created if missing, so an attempt on an unknown level still counts.
		levelInfo.Attempts++;
		TotalLevelAttempts++;
		SessionLevelAttempts++;

		if ( win )
		{
			// FVP wins are counted separately and do not update LastWinTime, so they do not start
			// the peace-treaty window used by TestNextTerritoryState.
			if ( mapType == FWorld.MapSubtype.FVP )
			{
				levelInfo.FVPWins++;
			}
			else
			{
				levelInfo.Wins++;
				levelInfo.LastWinTime = FApp.UtcNow;
			}
			WonLastAttempt = true;
			TotalWins++;
			SessionWins++;

			// With no campaign level, the counters above stay updated but ownership and story
			// handling are skipped.
			FCampaignLevel campaignLevel = FApp.CampaignManager.GetLevel( levelName );
			if ( campaignLevel == null )
			{
				return;
			}
			if ( campaignLevel.IsStoryLevel )
			{
				CurrentStoryLevel = campaignLevel.ID;
			}

			// Normal maps grant ownership once wins reach WinsToOwn, and only when WinsToOwn is
			// above 0.
			if ( ( mapType != FWorld.MapSubtype.FVP && mapType != FWorld.MapSubtype.Repel ) && ( campaignLevel.WinsToOwn > 0 ) &&
                 ( levelInfo.Wins >= campaignLevel.WinsToOwn ) )
			{
				// The town-owned dialog is shown only for plain towns: not story levels, not
				// FauxVP, and not building levels.
				if ( ( !campaignLevel.IsStoryLevel ) && ( !campaignLevel.TerritoryData.FauxVP ) && ( !campaignLevel.AggregateBuildableType.Valid() ) )
				{
					FApp.HUD.PageMetaMap.ShowTownOwnedDialog( levelName );
				}
				levelInfo.SetOwned( false, campaignLevel );
			}
			else if ( ( mapType == FWorld.MapSubtype.Repel ) )
			{
				// A won Repel match keeps the level owned and clears destroyed mercenary or
				// unknown defenses; other destroyed defenses remain.
				levelInfo.SetOwned( false, campaignLevel );
				if ( levelInfo.DestroyedDefenses != null )
				{
					for ( int i = 0; i < levelInfo.DestroyedDefenses.Count; i++ )
					{
						// Walking backwards lets RemoveAt drop items without skipping the next
						// one.
						for ( int j = levelInfo.Defenses.Count - 1; j >= 0; j-- )
						{
							if ( levelInfo.DestroyedDefenses[i].GUID == levelInfo.Defenses[j].GUID )
							{
								FDefense defense;
								// A defense the manager no longer knows is removed as well as
								// mercenaries.
								if ( !FApp.DefenseManager.GetDefense( levelInfo.Defenses[j].DefenseName, out defense ) || defense.DefenseType == "Merc" )
								{
									levelInfo.Defenses.RemoveAt( j );
								}
							}
						}
					}
				}
			}

			// Stage story events are shown only up to the win that grants ownership.
			if ( ( mapType != FWorld.MapSubtype.FVP && mapType != FWorld.MapSubtype.Repel ) && ( !campaignLevel.TerritoryData.FauxVP ) && ( campaignLevel.WinsToOwn > 0 ) &&
			     ( levelInfo.Wins <= campaignLevel.WinsToOwn ) )
			{
				// The win count is 1-based, so the second win reads WinLevelData[1].
				List<FStoryEvent> evts = campaignLevel.WinLevelData[levelInfo.Wins - 1].mStoryEvents;
				if ( evts != null && evts.Count > 0 )
				{
					FApp.HUD.PageMetaMap.ShowStageStoryEvents( levelName );
				}
			}
		}
		else
		{
			// A lost Repel match still keeps the level owned and removes destroyed mercenary or
			// unknown defenses, like a won one.
			WonLastAttempt = false;

			if ( mapType == FWorld.MapSubtype.Repel )
			{
				FCampaignLevel campaignLevel = FApp.CampaignManager.GetLevel( levelName );
				if ( campaignLevel != null )
				{
					levelInfo.SetOwned( false, campaignLevel );
					if ( levelInfo.DestroyedDefenses != null )
					{
						for ( int i = 0; i < levelInfo.DestroyedDefenses.Count; i++ )
						{
							for ( int j = levelInfo.Defenses.Count - 1; j >= 0; j-- )
							{
								if ( levelInfo.DestroyedDefenses[i].GUID == levelInfo.Defenses[j].GUID )
								{
									FDefense defense;
									if ( !FApp.DefenseManager.GetDefense( levelInfo.Defenses[j].DefenseName, out defense ) || defense.DefenseType == "Merc" )
									{
										levelInfo.Defenses.RemoveAt( j );
									}
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Builds a JSON array of the keys whose value is true; keys are written as-is between quotes.
	/// The trailing comma is dropped by shortening the builder by one character. {A:true, B:false,
	/// C:true} gives ["A","C"], and no true keys give [].
	/// </summary>
	protected string BuildJSONUnlockSnippet( Dictionary<string, bool> unlockDict )
	{
		StringBuilder result = new StringBuilder();
		result.Append( "[" );
		bool foundValid = false;
		foreach ( KeyValuePair<string, bool> kvp in unlockDict )
		{
			if ( !kvp.Value )
			{
				continue;
			}

			result.Append( "\"" );
			result.Append( kvp.Key ); 
			result.Append( "\"," );
			foundValid = true;
		}

		if ( foundValid )
		{
			result.Length -= 1;
		}

		result.Append( "]" );

		return result.ToString();
	}
	
	/// <summary>
	/// Same array format, listing the levels whose records report Unlocked.
	/// </summary>
	public string GetLevelsUnlockedJSON()
	{
		StringBuilder result = new StringBuilder();
		result.Append( "[" );
		bool foundValid = false;
		foreach ( KeyValuePair<string, FLevelInfo> kvp in mLevelInfo )
		{
			if ( !kvp.Value.Unlocked )
			{
				continue;
			}

			result.Append( "\"" );
			result.Append( kvp.Key ); 
			result.Append( "\"," );
			foundValid = true;
		}

		if ( foundValid )
		{
			result.Length -= 1;
		}

		result.Append( "]" );

		return result.ToString();
	}

	public string GetUnitsUnlockedJSON()
	{
		return BuildJSONUnlockSnippet( UnitsUnlocked );
	}

	public string GetUpgradesUnlockedJSON()
	{
		return BuildJSONUnlockSnippet( UpgradesUnlocked );
	}
	
	/// <summary>
	/// Lists every key in the order map without looking at the order values.
	/// </summary>
	public string GetUpgradesOwnedJSON()
	{
		StringBuilder result = new StringBuilder();
		result.Append( "[" );
		bool foundValid = false;
		foreach ( KeyValuePair<string, int> kvp in mUpgradesOwnedOrder )
		{
			result.Append( "\"" );
			result.Append( kvp.Key ); 
			result.Append( "\"," );
			foundValid = true;
		}

		if ( foundValid )
		{
			result.Length -= 1;
		}

		result.Append( "]" );

		return result.ToString();
	}
	
	/// <summary>
	/// Booster consumables count only when includeBoosters is set.
	/// </summary>
	public int GetTotalConsumableAmount( bool includeBoosters = false )
	{
		int total = 0;
		foreach ( KeyValuePair<string, FConsumableInfo> ci in mConsumableInfo )
		{
			FConsumableProto proto = FApp.ConsumableManager.GetConsumableProto( ci.Key );
			if ( includeBoosters || !proto.Booster )
			{
				total += ci.Value.Amount;
			}
		}

		return total;
	}

	public int GetConsumableAmount( string name )
	{
		FConsumableInfo consumableInfo = GetConsumableInfo( name );
		if ( consumableInfo == null )
		{
			return 0;
		}

		return consumableInfo.Amount;
	}

	/// <summary>
	/// Fails for unknown consumables. Amounts are clamped to MaxCount, and the free portion is
	/// tracked and clamped separately when free is set. With MaxCount 10, adding 5 to 8 leaves 10.
	/// </summary>
	public bool AddConsumable( string name, int amount, bool free )
	{
		FConsumableProto consumable = FApp.ConsumableManager.GetConsumableProto( name );
		if ( consumable == null )
		{
			return false;
		}
		
		FConsumableInfo consumableInfo = GetConsumableInfo( name, true );
		if ( consumableInfo == null )
		{
			return false;
		}
		
		consumableInfo.Amount += amount;
		// The amount is not checked for sign, so a negative amount lowers the count with no floor
		// here.
		consumableInfo.Amount = Mathf.Min( consumableInfo.Amount, consumable.MaxCount );

		if ( free )
		{
			consumableInfo.FreeAmount += amount;
			consumableInfo.FreeAmount = Mathf.Min( consumableInfo.FreeAmount, consumable.MaxCount );
		}

		if ( ConsumablesChangedEvent != null )
		{
			ConsumablesChangedEvent();
		}

		return true;
	}

	/// <summary>
	/// Fails when the consumable is unknown, has no record or none are left. The amount is reduced
	/// and floored at 0. Free units are used first: if any free remain, FreeAmount is reduced and
	/// the paid stat is not counted. Example: Amount 3 and Free 1, spending 2, leave Amount 1 and
	/// Free 0 with no paid stat.
	/// </summary>
	public bool SpendConsumable( string name, int amount )
	{
		FConsumableProto consumable = FApp.ConsumableManager.GetConsumableProto( name );
		if ( consumable == null )
		{
			return false;
		}
		
		FConsumableInfo consumableInfo = GetConsumableInfo( name );
		if ( consumableInfo == null )
		{
			return false;
		}

		// The check only requires some stock, so spending more than is held still succeeds,
		// leaving 0.
		if ( consumableInfo.Amount <= 0 )
		{
			return false;
		}

		consumableInfo.Amount -= amount;
		consumableInfo.Amount = Mathf.Max( consumableInfo.Amount, 0 );

		// The usage stat counts one per call, not per unit spent.
		consumable.UseStat.Add( 1 );

		// A spend counts as paid only when no free units remain.
		if ( consumableInfo.FreeAmount > 0 )
		{
			consumableInfo.FreeAmount -= amount;
			consumableInfo.FreeAmount = Mathf.Max( consumableInfo.FreeAmount, 0 );
		}
		else
		{
			consumable.UsePaidStat.Add( 1 );
		}

		if ( ConsumablesChangedEvent != null )
		{
			ConsumablesChangedEvent();
		}

		return true;
	}

	public void ResetConsumables( bool clear = true )
	{
		if ( mConsumableInfo == null )
		{
			mConsumableInfo = new Dictionary<string, FConsumableInfo>();
		}
		else if ( clear )
		{
			mConsumableInfo.Clear();
		}

		if ( ConsumablesChangedEvent != null )
		{
			ConsumablesChangedEvent();
		}
	}

	/// <summary>
	/// "NeverAsk" blocks rating prompts for good. A stored version equal to the current build
	/// blocks them for this build. Init's "NeverRated" allows them.
	/// </summary>
	public bool CanAskToRate()
	{
		if( RatedVersion == "NeverAsk")
		{
			return false;
		}

		if( RatedVersion == FVersionInfo.GetVersionString() )
		{
			return false;
		}

		return true;
	}
	
	public bool CanPayCost( string resource, float amount )
	{
		FResourceType rType = FApp.ResourceManager.GetType( resource );
		return ( CanPayCost( rType.ID, amount ) );
	}

	/// <summary>
	/// Compares the float cost with the bucket amount directly, with no rounding.
	/// </summary>
	public bool CanPayCost( int resourceID, float amount )
	{
		return ( mResources.GetAmount( resourceID ) >= amount );
	}

	public bool PayCost( string resource, float amount )
	{
		FResourceType rType = FApp.ResourceManager.GetType( resource );
		return ( PayCost( rType.ID, amount ) );
	}

	public bool PayCost( int resourceID, float amount )
	{
		if ( !CanPayCost( resourceID, amount ) )
		{
			return false;
		}

		// Rounds down before spending, so a cost of 4.7 spends 4. Spending goes through
		// SpendResource for stats and events.
		int spendAmount = Mathf.FloorToInt( amount );

		FResourceType rType = FApp.ResourceManager.GetType( resourceID );
		SpendResource( rType, spendAmount );

		return true;
	}
	
	public void ResetNonConsumables( bool clear = true )
	{
		if ( mNonConsumableIAPs == null )
		{
			mNonConsumableIAPs = new Dictionary<string, bool>();
		}
		else if ( clear )
		{
			mNonConsumableIAPs.Clear();
		}
	}
	
	public void PurchaseNonConsumableIAP( string name )
	{
		mNonConsumableIAPs[name] = true;
	}

	public bool HasPurchasedNonConsumableIAP( string name )
	{
		if ( name == null )
		{
			return false;
		}

		bool purchased;
		if ( !mNonConsumableIAPs.TryGetValue( name, out purchased ) )
		{
			return false;
		}

		return purchased;
	}
	
	/// <summary>
	/// Rebuilds UnlockNextLevels and reruns the campaign requirement sweep. Each won level, or
	/// every level with forceAll, then applies its previous-level win effects. The list's contents
	/// are applied afterwards, once all of those effects have run.
	/// </summary>
	public void ApplyUnlockedLevelWinEffects( bool forceAll = false )
	{
		UnlockNextLevels = new List<FEffectUnlockNextLevel>();
		CheckCampaignRequirements();
		foreach ( KeyValuePair<string, FLevelInfo> kvp in mLevelInfo )
		{
			if ( forceAll || ( kvp.Value.Wins > 0 ) )
			{
				FCampaignLevel level = FApp.CampaignManager.GetLevel( kvp.Key );
				if ( level != null )
				{
					level.ApplyPreviousLevelWinEffects( this );
				}
			}
		}

		// Indexed loop rather than foreach, so the list is read by position while the entries are
		// applied.
		for ( int i = 0; i < UnlockNextLevels.Count; ++i )
		{
			UnlockNextLevels[i].Apply( this );
		}
	}

	/// <summary>
	/// Applies each catalog card that has any record in mCardsUnlocked, whatever its XP, to the
	/// given player.
	/// </summary>
	public void ApplyCardUpgradeEffects( FPlayer player )
	{
		if ( player == null )
		{
			return;
		}

		foreach ( KeyValuePair<string, FCard> kvp in FApp.CardManager.Cards )
		{
			FCard card = kvp.Value;
			FPlayerCard playerCard = null;
			if ( mCardsUnlocked.TryGetValue( card.Name, out playerCard ) )
			{
				card.Apply( player );
			}
		}
	}
	
	public void ResetLastGiftSentTimes( bool clear = true )
	{
		if ( mLastGiftSentTimes == null )
		{
			mLastGiftSentTimes = new Dictionary<string, DateTime>();
		}
		else if ( clear )
		{
			mLastGiftSentTimes.Clear();
		}
	}
	
	public void ResetExperimentInit( bool clear = true )
	{
		if ( mExperimentInit == null )
		{
			mExperimentInit = new Dictionary<string, string>();
		}
		else if ( clear )
		{
			mExperimentInit.Clear();
		}
	}

	/// <summary>
	/// Gifts are allowed when nothing is tracked for the recipient. Otherwise at least 86400
	/// seconds must have passed since the last gift.
	/// </summary>
	public bool CanSendGift( string recipientUserID )
	{
		if ( ( mLastGiftSentTimes == null ) || ( recipientUserID == null ) )
		{
			return true;
		}

		if ( !mLastGiftSentTimes.ContainsKey( recipientUserID ) )
		{
			return true;
		}

		DateTime lastSent = mLastGiftSentTimes[recipientUserID];
		return ( ( FApp.UtcNow - lastSent ).TotalSeconds >= DefaultSecondsBetweenSendingGifts );
	}

	public void SetGiftSent( string recipientUserID )
	{
		if ( ( mLastGiftSentTimes == null ) || ( recipientUserID == null ) )
		{
			return;
		}

		mLastGiftSentTimes[recipientUserID] = FApp.UtcNow;
	}
	
	public int GetUpgradesUnlockedCount()
	{
		int count = 0;
		foreach ( KeyValuePair<string, bool> kvp in mUpgradesUnlocked )
		{
			if ( kvp.Value )
			{
				count++;
			}
		}

		return count;
	}

	public int GetUpgradesOwnedCount()
	{
		return mUpgradesOwnedOrder.Count;
	}

	/// <summary>
	/// Collects unlocked cards that are not consumable, and are valid for checkCiv when one is
	/// given. They are kept sorted by card level, highest first. It then sums the levels of the top
	/// limitTo cards, or all of them. Levels 5, 2 and 4 with limitTo 2 give 9.
	/// </summary>
	public int GetPlayerLevelForCards( FCiv checkCiv = null, int limitTo = -1 )
	{
		List<FCard> sortedCards = new List<FCard>();
		foreach ( KeyValuePair<string, FPlayerCard> kvp in CardsUnlocked )
		{
			FCard card = FApp.CardManager.GetCard( kvp.Key );
			if ( card == null )
			{
				continue;
			}

			if ( ( card.Consumable ) )
			{
				continue;
			}

			if ( ( checkCiv != null ) && ( !checkCiv.IsValidCard( card ) ) )
			{
				continue;
			}

			// The first card goes straight in; later cards are placed against it.
			if ( sortedCards.Count <= 0 )
			{
				sortedCards.Add( card );
				continue;
			}
			

			int curLevel = card.GetLevelForXP( kvp.Value.XP );
			bool foundInsertSpot = false;
			// A card goes in front of the first card with a strictly lower level. Ties keep
			// arrival order, and a card lower than all goes last.
			for ( int i = 0; i < sortedCards.Count; ++i )
			{
				FPlayerCard c = null;
				if ( !CardsUnlocked.TryGetValue( sortedCards[i].Name, out c ) )
				{
					continue;
				}

				int foundXP = c.XP;
				int foundLevel = sortedCards[i].GetLevelForXP( foundXP );
				if ( curLevel > foundLevel )
				{
					sortedCards.Insert( i, card );
					foundInsertSpot = true;
					break;
				}
			}

			if ( !foundInsertSpot )
			{
				sortedCards.Add( card );
			}
		}

		int playerLevel = 0;
		int numEntriesToEvaluate = 0;
		// limitTo of 0 or less means every card counts.
		if ( limitTo > 0 )
		{
			numEntriesToEvaluate = Mathf.Min( limitTo, sortedCards.Count );
		}
		else
		{
			numEntriesToEvaluate = sortedCards.Count;
		}

		for ( int i = 0; i < numEntriesToEvaluate; ++i )
		{
			FPlayerCard c = null;
			if ( !CardsUnlocked.TryGetValue( sortedCards[i].Name, out c ) )
			{
				continue;
			}

			playerLevel += sortedCards[i].GetLevelForXP( c.XP );
		}

		return playerLevel;
	}

	public void UnlockAmbassadorSlot()
	{
		AmbassadorSlotUnlocked = true;
	}
	
	/// <summary>
	/// Opens one slot while the open count is below both slotCountCheck and the total. With 1 of 3
	/// open and a check of 2, the first call opens a second slot and the next returns false. The
	/// map page is flagged to show its unlock dialog.
	/// </summary>
	public bool UnlockCardSlot( int slotCountCheck = int.MaxValue )
	{
		if ( ( NumCardSlotsUnlocked < slotCountCheck ) && ( NumCardSlotsUnlocked < NumCardSlots ) )
		{
			if ( ( FApp.HUD != null ) && ( FApp.HUD.PageMetaMap != null ) )
			{
				FApp.HUD.PageMetaMap.ShowCardSlotUnlockDialog = true;
			}

			NumCardSlotsUnlocked++;
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Requires a record, and then either a consumable card or a positive XP count.
	/// </summary>
	public bool IsCardUnlocked( string cardName )
	{
		if ( cardName == null )
		{
			return false;
		}

		FPlayerCard playerCard = null;
		if ( !mCardsUnlocked.TryGetValue( cardName, out playerCard ) )
		{
			return false;
		}

		FCard card = FApp.CardManager.GetCard( cardName );
		if ( ( card !=null ) && ( card.Consumable ) )
		{
			return true;
		}

		return ( playerCard.XP > 0 );
	}

	public FPlayerCard GetCard( string cardName )
	{
		FPlayerCard playerCard = null;
		if ( mCardsUnlocked.TryGetValue( cardName, out playerCard ) )
		{
			return ( playerCard );
		}

		return null;
	}
	
	public int GetCardXP( string cardName )
	{
		if ( cardName == null )
		{
			return 0;
		}

		int curCount = 0;
		FPlayerCard playerCard = null;
		if ( mCardsUnlocked.TryGetValue( cardName, out playerCard ) )
		{
			curCount = playerCard.XP;
		}

		return ( curCount );
	}

	public int GetCardCount( string cardName )
	{
		return ( GetCardXP( cardName ) );
	}

	/// <summary>
	/// The cost comes from the catalog card for the player's current XP. It is 0 when the name is
	/// null or the player lacks the card.
	/// </summary>
	public int GetCardCost( string cardName )
	{
		if ( cardName == null )
		{
			return 0;
		}

		int curCost = 0;
		
		FPlayerCard playerCard = null;
		if ( mCardsUnlocked.TryGetValue( cardName, out playerCard ) )
		{
			FCard card = FApp.CardManager.GetCard( cardName );
			if ( card != null )
			{
				curCost = card.GetCostForXP( playerCard.XP );
			}
		}

		return ( curCost );
	}
	
	/// <summary>
	/// Needs an existing level record, since none is created here. It stores the cards for that civ
	/// and requests a local save only.
	/// </summary>
	public void SetEquippedCards( string levelName, string civName, Dictionary<int, FCard> cards )
	{
		if ( !levelName.Valid() || !civName.Valid() )
		{
			return;
		}

		// An unknown level name is ignored silently.
		FLevelInfo levelInfo = GetLevelInfo( levelName );
		if ( levelInfo == null )
		{
			return;
		}

		levelInfo.SetEquippedCards( civName, cards );
		Save( false );
	}

	/// <summary>
	/// clear=true empties the map. Start-unlocked cards then get a record with XP 1 only if they
	/// have none, so loaded XP is kept when clear is false.
	/// </summary>
	public void ResetCardLocks( bool clear = true )
	{
		if ( mCardsUnlocked == null )
		{
			mCardsUnlocked = new Dictionary<string, FPlayerCard>();
		}
		else if ( clear )
		{
			mCardsUnlocked.Clear();
		}

		if ( FApp.CardManager.Cards == null )
		{
			return;
		}
		
		foreach ( KeyValuePair<string, FCard> kvp in FApp.CardManager.Cards )
		{
			FCard card = kvp.Value;
			bool starts = card.StartsUnlocked;
			if ( starts )
			{
				FPlayerCard playerCard = null;
				if ( !mCardsUnlocked.TryGetValue( card.Name, out playerCard ) )
				{
					playerCard = new FPlayerCard();
					playerCard.XP = 1;	// set to the count required for one card
					mCardsUnlocked[card.Name] = playerCard;
				}
			}
		}
	}

	/// <summary>
	/// Fails quietly for unknown cards. A first unlock creates the record, marks it new and
	/// rechecks the campaign, since card ownership can satisfy requirements. The count added is
	/// limited by GetMaxUpgradeCount for the current XP. The level-change event fires only if the
	/// card's level rose, the unlock event always fires, and a commerce analytics event is sent.
	/// </summary>
	public void UnlockCard( string name, int count = 1, Valleza.Analytics.Events.HeroCommerceEvent heroCommerceEvent = null )
	{
		FCard card = FApp.CardManager.GetCard( name );
		if ( card == null )
		{
			return;
		}

		int delta = count;
		FPlayerCard curCard = null;
		// A new card starts from its catalog defaults before the count is added.
		if ( !mCardsUnlocked.TryGetValue( name, out curCard ) )
		{
			delta = card.GetMaxUpgradeCount( delta, 0, HumanPlayer );

			curCard = new FPlayerCard( card );
			mCardsUnlocked[name] = curCard;
			SetCardNew( name, true );
			CheckCampaignRequirements();
		}

		// The count actually added is limited by the card's upgrade rules for the current XP and
		// HumanPlayer.
		delta = card.GetMaxUpgradeCount( count, curCard.XP, HumanPlayer );

		int oldXP = curCard.XP;
		int newXP = delta + oldXP;
		int oldLevel = card.GetLevelForXP( curCard.XP );
		int newLevel = card.GetLevelForXP( newXP );

		mCardsUnlocked[name].XP = newXP;
		// Levels are compared before and after the XP change to decide whether to raise the level
		// event.
		if ( ( newLevel > oldLevel ) && ( CardLevelChangedEvent != null ) )
		{
			CardLevelChangedEvent();
		}
		if ( CardsUnlockedChangedEvent != null )
		{
			CardsUnlockedChangedEvent();
		}
		
		// Without a caller's event, a new one is built with cost 0 and an empty price map. A
		// caller's event only gets the card attached.
		if ( heroCommerceEvent == null )
		{
			heroCommerceEvent = new HeroCommerceEvent();
			heroCommerceEvent.SetData( card, 0, new Dictionary<string, int>() );
		}
		else
		{
			heroCommerceEvent.SetCard( card );
		}
		heroCommerceEvent.Send();
	}
	
	/// <summary>
	/// Adds one count to every catalog card through UnlockCard, so the events and analytics fire
	/// for each.
	/// </summary>
	public void DebugUnlockAllCards()
	{
		foreach ( KeyValuePair<string, FCard> kvp in FApp.CardManager.Cards )
		{
			UnlockCard( kvp.Key );
		}
	}

	public void DebugCards()
	{
		string mInfoString = "* * * * *    Cards    * * * * *\n";
		mInfoString += "    Unlocked : \n";
		int i = 0;
		foreach ( KeyValuePair<string, FPlayerCard> kvp in CardsUnlocked )
		{
			FPlayerCard playerCard = kvp.Value;
			mInfoString += "[" + i.ToString( "D3" ) + "]  " + kvp.Key + "  count/xp = " + playerCard.XP + "\n";
			i++;
		}
	}

	public void ResetTowers( bool clear = true, bool debug = false )
	{
		
	}

	public bool CanPlayCiv( string civName )
	{
		if ( IsCivUnlocked( civName ) )
		{
			return true;
		}
		return false;
	}

	public bool IsCivUnlocked( string civName )
	{
		if ( civName == null )
		{
			return false;
		}

		bool civUnlocked;
		if ( !mCivsUnlocked.TryGetValue( civName, out civUnlocked ) )
		{
			return false;
		}

		return civUnlocked;
	}

	/// <summary>
	/// Marks the civ unlocked and raises SquadPowersUnlockedChangedEvent, since this class has no
	/// separate civ event.
	/// </summary>
	public void UnlockCiv( string civName )
	{
		if ( IsCivUnlocked( civName ) )
		{
			return;
		}
		mCivsUnlocked[civName] = true;
		if ( SquadPowersUnlockedChangedEvent != null )
		{
			SquadPowersUnlockedChangedEvent();
		}
	}

	public void ResetCivLocks( bool clear = true )
	{
		if ( mCivsUnlocked == null )
		{
			mCivsUnlocked = new Dictionary<string, bool>();
		}
		else if ( clear )
		{
			mCivsUnlocked.Clear();
		}

		if ( FApp.CivManager == null )
		{
			return;
		}

		for ( int i = 0; i < FApp.CivManager.Civs.Count; i++ )
		{
			FCiv civ = FApp.CivManager.Civs[i];
			if ( civ.StartsUnlocked )
			{
				mCivsUnlocked[civ.Name] = true;
			}
		}
	}

	/// <summary>
	/// Makes sure a GUID and install time exist, storing the local UTC offset in whole hours. It
	/// then starts a coroutine that reports the install once the app is ready.
	/// </summary>
	protected void HandleInstall()
	{
		if ( PlayerGuid == Guid.Empty )
		{
			CreatePlayerGuid();
		}

		if ( InstalledDateTime == DateTime.MinValue )
		{
			InstalledDateTime = FApp.UtcNow;
			System.TimeZone localZone = System.TimeZone.CurrentTimeZone;
			TimeSpan currentOffset = localZone.GetUtcOffset( FApp.Now );
			InstalledTimeZone = currentOffset.Hours.ToString();
		}

		FGameUtil.StartCoroutine( WaitToReportInstall() );
	}

	/// <summary>
	/// Fills 16 bytes from the cryptographic random generator and builds the GUID from them.
	/// </summary>
	protected void CreatePlayerGuid()
	{
		byte[] guidBytes = new byte[16];
		new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes( guidBytes );
		PlayerGuid = new Guid( guidBytes );
	}

	/// <summary>
	/// Waits up to 10 frames for the build number to become available, then waits as long as needed
	/// for app init before logging "install" to Mixpanel.
	/// </summary>
	public IEnumerator WaitToReportInstall()
	{
		int failsafeCount = 10;
		// The frame limit lets the report go ahead even if the build number never arrives.
		while ( ( FVersionInfo.CoreBuildNumber < 0 ) && ( failsafeCount > 0 ) )
		{
			yield return null;
			failsafeCount--;
		}

		// This wait has no limit; the event is sent only after FApp.InitComplete.
		while ( !FApp.InitComplete )
		{
			yield return null;
		}

		FMixpanel.LogEvent( "install", null );
	}
	
	/// <summary>
	/// Maps the player to a stable value in [0, 1] from the first four bytes of the GUID, or of the
	/// SHA-1 hash of the GUID plus randomizer. Different randomizers give independent splits for
	/// the same player.
	/// </summary>
	public float GetRandomSubsetScore( byte[] randomizer = null )
	{
		byte[] bytes = PlayerGuid.ToByteArray();
		
		if ( randomizer != null )
		{
			bytes = FUtil.SHA1Hash( FUtil.Concat( bytes, randomizer ) );
		}

		// The uint is divided by its maximum, 4294967295, so 0x80000000 gives about 0.5.
		uint npercent = BitConverter.ToUInt32( bytes, 0 );
		float percent = ( float ) npercent / 4294967295f;

		return( percent );
	}
	
	/// <summary>
	/// percent is on a 0–100 scale: 10 puts players whose score is below 0.1 into the subset.
	/// </summary>
	public bool IsInRandomSubset( float percent, byte[] randomizer = null )
	{
		if ( GetRandomSubsetScore( randomizer ) < ( 0.01f * percent ) )
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Counts a new session, zeroes the per-session attempt and win counters, and requests a save,
	/// all through FApp.PlayerData.
	/// </summary>
	public void NewSession()
	{
		FApp.PlayerData.NumSessions++;
		FApp.PlayerData.SessionLevelAttempts = 0;
		FApp.PlayerData.SessionWins = 0;
		FApp.PlayerData.Save();
	}

	/// <summary>
	/// Overwrites any earlier value for the experiment; the map is saved under ExperimentInit.
	/// </summary>
	public void SetExperimentInit( string experiment, string initValue )
	{
		mExperimentInit[experiment] = initValue;
	}

	public string GetExperimentInit( string experiment )
	{
		string initValue = FUtil.Get( mExperimentInit, experiment );
		return ( initValue );
	}

    /// <summary>
    /// Calls are omitted unless DEBUG_PLAYER_SAVE_DATA is defined.
    /// </summary>
    [Conditional("DEBUG_PLAYER_SAVE_DATA")]
	public void PDLog( string str )
	{
		if ( BlockSaves )
		{
			return;
		}
	}

	/// <summary>
	/// Removes one recipe and pays its GoodsValue in gold. Nothing is paid when the recipe was not
	/// in stock.
	/// </summary>
	public bool HandleSellRecipe( string recipeName )
	{
		bool consumed = HandleConsumeRecipe( recipeName );
		if ( consumed )
		{
			FRecipe recipe = FApp.RecipeManager.GetRecipe( recipeName );
			if ( recipe == null )
				return false;

			EarnResource( FApp.ResourceManager.ResourceIDs.Gold, recipe.GoodsValue );
		}
		return consumed;
	}

	/// <summary>
	/// Removes one unit of a known recipe that is in stock, drops the entry at zero, reduces the
	/// recorded gains and raises the inventory event. Unknown or out-of-stock recipes return false.
	/// </summary>
	public bool HandleConsumeRecipe( string recipeName )
	{
		if ( !recipeName.Valid() )
			return false;

		FRecipe recipe = FApp.RecipeManager.GetRecipe( recipeName );
		if ( recipe == null )
			return false;

		int q = 0;
		// A stored count of 0 or less counts as out of stock.
		if ( Inventory.TryGetValue( recipeName, out q ) && q > 0 )
		{
			Inventory[recipeName]--;
			if ( Inventory[recipeName] <= 0 )
				Inventory.Remove( recipeName );

			ModifyInventoryGains( recipeName, -1 );

			if ( InventoryChangedEvent != null )
			{
				InventoryChangedEvent();
			}

			return true;
		}

		// No Recipe
		return false;
	}

	/// <summary>
	/// Consumes each recipe the given number of times. It keeps going after failures, and the
	/// result is false if any single unit was missing. {A:2} with one in stock uses that one and
	/// returns false.
	/// </summary>
	public bool HandleConsumeRecipes( Dictionary<string, int> recipes )
	{
		if ( recipes == null )
			return false;
			
		bool retVal = true;
		foreach ( KeyValuePair<string, int> kvp in recipes )
		{
			// &= keeps the loop running so every available unit is still consumed after a failure.
			for ( int i=0; i <kvp.Value; ++i) 
				retVal &= FApp.PlayerData.HandleConsumeRecipe( kvp.Key );
		}

		if ( InventoryChangedEvent != null )
		{
			InventoryChangedEvent();
		}

		return retVal;
	}

	/// <summary>
	/// Adds amount to a known recipe, creating the entry if needed, records the gain, raises the
	/// event and requests a local-only save. A non-positive amount is not rejected here.
	/// </summary>
	public bool HandleGainRecipe( string recipeName, int amount = 1 )
	{
		if ( !recipeName.Valid() )
			return false;

		FRecipe recipe = FApp.RecipeManager.GetRecipe( recipeName );
		if ( recipe == null )
			return false;

		int curAmount = 0;
		if ( mInventory.TryGetValue( recipeName, out curAmount ) )
		{
			mInventory[recipeName] += amount;
			ModifyInventoryGains( recipeName, amount );
		}
		else
		{
			// Add Recipe
			mInventory.Add( recipeName, amount );
			ModifyInventoryGains( recipeName, amount );
		}
		if ( InventoryChangedEvent != null )
		{
			InventoryChangedEvent();
		}

		FApp.PlayerData.Save( false );

		return true;
	}

	/// <summary>
	/// Counts recipes that need at least one item and whose required items are all present in the
	/// inventory.
	/// </summary>
	public int GetCraftableRecipeCount()
	{
		Dictionary<string, FRecipe> recipes = FApp.RecipeManager.GetAllRecipes();
		int total = 0;
		foreach ( KeyValuePair<string, FRecipe> kvp in recipes )
		{
			if ( ( kvp.Value.ItemsCount > 0 ) && kvp.Value.HaveRequiredItems( mInventory ) )
				total ++;
		}
	
		return total;
	}

	/// <summary>
	/// Counts unlocked cards that can be upgraded with the current recipes. It checks against
	/// MetamapPlayer, so RefreshMetamapPlayer should have run first.
	/// </summary>
	public int GetUpgradableHeroCount()
	{
		Dictionary<string, FCard> cards = FApp.CardManager.Cards;
		int total = 0;
		foreach ( KeyValuePair<string, FCard> kvp in cards )
		{
			if ( FApp.PlayerData.IsCardUnlocked( kvp.Key ) && kvp.Value.HaveRecipesToUpgrade( FApp.PlayerData.MetamapPlayer, mInventory ) )
			{
				total++;
			}
		}
	
		return total;
	}

	/// <summary>
	/// Builds the report id as the attacker's account id followed by the report's end time in whole
	/// UTC seconds. For account "42" and 636000000000000000 ticks this gives "4263600000000". It
	/// returns whether attackId equals that id, and the id is returned in the out parameter even
	/// when they differ.
	/// </summary>
	public static bool IsLastSeenAttack( string attackId, FAttackReport attackReport, out string attackReportId )
	{
		attackReportId = string.Empty;
		if ( ( attackReport == null ) || ( !attackId.Valid() ) )
		{
			return false;
		}

		// DateTime ticks are 100 ns, so dividing by 10,000,000 gives whole seconds.
		long utcTicks = attackReport.EndUtc.ToUniversalTime().Ticks / 10000000;
		attackReportId = attackReport.Player.AccountId + utcTicks;
		return attackId.Equals( attackReportId );
	}
}
