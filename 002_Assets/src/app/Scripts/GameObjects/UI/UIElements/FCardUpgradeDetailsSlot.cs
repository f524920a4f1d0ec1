/*
 * Fills a scroll-list row for one card level with a star badge showing the level number and a
 * wrapped text label with that level's upgrade string. Init creates each node once, then
 * re-applies the constraints and re-adds the nodes on every call.
 */
using UnityEngine;
public class FCardUpgradeDetailsSlot : FUIScrollListItem
{
	protected FSlicedSprite mBackground;
	protected FUIVisualText mLevel;
	protected FLabel mDetails;

	public FCardUpgradeDetailsSlot()
	{
	}

	public void Init(FCard card, int level, Vector2 size)
	{
		// BG
		if (mBackground == null)
		{
			mBackground = new FSlicedSprite("UpgradeDetailsSlotBG", "VectorBox04.png");
		}
		mBackground.AddSimpleConstraintX(size.x, null, Sides.Center, Sides.Center);
		mBackground.AddSimpleConstraintY(size.y, null, Sides.Middle, Sides.Middle);
		AddChild(mBackground);

		// Level
		float squareY = size.y * 0.75f;
		if (mLevel == null)
		{
			mLevel = new FUIVisualText("UpgradeDetailsSlotLevel");
			mLevel.SetBackground("CardStar.png");
			// The level number is written only when the badge is first created.
			mLevel.SetText((level).ToString(), FHUD.DefaultStrokeFontStyle, 36);
			mLevel.SetTextColor(Color.white);
			mLevel.JustifyText(squareY, squareY, Sides.Center, Sides.Center, -1, Sides.Middle,Sides.Middle, 0);
		}
		mLevel.AddSimpleConstraintX(squareY, null, Sides.Left, Sides.Left, 10);
		mLevel.AddSimpleConstraintY(squareY, null, Sides.Middle, Sides.Middle);
		AddChild(mLevel);

		// Details
		string details = string.Empty;
		// The level is used as an index into LevelInfo. Levels at or past NumLevels, and null
		// entries, leave the details empty.
		if (card.NumLevels > level)
		{
			FCardLevel cardLevel = card.LevelInfo[level];
			if (cardLevel != null)
			{
				details = cardLevel.GetUpgradeString();
			}
		}

		if (mDetails == null)
		{
			mDetails = new FLabel(FHUD.DefaultFontStyle, string.Empty, 36);
			mDetails.ClipAndWrap(true);
			mDetails.Color = FUtil.FromHex(Color, "612D0F");
			mDetails.Justify(Sides.Center, Sides.Middle);
		}
		// The label fills the width left after the badge area. For example, a 400x100 row gives a
		// label 290 wide, inset 10 from the right.
		mDetails.AddSimpleConstraintX(size.x - size.y - 10, null, Sides.Right, Sides.Right, -10);
		mDetails.AddSimpleConstraintY(size.y - 10, null, Sides.Middle, Sides.Middle);
		AddChild(mDetails);

		// Unlike the level number, the text is set on every Init.
		mDetails.Text = details;

		ResizeChildren();
	}
}
