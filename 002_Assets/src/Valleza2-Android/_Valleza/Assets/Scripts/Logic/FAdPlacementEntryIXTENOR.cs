/*
 * Entry that shows a house ad: an image downloaded from a server URL and displayed on the HUD's
 * house-ad page, with taps passed on to a click URL. LoadXml turns the configured paths into
 * server URLs, notes whether the image is already cached and can start an early download. Show
 * starts a download or reuses a pending one, hooks its result to the page and pushes the page.
 * Success, failure or closing the panel removes the handlers and drops the download reference.
 */
using UnityEngine;
using System.Xml;
using System.IO;
using ValviLix;

public class FAdPlacementEntryIXTENOR : FAdPlacementEntry
{
    /// <summary>
    /// 604800 s is 7 days, passed as the TTL to every DownloadURL call here.
    /// </summary>
    public const float cAdCacheTTL = 604800.0f;

    protected bool mAdInCache = false;
    protected FDownloadEntry mDownloadEntry = null;
    protected string mClickURL = null;
    /// <summary>
    /// When true, IsReady stays false until the image is known to be cached; otherwise the entry is
    /// always ready.
    /// </summary>
    protected bool mReadyOnlyIfCached = false;
    protected bool mPrecache = false;
    protected string mTrackingName = null;

    /// <summary>
    /// Falls back to ProviderPlacement, which after LoadXml holds the full server URL.
    /// </summary>
    public string TrackingName { get { if (mTrackingName != null) return mTrackingName; return mProviderPlacement; } }
    
    public override bool IsReady()
    {
        if (mReadyOnlyIfCached && !mAdInCache)
            return false;

        return true;
    }

    public override void Show()
    {
        // A pending download, such as the precache one, is reused instead of starting another;
        // only a newly started download gets the failure handler.
        if (mDownloadEntry == null)
        {
            string urlToUse = mProviderPlacement;
            // The landscape URL is used only in landscape and only when one is configured.
            if (Futile.Screen.IsLandscape && !string.IsNullOrEmpty(mProviderPlacementLandscape))
                urlToUse = mProviderPlacementLandscape;

            mDownloadEntry = FDownloadManager.DownloadURL(urlToUse, true, true, cAdCacheTTL);
            mDownloadEntry.Failed += LoadFromCacheFailed;
        }
        mDownloadEntry.Succeeded += LoadFromCacheSucceeded;

        // The page is set up with this entry before it is pushed.
        FApp.HUD.PageHouseAd.Setup(this);
        FApp.HUD.PushPage(FApp.HUD.PageHouseAd);
    }

    public override void AdPanelTap()
    {
        FPluginRelay.Instance.HandleCustomURL(mClickURL);
    }
    public override void AdPanelDismiss()
    {
    }

    protected override bool LoadXml(XmlElement root)
    {
        if (base.LoadXml(root) == false)
            return false;

        mProviderPlacement = OnThisMachine(mProviderPlacement);
        mProviderPlacementLandscape = OnThisMachine(mProviderPlacementLandscape);
        mClickURL = OnThisMachine(root.GetAttribute("ClickURL"));
        bool preCache;
        // Each flag changes only when its attribute parses as a bool; otherwise it keeps its false
        // default.
        if (bool.TryParse(root.GetAttribute("Precache"), out preCache))
            mPrecache = preCache;
        if (bool.TryParse(root.GetAttribute("ReadyOnlyIfCached"), out preCache))
            mReadyOnlyIfCached = preCache;
        mTrackingName = root.GetAttribute("TrackingName");
        // An empty name becomes null, so TrackingName falls back to the placement URL.
        if (string.IsNullOrEmpty(mTrackingName))
            mTrackingName = null;
 
        // An image already in the cache makes the entry ready at once. Otherwise Precache starts
        // the download now and DownloadSucceeded marks it cached.
        if (FDownloadManager.IsInCache(mProviderPlacement))
        {
            mAdInCache = true;
        }
        else if (mPrecache)
        {
            mDownloadEntry = FDownloadManager.DownloadURL(mProviderPlacement, true, true, cAdCacheTTL);
            mDownloadEntry.Succeeded += DownloadSucceeded;
        }

        return true;
    }

    // house ad files are named in data by their path on the game server, which the config points at this machine
    protected static string OnThisMachine(string path)
    {
        if (string.IsNullOrEmpty(path))
            return path;
        return Valleza.Server.FServer.Client.ServerUri + "/" + path;
    }

    public override void AdPanelClosed()
    {
        ClearHandlers();
    }

    protected void ClearHandlers()
    {
        // Removes all three handlers whatever was attached, then forgets the download so the next
        // Show starts a new one.
        if (mDownloadEntry != null)
        {
            mDownloadEntry.Succeeded -= DownloadSucceeded;
            mDownloadEntry.Succeeded -= LoadFromCacheSucceeded;
            mDownloadEntry.Failed -= LoadFromCacheFailed;
            mDownloadEntry = null;
        }
    }

    protected bool LoadFromCacheSucceeded(FDownloadEntry entry)
    {
        Texture2D newTexture = entry.MakeTexture2D();
        // The texture is handed to the page under the file name taken from the original URL.
        FApp.HUD.PageHouseAd.SetMainTexture(Path.GetFileName( entry.OriginalURL), newTexture);
        ClearHandlers();

        return true;
    }
    protected void LoadFromCacheFailed(FDownloadEntry entry, string errorMessage)
    {
        // On failure the house-ad page is turned off.
        FApp.HUD.PageHouseAd.TurnOff();
        ClearHandlers();
    }

    protected bool DownloadSucceeded(FDownloadEntry entry)
    {
        // After a precache finishes, a ReadyOnlyIfCached entry becomes ready.
        mAdInCache = true;
        ClearHandlers();

        return true;
    }
}
