/*
 * Player identity. Equals requires both PlayFabId and Username to match, and returns false for
 * null.
 */
namespace Valleza.Shared.Data {
    public class PlayerInfo {
        public PlayerInfo() { }

        public string PlayFabId { get; set; }
        public string Username { get; set; }

        public bool Equals(PlayerInfo other) {
            return other != null && other.PlayFabId == PlayFabId && other.Username == Username;
        }
    }
}
