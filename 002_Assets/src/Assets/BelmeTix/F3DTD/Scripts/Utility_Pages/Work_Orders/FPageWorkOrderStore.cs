/// <summary>
/// Shows the recipes available to the current level's building as a horizontally scrolling row of
/// slots, with a detail panel for the selected recipe. Layout builds the scroll background, list,
/// scrollbar, empty-list label and detail panel once, and reapplies their constraints on every
/// call. RefreshWorkOrders fills the list from the player's level info, and RecipeSelected shows a
/// recipe in the panel. The panel calls back into StartWork, which closes the page. Inventory
/// changes only set a dirty flag, and HandleUpdate acts on it at most once per frame by refreshing
/// each slot's upgrade icon.
/// </summary>
public class FPageWorkOrderStore : FPageInventoryBase 
{
    public FMapTerritory Level { get; set; }

    protected const int cNumColumns = 1;

    protected UnityEngine.Vector2 mScrollListSize;
    protected UnityEngine.Vector2 mItemSize;
    protected FUIScrollList mScrollList;
    protected FUIScrollbar mScrollBar;
    protected FSlicedSprite mScrollBackground;

    protected FLabel mNoWorkOrdersLabel;

    public static UnityEngine.Vector2 cWorkOrderPageButtonScrollSize = new UnityEngine.Vector2(24.0f, 12.0f);
    public static UnityEngine.Vector2 cWorkOrderPageScrollbarOffset = new UnityEngine.Vector2(0.0f, 5.0f);
    /// <summary>
    /// Unlike the two static vectors above, this is an instance field, so the constructor can give
    /// each page its own width without changing the others.
    /// </summary>
    protected UnityEngine.Vector2 cWorkOrderPageScrollbarSize = new UnityEngine.Vector2(10.0f, 10.0f);

    /// <summary>
    /// Set by the inventory-changed event and cleared in HandleUpdate, so several inventory changes
    /// within one frame cause only one RefreshCraftingText pass.
    /// </summary>
    protected bool mCraftingTextDirtyFlag;

    protected FWorkOrderPanel mWorkOrderPanel;

    public FPageWorkOrderStore() : base("PageWorkOrderStore")
    {
        // The list is 50 units narrower than the dialog, and the scrollbar and detail panel take
        // the same width through cWorkOrderPageScrollbarSize.x.
        mScrollListSize = new UnityEngine.Vector2(mDialogSize.x - 50.0f, 150f);
        mItemSize = new UnityEngine.Vector2(118f, 118f);
        cWorkOrderPageScrollbarSize.x = mScrollListSize.x;
    }

    public override void Initialize()
    {
        base.Initialize();

        Layout(FNode.LayoutStyles.Everything);
    }

    public override void Layout(FNode.LayoutStyles style)
    {
        base.Layout(style);

        // Children are created only on the first call, so repeated Layout calls reuse the same
        // nodes and only re-add their constraints.
        if (mScrollBackground == null)
        {
            mScrollBackground = new FSlicedSprite("scrollBackground", "BGTrans.png");
        }
        
        mScrollBackground.AddSimpleConstraintX(mScrollListSize.x, null, Sides.CENTER_X, Sides.CENTER_X, 0.0f, ScaleControls.BOTH_SIDES);
        mScrollBackground.AddSimpleConstraintY(mScrollListSize.y, mTitle, Sides.BOTTOM, Sides.TOP, -10.0f, ScaleControls.BOTH_SIDES);
        mDialog.AddChild(mScrollBackground);

        if (mScrollList == null)
        {
            mScrollList = new FUIScrollList("HeroesList");
            mScrollList.Initialize(mScrollListSize, mItemSize);
        }

        mScrollList.AddSimpleConstraintX(mScrollListSize.x - 10.0f, null, Sides.CENTER_X, Sides.CENTER_X, 0.0f, ScaleControls.BOTH_SIDES);
        mScrollList.AddSimpleConstraintY(mScrollListSize.y, null, Sides.CENTER_Y, Sides.CENTER_Y, 0.0f, ScaleControls.BOTH_SIDES);
        mScrollList.ClipToExtents = true;
        mScrollList.CanScrollX = true;
        mScrollList.CanScrollY = false;
        // Scrolling is horizontal only, which matches the single row of slots (cNumColumns is 1).
        mScrollList.LayoutHorizontal(mScrollListSize, mItemSize);
        mScrollBackground.AddChild(mScrollList);
		
        // The scrollbar is created after mScrollList and mScrollBackground because it binds to the
        // list and is constrained against both.
        if (mScrollBar == null)
        {
            mScrollBar = new FUIScrollbar("WorkOrderPageScrollBar");
            mScrollBar.Initialize(mScrollList, cWorkOrderPageScrollbarSize, new UnityEngine.Vector2(0.0f, 0.0f), new UnityEngine.Vector2(4.0f, 2.0f), new UnityEngine.Vector2(4.0f, 2.0f), 40.0f, "ScrollArrowUp.png", "ScrollArrowDown.png", "ScrollBar.png", "BlackSquare.png", new UnityEngine.Color(1.0f, 1.0f, 1.0f, 0.8f), false, true);
        }

        mScrollBar.AddSimpleConstraintX(cWorkOrderPageScrollbarSize.x, mScrollList, Sides.CENTER_X, Sides.CENTER_X, 0.0f, ScaleControls.BOTH_SIDES);
        mScrollBar.AddSimpleConstraintY(cWorkOrderPageScrollbarSize.y, mScrollBackground, Sides.BOTTOM, Sides.BOTTOM, cWorkOrderPageScrollbarOffset.y, ScaleControls.BOTH_SIDES);
        mScrollBackground.AddChild(mScrollBar);

        mTitle.Text = FLoc.GetString("WorkOrderPage.Title");
        
        mDescription.Text = string.Empty;

        if (mNoWorkOrdersLabel == null)
        {
            mNoWorkOrdersLabel = new FLabel("NoWorkOrders", FHUD.DefaultFontStyle, FLoc.GetString("WorkOrderPage.NoWorkOrders"), 24.0f);
        }

        mNoWorkOrdersLabel.AddSimpleConstraintX(mScrollListSize.x, null, Sides.CENTER_X, Sides.CENTER_X, 0.0f, ScaleControls.BOTH_SIDES);
        mNoWorkOrdersLabel.AddSimpleConstraintY(35.0f, null, Sides.CENTER_Y, Sides.CENTER_Y, 0.0f, ScaleControls.BOTH_SIDES);
        mDialog.AddChild(mNoWorkOrdersLabel);
        
        if (mWorkOrderPanel == null)
        {
            mWorkOrderPanel = new FWorkOrderPanel("WorkOrderPanel");
        }
        // The detail panel takes its width from the scrollbar size, so it lines up with the scroll
        // area.
        mWorkOrderPanel.DetailPanelSize = new UnityEngine.Vector2(cWorkOrderPageScrollbarSize.x, 420.0f);
        mWorkOrderPanel.Level = Level;
        mWorkOrderPanel.AddSimpleConstraintX(mWorkOrderPanel.DetailPanelSize.x, mScrollBackground, Sides.CENTER_X, Sides.CENTER_X, 0.0f, ScaleControls.BOTH_SIDES);
        mWorkOrderPanel.AddSimpleConstraintY(mWorkOrderPanel.DetailPanelSize.y, mScrollBackground, Sides.BOTTOM, Sides.TOP, -10.0f, ScaleControls.BOTH_SIDES);
        mDialog.AddChild(mWorkOrderPanel);
        // The panel stays hidden until RecipeSelected fills it and shows it.
        mWorkOrderPanel.Visible = false;
    }

    public void RefreshWorkOrders()
    {
        if (mScrollList == null)
        {
            return;
        }
        
        // The scroll offset is saved before the items are removed so the view does not jump when
        // the list is rebuilt with the same recipes.
        UnityEngine.Vector2 save = new UnityEngine.Vector2(mScrollList.ScrollPosition.x,mScrollList.ScrollPosition.y);
		// Items are removed before the level and building lookups run, so if either lookup fails
		// the list is left empty. Level must already be set, because its LevelName is read without
		// a null check.
		mScrollList.RemoveItems();
        
        FLevelInfo info = FApp.PlayerData.GetLevelInfo(Level.LevelName);
        if (info == null)
        {
            return;
        }
        
        FBuildable buildable = null;
        if (!FApp.BuildManager.GetBuildable(info.AggregateBuildableType, out buildable))
        {
            return;
        }

        // Each recipe gets a new slot wired to RecipeSelected, so tapping a slot opens its
        // details.
        System.Collections.Generic.List<FRecipe> recipes = FApp.RecipeManager.GetRecipesForBuilding(info);
        
        foreach (FRecipe recipe in recipes)
        {
            FRecipeDisplaySlotItem item = new FRecipeDisplaySlotItem();
            item.Initialize(recipe, RecipeSelected);

            // The upgrade icon is only turned on here because the slots are newly created;
            // RefreshCraftingText turns it both on and off for existing slots.
            if (recipe.HaveRequiredItems(FApp.PlayerData.Inventory))
            {
                item.EnableUpgradeIcon();
            }

            mScrollList.AddItem(item);
        }
        
        mScrollList.LayoutHorizontal(mScrollListSize, mItemSize);
        mScrollList.SetScrollPosition(save);

        // The "no work orders" label is shown exactly when the rebuilt list has no items.
        if (mScrollList.ListItems.Count > 0)
        {
            mNoWorkOrdersLabel.Visible = false;
        }
        else
        {
            mNoWorkOrdersLabel.Visible = true;
        }
    }

    protected void MarkCraftingTextDirtyFlag()
    {
        mCraftingTextDirtyFlag = true;
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        // The flag is cleared after the refresh, so a change raised during the refresh leads to
        // another pass on the next frame.
        if (mCraftingTextDirtyFlag)
        {
            RefreshCraftingText();
            mCraftingTextDirtyFlag = false;
        }
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // The list is filled before the title and the initial selection are set, since both depend
        // on its items.
        RefreshWorkOrders();
        
        if (Level != null)
        {
            FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(Level.LevelName);
            if (levelInfo == null)
            {
                return;
            }
            
            FBuildable buildable = null;
            if (!FApp.BuildManager.GetBuildable(levelInfo.AggregateBuildableType, out buildable))
            {
                return;
            }
            
            mTitle.Text = buildable.VisibleName;
        }

        // Removing the handler before adding it keeps a single subscription when the page is added
        // to the stage more than once; HandleRemovedFromStage removes it again.
        FApp.PlayerData.InventoryChangedEvent -= MarkCraftingTextDirtyFlag;
        FApp.PlayerData.InventoryChangedEvent += MarkCraftingTextDirtyFlag;

        // The scroll is first set to the horizontal maximum, and the code below then scrolls to
        // the first item when there is one.
        mScrollList.SetScrollPosition(new UnityEngine.Vector2(mScrollList.MaxScrollX, mScrollList.MinScrollY));

        TransitionIn(mDialog);

        // The first slot is selected automatically, so the detail panel opens already filled
        // instead of staying hidden.
        FRecipeDisplaySlotItem recipeItem = null;
        if (mScrollList.ListItems.Count > 0)
        {
            recipeItem = mScrollList.ListItems[0] as FRecipeDisplaySlotItem;
            if (recipeItem != null && recipeItem.RecipeDisplay != null)
            {
                RecipeSelected(recipeItem.RecipeDisplay);
                mScrollList.ScrollToItem(recipeItem);
            }
        }
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        FApp.PlayerData.InventoryChangedEvent -= MarkCraftingTextDirtyFlag;
    }

    protected void ClosePage()
    {
        TransitionOut(mDialog);
    }

    protected void RecipeSelected(FRecipeDisplay recipeDisplay)
    {
        if (recipeDisplay == null || mWorkOrderPanel == null)
        {
            return;
        }
        
        // All glows are cleared first so that only the newly selected slot stays highlighted.
        foreach (FUIScrollListItem listItem in mScrollList.ListItems)
        {
            FRecipeDisplaySlotItem recipeItem = listItem as FRecipeDisplaySlotItem;
            if (recipeItem != null && recipeItem.RecipeDisplay != null)
            {
                recipeItem.RecipeDisplay.DisableGlow();
            }
        }
        
        // StartWork is passed as the panel's callback, so acting in the panel closes this page.
        mWorkOrderPanel.Refresh(recipeDisplay.RecipeName, StartWork);
        mWorkOrderPanel.Visible = true;
        mWorkOrderPanel.Level = Level;
        recipeDisplay.EnableGlow();
        mWorkOrderPanel.ResizeChildren();
    }

    protected void ItemSelected(string workOrderName)
    {
        if (!FUtil.Valid(workOrderName))
        {
            return;
        }
        
        // The cost check uses the building's current BuildableLevel and the gold resource type.
        // For example, a work order that costs more gold than the player holds shows the
        // insufficient-funds message and leaves the page open.
        FLevelInfo info = FApp.PlayerData.GetLevelInfo(Level.LevelName);
        if (info == null)
        {
            return;
        }
        
        FBuildable buildable = null;
        if (!FApp.BuildManager.GetBuildable(info.AggregateBuildableType, out buildable))
        {
            return;
        }
        
        FBuildingWorkOrder workOrder = null;
        if (!buildable.GetWorkOrderByName(info.BuildableLevel, workOrderName, out workOrder))
        {
            return;
        }
        
        FResourceType resourceType = FApp.ResourceManager.GetType(FApp.ResourceManager.ResourceIDs.Gold);
        if (!FApp.PlayerData.CanPayCost(resourceType.ID, workOrder.Cost))
        {
            CenterScreenMessage(FLoc.GetString("InsufficientFunds"), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
            return;
        }
        
        // The page closes only after the building work has started.
        Level.StartBuildingWork(workOrder);
        ClosePage();
    }
    
    protected void StartWork(FBuildingWorkOrder workOrder)
    {
        ClosePage();
    }

    public void RefreshCraftingText()
    {
        if(mScrollList == null)
        {
            return;
        }
        
        foreach(FUIScrollListItem slotItem in mScrollList.ListItems)
        {
            FRecipeDisplaySlotItem recipeSlot = slotItem as FRecipeDisplaySlotItem;
            if(recipeSlot == null || recipeSlot.RecipeDisplay == null || !FUtil.Valid(recipeSlot.RecipeDisplay.RecipeName))
            {
                continue;
            }
            
            FRecipe recipe = FApp.RecipeManager.GetRecipe(recipeSlot.RecipeDisplay.RecipeName);
            if(recipe == null)
            {
                continue;
            }
            
            // Both branches are needed because existing slots may have their icon switched on from
            // an earlier pass.
            if (recipe.HaveRequiredItems(FApp.PlayerData.Inventory))
            {
                recipeSlot.EnableUpgradeIcon();
            }
            else
            {
                recipeSlot.DisableUpgradeIcon();
            }
        }
        
    }
}
