using System;
using System.Collections.Generic;
using System.Collections;
using Valleza.Analytics.Events;
using UnityEngine;

/// <summary>
/// Static bridge between the Google Play billing plugin and the game's IAP packs. Results reach the
/// game only through the static events, and both restoring and pending receipts run through one
/// inventory query.
/// </summary>
public class FStorekit
{
    protected static string mLastPurchaseRequestID = null;
    protected static bool mRestoringPurchases;

    public static event Action PricesUpdatedEvent;
    public static event Action<string, string, int> PurchaseCompleteEvent;
    public static event Action<string> PurchaseCanceledEvent;
    public static event Action RestorePurchasesSucceededEvent;
    public static event Action RestorePurchasesFailedEvent;

    private static AndroidJavaClass mAppObject = new AndroidJavaClass("com.belrelin.theincorruptibles.VallezaApplication"); 

    // Logs out a message labeled with the IAP debug label.
    
    [System.Diagnostics.Conditional("DEBUG_IAP")]
    public static void Log(string str)
    {
    }

    public static bool Available
    {
        get { return true; }
    }

    public static void Init()
    {
        // listen to relevant events
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += GooglePlayPurchaseCompleteAwaitingVerificationEvent;
        GoogleIABManager.billingSupportedEvent += GooglePlayBillingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent += GooglePlayBillingNotSupportedEvent;
        GoogleIABManager.queryInventorySucceededEvent += GooglePlayQueryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent += GooglePlayQueryInventoryFailedEvent;
        GoogleIABManager.purchaseFailedEvent += GooglePlayPurchaseFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent += GooglePlayConsumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent += GooglePlayConsumePurchaseFailedEvent;
        
        // initialize the plugin
        GoogleIAB.init(FVersionInfo.GooglePlayPublicKey);

        // The inventory query runs at start-up too, so purchases left unconsumed are resolved on
        // launch. This also raises the restore events once the query returns.
        ProcessPendingReceipts();
    }

    // This is called when a purchase event is reporting successful from the Google Play side.

    public static void GooglePlayPurchaseSucceededEvent(GooglePurchase purchase)
    {
        string storeID = purchase.productId;

        // Previous behavior assumed all transactions were
        // consumable.  A flag on FIAPPack details makes the asset
        // a one-time purchase IAP.
        FIAPPack pack = FIAPManager.GetPackByStoreID(storeID);
        // Single-purchase packs are granted straight away without consuming. Consumable ones are
        // granted only after GooglePlayConsumePurchaseSucceededEvent, so a failed consume grants
        // nothing.
        if (pack != null && pack.SinglePurchase)
        {
            PurchaseComplete(storeID, purchase.signature, false);
        }
        else
        {
            GoogleIAB.consumeProduct(storeID);
        }
    }

    // In the future, when we have a server to verify we can implement this to perform the server call there.

    public static void GooglePlayServerVerifySucceededEvent(string storeID, string signature, bool isRestore)
    {
        // Previous behavior assumed all transactions were
        // consumable.  A flag on FIAPPack details makes the asset
        // a one-time purchase IAP.
        FIAPPack pack = FIAPManager.GetPackByStoreID(storeID);

        if (pack != null && pack.SinglePurchase)
        {
            PurchaseComplete(storeID, signature, isRestore);
        }
        else
        {
            GoogleIAB.consumeProduct(storeID);
        }
    }

    // This is called when a purchase event fails with the Google Play flow.

    public static void GooglePlayPurchaseFailedEvent(string error, int response)
    {
        GooglePlayPurchaseFailedEventInternal(error, response, false);
    }

    public static void GooglePlayPurchaseFailedEventInternal(string error, int response, bool fromInventory)
    {
        // The failure carries no product ID, so it is charged to the last ID passed to Purchase.
        // PurchaseCanceled ignores it when no valid ID was requested yet.
        PurchaseCanceled(mLastPurchaseRequestID, error);

        if (!fromInventory)
        {
            // After a failed purchase, inventory is queried so that an owned but unconsumed item
            // still gets resolved. Passing fromInventory as true skips this step.
            ProcessPendingReceipts();
        }
    }

    public static void GooglePlayConsumePurchaseSucceededEvent(GooglePurchase purchase)
    {
        string storeID = purchase.productId;

        // can have null signatures :(
        string signature = "12345";
        // Without a signature from the consume result, a fixed non-empty string is passed on as
        // the receipt.
        if (!string.IsNullOrEmpty(purchase.signature))
        {
            signature = purchase.signature;
        }

        PurchaseComplete(storeID, signature, false);
    }

    public static void GooglePlayConsumePurchaseFailedEvent(string error)
    {
        PurchaseCanceled(mLastPurchaseRequestID, error);
    }

    public static void GooglePlayBillingSupportedEvent()
    {
        GooglePlayQueryInventory();
    }

    public static void GooglePlayQueryInventory()
    {
        // get all store IDs from packs

        List<string> storeIDs = new List<string>();

        foreach (KeyValuePair<string, FIAPPack> pair in FIAPManager.Packs)
        {
            FIAPPack pack = pair.Value;

            // Packs without a store ID are not queried.
            if (!string.IsNullOrEmpty(pack.StoreID))
            {
                storeIDs.Add(pack.StoreID);
            }
        }

        GoogleIAB.queryInventory(storeIDs.ToArray());
    }

    public static void GooglePlayBillingNotSupportedEvent(string error)
    {
    }

    public static void GooglePlayQueryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skuInfos)
    {
        // Use the current phone locale for its currency formatted string.
        string currencyNamePrepend = mAppObject.CallStatic<string>("GetCurrencyGuess") + "?";

        // load up arrays of the data and call this one

        List<string> idList = new List<string>();
        List<string> priceList = new List<string>();
        List<string> currencyList = new List<string>();
        List<float> priceValueList = new List<float>();

        foreach (GoogleSkuInfo skuInfo in skuInfos)
        {
            // skip entries with invalid data.

            if (string.IsNullOrEmpty(skuInfo.productId) || string.IsNullOrEmpty(skuInfo.price))
            {
                continue;
            }

            idList.Add(skuInfo.productId);
            priceList.Add(skuInfo.price);
            priceValueList.Add(FUtil.HackyGetFloatFromCurrency(skuInfo.price));

            currencyList.Add(currencyNamePrepend);
        }

        ProductsFetched(idList.ToArray(), priceList.ToArray(), currencyList.ToArray(), priceValueList.ToArray());

        // process pending receipts; single purchase items that were
        // already purchased are skipped.

        if (purchases != null)
        {
            foreach (GooglePurchase pending in purchases)
            {
                FIAPPack pack = FIAPManager.GetPackByStoreID(pending.productId);
                if (pack == null)
                {
                    continue;
                }
                
                // When an item is single purchase, ignore (don't verify if this is something already purchased)
                if (pack != null && FApp.PlayerData.HasPurchasedNonConsumableIAP(pack.Name))
                {
                    continue;
                }
               
                GooglePlayPurchaseCompleteAwaitingVerificationInternal(pending.originalJson, pending.signature, true);
            }
        }

        // Restore completion fires after every successful query, including those from Init and
        // from failed purchases, and each time it saves player data.
        mRestoringPurchases = false;
        RestorePurchasesComplete();
    }

    public static void GooglePlayQueryInventoryFailedEvent(string error)
    {
        mRestoringPurchases = false;
        RestorePurchasesFailed(error);
    }

    public static void GooglePlayPurchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
    {
        GooglePlayPurchaseCompleteAwaitingVerificationInternal(purchaseData, signature, false);
    }

    // One thing to note, restoring purchases out of the box CANNOT tell you the item is consumable or not.
    // We need to check our own pricing information before processing those, or we'll just spend a ton of time
    // in failure messages.

    public static void GooglePlayPurchaseCompleteAwaitingVerificationInternal(string purchaseData, string signature, bool fromInventory)
    {
        var dict = MiniJsonExtensions.dictionaryFromJson(purchaseData);
        string storeID = string.Empty;
        // Without a productId key, storeID stays empty and is still passed on.
        if (dict.ContainsKey("productId"))
        {
            storeID = dict["productId"].ToString();
        }

        GooglePlayServerVerifySucceededEvent(storeID, signature, false);
    }

    public static void SetAllPricing(string name, bool loaded)
    {
        foreach (KeyValuePair<string, FIAPPack> pair in FIAPManager.StoreIDMap)
        {
            // Writes the same cost string and loaded flag onto every pack in StoreIDMap.
            pair.Value.ExternalCostString = name;
            pair.Value.ExternalCostLoaded = loaded;
        }
    }

    /// <summary>
    /// Grants the purchase after a two-second delay without going through the billing plugin.
    /// </summary>
    public static IEnumerator MakeFakePurchase(string storeID)
    {
        yield return new WaitForSeconds(2.0f);
        PurchaseComplete(storeID, "12345", false);
    }

    public static IEnumerator FakeRestorePurchases()
    {
        yield return new WaitForSeconds(2.0f);

        if (FRandom.Generic.RangeInt(0, 1) == 0)
        {
            RestorePurchasesFailed("fake failure");
        }
        else
        {
            RestorePurchasesComplete();
        }
    }

    public static void Purchase(string storeID)
    {
        // Kept so that failure callbacks, which carry no product ID, can be matched to this
        // request. Every request sends a new GUID as its payload.
        mLastPurchaseRequestID = storeID;

        System.Guid guid = System.Guid.NewGuid();
        GoogleIAB.purchaseProduct(storeID, guid.ToString());
    }

    public static void RestorePurchases()
    {
        mRestoringPurchases = true;
        GooglePlayQueryInventory();
    }

    public static bool IsNonConsumablePurchased(string storeID)
    {
        if (string.IsNullOrEmpty(storeID))
        {
            return false;
        }
       
        return false;
    }

    // The store reported an error for products being fetched.

    public static void ProductsFetchFailed()
    {
    }

    // store has reported successful product event
    public static void ProductsFetched(string[] idList, string[] priceList, string[] currencyList, float[] priceValueList)
    {
        // The four arrays are read as parallel columns. If any length differs, nothing is applied
        // and PricesUpdated is not raised.
        if (idList.Length != priceList.Length
            || idList.Length != currencyList.Length
            || idList.Length != priceValueList.Length)
        {
            return;
        }

        for (int ii = 0; ii < idList.Length; ++ii)
        {
            string storeID = idList[ii];

            FIAPPack pack = FIAPManager.GetPackByStoreID(storeID);
            if (pack == null)
            {
                continue;
            }

            pack.ExternalCostString = priceList[ii];
            pack.ISOCurrencyCode = currencyList[ii];
            // Cost takes the number parsed from the localized price string.
            pack.Cost = priceValueList[ii];
            pack.ExternalCostLoaded = true;
        }

        PricesUpdated();
    }

    public static void PricesUpdated()
    {
        if (PricesUpdatedEvent != null)
        {
            PricesUpdatedEvent();
        }
    }

    public static void ApplePurchaseComplete(string storeID, int repurchase)
    {
    }

    public static void PurchaseComplete(string storeID, string base64Receipt, bool repurchase)
    {
        FIAPPack pack = FIAPManager.GetPackByStoreID(storeID);
        
        if (pack == null)
        {
            return;
        }

        // Apply's result decides whether listeners hear completion or cancellation. The analytics
        // event is sent either way and is marked as successful.
        bool appliedRewards = pack.Apply(repurchase, false);

        string resourceType = string.Empty;
        
        if (pack.Item == FIAPPack.Items.Gems)
        {
            resourceType = "Gems";
        }

        PurchaseAttemptEvent pae = new PurchaseAttemptEvent();
        pae.SetData(
            resourceType,
            Mathf.RoundToInt(pack.Cost),
            pack.ExternalCostString,
            pack.ISOCurrencyCode,
            pack.ItemCount,
            storeID,
            !pack.SinglePurchase,
            FApp.UtcNow.ToString("o"),
            FLoc.GetString("StoreItem." + pack.Name + ".Details", false),
            true,
            false,
            false,
            base64Receipt,
            string.Empty);
        pae.Send();

        if (appliedRewards)
        {
            if (PurchaseCompleteEvent != null)
            {
                PurchaseCompleteEvent(storeID, base64Receipt, pack.ItemCount);
            }
            
        }
        else
        {
            // Pack for some reason didn't apply.

            if (PurchaseCanceledEvent != null)
            {
                PurchaseCanceledEvent(storeID);
            }
        }
    }

    public static void PurchaseCanceled(string storeID, string error)
    {
        // IDs rejected by FUtil.Valid or without a pack return silently, so no cancel event or
        // analytics is sent for them.
        if (!FUtil.Valid(storeID))
        {
            return;
        }

        FIAPPack pack = FIAPManager.GetPackByStoreID(storeID);

        if (pack == null)
        {
            return;
        }

        pack.CancelPurchase();

        // mixpanel
        string resourceType = string.Empty;
        
        switch (pack.Item)
        {
            case FIAPPack.Items.Gems:
                resourceType = "Gems";
                break;
        }

        PurchaseAttemptEvent pae = new PurchaseAttemptEvent();
        pae.SetData(
            resourceType,
            Mathf.RoundToInt(pack.Cost),
            pack.ExternalCostString,
            pack.ISOCurrencyCode,
            pack.ItemCount,
            storeID,
            !pack.SinglePurchase,
            FApp.UtcNow.ToString("o"),
            FLoc.GetString("StoreItem." + pack.Name + ".Details", false),
            false,
            false,
            false,
            string.Empty,
            error);
        pae.Send();

        if (PurchaseCanceledEvent != null)
        {
            PurchaseCanceledEvent(storeID);
        }
    }

    // store has reported that restore actions have completed

    public static void RestorePurchasesComplete()
    {
        // Data is saved before listeners are told, so restored grants are persisted first.
        FApp.PlayerData.Save(true, null);

        if (RestorePurchasesSucceededEvent != null)
        {
            RestorePurchasesSucceededEvent();
        }
    }

    // Something bad happened reportedly while restoring purchases.

    public static void RestorePurchasesFailed(string errorString)
    {
        if (RestorePurchasesFailedEvent != null)
        {
            RestorePurchasesFailedEvent();
        }
    }

    // Called when app attempts to verify a receipt...in which case, make sure we verify the receipt
    // against the right server.

    public static void ServerURLUpdated()
    {
    }

    /// <summary>
    /// Pending receipts have no query of their own; the inventory check that restoring uses
    /// resolves them too.
    /// </summary>
    public static void ProcessPendingReceipts()
    {
        // Pending transactions are checked after a inventory check.  This means
        // if there are pending transactions they will resolve will apply them if they
        // are consumable.

        RestorePurchases();
    }
}
