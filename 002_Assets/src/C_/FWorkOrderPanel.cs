/*
 * Shows one recipe as a work order: its name, description, icon and owned count on the left, and
 * up to three ingredient rows with a craft button on a background panel to the right. Init builds
 * the child nodes once and reattaches them with fresh constraints each time the panel is added to
 * the stage. Refresh then fills them for a recipe name and keeps that name and a callback.
 * Pressing craft checks the inventory against the recipe, consumes the ingredients, starts the
 * work on the territory in Level, passes the new work order to the callback and sends an analytics
 * event.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Valleza.Analytics.Events;
using Valleza.Server;

public class FWorkOrderPanel : FNode
{
	public FWorkOrderPanel(string name) : base(name)
	{
	}
	
	/// <summary>
	/// Territory that receives started work; while it is null, the craft button checks ingredients
	/// but starts nothing.
	/// </summary>
	public FMapTerritory Level { get; set; }
	
	/// <summary>
	/// Size that every width and height in Init is derived from; set it before the panel reaches
	/// the stage, since later changes only apply on the next Init.
	/// </summary>
	public Vector2 DetailPanelSize
	{
		get { return mDetailPanelSize; }
		set { mDetailPanelSize = value; }
	}
	
	/// <summary>
	/// Creates each child only while its field is still null, so repeated calls reuse the same
	/// nodes but add constraints and parent them again. With the default 380 x 340, the left column
	/// is 380 * 0.3648 ≈ 138.6 wide, the ingredient panel 380 - 138.6 - 20 ≈ 221.4 wide and 330
	/// tall, its name column 221.4 * 0.664 ≈ 147.0 and its count column ≈ 74.4.
	/// </summary>
	public void Init()
	{
		if (mRecipeLabel == null)
		{
			mRecipeLabel = new FLabel("RecipeLabel", FHUD.DefaultTitleFontStyle, "Recipe Name", 36);
		}
		
		float lPanelWidth = mDetailPanelSize.x * 0.3648f;
		
		// The title's left edge sits on the panel's left edge; description, icon and count label
		// then stack below it, each centered on the element above.
		mRecipeLabel.AddSimpleConstraintX(lPanelWidth, null, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.Center);
		mRecipeLabel.AddSimpleConstraintY(80, null, FNode.Sides.Top, FNode.Sides.Top, -10, FNode.ScaleControls.Center);
		AddChild(mRecipeLabel);
		
		if (mDescription == null)
		{
			mDescription = new FLabel("Description", FHUD.DefaultFontStyle, "Recipe Description", 24);
			mDescription.ClipAndWrap(true);
		}
		mDescription.AddSimpleConstraintX(lPanelWidth, mRecipeLabel, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Center);
		mDescription.AddSimpleConstraintY(58, mRecipeLabel, FNode.Sides.Bottom, FNode.Sides.Top, -10, FNode.ScaleControls.Center);
		AddChild(mDescription);
		
		if (mRecipeDisplay == null)
		{
			mRecipeDisplay = new FRecipeDisplay();
			mRecipeDisplay.BorderSize = new Vector2(150, 150);
			mRecipeDisplay.IconSize = new Vector2(mRecipeDisplay.BorderSize.x * 0.75f, mRecipeDisplay.BorderSize.y * 0.75f);
			// Starts empty; Refresh fills it with the chosen recipe.
			mRecipeDisplay.Initialize(string.Empty, null, false);
			mRecipeDisplay.SetText(string.Empty);
		}
		
		mRecipeDisplay.AddSimpleConstraintX(150, mRecipeLabel, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Center);
		mRecipeDisplay.AddSimpleConstraintY(150, mDescription, FNode.Sides.Bottom, FNode.Sides.Top, -10, FNode.ScaleControls.Center);
		
		AddChild(mRecipeDisplay);
		
		if (mCount == null)
		{
			mCount = new FLabel("Count", FHUD.DefaultFontStyle, "Count: XX", 24);
		}
		mCount.AddSimpleConstraintX(lPanelWidth, mRecipeDisplay, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Center);
		mCount.AddSimpleConstraintY(50, mRecipeDisplay, FNode.Sides.Bottom, FNode.Sides.Top, -10, FNode.ScaleControls.Center);
		AddChild(mCount);
		
		if (mIngredientBackground == null)
		{
			mIngredientBackground = new FSlicedSprite("IngredientBackground", "BGTrans.png");
		}
		
		// Remaining width after the left column and a 20-unit gap; the background is pinned to the
		// panel's right edge.
		float lIngredientPanelSize = mDetailPanelSize.x - lPanelWidth - 20;
		
		mIngredientBackground.AddSimpleConstraintX(lIngredientPanelSize, null, FNode.Sides.Right, FNode.Sides.Right, 0, FNode.ScaleControls.Center);
		mIngredientBackground.AddSimpleConstraintY(mDetailPanelSize.y - 10, null, FNode.Sides.Top, FNode.Sides.Top, 0, FNode.ScaleControls.Center);
		AddChild(mIngredientBackground);
		
		if (mIngredientsTitle == null)
		{
			mIngredientsTitle = new FLabel("IngredientsTitle", FHUD.DefaultTitleFontStyle, FLoc.GetString("WorkOrderPage.IngredientsTitle"), 24);
		}
		
		float lRecipeWidth = lIngredientPanelSize * 0.664f;
		
		mIngredientsTitle.AddSimpleConstraintX(lRecipeWidth, null, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.Center);
		mIngredientsTitle.AddSimpleConstraintY(30, null, FNode.Sides.Top, FNode.Sides.Top, -10, FNode.ScaleControls.Center);
		// Titles, rows, craft time and button are children of the background, not of the panel
		// itself.
		mIngredientBackground.AddChild(mIngredientsTitle);
		
		if (mCountTitle == null)
		{
			mCountTitle = new FLabel("CountTitle", FHUD.DefaultTitleFontStyle, FLoc.GetString("WorkOrderPage.CountTitle"), 24);
		}
		
		float lCountWidth = lIngredientPanelSize - lRecipeWidth;
		
		mCountTitle.AddSimpleConstraintX(lCountWidth, null, FNode.Sides.Right, FNode.Sides.Right, 0, FNode.ScaleControls.Center);
		mCountTitle.AddSimpleConstraintY(30, mIngredientsTitle, FNode.Sides.Top, FNode.Sides.Top, 0, FNode.ScaleControls.Center);
		mIngredientBackground.AddChild(mCountTitle);
		
		Vector2 lSize = new Vector2(lIngredientPanelSize, 86);
		
		// Cleared before the three rows are appended, so repeated Init calls leave exactly three
		// entries in top-to-bottom order, which Refresh indexes.
		mItems.Clear();
		
		if (mFirstIngredient == null)
		{
			mFirstIngredient = new IngredientDisplay();
			mFirstIngredient.Init(lSize);
		}
		
		// Each row is as wide as the ingredient panel and 86 tall, hung 10 units below the title
		// or the row above.
		mFirstIngredient.AddSimpleConstraintX(lSize.x, mIngredientsTitle, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.Center);
		mFirstIngredient.AddSimpleConstraintY(lSize.y, mIngredientsTitle, FNode.Sides.Bottom, FNode.Sides.Top, -10, FNode.ScaleControls.Center);
		mIngredientBackground.AddChild(mFirstIngredient);
		mItems.Add(mFirstIngredient);
		
		if (mSecondIngredient == null)
		{
			mSecondIngredient = new IngredientDisplay();
			mSecondIngredient.Init(lSize);
		}
		
		mSecondIngredient.AddSimpleConstraintX(lSize.x, mFirstIngredient, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.Center);
		mSecondIngredient.AddSimpleConstraintY(lSize.y, mFirstIngredient, FNode.Sides.Bottom, FNode.Sides.Top, -10, FNode.ScaleControls.Center);
		mIngredientBackground.AddChild(mSecondIngredient);
		mItems.Add(mSecondIngredient);
		
		if (mThirdIngredient == null)
		{
			mThirdIngredient = new IngredientDisplay();
			mThirdIngredient.Init(lSize);
		}
		
		mThirdIngredient.AddSimpleConstraintX(lSize.x, mSecondIngredient, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.Center);
		mThirdIngredient.AddSimpleConstraintY(lSize.y, mSecondIngredient, FNode.Sides.Bottom, FNode.Sides.Top, -10, FNode.ScaleControls.Center);
		mIngredientBackground.AddChild(mThirdIngredient);
		mItems.Add(mThirdIngredient);
		
		if (mCraftTime == null)
		{
			mCraftTime = new FLabel("CraftTime", FHUD.DefaultFontStyle, "Craft Time: XX Minutes", 24);
		}
		mCraftTime.AddSimpleConstraintX(lRecipeWidth, mIngredientsTitle, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Center);
		// Craft time is anchored to the background's bottom edge rather than to the last row.
		mCraftTime.AddSimpleConstraintY(50, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 20, FNode.ScaleControls.Center);
		mIngredientBackground.AddChild(mCraftTime);
		
		if (mCraftButton == null)
		{
			mCraftButton = new FUIButton("Craft");
			mCraftButton.SetBackground(FHUD.DefaultButtonBGImage);
			mCraftButton.SetText(FLoc.GetString("CraftingPage.Craft"), FHUD.DefaultFontStyle, 24, 14);
			// Removing before adding keeps a single subscription even if this block ran again.
			mCraftButton.HandleRelease -= HandleCraftButton;
			mCraftButton.HandleRelease += HandleCraftButton;
		}
		
		// The button sits in the count column, centered under the third row's count label and
		// level with the craft time text.
		mCraftButton.AddSimpleConstraintX(lCountWidth - 20, mThirdIngredient.CountLabel, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Center);
		mCraftButton.AddSimpleConstraintY(64, mCraftTime, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Center);
		mIngredientBackground.AddChild(mCraftButton);
	}
	
	/// <summary>
	/// Rebuilds the layout every time the panel joins the stage.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		Init();
	}
	
	/// <summary>
	/// Does nothing for an invalid name or an unknown recipe, leaving the previous recipe and
	/// callback in place.
	/// </summary>
	public void Refresh(string recipeName, Action<FBuildingWorkOrder> callback)
	{
		if (!recipeName.Valid())
		{
			return;
		}
		
		FRecipe lRecipe = FApp.RecipeManager.GetRecipe(recipeName);
		if (lRecipe == null)
		{
			return;
		}
		
		mRecipeName = recipeName;
		
		mRecipeLabel.Text = lRecipe.DisplayName;
		
		mDescription.Text = lRecipe.Description;
		
		mRecipeDisplay.Initialize(recipeName, null, false);
		mRecipeDisplay.Icon.Collider.Enabled = false;
		mRecipeDisplay.SetText(string.Empty);
		
		int lCount = 0;
		// TryGetValue sets lCount to 0 when the recipe is not in the inventory, so unowned recipes
		// show a count of zero.
		FApp.PlayerData.Inventory.TryGetValue(recipeName, out lCount);
		
		mCount.Text = FLoc.Format("WorkOrderPage.InventoryCount", lCount.ToString());
		
		// Assigning the event here replaces any earlier handler instead of adding one.
		mCallback = callback;
		
		Dictionary<string, int> lIngredients = lRecipe.Items;
		// All rows are hidden first; Setup makes each filled row visible again, so rows left over
		// from a previous recipe disappear.
		foreach (IngredientDisplay lItem in mItems)
		{
			lItem.Visible = false;
		}
		
		// A recipe with no ingredient list or more than three ingredients shows no rows, and the
		// craft time label keeps its previous text.
		if (lIngredients == null || lIngredients.Count > 3)
		{
			return;
		}
		
		int lIndex = 0;
		// Ingredients whose names are not known recipes are skipped without using a row, so later
		// ones move up: with A, an unknown B and C, rows one and two show A and C.
		foreach (KeyValuePair<string, int> lIngredient in lRecipe.Items)
		{
			FRecipe lRecipeIngredient = FApp.RecipeManager.GetRecipe(lIngredient.Key);
			if (lRecipeIngredient == null)
			{
				continue;
			}
			mItems[lIndex].Setup(lRecipeIngredient, lIngredient.Value);
			
			lIndex++;
		}
		mCraftTime.Text = FLoc.Format("WorkOrderPage.CraftTime", FUtil.FormatTime(lRecipe.WorkTime));
	}
	
	/// <summary>
	/// While the story popup is open, the press only proceeds when it is the input the story
	/// expects and the story can advance; the story is advanced before crafting goes on.
	/// </summary>
	protected void HandleCraftButton(FUIButton button, FTouch touch)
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
		
		if (!mRecipeName.Valid())
		{
			return;
		}
		
		FRecipe lRecipe = FApp.RecipeManager.GetRecipe(mRecipeName);
		if (lRecipe == null)
		{
			return;
		}
		
		Dictionary<string, int> lIngredients = lRecipe.Items;
		
		bool lEnoughResources = true;
		string lMissingIngredient = string.Empty;
		// Stops at the first ingredient that is absent from the inventory or owned in a smaller
		// amount than required, for example needing 5 with 3 owned. The missing name stays empty
		// when that ingredient is not a known recipe.
		foreach (KeyValuePair<string, int> lIngredient in lIngredients)
		{
			int lOwnedAmount = 0;
			if (!FApp.PlayerData.Inventory.TryGetValue(lIngredient.Key, out lOwnedAmount))
			{
				FRecipe lRecipeIngredient = FApp.RecipeManager.GetRecipe(lIngredient.Key);
				if (lRecipeIngredient != null)
				{
					lMissingIngredient = lRecipeIngredient.DisplayName;
				}
				lEnoughResources = false;
				break;
			}
			else if (lIngredient.Value > lOwnedAmount)
			{
				FRecipe lRecipeIngredient = FApp.RecipeManager.GetRecipe(lIngredient.Key);
				if (lRecipeIngredient != null)
				{
					lMissingIngredient = lRecipeIngredient.DisplayName;
				}
				lEnoughResources = false;
				break;
			}
		}
		
		if (!lEnoughResources)
		{
			FApp.SoundManager.PlaySoundSet("UIFail");
			FApp.HUD.PageWorkOrderStore.CenterScreenMessage(FLoc.Format("CraftingPage.MissingIngredient", lMissingIngredient, lRecipe.DisplayName), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
			return;
		}
		
		// Without a Level the handler ends silently after the ingredient check, consuming nothing.
		if (Level != null)
		{
			// Ingredients are consumed before the work order is built and started.
			FApp.PlayerData.HandleConsumeRecipes(lIngredients);
			
			FBuildingWorkOrder lWorkOrder = new FBuildingWorkOrder();
			// The work order carries no gold cost; its duration and name come from the recipe.
			lWorkOrder.Cost = 0;
			lWorkOrder.WorkTime = lRecipe.WorkTime;
			lWorkOrder.Name = lRecipe.Name;
			lWorkOrder.LootTable = "recipeName";
			
			Level.StartBuildingWork(lWorkOrder);
			
			if (mCallback != null)
			{
				mCallback(lWorkOrder);
			}
			
			// The analytics event is sent only when campaign data, the player's level info and the
			// aggregate buildable for that level are all found; the work has already started
			// either way.
			FCampaignLevel lLevelData = FApp.CampaignManager.GetLevel(Level.LevelName);
			FLevelInfo lLevelInfo = FApp.PlayerData.GetLevelInfo(Level.LevelName);
			if (lLevelData != null && lLevelInfo != null)
			{
				FBuildable lBuildable = null;
				FApp.BuildManager.GetBuildable(lLevelInfo.AggregateBuildableType, out lBuildable);
				if (lBuildable != null)
				{
					BuildingWorkOrderEvent lEvent = new BuildingWorkOrderEvent();
					lEvent.SetData(lLevelData.AlternateKey, lRecipe.Name, 1, lRecipe.Items);
					lEvent.Send();
				}
			}
		}
	}
	
	/// <summary>
	/// Puts the owned count of the current recipe on its icon; Refresh blanks that text, so call
	/// this after Refresh when the count should show.
	/// </summary>
	public void UpdateRecipeDisplayText()
	{
		if (mRecipeDisplay == null || !mRecipeName.Valid())
		{
			return;
		}
		
		FRecipe lRecipe = FApp.RecipeManager.GetRecipe(mRecipeName);
		if (lRecipe == null)
		{
			return;
		}
		
		int lCount = 0;
		FApp.PlayerData.Inventory.TryGetValue(mRecipeName, out lCount);
		
		mRecipeDisplay.SetText(lCount.ToString());
	}
	
	/// <summary>
	/// Selling is refused with a message when an unlock level is configured and not yet unlocked,
	/// checked before the story popup.
	/// </summary>
	protected void HandleSellButton(FUIButton button, FTouch touch)
	{
		if (FUtil.Valid(FApp.PlayerVariables.AllowSellRecipesLevel) && !FApp.PlayerData.IsLevelUnlocked(FApp.PlayerVariables.AllowSellRecipesLevel))
		{
			FApp.HUD.PageCrafting.CenterScreenMessage(FLoc.GetString("Sell.CantYet"), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
			return;
		}
		
		if (FApp.HUD.PageStoryPopup.On)
		{
			if (!FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) || !FApp.HUD.PageStoryPopup.CanAdvanceStory())
			{
				return;
			}
			FApp.HUD.PageStoryPopup.AdvanceStory();
		}
		
		if (!mRecipeName.Valid())
		{
			return;
		}
		// Only a successful local sale is sent to the server, and player data is saved in the
		// server call's completion callback.
		if (FApp.PlayerData.HandleSellRecipe(mRecipeName))
		{
			FServer.Player.SellRecipe(mRecipeName, () => {
				FApp.PlayerData.Save();
			});
		}
		else
		{
			int lCount = 0;
			// After a failed sale, a message is shown only when the recipe is missing from the
			// inventory; other failures stay silent.
			if (!FApp.PlayerData.Inventory.TryGetValue(mRecipeName, out lCount))
			{
				FApp.HUD.PageCrafting.CenterScreenMessage(FLoc.GetString("Sell.NoneLeft"), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
			}
		}
	}

	/// <summary>
	/// One ingredient row: a name label on the left, the icon placed against it, and an
	/// owned/required count at the row's right edge.
	/// </summary>
	protected class IngredientDisplay : FNode
	{
		public IngredientDisplay():base()
		{

		}
		
		public FLabel RecipeLabel
		{
			get { return mRecipeLabel; }
		}
		
		public FRecipeDisplay RecipeDisplay
		{
			get { return mRecipeDisplay; }
		}
		
		public FLabel CountLabel
		{
			get { return mCount; }
		}
		
		/// <summary>
		/// Like the panel's Init, reuses existing children but re-adds constraints; the icon border
		/// is a square the height of the row, with the image at 75 percent of it.
		/// </summary>
		public void Init(Vector2 size)
		{
			if (mRecipeLabel == null)
			{
				mRecipeLabel = new FLabel("RecipeLabel", FHUD.DefaultFontStyle, "Item Name", 24);
			}
			
			mRecipeLabel.AddSimpleConstraintX(200, null, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.Center);
			mRecipeLabel.AddSimpleConstraintY(size.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Center);
			AddChild(mRecipeLabel);
			
			
			if (mRecipeDisplay == null)
			{
				mRecipeDisplay = new FRecipeDisplay();
			}
			
			mRecipeDisplay.BorderSize = new Vector2(size.y, size.y);
			mRecipeDisplay.IconSize = new Vector2(size.y * 0.75f, size.y * 0.75f);
			mRecipeDisplay.Initialize(string.Empty, null, false);
			mRecipeDisplay.SetText(string.Empty);
			
			mRecipeDisplay.AddSimpleConstraintX(size.y, mRecipeLabel, FNode.Sides.Right, FNode.Sides.Left, 0, FNode.ScaleControls.Center);
			mRecipeDisplay.AddSimpleConstraintY(size.y, mRecipeLabel, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Center);
			
			AddChild(mRecipeDisplay);
			
			if (mCount == null)
			{
				mCount = new FLabel("Count", FHUD.DefaultFontStyle, "X/X", 24);
			}
			
			mCount.AddSimpleConstraintX(175, null, FNode.Sides.Right, FNode.Sides.Right, 0, FNode.ScaleControls.Center);
			mCount.AddSimpleConstraintY(size.y, mRecipeLabel, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Center);
			AddChild(mCount);
		}
		
		/// <summary>
		/// Fills the row and makes it visible; when the recipe or any child is missing it returns
		/// and the row stays hidden.
		/// </summary>
		public void Setup(FRecipe recipe, int amount)
		{
			if (recipe == null || RecipeDisplay == null || CountLabel == null || RecipeLabel == null)
			{
				return;
			}
			
			int ownedAmount = 0;
			FApp.PlayerData.Inventory.TryGetValue(recipe.Name, out ownedAmount);
			
			RecipeDisplay.Initialize(recipe.Name, null, true);
			RecipeDisplay.SetText(string.Empty);
			// Shows owned over required, e.g. 3/5, green when owned reaches the requirement and
			// red otherwise; an unowned ingredient reads 0/5.
			CountLabel.Text = ownedAmount.ToString() + "/" + amount.ToString();
			RecipeDisplay.Icon.Collider.Enabled = false;
			
			if (ownedAmount >= amount)
			{
				CountLabel.Color = Color.green;
			}
			else
			{
				CountLabel.Color = Color.red;
			}
			
			RecipeLabel.Text = recipe.DisplayName;
			
			Visible = true;
		}
		
		protected FLabel mRecipeLabel;
		protected FRecipeDisplay mRecipeDisplay;
		protected FLabel mCount;
	}
	
	protected FLabel mRecipeLabel;
	protected FLabel mDescription;
	protected FRecipeDisplay mRecipeDisplay;
	protected FUIButton mCraftButton;
	/// <summary>
	/// Recipe chosen by the last successful Refresh; craft, sell and count updates each look it up
	/// again by this name.
	/// </summary>
	protected string mRecipeName;
	protected Vector2 mDetailPanelSize = new Vector2(380, 340);
	protected FSprite mBorder;
	protected FLabel mBaseRecipeText;
	protected FLabel mCount;
	protected FSlicedSprite mIngredientBackground;
	protected FLabel mIngredientsTitle;
	protected FLabel mCountTitle;
	protected IngredientDisplay mFirstIngredient;
	protected IngredientDisplay mSecondIngredient;
	protected IngredientDisplay mThirdIngredient;
	protected FLabel mCraftTime;
	/// <summary>
	/// Three ingredient rows in display order, rebuilt by Init and indexed by Refresh.
	/// </summary>
	protected List<IngredientDisplay> mItems = new List<IngredientDisplay>();
	protected event Action<FBuildingWorkOrder> mCallback;
}
