/*
 * A slide-up store page with a row of rotated tabs over a horizontal scroll list. Layout builds
 * every node once and re-applies its constraints on later calls. FillSpecialItemsList clears the
 * list and refills it for the selected tab: buildables for the Buildings tab, or locked
 * Water-faction cards for any other tab. When a story popup is showing, the page limits touches to
 * the button the story names and bounces that button every two seconds. A full-screen spinner can
 * block input during a purchase for up to cPurchaseTimeout seconds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class FPageBuilderStore : FUIPage
{
	protected Vector2 mItemScrollListSize;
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
	protected int mCurrentTab;
	protected FCard mScrollTargetCard;
	protected FUICollider mSpinnerCollider;
	protected FSprite mSpinner;

	protected Dictionary<int, string> mTabIndexMap;
	
	/// <summary>
	/// The scroll list is this height plus cExtraHeight, so 420 + 50 = 470.
	/// </summary>
	protected static float mScrollListHeight = 420f;
	protected static float cTimeBetweenBounces = 2f;
	public static float cExtraHeight = 50f;
	public static float cPurchaseTimeout = 10f;
	
	protected float mBounceTimer;
	protected FNode mBounceNode;
	
	/// <summary>
	/// Layout overwrites the x value with the screen width, so only the 10-unit height here lasts.
	/// </summary>
	protected Vector2 cBuilderPageScrollbarSize = new Vector2 (536f, 10f);
	public static Vector2 cBuilderPageButtonScrollSize = new Vector2(12f, 24f);
	public static Vector2 cBuilderPageScrollbarOffset = new Vector2(0f, 8f);
	
	/// <summary>
	/// Each list item is 312.5 wide and 375 + 50 = 425 high.
	/// </summary>
	protected Vector2 mItemSize = new Vector2(312.5f, 375f + cExtraHeight);
	
	protected float cTabWidth = 210f;
	protected float cTabHeight = 58f;
	
	public string mCurrentLevelName = string.Empty;
	
	/// <summary>
	/// OpenToTab replaces this callback on every call, and DoCallback passes it a gem cost.
	/// </summary>
	protected event Action<int> mCallback;
	
	public FPageBuilderStore(string name) : base(name)
	{
		TransitionDialogInEaseType = GoEaseType.BackEaseOut;
		TransitionDialogOutEaseType = GoEaseType.SinusoidalEaseIn;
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
		
		TransitionStyle = TransitionStyles.Bottom;
		
		Layout(LayoutStyles.Horizontal);
	}
	
	/// <summary>
	/// Layout may be run more than once. It ends with Refresh, which refills the list, so the
	/// scroll list and scrollbar must exist by then.
	/// </summary>
	public override void Layout(LayoutStyles style)
	{
		//Setting up a lot of the layout stuff, so you know this is layout
		mItemScrollListSize = new Vector2(Futile.Screen.Width, mScrollListHeight + cExtraHeight);
		
		cBuilderPageScrollbarSize.x = mItemScrollListSize.x;
		
		base.Layout(style);

		if(mStoreCollider == null)
		{
			mStoreCollider = new FUICollider("Store");
		}
		
		// Removing the handler before adding it keeps repeated Layout calls from registering it
		// twice. It also re-arms the handler after HandleColliderRelease has removed it.
		mStoreCollider.SignalRelease -= HandleColliderRelease;
		mStoreCollider.SignalRelease += HandleColliderRelease;
		
		// This collider covers the whole screen, so a release anywhere the dialog doesn't catch
		// reaches HandleColliderRelease.
		mStoreCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		mStoreCollider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0f);
		mStoreCollider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f);
		AddChild(mStoreCollider);
		
		if(mDialog == null)
		{
			mDialog = new FNode("DialogStore");
		}
		
		mDialog.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0f);
		mDialog.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f);
		AddChild(mDialog);
		
		
		if(mDialogBackground == null)
		{
			mDialogBackground = new FSlicedSprite("BGSolid.png");
		}
		
		mDialogBackground.AddSimpleConstraintX(Futile.Screen.Width + 20f, null, FNode.Sides.Center, FNode.Sides.Center, 0f);
		mDialogBackground.AddSimpleConstraintY(100f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, -10f);
		mDialog.AddChild(mDialogBackground);

		
		if(mDummyCollider == null)
		{
			mDummyCollider = new FUICollider("StoreDummyCollider");
		}
				
		// The dummy collider is sized from the background bar's current width and height and is
		// attached inside that bar.
		mDummyCollider.AddSimpleConstraintX(mDialogBackground.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0f);
		mDummyCollider.AddSimpleConstraintY(mDialogBackground.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f);
		mDialogBackground.AddChild(mDummyCollider);
		

		if(mTabNode == null)
		{
			mTabNode = new FNode("TabNode");
		}
		
		mTabNode.AddSimpleConstraintX(Futile.Screen.Width + 20f, null, FNode.Sides.Center, FNode.Sides.Center, 0f);
		mTabNode.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 0f);
		mDialog.AddChild(mTabNode);
		
		if(mTabBackground == null)
		{
			mTabBackground = new FSlicedSprite("VectorBox03.png");
		}
		
		mTabBackground.AddSimpleConstraintX(Futile.Screen.Width + 20f, null, FNode.Sides.Center, FNode.Sides.Center, 0f);
		mTabBackground.AddSimpleConstraintY(225f, mDialogBackground, FNode.Sides.Top, FNode.Sides.Bottom, -20f);
		mTabNode.AddChild(mTabBackground);
		
		// The three tab lists and the index map are built together, and only once, so entry i of
		// each list belongs to tab i. A Buildings tab is added only when its localized title is
		// non-empty and not already mapped.
		if(mTabs == null)
		{
			mTabs = new List<FUIButton>();
			mTabLabels = new List<FLabel>();
			mTabNewBuildingLabels = new List<FUIButton>();
											

			mTabIndexMap = new Dictionary<int, string>();
			
			//Add Buildings tab
			int index = 0;
			if (string.IsNullOrEmpty(FLoc.GetString("StoreTab.Buildings")) == false && mTabIndexMap.ContainsValue(FLoc.GetString("StoreTab.Buildings")) == false) {
				mTabIndexMap.Add(index, FLoc.GetString("StoreTab.Buildings"));
				index++;
				FUIButton button = new FUIButton("Tab" + FLoc.GetString("StoreTab.Buildings"));
				button.SetBackground("VectorBox03Tab.png");
				button.HandleRelease -= HandleTabPress;
				button.HandleRelease += HandleTabPress;
				// Tab buttons are turned -90 degrees, which is why their X constraint uses
				// cTabHeight and their Y constraint uses cTabWidth.
				button.Rotation = -90f;
				
				mTabs.Add(button);
				
				FLabel label = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("StoreTab.Buildings"), 46f);
				mTabLabels.Add(label);
				
				FUIButton newButtonLabel = new FUIButton("newBuildingButton");
				// The red count badge is built as a button with its collider off, so it only
				// displays a number.
				newButtonLabel.Collider.Enabled = false;
				newButtonLabel.SetBackground("ButtonInternal.png");
				newButtonLabel.SetBackgroundColor(FUtil.FromHex(Color, "C61C32")); // red
				
				
				mTabNewBuildingLabels.Add(newButtonLabel);
			}
		}
		
		int count = mTabs.Count;
		
		float currentX = 0;
		
		// This offset starts the row left of centre. With 3 tabs, halfCount is 1.5, so x starts at
		// -315 and steps by 210 to -105 and 105. With one tab, x stays 0.
		if(count > 1)
		{
			float halfCount = (float)count / 2f;
			
			currentX = -halfCount * cTabWidth;
		}
		
		for(int i = 0; i < count; i++)
		{
			
			string tabType = string.Empty;
			if (mTabIndexMap.TryGetValue(i, out tabType) && string.Equals(tabType, FLoc.GetString("StoreTab.Buildings")))
			{
				// The count covers buildables with none built yet, at least one allowed, and a
				// TabType equal to this tab's title. It is recomputed on every Layout, and the
				// badge hides when the count is zero.
				var testing = from x in FApp.BuildManager.Buildables where x.Value.Count == 0 && x.Value.MaxCount >= 1 && (string.Equals(tabType, x.Value.TabType)) select x;
				
				( mTabNewBuildingLabels[i] ).Visible = true;
				if (testing.Count() <= 0)
				{
					( mTabNewBuildingLabels[i] ).Visible = false;
				}
				( mTabNewBuildingLabels[i] ).SetText(testing.Count().ToString(), FHUD.DefaultFontStyle, 36f, 0f);
				
				( mTabNewBuildingLabels[i].Label ).AddSimpleConstraintY(32f, null, FNode.Sides.Middle, FNode.Sides.Middle, -2f);
			}
			// HandleTabPress reads Data as the tab index to fill.
			mTabs[i].Data = i;
			
			mTabs[i].AddSimpleConstraintX(cTabHeight, null, FNode.Sides.Center, FNode.Sides.Center, currentX);
			mTabs[i].AddSimpleConstraintY(cTabWidth, null, FNode.Sides.Bottom, FNode.Sides.Bottom, -57f);
			
			mTabNode.AddChild(mTabs[i]);
			
			if(mTabLabels.Count > i)
			{
				mTabLabels[i].AddSimpleConstraintX(cTabWidth, mTabs[i], FNode.Sides.Center, FNode.Sides.Center, 0);
				mTabLabels[i].AddSimpleConstraintY(cTabHeight, mTabs[i], FNode.Sides.Middle, FNode.Sides.Middle, 0);
			
				mTabNode.AddChild(mTabLabels[i]);
			}
			
			if (mTabNewBuildingLabels.Count > i && mTabLabels.Count > i)
			{
				// The badge is parented to the tab label, so it follows the label when the label
				// is reordered.
				mTabNewBuildingLabels[i].AddSimpleConstraintX(32f, mTabLabels[i], FNode.Sides.Left, FNode.Sides.Center, 20f);
				mTabNewBuildingLabels[i].AddSimpleConstraintY(32f, mTabLabels[i], FNode.Sides.Bottom, FNode.Sides.Middle, 0f);
														
				mTabLabels[i].AddChild(mTabNewBuildingLabels[i]);
			}
			
			currentX += cTabWidth;
		}
		
		if(mItemScrollList == null)
		{
			mItemScrollList = new FUIScrollList("StoreSpecialItemList");
			mItemScrollList.Initialize(mItemScrollListSize, mItemSize);
		}
		
		mItemScrollList.AddSimpleConstraintX(mItemScrollListSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0f);
		mItemScrollList.AddSimpleConstraintY(mItemScrollListSize.y, mTabBackground, FNode.Sides.Bottom, FNode.Sides.Bottom, 20, FNode.ScaleControls.InvertScale);
		mDialog.AddChild(mItemScrollList);
		// LayoutHorizontal runs here with the list still empty. FillSpecialItemsList runs it again
		// after adding items.
		mItemScrollList.LayoutHorizontal(mItemScrollListSize, mItemSize);
		mItemScrollList.DeselectDistance = 256;
		mItemScrollList.ClipToExtents = true;
		
		if (mScrollBar == null)
		{
			mScrollBar = new FUIScrollbar("BuilderStoreScrollBar");
			mScrollBar.Initialize(
				mItemScrollList, 
				cBuilderPageScrollbarSize,
				new Vector2 (0,0), 
				new Vector2 (4,2),
				new Vector2 (4,2), 
				40f,
				"ScrollArrowUp.png", 
				"ScrollArrowDown.png", 
				"ScrollBar.png", 
				"BlackSquare.png",
				new Color (1f, 1f, 1f, 0.8f),
				false, 
				true);
		}
		
		mScrollBar.AddSimpleConstraintX(cBuilderPageScrollbarSize.x, mItemScrollList, FNode.Sides.Center, FNode.Sides.Center, cBuilderPageScrollbarOffset.x, FNode.ScaleControls.InvertScale);
		mScrollBar.AddSimpleConstraintY(cBuilderPageScrollbarSize.y, mItemScrollList, FNode.Sides.Bottom, FNode.Sides.Top, cBuilderPageScrollbarOffset.y, FNode.ScaleControls.InvertScale);
		mDialog.AddChild(mScrollBar);
		
		ResizeChildren();
		Refresh();
	}
	
	/// <summary>
	/// The tab is chosen by comparing localized titles, and an unmatched name leaves tab 0. If the
	/// HUD's store page is not on, pushing this page triggers HandleAddedToStage, which fills the
	/// list. Otherwise the list is refilled in place.
	/// </summary>
	public void OpenToTab(string tabName, string levelName, Action<int> callback, FCard cardToScroll = null)
	{
		mCurrentLevelName = levelName;
		
		mCallback = callback;
		mCurrentTab = 0;
		
		mScrollTargetCard = cardToScroll;
		
		if (mTabIndexMap != null) {
			foreach(KeyValuePair<int, string> kvp in mTabIndexMap)
			{
				if (kvp.Value == tabName)
				{
					mCurrentTab = kvp.Key;
				}
			}
		}
		
		if (!FApp.HUD.PageStore.On)
		{
			FApp.HUD.PushPage(this);
		}
		else
		{
			FillSpecialItemsList(mCurrentTab);
		}
	}
		
	/// <summary>
	/// The handler subscribes to upgrade confirmations, fills the list and slides the dialog in. If
	/// the story popup has a current event, the node named by its ButtonName is searched for
	/// recursively, and that node starts bouncing after cTimeBetweenBounces.
	/// </summary>
	public override void HandleAddedToStage ()
	{
		base.HandleAddedToStage ();

		FApp.HUD.ConfirmUpgradeEvent -= ConfirmUpgrade;
		FApp.HUD.ConfirmUpgradeEvent += ConfirmUpgrade;
		
		FillSpecialItemsList(mCurrentTab);
		
		Refresh();
		
		TransitionIn(mDialog);
		
		if (FApp.HUD.PageStoryPopup.On)
		{
			FStoryEvent currentStoryEvent = FApp.HUD.PageStoryPopup.GetCurrentStory();
			if (currentStoryEvent != null)
			{
				FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleStoryAdvanced;
				FApp.HUD.PageStoryPopup.StoryAdvanced += HandleStoryAdvanced;

				
				mBounceNode = FindChildWithName(currentStoryEvent.ButtonName, true);
				if (mBounceNode != null)
				{
					mBounceTimer = cTimeBetweenBounces;
				}
			}
		}
	}

	/// <summary>
	/// Once the dialog has arrived, an open story popup is raised above the store and undarkened so
	/// it stays readable.
	/// </summary>
	protected override void OnCompleteTransitionIn(AbstractGoTween tween) {
		base.OnCompleteTransitionIn(tween);
		
		if (FApp.HUD.PageStoryPopup.On) {
			FApp.HUD.PageStoryPopup.MoveToTop();
			FApp.HUD.PageStoryPopup.UnDarken();
		}
	}
	
	public override void HandleRemovedFromStage ()
	{
		base.HandleRemovedFromStage ();
		
		FApp.HUD.ConfirmUpgradeEvent -= ConfirmUpgrade;
	}
	
	public override void Refresh()
	{
		base.Refresh();
		
		FillSpecialItemsList(mCurrentTab);
	}
	
	/// <summary>
	/// The story listener is dropped and the dialog slides out before the base page transition
	/// runs.
	/// </summary>
	public override bool TransitionOut()
	{
		FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleStoryAdvanced;
		FApp.SoundManager.PlaySoundSet("UI_VO_Slide_Out");
		TransitionOut(mDialog);
		return base.TransitionOut();
	}

	public override bool HandleAndroidBackButton ()
	{
		TransitionOut();

		return true;
	}
	
	/// <summary>
	/// While a story event names a button, a tap outside that button does not close the store. Once
	/// the store closes, the handler stops listening until Layout re-subscribes it.
	/// </summary>
	protected void HandleColliderRelease(FUICollider collider, FTouch touch)
	{
		if (FApp.HUD.PageStoryPopup.On)
		{
			FStoryEvent currentStoryEvent = FApp.HUD.PageStoryPopup.GetCurrentStory();
			if (currentStoryEvent != null && FUtil.Valid(currentStoryEvent.ButtonName))
			{
				return;
			}
		}
		TransitionOut();
		
		mStoreCollider.SignalRelease -= HandleColliderRelease;
	}
	
	protected void HandleTabPress(FUIButton button, FTouch touch)
	{
		// During a story with a bounce target, only the tab whose name matches that target can
		// switch the list.
		if (FApp.HUD.PageStoryPopup.On && mBounceNode != null && string.Equals(mBounceNode.Name, button.Name) == false)
		{
			return;
		}
		FillSpecialItemsList(button.Data);
	}

	/// <summary>
	/// An index of -1 keeps the current tab, and any other index becomes the current tab. The list
	/// is always emptied first, so an index missing from mTabIndexMap leaves it empty after the
	/// tabs are reordered.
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
		
		mScrollBar.ForceHideScrollBar();
		mItemScrollList.RemoveItems(true);
		
		for (int i = 0; i < mTabs.Count; ++i)
		{
			if(i == index)
			{
				// The selected tab, its label and its badge are raised, and the other tab buttons
				// are lowered. Indexing the three lists by i relies on their entries being added
				// together.
				mTabs[i].MoveToTop();
				mTabLabels[i].MoveToTop();

				mTabNewBuildingLabels[i].MoveToTop();
			}
			else
			{
				mTabs[i].MoveToBottom();
			}
		}
		
		string tabType = string.Empty;
		if (!mTabIndexMap.TryGetValue(index, out tabType))
		{
			return;
		}
		
		Vector2 scrollPosition = Vector2.zero;
		
		if (string.Equals(tabType, FLoc.GetString("StoreTab.Buildings")))
		{
			
			foreach(KeyValuePair<string, FBuildable> kvp in FApp.BuildManager.Buildables)
			{
				FBuildable buildable = kvp.Value;

				// Null buildables and buildables without a valid TabType are skipped, and every
				// other buildable gets an item.
				if (buildable == null || !FUtil.Valid(buildable.TabType))
				{
					continue;
				}

				FBuildableListItem item = new FBuildableListItem();
				
				item.Initialize(mItemSize, buildable);
				mItemScrollList.AddItem(item);
				item.UpdateButton();
			}
			
			// Items must be laid out before MaxScrollX is read. The list then opens scrolled to
			// MaxScrollX and MinScrollY.
			mItemScrollList.LayoutHorizontal(mItemScrollListSize, mItemSize);
			
			scrollPosition = new Vector2(mItemScrollList.MaxScrollX, mItemScrollList.MinScrollY);
		}
		else 
		{
			FHeroesListItem scrollItem = null;
			foreach(KeyValuePair<string, FCard> kvp in FApp.CardManager.Cards)
			{
				// A card counts as locked when the player hasn't unlocked it, or when the meta map
				// is on stage while the pre-game page is off. It is listed only if it is also a
				// Water card that IsLocked reports as locked for the human player.
				bool locked =  !FApp.PlayerData.IsCardUnlocked(kvp.Key) ||
									(FApp.HUD.PageMetaMap.OnStage
								&& !FApp.HUD.PagePreGame.On);
				
				if(locked && string.Equals("Water", kvp.Value.Faction) &&
				   kvp.Value.IsLocked(FApp.PlayerData.HumanPlayer))
				{
					FHeroesListItem item = new FHeroesListItem();
					
					item.Initialize(mItemSize, kvp.Value, FApp.PlayerData.HumanPlayer);
					mItemScrollList.AddItem(item);
					
					// The item for the card passed to OpenToTab is remembered, so the list can
					// centre on it instead of using the default scroll position.
					if(item.mCard == mScrollTargetCard)
					{
						scrollItem = item;
					}
				}
			}
			
			mItemScrollList.LayoutHorizontal(mItemScrollListSize, mItemSize);
			
			if (scrollItem != null)
			{
				scrollPosition = mItemScrollList.GetScrollPositionForCentering(scrollItem.Position, false);
			}
			else
			{
				scrollPosition = new Vector2(mItemScrollList.MaxScrollX, mItemScrollList.MinScrollY);	
			}
		}
		
		mItemScrollList.SetScrollPosition(scrollPosition);
	}
	
	/// <summary>
	/// The full-screen collider blocks input while the gear spins 360 degrees every 1.5 seconds
	/// with no end. After cPurchaseTimeout, 10 seconds, the collider's sequence calls StopSpinner.
	/// </summary>
	public void StartSpinner()
	{
		if (mSpinnerCollider == null)
		{
			mSpinnerCollider = new FUICollider("StoreSpinner");
		}
		
		mSpinnerCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		mSpinnerCollider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0f);
		mSpinnerCollider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f);
		AddChild(mSpinnerCollider);
		
		if (mSpinner == null)
		{
			mSpinner = new FSprite("UIGear.png");
		}
		
		mSpinner.AddSimpleConstraintX(64f, null, FNode.Sides.Center, FNode.Sides.Center, 0f);
		mSpinner.AddSimpleConstraintY(64f, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f);
		mSpinner.AddAction(new FNodeActionRepeat(-1, new FNodeActionTweenPropertyByFloat(1.5f, "Rotation", 360f, GoEaseType.Linear)));
		AddChild(mSpinner);
		
		mSpinnerCollider.AddAction(new FNodeActionSequence(new FNodeAction[] {
			new FNodeActionDelay(cPurchaseTimeout),
			new FNodeActionCallMethod(StopSpinner)
		}));
	}
	
	/// <summary>
	/// Both nodes are cleaned up and nulled, so the next StartSpinner builds them fresh.
	/// </summary>
	public void StopSpinner()
	{
		FNode.Cleanup(mSpinner);
		mSpinner = null;
		FNode.Cleanup(mSpinnerCollider);
		mSpinnerCollider = null;
	}
	
	public void DoCallback(int gemCost)
	{
		if (mCallback != null)
		{
			mCallback(gemCost);
		}
	}


	/// <summary>
	/// FillSpecialItemsList resets the scroll position, so it is saved first and restored after the
	/// rebuild. If the story popup is waiting on "ButtonBuy" plus this card's name, the story
	/// advances.
	/// </summary>
	protected void ConfirmUpgrade(FCard card)
	{
		FApp.HUD.PageMetaMap.Refresh();
		
		if (card != null && FApp.PlayerData.HumanPlayer != null)
		{
			Vector2 currentScrollPos = mItemScrollList.ScrollPosition;
			
			FillSpecialItemsList(mCurrentTab);
			
			mItemScrollList.SetScrollPosition(currentScrollPos);
		}
		
		if (card != null && FApp.HUD.PageStoryPopup.On && FApp.HUD.PageStoryPopup.IsMatchingButtonInput("ButtonBuy" + card.Name))
		{
			FApp.HUD.PageStoryPopup.AdvanceStory();
		}
	}
	
	/// <summary>
	/// Any story advance stops the bouncing. A null event unsubscribes the handler, and a non-null
	/// event keeps it subscribed.
	/// </summary>
	public void HandleStoryAdvanced(FStoryEvent storyEvent)
	{
		if (storyEvent == null)
		{
			FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleStoryAdvanced;
		}
		mBounceNode = null;
	}
	
    protected override void HandleUpdate()
	{
		base.HandleUpdate();
		
		// The timer counts down by frame time, and the target bounces and resets each time it
		// reaches zero, so it bounces once every 2 seconds.
		if (mBounceNode != null)
		{
			mBounceTimer -= Time.deltaTime;
			if (mBounceTimer <= 0f)
			{
				mBounceNode.Bounce();
				mBounceTimer = cTimeBetweenBounces;
			}
		}
	}
}
