/*
 * Runs the world-map screen. It builds a 3D map with its own camera and projects the region and
 * territory UI nodes onto it every frame. It lays out the button bars and keeps the resource
 * counters in step with player-data events. Entering the stage subscribes to player data and
 * queues post-match events such as the zoom-out, level-up, story, town and battleground dialogs;
 * leaving unsubscribes and tears down the dialogs and effects. Queued events run one at a time:
 * HandleUpdate counts down a timer, TriggerNextPostMatchEvent pops the head of the queue, and each
 * handler re-arms the timer when it finishes.
 */
using System;
using System.Collections.Generic;
using Valleza.Analytics.Events;
using Valleza.Server;
using Valleza.Server.Data;
using UnityEngine;
using ValviLix.Maps.Pooling;

public class FPageMetaMap : FUIPage
{
    /// <summary>
    /// Phases of the map-light fade that HandleUpdate runs. Darken lowers the intensity toward a
    /// quarter of LightIntensity, Undarken raises it back to full, and None leaves the light
    /// untouched.
    /// </summary>
    protected enum DarkenState
    {
        None = 0,
		Darken = 1,
		Undarken = 2,
		Count = 3
    }

	/// <summary>
	/// This distance places the camera when it is first created. HandleAddedToStage also uses it to
	/// reset the zoom on every entry, so the two stay the same unless a post-match zoom overrides
	/// the zoom.
	/// </summary>
	public const float cDefaultCameraDistance = 25.0f;
	
	/// <summary>
	/// A full-screen collider that Layout sizes and then detaches. It is added as a child only
	/// while input must be swallowed, for example during the transition out, the post-match zoom
	/// and delayed dialogs. Each of those steps removes it again when it ends.
	/// </summary>
	protected FUICollider mLoadingCollider = null;    
    protected FNode mDialog = null;
    protected FMapScroll mMapScroll = null;
    protected FDimNode mMap = null;
    protected FNode mMetaUI = null;
    protected FNode mBaseUI = null;
    /// <summary>
    /// Territories whose state change is pending. ClearTerritoryTransitions stops their running
    /// actions and empties the list, and CheckTerritoryTransitions empties it before it syncs the
    /// save list.
    /// </summary>
    protected List<FMapTerritory> mTerritoryStateTransitions = new List<FMapTerritory>();
    /// <summary>
    /// Territories whose level info CheckTerritoryTransitions resyncs once the pending list is
    /// empty. ClearTerritoryTransitions empties this list together with the pending one.
    /// </summary>
    protected List<FMapTerritory> mTerritoryStateTransitionsSave = new List<FMapTerritory>();
    protected List<FMapTerritory> mTerritories = new List<FMapTerritory>();
    protected List<FMapRegion> mRegions = new List<FMapRegion>();
    /// <summary>
    /// The level ID last recorded by FocusOnLevel. The value -1 means nothing has been focused yet,
    /// and AnimateToNextLevel then returns false at once.
    /// </summary>
    protected int mCurrentLevelID = -1;
    protected FUICollider mMapCollider = null;
    protected FSlicedSprite mButtonPanelBackground = null;
    protected FUIButton mBackButton = null;
    protected FUIVisualText mDeckButtonBadge = null;    
    protected FUIVisualText mInventoryButtonBadge = null;
    protected FUIButton mDeckButton = null;
    protected FUIButton mBuilderStoreButton = null;
    protected FUIButton mInventoryButton = null;
    public FNode mPopupContainer = null;
    protected FUIButton mLevelButton = null;
    protected FUIButton mMedalsBG = null;
    protected FUIButton mMedalsIcon = null;
    protected FUIPinballText mMedalsText = null;
    protected FUIButton mArchitectsBG = null;
    protected FUIButton mArchitectsIcon = null;	
    /// <summary>
    /// Maps a resource ID to a block flag. A value above zero makes the Update methods leave that
    /// counter alone while a flyoff is travelling toward it. Entries are only ever set to 1 or 0
    /// and are not counted, so two overlapping flyoffs for one resource share a single block, and
    /// the first one to arrive lifts it.
    /// </summary>
    protected Dictionary<int, int> mBlockingResourceSyncByID = new Dictionary<int, int>();
	/// <summary>
	/// ID and delay pairs filled in HandleAddedToStage. Each delay is passed to the text counter's
	/// SetNumber. The gem and goods delays are reset to their defaults after each update, so a
	/// custom value set from outside applies to one update only.
	/// </summary>
	protected int MedalsResourceID {get; set;}
	public float MedalsDelay {get; set;}
	protected int GoldResourceID {get; set;}
	public float GoldDelay {get; set;}
	protected int GemsResourceID {get; set;}
	public float GemDelay {get; set;}
	protected int GoodsResourceID {get; set;}
	public float GoodsDelay {get; set;}
	protected int ManaResourceID {get; set;}
	public float ManaDelay {get; set;}
	protected int WaterResourceID {get; set;}
	public float WaterDelay {get; set;}    
	protected FResourceLevelNode mResources = null;
	protected FSlicedSprite mUpgradeCountBackground = null;
    protected FLabel mUpgradeCount = null;
    protected FUIButton mRequestButton = null;
    protected FLabel mRequestCount = null;
    protected FUIButton mLeaderboardsButton = null;
	protected FSlicedSprite mAttacksButtonBadgeBackground = null;
    protected FLabel mAttacksButtonBadgeLabel = null;
    protected FUIButton mAttacksButton = null;
    protected FUIButton mGuildsButton = null;	
    /// <summary>
    /// These flags are set by Refresh, and by an Update method whose target node does not exist
    /// yet. HandleUpdate calls the matching Update method every frame while its flag is true, which
    /// covers medals, gold, gems and goods.
    /// </summary>
    protected bool mNeedToUpdateMedals = false;
	protected bool mNeedToUpdateGold = false;
	protected bool mNeedToUpdateGems = false;
	protected bool mNeedToUpdateGoods = false;
	protected bool mNeedToUpdateMana = false;
	protected bool mNeedToUpdateWater = false;
    /// <summary>
    /// Flyoffs that follow a parabolic path. HandleUpdate advances each one a step per frame and
    /// drops it from the list once UpdateParabolicMotion reports that it has finished.
    /// </summary>
    protected List<FUIVisualText> mResourceFlyoffs = new List<FUIVisualText>();
    public Dictionary<string, List<TributeData>> mTerritoryTributes = new Dictionary<string, List<TributeData>>();
    protected FMapTerritoryBubble mTerritoryBubble = null;
    protected FLabel mNewEhancementsLabel = null;
    protected List<FMetaMapPostMatchEvent> mPostMatchEvents = new List<FMetaMapPostMatchEvent>();
    protected static float cWaxSealSize                             = 180.0f;    
    /// <summary>
    /// Seconds until the next queued post-match event fires. Any negative value means the queue is
    /// idle; SetNextPostMatchEventTimer is the only way to arm it again.
    /// </summary>
    protected float mNextPostMatchEventTriggerTime                  = -1.0f;
    protected FMapTerritory LastPlayedTerritory                     = null;
    /// <summary>
    /// The camera position and distance captured by SavePreMatchCameraInfo. The post-match zoom
    /// either returns to this position or zooms to this distance over the last played territory.
    /// </summary>
    protected Vector3 mPreMatchCameraPosition                       = Vector3.zero;
    protected float mPreMatchCameraZoom                             = 30.0f;
    protected bool mPostMatchZoomStarted                            = false;	
    protected FUIPage mTutorialOkDialog                             = null;
    protected Vector2 mPageTapPos                                   = Vector2.zero;
    /// <summary>
    /// Interval in seconds between repeated tap hints. The first-play hint and every tutorial hint
    /// share it, and they also share mShowTapTimer.
    /// </summary>
    protected static float cTimeBetweenTaps                         = 3.0f;
    protected bool mDoTutorial                                      = false;
    protected int mCurrentTutorialPosition                          = -1;
    protected FNode mPopupNode                                      = null;
    protected bool DoShowTap                                        = false;
    protected float mShowTapTimer                                   = 0.0f;
    /// <summary>
    /// The territory that the first-play hint points at. OnCompleteTransitionIn picks it from the
    /// player's wins on the first maps.
    /// </summary>
    protected string mShowTapForLevel                               = "FTUE001";
	/// <summary>
	/// Kingdom meshes, added in region order when they are found in the map prefab.
	/// UpdateKingdomMaterial swaps their materials.
	/// </summary>
	private List<GameObject> mKingdoms								= new List<GameObject>();
	private GameObject mMetaMapGO									= null;
	private Camera mMetaMapCam										= null;	
	protected bool mSeenNewAttacks 									= false;	
	private Material mCorruptedMaterial 							= null;
	private Material mCleansedMaterial 								= null;	
	/// <summary>
	/// Castle-firework effects spawned by upgrade dialogs. Dismissing a dialog fades and removes
	/// the newest one, and leaving the stage disposes whatever is left.
	/// </summary>
	protected List<FGameObjectWrapper> mLevelUpHighlights			= new List<FGameObjectWrapper>();
    protected GameObject mMetaMapLight                              = null;
    /// <summary>
    /// Dialogs that this page opened. Any that are still on are removed from the HUD when the page
    /// leaves the stage, so they don't outlive the map.
    /// </summary>
    protected List<FUIPage> mOpenPages                              = new List<FUIPage>();
    private FGameObjectWrapper mGuildHallGOW                        = null;
    protected float mBounceTimer                                    = 0.0f;
    protected static float cTimeBetweenBounces                      = 2.0f;
    /// <summary>
    /// The button that the current story step targets. HandleUpdate bounces it every
    /// cTimeBetweenBounces seconds, and setting it to null stops the bouncing.
    /// </summary>
    protected FNode mBounceNode                                     = null;
	protected List<FNode> mFireworks 								= new List<FNode>();
    /// <summary>
    /// The map light's intensity, read once when the light is first found. The darken and undarken
    /// fades lerp between a quarter of this value and its full value, and HandleAddedToStage
    /// restores it on every entry.
    /// </summary>
    public float LightIntensity                                     = 0.0f;
    /// <summary>
    /// Inventory events set this flag, so any number of changes within one frame cost a single
    /// recount of the badges in HandleUpdate.
    /// </summary>
    protected bool mInventoryChangedDirtyFlag                       = false;
    /// <summary>
    /// The map bounds scaled toward the world origin in Create3DMap. Layout projects them through
    /// the map camera to size the map UI nodes.
    /// </summary>
    private Vector3 mMetaMapBaseMinPos								= Vector3.zero;
	private Vector3 mMetaMapBaseMaxPos								= Vector3.zero;
    /// <summary>
    /// Current fade phase and its progress value. Darken starts the value at DarkenDuration and
    /// counts it down; UnDarken starts it at 0 and counts it up.
    /// </summary>
    private DarkenState mDarkenState                                = DarkenState.None;
    private float mDarkenElapsedTime                                = 0.0f;
    protected bool mShowTownOwnedDialog                             = false;
    /// <summary>
    /// The level name and occupier name recorded by ShowTownOwnedDialog.
    /// CheckForShowTerritoryOwnedDialog consumes them on the next stage entry.
    /// </summary>
    protected string mTownOwnedDialogLevelName                      = string.Empty;
    protected string mOccupierName                                  = string.Empty;
    /// <summary>
    /// A win-story request set by ShowStageStoryEvents. CheckForShowTerritoryOwnedDialog clears it,
    /// and so does HandleShowWinLevelStoryEvents when it has stories to show.
    /// </summary>
    protected bool mShowStageStoryEvents                            = false;
    protected string mShowStageStoryEventsName                      = string.Empty;

    /// <summary>
    /// Raised at the end of every Refresh, after the territories and the metamap player data have
    /// been refreshed.
    /// </summary>
    public event Action RefreshEvent = null;

    public FPageMetaMap(string name)
        : base(name)
    {
    }
	
	/// <summary>
	/// Size of each resource flyoff node and of the text area that is justified inside it.
	/// </summary>
	public static Vector2 cFlyoffSize = new Vector2(72.0f, 72.0f);
    /// <summary>
    /// True only during the town tutorial, from the delayed start in DoTownTutorial until
    /// HandleStoryAdvanced counts off the last line. While it is set, HandleMapPress ignores region
    /// towers.
    /// </summary>
    public bool DoTutorial
    {
        get { return mDoTutorial; }
    }
    /// <summary>
    /// Together with DoTutorial, this enables the tutorial tap hints in HandleUpdate.
    /// HandleAddedToStage clears it, and so does the end of the tutorial.
    /// </summary>
    public bool DoTutorialTap
    {
        get;
        set;
    }
    /// <summary>
    /// When set, the tutorial hint taps the saved popup node instead of the Town001 territory.
    /// HandleShowPopup sets it once the Town001 popup appears.
    /// </summary>
    public bool DoPageTap
    {
        get;
        set;
    }

    public GameObject MapGO
    {
        get { return mMetaMapGO; }
    }
    public Camera MapCamera
    {
        get { return mMetaMapCam; }
    }
    /// <summary>
    /// While this is false, TriggerNextPostMatchEvent keeps retrying every 0.3 s instead of running
    /// the next queued event.
    /// </summary>
    public bool AllowUpdates
    {
        get;
        set;
    }
    /// <summary>
    /// Read and cleared on each stage entry. A true value queues the card-slot unlock dialog as a
    /// post-match event.
    /// </summary>
    public bool ShowCardSlotUnlockDialog
    {
        get;
        set;
    }
    /// <summary>
    /// A map name that CheckNotifyBattlegroundRebuild consumes on stage entry. A valid name queues
    /// the rebuild prompt, and the value is then cleared.
    /// </summary>
    public string RepelledMap
    {
        get;
        set;
    }
    public FMapScroll MapScroll
    {
        get { return mMapScroll; }
    }
    public FNode BaseUI
    {
        get { return mBaseUI; }
    }

    /// <summary>
    /// Layout builds the 3D map, the camera and every UI node on this first call. The 3D objects
    /// are hidden afterwards until HandleAddedToStage shows them.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        TransitionDialogInTime = 0.5f;
        TransitionDialogOutTime = 0.75f;

        Layout(LayoutStyles.FillScreen);

        AllowUpdates = true;
        ShowCardSlotUnlockDialog = false;
        // The map, camera and light exist at this point because Layout created them, so they can
        // be hidden until the page enters the stage.
        SetGameObjectsActive(false);

        RepelledMap = null;
    }
    
    public static float cDefaultGoldDelay           = 0.2f;
	public static float cDefaultGemDelay            = 0.2f;
	public static float cDefaultGoodsDelay          = 0.2f;
	public static float cDefaultManaDelay           = 0.2f;	

    /// <summary>
    /// Builds the map prefab and camera only once. It creates the UI regions and territories the
    /// first time either list is empty. It then rebuilds the buildable effects from a reset state
    /// on every call, because Layout calls this method each time it runs.
    /// </summary>
    protected void Create3DMap()
	{
		if (mMetaMapGO == null)
		{
			mMetaMapGO = FUtil.ClonePrefab("Prefabs/Metamap/MetaMap");
            MetaMapTerritoryMaterials materials = mMetaMapGO.GetComponent<MetaMapTerritoryMaterials>();
            if (materials != null)
            {
                mCleansedMaterial = materials.cleansedMaterial;
                mCorruptedMaterial = materials.corruptedMaterial;
            }
		}
		// The position and scale are reset even when the prefab already existed, so each Layout
		// measures and projects the map at the origin and at unit scale.
		mMetaMapGO.transform.position = Vector3.zero;
		mMetaMapGO.transform.localScale = Vector3.one;
		if (mMetaMapCam == null)
		{
			GameObject camGO = new GameObject("MetaMapCamera", typeof(Camera));
			float dist = FPageMetaMap.cDefaultCameraDistance;
			float tiltAngle = 50.0f;
			// The height is chosen so that a 50-degree downward pitch aims at the origin. With
			// distance 25 the height is 25 * tan 50° ≈ 29.8, giving the position (0, 29.8, 25).
			// The yaw of 180 turns the camera to look back along -z.
			float tilt = dist * Mathf.Tan(tiltAngle * Mathf.Deg2Rad);
			camGO.transform.position = new Vector3(0.0f, tilt, dist);
			camGO.transform.rotation = Quaternion.Euler(tiltAngle, 180.0f, 0.0f);
			
			mMetaMapCam = camGO.GetComponent<Camera>();
			mMetaMapCam.nearClipPlane = 1.0f;
			mMetaMapCam.farClipPlane = 1000.0f;
			mMetaMapCam.orthographic = false;
			mMetaMapCam.fieldOfView = 50.0f;
			mMetaMapCam.cullingMask = FWorld.GetCameraCullingMask();
			Bounds tempBound = new Bounds();
			// The collected bounds are scaled by 0.85 about the world origin, not about their own
			// center. For example, a minimum of (-40, 0, -30) becomes (-34, 0, -25.5).
			FUtil.GetBoundsRecursive(mMetaMapGO, ref tempBound);
			mMetaMapBaseMinPos = tempBound.min * 0.85f;
			mMetaMapBaseMaxPos = tempBound.max * 0.85f;
		}
		
		// Regions and territories are built only while either list is empty, so later calls reuse
		// the existing objects. A region that is null, has no node name, has no matching child or
		// fails to initialize is skipped together with all of its levels.
		if (mRegions.Count <= 0 || mTerritories.Count <= 0)
		{
			for (int i = 0; i < FApp.CampaignManager.Regions.Count; ++i)
			{
				FRegion region = FApp.CampaignManager.Regions[i];
				if (region == null || !FUtil.Valid(region.NodeName))
				{
					FUtil.LogWarning("Unable to set region ");
					continue;
				}
				GameObject regionGO = mMetaMapGO.FindFirstChild(region.NodeName);
				if (regionGO == null)
				{
					FUtil.LogWarning("Unable to set region " + region.Name);
					continue;
				}
				FMapRegion uiRegion = new FMapRegion();
				if (!uiRegion.InitRegion(region, regionGO))
				{
					continue;
				}

                mRegions.Add(uiRegion);

                // The kingdom mesh is found by a name built from the region's index in the
                // campaign list. Index 0 looks for "MetaTerritory01" and index 9 for
                // "MetaTerritory010". A mesh that is not found is simply not added.
                GameObject kingdom = mMetaMapGO.FindFirstRecursive("MetaTerritory0" + (i + 1));
                if (kingdom != null)
                {
                    mKingdoms.Add(kingdom);
                }

				for (int l = 0; l < region.Levels.Count; ++l)
				{
					FCampaignLevel level = region.Levels[l];
					if (level == null)
					{
						FUtil.LogWarning("Unable to set level " + l);
						continue;
					}
					bool setTerritory = true;
					// In region "777", levels whose key contains 004, 005 or 006 get no territory,
					// only a warning.
					if (region.Name == "777")
					{
						if (level.AlternateKey.Contains("004") || level.AlternateKey.Contains("005") || level.AlternateKey.Contains("006"))
						{
							setTerritory = false;
						}
					}
					if (!setTerritory)
					{
						FUtil.LogWarning("Unable to set level for region " + level.AlternateKey);
						continue;
					}
					FMapTerritory territory = new FMapTerritory();
					// Only territories that initialize successfully get their level name and join
					// mTerritories. The others are logged and dropped.
					if (territory.InitTerritory(null, level.TerritoryData, uiRegion))
					{
						territory.LevelName = level.AlternateKey;
						mTerritories.Add(territory);
					}
					else
					{
						FUtil.LogWarning("Unable to set level for region " + level.AlternateKey);
					}
				}
			}
		}
        // aggregate the effects of owned territories
        FBuildable buildable = null;
        FLevelInfo info = null;
        // The buildable counts and effects start from a reset so repeated calls don't stack. Each
        // territory with level info adds one to its buildable's count and applies effect tiers 0
        // through its level, and a territory under construction counts one level lower. For
        // example, BuildableLevel 3 under construction applies tiers 0, 1 and 2, while level 0
        // under construction still applies tier 0.
        FApp.BuildManager.ResetBuildables();
        foreach (FMapTerritory territory in mTerritories)
        {
            info = FApp.PlayerData.GetLevelInfo(territory.LevelName, false);
            if (info != null && FApp.BuildManager.GetBuildable(info.AggregateBuildableType, out buildable)) 
            {                
                buildable.Count++;
                int level = info.BuildableLevel;
                if(info.UpgradeState == FLevelInfo.LevelUpgradeState.UnderConstruction && level != 0)
                {
                    level--;
                }
                for(int i = 0; i <= level; i++)
                {
                    buildable.ApplyEffects(i);
                }
            }
        }
	}
	
    /// <summary>
    /// Each node is created on the first call and only re-constrained on later calls. Nodes
    /// anchored to other nodes depend on those anchors being placed first: the level button follows
    /// the back button, medals follow the level button, and the architects widgets follow medals.
    /// Regions and territories are parented under mMetaUI near the end.
    /// </summary>
    public override void Layout(FNode.LayoutStyles style)
    {
        base.Layout(style);
        
        float screenWidth = Futile.Screen.Width;
        float screenHeight = Futile.Screen.Height;

        AddSimpleConstraintX(screenWidth, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
        AddSimpleConstraintY(screenHeight, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);

        if (mLoadingCollider == null)
        {
            mLoadingCollider = new FUICollider("MetaMapButtonOverlayCollider", false);
        }
        mLoadingCollider.SetSize((int)Futile.Screen.Width, (int)Futile.Screen.Height);
        mLoadingCollider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
        mLoadingCollider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
        // The collider is sized to the screen here but kept out of the tree. Callers add it only
        // while they need to block input.
        RemoveChild(mLoadingCollider);

        // The 3D map and its camera must exist before the map nodes can be sized from their
        // projected bounds below.
        Create3DMap();        
        if (mMap == null)
        {
            mMap = new FDimNode("MapNode");
        }
        if (mMetaUI == null)
        {
            mMetaUI = new FNode("MetaUI");
        }
		if (mMetaMapCam != null && mMetaMapGO != null)
        {
			Vector3 screenPosMin = mMetaMapCam.WorldToScreenPoint(mMetaMapBaseMinPos);
			Vector3 screenPosMax = mMetaMapCam.WorldToScreenPoint(mMetaMapBaseMaxPos);	
			// The projected corners can come out reversed, for example on x, because the camera's
			// yaw of 180 mirrors world x on screen. Each axis is therefore swapped into min/max
			// order before the extent is measured.
			if (screenPosMin.x > screenPosMax.x)
			{
				FUtil.Swap(ref screenPosMin.x, ref screenPosMax.x);
			}
			if (screenPosMin.y > screenPosMax.y)
			{
				FUtil.Swap(ref screenPosMin.y, ref screenPosMax.y);
			}
			if (screenPosMin.z > screenPosMax.z)
			{
				FUtil.Swap(ref screenPosMin.z, ref screenPosMax.z);
			}
			// Screen pixels are converted to UI units with DisplayScaleInverse. Both map nodes are
			// then sized to half that extent plus half the screen: an 800-unit projection on a
			// 1024-wide screen gives 400 + 512 = 912.
			float regionWidth = (screenPosMax.x - screenPosMin.x) * Futile.DisplayScaleInverse;
			float regionHeight = (screenPosMax.y - screenPosMin.y) * Futile.DisplayScaleInverse;
			float mapX = regionWidth * 0.5f + Futile.Screen.Width * 0.5f;
			float mapY = regionHeight * 0.5f + Futile.Screen.Height * 0.5f;
			mMap.AddSimpleConstraintX(mapX, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
			mMap.AddSimpleConstraintY(mapY, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
			mMetaUI.AddSimpleConstraintX(mapX, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
			mMetaUI.AddSimpleConstraintY(mapY, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
			this.AddChild(mMetaUI);
		}
        if (mDialog == null)
        {
            mDialog = new FNode("MapBackground");
        }
        mDialog.AddSimpleConstraintX(screenWidth, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
        mDialog.AddSimpleConstraintY(screenHeight, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
        this.AddChild(mDialog);

        if (mMapScroll == null)
        {
			// The touch bounds come from the "Extents" collider. The soft boundary is its x/z
			// footprint, and the hard boundary is that footprint grown by 30 in x and in z, which
			// is 15 on each side because Bounds.Expand adds to the size. Without a collider no
			// boundaries are set, but the object is still deactivated.
			mMapScroll = new FMapScroll("MetaMapScroll", mMetaMapCam);
			GameObject GOExtents = mMetaMapGO.FindFirstChild("Extents");
			if (GOExtents != null)
			{
				if (GOExtents.GetComponent<Collider>() != null)
				{                    
					Bounds extents = GOExtents.GetComponent<Collider>().bounds;
					mMapScroll.TouchInterface.SetLookAtPosBoundaries(new Rect(extents.min.x, extents.min.z, extents.size.x, extents.size.z));

					Bounds tempBounds = extents;                    
					tempBounds.Expand(new Vector3(30.0f, 0.0f, 30.0f));

					mMapScroll.TouchInterface.SetHardLookAtPosBoundaries(new Rect(tempBounds.min.x, tempBounds.min.z, tempBounds.size.x, tempBounds.size.z));
				}
                GOExtents.SetActive(false);
			}
        }
        // The scroll area is pinned to all four sides of the full-screen background node, so it
        // always covers the screen.
        mMapScroll.AddConstraint(FNode.Sides.Left, mDialog, FNode.Sides.Left, 0.0f);
        mMapScroll.AddConstraint(FNode.Sides.Top, mDialog, FNode.Sides.Top, 0.0f);
        mMapScroll.AddConstraint(FNode.Sides.Right, mDialog, FNode.Sides.Right, 0.0f);
        mMapScroll.AddConstraint(FNode.Sides.Bottom, mDialog, FNode.Sides.Bottom, 0.0f);
        mDialog.AddChild(mMapScroll);        

        if (mPopupContainer == null)
        {
            mPopupContainer = new FNode("PopupContainer");
        }
        // The popup container takes 84% of the screen width and 73.3% of its height, anchored to
        // the right and bottom edges with fixed offsets.
        mPopupContainer.AddSimpleConstraintX(Futile.Screen.Width * 0.84f, null, FNode.Sides.Right, FNode.Sides.Right, 55.0f);
        mPopupContainer.AddSimpleConstraintY(Futile.Screen.Height * 0.733f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, -60.0f);
        this.AddChild(mPopupContainer);
        
        if (mBaseUI == null)
        {
            mBaseUI = new FNode("BaseUI");
        }
        mBaseUI.AddSimpleConstraintX(screenWidth, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
        mBaseUI.AddSimpleConstraintY(screenHeight, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
        this.AddChild(mBaseUI);

        if (mButtonPanelBackground == null)
        {
            mButtonPanelBackground = new FSlicedSprite("ButtonPanelBackground", "BGPanel.png");
        }
		mButtonPanelBackground.AddSimpleConstraintX(FHUD.DefaultMetamapButtonHeight + 40.0f, null, FNode.Sides.Left, FNode.Sides.Left, 0.0f);
        mButtonPanelBackground.AddSimpleConstraintY(Futile.Screen.Height * 0.9f, null, FNode.Sides.Top, FNode.Sides.Top, 2.0f);
        mBaseUI.AddChild(mButtonPanelBackground);
        
        if (mBackButton == null)
        {
            mBackButton = new FUIButton("BackButton");
            mBackButton.SetColliderSizeScale(1.7f, 1.7f);
            mBackButton.SetBackground("UIBack.png");            
            mBackButton.HandleRelease -= HandleBackButton;
            mBackButton.HandleRelease += HandleBackButton;
        }
		mBackButton.AddSimpleConstraintX(FHUD.DefaultMetamapButtonHeight, null, FNode.Sides.Left, FNode.Sides.Left, 20.0f);       
        mBackButton.AddSimpleConstraintY(FHUD.DefaultMetamapButtonHeight, null, FNode.Sides.Top, FNode.Sides.Top, -10);
        mBaseUI.AddChild(mBackButton);

        if (mLevelButton == null)
        {
            mLevelButton = new FUIButton("Level");
            // The icon index is one above the castle level that player data reports, matching
            // UpdateLevel, which changes the icon later.
            FLevelInfo levelInfo = null;
            int castleLevel = FApp.PlayerData.GetCastleLevel(out levelInfo);
            mLevelButton.SetBackground(FApp.HUD.GetCastleLevelIcon(castleLevel + 1), 96, 96);
            mLevelButton.SetColliderSizeScale(1.2f, 1.2f);
            mLevelButton.HandleRelease -= HandleLevel;
            mLevelButton.HandleRelease += HandleLevel;
            mLevelButton.JustifyText(FNode.Sides.Left, FNode.Sides.Bottom);
        }        
        mLevelButton.AddSimpleConstraintX(96, mBackButton, FNode.Sides.Right, FNode.Sides.Left, 20);
        mLevelButton.AddSimpleConstraintY(96, mBackButton, FNode.Sides.Top, FNode.Sides.Top, 0);
        mBaseUI.AddChild(mLevelButton);
        
        if (mMedalsBG == null)
        {
            mMedalsBG = new FUIButton("MedalsBG");
            mMedalsBG.SetBackground("BGTrans.png");
            mMedalsBG.HandleRelease -= HandleMedalsButton;
            mMedalsBG.HandleRelease += HandleMedalsButton;
        }       
        mMedalsBG.AddSimpleConstraintX(FResourceBar.cBarSize.x, mLevelButton, FNode.Sides.Right, FNode.Sides.Left, 25.0f);
        mMedalsBG.AddSimpleConstraintY(FResourceBar.cBarSize.y, mLevelButton, FNode.Sides.Top, FNode.Sides.Top, -10);
        mBaseUI.AddChild(mMedalsBG);
        
        if (mMedalsIcon == null)
        {
            mMedalsIcon = new FUIButton("MedalsImage");
            string resourceIcon = FApp.ResourceManager.GetResourceIcon("Medals");
            // Falls back to a fixed sprite when the resource manager has no icon for medals.
            if (!FUtil.Valid(resourceIcon))
            {
                resourceIcon = "IconHeroXP.png";
            }
            mMedalsIcon.SetBackground(resourceIcon);
            mMedalsIcon.HandleRelease -= HandleMedalsButton;
            mMedalsIcon.HandleRelease += HandleMedalsButton;                        
        }
        mMedalsIcon.AddSimpleConstraintX(FResourceBar.cIconSize, mMedalsBG, FNode.Sides.Left, FNode.Sides.Center);
        mMedalsIcon.AddSimpleConstraintY(FResourceBar.cIconSize, mMedalsBG, FNode.Sides.Middle, FNode.Sides.Middle);
        mBaseUI.AddChild(mMedalsIcon);

        if (mMedalsText == null)
        {
            mMedalsText = new FUIPinballText(FHUD.DefaultStrokeTitleFontStyle, "0", 24.0f);
            mMedalsText.FormatString = "{0:n0}";            
            mMedalsText.Justify(FNode.Sides.Center, FNode.Sides.Middle);
        }        
        mMedalsText.AddSimpleConstraintX(FResourceLevelNode.cResourceBGSize.x * 0.7f, mMedalsBG, FNode.Sides.Center, FNode.Sides.Center, -5);
        mMedalsText.AddSimpleConstraintY(FResourceBar.cBarSize.y, mMedalsBG, FNode.Sides.Middle, FNode.Sides.Middle, 0);
        mBaseUI.AddChild(mMedalsText);
        
        // The architects widgets sit to the right of the medals bar. UpdateArchitects later runs
        // the same placement and may remove the widgets again.
        LayoutArchitects(mMedalsBG);
        
        if (mResources == null)
        {
            mResources = new FResourceLevelNode();
            mResources.Layout();
        }
        mResources.AddSimpleConstraintX(FResourceLevelNode.NodeSize.x, null, FNode.Sides.Right, FNode.Sides.Right, -20);
        mResources.AddSimpleConstraintY(FResourceLevelNode.NodeSize.y, mBackButton, FNode.Sides.Top, FNode.Sides.Top, 0);
        mBaseUI.AddChild(mResources);
        
        
		if (mDeckButton == null)
        {
            mDeckButton = new FUIButton("DeckButton");
            mDeckButton.SetColliderSizeScale(1.2f, 1.2f);
            mDeckButton.SetBackground("HeroButton.png");
            mDeckButton.HandleRelease -= HandleHeroesButton;
            mDeckButton.HandleRelease += HandleHeroesButton;
        }
        // Phone layouts get a larger deck button (145 x 90) than other devices (116 x 72). Both
        // are right-aligned with the resource panel and sit 10 above the bottom.
        if (FHUD.isPhone())
        {
            mDeckButton.AddSimpleConstraintX(145, mResources, FNode.Sides.Right, FNode.Sides.Right);
            mDeckButton.AddSimpleConstraintY(90, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 10);
        }
        else
        {
            mDeckButton.AddSimpleConstraintX(116, mResources, FNode.Sides.Right, FNode.Sides.Right);
            mDeckButton.AddSimpleConstraintY(72, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 10);
        }
        mBaseUI.AddChild(mDeckButton);
        
        if (mDeckButtonBadge == null)
        {            
            mDeckButtonBadge = new FUIVisualText("DeckButtonBadge");
            mDeckButtonBadge.SetBackground("ButtonInternal.png");
            mDeckButtonBadge.SetBackgroundColor(FUtil.ColorFromHex("C61C32"));
            mDeckButtonBadge.SetText("0", FHUD.DefaultFontStyle, 32.0f);
            mDeckButtonBadge.JustifyText(32, 32, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
        }        
        mDeckButtonBadge.AddSimpleConstraintX(36, mDeckButton, FNode.Sides.Right, FNode.Sides.Center, -7);
        mDeckButtonBadge.AddSimpleConstraintY(36, mDeckButton, FNode.Sides.Top, FNode.Sides.Middle, -7);
        mDeckButton.AddChild(mDeckButtonBadge);   
        // The badge starts hidden. UpdateUpgradableHeroesCount shows it only for a positive count.
        mDeckButtonBadge.Visible = false;
        
        if (mAttacksButton == null)
        {
            mAttacksButton = new FUIButton("Attacks");
            mAttacksButton.SetBackground("UIAlerts.png");
            mAttacksButton.HandleRelease -= HandleAttacksButton;
            mAttacksButton.HandleRelease += HandleAttacksButton;
        }
        mAttacksButton.AddSimpleConstraintX(FHUD.DefaultMetamapButtonHeight, mBackButton, FNode.Sides.Left, FNode.Sides.Left);
        mAttacksButton.AddSimpleConstraintY(FHUD.DefaultMetamapButtonHeight, mBackButton, FNode.Sides.Bottom, FNode.Sides.Top, -8);
        mBaseUI.AddChild(mAttacksButton);
        
        if (mLeaderboardsButton == null)
        {
            mLeaderboardsButton = new FUIButton("Leaderboards");
            mLeaderboardsButton.SetBackground("UILeaderBoards.png");
            mLeaderboardsButton.HandleRelease -= HandleLeaderboardsButton;
            mLeaderboardsButton.HandleRelease += HandleLeaderboardsButton;
        }
        mLeaderboardsButton.AddSimpleConstraintX(FHUD.DefaultMetamapButtonHeight, mAttacksButton, FNode.Sides.Left, FNode.Sides.Left);
        mLeaderboardsButton.AddSimpleConstraintY(FHUD.DefaultMetamapButtonHeight, mAttacksButton, FNode.Sides.Bottom, FNode.Sides.Top, -8);
        mBaseUI.AddChild(mLeaderboardsButton);
                       
        // The attack badge is built only when new attacks are not shown automatically. With
        // AutoShowNewAttacks set, UpdateNewAttacksButton opens the events page instead, and the
        // badge fields stay null.
        if (!FConfig.AutoShowNewAttacks)
        {
			if (mAttacksButtonBadgeBackground == null)
			{
				mAttacksButtonBadgeBackground = new FSlicedSprite("BadgeBackground", "ButtonInternal.png");
				mAttacksButtonBadgeBackground.Color = FUtil.ColorFromHex("C61C32");
			}  
	        mAttacksButtonBadgeBackground.AddSimpleConstraintX(36, mAttacksButton, FNode.Sides.Right, FNode.Sides.Center, -7);
	        mAttacksButtonBadgeBackground.AddSimpleConstraintY(36, mAttacksButton, FNode.Sides.Top, FNode.Sides.Middle, -7);
			mAttacksButton.AddChild(mAttacksButtonBadgeBackground);
			
            if (mAttacksButtonBadgeLabel == null)
            {
                mAttacksButtonBadgeLabel = new FLabel(FHUD.DefaultFontStyle, string.Empty, 32);
                mAttacksButtonBadgeLabel.Color = Color.white;
                mAttacksButtonBadgeLabel.Justify(FNode.Sides.Center, FNode.Sides.Middle);
            }
			mAttacksButtonBadgeLabel.AddSimpleConstraintX(36, mAttacksButtonBadgeBackground, FNode.Sides.Center, FNode.Sides.Center);
			mAttacksButtonBadgeLabel.AddSimpleConstraintY(36, mAttacksButtonBadgeBackground, FNode.Sides.Middle, FNode.Sides.Middle);
			mAttacksButton.AddChild(mAttacksButtonBadgeLabel);
        }
        
        if (mGuildsButton == null)
        {
            mGuildsButton = new FUIButton("Guilds");
            mGuildsButton.SetBackground("UIGuild.png");
            mGuildsButton.HandleRelease -= HandleGuildsButton;
            mGuildsButton.HandleRelease += HandleGuildsButton;
        }
        mGuildsButton.AddSimpleConstraintX(FHUD.DefaultMetamapButtonHeight, mLeaderboardsButton, FNode.Sides.Right, FNode.Sides.Right);
        mGuildsButton.AddSimpleConstraintY(FHUD.DefaultMetamapButtonHeight, mLeaderboardsButton, FNode.Sides.Bottom, FNode.Sides.Top, -8);
        mBaseUI.AddChild(mGuildsButton);

        // Regions and territories are parented to mMetaUI so that HandleUpdate can reposition them
        // from the map camera every frame.
        for (int i = 0; i < mRegions.Count; ++i)
        {
            mMetaUI.AddChild(mRegions[i]);
        }
        
        for (int i = 0; i < mTerritories.Count; ++i)
        {
            FMapTerritory territory = mTerritories[i];
            mMetaUI.AddChild(territory);
        }

        // The light's starting intensity becomes the full value for later fades. It is read only
        // the first time, so a darkened light at a later Layout doesn't lower that value.
        if (mMetaMapLight == null)
        {
            mMetaMapLight = MapGO.FindFirstChild("MetaMapLight");
            Light light = mMetaMapLight.GetComponent<Light>();
            LightIntensity = light.intensity;
        }
        // The guild hall is built once and attached to its bone, and HandleMapPress raycasts
        // against its collider. If the tree spot can't be built or the bone is missing, a warning
        // is logged and the wrapper stays null, so the next Layout tries again.
        if (mGuildHallGOW == null)
        {
            FUtil.LogDebug("Creating a guild hall build");
            FGOTreeInstance guildGO = FGOTreeManager.Build("GuildHall", null);
            if (guildGO != null)
            {
                GameObject boneGO = MapGO.FindFirstRecursive("Bone_Guild_Hall");
                if (boneGO != null)
                {
                    guildGO.Base.transform.parent = boneGO.transform;
                    guildGO.Base.transform.localPosition = Vector3.zero;
                    guildGO.Base.transform.localEulerAngles = guildGO.MetaMapRotation;
                    guildGO.Base.transform.localScale = guildGO.MetaMapScale;
                    guildGO.Base.SetActive(true);
                    mGuildHallGOW = new FGameObjectWrapper(guildGO.Base, false, guildGO.BasePrefab);
                }
                else
                {
                    FUtil.LogWarning("Could not find bone 'Bone_Guild_Hall'");
                }
            }
            else
            {
                FUtil.LogWarning("Could not build tree spot 'GuildHall', perhaps it isn't unlocked?");
            }
        }

        if (mBuilderStoreButton == null)
        {
            mBuilderStoreButton = new FUIButton("BuilderStore");
            mBuilderStoreButton.SetBackground("UIShop.png");
            mBuilderStoreButton.HandleRelease -= HandleBuilderStoreButton;
            mBuilderStoreButton.HandleRelease += HandleBuilderStoreButton;
        }
        mBuilderStoreButton.AddSimpleConstraintX(FHUD.DefaultMetamapButtonHeight, mGuildsButton, FNode.Sides.Right, FNode.Sides.Right);
        mBuilderStoreButton.AddSimpleConstraintY(FHUD.DefaultMetamapButtonHeight, mGuildsButton, FNode.Sides.Bottom, FNode.Sides.Top, -8);
        mBaseUI.AddChild(mBuilderStoreButton);
        
        if (mInventoryButton == null)
        {
            mInventoryButton = new FUIButton("Inventory");            
            mInventoryButton.SetBackground("UIInventory.png");
            mInventoryButton.HandleRelease -= HandleInventoryButton;
            mInventoryButton.HandleRelease += HandleInventoryButton;
        }
        if (FHUD.isPhone())
        {
            mInventoryButton.AddSimpleConstraintX(96, null, FNode.Sides.Left, FNode.Sides.Left, 10.0f);
            mInventoryButton.AddSimpleConstraintY(96, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 10.0f);
        }
        else
        {            
            mInventoryButton.AddSimpleConstraintX(76.8f, null, FNode.Sides.Left, FNode.Sides.Left, 10.0f);
            mInventoryButton.AddSimpleConstraintY(76.8f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 10.0f);
        }
        mBaseUI.AddChild(mInventoryButton);
        
        if (mInventoryButtonBadge == null)
        {
            mInventoryButtonBadge = new FUIVisualText("InventoryButtonBadge");
            mInventoryButtonBadge.SetBackground("ButtonInternal.png");
            mInventoryButtonBadge.SetBackgroundColor(FUtil.ColorFromHex("C61C32"));
            mInventoryButtonBadge.SetText("0", FHUD.DefaultFontStyle, 32.0f);
            mInventoryButtonBadge.JustifyText(32, 32, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
        }        
        mInventoryButtonBadge.AddSimpleConstraintX(36, mInventoryButton, FNode.Sides.Right, FNode.Sides.Center, -7);
        mInventoryButtonBadge.AddSimpleConstraintY(36, mInventoryButton, FNode.Sides.Top, FNode.Sides.Middle, -7);
        mInventoryButton.AddChild(mInventoryButtonBadge);   
        mInventoryButtonBadge.Visible = false;

        // Refresh fills in the counters and the castle icon on the newly built nodes before the
        // children are resized.
        Refresh();
        ResizeChildren();
    }

    /// <summary>
    /// Creates the architects background and icon once. Each widget is added to mBaseUI only when
    /// it is not already on stage, so UpdateArchitects can call this to restore widgets it removed
    /// without adding duplicates. The icon is anchored to the background's left edge, so the
    /// background is placed first.
    /// </summary>
    protected void LayoutArchitects(FNode relativeTo)
    {
        if (mArchitectsBG == null)
        {
            mArchitectsBG = new FUIButton("ArchitectsBG");
            mArchitectsBG.SetBackground("BGTrans.png");
            mArchitectsBG.HandleRelease -= HandleArchitectsButton;
            mArchitectsBG.HandleRelease += HandleArchitectsButton;
            mArchitectsBG.JustifyText(FNode.Sides.Center, FNode.Sides.Middle);
            mArchitectsBG.SetText("0 / 0", FHUD.DefaultStrokeTitleFontStyle, 42, 0);
        }
        // A widget that is already on stage keeps its existing constraints.
        if (!mArchitectsBG.OnStage)
        {
            mArchitectsBG.AddSimpleConstraintX(FResourceBar.cBarSize.x, relativeTo, FNode.Sides.Right, FNode.Sides.Left, 25);
            mArchitectsBG.AddSimpleConstraintY(FResourceBar.cBarSize.y, relativeTo, FNode.Sides.Top, FNode.Sides.Top, 0);
            mBaseUI.AddChild(mArchitectsBG);
            mArchitectsBG.HandleResize();
        }
        if (mArchitectsIcon == null)
        {
            mArchitectsIcon = new FUIButton("ArchitectsImage");
            mArchitectsIcon.SetBackground("Compass.png");
            mArchitectsIcon.HandleRelease -= HandleArchitectsButton;
            mArchitectsIcon.HandleRelease += HandleArchitectsButton;
        }
        if (!mArchitectsIcon.OnStage)
        {
            mArchitectsIcon.AddSimpleConstraintX(FResourceBar.cIconSize, mArchitectsBG, FNode.Sides.Left, FNode.Sides.Center);
            mArchitectsIcon.AddSimpleConstraintY(FResourceBar.cIconSize, mArchitectsBG, FNode.Sides.Middle, FNode.Sides.Middle);
            mBaseUI.AddChild(mArchitectsIcon);
            mArchitectsIcon.HandleResize();
        }
    }

    protected void MarkInventoryChangedDirtyFlag()
    {
        mInventoryChangedDirtyFlag = true;
    }

    /// <summary>
    /// Each entry starts with an empty event queue and a reset zoom guard. Every subscription is
    /// removed before it is added so that re-entering never attaches a handler twice, and
    /// HandleRemovedFromStage undoes all of them. The checks near the end only queue events;
    /// StartPostMatchEvents decides when they run.
    /// </summary>
    public override void HandleAddedToStage()
    {   
        mPostMatchEvents.Clear();
        mPostMatchZoomStarted = false;      
        base.HandleAddedToStage();
        
        TransitionIn(mDialog);
		TransitionIn(mMetaUI);
		TransitionIn(mBaseUI);

        MedalsResourceID = FApp.ResourceManager.ResourceIDs.Medals;
        MedalsDelay = 0.0f;
		GoldResourceID = FApp.ResourceManager.ResourceIDs.Gold;
		GoldDelay = FPageMetaMap.cDefaultGoldDelay;
		GemsResourceID = FApp.ResourceManager.ResourceIDs.Gems;
		GemDelay = FPageMetaMap.cDefaultGemDelay;
		GoodsResourceID = FApp.ResourceManager.ResourceIDs.Goods;
		GoodsDelay = FPageMetaMap.cDefaultGoodsDelay;
		ManaResourceID = FApp.ResourceManager.ResourceIDs.Mana;
		ManaDelay = FPageMetaMap.cDefaultManaDelay;
		WaterResourceID = FApp.ResourceManager.ResourceIDs.Water;
		// Water uses the mana default delay, and both defaults are 0.2 s.
		WaterDelay = FPageMetaMap.cDefaultManaDelay;

        FApp.PlayerData.PlayerXPChangedEvent -= UpdateLevel;        
        FApp.PlayerData.PlayerXPChangedEvent += UpdateLevel;
		FApp.PlayerData.PlayerGoldChangedEvent -= UpdateGold;
		FApp.PlayerData.PlayerGoldChangedEvent += UpdateGold;
		FApp.PlayerData.PlayerGemsChangedEvent -= UpdateGems;
		FApp.PlayerData.PlayerGemsChangedEvent += UpdateGems;
		FApp.PlayerData.PlayerGoodsChangedEvent -= UpdateGoods;
		FApp.PlayerData.PlayerGoodsChangedEvent += UpdateGoods;
		FApp.PlayerData.PlayerManaChangedEvent -= UpdateMana;
		FApp.PlayerData.PlayerManaChangedEvent += UpdateMana;
		FApp.PlayerData.PlayerWaterChangedEvent -= UpdateWater;
		FApp.PlayerData.PlayerWaterChangedEvent += UpdateWater;
		FApp.PlayerData.PlayerLivesChangedEvent -= UpdateLives;
        FApp.PlayerData.PlayerLivesChangedEvent += UpdateLives;
        FApp.PlayerData.LevelsUnlockedChangedEvent -= Refresh;
        FApp.PlayerData.LevelsUnlockedChangedEvent += Refresh;
        FApp.PlayerData.UpgradesOwnedChangedEvent -= Refresh;
        FApp.PlayerData.UpgradesOwnedChangedEvent += Refresh; 
        FApp.PlayerData.InventoryChangedEvent -= MarkInventoryChangedDirtyFlag;
        FApp.PlayerData.InventoryChangedEvent += MarkInventoryChangedDirtyFlag;

        FApp.SoundManager.PlayMusic("MenuTheme");
        UpdateRequests();
        FAdManager.PossiblyShowAd();
        FApp.PlayerData.CalculateOccupations();
        FApp.PlayerData.UpdateLives();
        FApp.PlayerData.CheckCampaignRequirements();

        // Pending transitions are stopped before Refresh and checked after it, in the same order
        // SpecialRefresh uses.
        ClearTerritoryTransitions();
        Refresh();
        CheckTerritoryTransitions();

        SetGameObjectsActive(true);
        
        // Camera clearing stays off while the page is on stage and is turned back on in
        // HandleRemovedFromStage.
        Futile.EnableCameraClearing(false);
        
        // A pending card-slot unlock becomes a queued event, and the flag is cleared so the dialog
        // shows only once.
        if (ShowCardSlotUnlockDialog)
        {            
            ShowCardSlotUnlockDialog = false;
            mPostMatchEvents.Add(new FMetaMapPostMatchEvent(PostMatchEventOrder.CardSlotUnlock, CardSlotUnlockSequence));
        }

        // Several of these calls may add more events to the queue. None of them run until
        // StartPostMatchEvents sorts the queue and arms the timer.
        ShowTapComplete();
        CheckPlayerLevelUp();
        SendNewAttackTelemetry();        
        UpdateNewAttacksButton();        
        UpdateCraftableRecipeCount();
        UpdateUpgradableHeroesCount();
        UpdateInventoryButtonBadge();

        if (mMetaMapLight != null)
        {
            Light light = mMetaMapLight.GetComponent<Light>();
            light.intensity = LightIntensity;
        }

        // Each entry resets the zoom to the default 25 and clears the tutorial tap state.
        // OnCompleteTransitionIn can later set the zoom to 5 for the post-match zoom-out.
        mMapScroll.TouchInterface.SetCameraDistance(cDefaultCameraDistance);
        DoPageTap = false;
        mDoTutorial = false;
        DoTutorialTap = false;
        CheckForShowTerritoryOwnedDialog();
        CheckNotifyBattlegroundRebuild();
    }

    /// <summary>
    /// This is a post-match handler. The visual node is only checked for existence. When it exists,
    /// input is blocked and the dialog opens from a node action, and closing the dialog re-arms the
    /// queue timer. Without an item type, the queue moves on after 0.3 s.
    /// </summary>
    protected void CardSlotUnlockSequence()
    {
        FItemType itemType = FApp.ItemTypeManager.GetDefaultType("SquadFortress");
        if (itemType != null)
        {
            FGameObjectNode controlNode = itemType.CreateVisual(null, FPageOkDialog.cGONodeSize) as FGameObjectNode;
            if (controlNode != null)
            {
                AddChild(mLoadingCollider);
                FNodeActionSequence sequence = new FNodeActionSequence(
                    new FNodeActionCallMethod(delegate() {                     
                        CardSlotUnlockDialog(controlNode);
                    }, true)
                ); 
                AddAction(sequence);
            }
        }
        else
        {
            SetNextPostMatchEventTimer(0.3f);
        }        
    }
    /// <summary>
    /// Removes the input block added by CardSlotUnlockSequence. The dialog is kept in mOpenPages so
    /// that leaving the stage closes it.
    /// </summary>
    protected void CardSlotUnlockDialog(FGameObjectNode goNode)
    {   
        RemoveChild(mLoadingCollider);        
        mOpenPages.Add(FApp.HUD.OpenOkDialog(FLoc.GetString("CardSlotUnlocked.Title"), FLoc.GetString("CardSlotUnlocked.Body"), delegate 
                           { 
                                 SetNextPostMatchEventTimer(0.3f);
                           }, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Top, FPageOkDialog.AndroidBackButtonType.Button0));
    }

    /// <summary>
    /// The level-up flag is consumed here, so a single level-up queues a single dialog even though
    /// UpdateLevel also calls this on every XP change and every Refresh.
    /// </summary>
    public void CheckPlayerLevelUp()
    {
        if (FApp.PlayerData.PlayerLeveledUp)
        {
            FApp.PlayerData.PlayerLeveledUp = false;
            mPostMatchEvents.Add(new FMetaMapPostMatchEvent(PostMatchEventOrder.LevelUp, ShowPlayerLevelUpDialog));
        }
    }
    /// <summary>
    /// The title is formatted with the current player level, and dismissing the dialog advances the
    /// queue after 0.3 s.
    /// </summary>
    protected void ShowPlayerLevelUpDialog()
    {
        int level = FApp.PlayerData.GetPlayerLevel();
        mOpenPages.Add(FApp.HUD.OpenOkDialog(FLoc.Format("Player.LevelUp.Title", level), FLoc.GetString("Player.LevelUp.Body"), delegate
                           {
            SetNextPostMatchEventTimer(0.3f);
        }, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Top, FPageOkDialog.AndroidBackButtonType.Button0));
    }

    /// <summary>
    /// Reverses HandleAddedToStage. It unsubscribes, hides the 3D objects and restores camera
    /// clearing. It empties the queue and sets the timer to idle so no event fires while the page
    /// is off stage. It also closes tracked dialogs that are still on and destroys the fireworks
    /// and level-up effects from upgrade dialogs.
    /// </summary>
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        FApp.PlayerData.PlayerXPChangedEvent -= UpdateLevel;
		FApp.PlayerData.PlayerGoldChangedEvent -= UpdateGold;
		FApp.PlayerData.PlayerGemsChangedEvent -= UpdateGems;
		FApp.PlayerData.PlayerGoodsChangedEvent -= UpdateGoods;
		FApp.PlayerData.PlayerManaChangedEvent -= UpdateMana;
		FApp.PlayerData.PlayerWaterChangedEvent -= UpdateWater;
        FApp.PlayerData.PlayerLivesChangedEvent -= UpdateLives;
        FApp.PlayerData.LevelsUnlockedChangedEvent -= Refresh;
        FApp.PlayerData.UpgradesOwnedChangedEvent -= Refresh;
        FApp.PlayerData.InventoryChangedEvent -= MarkInventoryChangedDirtyFlag;

        SetGameObjectsActive(false);
        Futile.EnableCameraClearing(true);
        
        DisableTerritoryBubble();
        ShowTapComplete();
        mPostMatchEvents.Clear();
        mNextPostMatchEventTriggerTime = -1.0f;
        foreach (FUIPage page in mOpenPages)
        {
            if (page != null && page.On)
            {
                FApp.HUD.RemovePage(page);
            }
        }
        mOpenPages.Clear();
        // Fireworks are walked from back to front. Each loses its game object, then its place on
        // the UI stage, then its node, and the list is cleared at the end.
        for (int i = mFireworks.Count - 1; i >= 0; i--)
        {
            if (mFireworks[i] != null)
            {
                FGameObjectNode go = (FGameObjectNode)mFireworks[i];
                if (go != null)
                {
                    go.DestroyGameObject();
                }
                FApp.HUD.UIStage.RemoveChild(mFireworks[i]);
                mFireworks[i].Dispose();
            }
        }
        mFireworks.Clear();
        foreach (FGameObjectWrapper level in mLevelUpHighlights)
        {
            if (level != null)
            {
                level.Dispose();
            }
        }
        mLevelUpHighlights.Clear();
    }

    /// <summary>
    /// Shows or hides the map, its camera and its light together. Each one is skipped while it is
    /// null, so this also works before Create3DMap has run.
    /// </summary>
    protected void SetGameObjectsActive(bool active)
    {
        if (mMetaMapGO != null)
        {
            mMetaMapGO.SetActive(active);
        }
        if (mMetaMapCam != null)
        {
			mMetaMapCam.gameObject.SetActive(active);
        }
        if (mMetaMapLight != null)
        {
            mMetaMapLight.SetActive(active);
        }
    }
    /// <summary>
    /// Per-frame driver. It handles badge recounts and deferred counter updates, first-play hints,
    /// syncing the 3D-anchored UI, parabolic flyoffs and light fades. It also runs the tutorial
    /// taps, the story-button bounce and the post-match event timer.
    /// </summary>
    protected override void HandleUpdate()
    {
        base.HandleUpdate();
        
        // Any number of inventory events since the last frame lead to one recount here, and then
        // the flag is cleared.
        if (mInventoryChangedDirtyFlag)
        {
            UpdateCraftableRecipeCount();
            UpdateUpgradableHeroesCount();
            UpdateInventoryButtonBadge();
            mInventoryChangedDirtyFlag = false;
        }
        UpdateLives();

        if (mNeedToUpdateMedals)
        {
            UpdateMedals();
        }
		if (mNeedToUpdateGold)
		{
			UpdateGold();
		}
		if (mNeedToUpdateGems)
		{
			UpdateGems();
		}
		if (mNeedToUpdateGoods)
		{
			UpdateGoods();
		}
		
        // The first-play hint runs only while no territory bubble is open. It taps
        // mShowTapForLevel every 3 s, and the first tap comes after the 5 s that
        // OnCompleteTransitionIn sets.
        if (DoShowTap && mTerritoryBubble == null)
        {
            mShowTapTimer -= Time.deltaTime;
            if (mShowTapTimer <= 0.0f)
            {
                mShowTapTimer = FPageMetaMap.cTimeBetweenTaps;
                ShowLevelTap(mShowTapForLevel);
            }
        }

        // Territories and regions follow their 3D anchors through the map camera every frame.
        // mMetaUI then re-runs its layout so that the children of those nodes follow.
        if (MapCamera != null)
        {
            foreach (FMapTerritory level in mTerritories)
            {
            	level.SyncUIPosition(MapCamera);
            }
            foreach (FMapRegion region in mRegions)
            {
                region.SyncUIPosition(MapCamera);
            }
            mMetaUI.ResizeChildren();
        }
        // Removing the entry at i and stepping i back keeps the flyoff that moves into slot i from
        // being skipped this frame.
        for (int i = 0; i < mResourceFlyoffs.Count; ++i)
        {
            if (mResourceFlyoffs[i].UpdateParabolicMotion())
            {
                mResourceFlyoffs.RemoveAt(i);
                i--;
            }
        }
        // Mathf.Lerp clamps its factor to the range 0 to 1, so the intensity stays between a
        // quarter of LightIntensity and all of it. The fade ends when the value reaches 0 while
        // darkening or 1 while undarkening.
        if (mDarkenState == DarkenState.Darken)
        {
            mDarkenElapsedTime -= (Time.deltaTime / DarkenDuration);
            Mathf.Clamp(mDarkenElapsedTime, 0f, 1f);
            float intensity = Mathf.Lerp(0.25f * LightIntensity, LightIntensity, mDarkenElapsedTime);
            mMetaMapLight.GetComponent<Light>().intensity = intensity;
            if (mDarkenElapsedTime <= 0)
            {
                mDarkenState = DarkenState.None;
            }
        }
        else if (mDarkenState == DarkenState.Undarken)
        {
            mDarkenElapsedTime += (Time.deltaTime / UnDarkenDuration);
            Mathf.Clamp(mDarkenElapsedTime, 0f, 1f);
            float intensity = Mathf.Lerp(0.25f * LightIntensity, LightIntensity, mDarkenElapsedTime);
            mMetaMapLight.GetComponent<Light>().intensity = intensity;
            if (mDarkenElapsedTime >= 1)
		    {
			    mDarkenState = DarkenState.None;
		    }
        }
        // Town tutorial taps repeat every 3 s on the first target that applies: the OK button of
        // the tutorial dialog while it is open, then the saved popup node once the Town001 popup
        // has shown, and otherwise the Town001 territory itself.
        if (DoTutorial && DoTutorialTap)
        {
            if (mTutorialOkDialog != null)
            {
                mShowTapTimer -= Time.deltaTime;
                if (mShowTapTimer <= 0.0f)
                {
                    mShowTapTimer = FPageMetaMap.cTimeBetweenTaps;
                    Vector2 pos = ((FPageOkDialog)mTutorialOkDialog).GetButton0Position();
                    ShowTap(pos, mTutorialOkDialog, true);
                }
            }
            else if (DoPageTap)
            {
                mShowTapTimer -= Time.deltaTime;
                if (mShowTapTimer <= 0.0f)
                {
                    mShowTapTimer = FPageMetaMap.cTimeBetweenTaps;                    
                    ShowTap(mPageTapPos, mPopupNode, true);
                }
            }
            else
            {
                mShowTapTimer -= Time.deltaTime;
                if (mShowTapTimer <= 0.0f)
                {
                    mShowTapTimer = FPageMetaMap.cTimeBetweenTaps;
                    ShowLevelTap("Town001");
                }
            }            
        }

        // A story step that names a button keeps it bouncing every 2 s until
        // HandleTutorialAdvanced replaces it or clears it.
        if (mBounceNode != null)
        {
            mBounceTimer -= Time.deltaTime;
            if (mBounceTimer <= 0.0f)
            {
                mBounceNode.Bounce();
                mBounceTimer = cTimeBetweenBounces;
            }
        }

        // While the timer runs and the event at the head has a priority below 9, the loading
        // collider blocks input, and it is removed just before that event fires. Subtracting one
        // after the timer expires pushes it well below zero, for example from -0.02 to -1.02, so
        // it stays idle until a handler re-arms it.
        if (mNextPostMatchEventTriggerTime >= 0.0f)
        {
            if (mPostMatchEvents.Count > 0 && mPostMatchEvents[0].priority < 9)
            {
                AddChild(mLoadingCollider); 
            }
            mNextPostMatchEventTriggerTime -= Time.deltaTime;
            if (mNextPostMatchEventTriggerTime <= 0.0f)
            {
                if (mPostMatchEvents.Count > 0 && mPostMatchEvents[0].priority < 9)
                {
                    RemoveChild(mLoadingCollider);
                }
                mNextPostMatchEventTriggerTime--;
                TriggerNextPostMatchEvent();
            }
        }
    }
    protected void UpdateCraftableRecipeCount()
    {
        int recipeCount = FApp.PlayerData.GetCraftableRecipeCount();
    }
    /// <summary>
    /// The deck badge shows the number of upgradable heroes and is hidden when that number is zero.
    /// </summary>
    protected void UpdateUpgradableHeroesCount()
    {
        int count = FApp.PlayerData.GetUpgradableHeroCount();
        if (count > 0)
        {
            mDeckButtonBadge.Visible = true;
            mDeckButtonBadge.SetText(count.ToString());
        }
        else
        {
            mDeckButtonBadge.Visible = false;
        }
    }
    /// <summary>
    /// The inventory badge shows the total inventory gains and is hidden when the total is zero.
    /// </summary>
    protected void UpdateInventoryButtonBadge()
    {
        int gains = FApp.PlayerData.TotalInventoryGains;
        if (gains > 0)
        {
            mInventoryButtonBadge.Visible = true;
            mInventoryButtonBadge.SetText(gains.ToString());
        }
        else
        {
            mInventoryButtonBadge.Visible = false;
        }
    }
    /// <summary>
    /// Pushes gold, gems, goods, mana and water to the display, but not medals. UnblockResourceSync
    /// calls this when a flyoff lifts a block.
    /// </summary>
    protected void SyncResources()
    {
        UpdateGold();
        UpdateGems();
        UpdateGoods();
        UpdateMana();
        UpdateWater();
    }
    /// <summary>
    /// While medals are blocked, neither branch runs and the flag keeps its value. A pending update
    /// from Refresh is therefore retried every frame until the block lifts. The counter changes
    /// with no animation delay.
    /// </summary>
    protected void UpdateMedals()
    {
        if (!IsBlockingResourceSync(MedalsResourceID))
        {
            if (mMedalsText != null)
            {
                int medalsAmount = FApp.PlayerData.GetResourceAmount(FApp.ResourceManager.ResourceIDs.Medals);
                mMedalsText.SetNumber(medalsAmount, 0.0f);
                mNeedToUpdateMedals = false;
            }
            else
            {
                mNeedToUpdateMedals = true;
            }
        }
    }
    /// <summary>
    /// Follows the same rule as medals, but the gold display update is handed to the resource
    /// panel.
    /// </summary>
    protected void UpdateGold()
    {
        if (!IsBlockingResourceSync(GoldResourceID))
        {
            if (mResources != null)
            {            
                mResources.UpdateGold();
                mNeedToUpdateGold = false;
            }
            else
            {                
                mNeedToUpdateGold = true;
            }
        }
    }
	/// <summary>
	/// Gems count up over GemDelay, which is then reset to its default. A slower delay set from
	/// outside therefore lasts for one update only.
	/// </summary>
	protected void UpdateGems()
	{
		if (!IsBlockingResourceSync(GemsResourceID))
		{
			if (mResources.GemsText != null)
			{
				mResources.GemsText.SetNumber(FApp.PlayerData.Gems, GemDelay);
				mNeedToUpdateGems = false;
                GemDelay = FPageMetaMap.cDefaultGemDelay;
			}
			else
			{                
				mNeedToUpdateGems = true;
			}
		}
	}
    protected void UpdateGoods()
	{        
		if (!IsBlockingResourceSync(GoodsResourceID))
		{
			if (mResources.GoodsText != null)
			{
				mResources.GoodsText.SetNumber(FApp.PlayerData.Goods, GoodsDelay);
				mNeedToUpdateGoods = false;
                GoodsDelay = FPageMetaMap.cDefaultGoodsDelay;
			}
			else
			{                
				mNeedToUpdateGoods = true;
			}
		}
	}
    protected void UpdateMana()
    {
    }
    protected void UpdateWater()
    {
    }
    protected void UpdateLives()
    {
    }
    /// <summary>
    /// Shows "upgrading / total" for villager huts; for example, 3 huts with 1 upgrading shows "1 /
    /// 3". With no huts the widgets are taken off mBaseUI, and the next call that finds huts puts
    /// them back through LayoutArchitects.
    /// </summary>
    public void UpdateArchitects()
    {
        int upgradingBuildingCount = FApp.BuildManager.GetUpgradingBuildingCount();
        int totalBuildingCount = FApp.BuildManager.GetBuildingCount("VillagerHut", 0, true);
        if (totalBuildingCount == 0)
        {
            mBaseUI.RemoveChild(mArchitectsBG);
            mBaseUI.RemoveChild(mArchitectsIcon);
        }
        else
        {
            LayoutArchitects(mMedalsBG);
            mArchitectsBG.SetText(upgradingBuildingCount + " / " + totalBuildingCount);
        }
    }

    /// <summary>
    /// While the story popup is on, a button works only if it is the one the current story step
    /// asks for and the story can advance. That tap advances the story and then performs the
    /// button's normal action, and any other tap is ignored. Every button handler in this page
    /// opens with the same check.
    /// </summary>
    protected void HandleBackButton(FUIButton button, FTouch touch)
    {
        if (FApp.HUD.PageStoryPopup.On)
        {
            string name = ((FNode)button).Name;
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(name) && FApp.HUD.PageStoryPopup.CanAdvanceStory())
            {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
            else
            {
                return;
            }
        }
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PopPage(this);
        FApp.HUD.PushPage(FApp.HUD.PageMainMenu);
    }

    /// <summary>
    /// The hardware back button skips the story check and always returns true, marking the press as
    /// handled.
    /// </summary>
    public override bool HandleAndroidBackButton()
    {
        FApp.HUD.PopPage(this);
        FApp.HUD.PushPage(FApp.HUD.PageMainMenu);
        return true;
    }

    /// <summary>
    /// Three tweens (dialog, meta UI and base UI) end here, and only the dialog's tween runs the
    /// body, so it executes once per entry. The body removes the pages below this one, destroys any
    /// live world, and sets up the first-play hint while the story level is below 4. It then starts
    /// the post-match queue, waiting for the loading page to leave first when that page is on.
    /// </summary>
    protected override void OnCompleteTransitionIn(AbstractGoTween tween)
    {
        GoTween goTween = tween as GoTween;
        if (goTween.target != mDialog)
        {
            return;
        }
        FApp.HUD.RemovePagesUnder(this);
        

        AllowUpdates = true;

        if (FApp.World != null)
        {
            FApp.DestroyWorld();
        }
        // The hint goes to Map002 when Map001 is won and Map002 is not. Otherwise it goes to
        // Map003 when Map002 is won and Map003 is not, and in every other case to FTUE001.
        if (FApp.PlayerData != null && FApp.PlayerData.CurrentStoryLevel < 4)
        {
            DoShowTap = true;
            mShowTapTimer = 5.0f;
            if (TapThisLevel("Map002", "Map001"))
            {
                mShowTapForLevel = "Map002";
            }
            else if (TapThisLevel("Map003", "Map002"))
            {
                mShowTapForLevel = "Map003";
            }
            else
            {
                mShowTapForLevel = "FTUE001";
            }
        }
        else
        {
            DoShowTap = false;
        }
        
        FApp.PlayerData.BoatFVPLevel = string.Empty;
        // With the loading page up, the queue starts only when that page finishes transitioning
        // out. The zoom-out and action-bubble events are queued only on this path, and the bubbles
        // are hidden first so that they can animate back in.
        if (FApp.HUD.PageLoading.On)
        {
            FApp.HUD.PageLoading.HandleTransitionOutComplete -= StartPostMatchEvents;
            FApp.HUD.PageLoading.HandleTransitionOutComplete += StartPostMatchEvents;
            if (FUtil.Valid(FApp.PlayerData.BoatFVPLevel))
            {
                for (int i = 0; i < mTerritories.Count; ++i)
                {
                    if (string.Equals(mTerritories[i].LevelName, FApp.PlayerData.BoatFVPLevel))
                    {
                        LastPlayedTerritory = mTerritories[i];
                        break;
                    }
                }
            }
            if (LastPlayedTerritory != null)
            {
                // The camera starts close, at distance 5, so the queued zoom-out has room to pull
                // back.
                mMapScroll.TouchInterface.SetCameraDistance(5.0f);
                mPostMatchEvents.Add(new FMetaMapPostMatchEvent(PostMatchEventOrder.ZoomOut, PostMatchZoomOutSequence, LastPlayedTerritory));  
            }

            foreach (FMapTerritory level in mTerritories)
            {
                level.HideActionBubble();
            }
            mPostMatchEvents.Add(new FMetaMapPostMatchEvent(PostMatchEventOrder.GuitarPicks, PostMatchGuitarPicks));  
            FApp.HUD.PageLoading.TransitionOut();
        }
        else
        {
            StartPostMatchEvents();
        }
    }

    /// <summary>
    /// Staggers the action-bubble animations 0.1 s apart among the territories that actually
    /// animate. For example, three animating territories start at 0, 0.1 and 0.2 s, and territories
    /// that don't animate add no delay.
    /// </summary>
    protected void PostMatchGuitarPicks()
    {
        if (mTerritories == null)
        {
            SetNextPostMatchEventTimer(0.0f);
            return;
        }
        float delay = 0.0f;
        foreach (FMapTerritory level in mTerritories)
        {
            if (level.DoActionBubbleAnimation(delay))
            {
                delay += 0.1f;
            }
        }
        SetNextPostMatchEventTimer(0.3f);
    }


    /// <summary>
    /// Entry point for the event queue. It casts the payload to a territory and zooms away from it,
    /// advancing at once when the payload is null.
    /// </summary>
    protected void PostMatchZoomOutSequence(object data)
    {
        FMapTerritory level = (FMapTerritory)data;
        if (level == null)
        {
            SetNextPostMatchEventTimer(0.0f);
            return;
        }
        PostMatchZoomOutSequence(level, false);
    }
    /// <summary>
    /// Only the first zoom per stage entry runs, because HandleAddedToStage resets the guard; later
    /// calls only re-arm the timer. Input stays blocked for 1.3 s, which covers the 1.1 s move, and
    /// then the queue continues. Without returnToOldPosition the camera centers on the territory at
    /// the pre-match distance.
    /// </summary>
    protected void PostMatchZoomOutSequence(FMapTerritory level, bool returnToOldPosition)
    {
        if (level == null)
        {
            SetNextPostMatchEventTimer(0.0f);
            return;
        }
        if (mPostMatchZoomStarted)
        {
            SetNextPostMatchEventTimer(0.3f);
            return;
        }
        mPostMatchZoomStarted = true;
        FCameraMoveData move = new FCameraMoveData();
        if (returnToOldPosition)
        {
            move.TargetPosition = mPreMatchCameraPosition;
            move.Duration = 1.1f;
            move.CalculateStartPercent = false;
            move.ZoomDirectlyToPoint = true;
        }
        else
        {
            move.TargetPosition = level.GetPos();
            move.Duration = 1.1f;
            move.CalculateStartPercent = false;
            move.Zoom = mPreMatchCameraZoom;
        }
        List<FCameraMoveData> moves = new List<FCameraMoveData>();
        moves.Add(move);
        AddChild(mLoadingCollider);
        FNodeActionSequence sequence = new FNodeActionSequence(
                                            new FNodeActionCallMethod
                                            (
                                                delegate()
                                                {
                                                    MapScroll.TouchInterface.CenterCameraOnPoint(moves, false);
                                                },
                                                false
                                            ),
                                            new FNodeActionDelay(1.3f),
                                            new FNodeActionCallMethod
                                            (
                                                delegate() 
                                                { 
                                                    RemoveChild(mLoadingCollider); 
                                                    SetNextPostMatchEventTimer(0.3f);
                                                }, 
                                                true
                                            )
                                        );
        AddAction(sequence);
    }

    /// <summary>
    /// Records the territory and the camera position and distance that the post-match zoom later
    /// uses.
    /// </summary>
    public void SavePreMatchCameraInfo(FMapTerritory level)
    {
        LastPlayedTerritory = level;
        mPreMatchCameraPosition = GetCameraPosition();
        mPreMatchCameraZoom = MapScroll.TouchInterface.GetCameraDistance();
    }

    /// <summary>
    /// Returns true only when the previous level has info with at least one win, and this level has
    /// no info or no wins.
    /// </summary>
    protected bool TapThisLevel(string thisLevel, string previousLevel)
    {
        FLevelInfo prevLevelInfo = FApp.PlayerData.GetLevelInfo(previousLevel, false);
        if (prevLevelInfo == null || prevLevelInfo.Wins == 0)
        {
            return false;
        }
        FLevelInfo thisLevelInfo = FApp.PlayerData.GetLevelInfo(thisLevel, false);
        if (thisLevelInfo == null || thisLevelInfo.Wins == 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Input is blocked for the whole transition out, and OnCompleteTransitionOut removes the
    /// block.
    /// </summary>
    public override bool TransitionOut()
    {
        AddChild(mLoadingCollider);        
        TransitionOut(mDialog);
        TransitionOut(mMetaUI);
        TransitionOut(mBaseUI);
        return true;
    }

    protected override void OnCompleteTransitionOut(AbstractGoTween tween)
    {
        base.OnCompleteTransitionOut(tween);
        RemoveChild(mLoadingCollider);
    }

    /// <summary>
    /// Shows a tap hint on a territory found by its level key. An unknown key does nothing.
    /// </summary>
    public void ShowLevelTap(string level = "FTUE001")
    {
        FMapTerritory territory = GetTerritory(level);
        if (territory != null)
        {
            ShowTap(Vector2.zero, territory, true);
        }
    }

    /// <summary>
    /// After the story check, pushes the store page and clears popups.
    /// </summary>
    protected void HandleStoreButton(FUIButton button, FTouch touch)
    {
        if (FApp.HUD.PageStoryPopup.On)
        {
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(((FNode)button).Name) && FApp.HUD.PageStoryPopup.CanAdvanceStory())
            {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
            else
            {
                return;
            }
        }
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageStore);
        ClearPopups();
    }
    
    protected void HandleLeaderboardsButton(FUIButton button, FTouch touch)
    {
        if (FApp.HUD.PageStoryPopup.On)
        {
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(((FNode)button).Name) && FApp.HUD.PageStoryPopup.CanAdvanceStory())
            {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
            else
            {
                return;
            }
        }
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageLeaderboards);
    }
    
    /// <summary>
    /// Opening the events page hides the attack badge until UpdateNewAttacksButton shows it again.
    /// The badge fields exist only when new attacks are not shown automatically.
    /// </summary>
    protected void HandleAttacksButton(FUIButton button, FTouch touch)
    {
        if (FApp.HUD.PageStoryPopup.On)
        {
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(((FNode)button).Name) && FApp.HUD.PageStoryPopup.CanAdvanceStory())
            {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
            else
            {
                return;
            }
        }
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageEvents);
        if (mAttacksButtonBadgeBackground != null)
        {
            mAttacksButtonBadgeBackground.Visible = false;
            mAttacksButtonBadgeLabel.Visible = false;
        }
    }
    
    /// <summary>
    /// Opens a localized information dialog, tracked in mOpenPages so that leaving the stage closes
    /// it.
    /// </summary>
    protected void HandleChatButton(FUIButton button, FTouch touch)
    {
        if (FApp.HUD.PageStoryPopup.On)
        {
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(((FNode)button).Name) && FApp.HUD.PageStoryPopup.CanAdvanceStory())
            {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
            else
            {
                return;
            }
        }
        FApp.SoundManager.PlaySoundSet("UIButton");
        mOpenPages.Add(FApp.HUD.OpenOkDialog(FLoc.GetString("Chat.Title"), FLoc.GetString("Chat.Body"), null, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Top, FPageOkDialog.AndroidBackButtonType.Button0));
    }

    protected void HandleGuildsButton(FUIButton button, FTouch touch)
    {
        if (FApp.HUD.PageStoryPopup.On)
        {
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(((FNode)button).Name) && FApp.HUD.PageStoryPopup.CanAdvanceStory())
            {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
            else
            {
                return;
            }
        }
        ShowGuildPage();
    }

    /// <summary>
    /// Used both by the guilds button and by a tap on the guild hall in HandleMapPress.
    /// </summary>
    protected void ShowGuildPage()
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageGuilds);
    }
    protected void HandleBackgroundPress(FUICollider button, FTouch touch)
    {
        DisableTerritoryBubble();
    }

    /// <summary>
    /// Casts a ray from the map camera through the press and stops at the first hit, checking in
    /// order: region towers (skipped during the town tutorial), then territories, then the guild
    /// hall collider within 1000 units. A press that hits nothing closes info popups, unless a
    /// story popup is showing.
    /// </summary>
    public void HandleMapPress(Vector3 screenPos)
    {
        Ray ray = mMetaMapCam.ScreenPointToRay(screenPos);
        for (int i = 0; i < mRegions.Count; ++i)
        {
            FMapRegion region = mRegions[i];
            if (region == null || DoTutorial)
            {
                continue;
            }
            bool result = region.TowerCollide(ray);
            if (result)
            {
                DisableInfoPopups();
                region.HandleTowerButton();
                return;
            }
        }
        for (int i = 0; i < mTerritories.Count; ++i)
        {
            FMapTerritory level = mTerritories[i];
            if (level == null)
            {
                continue;
            }
            bool result = level.TerritoryCollide(ray);
            if (result)
            {
                level.HandleTerritoryButton();
                return;
            }
        }
        if (mGuildHallGOW != null && mGuildHallGOW.GO != null && mGuildHallGOW.GO.GetComponent<Collider>() != null)
        {
            RaycastHit hitInfo;
            bool result = mGuildHallGOW.GO.GetComponent<Collider>().Raycast(ray, out hitInfo, 1000.0f);
            if (result)
            {
                ShowGuildPage();
                return;
            }
        }
        if (!FApp.HUD.PageStoryPopup.On)
        {
            DisableInfoPopups();
        }
    }

    /// <summary>
    /// Closes the popups on every region and territory except the ones passed in, so the caller's
    /// own popup stays open. With no arguments, every popup closes.
    /// </summary>
    public void DisableInfoPopups(FMapTerritory currentTerritory = null, FMapRegion currentRegion = null)
    {
        for (int i = 0; i < mRegions.Count; ++i)
        {
            if (mRegions[i] != null && mRegions[i] != currentRegion)
            {
                mRegions[i].DisablePopup();
            }
        }
        for (int i = 0; i < mTerritories.Count; ++i)
        {
            if (mTerritories[i] != null && mTerritories[i] != currentTerritory)
            {
                mTerritories[i].DisableAllPopups();
            }
        }
    }

    /// <summary>
    /// Uses the same exclusion rule as DisableInfoPopups, but territories close only their top
    /// popup.
    /// </summary>
    public void DisableTopPopups(FMapTerritory currentTerritory = null, FMapRegion currentRegion = null)
    {
        for (int i = 0; i < mRegions.Count; ++i)
        {
            if (mRegions[i] != null && mRegions[i] != currentRegion)
            {
                mRegions[i].DisablePopup();
            }
        }
        for (int i = 0; i < mTerritories.Count; ++i)
        {
            if (mTerritories[i] != null && mTerritories[i] != currentTerritory)
            {
                mTerritories[i].DisableTopPopup();
            }
        }
    }

    /// <summary>
    /// The bubble is created and initialized only when none exists. While one exists, later calls
    /// re-add it to mDialog and move it to the new territory's position without initializing it
    /// again. Opening the bubble ends the current tap hint, and HandleUpdate shows first-play hints
    /// only while no bubble exists.
    /// </summary>
    public void EnableTerritoryBubble(FMapTerritory territory)
    {
        if (territory == null || territory.CampaignLevel == null)
        {
            return;
        }
        if (mTerritoryBubble == null)
        {
            mTerritoryBubble = new FMapTerritoryBubble();
            mTerritoryBubble.Init(territory.CampaignLevel);
        }
        mTerritoryBubble.AddSimpleConstraintX(FMapTerritoryBubble.cBubbleSize.x + FMapTerritoryBubble.cBubblePointerSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
        mTerritoryBubble.AddSimpleConstraintY(FMapTerritoryBubble.cBubbleSize.y + FMapTerritoryBubble.cBubblePointerSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);        
        mDialog.AddChild(mTerritoryBubble);
        mTerritoryBubble.HandleResize();
        mTerritoryBubble.ResizeChildren();
        mTerritoryBubble.Position = territory.Position;
        ShowTapComplete();
    }

    /// <summary>
    /// Removing, disposing and clearing the bubble lets EnableTerritoryBubble build and initialize
    /// a fresh one next time.
    /// </summary>
    public void DisableTerritoryBubble()
    {
        if (mTerritoryBubble != null)
        {
            mTerritoryBubble.RemoveFromContainer();
            mTerritoryBubble.Dispose();
            mTerritoryBubble = null;
        }
    }

    /// <summary>
    /// Looks up the level that follows the last focused one by ID + 1. It returns false when
    /// nothing has been focused or when either level can't be found.
    /// </summary>
    public bool AnimateToNextLevel()
    {
        if (mCurrentLevelID < 0)
        {
            return false;
        }
        FCampaignLevel currentLevel = FApp.CampaignManager.GetLevel(mCurrentLevelID);
        if (currentLevel == null)
        {
            return false;
        }
        FCampaignLevel nextLevel = FApp.CampaignManager.GetLevel(currentLevel.ID + 1);
        if (nextLevel == null)
        {
            return false;
        }
        return AnimateFromLevelToLevel(currentLevel, nextLevel, true, 1.0f);
    }

    public bool AnimateFromLevelToLevel(FCampaignLevel a, FCampaignLevel b, bool popupLevelDialog, float time = 1.0f)
    {
        return true;
    }

    protected void OpenLevelPopup(AbstractGoTween tween, FCampaignLevel level)
    {
        if (level == null)
        {
            return;
        }
        FMapTerritory territory = null;
        territory = GetTerritory(level);
        if (territory == null)
        {
            return;
        }
        territory.ShowPopup();
    }
    /// <summary>
    /// Matches by reference to the campaign level object and returns the first match, or null.
    /// </summary>
    public FMapTerritory GetTerritory(FCampaignLevel level)
    {
        for (int i = 0; i < mTerritories.Count; ++i)
        {
            if (mTerritories[i].CampaignLevel == level)
            {
                return mTerritories[i];
            }
        }
        return null;
    }
    /// <summary>
    /// Matches by AlternateKey and returns the first match, or null when no territory has that key.
    /// </summary>
    public FMapTerritory GetTerritory(string level)
    {
        for (int i = 0; i < mTerritories.Count; ++i)
        {
            if (mTerritories[i].CampaignLevel.AlternateKey == level)
            {
                return mTerritories[i];
            }
        }
        return null;
    }

	/// <summary>
	/// Centers the camera on the level's territory and remembers the level's ID for
	/// AnimateToNextLevel. It returns false when the level, the scroll area or the territory is
	/// missing.
	/// </summary>
	public bool FocusOnLevel(FCampaignLevel level, bool lockCameraWhileMoving = false, bool showLetterbox = false, float duration = 0.45f, bool doStartPercent = true, bool allowCameraZoom = false)
	{
		if (level == null || mMapScroll == null)
		{
			return false;
		}
		FMapTerritory territory = GetTerritory(level);
		if (territory == null)
		{
			return false;
		}
        
		FocusOnPosition(territory.GetPos(), lockCameraWhileMoving, showLetterbox, duration, doStartPercent, allowCameraZoom);
		mCurrentLevelID = level.ID;
		return true;
	}
	/// <summary>
	/// An unlocked move uses the simple centering call. A locked move goes through a one-element
	/// move list, which is the only path that honors showLetterbox.
	/// </summary>
	public bool FocusOnPosition(Vector3 position, bool lockCameraWhileMoving = false, bool showLetterbox = false, float duration = 0.45f, bool doStartPercent = true, bool allowCameraZoom = false)
	{
		if (mMapScroll == null)
		{
			return false;
		}
		if (!lockCameraWhileMoving)
		{
			mMapScroll.TouchInterface.CenterCameraOnPoint(position, duration, doStartPercent, allowCameraZoom);  
		}
		else
		{
            FCameraMoveData move = new FCameraMoveData();
            move.TargetPosition = position;
            move.Duration = duration;
            move.CalculateStartPercent = doStartPercent;
            move.ZoomDirectlyToPoint = allowCameraZoom;

            List<FCameraMoveData> moves = new List<FCameraMoveData>();
            moves.Add(move);
            mMapScroll.TouchInterface.CenterCameraOnPoint(moves, showLetterbox);
		}
		return true;
	}

    /// <summary>
    /// Marks every counter for an update so that HandleUpdate retries until the nodes accept it. It
    /// then refreshes the castle level (which may queue a level-up dialog), the architects, every
    /// territory and the metamap player, and finally raises RefreshEvent.
    /// </summary>
    public override void Refresh()
    {        
        base.Refresh();

        mNeedToUpdateMedals = true;
		mNeedToUpdateGold = true;
		mNeedToUpdateGems = true;
		mNeedToUpdateGoods = true;
		mNeedToUpdateMana = true;
        mNeedToUpdateWater = true;

        UpdateLevel();
        UpdateArchitects();
        UpdateRequests();

        for (int i = 0; i < mTerritories.Count; ++i)
        {
            mTerritories[i].Refresh();
        }

        FApp.PlayerData.RefreshMetamapPlayer();

        if (RefreshEvent != null)
        {
            RefreshEvent();
        }
    }

    /// <summary>
    /// Adds a territory to the pending list, whose actions ClearTerritoryTransitions stops.
    /// </summary>
    public void SetupTerritoryStateTransition(FMapTerritory territory)
    {
        mTerritoryStateTransitions.Add(territory);
    }

    public void ClearTerritoryTransitions()
    {
        for (int i = 0; i < mTerritoryStateTransitions.Count; ++i)
        {
            if (mTerritoryStateTransitions[i] != null)
            {
                mTerritoryStateTransitions[i].StopAllActions();
            }
        }
        mTerritoryStateTransitions.Clear();
        mTerritoryStateTransitionsSave.Clear();
    }

    /// <summary>
    /// Uses the same order as entering the stage: stop the transitions, refresh, then run the story
    /// checks.
    /// </summary>
    public void SpecialRefresh()
    {
        ClearTerritoryTransitions();
        Refresh();
        CheckTerritoryTransitions();
    }

    /// <summary>
    /// The pending list is emptied first, so the count check passes and each saved territory's
    /// level info is resynced after the story check.
    /// </summary>
    public void CheckTerritoryTransitions()
    {
        float delay = 0.0f;
        for (int i = mTerritoryStateTransitions.Count - 1; i >= 0; --i)
        {
            mTerritoryStateTransitions.RemoveAt(i);
        }
        CheckForLevelStoryEvents(delay);
        if (mTerritoryStateTransitions.Count == 0)
        {
            for (int i = 0; i < mTerritoryStateTransitionsSave.Count; ++i)
            {
                FLevelInfo info = FApp.PlayerData.GetLevelInfo(mTerritoryStateTransitionsSave[i].CampaignName, false);
                if (info != null)
                {
                    info.SyncState();
                }
            }
        }
    }



	/// <summary>
	/// With no wins at all, this queues the FTUE001 story event. Otherwise, for each unlocked
	/// territory with story events not yet shown, it marks them as needing display. When the first
	/// event names another level that has info, the need moves to that level's redirect story, and
	/// this level's story is marked as shown instead.
	/// </summary>
	protected void CheckForLevelStoryEvents(float delay)
	{
		FCampaignLevel level = null;
        if (FApp.PlayerData.TotalWins <= 0)
        {
            level = FApp.CampaignManager.GetLevel("FTUE001");
            delay = Mathf.Max(delay, 1.0f);
            if (FApp.HUD.PageStoryPopup != null)
            {
                mPostMatchEvents.Add(new FMetaMapPostMatchEvent(PostMatchEventOrder.StoryEvents, ShowLevelUnlockStorySequence, level));
            }
        }        
        else
        {
            for (int i = 0; i < mTerritories.Count; ++i)
            {
                FMapTerritory territory = mTerritories[i];
                if (territory == null)
                {
                    continue;
                }            
                FCampaignLevel campaignLevel = FApp.CampaignManager.GetLevel(territory.LevelName);
                FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(territory.LevelName, false);
                if (campaignLevel == null || levelInfo == null)
                {
                    continue;
                }
                // The territory qualifies only when it is unlocked, has at least one story event,
                // and reports that its story event was not shown.
                if (levelInfo.State == FLevelInfo.LevelStates.Unlocked && campaignLevel.StoryEvents != null && campaignLevel.StoryEvents.Count > 0 && !levelInfo.GetWasStoryEventShown(FLevelInfo.StoryType.StoryEvent))
                {
                    level = campaignLevel;

                    bool redirect = false;
                    if (FUtil.Valid(campaignLevel.StoryEvents[0].LevelName))
                    {
                        FCampaignLevel redirectLevel = FApp.CampaignManager.GetLevel(campaignLevel.StoryEvents[0].LevelName);
                        if (redirectLevel != null)
                        {
                            FLevelInfo redirectLevelInfo = FApp.PlayerData.GetLevelInfo(redirectLevel.AlternateKey, false);
                            if(redirectLevelInfo != null)
                            {
                                if (redirectLevelInfo.mStoryEventsNeedsShown.ContainsKey(FLevelInfo.StoryType.RedirectStoryEvent))
                                {
                                    redirectLevelInfo.mStoryEventsNeedsShown[FLevelInfo.StoryType.RedirectStoryEvent] = true;
                                }
                                else
                                {
                                    redirectLevelInfo.mStoryEventsNeedsShown.Add(FLevelInfo.StoryType.RedirectStoryEvent, true);
                                }
                                redirect = true;
                            }
                        }
                    }
                    if (!redirect)
                    {
                        if (levelInfo.mStoryEventsNeedsShown.ContainsKey(FLevelInfo.StoryType.StoryEvent))
                        {
                            levelInfo.mStoryEventsNeedsShown[FLevelInfo.StoryType.StoryEvent] = true;
                        }
                        else
                        {
                            levelInfo.mStoryEventsNeedsShown.Add(FLevelInfo.StoryType.StoryEvent, true);
                        }
                    }
                    else
                    {
                        if (levelInfo.mStoryEventsShown.ContainsKey(FLevelInfo.StoryType.StoryEvent))
                        {
                            levelInfo.mStoryEventsShown[FLevelInfo.StoryType.StoryEvent] = true;
                        }
                        else
                        {
                            levelInfo.mStoryEventsShown.Add(FLevelInfo.StoryType.StoryEvent, true);
                        }
                    }
                }
            }                
        }
    }
    /// <summary>
    /// Marks the level's story as shown before it is displayed. The popup is pushed from a node
    /// action, and StoryComplete continues the queue through FinishShowingStorySequence. A level
    /// with no events moves the queue on immediately.
    /// </summary>
    public void ShowLevelUnlockStorySequence(object data)
	{
        FCampaignLevel level = (FCampaignLevel)data;
		if (level == null)
		{
			return;
		}
		if (level.StoryEvents.Count <= 0)
		{
			SetNextPostMatchEventTimer(0.0f);
			return;
		}
		FLevelInfo info = FApp.PlayerData.GetLevelInfo(level.AlternateKey, false);
		if (info != null)
        {
            info.SyncState();            
            if (info.mStoryEventsShown.ContainsKey(FLevelInfo.StoryType.StoryEvent))
            {
                info.mStoryEventsShown[FLevelInfo.StoryType.StoryEvent] = true;
            }
            else
            {
                info.mStoryEventsShown.Add(FLevelInfo.StoryType.StoryEvent, true);
            }
        }
		FNodeActionCallMethod showStoryMethod = 
			new FNodeActionCallMethod
			(
				delegate()
				{					
					DisableInfoPopups();
					FApp.HUD.PageStoryPopup.StoryComplete -= FinishShowingStorySequence;
					FApp.HUD.PageStoryPopup.StoryComplete += FinishShowingStorySequence;					
					FApp.HUD.PageStoryPopup.ShowStoryEvent(level.StoryEvents);
                    FApp.HUD.PushPage(FApp.HUD.PageStoryPopup);
                    FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleTutorialAdvanced;
                    FApp.HUD.PageStoryPopup.StoryAdvanced += HandleTutorialAdvanced;
                    
				},
				false
			);				
		FNodeActionSequence sequence = new FNodeActionSequence();
		sequence.AddAction(showStoryMethod);		
		AddAction(sequence);
        // Input rules are applied at once for whatever story the popup currently reports, without
        // waiting for the queued action. The needs-shown flag is then cleared if the level has
        // one.
        FStoryEvent story = FApp.HUD.PageStoryPopup.GetCurrentStory();
        if (story != null)
        {
            HandleTutorialAdvanced(story);
        }
        bool needsShown = false;
        if (info != null && info.mStoryEventsNeedsShown.TryGetValue(FLevelInfo.StoryType.StoryEvent, out needsShown))
        {
            info.mStoryEventsNeedsShown[FLevelInfo.StoryType.StoryEvent] = false;
        }
	}

    /// <summary>
    /// Follows the same flow as ShowLevelUnlockStorySequence, but uses the level's redirect story
    /// list and the redirect shown and needs-shown flags.
    /// </summary>
    public void ShowRedirectStoryEvents(object data)
    {
        FCampaignLevel level = (FCampaignLevel)data;
        if (level == null)
        {
            return;
        }
        if (level.RedirectStoryEvents.Count <= 0)
        {
            SetNextPostMatchEventTimer(0.0f);
            return;
        }
        FLevelInfo info = FApp.PlayerData.GetLevelInfo(level.AlternateKey, false);
        if (info != null)
        {
            info.SyncState();
            if (info.mStoryEventsShown.ContainsKey(FLevelInfo.StoryType.RedirectStoryEvent))
            {
                info.mStoryEventsShown[FLevelInfo.StoryType.RedirectStoryEvent] = true;
            }
            else
            {
                info.mStoryEventsShown.Add(FLevelInfo.StoryType.RedirectStoryEvent, true);
            }
        }
        FNodeActionCallMethod showStoryMethod =
                new FNodeActionCallMethod
                (
                        delegate()
                        {
                    DisableInfoPopups();
                    FApp.HUD.PageStoryPopup.StoryComplete -= FinishShowingStorySequence;
                    FApp.HUD.PageStoryPopup.StoryComplete += FinishShowingStorySequence;
                    FApp.HUD.PageStoryPopup.ShowStoryEvent(level.RedirectStoryEvents);
                    FApp.HUD.PushPage(FApp.HUD.PageStoryPopup);
                    FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleTutorialAdvanced;
                    FApp.HUD.PageStoryPopup.StoryAdvanced += HandleTutorialAdvanced;

                        },
                        false
                );
        FNodeActionSequence sequence = new FNodeActionSequence();
        sequence.AddAction(showStoryMethod);
        AddAction(sequence);
        FStoryEvent story = FApp.HUD.PageStoryPopup.GetCurrentStory();
        if (story != null)
        {
            HandleTutorialAdvanced(story);
        }
        bool needsShown = false;
        if (info != null && info.mStoryEventsNeedsShown.TryGetValue(FLevelInfo.StoryType.RedirectStoryEvent, out needsShown))
        {
            info.mStoryEventsNeedsShown[FLevelInfo.StoryType.RedirectStoryEvent] = false;
        }
    }

    /// <summary>
    /// Opens an upgrade dialog whose body shows buildableLevel + 1, for example 2 for level 1, and
    /// lists the effects in a horizontal scroll strip of 608 x 170 with 157.5-unit cells. It then
    /// fires ten fireworks and spawns a castle effect on the territory. Nothing opens when the
    /// buildable is null or has no entries.
    /// </summary>
    public void ShowUpgradeEffectsDialogue(FBuildable buildable, int buildableLevel, FMapTerritory territory)
    {
        if (buildable == null)
        {
            return;
        }
        List<FLevelUpDialogueEntry> dialogueEntries = buildable.GetLevelUpDialogueEntries(buildableLevel);
        if (dialogueEntries == null || dialogueEntries.Count <= 0)
        {
            return;
        }
        FPageOkDialog dialog = FApp.HUD.OpenOkDialog(FLoc.GetString("Buildable.Upgraded.Title"),
                                                     FLoc.Format("Buildable.Upgraded.Body", FLoc.GetString(buildable.DisplayName), buildableLevel+1),
                                                     delegate() { HandleDismissLevelUpOkDialog(); }, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Top, FPageOkDialog.AndroidBackButtonType.Button0);
        if (dialog != null && dialog.Dialog != null)
        {                        
            Vector2 gridArea = new Vector2(608, 170);
            Vector2 cellSize = new Vector2(157.5f, 157.5f);
            FUIScrollList scrollList = new FUIScrollList("BuildableUpgradeList");
            scrollList.Initialize(gridArea, cellSize);
            scrollList.AddSimpleConstraintX(gridArea.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
            scrollList.AddSimpleConstraintY(gridArea.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
            scrollList.CanScrollX = true;
            scrollList.CanScrollY = false;
            scrollList.LayoutHorizontal(gridArea, cellSize);
            scrollList.ClipToExtents = true;

            FSlicedSprite bg = new FSlicedSprite("BGTrans.png");
            bg.AddSimpleConstraintX(gridArea.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
            bg.AddSimpleConstraintY(gridArea.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 80.0f);            
            bg.AddChild(scrollList);

            for (int i = 0; i < dialogueEntries.Count; i++)
            {
                FLevelUpItemSlot slot = new FLevelUpItemSlot();
                string text = string.Empty;
                // Recipe entries already carry their display text, while other entries are
                // localization keys.
                if (dialogueEntries[i].IsRecipe)
                {
                    text = dialogueEntries[i].Text;
                }
                else
                {
                    text = FLoc.GetString(dialogueEntries[i].Text);
                }
                slot.Init(dialogueEntries[i].Icon, text, dialogueEntries[i].IsRecipe, cellSize);
                scrollList.AddItem(slot);
            }    

            dialog.Dialog.AddChild(bg);
            dialog.Dialog.ResizeChildren();

            float scale = 1.0f;
            int numItems = scrollList.GetNumItems();
            for (int i = 0; i < numItems; ++i)
            {
                FUIScrollListItem sItem = scrollList.GetItem(i);
                sItem.Scale = scale;
            }
            Vector2 newCellSize = new Vector2(cellSize.x * scale, cellSize.y * scale);
            scrollList.LayoutRows(gridArea, newCellSize, 1, true);
            // The dialog and its background are both made taller by the strip's height so that the
            // strip has room under the body text. The list is then scrolled to its far end.
            dialog.Dialog.AddSimpleConstraintY(dialog.Background.Height + scrollList.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
            dialog.Background.AddSimpleConstraintY(dialog.Background.Height + scrollList.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
            dialog.ResizeChildren();
            scrollList.SetScrollPosition(new Vector2(scrollList.MaxScrollX, scrollList.MinScrollY));

            // The fireworks start at 0.15 s and then follow every 0.15 to 0.35 s, so the tenth
            // comes between 1.5 and 3.3 s. Each one is inserted before the dialog on the UI stage
            // and kept in mFireworks so that leaving the stage destroys it.
            float totalDelay = 0.15f;
            for (int i = 0; i < 10; ++i)
            {
                FNodeActionSequence sequence = new FNodeActionSequence(new FNodeActionDelay(totalDelay),
                                                                       new FNodeActionCallMethod(delegate()
                                                                                                     {
                                                                                                         FNode fireworkNode = FApp.HUD.CreateRandomFirework();
                                                                                                         FApp.HUD.UIStage.AddChildBefore(fireworkNode, dialog);
                                                                                                         mFireworks.Add(fireworkNode);
                                                                                                     }, true));
                totalDelay += FRandom.Generic.RangeFloat(0.15f, 0.35f);
                bg.AddAction(sequence);
            }

            // The effect wrapper is stored so that dismissing the dialog can fade it.
            FImpactEffect fireworks = null;
            FGameObjectWrapper level = null;
            territory.SpawnImpactEffect("CastleFireworks", out fireworks, out level);
            mLevelUpHighlights.Add(level);
            mOpenPages.Add(dialog);
        }
    }
    
    /// <summary>
    /// Works on the newest highlight. It leaves the list at once, and its particles start a 2 s
    /// fade 3 s later. The closure keeps the wrapper and checks it again before fading.
    /// </summary>
    protected void HandleDismissLevelUpOkDialog()
    {
        if (mLevelUpHighlights == null || mLevelUpHighlights.Count <= 0)
        {
            return;
        }
        int index = mLevelUpHighlights.Count - 1;
        FGameObjectWrapper levelUp = mLevelUpHighlights[index];
        if (levelUp != null && levelUp.GO != null)
        {
            FNodeActionSequence sequence = new FNodeActionSequence(
                new FNodeActionDelay(3.0f),
                new FNodeActionCallMethod(delegate { 
                    if (levelUp != null && levelUp.GO != null) 
                    {
                        levelUp.FadeParticleSystems(2.0f);
                    }
            }, true));
            AddAction(sequence);
        }
        mLevelUpHighlights.RemoveAt(index);
    }

    /// <summary>
    /// Shows a buildable's story events for a level through the story popup, with the same
    /// completion and advance handlers as the other story sequences. Nothing happens when the
    /// buildable or its events are missing.
    /// </summary>
    public void ShowBuildableStorySequence(string aggregateType, int level)
    {
        FBuildable buildable = null;
        if (!FApp.BuildManager.GetBuildable(aggregateType, out buildable))
        {
            return;
        }
        List<FStoryEvent> storyEvents = buildable.GetStoryEvents(level);
        if (storyEvents == null || storyEvents.Count <= 0)
        {
            return;
        }
        FNodeActionCallMethod showStoryMethod =
            new FNodeActionCallMethod
            (
                delegate()
                {
                    DisableInfoPopups();
                    FApp.HUD.PageStoryPopup.StoryComplete -= FinishShowingStorySequence;
                    FApp.HUD.PageStoryPopup.StoryComplete += FinishShowingStorySequence;
                    FApp.HUD.PageStoryPopup.ShowStoryEvent(storyEvents);
                    FApp.HUD.PushPage(FApp.HUD.PageStoryPopup);
                    FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleTutorialAdvanced;
                    FApp.HUD.PageStoryPopup.StoryAdvanced += HandleTutorialAdvanced;
                },
                false
            );
        FNodeActionSequence sequence = new FNodeActionSequence();
        sequence.AddAction(showStoryMethod);
        AddAction(sequence);
        FStoryEvent story = FApp.HUD.PageStoryPopup.GetCurrentStory();
        if (story != null)
        {
            HandleTutorialAdvanced(story);
        }
    }

    /// <summary>
    /// Locks the camera and disables every base button together, or unlocks both together.
    /// </summary>
    public void SetInputDisabled(bool disableInput = true)
    {
        if (disableInput)
        {
            mMapScroll.TouchInterface.LockCameraMovement();           
            DisableBaseUI();
        }
        else
        {
            mMapScroll.TouchInterface.UnlockCameraMovement();
            EnableBaseUI();
        }
    }

    /// <summary>
    /// Applies the input rules for each story step. A step that names a button finds it, starts its
    /// bounce and keeps it enabled while the rest of the UI is disabled. A step that names a 3D
    /// object focuses the camera on the territory whose bone matches it and makes all the other
    /// territories ignore input. A null step ends the story: it unsubscribes, stops the bouncing
    /// and restores input.
    /// </summary>
    public void HandleTutorialAdvanced(FStoryEvent storyEvent)
    {
        if (storyEvent != null)
        {
            bool disableInput = false;
            mBounceNode = null;
            if (FUtil.Valid(storyEvent.ButtonName))
            {
                mBounceNode = FindChildWithName(storyEvent.ButtonName, true);
                if (mBounceNode != null)
                {
                    mBounceTimer = cTimeBetweenBounces;
                    disableInput = true;
                    FUIButton button = mBounceNode as FUIButton;
                    if (button != null)
                    {
                        button.Enable();
                    }
                }
            }
            if (FUtil.Valid(storyEvent.GOName))
            {
                disableInput = true;
            }

            if (disableInput)
            {
                foreach (FMapTerritory territory in mTerritories)
                {
                    if (FUtil.Valid(storyEvent.GOName) && string.Equals(storyEvent.GOName, territory.BoneName))
                    {
                        FocusOnPosition(territory.GetPos(), true);
                    }
                    else
                    {
                        territory.IgnoreInput(true);
                    }
                }                
            }
            else
            {
                foreach (FMapTerritory territory in mTerritories)
                {                    
                    territory.IgnoreInput(false);
                }
            }
            SetInputDisabled(disableInput);
            // SetInputDisabled has just disabled the base buttons, so the bounced button is
            // enabled again here. Without this, the earlier Enable would be undone.
            if (mBounceNode != null)
            {
                FUIButton button = mBounceNode as FUIButton;
                if (button != null)
                {
                    button.Enable();
                }
            }
        }
        else
        {
            FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleTutorialAdvanced;
            mBounceNode = null;
            SetInputDisabled(false);                        
        }
    }

    /// <summary>
    /// Ends a story. It restores the UI, the camera and territory input, unsubscribes itself, and
    /// advances the post-match queue after 0.3 s.
    /// </summary>
    protected void FinishShowingStorySequence()
    {
        EnableBaseUI();
        mMapScroll.TouchInterface.UnlockCameraMovement();
        foreach (FMapTerritory territory in mTerritories)
        {
            territory.IgnoreInput(false);
        }
        FApp.HUD.PageStoryPopup.StoryComplete -= FinishShowingStorySequence;
        SetNextPostMatchEventTimer(0.3f);
    }
    
    /// <summary>
    /// Consumes the requests left by ShowTownOwnedDialog and ShowStageStoryEvents. The first win on
    /// Town001 queues the town tutorial, and any other owned level queues the ownership dialog. The
    /// stage-story request marks the win story for the current win count as needing display, on the
    /// redirect level instead when the first event names one that has info.
    /// </summary>
    public void CheckForShowTerritoryOwnedDialog()
    {
        if (!string.IsNullOrEmpty(mTownOwnedDialogLevelName))
        {
            FCampaignLevel level = FApp.CampaignManager.GetLevel(mTownOwnedDialogLevelName);
            if(level != null)
            {
                FLevelInfo info = FApp.PlayerData.GetLevelInfo(level.AlternateKey, false);
                if (string.Equals(level.AlternateKey, "Town001") && info != null && info.Wins == 1)
                {
                    mPostMatchEvents.Add(new FMetaMapPostMatchEvent(PostMatchEventOrder.StoryEvents, DoTownTutorial));
                }
                else
                {
                    mPostMatchEvents.Add(new FMetaMapPostMatchEvent(PostMatchEventOrder.TownProgress, ShowTerritoryOwnedDialog, level));
                }
            }
            mTownOwnedDialogLevelName = string.Empty;
        }
        if (mShowStageStoryEvents)
        {
            mShowStageStoryEvents = false;
            FCampaignLevel level = FApp.CampaignManager.GetLevel(mShowStageStoryEventsName);
            if (level == null)
            {
                return;
            }
            FLevelInfo info = FApp.PlayerData.GetLevelInfo(level.AlternateKey, false);
            // The win-story index is Wins - 1. With 2 wins entry 1 is read, while 4 wins with only
            // 3 entries returns without reading.
            if (info == null || info.Wins <= 0 || level.WinLevelData.Count < info.Wins)
            {
                return;
            }
            List<FStoryEvent> storyEvents = level.WinLevelData[info.Wins - 1].mStoryEvents;
            if (storyEvents != null && storyEvents.Count > 0)
            {
                bool redirect = false;
                if (FUtil.Valid(storyEvents[0].LevelName))
                {
                    FCampaignLevel redirectLevel = FApp.CampaignManager.GetLevel(storyEvents[0].LevelName);
                    if (redirectLevel != null)
                    {
                        FLevelInfo redirectLevelInfo = FApp.PlayerData.GetLevelInfo(redirectLevel.AlternateKey, false);
                        if (redirectLevelInfo != null)
                        {
                            if (redirectLevelInfo.mStoryEventsNeedsShown.ContainsKey(FLevelInfo.StoryType.RedirectStoryEvent))
                            {
                                redirectLevelInfo.mStoryEventsNeedsShown[FLevelInfo.StoryType.RedirectStoryEvent] = true;
                            }
                            else
                            {
                                redirectLevelInfo.mStoryEventsNeedsShown.Add(FLevelInfo.StoryType.RedirectStoryEvent, true);
                            }
                            redirect = true;
                        }
                    }
                }
                if (!redirect)
                {
                    if (info.mStoryEventsNeedsShown.ContainsKey(FLevelInfo.StoryType.WinLevelStoryEvent))
                    {
                        info.mStoryEventsNeedsShown[FLevelInfo.StoryType.WinLevelStoryEvent] = true;
                    }
                    else
                    {
                        info.mStoryEventsNeedsShown.Add(FLevelInfo.StoryType.WinLevelStoryEvent, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// This is a post-match handler. After 0.75 s with input blocked, it opens the ownership
    /// dialog, using the occupied variant that names mOccupierName when one was recorded. Closing
    /// the dialog advances the queue, and a null level advances it at once.
    /// </summary>
    public void ShowTerritoryOwnedDialog(object data)
    {
        FCampaignLevel level = (FCampaignLevel)data;
        if (level == null)
        {
            TriggerNextPostMatchEvent();
            return;
        }
        FItemType itemType = FApp.ItemTypeManager.GetDefaultType("House01");
        if (itemType != null)
        {
            FGameObjectNode controlNode = itemType.CreateVisual(null, FPageOkDialog.cGONodeSize) as FGameObjectNode;
            if (controlNode != null)
            {
                AddChild(mLoadingCollider); 
                FNodeActionSequence sequence = new FNodeActionSequence();
                sequence.AddAction(new FNodeActionDelay(0.75f));
                if (string.IsNullOrEmpty(mOccupierName))
                {
                    sequence.AddAction
                    (
                        new FNodeActionCallMethod(delegate() { 
                            RemoveChild(mLoadingCollider);
                            mOpenPages.Add(FApp.HUD.OpenOkDialog(FLoc.GetString("TerritoryOwned.Title"), FLoc.Format("TerritoryOwned.Body", level.VisibleName(FWorld.MapSubtype.None)), 
                            delegate() { SetNextPostMatchEventTimer(0.3f); }, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Top, FPageOkDialog.AndroidBackButtonType.Button0));
                        }, true)
                    );
                }
                else
                {
                    sequence.AddAction
                    (
                        new FNodeActionCallMethod(delegate() { 
                            RemoveChild(mLoadingCollider);
                            mOpenPages.Add(FApp.HUD.OpenOkDialog(FLoc.GetString("TerritoryOwned.Title"), FLoc.Format("TerritoryOwnedFromOccupied.Body", level.VisibleName(FWorld.MapSubtype.None), mOccupierName), delegate() { SetNextPostMatchEventTimer(0.3f); }, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Top, FPageOkDialog.AndroidBackButtonType.Button0));
                        }, true)
                    );
                }
                AddAction(sequence);
            }
        }
    }

    /// <summary>
    /// Records the level for a win story only when an entry exists for its current win count and
    /// that entry has events. CheckForShowTerritoryOwnedDialog or HandleShowWinLevelStoryEvents
    /// then acts on the record.
    /// </summary>
    public void ShowStageStoryEvents(string levelName)
    {
        if (!FUtil.Valid(levelName))
        {
            return;
        }
        FCampaignLevel level = FApp.CampaignManager.GetLevel(levelName);
        if (level == null)
        {
            return;
        }
        FLevelInfo info = FApp.PlayerData.GetLevelInfo(level.AlternateKey, false);
        if (info == null || info.Wins <= 0 || level.WinLevelData.Count < info.Wins)
        {
            return;
        }
        List<FStoryEvent> storyEvents = level.WinLevelData[info.Wins - 1].mStoryEvents;
        if (storyEvents == null || storyEvents.Count <= 0)
        {
            return;
        }
        mShowStageStoryEvents = true;
        mShowStageStoryEventsName = levelName;
    }
    /// <summary>
    /// Shows the win story for the recorded level through the story popup, with the same handlers
    /// as the other story sequences. A missing level, level info, entry or event list moves the
    /// queue on immediately.
    /// </summary>
    public void HandleShowWinLevelStoryEvents()
    {
        if (string.IsNullOrEmpty(mShowStageStoryEventsName))
        {
            SetNextPostMatchEventTimer(0.0f);
            return;
        }
        FCampaignLevel level = FApp.CampaignManager.GetLevel(mShowStageStoryEventsName);
        if (level == null)
        {
            SetNextPostMatchEventTimer(0.0f);
            return;
        }
        FLevelInfo info = FApp.PlayerData.GetLevelInfo(level.AlternateKey, false);
        if (info == null || info.Wins <= 0 || level.WinLevelData.Count < info.Wins)
        {
            SetNextPostMatchEventTimer(0.0f);
            return;
        }
        List<FStoryEvent> storyEvents = level.WinLevelData[info.Wins - 1].mStoryEvents;
        if (storyEvents != null && storyEvents.Count > 0)
        {            
            mShowStageStoryEvents = false;
            AddChild(mLoadingCollider);
            FNodeActionCallMethod showStoryMethod =
                new FNodeActionCallMethod
                (
                    delegate()
                    {
                        RemoveChild(mLoadingCollider);
                        DisableInfoPopups();
                        FApp.HUD.PageStoryPopup.StoryComplete -= FinishShowingStorySequence;
                        FApp.HUD.PageStoryPopup.StoryComplete += FinishShowingStorySequence;
                        FApp.HUD.PageStoryPopup.ShowStoryEvent(storyEvents);
                        FApp.HUD.PushPage(FApp.HUD.PageStoryPopup);
                        FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleTutorialAdvanced;
                        FApp.HUD.PageStoryPopup.StoryAdvanced += HandleTutorialAdvanced;
                    },
                    false
                );
            FNodeActionSequence sequence = new FNodeActionSequence();
            sequence.AddAction(showStoryMethod);
            AddAction(sequence);
            FStoryEvent story = FApp.HUD.PageStoryPopup.GetCurrentStory();
            if (story != null)
            {
                HandleTutorialAdvanced(story);
            }
            bool needsShown = false;
            if (info.mStoryEventsNeedsShown.TryGetValue(FLevelInfo.StoryType.WinLevelStoryEvent, out needsShown))
            {
                info.mStoryEventsNeedsShown[FLevelInfo.StoryType.WinLevelStoryEvent] = false;
            }
        }
        else
        {
            SetNextPostMatchEventTimer(0.0f);
            return;
        }
    }

    public void UpdateRequests()
    {
    }

    /// <summary>
    /// While updates are not allowed, the trigger retries after 0.3 s. An empty queue leaves the
    /// timer idle.
    /// </summary>
    public void TriggerNextPostMatchEvent()
    {        
        if (!AllowUpdates)
        {
            SetNextPostMatchEventTimer(0.3f);
            return;
        }
        if (mPostMatchEvents.Count > 0)
        {
            FMetaMapPostMatchEvent matchEvent = mPostMatchEvents[0];
            mPostMatchEvents.RemoveAt(0);
            matchEvent.Trigger();
        }
    }

    public void SetNextPostMatchEventTimer(float time = 0.3f)
    {
        mNextPostMatchEventTriggerTime = time;
    }

    /// <summary>
    /// The loading-page handler unsubscribes itself, so this runs once per loading transition.
    /// Sorting orders everything queued during entry by the event type's own comparison before the
    /// first event fires 0.3 s later.
    /// </summary>
    protected void StartPostMatchEvents()
    {
        FApp.HUD.PageLoading.HandleTransitionOutComplete -= StartPostMatchEvents;
        mPostMatchEvents.Sort();
        SetNextPostMatchEventTimer(0.3f);
    }

    /// <summary>
    /// Hops the request button 15 up, back down, 8 up and back down, taking 0.9 s in all.
    /// </summary>
    public void BounceMail()
    {
        Vector2 startPos = new Vector2(mRequestButton.Position.x, mRequestButton.Position.y);
        Vector2 bouncePos = new Vector2(mRequestButton.Position.x, mRequestButton.Position.y + 15);
        Vector2 midPoint = new Vector2(mRequestButton.Position.x, mRequestButton.Position.y + 8);
        GoEaseType ease = GoEaseType.QuadInOut;
        FNodeActionSequence sequence = new FNodeActionSequence(new FNodeActionTweenPropertyToVector2(0.2f, "Position", bouncePos, ease),
                                                               new FNodeActionTweenPropertyToVector2(0.2f, "Position", startPos, ease),
                                                               new FNodeActionTweenPropertyToVector2(0.2f, "Position", midPoint, ease),
                                                               new FNodeActionTweenPropertyToVector2(0.3f, "Position", startPos, ease));
        mRequestButton.AddAction(sequence);
    }
    
    /// <summary>
    /// A positive amount lowers the zoom scale by that amount, and a negative amount raises it.
    /// </summary>
    public void ZoomMap(float amount)
    {
        float newZoom = mMapScroll.TouchInterface.GetZoomScale() - amount;
        mMapScroll.TouchInterface.SetZoomScale(newZoom);
    }
    
    public Vector3 GetCameraPosition()
    {
        return mMapScroll.TouchInterface.CameraPosition;
    }
    
    protected void HandleDeckButton(FUIButton button, FTouch touch)
    {
        if (FApp.HUD.PageStoryPopup.On)
        {
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(((FNode)button).Name) && FApp.HUD.PageStoryPopup.CanAdvanceStory())
            {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
            else
            {
                return;
            }
        }
        DoDeckButton();
    }

    /// <summary>
    /// Acts as a toggle: it closes the deck page when that page is on stage and pushes it
    /// otherwise.
    /// </summary>
    public static void DoDeckButton()
    {
        if (FApp.HUD.PageDeck.OnStage)
        {
            FApp.HUD.PageDeck.DoClose();
        }
        else
        {
            FApp.HUD.PushPage(FApp.HUD.PageDeck);
        }
    }

    protected void HandleHeroesButton(FUIButton button, FTouch touch)
    {
        if (FApp.HUD.PageStoryPopup.On)
        {
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(((FNode)button).Name) && FApp.HUD.PageStoryPopup.CanAdvanceStory())
            {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
            else
            {
                return;
            }
        }
        DoHeroesButton();
    }

    /// <summary>
    /// Closes the map popups, then toggles the heroes page.
    /// </summary>
    public void DoHeroesButton()
    {
        DisableInfoPopups();
        if (FApp.HUD.PageHeroes.OnStage)
        {
            FApp.HUD.PageHeroes.RemoveFromStage();
        }
        else
        {
            FApp.HUD.PushPage(FApp.HUD.PageHeroes);
        }
    }

    protected void HandleCraftingButton(FUIButton button, FTouch touch)
    {
        if (FApp.HUD.PageStoryPopup.On)
        {
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(((FNode)button).Name) && FApp.HUD.PageStoryPopup.CanAdvanceStory())
            {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
            else
            {
                return;
            }
        }
        DoCraftingButton();
    }
    
    /// <summary>
    /// The filter is cleared on every open, so the crafting page always starts unfiltered.
    /// </summary>
    public static void DoCraftingButton()
    {
        if (FApp.HUD.PageCrafting.OnStage)
        {
            FApp.HUD.PageCrafting.RemoveFromStage();
        }
        else
        {
            FApp.HUD.PageCrafting.SetFilter(string.Empty);
            FApp.HUD.PushPage(FApp.HUD.PageCrafting);
        }
    }
    
    /// <summary>
    /// Lands the flyoff at a random point up to 128 units left or right of the start. It blocks the
    /// resource's counter so the number doesn't jump before the flyoff arrives, and the flyoff
    /// lifts the block when it arrives.
    /// </summary>
    public void SetupFlyoffResource(int resourceID, int amount, Vector2 startScreenPosition, float delay = 0.0f, bool showAmount = false, string sprite = "", FNode node = null)
    {
        Vector2 endScreenPosition = startScreenPosition;
        endScreenPosition.x += FRandom.Generic.RangeFloat(-128.0f, 128.0f);
        BlockResourceSync(resourceID);
        FlyoffResource(resourceID, amount, startScreenPosition, endScreenPosition, delay, showAmount, sprite, node);
    }

    /// <summary>
    /// Picks the visual by priority: an explicit sprite, then a node, then the resource's own
    /// sprite. With none of them (a negative ID), nothing is created. The flyoff grows in from 0.01
    /// scale and zero alpha, then flies to the resource's icon, or to the end position when no icon
    /// is found. On arrival it lifts the sync block and bounces the icon, then fades out and
    /// removes itself.
    /// </summary>
    public void FlyoffResource(int resourceID, int amount, Vector2 startScreenPosition, Vector2 endScreenPosition, float delay = 0.0f, bool showAmount = false, string sprite = "", FNode node = null)
    {
        FUIVisualText st = new FUIVisualText("FlyoffResource" + resourceID + amount);
        st.AddConstraints(cFlyoffSize.x, cFlyoffSize.y, 0.0f, 0);
        if (!string.IsNullOrEmpty(sprite))
        {
            st.SetVisualAsSprite(sprite);
        }
        else if (node != null)
        {
            st.SetVisual(node);
        }
        else if (resourceID >= 0)
        {
            st.SetSpriteResource(resourceID);
        }
        else
        {
            return;
        }
        // The amount label reads "Nx". Its background is anchored on the left when the flyoff
        // moves right and on the right otherwise.
        if (showAmount)
        {
            if (startScreenPosition.x < endScreenPosition.x)
            {
                st.SetTextBackground(48, 40, 7, FNode.Sides.Left, FNode.Sides.Middle, 8, -8, Color.white);
            }
            else
            {
                st.SetTextBackground(48, 40, 7, FNode.Sides.Right, FNode.Sides.Middle, 8, -8, Color.white);
            }            
            st.SetText(amount.ToString() + "x", FHUD.DefaultFontStyle, 32.0f);
            if (resourceID >= 0)
            {
                st.SetTextColor(FApp.ResourceManager.GetType(resourceID).FlyoffTextColor);
            }
            st.JustifyText(cFlyoffSize.x, cFlyoffSize.y, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
        }
        AddChild(st);
        st.HandleResize();
        st.Position = startScreenPosition;
        st.Scale = 0.01f;
        st.Alpha = 0.0f;
        st.sortZ = 1000.0f;
        Vector2 resourcePos = GetPositionForResource(resourceID);
        if (resourcePos == Vector2.zero)
        {
            resourcePos = endScreenPosition;
        }
        float moveShowTime = 0.25f;
        float fadeInTime = 0.25f;
        float fadeScaleInTime = 0.25f;
        float fadeOutTime = 0.4f;
        float fadeScaleOutTime = 0.4f;
        float delayStartTime = 0.5f;
        float audioDelay = 0.0f;
        float parabolicTime = 0.35f;
        // The move time scales with distance at 1700 units per second, so 850 units takes 0.5 s.
        float secondMoveTime = Vector2.Distance(endScreenPosition, resourcePos) / 1700f;
        st.FlyoffToResourcePanel = true;
        FNodeActionSequence sequence = null;
        // With no horizontal offset, the flyoff tweens to the end position, waits 0.5 s, then
        // flies to the icon. Otherwise it starts a parabolic motion from start to end with start.y
        // + 64 as its height, advanced each frame by HandleUpdate through mResourceFlyoffs.
        if (Mathf.Abs(startScreenPosition.x - endScreenPosition.x) < float.Epsilon)
        {
            sequence = new FNodeActionSequence(new FNodeActionSpawn(new FNodeActionTweenPropertyToFloat(fadeInTime, "Alpha", 1.0f, GoEaseType.Linear),
                                                                    new FNodeActionTweenPropertyToFloat(fadeScaleInTime, "Scale", 1.0f, GoEaseType.BackOut),
                                                                    new FNodeActionTweenPropertyToVector2(moveShowTime, "Position", endScreenPosition, GoEaseType.Linear)),
                                               new FNodeActionDelay(delayStartTime),
                                               new FNodeActionSpawn(new FNodeActionTweenPropertyToVector2(secondMoveTime, "Position", resourcePos, GoEaseType.QuadInOut),
                                                                    new FNodeActionTweenPropertyToFloat(secondMoveTime, "Scale", 0.75f, GoEaseType.QuadInOut),
                                                                    new FNodeActionTweenPropertyToFloat(secondMoveTime, "Scale", 0.5f, GoEaseType.QuadIn)),
                                               new FNodeActionDelay(audioDelay),
                                               new FNodeActionCallMethod(delegate { UnblockResourceSync(resourceID); BounceResourceIcon(resourceID); }, true),
                                               new FNodeActionSpawn(new FNodeActionTweenPropertyToFloat(fadeOutTime, "Alpha", 0.0f, GoEaseType.QuadIn),
                                                                    new FNodeActionTweenPropertyToFloat(fadeScaleOutTime, "Scale", 0.01f, GoEaseType.BackIn)),
                                               new FNodeActionCallMethod(delegate { st.RemoveFromContainer(); }, true));
        }
        else
        {
            mResourceFlyoffs.Add(st);
            sequence = new FNodeActionSequence(new FNodeActionCallMethod(delegate { st.StartParabolicMotion(startScreenPosition, endScreenPosition, startScreenPosition.y + 64, parabolicTime); }, true),
                                               new FNodeActionSpawn(new FNodeActionTweenPropertyToFloat(fadeInTime, "Alpha", 1.0f, GoEaseType.Linear),
                                                                    new FNodeActionTweenPropertyToFloat(fadeScaleInTime, "Scale", 1.0f, GoEaseType.BackOut)),
                                               new FNodeActionDelay(secondMoveTime),                                               
                                               new FNodeActionSpawn(new FNodeActionTweenPropertyToVector2(parabolicTime, "Position", resourcePos, GoEaseType.QuadInOut),
                                                                    new FNodeActionTweenPropertyToFloat(parabolicTime, "Scale", 0.75f, GoEaseType.QuadInOut),
                                                                    new FNodeActionTweenPropertyToFloat(parabolicTime, "Scale", 0.5f, GoEaseType.QuadIn)),
                                               new FNodeActionDelay(audioDelay),
                                               new FNodeActionCallMethod(delegate { UnblockResourceSync(resourceID); BounceResourceIcon(resourceID); }, true),
                                               new FNodeActionSpawn(new FNodeActionTweenPropertyToFloat(fadeOutTime, "Alpha", 0.0f, GoEaseType.QuadIn),
                                                                    new FNodeActionTweenPropertyToFloat(fadeScaleOutTime, "Scale", 0.01f, GoEaseType.BackIn)),
                                               new FNodeActionCallMethod(delegate { st.RemoveFromContainer(); }, true));
        }
        // A positive delay wraps the whole sequence, so nothing starts early, not even the
        // fade-in.
        if (delay > 0.0f)
        {
            FNodeActionSequence delayedSequence = new FNodeActionSequence(new FNodeActionDelay(delay), sequence);
            st.AddAction(delayedSequence);
        }
        else
        {
            st.AddAction(sequence);
        }
    }

    /// <summary>
    /// Maps a resource to the nodes that represent it. Gems, gold, mana and water map to the
    /// resource panel; food, wood and stone map to the deck button; inventory maps to the inventory
    /// button. Unknown resources, or a missing panel, leave both outputs null.
    /// </summary>
    public void GetResourceNodes(int resourceID, out FNode resourceIcon, out FNode resourceText)
    {
        resourceIcon = null;
        resourceText = null;
        FResourceType type = FApp.ResourceManager.GetType(resourceID);
        if (type != null)
        {
            if (type.Name == "Gems" && mResources != null)
            {
                resourceIcon = mResources.GemsIcon;
                resourceText = mResources.GemsText;
            }
            else if ((type.Name == "Gold" || type.Name == "Mana" || type.Name == "Water") && mResources != null)
            {
                mResources.GetResourceNodes(type.Name, out resourceIcon, out resourceText);
            }
            else if (type.Name == "Food" || type.Name == "Wood" || type.Name == "Stone")
            {
                resourceIcon = mDeckButton;
                resourceText = mDeckButton;
            }
            else if (type.Name == "Inventory")
            {
                resourceIcon = mInventoryButton;
                resourceText = mInventoryButton;
            }
        }
    }

    /// <summary>
    /// Running actions are stopped first so that a new bounce restarts instead of fighting an
    /// earlier one. The node then scales to 1.8, 1.4 and back to 1.0 over 0.25 s while an additive
    /// tint fades out.
    /// </summary>
    public void BounceNode(FNode node)
    {
        if (node == null)
        {
            return;
        }
        node.StopAllActions();
        FNodeActionSequence sequence = new FNodeActionSequence(new FNodeActionSpawn(new FNodeActionTweenPropertyToFloat(0.1f, "Scale", 1.8f, GoEaseType.Linear),
                                                                                    new FNodeActionTweenPropertyToColor(0.1f, "AdditiveTintColor", new Color(0.4f, 0.4f, 0.4f, 0.0f), GoEaseType.Linear)),
                                                               new FNodeActionSpawn(new FNodeActionTweenPropertyToFloat(0.05f, "Scale", 1.4f, GoEaseType.Linear),
                                                                                    new FNodeActionTweenPropertyToColor(0.05f, "AdditiveTintColor", new Color(0.2f, 0.2f, 0.2f, 0.0f), GoEaseType.Linear)),
                                                               new FNodeActionSpawn(new FNodeActionTweenPropertyToFloat(0.1f, "Scale", 1.0f, GoEaseType.Linear),
                                                                                    new FNodeActionTweenPropertyToColor(0.1f, "AdditiveTintColor", new Color(0.0f, 0.0f, 0.0f, 0.0f), GoEaseType.Linear)));
        node.AddAction(sequence);
    }

    public void BounceResourceIcon(int resourceID)
    {
        FNode resourceIcon = null;
        FNode resourceText = null;
        GetResourceNodes(resourceID, out resourceIcon, out resourceText);
        if (resourceIcon == null || resourceText == null)
        {
            return;
        }
        resourceIcon.Bounce();
    }

    /// <summary>
    /// Vector2.zero also means "no icon", and FlyoffResource replaces it with the end position.
    /// </summary>
    public Vector2 GetPositionForResource(int resourceID)
    {
        FNode resourceIcon = null;
        FNode resourceText = null;
        GetResourceNodes(resourceID, out resourceIcon, out resourceText);
        if (resourceIcon != null)
        {
            return resourceIcon.LocalToGlobal(Vector2.zero);
        }
        return Vector2.zero;
    }

    public bool IsBlockingResourceSync(int resourceID)
    {
        return FUtil.Get(mBlockingResourceSyncByID, resourceID) > 0;
    }

    public void BlockResourceSync(int resourceID)
    {        
        mBlockingResourceSyncByID[resourceID] = 1;
    }

    /// <summary>
    /// Clearing a block that was set resyncs gold through water at once. Clearing one that was not
    /// set only writes the zero.
    /// </summary>
    public void UnblockResourceSync(int resourceID)
    {
        bool didSyncResources = FUtil.Get(mBlockingResourceSyncByID, resourceID) > 0;
        mBlockingResourceSyncByID[resourceID] = 0;
        if (didSyncResources)
        {
            SyncResources();
        }
    }
    
    /// <summary>
    /// Darken starts the fade value at DarkenDuration and HandleUpdate counts it down to 0.
    /// UnDarken starts the value at 0 and counts it up to 1.
    /// </summary>
    public override void Darken()
    {
        base.Darken();
        mDarkenState = DarkenState.Darken;
        mDarkenElapsedTime = DarkenDuration;
    }
    
    public override void UnDarken(bool force = false)
    {
        base.UnDarken(force);
        mDarkenState = DarkenState.Undarken;
        mDarkenElapsedTime = 0.0f;
    }

    /// <summary>
    /// Stores the level name for the next CheckForShowTerritoryOwnedDialog and looks up the
    /// occupier from the server. An occupied level without a server name gets the fixed name
    /// "Random".
    /// </summary>
    public void ShowTownOwnedDialog(string levelName)
    {
        mTownOwnedDialogLevelName = levelName;
        FCampaignLevel level = FApp.CampaignManager.GetLevel(mTownOwnedDialogLevelName);
        mOccupierName = FServer.Player.GetLevelOccupierName(levelName);
        if (string.IsNullOrEmpty(mOccupierName) && level != null && level.Occupied)
        {
            mOccupierName = "Random";
        }
    }

    /// <summary>
    /// Builds ten fixed story lines. After a 1.5 s input block it turns on tutorial mode, locks the
    /// camera, opens the town dialog and starts the story. HandleStoryAdvanced then counts off the
    /// lines. If the level can't be found, the queue moves on at once.
    /// </summary>
    protected void DoTownTutorial()
    {
        List<FStoryEvent> tutorialEvents = new List<FStoryEvent>();
        FCampaignLevel level = FApp.CampaignManager.GetLevel(mTownOwnedDialogLevelName);
        if (level == null)
        {
            SetNextPostMatchEventTimer(0.0f);
            return;
        }
        FStoryEvent story = new FStoryEvent();
        story.CharacterColor = FUtil.ColorFromHex("23d3f9");
        story.CharacterName = "Character.Hector";
        story.CharacterSide = FStoryEvent.CharacterSides.Left;
        story.Duration = 0.0f;
        story.UseCollider = false;
        story.Text = FLoc.GetString("TownTutorial.TownUnlock");
        tutorialEvents.Add(story);
        story = new FStoryEvent();
        story.CharacterColor = FUtil.ColorFromHex("23d3f9");
        story.CharacterName = "Character.Hector";
        story.CharacterSide = FStoryEvent.CharacterSides.Left;
        story.Duration = 0.0f;
        story.UseCollider = false;
        story.Text = FLoc.GetString("TownTutorial.TapTheTown");
        tutorialEvents.Add(story);
        story = new FStoryEvent();
        story.CharacterColor = FUtil.ColorFromHex("23d3f9");
        story.CharacterName = "Character.Hector";
        story.CharacterSide = FStoryEvent.CharacterSides.Left;
        story.Duration = 0.0f;
        story.UseCollider = false;
        story.Text = FLoc.GetString("TownTutorial.UpgradeNow");
        tutorialEvents.Add(story);
        story = new FStoryEvent();
        story.CharacterColor = FUtil.ColorFromHex("23d3f9");
        story.CharacterName = "Character.Hector";
        story.CharacterSide = FStoryEvent.CharacterSides.Left;
        story.Duration = 0.0f;
        story.UseCollider = false;
        story.Text = FLoc.GetString("TownTutorial.UpgradeYes");
        tutorialEvents.Add(story);
        story = new FStoryEvent();
        story.CharacterColor = FUtil.ColorFromHex("23d3f9");
        story.CharacterName = "Character.Hector";
        story.CharacterSide = FStoryEvent.CharacterSides.Left;
        story.Duration = 0.0f;
        story.UseCollider = true;
        story.Text = FLoc.GetString("TownTutorial.ExplainTimer");
        tutorialEvents.Add(story);
        story = new FStoryEvent();
        story.CharacterColor = FUtil.ColorFromHex("23d3f9");
        story.CharacterName = "Character.Hector";
        story.CharacterSide = FStoryEvent.CharacterSides.Left;
        story.Duration = 0.0f;
        story.UseCollider = false;
        story.Text = FLoc.GetString("TownTutorial.ExplainSpeedup");
        tutorialEvents.Add(story);
        story = new FStoryEvent();
        story.CharacterColor = FUtil.ColorFromHex("23d3f9");
        story.CharacterName = "Character.Hector";
        story.CharacterSide = FStoryEvent.CharacterSides.Left;
        story.Duration = 0.0f;
        story.UseCollider = false;
        story.Text = FLoc.GetString("TownTutorial.TapGemSkip");
        tutorialEvents.Add(story);
        story = new FStoryEvent();
        story.CharacterColor = FUtil.ColorFromHex("23d3f9");
        story.CharacterName = "Character.Hector";
        story.CharacterSide = FStoryEvent.CharacterSides.Left;
        story.Duration = 0.0f;
        story.UseCollider = false;
        story.Text = FLoc.GetString("TownTutorial.GemSkipYes");
        tutorialEvents.Add(story);
        story = new FStoryEvent();
        story.CharacterColor = FUtil.ColorFromHex("23d3f9");
        story.CharacterName = "Character.Hector";
        story.CharacterSide = FStoryEvent.CharacterSides.Left;
        story.Duration = 0.0f;
        story.UseCollider = false;
        story.Text = FLoc.GetString("TownTutorial.TapToCollect");
        tutorialEvents.Add(story);
        story = new FStoryEvent();
        story.CharacterColor = FUtil.ColorFromHex("23d3f9");
        story.CharacterName = "Character.Hector";
        story.CharacterSide = FStoryEvent.CharacterSides.Left;
        story.Duration = 0.0f;
        story.UseCollider = true;
        story.Text = FLoc.GetString("TownTutorial.UpgradeTownsAreGood");
        tutorialEvents.Add(story);
        FItemType itemType = FApp.ItemTypeManager.GetDefaultType("House01");
        if (itemType != null)
        {
            FGameObjectNode controlNode = itemType.CreateVisual(null, FPageOkDialog.cGONodeSize) as FGameObjectNode;
            if (controlNode != null)
            {
                AddChild(mLoadingCollider); 
                FNodeActionSequence sequence = new FNodeActionSequence();
                sequence.AddAction(new FNodeActionDelay(1.5f));
                FNodeActionCallMethod method =
                    new FNodeActionCallMethod(delegate()
                                              {
                                                  mDoTutorial = true;
                                                  DoTutorialTap = true;
                                                  RemoveChild(mLoadingCollider);
                                                  mMapScroll.TouchInterface.LockCameraMovement();                                                  
                                                  mTutorialOkDialog = FApp.HUD.OpenGONodeOKDialog(FLoc.Format("TerritoryOwned.Title", level.VisibleName(FWorld.MapSubtype.None)),
                                                                                                    FLoc.GetString("TerritoryOwned.Body"), controlNode, string.Empty, HandleTownTutorialOkPress, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button0);
                                                  FApp.HUD.PageStoryPopup.ShowStoryEvent(tutorialEvents);
                                                  FApp.HUD.PushPage(FApp.HUD.PageStoryPopup);
                                                  FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleStoryAdvanced;
                                                  FApp.HUD.PageStoryPopup.StoryAdvanced += HandleStoryAdvanced;
                                              },
                                              false);
                // Set when the sequence is built, before the 1.5 s delay runs, to the ten lines
                // queued above.
                mCurrentTutorialPosition = tutorialEvents.Count;
                sequence.AddAction(method);
                AddAction(sequence);
            }
        }
    }

    /// <summary>
    /// Each story advance counts off one line. At zero, tutorial mode ends, input returns and the
    /// post-match queue resumes after 0.3 s.
    /// </summary>
    void HandleStoryAdvanced(FStoryEvent storyEvent)
    {
        mCurrentTutorialPosition--;
        DoPageTap = false;
        if (mCurrentTutorialPosition <= 0)
        {
            DoPageTap = false;
            DoTutorialTap = false;
            mDoTutorial = false;
            FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleStoryAdvanced;
            foreach (FMapTerritory territory in mTerritories)
            {
                territory.IgnoreInput(false);
            }
            mMapScroll.TouchInterface.UnlockCameraMovement();
            EnableBaseUI();
            SetNextPostMatchEventTimer(0.3f);
        }       
    }

    /// <summary>
    /// Pressing OK on the town dialog advances the story. It then leaves only Town001 accepting
    /// input, subscribed to its popup event, and disables the base buttons.
    /// </summary>
    public void HandleTownTutorialOkPress()
    {
        FApp.HUD.PageStoryPopup.AdvanceStory();
        mTutorialOkDialog = null;
        mShowTapTimer = FPageMetaMap.cTimeBetweenTaps;
                
        foreach (FMapTerritory territory in mTerritories)
        {
            if (string.Equals(territory.CampaignLevel.AlternateKey, "Town001"))
            {
                territory.ShowPopupEvent -= HandleShowPopup;
                territory.ShowPopupEvent += HandleShowPopup;
            }
            else
            {
                territory.IgnoreInput(true);
            }
        }
        DisableBaseUI();        
    }

    /// <summary>
    /// When Town001 shows its popup, the story advances and the tap hints move to that popup node.
    /// The handler unsubscribes itself, so it fires once.
    /// </summary>
    public void HandleShowPopup(string mLevelName)
    {
        Debug.Log("level " + mLevelName + " is showing a popup!");
        FApp.HUD.PageStoryPopup.AdvanceStory();
        mShowTapTimer = FPageMetaMap.cTimeBetweenTaps;
        DoPageTap = true;                
        foreach (FMapTerritory territory in mTerritories)
        {
            if (string.Equals(territory.CampaignLevel.AlternateKey, "Town001"))
            {
                mPopupNode = territory.GetPopup();
                DoPageTap = true;
                territory.ShowPopupEvent -= HandleShowPopup;
            }
        }        
    }
    
    public void EnableBaseUI()
    {
        mBackButton.Enable();
        mDeckButton.Enable();
        mResources.Enable();
        mAttacksButton.Enable();
        mLeaderboardsButton.Enable();
        mGuildsButton.Enable();
        mBuilderStoreButton.Enable();
        mInventoryButton.Enable();
    }
    
    /// <summary>
    /// Undone by EnableBaseUI. SetInputDisabled and the town tutorial use the pair to freeze the
    /// main buttons.
    /// </summary>
    public void DisableBaseUI()
    {
        mBackButton.Enable(false);
        mDeckButton.Enable(false);
        mResources.Enable(false);
        mAttacksButton.Enable(false);
        mLeaderboardsButton.Enable(false);
        mGuildsButton.Enable(false);
        mBuilderStoreButton.Enable(false);
        mInventoryButton.Enable(false);
    }
    
    /// <summary>
    /// The text rises 128 units above its start position.
    /// </summary>
    public void SetupFlyoffText(string text, Color textColor, Vector2 startPosition, float scale = 1.0f, float delay = 0.1f)
    {
        Vector2 endScreenPosition = new Vector2(startPosition.x, startPosition.y + 128);
        FlyoffString(FHUD.DefaultStrokeFontStyle, text, textColor, startPosition, endScreenPosition, scale, delay);
    }
	
	/// <summary>
	/// Pairs region i with kingdom i by their positions in the two lists and applies the corrupted
	/// or cleansed material. An index with no kingdom or no loaded material is skipped.
	/// </summary>
	public void UpdateKingdomMaterial()
	{
		for (int i = 0; i < mRegions.Count; ++i)
		{
            if (mRegions[i].IsCorrupted)
            {
                if (i < mKingdoms.Count && mKingdoms[i] != null && mCorruptedMaterial != null)
                {
                    mKingdoms[i].GetComponent<Renderer>().material = mCorruptedMaterial;
                }
            }
            else
            {
                if (i < mKingdoms.Count && mKingdoms[i] != null && mCleansedMaterial != null)
                {
                    mKingdoms[i].GetComponent<Renderer>().material = mCleansedMaterial;
                }
            }
		}
	}

    /// <summary>
    /// After the story check, closes the map popups and opens the builder store on its Mines tab.
    /// </summary>
    protected void HandleBuilderStoreButton(FUIButton button, FTouch touch)
    {
        if (FApp.HUD.PageStoryPopup.On)
        {
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(((FNode)button).Name) && FApp.HUD.PageStoryPopup.CanAdvanceStory())
            {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
            else
            {
                return;
            }
        }
        DisableInfoPopups();
        FApp.HUD.PageBuilderStore.OpenToTab("Mines", string.Empty, null);
    }

    /// <summary>
    /// After the story check, closes the map popups and toggles the inventory page.
    /// </summary>
    protected void HandleInventoryButton(FUIButton button, FTouch touch)
    {
        if (FApp.HUD.PageStoryPopup.On)
        {
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(((FNode)button).Name) && FApp.HUD.PageStoryPopup.CanAdvanceStory())
            {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
            else
            {
                return;
            }
        }
        DisableInfoPopups();
        if (FApp.HUD.PageInventory.OnStage)
        {
            FApp.HUD.PageInventory.TransitionOut();
        }
        else
        {
            FApp.HUD.PushPage(FApp.HUD.PageInventory);
        }
    }

    /// <summary>
    /// The dialog shows one above the castle level. It uses the max-level text once that number
    /// reaches the buildable's level count: castle level 4 shows 5, which counts as max for a
    /// castle with 5 levels.
    /// </summary>
    protected void HandleLevel(FUIButton button, FTouch touch)
    {
        FBuildable buildable = null;
        if (FApp.BuildManager.GetBuildable("PlayerCastle", out buildable))
        {
            FLevelInfo info = null;
            int level = FApp.PlayerData.GetCastleLevel(out info) + 1;
            if (level >= buildable.NumLevels)
            {
                mOpenPages.Add(FApp.HUD.OpenOkDialog(FLoc.Format("CastleLevel.Title", level.ToString()), FLoc.GetString("CastleLevel.Body.Max"), null, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Top, FPageOkDialog.AndroidBackButtonType.Button0));
            }
            else
            {
                mOpenPages.Add(FApp.HUD.OpenOkDialog(FLoc.Format("CastleLevel.Title", level.ToString()), FLoc.Format("CastleLevel.Body"), null, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Top, FPageOkDialog.AndroidBackButtonType.Button0));
            }
        }
    }
    
    /// <summary>
    /// Queues the level-up dialog when the level-up flag is set, then updates the castle icon to
    /// one above the castle level.
    /// </summary>
    protected void UpdateLevel()
    {
        CheckPlayerLevelUp();
        FLevelInfo info = null;
        int playerLevel = FApp.PlayerData.GetCastleLevel(out info);
        mLevelButton.SetBackground(FApp.HUD.GetCastleLevelIcon(playerLevel + 1), 96, 96);
    }

    protected void HandleMedalsButton(FUIButton button, FTouch touch)
    {
        if (FApp.HUD.PageStoryPopup.On)
        {
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(((FNode)button).Name) && FApp.HUD.PageStoryPopup.CanAdvanceStory())
            {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
            else
            {
                return;
            }
        }
        int medalsAmount = FApp.PlayerData.GetResourceAmount(FApp.ResourceManager.ResourceIDs.Medals);
        mOpenPages.Add(FApp.HUD.OpenOkDialog(FLoc.GetString("MedalsPopup.Title"), FLoc.Format("MedalsPopup.Body", medalsAmount.ToString()), null, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Top, FPageOkDialog.AndroidBackButtonType.Button0));
    }

    /// <summary>
    /// Free architects are the total minus those upgrading, so 3 huts with 1 upgrading reports 2
    /// free and 1 busy.
    /// </summary>
    protected void HandleArchitectsButton(FUIButton button, FTouch touch)
    {
        if (FApp.HUD.PageStoryPopup.On)
        {
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(((FNode)button).Name) && FApp.HUD.PageStoryPopup.CanAdvanceStory())
            {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
            else
            {
                return;
            }
        }
        int upgradingCount = FApp.BuildManager.GetUpgradingBuildingCount();
        int totalCount = FApp.BuildManager.GetBuildingCount("VillagerHut", 0, true);
        mOpenPages.Add(FApp.HUD.OpenOkDialog(FLoc.GetString("ArchitectsPopup.Title"), FLoc.Format("ArchitectsPopup.Body", totalCount - upgradingCount, upgradingCount), null, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Top, FPageOkDialog.AndroidBackButtonType.Button0));        
    }

    public void ResetLastPlayedTerritory()
    {
        LastPlayedTerritory = null;
    }
    /// <summary>
    /// Consumes RepelledMap once: a valid name queues the rebuild prompt, and the field is then
    /// cleared.
    /// </summary>
    public void CheckNotifyBattlegroundRebuild()
    {
        if (FUtil.Valid(RepelledMap))
        {
            mPostMatchEvents.Add(new FMetaMapPostMatchEvent(PostMatchEventOrder.BattlegroundRebuild, NotifyBattlegroundRebuild, RepelledMap));
        }
        RepelledMap = null;
    }

    protected void NotifyBattlegroundRebuild(object level)
    {
        string mapName = (string)level;
        if (mapName != null)
        {
            ShowBattlegroundRebuildDialog(mapName, true);
        }
    }

    /// <summary>
    /// Only battleground territories get the prompt; for any other territory the queue advances
    /// when this runs as a post-match event. Rebuild opens the battleground editor, and Cancel
    /// advances the queue when this is a post-match event.
    /// </summary>
    public void ShowBattlegroundRebuildDialog(string level, bool postMatchEvent = false)
    {
        FMapTerritory territory = GetTerritory(level);
        FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(level);
        int numTraps = 0;
        if (levelInfo != null && levelInfo.DestroyedDefenses != null)
        {
            FDefense def;
            for (int i = 0; i < levelInfo.DestroyedDefenses.Count; ++i)
            {
                if (FUtil.Valid(levelInfo.DestroyedDefenses[i].DefenseName) && FApp.DefenseManager.GetDefense(levelInfo.DestroyedDefenses[i].DefenseName, out def) && def.DefenseType == "Merc")
                {
                    ++numTraps;
                }
            }
        }
        if (territory == null || !territory.CampaignLevel.IsBattlegroundLevel)
        {
            if (postMatchEvent)
            {
                TriggerNextPostMatchEvent();
            }
            return;
        }
        mOpenPages.Add(FApp.HUD.OpenYesNoDialog(FLoc.GetString("BattlegroundDestroyed.Title"), FLoc.GetString("BattlegroundDestroyed.Body"), FLoc.GetString("BattlegroundDestroyed.Rebuild"), 
            delegate() { 
                territory.EditBattleground(); 
            }, 
            FLoc.GetString("BattlegroundDestroyed.Cancel"), 
            delegate() { 
                if (postMatchEvent) 
                { 
                    TriggerNextPostMatchEvent(); 
                }                 
        }, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1));
    }

    /// <summary>
    /// Dispatches by story type. Win stories are recorded and then shown at once, and unknown types
    /// do nothing.
    /// </summary>
    public void TriggerTutorial(FLevelInfo.StoryType storyType, FCampaignLevel campaignLevel)
    {
        switch (storyType)
        {
            case FLevelInfo.StoryType.StoryEvent:
                ShowLevelUnlockStorySequence(campaignLevel);
                break;
            case FLevelInfo.StoryType.WinLevelStoryEvent:
                ShowStageStoryEvents(campaignLevel.AlternateKey);
                HandleShowWinLevelStoryEvents();
                break;
            case FLevelInfo.StoryType.RedirectStoryEvent:
                ShowRedirectStoryEvents(campaignLevel);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Sends a currency ledger event, with the amount negated, for every resource stolen in each
    /// new attack after the last one already reported. The marker moves to each report as it goes.
    /// For example, with reports A, B and C and a marker matching B, sending starts at C, and with
    /// no match it starts at A. Player data is saved only when at least one report was processed.
    /// </summary>
    public void SendNewAttackTelemetry()
    {
        if (FServer.EnableServer)
        {
            List<FAttackReport> reports = FServer.Player.NewAttacks;
            int index = 0;
            if (FUtil.Valid(FApp.PlayerData.LastSentAttackForTelemetry))
            {
                string lastSent = string.Empty;
                for (int i = 0; i < reports.Count; ++i)
                {
                    if (FPlayerData.IsLastSeenAttack(FApp.PlayerData.LastSentAttackForTelemetry, reports[i], out lastSent))
                    {
			            index = i + 1;
                        break;
                    }
                }
            }
            bool updatedLastSent = false;
            for (int i = index; i < reports.Count; ++i)
            {
                if (reports[i].ResourcesWereStolen)
                {
                    foreach (KeyValuePair<string, int> pair in reports[i].ResourcesStolen)
                    {
                        CurrencyLedgerEvent evt = new CurrencyLedgerEvent();
                        evt.SetData(pair.Key, string.Empty, string.Empty, -pair.Value, "pvp_battle_defense");
                        evt.Send();
                    }
                }
                string lastSent = string.Empty;
                FPlayerData.IsLastSeenAttack(FApp.PlayerData.LastSentAttackForTelemetry, reports[i], out lastSent);
                FApp.PlayerData.LastSentAttackForTelemetry = lastSent;
                updatedLastSent = true;
            }
            if (updatedLastSent)
            {
                FApp.PlayerData.Save(false);
            }
        }
    }

    /// <summary>
    /// Counts the unseen attacks: all new ones, or only those after the last-seen match, so 5
    /// attacks with a match at index 2 gives 2. With auto-show, the events page opens once, since
    /// nothing here resets mSeenNewAttacks. Otherwise the badge shows the count.
    /// </summary>
    public void UpdateNewAttacksButton()
    {
        int count = FServer.Player.NewAttacks.Count;
        if (FUtil.Valid(FApp.PlayerData.LastSeenAttack) && FServer.Player.HaveNewAttacks)
        {
            string lastSeen = string.Empty;
            for (int i = FServer.Player.NewAttacks.Count - 1; i >= 0; --i)
            {
                if (FPlayerData.IsLastSeenAttack(FApp.PlayerData.LastSeenAttack, FServer.Player.NewAttacks[i], out lastSeen))
                {
                    count = FServer.Player.NewAttacks.Count - (i + 1);
                    break;
                }
            }
        }
        if (count > 0)
        {
            if (FConfig.AutoShowNewAttacks)
            {
                if (!mSeenNewAttacks && FServer.Player.HaveNewAttacks)
                {
                    mSeenNewAttacks = true;
                    FApp.HUD.PushPage(FApp.HUD.PageEvents);
                }
            }
            else
            {
                if (mAttacksButtonBadgeBackground != null)
                {
                    mAttacksButtonBadgeBackground.Visible = FServer.Player.HaveNewAttacks;
                    mAttacksButtonBadgeLabel.Visible = FServer.Player.HaveNewAttacks;
                }
                if (FServer.Player.HaveNewAttacks && mAttacksButtonBadgeLabel != null)
                {
                    mAttacksButtonBadgeLabel.Text = count.ToString();
                }
            }
        }
        else if (mAttacksButtonBadgeBackground != null)
        {
            mAttacksButtonBadgeBackground.Visible = false;
            mAttacksButtonBadgeLabel.Visible = false;
        }
    }
}
