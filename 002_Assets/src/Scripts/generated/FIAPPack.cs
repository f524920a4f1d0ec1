/*
 * Describes one store pack, loaded from an XML element: its display data, store identifier, what
 * it grants and how many. It also lists the component packs of a bundle. Buy hands the store
 * identifier to FStorekit. Apply grants the contents to FApp.PlayerData, records single purchases,
 * logs a purchase event to FMixpanel unless it is a repurchase, and saves. Bundle packs
 * (Specials1–5) grant by looking up their listed component packs in FIAPManager and applying each
 * one.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

[Serializable]
public class FIAPPack
{
    public enum Items
    {
        None,
        Gems,
        SpecialsCardPack,
        Specials1,
        Specials2,
        Specials3,
        Specials4,
        Specials5
    }

    protected int mID;
    protected string mName;
    protected string mVisibleName;
    protected string mDetails;
    protected string mIcon;
    protected string mBackground;
    protected float mCost;
    protected Items mItem;
    protected int mItemCount;

    protected string mSortKey;
    protected List<string> mSpecialOfferItems;

    public FIAPPack()
    {
    }

    public int ID
    {
        get { return mID; }

        set { mID = value; }
    }

    public string Name
    {
        get { return mName; }

        set { mName = value; }
    }

    public string VisibleName
    {
        get { return mVisibleName; }

        set { mVisibleName = value; }
    }

    public string Details
    {
        get { return mDetails; }

        set { mDetails = value; }
    }

    public string Icon
    {
        get { return mIcon; }

        set { mIcon = value; }
    }

    public string Background
    {
        get { return mBackground; }

        set { mBackground = value; }
    }

    public float Cost
    {
        get { return mCost; }

        set { mCost = value; }
    }

    public Items Item
    {
        get { return mItem; }

        set { mItem = value; }
    }

    public int ItemCount
    {
        get { return mItemCount; }

        set { mItemCount = value; }
    }

    public string SortKey
    {
        get { return mSortKey; }

        set { mSortKey = value; }
    }

    public string StoreID { get; set; }
    public string ExternalCostString { get; set; }
    public bool ExternalCostLoaded { get; set; }
    public bool ShowInventory { get; set; }
    public bool SinglePurchase { get; set; }
    public bool ShowInStore { get; set; }
    public string Prereq { get; set; }
    public string ISOCurrencyCode { get; set; }
    public List<string> SpecialOfferItems
    {
        get { return mSpecialOfferItems; }
    }

    /// <summary>
    /// Returns false only when Name is missing or empty. Every other attribute falls back to a
    /// default or logs an error. mID is not read here; it appears in the error text as already set
    /// on the pack.
    /// </summary>
    public bool LoadXml(XmlElement root)
    {
        mName = root.GetAttribute("Name");
        if (string.IsNullOrEmpty(mName))
        {
            Debug.LogError("Invalid Name specified for IAPPackID=" + mID);
            return false;
        }

        mIcon = root.GetAttribute("Icon");
        if (string.IsNullOrEmpty(mIcon))
        {
            // Packs without an icon show a fallback icon image.
            mIcon = "Crossmark.png";
        }

        mBackground = root.GetAttribute("Background");
        mSortKey = root.GetAttribute("SortKey");
        if (string.IsNullOrEmpty(mSortKey))
        {
            mSortKey = mCost.ToString();
        }

        ShowInStore = root.GetAttrib("ShowInStore", false);

        // Only the attribute's presence counts, so any value, even "false", turns the flag on.
        // SinglePurchase below works the same way.
        if (root.HasAttribute("ShowInventory"))
        {
            ShowInventory = true;
        }
        else
        {
            ShowInventory = false;
        }

        if (root.HasAttribute("SinglePurchase"))
        {
            SinglePurchase = true;
        }
        else
        {
            SinglePurchase = false;
        }

        // Cost defaults to 1 when the attribute is absent.
        mCost = root.GetAttrib("Cost", 1f);

        string buff = root.GetAttribute("Item");
        
        if (string.IsNullOrEmpty(buff) == false)
        {
            // Enum.IsDefined matches member names case-sensitively: "Gems" is accepted and "gems"
            // logs an error and becomes None. A missing or empty Item attribute leaves mItem
            // unchanged.
            if (Enum.IsDefined(typeof(Items), buff))
            {
                mItem = (Items)Enum.Parse(typeof(Items), buff);
            }
            else
            {
                Debug.LogError("Invalid item specified for IAP Pack '" + mName + "'.");
                mItem = Items.None;
            }
        }
        // A missing or non-numeric ItemCount becomes 1. For example, "abc" makes TryParse fail, so
        // the pack grants one item.
        if (int.TryParse(root.GetAttribute("ItemCount"), out mItemCount) == false)
        {
            mItemCount = 1;
        }

        // PlayID takes precedence; StoreID is read only when PlayID is missing or empty.
        StoreID = root.GetAttribute("PlayID");
        if (string.IsNullOrEmpty(StoreID))
        {
            StoreID = root.GetAttribute("StoreID");
        }
        Prereq = root.GetAttribute("Prereq");
        // Placeholder shown until the store reports a real price. ExternalCostLoaded stays false
        // until then, which keeps ValidateSpecialOffer from passing.
        ExternalCostString = "Loading...";
        ExternalCostLoaded = false;

        // The list is created only when SpecialOfferItem1 is set, so packs without it keep a null
        // list. Items 2–5 are added in order, and blanks are skipped. For example, setting only
        // items 1 and 3 gives a two-entry list.
        string itemSpecialOffer = root.GetAttrib("SpecialOfferItem1", string.Empty);
        if (string.IsNullOrEmpty(itemSpecialOffer) == false)
        {
            mSpecialOfferItems = new List<string>();
            mSpecialOfferItems.Add(itemSpecialOffer);
            itemSpecialOffer = root.GetAttrib("SpecialOfferItem2", string.Empty);
            if (string.IsNullOrEmpty(itemSpecialOffer) == false)
            {
                mSpecialOfferItems.Add(itemSpecialOffer);
            }
            itemSpecialOffer = root.GetAttrib("SpecialOfferItem3", string.Empty);
            if (string.IsNullOrEmpty(itemSpecialOffer) == false)
            {
                mSpecialOfferItems.Add(itemSpecialOffer);
            }
            itemSpecialOffer = root.GetAttrib("SpecialOfferItem4", string.Empty);
            if (string.IsNullOrEmpty(itemSpecialOffer) == false)
            {
                mSpecialOfferItems.Add(itemSpecialOffer);
            }
            itemSpecialOffer = root.GetAttrib("SpecialOfferItem5", string.Empty);
            if (string.IsNullOrEmpty(itemSpecialOffer) == false)
            {
                mSpecialOfferItems.Add(itemSpecialOffer);
            }
        }
        
        return true;
    }

    /// <summary>
    /// Needs the list built by LoadXml. An offer passes only when the store price has loaded, every
    /// listed pack exists in FIAPManager, and none has been bought as a non-consumable.
    /// </summary>
    public bool ValidateSpecialOffer()
    {
        int count = mSpecialOfferItems.Count;
        if (count <= 0)
        {
            return false;
        }

        if (!ExternalCostLoaded)
        {
            return false;
        }

        for (int i = 0; i < count; ++i)
        {
            FIAPPack iap = FIAPManager.GetPack(mSpecialOfferItems[i]);
            if (iap == null)
            {
                return false;
            }

            if (FApp.PlayerData.HasPurchasedNonConsumableIAP(iap.Name) == true)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns false on every path. Starting a purchase only passes StoreID to FStorekit when the
    /// store is available and an ID is set.
    /// </summary>
    public bool Buy()
    {
        if (FStorekit.Available)
        {
            if (!string.IsNullOrEmpty(StoreID))
            {
                FStorekit.Purchase(StoreID);
                return false;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Flags the player as a buyer for every pack except "Weapon01" when the player already owns
    /// the "IddictionPromo" pack.
    /// </summary>
    public void CheckForBuyer()
    {
        if (Name == "Weapon01" && FApp.PlayerData.HasPurchasedNonConsumableIAP("IddictionPromo") == true)
        {
        }
        else
        {
            FApp.PlayerData.IsBuyer = true;
        }
    }
    public bool ApplyPlayerCivIAP()
    {
        return true;
    }
    /// <summary>
    /// Returns true when the pack was granted or was already owned as a single purchase. It returns
    /// false without saving when there is no player data, or when Item is not Gems or Specials1–5
    /// (for example None or SpecialsCardPack). Freebies skip the buyer flag.
    /// </summary>
    public bool Apply(bool repurchase, bool freebie = false)
    {
        if (FApp.PlayerData == null)
        {
            return false;
        }
        if (!freebie)
        {
            CheckForBuyer();
        }

        // An owned single-purchase pack reports success without granting again, recording again or
        // logging.
        if (SinglePurchase == true && FApp.PlayerData.HasPurchasedNonConsumableIAP(Name) == true)
        {
            return true;
        }

        switch(Item)
        {
            case Items.Gems:
                FApp.PlayerData.EarnResource(FApp.ResourceManager.ResourceIDs.Gems, ItemCount);
                break;
            case Items.Specials1:
            case Items.Specials2:
            case Items.Specials3:
            case Items.Specials4:
            case Items.Specials5:
                if(mSpecialOfferItems != null)
                {
                    foreach(string itemName in mSpecialOfferItems)
                    {
                        FIAPPack packItem = FIAPManager.GetPack(itemName);
                        if(packItem != null)
                        {
                            // Component packs are applied with repurchase true, so only the bundle
                            // logs a purchase event. Each component still runs CheckForBuyer and
                            // saves on its own.
                            packItem.Apply(true, false);
                        }
                    }
                }
                break;
            default:
                return false;
        }

        // Recorded after granting, so the ownership check above blocks a second grant on later
        // calls.
        if (SinglePurchase == true)
        {
            FApp.PlayerData.PurchaseNonConsumableIAP(Name);
        }

        if (!repurchase)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();
            properties["item_sku"] = StoreID;
            properties["item_name"] = Name;
            properties["total_price"] = Cost;
            properties["currency_iso"] = string.IsNullOrEmpty(ISOCurrencyCode) ? "unknown" : ISOCurrencyCode;
            FMixpanel.LogEvent("purchase", properties);
        }

        // Saved on every successful grant path, including repurchases.
        FApp.PlayerData.Save(true, null);
        return true;
    }

    public void CancelPurchase()
    {
    }
};
