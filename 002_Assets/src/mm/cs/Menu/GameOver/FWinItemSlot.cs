/*
 * A game-over scroll-list slot that shows one gain: a resource icon, a recipe display, or a card.
 * Init picks the branch from its arguments. The resource and recipe branches share the same dark
 * background and a localized "won" label under it, and the card branch fills the whole slot. Each
 * child node is created only on the first Init and reused after that, while its layout constraints
 * are added again on every call. EnablePopInFX and DisablePopInFX attach and remove a prefab
 * effect node; DisablePopInFX must run before EnablePopInFX can pick a different prefab.
 */
using UnityEngine;
using System;

public class FWinItemSlot : FUIScrollListItem {
    protected FCardDisplay mCardDisplay;
    protected FSlicedSprite mItemBG;
    protected FSprite mItem;
    protected FLabel mText;
    protected FNode mPopInFX;
    protected FRecipeDisplay mRecipeDisplay;

    /// <summary>
    /// Icon size in layout units, shared by every slot; the recipe branch also derives its border
    /// and icon sizes from it.
    /// </summary>
    protected static Vector2 cIconSize = new Vector2(64, 64);
    /// <summary>
    /// The resource and recipe branches run only when card is null and count is positive. A valid
    /// resource takes precedence over recipe. A non-null card, or a count of zero or less, goes to
    /// the card branch. If the resource or recipe name is not found by its manager, nothing is
    /// added.
    /// </summary>
    public void Init(FCard card, FUIScrollList list, string resource, string recipe, int count) {
        if (card == null && count > 0) {
            if(FUtil.Valid(resource)) {
                // Keeps only the text after the last dot, so "Resource.Gold" becomes "Gold", and
                // "Resource.A.B" becomes "B".
                if(resource.StartsWith("Resource.")) {    //exclude namespace if given.
                    string[] aParts = resource.Split('.');
                    resource = aParts[aParts.Length - 1];
                }

                FResourceType resourceType = FApp.ResourceManager.GetType(resource);
                if(resourceType != null) {
                    // Created once and kept across Init calls, so a reused slot keeps its first
                    // sprite and colour.
                    if (mItemBG == null) {
                        mItemBG = new FSlicedSprite("ItemBG", "WhiteBlock.png");
                        mItemBG.Color = FUtil.FromHex(Color, "252525");
                    }
                    // Sized like a card node and centred on the slot, so resource and recipe gains
                    // line up with card gains in the same list.
                    mItemBG.AddSimpleConstraintX(FCardDisplay.cNodeSize.x, null,
                            FNode.Sides.CENTER_X, FNode.Sides.CENTER_X,
                            0.0f, FNode.ScaleControls.RELATIVE_DEPTH);
                    mItemBG.AddSimpleConstraintY(FCardDisplay.cNodeSize.y, null,
                            FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y,
                            0.0f, FNode.ScaleControls.RELATIVE_DEPTH);
                    AddChild(mItemBG);
                    if (mItem == null) {
                        mItem = new FSprite("Icon", resourceType.Icon);
                    }
                    mItem.AddSimpleConstraintX(cIconSize.x, mItemBG, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.RELATIVE_DEPTH);
                    // The 20-unit Y offset moves the icon off the background's centre, which
                    // leaves room for the label anchored at the bottom.
                    mItem.AddSimpleConstraintY(cIconSize.y, mItemBG, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y, 20.0f, FNode.ScaleControls.RELATIVE_DEPTH);
                    AddChild(mItem);

                    float margin = 8.0f;
                    // The count and the resource's visible name fill the "GameOver.Won" format.
                    // The label text is set from this only when mText is first created.
                    string title_loc = FLoc.Format("GameOver.Won", count, resourceType.VisibleName);

                    if (mText == null) {
                        mText = new FLabel(FHUD.DefaultStrokeFontStyle, title_loc, 24);
                    }
                    // Insets the label 8 units from both background edges (the negative margin on
                    // the right side pulls it inward), with a 30-unit-high band placed 5 units
                    // from the bottom.
                    mText.AddConstraint(FNode.Sides.LEFT, mItemBG, FNode.Sides.LEFT, margin, FNode.ScaleControls.RELATIVE_DEPTH);
                    mText.AddConstraint(FNode.Sides.RIGHT, mItemBG, FNode.Sides.RIGHT, -margin, FNode.ScaleControls.RELATIVE_DEPTH);
                    mText.AddSimpleConstraintY(30.0f, mItemBG, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 5, FNode.ScaleControls.RELATIVE_DEPTH);
                    AddChild(mText);
                }
            }
            else if(FUtil.Valid(recipe)) {
                if(recipe.StartsWith("Recipe.")) {    //exclude namespace if given.
                    string[] aParts = recipe.Split('.');
                    recipe = aParts[aParts.Length - 1];
                }

                FRecipe recipeData = FApp.RecipeManager.GetRecipe(recipe);
                if(recipeData != null) {
                    if (mItemBG == null) {
                        mItemBG = new FSlicedSprite("ItemBG", "WhiteBlock.png");
                        mItemBG.Color = FUtil.FromHex(Color, "252525");
                    }
                    mItemBG.AddSimpleConstraintX(FCardDisplay.cNodeSize.x, null,
                            FNode.Sides.CENTER_X, FNode.Sides.CENTER_X,
                            0.0f, FNode.ScaleControls.RELATIVE_DEPTH);
                    mItemBG.AddSimpleConstraintY(FCardDisplay.cNodeSize.y, null,
                            FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y,
                            0.0f, FNode.ScaleControls.RELATIVE_DEPTH);
                    AddChild(mItemBG);

                    // Sizing and text setup run only when the display is first built, so a later
                    // Init with a different recipe reuses the first recipe's display.
                    if(mRecipeDisplay == null) {
                        mRecipeDisplay = new FRecipeDisplay();
                        // Both axes use cIconSize.x, which gives 64 * 0.75 = 48 by 48 inside a 64
                        // by 64 border.
                        Vector2 tScale = new Vector2(cIconSize.x * 0.75f, cIconSize.x * 0.75f);

                        mRecipeDisplay.BorderSize = new Vector2(cIconSize.x, cIconSize.y);
                        mRecipeDisplay.IconSize = tScale;
                        mRecipeDisplay.Initialize(recipe, null);

                        // Clears the display's own text and disables the icon's collider, so the
                        // gain is shown only through mText and cannot be clicked.
                        mRecipeDisplay.SetText(string.Empty);
                        mRecipeDisplay.Icon.Collider.Enabled = false;

                        mRecipeDisplay.Text.AddSimpleConstraintX(tScale.x, mRecipeDisplay.Icon, FNode.Sides.RIGHT, FNode.Sides.RIGHT, -10.0f, FNode.ScaleControls.RELATIVE_DEPTH);
                        mRecipeDisplay.Text.AddSimpleConstraintY(34, mRecipeDisplay.Icon, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 5, FNode.ScaleControls.RELATIVE_DEPTH);
                    }

                    mRecipeDisplay.AddSimpleConstraintX(mRecipeDisplay.BorderSize.x, mItemBG, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.RELATIVE_DEPTH);
                    // Pinned to the background's top edge with a -10 offset instead of centred,
                    // which leaves the bottom free for mText.
                    mRecipeDisplay.AddSimpleConstraintY(mRecipeDisplay.BorderSize.y, mItemBG, FNode.Sides.TOP, FNode.Sides.TOP, -10.0f, FNode.ScaleControls.RELATIVE_DEPTH);
                    AddChild(mRecipeDisplay);

                    float margin = 8.0f;
                    string title_loc = FLoc.Format("GameOver.Won", count, recipeData.DisplayName);

                    if (mText == null) {
                        mText = new FLabel(FHUD.DefaultStrokeFontStyle, title_loc, 24);
                    }
                    mText.AddConstraint(FNode.Sides.LEFT, mItemBG, FNode.Sides.LEFT, margin, FNode.ScaleControls.RELATIVE_DEPTH);
                    mText.AddConstraint(FNode.Sides.RIGHT, mItemBG, FNode.Sides.RIGHT, -margin, FNode.ScaleControls.RELATIVE_DEPTH);
                    mText.AddSimpleConstraintY(30.0f, mItemBG, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 5, FNode.ScaleControls.RELATIVE_DEPTH);
                    AddChild(mText);
                }
            }

        }
        else {
            if (mCardDisplay == null) {
                // Built for the human player with both flags false, and reused on later Init
                // calls.
                mCardDisplay = new FCardDisplay(FApp.PlayerData.HumanPlayer, false, false);
            }
            mCardDisplay.AddConstraint(FNode.Sides.LEFT, null, FNode.Sides.LEFT, 0, FNode.ScaleControls.RELATIVE_DEPTH);
            mCardDisplay.AddConstraint(FNode.Sides.RIGHT, null, FNode.Sides.RIGHT, 0, FNode.ScaleControls.RELATIVE_DEPTH);
            mCardDisplay.AddConstraint(FNode.Sides.TOP, null, FNode.Sides.TOP, 0, FNode.ScaleControls.RELATIVE_DEPTH);
            mCardDisplay.AddConstraint(FNode.Sides.BOTTOM, null, FNode.Sides.BOTTOM, 0, FNode.ScaleControls.RELATIVE_DEPTH);
            // Passes CardSelected as the selection callback and the owning list. The display is
            // stretched to all four slot edges just above.
            mCardDisplay.Init(CardSelected, null, -1, null, true, true, list);
            mCardDisplay.SetCard(card, FApp.PlayerData.HumanPlayer);
            AddChild(mCardDisplay);
        }
    }

    /// <summary>
    /// Selection callback for the card display. It accepts every selection and reports a zero
    /// position.
    /// </summary>
    protected bool CardSelected(FCardDisplay card, out Vector2 outPos) {
        outPos = Vector2.zero;
        return true;
    }
    public void EnablePopInFX(bool inWinState) {
        // The prefab is chosen only when the node is first created. While a node exists,
        // inWinState has no effect.
        if (mPopInFX == null) {
            if(inWinState) {
                mPopInFX = new FGameObjectNode("Prefabs/FX/FXEndGameGains");
            }
            else {
                mPopInFX = new FGameObjectNode("Prefabs/FX/FXEndGameGainsDefeat");
            }
        }
        // A high sortZ, set together with MoveToBottom after the node is added, decides how the
        // effect layers against the slot's other children.
        mPopInFX.sortZ = 1000;
        AddChild(mPopInFX);
        mPopInFX.MoveToBottom();
    }
    
    public void DisablePopInFX() {
        if (mPopInFX != null) {
            // Releases the node, and nulling the field lets the next EnablePopInFX build a fresh
            // one.
            FNode.Cleanup(mPopInFX);
            mPopInFX = null;
        }
    }
}
