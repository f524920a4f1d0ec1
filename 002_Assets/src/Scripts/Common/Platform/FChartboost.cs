/*
 * Static ad interface in which the caching and showing calls do nothing and availability is
 * reported as false. The event handlers still react: a shown or failed interstitial closes the HUD
 * page waiting for an ad, and a finished interstitial or more-apps view asks for the next one to
 * be cached.
 */
using UnityEngine;

public class FChartboost
{
    public FChartboost()
    {
    }

    /// <summary>
    /// Returns false, so callers that check it first never show ads.
    /// </summary>
    public static bool Available
    {
        get { return false; }
    }

    public static void Init()
    {
    }

    public static void CacheInterstitial(string locationName)
    {
    }

    /// <summary>
    /// The cached flag starts false, so each call asks for caching (which does nothing here) and
    /// then reports nothing cached.
    /// </summary>
    public static bool HasCachedInterstitial(string locationName)
    {
        bool AdIsCached = false;

        if (!AdIsCached)
        {
            CacheInterstitial(locationName);
        }

        return AdIsCached;
    }

    public static void ShowInterstitial(string locationName)
    {
    }
    public static void ShowMoreApps()
    {
    }
    public static void CacheMoreApps()
    {
    }
    public static bool HasCachedMoreApps()
    {
        return false;
    }

    public static void SetOkToShowInterstitials(bool ok)
    {
    }

    /// <summary>
    /// Does nothing when there is no HUD or no page is waiting, so it is harmless to call at any
    /// time.
    /// </summary>
    public static void didShowInterstitialEvent(string param)
    {
        if (FApp.HUD == null || FApp.HUD.PageWaitingForAd == null)
        {
            return;
        }

        FApp.HUD.PageWaitingForAd.CloseWaitingPage();
    }

    public static void didFailToLoadInterstitialEvent(string param)
    {
        if (FApp.HUD == null || FApp.HUD.PageWaitingForAd == null)
        {
            return;
        }

        FApp.HUD.PageWaitingForAd.CloseWaitingPage();
    }

    /// <summary>
    /// Caches the next interstitial for the same location as soon as one finishes.
    /// </summary>
    static void didFinishInterstitialEvent(string param)
    {
        CacheInterstitial(param);
    }

    static void didFinishMoreAppsEvent(string param)
    {
        CacheMoreApps();
    }
}
