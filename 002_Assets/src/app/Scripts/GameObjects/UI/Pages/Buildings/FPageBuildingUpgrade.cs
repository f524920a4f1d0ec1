/*
 * Builds and runs a modal dialog that offers a building upgrade, showing the cost, the target
 * level, a portrait, a horizontal list of unlocked items and the build time. Layout creates each
 * node once and attaches it, so it can run again without duplicating nodes. Setup then fills those
 * nodes from the player's level data and stores the buy and cancel callbacks. While the story
 * popup is on, a button press, a tap outside and the bounce hint all defer to the current story
 * event. Once the story advances, the bounce stops, and it unsubscribes when the story sends null.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
public class FPageBuildingUpgrade : FUIPage
{
	/// <summary>
	/// Size of the dialog box, which is centred on the page; the dummy collider and the background
	/// use the same size.
	/// </summary>
	public static Vector2 cDialogSize = new Vector2(800, 450);
	
	protected static float mScrollListHeight = 320;
	
	public static float cExtraHeight = 50;
	
	protected static float cButtonWidth = 200;
	protected static float cButtonYOffset = 7;
	/// <summary>
	/// The buy button is placed 34 units in from the left and the cancel button 34 units in from
	/// the right, so the two mirror each other.
	/// </summary>
	protected static float cDoubleButtonXOffset = 40 - 6;
	protected Vector2 mItemScrollListSize = new Vector2(500, 200);
	protected Vector2 mItemSize = new Vector2(157.5f, 167.5f);
	
	/// <summary>
	/// Seconds between bounces of the node that the current story event points at.
	/// </summary>
	protected static float cTimeBetweenBounces = 2;
	
	// Core nodes
	protected FNode mDialog;
	protected FSlicedSprite mDialogBackground;
	protected FLabel mTitle;
	// Main nodes
	protected FUIVisualText mPortrait;
	protected FUIIconAndTextButton mBuyButton;
	protected FUIButton mCancelButton;
	// Unlocks
	protected FLabel mUnlockText;
	protected FUIScrollList mItemScrollList;
	protected FSlicedSprite mScrollListBackground;
	protected FLabel mUpgradeTime;
	// Collider
	protected FUICollider mUpgradeCollider;
	protected FUICollider mDummyCollider;
	
	// Story bits
	protected float mBounceTimer;
	protected FNode mBounceNode;
	
	public FPageBuildingUpgrade(string name) : base(name)
	{
		TransitionDialogInEaseType = GoEaseType.ExpoOut;
		TransitionDialogOutEaseType = GoEaseType.SineIn;
		TransitionDialogInTime = 0.5f;
		TransitionDialogOutTime = 0.35f;
		TransitionFadeInTime = 0.25f;
		TransitionFadeOutTime = 0.2f;
		
		DarkenLowerPages = true;
	}
	
	protected event Action mBuyButtonAction;
	protected event Action mCancelButtonAction;
	
	public override void Initialize()
	{
		base.Initialize();
		DarkenLowerPages = true;
		
		TransitionStyle = TransitionStyles.Bottom;
		
		Layout(LayoutStyles.WithinParent);
	}
	
	public override void Layout(LayoutStyles style)
	{
		base.Layout(style);
		
		if (mUpgradeCollider == null)
		{
			mUpgradeCollider = new FUICollider("BuildingUpgrade");
		}
		// Using the larger screen side makes a square that covers the screen in either
		// orientation; for example, 1920x1080 gives a 1920 square.
		float squareSize = Mathf.Max(Futile.Screen.Width, Futile.Screen.Height);
		mUpgradeCollider.SetSize( (int)Mathf.FloorToInt(squareSize),
			(int)Mathf.FloorToInt(squareSize));
		mUpgradeCollider.AddSimpleConstraintX(squareSize, null, Sides.Center, Sides.Center);
		mUpgradeCollider.AddSimpleConstraintY(squareSize, null, Sides.Middle, Sides.Middle);
		// Removing the handler before adding it keeps one subscription when Layout runs again.
		// HandleColliderRelease also removes it, and the next Layout restores it.
		mUpgradeCollider.SignalRelease -= HandleColliderRelease;
		mUpgradeCollider.SignalRelease += HandleColliderRelease;
		AddChild(mUpgradeCollider);
		
		if(mDummyCollider == null)
		{
			mDummyCollider = new FUICollider("DummyCollider");
		}
		// This collider is sized and centred like the dialog and is added after the full-screen
		// collider.
		mDummyCollider.AddSimpleConstraintX(cDialogSize.x, null, Sides.Center, Sides.Center);
		mDummyCollider.AddSimpleConstraintY(cDialogSize.y, null, Sides.Middle, Sides.Middle);
		AddChild(mDummyCollider);
		
		if (mDialog == null)
		{
			mDialog = new FNode("UpgradeDialog");
		}
		mDialog.AddSimpleConstraintX(cDialogSize.x, null, Sides.Center, Sides.Center);
		mDialog.AddSimpleConstraintY(cDialogSize.y, null, Sides.Middle, Sides.Middle);
		AddChild(mDialog);
		
		if (mDialogBackground == null)
		{
			mDialogBackground = new FSlicedSprite("VectorBox06.png");
		}
		mDialogBackground.AddSimpleConstraintX(cDialogSize.x, null, Sides.Center, Sides.Center);
		mDialogBackground.AddSimpleConstraintY(cDialogSize.y, null, Sides.Middle, Sides.Middle);
		mDialog.AddChild(mDialogBackground);
		
		if (mTitle == null)
		{
			mTitle = new FLabel("title", FHUD.DefaultTitleFontStyle, "Upgrade to Level X", 48);
		}
		mTitle.AddSimpleConstraintX(cDialogSize.x*0.9f, null, Sides.Center, Sides.Center);
		mTitle.AddSimpleConstraintY(65, null, Sides.Top, Sides.Top, -20);
		mDialog.AddChild(mTitle);
		
		if (mUnlockText == null)
		{
			mUnlockText = new FLabel("unlock", FHUD.DefaultFontStyle, FLoc.GetString("TerritoryUpgrade.UnlocksTitle"), 26);
			mUnlockText.Justify(Sides.Left, Sides.Middle);
		}
		mUnlockText.AddSimpleConstraintX(mItemScrollListSize.x + 20, null, Sides.Right, Sides.Right, -30);
		mUnlockText.AddSimpleConstraintY(35, mTitle, Sides.Bottom, Sides.Top, -10);
		mDialog.AddChild(mUnlockText);
		
		if (mScrollListBackground == null)
		{
			mScrollListBackground = new FSlicedSprite("BGTrans.png");
		}
		mScrollListBackground.AddSimpleConstraintX(mItemScrollListSize.x + 20, mUnlockText, Sides.Center, Sides.Center);
		mScrollListBackground.AddSimpleConstraintY(mItemScrollListSize.y, mUnlockText, Sides.Bottom, Sides.Top, -10);
		mDialog.AddChild(mScrollListBackground);
		
		if(mItemScrollList == null)
		{
			mItemScrollList = new FUIScrollList("UpgradeLIst");
			mItemScrollList.Initialize(mItemScrollListSize,mItemSize);
			mItemScrollList.CanScrollX = true;
			mItemScrollList.CanScrollY = false;
		}
		mItemScrollList.AddSimpleConstraintX(mItemScrollListSize.x, null, Sides.Center, Sides.Center);
		mItemScrollList.AddSimpleConstraintY(mItemScrollListSize.y, null, Sides.Middle, Sides.Middle);
		mScrollListBackground.AddChild(mItemScrollList);
		
		// This lays out the list while it is still empty; Setup lays it out again after adding
		// items.
		mItemScrollList.LayoutHorizontal(mItemScrollListSize, mItemSize);
		
		mItemScrollList.DeselectDistance = 256;
		mItemScrollList.ClipToExtents = true;
		
		if(mPortrait == null)
		{
			mPortrait = new FUIVisualText("item");
		}
		// Placeholder text; Setup replaces it with the building's display name.
		mPortrait.SetText("Whatever", FHUD.DefaultFontStyle, 24);
		mPortrait.JustifyText(192, 35, Sides.Center, Sides.Center, 0, Sides.Bottom, Sides.Top, 0);
		mPortrait.AddSimpleConstraintX(192, mScrollListBackground, Sides.Left, Sides.Right, -25);
		mPortrait.AddSimpleConstraintY(192, mScrollListBackground, Sides.Middle, Sides.Middle);
		mDialog.AddChild(mPortrait);
		
		if(mUpgradeTime == null)
		{
			mUpgradeTime = new FLabel("UpgradeTime",
				FHUD.DefaultFontStyle, "UpdateTime: XD", 24);
			mUpgradeTime.Justify(Sides.Left, Sides.Middle);
		}
		mUpgradeTime.AddSimpleConstraintX(mItemScrollListSize.x,mScrollListBackground,Sides.Left, Sides.Left);
		mUpgradeTime.AddSimpleConstraintY(35,mScrollListBackground, Sides.Bottom, Sides.Top, -10);
		mDialog.AddChild(mUpgradeTime);
		
		// Buttons
		if (mBuyButton == null)
		{
			mBuyButton = new FUIIconAndTextButton("buy");
			mBuyButton.HandleRelease -= HandleBuyButtonRelease;
			mBuyButton.HandleRelease += HandleBuyButtonRelease;
			mBuyButton.SetBackground("OuterButtonGreen.png");
		}
		// Anchors the button's centre to the bottom-left of the dialog, offset by
		// cDoubleButtonXOffset, with its vertical middle 7 units above the bottom edge.
		mBuyButton.AddSimpleConstraintX(cButtonWidth, null, Sides.Center, Sides.Left, cDoubleButtonXOffset);
		mBuyButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, null, Sides.Bottom, Sides.Middle, cButtonYOffset);
		// Placeholder cost; Setup writes the real cost into ButtonText.
		mBuyButton.AddIconAndLabel(FApp.ResourceManager.GetResourceIcon("Gold"), "100",
			64, FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, -20f, 14);
		mBuyButton.JustifyLabel(Sides.Center, Sides.Middle);
		mBuyButton.ButtonLabel.AddConstraint(Sides.Left, null, Sides.Left, 15);
		mDialog.AddChild(mBuyButton);
		
		if (mCancelButton == null)
		{
			mCancelButton = new FUIButton("cancel");
			mCancelButton.HandleRelease -= HandleCancelButtonRelease;
			mCancelButton.HandleRelease += HandleCancelButtonRelease;
			mCancelButton.SetBackground("OuterButtonRed.png");
			mCancelButton.SetText("Cancel", FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, 14);
		}
		mCancelButton.AddSimpleConstraintX(cButtonWidth, null, Sides.Center, Sides.Right, -cDoubleButtonXOffset);
		mCancelButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, null, Sides.Bottom, Sides.Middle, cButtonYOffset);
		mDialog.AddChild(mCancelButton);
		
		ResizeChildren();
		
		Refresh();
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		Refresh();
		// When the story popup is on and its current event names a button, that node is searched
		// for recursively. If it is found, the bounce timer starts at 2 seconds, so the first
		// bounce comes 2 seconds after the page appears.
		TransitionIn(mDialog);
		
		if(FApp.HUD.PageStoryPopup.On)
		{
			// Do some story-related work here.
			FStoryEvent storyEvent = FApp.HUD.PageStoryPopup.GetCurrentStory();
			if(storyEvent != null)
			{
				// Unsubscribing first stops the handler from being added twice when the page is
				// shown again.
				FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleStoryAdvanced;
				FApp.HUD.PageStoryPopup.StoryAdvanced += HandleStoryAdvanced;
				mBounceNode = FindChildWithName(storyEvent.ButtonName, true);
				if(mBounceNode != null)
				{
					mBounceTimer = cTimeBetweenBounces;
				}
			}
		}
	}
	
	protected override void OnCompleteTransitionIn(AbstractGoTween tween)
	{
		base.OnCompleteTransitionIn(tween);
		// After the slide-in, the story popup is raised above this page and undarkened, so it is
		// neither hidden behind nor dimmed with the lower pages.
		if(FApp.HUD.PageStoryPopup.On)
		{
			// Put the story on top.
			FApp.HUD.PageStoryPopup.MoveToTop();
			// Undarken it.
			FApp.HUD.PageStoryPopup.UnDarken(false);
		}
	}
	
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
	}
	
	public override void Refresh()
	{
		base.Refresh();
	}
	
	public override bool TransitionOut()
	{
		// Stops listening to the story before the dialog leaves, so HandleStoryAdvanced no longer
		// touches this page.
		FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleStoryAdvanced;
		
		FApp.SoundManager.PlaySoundSet("UI_VO_Slide_Out");
		TransitionOut(mDialog);
		return base.TransitionOut();
	}
	
	public override bool HandleAndroidBackButton()
	{
		TransitionOut();
		return true;
	}

	protected void HandleBuyButtonRelease(FUIButton button, FTouch touch)
	{
		// During a story, a press counts only if the story expects this button and can advance.
		// Any other press is ignored completely: no sound, no callback and no close.
		if(FApp.HUD.PageStoryPopup.On)
		{
			if(FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name)
				&& FApp.HUD.PageStoryPopup.CanAdvanceStory())
			{
				FApp.HUD.PageStoryPopup.AdvanceStory();
			}
			else
			{
				return;
			}
		}
		FApp.SoundManager.PlaySoundSet("UIButton");
		// The callback from Setup runs before the dialog slides out, and the slide-out happens
		// even when no callback was given.
		if(mBuyButtonAction != null)
		{
			mBuyButtonAction();
		}
		TransitionOut(mDialog);
	}

	protected void HandleCancelButtonRelease(FUIButton button, FTouch touch)
	{
		if(FApp.HUD.PageStoryPopup.On)
		{
			if(FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name)
				&& FApp.HUD.PageStoryPopup.CanAdvanceStory())
			{
				FApp.HUD.PageStoryPopup.AdvanceStory();
			}
			else
			{
				return;
			}
		}
		FApp.SoundManager.PlaySoundSet("UIButton");
		if(mCancelButtonAction != null)
		{
			mCancelButtonAction();
		}
		TransitionOut(mDialog);
	}
	
	protected void HandleColliderRelease(FUICollider collider, FTouch touch)
	{
		// A tap outside the dialog closes it, unless the current story event names a button the
		// player must press.
		if(FApp.HUD.PageStoryPopup.On)
		{
			FStoryEvent se = FApp.HUD.PageStoryPopup.GetCurrentStory();
			if(se != null && FUtil.Valid(se.ButtonName))
			{
				return;
			}
		}
		TransitionOut();
		// Removes itself after closing; the next Layout subscribes it again.
		mUpgradeCollider.SignalRelease -= HandleColliderRelease;
	}
	
	public void Setup(string levelName, Action buyAction, Action cancelAction)
	{
		// Assigning null first drops callbacks left by an earlier Setup call, so each event holds
		// at most the one action passed in.
		mBuyButtonAction = null;
		if (buyAction != null)
		{
			mBuyButtonAction -= buyAction;
			mBuyButtonAction += buyAction;
		}
		mCancelButtonAction = null;
		if (cancelAction != null)
		{
			mCancelButtonAction -= cancelAction;
			mCancelButtonAction += cancelAction;
		}
		
		// The callbacks are already stored at this point. Each early return below leaves the
		// remaining fields with their earlier values.
		FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(levelName);
		
		if(levelInfo == null)
		{
			return;
		}
		FBuildable buildable;
		if( !FApp.BuildManager.GetBuildable(levelInfo.AggregateBuildableType, out buildable) )
		{
			return;
		}
		
		string portrait = string.Empty;
		if( !buildable.GetPortrait(levelInfo.BuildableLevel, out portrait) )
		{
			return;
		}
		int cost;
		//we are buying upgrade, so w are in mBuildableLevel --> mBuildableLevel+1 range.
		if( !buildable.GetCost(levelInfo.BuildableLevel+1, out cost, true) )
		{
			return;
		}
		mBuyButton.ButtonText = cost.ToString();
		
		mTitle.Text = FLoc.Format("TerritoryUpgrade.Initial.Title", levelInfo.BuildableLevel+2);
		mPortrait.SetVisualAsSprite(portrait);
		mPortrait.SetVisualSize(192,192);
		mPortrait.SetText(FLoc.GetString(buildable.DisplayName), FHUD.DefaultFontStyle, 24);
		mPortrait.JustifyText(192, 35, Sides.Center, Sides.Center, 0, Sides.Bottom, Sides.Top, -10);
		
		
		//itemscroll here
		List<FLevelUpDialogueEntry> levelUpDialogueEntries =
			buildable.GetLevelUpDialogueEntries(levelInfo.BuildableLevel+1);
		//filter for only items. :) Let stat/header be read in the portrait.
		List<FLevelUpDialogueEntry> entriesToDraw = null;
		if (levelUpDialogueEntries != null)
		{
			entriesToDraw = levelUpDialogueEntries.FindAll(x => x.IsStat == false);
		}
		// Clearing the list first means a building without item entries shows an empty list
		// instead of the previous building's items.
		mItemScrollList.RemoveItems(true);
		if (entriesToDraw != null && entriesToDraw.Count > 0)
		{
			for (int i = 0; i < entriesToDraw.Count; i++)
			{
				FLevelUpItemSlot itemSlot = new FLevelUpItemSlot();
				string displayName = string.Empty;
				// Recipe entries display their text as it is; other entries are looked up through
				// FLoc.
				if(entriesToDraw[i].IsRecipe)
				{
					displayName = entriesToDraw[i].Text;
				}
				else
				{
					displayName = FLoc.GetString(entriesToDraw[i].Text);
				}
				itemSlot.Init(entriesToDraw[i].Icon, displayName, entriesToDraw[i].IsRecipe, mItemSize);
				mItemScrollList.AddItem(itemSlot);
			}
			mItemScrollList.LayoutHorizontal(mItemScrollListSize, mItemSize);
			
			// After layout, the list is scrolled to its maximum X position.
			mItemScrollList.SetScrollPosition(new Vector2(mItemScrollList.MaxScrollX, mItemScrollList.MinScrollY));
		}
		
		float mTowerBuildTime;
		// If the build time is missing, the label keeps its previous text.
		if(buildable.GetBuildTime(levelInfo.BuildableLevel+1, out mTowerBuildTime) == false)
		{
			return;
		}
		mUpgradeTime.Text = FLoc.Format("TerritoryUpgrade.BuildTime", FUtil.FormatTime(mTowerBuildTime));
	}
	
	public void HandleStoryAdvanced(FStoryEvent storyEvent)
	{
		// A null event ends the subscription. Any advance, null or not, stops the bounce.
		if(storyEvent == null)
		{
			FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleStoryAdvanced;
		}
		mBounceNode = null;
	}
	
	protected override void HandleUpdate ()
	{
		base.HandleUpdate ();
		
		// Counts down by frame time and bounces every 2 seconds while a target node is set.
		if(mBounceNode != null )
		{
			mBounceTimer -= Time.deltaTime;
			if(mBounceTimer <= 0)
			{
				mBounceNode.Bounce();
				mBounceTimer = cTimeBetweenBounces;
			}
		}
	}
}
