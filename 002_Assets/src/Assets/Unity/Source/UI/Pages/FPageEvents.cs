// This class implements the UI page that shows the event log
using System;
using System.Collections.Generic;
using UnityEngine;

using Valleza.Server;
using Valleza.Server.Data;

/// <summary>
/// Page listing attack reports from the server, with entries marked new when they come after the
/// last seen attack.
/// </summary>
public class FPageEvents : FUIPage
{
	// the width of the event log page
	protected const float cPageWidth = 550.0f;

	// the horizontal spacing between entries
	protected const float cEntryMarginX = 20.0f;

	// the vertical spacing between entries
	protected const float cEntryMarginY = 5.0f;

	// the height of each entry
	protected const float cEntryHeight = 180.0f;

	// the size of each event entry
	public Vector2 EntrySize
	{
		// Set in Layout; entries added before the first layout would be sized from a zero vector.
		get;
		set;
	}

	// the size of the list containing events (determined at runtime)
	protected Vector2 mEntryListSize = default( Vector2 );

	// The collider on the whole screen to capture and close
	protected FUICollider mScreenCollider = null;

	// the collider that holds this dialog together
	protected FUICollider mCollider = null;

	// the dialog node that all the dialog parts attach to
	protected FNode mDialog = null;
	
	// the root node of the event log dialog
	protected FNode mEventLogRootNode = null;

	// the background of the dialog
	protected FSlicedSprite mEventLogBG = null;

	// the close button
	protected FSlicedSprite mCloseTab = null;
	protected FUIButton mCloseButton = null;

	// Title text, in large font
	protected FLabel mTitle = null;

	// label displayed when there is nothing in the scroll list
	protected FLabel mNothingInList = null;
	
	// the list of event entries
	protected FUIScrollList mEntryList = null;

	// the list of event log entries
	protected List<FUIEventLogEntry> mEventLogEntries = new List<FUIEventLogEntry>();

	// the constructor
	public FPageEvents() : base( "PageEvents" )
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

	// lay out the elements
	public override void Layout( FNode.LayoutStyles style )
	{
		// do the base layout
		base.Layout( style );
		
		// calculate the size of the entire area
		float entireViewHeight = Futile.Screen.Height + FPageEvents.cEntryMarginX;
		// For example, a screen height of 640 gives an entire height of 660 and an entry list of
		// 510 by 530.
		mEntryListSize = new Vector2( 510.0f, entireViewHeight - 130.0f );
		
		// calculate the size of the whole event view
		EntrySize = new Vector2( mEntryListSize.x, FPageEvents.cEntryHeight );
		
		// create(if necessary) the screen collider--a collider the size of the screen, not attached to the dialog to capture touches that should close the deck
		if ( mScreenCollider == null )
		{
			mScreenCollider = new FUICollider( "ScreenCollider" );
			mScreenCollider.SignalRelease -= HandleScreenColliderRelease;
			mScreenCollider.SignalRelease += HandleScreenColliderRelease;
		}
		
		// set the collider size
		mScreenCollider.SetSize( Mathf.FloorToInt( Futile.Screen.Width ), Mathf.FloorToInt( Futile.Screen.Height ) );
		
		mScreenCollider.AddSimpleConstraintX( Futile.Screen.Width, null,
			FNode.Sides.LEFT, FNode.Sides.LEFT, 0.0f, FNode.ScaleControls.BOTH );
		mScreenCollider.AddSimpleConstraintY( Futile.Screen.Height, null,
			FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 0.0f, FNode.ScaleControls.BOTH );
		
		AddChild( mScreenCollider );
		
		// create(if necessary) the collider in the center--this one is for grabbing touches
		// that need to stay in the dialog view
		if ( mCollider == null )
		{
			mCollider = new FUICollider( "DialogCollider" );
			mCollider.SignalRelease -= HandleColliderRelease;
			mCollider.SignalRelease += HandleColliderRelease;
		}
		
		// set the collider size
		mCollider.SetSize( Mathf.FloorToInt(cPageWidth), Mathf.FloorToInt( entireViewHeight ) );
		mCollider.AddSimpleConstraintX( cPageWidth, null, FNode.Sides.LEFT, FNode.Sides.LEFT, 0.0f, FNode.ScaleControls.BOTH );
		mCollider.AddSimpleConstraintY( entireViewHeight, null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 0.0f,
			FNode.ScaleControls.BOTH );
		
		AddChild( mCollider );
		
		// create(if necessary) the dialog node--all the dialog parts attach to this node
		if ( mDialog == null )
		{
			mDialog = new FNode( "DialogRoot" );
		}
		
		mDialog.AddSimpleConstraintX( Futile.Screen.Width, null,
			FNode.Sides.HORIZONTAL_CENTER, FNode.Sides.HORIZONTAL_CENTER, 0.0f, FNode.ScaleControls.BOTH );
		mDialog.AddSimpleConstraintY( Futile.Screen.Height, null,
			FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 0.0f, FNode.ScaleControls.BOTH );
	
		AddChild( mDialog );
		
		// create(if necessary) the root node for the event log
		if ( mEventLogRootNode == null )
		{
			mEventLogRootNode = new FNode( "EventLogNode" );
		}
		
		mEventLogRootNode.AddSimpleConstraintX( cPageWidth, null, FNode.Sides.LEFT, FNode.Sides.LEFT, 0.0f,
			FNode.ScaleControls.BOTH );
		mEventLogRootNode.AddSimpleConstraintY( entireViewHeight, null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, -8.0f,
			FNode.ScaleControls.BOTH );		
		
		mDialog.AddChild( mEventLogRootNode );

		// create(if necessary) the event log background sliced sprite
		if ( mEventLogBG == null )
		{
			mEventLogBG = new FSlicedSprite( "EventLogBG", "VectorBox03.png", -1.0f );
		}
		
		// The background is a fixed 700 wide, starting 160 left of the root, so its right edge is
		// at 540. The 510-wide list then spans 10 to 520.
		mEventLogBG.AddSimpleConstraintX( 700.0f, null,
			FNode.Sides.LEFT, FNode.Sides.LEFT, -(150.0f + 10.0f), FNode.ScaleControls.BOTH );
		mEventLogBG.AddSimpleConstraintY( entireViewHeight, null,
			FNode.Sides.VERTICAL_CENTER, FNode.Sides.VERTICAL_CENTER, 0.0f, FNode.ScaleControls.BOTH );

		mEventLogRootNode.AddChild( mEventLogBG );
		
		// create(if necessary) the title sprite
		if ( mTitle == null )
		{
			mTitle = new FLabel( FHUD.DefaultTitleFontStyle, FLoc.GetString( "EventLog.Title" ), 48.0f );
		}

		mTitle.AddSimpleConstraintX( 502.0f, null, FNode.Sides.HORIZONTAL_CENTER, FNode.Sides.HORIZONTAL_CENTER, 0.0f, FNode.ScaleControls.BOTH );
		mTitle.AddSimpleConstraintY( 58.0f, null, FNode.Sides.TOP, FNode.Sides.TOP, -24.0f, FNode.ScaleControls.BOTH );

		mEventLogRootNode.AddChild( mTitle );
		
		// create the event list (if necessary)--this is a visual representation of the events from top to bottom
		if ( mEntryList == null )
		{
			mEntryList = new FUIScrollList( "EventLogList" );
			mEntryList.Initialize( mEntryListSize, FCardDisplay.cDisplaySize );
		}
		
		// the vertical space is decreased so that there's a little bit of content above and below the scroll view
		mEntryList.AddSimpleConstraintX( mEntryListSize.x, mEventLogBG,
			FNode.Sides.RIGHT, FNode.Sides.RIGHT, -FPageEvents.cEntryMarginX, FNode.ScaleControls.BOTH );
		mEntryList.AddSimpleConstraintY( mEntryListSize.y, mEventLogBG,
			FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 35.0f, FNode.ScaleControls.BOTH );
		mEventLogRootNode.AddChild( mEntryList );
		mEntryList.CanScrollX = false;
		mEntryList.CanScrollY = true;
		
		mEntryList.LayoutVertical( mEntryListSize, FCardDisplay.cDisplaySize );
		mEntryList.HandleResize();
		mEntryList.ClipToExtents = true;

		// create (if necessary) the "nothing in list" label
		if( mNothingInList == null )
		{
			mNothingInList = new FLabel( FHUD.DefaultFontStyle, 
				FLoc.GetString( "EventLog.NothingInList" ), 40.0f );
		}
		mNothingInList.AddSimpleConstraintX( 490.0f, mEntryList, FNode.Sides.HORIZONTAL_CENTER, FNode.Sides.HORIZONTAL_CENTER, 0.0f, FNode.ScaleControls.BOTH );
		mNothingInList.AddSimpleConstraintY( 200.0f, mEntryList, FNode.Sides.VERTICAL_CENTER, FNode.Sides.VERTICAL_CENTER, 0.0f, FNode.ScaleControls.BOTH );
		mEventLogRootNode.AddChild( mNothingInList );
		
		// Rebuilds the whole log on every layout.
		PopulateLog();

		ResizeChildren();
	}

	/// <summary>
	/// Only collects the entry; it reaches the scroll list in PopulateLog after sorting.
	/// </summary>
	public void AddLogEntry( FUIEventLogEntry entry )
	{
		entry.Initialize();
		
		entry.AddSimpleConstraintX( EntrySize.x, null, FNode.Sides.HORIZONTAL_CENTER, FNode.Sides.HORIZONTAL_CENTER, 0.0f, FNode.ScaleControls.BOTH );
		entry.AddSimpleConstraintY( EntrySize.y, null, FNode.Sides.VERTICAL_CENTER, FNode.Sides.VERTICAL_CENTER, 0.0f, FNode.ScaleControls.BOTH );
		mEventLogEntries.Add( entry );
	}
	
	public void PopulateLog()
	{
		// Clear out the event log
		ClearLog();

		// Without the server, no entries are added and the "nothing in list" label is shown.
		if ( FServer.EnableServer )
		{
			// Add attacks to log
			List<FAttackReport> attackReports = FServer.Player.NewAttacks;

			// Search for the most recently seen attack within new attacks, and don't use it.
			int lastSeenIndex = -1;
			if ( FUtil.Valid(FApp.PlayerData.LastSeenAttack)) {
				string tempString = string.Empty;
				// Searches backwards so the latest match wins. With 5 reports and a match at index
				// 2, only 3 and 4 are new. With no match or no valid marker, all of them are new.
				for(int i=attackReports.Count-1; i>=0; i--)	{
					if (FPlayerData.IsLastSeenAttack( FApp.PlayerData.LastSeenAttack, attackReports[i], out tempString)) {
						lastSeenIndex = i;
						break;
					}
				}
			}

			for ( int reportIndex = 0; reportIndex < attackReports.Count; ++reportIndex )
			{
				// Instantiate the local wrapper class
				FPageEvents.AttackEntryData attackEntry = new FPageEvents.AttackEntryData( attackReports[ reportIndex ] );
				attackEntry.newEntry = reportIndex > lastSeenIndex;
				
				AddLogEntry( new FUIEventLogAttackEntry( attackEntry, this, attackEntry.timestamp ) );

			}

			// Add recent attacks to log
			List<FAttackReport> recentAttacks = FServer.Player.RecentAttacks;
			
			for ( int recentAttack = 0; recentAttack < recentAttacks.Count; ++recentAttack )
			{
				// Instantiate the local wrapper class
				FPageEvents.AttackEntryData attackEntry = new FPageEvents.AttackEntryData( recentAttacks[ recentAttack ] );
				// Recent attacks are never marked new.
				attackEntry.newEntry = false;

				AddLogEntry( new FUIEventLogAttackEntry( attackEntry, this, attackEntry.timestamp ) );
				
			} // for recentAttacks

		} // If we're using the server
		
		// Add any entries in the log to the scroll list
		if ( mEventLogEntries.Count > 0 )
		{
			mNothingInList.Visible = false;
			
			// Sort uses the entries' own comparison, and Reverse flips it into descending order.
			// If the entry type is not comparable, Sort throws InvalidOperationException.
			mEventLogEntries.Sort();
			mEventLogEntries.Reverse();
			for ( int entry = 0; entry < mEventLogEntries.Count; entry++  )
			{
				if ( mEventLogEntries[ entry ] != null )
				{
					mEntryList.AddItem( mEventLogEntries[ entry ] );
				}
			}
			
			LayoutEntryList();
		}
		else
		{
			mNothingInList.Visible = true;
		}
	}

	protected void LayoutEntryList()
	{
		// figure out the size with the multirows so that the spacing gets taken into account in the scroll list
		Vector2 itemSize = EntrySize;
		// The margin is added to each row so spacing is part of the layout: 180 + 5 = 185 per
		// entry.
		itemSize.y += FPageEvents.cEntryMarginY;
		mEntryList.LayoutVertical( mEntryListSize, itemSize );
		mEntryList.HandleResize();
	}
	
	/// <summary>
	/// Clears the scroll list and the backing list together; requires Layout to have created
	/// mEntryList.
	/// </summary>
	public void ClearLog()
	{
		mEntryList.RemoveItems( true );
		mEventLogEntries.Clear();
	}

	public void DisableCollider()
	{
		
	}
	
	public override void HandleAddedToStage()
	{
		// do the base handling
		base.HandleAddedToStage();
		
		// transition in the dialog
		TransitionIn( mDialog );
		
		// set the scroll position after the options are set
		mEntryList.SetScrollPosition( new Vector2( mEntryList.MaxScrollX, mEntryList.MinScrollY ) );

		// ackonwledge all attacks in the event log for future marking as "new" events
		if ( FServer.Player.HaveNewAttacks ) {
			if ( FServer.Player.NewAttacks.Count > 0 ) {

				// Last seen attack
				string lastSeen = string.Empty;
				// Called only for its out value: the marker of the newest of the new attacks.
				FPlayerData.IsLastSeenAttack( FApp.PlayerData.LastSeenAttack, FServer.Player.NewAttacks[FServer.Player.NewAttacks.Count-1], out lastSeen );
				FApp.PlayerData.LastSeenAttack = lastSeen;
				FApp.PlayerData.Save( false, null );
			}
			FServer.Player.ClearNewAttacks();
		}
		
		//play the opening sound for this page
		FApp.SoundManager.PlaySoundSet("UI_CardMenu_Open");
	}
	
	public override void HandleRemovedFromStage()
	{
		// do the base handling
		base.HandleRemovedFromStage();
		
		//play the closing sound for this page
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

	// a callback for the middle collider that keeps touches in the dialog
	protected void HandleColliderRelease( FUICollider collider, FTouch touch )
	{
		
	}
	
	/// <summary>
	/// Unlike the deck page, no player data is saved on close.
	/// </summary>
	public void DoClose()
	{
		// move the deck back to start position
		FNodeActionSequence seq = new FNodeActionSequence(
									new FNodeAction[]
									{
										new FNodeActionCallMethod( VoidTransitionOut, true ),
									}
								);

		mDialog.AddAction( seq );
	}

	// define a local class that can be used for checking chronological timestamps contained in several data types
	public abstract class EntryData
	{
		public DateTime timestamp;
		// Whether or not this event is new to the player
		public bool newEntry;
	}

	// define the child entry types as needed
	// Defines attacks that can be reported in the event log page
	public class AttackEntryData : EntryData
	{
		public FAttackReport report;
		
		public AttackEntryData( FAttackReport attackreport )
		{
			this.report = attackreport;
			// A null report leaves timestamp at DateTime.MinValue.
			if ( report != null )
			{
				this.timestamp = report.EndUtc;
			}
		}
	}
}
