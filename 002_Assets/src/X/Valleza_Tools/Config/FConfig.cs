/// <summary>
/// Static game settings layered on FConfigCore. Init must run before core initialization so the
/// core uses this derived type.
/// </summary>
public class FConfig : FConfigCore
{
    public static string VallezaServerString = "4f6f;http://game-server.example";

    public static string VallezaServerName = "production";

    public FConfig() { }
    
    /// <summary>
    /// A static function to start the chain of static initialization.
    /// Must be called before any initialization takes place.
    /// </summary>
    public static void Init()
    {
        //Override Core config setup:
        FConfigCore.mDerivedType = typeof(FConfig);
    }

    private static bool mSoundFX = true;
    public static bool SoundFX
    {
        get { return mSoundFX; }
        set
        {
            // Turning effects off mutes them only if a sound manager exists. Turning them back on
            // does not restore the volume here; only the flag changes.
            if (FApp.SoundManager != null && value == false)
                FApp.SoundManager.EffectVolume = 0f;
            mSoundFX = value;
        }
    }

    private static bool mMusic = true;
    public static bool Music
    {
        get { return mMusic; }
        set
        {
            // Music fades out over one second. Re-enabling it only sets the flag and does not
            // restart the music here.
            if (FApp.SoundManager != null && value == false)
                FApp.SoundManager.FadeOutMusic(1f);
            mMusic = value;
        }
    }

    public static bool LogFileOn { get; set; }
    public static bool LogFileUpdateSeparation { get; set; }
    protected static int mLogFilePlayerID = -1;
    public static int LogFilePlayerID
    {
        get { return mLogFilePlayerID; }
        set { mLogFilePlayerID = value; }
    }
    protected static int mLogFileUnitID = -1;
    public static int LogFileUnitID
    {
        get { return mLogFileUnitID; }
        set { mLogFileUnitID = value; }
    }

    protected static int mLogFileSquadID = -1;
    public static int LogFileSquadID
    {
        get { return mLogFileSquadID; }
        set { mLogFileSquadID = value; }
    }

    public static bool ResetAchievementsWithData { get; set; }

    public static bool ColorBlindFPSGraph { get; set; }

    public static string ForceLocale { get; set; }
    public static string ForceLanguage { get; set; }

    public static bool TestMeta { get; set; }
    public static bool ShortFinishSequence { get; set; }
    public static bool LogCPAIAttacks { get; set; }
    public static bool DisableFacebook { get; set; }
    public static bool AlwaysShowAds { get; set; }

    //Dungeon Stuff
    public static bool UseCardManaCost { get; set; }

    protected static bool mCameraConstraintsOff = false;
    public static bool CameraConstraintsOff
    {
        get { return mCameraConstraintsOff; }
        set { mCameraConstraintsOff = value; }
    }

    protected static int mGetScoresCacheSeconds = 30;
    public static int GetScoresCacheSeconds
    {
        get { return mGetScoresCacheSeconds; }
        set { mGetScoresCacheSeconds = value; }
    }

    protected static int mLeaderboardCacheSeconds = 60;
    public static int LeaderboardCacheSeconds
    {
        get { return mLeaderboardCacheSeconds; }
        set { mLeaderboardCacheSeconds = value; }
    }

    protected static float mMixpanelReportingPercent = 100f;
    public static float MixpanelReportingPercent
    {
        get { return mMixpanelReportingPercent; }
        set
        {
            // The value is stored before UpdateReportingPercent runs, so the update sees the new
            // value.
            mMixpanelReportingPercent = value;
            FMixpanel.UpdateReportingPercent();
        }
    }

    protected static string mMixpanelReportingDetails = null;
    public static string MixpanelReportingDetails
    {
        get { return mMixpanelReportingDetails; }
        set
        {
            // Same order as MixpanelReportingPercent: store first, then refresh.
            mMixpanelReportingDetails = value;
            FMixpanel.UpdateReportingPercent();
        }
    }

    #region Video Preferences

    // AntiAlias is used in QualitySettings, set to -1 to disable
    public static int mAntialias = -1;          // [ 0: off, 2x, 4x, 8x ]
    public static int Antialias
    {
        get { return mAntialias; }
        set
        {
            mAntialias = value;
            // Only 0, 2, 4 and 8 are pushed to QualitySettings. Other values, including the
            // default -1, are stored but leave Unity's setting unchanged.
            if (mAntialias == 0 || mAntialias == 2 || mAntialias == 4 || mAntialias == 8)
                UnityEngine.QualitySettings.antiAliasing = mAntialias;
        }
    }

    public static int mBitDepth = -1;           // [ 16, 32 ]
    public static int BitDepth
    {
        get { return mBitDepth; }
        set
        {
            mBitDepth = value;
            if (mBitDepth == 16)
            { }
            else if (mBitDepth == 32)
            { }
        }
    }

    #endregion Video Preferences

    #region Ratings Prompt/ Marketing Preferences

    protected static string mFacebookIcon = "http://studio.example/images/FB-CMPostIcon02-200x200.png";
    public static string FacebookIcon
    {
        get { return mFacebookIcon; }
        set { mFacebookIcon = value; }
    }

    // Time that must elapse since we last asked a user to rate in game before we will request it again
    public static float GameTimeBetweenRatingRequests
    {
        // These rating and ad settings are stored in FAdManager, not here, so changes made
        // directly on FAdManager show through these getters.
        get { return FAdManager.GameTimeBetweenRatingRequests; }
        set { FAdManager.GameTimeBetweenRatingRequests = value; }
    }

    // Time that must elapse after GameTimeBetweenRatingRequests has elapsed since we last asked a user to rate in game before we will request it again
    public static float CalendarTimeBetweenRatingRequests
    {
        get { return FAdManager.CalendarTimeBetweenRatingRequests; }
        set { FAdManager.CalendarTimeBetweenRatingRequests = value; }
    }

    // Time that must elapse to count a second session for user above NumberSessionsBeforeRatingRequest										
    public static float GameTimeToIgnoreSessionCount
    {
        get { return FAdManager.GameTimeToIgnoreSessionCount; }
        set { FAdManager.GameTimeToIgnoreSessionCount = value; }
    }

    // Number of sessions a user must make before we will ask them to rate the game
    public static int NumSessionsBeforeRatingRequest
    {
        get { return FAdManager.NumSessionsBeforeRatingRequest; }
        set { FAdManager.NumSessionsBeforeRatingRequest = value; }
    }

    // Time that must elapse since we last showed an ad to a user before we will request it again
    public static float GameTimeBetweenAds
    {
        get { return FAdManager.GameTimeBetweenAds; }
        set { FAdManager.GameTimeBetweenAds = value; }
    }

    // Time that must elapse after GameTimeBetweenRatingRequests has elapsed since we last showed an ad to a user before we will request it again
    public static float CalendarTimeBetweenAds
    {
        get { return FAdManager.CalendarTimeBetweenAds; }
        set { FAdManager.CalendarTimeBetweenAds = value; }
    }

    // Time that must elapse before we will ask them to see an ad
    public static float TimeSinceAppStartedBeforeAd
    {
        get { return FAdManager.TimeSinceAppStartedBeforeAd; }
        set { FAdManager.TimeSinceAppStartedBeforeAd = value; }
    }

    // Time that must elapse where the app has been minimized before we will consider the
    // next return a new session for validating ratings and ad requests.
    public static float TimeSinceMultitaskToBeNewSession
    {
        get { return FAdManager.TimeSinceMultitaskToBeNewSession; }
        set { FAdManager.TimeSinceMultitaskToBeNewSession = value; }
    }

    public static float ChartboostMoreGamesWeight
    {
        // Also forwarded to FAdManager, with no value kept here.
        get { return FAdManager.ChartboostMoreGamesWeight; }
        set { FAdManager.ChartboostMoreGamesWeight = value; }
    }
    #endregion Ratings Prompt Preferences

    #region Ambassadors

    protected static string mPlayerAggregate = "AllPlayers";
    public static string PlayerAggregate
    {
        //Dictates where players_aggregate_observations come from, are stored, and relayed to:
        get { return mPlayerAggregate; }
        set { mPlayerAggregate = value; }
    }

    protected static int mAvailableAmbassadorMenuLimit = 3;
    public static int AvailableAmbassadorMenuLimit
    {
        get { return mAvailableAmbassadorMenuLimit; }
        set { mAvailableAmbassadorMenuLimit = value; }
    }

    protected static int mAmbassadorUseLimit = 1;
    public static int AmbassadorUseLimit
    {
        get { return mAmbassadorUseLimit; }
        set { mAmbassadorUseLimit = value; }
    }

    protected static float mTrainRate = 1f;
    public static float TrainRate
    {
        get { return mTrainRate; }
        set { mTrainRate = value; }
    }

    protected static float mPaceRate = 1f;
    public static float PaceRate
    {
        get { return mPaceRate; }
        set { mPaceRate = value; }
    }

    protected static bool mAutoShowNewAttacks = false;
    public static bool AutoShowNewAttacks
    {
        get { return mAutoShowNewAttacks; }
        set { mAutoShowNewAttacks = value; }
    }

    #endregion Ambassadors

    #region Testing
    protected static bool mEnableShadows = false;
    public static bool EnableShadows
    {
        get { return mEnableShadows; }
        set
        {
            mEnableShadows = value;
            // Changing the quality level applies that level's whole preset, including its
            // antialiasing. Setting this after Antialias can therefore replace the antialiasing
            // value.
            if (mEnableShadows)
                UnityEngine.QualitySettings.SetQualityLevel(2); 
            else
                UnityEngine.QualitySettings.SetQualityLevel(0); 
        }
    }

    /// <summary>
    /// A plain field, so setting it triggers no side effects.
    /// </summary>
    public static bool TimestampScreenshots = false;
    #endregion Testing
}
