/*
 * Builds and runs the heroes screen, a full-screen page with a horizontal scroll list. The list
 * holds one card slot for each card that the "Realm" civ accepts, or for every card when that civ
 * is missing. Beside it are a details panel and an upgrade panel for the selected card, plus gold
 * and gem bars. Layout creates each widget once and re-applies its constraints on every call,
 * while RefreshHeroes rebuilds the list, keeping the scroll position and the selection by card
 * name. Adding the page to the stage hooks the HUD and player-data events, refreshes and selects a
 * card, and removal unhooks them. FHeroesListItem is a separate list entry showing one card with
 * its upgrade cost.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The overrides here each call the FPageInventoryBase version first. mDialog, mTitle and
/// mDescription are inherited and are not declared in this class.
/// </summary>
public class FPageHeroes : FPageInventoryBase {
	protected const int cNumColumns = 1;
	/// <summary>
	/// Set in the constructor to the screen width minus 50 by 150 high. RefreshHeroes also lays its
	/// items out against this size.
	/// </summary>
	protected Vector2 mScrollListSize;
	protected Vector2 mItemSize;
	protected FUIScrollList mScrollList;
	protected FUIScrollbar mScrollBar;

	/// <summary>
	/// Hides the base member of the same name with an instance field. The constructor overwrites
	/// its x, and the two side panels in Layout are sized as fractions of that width.
	/// </summary>
	new protected Vector2 cHeroesPageScrollbarSize = new Vector2 (536, 10.0f);

	// values defined in code below that need to be retained for RefreshHeroes to work properly
	protected FSlicedSprite mScrollBackground;
	protected FHeroDetailsPanel mHeroDetailsPanel;
	protected FHeroUpgradePanel mHeroUpgradePanel; 
	protected FLabel mNoHeroesLabel;
	/// <summary>
	/// Display of the card whose panels are shown. HandleDisplayCard sets it, and RefreshHeroes
	/// re-points it at the rebuilt display with the same card name, because the old displays are
	/// removed.
	/// </summary>
	protected FCardDisplay mSelectedCard = null;
	
	/// <summary>
	/// These start true so the first HandleUpdate fills both bars. RefreshHeroes raises them again,
	/// and UpdateGold and UpdateGems clear them only once the matching bar exists.
	/// </summary>
	protected bool mNeedToUpdateGold = true;
	protected bool mNeedToUpdateGems = true;
	protected FResourceBar mGold;
	protected FResourceBar mGems;

	public FPageHeroes() : base ("PageHeroes") {
		// Example: on a 1024-wide screen the list is 974 wide and the scrollbar 954. Every card
		// slot is scaled from the 118 x 118 item size.
		mDialogSize = new Vector2(Futile.Screen.Width, Futile.Screen.Height);
		mScrollListSize = new Vector2(mDialogSize.x - 50.0f, 150.0f);
		mItemSize = new Vector2(118, 118);
		cHeroesPageScrollbarSize.x = mScrollListSize.x - 20;
	}

	public static Vector2 cHeroesPageButtonScrollSize = new Vector2(12f, 24f);
	public static Vector2 cHeroesPageScrollbarOffset = new Vector2 (0, 17.0f);

	public override void Initialize() {
		base.Initialize();
		DarkenLowerPages = true;

		// Building the widgets here means mScrollList, the panels and the bars exist before
		// RefreshHeroes or HandleAddedToStage read them.
		Layout(LayoutStyles.PORTRAIT);
	}
	
	public override void Layout (FNode.LayoutStyles style) {
		base.Layout (style);

		// Layout Method handles generic parts of the page UI - NO data should be placed on for this page,
		// rather the RefreshHeroes function should handle this.
		if (mScrollBackground == null) {
			mScrollBackground = new FSlicedSprite ("scrollBackground", "BGTrans.png");
		}
		mScrollBackground.AddSimpleConstraintX (mScrollListSize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0, FNode.ScaleControls.USE_MINIMUM);
		// Sits 10 units from mDescription, on the description's top edge.
		mScrollBackground.AddSimpleConstraintY (mScrollListSize.y, mDescription, FNode.Sides.BOTTOM, FNode.Sides.TOP, -10, FNode.ScaleControls.USE_MINIMUM);
		mDialog.AddChild (mScrollBackground);
		
		if (mScrollList == null) { 
			mScrollList = new FUIScrollList("HeroesList");
			mScrollList.Initialize(mScrollListSize, mItemSize);
		}	

		mScrollList.AddSimpleConstraintX(mScrollListSize.x - 10, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0, FNode.ScaleControls.USE_MINIMUM);
		mScrollList.AddSimpleConstraintY(mScrollListSize.y, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0, FNode.ScaleControls.USE_MINIMUM);
		mScrollList.ClipToExtents = true;
		mScrollList.CanScrollX = true;
		mScrollList.CanScrollY = false;
		// The list is laid out empty here and again in RefreshHeroes once items have been added.
		mScrollList.LayoutHorizontal(mScrollListSize, mItemSize);
		mScrollBackground.AddChild(mScrollList);

		if (mScrollBar == null) {
			mScrollBar = new FUIScrollbar ("HerosPageScrollBar");
			// The scrollbar is bound to mScrollList, so it tracks that list's horizontal scroll.
			mScrollBar.Initialize (mScrollList, cHeroesPageScrollbarSize, new Vector2 (0, 0), new Vector2 (4, 2), new Vector2 (4, 2), // offsets
				40f,
				"ScrollArrowUp.png", "ScrollArrowDown.png", "ScrollBar.png", "BlackSquare.png", new Color (1.0f, 1.0f, 1.0f, 0.8f));
		}
		mScrollBar.AddSimpleConstraintX (cHeroesPageScrollbarSize.x, mScrollBackground, FNode.Sides.CENTER, FNode.Sides.CENTER, cHeroesPageScrollbarOffset.x, FNode.ScaleControls.USE_MINIMUM);
		mScrollBar.AddSimpleConstraintY (cHeroesPageScrollbarSize.y, mScrollBackground, FNode.Sides.BOTTOM, FNode.Sides.TOP, cHeroesPageScrollbarOffset.y, FNode.ScaleControls.USE_MINIMUM);	
		mDialog.AddChild(mScrollBar);
		
		mTitle.Text = FLoc.GetString("HeroesPage.Title");
		// The description is left blank, but it still anchors the scroll background and the
		// vertical centre of the two resource bars.
		mDescription.Text = String.Empty;

		if (mHeroDetailsPanel == null) {
			mHeroDetailsPanel = new FHeroDetailsPanel("DetailsPanel");
		}
		// The details panel takes 40% of the scrollbar width and is aligned left. The upgrade
		// panel takes 58% and is aligned right. With a 954 scrollbar that is 381.6 and 553.32,
		// leaving a 19.08 gap between them.
		mHeroDetailsPanel.DetailPanelSize = new Vector2 (cHeroesPageScrollbarSize.x * 0.40f, 420.0f);
		mHeroDetailsPanel.AddSimpleConstraintX (mHeroDetailsPanel.DetailPanelSize.x, mScrollBar, FNode.Sides.LEFT, FNode.Sides.LEFT, 0, FNode.ScaleControls.USE_MINIMUM);
		mHeroDetailsPanel.AddSimpleConstraintY (mHeroDetailsPanel.DetailPanelSize.y, mScrollBackground, FNode.Sides.BOTTOM, FNode.Sides.TOP, -10, FNode.ScaleControls.USE_MINIMUM);	
		mDialog.AddChild(mHeroDetailsPanel);
		// Both panels stay hidden until HandleDisplayCard selects a card.
		mHeroDetailsPanel.Visible = false;

		if (mHeroUpgradePanel == null) {
			mHeroUpgradePanel = new FHeroUpgradePanel("UpgradePanel");
		}
		mHeroUpgradePanel.PanelSize = new Vector2 (cHeroesPageScrollbarSize.x * 0.58f, 420.0f);
		mHeroUpgradePanel.AddSimpleConstraintX (mHeroUpgradePanel.PanelSize.x, mScrollBar, FNode.Sides.RIGHT, FNode.Sides.RIGHT, 0, FNode.ScaleControls.USE_MINIMUM);
		mHeroUpgradePanel.AddSimpleConstraintY (mHeroUpgradePanel.PanelSize.y, mScrollBackground, FNode.Sides.BOTTOM, FNode.Sides.TOP, -10, FNode.ScaleControls.USE_MINIMUM);	
		mDialog.AddChild(mHeroUpgradePanel);
		mHeroUpgradePanel.Visible = false;
		
		if (mNoHeroesLabel == null) {
			// RefreshHeroes shows this label only when the rebuilt list has no items.
			mNoHeroesLabel = new FLabel("NoHeroes", FHUD.DefaultFontStyle, FLoc.GetString("HeroesPage.NoHeroes"), 24f);
		}
		mNoHeroesLabel.AddSimpleConstraintX(mScrollListSize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0, FNode.ScaleControls.USE_MINIMUM);
		mNoHeroesLabel.AddSimpleConstraintY(35, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0, FNode.ScaleControls.USE_MINIMUM);
		mDialog.AddChild(mNoHeroesLabel);

		// The gold bar is anchored 15 units in from the list's left edge, and the gems bar 5 units
		// in from its right edge.
		FResourceType goldResourceType = FApp.ResourceManager.GetType(FApp.ResourceManager.ResourceIDs.Gold);
		if (mGold == null) {
			mGold = new FResourceBar();
			mGold.Initialize(goldResourceType);
		}
		mGold.Layout();
		mGold.AddSimpleConstraintX(FResourceBar.cBarSize.x, mScrollList, FNode.Sides.LEFT, FNode.Sides.LEFT, 15);
		mGold.AddSimpleConstraintY(FResourceBar.cBarSize.y, mDescription, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE);
		mDialog.AddChild(mGold);
		
		FResourceType gemsResourceType = FApp.ResourceManager.GetType(FApp.ResourceManager.ResourceIDs.Gems);
		if (mGems == null) {
			mGems = new FResourceBar();
			mGems.Initialize(gemsResourceType);
		}
		mGems.Layout();
		mGems.AddSimpleConstraintX(FResourceBar.cBarSize.x, mScrollList, FNode.Sides.RIGHT, FNode.Sides.RIGHT, 5);
		mGems.AddSimpleConstraintY(FResourceBar.cBarSize.y, mDescription, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE);
		mDialog.AddChild(mGems);
	}

	/// <summary>
	/// The card argument is never read; it only gives the method a shape that can subscribe to
	/// ConfirmUpgradeEvent.
	/// </summary>
	public void RefreshHeroes(FCard card = null) {
		// The flags are raised before the null check, so the bars are still refreshed by
		// HandleUpdate when the list has not been built.
		mNeedToUpdateGold = true;
		mNeedToUpdateGems = true;

		if(mScrollList == null) { return; }

		// The metamap player is refreshed first because every new slot and both panels are
		// initialised with it.
		FApp.PlayerData.RefreshMetamapPlayer();
		// The scroll position is copied before the items are removed and restored after the new
		// layout, so a rebuild does not move the view.
		Vector2 saveScroll = new Vector2(mScrollList.ScrollPosition.x, mScrollList.ScrollPosition.y);
		mScrollList.RemoveItems(true);
		
		FCiv realmCiv = FApp.CivManager.GetCiv("Realm");
		foreach(KeyValuePair<string, FCard> each in FApp.CardManager.Cards) {
			bool show = true;
			// A card is skipped only when the Realm civ exists and rejects the card's key.
			if ((realmCiv != null) && (!realmCiv.IsValidCard (each.Key)))
				show = false;

			if (show) {
				FCardSlotPanel item = new FCardSlotPanel();
				item.Init(FApp.PlayerData.MetamapPlayer, null, null, mScrollList, -1);
				item.Card.ShowSelectedBG = true;
				item.Card.NodeSize = mItemSize;
				// Example: display 118 × 0.92 = 108.56 and portrait 118 × 0.813 ≈ 95.93, so the
				// card sits inside its 118 slot.
				item.Card.DisplaySize = mItemSize * 0.92f;
				item.Card.PortraitSize = mItemSize * 0.813f;
				item.Card.Init(new FCardDisplay.CardClickedFunc(HandleDisplayCard), 
								null, 
								-1, 
								null, 
								true, 
								true,
								mScrollList);
				item.Card.DisableBackground();
				item.Card.HideUpgradeIcon = false;
				item.SetCardData(each.Value, false);
				mScrollList.AddItem(item);
				
				// Matching is by card name, because the previous display object no longer belongs
				// to the list.
				if (mSelectedCard != null) { 
					// re-select cards if we had a selected one from before
					if ((mSelectedCard != null) && mSelectedCard.Card != null && mSelectedCard.Card.Name.Equals(item.Card.Card.Name)){
						mSelectedCard = item.Card;
					}
				}
			}
		}
		mScrollList.LayoutHorizontal(mScrollListSize, mItemSize);
		mScrollList.SetScrollPosition(saveScroll);

		// The label toggles both ways here, so it hides again once cards appear.
		if(mScrollList.ListItems.Count <= 0) {
			mNoHeroesLabel.Visible = true;
		}
		else {
			mNoHeroesLabel.Visible = false;
		}

		if (mHeroDetailsPanel != null && mSelectedCard != null) {
			// Both panels are refreshed with true here, whereas HandleDisplayCard passes false
			// when a card is clicked.
			mHeroDetailsPanel.Refresh(mSelectedCard.Card, FApp.PlayerData.MetamapPlayer, true);
		}
		
		if (mHeroUpgradePanel != null && mSelectedCard != null) {
			mHeroUpgradePanel.Refresh(mSelectedCard.Card, FApp.PlayerData.MetamapPlayer, true);
		}

		if(mSelectedCard != null) {
			// Glow is re-applied because the matching display was just created without it.
			mSelectedCard.EnableGlow();
		}
}

	public override void HandleAddedToStage() {
		base.HandleAddedToStage();
		// Removing before adding keeps exactly one subscription for each handler, even if the page
		// is added to the stage again without being removed.
		FApp.HUD.ConfirmUpgradeEvent -= RefreshHeroes;
		FApp.HUD.ConfirmUpgradeEvent += RefreshHeroes;
		FApp.PlayerData.PlayerGoldChangedEvent -= UpdateGold;
		FApp.PlayerData.PlayerGoldChangedEvent += UpdateGold;
		FApp.PlayerData.PlayerGemsChangedEvent -= UpdateGems;
		FApp.PlayerData.PlayerGemsChangedEvent += UpdateGems;
		FApp.HUD.PageRecipeDetails.PageVisibleEvent -= HandleRecipeDetailsPageVisible;
		FApp.HUD.PageRecipeDetails.PageVisibleEvent += HandleRecipeDetailsPageVisible;

		// The rebuild runs before any scrolling or selection, since both depend on the new list
		// items.
		RefreshHeroes();

		// start inventory list off scrolled all the way right and selecting 1st hero ('deck')
		mScrollList.SetScrollPosition(new Vector2(mScrollList.MaxScrollX, mScrollList.MinScrollY));
		TransitionIn(mDialog);

		FindBounceNode();

		// select a card
		if(mScrollList.ListItems != null && mScrollList.ListItems.Count > 0) {
			FCardSlotPanel newSelectedCard = null;
			Vector2 outPos = Vector2.zero;
			bool wasSelectionFound = false;
			if(mSelectedCard != null) {
				foreach(FUIScrollListItem item in mScrollList.ListItems) {
					FCardSlotPanel cardSlot = item as FCardSlotPanel;
					if (cardSlot != null && cardSlot.Card != null && cardSlot.Card.Card != null && mSelectedCard.Card != null && cardSlot.Card.Card.Name.Equals(mSelectedCard.Card.Name)) {
						newSelectedCard = cardSlot;
						HandleDisplayCard(cardSlot.Card, out outPos);
						wasSelectionFound = true;
						break;
					}
				}
			}
			
			// Also covers a previous selection whose card is no longer in the list.
			if(mSelectedCard == null || !wasSelectionFound) {
				newSelectedCard = mScrollList.ListItems[0] as FCardSlotPanel;
				if (newSelectedCard != null && newSelectedCard.Card != null) {
					HandleDisplayCard(newSelectedCard.Card, out outPos);
				}
			}
			
			if (newSelectedCard != null) {
				mScrollList.ScrollToItem(newSelectedCard);
			}

		}
	}

	public override void HandleRemovedFromStage() {
		base.HandleRemovedFromStage();
		// Mirrors the subscriptions in HandleAddedToStage, so a removed page gets no upgrade,
		// currency or recipe-page callbacks.
		FApp.HUD.ConfirmUpgradeEvent -= RefreshHeroes;
		FApp.PlayerData.PlayerGoldChangedEvent -= UpdateGold;
		FApp.PlayerData.PlayerGemsChangedEvent -= UpdateGems;
		FApp.HUD.PageRecipeDetails.PageVisibleEvent -= HandleRecipeDetailsPageVisible;
	}
		
	/// <summary>
	/// A flag stays set until its bar exists, so the update is retried on every frame until then.
	/// </summary>
	protected override void HandleUpdate() {
		base.HandleUpdate();
		if( mNeedToUpdateGold ) {
			UpdateGold();
		}
		if( mNeedToUpdateGems ) {
			UpdateGems();
		}	
	}
 
	/// <summary>
	/// While the story popup is on, only a button that matches the current story step and can
	/// advance it gets through, and it advances the story. Any other button does nothing. After
	/// that check, the heroes page is swapped for the inventory page.
	/// </summary>
	protected void HandleInventoryButtonRelease(FUIButton button, FTouch touch) {
		if (FApp.HUD.PageStoryPopup.On) {
			if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) && FApp.HUD.PageStoryPopup.CanAdvanceStory()) {
				FApp.HUD.PageStoryPopup.AdvanceStory();
			} else {
				// disable this event
				return;
			}
		}

		FApp.HUD.PopPage(FApp.HUD.PageHeroes, false);
		FApp.HUD.PushPage(FApp.HUD.PageInventory);
	}
	
	/// <summary>
	/// Comparator that puts the item with the greater CanUpgrade() result first, by comparing item
	/// 2 against item 1.
	/// </summary>
	private static int SortByCraftableHeroes(FUIScrollListItem item1, FUIScrollListItem item2) {
		FHeroesSlotItem slotItem1 = item1 as FHeroesSlotItem;
		FHeroesSlotItem slotItem2 = item2 as FHeroesSlotItem;
		
		if ((item1 == null) || (item2 == null)) {
			return 0;
		}

		return slotItem2.CanUpgrade().CompareTo(slotItem1.CanUpgrade());
	}

	/// <summary>
	/// Comparator that puts the smaller IsMaxLevel value first.
	/// </summary>
	private static int SortByMaxLevel(FUIScrollListItem item1, FUIScrollListItem item2) {
		FHeroesSlotItem slotItem1 = item1 as FHeroesSlotItem;
		FHeroesSlotItem slotItem2 = item2 as FHeroesSlotItem;
		
		if ((item1 == null) || (item2 == null)) {
			return 0;
		}
		
		return slotItem1.IsMaxLevel.CompareTo(slotItem2.IsMaxLevel);
	}

	/// <summary>
	/// Negating the comparison puts the greater IsUnlocked() result first.
	/// </summary>
	private static int SortByUnlockedHeroes(FUIScrollListItem item1, FUIScrollListItem item2) {
		FHeroesSlotItem slotItem1 = item1 as FHeroesSlotItem;
		FHeroesSlotItem slotItem2 = item2 as FHeroesSlotItem;
		
		if ((item1 == null) || (item2 == null)) {
			return 0;
		}
		
		return -slotItem1.IsUnlocked().CompareTo(slotItem2.IsUnlocked());
	}
	
	/// <summary>
	/// Comparator that returns 0 unless both items are FHeroesSlotItem, and otherwise puts the
	/// greater CanUnlock() result first.
	/// </summary>
	private static int SortByCanUnlock(FUIScrollListItem item1, FUIScrollListItem item2) {
		FHeroesSlotItem item1Hero = item1 as FHeroesSlotItem;
		FHeroesSlotItem item2Hero = item2 as FHeroesSlotItem;
		
		if ((item1Hero == null) || (item2Hero == null)) {
			return 0;
		}
		
		return -item1Hero.CanUnlock().CompareTo(item2Hero.CanUnlock());
	}

	/// <summary>
	/// Sorts by unlocked, then upgradable, then unlockable, then max level. Each later key is
	/// consulted only when every earlier key ties.
	/// </summary>
	private static int SortHeroes(FUIScrollListItem item1, FUIScrollListItem item2) {
		if ((item1 == null) || (item2 == null)) {
			return 0;
		}
		
		// Unlocked Heroes
		int compare = SortByUnlockedHeroes(item1, item2);
		if (compare == 0) {
			// Craftable Heroes
			compare = SortByCraftableHeroes(item1, item2);
			if (compare == 0) {
				// Can Unlock Cards
				compare = SortByCanUnlock(item1, item2);
				if (compare == 0) {
					// Max Level
					compare = SortByMaxLevel(item1, item2);
				}
			}
		}
		
		return compare;
	}

	/// <summary>
	/// Only the appearance of the recipe details page is handled; the dialog is not brought back
	/// when that page hides.
	/// </summary>
	protected void HandleRecipeDetailsPageVisible(bool isVisible) {
		if (isVisible) {
			TransitionOut(mDialog);
		}
	}
	
	/// <summary>
	/// Returns false and changes nothing when the story popup blocks the tap. Otherwise it makes
	/// card the sole glowing selection and fills both panels. outPos is always zero.
	/// </summary>
	protected bool HandleDisplayCard(FCardDisplay card, out Vector2 outPos) {
		outPos = Vector2.zero;
		// prevent selection of anything but the story step card while in story mode
		if (FApp.HUD.PageStoryPopup.On) {
			// Story inputs for cards are matched as "Button" plus the card name.
			if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput("Button" + card.Card.Name) && FApp.HUD.PageStoryPopup.CanAdvanceStory()) {
				FApp.HUD.PageStoryPopup.AdvanceStory();
			} else {
				// disable this event
				return false;
			}
		}

		mSelectedCard = card;
		// Glow is cleared on every slot first, so at most one card glows after the tap.
		foreach(FUIScrollListItem item in mScrollList.ListItems) {
			FCardSlotPanel slot = item as FCardSlotPanel;
			if(slot == null || slot.Card == null) { continue; }
			slot.Card.DisableGlow();
		}
		card.EnableGlow();
		mHeroDetailsPanel.Refresh(card.Card, FApp.PlayerData.MetamapPlayer, false);
		mHeroDetailsPanel.Visible = true;
		
		mHeroUpgradePanel.Refresh(card.Card, FApp.PlayerData.MetamapPlayer, false);
		mHeroUpgradePanel.Visible = true;

		return true;
	}
	
	/// <summary>
	/// Also subscribed directly to PlayerGoldChangedEvent. If the bar is missing, the flag is set
	/// so HandleUpdate retries.
	/// </summary>
	protected void UpdateGold() {
		if( mGold != null ) {
			mGold.UpdateResource();
			mNeedToUpdateGold = false;
		}
		else {
			mNeedToUpdateGold = true;
		}
	}
	
	/// <summary>
	/// Same scheme for gems, driven by PlayerGemsChangedEvent and the mNeedToUpdateGems flag.
	/// </summary>
	protected void UpdateGems() {
		if( mGems != null ) {
			mGems.UpdateResource();
			mNeedToUpdateGems = false;
		}
		else {
			mNeedToUpdateGems = true;
		}
	}
	
}

/// <summary>
/// A list entry that shows one card with its name, details, gold upgrade cost, a buy button and a
/// max-level label. Its widgets are created once and re-constrained on each Initialize call.
/// </summary>
public class FHeroesListItem : FUIScrollListItem {
	protected FNode mPanel;
	protected FSlicedSprite		mItemButton;
	protected FLabel			mName;
	protected FLabel 			mDescription;
	protected FSprite			mCostIcon;
	protected FLabel			mCost;
	protected FUIButton			mBuyButton;
	public FCard			mCard;
	public FPlayer			mPlayer;

	public FCardDisplay 	mCardDisplay;
	protected FUIButton			mDetailButton;
	protected FLabel			mMaxLevelText;
	
	public FHeroesListItem() {
	}
	
	/// <summary>
	/// After base.Initialize, the method builds nothing when the card or the player is null.
	/// </summary>
	public void Initialize(Vector2 size, FCard card, FPlayer player) {
		base.Initialize();
		
		if(card == null) { return; }
		if (player == null) {
			return; 
		}
		mCard = card;
		mPlayer = player;

		// The level comes from the player's stored XP for this card. The card counts as max level
		// once that level reaches NumLevels.
		int xp = FApp.PlayerData.GetCardXP(card.Name);
		int level = card.GetLevelForXP(xp);
		bool maxLevel = level >= card.NumLevels;
		bool hasMaterials = card.CanUpgrade(level, player);
		// The cost is read with a null argument, then checked against the player's gold to decide
		// the cost label's colour.
		float upgradeCost = card.GetCostToUpgrade(null);
		
		FResourceType resourceType = FApp.ResourceManager.GetType(FApp.ResourceManager.ResourceIDs.Gold);
		bool confirmCost = FApp.PlayerData.CanPayCost(resourceType.ID, upgradeCost);
		
		if(mPanel == null) {
			mPanel = new FNode("BuildableItemPanel");
		}
		mPanel.AddSimpleConstraintX(size.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0);
		mPanel.AddSimpleConstraintY(size.y, null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 0);
		AddChild(mPanel);
		
		if(mItemButton == null) {
			mItemButton = new FSlicedSprite("ItemButton", "VectorBox04.png");
		}
		mItemButton.AddSimpleConstraintX(size.x * 0.95f, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0, FNode.ScaleControls.USE_MINIMUM);
		// The height is the slot height minus FPageStore.cExtraHeight, and the box is anchored at
		// the bottom.
		mItemButton.AddSimpleConstraintY(size.y - FPageStore.cExtraHeight, null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 0, FNode.ScaleControls.USE_MINIMUM);
		mPanel.AddChild(mItemButton);
		
		if(mCardDisplay == null) {
			// Created without a player; the block below assigns the player and runs Init.
			mCardDisplay = new FCardDisplay((FPlayer)null, false, false);

		    mCardDisplay.HideConsumableTag = true;
			mCardDisplay.NodeSize = new Vector2(0,0);
			mCardDisplay.DisplaySize = new Vector2(150, 150);
			mCardDisplay.PortraitSize = new Vector2(131.76f, 131.76f);
		}
		FCardDisplay.CardClickedFunc dummyFunction = null;
		// may already have been initialized when we added the card to the dictionary to make sure GUI gets updated.
		if(mCardDisplay.Player == null) {
			mCardDisplay.Player = player;
			// Init runs only while Player is null, so later Initialize calls keep the first player
			// and the first !hasMaterials flag passed here.
			mCardDisplay.Init(dummyFunction, null, -1, null, !hasMaterials, false);

			// Both colliders are turned off so the card image takes no taps; interaction goes
			// through the buttons.
			if(mCardDisplay.GetCollider() != null) {
				mCardDisplay.GetCollider().Enabled = false;
			}
			if(mCardDisplay.GetDragCollider() != null) {
				mCardDisplay.GetDragCollider().Enabled = false;
			}
		}

		mCardDisplay.AddSimpleConstraintX(150, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0);
		mCardDisplay.AddSimpleConstraintY(150, mItemButton, FNode.Sides.TOP, FNode.Sides.MIDDLE, 0);
		mItemButton.AddChild(mCardDisplay);

		// must happen AFTER mCardDisplay is added as a child node above!
		mCardDisplay.SetCard(card, player);
		mCardDisplay.OverrideLock(true, false); 

		String name = mCard.VisibleName;
		
		if(mName == null) {
			mName = new FLabel(FHUD.DefaultTitleFontStyle, name, 24f);
			mName.ClipAndWrap(true);
		}
		mName.AddSimpleConstraintX(size.x * 0.85f, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0);
		mName.AddSimpleConstraintY(65, mCardDisplay, FNode.Sides.BOTTOM, FNode.Sides.TOP, -15);
		mItemButton.AddChild(mName);
		
		if(mDescription == null) {			
			string details = card.Details;
			mDescription = new FLabel(FHUD.DefaultFontStyle, details, 20f);
			mDescription.JustificationY = FNode.Sides.MIDDLE;
			mDescription.ClipAndWrap(true);
		}
		mDescription.AddSimpleConstraintX(size.x * 0.85f, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0);
		mDescription.AddSimpleConstraintY(110, mName, FNode.Sides.BOTTOM, FNode.Sides.TOP, 5);
		mItemButton.AddChild(mDescription);

		if(mBuyButton == null) {
			// The name "Buy" plus the card name is what the story popup matches in
			// HandleItemButton.
			mBuyButton = new FUIButton("Buy" + card.Name);
			mBuyButton.SetBackground("InnerButtonGreen.png",false);
			mBuyButton.HandleRelease -= HandleItemButton;
			mBuyButton.HandleRelease += HandleItemButton;
		}
		mBuyButton.AddSimpleConstraintX(size.x * 0.75f, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0);
		mBuyButton.AddSimpleConstraintY(80, null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 15);
		mItemButton.AddChild(mBuyButton);
		
		if(mCost == null) {
			// The label text is the float cost's ToString(); for example, 250 shows as "250".
			mCost = new FLabel(FHUD.DefaultTitleFontStyle, upgradeCost.ToString(), 36f);
			mCost.Justify(FNode.Sides.RIGHT, FNode.Sides.MIDDLE);
		}
		mCost.AddSimpleConstraintX(size.x * 0.75f, null, FNode.Sides.CENTER, FNode.Sides.CENTER, -15);
		mCost.AddSimpleConstraintY(75, mBuyButton, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, -2);
		mBuyButton.AddChild(mCost);
		
		if(mCostIcon == null) {
			string costIconPath = resourceType.Icon;
			mCostIcon = new FSprite("CostIcon", costIconPath);
		}
		mCostIcon.AddSimpleConstraintX(96, mCost, FNode.Sides.LEFT, FNode.Sides.LEFT, -3);
		mCostIcon.AddSimpleConstraintY(96, mCost, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 3);
		mBuyButton.AddChild(mCostIcon);

		// The details button is built and wired up, but it is hidden and disabled on every
		// Initialize call.
		if(mDetailButton == null) {
			mDetailButton = new FUIButton("CardDetail");
			mDetailButton.SetBackground("InnerButtonBlue.png",false);
			mDetailButton.SetForeground("MoreInfoButton.png",0.6f);
			mDetailButton.HandleRelease -= HandleDetailsButton;
			mDetailButton.HandleRelease += HandleDetailsButton;
		}
		mDetailButton.AddSimpleConstraintX(48, null, FNode.Sides.RIGHT, FNode.Sides.RIGHT, -8);
		mDetailButton.AddSimpleConstraintY(48, null, FNode.Sides.TOP, FNode.Sides.TOP, -8);
		mItemButton.AddChild(mDetailButton);
		mDetailButton.Visible = false;
		mDetailButton.Enable(false);
		
		// A grey buy button signals missing materials, and a red cost signals that the player
		// cannot pay. Both colours are set back to white otherwise.
		if (!hasMaterials) {
			mBuyButton.Color = Color.gray;
		} else {
			mBuyButton.Color = Color.white;
		}

		if (!confirmCost) {
			mCost.Color = Color.red;
		} else {
			mCost.Color = Color.white;
		}

		if(mMaxLevelText == null) {
			mMaxLevelText = new FLabel("MaxLevelText", FHUD.DefaultTitleFontStyle, FLoc.GetString("MaxLevel"), 36f);
			mMaxLevelText.Color = Color.red;
		}
		mMaxLevelText.AddSimpleConstraintX(size.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0);
		mMaxLevelText.AddSimpleConstraintY(75, mBuyButton, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0);
		mItemButton.AddChild(mMaxLevelText);
		// At max level the buy button is hidden and disabled, so the max-level label shows in its
		// place. Below max, the label is hidden instead.
		if (maxLevel) {
			mBuyButton.Visible = false;
			mBuyButton.Enable(false);
		} else {
			mMaxLevelText.Visible = false;
		}

		ResizeChildren();
	}
	
	/// <summary>
	/// While the story popup is on, a button that does not match the current step, or a step that
	/// cannot advance, is ignored. Unlike the other handlers, this one does not advance the story
	/// itself before passing the card and player to HUD.HandleUpgrade.
	/// </summary>
	protected void HandleItemButton(FUIButton button, FTouch touch) {
		if (FApp.HUD.PageStoryPopup.On && (!FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) || !FApp.HUD.PageStoryPopup.CanAdvanceStory())) {
			// disable this event
			return;
		}

		FApp.HUD.HandleUpgrade(mCard, mPlayer, false);
	}
	
	/// <summary>
	/// Returns early when the display or the player was never set, which happens when Initialize
	/// returned early. The story check works as in the page's inventory button handler.
	/// </summary>
	protected void HandleDetailsButton(FUIButton button, FTouch touch) {
		if (mCardDisplay == null || mPlayer == null) { return; }

		if (FApp.HUD.PageStoryPopup.On) {
			if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) && FApp.HUD.PageStoryPopup.CanAdvanceStory()) {
				FApp.HUD.PageStoryPopup.AdvanceStory();
			} else {
				// disable this event
				return;
			}
		}

		// The detail page is filled with the card shown in the display, then pushed on top of the
		// list.
		FApp.HUD.PageCardDetail.SetupData(mPlayer, mCardDisplay.Card);
		FApp.HUD.PushPage(FApp.HUD.PageCardDetail);
	}
}
