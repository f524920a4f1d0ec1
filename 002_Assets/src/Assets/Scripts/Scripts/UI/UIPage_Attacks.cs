/*
 * Shows a modal dialog listing attack reports in a scroll list, with one tab per data set.
 * Initialize and HandleAddedToStage both rebuild the data sets and call Layout. Layout creates
 * each missing widget once, reapplies constraints every time, and rebuilds the tab buttons from
 * the current data sets. FillAttackEntries shows a spinner, asks the selected data set for reports
 * through a callback, and rebuilds the list entries; a tab press changes mCurrentDataSet and
 * refills. The cross button and the Android back button slide the dialog out, and leaving the
 * stage clears the player's new-attacks flag.
 */
using System;
using System.Collections.Generic;
using Valleza.Server;
using Valleza.Server.Data;
using UnityEngine;

public class FPageAttacks : FUIPage
{
  /// <summary>
  /// Static and clamped in place by the constructor, so a width reduced on a narrow screen stays
  /// reduced for every later instance.
  /// </summary>
  protected static Vector2 mDialogSize = new Vector2(900f, 690f);
  /// <summary>
  /// Derived from mDialogSize in the constructor and shared by all instances and by entries that
  /// read them through the properties below.
  /// </summary>
  protected static Vector2 mPanelSize;
  protected static Vector2 mScrollSize;
  protected static Vector2 mEntrySize;
  protected static float mEntryBorderSize = 8f;
  protected static Vector2 mBackgroundSize;
  protected List<FUIAttackEntry> mEntries = new List<FUIAttackEntry>();
  protected FSprite mSpinner;
  protected FUICollider mBackgroundCollider;
  protected FNode mDialog;
  protected FSlicedSprite mBackground;
  protected FSlicedSprite mListBackground;
  protected FMapLevelGridTiledSprite mTopPattern;
  protected FLabel mTitle;
  protected FUIScrollList mEntryList;
  protected List<FUIButton> mTabs;
  protected FNode mPanel;
  protected FNode mPanelDarkenNode;
  protected FLabel mListNothingToSee;
  protected FUIButton mCancelButton;
  protected float mRequestPointSize = 40f;
  protected Color mRequestColor = Color.white;
  protected float mRequestDetailsPointSize = 24f;
  protected float mTabHeight = 48f;
  protected Color mRequestDetailsColor = Color.grey;
  /// <summary>
  /// While true, FillAttackEntries returns without touching the list.
  /// </summary>
  protected bool mLoopingThroughEntries;
  /// <summary>
  /// Index into mDataSets; each tab button carries the same index in its Data.
  /// </summary>
  protected int mCurrentDataSet;
  protected List<FPageAttacks.DataSet> mDataSets;

  /// <summary>
  /// List indexing throws if mDataSets has not been built yet or the index is out of range.
  /// </summary>
  public FPageAttacks.DataSet CurrentDataSet
  {
    get
    {
      return this.mDataSets[this.mCurrentDataSet];
    }
  }

  public Vector2 EntrySize
  {
    get
    {
      return FPageAttacks.mEntrySize;
    }
  }

  public float EntryBorderSize
  {
    get
    {
      return FPageAttacks.mEntryBorderSize;
    }
  }

  public Vector2 BackgroundSize
  {
    get
    {
      return FPageAttacks.mBackgroundSize;
    }
  }

  /// <summary>
  /// Worked sizes for a screen at least 900 wide: dialog 900x690, panel 872x546, scroll area
  /// 852x526, entry 832x132, entry background 852x128 (132 minus half the 8-point border).
  /// </summary>
  public FPageAttacks()
    : base("PageAttacks")
  {
    FPageAttacks.mDialogSize.x = Math.Min(FPageAttacks.mDialogSize.x, Futile.Screen.Width);
    FPageAttacks.mPanelSize = new Vector2(FPageAttacks.mDialogSize.x - 28f, FPageAttacks.mDialogSize.y - 144f);
    FPageAttacks.mScrollSize = new Vector2(FPageAttacks.mPanelSize.x - 20f, FPageAttacks.mPanelSize.y - 20f);
    FPageAttacks.mEntrySize = new Vector2(FPageAttacks.mScrollSize.x - 20f, 132f);
    FPageAttacks.mBackgroundSize = new Vector2(FPageAttacks.mScrollSize.x, FPageAttacks.mEntrySize.y - FPageAttacks.mEntryBorderSize / 2f);
  }

  /// <summary>
  /// The dialog slides between the centre and a point half a screen plus 400 below centre, taking
  /// 0.25 s each way. Data sets must exist before Layout, which divides by their count.
  /// </summary>
  public override void Initialize()
  {
    base.Initialize();
    this.TransitionDialogInTime = 0.25f;
    this.TransitionDialogOutTime = 0.25f;
    this.TransitionStyle = FUIPage.TransitionStyles.Position;
    this.TransitionInPosition = new Vector2(0.0f, 0.0f);
    this.TransitionOutPosition = new Vector2(0.0f, -Futile.Screen.HalfHeight - 400f);
    this.InitDataSets();
    this.Layout(FNode.LayoutStyles.OnScreenCenter);
  }

  /// <summary>
  /// Can be called repeatedly: widgets are built only when missing and constraints are simply
  /// reapplied. Each handler is removed before it is added, so repeated calls leave one
  /// subscription. The collider covers the whole screen so taps outside the dialog reach
  /// HandleBackgroundTapStart.
  /// </summary>
  public override void Layout(FNode.LayoutStyles style)
  {
    base.Layout(style);
    if (this.mBackgroundCollider == null)
    {
      this.mBackgroundCollider = new FUICollider("AttacksCollider", false);
      this.mBackgroundCollider.SignalPress -= this.HandleBackgroundTapStart;
      this.mBackgroundCollider.SignalPress += this.HandleBackgroundTapStart;
    }
    this.mBackgroundCollider.SetSize(Futile.Screen.Width, Futile.Screen.Height);
    this.mBackgroundCollider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Self);
    this.mBackgroundCollider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f, FNode.ScaleControls.Self);
    this.AddChild(this.mBackgroundCollider);
    if (this.mDialog == null)
      this.mDialog = new FNode("AttacksDialog");
    this.mDialog.AddSimpleConstraintX(FPageAttacks.mDialogSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Self);
    this.mDialog.AddSimpleConstraintY(FPageAttacks.mDialogSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f, FNode.ScaleControls.Self);
    this.AddChild(this.mDialog);
    if (this.mBackground == null)
      this.mBackground = new FSlicedSprite("AttacksBackground", "VectorBox06.png", -1f);
    this.mBackground.AddSimpleConstraintX(FPageAttacks.mDialogSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Self);
    this.mBackground.AddSimpleConstraintY(FPageAttacks.mDialogSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f, FNode.ScaleControls.Self);
    this.mDialog.AddChild(this.mBackground);
    if (this.mTitle == null)
      this.mTitle = new FLabel(FHUD.DefaultTitleFontStyle, FLoc.GetString("Attacks.Title", false), 48f);
    this.mTitle.AddSimpleConstraintX(FPageAttacks.mDialogSize.x - 48f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Self);
    this.mTitle.AddSimpleConstraintY(58f, null, FNode.Sides.Top, FNode.Sides.Top, -24f, FNode.ScaleControls.Self);
    this.mDialog.AddChild(this.mTitle);
    if (this.mPanel == null)
      this.mPanel = new FNode("Panel");
    if (this.mPanelDarkenNode == null)
      this.mPanelDarkenNode = new FNode("PanelDarkenNode");
    this.mPanel.AddSimpleConstraintX(FPageAttacks.mPanelSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Self);
    // Placed relative to the title, with the tab height as the gap so the tab row fits between
    // title and list.
    this.mPanel.AddSimpleConstraintY(FPageAttacks.mPanelSize.y, this.mTitle, FNode.Sides.Bottom, FNode.Sides.Top, -this.mTabHeight, FNode.ScaleControls.Self);
    this.mPanelDarkenNode.AddSimpleConstraintX(FPageAttacks.mPanelSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Self);
    this.mPanelDarkenNode.AddSimpleConstraintY(FPageAttacks.mPanelSize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f, FNode.ScaleControls.Self);
    this.mDialog.AddChild(this.mPanel);
    this.mPanel.AddChild(this.mPanelDarkenNode);
    if (this.mListBackground == null)
    {
      this.mListBackground = new FSlicedSprite("VectorBox03.png", -1f);
      this.mListBackground.Color = FUtil.FromHex(this.Color, "D2F9F5");
    }
    this.mListBackground.AddSimpleConstraintX(FPageAttacks.mPanelSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Self);
    this.mListBackground.AddSimpleConstraintY(FPageAttacks.mPanelSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 0.0f, FNode.ScaleControls.Self);
    this.mPanelDarkenNode.AddChild(this.mListBackground);
    if (this.mListNothingToSee == null)
    {
      this.mListNothingToSee = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("Attacks.NothingInList", false), 48f);
      this.mListNothingToSee.Color = FLoc.GetFontColor("PageUpgrades.ItemDesc", FUtil.FromHex(this.Color, "BD742A"));
      this.mListNothingToSee.ClipAndWrap(true);
    }
    this.mListNothingToSee.AddSimpleConstraintX(FPageAttacks.mPanelSize.x - 32f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Self);
    this.mListNothingToSee.AddSimpleConstraintY(FPageAttacks.mPanelSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 0.0f, FNode.ScaleControls.Self);
    this.mPanelDarkenNode.AddChild(this.mListNothingToSee);
    // InitDataSets always adds two sets, so with a 900-wide dialog each tab is 872 / 2 = 436 wide.
    float width = FPageAttacks.mPanelSize.x / this.mDataSets.Count;
    // Old buttons are detached before the list is cleared; otherwise buttons from an earlier
    // layout would stay on screen beside the new ones.
    if (this.mTabs != null)
    {
      for (int index = this.mTabs.Count - 1; index >= 0; --index)
        this.mPanelDarkenNode.RemoveChild(this.mTabs[index]);
      this.mTabs.Clear();
    }
    else
      this.mTabs = new List<FUIButton>();
    for (int index = 0; index < this.mDataSets.Count; ++index)
      this.mTabs.Add(this.mDataSets[index].GetTabButton(index, width, this.HandleTab));
    Vector2 entrySize = this.EntrySize;
    for (int index = 0; index < this.mDataSets.Count; ++index)
    {
      // Tab i starts at i * width from the left, so with two tabs they sit at 0 and 436 and tile
      // the panel width. They overlap the list background's top by 2 points.
      this.mTabs[index].AddSimpleConstraintX(width, null, FNode.Sides.Left, FNode.Sides.Left, index * width, FNode.ScaleControls.Self);
      this.mTabs[index].AddSimpleConstraintY(this.mTabHeight, this.mListBackground, FNode.Sides.Top, FNode.Sides.Bottom, -2f, FNode.ScaleControls.Self);
      this.mPanelDarkenNode.AddChild(this.mTabs[index]);
    }
    if (this.mEntryList == null)
    {
      this.mEntryList = new FUIScrollList("RequestList");
      // Initialized only on creation; later layouts only reapply constraints and call
      // LayoutVertical.
      this.mEntryList.Initialize(FPageAttacks.mScrollSize, entrySize);
    }
    this.mEntryList.AddSimpleConstraintX(FPageAttacks.mScrollSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Self);
    this.mEntryList.AddSimpleConstraintY(FPageAttacks.mScrollSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 10f, FNode.ScaleControls.Self);
    this.mPanel.AddChild(this.mEntryList);
    this.mEntryList.LayoutVertical(FPageAttacks.mScrollSize, entrySize);
    this.mEntryList.HandleResize();
    this.mEntryList.ClipToExtents = true;
    if (this.mCancelButton == null)
    {
      this.mCancelButton = new FUIButton("AttacksCancelbutton");
      this.mCancelButton.SetColliderSizeScale(2f, 2f);
      this.mCancelButton.SetBackground("Crossmark.png", false);
      this.mCancelButton.HandleRelease -= this.HandleCancelButtonRelease;
      this.mCancelButton.HandleRelease += this.HandleCancelButtonRelease;
    }
    this.mCancelButton.AddSimpleConstraintX(56f, null, FNode.Sides.Right, FNode.Sides.Right, -16f, FNode.ScaleControls.Self);
    this.mCancelButton.AddSimpleConstraintY(56f, null, FNode.Sides.Top, FNode.Sides.Top, -16f, FNode.ScaleControls.Self);
    this.mDialog.AddChild(this.mCancelButton);
    this.HandleResize();
  }

  /// <summary>
  /// The gear repeats indefinitely (count -1), turning 360 degrees every 1.5 s. A live spinner is
  /// reused and re-added rather than duplicated.
  /// </summary>
  protected void TurnOnSpinner()
  {
    if (this.mSpinner == null)
    {
      this.mSpinner = new FSprite("UIGear.png");
      this.mSpinner.AddAction(new FNodeActionRepeat(-1, new FNodeActionTweenPropertyByFloat(1.5f, "Rotation", 360f, GoEaseType.Linear)));
    }
    this.mSpinner.AddSimpleConstraintX(64f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Self);
    this.mSpinner.AddSimpleConstraintY(64f, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f, FNode.ScaleControls.Self);
    this.mDialog.AddChild(this.mSpinner);
  }

  /// <summary>
  /// Discards the spinner, so the next TurnOnSpinner builds a new one. Only the timeout path asks
  /// the dialog to resize its children.
  /// </summary>
  protected void TurnOffSpinner(bool fromTimeout = false)
  {
    if (this.mSpinner == null)
      return;
    this.mSpinner.RemoveFromContainer();
    this.mSpinner = null;
    if (!fromTimeout)
      return;
    this.mDialog.ResizeChildren();
  }

  /// <summary>
  /// Clears the old entries before fetching. It records which set was requested so that a callback
  /// arriving after the user switched tabs is dropped, which leaves the spinner for the newer
  /// request. Both data sets shown call back immediately, so the spinner is normally removed within
  /// this same call.
  /// </summary>
  protected void FillAttackEntries()
  {
    if (this.mLoopingThroughEntries)
      return;
    this.TurnOnSpinner();
    this.mEntries.Clear();
    this.mEntryList.RemoveItems(true);
    int requestedDataSet = this.mCurrentDataSet;
    this.CurrentDataSet.FetchData(attacks =>
    {
      if (this.mCurrentDataSet != requestedDataSet)
        return;
      this.TurnOffSpinner(false);
      if (attacks.Count > 0)
      {
        Vector2 entrySize = this.EntrySize;
        foreach (FAttackReport attackReport in attacks)
        {
          // A report is listed when the defender won, or when the attacker won and stole
          // resources. An attacker win with nothing stolen is skipped.
          if (!attackReport.AttackerWon || attackReport.ResourcesWereStolen)
          {
            FUIAttackEntry o = new FUIAttackEntry(this);
            o.Initialize(attackReport);
            o.AddSimpleConstraintX(entrySize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, FNode.ScaleControls.Self);
            o.AddSimpleConstraintY(entrySize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f, FNode.ScaleControls.Self);
            this.mEntryList.AddItem(o);
            this.mEntries.Add(o);
          }
        }
        this.mEntryList.LayoutVertical(FPageAttacks.mScrollSize, entrySize);
        this.mEntryList.HandleResize();
        // Panel first, then cancel button, so the cross stays drawn above the refreshed list.
        this.mPanel.MoveToTop();
        this.mCancelButton.MoveToTop();
        this.mPanelDarkenNode.ResizeChildren();
        this.mListNothingToSee.Visible = false;
      }
      else
        this.mListNothingToSee.Visible = true;
      // The selected tab is raised above its siblings and given one colour; every other tab is
      // sent to the bottom and given a second colour.
      for (int index = 0; index < this.mDataSets.Count; ++index)
      {
        if (index == this.mCurrentDataSet)
        {
          this.mTabs[index].MoveToTop();
          this.mTabs[index].SetBackgroundColor(FUtil.FromHex(this.Color, "FFFFFF"));
        }
        else
        {
          this.mTabs[index].MoveToBottom();
          this.mTabs[index].SetBackgroundColor(FUtil.FromHex(this.Color, "363544"));
        }
      }
    });
  }

  /// <summary>
  /// Rebuilding the data sets on every show resets the selection to the first tab. Layout is rerun
  /// so the tab buttons match the new sets before the list is filled.
  /// </summary>
  public override void HandleAddedToStage()
  {
    base.HandleAddedToStage();
    this.InitDataSets();
    this.Layout(FNode.LayoutStyles.OnScreenCenter);
    if (this.mDataSets.Count > 0)
    {
      this.mListNothingToSee.Visible = false;
      this.FillAttackEntries();
      this.mLoopingThroughEntries = false;
    }
    else
      this.mListNothingToSee.Visible = true;
    this.TransitionIn(this.mDialog);
  }

  /// <summary>
  /// Viewing the page acknowledges new attacks: the server-side flag is cleared only when one was
  /// set.
  /// </summary>
  public override void HandleRemovedFromStage()
  {
    base.HandleRemovedFromStage();
    if (!FServer.Player.HaveNewAttacks)
      return;
    FServer.Player.ClearNewAttacks();
  }

  /// <summary>
  /// Always yields two sets whatever the player flags: New at index 0 and Recent at index 1, with
  /// the first selected.
  /// </summary>
  protected void InitDataSets()
  {
    this.mDataSets = new List<FPageAttacks.DataSet>();
    if (FServer.Player.HaveNewAttacks)
      this.mDataSets.Add(new FPageAttacks.NewAttacksDataSet());
    else
      this.mDataSets.Add(new FPageAttacks.NewAttacksDataSet());
    if (FServer.Player.HaveRecentAttacks)
      this.mDataSets.Add(new FPageAttacks.RecentAttacksDataSet());
    else
      this.mDataSets.Add(new FPageAttacks.RecentAttacksDataSet());
    this.mCurrentDataSet = 0;
  }

  /// <summary>
  /// The button's Data is the tab index set by GetTabButton. Pressing the already-selected tab only
  /// clears popups and plays no sound.
  /// </summary>
  protected void HandleTab(FUIButton button, FTouch touch)
  {
    this.ClearPopups(null, false);
    int data = button.Data;
    if (this.mCurrentDataSet == data)
      return;
    FApp.SoundManager.PlaySoundSet("UIButton");
    this.mCurrentDataSet = data;
    this.FillAttackEntries();
  }

  protected void HandleCancelButtonRelease(FUIButton button, FTouch touch)
  {
    this.TransitionOut(this.mDialog);
  }

  protected void HandleBackgroundTapStart(FUICollider button, FTouch touch)
  {
    FApp.HUD.ClearPopups(null, false);
  }

  public override bool HandleAndroidBackButton()
  {
    this.TransitionOut(this.mDialog);
    return true;
  }

  /// <summary>
  /// Subclasses supply a tab label and deliver a report list through the callback passed to
  /// FetchData. mBonusPeople supplies display names for offline sample reports.
  /// </summary>
  public abstract class DataSet
  {
    protected List<string> mBonusPeople = new List<string>() { "Robin T.", "Casey W.", "Morgan H.", "Taylor V.", "Jamie W.", "Avery G.", "Riley D.", "Harper F.", "Quinn T.", "Drew Y.", "Sasha O.", "Kendall I.", "Parker T.", "Parker U.", "Elliot T.", "Rowan W.", "Jamie O." };
    protected DateTime mCacheTimestamp;

    public abstract string GetLabel();

    public abstract void FetchData(Action<List<FAttackReport>> callback);

    protected DataSet()
    {
    }

    /// <summary>
    /// The tab index stored in Data lets the shared release handler tell tabs apart. Removing the
    /// handler before adding it keeps one subscription if the same button is set up twice.
    /// </summary>
    public virtual FUIButton GetTabButton(int tabIndex, float tabWidth, System.Action<FUIButton, FTouch> releaseCallback)
    {
      FUIButton fuiButton = new FUIButton("DataSetTab" + (object) tabIndex);
      fuiButton.SetBackground("VectorBox03Tab3.png", tabWidth, 72f, string.Empty, -1f, false);
      fuiButton.HandleRelease -= releaseCallback;
      fuiButton.HandleRelease += releaseCallback;
      fuiButton.SetText(this.GetLabel(), FHUD.DefaultFontStyle, 36f, 5f);
      fuiButton.Data = tabIndex;
      return fuiButton;
    }
  }

  public class NewAttacksDataSet : FPageAttacks.DataSet
  {
    public NewAttacksDataSet()
    {
    }

    public override string GetLabel()
    {
      return FLoc.GetString("Attacks.New.Title", false);
    }

    /// <summary>
    /// With the server enabled, this passes the player's NewAttacks list straight through.
    /// Otherwise it builds one attacker-won sample report per name, with levels numbered from 1 in
    /// three digits (index 0 gives Town001, index 16 gives Town017).
    /// </summary>
    public override void FetchData(Action<List<FAttackReport>> callback)
    {
      if (FServer.EnableServer)
      {
        callback(FServer.Player.NewAttacks);
      }
      else
      {
        List<FAttackReport> fattackReportList = new List<FAttackReport>();
        DateTime utcNow = FApp.UtcNow;
        utcNow.AddHours(-2.0);
        for (int index = 0; index < this.mBonusPeople.Count; ++index)
        {
          FAttackReport fattackReport = new FAttackReport();
          fattackReport.Player = new FNamedPlayer("0", this.mBonusPeople[index]);
          fattackReport.LevelName = string.Format("Town{0:000}", (object) (index + 1));
          fattackReport.AttackerWon = true;
          fattackReport.StartUtc = utcNow;
          fattackReport.EndUtc = utcNow.AddHours(-1.0);
          fattackReportList.Add(fattackReport);
        }
        callback(fattackReportList);
      }
    }
  }

  public class RecentAttacksDataSet : FPageAttacks.DataSet
  {
    public RecentAttacksDataSet()
    {
    }

    public override string GetLabel()
    {
      return FLoc.GetString("Attacks.Recent.Title", false);
    }

    /// <summary>
    /// Passes the player's RecentAttacks list straight through, with no offline fallback.
    /// </summary>
    public override void FetchData(Action<List<FAttackReport>> callback)
    {
      callback(FServer.Player.RecentAttacks);
    }
  }
}
