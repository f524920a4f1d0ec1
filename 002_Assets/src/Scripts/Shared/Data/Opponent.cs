/*
 * Abstract base for opponents, holding an ID, a level name and win and loss loot lists. It offers
 * a copy constructor, an abstract Clone and an ID-and-level equality check.
 */
using System.Collections.Generic;


namespace Valleza.Shared.Data {
    public abstract class Opponent : System.ICloneable {
        public Opponent() { }

        /// <summary>
        /// A null source leaves the defaults. Each loot list gets a new List whose entries are
        /// KeyValuePair&lt;string,int&gt; values, so the copies are independent.
        /// </summary>
        public Opponent(Opponent other) {
            if (other == null) {
                return;
            }

            OpponentId = other.OpponentId;
            Level = other.Level;

            if (other.WinLoot != null) {
                WinLoot = new List<KeyValuePair<string, int>>(other.WinLoot);
            }

            if (other.LossLoot != null) {
                LossLoot = new List<KeyValuePair<string, int>>(other.LossLoot);
            }
        }

        public string OpponentId { get; set; }
        public string Level { get; set; }
        public List<KeyValuePair<string, int>> WinLoot { get; set; }
        public List<KeyValuePair<string, int>> LossLoot { get; set; }

        #region ICloneable implementation

        public abstract object Clone();

        #endregion

        /// <summary>
        /// Loot lists take no part in equality.
        /// </summary>
        public bool Equals(Opponent other) {
            bool match = other != null && other.OpponentId == OpponentId && other.Level == Level;

            return match;
        }
    }
}
