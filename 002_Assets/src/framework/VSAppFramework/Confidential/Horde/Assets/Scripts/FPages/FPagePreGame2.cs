/*
 * Runs the pre-match hero picker: it builds a screen-centred dialog with the player's card
 * collection on the left, the human and AI equipped-card panels, a play button and a back button.
 * When the page is added to the stage, it reads the current campaign level from the world and
 * loads that level's map XML. From it, InitializePlayers creates the human and AI players, giving
 * the AI cards, a strategy and building research taken from the selected opponent, the map or
 * random rolls. Tapping a collection card equips it into the first empty unlocked slot, and
 * tapping an equipped card removes it. Each change rebuilds the human list and the collection
 * through EnableHumanCards and RefreshDeck, and RefreshDeck also switches the play button on or
 * off. Play and back push the loading page and finish their work in its load-complete callback,
 * either starting the level or returning to the meta map; a first-win tutorial story can force the
 * player to pick one named card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using UnityEngine;
using Valleza.Server;
using Valleza.Server.Data;

// This page handles selection of heroes (cards) before starting a match
public class FPagePreGame2 : FUIPage
{
    /// <summary>
    /// Root node for every panel of the page. Layout centres it on the screen with best-fit
    /// scaling, and it is the node passed to TransitionIn and TransitionOut.
    /// </summary>
    protected FNode mDialog;
    /// <summary>
    /// Screen position of the collection slot the tutorial points at. FindTapPosition fills it from
    /// the slot's screen matrix translation.
    /// </summary>
    protected Vector2 mSlotTapPosition = new Vector2(0f, 0f);

	/// <summary>
	/// Frame around the play button. EnablePlayButton and DisablePlayButton swap its image between
	/// the on and off frames.
	/// </summary>
	protected FSprite mPlayButtonFrame;
    protected FUIButton mBackButton;
	protected FUIButton mPlayButton;
	/// <summary>
	/// Ambassador chosen for this match. HandleAddedToStage sets it to null on every visit, and
	/// ContinuePlayButtonStuff copies its card name and XP into the human params only when it is
	/// non-null.
	/// </summary>
	protected FAvailableAmbassador mAmbassadorCard = null;
    protected FSlicedSprite mInstructionsBG;
    protected FLabel mInstructionsText;
    /// <summary>
    /// Effect node attached to the play button while the button is enabled. EnablePlayButton treats
    /// its non-null state as "already enabled". DisablePlayButton and HandleRemovedFromStage
    /// destroy it and set it back to null.
    /// </summary>
    protected FNode mPlayButtonFX;
	
	protected FLabel		mPageTitle;
	protected FSlicedSprite	mDeckBG;
	protected FUIScrollList	mDeckList;

    /// <summary>
    /// Full-screen collider placed under the hero info panel while the panel is open, so a release
    /// anywhere outside the panel closes it.
    /// </summary>
    protected FUICollider mHeroPanelCollider;
    /// <summary>
    /// Parent of the hero info panel. PositionHeroInfoPanel moves only this node vertically to line
    /// the panel up with the tapped card.
    /// </summary>
    protected FNode mHeroInfoPanelNode;
    protected FHeroInfoPanel mHeroInfoPanel;
    
    /// <summary>
    /// Tutorial state. mIsShowingTutorial enables the per-frame flashing in HandleUpdate,
    /// mShowTapTimer counts down to the next flash, mTapCard is the card the tutorial requires, and
    /// mTapCardSlot is that card's panel in the collection list.
    /// </summary>
    protected bool mIsShowingTutorial = false;
    protected float mShowTapTimer = 0f;
    protected FCard mTapCard = null;
    protected FCardSlotPanel mTapCardSlot = null;
    protected bool mDoSlotTap = false;

    /// <summary>
    /// Seconds between flashes of the tutorial card slot. Each tutorial step starts the timer at 1,
    /// so the first flash comes after about one second and later ones every three seconds.
    /// </summary>
    protected static float cTimeBetweenTaps = 3f;

    /// <summary>
    /// Age badge buttons, one per card slot, created on first use and kept across visits. Index i
    /// holds the badge for 1-based slot i + 1, and the badge's Data field stores that 1-based
    /// number.
    /// </summary>
    protected List<FUIButton> mPlayerSlotAges = new List<FUIButton>();
    protected List<FUIButton> mAISlotAges = new List<FUIButton>();

	/// <summary>
	/// Scale applied to card panels in the human and AI equipped-card lists. FillOutCardList scales
	/// the level label by its inverse so the level text keeps its full size.
	/// </summary>
	protected static float	cItemScale = 0.6f;
	protected static float	cPanelSpacing = 12f;
	/// <summary>
	/// Equipped-list scroll area: one scaled card wide plus 20, and tall enough for six scaled
	/// cards each with 12 spacing plus 10. For a display size of 200 by 300 this gives 140 wide and
	/// (180 + 12) * 6 + 10 = 1162 tall.
	/// </summary>
	protected static Vector2 cScrollSize = new Vector2(FCardDisplay.cDisplaySize.x * cItemScale + 20f, (FCardDisplay.cDisplaySize.y * cItemScale + cPanelSpacing) * 6f + 10f);
	/// <summary>
	/// Panel backgrounds are 10 larger than the scroll area on each axis.
	/// </summary>
	protected static Vector2 cPanelSize = new Vector2(cScrollSize.x + 10f, cScrollSize.y + 10f);

    /// <summary>
    /// Width and height shared by the play button and its frame, so the frame lines up with the
    /// button.
    /// </summary>
    protected static float cPlayButtonSize = 192f;

    /// <summary>
    /// Unscaled size of an age badge. EnableOpponentCards and EnableHumanCards show the badges at
    /// half scale.
    /// </summary>
    protected static float cAgeSize = 72f;

    protected bool mWasDarkened = false;

    /// <summary>
    /// The collection list lays cards out in this many columns, with full-size cards.
    /// </summary>
    protected static int cNumColumns = 2;
    protected static float cDeckSpacing = 15f; // spacing in between cards

    // Deck constants used by the left hand side user decks
    protected static Vector2 cDeckBGSize = new Vector2((FCardDisplay.cDisplaySize.x + cDeckSpacing) * cNumColumns + 40f, Futile.Screen.Height + 40f);	// size of entire background so cards aren't up against it
    /// <summary>
    /// The scrollable collection area is two slots wide and 200 shorter than the screen, leaving
    /// room for the label above it and the space below it.
    /// </summary>
    protected static Vector2 cDeckListSize = new Vector2((FCardDisplay.cDisplaySize.x + cDeckSpacing) * cNumColumns, Futile.Screen.Height - 200f); // scrollable size of user deck list
    /// <summary>
    /// Cell size LayoutColumns uses for the collection list: a full card plus 15 on each axis.
    /// </summary>
    protected static Vector2 cSlotSize = new Vector2(FCardDisplay.cDisplaySize.x + cDeckSpacing, FCardDisplay.cDisplaySize.y + cDeckSpacing); // area that each card uses

    public static Vector2 NodeSize = new Vector2(500, 60f);

    // Hitpoint Bar
    protected static Vector2 cHitpointBarSize = new Vector2(210f, 30f);
    public static Vector2 cResourceBGSize = new Vector2(170f, 36f);

	
	/// <summary>
	/// Containers for each side's equipped-card panel, built by InitHumanCards and
	/// InitOpponentCards. The hero info panel is anchored beside whichever of them matches the
	/// card's owner.
	/// </summary>
	protected FNode 		mPlayerCardNode;
	protected FNode 		mAICardNode;
	protected FSlicedSprite	mPlayerCardBG;
	protected FSlicedSprite	mAICardBG;
	protected FSlicedSprite	mPlayerCardTitleBG;
	protected FSlicedSprite	mAICardTitleBG;
	protected FSlicedSprite	mPlayerCardTotalBG;
	protected FSlicedSprite	mAICardTotalBG;
	protected FSprite		mPlayerManaBG;
	protected FSprite		mAIManaBG;

	protected FLabel		mPlayerCardTitle;
	protected FLabel		mAICardTitle;
	protected FLabel		mPlayerCardTotal;
	protected FLabel		mAICardTotal;

	/// <summary>
	/// Single-column lists of equipped-card panels, refilled by FillOutCardList every time
	/// EnableHumanCards or EnableOpponentCards runs.
	/// </summary>
	protected FUIScrollList	mPlayerCards;
	protected FUIScrollList	mAICards;

	protected FUIVisualText mPlayCost;

	/// <summary>
	/// Count of valid equipped cards seen by the last RefreshDeck. The play button is re-evaluated
	/// only when the count changes, so a first refresh with zero cards leaves the button in the off
	/// state it was created with.
	/// </summary>
	protected int mNumEquippedCards = 0;


	/// <summary>
	/// Gray wrapped label placed directly above the collection list, showing the collection
	/// instructions text.
	/// </summary>
	protected FLabel		mTempBuyMoreHeroes;
	
    /// <summary>
    /// Dialog and fade transitions take 0.35 seconds in and 0.15 seconds out.
    /// </summary>
    public FPagePreGame2(string name) : base(name) 
    {
        // Settings for the Transition
        TransitionDialogInTime = 0.35f;
		TransitionDialogOutTime = 0.15f;
        TransitionFadeInTime = 0.35f;
        TransitionFadeOutTime = 0.15f;
    }

    /// <summary>
    /// First AI player created by AddPlayer. InitializePlayers clears it before each parse.
    /// </summary>
    protected FPlayer AIPlayer { get; set; }
    /// <summary>
    /// First human player created by AddPlayer. It is public because code in this class also
    /// reaches it through FApp.HUD.PagePreGame.HumanPlayer.
    /// </summary>
    public FPlayer HumanPlayer { get; set; }
    /// <summary>
    /// Copied from FApp.World.CampaignLevel in HandleAddedToStage. When the world is null, the
    /// previous value is kept.
    /// </summary>
    public FCampaignLevel LevelToStart { get; protected set; } // The level we are about to start

    public override void Initialize()
    {
        // The base setup runs first. Then the page sets a fade transition, leaves lower pages
        // undarkened and builds its layout immediately.
        base.Initialize();

        DarkenLowerPages = false;
        TransitionStyle = FUIPage.TransitionStyles.Fade;
        TransitionInPosition = new Vector2(0f, 0f);
        TransitionOutPosition = new Vector2(400f, 0f);

		Layout(FNode.LayoutStyles.BestFit);
    }

    /// <summary>
    /// Each control is created only on the first call. Later calls re-apply its constraints and add
    /// it to mDialog again, so this method can run on every layout pass.
    /// </summary>
    public override void Layout(FNode.LayoutStyles style)
	{
        base.Layout(style);

        Vector2 screen = new Vector2(Futile.Screen.Width, Futile.Screen.Height);
        
        if (mDialog == null)
		{
            mDialog = new FNode("PreGameNode");
		}

        // mDialog fills the screen and is centred on both axes, with content-only best-fit
        // scaling.
        mDialog.AddSimpleConstraintX(screen.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f, FNode.ScaleControls.ContentOnlyBestFit);
        mDialog.AddSimpleConstraintY(screen.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.ContentOnlyBestFit);		
		AddChild(mDialog);

		if (mPageTitle == null) 
		{	
            mPageTitle = new FLabel(FHUD.DefaultTitleFontStyle, FLoc.GetString("HeroPicker.Title"), 48);
		}
		// The title is shifted right by half the collection background's width, so it centres over
		// the area to the right of the collection panel.
		mPageTitle.AddSimpleConstraintX(600, null, FNode.Sides.CenterX, FNode.Sides.CenterX, cDeckBGSize.x * 0.5f, FNode.ScaleControls.ContentOnlyBestFit);
		mPageTitle.AddSimpleConstraintY(72, null, FNode.Sides.Top, FNode.Sides.Top, 0f, FNode.ScaleControls.ContentOnlyBestFit);
		mDialog.AddChild(mPageTitle);
		
        // One shared offset for both frame and button, so the two stay aligned at the bottom-right
        // corner.
        float offsetX = 2f;

        // Play Button
        if (mPlayButtonFrame == null)
        {
            mPlayButtonFrame = new FSprite("PlayButtonFrame", "PlayButtonOffFrame.png");

        }
        mPlayButtonFrame.AddSimpleConstraintX(cPlayButtonSize, null, FNode.Sides.Right, FNode.Sides.Right, offsetX, FNode.ScaleControls.ContentOnlyBestFit);
        mPlayButtonFrame.AddSimpleConstraintY(cPlayButtonSize, null, FNode.Sides.Bottom, FNode.Sides.Bottom, -offsetX, FNode.ScaleControls.ContentOnlyBestFit);
        mDialog.AddChild(mPlayButtonFrame);
        
        if (mPlayButton == null)
        {
            mPlayButton = new FUIButton("PlayButton");
            mPlayButton.SetBackground("PlayButtonOff.png", false);
            // Removing the handler before adding it keeps a single subscription however many times
            // this runs.
            mPlayButton.HandleRelease -= HandlePlayButton;
            mPlayButton.HandleRelease += HandlePlayButton;
            mPlayButton.ScalePressed = 0.98f;
        }
        mPlayButton.AddSimpleConstraintX(cPlayButtonSize, null, FNode.Sides.Right, FNode.Sides.Right, offsetX);
        mPlayButton.AddSimpleConstraintY(cPlayButtonSize, null, FNode.Sides.Bottom, FNode.Sides.Bottom, -offsetX);
        mDialog.AddChild(mPlayButton);

        // Background of the Player Deck on the Left
        if (mDeckBG == null)
        {
            mDeckBG = new FSlicedSprite("DeckBG", "VectorBox06.png");
        }
        // The background starts 20 to the left of the dialog's left edge and is 40 taller than the
        // screen, so its edges sit outside the visible area.
        mDeckBG.AddSimpleConstraintX(cDeckBGSize.x, null, FNode.Sides.Left, FNode.Sides.Left, -20f);
        mDeckBG.AddSimpleConstraintY(cDeckBGSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.ContentOnlyBestFit);
        mDialog.AddChild(mDeckBG);

        // List showing the player's cards
        if (mDeckList == null)
        {
            mDeckList = new FUIScrollList("DeckCardList");
            mDeckList.Initialize(cDeckListSize, FCardDisplay.cDisplaySize);
        }
        // The list sits 15 in from the background's right edge and 125 up from its bottom edge.
        mDeckList.AddSimpleConstraintX(cDeckListSize.x, mDeckBG, FNode.Sides.Right, FNode.Sides.Right, -15f);
        mDeckList.AddSimpleConstraintY(cDeckListSize.y, mDeckBG, FNode.Sides.Bottom, FNode.Sides.Bottom, 125f, FNode.ScaleControls.ContentOnlyBestFit);
        mDialog.AddChild(mDeckList);
		mDeckList.ClipToExtents = true;
		mDeckList.CanScrollX = false;
        mDeckList.CanScrollY = true;
        // After the list is laid out it is scrolled to its minimum position, so the first cards
        // are visible.
        mDeckList.LayoutVertical(cDeckListSize, FCardDisplay.cDisplaySize);
		mDeckList.SetScrollPosition(new Vector2(mDeckList.MinScrollX, mDeckList.MinScrollY));
		
		if (mTempBuyMoreHeroes == null)
		{
			mTempBuyMoreHeroes = new FLabel("buyMoreHeroes", FHUD.DefaultFontStyle, FLoc.GetString("HeroPicker.Instructions.DeckList"), 24);
		}
        mTempBuyMoreHeroes.Color = Color.gray;
        mTempBuyMoreHeroes.ClipAndWrap(true);
		mTempBuyMoreHeroes.AddSimpleConstraintX(cDeckListSize.x, mDeckList, FNode.Sides.Left, FNode.Sides.Left);
		// The label's bottom is pinned to the list's top, so the label sits directly above the
		// list.
		mTempBuyMoreHeroes.AddSimpleConstraintY(100, mDeckList, FNode.Sides.Bottom, FNode.Sides.Top);
        mDialog.AddChild(mTempBuyMoreHeroes);
		
        // Back Button
        if (mBackButton == null)
        {
            mBackButton = new FUIButton("BackButton");
            mBackButton.SetBackground(FHUD.DefaultButtonBGImage, false);
            mBackButton.SetForeground("UIHome.png", 0.6f);
            mBackButton.HandleRelease -= HandleBackButton;
            mBackButton.HandleRelease += HandleBackButton;
        }
        mBackButton.AddSimpleConstraintX(FHUD.DefaultButtonHeight, null, FNode.Sides.Left, FNode.Sides.Left, 20f);
        mBackButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, null, FNode.Sides.Top, FNode.Sides.Top, -10f);
        mDialog.AddChild(mBackButton);
		
		// The instructions panel is built only on non-phone screens. On phones mInstructionsText
		// stays null, which HandleAddedToStage checks before writing the level name.
		if (!FHUD.isPhone())		// don't display on tiny screens
		{
			if (mInstructionsBG == null)
			{
    			mInstructionsBG = new FSlicedSprite("BGTrans.png");
                mInstructionsBG.Alpha = 1f;
			}
			mInstructionsBG.AddSimpleConstraintX(420f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 75f);
			mInstructionsBG.AddSimpleConstraintY(170f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 15f, FNode.ScaleControls.ContentOnlyBestFit);
			mDialog.AddChild(mInstructionsBG);

			if (mInstructionsText == null)
			{
				mInstructionsText = new FLabel(FHUD.DefaultStrokeFontStyle, FLoc.GetString("HeroPicker.Instructions.Main"), 24f);
                mInstructionsText.ClipAndWrap(true);
			}
            mInstructionsText.Alpha = 1f;
            mInstructionsText.AddSimpleConstraintX(400f, mInstructionsBG, FNode.Sides.CenterX, FNode.Sides.CenterX);
			mInstructionsText.AddSimpleConstraintY(150f, mInstructionsBG, FNode.Sides.CenterY, FNode.Sides.CenterY);
			mDialog.AddChild(mInstructionsText);
		}
        // The override below keeps the collection list's scroll position across this resize.
        ResizeChildren();
    }

    public override void HandleAddedToStage()
    {
		// The deck page is closed before the base class runs its stage-entry logic.
		if (FApp.HUD.PageDeck.On)
		{
			FApp.HUD.PageDeck.DoClose();
		}
		
        base.HandleAddedToStage();

        // The map subtype defaults to None when there is no world. The level name, intro text,
        // filename and civ lookups all take this subtype.
        FWorld.MapSubtype type = FWorld.MapSubtype.None;

        if (FApp.World != null)
        {
            LevelToStart = FApp.World.CampaignLevel;
            type = FApp.World.MapType;
        }

        if (LevelToStart != null && mInstructionsText != null)
        {
            // The level's visible name goes on the first line; the intro text is appended on a new
            // line only when it is non-empty.
            mInstructionsText.Text = LevelToStart.VisibleName(type);
			if (!string.IsNullOrEmpty(LevelToStart.IntroText(type)))
			{
				mInstructionsText.Text += "\n" + LevelToStart.IntroText(type);
			}
        }

        mAmbassadorCard = null;

        // Setup AI opponent cards
        SetupOpponentCards();
        
		ResizeChildren();

		// Fill out player deck
		RefreshDeck();

        // Pauses the world and fills both equipped-card lists from the players just created.
        UpdateDialogData();

        
        TransitionIn(mDialog);

        if (FApp.HUD.WaitDialog != null)
        {
            FApp.HUD.WaitDialog.Close();
        }

        if (FApp.HUD.PageGame != null)
        {
            // Stops the game page's tweens and resets its colour to white.
            FApp.HUD.PageGame.KillTweens(false);
            FApp.HUD.PageGame.Color = Color.white;
        }

        Futile.EnableCameraClearing(false);

        // Init positions so we start scrolled to the left for player decks
        mDeckList.SetScrollPosition(new Vector2(mDeckList.MinScrollX, mDeckList.MinScrollY));

        // HandleRemovedFromStage removes these three subscriptions again. Removing before adding
        // keeps exactly one of each.
        FApp.HUD.ConfirmUpgradeEvent -= ConfirmUpgrade;
        FApp.HUD.ConfirmUpgradeEvent += ConfirmUpgrade;

        FApp.HUD.ConfirmConsumableBuyEvent -= ConfirmConsumableBuy;
        FApp.HUD.ConfirmConsumableBuyEvent += ConfirmConsumableBuy;

        FApp.PlayerData.PlayerManaChangedEvent -= HandleManaChanged;
        FApp.PlayerData.PlayerManaChangedEvent += HandleManaChanged;

        // On a tutorial level the player has not yet won, every slot is emptied so the tutorial's
        // named card can be chosen. The tutorial itself starts later, in
        // HandlePageLoadingTransitionOutComplete.
        if (LevelToStart != null)
        {
            FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(LevelToStart.AlternateKey);
            if (levelInfo != null && levelInfo.Wins <= 0 && LevelToStart.HeroPickerTutorialStoryEvents != null && LevelToStart.HeroPickerTutorialStoryEvents.Count > 0)
            {
                UnequipAllCards();
            }
        }

        UpdateMana(FApp.PlayerData.Mana);
    }

    /// <summary>
    /// Equips null into each index from 0 to the equipped count taken at the start, then rebuilds
    /// both lists so the collection shows nothing selected. Always returns true.
    /// </summary>
    public bool UnequipAllCards()
    {
        int size = HumanPlayer.EquippedCards.Count;
        for (int i = 0; i < size; i++)
        {
            HumanPlayer.EquipCard(null, i);
        }
        UpdateDialogData();
        RefreshDeck();

        return true;
    }

    public override void HandleRemovedFromStage()
    {
        // Leaving the page re-enables meta map updates, drops the event subscriptions and closes
        // any open hero panel.
        base.HandleRemovedFromStage();

        FApp.HUD.PageMetaMap.AllowUpdates = true;

        FApp.HUD.ConfirmUpgradeEvent -= ConfirmUpgrade;
        FApp.HUD.ConfirmConsumableBuyEvent -= ConfirmConsumableBuy;

        FApp.PlayerData.PlayerManaChangedEvent -= HandleManaChanged;

        CleanupHeroPanel();

        UnDarken();
        // doFirstSetup is re-armed so the next visit repeats the loading-page handoff. Destroying
        // the effect node lets EnablePlayButton run in full next time.
        doFirstSetup = true;
        if (mPlayButtonFX != null)
        {
            FNode.Cleanup(mPlayButtonFX);
            mPlayButtonFX = null;
        }
    }

    /// <summary>
    /// True until the first update after the world reports it is initialised.
    /// HandleRemovedFromStage sets it back to true.
    /// </summary>
    protected bool doFirstSetup = true;
    protected override void HandleUpdate()
    {
        // this is a terrible hack because we cannot safely set the camera until the FapComponent.Awake() 
        // has completed and we can't do that in the HandleAddedToStage() callback because the FComponentFactory updates in
        // is executed in the FNode.Update() 
        if ((FApp.World != null) && (FApp.World.mIsInitialized) && (doFirstSetup == true))
        {
            // The loading page is faded out only if it is showing. Its completion handler may then
            // start the tutorial. doFirstSetup is cleared either way, so this handoff runs once
            // per visit.
            if (FApp.HUD.PageLoading.On)
            {
                FApp.HUD.PageLoading.HandleTransitionOutComplete -= HandlePageLoadingTransitionOutComplete;
                FApp.HUD.PageLoading.HandleTransitionOutComplete += HandlePageLoadingTransitionOutComplete;
                FApp.HUD.PageLoading.TransitionOut();
            }
            doFirstSetup = false;
        }
        base.HandleUpdate();

        // Each frame the timer drops by the frame time. When it reaches zero it is reset to three
        // seconds and the target slot flashes.
        if (mIsShowingTutorial)
        {
            mShowTapTimer -= Time.deltaTime;
            
            if (mShowTapTimer <= 0f)
            {
                mShowTapTimer = cTimeBetweenTaps;

                if (mTapCardSlot != null)
                {
                    mTapCardSlot.Card.Flash();
                }
            }

            // Once the required card is equipped, the story popup is advanced.
            // HandleTutorialAdvanced then retargets the tutorial, or the tutorial finishes.
            if ((mTapCard != null) && FApp.HUD.PagePreGame.HumanPlayer.IsCardEquipped(mTapCard))
            {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
            
        }

    }

    /// <summary>
    /// A one-shot handler: it unsubscribes itself first. It repeats the first-win check from
    /// HandleAddedToStage before emptying the slots and starting the tutorial.
    /// </summary>
    public void HandlePageLoadingTransitionOutComplete()
    {
        FApp.HUD.PageLoading.HandleTransitionOutComplete -= HandlePageLoadingTransitionOutComplete;

        if (LevelToStart != null)
        {
            FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(LevelToStart.AlternateKey);

            if (levelInfo != null && levelInfo.Wins <= 0 && LevelToStart.HeroPickerTutorialStoryEvents != null && LevelToStart.HeroPickerTutorialStoryEvents.Count > 0)
            {
                UnequipAllCards();
                StartTutorial();
            }
        }
    }

    protected override void OnCompleteTransitionIn(AbstractGoTween tween)
    {
        base.OnCompleteTransitionIn(tween);

        // Once this page has fully transitioned in, the pages beneath it are removed.
        FApp.HUD.RemovePagesUnder(this);
    }

    protected void SetupOpponentCards()
    {
        // Without a level, or without a valid map filename for the current subtype, the players
        // and panels from the previous setup are left untouched.
        if (LevelToStart == null)
        {
            return;
        }

        FWorld.MapSubtype type = FWorld.MapSubtype.None;

        if (FApp.World != null)
        {
            type = FApp.World.MapType;
        }

        if (!FUtil.Valid(LevelToStart.GetFilename(type)))
        {
            return;
        }
        
        // A new FGameParams is created from the level before the map is read. InitializePlayers
        // later fills its per-player params.
        FApp.GameParams = new FGameParams();
        FApp.GameParams.Init(LevelToStart);

        // The level's map is loaded from the Maps folder. If the XML fails to load, players are
        // not rebuilt, but FApp.GameParams already holds the new object.
        string filename = "Maps/" + LevelToStart.GetFilename(type);
        XmlElement root = FUtil.LoadXmlAsset(filename);
        if (root == null)
        {
            return;
        }

        FWorld.CheckGameParams(FApp.GameParams);
        
        InitializePlayers(root);
    }

    /// <summary>
    /// Walks the map root's child elements in order. A Name element sets the AI difficulty, and
    /// each Player element becomes a human or AI player whose params, cards and building research
    /// are filled in.
    /// </summary>
    protected void InitializePlayers(XmlElement root)
    {
        AIPlayer = null;
        HumanPlayer = null;
        // Difficulty taken from the level's win data for the player's current win count. It is
        // applied to each player parsed after the Name element, so players listed before that
        // element keep 0.
        float handicapLevel = 0f;

        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element) continue;

            XmlElement pElement = node as XmlElement;

            if (pElement.Name == "Name")
			{
				string mapName = pElement.GetAttribute("Name");
				if (FUtil.Valid(mapName))
				{
					// ai handicap could change with map variations
					FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(LevelToStart.AlternateKey);
					if (levelInfo != null)
					{
						FWinLevelData winData = LevelToStart.GetWinLevelData(levelInfo.Wins);
						if(winData != null)
						{
							handicapLevel = winData.AIDifficulty;
						}
					}
				}
			}
            else if (pElement.Name == "Player")
            {
                // A Player element without a valid Name is skipped. The World attribute is checked
                // first and skips the element even if Human or AI is also present; Human is
                // checked before AI.
                string name = pElement.GetAttrib("Name", string.Empty);
                if (!FUtil.Valid(name))
                {
                    continue;
                }

                FPlayer.Types type = FPlayer.Types.None;

                if (pElement.HasAttribute("World"))
                {
                    continue;
                }
                else if (pElement.HasAttribute("Human"))
                {
                    type = FPlayer.Types.Human;
                }
                else if (pElement.HasAttribute("AI"))
                {
                    type = FPlayer.Types.AI;
                }

                if (type == FPlayer.Types.None)
                {
                    continue;
                }

                // AddPlayer records the first human and the first AI in HumanPlayer and AIPlayer.
                // Later players of the same type are still configured here, but only through the
                // local variable.
                FPlayer player = AddPlayer(name, type);
                if (player == null)
                {
                    continue;
                }

                // params might be null
                FPlayerParams playerParams = null;
                if (FApp.GameParams != null)
                {
                    playerParams = FApp.GameParams.GetPlayerParams(type);
                }
                if (playerParams == null)
                {
                    continue;
                }

                // Handle FvP stuff
                if (type == FPlayer.Types.AI && LevelToStart != null && LevelToStart.ValidForFVPBattle)
                {
                    FCandidateOpponent opp = FServer.Game.SelectedOpponent;
                    if (opp != null)
                    {
                        FCiv civ = FApp.CivManager.GetCiv(opp.Civ);
                        if (civ != null)
                        {
                            player.Civ = civ;
                            playerParams.CivName = opp.Civ;
                        }
                    }
                }

                if (LevelToStart != null)
                {
                    // The same per-type resource handicap is written to both the params and the
                    // player, before ParseXML reads those params.
                    float resourceHandicap = LevelToStart.GetResourceHandicap(type);
                    playerParams.ResourceHandicap = resourceHandicap;
                    player.ResourceHandicap = resourceHandicap;
                }


                player.ParseXML(pElement, playerParams);
                // Difficulty is set after ParseXML, so the value read from the Name element takes
                // precedence over anything ParseXML sets.
                player.AIDifficulty = handicapLevel;
                
				// Only an AI player for which HasAI is false gets cards, strategy and research
				// built here.
				if (player.IsAI && !player.HasAI)
				{
                    FCandidateOpponent selectedOpp = FServer.Game.SelectedOpponent;
                    List<FBuildingInfo> overrideBuildingInfo = null;

                    // for typical defenses
				    XmlElement buildings = pElement.GetChild("Buildings");
				    if (buildings != null)
				    {
				        overrideBuildingInfo = new List<FBuildingInfo>();

				        foreach (XmlNode cNode in buildings.ChildNodes)
				        {
				            if (cNode.NodeType != XmlNodeType.Element) continue;

				            XmlElement cElement = cNode as XmlElement;

				            if (cElement.Name == "Item")
				            {
				                string buildingName = cElement.GetAttrib("Name", string.Empty);
				                int count = cElement.GetAttrib("Count", 1);
				                int level = cElement.GetAttrib("Level", 1) - 1;
				                if (FUtil.Valid(buildingName) && count >= 1 && level >= 0)
				                {
				                    for (int i = 0; i < count; i++)
				                    {
				                        overrideBuildingInfo.Add(new FBuildingInfo(buildingName, level));
				                    }
				                }
				            }
				        }
				    }

					// FvP stuff
                    if (LevelToStart != null && LevelToStart.TerritoryData.FauxVP && selectedOpp != null)
                    {
                        // The five largest entries of the opponent's deck, ordered descending by
                        // their FPlayerCard values, become the AI's cards.
                        Dictionary<string, FPlayerCard> bestCards = selectedOpp.Deck.OrderByDescending(deckItem => deckItem.Value).Take(5).ToDictionary(x => x.Key, x => x.Value);
                        
                        List<string> player1Hero = new List<string>();
                        Dictionary<int, FCard> player1CardMap = new Dictionary<int, FCard>();
                        int slotNum = 0;
                        Dictionary<string, int> cardLevels = new Dictionary<string, int>();
                        // Only cards CardManager resolves are equipped. They take consecutive
                        // slots from 0, so skipped cards leave no gaps, and each is equipped at
                        // the opponent's XP.
                        foreach (KeyValuePair<string, FPlayerCard> kvp in bestCards)
                        {
                            FCard card = FApp.CardManager.GetCard(kvp.Key);
                            if (card != null)
                            {
                                player1Hero.Add(kvp.Key);
                                cardLevels[kvp.Key] = kvp.Value.XP;
                                player1CardMap[slotNum] = card;
                                player.EquipCard(card, slotNum, kvp.Value.XP);
                                slotNum++;
                            }
                        }
                        // The ambassador is added to the hero list used for the strategy lookup
                        // and copied to the params, but it is not placed in a slot.
                        if (FUtil.Valid(selectedOpp.AmbassadorCard))
                        {
                            playerParams.EquippedAmbassador = selectedOpp.AmbassadorCard;
                            playerParams.AmbassadorCardXP = selectedOpp.AmbassadorXP;
                            player1Hero.Add(selectedOpp.AmbassadorCard);
                        }
                        // The cards, strategy and card levels are written to the params only when
                        // a strategy is found for this exact set of heroes.
                        string strategy = player.FindAIStrategyForSpecificCards(selectedOpp.Civ, player1Hero);
                        if (FUtil.Valid(strategy))
                        {
                            playerParams.CivName = selectedOpp.Civ;
                            playerParams.SetEquippedCards(player1CardMap);
                            playerParams.SetAIData(strategy, cardLevels);       
                        }
                        // Research source, in order of priority: the map's Buildings override,
                        // then the opponent's recorded levels, then a roll of 5 buildings over 5
                        // levels.
                        if (overrideBuildingInfo != null)
                        {
                            player.GiveBuildingResearches(overrideBuildingInfo);
                        }
                        else if (selectedOpp.Levels != null)
                        {
                            player.GiveBuildingResearches(GetOpponentBuildingInfo(selectedOpp));
                        }
                        else
                        {
                            player.GiveBuildingResearches(GetFakeBuildingInfo(5, 5, true));
                        }

                        playerParams.SetPlayerBuildings(player.GetMetamapBuildings());
                    }
                    else
                    {
                        // Non-FauxVP branch: when an opponent is selected, its candidate id seeds
                        // the random generator, so the same opponent always gets the same rolls.
                        // The Guid constructor throws if the id is not in GUID format.
                        FRandom opponentRandom = null; // vp random
                        List<FBattlegroundPlacement> battlegroundPlacements = null;
                        
                        if (selectedOpp != null)
                        {
                            Guid decodedCandidateGuid = new Guid(selectedOpp.CandidateId);
                            opponentRandom = new FRandom(decodedCandidateGuid);
                            battlegroundPlacements = new List<FBattlegroundPlacement>();

                            // Only deck cards whose BattlegroundDeployment equals this level's
                            // AlternateKey become placements.
                            foreach (KeyValuePair<string, FPlayerCard> deckItem in selectedOpp.Deck)
                            {
                                if (deckItem.Value.BattlegroundDeployment == LevelToStart.AlternateKey)
                                {
                                    battlegroundPlacements.Add(new FBattlegroundPlacement(deckItem.Key, deckItem.Value));
                                }
                            }

                        }

                        // With no selected opponent the generator is null here and is passed on as
                        // null.
                        player.InitializeAIWithRandomStrategy(opponentRandom);
                        

                        // Cards and research are assigned only to the AI player recorded as
                        // AIPlayer. Any other AI player with a different name gets only the random
                        // strategy.
                        if (AIPlayer != null && AIPlayer.Name == player.Name)
                        {
                            // Whenever an opponent is selected the placement list exists, even if
                            // empty. Random card choice therefore happens only when no opponent is
                            // selected.
                            if (battlegroundPlacements != null)
                            {
                                AIPlayer.EquipAndApplyBattlegroundCards(battlegroundPlacements);
                            }
                            else
                            {
                                // Will give random heroes & research
                                AIPlayer.ChooseCards(LevelToStart, false, opponentRandom);
                            }

                            // NOTE - a bit hacky but it works to get things clean - this should really be moved into the preloader or somehow factored better
                            if (overrideBuildingInfo != null)
                            {
                                AIPlayer.GiveBuildingResearches(overrideBuildingInfo);
                            }
                            else if (selectedOpp != null && selectedOpp.Levels != null)
                            {
                                player.GiveBuildingResearches(GetOpponentBuildingInfo(selectedOpp));
                            }
                            else
                            {

                                // Fallback research: the AI's equipped card levels are summed, and
                                // includesGold reports whether a gold card is among them.
                                bool includesGold;
                                int buildableLevelCount = AIPlayer.GetSumEquippedCardLevels(out includesGold);

                                int totalBuildingLevelCount = buildableLevelCount;
                                if (!includesGold)
                                {
                                    // the player does not have gold cards equipped 
                                    // so we should assign some randomize gold buildings to them for more variety of content
                                    List<FBuildingInfo> unlockedBuildings = FApp.PlayerData.GetLocalBuildingInfo();
                                    // Without gold cards, the roll is based on the player's own
                                    // unlocked buildings: one roll per building, with total levels
                                    // equal to their BuildableLevel sum. Three buildings at levels
                                    // 2, 4 and 1 give a count of 3 and a total of 7.
                                    if ((unlockedBuildings != null) && (unlockedBuildings.Count > 0))
                                    {
                                        // need to do this to get more randomization of buildings 
                                        // to make sure we don't over randomize small player levels
                                        buildableLevelCount = 0;
                                        totalBuildingLevelCount = 0;

                                        for (int i = 0; i < unlockedBuildings.Count; i++)
                                        {
                                            buildableLevelCount++;
                                            totalBuildingLevelCount += unlockedBuildings[i].BuildableLevel;
                                        }
                                    }
                                }
                                // includesGold is passed as the third argument of
                                // GetFakeBuildingInfo.
                                AIPlayer.GiveBuildingResearches(GetFakeBuildingInfo(buildableLevelCount, totalBuildingLevelCount, includesGold));
                            }

                            // The params take the player's cards, strategy and card levels, and
                            // AIPlayer's resulting metamap buildings.
                            playerParams.SetEquippedCards(player.EquippedCards);
                            playerParams.SetAIData(player.GetStrategy(), player.GetCardLevels());
                            playerParams.SetPlayerBuildings(AIPlayer.GetMetamapBuildings());
                        }
                    }

                    // Card upgrade effects are applied to each AI player that reaches this branch,
                    // whichever path was taken.
                    FApp.PlayerData.ApplyCardUpgradeEffects(player);
                }
				else if (player.IsHuman && HumanPlayer != null)
                {
                    // Each time a human element is parsed, the first human player re-chooses cards
                    // for the level, takes the local building research and upgrade effects, and
                    // copies its cards and buildings into its params.
                    HumanPlayer.ChooseCards(LevelToStart);
                    HumanPlayer.GiveBuildingResearches(FApp.PlayerData.GetLocalBuildingInfo());
                    FApp.PlayerData.ApplyCardUpgradeEffects(HumanPlayer);
                    playerParams.SetEquippedCards(HumanPlayer.EquippedCards);		// probably pointless due to how this is currently handled but adding this as a helpful reminder that playerparams really should hold the cards and then the player should get/set from the playerParams
                    playerParams.SetPlayerBuildings(HumanPlayer.GetMetamapBuildings());

                }
            }
        }

		if (HumanPlayer != null)
        {
			// A missing or unplayable human civ is replaced by the first playable civ in
			// CivManager order. SetHumanCiv then re-chooses cards. If none is playable, the civ is
			// left as it was.
			if (HumanPlayer.Civ == null || !FApp.PlayerData.CanPlayCiv(HumanPlayer.Civ.Name)) 
			{
				for (int i = 0; i < FApp.CivManager.Civs.Count; i++) 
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
			
			// The panels are built only when a civ exists, because InitHumanCards and
			// InitOpponentCards read Civ.Name to choose the title image.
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
    /// One entry per value in the opponent's Levels, using its aggregate buildable type and
    /// buildable level. Returns an empty list when Levels is null.
    /// </summary>
    protected List<FBuildingInfo> GetOpponentBuildingInfo(FCandidateOpponent opponent)
    {
        List<FBuildingInfo> buildingInfo = new List<FBuildingInfo>();

        if (opponent.Levels != null)
        {
            foreach (var building in opponent.Levels)
            {
                var level = building.Value;
                buildingInfo.Add(new FBuildingInfo(level.AggregateBuildableType, level.BuildableLevel));
            }
        }
        return buildingInfo;
    }

    /// <summary>
    /// Rolls random building research from the AggregateBuildableTypes loot table and returns an
    /// empty list if the table is missing. The count is first clamped to at least 0, and the total
    /// to at least the count.
    /// </summary>
    protected List<FBuildingInfo> GetFakeBuildingInfo(int buildingsToRoll, int totalBuildingLevels, bool isFvP)
    {
        List<FBuildingInfo> buildingInfo = new List<FBuildingInfo>();

        FLootTable table = FApp.LootTableManager.GetLootTable("AggregateBuildableTypes");

        if (table != null)
        {
            FRandom random = new FRandom();

            if (buildingsToRoll < 0)
            {
                buildingsToRoll = 0;
            }
            if (totalBuildingLevels < buildingsToRoll)
            {
                totalBuildingLevels = buildingsToRoll;
            }

            int totalLevelsPerBuilding = 0;
            // In the FvP mode, the average level per building is floor(total / count), and both
            // count and total are then scaled by one random factor between 0.7 and 1.3.
            if (isFvP)
            {
                // first determine average building worth 
                totalLevelsPerBuilding = Mathf.FloorToInt((float)totalBuildingLevels / (float)buildingsToRoll);

                // throw some variance in the building amount just to make it less predictable
                float buildingVariance = random.RangeFloat(0.7f, 1.3f);
                
                buildingsToRoll = Mathf.RoundToInt(buildingsToRoll * buildingVariance);
                totalBuildingLevels = Mathf.RoundToInt(totalBuildingLevels * buildingVariance);                
            }
            else
            {
                // Otherwise the total is set equal to the count, and the per-building cap stays 0,
                // so RangeInt below receives an upper bound of 0.
                totalBuildingLevels = buildingsToRoll;
            }

            // subtract a little bit to account for the min building count we are about to add
            buildingsToRoll -= 2;
            if (buildingsToRoll < 1)
            {
                buildingsToRoll = 1;
            }

            if (totalBuildingLevels < buildingsToRoll)
            {
                totalBuildingLevels = buildingsToRoll;
            }

            int buildingLevelPool = totalBuildingLevels - buildingsToRoll;

            List<string> drops = new List<string>();
            FLootContext context = new FLootContext();

            // NOTE - this is not optimized BUT we have to do it otherwise we have a chance to pull 2 of the same buildings
            for (int i = 0; i < buildingsToRoll; i++)
            {

                drops.Clear();
                table.Evaluate(context, drops, random);
                // Each roll draws a level no greater than the smaller of the per-building average
                // and the remaining pool. That level is taken from the pool before the drop is
                // checked, so a roll with no drop still uses up pool levels.
                int level = random.RangeInt(0, Mathf.Min(totalLevelsPerBuilding, buildingLevelPool));
                buildingLevelPool -= level;
                if (buildingLevelPool < 0)
                {
                    buildingLevelPool = 0;
                }

                // Only the first drop of each evaluation is used, and only when its name is valid.
                if ((drops.Count > 0) && FUtil.Valid(drops[0]))
                {
                    buildingInfo.Add(new FBuildingInfo(drops[0], level));
                }
            }
        }
        
        return buildingInfo;
    }

    protected FPlayer AddPlayer(string name, FPlayer.Types type)
    {
        FPlayer player = null;

        // Human and AI types get their matching player classes; any other type returns null. The
        // first player of each kind is stored in HumanPlayer or AIPlayer.
        switch (type)
        {
            case FPlayer.Types.Human: player = new FPlayerHuman(); break;
            case FPlayer.Types.AI: player = new FPlayerAI(); break;
        }

        if (player == null)
        {
            return null;
        }

        player.Name = name;

        if ((HumanPlayer == null) && player.IsHuman)
        {
            HumanPlayer = player;
        }

        if ((AIPlayer == null) && player.IsAI)
        {
            AIPlayer = player;
        }
        return player;
    }

    /// <summary>
    /// Re-choosing cards for the level after the civ change keeps the hand consistent with the new
    /// civ. The lists are refreshed after that. Does nothing without a human player.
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

    ////////////////////
    // The Playing Field

    public void UpdateDialogData()
    {
        // Without a level nothing is refreshed. The world is paused before the lists are filled.
        if (LevelToStart == null)
        {
            return;
        }
        if (FApp.World != null)
        {
            FApp.World.PauseGame();
        }
		
        // Both calls use the panels and labels created by InitOpponentCards and InitHumanCards.
        EnableOpponentCards(AIPlayer);
        EnableHumanCards(HumanPlayer);
    }

    /// <summary>
    /// Builds the AI panel on the right of the dialog, with its bottom tied 50 below the title's
    /// top. Each control is created once and re-constrained on every call.
    /// </summary>
    protected void InitOpponentCards(FPlayer player)
    {
        if (mAICardNode == null)
        {
            mAICardNode = new FNode("AICards");	
        }
        mAICardNode.AddSimpleConstraintX(cPanelSize.x, null, FNode.Sides.Right, FNode.Sides.Right, -10f);
        mAICardNode.AddSimpleConstraintY(cPanelSize.y, mPageTitle, FNode.Sides.Bottom, FNode.Sides.Top, -50f, FNode.ScaleControls.ContentOnlyBestFit);
        mDialog.AddChild(mAICardNode);

		if (mAICardBG == null)
		{
			mAICardBG = new FSlicedSprite("AICardBG", "BGTrans.png");
		}
		mAICardBG.AddSimpleConstraintX(cPanelSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
		mAICardBG.AddSimpleConstraintY(cPanelSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
        mAICardNode.AddChild(mAICardBG);


		// The title image is picked from the AI's civ only when the sprite is first created; later
		// visits keep the first image.
		string mapType = "VSRealmEnemy.png";
		if (player.Civ.Name == "Corrupted") 
		{
			mapType = "VSCorrupted.png";
		}

		if (mAICardTitleBG == null)
		{
			mAICardTitleBG = new FSlicedSprite("AICardTitleBG", mapType);
		}
		mAICardTitleBG.AddSimpleConstraintX(300, mAICardBG, FNode.Sides.Right, FNode.Sides.Right);
		mAICardTitleBG.AddSimpleConstraintY(52, mAICardBG, FNode.Sides.Top, FNode.Sides.Bottom);
        mAICardNode.AddChild(mAICardTitleBG);
		
		if (mAICardTotalBG == null)
		{
			mAICardTotalBG = new FSlicedSprite("AICardTotalBG", "BGTrans.png");
		}
		mAICardTotalBG.AddSimpleConstraintX(60, mAICardTitleBG, FNode.Sides.Right, FNode.Sides.Right, -20);
		mAICardTotalBG.AddSimpleConstraintY(32, mAICardTitleBG, FNode.Sides.CenterY, FNode.Sides.CenterY);
		mAICardNode.AddChild(mAICardTotalBG);
		
		if (mAIManaBG == null)
		{
            // Chosen once, at creation: the mana icon when card mana costs are on, otherwise the
            // star.
            if (FConfig.UseCardManaCost)
            {
                mAIManaBG = new FSprite("AIManaBG", FApp.ResourceManager.GetResourceIcon("Mana"));
            }
            else
            {
                mAIManaBG = new FSprite("AIManaBG", "CardStarMini.png");
            }
		}
        mAIManaBG.AddSimpleConstraintX(32, mAICardTotalBG, FNode.Sides.Left, FNode.Sides.CenterX);
        mAIManaBG.AddSimpleConstraintY(32, mAICardTotalBG, FNode.Sides.CenterY, FNode.Sides.CenterY);
		mAICardNode.AddChild(mAIManaBG);
		
		if (mAICardTitle == null)
		{
			mAICardTitle = new FLabel(FHUD.DefaultStrokeFontStyle, FLoc.GetString("Unknown"), 24f);
		}
		mAICardTitle.AddSimpleConstraintX(200, mAICardTitleBG, FNode.Sides.CenterX, FNode.Sides.CenterX, -30);
		mAICardTitle.AddSimpleConstraintY(42, mAICardTitleBG, FNode.Sides.CenterY, FNode.Sides.CenterY);
		mAICardNode.AddChild(mAICardTitle);
		
		if (mAICardTotal == null)
		{
			mAICardTotal = new FLabel(FHUD.DefaultStrokeFontStyle, "1", 24f);
		}
		mAICardTotal.AddSimpleConstraintX(45, mAICardTitleBG, FNode.Sides.Right, FNode.Sides.Right, -17);
		mAICardTotal.AddSimpleConstraintY(42, mAICardTitleBG, FNode.Sides.CenterY, FNode.Sides.CenterY);
		mAICardNode.AddChild(mAICardTotal);
		
		if (mAICards == null)
		{
			mAICards = new FUIScrollList("CardList");
			mAICards.Initialize(cScrollSize, FCardDisplay.cDisplaySize);
		}
		mAICards.AddSimpleConstraintX(cScrollSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
		mAICards.AddSimpleConstraintY(cScrollSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
		mAICardBG.AddChild(mAICards);
		// Clipped, vertical-only scrolling for the AI's equipped cards.
		mAICards.ClipToExtents = true;
		mAICards.CanScrollX = false;
		mAICards.CanScrollY = true;
		mAICards.LayoutVertical(cScrollSize, FCardDisplay.cDisplaySize);
        
		// One age badge per card slot, created when the list is shorter than the slot number. Its
		// background comes from GetAgeImageName at creation. Its collider is disabled, and
		// EnableOpponentCards later reattaches it to the matching card.
		string slotAgeImageName = "Age01.png";
		for (int i = 0; i < FApp.PlayerData.NumCardSlots; i++) 
		{
			int ageSlot = i + 1;

			slotAgeImageName = GetAgeImageName(ageSlot);
			if (mAISlotAges.Count < ageSlot)
			{
				FUIButton slotAgeButton = new FUIButton("AISlotAge" + ageSlot);
				mAISlotAges.Add(slotAgeButton);

				slotAgeButton.Data = ageSlot;

				slotAgeButton.SetBackground(slotAgeImageName);
				slotAgeButton.HandleRelease -= HandleSlotAge;
				slotAgeButton.HandleRelease += HandleSlotAge;
				slotAgeButton.Collider.Enabled = false;
			}

			mAISlotAges[i].AddSimpleConstraintX(cAgeSize, null, FNode.Sides.Left, FNode.Sides.Left);
			mAISlotAges[i].AddSimpleConstraintY(cAgeSize, null, FNode.Sides.Top, FNode.Sides.Top);
		}
    }

    /// <summary>
    /// Mirrors InitOpponentCards for the human side. The panel is anchored to the right edge of the
    /// collection background, and its title image depends on the human civ.
    /// </summary>
    protected void InitHumanCards(FPlayer player)
    {
        // Player Cards
        if (mPlayerCardNode == null)
        {
            mPlayerCardNode = new FNode("PlayerCards");
        }
        mPlayerCardNode.AddSimpleConstraintX(cPanelSize.x, mDeckBG, FNode.Sides.Right, FNode.Sides.Left);
	    mPlayerCardNode.AddSimpleConstraintY(cPanelSize.y, mPageTitle, FNode.Sides.Bottom, FNode.Sides.Top, -50f, FNode.ScaleControls.ContentOnlyBestFit);
        mDialog.AddChild(mPlayerCardNode);

		if (mPlayerCardBG == null)
		{
			mPlayerCardBG = new FSlicedSprite("PlayerCardBG", "BGTrans.png");
		}
		mPlayerCardBG.AddSimpleConstraintX(cPanelSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
		mPlayerCardBG.AddSimpleConstraintY(cPanelSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
        mPlayerCardNode.AddChild(mPlayerCardBG);
		

		string mapType = "VSRealm.png";
		if (player.Civ.Name == "Corrupted") 
		{
			mapType = "VSCorrupted.png";
		}

		if (mPlayerCardTitleBG == null)
		{
			mPlayerCardTitleBG = new FSlicedSprite("PlayerCardTitleBG", mapType);			
		}
		mPlayerCardTitleBG.AddSimpleConstraintX(300, mPlayerCardBG, FNode.Sides.Left, FNode.Sides.Left);
		mPlayerCardTitleBG.AddSimpleConstraintY(52, mPlayerCardBG, FNode.Sides.Top, FNode.Sides.Bottom);
        mPlayerCardNode.AddChild(mPlayerCardTitleBG);
		
		if (mPlayerManaBG == null)
		{
            if (FConfig.UseCardManaCost)
            {
                mPlayerManaBG = new FSprite("PlayerManaBG", FApp.ResourceManager.GetResourceIcon("Mana"));
            }
            else
            {
                mPlayerManaBG = new FSprite("PlayerManaBG", "CardStarMini.png");
            }
		}
		mPlayerManaBG.AddSimpleConstraintX(300, mPlayerCardBG, FNode.Sides.Left, FNode.Sides.Left);
		mPlayerManaBG.AddSimpleConstraintY(52, mPlayerCardBG, FNode.Sides.Top, FNode.Sides.Bottom);
        mPlayerCardNode.AddChild(mPlayerManaBG);

		
		if (mPlayerCardTotalBG == null)
		{
			mPlayerCardTotalBG = new FSlicedSprite("PlayerCardTotalBG", "BGTrans.png");
		}
		mPlayerCardTotalBG.AddSimpleConstraintX(60, mPlayerCardTitleBG, FNode.Sides.Right, FNode.Sides.Right, -20);
		mPlayerCardTotalBG.AddSimpleConstraintY(32, mPlayerCardTitleBG, FNode.Sides.CenterY, FNode.Sides.CenterY);
        mPlayerCardNode.AddChild(mPlayerCardTotalBG);

		if (mPlayerManaBG == null)
		{
			mPlayerManaBG = new FSprite("PlayerManaBG", FApp.ResourceManager.GetResourceIcon("Mana"));
		}
		mPlayerManaBG.AddSimpleConstraintX(32, mPlayerCardTotalBG, FNode.Sides.Left, FNode.Sides.CenterX);
		mPlayerManaBG.AddSimpleConstraintY(32, mPlayerCardTotalBG, FNode.Sides.CenterY, FNode.Sides.CenterY);
        mPlayerCardNode.AddChild(mPlayerManaBG);
		
		if (mPlayerCardTitle == null)
		{
			mPlayerCardTitle = new FLabel(FHUD.DefaultStrokeFontStyle, FLoc.GetString("Name.NotSet"), 24f);
		}
		mPlayerCardTitle.AddSimpleConstraintX(200, mPlayerCardTitleBG, FNode.Sides.CenterX, FNode.Sides.CenterX, -30);
		mPlayerCardTitle.AddSimpleConstraintY(42, mPlayerCardTitleBG, FNode.Sides.CenterY, FNode.Sides.CenterY);
        mPlayerCardNode.AddChild(mPlayerCardTitle);
		
		if (mPlayerCardTotal == null)
		{
			mPlayerCardTotal = new FLabel(FHUD.DefaultStrokeFontStyle, FLoc.GetString("Name.NotSet"), 24f);
		}
		mPlayerCardTotal.AddSimpleConstraintX(45, mPlayerCardTitleBG, FNode.Sides.Right, FNode.Sides.Right, -17);
		mPlayerCardTotal.AddSimpleConstraintY(42, mPlayerCardTitleBG, FNode.Sides.CenterY, FNode.Sides.CenterY);
        mPlayerCardNode.AddChild(mPlayerCardTotal);
		
		if (mPlayerCards == null)
		{
			mPlayerCards = new FUIScrollList("CardList");
			mPlayerCards.Initialize(cScrollSize, FCardDisplay.cDisplaySize);
		}
		mPlayerCards.AddSimpleConstraintX(cScrollSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
		mPlayerCards.AddSimpleConstraintY(cScrollSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
		mPlayerCardBG.AddChild(mPlayerCards);
		mPlayerCards.ClipToExtents = true;
		mPlayerCards.CanScrollX = false;
		mPlayerCards.CanScrollY = true;
		mPlayerCards.LayoutVertical(cScrollSize, FCardDisplay.cDisplaySize);
                
		// Human age badges are created the same way as the AI's, one per card slot.
		// EnableHumanCards shows them only on unlocked slots.
		string slotAgeImageName = "Age01.png";
		for (int i = 0; i < FApp.PlayerData.NumCardSlots; i++) 
		{
			int ageSlot = i + 1;

			slotAgeImageName = GetAgeImageName(ageSlot);
			if (mPlayerSlotAges.Count < ageSlot)
			{
				FUIButton slotAgeButton = new FUIButton("PlayerSlotAge" + ageSlot);
				mPlayerSlotAges.Add(slotAgeButton);
                
				slotAgeButton.Data = ageSlot;

				slotAgeButton.SetBackground(slotAgeImageName);
				slotAgeButton.HandleRelease -= HandleSlotAge;
				slotAgeButton.HandleRelease += HandleSlotAge;
				slotAgeButton.Collider.Enabled = false;
			}

			mPlayerSlotAges[i].AddSimpleConstraintX(cAgeSize, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
			mPlayerSlotAges[i].AddSimpleConstraintY(cAgeSize, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
		}
    }

    /// <summary>
    /// Rebuilds a list with one panel per equipped slot, then empty panels up to NumCardSlots, and
    /// for the human an extra ambassador panel. With 5 slots and 3 equipped, the human list gets 3
    /// card panels, 2 empty ones and the ambassador, six in all, matching the six-card height of
    /// cScrollSize.
    /// </summary>
    protected void FillOutCardList(FUIScrollList list, FPlayer player, FCardDisplay.CardClickedFunc func)
    {
        if (list != null)
        {
            list.RemoveItems(true);
        }

        FCardSlotPanel entry;
        foreach (KeyValuePair<int, FCard> kvp in player.EquippedCards)
        {
            entry = new FCardSlotPanel();

            // Human panels carry their slot key as their index, which HumanCardPressed uses to
            // unequip. AI panels get -1.
            int selectedIndex = -1;
            if (player.IsHuman)
            {
                selectedIndex = kvp.Key;
            }

            entry.Init(player, func, null, list, selectedIndex);
            if (entry.Collider != null)
            {
                // Links the panel's collider to the list's collider so touches inside the scroll
                // area reach it.
                entry.Collider.SetParentContainerCollider(list.GetCollider());
            }

            if (FConfig.UseCardManaCost)
            {
                entry.Card.HideLevelInfo = true;
            }
            entry.SetCardData(kvp.Value, false);

            list.AddItem(entry);
            entry.Scale = cItemScale;
            entry.SetCardLevelOffset(-5f, -2f);
            // Scaling the level label by 1 / 0.6 cancels the panel scale, so the level text keeps
            // its full size.
            entry.SetCardLevelScale(1f / cItemScale);
        }

        // Padding starts at the equipped count, so only slots missing from EquippedCards get empty
        // panels, and these have no tap callback.
        for (int i = player.EquippedCards.Count; i < FApp.PlayerData.NumCardSlots; i++)
        {
            entry = new FCardSlotPanel();
            entry.Init(player, null, null, list);

            entry.SetCardData(null, false);
            list.AddItem(entry);
            entry.Scale = cItemScale;
            entry.SetCardLevelOffset(-5f, -2f);
            entry.SetCardLevelScale(1f / cItemScale);
        }

        if (player.IsHuman)
        {
            entry = new FCardSlotPanel();
            // The ambassador panel's index equals NumCardSlots. When the ambassador slot is
            // locked, the tap goes to the list's own callback, and HumanCardPressed shows the
            // locked-ambassador dialog for that index.
            entry.Init(player, FApp.PlayerData.AmbassadorSlotUnlocked ? AmbassadorSlotSelected : func, null, list, FApp.PlayerData.NumCardSlots);
            entry.SetCardData(null, false);
            list.AddItem(entry);
            entry.Scale = cItemScale;
        }

		Vector2 panelSize = new Vector2(FCardDisplay.cDisplaySize.x * cItemScale + cPanelSpacing, FCardDisplay.cDisplaySize.y * cItemScale + cPanelSpacing);
        // One column of scaled cards with 12 spacing. The list is scrolled back to its start after
        // every rebuild.
        list.LayoutColumns(cScrollSize, panelSize, 1);
        list.SetScrollPosition(new Vector2(list.MinScrollX, list.MinScrollY));
    }

    protected void EnableOpponentCards(FPlayer player)
    {
        FillOutCardList(mAICards, player, OpponentCardPressed);

		string name = string.Empty;
		// The AI title shows the selected opponent's user name, falls back to the level's opponent
		// name, and otherwise shows the localised Unknown text.
		if (FServer.Game != null && FServer.Game.SelectedOpponent != null && FServer.Game.SelectedOpponent.Player != null && FUtil.Valid(FServer.Game.SelectedOpponent.Player.UserName))
		{
			name = FServer.Game.SelectedOpponent.Player.UserName;
		}
		else if (LevelToStart != null)
		{
			name = LevelToStart.GetOpponentName();
		}

        if (FUtil.Valid(name))
        {
            mAICardTitle.Text = name;
        }
        else 
        {
            mAICardTitle.Text = FLoc.GetString("Unknown");
        }

		// All badges are detached first, then reattached only to items for equipped slot keys.
		// Each sits on the card's top-left corner, offset by 0.4 and 0.3 of the badge size, at
		// half scale.
		for (int i = 0; i < mAISlotAges.Count; i++) 
		{
			mAISlotAges[i].RemoveFromContainer();
		}

        int totalCost = 0;
        foreach (KeyValuePair<int, FCard> kvp in player.EquippedCards)
        {
            FNode item = mAICards.GetItem(kvp.Key);

			if (item != null)
			{
                if (mAISlotAges.Count > kvp.Key && mAISlotAges[kvp.Key] != null)
                {
				    mAISlotAges[kvp.Key].AddSimpleConstraintX(cAgeSize, item, FNode.Sides.Left, FNode.Sides.Left, -cAgeSize * 0.4f);
				    mAISlotAges[kvp.Key].AddSimpleConstraintY(cAgeSize, item, FNode.Sides.Top, FNode.Sides.Top, cAgeSize * 0.3f);
                    mAISlotAges[kvp.Key].Scale = 0.5f;

				    mAICards.Container.AddChild(mAISlotAges[kvp.Key]);
                }
			}

            // The total adds each non-consumable card's mana cost, or its level when mana costs
            // are off. For example, levels 2 and 3 plus a consumable give 5.
            if (kvp.Value != null && !kvp.Value.Consumable)
            {
                if (FConfig.UseCardManaCost)
                {
                    totalCost += player.GetCardCost(kvp.Value.Name);
                }
                else
                {
                    totalCost += kvp.Value.GetLevel(player);
                }
            }
        }
        mAICardTotal.Text = totalCost.ToString();
        
		mAICards.Container.ResizeChildren();
    }

	/// <summary>
	/// Slot ages 2 and 3 map to their own images. A slot missing from SlotAges, or any other age,
	/// gives the age 1 image.
	/// </summary>
	protected string GetAgeImageName(int slot)
	{
		int age = -1;
		if (FApp.PlayerVariables.SlotAges.TryGetValue(slot, out age))
		{
			if (age == 2) 
			{
				return "Age02.png";
			}
			else if (age == 3)
			{
				return "Age03.png";
			}
		}

		return "Age01.png";
	}

    public void EnableHumanCards(FPlayer player, FCard cardEquipped = null)
    {
		// The human title shows the signed-in display name, or the localised not-set text.
		if (FUtil.Valid(FServer.Auth.DisplayName))
        {
			mPlayerCardTitle.Text = FServer.Auth.DisplayName;
        }
        else
        {
            mPlayerCardTitle.Text = FLoc.GetString("Name.NotSet");
        }

		for (int i = 0; i < mPlayerSlotAges.Count; i++) 
		{
			mPlayerSlotAges[i].RemoveFromContainer();
		}

        FillOutCardList(mPlayerCards, player, HumanCardPressed);

        int totalCost = 0;
        foreach (KeyValuePair<int, FCard> kvp in player.EquippedCards)
        {
            FNode item = mPlayerCards.GetItem(kvp.Key);

			// Badges are attached only to unlocked slots that have an item and a badge. They sit
			// on the card's top-right corner, at half scale.
			if (kvp.Key < FApp.PlayerData.NumCardSlotsUnlocked && item != null && mPlayerSlotAges.Count > kvp.Key && mPlayerSlotAges[kvp.Key] != null)
			{
				mPlayerSlotAges[kvp.Key].AddSimpleConstraintX(cAgeSize, item, FNode.Sides.Right, FNode.Sides.Right, cAgeSize * 0.4f);
				mPlayerSlotAges[kvp.Key].AddSimpleConstraintY(cAgeSize, item, FNode.Sides.Top, FNode.Sides.Top, cAgeSize * 0.3f);
                mPlayerSlotAges[kvp.Key].Scale = 0.5f;

				mPlayerCards.Container.AddChild(mPlayerSlotAges[kvp.Key]);
			}

            if (kvp.Value != null && !kvp.Value.Consumable)
            {
                if (FConfig.UseCardManaCost)
                {
                    totalCost += player.GetCardCost(kvp.Value.Name);
                }
                else
                {
                    totalCost += kvp.Value.GetLevel(player);
                }
            }
        }
        mPlayerCardTotal.Text = totalCost.ToString();

        // A player with no metamap buildings yet receives the local building research here.
        if (!player.HasMetamapBuildings)
        {
            player.GiveBuildingResearches(FApp.PlayerData.GetLocalBuildingInfo());
        }

		mPlayerCards.Container.ResizeChildren();
    }

	/// <summary>
	/// Checks run in order: the ambassador index, then locked slots, then required-card slots,
	/// which are the first N slots where N is the number of required cards. Each of these shows a
	/// dialog and returns false. Otherwise a slot with a card opens its info panel, an empty slot
	/// closes any panel, and the slot is emptied.
	/// </summary>
	protected bool HumanCardPressed(FCardDisplay card, out Vector2 outPos)
	{
		outPos = Vector2.zero;
		if (card != null) 
		{
			if (card.Index == FApp.PlayerData.NumCardSlots)
			{
				FApp.HUD.OpenOkDialog(FLoc.GetString("CardDisplay.LockedAmbassador.Title"), FLoc.GetString("CardDisplay.LockedAmbassador.Body"));
				return false;
			}
			else if (card.Index >= FApp.PlayerData.NumCardSlotsUnlocked)
			{
				FApp.HUD.OpenOkDialog(FLoc.GetString("CardDisplay.LockedSlot.Title"), FLoc.GetString("CardDisplay.LockedSlot.Body"));
				return false;
			}
            else if ((LevelToStart != null) && (LevelToStart.RequiredHumanCards.Count > 0) && (card.Index < LevelToStart.RequiredHumanCards.Count))
            {
                FApp.HUD.OpenOkDialog(FLoc.GetString("HeroPicker.RequiredCard.Title"), FLoc.GetString("HeroPicker.RequiredCard.Body"));
                return false;
            }
			else
			{
				if (card.Index >= 0 && card.Player != null)
				{
                    if (card.Card == null)
                    {
                        CleanupHeroPanel();
                    }
                    else
                    {
                        OpenPlayerHeroPanel(card);
                    }

					// After emptying the slot, both the human list and the collection are rebuilt,
					// so the removed card no longer shows as selected.
					card.Player.EquipCard(null, card.Index);	// basically removing card
					
                    EnableHumanCards(card.Player);
					RefreshDeck();
				}
			}
		}
        return true;
	}
	

	protected void HandleSlotAge(FUIButton button, FTouch touch)
	{
		if (button != null)
		{
			// Data holds the 1-based slot number, so slot 2 reads the localised ordinal under
			// HeroPicker.AgeOrdinal.2.
			string ageString = FLoc.GetString("HeroPicker.AgeOrdinal." + button.Data);
			CenterScreenMessage(FLoc.Format("HeroPicker.SlotAvailableAge", ageString), Color.white, FHUD.DefaultErrorMessageDuration);
		}
	}
	
	protected bool OpponentCardPressed(FCardDisplay card, out Vector2 outPos)
	{
		outPos = Vector2.zero;
		// Only a slot holding a card opens the info panel. The method always returns true and
		// never reports a position.
		if (card != null && card.Card != null)
		{
			OpenOpponentHeroPanel(card);
		}
        return true;
	}

    protected void EnablePlayButton()
    {
        // The effect node's presence means the button is already on, so the sound and effect are
        // not repeated on each refresh.
        if (mPlayButtonFX != null)
        {
            // Already visible, we've done this before
            return;
        }
        mPlayButtonFrame.SetSprite("PlayButtonOnFrame.png");
        mPlayButton.SetBackground("PlayButtonOn.png");

        FApp.SoundManager.PlaySoundSet("UI_Card_Reward");

        if (mPlayButtonFX == null)
        {
            mPlayButtonFX = new FGameObjectNode("Prefabs/FX/FXHeroPickerPlayGo");
        }
        // The effect is drawn with a high sort value and offset from the button's centre.
        mPlayButtonFX.sortZ = 1000f;
        mPlayButtonFX.Position = new Vector2(40f, -40f);

        mPlayButton.AddChild(mPlayButtonFX);
    }

    /// <summary>
    /// Restores the off images and destroys the effect, which lets the next EnablePlayButton call
    /// run in full.
    /// </summary>
    protected void DisablePlayButton()
    {
        mPlayButtonFrame.SetSprite("PlayButtonOffFrame.png");
        mPlayButton.SetBackground("PlayButtonOff.png");

        if (mPlayButtonFX != null)
        {
            FNode.Cleanup(mPlayButtonFX);
            mPlayButtonFX = null;
        }
    }

	// Fills out all player heroes that can be equipped into the player's hand
	public void RefreshDeck()
	{
		if (mDeckList == null)
        {
			return;
        }
		
		// The scroll position is saved before the list is cleared and restored after the new
		// layout, so refreshes do not jump the list.
		Vector2 scrollPos = new Vector2(mDeckList.ScrollPosition.x, mDeckList.ScrollPosition.y);
		
		mDeckList.RemoveItems(true);	// clearing out deck
		// Only cards valid for the Realm civ, when that civ exists, and unlocked by the player are
		// listed.
		FCiv civ = FApp.CivManager.GetCiv("Realm");
		FPlayer human = FApp.HUD.PagePreGame.HumanPlayer;

        // here we update the play button's ability to prevent playing with partial hands
        int numEquipped = human.GetNumValidEquippedCards();
        // With card mana costs on, the button needs every unlocked slot filled; otherwise it needs
        // one valid card. With mana costs on, 4 unlocked slots and 3 equipped, the button turns
        // off.
        if (numEquipped != mNumEquippedCards)
        {
            if (FConfig.UseCardManaCost)
            {
                if (numEquipped < FApp.PlayerData.NumCardSlotsUnlocked)
                {
                    DisablePlayButton();
                }
                else
                {
                    EnablePlayButton();
                }
            }
            else
            {
                if (numEquipped == 0)
                {
                    DisablePlayButton();
                }
                else
                {
                    EnablePlayButton();
                }
            }

            mNumEquippedCards = numEquipped;
            ResizeChildren();
        }

        // get cards in my collection
        foreach (KeyValuePair<string, FCard> kvp in FApp.CardManager.Cards)		// List of all cards in the game
		{
			bool shouldCreateEntry = true;	// might be  false if card isn't valid for some reason

			if (((civ != null) && !civ.IsValidCard(kvp.Key)) || !FApp.PlayerData.IsCardUnlocked(kvp.Key))
			{
				shouldCreateEntry = false;
			}

			if (shouldCreateEntry)
			{
				bool cardEquipped = false;
				if (human != null)
                {
					cardEquipped = human.IsCardEquipped(kvp.Value);
                }
				
				if (human == null)
                {
					human = new FPlayerHuman();
                }
				
				FCardSlotPanel entry = new FCardSlotPanel();
				entry.Init(human, DeckCardSelected, null, mDeckList);
                if (FConfig.UseCardManaCost)
                {
                    entry.Card.HideLevelInfo = true;
                }

				if (entry.Collider != null)
                {
					entry.Collider.SetParentContainerCollider(mDeckList.GetCollider());
                }

                entry.Card.ShowSelectedBG = true;
				// Each panel is marked selected when the human already has that card equipped.
				entry.SetCardData(kvp.Value, cardEquipped);
				mDeckList.AddItem(entry);
			}
		}

		// Two columns of full-size cells, then the saved scroll position is restored.
		mDeckList.LayoutColumns(cDeckListSize, cSlotSize, cNumColumns);
		mDeckList.SetScrollPosition(scrollPos);
	}

	/// <summary>
	/// Equips a tapped collection card into the first empty unlocked slot. Null cards return false.
	/// During a tutorial, any card other than the required one is refused with a dialog.
	/// </summary>
	public bool DeckCardSelected(FCardDisplay card, out Vector2 outPos)
	{
		outPos = Vector2.zero;
		FPlayer human = null;

		if (card == null || card.Card == null) 
		{
			return false;
		}

        if (mIsShowingTutorial && mTapCard != null && !mTapCard.Equals(card.Card))
        {
            FApp.HUD.OpenOkDialog(FLoc.GetString("HeroPicker.RequiredCardNotSelected.Title"), FLoc.Format("HeroPicker.RequiredCardNotSelected.Body", mTapCard.VisibleName));
            return false;
        }
		
        // The info panel opens, or closes if the same card is tapped again, before any equip
        // checks.
        OpenPlayerHeroPanel(card);

		human = FApp.HUD.PagePreGame.HumanPlayer;
		// An already equipped card only plays a sound. Locked cards play the fail sound, and cards
		// with no player-card entry return false.
		if (human.EquippedCards.ContainsValue(card.Card))
		{
			FApp.SoundManager.PlaySoundSet("UI_VO_Slide_Out");
			// Card already equipped
			return true;
		}

		// Cards or boosters they don't have are generally not tappable
		if (!FApp.PlayerData.IsCardUnlocked(card.Card.Name))
		{
			FApp.SoundManager.PlaySoundSet("UIFail");
			return true;
		}

		if (human != null)
		{
			// equip card
			FPlayerCard playerCardData = null;
			FApp.PlayerData.CardsUnlocked.TryGetValue(card.Card.Name, out playerCardData);
			if (playerCardData == null)
			{
				return false;
			}

			int index = -1;

			// find empty slot
			if (index == -1)
			{
				// An empty slot is a key in EquippedCards whose value is null. Only keys below the
				// unlocked count qualify, and the first such key is used.
				foreach (KeyValuePair<int, FCard> kvp in human.EquippedCards)
				{
					if (kvp.Value == null && kvp.Key < FApp.PlayerData.NumCardSlotsUnlocked)
					{
						index = kvp.Key;
						break;
					}
				}
			}

			if (index >= 0)
			{
                // see if card is consumable and we need to buy it
                if (card.Card.Consumable)
                {
                    // A consumable the player has none of is not equipped. Instead, a yes/no
                    // dialog offers to buy it. This page's ConfirmConsumableBuy is subscribed to
                    // the HUD's ConfirmConsumableBuyEvent.
                    if (card.Card.GetCount(human) <= 0)
                    {
                        FApp.SoundManager.PlaySoundSet("UIFail");

                        FApp.HUD.OpenYesNoDialog(
                            FLoc.Format("BuyConsumableCard.Title.JIT", card.Card.VisibleName),
                            FLoc.Format("BuyConsumableCard.Body", card.Card.VisibleName, card.Card.CostToBuy),
                            FLoc.GetString("YesButton"),
                            () => FApp.HUD.ConfirmConsumableBuy(card.Card),
                            FLoc.GetString("NoButton"));
                        return false;
                    }
                }

                human.EquipCard(card.Card, index);
				// Both lists are rebuilt, then the tapped card glows.
				FApp.HUD.PagePreGame.EnableHumanCards(human, card.Card);
				RefreshDeck();

				card.EnableGlow();
                return true;
			}
			else
			{
                // With no empty unlocked slot the collection is only refreshed, and a sound plays.
                RefreshDeck();
				FApp.SoundManager.PlaySoundSet("UI_VO_Slide_Out");
			}
		}
        return true;
	}

    /// <summary>
    /// Equips the bought card into the first empty unlocked slot and rebuilds both lists. Does
    /// nothing without a human player or a free slot.
    /// </summary>
    protected void ConfirmConsumableBuy(FCard card)
    {
        if (HumanPlayer == null)
        {
            return;
        }
        // find empty slot
        int index = -1;
        if (index == -1)
        {
            foreach (KeyValuePair<int, FCard> kvp in HumanPlayer.EquippedCards)
            {
                if (kvp.Value == null && kvp.Key < FApp.PlayerData.NumCardSlotsUnlocked)
                {
                    index = kvp.Key;
                    break;
                }
            }
        }

        if (index >= 0)
        {
            // Assume we already bought our consumable card
            HumanPlayer.EquipCard(card, index);
            FApp.HUD.PagePreGame.EnableHumanCards(HumanPlayer, card);
            RefreshDeck();
        }
    }
	
	/// <summary>
	/// Returns to the meta map: it removes the game page, destroys the world, stops any tutorial,
	/// and slides the meta map in under the loading page if it is not showing. The focus level is
	/// the stored boat FvP level, then the current level, then a fixed fallback level. The server
	/// game is cancelled last.
	/// </summary>
	protected void BackOut()
	{
		FApp.HUD.RemovePage(FApp.HUD.PageGame);
        if (FApp.World != null)
        {
            FApp.DestroyWorld();
        }

		// In case they have within a tutorial, we just need to stop the tutorial speech
        FinishTutorial();
		
        if (!FApp.HUD.PageMetaMap.On)
        {
			FApp.HUD.PushPageUnder(FApp.HUD.PageMetaMap, FApp.HUD.PageLoading);

			// Reset to the level we last started on FvP of
			if (FUtil.Valid(FApp.PlayerData.BoatFVPLevel))
			{
				FApp.HUD.PageMetaMap.FocusOnLevel(FApp.CampaignManager.GetLevel(FApp.PlayerData.BoatFVPLevel), false, false, 0.45f);
			}
			else if (LevelToStart != null)
			{
				FApp.HUD.PageMetaMap.FocusOnLevel(LevelToStart, false, false, 0.45f);
			}
            else
            {
                // NOTE - this really shouldn't happen - it would indicate that we are using some other backend 
                // method of selecting PVP opponents or that we are trying to play something for which we don't have
                // the correct entry point

                // temp force focus to a FVP level for now so it doesn't look dumb
                FCampaignLevel level = FApp.CampaignManager.GetLevel("MapTempFVP");
                if (level != null)
                {
                    FApp.HUD.PageMetaMap.FocusOnLevel(level, false, false, 0.45f);
                }
            }
		}
        FServer.Game.CancelGame();
	}
	
	protected void HandleBackButton(FUIButton button, FTouch touch)
	{
		// The back action finishes in OnLoadPageFinishedForBack once the loading page has covered
		// the screen.
		FApp.HUD.PageLoading.HandleLoadTransitionComplete -= OnLoadPageFinishedForBack;
		FApp.HUD.PageLoading.HandleLoadTransitionComplete += OnLoadPageFinishedForBack;

        FApp.HUD.PushPage(FApp.HUD.PageLoading);
		FApp.SoundManager.PlaySoundSet("UIButton");

	}

	/// <summary>
	/// A one-shot handler: it unsubscribes itself, returns to the map, and transitions this dialog
	/// out.
	/// </summary>
	protected void OnLoadPageFinishedForBack()
	{
		FApp.HUD.PageLoading.HandleLoadTransitionComplete -= OnLoadPageFinishedForBack;

		BackOut();
		TransitionOut(mDialog);
	}

    protected void HandlePlayButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        // Checks before starting: every required card that CardManager resolves must be equipped,
        // and the hand must pass the same rule RefreshDeck uses for the button.
        if (HumanPlayer != null)
        {
            if ((LevelToStart != null) && (LevelToStart.RequiredHumanCards.Count > 0))
            {
                // check the required hand:
                FCard card = null;
                foreach (string requiredCard in LevelToStart.RequiredHumanCards)
                {
                    card = FApp.CardManager.GetCard(requiredCard);
                    if ((card != null) && (!HumanPlayer.IsCardEquipped(card)))
                    {
                        FApp.HUD.OpenOkDialog(FLoc.GetString("HeroPicker.RequiredCardNotSelected.Title"), FLoc.Format("HeroPicker.RequiredCardNotSelected.Body", card.VisibleName));
                        return;
                    }
                }
            }


            // check to see if we have a valid hand
            bool validHand = true;
            if (FConfig.UseCardManaCost)
            {
                if (HumanPlayer.GetNumValidEquippedCards() < FApp.PlayerData.NumCardSlotsUnlocked)
                {
                    validHand = false;
                }
            }
            else
            {
                if (HumanPlayer.GetNumValidEquippedCards() <= 0)
                {
                    validHand = false;
                }
            }

            if (!validHand)
            {
                CenterScreenMessage(FLoc.GetString("HeroPicker.HeroesNotFull.Body"), Color.white, 2f);
                return;
            }
			
			// We have an empty slot that they can use with available cards
			if (HumanPlayer.GetNumValidEquippedCards() < FApp.PlayerData.NumCardSlotsUnlocked && FApp.PlayerData.CardsUnlocked.Count >= FApp.PlayerData.NumCardSlotsUnlocked)
			{
				FApp.HUD.OpenYesNoDialog(FLoc.GetString("UnusedHeroes.Title"), FLoc.GetString("UnusedHeroes.Body"), FLoc.GetString("YesButton"), TestLoading, FLoc.GetString("NoButton"), null, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1);
				return;
            }
        }

        TestLoading();
    }

    /// <summary>
    /// The message combines the mana cost to play with the current and maximum mana.
    /// </summary>
    protected void HandlePlayCostButton(FUIVisualText visualTextButton, FTouch touch)
    {
        string body = FLoc.Format("HeroPicker.PlayCost.Body", FApp.PlayerVariables.ManaCostToPlay);

        int mana = FApp.PlayerData.GetResourceAmount(FApp.ResourceManager.ResourceIDs.Mana);
        int maxMana = FApp.PlayerData.GetResourceMax(FApp.ResourceManager.ResourceIDs.Mana);
        body += "\n\n" + FLoc.Format("MMResources.MaxInfo", mana, maxMana);

        FApp.HUD.OpenOkDialog(FLoc.GetString("HeroPicker.PlayCost.Title"), body);
    }

    protected void HandleGemCountButton(FUIVisualText visualTextButton, FTouch touch)
    {
        FApp.HUD.OpenOkDialog(FLoc.GetString("MMResources.Gems.Title"), FLoc.GetString("MMResources.Gems.Body"));
    }

    /// <summary>
    /// Pays the gems. On success it optionally spends all remaining mana, starts loading and
    /// returns true. Otherwise it offers the store's gems tab and returns false.
    /// </summary>
    protected bool ConfirmGemSkip(int gems, bool spendRemainingMana)
    {
        if (FApp.PlayerData.PayCost(FApp.ResourceManager.ResourceIDs.Gems, gems))
        {
            if (spendRemainingMana)
            {
                FApp.PlayerData.PayCost(FApp.ResourceManager.ResourceIDs.Mana, FApp.PlayerData.GetResourceAmount(FApp.ResourceManager.ResourceIDs.Mana));
            }
            TestLoading();

            return true;
        }
        
        FApp.HUD.OpenOkDialog(FLoc.GetString("GemSkip.NotEnoughGems.Title"), FLoc.GetString("GemSkip.NotEnoughGems.Body"), delegate() {
            FApp.HUD.PageStore.OpenToTab("Gems");
        });
        return false;
    }

    /// <summary>
    /// Shows the loading page and finishes in OnLoadPageFinished. If the loading page is already
    /// showing, the level starts right away.
    /// </summary>
    protected void TestLoading()
    {
        if (!FApp.HUD.PageLoading.On)
        {
            FApp.HUD.PageLoading.HandleLoadTransitionComplete -= OnLoadPageFinished;
			FApp.HUD.PageLoading.HandleLoadTransitionComplete += OnLoadPageFinished;
            
            FApp.HUD.PushPage(FApp.HUD.PageLoading);
        }
        else
        {
            ContinuePlayButtonStuff();
        }
    }

	protected void OnLoadPageFinished()
	{
		FApp.HUD.PageLoading.HandleLoadTransitionComplete -= OnLoadPageFinished;

		// After a one-frame delay, the dialog transitions out and then the level starts, in that
		// order.
		FNodeActionSequence seq = new FNodeActionSequence(new FNodeAction[]
		{
			new FNodeActionDelayFrame(1),
			new FNodeActionCallMethod(() => { TransitionOut(mDialog); }),
			new FNodeActionCallMethod(() => { ContinuePlayButtonStuff(); })
		});
		AddAction(seq);
	}

    protected void ContinuePlayButtonStuff(bool checkForCollection = true)
	{
        // Writes the human's civ, cards and any ambassador into the human params, then replaces
        // the world with the chosen level. HumanPlayer and its civ must be set.
        FinishTutorial();

		FApp.PlayerData.LastCivPlayed = HumanPlayer.Civ.Name;
		FPlayerParams human = FApp.GameParams.GetHumanParams();
        if (human != null)
		{
            human.CivName = HumanPlayer.Civ.Name;
            human.SetEquippedCards(HumanPlayer.EquippedCards);

			if (mAmbassadorCard != null)
			{
				human.EquippedAmbassador = mAmbassadorCard.CardName;
				human.AmbassadorCardXP = mAmbassadorCard.XP;
			}
		}

		// The map subtype is read before DestroyWorld, because the level restart needs the same
		// subtype.
		FWorld.MapSubtype type = FWorld.MapSubtype.None;

		if (FApp.World != null)
		{
			type = FApp.World.MapType;
		}


		FApp.DestroyWorld();
        FApp.StartLevel(LevelToStart, type, FApp.GameParams);
		
		// The game page goes under the loading page, so it is in place when loading fades out.
		FApp.HUD.PushPageUnder(FApp.HUD.PageGame, FApp.HUD.PageLoading);		
	}

    public FCiv GetHumanCiv()
    {
        if (HumanPlayer != null)
        {
            return HumanPlayer.Civ;
        }
        return null;
    }

	/// <summary>
	/// A toggle: an equipped ambassador is cleared and the human list rebuilt; otherwise the
	/// ambassador picker page opens. Returns false with no position. The parameterless overload
	/// below does the same thing.
	/// </summary>
	public bool AmbassadorSlotSelected(FCardDisplay card, out Vector2 outPos) 
	{
        outPos = Vector2.zero;
        if (mAmbassadorCard != null) 
		{
			mAmbassadorCard = null;
			EnableHumanCards(HumanPlayer);
		}
        else 
		{
			FApp.HUD.PushPage(FApp.HUD.PagePickAmbassador);
		}
        return false;
    }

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

    public override void ResizeChildren()
    {
        // The collection list's scroll position is saved and restored around the base resize, so
        // relayouts do not move it.
        Vector2 scrollPos = Vector2.zero;
        if (mDeckList != null)
        {
            scrollPos = new Vector2(mDeckList.ScrollPosition.x, mDeckList.ScrollPosition.y);
        }
	
        base.ResizeChildren();
		
        if (mDeckList != null)
        {
            mDeckList.SetScrollPosition(scrollPos);
        }
    }

	protected void OpenPlayerHeroPanel(FCardDisplay card) 
	{
        // Tapping the card whose panel is already open for the human closes the panel instead.
        if (mHeroInfoPanel != null && mHeroInfoPanel.Player == HumanPlayer && mHeroInfoPanel.Card == card.Card)
        {
            // they selected the same card again so just close it
            CleanupHeroPanel();
            return;
        }
        

        // add collider for close
        if (mHeroPanelCollider == null)
        {
            mHeroPanelCollider = new FUICollider("HeroPanelCollider");
        }
        // A screen-sized collider is moved to the bottom of the dialog so it sits behind the
        // panel, and releasing anywhere else closes the panel.
        mHeroPanelCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mHeroPanelCollider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
        mHeroPanelCollider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
        mHeroPanelCollider.SignalRelease -= HandleCleanupPress;
        mHeroPanelCollider.SignalRelease += HandleCleanupPress;
        mDialog.AddChild(mHeroPanelCollider);
        mHeroPanelCollider.MoveToBottom();

        if (mHeroInfoPanelNode == null)
        {
            mHeroInfoPanelNode = new FNode("HeroPanelInfoNode");
        }
        mHeroInfoPanelNode.AddSimpleConstraintX(FHeroInfoPanel.cInfoPanelSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
        mHeroInfoPanelNode.AddSimpleConstraintY(FHeroInfoPanel.cInfoPanelSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
        mDialog.AddChild(mHeroInfoPanelNode);

        if (mHeroInfoPanel == null)
        {
            mHeroInfoPanel = new FHeroInfoPanel("HeroInfoPanel");
        }
        // The panel is placed 5 to the right of the human card panel. Its vertical position is
        // then set from the tapped card.
        mHeroInfoPanel.AddSimpleConstraintX(FHeroInfoPanel.cInfoPanelSize.x, mPlayerCardNode, FNode.Sides.Right, FNode.Sides.Left, 5f);
        mHeroInfoPanel.AddSimpleConstraintY(FHeroInfoPanel.cInfoPanelSize.y, null, FNode.Sides.Top, FNode.Sides.Top);
        mHeroInfoPanelNode.AddChild(mHeroInfoPanel);
        mHeroInfoPanel.Refresh(card.Card, HumanPlayer);
		ResizeChildren();
        PositionHeroInfoPanel(card);
		
	}

    protected void OpenOpponentHeroPanel(FCardDisplay card)
	{
        // Mirrors OpenPlayerHeroPanel for the AI. This version plays the slide-in sound and sets
        // the node size directly. The panel is placed 5 to the left of the AI card panel.
        if (mHeroInfoPanel != null && mHeroInfoPanel.Player == AIPlayer && mHeroInfoPanel.Card == card.Card)
        {
            // they selected the same card again so just close it
            CleanupHeroPanel();
            return;
        }

        FApp.SoundManager.PlaySoundSet("UI_VO_Slide_In");

        // add collider for close
        if (mHeroPanelCollider == null)
        {
            mHeroPanelCollider = new FUICollider("HeroPanelCollider");
        }
        mHeroPanelCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mHeroPanelCollider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
        mHeroPanelCollider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
        mHeroPanelCollider.SignalRelease -= HandleCleanupPress;
        mHeroPanelCollider.SignalRelease += HandleCleanupPress;
        mDialog.AddChild(mHeroPanelCollider);
        mHeroPanelCollider.MoveToBottom();

        if (mHeroInfoPanelNode == null)
        {
            mHeroInfoPanelNode = new FNode("HeroPanelInfoNode");
        }
        mHeroInfoPanelNode.Width = FHeroInfoPanel.cInfoPanelSize.x;
        mHeroInfoPanelNode.Height = FHeroInfoPanel.cInfoPanelSize.y;
        mDialog.AddChild(mHeroInfoPanelNode);

        if (mHeroInfoPanel == null)
        {
            mHeroInfoPanel = new FHeroInfoPanel("HeroInfoPanel");
        }
        mHeroInfoPanel.AddSimpleConstraintX(FHeroInfoPanel.cInfoPanelSize.x, mAICardNode, FNode.Sides.Left, FNode.Sides.Right, -5f);
        mHeroInfoPanel.AddSimpleConstraintY(FHeroInfoPanel.cInfoPanelSize.y, null, FNode.Sides.Top, FNode.Sides.Top);
        mHeroInfoPanelNode.AddChild(mHeroInfoPanel);
        mHeroInfoPanel.Refresh(card.Card, AIPlayer);
		ResizeChildren();
        PositionHeroInfoPanel(card);
    }

    /// <summary>
    /// Centres the info panel node on the tapped card's screen Y, then shifts it to stay on screen
    /// and clear the 123-unit top bar. With a screen height of 768, a panel 600 tall and the card
    /// at -200, the first test is 384 - 200 - 300 = -116, so the centre rises to -84.
    /// </summary>
    protected void PositionHeroInfoPanel(FCardDisplay card)
    {
        float centerOfCard = card.ScreenConcatenatedMatrix.ty;
        float halfScreenHeight = Futile.Screen.Height * 0.5f;

        float infoPanelTop = halfScreenHeight + centerOfCard - (FHeroInfoPanel.cInfoPanelSize.y * 0.5f);
        if (infoPanelTop < 0f)
        {
            // the top of the info panel is too low to scoot it down to be centered at 
            // the card level so scoot it up a bit
            centerOfCard -= infoPanelTop;
        }
        else
        {
            // account for top bar UI
            float topBarUIHeight = 123f;

            // With the card at 200, the first test gives 284, which passes, and this one gives
            // -384 + 200 + 300 + 123 = 239, so the centre drops to -39.
            float infoPanelBottom = -halfScreenHeight + centerOfCard + (FHeroInfoPanel.cInfoPanelSize.y * 0.5f) + topBarUIHeight;
            if (infoPanelBottom > 0f)
            {
                // the info panel would reach under the top bar UI so scoot it down a bit
                centerOfCard -= infoPanelBottom;
            }
        }

        mHeroInfoPanelNode.Position = new Vector2(mHeroInfoPanelNode.Position.x, centerOfCard);
        mHeroInfoPanelNode.ResizeChildren();

        // hack so the stupid deck list isn't on top of the hero panel popup
        mDialog.MoveToTop();
        ClearPopups();
    }

    protected void ConfirmUpgrade(FCard card)
    {
        // Rebuilds both lists after a confirmed upgrade so the new levels and costs show.
        EnableHumanCards(HumanPlayer);
        RefreshDeck();
    }

    protected void HandleCleanupPress(FUICollider collider, FTouch touch)
    {
        CleanupHeroPanel();
    }

    public void CleanupHeroPanel()
    {
        // The close sound plays only if a panel was open. All three nodes are destroyed and set to
        // null, so the next open rebuilds them.
        if (mHeroInfoPanel != null)
        {
            FApp.SoundManager.PlaySoundSet("UI_VO_Slide_Out");
        }
        FNode.Cleanup(mHeroInfoPanel);
        mHeroInfoPanel = null;

        FNode.Cleanup(mHeroInfoPanelNode);
        mHeroInfoPanelNode = null;

        FNode.Cleanup(mHeroPanelCollider);
        mHeroPanelCollider = null;
    }
	
	/// <summary>
	/// Behaves exactly like the on-screen back button, then returns true.
	/// </summary>
	public override bool HandleAndroidBackButton()
	{
		FApp.HUD.PageLoading.HandleLoadTransitionComplete -= OnLoadPageFinishedForBack;
		FApp.HUD.PageLoading.HandleLoadTransitionComplete += OnLoadPageFinishedForBack;
        FApp.HUD.PushPage(FApp.HUD.PageLoading);
		FApp.SoundManager.PlaySoundSet("UIButton");
        return true;
	}

    public void StartTutorial()
    {
        if (LevelToStart != null)
        {

            PickerTutorialStoryEvent tutorialStory = null;

            // If a tutorial is already running, an error is logged and that tutorial is finished;
            // no new one starts.
            if (mIsShowingTutorial)
            {
                Debug.LogError("Starting new tutorial when one is already running!");
                FinishTutorial();
            }
            else
            {
                List<FStoryEvent> storyAsLists = new List<FStoryEvent>();
                foreach (PickerTutorialStoryEvent story in LevelToStart.HeroPickerTutorialStoryEvents)
                {
                    storyAsLists.Add(story);
                }

                // The popup is shown and subscribed through a queued action, so it opens on a
                // later update, not during this call.
                FNodeActionCallMethod showPopup = new FNodeActionCallMethod(delegate()
                {                    
                    FApp.HUD.PageStoryPopup.ShowStoryEvent(storyAsLists);
                    FApp.HUD.PushPage(FApp.HUD.PageStoryPopup);
                    FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleTutorialAdvanced;
                    FApp.HUD.PageStoryPopup.StoryAdvanced += HandleTutorialAdvanced;
                    FApp.HUD.PageStoryPopup.StoryComplete -= HandleTutorialComplete;
                    FApp.HUD.PageStoryPopup.StoryComplete += HandleTutorialComplete;
                }, false);

                FNodeActionContainer sequence = new FNodeActionSequence();
                sequence.AddAction(showPopup);
                AddAction(sequence);

                // The first event must be a picker tutorial event naming a card, with a negative
                // slot. Anything else logs an error and finishes the tutorial.
                tutorialStory = LevelToStart.HeroPickerTutorialStoryEvents[0] as PickerTutorialStoryEvent;
                if (tutorialStory == null)
                {
                    Debug.LogError("invalid tutorial event!");
                    FinishTutorial();
                    return;
                }

                mIsShowingTutorial = true;
                // The first flash comes one second after each tutorial step starts.
                mShowTapTimer = 1f;

                if (tutorialStory.mSlot < 0)
                {
                    mTapCard = FApp.CardManager.GetCard(tutorialStory.mCardName);
                    FindTapPosition(mTapCard);
                    mDoSlotTap = false;
                }
                else
                {
                    Debug.LogError("invalid tutorial event!");
                    FinishTutorial();
                    return;
                }
            }
        }
        else
        {
            FinishTutorial();
        }
    }

    /// <summary>
    /// Clears the flash on the previous target, then looks up the named card's panel in the
    /// collection list. RefreshDeck must have filled the list first.
    /// </summary>
    protected void FindTapPosition(FCard card)
    {
        if (mTapCardSlot != null)
        {
            mTapCardSlot.Card.ClearFlash();
        }

        mTapCardSlot = null;
        if (card != null)
        {
            // try to find card slot first
            for (int i = 0; i < mDeckList.GetNumItems(); i++)
            {
                FCardSlotPanel item = mDeckList.GetItem(i) as FCardSlotPanel;
                if (item != null && item.Card.Card.Name == card.Name)
                {
                    mTapCardSlot = item;
                    break;
                }
            }

            if (mTapCardSlot != null)
            {
                // The screen position is taken from the panel's screen matrix translation.
                mSlotTapPosition.x = mTapCardSlot.ScreenConcatenatedMatrix.tx;
                mSlotTapPosition.y = mTapCardSlot.ScreenConcatenatedMatrix.ty;
            }
        }
    }

    /// <summary>
    /// Resets every tutorial field, drops both story subscriptions and removes the popup page. It
    /// runs even when no tutorial is active, since BackOut and ContinuePlayButtonStuff call it
    /// every time.
    /// </summary>
    public void FinishTutorial()
    {
        // in case we have to abort early
        mIsShowingTutorial = false;
        mTapCard = null;
        mTapCardSlot = null;

        FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleTutorialAdvanced;
        FApp.HUD.PageStoryPopup.StoryComplete -= HandleTutorialComplete;
        FApp.HUD.RemovePage(FApp.HUD.PageStoryPopup);
    }

    /// <summary>
    /// Each advanced event must be a picker tutorial event with a negative slot. It retargets the
    /// required card and restarts the one-second flash timer; any other event ends the tutorial.
    /// </summary>
    protected void HandleTutorialAdvanced(FStoryEvent storyEvent)
    {
        if (LevelToStart != null && storyEvent != null)
        {
            PickerTutorialStoryEvent tutorialStory = null;
            tutorialStory = storyEvent as PickerTutorialStoryEvent;

            if (tutorialStory == null)
            {
                FinishTutorial();
                return;
            }

            mIsShowingTutorial = true;
            mShowTapTimer = 1f;

            if (tutorialStory.mSlot < 0)
            {
                mTapCard = FApp.CardManager.GetCard(tutorialStory.mCardName);
                FindTapPosition(mTapCard);
                mDoSlotTap = false;
            }
            else
            {
                Debug.LogError("invalid tutorial event!");
                FinishTutorial();
                return;
            }
        }
    }

    protected void HandleTutorialComplete()
    {
        FinishTutorial();
    }

    protected void HandleManaButton(FUIButton button, FTouch touch)
    {
        // Explains mana in a dialog and plays the gem selection sound.
        FApp.HUD.OpenOkDialog(FLoc.GetString("MMResources.Mana.Title"), FLoc.GetString("MMResources.Mana.Body"));
        FApp.SoundManager.PlaySoundSet("UI_Gem_Select");
    }

    /// <summary>
    /// Passes the new mana amount from player data to UpdateMana whenever the mana-changed event
    /// fires.
    /// </summary>
    protected void HandleManaChanged()
    {
        UpdateMana(FApp.PlayerData.Mana);
    }

    protected void UpdateMana(int mana)
    {
    }
}
