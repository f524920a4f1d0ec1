/*
 * Shows a modal dialog for the tower named by TowerName, letting the player assign an unlocked
 * hero card to it and showing recharge widgets while a hero is held. When the page is added to
 * stage it resets its state, looks the tower up in player data and adopts the tower's hero if that
 * card is unlocked, then reruns Layout and RefreshData. Layout creates each node only on its first
 * run and reapplies constraints on every run, so it can be repeated safely. Whether PlayerCardName
 * is valid decides if the timer box, label and gem button are built or torn down. Selecting or
 * deselecting a card writes the hero through SetTower. The tower's change event and the per-frame
 * update signal are subscribed on stage entry and released on removal.
 */
using System;
using Valleza.Server.Data;
using UnityEngine;

public class FPageTowerDialog : FUIPage
{
    /// <summary>
    /// Key into FApp.PlayerData.Towers; Initialize resets it to empty, so it has to be set after
    /// Initialize and before the page reaches the stage, or no tower is looked up.
    /// </summary>
    public string TowerName { get; set; }
    
    // input detection
    protected FUICollider mBackgroundCollider;
    /// <summary>
    /// Sized to the dialog, while mBackgroundCollider covers the whole screen and closes the dialog
    /// when pressed.
    /// </summary>
    protected FUICollider mDialogCollider;
    /// <summary>
    /// Parent of all visible content and the node handed to TransitionIn and TransitionOut.
    /// </summary>
    protected FNode mDialog;
    
    // base pane
    protected FSlicedSprite mBackground;
    protected FLabel mTitle;
    protected FLabel mDescription;
    protected FLabel mEmptyList;
    protected FNode mPanel;
    protected FSlicedSprite mListBackground;
    protected FUIScrollList mHeroScrollList;
    /// <summary>
    /// Only released in DisableHeroRecharge, which detaches and disposes it.
    /// </summary>
    protected FCardSlotPanel mSelectedHero;

    // recharge data
    protected FLabel mRechargeTitle;
    protected FSlicedSprite mEnergyTimerBG;
    protected FLabel mEnergyTimer;
    protected FSprite mHourglass;
    protected FUIIconAndTextButton mGemSkipButton;
    
    // size of everything
    protected static Vector2 mDialogSize = new Vector2(650.0f, 700.0f);
    protected static Vector2 mPanelSize = new Vector2(450.0f, 300.0f);
    protected static Vector2 mScrollSize = new Vector2(430.0f, 280.0f);
    
    protected FPlayerCard PlayerCard { get; set; }
    protected string PlayerCardName { get; set; }
    
    protected FTower TheTower { get; set; }
    
    public FPageTowerDialog()
        : base("PageTowerDialog")
    {
        // Keeps the dialog no wider than the screen; the height is not clamped.
        mDialogSize.x = Math.Min(mDialogSize.x, Futile.Screen.Width);
    }

    /// <see cref="FNode.Initialize"/>
    /// <remarks>Base class will load the archetype <see cref="FPageTowerDialog"/></remarks>
    public override void Initialize()
    {
        base.Initialize();
        
        // Transition settings are assigned after base.Initialize so they take the place of any
        // values the base sets.
        DarkenLowerPages = true;
        TransitionDialogInTime = 0.25f;
        TransitionDialogOutTime = 0.25f;
        TransitionStyle = TransitionStyles.Position;
        TransitionInPosition = Vector2.zero;
        // Slides out to a point half a screen plus 400 below the centre, which puts the dialog
        // past the bottom edge.
        TransitionOutPosition = new Vector2(0.0f,  -Futile.Screen.HalfHeight - 400.0f);
        
        // Layout runs once here with no tower, so every node exists before HandleAddedToStage
        // rebuilds it with real data.
        TowerName = string.Empty;
        Layout();
    }
    
    /// <see cref="FNode.Layout"/>
    /// <param name="style">One of the layout styles</param>
    /// <remarks>
    /// Intialize some stuff, addChild stuff, all relative location setup stuff goes here. Init your constraints! WooT!
    /// </remarks>
    public override void Layout(LayoutStyles style = LayoutStyles.AbsoluteCenter)
    {
        base.Layout(style);
        
        if (mBackgroundCollider == null)
        {
            mBackgroundCollider = new FUICollider("TowerDialogBGCollider");
            mBackgroundCollider.SignalPress -= HandleBackgroundTapStart;
            // Removing the handler before adding it keeps a single subscription.
            mBackgroundCollider.SignalPress += HandleBackgroundTapStart;
        }

        // Hack make the tap/press work across the whole screen
        mBackgroundCollider.SetSize(Futile.Screen.Width, Futile.Screen.Height);
        mBackgroundCollider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.FIT);
        mBackgroundCollider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.FIT);
        AddChild(mBackgroundCollider);
        
        if (mDialogCollider == null)
        {
            mDialogCollider = new FUICollider("TowerDialogCollider");
        }
        mDialogCollider.SetSize(mDialogSize.x, mDialogSize.y);
        mDialogCollider.AddSimpleConstraintX(mDialogSize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.FIT);
        mDialogCollider.AddSimpleConstraintY(mDialogSize.y, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.FIT);
        AddChild(mDialogCollider);
        
        if (mDialog == null)
        {
            mDialog = new FNode("TowerDialogDialog");
        }
        mDialog.AddSimpleConstraintX(mDialogSize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.FIT);
        mDialog.AddSimpleConstraintY(mDialogSize.y, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.FIT);
        AddChild(mDialog);
        
        if (mBackground == null)
        {
            mBackground = new FSlicedSprite("TowerDialogBackground", "VectorBox06.png");
        }
        mBackground.AddSimpleConstraintX(mDialogSize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.FIT);
        mBackground.AddSimpleConstraintY(mDialogSize.y, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.FIT);
        mDialog.AddChild(mBackground);
        
        if (mTitle == null)
        {
            mTitle = new FLabel(FHUD.DefaultTitleFontStyle, FLoc.GetString("TowerDialog.Title"), 48.0f);
        }
        // 24 points of inset on each side of the title; its top sits 18 below the dialog's top.
        mTitle.AddSimpleConstraintX(mDialogSize.x - 48.0f, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.FIT);
        mTitle.AddSimpleConstraintY(58.0f, null, FNode.Sides.TOP, FNode.Sides.TOP, -18, FNode.ScaleControls.FIT);
        mDialog.AddChild(mTitle);
        
        if (mDescription == null)
        {
            mDescription = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("TowerDialog.Instructions"), 24.0f);
            mDescription.Wrap = true;
            mDescription.JustificationY = FNode.Sides.TOP;
        }
        mDescription.AddSimpleConstraintX(mDialogSize.x - 64.0f, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.FIT);
        // The description's top is chained to the title's bottom, and the panel below is chained
        // to the description, so moving the title moves all three.
        mDescription.AddSimpleConstraintY(140.0f, mTitle, FNode.Sides.BOTTOM, FNode.Sides.TOP, -10.0f, FNode.ScaleControls.FIT);
        mDialog.AddChild(mDescription);
        
        if (mPanel == null)
        {
            mPanel = new FNode("Panel");
        }
        mPanel.AddSimpleConstraintX(mPanelSize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.FIT);
        mPanel.AddSimpleConstraintY(mPanelSize.y, mDescription, FNode.Sides.BOTTOM, FNode.Sides.TOP, -10.0f, FNode.ScaleControls.FIT);
        mDialog.AddChild(mPanel);
        
        if (mListBackground == null)
        {
            mListBackground = new FSlicedSprite("VectorBox03.png");
        }
        mListBackground.AddSimpleConstraintX(mPanelSize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.FIT);
        mListBackground.AddSimpleConstraintY(mPanelSize.y, null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 0.0f, FNode.ScaleControls.FIT);
        mPanel.AddChild(mListBackground);
        
        if (mEmptyList == null)
        {
            mEmptyList = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("TowerDialog.NothingInList"), 36.0f);
            mEmptyList.ClipAndWrap(true);
        }
        mEmptyList.AddSimpleConstraintX(mScrollSize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.FIT);
        mEmptyList.AddSimpleConstraintY(mScrollSize.y, null, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.FIT);
        mPanel.AddChild(mEmptyList);
        // Applies the constraints of the list background and the empty-list label before the
        // scroll list is added.
        mPanel.ResizeChildren();
        
        if (mHeroScrollList == null)
        {
            mHeroScrollList = new FUIScrollList("RequestList");
            // Initialize runs only when the list is created, using the scroll area size and one
            // card display as the item size.
            mHeroScrollList.Initialize(mScrollSize, FCardDisplay.cDisplaySize);
        }
        mHeroScrollList.AddSimpleConstraintX(mScrollSize.x, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.FIT);
        mHeroScrollList.AddSimpleConstraintY(mScrollSize.y, null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 10.0f, FNode.ScaleControls.FIT);
        mPanel.AddChild(mHeroScrollList);
        // This vertical layout is replaced by the three-column layout whenever RefreshHeroList
        // runs.
        mHeroScrollList.LayoutVertical(mScrollSize, FCardDisplay.cDisplaySize);
        mHeroScrollList.HandleResize();
        mHeroScrollList.ClipToExtents = true;
        
        // Recharge widgets follow PlayerCardName: built when it is valid and destroyed otherwise,
        // so rerunning Layout keeps them in step.
        if (FUtil.Valid(PlayerCardName))
        {
            EnableEnergyTimer();
        }
        else
        {
            DisableEnergyTimer();
        }
        
        HandleResize();
        // Taken out after the resize; RefreshHeroList puts it back when the list has no items.
        mPanel.RemoveChild(mEmptyList);
    }

    
    #region RechargeAndTimerHandling
    
    /// <summary>Enable display of the energy timer</summary>
    protected void EnableEnergyTimer()
    {
        // Falling through to teardown means the widgets never appear without a hero name.
        if (!FUtil.Valid(PlayerCardName))
        {
            DisableEnergyTimer();
            return;
        }
        
        if (mEnergyTimerBG == null)
        {
            mEnergyTimerBG = new FSlicedSprite("EnergyTimerBG", "WhiteBlock.png");
            mEnergyTimerBG.Color = FUtil.FromHex(this.Color, "00000099");
        }
        // A 150 by 45 box whose centre is placed 50 from the dialog's left edge and whose bottom
        // is raised 100 from the dialog's bottom.
        mEnergyTimerBG.AddSimpleConstraintX(150f, null, FNode.Sides.CENTER, FNode.Sides.LEFT, 50.0f, FNode.ScaleControls.FIT);
        mEnergyTimerBG.AddSimpleConstraintY(45f, null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 100.0f, FNode.ScaleControls.FIT);
        mDialog.AddChild(mEnergyTimerBG);
        
        if (mEnergyTimer == null)
        {
            mEnergyTimer = new FLabel(FHUD.DefaultFontStyle, "00:00", 36.0f);
            mEnergyTimer.JustificationX = FNode.Sides.RIGHT;
            mEnergyTimer.JustificationX = FNode.Sides.CENTER;
        }
        mEnergyTimer.AddSimpleConstraintX(100.0f, mEnergyTimerBG, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.FIT);
        mEnergyTimer.AddSimpleConstraintY(40.0f, mEnergyTimerBG, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.FIT);
        mDialog.AddChild(mEnergyTimer);
        
        // Side length of the square hourglass sprite.
        const float tlen = 64.0f;
        if (mHourglass == null)
        {
            mHourglass = new FSprite("Hourglass", "Timer01.png");
        }
        mHourglass.AddSimpleConstraintX(tlen, mEnergyTimerBG, FNode.Sides.LEFT, FNode.Sides.CENTER, 5.0f, FNode.ScaleControls.FIT);
        mHourglass.AddSimpleConstraintY(tlen, mEnergyTimerBG, FNode.Sides.MIDDLE, FNode.Sides.MIDDLE, 0.0f, FNode.ScaleControls.FIT);
        
        // Looked up on every call because the icon and label are reapplied to the button on each
        // run, not just when it is created.
        string sgem = FApp.ResourceManager.GetResourceIcon("Gems");
        if (mGemSkipButton == null)
        {
            mGemSkipButton = new FUIIconAndTextButton("GemSkipButton");
            mGemSkipButton.SetBackground("OuterButtonGreen.png");
            mGemSkipButton.HandleRelease -= HandleGemSkipButton;
            mGemSkipButton.HandleRelease += HandleGemSkipButton;
        }
        mGemSkipButton.AddSimpleConstraintX(215.0f, mEnergyTimerBG, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.FIT);
        // The button's bottom is tied to the timer box's top with a -15 offset, and it is centred
        // on the box at 215 wide.
        mGemSkipButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, mEnergyTimerBG, FNode.Sides.BOTTOM, FNode.Sides.TOP, -15.0f, FNode.ScaleControls.FIT);
        mGemSkipButton.AddIconAndLabel(sgem, FLoc.GetString("FinishNow"), 64.0f, FHUD.DefaultFontStyle, 36.0f, 0.0f, 14.0f);
        // When there is no unlocked card record, the button also gets a 24-point icon label.
        if (this.PlayerCard == null)
        {
            mGemSkipButton.AddIconLabel("X Gems", FHUD.DefaultFontStyle, 24.0f);
        }
        mDialog.AddChild(mGemSkipButton);
        
        // The card definition supplies the visible name for the label; if the lookup fails, the
        // label is emptied instead of formatted.
        FCard card = FApp.CardManager.GetCard(PlayerCardName);
        if (mRechargeTitle == null)
        {
            mRechargeTitle = new FLabel(FHUD.DefaultFontStyle, "ready", 24.0f);
            mRechargeTitle.ClipAndWrap(true);
        }
        if (card == null)
        {
            mRechargeTitle.Text = string.Empty;
        }
        else
        {
            mRechargeTitle.Text = FLoc.Format("TowerDialog.Charging.Details", card.VisibleName);
        }
        mRechargeTitle.AddSimpleConstraintX(260.0f, null, FNode.Sides.LEFT, FNode.Sides.LEFT, 40.0f, FNode.ScaleControls.FIT);
        // 120 high and 260 wide, inset 40 from the dialog's left edge, with its bottom level with
        // the gem button's bottom.
        mRechargeTitle.AddSimpleConstraintY(120.0f, mGemSkipButton, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 0.0f, FNode.ScaleControls.FIT);
        mDialog.AddChild(mRechargeTitle);
        // Applies all of the constraints added above in a single pass.
        ResizeChildren();
    }
    
    /// <summary>Disable display of the energy timer</summary>
    protected void DisableEnergyTimer()
    {
        // Each node is cleaned up and its field is nulled, so the null checks in EnableEnergyTimer
        // rebuild it from scratch next time.
        FNode.Cleanup(mRechargeTitle);
        mRechargeTitle = null;
        FNode.Cleanup(mGemSkipButton);
        mGemSkipButton = null;
        FNode.Cleanup(mHourglass);
        mHourglass = null;
        FNode.Cleanup(mEnergyTimer);
        mEnergyTimer = null;
        FNode.Cleanup(mEnergyTimerBG);
        mEnergyTimerBG = null;
        // Puts the description back to the instructions text.
        mDescription.Text = FLoc.GetString("TowerDialog.Instructions");
    }
    
    /// <summary>Draws energy timer at button, maybe</summary>
    protected void UpdateEnergyTimer()
    {
    }
    
    #endregion RechargeAndTimerHandling


    #region Transition
    
    /// <see cref="FUIPage.HandleAddedToStage"/>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        
        // Init data
        PlayerCard = null;
        PlayerCardName = string.Empty;
        TheTower = null;
        if (FUtil.Valid(TowerName))
        {
            FTower townTowerEntry = null;
            // If the tower is missing, TheTower stays null, and RefreshData(null) then calls
            // DisableHeroRecharge, which still calls SetTower with this name and a null hero.
            if (FApp.PlayerData.Towers.TryGetValue(TowerName, out townTowerEntry))
            {
                FPlayerCard ppc = null;
                // The hero is adopted only when it is named and found among the unlocked cards;
                // the tower itself is kept either way.
                if (FUtil.Valid(townTowerEntry.HeroCard) && 
                    FApp.PlayerData.CardsUnlocked.TryGetValue(townTowerEntry.HeroCard, out ppc))
                {
                    this.PlayerCardName = townTowerEntry.HeroCard;
                    this.PlayerCard = ppc;
                }
                TheTower = townTowerEntry;
                TheTower.TowerEntryChanged -= RefreshData;
                // RefreshData is the change handler, and the removal just before it prevents a
                // duplicate subscription if the page is shown again.
                TheTower.TowerEntryChanged += RefreshData;
            }
        }
        
        // Rebuild with the new data
        Layout();
        RefreshData(TheTower);
        // Start at the far right, scroll left
        // Do this after rebuilding to be sure of rebuild.
        mHeroScrollList.SetScrollPosition(new Vector2(mHeroScrollList.MaxScrollX, mHeroScrollList.MinScrollY));
        
        // Start the recharge timer if needed
        Futile.Instance.SignalUpdate -= UpdateEnergyTimer;
        // UpdateEnergyTimer is called every frame while the page is on stage; the removal first
        // avoids a double subscription.
        Futile.Instance.SignalUpdate += UpdateEnergyTimer;
        
        TransitionIn(mDialog);
    }

    /// <see cref="FUIPage.HandleRemovedFromStage"/>
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        
        // Releases the per-frame callback taken in HandleAddedToStage.
        Futile.Instance.SignalUpdate -= UpdateEnergyTimer;
        
        PlayerCard = null;
        PlayerCardName = string.Empty;
        if (this.TheTower != null)
        {
            // The handler is unhooked before the reference is dropped, so a later tower change
            // does not reach this page.
            this.TheTower.TowerEntryChanged -= RefreshData;
            TheTower = null;
        }
    }
    #endregion Transition
    
    
    #region RefreshDataHandling
    /// <summary>Refresh cards and locations of cards in the hand</summary>
    public void RefreshData(FTower tower)
    {
        // The list and timer are rebuilt first, and hero state is applied afterwards from the
        // tower's HeroCard.
        RefreshHeroList();
        if (tower != null && FUtil.Valid(tower.HeroCard))
        {
            // EnableHeroRecharge returns without changes if this lookup gives null or the card is
            // not unlocked.
            FCard card = FApp.CardManager.GetCard(tower.HeroCard);
            this.EnableHeroRecharge(card);
        }
        else
        {
            this.DisableHeroRecharge();
        }
    }
    
    public void RefreshHeroList()
    {
        if (mHeroScrollList == null)
        {
            return;
        }
        
        // The scroll position is copied before the items are cleared and relaid, then restored at
        // the end.
        Vector2 currentScroll = new Vector2(this.mHeroScrollList.ScrollPosition.x, this.mHeroScrollList.ScrollPosition.y);
        mHeroScrollList.RemoveItems(true);
        // The item count decides whether the empty-list label is shown.
        if (mHeroScrollList.GetNumItems() > 0)
        {
            mPanel.RemoveChild(mEmptyList);
        }
        else
        {
            mPanel.AddChild(mEmptyList);
        }
        // Oh yeah, and we can make changes
        const float kPad = 24.0f;
        // Each cell is one card display plus 24 on each axis; for example, a 200 by 300 display
        // gives 224 by 324 cells laid out three per row.
        Vector2 dialogSize = new Vector2(FCardDisplay.cDisplaySize.x + kPad, FCardDisplay.cDisplaySize.y + kPad);
        mHeroScrollList.LayoutColumns(mScrollSize, dialogSize, 3);
        mHeroScrollList.SetScrollPosition(currentScroll);

        // Same rule as in Layout: a valid card name builds the recharge widgets, and anything else
        // tears them down.
        if (FUtil.Valid(PlayerCardName))
        {
            EnableEnergyTimer();
        }
        else
        {
            DisableEnergyTimer();
        }
    }
    
    #endregion RefreshDataHandling
    
    #region ClickHandling
       
    /// <summary>
    /// outPos is always zero; returns false when the tapped card is the one already held, which
    /// toggles it off, and true otherwise.
    /// </summary>
    public bool CardSelected(FCardDisplay card, out Vector2 outPos)
    {
        outPos = Vector2.zero;
        
        if (FUtil.Valid(this.PlayerCardName) && this.PlayerCardName == card.Card.Name)
        {
            CardDeSelected();
            return false;
        }
        
        // Returns true even if EnableHeroRecharge leaves things unchanged because the card is not
        // unlocked.
        this.EnableHeroRecharge(card.Card);
        this.RefreshHeroList();

        return true;
    }
    
    public void CardDeSelected()
    {
        // With no card held there is nothing to clear, so SetTower is not called.
        if (!FUtil.Valid(this.PlayerCardName))
        {
            return;
        }
        
        DisableHeroRecharge();
        RefreshHeroList();
    }

    #endregion ClickHandling
    
    #region HeroVisibility
    protected void EnableHeroRecharge(FCard card)
    {
        if (card == null)
        {
            return;
        }
        
        FPlayerCard ppc = null;
        // A card that is not unlocked leaves the name, record and tower unchanged.
        if (!FApp.PlayerData.CardsUnlocked.TryGetValue(card.Name, out ppc))
        {
            return;
        }

        PlayerCardName = card.Name;
        PlayerCard = ppc;
        // SetTower records the hero for this tower in player data, and its return value replaces
        // TheTower.
        TheTower = FApp.PlayerData.SetTower(this.TowerName, card.Name);
    }
    
    protected void DisableHeroRecharge()
    {
        // Clears the tower's hero in player data before dropping the local name and record.
        TheTower = FApp.PlayerData.SetTower(this.TowerName, null);
        PlayerCardName = null;
        PlayerCard = null;
        if (mSelectedHero != null)
        {
            // The panel is detached from its container before it is disposed.
            mSelectedHero.RemoveFromContainer();
            mSelectedHero.Dispose();
            mSelectedHero = null;
        }
    }
    #endregion HeroVisibility
    
    #region ActualInputs
    
    protected void HandleBackgroundTapStart(FUICollider collider, FTouch touch)
    {
        // The background collider covers the whole screen, so a press anywhere on it closes the
        // dialog.
        TransitionOut(mDialog);
    }
    
    protected void HandleHeroTapStart(FUICollider collider, FTouch touch)
    {
        // Deselects only when a hero is currently held.
        if (FUtil.Valid(PlayerCardName))
        {
            CardDeSelected();
        }
    }

    // this gets hidden if not selected
    protected void HandleGemSkipButton(FUIButton button, FTouch touch)
    {
        // Returns early when no hero name or unlocked record is held.
        if (PlayerCard == null || !FUtil.Valid(PlayerCardName))
        {
            return;
        }
    }
    
    #endregion ActualInputs

    
    /// <see cref="FUIPage.HandleAndroidBackButton"/>
    public override bool HandleAndroidBackButton()
    {
        // Closes the dialog the same way a background tap does, then returns true.
        TransitionOut(mDialog);
        return true;
    }
}
