namespace Valleza.Analytics.Events
{
    using UnityEngine;

    using Valleza.Analytics.Objects;

    /// <summary>The Purchase Attempt event.</summary>
    public class PurchaseAttemptEvent : GenericEvent
    {
        /// <summary>The meta data.</summary>
        private MetaDataObject mMetaData;

        /// <summary>The player state.</summary>
        private PlayerStateObject mPlayerState;

        /// <summary>The IAP sku state.</summary>
        private IAPSkuObject mIAPObject;

        /// <summary>Initializes a new instance of the <see cref="PurchaseAttemptEvent" /> class.</summary>
        public PurchaseAttemptEvent()
            : base("purchase_attempt")
        {
            this.mMetaData = new MetaDataObject();
            this.mPlayerState = new PlayerStateObject();
            this.mIAPObject = new IAPSkuObject();
        }

        /// <summary>Sets the data.</summary>
        /// <param name="currencyName">Name of the currency.</param>
        /// <param name="usdCost">The USD cost.</param>
        /// <param name="pricingTier">The pricing tier.</param>
        /// <param name="purchaseCurrencyCode">The purchase currency code.</param>
        /// <param name="quantity">The quantity.</param>
        /// <param name="sku">The SKU.</param>
        /// <param name="isConsumable">If set to <c>true</c> is consumable.</param>
        /// <param name="storeConfirmationTime">The store confirmation time.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="attemptDidSucceed">If set to <c>true</c> attempt did succeed.</param>
        /// <param name="didTryToValidate">If set to <c>true</c> did try to validate.</param>
        /// <param name="didValidateSuccessfully">If set to <c>true</c> did validate successfully.</param>
        /// <param name="iapReceipt">The iap receipt.</param>
        /// <param name="errorData">The error data.</param>
        public void SetData(
            string currencyName,
            int usdCost,
            string pricingTier,
            string purchaseCurrencyCode,
            int quantity,
            string sku,
            bool isConsumable,
            string storeConfirmationTime,
            string displayName,
            bool attemptDidSucceed,
            bool didTryToValidate,
            bool didValidateSuccessfully,
            string iapReceipt,
            string errorData)
        {
            // Meta and player fields are captured when SetData runs, so balances reflect that
            // moment.
            this.mMetaData.SetData(this.analyticsRecord);
            this.mPlayerState.SetData(this.analyticsRecord);
            // The argument order must match IAPSkuObject.SetData exactly. Three bools sit side by
            // side, along with several strings, so a swap would still compile and silently
            // mislabel fields.
            this.mIAPObject.SetData(
                currencyName,
                usdCost,
                pricingTier,
                purchaseCurrencyCode,
                quantity,
                sku,
                isConsumable,
                storeConfirmationTime,
                displayName,
                attemptDidSucceed,
                didTryToValidate,
                didValidateSuccessfully,
                iapReceipt,
                errorData,
                this.analyticsRecord);
        }

        /// <summary>Sends this.</summary>
        public override void Send()
        {
            // Only this record goes out; a purchase attempt sends no currency_ledger entries,
            // whether it succeeded or not.
            base.Send();
        }
    }
}
