/*
 * Displays one objective trigger as a HUD list row: a background, a description label, a progress
 * bar and completed/failed icons that share the same spot at the right. Init creates each node
 * only once but re-applies its constraints and parent link on every call, and it must run before
 * SetData, which uses the bar and the label. SetData tracks the current trigger. The description
 * text and its alignment are rebuilt only when the trigger changes, while progress and icon
 * visibility are re-evaluated on each call, so passing the same trigger repeatedly keeps the row
 * current. The row can also be filled from another entry through the overload that copies its
 * trigger.
 */
using UnityEngine;

//------------------------------------------------------------------------------------
public class FObjectiveHUDEntry : FUIScrollListItem
{
	/// <summary>
	/// Both icons use this size and sit 32 in from the right edge, vertically centered.
	/// </summary>
	public static	Vector2					cIconSize = new Vector2(32.0f, 32.0f);
	public static	Vector2					cIconOffset = new Vector2(-32.0f, 0.0f);
	
	/// <summary>
	/// The bar's back is 128x32 and sits 36 in from the right; its foreground fill is 120x24.
	/// </summary>
	public static	Vector2					cProgressBarOffset = new Vector2(-36.0f, 0.0f);
	public static	Vector2					cProgressBarSize = new Vector2(128.0f, 32.0f);
	public static 	Vector2					cProgressBarForegroundSize = new Vector2(120.0f, 24.0f);

	public static	float					cDescriptionLeftOffset = 12.0f;
	public static	float					cDescriptionRightOffset = -8.0f;
	public static	float					cDescriptionFontSize = 24.0f;
	public static	float					cDescriptionHeight = 42.0f;

// Instance variables
	protected		FSlicedSprite			mBackground = null;
	
	protected		bool					mCenteredText = false;
	protected		FSprite					mCompletedIcon = null;
	protected		FSprite					mFailedIcon = null;
	protected		FLabel					mDescriptionLabel = null;
	protected		FUIProgressBar			mProgressBar = null;
	
	protected		FTrigger				mObjectiveTrigger = null;

	public 			FTrigger 				ObjectiveTrigger 		{ get { return mObjectiveTrigger; 			} }
	public 			FUIProgressBar 			ProgressBar 			{ get { return mProgressBar; 				} }

	// --------------------------------------------------------------------
	public FObjectiveHUDEntry()
	{
	}

	// --------------------------------------------------------------------
	public void Init(Vector2 size)
	{
		// Create the background
		if (mBackground == null)
		{
			mBackground = new FSlicedSprite("ObjectiveHUDEntryBackground", "VectorBox03.png");
		}
		// The background spans the given width, centered horizontally and anchored to the bottom.
		mBackground.AddSimpleConstraintX(size.x, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.ALL);
		mBackground.AddSimpleConstraintY(size.y, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 0.0f, FNode.ScaleControls.ALL);
		AddChild(mBackground);
		
		// Create the complete icon
		if (mCompletedIcon == null)
		{
			mCompletedIcon = new FSprite("ObjectiveHUDEntryCompletedIcon", "Checkmark.png");
		}
		mCompletedIcon.AddSimpleConstraintX(cIconSize.x, FNode.Sides.RIGHT, FNode.Sides.RIGHT, cIconOffset.x, FNode.ScaleControls.ALL);
		mCompletedIcon.AddSimpleConstraintY(cIconSize.y, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, cIconOffset.y, FNode.ScaleControls.ALL);
		AddChild(mCompletedIcon);
		
		// Create the failed icon
		if (mFailedIcon == null)
		{
			mFailedIcon = new FSprite("ObjectiveHUDEntryFailedIcon", "NoSymbol.png");
		}
		mFailedIcon.AddSimpleConstraintX(cIconSize.x, FNode.Sides.RIGHT, FNode.Sides.RIGHT, cIconOffset.x, FNode.ScaleControls.ALL);
		mFailedIcon.AddSimpleConstraintY(cIconSize.y, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, cIconOffset.y, FNode.ScaleControls.ALL);
		AddChild(mFailedIcon);
		
		// Create the progress bar
		if (mProgressBar == null)
		{
			// The bar's sprites and color points are set only on creation; later Init calls keep
			// them.
			mProgressBar = new FUIProgressBar("ObjectiveHUDEntryProgressBar");
			mProgressBar.SetData(
				"HitPointBack2.png", cProgressBarSize,
				"HitPointFront.png", cProgressBarForegroundSize,
				"HitPointFront.png", cProgressBarForegroundSize);
			mProgressBar.AddMidgroundPoint(1.00f, Color.yellow);
			mProgressBar.AddForegroundPoint(1.00f, Color.green);
		}
		mProgressBar.AddSimpleConstraintX(cProgressBarSize.x, null, FNode.Sides.RIGHT, FNode.Sides.RIGHT, cProgressBarOffset.x, FNode.ScaleControls.ALL);
		mProgressBar.AddSimpleConstraintY(cProgressBarSize.y, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, cProgressBarOffset.y, FNode.ScaleControls.ALL);
		AddChild(mProgressBar);
		// Set the intitial state of the progress bar.
		mProgressBar.SetPercentage(0.0f, true, true);
		
		// Create the description label
		if (mDescriptionLabel == null)
		{
			mDescriptionLabel = new FLabel("ObjectiveHUDEntryDescriptionLabel", FHUD.DefaultFontStyle, string.Empty, cDescriptionFontSize);
			mDescriptionLabel.JustificationX = FNode.Sides.LEFT;
			mDescriptionLabel.JustificationY = FNode.Sides.MIDDLE;
			mCenteredText = false;
		}
		// The description runs from 12 off the left edge to 8 short of the progress bar's left
		// side, in a 42-high box centered on the bar's middle.
		mDescriptionLabel.AddConstraint(FNode.Sides.LEFT, null, FNode.Sides.LEFT, cDescriptionLeftOffset, FNode.ScaleControls.ALL);
		mDescriptionLabel.AddConstraint(FNode.Sides.RIGHT, mProgressBar, FNode.Sides.LEFT, cDescriptionRightOffset, FNode.ScaleControls.ALL);
		mDescriptionLabel.AddSimpleConstraintY(cDescriptionHeight, mProgressBar, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.ALL);
		AddChild(mDescriptionLabel);
	}
	
	// --------------------------------------------------------------------
	public void ResetData()
	{
		// With no stored trigger, the next SetData treats any trigger as new and rebuilds the
		// description.
		mObjectiveTrigger = null;
	}
	
	// --------------------------------------------------------------------
	public bool SetData(FObjectiveHUDEntry panel)
	{
		// Returns false and leaves this entry unchanged when the other entry is missing or holds
		// no trigger.
		if (panel == null)
		{
			return false;
		}
		if (panel.ObjectiveTrigger == null)
		{
			return false;
		}
		
		SetData(panel.ObjectiveTrigger);
		return true;
	}
	
	// --------------------------------------------------------------------
	public void SetData(FTrigger objectiveTrigger)
	{
		if (objectiveTrigger == null)
		{
			return;
		}
		
		bool layout = false;
		bool newData = false;
		// A trigger other than the stored one counts as new data and replaces it.
		if ((mObjectiveTrigger == null) || (mObjectiveTrigger != objectiveTrigger))
		{
			mObjectiveTrigger = objectiveTrigger;
			newData = true;
		}
		// Set the progress
		float progress = 0.0f;
		bool hasProgress = objectiveTrigger.GetProgress(out progress);
		if (hasProgress == true)
		{
			// newData is passed for both flags, so they are true only for a new trigger and false
			// on later calls with the same one.
			mProgressBar.SetPercentage(progress, newData, newData);
		}
		
		string timeProgressString = string.Empty;
		float timeProgressPercentage = 0.0f;
		bool hasTimeProgress = objectiveTrigger.GetTimeProgress(out timeProgressPercentage, out timeProgressString);
		// Time progress drives the bar only when the trigger has no normal progress. The bar shows
		// one minus the fraction, so 0.25 displays as 0.75.
		if (hasTimeProgress == true && hasProgress == false)
		{
			mProgressBar.SetPercentage(1.0f - timeProgressPercentage, newData, true);
		}

		// Set the description and layout
		if (newData == true)
		{
			mDescriptionLabel.PointSize = cDescriptionFontSize;
			mDescriptionLabel.ClipAndWrap(true);
			mDescriptionLabel.Text = objectiveTrigger.GetProgressString();
			layout = true;
			// With no progress of either kind, the text is centered and stretched to 8 short of
			// the row's own right edge instead of stopping at the bar.
			if ((hasTimeProgress == false) && (hasProgress == false))
			{
				mDescriptionLabel.Justify(FNode.Sides.CENTER, FNode.Sides.MIDDLE);
				mDescriptionLabel.AddConstraint(FNode.Sides.RIGHT, null, FNode.Sides.RIGHT, cDescriptionRightOffset, FNode.ScaleControls.ALL);
				mCenteredText = true;
			}
			else
			{
				mDescriptionLabel.AddConstraint(FNode.Sides.RIGHT, mProgressBar, FNode.Sides.LEFT, cDescriptionRightOffset, FNode.ScaleControls.ALL);
				mCenteredText = false;
			}
		}
		// If the row was centered and the same trigger now reports progress, the label's right
		// edge is reattached to the bar, which becomes visible below.
		if (mCenteredText == true)
		{
			if ((hasProgress == true) || (hasTimeProgress == true))
			{
				mDescriptionLabel.AddConstraint(FNode.Sides.RIGHT, mProgressBar, FNode.Sides.LEFT, cDescriptionRightOffset, FNode.ScaleControls.ALL);
				mCenteredText = false;
			}
		}
		
		// Deal with which icons get shown
		if (objectiveTrigger.Complete == true)
		{
			mCompletedIcon.Visible = true;
			mFailedIcon.Visible = false;
			mProgressBar.Visible = false;
		}
		else if (objectiveTrigger.Active == true)
		{
			mCompletedIcon.Visible = false;
			mFailedIcon.Visible = false;
			mProgressBar.Visible = hasProgress || hasTimeProgress;
		}
		
		// Do the layout
		if (layout == true)
		{
			// Only a new trigger triggers a relayout.
			ResizeChildren();
		}
	}
	
	// --------------------------------------------------------------------
	public void Show(bool show)
	{
		this.Visible = show;
	}
}
