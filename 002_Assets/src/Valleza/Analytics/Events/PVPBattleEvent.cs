namespace Valleza.Analytics.Events
{
    using System;
    using System.Collections.Generic;
    using Valleza.Analytics.Objects;
    using Valleza.Server.Data;
    using Valleza.Shared.Data;
    using UnityEngine;

    /// <summary>The PVP Battle event.</summary>
    public class PVPBattleEvent : GenericEvent
    {
        /// <summary>the gold earned.</summary>
        public int mGoldEarned;

        /// <summary>The meta data.</summary>
        private MetaDataObject mMetaData;

        /// <summary>The player state.</summary>
        private PlayerStateObject mPlayerState;

        /// <summary>The battle state.</summary>
        private BattleStateObject mBattleState;

        /// <summary>The node state.</summary>
        private NodeStateObject mNodeState;

        /// <summary>The opponent object.</summary>
        private OpponentObject mOpponentObject;

        /// <summary>The item group.</summary>
        private ItemGroupObject mItemGroup;

        /// <summary>Initializes a new instance of the <see cref="PVPBattleEvent" /> class.</summary>
        public PVPBattleEvent()
            : base("pvp_battle")
        {
            this.mMetaData = new MetaDataObject();
            this.mPlayerState = new PlayerStateObject();
            this.mBattleState = new BattleStateObject();
            this.mNodeState = new NodeStateObject();
            this.mOpponentObject = new OpponentObject();
            this.mItemGroup = new ItemGroupObject();
        }

        /// <summary>Gets the battle state.</summary>
        /// <value>The battle state.</value>
        public BattleStateObject BattleState
        {
            // Exposed so callers can reach the battle state object directly, in addition to
            // SetBattleStateData.
            get
            {
                return this.mBattleState;
            }
        }

        /// <summary>Sets the battle state data.</summary>
        /// <param name="userId">The user id.</param>
        /// <param name="attackerId">The attacker id.</param>
        /// <param name="durationSecs">The duration secs.</param>
        /// <param name="attacker">The attacker.</param>
        /// <param name="defender">The defender.</param>
        public void SetBattleStateData(string userId, string attackerId, float durationSecs, FPlayer attacker, FPlayer defender)
        {
            this.mBattleState.SetData(userId, attackerId, durationSecs, attacker, defender, this.analyticsRecord);
        }

        /// <summary>Sets the data.</summary>
        /// <param name="alternateKey">The alternate key.</param>
        /// <param name="win">The win.</param>
        /// <param name="medalsWon">The medals won.</param>
        /// <param name="goldEarned">Gold earned.</param>
        /// <param name="itemGroup">The item Group.</param>
        /// <param name="startComplete">The start complete.</param>
        /// <param name="opponent">The opponent.</param>
        public void SetData(string alternateKey, bool win, int medalsWon, int goldEarned, Dictionary<string, int> itemGroup, string startComplete, HumanOpponent opponent)
        {
            this.mMetaData.SetData(this.analyticsRecord);
            this.mPlayerState.SetData(this.analyticsRecord);
            this.mNodeState.SetData(alternateKey, null, this.analyticsRecord);
            this.mOpponentObject.SetData(opponent, this.analyticsRecord);
            this.mItemGroup.SetData("loot_collected", itemGroup, this.analyticsRecord);
            this.analyticsRecord.Add("did_attacker_win", win ? 1 : 0);
            this.analyticsRecord.Add("medals_won", medalsWon);
            this.analyticsRecord.Add("gold_earned", goldEarned);
            this.analyticsRecord.Add("start_complete", startComplete);

            // Kept for Send, where a positive value replaces any gold found in the loot.
            this.mGoldEarned = goldEarned;
        }

        /// <summary>Sends this.</summary>
        public override void Send()
        {
            base.Send();

            if (this.mItemGroup.mData != null)
            {
                foreach (var kvp in this.mItemGroup.mData)
                {
                    // When gold earned is positive, gold loot keys are skipped so that gold is not
                    // counted twice. The single entry after the loop carries gold_earned instead.
                    // Matching is exact and case-sensitive: only "Resource.Gold" and "Gold" are
                    // caught.
                    if ((kvp.Key.Equals("Resource.Gold") || kvp.Key.Equals("Gold")) && this.mGoldEarned > 0)
                    {
                        continue;
                    }

                    var ledger = new CurrencyLedgerEvent();
                    ledger.SetData(kvp.Key, string.Empty, string.Empty, kvp.Value, this.analyticsRecord.RecordName);
                    ledger.Send();
                }
            }

            // Example: loot {Resource.Gold: 200, Resource.Wood: 30} with 250 gold earned gives
            // Wood 30 and Gold 250. With 0 gold earned it gives Gold 200 and Wood 30, because the
            // ledger event trims the prefix.
            if (this.mGoldEarned > 0)
            {
                var ledger = new CurrencyLedgerEvent();
                ledger.SetData("Gold", string.Empty, string.Empty, mGoldEarned, this.analyticsRecord.RecordName);
                ledger.Send();
            }
        }
    }
}
