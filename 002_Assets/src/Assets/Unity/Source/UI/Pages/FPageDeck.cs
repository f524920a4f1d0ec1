// This class implements the UI page that shows the deck cards
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

using Valleza.Server;
using Valleza.Server.Data;

/// <summary>
/// Page listing the unlocked cards in a three-column scroll list with a hero info panel under it.
/// In the pre-game flow, picking a card equips it on the pre-game human player.
/// </summary>
public class FPageDeck : FUIPage
{
	// number of columns in the deck
	protected const int cNumColumns = 3;
	
	// the standard spacing between the scroll list elements
	protected const float cScrollSpacing = 20.0f;

	// the size of the scroll list for the cards in the picker
	protected Vector2 mPickerScrollListSize = default( Vector2 );
		
	// the size of a slot in the deck
	protected Vector2 mSlotSize = default( Vector2 );

	// the collider which is in the center of the screen to grab touches
	protected FUICollider mCollider = null;

	// the dialog node that all the dialog parts attach to
	protected FNode mDialog = null;

	// the scroll list of the cards
	protected FUIScrollList mCardScrollList = null;

	// the root node of the card chooser
	protected FNode mCardChooserNode = null;

	// the bg of the card chooser
	protected FSlicedSprite mCardChooserBG;
		
	// The collider on the whole screen to capture and close the deck
	protected FUICollider mScreenCollider = null;

	// The currently selected card
	protected FCardDisplay mDetailCard = null;

	// the amount of space remaining in the center after setting up the deck
	public float DeckWidth { get; protected set; }

	// the collider size of the deck info panel
	protected Vector2 cUpgradeDetailsSlotSize = new Vector2( 440.0f, 100.0f );

	// The full panel displayed when a card is selected
	protected FHeroInfoPanel mHeroInfoPanel = null;

	// the constructor
	public FPageDeck() : base( "PageDeck2" )
	{
	}

	// initialization
	public override void Initialize()
	{
		// do the base initialization
		base.Initialize();

		// setup the base properties of the page
		TransitionStyle = FUIPage.TransitionStyles.Left;
		TransitionInPosition = new Vector2( 0.0f, 0.0f );
		TransitionOutPosition = new Vector2( 0.0f, 800.0f );
		DarkenLowerPages = false;
		TransitionDialogOutTime = 0.2f;
		TransitionFadeOutTime = 0.2f;
		
		// layout the page
		Layout( FNode.LayoutStyles.RESOLUTION_EXACT );
	}

	// lay out the story elements
	public override void Layout( FNode.LayoutStyles style )
	{
		// do the base layout
		base.Layout( style );
		
		// calculate the size of the entire area (always constant)
		float entireViewHeight = Futile.Screen.Height + FPageDeck.cScrollSpacing;

		// figure out how much of the screen is not dedicated to other things
		
		// if we should account for the special level up view at the top
		if ( FApp.HUD.PagePreGame.On )
		{
			// subtract the 90/0 for the top
			entireViewHeight -= 90.0f;
		}

		// subtract the banner height
		float bannerHeight = FHeroInfoPanel.cInfoPanelSize.y;
		
		// calculate the size of the whole deck scroll view
		mPickerScrollListSize = new Vector2( (float)FPageDeck.cNumColumns *
			( (float)FCardDisplay.cDisplaySize.x + FPageDeck.cScrollSpacing ),
			entireViewHeight - 65.0f - bannerHeight );
		
		// calculate the size of the slot area
		mSlotSize = new Vector2( (float)FCardDisplay.cDisplaySize.x + FPageDeck.cScrollSpacing,
			(float)FCardDisplay.cDisplaySize.y + FPageDeck.cScrollSpacing );
		
		// modify the deckwidth to accommodate the banner
		Vector2 infoPanelSize = new Vector2( mPickerScrollListSize.x + FPageDeck.cScrollSpacing, bannerHeight );
		// The deck width is the scroll list width plus two 20 spacings. For example, a display
		// width of 140 gives a list 3 * (140 + 20) = 480 wide, and a DeckWidth of 480 + 20 + 20 =
		// 520.
		DeckWidth = infoPanelSize.x + FPageDeck.cScrollSpacing;
		
		// create(if necessary) the screen collider--a collider the size of the screen, not attached to the dialog to capture touches that should close the deck
		if ( mScreenCollider == null )
		{
			mScreenCollider = new FUICollider( "ScreenCollider" );
			mScreenCollider.SignalRelease -= HandleScreenColliderRelease;
			mScreenCollider.SignalRelease += HandleScreenColliderRelease;
		}
		
		// set the collider size
		mScreenCollider.SetSize( Mathf.FloorToInt( Futile.Screen.Width ), Mathf.FloorToInt( Futile.Screen.Height ) );
		
		// Layout can run more than once, so nodes are created only once but their constraints are
		// re-applied each time to follow the current screen size.
		mScreenCollider.AddSimpleConstraintX( Futile.Screen.Width, null,
			FNode.Sides.LEFT, FNode.Sides.LEFT, 0.0f, FNode.ScaleControls.BOTH );
		mScreenCollider.AddSimpleConstraintY( Futile.Screen.Height, null,
			FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 0.0f, FNode.ScaleControls.BOTH );
		
		// In pre-game the screen-wide close collider is detached, so taps outside the deck do not
		// close it; otherwise it is re-attached.
		if ( FApp.HUD.PagePreGame.On )
		{
			mScreenCollider.RemoveFromContainer();
		}
		else
		{
			AddChild( mScreenCollider );
		}
		
		// create(if necessary) the collider in the center--this one is for grabbing touches
		// that need to stay in the dialog view
		if ( mCollider == null )
		{
			mCollider = new FUICollider( "DeckCollider" );
			mCollider.SignalRelease -= HandleColliderRelease;
			mCollider.SignalRelease += HandleColliderRelease;
		}
		
		// set the collider size
		mCollider.SetSize( Mathf.FloorToInt( DeckWidth ), Mathf.FloorToInt( entireViewHeight ) );
		mCollider.AddSimpleConstraintX( DeckWidth, null, FNode.Sides.LEFT, FNode.Sides.LEFT, 0.0f, FNode.ScaleControls.BOTH );
		mCollider.AddSimpleConstraintY( entireViewHeight, null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 0.0f,
			FNode.ScaleControls.BOTH );
		
		AddChild( mCollider );
		
		// create(if necessary) the dialog node--all the dialog parts attach to this node
		if ( mDialog == null )
		{
			mDialog = new FNode( "DialogDeck" );
		}
		
		mDialog.AddSimpleConstraintX( Futile.Screen.Width, null,
			FNode.Sides.HORIZONTAL_CENTER, FNode.Sides.HORIZONTAL_CENTER, 0.0f, FNode.ScaleControls.BOTH );
		mDialog.AddSimpleConstraintY( Futile.Screen.Height, null,
			FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 0.0f, FNode.ScaleControls.BOTH );
	
		AddChild( mDialog );
		
		// create(if necessary) the root node for the card chooser
		if ( mCardChooserNode == null )
		{
			mCardChooserNode = new FNode( "CardChooserNode" );
		}
		
		mCardChooserNode.AddSimpleConstraintX( DeckWidth, null, FNode.Sides.LEFT, FNode.Sides.LEFT, 0.0f,
			FNode.ScaleControls.BOTH );
		// Shifts the chooser 8 below the screen bottom.
		mCardChooserNode.AddSimpleConstraintY( entireViewHeight, null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, -8.0f,
			FNode.ScaleControls.BOTH );		
		
		mDialog.AddChild( mCardChooserNode );
		
		// create(if necessary) the card chooser background sliced sprite
		if ( mCardChooserBG == null )
		{
			mCardChooserBG = new FSlicedSprite( "CardChooserBG", "VectorBox03.png", -1.0f );
		}
		
		// The background is 150 wider than the deck and starts 160 left of it, so its right edge
		// ends 10 short of DeckWidth. With a DeckWidth of 520 it spans -160 to 510.
		mCardChooserBG.AddSimpleConstraintX( DeckWidth + 150.0f, null,
			FNode.Sides.LEFT, FNode.Sides.LEFT, -(150.0f + 10.0f), FNode.ScaleControls.BOTH );
		mCardChooserBG.AddSimpleConstraintY( entireViewHeight, null,
			FNode.Sides.VERTICAL_CENTER, FNode.Sides.VERTICAL_CENTER, 0.0f, FNode.ScaleControls.BOTH );

		mCardChooserNode.AddChild( mCardChooserBG );
		
		// create(if necessary) the deck grid--this is a visual representation of the deck going from top to bottom
		if ( mCardScrollList == null )
		{
			mCardScrollList = new FUIScrollList( "CardList" );
			// Initialize runs only on first creation, with the size from that first layout; later
			// layouts pass the current size through the constraints and LayoutVertical.
			mCardScrollList.Initialize( mPickerScrollListSize, FCardDisplay.cDisplaySize );
		}		
		
		// The list's right edge sits 15 inside the background's right edge, and its bottom is
		// raised 35.
		mCardScrollList.AddSimpleConstraintX( mPickerScrollListSize.x, mCardChooserBG,
			FNode.Sides.RIGHT, FNode.Sides.RIGHT, -15.0f, FNode.ScaleControls.BOTH );
		mCardScrollList.AddSimpleConstraintY( mPickerScrollListSize.y, null,
			FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 35.0f, FNode.ScaleControls.BOTH );
		mCardChooserNode.AddChild( mCardScrollList );
		mCardScrollList.ClipToExtents = true;
		mCardScrollList.CanScrollX = false;
		mCardScrollList.CanScrollY = true;

		mCardScrollList.LayoutVertical( mPickerScrollListSize, FCardDisplay.cDisplaySize );

		float infoPanelSeperation = 5.0f;

		// create(if necessary) the selected info panel
		if ( mHeroInfoPanel == null )
		{
			mHeroInfoPanel = new FHeroInfoPanel( "HeroInfoPanel" );
		}
		
		// The info panel is centred on the scroll list, and its top is tied to the list's bottom
		// with a 5 offset.
		mHeroInfoPanel.AddSimpleConstraintX( infoPanelSize.x, mCardScrollList,
			FNode.Sides.HORIZONTAL_CENTER, FNode.Sides.HORIZONTAL_CENTER, 0.0f, FNode.ScaleControls.BOTH );
		mHeroInfoPanel.AddSimpleConstraintY( infoPanelSize.y, mCardScrollList,
			FNode.Sides.TOP, FNode.Sides.BOTTOM, infoPanelSeperation, FNode.ScaleControls.BOTH );
		mCardChooserNode.AddChild( mHeroInfoPanel );
		
		// Repopulates after the scroll list exists; before the first layout, RefreshDeck returns
		// without doing anything.
		RefreshDeck();
		
		ResizeChildren();
	}

	public void DisableCollider()
	{
	}
	
	// refresh the deck
	public void RefreshDeck()
	{
		if ( mCardScrollList == null )
		{
			return;
		}
		
		// save the scroll position
		Vector2 originalScrollPosition = new Vector2( mCardScrollList.ScrollPosition.x, mCardScrollList.ScrollPosition.y );

		mCardScrollList.RemoveItems( true );

		// When the "Realm" civ exists, cards it rejects are hidden even if they are unlocked.
		FCiv lRealm = FApp.CivManager.GetCiv("Realm");
		
		FPlayer playerToUse = null;
		if ( FApp.HUD.PagePreGame.On )
		{
			// get the picker data
			playerToUse = FApp.HUD.PagePreGame.HumanPlayer;
		}
		
		// populate the scroll view with the unlocked cards
		foreach( KeyValuePair<string, FCard> entry in FApp.CardManager.Cards )
		{
			// Besides owned cards, every card is listed while the meta map is on stage and
			// pre-game is off.
			bool unlocked = FApp.PlayerData.IsCardUnlocked( entry.Key ) ||
				( ( FApp.HUD.PageMetaMap.OnStage ) && ( !FApp.HUD.PagePreGame.On ) );
			if(( lRealm != null ) && ( !lRealm.IsValidCard(entry.Key) ))
			{
				unlocked = false;
			}
			
			if( unlocked )
			{
				bool equipped = false;
				// Equipped state is known only in pre-game, where a human player exists; elsewhere
				// every card shows as not equipped.
				if ( playerToUse != null )
				{
					// then check
					equipped = playerToUse.IsCardEquipped( entry.Value );
				}
				
				// create the player if necessary
				if(playerToUse == null)
				{
					playerToUse = new FPlayerHuman();
				}

				// create the card button panel--this has a card in it
				FCardSlotPanel panel = new FCardSlotPanel();
				panel.Init( FApp.PlayerData.MetamapPlayer, CardSelected, CardSelectedDoubleTap, mCardScrollList, -1 );
				
				// set the parent collider for the card button panel
				if ( panel.Collider != null )
				{
					panel.Collider.SetParentContainerCollider( mCardScrollList.GetCollider() );
				}

				// if this card is the full-data card, change it
				if(( mDetailCard != null ) && ( entry.Value == mDetailCard.Card ))
				{
					// The old panels were just removed, so the selection is moved to the new
					// display holding the same FCard reference. This keeps the selection across a
					// refresh.
					mDetailCard = panel.Card;
				}

				// set the card values on the card in the panel
				panel.SetCardData( entry.Value, equipped );
				
				// add item initializes the item
				mCardScrollList.AddItem( panel );
			}
		}

		// layout the columns
		mCardScrollList.LayoutColumns( mPickerScrollListSize, mSlotSize, FPageDeck.cNumColumns, false );
		mCardScrollList.SetScrollPosition( originalScrollPosition );

		// Re-applies the selection: the new display gets the glow and the info panel is refreshed.
		// A null selection shows an empty panel.
		SetupDetails( mDetailCard, false, FPlayer.Types.Human );

	}	
	
	public override void HandleAddedToStage()
	{
		// do the base handling
		base.HandleAddedToStage();
		
		// transition in the dialog
		TransitionIn( mDialog );

		// set the scroll position after the options are set
		mCardScrollList.SetScrollPosition( new Vector2( mCardScrollList.MaxScrollX, mCardScrollList.MinScrollY ) );
		
		// add listeners
		FApp.PlayerData.CardsUnlockedChangedEvent -= RefreshDeck;
		FApp.PlayerData.CardsUnlockedChangedEvent += RefreshDeck;

		//play the opening sound for this page
		FApp.SoundManager.PlaySoundSet("UI_CardMenu_Open");
	}
	
	public override void HandleRemovedFromStage()
	{
		// do the base handling
		base.HandleRemovedFromStage();
		
		// remove listeners
		FApp.PlayerData.CardsUnlockedChangedEvent -= RefreshDeck;

		// remove the hero info panel (it checks for its own changes, and since this object is pooled, it may show this player's
		// unlocks and cards on the next player)
		if ( mHeroInfoPanel != null )
		{
			mHeroInfoPanel.Refresh( null, null, true );
		}

		// remove the detail card
		mDetailCard = null;

		FApp.SoundManager.PlaySoundSet("UI_CardMenu_Close");
	
	}
	
	// process a request to transition out
	public override bool TransitionOut()
	{
		// transition out the dialog
		TransitionOut( mDialog );
		return true;
	}
	
	// the method to do the transition
	public void VoidTransitionOut()
	{
		// Parameterless void wrapper, so the transition can be queued as an FNodeActionCallMethod
		// callback.
		this.TransitionOut();
	}

	// this page will close and let the pages below it handle it if it cares
	public override bool HandleAndroidBackButton()
	{
		TransitionOut();

		// return that we handled the call
		return true;
	}
	
	// the callback for the colliders to close the deck
	protected void HandleScreenColliderRelease( FUICollider collider, FTouch touch )
	{
		// do the close actions
		DoClose();
	}

	// called when the user taps the realm civ button
	protected void HandleCivRealmSelect( FUIButton button, FTouch touch )
	{
		ChangeCiv( "Realm" );
	}
	
	/// <summary>
	/// Works only in pre-game, and refreshes the deck only when the human civ actually changes.
	/// </summary>
	protected void ChangeCiv( string civName )
	{
		if (! FApp.HUD.PagePreGame.On )
		{
			return;
		}
		FCiv lCiv = FApp.CivManager.GetCiv( civName );
		if( FApp.HUD.PagePreGame.GetHumanCiv() != lCiv )
		{
			FApp.HUD.PagePreGame.SetHumanCiv( lCiv );
			RefreshDeck();
		}
	}

	// a callback for the middle collider that keeps touches in the dialog
	protected void HandleColliderRelease( FUICollider collider, FTouch touch )
	{
		
	}
	
	/// <summary>
	/// Player data is saved first; the transition itself is queued as an action on the dialog
	/// rather than run immediately.
	/// </summary>
	public void DoClose()
	{
		// save the player data
		FApp.PlayerData.Save( true, null );
		
		// move the deck back to start position
		FNodeActionSequence seq = new FNodeActionSequence(
									new FNodeAction[]
									{
										new FNodeActionCallMethod( VoidTransitionOut, true ),
									}
								);

		mDialog.AddAction( seq );
	}
	
	/// <summary>
	/// Returns null when the list is missing or no panel holds this exact FCard reference.
	/// </summary>
	public FCardSlotPanel GetItemFromCard( FCard card )
	{
		if ( ( mCardScrollList == null ) || ( mCardScrollList.ListItems == null ) )
		{
			return null;			
		}
		for ( int i = 0; i < mCardScrollList.ListItems.Count; i++ )
		{
			FCardSlotPanel panel = (FCardSlotPanel)mCardScrollList.ListItems[ i ];
			if ( ( panel == null ) || ( panel.Card == null ) || ( panel.Card.Card == null ) )
			{
				continue;	
			}			
			
			if ( panel.Card.Card == card )
			{
				return panel;
			}
		}
		
		return null;
	}
	
	public void RefreshDetails()
	{
		if ( mDetailCard != null )
		{
			SetupDetails( mDetailCard, true, FPlayer.Types.Human );
		}
	}
	
	/// <summary>
	/// Moves the glow from the previous display to the new one. A null display, or one without card
	/// data, clears the info panel and ignores force.
	/// </summary>
	public void SetupDetails( FCardDisplay card, [Optional, DefaultParameterValue(false)] bool force, [Optional, DefaultParameterValue(FPlayer.Types.Human)] FPlayer.Types playerType )
	{
		//clear the previous value
		if (( mDetailCard != null ) && (mDetailCard != card))
		{
			mDetailCard.DisableGlow();		
		}
		
		// set the current value
		mDetailCard = card;
		if ( mDetailCard != null )
		{
			mDetailCard.EnableGlow();		
		}
		
		if ( mHeroInfoPanel == null )
		{
			return;
		}
		
		if ( ( card == null ) || ( card.Card == null ) )
		{
			mHeroInfoPanel.Refresh( null, FApp.PlayerData.MetamapPlayer, false );
		}
		else
		{
			mHeroInfoPanel.Refresh( card.Card, FApp.PlayerData.MetamapPlayer, force );
		}
	}
	
	/// <summary>
	/// Scrolls to the first panel holding the card. If none holds it, the selection becomes null
	/// but the panel still shows the card. The glow is not changed here.
	/// </summary>
	public void SetupHeroPanel( FCard card, [Optional, DefaultParameterValue(FPlayer.Types.Human)] FPlayer.Types playerType )
	{
		FCardDisplay cardDisplay = null;
		for ( int i = 0; i < mCardScrollList.ListItems.Count; i++ )
		{
			FCardSlotPanel panel = mCardScrollList.ListItems[ i ] as FCardSlotPanel;
			if ( ( panel != null ) && ( panel.Card.Card == card ) )
			{
				cardDisplay = panel.Card;
				mCardScrollList.ScrollToItem( panel );
				break;
			}
		}
		
		mDetailCard = cardDisplay;
		
		if ( mHeroInfoPanel == null )
		{
			return;
		}
		
		if ( card == null )
		{
			mHeroInfoPanel.Refresh( null, FApp.PlayerData.MetamapPlayer, false );
		}
		else
		{
			mHeroInfoPanel.Refresh( card, FApp.PlayerData.MetamapPlayer, false );
		}
	}

	/// <summary>
	/// outPos is always zero. Returns false only in pre-game when the card has no entry in
	/// CardsUnlocked; outside pre-game it just shows the details.
	/// </summary>
	public bool CardSelected( FCardDisplay card, out Vector2 outPos )
	{
		outPos = Vector2.zero;

		//clear the previous value
		if ( ( mDetailCard != null ) && (mDetailCard != card) )
		{
			mDetailCard.DisableGlow();		
		}
		
		// set the current value
		mDetailCard = card;

		FPlayer playerToUse = null;
		
		if ( FApp.HUD.PagePreGame.On )
		{
			// get the picker data
			playerToUse = FApp.HUD.PagePreGame.HumanPlayer;
			
			// A card that is already equipped is only shown in detail and is not equipped a second
			// time.
			if (playerToUse.EquippedCards.ContainsValue(card.Card))
			{
				SetupDetails( mDetailCard, false, FPlayer.Types.Human );

				FApp.SoundManager.PlaySoundSet("UI_VO_Slide_Out");
				
				return true;
			}
		}

		// setup the details view
		if ( playerToUse == null )
		{
			SetupDetails( mDetailCard, false, FPlayer.Types.Human );
		}
		else
		{
			FPlayerCard playerCard = null;
			// The unlock record is looked up by card name; without one, nothing is equipped and
			// the details are not refreshed.
			FApp.PlayerData.CardsUnlocked.TryGetValue( card.Card.Name, out playerCard );
			if ( playerCard == null )
			{
				return false;
			}

			// check if we should directly add the card
			int slotToAssignToCard = -1;
			
			// if we should add the new card to an open slot
			if ( slotToAssignToCard == -1 )
			{
				// go through the equipped cards and find a slot to use
				foreach ( KeyValuePair<int, FCard> pair in playerToUse.EquippedCards )
				{
					// use this slot if it is open and available
					if ( (pair.Value == null) && ( pair.Key < FApp.PlayerData.NumCardSlotsUnlocked ) )
					{
						slotToAssignToCard = pair.Key;
						break; // from the foreach loop
					}
				}
			}

			// confirm the card which will add it to the equip array
			if ( slotToAssignToCard >= 0 )
			{
				ConfirmCard( playerToUse, card.Card, slotToAssignToCard );
				
				return true;
			}

			//if the card wasn't equipped refresh the deck since some values might have changed
			RefreshDeck();

			FApp.SoundManager.PlaySoundSet("UI_VO_Slide_Out");
		}
		
		return true;
	}

	/// <summary>
	/// The card is equipped before the pre-game page is notified and the deck refreshed, so both
	/// see it as equipped.
	/// </summary>
	protected void ConfirmCard( FPlayer player, FCard card, int slot )
	{
		// add to the player data
		player.EquipCard( card, slot, -1 );
		
		// notify the menu so that if available slots are increased if we're only slightly growing the hand
		FApp.HUD.PagePreGame.EnableHumanCards( player, card );

		// to refresh the visual to show the card is equipped
		RefreshDeck();

		return;
	}
	
	/// <summary>
	/// Returns true only when, in pre-game, the card was equipped into a free unlocked slot; every
	/// other case returns false.
	/// </summary>
	public bool CardSelectedDoubleTap( FCardDisplay card, out Vector2 outPos )
	{
		outPos = Vector2.zero;

		FPlayer humanPlayer = null;
		if ( FApp.HUD.PagePreGame.On )
		{
			humanPlayer = FApp.HUD.PagePreGame.HumanPlayer;
		}
		else
		{
			if ( FApp.World != null )
			{
				humanPlayer = FApp.World.HumanPlayer;
			}
		}
		
		if ( FApp.HUD.PagePreGame.On && ( humanPlayer != null ) )
		{
			int slotToAssignToCard = -1;
			
			// if we should add the new card to an open slot
			if ( slotToAssignToCard == -1 )
			{
				// go through the equipped cards and find a slot to use
				foreach ( KeyValuePair<int, FCard> pair in humanPlayer.EquippedCards )
				{
					// use this slot if it is open and available
					if ( (pair.Value == null) && ( pair.Key < FApp.PlayerData.NumCardSlotsUnlocked ) )
					{
						slotToAssignToCard = pair.Key;
						break; // from the foreach loop
					}
				}
			}
			
			// confirm the card which will add it to the equip array
			if ( slotToAssignToCard >= 0 )
			{
				// add to the player data
				humanPlayer.EquipCard( card.Card, slotToAssignToCard, -1 );
				
				// notify the menu so that if available slots are increased if we're only slightly growing the hand
				// and the general is redrawn
				FApp.HUD.PagePreGame.UpdateDialogData();
				
				// to refresh the visual to show the unequipped card as available (since we only use the humanCard
				// not the unlocked cards from the menu)
				RefreshDeck();
				
				return true;
			}
		}
			
		return false;
	}
	
	/// <summary>
	/// Scrolls to the card's panel and shows the tap on it; does nothing if the card is not listed.
	/// </summary>
	public void TapCard( FCard card )
	{
		FCardDisplay cardDisplay = null;
		for ( int i = 0; i < mCardScrollList.ListItems.Count; i++ )
		{
			FCardSlotPanel panel = mCardScrollList.ListItems[ i ] as FCardSlotPanel;
			if ( ( panel != null ) && ( panel.Card.Card == card ) )
			{
				cardDisplay = panel.Card;
				mCardScrollList.ScrollToItem( panel );
				break;
			}
		}
		
		if ( cardDisplay != null )
		{
			ShowTap( Vector2.zero, cardDisplay, true );
		}
	}
}
