using System;
using ValviLix;
using UnityEngine;

/// <summary>
/// Store entry in a scrolling list for one buildable. It shows the item's image, name, description,
/// gold cost and owned count. It also handles the buy and info buttons.
/// </summary>
public class FBuildableListItem : FUIScrollListItem
{
	/// <summary>
	/// Root node of the entry, sized to the full slot given to Initialize.
	/// </summary>
	protected FNode mPanel;
	/// <summary>
	/// Card background that holds most of the other widgets. Its sprite is swapped by UpdateButton.
	/// </summary>
	protected FSlicedSprite mItemButton;
	protected FLabel mName;
	protected FLabel mDescription;
	protected FSprite mCostIcon;
	protected FLabel mCost;
	protected FSprite mItemImage;
	protected FUIButton mItemDescriptionButton;
	protected FUIButton mBuyButton;
	/// <summary>
	/// The item this entry represents. Its ResourceType and BuildingType together form the lookup
	/// key for the build manager.
	/// </summary>
	protected FBuildable mBuildable;
	/// <summary>
	/// Shows owned count against the maximum allowed.
	/// </summary>
	protected FLabel mCount;

	/// <summary>
	/// Each widget is constructed only when its field is null, so a repeated call reuses the
	/// existing nodes. Constraints and parent links are applied again on every call.
	/// </summary>
	public void Initialize( Vector2 size, FBuildable item )
	{
		base.Initialize();
		mBuildable = item;
		
		if (mPanel == null) mPanel = new FNode("BuildableItemPanel");
		mPanel.AddSimpleConstraintX(size.x, null, 
			FNode.Sides.Center, FNode.Sides.Center, 0.0f,
			FNode.ScaleControls.Both);
		mPanel.AddSimpleConstraintY(size.y, null, 
			FNode.Sides.Middle, FNode.Sides.Middle, 0.0f,
			FNode.ScaleControls.Both);
		AddChild(mPanel);		
		
		string buildImagePath;
		if (mItemButton == null) mItemButton = new FSlicedSprite("ItemButton", "VectorBox04.png", -1.0f);		
		mItemButton.AddSimpleConstraintX(size.x * 0.95f, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Both);
		// The card is shorter than the slot by the store's extra height, leaving a vertical
		// margin.
		mItemButton.AddSimpleConstraintY(size.y - FPageStore.cExtraHeight, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Both);
		mPanel.AddChild(mItemButton);
		// When no portrait path is found, mItemImage is not created and stays null.
		if (item.GetPortrait(0, out buildImagePath) && FUtil.Valid(buildImagePath))
		{
			if (mItemImage == null) mItemImage = new FSprite("ItemImage", buildImagePath);
			mItemImage.AddSimpleConstraintX(150.0f, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Both);		
			mItemImage.AddSimpleConstraintY(150.0f, mItemButton, FNode.Sides.Top, FNode.Sides.Bottom, 5.0f, FNode.ScaleControls.Both);
			mItemButton.AddChild(mItemImage);		
		}
		
		string itemNameDisplay = FLoc.GetString("BuildableStoreItem."+ item.DisplayName +".Title");
		if (mName == null)
		{
			mName = new FLabel(FHUD.DefaultTitleFontStyle, itemNameDisplay, 24.0f);
			mName.ClipAndWrap(true);
		}
		mName.AddSimpleConstraintX(size.x * 0.85f, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Both);
		// The name is placed relative to the item image.
		mName.AddSimpleConstraintY(65.0f, mItemImage, FNode.Sides.Middle, FNode.Sides.Top, -15.0f, FNode.ScaleControls.Both);
		mItemButton.AddChild(mName);

		string itemDescription = FLoc.GetString("BuildableStoreItem."+ item.DisplayName +".Details");
		if (mDescription == null) 
		{
			mDescription = new FLabel(FHUD.DefaultFontStyle, itemDescription, 20.0f);
			mDescription.JustificationY = FNode.Sides.Bottom;
			mDescription.ClipAndWrap(true);
		}
		mDescription.AddSimpleConstraintX(size.x * 0.85f, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Both);
		mDescription.AddSimpleConstraintY(110.0f, mName, FNode.Sides.Middle, FNode.Sides.Top, 5.0f, FNode.ScaleControls.Both);
		mItemButton.AddChild(mDescription);
		
		if (mBuyButton == null)
		{
			mBuyButton = new FUIButton("Buy"+ item.DisplayName);
			mBuyButton.SetBackground("InnerButtonGreen.png");
			// Removing the handler before adding it keeps it attached at most once.
			mBuyButton.HandleRelease -= HandleItemButton;
			mBuyButton.HandleRelease += HandleItemButton;
		}
		mBuyButton.AddSimpleConstraintX(size.x * 0.75f, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Both);
		mBuyButton.AddSimpleConstraintY(80.0f, null, FNode.Sides.Middle, FNode.Sides.Middle, 15.0f, FNode.ScaleControls.Both);
		mItemButton.AddChild(mBuyButton);
		
		if (mCost == null)
		{
			int cost = 0;
			// If the item reports no cost, Initialize returns here. The cost label, cost icon,
			// info button, count label and the final ResizeChildren call are then skipped.
			if (!item.GetCost(0, out cost, true))
				return;
			mCost = new FLabel(FHUD.DefaultTitleFontStyle, cost.ToString(), 36.0f);
			mCost.Justify(FNode.Sides.Right, FNode.Sides.Bottom);
		}
		mCost.AddSimpleConstraintX(size.x * 0.75f, null, FNode.Sides.Center, FNode.Sides.Center, -15.0f, FNode.ScaleControls.Both);
		mCost.AddSimpleConstraintY(75.0f, mBuyButton, FNode.Sides.Bottom, FNode.Sides.Bottom, -2.0f, FNode.ScaleControls.Both);
		mBuyButton.AddChild(mCost);
		
		if (mCostIcon == null) 
		{
			string costIcon = FApp.ResourceManager.GetType(FApp.ResourceManager.ResourceIDs.Gold).Icon;
			mCostIcon = new FSprite("CostIcon", costIcon);			
		}
		// The gold icon is pinned to the left and bottom edges of the cost label.
		mCostIcon.AddSimpleConstraintX(96.0f, mCost, FNode.Sides.Left, FNode.Sides.Left, -3.0f, FNode.ScaleControls.Both);
		mCostIcon.AddSimpleConstraintY(96.0f, mCost, FNode.Sides.Bottom, FNode.Sides.Bottom, 3.0f, FNode.ScaleControls.Both);
		mBuyButton.AddChild(mCostIcon);						
		
		if (mItemDescriptionButton == null)
		{
			mItemDescriptionButton = new FUIButton("Description"+ item.DisplayName);
			mItemDescriptionButton.SetBackground("InnerButtonBlue.png");
			mItemDescriptionButton.SetForeground("MoreInfoButton.png", 0.6f);
			mItemDescriptionButton.HandleRelease -= HandleInfoButton;
			mItemDescriptionButton.HandleRelease += HandleInfoButton;
		}
		mItemDescriptionButton.AddSimpleConstraintX(48.0f, null, FNode.Sides.Right, FNode.Sides.Right, -8.0f, FNode.ScaleControls.Both);
		mItemDescriptionButton.AddSimpleConstraintY(48.0f, null, FNode.Sides.Top, FNode.Sides.Top, -8.0f, FNode.ScaleControls.Both);
		mItemButton.AddChild(mItemDescriptionButton);
		
		if (mCount == null)
		{
			// The label is red once the item is at or past its cap, for example 3 of 3.
			mCount = new FLabel("BuildingCount", FHUD.DefaultStrokeFontStyle, FLoc.Format("Builder.Store.ItemCount", item.Count, item.MaxCount), 20.0f);			
			if (mBuildable.Count >= mBuildable.MaxCount)
			{
				mCount.Color = Color.red;
			}
		}
		mCount.AddSimpleConstraintX(60.0f, null, FNode.Sides.Left, FNode.Sides.Left, 8.0f, FNode.ScaleControls.Both);
		mCount.AddSimpleConstraintY(50.0f, null, FNode.Sides.Top, FNode.Sides.Top, -8.0f, FNode.ScaleControls.Both);
		mItemButton.AddChild(mCount);
		
		ResizeChildren();
	}
	
	/// <summary>
	/// Opens the detail page for this item. While a story popup is active, only the button the
	/// story expects is accepted. In that case the story is advanced before the page opens.
	/// </summary>
	protected void HandleInfoButton( FUIButton button, FTouch touch )
	{
		if (FApp.HUD.PageStoryPopup.On)
		{
			if (!FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name))
				return;
			
			if (!FApp.HUD.PageStoryPopup.CanAdvanceStory())
				return;
				
			FApp.HUD.PageStoryPopup.AdvanceStory();
		}
		
		FApp.SoundManager.PlaySoundSet("UIButton");		
		
		// The lookup key is built by joining ResourceType and BuildingType, the same key used by
		// BuildObject and GetIsMaxCount.
		string abt = mBuildable.ResourceType + mBuildable.BuildingType;
		FBuildable rBuildable = null;
		
		if (FApp.BuildManager.GetBuildable(abt, out rBuildable))
		{
			FApp.HUD.PageBuildingDetail.SetupData(null, rBuildable, 0);
			FApp.HUD.PushPage(FApp.HUD.PageBuildingDetail);	
		}
	}
	
	/// <summary>
	/// Checks run in a fixed order: cap, requirements, selected level, then gold. Only the first
	/// failure is reported. If all checks pass, the item is built at no gem cost.
	/// </summary>
	protected void HandleItemButton(FUIButton button, FTouch touch)
	{
		if (FApp.HUD.PageStoryPopup.On)
		{
			if (!FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name))
				return;
			
			// Unlike the info button, the story is advanced only after the purchase attempt,
			// further down.
			if (!FApp.HUD.PageStoryPopup.CanAdvanceStory())
				return;
		}
		
		FApp.SoundManager.PlaySoundSet("UIButton");				
		// Clears earlier popups so a new message or dialog does not stack on an old one.
		FApp.HUD.PageBuilderStore.ClearPopups();

		int cost = 0;
		FLevelInfo level = FApp.PlayerData.GetLevelInfo(FApp.HUD.PageBuilderStore.mCurrentLevelName);

		string failString = string.Empty;
		if (GetIsMaxCount(out failString))
		{
			FApp.HUD.PageBuilderStore.CenterScreenMessage(failString, FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
		}
		else if (!mBuildable.CheckRequirements(FApp.PlayerData.HumanPlayer, 0, out failString))
		{
			FApp.HUD.PageBuilderStore.CenterScreenMessage(failString, FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
		}
		else if (level == null)
		{
			FApp.HUD.PageBuilderStore.CenterScreenMessage(FLoc.Format("BuildableStoreItem.NoLevelSelected"), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
		}
		else if (mBuildable.GetCost(0, out cost, true) && !FApp.PlayerData.CanPayCost(FApp.ResourceManager.ResourceIDs.Gold, cost))
		{
			FResourceType rShortType = FApp.ResourceManager.GetType(FApp.ResourceManager.ResourceIDs.Gold);
			// Only the shortfall is priced in gems. For example, a cost of 500 with 320 gold gives
			// a shortCost of 180, which GetGemCostForResource converts to gems.
			int shortCost = cost - FApp.PlayerData.GetResourceAmount(FApp.ResourceManager.ResourceIDs.Gold);
			FResourceType gemType = FApp.ResourceManager.GetType(FApp.ResourceManager.ResourceIDs.Gems);
			int gemCost = FApp.ResourceManager.GetGemCostForResource(FApp.ResourceManager.ResourceIDs.Gold, shortCost);
			// The confirm action runs ConfirmJITFlow with the captured shortfall and gem price;
			// cancel does nothing further.
			FApp.HUD.OpenJITDialog(FLoc.Format("JITPurchaseFlow.Title", gemType.VisibleName), 
				FLoc.Format("JITPurchaseFlow.Body", shortCost, rShortType.VisibleName), 
				rShortType.Icon, shortCost.ToString(), gemCost.ToString(), gemType.Icon, 
				()=>{ ConfirmJITFlow(rShortType, shortCost, gemCost);}, FLoc.GetString("CancelButton"), null);
		}
		else
		{			
			BuildObject(0);
		}
		
		if (FApp.HUD.PageStoryPopup.On && FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name))
		{
			FApp.HUD.PageStoryPopup.AdvanceStory();	
		}
	}
	
	/// <summary>
	/// Marks the selected level as taking this buildable. BuildableLevel is set to -1 and
	/// AggregateBuildableType to the combined key. If the key is not found in the build manager,
	/// both are reset to 0 and empty and no callback runs. The store transitions out in either
	/// case.
	/// </summary>
	protected void BuildObject(int gemCost)
	{
		FLevelInfo level = FApp.PlayerData.GetLevelInfo(FApp.HUD.PageBuilderStore.mCurrentLevelName);			
		if (level == null) return;
		
		level.BuildableLevel = -1;
		level.AggregateBuildableType = mBuildable.ResourceType + mBuildable.BuildingType;
		
		FBuildable building = null;
		if (!FApp.BuildManager.GetBuildable(level.AggregateBuildableType, out building))
		{
			level.BuildableLevel = 0;
			level.AggregateBuildableType = string.Empty;				
		}
		else
		{
			// The gem amount goes to the store callback; it is 0 on a plain gold purchase.
			FApp.HUD.PageBuilderStore.DoCallback(gemCost);
		}
		
		FApp.HUD.PageBuilderStore.TransitionOut();			
	}
	
	/// <summary>
	/// Runs when the player confirms buying the missing gold with gems. All current gold is spent,
	/// the gem price is paid, and then the build runs with that gem price. For example, with 320
	/// gold held, all 320 is spent.
	/// </summary>
	protected void ConfirmJITFlow(FResourceType rType, int shortCost, int gemCost)
	{
		FLevelInfo level = FApp.PlayerData.GetLevelInfo(FApp.HUD.PageBuilderStore.mCurrentLevelName);			
		if (level == null) return;
			
		if (rType != null) 
		{
			int currentAmount = FApp.PlayerData.GetResourceAmount(rType);
			FApp.PlayerData.SpendResource(rType, currentAmount);
		}
		FApp.PlayerData.PayCost(FApp.ResourceManager.ResourceIDs.Gems, gemCost);
		BuildObject(gemCost);
	}
	
	/// <summary>
	/// Refreshes how the entry looks from the current player state, using the widgets Initialize
	/// created.
	/// </summary>
	public void UpdateButton()
	{						
		string failString = string.Empty;
		int cost = 0;

		// Colors are reset to white first, so a state that has since cleared does not stay
		// visible.
		mItemButton.Color = Color.white;
		mBuyButton.Color = Color.white;
		mCost.Color = Color.white;

		// The buy button is grayed when the item is capped or its requirements are not met.
		if (GetIsMaxCount(out failString) || !mBuildable.CheckRequirements(FApp.PlayerData.HumanPlayer, 0, out failString))
		{
			mBuyButton.Color = Color.gray;
		}
		
		// The cost is red when the player's gold cannot cover it.
		if (mBuildable.GetCost(0, out cost, true) && !FApp.PlayerData.CanPayCost(FApp.ResourceManager.ResourceIDs.Gold, cost))
		{
			mCost.Color = Color.red;
		}
		
		// The unlock card is used when none are built yet but at least one is allowed.
		if (mBuildable.Count == 0 && mBuildable.MaxCount >= 1)
		{
			mItemButton.SetSprite("VectorBox04Unlock.png");
		}
		else
		{
			mItemButton.SetSprite("VectorBox04.png");
		}
	}
	
	/// <summary>
	/// Returns true when the item is at its cap. failString then holds a message: either how to
	/// raise the cap, or that no more are allowed.
	/// </summary>
	protected bool GetIsMaxCount(out string failString)
	{
		failString = string.Empty;
		// A MaxCount of zero or less also counts as capped, even when Count is 0.
		if (mBuildable.Count >= mBuildable.MaxCount || mBuildable.MaxCount <= 0)
		{
			FBuildable line;
			// Without a "PlayerCastle" buildable, the item is reported as not capped and no
			// message is set.
			if (!FApp.BuildManager.GetBuildable("PlayerCastle", out line))
			{	
				return  false;
			}
			
			int nextCastleLevel = FApp.BuildManager.GetNextCastleLevelForMaxCountIncrease(mBuildable.ResourceType + mBuildable.BuildingType);
			// A negative level means no castle upgrade raises this item's cap.
			if (nextCastleLevel >= 0)
			{
				// The level is shown one higher, so a returned 2 appears as "3".
				failString = FLoc.Format("BuildableStoreItem.AtBuildingCap.UpgradeCastle", (nextCastleLevel + 1).ToString(), FLoc.GetString("BuildableStoreItem." + mBuildable.DisplayName +".Title")); 
			}
			else
			{
				failString = FLoc.Format("BuildableStoreItem.AtBuildingCap.NoMoreAllowed", FLoc.GetString("BuildableStoreItem."+ mBuildable.DisplayName +".Title"));
			}
			
			return true;
		}
		return false;
	}	
}
