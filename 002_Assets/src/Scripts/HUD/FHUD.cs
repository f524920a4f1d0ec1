using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Valleza.Analytics.Events;
using Valleza.Server;

/// <summary>
/// Owns the UI page stack. Index 0 of mPageStack is the bottom page and the last entry is the top;
/// the UI stage's child order follows the same order.
/// </summary>
public class FHUD : MonoBehaviour {

	protected static int counter = 0;

	//--------------------------------------------------------------
	// Properties
	//--------------------------------------------------------------

	//--------------------------------------------------------------
	// these UI pages are all created at creation time and managed via a stack
	public FPageGame PageGame { get; set; } // game active page
	public FPagePause PagePause { get; set; } // pause dialog
	public FPagePauseMini PagePauseMini { get; set; } // pause mini dialog
	public FPageMainMenu PageMainMenu { get; set; } // main menu dialog
	public FPageGameOver PageGameOver { get; set; } // game over dialog
	public FPageDebug PageDebug { get; set; } // debug dialog
	public FPageOptions PageOptions { get; set; } // options dialog
	public FPageOptionsDebug PageOptionsDebug { get; set; } // debug dialog
	public FPagePreGame2 PagePreGame { get; set; } // pre game dialog
	public FPageUpgradeDialog PageUpgradeDialog { get; set; }
    public FPageFVPPreGame PageFVPPreGame { get; set; } // fvp pre game dialog
	public FPageMetaMap PageMetaMap { get; set; } // new game scene
	public FPageStore PageStore { get; set; } // new game scene
	public FPageRateApp PageRateApp { get; set; } // new game scene
	public FPageHouseAd PageHouseAd { get; set; } // new game scene
	public FPageWaitingForAd PageWaitingForAd { get; set; } // new game scene
	public FPageNews PageNews { get; set; } // new game scene
	public FPageAbout PageAbout { get; set; } // about page
	public FPageLoading PageLoading { get; set; } // new game scene
	public FPageCredits PageCredits { get; set; }// new game scene
	public FPageDeck PageDeck { get; set; } // new game scene
	public FPageCardDetail PageCardDetail { get; set; } // new game scene
	public FPageBuildingDetail PageBuildingDetail { get; set; } // new game scene
	public FPagePickAmbassador PagePickAmbassador { get; set; } // new game scene
	public FPageComic PageComic { get; set; }// new game scene
	public FPageLeaderboards PageLeaderboards { get; set; } // new game scene
    public FPageStoryPopup PageStoryPopup { get; set; } // new game scene
	public FPageAttacks PageAttacks { get; set; } // attacks page
    public FPageEvents PageEvents { get; set; } // new game scene
    public FPageGuilds PageGuilds { get; set; } // new game scene
	public FPageTowerDialog PageTowerDialog { get; set; } // new game scene
    public FPageOkDialog WaitDialog { get; set; } // special OK dialog used to display a waiting spinner
	public FPageBuilderStore PageBuilderStore { get; set; }
	public FPageHeroesStore PageHeroesStore { get; set; }
	public FPageBuildingUpgrade PageBuildingUpgrade { get; set; }
	public FPageInventory PageInventory { get; set; }
	public FPageHeroes PageHeroes { get; set; }
	public FPageCrafting PageCrafting { get; set; }
	public FPageCraftingPackOpen PageCraftingPackOpen { get; set; }
	public FPageRecipeDetails PageRecipeDetails { get; set; }
	public FPageWorkOrderStore PageWorkOrderStore { get; set; }
	public FPageBattlegroundEditor PageBattlegroundEditor  { get; set; }
	public FPageBattlegroundStore PageBattlegroundStore { get; set; }
	public FPageAttackDetails PageAttackDetails { get; set; }
	public FPageCelebrateHeroUpgrade PageCelebrateHeroUpgrade { get; set; }
	public FPageShowHeroStats PageShowHeroStats { get; set; }
	public FPageUnitDetailPanel PageUnitDetailPanel { get; set; }
	//--------------------------------------------------------------

	//--------------------------------------------------------------
	// Events
	//--------------------------------------------------------------
	public event Action<FCard> ConfirmUpgradeEvent;
	public event Action RefreshAmbassadorEvent;
    public event Action <FCard> ConfirmConsumableBuyEvent;
	//--------------------------------------------------------------

	//--------------------------------------------------------------
	// Top page on the page stack, returns null if there are no pages
	public FUIPage TopPage {
		get {
			// Null before Start has built the stack, and when the stack is empty.
			if (mPageStack == null || mPageStack.Count <= 0)
			{
				return null;
			}
			return (mPageStack[mPageStack.Count - 1]);
		}
	}
	//--------------------------------------------------------------
	public bool PageOpen (FUIPage page)
	{
		// Needs the stack built by Start.
		return(mPageStack.Contains(page));
	}
	//--------------------------------------------------------------
	
	//--------------------------------------------------------------
	// For the deck button since it's low resolution images, we base
	// the size on the display size
	public static float DefaultMetamapButtonHeight
	{
		get {
			// Phone-sized screens get a taller button: 108 against 81.
			if (FHUD.isPhone()) {
				return(108);
			}
			return(81);
		}
	}
	//--------------------------------------------------------------

	public static float DefaultButtonHeight = 72;

	public static string DefaultButtonBGImage = "InnerButtonBlue.png";
	public static string DefaultButton1BGImage = "OuterButtonGreen.png";
	public static string DefaultButton2BGImage = "OuterButtonRed.png";

	public static string DefaultTitleFontStyle = "DefaultTitleStyle";
	public static string DefaultStrokeTitleFontStyle = "DefaultTitleStrokeStyle";
	public static string DefaultFontStyle = "DefaultStyle";
	public static string DefaultStrokeFontStyle = "DefaultStrokeStyle";
	public static string DefaultButtonFontStyle = "DefaultTitleStyle";
	public static string DefaultCleanFontStyle = "DefaultCleanStyle";
	
	public static float DefaultButtonPtSize = 36;
	//--------------------------------------------------------------

	//--------------------------------------------------------------
	public static Color DefaultColor1 {
		// Each access parses the hex string into a new Color.
		get { return (FUtil.ColorFromHex("ffcc00"));}
	}
	public static Color DefaultColor2 {
		get { return (FUtil.ColorFromHex("fce175"));}
	}
	//--------------------------------------------------------------
	
	//--------------------------------------------------------------
	public static Color DefaultErrorMessageColor {
		get { return FUtil.ColorFromHex("ff8888"); }
	}

	public static float DefaultErrorMessageDuration = 3;
	//--------------------------------------------------------------

	//--------------------------------------------------------------
	public static string DragonSpriteName = "VectorBox06Dragon.png";
	public static Vector2 DragonSpriteSize = new Vector2(256, 224);
	public static Vector2 DragonSpriteOffset = new Vector2(12, 11);
	//--------------------------------------------------------------

	//--------------------------------------------------------------
	public FStage UIStage {
		get { return mUIStage; }
	}
	//--------------------------------------------------------------

	//--------------------------------------------------------------
	public bool Initialized
	{
		get {return (mInitialized);}
	}
	//--------------------------------------------------------------

	//--------------------------------------------------------------
	public bool Landscape {
		get { return Futile.Screen.IsLandscape;}
	}
	
	public bool Portrait {
		get { return Futile.Screen.IsPortrait;}
	}
	//--------------------------------------------------------------
	
	//--------------------------------------------------------------
	public bool IsCommandDown {
		get { return(Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand));}
	}
	
	public bool IsAltDown {
		get { return(Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt));}
	}
	
	public bool IsShiftDown {
		// Also true while the debug page's shift toggle is on; PageDebug is null when there is no
		// "Debug" stage.
		get { return(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) || (FApp.HUD.PageDebug != null && FApp.HUD.PageDebug.IsShiftToggledOn));}
	}
	
	public bool IsLeftShiftDown {
		get { return(Input.GetKey(KeyCode.LeftShift));}
	}
	
	public bool IsRightShiftDown {
		get { return(Input.GetKey(KeyCode.RightShift));}
	}
	
	public bool IsControlDown {
		get { return(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl));}
	}
	
	public bool IsLeftControlDown {
		get { return(Input.GetKey(KeyCode.LeftControl));}
	}
	
	public bool IsRightControlDown {
		get { return(Input.GetKey(KeyCode.RightControl));}
	}
	//--------------------------------------------------------------
	
	//--------------------------------------------------------------
	// Fields
	//--------------------------------------------------------------
	protected FStage mUIStage;
	protected FStage mDebugStage;
	
	protected List<FUIPage> mPageStack;
	
	protected bool mInitialized;
	
	protected bool mCheckDebugInput;
	
	protected FNode mRainFX;
	protected FAudioHelper mRainSounds;
	//--------------------------------------------------------------

	//--------------------------------------------------------------
	// Unity MonoBehavior API
	//--------------------------------------------------------------
	void Awake ()
	{
		// Stays false until Start has built all the pages.
		mInitialized = false;
	}
	
	//--------------------------------------------------------------
	// Initialize
	void Start ()
	{
		// Debug input is checked only when running in the editor.
		if (Application.isEditor) {
			mCheckDebugInput = true;
		} else {
			mCheckDebugInput = false;
		}
		
		// Debug pages come first so that ShowFPS below has a PageDebug to talk to. With no "Debug"
		// stage, PageDebug stays null and ShowFPS does nothing.
		mDebugStage = Futile.GetStage("Debug");
		CreateDebugPages();

		ShowFPS(false);
		
		mUIStage = Futile.GetStage("UI");
	
		// create all the pages and manage on stack
		CreateUIPages();
		
		// Set last, after every page exists.
		mInitialized = true;
	}
	//--------------------------------------------------------------
	
	//--------------------------------------------------------------
	protected void CreateUIPages()
	{
		// Pages are built and initialized here but not pushed or added to the stage; they appear
		// only once PushPage is called with them.
		mPageStack = new List<FUIPage>();
		
		//-----------------------
		PageGame = new FPageGame("PageGame");
		PageGame.Initialize();
		
		//-----------------------
		PageGameOver = new FPageGameOver("GameOver");
		PageGameOver.Initialize();
		
		//-----------------------
		PageMainMenu = new FPageMainMenu("MainMenu");
		PageMainMenu.Initialize();

		//-----------------------
		PagePause = new FPagePause("Pause");
		PagePause.Initialize();
		
		PagePauseMini = new FPagePauseMini("PauseMini");
		PagePauseMini.Initialize();

		//-----------------------
		PageOptions = new FPageOptions("Options");
		PageOptions.Initialize();
		
		PageOptionsDebug = new FPageOptionsDebug("Debug");
		PageOptionsDebug.Initialize();
		
		//-----------------------
		PagePreGame = new FPagePreGame2("PreGame");
		PagePreGame.Initialize();
		
		//-----------------------
		PageUpgradeDialog = new FPageUpgradeDialog("UpgradeDialog");
		PageUpgradeDialog.Initialize();

        PageFVPPreGame = new FPageFVPPreGame("FVPPreGame");
        PageFVPPreGame.Initialize();

		//-----------------------
		PageMetaMap = new FPageMetaMap("MetaMap");
		PageMetaMap.Initialize();
		
		//-----------------------
		PageStore = new FPageStore("Store");
		PageStore.Initialize();

		//-----------------------
		PageRateApp = new FPageRateApp();
		PageRateApp.Initialize();

		//-----------------------
		PageHouseAd= new FPageHouseAd();
		PageHouseAd.Initialize();

		//-----------------------
		PageWaitingForAd= new FPageWaitingForAd();
		PageWaitingForAd.Initialize();

		//-----------------------
		PageNews= new FPageNews();
		PageNews.Initialize();

		//-----------------------
		PageAbout = new FPageAbout();
		PageAbout.Initialize();

		//-----------------------
		PageLoading = new FPageLoading();
		PageLoading.Initialize();

		//-----------------------
		PageCredits = new FPageCredits();
		PageCredits.Initialize();

		//-----------------------
		PageDeck = new FPageDeck();
		PageDeck.Initialize();
		
		//-----------------------
		PageCardDetail= new FPageCardDetail();
		PageCardDetail.Initialize();

		//-----------------------
		PageBuildingDetail= new FPageBuildingDetail();
		PageBuildingDetail.Initialize();

		//-----------------------
		PagePickAmbassador = new FPagePickAmbassador();
		PagePickAmbassador.Initialize();
		
		//-----------------------
		PageComic = new FPageComic();
		PageComic.Initialize();
		
		//-----------------------
		PageLeaderboards = new FPageLeaderboards();
		PageLeaderboards.Initialize();
		
		//-----------------------
		PageAttacks = new FPageAttacks();
		PageAttacks.Initialize();

		//-----------------------
		PageEvents = new FPageEvents();
		PageEvents.Initialize();

		//-----------------------
		PageGuilds = new FPageGuilds();
		PageGuilds.Initialize();

		//-----------------------
		PageTowerDialog = new FPageTowerDialog();
		PageTowerDialog.Initialize();

		//-----------------------
		PageStoryPopup = new FPageStoryPopup();
		PageStoryPopup.Initialize();
		
		//-----------------------
		PageBuilderStore = new FPageBuilderStore("BuilderStore");
		PageBuilderStore.Initialize();
		
		//-----------------------
		PageHeroesStore = new FPageHeroesStore("HeroesStore");
		PageHeroesStore.Initialize();
		
		//-----------------------
		PageBuildingUpgrade = new FPageBuildingUpgrade("BuildingUpgrade");
		PageBuildingUpgrade.Initialize();
		
		//-----------------------
		PageRecipeDetails = new FPageRecipeDetails();
		PageRecipeDetails.Initialize();
		
		//-----------------------
		PageInventory = new FPageInventory();
		PageInventory.Initialize();
		
		//-----------------------
		PageHeroes = new FPageHeroes();
		PageHeroes.Initialize();
		
		//-----------------------
		PageCrafting = new FPageCrafting();
		PageCrafting.Initialize();

		//-----------------------
		PageCraftingPackOpen = new FPageCraftingPackOpen();
		PageCraftingPackOpen.Initialize();
		
		//-----------------------
		PageWorkOrderStore = new FPageWorkOrderStore();
		PageWorkOrderStore.Initialize();
		
		//-----------------------
		PageBattlegroundEditor = new FPageBattlegroundEditor();
		PageBattlegroundEditor.Initialize();
		
		//-----------------------
		PageBattlegroundStore = new FPageBattlegroundStore("BattlegroundStore");
		PageBattlegroundStore.Initialize();
		
		//-----------------------
		PageAttackDetails = new FPageAttackDetails();
		PageAttackDetails.Initialize();
		
		//-----------------------
		PageCelebrateHeroUpgrade = new FPageCelebrateHeroUpgrade("CelebrateHeroUpgrade");
		PageCelebrateHeroUpgrade.Initialize();
		
		//-----------------------
		PageShowHeroStats = new FPageShowHeroStats("ShowHeroStats");
		PageShowHeroStats.Initialize();

		//-----------------------
		PageUnitDetailPanel = new FPageUnitDetailPanel();
		PageUnitDetailPanel.Initialize();
}
	//--------------------------------------------------------------

	//--------------------------------------------------------------
	protected void CreateDebugPages()
	{
		if (mDebugStage == null)
		{
			return;
		}
		
		// The debug page lives on its own stage and is never on the page stack, so TopPage and the
		// back key never reach it.
		PageDebug = new FPageDebug("Debug");
		mDebugStage.AddChild(PageDebug);
		PageDebug.Initialize();
	}
	//--------------------------------------------------------------

	//--------------------------------------------------------------
	// Page stack operations
	//--------------------------------------------------------------
	public bool PushPage (FUIPage page)
	{
		// Returns false before Start has built the stack, and for a page that is already on it.
		if (page == null || mPageStack == null)
		{
			return(false);
		}
		
		// make sure we are not already on the stack
		if (mPageStack.Contains(page))
		{
			return (false);
		}
		
        // tell the current page to darken its background elements
        if (page.DarkenLowerPages) {
			for (int i = 0; i < mPageStack.Count; i++)
			{
				mPageStack[i].Darken();
			}
		}
		
        // create a gui page which causes the page to be initialized
		mPageStack.Add(page);
        // hook the gui page into the current display stage
		mUIStage.AddChild(page);
		
		// every time a page is pushed on the stage we need to force a check layout
		page.CheckLayout();

		return(true);
	}
	//--------------------------------------------------------------
	
	//--------------------------------------------------------------
	// For when we need to push the page in under a certain page in the stack.
	// This comes up when transitioning from a page to the game and back.
	public bool PushPageUnder (FUIPage page, FUIPage oldPage)
	{
		if (page == null || mPageStack == null || oldPage == null)
		{
			return(false);
		}
		
		// make sure are not already on the stack
		if (mPageStack.Contains(page))
		{
			return (false);
		}
		
		// make sure we are on the stack
		if (!mPageStack.Contains(oldPage))
		{
			return (false);
		}
		
		// get the index to insert the new page at
		int index = mPageStack.IndexOf(oldPage);
		if (index < 0)
		{
			return(false);
		}
		
        // tell older pages to darken background elements
        if (page.DarkenLowerPages) {
			// Only pages below the insert index are darkened; oldPage and everything above it sit
			// over the new page.
			for (int i = 0; i < index; i++)
			{
				mPageStack[i].Darken();
			}
		}
		
		// ensure the new page darkens if is above pages say to darken things
		for (int i = index; i < mPageStack.Count; i++)
		{
			if (mPageStack[i].DarkenLowerPages)
			{
				page.Darken();
			}
		}

		// create the page and hook in at proper location
		mPageStack.Insert(index, page);
		mUIStage.AddChildBefore(page, oldPage);
		
		// when we add a page to the stage, we always need to force a check layout, this
		// is for resizable pages
		page.CheckLayout();
		
		return(true);
	}
	//--------------------------------------------------------------
	
	//--------------------------------------------------------------
	public bool PopPage (FUIPage page, bool popDown = false)
	{
		if (page == null || mPageStack == null)
		{
			return(false);
		}
		
		// make sure we are on the stack
		if (!mPageStack.Contains(page))
		{
			return (false);
		}
		
		// normally pages can only be popped if its the top page on the stack but
		// in some cases we might need to go straight to a given page that is not
		// on top. If this is the case, we pop down.
		if (!popDown)
		{
			if (mPageStack[mPageStack.Count - 1] != page)
			{
				return(false);
			}
		}
		else
		{
			// we need to pop pages off the stack until we get to the one trying to pop down to
			while (mPageStack[mPageStack.Count - 1] != page)
			{
				FUIPage removePage = mPageStack[mPageStack.Count - 1];
				removePage.UnDarken(true);
				mPageStack.Remove(removePage);
				mUIStage.RemoveChild(removePage);
				
				if (removePage.DarkenLowerPages)
				{
					for (int i = 0; i < mPageStack.Count; i++)
					{
						mPageStack[i].UnDarken(false);
					}
				}
			}
		}
		
		// tell the page to undarken itself
		page.UnDarken(true);
		
        // remove the page
		mPageStack.Remove(page);
		mUIStage.RemoveChild(page);

        // if we this page said to darken all the ones below us, we need
        // to now turn them off
        if (page.DarkenLowerPages) {
			for (int i = 0; i < mPageStack.Count; i++)
			{
				mPageStack[i].UnDarken(false);
			}
		}
		
		return(true);
	}
	//--------------------------------------------------------------

	//--------------------------------------------------------------
	// Remove a page via code, for instance we want a page goes away
	// after enough time passes and we don't want to watch it, one
	// example would be a center screen message
	public bool RemovePage (FUIPage page)
	{
		if (page == null || mPageStack == null)
		{
			return(false);
		}
		
		// make sure we are on the stack
		if (!mPageStack.Contains(page))
		{
			return (false);
		}
		
        // if we this page said to darken all the ones below us, we need
        // to now turn them off
        if (page.DarkenLowerPages) {
			// Only pages below this one were darkened by it, so the loop stops at its own index
			// and pages above it are left as they are.
			for (int i = 0, count = mPageStack.IndexOf(page); i < count; i++)
			{
				mPageStack[i].UnDarken(false);
			}
		}
		
		// tell the page to undarken itself
		page.UnDarken(true);
		
        // remove the page
		mPageStack.Remove(page);
		mUIStage.RemoveChild(page);
		
		return(true);
	}
	//--------------------------------------------------------------
	
	//--------------------------------------------------------------
	// Same as remove page but lets us remove all the pages over a given page
	public bool RemovePagesOver (FUIPage page)
	{
		if (page == null || mPageStack == null)
		{
			return(false);
		}
		
		// make sure we are on the stack
		if (!mPageStack.Contains(page))
		{
			return (false);
		}
		// Walks down from the top, so RemoveAt(i) never shifts an index still to be visited; the
		// given page itself stays on the stack.
		for (int i = mPageStack.Count-1; i >= 0; --i)
		{
			FUIPage removePage = mPageStack[i];
			
			if (mPageStack[i] == page) {
				break;
			}
            if (removePage.DarkenLowerPages) {
				for (int j = 0; j < i; j++) {
					mPageStack[j].UnDarken (false);
				}
			}
			
			// tell the page to undarken itself
			removePage.UnDarken(true);
		
			mUIStage.RemoveChild(removePage);
			mPageStack.RemoveAt(i);
		}
		
		return(true);
	}
	//--------------------------------------------------------------
	
	//--------------------------------------------------------------
	// Same as remove page but lets us remove all the pages under a given page
	public bool RemovePagesUnder (FUIPage page)
	{
		if (page == null || mPageStack == null)
		{
			return(false);
		}
		
		// make sure we are on the stack
		if (!mPageStack.Contains(page))
		{
			return (false);
		}
		
        // Removes from the bottom until page is at index 0, and page stays. Since darkening only
        // flows downward, the pages that remain need no UnDarken.
        while (mPageStack[0] != page)
        {
            FUIPage removePage = mPageStack[0];
            
			removePage.UnDarken(true);
		
			mUIStage.RemoveChild(removePage);
			mPageStack.RemoveAt(0);
		}
		
		return(true);
	}
	//--------------------------------------------------------------

	//--------------------------------------------------------------
	public void RefreshPages()
	{
        // Refreshes from the top page down.
        for (int i = mPageStack.Count; i > 0; i--)
        {
            mPageStack[i - 1].Refresh();
		}
	}
	//--------------------------------------------------------------

	//--------------------------------------------------------------
	// This creates a standard ok dialog which pushes it on top of the stack, defaults to
	// being a normal dialog style.
	public FPageOkDialog OpenOkDialog (
		string titleText, string bodyText, 
		Action okPress = null, 
		FPageOkDialog.Styles style = FPageOkDialog.Styles.Normal,
		FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Top,
		FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button0)
	{
		FPageOkDialog dialog = new FPageOkDialog("OkDialog");
		dialog.SetupStyle(style);
		dialog.SetupText(titleText, bodyText);
		dialog.SetupSingleButton(FLoc.GetString("OkButton"), okPress);
		dialog.SetupFinalize();
		dialog.TransitionStyle = transition;
		dialog.AndroidBackButton = androidBackButton;
		// The dialog is a fresh instance on each call, never one of the page properties, so it
		// always goes on top. In every builder here, content setup comes before SetupFinalize.
		PushPage (dialog);
		
		return(dialog);
	}
	
	public FPageOkDialog OpenWarnDialog (
		string titleText, string bodyText,
		float duration = 2,
		FPageOkDialog.Styles style = FPageOkDialog.Styles.Normal,
		FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.ScalePosition,
		FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button0)
	{
		FPageOkDialog dialog = new FPageOkDialog("OkDialog");
		// No darkening, so pages beneath stay as they are while the warning shows; it has no
		// button, and SetupWarn gives it its duration.
		dialog.DarkenLowerPages = false;
		dialog.SetupStyle(style);
		dialog.SetupText(titleText, bodyText);
		dialog.SetupFinalize();
		dialog.SetupWarn(duration);
		dialog.TransitionStyle = transition;
		dialog.AndroidBackButton = androidBackButton;
		PushPage (dialog);
		
		return(dialog);
	}
	
	public FPageOkDialog OpenVisualButtonDialog (
		string titleText, string bodyText, 
		string buttonText, string buttonIcon, Action buttonPress = null, 
		bool showCancel = true,
		FPageOkDialog.Styles style = FPageOkDialog.Styles.Normal,
		FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Top,
		FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button0)
	{
		FPageOkDialog dialog = new FPageOkDialog("OkDialog");
		dialog.SetupStyle(style);
		dialog.SetupText(titleText, bodyText);
		dialog.SetupVisualButton(buttonText, buttonIcon, buttonPress);
		dialog.SetupFinalize();
		if (showCancel) {
			dialog.SetupCloseButton ();
		}
		dialog.TransitionStyle = transition;
		dialog.AndroidBackButton = androidBackButton;
		PushPage (dialog);
		
		return(dialog);
	}

	public FPageOkDialog OpenYesNoDialog (
		string titleText, string bodyText, 
		string buttonText0, Action press0,
		string buttonText1, Action press1 = null, 
		FPageOkDialog.Styles style = FPageOkDialog.Styles.Normal,
		FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade,
		FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button1,
        FUIPage pushUnder = null,
        bool enableCancel = true)
	{
		FPageOkDialog dialog = new FPageOkDialog("OkDialog");
		dialog.SetupStyle(style);
		dialog.SetupText(titleText, bodyText);
		dialog.SetupDoubleButton(buttonText0, press0, buttonText1, press1);
		dialog.SetupFinalize();
		dialog.TransitionStyle = transition;
		dialog.AndroidBackButton = androidBackButton;
		// enableCancel controls button 1, which is also the button the back key presses by default
		// here.
		dialog.EnableButton1(enableCancel);
        // If pushUnder is not on the stack, PushPageUnder returns false and the dialog is returned
        // without being shown.
        if (pushUnder != null) {
			PushPageUnder (dialog, pushUnder);
		} else {
            PushPage(dialog);
        }
		
		return(dialog);
	}
	
	public FPageOkDialog OpenJITDialog (
		string titleText, string bodyText, string bodyIcon, string iconText, 
		string buttonText0, string buttonIcon0, Action press0,
		string buttonText1, Action press1, 
		FPageOkDialog.Styles style = FPageOkDialog.Styles.Normal,
		FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade,
		FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button1,
		FUIPage pushUnder = null,
		bool enableCancel = true)
	{
		FPageOkDialog dialog = new FPageOkDialog("JITDialog");
		dialog.SetupStyle(style);
		dialog.SetupVisualTextAndTitle(titleText, bodyText, bodyIcon, iconText);
		dialog.SetupJITButtons(buttonText0, buttonIcon0, press0, buttonText1, press1);
		dialog.SetupFinalize();
		dialog.TransitionStyle = transition;
		dialog.AndroidBackButton = androidBackButton;
		dialog.EnableButton1(enableCancel);
		if (pushUnder != null) {
			PushPageUnder (dialog, pushUnder);
		} else {
			PushPage(dialog);
		}
		
		return(dialog);
	}
    
    // This is a modified Ok dialog that is really only suptposed to be used when waiting for
    // the server to return, it will have a spinner on it, the cancel button may or may not be
    // optional and if poped it can simply remove the wait dialog from the stack or
    // in the case of cancel, can go the main screen and turn on the connect dialog
    public FPageOkDialog OpenWaitDialog (
        string titleText, string bodyText, 
        Action cancelPress = null,
        FPageOkDialog.Styles style = FPageOkDialog.Styles.Normal,
        FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Top,
        bool cancelButton = true)
	{
        FPageOkDialog dialog = new FPageOkDialog("WaitDialog");
        dialog.SetupStyle(style);
        dialog.SetupText(titleText, bodyText);
        dialog.SetupSingleButton(FLoc.GetString("CancelButton"), cancelPress);
        // The button is still set up with cancelPress but is hidden.
        if (!cancelButton) {
            dialog.SetButton0Visible(false);
        }
		dialog.SetupFinalize();
		dialog.TransitionStyle = transition;
		dialog.TurnOnSpinner();
        
        if (cancelButton) {
            dialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;
        } else {
            // Without a cancel button the back key does nothing, so the dialog has to be closed
            // from code.
            dialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.None;
        }
		
		PushPage (dialog);
		
		return(dialog);
	}

	//--------------------------------------------------------------
	// A special variation on the OK dialog which displays the model
	// for the character associated with the quest we are avout to
	// show the pregame page for
	//--------------------------------------------------------------
	public FUIPage OpenVisualOKDialog (
		FVisualDefinition vd, string animName,
		string titleText, string bodyText,
		Action okPress = null,
		FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade,
		FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button0)
	{
		FPageOkDialog dialog = new FPageOkDialog("CharacterDialog");
		dialog.SetupText(titleText, bodyText);
		dialog.SetupModel(vd, animName);
		dialog.SetupSingleButton(FLoc.GetString("OkButton"), okPress);
		dialog.SetupFinalize();
		dialog.TransitionStyle = transition;
		dialog.AndroidBackButton = androidBackButton;
		
		PushPage (dialog);

		return(dialog);
	}

	public FUIPage OpenGONodeOKDialog (
		string titleText, string bodyText,
		FGameObjectNode node,
		string animName = "",
		Action okPress = null,
		FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade,
		FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button0)
	{
		FPageOkDialog dialog = new FPageOkDialog("CharacterDialog");
		dialog.SetupText(titleText, bodyText);
		dialog.SetupGONode(node, animName);
		dialog.SetupSingleButton(FLoc.GetString("OkButton"), okPress);
		dialog.SetupFinalize();
		dialog.TransitionStyle = transition;
		dialog.AndroidBackButton = androidBackButton;
		
		PushPage (dialog);
		
		return(dialog);
	}

	//--------------------------------------------------------------
	// Update
	protected void Update ()
	{
		// mCheckDebugInput is set only in Start, and only when running in the editor.
		if (mCheckDebugInput)
		{
	  		HandleDebugInput();
		}
		
		HandleAndroidBackKey();
	}
	//--------------------------------------------------------------
	
	//--------------------------------------------------------------
	// When you click the new back key on android its sends the escape key
	// so let's get that and send it to the current page to do something.
	// One nice thing about this is I can test it in the editor since the
	// esc key will do the same thing.
	protected void HandleAndroidBackKey()
	{
		// Acts on key release, and only the top page is told; pages beneath it never see the back
		// key.
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			if (mPageStack != null && mPageStack.Count > 0 && mPageStack[mPageStack.Count - 1] != null)
			{
				mPageStack[mPageStack.Count - 1].HandleAndroidBackButton();
			}
		}
	}
	//--------------------------------------------------------------
	
	//--------------------------------------------------------------
	// Handle Input
	//--------------------------------------------------------------
	
	protected void HandleDebugInput ()
	{
	}

	protected void TestACharacterDialogAction (float flt, string str)
	{
		Debug.Log("The inputs to the function are :  flt = " + flt + " and str = " + str);
	}
	
	//-----------------
	// random tests:
	protected void TestFoo (int number )
	{
		for (int i = mPageStack.Count - 1; i >= 0; i--)
		{
		}
	}
	
	protected void TestOK ()
	{
	}

	protected void TestYes (int number)
	{
	}
	
	protected void TestNo (int number)
	{
	}
	//--------------------------------------------------------------
	
	//--------------------------------------------------------------
	public void ShowFPS (bool show)
	{
		if (PageDebug != null)
		{
			PageDebug.ShowFPS(show);
		}
	}
	//--------------------------------------------------------------
	
	//--------------------------------------------------------------
	public void LoadLevel (string mapFilename, FCampaignLevel level, FWorld.MapSubtype mapType)
	{
		FApp.LastLevelName = mapFilename;

		// destroy the level
		FApp.DestroyWorld();
		
		// special hack to force gui, nav, and other tasks to run immediately instead of waiting for next frame
		bool success = false;
		// The coroutine runs on this HUD's GameObject, and Unity stops it if that object is
		// disabled or destroyed.
		StartCoroutine(LoadLevelInternal(mapFilename, level, mapType, (bool value) => success = value));
	}

	protected IEnumerator LoadLevelInternal(string mapFilename, FCampaignLevel level, FWorld.MapSubtype mapType, Action<bool> result)
	{
		bool ok = false;
		
		// With no world, a new one is created; otherwise the existing one is reinitialized with
		// the level. Both report success through the ok callback.
		if (FApp.World == null)
		{
			yield return StartCoroutine(FApp.CreateWorld(mapFilename, level, 
			                                            (bool value) => ok = value));
		}
		else
		{
			yield return StartCoroutine(FApp.World.Initialize(level, mapFilename,
			                                                  (bool value) => ok = value));
		}
		
		// One more frame passes after the world reports back before the game is started.
		yield return(null);
		
		// On failure the partly built world is torn down and result reports false; nothing below
		// runs.
		if (!ok)
		{
			FApp.DestroyWorld();
			
			result(false);
			yield break;
		}
		
		if (FApp.World != null)
		{
			FApp.World.MapType = mapType;
			FApp.World.StartGame();
			
			// tell the pregame page to start the game if it's on screen
			if (PageGame != null && PageGame.On)
			{
				PageGame.StartGame();
			}
			
			// The game is resumed here unless a pregame page is showing for this level, in which
			// case starting is left to the player; the battleground editor also skips the resume.
			if (level == null || !level.ShowPreGame || !PagePreGame.On) 
			{
				//-------------------------------------------------
				// Bug Fix: for some reason after play button is pressed the pregame
				// does not start fast enough so the game auto starts, if the pregame 
				// is turned on and enabled, assume its going to wait until the player 
				// is ready
				//-------------------------------------------------
				if (!PageBattlegroundEditor.On && FApp.World)
				{
					FApp.World.ResumeGame();
				}
			}
			
		}
		
		result(true);
	}
		
	//--------------------------------------------------------------
	public bool IsOnScreen (Vector2 point)
	{
		// Screen coordinates are centred, so the bounds run from minus to plus half the size, with
		// the edges included. With a half width of 512, x = 512 is on screen and x = 512.5 is not.
		if (point.x < -Futile.Screen.HalfWidth || point.x > Futile.Screen.HalfWidth ||
		    point.y < -Futile.Screen.HalfHeight || point.y > Futile.Screen.HalfHeight)
		{
			return (false);
		}
		return (true);
	}
	//--------------------------------------------------------------
	
	//--------------------------------------------------------------
	public int ClearPopups (FNode dismissingNode = null, bool force = false)
	{
		int popupsFound = 0;
		// Walks from top to bottom and asks only pages that are on stage; the result is the total
		// each page reports.
		for (int i = mPageStack.Count - 1; i >= 0; i--)
		{
			if (mPageStack[i].OnStage == true)
			{
				popupsFound += mPageStack[i].ClearPopups(dismissingNode,force);
			}
		}
		return popupsFound;
	}
	//--------------------------------------------------------------
	
	//--------------------------------------------------------------
	public void RemovePopup(IUIPopup p)
	{
		// Stops at the first page, searching from the top, that reports removing the popup.
		for (int i = mPageStack.Count - 1; i >= 0; --i)
		{
			if (mPageStack[i].OnStage && mPageStack[i].RemovePopup(p))
			{
				return;
			}
		}
	}
	//--------------------------------------------------------------
	
	//--------------------------------------------------------------
	// Creates a popup information box, using the <square> parameter
	// to create an info container around the passed object, if the object
	// is null the popup is created in the center of the screen otherwise 
	// it is free floating
	//--------------------------------------------------------------
	public bool ShowWorldPopup (FSquad squad, string title, string details, bool usePointer)
	{
		// PageGame wins when both pages are on; when neither is on, no popup is shown and false is
		// returned.
		if (PageGame.On)
		{
			return (PageGame.ShowWorldPopup(squad, title, details, usePointer));
		}
		else if (PagePreGame.On)
		{
			return (PagePreGame.ShowWorldPopup(squad, title, details, usePointer));
		}
		return(false);
	}
	//--------------------------------------------------------------
	
	//--------------------------------------------------------------
	// Fireworks
	public void CreateFirework(Vector2 position, string prefab = "", float lifeSpan = 1.5f)
	{
		FNode firework = null;
		// When prefab does not pass FUtil.Valid, one of the two stock fireworks is picked instead.
		if (FUtil.Valid(prefab))
		{
            firework = new FGameObjectNode(prefab);
		}
		else if (FRandom.Generic.RangeInt(0, 1) == 0)
		{
            firework = new FGameObjectNode("Prefabs/FXUI/FXFireworks01");
		}
		else
		{
            firework = new FGameObjectNode("Prefabs/FXUI/FXFireworks02");
		}

		firework.sortZ = 1000;
		firework.Position = position;
		firework.BeginLifespan(lifeSpan);
		FApp.HUD.UIStage.AddChild(firework);
	}

    public FNode CreateRandomFirework()
    {
        FNode firework = null;
        if (FRandom.Generic.RangeInt(0, 1) == 0) {
            firework = new FGameObjectNode("Prefabs/FXUI/FXFireworks01");
        } else {
            firework = new FGameObjectNode("Prefabs/FXUI/FXFireworks02");
        }

        // Uses the opposite sortZ to CreateFirework, sits at a random point anywhere on screen and
        // lives ten seconds; the node is returned so the caller can remove it early.
        firework.sortZ = -1000;
        Vector2 pos = new Vector2(FRandom.Generic.RangeFloat(-Futile.Screen.HalfWidth, Futile.Screen.HalfWidth), FRandom.Generic.RangeFloat(-Futile.Screen.HalfHeight, Futile.Screen.HalfHeight));
        firework.Position = pos;
        firework.BeginLifespan(10f);
        FApp.HUD.UIStage.AddChild(firework);
        return (firework);
    }

	//--------------------------------------------------------------
	public FNode GetNodeByName(string name)
	{
		if (PageGame == null)
		{
			return (null);
		}
		
		return(null);

	}
	//--------------------------------------------------------------
	
	//--------------------------------------------------------------
	public void HandleLevelPress (FUICollider collider, FTouch touch)
	{
		float progress = 0;
		int level = FApp.PlayerData.GetPlayerLevel(out progress);
		// At the maximum level no XP target is shown; otherwise the body gives the XP needed and
		// the next level number.
		if (level == FApp.PlayerVariables.MaxLevel)
		{
			FApp.HUD.OpenOkDialog(FLoc.Format("LevelHint.Title", level.ToString()), FLoc.GetString("LevelHint.Body.MaxLevel"));
		}
		else
		{
			int xpNeeded = FApp.PlayerData.GetXPNeededForNextLevel();
			FApp.HUD.OpenOkDialog(FLoc.Format("LevelHint.Title", level.ToString()), FLoc.Format("LevelHint.Body", xpNeeded.ToString(), (level+1).ToString()));
		}
		FApp.SoundManager.PlaySoundSet("UI_VO_Slide_In");
	}
	//--------------------------------------------------------------
	
	//--------------------------------------------------------------
	public void HandleUpgrade (FCard card, FPlayer player, bool alreadyPaid = false, HeroCommerceEvent heroCommerceEvent = null)
	{
		// just in case something is wrong with the card, make sure card is valid
		int xp = FApp.PlayerData.GetCardXP(card.Name);
		int currentLevel = card.GetLevelForXP(xp);
		// An already maxed card is refused with the locked sound; the message goes to the heroes
		// store if it is on stage, otherwise to a dialog.
		if (currentLevel >= card.NumLevels)
		{
			FApp.SoundManager.PlaySoundSet("UI_Gen_Locked");
			
			string errorText = FLoc.GetString("UnlockCard.Body.AtMax");
			if (FApp.HUD.PageHeroesStore.OnStage)
			{
				FApp.HUD.PageHeroesStore.CenterScreenMessage(errorText, FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
			}
			else
			{
				FApp.HUD.OpenOkDialog(FLoc.Format("UnlockCard.Title", card.VisibleName), errorText);
			}
			return;
		}
		
		// Requirement failures follow the same path, showing the text of the failed requirement.
		if (!card.CanUpgrade(currentLevel, player))
		{
			FApp.SoundManager.PlaySoundSet("UI_Gen_Locked");
			
			string errorText = card.GetFailedReqirement(currentLevel, player);
			if (FApp.HUD.PageHeroesStore.OnStage)
			{
				FApp.HUD.PageHeroesStore.CenterScreenMessage(errorText, FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
			}
			else
			{
				FApp.HUD.OpenOkDialog(FLoc.Format("UnlockCard.Title", card.VisibleName), errorText);
			}
			return;
		}
		
		if (alreadyPaid)
		{
			ConfirmUpgrade(card, alreadyPaid, heroCommerceEvent);
		}
		else
		{
			float gold = card.GetCostToUpgrade();
			FResourceType gType = FApp.ResourceManager.GetType(FApp.ResourceManager.ResourceIDs.Gold);
			// Only a check; no gold is taken here.
			if (FApp.PlayerData.CanPayCost(gType.ID, gold))
			{
				if (heroCommerceEvent == null)
				{
					heroCommerceEvent = new HeroCommerceEvent();
					// When no commerce event is supplied, one is built that records the gold cost.
					heroCommerceEvent.SetData(null, (int) gold, new Dictionary<string, int>());
				}
				// alreadyPaid is still false on this path, so ConfirmUpgrade charges the gold.
				ConfirmUpgrade(card, alreadyPaid, heroCommerceEvent);
			}
			else
			{
				OpenOkDialog(FLoc.Format("UnlockCard.Title", card.VisibleName), FLoc.Format("StorePurchase.NotEnoughResource", gType.VisibleName));
			}
		}
	}
	
	protected void ConfirmJITUpgrade(FCard card, FResourceType rType, int shortCost, int gemCost)
	{
		// A null rType skips the resource spend and only gems are paid.
		if (rType != null)
		{
			int resourceAmount = FApp.PlayerData.GetResourceAmount(rType);
			// Spends the whole amount of rType the player holds, not a computed shortfall; gems
			// are then paid, and ConfirmUpgrade is told the upgrade is already paid so no gold is
			// charged.
			FApp.PlayerData.SpendResource(rType, resourceAmount);
		}
		
		FApp.PlayerData.PayCost(FApp.ResourceManager.ResourceIDs.Gems, gemCost);
		FApp.HUD.ConfirmUpgrade(card, true, null);
	}
	
	public void ConfirmUpgrade (FCard card, bool alreadyPaid = false, HeroCommerceEvent heroCommerceEvent = null)
	{
		// The sound plays even when the method returns early on a null card or a null human
		// player.
		FApp.SoundManager.PlaySoundSet("UISellBuilding");

		if (card == null || FApp.PlayerData.HumanPlayer == null)
		{
			return;
		}
		
		float gold = card.GetCostToUpgrade();
		int goldid = FApp.ResourceManager.ResourceIDs.Gold;
        				
		// PayCost both checks and deducts the gold, so this is the one place an upgrade is
		// charged; HandleUpgrade only tests CanPayCost. With alreadyPaid set, the short-circuit
		// skips the charge entirely.
		if (alreadyPaid || FApp.PlayerData.PayCost(goldid, gold))
		{
			// Computed before UnlockCard runs, and passed to it as the XP to add.
			int xp = card.GetXPNeededForNextLevel(null);
			// This must be read before UnlockCard below, because it picks whether the server is
			// told UpgradeHero or UnlockHero.
			if (FApp.PlayerData.IsCardUnlocked(card.Name))
			{
				// normally this would call GetCostToUpgrade and advance the level, but in this case
				// we already paid for this upgrade, so rather than duplicate logic, we just manually
				// add the correct xp using the above call to pass to the UpgradeHero
				
				FApp.PlayerData.UnlockCard(card.Name, xp, heroCommerceEvent);
				
				if (FServer.EnableServer)
				{
					// With the server enabled, the save waits for the server callback; the event
					// and celebration below run without waiting for it.
					FServer.Player.UpgradeHero(card.Name, 
						() => { 
						FApp.PlayerData.Save();
					});
				}
				else{
					FApp.PlayerData.Save();
				}
			}
			else
			{
				// normally this would call GetCostToUpgrade and advance the level, but in this case
				// we already paid for this upgrade, so rather than duplicate logic, we just manually
				// add the correct xp using the above call to pass to the UnlockCard
				FApp.PlayerData.UnlockCard(card.Name, xp, heroCommerceEvent);
				
				if (FServer.EnableServer)
				{
					FServer.Player.UnlockHero(card.Name, 
						() => { 
						FApp.PlayerData.Save();
					});
				}
				else{
					FApp.PlayerData.Save();
				}
			}
			
			if (ConfirmUpgradeEvent != null)
			{
				ConfirmUpgradeEvent(card);
			}
			
			PageCelebrateHeroUpgrade.AddCard(card);
			PageCelebrateHeroUpgrade.StartCelebration();
		}
	}	
	protected void CancelUpgrade()
	{
		FApp.SoundManager.PlaySoundSet("UIMenuDown");
	}
        
    // amount should be cost * quantity
    public void ConfirmConsumableBuy(FCard card)
    {
        // As in ConfirmUpgrade, the sound plays before the null check.
        FApp.SoundManager.PlaySoundSet("UISellBuilding");

        if (card == null)
        {
            return;
        }

        int amount = card.CostToBuy;
        // Paid in gems; if PayCost fails, nothing is unlocked and no event fires.
        if (FApp.PlayerData.PayCost(FApp.ResourceManager.ResourceIDs.Gems, amount))
        {
            FApp.PlayerData.UnlockCard(card.Name, 1);
            if (FApp.HUD.PageDeck.On)
            {
                FApp.HUD.PageDeck.RefreshDeck();
            }

            if (ConfirmConsumableBuyEvent != null)
            {
                ConfirmConsumableBuyEvent(card);
            }
        }
    }
    
    public void HandleAmbassadorButton(FCardDisplay cardDisplay)
    {
        // Picking the hero already offered as ambassador only shows a notice and sends nothing to
        // the server.
        if (cardDisplay.Card.Name == FServer.Ambassador.CurrentOfferedCardName)
        {
            FApp.HUD.OpenOkDialog(FLoc.GetString("HeroPicker.SetAmbassadorButton"),
                                  FLoc.Format("HeroPicker.SetAmbassador.AlreadyEquipped", cardDisplay.Card.VisibleName));
            return;
        }
        
        if (cardDisplay.Card.IsLocked(FApp.PlayerData.HumanPlayer))
        {
            FApp.HUD.OpenOkDialog(FLoc.GetString("HeroPicker.SetAmbassadorButton"),
                                  FLoc.Format("HeroPicker.SetAmbassador.CardLocked", cardDisplay.Card.VisibleName));
            return;
        }
        
		int xp = FApp.PlayerData.GetCardXP(cardDisplay.Card.Name);
		
        // The confirmation dialog below opens at once, without waiting for the server;
        // RefreshAmbassadorEvent is raised only when MakeAvailable calls back.
        FServer.Ambassador.MakeAvailable(cardDisplay.Card.Name, xp, RefreshAmbassador);
        
        FApp.HUD.OpenOkDialog(FLoc.GetString("HeroPicker.SetAmbassadorButton"),
                              FLoc.Format("HeroPicker.SetAmbassador.Confirmed", cardDisplay.Card.VisibleName));
    }
    
    protected void RefreshAmbassador()
    {
        if (RefreshAmbassadorEvent != null)
        {
            RefreshAmbassadorEvent();
        }
    }
    
    //--------------------------------------------------------------
    // FX for Lost Screen
    //--------------------------------------------------------------
  	public FNode MakeItRain(float duration = 30, bool addToUIStage = true) 
  	{
  		// A second call while the rain exists returns the same node, and neither restarts its
  		// lifespan nor adds it to the stage again.
  		if (mRainFX == null)
  		{	
            mRainFX = new FGameObjectNode("Prefabs/FXUI/FXDefeat");
  			mRainFX.sortZ = 1000;
  			// Placed at the top centre, since screen coordinates are centred on the origin.
  			Vector2 pos = new Vector2(0,Futile.Screen.HalfHeight);
  			mRainFX.Position = pos;
  			
  			// A duration of zero or less gives no lifespan, so the rain stays until StopRain.
  			if (duration > 0)
  			{
  				mRainFX.BeginLifespan(duration);
  			}
  		
  		
  			// With addToUIStage false, the caller has to place the returned node.
  			if (addToUIStage)
  			{
  				UIStage.AddChild(mRainFX);
  			}
  		}
    		
  		// The rain sound is started at most once until StopRain clears it.
  		if (mRainSounds == null)
  		{
  			mRainSounds = FApp.SoundManager.PlaySoundSet("Rainfall");
  		}

  		return mRainFX;
  	}

  	public void StopRain() 
  	{
  		if (mRainFX != null)
  		{
  			mRainFX.RemoveFromContainer();
  			mRainFX.Dispose();
  			mRainFX = null;
  		}
  		
  		if (mRainSounds != null)
  		{
  			// The sound fades over one second; dropping the reference at once lets the next
  			// MakeItRain start a new one.
  			mRainSounds.FadeOut(1f);
  			mRainSounds = null;
  		}

  	}
    
	public string GetPlayerXPIcon(int level, bool mini)
	{
		string iconName = string.Empty;
		// Levels 1 to 15 map to three-digit names, and anything else maps to the 000 icon. For
		// example, level 7 with mini gives "PlayerXP007Mini.png" and level 12 gives
		// "PlayerXP012.png".
		if (level <= 0 || level > 15)
		{
			iconName = "PlayerXP000";
		}
		else
		if (level <= 9)
		{
			iconName = "PlayerXP00" + level;
		}
		else
		{
			iconName = "PlayerXP0" + level;
		}
		if (mini)
		{
			iconName += "Mini";
		}
		iconName += ".png";
		
		return(iconName);
	}
  			
	public string GetHeroXPIcon(int level, bool mini)
	{
		string iconName = string.Empty;
		// Same scheme as GetPlayerXPIcon: level 3 gives "HeroXP003.png", and level 0 or 16 gives
		// "HeroXP000.png".
		if (level <= 0 || level > 15)
		{
			iconName = "HeroXP000";
		}
		else
		if (level <= 9)
		{
			iconName = "HeroXP00" + level;
		}
		else
		{
			iconName = "HeroXP0" + level;
		}
		if (mini)
		{
			iconName += "Mini";
		}
		iconName += ".png";
		
		return(iconName);
	}
  
    public string GetConTagIcon(int count)
    {
        string iconName = string.Empty;
        // Counts are clamped to 0 through 10 and written with two digits: 3 gives "ConTag03.png"
        // and 25 gives "ConTag10.png".
        if (count <= 0) {
            iconName = "ConTag00";
        } else if (count >= 10) {
            iconName = "ConTag10";
        } else {
            iconName = "ConTag" + count.ToString("D2");
        }
        
        iconName += ".png";

        return (iconName);
    }
	public string GetCastleLevelIcon(int level, bool mini = false)
	{
		string iconName = string.Empty;
		// Same scheme again: level 15 gives "CastleLevel015.png", with "Mini" before the extension
		// when mini is set.
		if (level <= 0 || level > 15)
		{
			iconName = "CastleLevel000";
		}
		else
		if (level <= 9)
		{
			iconName = "CastleLevel00" + level;
		}
		else
		{
			iconName = "CastleLevel0" + level;
		}
		if (mini)
		{
			iconName += "Mini";
		}
		iconName += ".png";
		
		return(iconName);
	}
  			
  	// moving away from this - instead we're relying on the async return function from FPageOkDialog to grab DPI information 
  	// and then deciding on this based on a separate function call
  	public static bool isPhone() {
  		bool IsPhone = true;

  		// Diagonal size in inches is the pixel diagonal divided by dots per inch. For example,
  		// 1136x640 at 326 dpi gives about 1304 / 326 = 4.0, so it counts as a phone; 2048x1536 at
  		// 264 dpi gives 2560 / 264 = 9.7, so it does not. Unity reports a dpi of 0 when it cannot
  		// tell, which makes this division infinite, and then the device counts as not a phone.
  		double diagSize = Math.Sqrt(Math.Pow(Futile.Screen.PixelWidth,2)+Math.Pow(Futile.Screen.PixelHeight,2))/Screen.dpi;

  		if (diagSize >= 6) 
  		{
  			IsPhone = false;
  		}
  		return IsPhone;
  	}

}
