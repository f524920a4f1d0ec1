/*
 * Base class for rows in the event log scroll list. Initialize adds the background, sized from the
 * parent page's EntrySize, then calls the virtual LayoutEntry for subclass content, then
 * HandleResize. Subclasses call the protected layout helpers from LayoutEntry. Those helpers
 * create each widget once and add its constraints and child link on every call. CompareTo orders
 * entries by timestamp.
 */
using UnityEngine;
using System;

public abstract class FUIEventLogEntry : FUIScrollListItem, IComparable
{
	// -------------------------------------------------------------------------------------------------
	public const float cTitlePointSize = 40.0f;
	public const float cTitleOffsetY = 15.0f;
	public const float cTextPointSize = 20.0f;
	public const float cSideTextSize = 105.0f;
	public const float cTimeTextPointSize = 20.0f;

	public const float cIconSize = 64.0f;
	public const float cIconXOffset = 31.0f;

	public const float cButtonXSize = 190.0f;
	public const float cButtonYSize = 50.0f;

	// -------------------------------------------------------------------------------------------------
	protected FSlicedSprite mBackground; 
	protected FPageEvents mParent; 
	protected FSprite mIcon;
	protected FLabel mNewLabel;
	protected FLabel mTimestamp;
	protected FLabel mTitle;
	protected FLabel mText;
	protected FUIButton mButton;
	protected FUIButton mDetailsButton;

	public DateTime timestamp;

	public Color cTimeTextColor = Color.grey;

	// -------------------------------------------------------------------------------------------------
	public FUIEventLogEntry(FPageEvents page, DateTime time)
	{
		mParent = page;
		timestamp = time;
	}

	/// <summary>
	/// Ascending by timestamp, so older entries sort first. A null or non-entry argument returns 1,
	/// which places this entry after it.
	/// </summary>
	public int CompareTo(object obj)
	{
		if (obj == null) return 1;

		FUIEventLogEntry otherEntry = obj as FUIEventLogEntry;
		if (otherEntry == null) return 1;

		return timestamp.CompareTo(otherEntry.timestamp);
	}
	
	/// <summary>
	/// The background must exist first, because the icon, title and buttons are constrained against
	/// mBackground. HandleResize runs last, after the subclass content has been added.
	/// </summary>
	public override void Initialize()
	{
		base.Initialize ();

		LayoutBase ();

		LayoutEntry ();

		HandleResize();
	}

	protected void LayoutBase()
	{
		if (mBackground == null)
		{
			mBackground = new FSlicedSprite("VectorBox04.png");
		}

		mBackground.AddSimpleConstraintX(mParent.EntrySize.x);
		mBackground.AddSimpleConstraintY(mParent.EntrySize.y);
		this.AddChild(mBackground);
	}

	/// <summary>
	/// Widgets are created only on the first call. Later calls keep the original icon, title and
	/// text and only re-add their constraints, while the timestamp text is recomputed every time.
	/// </summary>
	protected void LayoutStandardIconAndText(string iconName, string title, string text)
	{
		// Icon
		if (mIcon == null)
		{
			mIcon = new FSprite(iconName);
		}
		mIcon.AddSimpleConstraintX(cIconSize, null, FNode.Sides.Left, FNode.Sides.Left, cIconXOffset);
		mIcon.AddSimpleConstraintY(cIconSize, null, FNode.Sides.Top, FNode.Sides.Top, -30.0f);
		this.AddChild(mIcon);

		// NEW 
		if (mNewLabel == null)
		{
			mNewLabel = new FLabel ("NEWLabel", FHUD.DefaultStrokeTitleFontStyle, "NEW!", 24.0f);
			mNewLabel.Color = FUtil.FromHex (Color, "fefb6c");
		}
		// Centers the NEW badge over the icon and hides it. Nothing here shows it again.
		mNewLabel.AddSimpleConstraintX (mNewLabel.TextWidth, mIcon, FNode.Sides.Center, FNode.Sides.Center, 0);
		mNewLabel.AddSimpleConstraintY (mNewLabel.TextHeight, mIcon, FNode.Sides.Top, FNode.Sides.Top, 0.5f * mNewLabel.TextHeight);
		mNewLabel.Visible = false;
		this.AddChild (mNewLabel);

		// Timestamp
		if (mTimestamp == null)
		{
			mTimestamp = new FLabel(FHUD.DefaultFontStyle, string.Empty, cTimeTextPointSize);
		}
		mTimestamp.AddSimpleConstraintX(84.0f, mIcon, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
		mTimestamp.AddSimpleConstraintY(30.0f, mIcon, FNode.Sides.Bottom, FNode.Sides.Top, 0.0f);
		this.AddChild(mTimestamp);
		// Shows the time elapsed since the event, measured against UtcNow, so timestamp is
		// expected to be UTC. For example, an event 90 seconds old passes 90 to FormatTime.
		mTimestamp.Text = FUtil.FormatTime((float)(DateTime.UtcNow - timestamp).TotalSeconds);
		mTimestamp.Color = cTimeTextColor;

		// constant during all of the following chunks
		float textCenterYOffset = 44.0f;

		// Title
		float titleSizeX = mParent.EntrySize.x - 115.0f - 125.0f;
		if (mTitle == null)
		{
			mTitle = new FLabel(FHUD.DefaultTitleFontStyle, title, cTitlePointSize);
			mTitle.Justify(FNode.Sides.Center, FNode.Sides.Middle);
		}
		mTitle.AddSimpleConstraintX(titleSizeX, mBackground, FNode.Sides.Center, FNode.Sides.Center, -10.0f);
		mTitle.AddSimpleConstraintY(textCenterYOffset, mBackground, FNode.Sides.Top, FNode.Sides.Top, -cTitleOffsetY);
		this.AddChild(mTitle);
		
		// Text
		float textSizeX = mParent.EntrySize.x - 115.0f - 125.0f;
		float textSizeY = 46.0f;
		if (mText == null)
		{
			mText = new FLabel(FHUD.DefaultFontStyle, text, cTextPointSize);
			mText.Justify(FNode.Sides.Center, FNode.Sides.Middle);
			mText.Wrap = true;
		}
		mText.AddSimpleConstraintX(textSizeX, mTitle, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
		mText.AddSimpleConstraintY(textSizeY, mTitle, FNode.Sides.Bottom, FNode.Sides.Top, -5.0f);
		this.AddChild(mText);
	}

	protected void LayoutStandardButton(string buttonText, Action<FUIButton, FTouch> releaseAction)
	{
		// Button
		if (mButton == null)
		{
			mButton = new FUIButton();
			mButton.SetColliderSizeScale(1.2f, 1.2f);
			mButton.SetBackground(FHUD.DefaultButtonBGImage);
		}
		mButton.SetText(buttonText, FHUD.DefaultTitleFontStyle, 48.0f, 14.0f);
		// Removing before adding keeps a single subscription of this handler when the layout runs
		// again.
		mButton.HandleRelease -= releaseAction;
		mButton.HandleRelease += releaseAction;
		mButton.AddSimpleConstraintX(cButtonXSize, mBackground, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
		mButton.AddSimpleConstraintY(cButtonYSize, mBackground, FNode.Sides.Bottom, FNode.Sides.Bottom, 10.0f);
		AddChild(mButton);
	}

	protected void LayoutDetailsButton(string buttonText, Action<FUIButton, FTouch> releaseAction)
	{
		// Button
		if (mDetailsButton == null)
		{
			mDetailsButton = new FUIButton();
			mDetailsButton.SetColliderSizeScale(1.2f, 1.2f);
			mDetailsButton.SetBackground(FHUD.DefaultButtonBGImage);
		}
		mDetailsButton.SetText(buttonText, FHUD.DefaultTitleFontStyle, 48.0f, 14.0f);
		mDetailsButton.HandleRelease -= releaseAction;
		mDetailsButton.HandleRelease += releaseAction;
		// Centers the details button under the icon at a fixed width of 104, bottom-aligned like
		// the main button.
		mDetailsButton.AddSimpleConstraintX(104.0f, mIcon, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
		mDetailsButton.AddSimpleConstraintY(cButtonYSize, mBackground, FNode.Sides.Bottom, FNode.Sides.Bottom, 10.0f);
		AddChild(mDetailsButton);
	}

	/// <summary>
	/// Hook for subclass content. The default adds nothing, so the row shows only its background.
	/// </summary>
	protected virtual void LayoutEntry()
	{

	}
}

public class FUIEventLogDummyEntry : FUIEventLogEntry
{
	public FUIEventLogDummyEntry(FPageEvents page, DateTime time) : base(page, time)
	{

	}

	/// <summary>
	/// Placeholder content using the standard icon-and-text layout.
	/// </summary>
	protected override void LayoutEntry()
	{
		LayoutStandardIconAndText("UIAttacklog.png", "Dummy Event!", "You shouldn't be able to read this.");
	}
}
