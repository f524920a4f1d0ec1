/// <summary>
/// Runs a store page that shows a row of rotated tabs above a horizontal scroll list of items for
/// the selected tab. Layout builds the node tree once and reuses it on later calls.
/// RefreshTabLayout rebuilds the tabs and mTabIndexMap, which maps each tab index to its localized
/// title. FillSpecialItemsList then matches those titles to decide which hero or defense items to
/// create. OpenToTab sets the level, the callback and the starting tab before the page is pushed.
/// While a story popup is showing, the page blocks closing, limits tab presses to the story's
/// button and bounces that button every cTimeBetweenBounces seconds.
/// </summary>
public class FPageBattlegroundStore : FUIPage {
    // Instance Members
    protected UnityEngine.Vector2 mItemSize = new UnityEngine.Vector2(312.5f, 375f + cExtraHeight);
    protected UnityEngine.Vector2 mItemScrollListSize;
    protected FUICollider mStoreCollider = null;
    protected FUICollider mDummyCollider = null;
    protected FNode mDialog = null;
    protected FSlicedSprite mDialogBackground = null;
    protected FNode mTabNode = null;
	protected FSlicedSprite mTabBackground = null;
	protected FUIScrollList mItemScrollList = null;
    protected System.Collections.Generic.List<FUIButton> mTabs = null;
    protected System.Collections.Generic.List<FLabel> mTabLabels = null;
    protected System.Collections.Generic.List<FUIButton> mTabNewBuildingLabels = null;
    protected int mCurrentTab = 0;
    protected FCard mScrollTargetCard = null;
    protected FUICollider mSpinnerCollider = null;
    protected FSprite mSpinner = null;
    protected System.Collections.Generic.Dictionary<int, string> mTabIndexMap = null;
    /// <summary>
    /// The tabs are rotated by -90 degrees, so cTabHeight is used as a tab's X size and cTabWidth
    /// as its Y size.
    /// </summary>
    protected float cTabWidth = 210f;
    protected float cTabHeight = 58f;
    protected float mBounceTimer = 0f;
    protected FNode mBounceNode = null;
    public string mCurrentLevelName = string.Empty;

    // Static Members
    protected static float mScrollListHeight = 420f;
    protected static float cTimeBetweenBounces = 2f;
    public static float cExtraHeight = 50f;
    public static float cPurchaseTimeout = 10f;

    // Events
    protected event System.Action mCallback = null;

    // Constructor
    public FPageBattlegroundStore(string name) : base(name) {
        TransitionDialogInEaseType = GoEaseType.ExpoOut;
        TransitionDialogOutEaseType = GoEaseType.SineIn;
        TransitionDialogInTime = 0.5f;
		TransitionDialogOutTime = 0.35f;
		TransitionFadeInTime = 0.25f;
		TransitionFadeOutTime = 0.2f;
        DarkenLowerPages = true;
	}
	
    // Methods
    public override void Initialize() {
        base.Initialize();
        DarkenLowerPages = true;
        TransitionStyle = TransitionStyles.Bottom;
        Layout(LayoutStyles.WithinParent);
    }
    
    public override void Layout(LayoutStyles style) {
        // The list spans the screen width and is mScrollListHeight + cExtraHeight = 470 tall. It
        // is recomputed on every layout so it follows screen size changes.
        mItemScrollListSize = new UnityEngine.Vector2(Futile.Screen.Width, mScrollListHeight + cExtraHeight);

        base.Layout(style);

        // Add close button collider
        if (mStoreCollider == null) {
            mStoreCollider = new FUICollider("Store");
        }

        // The handler is removed before it is added, so repeated Layout calls leave exactly one
        // subscription. HandleColliderRelease removes it when the page closes, and the next Layout
        // adds it back.
        mStoreCollider.SignalRelease -= HandleColliderRelease;
        mStoreCollider.SignalRelease += HandleColliderRelease;
        // The collider covers the whole screen, so a release anywhere that reaches it closes the
        // page.
        mStoreCollider.SetSize(
            UnityEngine.Mathf.FloorToInt(Futile.Screen.Width),
            UnityEngine.Mathf.FloorToInt(Futile.Screen.Height)
        );

        mStoreCollider.AddSimpleConstraintX(Futile.Screen.Width);
        mStoreCollider.AddSimpleConstraintY(Futile.Screen.Height);
        AddChild(mStoreCollider);

        // Add Dialog node to root
        if (mDialog == null) {
            mDialog = new FNode("DialogStore");
        }

        mDialog.AddSimpleConstraintX(Futile.Screen.Width);
        mDialog.AddSimpleConstraintY(Futile.Screen.Height);
        AddChild(mDialog);

        // Add outer dialog background node to root
        if (mDialogBackground == null) {
            mDialogBackground = new FSlicedSprite("BGSolid.png");
        }

        mDialogBackground.AddSimpleConstraintX(Futile.Screen.Width + 20f);
        mDialogBackground.AddSimpleConstraintY(100f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, -10.0f);
        mDialog.AddChild(mDialogBackground);
        if (mDummyCollider == null) {
            mDummyCollider = new FUICollider("StoreDummyCollider");
        }

        mDummyCollider.AddSimpleConstraintX(mDialogBackground.Width);
        mDummyCollider.AddSimpleConstraintY(mDialogBackground.Height);
        mDialogBackground.AddChild(mDummyCollider);

        if (mTabNode == null) {
            mTabNode = new FNode("TabNode");
        }

        mTabNode.AddSimpleConstraintX(Futile.Screen.Width + 20f);
    	mTabNode.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Bottom, FNode.Sides.Bottom);
    	mDialog.AddChild(mTabNode);

    	// Add Tab bar background
        if (mTabBackground == null) {
            mTabBackground = new FSlicedSprite("VectorBox03.png");
        }
    	mTabBackground.AddSimpleConstraintX(Futile.Screen.Width + 20f);
    	mTabBackground.AddSimpleConstraintY(225f, mDialogBackground, FNode.Sides.Top, FNode.Sides.Bottom, -20f);
    	mTabNode.AddChild(mTabBackground);

        // This must run after mTabNode is added, because each tab, label and badge is parented to
        // mTabNode.
        RefreshTabLayout();

        // Add item scroll list
        if (mItemScrollList == null) {
            mItemScrollList = new FUIScrollList("StoreSpecialItemList");
            // Initialize runs only when the list is first created. Later layouts only re-constrain
            // and re-lay out the existing list.
            mItemScrollList.Initialize(mItemScrollListSize, mItemSize);
        }

        mItemScrollList.AddSimpleConstraintX(mItemScrollListSize.x);
        // The list is anchored to the bottom of the tab bar background, raised by 20.
        mItemScrollList.AddSimpleConstraintY(mItemScrollListSize.y, mTabBackground, FNode.Sides.Bottom, FNode.Sides.Bottom, 20.0f);
        mDialog.AddChild(mItemScrollList);

        mItemScrollList.LayoutHorizontal(mItemScrollListSize, mItemSize);
        mItemScrollList.DeselectDistance = 256f;
        mItemScrollList.ClipToExtents = true;

        ResizeChildren();
        // Refresh fills the list for mCurrentTab. mItemScrollList must already exist for this, so
        // nothing may refill before the first Layout.
        Refresh();
    }

    /// <summary>
    /// Disposes the previous tab buttons, labels and badges and clears the index map. It then
    /// rebuilds them in lockstep, so the three lists have the same count and each index has a map
    /// entry.
    /// </summary>
    protected void RefreshTabLayout() {
        if (mTabs != null) {
            for (int i = 0; i < mTabs.Count; i++) {
                mTabs[i].Dispose();
            }
            mTabs.Clear();
        } else {
            mTabs = new System.Collections.Generic.List<FUIButton>();
        }

        if (mTabLabels != null) {
            for (int i = 0; i < mTabLabels.Count; i++) {
                mTabLabels[i].Dispose();
            }
            mTabLabels.Clear();
        } else {
            mTabLabels = new System.Collections.Generic.List<FLabel>();
        }

        if (mTabNewBuildingLabels != null) {
            for (int i = 0; i < mTabNewBuildingLabels.Count; i++) {
                mTabNewBuildingLabels[i].Dispose();
            }
            mTabNewBuildingLabels.Clear();
        } else {
            mTabNewBuildingLabels = new System.Collections.Generic.List<FUIButton>();
        }

        if (mTabIndexMap != null) {
            mTabIndexMap.Clear();
        } else {
            mTabIndexMap = new System.Collections.Generic.Dictionary<int, string>();
        }


        int currTabIndex = 0;

        // A missing level name or level info gives only the Heroes tab.
        FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mCurrentLevelName, false);

        // Generate Heroes tab
        if (!string.IsNullOrEmpty(FLoc.GetString("StoreTab.Heroes", false)) && !mTabIndexMap.ContainsValue(FLoc.GetString("StoreTab.Heroes", false))) {
            mTabIndexMap.Add(currTabIndex, FLoc.GetString("StoreTab.Heroes", false));
            currTabIndex++;

            FUIButton tabButton = new FUIButton("Tab" + FLoc.GetString("StoreTab.Heroes", false));
            tabButton.SetBackground("VectorBox03Tab.png");
            tabButton.HandleRelease -= HandleTabPress;
            tabButton.HandleRelease += HandleTabPress;
            tabButton.Rotation = -90;
            mTabs.Add(tabButton);
            
            FLabel tabLabel = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("StoreTab.Heroes", false), 46f);
            mTabLabels.Add(tabLabel);

            FUIButton newLabel = new FUIButton("newHeroButton");
            newLabel.Collider.Enabled = false;
            newLabel.SetBackground("ButtonInternal.png");
            newLabel.SetBackgroundColor(FUtil.FromHex(Color, "C61C32"));
            newLabel.Visible = false;
            mTabNewBuildingLabels.Add(newLabel);
        }

        // Iterate through Defenses
        FBuildable buildable;
        if (levelInfo != null && FApp.BuildManager.GetBuildable(levelInfo.AggregateBuildableType, out buildable)) {
            // Tabs are derived from the defenses at the level's BuildableLevel.
            System.Collections.Generic.List<FBuildable.LevelDefense> levelDefenses = buildable.GetDefenses(levelInfo.BuildableLevel);
            if (levelDefenses != null) {
                System.Collections.Generic.HashSet<string> tabTypeSet = new System.Collections.Generic.HashSet<string>();
                for (int i = 0; i < levelDefenses.Count; ++i) {
                    FBuildable.LevelDefense levelDefense = levelDefenses[i];
                    // tabTypeSet drops repeated raw TabType values. The ContainsValue check below
                    // also merges different types that localize to the same title into a single
                    // tab.
                    if (levelDefense != null && levelDefense.Defense != null && FUtil.Valid(levelDefense.Defense.TabType) && !tabTypeSet.Contains(levelDefense.Defense.TabType)) {
                        tabTypeSet.Add(levelDefense.Defense.TabType);

                        string tab = FLoc.GetString("StoreTab." + levelDefense.Defense.TabType, false);
                        if (!string.IsNullOrEmpty(tab) && !mTabIndexMap.ContainsValue(tab)) {
                            mTabIndexMap.Add(currTabIndex, tab);
                            currTabIndex++;

                            FUIButton tabButton = new FUIButton("Tab" + tab);
                            tabButton.SetBackground("VectorBox03Tab.png");
                            tabButton.HandleRelease -= HandleTabPress;
                            tabButton.HandleRelease += HandleTabPress;
                            tabButton.Rotation = -90;
                            mTabs.Add(tabButton);
                            
                            FLabel tabLabel = new FLabel(FHUD.DefaultFontStyle, tab, 46f);
                            mTabLabels.Add(tabLabel);

                            FUIButton newLabel = new FUIButton("newBuildingButton");
                            newLabel.Collider.Enabled = false;
                            newLabel.SetBackground("ButtonInternal.png");
                            newLabel.SetBackgroundColor(FUtil.FromHex(Color, "C61C32"));
                            mTabNewBuildingLabels.Add(newLabel);
                        }
                    }
                }
            }
        }

        int totalTabs = mTabs.Count;
        float currX = 0;
        if (totalTabs > 1) {
            // Tabs start half the row width to the left and step by cTabWidth. For example, 3 tabs
            // give currX = -1.5 × 210 = -315, so their centers sit at -315, -105 and 105. A single
            // tab sits at 0.
            currX = -(totalTabs / 2f) * cTabWidth;
        }

        for (int i = 0; i < totalTabs; i++) {
            string tab = string.Empty;
            // Every tab has a map entry at its index, so this lookup succeeds for each tab and its
            // badge ends up hidden.
            if (mTabIndexMap.TryGetValue(i, out tab)) {
                mTabNewBuildingLabels[i].Visible = false;
            }

            // The index stored in Data is what HandleTabPress passes to FillSpecialItemsList.
            mTabs[i].Data = i;
            mTabs[i].AddSimpleConstraintX(cTabHeight, null, FNode.Sides.CenterX, FNode.Sides.CenterX, currX);
            mTabs[i].AddSimpleConstraintY(cTabWidth, null, FNode.Sides.Bottom, FNode.Sides.Bottom, -57f);
            mTabNode.AddChild(mTabs[i]);

            if (mTabLabels.Count > i) {
                mTabLabels[i].AddSimpleConstraintX(cTabWidth, mTabs[i], FNode.Sides.CenterX, FNode.Sides.CenterX);
                mTabLabels[i].AddSimpleConstraintY(cTabHeight, mTabs[i], FNode.Sides.CenterY, FNode.Sides.CenterY);
                mTabNode.AddChild(mTabLabels[i]);
            }
            
            if (mTabNewBuildingLabels.Count > i && mTabLabels.Count > i) {
                // The 32×32 badge sits to the right of the label's center, offset by 20, and rides
                // along as the label's child.
                mTabNewBuildingLabels[i].AddSimpleConstraintX(32f, mTabLabels[i], FNode.Sides.Left, FNode.Sides.CenterX, 20f);
                mTabNewBuildingLabels[i].AddSimpleConstraintY(32f, mTabLabels[i], FNode.Sides.Bottom, FNode.Sides.CenterY);
                mTabLabels[i].AddChild(mTabNewBuildingLabels[i]);
            }

            currX += cTabWidth;
        }

    }

    /// <summary>
    /// Tab lookup uses the map built for the level that was laid out before this call, because
    /// mCurrentLevelName is stored here without rebuilding the tabs. An unknown tabName falls back
    /// to tab 0.
    /// </summary>
    public void OpenToTab(string tabName, string levelName, System.Action callback, FCard cardToScroll = null) {
        mCurrentLevelName = levelName;
        mCallback = callback;
        mCurrentTab = 0;

        mScrollTargetCard = cardToScroll;

        if (mTabIndexMap != null) {
            foreach (System.Collections.Generic.KeyValuePair<int, string> kvp in mTabIndexMap) {
                // Map values are unique, so at most one entry matches.
                if (kvp.Value == tabName) {
                    mCurrentTab = kvp.Key;
                }
            }
        }

        // If the store page is already on screen it is not pushed again. Only the list is refilled
        // for the chosen tab.
        if (!FApp.HUD.PageStore.On) {
            FApp.HUD.PushPage(this);
        } else {
            FillSpecialItemsList(mCurrentTab);
        }
    }

    public override void HandleAddedToStage() {
        base.HandleAddedToStage();

        // ---------- FILL LIST BEFORE BEING TRANSITIONED ON
        FillSpecialItemsList(mCurrentTab);

        Refresh();
        // Refresh has already refilled the list, so the dialog slides in with its contents in
        // place.
        TransitionIn(mDialog);

        if (FApp.HUD.PageStoryPopup.On) {
            FStoryEvent storyEvent = FApp.HUD.PageStoryPopup.GetCurrentStory();

            if (storyEvent != null) {
                FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleStoryAdvanced;
                FApp.HUD.PageStoryPopup.StoryAdvanced += HandleStoryAdvanced;

                // The search runs recursively through this page for the node whose name matches
                // the story's button. Tab buttons are named "Tab" plus their title.
                mBounceNode = FindChildWithName(storyEvent.ButtonName, true);

                if (mBounceNode != null) {
                    // Starting the timer at the full interval delays the first bounce by
                    // cTimeBetweenBounces seconds.
                    mBounceTimer = cTimeBetweenBounces;
                }
            }
        }
    }

    protected override void OnCompleteTransitionIn(AbstractGoTween tween) {
        base.OnCompleteTransitionIn(tween);

        if (FApp.HUD.PageStoryPopup.On) {
            // This page darkens lower pages, so once it has appeared the story popup is brought
            // back above it and un-darkened.
            FApp.HUD.PageStoryPopup.MoveToTop();
            FApp.HUD.PageStoryPopup.UnDarken(false);
        }
    }

    public override void HandleRemovedFromStage() {
        base.HandleRemovedFromStage();
    }

    public override void Refresh() {
        base.Refresh();

        FillSpecialItemsList(mCurrentTab);
    }

    public override bool TransitionOut() {
        // The story subscription is dropped here because HandleAddedToStage adds it again the next
        // time the page appears.
        FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleStoryAdvanced;
        FApp.SoundManager.PlaySoundSet("UI_VO_Slide_Out");
        // The dialog's slide-out and the page's own transition both run.
        base.TransitionOut(mDialog);
        return base.TransitionOut();
    }

    public override bool HandleAndroidBackButton() {
        TransitionOut();
        return true;
    }

    protected void HandleColliderRelease(FUICollider collider, FTouch touch) {
        if (FApp.HUD.PageStoryPopup.On) {
            FStoryEvent storyEvent = FApp.HUD.PageStoryPopup.GetCurrentStory();
            // A story that names a button requires that button to be pressed, so closing by
            // tapping outside is ignored.
            if (storyEvent != null && FUtil.Valid(storyEvent.ButtonName)) {
                // There is a story button, so they can't close this page
                return;
            }
        }
        

        TransitionOut();
        mStoreCollider.SignalRelease -= HandleColliderRelease;
    }
    
    protected void HandleTabPress(FUIButton button, FTouch touch) {
        // During a story with a bounce target, only the tab whose name equals the target's name
        // reacts. Other tabs and non-tab targets block all tab switching.
        if (FApp.HUD.PageStoryPopup.On && mBounceNode != null && !string.Equals(mBounceNode.Name, button.Name)) {
            // They aren't allowed to use this tab
            return;
        }
        FillSpecialItemsList(button.Data);
    }

    /// <summary>
    /// The tabs are rebuilt for the new level while the current tab index is kept. If that index no
    /// longer exists, the list ends up empty.
    /// </summary>
    public void SetLevelName(string levelName) {
        mCurrentLevelName = levelName;
        RefreshTabLayout();
        FillSpecialItemsList(-1);

        ResizeChildren();
        Refresh();
    }
    
    /// <summary>
    /// An index of -1 means keep mCurrentTab. Any other value becomes the new current tab.
    /// mTabLabels and mTabNewBuildingLabels must have at least mTabs.Count entries, which
    /// RefreshTabLayout guarantees.
    /// </summary>
    protected void FillSpecialItemsList(int index = -1) {
        if (index == -1) {
            index = mCurrentTab;
        } else {
            mCurrentTab = index;
        }

        // The list is emptied first, so an unknown tab index leaves it empty. That early return
        // also skips resetting the scroll position.
        mItemScrollList.RemoveItems(true);

        for (int i = 0; i < mTabs.Count; i++) {
            if (i == index) {
                // The selected tab, its label and its badge are drawn above the others. The
                // remaining tabs are pushed below so they appear behind it.
                mTabs[i].MoveToTop();
                mTabLabels[i].MoveToTop();
                mTabNewBuildingLabels[i].MoveToTop();
            } else {
                mTabs[i].MoveToBottom();
            }
        }

        string tabContent = string.Empty;
        if (!mTabIndexMap.TryGetValue(index, out tabContent)) {
            return;
        }

        UnityEngine.Vector2 scrollPosition = UnityEngine.Vector2.zero;

        // Tabs are identified by their localized title, so the Heroes branch is chosen by
        // comparing against the same string that named the tab.
        if (string.Equals(tabContent, FLoc.GetString("StoreTab.Heroes", false))) {
            FBattlegroundHeroesListItem scrollTargetItem = null;
            
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, Valleza.Server.Data.FPlayerCard>> sortedHeroes = FApp.HUD.PageBattlegroundEditor.GetAvailableDefenderHeroes();

            foreach (System.Collections.Generic.KeyValuePair<string, Valleza.Server.Data.FPlayerCard> hero in sortedHeroes) {
                FBattlegroundHeroesListItem special = new FBattlegroundHeroesListItem();

                FCard currentCard = FApp.CardManager.GetCard(hero.Key);
                special.Initialize(mItemSize, currentCard, FApp.PlayerData.HumanPlayer);
                mItemScrollList.AddItem(special);
                // The card is compared by reference, so only the exact FCard passed to OpenToTab
                // is centered on.
                if (special.mCard == mScrollTargetCard) {
                    scrollTargetItem = special;
                }
            }

            mItemScrollList.LayoutHorizontal(mItemScrollListSize, mItemSize);

            if (scrollTargetItem != null) {
                scrollPosition = mItemScrollList.GetScrollPositionForCentering(scrollTargetItem.Position, false);
            } else {
                // Without a target, the list opens at MaxScrollX and MinScrollY. The defense
                // branch uses the same starting position.
                scrollPosition = new UnityEngine.Vector2(mItemScrollList.MaxScrollX, mItemScrollList.MinScrollY);
            }

        } else {
            FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(mCurrentLevelName, false);
            FBuildable buildable;
            if (levelInfo != null && FApp.BuildManager.GetBuildable(levelInfo.AggregateBuildableType, out buildable)) {
                // Items are taken from the defenses at EffectiveLevel and kept only where the
                // localized TabType title equals this tab's title.
                System.Collections.Generic.List<FBuildable.LevelDefense> levelDefenses = buildable.GetDefenses(levelInfo.EffectiveLevel);
                if (levelDefenses != null) {
                    for (int i = 0; i < levelDefenses.Count; ++i) {
                        FBuildable.LevelDefense levelDefense = levelDefenses[i];
                        if (levelDefense != null && levelDefense.Defense != null && FUtil.Valid(levelDefense.Defense.TabType)) {
                            if (string.Equals(tabContent, FLoc.GetString("StoreTab." + levelDefense.Defense.TabType, false))) {
                                FBattlegroundDefenseListItem defense = new FBattlegroundDefenseListItem();
                                defense.Initialize(mItemSize, levelDefense);
                                mItemScrollList.AddItem(defense);
                            }
                        }
                    }
                    mItemScrollList.LayoutHorizontal(mItemScrollListSize, mItemSize);

                    scrollPosition = new UnityEngine.Vector2(mItemScrollList.MaxScrollX, mItemScrollList.MinScrollY);
                }
            }
        }

        // If no level info or buildable is found, the scroll position stays at zero.
        mItemScrollList.SetScrollPosition(scrollPosition);
    }

    /// <summary>
    /// The full-screen collider is added to the page so the page stays covered while the spinner
    /// shows. The gear turns 360 degrees every 1.5 seconds in a repeating action.
    /// </summary>
    public void StartSpinner() {
        if (mSpinnerCollider == null) {
            mSpinnerCollider = new FUICollider("StoreSpinner");
        }

        mSpinnerCollider.SetSize(UnityEngine.Mathf.FloorToInt(Futile.Screen.Width), UnityEngine.Mathf.FloorToInt(Futile.Screen.Height));
        mSpinnerCollider.AddSimpleConstraintX(Futile.Screen.Width);
        mSpinnerCollider.AddSimpleConstraintY(Futile.Screen.Height);
        AddChild(mSpinnerCollider);

        if (mSpinner == null) {
            mSpinner = new FSprite("UIGear.png");
        }

        mSpinner.AddSimpleConstraintX(64f);
        mSpinner.AddSimpleConstraintY(64f);
        mSpinner.AddAction(new FNodeActionRepeat(-1, new FNodeActionTweenPropertyByFloat(1.5f, "Rotation", 360f, GoEaseType.Linear)));
        AddChild(mSpinner);
        // The collider carries a timeout that calls StopSpinner after cPurchaseTimeout (10)
        // seconds, in case nothing else stops it.
        mSpinnerCollider.AddAction(new FNodeActionSequence(
            new FNodeActionDelay(cPurchaseTimeout),
            new FNodeActionCallMethod(StopSpinner, false)
            ));
    }

    public void StopSpinner() {
        // Both nodes are cleaned up and nulled, so the next StartSpinner builds fresh ones.
        FNode.Cleanup(mSpinner);
        mSpinner = null;
        FNode.Cleanup(mSpinnerCollider);
        mSpinnerCollider = null;
    }

    /// <summary>
    /// This invokes the callback stored by the latest OpenToTab, if one was given.
    /// </summary>
    public void DoCallback() {
        if (mCallback != null) {
            mCallback();
        }
    }

    protected void ConfirmUpgrade(FCard card) {
        if (card != null && FApp.PlayerData.HumanPlayer != null) {
            // FillSpecialItemsList resets the scroll position itself, so the user's position is
            // saved first and restored after the rebuild.
            UnityEngine.Vector2 scrollPosition = mItemScrollList.ScrollPosition;
            FillSpecialItemsList(mCurrentTab);
            mItemScrollList.SetScrollPosition(scrollPosition);
        }

        if (FApp.HUD.PageStoryPopup.On && card != null) {
            // The story advances only when it is waiting on the buy button for this card, named
            // "ButtonBuy" plus the card's name.
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput("ButtonBuy" + card.Name)) {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
        }
    }

    public void HandleStoryAdvanced(FStoryEvent storyEvent) {
        // A null event means the story has finished, so the handler detaches. Any advance clears
        // the bounce target, which stops the bouncing and lifts the tab restriction.
        if (storyEvent == null) {
            FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleStoryAdvanced;
        }
        mBounceNode = null;
    }

    protected override void HandleUpdate() {
        base.HandleUpdate();

        if (mBounceNode != null) {
            // The timer counts down in frame time. When it reaches zero the node bounces and the
            // timer resets to cTimeBetweenBounces, so bounces repeat every 2 seconds.
            mBounceTimer -= UnityEngine.Time.deltaTime;

            if (mBounceTimer <= 0) {
                mBounceNode.Bounce();
                mBounceTimer = cTimeBetweenBounces;
            }
        }
    }
}
