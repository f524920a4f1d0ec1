/*
 * Records one player's request to join a guild. Init stamps a fresh GUID string as RequestID, the
 * requester, the guild's ID and the current UTC time.
 */
namespace Valleza.Shared.Data {
    [LatestVersion(1)]
    public class GuildMembershipRequest : VersionedType {
        public GuildMembershipRequest() {
            TypeVersion = GetLatestTypeVersion();
        }

        public override int TypeVersion { get; set; }

        public string RequestID { get; set; }
        public string GuildID { get; set; }
        public PlayerInfo RequestingPlayer { get; set; }
        public System.DateTime SentUtc { get; set; }


        /// <summary>
        /// Call after construction; guild must be non-null.
        /// </summary>
        public void Init(PlayerInfo player, Guild guild) {
            RequestID = System.Guid.NewGuid().ToString();

            RequestingPlayer = player;
            GuildID = guild.GuildID;
            SentUtc = System.DateTime.UtcNow;
        }

    }
}
