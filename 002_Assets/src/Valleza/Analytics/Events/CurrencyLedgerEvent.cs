namespace Valleza.Analytics.Events
{
    using System;
    using Valleza.Analytics.Objects;
    using UnityEngine;

    /// <summary>The Currency Ledger event.</summary>
    public class CurrencyLedgerEvent : GenericEvent
    {
        /// <summary>The meta data.</summary>
        private MetaDataObject mMetaData;

        /// <summary>The player state.</summary>
        private PlayerStateObject mPlayerState;

        /// <summary>Initializes a new instance of the <see cref="CurrencyLedgerEvent" /> class.</summary>
        public CurrencyLedgerEvent()
            : base("currency_ledger")
        {
            this.mMetaData = new MetaDataObject();
            this.mPlayerState = new PlayerStateObject();
        }

        /// <summary>Sets the data.</summary>
        /// <param name="itemName">Name of the item.</param>
        /// <param name="itemType">Type of the item.</param>
        /// <param name="producingBuilding">The producing building.</param>
        /// <param name="quantity">The quantity.</param>
        /// <param name="action">The action.</param>
        public void SetData(string itemName, string itemType, string producingBuilding, int quantity, string action)
        {
            this.mMetaData.SetData(this.analyticsRecord);
            this.mPlayerState.SetData(this.analyticsRecord);

            // Only a name that FUtil.Valid accepts is trimmed. Any other value is recorded
            // unchanged.
            if (FUtil.Valid(itemName))
            {
                // Drops everything up to and including the first dot, so "Resource.Gold" is
                // recorded as "Gold". A leading dot (index 0) or a trailing dot leaves the name
                // whole, so trimming never yields an empty name.
                int nameStart = itemName.IndexOf(".");
                string itemResult = string.Empty;
                if (nameStart > 0 && nameStart + 1 < itemName.Length)
                {
                    itemResult = itemName.Substring(nameStart += 1);
                }
                else
                {
                    itemResult = itemName;
                }

                this.analyticsRecord.Add("item_name", itemResult);
            }
            else
            {
                this.analyticsRecord.Add("item_name", itemName);
            }

            this.analyticsRecord.Add("item_type", itemType);
            this.analyticsRecord.Add("producing_building", producingBuilding);
            this.analyticsRecord.Add("quantity", quantity);
            // action carries the record name of the event that caused this entry, linking the two
            // records.
            this.analyticsRecord.Add("action", action);
        }

        /// <summary>Sends this.</summary>
        public override void Send()
        {
            base.Send();
        }
    }
}
