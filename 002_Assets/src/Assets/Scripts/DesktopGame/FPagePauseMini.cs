/*
 * Shows a small, translucent PAUSED tag in the top-left corner of a 1024x768 dialog. The dialog is
 * built once in Initialize and animates in each time the page is added to the stage. Transitions
 * take 0.1 seconds each way, and the tag is hidden while a screenshot is being taken and shown
 * again afterwards.
 */
using UnityEngine;

public class FPagePauseMini : FUIPage
{
	protected FNode mDialog;
	
	protected FLabel mPauseText;
	
	public FPagePauseMini(string name) : base(name)
	{
		TransitionDialogInTime = 0.1f;
		TransitionDialogOutTime = 0.1f;
	}
	
	public override void Initialize()
	{
		// Base Init
		base.Initialize();
		
		// UI Setup
		mDialog = new FNode("DialogPause");
		mDialog.AddSimpleConstraintX(1024, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.WidthAndHeight);
		mDialog.AddSimpleConstraintY(768, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.WidthAndHeight);
		AddChild(mDialog);
		
		// BG
		FSlicedSprite bg = new FSlicedSprite("ButtonInternal.png");
		// The half-transparent 128x48 backdrop is inset 2 units from the dialog's top-left corner,
		// and the label is centered on it.
		bg.AddSimpleConstraintX(128, null, FNode.Sides.Left, FNode.Sides.Left, 2, FNode.ScaleControls.WidthAndHeight);
		bg.AddSimpleConstraintY(48, null, FNode.Sides.Top, FNode.Sides.Top, -2, FNode.ScaleControls.WidthAndHeight);
		bg.Alpha = 0.5f;
		mDialog.AddChild(bg);
		
		// Title
		mPauseText = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("Misc.PAUSED"), 24);
		mPauseText.AddSimpleConstraintX(128, bg, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.WidthAndHeight);
		mPauseText.AddSimpleConstraintY(48, bg, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.WidthAndHeight);
		mDialog.AddChild(mPauseText);
		
		ResizeChildren();
	}
	
	public override void HandleAddedToStage()
	{
		// Base
		base.HandleAddedToStage();
		
		TransitionIn(mDialog);
	}
	
	/// <summary>
	/// Animates only the dialog out and reports success.
	/// </summary>
	public override bool TransitionOut()
	{
		TransitionOut(mDialog);
		return true;
	}
	
	public override void ScreenShotOn()
	{
		base.ScreenShotOn();
		
		// mDialog stays null until Initialize runs, so screenshot toggles made before then do
		// nothing beyond the base call.
		if (mDialog == null)
		{
			return;
		}
		
		mDialog.Visible = false;
	}
	
	public override void ScreenShotOff()
	{
		base.ScreenShotOff();
		
		if (mDialog == null)
		{
			return;
		}
		
		mDialog.Visible = true;
	}
}
