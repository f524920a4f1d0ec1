/*
 * Keeps a client-side cache of the player's attack reports, PvP opponent slots and level
 * occupiers, and turns player actions into server commands whose OnExecute handlers call the
 * caller's callback. The cache is filled from a full PlayerContext in OnContextReceived through
 * LoadFrom, and OnDeltaReceived patches in replacement opponents. Getters turn the cached server
 * records into FAttackReport and FCandidateOpponent objects. Most command methods register a
 * handler before Client.Call, and that handler restarts the game as out of sync when validity is
 * not Success. Some methods edit FApp.PlayerData before the call, and two of them skip the server
 * entirely when FServer.EnableServer is false.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Valleza.Shared.Data;
using Valleza.Server.Data;
using Valleza.Analytics.Events;

namespace Valleza.Server.Controllers
{
     /// <summary>
     /// Every public action builds its command, attaches a handler and then calls Client.Call, so a
     /// handler is always in place before the command is sent.
     /// </summary>
     public class FPlayerController : FServerControllerBase
     {
          #region Private Variables
          /// <summary>
          /// Unread attack reports, taken from Player.NewAttacks by reference in LoadFrom; null and
          /// empty both mean there is nothing new.
          /// </summary>
          protected List<Player.NamedFVPAttack> mNewAttacks;
          /// <summary>
          /// Attack reports already seen; ClearNewAttacks appends to this list, or adopts the
          /// new-attacks list when this one is null.
          /// </summary>
          protected List<Player.NamedFVPAttack> mRecentAttacks;
          /// <summary>
          /// Opponents indexed by slot number. SetOpponent can pad this list with null entries, so
          /// any element may be null.
          /// </summary>
          protected List<HumanOpponent> mOpponents;
          /// <summary>
          /// Occupying opponents keyed by level name, rebuilt from scratch on each LoadFrom;
          /// PayRansom removes a level's entry once the ransom succeeds.
          /// </summary>
          protected Dictionary<string, HumanOpponent> mOccupiers;
          #endregion

          #region Constructors
          public FPlayerController(VallezaClient client) : base(client)
          {
          }
          #endregion

          #region Callable Methods
          /// <summary>
          /// Does nothing, so cached attacks, opponents and occupiers stay as they are until the
          /// next LoadFrom or delta replaces them.
          /// </summary>
          public override void Reset()
          {
          }
          #endregion

          #region IServerDataListener
          /// <summary>
          /// False both when the list was never loaded and when it is empty.
          /// </summary>
          public bool HaveNewAttacks
          {
               get
               {
                    return mNewAttacks != null && mNewAttacks.Count > 0;
               }
          }

          public bool HaveRecentAttacks
          {
               get
               {
                    return mRecentAttacks != null && mRecentAttacks.Count > 0;
               }
          }

          /// <summary>
          /// Builds a new report list on every read, so callers get a fresh list that is never
          /// null, and reports that CreateFromAttack rejects are dropped.
          /// </summary>
          public List<FAttackReport> NewAttacks
          {
               get
               {
                    return BuildAttackList(mNewAttacks);
               }
          }

          public List<FAttackReport> RecentAttacks
          {
               get
               {
                    return BuildAttackList(mRecentAttacks);
               }
          }

          /// <summary>
          /// Moves new attacks into the recent list. If recent is null, it takes the same list
          /// instance; for example, 3 recent and 2 new gives 5 recent and null new. Clearing the
          /// field afterwards keeps the list it was given from being appended a second time.
          /// </summary>
          public void ClearNewAttacks()
          {
               if(mRecentAttacks == null)
               {
                    mRecentAttacks = mNewAttacks;
               }
               else if(mNewAttacks != null)
               {
                    mRecentAttacks.AddRange(mNewAttacks);
               }
               mNewAttacks = null;
          }

          /// <summary>
          /// Returns null when no opponents are loaded or the slot is at or past the end of the
          /// list; otherwise it wraps the stored record with FCandidateOpponent.Create.
          /// </summary>
          public FCandidateOpponent GetOpponent(int slot)
          {
               FCandidateOpponent method = null;
               if (mOpponents != null && mOpponents.Count > slot)
               {
                    method = FCandidateOpponent.Create(mOpponents[slot]);
               }
               return method;
          }

          public int GetOpponentCount()
          {
               if (mOpponents != null)
               {
                    return mOpponents.Count;
               }
               return 0;
          }

          /// <summary>
          /// Returns the stored server record itself, unwrapped; this can be a null padding entry
          /// left by SetOpponent.
          /// </summary>
          public HumanOpponent GetServerOpponent(int slot)
          {
               HumanOpponent method = null;
               if (mOpponents != null && mOpponents.Count > slot)
               {
                    method = mOpponents[slot];
               }
               return method;
          }

          /// <summary>
          /// Asks the server for a new opponent in the given slot. The callback reports true only
          /// when the command succeeded and its delta carries a replacement for that very slot; a
          /// failure passes false and does not restart the game.
          /// </summary>
          public void ReplaceOpponent(int slot, Action<bool> callback)
          {
               NewOpponentCommand command = new NewOpponentCommand
               {
                   Slot = slot
               };
               command.OnExecute((CommandResult commandResult, Validity validity) =>
               {
                    bool replaced = commandResult.WasSuccessful && commandResult.Delta != null && commandResult.Delta.HasReplacementOpponent(slot);
                    if (callback != null)
                    {
                         callback(replaced);
                    }
               });
               Client.Call(command);
          }

          /// <summary>
          /// Linear search that returns the first slot whose opponent id matches, skipping null
          /// entries, or -1 when there is no match or no list.
          /// </summary>
          public int GetCandidateSlot(string candidateId)
          {
               int slot = -1;
               if (mOpponents != null)
               {
                    for (int i = 0; i < mOpponents.Count; i++)
                    {
                         if (mOpponents[i] != null && mOpponents[i].OpponentId == candidateId)
                         {
                              slot = i;
                              break;
                         }
                    }
               }
               return slot;
          }

          /// <summary>
          /// Scans every occupier value instead of looking up a key, because the dictionary is
          /// keyed by level name, not by opponent id.
          /// </summary>
          public bool CandidateIdIsOccupier(string candidateId)
          {
               if (mOccupiers != null)
               {
                    foreach (KeyValuePair<string, HumanOpponent> occupier in mOccupiers)
                    {
                         if (occupier.Value != null)
                         {
                              if (occupier.Value.OpponentId == candidateId)
                              {
                                   return true;
                              }
                         }
                    }
               }
               return false;
          }

          /// <summary>
          /// Returns null when the level has no entry or no occupiers are loaded.
          /// </summary>
          public FCandidateOpponent GetLevelOccupier(string levelName)
          {
               FCandidateOpponent opponent = null;
               HumanOpponent value;
               if (mOccupiers != null && mOccupiers.TryGetValue(levelName, out value))
               {
                    opponent = FCandidateOpponent.Create(value);
               }
               return opponent;
          }

          /// <summary>
          /// Returns null when the level is not occupied; returns "Random" when the entry exists
          /// but it, or its Player, is null.
          /// </summary>
          public string GetLevelOccupierName(string levelName)
          {
               HumanOpponent value;
               string name = null;
               if (mOccupiers != null && mOccupiers.TryGetValue(levelName, out value))
               {
                    if (value != null && value.Player != null)
                    {
                         name = value.Player.Username;
                    }
                    else
                    {
                         name = "Random";
                    }
               }
               return name;
          }

          /// <summary>
          /// Starts a work order on a building. The callback gets the server's timer converted to
          /// UTC; a non-success validity restarts the game as out of sync.
          /// </summary>
          public void StartBuildingWork(string levelName, string workName, Action<DateTime> callback = null)
          {
               BuildingStartWorkCommand command = new BuildingStartWorkCommand
               {
                   LevelName = levelName,
                   WorkOrderName = workName
               };
               command.OnExecute((CommandResult commandResult, Validity validity) =>
               {
                    if (validity == Validity.Success)
                    {
                         BuildingStartWorkCommandResult result = commandResult as BuildingStartWorkCommandResult;
                         if (callback != null)
                         {
                              // The result is cast with as and used without a null check, so a
                              // success must always come with a BuildingStartWorkCommandResult.
                              callback(result.Timer.ToUniversalTime());
                         }
                    }
                    else
                    {
                         FServer.RestartGame(FServer.ConnectionLostReason.OutOfSync, false);
                    }
               });
               // With the server disabled, the command is never sent and the callback runs at once
               // with the current local UTC time as the timer.
               if (FServer.EnableServer)
               {
                    Client.Call(command);
               }
               else
               {
                    if (callback != null)
                    {
                         callback(FApp.UtcNow);
                    }
               }
          }

          /// <summary>
          /// The callback runs only on success; any other validity restarts the game instead.
          /// </summary>
          public void CollectFromBuilding(string levelName, int gemCost, Action callback = null)
          {
               BuildingCollectCommand command = new BuildingCollectCommand
               {
                   LevelName = levelName,
                   GemCost = gemCost
               };
               command.OnExecute((CommandResult commandResult, Validity validity) =>
               {
                    if (validity == Validity.Success)
                    {
                         if (callback != null)
                         {
                              callback();
                         }
                    }
                    else
                    {
                         FServer.RestartGame(FServer.ConnectionLostReason.OutOfSync, false);
                    }
               });
               Client.Call(command);
          }

		/// <summary>
		/// Sends a guild-create command with a fixed guild name; its handler is empty, so neither
		/// success nor failure has any effect here.
		/// </summary>
		public void TempCreateGuild()
		{
			GuildCreateCommand command = new GuildCreateCommand()
			{
				GuildName = "Tunnel Snakes"
			};

			command.OnExecute((CommandResult returnedCommand, Validity validity) =>
			{
			});

			Client.Call(command);
		}

		/// <summary>
		/// On success, the last tribute collection time is stamped with local UTC time, not a
		/// server value, before the callback runs.
		/// </summary>
		public void CollectTribute(string levelName, Action callback = null)
          {
               TributeCollectCommand command = new TributeCollectCommand
               {
                   LevelName = levelName
               };
               command.OnExecute((CommandResult commandResult, Validity validity) =>
               {
                    if (validity == Validity.Success)
                    {
                         FApp.PlayerData.LastTributeCollectionTime = FApp.UtcNow;
                         if (callback != null)
                         {
                              callback();
                         }
                    }
                    else
                    {
                         FServer.RestartGame(FServer.ConnectionLostReason.OutOfSync, false);
                    }
               });
               Client.Call(command);
          }

          #region Store Purchasing

          /// <summary>
          /// On success, the purchased items are turned into a loot collection and applied to local
          /// player data before the callback gets that same collection.
          /// </summary>
          public void PurchaseStoreItem(StoreItemCategory category, string identifier, int amount, int gemAllowance, Action<FMatchLootCollection> callback = null)
          {
               PurchaseStoreItemCommand command = new PurchaseStoreItemCommand
               {
                   Category = category,
                   ItemIdentifier = identifier,
                   Amount = amount,
                   GemAllowance = gemAllowance
               };
               command.OnExecute((CommandResult commandResult, Validity validity) =>
               {
                    if (validity == Validity.Success)
                    {
                         PurchaseStoreItemCommandResult result = commandResult as PurchaseStoreItemCommandResult;
                         FMatchLootCollection loot = new FMatchLootCollection();
                         loot.FromPassableList(result.PurchasedItems);
                         FApp.PlayerData.ApplyMatchLoot(loot);

                         if (callback != null)
                         {
                              callback(loot);
                         }
                    }
                    else
                    {
                         FServer.RestartGame(FServer.ConnectionLostReason.OutOfSync, false);
                    }
               });

               Client.Call(command);
          }
          #endregion

          /// <summary>
          /// Converts client placements to the server format and leaves out starting map items; a
          /// null list is sent as an empty one, which clears every placement on the level.
          /// </summary>
          public void SaveBattlegroundPlacements(string levelName, List<FBattlegroundPlacement> placements, int gemAllowance, Action callback = null)
          {
               if (placements == null)
               {
                    SendBattlegroundPlacements(levelName, new List<BattlegroundPlacement>(), gemAllowance, callback);
               }
               else
               {
                    List<BattlegroundPlacement> serverPlacements = new List<BattlegroundPlacement>();
                    for (int i = 0; i < placements.Count; i++)
                    {
                         if(placements[i].isStartingMapItem)
                         {
                              continue;
                         }
                         serverPlacements.Add(placements[i].ToServerFormat());
                    }
                    SendBattlegroundPlacements(levelName, serverPlacements, gemAllowance, callback);
               }
          }

          /// <summary>
          /// Changes local player data to match the new layout before the server replies. If the
          /// server rejects it, the handler restarts the game rather than rolling back these
          /// changes.
          /// </summary>
          public void SendBattlegroundPlacements(string levelName, List<BattlegroundPlacement> placements, int gemAllowance, Action callback = null)
          {
               BattlegroundSaveCommand command = new BattlegroundSaveCommand
               {
                    LevelName = levelName,
                    Placements = placements,
                    GemAllowance = gemAllowance
               };

               // Releases every card currently deployed on this level, so heroes left out of the
               // new placements end up undeployed.
               FPlayerData data = FApp.PlayerData;
               foreach (KeyValuePair<string, FPlayerCard> kv in data.CardsUnlocked)
               {
                    if (kv.Value.BattlegroundDeployment == levelName)
                    {
                         kv.Value.BattlegroundDeployment = null;
                    }
               }

               // Both the defense list and the destroyed-defense list are wiped, so the level
               // holds only the defenses in this save.
               FLevelInfo level = data.GetLevelInfo(levelName, false);
               if (level != null)
               {
                    level.Defenses.Clear();
                    level.DestroyedDefenses.Clear();
               }
               
               // A placement with a HeroName sets that card's deployment and X/Z position even if
               // it also has a DefenseName; a placement with neither name is ignored.
               for (int i = 0; i < placements.Count; i++)
               {
                    BattlegroundPlacement placement = placements[i];
                    if (placement.HeroName != null)
                    {
                         FPlayerCard card = data.GetCard(placement.HeroName);
                         if (card != null)
                         {
                              card.BattlegroundDeployment = levelName;
                              card.BattlegroundX = placement.X;
                              card.BattlegroundZ = placement.Z;
                         }
                    }
                    else if (placement.DefenseName != null)
                    {
                         level.Defenses.Add(placement);
                    }
               }
               
               command.OnExecute((CommandResult returnedCommand, Validity validity) =>
               {
                    if (validity == Validity.Success)
                    {
                         if (callback != null)
                         {
                              callback();
                         }
                    }
                    else
                    {
                         FServer.RestartGame(FServer.ConnectionLostReason.OutOfSync, false);
                    }
               });

               // Without the server, the local changes above stand and the callback runs at once.
               if (FServer.EnableServer)
               {
                    Client.Call(command);
               }
               else
               {
                    if (callback != null)
                    {
                         callback();
                    }
               }
          }

          /// <summary>
          /// Constructs a buildable on the level, spending at most gemAllowance; the callback runs
          /// only on success.
          /// </summary>
          public void BuildBuilding(string levelName, string aggregateBuildableType, int gemAllowance, Action callback = null)
          {
               BuildingConstructCommand command = new BuildingConstructCommand
               {
                   LevelName = levelName,
                   AggregateBuildableType = aggregateBuildableType,
                   GemAllowance = gemAllowance
               };
               command.OnExecute((CommandResult commandResult, Validity validity) =>
               {
                    if (validity == Validity.Success)
                    {
                         if (callback != null)
                         {
                              callback();
                         }
                    }
                    else
                    {
                         FServer.RestartGame(FServer.ConnectionLostReason.OutOfSync, false);
                    }
               });
               Client.Call(command);
          }

          /// <summary>
          /// The callback runs only on success; any other validity restarts the game as out of
          /// sync.
          /// </summary>
          public void SellBuilding(string levelName, Action callback = null)
          {
               BuildingSellCommand command = new BuildingSellCommand
               {
                   LevelName = levelName
               };
               command.OnExecute((CommandResult returnedCommand, Validity validity) =>
               {
                    if (validity == Validity.Success)
                    {
                         if (callback != null)
                         {
                              callback();
                         }
                    }
                    else
                    {
                         FServer.RestartGame(FServer.ConnectionLostReason.OutOfSync, false);
                    }
               });
               Client.Call(command);
          }

          /// <summary>
          /// Recharges the boat in the given slot within the gem allowance; a failure restarts the
          /// game instead of calling back.
          /// </summary>
          public void RechargeFVPBoat(int slot, int gemAllowance, Action callback = null)
          {
               FVPBoatRechargeCommand command = new FVPBoatRechargeCommand
               {
                   Slot = slot,
                   GemAllowance = gemAllowance
               };
               command.OnExecute((CommandResult commandResult, Validity validity) =>
               {
                    if (validity == Validity.Success)
                    {
                         if (callback != null)
                         {
                              callback();
                         }
                    }
                    else
                    {
                         FServer.RestartGame(FServer.ConnectionLostReason.OutOfSync, false);
                    }
               });
               Client.Call(command);
          }

          /// <summary>
          /// Sends a cheat grant of count items in the category; the callback is required in effect
          /// only on success and may be null.
          /// </summary>
          public void Cheat(CheatCommand.Categories category, string item, int count, Action callback)
          {
               CheatCommand command = new CheatCommand
               {
                   Category = category,
                   Item = item,
                   Count = count
               };
               command.OnExecute((CommandResult commandResult, Validity validity) =>
               {
                    if (validity == Validity.Success)
                    {
                         if (callback != null)
                         {
                              callback();
                         }
                    }
                    else
                    {
                         FServer.RestartGame(FServer.ConnectionLostReason.OutOfSync, false);
                    }
               });
               Client.Call(command);
          }

          /// <summary>
          /// The base handler runs first; the cache is reloaded only when both the context and its
          /// Player are non-null, so a null context keeps the old state.
          /// </summary>
          public override void OnContextReceived(PlayerContext context)
          {
               base.OnContextReceived(context);
               Player player = null;
               if (context != null)
               {
                    player = context.Player;
               }
               if (player != null)
               {
                    LoadFrom(player);
               }
          }

          /// <summary>
          /// Copies the list references from the player rather than cloning them, so later edits
          /// through ClearNewAttacks or SetOpponent change those same lists.
          /// </summary>
          protected void LoadFrom(Player player)
          {
               if (player != null)
               {
                    mNewAttacks = player.NewAttacks;
                    mRecentAttacks = player.RecentAttacks;
                    mOpponents = player.Opponents;
                    // A fresh dictionary drops occupiers of levels that are no longer occupied,
                    // and only levels that report occupied with a non-null opponent are added.
                    mOccupiers = new Dictionary<string, HumanOpponent>();
                    if (player.Levels != null)
                    {
                         foreach (KeyValuePair<string, Player.Level> pair in player.Levels)
                         {
                              Player.Level level = pair.Value;
                              if (level.IsOccupied() && level.OccupyingOpponent != null)
                              {
                                   mOccupiers.Add(pair.Key, level.OccupyingOpponent);
                              }
                         }
                    }
               }
          }

          /// <summary>
          /// For each replacement opponent, updates the slot cache and then, only if the opponent's
          /// level is a known campaign level, sends a NewPVPOpponent analytics event.
          /// </summary>
          public override void OnDeltaReceived(PlayerDelta delta, Command context)
          {
               base.OnDeltaReceived(delta, context);
               if (delta.ReplacementOpponents != null)
               {
                    foreach (KeyValuePair<int, HumanOpponent> pair in delta.ReplacementOpponents)
                    {
                         SetOpponent(pair.Key, pair.Value);

                         NewPVPOpponent newPVPOpponent = new NewPVPOpponent();
                         FCampaignLevel campaignLevel = FApp.CampaignManager.GetLevel(pair.Value.Level);
                         if (campaignLevel != null)
                         {
                              // The cost is recorded as FApp.PlayerVariables.NewOpponentCost only
                              // when a NewOpponentCommand triggered the delta; replacements from
                              // any other command are logged at cost 0.
                              if (context is NewOpponentCommand)
                              {
                                   newPVPOpponent.SetData(campaignLevel.AlternateKey, FApp.PlayerVariables.NewOpponentCost, pair.Value);
                              }
                              else
                              {
                                   newPVPOpponent.SetData(campaignLevel.AlternateKey, 0, pair.Value);
                              }
                              newPVPOpponent.Send();
                         }
                    }
               }
          }

          /// <summary>
          /// Grows the list as needed so the slot index is valid, then overwrites it.
          /// </summary>
          protected void SetOpponent(int slot, HumanOpponent opponent)
          {
               if (mOpponents == null)
               {
                    mOpponents = new List<HumanOpponent>();
               }
               // For example, with 2 opponents and slot 4, nulls are added at indices 2, 3 and 4
               // to give a count of 5, then index 4 is set.
               if (slot > (mOpponents.Count - 1))
               {
                    for (int i = mOpponents.Count; i <= slot; i++)
                    {
                         mOpponents.Add(null);
                    }
               }
               mOpponents[slot] = opponent;
          }

          /// <summary>
          /// Always returns a non-null list holding only the reports that CreateFromAttack
          /// produced.
          /// </summary>
          protected List<FAttackReport> BuildAttackList(List<Player.NamedFVPAttack> attacks)
          {
               List<FAttackReport> list = new List<FAttackReport>();
               if (attacks != null)
               {
                    for (int i = 0; i < attacks.Count; i++)
                    {
                         FAttackReport report = FAttackReport.CreateFromAttack(attacks[i]);
                         if (report != null)
                         {
                              list.Add(report);
                         }
                    }
               }
               return list;
          }

          /// <summary>
          /// Before sending, it removes destroyed defenses from the level locally and opens the
          /// rebuild dialog; the callback then runs whether or not the ransom succeeded.
          /// </summary>
          public void PayRansom(string levelName, Action callback)
          {
               PayRansomCommand command = new PayRansomCommand
               {
                   LevelName = levelName
               };
               FLevelInfo level = FApp.PlayerData.GetLevelInfo(levelName, false);
               if (level != null && level.DestroyedDefenses != null)
               {
                    for (int i = 0; i < level.DestroyedDefenses.Count; i++)
                    {
                         // Walking the defenses backwards keeps RemoveAt from shifting entries
                         // that have not been checked yet.
                         for (int j = level.Defenses.Count - 1; j >= 0; j--)
                         {
                              if (level.DestroyedDefenses[i].GUID == level.Defenses[j].GUID)
                              {
                                   FDefense defense;
                                   // Only destroyed defenses with no known definition, or with
                                   // type "Merc", are removed; other destroyed defenses stay in
                                   // the list.
                                   if (!FApp.DefenseManager.GetDefense(level.Defenses[j].DefenseName, out defense) || defense.DefenseType == "Merc")
                                   {
                                        level.Defenses.RemoveAt(j);
                                   }
                              }
                         }
                    }
               }
               FApp.HUD.PageMetaMap.ShowBattlegroundRebuildDialog(levelName, false);

               command.OnExecute((CommandResult commandResult, Validity validity) =>
               {
                    // The occupier entry is dropped only on success, so a failed ransom leaves the
                    // level shown as occupied.
                    if (commandResult.WasSuccessful)
                    {
                         mOccupiers.Remove(levelName);
                    }
                    if (callback != null)
                    {
                         callback();
                    }
               });

               Client.Call(command);
          }

          /// <summary>
          /// The callback runs whatever the outcome, and a failed validity does not restart the
          /// game.
          /// </summary>
          public void SellRecipe(string recipeName, Action callback)
          {
               SellRecipeCommand command = new SellRecipeCommand
               {
                   RecipeName = recipeName
               };
               command.OnExecute((CommandResult commandResult, Validity validity) =>
               {
                    if (callback != null)
                    {
                         callback();
                    }
               });

               Client.Call(command);
          }

          /// <summary>
          /// Upgrades the named hero card; the callback runs on success, and a failure restarts the
          /// game as out of sync.
          /// </summary>
          public void UpgradeHero(string cardName, Action callback)
          {
               UpgradeHeroCommand command = new UpgradeHeroCommand
               {
                   CardName = cardName
               };
               command.OnExecute((CommandResult commandResult, Validity validity) =>
               {
                    if (validity == Validity.Success)
                    {
                         if (callback != null)
                         {
                              callback();
                         }
                    }
                    else
                    {
                         FServer.RestartGame(FServer.ConnectionLostReason.OutOfSync, false);
                    }
               });
               Client.Call(command);
          }

          /// <summary>
          /// Unlocks the named hero card; the callback runs only on success.
          /// </summary>
          public void UnlockHero(string cardName, Action callback)
          {
               UnlockHeroCommand command = new UnlockHeroCommand
               {
                   CardName = cardName
               };
               command.OnExecute((CommandResult commandResult, Validity validity) =>
               {
                    if (validity == Validity.Success)
                    {
                         if (callback != null)
                         {
                              callback();
                         }
                    }
                    else
                    {
                         FServer.RestartGame(FServer.ConnectionLostReason.OutOfSync, false);
                    }
               });
               Client.Call(command);
          }

          /// <summary>
          /// Like SellRecipe, this ignores the result and always calls back.
          /// </summary>
          public void CraftRecipe(string recipeName, Action callback)
          {
               CraftRecipeCommand command = new CraftRecipeCommand
               {
                   RecipeName = recipeName
               };
               command.OnExecute((CommandResult commandResult, Validity validity) =>
               {
                    if (callback != null)
                    {
                         callback();
                    }
               });
               Client.Call(command);
          }

          /// <summary>
          /// Sends the store transaction id, the base64 receipt and the quantity for the server to
          /// verify; the callback runs only when the server accepts them.
          /// </summary>
          public void PurchaseGems(string transactionID, string base64Receipt, int quantity, Action callback = null)
          {
               PurchaseGemsCommand command = new PurchaseGemsCommand
               {
                   TransactionID = transactionID,
                   Base64EncodedTransactionReceipt = base64Receipt,
                   Quantity = quantity
               };
               command.OnExecute((CommandResult returnedCommand, Validity validity) =>
               {
                    if (validity == Validity.Success)
                    {
                         if (callback != null)
                         {
                              callback();
                         }
                    }
                    else
                    {
                         FServer.RestartGame(FServer.ConnectionLostReason.OutOfSync, false);
                    }
               });
               Client.Call(command);
          }

          #endregion
     }
}
