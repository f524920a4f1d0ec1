/*
 * Runs one match with the server. FindOpponents fetches candidates and caches them. The
 * SelectedOpponent setter accepts a candidate only if the player already knows it or it is in that
 * cache. StartGame sends a start command whose game id comes from the selected opponent or the
 * level, and FinishGame reports the result for CurrentGame. Each request is a command whose
 * OnExecute handler is attached before Client.Call sends it; CurrentGame is set only by a
 * successful start and cleared only by a successful finish.
 */
using System;
using System.Collections.Generic;
using Valleza.Shared.Data;
using Valleza.Server.Data;

namespace Valleza.Server.Controllers
{
    public class FGameController : FServerControllerBase
    {
        /// <summary>
        /// Candidates from the latest successful FindOpponents, keyed by candidate id. The
        /// SelectedOpponent setter checks against it and drops it once it accepts one of its
        /// entries. It is null before any search returns and after Reset or FinishGame.
        /// </summary>
        protected Dictionary<string, FCandidateOpponent> mCandidateOpponents;
        /// <summary>
        /// Backing field for SelectedOpponent. FinishGame and CancelGame write it directly, so they
        /// bypass the setter's checks.
        /// </summary>
        protected FCandidateOpponent mSelectedOpponent;

        public FGameController(VallezaClient client)
            : base(client)
        {
        }

        /// <summary>
        /// Gets the server's representaion of the current game.
        /// </summary>
        public StartedGame CurrentGame { get; protected set; }

        /// <summary>
        /// Reset controller state.
        /// </summary>
        public override void Reset()
        {
            // Only the opponent state is cleared; CurrentGame keeps whatever value it had.
            mCandidateOpponents = null;
            mSelectedOpponent = null;
        }

        /// <summary>
        /// Gets or sets the currently selected opponent.
        /// </summary>
        public FCandidateOpponent SelectedOpponent
        {
            get { return mSelectedOpponent; }
            set
            {
                // Null is always stored, which is how a selection is dropped.
                if (value != null)
                {
                    // A candidate the player already holds in a slot, or occupies, is accepted at
                    // once without looking at the search cache.
                    if (FServer.Player.GetCandidateSlot(value.CandidateId) == -1 &&
                        !FServer.Player.CandidateIdIsOccupier(value.CandidateId))
                    {
                        // Any other candidate must come from the last search, and accepting it
                        // throws away the whole cache. A second pick with another id from that
                        // same dictionary is then ignored, unless it passes the player checks
                        // above.
                        if (mCandidateOpponents != null &&
                            mCandidateOpponents.ContainsKey(value.CandidateId))
                        {
                            mCandidateOpponents = null;
                        }
                        else
                        {
                            // Unknown candidate: the assignment is ignored and the previous
                            // selection stays.
                            return;
                        }
                    }
                }
                mSelectedOpponent = value;
            }
        }

        /// <summary>
        /// Find and AI or Human opponent at the given level.
        /// </summary>
        /// <param name="levelName">Level to find an opponent from.</param>
        public void FindOpponents(int limit, string levelName, Action<Dictionary<string, FCandidateOpponent>> callback)
        {
            // Without an established connection the callback runs synchronously with an empty
            // dictionary and no command is sent.
            if (!FServer.HaveEstablished)
            {
                callback(new Dictionary<string, FCandidateOpponent>());
                return;
            }
            FindOpponentsCommand command = new FindOpponentsCommand
            {
                LevelName = levelName
            };
            command.OnExecute((commandResult, validity) =>
                {
                    // A result of another type, or one with no Opponents map, gives an empty
                    // dictionary and leaves the cached candidates untouched.
                    FindOpponentsCommandResult findResults = commandResult as FindOpponentsCommandResult;
                    if (findResults == null ||
                        findResults.Opponents == null)
                    {
                        callback(new Dictionary<string, FCandidateOpponent>());
                    }
                    else
                    {
                        // Capacity matches the server's count, but the final count can be lower
                        // because entries for which Create returns null are dropped. For example,
                        // 5 opponents with one that cannot be converted give 4 entries.
                        Dictionary<string, FCandidateOpponent> opponents = new Dictionary<string, FCandidateOpponent>(findResults.Opponents.Count);
                        if (findResults != null &&
                            findResults.Opponents != null)
                        {
                            foreach (KeyValuePair<string, HumanOpponent> kv in findResults.Opponents)
                            {
                                FCandidateOpponent candidate = FCandidateOpponent.Create(kv.Value);
                                if (candidate != null)
                                {
                                    opponents.Add(kv.Key, candidate);
                                }
                            }
                        }
                        // The cache is replaced before the callback, so a selection made inside
                        // the callback is checked against these results.
                        mCandidateOpponents = opponents;
                        callback(opponents);
                    }
                });
            Client.Call(command);
        }

        /// <summary>
        /// Start a Conquest game against an AI.
        /// </summary>
        public void StartGame(string level, FWorld.MapSubtype mapType, string civ, Dictionary<int, FCard> equippedCards)
        {
            // When not connected nothing is sent and CurrentGame is unchanged.
            if (!FServer.HaveEstablished)
            {
                return;
            }
            // Equipped cards are re-keyed by card name, with the slot number as the value, and
            // empty slots are skipped. Names must be distinct across slots, because Dictionary.Add
            // throws on a repeated key.
            Dictionary<string, int> cards = new Dictionary<string, int>();
            foreach (KeyValuePair<int, FCard> kv in equippedCards)
            {
                if (kv.Value != null)
                {
                    cards.Add(kv.Value.Name, kv.Key);
                }
            }
            StartedGame.MapSubtype mapSubtype = StartedGame.MapSubtype.None;
            try
            {
                // The client map enum is matched to the server enum by member name. A name with no
                // server counterpart makes Enum.Parse throw ArgumentException, which is caught, so
                // MapType stays None.
                mapSubtype = (StartedGame.MapSubtype)Enum.Parse(typeof(StartedGame.MapSubtype), mapType.ToString());
            }
            catch (ArgumentException) { }
            StartGameCommand command = new StartGameCommand
            {
                CivName = civ,
                CardsEquipped = cards,
                MapType = mapSubtype
            };
            // A null from UseSelected just leaves AmbassadorUsed unset on the command.
            FAvailableAmbassador ambassador = FServer.Ambassador.UseSelected();
            if (ambassador != null)
            {
                command.AmbassadorUsed = ambassador.GetServerAvailableAmbassador();
            }
            // Repel games always use the level's GUID, even when an opponent is selected;
            // otherwise a selected opponent's candidate id becomes the game id. GetLevelInfo's
            // result is dereferenced directly, so the level must be known.
            if (SelectedOpponent == null ||
                mapSubtype == StartedGame.MapSubtype.Repel)
            {
                command.GameId = FApp.PlayerData.GetLevelInfo(level, false).GUID;
            }
            else
            {
                command.GameId = SelectedOpponent.CandidateId;
            }
            // For FVP the timer is stamped on the level named by the FVP pre-game page, not the
            // level argument, and this happens before the server replies.
            if (mapType == FWorld.MapSubtype.FVP)
            {
                FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(FApp.HUD.PageFVPPreGame.LevelName, false);
                if (levelInfo != null)
                {
                    levelInfo.UpgradeTimer = FApp.UtcNow;
                }
            }
            command.OnExecute((commandResult, validity) =>
                {
                    StartGameCommandResult startGameResult = commandResult as StartGameCommandResult;
                    // Any failure, or a result of an unexpected type, restarts the game with the
                    // out-of-sync reason instead of leaving CurrentGame unset.
                    if (validity == Validity.Success &&
                        startGameResult != null)
                    {
                        CurrentGame = startGameResult.StartedGame;
                    }
                    else
                    {
                        FServer.RestartGame(FServer.ConnectionLostReason.OutOfSync, false);
                    }
                });
            Client.Call(command);
        }

        /// <summary>
        /// Tell the server the current game is finished.
        /// </summary>
        public void FinishGame(bool win,
                               bool loss,
                               int boost, //< The calculated win boost.
                               List<int> destroyedResourceBuildings,
                               List<string> deadBuildingGuids, // The buildings that died.
                               List<string> deadAttackers, // The attackers killed in game.
                               List<string> deadDefenders // The defenders killed in game.
                               )
        {
            // Copied to a local so the checks and the command all use one value.
            StartedGame currentGame = CurrentGame;
            if (currentGame == null)
            {
                return;
            }
            // The three casualty lists are sent only for FVP games and only when non-empty. On
            // other maps all three become null. On FVP an empty list becomes null, a null stays
            // null, and a deadAttackers list holding two ids is passed as is.
            // DestroyedResourceBuildings is sent unchanged in every case.
            if (currentGame.MapType != StartedGame.MapSubtype.FVP ||
                (deadBuildingGuids != null &&
                 deadBuildingGuids.Count == 0))
            {
                deadBuildingGuids = null;
            }
            if (currentGame.MapType != StartedGame.MapSubtype.FVP ||
                (deadAttackers != null &&
                 deadAttackers.Count == 0))
            {
                deadAttackers = null;
            }
            if (currentGame.MapType != StartedGame.MapSubtype.FVP ||
                (deadDefenders != null &&
                 deadDefenders.Count == 0))
            {
                deadDefenders = null;
            }
            FinishGameCommand command = new FinishGameCommand
            {
                Id = currentGame.GameId,
                Win = win,
                Loss = loss,
                Boost = boost,
                DestroyedResourceBuildings = destroyedResourceBuildings,
                DeadBuildingGuids = deadBuildingGuids,
                DeadAttackers = deadAttackers,
                DeadDefenders = deadDefenders
            };
            // Opponent state is cleared immediately, before the server answers, and a failed
            // finish does not restore it.
            mSelectedOpponent = null;
            mCandidateOpponents = null;
            command.OnExecute((commandResult, validity) =>
                {
                    // CurrentGame is cleared only on success. After a failure it still refers to
                    // the game, so FinishGame can report it again.
                    if (commandResult.WasSuccessful)
                    {
                        CurrentGame = null;
                    }
                });
            Client.Call(command);
        }

        public void CancelGame()
        {
            // Only the selection is dropped. The cached search results stay, so a later pick from
            // them is still accepted by the setter.
            mSelectedOpponent = null;
        }

        /// <summary>
        /// Clients use this to receive initial state.
        /// </summary>
        public override void OnContextReceived(PlayerContext context)
        {
        }

        /// <summary>
        /// Clients use this to receive incremental state after commands execute.
        /// </summary>
        public override void OnDeltaReceived(PlayerDelta context, Command command)
        {
        }

    }

}
