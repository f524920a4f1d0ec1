/*
 * Copies one in-app purchase attempt into a record, one snake_case key per argument, with the
 * record passed last.
 */
namespace Valleza.Analytics.Objects
{
    using ValviLix.Analytics;

    public class IAPSkuObject
    {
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
            string errorData,
            IAnalyticsRecord analyticsRecord)
        {
            analyticsRecord.Add("currency_name", currencyName);
            // The cost is recorded as the int given, without conversion.
            analyticsRecord.Add("usd_cost", usdCost);
            analyticsRecord.Add("pricing_tier", pricingTier);
            analyticsRecord.Add("purchase_currency_code", purchaseCurrencyCode);
            analyticsRecord.Add("quantity", quantity);
            analyticsRecord.Add("sku", sku);
            // Flags are stored as 1 or 0 rather than as booleans, as are the three success and
            // validation flags below.
            analyticsRecord.Add("is_consumable", isConsumable ? 1 : 0);
            analyticsRecord.Add("store_confirmation_time", storeConfirmationTime);
            analyticsRecord.Add("display_name", displayName);
            analyticsRecord.Add("attempt_did_succeed", attemptDidSucceed ? 1 : 0);
            analyticsRecord.Add("did_try_to_validate", didTryToValidate ? 1 : 0);
            analyticsRecord.Add("did_validate_successfully", didValidateSuccessfully ? 1 : 0);
            // The receipt and error text are added as given, with no trimming or checks here.
            analyticsRecord.Add("iap_receipt", iapReceipt);
            analyticsRecord.Add("error_data", errorData);
        }
    }
}
