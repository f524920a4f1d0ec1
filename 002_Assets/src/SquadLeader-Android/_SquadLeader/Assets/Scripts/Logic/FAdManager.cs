/*
 * Decides, each time PossiblyShowAd is called, whether to show nothing, a rate-the-app prompt or
 * an ad from the "Default" placement. It uses static thresholds, session timing held in static
 * fields and counters kept on FApp.PlayerData. DidBecomeActive and WillResignActive measure time
 * spent away from the app and start a new session after a long enough gap, and no placement is
 * shown until that has happened once. Placements are built from XML by LoadXml, either from the
 * bundled Data/AdPlacements resource or from a supplied string. Each load replaces whatever was
 * loaded before.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System;

public class FAdManager
{
    /// <summary>
    /// Placements keyed by their Name attribute; LoadXml clears and refills this, and a later
    /// element with the same name replaces an earlier one.
    /// </summary>
    protected static Dictionary<string, FAdPlacement> mPlacements = new Dictionary<string, FAdPlacement>();

	public static float GameTimeBetweenRatingRequests = 1200.0f;
	/// <summary>
	/// 60 * 60 * 24 = 86400 seconds, so CanAskToRate allows at most one rating prompt per day of
	/// wall-clock time.
	/// </summary>
	public static float CalendarTimeBetweenRatingRequests = 60.0f * 60.0f * 24.0f;
	public static float GameTimeToIgnoreSessionCount = 3600.0f;
    public static int NumSessionsBeforeRatingRequest = 3;
    /// <summary>
    /// CanShowDefaultAd needs NumSessions strictly above this, so with 1 the first ad can come in
    /// the second session at the earliest.
    /// </summary>
    public static int NumSessionsBeforeAds = 1;
	public static float GameTimeBetweenAds = 30.0f;
	public static float CalendarTimeBetweenAds = 300.0f;
    /// <summary>
    /// Level attempts needed since the last ad: if the last ad was stamped at TotalLevelAttempts
    /// 10, the next needs 12.
    /// </summary>
    public static int AttemptsBetweenAds = 2;
    public static int MinLevelForAds = 10;
	public static float TimeSinceAppStartedBeforeAd = 120.0f;
	public static int AttemptsSinceAppStartedBeforeAd = 1;
	public static float TimeSinceMultitaskToBeNewSession = 300.0f;
    public static float ChartboostMoreGamesWeight = 1.0f;

	/// <summary>
	/// Starting at MaxValue makes UtcNow minus this negative, so IsTooEarlyInSession reports too
	/// early until NewSession stores a real time.
	/// </summary>
	protected static DateTime TimeWeBecameActive = DateTime.MaxValue;
	/// <summary>
	/// Starting at MinValue makes the first DidBecomeActive see a huge gap, so it always begins a
	/// new session.
	/// </summary>
	protected static DateTime TimeWeResignedActive = DateTime.MinValue;
	protected static bool mFirstSessionRecorded = false;

	public static Texture2D testTexture = null;
	
	/// <summary>
	/// The session warm-up check runs first, and a rating prompt takes the slot in place of an ad.
	/// </summary>
	public static void PossiblyShowAd()
	{
		if (IsTooEarlyInSession())
		{
			return;
		}

		if (CanAskToRate())
		{
			ShowUserRateDialog();
			return;
		}

        if( CanShowDefaultAd() == false )
            return;

        // The ad time and attempt count are stored before showing, so the spacing restarts even if
        // the placement is missing or none of its entries is ready.
        SaveDefaultAdTime();
        ShowAdPlacement("Default");
	}

    protected static void ShowAdPlacement( string placementName )
    {
        // Nothing is shown until NewSession has run with player data present.
        if (!mFirstSessionRecorded)
        {
            return;
        }

        FAdPlacement plc = GetAdPlacement(placementName);
        if (plc == null)
            return;

        plc.Show();
    }
    
    public static void SaveDefaultAdTime()
    {
        FApp.PlayerData.ShowedAdCalendarTime = DateTime.UtcNow;
        FApp.PlayerData.ShowedAdAttemptCount = FApp.PlayerData.TotalLevelAttempts;
        // Save(true) writes the new stamps out right away, so the spacing survives a restart.
        FApp.PlayerData.Save(true);
    }
    public static bool CanShowDefaultAd()
    {
        // Example: TotalLevelAttempts 15 and ShowedAdAttemptCount 12 give 3, which passes the
        // default AttemptsBetweenAds of 2.
        int attemptsSinceAd = FApp.PlayerData.TotalLevelAttempts - FApp.PlayerData.ShowedAdAttemptCount;
        TimeSpan calDifferenceSinceAd = DateTime.UtcNow - FApp.PlayerData.ShowedAdCalendarTime;

        // AlwaysShowAds skips every later check, just as it does in IsTooEarlyInSession.
        if (FConfig.AlwaysShowAds)
            return true;
        if (FApp.PlayerData.NumSessions <= NumSessionsBeforeAds)
            return false;
        if (FApp.PlayerData.CurrentStoryLevel < MinLevelForAds)
            return false;
        if (attemptsSinceAd < AttemptsBetweenAds)
            return false;
        if (calDifferenceSinceAd.TotalSeconds < CalendarTimeBetweenAds)
            return false;

        return true;
    }

    public static void SaveRatingTime()
    {
        FApp.PlayerData.AskedToRateCalendarTime = DateTime.UtcNow;
        // Asking to rate also stamps the ad counters, so an ad does not come right after the
        // prompt.
        SaveDefaultAdTime();
    }
    public static bool CanAskToRate()
    {
        if (!FApp.PlayerData.CanAskToRate())
            return false;

        if( FApp.PlayerData.NumSessions <= NumSessionsBeforeRatingRequest)
            return false;
        // Compares wall-clock seconds since the last prompt with
        // CalendarTimeBetweenRatingRequests.
        if( (DateTime.UtcNow - FApp.PlayerData.AskedToRateCalendarTime).TotalSeconds < CalendarTimeBetweenRatingRequests)
            return false;

        return true;
    }

	public static void UserRateYes()
	{
		Application.OpenURL("market://details?id=com.dordelin.valleza");

		FApp.PlayerData.RatedVersion = FVersionInfo.GetVersionString();
	}


	public static void UserRateDeclined()
	{
    }
	public static void UserRateNever()
	{
		// Stores a fixed marker in the same field that UserRateYes fills with the version string.
		FApp.PlayerData.RatedVersion = "NeverAsk";
	}

	public static void ShowUserRateDialog()
	{
		// The time is stored before the page is pushed, so the spacing holds whatever the user
		// picks.
		SaveRatingTime();
        FApp.HUD.PushPage(FApp.HUD.PageRateApp);
	}


	public static void DidBecomeActive()
	{
		// Elapsed time is measured from the last resign, and the stamp is then reset to now. An
		// absence of 400 s (> 300) starts a new session, while 100 s counts as multitasking.
		TimeSpan timeElapsedWhileResigned = DateTime.UtcNow - TimeWeResignedActive;
		TimeWeResignedActive = DateTime.UtcNow;

		if (timeElapsedWhileResigned.TotalSeconds > TimeSinceMultitaskToBeNewSession)
		{
			NewSession();
		}
		else
		{
			// The user just multitasked.
		}

	}
	protected static void NewSession()
	{
		// Reset even when PlayerData is null, but then mFirstSessionRecorded stays false and
		// placements stay suppressed.
		TimeWeBecameActive = DateTime.UtcNow;

		if (FApp.PlayerData == null)
			return;
		FApp.PlayerData.NewSession();
		mFirstSessionRecorded = true;
	}

    public static void Init()
    {
        LoadDefaultPlacements();
    }
    public static void LoadDefaultPlacements()
    {
        XmlDocument doc = new XmlDocument();
        // A null resolver stops the parser from fetching external entities or DTDs.
        doc.XmlResolver = null;
        try
        {
            // A missing resource or invalid XML throws before LoadXml runs, and the exception is
            // swallowed, so the placements loaded earlier stay.
            TextAsset t = (TextAsset)Resources.Load("Data/AdPlacements", typeof(TextAsset));
            doc.LoadXml(t.text);
            XmlElement root = doc.DocumentElement;
            if (root == null)
            {
                return;
            }

            LoadXml(root);
        }
        catch (Exception)
        {
        }
    }

    public static void LoadXmlStringPlacements(string xmlStr)
    {
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        try
        {
            doc.LoadXml(xmlStr);
            XmlElement root = doc.DocumentElement;
            if (root == null)
            {
                return;
            }

            LoadXml(root);
        }
        catch (Exception)
        {
        }
    }

    public static bool LoadXml(XmlElement root)
    {
        // Cleared first, so each load fully replaces the previous set.
        mPlacements.Clear();

        foreach (XmlNode grandNode in root.ChildNodes)
        {
            if (grandNode.NodeType != XmlNodeType.Element)
                continue;
            XmlElement newsElement = grandNode as XmlElement;
            if (newsElement == null)
                continue;
            // Elements rejected by FNewsManager.ShouldLoad are skipped.
            if (!FNewsManager.ShouldLoad(newsElement))
                continue;

            FAdPlacement entry = new FAdPlacement();
            bool loaded = entry.LoadXml(newsElement);
            // Only placements whose own LoadXml succeeds are kept; this method returns true in
            // every case.
            if (loaded)
                mPlacements[entry.Name] = entry;
        }

        return true;
    }

    public static void PostAppInit()
    {
        if (mFirstSessionRecorded)
        {
            return;
        }
    }

	public static void WillResignActive()
	{
		// DidBecomeActive reads this stamp to measure time spent away.
		TimeWeResignedActive = DateTime.UtcNow;
	}


	public static bool IsTooEarlyInSession()
	{
		// Measured from the start of the current session, not from the last resume after
		// multitasking.
		TimeSpan statePersisted = (DateTime.UtcNow - TimeWeBecameActive);
		
		if (FConfig.AlwaysShowAds)
		{
			return false;
		}

		if (statePersisted.TotalSeconds < TimeSinceAppStartedBeforeAd)
		{
            return true;
        }
        
		// After the time threshold, the player also needs this many level attempts in the current
		// session.
		if (FApp.PlayerData.SessionLevelAttempts < AttemptsSinceAppStartedBeforeAd)
		{
            return true;
        }

		return false;
	}

    public static void ShowMoreGames()
    {
        // When offline, a dialog explains why nothing opens.
        if( FApp.IsInternetReachable() == false)
        {
            FApp.HUD.OpenOkDialog("More Games", "You must be connected to the Internet to view More Games.");
            return;
        }
      
        FChartboost.ShowMoreApps();
    }

    public static FAdPlacement GetAdPlacement(string name)
    {
        FAdPlacement plc = null;
        // An unknown name gives null, which ShowAdPlacement treats as nothing to show.
        if (mPlacements.TryGetValue(name, out plc))
            return plc;

        return null;
    }
}
