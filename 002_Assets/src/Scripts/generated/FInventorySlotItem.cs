/*
 * Scroll-list cell for one inventory recipe: its icon with the owned count, its display name and a
 * "new" marker. Initialize stores the recipe and reads its count. It creates child widgets on the
 * first call, then re-adds their layout constraints each time. UpdateRecipe re-reads the name,
 * rarity and count from the player inventory. UpdateRecipeDisplayText pushes the count and the
 * new-gain state to the widgets. Static comparers sort cells by name, by count or by rarity. The
 * sell handler sells the recipe locally first and then on the server.
 */
using System;
using UnityEngine;
using Valleza.Server;

public class FInventorySlotItem : FUIScrollListItem
{
	protected FLabel mLabel = null;

	protected FLabel mNewLabel = null;

	protected FRecipeDisplay mRecipeDisplay = null;
	
	protected FSlicedSprite mBlankSpot = null;

	protected FRecipe mRecipe = null;

	protected int mCurrentCount = 0;

	/// <summary>
	/// Reset to 0 by Initialize; it otherwise changes only through DeltaCount.
	/// </summary>
	protected int mDeltaCount = 0;

	protected FRecipe.RecipeRarity mRecipeRarity;

	protected string mRecipeName = string.Empty;
	public string RecipeName
	{
		get
		{
			return mRecipeName;
		}
	}
	public int RecipeCount
	{
		get
		{
			return mCurrentCount;
		}
	}
	public int DeltaCount
	{
		get
		{
			return mDeltaCount;
		}
		set
		{
			mDeltaCount = value;
		}
	}
	public FRecipe.RecipeRarity RecipeRarity
	{
		get
		{
			return mRecipeRarity;
		}
	}
	
	/// <summary>
	/// Does nothing before Initialize sets a recipe. A recipe missing from the inventory gives a
	/// count of 0, because TryGetValue leaves the out value at 0.
	/// </summary>
	public void UpdateRecipe()
	{
		if(mRecipe != null)
		{
			mRecipeName = mRecipe.Name;
			mRecipeRarity = mRecipe.Rarity;
			int count = 0;
			FApp.PlayerData.Inventory.TryGetValue(mRecipeName, out count);
			mCurrentCount = count;
		}
	}
	/// <summary>
	/// A null recipe leaves the cell unchanged.
	/// </summary>
	public void Initialize(FRecipe recipe, Vector2 slotSize)
	{
		if(recipe == null)
		{
			return;
		}
		
		mRecipe = recipe;
		mDeltaCount = 0;
		UpdateRecipe();
		
        // For example, a 120-wide slot gives a 90×90 icon with a 112.5×112.5 border.
        float recipeWidth = slotSize.x - 30f;

		// Built only on the first call; later calls reuse it.
		if (mRecipeDisplay == null)
		{
			mRecipeDisplay = new FRecipeDisplay();

		    Vector2 displaySize = new Vector2(recipeWidth, recipeWidth );
            mRecipeDisplay.BorderSize = new Vector2(displaySize.x * 1.25f, displaySize.y * 1.25f );
			mRecipeDisplay.IconSize = displaySize;
			mRecipeDisplay.Initialize(recipe.Name, FApp.HUD.PageInventory);
			mRecipeDisplay.SetText(mCurrentCount.ToString());
			mRecipeDisplay.Text.AddSimpleConstraintX(displaySize.x, mRecipeDisplay.Icon, FNode.Sides.RIGHT, FNode.Sides.RIGHT, -10f, FNode.ScaleControls.FIXED);
            mRecipeDisplay.Text.AddSimpleConstraintY(34f, mRecipeDisplay.Icon, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 5f, FNode.ScaleControls.FIXED);
		}
		
		mRecipeDisplay.AddSimpleConstraintX(slotSize.x, null, FNode.Sides.CENTERX, FNode.Sides.CENTERX, 0f, FNode.ScaleControls.FIXED);
		// The slot width is used as the height here, so the display takes a square at the top of
		// the slot.
		mRecipeDisplay.AddSimpleConstraintY(slotSize.x, null, FNode.Sides.TOP, FNode.Sides.TOP, 0f, FNode.ScaleControls.FIXED);
		AddChild(mRecipeDisplay);
		
		if(mLabel == null)
		{
            mLabel = new FLabel(recipe.Name + "Label", FHUD.DefaultFontStyle, recipe.DisplayName, 24f);
            mLabel.ClipAndWrap(true);
		}
		mLabel.AddSimpleConstraintX(slotSize.x, null, FNode.Sides.CENTERX, FNode.Sides.CENTERX, 0f, FNode.ScaleControls.FIXED);
		// The label gets the height left below that square plus 5. For example, a 120×160 slot
		// gives 45.
		mLabel.AddSimpleConstraintY(slotSize.y - slotSize.x + 5f, null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 5f, FNode.ScaleControls.FIXED);
		AddChild(mLabel);

		if (mNewLabel == null)
		{
            mNewLabel = new FLabel("NEWLabel", FHUD.DefaultStrokeTitleFontStyle, FLoc.GetString("NewExclamation"), 24f);
            mNewLabel.Color = FUtil.FromHex(Color, "fefb6c");
        }
		mNewLabel.AddSimpleConstraintX(mNewLabel.TextWidth, null, FNode.Sides.CENTERX, FNode.Sides.CENTERX, 0f, FNode.ScaleControls.FIXED);
        // The marker is anchored to the recipe display's top edge, so it must come after the
        // display exists.
        mNewLabel.AddSimpleConstraintY(mNewLabel.TextHeight, mRecipeDisplay, FNode.Sides.TOP, FNode.Sides.TOP, -3f, FNode.ScaleControls.FIXED);
		AddChild(mNewLabel);
	}
    public void InitializeBlankSlot(Vector2 slotSize)
    {
        if (mBlankSpot == null)
        {
            mBlankSpot = new FSlicedSprite("BlankSlot", "BGTrans.png");
        }
        mBlankSpot.AddSimpleConstraintX(90f, null, FNode.Sides.CENTERX, FNode.Sides.CENTERX, 0f, FNode.ScaleControls.FIXED);
        mBlankSpot.AddSimpleConstraintY(90f, null, FNode.Sides.CENTERY, FNode.Sides.CENTERY, 2f, FNode.ScaleControls.FIXED);
        AddChild(mBlankSpot);
    }
    /// <summary>
    /// While the story popup is on, only the button the story expects works, and only when the
    /// story can advance. That press advances the story and then continues into the sale. Every
    /// other press is ignored.
    /// </summary>
    protected void HandleSellButton(FUIButton button, FTouch touch)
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
        if (!FUtil.Valid(mRecipeName))
        {
            return;
        }
        // The server call is made only when the local sale succeeds. The save happens in the
        // server callback.
        if (FApp.PlayerData.HandleSellRecipe(mRecipeName))
        {
            FServer.Player.SellRecipe(mRecipeName, () =>
            {
                FApp.PlayerData.Save(false);
            });
        }
    }
    /// <summary>
    /// Needs Initialize to have run so both widgets exist. It shows the count last read by
    /// UpdateRecipe without re-reading it, and shows the marker when InventoryGains has a positive
    /// entry.
    /// </summary>
    public void UpdateRecipeDisplayText()
    {
        mRecipeDisplay.SetText(mCurrentCount.ToString());
        int count = 0;
        FApp.PlayerData.InventoryGains.TryGetValue(mRecipeName, out count);
        mNewLabel.Visible = (count > 0);
    }
    /// <summary>
    /// Null cells sort before any cell. Names compare with string.CompareTo, which uses the current
    /// culture.
    /// </summary>
    public static int CompareAlpha(FInventorySlotItem a, FInventorySlotItem b)
    {
        if (a == null)
        {
            if (b == null)
            {
                return 0;
            }
            return -1;
        }
        if (b == null)
        {
            return 1;
        }
        return a.RecipeName.CompareTo(b.RecipeName);
    }
    public static int CompareCount(FInventorySlotItem a, FInventorySlotItem b)
    {
        if (a == null)
        {
            if (b == null)
            {
                return 0;
            }
            return -1;
        }
        if (b == null)
        {
            return 1;
        }
        // Negation sorts higher counts first: for example, counts 5 and 2 give -(1) = -1, so a
        // comes first. Ties fall back to name order.
        int result = -a.RecipeCount.CompareTo(b.RecipeCount);
        if (result == 0)
        {
            result = a.RecipeName.CompareTo(b.RecipeName);
        }
        return result;
    }
    public static int CompareRarity(FInventorySlotItem a, FInventorySlotItem b)
    {
        if (a == null)
        {
            if (b == null)
            {
                return 0;
            }
            return -1;
        }
        if (b == null)
        {
            return 1;
        }
        // Higher rarity values sort first, and equal rarities are ordered by name.
        int result = -((int)a.RecipeRarity).CompareTo((int)b.RecipeRarity);
        if (result == 0)
        {
            result = a.RecipeName.CompareTo(b.RecipeName);
        }
        return result;
    }
}
