/*
 * Base for one provider entry within a placement. It reads weights and placement identifiers from
 * XML, and CreateFromXml picks the subclass from the Provider attribute. Subclasses override
 * IsReady, Show and the ad-panel callbacks, which do nothing here.
 */
using UnityEngine;
using System.Xml;

public class FAdPlacementEntry
{
    protected string mProviderPlacement;
    protected string mProviderPlacementLandscape;
    protected int mNormalWeight;
    protected int mBuyerWeight;

    public int NormalWeight { get { return mNormalWeight; } }
    public int BuyerWeight { get { return mBuyerWeight; } }
    public int Weight 
    { 
        // Uses BuyerWeight when player data marks a buyer, otherwise NormalWeight; null PlayerData
        // counts as a non-buyer.
        get 
        {
            if (FApp.PlayerData != null && FApp.PlayerData.IsBuyer)
            {
                return mBuyerWeight;
            }
             
            return mNormalWeight ;
        } 
    }

    public virtual bool IsReady()
    {
        return true;
    }

    public virtual void Show() { }

    public virtual void AdPanelClosed() { }
    public virtual void AdPanelDismiss() { }
    public virtual void AdPanelTap() { }

    protected static FAdPlacementEntry AllocateEntryForProvider(string provider)
    {
        // Only these two exact strings are recognised; any other provider gives null.
        if (provider == "Chartboost")
            return new FAdPlacementEntryChartboost();
        if (provider == "IXTENOR")
            return new FAdPlacementEntryIXTENOR();

        return null;
    }

    public static FAdPlacementEntry CreateFromXml( XmlElement root )
    {
        FAdPlacementEntry entry = AllocateEntryForProvider(root.GetAttribute("Provider"));
        if( entry == null )
            return null;

        bool loaded = entry.LoadXml(root);
        if( loaded == false )
            return null;

        return entry;
    }

    protected virtual bool LoadXml( XmlElement root)
    {
        // A missing or non-numeric weight becomes 0, so the entry gets no share of a random draw.
        int.TryParse(root.GetAttribute("Weight"), out mNormalWeight);
        int.TryParse(root.GetAttribute("BuyerWeight"), out mBuyerWeight);
        mProviderPlacement = root.GetAttribute("ProviderPlacement");
        // ProviderPlacement is required; the landscape variant is optional.
        if (string.IsNullOrEmpty(mProviderPlacement))
            return false;
        mProviderPlacementLandscape = root.GetAttribute("ProviderPlacementLandscape");

        return true;
    }
}
