/*
 * Shows a modal prompt asking the player to rate the app, with three stacked choices over a
 * screen-wide touch blocker. Initialize builds the dialog once, and each time the page is added to
 * the stage the dialog animates in. Each choice, and the Android back button, animates the dialog
 * out, reports the answer to FAdManager, then raises HandlePageClosed, whose subscribers are
 * dropped after that one call.
 */
using UnityEngine;

public class FPageRateApp : FUIPage 
{
	public FPageRateApp() : base("RateApp") {
	
	}
	
	/// <summary>
	/// Raised when the prompt is left by any choice or the back button; CallHandlePageClosed clears
	/// every subscriber after raising it, so listeners must subscribe again for each showing.
	/// </summary>
	public event System.Action HandlePageClosed;

	protected FNode mDialog;
	protected FLabel mTitleLabel;
	protected FUIButton mYesButton;
	protected FUIButton mNeverButton;
	protected FUIButton mLaterButton;
	
	/// <summary>
	/// Read only in Initialize, so changing it after the dialog is built does not change the
	/// background.
	/// </summary>
	protected string mBackgroundTexture = "VectorBox06.png";
	
	public override void Initialize ()
	{
		DarkenLowerPages = true;
		
		base.Initialize();

		// A collider sized to the whole screen and added before the dialog, so it lies beneath the
		// dialog and covers everything around it.
		FUICollider blocker = new FUICollider("RateAppCollider", false);
		blocker.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		blocker.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0, FNode.ScaleControls.POSITION);
		blocker.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0, FNode.ScaleControls.POSITION);
		AddChild(blocker);

		// A 490 by 620 node centered on the page; the background matches that size and every other
		// control is placed inside it.
		mDialog = new FNode("RateAppDialog");
		mDialog.AddSimpleConstraintX(490, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0, FNode.ScaleControls.POSITION);
		mDialog.AddSimpleConstraintY(620, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0, FNode.ScaleControls.POSITION);
		AddChild(mDialog);

		FSlicedSprite background = new FSlicedSprite(mBackgroundTexture, -1);
		background.AddSimpleConstraintX(490, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0, FNode.ScaleControls.POSITION);
		background.AddSimpleConstraintY(620, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0, FNode.ScaleControls.POSITION);
		mDialog.AddChild(background);
		
		mTitleLabel = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("RateApp.Title"), 36);
		mTitleLabel.ClipAndWrap(true);
		mTitleLabel.AddSimpleConstraintX(430, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0, FNode.ScaleControls.POSITION);
		mTitleLabel.AddSimpleConstraintY(278, null, FNode.Sides.TOP, FNode.Sides.TOP, -27, FNode.ScaleControls.POSITION);
		mDialog.AddChild(mTitleLabel);
		
		// The buttons stack upward from the dialog bottom: Later sits 30 above the bottom edge,
		// Never 15 above Later, Yes 15 above Never, each inset 35 from both sides.
		mLaterButton = new FUIButton("LaterButton");
		mLaterButton.SetBackground(FHUD.DefaultButtonBGImage);
		mLaterButton.SetText(FLoc.GetString("RateApp.RateLater"), FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, 14);
		mLaterButton.HandleRelease -= HandleLaterButton;
		mLaterButton.HandleRelease += HandleLaterButton;
		
		mLaterButton.AddConstraint(FNode.Sides.LEFT, mDialog, FNode.Sides.LEFT, 35, FNode.ScaleControls.POSITION);
		mLaterButton.AddConstraint(FNode.Sides.RIGHT, mDialog, FNode.Sides.RIGHT, -35, FNode.ScaleControls.POSITION);
		mLaterButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 30, FNode.ScaleControls.POSITION);
		mDialog.AddChild(mLaterButton);

		mNeverButton = new FUIButton("NeverButton");
		mNeverButton.SetBackground(FHUD.DefaultButtonBGImage);
		mNeverButton.SetText(FLoc.GetString("RateApp.RateNever"), FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, 14);
		mNeverButton.HandleRelease -= HandleNeverButton;
		mNeverButton.HandleRelease += HandleNeverButton;
		mNeverButton.AddConstraint(FNode.Sides.LEFT, mDialog, FNode.Sides.LEFT, 35, FNode.ScaleControls.POSITION);
		mNeverButton.AddConstraint(FNode.Sides.RIGHT, mDialog, FNode.Sides.RIGHT, -35, FNode.ScaleControls.POSITION);
		mNeverButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, mLaterButton, FNode.Sides.TOP, FNode.Sides.BOTTOM, 15, FNode.ScaleControls.POSITION);
		mDialog.AddChild(mNeverButton);
		
		mYesButton = new FUIButton("YesButton");
		mYesButton.SetBackground(FHUD.DefaultButtonBGImage);
		mYesButton.SetText(FLoc.GetString("RateApp.RateYes"), FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, 14);
		mYesButton.HandleRelease -= HandleYesButton;
		mYesButton.HandleRelease += HandleYesButton;
		mYesButton.AddConstraint(FNode.Sides.LEFT, mDialog, FNode.Sides.LEFT, 35, FNode.ScaleControls.POSITION);
		mYesButton.AddConstraint(FNode.Sides.RIGHT, mDialog, FNode.Sides.RIGHT, -35, FNode.ScaleControls.POSITION);
		mYesButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, mNeverButton, FNode.Sides.TOP, FNode.Sides.BOTTOM, 15, FNode.ScaleControls.POSITION);
		mDialog.AddChild(mYesButton);
		
		TransitionStyle = TransitionStyles.Scale;
		
		// Runs once after every child and its constraints have been added.
		HandleResize();
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		TransitionIn(mDialog);
	}
	
	/// <summary>
	/// Each button handler plays the click sound, animates the dialog out, records the answer, then
	/// notifies listeners; the three differ only in the FAdManager call.
	/// </summary>
	protected void HandleYesButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		TransitionOut(mDialog);
		
		FAdManager.UserRateYes();

		CallHandlePageClosed();
	}

	protected void HandleNeverButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		TransitionOut(mDialog);
		
		FAdManager.UserRateNever();

		CallHandlePageClosed();
	}

	protected void HandleLaterButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		TransitionOut(mDialog);
		
		FAdManager.UserRateDeclined();

		CallHandlePageClosed();
	}
	
	/// <summary>
	/// Acts like the Later choice but without the click sound; returning true reports the back
	/// press as handled.
	/// </summary>
	public override bool HandleAndroidBackButton ()
	{
		TransitionOut(mDialog);
		
		FAdManager.UserRateDeclined();

		CallHandlePageClosed();

		return true;
	}

	/// <summary>
	/// Raises the event only when it has listeners, then sets it to null so a second close, such as
	/// a quick second tap, notifies nobody.
	/// </summary>
	protected void CallHandlePageClosed()
	{
		if(HandlePageClosed != null)
		{
			HandlePageClosed();
			HandlePageClosed = null;
		}
	}
}
