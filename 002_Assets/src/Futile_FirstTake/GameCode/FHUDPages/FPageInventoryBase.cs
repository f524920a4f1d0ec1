/*
 * Shows a modal inventory dialog and ties its closing and highlighting to the story popup's
 * tutorial steps. Initialize sets a slide-down transition and then calls Layout, which creates
 * each node once, keeps it in a field, and sets its size and placement constraints on every call.
 * A full-screen collider and the close button both lead to TransitionOut on the dialog node, but
 * while the story popup shows a step that names a button, only that button's input is accepted.
 * When the page reaches the stage, the named child is found and bounced every two seconds until
 * the story advances or the page leaves.
 */
using UnityEngine;

public class FPageInventoryBase : FUIPage
{
	protected FUICollider mBackgroundCollider;
	protected FUICollider mDialogCollider;
	protected FNode mDialog;
	protected FSlicedSprite mBackground;
	protected FLabel mTitle;
	protected FLabel mDescription;
	protected FSprite mDragon;
	protected FUIButton mCloseButton;
	protected float mBounceTimer = 0.0f;
	protected FNode mBounceNode = null;

	/// <summary>
	/// The new modifier hides an inherited member with the same name; this class reads its own
	/// 2-second value.
	/// </summary>
	new protected static float cTimeBetweenBounces = 2.0f;
	
	/// <summary>
	/// Base dialog size in points that Layout uses for the collider, the dialog node, the
	/// background and the title and description widths.
	/// </summary>
	protected Vector2 mDialogSize = new Vector2(900.0f, 690.0f);

	/// <summary>
	/// Computed in Layout from mStyle and mDialogSize, so it is only meaningful after Layout has
	/// run.
	/// </summary>
	protected Vector2 mTitleItemSize = Vector2.zero;

	protected FPageOkDialog.Styles mStyle;

	protected FNode mFancyNode;
	protected FSlicedSprite mFancyTitleBG;
	protected FNode mFancyAnchorNode;
	protected FSprite mFancyItemLeft;
	protected FSprite mFancyItemRight;

	/// <summary>
	/// The parameterless constructor chains to the named one, so both give the page the same
	/// default name.
	/// </summary>
	public FPageInventoryBase () : this("PageInventoryBase") { }
	public FPageInventoryBase (string pageName = "PageInventoryBase") : base (pageName) { }
	
	public override void Initialize ()
	{
		base.Initialize();
		
		this.TransitionDialogInTime = .25f;
		this.TransitionDialogOutTime = .25f;
		this.TransitionStyle = FUIPage.TransitionStyles.Position;
		this.TransitionInPosition = new Vector2(0.0f, 0.0f);
		// Slides out to half the screen height plus 400 below the centre, which is far enough for
		// the 690-point dialog to move fully off screen.
		this.TransitionOutPosition = new Vector2(0.0f, -(Futile.Screen.HalfHeight + 400.0f));
		this.DarkenLowerPages = false;
		
		// The layout is requested as Delayed, after the transition settings above are set.
		this.Layout(FNode.LayoutStyles.Delayed);
	}

	public override void Layout (FNode.LayoutStyles style)
	{
		base.Layout(style);
		
		if(mBackgroundCollider == null)
		{ mBackgroundCollider = new FUICollider( "InventoryCollider", false); }
		// Removing the handler before adding it keeps one subscription however often Layout runs;
		// this also restores the handler that HandleBackgroundTapStart removes.
		mBackgroundCollider.SignalPress -= HandleBackgroundTapStart;
		mBackgroundCollider.SignalPress += HandleBackgroundTapStart;
		mBackgroundCollider.SetSize( Futile.Screen.Width, Futile.Screen.Height);
		mBackgroundCollider.AddSimpleConstraintX( Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Independent);
		mBackgroundCollider.AddSimpleConstraintY( Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.Independent);
		AddChild( mBackgroundCollider);
		
		if(mDialogCollider == null)
		{ 
			mDialogCollider = new FUICollider( "DialogCollider", false); 
			mDialogCollider.SignalPress -= HandleDialogColliderPress;
			mDialogCollider.SignalPress += HandleDialogColliderPress;
		}
		mDialogCollider.AddSimpleConstraintX( mDialogSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Independent);
		mDialogCollider.AddSimpleConstraintY( mDialogSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.Independent);
		AddChild( mDialogCollider);
		
		if(mDialog == null)
		{ mDialog = new FNode("InventoryDialog"); }
		mDialog.AddSimpleConstraintX( mDialogSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Independent);
		mDialog.AddSimpleConstraintY( mDialogSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.Independent);
		AddChild( mDialog);
		
		if(mBackground == null)
		{ mBackground = new FSlicedSprite("InventoryBackground", "VectorBox06.png", -1); }
		mBackground.AddSimpleConstraintX( mDialogSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.Independent);
		if( mStyle == FPageOkDialog.Styles.Fancy)
		{ mBackground.AddSimpleConstraintY( (mDialogSize.y * 0.87f), null, FNode.Sides.Bottom, FNode.Sides.Bottom, 0, FNode.ScaleControls.Independent); }
		else
		{ mBackground.AddSimpleConstraintY( mDialogSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.Independent); }
		mDialog.AddChild( mBackground);
		
		if(mDragon == null)
		{ mDragon = new FSprite("Dragon", FHUD.DragonSpriteName); }
		mDragon.AddSimpleConstraintX( FHUD.DragonSpriteSize.x, mBackground, FNode.Sides.Right, FNode.Sides.Right, -FHUD.DragonSpriteOffset.x, FNode.ScaleControls.Independent);
		mDragon.AddSimpleConstraintY( FHUD.DragonSpriteSize.y, mBackground, FNode.Sides.Bottom, FNode.Sides.Bottom, FHUD.DragonSpriteOffset.y, FNode.ScaleControls.Independent);
		mDialog.AddChild( mDragon );

		if( mStyle == FPageOkDialog.Styles.Fancy)
		{  mTitleItemSize = new Vector2((mDialogSize.x * 0.3925f), 80.0f); }
		else
		{ mTitleItemSize = new Vector2( mDialogSize.x - 48.0f, 70.0f); }

		float titleCharacterWidth = mTitleItemSize.x;
		if( mStyle == FPageOkDialog.Styles.Fancy )
		{
			if(mFancyNode == null)
			{ mFancyNode = new FNode("FancyStuff"); }
			mFancyNode.AddSimpleConstraintX( mDialogSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Independent);
			mFancyNode.AddSimpleConstraintY( mTitleItemSize.y, mBackground, FNode.Sides.Top, FNode.Sides.Bottom, -10.0f, FNode.ScaleControls.Independent);
			mDialog.AddChild( mFancyNode);
			
			if( mFancyAnchorNode == null)
			{ mFancyAnchorNode = new FNode("FancyAnchorNode"); }
			mFancyAnchorNode.AddSimpleConstraintX( titleCharacterWidth, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Independent);
			mFancyAnchorNode.AddSimpleConstraintY( mTitleItemSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Independent);
			mFancyNode.AddChild( mFancyAnchorNode);
			
			if( mFancyItemLeft == null)
			{ mFancyItemLeft = new FSprite("FancyItemLeft", "SwordHeader.png"); }
			mFancyItemLeft.AddSimpleConstraintX( 198.0f, mFancyAnchorNode, FNode.Sides.Left, FNode.Sides.Right, 10.0f, FNode.ScaleControls.Independent);
			mFancyItemLeft.AddSimpleConstraintY( 128.0f, mFancyAnchorNode, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Independent);
			mFancyNode.AddChild( mFancyItemLeft);
			
			if( mFancyItemRight == null)
			{ mFancyItemRight = new FSprite("FancyItemRight", "SwordHeader.png"); }
			// The right sword reuses the left sword's image, flipped horizontally.
			mFancyItemRight.FlipSprite(true, false);
			mFancyItemRight.AddSimpleConstraintX( 198.0f, mFancyAnchorNode, FNode.Sides.Right, FNode.Sides.Left, -10.0f, FNode.ScaleControls.Independent);
			mFancyItemRight.AddSimpleConstraintY( 128.0f, mFancyAnchorNode, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Independent);
			mFancyNode.AddChild( mFancyItemRight);
			
			if( mFancyTitleBG == null)
			{ mFancyTitleBG = new FSlicedSprite("VectorBox04.png", -1); }
			mFancyTitleBG.AddSimpleConstraintX( titleCharacterWidth, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Independent);
			mFancyTitleBG.AddSimpleConstraintY( mTitleItemSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Independent);
			mFancyNode.AddChild(mFancyTitleBG);
		}
			
		if(mTitle == null)
		{
			mTitle = new FLabel( FHUD.DefaultTitleFontStyle, FLoc.GetString("Inventory.Title"), 64.0f);
			mTitle.JustificationY = FNode.Sides.Middle;
		}
		// The null check on mFancyNode guards against anchoring the title to mFancyTitleBG when
		// the fancy nodes were not built.
		if( (mStyle == FPageOkDialog.Styles.Fancy) && (mFancyNode != null) )
		{
			// Fancy title is 60 points narrower than its banner: 353.25 − 60 = 293.25.
			mTitle.AddSimpleConstraintX( titleCharacterWidth - 60.0f, mFancyTitleBG, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Independent);
			mTitle.AddSimpleConstraintY( mTitleItemSize.y, mFancyTitleBG, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Independent);
			mFancyNode.AddChild(mTitle);
		}
		else
		{
			mTitle.AddSimpleConstraintX( mTitleItemSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Independent);
			mTitle.AddSimpleConstraintY( mTitleItemSize.y, null, FNode.Sides.Top, FNode.Sides.Top, -20.0f, FNode.ScaleControls.Independent);
			mDialog.AddChild(mTitle);
		}
		
		if(mDescription == null)
		{ mDescription = new FLabel( FHUD.DefaultFontStyle, FLoc.GetString("Inventory.Description"), 24.0f); }
		// Description width is 900 − 98 = 802; it sits below the fancy banner or below the plain
		// title, depending on the style.
		mDescription.AddSimpleConstraintX( mDialogSize.x - 98.0f, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Independent);
		if( mStyle == FPageOkDialog.Styles.Fancy)
		{ mDescription.AddSimpleConstraintY( 32.0f, mFancyNode, FNode.Sides.Bottom, FNode.Sides.Top, -20.0f, FNode.ScaleControls.Independent); }
		else
		{ mDescription.AddSimpleConstraintY( 32.0f, mTitle, FNode.Sides.Bottom, FNode.Sides.Top, 0.0f, FNode.ScaleControls.Independent); }
		mDialog.AddChild( mDescription);
		
		if(mCloseButton == null)
		{ 
			mCloseButton = new FUIButton("Close"); 
			mCloseButton.SetBackground("Crossmark.png");
			mCloseButton.HandleRelease -= HandleCloseButton;
			mCloseButton.HandleRelease += HandleCloseButton;
		}
		// A 48 × 48 button inset 20 points from the background's top-right corner.
		mCloseButton.AddSimpleConstraintX( 48, mBackground, FNode.Sides.Right, FNode.Sides.Right, -20.0f, FNode.ScaleControls.Independent);
		mCloseButton.AddSimpleConstraintY( 48, mBackground, FNode.Sides.Top, FNode.Sides.Top, -20.0f, FNode.ScaleControls.Independent);
		mDialog.AddChild( mCloseButton);
	}
	
	protected void HandleBackgroundTapStart( FUICollider collider, FTouch touch)
	{
		// A story step that names a button waits for that button, so a background tap must not
		// close the dialog.
		if( FApp.HUD.PageStoryPopup.On)
		{
			FStoryEvent storyEvent = FApp.HUD.PageStoryPopup.GetCurrentStory();
			if(storyEvent != null)
			{
				if(FUtil.Valid(storyEvent.ButtonName))
				{ return; }
			}
		}
		
		TransitionOut( mDialog);
		// Unsubscribing stops further taps from starting another close while the page slides out.
		mBackgroundCollider.SignalPress -= HandleBackgroundTapStart;
	}
	
	protected void HandleDialogColliderPress( FUICollider dialog, FTouch touch)
	{ }

	protected override void OnCompleteTransitionIn (AbstractGoTween tween)
	{
		base.OnCompleteTransitionIn (tween);
		
		// The story popup is moved above this page and undarkened so it stays readable after the
		// dialog slides in.
		if( FApp.HUD.PageStoryPopup.On)
		{ 
			FApp.HUD.PageStoryPopup.MoveToTop();
			FApp.HUD.PageStoryPopup.UnDarken();
		}
	}

	protected virtual void HandleCloseButton( FUIButton button, FTouch touch)
	{
		if( FApp.HUD.PageStoryPopup.On)
		{ 
			// During a story, Close only works when it is the expected button and the story can
			// advance; the story advances before the dialog starts to close.
			if( FApp.HUD.PageStoryPopup.IsMatchingButtonInput( button.Name) == true)
			{ 
				if( FApp.HUD.PageStoryPopup.CanAdvanceStory())
				{ FApp.HUD.PageStoryPopup.AdvanceStory();}
				else
				{ return; }
			}
			else
			{ return; }
		}
		
		TransitionOut( mDialog );
	}
	
	public override void HandleAddedToStage ()
	{
		base.HandleAddedToStage ();
		// The bounce target is looked up each time the page is added to the stage, because the
		// current story step may have changed.
		FindBounceNode();
	}
	
	protected void FindBounceNode()
	{
		if( FApp.HUD.PageStoryPopup.On)
		{
			FStoryEvent storyEvent = FApp.HUD.PageStoryPopup.GetCurrentStory();
			if(storyEvent != null)
			{
				if(FUtil.Valid(storyEvent.ButtonName))
				{ 
					// Removing before adding keeps one StoryAdvanced subscription across repeated
					// lookups.
					FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleStoryAdvanced;
					FApp.HUD.PageStoryPopup.StoryAdvanced += HandleStoryAdvanced;
					
					mBounceNode = FindChildWithName( storyEvent.ButtonName, true);
					if( mBounceNode != null)
					{ mBounceTimer = cTimeBetweenBounces; }
				}
			}
		}
	}
	
	public void HandleStoryAdvanced(FStoryEvent storyEvent)
	{
		// The old target is cleared first, so a step with no matching child leaves nothing
		// bouncing.
		mBounceNode = null;
		// A null event means no step follows, so the page stops listening; otherwise it looks for
		// the new step's button.
		if( storyEvent == null)
		{ FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleStoryAdvanced; }
		else
		{ FindBounceNode(); }
	}

	protected override void HandleUpdate ()
	{
		base.HandleUpdate ();
		
		if( mBounceNode != null)
		{
			// Counts down in real frame time; at 60 fps the target bounces about every 120 frames,
			// and the timer resets to 2 rather than carrying any overshoot.
			mBounceTimer -= Time.deltaTime;
			if(mBounceTimer <= 0.0f)
			{
				mBounceNode.Bounce();
				mBounceTimer = cTimeBetweenBounces;
			}
		}
	}
	
	public override	bool TransitionOut ()
	{
		// Unsubscribes before closing so story advances after the page has left do not start
		// bouncing again.
		FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleStoryAdvanced;
		
		FApp.SoundManager.PlaySoundSet("UI_VO_Slide_Out");
		
		TransitionOut( mDialog);
		// Clearing the target stops HandleUpdate from bouncing nodes during and after the
		// slide-out.
		mBounceNode = null;
		return base.TransitionOut ();
	}
}
