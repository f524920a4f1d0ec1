/*
 * Copies a human opponent's id, name, level, XP, civ and medal count into an analytics record; a
 * null opponent adds nothing at all.
 */
namespace Valleza.Analytics.Objects
{
    using Valleza.Shared.Data;
    using ValviLix.Analytics;

    public class OpponentObject
    {
        public void SetData(HumanOpponent opponent, IAnalyticsRecord analyticsRecord)
        {
            if (opponent == null)
            {
                return;
            }

            analyticsRecord.Add("opponent_id", opponent.OpponentId);
            // An opponent with no Player still gets this key, with an empty name, so the record
            // keeps the same set of keys.
            analyticsRecord.Add("opponent_name", opponent.Player != null ? opponent.Player.Username : string.Empty);
            analyticsRecord.Add("opponent_level_name", opponent.Level);
            analyticsRecord.Add("opponent_xp", opponent.PlayerXP);
            analyticsRecord.Add("opponent_civ", opponent.Civ);
            analyticsRecord.Add("opponent_medal_count", opponent.MedalCount);
        }
    }
}
