/*
 * Adds the player's account and progress snapshot to a record: identity, install and last-login
 * times, currency and medal balances, empire level, battle count and number of unlocked heroes.
 * All of it is read from global player data at the moment of the call.
 */
namespace Valleza.Analytics.Objects
{
    using Valleza.Server.Data;
    using ValviLix.Analytics;

    /// <summary>The player state object.</summary>
    public class PlayerStateObject
    {
        /// <summary>Initializes a new instance of the <see cref="PlayerStateObject" /> class.</summary>
        public PlayerStateObject()
        {
        }

        /// <summary>Sets the data.</summary>
        /// <param name="analyticsRecord">The analytics record.</param>
        public void SetData(IAnalyticsRecord analyticsRecord)
        {
            analyticsRecord.Add("user_name", Valleza.Server.FServer.Auth.DisplayName);
            // Times use the round-trip o format, matching client_event_time in the metadata.
            analyticsRecord.Add("first_play_time", FApp.PlayerData.InstalledDateTime.ToString("o"));
            analyticsRecord.Add("first_play_timezone", FApp.PlayerData.InstalledTimeZone);
            analyticsRecord.Add("last_login_time", FApp.PlayerData.LastSessionDateTime.ToString("o"));
            analyticsRecord.Add("last_login_timezone", FApp.PlayerData.LastSessionTimeZone);
            analyticsRecord.Add("consecutive_days_played", FApp.PlayerData.ConsecutiveDaysPlayed);
            // Gems are reported as hard currency, and gold is reported alongside its storage cap.
            int gems = FApp.PlayerData.GetResourceAmount(FApp.ResourceManager.ResourceIDs.Gems);
            analyticsRecord.Add("hard_currency_balance", gems);
            int gold = FApp.PlayerData.GetResourceAmount(FApp.ResourceManager.ResourceIDs.Gold);
            analyticsRecord.Add("gold_currency_balance", gold);
            int maxGold = FApp.PlayerData.GetResourceMax(FApp.ResourceManager.ResourceIDs.Gold);
            analyticsRecord.Add("max_gold_storage", maxGold);
            FLevelInfo castleLevel;
            // The returned level is what gets logged; the level info filled through out is not
            // used.
            int castleLevelCheck = FApp.PlayerData.GetCastleLevel(out castleLevel);
            analyticsRecord.Add("empire_level", castleLevelCheck);
            int medalBalance = FApp.PlayerData.GetResourceAmount(FApp.ResourceManager.ResourceIDs.Medals);
            analyticsRecord.Add("current_medal_count", medalBalance);
            analyticsRecord.Add("count_of_battles", FApp.PlayerData.TotalLevelAttempts);
            // A hero counts only when the Realm civilization exists, accepts the card's key, and
            // has the card unlocked by name. If Realm is missing, the count is 0.
            FCiv realm = FApp.CivManager.GetCiv("Realm");
            int cardTotal = 0;
            foreach (var craKvp in FApp.CardManager.Cards)
            {
                if (realm != null && realm.IsValidCard(craKvp.Key) && FApp.PlayerData.IsCardUnlocked(craKvp.Value.Name))
                {
                    cardTotal++;
                }
            }

            analyticsRecord.Add("count_of_heroes", cardTotal);
        }
    }
}
