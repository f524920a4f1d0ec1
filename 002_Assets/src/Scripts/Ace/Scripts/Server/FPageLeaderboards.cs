/*
 * Shows a leaderboard dialog with one tab per player aggregate flagged for leaderboards, and lists
 * the ranked players of the selected tab in a scrolling panel. Each RankMode wraps its server
 * request in a per-mode cache that expires after FConfig.LeaderboardCacheSeconds. Initialize must
 * build the mode list before calling Layout, which creates nodes on first use and re-attaches them
 * on every call. When the page reaches the stage, FillLeaderboardEntries clears the list and shows
 * a spinner, then fills the list in the fetch callback only if that tab is still selected. The
 * list scrolls to the signed-in player's entry when it is present.
 */
using System;
using System.Collections.Generic;
using Valleza.Server;
using UnityEngine;

public class FPageLeaderboards : FUIPage
{
    /// <summary>
    /// One leaderboard tab: subclasses supply the label, value formatting, value column width and
    /// data request, while the base builds the tab button and keeps the cache.
    /// </summary>
    public abstract class RankMode
    {
        /// <summary>
        /// Last results for this mode; null means nothing is cached, or the cache was cleared or
        /// found expired.
        /// </summary>
        protected List<Valleza.Server.Data.FLeaderboardPlayer> mCache;
        /// <summary>
        /// UTC time the results arrived, compared against FConfig.LeaderboardCacheSeconds in
        /// GetCachable.
        /// </summary>
        protected DateTime mCacheTimestamp;

        public abstract string GetLabel();
        public abstract string FormatValue(double value);
        public abstract float GetValueFieldWidth();
        public abstract void FetchData(Action<List<Valleza.Server.Data.FLeaderboardPlayer>> callback);

        protected RankMode()
        {
        }

        /// <summary>
        /// The tab index goes into button.Data so that HandleTab can tell which mode was pressed.
        /// </summary>
        public virtual FUIButton GetTabButton(int tabIndex, float tabWidth, Action<FUIButton, FTouch> releaseCallback)
        {
            FUIButton button;
            button = new FUIButton("RankModeTab" + tabIndex);
            button.SetBackground("VectorBox03Tab3.png", tabWidth, 72, String.Empty);
            // Removing the handler before adding it leaves exactly one subscription.
            button.HandleRelease -= releaseCallback;
            button.HandleRelease += releaseCallback;
            button.SetText(GetLabel(), FHUD.DefaultFontStyle, 36, 2);
            button.Data = tabIndex;
            return button;
        }

        public void ClearCache()
        {
            mCache = null;
        }

        /// <summary>
        /// Returns the cached list through resultCallback at once when it is fresh enough,
        /// otherwise runs fetchCallback with a wrapper that stores the results and their time
        /// before forwarding them. Example: with a limit of 60 seconds, a list stored 30 seconds
        /// ago is reused, and one stored 61 seconds ago is dropped and fetched again.
        /// </summary>
        protected void GetCachable(
            Action<Action<List<Valleza.Server.Data.FLeaderboardPlayer>>> fetchCallback,
            Action<List<Valleza.Server.Data.FLeaderboardPlayer>> resultCallback)
        {
            if (mCache != null)
            {
                if ((DateTime.UtcNow - mCacheTimestamp).TotalSeconds > FConfig.LeaderboardCacheSeconds)
                {
                    mCache = null;
                }
            }

            if (mCache == null)
            {
                fetchCallback(delegate (List<Valleza.Server.Data.FLeaderboardPlayer> results)
                    {
                        // The timestamp marks when the results arrived, not when they were
                        // requested.
                        mCacheTimestamp = DateTime.UtcNow;
                        mCache = results;
                        resultCallback(results);
                    });
            }
            else
                resultCallback(mCache);
        }
    }

    /// <summary>
    /// Ranks players by one FPlayerAggregate, labelled with its Title and requested from the server
    /// by its Name.
    /// </summary>
    public class AggregateRankMode : RankMode
    {
        protected FPlayerAggregate mAggregate;

        public AggregateRankMode(FPlayerAggregate aggregate)
        {
            mAggregate = aggregate;
        }

        public override string GetLabel()
        {
            return mAggregate.Title;
        }

        public override FUIButton GetTabButton(int tabIndex, float tabWidth, Action<FUIButton, FTouch> releaseCallback)
        {
            FUIButton button;
            button = base.GetTabButton(tabIndex, tabWidth, releaseCallback);
            // Replaces the 36-point text set by the base with a 24-point label.
            button.SetText(GetLabel(), FHUD.DefaultFontStyle, 24, 2);
            return button;
        }

        public override string FormatValue(double value)
        {
            // The n0 format adds group separators and rounds away decimals, so 1234567.8 shows as
            // 1,234,568 under an en-US culture.
            return FLoc.FormatRaw("{0:n0}", value);
        }

        public override float GetValueFieldWidth()
        {
            return 120;
        }

        public override void FetchData(Action<List<Valleza.Server.Data.FLeaderboardPlayer>> callback)
        {
            // Going through GetCachable lets switching back to this tab within the cache window
            // reuse the earlier list without a server call.
            GetCachable(
                delegate (Action<List<Valleza.Server.Data.FLeaderboardPlayer>> resultCallback)
                {
                    FServer.Leaderboard.GetAggregateLevelEntries(mAggregate.Name, resultCallback);
                },
                callback);
        }
    }

    /// <summary>
    /// These sizes are static, so all instances share them, and each constructor recomputes them.
    /// </summary>
    protected static Vector2 mPanelSize;
    protected static Vector2 mScrollSize;
    protected static Vector2 mEntrySize;
    protected static Vector2 mBackgroundSize;
    /// <summary>
    /// The constructor clamps this static width to the screen width, and the clamped value stays
    /// for any later instance.
    /// </summary>
    protected static Vector2 mDialogSize = new Vector2(900, 690);
    protected static float mEntryBorderSize = 8;
    protected float mRequestPointSize = 40;
    protected Color mRequestColor = Color.white;
    protected float mRequestDetailsPointSize = 24;
    protected float mTabHeight = 48;
    protected Color mRequestDetailsColor = Color.grey;
    protected FSprite mSpinner;
    protected FUICollider mBackgroundCollider;
    protected FNode mDialog;
    protected FUICollider mDialogCollider;
    protected FSlicedSprite mBackground;
    protected FSlicedSprite mListBackground;
    protected FMapLevelGridTiledSprite mTopPattern;
    protected FLabel mTitle;
    protected FUIScrollList mEntryList;
    protected List<FUILeaderboardEntry> mEntries = new List<FUILeaderboardEntry>();
    protected List<FUIButton> mTabs;
    protected FNode mPanel;
    protected FNode mPanelDarkenNode;
    protected FLabel mListNothingToSee;
    /// <summary>
    /// Position in mEntries of the signed-in player's entry, or -1 when that player is not listed
    /// or nothing is loaded.
    /// </summary>
    protected int mCurrentUserIndex = -1;
    /// <summary>
    /// When true, FillLeaderboardEntries returns at once; HandleAddedToStage sets it back to false.
    /// </summary>
    protected bool mLoopingThroughEntries;
    /// <summary>
    /// Index of the selected tab, used with both mRankModes and mTabs.
    /// </summary>
    protected int mCurrentRankMode;
    protected List<RankMode> mRankModes;

    public RankMode CurrentRankMode
    {
        get { return mRankModes[mCurrentRankMode]; }
    }

    public Vector2 EntrySize
    {
        get { return mEntrySize; }
    }

    public float EntryBorderSize
    {
        get { return mEntryBorderSize; }
    }

    public Vector2 BackgroundSize
    {
        get { return mBackgroundSize; }
    }

    /// <summary>
    /// Derives the nested sizes from the dialog size. Example: a 900x690 dialog on a screen at
    /// least 900 wide gives a 872x546 panel, an 852x526 scroll area, 832x132 entries and 852x128
    /// entry backgrounds.
    /// </summary>
    public FPageLeaderboards() : base("PageLeaderboards")
    {
        mDialogSize.x = Math.Min(mDialogSize.x, Futile.Screen.Width);
        mPanelSize = new Vector2(mDialogSize.x - 28, mDialogSize.y - 144);
        mScrollSize = new Vector2(mPanelSize.x - 20, mPanelSize.y - 20);
        mEntrySize = new Vector2(mScrollSize.x - 20, 132);
        mBackgroundSize = new Vector2(mScrollSize.x, mEntrySize.y - (mEntryBorderSize / 2));
    }

    public override void Initialize()
    {
        base.Initialize();

        TransitionDialogInTime = 0.25f;
        TransitionDialogOutTime = 0.25f;
        TransitionStyle = TransitionStyles.Position;
        TransitionInPosition = new Vector2(0, 0);
        // Moving out sends the dialog 400 units further down than half the screen height.
        TransitionOutPosition = new Vector2(0, -Futile.Screen.HalfHeight - 400);

        // set up leaderboard filters
        mRankModes = new List<RankMode>();
        // Only aggregates with Leaderboard set get a mode, in the manager's order, so tab i always
        // maps to mRankModes[i].
        List<FPlayerAggregate> aggregates = FApp.PlayerAggregateManager.GetAggregates();
        for (int i = 0; i < aggregates.Count; i++)
        {
            FPlayerAggregate aggregate = aggregates[i];
            if (aggregate.Leaderboard)
                mRankModes.Add(new AggregateRankMode(aggregate));
        }
        mCurrentRankMode = 0;

        Layout(FNode.LayoutStyles.ConstrainedPositionOnly);
    }

    /// <summary>
    /// Each node is created only on the first call, but its constraints and parenting are set again
    /// on every call. The result is a full-screen collider, a dialog collider and the dialog
    /// itself, which holds the background, the title and the panel. The panel holds the darken node
    /// (list background, empty-list label, tabs) and the scroll list.
    /// </summary>
    public override void Layout(FNode.LayoutStyles style)
    {
        base.Layout(style);

        if (mBackgroundCollider == null)
        {
            mBackgroundCollider = new FUICollider("LeaderboardsCollider", false);
            mBackgroundCollider.SignalPress -= HandleBackgroundTapStart;
            mBackgroundCollider.SignalPress += HandleBackgroundTapStart;
        }
        // A press on this full-screen collider closes the page through HandleBackgroundTapStart.
        mBackgroundCollider.SetSize(Futile.Screen.Width, Futile.Screen.Height);
        mBackgroundCollider.AddSimpleConstraintX(Futile.Screen.Width);
        mBackgroundCollider.AddSimpleConstraintY(Futile.Screen.Height);
        AddChild(mBackgroundCollider);

        if (mDialogCollider == null)
        {
            mDialogCollider = new FUICollider("DialogCollider", false);
            mDialogCollider.SignalPress -= HandleDialogColliderPress;
            mDialogCollider.SignalPress += HandleDialogColliderPress;
        }
        // This collider covers the dialog's area and is added after the full-screen collider, and
        // its press handler does nothing.
        mDialogCollider.AddSimpleConstraintX(mDialogSize.x);
        mDialogCollider.AddSimpleConstraintY(mDialogSize.y);
        AddChild(mDialogCollider);

        if (mDialog == null)
        {
            mDialog = new FNode("LeaderboardsDialog");
        }
        mDialog.AddSimpleConstraintX(mDialogSize.x);
        mDialog.AddSimpleConstraintY(mDialogSize.y);
        AddChild(mDialog);

        if (mBackground == null)
        {
            mBackground = new FSlicedSprite("LeaderboardsBackground", "VectorBox06.png");
        }
        mBackground.AddSimpleConstraintX(mDialogSize.x);
        mBackground.AddSimpleConstraintY(mDialogSize.y);
        mDialog.AddChild(mBackground);

        if (mTitle == null)
        {
            // This needs to be set here since the localized string will be null first when the game boots up.
            mTitle = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("Leaderboards.Title"), 48f);
        }
        mTitle.AddSimpleConstraintX(mDialogSize.x - 48);
        mTitle.AddSimpleConstraintY(58, null, FNode.Sides.Top, FNode.Sides.Top, -24);
        mDialog.AddChild(mTitle);

        if (mPanel == null)
        {
            mPanel = new FNode("Panel");
        }

        if (mPanelDarkenNode == null)
        {
            mPanelDarkenNode = new FNode("PanelDarkenNode");
        }

        mPanel.AddSimpleConstraintX(mPanelSize.x);
        // The panel is placed relative to the title's bottom, offset by the tab height.
        mPanel.AddSimpleConstraintY(mPanelSize.y, mTitle, FNode.Sides.Bottom, FNode.Sides.Top, -mTabHeight, FNode.ScaleControls.XY);
        mPanelDarkenNode.AddSimpleConstraintX(mPanelSize.x);
        mPanelDarkenNode.AddSimpleConstraintY(mPanelSize.y);
        
        mDialog.AddChild(mPanel);
        mPanel.AddChild(mPanelDarkenNode);

        if (mListBackground == null)
        {
            mListBackground = new FSlicedSprite("VectorBox03.png");
        }
        mListBackground.AddSimpleConstraintX(mPanelSize.x);
        mListBackground.AddSimpleConstraintY(mPanelSize.y, null, Sides.Bottom, Sides.Bottom);
        mPanelDarkenNode.AddChild(mListBackground);

        if (mListNothingToSee == null)
        {
            // This needs to be set here since the localized string will be null first when the game boots up.
            mListNothingToSee = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("Leaderboards.NothingInList"), 48.0f);
            mListNothingToSee.Color = FLoc.GetFontColor("PageUpgrades.ItemDesc", FUtil.FromHex(Color, "BD742A"));
            mListNothingToSee.ClipAndWrap(true);
        }
        mListNothingToSee.AddSimpleConstraintX(mPanelSize.x - 32);
        mListNothingToSee.AddSimpleConstraintY(mPanelSize.y, null, Sides.Bottom, Sides.Bottom);
        mPanelDarkenNode.AddChild(mListNothingToSee);

        // tabs
        float tabWidth = mPanelSize.x / mRankModes.Count;
        // The tab buttons are built only once; later calls only re-place them.
        if (mTabs == null)
        {
            mTabs = new List<FUIButton>();
            for (int i = 0; i < mRankModes.Count; i++)
            {
                mTabs.Add(mRankModes[i].GetTabButton(i, tabWidth, HandleTab));
            }
        }
        Vector2 entrySize = EntrySize;
        for (int i = 0; i < mRankModes.Count; i++)
        {
            // Each tab's left edge is offset by its index times the tab width.
            mTabs[i].AddSimpleConstraintX(tabWidth, null, FNode.Sides.Left, FNode.Sides.Left, i * tabWidth);
            mTabs[i].AddSimpleConstraintY(mTabHeight, mListBackground, FNode.Sides.Top, FNode.Sides.Bottom, -5);
            mPanelDarkenNode.AddChild(mTabs[i]);
        }

        // The scroll list is initialized once, but its vertical layout and resize run on every
        // Layout call.
        if (mEntryList == null)
        {
            mEntryList = new FUIScrollList("RequestList");
            mEntryList.Initialize(mScrollSize, entrySize);
        }

        mEntryList.AddSimpleConstraintX(mScrollSize.x);
        mEntryList.AddSimpleConstraintY(mScrollSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 10);

        mPanel.AddChild(mEntryList);
        mEntryList.LayoutVertical(mScrollSize, entrySize);
        mEntryList.HandleResize();
        mEntryList.ClipToExtents = true;

        HandleResize();
    }

    /// <summary>
    /// Creates the gear on first use and turns it 360 degrees every 1.5 seconds with a repeat count
    /// of -1. Each call adds it to the dialog again.
    /// </summary>
    protected void TurnOnSpinner()
    {
        if (mSpinner == null)
        {
            mSpinner = new FSprite("UIGear.png");
            mSpinner.AddAction(new FNodeActionRepeat(-1, new FNodeActionTweenPropertyByFloat(1.5f, "Rotation", 360.0f, GoEaseType.Linear)));
        }
        mSpinner.AddSimpleConstraintX(64);
        mSpinner.AddSimpleConstraintY(64);
        mDialog.AddChild(mSpinner);
    }

    /// <summary>
    /// Does nothing when no spinner exists. The sprite is discarded, so the next TurnOnSpinner
    /// builds a new one, and a timeout also resizes the dialog's children.
    /// </summary>
    protected void TurnOffSpinner(bool fromTimeout = false)
    {
        if (mSpinner == null)
            return;

        mSpinner.RemoveFromContainer();
        mSpinner = null;

        if (fromTimeout)
        {
            mDialog.ResizeChildren();
        }
    }

    /// <summary>
    /// Clears the list and shows the spinner, then requests data for the current mode. The callback
    /// runs right away when the mode has a fresh cache, or later when the server replies.
    /// </summary>
    protected void FillLeaderboardEntries()
    {
        if (mLoopingThroughEntries)
            return;

        TurnOnSpinner();
        mCurrentUserIndex = -1;
        mEntries.Clear();
        mEntryList.RemoveItems();
        // Captures the tab that made this request. Example: tab 0 is requested, the user switches
        // to tab 1, and tab 0's reply sees mCurrentRankMode 1 and returns, leaving the spinner for
        // tab 1's own request to remove.
        int requestedRankMode = mCurrentRankMode;
        CurrentRankMode.FetchData(
            delegate(List<Valleza.Server.Data.FLeaderboardPlayer> leaderboardPlayers)
            {
                if (mCurrentRankMode != requestedRankMode)
                    return;
                TurnOffSpinner();

                if (leaderboardPlayers.Count > 0)
                {
                    // post process results
                    mCurrentUserIndex = -1;
                    Vector2 entrySize = EntrySize;
                    foreach (Valleza.Server.Data.FLeaderboardPlayer leaderboardPlayer in leaderboardPlayers)
                    {
                        // The index is taken before adding the entry, so it matches the entry's
                        // place in mEntries. If an account appears twice, the last match wins.
                        if (leaderboardPlayer.Player.AccountId == FServer.Auth.AccountId)
                            mCurrentUserIndex = mEntries.Count;
                        FUILeaderboardEntry entry = new FUILeaderboardEntry(this);
                        entry.Initialize(leaderboardPlayer);
                        entry.AddSimpleConstraintX(entrySize.x);
                        entry.AddSimpleConstraintY(entrySize.y);
                        mEntryList.AddItem(entry);
                        mEntries.Add(entry);
                    }
                    mEntryList.LayoutVertical(mScrollSize, entrySize);
                    mEntryList.HandleResize();
                    // Scrolling happens only after layout, so the target entry already has its
                    // position.
                    UpdateScrollPosition();
                    mPanel.MoveToTop();
                    mPanelDarkenNode.ResizeChildren();
                    mListNothingToSee.Visible = false;
                }
                else
                {
                    // Old entries were removed before the request, so the label shows over an
                    // empty list.
                    mListNothingToSee.Visible = true;
                }

                // Runs whether or not results came back: the selected tab is raised and drawn
                // lighter, the others lowered and drawn darker.
                for (int i = 0; i < mRankModes.Count; i++)
                {
                    if (i == mCurrentRankMode)
                    {
                        mTabs[i].MoveToTop();
                        mTabs[i].SetBackgroundColor(FUtil.FromHex(Color, "707070"));
                    }
                    else
                    {
                        mTabs[i].MoveToBottom();
                        mTabs[i].SetBackgroundColor(FUtil.FromHex(Color, "222222"));
                    }
                }
            });
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // The empty-list label stays hidden until a reply shows it.
        mListNothingToSee.Visible = false;
        FillLeaderboardEntries();
        mLoopingThroughEntries = false;
        // When the mode had a fresh cache, the list is already filled here, so this scrolls to the
        // signed-in player at once.
        UpdateScrollPosition();
        TransitionIn(mDialog);
    }

    /// <summary>
    /// Scrolls to the first entry with that account id, and does nothing if none matches, as when
    /// the list is still loading.
    /// </summary>
    public void SetFriend(string friendID)
    {
        for (int i = 0; i < mEntries.Count; i++)
        {
            if (mEntries[i].LeaderboardPlayer.Player.AccountId == friendID)
            {
                mEntryList.ScrollToItem(mEntries[i]);
                break;
            }
        }
    }

    /// <summary>
    /// Uses the signed-in player's entry when one is known, otherwise the scroll position
    /// (MaxScrollX, MinScrollY).
    /// </summary>
    protected void UpdateScrollPosition()
    {
        if (mCurrentUserIndex >= 0)
        {
            mEntryList.ScrollToItem(mEntries[mCurrentUserIndex]);
        }
        else
        {
            mEntryList.SetScrollPosition(new Vector2(mEntryList.MaxScrollX, mEntryList.MinScrollY));
        }
    }

    /// <summary>
    /// The mode comes from button.Data set in GetTabButton. Pressing the tab that is already
    /// selected only clears popups, with no sound and no new request.
    /// </summary>
    protected void HandleTab(FUIButton button, FTouch touch)
    {
        ClearPopups();
        int mode = button.Data;
        if (mCurrentRankMode != mode)
        {
            FApp.SoundManager.PlaySoundSet("UIButton");
            mCurrentRankMode = mode;
            FillLeaderboardEntries();
        }
    }

    protected void HandleCancelButtonRelease(FUIButton button, FTouch touch)
    {
        TransitionOut(mDialog);
    }

    protected void HandleDialogColliderPress(FUICollider dialog, FTouch touch)
    {
    }

    /// <summary>
    /// Clears the HUD's popups, then moves the dialog out.
    /// </summary>
    protected void HandleBackgroundTapStart(FUICollider button, FTouch touch)
    {
        FApp.HUD.ClearPopups();
        TransitionOut(mDialog);
    }

    /// <summary>
    /// Moves the dialog out and returns true.
    /// </summary>
    public override bool HandleAndroidBackButton()
    {
        TransitionOut(mDialog);
        return true;
    }
}
