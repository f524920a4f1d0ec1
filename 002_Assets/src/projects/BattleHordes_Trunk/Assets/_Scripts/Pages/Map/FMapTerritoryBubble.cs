/*
 * Builds the bubble once and reuses it. Each Init creates any missing sprite or label, sets its
 * layout constraints again, re-adds it and fills the texts from the level. The background hangs
 * from the node's top, and the title sits a border inside the background. The details fill the
 * space below the title, and the pointer sits at the node's bottom.
 */
using UnityEngine;

// The speech bubble the world map shows over a territory: its name, and either what unlocks it or its intro text.
public class FMapTerritoryBubble : FNode
{
    public static Vector2 cBubbleSize = new Vector2(320.0f, 160.0f);
    public static Vector2 cBubblePointerSize = new Vector2(32.0f, 32.0f);
    public static float cTitleHeight = 44.0f;
    public static float cBorder = 12.0f;

    protected FCampaignLevel mLevel;
    protected FSlicedSprite mBackground;
    protected FSprite mPointer;
    protected FLabel mTitle;
    protected FLabel mDetails;

    public FMapTerritoryBubble() : base("TerritoryBubble")
    {
    }

    public FCampaignLevel Level
    {
        get { return mLevel; }
    }

    public void Init(FCampaignLevel level)
    {
        mLevel = level;

        if (mPointer == null)
        {
            mPointer = new FSprite("BubblePointer", "BubblePointer.png");
        }
        mPointer.AddSimpleConstraintX(cBubblePointerSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
        mPointer.AddSimpleConstraintY(cBubblePointerSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 0.0f);
        AddChild(mPointer);

        if (mBackground == null)
        {
            mBackground = new FSlicedSprite("BubbleBackground", "VectorBox06.png");
        }
        mBackground.AddSimpleConstraintX(cBubbleSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
        mBackground.AddSimpleConstraintY(cBubbleSize.y, null, FNode.Sides.Top, FNode.Sides.Top, 0.0f);
        AddChild(mBackground);

        if (mTitle == null)
        {
            mTitle = new FLabel("BubbleTitle", FHUD.DefaultTitleFontStyle, string.Empty, 32.0f);
        }
        // The title and the details are 320 - 2 x 12 = 296 wide, a border in from each side of the
        // background.
        mTitle.AddSimpleConstraintX(cBubbleSize.x - cBorder * 2.0f, mBackground, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
        mTitle.AddSimpleConstraintY(cTitleHeight, mBackground, FNode.Sides.Top, FNode.Sides.Top, -cBorder);
        AddChild(mTitle);

        if (mDetails == null)
        {
            mDetails = new FLabel("BubbleDetails", FHUD.DefaultFontStyle, string.Empty, 20.0f);
            mDetails.ClipAndWrap(true);
            mDetails.JustificationY = FNode.Sides.Top;
        }
        mDetails.AddSimpleConstraintX(cBubbleSize.x - cBorder * 2.0f, mBackground, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
        // The details take what is left of the 160-high background after the title and three
        // borders, 160 - 44 - 36 = 80, starting a border below the title.
        mDetails.AddSimpleConstraintY(cBubbleSize.y - cTitleHeight - cBorder * 3.0f, mTitle, FNode.Sides.Bottom, FNode.Sides.Top, -cBorder);
        AddChild(mDetails);

        // With a null level the labels keep their earlier text. A locked level shows what the
        // human player still needs, and an unlocked one shows its intro.
        if (level != null)
        {
            mTitle.Text = level.VisibleName();
            mDetails.Text = level.Locked ? level.GetLockedDetails(FApp.PlayerData.HumanPlayer) : level.IntroText();
        }
    }
}
