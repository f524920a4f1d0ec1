namespace Valleza.Analytics.Events
{
    using Valleza.Analytics.Objects;
    using Valleza.Shared.Data;
    using UnityEngine;

    /// <summary>The New PVP opponent.</summary>
    public class NewPVPOpponent : GenericEvent
    {
        /// <summary>The meta data.</summary>
        private MetaDataObject mMetaData;

        /// <summary>The player state.</summary>
        private PlayerStateObject mPlayerState;

        /// <summary>The opponent object.</summary>
        private OpponentObject mOpponentObject;

        /// <summary>The node state.</summary>
        private NodeStateObject mNodeState;

        /// <summary>the gold cost..</summary>
        private int mGoldCost;

        /// <summary>Initializes a new instance of the <see cref="NewPVPOpponent" /> class.</summary>
        public NewPVPOpponent()
            : base("new_pvp_opponent")
        {
            this.mMetaData = new MetaDataObject();
            this.mPlayerState = new PlayerStateObject();
            this.mOpponentObject = new OpponentObject();
            this.mNodeState = new NodeStateObject();
        }

        /// <summary>Sets the data.</summary>
        /// <param name="alternateKey">The alternate key.</param>
        /// <param name="goldCost">The gold cost.</param>
        /// <param name="opponent">The opponent.</param>
        public void SetData(string alternateKey, int goldCost, HumanOpponent opponent)
        {
            this.mMetaData.SetData(this.analyticsRecord);
            this.mPlayerState.SetData(this.analyticsRecord);
            this.mOpponentObject.SetData(opponent, this.analyticsRecord);
            this.mNodeState.SetData(alternateKey, null, this.analyticsRecord);
            // gold_cost is written to this record as given, even when it is zero.
            this.analyticsRecord.Add("gold_cost", goldCost);
            this.mGoldCost = goldCost;
        }

        /// <summary>Sends this.</summary>
        public override void Send()
        {
            base.Send();
            // Only a positive cost produces a ledger entry, and it is logged as a loss: a cost of
            // 100 becomes Gold -100, with new_pvp_opponent as its action.
            if (this.mGoldCost > 0)
            {
                var ledger = new CurrencyLedgerEvent();
                ledger.SetData("Gold", string.Empty, string.Empty, -this.mGoldCost, this.analyticsRecord.RecordName);
                ledger.Send();
            }
        }
    }
}
