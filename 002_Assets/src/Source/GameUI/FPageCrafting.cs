/*
 * Builds the crafting screen and three helpers for it: a page listing one reusable slot per
 * recipe, a cell that shows either a card or a recipe icon with a name under it, a popup that lays
 * out the cards and recipes of a loot collection, and a credits entry that sizes itself to its
 * wrapped text. The crafting page builds its slots once from the recipe manager. On each stage
 * entry or filter change it fills its scroll list with those slots, optionally narrowed to one
 * recipe and to the recipes whose Items include it. Inventory change events only set a flag, so
 * slot text is redrawn at most once per update. The pack popup needs its loot from SetupData or
 * OpenPack before it is staged, and each Refresh rebuilds its cells from that loot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//--------------------------------------------------------------------
//
//--------------------------------------------------------------------
public class FPageCrafting : FPageInventoryBase
{	
	// Static
	protected const int cNumColumns = 1;

	// Member Data
	protected Vector2 mScrollListSize;
	protected Vector2 mInventoryItemSize;
	protected FUIScrollList mScrollList = null;
	protected FUIButton mBackButton = null;

	// Crafting Slots
	protected Dictionary<string, FCraftingSlotItem> mCraftingSlotItems;
	/// <summary>
	/// Name of the recipe the list is narrowed to; null lists every recipe. It is changed only
	/// through SetFilter.
	/// </summary>
	protected string mFilter = null;

	// Our back page.
	protected FUIPage mBackPage = null;

	// Dirty flags for other thread functions to communicate with the main thread.
	protected bool mCraftingTextDirtyFlag = false;
	
	//--------------------------------------------------------------------
	public FPageCrafting() : base("PageCrafting")
	{
		// Both sizes come from the base class's dialog size. The list is 50 narrower and 150
		// shorter than the dialog, and each row is as wide as the list and 200 high.
		mScrollListSize = new Vector2(mDialogSize.x - 50, mDialogSize.y - 150);
		mInventoryItemSize = new Vector2(mDialogSize.x - 50, 200);
	}
	
	//--------------------------------------------------------------------
	public override void Initialize()
	{
		base.Initialize();

		// Slots must exist before any refresh, since RefreshCraftingScrollList lists only recipes
		// that already have a slot.
		InitializeCraftingSlotItems();
		
		Layout(LayoutStyles.TopLeft);
	}		
	
	//--------------------------------------------------------------------
	public override void Layout(LayoutStyles style)
	{
		base.Layout(style);

		// Layout can run more than once, so controls are created only on the first call while
		// constraints and parenting are reapplied every time.
		if (mScrollList == null)
		{
			mScrollList = new FUIScrollList("HeroesList");
			mScrollList.Initialize(mScrollListSize, mInventoryItemSize);
		}
		mScrollList.AddSimpleConstraintX(mScrollListSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Fit);
		// The list hangs 10 below the description label, which base.Layout sets up before this
		// point.
		mScrollList.AddSimpleConstraintY(mScrollListSize.y, mDescription, FNode.Sides.Bottom, FNode.Sides.Top, -10, FNode.ScaleControls.Fit);
		mScrollList.ClipToExtents = true;
		mScrollList.CanScrollX = false;
		mScrollList.CanScrollY = true;
		mScrollList.LayoutVertical(mScrollListSize, mInventoryItemSize);
		mDialog.AddChild(mScrollList);
		
		if (mBackButton == null)
		{
			mBackButton = new FUIButton("Back");
			mBackButton.SetBackground(FHUD.DefaultButtonBGImage, false);
			mBackButton.SetForeground("HintArrow02.png");
			mBackButton.HandleRelease -= HandleBackButton;
			mBackButton.HandleRelease += HandleBackButton;
		}
		mBackButton.AddSimpleConstraintX(FHUD.DefaultButtonHeight, mBackground, FNode.Sides.Left, FNode.Sides.Left, 20, FNode.ScaleControls.Fit);
		mBackButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, null, FNode.Sides.Top, FNode.Sides.Top, -20, FNode.ScaleControls.Fit);
		mDialog.AddChild(mBackButton);

		mTitle.Text = FLoc.GetString("CraftingPage.Title"); 
		mDescription.Text = FLoc.GetString("CraftingPage.Description");
	}
	
	//--------------------------------------------------------------------
	public void InitializeCraftingSlotItems()
	{
		if (mCraftingSlotItems == null)
		{
			mCraftingSlotItems = new Dictionary<string, FCraftingSlotItem>();
		}

		Dictionary<string, FRecipe> recipes = FApp.RecipeManager.GetAllRecipes();
		foreach (KeyValuePair<string, FRecipe> kvp in recipes)
		{
			FCraftingSlotItem item = new FCraftingSlotItem();
			item.Initialize(kvp.Key, HandleCrafted);
			// Dictionary.Add throws on a key already present, so a second call while the
			// dictionary still holds the same recipe keys throws instead of replacing slots.
			mCraftingSlotItems.Add(kvp.Key, item);
		}
	}

	//--------------------------------------------------------------------
	protected void HandleCrafted(FBuildingWorkOrder workOrder)
	{
		// Each finished work order grants the player the recipe named by that order.
		FApp.PlayerData.HandleGainRecipe(workOrder.Name);
	}

	//--------------------------------------------------------------------
	public void RefreshCraftingScrollList()
	{
		if (mScrollList == null) return;

		// The slot objects live on in mCraftingSlotItems and are re-added on each refresh rather
		// than rebuilt.
		mScrollList.RemoveItems(false);
		
		Dictionary<string, FRecipe> allRecipes = FApp.RecipeManager.GetAllRecipes();
		IEnumerable<KeyValuePair<string, FRecipe>> displayCrafting = allRecipes;

		// The filter applies only when the stored name resolves to a recipe; otherwise every
		// recipe is listed under the plain title.
		FRecipe filterRecipe = FApp.RecipeManager.GetRecipe(mFilter);
		if (filterRecipe != null)
		{
			// Keeps the filter recipe itself and each recipe whose Items has its Name as a key.
			// With filter Iron, a Sword recipe whose Items holds Iron stays, while Bread goes.
			// Matching uses the resolved recipe's Name, not the raw filter string.
			displayCrafting = allRecipes.Where(x => x.Key.Equals(filterRecipe.Name) || x.Value.Items.ContainsKey(filterRecipe.Name));
			mTitle.Text = FLoc.Format("CraftingPage.RecipeTitle", filterRecipe.DisplayName);
		}
		else
		{
			mTitle.Text = FLoc.GetString("CraftingPage.Title"); 
		}

		foreach (KeyValuePair<string, FRecipe> kvp in displayCrafting)
		{
			FRecipe recipe = kvp.Value;
			FCraftingSlotItem slotItem = null;
			// Null entries are skipped, and so are recipes added to the manager after
			// InitializeCraftingSlotItems, because they have no slot.
			if (recipe == null || !mCraftingSlotItems.TryGetValue(kvp.Key, out slotItem))
			{
				continue;
			}

			slotItem.UpdateRecipeDisplayText();

			mScrollList.AddItem(slotItem);
		}

		mScrollList.LayoutColumns(mScrollListSize, mInventoryItemSize, cNumColumns, false);
		// Resets the view to MaxScrollX and MinScrollY, so a rebuilt list does not keep the old
		// scroll offset.
		mScrollList.SetScrollPosition(new Vector2(mScrollList.MaxScrollX, mScrollList.MinScrollY));
	}

	//--------------------------------------------------------------------
	public void RefreshCraftingText()
	{
		if (mScrollList == null) return;

		// Update the text of the scroll items.
		foreach (FUIScrollListItem item in mScrollList.ListItems)
		{
			// Only slots now in the list are updated; slots hidden by the filter get fresh text
			// when RefreshCraftingScrollList re-adds them.
			FCraftingSlotItem crafting = item as FCraftingSlotItem;
			if (crafting == null)
			{
				continue;
			}

			crafting.UpdateRecipeDisplayText();
		}
	}

	//--------------------------------------------------------------------
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		// Removing before adding keeps one subscription per handler even if the page is staged
		// twice without being removed. HandleRemovedFromStage undoes both.
		FApp.PlayerData.InventoryChangedEvent -= MarkCraftingTextDirtyFlag;
		FApp.PlayerData.InventoryChangedEvent += MarkCraftingTextDirtyFlag;
		FApp.HUD.PageRecipeDetails.PageVisibleEvent -= HandleRecipeDetailsPageVisible;
		FApp.HUD.PageRecipeDetails.PageVisibleEvent += HandleRecipeDetailsPageVisible;

		// The next line uses mScrollList without a null check, so Layout (run by Initialize) must
		// precede staging.
		RefreshCraftingScrollList();
		mScrollList.SetScrollPosition(new Vector2(mScrollList.MaxScrollX, mScrollList.MinScrollY));
		TransitionIn(mDialog);

		FindBounceNode();
	}

	//--------------------------------------------------------------------
	protected void MarkCraftingTextDirtyFlag()
	{
		// Only marks the text as stale; HandleUpdate does the work, so several inventory changes
		// between updates cause a single refresh.
		mCraftingTextDirtyFlag = true;
	}

	//--------------------------------------------------------------------
	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		if (mCraftingTextDirtyFlag)
		{
			RefreshCraftingText();

			mCraftingTextDirtyFlag = false;
		}
	}

	//--------------------------------------------------------------------
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		// Unsubscribing keeps a page that is off stage from reacting to inventory changes or to
		// the recipe details page.
		FApp.PlayerData.InventoryChangedEvent -= MarkCraftingTextDirtyFlag;

		FApp.HUD.PageRecipeDetails.PageVisibleEvent -= HandleRecipeDetailsPageVisible;
	}
	
	//--------------------------------------------------------------------
	protected void HandleInventoryButtonRelease(FUIButton button, FTouch touch)
	{
		// While the story popup is on, the press goes through only if it matches the popup's
		// expected button and the story can advance. It then advances the story before swapping to
		// the inventory page.
		if (FApp.HUD.PageStoryPopup.On)
		{
			if (!FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name)) return;
			if (!FApp.HUD.PageStoryPopup.CanAdvanceStory()) return;
			
			FApp.HUD.PageStoryPopup.AdvanceStory();
		}
		FApp.HUD.PopPage(FApp.HUD.PageCrafting, false);
		FApp.HUD.PushPage(FApp.HUD.PageInventory);
	}

	//--------------------------------------------------------------------
	public void SetFilter(string recipeName)
	{
		// Three cases. An empty name with a filter set clears it. Any name different from the
		// stored one, including null against a set filter, is stored. An equal name does nothing,
		// so repeated calls cause no refresh.
		if (string.IsNullOrEmpty(recipeName) && mFilter != null)
		{
			mFilter = null;
			// While the page is off, only the stored filter changes; HandleAddedToStage applies it
			// through RefreshCraftingScrollList.
			if (On)
			{
				mTitle.Text = FLoc.GetString("CraftingPage.Title"); 
				RefreshCraftingScrollList();
			}
		}
		else if (!string.Equals(mFilter, recipeName))
		{
			mFilter = recipeName;
			if (On)
			{
				FRecipe recipe = FApp.RecipeManager.GetRecipe(recipeName);
				if (recipe != null)
				{
					// If the name resolves to no recipe, the title is left alone here, and
					// RefreshCraftingScrollList then sets the plain title.
					mTitle.Text = FLoc.Format("CraftingPage.RecipeTitle", recipe.DisplayName);
				}
				RefreshCraftingScrollList();
			}
		}
	}

	//--------------------------------------------------------------------
	public void SetBackPage(FUIPage backPage)
	{
		// A page cannot be its own back page; passing this page keeps the previous back page.
		if (backPage != this)
		{
			mBackPage = backPage;
		}
	}
	
	//--------------------------------------------------------------------
	protected void HandleRecipeDetailsPageVisible(bool isVisible)
	{
		// Only the showing of the details page is handled; hiding it does not bring this dialog
		// back.
		if (isVisible)
		{
			TransitionOut(mDialog);
		}
	}

	//--------------------------------------------------------------------
	protected void HandleBackButton(FUIButton button, FTouch touch)
	{
		if (FApp.HUD.PageStoryPopup.On)
		{
			if (!FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name)) return;
			if (!FApp.HUD.PageStoryPopup.CanAdvanceStory()) return;
			
			FApp.HUD.PageStoryPopup.AdvanceStory();
		}
		// Without a back page the button does nothing beyond the story step. Otherwise this page
		// transitions out and the back page is pushed, unless it is already on.
		if (mBackPage != null)
		{
			TransitionOut();
			if (!mBackPage.On)
			{
				FApp.HUD.PushPage(mBackPage);
			}
		}
	}
}

/// <summary>
/// A scroll list cell that shows either a card or a recipe icon with a wrapped name label below;
/// the Init overload used decides which.
/// </summary>
public class FGearInfoSlot : FUIScrollListItem
{
	// Member Data
	protected FCardDisplay mCardDisplay = null;
	protected FRecipeDisplay mRecipeDisplay = null;
	protected FLabel mLabel;
	protected FLabel mCountLabel;
	protected Vector2 mSize = Vector2.zero;
	protected string mIconName = string.Empty;
	protected string mText = string.Empty;
	//--------------------------------------------------------------------
	public FGearInfoSlot() : base()
	{
	}

	//--------------------------------------------------------------------
	// Init methods.
	
	//--------------------------------------------------------------------
	public void Init(Vector2 size, string recipeName)
	{
		// An invalid name leaves the cell empty and mSize unchanged.
		if (recipeName == null || !FUtil.Valid(recipeName))
		{
			return;
		}
		mSize = size;
		LayoutRecipe(size, recipeName);
	}

	//--------------------------------------------------------------------
	public void Init(Vector2 size, FCard card)
	{
		if (card == null)
		{
			return;
		}
		mSize = size;
		LayoutCard(size, card);
	}
	//--------------------------------------------------------------------
	public void LayoutCard(Vector2 size, FCard card)
	{
		if (card == null)
		{
			return;
		}
		// The display is a square 10 narrower than the cell; for the popup's 125 by 185 cells that
		// is 115 by 115.
		float bigEdge = size.x - 10f;
		
		if (mCardDisplay == null)
		{
			mCardDisplay = new FCardDisplay(FApp.PlayerData.HumanPlayer, false, false);
		}
		
		mCardDisplay.DisplaySize = new Vector2(bigEdge, bigEdge);
		
		// The portrait is 87 percent of the display, 100.05 for a 115 display.
		mCardDisplay.PortraitSize = new Vector2(mCardDisplay.DisplaySize.x * 0.87f, mCardDisplay.DisplaySize.y * 0.87f); // trying to minimize overlap of T3 star being cut off.
		mCardDisplay.Init(null, null, 0, card, false, true, null);
		mCardDisplay.HideLevelInfo = true;
		mCardDisplay.HideUpgradeIcon = true;
		mCardDisplay.DisableBackground();

		mCardDisplay.SetCard(card, FApp.PlayerData.HumanPlayer);

		mCardDisplay.AddSimpleConstraintX(mCardDisplay.DisplaySize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Fit);
		mCardDisplay.AddSimpleConstraintY(mCardDisplay.DisplaySize.y, null, FNode.Sides.Top, FNode.Sides.Top, 0, FNode.ScaleControls.Fit);
		AddChild(mCardDisplay);
		
		// The label is created once with the first card's name; later calls only reapply
		// constraints, so its text does not follow a new card.
		if (mLabel == null)
		{
			mLabel = new FLabel(FHUD.DefaultFontStyle, card.VisibleName, 24);
			mLabel.ClipAndWrap(true);
		}
		mLabel.AddSimpleConstraintX(size.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Fit);
		// The label fills the height left under the display: 185 - 115 = 70 in the popup, starting
		// 5 below the display's bottom.
		mLabel.AddSimpleConstraintY(size.y - mCardDisplay.DisplaySize.y, mCardDisplay, FNode.Sides.Bottom, FNode.Sides.Top, -5, FNode.ScaleControls.Fit);
		AddChild(mLabel);
		
	}

	//--------------------------------------------------------------------
	public void LayoutRecipe(Vector2 size, string recipeName)
	{
		float bigEdge = size.x - 10f;

		FRecipe recipe = FApp.RecipeManager.GetRecipe(recipeName);
		// An unknown recipe name returns before anything is built, leaving the cell without
		// children.
		if (recipe == null)
		{
			return;
		}
		
		// Built and initialized for the first recipe name only; a later call with another name
		// reapplies constraints but keeps the first recipe. The icon is 75 percent of the border,
		// 86.25 for a 115 border.
		if (mRecipeDisplay == null)
		{
			mRecipeDisplay = new FRecipeDisplay();
			mRecipeDisplay.BorderSize = new Vector2(bigEdge, bigEdge);
			mRecipeDisplay.IconSize = new Vector2(mRecipeDisplay.BorderSize.x * 0.75f, mRecipeDisplay.BorderSize.y * 0.75f);
			mRecipeDisplay.Initialize(recipeName, null, false, null);
			mRecipeDisplay.SetText(string.Empty);
			// The icon's collider is switched off, so the icon itself takes no presses inside this
			// cell.
			mRecipeDisplay.Icon.Collider.Enabled = false;
		}
		mRecipeDisplay.AddSimpleConstraintX(mRecipeDisplay.BorderSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Fit);
		mRecipeDisplay.AddSimpleConstraintY(mRecipeDisplay.BorderSize.y, null, FNode.Sides.Top, FNode.Sides.Top, 0, FNode.ScaleControls.Fit);
		AddChild(mRecipeDisplay);
		
		if (mLabel == null)
		{
			mLabel = new FLabel(FHUD.DefaultFontStyle, recipe.DisplayName, 24);
			mLabel.ClipAndWrap(true);
		}
		mLabel.AddSimpleConstraintX(size.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Fit);
		mLabel.AddSimpleConstraintY(size.y - mRecipeDisplay.BorderSize.y, mRecipeDisplay, FNode.Sides.Bottom, FNode.Sides.Top, -5, FNode.ScaleControls.Fit);
		AddChild(mLabel);
	}

}

/// <summary>
/// A modal popup over the whole screen that lists the cards and recipes of one loot collection and
/// closes on a press of its full-screen collider.
/// </summary>
public class FPageCraftingPackOpen : FUIPage
{
	protected FNode mDialog;
	protected FUICollider mTouchCollider;
	protected FUICollider mDialogCollider;
	protected FSlicedSprite mDetailBackground;
	protected FLabel mTitle;
	protected FLabel mDescription;

	protected FUIScrollList mGearInfoList;
	protected FMatchLootCollection mLoot;
	protected List<FGearInfoSlot> mInfoSlotItems = new List<FGearInfoSlot>();

	//--------------------------------------------------------------------
	public FPageCraftingPackOpen() : base("PageCraftingPackOpen")
	{
		
	}
	protected static Vector2 cDialogSize = new Vector2(685, 395);
	protected static float cTitleFontSize = 48;
	protected static float cDetailFontSize = 32;
	protected static Vector2 cInfoPanelItemSize = new Vector2(125, 185);
	/// <summary>
	/// Static initializers run in textual order, so cDialogSize and the font sizes must stay above
	/// the sizes derived from them. This one works out to 479.5 by 57.6, and the next to 548 by
	/// 38.4.
	/// </summary>
	protected static Vector2 cTitleSize = new Vector2(cDialogSize.x * 0.7f, cTitleFontSize * 1.2f);
	protected static Vector2 cDescriptionSize = new Vector2(cDialogSize.x * 0.8f, cDetailFontSize * 1.2f);
	protected static Vector2 cListSize = new Vector2(640,175);
	
	//--------------------------------------------------------------------
	public override void Initialize()
	{
		base.Initialize();
		
		TransitionDialogInTime = 0.5f;
		TransitionDialogOutTime = 0.35f;
		TransitionFadeInTime = 0.25f;
		TransitionFadeOutTime = 0.2f;
		TransitionStyle = TransitionStyles.ScalePosition;
		DarkenLowerPages = true;
		
		Layout(LayoutStyles.Center);
	}

	//--------------------------------------------------------------------
	public override void Layout(LayoutStyles style)
	{
		base.Layout(style);
		
		float screenWidth = Futile.Screen.Width;
		float screenHeight = Futile.Screen.Height;
		// The page itself spans the whole screen, centered.
		AddSimpleConstraintX(screenWidth, null, Sides.Center, Sides.Center, 0, FNode.ScaleControls.Fit);
		AddSimpleConstraintY(screenHeight, null, Sides.Middle, Sides.Middle, 0, FNode.ScaleControls.Fit);
		
		if (mTouchCollider == null)
		{
			mTouchCollider = new FUICollider("DetailsTouchCollider");
			mTouchCollider.SignalPress -= HandleTouch;
			mTouchCollider.SignalPress += HandleTouch;
		}
		// This full-screen collider catches presses anywhere and routes them to HandleTouch, which
		// closes the dialog.
		mTouchCollider.SetSize(Mathf.FloorToInt(screenWidth), Mathf.FloorToInt(screenHeight));
		mTouchCollider.AddSimpleConstraintX(screenWidth, null, Sides.Center, Sides.Center, 0, FNode.ScaleControls.Fit);
		mTouchCollider.AddSimpleConstraintY(screenHeight, null, Sides.Middle, Sides.Middle, 0, FNode.ScaleControls.Fit);
		AddChild(mTouchCollider);
		
		if (mDialogCollider == null)
		{
			mDialogCollider = new FUICollider("DetailsDialogCollider");
		}
		// A second collider the size of the dialog, added after the full-screen one, with no press
		// handler of its own.
		mDialogCollider.SetSize(Mathf.FloorToInt(cDialogSize.x), Mathf.FloorToInt(cDialogSize.y));
		mDialogCollider.AddSimpleConstraintX(cDialogSize.x, null, Sides.Center, Sides.Center, 0, FNode.ScaleControls.Fit);
		mDialogCollider.AddSimpleConstraintY(cDialogSize.y, null, Sides.Middle, Sides.Middle, 0, FNode.ScaleControls.Fit);
		AddChild(mDialogCollider);
		
		if (mDialog == null)
		{
			mDialog = new FNode("BuildingDetailDialog");
		}
		mDialog.AddSimpleConstraintX(screenWidth, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Fit);
		mDialog.AddSimpleConstraintY(screenHeight, null, Sides.Middle, Sides.Middle, 0, FNode.ScaleControls.Fit);
		AddChild(mDialog);
		
		if (mDetailBackground == null)
		{
			mDetailBackground = new FSlicedSprite("BuildingBG", "VectorBox06.png");
		}
		mDetailBackground.AddSimpleConstraintX(cDialogSize.x, null, Sides.Center, Sides.Center, 0, FNode.ScaleControls.Fit);
		mDetailBackground.AddSimpleConstraintY(cDialogSize.y, null, Sides.Middle, Sides.Middle, 0, FNode.ScaleControls.Fit);
		mDialog.AddChild(mDetailBackground);
		
		if (mTitle == null)
		{
			mTitle = new FLabel(FHUD.DefaultTitleFontStyle, string.Empty, cTitleFontSize);
		}
		mTitle.AddSimpleConstraintX(cTitleSize.x, mDetailBackground, Sides.Center, Sides.Center, 0, FNode.ScaleControls.Fit);
		mTitle.AddSimpleConstraintY(cTitleSize.y, mDetailBackground, Sides.Top, Sides.Top, -20, FNode.ScaleControls.Fit);
		mDialog.AddChild(mTitle);
		
		if (mDescription == null)
		{
			mDescription = new FLabel(FHUD.DefaultFontStyle, string.Empty, cDetailFontSize);
		}
		mDescription.Wrap = true;
		mDescription.AddSimpleConstraintX(cDescriptionSize.x, mTitle, Sides.Center, Sides.Center, 0, FNode.ScaleControls.Fit);
		// Title, description and list stack downward, with a 20 gap between each.
		mDescription.AddSimpleConstraintY(cDescriptionSize.y, mTitle, Sides.Bottom, Sides.Top, -20, FNode.ScaleControls.Fit);
		mDialog.AddChild(mDescription);
		
		if (mGearInfoList == null)
		{
			mGearInfoList = new FUIScrollList("InfoList");
			mGearInfoList.Initialize(cListSize, cInfoPanelItemSize);
		}
		mGearInfoList.AddSimpleConstraintX(cListSize.x, mDetailBackground, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Fit);
		mGearInfoList.AddSimpleConstraintY(cListSize.y, mDescription, FNode.Sides.Bottom, FNode.Sides.Top, -20, FNode.ScaleControls.Fit);
		mDialog.AddChild(mGearInfoList);

		// The list can scroll on both axes, though AddGearInfos lays its cells out in a single
		// row.
		mGearInfoList.CanScrollX = true;
		mGearInfoList.CanScrollY = true;
		mGearInfoList.ClipToExtents = true;
		
		
	}
	//--------------------------------------------------------------------
	public void OpenPack(FMatchLootCollection matchLoot)
	{
		// Data is set and the list rebuilt before the push; HandleAddedToStage calls Refresh again
		// from the same mLoot.
		SetupData(matchLoot);
		FApp.HUD.PushPage(FApp.HUD.PageCraftingPackOpen);

		// Trigger card celebration.
		bool triggerCelebration = false;
		// Each looted card is queued once, whatever its count. The celebration starts once, only
		// if the celebration page exists and at least one card was queued.
		foreach (KeyValuePair<FCard, int> kvp in matchLoot.cards)
		{
			if (FApp.HUD.PageCelebrateHeroUpgrade != null)
			{
				FApp.HUD.PageCelebrateHeroUpgrade.AddCard(kvp.Key);
				triggerCelebration = true;
			}
		}
		if (triggerCelebration)
		{
			FApp.HUD.PageCelebrateHeroUpgrade.StartCelebration();
		}
	}
	//--------------------------------------------------------------------
	public void SetupData(FMatchLootCollection matchLoot)
	{
		// mLoot must be set before the page is staged, since Refresh reads it without a null
		// check.
		mLoot = matchLoot;
		Refresh();
	}

	//--------------------------------------------------------------------
	public override void Refresh()
	{
		base.Refresh();
		mTitle.Text = FLoc.GetString("CraftingPackOpen.Title");
		mDescription.Text = FLoc.GetString("CraftingPackOpen.Details");
		AddGearInfos();
	}
	
	//--------------------------------------------------------------------
	protected void AddGearInfos()
	{
		if (mGearInfoList == null)
		{
			return;
		}
		if (mInfoSlotItems == null)
		{
			mInfoSlotItems = new List<FGearInfoSlot>();
		}
		
		// Unlike the crafting page, which reuses its slots, this list gets new cell objects on
		// every Refresh.
		mGearInfoList.RemoveItems(true);
		mInfoSlotItems.Clear();

		// Add cards.
		foreach (KeyValuePair<FCard, int> kvp in mLoot.cards)
		{
			// A card gets one cell whatever its count in the loot.
			FGearInfoSlot slot = null;
			slot = new FGearInfoSlot();
			slot.Init(cInfoPanelItemSize, kvp.Key);
			mInfoSlotItems.Add(slot);
		}

		// Add recipes.
		foreach (KeyValuePair<string, int> kvp in mLoot.recipes)
		{
			FGearInfoSlot slot = null;
			// A recipe gets one cell per unit: a count of 3 adds three identical cells, and a
			// count of zero or less adds none.
			for (int i = 0; i < kvp.Value; i++)
			{
				slot = new FGearInfoSlot();
				slot.Init(cInfoPanelItemSize, kvp.Key);
				mInfoSlotItems.Add(slot);
			}
			
		}

		for (int i = 0; i < mInfoSlotItems.Count; i++)
		{
			if (mInfoSlotItems[i] != null)
			{
				mGearInfoList.AddItem(mInfoSlotItems[i]);
			}
		}
		
		// Cells are laid out in one row, and the scroll resets to MaxScrollX and MinScrollY after
		// each rebuild.
		mGearInfoList.LayoutHorizontal(cListSize, cInfoPanelItemSize);
		mGearInfoList.SetScrollPosition(new Vector2(mGearInfoList.MaxScrollX, mGearInfoList.MinScrollY));

		// Re-centers the dialog collider and background vertically after each rebuild.
		mDialogCollider.AddSimpleConstraintY(cDialogSize.y, null, Sides.Middle, Sides.Middle, 0, FNode.ScaleControls.Fit);
		mDetailBackground.AddSimpleConstraintY(cDialogSize.y, null, Sides.Middle, Sides.Middle, 0, FNode.ScaleControls.Fit);
	}

	//--------------------------------------------------------------------
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		Refresh();

		TransitionIn(mDialog);
		FApp.SoundManager.PlaySoundSet("UI_Card_Info");
	}
	
	//--------------------------------------------------------------------
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		// The same sound set plays when the popup opens and when it closes.
		FApp.SoundManager.PlaySoundSet("UI_Card_Info");
	}
	
	//--------------------------------------------------------------------
	protected void HandleTouch(FUICollider collider, FTouch touch)
	{
		// A press anywhere on the full-screen collider closes the dialog; no separate close button
		// is built.
		TransitionOut(mDialog);
	}

}

/// <summary>
/// A credits entry with a title line and a wrapped description, whose ItemSize grows with the
/// description's wrapped height.
/// </summary>
public class FCreditsListItem : FUIScrollListItem
{
	protected FLabel mTitleLabel;
	protected FLabel mDescriptionLabel;
	
	protected Vector2 mSuggestedSize = new Vector2(100, 20); // to get the text right-sized.
	protected float mBetweenItemSpacing = 20f;
	
	/// <summary>
	/// cTitleBorder pads the title on both sides and separates it from the description; cTextBorder
	/// pads the description on both sides.
	/// </summary>
	protected float cTitleBorder = 15f;
	protected float cTitleHeight = 48f;
	protected float cTextBorder = 40f;
	//----------------------------------------
	public FCreditsListItem()
	{
	}
	
	//--------------------------------------------------------------------
	public void SetData(Vector2 size, string title, string description, float betweenItemSpacing)
	{
		// Both values are kept so RefreshSize can later recompute the wrap width and the height.
		mSuggestedSize = size;
		mBetweenItemSpacing = betweenItemSpacing;
		
		if (mTitleLabel == null)
		{
			mTitleLabel = new FLabel(FHUD.DefaultStrokeFontStyle, string.Empty, 36);
			mTitleLabel.Color = Color.white;
			mTitleLabel.JustificationX = FNode.Sides.Left;
		}
		mTitleLabel.Text = title;
		mTitleLabel.AddSimpleConstraintX(size.x - cTitleBorder * 2, null, FNode.Sides.Left, FNode.Sides.Left, cTitleBorder, FNode.ScaleControls.Fit);
		// The title height here is the literal 48 while ItemSize uses cTitleHeight, so changing
		// one means changing the other.
		mTitleLabel.AddSimpleConstraintY(48, null, FNode.Sides.Top, FNode.Sides.Top, 0, FNode.ScaleControls.Fit);
		AddChild(mTitleLabel);
		
		if (mDescriptionLabel == null)
		{
			mDescriptionLabel = new FLabel(FHUD.DefaultFontStyle, string.Empty, 24);
			mDescriptionLabel.Color = Color.white;
			mDescriptionLabel.JustificationX = FNode.Sides.Left;
			mDescriptionLabel.JustificationY = FNode.Sides.Top;
			mDescriptionLabel.ClipAndWrap(true);
		}
		mDescriptionLabel.AddSimpleConstraintX(size.x - cTextBorder* 2, null, FNode.Sides.Left, FNode.Sides.Left, cTextBorder, FNode.ScaleControls.Fit);
		// The 100 height is provisional; RefreshSize replaces it with the measured text height.
		mDescriptionLabel.AddSimpleConstraintY(100, mTitleLabel, FNode.Sides.Bottom, FNode.Sides.Top, -cTitleBorder, FNode.ScaleControls.Fit);
		AddChild(mDescriptionLabel);
		
		mDescriptionLabel.Text = description;
		// Must follow setting the description text, because RefreshSize measures that text.
		RefreshSize();
	}
	
	//--------------------------------------------------------------------
	public void RefreshSize()
	{
		float descriptionHeight = 0;
		if (mDescriptionLabel != null)
		{
			if (!string.IsNullOrEmpty(mDescriptionLabel.Text))
			{
				// Wrap width is the suggested width minus both text borders, divided by the
				// label's x scale so the wrap fits on screen. Width 600 at scale 0.5 gives (600 -
				// 80) / 0.5 = 1040; scales at or below epsilon skip the division.
				float clip = mSuggestedSize.x - cTextBorder * 2;
				if (mDescriptionLabel.LocalScale.x > FUtil.Epsilon)
				{
					clip /= mDescriptionLabel.LocalScale.x;
				}
				mDescriptionLabel.TextParams.ClipWidth = clip;
				// Text quads are rebuilt first so that TextHeight reflects the new clip width.
				mDescriptionLabel.CreateTextQuads();
				descriptionHeight = mDescriptionLabel.TextHeight;
			}
			
			mDescriptionLabel.AddSimpleConstraintY(descriptionHeight, mTitleLabel, FNode.Sides.Bottom, FNode.Sides.Top, -cTitleBorder, FNode.ScaleControls.Fit);
		}
		
		// Height sums title, gap, description and spacing: a 60-high description with spacing 20
		// gives 48 + 15 + 60 + 20 = 143, and empty text gives 83.
		ItemSize = new Vector2(mSuggestedSize.x, cTitleHeight + cTitleBorder + descriptionHeight + mBetweenItemSpacing);
	}
}
