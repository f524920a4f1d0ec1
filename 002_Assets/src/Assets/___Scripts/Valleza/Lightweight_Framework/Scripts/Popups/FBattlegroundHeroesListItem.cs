/*
 * Builds one battleground store entry for a hero card and handles placing that hero. Initialize
 * reads the player's level info, the editor's current defender hero count and the card's XP-based
 * level. From these it decides whether the place button is grayed, shown, or replaced by a red
 * count message, and it lays out a card display, name, description and buttons. A place press
 * checks that the player has unlocked the card, sends it to the battleground editor and closes the
 * store. The details handler opens the card detail page for the displayed card.
 */
using UnityEngine;
/// <summary>
/// 
/// Scroll list entry offering a hero card for the battleground
/// 
/// </summary>
public class FBattlegroundHeroesListItem : FUIScrollListItem
{
	protected FNode mPanel;

	// button on whole item
	protected FSlicedSprite mItemButton;

	// display item name
	protected FLabel mName;

	// display item description
	protected FLabel mDescription;

	// action button
	protected FUIButton mBuyButton;

	// Card information
	public FCard mCard;
	/// <summary>
	/// Together with mCard, set only when Initialize gets a non-null card and player; the details
	/// handler uses it.
	/// </summary>
	public FPlayer mPlayer;

    public FCardDisplay mCardDisplay;

	// button on item for the card hero details
	protected FUIButton mDetailButton;

	// Current count of the max heroes placed
	protected FLabel mMaxHeroesDeployedText;

	public FBattlegroundHeroesListItem()
	{
	}

	/// <summary>
	/// If card or player is null, it returns right after base initialization and builds no
	/// children.
	/// </summary>
	public void Initialize(Vector2 size, FCard card, FPlayer player)
	{
		base.Initialize();

		if (card == null)
		{
			return;
		}

		if (player == null)
		{
			return;
		}

		mCard = card;
		mPlayer = player;

        // Get defender hero count
        FLevelInfo worldInfo = FApp.PlayerData.GetLevelInfo(FApp.World.CampaignLevel.AlternateKey);
        // The hero limit is the effective level plus one. For example, effective level 2 allows 3
        // defender heroes, so with 3 already placed heroCanBePlaced is false.
        int levelDefenderCount = worldInfo.EffectiveLevel + 1;
        int numDefenderHeroesThisBattleground = FApp.HUD.PageBattlegroundEditor.GetNumDefenderHeroesThisBattleground();
        int cardXp = FApp.PlayerData.GetCardXP(card.Name);
        int cardLevel = card.GetLevelForXP(cardXp);

        // Gold cost check
        bool heroCanAfford = card.CanUpgrade(cardLevel, player);
        // Defender hero count check
        bool heroCanBePlaced = numDefenderHeroesThisBattleground < levelDefenderCount;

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

        if (mCardDisplay == null)
        {
            mCardDisplay = new FCardDisplay();
            mCardDisplay.HideConsumableTag = true;
            mCardDisplay.NodeSize = new Vector2(0.0f, 0.0f);
            mCardDisplay.DisplaySize = new Vector2(150f, 150f);
            mCardDisplay.PortraitSize = new Vector2(131.76f, 131.76f);
        }


        // The card display is initialized only on its first setup, when no player has been
        // assigned yet. Its own touch and drag colliders are turned off inside the list entry.
        if (mCardDisplay.Player == null)
        {
            mCardDisplay.Player = player;
            mCardDisplay.Init(null, null, -1, null, !heroCanAfford, false, null);
            if (mCardDisplay.GetCollider() != null)
                mCardDisplay.GetCollider().Enabled = false;
            if (mCardDisplay.GetDragCollider() != null)
                mCardDisplay.GetDragCollider().Enabled = false;
        }


        mCardDisplay.AddSimpleConstraintX(150, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.XY);
        mCardDisplay.AddSimpleConstraintY(150, mItemButton, FNode.Sides.TOP, FNode.Sides.CENTER, 0, FNode.ScaleControls.XY);
        mItemButton.AddChild(mCardDisplay);
        // Sets the Card Display to use the level and test data for the given FCard!
        mCardDisplay.SetCard(card, player);
        mCardDisplay.OverrideLock(true, false);

        // Hero name
        string typeTitle = mCard.VisibleName;
        if (mName == null)
        {
            mName = new FLabel(FHUD.DefaultTitleFontStyle, typeTitle, 24.0f);
            mName.ClipAndWrap(true);
        }
        mName.AddSimpleConstraintX(size.x * 0.85f, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.XY);
        mName.AddSimpleConstraintY(65.0f, mCardDisplay, FNode.Sides.BOTTOM, FNode.Sides.TOP, -15.0f, FNode.ScaleControls.XY);
        mItemButton.AddChild(mName);

		//Item description
		if (mDescription == null)
		{
			string card_description = card.Details;
			mDescription = new FLabel(FHUD.DefaultFontStyle, card_description, 20.0f);
			mDescription.JustificationY = FNode.Sides.CENTER;
			mDescription.ClipAndWrap(true);
		}
		mDescription.AddSimpleConstraintX(size.x * 0.85f, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.XY);
		mDescription.AddSimpleConstraintY(110.0f, mName, FNode.Sides.BOTTOM, FNode.Sides.TOP, 5.0f, FNode.ScaleControls.XY);
		mItemButton.AddChild(mDescription);

		// Item button
		if (mBuyButton == null)
		{
			mBuyButton = new FUIButton("Buy" + card.Name);
            mBuyButton.SetBackground("InnerButtonGreen.png");
            mBuyButton.SetText(FLoc.GetString("StoreTab.Place"), FHUD.DefaultTitleFontStyle, 24.0f, 14.0f);
			mBuyButton.HandleRelease -= HandleItemButton;
			mBuyButton.HandleRelease += HandleItemButton;
		}
		mBuyButton.AddSimpleConstraintX(size.x * 0.75f, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.XY);
		mBuyButton.AddSimpleConstraintY(80.0f, null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 15.0f, FNode.ScaleControls.XY);
		mItemButton.AddChild(mBuyButton);

		// Description button
		if (mDetailButton == null)
		{
			mDetailButton = new FUIButton("CardDetail");
			mDetailButton.SetBackground("InnerButtonBlue.png");
            mDetailButton.SetForeground("MoreInfoButton.png", 0.6f);
			mDetailButton.HandleRelease -= HandleDetailsButton;
			mDetailButton.HandleRelease += HandleDetailsButton;
		}
        mDetailButton.AddSimpleConstraintX(48.0f, null, FNode.Sides.RIGHT, FNode.Sides.RIGHT, -8.0f, FNode.ScaleControls.XY);
        mDetailButton.AddSimpleConstraintY(48.0f, null, FNode.Sides.TOP, FNode.Sides.TOP, -8.0f, FNode.ScaleControls.XY);
        mItemButton.AddChild(mDetailButton);
        // The details button is laid out but then hidden and disabled, so presses do not reach
        // HandleDetailsButton through it.
        mDetailButton.Visible = false;
        mDetailButton.Enable(false);

        // Gray only tints the button; it stays enabled, and placing is gated by the unlocked-card
        // lookup.
        if (!heroCanAfford)
        {
            mBuyButton.Color = Color.gray;
        }
        else
        {
            mBuyButton.Color = Color.white;
        }
        if ( mMaxHeroesDeployedText == null)
        {
            // Built with the placed count and the limit at first creation; later calls keep that
            // text.
            string toolTipText = FLoc.Format("Battleground.Store.HeroesPlacedCount", 
                numDefenderHeroesThisBattleground, levelDefenderCount);
            mMaxHeroesDeployedText = new FLabel("MaxHeroesPlacedText", FHUD.DefaultTitleFontStyle, toolTipText, 36.0f);
            mMaxHeroesDeployedText.Color = Color.red;
        }
        mMaxHeroesDeployedText.AddSimpleConstraintX(size.x, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.XY);
        mMaxHeroesDeployedText.AddSimpleConstraintY(75.0f, mBuyButton, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.XY);
        mItemButton.AddChild(mMaxHeroesDeployedText);
        // Exactly one of the place button and the red count message stays visible: the message
        // when the limit is reached, the button otherwise.
        if (!heroCanBePlaced)
        {
            mBuyButton.Visible = false;
            mBuyButton.Enable(false);
        }
        else
        {
            mMaxHeroesDeployedText.Visible = false;
        }
        ResizeChildren();

	}

	protected void HandleItemButton(FUIButton button, FTouch touch)
	{
		if (FApp.HUD.PageStoryPopup.On)
		{
			if (!FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name))
			{
				return;
			}
		}

		Valleza.Server.Data.FPlayerCard pCard = null;
		// Placing needs the player's unlocked-card record for this card name; without one the
		// press is ignored with no sound.
		if (mCard == null || !FApp.PlayerData.CardsUnlocked.TryGetValue(mCard.Name, out pCard))
		{
			return;
		}

		FApp.SoundManager.PlaySoundSet("UIButton");
        // The editor receives both the card name and the player's card record, then the store
        // closes.
        FApp.HUD.PageBattlegroundEditor.PlaceBattlegroundHero(mCard.Name, pCard);
        FApp.HUD.PageBattlegroundStore.TransitionOut();
	}

	protected void HandleDetailsButton(FUIButton button, FTouch touch)
	{
		if (null == mCardDisplay || null == mPlayer)
		{
			return;
		}
		if (FApp.HUD.PageStoryPopup.On)
		{
			if(!FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name))
			{
				return;
			}
		}
		
		// Uses the card currently held by the display, which SetCard set during Initialize.
		FApp.HUD.PageCardDetail.SetupData (mPlayer, mCardDisplay.Card);
		FApp.HUD.PushPage (FApp.HUD.PageCardDetail);
	}
}
