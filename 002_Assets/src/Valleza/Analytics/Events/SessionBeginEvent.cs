/*
 * Builds the session-start record from global player data: install and first-of-day flags, then a
 * balance entry for each resource and recipe item the player holds.
 */
namespace Valleza.Analytics.Events
{
    using System;
    using Valleza.Analytics.Objects;
    using Valleza.Server.Data;
    using UnityEngine;

    /// <summary>The session begin event.</summary>
    public class SessionBeginEvent : GenericEvent
    {
        /// <summary>The meta data.</summary>
        private MetaDataObject mMetaData;

        /// <summary>The player state.</summary>
        private PlayerStateObject mPlayerState;

        /// <summary>Initializes a new instance of the <see cref="SessionBeginEvent" /> class.</summary>
        public SessionBeginEvent()
            : base("session_begin")
        {
            this.mMetaData = new MetaDataObject();
            this.mPlayerState = new PlayerStateObject();
        }

        /// <summary>Sets the data.</summary>
        public void SetData()
        {
            this.mMetaData.SetData(this.analyticsRecord);
            this.mPlayerState.SetData(this.analyticsRecord);
            // A player with zero or one recorded sessions counts as an install.
            this.analyticsRecord.Add("is_install", FApp.PlayerData.NumSessions <= 1 ? 1 : 0);
            // Only calendar dates are compared, so a last session at 23:50 and a start at 00:10
            // the next day differ by one day and set the flag, while two sessions on the same date
            // give 0.
            TimeSpan diff = FApp.PlayerData.SessionStartDateTime.Date - FApp.PlayerData.LastSessionDateTime.Date;
            this.analyticsRecord.Add("is_first_session_of_the_day", diff.Days >= 1 ? 1 : 0);
            foreach (var resourceType in FApp.ResourceManager.ResourceTypes)
            {
                int resourceAmount = FApp.PlayerData.GetResourceAmount(resourceType);
                // Each resource is keyed by its type name, and empty balances are left out.
                if (resourceAmount > 0)
                {
                    this.analyticsRecord.Add(resourceType.Name, FApp.PlayerData.GetResourceAmount(resourceType));
                }
            }

            foreach (var kvp in FApp.PlayerData.Inventory)
            {
                var check = FApp.RecipeManager.GetRecipe(kvp.Key);
                // Only inventory keys that name a known recipe and have a positive count are
                // added, under the key itself.
                if (check != null && kvp.Value > 0)
                {
                    this.analyticsRecord.Add(kvp.Key, kvp.Value);
                }
            }
        }

        /// <summary>Sends this.</summary>
        public override void Send()
        {
            base.Send();
        }
    }
}
