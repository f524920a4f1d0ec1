/*
 * A scroll-list entry that wraps one FRecipeDisplay stretched to fill the item, plus an optional
 * badge marking that something can be crafted. The display is built on the first Initialize with
 * smaller sizes, the crafting page as its back page and a blank count. Taps are routed to the
 * caller's callback.
 */
using System;
using UnityEngine;

public class FRecipeDisplaySlotItem : FUIScrollListItem
{
    /// <summary>
    /// The display for the crafting recipe.
    /// </summary>
    protected FRecipeDisplay mRecipeDisplay;
    public FRecipeDisplay RecipeDisplay { get { return mRecipeDisplay; } }
    
    /// <summary>
    /// Indicates whether or not a craftable upgrade is available.
    /// </summary>
    protected FSprite mCanCraftIcon;

    public void Initialize(FRecipe recipe, Action<FRecipeDisplay> callback)
    {
        if (recipe == null)
        {
            return;
        }

        if (mRecipeDisplay == null)
        {
            mRecipeDisplay = new FRecipeDisplay();
            // The icon is 75% of the border, so 108.56 gives 81.42. Both sizes are set before
            // Initialize because it reads them.
            mRecipeDisplay.BorderSize = new Vector2(108.56f, 108.56f);
            mRecipeDisplay.IconSize = new Vector2(mRecipeDisplay.BorderSize.x * 0.75f, mRecipeDisplay.BorderSize.y * 0.75f);
            mRecipeDisplay.Initialize(recipe.Name, FApp.HUD.PageCrafting, false, callback);
            mRecipeDisplay.SetText(string.Empty);
        }

        mRecipeDisplay.AddConstraint(Sides.LEFT, null, Sides.LEFT);
        mRecipeDisplay.AddConstraint(Sides.RIGHT, null, Sides.RIGHT);
        mRecipeDisplay.AddConstraint(Sides.TOP, null, Sides.TOP);
        mRecipeDisplay.AddConstraint(Sides.BOTTOM, null, Sides.BOTTOM);

        AddChild(mRecipeDisplay);
    }
    
    public void EnableUpgradeIcon()
    {
        if (mCanCraftIcon == null)
        {
            mCanCraftIcon = new FSprite("CanCraft", "UIBuildDropShadow.png");
        }
        
        // A 48×48 badge pinned to the top-right corner with an offset of 8.
        mCanCraftIcon.AddSimpleConstraintX(48.0f, null, Sides.RIGHT, Sides.RIGHT, 8.0f);
        mCanCraftIcon.AddSimpleConstraintY(48.0f, null, Sides.TOP, Sides.TOP, 8.0f);
        
        AddChild(mCanCraftIcon);
    }

    public void DisableUpgradeIcon()
    {
        if (mCanCraftIcon == null)
        {
            return;
        }
        
        // The badge is removed and disposed, and the field is cleared, so the next
        // EnableUpgradeIcon creates a fresh sprite.
        mCanCraftIcon.RemoveFromContainer();
        mCanCraftIcon.Dispose();
        mCanCraftIcon = null;
    }
}
