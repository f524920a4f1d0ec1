/*
 * Describes a human-controlled opponent: identity, XP, civ, deck, ambassador card, resources,
 * steal recipe, medals and per-level defense snapshots. An instance is built either from another
 * HumanOpponent or from a PlayerMinimal. The copy path copies scalars and gives Deck, Resources
 * and Levels new containers. The PlayerMinimal path keeps only one named level. Opponent supplies
 * the ID, level name and loot lists, and OpponentLevel converts PlayerMinimal.Level entries and
 * normalizes their upgrade state. Equals combines the base check, scalar fields and Util
 * collection checks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Valleza.Shared.Data {
    public class HumanOpponent : Opponent, System.ICloneable {
        public HumanOpponent() { }

        /// <summary>
        /// Copy constructor. other.Player must be non-null, and only its PlayFabId and Username
        /// carry over into a new PlayerInfo. Deck and Levels get new dictionaries that hold the
        /// same Card and OpponentLevel references, so edits to those entries show in both copies.
        /// </summary>
        public HumanOpponent(HumanOpponent other)
            : base(other) {
            Player = new PlayerInfo {
                PlayFabId = other.Player.PlayFabId,
                Username = other.Player.Username
            };
            PlayerXP = other.PlayerXP;
            Civ = other.Civ;

            if (other.Deck != null) {
                Deck = new Dictionary<string, Player.Card>(other.Deck);
            }
            AmbassadorCard = other.AmbassadorCard;
            AmbassadorXP = other.AmbassadorXP;
            StealRecipe = other.StealRecipe;
            CreatedUtc = other.CreatedUtc;
            MedalCount = other.MedalCount;
            MedalOffset = other.MedalOffset;

            if (other.Resources != null) {
                Resources = new List<KeyValuePair<string, int>>(other.Resources);
            }

            if (other.Levels != null) {
                Levels = new Dictionary<string, HumanOpponent.OpponentLevel>(other.Levels);
            }
        }

        /// <summary>
        /// Levels keeps only the level named levelName, or is empty if the player lacks it. Player,
        /// Civ, ambassador and medal fields stay at their defaults, and Resources starts empty.
        /// </summary>
        public HumanOpponent(PlayerMinimal player, string levelName) {
            PlayerXP = player.PlayerXP;
            Deck = new Dictionary<string, Player.Card>(player.Cards);
            
            Resources = new List<KeyValuePair<string, int>>();
            Levels = OpponentLevel.CreateDictionary(player, levelName);
            Level = levelName;
        }

        public PlayerInfo Player { get; set; }
        public int PlayerXP { get; set; }
        public Dictionary<string, OpponentLevel> Levels { get; set; }
        public string Civ { get; set; }
        public Dictionary<string, Player.Card> Deck { get; set; }
        public string AmbassadorCard { get; set; }
        public int AmbassadorXP { get; set; }
        public List<KeyValuePair<string, int>> Resources { get; set; }
        public string StealRecipe { get; set; }

        public DateTime CreatedUtc { get; set; }

        public int MedalCount { get; set; }
        public int MedalOffset { get; set; }

        /// <summary>
        /// OpponentId, Level, Player, XP, Civ, ambassador fields and StealRecipe compare directly.
        /// Levels, Deck, WinLoot and Resources must agree on null-ness, and then Levels, Deck and
        /// Resources go to Util. WinLoot contents, LossLoot, medals and CreatedUtc take no part.
        /// Player must be non-null.
        /// </summary>
        public bool Equals(HumanOpponent other) {
            bool match = other != null && base.Equals(other) && Player.Equals(other.Player) &&
                PlayerXP == other.PlayerXP && Level == other.Level && Civ == other.Civ && 
                AmbassadorCard == other.AmbassadorCard && AmbassadorXP == other.AmbassadorXP &&
                (Levels == null) == (other.Levels == null) && (Deck == null) == (other.Deck == null) &&
                (WinLoot == null) == (other.WinLoot == null) && (Resources == null) == (other.Resources == null) &&
                StealRecipe == other.StealRecipe;

            // Each helper receives match by ref, after the scalar checks have set it.
            Util.MatchDictionaries(Levels, other.Levels, ref match);
            Util.MatchDictionaries(Deck, other.Deck, ref match);
            Util.MatchLists(Resources, other.Resources, ref match);

            return match;
        }

        public override object Clone() { return new HumanOpponent(this); }

        public class OpponentLevel : System.ICloneable, IBuildableContainer, IEquatable<OpponentLevel> {
            public OpponentLevel() { }

            /// <summary>
            /// A null source leaves the level at its defaults. Defenses is the same list reference
            /// as other's, not a copy.
            /// </summary>
            public OpponentLevel(OpponentLevel other) {
                if (other == null) {
                    return;
                }

                AggregateBuildableType = other.AggregateBuildableType;
                BuildableLevel = other.BuildableLevel;
                UpgradeState = other.UpgradeState;
                Defenses = other.Defenses;
            }

            /// <summary>
            /// A level with a non-empty AggregateBuildableType still in None is recorded as
            /// Building. For example, type set and state None gives IsBuilding true.
            /// </summary>
            public OpponentLevel(PlayerMinimal.Level level) {
                AggregateBuildableType = level.AggregateBuildableType;
                BuildableLevel = level.BuildableLevel;
                UpgradeState = level.UpgradeState;
                Defenses = level.Defenses;

                if (!string.IsNullOrEmpty(AggregateBuildableType) &&
                    UpgradeState == LevelUpgradeState.None) {
                    UpgradeState = LevelUpgradeState.Building;
                }
            }

            public int BuildableLevel { get; set; }

            public LevelUpgradeState UpgradeState { get; set; }

            public List<BattlegroundPlacement> Defenses { get; set; }

            public string AggregateBuildableType { get; set; }

            [IgnoreDataMember]
            public bool IsUnderConstruction {
                get { return UpgradeState == LevelUpgradeState.UnderConstruction; }
            }

            [IgnoreDataMember]
            public bool IsBuilding {
                get { return UpgradeState == LevelUpgradeState.Building; }
            }

            /// <summary>
            /// A null selectedLevel keeps every level; otherwise only the matching key is kept,
            /// giving zero or one entry. A null player.Levels yields an empty dictionary. Keys come
            /// from a dictionary, so Add never meets a duplicate.
            /// </summary>
            public static Dictionary<string, OpponentLevel> CreateDictionary(PlayerMinimal player, string selectedLevel = null) {
                var levels = new Dictionary<string, OpponentLevel>();
                if (player.Levels != null) {
                    foreach (var kvp in player.Levels) {
                        var name = kvp.Key;
                        if (selectedLevel == null || name == selectedLevel) {
                            levels.Add(name, new OpponentLevel(kvp.Value));
                        }
                    }
                }

                return levels;
            }

            public object Clone() { return new OpponentLevel(this); }

            /// <summary>
            /// Defenses take no part in equality.
            /// </summary>
            public bool Equals(OpponentLevel other) {
                return other != null && AggregateBuildableType == other.AggregateBuildableType &&
                    BuildableLevel == other.BuildableLevel && UpgradeState == other.UpgradeState;
            }
        }
    }
}
