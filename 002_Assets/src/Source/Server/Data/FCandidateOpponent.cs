/*
 * Client-side copies of server data about other players: a candidate opponent with its deck, level
 * layouts and win loot, and an ambassador another player offered. Create turns a HumanOpponent
 * into a candidate whose three collections it fills, possibly empty, and skips null entries, so
 * screens can iterate them without checks.
 */
using System.Collections.Generic;
using Valleza.Shared.Data;

namespace Valleza.Server.Data
{
    public class FCandidateOpponent
    {
        public string CandidateId { get; protected set; }
        public string Level { get; protected set; }
        public FNamedPlayer Player { get; protected set; }
        public string Civ { get; protected set; }
        public string AmbassadorCard { get; protected set; }
        public int AmbassadorXP { get; protected set; }
        public Dictionary<string, FPlayerCard> Deck { get; protected set; }
        public Dictionary<string, FCandidateOpponentLevel> Levels { get; protected set; }
        public Dictionary<string, int> WinLoot { get; protected set; }

        public static FCandidateOpponent Create(HumanOpponent opponent)
        {
            // A null opponent yields null rather than an empty candidate.
            if (opponent == null)
            {
                return null;
            }

            FCandidateOpponent candidate = new FCandidateOpponent();
            // A missing player record becomes a PlayerInfo with default fields, so the named
            // player is still built.
            PlayerInfo info = opponent.Player ?? new PlayerInfo();
            candidate.CandidateId = opponent.OpponentId;
            candidate.Level = opponent.Level;
            candidate.Player = new FNamedPlayer(info.PlayFabId, info.Username);
            candidate.Civ = opponent.Civ;
            candidate.AmbassadorCard = opponent.AmbassadorCard;
            candidate.AmbassadorXP = opponent.AmbassadorXP;

            candidate.Deck = new Dictionary<string, FPlayerCard>();
            if (opponent.Deck != null)
            {
                foreach (KeyValuePair<string, Valleza.Shared.Data.Player.Card> kvp in opponent.Deck)
                {
                    // Null cards are left out, so the deck may hold fewer entries than the server
                    // sent.
                    if (kvp.Value != null)
                    {
                        candidate.Deck[kvp.Key] = new FPlayerCard(kvp.Value);
                    }
                }
            }

            candidate.Levels = new Dictionary<string, FCandidateOpponentLevel>();
            if (opponent.Levels != null)
            {
                foreach (KeyValuePair<string, HumanOpponent.OpponentLevel> kvp in opponent.Levels)
                {
                    if (kvp.Value != null)
                    {
                        candidate.Levels[kvp.Key] = new FCandidateOpponentLevel(kvp.Value);
                    }
                }
            }

            candidate.WinLoot = new Dictionary<string, int>();
            if (opponent.WinLoot != null)
            {
                foreach (KeyValuePair<string, int> kvp in opponent.WinLoot)
                {
                    int amount;
                    // TryGetValue leaves amount at 0 for a new key. If the source repeats a key,
                    // the amounts add up: 10 then 5 gives 15.
                    candidate.WinLoot.TryGetValue(kvp.Key, out amount);
                    candidate.WinLoot[kvp.Key] = amount + kvp.Value;
                }
            }
            return candidate;
        }
    }

    public class FCandidateOpponentLevel
    {
        public FCandidateOpponentLevel(HumanOpponent.OpponentLevel level)
        {
            AggregateBuildableType = level.AggregateBuildableType;
            BuildableLevel = level.BuildableLevel;
            // A level without defenses gets an empty list; the level itself must be non-null,
            // which Create ensures.
            Defenses = level.Defenses ?? new List<BattlegroundPlacement>();
        }

        public string AggregateBuildableType { get; protected set; }
        public int BuildableLevel { get; protected set; }
        public List<BattlegroundPlacement> Defenses { get; protected set; }
    }

    public class FAvailableAmbassador
    {
        /// <summary>
        /// Kept as received; CardName and XP read through to it on each access.
        /// </summary>
        protected AvailableAmbassador mServerAmbassador;

        public FAvailableAmbassador(AvailableAmbassador ambassador)
        {
            mServerAmbassador = ambassador;
            // ambassador must be non-null.
            Player = new FNamedPlayer(ambassador.AccountId, ambassador.UserName);
        }

        public FNamedPlayer Player { get; protected set; }

        public string CardName
        {
            get { return mServerAmbassador.CardName; }
        }

        public int XP
        {
            get { return mServerAmbassador.XP; }
        }

        /// <summary>
        /// Returns the same instance given to the constructor, not a copy.
        /// </summary>
        public AvailableAmbassador GetServerAvailableAmbassador()
        {
            return mServerAmbassador;
        }
    }
}
