/*
 * Builds one row of the crafting list for a recipe and handles crafting from it. Initialize lays
 * out the recipe name, description, the crafted item's inventory count, a Craft button and up to
 * three ingredient displays showing have/need counts in green or red. When no ingredient display
 * can be shown, a hint text replaces the button. Pressing Craft rechecks the inventory, consumes
 * the ingredients, passes a work order to the callback given to Initialize and may send an
 * analytics event. UpdateRecipeDisplayText refreshes the counts from the inventory without
 * rebuilding the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FCraftingSlotItem : FUIScrollListItem
{
	protected FLabel mRecipeLabel;
	protected FLabel mDescription;
	protected FRecipeDisplay mRecipeDisplay;

	/// <summary>
	/// Ingredient displays from the last Initialize; UpdateRecipeDisplayText looks up each one's
	/// needed count by its RecipeName.
	/// </summary>
	protected List<FRecipeDisplay> mItems = new List<FRecipeDisplay>();

	protected FUIButton mCraft;
	protected string mRecipeName;
	protected FSprite mBorder;
	protected FSlicedSprite mSlotItemBorder;

	protected FLabel mBaseRecipeText;

	protected event Action<FBuildingWorkOrder> mCallback;

	/// <summary>
	/// Each widget is created only while its field is null, so a second call on the same item keeps
	/// the first recipe's label and description text, yet constraints and AddChild run on every
	/// call. A null recipe leaves everything unchanged, including the callback.
	/// </summary>
	public void Initialize(FRecipe recipe, Action<FBuildingWorkOrder> callback = null)
	{
		if (recipe == null)
			return;

		mCallback = callback;

		if (mSlotItemBorder == null)
			mSlotItemBorder = new FSlicedSprite("SlotItemBorder", "BGTrans.png");

		mSlotItemBorder.AddConstraint(FNode.Sides.Left, null, FNode.Sides.Left, 0f);
		mSlotItemBorder.AddConstraint(FNode.Sides.Right, null, FNode.Sides.Right, 0f);
		mSlotItemBorder.AddConstraint(FNode.Sides.Top, null, FNode.Sides.Top, 0f);
		mSlotItemBorder.AddConstraint(FNode.Sides.Bottom, null, FNode.Sides.Bottom, 0f);
		AddChild(mSlotItemBorder);

		mRecipeName = recipe.Name;

		if (mRecipeLabel == null)
			mRecipeLabel = new FLabel("RecipeLabel", FHUD.DefaultStrokeTitleFontStyle, recipe.DisplayName, 24f);
		mRecipeLabel.AddSimpleConstraintX(200f, null, FNode.Sides.Left, FNode.Sides.Left);
		mRecipeLabel.AddSimpleConstraintY(35f, null, FNode.Sides.Top, FNode.Sides.Top, -10f);
		AddChild(mRecipeLabel);

		if (mDescription == null)
		{
			mDescription = new FLabel("Description", FHUD.DefaultFontStyle, recipe.Description, 24f);
			mDescription.Justify(FNode.Sides.Left, FNode.Sides.Middle);
		}
		mDescription.AddSimpleConstraintX(600f, mRecipeLabel, FNode.Sides.Right, FNode.Sides.Left);
		mDescription.AddSimpleConstraintY(35f, mRecipeLabel, FNode.Sides.Top, FNode.Sides.Top);
		AddChild(mDescription);

		if (mRecipeDisplay == null)
		{
			mRecipeDisplay = new FRecipeDisplay();
			mRecipeDisplay.BorderSize = new Vector2(150f, 150f);
			// The icon is three quarters of the border, so a 150 border gives a 112.5 icon.
			mRecipeDisplay.IconSize = new Vector2(mRecipeDisplay.BorderSize.x * 0.75f, mRecipeDisplay.BorderSize.y * 0.75f);
			mRecipeDisplay.Initialize(recipe.Name, FApp.HUD.PageCrafting, false, null);

			// TryGetValue sets the out value to 0 when the item is absent, so an unowned item
			// shows 0.
			int numInInventory = 0;
			FApp.PlayerData.Inventory.TryGetValue(recipe.Name, out numInInventory);
			mRecipeDisplay.SetText(numInInventory.ToString());
			mRecipeDisplay.Icon.Collider.Enabled = false;
		}
		mRecipeDisplay.AddSimpleConstraintX(150.0f, mRecipeLabel, FNode.Sides.Center, FNode.Sides.Center);
		mRecipeDisplay.AddSimpleConstraintY(150.0f, mRecipeLabel, FNode.Sides.Bottom, FNode.Sides.Top, -5.0f);
		AddChild(mRecipeDisplay);

		if (mCraft == null)
		{
			mCraft = new FUIButton("Craft" + recipe.Name);
			mCraft.SetBackground(FHUD.DefaultButtonBGImage, false);
			mCraft.SetText(FLoc.GetString("CraftingPage.Craft"), FHUD.DefaultFontStyle, 24.0f, 14.0f);
			// Removing before adding keeps exactly one HandleCraftButton subscription.
			mCraft.HandleRelease -= HandleCraftButton;
			mCraft.HandleRelease += HandleCraftButton;
		}
		mCraft.AddSimpleConstraintX(125f, mRecipeDisplay, FNode.Sides.Right, FNode.Sides.Left, 20.0f);
		mCraft.AddSimpleConstraintY(64f, mRecipeDisplay, FNode.Sides.Middle, FNode.Sides.Middle);
		AddChild(mCraft);

		var items = recipe.Items;
		// A null list or more than three ingredients returns here, skipping the hint fallback as
		// well, so the Craft button stays visible; an empty list goes on and reaches that
		// fallback.
		if (items == null || items.Count > 3)
			return;

		mItems.Clear();
		// Ingredients run left to right: the first sits 20 units right of the Craft button and
		// each later one 20 right of the previous, while lastUpper never moves, so all are placed
		// against the description's bottom.
		FNode craftOrDisplay = mCraft;
		FNode lastUpper = mDescription;
		var size = new Vector2(112.5f, 112.5f);
		foreach (var item in items)
		{
            FRecipe recipeItem = FApp.RecipeManager.GetRecipe(item.Key);
            // An ingredient with no recipe gets no display; if every one is skipped, the hint
            // fallback below applies.
            if (recipeItem == null)
                continue;

            int numInInventory = 0;
			FApp.PlayerData.Inventory.TryGetValue(item.Key, out numInInventory);

			FRecipeDisplay display = new FRecipeDisplay();
			display.BorderSize = size;
			display.IconSize = new Vector2(size.x - 20, size.y - 20);
			display.Initialize(item.Key, FApp.HUD.PageCrafting, true, null);
			display.SetText(numInInventory.ToString() + "/" + item.Value);
			display.Icon.Collider.Enabled = false;

			// Holding 2 of 3 needed shows 2/3 in red; holding 3 or more turns it green.
			if (numInInventory >= item.Value) display.Text.Color = Color.green;
			else display.Text.Color = Color.red;

			display.AddSimpleConstraintX(size.x, craftOrDisplay, FNode.Sides.Right, FNode.Sides.Left, 20f);
			display.AddSimpleConstraintY(size.y, lastUpper, FNode.Sides.Bottom, FNode.Sides.Top, -5f);
			AddChild(display);

			craftOrDisplay = display;

			var labelDisplay = new FLabel("RecipeDisplayLabel", FHUD.DefaultFontStyle, recipeItem.DisplayName, 20f);
			labelDisplay.ClipAndWrap(true);
			labelDisplay.AddSimpleConstraintX(size.x, display, FNode.Sides.Center, FNode.Sides.Center);
			labelDisplay.AddSimpleConstraintY(40.0f, display, FNode.Sides.Bottom, FNode.Sides.Top);
			AddChild(labelDisplay);
			mItems.Add(display);
		}
		// With no ingredient displays, Craft is disabled and hidden and a localized hint from the
		// recipe name plus .Hint takes its place, still anchored to the hidden button.
		if (mItems.Count <= 0)
		{
			mCraft.Enable(false, false);
			mCraft.Visible = false;

			mRecipeDisplay.Icon.Collider.Enabled = false;

			if(mBaseRecipeText == null)
				mBaseRecipeText = new FLabel("BaseRecipeText", FHUD.DefaultFontStyle, FLoc.GetString(recipe.Name + ".Hint"), 24);
			mBaseRecipeText.ClipAndWrap(true);
			mBaseRecipeText.AddSimpleConstraintX(400f, mCraft, FNode.Sides.Right, FNode.Sides.Left, 20f);
			mBaseRecipeText.AddSimpleConstraintY(100f, mRecipeDisplay, FNode.Sides.Middle, FNode.Sides.Middle);
			AddChild(mBaseRecipeText);
		}
	}

	/// <summary>
	/// An invalid name or unknown recipe leaves the item unchanged.
	/// </summary>
	public void Initialize(string recipeName, Action<FBuildingWorkOrder> callback = null)
	{
        if (FUtil.Valid(recipeName) == false)
            return;

        FRecipe recipe = FApp.RecipeManager.GetRecipe(recipeName);
		if (recipe == null)
			return;

		Initialize(recipe, callback);
	}

	/// <summary>
	/// While the story popup is on, a press gets through only if the popup matches this button and
	/// can advance; it then advances the story and crafts as usual, and any other press is dropped.
	/// </summary>
	protected void HandleCraftButton(FUIButton button, FTouch touch)
	{
        if (FApp.HUD.PageStoryPopup.On == true)
        {
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) == true &&
                FApp.HUD.PageStoryPopup.CanAdvanceStory() == true)
            {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
            else return; // can't advance until we give input
        }

		if (FUtil.Valid(mRecipeName) == false)
			return;

		FRecipe recipe = FApp.RecipeManager.GetRecipe(mRecipeName);
		if (recipe == null)
			return;

		var items = recipe.Items;
		bool checkingAvailability = true;
		string itemName = string.Empty;
		// Stops at the first ingredient that is absent from the inventory or held below its needed
		// count; itemName stays empty when that ingredient has no recipe, and the message still
		// shows.
		foreach (var item in items)
		{
			int numInInventory = 0;
			if (FApp.PlayerData.Inventory.TryGetValue(item.Key, out numInInventory) == false)
            {
                FRecipe itemRecipe = FApp.RecipeManager.GetRecipe(item.Key);
                if (itemRecipe != null)
                    itemName = itemRecipe.DisplayName;
                checkingAvailability = false;
				break;
			}
			else if (item.Value > numInInventory)
            {
                FRecipe itemRecipe = FApp.RecipeManager.GetRecipe(item.Key);
                if (itemRecipe != null)
                    itemName = itemRecipe.DisplayName;
                checkingAvailability = false;
				break;
			}
		}

		if (checkingAvailability == false)
		{
			FApp.SoundManager.PlaySoundSet("UIFail");
			FApp.HUD.PageCrafting.CenterScreenMessage(FLoc.Format("CraftingPage.MissingIngredient", itemName, recipe.DisplayName), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
			return;
		}

		// Ingredients are consumed before the work order is built, whether or not a callback was
		// supplied.
		FApp.PlayerData.HandleConsumeRecipes(items);

		if (mCallback != null)
		{
			// A free work order that carries the recipe's work time.
			FBuildingWorkOrder wo = new FBuildingWorkOrder();
			wo.Cost = 0;
			wo.WorkTime = recipe.WorkTime;
			wo.Name = recipe.Name;
			wo.LootTable = "recipeName";
			mCallback(wo);
		}

		// The event needs a level on the work-order store page plus a matching campaign level,
		// level info and aggregate buildable; if any is missing, crafting still happens but no
		// event is sent.
		if (FApp.HUD.PageWorkOrderStore.Level == null)
			return;

        FCampaignLevel level = FApp.CampaignManager.GetLevel(FApp.HUD.PageWorkOrderStore.Level.LevelName);
		FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(FApp.HUD.PageWorkOrderStore.Level.LevelName);		
		if(level != null && levelInfo != null)
		{
			FBuildable aggregateBuildable = null;
			FApp.BuildManager.GetBuildable(levelInfo.AggregateBuildableType, out aggregateBuildable);
			if (aggregateBuildable != null)
			{
				Valleza.Analytics.Events.BuildingWorkOrderEvent be = new Valleza.Analytics.Events.BuildingWorkOrderEvent();
				be.SetData(level.AlternateKey, recipe.Name, 1, recipe.Items);
				be.Send();
			}
		}
	}

	/// <summary>
	/// Needed counts are re-read from the current recipe; a display whose name is no longer among
	/// its items reads as needing 0 and shows green.
	/// </summary>
	public void UpdateRecipeDisplayText()
	{
		if (mRecipeDisplay == null)
			return;

		if (FUtil.Valid(mRecipeName) == false)
			return;

		FRecipe recipe = FApp.RecipeManager.GetRecipe(mRecipeName);
		if (recipe == null)
			return;

		int numInInventory = 0;
		FApp.PlayerData.Inventory.TryGetValue(mRecipeName, out numInInventory);
		mRecipeDisplay.SetText(numInInventory.ToString());

		foreach (var display in mItems)
		{
            FRecipe recipeItem = FApp.RecipeManager.GetRecipe(display.RecipeName);
            if (recipeItem == null)
                continue;

            numInInventory = 0;
			FApp.PlayerData.Inventory.TryGetValue(display.RecipeName, out numInInventory);
			int numberNeeded = 0;
			recipe.Items.TryGetValue(display.RecipeName, out numberNeeded);
			display.SetText(numInInventory.ToString() + "/" + numberNeeded);
			if (numInInventory >= numberNeeded) display.Text.Color = Color.green;
			else display.Text.Color = Color.red;
		}
	}

	/// <summary>
	/// Checks in order: the sell level gate, which applies only when AllowSellRecipesLevel is set,
	/// then the story popup as in HandleCraftButton, then the sale. A successful local sale is sent
	/// to the server, and player data is saved in its completion callback. A failed sale shows the
	/// none-left message only when the recipe has no inventory entry at all.
	/// </summary>
	protected void HandleSellButton(FUIButton button, FTouch touch)
	{
		if (FUtil.Valid(FApp.PlayerVariables.AllowSellRecipesLevel) && FApp.PlayerData.IsLevelUnlocked(FApp.PlayerVariables.AllowSellRecipesLevel) == false)
		{
			FApp.HUD.PageCrafting.CenterScreenMessage(FLoc.GetString("Sell.CantYet"), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
			return;
		}

		// if we're advancing story checkpoint, then eat the touch
		if (FApp.HUD.PageStoryPopup.On == true)
		{
			// can only advance via this exact button until it's time to allow input elsewhere
			if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) == false ||
				FApp.HUD.PageStoryPopup.CanAdvanceStory() == false)
			{
				return; // story dialogue does NOT manage buttons, so we DON'T want this pressed cause it will close the popup
			}
			FApp.HUD.PageStoryPopup.AdvanceStory();
		}

		if (FUtil.Valid(mRecipeName) == false)
			return;

		if (FApp.PlayerData.HandleSellRecipe(mRecipeName))
			Valleza.Server.FServer.Player.SellRecipe(mRecipeName, () => FApp.PlayerData.Save(false));
		else
		{
			int numInInventory = 0;
			if (FApp.PlayerData.Inventory.TryGetValue(mRecipeName, out numInInventory) == false)
				FApp.HUD.PageCrafting.CenterScreenMessage(FLoc.GetString("Sell.NoneLeft"), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
		}
	}
}
