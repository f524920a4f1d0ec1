/*
 * Shows the details of one card for one player: a title, a wrapped description, the card's level
 * beside a star badge, and a scroll list with one row per buff of the player's matching item type.
 * Init builds the node tree once and reapplies its layout constraints each time the panel is added
 * to the stage. It then forces a refresh with no card, which removes the visuals until Refresh is
 * called with both a card and a player. Refresh stores that pair and calls RefreshDisplay, which
 * fills the labels and rebuilds the stat list through EnableSimpleBuffList.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// This panel displays hero level, details
// and scrolling stat details.

public class FHeroDetailsPanel : FNode
{
    protected FUICollider mCollider = null;
    protected FSlicedSprite mDialogBackground = null;
    protected FNode mVisualsNode = null;

    protected FLabel mHeroTitle = null;
    protected FCardDisplay mCardDisplay = null;
    protected FLabel mDescription = null;
    /// <summary>
    /// Together with mPlayer, holds the last pair handed to Refresh. Refresh compares them by
    /// reference to skip redundant redraws, and both must be non-null for any content to show.
    /// </summary>
    protected FCard mCard = null;
    protected FPlayer mPlayer = null;

    protected FLabel mLevelText = null;
    protected FUIVisualText mLevelIndicator = null;
    protected FUIScrollList mStatScrollList = null;

    /// <summary>
    /// This is the default outer size. Init reads it, so a new value set through DetailPanelSize
    /// only changes the layout when Init runs again.
    /// </summary>
    protected Vector2 mDetailPanelSize = new Vector2(380f, 340f);
    protected Vector2 mHeroPanelSize = Vector2.zero;

    protected Vector2 mItemScrollListSize = Vector2.zero;
    protected Vector2 mItemSize = Vector2.zero;

    public FHeroDetailsPanel(string name) : 
        base(name)
    {
    }

    public Vector2 DetailPanelSize
    {
        get
        {
            return mDetailPanelSize;
        }
        set
        {
            mDetailPanelSize = value;
            // The hero area is a width share of the panel: the default 380 by 340 panel gives a
            // hero area of 239.4 by 340.
            mHeroPanelSize = new Vector2(mDetailPanelSize.x * 0.63f, mDetailPanelSize.y);
        }
    }
    
    public void Init()
    {
        // Collider
        if (mCollider == null)
        {
            mCollider = new FUICollider("HeroDetailsPanel", false);
        }
        mCollider.AddSimpleConstraintX(mDetailPanelSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.Resize);
        mCollider.AddSimpleConstraintY(mDetailPanelSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.Resize);
        AddChild(mCollider);

        // Visuals Node
        if (mVisualsNode == null)
        {
            mVisualsNode = new FNode("Interior");
        }
        mVisualsNode.AddSimpleConstraintX(mDetailPanelSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.Resize);
        mVisualsNode.AddSimpleConstraintY(mDetailPanelSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.Resize);
        AddChild(mVisualsNode);

        // Header
        if (mHeroTitle == null)
        {
            mHeroTitle = new FLabel(FHUD.DefaultTitleFontStyle, "_Name_", 36f);
            mHeroTitle.Color = Color.white;
        }
        mHeroTitle.AddSimpleConstraintX(mDetailPanelSize.x, mVisualsNode, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.Resize);
        mHeroTitle.AddSimpleConstraintY(46f, mVisualsNode, FNode.Sides.Top, FNode.Sides.Top, 0f, FNode.ScaleControls.Resize);
        mVisualsNode.AddChild(mHeroTitle);

        // Description
        if (mDescription == null)
        {
            mDescription = new FLabel(FHUD.DefaultFontStyle, "_Description_", 20f);
            mDescription.ClipAndWrap(true);
        }
        mDescription.AddSimpleConstraintX(mDetailPanelSize.x, mDialogBackground, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.Resize);
        mDescription.AddSimpleConstraintY(46f, mHeroTitle, FNode.Sides.Bottom, FNode.Sides.Top, -3f, FNode.ScaleControls.Resize);
        mVisualsNode.AddChild(mDescription);

        // This is the side of the level badge's text area. The badge itself is size + 10, so 42 by
        // 42, and the same 42 is subtracted when sizing the stat list below.
        float size = 32f;

        // Level Text
        if (mLevelText == null)
        {
            mLevelText = new FLabel("levelString", FHUD.DefaultTitleFontStyle, "Level", 24f);
            mLevelText.Justify(FNode.Sides.Right, FNode.Sides.Middle);
        }
        // The label spans the left half of the panel and is right-justified, so its text ends next
        // to the badge, which is anchored to the label's right side with an offset of 10.
        mLevelText.AddSimpleConstraintX(mDetailPanelSize.x * 0.5f, null, FNode.Sides.Left, FNode.Sides.Left, 0f, FNode.ScaleControls.Resize);
        mLevelText.AddSimpleConstraintY(46f, mDescription, FNode.Sides.Bottom, FNode.Sides.Top, -3f, FNode.ScaleControls.Resize);
        mVisualsNode.AddChild(mLevelText);

        // Level Indicator
        if (mLevelIndicator == null)
        {
            mLevelIndicator = new FUIVisualText("LevelIndicator");
            mLevelIndicator.SetBackground("CardStar.png");
            mLevelIndicator.SetText("0", FHUD.DefaultStrokeFontStyle, 36f);
            mLevelIndicator.SetTextColor(Color.white);
            mLevelIndicator.JustifyText(size, size,
                FNode.Sides.Center, FNode.Sides.Center, -1f,
                FNode.Sides.Middle, FNode.Sides.Middle, 0f);
        }
        mLevelIndicator.AddSimpleConstraintX(size + 10f, mLevelText, FNode.Sides.Right, FNode.Sides.Left, 10f, FNode.ScaleControls.Resize);
        mLevelIndicator.AddSimpleConstraintY(size + 10f, mLevelText, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.Resize);
        mVisualsNode.AddChild(mLevelIndicator);

        // With the default 340 height the list gets 340 - 49 - 49 - 42 = 200, and each row is the
        // list width by 69, so just under three rows are visible at once.
        mItemScrollListSize = new Vector2(mDetailPanelSize.x, mDetailPanelSize.y - 49 - 49 - (size + 10));
        mItemSize = new Vector2(mItemScrollListSize.x, 69f);
        if (mStatScrollList == null)
        {
            mStatScrollList = new FUIScrollList("StatScrollList");
            mStatScrollList.Initialize(mItemScrollListSize, mItemSize);
        }
        mStatScrollList.AddSimpleConstraintX(mItemScrollListSize.x, mLevelText, FNode.Sides.Left, FNode.Sides.Left, 0f, FNode.ScaleControls.Resize);
        mStatScrollList.AddSimpleConstraintY(mItemScrollListSize.y, mLevelIndicator, FNode.Sides.Bottom, FNode.Sides.Top, -10f, FNode.ScaleControls.Resize);
        mStatScrollList.LayoutVertical(mItemScrollListSize, mItemSize);
        mStatScrollList.ClipToExtents = true;
        mStatScrollList.KeepScrollPositionOnResize = true;
        mVisualsNode.AddChild(mStatScrollList);

        ResizeChildren();
        // Forcing with a null card and player clears any stored pair, which makes RefreshDisplay
        // detach the visuals node. Because HandleAddedToStage calls Init, adding the panel to the
        // stage again also drops the previous card and player until Refresh is called again.
        Refresh(null, null, true);
    }

    public void Refresh(FCard card, FPlayer player, bool force = false)
    {
        // Without force, the same card and player (compared by reference) return early so the list
        // is not rebuilt. Passing force redraws even then.
        if (!force && card == mCard && player == mPlayer)
        {
            return;
        }
        
        mCard = card;
        mPlayer = player;

        RefreshDisplay();
    }

    public void RefreshDisplay()
    {
        // If either value is missing, all content is hidden by detaching the visuals node, while
        // the collider stays attached.
        if (mCard == null || mPlayer == null)
        {
            if (mVisualsNode != null)
            {
                RemoveChild(mVisualsNode);
            }
        }
        else
        {
            // This re-attaches the node that the empty case removed.
            AddChild(mVisualsNode);

            mHeroTitle.Text = mCard.VisibleName;

            // Update level
            int level = mCard.GetLevel(mPlayer);
            mLevelIndicator.SetText(level.ToString(), FHUD.DefaultStrokeFontStyle, 36f);

            mDescription.Text = mCard.Details;
            // The card's ItemType selects which of the player's item types supplies the buffs. A
            // null result leaves the existing rows untouched, because EnableSimpleBuffList returns
            // before clearing them.
            EnableSimpleBuffList(mPlayer.GetItemType(mCard.ItemType));
        }

        ResizeChildren();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        Init();
    }
    
    protected void EnableSimpleBuffList(FItemType itemType)
    {
        if (itemType == null || mStatScrollList == null)
        {
            return;
        }

        // Old rows are removed before the buffs are read, so a null buff list leaves the scroll
        // list empty.
        mStatScrollList.RemoveItems(true);

        List<FBuffData> statBuffs = itemType.GetBuffsData();

        if (statBuffs == null)
        {
            return;
        }

        foreach (FBuffData buffData in statBuffs)
        {
            FStatsListItem listItem = new FStatsListItem();
            // Rows use the stored row size with 64 by 64 icons.
            listItem.Initialize(mItemSize, new Vector2(64, 64));
            listItem.SetStatName(buffData.Name);
            listItem.SetStatIcon(buffData.Icon);
            // Mathf.Round goes to the nearest whole number, with halves going to the even
            // neighbour, so 3.4 shows "3" and 2.5 shows "2".
            listItem.SetStatTotal(Mathf.Round(buffData.Total).ToString());

            // A Range buff whose total is 1 or below, within FUtil.Epsilon, is skipped: its row is
            // already built but never added. A total of 1.0 is therefore hidden, while 1.5 is
            // shown.
            if (buffData.Name == "Range")
            { 
                try
                {
                    if (buffData.Total <= 1f + FUtil.Epsilon)
                    {
                        continue;
                    }
                }
                catch
                {
                }
            }

            mStatScrollList.AddItem(listItem);
        }

        // Layout is rerun after the rows change, then the scroll position is set to the list's
        // maximum X and minimum Y extents.
        mStatScrollList.LayoutVertical(mItemScrollListSize, mItemSize);
        mStatScrollList.SetScrollPosition(new Vector2(mStatScrollList.MaxScrollX, mStatScrollList.MinScrollY));
    }
}
