/*
 * Shows a popup that asks the server for the ambassadors available to the human player's
 * civilization and lists each one as a tappable row in a vertical scroll list. Showing the page
 * calls FillAmbassadorEntries, which turns on a spinner, clears the list and sends an asynchronous
 * request. GotAmbassadors is the callback that builds one FAmbassadorSlot per result, lays the
 * list out again and removes the spinner. Tapping a row stores that ambassador in
 * FServer.Ambassador.Selected and closes the page. The layout sizes are static fields that the
 * constructor derives from mDialogSize.
 */
using System;
using System.Collections.Generic;
using Valleza.Server;
using Valleza.Server.Data;
using UnityEngine;

/// <summary>
/// One row of the scroll list, showing an ambassador's level star, card visual and player name on a
/// button background that spans the whole row.
/// </summary>
public class FAmbassadorSlot : FUIScrollListItem
{
    protected FUIButton mBackground;
    protected FUIVisualText mLevel;
    protected FNode mVisual;
    protected FLabel mName;
    protected FAvailableAmbassador mAmbassador;
    /// <summary>
    /// Holds a single callback that is assigned, not added to, in Initialize, so initializing the
    /// row again replaces the earlier callback.
    /// </summary>
    protected event Action<FAvailableAmbassador> SelectedAmbassadorEvent;
    
    
    public FAvailableAmbassador Ambassador
    {
        get
        {
            return this.mAmbassador;
        }
    }

    /// <summary>
    /// The ambassador and callback are stored before validation, so a rejected row still keeps
    /// them. Returns false for a null ambassador or an invalid card name, and GotAmbassadors only
    /// adds the row to the list when this returns true.
    /// </summary>
    public bool Initialize(FAvailableAmbassador ambassador, Vector2 size, Action<FAvailableAmbassador> theEvent)
    {
        base.Initialize();
        
        mAmbassador = ambassador;
        SelectedAmbassadorEvent = theEvent;

        if (ambassador == null)
        {
            return false;
        }

        if (!FUtil.Valid(ambassador.CardName))
        {
            return false;
        }

        FCard card = FApp.CardManager.GetCard(ambassador.CardName);

        if (this.mBackground == null)
        {
            this.mBackground = new FUIButton();
            this.mBackground.SetBackground("VectorBox04.png");
            // Removing the handler before adding it keeps at most one HandleSlotButton
            // subscription on the button.
            this.mBackground.HandleRelease -= this.HandleSlotButton;
            this.mBackground.HandleRelease += this.HandleSlotButton;
        }
        this.mBackground.AddSimpleConstraintX(size.x, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.ScaleBoth);
        this.mBackground.AddSimpleConstraintY(size.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.ScaleBoth);
        base.AddChild(this.mBackground);

        // Add Level
        float levelSize = 70f;
        float pointSize = 48f;
        float visualSize = 100f;
        // The name column gets whatever width the level, visual and margins leave. With the
        // default sizes the entry is 532 wide, so this gives 532 - 70 - 100 - 50 = 312.
        float storeSize =  size.x - levelSize - visualSize - 50;

        // The level number is computed from the ambassador's XP only when the star node is first
        // created, and its constraints are added again on every call.
        if (this.mLevel == null)
        {
            int amount = card.GetLevelForXP(ambassador.XP);

            this.mLevel = new FUIVisualText("AmbassadorLevel");
            this.mLevel.SetBackground("CardStar.png");
            this.mLevel.SetText(amount.ToString(), FHUD.DefaultStrokeFontStyle, pointSize);
            this.mLevel.SetTextColor(Color.white);
            this.mLevel.JustifyText(levelSize, pointSize + 4f, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.Sides.Middle, FNode.Sides.Middle, 0f);
        }
        this.mLevel.AddSimpleConstraintX(levelSize, null, FNode.Sides.Left, FNode.Sides.Left, 20f, FNode.ScaleControls.ScaleBoth);
        this.mLevel.AddSimpleConstraintY(levelSize, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.ScaleBoth);
        this.mBackground.AddChild(this.mLevel);

        // Add Visual
        if (this.mVisual != null)
        {
            this.mVisual.StopAllActions();
            FVisualDefinition.ReleaseNode(this.mVisual);
            this.mVisual = null;
        }
        if (this.mVisual == null)
        {
            FVisualInfo visual = card.VisualInfo;

            // Get visual node
            this.mVisual = card.ItemType.CreateVisual(null, visual.Size);

            // CreateVisual may return null, and in that case the row simply has no visual.
            if (this.mVisual != null)
            {
                // The card's YOffset is scaled by the 100-unit visual size and then lowered by 20.
                // For example, a YOffset of 0.5 gives 0.5 * 100 - 20 = 30.
                float offset = visual.YOffset * visualSize - 20f;
                // The visual is positioned relative to the level star with a 10-unit gap, so it
                // depends on mLevel having been set up first.
                this.mVisual.AddSimpleConstraintX(visualSize, this.mLevel, FNode.Sides.Right, FNode.Sides.Left, 10f, FNode.ScaleControls.ScaleBoth);
                this.mVisual.AddSimpleConstraintY(visualSize, null, FNode.Sides.Middle, FNode.Sides.Middle, offset, FNode.ScaleControls.ScaleBoth);
                this.mBackground.AddChild(this.mVisual);
            }
        }

        // Add name
        if (this.mName == null)
        {
            this.mName = new FLabel(FHUD.DefaultFontStyle, string.Empty, 32f);
            this.mName.Color = Color.black;
            this.mName.Justify(FNode.Sides.Left, FNode.Sides.Middle);
        }
        string str = ambassador.Player.UserName;
        // A null or empty user name falls back to the localized "Anonymous" string.
        if (string.IsNullOrEmpty(str))
        {
            str = FLoc.GetString("Anonymous", false);
        }
        this.mName.Text = str;
        // The name is anchored to the row's right edge with a 10-unit inset, using the remaining
        // width computed in storeSize.
        this.mName.AddSimpleConstraintX(storeSize, null, FNode.Sides.Right, FNode.Sides.Right, -10f, FNode.ScaleControls.ScaleBoth);
        this.mName.AddSimpleConstraintY(size.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.ScaleBoth);
        this.mBackground.AddChild(this.mName);

        this.HandleResize();
        return true;
    }
    
    /// <summary>
    /// The selection callback runs before the page is closed, and the close goes through
    /// FApp.HUD.PagePickAmbassador rather than through a direct reference to the page.
    /// </summary>
    protected void HandleSlotButton(FUIButton button, FTouch touch)
    {
        if (this.SelectedAmbassadorEvent != null)
        {
            this.SelectedAmbassadorEvent(this.mAmbassador);
        }
        FApp.HUD.PagePickAmbassador.Close();
    }
}

public class FPagePickAmbassador : FUIPage
{
    /// <summary>
    /// This is the base size from which the constructor derives the panel, scroll and entry sizes.
    /// </summary>
    protected static Vector2 mDialogSize = new Vector2(600f, 690f);

    protected static float mEntryBorderSize = 8f;

    protected FSprite mSpinner;

    protected FUICollider mBackgroundCollider;

    protected FNode mDialog;

    protected FSlicedSprite mBackground;

    protected FSlicedSprite mListBackground;

    protected FLabel mTitle;

    protected float mRequestPointSize = 40f;

    protected Color mRequestColor = Color.white;

    protected float mRequestDetailsPointSize = 24f;

    protected float mTabHeight = 48f;

    protected Color mRequestDetailsColor = Color.grey;

    protected FUIScrollList mEntryList;

    /// <summary>
    /// These static fields are set in the constructor and are then shared by every instance.
    /// </summary>
    protected static Vector2 mPanelSize;

    protected static Vector2 mScrollSize;

    protected static Vector2 mEntrySize;

    protected static Vector2 mBackgroundSize;

    protected FNode mPanel;

    protected FNode mPanelDarkenNode;

    protected FLabel mListNothingToSee;

    protected FUIButton mCancelButton;

    protected int mCurrentUserIndex = -1;
    
    public Vector2 EntrySize
    {
        get
        {
            return mEntrySize;
        }
    }

    public float EntryBorderSize
    {
        get
        {
            return mEntryBorderSize;
        }
    }

    public Vector2 BackgroundSize
    {
        get
        {
            return mBackgroundSize;
        }
    }
    
    
    /// <summary>
    /// With a 600x690 dialog, the panel is 572x546, the scroll area is 552x526, each entry is
    /// 532x132 and the background is 552x128 (132 minus half of the 8-unit border).
    /// </summary>
    public FPagePickAmbassador() : base("PagePickAmbassador")
    {
        mPanelSize = new Vector2(mDialogSize.x - 28f, mDialogSize.y - 144f);
        mScrollSize = new Vector2(mPanelSize.x - 20f, mPanelSize.y - 20f);
        mEntrySize = new Vector2(mScrollSize.x - 20f, 132f);
        mBackgroundSize = new Vector2(mScrollSize.x, mEntrySize.y - mEntryBorderSize / 2f);
    }

    public override void Initialize()
    {
        base.Initialize();

        this.TransitionDialogInTime = 0.25f;
        this.TransitionDialogOutTime = 0.25f;
        this.TransitionStyle = TransitionStyles.Position;
        this.TransitionInPosition = new Vector2(0, 0);
        // The dialog slides in to the centre and slides out to a point half a screen height plus
        // 400 units below it.
        this.TransitionOutPosition = new Vector2(0, -Futile.Screen.HalfHeight - 400.0f);

        this.Layout(FNode.LayoutStyles.OparationBottom);
    }
    
    /// <summary>
    /// Each node is created only once, while its constraints are applied and it is added to its
    /// parent again on every Layout call.
    /// </summary>
    public override void Layout(FNode.LayoutStyles style)
    {
        base.Layout(style);
        
        #region Cancel collider
        // A collider that covers the whole screen sits behind the dialog, and pressing it clears
        // all popups.
        if (this.mBackgroundCollider == null)
        {
            this.mBackgroundCollider = new FUICollider("PickAmbassadorCollider");
            this.mBackgroundCollider.SignalPress -= this.HandleBackgroundTapStart;
            this.mBackgroundCollider.SignalPress += this.HandleBackgroundTapStart;
        }
        this.mBackgroundCollider.SetSize(Futile.Screen.Width, Futile.Screen.Height);
        this.mBackgroundCollider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.ScaleBoth);
        this.mBackgroundCollider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.ScaleBoth);
         base.AddChild(this.mBackgroundCollider);
        #endregion
        #region Dialog
        if (this.mDialog == null)
        {
            this.mDialog = new FNode("PickAmbassadorDialog");
        }
        this.mDialog.AddSimpleConstraintX(mDialogSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.ScaleBoth);
        this.mDialog.AddSimpleConstraintY(mDialogSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.ScaleBoth);
         base.AddChild(this.mDialog);
        if (this.mBackground == null)
        {
            this.mBackground = new FSlicedSprite("PickAmbassadorBackground", "VectorBox01.png");
        }
        this.mBackground.AddSimpleConstraintX(mDialogSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.ScaleBoth);
        this.mBackground.AddSimpleConstraintY(mDialogSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.ScaleBoth);
        this.mDialog.AddChild(this.mBackground);

        if (mTitle == null)
        {
            mTitle = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("PickAmbassador.Title"), 48f);
        }
        mTitle.AddSimpleConstraintX(mDialogSize.x - 48, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.ScaleBoth);
        mTitle.AddSimpleConstraintY(58f, null, FNode.Sides.Top, FNode.Sides.Top, -24f, FNode.ScaleControls.ScaleBoth);
        this.mDialog.AddChild(mTitle);

        if (this.mPanel == null)
        {
            this.mPanel = new FNode("Panel");
        }
        if (this.mPanelDarkenNode == null)
        {
            this.mPanelDarkenNode = new FNode("PanelDarkenNode");
        }
        
        this.mPanel.AddSimpleConstraintX(mPanelSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.ScaleBoth);
        // The panel is positioned relative to the title and offset by the 48-unit tab height.
        this.mPanel.AddSimpleConstraintY(mPanelSize.y, this.mTitle, FNode.Sides.Bottom, FNode.Sides.Top, -this.mTabHeight, FNode.ScaleControls.ScaleBoth);
        this.mPanelDarkenNode.AddSimpleConstraintX(mPanelSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.ScaleBoth);
        this.mPanelDarkenNode.AddSimpleConstraintY(mPanelSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.ScaleBoth);
        this.mDialog.AddChild(this.mPanel);
        this.mPanel.AddChild(this.mPanelDarkenNode);
        if (this.mListBackground == null)
        {
            this.mListBackground = new FSlicedSprite("ButtonInternal.png");
            this.mListBackground.Color = FUtil.FromHex(this.Color, "D2F9F5");
        }
        this.mListBackground.AddSimpleConstraintX(mPanelSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.ScaleBoth);
        // The list background and the empty-list label both fill the panel and sit inside the
        // darken node beneath the scroll list.
        this.mListBackground.AddSimpleConstraintY(mPanelSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 0f, FNode.ScaleControls.ScaleBoth);
        this.mPanelDarkenNode.AddChild(this.mListBackground);
        if (this.mListNothingToSee == null)
        {
            this.mListNothingToSee = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("PickAmbassador.NothingInList"), 36f);
            this.mListNothingToSee.Color = FLoc.GetFontColor("PageUpgrades.ItemDesc", FUtil.FromHex(this.Color, "BD742A"));
            this.mListNothingToSee.ClipAndWrap(true);
        }
        this.mListNothingToSee.AddSimpleConstraintX(mPanelSize.x - 32f, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.ScaleBoth);
        this.mListNothingToSee.AddSimpleConstraintY(mPanelSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 0f, FNode.ScaleControls.ScaleBoth);
        this.mPanelDarkenNode.AddChild(this.mListNothingToSee);
        Vector2 entrySizeWithAFullRow = this.EntrySize;
        // The scroll list is initialized only when it is first created, but its vertical layout is
        // refreshed on every Layout call.
        if (this.mEntryList == null)
        {
            this.mEntryList = new FUIScrollList("RequestList");
            this.mEntryList.Initialize(mScrollSize, entrySizeWithAFullRow);
        }
        this.mEntryList.AddSimpleConstraintX(mScrollSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.ScaleBoth);
        this.mEntryList.AddSimpleConstraintY(mScrollSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 10f, FNode.ScaleControls.ScaleBoth);
        this.mPanel.AddChild(this.mEntryList);
        this.mEntryList.LayoutVertical(mScrollSize, entrySizeWithAFullRow);
        this.mEntryList.HandleResize();
        // Clipping keeps rows that scroll past the panel edges from drawing outside it.
        this.mEntryList.ClipToExtents = true;
        if (this.mCancelButton == null)
        {
            this.mCancelButton = new FUIButton("PickAmbassadorCancelbutton");
            // The collider is scaled by 2 in each direction so the 56-unit cross is easier to tap.
            this.mCancelButton.SetColliderSizeScale(2f,2f);
            this.mCancelButton.SetBackground("Crossmark.png");
            this.mCancelButton.HandleRelease -= this.HandleCancelButtonRelease;
            this.mCancelButton.HandleRelease += this.HandleCancelButtonRelease;
        }
        this.mCancelButton.AddSimpleConstraintX(56f, null, FNode.Sides.Left, FNode.Sides.Left, 16f, FNode.ScaleControls.ScaleBoth);
        this.mCancelButton.AddSimpleConstraintY(56f, null, FNode.Sides.Top, FNode.Sides.Top, -16f, FNode.ScaleControls.ScaleBoth);
        this.mDialog.AddChild(this.mCancelButton);
        #endregion
        this.HandleResize();
    }

    /// <summary>
    /// The sprite rotates 360 degrees every 1.5 seconds, and the repeat count of -1 keeps it
    /// rotating. It sits at the centre of the dialog.
    /// </summary>
    protected void TurnOnSpinner()
    {
        if (this.mSpinner == null)
        {
            this.mSpinner = new FSprite("UIGear.png");
            this.mSpinner.AddAction(new FNodeActionRepeat( -1, new FNodeActionTweenPropertyByFloat(1.5f, "Rotation", 360f)));
        }
        this.mSpinner.AddSimpleConstraintX(64f, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.ScaleBoth);
        this.mSpinner.AddSimpleConstraintY(64f, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.ScaleBoth);
        this.mDialog.AddChild(this.mSpinner);
    }

    /// <summary>
    /// The spinner is removed and set to null, so the next TurnOnSpinner builds a new sprite. The
    /// dialog's children are resized only when fromTimeout is true.
    /// </summary>
    protected void TurnOffSpinner(bool fromTimeout = false)
    {
        if (this.mSpinner == null)
        {
            return;
        }
        this.mSpinner.RemoveFromContainer();
        this.mSpinner = null;
        if (fromTimeout)
        {
            mDialog.ResizeChildren();
        }
    }

    /// <summary>
    /// The list is emptied before the request so that rows from an earlier opening are not shown
    /// alongside the new results. The results arrive later in GotAmbassadors.
    /// </summary>
    protected void FillAmbassadorEntries()
    {
        this.TurnOnSpinner();
        this.mEntryList.RemoveItems(true);

        // Get civ name
        string civName = FApp.HUD.PagePreGame.GetHumanCiv().Name;

        // Get available ambassadors
        FServer.Ambassador.GetAvailable(civName, FConfig.AvailableAmbassadorMenuLimit, GotAmbassadors);
    }

    /// <summary>
    /// A null or empty result shows the empty-list label. Otherwise a slot is built for each entry,
    /// and entries whose Initialize returns false are skipped. The spinner is turned off in both
    /// cases.
    /// </summary>
    public void GotAmbassadors(List<FAvailableAmbassador> ambassadors)
    {
        if (ambassadors == null || ambassadors.Count == 0)
        {
            this.mListNothingToSee.Visible = true;
        }
        else
        {
            this.mListNothingToSee.Visible = false;

            foreach (FAvailableAmbassador ambassador in ambassadors)
            {
                FAmbassadorSlot slot = new FAmbassadorSlot();
                // The callback passed to each slot writes the chosen ambassador to
                // FServer.Ambassador.Selected.
                if (slot.Initialize(ambassador, mEntrySize, (picked) => { FServer.Ambassador.Selected = picked; }))
                {
                    this.mEntryList.AddItem(slot);
                }
            }
            // The list is laid out again only after all rows have been added, and the scroll
            // position is reset once that layout is done.
            this.mEntryList.LayoutVertical(mScrollSize, mEntrySize);
            this.mEntryList.HandleResize();
            this.UpdateScrollPosition();
        }
        this.TurnOffSpinner(false);
    }

    
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // The empty-list label stays hidden while the request is pending, and GotAmbassadors
        // decides whether it appears.
        this.mListNothingToSee.Visible = false;
        this.FillAmbassadorEntries();
        this.UpdateScrollPosition();
        
        FApp.SoundManager.PlaySoundSet("UI_VO_Slide_In");
        this.TransitionIn(this.mDialog);
    }

    protected void UpdateScrollPosition()
    {
        // The list scrolls to its maximum X and minimum Y extents.
        this.mEntryList.SetScrollPosition(new Vector2(this.mEntryList.MaxScrollX, this.mEntryList.MinScrollY));
    }

    /// <summary>
    /// Plays the slide-out sound and starts the dialog's own transition before the base page
    /// transition runs. Close, the cancel button and the Android back button all go through this
    /// method.
    /// </summary>
    public override bool TransitionOut()
    {
        FApp.SoundManager.PlaySoundSet("UI_VO_Slide_Out");
        this.TransitionOut(this.mDialog);
        return base.TransitionOut();
    }

    public void Close()
    {
        this.TransitionOut();
    }

    protected void HandleCancelButtonRelease(FUIButton button, FTouch touch)
    {
        this.TransitionOut();
    }

    /// <summary>
    /// A tap outside the dialog closes every popup through the HUD, without running this page's
    /// TransitionOut.
    /// </summary>
    protected void HandleBackgroundTapStart(FUICollider button, FTouch touch)
    {
        FApp.HUD.ClearPopups(null, false);
    }

    /// <summary>
    /// Starts the slide-out transition and returns true.
    /// </summary>
    public override bool HandleAndroidBackButton()
    {
        this.TransitionOut();
        return true;
    }
}
