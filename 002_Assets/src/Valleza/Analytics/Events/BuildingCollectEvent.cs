/*
 * Builds the analytics record for collecting output from a building and, once sent, repeats each
 * collected item as its own currency-ledger event. SetData fills the record in a fixed order
 * (metadata, player state, node, building, item group) and must run before Send, because Send
 * reads the item group and building name that SetData stored.
 */
namespace Valleza.Analytics.Events
{
    using System.Collections.Generic;
    using Valleza.Analytics.Objects;
    using Valleza.Shared.Data;
    using UnityEngine;

    /// <summary>The building collect event.</summary>
    public class BuildingCollectEvent : GenericEvent
    {
        /// <summary>The meta data.</summary>
        private MetaDataObject mMetaData;

        /// <summary>The player state.</summary>
        private PlayerStateObject mPlayerState;

        /// <summary>The node state.</summary>
        private NodeStateObject mNodeState;

        /// <summary>The building object.</summary>
        private BuildingObject mBuildingObject;

        /// <summary>The item group.</summary>
        private ItemGroupObject mItemGroup;

        /// <summary>Initializes a new instance of the <see cref="BuildingCollectEvent" /> class.</summary>
        public BuildingCollectEvent()
            : base("building_collect")
        {
            this.mMetaData = new MetaDataObject();
            this.mPlayerState = new PlayerStateObject();
            this.mNodeState = new NodeStateObject();
            this.mBuildingObject = new BuildingObject();
            this.mItemGroup = new ItemGroupObject();
        }

        /// <summary>Sets the data.</summary>
        /// <param name="alternateKey">The alternate key.</param>
        /// <param name="currentCapacity">The current capacity.</param>
        /// <param name="itemGroup">The item group.</param>
        public void SetData(string alternateKey, int currentCapacity, Dictionary<string, int> itemGroup)
        {
            this.mMetaData.SetData(this.analyticsRecord);
            this.mPlayerState.SetData(this.analyticsRecord);
            // The node and building parts both get a null placement here, so they work from the
            // alternate key alone.
            this.mNodeState.SetData(alternateKey, null, this.analyticsRecord);
            this.mBuildingObject.SetData(alternateKey, null, currentCapacity, this.analyticsRecord);
            // The item dictionary is kept in the item group, whose mData Send later walks.
            this.mItemGroup.SetData("item_group", itemGroup, this.analyticsRecord);
        }

        /// <summary>Sends this.</summary>
        public override void Send()
        {
            // The main record goes out first, and each ledger event after it carries this record's
            // name as its action. Quantities stay positive, and the ledger keeps only the text
            // after the first dot, so a key such as Resource.Ore is logged as Ore.
            base.Send();
            if (this.mItemGroup.mData != null)
            {
                foreach (var kvp in this.mItemGroup.mData)
                {
                    var ledgerEvent = new CurrencyLedgerEvent();
                    ledgerEvent.SetData(kvp.Key, string.Empty, this.mBuildingObject.BuildingName, kvp.Value, this.analyticsRecord.RecordName);
                    ledgerEvent.Send();
                }
            }
        }
    }
}
