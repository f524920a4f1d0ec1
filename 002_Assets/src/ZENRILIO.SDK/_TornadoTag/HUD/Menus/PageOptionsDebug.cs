/*
 * Builds and runs a debug options dialog: a full-screen collider behind a dialog of buttons that
 * toggle server mode, wipe player progress, open the user config in an editor and throw test
 * exceptions. Layout creates each node only once and re-applies its constraints on every call, so
 * it can run again without duplicating nodes. Buttons are stacked by chaining each one's vertical
 * constraint to the one above it. Progress resets go through ConfirmReset, which shows a wait
 * dialog until player data has been cleared and then refreshes the main menu and options pages.
 */
using UnityEngine;
using System;
using System.Text;
using Valleza.Server;

public class FPageOptionsDebug:FUIPage
{
	/// <summary>
	/// Border value passed to SetText for every debug button label; the OK button uses its own
	/// value of 14.
	/// </summary>
	protected const float cButtonBorder = 2;
	
	/// <summary>
	/// Sized to the whole screen so it covers the pages underneath the dialog.
	/// </summary>
	protected FUICollider mBackground;
	protected FNode mDialog;
	protected FLabel mTitle;
	protected FSlicedSprite mDialogBackground;
	
	protected FUIButton mFPSButton;
	protected FUIButton mConfigButton; 
	protected FUIButton mResetButton;
	protected FUIButton mBackButton;
	protected FUIButton mCrashButton;
	protected FUIButton mShiftButton;
	protected FUIButton mGemsButton;
	
	protected FUIButton mFastForwardButton;
	protected FUIButton mOfflineButton;
	
	/// <summary>
	/// Only transition timing and easing are set here; the nodes are built later by Layout, which
	/// Initialize calls.
	/// </summary>
	public FPageOptionsDebug(string name):base(name)
	{
		TransitionDialogInEaseType = GoEaseType.ExpoOut;
		TransitionDialogOutEaseType = GoEaseType.SineIn;
		TransitionDialogInTime = 0.5f;
		TransitionDialogOutTime = 0.35f;
		
		TransitionFadeInTime = 0.25f;
		TransitionFadeOutTime = 0.2f;
		
		DarkenLowerPages = true;
	}
	
	public override void Initialize()
	{
		base.Initialize ();
		
		DarkenLowerPages = true;
		TransitionStyle = TransitionStyles.Right;
		
		Layout(LayoutStyles.SimpleConstraints);
	}
	
	/// <summary>
	/// Every node is created only when its field is still null, so later calls just re-apply
	/// constraints and re-add children. Each release handler is removed before it is added, so a
	/// button never holds more than one subscription to it.
	/// </summary>
	public override void Layout(FNode.LayoutStyles style)
	{
		base.Layout (style);
		
		if(mBackground == null) {
			mBackground = new FUICollider("Debug");
		}
		
		// Screen size is floored to whole pixels before sizing the collider.
		mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X);
		mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y);
		
		AddChild(mBackground);
		
		
		if(mDialog == null) {
			mDialog = new FNode("DialogOptions");
		}
		
		mDialog.AddSimpleConstraintX(768, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X);
		mDialog.AddSimpleConstraintY(1024, null, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y);
		AddChild(mDialog);
		
		if(mDialogBackground == null) {
			mDialogBackground = new FSlicedSprite("VectorBox06.png");
		}
		
		mDialogBackground.AddSimpleConstraintX(512, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X);
		mDialogBackground.AddSimpleConstraintY(680, null, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y);
		mDialog.AddChild(mDialogBackground);
		
		if(mTitle == null) {
			mTitle = new FLabel(FHUD.DefaultTitleFontStyle, "Debug Options", 48);
		}
		mTitle.AddSimpleConstraintX(368, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X);
		// The title is anchored to the top of the dialog background, 10 units inside it.
		mTitle.AddSimpleConstraintY(64, mDialogBackground, FNode.Sides.TOP, FNode.Sides.TOP, -10);
		mDialog.AddChild(mTitle);
			
		
		// back button
		if(mBackButton == null) {
			mBackButton = new FUIButton("OkButton");
			mBackButton.SetBackground(FHUD.DefaultButton1BGImage, true);
			mBackButton.SetText(FLoc.GetString("OkButton"), FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, 14);
			mBackButton.HandleRelease -= HandleBackButton;
			mBackButton.HandleRelease += HandleBackButton;
		}
		
		float bottomMargin = 7;
		mBackButton.AddSimpleConstraintX(250, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X);
		// The OK button is tied to the bottom of the dialog background rather than to the button
		// stack, so adding rows does not move it.
		mBackButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, mDialogBackground, FNode.Sides.BOTTOM, FNode.Sides.CENTER_Y, bottomMargin);
		mDialog.AddChild(mBackButton);
			
			
		// get the button widths
		float rightWidth = 400;
		float smallHeight = FHUD.DefaultButtonHeight;	
			
		// FPS on/off button
		if(mFPSButton == null) {
			mFPSButton = new FUIButton("ToggleFPS");
			mFPSButton.SetBackground(FHUD.DefaultButtonBGImage);
			mFPSButton.SetText("Toggle FPS", FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, cButtonBorder);
			mFPSButton.HandleRelease -= HandleToggleFPSButton;
			mFPSButton.HandleRelease += HandleToggleFPSButton;
		}
		
		// The FPS button is narrower than the 400-wide rows and has a -50 offset, which leaves
		// room on its right for the square gems button.
		mFPSButton.AddSimpleConstraintX(300, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, -50);
		mFPSButton.AddSimpleConstraintY(smallHeight, mTitle, FNode.Sides.BOTTOM, FNode.Sides.TOP, -16);
		mDialog.AddChild(mFPSButton);
		
		// open config file
		
		if(mConfigButton == null) {
			mConfigButton = new FUIButton("EditUserConfig");
			mConfigButton.SetBackground(FHUD.DefaultButtonBGImage);
			mConfigButton.SetText("Edit UserConfig", FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, cButtonBorder);
			mConfigButton.HandleRelease -= HandleEditConfigButton;
			mConfigButton.HandleRelease += HandleEditConfigButton;
		}
		
		mConfigButton.AddSimpleConstraintX(rightWidth, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X);
		// From here on, each row is placed 8 units below the button before it, so changing one
		// row's anchor shifts every row beneath it.
		mConfigButton.AddSimpleConstraintY(smallHeight, mFPSButton, FNode.Sides.BOTTOM, FNode.Sides.TOP, -8);
		mDialog.AddChild(mConfigButton);
		
		// gems
		if(mGemsButton == null) {
			mGemsButton = new FUIButton("Gems");
			mGemsButton.SetBackground(FHUD.DefaultButtonBGImage);
			mGemsButton.SetForeground("IconCurrencyGems.png", 0.5f);
			mGemsButton.HandleRelease -= HandleGemsButton;
			mGemsButton.HandleRelease += HandleGemsButton;
		}
		// Square button, smallHeight on each side, aligned with the right edge of the config row
		// and centred vertically on the FPS row.
		mGemsButton.AddSimpleConstraintX(smallHeight, mConfigButton, FNode.Sides.RIGHT, FNode.Sides.RIGHT);
		mGemsButton.AddSimpleConstraintY(smallHeight, mFPSButton, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y);
			
		mDialog.AddChild(mGemsButton);
		
		// full reset button
		if(mResetButton == null) {
			mResetButton = new FUIButton("Reset");
			
			mResetButton.SetBackground(FHUD.DefaultButtonBGImage);
			mResetButton.SetText(FLoc.GetString("ResetProgressButton"), FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, cButtonBorder);
			mResetButton.HandleRelease -= HandleResetButton;
			mResetButton.HandleRelease += HandleResetButton;
		}
		
		mResetButton.AddSimpleConstraintX(rightWidth, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X);
		mResetButton.AddSimpleConstraintY(smallHeight, mConfigButton, FNode.Sides.BOTTOM, FNode.Sides.TOP, -8);
		mDialog.AddChild(mResetButton);
		
		
		// fast forward button
		if(mFastForwardButton == null) {
			mFastForwardButton = new FUIButton("FastForward");
			mFastForwardButton.SetBackground(FHUD.DefaultButtonBGImage);
			mFastForwardButton.SetText("Fast Forward", FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, cButtonBorder);
			mFastForwardButton.HandleRelease -= HandleFastForwardButton;
			mFastForwardButton.HandleRelease += HandleFastForwardButton;
		}
		
		mFastForwardButton.AddSimpleConstraintX(rightWidth, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X);
		mFastForwardButton.AddSimpleConstraintY(smallHeight, mResetButton, FNode.Sides.BOTTOM, FNode.Sides.TOP, -8);
		mDialog.AddChild(mFastForwardButton);
		
		// crash button
		if(mCrashButton == null) {
			mCrashButton = new FUIButton("Reset");
			mCrashButton.SetBackground(FHUD.DefaultButtonBGImage);
			mCrashButton.SetText("Crash", FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, cButtonBorder);
			mCrashButton.HandleRelease -= HandleCrashButton;
			mCrashButton.HandleRelease += HandleCrashButton;
		}
		
		mCrashButton.AddSimpleConstraintX(rightWidth, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X);
		mCrashButton.AddSimpleConstraintY(smallHeight, mFastForwardButton, FNode.Sides.BOTTOM, FNode.Sides.TOP, -8);
		mDialog.AddChild(mCrashButton);
		
		if(mOfflineButton == null) {
			mOfflineButton = new FUIButton("Reset");
			mOfflineButton.SetBackground(FHUD.DefaultButtonBGImage);
			mOfflineButton.HandleRelease -= HandleOfflineButton;
			mOfflineButton.HandleRelease += HandleOfflineButton;
		}
		
		// The label shows the action a press will take, so it reads the opposite of the current
		// server state.
		if(!FServer.EnableServer) {
			mOfflineButton.SetText("Go Online", FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, cButtonBorder);
		} else {
			mOfflineButton.SetText("Go OFFLINE", FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, cButtonBorder);
		}
		
		
		mOfflineButton.AddSimpleConstraintX(rightWidth, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X);
		mOfflineButton.AddSimpleConstraintY(smallHeight, mCrashButton, FNode.Sides.BOTTOM, FNode.Sides.TOP, -8);
		mDialog.AddChild(mOfflineButton);
		
		// shows the debug page's shift button, which turns on its fast-forward buttons
		if(mShiftButton == null) {
			mShiftButton = new FUIButton("Shift");
			mShiftButton.SetBackground(FHUD.DefaultButtonBGImage);
			mShiftButton.SetText("Shift Button", FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, cButtonBorder);
			mShiftButton.HandleRelease -= HandleShiftButton;
			mShiftButton.HandleRelease += HandleShiftButton;
		}
		
		mShiftButton.AddSimpleConstraintX(rightWidth, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X);
		mShiftButton.AddSimpleConstraintY(smallHeight, mOfflineButton, FNode.Sides.BOTTOM, FNode.Sides.TOP, -8);
		mDialog.AddChild(mShiftButton);
		
		// Constraints take effect only after ResizeChildren, so this has to stay after every
		// constraint call.
		ResizeChildren();
	}
	
	public override void HandleAddedToStage ()
	{
		base.HandleAddedToStage ();
		
		// Reset is offered only while no world is loaded. This is checked each time the page is
		// added to the stage, not when the world changes.
		if(FApp.World == null) {
			mResetButton.Visible = true;			
		} else {
			mResetButton.Visible = false;
		}
		
		TransitionIn(mDialog);
	}
	
	protected void HandleToggleFPSButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
	}
	
	protected void HandleBackButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		TransitionOut(mDialog);
	}
	
	/// <summary>
	/// Closes the dialog the same way as the OK button, but without playing the button sound.
	/// </summary>
	public override bool HandleAndroidBackButton ()
	{
		TransitionOut (mDialog);
		return(true);
	}
	
	protected void HandleResetButton(FUIButton button, FTouch touch)
	{
		// Second guard: the button's visibility is set only when the page is added to the stage,
		// so a world may have loaded since then.
		if(FApp.World != null) {
			FApp.SoundManager.PlaySoundSet("UIFail");
			return;
		}
		
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		FApp.HUD.OpenYesNoDialog(FLoc.GetString("ResetProgressTitle"), FLoc.GetString("ResetProgressDescription"), 
			FLoc.GetString("YesButton"), () => {
				// The confirmed reset also clears server data, unlike the offline toggle's reset.
				ConfirmReset(true);
			},
			FLoc.GetString("NoButton"), null,
			FPageOkDialog.Styles.Normal, TransitionStyles.Right, FPageOkDialog.AndroidBackButtonType.Button1
		);
	}
	protected void HandleFastForwardButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
	}
	
	/// <summary>
	/// Plays the button sound a second time, after the press handler's. A spinner shows until
	/// ClearAllExceptPurchases runs its callback; then any open main menu and options pages are
	/// refreshed, the wait dialog closes, and afterReset, if any, runs last.
	/// </summary>
	protected void ConfirmReset(bool resetServer, Action afterReset = null)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
	
		FPageOkDialog waitDialog = FApp.HUD.OpenWaitDialog("Resetting", "Please wait...", null, FPageOkDialog.Styles.Normal, TransitionStyles.Fade);
		
		waitDialog.TurnOnSpinner();
		
		FApp.PlayerData.ClearAllExceptPurchases(resetServer, () => {
			// update the entire main menu button states.
			if(FApp.HUD.PageMainMenu != null) {
				FApp.HUD.PageMainMenu.UpdateButtonState();
			}
			if(FApp.HUD.PageOptions != null) {
				FApp.HUD.PageOptions.SyncSettings();
			}
			waitDialog.TurnOffSpinner();
			waitDialog.Close();
			if(afterReset != null) {
				afterReset();
			}
		});
		
			
	}
	
	protected void HandleEditConfigButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// Opens the file named by FApp.UserConfigFilename in the debug file editor, passing
		// "FAppConfigSaved" along with it.
		FDebugFileEditor.Show(FApp.UserConfigFilename, "FAppConfigSaved");
	}
	
	protected void ThrowInner()
	{
		throw new Exception("test inner");
	}
	
	/// <summary>
	/// The exception thrown from ThrowInner becomes the InnerException of a new exception with the
	/// message "outer".
	/// </summary>
	protected void TestInnerException()
	{
		try {
			ThrowInner();
		} catch(Exception e) {
			throw new Exception("outer", e);
		}
	}
	
	protected void HandleCrashButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		FNode test = null;
		// Setting a member through a null reference throws a NullReferenceException from inside
		// the release handler.
		test.Name = "crash";
	}
	
	
	protected void HandleOfflineButton(FUIButton button, FTouch touch)
	{
		// The assignment flips FServer.EnableServer, and the branch tests the new value. Going
		// online, for example from false to true, resets local data without a server reset, then
		// starts the client. The label changes at once, before the reset finishes.
		if(FServer.EnableServer = !FServer.EnableServer) {
			ConfirmReset(false, AfterSwitchToOnline);
			mOfflineButton.SetText("Go OFFLINE");
		} else {
			ConfirmReset(false, AfterSwitchToOffline);
			mOfflineButton.SetText("Go Online");
		}
	}
	
	protected void AfterSwitchToOffline()
	{
	}

	/// <summary>
	/// Runs after the reset's wait dialog has closed: StartClient is called first, then Startup.
	/// </summary>
	protected void AfterSwitchToOnline()
	{
		FServer.StartClient();
		FServer.Startup();
	}
	
	
	protected void HandleShiftButton(FUIButton button, FTouch touch)
	{
		FApp.HUD.PageDebug.ToggleShiftButtonShown();
	}
	
	protected void HandleGemsButton(FUIButton button, FTouch touch)
	{
	}
}
