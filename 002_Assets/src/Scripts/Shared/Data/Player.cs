/*
 * Holds a player's state: resources, levels, cards, civs, recipes, attack and match history,
 * opponents and guild fields. It supports copying, Clone and content comparison. Player's copy
 * constructor copies scalars and hands most collections to Util.Clone or Util.SafeClone, while
 * nested Level deep-copies its own dictionaries, defenses and occupying HumanOpponent. Matches and
 * the nested Equals methods compare field by field, passing a shared match flag by ref to
 * Util.MatchDictionaries and Util.MatchLists. ToString builds a one-line summary of counts,
 * resources and level states. Members marked IgnoreDataMember are computed and skipped by
 * serializers that honor that attribute.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Valleza.PlayFab;


namespace Valleza.Shared.Data {
    [LatestVersion(3)]
    public class Player : VersionedType, System.ICloneable {
        public Player() { }

        /// <summary>
        /// Copy constructor. Scalars copy directly, and Resources gets a new dictionary of floats
        /// independent of other's. The remaining collections go through Util.Clone, except Recipes,
        /// which uses Util.SafeClone. PlayerName, ConsecutiveDaysPlayed, PrevSessionDate,
        /// PendingGuildRequestID and PendingGuildName are not assigned here.
        /// </summary>
        public Player(Player other)
            : base(other) {
            // base(other) runs before this check, so a null other still reaches the base
            // constructor.
            if (other == null) {
                return;
            }

            if (other.Resources != null) {
                Resources = new Dictionary<string, float>(other.Resources);
            }

            LastCivPlayed = other.LastCivPlayed;
            LastOccupationTime = other.LastOccupationTime;
            LastTributeCollectionTime = other.LastTributeCollectionTime;

            StartedGame = Util.Clone(other.StartedGame);
            Levels = Util.Clone(other.Levels);
            Cards = Util.Clone(other.Cards);
            Recipes = Util.SafeClone(other.Recipes);
            Civs = Util.Clone(other.Civs);
            AmbassadorBorrows = Util.Clone(other.AmbassadorBorrows);
            NewAttacks = Util.Clone(other.NewAttacks);
            RecentAttacks = Util.Clone(other.RecentAttacks);
            MatchResults = Util.Clone(other.MatchResults);
            CurrentStoryLevel = other.CurrentStoryLevel;
            Opponents = Util.Clone(other.Opponents);
            IsFvpEligible = other.IsFvpEligible;

            GuildID = other.GuildID;
            GuildName = other.GuildName;

            LastGuildDataValidTime = other.LastGuildDataValidTime;
        }

        /// <summary>
        /// Neither constructor here sets TypeVersion, unlike GuildMembershipRequest's constructor.
        /// </summary>
        public override int TypeVersion { get; set; }

        public string PlayerName { get; set; }
        public Dictionary<string, float> Resources { get; set; }
        public string LastCivPlayed { get; set; }
        public DateTime LastOccupationTime { get; set; }
        public DateTime LastTributeCollectionTime { get; set; }
        public Dictionary<string, Level> Levels { get; set; }
        public Dictionary<string, Card> Cards { get; set; }
        public Dictionary<string, int> Recipes { get; set; }
        public Dictionary<string, Civ> Civs { get; set; }
        public List<HumanOpponent> Opponents { get; set; }
        public List<AmbassadorBorrow> AmbassadorBorrows { get; set; }
        public List<NamedFVPAttack> NewAttacks { get; set; }
        public List<NamedFVPAttack> RecentAttacks { get; set; }
        public List<MatchResult> MatchResults { get; set; }
        public StartedGame StartedGame { get; set; }
        public int CurrentStoryLevel { get; set; }
        public bool IsFvpEligible { get; set; }

        /// <summary>
        /// These two day-tracking values are neither copied nor compared by this class.
        /// </summary>
        public int ConsecutiveDaysPlayed { get; set; }
        public DateTime PrevSessionDate { get; set; }

        public string GuildID { get; set; }
        public string GuildName { get; set; }
        /// <summary>
        /// The pending guild fields are not copied, compared or printed by the methods below.
        /// </summary>
        public string PendingGuildRequestID { get; set; }
        public string PendingGuildName { get; set; }
        public DateTime LastGuildDataValidTime { get; set; }
        
        
        // Helpers

        [IgnoreDataMember]
        public int PlayerXP {
            // Reads the PlayerXP resource through GetResource, which truncates. For example, 12.7
            // gives 12, and a missing key gives 0.
            get { return (int)GetResource("PlayerXP"); }
        }

        /// <summary>
        /// Builds a one-line debug summary: the count of each collection (0 when null) and
        /// timestamps in the sortable "s" format, followed by resources, level-state tallies and
        /// the ambassador borrow count.
        /// </summary>
        public override string ToString() {
            int cards = Cards == null ? 0 : Cards.Count;
            int civs = Civs == null ? 0 : Civs.Count;
            int newAttacks = NewAttacks == null ? 0 : NewAttacks.Count;
            int recentAttacks = RecentAttacks == null ? 0 : RecentAttacks.Count;
            int matchResults = MatchResults == null ? 0 : MatchResults.Count;
            int opponents = Opponents == null ? 0 : Opponents.Count;
            int recipes = Recipes == null ? 0 : Recipes.Count;
            string s = string.Format("Cards: {0}, LastOccupationTime {1}, Civs: {2}, LastCivPlayed: {3}, " +
                "NewAttacks: {4}, RecentAttacks: {5}, MatchResults: {6}, CurrentStoryLevel: {7}, Opponents: {8}, IsFvpEligible: {9}, Recipes: {10}, " +
                "LastTributeCollectionTime {11}",
                cards, LastOccupationTime.ToString("s"), civs, LastCivPlayed,
                newAttacks, recentAttacks, matchResults, CurrentStoryLevel, opponents, IsFvpEligible, recipes,
                LastTributeCollectionTime.ToString("s"));

            // Each resource is appended as "key: value, " directly after the
            // LastTributeCollectionTime text with no separator. For example, a Gold entry of 5
            // appends "Gold: 5, " right after the timestamp.
            if (Resources != null) {
                foreach (var kvp in Resources) {
                    s += string.Format("{0}: {1}, ", kvp.Key, kvp.Value);
                }
            }

            // When Levels is null the total reads 0 and the tally loop is skipped.
            int levelTotal = Levels != null ? Levels.Count : 0;
            // Every LevelState value is seeded with 0, so the increment below never meets a
            // missing key. The constructor argument only sets initial capacity.
            var stateCounts = new Dictionary<LevelState, int>(levelTotal);
            foreach (var state in Enum.GetValues(typeof(LevelState))) {
                stateCounts[(LevelState)state] = 0;
            }

            if (Levels != null) {
                foreach (var kvp in Levels) {
                    var level = kvp.Value;
                    // Every Level value must be non-null, since State is read from each.
                    stateCounts[level.State]++;
                }
            }

            // Produces "N total" followed by ", count State" for every LevelState value, zero
            // counts included, in Enum.GetValues order (sorted by underlying value). For example,
            // three Owned levels give "3 total" with "3 Owned" among the parts.
            string levelsString = levelTotal + " total";
            foreach (var state in Enum.GetValues(typeof(LevelState))) {
                levelsString += string.Format(", {0} {1}", stateCounts[(LevelState)state], state.ToString());
            }

            int ambassadorBorrows = AmbassadorBorrows == null ? 0 : AmbassadorBorrows.Count;
            return string.Format("{0}, Levels: {1}, AmbassadorBorrows: {2}", s, levelsString, ambassadorBorrows);
        }

        /// <summary>
        /// A null argument never matches, the same instance always does, and differing runtime
        /// types never do. Scalars and GuildID compare directly, then each collection pair goes to
        /// Util.MatchDictionaries or Util.MatchLists with match by ref. PlayerName, GuildName, the
        /// pending guild fields, StartedGame, Opponents, the day counters and
        /// LastGuildDataValidTime are not compared.
        /// </summary>
        public bool Matches(Player other) {
            if (ReferenceEquals(other, null)) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            // The check is for an exact type, so an instance of a derived class never matches a
            // plain Player.
            if (GetType() != other.GetType()) {
                return false;
            }

            bool match = LastCivPlayed == other.LastCivPlayed &&
                LastOccupationTime == other.LastOccupationTime && LastTributeCollectionTime == other.LastTributeCollectionTime &&
                CurrentStoryLevel == other.CurrentStoryLevel &&
                IsFvpEligible == other.IsFvpEligible &&
                GuildID == other.GuildID;
            
            Util.MatchDictionaries(Resources, other.Resources, ref match);
            Util.MatchDictionaries(Levels, other.Levels, ref match);
            Util.MatchDictionaries(Cards, other.Cards, ref match);
            Util.MatchDictionaries(Civs, other.Civs, ref match);
            Util.MatchDictionaries(Recipes, other.Recipes, ref match);
            Util.MatchLists(AmbassadorBorrows, other.AmbassadorBorrows, ref match);
            Util.MatchLists(NewAttacks, other.NewAttacks, ref match);
            Util.MatchLists(RecentAttacks, other.RecentAttacks, ref match);
            Util.MatchLists(MatchResults, other.MatchResults, ref match);
            
            return match;
        }

        #region IClonable methods
        /// <summary>
        /// Goes through the copy constructor, so the clone carries exactly the fields that
        /// constructor assigns.
        /// </summary>
        public object Clone() { return new Player(this); }
        #endregion

        /// <summary>
        /// Returns 0 when Resources is null or lacks name, since TryGetValue leaves value at 0 on a
        /// miss. The stored float is truncated toward zero, so 7.9 yields 7 and -2.5 yields -2.
        /// </summary>
        private float GetResource(string name) {
            float value = 0;

            if (Resources != null) {
                Resources.TryGetValue(name, out value);
            }

            return (int)value;
        }

        #region Serializable Types

        /// <summary>
        /// One level's state: ownership State, upgrade timing and state, win counts, occupying
        /// opponent, per-civ card sets and ambassadors, work orders, and defense placements.
        /// </summary>
        public class Level : System.ICloneable, IEquatable<Level> {
            public Level() { }

            /// <summary>
            /// Deep copy; other must be non-null. Inner CivCardSets dictionaries, CivAmbassadors
            /// entries, OccupyingOpponent and each defense placement become new objects. Null
            /// source collections become empty ones, except DestroyedDefenses, which stays null.
            /// BattlegroundVersion is not copied.
            /// </summary>
            public Level(Level other) {
                var civCardSets = new Dictionary<string, Dictionary<string, int>>();
                if (other.CivCardSets != null) {
                    foreach (var civCardSet in other.CivCardSets) {
                        // Each inner dictionary is copied, so edits to one level's card XP don't
                        // reach the other level.
                        civCardSets[civCardSet.Key] = new Dictionary<string, int>(civCardSet.Value);
                    }
                }

                var civAmbassadors = new Dictionary<string, LevelAmbassador>();
                if (other.CivAmbassadors != null) {
                    foreach (var civAmbassador in other.CivAmbassadors) {
                        civAmbassadors[civAmbassador.Key] = new LevelAmbassador(civAmbassador.Value);
                    }
                }

                CivCardSets = civCardSets;
                CivAmbassadors = civAmbassadors;
                LastCollectionTime = other.LastCollectionTime;
                UpgradeTimer = other.UpgradeTimer;
                UpgradeUID = other.UpgradeUID;
                UpgradeState = other.UpgradeState;
                BuildableLevel = other.BuildableLevel;
                AggregateBuildableType = other.AggregateBuildableType;
                LastWinTime = other.LastWinTime;
                State = other.State;
                WinCount = other.WinCount;
                FVPWinCount = other.FVPWinCount;
                GUID = other.GUID;

                if (other.OccupyingOpponent != null) {
                    // Goes through HumanOpponent's copy constructor, which needs the opponent's
                    // Player to be non-null.
                    OccupyingOpponent = other.OccupyingOpponent.Clone() as HumanOpponent;
                }

                var workOrders = new Dictionary<string, DateTime>();
                if (other.WorkOrders != null) {
                    foreach (var workOrder in other.WorkOrders) {
                        // WorkOrders holds DateTime values, so a new dictionary is a full copy,
                        // and keys from a source dictionary cannot collide in Add.
                        workOrders.Add(workOrder.Key, workOrder.Value);
                    }
                }
                WorkOrders = workOrders;

                List<BattlegroundPlacement> defenses = new List<BattlegroundPlacement>();
                if (other.Defenses != null) {
                    for (int i = 0; i < other.Defenses.Count; ++i) {
                        // Each placement is rebuilt with BattlegroundPlacement's own copy
                        // constructor rather than shared.
                        defenses.Add(new BattlegroundPlacement(other.Defenses[i]));
                    }
                }
                Defenses = defenses;

                if (other.DestroyedDefenses != null) {
                    DestroyedDefenses = new List<BattlegroundPlacement>();
                    for (int i = 0; i < other.DestroyedDefenses.Count; ++i) {
                        DestroyedDefenses.Add(new BattlegroundPlacement(other.DestroyedDefenses[i]));
                    }
                }
            }

            public DateTime LastCollectionTime { get; set; }
            public DateTime LastWinTime { get; set; }
            public DateTime UpgradeTimer { get; set; }
            public string UpgradeUID { get; set; }
            public int BuildableLevel { get; set; }

            /// <summary>
            /// Under construction, the level counts one lower. For example, BuildableLevel 3 with
            /// UnderConstruction gives 2, and any other state gives 3.
            /// </summary>
            [IgnoreDataMember]
            public int EffectiveLevel {
                get {
                    return (UpgradeState != LevelUpgradeState.UnderConstruction) ? BuildableLevel : BuildableLevel - 1;
                }
            }

            public string AggregateBuildableType { get; set; }
            public LevelState State { get; set; }
            public LevelUpgradeState UpgradeState { get; set; }
            public int WinCount { get; set; }
            public int FVPWinCount { get; set; }
            public HumanOpponent OccupyingOpponent { get; set; }
            public int BattlegroundVersion { get; set; }
            public Dictionary<string, Dictionary<string, int>> CivCardSets { get; set; }
            public Dictionary<string, LevelAmbassador> CivAmbassadors { get; set; }
            public string GUID { get; set; }
            public Dictionary<string, DateTime> WorkOrders { get; set; }

            public List<BattlegroundPlacement> Defenses { get; set; }
            public List<BattlegroundPlacement> DestroyedDefenses { get; set; }

            /// <summary>
            /// Only Owned levels can be occupied.
            /// </summary>
            [IgnoreDataMember]
            public bool CanBeOccupied {
                get { return State == LevelState.Owned; }
            }

            /// <summary>
            /// IsOccupied and IsLocked are the other State checks, written as methods rather than
            /// ignored properties.
            /// </summary>
            public bool IsOccupied() { return State == LevelState.Occupied; }
            public bool IsLocked() { return State == LevelState.Locked; }

            /// <summary>
            /// Entry type of CivAmbassadors: a card name and its XP. The copy constructor needs a
            /// non-null other, while Equals treats null as no match.
            /// </summary>
            public class LevelAmbassador {
                public LevelAmbassador() { }

                public LevelAmbassador(LevelAmbassador other) {
                    CardName = other.CardName;
                    CardXP = other.CardXP;
                }

                public string CardName { get; set; }
                public int CardXP { get; set; }

                public bool Equals(LevelAmbassador other) {
                    return other != null && other.CardName == CardName && other.CardXP == CardXP;
                }
            }

            #region IClonable methods
            public object Clone() { return new Level(this); }
            #endregion

            /// <summary>
            /// Scalars compare directly, and null and empty CivCardSets, CivAmbassadors and
            /// WorkOrders count as equal. The content checks below run only while match holds and
            /// both sides are non-null. OccupyingOpponent uses HumanOpponent.Equals. Defenses,
            /// DestroyedDefenses and BattlegroundVersion take no part.
            /// </summary>
            public bool Equals(Level other) {
                bool match = other != null && State == other.State && LastCollectionTime == other.LastCollectionTime &&
                    UpgradeTimer == other.UpgradeTimer && UpgradeUID == other.UpgradeUID && UpgradeState == other.UpgradeState &&
                    BuildableLevel == other.BuildableLevel && AggregateBuildableType == other.AggregateBuildableType &&
                    LastWinTime == other.LastWinTime && WinCount == other.WinCount && FVPWinCount == other.FVPWinCount &&
                    GUID == other.GUID && 
                    (CivCardSets == null || CivCardSets.Count == 0) == (other.CivCardSets == null || other.CivCardSets.Count == 0) &&
                    (CivAmbassadors == null || CivAmbassadors.Count == 0) == (other.CivAmbassadors == null || other.CivAmbassadors.Count == 0) &&
                    (OccupyingOpponent == null) == (other.OccupyingOpponent == null) &&
                    (WorkOrders == null || WorkOrders.Count == 0) == (other.WorkOrders == null || other.WorkOrders.Count == 0);

                // Null-ness already matched above, so other.OccupyingOpponent is non-null here.
                if (match && OccupyingOpponent != null) {
                    match = OccupyingOpponent.Equals(other.OccupyingOpponent);
                }

                // Both sides need the same keys, and under each key the inner name-to-XP
                // dictionaries need equal counts and equal XP per name. For example, {"a":{"x":5}}
                // against {"a":{"x":6}} fails on XP.
                if (match && CivCardSets != null && other.CivCardSets != null) {
                    if (CivCardSets.Count != other.CivCardSets.Count) {
                        match = false;
                    }
                    else {
                        foreach (var kvp in CivCardSets) {
                            var cardName = kvp.Key;
                            if (!other.CivCardSets.ContainsKey(cardName)) {
                                match = false;
                            }
                            else {
                                var otherCivCardsXP = other.CivCardSets[cardName];
                                var myCivCardsXP = kvp.Value;
                                // A count mismatch clears match but the inner loop still runs; the
                                // outer break below then stops further keys.
                                if (myCivCardsXP.Count != otherCivCardsXP.Count) {
                                    match = false;
                                }

                                foreach (var kvp2 in myCivCardsXP) {
                                    var civCardName = kvp2.Key;
                                    var xp = kvp2.Value;

                                    int otherXP;
                                    if (otherCivCardsXP.TryGetValue(civCardName, out otherXP)) {
                                        if (xp != otherXP) {
                                            match = false;
                                            break;
                                        }
                                    }
                                    else {
                                        match = false;
                                        break;
                                    }
                                }
                            }

                            // Stops at the first key that fails, whether from a missing key, a
                            // count mismatch or an XP difference.
                            if (!match) {
                                break;
                            }
                        }
                    }
                }

                // Needs the same keys, with each LevelAmbassador equal by name and XP.
                if (match && CivAmbassadors != null && other.CivAmbassadors != null) {
                    if (CivAmbassadors.Count != other.CivAmbassadors.Count) {
                        match = false;
                    }
                    else {
                        foreach (var kvp in CivAmbassadors) {
                            var ambName = kvp.Key;
                            LevelAmbassador otherAb;
                            if (!other.CivAmbassadors.TryGetValue(ambName, out otherAb)) {
                                match = false;
                            }
                            else if (!kvp.Value.Equals(otherAb)) {
                                match = false;
                            }

                            if (!match) {
                                break;
                            }
                        }
                    }
                }

                // Needs the same keys with equal DateTime values per key.
                if (match && WorkOrders != null && other.WorkOrders != null) {
                    if (WorkOrders.Count != other.WorkOrders.Count) {
                        match = false;
                    } else {
                        foreach (KeyValuePair<string, DateTime> kvp in WorkOrders) {
                            DateTime time;
                            if (!other.WorkOrders.TryGetValue(kvp.Key, out time)) {
                                match = false;
                                break;
                            }
                            // DateTime equality compares ticks only, so values that differ only in
                            // Kind still count as equal.
                            if (!kvp.Value.Equals(time)) {
                                match = false;
                                break;
                            }
                        }
                    }
                }
                    

                return match;
            }
        }

        /// <summary>
        /// A card's XP plus its battleground deployment and X/Z position; copy and Equals cover all
        /// four fields.
        /// </summary>
        public class Card : System.ICloneable, IEquatable<Card> {
            public Card() { }

            public Card(Card other) {
                XP = other.XP;

                BattlegroundDeployment = other.BattlegroundDeployment;
                BattlegroundX = other.BattlegroundX;
                BattlegroundZ = other.BattlegroundZ;
            }

            public int XP { get; set; }
            public string BattlegroundDeployment { get; set; }
            public int BattlegroundX { get; set; }
            public int BattlegroundZ { get; set; }

            #region IClonable methods
            public object Clone() { return new Card(this); }
            #endregion

            public bool Equals(Card other) {
                return other != null && other.XP == XP && other.BattlegroundDeployment == BattlegroundDeployment &&
                    other.BattlegroundX == BattlegroundX && other.BattlegroundZ == BattlegroundZ;
            }
        }

        /// <summary>
        /// A hero card with its slot time; copy and equality cover both fields.
        /// </summary>
        public class Tower : System.ICloneable, IEquatable<Tower> {
            public Tower() { }

            public Tower(Tower other) {
                HeroCard = other.HeroCard;
                SlotTime = other.SlotTime;
            }

            public string HeroCard { get; set; }
            public DateTime SlotTime { get; set; }

            #region IClonable methods
            public object Clone() { return new Tower(this); }
            #endregion

            public bool Equals(Tower other) {
                return other != null && other.HeroCard == HeroCard && other.SlotTime == SlotTime;
            }
        }

        /// <summary>
        /// An unlock flag for one civ.
        /// </summary>
        public class Civ : System.ICloneable, IEquatable<Civ> {
            public Civ() { }

            public Civ(Civ other) {
                Unlocked = other.Unlocked;
            }

            public bool Unlocked { get; set; }

            #region IClonable methods
            public object Clone() { return new Civ(this); }
            #endregion

            /// <summary>
            /// Compares only Unlocked and reads other directly, so other must be non-null.
            /// </summary>
            public bool Equals(Civ other) {
                return Unlocked == other.Unlocked;
            }
        }

        /// <summary>
        /// A borrowed ambassador record: account ID, card name and UTC borrow time, exposed as
        /// public fields rather than properties.
        /// </summary>
        public class AmbassadorBorrow : System.ICloneable, IEquatable<AmbassadorBorrow> {
            public AmbassadorBorrow() { }

            public AmbassadorBorrow(AmbassadorBorrow other) {
                AccountId = other.AccountId;
                CardName = other.CardName;
                BorrowTimeUtc = other.BorrowTimeUtc;
            }

            public string AccountId;
            public string CardName;
            public DateTime BorrowTimeUtc;

            public bool Equals(AmbassadorBorrow other) {
                return other != null && other.AccountId == AccountId && other.CardName == CardName &&
                    other.BorrowTimeUtc == BorrowTimeUtc;
            }

            #region IClonable methods
            public object Clone() { return new AmbassadorBorrow(this); }
            #endregion
        }

        /// <summary>
        /// A recorded attack: account and user name, level, outcome, time span, stolen resources
        /// and recipe, attackers, and dead defenders and buildings.
        /// </summary>
        public class NamedFVPAttack : System.ICloneable, IEquatable<NamedFVPAttack> {
            public NamedFVPAttack() { }

            /// <summary>
            /// A null source gives an empty record. Each collection gets a new container and stays
            /// null when the source's is null.
            /// </summary>
            public NamedFVPAttack(NamedFVPAttack other) {
                if (other == null) {
                    return;
                }

                AccountId = other.AccountId;
                UserName = other.UserName;
                LevelName = other.LevelName;
                AttackerWon = other.AttackerWon;
                StartUtc = other.StartUtc;
                EndUtc = other.EndUtc;

                if (other.ResourcesStolen != null) {
                    ResourcesStolen = new Dictionary<string, int>(other.ResourcesStolen);
                }

                StolenRecipe = other.StolenRecipe;

                if (other.Attackers != null) {
                    Attackers = new Dictionary<string, bool>(other.Attackers);
                }

                if (other.DeadDefenders != null) {
                    DeadDefenders = new List<string>(other.DeadDefenders);
                }

                if (other.DeadBuildings != null) {
                    DeadBuildings = new Dictionary<string, int>(other.DeadBuildings);
                }
            }

            public string AccountId { get; set; }
            public string UserName { get; set; }
            public string LevelName { get; set; }
            public bool AttackerWon { get; set; }
            public DateTime StartUtc { get; set; }
            public DateTime EndUtc { get; set; }
            public Dictionary<string, int> ResourcesStolen { get; set; }
            public string StolenRecipe { get; set; }
            public Dictionary<string, bool> Attackers { get; set; }
            public List<string> DeadDefenders { get; set; }
            public Dictionary<string, int> DeadBuildings { get; set; }

            /// <summary>
            /// True when any resource entry was stolen or StolenRecipe is non-empty. For example,
            /// an empty ResourcesStolen with StolenRecipe "bread" still gives true.
            /// </summary>
            [IgnoreDataMember]
            public bool ResourcesWereStolen {
                get {
                    return (ResourcesStolen != null && ResourcesStolen.Count > 0) || !string.IsNullOrEmpty(StolenRecipe);
                }
            }

            #region IEquatable implementation
            /// <summary>
            /// Scalars compare directly, and the four collections go to the Util helpers with match
            /// by ref.
            /// </summary>
            public bool Equals(NamedFVPAttack other) {
                bool match = other != null && other.AccountId == AccountId && other.UserName == UserName &&
                    other.LevelName == LevelName && other.AttackerWon == AttackerWon && other.StartUtc == StartUtc &&
                    other.EndUtc == EndUtc && other.StolenRecipe == StolenRecipe;

                Util.MatchDictionaries(ResourcesStolen, other.ResourcesStolen, ref match);
                Util.MatchDictionaries(Attackers, other.Attackers, ref match);
                Util.MatchLists(DeadDefenders, other.DeadDefenders, ref match);
                Util.MatchDictionaries(DeadBuildings, other.DeadBuildings, ref match);

                return match;
            }
            #endregion

            #region IClonable methods
            public object Clone() { return new NamedFVPAttack(this); } 
            #endregion
        }

        /// <summary>
        /// One match's account, display name, time span, victory flag and Boost. A null copy source
        /// leaves the defaults.
        /// </summary>
        public class MatchResult : System.ICloneable, IEquatable<MatchResult> {
            public MatchResult() { }

            public MatchResult(MatchResult other) {
                if (other != null) {
                    AccountId = other.AccountId;
                    DisplayName = other.DisplayName;
                    StartUtc = other.StartUtc;
                    EndUtc = other.EndUtc;
                    Victory = other.Victory;
                    Boost = other.Boost;
                }
            }

            public string AccountId { get; set; }
            public string DisplayName { get; set; }
            public DateTime StartUtc { get; set; }
            public DateTime EndUtc { get; set; }
            public bool Victory { get; set; }
            public int Boost { get; set; }

            #region IClonable methods
            public object Clone() {
                return new MatchResult(this);
            }
            #endregion

            /// <summary>
            /// All six fields must be equal; a null other never matches.
            /// </summary>
            public bool Equals(MatchResult other) {
                bool match = other != null && other.AccountId == AccountId && other.DisplayName == DisplayName &&
                    other.StartUtc == StartUtc && other.EndUtc == EndUtc && other.Victory == Victory &&
                    other.Boost == Boost;

                return match;
            }
        }
        #endregion
    }
}
