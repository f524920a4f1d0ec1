/*
 * Runs the pre-battle screen where the player reviews the level, fills hero slots and picks an
 * ambassador before a match. On stage entry it sizes a 3D viewport from the deck page's width. It
 * then loads the level's map XML to build the human and AI players and spawns a private terrain
 * and camera that render six slot models per side. Taps on those slots are resolved by raycasting
 * through that camera. Play writes the human's civ, cards and ambassador into FApp.GameParams and
 * starts the level, while Back cancels to the meta map. An optional tutorial pulses tap hints from
 * HandleUpdate.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml;
using ValviLix;
using Valleza.Server.Data;
using Valleza.Server;
using System.Linq;

public class FPagePreGame : FUIPage
{
    // ------------- const data
    protected static int cPreGameLayer = 29;
    
    /// <summary>
    /// Height of the top bar and its collider. It is also subtracted when placing the camera
    /// viewport and the opponent hero collider, so changing it moves all three together.
    /// </summary>
    public float cTopBarHeight = 110;
    /// <summary>
    /// Recomputed on every Layout rather than fixed, because it depends on UnitViewPort and on the
    /// deck page width.
    /// </summary>
    protected float cTitleBoxWidth;
    protected float cTitleHeight = 50;
    protected float cDescriptionHeight = 70;

    /// <summary>
    /// Prefab built by FillSlot for each of the twelve slot positions on the terrain.
    /// </summary>
    protected string cHeroSlotPrefabName = "HeroSlot";

    protected float cImageScalar = 0.7f;
    protected Vector2 cCardSize = new Vector2(180, 180);


    // --------------- members
    protected FPlayer AIPlayer { get; set; }

    public FPlayer HumanPlayer { get; set; }
    /// <summary>
    /// Index of the highlighted human slot, or -1 when none is selected. HandleAddedToStage resets
    /// it to -1, and EnableHumanCards then moves it to the first empty unlocked slot.
    /// </summary>
    public int SelectedHumanSlot = -1;

    /// <summary>
    /// Slot models for the human side in a fixed order. Indices 0 to 4 are hero positions and index
    /// 5 is the ambassador position. These indices match the EquippedCards keys and the collider
    /// index found by raycasts.
    /// </summary>
    protected List<FGOTreeInstance> mHumanCards = new List<FGOTreeInstance>();
    /// <summary>
    /// Opponent slot models, using the same six-entry layout as mHumanCards.
    /// </summary>
    protected List<FGOTreeInstance> mOpponentCards = new List<FGOTreeInstance>();

    /// <summary>
    /// Root node for all 2D widgets on this page. It is the node passed to TransitionIn and
    /// TransitionOut.
    /// </summary>
    protected FNode mDialog;
    
    protected FSprite mVSText;

    /// <summary>
    /// Top and bottom colliders cover the bars so a release on either one closes the hero info
    /// panel.
    /// </summary>
    protected FUICollider mTopCollider;
    protected FSlicedSprite mTopBar;
    protected FUICollider mBottomCollider;
    protected FSlicedSprite mBottomBar;

    /// <summary>
    /// Shows the player's gem count next to the back button; UpdateGems refreshes it when gems
    /// change.
    /// </summary>
    protected FResourceLevelNode mResources;

    protected FSlicedSprite mHumanTitleBG;
    protected FSlicedSprite mOpponentTitleBG;

    protected FLabel mHumanTitle;
    protected FLabel mOpponentTitle;

    protected FNode mTitleDescriptionBox;
    protected FLabel mTitle;
    protected FLabel mDescription;

    protected FUIButton mBackButton;
    protected FUIButton mScoutButton;
    protected FUIButton mPlayButton;

    /// <summary>
    /// Ambassador chosen for the human side, or null. It is kept apart from
    /// HumanPlayer.EquippedCards and only copied into the player params when Play goes through.
    /// </summary>
    protected FAvailableAmbassador mAmbassadorCard;

    /// <summary>
    /// Set from the result of FApp.StartLevel. HandleRemovedFromStage checks it to decide whether
    /// the game page must be popped.
    /// </summary>
    protected bool LevelStarted { get; set; }
    public FCampaignLevel LevelToStart { get; set; }
    
    public FAvailableAmbassador CurrentSelectedAmbassador
    {
        get { return mAmbassadorCard; }
    }

    /// <summary>
    /// The single info panel currently open, or null. OpenOpponentHeroPanel creates it and
    /// CleanupHeroPanel destroys it.
    /// </summary>
    protected FHeroInfoPanel mHeroInfoPanel;

    protected float mHorOffset = 0;

    /// <summary>
    /// The 3D terrain and its camera are created once by SetupOpponentCards. After that they are
    /// only activated and deactivated as the page enters and leaves the stage.
    /// </summary>
    protected GameObject mTerrain;
    protected Camera mCamera;
    /// <summary>
    /// Invisible 2D collider over the 3D viewport. Its releases are turned into raycasts against
    /// the slot models.
    /// </summary>
    protected FUICollider mOpponentHeroCollider;

    /// <summary>
    /// Tutorial tap-hint state. mDoSlotTap selects between pulsing at mSlotTapPosition and tapping
    /// mTapCard on the deck page, and mShowTapTimer counts down to the next pulse.
    /// </summary>
    protected UnityEngine.Vector2 mSlotTapPosition = new UnityEngine.Vector2(0, 0);
    protected bool mIsShowingTutorial = false;
    protected int mCurrentTutorialPosition = -1;
    protected float mShowTapTimer = 0f;
    protected static float cTimeBetweenTaps = 3;
    protected FCard mTapCard = null;
    protected bool mDoSlotTap = false;

    /// <summary>
    /// Tracks whether the scene light intensity is currently halved, so repeated Darken or UnDarken
    /// calls do not compound.
    /// </summary>
    protected bool mWasDarkened = false;
    protected GameObject mFutileLight = null;

    /// <summary>
    /// Size of the 3D viewport as fractions of the screen width and height, set in
    /// HandleAddedToStage.
    /// </summary>
    protected UnityEngine.Vector2 UnitViewPort
    {
        get;
        set;
    }

    /// <summary>
    /// Viewport width in screen points, that is UnitViewPort.x times the screen width.
    /// </summary>
    protected float VPWidth
    {
        get;
        set;
    }

    /// <summary>
    /// Width of each side's name banner: half the viewport width minus 40.
    /// </summary>
    protected float UnitTitleWidth
    {
        get;
        set;
    }

    // -------------- implementation 
    
    public FPagePreGame(string name)
        :
        base(name)
    {
        // Dialog slides and fades in more slowly (0.35 s) than it leaves (0.15 s).
        TransitionDialogInTime = 0.35f;
        TransitionDialogOutTime = 0.15f;

        TransitionFadeInTime = 0.35f;
        TransitionFadeOutTime = 0.15f;

        // No level is known at construction; the caller assigns LevelToStart before the page is
        // pushed.
        LevelStarted = false;
        LevelToStart = null;
    }

    public override void Initialize()
    {
        base.Initialize();
        DarkenLowerPages = true;
        TransitionStyle = TransitionStyles.Fade;
        TransitionInPosition = new Vector2(0, 0);
        TransitionOutPosition = new Vector2(400, 0);

        // Builds the widget tree once up front so that the nodes exist before HandleAddedToStage
        // fills them with level data.
        Layout(LayoutStyles.IgnoreAll);
    }

    public override void Layout(LayoutStyles style)
    {
        // Title box spans the viewport width less 60. When the deck page reports a real width, the
        // box is instead made exactly as wide as the space the deck leaves free.
        cTitleBoxWidth = Futile.Screen.Width * UnitViewPort.x - 60;
        if(FApp.HUD.PageDeck != null && FApp.HUD.PageDeck.DeckWidth > 1)
            cTitleBoxWidth = Futile.Screen.Width - FApp.HUD.PageDeck.DeckWidth;  // match exactly the deck 


        // update local constraints based on respective objects then 
        base.Layout(style);

        Vector2 screenSize = new Vector2(Futile.Screen.Width, Futile.Screen.Height);
        Vector2 topSize = new Vector2(screenSize.x + 100, cTopBarHeight);
        // The bottom bar fills whatever the top bar and the 3D viewport leave, with 5% of the
        // screen height given back. For example, with screen height 768 and UnitViewPort.y 0.593:
        // 768 - (110 + 768 * 0.543) gives about 241 points.
        float viewPortHeight = Futile.Screen.Height - (cTopBarHeight + (Futile.Screen.Height * (UnitViewPort.y - 0.05f)));
        Vector2 bottomSize = new Vector2(screenSize.x + 100, viewPortHeight);

        // Each widget below is created only on the first Layout. Later calls just reapply its
        // constraints and re-add it, so Layout can run again on resize without duplicating nodes.
        if (mDialog == null)
        {
            mDialog = new FNode("PreGameNode");
        }

        mDialog.AddSimpleConstraintX(screenSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Absolute);
        mDialog.AddSimpleConstraintY(screenSize.y, null, FNode.Sides.Inner, FNode.Sides.Inner, 0, FNode.ScaleControls.Absolute);
        AddChild(mDialog);

        if (mTopBar == null)
        {
            mTopBar = new FSlicedSprite("PreGameTopBar", "BGSolid.png");
        }

        mTopBar.AddSimpleConstraintX(topSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Absolute);
        mTopBar.AddSimpleConstraintY(topSize.y, null, FNode.Sides.Top, FNode.Sides.Top, 5, FNode.ScaleControls.Absolute);
        mDialog.AddChild(mTopBar);



        if (mBottomBar == null)
        {
            mBottomBar = new FSlicedSprite("PreGameBottomBar", "BGSolid.png");
        }

        mBottomBar.AddSimpleConstraintX(bottomSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Absolute);
        mBottomBar.AddSimpleConstraintY(bottomSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, -5, FNode.ScaleControls.Absolute);
        mDialog.AddChild(mBottomBar);





        if (mTopCollider == null)
        {
            mTopCollider = new FUICollider("TopCollider");
        }

        mTopCollider.SetSize((int)topSize.x, (int)topSize.y);

        mTopCollider.AddSimpleConstraintX(topSize.x, mTopBar, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Absolute);
        mTopCollider.AddSimpleConstraintY(topSize.y, mTopBar, FNode.Sides.Inner, FNode.Sides.Inner, 0, FNode.ScaleControls.Absolute);
        // The handler is removed before it is added so repeated Layout calls leave exactly one
        // subscription.
        mTopCollider.SignalRelease -= HandleCleanupPress;
        mTopCollider.SignalRelease += HandleCleanupPress;

        mDialog.AddChild(mTopCollider);



        if (mBottomCollider == null)
        {
            mBottomCollider = new FUICollider("BottomCollider");
        }

        mBottomCollider.SetSize((int)bottomSize.x, (int)bottomSize.y);

        mBottomCollider.AddSimpleConstraintX(bottomSize.x, mBottomBar, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Absolute);
        mBottomCollider.AddSimpleConstraintY(bottomSize.y, mBottomBar, FNode.Sides.Inner, FNode.Sides.Inner, 0, FNode.ScaleControls.Absolute);
        mBottomCollider.SignalRelease -= HandleCleanupPress;
        mBottomCollider.SignalRelease += HandleCleanupPress;

        mDialog.AddChild(mBottomCollider);




        if (mTitleDescriptionBox == null)
        {
            mTitleDescriptionBox = new FNode("TitleDescriptionBox");
        }

        mTitleDescriptionBox.AddSimpleConstraintX(cTitleBoxWidth, null, FNode.Sides.Right, FNode.Sides.Right, 0, FNode.ScaleControls.Absolute);
        // The title and description block sits 40 points below the top edge of the bottom bar,
        // with height for both labels.
        mTitleDescriptionBox.AddSimpleConstraintY(cTitleHeight + cDescriptionHeight, mBottomBar, FNode.Sides.Top, FNode.Sides.Top, -40, FNode.ScaleControls.Absolute);
        mDialog.AddChild(mTitleDescriptionBox);


        if (mTitle == null)
        {
            mTitle = new FLabel("PreGameTitle", FHUD.DefaultFontStyle, "Title", 36);
        }

        mTitle.AddSimpleConstraintX(cTitleBoxWidth, mTitleDescriptionBox, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Absolute);
        mTitle.AddSimpleConstraintY(cTitleHeight, mTitleDescriptionBox, FNode.Sides.Top, FNode.Sides.Top, 0, FNode.ScaleControls.Absolute);
        mDialog.AddChild(mTitle);

        if (mDescription == null)
        {
            mDescription = new FLabel("PreGameDescription", FHUD.DefaultFontStyle, "Description", 24);
            mDescription.ClipAndWrap(true);
            mDescription.JustificationY = FNode.Sides.Top;
        }

        // Point size is set on every Layout, so it overrides the 24 passed to the constructor.
        mDescription.PointSize = 32;

        mDescription.AddSimpleConstraintX(cTitleBoxWidth, mTitle, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Absolute);
        // The description's top edge is pinned to the title's bottom edge, so it stacks directly
        // under the title.
        mDescription.AddSimpleConstraintY(cDescriptionHeight, mTitle, FNode.Sides.Bottom, FNode.Sides.Top, 0, FNode.ScaleControls.Absolute);
        mDialog.AddChild(mDescription);
        
        // The civ banners only exist after InitHumanCards or InitOpponentCards has run. They are
        // re-added here so a later Layout keeps them in the tree.
        if (mHumanTitle != null)
        {
            mDialog.AddChild(mHumanTitleBG);
            mDialog.AddChild(mHumanTitle);
        }

        if (mOpponentTitle != null)
        {
            mDialog.AddChild(mOpponentTitleBG);
            mDialog.AddChild(mOpponentTitle);
        }




        Vector2 buttonSize = new Vector2(200, 67);

        if (mPlayButton == null)
        {
            mPlayButton = new FUIButton("PlayButton");
            mPlayButton.SetBackground(FHUD.DefaultButtonBGImage, false);
            mPlayButton.HandleRelease -= HandlePlayButton;
            mPlayButton.HandleRelease += HandlePlayButton;
            mPlayButton.SetText(FLoc.GetString("PlayButton"), FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, 6);
        }

        mPlayButton.AddSimpleConstraintX(buttonSize.x, null, FNode.Sides.Right, FNode.Sides.Right, -20, FNode.ScaleControls.Absolute);
        mPlayButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 10, FNode.ScaleControls.Absolute);
        mDialog.AddChild(mPlayButton);


        if (mScoutButton == null)
        {
            mScoutButton = new FUIButton("ScoutButton");
            mScoutButton.SetBackground(FHUD.DefaultButtonBGImage, false);
            mScoutButton.SetForeground("UIMap.png", 0.6f);
            mScoutButton.HandleRelease -= HandleScoutButton;
            mScoutButton.HandleRelease += HandleScoutButton;
        }

        // The scout button is square (width equals button height) and sits 10 points to the left
        // of Play, on the same row.
        mScoutButton.AddSimpleConstraintX(FHUD.DefaultButtonHeight, mPlayButton, FNode.Sides.Left, FNode.Sides.Right, -10, FNode.ScaleControls.Absolute);
        mScoutButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, mPlayButton, FNode.Sides.Inner, FNode.Sides.Inner, 0, FNode.ScaleControls.Absolute);
        mDialog.AddChild(mScoutButton);


        if (mBackButton == null)
        {
            mBackButton = new FUIButton("BackButton");
            mBackButton.SetBackground(FHUD.DefaultButtonBGImage, false);
            mBackButton.SetForeground("UIHome.png", 0.6f);
            mBackButton.HandleRelease -= HandleBackButton;
            mBackButton.HandleRelease += HandleBackButton;
        }

        mBackButton.AddSimpleConstraintX(FHUD.DefaultButtonHeight, null, FNode.Sides.Left, FNode.Sides.Left, 20, FNode.ScaleControls.Absolute);
        mBackButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, null, FNode.Sides.Top, FNode.Sides.Top, -10, FNode.ScaleControls.Absolute);
        mDialog.AddChild(mBackButton);

        // The resource node builds its own layout once when created; afterwards only its position
        // constraints are refreshed.
        if (mResources == null)
        {
            mResources = new FResourceLevelNode();
            mResources.Layout();
        }

        mResources.AddSimpleConstraintX(FResourceLevelNode.NodeSize.x, mBackButton, FNode.Sides.Right, FNode.Sides.Left, 10, FNode.ScaleControls.Absolute);
        mResources.AddSimpleConstraintY(FResourceLevelNode.NodeSize.y, mBackButton, FNode.Sides.Inner, FNode.Sides.Inner, 0, FNode.ScaleControls.Absolute);
        mDialog.AddChild(mResources);

        // Now apply fixed constraints to local.
        ResizeChildren();
    }

    /// <summary>
    /// Computes the viewport before anything else because SetupOpponentCards uses it for the camera
    /// rect and EnableOpponentCards sizes its collider from it. For example, with a 1024-wide
    /// screen and 624 points left free by the deck: 624/1024 + 0.05 gives about 0.659 wide, and
    /// 0.593 tall.
    /// </summary>
    public override void HandleAddedToStage()
    {
        mHorOffset = Futile.Screen.Width * 0.25f;

        float deckWidth = Futile.Screen.Width - FApp.HUD.PageDeck.DeckWidth;
        float unitViewPortWidth = ((deckWidth / Futile.Screen.Width) + 0.05f);
        float unitViewPortHeight = unitViewPortWidth * 0.9f; // Fairly square terrain viewport
        UnitViewPort = new Vector2(unitViewPortWidth, unitViewPortHeight);

        // With the example above, VPWidth is about 675 and UnitTitleWidth about 298.
        VPWidth = UnitViewPort.x * Futile.Screen.Width;
        UnitTitleWidth = (VPWidth * 0.5f) - 40;

        base.HandleAddedToStage();

        Shader.SetGlobalFloat("_TerrainBrightness", 1.7f);

        // Every visit starts with no selected slot and no ambassador; EnableHumanCards chooses a
        // slot again later.
        SelectedHumanSlot = -1;
        mAmbassadorCard = null;

        // Loads the level and players first, then fills labels and slot models from them.
        // UpdateDialogData relies on the players and slot lists that SetupOpponentCards creates.
        SetupOpponentCards();
        UpdateDialogData();

        TransitionIn(mDialog);
        
        // When a tutorial story popup is already showing, the deck page is inserted beneath it so
        // the popup stays on top.
        if (!FApp.HUD.PageDeck.On)
        {
            if (mIsShowingTutorial && FApp.HUD.PageStoryPopup.On)
            {
                FApp.HUD.PushPageUnder(FApp.HUD.PageDeck, FApp.HUD.PageStoryPopup);
            }
            else
            {
                FApp.HUD.PushPage(FApp.HUD.PageDeck);
            }
        }

        // Currency and card-level handlers are unsubscribed before subscribing so re-entering the
        // stage never doubles them. HandleRemovedFromStage removes them again.
        FApp.PlayerData.PlayerGoldChangedEvent -= UpdateGold;
        FApp.PlayerData.PlayerGoldChangedEvent += UpdateGold;

        FApp.PlayerData.PlayerGemsChangedEvent -= UpdateGems;
        FApp.PlayerData.PlayerGemsChangedEvent += UpdateGems;

        FApp.PlayerData.CardLevelChangedEvent -= PlayerCardLevelChanged;
        FApp.PlayerData.CardLevelChangedEvent += PlayerCardLevelChanged;

        // Pushes the current values immediately instead of waiting for the first change event.
        UpdateGold();
        UpdateGems();

        // Camera clearing is turned off while the pre-game camera renders into its viewport, and
        // turned back on when the page is removed.
        Futile.EnableCameraClearing(false);

        if (mTerrain != null)
        {
            mTerrain.SetActive(true);
        }

        if (mCamera != null)
        {
            mCamera.gameObject.SetActive(true);
        }

        // A level with hero picker tutorial events starts with all human slots cleared so the
        // tutorial can guide each pick from an empty deck.
        if (LevelToStart != null && LevelToStart.HeroPickerTutorialStoryEvents != null && LevelToStart.HeroPickerTutorialStoryEvents.Count > 0)
        {
            UnequipAllCards();
            StartTutorial();
        }
        
        if(FApp.HUD.PageDeck.On)
            FApp.HUD.PageDeck.RefreshDeck();             // update ambassador too
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        // Meta map updates are allowed again once this page is gone.
        FApp.HUD.PageMetaMap.AllowUpdates = true;

        FApp.HUD.RemovePage(FApp.HUD.PageDeck);
        // The deck page and any open hero panel belong to this page and are removed with it.
        CleanupHeroPanel();

        // If the player left without starting a level, the game page prepared underneath is popped
        // as well.
        if (!LevelStarted)
        {
            FApp.HUD.PopPage(FApp.HUD.PageGame);
        }

        FApp.PlayerData.PlayerGoldChangedEvent -= UpdateGold;
        FApp.PlayerData.PlayerGemsChangedEvent -= UpdateGems;
        FApp.PlayerData.CardLevelChangedEvent -= PlayerCardLevelChanged;
        
        Futile.EnableCameraClearing(true);
        
        if (mTerrain != null)
        {
            mTerrain.SetActive(false);
        }

        if (mCamera != null)
        {
            mCamera.gameObject.SetActive(false);
        }

        // Restores the scene light in case the page was darkened when it left the stage.
        UnDarken(false);
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        // During a tutorial a hint pulses every cTimeBetweenTaps seconds; the first pulse comes
        // after the 1 second set when the step starts. Either the slot position is tapped, or the
        // card is tapped on the deck page when that page is showing.
        if (mIsShowingTutorial)
        {
            mShowTapTimer -= Time.deltaTime;

            if(mShowTapTimer <= 0)
            {
                mShowTapTimer = cTimeBetweenTaps;
                if (mDoSlotTap)
                {
                    ShowTap(mSlotTapPosition, null, true);
                }
                else if (mTapCard != null && FApp.HUD.PageDeck.On)
                {
                    FApp.HUD.PageDeck.TapCard(mTapCard);
                }
            }
        }
    }

    protected override void OnCompleteTransitionIn(AbstractGoTween tween)
    {
        base.OnCompleteTransitionIn(tween);

        // Once the fade-in completes, the pages under this one are removed because they are fully
        // covered.
        FApp.HUD.RemovePagesUnder(this);
    }

    /// <summary>
    /// Picks an ambassador for the human side. Any equipped hero slots holding the same card name
    /// would be cleared. When there are such slots, a yes/no dialog comparing the hero's current
    /// level with the ambassador's level (derived from its XP) must be confirmed first. With no
    /// conflicts the pick applies straight away. If the card can't be found while conflicts exist,
    /// nothing happens.
    /// </summary>
    public void PickAmbassador(FAvailableAmbassador ambassador)
    {

        if (HumanPlayer != null && HumanPlayer.EquippedCards != null)
        {
            if (ambassador != null)
            {
                List<int> slotsToClear = new List<int>();
                foreach (KeyValuePair<int, FCard> kvp in HumanPlayer.EquippedCards)
                {
                    if (kvp.Value != null && kvp.Value.Name == ambassador.CardName)
                    {
                        slotsToClear.Add(kvp.Key);
                    }
                }

                if (slotsToClear.Count > 0)
                {
                    FCard c = FApp.CardManager.GetCard(ambassador.CardName);
                    if (c != null)
                    {
                        int ambLevel = c.GetLevelForXP(ambassador.XP);

                        FApp.HUD.OpenYesNoDialog(FLoc.GetString("HeroPicker.PickAmbassador.Title"),
                                                    FLoc.Format("HeroPicker.PickAmbassador.Body", c.GetLevel(HumanPlayer), c.VisibleName, ambLevel),
                                                    FLoc.GetString("YesButton"),
                                                    () => { ConfirmPickAmbassador(ambassador, slotsToClear); },
                                                    FLoc.GetString("NoButton"));
                    }
                }
                else if (slotsToClear.Count == 0)
                {
                    ConfirmPickAmbassador(ambassador, slotsToClear);
                }
            }

            
        }
    }

    /// <summary>
    /// Clears the conflicting slots, stores the ambassador, then rebuilds the human slot models and
    /// the deck page so both show the change.
    /// </summary>
    protected void ConfirmPickAmbassador(FAvailableAmbassador ambassador, List<int> slotsToClear)
    {
        for (int i = 0; i < slotsToClear.Count; i++)
        {
            HumanPlayer.EquipCard(null, slotsToClear[i]);
        }

        mAmbassadorCard = ambassador;

        EnableHumanCards(HumanPlayer, null);
        FApp.HUD.PageDeck.RefreshDeck();
    }

    /// <summary>
    /// Prepares a level for the screen. It creates fresh FApp.GameParams from LevelToStart, loads
    /// the map XML under Maps/ for the current map subtype, and builds the players from it. It
    /// returns early with no level, no filename or an unloadable map, leaving any previous players
    /// in place.
    /// </summary>
    protected void SetupOpponentCards()
    {
        if (LevelToStart == null)
        {
            return;
        }

        FWorld.MapSubtype mapType = FWorld.MapSubtype.None;
        if (FApp.World != null)
        {
            mapType = FApp.World.MapType;
        }

        if (!FUtil.Valid(LevelToStart.GetFilename(mapType)))
        {
            return;
        }

        FApp.GameParams = new FGameParams();
        FApp.GameParams.Init(LevelToStart);

        string path = "Maps/" + LevelToStart.GetFilename(mapType);
        XmlElement root = FUtil.LoadXmlAsset(path);
        if (root == null)
        {
            return;
        }

        FWorld.CheckGameParams(FApp.GameParams);



        // The terrain and camera are created once per page instance and reused on later visits.
        if (mTerrain == null)
        {
            Vector3 origin = new Vector3(0, 0, -100);
            CreateTerrain(out mTerrain, out mCamera, origin);

            // The viewport is pinned to the right edge of the screen. Its top aligns just under
            // the top bar, with a small upward offset. For example, with screen height 768, top
            // bar 110 and UnitViewPort (0.659, 0.593): left 0.341, top 658/768 = 0.857, bottom
            // edge 0.857 - 0.593 + 0.015 = 0.279.
            float unitLeft = 1 - UnitViewPort.x;

            float unitTop = (Futile.Screen.Height - cTopBarHeight) / Futile.Screen.Height;
            float unitBottom = UnitViewPort.y;
            float unitY = unitTop - unitBottom;
            float unitFudge = 0.015f;  // manually tweaked to get the PreGame terrain vertically "just so"
            float unitYFinal = unitY + unitFudge;

            Rect vp = new Rect(unitLeft, unitYFinal, UnitViewPort.x, UnitViewPort.y);
            mCamera.rect = vp;
        }

        InitializePlayers(root);
    }



    /// <summary>
    /// Walks the map root's child elements. A Name element with a Name attribute sets the AI
    /// difficulty from the player's win count on this level. Each Player element marked Human or AI
    /// becomes an FPlayer with its level resource handicap and parsed settings. World players and
    /// unmarked elements are skipped. The AI then gets cards by one of two routes, and the human's
    /// civ is forced to a playable one before both sides' slot models are created.
    /// </summary>
    protected void InitializePlayers(XmlElement root)
    {
        AIPlayer = null;
        HumanPlayer = null;

        // Difficulty stays 0 unless a Name element appears before the Player elements, because
        // each player copies the value as it stands when that player is parsed.
        float AIDifficulty = 0.0f;
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement element = node as XmlElement;
            if (element.Name == "Name")
            {
                string name = element.GetAttribute("Name");
                if (FUtil.Valid(name))
                {
                    FLevelInfo info = FApp.PlayerData.GetLevelInfo(LevelToStart.AlternateKey);

                    if (info != null)
                    {
                        FWinLevelData wld = LevelToStart.GetWinLevelData(info.Wins);
                        if (wld != null)
                        {
                            AIDifficulty = wld.AIDifficulty;
                        }
                    }
                }
            }
            else if (element.Name == "Player")
            {
                string playerName = element.GetAttrib("Name", string.Empty);
                if (!FUtil.Valid(playerName))
                {
                    continue;
                }

                FPlayer.Types type = FPlayer.Types.None;
                if (element.HasAttribute("World"))
                {
                    continue;
                }
                else if (element.HasAttribute("Human"))
                {
                    type = FPlayer.Types.Human;
                }
                else if (element.HasAttribute("AI"))
                {
                    type = FPlayer.Types.AI;
                }

                if (type == FPlayer.Types.None)
                {
                    continue;
                }

                // AddPlayer tracks only the first human and the first AI as HumanPlayer and
                // AIPlayer. Later players of the same type are parsed but never become the page's
                // players.
                FPlayer player = AddPlayer(playerName, type);
                if (player == null)
                {
                    continue;
                }

                FPlayerParams pp = null;
                if (FApp.GameParams != null)
                {
                    pp = FApp.GameParams.GetPlayerParams(type);
                }
                if (pp == null)
                {
                    continue;
                }

                // In a battle against a selected server opponent, the AI takes that opponent's civ
                // both on the player and in its params, ahead of ParseXML.
                if (type == FPlayer.Types.AI && LevelToStart != null && LevelToStart.ValidForFVPBattle)
                {
                    FCandidateOpponent opponentData = FServer.Game.SelectedOpponent;
                    if (opponentData != null)
                    {
                        FCiv opponentCiv = FApp.CivManager.GetCiv(opponentData.Civ);
                        if (opponentCiv != null)
                        {
                            player.Civ = opponentCiv;
                            pp.CivName = opponentData.Civ;
                        }
                    }
                }

                if (LevelToStart != null)
                {
                    float handicap = LevelToStart.GetResourceHandicap(type);
                    pp.ResourceHandicap = handicap;
                    player.ResourceHandicap = handicap;
                }

                player.ParseXML(element, pp);
                player.AIDifficulty = AIDifficulty;               
                
                // An AI without its own AI data gets one of two card setups. With the territory's
                // FauxVP flag and a selected server opponent, it mirrors that opponent's deck.
                // Otherwise it gets a random strategy with random cards.
                if(player.IsAI && !player.HasAI)
                {
                    FCandidateOpponent opponentData = FServer.Game.SelectedOpponent;
                    if (LevelToStart != null && LevelToStart.TerritoryData.FauxVP && opponentData != null)
                    {
                        // Take the 5 best cards to match MP behavior and max deck size.
                        
                        Dictionary<string, FPlayerCard> topFiveDeck = opponentData.Deck.OrderByDescending(deckItem => deckItem.Value).Take(5).ToDictionary(x => x.Key, x => x.Value);

                        string debug = "===========    opponent Civ = '" + opponentData.Civ + "'  Cards =\n";

                        List<string> chosenCards = new List<string>();
                        Dictionary<int, FCard> equippedCards = new Dictionary<int, FCard>();
                        int slotNumber = 0;

                        Dictionary<string, int> cardLevels = new Dictionary<string, int>();
                        foreach (KeyValuePair<string, FPlayerCard> pair in topFiveDeck)
                        {
                            debug += "   Card = " + pair.Key + "  xp = " + pair.Value + "\n";

                            FCard card = FApp.CardManager.GetCard(pair.Key);
                            if (card != null)
                            {
                                chosenCards.Add(pair.Key);
                                cardLevels[pair.Key] = (int)pair.Value.XP;
                                equippedCards[slotNumber] = card;
                                player.EquipCard(card, slotNumber, pair.Value.XP);
                                slotNumber++;
                            }
                                                        
                        }

                        // The opponent's ambassador is added to the params and counted when
                        // picking a strategy, but it is never equipped in a slot.
                        if (FUtil.Valid(opponentData.AmbassadorCard))
                        {
                            debug += "  Ambassador = '" + opponentData.AmbassadorCard + "'  xp = " + opponentData.AmbassadorXP + "\n";
                            pp.EquippedAmbassador = opponentData.AmbassadorCard;
                            pp.AmbassadorCardXP = opponentData.AmbassadorXP;
                            chosenCards.Add(opponentData.AmbassadorCard);
                        }


                        string strategy = player.FindAIStrategyForSpecificCards(opponentData.Civ, chosenCards);



                        // The civ, equipped cards and AI data go into the params only when a
                        // strategy was found for this card set.
                        if (FUtil.Valid(strategy))
                        {
                            pp.CivName = opponentData.Civ;
                            pp.SetEquippedCards(equippedCards);
                            pp.SetAIData(strategy, cardLevels);
                        }

                    }
                    else
                    {
                        // RANDOM OPPONENT   

                        player.InitializeAIWithRandomStrategy();
                        // Random cards are chosen only for the tracked AI player. Another AI
                        // element still gets a random strategy but no cards or AI data in the
                        // params.
                        if (AIPlayer != null && AIPlayer.Name == player.Name)
                        {
                            AIPlayer.ChooseCards(LevelToStart);   // generic case == random cards for mp/pvp/random generic faux vp battle
                            pp.SetEquippedCards(player.EquippedCards);
                            pp.SetAIData(player.GetStrategy(), player.GetCardLevels());
                            
                        }
                    }
                }
                else if(player.IsHuman && HumanPlayer != null)
                {
                    HumanPlayer.ChooseCards(LevelToStart);
                    pp.SetEquippedCards(HumanPlayer.EquippedCards);
                }

            }
        }


        // If the map gives the human no civ, or one the player can't play, the first playable civ
        // in the manager's order is used instead. SetHumanCiv also rechooses that player's cards.
        // If nothing is playable the civ stays as it was.
        if (HumanPlayer != null)
        {
            if (HumanPlayer.Civ == null || !FApp.PlayerData.CanPlayCiv(HumanPlayer.Civ.Name))
            {
                for (int i = 0; i < FApp.CivManager.Civs.Count; ++i)
                {
                    if (FApp.CivManager.Civs[i] == HumanPlayer.Civ)
                    {
                        continue;
                    }

                    if (FApp.PlayerData.CanPlayCiv(FApp.CivManager.Civs[i].Name))
                    {
                        SetHumanCiv(FApp.CivManager.Civs[i]);
                        break;
                    }
                }
            }

            // Slot models are created only for sides that ended up with a civ, since the Init
            // methods read the civ's name for the banner art.
            if (HumanPlayer.Civ != null)
            {
                InitHumanCards(HumanPlayer);
            }
        }

        if (AIPlayer != null && AIPlayer.Civ != null)
        {
            InitOpponentCards(AIPlayer);
        }
    }

    /// <summary>
    /// Creates a human or AI player with the given name, or returns null for any other type. The
    /// first player of each type is recorded as HumanPlayer or AIPlayer.
    /// </summary>
    protected FPlayer AddPlayer(string name, FPlayer.Types type)
    {
        FPlayer player = null;
        switch (type)
        {
            case FPlayer.Types.Human:
                player = new FPlayerHuman();
                break;
            case FPlayer.Types.AI:
                player = new FPlayerAI();
                break;
        }

        if (player == null)
        {
            return null;
        }

        player.Name = name;

        if (HumanPlayer == null && player.IsHuman)
        {
            HumanPlayer = player;
        }

        if (AIPlayer == null && player.IsAI)
        {
            AIPlayer = player;
        }

        return player;
    }

    /// <summary>
    /// Changing civ rechooses the human's cards for the level and refreshes titles and slot models.
    /// It does nothing when there is no human player.
    /// </summary>
    public void SetHumanCiv(FCiv civ)
    {
        if (HumanPlayer != null)
        {
            HumanPlayer.Civ = civ;
            HumanPlayer.ChooseCards(LevelToStart);
            UpdateDialogData(); 
        }
    }

    /// <summary>
    /// When the player's card levels change, the AI's card levels are reset against the level so
    /// the two sides stay comparable.
    /// </summary>
    protected void PlayerCardLevelChanged()
    {
        if (AIPlayer != null)
        {
            if (LevelToStart != null)
            {
                AIPlayer.ResetCardLevels(LevelToStart, true);
            }
        }
    }

    /// <summary>
    /// Fills the title and description from LevelToStart and refreshes both sides' banners and slot
    /// models. An occupied territory shows its occupier's name in place of the intro text. It also
    /// pauses the running world, which StartLevel resumes.
    /// </summary>
    public void UpdateDialogData()
    {
        if (LevelToStart == null)
        {
            return;
        }

        FWorld.MapSubtype mapType = FWorld.MapSubtype.None;
        if (FApp.World != null)
        {
            FApp.World.PauseGame();
            mapType = FApp.World.MapType;
        }

        string title = "";
        // The title is the level's visible name for the current map subtype; the empty prefix adds
        // nothing.
        mTitle.Text = title + LevelToStart.VisibleName(mapType);
    
        if (FApp.PlayerData.IsTerritoryOccupied(LevelToStart))
        {
            string name = FServer.Player.GetLevelOccupierName(LevelToStart.AlternateKey);
            mDescription.Text = FLoc.Format("MetaMapOverlay.Occupied", name);
        }
        else
        {
            mDescription.Text = LevelToStart.IntroText(mapType);
        }

        EnableOpponentCards(AIPlayer);
        EnableHumanCards(HumanPlayer);
    }

    /// <summary>
    /// Clones the versus terrain prefab at origin and builds a dedicated camera that sees only the
    /// pre-game layer.
    /// </summary>
    protected void CreateTerrain(out GameObject terrain, out Camera cam, Vector3 origin)
    {
        terrain = FUtil.ClonePrefab("Prefabs/PreGame/VSTerrain");

        terrain.SetLayerRecursive(cPreGameLayer);
        terrain.transform.position = origin;
        terrain.transform.localScale = Vector3.one;


        GameObject camObject = new GameObject("PreGameCamera", typeof(Camera));

        float height = 42;
        float angle = 55;
        // The camera sits 42 units behind and 42 * tan(55°), about 60 units, below the origin.
        // Pitching it up by 55° aims its forward axis straight through the origin.
        float yAdjust = height * Mathf.Tan(angle * Mathf.Deg2Rad);

        camObject.transform.position = new Vector3(origin.x, origin.y - yAdjust, origin.z - height);
        camObject.transform.rotation = Quaternion.Euler(360 - angle, 0, 0);

        cam = camObject.GetComponent<Camera>();
        cam.nearClipPlane = 1;
        cam.farClipPlane = 1000;

        // Camera settings....
        cam.orthographic = false;
        // The narrow 15° perspective view frames the terrain tightly from that distance.
        cam.fieldOfView = 15;

        cam.cullingMask = 1 << cPreGameLayer;
    }

    /// <summary>
    /// Creates the opponent banner and label once, with art chosen by civ, then builds any missing
    /// opponent slot models. The chain of Count checks adds entries only up to six. The first call
    /// fills positions 01 to 05 plus the ambassador in index order, and later calls add nothing.
    /// </summary>
    protected void InitOpponentCards(FPlayer player)
    {
        string backTexturePath = "VSRealm.png";
        if (player.Civ.Name == "Corrupted")
        {
            backTexturePath = "VSCorrupted.png";
        }

        if (mOpponentTitleBG == null)
        {
            mOpponentTitleBG = new FSlicedSprite("OpponentTitle", backTexturePath, -1);
        }

        // The opponent banner sits at the top right, just under the top bar.
        mOpponentTitleBG.AddSimpleConstraintX(UnitTitleWidth, null, FNode.Sides.Right, FNode.Sides.Right, -10, FNode.ScaleControls.Absolute);
        mOpponentTitleBG.AddSimpleConstraintY(60, mTopBar, FNode.Sides.Bottom, FNode.Sides.Inner, 10, FNode.ScaleControls.Absolute);
        mDialog.AddChild(mOpponentTitleBG);

        if (mOpponentTitle == null)
        {
            mOpponentTitle = new FLabel(FHUD.DefaultFontStyle, player.Civ.VisibleName, 24);
        }

        mOpponentTitle.AddSimpleConstraintX(UnitTitleWidth - 10, mOpponentTitleBG, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Absolute);
        mOpponentTitle.AddSimpleConstraintY(45, mOpponentTitleBG, FNode.Sides.Inner, FNode.Sides.Inner, 0, FNode.ScaleControls.Absolute);
        mDialog.AddChild(mOpponentTitle);


        
        FWorld.MapSubtype mapType = FWorld.MapSubtype.None;
        if (FApp.World != null)
        {
            mapType = FApp.World.MapType;
        }

        string opponentName = string.Empty;
        if (LevelToStart != null)
        {
            // The label uses a per-map localized opponent name when one exists and falls back to
            // the Unknown string otherwise. EnableOpponentCards may replace it with a server
            // opponent's user name.
            opponentName = FLoc.GetStringOrNull("Map." + LevelToStart.GetFilename(mapType) + ".OpponentName");
        }

        if (FUtil.Valid(opponentName))
        {
            mOpponentTitle.Text = opponentName;
        }
        else
        {
            mOpponentTitle.Text = FLoc.GetString("Unknown");
        }


        FGOTreeInstance goTree;

        if (mOpponentCards.Count <= 0)
        {
            goTree = FillSlot(mTerrain, cHeroSlotPrefabName, "Opponent_Pos01");
            mOpponentCards.Add(goTree);
        }

        if (mOpponentCards.Count <= 1)
        {
            goTree = FillSlot(mTerrain, cHeroSlotPrefabName, "Opponent_Pos02");
            mOpponentCards.Add(goTree);
        }

        if (mOpponentCards.Count <= 2)
        {
            goTree = FillSlot(mTerrain, cHeroSlotPrefabName, "Opponent_Pos03");
            mOpponentCards.Add(goTree);
        }

        if (mOpponentCards.Count <= 3)
        {
            goTree = FillSlot(mTerrain, cHeroSlotPrefabName, "Opponent_Pos04");
            mOpponentCards.Add(goTree);
        }

        if (mOpponentCards.Count <= 4)
        {
            goTree = FillSlot(mTerrain, cHeroSlotPrefabName, "Opponent_Pos05");
            mOpponentCards.Add(goTree);
        }

        if (mOpponentCards.Count <= 5)
        {
            goTree = FillSlot(mTerrain, cHeroSlotPrefabName, "Opponent_Ambassador");
            mOpponentCards.Add(goTree);
        }

        
    }

    /// <summary>
    /// The human counterpart of InitOpponentCards: creates the banner and label once, shows the
    /// signed-in display name or a not-set text, and builds up to six human slot models in index
    /// order.
    /// </summary>
    protected void InitHumanCards(FPlayer player)
    {
        string backTexturePath = "VSRealm.png";
        if (player.Civ.Name == "Corrupted")
        {
            backTexturePath = "VSCorrupted.png";
        }

        if (mHumanTitleBG == null)
        {
            mHumanTitleBG = new FSlicedSprite("HumanTitle", backTexturePath, -1);
        }

        // The human banner is shifted left by half the viewport width so it sits under the
        // viewport's left half, just above the bottom bar.
        mHumanTitleBG.AddSimpleConstraintX(UnitTitleWidth, null, FNode.Sides.Right, FNode.Sides.Right, -(VPWidth * 0.5f) + 10, FNode.ScaleControls.Absolute);
        mHumanTitleBG.AddSimpleConstraintY(60, mBottomBar, FNode.Sides.Top, FNode.Sides.Inner, -10, FNode.ScaleControls.Absolute);
        mDialog.AddChild(mHumanTitleBG);

        if (mHumanTitle == null)
        {
            mHumanTitle = new FLabel(FHUD.DefaultFontStyle, player.Civ.VisibleName, 24);
        }

        mHumanTitle.AddSimpleConstraintX(UnitTitleWidth - 10, mHumanTitleBG, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Absolute);
        mHumanTitle.AddSimpleConstraintY(45, mHumanTitleBG, FNode.Sides.Inner, FNode.Sides.Inner, 0, FNode.ScaleControls.Absolute);
        mDialog.AddChild(mHumanTitle);

        if (FUtil.Valid(Valleza.Server.FServer.Auth.DisplayName))
        {
            mHumanTitle.Text = Valleza.Server.FServer.Auth.DisplayName;
        }
        else
        {
            mHumanTitle.Text = FLoc.GetString("Name.NotSet");
        }

        FGOTreeInstance goTree;

        if (mHumanCards.Count <= 0)
        {
            goTree = FillSlot(mTerrain, cHeroSlotPrefabName, "Human_Pos01");
            mHumanCards.Add(goTree);
        }

        if (mHumanCards.Count <= 1)
        {
            goTree = FillSlot(mTerrain, cHeroSlotPrefabName, "Human_Pos02");
            mHumanCards.Add(goTree);
        }

        if (mHumanCards.Count <= 2)
        {
            goTree = FillSlot(mTerrain, cHeroSlotPrefabName, "Human_Pos03");
            mHumanCards.Add(goTree);
        }

        if (mHumanCards.Count <= 3)
        {
            goTree = FillSlot(mTerrain, cHeroSlotPrefabName, "Human_Pos04");
            mHumanCards.Add(goTree);
        }

        if (mHumanCards.Count <= 4)
        {
            goTree = FillSlot(mTerrain, cHeroSlotPrefabName, "Human_Pos05");
            mHumanCards.Add(goTree);
        }

        if (mHumanCards.Count <= 5)
        {
            goTree = FillSlot(mTerrain, cHeroSlotPrefabName, "Human_Ambassador");
            mHumanCards.Add(goTree);
        }
    }

    /// <summary>
    /// Refreshes the opponent side. It ensures the viewport-sized touch collider exists, sets the
    /// opponent name and civ banner art, and rebuilds all six opponent slot models from AIPlayer's
    /// equipped cards. It reads player.Civ and the banner without checks, so it needs an AI player
    /// whose banner InitOpponentCards has created.
    /// </summary>
    protected void EnableOpponentCards(FPlayer player)
    {
        float viewWidth = Futile.Screen.Width * UnitViewPort.x;
        float viewHeight = Futile.Screen.Height * UnitViewPort.y;

        // The collider is created once over the whole 3D viewport, on its right side below the top
        // bar. One release runs both press handlers, so each raycasts its own side's slots.
        if (mOpponentHeroCollider == null)
        {
            mOpponentHeroCollider = new FUICollider("OpponentHeroCollider");
            mOpponentHeroCollider.SetSize((int)viewWidth, (int)viewHeight);
            mOpponentHeroCollider.SignalRelease -= HandleHumanHeroPress;
            mOpponentHeroCollider.SignalRelease += HandleHumanHeroPress;
            mOpponentHeroCollider.SignalRelease -= HandleOpponentHeroPress;
            mOpponentHeroCollider.SignalRelease += HandleOpponentHeroPress;
        }


        mOpponentHeroCollider.AddSimpleConstraintX(viewWidth, null, FNode.Sides.Right, FNode.Sides.Right, 0, FNode.ScaleControls.Absolute);
        mOpponentHeroCollider.AddSimpleConstraintY(viewHeight, null, FNode.Sides.Top, FNode.Sides.Top, -cTopBarHeight, FNode.ScaleControls.Absolute);
        AddChild(mOpponentHeroCollider);

        string opponentName = string.Empty;
        // A selected server opponent's user name wins. Without one, the per-map localized opponent
        // name is used.
        if (FServer.Game != null && FServer.Game.SelectedOpponent != null && FServer.Game.SelectedOpponent.Player != null && FUtil.Valid(FServer.Game.SelectedOpponent.Player.UserName))
        {
            opponentName = FServer.Game.SelectedOpponent.Player.UserName;
        }
        else if (LevelToStart != null)
        {
            FWorld.MapSubtype mapType = FWorld.MapSubtype.None;
            if (FApp.World != null)
            {
                mapType = FApp.World.MapType;
            }
            string locString = "Map." + LevelToStart.GetFilename(mapType) + ".OpponentName";
            opponentName = FLoc.GetStringOrNull(locString);
        }

        if (FUtil.Valid(opponentName))
        {
            mOpponentTitle.Text = opponentName;
        }
        else
        {
            mOpponentTitle.Text = FLoc.GetString("Unknown");
        }

        string backTexturePath = "VSRealm.png";
        if (player.Civ.Name == "Corrupted")
        {
            backTexturePath = "VSCorrupted.png";
        }

        mOpponentTitleBG.SetSprite(backTexturePath);

        // ------------ CARDS
        RefreshOpponentSlot(mTerrain, 0, "Opponent_Pos01");
        RefreshOpponentSlot(mTerrain, 1, "Opponent_Pos02");
        RefreshOpponentSlot(mTerrain, 2, "Opponent_Pos03");
        RefreshOpponentSlot(mTerrain, 3, "Opponent_Pos04");
        RefreshOpponentSlot(mTerrain, 4, "Opponent_Pos05");
        RefreshOpponentSlot(mTerrain, 5, "Opponent_Ambassador");

        ResizeChildren();
    }

    /// <summary>
    /// Refreshes the human side. It closes any hero panel, updates the banner, chooses a default
    /// selected slot if needed and rebuilds all six human slot models. cardEquipped is the card
    /// just equipped; when it matches the tutorial's target card the story advances one step.
    /// </summary>
    public void EnableHumanCards(FPlayer player, FCard cardEquipped = null)
    {
        CleanupHeroPanel();

        // ------------ TITLE 

        if (FUtil.Valid(Valleza.Server.FServer.Auth.DisplayName))
        {
            mHumanTitle.Text = Valleza.Server.FServer.Auth.DisplayName;
        }
        else
        {
            mHumanTitle.Text = FLoc.GetString("Name.NotSet");
        }



        string backTexturePath = "VSRealm.png";
        if (player.Civ.Name == "Corrupted")
        {
            backTexturePath = "VSCorrupted.png";
        }

        mHumanTitleBG.SetSprite(backTexturePath);


        // ------------ CARDS

        if (SelectedHumanSlot == -1)
        {
            foreach (KeyValuePair<int, FCard> pair in HumanPlayer.EquippedCards)
            {
                if (pair.Value == null && pair.Key < FApp.PlayerData.NumCardSlotsUnlocked)
                {
                    SelectedHumanSlot = pair.Key;
                    break;
                }
            }
        }


        RefreshHumanSlot(mTerrain, 0);
        RefreshHumanSlot(mTerrain, 1);
        RefreshHumanSlot(mTerrain, 2);
        RefreshHumanSlot(mTerrain, 3);
        RefreshHumanSlot(mTerrain, 4);
        RefreshHumanSlot(mTerrain, 5);
        
        if(mTapCard != null && cardEquipped == mTapCard)
        {
            FApp.HUD.PageStoryPopup.AdvanceStory();
        }
        
        ResizeChildren();
    }

    /// <summary>
    /// Returns the model tree name for the card in a slot, or an empty string when the slot has no
    /// card or the card's item type has none.
    /// </summary>
    protected string GetGOTreeName(int slot, FPlayer player)
    {
        string tree = string.Empty;

        FCard card = null;
        player.EquippedCards.TryGetValue(slot, out card);
        if (card != null)
        {
            if (card.ItemType != null && FUtil.Valid(card.ItemType.GOTreeName))
            {
                tree = card.ItemType.GOTreeName;
            }
        }

        return tree;
    }

    /// <summary>
    /// Builds a model from the named tree and places it at the terrain child called slotName, on
    /// the pre-game layer and using the tree's hero picker rotation and scale. The instance is
    /// returned even when the anchor isn't found, in which case it is left unplaced.
    /// </summary>
    protected FGOTreeInstance FillSlot(GameObject terrain, string goTreeName, string slotName)
    {
        FGOTreeInstance goTree = FGOTreeManager.Build(goTreeName, null);

        GameObject slotObject = terrain.FindFirstRecursive(slotName);
        if (goTree != null && slotObject != null)
        {
            goTree.Base.SetLayerRecursive(cPreGameLayer);
            goTree.Base.transform.parent = slotObject.transform;
            goTree.Base.transform.localPosition = Vector3.zero;
            goTree.Base.transform.localEulerAngles = goTree.HeroPickerRotation;
            goTree.Base.transform.localScale = goTree.HeroPickerScale;

            goTree.Base.SetActive(true);
        }

        return goTree;
    }

    /// <summary>
    /// Brings one opponent slot model in line with AIPlayer's card in that slot. Lock and selection
    /// markers are always hidden on this side, and the flag shows only on the ambassador slot (5).
    /// The hero model under the bone child is kept if its object name contains the expected tree
    /// name. Otherwise it is destroyed and rebuilt. An empty slot removes the hero model and shows
    /// the plain base.
    /// </summary>
    protected void RefreshOpponentSlot(GameObject terrain, int slot, string slotName)
    {
        string tree = GetGOTreeName(slot, AIPlayer);

        GameObject lockObject = mOpponentCards[slot].Base.FindFirstChild("VSLock");
        GameObject flagObject = mOpponentCards[slot].Base.FindFirstChild("VSFlag");
        GameObject selectedObject = mOpponentCards[slot].Base.FindFirstChild("VSBaseSelect");
        GameObject bone = mOpponentCards[slot].Base.FindFirstChild("BoneCharVS");
        GameObject baseObject = mOpponentCards[slot].Base.FindFirstChild("VSBase");



        if (lockObject != null)
        {
            lockObject.SetActive(false);
        }

        if (selectedObject != null)
        {
            selectedObject.SetActive(false);
        }

        if (flagObject != null)
        {
            if (slot == 5)
            {
                flagObject.SetActive(true);
            }
            else
            {
                flagObject.SetActive(false);
            }
        }

        bool setBaseActive = false;

        if (bone != null)
        {
            Transform child = null;
            if (bone.transform.childCount > 0)
            {
                child = bone.transform.GetChild(0);
            }

            if (FUtil.Valid(tree))
            {
                bool destroy = false;
                if (child == null)
                {
                    destroy = true;
                }
                else if (!child.gameObject.name.Contains(tree))
                {
                    // The child is detached before Destroy because Destroy only takes effect at
                    // the end of the frame. Detaching keeps it from being found as the bone's
                    // first child in the meantime.
                    child.parent = null;
                    GameObject.Destroy(child.gameObject);
                    destroy = true;
                }

                if (destroy)
                {
                    FGOTreeInstance goTree = FGOTreeManager.Build(tree, null);
                    if (goTree != null)
                    {
                        goTree.Base.SetLayerRecursive(cPreGameLayer);
                        goTree.Base.transform.parent = bone.transform;
                        goTree.Base.transform.localPosition = Vector3.zero;
                        goTree.Base.transform.localEulerAngles = goTree.HeroPickerRotation;
                        goTree.Base.transform.localScale = goTree.HeroPickerScale;

                        goTree.Base.SetActive(true);
                    }
                }
            }
            else
            {
                if (child != null)
                {
                    child.parent = null;
                    GameObject.Destroy(child.gameObject);
                    setBaseActive = true;
                }
                else
                {
                    setBaseActive = true;
                }
            }
        }

        // The base shows only for an empty slot with a bone; whenever a hero model is present the
        // base is hidden.
        if (setBaseActive && baseObject != null)
        {
            baseObject.SetActive(true);
        }
        else
        {
            baseObject.SetActive(false);
        }
    }

    /// <summary>
    /// Same model syncing as RefreshOpponentSlot, applied to the human side, with extra markers.
    /// Slot 5 shows the chosen ambassador's model when one is set. With no ambassador it keeps the
    /// tree from any card in slot 5 and shows the flag. The lock shows on hero slots at or beyond
    /// the unlocked count, and the selection ring shows on SelectedHumanSlot.
    /// </summary>
    protected void RefreshHumanSlot(GameObject terrain, int slot)
    {
        string tree = GetGOTreeName(slot, HumanPlayer);

        bool setToEmpty = false;
        if (slot == 5)
        {
            if (mAmbassadorCard != null)
            {
                FCard c = FApp.CardManager.GetCard(mAmbassadorCard.CardName);
                if (c != null && c.ItemType != null && FUtil.Valid(c.ItemType.GOTreeName))
                {
                    tree = c.ItemType.GOTreeName;
                    if (!FUtil.Valid(tree))
                    {
                        setToEmpty = true;
                    }
                }
            }
            else
            {
                setToEmpty = true;
            }
        }

        GameObject lockObject = mHumanCards[slot].Base.FindFirstChild("VSLock");
        GameObject flagObject = mHumanCards[slot].Base.FindFirstChild("VSFlag");
        GameObject selectedObject = mHumanCards[slot].Base.FindFirstChild("VSBaseSelect");
        GameObject bone = mHumanCards[slot].Base.FindFirstChild("BoneCharVS");
        GameObject baseObject = mHumanCards[slot].Base.FindFirstChild("VSBase");

        if (lockObject != null)
        {
            if (slot >= FApp.PlayerData.NumCardSlotsUnlocked && slot != 5)
            {
                lockObject.SetActive(true);
            }
            else
            {
                lockObject.SetActive(false);
            }
        }

        if (flagObject != null)
        {
            if (setToEmpty)
            {
                flagObject.SetActive(true);
            }
            else
            {
                flagObject.SetActive(false);
            }
        }

        if (selectedObject != null)
        {
            if (SelectedHumanSlot == slot)
            {
                selectedObject.SetActive(true);
            }
            else
            {
                selectedObject.SetActive(false);
            }
        }

        bool setBaseActive = false;

        if (bone != null)
        {
            Transform child = null;
            if (bone.transform.childCount > 0)
            {
                child = bone.transform.GetChild(0);
            }

            if (FUtil.Valid(tree))
            {
                bool destroy = false;
                if (child == null)
                {
                    destroy = true;
                }
                else if (!child.gameObject.name.Contains(tree))
                {
                    child.parent = null;
                    GameObject.Destroy(child.gameObject);
                    destroy = true;
                }

                if (destroy)
                {
                    FGOTreeInstance goTree = FGOTreeManager.Build(tree, null);
                    if (goTree != null)
                    {
                        goTree.Base.SetLayerRecursive(cPreGameLayer);
                        goTree.Base.transform.parent = bone.transform;
                        goTree.Base.transform.localPosition = Vector3.zero;
                        goTree.Base.transform.localEulerAngles = goTree.HeroPickerRotation;
                        goTree.Base.transform.localScale = goTree.HeroPickerScale;

                        goTree.Base.SetActive(true);
                    }
                }
            }
            else
            {
                if (child != null)
                {
                    child.parent = null;
                    GameObject.Destroy(child.gameObject);
                    setBaseActive = true;
                }
                else
                {
                    setBaseActive = true;
                }
            }
        }

        if (setBaseActive && baseObject != null)
        {
            baseObject.SetActive(true);
        }
        else
        {
            baseObject.SetActive(false);
        }
    }

    /// <summary>
    /// Finds the human slot under the touch by casting a ray from the pre-game camera against each
    /// slot's collider, up to 1000 units. The first hit in list order wins. A hit on the ambassador
    /// slot toggles the ambassador, a locked slot plays a fail sound, and an unlocked slot opens
    /// its card on the deck page.
    /// </summary>
    protected void HandleHumanHeroPress(FUICollider button, FTouch touch)
    {
        if (mCamera == null || mTerrain == null)
        {
            return;
        }

        Vector3 screenPoint = Futile.ConvertTouchToScreenPos(touch);
        Ray ray = mCamera.ScreenPointToRay(screenPoint);

        int colliderIndex = -1;
        for (int i = 0; i < mHumanCards.Count; ++i)
        {
            if (mHumanCards[i].Base == null || mHumanCards[i].Base.GetComponent<Collider>() == null)
            {
                continue;
            }

            RaycastHit hit;
            bool success = mHumanCards[i].Base.GetComponent<Collider>().Raycast(ray, out hit, 1000);
            if (success)
            {
                colliderIndex = i;
                break;
            }
        }

        if (colliderIndex >= 0)
        {
            // If the current tutorial step targets a slot, any slot hit counts as completing it
            // and advances the story.
            if (mIsShowingTutorial && LevelToStart != null && mCurrentTutorialPosition < LevelToStart.HeroPickerTutorialStoryEvents.Count)
            {
                PickerTutorialStoryEvent pEvent = LevelToStart.HeroPickerTutorialStoryEvents[mCurrentTutorialPosition] as PickerTutorialStoryEvent;
                if (pEvent != null && pEvent.mSlot >= 0)
                {
                    FApp.HUD.PageStoryPopup.AdvanceStory();
                }
            }

            if (colliderIndex == 5)
            {
                AmbassadorSlotSelected();
            }
            else if (colliderIndex >= FApp.PlayerData.NumCardSlotsUnlocked)
            {
                FApp.SoundManager.PlaySoundSet("UIFail");
            }
            else
            {
                FCard card;
                if (HumanPlayer.EquippedCards.TryGetValue(colliderIndex, out card))
                {
                    FApp.HUD.PageDeck.SetupHeroPanel(card, FPlayer.Types.Human);
                }
            }

            // Refresh the border when selecting a new card.
            if (SelectedHumanSlot != colliderIndex && colliderIndex < FApp.PlayerData.NumCardSlotsUnlocked)
            {
                int oldIndex = SelectedHumanSlot;
                SelectedHumanSlot = colliderIndex;

                if (oldIndex >= 0)
                {
                    RefreshHumanSlot(mTerrain, oldIndex);
                }

                RefreshHumanSlot(mTerrain, SelectedHumanSlot);
            }
            
            FApp.HUD.PageDeck.RefreshDeck();
        }
    }

    /// <summary>
    /// Resolves the opponent slot under the touch with the same raycast as the human handler. A
    /// slot with a card opens its info panel, or closes it if that card's panel is already open. A
    /// miss or an empty slot closes the panel.
    /// </summary>
    protected void HandleOpponentHeroPress(FUICollider button, FTouch touch)
    {
        if (mCamera == null || mTerrain == null || AIPlayer == null)
        {
            return;
        }

        Vector3 screenPoint = Futile.ConvertTouchToScreenPos(touch);
        Ray ray = mCamera.ScreenPointToRay(screenPoint);

        int colliderIndex = -1;
        for (int i = 0; i < mOpponentCards.Count; ++i)
        {
            if (mOpponentCards[i].Base == null || mOpponentCards[i].Base.GetComponent<Collider>() == null)
            {
                continue;
            }

            RaycastHit hit;
            bool success = mOpponentCards[i].Base.GetComponent<Collider>().Raycast(ray, out hit, 1000);
            if (success)
            {
                colliderIndex = i;
                break;
            }
        }

        if (colliderIndex >= 0)
        {
            FCard card = null;
            AIPlayer.EquippedCards.TryGetValue(colliderIndex, out card);
            if (card != null)
            {
                FApp.SoundManager.PlaySoundSet("UI_Card_Pickup");
                OpenOpponentHeroPanel(card);
            }
            else
            {
                CleanupHeroPanel();
            }
        }
        else
        {
            CleanupHeroPanel();
        }
    }

    /// <summary>
    /// Leaves the pre-game flow. It drops the game page, destroys any world and shows the meta map
    /// if it isn't already up. There it focuses this level, or the MapTempFVP level when none is
    /// set, and then cancels the server game.
    /// </summary>
    protected void BackOut()
    {
        FApp.HUD.RemovePage(FApp.HUD.PageGame);

        if (FApp.World != null)
        {
            FApp.DestroyWorld();
        }

        if (!FApp.HUD.PageMetaMap.On)
        {
            FApp.HUD.PushPage(FApp.HUD.PageMetaMap);

            if (LevelToStart != null)
            {
                FApp.HUD.PageMetaMap.FocusOnLevel(LevelToStart, false, false, 0.45f, true, false);
            }
            else
            {
                FCampaignLevel level = FApp.CampaignManager.GetLevel("MapTempFVP");
                if (level != null)
                {
                    FApp.HUD.PageMetaMap.FocusOnLevel(level, false, false, 0.45f, true, false);
                }
            }
        }

        FServer.Game.CancelGame();
    }

    /// <summary>
    /// BackOut runs before the dialog transitions out, so the meta map is already in place
    /// underneath as this page leaves.
    /// </summary>
    protected void HandleBackButton(FUIButton button, FTouch touch)
    {
        BackOut();

        FApp.SoundManager.PlaySoundSet("UIButton");
        TransitionOut(mDialog);
    }

    /// <summary>
    /// Checks the human's selection before starting. Each required card that exists must be
    /// equipped, or an OK dialog explains which one is missing and play stops. An empty or partly
    /// filled lineup asks for confirmation; a full one starts at once. With no human player it
    /// starts without checks.
    /// </summary>
    protected void HandlePlayButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        if (HumanPlayer != null)
        {
            if (LevelToStart != null && LevelToStart.RequiredHumanCards.Count > 0)
            {
                FCard card = null;
                foreach (string cardName in LevelToStart.RequiredHumanCards)
                {
                    card = FApp.CardManager.GetCard(cardName);
                    if (card != null)
                    {
                        if (!HumanPlayer.IsCardEquipped(card))
                        {
                            FApp.HUD.OpenOkDialog(FLoc.GetString("HeroPicker.RequiredCardNotSelected.Title"),
                                FLoc.Format("HeroPicker.RequiredCardNotSelected.Body", card.VisibleName));
                            return;
                        }
                    }
                }
            }

            if (HumanPlayer.GetNumValidEquippedCards() <= 0)
            {
                FApp.HUD.OpenYesNoDialog(FLoc.GetString("HeroPicker.NoHeroesSelected.Title"),
                    FLoc.GetString("HeroPicker.NoHeroesSelected.Body"),
                    FLoc.GetString("YesButton"),
                    () => { ContinuePlayButtonStuff(); },
                    FLoc.GetString("NoButton"));
            }
            else if (HumanPlayer.GetNumValidEquippedCards() < FApp.PlayerData.NumCardSlotsUnlocked)
            {
                FApp.HUD.OpenYesNoDialog(FLoc.GetString("HeroPicker.HeroesNotFull.Title"),
                    FLoc.GetString("HeroPicker.HeroesNotFull.Body"),
                    FLoc.GetString("YesButton"),
                    () => { ContinuePlayButtonStuff(); },
                    FLoc.GetString("NoButton"));

            }
            else
            {
                ContinuePlayButtonStuff();
            }
        }
        else
        {
            ContinuePlayButtonStuff();
        }
    }

    protected void HandleScoutButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        FApp.HUD.OpenOkDialog(FLoc.GetString("ScoutButton"), FLoc.GetString("ScoutMap.Body"));       
    }

    /// <summary>
    /// Commits the human's civ, equipped cards and ambassador to the human params, then starts the
    /// level. It requires HumanPlayer and FApp.GameParams to be set.
    /// </summary>
    protected void ContinuePlayButtonStuff(bool checkForCollection = true)
    {
        FApp.PlayerData.LastCivPlayed = HumanPlayer.Civ.Name;

        FPlayerParams pp = FApp.GameParams.GetHumanParams();
        if (pp != null)
        {
            pp.CivName = HumanPlayer.Civ.Name;
            pp.SetEquippedCards(HumanPlayer.EquippedCards);
            if (mAmbassadorCard != null)
            {

                pp.EquippedAmbassador = mAmbassadorCard.CardName;
                pp.AmbassadorCardXP = mAmbassadorCard.XP;
            }
        }

        // The map subtype is read before DestroyWorld because destroying the world changes it, and
        // StartLevel needs the subtype of the level shown here.
        FWorld.MapSubtype mapType = FWorld.MapSubtype.None;
        if (FApp.World != null)
        {
            mapType = FApp.World.MapType;
        }

        // now switch to the game  // this changes mapsubtype
        FApp.DestroyWorld();
        
        // LevelStarted records whether the start succeeded, which decides whether
        // HandleRemovedFromStage pops the game page.
        LevelStarted = FApp.StartLevel(LevelToStart, mapType, FApp.GameParams);
    }

    /// <summary>
    /// Closes the dialog and resumes the world that UpdateDialogData paused.
    /// </summary>
    public void StartLevel()
    {
        TransitionOut(mDialog);

        if (FApp.World != null)
        {
            FApp.World.ResumeGame();
        }
    }

    public FCiv GetHumanCiv()
    {
        if (HumanPlayer != null)
        {
            return HumanPlayer.Civ;
        }

        return null;
    }

    protected void UpdateGold()
    {
    }
    
    /// <summary>
    /// Updates the gem counter to the player's current gems over 0.2 seconds.
    /// </summary>
    protected void UpdateGems()
    {
        if (mResources.GemsText != null)
        {
            mResources.GemsText.SetNumber(FApp.PlayerData.Gems, 0.2f);
        }
    }

    /// <summary>
    /// Clears human slots 0 through Count-1 by equipping null into each, then refreshes the page
    /// and the deck page when it is showing. Returns true on every call.
    /// </summary>
    public bool UnequipAllCards()
    {
        int totalEquippedCards = HumanPlayer.EquippedCards.Count;
        for (int i = 0; i < totalEquippedCards; ++i)
        {
            HumanPlayer.EquipCard(null, i);
        }

        UpdateDialogData();

        if( FApp.HUD.PageDeck.On )
            FApp.HUD.PageDeck.RefreshDeck();

        return true;
    }

    /// <summary>
    /// Tapping the ambassador slot toggles it: an existing ambassador is removed, otherwise the
    /// ambassador picker page opens to choose one.
    /// </summary>
    public void AmbassadorSlotSelected()
    {
        if (mAmbassadorCard != null)
        {
            mAmbassadorCard = null;
            EnableHumanCards(HumanPlayer);
        }
        else
        {
            FApp.HUD.PushPage(FApp.HUD.PagePickAmbassador);
        }
    }

    /// <summary>
    /// Tapping the card whose panel is already open closes it instead of reopening it.
    /// </summary>
    protected void OpenOpponentHeroPanel(FCard card)
    {
        if (mHeroInfoPanel != null && mHeroInfoPanel.Card == card)
        {
            CleanupHeroPanel();
            return;
        }

        if (mHeroInfoPanel == null)
        {
            mHeroInfoPanel = new FHeroInfoPanel("HeroInfoPanel");
        }

        // The panel's right edge is placed half the viewport width, less 20, left of screen
        // center. With VPWidth about 675 that is an offset of about -318.
        float rightEdge = UnitViewPort.x * Futile.Screen.Width * 0.5f;
        mHeroInfoPanel.AddSimpleConstraintX(FHeroInfoPanel.cInfoPanelSize.x, null, FNode.Sides.Right, FNode.Sides.Center, -rightEdge + 20, FNode.ScaleControls.Absolute);
        mHeroInfoPanel.AddSimpleConstraintY(FHeroInfoPanel.cInfoPanelSize.y, null, FNode.Sides.Top, FNode.Sides.Top, -10, FNode.ScaleControls.Absolute);
        mDialog.AddChild(mHeroInfoPanel);

        mHeroInfoPanel.Refresh(card, AIPlayer, false);

        ResizeChildren();
    }

    protected void HandleCleanupPress(FUICollider collider, FTouch touch)
    {
        CleanupHeroPanel();
    }

    /// <summary>
    /// The slide-out sound plays only when a panel was actually open; the field is cleared
    /// afterwards so the next open creates a fresh panel.
    /// </summary>
    protected void CleanupHeroPanel()
    {
        if (mHeroInfoPanel != null)
        {
            FApp.SoundManager.PlaySoundSet("UI_VO_Slide_Out");
        }

        FNode.Cleanup(mHeroInfoPanel);
        mHeroInfoPanel = null;
    }

    /// <summary>
    /// Android back behaves like the Back button without its click sound, and reports the key as
    /// handled.
    /// </summary>
    public override bool HandleAndroidBackButton()
    {
        BackOut();
        TransitionOut(mDialog);

        return true;
    }
    
    /// <summary>
    /// Starts the hero picker tutorial at step 0. After a 1 second delay it shows the level's
    /// events in the story popup and listens for each advance. Meanwhile it sets the first tap
    /// hint: a negative slot means tap a named card on the deck page, otherwise the hint pulses
    /// over that human slot. A tutorial already running is finished instead of restarted.
    /// </summary>
    public void StartTutorial()
    {
        mCurrentTutorialPosition = 0;
        if (LevelToStart != null && mCurrentTutorialPosition < LevelToStart.HeroPickerTutorialStoryEvents.Count)
        {
            PickerTutorialStoryEvent pEvent = null;
            
            if (mIsShowingTutorial)
            {
                Debug.LogError("Starting new tutorial when one is already running!");
                FinishTutorial();
            }
            else
            {
                List<FStoryEvent> storyEvents = new List<FStoryEvent>();
                foreach (PickerTutorialStoryEvent evt in LevelToStart.HeroPickerTutorialStoryEvents)
                {
                    storyEvents.Add(evt);
                }

                // The popup is deferred through a delay sequence so the deck page has time to come
                // up before the story covers it.
                FNodeActionCallMethod act = new FNodeActionCallMethod(() => {

                    FApp.HUD.PageStoryPopup.ShowStoryEvent(storyEvents);
                    FApp.HUD.PushPage(FApp.HUD.PageStoryPopup);
                    
                    FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleTutorialAdvanced;
                    FApp.HUD.PageStoryPopup.StoryAdvanced += HandleTutorialAdvanced;

                });
                
                // delay 1 second to let the deck page go up
                FNodeActionSequence seq = new FNodeActionSequence();
                seq.AddAction(new FNodeActionDelay(1.0f));
                seq.AddAction(act);
                AddAction(seq);

                if (LevelToStart.HeroPickerTutorialStoryEvents[mCurrentTutorialPosition] is PickerTutorialStoryEvent)
                {
                    pEvent = LevelToStart.HeroPickerTutorialStoryEvents[mCurrentTutorialPosition] as PickerTutorialStoryEvent;
                }
                
                if(pEvent == null)
                {
                    Debug.LogError("invalid tutorial event!");
                    FinishTutorial();
                    return;
                }

                mIsShowingTutorial = true;
                mShowTapTimer = 1.0f;
                if(pEvent.mSlot < 0)
                {
                    mTapCard = FApp.CardManager.GetCard(pEvent.mCardName);
                    mDoSlotTap = false;
                }
                else if(pEvent.mSlot < mHumanCards.Count)
                {
                    GameObject selectedObject = mHumanCards[pEvent.mSlot].Base.FindFirstChild("VSBaseSelect");
                    Vector3 screenPos = mCamera.WorldToScreenPoint(selectedObject.transform.position);
                    // Converts the camera's pixel position to Futile coordinates. It subtracts the
                    // screen origin offset in pixels, then divides by the display scale using its
                    // inverse.
                    mSlotTapPosition.x = (screenPos.x - Futile.Screen.OriginX * Futile.Screen.PixelWidth) * Futile.DisplayScaleInverse;
                    mSlotTapPosition.y = (screenPos.y - Futile.Screen.OriginY * Futile.Screen.PixelHeight) * Futile.DisplayScaleInverse;
                    mDoSlotTap = true;
                    mTapCard = null;
                }
                else
                {
                    Debug.LogError("invalid tutorial event!");
                    FinishTutorial();
                }
            }
        }
        else
        {
            FinishTutorial();
        }
    }

    /// <summary>
    /// Resets the step counter, stops the tap hints and unsubscribes from story advances.
    /// </summary>
    public void FinishTutorial()
    {
        mCurrentTutorialPosition = -1;
        mIsShowingTutorial = false;
        FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleTutorialAdvanced;        
    }

    /// <summary>
    /// Called by the story popup each time it advances. It moves to the next event and retargets
    /// the tap hint the same way StartTutorial does. Past the last event, or on an unusable event,
    /// it stops the hints and unsubscribes.
    /// </summary>
    protected void HandleTutorialAdvanced(FStoryEvent storyEvent)
    {
        mCurrentTutorialPosition++;
        if (LevelToStart != null && mCurrentTutorialPosition < LevelToStart.HeroPickerTutorialStoryEvents.Count)
        {
            PickerTutorialStoryEvent pEvent = null;
            if (LevelToStart.HeroPickerTutorialStoryEvents[mCurrentTutorialPosition] is PickerTutorialStoryEvent)
            {
                pEvent = LevelToStart.HeroPickerTutorialStoryEvents[mCurrentTutorialPosition] as PickerTutorialStoryEvent;
            }

            if (pEvent == null)
            {
                Debug.LogError("invalid tutorial event!");
                FinishTutorial();
                return;
            }

            mIsShowingTutorial = true;
            mShowTapTimer = 1.0f;
            if (pEvent.mSlot < 0)
            {
                mTapCard = FApp.CardManager.GetCard(pEvent.mCardName);
                mDoSlotTap = false;
            }
            else if (pEvent.mSlot < mHumanCards.Count)
            {
                GameObject selectedObject = mHumanCards[pEvent.mSlot].Base.FindFirstChild("VSBaseSelect");
                Vector3 screenPos = mCamera.WorldToScreenPoint(selectedObject.transform.position);
                mSlotTapPosition.x = (screenPos.x - Futile.Screen.OriginX * Futile.Screen.PixelWidth) * Futile.DisplayScaleInverse;
                mSlotTapPosition.y = (screenPos.y - Futile.Screen.OriginY * Futile.Screen.PixelHeight) * Futile.DisplayScaleInverse;
                mDoSlotTap = true;
                mTapCard = null;
            }
            else
            {
                Debug.LogError("invalid tutorial event!");
                mIsShowingTutorial = false;
                FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleTutorialAdvanced;
            }
        }
        else
        {
            mIsShowingTutorial = false;
            FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleTutorialAdvanced;
        }
    }

    /// <summary>
    /// Along with the base darkening, halves the intensity of the scene light named
    /// zzzzLightFutile, found once and cached. The mWasDarkened flag makes this happen once until
    /// UnDarken.
    /// </summary>
    public override void Darken()
    {
        base.Darken();

        if(mFutileLight == null)
        {
            mFutileLight = GameObject.Find("zzzzLightFutile");      
        }

        if (mFutileLight != null && !mWasDarkened)
        {
            mFutileLight.GetComponent<Light>().intensity *= 0.5f;
            mWasDarkened = true;
        }
    }

    /// <summary>
    /// Doubles the light back only if Darken halved it, so UnDarken without an earlier Darken
    /// leaves the intensity unchanged.
    /// </summary>
    public override void UnDarken(bool force = false)
    {
        base.UnDarken(force);

        if (mFutileLight == null)
        {
            mFutileLight = GameObject.Find("zzzzLightFutile");
        }

        if (mFutileLight != null && mWasDarkened)
        {
            mFutileLight.GetComponent<Light>().intensity *= 2.0f;
            mWasDarkened = false;
        }
    }
}
