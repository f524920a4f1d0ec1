/*
 * Data record for one placed battleground defense, holding id and name strings, integer X/Z
 * position and last upgrade time. The copy constructor copies every property; given null, it
 * leaves all defaults.
 */
using System;

namespace Valleza.Shared.Data {
    public class BattlegroundPlacement {
        public BattlegroundPlacement() { }

        public BattlegroundPlacement(BattlegroundPlacement other) {
            if (other == null) {
                return;
            }

            GUID = other.GUID;
            DefenseName = other.DefenseName;
            HeroName = other.HeroName;
            TriggerName = other.TriggerName;
            X = other.X;
            Z = other.Z;
            LastUpgradeTime = other.LastUpgradeTime;
        }

        public string GUID { get; set; }
        public string DefenseName { get; set; }
        public string HeroName { get; set; }
        public string TriggerName { get; set; }
        public int X { get; set; }
        public int Z { get; set; }
        public DateTime LastUpgradeTime { get; set; }
    }
}
