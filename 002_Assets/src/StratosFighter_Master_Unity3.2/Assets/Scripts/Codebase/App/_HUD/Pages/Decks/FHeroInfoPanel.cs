/*
 * Shows one card for one player in a fixed-size panel: title, card image, description, a scrolling
 * buff list and a set of buttons chosen by card and player. HandleAddedToStage runs Init, which
 * builds or reuses the fixed parts and then calls Refresh with nulls so the panel starts in its
 * instructions state; it also subscribes to HUD upgrade, ambassador and consumable-buy events,
 * which HandleRemovedFromStage drops. Refresh picks, for each kind of card and player, a mix of
 * Enable/Disable pairs: Enable builds a child on demand and Disable destroys it with FNode.Cleanup
 * and nulls the field. The HUD confirm events call back into Refresh with force set, so the panel
 * redraws after an upgrade or purchase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FHeroInfoPanel : FNode
{
	/// <summary>
	/// Size of the collider, background and visuals node, and the base for the buff list widths
	/// below.
	/// </summary>
	public static Vector2 cInfoPanelSize = new Vector2(380f, 340f);
	protected static Vector2 cCardDisplaySize = new Vector2(125f, 125f);
	protected static Vector2 cHitpointBarSize = new Vector2(150f, 20f);

	protected static Vector2 cUpgradeButtonSize = new Vector2(140f, 40f);
	protected static Vector2 cUpgradeDetailsSlotSize = new Vector2(440f, 100f);

	protected FUICollider mCollider;
	protected FSlicedSprite mDialogBackground;
	protected FNode mVisualsNode;
	protected FLabel mHeroTitle;
	protected FCardDisplay mCardDisplay;
	protected FUIButton mMoreInfoButton;
	protected FUIButton mHeroChargeButton;

	protected FUIButton mSetAmbassadorButton;
	protected FUIButton mUpgradeButton;
	protected FUIButton mBuyConsumableButton;

	protected FUIButton mStoreButton;

	protected FLabel mDescription;

	protected FLabel mInfo;
	protected FLabel mInstructions;
	protected FLabel mLockedText;

	protected FCard mCard;
	protected FPlayer mPlayer;
	
	protected FLabel mBuffBonusText;
	protected FLabel mBuffTotalText;

	protected FSlicedSprite mBuffsListContainer;
	protected FUIScrollList mBuffsList;
	/// <summary>
	/// Static initializers run in textual order, so this must stay below cInfoPanelSize or it would
	/// read a zero vector; here it gives 380 - 50 = 330 wide by 125 tall.
	/// </summary>
	protected static Vector2 mItemScrollListSize = new Vector2(cInfoPanelSize.x - 50f, 125f);
	/// <summary>
	/// Each buff row is 330 - 20 = 310 wide and 32 tall, and it depends on the list size declared
	/// just above.
	/// </summary>
	protected static Vector2 mItemSize = new Vector2(mItemScrollListSize.x - 20, 32f);


	public FHeroInfoPanel(string name) : base(name) {}

	public FPlayer Player { get { return mPlayer; } }
	public FCard Card { get { return mCard; } }

	/// <summary>
	/// Each node is created only when its field is null, so Init can run every time the panel joins
	/// the stage, while constraints and AddChild are applied on every call.
	/// </summary>
	public void Init()
	{
		Color lColor = new Color(1f, 1f, 1f);

		if (mCollider == null) { mCollider = new FUICollider("HeroInfoPanel", false); }
		mCollider.AddSimpleConstraintX(cInfoPanelSize.x, null, Sides.CENTER, Sides.CENTER, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mCollider.AddSimpleConstraintY(cInfoPanelSize.y, null, Sides.MIDDLE, Sides.MIDDLE, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		AddChild(mCollider);

		if (mDialogBackground == null) { mDialogBackground = new FSlicedSprite("HeroInfoPanelBG", "VectorBox04.png"); }
		mDialogBackground.AddSimpleConstraintX(cInfoPanelSize.x, null, Sides.CENTER, Sides.CENTER, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mDialogBackground.AddSimpleConstraintY(cInfoPanelSize.y, null, Sides.MIDDLE, Sides.MIDDLE, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		AddChild(mDialogBackground);

		// Holds everything that depends on a card, so Refresh can hide or show all of it at once
		// by removing or re-adding this one node.
		if (mVisualsNode == null) { mVisualsNode = new FNode("Interior"); }
		mVisualsNode.AddSimpleConstraintX(cInfoPanelSize.x, null, Sides.CENTER, Sides.CENTER, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mVisualsNode.AddSimpleConstraintY(cInfoPanelSize.y, null, Sides.MIDDLE, Sides.MIDDLE, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		AddChild(mVisualsNode);

		// Created here but only sized and added in Refresh, because its Init needs the player.
		if (mCardDisplay == null) {
			mCardDisplay = new FCardDisplay(null, false, false);
			mCardDisplay.HideConsumableTag = true;
		}

		if (mHeroTitle == null) { mHeroTitle = new FLabel(FHUD.DefaultTitleFontStyle, "_Name_", 36); mHeroTitle.Color = lColor; }
		// The title is 380 - 200 = 180 wide, set 20 in from the left and 10 down from the top.
		mHeroTitle.AddSimpleConstraintX((cInfoPanelSize.x - 200f), null, Sides.LEFT, Sides.LEFT, 20f, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mHeroTitle.AddSimpleConstraintY(46f, null, Sides.TOP, Sides.TOP, -10f, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mVisualsNode.AddChild(mHeroTitle);

		if (mMoreInfoButton == null)
		{
			mMoreInfoButton = new FUIButton("MoreInfo");
			mMoreInfoButton.SetBackground("InnerButtonBlue.png", false);
			mMoreInfoButton.SetForeground("MoreInfoButton.png", 0.6f);
			// Removing before adding keeps a single subscription; the same pattern is used for
			// every button and HUD event here.
			mMoreInfoButton.HandleRelease -= HandleInfoButton;
			mMoreInfoButton.HandleRelease += HandleInfoButton;
		}
		mMoreInfoButton.AddSimpleConstraintX(48f, null, Sides.RIGHT, Sides.RIGHT, -10f, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mMoreInfoButton.AddSimpleConstraintY(48f, null, Sides.TOP, Sides.TOP, -10f, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mVisualsNode.AddChild(mMoreInfoButton);


		// Built and placed but hidden and disabled; it still serves as the anchor for the store
		// button and, in RefreshAmbassador, for the ambassador button.
		mMoreInfoButton.Visible = false;
		mMoreInfoButton.Enable(false);
		
		// Must come after the more-info button exists, since the store button is constrained to
		// it.
		EnableStoreButton();


		if (mDescription == null) { mDescription = new FLabel(FHUD.DefaultFontStyle, "_Description_", 20); mDescription.ClipAndWrap(true); }
		mDescription.AddSimpleConstraintX(cInfoPanelSize.x * 0.5f, null, Sides.CENTER, Sides.LEFT, -20f, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		// Its height matches the card display, whose top Refresh aligns with the description's
		// top, so the two sit side by side.
		mDescription.AddSimpleConstraintY(cCardDisplaySize.y, mHeroTitle, Sides.BOTTOM, Sides.TOP, -3f, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mVisualsNode.AddChild(mDescription);
		
		if (mBuffsListContainer == null) { mBuffsListContainer = new FSlicedSprite("BuffListContainer", "VectorBox04Unlock.png"); }
		mBuffsListContainer.AddSimpleConstraintX(mItemScrollListSize.x, null, Sides.CENTER, Sides.CENTER, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		// The container is 20 taller than the list (145 against 125), leaving room around the
		// scrolling rows.
		mBuffsListContainer.AddSimpleConstraintY(mItemScrollListSize.y + 20, mDescription, Sides.BOTTOM, Sides.TOP, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mVisualsNode.AddChild(mBuffsListContainer);
		
		// Initialize runs only on creation, while LayoutVertical reapplies the row layout on every
		// Init.
		if (mBuffsList == null) { mBuffsList = new FUIScrollList("BuffsList"); mBuffsList.Initialize(mItemScrollListSize, mItemSize); }
		mBuffsList.AddSimpleConstraintX(mItemScrollListSize.x, null, Sides.CENTER, Sides.CENTER, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mBuffsList.AddSimpleConstraintY(mItemScrollListSize.y, null, Sides.MIDDLE, Sides.MIDDLE, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mBuffsList.LayoutVertical(mItemScrollListSize, mItemSize);
		mBuffsList.ClipToExtents = true;
		mBuffsList.KeepScrollPositionOnResize = true;
		mBuffsListContainer.AddChild(mBuffsList);

		ResizeChildren();

		// Force is needed here: on the first Init both mCard and mPlayer are null, so an unforced
		// call with nulls would match them and return at once.
		Refresh(null, null, true);

	}

	public void Refresh(FCard card, FPlayer player, bool force = false)
	{
		// Skips work when both the card and the player are unchanged, unless force is set.
		if (!force && (card == mCard) && (player == mPlayer)) { return; }

		mCard = card;
		mPlayer = player;

		// With either one missing, the card visuals are detached and the instructions text is
		// shown instead.
		if ((card == null) || (player == null)) {
			if (mVisualsNode != null) { RemoveChild(mVisualsNode); }
			EnableInstructions();
		}
		else {
			AddChild(mVisualsNode);
			DisableInstructions();

			FCardDisplay.CardClickedFunc lCardDisplayClickDelegate = null;
			
			// The display gets its player and Init only the first time; later refreshes only
			// change the shown card through SetCard. The null delegate gives it no click handler.
			if (mCardDisplay.Player == null) {
				mCardDisplay.Player = player;
				mCardDisplay.Init(lCardDisplayClickDelegate, null, -1, card, false);				
			}
			mCardDisplay.AddSimpleConstraintX(cCardDisplaySize.x, null, Sides.LEFT, Sides.LEFT, 30f, ScaleControls.SWITCHING_TO_WORLD_BASIS);
			mCardDisplay.AddSimpleConstraintY(cCardDisplaySize.y, mDescription, Sides.TOP, Sides.TOP, 0f, ScaleControls.SWITCHING_TO_WORLD_BASIS);
			if (mVisualsNode != null) { mVisualsNode.AddChild(mCardDisplay); }
			mCardDisplay.SetCard(card, player);
			
			mHeroTitle.Text = card.VisibleName;
			mDescription.Text = card.Details;
			// Rebuilds the buff rows from the item type that the player holds for this card.
			EnableSimpleBuffList(player.GetItemType(card.ItemType));
				
			// For human players: a consumable gets the buy button and count text, a locked card
			// loses both level and consumable controls, and any other card gets the level
			// controls.
			if (player.IsHuman)
			{
				if (card.Consumable)
				{
					DisableLevelStuff();
					EnableConsumableButton();
					DisableHeroRechargeButton();
					DisableLockedText();
				}
				else if (card.IsLocked(player))
				{
					DisableLevelStuff();
					DisableConsumableButton();
				}
				else
				{
					EnableLevelStuff();
					DisableConsumableButton();
					DisableLockedText();
				}

				// This runs after the branch above, so it settles the ambassador button's final
				// place. The button is destroyed first and rebuilt: outside the pre-game page it
				// is anchored to the store button, and in pre-game, where the store button is
				// removed, it sits at the default bottom-left spot.
				if(!FApp.HUD.PagePreGame.On)
				{
					
					DisableAmbassadorButton();
					EnableStoreButton();
					if(card.CanBeAmbassador){
						EnableAmbassadorButton(mStoreButton);
					}
				}
				else {
					DisableAmbassadorButton();
					DisableStoreButton();
					if(card.CanBeAmbassador){
						EnableAmbassadorButton();
					}
				}
			}
			else if (player.IsAI)
			{
				DisableLevelStuff();
				DisableConsumableButton();
				DisableHeroRechargeButton();
				DisableStoreButton();
			}
			else
			{
				DisableLevelStuff();
				DisableConsumableButton();
			}
		}

		// Applies the constraints of whatever children were added or removed above.
		ResizeChildren();
	}

	/// <summary>
	/// Init runs on every add, and each subscription is removed first so that repeated adds never
	/// stack handlers.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
			
			Init();

			FApp.HUD.ConfirmUpgradeEvent -= ConfirmUpgrade;
			FApp.HUD.ConfirmUpgradeEvent += ConfirmUpgrade;
			FApp.HUD.RefreshAmbassadorEvent -= RefreshAmbassador;
			FApp.HUD.RefreshAmbassadorEvent += RefreshAmbassador;
			FApp.HUD.ConfirmConsumableBuyEvent -= ConfirmConsumableBuy;
			FApp.HUD.ConfirmConsumableBuyEvent += ConfirmConsumableBuy;
	}

	/// <summary>
	/// Drops the HUD subscriptions so the panel ignores confirm events while off stage.
	/// </summary>
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
			
			FApp.HUD.ConfirmUpgradeEvent -= ConfirmUpgrade;
			FApp.HUD.RefreshAmbassadorEvent -= RefreshAmbassador;
			FApp.HUD.ConfirmConsumableBuyEvent -= ConfirmConsumableBuy;
					}

	protected void EnableLevelStuff()
	{
		// Cards with one level or fewer get the level controls removed. A null card skips this
		// test and then returns at the next check.
		if ((mCard != null) && (mCard.NumLevels <= 1))
		{
			DisableLevelStuff();
			return;
		}

		if ((mCard == null) || (mPlayer == null) || !mPlayer.IsHuman) { return; }

		// Only a card that CanBeAmbassador gets the button, placed at its default bottom-left
		// spot; the recharge button is always removed.
		if (mCard.CanBeAmbassador)
		{
			EnableAmbassadorButton(null);
		}
		else
		{
			DisableAmbassadorButton();
		}

		DisableHeroRechargeButton();
	}

	protected void EnableLockedText()
	{
		if (mLockedText == null) {
			mLockedText = new FLabel(FHUD.DefaultFontStyle, "Locked", 16);
			mLockedText.ClipAndWrap(true);
		}
		if (mCard != null) {
			// Without a card, the label keeps whatever text it already had.
			mLockedText.Text = FLoc.Format("LockedCard.Body", mCard.VisibleName);
		}
		// The width is 0.85 × 380 = 323, and the label sits against the panel bottom.
		mLockedText.AddSimpleConstraintX(cInfoPanelSize.x * 0.85f, null, Sides.CENTER, Sides.CENTER, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mLockedText.AddSimpleConstraintY(48f, null, Sides.BOTTOM, Sides.BOTTOM, 10, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mVisualsNode.AddChild(mLockedText);
	}

	protected void DisableLockedText()
	{
		// Cleanup followed by nulling the field means the next Enable call builds a new node; the
		// other Disable methods follow the same pattern.
		FNode.Cleanup(mLockedText);
		mLockedText = null;
	}

	protected void EnableHeroRechargeButton()
	{
		if (mHeroChargeButton == null)
		{
			mHeroChargeButton = new FUIButton("HeroRecharge");
			mHeroChargeButton.SetBackground("InnerButtonBlue.png", false);
			mHeroChargeButton.SetForeground("LightningBolt.png", 0.6f);
			mHeroChargeButton.HandleRelease -= HandleHeroRechargeButton;
			mHeroChargeButton.HandleRelease += HandleHeroRechargeButton;
		}
		mHeroChargeButton.AddSimpleConstraintX(48f, null, Sides.RIGHT, Sides.RIGHT, -10f, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mHeroChargeButton.AddSimpleConstraintY(48f, null, Sides.BOTTOM, Sides.BOTTOM, 10, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mVisualsNode.AddChild(mHeroChargeButton);
	}

	protected void DisableHeroRechargeButton()
	{
		FNode.Cleanup(mHeroChargeButton);
		mHeroChargeButton = null;
	}

	protected void DisableLevelStuff()
	{
		FNode.Cleanup(mUpgradeButton);
		mUpgradeButton = null;

		DisableAmbassadorButton();
	}

	

	/// <summary>
	/// When an anchor is given, the 160-wide button is placed against the anchor's side and centred
	/// on it vertically. With no anchor it sits 10 in from the bottom-left corner. An existing
	/// button is reused, and only its constraints are applied again.
	/// </summary>
	protected void EnableAmbassadorButton(FNode anchor = null)
	{
		if (mSetAmbassadorButton == null)
		{
			mSetAmbassadorButton = new FUIButton("SetAmbassador");
			mSetAmbassadorButton.SetBackground("InnerButtonBlue.png", false);
			mSetAmbassadorButton.SetText(FLoc.GetString("HeroPicker.SetAmbassadorButton"), FHUD.DefaultFontStyle, 24f, 8f);
			mSetAmbassadorButton.HandleRelease -= HandleAmbassadorButton;
			mSetAmbassadorButton.HandleRelease += HandleAmbassadorButton;
		}
		if (anchor != null)
		{
			mSetAmbassadorButton.AddSimpleConstraintX(160f, anchor, Sides.RIGHT, Sides.LEFT, -5, ScaleControls.SWITCHING_TO_WORLD_BASIS);
			mSetAmbassadorButton.AddSimpleConstraintY(48f, anchor, Sides.MIDDLE, Sides.MIDDLE, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		}
		else
		{
			mSetAmbassadorButton.AddSimpleConstraintX(160f, null, Sides.LEFT, Sides.LEFT, 10f, ScaleControls.SWITCHING_TO_WORLD_BASIS);
			mSetAmbassadorButton.AddSimpleConstraintY(48f, null, Sides.BOTTOM, Sides.BOTTOM, 10f, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		}
		mVisualsNode.AddChild(mSetAmbassadorButton);
	}

	protected void DisableAmbassadorButton()
	{
		FNode.Cleanup(mSetAmbassadorButton);
		mSetAmbassadorButton = null;
	}

	protected void EnableConsumableButton()
	{
		if (mBuyConsumableButton == null)
		{
			mBuyConsumableButton = new FUIButton("BuyConsumable");
			mBuyConsumableButton.SetBackground("InnerButtonGreen.png", false);
			mBuyConsumableButton.SetText(FLoc.GetString("MoreButton", false), FHUD.DefaultFontStyle, 24f, 8f);
			mBuyConsumableButton.HandleRelease -= HandleConsumableBuyButton;
			mBuyConsumableButton.HandleRelease += HandleConsumableBuyButton;
		}
		// The buy button is centred on the card display horizontally and sits 15 above the panel
		// bottom.
		mBuyConsumableButton.AddSimpleConstraintX(cUpgradeButtonSize.x, mCardDisplay, Sides.CENTER, Sides.CENTER, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mBuyConsumableButton.AddSimpleConstraintY(cUpgradeButtonSize.y, null, Sides.BOTTOM, Sides.BOTTOM, 15, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mVisualsNode.AddChild(mBuyConsumableButton);

		if ((mCard != null) && (mPlayer != null))
		{
			if (mInfo == null)
			{
				mInfo = new FLabel(FHUD.DefaultFontStyle, string.Empty, 16);
				mInfo.ClipAndWrap(true);
			}
			// This is the count minus one, floored at zero. For example, a count of 3 gives 2: a
			// locked card shows the locked text, outside pre-game the map text shows 3, and in
			// pre-game the use text shows 2, while a result of 0 there shows the empty text.
			int lCount = Math.Max(mCard.GetCount(mPlayer) - 1, 0);
			if (mCard.IsLocked(mPlayer))
			{
				mInfo.Text = FLoc.GetString("HeroInfoPanel.Consumable.LockedInfo", false);
			}
			else if (!FApp.HUD.PagePreGame.On)
			{
				mInfo.Text = FLoc.Format("HeroInfoPanel.Consumable.MapInfo", (lCount + 1));
			}
			else if (lCount == 0)
			{
				mInfo.Text = FLoc.GetString("HeroInfoPanel.Consumable.EmptyInfo", false);
			}
			else
			{
				mInfo.Text = FLoc.Format("HeroInfoPanel.Consumable.UseInfo", lCount);
			}
			mInfo.AddSimpleConstraintX(cInfoPanelSize.x * 0.5f, mDescription, Sides.CENTER, Sides.CENTER, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
			mInfo.AddSimpleConstraintY(66f, mDescription, Sides.BOTTOM, Sides.TOP, -5, ScaleControls.SWITCHING_TO_WORLD_BASIS);
			mVisualsNode.AddChild(mInfo);
		}
	}

	protected void DisableConsumableButton()
	{
		// Removes the count label together with the button, since the label is only built
		// alongside it.
		FNode.Cleanup(mInfo);
		mInfo = null;

		FNode.Cleanup(mBuyConsumableButton);
		mBuyConsumableButton = null;
	}

	protected void EnableInstructions()
	{
		if (mInstructions == null)
		{
			mInstructions = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("HeroPicker.Instructions", false), 24f);
			mInstructions.ClipAndWrap(true);
		}
		mInstructions.AddSimpleConstraintX(cInfoPanelSize.x * 0.9f, null, Sides.CENTER, Sides.CENTER, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mInstructions.AddSimpleConstraintY(66f, null, Sides.MIDDLE, Sides.MIDDLE, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		// Added to the panel itself rather than the visuals node, so it stays visible while
		// Refresh has the visuals node detached.
		AddChild(mInstructions);
	}

	protected void DisableInstructions()
	{
		FNode.Cleanup(mInstructions);
		mInstructions = null;
	}

	protected void EnableStoreButton()
	{
		
		if (mStoreButton == null)
		{
			mStoreButton = new FUIButton("Store");
			mStoreButton.SetBackground("InnerButtonBlue.png", false);
			mStoreButton.SetForeground("UISellHeros.png", 0.6f);
			mStoreButton.HandleRelease -= HandleStoreButton;
			mStoreButton.HandleRelease += HandleStoreButton;
		}
		
		// Greys the button when the player data has no building of aggregate type "WaterTemple".
		// The press handler checks the same lookup again when the button is tapped.
		FLevelInfo lCCLevelInfo = FApp.PlayerData.FindBuildingOfAggregateType("WaterTemple");
		
		if(lCCLevelInfo == null){
			mStoreButton.Color = Color.gray;
		}else{
			mStoreButton.Color = Color.white;
		}

		// Placed beside the hidden more-info button, 5 apart, and centred on it vertically.
		mStoreButton.AddSimpleConstraintX(48f, mMoreInfoButton, Sides.LEFT, Sides.RIGHT, -5, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mStoreButton.AddSimpleConstraintY(48f, mMoreInfoButton, Sides.MIDDLE, Sides.MIDDLE, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mVisualsNode.AddChild(mStoreButton);
	}
	
	protected void DisableStoreButton()
	{
		FNode.Cleanup(mStoreButton);
		mStoreButton = null; 
	}

	protected void HandleStoreButton(FUIButton button, FTouch touch)
	{	
		// Without that building, the press only shows an error message on the deck page and the
		// store does not open.
		FLevelInfo lCCLevelInfo = FApp.PlayerData.FindBuildingOfAggregateType("WaterTemple");
		
		if(lCCLevelInfo == null){
			FApp.HUD.PageDeck.CenterScreenMessage(FLoc.GetString("HeroInfoPanel.Store.Locked"), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
			return;
		}
		
		// Opens the store on the "Water" tab for the current card, but only when the store page is
		// not already showing.
		if(!FApp.HUD.PageHeroesStore.On){
			FApp.HUD.PageHeroesStore.OpenToTab("Water", string.Empty, null, mCard);
		}
	}

	protected void HandleInfoButton(FUIButton button, FTouch touch)
	{
		if ((mCardDisplay == null) || (mPlayer == null)) { return; }
		
		// Uses the card held by the display rather than mCard.
		FApp.HUD.PageCardDetail.SetupData(mPlayer, mCardDisplay.Card);
		FApp.HUD.PushPage(FApp.HUD.PageCardDetail);
	}

	protected void HandleHeroRechargeButton(FUIButton button, FTouch touch)
	{
		string lTitle = FLoc.GetString("HeroRechargeButton.Title");
		string lBody = FLoc.GetString("HeroRechargeButton.Body");

		FApp.HUD.OpenOkDialog(lTitle, lBody);
	}

	protected void HandleAmbassadorButton(FUIButton button, FTouch touch)
	{
		// Needs a card on the display, because the HUD handles the ambassador action from the
		// display itself.
		if ((mCardDisplay == null) || (mCardDisplay.Card == null)) { return; }
		
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.HandleAmbassadorButton(mCardDisplay);
	}

	protected void RefreshAmbassador()
	{
		// Anchors to the store button when it exists, and to the more-info button otherwise.
		FNode lAnchor = (FNode)mMoreInfoButton;
		if(mStoreButton!=null)lAnchor = (FNode)mStoreButton;
		EnableAmbassadorButton(lAnchor);

		if (FApp.HUD.PageDeck.On)
		{
			FApp.HUD.PageDeck.RefreshDeck();
		}
		
		if(mCardDisplay != null)
		{
			mCardDisplay.Refresh();
		}
	}

	protected void HandleUpgradeLockedButton(FUIButton button, FTouch touch)
	{
		if((mCard == null) || (mPlayer == null)) { return; }
		
		string lTitle = FLoc.GetString("LockedCard.Title");
		// Fills the locked-card dialog with the current card's name.
		string lBody = FLoc.Format("LockedCard.Body", mCard.VisibleName);
		
		FApp.HUD.OpenOkDialog(lTitle, lBody);
	}

	protected void HandleUpgradeButton(FUIButton button, FTouch touch)
	{
		if ((mCard == null) || (mPlayer == null)) { return; }

		FApp.HUD.HandleUpgrade(mCard, mPlayer, false);
	}

	/// <summary>
	/// This handles the HUD upgrade event. DoCardUpgradeStuff reads mCard, so it has to run before
	/// the forced Refresh replaces mCard with the event's card.
	/// </summary>
	protected void ConfirmUpgrade(FCard card)
	{
		if ((card != null) && (FApp.PlayerData.HumanPlayer != null))
		{
			DoCardUpgradeStuff();
			RefreshAmbassador();

			if (FApp.HUD.PageDeck.On)
			{
				FApp.HUD.PageDeck.RefreshDeck();
			}

			Refresh(card, mPlayer, true);
		}
	}

	protected void DoCardUpgradeStuff()
	{
		if ((mCard == null) || (mPlayer == null)) { return; }

		// Uses the level from GetLevel in the dialog title; the details slot is given one less, so
		// level 3 passes 2.
		int lOldLevel = mCard.GetLevel(mPlayer);

		FPageOkDialog lPageOkDialog = FApp.HUD.OpenOkDialog(FLoc.Format("Card.UpgradeDialog.Title", mCard.VisibleName, lOldLevel.ToString()), string.Empty);
		if ((lPageOkDialog != null) && (lPageOkDialog.Dialog != null))
		{
			FCardUpgradeDetailsSlot lUpgradeDetailsSlot = new FCardUpgradeDetailsSlot();
			lUpgradeDetailsSlot.Init(mCard, lOldLevel - 1, cUpgradeDetailsSlotSize);
			lUpgradeDetailsSlot.AddSimpleConstraintX(cUpgradeDetailsSlotSize.x, null, Sides.CENTER, Sides.CENTER, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
			lUpgradeDetailsSlot.AddSimpleConstraintY(cUpgradeDetailsSlotSize.y, null, Sides.MIDDLE, Sides.MIDDLE, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
			// The dialog body text is empty, and this 440-by-100 slot fills it; ResizeChildren
			// then applies the slot's constraints.
			lPageOkDialog.Dialog.AddChild(lUpgradeDetailsSlot);

			lPageOkDialog.Dialog.ResizeChildren();
		}
	}

	protected void HandleConsumableBuyButton(FUIButton button, FTouch touch)
	{		
		// The sound plays even when there is no card and the method returns.
		FApp.SoundManager.PlaySoundSet("UIButton");
		if (mCard == null) { return; }

		int lCost = mCard.CostToBuy;
		// The cost is in gems. The Yes lambda captures this, so it reads mCard at the moment Yes
		// is pressed, and No only plays a sound.
		if (FApp.PlayerData.CanPayCost(FApp.ResourceManager.ResourceIDs.Gems, lCost))
		{
			string lTitle = FLoc.Format("BuyConsumableCard.Title", mCard.VisibleName);
			string lBody = FLoc.Format("BuyConsumableCard.Body", mCard.VisibleName, lCost);

			FApp.HUD.OpenYesNoDialog(lTitle, lBody, FLoc.GetString("YesButton", false), () => { FApp.HUD.ConfirmConsumableBuy(mCard); }, FLoc.GetString("NoButton", false), CancelConsumableBuy, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Top, FPageOkDialog.AndroidBackButtonType.Button1);
		}
		else
		{
			FApp.HUD.OpenOkDialog("Not Enough Gems", "You need more Gems to purchase this item - you will be able to get some here eventually");
		}
	}

	/// <summary>
	/// The event's card is not used here; the panel redraws its current card, and force is needed
	/// because the card and player are unchanged.
	/// </summary>
	protected void ConfirmConsumableBuy(FCard card)
	{
		Refresh(mCard, mPlayer, true);

		if (FApp.HUD.PagePreGame.On)
		{
			FApp.HUD.PagePreGame.RefreshDeck();
		}
	}

	protected void CancelConsumableBuy()
	{
		FApp.SoundManager.PlaySoundSet("UIMenuDown");
	}
	
	protected void EnableSimpleBuffList(FItemType itemType)
	{
		// With no item type or no list, the old rows are left in place; otherwise they are cleared
		// even when no buff data follows.
		if(itemType == null || mBuffsList == null){
			return;
		}
		
		mBuffsList.RemoveItems(true);
		
		List<FBuffData> lBuffList = itemType.GetBuffsData();
		if(lBuffList == null){
			return;
		}
		
		foreach(FBuffData lBuff in lBuffList)
		{
			FBuffsListItem lItem = new FBuffsListItem();
			lItem.Initialize (mItemSize);
			lItem.SetBuffName(lBuff.Name);
			lItem.SetBuffIcon(lBuff.Icon);
			// Values are rounded before they become text, so a bonus of 2.6 shows as "3".
			lItem.SetBuffBonus(Mathf.Round(lBuff.Bonus).ToString());
			lItem.SetBuffTotal(Mathf.Round(lBuff.Total).ToString());
			// A "Range" buff whose total is 1 plus epsilon or less gets its row built but never
			// added to the list.
			if(lBuff.Name == "Range"){
				try {
					if(lBuff.Total <= 1 + FUtil.Epsilon){
						continue;
					}
				}catch{
					
				}
			}
			mBuffsList.AddItem(lItem);
		}
		
		mBuffsList.LayoutVertical(mItemScrollListSize, mItemSize);
		// After layout, the list scrolls to the corner given by MaxScrollX and MinScrollY.
		mBuffsList.SetScrollPosition(new Vector2(mBuffsList.MaxScrollX, mBuffsList.MinScrollY));	
	}
}
