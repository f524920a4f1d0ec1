/*
 * Layout creates each child node on first use and applies its size constraints from mPanelSize.
 * Refresh stores the selected card and player, runs Layout the first time and then RefreshDisplay,
 * which must not run before Layout because it writes to the labels directly. The shown level comes
 * from the card's XP in FApp.PlayerData. HandleUpgradeButton checks every needed recipe against
 * the inventory before consuming any, then asks the HUD to perform the upgrade and redraws.
 */
using System.Collections.Generic;
using UnityEngine;

// The heroes page's upgrade panel for the selected hero: what its next level brings and the Upgrade button. An owned
// hero levels up with recipes (crafted / needed shown), a hero not owned yet is unlocked with gold (the cost shown).
public class FHeroUpgradePanel : FNode
{
    public static float cTitleHeight = 46.0f;
    public static float cLineHeight = 30.0f;
    public static float cIconSize = 40.0f;
    public static Vector2 cButtonSize = new Vector2(200.0f, 72.0f);

    protected FUICollider mCollider;
    protected FSlicedSprite mBackground;
    protected FLabel mTitle;
    protected FLabel mNextLevel;
    protected FLabel mRecipes;
    protected FSprite mCostIcon;
    protected FLabel mCost;
    protected FUIButton mUpgradeButton;

    protected FCard mCard;
    protected FPlayer mPlayer;
    protected Vector2 mPanelSize = new Vector2(520.0f, 420.0f);

    public FHeroUpgradePanel(string name) : base(name)
    {
    }

    public Vector2 PanelSize
    {
        get { return mPanelSize; }
        set
        {
            mPanelSize = value;
            // A null collider means Layout has not run yet, so the new size is only stored and
            // used by the first Refresh.
            if (mCollider != null)
            {
                Layout();
            }
        }
    }

    protected void Layout()
    {
        // Leaves a 10 px margin on each side, so the default 520 width gives 500.
        float innerWidth = mPanelSize.x - 20.0f;

        if (mCollider == null)
        {
            mCollider = new FUICollider("HeroUpgradePanel", false);
        }
        mCollider.AddSimpleConstraintX(mPanelSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
        // The collider and the background both fill the whole panel, centred.
        mCollider.AddSimpleConstraintY(mPanelSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
        AddChild(mCollider);

        if (mBackground == null)
        {
            mBackground = new FSlicedSprite("HeroUpgradeBackground", "BGTrans.png");
        }
        mBackground.AddSimpleConstraintX(mPanelSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
        mBackground.AddSimpleConstraintY(mPanelSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
        AddChild(mBackground);

        if (mTitle == null)
        {
            mTitle = new FLabel("UpgradeTitle", FHUD.DefaultTitleFontStyle, FLoc.GetString("HeroesPage.Upgrade"), 36.0f);
        }
        mTitle.AddSimpleConstraintX(innerWidth, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
        mTitle.AddSimpleConstraintY(cTitleHeight, null, FNode.Sides.Top, FNode.Sides.Top, -5.0f);
        AddChild(mTitle);

        if (mNextLevel == null)
        {
            mNextLevel = new FLabel("NextLevel", FHUD.DefaultFontStyle, string.Empty, 24.0f);
            mNextLevel.ClipAndWrap(true);
            mNextLevel.Justify(FNode.Sides.Left, FNode.Sides.Top);
        }
        mNextLevel.AddSimpleConstraintX(innerWidth, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
        // Gives three lines (90 px) of room below the title, with a 5 px gap.
        mNextLevel.AddSimpleConstraintY(cLineHeight * 3.0f, mTitle, FNode.Sides.Bottom, FNode.Sides.Top, -5.0f);
        AddChild(mNextLevel);

        if (mRecipes == null)
        {
            mRecipes = new FLabel("Recipes", FHUD.DefaultFontStyle, string.Empty, 24.0f);
            mRecipes.Justify(FNode.Sides.Left, FNode.Sides.Top);
        }
        mRecipes.AddSimpleConstraintX(innerWidth, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
        mRecipes.AddSimpleConstraintY(cLineHeight * 3.0f, mNextLevel, FNode.Sides.Bottom, FNode.Sides.Top, -5.0f);
        AddChild(mRecipes);

        if (mUpgradeButton == null)
        {
            mUpgradeButton = new FUIButton("HeroUpgradeButton");
            mUpgradeButton.SetBackground(FHUD.DefaultButton1BGImage, true);
            mUpgradeButton.SetText(FLoc.GetString("UpgradeButton"), FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, 14.0f);
            mUpgradeButton.HandleRelease -= HandleUpgradeButton;
            // Removing the handler before adding it leaves exactly one subscription.
            mUpgradeButton.HandleRelease += HandleUpgradeButton;
        }
        mUpgradeButton.AddSimpleConstraintX(cButtonSize.x, null, FNode.Sides.Right, FNode.Sides.Right, -10.0f);
        mUpgradeButton.AddSimpleConstraintY(cButtonSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 10.0f);
        AddChild(mUpgradeButton);

        if (mCostIcon == null)
        {
            // Uses the Gold resource's icon when the resource manager has one, otherwise a fixed
            // image.
            string goldIcon = FApp.ResourceManager.GetResourceIcon("Gold");
            mCostIcon = new FSprite("CostIcon", FUtil.Valid(goldIcon) ? goldIcon : "IconCurrencyGold.png");
        }
        mCostIcon.AddSimpleConstraintX(cIconSize, null, FNode.Sides.Left, FNode.Sides.Left, 10.0f);
        mCostIcon.AddSimpleConstraintY(cIconSize, mUpgradeButton, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
        AddChild(mCostIcon);

        if (mCost == null)
        {
            mCost = new FLabel("Cost", FHUD.DefaultStrokeTitleFontStyle, string.Empty, 32.0f);
            mCost.Justify(FNode.Sides.Left, FNode.Sides.Middle);
        }
        // Fills the row between the icon and the button: 500 - 200 - 40 - 20 = 240 px at the
        // default size, starting 10 px right of the icon.
        mCost.AddSimpleConstraintX(innerWidth - cButtonSize.x - cIconSize - 20.0f, mCostIcon, FNode.Sides.Right, FNode.Sides.Left, 10.0f);
        mCost.AddSimpleConstraintY(cIconSize, mCostIcon, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
        AddChild(mCost);

        // Applies the constraints set above to the children.
        ResizeChildren();
    }

    public void Refresh(FCard card, FPlayer player, bool force = false)
    {
        // The same card and player skip the redraw unless forced, so callers pass force after data
        // that affects the display has changed.
        if (!force && card == mCard && player == mPlayer)
        {
            return;
        }
        mCard = card;
        mPlayer = player;
        if (mCollider == null)
        {
            Layout();
        }
        RefreshDisplay();
    }

    protected void RefreshDisplay()
    {
        // With nothing selected the texts are blanked and the button is disabled, while the cost
        // icon keeps its last visibility.
        if (mCard == null || mPlayer == null)
        {
            mNextLevel.Text = string.Empty;
            mRecipes.Text = string.Empty;
            mCost.Text = string.Empty;
            mUpgradeButton.Enable(false);
            return;
        }

        // The level comes from the saved XP in FApp.PlayerData, not from mPlayer.
        int level = mCard.GetLevelForXP(FApp.PlayerData.GetCardXP(mCard.Name));
        // At or beyond the last level, e.g. level 5 of a 5-level card, the panel shows max level
        // and disables the button.
        if (level >= mCard.NumLevels)
        {
            mNextLevel.Text = FLoc.GetString("MaxLevel");
            mRecipes.Text = string.Empty;
            mCost.Text = string.Empty;
            mCostIcon.Visible = false;
            mUpgradeButton.Enable(false);
            return;
        }

        // The display is one-based: at level 2 it shows 3 together with the upgrade text of
        // LevelInfo[2], the entry for the next level.
        mNextLevel.Text = FLoc.Format("HeroesPage.NextLevelInfo", level + 1, mCard.LevelInfo[level].GetUpgradeString());

        bool unlocked = FApp.PlayerData.IsCardUnlocked(mCard.Name);
        string recipeLines = string.Empty;
        // Only an unlocked hero lists recipes; a locked one shows none.
        Dictionary<string, int> recipes = unlocked ? mCard.GetRecipesForNextLevel(mPlayer) : null;
        if (recipes != null)
        {
            foreach (KeyValuePair<string, int> pair in recipes)
            {
                FRecipe recipe = FApp.RecipeManager.GetRecipe(pair.Key);
                int crafted = 0;
                // An item absent from the inventory counts as 0 crafted, giving lines such as Iron
                // 0/3.
                FApp.PlayerData.Inventory.TryGetValue(pair.Key, out crafted);
                recipeLines += (recipe != null ? recipe.DisplayName : pair.Key) + " " + crafted + "/" + pair.Value + "\n";
            }
        }
        // Drops the newline after the last line.
        mRecipes.Text = recipeLines.TrimEnd('\n');

        int cost = mCard.GetCostToUpgrade();
        // The cost text shows only while the hero is locked, but its colour is still set by
        // whether the player can pay it in gold: white if so, red if not.
        mCost.Text = unlocked ? string.Empty : cost.ToString("n0");
        mCost.Color = FApp.PlayerData.CanPayCost(FApp.ResourceManager.ResourceIDs.Gold, cost) ? Color.white : Color.red;
        mCostIcon.Visible = !unlocked;
        // Whether the button is enabled is left to the card's CanUpgrade.
        mUpgradeButton.Enable(mCard.CanUpgrade(level, mPlayer));
    }

    protected void HandleUpgradeButton(FUIButton button, FTouch touch)
    {
        if (mCard == null || mPlayer == null)
        {
            return;
        }

        // A locked hero goes straight to the HUD with false, and no recipes are checked.
        if (!FApp.PlayerData.IsCardUnlocked(mCard.Name))
        {
            FApp.HUD.HandleUpgrade(mCard, mPlayer, false);
            RefreshDisplay();
            return;
        }

        Dictionary<string, int> recipes = mCard.GetRecipesForNextLevel(mPlayer);
        if (recipes != null)
        {
            foreach (KeyValuePair<string, int> pair in recipes)
            {
                int crafted = 0;
                FApp.PlayerData.Inventory.TryGetValue(pair.Key, out crafted);
                // The first short ingredient stops the upgrade with a fail sound and a message,
                // before anything is consumed, so no recipe is used up in part.
                if (crafted < pair.Value)
                {
                    FRecipe recipe = FApp.RecipeManager.GetRecipe(pair.Key);
                    FApp.SoundManager.PlaySoundSet("UIFail");
                    FApp.HUD.PageHeroes.CenterScreenMessage(FLoc.Format("HeroesPage.MissingIngredient", recipe != null ? recipe.DisplayName : pair.Key, mCard.VisibleName), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
                    return;
                }
            }
            // Recipes are consumed only after all were found sufficient, and before the HUD
            // performs the upgrade.
            FApp.PlayerData.HandleConsumeRecipes(recipes);
        }

        FApp.HUD.HandleUpgrade(mCard, mPlayer, true);
        // Calls RefreshDisplay directly, since Refresh would skip the unchanged card and player.
        RefreshDisplay();
    }
}
