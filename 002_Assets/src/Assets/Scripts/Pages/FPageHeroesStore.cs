/*
 * Shows a store page listing locked cards of one faction in a horizontal scroll list that slides
 * in from the bottom over a full-screen collider. Layout creates each node only the first time and
 * re-applies constraints on later calls. On its first run it also builds faction tabs from the
 * card manager. Refresh and FillSpecialItemsList rebuild the list for mCurrentTab. OpenToTab
 * records the tab, level name, callback and an optional card to scroll to, then either pushes the
 * page, whose HandleAddedToStage fills the list, or refills it in place. While a story popup is
 * active, outside taps are blocked and the node the story names bounces every two seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class FPageHeroesStore : FUIPage
{
    protected Vector2 cHeroesPageScrollbarSize = new Vector2(536, 10);
    public static Vector2 cHeroesPageButtonScrollSize = new Vector2(12, 24);
    public static Vector2 cHeroesPageScrollbarOffset = new Vector2(0, 8);

    /// <summary>
    /// Static fields are initialized before any instance field, so the item is 312.5 wide and 375 +
    /// 50 = 425 tall.
    /// </summary>
    protected Vector2 mItemSize = new Vector2(312.5f, 375.0f + cExtraHeight);

    protected Vector2 mItemScrollListSize;
    protected static float mScrollListHeight = 420.0f;
    public static float cExtraHeight = 50.0f;

    protected float cTabWidth = 210;
    protected float cTabHeight = 58f;

    protected FUICollider mStoreCollider;
    protected FUICollider mDummyCollider;

    protected FNode mDialog;
    protected FSlicedSprite mDialogBackground;

    protected FNode mTabNode;
    protected FSlicedSprite mTabBackground;

    protected FUIScrollList mItemScrollList;
    protected FUIScrollbar mScrollBar;

    protected List<FUIButton> mTabs;
    protected List<FLabel> mTabLabels;
    protected List<FUIButton> mTabNewBuildingLabels;

    /// <summary>
    /// Index shared by mTabIndexMap, mTabs and mTabLabels, which all follow the order in which
    /// factions were found.
    /// </summary>
    protected int mCurrentTab;

    public string mCurrentLevelName = string.Empty;
    /// <summary>
    /// Matched by reference against each list item's card, so only the same FCard instance that
    /// FillSpecialItemsList passes to an item can be scrolled to.
    /// </summary>
    protected FCard mScrollTargetCard;

    protected FUICollider mSpinnerCollider;
    protected FSprite mSpinner;
    public static float cPurchaseTimeout = 10.0f;

    /// <summary>
    /// Maps tab index to faction name; filled once, in card enumeration order, on the first Layout.
    /// </summary>
    protected Dictionary<int, string> mTabIndexMap;

    /// <summary>
    /// Counts down in HandleUpdate only while mBounceNode is set.
    /// </summary>
    protected float mBounceTimer;
    protected static float cTimeBetweenBounces = 2.0f;

    protected FNode mBounceNode;

    /// <summary>
    /// Replaced on each OpenToTab and run only when DoCallback is called.
    /// </summary>
    protected event System.Action mCallback;

    public FPageHeroesStore(string name)
         : base(name)
    {
        TransitionDialogInEaseType = GoEaseType.BackEaseOut;
        TransitionDialogOutEaseType = GoEaseType.Linear;

        TransitionDialogInTime = 0.5f;
        TransitionDialogOutTime = 0.35f;

        TransitionFadeInTime = 0.25f;
        TransitionFadeOutTime = 0.2f;

        DarkenLowerPages = true;
    }

    public override void Initialize()
    {
        base.Initialize();

        DarkenLowerPages = true;

        // transition style
        TransitionStyle = TransitionStyles.Bottom;

        // Layout builds the page and, through Refresh, fills the list, so the card manager must
        // already hold its cards here.
        Layout(FNode.LayoutStyles.AspectFill);
    }

    public override void Layout(FNode.LayoutStyles style)
    {
        // The list spans the full screen width and is mScrollListHeight + cExtraHeight tall (420 +
        // 50 = 470); the scrollbar is stretched to the same width.
        mItemScrollListSize = new Vector2(Futile.Screen.Width, mScrollListHeight + cExtraHeight);
        cHeroesPageScrollbarSize.x = mItemScrollListSize.x;

        base.Layout(style);

        // collider
        if (null == mStoreCollider)
        {
            mStoreCollider = new FUICollider("Store");
        }

        // destroy
        mStoreCollider.SignalRelease -= HandleColliderRelease;
        // Removing before adding keeps one subscription however often Layout runs;
        // HandleColliderRelease drops it when it closes the page, and the next Layout restores it.
        mStoreCollider.SignalRelease += HandleColliderRelease;

        // Full-screen collider added before the dialog; a release on it closes the store through
        // HandleColliderRelease.
        mStoreCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mStoreCollider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Scale);
        mStoreCollider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Scale);

        AddChild(mStoreCollider);

        // dialog
        if (null == mDialog)
        {
            mDialog = new FNode("DialogStore");
        }

        mDialog.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Scale);
        mDialog.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Scale);

        // pin dialog
        AddChild(mDialog);

        // dialog background
        if (null == mDialogBackground)
        {
            mDialogBackground = new FSlicedSprite("BGSolid.png");
        }

        mDialogBackground.AddSimpleConstraintX(Futile.Screen.Width + 20.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Scale);
        mDialogBackground.AddSimpleConstraintY(100, null, FNode.Sides.Bottom, FNode.Sides.Bottom, -10, FNode.ScaleControls.Scale);

        // pin
        mDialog.AddChild(mDialogBackground);

        // dummy collider
        if (null == mDummyCollider)
        {
            mDummyCollider = new FUICollider("StoreDummyCollider");
        }

        // Takes the background's width and height as they stand at this point in Layout.
        mDummyCollider.AddSimpleConstraintX(mDialogBackground.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Scale);
        mDummyCollider.AddSimpleConstraintY(mDialogBackground.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Scale);

        // pin
        mDialogBackground.AddChild(mDummyCollider);

        // tab node
        if (null == mTabNode)
        {
            mTabNode = new FNode("TabNode");
        }

        mTabNode.AddSimpleConstraintX(Futile.Screen.Width + 20.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Scale);
        mTabNode.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 0, FNode.ScaleControls.Scale);

        //pin
        mDialog.AddChild(mTabNode);

        // tab background
        if (null == mTabBackground)
        {
            mTabBackground = new FSlicedSprite("VectorBox03.png");
        }

        mTabBackground.AddSimpleConstraintX(Futile.Screen.Width + 20.0f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Scale);
        mTabBackground.AddSimpleConstraintY(225, mDialogBackground, FNode.Sides.Top, FNode.Sides.Bottom, -20, FNode.ScaleControls.Scale);

        //pin
        mTabNode.AddChild(mTabBackground);

        //Tabs
        if (null == mTabs)
        {

            // Built once: each distinct non-empty Faction among the cards gets the next index, a
            // rotated tab button and a label; later Layout calls only reposition them.
            mTabs = new List<FUIButton>();
            mTabLabels = new List<FLabel>();
            mTabNewBuildingLabels = new List<FUIButton>();
            mTabIndexMap = new Dictionary<int, string>();
            int tabCount = 0;
            foreach (KeyValuePair<string, FCard> kvp in FApp.CardManager.Cards)
            {
                if (!string.IsNullOrEmpty(kvp.Value.Faction) && !mTabIndexMap.ContainsValue(kvp.Value.Faction))
                {
                    mTabIndexMap.Add(tabCount, kvp.Value.Faction);
                    tabCount++;

                    // create tab button
                    FUIButton newButton = new FUIButton("Tab" + kvp.Value.Faction);
                    newButton.SetBackground("VectorBox03Tab.png", false);

                    // setup release callback
                    newButton.HandleRelease -= HandleTabPress;
                    // Every tab reports to HandleTabPress, which reads the tab index from the
                    // button's Data set below.
                    newButton.HandleRelease += HandleTabPress;
                    //rotate button for horizontal tabs
                    newButton.Rotation = -90;
                    mTabs.Add(newButton);

                    //add label
                    FLabel newLabel = new FLabel(FHUD.DefaultFontStyle, kvp.Value.Faction, 46);

                    // add label to tab
                    mTabLabels.Add(newLabel);
                }
            }
        }

        // Initialize first tab
        int numTabs = mTabs.Count;
        float currentX = 0;
        if (numTabs > 1)
        {
            // Starts half the total tab width left of centre and steps by cTabWidth; three tabs
            // get offsets -315, -105 and 105, a single tab gets 0.
            currentX = -1 * (((float)numTabs / 2) * cTabWidth);
        }

        for (int i = 0; i < numTabs; i++)
        {
            mTabs[i].Data = i;

            // Since each button is rotated -90 degrees, its X size uses cTabHeight and its Y size
            // cTabWidth; the unrotated label uses them the other way round.
            mTabs[i].AddSimpleConstraintX(cTabHeight, null, FNode.Sides.CenterX, FNode.Sides.CenterX, currentX, FNode.ScaleControls.Scale);
            mTabs[i].AddSimpleConstraintY(cTabWidth, null, FNode.Sides.Bottom, FNode.Sides.Bottom, -57, FNode.ScaleControls.Scale);

            mTabNode.AddChild(mTabs[i]);

            // Labels are created together with their buttons, so the counts match; the check only
            // avoids indexing past the label list.
            if (mTabLabels.Count > i)
            {
                mTabLabels[i].AddSimpleConstraintX(cTabWidth, mTabs[i], FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Scale);
                mTabLabels[i].AddSimpleConstraintY(cTabHeight, mTabs[i], FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Scale);

                mTabNode.AddChild(mTabLabels[i]);
            }

            currentX += cTabWidth;
        }
        // scroll list
        if (null == mItemScrollList)
        {
            mItemScrollList = new FUIScrollList("StoreSpecialItemList");
            // Initialize runs once with the first Layout's sizes; LayoutHorizontal below applies
            // the current sizes on every call.
            mItemScrollList.Initialize(mItemScrollListSize, mItemSize);
        }

        mItemScrollList.AddSimpleConstraintX(mItemScrollListSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Scale);
        mItemScrollList.AddSimpleConstraintY(mItemScrollListSize.y, mTabBackground, FNode.Sides.Bottom, FNode.Sides.Bottom, 20, FNode.ScaleControls.Scale);

        // pin
        mDialog.AddChild(mItemScrollList);

        mItemScrollList.LayoutHorizontal(mItemScrollListSize, mItemSize);

        mItemScrollList.DeselectDistance = 256.0f;

        // pin collider
        mItemScrollList.ClipToExtents = true;

        // scroll bar
        if (null == mScrollBar)
        {
            mScrollBar = new FUIScrollbar("HeroesStoreScrollBar");
            mScrollBar.Initialize(mItemScrollList,
                                 cHeroesPageScrollbarSize,
                                 Vector2.zero,
                                 new Vector2(4, 2),
                                 new Vector2(4, 2),
                                 40.0f,
                                 "ScrollArrowUp.png",
                                 "ScrollArrowDown.png",
                                 "ScrollBar.png",
                                 "BlackSquare.png",
                                 new Color(1.0f, 1.0f, 1.0f, 0.8f),
                                 false, true);
        }

        // scroll bar
        mScrollBar.AddSimpleConstraintX(cHeroesPageScrollbarSize.x,
                                        mItemScrollList,
                                        FNode.Sides.CenterX, FNode.Sides.CenterX,
                                        cHeroesPageScrollbarOffset.x, FNode.ScaleControls.Scale);

        // The scrollbar's bottom edge is constrained against the list's top edge, offset by
        // cHeroesPageScrollbarOffset.y (8).
        mScrollBar.AddSimpleConstraintY(cHeroesPageScrollbarSize.y,
                                        mItemScrollList,
                                        FNode.Sides.Bottom, FNode.Sides.Top,
                                        cHeroesPageScrollbarOffset.y, FNode.ScaleControls.Scale);

        // pin scroll bar
        mDialog.AddChild(mScrollBar);

        // resize children
        ResizeChildren();

        // refresh
        Refresh();
    }

    // This will activate the store on the specified tab and scroll to the
    // specified card, if any. This incurs the transition animation from
    // the bottom of the screen and may also be called if the store is
    // currently visible.
    public void OpenToTab(string tabName, string levelName, System.Action callback, FCard cardToScroll = null)
    {
        mCurrentLevelName = levelName;
        mCallback = callback;
        mCurrentTab = 0;
        mScrollTargetCard = cardToScroll;

        // get current tab number
        if (null != mTabIndexMap)
        {
            // An unknown tabName leaves mCurrentTab at 0. The loop also hides and disables every
            // tab button and hides every label, so a store opened here shows only the chosen
            // faction's list.
            foreach (KeyValuePair<int, string> kvp in mTabIndexMap)
            {
                if (kvp.Value == tabName)
                {
                    mCurrentTab = kvp.Key;
                }
                mTabs[kvp.Key].Visible = false;
                mTabs[kvp.Key].Enable(false, false);

                mTabLabels[kvp.Key].Visible = false;
            }
        }

        // When the page is off, pushing it reaches HandleAddedToStage, which fills the list; when
        // it is already shown, the list is refilled here.
        if (!On)
        {
            // push hero store page
            FApp.HUD.PushPage(this);
        }
        else
        {
            FillSpecialItemsList(mCurrentTab);
        }
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        FApp.HUD.ConfirmUpgradeEvent -= ConfirmUpgrade;
        // Unsubscribe-then-subscribe keeps a single ConfirmUpgrade handler across repeated pushes;
        // HandleRemovedFromStage removes it.
        FApp.HUD.ConfirmUpgradeEvent += ConfirmUpgrade;

        FillSpecialItemsList(mCurrentTab);
        Refresh();
        TransitionIn(mDialog);
        if (FApp.HUD.PageStoryPopup.On)
        {
            // setup bounce animations
            FStoryEvent currentStory = FApp.HUD.PageStoryPopup.GetCurrentStory();
            if (null != currentStory)
            {
                FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleStoryAdvanced;
                FApp.HUD.PageStoryPopup.StoryAdvanced += HandleStoryAdvanced;

                // Searches descendants for the node named by the story's ButtonName; if found, the
                // first bounce comes after cTimeBetweenBounces (2 s) and repeats through
                // HandleUpdate until HandleStoryAdvanced clears it.
                mBounceNode = FindChildWithName(currentStory.ButtonName, true);
                if (null != mBounceNode)
                {
                    // trigger bounce update
                    mBounceTimer = cTimeBetweenBounces;
                }
            }
        }

        // Hides the deck page if it is showing while the store comes up.
        if (FApp.HUD.PageDeck.On)
        {
            FApp.HUD.PageDeck.TransitionOut();
        }
    }

    protected override void OnCompleteTransitionIn(AbstractGoTween tween)
    {
        base.OnCompleteTransitionIn(tween);

        // This page darkens pages beneath it, so an active story popup is raised above it and
        // undarkened once the slide-in ends.
        if (FApp.HUD.PageStoryPopup.On)
        {
            FApp.HUD.PageStoryPopup.MoveToTop();
            FApp.HUD.PageStoryPopup.UnDarken(false);
        }
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        FApp.HUD.ConfirmUpgradeEvent -= ConfirmUpgrade;
    }

    public override void Refresh()
    {
        base.Refresh();

        FillSpecialItemsList(mCurrentTab);
    }

    public override bool TransitionOut()
    {
        // StoryAdvanced is dropped when the store starts closing, not on removal, so no story
        // steps reach it during the slide-out.
        FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleStoryAdvanced;

        FApp.SoundManager.PlaySoundSet("UI_VO_Slide_Out");
        TransitionOut(mDialog);
        return base.TransitionOut();
    }

    public override bool HandleAndroidBackButton()
    {
        // Back always closes the store and reports the press as handled, even during a story step
        // that blocks outside taps.
        TransitionOut();
        return true;
    }

    protected void HandleColliderRelease(FUICollider collider, FTouch touch)
    {
        // check story
        if (FApp.HUD.PageStoryPopup.On)
        {
            FStoryEvent currentStory = FApp.HUD.PageStoryPopup.GetCurrentStory();
            if (null != currentStory)
            {
                // While the current story step has a button name that FUtil.Valid accepts, outside
                // taps are ignored and the page stays open.
                if (FUtil.Valid(currentStory.ButtonName))
                {
                    return;
                }
            }
        }

        // back out
        TransitionOut();
        mStoreCollider.SignalRelease -= HandleColliderRelease;
    }

    protected void HandleTabPress(FUIButton button, FTouch touch)
    {
        // Data holds the tab index assigned in Layout.
        FillSpecialItemsList(button.Data);
    }

    /// <summary>
    /// -1 keeps mCurrentTab; any other index becomes the current tab.
    /// </summary>
    protected void FillSpecialItemsList(int index = -1)
    {
        if (index == -1)
        {
            index = mCurrentTab;
        }
        else
        {
            mCurrentTab = index;
        }

        // Each call rebuilds the list from scratch and resets the scroll position, so callers that
        // want to keep it must save and restore it, as ConfirmUpgrade does.
        mItemScrollList.RemoveItems(true);

        //show the tab selected and move it to the top
        for (int i = 0; i < mTabs.Count; i++)
        {
            // The selected tab and its label are raised; other tabs are lowered, while their
            // labels stay where they are.
            if (i == index)
            {
                mTabs[i].MoveToTop();
                mTabLabels[i].MoveToTop();
            }
            else
            {
                mTabs[i].MoveToBottom();
            }
        }

        string factionString = string.Empty;
        // An index with no faction, such as when no card has a faction, leaves the list empty and
        // skips layout and scrolling.
        if (!mTabIndexMap.TryGetValue(index, out factionString))
        {
            return;
        }

        FHeroesListItem scrollTarget = null;
        foreach (KeyValuePair<string, FCard> kvp in FApp.CardManager.Cards)
        {
            // A card shows when it is not unlocked, or when the meta map is on stage without the
            // pre-game page; it is then listed only if it is in this faction and IsLocked for the
            // human player.
            bool show = !FApp.PlayerData.IsCardUnlocked(kvp.Key) || (FApp.HUD.PageMetaMap.OnStage && !FApp.HUD.PagePreGame.On);
            if (show && string.Equals(factionString, kvp.Value.Faction) && kvp.Value.IsLocked(FApp.PlayerData.HumanPlayer))
            {
                FHeroesListItem listItem = new FHeroesListItem();
                listItem.Initialize(mItemSize, kvp.Value, FApp.PlayerData.HumanPlayer);
                mItemScrollList.AddItem(listItem);

                // Casting to object forces a reference comparison, so only the exact FCard given
                // to OpenToTab matches.
                if ((object)listItem.mCard == (object)mScrollTargetCard)
                {
                    scrollTarget = listItem;
                }
            }
        }

        mItemScrollList.LayoutHorizontal(mItemScrollListSize, mItemSize);

        if (scrollTarget != null)
        {
            mItemScrollList.ScrollToItem(scrollTarget);
        }
        else
        {
            // With no matching target, the list is placed at MaxScrollX and MinScrollY.
            mItemScrollList.SetScrollPosition(new Vector2(mItemScrollList.MaxScrollX, mItemScrollList.MinScrollY));
        }
    }
    public void StartSpinner()
    {
        if (null == mSpinnerCollider)
        {
            mSpinnerCollider = new FUICollider("StoreSpinner");
        }
        // A full-screen collider goes up with the gear; both nodes are reused if they still exist.
        mSpinnerCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mSpinnerCollider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Scale);
        mSpinnerCollider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Scale);
        AddChild(mSpinnerCollider);
        if (null == mSpinner)
        {
            mSpinner = new FSprite("UIGear.png");
        }
        mSpinner.AddSimpleConstraintX(64, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Scale);
        mSpinner.AddSimpleConstraintY(64, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Scale);
        // Repeat count -1 rotates the gear 360 degrees every 1.5 s with no end.
        mSpinner.AddAction(new FNodeActionRepeat(-1, new FNodeActionTweenPropertyByFloat(1.5f, "Rotation", 360f)));

        AddChild(mSpinner);

        // After cPurchaseTimeout (10 s) the collider's sequence calls StopSpinner, so the spinner
        // ends even if nothing else stops it.
        mSpinnerCollider.AddAction(new FNodeActionSequence(new FNodeActionDelay(cPurchaseTimeout),
                                                           new FNodeActionCallMethod(StopSpinner)));
    }
    public void StopSpinner()
    {
        // Nulling both fields makes the next StartSpinner create fresh nodes.
        FNode.Cleanup(mSpinner);
        mSpinner = null;

        FNode.Cleanup(mSpinnerCollider);
        mSpinnerCollider = null;
    }
    public void DoCallback()
    {
        // Does nothing when OpenToTab was given no callback.
        if (null != mCallback)
        {
            mCallback();
        }
    }
    protected void ConfirmUpgrade(FCard card)
    {
        // The meta map is refreshed on every confirmed upgrade, even with a null card.
        FApp.HUD.PageMetaMap.Refresh();

        // Refilling resets the scroll position, so it is saved and restored to keep the view where
        // it was.
        if (null != card && FApp.PlayerData.HumanPlayer != null)
        {
            Vector2 scrollPos = mItemScrollList.ScrollPosition;
            FillSpecialItemsList(mCurrentTab);
            mItemScrollList.SetScrollPosition(scrollPos);
        }

        // check for story
        if (FApp.HUD.PageStoryPopup.On && null != card &&
            FApp.HUD.PageStoryPopup.IsMatchingButtonInput("ButtonBuy" + card.Name))
        {
            // Reached only when the story step is waiting on the buy button for this card, named
            // ButtonBuy plus the card name.
            FApp.HUD.PageStoryPopup.AdvanceStory();
        }
    }
    public void HandleStoryAdvanced(FStoryEvent storyEvent)
    {
        // A null event ends the subscription; any event stops the bounce.
        if (null == storyEvent)
        {
            FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleStoryAdvanced;
        }

        mBounceNode = null;
    }
    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        // The timer drops by frame time and resets to 2 s after each bounce.
        if (null != mBounceNode)
        {
            mBounceTimer -= Time.deltaTime;
            if (mBounceTimer <= 0)
            {
                mBounceNode.Bounce();
                mBounceTimer = cTimeBetweenBounces;
            }
        }
    }
}
