/*
 * Builds one row of a heroes list and handles its buttons. Initialize lays out the hero's name,
 * card portrait, description and next-level text, then picks one of three states from the player's
 * XP and unlock status: a red max-level label, a buy button with a gold cost, or up to three
 * recipe tiles showing owned/required counts beside the upgrade button. The handlers and query
 * methods read mCardDisplay and mPlayer as set by Initialize, so it has to run first. The upgrade
 * handler consumes the listed recipes before handing off to the HUD, while the buy handler hands
 * off without consuming anything.
 */
using UnityEngine;
using System.Collections.Generic;

public class FHeroesSlotItem : FUIScrollListItem
{
    /// <summary>
    /// Layout sizes shared by every row; the hero container's size is derived from the name and
    /// card sizes below.
    /// </summary>
    protected static Vector2 cHeroNameSize = new Vector2(200.0f, 35.0f);
    protected static Vector2 cCardDisplaySize = new Vector2(150.0f, 150.0f);
    protected static Vector2 cCardDisplayPortraitSize = new Vector2(131.76f, 131.76f);
    protected static Vector2 cDescriptionSize = new Vector2(648, 65);
    
    /// <summary>
    /// Set from the XP-derived level in Initialize and again in CanUnlock, so it reflects whichever
    /// of the two ran last.
    /// </summary>
    public bool IsMaxLevel { get; protected set; }

    protected FUIIconAndTextButton mBuyButton;
    protected FNode mHeroContainer;
    protected FLabel mHeroName;
    protected FLabel mDescription;
    protected FLabel mLevelDescription;
    protected FCardDisplay mCardDisplay;
    protected FUIButton mUpgrade;
    protected FPlayer mPlayer;
    protected FLabel mMaxLevel;
    protected FSlicedSprite mSlotItemBorder;
    protected FLabel mCost;
    /// <summary>
    /// Recipe tiles built in the last Initialize; they are cleaned up and rebuilt on each call so
    /// repeated calls don't stack old tiles.
    /// </summary>
    protected List<HeroesRecipeDisplay> mItems = new List<HeroesRecipeDisplay>();

    /// <summary>
    /// Each child node is created only while its field is null, so a second call reuses the
    /// existing nodes and only reapplies constraints and AddChild; text is set when a node is first
    /// created.
    /// </summary>
    public void Initialize(FCard card, FPlayer player)
    {
        mPlayer = player;
        // The border is pinned to all four sides with offset 0, so it stretches to the row's full
        // size.
        if (mSlotItemBorder == null)
        {
            mSlotItemBorder = new FSlicedSprite("SlotItemBorder", "BGTrans.png");
        }
        mSlotItemBorder.AddConstraint(FNode.Sides.Left, null, FNode.Sides.Left, 0);
        mSlotItemBorder.AddConstraint(FNode.Sides.Right, null, FNode.Sides.Right, 0);
        mSlotItemBorder.AddConstraint(FNode.Sides.Top, null, FNode.Sides.Top, 0);
        mSlotItemBorder.AddConstraint(FNode.Sides.Bottom, null, FNode.Sides.Bottom, 0);
        AddChild(mSlotItemBorder);

        //Hero name
        //Card image

        if (mHeroContainer == null)
        {
            mHeroContainer = new FNode("HeroContainer");
        }
        AddChild(mHeroContainer);

        if (mHeroName == null)
        {
            mHeroName = new FLabel("HeroName", FHUD.DefaultStrokeTitleFontStyle, card.VisibleName, 24);
        }
        mHeroName.AddSimpleConstraintX(cHeroNameSize.x, null, FNode.Sides.Left, FNode.Sides.Left, 0);
        mHeroName.AddSimpleConstraintY(cHeroNameSize.y, null, FNode.Sides.Top, FNode.Sides.Top, 0);
        mHeroContainer.AddChild(mHeroName);
        if (mCardDisplay == null)
        {
            mCardDisplay = new FCardDisplay(player, false, false);
            mCardDisplay.DisplaySize = cCardDisplaySize;
            mCardDisplay.PortraitSize = cCardDisplayPortraitSize;
            mCardDisplay.Init(null, null, -1, card, false, true);
            mCardDisplay.SetCard(card, player);
            mCardDisplay.HideUpgradeIcon = false;
        }
        // Centers the card under the name with a 5-unit overlap, which is why the container height
        // below adds 5.
        mCardDisplay.AddSimpleConstraintX(cCardDisplaySize.x, mHeroName, FNode.Sides.Center, FNode.Sides.Center, 0);
        mCardDisplay.AddSimpleConstraintY(cCardDisplaySize.y, mHeroName, FNode.Sides.Bottom, FNode.Sides.Top, -5);
        mHeroContainer.AddChild(mCardDisplay);

        // Container width is max(200, 150) = 200 and height is 35 + 150 + 5 = 190, vertically
        // centered in the row.
        mHeroContainer.AddSimpleConstraintX(Mathf.Max(cHeroNameSize.x, cCardDisplaySize.x), null, FNode.Sides.Left, FNode.Sides.Left, 0);
        mHeroContainer.AddSimpleConstraintY(cHeroNameSize.y + cCardDisplaySize.y + 5, null, FNode.Sides.Middle, FNode.Sides.Middle, 0);

        
        //Card description
        if (mDescription == null)
        {
            mDescription = new FLabel("Description", FHUD.DefaultFontStyle, card.Details, 24);
            mDescription.Justify(FNode.Sides.Left, FNode.Sides.Middle);
            mDescription.ClipAndWrap(true);
        }
        // The description starts at the container's right edge and sits 10 units above the row's
        // top edge.
        mDescription.AddSimpleConstraintX(cDescriptionSize.x, mHeroContainer, FNode.Sides.Right, FNode.Sides.Left, 0);
        mDescription.AddSimpleConstraintY(cDescriptionSize.y, null, FNode.Sides.Top, FNode.Sides.Top, -10);
        AddChild(mDescription);


        if (mLevelDescription == null)
        {
            string levelDescription = string.Empty;
            // Example: level 2 of 5 shows the text for level 3 taken from LevelInfo[2]; at level 5
            // the condition fails and the label stays empty.
            int curLevel = card.GetLevel(player);
            if (curLevel < card.NumLevels)
            {
                levelDescription = FLoc.Format("HeroesPage.NextLevelInfo", curLevel + 1, card.LevelInfo[curLevel].GetUpgradeString());
            }

            mLevelDescription = new FLabel("LevelDescription", FHUD.DefaultFontStyle, levelDescription, 24);
            mLevelDescription.Justify(FNode.Sides.Left, FNode.Sides.Middle);
            mLevelDescription.ClipAndWrap(true);
        }

        mLevelDescription.AddSimpleConstraintX(cDescriptionSize.x, mDescription, FNode.Sides.Left, FNode.Sides.Left, 0);
        mLevelDescription.AddSimpleConstraintY(cDescriptionSize.y, mDescription, FNode.Sides.Bottom, FNode.Sides.Top, 0);
        AddChild(mLevelDescription);
        //Card upgrade buttons
        if (mUpgrade == null)
        {
            mUpgrade = new FUIButton("Upgrade" + card.Name);
            mUpgrade.SetBackground(FHUD.DefaultButtonBGImage);
            mUpgrade.SetText(FLoc.GetString("HeroesPage.Upgrade"), FHUD.DefaultFontStyle, 24, 14);
            // Removing before adding keeps the handler from being subscribed twice.
            mUpgrade.HandleRelease -= HandleUpgradeButton;
            mUpgrade.HandleRelease += HandleUpgradeButton;
        }
        // The upgrade button sits under the level description, and the buy button and recipe tiles
        // are positioned relative to it.
        mUpgrade.AddSimpleConstraintX(156.25f, mLevelDescription, FNode.Sides.Left, FNode.Sides.Left, 0);
        mUpgrade.AddSimpleConstraintY(80, mLevelDescription, FNode.Sides.Bottom, FNode.Sides.Top, -10);
        AddChild(mUpgrade);

        // This level comes from stored XP, unlike the GetLevel(player) value used for the level
        // text above.
        int xp = FApp.PlayerData.GetCardXP(card.Name);
        int curLvl = card.GetLevelForXP(xp);

        IsMaxLevel = (curLvl >= card.NumLevels);
        bool haveRecipes = card.CanUpgrade(curLvl, player);

        float costToUpgrade = card.GetCostToUpgrade(null);
        FResourceType type = FApp.ResourceManager.GetType(FApp.ResourceManager.ResourceIDs.Gold);
        bool haveGold = FApp.PlayerData.CanPayCost(type.ID, costToUpgrade);
        // Clears tiles from a previous call before any branch below can add new ones.
        foreach (HeroesRecipeDisplay item in mItems)
        {
            FNode.Cleanup(item.mRecipeDisplay);
            FNode.Cleanup(item.mRecipeDisplayLabel);
        }
        mItems.Clear();
        // The three branches are exclusive and checked in order: max level first, then locked,
        // then the recipe list for an unlocked hero.
        if (IsMaxLevel)
        {
            mUpgrade.Enable(false, false);
            if (mMaxLevel == null)
            {
                mMaxLevel = new FLabel("MaxLevel", FHUD.DefaultFontStyle, FLoc.GetString("MaxLevel"), 24);
                mMaxLevel.Color = Color.red;
            }
            mMaxLevel.AddSimpleConstraintX(390, mUpgrade, FNode.Sides.Right, FNode.Sides.Left, 10);
            mMaxLevel.AddSimpleConstraintY(125, mUpgrade, FNode.Sides.Middle, FNode.Sides.Middle, 0);
            AddChild(mMaxLevel);
        }
        else if (!FApp.PlayerData.IsCardUnlocked(card.Name))
        {
            // A locked hero hides and disables upgrade, and shows a buy button that overlays the
            // upgrade button's position, shifted 48 units right.
            mUpgrade.Visible = false;
            mUpgrade.Enable(false, false);

            if (mBuyButton == null)
            {
                mBuyButton = new FUIIconAndTextButton("buy" + card.Name);
                mBuyButton.HandleRelease -= HandleBuyButton;
                mBuyButton.HandleRelease += HandleBuyButton;
                mBuyButton.SetBackground("InnerButtonGreen.png");
            }
            mBuyButton.AddSimpleConstraintX(225, mUpgrade, FNode.Sides.Center, FNode.Sides.Center, 48);
            mBuyButton.AddSimpleConstraintY(80, mUpgrade, FNode.Sides.Middle, FNode.Sides.Middle, 0);
            mBuyButton.AddIconAndLabel(type.Icon, string.Empty , 96, FHUD.DefaultButtonFontStyle, 36, -20, 14);
            mBuyButton.JustifyLabel(FNode.Sides.Right, FNode.Sides.Middle);
            AddChild(mBuyButton);

            // The cost text is written only when the label is created.
            if (mCost == null)
            {
                mCost = new FLabel("heroCost", FHUD.DefaultButtonFontStyle, "cost", 36);
                mCost.Justify(FNode.Sides.Right, FNode.Sides.Middle);
                mCost.Text = costToUpgrade.ToString();
            }
            mCost.AddSimpleConstraintX(225, mBuyButton, FNode.Sides.Center , FNode.Sides.Center, -15);
            mCost.AddSimpleConstraintY(80, mBuyButton, FNode.Sides.Middle, FNode.Sides.Middle, 0);
            mBuyButton.AddChild(mCost);

            // A gray button means the recipes for the current level are missing; a red cost means
            // the player can't pay the gold.
            if (haveRecipes == false)
            {
                mBuyButton.Color = Color.gray;
            }
            else
            {
                mBuyButton.Color = Color.white;
            }

            if (haveGold == false)
            {
                mCost.Color = Color.red;
            }
            else
            {
                mCost.Color = Color.white;
            }
        }
        else
        {
            Dictionary<string, int> recipes = card.GetRecipesForNextLevel(player);
            // With no recipe data or more than three recipes, the upgrade is disabled and no tiles
            // are built.
            if (recipes == null || recipes.Count > 3)
            {
                mUpgrade.Enable(false, false);
                return;
            }

            // The first tile is placed right of the upgrade button; each next tile is placed right
            // of the previous one via nextElementToTheRight.
            FNode nextElementToTheRight = mUpgrade;
            FNode rowBelowElement = mLevelDescription;

            Vector2 displaySize = new Vector2(112.5f, 112.5f);
            foreach (KeyValuePair<string, int> pair in recipes)
            {
                FRecipe recipe = FApp.RecipeManager.GetRecipe(pair.Key);
                if (recipe == null)
                {
                    continue;
                }
                int numCrafted = 0;
                // A recipe absent from inventory leaves numCrafted at 0.
                FApp.PlayerData.Inventory.TryGetValue(pair.Key, out numCrafted);
                FRecipeDisplay recipeDisplay = new FRecipeDisplay();
                recipeDisplay.BorderSize = displaySize;
                recipeDisplay.IconSize = new Vector2(displaySize.x - 20, displaySize.y - 20);
                recipeDisplay.Initialize(recipe.Name, FApp.HUD.PageHeroes, true);
                recipeDisplay.SetText(numCrafted.ToString() + "/" + pair.Value.ToString());
                // Example: 2 owned of 3 needed shows "2/3" in red; 3 of 3 shows "3/3" in green.
                if (numCrafted >= pair.Value)
                {
                    recipeDisplay.Text.Color = Color.green;
                }
                else
                {
                    recipeDisplay.Text.Color = Color.red;
                }
                recipeDisplay.AddSimpleConstraintX(displaySize.x, nextElementToTheRight, FNode.Sides.Right, FNode.Sides.Left, 30);
                // Every tile hangs below the level description, so all tiles share one row.
                recipeDisplay.AddSimpleConstraintY(displaySize.y, rowBelowElement, FNode.Sides.Bottom, FNode.Sides.Top, -5);

                HeroesRecipeDisplay reci;
                reci = new HeroesRecipeDisplay();
                reci.mRecipeDisplay = recipeDisplay;
                reci.mRecipeDisplayLabel = new FLabel("RecipeDisplayLabel", FHUD.DefaultFontStyle, recipe.DisplayName, 20);
                reci.mRecipeDisplayLabel.ClipAndWrap(true);
                reci.mRecipeDisplayLabel.AddSimpleConstraintX(displaySize.x, recipeDisplay, FNode.Sides.Center, FNode.Sides.Center, 0);
                reci.mRecipeDisplayLabel.AddSimpleConstraintY(40, recipeDisplay, FNode.Sides.Bottom, FNode.Sides.Top, 0);

                mItems.Add(reci);

                nextElementToTheRight = recipeDisplay;
                AddChild(recipeDisplay);
                AddChild(reci.mRecipeDisplayLabel);
            }
        }
    }

    /// <summary>
    /// Validates that every listed recipe is in the inventory in the needed amount, then consumes
    /// the recipes and asks the HUD to perform the upgrade.
    /// </summary>
    protected void HandleUpgradeButton(FUIButton button, FTouch touch)
    {
        // While the story popup is on, only the button the story expects, and only when the story
        // can advance, gets through; the story is advanced and the upgrade continues.
        if (FApp.HUD.PageStoryPopup.On == true)
        {
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) &&
                FApp.HUD.PageStoryPopup.CanAdvanceStory() == true)
            {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
            else
            {
                return;
            }
        }
        if (mCardDisplay == null ||
            mPlayer == null)
        {
            return;
        }

        Dictionary<string, int> recipes = mCardDisplay.Card.GetRecipesForNextLevel(mPlayer);

        bool haveIngredients = true;
        string ingredientName = string.Empty;
        // Stops at the first short ingredient, whose display name goes into the error message;
        // recipes unknown to RecipeManager are skipped and don't block.
        foreach (KeyValuePair<string, int> pair in recipes)
        {
            FRecipe recipe =  FApp.RecipeManager.GetRecipe(pair.Key);
            if (recipe == null)
            {
                continue;
            }
            int numCrafted = 0;
            // A missing inventory entry counts as short, the same as owning fewer than required.
            if (FApp.PlayerData.Inventory.TryGetValue(recipe.Name, out numCrafted) == false)
            {
                ingredientName = recipe.DisplayName;
                haveIngredients = false;
                break;
            }
            if (pair.Value > numCrafted)
            {
                ingredientName = recipe.DisplayName;
                haveIngredients = false;
                break;
            }
        }

        if (haveIngredients == false)
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
            FApp.HUD.PageHeroes.CenterScreenMessage(FLoc.Format("HeroesPage.MissingIngredient", ingredientName, mCardDisplay.Card.VisibleName), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
            return;
        }

        // Recipes are consumed before the HUD upgrade call, and only after the whole check passed.
        FApp.PlayerData.HandleConsumeRecipes(recipes);

        FApp.HUD.HandleUpgrade(mCardDisplay.Card, mPlayer, true);
    }

    /// <summary>
    /// Opens the card detail page for this row's card, with the same story-popup gate as the
    /// upgrade handler.
    /// </summary>
    protected void HandleInfoButton(FUIButton button, FTouch touch)
    {
        if (FApp.HUD.PageStoryPopup.On == true)
        {
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) &&
                FApp.HUD.PageStoryPopup.CanAdvanceStory() == true)
            {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
            else
            {
                return;
            }
        }
        if (mCardDisplay == null ||
            mPlayer == null)
        {
            return;
        }
        FApp.HUD.PageCardDetail.SetupData(mPlayer, mCardDisplay.Card);
        FApp.HUD.PushPage(FApp.HUD.PageCardDetail);
    }
    protected void HandleBuyButton(FUIButton button, FTouch touch)
    {
        if (mCardDisplay == null  ||
            mCardDisplay.Card == null)
        {
            return;
        }
        // Returns when the popup is on and this is not the expected button, and also whenever the
        // story cannot advance, whether or not the popup is on.
        if ((FApp.HUD.PageStoryPopup.On == true && FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) == false) ||
            FApp.HUD.PageStoryPopup.CanAdvanceStory() == false)
        {
            return;
        }
        // Unlike the upgrade handler, no recipes are consumed before this call.
        FApp.HUD.HandleUpgrade(mCardDisplay.Card, mPlayer, false);
    }
    /// <summary>
    /// Both this and IsUnlocked read mCardDisplay without a null check, so they need Initialize to
    /// have run.
    /// </summary>
    public bool CanUpgrade()
    {
        return mCardDisplay.Card.HaveRecipesToUpgrade(mPlayer, FApp.PlayerData.Inventory);
    }
    public bool IsUnlocked()
    {
        return FApp.PlayerData.IsCardUnlocked(mCardDisplay.Card.Name);
    }
    /// <summary>
    /// Repeats the recipe and gold checks from Initialize for the stored card and also refreshes
    /// IsMaxLevel. It returns true only when both the recipes and the gold are available.
    /// </summary>
    public bool CanUnlock()
    {
        if (mCardDisplay == null)
        {
            return false;
        }
        FCard card = mCardDisplay.Card;
        int xp = FApp.PlayerData.GetCardXP(card.Name);
        int curLvl = card.GetLevelForXP(xp);
        IsMaxLevel = (curLvl >= card.NumLevels);
        bool haveRecipes = card.CanUpgrade(curLvl, mPlayer);

        float costToUpgrade = card.GetCostToUpgrade(null);
        FResourceType type = FApp.ResourceManager.GetType(FApp.ResourceManager.ResourceIDs.Gold);
        bool haveGold = FApp.PlayerData.CanPayCost(type.ID, costToUpgrade);

        return haveRecipes && haveGold;
    }
}
