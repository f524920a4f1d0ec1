/*
 * Records a hero upgrade purchase and, on send, logs each spent item and the gold cost as negative
 * currency-ledger entries. Two SetData overloads fill the record, one from a card and one from a
 * battleground placement; the placement form passes no item dictionary. SetCard adds player and
 * hero state alone, with no metadata or costs. One of the setters must run before Send, which
 * reads the item group and gold cost they store.
 */
namespace Valleza.Analytics.Events
{
    using System.Collections.Generic;
    using Valleza.Analytics.Objects;
    using Valleza.Server.Data;
    using UnityEngine;

    /// <summary>The Hero Commerce event.</summary>
    public class HeroCommerceEvent : GenericEvent
    {
        /// <summary>The Gold Cost.</summary>
        public int mGoldCost;

        /// <summary>The meta data.</summary>
        private MetaDataObject mMetaData;

        /// <summary>The player state.</summary>
        private PlayerStateObject mPlayerState;

        /// <summary>The hero state.</summary>
        private HeroStateObject mHeroState;

        /// <summary>The item group.</summary>
        private ItemGroupObject mItemGroup;

        /// <summary>Initializes a new instance of the <see cref="HeroCommerceEvent" /> class.</summary>
        public HeroCommerceEvent()
            : base("hero_commerce")
        {
            this.mMetaData = new MetaDataObject();
            this.mPlayerState = new PlayerStateObject();
            this.mHeroState = new HeroStateObject();
            this.mItemGroup = new ItemGroupObject();
        }

        /// <summary>Sets the data.</summary>
        /// <param name="hero">The hero.</param>
        /// <param name="goldCost">The gold cost.</param>
        /// <param name="itemGroup">The item group.</param>
        public void SetData(FCard hero, int goldCost, Dictionary<string, int> itemGroup)
        {
            this.mMetaData.SetData(this.analyticsRecord);
            // With no hero, only metadata, item cost and gold cost reach the record, and player
            // and hero state are skipped.
            if (hero != null)
            {
                this.mPlayerState.SetData(this.analyticsRecord);
                this.mHeroState.SetData(hero, this.analyticsRecord);
            }

            // Kept under cost_to_upgrade and reused by Send to emit one ledger event per item.
            this.mItemGroup.SetData("cost_to_upgrade", itemGroup, this.analyticsRecord);
            this.analyticsRecord.Add("gold_cost", goldCost);
            this.mGoldCost = goldCost;
        }

        /// <summary>Sets the data.</summary>
        /// <param name="placement">The placement.</param>
        /// <param name="goldCost">The gold cost.</param>
        public void SetData(FBattlegroundPlacement placement, int goldCost)
        {
            this.mMetaData.SetData(this.analyticsRecord);
            if (placement != null)
            {
                this.mPlayerState.SetData(this.analyticsRecord);
                this.mHeroState.SetData(placement, this.analyticsRecord);
            }

            // No item dictionary is given here, so the upgrade cost is carried by goldCost alone.
            this.mItemGroup.SetData("cost_to_upgrade", null, this.analyticsRecord);
            this.analyticsRecord.Add("gold_cost", goldCost);
            this.mGoldCost = goldCost;
        }

        /// <summary>Sets the card.</summary>
        /// <param name="hero">The hero.</param>
        public void SetCard(FCard hero)
        {
            if (hero != null)
            {
                this.mPlayerState.SetData(this.analyticsRecord);
                this.mHeroState.SetData(hero, this.analyticsRecord);
            }
        }

        /// <summary>Sends this.</summary>
        public override void Send()
        {
            base.Send();
            if (this.mItemGroup.mData != null)
            {
                foreach (var kvp in this.mItemGroup.mData)
                {
                    var ledgerEvent = new CurrencyLedgerEvent();
                    // Costs are negated so the ledger shows spending: a cost of 3 for an item
                    // becomes a quantity of -3.
                    ledgerEvent.SetData(kvp.Key, string.Empty, string.Empty, -kvp.Value, this.analyticsRecord.RecordName);
                    ledgerEvent.Send();
                }
            }

            // Gold is logged only for a positive cost. With goldCost 50 the ledger gets Gold with
            // -50, and a cost of zero or less logs nothing.
            if (this.mGoldCost > 0)
            {
                var ledgerEvent = new CurrencyLedgerEvent();
                ledgerEvent.SetData("Gold", string.Empty, string.Empty, -mGoldCost, this.analyticsRecord.RecordName);
                ledgerEvent.Send();
            }
        }
    }
}
