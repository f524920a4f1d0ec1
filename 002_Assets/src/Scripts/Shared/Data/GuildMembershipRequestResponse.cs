/*
 * Carries the outcome of a guild join request: an acceptance flag plus the guild's ID and name.
 */
namespace Valleza.Shared.Data {
    public class GuildMembershipRequestResponse {

        public GuildMembershipRequestResponse() {
        }

        public bool Accepted { get; set; }
        public string GuildID { get; set; }
        public string GuildName { get; set; }

    }
}
