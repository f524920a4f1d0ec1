/*
 * Runs the battleground editor page, where the player places, confirms, sells, upgrades and
 * gem-skips hero and defense squads on the world terrain, then saves them to the server. On entry
 * it reads the campaign level from the world, builds the human and AI players from the level's map
 * XML and opponent data, and subscribes to gold and gem change events. Selecting a squad sets
 * mSelectedPlacementSquad, which RefreshPlacement uses to choose which buttons show. HandleUpdate
 * moves those buttons to follow the squad each frame and swaps placement squads between cage and
 * finished types. Leaving the page drops unconfirmed placements, saves the rest and unsubscribes
 * the events.
 */
using Valleza.Analytics.Events;
using Valleza.Server;
using Valleza.Server.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using UnityEngine;

/// <summary>
/// Every widget field starts null and is built the first time Layout runs. Later Layout calls reuse
/// the widget and only re-add its constraints, so the page can be laid out many times without
/// duplicating nodes or event handlers.
/// </summary>
public class FPageBattlegroundEditor : FUIPage
{
    /// <summary>
    /// Parent node for the back, confirm, cancel, sell, upgrade and store buttons; TransitionIn and
    /// TransitionOut move this node rather than the whole page.
    /// </summary>
    protected FNode mDialog = null;
    
    protected FUIButton mBackButton = null;
    protected FUIButton mConfirmButton = null;
    protected FUIButton mCancelButton = null;
    protected FUIButton mSellButton = null;
    protected FUIButton mUpgradeButton = null;
    protected FResourceBar mGold = null;
    protected FUIButton mGemsBG = null;
    protected FUIButton mGemsIcon = null;
    protected FUIPinballText mGemsText = null;
    protected FUIButton mMoreGemsButton = null;
    protected FSlicedSprite mDeployedHeroesBG = null;
    protected FLabel mDeployedHeroes = null;
    protected FUIButton mStoreButton = null;

    /// <summary>
    /// Dirty flags that HandleUpdate reads each frame and that the Update methods clear once their
    /// widget exists, so a change raised before Layout has built the widget is applied later rather
    /// than lost.
    /// </summary>
    protected bool mNeedToUpdateGold = true;
    protected bool mNeedToUpdateGems = true;
    protected bool mNeedToUpdateDeployedHeroes = true;

    /// <summary>
    /// Bottom-left panel for the selected squad; it is hidden, emptied and has its collider turned
    /// off whenever nothing is selected.
    /// </summary>
    protected FUIBGEditSelectionPanel mBGEditSelectionPanel = null;

    /// <summary>
    /// Squad the editor is acting on, or null; every button visibility and position decision in
    /// RefreshPlacement and RefreshPlacementButtonPositions is keyed off this field.
    /// </summary>
    protected FSquad mSelectedPlacementSquad = null;

    /// <summary>
    /// Overlay that counts down a defense upgrade; mTimerPlacement is the placement being timed and
    /// stays null while no timer is shown.
    /// </summary>
    protected FNode mTimer = null;
    protected FSlicedSprite mTimerBG = null;
    protected FLabel mTimerLabel = null;
    protected FBattlegroundPlacement mTimerPlacement = null;

    /// <summary>
    /// Only sets the flag; the label is rebuilt on the next HandleUpdate, so calling this many
    /// times in one frame costs a single refresh.
    /// </summary>
    public void RefreshDeployedHeroes()
    {
        mNeedToUpdateDeployedHeroes = true;
    }

    // Players
    protected FPlayer AIPlayer { get; set; }
    /// <summary>
    /// First human player that AddPlayer creates while the level XML is parsed; reset to null at
    /// the start of each InitializePlayers run.
    /// </summary>
    public FPlayer HumanPlayer { get; set; }
    /// <summary>
    /// Copied from the world's campaign level when the page is added to the stage; most setup, save
    /// and analytics paths return early or depend on it being set.
    /// </summary>
    public FCampaignLevel LevelToStart { get; protected set; }

    /// <summary>
    /// doFirstSetup is true until HandleUpdate or RefreshPlacement has run its first pass, and
    /// HandleRemovedFromStage resets it so the next visit repeats the first-frame work.
    /// </summary>
    protected bool mWasDarkened = false;
    protected bool doFirstSetup = true;

    /// <summary>
    /// Fade timings in seconds: 0.35 in and 0.15 out, so the page leaves faster than it arrives.
    /// </summary>
    public FPageBattlegroundEditor() : base("BattlegroundEditor")
    {
        TransitionDialogInTime = 0.35f;
        TransitionDialogOutTime = 0.15f;
        TransitionFadeInTime = 0.35f;
        TransitionFadeOutTime = 0.15f;
    }

    /// <summary>
    /// Builds the layout once, then calls RefreshPlacement(false) with no selected squad, which
    /// takes its else branch and hides the confirm, cancel, sell and upgrade buttons and the
    /// selection panel.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        DarkenLowerPages = false;
        TransitionStyle = FUIPage.TransitionStyles.Fade;

        TransitionInPosition = new Vector2(0f, 0f);
        TransitionOutPosition = new Vector2(400f, 0f);

        Layout(FNode.LayoutStyles.Dialog);

        mSelectedPlacementSquad = null;
        RefreshPlacement(false);
    }

    /// <summary>
    /// Creates missing widgets and re-adds their constraints on every call; each button handler is
    /// removed before it is added so repeated layouts leave a single subscription. ResizeChildren
    /// at the end applies the constraints.
    /// </summary>
    public override void Layout(FNode.LayoutStyles style)
    {
        base.Layout(style);

        Vector2 screenSize = new Vector2(Futile.Screen.Width, Futile.Screen.Height);

        // Dialog placeholder
        if (mDialog == null)
            mDialog = new FNode("PreGameNode");
        // Sizes the dialog node to the full screen and centres it, so its child buttons can be
        // pinned to the screen edges through it.
        mDialog.AddSimpleConstraintX(screenSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Desired);
        mDialog.AddSimpleConstraintY(screenSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Desired);
        AddChild(mDialog);

        // Back Button
        if (mBackButton == null)
        {
            mBackButton = new FUIButton("BackButton");
            mBackButton.SetBackground(FHUD.DefaultButtonBGImage, false);
            mBackButton.SetForeground("UIHome.png", 0.6f);
            mBackButton.HandleRelease -= HandleBackButton;
            mBackButton.HandleRelease += HandleBackButton;
        }
        mBackButton.AddSimpleConstraintX(FHUD.DefaultButtonHeight, null, FNode.Sides.Left, FNode.Sides.Left, 20, FNode.ScaleControls.Desired);
        mBackButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, null, FNode.Sides.Top, FNode.Sides.Top, -10, FNode.ScaleControls.Desired);
        mDialog.AddChild(mBackButton);

        // Confirm Button
        if (mConfirmButton == null)
        {
            mConfirmButton = new FUIButton("ConfirmButton");
            mConfirmButton.SetBackground(FHUD.DefaultButtonBGImage, false);
            mConfirmButton.SetForeground("Checkmark.png", 0.6f);
            mConfirmButton.HandleRelease -= HandleConfirmButton;
            mConfirmButton.HandleRelease += HandleConfirmButton;
        }
        // Confirm, cancel, sell and upgrade share the same top-right anchor here;
        // RefreshPlacementButtonPositions later overrides their positions to sit under the
        // selected squad.
        mConfirmButton.AddSimpleConstraintX(FHUD.DefaultButtonHeight, null, FNode.Sides.Right, FNode.Sides.Right, -200, FNode.ScaleControls.Desired);
        mConfirmButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, null, FNode.Sides.Top, FNode.Sides.Top, -10, FNode.ScaleControls.Desired);
        mDialog.AddChild(mConfirmButton);

        // Cancel Button
        if (mCancelButton == null)
        {
            mCancelButton = new FUIButton("CancelButton");
            mCancelButton.SetBackground(FHUD.DefaultButtonBGImage, false);
            mCancelButton.SetForeground("Crossmark.png", 0.6f);
            mCancelButton.HandleRelease -= HandleCancelButton;
            mCancelButton.HandleRelease += HandleCancelButton;
        }
        mCancelButton.AddSimpleConstraintX(FHUD.DefaultButtonHeight, null, FNode.Sides.Right, FNode.Sides.Right, -200, FNode.ScaleControls.Desired);
        mCancelButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, null, FNode.Sides.Top, FNode.Sides.Top, -10, FNode.ScaleControls.Desired);
        mDialog.AddChild(mCancelButton);

        // Sell Button
        if (mSellButton == null)
        {
            mSellButton = new FUIButton("SellButton");
            mSellButton.SetBackground(FHUD.DefaultButtonBGImage, false);
            mSellButton.SetForeground("IconSellMini.png", 0.6f);
            mSellButton.HandleRelease -= HandleSellButton;
            mSellButton.HandleRelease += HandleSellButton;
        }
        mSellButton.AddSimpleConstraintX(FHUD.DefaultButtonHeight, null, FNode.Sides.Right, FNode.Sides.Right, -200, FNode.ScaleControls.Desired);
        mSellButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, null, FNode.Sides.Top, FNode.Sides.Top, -10, FNode.ScaleControls.Desired);
        mDialog.AddChild(mSellButton);

        // Upgrade Button
        if (mUpgradeButton == null)
        {
            mUpgradeButton = new FUIButton("UpgradeButton");
            mUpgradeButton.SetBackground(FHUD.DefaultButtonBGImage, false);
            mUpgradeButton.SetForeground("UIUpgrade.png", 0.6f);
            mUpgradeButton.HandleRelease += HandleUpgradeButton;
        }
        mUpgradeButton.AddSimpleConstraintX(FHUD.DefaultButtonHeight, null, FNode.Sides.Right, FNode.Sides.Right, -200, FNode.ScaleControls.Desired);
        mUpgradeButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, null, FNode.Sides.Top, FNode.Sides.Top, -10, FNode.ScaleControls.Desired);
        mDialog.AddChild(mUpgradeButton);

        // Selection Panel
        if (mBGEditSelectionPanel == null)
        {
            mBGEditSelectionPanel = new FUIBGEditSelectionPanel();
            mBGEditSelectionPanel.Initialize();
        }
        else
        {
            mBGEditSelectionPanel.Layout();
        }
        // The panel is pinned to the bottom-left of the page itself rather than to mDialog.
        mBGEditSelectionPanel.AddConstraint(FNode.Sides.Bottom, null, FNode.Sides.Bottom, 0f, FNode.ScaleControls.Desired);
        mBGEditSelectionPanel.AddConstraint(FNode.Sides.Left, null, FNode.Sides.Left, 0f, FNode.ScaleControls.Desired);
        AddChild(mBGEditSelectionPanel);
        // Hides the panel only when there is no selection; with a selection it keeps whatever
        // RefreshPlacement last showed.
        if (mSelectedPlacementSquad == null)
        {
            mBGEditSelectionPanel.Visible = false;
            mBGEditSelectionPanel.SetHero(null);
            mBGEditSelectionPanel.BackgroundCollider.Enabled = false;
        }

        // Store Button
        if (mStoreButton == null)
        {
            mStoreButton = new FUIButton("BattlegroundStoreButton");
            mStoreButton.SetBackground(FHUD.DefaultButtonBGImage, false);
            mStoreButton.SetForeground("UIShop.png", 0.6f);
            mStoreButton.HandleRelease -= HandleStoreButton;
            mStoreButton.HandleRelease += HandleStoreButton;
        }
        mStoreButton.AddSimpleConstraintX(FHUD.DefaultButtonHeight, mBackButton, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.Desired);
        mStoreButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 10, FNode.ScaleControls.Desired);
        mDialog.AddChild(mStoreButton);
        // The store button stays in line with the back button horizontally; vertically it sits 10
        // units above the screen bottom when nothing is selected, or is stacked on the selection
        // panel when a squad is selected so the panel does not cover it.
        if (mSelectedPlacementSquad != null)
        {
            mStoreButton.RemoveConstraints();
            mStoreButton.AddSimpleConstraintX(FHUD.DefaultButtonHeight, mBackButton, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.Desired);
            mStoreButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, mBGEditSelectionPanel, FNode.Sides.Top, FNode.Sides.Bottom, 10, FNode.ScaleControls.Desired);
        }
        else
        {
            mStoreButton.RemoveConstraints();
            mStoreButton.AddSimpleConstraintX(FHUD.DefaultButtonHeight, mBackButton, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.Desired);
            mStoreButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 10, FNode.ScaleControls.Desired);
        }

        // Gold
        FResourceType res_type = FApp.ResourceManager.GetType(FApp.ResourceManager.ResourceIDs.Gold);
        if (mGold == null)
        {
            mGold = new FResourceBar();
            mGold.Initialize(res_type);
        }
        mGold.Layout();
        // The gold bar's centre is placed 20 units inside the right screen edge and 30 below the
        // top; the gems widgets below are chained off mGold, so moving the gold bar moves them
        // too.
        mGold.AddSimpleConstraintX(FResourceBar.cBarSize.x, null, FNode.Sides.CenterX, FNode.Sides.Right, -20, FNode.ScaleControls.Desired);
        mGold.AddSimpleConstraintY(FResourceBar.cBarSize.y, null, FNode.Sides.Top, FNode.Sides.Top, -30, FNode.ScaleControls.Desired);
        AddChild(mGold);

        // Gems
        if (mGemsBG == null)
        {
            mGemsBG = new FUIButton("GemsBG");
            mGemsBG.SetBackground("BGTrans.png", false);
            mGemsBG.HandleRelease -= HandleGemsButton;
            mGemsBG.HandleRelease += HandleGemsButton;
        }
        // The gems background has the same size as the gold bar and is placed 40 units to the left
        // of it, top-aligned with it; the icon, plus button and number are positioned relative to
        // this background.
        mGemsBG.AddSimpleConstraintX(FResourceBar.cBarSize.x, mGold, FNode.Sides.Right, FNode.Sides.Left, 40, FNode.ScaleControls.Desired);
        mGemsBG.AddSimpleConstraintY(FResourceBar.cBarSize.y, mGold, FNode.Sides.Top, FNode.Sides.Top, 0, FNode.ScaleControls.Desired);
        AddChild(mGemsBG);

        if (mGemsIcon == null)
        {
            mGemsIcon = new FUIButton("GemsImage");
            // Uses the resource manager's icon for gems and falls back to a fixed sprite name when
            // that lookup returns an invalid string.
            string icon_name = FApp.ResourceManager.GetResourceIcon("Gems", false);
            if (!FUtil.Valid(icon_name))
                icon_name = "IconCurrencyGems.png";
            mGemsIcon.SetBackground(icon_name, false);
            mGemsIcon.HandleRelease -= HandleGemsButton;
            mGemsIcon.HandleRelease += HandleGemsButton;
        }
        mGemsIcon.AddSimpleConstraintX(FResourceBar.cIconSize, mGemsBG, FNode.Sides.Left, FNode.Sides.CenterX, 0, FNode.ScaleControls.Desired);
        mGemsIcon.AddSimpleConstraintY(FResourceBar.cIconSize, mGemsBG, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Desired);
        AddChild(mGemsIcon);

        if (mMoreGemsButton == null)
        {
            mMoreGemsButton = new FUIButton("MoreGemsButton");
            // Scales the plus button's touch area by 1.7 in each direction so the 24-unit icon is
            // easier to hit.
            mMoreGemsButton.SetColliderSizeScale(1.7f, 1.7f);
            mMoreGemsButton.SetBackground("AddMoreIcon.png", false);
            mMoreGemsButton.HandleRelease -= HandleMoreGemsButton;
            mMoreGemsButton.HandleRelease += HandleMoreGemsButton;
        }
        mMoreGemsButton.AddSimpleConstraintX(24, mGemsBG, FNode.Sides.Right, FNode.Sides.Right, -4, FNode.ScaleControls.Desired);
        mMoreGemsButton.AddSimpleConstraintY(24, mGemsBG, FNode.Sides.CenterY, FNode.Sides.CenterY, -2, FNode.ScaleControls.Desired);
        AddChild(mMoreGemsButton);

        if (mGemsText == null)
        {
            mGemsText = new FUIPinballText(FHUD.DefaultStrokeTitleFontStyle, "0", 24);
            // Formats with group separators and no decimals, e.g. 12345 shows as 12,345.
            mGemsText.FormatString = "{0:n0}";
            mGemsText.Justify(FNode.Sides.CenterX, FNode.Sides.CenterY);
        }
        mGemsText.AddSimpleConstraintX(FResourceBar.cBarSize.x * 0.7f, mGemsBG, FNode.Sides.CenterX, FNode.Sides.CenterX, -5, FNode.ScaleControls.Desired);
        mGemsText.AddSimpleConstraintY(FResourceBar.cBarSize.y, mGemsBG, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Desired);
        AddChild(mGemsText);

        // Deployed Heroes
        if (mDeployedHeroes == null)
        {
            mDeployedHeroes = new FLabel("DeployedHeroes", FHUD.DefaultStrokeTitleFontStyle, "Heroes Placed: 0/0", 16);
        }
        if (mDeployedHeroesBG == null)
        {
            mDeployedHeroesBG = new FSlicedSprite("BGTrans.png");
            // The background is sized to the label's current text, measured from the initial
            // "Heroes Placed: 0/0" string; a later, longer count text is not re-measured until
            // Layout runs again.
            mDeployedHeroesBG.SetSize(mDeployedHeroes.TextWidth, mDeployedHeroes.TextHeight);
        }
        else
        {
            mDeployedHeroesBG.SetSprite("BGTrans.png");
            mDeployedHeroesBG.SetSize(mDeployedHeroes.TextWidth, mDeployedHeroes.TextHeight);
        }
        // Pinned 30 units in from the top-right, 10 units wider than the label text; the label is
        // then added as a child so it moves with the background.
        mDeployedHeroesBG.AddSimpleConstraintX(mDeployedHeroes.TextWidth + 10, null, FNode.Sides.Right, FNode.Sides.Right, -30, FNode.ScaleControls.Desired);
        mDeployedHeroesBG.AddSimpleConstraintY(mDeployedHeroes.TextHeight, null, FNode.Sides.Top, FNode.Sides.Top, -30, FNode.ScaleControls.Desired);
        AddChild(mDeployedHeroesBG);
        mDeployedHeroesBG.AddChild(mDeployedHeroes);

        ResizeChildren();
    }

    /// <summary>
    /// LevelToStart must be set before SetupOpponentCards and UpdateDialogData, as both return
    /// early when it is null.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        if (FApp.World != null)
        {
            LevelToStart = FApp.World.CampaignLevel;
        }

        // Rebuilds the human and AI players and their game params from the level map XML each time
        // the page is shown.
        SetupOpponentCards();

        ResizeChildren();

        UpdateDialogData();

        TransitionIn(mDialog);

        // Close the wait dialog
        if (FApp.HUD.WaitDialog != null)
            FApp.HUD.WaitDialog.Close();

        // setup currencies
        UpdateGold();
        // Unsubscribes before subscribing so showing the page again never leaves a second handler
        // on the gold and gem events.
        FApp.PlayerData.PlayerGoldChangedEvent -= UpdateGold;
        FApp.PlayerData.PlayerGoldChangedEvent += UpdateGold;
        UpdateGems();
        FApp.PlayerData.PlayerGemsChangedEvent -= UpdateGems;
        FApp.PlayerData.PlayerGemsChangedEvent += UpdateGems;

        if (FApp.World != null)
            FApp.World.UnselectAllSquads();

        // Turns off camera clearing while the editor is up; this page does not turn it back on.
        Futile.EnableCameraClearing(false);

    }

    /// <summary>
    /// Marks gold and the hero count as stale; gems are not re-flagged here because they are
    /// refreshed by the gem change event.
    /// </summary>
    public override void Refresh()
    {
        base.Refresh();

        mNeedToUpdateGold = true;
        mNeedToUpdateDeployedHeroes = true;
    }

    /// <summary>
    /// Sends every placement in the world to the server under the level's key, with gemCost passed
    /// along (0 for gold-only saves), and saves player data locally once the server call completes.
    /// </summary>
    public void SaveBattleground(int gemCost = 0)
    {
        if (FApp.World == null)
            return;

        if (LevelToStart == null)
            return;

        // Drops any placement that was never confirmed, so only confirmed placements are in the
        // list sent below.
        CancelPlacement();

        List<FBattlegroundPlacement> placements = FApp.World.BattlegroundPlacements;
        FServer.Player.SaveBattlegroundPlacements(LevelToStart.AlternateKey, placements, gemCost, () =>
        {
            FApp.PlayerData.Save(false);
        });
    }

    /// <summary>
    /// Saves before calling the base handler, so placements are stored while the world still
    /// exists, then turns metamap updates back on and removes the gold and gem subscriptions added
    /// on entry.
    /// </summary>
    public override void HandleRemovedFromStage()
    {
        SaveBattleground();

        base.HandleRemovedFromStage();

        FApp.HUD.PageMetaMap.AllowUpdates = true;

        UnDarken(false);

        // disable currencies
        FApp.PlayerData.PlayerGoldChangedEvent -= UpdateGold;
        FApp.PlayerData.PlayerGemsChangedEvent -= UpdateGems;

        // Resets first-frame setup so the loading page is dismissed again the next time the editor
        // opens.
        doFirstSetup = true;
    }

    /// <summary>
    /// Records the placement first, so passing null turns the timer off logically without building
    /// any nodes. The nodes are created once and reused; MoveToBottom puts the timer beneath the
    /// page's other children so buttons draw on top of it.
    /// </summary>
    protected void EnableTimer(FBattlegroundPlacement placement)
    {
        mTimerPlacement = placement;
        if (placement == null)
        {
            return;
        }

        if (mTimer == null)
            mTimer = new FNode("DefenseTimer");
        mTimer.AddSimpleConstraintX(90, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Desired);
        mTimer.AddSimpleConstraintY(35, null, FNode.Sides.Top, FNode.Sides.Bottom, 0, FNode.ScaleControls.Desired);
        AddChild(mTimer);
        mTimer.MoveToBottom();
        if (mTimerBG == null)
        {
            mTimerBG = new FSlicedSprite("WhiteBlock.png");
            mTimerBG.Color = Color.black;
            mTimerBG.Alpha = 0.5f;
        }
        mTimerBG.AddSimpleConstraintX(90, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Desired);
        mTimerBG.AddSimpleConstraintY(35, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Desired);
        mTimer.AddChild(mTimerBG);

        if (mTimerLabel == null)
            mTimerLabel = new FLabel(FHUD.DefaultFontStyle, "Time", 20);
        mTimerLabel.AddSimpleConstraintX(80, mTimerBG, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Desired);
        mTimerLabel.AddSimpleConstraintY(28, mTimerBG, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Desired);
        mTimer.AddChild(mTimerLabel);

        ResizeChildren();
    }

    /// <summary>
    /// Runs each frame from HandleUpdate. While the world reports an upgrading placement it lazily
    /// creates the timer and refreshes its position and text; once nothing is upgrading it tears
    /// the timer down.
    /// </summary>
    protected void UpdateTimer()
    {
        if (FApp.World.IsBattlegroundPlacementUpgrading() == true)
        {
            if (mTimerPlacement == null)
            {
                // Fetches the upgrading placement only when no timer is active, so the same
                // placement keeps its timer across frames.
                EnableTimer(FApp.World.GetUpgradingBattlegroundPlacement());
            }
            if (mTimer != null && mTimerPlacement != null && mTimerPlacement.Squad != null)
            {
                // Lifts the squad's position to the terrain height plus 7 world units so the timer
                // shows above the squad, then projects it to screen coordinates.
                Vector3 addPos = mTimerPlacement.Squad.Position;
                addPos.y = FApp.World.GetTerrainHeight(addPos) + 7;
                Vector3 screenPos = FApp.World.GetScreenPosition(addPos);
                mTimer.Position = new Vector2(screenPos.x, screenPos.y);
                // Remaining time is the build time for the current XP minus the time since the
                // last upgrade, e.g. a 3600 s build started 600 s ago shows 3000 s as
                // days/hours/minutes/seconds.
                TimeSpan time_span = FApp.UtcNow - mTimerPlacement.LastUpgradeTime;
                int buildSeconds;
                mTimerPlacement.Defense.GetBuildTime(mTimerPlacement.XP, out buildSeconds);
                float time_left = (float)buildSeconds - (float)time_span.TotalSeconds;
                mTimerLabel.Text = FUtil.TimeIntervalToDHMS(time_left, true);
            }
        }
        else
        {
            if (mTimerPlacement != null)
            {
                DisableTimer();
            }
        }
    }
    /// <summary>
    /// Clears mTimerPlacement so UpdateTimer rebuilds the timer for the next upgrade, and disposes
    /// the background and label so EnableTimer creates fresh ones.
    /// </summary>
    protected void DisableTimer()
    {
        mTimerPlacement = null;
        if (mTimerBG != null)
        {
            mTimerBG.RemoveFromContainer();
            mTimerBG.Dispose();
            mTimerBG = null;
        }
        if (mTimerLabel != null)
        {
            mTimerLabel.RemoveFromContainer();
            mTimerLabel.Dispose();
            mTimerLabel = null;
        }
    }

    /// <summary>
    /// If the gold bar has not been built yet the flag stays set and HandleUpdate calls this again
    /// on a later frame.
    /// </summary>
    protected void UpdateGold()
    {
        if (mGold != null)
        {
            mGold.UpdateResource();
            mNeedToUpdateGold = false;
        }
        else
        {
            mNeedToUpdateGold = true;
        }
    }
    /// <summary>
    /// Animates the number to the current gem total over 0.2 s; also used as the gem change event
    /// handler.
    /// </summary>
    protected void UpdateGems()
    {
        if (mGemsText != null)
        {
            mGemsText.SetNumber(FApp.PlayerData.Gems, 0.2f, false, String.Empty);
            mNeedToUpdateGems = false;
        }
        else
        {
            mNeedToUpdateGems = true;
        }
    }
    /// <summary>
    /// Shows placed/maximum heroes and turns the text red once the count reaches the limit, e.g. 3
    /// placed with a maximum of 3 (one free plus a buildable level of 2) is red, 2 of 3 is white.
    /// </summary>
    protected void UpdateDeployedHeroes()
    {
        if (mDeployedHeroes != null)
        {
            int count = GetNumDefenderHeroesThisBattleground();
            int max = GetMaxDefenderHeroesThisBattleground();
            mDeployedHeroes.Color = count < max ? Color.white : Color.red;
            mDeployedHeroes.Text = FLoc.Format("Battleground.Edit.HeroesPlaced", count, max);
            mNeedToUpdateDeployedHeroes = false;
        }
        else
        {
            mNeedToUpdateDeployedHeroes = true;
        }
    }

    /// <summary>
    /// Called when a squad is picked in the world. While an unconfirmed placement exists only that
    /// placement's squad can become the selection; picking any other squad deselects everything
    /// instead. Otherwise only squads that are battleground placements become selected, and
    /// anything else clears the selection.
    /// </summary>
    public void SelectSquad(FSquad squad, bool multiples)
    {
        if (squad == null)
            return;
        if (FApp.World == null)
            return;

        // clear out the previous placement if we're in confirm mode
        FBattlegroundPlacement placement = FApp.World.GetUnconfirmedPlacement();
        // Confirmation mode means a newly placed squad is waiting for confirm or cancel, which
        // switches the button set in RefreshPlacement.
        bool confirmationMode = (placement != null);
        if (confirmationMode)
        {
            if (squad != placement.Squad)
            {
                FApp.World.UnselectAllSquads(false);
            }
            else
            {
                mSelectedPlacementSquad = squad;
            }
        }
        else
        {
            // Outside confirmation mode any existing placement can be selected, which leads to the
            // sell and upgrade buttons rather than confirm and cancel.
            if (FApp.World.IsBattleGroundPlacement(squad) == true)
            {
                mSelectedPlacementSquad = squad;
            }
            else
            {
                mSelectedPlacementSquad = null;
            }
        }

        // Only refreshes when something is selected; a null result here leaves the previous button
        // state alone until an unselect path refreshes it.
        if (mSelectedPlacementSquad != null)
        {
            RefreshPlacement(confirmationMode);
        }
    }
    /// <summary>
    /// Clears the selection only if the given squad is the one selected. With an unconfirmed
    /// placement pending, the world reselects that placement's squad so it cannot be abandoned by
    /// deselecting; otherwise the buttons are hidden.
    /// </summary>
    public void UnselectSquad(FSquad squad)
    {
        if (FApp.World == null)
        {
            return;
        }
        // Kept so the squad that was just deselected can be checked below for an invalid position.
        FSquad oldViewSquad = mSelectedPlacementSquad;
        if (squad != null)
        {
            if (mSelectedPlacementSquad == squad)
            {
                mSelectedPlacementSquad = null;
            }
        }

        FBattlegroundPlacement placement = FApp.World.GetUnconfirmedPlacement();
        bool confirmationMode = (placement != null);
        if (confirmationMode)
        {
            FApp.World.SelectSquad(placement.Squad);
        }
        else
        {
            RefreshPlacement(false);
        }

        // If the previously selected squad was left on a tile it may not occupy, it is snapped
        // back to the centre of its stored tile (X, Z), its tint is reset to black, and a failure
        // sound plays. This undoes a move that ended in a blocked spot.
        if (mSelectedPlacementSquad != oldViewSquad && oldViewSquad != null)
        {
            FBattlegroundPlacement placement2 = FApp.World.GetBattleGroundPlacementForSquad(oldViewSquad);
            if (placement2 != null)
            {
                // Passability is tested against the avoid list, so a tile shared with another
                // confirmed placement or an overlapping safe radius counts as blocked.
                bool is_tile_passable = FApp.World.GetTileFromWorldPoint(placement2.Squad.Position).IsPassableFor(
                    placement2.Squad, placement2.Squad, null, false, FApp.World.BattlegroundAvoidSquads);
                if (is_tile_passable == false)
                {
                    Vector3 squadPos = FApp.World.GetTileCenterInWorldCoords(placement2.X, placement2.Z);
                    placement2.Squad.SetPositionAndForceUnits(squadPos);
                    placement2.Squad.AdditiveTintColor = Color.black;
                    RefreshPlacement(false);
                    FApp.SoundManager.PlaySoundSet("UIFail");
                }
            }
        }
    }
    /// <summary>
    /// Same flow as UnselectSquad but always clears the selection, whichever squad it was.
    /// </summary>
    public void UnselectAllSquads()
    {
        if (FApp.World == null)
        {
            return;
        }
        // The old selection is captured before clearing, so the passability check below still runs
        // for the squad that was just deselected.
        FSquad oldViewSquad = mSelectedPlacementSquad;
        mSelectedPlacementSquad = null;

        FBattlegroundPlacement placement = FApp.World.GetUnconfirmedPlacement();
        bool confirmationMode = (placement != null);
        if (confirmationMode)
        {
            FApp.World.SelectSquad(placement.Squad);
        }
        else
        {
            RefreshPlacement(false);
        }

        if (mSelectedPlacementSquad != oldViewSquad && oldViewSquad != null)
        {
            FBattlegroundPlacement placement2 = FApp.World.GetBattleGroundPlacementForSquad(oldViewSquad);
            if (placement2 != null)
            {
                bool is_tile_passable = FApp.World.GetTileFromWorldPoint(placement2.Squad.Position).IsPassableFor(
                    placement2.Squad, placement2.Squad, null, false, FApp.World.BattlegroundAvoidSquads);
                if (is_tile_passable == false)
                {
                    Vector3 squadPos = FApp.World.GetTileCenterInWorldCoords(placement2.X, placement2.Z);
                    placement2.Squad.SetPositionAndForceUnits(squadPos);
                    placement2.Squad.AdditiveTintColor = Color.black;
                    RefreshPlacement(false);
                    FApp.SoundManager.PlaySoundSet("UIFail");
                }
            }
        }
    }

    /// <summary>
    /// Sets the button set and overlays for the current selection. In confirmation mode only
    /// confirm and cancel show; otherwise sell and, when the defense has a next level, upgrade
    /// show. It then updates the selection panel and button positions and draws red safe-radius
    /// rings around the other avoid squads. With no selection it hides every placement button, the
    /// panel and all rings.
    /// </summary>
    protected void RefreshPlacement(bool confirmationMode)
    {
        if (mSelectedPlacementSquad != null)
        {
            // Each button has visibility, enabled state and collider set together so a hidden
            // button cannot still receive touches.
            mConfirmButton.Visible = confirmationMode;
            mConfirmButton.Enable(confirmationMode, false);
            mConfirmButton.Collider.Enabled = confirmationMode;
            mCancelButton.Visible = confirmationMode;
            mCancelButton.Enable(confirmationMode, false);
            mCancelButton.Collider.Enabled = confirmationMode;
            mSellButton.Visible = !confirmationMode;
            mSellButton.Enable(!confirmationMode, false);
            mSellButton.Collider.Enabled = !confirmationMode;

            // Upgrade is offered only outside confirmation mode and only when the defense defines
            // an item type at XP + 1, e.g. a defense at XP 2 shows upgrade only if a level 3 item
            // type exists.
            if (FApp.World != null && confirmationMode == false)
            {
                FBattlegroundPlacement p = FApp.World.GetBattleGroundPlacementForSquad(mSelectedPlacementSquad);
                if (p != null &&
                    p.Defense != null && p.Defense.Valid() == true && p.Defense.GetItemType(p.XP + 1) != null)
                {
                    mUpgradeButton.Visible = true;
                    mUpgradeButton.Enable(true, false);
                    mUpgradeButton.Collider.Enabled = true;
                }
                else
                {
                    mUpgradeButton.Visible = false;
                    mUpgradeButton.Enable(false, false);
                    mUpgradeButton.Collider.Enabled = false;
                }
                // Placements with a trigger name cannot be sold, matching the trigger-name check
                // in HandleSellButton.
                if (p != null &&
                    p.Defense != null && p.Defense.Valid() == true &&
                    FUtil.Valid(p.TriggerName) == true)
                {
                    mSellButton.Visible = false;
                    mSellButton.Enable(false, false);
                    mSellButton.Collider.Enabled = false;
                }

            }
            else
            {
                mUpgradeButton.Visible = false;
                mUpgradeButton.Enable(false, false);
                mUpgradeButton.Collider.Enabled = false;
            }

            if (mBGEditSelectionPanel != null)
            {
                mBGEditSelectionPanel.Visible = true;
                mBGEditSelectionPanel.SetHero(mSelectedPlacementSquad);
                mBGEditSelectionPanel.BackgroundCollider.Enabled = true;
                HandleResize();
            }
            RefreshPlacementButtonPositions();

            // Clears every avoid squad's ring first, then draws a red ring of that squad's own
            // safe radius on each squad other than the selected one, when the larger of its radius
            // and the selected squad's radius is positive.
            if (FApp.World != null)
            {
                int count = FApp.World.BattlegroundAvoidSquads.Count;
                for (int i = 0; i < count; ++i)
                {
                    FSquad s = FApp.World.BattlegroundAvoidSquads[i];
                    s.CleanupRadiusFX();
                    float radius = Mathf.Max(s.Type.BattlegroundSafeRadius, mSelectedPlacementSquad.Type.BattlegroundSafeRadius);
                    if (radius > 0 && mSelectedPlacementSquad != s)
                    {
                        s.InitRadiusFX(s.Type.BattlegroundSafeRadius, Color.red);
                    }
                }
            }

            // A selection refresh also counts as the first setup, so HandleUpdate will not dismiss
            // the loading page after this has run.
            doFirstSetup = false;
        }
        base.HandleUpdate();
        if (mSelectedPlacementSquad != null)
        {
            bool is_tile_passable = FApp.World.GetTileFromWorldPoint(mSelectedPlacementSquad.Position).IsPassableFor(
                mSelectedPlacementSquad, mSelectedPlacementSquad, null, false, FApp.World.BattlegroundAvoidSquads);
            // Tints the squad red while it sits on a blocked tile; the unselect and confirm paths
            // reset the tint to black after snapping it back.
            if (is_tile_passable == false)
            {
                mSelectedPlacementSquad.AdditiveTintColor = Color.red;
            }
        }
        else
        {
            mConfirmButton.Visible = false;
            mConfirmButton.Enable(false, false);
            mConfirmButton.Collider.Enabled = false;
            mCancelButton.Visible = false;
            mCancelButton.Enable(false, false);
            mCancelButton.Collider.Enabled = false;
            mSellButton.Visible = false;
            mSellButton.Enable(false, false);
            mSellButton.Collider.Enabled = false;
            mUpgradeButton.Visible = false;
            mUpgradeButton.Enable(false, false);
            mUpgradeButton.Collider.Enabled = false;

            if (mBGEditSelectionPanel != null)
            {
                mBGEditSelectionPanel.Visible = false;
                mBGEditSelectionPanel.SetHero(null);
                mBGEditSelectionPanel.BackgroundCollider.Enabled = false;
                HandleResize();
            }
            if (FApp.World != null)
            {
                int count = FApp.World.BattlegroundAvoidSquads.Count;
                for (int i = 0; i < count; ++i)
                {
                    FApp.World.BattlegroundAvoidSquads[i].CleanupRadiusFX();
                }
            }
        }
    }

    /// <summary>
    /// Anchors the buttons under the selected squad on screen: the point is taken one obstruction
    /// radius back along world Z from the squad, projected, and dropped by half a button height.
    /// Confirm and cancel sit 60 units left and right of it; sell and upgrade split left and right
    /// when both show, or the single visible one is centred.
    /// </summary>
    protected void RefreshPlacementButtonPositions()
    {
        if (mSelectedPlacementSquad != null && FApp.World != null)
        {
            Vector3 pos = FApp.World.GetScreenPosition(mSelectedPlacementSquad.Position - new Vector3(0, 0, mSelectedPlacementSquad.GetObstructionRadius()));
            pos.y -= mSellButton.Height * 0.5f;
            mConfirmButton.Position = (Vector2)(pos + new Vector3(-60, 0, 0));
            mCancelButton.Position = (Vector2)(pos + new Vector3(60, 0, 0));

            if (mUpgradeButton.Visible == true)
            {
                if (mSellButton.Visible == true)
                {
                    mSellButton.Position = (Vector2)(pos + new Vector3(-60, 0, 0));
                    mUpgradeButton.Position = (Vector2)(pos + new Vector3(60, 0, 0));
                }
                else
                {
                    mUpgradeButton.Position = (Vector2)(pos);
                }
            }
            else
            {
                if (mSellButton.Visible == true)
                {
                    mSellButton.Position = (Vector2)(pos);
                }
            }
        }
    }

    /// <summary>
    /// Runs every frame: dismisses the loading page once the world is initialized, keeps the
    /// blocked-tile tint and button positions current, applies pending gold and hero label updates,
    /// checks every placement for a squad type swap, and updates the upgrade timer.
    /// </summary>
    protected override void HandleUpdate()
    {
        if (FApp.World != null)
        {
            // Waits for the world to finish initializing before dismissing the loading page, and
            // only on the first pass after each entry.
            if (FApp.World.mIsInitialized == true && doFirstSetup == true)
            {
                if (FApp.HUD.PageLoading.On == true)
                {
                    // The handler only unsubscribes itself, so this is removed before being added
                    // to avoid a duplicate subscription.
                    FApp.HUD.PageLoading.HandleTransitionOutComplete -= HandlePageLoadingTransitionOutComplete;
                    FApp.HUD.PageLoading.HandleTransitionOutComplete += HandlePageLoadingTransitionOutComplete;
                    FApp.HUD.PageLoading.TransitionOut();
                }
                doFirstSetup = false;
            }
        }

        base.HandleUpdate();

        if (mSelectedPlacementSquad != null)
        {
            bool is_tile_passable = FApp.World.GetTileFromWorldPoint(mSelectedPlacementSquad.Position).IsPassableFor(
                mSelectedPlacementSquad, mSelectedPlacementSquad, null, false, FApp.World.BattlegroundAvoidSquads);
            if (is_tile_passable == false)
            {
                mSelectedPlacementSquad.AdditiveTintColor = Color.red;
            }
        }
        RefreshPlacementButtonPositions();

        if (mNeedToUpdateGold)
            UpdateGold();
        if (mNeedToUpdateDeployedHeroes)
            UpdateDeployedHeroes();

        // UpdatePlacement runs for every placement each frame, so a placement whose construction
        // finishes switches from its cage squad to its finished squad without any extra call.
        if (FApp.World != null && FApp.World.BattlegroundPlacements != null)
        {
            List<FBattlegroundPlacement> placements = FApp.World.BattlegroundPlacements;
            for (int ii = 0; ii < placements.Count; ++ii)
            {
                UpdatePlacement(placements[ii]);
            }

        }
        UpdateTimer();
    }

    /// <summary>
    /// One-shot handler that removes itself once the loading page has finished transitioning out.
    /// </summary>
    public void HandlePageLoadingTransitionOutComplete()
    {
        FApp.HUD.PageLoading.HandleTransitionOutComplete -= HandlePageLoadingTransitionOutComplete;
    }

    /// <summary>
    /// Once this page has fully faded in, the pages beneath it are removed.
    /// </summary>
    protected override void OnCompleteTransitionIn(AbstractGoTween tween)
    {
        base.OnCompleteTransitionIn(tween);

        // close any pages under this one
        FApp.HUD.RemovePagesUnder(this);
    }

    #region Player Logic

    /// <summary>
    /// Returns early, leaving the players and game params untouched, when there is no level or no
    /// map file name for the world's map subtype. New game params are created and initialized from
    /// the level before the XML is loaded, so InitializePlayers fills them in.
    /// </summary>
    protected void SetupOpponentCards()
    {
        if (LevelToStart == null)
            return;

        FWorld.MapSubtype mapType = FWorld.MapSubtype.None;
        if (FApp.World != null)
        {
            mapType = FApp.World.MapType;
        }
        if (FUtil.Valid(LevelToStart.GetFilename(mapType)) == false)
            return;

        FApp.GameParams = new FGameParams();
        FApp.GameParams.Init(LevelToStart);

        string path = "Maps/" + LevelToStart.GetFilename(mapType);

        // The map path is "Maps/" plus the level file name for the current map subtype.
        XmlElement root = FUtil.LoadXmlAsset(path);
        if (root == null)
            return;

        FWorld.CheckGameParams(FApp.GameParams);

        InitializePlayers(root);
    }

    /// <summary>
    /// Walks the map XML's top-level elements. A "Name" element sets the AI difficulty from the win
    /// data for the player's win count on this level. Each "Player" element that is not a world
    /// player and is marked Human or AI creates a player, applies opponent civ and resource
    /// handicap, parses its XML, then equips cards and building researches from server opponent
    /// data, map data or generated values.
    /// </summary>
    protected void InitializePlayers(XmlElement root)
    {
        // Cleared first so AddPlayer assigns the first human and first AI found in this parse.
        AIPlayer = null;
        HumanPlayer = null;

        // Stays 0 unless a "Name" element with a valid name is found and level info and win data
        // exist for the player's current win count.
        float aiDifficulty = 0;

        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
                continue;

            XmlElement e = node as XmlElement;

            if (e.Name == "Name")
            {
                string name = e.GetAttribute("Name");
                if (FUtil.Valid(name))
                {
                    FLevelInfo levelInfo = FApp.PlayerData.GetLevelInfo(LevelToStart.AlternateKey, false);
                    if (levelInfo != null)
                    {
                        FWinLevelData data = LevelToStart.GetWinLevelData(levelInfo.Wins);
                        if (data != null)
                            aiDifficulty = data.AIDifficulty;
                    }
                }
            }
            else if (e.Name == "Player")
            {
                string name = e.GetAttrib("Name", string.Empty);
                if (FUtil.Valid(name) == false)
                    continue;

                FPlayer.Types type = FPlayer.Types.None;

                // Skip all world players -- these are created elsewhere
                if (e.HasAttribute("World") == true)
                {
                    continue;
                }

                // Human is checked before AI, so an element with both attributes becomes a human
                // player.
                if (e.HasAttribute("Human"))
                    type = FPlayer.Types.Human;
                else if (e.HasAttribute("AI"))
                    type = FPlayer.Types.AI;

                // No player type, Player is not valid
                if (type == FPlayer.Types.None)
                    continue;

                // AddPlayer returns null only for player types it does not build.
                FPlayer player = AddPlayer(name, type);
                if (player == null)
                    continue;

                // Players with no matching params in the game params are skipped after creation,
                // before any XML parsing or card setup.
                FPlayerParams playerParams = null;
                if (FApp.GameParams != null)
                {
                    playerParams = FApp.GameParams.GetPlayerParams(type);
                }

                if (playerParams == null)
                {
                    continue;
                }

                // use the civilization of the selected opponent
                if (type == FPlayer.Types.AI && LevelToStart != null && LevelToStart.ValidForFVPBattle)
                {
                    // For levels marked valid for this battle type, the AI takes the selected
                    // server opponent's civ when the civ manager knows it.
                    FCandidateOpponent selectedOpponent = FServer.Game.SelectedOpponent;
                    if (selectedOpponent != null)
                    {
                        FCiv opponentCiv = FApp.CivManager.GetCiv(selectedOpponent.Civ);
                        if (opponentCiv != null)
                        {
                            player.Civ = opponentCiv;
                            playerParams.CivName = selectedOpponent.Civ;
                        }
                    }
                }

                // initialize the resource handicap
                if (LevelToStart != null)
                {
                    // The same handicap value is written to the params and the player so both stay
                    // in step.
                    float handicap = LevelToStart.GetResourceHandicap(type);
                    playerParams.ResourceHandicap = handicap;
                    player.ResourceHandicap = handicap;
                }

                // parse the player initialization data with the player params
                player.ParseXML(e, playerParams);
                // Set after ParseXML, so this difficulty replaces any value the XML might have
                // set.
                player.AIDifficulty = aiDifficulty;

                // AI players without their own AI are given cards, strategy and buildings here
                // from the opponent data.
                if (player.IsAI == true && player.HasAI == false)
                {
                    // Get the opponent data from the server
                    FCandidateOpponent opponent = FServer.Game.SelectedOpponent;
                    // Read the building info from the map data
                    List<FBuildingInfo> localBuildingInfo = null;

                    // Buildings listed in the map take precedence below. Each Item adds Count
                    // entries with the XML Level converted to zero-based, e.g. Count 2, Level 3
                    // adds two entries at level 2. Items with an empty name, a count under 1 or a
                    // level under 1 are skipped.
                    XmlElement buildings = e.GetChild("Buildings");
                    if (buildings != null)
                    {
                        localBuildingInfo = new List<FBuildingInfo>();

                        foreach (XmlNode buildingNode in buildings.ChildNodes)
                        {
                            if (buildingNode.NodeType != XmlNodeType.Element)
                                continue;

                            XmlElement buildingElement = buildingNode as XmlElement;

                            if (buildingElement.Name == "Item")
                            {
                                string name2 = buildingElement.GetAttrib("Name", string.Empty);
                                int count = buildingElement.GetAttrib("Count", 1);
                                int level = buildingElement.GetAttrib("Level", 1) - 1;

                                if (FUtil.Valid(name2) && count >= 1 && level >= 0)
                                {
                                    for (int i = 0; i < count; ++i)
                                    {
                                        localBuildingInfo.Add(new FBuildingInfo(name2, level));
                                    }
                                }
                            }
                        }
                    }

                    // In faux victory-point levels the AI mirrors the opponent's real deck;
                    // otherwise it falls back to a randomly chosen strategy.
                    if (LevelToStart != null && LevelToStart.TerritoryData.FauxVP && opponent != null)
                    {
                        // Orders the deck entries by their card value, descending, and keeps at
                        // most the first five.
                        Dictionary<string, Valleza.Server.Data.FPlayerCard> victoryCards = opponent.Deck.OrderByDescending(deckItem => deckItem.Value).Take(5).ToDictionary(x => x.Key, x => x.Value);

                        string debug_dump_cards = "===========    opponent Civ = '" + opponent.Civ + "'  Cards =\n";
                        List<string> cardNamesAsStrings = new List<string>();

                        Dictionary<int, FCard> useCards = new Dictionary<int, FCard>();

                        // Slot indices advance only for cards the card manager knows, so equipped
                        // slots stay contiguous, e.g. if the second of five cards is unknown the
                        // other four fill slots 0 to 3.
                        int useCardsIndex = 0;
                        Dictionary<string, int> otherCardNamesAndLevels = new Dictionary<string, int>();
                        foreach (KeyValuePair<string, Valleza.Server.Data.FPlayerCard> kp in victoryCards)
                        {
                            debug_dump_cards = debug_dump_cards + "   Card = " + kp.Key + "  xp = " + kp.Value + "\n";


                            FCard card = FApp.CardManager.GetCard(kp.Key);
                            if (card != null)
                            {
                                cardNamesAsStrings.Add(kp.Key);
                                otherCardNamesAndLevels[kp.Key] = kp.Value.XP;
                                useCards[useCardsIndex] = card;
                                player.EquipCard(card, useCardsIndex, kp.Value.XP);
                                useCardsIndex = useCardsIndex + 1;
                            }
                        }
                        // Add ambassador card name if there is one
                        if (FUtil.Valid(opponent.AmbassadorCard))
                        {
                            debug_dump_cards = debug_dump_cards + "  Ambassador = '" + opponent.AmbassadorCard + "'  xp = " + opponent.AmbassadorXP + "\n";

                            // The ambassador card is only added to the name list for strategy
                            // lookup; it is not equipped into a slot.
                            playerParams.EquippedAmbassador = opponent.AmbassadorCard;
                            playerParams.AmbassadorCardXP = opponent.AmbassadorXP;
                            cardNamesAsStrings.Add(opponent.AmbassadorCard);
                        }

                        // Look up our victory cars to see if a statey exists for it
                        string useStrategy = player.FindAIStrategyForSpecificCards(opponent.Civ, cardNamesAsStrings);

                        // Params get the opponent's civ, cards and AI data only when a strategy
                        // matches this card set; otherwise they keep what ParseXML produced.
                        if (FUtil.Valid(useStrategy))
                        {
                            playerParams.CivName = opponent.Civ;
                            playerParams.SetEquippedCards(useCards);
                            playerParams.SetAIData(useStrategy, otherCardNamesAndLevels);
                        }

                        // Building source order: map-defined buildings, then the opponent's server
                        // levels, then generated buildings from 5 rolls over 5 total levels.
                        if (localBuildingInfo != null)
                        {
                            player.GiveBuildingResearches(localBuildingInfo);
                        }
                        else if (opponent.Levels != null)
                        {
                            player.GiveBuildingResearches(GetOpponentBuildingInfo(opponent));
                        }
                        else
                        {
                            player.GiveBuildingResearches(GetFakeBuildingInfo(5, 5, true));
                        }
                        playerParams.SetPlayerBuildings(player.GetMetamapBuildings());
                    }
                    else
                    {                        
                        // Initialize the AI for Territories - mimic AI for Normal Metamap battles
                        FRandom random = null;
                        // With an opponent, the random generator is seeded from its candidate id;
                        // otherwise null is passed and the strategy and card choices use no shared
                        // seed.
                        if (opponent != null)
                        {
                            System.Guid candidateId = new System.Guid(opponent.CandidateId);
                            random = new FRandom(candidateId);
                        }
                        player.InitializeAIWithRandomStrategy(random);

                        // Only the first AI player created in this parse, which AddPlayer stored
                        // as AIPlayer, gets cards and buildings in this branch.
                        if (AIPlayer != null && AIPlayer.Name == player.Name)
                        {
                            AIPlayer.ChooseCards(LevelToStart, false, random);

                            if (localBuildingInfo != null)
                            {
                                AIPlayer.GiveBuildingResearches(localBuildingInfo);
                            }
                            else if (opponent != null && opponent.Levels != null)
                            {
                                player.GiveBuildingResearches(GetOpponentBuildingInfo(opponent));
                            }
                            else
                            {
                                bool aiData_usingHeroCard;
                                // Generated building counts start from the sum of equipped card
                                // levels. When no hero card is equipped and the player has local
                                // building info, they are replaced by the number of buildings and
                                // the sum of their levels, e.g. buildings at levels 2, 4 and 1
                                // give 3 buildings and 7 levels.
                                int countGiveBuilding = AIPlayer.GetSumEquippedCardLevels(out aiData_usingHeroCard);
                                int ii = countGiveBuilding;

                                if (!aiData_usingHeroCard)
                                {
                                    List<FBuildingInfo> buildingInfoList = FApp.PlayerData.GetLocalBuildingInfo();
                                    if (buildingInfoList != null && buildingInfoList.Count > 0)
                                    {
                                        countGiveBuilding = 0;
                                        ii = 0;
                                        for (int indexR = 0; indexR < buildingInfoList.Count; ++indexR)
                                        {
                                            ++countGiveBuilding;
                                            ii += buildingInfoList[indexR].BuildableLevel;
                                        }
                                    }
                                }
                                AIPlayer.GiveBuildingResearches(GetFakeBuildingInfo(countGiveBuilding, ii, aiData_usingHeroCard));
                            }
                            // Stores the chosen cards, strategy, card levels and buildings in the
                            // params after the player's own state is set.
                            playerParams.SetEquippedCards(player.EquippedCards);
                            playerParams.SetAIData(player.GetStrategy(), player.GetCardLevels());
                            playerParams.SetPlayerBuildings(AIPlayer.GetMetamapBuildings());
                        }
                    }
                    FApp.PlayerData.ApplyCardUpgradeEffects(player);
                }
                else if (player.IsHuman && HumanPlayer != null)
                {
                    // The human player's cards and researches come from local player data, and
                    // card upgrade effects are applied before the params copy the equipped cards.
                    HumanPlayer.ChooseCards(LevelToStart, false);
                    HumanPlayer.GiveBuildingResearches(FApp.PlayerData.GetLocalBuildingInfo());
                    FApp.PlayerData.ApplyCardUpgradeEffects(HumanPlayer);
                    playerParams.SetEquippedCards(HumanPlayer.EquippedCards);
                    playerParams.SetPlayerBuildings(HumanPlayer.GetMetamapBuildings());
                }
            }
        }

        // Make sure the player's civilization is valid 
        if (HumanPlayer != null)
        {
            // If the human's civ is missing or not playable, switches to the first playable civ in
            // the manager's list other than the current one. SetHumanCiv also re-chooses cards and
            // refreshes the dialog; if no playable civ is found the civ is left unchanged.
            if (HumanPlayer.Civ == null || FApp.PlayerData.CanPlayCiv(HumanPlayer.Civ.Name) == false)
            {
                for (int ii = 0; ii < FApp.CivManager.Civs.Count; ++ii)
                {
                    if (FApp.CivManager.Civs[ii] == HumanPlayer.Civ)
                        continue;

                    if (FApp.PlayerData.CanPlayCiv(FApp.CivManager.Civs[ii].Name) == true)
                    {
                        SetHumanCiv(FApp.CivManager.Civs[ii]);
                        break;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Builds one building entry per opponent level record, using its aggregate type and buildable
    /// level; no levels gives an empty list.
    /// </summary>
    protected List<FBuildingInfo> GetOpponentBuildingInfo(FCandidateOpponent opponent)
    {
        List<FBuildingInfo> buildings = new List<FBuildingInfo>();
        if (opponent.Levels != null)
        {
            foreach (KeyValuePair<string, FCandidateOpponentLevel> lvl in opponent.Levels)
            {
                FCandidateOpponentLevel level = lvl.Value;
                buildings.Add(new FBuildingInfo(level.AggregateBuildableType, level.BuildableLevel));
            }
        }

        return buildings;
    }

    /// <summary>
    /// Generates random buildings from the "AggregateBuildableTypes" loot table, returning an empty
    /// list when the table is missing. The count is reduced by 2 with a floor of 1, and each roll
    /// draws a level bounded by the per-building cap and the levels still left to spend.
    /// </summary>
    protected List<FBuildingInfo> GetFakeBuildingInfo(int buildingsToRoll, int totalBuildingLevels, bool isFvP)
    {
        List<FBuildingInfo> buildings = new List<FBuildingInfo>();
        FLootTable lootTable = FApp.LootTableManager.GetLootTable("AggregateBuildableTypes");
        if (lootTable != null)
        {
            FRandom rand = new FRandom();
            // Negative counts become 0, and the level total is raised to at least the count.
            if (buildingsToRoll < 0)
                buildingsToRoll = 0;
            if (totalBuildingLevels < buildingsToRoll)
                totalBuildingLevels = buildingsToRoll;

            int maxBuildingLevel = 0;
            if (isFvP == true)
            {
                // For this case the per-building cap is the floor of the average, and both count
                // and total are scaled by one random factor between 0.7 and 1.3. For example, 5
                // buildings over 5 levels gives a cap of 1, and a factor of 1.2 gives 6 buildings
                // and 6 levels.
                maxBuildingLevel = (int)Mathf.Floor((float)totalBuildingLevels / (float)buildingsToRoll);
                float variance = rand.RangeFloat(0.7f, 1.3f);

                buildingsToRoll = (int)Mathf.Round((float)buildingsToRoll * variance);
                totalBuildingLevels = (int)Mathf.Round((float)totalBuildingLevels * variance);
            }
            else
            {
                // Outside this case the level total equals the count and maxBuildingLevel stays 0,
                // so each roll below has an upper bound of 0.
                totalBuildingLevels = buildingsToRoll;
            }

            // Continuing the example: 6 becomes 4 rolls, the total stays 6, and 6 − 4 = 2 levels
            // are available to distribute.
            buildingsToRoll = buildingsToRoll - 2;
            if (buildingsToRoll < 1)
                buildingsToRoll = 1;
            if (totalBuildingLevels < buildingsToRoll)
                totalBuildingLevels = buildingsToRoll;
            int currentBuildingLevels = totalBuildingLevels - buildingsToRoll;

            List<string> lootResult = new List<string>();
            FLootContext context = new FLootContext();

            for (int i = 0; i < buildingsToRoll; ++i)
            {
                lootResult.Clear();
                lootTable.Evaluate(context, lootResult, rand);
                // Each roll subtracts its level from the remaining pool, which is clamped at 0.
                int currLevel = rand.RangeInt(0, Mathf.Min(maxBuildingLevel, currentBuildingLevels));
                currentBuildingLevels -= currLevel;
                if (currentBuildingLevels < 0)
                    currentBuildingLevels = 0;
                // A loot roll that returns nothing or an invalid name uses up its iteration
                // without adding a building, so the result can hold fewer entries than rolls.
                if (lootResult.Count > 0 && FUtil.Valid(lootResult[0]))
                {
                    buildings.Add(new FBuildingInfo(lootResult[0], currLevel));
                }
            }
        }

        return buildings;
    }

    /// <summary>
    /// Creates a human or AI player with the given name; any other type returns null. The first of
    /// each kind becomes HumanPlayer or AIPlayer, and later ones are returned but not stored.
    /// </summary>
    protected FPlayer AddPlayer(string name, FPlayer.Types type)
    {
        FPlayer player = null;
        switch (type)
        {
            case FPlayer.Types.Human:
                player = new FPlayerHuman();
                break;
            case FPlayer.Types.AI:
                player = new FPlayerAI();
                break;
        }

        if (player == null)
            return null;

        player.Name = name;

        if (HumanPlayer == null && player.IsHuman)
            HumanPlayer = player;;
        if (AIPlayer == null && player.IsAI)
            AIPlayer = player;

        return player;
    }

    /// <summary>
    /// No-op when there is no human player; otherwise changing civ re-chooses cards for the level
    /// and refreshes the dialog data.
    /// </summary>
    public void SetHumanCiv(FCiv civ)
    {
        if (HumanPlayer != null)
        {
            HumanPlayer.Civ = civ;
            HumanPlayer.ChooseCards(LevelToStart, false);
            UpdateDialogData();
        }
    }
    #endregion

    #region Internal Methods

    /// <summary>
    /// Tells the battleground store which level it is serving and pauses the world while the editor
    /// is shown.
    /// </summary>
    public void UpdateDialogData()
    {
        if (LevelToStart == null)
        {
            return;
        }

        FApp.HUD.PageBattlegroundStore.SetLevelName(LevelToStart.AlternateKey);

        if (FApp.World != null)
            FApp.World.PauseGame();
    }

    /// <summary>
    /// Removes this page and destroys the world. If the metamap is not showing, it is pushed under
    /// the loading page and focused on this level over 0.45 s.
    /// </summary>
    protected void BackOut()
    {
        FApp.HUD.RemovePage(FApp.HUD.PageBattlegroundEditor);
        if (FApp.World != null)
        {
            FApp.DestroyWorld();
        }

        if (FApp.HUD.PageMetaMap.On == false)
        {
            FApp.HUD.PushPageUnder(FApp.HUD.PageMetaMap, FApp.HUD.PageLoading);
            FApp.HUD.PageMetaMap.FocusOnLevel(LevelToStart, false, false, 0.45f);
        }
    }
    #endregion

    #region Callbacks

    /// <summary>
    /// Drops unconfirmed placements, then shows the loading page; OnLoadPageFinishedForBack does
    /// the actual exit once the loading transition completes.
    /// </summary>
    protected void HandleBackButton(FUIButton button, FTouch touch)
    {
        CancelPlacement();

        // transition to the main menu
        FApp.HUD.PageLoading.HandleLoadTransitionComplete -= OnLoadPageFinishedForBack;
        FApp.HUD.PageLoading.HandleLoadTransitionComplete += OnLoadPageFinishedForBack;
        FApp.HUD.PushPage(FApp.HUD.PageLoading);

        FApp.SoundManager.PlaySoundSet("UIButton");
    }
    
    /// <summary>
    /// Lists unlocked cards the player can still deploy here: cards deployed to a different
    /// battleground and heroes already placed in this battleground are excluded. With no world or
    /// level the list is empty.
    /// </summary>
    public List<KeyValuePair<string, FPlayerCard>> GetAvailableDefenderHeroes()
    {
        List<KeyValuePair<string, FPlayerCard>> heroes = new List<KeyValuePair<string, FPlayerCard>>();
        if (FApp.World == null || FApp.World.CampaignLevel == null)
        {
            return heroes;
        }
        foreach (KeyValuePair<string, FPlayerCard> card in FApp.PlayerData.CardsUnlocked)
        {
            FPlayerCard pCard = card.Value;
            if (pCard == null)
                continue;
            // Only allow deployments in *this* bg
            if (!string.IsNullOrEmpty(pCard.BattlegroundDeployment) &&
                pCard.BattlegroundDeployment != FApp.World.CampaignLevel.AlternateKey)
                continue;
            // Only allow heroes that have not been placed in this battleground already
            if (FApp.World.IsHeroPlacedInThisBattleground(card.Key))
                continue;
            // This is an available hero to deploy 
            heroes.Add(card);
        }
        return heroes;
    }

    /// <summary>
    /// Counts unlocked cards that the world reports as placed in this battleground.
    /// </summary>
    public int GetNumDefenderHeroesThisBattleground()
    {
        int count = 0;
        foreach (KeyValuePair<string, FPlayerCard> card in FApp.PlayerData.CardsUnlocked)
        {
            if (FApp.World.IsHeroPlacedInThisBattleground(card.Key))
                count++;
        }
        return count;
    }

    /// <summary>
    /// The limit is one plus the level's buildable level, e.g. buildable level 2 allows 3 heroes;
    /// with no world, level or level info it stays 1.
    /// </summary>
    public int GetMaxDefenderHeroesThisBattleground()
    {
        // You get 1 free hero to start off with
        int count = 1;
        // how many upgrades does this level have ?
        if (FApp.World != null && FApp.World.CampaignLevel != null)
        {
            FLevelInfo info = FApp.PlayerData.GetLevelInfo(FApp.World.CampaignLevel.AlternateKey, false);
            if (info != null)
                count += info.BuildableLevel;
        }
        return count;
    }
    
    /// <summary>
    /// Spawns a hero placement at the terrain point under the screen centre. It returns without
    /// placing anything if the world, hero or name is missing, the screen point misses the terrain,
    /// the tile has no terrain type, the card is unknown or there is no AI player.
    /// </summary>
    public void PlaceBattlegroundHero(string heroName, FPlayerCard hero)
    {
        if (FApp.World == null)
            return;
        if (hero == null)
            return;
        if (string.IsNullOrEmpty(heroName))
            return;

        Vector3 screenPos = new Vector3(Futile.Screen.HalfWidth, Futile.Screen.HalfHeight, 0);
        Vector3 pos;
        if (FApp.World.ConvertScreenPosToTerrainPos(screenPos, out pos) == false)
        {
            return;
        }

        FTerrainTile tile = FApp.World.Terrain.GetTileFromWorldPoint(pos);

        if (tile == null)
            return;
        if (tile.TerrainType == null)
            return;

        FCard unitDef = FApp.CardManager.GetCard(heroName);
        if (unitDef == null)
            return;
        FPlayer aiPlayer = FApp.World.GetPlayer(FPlayer.Types.AI);
        if (aiPlayer == null)
            return;

        // Create the squad in the world
        Vector3 squadPos = tile.GetCenterInWorldCoords();
        Vector3 placement;
        // Searches from the centre tile for a spawn spot clear of the avoid squads, then stores
        // the x and z of the tile at that spot.
        FApp.World.FindSpawnLocationInWorldBattlegroundEditor(squadPos, unitDef.ItemType, FApp.World.BattlegroundAvoidSquads, out placement);
        FTerrainTile tile2 = FApp.World.GetTileFromWorldPoint(placement);

        // New placements belong to the AI player and start unconfirmed, so the confirm and cancel
        // buttons apply to them.
        FBattlegroundPlacement p = new FBattlegroundPlacement(heroName, hero);

        p.SetPosition(tile2.Position.x, tile2.Position.z);
        FApp.World.AddBattlegroundPlacementToWorld(p, aiPlayer, true, false);

        mNeedToUpdateDeployedHeroes = true;
    }
    
    /// <summary>
    /// Spawns a defense placement for the given level, with the same screen-centre search as
    /// heroes. It returns early when the defense has no item type at that level or the item type is
    /// not a squad.
    /// </summary>
    public void PlaceBattlegroundDefense(FBuildable.LevelDefense defense, int level)
    {
        if (FApp.World == null)
            return;
        if (defense == null || defense.Defense == null)
            return;
        FItemType itemType = defense.Defense.GetItemType(level);
        if (itemType == null)
            return;
        if (itemType.IsSquad == false)
            return;

        Vector3 screenPos = new Vector3(Futile.Screen.HalfWidth, Futile.Screen.HalfHeight, 0f);
        Vector3 pos;
        if (FApp.World.ConvertScreenPosToTerrainPos(screenPos, out pos) == false)
        {
            return;
        }

        FTerrainTile tile = FApp.World.Terrain.GetTileFromWorldPoint(pos);

        if (tile == null)
            return;
        if (tile.TerrainType == null)
            return;

        FPlayer aiPlayer = FApp.World.GetPlayer(FPlayer.Types.AI);
        if (aiPlayer == null)
            return;

        // Create the squad in the world
        Vector3 squadPos = tile.GetCenterInWorldCoords();
        Vector3 placement;
        FApp.World.FindSpawnLocationInWorldBattlegroundEditor(squadPos, itemType, FApp.World.BattlegroundAvoidSquads, out placement);
        FTerrainTile tile2 = FApp.World.GetTileFromWorldPoint(placement);

        FBattlegroundPlacement p = new FBattlegroundPlacement();

        // Each defense placement gets a fresh GUID and is tied to the defense by name.
        p.GUID = System.Guid.NewGuid().ToString();
        p.DefenseName = defense.Name;
        p.SetPosition(tile2.Position.x, tile2.Position.z);
        FApp.World.AddBattlegroundPlacementToWorld(p, aiPlayer, true, false);

        mNeedToUpdateDeployedHeroes = true;

    }

    /// <summary>
    /// Charges gems for a gold shortfall. If the player can pay, all of the short resource the
    /// player holds is spent, then the gems are paid and the placement confirmed with that gem
    /// cost. Otherwise a not-enough-gems dialog opens the gem store tab when dismissed. For
    /// example, a 500 gold cost with 320 held spends the 320 gold and the gem price of the missing
    /// 180.
    /// </summary>
    protected void ConfirmJITFlow(FBattlegroundPlacement placement, FResourceType rType, int gemCost)
    {
        if (placement == null)
            return;
        // if the player has enough gems, then confirm
        if (FApp.PlayerData.CanPayCost(FApp.ResourceManager.ResourceIDs.Gems, (float)gemCost) == true)
        {
            if (rType != null)
            {
                int shortAmount = FApp.PlayerData.GetResourceAmount(rType);
                FApp.PlayerData.SpendResource(rType, shortAmount);
            }
            FApp.PlayerData.PayCost(FApp.ResourceManager.ResourceIDs.Gems, (float)gemCost);
            ConfirmPlacement(placement, gemCost);
        }
        // if the player does not have enough gems, open the gem store
        else
        {
            FApp.HUD.OpenOkDialog(FLoc.GetString("GemSkip.NotEnoughGems.Title"), FLoc.GetString("GemSkip.NotEnoughGems.Body"), () =>
            {
                FApp.HUD.PageStore.OpenToTab("Gems");
            }, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Top, FPageOkDialog.AndroidBackButtonType.Button0);
        }
    }

    /// <summary>
    /// Marks the placement confirmed, starts its build clock now, adds its squad to the avoid list
    /// and swaps in its cage or level squad. If the spot is blocked by another squad, it snaps back
    /// to its stored tile centre. It always saves at the end, even when placement is null.
    /// </summary>
    protected void ConfirmPlacement(FBattlegroundPlacement placement, int gemCost = 0)
    {
        if (placement != null)
        {
            // Confirmed placements are the only ones that survive CancelPlacement and the ones
            // UpdatePlacement swaps between types.
            placement.Confirmed = true;

            // update now instead of waiting for save callback
            placement.LastUpgradeTime = FApp.UtcNow;

            FApp.World.AddBattlegroundAvoidSquad(placement.Squad);

            // Runs the type swap before the tile check, so the check uses the squad that will
            // actually stay in the world.
            UpdatePlacement(placement);

            // if we're in the same tile as another squad when confirming, the placements needs to be cancelled
            bool isTilePassable = FApp.World.GetTileFromWorldPoint(placement.Squad.Position).IsPassableFor(
                placement.Squad, placement.Squad, null, false, FApp.World.BattlegroundAvoidSquads);
            if (isTilePassable == false)
            {
                Vector3 squadPos = FApp.World.GetTileCenterInWorldCoords(placement.X, placement.Z);
                placement.Squad.SetPositionAndForceUnits(squadPos);
                placement.Squad.AdditiveTintColor = Color.black;
                RefreshPlacement(false);
            }
        }

        SaveBattleground(gemCost);
    }

    /// <summary>
    /// Removes every unconfirmed placement and clears the world's selection, which sends the page
    /// back to its no-selection state.
    /// </summary>
    protected void CancelPlacement()
    {
        if (FApp.World != null)
        {
            FApp.World.RemoveUnconfirmedBattlegroundPlacementsFromWorld();

            FApp.World.UnselectAllSquads();
        }

        mNeedToUpdateDeployedHeroes = true;
    }

    /// <summary>
    /// Applies only to confirmed defense placements that have a squad. While under construction the
    /// squad should be the defense's cage type, and afterwards the item type for its XP. A new
    /// squad is created only when the type IDs differ, so the per-frame call does nothing once the
    /// types match.
    /// </summary>
    protected void UpdatePlacement(FBattlegroundPlacement placement)
    {
        if (placement.Confirmed && FUtil.Valid(placement.DefenseName) &&
            placement.Defense != null && placement.Squad != null)
        {
            FItemType cageitem = placement.Defense.GetCageItemType();
            if (placement.IsUnderConstruction)
            {
                if (cageitem != null && (placement.Squad.Type.ID != cageitem.ID))
                {
                    placement.Squad = SwapSquads(placement.Squad, cageitem);
                }
            }
            else
            {
                FItemType t;
                if (placement.Defense.GetItemType(placement.XP, out t) == true &&
                    (placement.Squad.Type.ID != t.ID))
                {
                    placement.Squad = SwapSquads(placement.Squad, t);
                }
            }
        }
    }

    /// <summary>
    /// Replaces a squad with one of a new type at the same position, owner, trigger name and
    /// facing. The old squad is killed and the new one added to the avoid list, and the caller
    /// stores the returned squad in the placement.
    /// </summary>
    protected FSquad SwapSquads(FSquad oldSquad, FItemType newType)
    {
        // This is similar to FWorld.ChangeSquadType
        FSquad s = FApp.World.CreateSquad(newType, oldSquad.Position, oldSquad.Player);
        s.TriggerName = oldSquad.TriggerName;
        s.SetFacing(oldSquad.Facing);
        oldSquad.Kill(null, null);
        FApp.World.AddBattlegroundAvoidSquad(s);
        return s;
    }

    /// <summary>
    /// Shows an info dialog about gems; the plus button next to it opens the store instead.
    /// </summary>
    protected void HandleGemsButton(FUIButton button, FTouch touch)
    {
        FApp.HUD.OpenOkDialog(FLoc.GetString("MMResources.Gems.Title"), FLoc.GetString("MMResources.Gems.Body"),
            null, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Top, FPageOkDialog.AndroidBackButtonType.Button0);

        FApp.SoundManager.PlaySoundSet("UI_Gem_Select");
    }
    /// <summary>
    /// While a story popup is up, the gem store opens only if this button is the one the story step
    /// expects and the story can advance; any other press is ignored.
    /// </summary>
    protected void HandleMoreGemsButton(FUIButton button, FTouch touch)
    {
        if (FApp.HUD.PageStoryPopup.On == true)
        {
            if (FApp.HUD.PageStoryPopup.IsMatchingButtonInput(button.Name) == true && FApp.HUD.PageStoryPopup.CanAdvanceStory() == true)
            {
                FApp.HUD.PageStoryPopup.AdvanceStory();
            }
            else
            {
                return;
            }
        }

        FApp.HUD.PageStore.OpenToTab("Gems");

        FApp.SoundManager.PlaySoundSet("UI_Gem_Select");
    }

    /// <summary>
    /// Confirms the first selected squad's placement. Hero placements (no defense name) confirm at
    /// no cost. Defenses check their level-0 gold cost against the player's gold: with enough gold
    /// it is paid and confirmed, and without it a just-in-time dialog offers gems for the shortfall
    /// or cancels the placement.
    /// </summary>
    protected void HandleConfirmButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        if (FApp.World == null)
        {
            return;
        }

        if (FApp.World.SelectedSquads.Count > 0)
        {
            FSquad squad = FApp.World.SelectedSquads[0];
            FBattlegroundPlacement placement = FApp.World.GetBattleGroundPlacementForSquad(squad);
            if (placement != null)
            {
                // this placement is a hero and we can confirm it without any gold checks
                if (string.IsNullOrEmpty(placement.DefenseName))
                {
                    // Hero placements are confirmed with no gold check and logged as a hero
                    // purchase with cost 0.
                    ConfirmPlacement(placement, 0);

                    HeroCommerceEvent hce = new HeroCommerceEvent();
                    hce.SetData(placement, 0);
                    hce.Send();
                }
                // the placement is a defense, check to see if the player can afford it
                else
                {
                    FBuildable buildable;
                    FApp.BuildManager.GetBuildable(FApp.World.CampaignLevel.AggregateBuildableType, out buildable);

                    FLevelInfo info = FApp.PlayerData.GetLevelInfo(FApp.World.CampaignLevel.AlternateKey, false);
                    if (buildable != null && info != null)
                    {
                        FDefense d;
                        FApp.DefenseManager.GetDefense(placement.DefenseName, out d);
                        if (d != null && d.Valid() == true)
                        {
                            int cost;
                            // Only the level-0 cost is charged here, since a new defense is placed
                            // at its first level.
                            d.GetCost(0, out cost);

                            // the player does not have enough gold, initiate the JIT flow
                            if (!FApp.PlayerData.CanPayCost(FApp.ResourceManager.ResourceIDs.Gold, cost))
                            {
                                // resource info for the short gold in the message body
                                FResourceType goldRType = FApp.ResourceManager.GetType(FApp.ResourceManager.ResourceIDs.Gold);
                                // Shortfall is cost minus gold held, e.g. cost 500 with 320 gold
                                // gives 180, which sets both the dialog text and the gem price.
                                int shortgold = cost - FApp.PlayerData.GetResourceAmount(FApp.ResourceManager.ResourceIDs.Gold);

                                // resource info for the gem button
                                FResourceType gemsRType = FApp.ResourceManager.GetType(FApp.ResourceManager.ResourceIDs.Gems);
                                int gemCost = FApp.ResourceManager.GetGemCostForResource(FApp.ResourceManager.ResourceIDs.Gold, shortgold);

                                FApp.HUD.OpenJITDialog(
                                    FLoc.Format("JITPurchaseFlow.Title", gemsRType.VisibleName), //title
                                    FLoc.Format("JITPurchaseFlow.Body", shortgold, goldRType.VisibleName), // body
                                    goldRType.Icon, // middle icon
                                    shortgold.ToString(), // middle text
                                    gemCost.ToString(), // gem button text
                                    gemsRType.Icon, // gem icon
                                    () =>
                                    {
                                        // The gem button confirms through ConfirmJITFlow, which
                                        // checks gems again at click time.
                                        ConfirmJITFlow(placement, goldRType, gemCost);
                                    }, // on gem click callback
                                    FLoc.GetString("CancelButton"), // cancel button text
                                    () => { CancelPlacement(); }, // cancel button callback
                                    FPageOkDialog.Styles.Normal, // JIT style
                                    FUIPage.TransitionStyles.Fade, // transition
                                    FPageOkDialog.AndroidBackButtonType.Button1, // back button type
                                    null, // ok
                                    true // pause worl
                                    );
                            }
                            // the player has enough gold, move on to confirmation
                            else
                            {
                                // Gold is paid before confirming, and the confirm is saved with a
                                // gem cost of 0.
                                FApp.PlayerData.PayCost(FApp.ResourceManager.ResourceIDs.Gold, cost);
                                ConfirmPlacement(placement, 0);

                                // Defenses of type "Merc" are logged as hero purchases; all others
                                // as a "place_defense" building event with gold spent given as a
                                // negative amount.
                                if (d.DefenseType == "Merc")
                                {
                                    HeroCommerceEvent hce = new HeroCommerceEvent();
                                    hce.SetData(placement, cost);
                                    hce.Send();
                                }
                                else
                                {
                                    BuildingCommerceEvent bce = new BuildingCommerceEvent();
                                    bce.SetData(
                                        LevelToStart.AlternateKey, // battlegroundName
                                        0, // gemsSpent
                                        "place_defense", // actionType
                                        -cost, // goldSpent
                                        0, // resultingBuildingLevel
                                        placement
                                        );
                                    bce.Send();
                                }
                            }
                        }
                    }
                }
            }

            mNeedToUpdateDeployedHeroes = true;
        }
    }

    /// <summary>
    /// Discards the unconfirmed placement and clears the selection.
    /// </summary>
    protected void HandleCancelButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        CancelPlacement();
    }

    /// <summary>
    /// Removes the first selected squad's placement unless it has a trigger name, then clears the
    /// selection either way.
    /// </summary>
    protected void HandleSellButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        if (FApp.World == null)
        {
            return;
        }
        if (FApp.World.SelectedSquads.Count > 0)
        {
            FSquad squad = FApp.World.SelectedSquads[0];
            FBattlegroundPlacement placement = FApp.World.GetPlacementFromSquad(squad);
            if (placement != null &&
                FUtil.Valid(placement.TriggerName) == false)
            { 
                FApp.World.RemoveBattlegroundPlacementFromWorld(squad);
            }

            FApp.World.UnselectAllSquads();

            mNeedToUpdateDeployedHeroes = true;
        }
    }

    /// <summary>
    /// For the first selected squad's defense placement: while any placement is upgrading, the one
    /// under construction is offered a gem skip and any other gets an "already building" message.
    /// With nothing upgrading, the next level's gold cost and build time are shown in a yes/no
    /// dialog unless the defense is at its maximum level. The selection is cleared afterwards in
    /// every case.
    /// </summary>
    protected void HandleUpgradeButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        if (FApp.World == null)
        {
            return;
        }
        if (FApp.World.SelectedSquads.Count > 0)
        {
            FSquad squad = FApp.World.SelectedSquads[0];
            FBattlegroundPlacement placement = FApp.World.GetBattleGroundPlacementForSquad(squad);
            if (placement != null && 
                placement.Defense != null && placement.Defense.Valid() == true)
            {
                FBuildable buildable;
                FApp.BuildManager.GetBuildable(FApp.World.CampaignLevel.AggregateBuildableType, out buildable);

                FLevelInfo info = FApp.PlayerData.GetLevelInfo(FApp.World.CampaignLevel.AlternateKey, false);
                FBuildable.LevelDefense defense;
                if (buildable != null && info != null &&
                    buildable.GetDefenseByName(info.EffectiveLevel, placement.DefenseName, out defense))
                {
                    if (FApp.World.IsBattlegroundPlacementUpgrading() == true)
                    {
                        if (placement.IsUnderConstruction == true)
                        {
                            int buildSeconds;
                            TimeSpan sofartogo = FApp.UtcNow - placement.LastUpgradeTime;
                            defense.Defense.GetBuildTime(placement.XP, out buildSeconds);
                            // The gem price comes from the time already spent and the full build
                            // time for the current XP.
                            int gcost = FApp.ResourceManager.GetGemCostForTime(sofartogo, buildSeconds);
                            FApp.HUD.OpenYesNoDialog(FLoc.GetString("Battleground.Edit.UpgradeTitle"),
                                FLoc.Format("Battleground.Edit.GemskipUpgrade", gcost),
                                FLoc.GetString("Battleground.Edit.Upgrade"),
                                () => { GemskipDefenseUpgrade(placement, buildSeconds, gcost); }, FLoc.GetString("Battleground.Edit.Cancel"), null);
                        }
                        else
                        {
                            FApp.HUD.PageBattlegroundEditor.CenterScreenMessage(FLoc.GetString("Battleground.Edit.AlreadyBuilding"),
                                FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
                        }
                    }
                    else
                    {
                        // The next level is XP + 1 and must not exceed the defense's maximum; the
                        // dialog body shows that level plus one, e.g. XP 2 gives level 3 and shows
                        // 4.
                        int level = placement.XP + 1;
                        if (level > defense.MaxLevel)
                        {
                            FApp.HUD.PageBattlegroundEditor.CenterScreenMessage(FLoc.GetString("Battleground.Edit.MaxLevel"),
                                FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
                        }
                        else
                        {
                            int gold, buildSeconds;
                            if (placement.Defense.GetCost(level, out gold) &&
                                placement.Defense.GetBuildTime(level, out buildSeconds))
                            {
                                FApp.HUD.OpenYesNoDialog(FLoc.GetString("Battleground.Edit.UpgradeTitle"),
                                    FLoc.Format("Battleground.Edit.UpgradeBody", placement.Defense.VisibleName, level + 1, gold, FUtil.FormatTime(buildSeconds)),
                                    FLoc.GetString("Battleground.Edit.Upgrade"),
                                    () => { ConfirmUpgradeDefense(placement); }, FLoc.GetString("Battleground.Edit.Cancel"), null);
                            }
                        }
                    }
                }
            }

            // The dialogs stay open after the selection is cleared because their callbacks already
            // hold the placement.
            FApp.World.UnselectAllSquads();

            mNeedToUpdateDeployedHeroes = true;
        }
    }

    /// <summary>
    /// Pays the next level's gold and, on success, raises XP, restarts the build clock and saves,
    /// then swaps the squad and sends an analytics event. If the gold cannot be paid, an
    /// insufficient-funds message is shown and nothing changes.
    /// </summary>
    protected void ConfirmUpgradeDefense(FBattlegroundPlacement placement)
    {
        if (placement == null || placement.Defense == null)
            return;
        int level = placement.XP + 1;
        int gold;
        if (placement.Defense.GetCost(level, out gold))
        {
            bool success = false;

            int resultingBuildingLevel = 0;
            // if the player has enough gold
            if (FApp.PlayerData.PayCost(FApp.ResourceManager.ResourceIDs.Gold, gold))
            {
                success = true;
            }
            // if the player doesn't have enough gold
            else
            {
                FApp.HUD.PageBattlegroundEditor.CenterScreenMessage(FLoc.GetString("InsufficientFunds"), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
            }

            if (success)
            {
                // Setting LastUpgradeTime to now is what makes the world treat this placement as
                // upgrading, so the timer and the cage swap pick it up.
                placement.XP = level;
                placement.LastUpgradeTime = FApp.UtcNow;
                SaveBattleground(resultingBuildingLevel);
                UpdatePlacement(placement);

                // send messages
                if (FUtil.Valid(placement.HeroName))
                {
                    FCard unitDef = FApp.CardManager.GetCard(placement.HeroName);
                    if (unitDef != null)
                    {
                        HeroCommerceEvent hce = new HeroCommerceEvent();
                        hce.SetData(unitDef, gold, new Dictionary<string, int>());
                        hce.Send();
                    }
                }
                else
                {
                    BuildingCommerceEvent bce = new BuildingCommerceEvent();
                    bce.SetData(
                        LevelToStart.AlternateKey, // battlegroundName
                        0, // gemsSpent
                        "upgrade_defense", // actionType
                        -gold, // goldSpent
                        resultingBuildingLevel, // resultingBuildingLevel
                        placement
                        );
                    bce.Send();
                }
            }
        }
    }
    /// <summary>
    /// If the player holds enough gems they are spent, and the build clock is moved back by the
    /// full build time so elapsed time equals the build time and the timer reaches zero. The save
    /// carries the gem cost; otherwise a not-enough-gems message is shown.
    /// </summary>
    protected void GemskipDefenseUpgrade(FBattlegroundPlacement placement, int buildTime, int gemCost)
    {
        if (placement == null || placement.Defense == null)
            return;

        if (FApp.PlayerData.Gems >= gemCost)
        {
            FApp.PlayerData.SpendResource(FApp.ResourceManager.ResourceIDs.Gems, gemCost);

            placement.LastUpgradeTime = FApp.UtcNow.AddSeconds(-buildTime);
            SaveBattleground(gemCost);
        }
        else
        {
            FApp.HUD.PageBattlegroundEditor.CenterScreenMessage(FLoc.GetString("GemSkip.NotEnoughGems.Title"), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
        }
    }

    /// <summary>
    /// Runs once the loading page has covered the screen: unsubscribes itself, tears down the world
    /// and page, then transitions the dialog out.
    /// </summary>
    protected void OnLoadPageFinishedForBack()
    {
        FApp.HUD.PageLoading.HandleLoadTransitionComplete -= OnLoadPageFinishedForBack;

        BackOut();

        TransitionOut(mDialog);
    }

    /// <summary>
    /// One-shot loading-complete handler that removes itself, then fades the dialog out on the
    /// frame after.
    /// </summary>
    protected void OnLoadPageFinished()
    {
        FApp.HUD.PageLoading.HandleLoadTransitionComplete -= OnLoadPageFinished;

        //Transitioning off the page out this frame can cause issues with some of the new
        //managers that depend on the pages transitioning off frame by frame.
        //To circumvent this, we should delay until the next frame before starting to transition the page out.
        FNodeActionSequence seq = new FNodeActionSequence(new FNodeAction[] {
            new FNodeActionDelayFrame(1), //Delay 1 frame for most things to clean up
            new FNodeActionCallMethod(() => {TransitionOut(mDialog);}, true)
        });
        AddAction(seq);
    }

    #endregion

    public override void ResizeChildren()
    {
        base.ResizeChildren();
    }

    // Android Device Back Button
    public override bool HandleAndroidBackButton()
    {
        // Follows the same exit path as the back button, and returning true reports the device
        // back press as handled.
        CancelPlacement();

        // transition to the main menu
        FApp.HUD.PageLoading.HandleLoadTransitionComplete -= OnLoadPageFinishedForBack;
        FApp.HUD.PageLoading.HandleLoadTransitionComplete += OnLoadPageFinishedForBack;
        FApp.HUD.PushPage(FApp.HUD.PageLoading);

        FApp.SoundManager.PlaySoundSet("UIButton");

        return true;
    }
    /// <summary>
    /// Discards unconfirmed placements first, then opens the battleground store unless it is
    /// already showing.
    /// </summary>
    public void HandleStoreButton(FUIButton button, FTouch touch)
    {
        CancelPlacement();

        if (FApp.HUD.PageBattlegroundStore.On == true)
            return;
        FApp.HUD.PushPage(FApp.HUD.PageBattlegroundStore);
    }
}
