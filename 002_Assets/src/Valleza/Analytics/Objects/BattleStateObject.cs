/*
 * Writes a battle summary into a record: the user, the attacker id, the duration, then each side's
 * civ name and squad count under keys prefixed "attacker_" or "defender_".
 */
namespace Valleza.Analytics.Objects
{
    using ValviLix.Analytics;

    public class BattleStateObject
    {
        public void SetData(string userId, string attackerId, float durationSecs, FPlayer attacker, FPlayer defender, IAnalyticsRecord analyticsRecord)
        {
            analyticsRecord.Add("user_id", userId);
            analyticsRecord.Add("attacker_id", attackerId);
            analyticsRecord.Add("battle_duration_secs", durationSecs);
            this.AddPlayer("attacker", attacker, analyticsRecord);
            this.AddPlayer("defender", defender, analyticsRecord);
        }

        private void AddPlayer(string side, FPlayer player, IAnalyticsRecord analyticsRecord)
        {
            // A null player adds no keys for that side, so e.g. defender_civ and defender_squads
            // can be absent.
            if (player == null)
            {
                return;
            }

            // A player without a civ records an empty name.
            analyticsRecord.Add(side + "_civ", player.Civ != null ? player.Civ.Name : string.Empty);
            analyticsRecord.Add(side + "_squads", player.Squads.Count);
        }
    }
}
