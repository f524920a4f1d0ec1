namespace Valleza.Analytics.Events
{
    using System.Collections.Generic;
    using Valleza.Analytics.Objects;
    using Valleza.Shared.Data;
    using UnityEngine;

    /// <summary>The building work order event.</summary>
    public class BuildingWorkOrderEvent : GenericEvent
    {
        /// <summary>The crafted item name.</summary>
        public string mCraftedItem = string.Empty;

        /// <summary>the quantity.</summary>
        public int mQuantity;

        /// <summary>The meta data.</summary>
        private MetaDataObject mMetaData;

        /// <summary>The player state.</summary>
        private PlayerStateObject mPlayerState;

        /// <summary>The node state.</summary>
        private NodeStateObject mNodeState;

        /// <summary>The item group.</summary>
        private ItemGroupObject mItemGroup;

        /// <summary>Initializes a new instance of the <see cref="BuildingWorkOrderEvent" /> class.</summary>
        public BuildingWorkOrderEvent()
            : base("building_workorder")
        {
            this.mMetaData = new MetaDataObject();
            this.mPlayerState = new PlayerStateObject();
            this.mNodeState = new NodeStateObject();
            this.mItemGroup = new ItemGroupObject();
        }

        /// <summary>Sets the data.</summary>
        /// <param name="alternateKey">The alternate key.</param>
        /// <param name="craftedItem">The crafted item.</param>
        /// <param name="quantity">The quantity.</param>
        /// <param name="itemGroup">The item group.</param>
        public void SetData(string alternateKey, string craftedItem, int quantity, Dictionary<string, int> itemGroup)
        {
            this.mMetaData.SetData(this.analyticsRecord);
            this.mPlayerState.SetData(this.analyticsRecord);
            this.mNodeState.SetData(alternateKey, null, this.analyticsRecord);
            // The same dictionary is written twice: flattened by ItemGroupObject under item_group,
            // and stored as-is under recipe below.
            this.mItemGroup.SetData("item_group", itemGroup, this.analyticsRecord);
            // The crafted item and quantity are also kept in public fields so callers can read
            // them after SetData.
            this.analyticsRecord.Add("crafted_item", craftedItem);
            this.analyticsRecord.Add("crafted_item_quantity", quantity);
            this.analyticsRecord.Data.Add("recipe", itemGroup);
            this.mCraftedItem = craftedItem;
            this.mQuantity = quantity;
        }

        /// <summary>Sends this.</summary>
        public override void Send()
        {
            // Only this record goes out; a work order sends no currency_ledger entries.
            base.Send();
        }
    }
}
