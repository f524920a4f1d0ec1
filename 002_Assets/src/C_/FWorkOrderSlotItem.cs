/*
 * A scroll-list row that offers one work order: a border, name, icon, description and a buy button
 * showing the gold cost, red when the player cannot pay. Initialize with a work order stores it
 * and the callback, then builds the row; pressing buy hands the work order's name to the callback.
 */
using UnityEngine;
using System;
using Valleza.Analytics.Events;

public class FWorkOrderSlotItem : FUIScrollListItem
{
	public FWorkOrderSlotItem():base()
	{
	}

	/// <summary>
	/// Returns until a work order has been stored. Children are made once, taking their text and
	/// icon from the work order current at that time; later calls re-add constraints, and only the
	/// cost color is recomputed.
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();
		
		if (mWorkOrder == null)
		{
			return;
		}
		
		if (mSlotItemBorder == null)
		{
			mSlotItemBorder = new FSlicedSprite("SlotItemBorder", "BGTrans.png");
		}
		
		// Constraints to all four sides make the border fill the row.
		mSlotItemBorder.AddConstraint(FNode.Sides.Left, null, FNode.Sides.Left, 0, FNode.ScaleControls.Center);
		mSlotItemBorder.AddConstraint(FNode.Sides.Right, null, FNode.Sides.Right, 0, FNode.ScaleControls.Center);
		mSlotItemBorder.AddConstraint(FNode.Sides.Top, null, FNode.Sides.Top, 0, FNode.ScaleControls.Center);
		mSlotItemBorder.AddConstraint(FNode.Sides.Bottom, null, FNode.Sides.Bottom, 0, FNode.ScaleControls.Center);
		
		AddChild(mSlotItemBorder);
		
		if (mName == null)
		{
			mName = new FLabel("Name", FHUD.DefaultFontStyle, mWorkOrder.DisplayName, 24);
		}
		mName.AddConstraint(FNode.Sides.Left, null, FNode.Sides.Left, 0, FNode.ScaleControls.Center);
		mName.AddConstraint(FNode.Sides.Right, null, FNode.Sides.Right, 0, FNode.ScaleControls.Center);
		mName.AddSimpleConstraintY(35, null, FNode.Sides.Top, FNode.Sides.Top, -10, FNode.ScaleControls.Center);
		
		AddChild(mName);
		
		if (mWorkOrderIcon == null)
		{
			mWorkOrderIcon = new FSprite("WorkOrder", mWorkOrder.Icon);
		}
		
		mWorkOrderIcon.AddSimpleConstraintX(125, null, FNode.Sides.Left, FNode.Sides.Left, 10, FNode.ScaleControls.Center);
		mWorkOrderIcon.AddSimpleConstraintY(125, mName, FNode.Sides.Bottom, FNode.Sides.Top, -5, FNode.ScaleControls.Center);
		
		AddChild(mWorkOrderIcon);
		
		if (mDescription == null)
		{
			mDescription = new FLabel("Description", FHUD.DefaultFontStyle, mWorkOrder.Description, 24);
		}
		
		mDescription.AddSimpleConstraintX(425, mWorkOrderIcon, FNode.Sides.Right, FNode.Sides.Left, 15, FNode.ScaleControls.Center);
		mDescription.AddSimpleConstraintY(125, mWorkOrderIcon, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Center);
		
		AddChild(mDescription);
		
		if (mBuyButton == null)
		{
			// The button name includes the work order name, which the story popup compares against
			// its expected input.
			mBuyButton = new FUIButton("Buy" + mWorkOrder.Name);
			mBuyButton.SetBackground("InnerButtonGreen.png");
			mBuyButton.HandleRelease -= HandleItemButton;
			mBuyButton.HandleRelease += HandleItemButton;
		}
		
		mBuyButton.AddSimpleConstraintX(200, null, FNode.Sides.Right, FNode.Sides.Right, -10, FNode.ScaleControls.Center);
		mBuyButton.AddSimpleConstraintY(80, mDescription, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Center);
		
		AddChild(mBuyButton);
		
		if (mCost == null)
		{
			mCost = new FLabel(FHUD.DefaultTitleFontStyle, mWorkOrder.Cost.ToString(), 36);
			mCost.Justify(FNode.Sides.Right, FNode.Sides.CenterY);
		}
		
		// The cost label and gold icon are children of the buy button, and the icon is positioned
		// relative to the cost text.
		mCost.AddSimpleConstraintX(75, null, FNode.Sides.CenterX, FNode.Sides.CenterX, -15, FNode.ScaleControls.Center);
		mCost.AddSimpleConstraintY(75, mBuyButton, FNode.Sides.CenterY, FNode.Sides.CenterY, -2, FNode.ScaleControls.Center);
		mBuyButton.AddChild(mCost);
		
		FResourceType lGoldResourceType = FApp.ResourceManager.GetType(FApp.ResourceManager.ResourceIDs.Gold);
		if (mCostIcon == null)
		{
			string lCostIconName = lGoldResourceType.Icon;
			mCostIcon = new FSprite("CostIcon", lCostIconName);
		}
		
		mCostIcon.AddSimpleConstraintX(96, mCost, FNode.Sides.Left, FNode.Sides.Right, -3, FNode.ScaleControls.Center);
		mCostIcon.AddSimpleConstraintY(96, mCost, FNode.Sides.CenterY, FNode.Sides.CenterY, 3, FNode.ScaleControls.Center);
		mBuyButton.AddChild(mCostIcon);
		
		// Checked each time Initialize runs, so rebuilding the row refreshes the color after the
		// player's gold changes.
		if (!FApp.PlayerData.CanPayCost(lGoldResourceType.ID, mWorkOrder.Cost))
		{
			mCost.Color = Color.red;
		}
		else
		{
			mCost.Color = Color.white;
		}
	}
	
	public void Initialize(FBuildingWorkOrder workOrder, Action<string> callback)
	{
		// A null work order is ignored, keeping any earlier work order and callback.
		if (workOrder == null)
		{
			return;
		}
		
		mWorkOrder = workOrder;
		mCallback = callback;
		Initialize();
	}
	
	/// <summary>
	/// While the story popup is open, only the expected press while the story can advance gets
	/// through, and it advances the story first.
	/// </summary>
	protected void HandleItemButton(FUIButton button, FTouch touch)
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
		
		if (mCallback != null)
		{
			mCallback(mWorkOrder.Name);
		}
	}
	
	protected FLabel mName;
	protected FLabel mDescription;
	protected FSprite mWorkOrderIcon;
	protected FSprite mCostIcon;
	protected FLabel mCost;
	protected FUIButton mBuyButton;
	protected FSprite mBorder;
	protected FSlicedSprite mSlotItemBorder;
	protected Action<string> mCallback;
	protected FBuildingWorkOrder mWorkOrder;
}
