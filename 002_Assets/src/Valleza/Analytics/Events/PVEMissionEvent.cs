namespace Valleza.Analytics.Events
{
    using System.Collections.Generic;
    using Valleza.Analytics.Objects;
    using Valleza.Server.Data;
    using Valleza.Shared.Data;
    using UnityEngine;

    /// <summary>The PVE Mission event.</summary>
    public class PVEMissionEvent : GenericEvent
    {
        /// <summary>The meta data.</summary>
        private MetaDataObject mMetaData;

        /// <summary>The player state.</summary>
        private PlayerStateObject mPlayerState;

        /// <summary>The battle state.</summary>
        private BattleStateObject mBattleState;

        /// <summary>The node state.</summary>
        private NodeStateObject mNodeState;

        /// <summary>The item group.</summary>
        private ItemGroupObject mItemGroup;

        /// <summary>Initializes a new instance of the <see cref="PVEMissionEvent" /> class.</summary>
        public PVEMissionEvent()
            : base("pve_mission")
        {
            this.mMetaData = new MetaDataObject();
            this.mPlayerState = new PlayerStateObject();
            this.mBattleState = new BattleStateObject();
            this.mNodeState = new NodeStateObject();
            this.mItemGroup = new ItemGroupObject();
        }

        /// <summary>Sets the battle state data.</summary>
        /// <param name="userId">The user id.</param>
        /// <param name="attackerId">The attacker id.</param>
        /// <param name="durationSecs">The duration secs.</param>
        /// <param name="attacker">The attacker.</param>
        /// <param name="defender">The defender.</param>
        public void SetBattleStateData(string userId, string attackerId, float durationSecs, FPlayer attacker, FPlayer defender)
        {
            // Battle fields are written only by this call, not by SetData. If it is never called,
            // the record goes out without them.
            this.mBattleState.SetData(userId, attackerId, durationSecs, attacker, defender, this.analyticsRecord);
        }

        /// <summary>Sets the data.</summary>
        /// <param name="alternateKey">The alternate key.</param>
        /// <param name="win">The win.</param>
        /// <param name="itemGroup">The item Group.</param>
        /// <param name="startComplete">The start complete.</param>
        public void SetData(string alternateKey, bool win, Dictionary<string, int> itemGroup, string startComplete)
        {
            this.mMetaData.SetData(this.analyticsRecord);
            this.mPlayerState.SetData(this.analyticsRecord);
            this.mNodeState.SetData(alternateKey, null, this.analyticsRecord);
            this.mItemGroup.SetData("loot_collected", itemGroup, this.analyticsRecord);
            // The outcome is written as 1 or 0 rather than as a boolean.
            this.analyticsRecord.Add("did_attacker_win", win ? 1 : 0);
            this.analyticsRecord.Add("start_complete", startComplete);
        }

        /// <summary>Sends this.</summary>
        public override void Send()
        {
            base.Send();

            if (this.mItemGroup.mData != null)
            {
                // Loot is logged as gains: each looted item gets its own ledger entry with a
                // positive quantity and pve_mission as its action. Gold in the loot is logged like
                // any other item here, unlike in the PVP battle event.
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
