/*
 * Runs one battle map. Awake registers the world as FApp.World. The Initialize coroutine loads the
 * map XML, params, camera, players, terrain, triggers and starting items, then reports through its
 * callback. StartGame begins the match, which stays paused until ResumeGame. Each frame Update
 * steps triggers, players, squads, units and terrain with a speed-scaled delta, then empties the
 * destroy queues, so squads and units leave the lists only between updates. After that it checks
 * for the end, and a win or loss starts a short countdown. RegisterGame then records the result,
 * and the game over page opens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Valleza.Server;
using Valleza.Server.Data;

// The battle world: players, terrain, squads and units of one map, run frame by frame from StartGame to the game over.
public class FWorld : MonoBehaviour
{
	/// <summary>
	/// The map type is set from outside after creation. BattlegroundEdit keeps the world from being
	/// Active, starts no server game and grants no loot. FVP makes StartGame spawn the selected
	/// opponent's defenses and heroes.
	/// </summary>
	public enum MapSubtype
	{
		None,
		Town,
		Story,
		FVP,
		Repel,
		BattlegroundEdit,
	}

	/// <summary>
	/// None means the battle is still running. RegisterGame treats every state but Win as a loss,
	/// and Quit ends without the game over page.
	/// </summary>
	public enum OverStates
	{
		None,
		Win,
		Lose,
		Quit,
	}

	public static Color SelectionTint = new Color(0.4f, 0.4f, 0.4f, 0.0f);
	public static Color SelectionInvalidTint = new Color(0.7f, 0.0f, 0.0f, 0.0f);
	public static Vector2 cDefaultTileSize = new Vector2(64.0f, 64.0f);
	/// <summary>
	/// RaycastScreenPosToAllSquads lifts a squad's selection sphere by its radius times this
	/// factor, so the sphere rests on the ground. It halves a selected squad's sphere with the next
	/// factor.
	/// </summary>
	public const float cSquadSelectRadiusHeightFactor = 1.0f;
	public const float cSelectedSquadSelectRadiusReductionFactor = 0.5f;
	/// <summary>
	/// Camera pitch in degrees. GetDefaultCameraHeight gives 45 x sin 55°, about 36.9.
	/// </summary>
	public const float cCameraAngle = 55.0f;
	public const float cDefaultCameraDistance = 45.0f;
	public const float cFieldOfView = 40.0f;
	/// <summary>
	/// Seconds between StartFinishSequence and FinishGame. It is also how long the victory or
	/// defeat message stays up.
	/// </summary>
	public const float cFinishDelay = 2.0f;
	/// <summary>
	/// SellSquad returns this share of the type's cost, so a 150-gold squad gives back 75 gold.
	/// </summary>
	public const float cSellRefund = 0.5f;
	/// <summary>
	/// The smallest selection radius, so every squad's selection sphere is at least 3 units across.
	/// </summary>
	public const float cMinimumSelectRadius = 1.5f;

	protected List<FPlayer> mPlayers = new List<FPlayer>();
	protected List<FSquad> mSquads = new List<FSquad>();
	protected List<FUnit> mUnits = new List<FUnit>();
	protected List<FSquad> mSelectedSquads = new List<FSquad>();
	/// <summary>
	/// Squads and units wait here until ProcessDestroyQueue runs after the frame's updates. A squad
	/// or unit already queued is not added again.
	/// </summary>
	protected List<FSquad> mSquadsToDestroy = new List<FSquad>();
	protected List<FUnit> mUnitsToDestroy = new List<FUnit>();
	/// <summary>
	/// Update walks these per-frame snapshots, so squads and units created during their own updates
	/// do not change the list being iterated. New ones start updating on the next frame.
	/// </summary>
	protected List<FSquad> mTempSquads = new List<FSquad>();
	protected List<FUnit> mTempUnits = new List<FUnit>();
	protected List<FResourceSite> mResourceSites = new List<FResourceSite>();
	protected List<FBattlegroundPlacement> mBattlegroundPlacements = new List<FBattlegroundPlacement>();
	protected List<FSquad> mBattlegroundAvoidSquads = new List<FSquad>();
	protected List<FGameObjectWrapper> mAttachments = new List<FGameObjectWrapper>();
	protected Dictionary<string, GameObject> mPositionHighlights = new Dictionary<string, GameObject>();
	protected List<string> mUnlockedCards = new List<string>();
	protected List<FTrigger> mObjectiveTriggers = new List<FTrigger>();
	/// <summary>
	/// Records, for each player, whether it had a castle at the start or built one later. True
	/// switches IsDefeated to the castles-only rule.
	/// </summary>
	protected Dictionary<FPlayer, bool> mPlayersWithCastles = new Dictionary<FPlayer, bool>();
	/// <summary>
	/// Losses recorded by TrackDeadSquad and sent with the server's FinishGame: placement GUIDs of
	/// dead buildings and defenders, type names of the human's dead badged squads, and placement
	/// indexes of destroyed buildings.
	/// </summary>
	protected List<string> mDeadBuildingGuids = new List<string>();
	protected List<string> mDeadAttackers = new List<string>();
	protected List<string> mDeadDefenders = new List<string>();
	protected List<int> mDestroyedResourceBuildings = new List<int>();

	protected FTerrain mTerrain;
	protected FPather mPather;
	protected FRandom mRandom;
	protected FTriggerManager mTriggers;
	protected Camera mCamera;
	protected FWorldTouchableInterface mTouchInterface;
	protected FStage mRenderStage;
	protected FMatchLootCollection mMatchLoot;

	protected int mNextSquadID;
	protected int mNextUnitID;
	protected int mNextCommandID;
	protected bool mStarted;
	protected bool mServerGameStarted;
	/// <summary>
	/// The world starts paused, and only ResumeGame sets units running and game time advancing.
	/// </summary>
	protected bool mPaused = true;
	/// <summary>
	/// mOver is set only by RegisterGame. mPendingOver marks the finish countdown that comes before
	/// it.
	/// </summary>
	protected bool mOver;
	protected bool mPendingOver;
	/// <summary>
	/// Makes RegisterGame run once, and after that ResurrectGame refuses.
	/// </summary>
	protected bool mRegistered;
	protected float mFinishTimer;
	/// <summary>
	/// Seconds left before CheckGameOver runs again after ResurrectGame. It counts down only while
	/// the world is neither paused nor over.
	/// </summary>
	protected float mGraceTime;
	/// <summary>
	/// Camera position at the last RefreshScreenNodes. LateUpdate refreshes once the camera has
	/// moved away from it.
	/// </summary>
	protected Vector3 mLastCameraPosition;
	protected float mShakeTimeLeft;
	protected float mShakeDuration;
	protected float mShakeFrequency;
	protected float mShakeMagnitude;
	protected float mShakeStepTimer;
	/// <summary>
	/// The displacement the shake currently adds to the camera, taken back before the next one is
	/// applied.
	/// </summary>
	protected Vector3 mShakeOffset;

	/// <summary>
	/// Set at the end of a successful Initialize and cleared by ReleaseStuff. Update and StartGame
	/// do nothing while it is false.
	/// </summary>
	public bool mIsInitialized;

	public string Name { get; set; }
	public string Music { get; set; }
	public MapSubtype MapType { get; set; }
	public FGameStyle.Types Style { get; set; }
	public FCampaignLevel CampaignLevel { get; set; }
	public FGameParams GameParams { get; set; }
	public FPlayer ControlPlayer { get; set; }
	/// <summary>
	/// Each holds the first player of its type in file order, as LoadPlayers sets them.
	/// </summary>
	public FPlayer HumanPlayer { get; protected set; }
	public FPlayer AIPlayer { get; protected set; }
	public FPlayer WorldPlayer { get; protected set; }
	public int NumberPlayers { get { return mPlayers.Count; } }
	public List<FSquad> Squads { get { return mSquads; } }
	public List<FUnit> Units { get { return mUnits; } }
	public List<FSquad> SelectedSquads { get { return mSelectedSquads; } }
	public List<FResourceSite> ResourceSites { get { return mResourceSites; } }
	public List<FBattlegroundPlacement> BattlegroundPlacements { get { return mBattlegroundPlacements; } }
	public List<FSquad> BattlegroundAvoidSquads { get { return mBattlegroundAvoidSquads; } }
	public List<FTrigger> ObjectiveTriggers { get { return mObjectiveTriggers; } }
	public List<string> UnlockedCards { get { return mUnlockedCards; } }
	public FTerrain Terrain { get { return mTerrain; } }
	public FPather Pather { get { return mPather; } }
	public FRandom Random { get { return mRandom; } }
	public FTriggerManager Triggers { get { return mTriggers; } }
	public Camera Camera { get { return mCamera; } }
	public FWorldTouchableInterface TouchInterface { get { return mTouchInterface; } }
	public FStage RenderStage { get { return mRenderStage; } }
	public string SelectedPowerName { get; set; }
	public float GameTime { get; protected set; }
	/// <summary>
	/// Scales the delta given to triggers, players, squads and units and the growth of GameTime, so
	/// 2 runs the battle twice as fast. Awake sets it to 1.
	/// </summary>
	public float GameSpeed { get; set; }
	/// <summary>
	/// Counts frames since StartGame, paused frames included.
	/// </summary>
	public int UpdateNumber { get; protected set; }
	public int HeroSquadCap { get; set; }
	public bool IgnoreKOTHRules { get; set; }
	public OverStates GameFinishState { get; protected set; }
	public bool PendingOver { get { return mPendingOver; } }
	public bool Over { get { return mOver; } }
	public bool Paused { get { return mPaused; } }
	public bool PausedOrOver { get { return mPaused || mOver; } }
	/// <summary>
	/// Only a started, unfinished battle outside the battleground editor is checked for game over.
	/// </summary>
	public bool Active { get { return mStarted && !mOver && MapType != MapSubtype.BattlegroundEdit; } }
	/// <summary>
	/// Set by RegisterGame from the result and the state of the battle.
	/// </summary>
	public bool FirstMedal { get; protected set; }
	public bool SecondMedal { get; protected set; }
	public bool ThirdMedal { get; protected set; }

	public static float GetDefaultCameraHeight()
	{
		return cDefaultCameraDistance * Mathf.Sin(cCameraAngle * Mathf.Deg2Rad);
	}

	/// <summary>
	/// Covers every layer except UI. Layers.UI is 4, so the mask clears only bit 1 &lt;&lt; 4 = 16.
	/// </summary>
	public static int GetCameraCullingMask()
	{
		return ~(1 << (int)Layers.UI);
	}

	// both players get params: player 1 is human and player 2 the AI unless the level says otherwise
	public static void CheckGameParams(FGameParams gameParams)
	{
		if (gameParams == null)
		{
			return;
		}
		if (gameParams.Player1Params == null)
		{
			gameParams.Player1Params = new FPlayerParams(FPlayer.Types.Human);
		}
		if (gameParams.Player2Params == null)
		{
			gameParams.Player2Params = new FPlayerParams(FPlayer.Types.AI);
		}
		FPlayerParams[] all = { gameParams.Player1Params, gameParams.Player2Params };
		for (int i = 0; i < all.Length; i++)
		{
			// A human without a civ name takes the one last played, when player data exists.
			if (all[i].PlayerType == FPlayer.Types.Human && !FUtil.Valid(all[i].CivName) && FApp.PlayerData != null)
			{
				all[i].CivName = FApp.PlayerData.LastCivPlayed;
			}
		}
	}

	#region life cycle
	/// <summary>
	/// Sets the defaults that Initialize builds on. HeroSquadCap -1 is also what the map attribute
	/// falls back to, and the unseeded FRandom stays unless the map gives a seed.
	/// </summary>
	protected void Awake()
	{
		FApp.World = this;
		Name = string.Empty;
		Music = string.Empty;
		SelectedPowerName = string.Empty;
		MapType = MapSubtype.None;
		Style = FGameStyle.Types.Campaign;
		GameSpeed = 1.0f;
		HeroSquadCap = -1;
		GameFinishState = OverStates.None;
		mRandom = new FRandom();
		mPather = new FPather();
	}

	public IEnumerator Initialize(FCampaignLevel level, string mapFilename, Action<bool> result)
	{
		mIsInitialized = false;
		CampaignLevel = level;
		GameParams = FApp.GameParams;
		// Params are made from the level only when FApp has none. They are stored back there so
		// later code sees the same object.
		if (GameParams == null)
		{
			GameParams = new FGameParams();
			if (level != null)
			{
				GameParams.Init(level);
			}
			FApp.GameParams = GameParams;
		}
		CheckGameParams(GameParams);

		// Names are taken relative to Maps/: Level3 becomes Maps/Level3, and Maps/Level3 stays as
		// it is.
		string path = mapFilename.StartsWith("Maps/") ? mapFilename : "Maps/" + mapFilename;
		XmlElement root = FUtil.LoadXmlAsset(path);
		if (root == null)
		{
			Debug.LogError("FWorld: no map file " + path);
			// Every failure calls result(false) and ends the coroutine. mIsInitialized then stays
			// false, so StartGame refuses to run.
			result(false);
			yield break;
		}

		// Reuses a World stage if one exists, otherwise adds one at index 0.
		mRenderStage = Futile.GetStage("World");
		if (mRenderStage == null)
		{
			mRenderStage = new FStage("World");
			Futile.AddStageAtIndex(mRenderStage, 0);
		}

		// Without a level the name is the file name, so Maps/Forest/Level3 gives Level3.
		Name = level != null ? level.AlternateKey : System.IO.Path.GetFileName(mapFilename);
		Music = root.GetAttrib("Music", "BattleTheme");
		HeroSquadCap = root.GetAttrib("HeroSquadCap", -1);
		IgnoreKOTHRules = root.GetAttrib("IgnoreKOTHRules", false);
		FGameStyle.Types style = FGameStyle.Types.Campaign;
		// An unknown or missing Style keeps Campaign.
		if (root.GetAttrib("Style", string.Empty).EnumTryParse<FGameStyle.Types>(ref style))
		{
			Style = style;
		}
		// A seed of 0 keeps the unseeded generator from Awake. Any other value replaces it with a
		// seeded one, so AI strategies and card picks repeat from run to run.
		int seed = root.GetAttrib("Seed", 0);
		if (seed != 0)
		{
			mRandom = new FRandom(seed);
		}

		// The camera comes first because it also creates mTouchInterface, which PlaceCameraAtStart
		// and StartGame use.
		CreateCamera();

		if (!LoadPlayers(root, level))
		{
			result(false);
			yield break;
		}

		mTerrain = new FTerrain();
		// Waits for the terrain coroutine, then fails the load when it produced no tiles or no
		// obstruction manager.
		yield return FGameUtil.StartCoroutine(mTerrain.CreateTerrain(root.GetChild("Terrain")));
		if (mTerrain.SizeX <= 0 || mTerrain.SizeZ <= 0 || mTerrain.ObstructionManager == null)
		{
			Debug.LogError("FWorld: map " + path + " has no terrain");
			result(false);
			yield break;
		}

		XmlElement triggers = root.GetChild("Triggers");
		if (triggers != null)
		{
			mTriggers = FTriggerManager.CreateFromXml(Name, triggers, "Map." + Name);
			foreach (XmlNode node in triggers.ChildNodes)
			{
				XmlElement element = node as XmlElement;
				// Triggers flagged ShowInLog become objectives, looked up by name in the manager
				// just built. Names it does not know are skipped.
				if (element != null && element.Name == "Trigger" && element.GetAttrib("ShowInLog", false))
				{
					FTrigger trigger = mTriggers.GetTrigger(element.GetAttrib("Name", string.Empty));
					if (trigger != null)
					{
						mObjectiveTriggers.Add(trigger);
					}
				}
			}
		}
		else
		{
			// Without a Triggers element an empty one is used, so mTriggers is set after a
			// successful load.
			mTriggers = FTriggerManager.CreateFromXml(Name, root.OwnerDocument.CreateElement("Triggers"), "Map." + Name);
		}

		// The items need the terrain and WorldPlayer, and the resource sites are built from the
		// squads those items spawn. The camera and the screen nodes are placed last.
		SpawnMapItems(root);
		CreateResourceSites();
		PlaceCameraAtStart();
		RefreshScreenNodes();

		mIsInitialized = true;
		result(true);
	}

	protected void CreateCamera()
	{
		// Runs once per world. A second call keeps the existing camera and touch interface.
		if (mCamera != null)
		{
			return;
		}
		// The camera becomes a child of the world, pitched cCameraAngle about x and drawing from 1
		// to 1000 units ahead.
		GameObject camGO = new GameObject("WorldCamera", typeof(Camera));
		camGO.transform.parent = transform;
		camGO.transform.rotation = Quaternion.Euler(cCameraAngle, 0.0f, 0.0f);
		mCamera = camGO.GetComponent<Camera>();
		mCamera.fieldOfView = cFieldOfView;
		mCamera.nearClipPlane = 1.0f;
		mCamera.farClipPlane = 1000.0f;
		mCamera.cullingMask = GetCameraCullingMask();
		mTouchInterface = new FWorldTouchableInterface(mCamera);
	}

	// players in file order; the world player (neutral squads) is always player 0
	protected bool LoadPlayers(XmlElement root, FCampaignLevel level)
	{
		List<XmlElement> elements = new List<XmlElement>();
		foreach (XmlNode node in root.ChildNodes)
		{
			XmlElement element = node as XmlElement;
			if (element != null && element.Name == "Player")
			{
				elements.Add(element);
			}
		}
		// A map whose first Player element is not flagged World gets one inserted at the front,
		// and the file's players shift up by one. Human then AI become IDs 1 and 2 behind World at
		// 0. A map with no Player elements gets only this one and then fails for lack of a human
		// or AI.
		if (elements.Count == 0 || !elements[0].HasAttribute("World"))
		{
			elements.Insert(0, root.OwnerDocument.CreateElement("Player"));
			elements[0].SetAttribute("Name", "World");
			elements[0].SetAttribute("World", "true");
		}

		Dictionary<FPlayer, FPlayerParams> playerParams = new Dictionary<FPlayer, FPlayerParams>();
		Dictionary<FPlayer, XmlElement> playerElements = new Dictionary<FPlayer, XmlElement>();
		for (int i = 0; i < elements.Count; i++)
		{
			XmlElement element = elements[i];
			FPlayer player;
			// The Human and AI attributes choose the class by their presence alone. Any other
			// element becomes a world player.
			if (element.HasAttribute("Human"))
			{
				player = new FPlayerHuman();
				player.Type = FPlayer.Types.Human;
			}
			else if (element.HasAttribute("AI"))
			{
				player = new FPlayerAI();
				player.Type = FPlayer.Types.AI;
			}
			else
			{
				player = new FPlayer();
				player.Type = FPlayer.Types.World;
				player.Color = Color.yellow;
			}
			// A player's ID is its index in mPlayers, which GetPlayer(int) relies on.
			player.ID = i;
			player.Name = element.GetAttrib("Name", "Player" + i);
			mPlayers.Add(player);
			playerElements[player] = element;

			FPlayerParams pp = null;
			if (!player.IsWorld && GameParams != null)
			{
				// World players get no params. Others are looked up by name first, then by type
				// when the name finds none or finds params of another type.
				pp = GameParams.GetPlayerParams(player.Name);
				if (pp == null || pp.PlayerType != player.Type)
				{
					pp = GameParams.GetPlayerParams(player.Type);
				}
			}
			playerParams[player] = pp;
			if (pp != null)
			{
				player.ResourceHandicap = pp.ResourceHandicap;
			}
			// A campaign level's handicap replaces the one from params.
			if (level != null && !player.IsWorld)
			{
				player.ResourceHandicap = level.GetResourceHandicap(player.Type);
			}

			// Only the first player of each type fills its property, so a second human is loaded
			// but is not HumanPlayer.
			if (player.IsWorld && WorldPlayer == null)
			{
				WorldPlayer = player;
			}
			else if (player.IsHuman && HumanPlayer == null)
			{
				HumanPlayer = player;
			}
			else if (player.IsAI && AIPlayer == null)
			{
				AIPlayer = player;
			}
		}
		// The human is the control player when present, otherwise the AI. A map with neither fails
		// the load.
		ControlPlayer = HumanPlayer != null ? HumanPlayer : AIPlayer;
		if (ControlPlayer == null)
		{
			Debug.LogError("FWorld: the map has no human or AI player");
			return false;
		}

		// Every player's alliances are sized to the final player count before any player's XML is
		// parsed.
		for (int i = 0; i < mPlayers.Count; i++)
		{
			mPlayers[i].InitializeAlliances(mPlayers.Count);
		}

		for (int i = 0; i < mPlayers.Count; i++)
		{
			FPlayer player = mPlayers[i];
			FPlayerParams pp = playerParams[player];
			// Each player reads its own element with its params, which may be null.
			player.ParseXML(playerElements[player], pp);
			if (player.IsWorld)
			{
				continue;
			}
			if (player.Civ == null && FApp.CivManager.Civs.Count > 0)
			{
				// A player without a civ takes the first civ if human, otherwise the last, so with
				// a single civ both get it.
				player.Civ = FApp.CivManager.Civs[player.IsHuman ? 0 : FApp.CivManager.Civs.Count - 1];
			}
			if (pp != null && pp.CardLevels != null)
			{
				player.SetCardLevels(pp.CardLevels);
			}
			// An AI without one gets the strategy named in its params, or a random one drawn from
			// the world's generator.
			if (player.IsAI && !player.HasAI)
			{
				if (pp != null && FUtil.Valid(pp.AIStrategy))
				{
					player.InitializeAI(pp.AIStrategy);
				}
				else
				{
					player.InitializeAIWithRandomStrategy(mRandom);
				}
			}
			if (pp != null && pp.PlayerBuildings != null && pp.PlayerBuildings.Count > 0)
			{
				player.GiveBuildingResearches(pp.PlayerBuildings);
			}
			// Cards come from the params when they list any. Otherwise a human gets the cards
			// saved for this level and civ, and an AI picks its own.
			if (pp != null && pp.EquippedCards != null && pp.EquippedCards.Count > 0)
			{
				player.SetAndApplyEquippedCards(pp);
			}
			else if (player.IsHuman)
			{
				EquipSavedCards(player, level);
			}
			else
			{
				player.ChooseCards(level, true, mRandom);
			}
			// FApp.PlayerData.ApplyCardUpgradeEffects runs for every non-world player, AI
			// included, after its cards are set.
			FApp.PlayerData.ApplyCardUpgradeEffects(player);
		}
		return true;
	}

	// the human's cards as last equipped for this level and civ, when no pregame chose them
	protected void EquipSavedCards(FPlayer player, FCampaignLevel level)
	{
		FEquippedCivCards saved = null;
		// Saved cards are looked up only when there is a level and the player has a civ, keyed by
		// the level's AlternateKey and the civ name.
		if (level != null && player.Civ != null)
		{
			saved = FApp.PlayerData.GetEquippedCivCards(level.AlternateKey, player.Civ.Name);
		}
		// the slots first, empty for the human: the saved cards fill them
		bool noneSaved = saved == null || saved.EquippedCards == null || saved.EquippedCards.Count == 0;
		player.ChooseCards(level, noneSaved, mRandom);
		if (noneSaved)
		{
			return;
		}
		// Saved card names the card manager does not know are skipped. The equipped cards are
		// applied once, after all of them are equipped.
		foreach (KeyValuePair<string, int> pair in saved.EquippedCards)
		{
			FCard card = FApp.CardManager.GetCard(pair.Key);
			if (card != null)
			{
				player.EquipCard(card, pair.Value);
			}
		}
		player.ApplyEquippedCards();
	}

	// <Tile X Z Player Item|LootItem|AbstractItem|DefenseName TriggerName .../> elements, directly under the root or in <Items>
	protected void SpawnMapItems(XmlElement root)
	{
		// Tile elements directly under the root and inside Items are gathered in document order,
		// then spawned one by one.
		List<XmlElement> tiles = new List<XmlElement>();
		foreach (XmlNode node in root.ChildNodes)
		{
			XmlElement element = node as XmlElement;
			if (element == null)
			{
				continue;
			}
			if (element.Name == "Tile")
			{
				tiles.Add(element);
			}
			else if (element.Name == "Items")
			{
				foreach (XmlNode child in element.ChildNodes)
				{
					XmlElement tile = child as XmlElement;
					if (tile != null && tile.Name == "Tile")
					{
						tiles.Add(tile);
					}
				}
			}
		}
		for (int i = 0; i < tiles.Count; i++)
		{
			FStartingMapItem item = new FStartingMapItem();
			// A tile that fails to load or spawn is logged and skipped, and the map still loads.
			if (!item.LoadXml(tiles[i], false))
			{
				Debug.LogWarning("FWorld: bad map item " + tiles[i].OuterXml);
				continue;
			}
			// Items without an owner belong to the world player.
			if (item.Player == null)
			{
				item.Player = WorldPlayer;
			}
			if (!item.SpawnItem(null))
			{
				Debug.LogWarning("FWorld: could not spawn map item " + tiles[i].OuterXml);
			}
		}
	}

	// collection sites and caches close to each other form one resource site for the gatherers
	protected void CreateResourceSites()
	{
		// Replaces the list with sites built from the squads spawned so far, so it has to run
		// after SpawnMapItems.
		mResourceSites = FResourceSite.CreateSites(mSquads);
	}

	public void StartGame()
	{
		// Runs once, and only after a successful Initialize.
		if (!mIsInitialized || mStarted)
		{
			return;
		}
		mStarted = true;
		GameTime = 0.0f;
		UpdateNumber = 0;

		// Placements are spawned before the players start, so the castle check below also sees
		// placed castles.
		if (MapType == MapSubtype.BattlegroundEdit)
		{
			LoadBattlegroundPlacements();
		}
		else if (MapType == MapSubtype.FVP)
		{
			LoadOpponentPlacements();
		}

		for (int i = 0; i < mPlayers.Count; i++)
		{
			FPlayer player = mPlayers[i];
			player.StartGame();
			player.GiveBonusStartingResources();
			// Records whether each player starts with a living castle. CreateSquad sets the flag
			// later for castles that appear afterward.
			mPlayersWithCastles[player] = CountSquads(player, FApp.ItemTypeManager.AbstractTypeIDs.Castles) > 0;
		}

		// The camera is placed again and touch input starts. The world stays paused until
		// ResumeGame.
		PlaceCameraAtStart();
		mTouchInterface.StartUpdating();
		RefreshScreenNodes();
		FTutorialTrainingMonitor.StartGame();
	}

	protected void PlaceCameraAtStart()
	{
		// An explicit camera start from the control player wins. Otherwise the view centres on its
		// initial spawn point squad, then its first squad, then the middle of the map.
		if (ControlPlayer != null && ControlPlayer.HasCameraStart)
		{
			SetCameraPos(ControlPlayer.CameraStart);
			return;
		}
		// The map centre on the ground: a 40 by 30 tile map centres at 20 and 15 tile widths along
		// x and z.
		Vector3 lookAt = new Vector3(mTerrain.SizeX * FTerrain.cTerrainTileSize.x * 0.5f, 0.0f, mTerrain.SizeZ * FTerrain.cTerrainTileSize.z * 0.5f);
		FSquad start = ControlPlayer != null ? ControlPlayer.InitialSpawnPointSquad : null;
		if (start == null && ControlPlayer != null && ControlPlayer.Squads.Count > 0)
		{
			start = ControlPlayer.Squads[0];
		}
		if (start != null)
		{
			lookAt = start.Position;
			lookAt.y = 0.0f;
		}
		// The look-at point is kept at height 0, and the camera is set back cDefaultCameraDistance
		// from it.
		mTouchInterface.SetCameraPosFromLookAtPos(lookAt, cDefaultCameraDistance);
	}

	public void PauseGame()
	{
		// Does nothing when already paused, so each unit's PauseGame runs once per pause.
		if (mPaused)
		{
			return;
		}
		mPaused = true;
		// Every existing unit is paused, and CreateUnit pauses new units while the world is
		// paused.
		for (int i = 0; i < mUnits.Count; i++)
		{
			mUnits[i].PauseGame();
		}
	}

	public void ResumeGame()
	{
		if (!mPaused)
		{
			return;
		}
		mPaused = false;
		for (int i = 0; i < mUnits.Count; i++)
		{
			mUnits[i].ResumeGame();
		}

		// the battle begins when the world first runs (a pregame only shows it paused)
		if (!mServerGameStarted && HumanPlayer != null && CampaignLevel != null && MapType != MapSubtype.BattlegroundEdit && FServer.Game != null)
		{
			// The flag lets the server game start at most once per world. It sends the level, the
			// map type, the human's civ and the human's equipped cards.
			mServerGameStarted = true;
			string civ = HumanPlayer.Civ != null ? HumanPlayer.Civ.Name : string.Empty;
			FServer.Game.StartGame(CampaignLevel.AlternateKey, MapType, civ, HumanPlayer.EquippedCards);
		}
	}

	protected void Update()
	{
		// Nothing runs before Initialize succeeds and StartGame has been called.
		if (!mIsInitialized || !mStarted)
		{
			return;
		}
		float deltaTime = Time.deltaTime;
		UpdateNumber++;
		if (!PausedOrOver)
		{
			// GameTime follows the game speed, but the grace countdown uses real frame time. Both
			// stop while the world is paused or over.
			GameTime += deltaTime * GameSpeed;
			if (mGraceTime > 0.0f)
			{
				mGraceTime -= deltaTime;
			}
		}
		// While the world is paused or over, everything below still runs with a delta of 0, and
		// the triggers are also told it is paused.
		float gameDelta = PausedOrOver ? 0.0f : deltaTime * GameSpeed;

		if (mTriggers != null)
		{
			mTriggers.Update(gameDelta, ControlPlayer, PausedOrOver);
		}

		for (int i = 0; i < mPlayers.Count; i++)
		{
			mPlayers[i].Update(gameDelta);
		}

		// The squads are copied first, so a squad created or upgraded during these updates does
		// not disturb the loop.
		mTempSquads.Clear();
		mTempSquads.AddRange(mSquads);
		for (int i = 0; i < mTempSquads.Count; i++)
		{
			mTempSquads[i].Update(gameDelta);
		}

		mTempUnits.Clear();
		mTempUnits.AddRange(mUnits);
		for (int i = 0; i < mTempUnits.Count; i++)
		{
			mTempUnits[i].Update(gameDelta);
		}

		if (mTerrain != null)
		{
			mTerrain.Update();
		}

		// Queued squads and units leave only here, after every update of the frame.
		ProcessDestroyQueue();

		if (Active && !mPendingOver && !mPaused)
		{
			// The end check waits for an active, unpaused world with no countdown already running.
			CheckGameOver();
		}

		if (mPendingOver && !mOver)
		{
			// The finish countdown uses real frame time and keeps running while the world is
			// paused.
			mFinishTimer -= deltaTime;
			if (mFinishTimer <= 0.0f)
			{
				FinishGame();
			}
		}
	}

	protected void LateUpdate()
	{
		if (mCamera == null || !mStarted)
		{
			return;
		}
		// The shake goes first, so the check below sees its move in the same frame.
		UpdateCameraShake(Time.deltaTime);
		// Screen nodes are refreshed only when the camera moved more than FUtil.Epsilon in squared
		// distance.
		if ((mCamera.transform.position - mLastCameraPosition).sqrMagnitude > FUtil.Epsilon)
		{
			RefreshScreenNodes();
		}
	}

	// the squads' and units' screen nodes follow the camera
	protected void RefreshScreenNodes()
	{
		// Records the camera position that LateUpdate compares against.
		mLastCameraPosition = mCamera.transform.position;
		for (int i = 0; i < mSquads.Count; i++)
		{
			mSquads[i].UpdateUINodePosition();
		}
		for (int i = 0; i < mUnits.Count; i++)
		{
			mUnits[i].UpdateUINodePosition();
		}
	}

	public void ReleaseStuff()
	{
		// Tears the battle down in order. Input stops and the selection empties. Squads and units
		// are released, and the lists are cleared so the destroy queues find nothing left. World
		// attachments are detached and disposed, highlights and terrain are destroyed, and the
		// pather is cleaned. Clearing mStarted and mIsInitialized at the end stops Update.
		if (mTouchInterface != null)
		{
			mTouchInterface.StopUpdating();
		}
		mSelectedSquads.Clear();
		for (int i = mSquads.Count - 1; i >= 0; i--)
		{
			mSquads[i].QueueForDestroy();
		}
		for (int i = mUnits.Count - 1; i >= 0; i--)
		{
			mUnits[i].ReleaseStuff();
		}
		mSquads.Clear();
		mUnits.Clear();
		mSquadsToDestroy.Clear();
		mUnitsToDestroy.Clear();
		for (int i = 0; i < mAttachments.Count; i++)
		{
			mAttachments[i].AttachedToWorld = false;
			mAttachments[i].Dispose();
		}
		mAttachments.Clear();
		foreach (GameObject highlight in mPositionHighlights.Values)
		{
			UnityEngine.Object.Destroy(highlight);
		}
		mPositionHighlights.Clear();
		if (mTerrain != null)
		{
			mTerrain.DestroyTerrain();
			mTerrain = null;
		}
		if (mPather != null)
		{
			mPather.CleanUp();
		}
		mStarted = false;
		mIsInitialized = false;
	}
	#endregion

	#region players
	public FPlayer GetPlayer(int id)
	{
		// IDs are list indexes from LoadPlayers, and anything out of range gives null.
		if (id < 0 || id >= mPlayers.Count)
		{
			return null;
		}
		return mPlayers[id];
	}

	public FPlayer GetPlayer(string name)
	{
		for (int i = 0; i < mPlayers.Count; i++)
		{
			if (mPlayers[i].Name == name)
			{
				return mPlayers[i];
			}
		}
		return null;
	}

	public FPlayer GetPlayer(FPlayer.Types type)
	{
		// Returns the first player of that type in file order.
		for (int i = 0; i < mPlayers.Count; i++)
		{
			if (mPlayers[i].Type == type)
			{
				return mPlayers[i];
			}
		}
		return null;
	}

	public int GetNextCommandID()
	{
		// Pre-increments, so the first ID is 1 and no command gets 0.
		return ++mNextCommandID;
	}

	public void AddUnlockedCard(string cardName)
	{
		if (FUtil.Valid(cardName) && !mUnlockedCards.Contains(cardName))
		{
			mUnlockedCards.Add(cardName);
		}
	}

	// uses one of the player's consumables in this battle: a resource boost or a card
	public bool AddConsumable(string name)
	{
		// Refused once the battle is ending or over.
		if (ControlPlayer == null || mOver || mPendingOver)
		{
			return false;
		}
		FConsumableProto proto = FApp.ConsumableManager.GetConsumableProto(name);
		FCard card = FApp.CardManager.GetCard(name);
		// The name can be a consumable, a card, or both. One of it is spent from player data only
		// after this check, and nothing is applied if spending fails.
		if (proto == null && card == null)
		{
			return false;
		}
		if (!FApp.PlayerData.SpendConsumable(name, 1))
		{
			return false;
		}
		if (proto != null && FUtil.Valid(proto.Resource))
		{
			// A consumable that names a resource adds its BoostAmount to the control player's
			// stock.
			ControlPlayer.AdjustResourceAmount(proto.Resource, proto.BoostAmount, false);
		}
		if (card != null)
		{
			card.Apply(ControlPlayer);
			if (card.ItemType != null)
			{
				// A card with an item type also adds a hero respawn at index HeroRespawns.Count,
				// the end of the list.
				ControlPlayer.AddHeroRespawn(card.ItemType, ControlPlayer.HeroRespawns.Count, 0);
			}
		}
		// Flags the game page to refresh its resource display.
		FApp.HUD.PageGame.UpdateResources = true;
		return true;
	}
	#endregion

	#region squads and units
	public FSquad CreateSquad(FItemType type, Vector3 position, FPlayer player)
	{
		// Only squad types are accepted, and only once the terrain exists.
		if (type == null || player == null || !type.IsSquad || mTerrain == null)
		{
			return null;
		}
		// The player's own variant of the type is used, and the new squad takes the next squad ID.
		type = player.GetItemType(type);
		FSquad squad = new FSquad();
		squad.Initialize(mNextSquadID++, player, type);
		// The squad is set on the terrain surface and added to mSquads. It is then populated,
		// given to its owner, and registered as an AI target for every other player.
		position.y = GetTerrainHeight(position);
		squad.SetPosition(position);
		mSquads.Add(squad);
		squad.Populate();
		player.AddSquad(squad);
		for (int i = 0; i < mPlayers.Count; i++)
		{
			if (mPlayers[i] != player)
			{
				mPlayers[i].AddAITargetableSquad(squad);
			}
		}
		// Players enter mPlayersWithCastles only in StartGame, so castles spawned while loading
		// are counted there instead.
		if (mPlayersWithCastles.ContainsKey(player) && squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Castles))
		{
			mPlayersWithCastles[player] = true;
		}
		return squad;
	}

	public FUnit CreateUnit(FItemType type, Vector3 position, FPlayer player, FSquad leaderSquad)
	{
		if (type == null || player == null || mTerrain == null)
		{
			return null;
		}
		type = player.GetItemType(type);
		FUnit unit = new FUnit();
		// A unit that fails Initialize is returned as null and is never added to the lists.
		if (!unit.Initialize(mNextUnitID++, type, player))
		{
			return null;
		}
		unit.SetPosition(position, true);
		mUnits.Add(unit);
		player.AddUnit(unit);
		// A unit made while the world is paused starts paused, the same as the existing units.
		if (mPaused)
		{
			unit.PauseGame();
		}
		// With a leader squad, the unit joins it right away.
		if (leaderSquad != null)
		{
			leaderSquad.AddUnit(unit, true, true);
		}
		return unit;
	}

	public void QueueForDestroy(FUnit unit)
	{
		// A unit already queued is not added twice.
		if (unit != null && !mUnitsToDestroy.Contains(unit))
		{
			mUnitsToDestroy.Add(unit);
		}
	}

	// destroyUnits: the squad's units go with it; otherwise they are let go first
	public void QueueForDestroy(FSquad squad, bool destroyUnits)
	{
		if (squad == null || mSquadsToDestroy.Contains(squad))
		{
			return;
		}
		// Without destroyUnits, the squad's units are removed from it at queue time rather than
		// when the queue runs.
		if (!destroyUnits)
		{
			squad.RemoveUnits();
		}
		mSquadsToDestroy.Add(squad);
	}

	protected void ProcessDestroyQueue()
	{
		for (int i = 0; i < mSquadsToDestroy.Count; i++)
		{
			FSquad squad = mSquadsToDestroy[i];
			FPlayer owner = squad.Player;
			// Dying is read before anything changes. Only a dying squad is tracked as a loss and
			// can reset a hero respawn or clear NoSquadsLost.
			bool killed = squad.Dying;
			// The squad is unselected, dropped from the world lists and every player's AI targets,
			// tracked if it died, destroyed and removed from its owner.
			UnselectSquad(squad, true);
			mSquads.Remove(squad);
			mBattlegroundAvoidSquads.Remove(squad);
			for (int p = 0; p < mPlayers.Count; p++)
			{
				mPlayers[p].RemoveAITargetableSquad(squad);
			}
			if (killed)
			{
				TrackDeadSquad(squad, owner);
			}
			squad.QueueForDestroy();
			if (owner != null)
			{
				owner.RemoveSquad(squad);
				// A killed respawning type restarts its owner's hero respawn. Any other killed
				// squad that is not a building clears NoSquadsLost, which the third medal in
				// RegisterGame requires.
				if (killed && squad.Type.Respawns)
				{
					owner.ResetHeroRespawn(squad.Type);
				}
				else if (killed && !squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building))
				{
					owner.NoSquadsLost = false;
				}
			}
		}
		mSquadsToDestroy.Clear();

		for (int i = 0; i < mUnitsToDestroy.Count; i++)
		{
			FUnit unit = mUnitsToDestroy[i];
			// Units no longer in mUnits are skipped. A remaining unit leaves its squad, its owner
			// and its tiles before ReleaseStuff is called on it.
			if (!mUnits.Remove(unit))
			{
				continue;
			}
			if (unit.Squad != null)
			{
				unit.Squad.RemoveUnit(unit);
			}
			FPlayer owner = unit.Player;
			if (owner != null)
			{
				owner.RemoveUnit(unit);
			}
			unit.RemoveFromTiles();
			unit.ReleaseStuff();
		}
		mUnitsToDestroy.Clear();
	}

	protected void TrackDeadSquad(FSquad squad, FPlayer owner)
	{
		// A placed squad with a GUID is recorded by that GUID. A building also records its
		// placement's index in mBattlegroundPlacements, so the third placement adds 2. Without
		// such a placement, a squad is recorded by type name only when it belongs to the human and
		// its type is badged.
		FBattlegroundPlacement placement = GetBattleGroundPlacementForSquad(squad);
		if (placement != null && FUtil.Valid(placement.GUID))
		{
			if (squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building))
			{
				mDeadBuildingGuids.Add(placement.GUID);
				mDestroyedResourceBuildings.Add(mBattlegroundPlacements.IndexOf(placement));
			}
			else
			{
				mDeadDefenders.Add(placement.GUID);
			}
		}
		else if (owner != null && owner == HumanPlayer && squad.Type.Badged)
		{
			mDeadAttackers.Add(squad.Type.Name);
		}
	}

	public FSquad GetSquadByID(int id)
	{
		for (int i = 0; i < mSquads.Count; i++)
		{
			if (mSquads[i].ID == id)
			{
				return mSquads[i];
			}
		}
		return null;
	}

	public FSquad GetSquadByTriggerName(string triggerName)
	{
		if (!FUtil.Valid(triggerName))
		{
			return null;
		}
		for (int i = 0; i < mSquads.Count; i++)
		{
			// Only a living squad not yet queued for destruction answers to a trigger name, and
			// the first match in mSquads wins.
			if (mSquads[i].TriggerName == triggerName && mSquads[i].Alive && !mSquadsToDestroy.Contains(mSquads[i]))
			{
				return mSquads[i];
			}
		}
		return null;
	}

	// adds the living squads of an abstract type (the list is not cleared)
	public void GetMapSquads(string typeName, List<FSquad> squads)
	{
		// A squad matches when it is of the abstract type the name maps to, if that ID is not
		// negative, or when its type has exactly that name. Dead, dying and already listed squads
		// are skipped.
		int typeID = FApp.ItemTypeManager.GetAbstractTypeID(typeName);
		for (int i = 0; i < mSquads.Count; i++)
		{
			FSquad squad = mSquads[i];
			if (!squad.Alive || squad.Dying || squads.Contains(squad))
			{
				continue;
			}
			if ((typeID >= 0 && squad.IsType(typeID)) || squad.Type.Name == typeName)
			{
				squads.Add(squad);
			}
		}
	}

	public void GetSquadsInArea(ref List<FSquad> squads, Vector3 position, float radius, bool aliveOnly = true, int ignorePlayerID = -1, bool ignoreWorldSquads = false)
	{
		// A null list is replaced by a new one, which the caller gets back through ref. Found
		// squads are appended without duplicates.
		if (squads == null)
		{
			squads = new List<FSquad>();
		}
		for (int i = 0; i < mSquads.Count; i++)
		{
			FSquad squad = mSquads[i];
			if (aliveOnly && (!squad.Alive || squad.Dying))
			{
				continue;
			}
			// An ignorePlayerID of -1 leaves every player's squads in.
			if (ignorePlayerID >= 0 && squad.PlayerID == ignorePlayerID)
			{
				continue;
			}
			if (ignoreWorldSquads && squad.Player != null && squad.Player.IsWorld)
			{
				continue;
			}
			// The radius grows by each squad's obstruction radius, so with radius 5 a squad of
			// obstruction radius 2 is found up to a DistanceToPoint of 7.
			if (squad.DistanceToPoint(position) <= radius + squad.GetObstructionRadius() && !squads.Contains(squad))
			{
				squads.Add(squad);
			}
		}
	}

	public void GetEnemySquadsInArea(List<FSquad> squads, Vector3 position, float radius, FPlayer player, bool aliveOnly)
	{
		// Appends without checking for duplicates. A null player makes every squad count as an
		// enemy.
		for (int i = 0; i < mSquads.Count; i++)
		{
			FSquad squad = mSquads[i];
			if (aliveOnly && (!squad.Alive || squad.Dying))
			{
				continue;
			}
			if (player != null && !player.IsEnemy(squad.PlayerID))
			{
				continue;
			}
			if (squad.DistanceToPoint(position) <= radius + squad.GetObstructionRadius())
			{
				squads.Add(squad);
			}
		}
	}

	public bool DoesCollectionSiteHaveWorkers(FSquad site, FSquad ignoreSquad)
	{
		if (site == null)
		{
			return false;
		}
		// A site has workers when another living squad's current control action is collecting from
		// it. ignoreSquad is left out of the search.
		for (int i = 0; i < mSquads.Count; i++)
		{
			FSquad squad = mSquads[i];
			if (squad == ignoreSquad || squad == site || !squad.Alive || squad.Dying)
			{
				continue;
			}
			FSquadActionCollect collect = squad.AI.GetControlAction() as FSquadActionCollect;
			if (collect != null && collect.TargetSquad == site)
			{
				return true;
			}
		}
		return false;
	}

	// a passable spot for a new squad of this type next to the spawning squad
	public bool FindSpawnLocationInWorld(FSquad spawnSquad, FItemType itemType, out Vector3 spawnPosition)
	{
		spawnPosition = Vector3.zero;
		if (spawnSquad == null || itemType == null || mTerrain == null)
		{
			return false;
		}
		Vector3 start = spawnSquad.Position;
		// SpawnAtTile below float.MaxValue on both axes is a tile offset from the squad, so (2,
		// -1) starts two tiles along x and one back along z.
		if (spawnSquad.SpawnAtTile.x < float.MaxValue && spawnSquad.SpawnAtTile.y < float.MaxValue)
		{
			start += new Vector3(spawnSquad.SpawnAtTile.x * FTerrain.cTerrainTileSize.x, 0.0f, spawnSquad.SpawnAtTile.y * FTerrain.cTerrainTileSize.z);
		}
		else
		{
			// Otherwise the start lies along the squad's facing, past its obstruction radius plus
			// half the new type's largest size plus 1. A radius of 3 and a size of 2 give 5 units.
			float distance = spawnSquad.GetObstructionRadius() + itemType.MaxObstructionSize * 0.5f + 1.0f;
			start += spawnSquad.Facing.normalized * distance;
		}
		// The actual spot is the passable tile nearest to that start.
		return FindSpawnLocationInWorld(start, itemType, out spawnPosition);
	}

	public bool FindSpawnLocationInWorld(Vector3 position, FItemType itemType, out Vector3 spawnPosition)
	{
		spawnPosition = position;
		if (itemType == null || mTerrain == null)
		{
			return false;
		}
		// The start is clamped onto the map, and the nearest passable tile is searched. The result
		// is checked again against the type's largest obstruction size, and on failure
		// spawnPosition stays the given position.
		FPoint2 start = mTerrain.GetTilePosFromWorldPointClamped(position);
		FPoint2 found = mTerrain.FindClosestPassableTile(start, itemType);
		FTerrainTile tile = mTerrain.GetTile(found);
		if (tile == null || !tile.IsPassable(itemType.MaxObstructionSize))
		{
			return false;
		}
		spawnPosition = tile.GetCenterInWorldCoords();
		// The tile centre is set onto the terrain surface.
		spawnPosition.y = GetTerrainHeight(spawnPosition);
		return true;
	}

	public bool FindSpawnLocationInWorldBattlegroundEditor(Vector3 position, FItemType itemType, List<FSquad> avoidSquads, out Vector3 spawnPosition)
	{
		spawnPosition = position;
		if (itemType == null || mTerrain == null)
		{
			return false;
		}
		FPoint2 start = mTerrain.GetTilePosFromWorldPointClamped(position);
		// The editor variant passes avoidSquads both to the search and to the final passability
		// check.
		FPoint2 found = mTerrain.FindClosestPassableTileBattlegroundEditor(start, itemType, avoidSquads);
		FTerrainTile tile = mTerrain.GetTile(found);
		if (tile == null || !tile.IsPassableFor(itemType, null, null, false, avoidSquads))
		{
			return false;
		}
		spawnPosition = tile.GetCenterInWorldCoords();
		spawnPosition.y = GetTerrainHeight(spawnPosition);
		return true;
	}

	public FItemType CanUpgradeSquad(FSquad squad, FItemType newType, FPlayer player, out string reason)
	{
		reason = string.Empty;
		if (squad == null || newType == null || player == null || !squad.Alive || squad.Dying)
		{
			return null;
		}
		// Returns the player's own variant of the new type. It gives null when that is the squad's
		// current type or the player cannot train it, and reason then comes from CanTrain.
		FItemType localType = player.GetItemType(newType);
		if (localType == null || localType == squad.Type)
		{
			return null;
		}
		if (!player.CanTrain(localType, null, null, false, -1, out reason))
		{
			return null;
		}
		return localType;
	}

	// swaps the squad for a new one of another type in its place (build site into building, castle into citadel...)
	public bool UpgradeSquad(FSquad squad, FItemType newType, FPlayer player, bool addAsActionUpgrade, bool cancelActions, bool ignoreCost, bool ignorePrereqs, out string result, out FSquad newSquad)
	{
		result = string.Empty;
		newSquad = null;
		if (squad == null || newType == null || player == null || !squad.Alive)
		{
			result = "Invalid squad or type.";
			return false;
		}
		// Prerequisites are checked with CanTrain unless ignored, and its message comes back in
		// result.
		newType = player.GetItemType(newType);
		if (!ignorePrereqs && !player.CanTrain(newType, null, null, true, -1, out result))
		{
			return false;
		}
		// an upgrade finished by a train action was paid when the action started
		if (!ignoreCost && !addAsActionUpgrade)
		{
			// When the player cannot pay, result gets a localized message naming the type.
			if (!player.PayResourceAmount(newType.Cost))
			{
				result = FLoc.Format("Train.CannotAfford", newType.VisibleName);
				return false;
			}
			// After paying, UnblockResourceSync is called on the game page with the same cost.
			FApp.HUD.PageGame.UnblockResourceSync(newType.Cost);
		}
		// The selection is read before anything changes, so the replacement of a selected squad is
		// selected again at the end, added to the current selection.
		bool wasSelected = mSelectedSquads.Contains(squad);
		if (cancelActions)
		{
			// With cancelActions, the old squad's actions are removed before the swap.
			squad.AI.RemoveAllActions(false, true, false);
		}
		// The new squad is created at the old position. It takes over the facing, trigger data,
		// spawn and rally tiles and badge.
		newSquad = CreateSquad(newType, squad.Position, player);
		if (newSquad == null)
		{
			result = "World squad create failed.";
			return false;
		}
		newSquad.SetFacing(squad.Facing);
		newSquad.TriggerName = squad.TriggerName;
		newSquad.ControlPointItemType = squad.ControlPointItemType;
		newSquad.SpawnAtTile = squad.SpawnAtTile;
		newSquad.RallyAtTile = squad.RallyAtTile;
		newSquad.BadgeID = squad.BadgeID;
		// The control point swaps the old build site for the new one.
		if (squad.ControlPoint != null)
		{
			FSquad controlPoint = squad.ControlPoint;
			controlPoint.RemoveBuildSite(squad);
			newSquad.ControlPoint = controlPoint;
			controlPoint.AddBuildSite(newSquad);
		}
		// Health carries over as a percentage unless the upgrade comes from a train action.
		if (!addAsActionUpgrade)
		{
			newSquad.SetHitpointsToPercentage(squad.GetHealth(), 0.1f);
		}
		// The battleground placement and the editor's avoid list follow the new squad.
		FBattlegroundPlacement placement = GetBattleGroundPlacementForSquad(squad);
		if (placement != null)
		{
			placement.Squad = newSquad;
		}
		if (mBattlegroundAvoidSquads.Contains(squad))
		{
			mBattlegroundAvoidSquads.Add(newSquad);
		}
		// The old squad gives up its trigger name before it is queued, so the name belongs to the
		// new squad alone.
		squad.TriggerName = string.Empty;
		QueueForDestroy(squad, true);
		if (wasSelected)
		{
			SelectSquad(newSquad, true);
		}
		return true;
	}

	public void SellSquad(FSquad squad)
	{
		if (squad == null || !squad.Alive || squad.Dying)
		{
			return;
		}
		FPlayer owner = squad.Player;
		if (owner != null && squad.Type.Cost != null)
		{
			// The refund is a deep copy of the type's cost multiplied by cSellRefund, so 150 gold
			// gives back 75 and the type's own cost is untouched.
			FResourceBucket refund = squad.Type.Cost.DeepCopy();
			refund.MultiplyAmount(cSellRefund);
			owner.RefundResources(refund);
		}
		// The squad's train actions are removed first. It is then unselected and queued with its
		// units.
		squad.AI.RemoveAllTrainActions(true);
		UnselectSquad(squad, true);
		QueueForDestroy(squad, true);
		FApp.HUD.PageGame.UpdateResources = true;
	}

	protected int CountSquads(FPlayer player, int abstractTypeID)
	{
		int count = 0;
		for (int i = 0; i < player.Squads.Count; i++)
		{
			FSquad squad = player.Squads[i];
			// Only living, not dying and not queued squads of the abstract type count.
			if (squad.Alive && !squad.Dying && !mSquadsToDestroy.Contains(squad) && squad.IsType(abstractTypeID))
			{
				count++;
			}
		}
		return count;
	}
	#endregion

	#region commands and tools
	// squads work on the target: collect from it if they can, otherwise attack/heal/build it (with the named power if any)
	public bool CommandSquads(List<FSquad> squads, FSquad target, bool silent, string powerName)
	{
		if (squads == null || target == null || !target.Alive || target.Dying)
		{
			return false;
		}
		bool any = false;
		// One command ID is shared by every squad in this order.
		int commandID = GetNextCommandID();
		for (int i = 0; i < squads.Count; i++)
		{
			FSquad squad = squads[i];
			// The target itself, dead or dying squads and squads that cannot be commanded are
			// skipped.
			if (squad == null || squad == target || !squad.Alive || squad.Dying || !squad.CanBeCommanded())
			{
				continue;
			}
			bool ok;
			int resourceID;
			// A squad collects from the target only when no power is given, it can collect that
			// type, and the target is not an enemy. Otherwise it gets a work order carrying the
			// power.
			if (!FUtil.Valid(powerName) && squad.CanCollect(target.Type) && !squad.Player.IsEnemy(target.PlayerID))
			{
				ok = squad.AI.DoCollect(target, -1, commandID, out resourceID);
			}
			else
			{
				ok = squad.AI.DoWork(target, -1, commandID, powerName);
			}
			any |= ok;
		}
		// Feedback follows only when at least one squad took the order. The target flashes and
		// plays an attack sound when it is an enemy of the control player, a move sound otherwise.
		if (any && !silent)
		{
			target.Flash();
			FApp.SoundManager.PlaySoundSet(ControlPlayer != null && ControlPlayer.IsEnemy(target.PlayerID) ? "UIAttackCommand" : "UIMoveCommand");
		}
		return any;
	}

	public bool CommandSquads(List<FSquad> squads, Vector3 position, bool silent, bool run)
	{
		if (squads == null)
		{
			return false;
		}
		bool any = false;
		int commandID = GetNextCommandID();
		for (int i = 0; i < squads.Count; i++)
		{
			FSquad squad = squads[i];
			// Squads that cannot move or take commands are skipped. run chooses running over
			// walking.
			if (squad == null || !squad.Alive || squad.Dying || !squad.Moveable || !squad.CanBeCommanded())
			{
				continue;
			}
			any |= squad.AI.DoMove(position, -1, commandID, run ? FSquadAction.MoveTypes.Run : FSquadAction.MoveTypes.Walk);
		}
		if (any && !silent)
		{
			FApp.SoundManager.PlaySoundSet("UIMoveCommand");
		}
		return any;
	}

	public bool ApplyTool(FItemType toolType, FUnit target, FPlayer player, FUnit attacker, Vector3 sourcePosition, float multiplier = 1.0f)
	{
		if (toolType == null)
		{
			return false;
		}
		// An area tool hits every living squad within DamageAOERadius of the target unit, or of
		// the source when there is no target, through the list overload.
		if (toolType.DoesAOEDamage)
		{
			List<FSquad> squads = new List<FSquad>();
			Vector3 center = target != null ? target.Position : sourcePosition;
			GetSquadsInArea(ref squads, center, toolType.DamageAOERadius, true);
			return ApplyTool(toolType, target, squads, player, attacker, sourcePosition, multiplier);
		}
		if (target == null)
		{
			return false;
		}
		// A single-target tool goes to the unit. Stun or root reaches its squad only when the tool
		// took hold.
		bool applied = target.ApplyTool(player, attacker, toolType, multiplier, sourcePosition);
		if (applied && target.Squad != null)
		{
			ApplyToolEffects(toolType, target.Squad, sourcePosition);
		}
		return applied;
	}

	// applies the tool to every unit of the squads it can affect: damage to enemies, heals to allies
	public bool ApplyTool(FItemType toolType, FUnit target, List<FSquad> squads, FPlayer player, FUnit attacker, Vector3 sourcePosition, float multiplier)
	{
		if (toolType == null || squads == null)
		{
			return false;
		}
		bool applied = false;
		for (int i = 0; i < squads.Count; i++)
		{
			FSquad squad = squads[i];
			if (squad == null || !squad.Alive || squad.Dying)
			{
				continue;
			}
			// Damage skips allies of the player, and a pure heal skips non-allies. Without a
			// player, no squad is skipped.
			if (toolType.DoesDamage && player != null && player.IsAlly(squad.PlayerID))
			{
				continue;
			}
			if (!toolType.DoesDamage && toolType.DoesHeal && player != null && !player.IsAlly(squad.PlayerID))
			{
				continue;
			}
			bool squadHit = false;
			// Walks from the last unit down and re-checks u against Count on each step, so the
			// loop stays in range if the squad's list shrinks while hits are applied.
			for (int u = squad.Units.Count - 1; u >= 0 && u < squad.Units.Count; u--)
			{
				FUnit unit = squad.Units[u].Unit;
				if (!unit.CanApplyTool(toolType, null, false))
				{
					continue;
				}
				if (toolType.DoesDamage)
				{
					squadHit |= unit.DoDamage(player, attacker, toolType, toolType.Damage, multiplier, sourcePosition);
				}
				else if (toolType.DoesHeal)
				{
					// A heal counts as a hit only when it restored more than 0.
					squadHit |= unit.DoHeal(toolType.Heal * multiplier) > 0.0f;
				}
			}
			// Stun and root are applied once per hit squad, not once per unit.
			if (squadHit)
			{
				ApplyToolEffects(toolType, squad, sourcePosition);
			}
			applied |= squadHit;
		}
		return applied;
	}

	protected void ApplyToolEffects(FItemType toolType, FSquad squad, Vector3 sourcePosition)
	{
		// Squads the hit left dead or dying get no effect.
		if (!squad.Alive || squad.Dying)
		{
			return;
		}
		if (toolType.DoesStun && squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Stunnable))
		{
			// Knockback pushes away from the source along the ground. A source at (0,0,0) and a
			// squad at (3,2,4) give the direction (0.6,0,0.8), times Knockback.
			Vector3 direction = squad.Position - sourcePosition;
			direction.y = 0.0f;
			squad.AI.DoStun(toolType.StunDuration, toolType.Knockback > 0, direction.normalized * toolType.Knockback, GetNextCommandID());
		}
		else if (toolType.DoesRoot)
		{
			squad.AI.DoRoot(toolType.RootDuration, GetNextCommandID());
		}
	}
	#endregion

	#region selection and taps
	public bool IsControlPlayerSquadSelected()
	{
		for (int i = 0; i < mSelectedSquads.Count; i++)
		{
			if (mSelectedSquads[i].Player == ControlPlayer)
			{
				return true;
			}
		}
		return false;
	}

	public void SelectSquad(FSquad squad, bool additive = false)
	{
		if (squad == null || !squad.Alive || squad.Dying)
		{
			return;
		}
		// Without additive, every other squad is unselected, without telling the editor page.
		if (!additive)
		{
			for (int i = mSelectedSquads.Count - 1; i >= 0; i--)
			{
				if (mSelectedSquads[i] != squad)
				{
					UnselectSquad(mSelectedSquads[i], false);
				}
			}
		}
		// Select(true) reaches the squad only when it was not selected yet. The editor page is
		// told either way while it is on.
		if (!mSelectedSquads.Contains(squad))
		{
			mSelectedSquads.Add(squad);
			squad.Select(true);
		}
		if (FApp.HUD.PageBattlegroundEditor.On)
		{
			FApp.HUD.PageBattlegroundEditor.SelectSquad(squad, additive);
		}
	}

	public void SelectSquads(List<FSquad> squads, bool clearFirst)
	{
		if (squads == null)
		{
			return;
		}
		if (clearFirst)
		{
			UnselectAllSquads(false);
		}
		for (int i = 0; i < squads.Count; i++)
		{
			// Each squad is added to the selection, so the list can grow the current selection.
			SelectSquad(squads[i], true);
		}
	}

	public void UnselectSquad(FSquad squad, bool notify = true)
	{
		// Squads that were not selected are left alone. notify controls only the editor page.
		if (squad == null || !mSelectedSquads.Remove(squad))
		{
			return;
		}
		squad.Select(false);
		if (notify && FApp.HUD.PageBattlegroundEditor.On)
		{
			FApp.HUD.PageBattlegroundEditor.UnselectSquad(squad);
		}
	}

	public void UnselectAllSquads(bool notify = true)
	{
		// Runs backwards because each call removes its squad from mSelectedSquads.
		for (int i = mSelectedSquads.Count - 1; i >= 0; i--)
		{
			UnselectSquad(mSelectedSquads[i], false);
		}
		if (notify && FApp.HUD.PageBattlegroundEditor.On)
		{
			FApp.HUD.PageBattlegroundEditor.UnselectAllSquads();
		}
	}

	public void ClearAllSelection(bool notify = false)
	{
		// Clears the pending power along with the selection.
		SelectedPowerName = string.Empty;
		UnselectAllSquads(notify);
	}

	protected List<FSquad> GetSelectedControlSquads()
	{
		// Builds a new list of the control player's selected squads, buildings left out, so taps
		// never command buildings.
		List<FSquad> squads = new List<FSquad>();
		for (int i = 0; i < mSelectedSquads.Count; i++)
		{
			if (mSelectedSquads[i].Player == ControlPlayer && !mSelectedSquads[i].IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building))
			{
				squads.Add(mSelectedSquads[i]);
			}
		}
		return squads;
	}

	// a tap on a squad selects it, or sends the selected squads to work on it
	public void TapOnSquad(FSquad squad)
	{
		// the editor keeps its world paused
		if (squad != null && FApp.HUD.PageBattlegroundEditor.On)
		{
			SelectSquad(squad, false);
			return;
		}
		if (squad == null || PausedOrOver || mPendingOver)
		{
			return;
		}
		List<FSquad> commanded = GetSelectedControlSquads();
		// A pending power is used up by the tap even when no squad takes the order. A failed order
		// plays a fail sound.
		if (FUtil.Valid(SelectedPowerName) && commanded.Count > 0)
		{
			string power = SelectedPowerName;
			SelectedPowerName = string.Empty;
			if (!CommandSquads(commanded, squad, false, power))
			{
				FApp.SoundManager.PlaySoundSet("UIFail");
			}
			return;
		}
		if (squad.Player == ControlPlayer)
		{
			// Tapping an own building, when the first selected squad can collect from it, sends
			// the selection to collect. Tapping any other own squad selects it alone.
			if (commanded.Count > 0 && squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building) && commanded[0].CanCollect(squad.Type))
			{
				CommandSquads(commanded, squad, false, string.Empty);
				return;
			}
			SelectSquad(squad, false);
			FApp.SoundManager.PlaySoundSet("UISelectSquad");
			return;
		}
		// Tapping any other squad commands the selection. When no squad takes the order, or none
		// is selected, the tapped squad is selected instead.
		if (commanded.Count > 0)
		{
			if (CommandSquads(commanded, squad, false, string.Empty))
			{
				return;
			}
		}
		SelectSquad(squad, false);
	}

	public void TapOnGround(Vector3 position)
	{
		// In the editor, a ground tap only clears the selection.
		if (FApp.HUD.PageBattlegroundEditor.On)
		{
			UnselectAllSquads();
			return;
		}
		if (PausedOrOver || mPendingOver)
		{
			return;
		}
		List<FSquad> commanded = GetSelectedControlSquads();
		// A pending power is dropped. Selected squads run to the spot and a marker shows there, or
		// the selection is cleared when none moves.
		SelectedPowerName = string.Empty;
		if (commanded.Count > 0 && CommandSquads(commanded, position, false, true))
		{
			AddMoveMarker(position);
			return;
		}
		ClearAllSelection();
	}

	protected void AddMoveMarker(Vector3 position)
	{
		// The marker comes from the prefab pool, sits on the terrain, and is attached to the world
		// with a one-second lifespan.
		GameObject marker = FApp.PrefabPool.GetObject("SquadSelectionMoveArrows");
		if (marker == null)
		{
			return;
		}
		position.y = GetTerrainHeight(position);
		marker.transform.position = position;
		marker.transform.parent = transform;
		FGameObjectWrapper wrapper = new FGameObjectWrapper(marker);
		AddAttachment(wrapper);
		wrapper.BeginLifespan(1.0f);
	}

	public void CenterCameraOnSquad(FSquad squad)
	{
		if (mTouchInterface != null)
		{
			mTouchInterface.CenterCameraOnSquad(squad);
		}
	}

	public void SetCameraPos(Vector3 position)
	{
		if (mCamera != null)
		{
			// Moves the camera directly, and LateUpdate then refreshes the screen nodes.
			mCamera.transform.position = position;
		}
	}

	public void ShakeCamera(float duration, float frequency, float magnitude)
	{
		// Restarts the shake. The duration is floored at FUtil.Epsilon so the fade never divides
		// by zero, and the frequency is at least 1 step a second.
		mShakeDuration = Mathf.Max(duration, FUtil.Epsilon);
		mShakeTimeLeft = duration;
		mShakeFrequency = Mathf.Max(frequency, 1.0f);
		mShakeMagnitude = magnitude;
		mShakeStepTimer = 0.0f;
	}

	protected void UpdateCameraShake(float deltaTime)
	{
		// Runs until the time is up and the last offset has been taken back.
		if (mShakeTimeLeft <= 0.0f && mShakeOffset == Vector3.zero)
		{
			return;
		}
		Vector3 offset = Vector3.zero;
		mShakeTimeLeft -= deltaTime;
		if (mShakeTimeLeft > 0.0f)
		{
			// Between steps the camera keeps its current offset.
			mShakeStepTimer -= deltaTime;
			if (mShakeStepTimer > 0.0f)
			{
				return;
			}
			mShakeStepTimer = 1.0f / mShakeFrequency;
			// Each step picks a random offset in a cube, scaled by magnitude and by the share of
			// time left. Magnitude 0.5 with 0.3 of 0.6 s left moves up to 0.25 per axis.
			offset = mRandom.RangeVector3(-1.0f, 1.0f) * mShakeMagnitude * (mShakeTimeLeft / mShakeDuration);
		}
		// Only the difference from the previous offset is applied. Once the time is up the offset
		// is 0, which takes the last one back.
		mCamera.transform.position += offset - mShakeOffset;
		mShakeOffset = offset;
		// Zeroing the stored position makes LateUpdate's move check refresh the screen nodes,
		// unless the camera sits at the origin.
		mLastCameraPosition = Vector3.zero;
	}

	public void AddAttachment(FGameObjectWrapper attachment)
	{
		// Null wrappers, wrappers without an object and repeats are ignored. ReleaseStuff disposes
		// whatever is still attached.
		if (attachment == null || attachment.GO == null || mAttachments.Contains(attachment))
		{
			return;
		}
		attachment.AttachedToWorld = true;
		attachment.GO.transform.parent = transform;
		mAttachments.Add(attachment);
	}

	public void RemoveAttachment(FGameObjectWrapper attachment)
	{
		if (attachment != null && mAttachments.Remove(attachment))
		{
			attachment.AttachedToWorld = false;
		}
	}

	public void AddPositionHighlight(string name, Vector3 position)
	{
		if (!FUtil.Valid(name))
		{
			return;
		}
		// A highlight with the same name is replaced. Without a pooled effect, an empty object
		// named after the highlight is used.
		RemovePositionHighlight(name);
		GameObject highlight = FApp.PrefabPool.GetObject("SquadRadiusFX");
		if (highlight == null)
		{
			highlight = new GameObject("PositionHighlight" + name);
		}
		position.y = GetTerrainHeight(position);
		highlight.transform.position = position;
		highlight.transform.parent = transform;
		mPositionHighlights[name] = highlight;
	}

	public void RemovePositionHighlight(string name)
	{
		GameObject highlight;
		if (name != null && mPositionHighlights.TryGetValue(name, out highlight))
		{
			mPositionHighlights.Remove(name);
			UnityEngine.Object.Destroy(highlight);
		}
	}

	public void TurnOnHitpointBars()
	{
		for (int i = 0; i < mUnits.Count; i++)
		{
			// Shows every unit's bar.
			mUnits[i].TurnOnHitpointBar(false);
		}
	}

	public void TurnOffHitpointBars()
	{
		for (int i = 0; i < mUnits.Count; i++)
		{
			// Selected units keep their bars.
			if (!mUnits[i].Selected)
			{
				mUnits[i].TurnOffHitpointBar(true);
			}
		}
	}
	#endregion

	#region terrain and screen
	public float GetTerrainHeight(Vector3 position)
	{
		if (mTerrain == null)
		{
			// Returns 0 when there is no terrain.
			return 0.0f;
		}
		return mTerrain.GetHeight(position.x, position.z);
	}

	public FTerrainTile GetTileFromWorldPoint(Vector3 position)
	{
		return mTerrain != null ? mTerrain.GetTileFromWorldPoint(position) : null;
	}

	public FTerrainTile GetTileFromTilePosition(int x, int z)
	{
		return mTerrain != null ? mTerrain.GetTile(x, z) : null;
	}

	public FPoint2 GetTilePosFromWorldPointClamped(Vector3 position)
	{
		return mTerrain != null ? mTerrain.GetTilePosFromWorldPointClamped(position) : FPoint2.zero;
	}

	public Vector3 GetTileCenterInWorldCoords(int x, int z)
	{
		if (mTerrain == null)
		{
			return Vector3.zero;
		}
		// The tile centre is set onto the terrain surface.
		Vector3 center = mTerrain.GetTileCenterInWorldCoords(x, z);
		center.y = GetTerrainHeight(center);
		return center;
	}

	// Futile position on the UI stages (screen centre is 0,0); z is the distance in front of the camera
	public Vector3 GetScreenPosition(Vector3 worldPosition)
	{
		if (mCamera == null)
		{
			return Vector3.zero;
		}
		// screen.z is negative behind the camera, and IsPositionOnScreen uses that to reject those
		// points.
		Vector3 screen = mCamera.WorldToScreenPoint(worldPosition);
		Vector2 position = Futile.ConvertScreenPosToTouchPosition(new Vector2(screen.x, screen.y));
		return new Vector3(position.x, position.y, screen.z);
	}

	public bool IsPositionOnScreen(Vector3 worldPosition)
	{
		Vector3 screen = GetScreenPosition(worldPosition);
		return screen.z > 0.0f && FApp.HUD.IsOnScreen(screen);
	}

	// where the screen point's ray meets the ground plane (height 0)
	public bool ConvertScreenPosToTerrainPos(Vector3 screenPosition, out Vector3 terrainPosition)
	{
		terrainPosition = Vector3.zero;
		if (mCamera == null)
		{
			return false;
		}
		// Only the flat plane is tested, so hills are ignored. Plane.Raycast gives false when the
		// ray runs parallel to it or the plane lies behind the camera.
		Ray ray = mCamera.ScreenPointToRay(screenPosition);
		Plane ground = new Plane(Vector3.up, Vector3.zero);
		float enter;
		if (!ground.Raycast(ray, out enter))
		{
			return false;
		}
		terrainPosition = ray.GetPoint(enter);
		return true;
	}

	// where the screen point's ray first meets the terrain surface within the map
	public bool RaycastScreenPosToTerrain(Vector3 screenPosition, out Vector3 terrainPosition)
	{
		terrainPosition = Vector3.zero;
		if (mCamera == null || mTerrain == null)
		{
			return false;
		}
		Ray ray = mCamera.ScreenPointToRay(screenPosition);
		Vector3 direction = ray.direction.normalized;
		// Marches along the ray in half-tile steps up to the far clip plane. It then bisects 12
		// times between the last sample above the terrain and the first at or below it, so a step
		// of 1 unit narrows to 1/4096.
		float step = FTerrain.cTerrainTileSize.x * 0.5f;
		float maxDistance = mCamera.farClipPlane;
		float previous = 0.0f;
		for (float t = 0.0f; t <= maxDistance; t += step)
		{
			Vector3 point = ray.origin + direction * t;
			if (point.y <= mTerrain.GetHeight(point.x, point.z))
			{
				float low = previous;
				float high = t;
				for (int i = 0; i < 12; i++)
				{
					float mid = (low + high) * 0.5f;
					Vector3 midPoint = ray.origin + direction * mid;
					if (midPoint.y <= mTerrain.GetHeight(midPoint.x, midPoint.z))
					{
						high = mid;
					}
					else
					{
						low = mid;
					}
				}
				terrainPosition = ray.origin + direction * high;
				float minX, maxX, minZ, maxZ;
				mTerrain.GetTerrainExtents(out minX, out maxX, out minZ, out maxZ);
				// terrainPosition is filled even when the hit lies outside the terrain extents,
				// and only the return value tells the two apart.
				return terrainPosition.x >= minX && terrainPosition.x <= maxX && terrainPosition.z >= minZ && terrainPosition.z <= maxZ;
			}
			previous = t;
		}
		return false;
	}

	// squads whose selection sphere the screen point's ray passes through, nearest first
	public bool RaycastScreenPosToAllSquads(Vector3 screenPosition, out List<FSquad> squads)
	{
		squads = null;
		if (mCamera == null || mTerrain == null)
		{
			return false;
		}
		Ray ray = mCamera.ScreenPointToRay(screenPosition);
		Vector3 direction = ray.direction.normalized;
		List<KeyValuePair<float, FSquad>> hits = new List<KeyValuePair<float, FSquad>>();
		for (int i = 0; i < mSquads.Count; i++)
		{
			FSquad squad = mSquads[i];
			if (!squad.Alive || squad.Dying || squad.Units.Count <= 0)
			{
				continue;
			}
			// The sphere's diameter is the largest of the selection width, the selection depth and
			// twice the obstruction radius, and at least 3. A selected squad's is halved. A
			// selection size of 2 by 4 with obstruction radius 1.5 gives 4, or 2 when selected.
			float diameter = Mathf.Max(Mathf.Max(squad.SelectionSize.x, squad.SelectionSize.z), squad.GetObstructionRadius() * 2.0f);
			diameter = Mathf.Max(diameter, cMinimumSelectRadius * 2.0f);
			if (mSelectedSquads.Contains(squad))
			{
				diameter *= cSelectedSquadSelectRadiusReductionFactor;
			}
			float radius = diameter * 0.5f;
			Vector3 center = squad.Position;
			// The sphere rests on the terrain under the squad, with its centre one radius up.
			center.y = mTerrain.GetHeight(center.x, center.z) + radius * cSquadSelectRadiusHeightFactor;
			// Squads behind the camera are skipped. A hit is a perpendicular distance from the ray
			// within the radius, and hits are ranked by distance along the ray.
			float along = Vector3.Dot(center - ray.origin, direction);
			if (along < 0.0f)
			{
				continue;
			}
			Vector3 closest = ray.origin + direction * along;
			if ((closest - center).sqrMagnitude <= radius * radius)
			{
				hits.Add(new KeyValuePair<float, FSquad>(along, squad));
			}
		}
		// squads stays null when nothing is hit.
		if (hits.Count == 0)
		{
			return false;
		}
		hits.Sort((a, b) => a.Key.CompareTo(b.Key));
		squads = new List<FSquad>();
		for (int i = 0; i < hits.Count; i++)
		{
			squads.Add(hits[i].Value);
		}
		return true;
	}

	public bool RaycastScreenPosToUnits(Vector3 screenPosition, out GameObject hitObject)
	{
		hitObject = null;
		if (mCamera == null)
		{
			return false;
		}
		Ray ray = mCamera.ScreenPointToRay(screenPosition);
		float best = float.MaxValue;
		for (int i = 0; i < mUnits.Count; i++)
		{
			GameObject go = mUnits[i].GO;
			if (go == null)
			{
				continue;
			}
			// Only a collider on the unit's own object is tested, and the nearest hit along the
			// ray wins.
			Collider collider = go.GetComponent<Collider>();
			RaycastHit hit;
			if (collider != null && collider.Raycast(ray, out hit, mCamera.farClipPlane) && hit.distance < best)
			{
				best = hit.distance;
				hitObject = go;
			}
		}
		return hitObject != null;
	}
	#endregion

	#region battleground
	public FBattlegroundPlacement GetBattleGroundPlacementForSquad(FSquad squad)
	{
		if (squad == null)
		{
			return null;
		}
		// A linear search, which GetPlacementFromSquad and IsBattleGroundPlacement also use.
		for (int i = 0; i < mBattlegroundPlacements.Count; i++)
		{
			if (mBattlegroundPlacements[i].Squad == squad)
			{
				return mBattlegroundPlacements[i];
			}
		}
		return null;
	}

	public FBattlegroundPlacement GetPlacementFromSquad(FSquad squad)
	{
		return GetBattleGroundPlacementForSquad(squad);
	}

	public bool IsBattleGroundPlacement(FSquad squad)
	{
		return GetBattleGroundPlacementForSquad(squad) != null;
	}

	public FBattlegroundPlacement GetUnconfirmedPlacement()
	{
		for (int i = 0; i < mBattlegroundPlacements.Count; i++)
		{
			// Returns the first placement awaiting confirmation, in the order placements were
			// added.
			if (!mBattlegroundPlacements[i].Confirmed)
			{
				return mBattlegroundPlacements[i];
			}
		}
		return null;
	}

	public FBattlegroundPlacement GetUpgradingBattlegroundPlacement()
	{
		for (int i = 0; i < mBattlegroundPlacements.Count; i++)
		{
			if (mBattlegroundPlacements[i].Confirmed && mBattlegroundPlacements[i].IsUnderConstruction)
			{
				return mBattlegroundPlacements[i];
			}
		}
		return null;
	}

	public bool IsBattlegroundPlacementUpgrading()
	{
		return GetUpgradingBattlegroundPlacement() != null;
	}

	public int GetNumBattleGroundPlacementsOfDefense(FDefense defense)
	{
		int count = 0;
		for (int i = 0; i < mBattlegroundPlacements.Count; i++)
		{
			FBattlegroundPlacement placement = mBattlegroundPlacements[i];
			// Counts the defense's placements by object or by name. A null defense counts 0.
			if (defense != null && (placement.Defense == defense || placement.DefenseName == defense.Name))
			{
				count++;
			}
		}
		return count;
	}

	public bool IsHeroPlacedInThisBattleground(string heroName)
	{
		for (int i = 0; i < mBattlegroundPlacements.Count; i++)
		{
			if (mBattlegroundPlacements[i].HeroName == heroName)
			{
				return true;
			}
		}
		return false;
	}

	public void AddBattlegroundAvoidSquad(FSquad squad)
	{
		if (squad != null && !mBattlegroundAvoidSquads.Contains(squad))
		{
			mBattlegroundAvoidSquads.Add(squad);
		}
	}

	// spawnSquad: create the placement's squad on its tile; confirmed: a placed (map or saved) defense rather than a new one awaiting confirmation
	public bool AddBattlegroundPlacementToWorld(FBattlegroundPlacement placement, FPlayer player, bool spawnSquad, bool confirmed)
	{
		if (placement == null || player == null)
		{
			return false;
		}
		// A defense under construction shows its cage type if it has one, otherwise the type for
		// the placement's XP. A hero placement uses its card's item type. Without a type or a
		// squad the method fails before the placement is added.
		if (spawnSquad)
		{
			FItemType type = null;
			if (placement.Defense != null)
			{
				type = placement.IsUnderConstruction && placement.Defense.GetCageItemType() != null ? placement.Defense.GetCageItemType() : placement.Defense.GetItemType(placement.XP);
			}
			else if (FUtil.Valid(placement.HeroName))
			{
				FCard card = FApp.CardManager.GetCard(placement.HeroName);
				type = card != null ? card.ItemType : null;
			}
			if (type == null)
			{
				return false;
			}
			// The squad stands at the centre of the placement's tile, on the terrain. It takes the
			// placement's trigger name when one is set.
			FSquad squad = CreateSquad(type, GetTileCenterInWorldCoords(placement.X, placement.Z), player);
			if (squad == null)
			{
				return false;
			}
			if (FUtil.Valid(placement.TriggerName))
			{
				squad.TriggerName = placement.TriggerName;
			}
			placement.Squad = squad;
		}
		// Once confirmed, a placement stays confirmed.
		placement.Confirmed = confirmed || placement.Confirmed;
		mBattlegroundPlacements.Add(placement);
		// Confirmed placements join the avoid list, and a new unconfirmed squad is selected alone.
		if (placement.Confirmed)
		{
			AddBattlegroundAvoidSquad(placement.Squad);
		}
		else if (placement.Squad != null)
		{
			SelectSquad(placement.Squad, false);
		}
		return true;
	}

	public void RemoveBattlegroundPlacementFromWorld(FSquad squad)
	{
		FBattlegroundPlacement placement = GetBattleGroundPlacementForSquad(squad);
		if (placement == null)
		{
			return;
		}
		// Drops the placement and takes its squad off the avoid list and out of the selection. The
		// squad is queued with its units and unlinked from the placement.
		mBattlegroundPlacements.Remove(placement);
		mBattlegroundAvoidSquads.Remove(squad);
		UnselectSquad(squad, false);
		QueueForDestroy(squad, true);
		placement.Squad = null;
	}

	public void RemoveUnconfirmedBattlegroundPlacementsFromWorld()
	{
		// Runs backwards because each removal shortens mBattlegroundPlacements. Unconfirmed
		// placements without a squad stay.
		for (int i = mBattlegroundPlacements.Count - 1; i >= 0; i--)
		{
			if (!mBattlegroundPlacements[i].Confirmed && mBattlegroundPlacements[i].Squad != null)
			{
				RemoveBattlegroundPlacementFromWorld(mBattlegroundPlacements[i].Squad);
			}
		}
	}

	// the editor shows the saved defenses of the level on the AI side of the map
	protected void LoadBattlegroundPlacements()
	{
		if (CampaignLevel == null || AIPlayer == null)
		{
			return;
		}
		// Defenses saved in the level info are placed, confirmed, on the AI player's side. One
		// that fails is logged and skipped.
		FLevelInfo info = FApp.PlayerData.GetLevelInfo(CampaignLevel.AlternateKey, false);
		if (info == null || info.Defenses == null)
		{
			return;
		}
		for (int i = 0; i < info.Defenses.Count; i++)
		{
			FBattlegroundPlacement placement = new FBattlegroundPlacement(info.Defenses[i]);
			if (!AddBattlegroundPlacementToWorld(placement, AIPlayer, true, true))
			{
				Debug.LogWarning("FWorld: could not place saved defense " + placement.DefenseName);
			}
		}
		// heroes deployed here are kept on their cards
		foreach (KeyValuePair<string, FPlayerCard> pair in FApp.PlayerData.CardsUnlocked)
		{
			if (pair.Value != null && pair.Value.BattlegroundDeployment == CampaignLevel.AlternateKey)
			{
				AddBattlegroundPlacementToWorld(new FBattlegroundPlacement(pair.Key, pair.Value), AIPlayer, true, true);
			}
		}
		FApp.HUD.PageBattlegroundEditor.RefreshDeployedHeroes();
	}

	// an FVP battle meets the defenses and heroes the opponent placed on this battleground
	protected void LoadOpponentPlacements()
	{
		FCandidateOpponent opponent = FServer.Game != null ? FServer.Game.SelectedOpponent : null;
		FCandidateOpponentLevel level;
		// Nothing is placed unless a selected opponent has an entry for this level's AlternateKey.
		if (opponent == null || CampaignLevel == null || AIPlayer == null || opponent.Levels == null || !opponent.Levels.TryGetValue(CampaignLevel.AlternateKey, out level))
		{
			return;
		}
		for (int i = 0; i < level.Defenses.Count; i++)
		{
			AddBattlegroundPlacementToWorld(new FBattlegroundPlacement(level.Defenses[i]), AIPlayer, true, true);
		}
		// The opponent's deck cards deployed at this level become hero placements.
		foreach (KeyValuePair<string, FPlayerCard> pair in opponent.Deck)
		{
			if (pair.Value != null && pair.Value.BattlegroundDeployment == CampaignLevel.AlternateKey)
			{
				AddBattlegroundPlacementToWorld(new FBattlegroundPlacement(pair.Key, pair.Value), AIPlayer, true, true);
			}
		}
	}
	#endregion

	#region game over
	// a player is beaten when its castles are gone (or, without castles, every squad), or a map trigger says so
	protected bool IsDefeated(FPlayer player)
	{
		// A trigger loss ends it at once.
		if (player.TriggerLoss)
		{
			return true;
		}
		bool hadCastles;
		// A player that ever had a castle is beaten when none is left, whatever else it still
		// owns.
		if (mPlayersWithCastles.TryGetValue(player, out hadCastles) && hadCastles)
		{
			return CountSquads(player, FApp.ItemTypeManager.AbstractTypeIDs.Castles) <= 0;
		}
		// Otherwise any living squad not queued for destruction, or a hero respawn still waiting,
		// keeps the player in the game.
		for (int i = 0; i < player.Squads.Count; i++)
		{
			if (player.Squads[i].Alive && !player.Squads[i].Dying && !mSquadsToDestroy.Contains(player.Squads[i]))
			{
				return false;
			}
		}
		for (int i = 0; i < player.HeroRespawns.Count; i++)
		{
			if (player.HeroRespawns[i].State == FHeroRespawn.States.Waiting)
			{
				return false;
			}
		}
		return true;
	}

	protected void CheckGameOver()
	{
		// Held off during the grace time after ResurrectGame.
		if (ControlPlayer == null || mGraceTime > 0.0f)
		{
			return;
		}
		FTriggerVariable winVariable = mTriggers != null ? mTriggers.GetVariable("GameWin", false) : null;
		FTriggerVariable lossVariable = mTriggers != null ? mTriggers.GetVariable("GameLoss", false) : null;
		// Loss is checked before win, so a frame that sets both ends in defeat.
		if ((lossVariable != null && lossVariable.Value > 0) || IsDefeated(ControlPlayer))
		{
			StartFinishSequence(OverStates.Lose);
			return;
		}
		if ((winVariable != null && winVariable.Value > 0) || ControlPlayer.ObjectivesGameWin)
		{
			StartFinishSequence(OverStates.Win);
			return;
		}
		bool anyEnemy = false;
		for (int i = 0; i < mPlayers.Count; i++)
		{
			FPlayer player = mPlayers[i];
			if (player.IsWorld || !ControlPlayer.IsEnemy(player.ID))
			{
				continue;
			}
			if (player.ObjectivesGameWin)
			{
				StartFinishSequence(OverStates.Lose);
				return;
			}
			if (!IsDefeated(player))
			{
				anyEnemy = true;
			}
		}
		if (!anyEnemy)
		{
			StartFinishSequence(OverStates.Win);
		}
	}

	// the end of the battle, seen from the control player: a short pause, then RegisterGame and the game over page
	public void StartFinishSequence(OverStates state)
	{
		// Ignored once a finish is pending or done, and for None.
		if (mOver || mPendingOver || state == OverStates.None)
		{
			return;
		}
		// Starts the countdown that Update runs down to FinishGame and clears the selection. The
		// matching message shows for cFinishDelay seconds, with its sound.
		mPendingOver = true;
		GameFinishState = state;
		mFinishTimer = cFinishDelay;
		ClearAllSelection(false);
		string text = FLoc.GetString(state == OverStates.Win ? "GameOver.Victory" : "GameOver.Defeat", false);
		FApp.HUD.PageGame.CenterScreenMessage(text, Color.white, cFinishDelay);
		FApp.SoundManager.PlaySoundSet(state == OverStates.Win ? "UI_Victory" : "UI_Defeat");
	}

	protected void FinishGame()
	{
		// Every result is registered, and only a quit skips the game over page.
		RegisterGame(GameFinishState);
		if (GameFinishState == OverStates.Quit)
		{
			return;
		}
		FApp.HUD.PageGameOver.SetEarnedRewards(mMatchLoot);
		FApp.HUD.PushPage(FApp.HUD.PageGameOver);
	}

	// records the result: loot for a win or a loss, the level attempt, and the server's game
	public void RegisterGame(OverStates state)
	{
		if (mRegistered)
		{
			return;
		}
		mRegistered = true;
		mOver = true;
		mPendingOver = false;
		GameFinishState = state;
		// Quit counts as a loss here.
		bool win = state == OverStates.Win;
		bool loss = !win;

		// The first medal is for a win, and the second for a win that leaves the AI no living
		// building. The third is for a win in which the human lost no non-building squad. boost
		// counts the medals, 0 to 3.
		FirstMedal = win;
		SecondMedal = win && AIPlayer != null && CountSquads(AIPlayer, FApp.ItemTypeManager.AbstractTypeIDs.Building) <= 0;
		ThirdMedal = win && HumanPlayer != null && HumanPlayer.NoSquadsLost;
		int boost = (FirstMedal ? 1 : 0) + (SecondMedal ? 1 : 0) + (ThirdMedal ? 1 : 0);

		mMatchLoot = new FMatchLootCollection();
		// Loot is resolved only for an unquit, non-editor battle with a human. A quit or a game
		// without a human records just a level attempt, when there is a level.
		if (state != OverStates.Quit && MapType != MapSubtype.BattlegroundEdit && HumanPlayer != null)
		{
			FLootContext context = new FLootContext(HumanPlayer);
			context.Triggers = mTriggers;
			context.Game = FServer.Game != null ? FServer.Game.CurrentGame : null;
			Dictionary<string, int> winLoot = FGameResultResolver.DetermineResult(context, CampaignLevel, MapType, win, loss, boost, mDestroyedResourceBuildings, mMatchLoot);
			FGameResultResolver.ApplyResult(context, CampaignLevel, MapType, win, loss, mDestroyedResourceBuildings, mMatchLoot, winLoot);
		}
		else if (CampaignLevel != null && MapType != MapSubtype.BattlegroundEdit)
		{
			FApp.PlayerData.AddLevelAttempt(CampaignLevel.AlternateKey, MapType, false);
		}
		// The server game is finished for every map type except the editor, with the loss lists
		// gathered during the battle. Player data is saved last.
		if (FServer.Game != null && MapType != MapSubtype.BattlegroundEdit)
		{
			FServer.Game.FinishGame(win, loss, boost, mDestroyedResourceBuildings, mDeadBuildingGuids, mDeadAttackers, mDeadDefenders);
		}
		FApp.PlayerData.Save();
		ClearAllSelection(false);
	}

	// gives a lost battle another go: the finish is undone and the defeat check waits the given seconds
	public bool ResurrectGame(int graceSeconds)
	{
		// Only a pending finish that is not yet registered and is not a win can be undone.
		if (!mStarted || mRegistered || !mPendingOver || GameFinishState == OverStates.Win)
		{
			return false;
		}
		mPendingOver = false;
		GameFinishState = OverStates.None;
		// Ten grace seconds hold CheckGameOver off for 10 s of unpaused play. TriggerLoss is
		// cleared so IsDefeated does not end the battle again at once.
		mGraceTime = graceSeconds;
		if (ControlPlayer != null)
		{
			ControlPlayer.TriggerLoss = false;
		}
		return true;
	}
	#endregion
}
