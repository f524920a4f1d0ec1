/*
 * Shows a modal detail dialog for one buildable at one level, with a title, a portrait with a
 * level badge, a description, a horizontal list of stat or effect slots, and a summary line.
 * Layout creates each visual node the first time and reuses it on later calls, re-adding
 * constraints and children each time. SetupData stores the building, level and campaign level,
 * then Refresh fills the texts and portrait and calls AddBuildingInfos to rebuild the slot list
 * and resize the dialog. Adding the page to the stage refreshes it, then animates the dialog in; a
 * press on the full-screen collider animates it out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FPageBuildingDetail : FUIPage
{
    public FPageBuildingDetail() : base("PageBuildingDetail") { }

    /// <summary>
    /// Parent of every visible dialog element, so one TransitionIn or TransitionOut call on it
    /// animates the whole dialog together.
    /// </summary>
    protected FNode mDialog;
    protected FUICollider mTouchCollider;
    /// <summary>
    /// Sized to the dialog rectangle; AddBuildingInfos changes its height together with the
    /// background's.
    /// </summary>
    protected FUICollider mDialogCollider;
    protected FSlicedSprite mDetailBackground;
    protected FLabel mTitle;
    protected FLabel mDescription;
    protected FSlicedSprite mPortraitBG;
    protected FSprite mPortrait;
    protected FUIVisualText mLevelIndicator;
    protected FUIScrollList mBuildingInfoList;
    protected FLabel mCombinedEffect;

    public FBuildable Building { get; set; }
    public int Level { get; set; }

    /// <summary>
    /// Slots built by the last AddBuildingInfos call; the list is cleared and refilled on every
    /// call, so it never holds slots from an earlier building or level.
    /// </summary>
    protected List<FLevelUpItemSlot> mInfoSlotItems = new List<FLevelUpItemSlot>();
    /// <summary>
    /// Only read in Refresh, to decide where the title text comes from; it may be null.
    /// </summary>
    protected FCampaignLevel mCampaignLevel;

    protected static Vector2 cDialogSize = new Vector2(600f, 450f);
    /// <summary>
    /// Set in Layout to 90% of the dialog width by one slot height, which is 540 by 160 with the
    /// current constants.
    /// </summary>
    protected Vector2 mListSize = Vector2.zero;
    protected static float cTitleFontSize = 48f;
    protected static float cDetailFontSize = 30f;
    protected static float cPortraitSize = 150f;
    protected static float cLevelIconSize = 48f;

    protected static Vector2 cInfoPanelItemSize = new Vector2(150f, 160f);


    /// <summary>
    /// Sets the transition timings and style before the first Layout, then lays out without
    /// resizing.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        // Transition style
        TransitionDialogInTime = 0.5f;
        TransitionDialogOutTime = 0.35f;
        TransitionFadeInTime = 0.25f;
        TransitionFadeOutTime = 0.2f;
        TransitionStyle = TransitionStyles.ScalePosition;
        DarkenLowerPages = true;

        Layout(LayoutStyles.NoResize);
    }

    /// <summary>
    /// Can run more than once: each node is created only when its field is null, so existing nodes
    /// and their state are kept while their constraints are applied again.
    /// </summary>
    public override void Layout(LayoutStyles style)
    {
        base.Layout(style);

        float width = Futile.Screen.Width;
        float height = Futile.Screen.Height;

        // Screen Constrains
        AddSimpleConstraintX(width, null, Sides.Center, Sides.Center);
        AddSimpleConstraintY(height, null, Sides.Middle, Sides.Middle);

        ///////////////////////////////////////////
        // Create touch collider to exit mode
        if (mTouchCollider == null)
        {
            mTouchCollider = new FUICollider("DetailsTouchCollider");
            mTouchCollider.SignalPress += HandleTouch;
        }
        // The touch collider spans the whole screen, so a press anywhere on it closes the dialog
        // through HandleTouch.
        mTouchCollider.SetSize(Mathf.FloorToInt(width), Mathf.FloorToInt(height));
        mTouchCollider.AddSimpleConstraintX(width, null, Sides.Center, Sides.Center);
        mTouchCollider.AddSimpleConstraintY(height, null, Sides.Middle, Sides.Middle);

        AddChild(mTouchCollider);

        if (mDialogCollider == null)
        {
            mDialogCollider = new FUICollider("DetailsDialogCollider");
        }
        mDialogCollider.SetSize(Mathf.FloorToInt(cDialogSize.x), Mathf.FloorToInt(cDialogSize.y));
        mDialogCollider.AddSimpleConstraintX(cDialogSize.x, null, Sides.Center, Sides.Center);
        mDialogCollider.AddSimpleConstraintY(cDialogSize.y, null, Sides.Middle, Sides.Middle);
        AddChild(mDialogCollider);
        ////////////////////////////////////////
        // Create Dialog
        if (mDialog == null)
        {
            mDialog = new FNode("BuildingDetailDialog");
        }
        mDialog.AddSimpleConstraintX(width, null, Sides.Center, Sides.Center);
        mDialog.AddSimpleConstraintY(height, null, Sides.Middle, Sides.Middle);
        AddChild(mDialog);
        ///////////////////////////////////////////
        // DETAILS BACKGROUND
        if (mDetailBackground == null)
        {
            mDetailBackground = new FSlicedSprite("BuildingBG", "VectorBox06.png");
        }
        mDetailBackground.AddSimpleConstraintX(cDialogSize.x, null, Sides.Center, Sides.Center);
        mDetailBackground.AddSimpleConstraintY(cDialogSize.y, null, Sides.Middle, Sides.Middle);
        mDialog.AddChild(mDetailBackground);

        if (mTitle == null)
        {
            mTitle = new FLabel(FHUD.DefaultTitleFontStyle, string.Empty, cTitleFontSize);
        }

        // The title takes 70% of the dialog width and sits 20 units below the background's top
        // edge; its height is 1.2 times the font size, so 57.6 at size 48.
        mTitle.AddSimpleConstraintX(cDialogSize.x * 0.7f, mDetailBackground, Sides.Center, Sides.Center);
        mTitle.AddSimpleConstraintY(cTitleFontSize * 1.2f, mDetailBackground, Sides.Top, Sides.Top, -20f);
        mDialog.AddChild(mTitle);

        ///////////////////////////////////
        // character & item icon -- just a colored paddding background right now
        if (mPortraitBG == null)
        {
            mPortraitBG = new FSlicedSprite("PortraitBG", "WhiteBlock.png");
            mPortraitBG.Color = FUtil.FromHex(Color, "252525");
        }

        // The portrait background is inset 30 units from the dialog's left edge and placed 20
        // units below the title; the portrait, level badge and description are all positioned
        // relative to it.
        mPortraitBG.AddSimpleConstraintX(cPortraitSize, mDetailBackground, Sides.Left, Sides.Left, 30f);
        mPortraitBG.AddSimpleConstraintY(cPortraitSize, mTitle, Sides.Bottom, Sides.Top, -20f);
        mDialog.AddChild(mPortraitBG);

        if (mPortrait == null)
        {
            mPortrait = new FSprite();
        }
        mPortrait.AddSimpleConstraintX(cPortraitSize, mPortraitBG, Sides.Center, Sides.Center);
        mPortrait.AddSimpleConstraintY(cPortraitSize, mPortraitBG, Sides.Middle, Sides.Middle);
        mDialog.AddChild(mPortrait);

        if (mLevelIndicator == null)
        {
            mLevelIndicator = new FUIVisualText("Level");
            mLevelIndicator.SetBackground("CardStar.png");
            mLevelIndicator.SetText("0", FHUD.DefaultStrokeFontStyle, 28f);
            mLevelIndicator.SetTextColor(Color.white);
            // The badge text is centered inside a 48 by 48 box, and it stays centered when Refresh
            // later changes the number.
            mLevelIndicator.JustifyText(cLevelIconSize, cLevelIconSize, Sides.Center, Sides.Center, -1, Sides.Middle, Sides.Middle, 0);
        }
        mLevelIndicator.AddSimpleConstraintX(cLevelIconSize, mPortraitBG, Sides.Left, Sides.Left);
        mLevelIndicator.AddSimpleConstraintY(cLevelIconSize, mPortraitBG, Sides.Bottom, Sides.Bottom);
        mDialog.AddChild(mLevelIndicator);
        ////////////////////////////////////////
        // DETAILS
        if (mDescription == null)
        {
            mDescription = new FLabel(FHUD.DefaultFontStyle, string.Empty, cDetailFontSize);
        }

        mDescription.Wrap = true;

        // The description fills the space right of the portrait: 600 - 150 - 60 = 390 units wide,
        // ending 20 units before the dialog's right edge, with its top aligned to the portrait's
        // top.
        mDescription.AddSimpleConstraintX(cDialogSize.x - cPortraitSize - 60f, mDetailBackground, Sides.Right, Sides.Right, -20f);
        mDescription.AddSimpleConstraintY(cPortraitSize, mPortraitBG, Sides.Top, Sides.Top);
        mDialog.AddChild(mDescription);

        mListSize = new Vector2((cDialogSize.x * .90f), cInfoPanelItemSize.y);
        if (mBuildingInfoList == null)
        {
            mBuildingInfoList = new FUIScrollList("InfoList");
            // The scroll list is initialized with its size only when it is first created; later
            // Layout calls only constrain it again.
            mBuildingInfoList.Initialize(mListSize, cInfoPanelItemSize);
        }

        mBuildingInfoList.AddSimpleConstraintX(mListSize.x, mDetailBackground, Sides.Center, Sides.Center);
        mBuildingInfoList.AddSimpleConstraintY(mListSize.y, mPortraitBG, Sides.Bottom, Sides.Top, -15f);
        mDialog.AddChild(mBuildingInfoList);

        // Scrolling is horizontal only, and clipping hides slots outside the 540-unit-wide list
        // area.
        mBuildingInfoList.CanScrollX = true;
        mBuildingInfoList.CanScrollY = false;
        mBuildingInfoList.ClipToExtents = true;

        if (mCombinedEffect == null)
        {
            mCombinedEffect = new FLabel("CombinedEffect", FHUD.DefaultFontStyle, string.Empty, cDetailFontSize);
        }

        mCombinedEffect.AddSimpleConstraintX(mListSize.x, mDetailBackground, Sides.Center, Sides.Center);
        // This is a first placement only; AddBuildingInfos moves the label again each time it
        // runs.
        mCombinedEffect.AddSimpleConstraintY((mListSize.y + 30f), mPortraitBG, Sides.Bottom, Sides.Top, -25f);
        mCombinedEffect.Wrap = true;
        mDialog.AddChild(mCombinedEffect);
    }

    /// <summary>
    /// Level defaults to 0, which the badge shows as 1.
    /// </summary>
    public void SetupData(FCampaignLevel campaignLevel, FBuildable buildingType, int level = 0)
    {
        mCampaignLevel = campaignLevel;
        Building = buildingType;
        Level = level;
        Refresh();
    }

    /// <summary>
    /// Returns without changing anything while no building is set, so the texts keep whatever they
    /// held before.
    /// </summary>
    public override void Refresh()
    {
        base.Refresh();

        if (Building == null)
        {
            return;
        }

        // On a battleground level the title is the level's visible name; otherwise it comes from
        // the building's localized store title.
        if (mCampaignLevel != null && mCampaignLevel.IsBattlegroundLevel)
        {
            mTitle.Text = mCampaignLevel.VisibleName(FWorld.MapSubtype.None);
        }
        else
        {
            mTitle.Text = FLoc.GetString("BuildableStoreItem." + Building.DisplayName + ".Title");
        }

        mDescription.Text = FLoc.GetString("BuildableStoreItem." + Building.DisplayName + ".Details");


        string iconPortrait = string.Empty;
        // The portrait sprite is replaced only when GetPortrait reports success; otherwise the
        // sprite from an earlier building stays.
        if (Building.GetPortrait(0, out iconPortrait))
        {
            mPortrait.SetSprite(iconPortrait);
        }

        // add 1 to show what the visible level would be
        mLevelIndicator.SetText((Level + 1).ToString());

        AddBuildingInfos();
    }

    /// <summary>
    /// Rebuilds the info slots for the current building and level, and picks the summary text by
    /// building type: "Mine", "Buff" or any other.
    /// </summary>
    protected void AddBuildingInfos()
    {
        if (Building == null || mBuildingInfoList == null)
        {
            return;
        }

        if (mInfoSlotItems == null)
        {
            mInfoSlotItems = new List<FLevelUpItemSlot>();
        }
        // Clears both the scroll list and the slot list before rebuilding, so refreshing twice
        // does not duplicate slots.
        mBuildingInfoList.RemoveItems(true);
        mInfoSlotItems.Clear();

        mCombinedEffect.Text = string.Empty;
        // Resets the summary label's position to the default used by the other-type branch; the
        // Mine and Buff branches then place it again, below the list.
        mCombinedEffect.AddSimpleConstraintY(mListSize.y, mPortraitBG, Sides.Bottom, Sides.Top);

        FLevelInfo levelInfo = new FLevelInfo();
        // The aggregate type combines the resource type and the building type, and is the key
        // later passed to GetBuildingCount.
        levelInfo.AggregateBuildableType = Building.ResourceType + Building.BuildingType;
        levelInfo.BuildableLevel = Level;

        float totalHeightUpdate = 0f;

        if (string.Equals(Building.BuildingType, "Mine"))
        {
            /////////////// reset to use clipped area for list.
            mBuildingInfoList.AddSimpleConstraintY(mListSize.y, mPortraitBG, Sides.Bottom, Sides.Top, -15f);

            // capacity
            int maxStorage = 0;
            Building.GetCapacity(levelInfo.BuildableLevel, out maxStorage);
            // Each Mine stat gets a slot only when its value is positive, so a level with zero
            // capacity, storage or rate shows fewer slots.
            if (maxStorage > 0)
            {
                string capacityDelta = FLoc.Format(Building.DisplayName + ".Capacity", maxStorage);
                FLevelUpItemSlot capacityItem = new FLevelUpItemSlot();
                capacityItem.Init("UIHome.png", capacityDelta, false, cInfoPanelItemSize);
                capacityItem.AddSimpleConstraintX(cInfoPanelItemSize.x, null, Sides.Center, Sides.Center);
                capacityItem.AddSimpleConstraintY(cInfoPanelItemSize.y, null, Sides.Middle, Sides.Middle);

                mInfoSlotItems.Add(capacityItem);
            }

            // storage
            int totalStorage = 0;
            Building.GetGlobalStorage(levelInfo.BuildableLevel, out totalStorage);
            if (totalStorage > 0)
            {
                string storageDelta = FLoc.Format(Building.DisplayName + ".Storage", totalStorage);
                FLevelUpItemSlot storageItem = new FLevelUpItemSlot();
                storageItem.Init("UIHeros.png", storageDelta, false, cInfoPanelItemSize);
                storageItem.AddSimpleConstraintX(cInfoPanelItemSize.x, null, Sides.Center, Sides.Center);
                storageItem.AddSimpleConstraintY(cInfoPanelItemSize.y, null, Sides.Middle, Sides.Middle);

                mInfoSlotItems.Add(storageItem);
            }

            // rate
            float productionRate = 0f;
            Building.GetProductionRate(levelInfo.BuildableLevel, out productionRate);
            // The epsilon check stops a division by zero or near zero. The shown figure is 3600
            // divided by the rate, rounded; for example, a rate of 7.2 gives 500.
            if (productionRate > FUtil.Epsilon)
            {
                string productionDelta = FLoc.Format(Building.DisplayName + ".Rate", Mathf.Round(3600f / productionRate));
                FLevelUpItemSlot rateItem = new FLevelUpItemSlot();
                rateItem.Init("UIBuild.png", productionDelta, false, cInfoPanelItemSize);
                rateItem.AddSimpleConstraintX(cInfoPanelItemSize.x, null, Sides.Center, Sides.Center);
                rateItem.AddSimpleConstraintY(cInfoPanelItemSize.y, null, Sides.Middle, Sides.Middle);

                mInfoSlotItems.Add(rateItem);
            }

            string totalPopupString = FApp.BuildManager.GetTotalPopupEconomyInfo(levelInfo, Building);
            int totalBuildables = FApp.BuildManager.GetBuildingCount(levelInfo.AggregateBuildableType);
            // The plural name key is used whenever the count is not exactly 1: a count of 0 or 3
            // uses "Plural", and a count of 1 uses the singular key.
            string multipleBuildingName = FLoc.GetString(Building.DisplayName + (totalBuildables != 1 ? "Plural" : string.Empty));
            mCombinedEffect.Text = FLoc.Format("TotalResourceDescription", totalBuildables, multipleBuildingName, totalPopupString);
            // The summary label goes 5 units below the list with a height of 80; the Buff branch
            // uses 100.
            mCombinedEffect.AddSimpleConstraintY(80f, mBuildingInfoList, Sides.Bottom, Sides.Top, -5f);

            // The extra 70 units are added to the dialog height at the end of this method, so the
            // summary text fits below the list.
            totalHeightUpdate += 70f;
        }
        else if (string.Equals(Building.BuildingType, "Buff"))
        {
            // Null entries are skipped. Each other entry becomes a slot with its icon and its
            // localized text.
            List<FLevelUpDialogueEntry> levelUpDialogEntries = Building.GetLevelUpDialogueEntries(levelInfo.BuildableLevel);
            for (int i = 0; i < levelUpDialogEntries.Count; i++)
            {
                FLevelUpDialogueEntry dialogEntry = levelUpDialogEntries[i];
                if (dialogEntry == null)
                {
                    continue;
                }

                FLevelUpItemSlot dialogItem = new FLevelUpItemSlot();
                dialogItem.Init(dialogEntry.Icon, FLoc.GetString(dialogEntry.Text), false, cInfoPanelItemSize);
                dialogItem.AddSimpleConstraintX(cInfoPanelItemSize.x, null, Sides.Center, Sides.Center);
                dialogItem.AddSimpleConstraintY(cInfoPanelItemSize.y, null, Sides.Middle, Sides.Middle);
                mInfoSlotItems.Add(dialogItem);
            }

            string totalPopupString = FApp.BuildManager.GetTotalPopupBuffInfo(levelInfo, Building);
            int totalBuildables = FApp.BuildManager.GetBuildingCount(levelInfo.AggregateBuildableType);
            string multipleBuildingName = FLoc.GetString(Building.DisplayName + (totalBuildables != 1 ? "Plural" : string.Empty));
            mCombinedEffect.Text = FLoc.Format("TotalBuffDescription", totalBuildables, multipleBuildingName, totalPopupString);
            mCombinedEffect.AddSimpleConstraintY(100f, mBuildingInfoList, Sides.Bottom, Sides.Top, -5f);

            totalHeightUpdate += 70f;
        }
        else
        {
            List<FLevelUpDialogueEntry> levelUpDialogEntries = Building.GetLevelUpDialogueEntries(levelInfo.BuildableLevel);

            // When there are no level-up entries, the building's popup description is shown in the
            // summary label and the list stays empty; the dialog height does not grow for this
            // type.
            if (levelUpDialogEntries == null || levelUpDialogEntries.Count <= 0)
            {
                mCombinedEffect.Text = FLoc.GetString(Building.DisplayName + ".PopupDescription");
            }
            else
            {
                foreach (FLevelUpDialogueEntry entry in levelUpDialogEntries)
                {
                    if (entry == null)
                    {
                        continue;
                    }

                    FLevelUpItemSlot item = new FLevelUpItemSlot();
                    string text = string.Empty;
                    // Recipe entries keep their text as given and pass the recipe flag to the
                    // slot; other entries have their text localized.
                    if (entry.IsRecipe)
                    {
                        text = entry.Text;
                    }
                    else
                    {
                        text = FLoc.GetString(entry.Text);
                    }
                    item.Init(entry.Icon, text, entry.IsRecipe, cInfoPanelItemSize);
                    mInfoSlotItems.Add(item);
                }
            }
        }

        for (int i = 0; i < mInfoSlotItems.Count; i++)
        {
            if (mInfoSlotItems[i] != null)
            {
                mBuildingInfoList.AddItem(mInfoSlotItems[i]);
            }
        }
        // Each slot takes 10 extra units of horizontal spacing, so with the current size slots are
        // laid out every 160 units across the 540-unit list.
        Vector2 sizeIncludingPadding = cInfoPanelItemSize;
        sizeIncludingPadding.x += 10f;
        mBuildingInfoList.LayoutHorizontal(mListSize, sizeIncludingPadding);
        mBuildingInfoList.HandleResize();


        // The dialog collider and the background grow by totalHeightUpdate around their center;
        // for example, 450 + 70 = 520 for Mine and Buff, and 450 for other types.
        mDialogCollider.AddSimpleConstraintY(cDialogSize.y + totalHeightUpdate, null, Sides.Middle, Sides.Middle);
        mDetailBackground.AddSimpleConstraintY(cDialogSize.y + totalHeightUpdate, null, Sides.Middle, Sides.Middle);

        // Applies the changed constraints so the new sizes and positions take effect now rather
        // than on a later layout.
        ResizeChildren();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Refreshes before the transition starts, so the dialog animates in with current data.
        Refresh();

        TransitionIn(mDialog);
        FApp.SoundManager.PlaySoundSet("UI_Card_Info");
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        // The same sound set plays when the page is added to the stage and when it is removed.
        FApp.SoundManager.PlaySoundSet("UI_Card_Info");
    }

    /// <summary>
    /// Ignores which collider was pressed and where; any press on the full-screen collider starts
    /// the closing transition.
    /// </summary>
    protected void HandleTouch(FUICollider collider, FTouch touch)
    {
        TransitionOut(mDialog);
    }
}
