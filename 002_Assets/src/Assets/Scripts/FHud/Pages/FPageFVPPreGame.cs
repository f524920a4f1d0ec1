/*
 * Shows a modal pre-game dialog for one FVP level, with a play button and a paid button that swaps
 * the opponent. Layout builds the dialog and then fills the opponent area in one of three ways.
 * Levels 1 to 3 use a slotted server opponent, other levels use a server search, and a local fake
 * opponent is used when no server connection is established. mOpponents holds the opponent nodes
 * on show: ClearOpponents disposes them before each refill, and the play button forwards to the
 * first entry. The spinner stays up while a server request is pending, and the change-opponent
 * button is ignored during that time.
 */
using System.Collections.Generic;
using UnityEngine;
using Valleza.Server;
using Valleza.Server.Data;

public class FPageFVPPreGame : FUIPage
{
	////////////////////////////
	// Properties
	////////////////////////////

	protected int FVPLevel { get; set; }
	/// <summary>
	/// Set this before the page is added to the stage, because HandleAddedToStage derives FVPLevel
	/// from it.
	/// </summary>
	public string LevelName { get; set; }

	////////////////////////////
	// Class Constructor
	////////////////////////////

	public FPageFVPPreGame( string name ) : base( name )
	{
		// Initialize style constants
		TransitionDialogInEaseType = GoEaseType.ExpoOut;
		TransitionDialogOutEaseType = GoEaseType.SineIn;
		TransitionDialogInTime = 0.35f;
		TransitionDialogOutTime = 0.15f;
		TransitionFadeInTime = 0.35f;
		TransitionFadeOutTime = 0.15f;
		cLevelStartTopPatternColor = FUtil.FromHex( this.Color, "FFD16C" );
		cLevelStartTitleColor = FUtil.FromHex( this.Color, "4C260C" );
		DarkenLowerPages = true;
	}

	////////////////////////////
	// Member Variables
	////////////////////////////

	protected FUICollider mBackground;
	protected FNode mDialog;
	protected FSlicedSprite mDialogBackground;
	protected FLabel mTitle;
	protected FLabel mDescription;
	protected FUIIconAndTextButton mDiffOpponentsButton;
	protected FSprite mSpinner;
	protected FUIButton mPlayButton;
	static protected Vector2 cOpponentSize = new Vector2( 170.0f, 300.0f );
	static protected Vector2 cDialogSize = new Vector2( 630.0f, 570.0f );
	static protected Vector2 cDescriptionSize = new Vector2( 580.0f, 72.0f );
	static protected float cToggleButtonSize = 48.0f;
	protected string cLevelStartBackground = "VectorBox01.png";
	protected List<FNode> mOpponents;
	/// <summary>
	/// Number of opponents asked for in each server search; it also sets the starting x offset that
	/// centres the row.
	/// </summary>
	static protected int cNumOpponents = 1;
	protected Color cLevelStartScoreBackgroundColor;
	protected Color cLevelStartTopPatternColor;
	protected Color cLevelStartTitleColor;
	/// <summary>
	/// When true, levels 1 to 3 read the player's per-level opponent slot at index FVPLevel - 1
	/// instead of running a fresh search.
	/// </summary>
	private bool mEnableSlottedOpponents = true;


	////////////////////////////
	// Default Page Methods
	////////////////////////////

	public override void Initialize()
	{
		base.Initialize();
		DarkenLowerPages = true;

		TransitionStyle = FUIPage.TransitionStyles.ScalePosition;
		TransitionInPosition = new Vector2( 0.0f, 0.0f );
		TransitionOutPosition = new Vector2( 400.0f, 0.0f );
		Layout( FNode.LayoutStyles.None );
	}

	public override void Layout( FNode.LayoutStyles style )
	{
		base.Layout( style );

		// Add invisible button container to block the mission map button
		if( mBackground == null )
		{
			mBackground = new FUICollider( "MetaMapButtonOverlayCollider", false );
			mBackground.SignalPress += this.HandlePress;
		}
		// Size and constraints are reapplied on every Layout so the overlay follows the current
		// screen size; a press on it closes the dialog through HandlePress.
		mBackground.SetSize( Mathf.FloorToInt( Futile.Screen.Width ), Mathf.FloorToInt( Futile.Screen.Height ) );
		mBackground.AddSimpleConstraintX( Futile.Screen.Width, null, FNode.Sides.Middle, FNode.Sides.Middle );
		mBackground.AddSimpleConstraintY( Futile.Screen.Height, null, FNode.Sides.Center, FNode.Sides.Center );
		this.AddChild( mBackground );

		// Dialog
		Vector2 dialogSize = cDialogSize;

		if( mDialog == null )
		{
			mDialog = new FNode( "MetaMapButtonOverlay" );
		}
		mDialog.AddSimpleConstraintX( dialogSize.x, null, FNode.Sides.Middle, FNode.Sides.Middle );
		mDialog.AddSimpleConstraintY( dialogSize.y, null, FNode.Sides.Center, FNode.Sides.Center );
		this.AddChild( mDialog );

		// Background
		if( mDialogBackground == null )
		{
			mDialogBackground = new FSlicedSprite( "VectorBox06.png", -1.0f );
		}
		mDialogBackground.AddSimpleConstraintX( dialogSize.x, null, FNode.Sides.Middle, FNode.Sides.Middle );
		mDialogBackground.AddSimpleConstraintY( dialogSize.y, null, FNode.Sides.Center, FNode.Sides.Center );
		mDialog.AddChild( mDialogBackground );

		// Dragon
		FSprite dragon = new FSprite( "Dragon", FHUD.DragonSpriteName );
		dragon.AddSimpleConstraintX( FHUD.DragonSpriteSize.x, mDialogBackground, FNode.Sides.Right, FNode.Sides.Right, -FHUD.DragonSpriteOffset.x );
		dragon.AddSimpleConstraintY( FHUD.DragonSpriteSize.y, mDialogBackground, FNode.Sides.Bottom, FNode.Sides.Bottom, FHUD.DragonSpriteOffset.y );
		mDialog.AddChild( dragon );

		Vector2 diffOpponentsButtonSize = new Vector2( 250.0f, FHUD.DefaultButtonHeight );
		float buttonMargin = 7.0f;

		if ( mDiffOpponentsButton == null )
		{
			mDiffOpponentsButton = new FUIIconAndTextButton( "DiffOpponentsButton" );
			mDiffOpponentsButton.SetBackground( FHUD.DefaultButtonBGImage, true );
			// Removing the handler before adding it keeps it to a single subscription.
			mDiffOpponentsButton.HandleRelease -= this.HandleDiffOpponentsButton;
			mDiffOpponentsButton.HandleRelease += this.HandleDiffOpponentsButton;
		}
		
		mDiffOpponentsButton.AddSimpleConstraintX( diffOpponentsButtonSize.x, mDialogBackground, FNode.Sides.Middle, FNode.Sides.Right, -25.0f );
		mDiffOpponentsButton.AddSimpleConstraintY( diffOpponentsButtonSize.y, mDialogBackground, FNode.Sides.Bottom, FNode.Sides.Center, buttonMargin );
		mDiffOpponentsButton.AddIconAndLabel( "IconCurrencyGold.png", FLoc.GetString( "FVP.NewOpponent" ), 42.0f, FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, 16.0f, 8.0f );
		// The cost label is read from NewOpponentCost on each Layout, so it shows whatever the
		// cost is when the page is laid out.
		string diffOpponentsButtonText = FApp.PlayerVariables.NewOpponentCost.ToString();
		mDiffOpponentsButton.AddIconLabel( diffOpponentsButtonText, FHUD.DefaultStrokeFontStyle, 24.0f );
		mDialog.AddChild( mDiffOpponentsButton );

		// add Play Button
		if ( mPlayButton == null )
		{
			mPlayButton = new FUIButton( "PlayButton" );
			mPlayButton.SetBackground( FHUD.DefaultButtonBGImage, true );
			mPlayButton.HandleRelease -= this.HandlePlayButton;
			mPlayButton.HandleRelease += this.HandlePlayButton;
			mPlayButton.SetText( FLoc.GetString( "PlayButton" ), FHUD.DefaultButtonFontStyle, 36.0f, 14.0f );
		}
		mPlayButton.AddSimpleConstraintX( 250.0f, null, FNode.Sides.Middle, FNode.Sides.Left, 25.0f );
		mPlayButton.AddSimpleConstraintY( FHUD.DefaultButtonHeight, null, FNode.Sides.Bottom, FNode.Sides.Center, buttonMargin );
		mDialog.AddChild( mPlayButton );
		
		// FVPLevel here is whatever value was last assigned, so the branch depends on
		// HandleAddedToStage having set it for the current LevelName.
		if( FServer.HaveEstablished )
		{
			if ( mEnableSlottedOpponents && FVPLevel <= 3 )
			{
				InitSlotOpponent();
			}
			else
			{
				InitOpponents();
			}
		}
		else
		{
			InitFakeOpponent();
		}

		ResizeChildren();
	}

	protected void InitSlotOpponent()
	{
		// The slot index is zero-based, so level 1 reads slot 0; if the slot is empty, the
		// opponents already shown are left untouched.
		FCandidateOpponent opponent = FServer.Player.GetOpponent( FVPLevel - 1 );
		if ( opponent != null )
		{
			ClearOpponents();

			float smallMargin = 0.0f;
			FOpponent opp = new FOpponent( opponent );
			opp.Init( cOpponentSize );
			// Init gets the standard card size, but the constraints give the slotted opponent a
			// larger 550 by 500 area, aligned to the left edge of the change-opponent button.
			Vector2 newSize = new Vector2( 550.0f, 500.0f );
			opp.AddSimpleConstraintX( newSize.x, mDiffOpponentsButton, FNode.Sides.Left, FNode.Sides.Left, smallMargin );
			opp.AddSimpleConstraintY( newSize.y, null, FNode.Sides.Top, FNode.Sides.Top, -20.0f );
			mDialog.AddChild( opp );
			mOpponents.Add( opp );

			ResizeChildren();
		}

	}

	protected void InitOpponents()
	{
		ClearOpponents();
		// The spinner stays until the search callback turns it off.
		TurnOnSpinner();

		string townName = FFakeOpponent.FVPLevelToTownName( FVPLevel );

		FServer.Game.FindOpponents( cNumOpponents, townName,
		( Dictionary<string, FCandidateOpponent> opponents ) =>
		{
			if(opponents == null)
			{
				//timer has already fired
				return;
			}

			TurnOffSpinner();

			float bigMargin = 50.0f;
			float opponentMarginApart = cOpponentSize.x + 10.0f;
			// Centres the row: with cNumOpponents 1, floor(0.5) is 0, so the single card sits at x
			// 0; with 3, floor(1.5) is 1, giving -180, 0 and 180 for a spacing of 170 + 10.
			float opponentXPos = -Mathf.FloorToInt( cNumOpponents / 2.0f ) * opponentMarginApart;

			// Cards are placed left to right in the order the dictionary enumerates.
			foreach ( var opp in opponents )
			{
				FOpponent opponent = new FOpponent( opp.Value );
				opponent.Init( cOpponentSize );
				opponent.AddSimpleConstraintX( cOpponentSize.x, null, FNode.Sides.Middle, FNode.Sides.Middle, opponentXPos );
				opponent.AddSimpleConstraintY( cOpponentSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, bigMargin );
				mDialog.AddChild( opponent );
				mOpponents.Add( opponent );
				opponentXPos += opponentMarginApart;
			}
			ResizeChildren();
		} );
	}


	protected void InitFakeOpponent()
	{
		ClearOpponents();

		float bigMargin = 50.0f;

		// Falls back to "Anonymous" when the level info is missing or its FakeOccupier fails
		// FUtil.Valid.
		FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo( LevelName, false );
		string fakeOccupier = "Anonymous";
		if ( levelInfo != null && FUtil.Valid( levelInfo.FakeOccupier ) )
		{
			fakeOccupier = levelInfo.FakeOccupier;
		}
		FFakeOpponent opp = new FFakeOpponent( fakeOccupier, FVPLevel );
		opp.Init();
		// The fake card is pinned 50 in from the right edge and 50 up from the bottom.
		opp.AddSimpleConstraintX( cOpponentSize.x, null, FNode.Sides.Right, FNode.Sides.Right, -bigMargin );
		opp.AddSimpleConstraintY( cOpponentSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, bigMargin );
		mDialog.AddChild( opp );
		mOpponents.Add( opp );

		ResizeChildren();
	}

	public void ClearOpponents()
	{
		// The list is created lazily here; each Init path calls this before adding, so mOpponents
		// exists whenever an opponent is added.
		if ( mOpponents == null )
		{
			mOpponents = new List<FNode>();
		}
		else
		{
			// Walks backwards, detaching each node from its parent and disposing it, then empties
			// the list so it can be reused.
			for ( int i = mOpponents.Count - 1 ; i >= 0 ; i-- )
			{
				mOpponents[i].RemoveFromContainer();
				mOpponents[i].Dispose();
				mOpponents[i] = null;
			}
			mOpponents.Clear();
		}
	}

	public override void HandleAddedToStage()
	{
		// Turns off the meta map's info popups while this dialog is up.
		if(FApp.HUD.PageMetaMap != null)
		{
			FApp.HUD.PageMetaMap.DisableInfoPopups();
		}

		// Tests the substrings 002 to 006 in order, and the first match wins: "Level_004" gives 4.
		// A null name or a name with no match gives level 1.
		if ( ( LevelName != null ) && ( LevelName.Contains( "002" ) ) )
		{
			FVPLevel = 2;
		}
		else if ( ( LevelName != null ) && ( LevelName.Contains( "003" ) ) )
		{
			FVPLevel = 3;
		}
		else if ( ( LevelName != null ) && ( LevelName.Contains( "004" ) ) )
		{
			FVPLevel = 4;
		}
		else if ( ( LevelName != null ) && ( LevelName.Contains( "005" ) ) )
		{
			FVPLevel = 5;
		}
		else if ( ( LevelName != null ) && ( LevelName.Contains( "006" ) ) )
		{
			FVPLevel = 6;
		}
		else
		{
			FVPLevel = 1;
		}
		base.HandleAddedToStage();
		// The dialog animates in after the base page handling has run.
		TransitionIn( mDialog );
	}

	protected void TurnOnSpinner()
	{
		if ( mSpinner == null )
		{
			mSpinner = new FSprite( "UIGear.png" );
			// Turns the gear 360 degrees every 1.5 seconds, wrapped in a repeat action with a
			// count of -1.
			mSpinner.AddAction(
				new FNodeActionRepeat(
					-1,
					new FNodeActionTweenPropertyByFloat( 1.5f, "Rotation", 360.0f, GoEaseType.Linear )
				)
			);
		}
		mSpinner.AddSimpleConstraintX( 64.0f, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f );
		mSpinner.AddSimpleConstraintY( 64.0f, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f );
		mDialog.AddChild( mSpinner );
	}

	protected void TurnOffSpinner( bool fromTimeout = false )
	{
		if ( mSpinner == null )
		{
			return;
		}
		mSpinner.RemoveFromContainer();
		// Dropping the reference means the next TurnOnSpinner builds a fresh gear.
		mSpinner = null;
		if ( fromTimeout )
		{
			// Only the timeout path resizes the dialog after the spinner is removed.
			mDialog.ResizeChildren();
		}

	}

	protected void HandleBackButton( FUIButton button, FTouch touch )
	{
		FApp.SoundManager.PlaySoundSet( "UIButton" );
		TransitionOut( mDialog );
	}

	protected void HandleDiffOpponentsButton( FUIButton button, FTouch touch )
	{
		FApp.SoundManager.PlaySoundSet( "UIButton" );
		// While a server request is pending, the press only plays the click sound.
		if(HasChild(mSpinner))
			return;

		bool goldWaived = false; //See if user doesn't have to gold to do this
		// With goldWaived false, the player's gold alone decides whether the swap goes ahead.
		if ( goldWaived || FApp.PlayerData.Gold >= FApp.PlayerVariables.NewOpponentCost )
		{
			if ( !goldWaived )
			{
				// The cost is deducted before any replacement request runs.
				FApp.PlayerData.SpendResource( FApp.ResourceManager.ResourceIDs.Gold, FApp.PlayerVariables.NewOpponentCost );
			}
			if ( FServer.HaveEstablished )
			{
				if ( mEnableSlottedOpponents && FVPLevel <= 3 )
				{
					ClearOpponents();
					TurnOnSpinner();
					// Asks the server to refill this level's slot. On success the slot is read
					// again; when nothing is found, the opponent area cleared above stays empty.
					FServer.Player.ReplaceOpponent( FVPLevel - 1, ( bool found ) =>
					{
						TurnOffSpinner();
						if ( found )
						{
							InitSlotOpponent();
							ResizeChildren();
						}
					} );
				}
				else
				{
					InitOpponents();
				}
			}
			else
			{
				InitFakeOpponent();
			}
		}
		else
		{
			// Without enough gold nothing is spent, and an error message is shown instead.
			CenterScreenMessage( FLoc.GetString( "FVP.NewOpponent.NotEnoughGold" ), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration );
		}

	}

	protected void DiffOpponentsPurchaseComplete()
	{
		// Deducts the new-opponent cost; when no server connection is established, it then rolls a
		// new local fake opponent.
		FApp.PlayerData.SpendResource( FApp.ResourceManager.ResourceIDs.Gold, FApp.PlayerVariables.NewOpponentCost );

		// Generate a new training opponent instead of going to matchmaking
		if ( FServer.HaveEstablished )
		{
		}
		else
		{
			InitFakeOpponent();
		}
	}

	public override bool TransitionOut()
	{
		// Runs the page's own transition, then animates the dialog out and returns the base
		// result.
		bool returnBack = base.TransitionOut();
		TransitionOut( mDialog );

		return returnBack;
	}

	protected void HandlePress( FUICollider collider, FTouch touch )
	{
		TransitionOut( mDialog );
	}

	public override bool HandleAndroidBackButton()
	{
		// Closes the dialog through the same transition as the overlay press and returns true.
		TransitionOut( mDialog );
		return true;
	}

	protected void HandlePlayButton( FUIButton button, FTouch touch )
	{
		// Play is forwarded to the first opponent, whether it is a server FOpponent or a local
		// FFakeOpponent; with no opponents, or a node of another type, nothing happens.
		if ( mOpponents != null && mOpponents.Count > 0 )
		{
			FOpponent opponent = mOpponents[0] as FOpponent;
			if ( opponent != null )
			{
				opponent.HandlePlayButton( button, touch );
			}
			else
			{
				FFakeOpponent fakeOpponent = mOpponents[0] as FFakeOpponent;
				if ( fakeOpponent != null )
				{
					fakeOpponent.HandlePlayButton( button, touch );
				}
			}
		}
	}
}
