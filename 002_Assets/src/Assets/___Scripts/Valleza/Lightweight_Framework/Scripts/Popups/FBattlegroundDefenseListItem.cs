/*
 * Builds one battleground store entry for a defense and handles its buy press. Initialize lays out
 * the panel, portrait, localized name and description, gold cost, and a placed-versus-maximum
 * count, and hides the buy button once the maximum is reached. UpdateButton can then recolor that
 * layout as gold or build state changes, so Initialize must run first. A buy press goes through
 * the story-popup gate to PlaceDefense, which either shows a busy message or passes the defense to
 * the battleground editor and closes the store.
 */
using System;
using UnityEngine;

/// <summary>
/// 
/// Scroll list entry offering a defense for the battleground
/// 
/// </summary>
public class FBattlegroundDefenseListItem : FUIScrollListItem
{
	/// <summary>
	/// Root node for the entry; every other child is attached under it through mItemButton.
	/// </summary>
	protected FNode mPanel;

	// button on whole item
	protected FSlicedSprite mItemButton;

	// display item name
	protected FLabel mName;

	// display item description
	protected FLabel mDescription;

	// cost icon display
	protected FSprite mCostIcon;

	// display item cost
	protected FLabel mCost;

    // display portrait
    protected FSprite mItemImage;

	// button on item description
	protected FUIButton mItemDescriptionButton;

	// action button
	protected FUIButton mBuyButton;

	protected FLabel mCount;

	// defense data
	protected FBuildable.LevelDefense mDefense;

	// Placed / maximum count of the defense
	protected FLabel mDefensesDeployedText;

	public FBattlegroundDefenseListItem()
	{
	}

	/// <summary>
	/// Each child is created only when its field is null, so on a repeat call the label texts and
	/// colors chosen at creation stay as they were, and only the constraints and parenting are
	/// applied again.
	/// </summary>
	public void Initialize(Vector2 size, FBuildable.LevelDefense item)
	{
		base.Initialize();

		mDefense = item;

		if (mPanel == null)
		{
			mPanel = new FNode("BuildableItemPanel");
		}
		mPanel.AddSimpleConstraintX(size.x, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.XY);
		mPanel.AddSimpleConstraintY(size.y, null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 0.0f, FNode.ScaleControls.XY);
		AddChild(mPanel);

		if (mItemButton == null)
		{
			mItemButton = new FSlicedSprite("ItemButton", "VectorBox04.png");
		}
		mItemButton.AddSimpleConstraintX(size.x * 0.95f, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.XY);
		mItemButton.AddSimpleConstraintY(size.y - FPageStore.cExtraHeight, null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 0.0f, FNode.ScaleControls.XY);
		mPanel.AddChild(mItemButton);
        
        // Item image
        if (FUtil.Valid(item.Defense.Portrait))
        {
            string spriteName = item.Defense.Portrait;
            // Appends the extension only when it is missing, so both "Tower" and "Tower.png"
            // resolve to "Tower.png".
            if (false == spriteName.EndsWith(".png"))
            {
                spriteName += ".png";
            }

            if (mItemImage == null)
            {
                mItemImage = new FSprite("ItemImage", spriteName);
            }
            mItemImage.AddSimpleConstraintX(150, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.XY);
            mItemImage.AddSimpleConstraintY(150, mItemButton, FNode.Sides.TOP, FNode.Sides.CENTER, 5, FNode.ScaleControls.XY);
            mItemButton.AddChild(mItemImage);
        }
		// Name and description both come from localization keys built from the type at index 0.
		FItemType type = item.Defense.GetItemType(0);
		// Item name
		string typeTitle = FLoc.GetString(string.Format("ItemType.{0}.VisibleName", type.Name));
		if (mName == null)
		{
			mName = new FLabel(FHUD.DefaultTitleFontStyle, typeTitle, 24.0f);
			mName.ClipAndWrap(true);
		}
		mName.AddSimpleConstraintX(size.x * 0.85f, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.XY);
		mName.AddSimpleConstraintY(65.0f, mItemImage, FNode.Sides.BOTTOM, FNode.Sides.TOP, -15.0f, FNode.ScaleControls.XY);
		mItemButton.AddChild(mName);

		//Item description
		if (mDescription == null)
		{
			mDescription = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString(string.Format("ItemType.{0}.Details", type.Name)), 20.0f);
			mDescription.JustificationY = FNode.Sides.CENTER;
			mDescription.ClipAndWrap(true);
		}
		mDescription.AddSimpleConstraintX(size.x * 0.85f, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.XY);
		mDescription.AddSimpleConstraintY(110.0f, mName, FNode.Sides.BOTTOM, FNode.Sides.TOP, 5.0f, FNode.ScaleControls.XY);
		mItemButton.AddChild(mDescription);

		// Item button
		if (mBuyButton == null)
		{
			mBuyButton = new FUIButton("Buy" + typeTitle);
			mBuyButton.SetBackground("InnerButtonGreen.png");
			// Removing before adding keeps exactly one subscription even if the same button
			// instance is wired again.
			mBuyButton.HandleRelease -= HandleItemButton;
			mBuyButton.HandleRelease += HandleItemButton;
		}
		mBuyButton.AddSimpleConstraintX(size.x * 0.75f, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.XY);
		mBuyButton.AddSimpleConstraintY(80.0f, null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 15.0f, FNode.ScaleControls.XY);
		mItemButton.AddChild(mBuyButton);
        int levelCost;
        // Only the level 0 cost is shown and checked, matching the level 0 that PlaceDefense
        // passes to the editor.
        mDefense.Defense.GetCost(0, out levelCost); // Cost

		// Expense
		bool costSatisfied = FApp.PlayerData.CanPayCost(FApp.ResourceManager.ResourceIDs.Gold, levelCost);
		if (mCost == null)
		{
			mCost = new FLabel(FHUD.DefaultTitleFontStyle, levelCost.ToString(), 36.0f);
			mCost.Justify(FNode.Sides.RIGHT, FNode.Sides.CENTER);
		}
		mCost.AddSimpleConstraintX(size.x * 0.75f, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, -15.0f, FNode.ScaleControls.XY);
		mCost.AddSimpleConstraintY(75.0f, mBuyButton, FNode.Sides.CENTER, FNode.Sides.CENTER, -2.0f, FNode.ScaleControls.XY);
		// The cost is red when the player's gold cannot cover it, but the button stays usable
		// either way.
		mCost.Color = costSatisfied ? Color.white : Color.red;
		mBuyButton.AddChild(mCost);

		// Cost icon
		if (mCostIcon == null)
		{
			string resourceIcon = FApp.ResourceManager.GetType(FApp.ResourceManager.ResourceIDs.Gold).Icon;
			mCostIcon = new FSprite("CostIcon", resourceIcon);
		}
		mCostIcon.AddSimpleConstraintX(96.0f, mCost, FNode.Sides.LEFT, FNode.Sides.LEFT, -3.0f, FNode.ScaleControls.XY);
		mCostIcon.AddSimpleConstraintY(96.0f, mCost, FNode.Sides.CENTER, FNode.Sides.CENTER, 3.0f, FNode.ScaleControls.XY);
		mBuyButton.AddChild(mCostIcon);

		// Description button
		if (mItemDescriptionButton == null)
		{
			mItemDescriptionButton = new FUIButton("Description" + typeTitle);
			mItemDescriptionButton.SetBackground("InnerButtonBlue.png");
			mItemDescriptionButton.SetForeground("MoreInfoButton.png", 0.6f);
			mItemDescriptionButton.HandleRelease -= HandleInfoButton;
			mItemDescriptionButton.HandleRelease += HandleInfoButton;
		}
		mItemDescriptionButton.AddSimpleConstraintX(48.0f, null, FNode.Sides.RIGHT, FNode.Sides.RIGHT, -8.0f, FNode.ScaleControls.XY);
		mItemDescriptionButton.AddSimpleConstraintY(48.0f, null, FNode.Sides.TOP, FNode.Sides.TOP, -8.0f, FNode.ScaleControls.XY);
		mItemButton.AddChild(mItemDescriptionButton);

        // Setup defense count
        // Grab maximum defense count
        int currentCount = FApp.World.GetNumBattleGroundPlacementsOfDefense(mDefense.Defense);
        int maxCount = mDefense.MaxCount;
        // For example, with 2 placed and a maximum of 3 the count reads "Placed: 2 / 3" in white
        // and buying stays available; at 3 / 3 it turns red and the buy button is hidden below.
        bool bNotMaxed = currentCount < maxCount;
        if ( mDefensesDeployedText == null )
        {
            string toolTipText = "Placed: " + currentCount.ToString() + " / " + maxCount.ToString();
            mDefensesDeployedText = new FLabel("DefensesDeployedText", FHUD.DefaultFontStyle, toolTipText, 20.0f);
            mDefensesDeployedText.Color = (bNotMaxed) ? Color.white : Color.red;
        }
        mDefensesDeployedText.AddSimpleConstraintX(size.x * 0.85f, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.XY);
        // The label's height is its own text height, and it sits just above the buy button.
        mDefensesDeployedText.AddSimpleConstraintY(mDefensesDeployedText.TextHeight, mBuyButton, FNode.Sides.TOP, FNode.Sides.BOTTOM, 0.0f, FNode.ScaleControls.XY);
        mItemButton.AddChild(mDefensesDeployedText);
        // Hide buy if already full
        if (!bNotMaxed)
        {
            // Hiding alone would leave the button able to take input, so it is also disabled.
            mBuyButton.Visible = false;
            mBuyButton.Enable(false);
        }
        ResizeChildren();
	}

	protected void HandleInfoButton(FUIButton button, FTouch touch)
	{
	}

	protected void HandleItemButton(FUIButton button, FTouch touch)
	{
		// While a story popup is active, only the press it expects, matched by button name, gets
		// through.
		if (FApp.HUD.PageStoryPopup.On)
			if (!FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name)) return;
        if (mDefense == null)
        {
            return;
        }
		FApp.SoundManager.PlaySoundSet("UIButton");
        PlaceDefense();
	}

    protected void PlaceDefense()
    {
        // Non-Merc defenses cannot be placed while a battleground placement upgrade is running;
        // Merc defenses skip this check.
        if (FApp.World != null && 
            mDefense != null && 
            mDefense.Defense.DefenseType != "Merc" &&
            FApp.World.IsBattlegroundPlacementUpgrading())
        {
            FApp.HUD.PageBattlegroundStore.CenterScreenMessage(FLoc.GetString("Battleground.Edit.AlreadyBuilding"), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
            return;
        }
        // Hands the defense to the editor at level 0, then closes the store so the player can
        // place it.
        FApp.HUD.PageBattlegroundEditor.PlaceBattlegroundDefense(mDefense, 0);
        FApp.HUD.PageBattlegroundStore.TransitionOut();
    }

	/// <summary>
	/// Resets every color to white first, so a state that has since cleared no longer leaves a red
	/// tint. It requires Initialize to have created the sprites and labels.
	/// </summary>
	public void UpdateButton()
	{
		mItemButton.Color = Color.white;
		mBuyButton.Color = Color.white;
		mCost.Color = Color.white;

        int levelCost;
        mDefense.Defense.GetCost(0, out levelCost); // Cost
        // Change the base color to tell the user they cannot currently afford this item
		if (!FApp.PlayerData.CanPayCost(FApp.ResourceManager.ResourceIDs.Gold, levelCost))
		{
			mCost.Color = Color.red;
		}

		// battleground placement is upgrading, can't do it
        
		if (FApp.World != null &&
            mDefense.Defense.DefenseType != "Merc" &&
            FApp.World.IsBattlegroundPlacementUpgrading())
		{
			// Flags the button red under the same non-Merc upgrade rule that PlaceDefense
			// enforces.
			mBuyButton.Color = Color.red;
		}
		mItemButton.SetSprite("VectorBox04.png");
	}

	protected bool GetIsMaxCount(out string failString)
	{
		failString = string.Empty;
        return false;
	}
}
