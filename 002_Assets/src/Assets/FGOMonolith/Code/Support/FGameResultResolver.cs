/*
 * Works out and then applies the loot a player gets at the end of a match. DetermineResult sends
 * FVP and Repel maps to their own rules. For other maps it rolls a win or loss loot table from the
 * level, with a random source seeded from the game, opponent or level GUID, and folds the rolled
 * names into name-to-count pairs. FVP loot comes from the resources and steal recipe of a
 * HumanOpponent's destroyed buildings, scaled by each resource type's steal rule, plus capped
 * medals. ApplyResult takes that dictionary, advances story progress on a win, recomputes FVP
 * loot, merges everything into the match loot collection, hands it to the loot table manager and
 * records the attempt.
 */
using System.Collections.Generic;



using System;
using System.Linq;
using Valleza.Shared.Data;

public class FGameResultResolver {
    public FGameResultResolver() {
    }

    /// <summary>
    /// Fallback table keys, replaced by the level's own win or loss table name when that name is
    /// valid.
    /// </summary>
    public static string DefaultWinLootTable = "GenericWinLoot";
    public static string DefaultLossLootTable = "GenericLossLoot";

    public static Dictionary<string, int> DetermineResult(FLootContext context, FCampaignLevel level, FWorld.MapSubtype mapType, bool win, bool loss, int boost, List<int> destroyedResourceBuildings, FMatchLootCollection matchLoot) {
        // FVP and Repel maps return early with their own loot rules, so the level tables, card
        // diff and seeded rolls below apply only to other map types.
        if (mapType == FWorld.MapSubtype.FVP) {
            return DetermineFVPResult(context, win, loss, boost, destroyedResourceBuildings);
        } else if (mapType == FWorld.MapSubtype.Repel) {
            return DetermineRepelResult(context, win, loss);
        }

        string winLootTable = string.Empty;
        FPlayerData playerData = context.PlayerData;
        Dictionary<string, int> result = new Dictionary<string, int>();
        // Snapshot of unlocked card names, compared later against the same list to find newly
        // unlocked cards.
        var cardSnapshot = playerData.CardNamesUnlocked;

        if (win) {
            // win
            // get the win loot table
            if (level != null) {
                // With no level, winLootTable stays empty on a win, and the loot step below is
                // skipped.
                winLootTable = DefaultWinLootTable;
                string winTable = level.GetWinLootTableName(playerData, mapType);
                if (FUtil.Valid(winTable)) {
                    winLootTable = winTable;
                }
            }
            var cards = playerData.CardNamesUnlocked;

            // These are names present now but absent from the snapshot. Each one not already in
            // matchLoot.cards by card name is added there with count 1, and only when matchLoot
            // and its card map exist.
            var diff = cards.Except(cardSnapshot).ToList();
            if (diff.Count > 0) {
                for (int i = 0; i < diff.Count; i++) {
                    var cardName = diff[i];
                    bool hasCard = false;

                    if (matchLoot != null && matchLoot.cards != null) {
                        foreach (KeyValuePair<FCard, int> kvp in matchLoot.cards) {
                            if (kvp.Key.Name == cardName) {
                                hasCard = true;
                            }
                        }

                        if (!hasCard) {
                            matchLoot.cards.Add(FApp.CardManager.GetCard(cardName), 1);
                        }
                    }
                }
            }
        } else {
            // loss
            winLootTable = DefaultLossLootTable;
            // This branch also runs when neither win nor loss is set, but the table chosen then is
            // never rolled, since loot needs win or loss.
            if (level != null) {
                string lossTable = level.GetLossLootTableName(playerData, mapType);
                if (FUtil.Valid(lossTable)) {
                    winLootTable = lossTable;
                }
            }
        }
        // win or loss
        if (win || loss) {
            // if we have a non empty win loot table, then generate loot
            if (!string.IsNullOrEmpty(winLootTable) && level != null && !level.SkipWinLoot) {
                // Loot is rolled only for a non-empty table name and a non-null level that does
                // not set SkipWinLoot.
                FLootTable lootTable = FApp.LootTableManager.GetLootTable(winLootTable);

                List<string> lootList = new List<string>();
                // get a seeded frand
                FRandom random = null;
                // The seed decides which loot a table yields: campaign games use the game ID,
                // multiplayer games the opponent ID, and simulations the level's stored GUID,
                // falling back to the world's shared random, or null with no world. Each ID is
                // parsed with System.Guid's string constructor, which throws FormatException on
                // text that is not a GUID.
                if (context.Game != null && context.Game.Opponent == null) {
                    // campaign battle
                    random = new FRandom(new System.Guid(context.Game.GameId));
                } else if (context.Game != null && context.Game.Opponent != null) {
                    // multiplayer battle
                    random = new FRandom(new System.Guid(context.Game.Opponent.OpponentId));
                } else {
                    // single player simulation
                    FLevelInfo info = playerData.GetLevelInfo(level.AlternateKey);
                    if (info != null && FUtil.Valid(info.GUID)) {
                        random = new FRandom(new System.Guid(playerData.GetLevelInfo(level.AlternateKey).GUID));
                    } else if (FApp.World != null) {
                        random = FApp.World.Random;
                    }
                }
                lootTable.Evaluate(context, lootList, random);
                string log = "============    End Level Loot  =================\n";
                FApp.LootTableManager.LastWonCardData.Clear();
                int lootTotal = 0;
                // Folds the rolled list into counts: the first entry is counted along with every
                // later equal entry, all of them are removed, and the loop repeats until the list
                // is empty. For example [A, B, null, A] gives A = 2 and B = 1, and nulls are
                // dropped. Because each name is fully removed once counted, result.Add never meets
                // a duplicate key.
                while (lootList.Count > 0) {
                    if (lootList[0] == null) {
                        lootList.RemoveAt(0);
                        continue;
                    }
                    int amount = 1;
                    for (int i = 1; i < lootList.Count; i++) {
                        if (lootList[i] == lootList[0]) {
                            amount++;
                            lootList.RemoveAt(i);
                            // Stepping back after RemoveAt keeps the next element from being
                            // skipped as the list shifts left.
                            i--;
                        }
                    }
                    result.Add(lootList[0], amount);
                    log += "> " + lootList[0] + " <  amount = " + amount + "\n";
                    lootList.RemoveAt(0);
                    lootTotal++;
                }
            }
        }

        return result;
    }

    protected static Dictionary<string, int> DetermineFVPResult(FLootContext context, bool win, bool loss, int boost, List<int> destroyedResourceBuildings) {
        Dictionary<string, int> winLoot = new Dictionary<string, int>();
        // Without a game opponent, a context opponent must be present; if neither exists the empty
        // loot is returned.
        if (context.Game == null || context.Game.Opponent == null) {
            if (context.Opponent == null) {
                // this shouldn't happen...
                return winLoot;
            }
        }

        // DetermineOpponent prefers context.Opponent; a non-human opponent yields null and so no
        // loot.
        HumanOpponent opponent = DetermineOpponent(context);

        if (opponent == null) {
            return new Dictionary<string, int>();
        }

        FResourceManager resourceManager = FApp.ResourceManager;
        FResourceBucket capacity = new FResourceBucket();
        // The bucket holds the opponent's per-type maximums across its levels, which are passed
        // with each amount to the type's steal rule.
        capacity.Initialize(opponent.Resources);
        capacity.CalculateMaximums<HumanOpponent.OpponentLevel>(opponent.Levels);

        FMatchLootCollection loot = new FMatchLootCollection();
        GetBattlegroundResources(opponent, destroyedResourceBuildings, loot);

        if (win) {
            // Recipes are handed out only on a win; resources and medals are computed either way,
            // with the win flag passed to the steal rule.
            foreach (KeyValuePair<string, int> kvp in loot.recipes) {
                winLoot.Add("Recipe." + kvp.Key, kvp.Value);
            }
        }

        foreach (KeyValuePair<string, int> kvp in loot.resources) {
            string type = kvp.Key;
            int amount = kvp.Value;
            // Types the resource manager does not know, or that cannot be stolen, give nothing;
            // the steal amount is truncated to an int and kept only if positive.
            FResourceType type2 = resourceManager.GetType(type);
            float maximum = capacity.GetMaximum(type);

            if (amount > 0 || maximum > 0) {
                if (type2 != null && type2.CanBeStolen) {
                    int stolenAmount = (int)type2.GetStealAmount(true, win, amount, maximum);
                    if (stolenAmount > 0) {
                        winLoot.Add("Resource." + type, stolenAmount);
                    }
                }
            }
        }

        int boostAmount = boost;
        // Medals are capped at 3, so a boost of 5 gives 3 medals, while zero or negative boosts
        // give none.
        if (boostAmount > 3) {
            boostAmount = 3;
        }
        if (boost > 0) {
            winLoot.Add("Resource.Medals", boostAmount);
        }

        return winLoot;
    }

    protected static Dictionary<string, int> DetermineRepelResult(FLootContext context, bool win, bool loss) {
        FMatchLootCollection matchLoot = new FMatchLootCollection();
        HumanOpponent opponent = DetermineOpponent(context);

        // Repel loot is the opponent's fixed WinLoot list, merged through FMatchLootCollection,
        // only on a win against a HumanOpponent; otherwise nothing is added before conversion.
        if (win && opponent != null && opponent.WinLoot != null) {
            for (int i = 0; i < opponent.WinLoot.Count; i++) {
                KeyValuePair<string, int> entry = opponent.WinLoot[i];
                matchLoot.AddLootItem(entry.Key, entry.Value);
            }
        }

        return matchLoot.ToDictionary();
    }

    public static Dictionary<string, int> ApplyResult(FLootContext context, FCampaignLevel level, FWorld.MapSubtype mapType, bool win, bool loss, List<int> destroyedResourceBuildings, FMatchLootCollection matchLoot, Dictionary<string, int> winLoot) {
        // Returns null, applying nothing, when the match was neither won nor lost, when no loot
        // dictionary was given, or when there is no level.
        if ((!win && !loss) || winLoot == null) {
            return null;
        }
        if (level == null) {
            return null;
        }

        FPlayerData playerData = context.PlayerData;
        HumanOpponent opponent = DetermineOpponent(context);

        // if we won, and this might be the last level we have needed for our campaign, update it
        if (win) {
            // Story progress moves forward only when this level is the player's current one and
            // not the last; with 10 levels, winning level 8 sets 9, and winning level 9 leaves it
            // at 9.
            if (level.ID == playerData.CurrentStoryLevel && level.ID < FApp.CampaignManager.NumberLevels - 1) {
                playerData.CurrentStoryLevel = level.ID + 1;
            }

            // process win effects
            level.ApplyWinEffects(playerData);
        }

        // do we have an opponent?
        if (opponent != null && destroyedResourceBuildings != null && mapType == FWorld.MapSubtype.FVP) {
            // For FVP maps with a destroyed-building list, the given loot is rebuilt from the
            // opponent, keeping only the medal count from the previous dictionary, which
            // DetermineFVPResult caps at 3 again.
            int givenMedals = 0;
            if (winLoot.ContainsKey("Resource.Medals")) {
                givenMedals = winLoot["Resource.Medals"];
            }
            // player won stuff off of this opponent
            winLoot = DetermineFVPResult(context, win, loss, givenMedals, destroyedResourceBuildings);
        }


        // then save off the loot from the match/level
        foreach (KeyValuePair<string, int> kvp in winLoot) {
            // Every entry, recomputed or not, is merged into matchLoot before the loot table
            // manager applies it, and the level attempt is recorded afterwards.
            matchLoot.AddLootItem(kvp.Key, kvp.Value);
        }

        FApp.LootTableManager.ApplyWinLoot(context, matchLoot);

        // and update attempt/success state of the level
        playerData.AddLevelAttempt(level.AlternateKey, mapType, win);

        // The returned dictionary is the recomputed FVP loot when that branch ran, not the one
        // passed in.
        return winLoot;
    }

    public static void GetBattlegroundResources(HumanOpponent opponent, List<int> destroyedResourceBuildings, FMatchLootCollection loot) {
        if (opponent == null || loot == null) {
            return;
        }

        // By default the opponent's full resource list is granted; a battleground level with
        // linked levels narrows it to the types of destroyed buildings.
        FCampaignLevel level = FApp.CampaignManager.GetLevel(opponent.Level);
        List<KeyValuePair<string, int>> resources = opponent.Resources;

        if (level != null && level.IsBattlegroundLevel) {
            List<FCampaignLevelBase> buildings = level.LinkedLevels;

            if (buildings != null && buildings.Count > 0) {
                // build up a list of the resource types we should be providing
                List<string> destroyedResourceTypes = new List<string>(buildings.Count);

                resources = new List<KeyValuePair<string, int>>(buildings.Count);

                bool addedStolenLoot = false;

                for (int i = 0; i < buildings.Count; i++) {
                    // Building indexes refer to positions in LinkedLevels; a null destroyed list
                    // counts every building as destroyed.
                    if (destroyedResourceBuildings != null && !destroyedResourceBuildings.Contains(i)) {
                        continue;
                    }

                    FCampaignLevelBase building = buildings[i];

                    FBuildable info;
                    FApp.BuildManager.GetBuildable(building.AggregateBuildableType, out info);

                    if (info == null) {
                        continue;
                    }

                    // An Inventory building gives the opponent's steal recipe once, however many
                    // such buildings fall; with no valid steal recipe its type is handled like any
                    // other resource type.
                    if (info.ResourceType == "Inventory" && FUtil.Valid(opponent.StealRecipe)) {
                        if (!addedStolenLoot) {
                            addedStolenLoot = true;

                            loot.AddLootItem(opponent.StealRecipe, 1);
                        }
                    } else {
                        destroyedResourceTypes.Add(info.ResourceType);
                    }
                }

                // Resources keep the opponent's order and amounts; with no opponent resources the
                // narrowed list stays empty, so nothing is granted.
                if (opponent.Resources != null) {
                    foreach (KeyValuePair<string, int> resource in opponent.Resources) {
                        if (destroyedResourceTypes.Contains(resource.Key)) {
                            resources.Add(resource);
                        }
                    }
                }
            }
        }

        // Without battleground narrowing the list can be null, in which case no resources are
        // added.
        if (resources != null) {
            for (int index = 0; index < resources.Count; index++) {
                loot.AddResource(resources[index].Key, resources[index].Value);
            }
        }
    }

    public static HumanOpponent DetermineOpponent(FLootContext context) {
        HumanOpponent opponent = null;

        // A context opponent that is not a HumanOpponent gives null without checking the game's
        // opponent.
        if (context.Opponent != null) {
            opponent = context.Opponent as HumanOpponent;
        } else if (context.Game != null) {
            opponent = context.Game.Opponent as HumanOpponent;
        }

        return opponent;
    }
}
