/*
 * Builds and runs a dialog page that shows the player's inventory as a five-column, vertically
 * scrolling grid of recipe slots, with three sort buttons and a button that opens the store. The
 * slot objects are made once per recipe when the page is initialized, and RefreshInventory then
 * picks the ones the player owns, sorts them and refills the scroll list. While the page is on
 * stage, inventory-change events only set a dirty flag, and the next frame update rewrites the
 * slot texts in place. Leaving the stage removes the handlers and clears the recorded inventory
 * gains.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FPageInventory : FPageInventoryBase
{
	#region Constructors
	public FPageInventory() : 
		base("PageInventory")
	{
		// The list is 50 narrower and 228 shorter than the dialog, so a 1000 by 764 dialog gives a
		// 950 by 536 list. The scrollbar height is then set to match the list height.
		mScrollListSize = new Vector2(mDialogSize.x - 50.0f, mDialogSize.y - 228.0f);
		mInventoryItemSize = new Vector2(150.0f, 200.0f);
		cInventoryPageScrollbarSize.y = mScrollListSize.y;
	}
	#endregion
	
	#region Global Constants
	public static Vector2 cInventoryPageButtonScrollSize = new Vector2(24.0f, 12.0f);
	/// <summary>
	/// Gap between the scroll list's right edge and the scrollbar, used as the x offset in Layout.
	/// </summary>
	public static Vector2 cInventoryPageScrollbarOffset = new Vector2(2.0f, 0.0f);
	#endregion
	
	#region UI Layout
	public override void Initialize()
	{
		// Slots must exist before Layout, and Layout must run before RefreshInventory, which uses
		// the scroll list and the empty label that Layout creates.
		base.Initialize();

		InitializeInventorySlotItems();

		Layout(FNode.LayoutStyles.Unlocked);
	}

	public void InitializeInventorySlotItems()
	{
		// Keys come from the recipe dictionary, so they are unique within one pass. Each slot is
		// built at the final item size and kept for reuse on every refresh.
		if (mInventoryItems == null) mInventoryItems = new Dictionary<string, FInventorySlotItem>();

		Dictionary<string, FRecipe> all = FApp.RecipeManager.GetAllRecipes();
		foreach (var pair in all)
		{
			FInventorySlotItem item = new FInventorySlotItem();
			item.Initialize(pair.Value, mInventoryItemSize);
			mInventoryItems.Add(pair.Key, item);
		}
	}
	
	public override void Layout(FNode.LayoutStyles style)
	{
		base.Layout(style);

		Vector2 uISortButtonSize = new Vector2(150, 70);

		// Each control is created and its handler attached only once. Constraints and AddChild run
		// again on every Layout call. Removing the handler before adding it keeps a single
		// subscription.
		if (mSortAlphaButton == null)
		{
			mSortAlphaButton = new FUIButton("SortAlphaButton");
			mSortAlphaButton.HandleRelease -= HandleSortAlphaButton;
			mSortAlphaButton.HandleRelease += HandleSortAlphaButton;
			mSortAlphaButton.SetBackground("InnerButtonBlue.png", false);
			mSortAlphaButton.SetText(FLoc.GetString("Inventory.SortAlpha", false), FHUD.DefaultTitleFontStyle, 24.0f, 14.0f);
		}

		// The sort buttons form a row. Alpha sits 40 in from the background's left edge and 10
		// from the description. Count and rarity each sit 5 to the right of the previous button
		// and share alpha's vertical middle.
		mSortAlphaButton.AddSimpleConstraintX(uISortButtonSize.x, mBackground, FNode.Sides.Left, FNode.Sides.Left, 40, FNode.ScaleControls.AverageBoundsAndFullPos);
		mSortAlphaButton.AddSimpleConstraintY(uISortButtonSize.y, mDescription, FNode.Sides.Bottom, FNode.Sides.Top, -10, FNode.ScaleControls.AverageBoundsAndFullPos);
		mDialog.AddChild(mSortAlphaButton);

		if (mSortCountButton == null)
		{
			mSortCountButton = new FUIButton("SortCountButton");
			mSortCountButton.HandleRelease -= HandleSortCountButton;
			mSortCountButton.HandleRelease += HandleSortCountButton;
			mSortCountButton.SetBackground("InnerButtonBlue.png", false);
			mSortCountButton.SetText(FLoc.GetString("Inventory.SortCount", false), FHUD.DefaultTitleFontStyle, 24.0f, 14.0f);
		}
		
		mSortCountButton.AddSimpleConstraintX(uISortButtonSize.x, mSortAlphaButton, FNode.Sides.Right, FNode.Sides.Left, 5, FNode.ScaleControls.AverageBoundsAndFullPos);
		mSortCountButton.AddSimpleConstraintY(uISortButtonSize.y, mSortAlphaButton, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.AverageBoundsAndFullPos);
		mDialog.AddChild(mSortCountButton);

		if (mSortRarityButton == null)
		{
			mSortRarityButton = new FUIButton("SortRarityButton");
			mSortRarityButton.HandleRelease -= HandleSortRarityButton;
			mSortRarityButton.HandleRelease += HandleSortRarityButton;
			mSortRarityButton.SetBackground("InnerButtonBlue.png", false);
			mSortRarityButton.SetText(FLoc.GetString("Inventory.SortRarity", false), FHUD.DefaultTitleFontStyle, 24.0f, 14.0f);
		}
		
		mSortRarityButton.AddSimpleConstraintX(uISortButtonSize.x, mSortCountButton, FNode.Sides.Right, FNode.Sides.Left, 5, FNode.ScaleControls.AverageBoundsAndFullPos);
		mSortRarityButton.AddSimpleConstraintY(uISortButtonSize.y, mSortAlphaButton, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.AverageBoundsAndFullPos);
		mDialog.AddChild(mSortRarityButton);

		if (mBuyPacksButton == null)
		{
			mBuyPacksButton = new FUIButton("BuyPacksButton");
			mBuyPacksButton.HandleRelease -= HandleBuyPacksButtonRelease;
			mBuyPacksButton.HandleRelease += HandleBuyPacksButtonRelease;
			mBuyPacksButton.SetBackground("OuterButtonGreen.png", false);
			mBuyPacksButton.SetText(FLoc.GetString("Inventory.BuyPacks", false), FHUD.DefaultTitleFontStyle, 24.0f, 14.0f);
		}
		
		// The store button is 260 wide, 40 in from the background's right edge, and in line with
		// the sort row.
		mBuyPacksButton.AddSimpleConstraintX(260, mBackground, FNode.Sides.Right, FNode.Sides.Right, -40, FNode.ScaleControls.AverageBoundsAndFullPos);
		mBuyPacksButton.AddSimpleConstraintY(uISortButtonSize.y, mSortAlphaButton, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.AverageBoundsAndFullPos);
		mDialog.AddChild(mBuyPacksButton);

		if (mScrollList == null)
		{
			mScrollList = new FUIScrollList("InventoryList");
			mScrollList.Initialize(mScrollListSize, mInventoryItemSize);
		}

		mScrollList.AddSimpleConstraintX(mScrollListSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AverageBoundsAndFullPos);
		// The list is centered horizontally and hangs 10 below the button row. Clipping and
		// vertical-only scrolling keep the five-column grid inside its box.
		mScrollList.AddSimpleConstraintY(mScrollListSize.y, mBuyPacksButton, FNode.Sides.Bottom, FNode.Sides.Top, -10, FNode.ScaleControls.AverageBoundsAndFullPos);
		mScrollList.ClipToExtents = true;
		mScrollList.CanScrollX = false;
		mScrollList.CanScrollY = true;
		mScrollList.LayoutColumns(mScrollListSize, mInventoryItemSize, 5, false);
		mDialog.AddChild(mScrollList);

		if (mScrollBar == null)
		{
			mScrollBar = new FUIScrollbar("InventoryPageScrollBar");
			mScrollBar.Initialize(mScrollList, cInventoryPageScrollbarSize, 
			                      new Vector2(0.0f, 0.0f ), new Vector2(2.0f, 4.0f), new Vector2(2.0f, 4.0f), 40.0f, 
			                      "ScrollArrowUp.png", "ScrollArrowDown.png", "ScrollBar.png","BlackSquare.png", new Color(1,1,1,0.8f), false, false);
		}
		mScrollBar.AddSimpleConstraintX(cInventoryPageScrollbarSize.x, mScrollList, FNode.Sides.Right, FNode.Sides.Left, cInventoryPageScrollbarOffset.x, FNode.ScaleControls.AverageBoundsAndFullPos);
		mScrollBar.AddSimpleConstraintY(cInventoryPageScrollbarSize.y, mScrollList, FNode.Sides.Middle, FNode.Sides.Middle, cInventoryPageScrollbarOffset.y, FNode.ScaleControls.AverageBoundsAndFullPos);
		mDialog.AddChild(mScrollBar);

		if (mInventoryEmptyLabel == null)
		{
			// Centered over the list area. RefreshInventory shows it only when no slots were
			// added.
			mInventoryEmptyLabel = new FLabel("InventoryEmpty", FHUD.DefaultFontStyle, "Inventory is empty!", 24);
		}

		mInventoryEmptyLabel.AddSimpleConstraintX(mScrollListSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AverageBoundsAndFullPos);
		mInventoryEmptyLabel.AddSimpleConstraintY(200.0f, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.AverageBoundsAndFullPos);
		mDialog.AddChild(mInventoryEmptyLabel);
	}

	public void RefreshInventory()
	{
		if (mScrollList == null) return;

		// The position is saved because RemoveItems and LayoutColumns reset the content. It is
		// restored only when the list is not empty.
		Vector2 scrollPosition = new Vector2(mScrollList.ScrollPosition.x, mScrollList.ScrollPosition.y);

		mScrollList.RemoveItems(false);

		List<FInventorySlotItem> items = new List<FInventorySlotItem>();
		foreach (var pair in FApp.PlayerData.Inventory)
		{
			FRecipe recipeDirect;
			recipeDirect = FApp.RecipeManager.GetRecipe(pair.Key);
			FInventorySlotItem item = null;
			
			// An inventory entry is left out when its recipe is unknown or no slot was built for
			// it at initialization.
			if (recipeDirect == null || mInventoryItems.TryGetValue(pair.Key, out item) == false)
			{
			}
			else
			{
				item.UpdateRecipe();

				int delta = 0;
				// A missing gain leaves delta at 0, so the slot shows no change.
				FApp.PlayerData.InventoryGains.TryGetValue(item.RecipeName, out delta);

				item.DeltaCount = delta;
				item.UpdateRecipeDisplayText();
				items.Add(item);
			}
		}

		// List.Sort is not stable, so items that compare equal may swap places between refreshes.
		switch (mCurrentSortType)
		{
		case SortType.Alpha:
			items.Sort(FInventorySlotItem.CompareAlpha);
			break;
		case SortType.Count:
			items.Sort(FInventorySlotItem.CompareCount);
			break;
		case SortType.Rarity:
			items.Sort(FInventorySlotItem.CompareRarity);
			break;
		default:
			break;
		}
		
		for (int i = 0; i < items.Count; i++)
		{
			mScrollList.AddItem(items[i]);
		}
		
		if (mScrollList.ListItems != null && mScrollList.ListItems.Count > 0)
		{
			mScrollList.LayoutColumns(mScrollListSize, mInventoryItemSize, 5, false);
			mScrollList.SetScrollPosition(scrollPosition);
			mInventoryEmptyLabel.Visible = false;
		}
		else
		{
			mInventoryEmptyLabel.Visible = true;
		}
	}

	protected void HandleBuyPacksButtonRelease(FUIButton button, FTouch touch)
	{
		// While the story popup is up, a press counts only if it is the button the story expects
		// and the story can advance. Any other press is ignored.
		if (FApp.HUD.PageStoryPopup.On)
		{
			if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) && FApp.HUD.PageStoryPopup.CanAdvanceStory())
			{
				FApp.HUD.PageStoryPopup.AdvanceStory();
			}
			else
			{
				return;
			}
		}

		TransitionOut(mDialog);
		FApp.HUD.PageStore.OpenToTab("Crafting");
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// Removing each handler before adding it keeps one subscription even if the page is staged
		// again without having been removed.
		FApp.PlayerData.InventoryChangedEvent -= MarkInventoryTextDirtyFlag;
		FApp.PlayerData.InventoryChangedEvent += MarkInventoryTextDirtyFlag;
		FApp.HUD.PageRecipeDetails.PageVisibleEvent -= HandleRecipeDetailsPageVisible;
		FApp.HUD.PageRecipeDetails.PageVisibleEvent += HandleRecipeDetailsPageVisible;

		RefreshInventory();
		// After the refresh restores the old position, each showing of the page starts from the
		// top of the list.
		mScrollList.SetScrollPosition(new Vector2(mScrollList.MaxScrollX, mScrollList.MinScrollY));

		TransitionIn(mDialog);

		if (FApp.HUD.PageDebug != null) FApp.HUD.PageDebug.AnchorBugButtonMainMenu();
		FindBounceNode();
	}

	protected void MarkInventoryTextDirtyFlag()
	{
		// The refresh is deferred to HandleUpdate, so several inventory events in one frame lead
		// to a single text pass.
		mInventoryTextDirtyFlag = true;
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		if (mInventoryTextDirtyFlag)
		{
			RefreshInventoryText();
			mInventoryTextDirtyFlag = false;
		}
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
	
		FApp.PlayerData.InventoryChangedEvent -= MarkInventoryTextDirtyFlag;

		// Clearing the gains means the deltas on the next opening count only changes made after
		// this point.
		FApp.PlayerData.ResetInventoryGains();

		FApp.HUD.PageRecipeDetails.PageVisibleEvent -= HandleRecipeDetailsPageVisible;
	}

	protected void HandleRecipeDetailsPageVisible(bool isVisible)
	{
		if (isVisible) TransitionOut(mDialog);
	}
	
	/// <summary>
	/// Updates the counts and deltas of the slots already listed, without rebuilding or re-sorting
	/// the list.
	/// </summary>
	public void RefreshInventoryText()
	{
		foreach (var item in mScrollList.ListItems)
		{
			FInventorySlotItem slot = item as FInventorySlotItem;
			if (slot == null) continue;

			FRecipe recipe = FApp.RecipeManager.GetRecipe(slot.RecipeName);
			if (recipe == null) continue;

			int count = 0;
			if (FApp.PlayerData.Inventory.TryGetValue(slot.RecipeName, out count) == false)
			{
				// recipe scrolled into list but was removed from inventory, rebuild!
				RefreshInventory();
				// The list has just been rebuilt with fresh counts, so iterating the old items
				// would be pointless.
				break;
			}

			slot.UpdateRecipe();

			int delta = 0;
			FApp.PlayerData.InventoryGains.TryGetValue(slot.RecipeName, out delta);

			slot.DeltaCount = delta;
			slot.UpdateRecipeDisplayText();
		}
	}

	protected void HandleSortAlphaButton(FUIButton button, FTouch touch)
	{
		if (FApp.HUD.PageStoryPopup.On)
		{
			if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) && FApp.HUD.PageStoryPopup.CanAdvanceStory())
			{
				FApp.HUD.PageStoryPopup.AdvanceStory();
			}
			else
			{
				return;
			}
		}

		// Pressing the sort that is already active does nothing. Otherwise the list is rebuilt in
		// the new order.
		if (mCurrentSortType != SortType.Alpha)
		{
			mCurrentSortType = SortType.Alpha;
			RefreshInventory();
		}
	}

	protected void HandleSortCountButton(FUIButton button, FTouch touch)
	{
		if (FApp.HUD.PageStoryPopup.On)
		{
			if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) && FApp.HUD.PageStoryPopup.CanAdvanceStory())
			{
				FApp.HUD.PageStoryPopup.AdvanceStory();
			}
			else
			{
				return;
			}
		}

		// Same gating and rule as the alpha handler: rebuild only when the sort type changes.
		if (mCurrentSortType != SortType.Count)
		{
			mCurrentSortType = SortType.Count;
			RefreshInventory();
		}
	}

	protected void HandleSortRarityButton(FUIButton button, FTouch touch)
	{
		if (FApp.HUD.PageStoryPopup.On)
		{
			if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) && FApp.HUD.PageStoryPopup.CanAdvanceStory())
			{
				FApp.HUD.PageStoryPopup.AdvanceStory();
			}
			else
			{
				return;
			}
		}

		// Same gating and rule as the alpha handler: rebuild only when the sort type changes.
		if (mCurrentSortType != SortType.Rarity)
		{
			mCurrentSortType = SortType.Rarity;
			RefreshInventory();
		}
	}
	#endregion

	#region Helpers
	public enum SortType
	{
		Alpha,
		Count,
		Rarity,
	}
	#endregion

	#region Fields
	protected const int cNumColumns = 5;
	protected Vector2 mScrollListSize;
	protected Vector2 mInventoryItemSize;
	protected FUIScrollList mScrollList;
	/// <summary>
	/// Alpha is the default order on the first showing. It is kept across showings because nothing
	/// resets it.
	/// </summary>
	protected SortType mCurrentSortType = SortType.Alpha;
	protected FUIButton mSortAlphaButton;
	protected FUIButton mSortCountButton;
	protected FUIButton mSortRarityButton;
	protected FUIButton mBuyPacksButton;
	protected FLabel mInventoryEmptyLabel;
	protected FUIScrollbar mScrollBar;
	/// <summary>
	/// Keyed by recipe name. RefreshInventory looks slots up by the player's inventory keys.
	/// </summary>
	protected Dictionary<string, FInventorySlotItem> mInventoryItems;
	/// <summary>
	/// Set by the inventory-change event and cleared by HandleUpdate after RefreshInventoryText
	/// runs.
	/// </summary>
	protected bool mInventoryTextDirtyFlag;
	protected Vector2 cInventoryPageScrollbarSize = new Vector2(10.0f, 536.0f);
	#endregion
}
