/*
 * Shows the outcome of one attack in a popup: which defender cards and buildings were lost, and
 * which attacking cards took part. Initialize sets the transition timings and calls Layout, which
 * creates each node on first use and re-applies its constraints on every later call. SetupData
 * stores the attack record and calls Refresh, which rebuilds both lists through AddAttackInfos;
 * HandleAddedToStage refreshes again before fading the dialog in. The lists stay empty until both
 * the data and the scroll lists exist. A press anywhere on the full-screen touch collider closes
 * the page.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Page showing the details of an attack.
/// </summary>
public class FPageAttackDetails : FUIPage
{
    protected FNode mDialog;                        // Contains any dialog components

    // Touch collider that swallows all events and closes the page if pressed.
    protected FUICollider mTouchCollider;           

    // Component that collects touch events and cancels transitions if pressed.
    protected FUICollider mDialogCollider;          

    protected FSlicedSprite mDetailBackground;      // Selectable background for the content area

    protected FLabel mTitle;                        // Title text

    // Defender items
    protected FLabel mDefenderTitle;                // Label indicating information displayed
    protected FSlicedSprite mDefenderBG;            // Bg behind the info area
    protected FUIScrollList mDefenderInfoList;      // Info panel with card portrait and information

    // Attacker items
    protected FLabel mAttackerTitle;                // Label indicating information displayed
    protected FSlicedSprite mAttackerBG;            // Bg behind the info area
    protected FUIScrollList mAttackerInfoList;      // Info panel with card portrait and information

    /// <summary>
    /// The data set about the attack to display the details of.
    /// </summary>
    protected FPageEvents.AttackEntryData mAttackData;

    /// <summary>
    /// Shared by the dialog collider and the background, and used to size the title (650 * 0.7 =
    /// 455 wide) and both lists (650 * 0.9 = 585 wide).
    /// </summary>
    protected static Vector2 cDialogSize = new Vector2(650, 480);

    protected static float cTitleFontSize = 48;
    protected static float cDetailFontSize = 30;
    
    /// <summary>
    /// Each slot is a 120x120 square, and each list is exactly one slot tall, so slots run in a
    /// single horizontal row.
    /// </summary>
    protected static Vector2 cInfoPanelItemSize = new Vector2(120, 120);
    /// <summary>
    /// Computed in Layout as 585x120 from cDialogSize and cInfoPanelItemSize, then reused by
    /// AddAttackInfos when it lays out the lists.
    /// </summary>
    protected Vector2 mListSize;

    /// <summary>
    /// These track the slots placed in each scroll list and are cleared together with that list, so
    /// each holds the same entries as its list.
    /// </summary>
    protected List<FAttackDetailInfoSlot> mDefenderSlotItems = new List<FAttackDetailInfoSlot>();
    protected List<FAttackDetailInfoSlot> mAttackerSlotItems = new List<FAttackDetailInfoSlot>();

    public FPageAttackDetails() : base("PageAttackDetail") { }

    /// <summary>
    /// Initialize the instance of this page.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        TransitionDialogInTime = 0.5f;
        TransitionDialogOutTime = 0.35f;
        TransitionFadeInTime = 0.25f;
        TransitionFadeOutTime = 0.2f;
        TransitionStyle = TransitionStyles.ScalePosition;
        DarkenLowerPages = true;
        
        // Builds every component here, so the lists exist before SetupData or Refresh call
        // AddAttackInfos. Until then, that method returns without doing anything.
        Layout(LayoutStyles.MonkeyUp);
    }

    /// <summary>
    /// Recalculate the size and position of the components of this page.
    /// </summary>
    public override void Layout(LayoutStyles style)
    {
        base.Layout(style);

        float width = Futile.Screen.Width;
        float height = Futile.Screen.Height;
        // The page node itself fills the screen, and every centred child below is positioned
        // against it.
        AddSimpleConstraintX(width, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.NONE);
        AddSimpleConstraintY(height, null, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y, 0.0f, FNode.ScaleControls.NONE);

        // Layout can run more than once, so each component is created only when its field is null.
        // Later calls just re-apply its size and constraints.
        if (mTouchCollider == null)
        {
            mTouchCollider = new FUICollider("DetailsTouchCollider", false);
            // Removing the handler before adding it means it is subscribed only once, however many
            // times this code runs.
            mTouchCollider.SignalPress -= HandleTouch;
            mTouchCollider.SignalPress += HandleTouch;
        }
        // Covers the whole screen, so a press anywhere not taken by a node above it reaches
        // HandleTouch and closes the page.
        mTouchCollider.SetSize(Mathf.FloorToInt(width), Mathf.FloorToInt(height));
        mTouchCollider.AddSimpleConstraintX(width, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.NONE);
        mTouchCollider.AddSimpleConstraintY(height, null, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y, 0.0f, FNode.ScaleControls.NONE);
        AddChild(mTouchCollider);

        if (mDialogCollider == null)
        {
            mDialogCollider = new FUICollider("DetailsDialogCollider", false);
        }
        // Matches the 650x480 background exactly. No handler is attached to it in this class.
        mDialogCollider.SetSize(Mathf.FloorToInt(cDialogSize.x), Mathf.FloorToInt(cDialogSize.y));
        mDialogCollider.AddSimpleConstraintX(cDialogSize.x, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.NONE);
        mDialogCollider.AddSimpleConstraintY(cDialogSize.y, null, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y, 0.0f, FNode.ScaleControls.NONE);
        AddChild(mDialogCollider);

        if (mDialog == null)
        {
            mDialog = new FNode("BuildingDetailDialog");
        }
        mDialog.AddSimpleConstraintX(width, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.NONE);
        mDialog.AddSimpleConstraintY(height, null, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y, 0.0f, FNode.ScaleControls.NONE);
        AddChild(mDialog);

        if (mDetailBackground == null)
        {
            mDetailBackground = new FSlicedSprite("BuildingBG", "VectorBox06.png");
        }
        mDetailBackground.AddSimpleConstraintX(cDialogSize.x, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.NONE);
        mDetailBackground.AddSimpleConstraintY(cDialogSize.y, null, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y, 0.0f, FNode.ScaleControls.NONE);
        mDialog.AddChild(mDetailBackground);

        if (mTitle == null)
        {
            mTitle = new FLabel(FHUD.DefaultTitleFontStyle, FLoc.GetString("AttackDetails.Title"), cTitleFontSize);
        }
        // The title is 455 wide and 57.6 tall (48 * 1.2), with its top placed 20 below the top of
        // the background.
        mTitle.AddSimpleConstraintX(cDialogSize.x * 0.7f, mDetailBackground, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.NONE);
        mTitle.AddSimpleConstraintY(cTitleFontSize * 1.2f, mDetailBackground, FNode.Sides.TOP, FNode.Sides.TOP, -20.0f, FNode.ScaleControls.NONE);
        mDialog.AddChild(mTitle);

        // Info list
        mListSize = new Vector2(cDialogSize.x * 0.9f, cInfoPanelItemSize.y);

        // Defender
        if (mDefenderTitle == null)
        {
            mDefenderTitle = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("AttackDetails.Defender.Title"), cDetailFontSize);
            mDefenderTitle.JustificationX = FNode.Sides.LEFT;
        }
        mDefenderTitle.AddSimpleConstraintX(mListSize.x, mDetailBackground, FNode.Sides.LEFT, FNode.Sides.LEFT, 30.0f, FNode.ScaleControls.NONE);
        // The defender heading's top sits 20 below the title's bottom. Its width equals the list
        // width, and it is inset 30 from the background's left edge.
        mDefenderTitle.AddSimpleConstraintY(cDetailFontSize * 1.2f, mTitle, FNode.Sides.BOTTOM, FNode.Sides.TOP, -20.0f, FNode.ScaleControls.NONE);
        mDialog.AddChild(mDefenderTitle);

        if (mDefenderBG == null)
        {
            mDefenderBG = new FSlicedSprite("PortraitBG", "WhiteBlock.png");
            mDefenderBG.Color = FUtil.FromHex(Color, "252525");
        }
        // The backing block is 10 larger than the list in each direction (595x130), and the list
        // is centred on it, which leaves a 5 margin on every side.
        mDefenderBG.AddSimpleConstraintX(mListSize.x + 10, mDetailBackground, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.NONE);
        mDefenderBG.AddSimpleConstraintY(mListSize.y + 10, mDefenderTitle, FNode.Sides.BOTTOM, FNode.Sides.TOP, -10.0f, FNode.ScaleControls.NONE);
        mDialog.AddChild(mDefenderBG);

        if (mDefenderInfoList == null)
        {
            mDefenderInfoList = new FUIScrollList("InfoList");
            mDefenderInfoList.Initialize(mListSize, cInfoPanelItemSize);
        }
        mDefenderInfoList.AddSimpleConstraintX(mListSize.x, mDefenderBG, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.NONE);
        mDefenderInfoList.AddSimpleConstraintY(mListSize.y, mDefenderBG, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y, 0.0f, FNode.ScaleControls.NONE);
        mDialog.AddChild(mDefenderInfoList);
        mDefenderInfoList.CanScrollX = true;
        mDefenderInfoList.CanScrollY = false;
        mDefenderInfoList.ClipToExtents = true;

        // Attacker
        if (mAttackerTitle == null)
        {
            mAttackerTitle = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("AttackDetails.Attacker.Title"), cDetailFontSize);
            mAttackerTitle.JustificationX = FNode.Sides.LEFT;
        }
        // The attacker heading shares the defender heading's left edge and starts 20 below the
        // bottom of the defender list.
        mAttackerTitle.AddSimpleConstraintX(mListSize.x, mDefenderTitle, FNode.Sides.LEFT, FNode.Sides.LEFT, 0.0f, FNode.ScaleControls.NONE);
        mAttackerTitle.AddSimpleConstraintY(cDetailFontSize * 1.2f, mDefenderInfoList, FNode.Sides.BOTTOM, FNode.Sides.TOP, -20.0f, FNode.ScaleControls.NONE);
        mDialog.AddChild(mAttackerTitle);

        if (mAttackerBG == null)
        {
            mAttackerBG = new FSlicedSprite("PortraitBG", "WhiteBlock.png");
            mAttackerBG.Color = FUtil.FromHex(Color, "252525");
        }
        // Unlike the defender backing, this one is centred on the page node rather than on
        // mDetailBackground.
        mAttackerBG.AddSimpleConstraintX(mListSize.x + 10, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.NONE);
        mAttackerBG.AddSimpleConstraintY(mListSize.y + 10, mAttackerTitle, FNode.Sides.BOTTOM, FNode.Sides.TOP, -10.0f, FNode.ScaleControls.NONE);
        mDialog.AddChild(mAttackerBG);

        if (mAttackerInfoList == null)
        {
            mAttackerInfoList = new FUIScrollList("InfoList");
            mAttackerInfoList.Initialize(mListSize, cInfoPanelItemSize);
        }
        mAttackerInfoList.AddSimpleConstraintX(mListSize.x, mAttackerBG, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f, FNode.ScaleControls.NONE);
        mAttackerInfoList.AddSimpleConstraintY(mListSize.y, mAttackerBG, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y, 0.0f, FNode.ScaleControls.NONE);
        mDialog.AddChild(mAttackerInfoList);
        mAttackerInfoList.CanScrollX = true;
        mAttackerInfoList.CanScrollY = false;
        mAttackerInfoList.ClipToExtents = true;
    }

    /// <summary>
    /// Set the attack to display details about.
    /// </summary>
    /// <param name="data">The attack to display the details of.</param>
    public void SetupData(FPageEvents.AttackEntryData data)
    {
        mAttackData = data;
        Refresh();
    }

    /// <summary>
    /// Called when this UIPage has appeared onstage, or any time one of the visible properties of the page is changing such as language.
    /// </summary>
    public override void Refresh()
    {
        base.Refresh();
        AddAttackInfos();
    }

    /// <summary>
    /// Fill the defender and attacker lists from the attack report.
    /// </summary>
    protected void AddAttackInfos()
    {
        // SetupData can run before Layout has built the lists, and Refresh can run with no data
        // set. In either case nothing is touched.
        if (mAttackData == null || mDefenderInfoList == null || mAttackerInfoList == null)
        {
            return;
        }

        if (mDefenderSlotItems == null)
        {
            mDefenderSlotItems = new List<FAttackDetailInfoSlot>();
        }
        if (mAttackerSlotItems == null)
        {
            mAttackerSlotItems = new List<FAttackDetailInfoSlot>();
        }

        // Clear the previous entries
        mDefenderInfoList.RemoveItems(true);
        mDefenderSlotItems.Clear();
        mAttackerInfoList.RemoveItems(true);
        mAttackerSlotItems.Clear();

        if (mAttackData.report.DeadDefenders != null)
        {
            for (int i = 0; i < mAttackData.report.DeadDefenders.Count; ++i)
            {
                // DeadDefenders holds card ids. Any id that CardManager cannot resolve is skipped.
                // Each card gets its own slot with count 1, which shows no number, and its icon is
                // not tinted.
                FCard dead = FApp.CardManager.GetCard(mAttackData.report.DeadDefenders[i]);
                if (dead != null)
                {
                    FAttackDetailInfoSlot slot = new FAttackDetailInfoSlot();
                    slot.Init(cInfoPanelItemSize, dead.Name, dead.ItemType.Icon, 1, false);
                    mDefenderSlotItems.Add(slot);
                    mDefenderInfoList.AddItem(slot);
                }
            }
        }
        if (mAttackData.report.DeadBuildings != null)
        {
            // DeadBuildings maps a defense key to how many were destroyed, and unknown keys are
            // skipped. The slot shows a number only when the count is above 1: a value of 3 shows
            // "3", while a value of 1 shows nothing.
            foreach (KeyValuePair<string, int> bldg in mAttackData.report.DeadBuildings)
            {
                FDefense defense;
                if (FApp.DefenseManager.GetDefense(bldg.Key, out defense))
                {
                    FAttackDetailInfoSlot slot = new FAttackDetailInfoSlot();
                    slot.Init(cInfoPanelItemSize, defense.Name, defense.Icon, bldg.Value, false);
                    mDefenderSlotItems.Add(slot);
                    mDefenderInfoList.AddItem(slot);
                }
            }
        }
        // Layout runs once, after all defender slots (cards first, then buildings) have been
        // added.
        mDefenderInfoList.LayoutHorizontal(mListSize, cInfoPanelItemSize);
        mDefenderInfoList.ResizeChildren();

        if (mAttackData.report.Attackers != null)
        {
            // The bool is passed to the slot negated, so an attacker whose value is false gets the
            // red-tinted icon. For example, {"id": false} produces a red icon and {"id": true} a
            // white one.
            foreach (KeyValuePair<string, bool> dead in mAttackData.report.Attackers)
            {
                FCard crd = FApp.CardManager.GetCard(dead.Key);
                if (crd != null)
                {
                    FAttackDetailInfoSlot slot = new FAttackDetailInfoSlot();
                    slot.Init(cInfoPanelItemSize, crd.Name, crd.ItemType.Icon, 1, !dead.Value);
                    mAttackerSlotItems.Add(slot);
                    mAttackerInfoList.AddItem(slot);
                }
            }
        }
        mAttackerInfoList.LayoutHorizontal(mListSize, cInfoPanelItemSize);
        mAttackerInfoList.ResizeChildren();

        // Resize the dialog to fit the contents
        ResizeChildren();
    }

    /// <summary>
    /// Called when a page has had its transition in
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // Rebuilds the lists before the dialog starts its transition, so the dialog appears with
        // its current contents.
        Refresh();
        TransitionIn(mDialog);
        FApp.SoundManager.PlaySoundSet("UI_Card_Info");
    }

    /// <summary>
    /// Called when the popuppage is being removed from stage.
    /// </summary>
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        // Plays the same sound set used when the page is added to the stage.
        FApp.SoundManager.PlaySoundSet("UI_Card_Info");
    }

    /// <summary>
    /// Close the page when the user touches outside the dialog.
    /// </summary>
    /// <param name="collider">FUICollider</param>
    /// <param name="touch">Current touch event</param>
    protected void HandleTouch(FUICollider collider, FTouch touch)
    {
        // Only mTouchCollider is subscribed to this handler, so any press on that full-screen
        // collider dismisses the dialog.
        TransitionOut(mDialog);
    }
}
