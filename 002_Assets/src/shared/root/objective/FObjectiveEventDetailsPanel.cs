/*
 * Lays out one objective event entry: a title row with an icon, followed by indented detail lines,
 * and reports the total height through ItemSize. Init must run first, because SetData writes to
 * the title label that Init creates and reads the panel size. Each SetData call removes the
 * previous detail labels and builds new ones while reusing the title label, so one panel can be
 * refilled with different data. Vertical positions accumulate in a running offset measured down
 * from the panel's top, which is why every Y constraint receives a negated value.
 */
using System.Collections.Generic;
using UnityEngine;

//------------------------------------------------------------------------------------
public class FObjectiveEventDetailsPanel : FObjectiveEventPanel
{
	protected 	const 	float					cTitleFontSize = 16.0f;
	protected	const	float					cTextLeftOffset = 10.0f;
	protected	const	float					cTextRightOffset = 5.0f;
	protected	const	float					cTextVerticalSpacing = 2.0f;
	protected	const	float					cDetailTextLeftIndent = 7.0f;
	
	protected		FLabel 							mTitleLabel = null;
	protected		List<FLabel>					mDetailLabels = null;
	protected		FObjectiveEventDetailsData		mEventData = null;
	
	// --------------------------------------------------------------------
	public FObjectiveEventDetailsPanel()
	{
	}
	
	// --------------------------------------------------------------------
	public override void Init(Vector2 panelSize)
	{
		base.Init(panelSize);
		// The label is created only once; later Init calls just re-add it as a child.
		if (mTitleLabel == null)
		{
			mTitleLabel = new FLabel(FHUD.DefaultFontStyle, string.Empty, cTitleFontSize);
			mTitleLabel.JustificationX = FNode.Sides.LEFT;
			mTitleLabel.JustificationY = FNode.Sides.TOP;
			mTitleLabel.Color = Color.white;
		}
		AddChild(mTitleLabel);
	}
	
	// --------------------------------------------------------------------
	public void SetData(FObjectiveEventDetailsData data, bool showDivider)
	{
		if (data == null)
		{
			return;
		}
		mEventData = data;
		Color titleTextColor = Color.white;
		Vector2 iconSize = Vector2.zero;
		string iconSprite = string.Empty;
		Color iconColor = Color.white;
		// Alert events get a 15x15 red lightning icon and a white title; all other types get a
		// 12x12 indent icon and a gold-tinted title.
		if (mEventData.EventType == FObjectiveEventDetailsData.EventTypes.Alert)
		{
			iconSize.Set(15.0f, 15.0f);
			iconSprite = "LightningBolt.png";
			iconColor = FUtil.FromHex(this.Color, "D00000");
			titleTextColor = Color.white;
		}
		else
		{
			iconSize.Set(12.0f, 12.0f);
			iconSprite = "ObjPanelTextIndent.png";
			iconColor = Color.white;
			titleTextColor = FUtil.FromHex(this.Color, "DAAE26");
		}
		ShowDivider(showDivider);
		// Set the dynamic text sizes and positions
		float titleTextLeft = cTextLeftOffset + iconSize.x + cTextLeftOffset;
		// The title starts after a margin, the icon and a second margin: for an alert 10 + 15 + 10
		// = 35, so a 300-wide panel gives a title width of 300 - 35 - 5 = 260.
		float titleTextWidth = mPanelSize.x - titleTextLeft - cTextRightOffset;
		float objectiveY = 0.0f;
		mTitleLabel.Text = mEventData.ObjectiveTitle;
		mTitleLabel.Color = titleTextColor;
		float titleHeight = CalculateTextHeight(mTitleLabel, titleTextWidth, cTitleFontSize);
		mTitleLabel.AddSimpleConstraintX(titleTextWidth, FNode.Sides.LEFT, FNode.Sides.LEFT, titleTextLeft, FNode.ScaleControls.ALL);
		// Title and icon are centered against each other, and whichever is shorter is pushed down
		// by half the difference. With a 20-high title and a 15 icon, the title sits at 10 and the
		// icon at 10 + 2.5 = 12.5.
		float titleTextTopOffset = cTextLeftOffset + Mathf.Max(0.0f, (iconSize.y - titleHeight) * 0.5f);
		// The label's box is made 5 taller than the measured text height.
		mTitleLabel.AddSimpleConstraintY(titleHeight + cTextRightOffset, FNode.Sides.TOP, FNode.Sides.TOP, titleTextTopOffset * -1.0f, FNode.ScaleControls.ALL);
		float iconTopOffset = cTextLeftOffset + Mathf.Max(0.0f, (titleHeight - iconSize.y) * 0.5f);
		ShowIcon(true, iconSprite, iconSize, iconTopOffset * -1.0f, iconColor);
		
		// Details start below the taller of icon and title, e.g. 10 + max(15, 20) = 30;
		// cTextLeftOffset doubles as the top margin.
		objectiveY = cTextLeftOffset + Mathf.Max(iconSize.y, titleHeight);
		
		ClearDetailLabels();
		if (mDetailLabels == null)
		{
			mDetailLabels = new List<FLabel>();
		}
		// Detail lines are indented 7 further and lose the same width, giving left 42 and width
		// 253 in the example above.
		titleTextLeft += cDetailTextLeftIndent;
		titleTextWidth -= cDetailTextLeftIndent;
		for (int i = 0; i < mEventData.ObjectiveDetails.Count; i++)
		{
			// Each detail gets 2 of spacing, is placed at the running offset, and then advances
			// the offset by its measured height.
			objectiveY += cTextVerticalSpacing;
			FLabel detailLabel = new FLabel(FHUD.DefaultFontStyle, mEventData.ObjectiveDetails[i], cTitleFontSize);
			detailLabel.JustificationX = FNode.Sides.LEFT;
			detailLabel.JustificationY = FNode.Sides.TOP;
			detailLabel.Color = FUtil.FromHex(this.Color, "C0C0C0");
			float detailHeight = CalculateTextHeight(detailLabel, titleTextWidth, cTitleFontSize);
			detailLabel.AddSimpleConstraintX(titleTextWidth, FNode.Sides.LEFT, FNode.Sides.LEFT, titleTextLeft, FNode.ScaleControls.ALL);
			detailLabel.AddSimpleConstraintY(detailHeight + cTextRightOffset, FNode.Sides.TOP, FNode.Sides.TOP, objectiveY * -1.0f, FNode.ScaleControls.ALL);
			AddChild(detailLabel);
			mDetailLabels.Add(detailLabel);
			objectiveY += detailHeight;
		}
		
		ResizeChildren();
		
		// Make sure the panel has enough height for a minimal spacing between panels.
		objectiveY += cTextLeftOffset;
		// After a bottom margin of 10, the height is raised to at least the larger of the Init
		// height and margin + icon + margin (35 for an alert), so short entries keep a uniform
		// spacing.
		float minPanelHeight = Mathf.Max(mPanelSize.y, cTextLeftOffset + iconSize.y + cTextLeftOffset);
		if (objectiveY < minPanelHeight)
		{
			// If the text isn't too tall, force the panel to have a minimal distance between them
			objectiveY = minPanelHeight;
		}
		ItemSize = new Vector2(mPanelSize.x, objectiveY);
	}
	
	// --------------------------------------------------------------------
	protected void ClearDetailLabels()
	{
		// Each old detail label is detached from this panel before the list is emptied; the list
		// itself is kept for reuse.
		if (mDetailLabels != null)
		{
			for (int i = 0; i < mDetailLabels.Count; i++)
			{
				RemoveChild(mDetailLabels[i]);
			}
			mDetailLabels.Clear();
		}
	}
}
