/*
 * Records the items a pack yielded and, on send, repeats each one as a positive currency-ledger
 * entry tagged with this record's name. SetData must run before Send so the item group holds the
 * pack's contents.
 */
namespace Valleza.Analytics.Events
{
    using System.Collections.Generic;
    using Valleza.Analytics.Objects;
    using UnityEngine;

    /// <summary>The pack open event.</summary>
    public class PackOpenEvent : GenericEvent
    {
        /// <summary>The meta data.</summary>
        private MetaDataObject mMetaData;

        /// <summary>The player state.</summary>
        private PlayerStateObject mPlayerState;

        /// <summary>The item group.</summary>
        private ItemGroupObject mItemGroup;

        /// <summary>Initializes a new instance of the <see cref="PackOpenEvent" /> class.</summary>
        public PackOpenEvent()
            : base("pack_open")
        {
            this.mMetaData = new MetaDataObject();
            this.mPlayerState = new PlayerStateObject();
            this.mItemGroup = new ItemGroupObject();
        }

        /// <summary>Sets the data.</summary>
        /// <param name="itemGroup">The item group.</param>
        public void SetData(Dictionary<string, int> itemGroup)
        {
            this.mMetaData.SetData(this.analyticsRecord);
            this.mPlayerState.SetData(this.analyticsRecord);
            this.mItemGroup.SetData("item_group", itemGroup, this.analyticsRecord);
        }

        /// <summary>Sends this.</summary>
        public override void Send()
        {
            base.Send();
            // When the item group holds no data, only the pack record is sent. Otherwise each item
            // follows it with its count as a positive quantity and no producing building.
            if (this.mItemGroup.mData != null)
            {
                foreach (var kvp in this.mItemGroup.mData)
                {
                    var ledgerEvent = new CurrencyLedgerEvent();
                    ledgerEvent.SetData(kvp.Key, string.Empty, string.Empty, kvp.Value, this.analyticsRecord.RecordName);
                    ledgerEvent.Send();
                }
            }
        }
    }
}
