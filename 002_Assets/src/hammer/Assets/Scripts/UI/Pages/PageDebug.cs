using System;

using FutileParticle;
using UnityEngine;
using ValviLix;

/**
 * Debug page that shows the bug button and the FPS display.
 */
public class FPageDebug : FUIPage, FSingleTouchableInterface
{		
	/**
	 * Internal enumeration used to identify the location of the debug button.
	 */
	protected enum BugButtonAnchorLocations
	{
		Game,
		PreGame,
		MainMenu,
		Options,
		MetaGame,
		Crafting,
		Heroes,
		WorkOrder,
		/// <summary>
		/// Other is both the starting anchor and the fallback for any top page not listed in
		/// HandleUpdate.
		/// </summary>
		Other
	}
	
	/** Time in seconds between FPS updates. */
	protected float 				updateInterval 			= 0.5f;
	
	/** Accumulated frame time. */
	protected float 				accum;
	
	/** Frame at the last reset. */
	protected int					frames;
	
	/** Time in seconds remaining until the FPS data is to be updated. */
	protected float 				timeleft;	
	
	/** Current time in seconds */
	protected float 				lastTime;

	/** The bug button */
	protected FUIButton				mBugButton				= null;

	/** The FPS display node */
	protected FNode					mFPSDisplay				= null;

	/** The debug area text */
	protected FLabel				mFPSText 				= null;

	/** The debug area background */
	protected FSlicedSprite			mFPSBackground 			= null;
	
	/// <summary>
	/// Offline badge and its background, created only when first needed.
	/// </summary>
	protected FSlicedSprite			mOfflineBG				= null;
	protected FLabel				mOfflineText			= null;

	/** The shift toggle button */
	protected FUIToggleButton		mShiftButton			= null;

	/** Timelapse buttons */
	protected FUIButton				mTimeLapse1Button		= null;
	protected FUIButton				mTimeLapse2Button		= null;

	/** The spans to use when fast forwarding */
	protected static TimeSpan cSpan1 = new TimeSpan(1, 0, 0);
	/// <summary>
	/// The three-argument TimeSpan is hours, minutes, seconds (1 hour). The four-argument one is
	/// days, hours, minutes, seconds (1 day). These match the "+1 hour" and "+1 day" button labels.
	/// </summary>
	protected static TimeSpan cSpan2 = new TimeSpan(1, 0, 0, 0);
	
	/** Where the debug button is currently anchored in relation to the screen. */
	protected BugButtonAnchorLocations	mBugButtonAnchor	= BugButtonAnchorLocations.Other;
	
	/**
	 * Gets whether or not the shift button has been toggle on.
	 */
	public bool IsShiftToggledOn
	{
		get
		{
			if (mShiftButton != null)
			{
				// With no shift button, shift always reads as off.
				return mShiftButton.Checked;
			}
			
			return false;
		}
	}
	
	/**
	 * Base constructor
	 */	
	public FPageDebug(string name) : base(name)
	{
	}
	
	/**
	 * Called to initialize this instance.
	 */
	public override void Initialize()
	{
		base.Initialize();
		
		LayoutStyle = LayoutStyles.Manual;

		CheckLayout();
	}

	/**
	 * Called to layout this instance based on screen metrics.
	 *
	 * style - provide LayoutStyles.Default to layout automatically.
	 */	
	public override void Layout(FNode.LayoutStyles style)
	{
		base.Layout(style);

		// Layout can run more than once, so each node is created only the first time. Its
		// constraints are re-added and it is re-attached on every pass.
		if (mBugButton == null)
		{
			mBugButton = new FUIButton("Bug");
			mBugButton.SetBackground("VectorBox03.png", 48.0f, 48.0f, String.Empty);
			mBugButton.SetForeground("Debug.png", 36.0f, 36.0f, 1.0f);
			mBugButton.Color = FUtil.FromHex(this.Color, "bbbbbb");
			
			// Removing before adding keeps a single subscription, even if this block ever runs
			// again for the same button.
			mBugButton.HandleRelease -= HandleBugButton;
			mBugButton.HandleRelease += HandleBugButton;
		}
		
		// Every layout puts the button back at Other, even when another anchor was active. The
		// next HandleUpdate moves it to the spot for the top page, because mBugButtonAnchor no
		// longer matches.
		AnchorBugButtonOther();
		AddChild(mBugButton);
		
		if (mFPSDisplay == null)
		{
			mFPSDisplay = new FNode();
		}
		
		mFPSDisplay.AddSimpleConstraintX(128.0f, null, FNode.Sides.Right, FNode.Sides.Right, 0.0f);
		mFPSDisplay.AddSimpleConstraintY(64.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 0.0f);
	
		AddChild(mFPSDisplay);
		
		if (mFPSBackground == null)
		{
			mFPSBackground = new FSlicedSprite("BlackSquare.png");
			mFPSBackground.Color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		}
		
		mFPSBackground.AddSimpleConstraintX(128.0f, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
		mFPSBackground.AddSimpleConstraintY(64.0f, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
		
		mFPSDisplay.AddChild(mFPSBackground);
		
		if (mFPSText == null)
		{
			mFPSText = new FLabel(FHUD.DefaultFontStyle, "FPS <>", 18.0f);
			mFPSText.Justify(FNode.Sides.Right, FNode.Sides.Middle);
		}
		
		// The label is 8 points narrower than the 128 display and centred in it, which leaves a
		// 4-point margin on each side. Right-justified text therefore ends 4 points from the
		// screen's right edge.
		mFPSText.AddSimpleConstraintX(128.0f - 8.0f, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
		mFPSText.AddSimpleConstraintY(64.0f, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
		mFPSDisplay.AddChild(mFPSText);

		FFPSGraph.PageDebugInit(this);
		
		ResizeChildren();
	}
	
	/**
	 * Moves the bug button to the in-game position.
	 */
	protected void AnchorBugButtonGame()
	{
		if (mBugButton != null)
		{
			mBugButton.AddSimpleConstraintX(48.0f, null, FNode.Sides.Center, FNode.Sides.Center, FApp.HUD.PageGame.DebugButtonPosition.x);
			mBugButton.AddSimpleConstraintY(48.0f, null, FNode.Sides.Middle, FNode.Sides.Middle, FApp.HUD.PageGame.DebugButtonPosition.y);
			
			mBugButtonAnchor = BugButtonAnchorLocations.Game;
			mBugButton.HandleResize();
		}
		
	}
	
	/**
	 * Moves the bug button to the off-to-the-side position.
	 */
	public void AnchorBugButtonOther()
	{
		if (mBugButton != null)
		{
			mBugButton.AddSimpleConstraintX(48.0f, null, FNode.Sides.Right, FNode.Sides.Right, -FHUD.DefaultButtonHeight - 26.0f);
			mBugButton.AddSimpleConstraintY(48.0f, null, FNode.Sides.Top, FNode.Sides.Top, -94.0f);
			
			mBugButtonAnchor = BugButtonAnchorLocations.Other;
			mBugButton.HandleResize();
		}
		
	}
	
	/**
	 * Moves the bug button to the crafting location.
	 */
	public void AnchorBugButtonCrafting()
	{
		if (mBugButton != null)
		{
			mBugButton.AddSimpleConstraintX(48.0f, null, FNode.Sides.Right, FNode.Sides.Right, -FHUD.DefaultButtonHeight - 26.0f);
			mBugButton.AddSimpleConstraintY(48.0f, null, FNode.Sides.Top, FNode.Sides.Top, -124.0f);
			
			mBugButtonAnchor = BugButtonAnchorLocations.Crafting;
			mBugButton.HandleResize();
		}
		
	}
	
	/**
	 * Moves the bug button to the pre-game position.
	 */
	public void AnchorBugButtonPreGame()
	{
		if (mBugButton != null)
		{
			mBugButton.AddSimpleConstraintX(48.0f, null, FNode.Sides.Right, FNode.Sides.Right, -20.0f);
			mBugButton.AddSimpleConstraintY(48.0f, null, FNode.Sides.Top, FNode.Sides.Top, -12.0f);
			
			mBugButtonAnchor = BugButtonAnchorLocations.PreGame;
			mBugButton.HandleResize();
		}
	}
	
	/**
	 * Moves the bug button to the meta-game position.
	 */
	public void AnchorBugButtonMetaGame()
	{
		if (mBugButton != null)
		{
			mBugButton.AddSimpleConstraintX(48.0f, null, FNode.Sides.Right, FNode.Sides.Right, -20.0f);
			mBugButton.AddSimpleConstraintY(48.0f, null, FNode.Sides.Top, FNode.Sides.Top, -114.0f);

			mBugButtonAnchor = BugButtonAnchorLocations.MetaGame;
			mBugButton.HandleResize();
		}
	}
	
	/**
	 * Moves the bug button to the main menu position.
	 */
	public void AnchorBugButtonMainMenu()
	{
		if (mBugButton != null)
		{
			mBugButton.AddSimpleConstraintX(48.0f, null, FNode.Sides.Left, FNode.Sides.Left, 16.0f);
			mBugButton.AddSimpleConstraintY(48.0f, null, FNode.Sides.Top, FNode.Sides.Top, -16.0f);
			
			mBugButtonAnchor = BugButtonAnchorLocations.MainMenu;
			mBugButton.HandleResize();
		}
		
	}
	
	/**
	 * Moves the bug button to the options position.
	 */
	public void AnchorBugButtonOptions()
	{
		if (mBugButton != null)
		{
			mBugButton.AddSimpleConstraintX(48.0f, null, FNode.Sides.Right, FNode.Sides.Right, -16.0f);
			mBugButton.AddSimpleConstraintY(48.0f, null, FNode.Sides.Top, FNode.Sides.Top, -16.0f);
			
			mBugButtonAnchor = BugButtonAnchorLocations.Options;
			mBugButton.HandleResize();
		}
		
	}
	
	/**
	 * Moves the bug button to the heroes position.
	 */
	public void AnchorBugButtonHeroes()
	{
		if (mBugButton != null)
		{
			mBugButton.AddSimpleConstraintX(48.0f, null, FNode.Sides.Right, FNode.Sides.Right, -200.0f);
			mBugButton.AddSimpleConstraintY(48.0f, null, FNode.Sides.Top, FNode.Sides.Top, -16.0f);
			
			mBugButtonAnchor = BugButtonAnchorLocations.Heroes;
			mBugButton.HandleResize();
		}
	}
	
	/**
	 * Moves the bug button to the work order position.
	 */
	public void AnchorBugButtonWorkOrder()
	{
		if (mBugButton != null)
		{
			mBugButton.AddSimpleConstraintX(48.0f, null, FNode.Sides.Right, FNode.Sides.Right, -200.0f);
			mBugButton.AddSimpleConstraintY(48.0f, null, FNode.Sides.Top, FNode.Sides.Top, -56.0f);
			
			mBugButtonAnchor = BugButtonAnchorLocations.WorkOrder;
			mBugButton.HandleResize();
		}
	}
	
	/**
	 * This callback is performed when the object is added to the stage.
	 */
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		// Resetting lastTime here means the time spent off stage is not counted as one long first
		// frame in UpdateFPS.
		timeleft = updateInterval;
		lastTime = Time.realtimeSinceStartup;
	}

	/**
	 * This callback is performed when the object is removed from the stage.
	 */
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
	}
	
	/**
	 * Executed every frame.
	 */
	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		
		bool bBugButtonMoved = false;
		
		// mBugButton is read here without a null check, so Layout must have created it before the
		// first update. While the loading page is on top the button is hidden, and its anchor is
		// left unchanged.
		if (FApp.HUD.PageLoading.IsTopPage) 
		{	
			mBugButton.Visible = false;
		}
		else
		{	
			mBugButton.Visible = true;

			// Only the first matching page in this chain is used, so the game and both pause pages
			// share the Game spot. Constraints are re-added only when the wanted anchor differs
			// from mBugButtonAnchor, not on every frame.
			if (FApp.HUD.PageGame.IsTopPage || FApp.HUD.PagePauseMini.IsTopPage || FApp.HUD.PagePause.IsTopPage)
			{
				if (mBugButtonAnchor != BugButtonAnchorLocations.Game)
				{
					bBugButtonMoved = true;
					AnchorBugButtonGame();
				}
			}
			else if (FApp.HUD.PageOptions.IsTopPage)
			{
				if (mBugButtonAnchor != BugButtonAnchorLocations.Options)
				{
					bBugButtonMoved = true;
					AnchorBugButtonOptions();
				}
			}
			else if (FApp.HUD.PageMainMenu.IsTopPage)
			{
				if (mBugButtonAnchor != BugButtonAnchorLocations.MainMenu)
				{
					bBugButtonMoved = true;
					AnchorBugButtonMainMenu();
				}
			}
			else if (FApp.HUD.PagePreGame.IsTopPage)
			{
				if (mBugButtonAnchor != BugButtonAnchorLocations.PreGame)
				{
					bBugButtonMoved = true;
					AnchorBugButtonPreGame();
				}
			}
			else if (FApp.HUD.PageMetaMap.IsTopPage)
			{
				if (mBugButtonAnchor != BugButtonAnchorLocations.MetaGame)
				{
					bBugButtonMoved = true;
					AnchorBugButtonMetaGame();
				}
			}
			else if (FApp.HUD.PageInventory.IsTopPage || FApp.HUD.PageCrafting.IsTopPage)
			{
				if (mBugButtonAnchor != BugButtonAnchorLocations.Crafting)
				{
					bBugButtonMoved = true;
					AnchorBugButtonCrafting();
				}
			}
			else if (FApp.HUD.PageHeroes.IsTopPage)
			{
				if (mBugButtonAnchor != BugButtonAnchorLocations.Heroes)
				{
					bBugButtonMoved = true;
					AnchorBugButtonHeroes();
				}
			}
			else if (FApp.HUD.PageWorkOrderStore.IsTopPage)
			{
				if (mBugButtonAnchor != BugButtonAnchorLocations.WorkOrder)
				{
					bBugButtonMoved = true;
					AnchorBugButtonWorkOrder();
				}
			}
			else if (mBugButtonAnchor != BugButtonAnchorLocations.Other)
			{
				bBugButtonMoved = true;
				AnchorBugButtonOther();
			}
		}
		
		UpdateFPS();
		
		bool bOnline = true;
		
		if (!bOnline)
		{
			if (mOfflineText == null || bBugButtonMoved)
			{
				EnableOffline();
			}
		}
		else if (bOnline && mOfflineText != null)
		{
			DisableOffline();
		}
	}
	/**
	 * Turns on/off shift button
	 */
	public void ToggleShiftButtonShown()
	{
		// Whether the button exists decides the toggle; its checked state does not.
		if(null == mShiftButton)
			EnableShiftButton();
		else
			DisableShiftButton();
	}

	/**
	 * Enables the shift button
	 */
	public void EnableShiftButton()
	{
		if(null == mShiftButton)
		{
			mShiftButton = new FUIToggleButton("DebugShiftButton");
			mShiftButton.SetForeground("ButtonOn.png");
			mShiftButton.SetForegroundUnchecked("ButtonOff.png");
			mShiftButton.SetText("shift", FHUD.DefaultFontStyle, 12.0f);
			mShiftButton.HandleRelease -= HandleShiftButton;
			mShiftButton.HandleRelease += HandleShiftButton;
			mShiftButton.Checked = false;
		}

		mShiftButton.AddSimpleConstraintX(32.0f, null, FNode.Sides.Right, FNode.Sides.Right, 0.0f);
		mShiftButton.AddSimpleConstraintY(32.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 0.0f);

		AddChild(mShiftButton);
		ResizeChildren();
	}

	/**
	 * Disables and cleans up the shift button
	 */
	public void DisableShiftButton()
	{
		if(null != mShiftButton)
		{
			mShiftButton.RemoveFromContainer();
			mShiftButton.Dispose();
			mShiftButton = null;
		}
		
		// The time-lapse buttons are only reachable with shift on, so they are removed together
		// with it.
		DisableTimeLapse();
	}

	/**
	 * Called when the shift button is toggled on.
	 */
	protected void EnableTimeLapse()
	{
		if (mTimeLapse1Button == null)
		{
			mTimeLapse1Button = new FUIButton("TimeLapse1");
			mTimeLapse1Button.SetBackground("VectorBox03.png", 96.0f, 32.0f, String.Empty);
			mTimeLapse1Button.SetText("+1 hour", FHUD.DefaultFontStyle, 12.0f);
			// The handler is added only when the button is created, so each button instance is
			// subscribed once.
			mTimeLapse1Button.HandleRelease += HandleTimeSpan1;
		}
		mTimeLapse1Button.AddSimpleConstraintX(96.0f, null, FNode.Sides.Right, FNode.Sides.Right, 0.0f);
		mTimeLapse1Button.AddSimpleConstraintY(32.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 40.0f);
		AddChild(mTimeLapse1Button);

		if (mTimeLapse2Button == null)
		{
			mTimeLapse2Button = new FUIButton("TimeLapse2");
			mTimeLapse2Button.SetBackground("VectorBox03.png", 96.0f, 32.0f, String.Empty);
			mTimeLapse2Button.SetText("+1 day", FHUD.DefaultFontStyle, 12.0f);
			mTimeLapse2Button.HandleRelease += HandleTimeSpan2;
		}
		mTimeLapse2Button.AddSimpleConstraintX(96.0f, null, FNode.Sides.Right, FNode.Sides.Right, 0.0f);
		mTimeLapse2Button.AddSimpleConstraintY(32.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 80.0f);
		AddChild(mTimeLapse2Button);

		ResizeChildren();
	}

	/**
	 * Disables the time lapse buttons.
	 */
	protected void DisableTimeLapse()
	{
		FNode.Cleanup(mTimeLapse1Button);
		mTimeLapse1Button = null;

		FNode.Cleanup(mTimeLapse2Button);
		mTimeLapse2Button = null;
	}
	
	/**
	 * Updates the FPS text.
	 */
	protected void UpdateFPS()
	{
		// The shown value is the mean of per-frame rates, not frames divided by elapsed time. For
		// example, frames of 0.02 s and 0.04 s give rates of 50 and 25, so 37.50 is shown where 2
		// / 0.06 would give 33.33.
		if (mFPSText == null)
		{
			return;
		}
		
		// Time since previous update.
		float timepassed = Time.realtimeSinceStartup - lastTime;
		// lastTime is updated straight after the difference is taken, so each call measures only
		// the interval since the previous frame.
		lastTime = Time.realtimeSinceStartup;
		
		// Seconds elapsed since last update.
		timeleft -= timepassed;
		
		// Accumulate the frame rate.
		accum += (1 / timepassed);

		// Count frames rendered.
		frames++;
		
		// If this is the first update after N seconds then update
		// the FPS and reset the accumulator.
		if (timeleft <= 0.0)
		{
			// Times up.

			// Calculate the average speed in frames rendered per second.
			float fps = accum / frames;
			
			// Get current managed memory usage.
			float managedMem = (float) FMemDebug.GetMemUsage() / (1024.0f * 1024.0f);
			
			// Create display string.
			string text = String.Empty;
			
			if (FApp.World != null && FApp.World.ControlPlayer != null)
			{
				text += "Control: " + FApp.World.ControlPlayer.Name;
			}
			
			// The memory figure is bytes / 1048576, so 52428800 bytes shows as 50.0MB. A zero or
			// negative reading drops the memory part and shows only the rate.
			if (managedMem > 0)
			{
				text +=  "\n" + String.Format("{0:F2} ({1:F1}MB)", fps, managedMem);
			}
			else
			{
				text +=  "\n" + String.Format("{0:F2}", fps);
			}
			
			// Set text if area text is on.
			if (mFPSText.OnStage) 
			{
				// Only the text depends on being on stage; the colour below is updated either way.
				mFPSText.Text = text;
			}
			
			// Set the color based on FPS.
			if (fps < 10) 
			{
				// FPS are really slipping so show red.
				mFPSText.Color = Color.red;
			}
			else if (fps < 30) 
			{
				// FPS are slipping so show yellow.
				mFPSText.Color = Color.yellow;
			}
			else
			{
				// FPS are ok.
				mFPSText.Color = Color.green;
			}
			
			// Reset the counter.
			timeleft = updateInterval;
			// Each window starts empty, so one slow window does not carry over into the next.
			accum = 0.0f;
			frames = 0;
		}
	}

	/**
	 * Shows or hides the FPS text.
	 */
	public void ShowFPS(bool v)
	{
		// Nothing happens until Layout has created the FPS text.
		if (mFPSText == null)
		{
			return;
		}
		
		if (mFPSDisplay != null) 
		{
			if (v) 
			{
				AddChild(mFPSDisplay);
				// The display is re-attached and resized so its constraints apply again after
				// being removed.
				mFPSDisplay.HandleResize();
			}
			else 
			{
				RemoveChild(mFPSDisplay);
			}
		}
	}
	
	/**
	* Displays offline notification.
	*/
	protected void EnableOffline()
	{		
		// The badge is attached as a child of the bug button and constrained to it, so it follows
		// the button when it moves. If the button is not on stage, mOfflineText stays null and the
		// next call tries again.
		if (mBugButton != null && mBugButton.OnStage) 
		{		
			if (mOfflineText == null) 
			{
				mOfflineText = new FLabel(FHUD.DefaultFontStyle, "Offline", 8.0f);
				mOfflineText.Color = Color.red;
			}
			
			mOfflineText.AddSimpleConstraintX(48.0f, mBugButton, FNode.Sides.Center, FNode.Sides.Center, 2.0f);
			mOfflineText.AddSimpleConstraintY(8.0f, mBugButton, FNode.Sides.Bottom, FNode.Sides.Bottom, 6.0f);
			mBugButton.AddChild(mOfflineText);
			mBugButton.HandleResize();
		}
	}
	
	/**
	* Removes offline notification.
	*/
	protected void DisableOffline()
	{
		if (mOfflineText != null)
		{
			mOfflineText.RemoveFromContainer();
			mOfflineText.Dispose();
			mOfflineText = null;
		}
	}

	/**
	 * Handler for the bug button
	 */
	protected void HandleBugButton(FUIButton button, FTouch touch)
	{
		FPluginRelay.ReportBug();
	}

	/**
	 * Handler for the shift button
	 */
	protected void HandleShiftButton(FUIButton button, FTouch touch)
	{
		// The button's checked state after the release decides whether the time-lapse buttons are
		// shown or removed.
		FUIToggleButton shiftButton = button as FUIToggleButton;
		if(null != shiftButton)
		{
			if(shiftButton.Checked)
				EnableTimeLapse();
			else
				DisableTimeLapse();
		}
	}

	/**
	 * Handler for timespan 1 button
	 */
	protected void HandleTimeSpan1(FUIButton button, FTouch touch)
	{
		FApp.PlayerData.FastForwardByTime(cSpan1);
	}

	/**
	 * Handler for timespan 2 button
	 */
	protected void HandleTimeSpan2(FUIButton button, FTouch touch)
	{
		FApp.PlayerData.FastForwardByTime(cSpan2);
	}
	
	/// <summary>
	/// Returning false declines every single touch that begins on this page.
	/// </summary>
	public virtual bool HandleSingleTouchBegan(FTouch touch)
	{
		return false;
	}
	
	public virtual void HandleSingleTouchMoved(FTouch touch)
	{
	}
	
	public virtual void HandleSingleTouchEnded(FTouch touch)
	{
	}
	
	public virtual void HandleSingleTouchCanceled(FTouch touch)
	{	
	}
	
	public virtual FNode SingleTouchableNode
	{
		get
		{
			return this;
		}
	}
	
	public void HandleAdditionalTouch(FTouch touch)
	{
	}
	
	public bool WantAdditionalTouches
	{
		get 
		{
			return false;
		}
	}
	
	public override void ScreenShotOn()
	{
		base.ScreenShotOn();	
	}
	
	public override void ScreenShotOff()
	{
		base.ScreenShotOff();	
	}
}
