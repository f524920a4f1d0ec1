/*
 * Shows news entries as a full-screen modal page. Initialize builds a screen-sized collider plus a
 * 700x640 dialog holding a background, a title, an OK button and a vertically scrolling list. Each
 * time the page reaches the stage, the dialog fades in and the list is rebuilt from FNewsManager.
 * The OK button and the Android back button both transition the dialog out. The rebuild lays the
 * list out twice: first with provisional item heights so the descriptions can wrap and be
 * measured, then again after each item has shrunk to its text. It then records the highest news ID
 * as seen.
 */
using System.Text;
using UnityEngine;

public class FPageNews : FUIPage
{
    protected FNode mDialog;
    protected FMapLevelGridTiledSprite mTopPattern;
    protected FLabel mTitleLabel;

    protected FUIButton mCloseButton;
    protected FUIScrollList mScrollList;

    protected string mBackgroundTexture = "VectorBox06.png";
    protected Vector2 mScrollListSize = new Vector2(660, 500);
    /// <summary>
    /// Item width matches the list width, so each row fills the list horizontally. The 400 height
    /// is only the starting size before AdjustSize.
    /// </summary>
    protected Vector2 mScrollListItemSize = new Vector2(660, 400);
    protected float mBetweenItemSpacing = 60;

    public FPageNews()
        : base("News")
    {
    }

    public override void Initialize()
    {
        DarkenLowerPages = true;
        base.Initialize();

        // Added before the dialog, so it sits beneath it and covers the whole screen, centred.
        FUICollider collider = new FUICollider("NewsCollider", false);
        collider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        collider.AddSimpleConstraintX(Futile.Screen.Width, null,
            FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.MaintainBoundedAR);
        collider.AddSimpleConstraintY(Futile.Screen.Height, null,
            FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.MaintainBoundedAR);
        AddChild(collider);

        mDialog = new FNode("NewsDialog");
        mDialog.AddSimpleConstraintX(700, null, FNode.Sides.Center, FNode.Sides.Center, 0,
            FNode.ScaleControls.MaintainBoundedAR);
        mDialog.AddSimpleConstraintY(640, null, FNode.Sides.Middle, FNode.Sides.Middle, 0,
            FNode.ScaleControls.MaintainBoundedAR);
        AddChild(mDialog);

        FSlicedSprite background = new FSlicedSprite(mBackgroundTexture, -1);
        background.AddSimpleConstraintX(700, null, FNode.Sides.Center, FNode.Sides.Center, 0,
            FNode.ScaleControls.MaintainBoundedAR);
        background.AddSimpleConstraintY(640, null, FNode.Sides.Middle, FNode.Sides.Middle, 0,
            FNode.ScaleControls.MaintainBoundedAR);
        mDialog.AddChild(background);

        mTitleLabel = new FLabel(FHUD.DefaultTitleFontStyle, FLoc.GetString("NewsDialog.Title"), 64);
        mTitleLabel.AddSimpleConstraintX(430, null, FNode.Sides.Center, FNode.Sides.Center, 0,
            FNode.ScaleControls.MaintainBoundedAR);
        mTitleLabel.AddSimpleConstraintY(64, null, FNode.Sides.Top, FNode.Sides.Top, -36,
            FNode.ScaleControls.MaintainBoundedAR);
        mDialog.AddChild(mTitleLabel);

        float backgroundMarginBottom = 7;

        mCloseButton = new FUIButton("Resume");
        mCloseButton.SetBackground(FHUD.DefaultButton1BGImage, true);
        mCloseButton.SetText(FLoc.GetString("OkButton"), FHUD.DefaultButtonFontStyle,
            FHUD.DefaultButtonPtSize, 14);
        mCloseButton.HandleRelease -= HandleCloseButton;
        mCloseButton.HandleRelease += HandleCloseButton;
        mCloseButton.AddSimpleConstraintX(250, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.MaintainBoundedAR);
        // Placed relative to the background, using the 7-unit bottom margin.
        mCloseButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, background,
            FNode.Sides.Bottom, FNode.Sides.Middle, backgroundMarginBottom, FNode.ScaleControls.MaintainBoundedAR);
        mDialog.AddChild(mCloseButton);

        mScrollList = new FUIScrollList("ScoreScrollList");
        mScrollList.Initialize(mScrollListSize, mScrollListItemSize);
        mScrollList.AddSimpleConstraintX(mScrollListSize.x, null,
            FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.MaintainBoundedAR);
        // The 500-high list sits 40 units from the dialog's bottom, which leaves the upper part of
        // the 640-high dialog for the title.
        mScrollList.AddSimpleConstraintY(mScrollListSize.y, null,
            FNode.Sides.Bottom, FNode.Sides.Bottom, 40, FNode.ScaleControls.MaintainBoundedAR);
        mDialog.AddChild(mScrollList);
        mScrollList.ClipToExtents = true;

        mScrollList.CanScrollX = false;
        mScrollList.CanScrollY = true;
        // Initial layout of the still-empty list. RefreshNewsList lays it out vertically once
        // items exist.
        mScrollList.LayoutHorizontal(mScrollListSize, mScrollListItemSize);

        TransitionStyle = FUIPage.TransitionStyles.Fade;
        HandleResize();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Animate the dialog onto the screen
        TransitionIn(mDialog);

        // Rebuilt on every show, so entries added since the last visit appear.
        RefreshNewsList();
    }

    
    protected void HandleCloseButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        TransitionOut(mDialog);
    }

    public override bool HandleAndroidBackButton()
    {
        TransitionOut(mDialog);
        return true;
    }

    protected void RefreshNewsList()
    {
        // Clears the rows from the previous visit before new ones are added.
        mScrollList.RemoveItems(true);

        for (int i = 0; i < FNewsManager.GetNumNewsItems(); i++)
        {
            FNewsItem newsItem = FNewsManager.GetNewsItem(i);

            // Null entries are skipped, so the list can hold fewer rows than GetNumNewsItems
            // reports.
            if (newsItem != null)
            {
                FNewsListItem item = new FNewsListItem();
                item.SetData(mScrollList, mScrollListItemSize, newsItem.Title, newsItem.Description,
                    newsItem.URL, mBetweenItemSpacing);
                mScrollList.AddItem(item);
            }
        }

        // First pass: the layout and resize give each description its width and wrapping, which
        // AdjustSize then reads as TextHeight.
        mScrollList.LayoutVertical(mScrollListSize, mScrollListItemSize);
        mScrollList.Container.HandleResize();

        foreach (FUIScrollListItem item in mScrollList.ListItems)
        {
            FNewsListItem newsItem = item as FNewsListItem;

            // Only news rows have AdjustSize, so any other row type is left at its size.
            if (newsItem == null)
                continue;

            newsItem.AdjustSize();
        }

        // Second pass repositions the rows using their adjusted heights. The scroll is then reset
        // to its minimum position.
        mScrollList.LayoutVertical(mScrollListSize, mScrollListItemSize);
        mScrollList.Container.HandleResize();
        mScrollList.SetScrollPosition(new Vector2(mScrollList.MinScrollX, mScrollList.MinScrollY));

        // Mark all news as seen
        int maxID = FNewsManager.GetMaxNewsItemID();

        // Saves only when a newer item exists, so reopening the page without new news does not
        // write player data.
        if (maxID > FApp.PlayerData.LastNewsItemSeen)
        {
            FApp.PlayerData.LastNewsItemSeen = maxID;
            FApp.PlayerData.Save(true, null);
        }
    }
}
