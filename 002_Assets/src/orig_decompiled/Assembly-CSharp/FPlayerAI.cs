/*
 * Drives a computer-controlled player: it reads wave, strategy and card settings from XML and then
 * runs armies, training, building, research and villager gathering for the current wave. ParseXML
 * reads the player's own node. InitializeAI or InitializeAIWithRandomStrategy can then load a
 * strategy file through ParseAIXML, but only if no Wave was found first. Each wave owns proto
 * armies, and a deep copy of one is made for every major hero the player owns. Update steps those
 * armies and the wave, and the Update* methods pick items from the wave's loot tables. The temp
 * lists are scratch buffers that each call clears and refills, so their contents only last until
 * the next such call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using UnityEngine;
using Valleza.Server.Data;
using Valleza.Server;

public class FPlayerAI : FPlayer
{
	/// <summary>
	/// Three-state flag where None means the XML gave no value, so the player keeps its default
	/// behaviour.
	/// </summary>
	public enum AIBool
	{
		None,
		True,
		False
	}

	/// <summary>
	/// Set once any Wave element is parsed, even if that wave came back null; once set, ParseAIXML
	/// ignores later strategy files.
	/// </summary>
	protected bool mHasAI;

	/// <summary>
	/// The wave whose tables and flags drive the AI. It starts as the first active wave parsed and
	/// is replaced through SetWave.
	/// </summary>
	protected FAIWave mCurrentWave;

	protected bool mForceAttack;

	protected FLootTable mCardLootTable;

	protected List<string> mPotentialStrategies = new List<string>();

	protected string mStrategy = string.Empty;

	protected List<FSquad> mTargetableSquads = new List<FSquad>();

	protected List<FAIWave> mWaves = new List<FAIWave>();

	protected List<FAIArmy> mArmies = new List<FAIArmy>();

	protected List<FSquad> mTempCommandSquads = new List<FSquad>();

	/// <summary>
	/// Per-resource count of villagers still wanted this gather pass, indexed by resource ID. It is
	/// rebuilt on every UpdateGather.
	/// </summary>
	protected List<int> mGatherAllocation = new List<int>();

	protected List<FSquad> mGatherersToTask = new List<FSquad>();

	protected List<FGatherTarget> mGatherTargets = new List<FGatherTarget>();

	protected List<FSquad> mCastleSquads = new List<FSquad>();

	/// <summary>
	/// Shared scratch list for the site-finding methods. The chosen squad is read out before any
	/// later call clears the list.
	/// </summary>
	protected List<FSquad> mTempBuildSiteSquads = new List<FSquad>();

	protected List<FSquad> mTempBuildSiteEnemySquads = new List<FSquad>();

	protected List<FSquad> mTempControlPoints = new List<FSquad>();

	protected List<FSquad> mTempDangerSquads = new List<FSquad>();

	/// <summary>
	/// Farms already given to a gatherer during the first gather pass, so that no farm is offered
	/// twice.
	/// </summary>
	protected List<FSquad> mEliminationFarmBuildings = new List<FSquad>();

	protected List<string> mTempResearches = new List<string>();

	protected bool mEnemyHasAttacked;

	/// <summary>
	/// Limit on equipped cards: -1 (the default) means no limit, and 0 means ChooseCards equips
	/// nothing.
	/// </summary>
	protected int mCardSlotsAvailable = -1;

	protected bool mShuffleCards = true;

	protected List<FRequiredCard> mRequiredCards = new List<FRequiredCard>();

	/// <summary>
	/// Maps a card name to the XP stored by SetCardXP, not to a level. SetCardLevels and
	/// SetAndApplyEquippedCards store the caller's dictionary itself, so later clears and writes
	/// here also reach the caller.
	/// </summary>
	protected Dictionary<string, int> mCardLevels = new Dictionary<string, int>();

	/// <summary>
	/// Per-resource totals filled by CalculateAvailableResources; they keep their last values
	/// between gather passes.
	/// </summary>
	protected FResourceBucket mAvailableResources = new FResourceBucket();

	protected bool mFirstUpdate = true;

	public override bool AllowAttack
	{
		get
		{
			// With no current wave the AI is allowed to attack, and the setter does nothing.
			return (mCurrentWave != null) ? mCurrentWave.AllowAttack : true;
		}
		set
		{
			if (mCurrentWave != null)
			{
				mCurrentWave.AllowAttack = value;
			}
		}
	}

	public override bool AllowTrain
	{
		get
		{
			return (mCurrentWave != null) ? mCurrentWave.AllowTrain : true;
		}
		set
		{
			if (mCurrentWave != null)
			{
				mCurrentWave.AllowTrain = value;
			}
		}
	}

	public override bool AllowBuild
	{
		get
		{
			return (mCurrentWave != null) ? mCurrentWave.AllowBuild : true;
		}
		set
		{
			if (mCurrentWave != null)
			{
				mCurrentWave.AllowBuild = value;
			}
		}
	}

	public override bool HasAI
	{
		get
		{
			return mHasAI;
		}
	}

	public FAIWave CurrentWave
	{
		get
		{
			return mCurrentWave;
		}
	}

	public List<FSquad> TargetableSquads
	{
		get
		{
			return mTargetableSquads;
		}
	}

	public bool EnemyHasAttacked
	{
		get
		{
			return mEnemyHasAttacked;
		}
	}

	public AIBool AttacksRequireEnemyAttackOverride
	{
		get;
		set;
	}

	public FPlayerAI()
	{
	}

	public override void Initialize()
	{
		// The type is assigned before the base initialisation runs; the AI flags are reset after
		// it. The wave, army and card lists are left untouched here.
		Type = FPlayer.Types.AI;
		base.Initialize();
		mHasAI = false;
		mFirstUpdate = true;
		AttacksRequireEnemyAttackOverride = AIBool.None;
	}

	public override void ParseXML(XmlElement root, FPlayerParams playerParams)
	{
		if (root == null)
		{
			return;
		}
		base.ParseXML(root, playerParams);
		// Handles the player's own node. Wave, Strategies and RequiredCard are read here, while
		// Army elements are skipped.
		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			XmlElement element = node as XmlElement;
			if (element.Name == "Army")
			{
				continue;
			}
			if (element.Name == "Wave")
			{
				// Only the first active wave becomes current; later active waves are kept in
				// mWaves for SetWave.
				FAIWave wave = ParseAIWaveNode(element);
				if (wave != null)
				{
					mWaves.Add(wave);
					if (wave.Active && mCurrentWave == null)
					{
						mCurrentWave = wave;
					}
				}
				mHasAI = true;
			}
			else if (element.Name == "Strategies")
			{
				ParsePotentialAIStrategiesNode(element);
			}
			else if (element.Name == "RequiredCard")
			{
				// A card without a valid name is dropped, and a missing Level defaults to 1.
				string cardName = element.GetAttrib("Name", string.Empty);
				int cardLevel = element.GetAttrib("Level", 1);
				if (FUtil.Valid(cardName))
				{
					mRequiredCards.Add(new FRequiredCard(cardName, cardLevel));
				}
			}
		}
	}

	public override string GetStrategy()
	{
		return mStrategy;
	}

	public override Dictionary<string, int> GetCardLevels()
	{
		return mCardLevels;
	}

	public override void SetCardLevels(Dictionary<string, int> levels)
	{
		mCardLevels = levels;
	}

	/// <summary>
	/// Loads each potential strategy's card list and ranks a strategy by how many of its cards
	/// appear in specificCards, counting duplicates. One of the best-ranked strategies is returned
	/// at random. For example, with specificCards [y, z], a strategy listing [x, y, z] ranks 2 and
	/// one listing [x] ranks 0, so the first is returned. Strategies whose file fails to load are
	/// left out, and if every loaded strategy ranks 0 they all tie.
	/// </summary>
	public override string FindAIStrategyForSpecificCards(string civ, List<string> specificCards)
	{
		Dictionary<string, List<string>> strategyCards = new Dictionary<string, List<string>>();
		string log = "==============    potential strategies  =======\n";
		for (int i = 0; i < mPotentialStrategies.Count; i++)
		{
			log = log + "     '" + mPotentialStrategies[i] + "'\n";
			List<string> cards = null;
			if (GetRequiredCardsForStrategy(mPotentialStrategies[i], out cards))
			{
				// A strategy named twice in mPotentialStrategies is stored once here, because it
				// is keyed by name.
				strategyCards[mPotentialStrategies[i]] = cards;
			}
		}
		log += "    - - - - - - - - -\n";
		string randomElement = "unset";
		int bestRank = 0;
		Dictionary<string, int> ranks = new Dictionary<string, int>();
		foreach (KeyValuePair<string, List<string>> item in strategyCards)
		{
			int rank = 0;
			for (int j = 0; j < item.Value.Count; j++)
			{
				log = log + "         card = '" + item.Value[j] + "'\n";
				if (specificCards.Contains(item.Value[j]))
				{
					rank++;
				}
			}
			ranks[item.Key] = rank;
			log = log + "      rank = " + rank + "\n";
			// bestRank starts at 0, so a strategy that shares no cards can still be among the
			// best.
			if (rank > bestRank)
			{
				bestRank = rank;
			}
		}
		List<string> bestStrategies = new List<string>();
		foreach (KeyValuePair<string, int> item2 in ranks)
		{
			if (item2.Value == bestRank)
			{
				bestStrategies.Add(item2.Key);
			}
		}
		randomElement = FUtil.GetRandomElement(bestStrategies);
		return randomElement;
	}

	/// <summary>
	/// Returns false only for an empty name or a file that fails to load. A file without an
	/// FVPRequiredCards node returns true with an empty list.
	/// </summary>
	protected bool GetRequiredCardsForStrategy(string strategyName, out List<string> cards)
	{
		cards = new List<string>();
		if (string.IsNullOrEmpty(strategyName))
		{
			return false;
		}
		string path = "Data/" + strategyName;
		XmlElement root = FUtil.LoadXmlAsset(path);
		if (root == null)
		{
			return false;
		}
		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			XmlElement element = node as XmlElement;
			if (element.Name == "FVPRequiredCards")
			{
				foreach (XmlNode cardNode in element.ChildNodes)
				{
					if (cardNode.NodeType != XmlNodeType.Element)
					{
						continue;
					}
					XmlElement cardElement = cardNode as XmlElement;
					if (cardElement.Name == "Card")
					{
						string cardName = cardElement.GetAttrib("Name", string.Empty);
						if (FUtil.Valid(cardName))
						{
							cards.Add(cardName);
						}
						else
						{
							// A Card element with no valid Name expands to every card of its Type,
							// optionally limited by Civ, as the card manager lists them.
							string itemType = cardElement.GetAttrib("Type", (string)null);
							string cardCiv = cardElement.GetAttrib("Civ", (string)null);
							List<FCard> cardsOfItemType = FApp.CardManager.GetCardsOfItemType(itemType, cardCiv);
							for (int i = 0; i < cardsOfItemType.Count; i++)
							{
								cards.Add(cardsOfItemType[i].Name);
							}
						}
					}
				}
			}
		}
		return true;
	}

	public override bool InitializeAIWithRandomStrategy(FRandom random = null)
	{
		// With no potential strategies a fixed strategy file is loaded, and mStrategy is left
		// unchanged.
		if (mPotentialStrategies.Count <= 0)
		{
			return InitializeAI("SkirmishAIGen01");
		}
		int index = 0;
		// Uses the caller's generator when one is given, and the generic generator otherwise. The
		// upper bound is exclusive, so the index is always in range.
		index = ((random != null) ? random.RangeIntExclusive(0, mPotentialStrategies.Count) : FRandom.Generic.RangeIntExclusive(0, mPotentialStrategies.Count));
		mStrategy = mPotentialStrategies[index];
		return InitializeAI(mStrategy);
	}

	public override bool InitializeAI(string filename)
	{
		if (string.IsNullOrEmpty(filename))
		{
			return false;
		}
		string path = "Data/" + filename;
		XmlElement root = FUtil.LoadXmlAsset(path);
		if (root == null)
		{
			return false;
		}
		ParseAIXML(root);
		return true;
	}

	/// <summary>
	/// Reads a strategy file. It returns at once if the player already has waves, so a player's own
	/// Wave nodes override any strategy. CardSlotsAvailable and CardLootTable are read only here,
	/// and RequiredCard entries are added after any from ParseXML.
	/// </summary>
	public void ParseAIXML(XmlElement root)
	{
		if (mHasAI)
		{
			return;
		}
		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			XmlElement element = node as XmlElement;
			if (element.Name == "Army")
			{
				continue;
			}
			if (element.Name == "Wave")
			{
				FAIWave wave = ParseAIWaveNode(element);
				if (wave != null)
				{
					mWaves.Add(wave);
					if (wave.Active && mCurrentWave == null)
					{
						mCurrentWave = wave;
					}
				}
				mHasAI = true;
			}
			else if (element.Name == "CardSlotsAvailable")
			{
				mCardSlotsAvailable = element.GetAttrib("Count", -1);
			}
			else if (element.Name == "CardLootTable")
			{
				// A loot table that fails to load is discarded, so ChooseCards starts from an
				// empty card list instead.
				mShuffleCards = element.GetAttrib("ShuffleCards", true);
				mCardLootTable = new FLootTable();
				bool loaded = mCardLootTable.LoadXml(element);
				if (loaded)
				{
					mCardLootTable.Name = Name + "CardLootTable";
				}
				else
				{
					mCardLootTable = null;
				}
			}
			else if (element.Name == "RequiredCard")
			{
				string cardName = element.GetAttrib("Name", string.Empty);
				int cardLevel = element.GetAttrib("Level", 1);
				if (FUtil.Valid(cardName))
				{
					mRequiredCards.Add(new FRequiredCard(cardName, cardLevel));
				}
			}
		}
	}

	protected void ParsePotentialAIStrategiesNode(XmlElement root)
	{
		if (root == null)
		{
			return;
		}
		// The override changes only when the attribute is present; otherwise it stays at the None
		// value set by Initialize.
		if (root.HasAttribute("AttacksRequireEnemyAttackOverride"))
		{
			bool requireEnemyAttack = root.GetAttrib("AttacksRequireEnemyAttackOverride", true);
			AttacksRequireEnemyAttackOverride = (requireEnemyAttack ? AIBool.True : AIBool.False);
		}
		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			XmlElement element = node as XmlElement;
			if (element.Name == "Strategy")
			{
				string strategyName = element.GetAttrib("Name", string.Empty);
				string strategyCiv = element.GetAttrib("Civ", string.Empty);
				// A strategy is kept if it names no civ, if this player has no civ, or if the civ
				// names match.
				if (FUtil.Valid(strategyName) && (!FUtil.Valid(strategyCiv) || Civ == null || strategyCiv == Civ.Name))
				{
					mPotentialStrategies.Add(strategyName);
				}
			}
		}
	}

	protected FAIWave ParseAIWaveNode(XmlElement root)
	{
		if (root == null)
		{
			return null;
		}
		FAIWave wave = new FAIWave(this);
		wave.ParseXml(root);
		return wave;
	}

	public FAIWave GetWave(string name)
	{
		for (int i = 0; i < mWaves.Count; i++)
		{
			if (mWaves[i].Name == name)
			{
				return mWaves[i];
			}
		}
		return null;
	}

	public FAIArmy GetArmy(string name)
	{
		for (int i = 0; i < mArmies.Count; i++)
		{
			if (mArmies[i].Name == name)
			{
				return mArmies[i];
			}
		}
		return null;
	}

	public FAIArmy GetArmy(FSquad hero)
	{
		for (int i = 0; i < mArmies.Count; i++)
		{
			if (mArmies[i].Hero == hero)
			{
				return mArmies[i];
			}
		}
		return null;
	}

	public FAIArmy GetArmyWithTargetSquad(FSquad target)
	{
		if (target == null)
		{
			return null;
		}
		for (int i = 0; i < mArmies.Count; i++)
		{
			if (mArmies[i].HasTarget(target))
			{
				return mArmies[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Gives each major hero that has no army a deep copy of the current wave's proto army for that
	/// hero. Each army is named after the wave plus the hero's log name. Heroes for which the wave
	/// offers no proto army stay without one.
	/// </summary>
	protected void FindArmiesForHeroes()
	{
		if (mCurrentWave == null)
		{
			return;
		}
		for (int i = 0; i < mSquads.Count; i++)
		{
			if (!mSquads[i].IsType(FApp.ItemTypeManager.AbstractTypeIDs.MajorHero) || GetArmy(mSquads[i]) != null)
			{
				continue;
			}
			FAIArmy protoArmy = mCurrentWave.GetProtoArmy(mSquads[i]);
			if (protoArmy != null)
			{
				FAIArmy army = protoArmy.DeepCopy();
				if (army != null)
				{
					mArmies.Add(army);
					if (mCurrentWave != null)
					{
						army.Name = mCurrentWave.Name + mSquads[i].LogName;
					}
					army.Hero = mSquads[i];
				}
			}
		}
	}

	/// <summary>
	/// Picks the nearest army that has a hero, is idle and may respond to attacks. The distance is
	/// measured from its hero to referenceSquad, and on a tie the earlier army wins.
	/// </summary>
	protected FAIArmy FindClosestIdleArmy(FSquad referenceSquad)
	{
		float closestDistance = float.MaxValue;
		FAIArmy result = null;
		for (int i = 0; i < mArmies.Count; i++)
		{
			FAIArmy army = mArmies[i];
			if (army.Hero != null && army.Idle && army.CanRespondToAttacks)
			{
				float distance = army.Hero.DistanceToSquad(referenceSquad);
				if (result == null || closestDistance > distance)
				{
					result = army;
					closestDistance = distance;
				}
			}
		}
		return result;
	}

	public override bool AddSquad(FSquad squad)
	{
		// If the base rejects the squad, nothing is tracked here.
		if (!base.AddSquad(squad))
		{
			return false;
		}
		if (squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Castles))
		{
			mCastleSquads.Add(squad);
		}
		if (squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.MajorHero))
		{
			// A new hero first fills an existing army that lost its hero and whose HeroType it
			// matches; only if none matches is a fresh copy of a proto army made.
			for (int i = 0; i < mArmies.Count; i++)
			{
				if (mArmies[i].Hero != null)
				{
					continue;
				}
				if (FUtil.Valid(mArmies[i].HeroType) && squad.IsType(mArmies[i].HeroType))
				{
					mArmies[i].Hero = squad;
					if (mCurrentWave != null)
					{
						mArmies[i].Name = mCurrentWave.Name + squad.LogName;
					}
					return true;
				}
			}
			// Without a current wave a hero is accepted but gets no army.
			if (mCurrentWave == null)
			{
				return true;
			}
			FAIArmy protoArmy = mCurrentWave.GetProtoArmy(squad);
			if (protoArmy != null)
			{
				FAIArmy army = protoArmy.DeepCopy();
				if (army != null)
				{
					mArmies.Add(army);
					if (mCurrentWave != null)
					{
						army.Name = mCurrentWave.Name + squad.LogName;
					}
					army.Hero = squad;
				}
			}
		}
		return true;
	}

	public override bool RemoveSquad(FSquad squad)
	{
		if (squad == null)
		{
			return false;
		}
		if (squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Castles))
		{
			mCastleSquads.Remove(squad);
		}
		if (squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.MajorHero))
		{
			// The army keeps existing with its hero reset, so AddSquad can later hand it to a new
			// hero of a matching type. Only the first matching army is reset.
			for (int i = 0; i < mArmies.Count; i++)
			{
				if (mArmies[i].Hero == squad)
				{
					mArmies[i].ResetHero();
					break;
				}
			}
		}
		return base.RemoveSquad(squad);
	}

	/// <summary>
	/// Returns the first squad of heroType that has no army yet. The army argument is only checked
	/// for null.
	/// </summary>
	public FSquad FindHero(FAIArmy army, string heroType)
	{
		if (army == null)
		{
			return null;
		}
		for (int i = 0; i < mSquads.Count; i++)
		{
			if (mSquads[i].IsType(heroType))
			{
				FAIArmy heroArmy = GetArmy(mSquads[i]);
				if (heroArmy == null)
				{
					return mSquads[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Sums open places across the active armies whose hero is of itemName's type. Armies without a
	/// hero add nothing.
	/// </summary>
	public override int GetSquadVacancyCount(string itemName, bool countTrainingUnits)
	{
		int count = 0;
		for (int i = 0; i < mArmies.Count; i++)
		{
			if (mArmies[i].Active && mArmies[i].Hero != null && mArmies[i].Hero.IsType(itemName))
			{
				int numberVacancies = mArmies[i].GetNumberVacancies(countTrainingUnits);
				count += numberVacancies;
			}
		}
		return count;
	}

	public override void StartGame()
	{
		base.StartGame();
		for (int i = 0; i < mArmies.Count; i++)
		{
			mArmies[i].StartGame();
		}
	}

	public override void AddAITargetableSquad(FSquad squad)
	{
		// Only squads of other players are kept, each at most once.
		if (squad != null && squad.Player.ID != ID && !mTargetableSquads.Contains(squad))
		{
			mTargetableSquads.Add(squad);
		}
	}

	public override void RemoveAITargetableSquad(FSquad squad)
	{
		if (squad != null)
		{
			mTargetableSquads.Remove(squad);
		}
	}

	public override void Update(float deltaTime)
	{
		base.Update(deltaTime);
		// The base update always runs, but the AI does nothing while the world is paused, over or
		// about to end. Armies are updated before the wave.
		if (!FApp.World.PausedOrOver && !FApp.World.PendingOver)
		{
			if (mFirstUpdate)
			{
				FirstUpdate();
			}
			for (int i = 0; i < mArmies.Count; i++)
			{
				mArmies[i].Update(deltaTime);
			}
			if (mCurrentWave != null)
			{
				mCurrentWave.Update(deltaTime);
			}
			if (mForceAttack)
			{
				mForceAttack = false;
			}
		}
	}

	protected void FirstUpdate()
	{
		mFirstUpdate = false;
	}

	public void UpdateTrain()
	{
		if (mCurrentWave != null && AllowTrain)
		{
			// Only the first item rolled is used. It is trained in a randomly chosen idle building
			// that can train it, and only if CanTrain also passes.
			List<FItemType> list = FApp.ItemTypeManager.RollItems(this, mCurrentWave.TrainLootTable, mCurrentWave.Triggers);
			if (list != null && list.Count > 0)
			{
				FItemType itemType = GetItemType(list[0]);
				FSquad building = FindTrainingBuilding(itemType);
				if (building != null)
				{
					string reason;
					if (CanTrain(itemType, building, null, false, -1, out reason))
					{
						building.AI.DoTrain(itemType, null);
					}
				}
			}
		}
	}

	/// <summary>
	/// Candidates are living buildings that have trains, can train the item and are not working;
	/// one is picked at random through the shared scratch list.
	/// </summary>
	protected FSquad FindTrainingBuilding(FItemType it)
	{
		if (it == null)
		{
			return null;
		}
		mTempBuildSiteSquads.Clear();
		for (int i = 0; i < mSquads.Count; i++)
		{
			FSquad squad = mSquads[i];
			if (!squad.Alive || squad.Dying || !squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building) || !squad.Type.HasTrains() || !squad.Type.CanTrain(it) || squad.AI.IsWorking)
			{
				continue;
			}
			mTempBuildSiteSquads.Add(squad);
		}
		if (mTempBuildSiteSquads.Count > 0)
		{
			int index = FRandom.Generic.RangeIntExclusive(0, mTempBuildSiteSquads.Count);
			return mTempBuildSiteSquads[index];
		}
		return null;
	}

	public void UpdateBuild()
	{
		if (mCurrentWave == null || !AllowBuild)
		{
			return;
		}
		List<FItemType> list = FApp.ItemTypeManager.RollItems(this, mCurrentWave.BuildLootTable, mCurrentWave.Triggers);
		if (list != null && list.Count > 0)
		{
			FItemType itemType = GetItemType(list[0]);
			string reason;
			// Passes no building to CanTrain, so this checks whether the player may build the type
			// at all before any site is searched for.
			if (CanTrain(itemType, null, null, false, -1, out reason))
			{
				int count = 0;
				FSquad site = FindBuildSite(itemType, out count);
				if (site != null)
				{
					site.AI.DoUpgrade(itemType, this);
				}
			}
		}
	}

	/// <summary>
	/// Upgrade types are routed to FindUpgradeSite, castles and spires to FindCastleSite, and
	/// everything else to a build site. count gives the number of candidates the random pick was
	/// made from.
	/// </summary>
	protected FSquad FindBuildSite(FItemType it, out int count)
	{
		count = 0;
		if (it == null)
		{
			return null;
		}
		if (it.IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadCitadel) || it.IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadFortress) || it.IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadBladedSpire) || it.IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadCatapultTower))
		{
			return FindUpgradeSite(it, out count);
		}
		if (it.IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadCastle) || it.IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadSpire))
		{
			return FindCastleSite(it, out count);
		}
		mTempBuildSiteSquads.Clear();
		for (int i = 0; i < mSquads.Count; i++)
		{
			FSquad squad = mSquads[i];
			// Skips dead or dying squads, squads that are not build sites, sites busy training and
			// sites that still have guardians.
			if (!squad.Alive || squad.Dying || !squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadBuildSite) || squad.AI.IsTraining || (squad.Guardians != null && squad.Guardians.Count > 0))
			{
				continue;
			}
			// A site tied to a control point needs that point to belong to this player and not be
			// of the construction control point type. If the site names a control point item type,
			// the point must also be of that type.
			if (squad.ControlPoint != null)
			{
				if (squad.ControlPoint.Player != this)
				{
					continue;
				}
				if (squad.ControlPoint.IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadControlPointConstruction))
				{
					continue;
				}
				if (FUtil.Valid(squad.ControlPointItemType) && !squad.ControlPoint.IsType(squad.ControlPointItemType))
				{
					continue;
				}
			}
			mTempBuildSiteEnemySquads.Clear();
			// Any enemy squad within 20 units of the site excludes it.
			FApp.World.GetEnemySquadsInArea(mTempBuildSiteEnemySquads, squad.Position, 20f, this, true);
			if (mTempBuildSiteEnemySquads.Count <= 0)
			{
				mTempBuildSiteSquads.Add(squad);
			}
		}
		count = mTempBuildSiteSquads.Count;
		if (mTempBuildSiteSquads.Count > 0)
		{
			int index = FRandom.Generic.RangeIntExclusive(0, mTempBuildSiteSquads.Count);
			return mTempBuildSiteSquads[index];
		}
		return null;
	}

	protected FSquad FindCastleSite(FItemType it, out int count)
	{
		count = 0;
		if (it == null)
		{
			return null;
		}
		mTempBuildSiteSquads.Clear();
		mTempControlPoints.Clear();
		// Castles and spires go on map control points, and any living point without guardians that
		// this player can control is a candidate.
		FApp.World.GetMapSquads("SquadControlPoint", mTempControlPoints);
		for (int i = 0; i < mTempControlPoints.Count; i++)
		{
			FSquad controlPoint = mTempControlPoints[i];
			if (controlPoint.Alive && !controlPoint.Dying && (controlPoint.Guardians == null || controlPoint.Guardians.Count <= 0) && controlPoint.IsControlPointControllable(this, true))
			{
				mTempBuildSiteSquads.Add(controlPoint);
			}
		}
		count = mTempBuildSiteSquads.Count;
		if (mTempBuildSiteSquads.Count > 0)
		{
			int index = FRandom.Generic.RangeIntExclusive(0, mTempBuildSiteSquads.Count);
			return mTempBuildSiteSquads[index];
		}
		return null;
	}

	protected FSquad FindUpgradeSite(FItemType it, out int count)
	{
		count = 0;
		if (it == null)
		{
			return null;
		}
		// Maps each upgrade to the squad type it is built on: Citadel on Castle, Fortress on
		// Citadel, BladedSpire on Spire, CatapultTower on Tower. Any other type returns null.
		string squadType = string.Empty;
		if (it.IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadCitadel))
		{
			squadType = "SquadCastle";
		}
		else if (it.IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadFortress))
		{
			squadType = "SquadCitadel";
		}
		else if (it.IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadBladedSpire))
		{
			squadType = "SquadSpire";
		}
		else
		{
			if (!it.IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadCatapultTower))
			{
				return null;
			}
			squadType = "SquadTower";
		}
		mTempBuildSiteSquads.Clear();
		for (int i = 0; i < mSquads.Count; i++)
		{
			FSquad squad = mSquads[i];
			if (squad.Alive && !squad.Dying && squad.IsType(squadType))
			{
				mTempBuildSiteSquads.Add(squad);
			}
		}
		count = mTempBuildSiteSquads.Count;
		if (mTempBuildSiteSquads.Count > 0)
		{
			int index = FRandom.Generic.RangeIntExclusive(0, mTempBuildSiteSquads.Count);
			return mTempBuildSiteSquads[index];
		}
		return null;
	}

	public void UpdateResearch()
	{
		if (mCurrentWave == null || mCurrentWave.ResearchLootTable == null || !AllowBuild)
		{
			return;
		}
		mTempResearches.Clear();
		FLootContext context = new FLootContext
		{
			Player = this,
			Triggers = mCurrentWave.Triggers
		};
		// Research entries are rolled with the world's random generator, and only the first result
		// is tried.
		mCurrentWave.ResearchLootTable.Evaluate(context, mTempResearches, FApp.World.Random);
		if (mTempResearches.Count > 0)
		{
			string reason;
			FResearch research = GetResearch(mTempResearches[0]);
			if (research != null && CanResearch(research, null, null, false, out reason))
			{
				FSquad site = FindResearchSite(research);
				if (site != null)
				{
					site.AI.DoResearch(research);
				}
			}
		}
	}

	/// <summary>
	/// Unlike the build searches, this returns the first eligible squad in list order rather than a
	/// random one.
	/// </summary>
	protected FSquad FindResearchSite(FResearch r)
	{
		if (r == null)
		{
			return null;
		}
		for (int i = 0; i < mSquads.Count; i++)
		{
			FSquad squad = mSquads[i];
			if (squad.Alive && !squad.Dying && squad.Type.HasResearch(r) && !squad.AI.IsTraining)
			{
				return squad;
			}
		}
		return null;
	}

	/// <summary>
	/// Assigns villagers to resources in three passes. First, those already collecting a resource
	/// that still has allocation keep their job. Next, the rest go to the best target that still
	/// has allocation. Last, any left go to the best target whatever the allocation. The danger
	/// squads must be gathered first, because CalculateDanger reads them inside
	/// CalculateAvailableResources and CalculateGatherTargets.
	/// </summary>
	public void UpdateGather()
	{
		if (mCurrentWave == null)
		{
			return;
		}
		mTempDangerSquads.Clear();
		FApp.World.GetMapSquads("DangerSquad", mTempDangerSquads);
		CalculateAvailableResources();
		mGatherAllocation.Clear();
		for (int i = 0; i < mCurrentWave.GatherAllocation.NumberResources; i++)
		{
			// Allocations are floored, so for example 2.7 gives 2 villagers for that resource.
			int allocation = Mathf.FloorToInt(mCurrentWave.GatherAllocation.GetAmount(i));
			mGatherAllocation.Add(allocation);
		}
		FindGatherersToTask();
		if (mGatherersToTask.Count <= 0)
		{
			return;
		}
		mEliminationFarmBuildings.Clear();
		for (int j = 0; j < mGatherersToTask.Count; j++)
		{
			FSquad gatherer = mGatherersToTask[j];
			if (!gatherer.AI.IsCollecting)
			{
				continue;
			}
			int collectingResourceID = gatherer.AI.GetCollectingResourceID();
			// A villager collecting nothing, or collecting a resource with no allocation left,
			// stays in the list to be retasked. For example, with a food allocation of 2, the
			// first two food collectors keep their jobs and a third is retasked.
			if (collectingResourceID < 0 || mGatherAllocation[collectingResourceID] <= 0)
			{
				continue;
			}
			FItemType collectingItemType = gatherer.AI.GetCollectingItemType();
			// A collector working a source that is neither a farm nor a cache stays in the list
			// for retasking if a farm for the same resource has room. That farm is then reserved
			// so the next such collector looks for a different one.
			if (collectingItemType != null && !collectingItemType.IsType(FApp.ItemTypeManager.AbstractTypeIDs.FarmBuilding) && !collectingItemType.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Cache))
			{
				FSquad farm = FindAvailableFarm(collectingResourceID, mEliminationFarmBuildings);
				if (farm != null)
				{
					mEliminationFarmBuildings.Add(farm);
					continue;
				}
			}
			// The collector keeps its current job: it takes one unit of the allocation and leaves
			// the list. The index steps back so the next item is not skipped.
			mGatherAllocation[collectingResourceID]--;
			mGatherersToTask.RemoveAt(j);
			j--;
		}
		mEliminationFarmBuildings.Clear();
		if (mGatherersToTask.Count <= 0)
		{
			return;
		}
		for (int k = 0; k < mGatherersToTask.Count; k++)
		{
			FSquad gatherer = mGatherersToTask[k];
			CalculateGatherTargets(gatherer, mGatherAllocation);
			if (mGatherTargets.Count <= 0)
			{
				continue;
			}
			FResourceSite targetSite = mGatherTargets[0].TargetSite;
			// A villager already targeting a squad inside the chosen site is not commanded again.
			// A failed command leaves it in the list for the next pass.
			if (!targetSite.ContainsSquad(gatherer.AI.GetTargetSquad()))
			{
				mTempCommandSquads.Clear();
				mTempCommandSquads.Add(gatherer);
				if (!FApp.World.CommandSquads(mTempCommandSquads, targetSite.ExampleSquad, true, string.Empty))
				{
					continue;
				}
			}
			if (targetSite.ResourceID >= 0)
			{
				mGatherAllocation[targetSite.ResourceID]--;
			}
			mGatherersToTask.RemoveAt(k);
			k--;
		}
		for (int l = 0; l < mGatherersToTask.Count; l++)
		{
			FSquad gatherer = mGatherersToTask[l];
			// Passing null drops the allocation filter, so remaining villagers still get work. The
			// allocation is still decremented here, even below zero.
			CalculateGatherTargets(gatherer, null);
			if (mGatherTargets.Count <= 0)
			{
				continue;
			}
			FResourceSite targetSite = mGatherTargets[0].TargetSite;
			if (!targetSite.ContainsSquad(gatherer.AI.GetTargetSquad()))
			{
				mTempCommandSquads.Clear();
				mTempCommandSquads.Add(gatherer);
				if (!FApp.World.CommandSquads(mTempCommandSquads, targetSite.ExampleSquad, true, string.Empty))
				{
					continue;
				}
			}
			if (targetSite.ResourceID >= 0)
			{
				mGatherAllocation[targetSite.ResourceID]--;
			}
			mGatherersToTask.RemoveAt(l);
			l--;
		}
	}

	public void OfferResign()
	{
		FApp.SoundManager.PlaySoundSet("UIMenuUp");
		FApp.HUD.OpenYesNoDialog(FLoc.GetString("ResignOfferTitle"), FLoc.GetString("ResignOfferDetails"), FLoc.GetString("YesButton"), delegate
		{
			ConfirmResign(-1);
		}, FLoc.GetString("NoButton"), null, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Top, FPageOkDialog.AndroidBackButtonType.Button1, null, true);
	}

	protected void ConfirmResign(int foo)
	{
		// The resign confirmation starts the world's finish sequence in the Win state.
		FApp.World.StartFinishSequence(FWorld.OverStates.Win);
	}

	protected FSquad FindAvailableFarm(int resourceID, List<FSquad> invalidBuildings)
	{
		for (int i = 0; i < mSquads.Count; i++)
		{
			FSquad squad = mSquads[i];
			// A farm qualifies if it is alive, collects the given resource, is not in
			// invalidBuildings and has fewer current workers than its type's limit. The first one
			// found is returned.
			if (!squad.Alive || squad.Dying || !squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.FarmBuilding) || invalidBuildings.Contains(squad) || squad.GetCollectionResourceID() != resourceID)
			{
				continue;
			}
			int numberCollectionWorkers = squad.GetNumberCollectionWorkers(null);
			if (numberCollectionWorkers < squad.Type.WorkerLimit)
			{
				return squad;
			}
		}
		return null;
	}

	public void FindGatherersToTask()
	{
		mGatherersToTask.Clear();
		for (int i = 0; i < mSquads.Count; i++)
		{
			FSquad squad = mSquads[i];
			if (squad.Alive && !squad.Dying && squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.VillagerSquad))
			{
				mGatherersToTask.Add(squad);
			}
		}
	}

	/// <summary>
	/// Fills mGatherTargets for one villager. It keeps active sites that the wave gives a priority,
	/// that lie within CartMaxDistance of the nearest castle when that limit is positive, and whose
	/// danger is within CartMaximumDanger. With an allocation, non-random sites of fully allocated
	/// resources are skipped too. The sorted list puts the chosen target first.
	/// </summary>
	protected void CalculateGatherTargets(FSquad gatherer, List<int> gatherAllocation)
	{
		mGatherTargets.Clear();
		if (mCurrentWave == null)
		{
			return;
		}
		float minDistance = 0f;
		float maxDistance = 0f;
		for (int i = 0; i < FApp.World.ResourceSites.Count; i++)
		{
			FResourceSite site = FApp.World.ResourceSites[i];
			if (!site.Active || (!site.RandomResource && gatherAllocation != null && site.ResourceID >= 0 && gatherAllocation[site.ResourceID] <= 0))
			{
				continue;
			}
			float gatherPriority = mCurrentWave.GetGatherPriority(site.ExampleSquad);
			if (!(gatherPriority < FUtil.Epsilon))
			{
				float distance = -1f;
				FSquad castle = FindClosestSquad(site.ExampleSquad, mCastleSquads);
				if (castle != null)
				{
					distance = castle.DistanceToPoint(site.Position);
					if (mCurrentWave.CartMaxDistance > 0f && distance > mCurrentWave.CartMaxDistance)
					{
						continue;
					}
				}
				else
				{
					// With no castle the distance is 0 and the range check is skipped.
					distance = 0f;
				}
				int danger = CalculateDanger(site.ExampleSquad, mCurrentWave.CartDangerDistance);
				if (danger <= mCurrentWave.CartMaximumDanger)
				{
					mGatherTargets.Add(new FGatherTarget(this, gatherPriority, site, distance));
					// The first kept target sets both ends of the distance range, and later ones
					// widen it. The min and max are passed to CalculatePriority for every target.
					if (mGatherTargets.Count <= 1)
					{
						minDistance = distance;
						maxDistance = distance;
					}
					else
					{
						if (distance < minDistance)
						{
							minDistance = distance;
						}
						if (distance > maxDistance)
						{
							maxDistance = distance;
						}
					}
				}
			}
		}
		for (int j = 0; j < mGatherTargets.Count; j++)
		{
			mGatherTargets[j].CalculatePriority(gatherer, minDistance, maxDistance);
			// Targets whose computed priority falls below Epsilon are removed before sorting, so
			// element 0 is only taken when some target is still left.
			if (mGatherTargets[j].Priority < FUtil.Epsilon)
			{
				mGatherTargets.RemoveAt(j);
				j--;
			}
		}
		mGatherTargets.Sort();
	}

	/// <summary>
	/// Counts non-allied danger squads, other than squad itself, within dangerDistance, inclusive.
	/// It reads mTempDangerSquads as last filled by UpdateGather.
	/// </summary>
	public int CalculateDanger(FSquad squad, float dangerDistance)
	{
		int danger = 0;
		for (int i = 0; i < mTempDangerSquads.Count; i++)
		{
			FSquad dangerSquad = mTempDangerSquads[i];
			if (dangerSquad != null && squad != dangerSquad && !IsAlly(dangerSquad.Player.ID))
			{
				float distance = squad.DistanceToSquad(dangerSquad);
				if (!(distance > dangerDistance))
				{
					danger++;
				}
			}
		}
		return danger;
	}

	public override float GetAvailableResourceAmount(string name)
	{
		return mAvailableResources.GetAmount(name);
	}

	public override float GetAvailableResourceAmount(int id)
	{
		return mAvailableResources.GetAmount(id);
	}

	/// <summary>
	/// Uses the same filters as CalculateGatherTargets, except that a site with no castle is kept
	/// and no allocation applies. The bucket is cleared and then sums each kept site's remaining
	/// resource amount by resource ID.
	/// </summary>
	protected void CalculateAvailableResources()
	{
		if (mCurrentWave == null)
		{
			return;
		}
		mAvailableResources.ClearAmounts();
		for (int i = 0; i < FApp.World.ResourceSites.Count; i++)
		{
			FResourceSite site = FApp.World.ResourceSites[i];
			if (site.Active && site.ResourceID >= 0)
			{
				float gatherPriority = mCurrentWave.GetGatherPriority(site.ExampleSquad);
				if (!(gatherPriority < FUtil.Epsilon))
				{
					FSquad castleSquad = FindClosestSquad(site.ExampleSquad, mCastleSquads);
					if (castleSquad != null)
					{
						float distance = castleSquad.DistanceToPoint(site.Position);
						if (mCurrentWave.CartMaxDistance > 0f && distance > mCurrentWave.CartMaxDistance)
						{
							continue;
						}
					}
					int danger = CalculateDanger(site.ExampleSquad, mCurrentWave.CartDangerDistance);
					if (danger <= mCurrentWave.CartMaximumDanger)
					{
						mAvailableResources.AdjustAmount(site.ResourceID, site.GetResourceAmount());
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns the nearest squad in the list, or null when the list is empty; on a tie the earlier
	/// squad wins because the comparison is strict.
	/// </summary>
	public FSquad FindClosestSquad(FSquad refSquad, List<FSquad> squads)
	{
		if (refSquad == null || squads == null)
		{
			return null;
		}
		float closestDistance = -1f;
		FSquad result = null;
		for (int i = 0; i < squads.Count; i++)
		{
			float distance = refSquad.DistanceToSquad(squads[i]);
			if (result == null || distance < closestDistance)
			{
				closestDistance = distance;
				result = squads[i];
			}
		}
		return result;
	}

	public FSquad FindClosestSquad(FSquad refSquad, List<FSquad> squads, int itemType)
	{
		if (refSquad == null || squads == null)
		{
			return null;
		}
		float closestDistance = -1f;
		FSquad result = null;
		for (int i = 0; i < squads.Count; i++)
		{
			if (squads[i].IsType(itemType))
			{
				float distance = refSquad.DistanceToSquad(squads[i]);
				if (result == null || distance < closestDistance)
				{
					closestDistance = distance;
					result = squads[i];
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Counts the live armies that were copied from this proto army.
	/// </summary>
	public int GetInstanceCount(FAIArmy protoArmy)
	{
		int count = 0;
		for (int i = 0; i < mArmies.Count; i++)
		{
			if (mArmies[i].ProtoArmy == protoArmy)
			{
				count++;
			}
		}
		return count;
	}

	public override void ActivateProtoArmy(string ArmyName, bool activate)
	{
		if (!FUtil.Valid(ArmyName) || mCurrentWave == null)
		{
			return;
		}
		FAIArmy protoArmy = mCurrentWave.GetProtoArmy(ArmyName);
		if (protoArmy != null)
		{
			// Activating a proto army also builds armies for heroes that lack one; deactivating it
			// leaves existing copies alone.
			protoArmy.Activate(activate);
			if (activate)
			{
				FindArmiesForHeroes();
			}
		}
	}

	public override void ResetArmies()
	{
		mArmies.Clear();
		FindArmiesForHeroes();
	}

	/// <summary>
	/// An unknown wave name changes nothing. Otherwise the old wave is deactivated, its armies are
	/// dropped, and the new wave is activated and given armies for the heroes. Setting the current
	/// wave again restarts its armies this way.
	/// </summary>
	public override void SetWave(string waveName)
	{
		if (!FUtil.Valid(waveName))
		{
			return;
		}
		FAIWave wave = GetWave(waveName);
		if (wave != null)
		{
			if (mCurrentWave != null)
			{
				mCurrentWave.Activate(false);
			}
			for (int i = 0; i < mArmies.Count; i++)
			{
				if (mArmies[i].Wave == mCurrentWave)
				{
					mArmies.RemoveAt(i);
					i--;
				}
			}
			mCurrentWave = wave;
			if (mCurrentWave != null)
			{
				mCurrentWave.Activate(true);
				FindArmiesForHeroes();
			}
		}
	}

	/// <summary>
	/// Builds a debug string with the wave's timers and each active army's hero and behaviours;
	/// inactive armies are left out.
	/// </summary>
	public override string GetStatusText()
	{
		string status = base.GetStatusText();
		if (mCurrentWave != null)
		{
			status = status + "\nCurrentWave=" + mCurrentWave.Name + ", Attack (" + AllowAttack + "), Train (" + AllowTrain + "): " + string.Format("{0:0.00}", mCurrentWave.TrainTimer) + "/" + string.Format("{0:0.00}", mCurrentWave.TrainFrequency) + ", Build (" + AllowBuild + ": " + string.Format("{0:0.00}", mCurrentWave.BuildTimer) + "/" + string.Format("{0:0.00}", mCurrentWave.BuildFrequency) + ", Cart: " + string.Format("{0:0.00}", mCurrentWave.CartTimer) + "/" + string.Format("{0:0.00}", mCurrentWave.CartFrequency);
		}
		else
		{
			status += "\nNo CurrentWave.";
		}
		bool anyActive = false;
		for (int i = 0; i < mArmies.Count; i++)
		{
			if (!mArmies[i].Active)
			{
				continue;
			}
			anyActive = true;
			if (mArmies[i].Hero == null)
			{
				status = status + "\nArmy: " + mArmies[i].Name + ", NO HERO.";
				continue;
			}
			if (mArmies[i].ProtoArmy == null)
			{
				status = status + "\nArmy: " + mArmies[i].Name + ", No Proto";
			}
			else
			{
				status = status + "\nArmy: " + mArmies[i].Name + ", Proto=" + mArmies[i].ProtoArmy.Name;
			}
			status = status + "\nHero=" + mArmies[i].Hero.LogName + ", Size=" + mArmies[i].Hero.GetNumberUnitsAndTrains() + ", Full=" + mArmies[i].Hero.IsFull();
			status = status + "\n " + mArmies[i].Behaviors.Count + " Behaviors:";
			for (int j = 0; j < mArmies[i].Behaviors.Count; j++)
			{
				FAIArmyBehavior behavior = mArmies[i].Behaviors[j];
				status = status + "\nType=" + behavior.Type + ", Timer=" + string.Format("{0:0.00}", behavior.Timer) + "/" + string.Format("{0:0.00}", behavior.Frequency) + ", MinSize=" + behavior.MinimumSize + ", MaxSize=" + behavior.MaximumSize + ", ExecCount=" + behavior.ExecutionCount + ", ExecLimit=" + behavior.ExecutionLimit;
			}
		}
		if (!anyActive)
		{
			status += "\nNo active Armies.";
		}
		return status;
	}

	/// <summary>
	/// Rolls XP for each equipped non-consumable card from the level's win data and stores it in
	/// mCardLevels. Players with required cards keep the XP that ChooseCards gave them.
	/// </summary>
	public override void ResetCardLevels(FCampaignLevel level, bool maintainPreviousLevel = false)
	{
		if (mRequiredCards.Count > 0)
		{
			return;
		}
		// A copy is taken before clearing because mCardLevels is cleared and refilled below, and
		// maintainPreviousLevel compares against the old values.
		Dictionary<string, int> previousLevels = new Dictionary<string, int>(mCardLevels);
		mCardLevels.Clear();
		if (level == null || !FUtil.Valid(level.AlternateKey))
		{
			return;
		}
		FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(level.AlternateKey);
		if (levelInfo == null)
		{
			return;
		}
		FWinLevelData winData = level.GetWinLevelData(levelInfo.Wins);
		FWorld.MapSubtype mapType = FWorld.MapSubtype.None;
		if (FApp.World != null)
		{
			mapType = FApp.World.MapType;
		}
		// On the FVP map type the level's dedicated win data replaces the data looked up from the
		// win count.
		if (mapType == FWorld.MapSubtype.FVP)
		{
			winData = level.mFVPWinLevelData;
		}
		if (winData == null)
		{
			return;
		}
		int totalLevels = 1;
		int averageLevel = 1;
		int levelSpread = 2;
		if (winData.RelativeToPlayer)
		{
			FCiv civ = null;
			int slots = FApp.PlayerData.NumCardSlotsUnlocked;
			int playerLevelForCards = FApp.PlayerData.GetPlayerLevelForCards(civ, slots);
			// Relative to the player, the total is the player's card level plus CardLevel per
			// unlocked slot, and the average is that total divided by the slots, rounded up.
			totalLevels = playerLevelForCards + winData.CardLevel * slots;
			averageLevel = Mathf.CeilToInt((float)totalLevels / slots);
		}
		else
		{
			// For example, CardLevel 3 with 4 unlocked slots gives a total of 12 and an average of
			// 3. With a spread of 2, each card then draws a level between 1 and min(5, its
			// NumLevels).
			totalLevels = winData.CardLevel * FApp.PlayerData.NumCardSlotsUnlocked;
			averageLevel = winData.CardLevel;
		}
		foreach (KeyValuePair<int, FCard> equippedCard in mEquippedCards)
		{
			if (equippedCard.Value == null || equippedCard.Value.Consumable)
			{
				continue;
			}
			int cardLevel = 1;
			// When the total is 1 or less, the card gets level 1. The total drops by each card's
			// level, so once it is used up, later cards fall to level 1.
			if (totalLevels > 1)
			{
				int maxLevel = Mathf.Min(averageLevel + levelSpread, equippedCard.Value.NumLevels);
				int minLevel = Mathf.Max(averageLevel - levelSpread, 1);
				minLevel = Mathf.Min(minLevel, maxLevel);
				cardLevel = FRandom.Generic.RangeInt(minLevel, maxLevel);
			}
			int xp = equippedCard.Value.GetXPForLevel(cardLevel);
			if (maintainPreviousLevel)
			{
				int previousXP;
				if (!previousLevels.TryGetValue(equippedCard.Value.Name, out previousXP))
				{
					previousXP = -1;
				}
				// With maintainPreviousLevel, a card never drops below its earlier XP; that XP is
				// kept and its level is read back from it.
				if (previousXP >= 0 && xp < previousXP)
				{
					cardLevel = equippedCard.Value.GetLevelForXP(previousXP);
					xp = previousXP;
				}
			}
			SetCardXP(equippedCard.Value.Name, xp);
			totalLevels -= cardLevel;
		}
	}

	public override void SetAndApplyEquippedCards(FPlayerParams playerParams)
	{
		// Card levels from the params replace the stored ones before the base applies the cards.
		if (playerParams != null && playerParams.CardLevels != null)
		{
			mCardLevels = playerParams.CardLevels;
		}
		base.SetAndApplyEquippedCards(playerParams);
	}

	public override void EquipAndApplyBattlegroundCards(List<FBattlegroundPlacement> bgcards)
	{
		base.EquipAndApplyBattlegroundCards(bgcards);
		for (int i = 0; i < bgcards.Count; i++)
		{
			FBattlegroundPlacement placement = bgcards[i];
			if (FUtil.Valid(placement.HeroName))
			{
				// A placement's XP is stored under its hero name, overwriting any earlier value.
				mCardLevels[placement.HeroName] = placement.XP;
			}
		}
	}

	public override void ApplyEquippedCards()
	{
		base.ApplyEquippedCards();
	}

	/// <summary>
	/// Picks the equipped cards. If required cards exist they are equipped in order, up to
	/// mCardSlotsAvailable when that is positive; a missing card uses no slot. Otherwise cards come
	/// from the loot table, topped up with random civ cards, and are dealt into slots before levels
	/// are rolled and slots past the limit are emptied.
	/// </summary>
	public override void ChooseCards(FCampaignLevel level, bool apply = true, FRandom random = null)
	{
		base.ChooseCards(level);
		mEquippedCards.Clear();
		if (mCardSlotsAvailable == 0)
		{
			return;
		}
		if (mRequiredCards.Count > 0)
		{
			int slot = 0;
			for (int i = 0; i < mRequiredCards.Count; i++)
			{
				FCard card = FApp.CardManager.GetCard(mRequiredCards[i].Name);
				if (card != null)
				{
					mEquippedCards[slot] = card;
					slot++;
					int xPForLevel = card.GetXPForLevel(mRequiredCards[i].Level);
					SetCardXP(mRequiredCards[i].Name, xPForLevel);
				}
				if (mCardSlotsAvailable > 0 && mCardSlotsAvailable <= slot)
				{
					break;
				}
			}
			if (apply)
			{
				ApplyEquippedCards();
			}
			return;
		}
		List<FCard> cards = null;
		cards = ((mCardLootTable == null) ? new List<FCard>() : FApp.CardManager.RollCards(this, FApp.PlayerData, mCardLootTable, random));
		int maxAttempts = 20;
		int cardLimit = Math.Min(PopCap, FApp.PlayerData.NumCardSlotsUnlocked);
		// For example, with a limit of 4 and 1 rolled card, 3 more are wanted. Each gets up to 20
		// draws to find a card not already chosen, and a slot whose draws all repeat is left
		// unfilled.
		int missingCount = cardLimit - cards.Count;
		if (missingCount < 0)
		{
			missingCount = 0;
		}
		for (int j = 0; j < missingCount; j++)
		{
			for (int k = 0; k < maxAttempts; k++)
			{
				FCard randomCard = FApp.CardManager.GetRandomCard(Civ);
				if (randomCard != null && !cards.Contains(randomCard))
				{
					cards.Add(randomCard);
					break;
				}
			}
		}
		int remaining = cards.Count;
		if (remaining > 0)
		{
			for (int l = 0; l < FPlayer.cDefaultNumCards; l++)
			{
				int index = 0;
				// With shuffling on, each slot takes a random remaining card; otherwise cards keep
				// their rolled order. At most cDefaultNumCards slots are filled.
				if (remaining > 1 && mShuffleCards)
				{
					index = FRandom.Generic.RangeIntExclusive(0, remaining);
				}
				mEquippedCards[l] = cards[index];
				cards.RemoveAt(index);
				remaining--;
				if (remaining < 0 || cards.Count <= 0)
				{
					break;
				}
			}
		}
		ResetCardLevels(level);
		// Slots from the limit up to the dictionary's count are set to null rather than removed.
		// For example, with 5 cards and a limit of 3, slots 3 and 4 end up null. Levels were
		// already rolled for them above.
		if (mCardSlotsAvailable >= 0)
		{
			for (int m = mCardSlotsAvailable; m < mEquippedCards.Count; m++)
			{
				FCard card;
				if (mEquippedCards.TryGetValue(m, out card) && card != null)
				{
					mEquippedCards[m] = null;
				}
			}
		}
		if (apply)
		{
			ApplyEquippedCards();
		}
	}

	public override void NotifyDamageTaken(FSquad squad, FSquad attackingSquad, bool squadIsResponding)
	{
		if (squad == null || attackingSquad == null)
		{
			return;
		}
		// The first damage to any building sets the flag, and nothing here clears it again.
		if (!mEnemyHasAttacked && squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building))
		{
			mEnemyHasAttacked = true;
		}
		if (mCurrentWave != null && !mCurrentWave.AllowAttack)
		{
			return;
		}
		// A squad that is already responding, or a military squad that is busy or moving, gets no
		// help. Nor does one whose attacker is already the target of an army. Otherwise the
		// nearest idle army that may respond is sent at the attacker.
		if (!squadIsResponding && (!squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.MilitarySquad) || (!squad.AI.IsWorking && !squad.AI.IsMoving)) && GetArmyWithTargetSquad(attackingSquad) == null)
		{
			FAIArmy army = FindClosestIdleArmy(attackingSquad);
			if (army != null)
			{
				army.ForceAttack(attackingSquad);
			}
		}
	}

	public override bool EquipCard(FCard card, int slot, int xp = -1)
	{
		if (base.EquipCard(card, slot, xp))
		{
			// XP is recorded only when the base accepted the card and a non-negative xp was given.
			if (xp >= 0)
			{
				SetCardXP(card.Name, xp);
			}
			return true;
		}
		return false;
	}

	protected void SetCardXP(string cardName, int val)
	{
		mCardLevels[cardName] = val;
	}

	public override int GetCardXP(string cardName)
	{
		// Cards with no stored XP report 1.
		int value = 1;
		if (!mCardLevels.TryGetValue(cardName, out value))
		{
			return 1;
		}
		return value;
	}

	public override int GetCardCost(string cardName)
	{
		int result = 1;
		FCard card = FApp.CardManager.GetCard(cardName);
		if (card != null)
		{
			// The cost is derived from the card's stored XP; an unknown card name costs 1.
			result = card.GetCostForXP(GetCardXP(cardName));
		}
		return result;
	}

	/// <summary>
	/// Sums equipped card levels, counting a required card at its configured Level and only its
	/// first matching entry. fromRequired becomes true if any equipped card matched a required one.
	/// </summary>
	public override int GetSumEquippedCardLevels(out bool fromRequired)
	{
		int sum = 0;
		fromRequired = false;
		if (mEquippedCards == null)
		{
			return sum;
		}
		for (int i = 0; i < mEquippedCards.Count; i++)
		{
			if (mEquippedCards[i] == null)
			{
				continue;
			}
			bool found = false;
			if (mRequiredCards != null)
			{
				for (int j = 0; j < mRequiredCards.Count; j++)
				{
					if (!found && mRequiredCards[j] != null && mRequiredCards[j].Name == mEquippedCards[i].Name)
					{
						sum += mRequiredCards[j].Level;
						found = true;
						fromRequired = true;
					}
				}
			}
			if (!found)
			{
				sum += mEquippedCards[i].GetLevel(this);
			}
		}
		return sum;
	}

	/// <summary>
	/// Only armies that exist at the time of the call are changed.
	/// </summary>
	public override void SetAllowAttackResponse(bool v)
	{
		for (int i = 0; i < mArmies.Count; i++)
		{
			mArmies[i].CanRespondToAttacks = v;
		}
	}
}
