/*
 * Builds a story event entry as a vertical sequence of dialogue blocks, each made of a character
 * portrait, a speech bubble and the text inside it, and reports the resulting height through
 * ItemSize. The inherited icon is hidden because the portraits take its place. SetData discards
 * all nodes created by the previous call through ClearLabels and rebuilds them, keeping the three
 * lists for reuse. Blocks are stacked by a running offset from the panel's top, negated for every
 * Y constraint, and a speaker on the right mirrors the block's horizontal arrangement.
 */
using System.Collections.Generic;
using UnityEngine;

//------------------------------------------------------------------------------------
public class FObjectiveEventStoryPanel : FObjectiveEventPanel
{
	protected 	const 	float					cBorderLeftOffset = 10.0f;
	protected	const	float					cBorderRightOffset = 10.0f;
	protected	const	float					cHorizSpacing = 5.0f;
	protected	const	float					cBubbleTextBorderTop = 8.0f;
	protected	const	float					cBubbleTextBorderBottom = 8.0f;
	protected	const	float					cBubbleTextBorderWithoutPointer = 4.0f;
	protected	const	float					cBubbleTextBorderWithPointer = 16.0f;
	protected	const	float					cTextFontSize = 16.0f;
	protected	const	float					cSpacingBetweenCharacterBlocks = 7.0f;
	
	/// <summary>
	/// A 30x30 portrait size that also fixes the minimum panel height.
	/// </summary>
	protected		Vector2 					cPortraitIconSize = new Vector2(30.0f, 30.0f);
	
	protected		List<FSprite>				mPortraitIcons = null;
	protected		List<FLabel>				mTextLabels = null;
	protected		List<FSlicedSprite>			mTextBubbles = null;
	protected		FObjectiveEventStoryData	mEventData = null;
	
	// --------------------------------------------------------------------
	public FObjectiveEventStoryPanel()
	{
	}
	
	// --------------------------------------------------------------------
	public override void Init(Vector2 panelSize)
	{
		base.Init(panelSize);
	}
	
	// --------------------------------------------------------------------
	public void SetData(FObjectiveEventStoryData data, bool showDivider)
	{
		if (data == null)
		{
			return;
		}
		mEventData = data;
		// Hide the already existent icon image.
		ShowIcon(false, string.Empty, Vector2.zero, 0.0f, Color.white);
		// Show or hide the bottom divider.
		ShowDivider(showDivider);
		// Set the dynamic text sizes and positions
		float textMaxWidth = mPanelSize.x - cBorderLeftOffset - cPortraitIconSize.x - cHorizSpacing - cBubbleTextBorderWithoutPointer - cBubbleTextBorderWithPointer - cBorderRightOffset;
		// Text width leaves room for both side margins, the 30-wide portrait, its 5 gap and both
		// bubble paddings, so a 400-wide panel gives 400 - 75 = 325. The first block starts one
		// margin (10) below the top.
		float objectiveY = cBorderLeftOffset;
		ClearLabels();
		if (mPortraitIcons == null)
		{
			mPortraitIcons = new List<FSprite>();
		}
		if (mTextLabels == null)
		{
			mTextLabels = new List<FLabel>();
		}
		if (mTextBubbles == null)
		{
			mTextBubbles = new List<FSlicedSprite>();
		}
		for (int i = 0; i < mEventData.StoryEvents.Count; i++)
		{
			FStoryEvent storyEvent = mEventData.StoryEvents[i];
			// Blocks after the first are separated by 7.
			if (i > 0)
			{
				objectiveY += cSpacingBetweenCharacterBlocks;
			}
			float portraitLeft = 0.0f;
			float bubbleLeft = 0.0f;
			float textBubbleLeft = 0.0f;
			bool flipArrow = false;
			float portraitFlip = 1.0f;
			// Left speaker: portrait at 10, bubble at 45, text padded 16 inside the bubble on the
			// portrait side. Right speaker: portrait at panelWidth - 40 and mirrored horizontally,
			// bubble at 10, text padded only 4.
			if (storyEvent.CharacterSide == FStoryEvent.CharacterSides.Left)
			{
				portraitLeft = cBorderLeftOffset;
				bubbleLeft = portraitLeft + cPortraitIconSize.x + cHorizSpacing;
				textBubbleLeft = bubbleLeft + cBubbleTextBorderWithPointer;
				portraitFlip = 1.0f;
				flipArrow = true;
			}
			else
			{
				portraitLeft = mPanelSize.x - cBorderLeftOffset - cPortraitIconSize.x;
				bubbleLeft = cBorderLeftOffset;
				textBubbleLeft = bubbleLeft + cBubbleTextBorderWithoutPointer;
				portraitFlip = -1.0f;
				flipArrow = false;
			}
			// Portrait.
			string portraitName = FStoryPanel.GetCharacterPortraitName(storyEvent.CharacterName);
			FSprite characterPortrait = new FSprite(portraitName);
			characterPortrait.AddSimpleConstraintX(cPortraitIconSize.x, FNode.Sides.LEFT, FNode.Sides.LEFT, portraitLeft, FNode.ScaleControls.ALL);
			characterPortrait.AddSimpleConstraintY(cPortraitIconSize.y, FNode.Sides.TOP, FNode.Sides.TOP, objectiveY * -1.0f, FNode.ScaleControls.ALL);
			characterPortrait.SetFlipScale(portraitFlip, 1.0f);
			AddChild(characterPortrait);
			mPortraitIcons.Add(characterPortrait);
			// Text.
			FLabel textLabel = new FLabel(FHUD.DefaultFontStyle, storyEvent.Text, cTextFontSize);
			textLabel.JustificationX = FNode.Sides.LEFT;
			textLabel.JustificationY = FNode.Sides.TOP;
			textLabel.Color = FUtil.FromHex(this.Color, "352110");
			// A negative measured height is clamped to zero so the running offset never moves
			// upward.
			float textheight = Mathf.Max(0.0f, CalculateTextHeight(textLabel, textMaxWidth, cTextFontSize));
			textLabel.AddSimpleConstraintX(textMaxWidth, FNode.Sides.LEFT, FNode.Sides.LEFT, textBubbleLeft, FNode.ScaleControls.ALL);
			// The text sits 8 below the bubble's top, and the bubble is 16 taller than the text,
			// which leaves 8 below it as well.
			textLabel.AddSimpleConstraintY(textheight, FNode.Sides.TOP, FNode.Sides.TOP, (objectiveY * -1.0f) - cBubbleTextBorderTop, FNode.ScaleControls.ALL);
			mTextLabels.Add(textLabel);
			// Text bubble.
			FSlicedSprite textBubble = new FSlicedSprite("ObjPanelTextBubble02.png");
			// The bubble is the text width plus both paddings, 325 + 20 = 345 in the example, so
			// on the left it ends at 390, one margin from the edge, and on the right it ends at
			// 355, 5 before the portrait at 360.
			textBubble.AddSimpleConstraintX(textMaxWidth + cBubbleTextBorderWithPointer + cBubbleTextBorderWithoutPointer, FNode.Sides.LEFT, FNode.Sides.LEFT, bubbleLeft, FNode.ScaleControls.ALL);
			textBubble.AddSimpleConstraintY(textheight + cBubbleTextBorderTop + cBubbleTextBorderBottom, FNode.Sides.TOP, FNode.Sides.TOP, objectiveY * -1.0f, FNode.ScaleControls.ALL);
			// The bubble image is flipped only for left speakers, so one image serves both sides.
			textBubble.FlipSprite(flipArrow, false);
			mTextBubbles.Add(textBubble);
			// Add controls.
			AddChild(textBubble);
			// The bubble is added before its label, so the label follows it in child order.
			AddChild(textLabel);
			// Advance state to the next message.
			objectiveY += textheight + cBubbleTextBorderTop + cBubbleTextBorderBottom;
		}
		
		ResizeChildren();
		
		// Make sure the panel has enough height for a minimal spacing between panels.
		objectiveY += cBorderLeftOffset;
		// After a bottom margin, the height is raised to at least the larger of the Init height
		// and 10 + 30 + 10 = 50, enough for one portrait.
		float minPanelHeight = Mathf.Max(mPanelSize.y, cBorderLeftOffset + cPortraitIconSize.y + cBorderLeftOffset);
		if (objectiveY < minPanelHeight)
		{
			// If the text isn't too tall, force the panel to have a minimal distance between them
			objectiveY = minPanelHeight;
		}
		ItemSize = new Vector2(mPanelSize.x, objectiveY);
	}
	
	// --------------------------------------------------------------------
	protected void ClearLabels()
	{
		// Clear portraits.
		if (mPortraitIcons != null)
		{
			// Each list's nodes are detached from this panel, then the list is emptied but kept
			// for the next SetData.
			for (int i = 0; i < mPortraitIcons.Count; i++)
			{
				RemoveChild(mPortraitIcons[i]);
			}
			mPortraitIcons.Clear();
		}
		// Clear labels.
		if (mTextLabels != null)
		{
			for (int i = 0; i < mTextLabels.Count; i++)
			{
				RemoveChild(mTextLabels[i]);
			}
			mTextLabels.Clear();
		}
		// Clear backgrounds.
		if (mTextBubbles != null)
		{
			for (int i = 0; i < mTextBubbles.Count; i++)
			{
				RemoveChild(mTextBubbles[i]);
			}
			mTextBubbles.Clear();
		}
	}
}
