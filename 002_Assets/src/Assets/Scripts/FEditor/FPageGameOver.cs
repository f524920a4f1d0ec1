/*
 * Builds and runs the end-of-match screen: a full-screen page that darkens the pages below it,
 * shows a victory or defeat title and description, one or two reward panels and a continue button
 * that leads back to the meta map. Layout creates each node once and constrains it. When the page
 * reaches the stage, HandleAddedToStage sets the texts, FillOutWinItems rebuilds the reward panels
 * for the map type and result, and SetupPageAnim queues a timed intro. FillOutWinItems picks the
 * per-panel animations in mBG1Action and mBG2Action, and SetupPageAnim runs each one once its
 * panel has faded in. SetEarnedRewards must supply the loot before the page is staged, because
 * SetupItemRewards reads it.
 */
using System.Collections.Generic;
using UnityEngine;

public class FPageGameOver : FUIPage
{
	/// <summary>
	/// Only used for the width of the description label, which is 800 - 30 = 770.
	/// </summary>
	protected static Vector2 cBackgroundSize = new Vector2(800, 450);
	/// <summary>
	/// Default reward panel size; the height of 170 holds in every branch, while the width is often
	/// replaced by a value computed from the item count.
	/// </summary>
	protected static Vector2 cItemBGSize = new Vector2(700, 170);
	
	/// <summary>
	/// Viewport of both scroll lists, and also the width budget that reward slots are scaled down
	/// to fit.
	/// </summary>
	protected static Vector2 cItemSize = new Vector2(660, 170);
	protected static float cSpacing = 18f;
	/// <summary>
	/// One list slot is a card display plus 18 units of spacing on each axis. Panel widths and item
	/// scaling are computed from this.
	/// </summary>
	protected static Vector2 cSlotSize = new Vector2(FCardDisplay.cDisplaySize.x + FPageGameOver.cSpacing, FCardDisplay.cDisplaySize.y + FPageGameOver.cSpacing);
	protected static Vector2 cTitleItemSize = new Vector2(198, 128);
	
	protected FUICollider mCollider;
	protected FNode mDialog;
	protected FSlicedSprite mBackground;
	protected FNode mTitleNode;
	protected FLabel mTitleText;
	
	protected FSlicedSprite mRewardsBG1;
	protected FUIScrollList mMedals;
	protected FLabel mDescriptionText;
	protected FSlicedSprite mRewardsBG2;
	protected FUIScrollList mItems;
	protected FLabel mNoResourcesText;
	protected FLabel mSpecialMessageText;
	
	/// <summary>
	/// Chosen by FillOutWinItems and invoked by SetupPageAnim after the matching panel fades in.
	/// Both are reset to null each time the panels are rebuilt, and the BG2 one stays null unless a
	/// second panel is used.
	/// </summary>
	protected System.Action mBG1Action;
	protected System.Action mBG2Action;
	
	/// <summary>
	/// Highlight and title effect nodes are created lazily on first use and destroyed and nulled on
	/// removal, so the next showing picks the prefab that matches the new result.
	/// </summary>
	protected FNode mItemsFX;
	protected FNode mMedalsFX;
	protected FNode mTitleFX;
	
	/// <summary>
	/// Recomputed on every Layout from the world's finish state; it stays false when there is no
	/// world.
	/// </summary>
	protected bool InWinState { get; set; }
	
	
	protected FUIButton mContinueButton;
	
	/// <summary>
	/// Loot from the last match, supplied by SetEarnedRewards and read when reward slots are built.
	/// </summary>
	protected FMatchLootCollection mMatchLoot;
	
	public FPageGameOver(string name) : base(name)
	{
	}

	/// <summary>
	/// The page lays itself out once here with WithinParent; later layout passes reuse the same
	/// nodes.
	/// </summary>
	public override void Initialize ()
	{
		base.Initialize();
		DarkenLowerPages = true;
		TransitionStyle = TransitionStyles.Fade;
		
		Layout(LayoutStyles.WithinParent);
		TransitionDialogInTime = 0.4f;
	}
	
	/// <summary>
	/// Each node is created only when its field is null, so repeated layouts reuse the same
	/// objects. The medal and item lists and the two message labels are sized here but not
	/// parented; FillOutWinItems decides where they go.
	/// </summary>
	public override void Layout (FNode.LayoutStyles style)
	{
		base.Layout(style);
		
		if (mCollider == null)
		{
			mCollider = new FUICollider("GameOverCollider");
		}
		
		mCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		mCollider.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.PercentageEither);
		mCollider.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.PercentageEither);
		AddChild(mCollider);
		
		if (mBackground == null)
		{
			mBackground = new FSlicedSprite("GameOverBackground", "BGTrans.png");
		}
		
		mBackground.AddSimpleConstraintX(Futile.Screen.Width + 100, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.PercentageEither);
		mBackground.AddSimpleConstraintY(Futile.Screen.Height + 100, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.PercentageEither);
		AddChild(mBackground);
		
		InWinState = false;

		if (FApp.World != null)
		{
			if (FApp.World.GameFinishState == FWorld.OverStates.Win)
			{
				InWinState = true;
			}
		}
		
		if (mDialog == null)
		{
			mDialog = new FNode("GameOverDialog");
		}
		
		mDialog.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.PercentageEither);
		mDialog.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.PercentageEither);
		AddChild(mDialog);
		
		// The title hangs from the letterbox top bar with no offset when that bar is on stage;
		// otherwise it is placed against the page with a 75-unit downward offset.
		FNode constraint = null;
		float topOffset = -75f;
		if (mLetterboxTopBar != null && mLetterboxTopBar.OnStage)
		{
			constraint = mLetterboxTopBar;
			topOffset = 0f;
		}
		
		if (mTitleNode == null)
		{
			mTitleNode = new FNode("TitleNode");
		}

		mTitleNode.AddSimpleConstraintX(580, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.PercentageEither);
		// Title sits against the chosen anchor; the description, the first panel and the second
		// panel are then chained below it, each constrained to the bottom of the previous node.
		mTitleNode.AddSimpleConstraintY(70, constraint, Sides.Top, Sides.Middle, topOffset, ScaleControls.PercentageEither);
		mDialog.AddChild(mTitleNode);

		if (mTitleText == null)
		{
			mTitleText = new FLabel(FHUD.DefaultTitleFontStyle, "Game Over", 48);
		}
		
		mTitleText.AddSimpleConstraintX(580, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.PercentageEither);
		mTitleText.AddSimpleConstraintY(70, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.PercentageEither);
		mTitleNode.AddChild(mTitleText);
		
		if (mDescriptionText == null)
		{
			mDescriptionText = new FLabel(FHUD.DefaultFontStyle, "Game Over", 24);
		}
		mDescriptionText.AddSimpleConstraintX(cBackgroundSize.x - 30, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.PercentageEither);
		mDescriptionText.AddSimpleConstraintY(100, mTitleNode, Sides.Bottom, Sides.Top, -20, ScaleControls.PercentageEither);
		mDialog.AddChild(mDescriptionText);
		
		if (mRewardsBG1 == null)
		{
			mRewardsBG1 = new FSlicedSprite("RewardsBackground1", "BGTrans.png");
		}
		mRewardsBG1.AddSimpleConstraintX(cItemBGSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.PercentageEither);
		mRewardsBG1.AddSimpleConstraintY(cItemBGSize.y, mDescriptionText, Sides.Bottom, Sides.Top, -5, ScaleControls.PercentageEither);
		mDialog.AddChild(mRewardsBG1);
		
		if (mRewardsBG2 == null)
		{
			mRewardsBG2 = new FSlicedSprite("RewardsBackground2", "BGTrans.png");
		}
		mRewardsBG2.AddSimpleConstraintX(cItemBGSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.PercentageEither);
		mRewardsBG2.AddSimpleConstraintY(cItemBGSize.y, mRewardsBG1, Sides.Bottom, Sides.Top, -10, ScaleControls.PercentageEither);
		mDialog.AddChild(mRewardsBG2);
		
		if (mMedals == null)
		{
			mMedals = new FUIScrollList("CardList");
			mMedals.Initialize(cItemSize, FCardDisplay.cDisplaySize);
		}
		
		mMedals.AddSimpleConstraintX(cItemSize.x, null, Sides.Center, Sides.Center, 0, ScaleControls.PercentageEither);
		mMedals.AddSimpleConstraintY(cItemSize.y, null, Sides.Middle, Sides.Middle, 0, ScaleControls.PercentageEither);
		// Both lists scroll only horizontally, so rewards form a single row.
		mMedals.CanScrollX = true;
		mMedals.CanScrollY = false;
		
		mMedals.LayoutHorizontal(new Vector2(cItemSize.x, cItemSize.y), new Vector2(cSlotSize.x, cSlotSize.y));
		
		if (mItems == null)
		{
			mItems = new FUIScrollList("CardList");
			mItems.Initialize(cItemSize, FCardDisplay.cDisplaySize);
		}

		mItems.AddSimpleConstraintX(cItemSize.x, null, Sides.Center, Sides.Center, 0, ScaleControls.PercentageEither);
		mItems.AddSimpleConstraintY(cItemSize.y, null, Sides.Middle, Sides.Middle, 0, ScaleControls.PercentageEither);
		mItems.CanScrollX = true;
		mItems.CanScrollY = false;
		
		mItems.LayoutHorizontal(new Vector2(cItemSize.x, cItemSize.y), new Vector2(cSlotSize.x, cSlotSize.y));
		
		if (mNoResourcesText == null)
		{
			mNoResourcesText = new FLabel(FHUD.DefaultTitleFontStyle, string.Empty, 34);
		}
		
		mNoResourcesText.AddSimpleConstraintX(500, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.PercentageEither);
		mNoResourcesText.AddSimpleConstraintY(50, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.PercentageEither);
		
		if (mSpecialMessageText == null)
		{
			mSpecialMessageText = new FLabel(FHUD.DefaultTitleFontStyle, string.Empty, 34);
		}
		
		mSpecialMessageText.AddSimpleConstraintX(500, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.PercentageEither);
		mSpecialMessageText.AddSimpleConstraintY(50, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.PercentageEither);

		if (mContinueButton == null)
		{
			mContinueButton = new FUIButton("GameOverContinue");
			mContinueButton.SetBackground(FHUD.DefaultButtonBGImage);
			mContinueButton.SetText(FLoc.GetString("GameOverContinue", false), FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, 14f);
			// Removing before adding keeps exactly one subscription even if this block runs more
			// than once.
			mContinueButton.HandleRelease -= HandleContinueButton;
			mContinueButton.HandleRelease += HandleContinueButton;
		}
		
		mContinueButton.AddSimpleConstraintX(350, null, Sides.Center, Sides.Center, 0, ScaleControls.PercentageEither);
		// Button is pinned 50 units up from the bottom of the dialog, independent of the reward
		// panels.
		mContinueButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, null, Sides.Bottom, Sides.Bottom, 50, ScaleControls.PercentageEither);
		mDialog.AddChild(mContinueButton);
		
		// Applies all the constraints set above.
		ResizeChildren();
	}
	
	/// <summary>
	/// Order matters: panels must be filled before SetupPageAnim, because the animation checks
	/// which panels are on stage and runs the actions FillOutWinItems chose.
	/// </summary>
	public override void HandleAddedToStage ()
	{
		base.HandleAddedToStage();
		
		TransitionIn(mDialog);
		
		if (mDescriptionText != null)
		{
			// A generic localized victory or defeat description is the default; a non-empty
			// level-specific text replaces it below.
			if (InWinState)
				mDescriptionText.Text = FLoc.GetString("GameOver.Description.Victory", false);
			else
				mDescriptionText.Text = FLoc.GetString("GameOver.Description.Defeat", false);
			
			// Without a world the title keeps its initial "Game Over" text.
			if (FApp.World != null)
			{
				FCampaignLevel level = FApp.CampaignManager.GetLevel(FApp.World.Name);
			
				if (InWinState)
				{
					mTitleText.Text = FLoc.GetString("GameOver.Victory", false);
					
					if (level != null)
					{
						string victoryText = level.VictoryText(FApp.World.MapType);
						if (!string.IsNullOrEmpty(victoryText))
						{
							mDescriptionText.Text = victoryText;
						}
					}
				}
				else
				{
					mTitleText.Text = FLoc.GetString("GameOver.Defeat", false);
				
					if (level != null)
					{
						string defeatText = level.DefeatText(FApp.World.MapType);
						if (!string.IsNullOrEmpty(defeatText))
						{
							mDescriptionText.Text = defeatText;
						}
					}
				}
			}
		}
		
		FillOutWinItems();
		
		// Bars are prepared here and animated in later by the title sequence in SetupPageAnim.
		PrepareLetterboxBars(200f);
		
		SetupPageAnim();
	}
	
	/// <summary>
	/// Tears down what the staged page created, and leaves the world inactive and camera clearing
	/// enabled on the way out.
	/// </summary>
	public override void HandleRemovedFromStage ()
	{
		base.HandleRemovedFromStage ();
		
		if (mItems != null)
		{
			// Only item slots have their pop-in effects disabled here; medal slots are left as
			// they are.
			for (int i = 0; i < mItems.GetNumItems(); i++)
			{
				FWinItemSlot slot = mItems.GetItem(i) as FWinItemSlot;
				if (slot != null)
					slot.DisablePopInFX();
			}
		}
		
		// Effect nodes are cleaned up and nulled so that MedalsFX, ItemsFX and TitleFX build fresh
		// ones next time.
		FNode.Cleanup(mItemsFX);
		mItemsFX = null;

		FNode.Cleanup(mMedalsFX);
		mMedalsFX = null;

		FNode.Cleanup(mTitleFX);
		mTitleFX = null;
		
		FApp.SoundManager.FadeOutAmbientBed(0.2f);
		if (FApp.World != null && FApp.World.gameObject != null)
		{
			FApp.World.gameObject.SetActive(false);
		}

		Futile.EnableCameraClearing(true);
		
		AnimateLetterboxBars(false);
	}
	
	protected void HandleContinueButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		ContinueToMetaMap();
	}
	
	/// <summary>
	/// Loading page goes on top and the meta map is pushed beneath it. The map focuses on the
	/// stored boat level when that is valid, and otherwise on the level of the world just played.
	/// </summary>
	protected void ContinueToMetaMap()
	{
		FApp.HUD.StopRain();
		
		FApp.HUD.PushPage(FApp.HUD.PageLoading);
		
		FApp.HUD.PushPageUnder(FApp.HUD.PageMetaMap, FApp.HUD.PageLoading);
		
		if (FUtil.Valid(FApp.PlayerData.BoatFVPLevel))
		{
			FApp.HUD.PageMetaMap.FocusOnLevel(FApp.CampaignManager.GetLevel(FApp.PlayerData.BoatFVPLevel), false, false, 0.45f, true);
		}
		else if (FApp.World != null)
		{
			FApp.HUD.PageMetaMap.FocusOnLevel(FApp.CampaignManager.GetLevel(FApp.World.Name), false, false, 0.45f, true);
		}
		
		FApp.SoundManager.PlayMusic("MenuTheme", 1.0f, 0.25f);
	}
	
	/// <summary>
	/// Starts from a clean state each time: both lists are emptied, every reward node is detached
	/// and both actions are cleared. Nodes are then reattached per branch, so OnStage afterwards
	/// shows which panels are in use. Uses FApp.World without a null check, so a world must exist
	/// when this runs.
	/// </summary>
	protected void FillOutWinItems()
	{
		if (mMedals != null)
		{
			mMedals.RemoveItems();
		}
		
		if (mItems != null)
		{
			mItems.RemoveItems();
		}
		
		mRewardsBG1.RemoveFromContainer();
		mRewardsBG2.RemoveFromContainer();
		mMedals.RemoveFromContainer();
		mItems.RemoveFromContainer();
		mNoResourcesText.RemoveFromContainer();
		mSpecialMessageText.RemoveFromContainer();
		mBG1Action = null;
		mBG2Action = null;
		
		// FVP wins get a medals panel plus an items panel. FVP losses, Repel losses and every
		// other map type get a single items panel 10 units below the description.
		if (FApp.World.MapType == FWorld.MapSubtype.FVP)
		{
			if (InWinState)
			{
				mDialog.AddChild(mRewardsBG1);
				mDialog.AddChild(mRewardsBG2);
				mRewardsBG1.AddChild(mMedals);
				mRewardsBG2.AddChild(mItems);
				
				// Exactly three medals are added, so the panel is three slots wide plus 40 units
				// of padding.
				float width = 3 * cSlotSize.x + 40;
				
				mRewardsBG1.AddSimpleConstraintX(width, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.PercentageEither);
				mRewardsBG1.AddSimpleConstraintY(cItemBGSize.y, mDescriptionText, Sides.Bottom, Sides.Top, -5, ScaleControls.PercentageEither);
				
				mRewardsBG2.AddSimpleConstraintX(cItemBGSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.PercentageEither);
				mRewardsBG2.AddSimpleConstraintY(cItemBGSize.y, mRewardsBG1, Sides.Bottom, Sides.Top, -5, ScaleControls.PercentageEither);
				
				SetupMedals();
				// SetupItemRewards replaces the X constraint set just above with a width derived
				// from the item count.
				SetupItemRewards(mRewardsBG2);
				
				mBG1Action = AnimateWinMedals;
				mBG2Action = AnimateWinItems;
			}
			else
			{
				mDialog.AddChild(mRewardsBG1);
				mRewardsBG1.AddChild(mItems);
				
				mRewardsBG1.AddSimpleConstraintX(cItemBGSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.PercentageEither);
				mRewardsBG1.AddSimpleConstraintY(cItemBGSize.y, mDescriptionText, Sides.Bottom, Sides.Top, -10, ScaleControls.PercentageEither);
				
				SetupItemRewards(mRewardsBG1);
				
				mBG1Action = AnimateWinItems;
			}
		}
		else if (FApp.World.MapType == FWorld.MapSubtype.Repel)
		{
			if (InWinState)
			{
				mDialog.AddChild(mRewardsBG1);
				mDialog.AddChild(mRewardsBG2);
				mRewardsBG1.AddChild(mItems);
				mRewardsBG2.AddChild(mSpecialMessageText);
				
				mRewardsBG1.AddSimpleConstraintX(cItemBGSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.PercentageEither);
				mRewardsBG1.AddSimpleConstraintY(cItemBGSize.y, mDescriptionText, Sides.Bottom, Sides.Top, -5, ScaleControls.PercentageEither);
				
				mRewardsBG2.AddSimpleConstraintX(500, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.PercentageEither);
				mRewardsBG2.AddSimpleConstraintY(cItemBGSize.y, mRewardsBG1, Sides.Bottom, Sides.Top, -5, ScaleControls.PercentageEither);
				
				SetupItemRewards(mRewardsBG1);

				mBG1Action = AnimateWinItems;
				
				mSpecialMessageText.Text = FLoc.GetString("GameOver.ReclaimBattleground", false);
				
				mRewardsBG2.ResizeChildren();
			}
			else
			{
				mDialog.AddChild(mRewardsBG1);
				mRewardsBG1.AddChild(mItems);
				
				mRewardsBG1.AddSimpleConstraintX(cItemBGSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.PercentageEither);
				mRewardsBG1.AddSimpleConstraintY(cItemBGSize.y, mDescriptionText, Sides.Bottom, Sides.Top, -10, ScaleControls.PercentageEither);
				
				SetupItemRewards(mRewardsBG1);

				mBG1Action = AnimateWinItems;
			}
		}
		else
		{
			mDialog.AddChild(mRewardsBG1);
			mRewardsBG1.AddChild(mItems);
			
			mRewardsBG1.AddSimpleConstraintX(cItemBGSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.PercentageEither);
			mRewardsBG1.AddSimpleConstraintY(cItemBGSize.y, mDescriptionText, Sides.Bottom, Sides.Top, -10, ScaleControls.PercentageEither);
			
			SetupItemRewards(mRewardsBG1);
			
			mBG1Action = AnimateWinItems;
		}
	}
	
	/// <summary>
	/// Adds the three medal slots in first, second, third order from the world, lays them out in
	/// one row and scrolls to the start.
	/// </summary>
	protected void SetupMedals()
	{
		FWinMedalSlot item;
		
		item = new FWinMedalSlot();
		item.Init("FVP.FirstMedal", FApp.World.FirstMedal);
		mMedals.AddItem(item);

		item = new FWinMedalSlot();
		item.Init("FVP.SecondMedal", FApp.World.SecondMedal);
		mMedals.AddItem(item);
		
		item = new FWinMedalSlot();
		item.Init("FVP.ThirdMedal", FApp.World.ThirdMedal);
		mMedals.AddItem(item);

		mMedals.LayoutRows(cItemSize, new Vector2(cSlotSize.x, cSlotSize.y), 1, true);
		mMedals.SetScrollPosition(new Vector2(mMedals.MinScrollX, mMedals.MinScrollY));
	}
	
	/// <summary>
	/// Fills mItems from mMatchLoot in a fixed order: non-new cards with more than one level, then
	/// recipes with their counts, then resources with their counts, then non-new consumable cards.
	/// It then sizes bg to the row. Card slots receive the list itself; recipe and resource slots
	/// receive their key and amount.
	/// </summary>
	protected void SetupItemRewards(FSlicedSprite bg)
	{
		FWinItemSlot item;

		foreach (KeyValuePair<FCard, int> card in mMatchLoot.cards)
		{
			if (card.Key.IsNew() == false && card.Key.NumLevels > 1)
			{
				item = new FWinItemSlot();
				item.Init(card.Key, mItems, null, null, 0);
				mItems.AddItem(item);
			}
		}

		foreach (KeyValuePair<string, int> recipe in mMatchLoot.recipes)
		{
			item = new FWinItemSlot();
			item.Init(null, null, null, recipe.Key, recipe.Value);
			mItems.AddItem(item);
		}

		foreach (KeyValuePair<string, int> resource in mMatchLoot.resources)
		{
			item = new FWinItemSlot();
			item.Init(null, null, resource.Key, null, resource.Value);
			mItems.AddItem(item);
		}

		foreach (KeyValuePair<FCard, int> card in mMatchLoot.cards)
		{
			if (card.Key.Consumable == true && card.Key.IsNew() == false)
			{
				item = new FWinItemSlot();
				item.Init(card.Key, mItems, null, null, 0);
				mItems.AddItem(item);
			}
		}
		
		// Shrinks slots so the row never exceeds the 660-unit viewport. If a slot were 150 wide
		// and there were 5 items, 750 > 660, so scale = 660 / 750 = 0.88 and the panel is 5 * 150
		// * 0.88 + 40 = 700 wide. With 3 such items, 450 fits, scale stays 1 and the panel is 490
		// wide.
		float scale = 1.0f;
		int currItems = mItems.GetNumItems();
		if (cSlotSize.x * currItems > cItemSize.x)
		{
			scale = cItemSize.x / (cSlotSize.x * currItems);
		}
		
		if (currItems > 0)
		{
			float width = currItems * cSlotSize.x * scale + 40;
	
			bg.AddSimpleConstraintX(width, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.PercentageEither);
			bg.ResizeChildren();
		}
		else
		{
			mItems.RemoveFromContainer();
			
			bg.AddChild(mNoResourcesText);
			
			mNoResourcesText.Text = FLoc.GetString("GameOver.NoResources", false);
			
			bg.AddSimpleConstraintX(500, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.PercentageEither);
			bg.ResizeChildren();
		}
		
		// Layout runs even when the list is empty, at full scale.
		Vector2 slotSize = new Vector2(cSlotSize.x * scale, cSlotSize.y * scale);
		
		mItems.LayoutRows(cItemSize, slotSize, 1, true);
		mItems.SetScrollPosition(new Vector2(mItems.MinScrollX, mItems.MinScrollY));
	}
	
	/// <summary>
	/// Each medal starts transparent at 0.1 scale, 80 units above its laid-out y. Its sequence
	/// first snaps it to 40 units above, waits its turn, then tweens alpha, scale and y back over
	/// 0.2 s and triggers MedalsPopIn. Delays step by 0.3 s from 0.1, so three medals start at 0.1,
	/// 0.4 and 0.7 s, and MedalsFX fires at 1.0 s.
	/// </summary>
	protected void AnimateWinMedals()
	{
		float finalScale = 1.0f;
		
		int currItems = mMedals.GetNumItems();
		
		float tweenTime = 0.2f;
		float nodeDelay = 0.1f;

		for (int i = 0; i < currItems; i++)
		{
			FUIScrollListItem item = mMedals.GetItem(i);
			float itemY = item.y;

			item.Alpha = 0.0f;
			item.Scale = 0.1f;
			item.y = itemY + 80.0f;
			
			FNodeActionSpawn spawn = new FNodeActionSpawn(new FNodeActionTweenPropertyToFloat(tweenTime, "Alpha", 1.0f, GoEaseType.BackIn) ,
				new FNodeActionTweenPropertyToFloat(tweenTime, "Scale", finalScale, GoEaseType.BackIn),
				new FNodeActionTweenPropertyToFloat(tweenTime, "y", itemY, GoEaseType.BackIn),
				new FNodeActionCallMethod(
					delegate()
					{
						MedalsPopIn(item);
					}));

			FNodeActionSequence seq = new FNodeActionSequence(
				new FNodeActionCallMethod(
					delegate()
					{
						item.y = itemY + 40.0f;
					}, true),
				new FNodeActionDelay(nodeDelay),
				spawn);
			
			nodeDelay += 0.3f;
			
			item.AddAction(seq);
		}
		
		// nodeDelay has already moved one step past the last item here, so the highlight arrives
		// after the last item has started its pop-in.
		FNodeActionSequence seq2 = new FNodeActionSequence(new FNodeActionDelay(nodeDelay), new FNodeActionCallMethod(
				delegate
				{
					MedalsFX();
				}, true));
		
		mMedals.AddAction(seq2);
	}
	
	/// <summary>
	/// Plays the slide-in sound and lets medal slots show their pop-in effect for the current
	/// result.
	/// </summary>
	protected void MedalsPopIn(FUIScrollListItem item)
	{
		FApp.SoundManager.PlaySoundSet("UI_VO_Slide_In");

		FWinMedalSlot slot = item as FWinMedalSlot;
		if (slot != null)
			slot.EnablePopInFX(InWinState);
	}
	
	/// <summary>
	/// Highlight prefab depends on the result. It is created once per showing, parented to the
	/// medal list with a high sortZ and then moved to the bottom of its container.
	/// </summary>
	protected void MedalsFX()
	{
		if (mMedalsFX == null)
		{
			if (InWinState == true)
			{
				mMedalsFX = new FGameObjectNode("Prefabs/FX/FXEndGameGainsHighlight");
			}
			else
			{
				mMedalsFX = new FGameObjectNode("Prefabs/FX/FXEndGameGainsHighlightDefeat");
			}
		}
		
		mMedalsFX.sortZ = 1000f;
		
		mMedals.AddChild(mMedalsFX);
		
		mMedalsFX.MoveToBottom();
	}
	
	/// <summary>
	/// Same staggered pop-in as AnimateWinMedals, but items settle at the scale computed the same
	/// way as in SetupItemRewards, so they end at their laid-out size rather than 1.
	/// </summary>
	protected void AnimateWinItems()
	{
		float finalScale = 1.0f;
		
		int currItems = mItems.GetNumItems();
		if (cSlotSize.x * currItems > cItemSize.x)
		{
			finalScale = cItemSize.x / (cSlotSize.x * currItems);
		}
		
		float tweenTime = 0.2f;
		float nodeDelay = 0.1f;

		for (int i = 0; i < currItems; i++)
		{
			FUIScrollListItem item = mItems.GetItem(i);
			float itemY = item.y;
			
			item.Alpha = 0.0f;
			item.Scale = 0.1f;
			item.y = itemY + 80.0f;
			
			FNodeActionSpawn spawn = new FNodeActionSpawn(new FNodeActionTweenPropertyToFloat(tweenTime, "Alpha", 1.0f, GoEaseType.BackIn) ,
				new FNodeActionTweenPropertyToFloat(tweenTime, "Scale", finalScale, GoEaseType.BackIn),
				new FNodeActionTweenPropertyToFloat(tweenTime, "y", itemY, GoEaseType.BackIn),
				new FNodeActionCallMethod(
					delegate()
					{
						ItemPopIn(item);
					}));

			FNodeActionSequence seq = new FNodeActionSequence(
				new FNodeActionCallMethod(
					delegate()
					{
						item.y = itemY + 40.0f;
					}, true),
				new FNodeActionDelay(nodeDelay),
				spawn);
			
			nodeDelay += 0.3f;
			
			item.AddAction(seq);
		}

		FNodeActionSequence seq2 = new FNodeActionSequence(new FNodeActionDelay(nodeDelay), new FNodeActionCallMethod(
				delegate
				{
					ItemsFX();
				}, true));
		
		mItems.AddAction(seq2);
	}
	
	/// <summary>
	/// Plays the slide-in sound and enables pop-in effects only on item slots.
	/// </summary>
	protected void ItemPopIn(FUIScrollListItem item)
	{
		FApp.SoundManager.PlaySoundSet("UI_VO_Slide_In");

		FWinItemSlot slot = item as FWinItemSlot;
		if (slot != null)
			slot.EnablePopInFX(InWinState);
	}
	
	/// <summary>
	/// Same lazy highlight as MedalsFX, attached to the item list instead.
	/// </summary>
	protected void ItemsFX()
	{
		if (mItemsFX == null)
		{
			if (InWinState == true)
			{
				mItemsFX = new FGameObjectNode("Prefabs/FX/FXEndGameGainsHighlight");
			}
			else
			{
				mItemsFX = new FGameObjectNode("Prefabs/FX/FXEndGameGainsHighlightDefeat");
			}
		}
		
		mItemsFX.sortZ = 1000f;
		
		mItems.AddChild(mItemsFX);
		
		mItemsFX.MoveToBottom();
	}
	
	/// <summary>
	/// Goes straight to the meta map without the loading page, always focuses on the current
	/// world's level, and reports the button as handled.
	/// </summary>
	public override bool HandleAndroidBackButton()
	{
		FApp.HUD.StopRain();
		
		FApp.HUD.PushPage(FApp.HUD.PageMetaMap);

		if (FApp.World != null)
		{
			FApp.HUD.PageMetaMap.FocusOnLevel(FApp.CampaignManager.GetLevel(FApp.World.Name), false, false, 0.45f, true);
		}
		FApp.SoundManager.PlayMusic("MenuTheme", 1.0f, 0.25f);
		return true;
	}
	
    /// <summary>
    /// Must be called before the page is staged; the loot is read when item rewards are built.
    /// </summary>
    public void SetEarnedRewards(FMatchLootCollection matchLoot)
    {
		mMatchLoot = matchLoot;
    }
	
	/// <summary>
	/// Intro timeline with tweenTime = 0.3. The title grows to 1.5 scale and rises 100 units over
	/// 0.3 s while TitleFX starts, holds 1.5 s, brings the letterbox bars in, then returns over 0.3
	/// s, for 2.1 s in total. The button, the description and the first panel start at 2.1 s. The
	/// second panel waits a further 1.5 s, reaching 3.6 s, when the first panel is on stage.
	/// </summary>
	protected void SetupPageAnim()
	{
		// The button's current y is taken as its resting position, and it starts 100 units below
		// it at 0.1 scale.
		float origContinueButtonY = mContinueButton.Position.y;

		mContinueButton.y = origContinueButtonY - 100.0f;
		mContinueButton.Scale = 0.1f;
		
		// Everything that fades in starts transparent, including list items and panels that may
		// not be on stage.
		mDescriptionText.Alpha = 0.0f;
		mRewardsBG1.Alpha = 0.0f;
		mRewardsBG2.Alpha = 0.0f;
		for (int i = 0; i < mMedals.GetNumItems(); i++)
		{
			mMedals.GetItem(i).Alpha = 0.0f;
		}
		for (int i = 0; i < mItems.GetNumItems(); i++)
		{
			mItems.GetItem(i).Alpha = 0.0f;
		}
		
		mTitleNode.Scale = 0.1f;
		float titleNodeY = mTitleNode.y;
		
		float tweenTime = 0.3f;
		
		FNodeActionSpawn sequence1 = new FNodeActionSpawn(
			new FNodeActionTweenPropertyToFloat(tweenTime, "Scale", 1.5f),
			new FNodeActionTweenPropertyToFloat(tweenTime, "y", titleNodeY - 100.0f),
			new FNodeActionCallMethod(
				delegate
				{
					TitleFX();
				})
			);
			
		FNodeActionSpawn sequence3 = new FNodeActionSpawn(
			new FNodeActionTweenPropertyToFloat(tweenTime, "Scale", 1.0f),
			new FNodeActionTweenPropertyToFloat(tweenTime, "y", titleNodeY)
			);
		
		FNodeActionSequence titleSeq = new FNodeActionSequence(
			sequence1,
			new FNodeActionDelay(1.5f),
			new FNodeActionCallMethod(delegate { AnimateLetterboxBars(true); }),
			sequence3
			);
		mTitleNode.AddAction(titleSeq);
		
		FNodeActionSpawn buttonSpawn = new FNodeActionSpawn(
			new FNodeActionTweenPropertyToFloat(0.1f, "y", origContinueButtonY, GoEaseType.Linear),
			new FNodeActionTweenPropertyToFloat(0.1f, "Scale", 1.0f, GoEaseType.QuartInOut)
			);
		
		FNodeActionSequence buttonSeq = new FNodeActionSequence(
			new FNodeActionDelay(tweenTime + 1.5f + tweenTime),
			buttonSpawn
			);
		mContinueButton.AddAction(buttonSeq);

		FNodeActionSequence dnAlphaSeq = new FNodeActionSequence(
				new FNodeActionDelay(tweenTime + 1.5f + tweenTime),
				new FNodeActionTweenPropertyToFloat(tweenTime, "Alpha", 1.0f)
				);
		mDescriptionText.AddAction(dnAlphaSeq);
		
		float offsetSeconds = 0.0f;
		
		// Only panels that FillOutWinItems attached get a fade. After the 0.3 s fade, the panel's
		// action runs its item animation.
		if (mRewardsBG1.OnStage)
		{
			FNodeActionSequence rBGSeq = new FNodeActionSequence(
					new FNodeActionDelay(tweenTime + 1.5f + tweenTime),
					new FNodeActionTweenPropertyToFloat(tweenTime, "Alpha", 1.0f),
					new FNodeActionCallMethod(mBG1Action)
					);
			mRewardsBG1.AddAction(rBGSeq);
			
			// Gives the first panel's item animation time to play before the second panel appears.
			offsetSeconds = 1.5f;
		}
		
		if (mRewardsBG2.OnStage)
		{
			FNodeActionSequence rBG2Seq = new FNodeActionSequence(
					new FNodeActionDelay(tweenTime + 1.5f + tweenTime + offsetSeconds),
					new FNodeActionTweenPropertyToFloat(tweenTime, "Alpha", 1.0f),
					new FNodeActionCallMethod(mBG2Action)
					);
			mRewardsBG2.AddAction(rBG2Seq);
		}
	}
	
	/// <summary>
	/// Result-specific title effect, created once per showing and placed at the title label's
	/// position inside the title node, beneath the text.
	/// </summary>
	protected void TitleFX()
	{
		if (mTitleFX == null)
		{
			if (InWinState == true)
			{
				mTitleFX = new FGameObjectNode("Prefabs/FX/FXEndGameVictory");
			}
			else
			{
				mTitleFX = new FGameObjectNode("Prefabs/FX/FXEndGameDefeat");
			}
		}
		
		mTitleFX.sortZ = 1000f;
		
		mTitleFX.Position = new Vector2(mTitleText.Position.x, mTitleText.Position.y);
		
		mTitleNode.AddChild(mTitleFX);
		
		mTitleFX.MoveToBottom();
	}
	
	/// <summary>
	/// Hides the letterbox bars, then replays the whole intro after the bar animation time plus one
	/// second.
	/// </summary>
	public void ResetAnim()
	{
		AnimateLetterboxBars(false);
		
		FNodeActionSequence titleSeq = new FNodeActionSequence(
			new FNodeActionDelay(FUIPage.cLetterboxAnimTime + 1.0f),
			new FNodeActionCallMethod(SetupPageAnim)
			);
		
		AddAction(titleSeq);
	}
}
