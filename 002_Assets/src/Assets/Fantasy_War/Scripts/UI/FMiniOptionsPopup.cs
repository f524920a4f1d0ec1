/*
 * Builds a small popup of action buttons for one map territory and runs what each button does.
 * Init reads the territory's level info and the buildable it maps to, then chooses buttons by
 * upgrade state, work-order queue and building type. It sizes the background to fit the title or
 * the button row and spaces the buttons evenly around the centre. While the popup is on stage, a
 * per-frame update recolours the collect button to show whether collecting is possible. Each
 * button handler checks story-popup gating, closes the mini popup through Level, opens the next
 * page or popup, then advances the story if the pressed button is the one the story expects.
 */
using UnityEngine;

/// Mini context options popup for quick actions.
public class FMiniOptionsPopup : FNode {
    /// The size of the popup.
    public static Vector2 cMiniPopupSize = new Vector2 (200, 82);
    
    /// <summary>
    /// Width and height of each square action button; adding cButtonSpacing gives the width of one
    /// button cell.
    /// </summary>
    public static float cButtonWidth = 64;
    /// <summary>
    /// Gap added to each button width, so one cell is 64 + 6 = 70 units wide.
    /// </summary>
    protected static float cButtonSpacing = 6;
    /// <summary>
    /// Title area; its height is added to the background height, and its width is only the first
    /// title width before the measured text width replaces it.
    /// </summary>
    protected static Vector2 cTitleSize = new Vector2 (200, 36);
    protected FSlicedSprite mPopupBG = null;
    protected FLabel mTitle = null;
    /// <summary>
    /// Territory this popup acts on; every handler returns early while it is null.
    /// </summary>
    protected FMapTerritory Level {get; set;}
    protected System.Collections.Generic.List<FUIButton> mActionButtons = null;
    /// <summary>
    /// Set only for the Mine and Refinery buttons; UpdatePopup recolours it each frame while it is
    /// non-null.
    /// </summary>
    protected FNode CollectButton {get; set;}
    protected float mBounceTimer = 0;
    /// <summary>
    /// Child whose name matches the current story event's button name, looked up when the popup is
    /// added to the stage; cleared on story advance and on removal.
    /// </summary>
    protected FNode mBounceNode = null;
    protected static float cTimeBetweenBounces = 2.0f;
    
    public FNode PopupBG {
        get {
            return mPopupBG;
        }
    }
    
    public FMiniOptionsPopup ()
    {
        Level = null;
    }
    
    /// Initialize the popup.
    public void Init (FMapTerritory level)
    {
        // Level is stored before the checks, so a null level or one without a campaign level
        // returns before any child is built and before old buttons are cleaned up.
        Level = level;
        if (Level == null) {
            return;
        }
        if (Level.CampaignLevel == null) {
            return;
        }

        // Reset so a Mine or Refinery button from an earlier Init is not recoloured after Init
        // runs for another building type.
        CollectButton = null;
        
        // With the defaults, one cell is 70 units wide and half a cell is 35.
        float actionButtonTotalSize = cButtonWidth + cButtonSpacing;
        float halfButtonTotalSize = actionButtonTotalSize * 0.5f;
        // Starting size is one cell wide; the width is set again near the end of Init once the
        // button count is known.
        Vector2 totalSize = new Vector2 (actionButtonTotalSize, cMiniPopupSize.y);
        
        // Created once and reused on later Init calls; only its constraints are set again.
        if (mPopupBG == null) {
            mPopupBG = new FSlicedSprite("PopupBG", "VectorBox06.png");
        }
        mPopupBG.AddSimpleConstraintX(totalSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
        // Background height is the popup height plus the title height: 82 + 36 = 118.
        mPopupBG.AddSimpleConstraintY(totalSize.y + cTitleSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
        AddChild(mPopupBG);

        if (mTitle == null) {
            mTitle = new FLabel(FHUD.DefaultTitleFontStyle, "title", 24);
        }
        mTitle.Text = Level.GetBuildableTitle ();
        mTitle.AddSimpleConstraintX(cTitleSize.x, mPopupBG, FNode.Sides.CenterX, FNode.Sides.CenterX);
        // Title is pinned to the top edge of the background with an offset of -10.
        mTitle.AddSimpleConstraintY(cTitleSize.y, mPopupBG, FNode.Sides.Top, FNode.Sides.Top, -10);
        AddChild(mTitle);
        
        // On a repeat Init the old buttons are cleaned up and the list cleared, so the count used
        // for layout covers only this call's buttons.
        if (mActionButtons == null) {
            mActionButtons = new System.Collections.Generic.List<FUIButton>();
        }
        else {
            for (int ii = 0; ii < mActionButtons.Count; ++ii) {
                FNode.Cleanup(mActionButtons[ii]);
            }
            mActionButtons.Clear();
        }
        
        // Every button sits 10 units above the background's bottom edge; only the horizontal
        // offset differs, and that is set in the layout loop.
        float paddingY = 10f;
        
        // Info button is always added first, so it is always the leftmost button.
        FUIButton actionButton = new FUIButton("InfoButton");
        actionButton.SetBackground("InnerButtonBlue.png", false);
        actionButton.SetForeground("MoreInfoButton.png", 0.7f);
        actionButton.HandleRelease -= HandleInfoButton;
        actionButton.HandleRelease += HandleInfoButton;
        actionButton.AddSimpleConstraintX(cButtonWidth, mPopupBG, FNode.Sides.CenterX, FNode.Sides.CenterX);
        actionButton.AddSimpleConstraintY(cButtonWidth, mPopupBG, FNode.Sides.Bottom, FNode.Sides.Bottom, paddingY);
        AddChild(actionButton);
        mActionButtons.Add(actionButton);
        
        FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo (level.CampaignLevel.AlternateKey, false);
        FBuildable aggregateBuildable = null;
        // Seconds elapsed since UpgradeTimer; compared with the production rate to decide whether
        // enough time has passed to collect.
        System.TimeSpan upgradeDelta = FApp.UtcNow - levelInfo.UpgradeTimer;
        bool hasQueue = levelInfo.GetWorkOrderCount () > 0;
        // True only when the queue is non-empty and at least one work order is ready.
        bool canComplete = hasQueue && levelInfo.IsAnyWorkOrderReady();
        FRecipe latestRecipe = null;
        // If no buildable is found for the territory's aggregate type, the territory is treated as
        // an empty build site and gets the build-site button from the else branch.
        if (FApp.BuildManager.GetBuildable (levelInfo.AggregateBuildableType, out aggregateBuildable)) {
            // Under construction, or a queue with nothing ready, shows a gem-skip button; for
            // example, two work orders with none ready take this branch.
            if (levelInfo.UpgradeState == FLevelInfo.LevelUpgradeState.UnderConstruction
                || (hasQueue && !canComplete)) {
                actionButton = new FUIButton("GemSkipButton");
                actionButton.SetBackground("InnerButtonBlue.png", false);
                actionButton.SetForeground("IconCurrencyGems.png", 0.7f);
                actionButton.HandleRelease -= HandleGemSkipButton;
                actionButton.HandleRelease += HandleGemSkipButton;
                actionButton.AddSimpleConstraintX(cButtonWidth, mPopupBG, FNode.Sides.CenterX, FNode.Sides.CenterX);
                actionButton.AddSimpleConstraintY(cButtonWidth, mPopupBG, FNode.Sides.Bottom, FNode.Sides.Bottom, paddingY);
                AddChild(actionButton);
                mActionButtons.Add(actionButton);

                if (level.CampaignLevel.IsBattlegroundLevel) {
                    actionButton = new FUIButton("Edit");
                    actionButton.SetBackground("InnerButtonBlue.png", false);
                    string aggregateBuildableIcon = aggregateBuildable.GetIcon ();
                    if (FUtil.Valid (aggregateBuildableIcon)) {
                        actionButton.SetForeground(aggregateBuildableIcon, 0.7f);
                    }
                    actionButton.HandleRelease -= HandleEditButton;
                    actionButton.HandleRelease += HandleEditButton;
                    actionButton.AddSimpleConstraintX(cButtonWidth, mPopupBG, FNode.Sides.CenterX, FNode.Sides.CenterX);
                    actionButton.AddSimpleConstraintY(cButtonWidth, mPopupBG, FNode.Sides.Bottom, FNode.Sides.Bottom, paddingY);
                    AddChild(actionButton);
                    mActionButtons.Add(actionButton);                    
                }
            }
            else if (levelInfo.UpgradeState == FLevelInfo.LevelUpgradeState.Building) {
                actionButton = new FUIButton("UpgradeButton");
                actionButton.SetBackground("InnerButtonBlue.png", false);
                actionButton.SetForeground("MetaMapUpgrade.png", 0.7f);
                actionButton.HandleRelease -= HandleUpgradeButton;
                actionButton.HandleRelease += HandleUpgradeButton;
                actionButton.AddSimpleConstraintX(cButtonWidth, mPopupBG, FNode.Sides.CenterX, FNode.Sides.CenterX);
                actionButton.AddSimpleConstraintY(cButtonWidth, mPopupBG, FNode.Sides.Bottom, FNode.Sides.Bottom, paddingY);
                AddChild(actionButton);
                mActionButtons.Add(actionButton);

                // Grey marks a building already at max level, white one that can still upgrade;
                // the handler is attached either way.
                if (aggregateBuildable.IsMaxLevel(levelInfo.BuildableLevel)) {
                    actionButton.Color = Color.gray;
                }
                else {
                    actionButton.Color = Color.white;
                }

                // Factories are checked against "Inventory" capacity rather than their own
                // resource type; the value is used only by the Mine colouring below.
                string resourceType = aggregateBuildable.ResourceType;
                if (aggregateBuildable.BuildingType == "Factory") {
                    resourceType = "Inventory";
                }

                if (string.Equals (aggregateBuildable.BuildingType, "Mine")) {
                    actionButton = new FUIButton("CollectButton");
                    actionButton.SetBackground("InnerButtonBlue.png", false);
                    string aggregateBuildableIcon = aggregateBuildable.GetIcon ();
                    if (FUtil.Valid (aggregateBuildableIcon)) {
                        actionButton.SetForeground(aggregateBuildableIcon, 0.7f);
                    }
                    actionButton.HandleRelease -= HandleCollectButton;
                    actionButton.HandleRelease += HandleCollectButton;
                    actionButton.AddSimpleConstraintX(cButtonWidth, mPopupBG, FNode.Sides.CenterX, FNode.Sides.CenterX);
                    actionButton.AddSimpleConstraintY(cButtonWidth, mPopupBG, FNode.Sides.Bottom, FNode.Sides.Bottom, paddingY);
                    AddChild(actionButton);
                    mActionButtons.Add(actionButton);                    
                    
                    CollectButton = actionButton;
                    float rate = 0;
                    if (aggregateBuildable.GetProductionRate (levelInfo.BuildableLevel, out rate)) {
                        // Example: a rate of 30 with 20 seconds elapsed gives grey; with 45
                        // seconds elapsed it gives red if the amount equals the max and white
                        // otherwise.
                        if (upgradeDelta.TotalSeconds <= rate) {
                            actionButton.Color = Color.grey;
                        }
                        else {
                            if (FApp.PlayerData.GetResourceAmount (resourceType) == FApp.PlayerData.GetResourceMax (resourceType)) {
                                actionButton.Color = Color.red;
                            }
                            else {
                                actionButton.Color = Color.white;
                            }
                        }
                    }
                    else {
                        // Without a production rate, only the capacity check picks the colour.
                        if (FApp.PlayerData.GetResourceAmount (resourceType) == FApp.PlayerData.GetResourceMax (resourceType)) {
                            actionButton.Color = Color.red;
                        }
                        else {
                            actionButton.Color = Color.white;
                        }
                    }
                }
                else if (string.Equals (aggregateBuildable.BuildingType, "Refinery")) {
                    actionButton = new FUIButton("RefineryButton");
                    actionButton.SetBackground("InnerButtonBlue.png", false);
                    string aggregateBuildableIcon = string.Empty;

                    if (hasQueue && canComplete && latestRecipe != null) {
                        aggregateBuildableIcon = latestRecipe.Icon;
                        actionButton.HandleRelease -= HandleCollectButton;
                        actionButton.HandleRelease += HandleCollectButton;
                    }
                    else {
                        aggregateBuildableIcon = aggregateBuildable.GetIcon ();
                        actionButton.HandleRelease -= HandleRefineryButton;
                        actionButton.HandleRelease += HandleRefineryButton;
                    }
                    if (FUtil.Valid (aggregateBuildableIcon)) {
                        actionButton.SetForeground(aggregateBuildableIcon, 0.7f);
                    }
                    actionButton.AddSimpleConstraintX(cButtonWidth, mPopupBG, FNode.Sides.CenterX, FNode.Sides.CenterX);
                    actionButton.AddSimpleConstraintY(cButtonWidth, mPopupBG, FNode.Sides.Bottom, FNode.Sides.Bottom, paddingY);
                    AddChild(actionButton);
                    mActionButtons.Add(actionButton);                    
                    actionButton.Color = Color.white;
                    
                    // Also registered as the collect button, so UpdatePopup may recolour it after
                    // the white set above.
                    CollectButton = actionButton;
                }
                else if (string.Equals (aggregateBuildable.BuildingType, "Temple")) {
                    actionButton = new FUIButton("TempleButton");
                    actionButton.SetBackground("InnerButtonBlue.png", false);
                    string aggregateBuildableIcon = aggregateBuildable.GetIcon ();
                    if (FUtil.Valid (aggregateBuildableIcon)) {
                        actionButton.SetForeground(aggregateBuildableIcon, 0.7f);
                    }
                    actionButton.HandleRelease -= HandleTempleButton;
                    actionButton.HandleRelease += HandleTempleButton;
                    actionButton.AddSimpleConstraintX(cButtonWidth, mPopupBG, FNode.Sides.CenterX, FNode.Sides.CenterX);
                    actionButton.AddSimpleConstraintY(cButtonWidth, mPopupBG, FNode.Sides.Bottom, FNode.Sides.Bottom, paddingY);
                    AddChild(actionButton);
                    mActionButtons.Add(actionButton);                    
                }
                else if (level.CampaignLevel.IsBattlegroundLevel) {
                    actionButton = new FUIButton("Edit");
                    actionButton.SetBackground("InnerButtonBlue.png", false);
                    string aggregateBuildableIcon = aggregateBuildable.GetIcon ();
                    if (FUtil.Valid (aggregateBuildableIcon)) {
                        actionButton.SetForeground(aggregateBuildableIcon, 0.7f);
                    }
                    actionButton.HandleRelease -= HandleEditButton;
                    actionButton.HandleRelease += HandleEditButton;
                    actionButton.AddSimpleConstraintX(cButtonWidth, mPopupBG, FNode.Sides.CenterX, FNode.Sides.CenterX);
                    actionButton.AddSimpleConstraintY(cButtonWidth, mPopupBG, FNode.Sides.Bottom, FNode.Sides.Bottom, paddingY);
                    AddChild(actionButton);
                    mActionButtons.Add(actionButton);                    
                }

                // Example: a Refinery off a battleground gets info, upgrade, refinery and sell
                // buttons, four in all; Castle, Temple, Mine and Vault never get a sell button.
                if (!string.Equals(aggregateBuildable.BuildingType, "Castle")
                    && !string.Equals(aggregateBuildable.BuildingType, "Temple") 
                    && !string.Equals(aggregateBuildable.BuildingType, "Mine") 
                    && !string.Equals(aggregateBuildable.BuildingType, "Vault")
                    && !level.CampaignLevel.IsBattlegroundLevel) {
                    // Sell button.
                    actionButton = new FUIButton("SellButton");
                    actionButton.SetBackground("InnerButtonBlue.png", false);
                    actionButton.SetForeground("IconSellMini.png", 0.7f);
                    actionButton.HandleRelease -= HandleSellButton;
                    actionButton.HandleRelease += HandleSellButton;
                    actionButton.AddSimpleConstraintX(cButtonWidth, mPopupBG, FNode.Sides.CenterX, FNode.Sides.CenterX);
                    actionButton.AddSimpleConstraintY(cButtonWidth, mPopupBG, FNode.Sides.Bottom, FNode.Sides.Bottom, paddingY);
                    AddChild(actionButton);
                    mActionButtons.Add(actionButton);
                }                
            }
        }
        else {
            // Empty build site uses the upgrade art but opens the builder store.
            actionButton = new FUIButton("UpgradeButton");
            actionButton.SetBackground("InnerButtonBlue.png", false);
            actionButton.SetForeground("MetaMapUpgrade.png", 0.7f);
            actionButton.HandleRelease -= HandleBuildSiteButton;
            actionButton.HandleRelease += HandleBuildSiteButton;
            actionButton.AddSimpleConstraintX(cButtonWidth, mPopupBG, FNode.Sides.CenterX, FNode.Sides.CenterX);
            actionButton.AddSimpleConstraintY(cButtonWidth, mPopupBG, FNode.Sides.Bottom, FNode.Sides.Bottom, paddingY);
            AddChild(actionButton);
            mActionButtons.Add(actionButton);
        }
        
        // Text quads are built here so TextWidth holds the measured width used below.
        mTitle.CreateTextQuads ();
        
        int numButtons = mActionButtons.Count;
        float margin = 20;
        // Example: text 150 wide with 4 buttons gives max(150 + 25, 70 × 4 + 20) = max(175, 300) =
        // 300.
        float titleWidth = Mathf.Max (mTitle.TextWidth + 25, (actionButtonTotalSize * numButtons) + margin);
        mPopupBG.AddSimpleConstraintX(titleWidth, null, FNode.Sides.CenterX, FNode.Sides.CenterX);        
        
        // Title width is narrowed to its measured text width and kept centred on the background.
        mTitle.AddSimpleConstraintX (mTitle.TextWidth, mPopupBG, FNode.Sides.CenterX, FNode.Sides.CenterX);
        
        // Position the buttons (always center cell at 0).
        float currentXOffset = ((numButtons - 1) * (-halfButtonTotalSize));
        // Offsets start at -(n - 1) × 35 and step by 70: three buttons sit at -70, 0 and 70, four
        // at -105, -35, 35 and 105.
        for (int ii = 0; ii < numButtons; ++ii) {
                mActionButtons [ii].AddSimpleConstraintX (cButtonWidth, mPopupBG, FNode.Sides.CenterX, FNode.Sides.CenterX, currentXOffset);
            currentXOffset += actionButtonTotalSize;
        }

        // Runs after every constraint is set, so the resize sees the final widths and offsets.
        HandleResize ();
    }
    
    public override void HandleAddedToStage ()
    {
        base.HandleAddedToStage ();
        // Remove-then-add keeps a single UpdatePopup subscription if the popup is added to the
        // stage more than once.
        Futile.Instance.SignalUpdate -= UpdatePopup;
        Futile.Instance.SignalUpdate += UpdatePopup;
        
        // When a story popup is showing, this listens for story advances and finds the child named
        // by the story's button name, then passes the event to the meta map tutorial only if that
        // child exists.
        if (FApp.HUD.PageStoryPopup.On) {
            FStoryEvent storyEvent = FApp.HUD.PageStoryPopup.GetCurrentStory ();
            if (storyEvent != null) {
                FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleStoryAdvanced;
                FApp.HUD.PageStoryPopup.StoryAdvanced += HandleStoryAdvanced;
                
                mBounceNode = FindChildWithName (storyEvent.ButtonName, true);
                if (mBounceNode != null) {            
                    FApp.HUD.PageMetaMap.HandleTutorialAdvanced(storyEvent);
                }
            }
        }
    }
    /// Do Popup animation animation.
    public void DoPopupAnimation ()
    {
        // Stopping running actions first makes a repeat call restart from scale 0.2 and alpha 0;
        // scale and fade then run together over 0.06 seconds.
        StopAllActions (false);
        Scale = 0.2f;
        Alpha = 0;
        float duration = 0.06f;
        FNodeActionSpawn scaleAndFade = new FNodeActionSpawn (new FNodeAction[] {
            new FNodeActionTweenPropertyToFloat (duration, "Scale", 1.0f, GoEaseType.QuadInOut),
            new FNodeActionTweenPropertyToFloat (duration, "Alpha", 1.0f, GoEaseType.Linear)
        });
        AddAction (scaleAndFade);
    }
    
    public override void HandleRemovedFromStage ()
    {
        // Undoes both subscriptions made when the popup was added to the stage, so a removed popup
        // gets no updates or story callbacks.
        base.HandleRemovedFromStage ();
        Futile.Instance.SignalUpdate -= UpdatePopup;
        FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleStoryAdvanced;

        mBounceNode = null;
    }

    /// <summary>
    /// Repeats Init's collect-button colour rules each frame, but treats an amount at or above the
    /// max as full; the colour is left unchanged when the buildable is missing or its resource type
    /// is not valid to the resource manager.
    /// </summary>
    protected void UpdatePopup()
    {
        if (CollectButton != null) {
            FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo (Level.CampaignLevel.AlternateKey, false);
            FBuildable aggregateBuildable = null;
            if (FApp.BuildManager.GetBuildable (levelInfo.AggregateBuildableType, out aggregateBuildable) && FApp.ResourceManager.IsValidType (aggregateBuildable.ResourceType)) {
                string resourceType = aggregateBuildable.ResourceType;
                if (aggregateBuildable.BuildingType == "Factory") {
                    resourceType = "Inventory";
                }

                System.TimeSpan upgradeDelta = FApp.UtcNow - levelInfo.UpgradeTimer;
                float rate = 0;
                if (aggregateBuildable.GetProductionRate (levelInfo.BuildableLevel, out rate)) {
                    if (upgradeDelta.TotalSeconds <= rate) {
                        CollectButton.Color = Color.grey;
                    }
                    else {
                        if (FApp.PlayerData.GetResourceAmount(resourceType) >= FApp.PlayerData.GetResourceMax(resourceType)) {
                            CollectButton.Color = Color.red;
                        }
                        else {
                            CollectButton.Color = Color.white;
                        }
                    }
                }
                else if (FApp.PlayerData.GetResourceAmount(resourceType) >= FApp.PlayerData.GetResourceMax(resourceType)) {
                    CollectButton.Color = Color.red;
                }
                else {
                    CollectButton.Color = Color.white;
                }
            }
        }
    }
    
    /// <summary>
    /// While a story popup is on, a press counts only if this button's name is the one the story
    /// expects and the story can advance; the story advances after the action.
    /// </summary>
    protected void HandleInfoButton (FUIButton button, FTouch touch)
    {
        if (Level == null) {
            return;
        }

        if (FApp.HUD.PageStoryPopup.On) {
            if (!FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) || !FApp.HUD.PageStoryPopup.CanAdvanceStory ()) {
                return;
            }
        }
        
        // Mini popup closes before the detail page is pushed; if no buildable is found, the popup
        // closes and no page opens.
        Level.DisableMiniPopup ();
        
        // Show the info page.
        FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo (Level.CampaignLevel.AlternateKey, false);
        FBuildable aggregateBuildable = null;
        if (FApp.BuildManager.GetBuildable (levelInfo.AggregateBuildableType, out aggregateBuildable)) {
            FApp.HUD.PageBuildingDetail.SetupData (Level.CampaignLevel, aggregateBuildable, levelInfo.BuildableLevel);
            FApp.HUD.PushPage (FApp.HUD.PageBuildingDetail);
        }
        
        if (FApp.HUD.PageStoryPopup.On) {
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name)) {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
        }        
    }
    
    protected void HandleGemSkipButton (FUIButton button, FTouch touch)
    {
        if (Level == null) {
            return;
        }

        if (FApp.HUD.PageStoryPopup.On) {
            if (!FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) || !FApp.HUD.PageStoryPopup.CanAdvanceStory ()) {
                return;
            }
        }

        FApp.SoundManager.PlaySoundSet ("UIButton");
        
        // Older popup and mini popup are closed before the gem-skip popup opens.
        Level.DisablePopupOld ();
        Level.DisableMiniPopup ();
        Level.EnableGemSkipPopup ();
        
        if (FApp.HUD.PageStoryPopup.On) {
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name)) {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
        }
    }
    
    protected void HandleBuildSiteButton (FUIButton button, FTouch touch)
    {
        if (Level == null) {
            return;
        }
        
        if (FApp.HUD.PageStoryPopup.On) {
            if (!FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) || !FApp.HUD.PageStoryPopup.CanAdvanceStory ()) {
                return;
            }
        }
        
        // Opens the builder store on the "Mines" tab for this territory's name, with
        // Level.HandleBuild as the callback.
        FApp.HUD.PageBuilderStore.OpenToTab("Mines", Level.LevelName, Level.HandleBuild);
        Level.DisableMiniPopup();

        if (FApp.HUD.PageStoryPopup.On) {
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name)) {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
        }
    }
    
    protected void HandleUpgradeButton (FUIButton button, FTouch touch)
    {
        if (Level == null) {
            return;
        }
        
        // Unlike the other handlers, the story advances before the action, and the press is
        // ignored if AdvanceStory returns false.
        if (FApp.HUD.PageStoryPopup.On) {
            if (!FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name)) {
                return;
            }
            if (!FApp.HUD.PageStoryPopup.AdvanceStory()) {
                return;
            }
        }
        
        Level.DisableMiniPopup ();
        // Sound shows whether the upgrade popup could be opened.
        if (Level.EnableUpgradePopup ()) {
            FApp.SoundManager.PlaySoundSet ("UIButton");
        }
        else {
            FApp.SoundManager.PlaySoundSet ("UIFail");
        }
    }
    
    protected void HandleCollectButton (FUIButton button, FTouch touch)
    {
        if (Level == null) {
            return;
        }       
        
        if (FApp.HUD.PageStoryPopup.On) {
            if (!FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) || !FApp.HUD.PageStoryPopup.CanAdvanceStory ()) {
                return;
            }
        }
        
        FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo (Level.CampaignLevel.AlternateKey, false);
        FBuildable aggregateBuildable = null;
        System.TimeSpan upgradeDelta = FApp.UtcNow - levelInfo.UpgradeTimer;
        float rate = 0;
        
        // Mini popup closes before the checks, so a failed collect still closes it.
        Level.DisableMiniPopup ();

        bool canCollect = false;
        // With work orders, collecting depends only on whether one is ready, and no sound plays if
        // none is. Without work orders, collecting goes ahead unless a production rate exists and
        // too little time has passed; for example, rate 30 with 10 seconds elapsed plays UIFail
        // and collects nothing.
        if (levelInfo.GetWorkOrderCount () > 0) {
            canCollect = levelInfo.IsAnyWorkOrderReady();
        }
        else {
            if (FApp.BuildManager.GetBuildable (levelInfo.AggregateBuildableType, out aggregateBuildable)) {
                if (aggregateBuildable.GetProductionRate (levelInfo.BuildableLevel, out rate)) {
                    if (upgradeDelta.TotalSeconds <= rate) {
                        FApp.SoundManager.PlaySoundSet ("UIFail");
                    }
                    else {
                        canCollect = true;
                    }
                }
                else {
                    canCollect = true;
                }
            }
            else {
                canCollect = true;
            }
        }

        if (canCollect) {
            FApp.SoundManager.PlaySoundSet ("UIButton");
            Level.Collect (0);
        }

        if (FApp.HUD.PageStoryPopup.On) {
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name)) {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
        }
    }
    
    protected void HandleTempleButton (FUIButton button, FTouch touch)
    {
        if (Level == null) {
            return;
        }       
        
        // Story advances before the heroes page opens, once the press is accepted.
        if (FApp.HUD.PageStoryPopup.On) {
            if (!FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) || !FApp.HUD.PageStoryPopup.CanAdvanceStory ()) {
                return;
            }

            FApp.HUD.PageStoryPopup.AdvanceStory();
        }
        
        Level.DisableMiniPopup ();
        // All popups close and the heroes page is pushed only if it is not already on.
        if (!FApp.HUD.PageHeroes.On) {
            Level.DisableAllPopups();
            FApp.HUD.PushPage (FApp.HUD.PageHeroes);
        }
    }
    
    protected void HandleSellButton (FUIButton button, FTouch touch)
    {
        if (Level == null) {
            return;
        }
        
        if (FApp.HUD.PageStoryPopup.On) {
            if (!FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) || !FApp.HUD.PageStoryPopup.CanAdvanceStory ()) {
                return;
            }
        }
        
        Level.DisableMiniPopup ();
        Level.SellBuildable ();

        if (FApp.HUD.PageStoryPopup.On) {
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name)) {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
        }
    }

    protected void HandleEditButton (FUIButton button, FTouch touch)
    {
        if (Level == null) {
            return;
        }

        if (FApp.HUD.PageStoryPopup.On) {
            if (!FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) || !FApp.HUD.PageStoryPopup.CanAdvanceStory ()) {
                return;
            }
        }
        
        Level.DisableMiniPopup ();
        Level.EditBattleground ();

        if (FApp.HUD.PageStoryPopup.On) {
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name)) {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
        }
    }

    /// <summary>
    /// Unsubscribes only when the story sends a null event; any advance clears the bounce node.
    /// </summary>
    public void HandleStoryAdvanced(FStoryEvent storyEvent)
    {
        if (storyEvent == null) 
        {
            FApp.HUD.PageStoryPopup.StoryAdvanced -= HandleStoryAdvanced;
            
        }

        mBounceNode = null;
    }

    public void HandleRefineryButton (FUIButton button, FTouch touch)
    {
        if (Level == null) {
            return;
        }

        if (FApp.HUD.PageStoryPopup.On) {
            if (!FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) || !FApp.HUD.PageStoryPopup.CanAdvanceStory ()) {
                return;
            }
        }
        Level.DisableMiniPopup ();

        FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo (Level.CampaignLevel.AlternateKey, false);
        // Any pending work order blocks a new one: an error message shows and the handler returns
        // without advancing the story.
        if (levelInfo != null && levelInfo.GetWorkOrderCount () > 0) {
            FApp.HUD.PageMetaMap.CenterScreenMessage(FLoc.GetString("WorkOrder.TooMany"), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
            return;
        }
        else {
            if (!FApp.HUD.PageWorkOrderStore.On) {
                Level.DisableAllPopups();
                // Page gets this territory before it is pushed.
                FApp.HUD.PageWorkOrderStore.Level = Level;
                FApp.HUD.PushPage(FApp.HUD.PageWorkOrderStore);
            }            
        }

        if (FApp.HUD.PageStoryPopup.On) {
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name)) {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
        }
    }
}
