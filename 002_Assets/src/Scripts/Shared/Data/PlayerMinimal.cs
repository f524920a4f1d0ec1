/*
 * Reduced player snapshot with XP, cards keyed by string and levels keyed by string. Each level
 * records its buildable type, its level, its upgrade state and its placed defenses.
 */
using System.Collections.Generic;

namespace Valleza.Shared.Data {
    public class PlayerMinimal {
        public PlayerMinimal() { }

        public int PlayerXP { get; set; }
        public Dictionary<string, Player.Card> Cards { get; set; }
        public Dictionary<string, Level> Levels { get; set; }

        public class Level {
            public Level() { }

            public string AggregateBuildableType { get; set; }
            public int BuildableLevel { get; set; }
            public LevelUpgradeState UpgradeState { get; set; }
            public List<BattlegroundPlacement> Defenses { get; set; }
        }
    }
}
