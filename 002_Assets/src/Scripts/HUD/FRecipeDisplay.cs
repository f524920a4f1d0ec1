/*
 * Shows one recipe as a tappable icon with a rarity border and a count label, and decides what a
 * tap does. Initialize builds the child nodes once and reuses them when called again. A tap is
 * handled in this order: the story popup gate, a caller-supplied callback, the inventory's recipe
 * details page, and finally a search of all campaign buildings for one that can craft the recipe.
 * That search focuses the map on the chosen building and then opens the work-order store or the
 * gem-skip popup. The recipe details page's visibility event turns the icon's input off and on,
 * and EnableGlow/DisableGlow add or remove a pulsing highlight.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Displays a recipe's information in a recognizable, and clickable fashion
/// </summary>
public class FRecipeDisplay : FNode
{
	public static Vector2 cIconSize 	= new Vector2(105f, 105f);
	public static Vector2 cBorderSize 	= new Vector2(125f, 125f);

	/// <summary>
	/// Background of the icon, determines rarity - and size, used for scaling
	/// </summary>
	protected FSlicedSprite mBackground;
	/// <summary>
	/// Icon for the item, not the same size as the background
	/// </summary>
	protected FUIButton mIcon;
	/// <summary>
	/// Border around the icon, same size as background, though perhaps extraneous
	/// </summary>
    protected FSlicedSprite mBorder;

    public FUIButton Icon { get{ return mIcon; } }
    public FSlicedSprite Border { get { return mBorder; } }

	/// <summary>
	/// Text for the amount in the player's possession
	/// </summary>
	protected FLabel mText;
    public FLabel Text { get { return mText; } }
	
	/// <summary>
	/// Initialize reads these sizes when it sets constraints, so they must be set before Initialize
	/// is called, as the slot item does.
	/// </summary>
	public Vector2 mIconSize 	= cIconSize;
    public Vector2 IconSize { get { return mIconSize; } set { mIconSize = value; } }

	public Vector2 mBorderSize 	= cBorderSize;
    public Vector2 BorderSize { get { return mBorderSize; } set { mBorderSize = value; } }
	
    protected string mRecipeName;
    public string RecipeName { get { return mRecipeName; } }

    protected FUIPage mBackPage;

    protected FSlicedSprite mGlow;

    protected FNode mContainer;

    protected event Action<FRecipeDisplay> mCallback;

	/// <summary>
	/// Name, back page and callback are reset first, so an invalid or unknown recipe leaves
	/// RecipeName null and no children built. The container holds the background, and the
	/// background holds the icon, the border and the text. Constraints are applied again on every
	/// call, while the nodes are created only once.
	/// </summary>
	public void Initialize( string recipeName, FUIPage backPage, bool useBigText = false, Action<FRecipeDisplay> callback = null )
	{
        mRecipeName = null;

        mBackPage = backPage;

        mCallback = callback;

        if(FUtil.Valid(recipeName) == false)
        {
            return;
        }

		FRecipe recipe = FApp.RecipeManager.GetRecipe( recipeName );
		if(recipe == null)
		{
			return;
		}
		
		mRecipeName = recipeName;

        // Create a container.
        if (mContainer == null)
        {
            mContainer = new FNode("RecipeDisplayContainer");
        }

        mContainer.AddSimpleConstraintX(BorderSize.x, null, Sides.CENTER_X, Sides.CENTER_X, 0f, FNode.ScaleControls.Relative);
        mContainer.AddSimpleConstraintY(BorderSize.y, null, Sides.CENTER_Y, Sides.CENTER_Y, 0f, FNode.ScaleControls.Relative);

        AddChild(mContainer);

		if(mBackground == null)
		{
			mBackground = new FSlicedSprite("RecipeBackground", "BGTrans.png");
		}
		mBackground.AddSimpleConstraintX(mBorderSize.x, null, Sides.CENTER_X, Sides.CENTER_X, 0f, FNode.ScaleControls.Relative);
		mBackground.AddSimpleConstraintY(mBorderSize.y, null, Sides.CENTER_Y, Sides.CENTER_Y, 0f, FNode.ScaleControls.Relative);
        mContainer.AddChild(mBackground);

        if (mIcon == null)
        {
            mIcon = new FUIButton("RecipeIcon" + recipe.Name);

            // Subscribe to input events of the icon.
            mIcon.HandleRelease -= HandleRelease;
            // Removing the handler before adding it keeps the icon at one subscription.
            mIcon.HandleRelease += HandleRelease;

            // Links this display to the recipe details page's visibility so that
            // HandleRecipeDetailsPageVisible can turn the icon's collider off while that page is
            // shown.
            FApp.HUD.PageRecipeDetails.PageVisibleEvent -= HandleRecipeDetailsPageVisible;
            FApp.HUD.PageRecipeDetails.PageVisibleEvent += HandleRecipeDetailsPageVisible;
        }

		mIcon.SetBackground( recipe.Icon, false );
		mIcon.AddSimpleConstraintX(mIconSize.x, null, Sides.CENTER_X, Sides.CENTER_X, 0f, FNode.ScaleControls.Relative);
		mIcon.AddSimpleConstraintY(mIconSize.y, null, Sides.CENTER_Y, Sides.CENTER_Y, 0f, FNode.ScaleControls.Relative);

        mBackground.AddChild(mIcon);

		if(mBorder == null)
		{
			mBorder = new FSlicedSprite("RecipeBorder", recipe.Border);
		}
		else
		{
			mBorder.SetSprite(recipe.Border);
		}

        mBorder.AddSimpleConstraintX(mBorderSize.x, null, Sides.CENTER_X, Sides.CENTER_X, 0f, FNode.ScaleControls.Relative);
        mBorder.AddSimpleConstraintY(mBorderSize.y, null, Sides.CENTER_Y, Sides.CENTER_Y, 0f, FNode.ScaleControls.Relative);

        mBackground.AddChild(mBorder);

		if(mText == null)
		{
			mText = new FLabel("RecipeCount", FHUD.DefaultFontStyle, "0", 24f);
			mText.Color = Color.white;
		}
		mText.Justify(Sides.RIGHT, Sides.BOTTOM);
		// The label is tied to the icon and shifted left by 8% of the icon width. With a 105 icon
		// that is -8.4, and the label is 33.6 tall with big text or 23.1 without, raised 3.15 off
		// the bottom.
		mText.AddSimpleConstraintX(mIconSize.x, mIcon, Sides.CENTER_X, Sides.CENTER_X, -mIconSize.x * .08f, FNode.ScaleControls.Relative);
		if(useBigText == true)
		{
			mText.AddSimpleConstraintY(mIconSize.y * .32f, mIcon, Sides.BOTTOM, Sides.BOTTOM, mIconSize.y * .03f, FNode.ScaleControls.Relative);
		}
		else
		{
			mText.AddSimpleConstraintY(mIconSize.y * .22f, mIcon, Sides.BOTTOM, Sides.BOTTOM, mIconSize.y * .03f, FNode.ScaleControls.Relative);
		}
        mBackground.AddChild(mText);
	}
	
	public void SetText( string text )
	{
		if(mText != null)
		{
			mText.Text = text;
		}
	}

	/// <summary>
	/// While the story popup is up, only a tap that matches its expected button and can advance the
	/// story gets through. It advances the story and then goes on to the normal handling below.
	/// </summary>
	public void HandleRelease( FUIButton button, FTouch touch )
	{
        // If the story popup is up, check to see if this craft can advance.
        if (FApp.HUD.PageStoryPopup.On == true)
        {
            // Validate input.
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) == true && FApp.HUD.PageStoryPopup.CanAdvanceStory() == true)
            {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
            else
            {
                // Invalid input.
                return;
            }
        }

        // A callback takes precedence over both the inventory and the map behaviour.
        if(mCallback != null)
        {
            mCallback.Invoke(this);

            return;
        }
        else if (FApp.HUD.PageInventory.On == true)
        {
            // The details page is re-initialized every time but pushed only if it is not already
            // showing.
            FApp.HUD.PageRecipeDetails.Initialize(mRecipeName);

            if (FApp.HUD.PageRecipeDetails.On == false)
            {
                FApp.HUD.PushPage(FApp.HUD.PageRecipeDetails);
            }

            return;
        }

        FRecipe recipe = FApp.RecipeManager.GetRecipe(RecipeName);

		if ( recipe == null )
		{
			return;
		}

        List<FCampaignLevel> compatibleBuildings = new List<FCampaignLevel>();

        List<FRegion> regions = FApp.CampaignManager.Regions;
        string checkStr = string.Empty;
        // Checks every building level the player has info for. An occupied territory sets the
        // message and breaks out of the current region only, and later regions are still checked.
        foreach(FRegion region in regions)
        {
            List<FCampaignLevel> levels = region.Levels;
            foreach(FCampaignLevel level in levels)
            {
                FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo( level.AlternateKey, false );
                if(levelInfo == null)
                {
                    continue;
                }

                FMapTerritory currTerritory = FApp.HUD.PageMetaMap.GetTerritory(level);
                if(currTerritory != null && currTerritory.MapRegion != null && currTerritory.MapRegion.IsOccupied == true)
                {
                    // This territory is occupied.
                    checkStr = FLoc.GetString("NoAvailableRefineries", false);
                    break;
                }

                // checkStr is overwritten by each CheckRequirements call, so when nothing
                // qualifies the message shown comes from the last level that was evaluated.
                if(recipe.CheckRequirements(FApp.PlayerData.HumanPlayer, levelInfo, out checkStr) == true &&  levelInfo.IsUnderConstruction == false)
                {
                    compatibleBuildings.Add(level);
                }
            }
        }
        
        if(compatibleBuildings.Count > 0)
        {
            // This is a lazy query of buildings with no work orders, sorted by ascending
            // BuildableLevel, and it is re-evaluated by Count and ElementAt. workOrderCount holds
            // the number of such idle buildings.
            IEnumerable<FCampaignLevel> idleBuildings = compatibleBuildings.Where(refinery => FApp.PlayerData.GetLevelInfo(refinery.AlternateKey, false).GetWorkOrderCount() <= 0).OrderBy(refinery => FApp.PlayerData.GetLevelInfo(refinery.AlternateKey, false).BuildableLevel);
            int workOrderCount = idleBuildings.Count();

            // If all available buildings have work orders, show the one that will finish the soonest. Otherwise, show the lowest level building without work orders.
            if(workOrderCount <= 0)
            {
                // When every compatible building is busy, a ready work order wins at once and is
                // focused with no follow-up action. Otherwise a one-entry dictionary keeps the
                // smallest remaining time, so times of 120 and 45 leave the building with 45.
                Dictionary<FCampaignLevel, double> soonestCompatibleWorkOrder = null;
                foreach(FCampaignLevel levelRef in compatibleBuildings)
                {
                    FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(levelRef.AlternateKey, false);
                    Dictionary<string, DateTime> workOrders = levelInfo.GetAllWorkOrders();
                    double remainingTime = 0.0;
                    foreach(KeyValuePair<string, DateTime> workOrder in workOrders)
                    {
                        if(levelInfo.IsWorkOrderReady(workOrder, out remainingTime) == true)
                        {
                            DoBuildingSelection(levelRef, null);
                            return;
                        }
                        else
                        {
                            if(soonestCompatibleWorkOrder == null)
                            {
                                soonestCompatibleWorkOrder = new Dictionary<FCampaignLevel, double>();
                                soonestCompatibleWorkOrder.Add(levelRef, remainingTime);
                            }
                            else
                            {
                                KeyValuePair<FCampaignLevel, double> currSoonest = soonestCompatibleWorkOrder.First();
                                if(remainingTime < currSoonest.Value)
                                {
                                    soonestCompatibleWorkOrder.Clear();
                                    soonestCompatibleWorkOrder.Add(levelRef, remainingTime);
                                }
                            }     
                        }
                    }
                }

                // Single out the proper map region.
                if(soonestCompatibleWorkOrder != null)
                {
                    FMapTerritory territory = FApp.HUD.PageMetaMap.GetTerritory(soonestCompatibleWorkOrder.First().Key);
                    if(territory != null)
                    {
                        FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(soonestCompatibleWorkOrder.First().Key.AlternateKey, false);
                        // The gem-skip popup is enabled only if that building still has work
                        // orders after focusing.
                        if(levelInfo.GetWorkOrderCount() > 0)
                        {
                            DoBuildingSelection(soonestCompatibleWorkOrder.First().Key, () => { territory.EnableGemSkipPopup(); });
                        }
                    }
                }
            }
            else
            {
                // Picks the lowest-level idle building, and does nothing if the work-order store
                // is already open.
                FCampaignLevel levelRef = idleBuildings.ElementAt(0);
                
                FMapTerritory territory = FApp.HUD.PageMetaMap.GetTerritory(levelRef);
                if(territory != null && FApp.HUD.PageWorkOrderStore.On == false)
                {
                    DoBuildingSelection(levelRef, () =>
                        {
                            FApp.HUD.PageWorkOrderStore.Level = territory;
                            FApp.HUD.PushPage(FApp.HUD.PageWorkOrderStore);
                        }
                    );
                }
            }
        }
        else
        {
            // Nothing qualified, so the message is shown on the page that opened this display, or
            // on the meta map when there is none.
            if(mBackPage != null)
            {
                mBackPage.CenterScreenMessage(checkStr, FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
            }
            else
            {
                FApp.HUD.PageMetaMap.CenterScreenMessage(checkStr, FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
            }
        }
	}

    /// <summary>
    /// Runs as a sequence on this node. The back page transitions out (except the crafting page),
    /// then after 0.2 s the map focuses on the level over focusDelay, and after waiting that same
    /// delay the optional method runs once the focus has finished.
    /// </summary>
    protected void DoBuildingSelection(FCampaignLevel level, Action method)
    {
        if(level == null)
        {
            return;
        }

        float focusDelay = 0.45f;
        FNodeActionSequence action = new FNodeActionSequence(
            new FNodeActionCallMethod(() =>
                {
                    if(mBackPage != null && mBackPage.GetType() != typeof(FPageCrafting))
                    {
                        mBackPage.TransitionOut();
                    }
                }, false),
                new FNodeActionDelay(0.2f),
                new FNodeActionCallMethod(() => { FApp.HUD.PageMetaMap.FocusOnLevel(level, true, false, focusDelay, true, false); }, false),
            new FNodeActionDelay(focusDelay)
        );

        if(method != null)
        {
            action.AddAction(new FNodeActionCallMethod(method, false));
        }

        AddAction(action);
    }

    /// <summary>
    /// Turning the collider off while the details page is visible keeps taps from reaching this
    /// icon underneath it.
    /// </summary>
    protected void HandleRecipeDetailsPageVisible( bool isVisible )
    {
        if(mIcon == null)
        {
            return;
        }

        if(isVisible == true)
        {
            mIcon.Collider.Enabled = false;
        }
        else
        {
            mIcon.Collider.Enabled = true;
        }
    }

    /// <summary>
    /// Needs a successful Initialize, because mContainer is only created there. The glow goes in at
    /// child index 0 of the container and pulses its scale from 1 up to 1.1 and down to 1.05,
    /// wrapped in a repeat with a count of -1.
    /// </summary>
    public void EnableGlow()
    {
        if(mGlow == null)
        {
            mGlow = new FSlicedSprite("Glow", "PortraitGlow.png");
            mGlow.Color = Color.yellow;
        }

        mGlow.AddSimpleConstraintX(mBorderSize.x, null, Sides.CENTER_X, Sides.CENTER_X, 0f, FNode.ScaleControls.Relative);
        mGlow.AddSimpleConstraintY(mBorderSize.y, null, Sides.CENTER_Y, Sides.CENTER_Y, 0f, FNode.ScaleControls.Relative);

        mContainer.AddChildAtIndex(mGlow, 0);

        float time = 0.5f;
        mGlow.Scale = 1f;
        FNodeActionSequence turn = new FNodeActionSequence(
            new FNodeActionTweenPropertyToFloat(time, "Scale", 1.1f),
            new FNodeActionTweenPropertyToFloat(time, "Scale", 1.05f)
        );
        FNodeActionRepeat loop = new FNodeActionRepeat(-1, turn);
        mGlow.AddAction(loop);

        mContainer.ResizeChildren();
    }
    
    /// <summary>
    /// Clearing the field makes the next EnableGlow build a new glow sprite.
    /// </summary>
    public void DisableGlow()
    {
        FNode.Cleanup(mGlow);
        mGlow = null;
    }
}
