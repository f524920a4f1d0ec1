/*
 * Shows a popup with one recipe's display and owned count, its description, and buttons to sell
 * it, open crafting filtered to it, or donate. Initialize(string) lays the controls out, then sets
 * RecipeName, whose setter fills them in through RefreshDetails. While on stage the page listens
 * for inventory changes and only sets a flag; the next HandleUpdate refreshes once, so several
 * changes in one frame cost one refresh. The sell and crafting handlers pass a tutorial popup gate
 * before acting.
 */
using UnityEngine;

public class FPageRecipeDetails : FPageInventoryBase 
{
	public FPageRecipeDetails() : base("RecipeDetails") {
	
	}
	
	public event System.Action<bool> PageVisibleEvent;
	
	protected string mRecipeName;
	public string RecipeName
	{
		get { return mRecipeName; }
		// Every assignment refreshes the display, so Layout must already have created the
		// controls.
		set
		{
			mRecipeName = value;
			RefreshDetails();
		}
	}
	
	protected FRecipeDisplay mRecipeDisplay;
	protected FLabel mRecipeDescription;
	protected FUIIconAndTextButton mSellButton;
	protected FUIButton mGuildDonateButton;
	protected FUIButton mCraftingButton;
	
	protected FNode mButtonContainer;
	
	public override void Initialize ()
	{
		base.Initialize();

		mDialogSize = new Vector2(600, 380);
		DarkenLowerPages = true;
	}
	
	/// <summary>
	/// Layout must run before RecipeName is set, since RefreshDetails writes into controls that
	/// Layout creates.
	/// </summary>
	public void Initialize(string recipeName)
	{
		Layout(FNode.LayoutStyles.ALIGN_CENTER);
		RecipeName = recipeName;
	}
	
	/// <summary>
	/// Creates each control only on the first call and reuses it afterward, but adds its
	/// constraints and reparents it on every call; it also hides the base close button and
	/// description label.
	/// </summary>
	public override void Layout (LayoutStyles style)
	{
		base.Layout(style);
		
		mCloseButton.Enable(false, false);
		mCloseButton.Visible = false;

		if (mRecipeDisplay == null) {
			mRecipeDisplay = new FRecipeDisplay();
		}
		
		// The 125 by 125 recipe display sits 20 in from the title's left edge with its top 5 below
		// the title's bottom; the 375 wide description starts 5 to its right, top aligned.
		mRecipeDisplay.AddSimpleConstraintX (125, mTitle, Sides.LEFT, Sides.LEFT, 20, ScaleControls.POSITION);
		mRecipeDisplay.AddSimpleConstraintY (125, mTitle, Sides.BOTTOM, Sides.TOP, -5, ScaleControls.POSITION);

		mDialog.AddChild(mRecipeDisplay);

		if(mRecipeDescription == null)
		{
			mRecipeDescription = new FLabel("RecipeDescription", FHUD.DefaultFontStyle, "Description goes here", 24);
			mRecipeDescription.ClipAndWrap(true);
		}
		
		mRecipeDescription.AddSimpleConstraintX (375, mRecipeDisplay, Sides.RIGHT, Sides.LEFT, 5, ScaleControls.POSITION);
		mRecipeDescription.AddSimpleConstraintY (125, mRecipeDisplay, Sides.TOP, Sides.TOP, 0, ScaleControls.POSITION);

		mDialog.AddChild(mRecipeDescription);

		if (mButtonContainer == null) {
			mButtonContainer = new FNode();
		}

		// A row placed 25 below the recipe display and later given a centered width of 550; the
		// sell button fills its right 275 and the donate button its left 275.
		mButtonContainer.AddSimpleConstraintY (FHUD.DefaultMetamapButtonHeight, mRecipeDisplay, Sides.BOTTOM, Sides.TOP, -25, ScaleControls.POSITION);
		
		if (mSellButton == null) {
			mSellButton = new FUIIconAndTextButton("SellButton");
			mSellButton.HandleRelease -= HandleSellButton;
			mSellButton.HandleRelease += HandleSellButton;
			mSellButton.SetBackground(FHUD.DefaultButtonBGImage);
		}

		mSellButton.AddSimpleConstraintX (275, null, Sides.RIGHT, Sides.RIGHT);
		mSellButton.AddSimpleConstraintY (FHUD.DefaultMetamapButtonHeight, null, Sides.CENTER, Sides.CENTER);

		mButtonContainer.AddChild(mSellButton);

		if (mGuildDonateButton == null) {
			mGuildDonateButton = new FUIButton("GuildDonate");
			mGuildDonateButton.HandleRelease -= HandleDonateButton;
			mGuildDonateButton.HandleRelease += HandleDonateButton;
			mGuildDonateButton.SetBackground(FHUD.DefaultButtonBGImage);
			mGuildDonateButton.SetText(FLoc.GetString("DonateToGuild"), FHUD.DefaultButtonFontStyle, 24, 14);
		}		

		mGuildDonateButton.AddSimpleConstraintX (275, null, Sides.LEFT, Sides.LEFT);
		mGuildDonateButton.AddSimpleConstraintY (FHUD.DefaultMetamapButtonHeight, null, Sides.CENTER, Sides.CENTER);
		mButtonContainer.AddChild(mGuildDonateButton);

		mButtonContainer.AddSimpleConstraintX(550, null, Sides.MIDDLE, Sides.MIDDLE);
		mDialog.AddChild(mButtonContainer);

		if (mCraftingButton == null) {
			mCraftingButton = new FUIButton("CraftingButton");
			mCraftingButton.HandleRelease += HandleCraftingPageButton;
			mCraftingButton.SetBackground(FHUD.DefaultButtonBGImage);
			mCraftingButton.SetText(FLoc.GetString("CraftingPage.Craft"), FHUD.DefaultButtonFontStyle, 24, 14);
		}
		// A 160 wide craft button pinned 20 in from the background's top right corner.
		mCraftingButton.AddSimpleConstraintX (160, mBackground, Sides.RIGHT, Sides.RIGHT, -20);
		mCraftingButton.AddSimpleConstraintY (FHUD.DefaultMetamapButtonHeight, mBackground, Sides.TOP, Sides.TOP, -20);
		mDialog.AddChild(mCraftingButton);

		mDescription.Visible = false;
	}
	
	/// <summary>
	/// Rebuilds every shown value from the recipe manager and the player inventory; TryGetValue
	/// leaves amount at 0 when the recipe is not owned, so the count shows 0.
	/// </summary>
	public void RefreshDetails()
	{
		FRecipe recipe = FApp.RecipeManager.GetRecipe(RecipeName);

		mRecipeDisplay.Initialize(RecipeName, this);
		
		int amount = 0;
		FApp.PlayerData.Inventory.TryGetValue(RecipeName, out amount);
		mRecipeDisplay.SetText(amount.ToString());

		mRecipeDescription.Text = recipe.Description;

		//sell for
		FResourceType goldType = FApp.ResourceManager.GetType(FApp.ResourceManager.ResourceIDs.Gold);
		// Uses the gold resource's icon when that type is registered, else a fixed gold icon file.
		if (goldType != null) {
			mSellButton.AddIconAndLabel(goldType.Icon, FLoc.GetString("Sell"), 64, FHUD.DefaultTitleFontStyle, 24, 5, 8);
		} else {
			mSellButton.AddIconAndLabel("IconCurrencyGold.png", FLoc.GetString("Sell"), 64, FHUD.DefaultTitleFontStyle, 24, 5, 8);
		}

		// Shows the recipe's GoodsValue on the sell button; when a label exists it is centered on
		// a 34 high band.
		mSellButton.AddIconLabel(recipe.GoodsValue.ToString(), FHUD.DefaultStrokeTitleFontStyle, 24);
		if(mSellButton.IconLabel != null)
		{
			mSellButton.IconLabel.Justify(FNode.Sides.MIDDLE, FNode.Sides.CENTER);
			mSellButton.IconLabel.AddSimpleConstraintY (34, null, Sides.CENTER, Sides.CENTER, 0, ScaleControls.POSITION);
		}

		mTitle.Text = recipe.DisplayName;
		
		// Re-runs sizing since the title, description and button contents may have changed.
		ResizeChildren();
	}
	
	/// <summary>
	/// Set by the inventory change event and cleared by HandleUpdate after one refresh, so a burst
	/// of changes collapses into one rebuild.
	/// </summary>
	protected bool mRecipeDetailsDirtyFlag = false;
	protected void MarkRecipeDetailsDirtyFlag()
	{
		mRecipeDetailsDirtyFlag = true;
	}
	
	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		
		if(mRecipeDetailsDirtyFlag)
		{
			RefreshDetails();
			mRecipeDetailsDirtyFlag = false;
		}
	}

	public override void HandleAddedToStage ()
	{
		base.HandleAddedToStage();
		
		// Removing first keeps a single subscription even if the page is added again;
		// HandleRemovedFromStage removes it so an offstage page is not refreshed.
		FApp.PlayerData.InventoryChangedEvent -= MarkRecipeDetailsDirtyFlag;
		FApp.PlayerData.InventoryChangedEvent += MarkRecipeDetailsDirtyFlag;

		TransitionIn(mDialog);
	}

	public override void HandleRemovedFromStage ()
	{
		base.HandleRemovedFromStage ();

		FApp.PlayerData.InventoryChangedEvent -= MarkRecipeDetailsDirtyFlag;
	}

	protected override void OnCompleteTransitionIn (AbstractGoTween tween)
	{
		base.OnCompleteTransitionIn (tween);
	}

	protected override void OnCompleteTransitionOut (AbstractGoTween tween)
	{
		base.OnCompleteTransitionOut (tween);
	}
	
	/// Button Handlers
	protected void HandleSellButton (FUIButton button, FTouch touch)
	{
		//if they don't have the requisite level prevent selling
		if (FUtil.Valid (FApp.PlayerVariables.AllowSellRecipesLevel) && !FApp.PlayerData.IsLevelUnlocked (FApp.PlayerVariables.AllowSellRecipesLevel)) {
			// Selling stays blocked until the configured level is unlocked; when no valid level is
			// configured, selling is open.
			CenterScreenMessage (FLoc.GetString("Sell.CantYet"), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
		} else {
			//if tutorial blocking return
			if (FApp.HUD.PageStoryPopup.On) {
				//Can only complete tutorial if it's the right message, otherwise it's blocked
				if (!FApp.HUD.PageStoryPopup.IsMatchingButtonInput (button.Name) || !FApp.HUD.PageStoryPopup.CanAdvanceStory ()) {
					return;
				} else {
					FApp.HUD.PageStoryPopup.AdvanceStory ();
				}
			}

			if (!FUtil.Valid (RecipeName)) {
				return;
			}
	
			// After a local sale succeeds, the server is told and player data is saved only in its
			// completion callback. On failure the none-left message appears only when the recipe
			// key is missing from the inventory; a key present with any count shows nothing.
			if (FApp.PlayerData.HandleSellRecipe (RecipeName)) {
				Valleza.Server.FServer.Player.SellRecipe (RecipeName, delegate {
					FApp.PlayerData.Save();
				});
			} else {
				int amount = 0;
		
				if (!FApp.PlayerData.Inventory.TryGetValue (RecipeName, out amount)) {
					CenterScreenMessage (FLoc.GetString("Sell.NoneLeft"), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
				}
			}
		}
	}

	protected void HandleCraftingPageButton(FUIButton button, FTouch touch)
	{	
		//if tutorial blocking return
		if(FApp.HUD.PageStoryPopup.On)
		{
			//Can only complete tutorial if it's the right message, otherwise it's blocked
			if (!FApp.HUD.PageStoryPopup.IsMatchingButtonInput (button.Name) || !FApp.HUD.PageStoryPopup.CanAdvanceStory ()) {
				return;
			} else {
				FApp.HUD.PageStoryPopup.AdvanceStory ();
			}
		}
		
		// Crafting is filtered to this recipe before it is shown, then the inventory and heroes
		// pages are removed so that of the three only crafting remains, and this popup animates
		// out.
		FApp.HUD.PageCrafting.SetFilter(RecipeName);
		
		if(!FApp.HUD.PageCrafting.On)
			FApp.HUD.PushPage(FApp.HUD.PageCrafting);
		
		FApp.HUD.RemovePage(FApp.HUD.PageInventory);
		FApp.HUD.RemovePage(FApp.HUD.PageHeroes);

		TransitionOut(mDialog);
	}
	
	protected void HandleInventoryButton(FUIButton button, FTouch touch)
	{
		//if tutorial blocking return
		if(FApp.HUD.PageStoryPopup.On)
		{
			//Can only complete tutorial if it's the right message, otherwise it's blocked
			if (!FApp.HUD.PageStoryPopup.IsMatchingButtonInput (button.Name) || !FApp.HUD.PageStoryPopup.CanAdvanceStory ()) {
				return;
			} else {
				FApp.HUD.PageStoryPopup.AdvanceStory ();
			}
		}
		
		// Same flow as the crafting handler, with inventory as the destination page.
		if(!FApp.HUD.PageInventory.On)
			FApp.HUD.PushPage(FApp.HUD.PageInventory);
		
		FApp.HUD.RemovePage(FApp.HUD.PageCrafting);
		FApp.HUD.RemovePage(FApp.HUD.PageHeroes);

		TransitionOut(mDialog);
	}
	
	protected void HandleHeroesButton(FUIButton button, FTouch touch)
	{
		//if tutorial blocking return
		if(FApp.HUD.PageStoryPopup.On)
		{
			//Can only complete tutorial if it's the right message, otherwise it's blocked
			if (!FApp.HUD.PageStoryPopup.IsMatchingButtonInput (button.Name) || !FApp.HUD.PageStoryPopup.CanAdvanceStory ()) {
				return;
			} else {
				FApp.HUD.PageStoryPopup.AdvanceStory ();
			}
		}
		
		// Same flow again, with heroes as the destination page.
		if(!FApp.HUD.PageHeroes.On)
			FApp.HUD.PushPage(FApp.HUD.PageHeroes);
		
		FApp.HUD.RemovePage(FApp.HUD.PageInventory);
		FApp.HUD.RemovePage(FApp.HUD.PageCrafting);

		TransitionOut(mDialog);
	}
	
	protected void HandleDonateButton(FUIButton button, FTouch touch)
	{
		// Shows only an error-colored center message; nothing else changes.
		CenterScreenMessage("This feature is not yet implemented!", FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
	}
}
