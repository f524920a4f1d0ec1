/*
 * Builds a full-screen store page with one rotated tab per category in
 * FApp.StoreManager.StoreItems and a horizontal scroll list showing the items of the selected tab.
 * Layout creates each node only when its field is null but reapplies constraints every time, then
 * Refresh refills the list for mCurrentTab. FillSpecialItemsList is the single path that changes
 * mCurrentTab, restacks the tabs and rebuilds the list. While the story popup is showing, the page
 * defers to it: tab presses and background taps count only when the current story step allows
 * them, and the button that step names is bounced every cTimeBetweenBounces seconds from
 * HandleUpdate. StartSpinner covers the screen with a collider and a rotating gear during a
 * purchase, removed by StopSpinner or after cPurchaseTimeout seconds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// ----------------------------------------------------------------------------

public class FPageStore : FUIPage
{
    /// <summary>
    /// Tabs are rotated -90 degrees, so the two sizes swap when applied: cTabWidth (210) becomes
    /// the vertical constraint and the horizontal step between tabs, and cTabHeight (58) becomes
    /// the horizontal constraint.
    /// </summary>
    protected float cTabWidth = 210f;
    protected float cTabHeight = 58f;

	/// <summary>
	/// Static, so shared by every store page; together with cExtraHeight the scroll list is 320 +
	/// 50 = 370 tall.
	/// </summary>
	protected static float mScrollListHeight = 320f;
    public static float cExtraHeight = 50f;
    /// <summary>
    /// StartSpinner uses this as the delay before it calls StopSpinner by itself.
    /// </summary>
    public static float cPurchaseTimeout = 10f; // 10 seconds before we timeout waiting on purchase results

    /// <summary>
    /// Also the first countdown set by FindBounceNode, so the first bounce comes 2 seconds after
    /// the node is found and then every 2 seconds.
    /// </summary>
    public static float cTimeBetweenBounces = 2.0f;

    /// <summary>
    /// Recomputed at the start of every Layout from the current screen width.
    /// </summary>
    protected Vector2 mItemScrollListSize;
    /// <summary>
    /// Passed both to the scroll list and to each FStoreListItem.Initialize, so every item cell is
    /// 250 by 350.
    /// </summary>
    protected Vector2 mItemSize = new Vector2(250f,300f + cExtraHeight); // adding height so the progress bars dont cut off

    /// <summary>
    /// Full-screen collider behind the dialog; a release on it closes the page through
    /// HandleColliderRelease.
    /// </summary>
    protected FUICollider mStoreCollider;
    protected FUICollider mDummyCollider;
    protected FNode mDialog;
    protected FSlicedSprite mDialogBackground;
    protected FNode mTabNode;
    protected FSlicedSprite mTabBackground;
    protected FUIScrollList mItemScrollList;
    /// <summary>
    /// mTabs and mTabLabels are parallel lists indexed by tab index, filled once in the enumeration
    /// order of StoreItems.
    /// </summary>
    protected List<FUIButton> mTabs;
    protected List<FLabel> mTabLabels;
    /// <summary>
    /// Tab index used as the key of mTabIndexMap; changed by OpenToTab and FillSpecialItemsList.
    /// </summary>
    protected int mCurrentTab;

    protected FUICollider mSpinnerCollider;
    protected FSprite mSpinner;

    /// <summary>
    /// Filled in the same loop as mTabs, so key i is the category of mTabs[i]; FillSpecialItemsList
    /// uses it to turn a tab index back into a StoreItems key.
    /// </summary>
    protected Dictionary<int, string> mTabIndexMap; // Maps an Index (key) to the Store Items list (value)

    /// <summary>
    /// Counts down in HandleUpdate only while mBounceNode is non-null.
    /// </summary>
    protected float mBounceTimer;
    protected FNode mBounceNode; // name set in story script

    public FNode BounceNode
    {
        get { return mBounceNode; }
        set { mBounceNode = value; }
    }

    public float BounceTimer
    {
        get { return mBounceTimer; }
        set { mBounceTimer = value; }
    }


#region Init / Layout

	public FPageStore(string name) : base(name)
    {
        TransitionDialogInEaseType = GoEaseType.CubicInOut;
        TransitionDialogOutEaseType = GoEaseType.Linear;
        TransitionDialogInTime = 0.5f;
        TransitionDialogOutTime = 0.35f;
		TransitionFadeInTime = 0.25f;
		TransitionFadeOutTime = 0.2f;
        DarkenLowerPages = true;
	}

	/// <summary>
	/// DarkenLowerPages is set again here after base.Initialize, and the first layout runs at the
	/// end.
	/// </summary>
	public override void Initialize()
	{
        base.Initialize();

		DarkenLowerPages = true;

		TransitionStyle = TransitionStyles.Bottom;

        // setup whole screen layout

        Layout(LayoutStyles.WholeScreen);
	}

	/// <summary>
	/// Can run more than once. Handlers are removed before they are added, so HandleColliderRelease
	/// is registered a single time however often this runs. Tabs and mTabIndexMap are built only on
	/// the first call, so a category added to StoreItems later gets no tab; FillSpecialItemsList
	/// then stops after clearing the list, because the counts differ.
	/// </summary>
	public override void Layout(LayoutStyles style)
	{
        // Set before the scroll list constraints below read it, so they use the current screen
        // width.
        mItemScrollListSize = new Vector2(Futile.Screen.Width, mScrollListHeight + cExtraHeight);
		base.Layout(style);

        if(mStoreCollider == null)
        {
            mStoreCollider = new FUICollider("Store", false);
        }

        mStoreCollider.SignalRelease -= HandleColliderRelease;
        mStoreCollider.SignalRelease += HandleColliderRelease;

        mStoreCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mStoreCollider.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Manual);
        mStoreCollider.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0, ScaleControls.Manual);
        AddChild(mStoreCollider);

        if(mDialog == null)
        {
            mDialog = new FNode("DialogStore");
        }
        mDialog.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Manual);
        mDialog.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0, ScaleControls.Manual);
        AddChild(mDialog);

        if(mDialogBackground == null)
        {
            mDialogBackground = new FSlicedSprite("BGSolid.png");
        }
        mDialogBackground.AddSimpleConstraintX(Futile.Screen.Width + 20f, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Manual);
        mDialogBackground.AddSimpleConstraintY(100f, null, Sides.Top, Sides.Top, -10, ScaleControls.Manual);
        mDialog.AddChild(mDialogBackground);

        if(mDummyCollider == null)
        {
            mDummyCollider = new FUICollider("StoreDummyCollider", false);
        }
        mDummyCollider.AddSimpleConstraintX(mDialogBackground.Width, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Manual);
        mDummyCollider.AddSimpleConstraintY(mDialogBackground.Height, null, Sides.Middle, Sides.Middle, 0, ScaleControls.Manual);
        mDialogBackground.AddChild(mDummyCollider);

        if(mTabNode == null)
        {
            mTabNode = new FNode("TabNode");
        }
        mTabNode.AddSimpleConstraintX(Futile.Screen.Width + 20f, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Manual);
        mTabNode.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Top, Sides.Top, 0, ScaleControls.Manual);
        mDialog.AddChild(mTabNode);

        if(mTabBackground == null)
        {
            mTabBackground = new FSlicedSprite("VectorBox03.png");
        }
        mTabBackground.AddSimpleConstraintX(Futile.Screen.Width + 20f, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Manual);
        mTabBackground.AddSimpleConstraintY(225f, mDialogBackground, Sides.Bottom, Sides.Top, -20, ScaleControls.Manual);
        mTabNode.AddChild(mTabBackground);

        // add tabs and labels for each item type

        if(mTabs == null)
        {
            mTabs = new List<FUIButton>();
            mTabLabels = new List<FLabel>();
            mTabIndexMap = new Dictionary<int, string>();

            // A tab's index is its position in the StoreItems enumeration; it is recorded in
            // mTabIndexMap so later lookups follow the same order as the tabs.
            int index = 0;
            foreach(KeyValuePair<string, List<FStoreItem>> itemTypePair in FApp.StoreManager.StoreItems)
            {
                mTabIndexMap.Add(index, itemTypePair.Key);
                index++;

                // The button name is "Tab" plus the category key, and the story popup matches it
                // through IsMatchingButtonInput and FindChildWithName, so a story step that
                // targets a tab must use this form of the name.
                FUIButton tab = new FUIButton("Tab" + itemTypePair.Key);
                tab.SetBackground("VectorBox03Tab.png");
                tab.HandleRelease -= HandleTabPress;
                tab.HandleRelease += HandleTabPress;
                tab.Rotation = -90.0f;
                mTabs.Add(tab);

                // The label text comes from the localization key "StoreTab." plus the category,
                // e.g. SpecialOffer reads "StoreTab.SpecialOffer".
                FLabel tabLabel = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("StoreTab." + itemTypePair.Key), 46);
                mTabLabels.Add(tabLabel);
            }
        }

        int tabCount = mTabs.Count;

        // Worked example: with 3 tabs the start is -(3/2)*210 = -315, so the tabs sit at -315,
        // -105 and 105. With 2 tabs they sit at -210 and 0. A single tab stays at 0.
        float initialPosition = 0;
        if(tabCount > 1)
        {
            initialPosition = -((float)tabCount/2f) * cTabWidth; // start off totally to the left
        }

        // Set Tab background positions and labels on top of background tabs
        for(int i = 0; i < tabCount; i++)
        {
            // HandleTabPress passes this index to FillSpecialItemsList.
            mTabs[i].Data = i;

            mTabs[i].AddSimpleConstraintX(cTabHeight, null, Sides.CenterX, Sides.CenterX, initialPosition, ScaleControls.Manual);
            mTabs[i].AddSimpleConstraintY(cTabWidth, null, Sides.Top, Sides.Top, 55, ScaleControls.Manual);
            mTabNode.AddChild(mTabs[i]);

			// Guards mTabLabels[i]; both lists are filled in the same loop, so they normally have
			// the same length.
			if(mTabLabels.Count > i)
			{
	            mTabLabels[i].AddSimpleConstraintX(cTabWidth, mTabs[i], Sides.CenterX, Sides.CenterX, 0, ScaleControls.Manual);
	            mTabLabels[i].AddSimpleConstraintY(cTabHeight, mTabs[i], Sides.Middle, Sides.Middle, 0, ScaleControls.Manual);
	            mTabNode.AddChild(mTabLabels[i]);
	        }

            initialPosition += cTabWidth; // move to link up with the previous tab
        }

        // Setup item scroll list

        if(mItemScrollList == null)
        {
            // Created and initialized once with the sizes from the first Layout; later calls only
            // apply constraints and LayoutHorizontal with the current size.
            mItemScrollList = new FUIScrollList("StoreSpecialItemList");
            mItemScrollList.Initialize(mItemScrollListSize, mItemSize);
        }
        
        mItemScrollList.AddSimpleConstraintX(mItemScrollListSize.x, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Manual);
        mItemScrollList.AddSimpleConstraintY(mItemScrollListSize.y, mTabBackground, Sides.Top, Sides.Top, 20, ScaleControls.Manual);
        mDialog.AddChild(mItemScrollList);

        mItemScrollList.LayoutHorizontal(mItemScrollListSize, mItemSize);
        mItemScrollList.DeselectDistance = 256f;
        mItemScrollList.ClipToExtents = true;
        
        ResizeChildren();

        // Refresh refills the list for mCurrentTab with the new sizes.
        Refresh();
	}

    /// <summary>
    /// Picks the tab whose category key equals tabName, and falls back to tab 0 when nothing
    /// matches or Layout has not yet built the map. If the store is not showing it is pushed, and
    /// HandleAddedToStage fills the list; otherwise the list is refilled at once.
    /// </summary>
    public void OpenToTab(string tabName)
    {
        mCurrentTab = 0;

        if(mTabIndexMap != null)
        {
            foreach(KeyValuePair<int, string> pair in mTabIndexMap)
            {
                if(pair.Value == tabName)
                {
                    mCurrentTab = pair.Key;
                }
            }
        }

        if(!FApp.HUD.PageStore.On)
        {
            FApp.HUD.PushPage(this);
        }
        else
        {
            FillSpecialItemsList(mCurrentTab);
        }
    }

    /// <summary>
    /// The bounce node is searched for last, after the tabs and the item list are filled in, so the
    /// named search runs over the finished content.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        FillSpecialItemsList(mCurrentTab);
        Refresh();

        TransitionIn(mDialog);

        FindBounceNode();
    }

    protected override void OnCompleteTransitionIn(AbstractGoTween tween)
    {
        base.OnCompleteTransitionIn(tween);

        // make sure lower pages dim if the page is done transitioning in
        if(FApp.HUD.PageStoryPopup.On)
        {
            FApp.HUD.PageStoryPopup.MoveToTop();
            FApp.HUD.PageStoryPopup.UnDarken(false);
        }
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
    }

    public override void Refresh()
    {
        base.Refresh();

        FillSpecialItemsList(mCurrentTab);
    }

    /// <summary>
    /// The StoryAdvanced handler is removed first so a closed store stops reacting to story steps.
    /// The return value is the base class result.
    /// </summary>
    public override bool TransitionOut()
    {
        // if the user backed out during a story (without pressing skip)
        // unregister the event
        FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleStoryAdvanced;

        FApp.SoundManager.PlaySoundSet("UI_VO_Slide_Out");

        TransitionOut(mDialog);
        return base.TransitionOut();
    }

    /// <summary>
    /// Closes the store and reports the back press as handled.
    /// </summary>
    public override bool HandleAndroidBackButton()
    {
        TransitionOut();
        return true;
    }

#endregion

#region Input / Events

    /// <summary>
    /// Closes the store unless the story popup is showing a step that names a button; in that case
    /// the tap is ignored so the user must press that button. After closing, the handler is
    /// removed, and Layout adds it again when it next runs.
    /// </summary>
    protected void HandleColliderRelease(FUICollider collider, FTouch touch)
    {
        // disable closing the store if we are in a story play
        if(FApp.HUD.PageStoryPopup.On)
        {
            FStoryEvent currentStory = FApp.HUD.PageStoryPopup.GetCurrentStory();

            if(currentStory != null && currentStory.ButtonName.Valid())
            {
                return;
            }
        }

        TransitionOut();
        mStoreCollider.SignalRelease -= HandleColliderRelease;
    }

    /// <summary>
    /// While the story popup is showing, a tab press counts only if it is the button the current
    /// step names and the step can be dismissed. The story is then advanced before the tab is
    /// shown, and any other press is ignored.
    /// </summary>
    protected void HandleTabPress(FUIButton button, FTouch touch)
	{
        // dont allow tab changing if we entered buy mode
        // do the real buy test on the popup the button says to buy (if it ends up being the same button)

         if(FApp.HUD.PageStoryPopup.On)
        {
            if(FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name)
                && FApp.HUD.PageStoryPopup.CanAdvanceStory())
            {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
            else
            {
                return;
            }
        }

        FillSpecialItemsList(button.Data);
    }

    /// <summary>
    /// Index -1 reuses mCurrentTab; any other value becomes the new current tab, even if it has no
    /// category.
    /// </summary>
    protected void FillSpecialItemsList(int index = -1)
    {
        if(index == -1) // -1 indicates we are refreshing the same tab we were on (statc refreshing)
        {
            index = mCurrentTab;
        }
        else
        {
            mCurrentTab = index;
        }

        // Cleared before any of the checks below, so each early return leaves the list empty.
        mItemScrollList.RemoveItems(true);

        // order the tabs in the correct order
        if(mTabs.Count != FApp.StoreManager.StoreItems.Count)
        {
            return;
        }

        for(int i = 0; i < FApp.StoreManager.StoreItems.Count; i++)
        {
            if(i == index)
            {
                // move the selected tab forward to increase its Z-Bias above the other tabs
                mTabs[i].MoveToTop();
                mTabLabels[i].MoveToTop();
            }
            else
            {
                // move the others to the back so they pop up (Z-Bias) in order above it
                mTabs[i].MoveToBottom();
            }
        }

        // find the key for the current index
        string key = string.Empty;

        // An index with no category (e.g. beyond the last tab) leaves the list empty.
        if(!mTabIndexMap.TryGetValue(index, out key))
        {
            return;
        }

        // look up key (eg. SpecialOffer)
        List<FStoreItem> itemList = null;

        if(!FApp.StoreManager.StoreItems.TryGetValue(key, out itemList))
        {
            return;
        }


        for(int i = 0; i < itemList.Count; i++)
        {
            // Items whose SpendResource has no registered resource type are left out of the list.
            if(FApp.ResourceManager.GetType(itemList[i].SpendResource) == null)
            {
                continue;
            }

            FStoreListItem storeItem = new FStoreListItem();
            storeItem.Initialize(mItemSize, itemList[i]);

            mItemScrollList.AddItem(storeItem);
        }

        mItemScrollList.LayoutHorizontal(mItemScrollListSize, mItemSize);
        mItemScrollList.SetScrollPosition(new Vector2(mItemScrollList.MaxScrollX, mItemScrollList.MinScrollY)); // offset the scroll of first item to make the selected item look better
    }


    /// <summary>
    /// Adds a full-screen collider and a 64 by 64 gear that turns 360 degrees every 1.5 seconds,
    /// with -1 passed as the repeat count. The collider also runs a delay of cPurchaseTimeout (10
    /// s) and then calls StopSpinner.
    /// </summary>
    public void StartSpinner()
    {
        if(mSpinnerCollider == null)
        {
            mSpinnerCollider = new FUICollider("StoreSpinner", false);
        }
        
        mSpinnerCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mSpinnerCollider.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Manual);
        mSpinnerCollider.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.Middle, Sides.Middle, 0, ScaleControls.Manual);
        AddChild(mSpinnerCollider);

        if(mSpinner == null)
        {
            mSpinner = new FSprite("UIGear.png");
        }
        
        mSpinner.AddSimpleConstraintX(64f, null, Sides.CenterX, Sides.CenterX, 0, ScaleControls.Manual);
        mSpinner.AddSimpleConstraintY(64f, null, Sides.Middle, Sides.Middle, 0, ScaleControls.Manual);
        mSpinner.AddAction(new FNodeActionRepeat(-1, new FNodeActionTweenPropertyByFloat(1.5f, "Rotation", 360f)));
        AddChild(mSpinner);

        mSpinnerCollider.AddAction(new FNodeActionSequence(
            new FNodeActionDelay(cPurchaseTimeout), // delay before going back (IM might have failed and might not be sending any callbacks)
            new FNodeActionCallMethod(this.StopSpinner)));
    }

    /// <summary>
    /// Both fields are nulled, so the next StartSpinner builds new nodes.
    /// </summary>
    public void StopSpinner()
    {
        FNode.Cleanup(mSpinner);
        mSpinner = null;

        FNode.Cleanup(mSpinnerCollider);
        mSpinnerCollider = null;
    }

    /// <summary>
    /// Acts only while the story popup is showing a story; otherwise mBounceNode keeps its value.
    /// It subscribes to StoryAdvanced so that it runs again at each step. When the step names a
    /// button, that name is searched for among the page's children, and the countdown starts only
    /// if the search finds a node.
    /// </summary>
    protected void FindBounceNode()
    {
        if(FApp.HUD.PageStoryPopup.On)
        {
            FStoryEvent currentStory = FApp.HUD.PageStoryPopup.GetCurrentStory();

            if(currentStory != null)
            {
                 // register updates when story advances so we know when to pull for bounce nodes
                FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleStoryAdvanced;
                FApp.HUD.PageStoryPopup.StoryAdvanced += HandleStoryAdvanced;
                
                // find bounce node from the story name
                if(currentStory.ButtonName.Valid())
                {
                    mBounceNode = FindChildWithName(currentStory.ButtonName, true);
                    
                    if(mBounceNode != null)
                    {
                        mBounceTimer = cTimeBetweenBounces;
                    }
                }
                else
                {
                    mBounceNode = null; // null it out as story might not clear it out if the current story has no button attached
                }
            }
        }
    }

    /// <summary>
    /// Each advance clears the bounce target first. A null event, meaning no current story after
    /// the advance, ends the subscription; otherwise the target is searched for again.
    /// </summary>
    public void HandleStoryAdvanced(FStoryEvent storyEvent)
    {
        mBounceNode = null;

        if(storyEvent == null)
        {
            FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleStoryAdvanced;
            return;
        }

        FindBounceNode();
    }


    /// <summary>
    /// Worked example: at 60 frames per second deltaTime is about 0.0167, so a 2.0 second timer
    /// bounces about every 120 frames. The timer is reset to the full value, and any overshoot is
    /// dropped.
    /// </summary>
    override protected void HandleUpdate()
    {
        base.HandleUpdate();

        // Bounce the button the story is tied to
        if(mBounceNode != null)
        {
            mBounceTimer -= Time.deltaTime;

            if(mBounceTimer <= 0)
            {
                mBounceNode.Bounce();
                mBounceTimer = cTimeBetweenBounces;
            }
        }
    }

#endregion

}
