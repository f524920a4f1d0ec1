using UnityEngine;
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Valleza.KnowledgeBase;
using ValviLix;

public class FApp
{
    public const float cTimeMultitaskedOutForProgressRefresh = 60.0f;   // 1 min.
    public const float cTimeMultitaskedOutForPendingReceipts = 30.0f;   // 30 seconds.
    public const float cTimeMultitaskedOutForStatSession = 300.0f;      // 5 min.

    public const float SmallOffset = 4.0f;                              // UI margin, in points.

    //---------------------------------------------------------
    // Static
    protected static FApp mInstance = null;
    public static FApp Instance {
        get {
            if(mInstance == null) {
                Init();
            }
            return mInstance;
        }
    }
    
    
    // Managers.
    public static FWorld World { get; set; }
    public static FHUD HUD { get; set; }
    public static FSoundManager SoundManager { get; set; }
    public static FStoreManager StoreManager { get; set; }
    public static FLootTableManager LootTableManager { get; set; }
    public static FObjectManager ObjectManager { get; set; }
    public static FTerrainTypeManager TerrainTypeManager { get; set; }
    public static FItemTypeManager ItemTypeManager { get; set; }
    public static FCardManager CardManager { get; set; }
    public static FConsumableManager ConsumableManager { get; set; }
    public static FPlayerAggregateManager PlayerAggregateManager { get; set; }
    public static FResourceManager ResourceManager { get; set; }
    public static FUpgradeManager UpgradeManager { get; set; }
    public static FCampaignManager CampaignManager { get; set; }
    public static FCivManager CivManager { get; set; }
    public static FDamageTypeManager DamageTypeManager { get; set; }
    public static FShaderReplacementManager ShaderReplacementManager { get; set; }
    public static FLazyPrefabPool PrefabPool { get; set; }

    //-----------------------------------------------------------------
    // Initialization
    public static bool NeedsBootstrap { get; set; }

    //-----------------------------------------------------------------
    // Misc.
    public static AudioListener Listener { get; set; }
    public static string UserConfigFilename { 
        get {
            return Application.persistentDataPath + "/UserConfig.txt";
        } 
    }
    public static string LastLevelName { get; set; }          // The Last Level Name (used for opening the Level Select Page to the Act of the last level visited).
    public static FPlayerData PlayerData { get; set; }               // The UserData for the current user.
    public static bool QueueShowRequests { get; set; }        // Are Show Requests (Adverts, News) being Queued?
    public static DateTime TimeUserMultitaskedOut { get; set; } // How long were we multi-tasked for?

    public static FGameParams GameParams { get; set; }
    public static FPlayerVariables PlayerVariables { get; set; }

    public static FBuildableManager BuildManager { get; set; }
    public static FRecipeManager RecipeManager { get; set; }
    public static FDefenseManager DefenseManager { get; set; }

    //-----------------------------------------------------------------
    // Time
    protected static System.TimeSpan mTimeOffset = new System.TimeSpan();		// Server time, needs to report in UTC.
    public static DateTime UtcNow
    {
        get
        {
            // without the ToUniversalTime there is a bug in local time calculation
            return (System.DateTime.UtcNow.ToUniversalTime() - mTimeOffset).ToUniversalTime();
        }
        set
        {
            mTimeOffset = System.DateTime.UtcNow.ToUniversalTime() - value.ToUniversalTime();
        }
    }
    public static DateTime Now
    {
        get
        {
            return (System.DateTime.Now - mTimeOffset).ToLocalTime();
        }
    } 

    //-----------------------------------------------------------------
    // Init Complete
    protected static bool mInitComplete = false;
    public static bool InitComplete { get { return mInitComplete; } }

    //-----------------------------------------------------------------
    // Logging.
    protected StreamWriter mLogFile;

    //-----------------------------------------------------------------
    [System.Diagnostics.Conditional("DEBUG_STARTUP_TIMING")]
    public static void StartupTiming(string str)
    {
    }

    //-----------------------------------------------------------------
    // Startup Timing.
    protected static bool mFirstDidBecomeActiveCall = true;

    //-----------------------------------------------------------------
    // Global Exception handler first chance (catching non-Unity Exceptions as Unity can't handle these)
    static void GlobalExceptionHandler(object sender, UnhandledExceptionEventArgs args)
    {
        // We don't capture these anymore, they are handled by the Unity Logger.
    }

    //-----------------------------------------------------------------    
    // Write OnCrash
    public static void WriteCrashReport(string message, string trace, string innerException, string innerExceptionTrace){

        FileStream fs = new FileStream(
            GetCrashReportFileName(), FileMode.Create, FileAccess.ReadWrite,FileShare.Read);
        
        StreamWriter writer = new StreamWriter(fs);

        writer.WriteLine("Crash in Version: "+FVersionInfo.GetVersionString() + " / " + FVersionInfo.Branch + " / " + FConfig.VallezaServerName);
        writer.WriteLine("Exception: {0}",message);
        writer.WriteLine("Stack:\n{0}", trace);

        if(!string.IsNullOrEmpty(innerException)) {
            writer.WriteLine("\n\nInner Exception: {0}",innerException);
            writer.WriteLine("Inner Exception Stack:\n{0}", innerExceptionTrace);
        }

        writer.Close();

    }

    //-----------------------------------------------------------------
    // Get Crash Report File Name
    public static string GetCrashReportFileName(){
        return Application.persistentDataPath + "/CrashReport.txt";
    }

    //-----------------------------------------------------------------
    // Init
    public static void Init(){

        if(mInstance != null) {
            return;
        }

        // Attach Global Exception Handler
        AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(GlobalExceptionHandler);

        FAmbientLight.Init();

        // This needs to happen after FAmbientLight.Init()
        FDelayedDestroyQueue.Init();

        // First, get (and setup ifneeded) the plugin relay instance so the native plugins can access it.
        // The FPluginRelay is a Native Plugin glue.  
        // To quickly explain, it is the object that child native plugins (aka, Android, iOs, etc) will send() callback information too.
        // Most developers would registers callbacks, which is fine but there are some REALLY essential things to do here.
        // So, lets get it setup now.

        FPluginRelay.Init();

        //---------------------------------------------------------
        // Config
        FConfig.Init();

        // These get set up now as the various managers/pages want access to them
        FPhysicsLayers.Init();

        // Register FNodes that need to know about their class type
        AddNodeConstructorInfo();

        FBucketer.Init("Data/Buckets");

        mInstance = new FApp();

        // Yield until we have seen the Server.
        NeedsBootstrap = true;

        //---------------------------------------------------------
        // Parse Configurations
        ParseConfigs();

        // Figure out what country we are located in
        DiscoverCountryCode();

        // Load Version information
        FVersionInfo.Init();

        // Debug Logging
        if(FConfig.LogFileOn){
            FLog.Init("Valleza.txt", 3);
        }

        Application.logMessageReceived += ((logString, stackTrace, type) => {

            if(type == LogType.Error || type == LogType.Exception || type == LogType.Assert) {
                
                // Some crashes delay calling the OnException function as stack traces in Unity Playmode is not
                // valid, so we build our own here, which is better than nothing.

                if(string.IsNullOrEmpty(stackTrace)){
                    System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
                    stackTrace = st.ToString();
                }

                
                // Extra logic for Exceptions, basically quit the app so we load back into a clean state.
                if(type == LogType.Exception) {
                    WriteCrashReport(logString,stackTrace,null,null);
                    Application.Quit();
                }
            }
        });

        int fps = 60;
        Application.targetFrameRate = fps;

        string localeToUse;
        if(!string.IsNullOrEmpty(FConfig.ForceLocale)) {
            localeToUse = FConfig.ForceLocale;
        }else {
            localeToUse = FLoc.SystemLocale;
        }

        string languageToUse;
        if(!string.IsNullOrEmpty(FConfig.ForceLanguage)) {
            languageToUse = FConfig.ForceLanguage;
        }else {
            languageToUse = FLoc.SystemLanguage;
        }

        FLoc.SetLocaleAndLanguage(localeToUse, languageToUse);

        //---------------------------------------------------------
        // Futile & Atlases
        //
        
        // we need to create a gameobject and attach the futile component to it
        GameObject fgo = new GameObject("Futile");
        fgo.AddComponent<Futile>();
        
        // now we initialize futile
        FutileParams fparams = new FutileParams(true,true,false,false);
        fparams.AddResolutionLevel(768.0f,	1.0f, 1.0f, "HD");
        fparams.AddResolutionLevel(1536.0f,	2.0f, 2.0f, "HD2");
        fparams.Origin = new Vector2(0.5f, 0.5f);
        
        Futile.Instance.Init(fparams);
        
        Futile.AtlasManager.LoadAtlas("Atlases/UIAtlas");        
        Futile.AtlasManager.LoadAtlas("Atlases/WorldAtlas");
        Futile.AtlasManager.LoadAtlas("Atlases/MetaGame");
        Futile.AtlasManager.LoadAtlas("Atlases/MainMenuAtlas");
        // FAtlasManager has forced us to use some naming conventions!  Frak.
        string terrainMask = "Atlases/TerrainMaskHD";
        Futile.AtlasManager.ActuallyLoadAtlasOrImage(terrainMask, terrainMask, terrainMask, terrainMask + "Info");
        
        LoadLooseImageXml("Data/LooseImages");
        
        // load the fonts
        Futile.AtlasManager.LoadFonts();
        
        Futile.SpriteAnimManager.LoadAnimFile("Atlases/SpriteAnims");


        //---------------------------------------------------------
        // Stages
        // World Stage is created on demand.
        FStage DebugStage = new FStage("UI");
        Futile.AddStage(DebugStage);
        DebugStage = new FStage("Debug");
        Futile.AddStage(DebugStage);

        PrefabPool = FLazyPrefabPool.CreateFromXmlFile("Data/PrefabPool");

        // Create Profile Manager
        FProfileManager.Init();

        // Do a partial load of the BASE user data before loading the game data that
        // can override portions
        PlayerData = new FPlayerData();
        PlayerData.PreLoad();

        // Create the Server.
        Valleza.Server.FServer.Init();

        // Create the Stat singleton
        FStat.Init();

        // Create the Experiment singleton
        FExperimentManager.Init();
        
        // Create singletons
        FImpactEffectManager.Init();
        FAnimDefManager.Init();
        
        // Customization singleton
        FCustomizationManager.Init();
        FGOTreeManager.Init();

        // Create several shared managers

        // Before ANYTHING is created, we need to have resources and damagetypes
        ResourceManager = FResourceManager.CreateFromXmlFile("Data/Resources");
        DamageTypeManager = FDamageTypeManager.CreateFromXmlFile("Data/DamageTypes");


        // Load the SoundSets before anything that would reference them
        SoundManager = FSoundManager.CreateFromXmlFile("Data/SoundSets");

        StoreManager = FStoreManager.CreateFromXmlFile("Data/StoreItems");
        ItemTypeManager = FItemTypeManager.CreateFromXmlFile("Data/ItemTypes");
        PlayerAggregateManager = FPlayerAggregateManager.CreateFromXmlFile("Data/Aggregates");

        CardManager = FCardManager.CreateFromXmlFile("Data/Cards");

        TerrainTypeManager = new FTerrainTypeManager();
        TerrainTypeManager.LoadXml("Data/TerrainTypes");
        
        LootTableManager = FLootTableManager.CreateFromXmlFile("Data/Loot");

        CampaignManager = FCampaignManager.CreateFromXmlFile("Data/Campaign");

        ConsumableManager = FConsumableManager.CreateFromXmlFile("Data/Consumables");

        ShaderReplacementManager = new FShaderReplacementManager();
        ShaderReplacementManager.Init();

        PlayerVariables = FPlayerVariables.CreateFromXmlFile("Data/PlayerVariables");

        UpgradeManager = FUpgradeManager.CreateFromXmlFile("Data/Upgrades");

        CivManager = FCivManager.CreateFromXmlFile("Data/Civs");

        DefenseManager = FDefenseManager.CreateFromXmlFile("Data/Defenses");

        // Load the void Buildings & Spells
        BuildManager = FBuildableManager.CreateFromXmlFile("Data/Buildables");

        RecipeManager = FRecipeManager.CreateFromXmlFile("Data/Recipes");

        // Restore the User Data now.
        PlayerData.Load(true);
        // Apply upgrades to items based on user's upgrades		 // The server can update an item, so this would overwrite it
        UpgradeManager.ApplyOwnedUpgrades(PlayerData);

        //---------------------------------------------------------
        // HUD
        if(HUD == null) {
            GameObject obj = GameObject.Find("HUD");
            if(obj == null) {
                obj = PrefabPool.GetObject("HUD");
            }
            if(obj != null) {
                obj.name = "HUD";

                UnityEngine.Object.DontDestroyOnLoad(obj);

                HUD = obj.GetComponent<FHUD>();
            }
        }

        FDownloadManager.Init();
        
        FIAPManager.Init();

        FStorekit.Init();

        FAdManager.Init();

        FTipManager.Init();

        FNewsManager.Init();

        FAdManager.PostAppInit();

        FNewsManager.DidBecomeActive();

        FPluginRelay.Instance.AppInitComplete();

        // Clear the Game Params in case a restart while virtually playing a level..
        GameParams = null;
        LastLevelName = String.Empty;
        // Clear the time recorded for Multi-tasking Out.
        TimeUserMultitaskedOut = System.DateTime.MaxValue;

        // Initialization complete.
        // Note: Use a static boolean as mInstance may be null if a call in the above code need FApp.Instance.
        CheckForCrashReport();
        mInitComplete = true;

        StartupTiming("FirstDidBecomeActive");
        
        // When the app is launched, we want to call this method so that it can initialize everything
        // regardless of how it was launched (through the OS via DidBecomeActive or through this object being
        // instantiated)
        DidBecomeActive();

    }

    public static void ResetUpgradeableData() {
        ItemTypeManager = FItemTypeManager.CreateFromXmlFile("Data/ItemTypes");
        UpgradeManager.ResetUpgradeableData();
    }
    
    //-----------------------------------------------------------------
    // Parse Configs
    public static void ParseConfigs() {
        TextAsset gamecfg = (TextAsset)Resources.Load("GameConfig",typeof(TextAsset));
        if (gamecfg != null) {
            FConfigCore.ProcessString(gamecfg.text);
        }

        TextAsset servcfg = (TextAsset)Resources.Load("ServerConfig",typeof(TextAsset));
        if (servcfg != null) {
            FConfigCore.ProcessString(servcfg.text);
        }

        ParseLocalUserConfig();
    }

    public static void ParseLocalUserConfig()
    {
        if (File.Exists(UserConfigFilename))
        {
            using (StreamReader reader = new StreamReader(UserConfigFilename))
            {
                FConfigCore.ProcessString(reader.ReadToEnd());
            }
        }
    }

    //-----------------------------------------------------------------
    // Configuration call-in
    //-----------------------------------------------------------------
    public static void ConfigSaved() {
        ParseConfigs();
    }

    // NOTE: FThreadParams is pass-through from the MapData Create routines
    //       The World Initialization probably doesn't care about it, but the thread work
    //       Params do, so here it's expanded into the World's Init function and every 
    //       create is expected to maintain the params and pass them into the final World Creation
    //       so the Init is called early enough to maintain sync/threaded architecture
    public static System.Collections.IEnumerator CreateWorld(string mapFilename,FCampaignLevel level,System.Action<bool> result){

        if(World != null) {
            DestroyWorld();
        }

        FStage worldStage = new FStage("World");
        worldStage.ShouldSortByZ = true;

        Futile.AddStageAtIndex(worldStage,0);

        PrefabPool.GetObject("WorldDefault");

        if(World == null) {
            result.Invoke(false);
            yield break;
        }

        bool ok = false;

        yield return FGameUtil.StartCoroutine(World.Initialize(level, mapFilename, delegate(bool value) {
            ok = value;
        }));

        if(!ok) {
            DestroyWorld();
            result.Invoke(ok);
            yield break;
       }
               
        result.Invoke(ok);
    }
    
    public static void DestroyWorld(){

        if(World != null) {
            
            Time.timeScale = 1f;
            
            World.ReleaseStuff();
            
            UnityEngine.Object.Destroy(World.gameObject);
            
            World = null;
            Futile.RemoveStage(Futile.GetStage("World"));
        }

    }
    
    public static void WillResignActive() {
		TimeUserMultitaskedOut = System.DateTime.UtcNow;

        FAdManager.WillResignActive();
        
        FNewsManager.WillResignActive();

        Valleza.Server.FServer.Client.SendBatchIfNeeded(true);

        PlayerData.RealSave(null, true);
    }

    //-----------------------------------------------------------------
    // Activation/Deactivation of the app.
	// If this is Called OK to save To Disk
    public static void DidBecomeActive() {

        if(!mInitComplete){
            return;
        }

        FNotification.ClearAll();
        FNotification.SetBadgeNumber(0);
    
        // How long were we multi-tasked for?
        System.TimeSpan MultitaskedOutInterval = DateTime.UtcNow - TimeUserMultitaskedOut;


        if(mFirstDidBecomeActiveCall){
            Valleza.Server.FServer.Startup();
        }else if(MultitaskedOutInterval.TotalSeconds >= FApp.cTimeMultitaskedOutForProgressRefresh){
            Valleza.Server.FServer.Resume();
        } else if (Valleza.Server.FServer.Client.HasOutstandingBatch()) {
            Valleza.Server.FServer.Resume();
        }
       
        if (mFirstDidBecomeActiveCall || MultitaskedOutInterval.TotalSeconds >= FApp.cTimeMultitaskedOutForStatSession) {
            FStat.SessionStart();
        }

        TimeUserMultitaskedOut = System.DateTime.MaxValue;
        
        FAdManager.DidBecomeActive();
        
        FNewsManager.DidBecomeActive();

        PlayerData.UpdateLives();

        mFirstDidBecomeActiveCall = false;
    }

    //-----------------------------------------------------------------
    // TrackScreenView
    public static void TrackScreenView(string screenName){
    }

    //-----------------------------------------------------------------
    // Is Internet Reachable
    public static bool IsInternetReachable(){
#if UNITY_ANDROID
        AndroidJavaClass clazz = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = clazz.GetStatic<AndroidJavaObject>("currentActivity");
        return currentActivity.Call<bool>("IsInternetReachable");
#else
        return false;
#endif
    }

    //-----------------------------------------------------------------
    // Track Event
    public static void TrackEvent(string eventName){
    }

    //-----------------------------------------------------------------
    public static void AddNodeConstructorInfo()
    {
        FNode.AddConstructorInfo("Map", typeof(FNodeMap));
        FNode.AddConstructorInfo("MapLevelSprite", typeof(FMapLevelSprite));
        FNode.AddConstructorInfo("MapTerritory", typeof(FMapTerritory));
        
        FNode.AddConstructorInfo("MapLevelGridSprite", typeof(FMapLevelGridSprite));
        FNode.AddConstructorInfo("MapLevelGridModel", typeof(FMapLevelGridModel));
        FNode.AddConstructorInfo("MapLevelGridTiledSprite", typeof(FMapLevelGridTiledSprite));
        
        FNode.AddConstructorInfo("WorldMap", typeof(FWorldMap));
        FNode.AddConstructorInfo("WorldGridSprite", typeof(FWorldGridSprite));
        FNode.AddConstructorInfo("WorldGridTiledSprite", typeof(FWorldGridTiledSprite));
    }

    //-----------------------------------------------------------------
    // Start Level
    public static bool StartLevel(FCampaignLevel level, FWorld.MapSubtype mapType, FGameParams gParams = null) {

        // Check and consume the player's life...
        // NOTE: We'll be able to start practice mode sometimes anyway -- handled by PagePractice.
        // The pregame restarts the level it shows with the game's params: that is the same start, and its life is spent.
        PlayerData.UpdateLives();
        if(level.RequiresLife && gParams == null && !PlayerData.UseLife(true)) {
            return false;
        }
        
        // Set/Create the Game PArams.
        if(gParams == null) {
            GameParams = new FGameParams();
            GameParams.Init(level);
        }else {
            GameParams = gParams;
        }
        
        string filename = level.GetFilename(mapType);

        HUD.LoadLevel(filename, level, mapType);

        if(World != null){
            World.MapType = mapType;
        }
        
        return true;
    }

    //-----------------------------------------------------------------
    public static FCampaignLevel GetCurrentWorldLevel(){
        if(World == null) {
            return null;
        }

        return CampaignManager.GetLevel(World.Name);
    }

    //-----------------------------------------------------------------
    public static bool LoadLooseImageXml(string filename) {
        XmlElement root = FUtil.LoadXmlAsset(filename);
        if(root == null) {
            return false;
        }
        
        return LoadLooseImageXml(root);
    }

    //-----------------------------------------------------------------
    public static bool LoadLooseImageXml(XmlElement root) {
        bool ok = true;
        
        foreach(XmlNode node in root.ChildNodes) {
            if(node.NodeType != XmlNodeType.Element) {
                continue;
            }

            XmlElement imageTag = (node as XmlElement);

            if (node.Name == "Image"){
                string filename = imageTag.GetAttrib("Name",string.Empty);
                
                if(FUtil.Valid(filename)) {
                    Futile.AtlasManager.LoadImage(filename);
                }
            }
        }
        
        return ok;
    }
    
    //-----------------------------------------------------------------
    public static void ReloadPlayerData() {
        if(PlayerData != null) {
            PlayerData.Save(true, null);
        }
                
        PlayerData = new FPlayerData();
        PlayerData.Load(false);
    }

    //-----------------------------------------------------------------
    public static void CheckForCrashReport(){
    }

    //-----------------------------------------------------------------
    // Find Out Country Code
    public static void DiscoverCountryCode() {

        if(!FUtil.Valid(FLoc.CurrentCountryCode) || FLoc.CurrentCountryCode.Equals("??")) {
            string url = Valleza.Server.VallezaClient.ConfiguredServerUri + "/country";
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("User-Agent","curl/7.37.1");
            headers.Add("Accept","application/json");
            WWW www = new WWW(url, null, headers);
            FGameUtil.StartCoroutine(WaitForRequest(www));
        }
    }

    //-----------------------------------------------------------------
    // Yield for the Country Request to Return
    public static IEnumerator WaitForRequest(WWW www) {
        yield return www;

        if(www.error == null) {
            string countryCode = www.text;
            if(countryCode.Length >= 2) {
                FLoc.CurrentCountryCode = countryCode.Substring(0, 2);
            } else {
                FLoc.CurrentCountryCode = "??";
            }
        }
    }
}
