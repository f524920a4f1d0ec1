using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pinball text label.
/// </summary>
public class FUIPinballText: FLabel
{

	/// <summary>
	/// If the number > 1000000, truncate it to 1.000M
	/// </summary>
	public bool TruncateHighValue = false;

	/// <summary>
	/// Maintain the un-rounded number
	/// So that when we add stuff, small increments make it count up
	/// </summary>
	protected float mRealNumber = 0;

	protected int mNumber = 0;
	protected int mGoal = 0;
	protected float mVelocity = 0;

	/// <summary>
	/// Time taken to get the current number so far
	/// </summary>
	protected float mTimeTaken = 0.0f;
	
	protected string mFormatString;
	protected bool mFormatStringDirty = false;

	/// <summary>
	/// We need a minimum velocity to count up or down
	/// Otherwise we get epsilon effects
	/// </summary>
	public float MinimumVelocityUp = 10.0f;
	public float MinimumVelocityDown = -10.0f;

	public enum Modes
	{
		None,
		Pause,
		Up,
		Down,
	};

	/// <summary>
	/// The current mode.
	/// </summary>
	public Modes Mode
	{
		get;
		set;
	}

	/// <summary>
	/// Gets the number.
	/// </summary>
	/// <value>The number.</value>
	public int Number
	{
		get { return mNumber; }
	}

	/// <summary>
	/// Gets the goal.
	/// </summary>
	/// <value>The goal.</value>
	public int Goal
	{
		get { return mGoal; }
	}

	public bool Done
	{
		get { return (Mode == Modes.None); }
	}

	public bool Paused
	{
		get;
		set;
	}

	public string FormatString
	{
		get
		{
			return mFormatString;
		}
		set
		{
			mFormatString = value;
			// Marks the format as changed so the next SetNumber with an unchanged value applies it
			// at once, and SyncNumber redraws even when the number has not moved.
			mFormatStringDirty = true;
		}
	}

	public FUIPinballText(string name, string fontName, string text, float pointSize) : base(name, fontName, text, pointSize)
	{
		InitPinball();
	}
	public FUIPinballText(string fontName, string text, float pointSize) : base(fontName, text, pointSize)
	{
		InitPinball();
	}

	protected void InitPinball()
	{
		mNumber = 0;
		mGoal = 0;
		mRealNumber = 0;

		Paused = false;

		Text = "0";

		// Default format shows the plain integer. It is set without marking it dirty, because Text
		// is already "0".
		mFormatString = "{0:0}";
		mFormatStringDirty = false;
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		// Do this so that our Update function is called at the correct time
		Futile.Instance.SignalUpdate -= HandleUpdate;
		// Unsubscribing first keeps exactly one handler if the label is added to the stage again.
		// A second handler would advance the count twice per frame.
		Futile.Instance.SignalUpdate += HandleUpdate;
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		
		Futile.Instance.SignalUpdate -= HandleUpdate;
	}

	protected override void HandleUpdate() 
	{
		base.HandleUpdate();

		// We're done here
		if (Mode == Modes.None)
			return;

		// Paused - just skip the time passing and we go off where we left
		if (Paused)
			return;

		// Track how long we've been counting
		mTimeTaken += Time.deltaTime;

		// How far to move this frame
		float delta = mVelocity * Time.deltaTime;

		// Accumulate in the real number
		// That way when we are counting by small amounts, it still counts up
		mRealNumber += delta;

		// Cache the current number
		int oldNumber = mNumber;

		if (Mode == Modes.Up)
		{
			// Counting up rounds up, so any fractional progress already shows the next integer;
			// for example, a real value of 10.2 displays as 11. Reaching or passing the goal stops
			// the count.
			mNumber = Mathf.CeilToInt(mRealNumber);
			if (mNumber >= mGoal)
				Stop();
		}
		else
		{
			// Counting down rounds down, which mirrors the up case; for example, 10.8 displays as
			// 10.
			mNumber = Mathf.FloorToInt(mRealNumber);
			if (mNumber <= mGoal)
				Stop();
		}

		SyncNumber(oldNumber);
	}

	protected void SyncNumber(int oldNumber)
	{
		if (mNumber != oldNumber || mFormatStringDirty)
		{
			mFormatStringDirty = false;
			
			// Only values strictly above one million are shortened; for example, 2500000 shows as
			// "2.500M", while exactly 1000000 uses the normal format.
			if (TruncateHighValue && mNumber > 1000000)
			{
				Text = string.Format("{0:0.000}", (mNumber / 1000000f)) + "M";
			}
			else if (!string.IsNullOrEmpty(FormatString))
			{
				Text = FLoc.FormatRaw(FormatString, mNumber);   
			}
			else
			{           
				Text = mNumber.ToString();
			}
		}
	}

	protected void Stop()
	{
		Mode = Modes.None;
		mVelocity = 0;
		
		// Patch any rounding errors
		mNumber = mGoal;
		// Snapping the real value to the goal means a later count starts from an exact integer
		// instead of carrying the leftover fraction.
		mRealNumber = (float)mNumber;
	}

	/// <summary>
	/// Adds the given number from our current value
	/// 
	/// Length is the total time (in seconds) that it will take to get there
	/// If you want the pinball to appear instantly, set it to 0
	/// 
	/// If you pass in immediate, then the number is set immediately for us
	/// </summary>
	/// <param name="number">Number.</param>
	public void AddNumber(int number, float length = 1f, bool immediate = false, string soundSet = "")
	{
		// Adds to the goal, not the displayed number, so several calls during one count stack up.
		// With the goal at 100 and the display at 60, adding 50 counts on to 150.
		SetNumber(number + mGoal, length, immediate, soundSet);
	}

	/// <summary>
	/// Counts us up (or down) to the given number over "length" seconds
	/// 
	/// If you want the pinball to appear instantly, set it to 0
	/// 
	/// If you pass in immediate, then the number is set immediately for us
	/// </summary>
	public void SetNumber(int n, float length = 1f, bool immediate = false, string soundSet = "")
	{	
		// Should we just go immediately?
		if (immediate || (Mathf.Abs(length) < FUtil.Epsilon || (mFormatStringDirty && n == mNumber)))
		{
			// Captured before Stop overwrites mNumber, so SyncNumber sees the jump and redraws the
			// text.
			int oldNumber = mNumber;
			mGoal = n;
			Stop();
			// Apply our formatting change if we got this far
			SyncNumber(oldNumber);
			return;
		}
		
		// Track our original mode
		Modes originalMode = Mode;

		// No - apply the request as normal
		mGoal = n;

		// Are we counting up?
		if (mGoal > mNumber)
		{
			Mode = Modes.Up;
			if(!string.IsNullOrEmpty(soundSet)) FApp.SoundManager.PlaySoundSet(soundSet);
		}
		else if (mGoal < mNumber)
		{
			// NO - we're counting down
			Mode = Modes.Down;
			if(!string.IsNullOrEmpty(soundSet)) FApp.SoundManager.PlaySoundSet(soundSet);
		}
		else
		{
			// We're there
			Mode = Modes.None;
		}

		// What if we don't need to count
		switch (Mode)
		{
		case Modes.None:
			mVelocity = 0;
			break;
		case Modes.Up:
		case Modes.Down:
			// Restart the interpolation if we were not already doing it
			if (Mode != originalMode)
				mTimeTaken = 0;

			// The sign of the velocity follows the direction; for example, going from 0 to 500
			// over 2 s gives 250 per second. Length is non-zero here because near-zero lengths
			// take the immediate path.
			mVelocity = (float)(mGoal - mNumber) / (length);
			break;
		}

	}

	/// <summary>
	/// Finish this instance.
	/// </summary>
	public void Finish()
	{
		Stop();
	}
}

/// <summary>
/// FUI Pips progress bar.
/// Towers, Tasks etc have a progress bar with a set number of pips
/// You need to specify the max number of pips in SetData, and then use Check to fill individual pips
/// 
/// In the FUI, completed goals are specified as fractions e.g. 1/10
/// You can add this as a separate objective drawing method - don't bindto it
/// 
/// </summary>
public class FUIPipsProgressBar : FNode
{
	// The pip buttons, left to right
	protected List<FUIToggleButton> mPips = new List<FUIToggleButton>();

	// Size of the bar, in points (1px not 2px).
	// This will be different from FNode.extents
	protected Vector2 mBackgroundSize = new Vector2(0, 0);

	/// <summary>
	/// Initializes a new pips progress bar
	/// The pip quads are added as children of this node
	/// </summary>
	public FUIPipsProgressBar(string name = "") : base(name)
	{

	}

	/// <summary>
	/// Set the data for hte progress bar
	/// - pipOff: texture name for empty pip
	/// - pipOn: texture name for filled pip
	/// - numPips: Number of pips to draw in the bar
	/// - pipSize is the size of each pip in POINTS
	/// </summary>
	public void SetData(string pipOff, string pipOn, int numPips, Vector2 pipSize)
	{
		// Must have a valid number to continue
		if (numPips <= 0)
			return;
		
		// Add the pips
		FUIToggleButton pip;
		// Each call appends pips, so pips from an earlier call stay in mPips and on the node. Each
		// pip after the first is chained to the right edge of the one before it.
		for (int i=0; i<numPips; i++)
		{
			pip = new FUIToggleButton(); 
			pip.SetForeground(pipOn); 
			pip.SetForegroundUnchecked(pipOff);
			pip.Collider.Enabled = false; // need to repeat this after setForeground as by def it resets enabled
			pip.Checked = false; 

			// First one gets constrained 
			if (i == 0)
				pip.AddSimpleConstraintX(pipSize.x, null, FNode.Sides.Left, FNode.Sides.Left, 0, ScaleControls.Width);
			else
				pip.AddSimpleConstraintX(pipSize.x, mPips[i-1], FNode.Sides.Right, FNode.Sides.Left, 0, ScaleControls.Width);
			
			pip.AddSimpleConstraintY(pipSize.y, null , FNode.Sides.CenterY, FNode.Sides.CenterY, 0, ScaleControls.Width);
			
			mPips.Add(pip);
			this.AddChild(pip);
		}
	}
     
	/// <summary>
	/// Check one of the pips
	/// index range is 0, numPips - 1
	/// </summary>
	public void Check(int index, bool check)
	{
		// Indices at or past the pip count are ignored, so Check does nothing before SetData has
		// run.
		if (index >= mPips.Count)
			return;

		mPips[index].Checked = check;
	}
}
