/*
 * Record of a game in progress with its id, map subtype and opponent. Clone and the copy
 * constructor build a new HumanOpponent rather than sharing the original one.
 */
namespace Valleza.Shared.Data {
    public class StartedGame : System.ICloneable {
        public enum MapSubtype {
            None,
            Repel,
            FVP
        }

        public StartedGame() { }

        /// <summary>
        /// other must not be null, because its members are read without a check.
        /// </summary>
        public StartedGame(StartedGame other) {
            GameId = other.GameId;
            MapType = other.MapType;
            Opponent = other.Opponent == null ? null : new HumanOpponent(other.Opponent);
        }

        public string GameId { get; set; }
        public MapSubtype MapType { get; set; }
        public HumanOpponent Opponent { get; set; }

        public object Clone() { return new StartedGame(this); }
    }
}
