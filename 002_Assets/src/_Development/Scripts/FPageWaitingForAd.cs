/*
 * Shows a darkening modal page that fills the screen with a collider and puts a rotating gear in
 * the center while something is awaited. The gear is built when the page is initialized or staged,
 * and it is destroyed when the page leaves the stage. CloseWaitingPage removes the page through
 * the HUD.
 */
using UnityEngine;

public class FPageWaitingForAd : FUIPage
{
	#region Constructors
	public FPageWaitingForAd():
		base("WaitingPage")
	{
	}
	#endregion
	
	#region Public
	public override void Initialize()
	{
		this.DarkenLowerPages = true;
		base.Initialize();

		FUICollider collider = new FUICollider("WaitingPageCollider", false);
		// The collider is sized to the whole screen, rounded down to whole pixels, and centered.
		collider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		collider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.AverageBoundsAndFullPos);
		collider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.AverageBoundsAndFullPos);
		this.AddChild(collider);
		
		this.TurnOnSpinner();
		
		this.TransitionStyle = TransitionStyles.Scale;
		
		HandleResize();
	}
	
	public void CloseWaitingPage()
	{
		FApp.HUD.RemovePage(this);
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		this.TurnOnSpinner();
	}
	
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		
		this.TurnOffSpinner();
	}
	#endregion
	
	#region Protected
	protected void TurnOnSpinner()
	{
		if (mSpinner == null)
		{
			mSpinner = new FSprite("UIGear.png");
			// A repeat count of -1 loops forever, turning the gear 360 degrees every 1.5 seconds
			// at a constant speed.
			mSpinner.AddAction(new FNodeActionRepeat(-1, new FNodeActionTweenPropertyByFloat(1.5f, "Rotation", 360.0f, GoEaseType.Linear)));
		}
		
		mSpinner.AddSimpleConstraintX(64.0f, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.AverageBoundsAndFullPos);
		mSpinner.AddSimpleConstraintY(64.0f, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.AverageBoundsAndFullPos);
		this.AddChild(mSpinner);
	}
	
	protected void TurnOffSpinner()
	{
		if (mSpinner == null)
		{
			return;
		}
		
		mSpinner.RemoveFromContainer();
		// Clearing the reference makes the next TurnOnSpinner build a new sprite with a fresh
		// rotation action.
		mSpinner = null;
	}

	#endregion

	#region Fields
	protected FSprite mSpinner;
	#endregion
}
