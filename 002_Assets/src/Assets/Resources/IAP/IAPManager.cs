/*
 * Loads in-app purchase pack definitions from an XML resource into a name map and a store-ID map,
 * and bridges FStorekit purchase and restore events to the game. BuyPack and RestorePurchases open
 * a wait dialog and store the caller's callbacks in static fields; the matching event handler
 * later updates or closes that dialog and runs the callback. All of this state is static and holds
 * one pending operation, so a new purchase or restore replaces the dialog and callbacks of an
 * earlier one. mPacks is created only in LoadXml, so Init must run before any lookup.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml;

public class FIAPManager
{
    /// <summary>
    /// Packs keyed by name; null until LoadXml runs.
    /// </summary>
    protected static Dictionary<string, FIAPPack> mPacks;
    /// <summary>
    /// Only packs with a non-empty StoreID are added, so it can hold fewer entries than mPacks.
    /// </summary>
    protected static Dictionary<string, FIAPPack> mStoreIDMap = new Dictionary<string, FIAPPack>();
    /// <summary>
    /// Counts successfully loaded packs; a pack that fails to load doesn't advance it, so the next
    /// pack receives the same ID.
    /// </summary>
    protected static int mNextID;

    protected static Action mPendingPurchaseCompleteAction;
    protected static Action mPendingPurchaseCanceledAction;

    protected static Action mPendingRestorePurchasesCompleteAction;
    protected static Action mPendingRestorePurchasesCanceledAction;

    /// <summary>
    /// Dialog for the operation in progress; handlers set it to null once they have finished with
    /// it.
    /// </summary>
    protected static FPageOkDialog mWaitDialog = null;

    public static Dictionary<string, FIAPPack> Packs
    {
        get
        {
            return mPacks;
        }
    }

    public static Dictionary<string, FIAPPack> StoreIDMap
    {
        get
        {
            return mStoreIDMap;
        }
    }

    /// <summary>
    /// Subscribes to the store events before loading the packs, so the handlers are in place once
    /// packs can be bought.
    /// </summary>
    public static bool Init()
    {
        FStorekit.PurchaseCompleteEvent += PurchaseComplete;
        FStorekit.PurchaseCanceledEvent += PurchaseCanceled;

        FStorekit.RestorePurchasesSucceededEvent += RestorePurchasesSucceeded;
        FStorekit.RestorePurchasesFailedEvent += RestorePurchasesFailed;

        return LoadXml("Data/IAPPacks");
    }

    /// <summary>
    /// Any failure, including a missing asset or bad XML, is logged and returns false instead of
    /// throwing.
    /// </summary>
    public static bool LoadXml(string filename)
    {
        XmlDocument doc = new XmlDocument();

        try
        {
            TextAsset ta = (TextAsset)Resources.Load(filename, typeof(TextAsset));
            
            doc.LoadXml(ta.text);
            XmlElement documentRoot = doc.DocumentElement;
            if (documentRoot == null)
            {
                Debug.LogError("Failed to parse IAP Packs file.");
            }
            else
            {
                return LoadXml(documentRoot);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Failed during load of IAP Packs file: " + e);
        }

        return false;
    }

    /// <summary>
    /// Rebuilds mPacks and restarts IDs at 0, then assigns sequential IDs to elements that load.
    /// Example: packs A, B and C where B fails give A ID 0 and C ID 1, and the result is false.
    /// Non-element nodes such as comments are skipped.
    /// </summary>
    public static bool LoadXml(XmlElement root)
    {
        mPacks = new Dictionary<string, FIAPPack>();
        mNextID = 0;

        bool success = true;

        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }
            FIAPPack newIAPPack = new FIAPPack();
            if (newIAPPack == null)
            {
                continue;
            }
            newIAPPack.ID = mNextID;
            bool loaded = newIAPPack.LoadXml(node as XmlElement);
            if (loaded == true)
            {
                if (mPacks.ContainsKey(newIAPPack.Name))
                {
                    Debug.LogError("Duplicate IAPPack name: " + newIAPPack.Name);
                }
                mPacks.Add(newIAPPack.Name, newIAPPack);
                if(!String.IsNullOrEmpty( newIAPPack.StoreID))
                {
                    mStoreIDMap.Add(newIAPPack.StoreID, newIAPPack);
                }
                mNextID++;
            }
            else
            {
                Debug.LogError("Error loading IAPPack name '" + newIAPPack.Name + "'.");
                success = false;
            }
        }
        // Runs after every load, so single-purchase packs the player already owns are processed
        // again.
        ApplyNonConsumablePurchases();
        return success;
    }

    public static FIAPPack GetPack(string name)
    {
        FIAPPack pack = null;
        if (mPacks.TryGetValue(name, out pack) == true)
        {
            return pack;
        }
        return null;
    }

    /// <summary>
    /// Linear scan over all packs; returns null when no pack has the ID.
    /// </summary>
    public static FIAPPack GetPack(int id)
    {
        foreach (KeyValuePair<string, FIAPPack> pair in mPacks)
        {
            if (pair.Value.ID == id)
            {
                return pair.Value;
            }
        }
        return null;
    }

    public static FIAPPack GetPackByStoreID(string storeID)
    {
        FIAPPack pack = null;
        if (mStoreIDMap.TryGetValue(storeID, out pack) == true)
        {
            return pack;
        }
        return null;
    }

    protected static void PurchaseComplete(string storeID, string base64Receipt, int quantity)
    {
        // With the server enabled, the receipt goes to the server and the save, dialog close and
        // callback wait for its completion delegate; otherwise they run at once.
        if (Valleza.Server.FServer.EnableServer)
        {
            Valleza.Server.FServer.Player.PurchaseGems(storeID, base64Receipt, quantity, delegate() {
                    FApp.PlayerData.Save();

                    if (mWaitDialog != null)
                    {
                        mWaitDialog.Close();
                        mWaitDialog = null;
                    }

                    if (mPendingPurchaseCompleteAction != null)
                    {
                        mPendingPurchaseCompleteAction();
                    }
                }
            );
        }
        else
        {
            FApp.PlayerData.Save();

            if (mWaitDialog != null)
            {
                mWaitDialog.Close();
                mWaitDialog = null;
            }

            if (mPendingPurchaseCompleteAction != null)
            {
                mPendingPurchaseCompleteAction();
            }
        }
    }

    /// <summary>
    /// Turns the wait dialog into an OK dialog with the failure text instead of closing it, then
    /// drops the reference so the player dismisses it.
    /// </summary>
    protected static void PurchaseCanceled(string storeID)
    {
        if (mWaitDialog != null)
        {
            mWaitDialog.SetButton0Visible(true);
            mWaitDialog.SetButton0Text(FLoc.GetString("OkButton"));
            mWaitDialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0; 
            mWaitDialog.SetBodyText(FLoc.GetString("PurchaseFailed"));
            mWaitDialog.TurnOffSpinner();

            mWaitDialog = null;
        }

        if (mPendingPurchaseCanceledAction != null)
        {
            mPendingPurchaseCanceledAction();
        }
    }

    /// <summary>
    /// Only single-purchase packs that player data marks as bought are passed to CheckForBuyer.
    /// </summary>
    public static void ApplyNonConsumablePurchases()
    {
        foreach (KeyValuePair<string, FIAPPack> pair in mPacks)
        {
            FIAPPack pack = pair.Value;
            if (pack.SinglePurchase == false)
            {
                continue;
            }
            if (FApp.PlayerData.HasPurchasedNonConsumableIAP(pack.Name) == true)
            {
                pair.Value.CheckForBuyer();
            }
        }
    }

    /// <summary>
    /// Returns false without opening a dialog when the name is unknown; otherwise the result is
    /// whatever pack.Buy returns.
    /// </summary>
    public static bool BuyPack(string name, Action completeAction = null, Action canceledAction = null)
    {
        FIAPPack pack = GetPack(name);
        if (pack == null)
        {
            return false;
        }

        mWaitDialog = FApp.HUD.OpenWaitDialog(FLoc.GetString("WaitForPurchaseTitle"), FLoc.GetString("WaitForPurchase"),
                                            null, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Fade, false);

        // These callbacks overwrite any from an earlier purchase still in progress.
        mPendingPurchaseCompleteAction = completeAction;
        mPendingPurchaseCanceledAction = canceledAction;

        bool success = pack.Buy();

        return success;
    }

    /// <summary>
    /// Example: a Cost of 4.99 becomes "$4.99", and the price is flagged as loaded.
    /// </summary>
    public static void FakeExternalPrices()
    {
        foreach (KeyValuePair<string, FIAPPack> pair in mPacks)
        {
            pair.Value.ExternalCostString = "$" + pair.Value.Cost.ToString();
            pair.Value.ExternalCostLoaded = true;
        }
    }

    public static string GetStoreIDForPack(string packName)
    {
        FIAPPack pack = GetPack(packName);
        if (pack == null)
        {
            return null;
        }
        return pack.StoreID;
    }

    public static void RestorePurchases(Action completeAction = null, Action canceledAction = null)
    {
        mWaitDialog = FApp.HUD.OpenWaitDialog(FLoc.GetString("RestorePurchases"), FLoc.GetString("RestorePurchasesMessage"),
                                            null, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Fade, false);
        
        mPendingRestorePurchasesCompleteAction = completeAction;
        mPendingRestorePurchasesCanceledAction = canceledAction;

        FStorekit.RestorePurchases();
    }

    /// <summary>
    /// Like a canceled purchase, the dialog is left open with an OK button and the result text.
    /// </summary>
    protected static void RestorePurchasesSucceeded()
    {
        if (mWaitDialog != null)
        {
            mWaitDialog.SetButton0Visible(true);
            mWaitDialog.SetButton0Text(FLoc.GetString("OkButton"));
            mWaitDialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0; 
            mWaitDialog.SetBodyText(FLoc.GetString("RestorePurchasesComplete"));
            mWaitDialog.TurnOffSpinner();

            mWaitDialog = null;
        }

        if (mPendingRestorePurchasesCompleteAction != null)
        {
            mPendingRestorePurchasesCompleteAction();
        }         
    }

    protected static void RestorePurchasesFailed()
    {
        if (mWaitDialog != null)
        {
            mWaitDialog.SetButton0Visible(true);
            mWaitDialog.SetButton0Text(FLoc.GetString("OkButton"));
            mWaitDialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0; 
            mWaitDialog.SetBodyText(FLoc.GetString("RestorePurchasesFailed"));
            mWaitDialog.TurnOffSpinner();

            mWaitDialog = null;
        }

        if (mPendingRestorePurchasesCanceledAction != null)
        {
            mPendingRestorePurchasesCanceledAction();
        }   
    }

    /// <summary>
    /// Writes "iap_" plus the pack name as 1 (bought) or 0 for each single-purchase pack, and adds
    /// nothing when packs were never loaded.
    /// </summary>
    public static void AddNonConsumableStats(Dictionary<string, object> info)
    {
        if (mPacks == null)
        {
            return;
        }

        foreach (KeyValuePair<string, FIAPPack> pair in mPacks)
        {
            FIAPPack pack = pair.Value;
            if (pack.SinglePurchase == false)
            {
                continue;
            }
            info["iap_" + pack.Name] = FApp.PlayerData.HasPurchasedNonConsumableIAP(pack.Name) ? 1 : 0;
        }
    }
}
