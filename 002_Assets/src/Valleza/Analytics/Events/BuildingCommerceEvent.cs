namespace Valleza.Analytics.Events
{
    using System;
    using Valleza.Analytics.Objects;
    using Valleza.Server.Data;
    using UnityEngine;

    /// <summary>The Building Commerce event.</summary>
    public class BuildingCommerceEvent : GenericEvent
    {
        /// <summary>gold delta.</summary>
        public int mGoldDelta;

        /// <summary> gems delta.</summary>
        public int mGemsDelta;

        /// <summary>The meta data.</summary>
        private MetaDataObject mMetaData;

        /// <summary>The player state.</summary>
        private PlayerStateObject mPlayerState;

        /// <summary>The node state.</summary>
        private NodeStateObject mNodeState;

        /// <summary>The building object.</summary>
        private BuildingObject mBuildingObject;

        /// <summary>Initializes a new instance of the <see cref="BuildingCommerceEvent" /> class.</summary>
        public BuildingCommerceEvent()
            : base("building_commerce")
        {
            // Each helper object writes its fields into this event's single record.
            this.mMetaData = new MetaDataObject();
            this.mPlayerState = new PlayerStateObject();
            this.mNodeState = new NodeStateObject();
            this.mBuildingObject = new BuildingObject();
        }

        /// <summary>Sets the data.</summary>
        /// <param name="alternateKey">The alternate key.</param>
        /// <param name="currentCapacity">The current capacity.</param>
        /// <param name="actionType">Type of the action.</param>
        /// <param name="goldDelta">The gold delta.</param>
        /// <param name="gemsDelta">The gems delta.</param>
        /// <param name="placement">The placement.</param>
        public void SetData(string alternateKey, int currentCapacity, string actionType, int goldDelta, int gemsDelta, FBattlegroundPlacement placement = null)
        {
            // Add replaces values under an existing key, so a key written later wins over the same
            // key written earlier.
            this.mMetaData.SetData(this.analyticsRecord);
            this.mPlayerState.SetData(this.analyticsRecord);
            this.mNodeState.SetData(alternateKey, placement, this.analyticsRecord);
            this.mBuildingObject.SetData(alternateKey, placement, currentCapacity, this.analyticsRecord);
            // Written after the helper objects, so these three keys override any same-named key
            // they may have set.
            this.analyticsRecord.Add("action_type", actionType);
            this.analyticsRecord.Add("gold_delta", goldDelta);
            this.analyticsRecord.Add("gems_delta", gemsDelta);

            // Kept so Send can emit currency ledger events.
            this.mGoldDelta = goldDelta;
            this.mGemsDelta = gemsDelta;
        }

        /// <summary>Sends this.</summary>
        public override void Send()
        {
            // The commerce record goes out first. Then one ledger event goes out per currency with
            // a nonzero delta, carrying this record's name "building_commerce".
            base.Send();

            if (this.mGoldDelta != 0)
            {
                var ledgerEvent = new CurrencyLedgerEvent();
                ledgerEvent.SetData("Gold", string.Empty, string.Empty, this.mGoldDelta, this.analyticsRecord.RecordName);
                ledgerEvent.Send();
            }

            if (this.mGemsDelta != 0)
            {
                var ledgerEvent = new CurrencyLedgerEvent();
                ledgerEvent.SetData("Gems", string.Empty, string.Empty, this.mGemsDelta, this.analyticsRecord.RecordName);
                ledgerEvent.Send();
            }
        }
    }
}
