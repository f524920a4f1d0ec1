/*
 * A full-screen UI page that sizes itself to the screen, picks a portrait or landscape layout from
 * the HUD, tweens dialogs in and out, keeps a list of popups, darkens itself with a reference
 * count, and shows short-lived overlays. Adding the page to the stage subscribes HandleUpdate to
 * the Futile update signal, runs HandleResize and sets On; removing it unsubscribes and clears On.
 * mPopups is created only in Initialize, so the popup members need Initialize to have run first. A
 * finished out-transition asks the HUD to remove the page. HandleUpdate moves the sideways flyoffs
 * along their parabolic paths each frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FUIPage : FNode
{
    /// <summary>
    /// Default bar height for EnableLetterBoxBars and PrepareLetterboxBars, and the fixed distance
    /// AnimateLetterboxBars slides both bars, whatever height the bars were built with.
    /// </summary>
    public const float cLetterboxBarHeight = 75.0f;
    
    #region TransitionStyles enum

    /// <summary>
    /// Fade only tweens alpha. Left, Right, Top and Bottom slide from just past the dialog's own
    /// extents. Position, FadePosition and ScalePosition use TransitionInPosition and
    /// TransitionOutPosition. Scale grows from zero in place.
    /// </summary>
    public enum TransitionStyles
    {
        Fade,
        Left,
        Right,
        Top,
        Bottom,
        Position,
        FadePosition,
        Scale,
        ScalePosition,
    }

    #endregion

    /// <summary>
    /// Holds the style last passed to Layout; CheckLayout compares it with the HUD orientation to
    /// skip a layout that is already in place.
    /// </summary>
    public LayoutStyles LayoutStyle { get; set; }

    public TransitionStyles TransitionStyle { get; set; }
    /// <summary>
    /// Resting position for the Position, FadePosition and ScalePosition styles; the slide and
    /// scale styles ignore it.
    /// </summary>
    public Vector2 TransitionInPosition { get; set; }
    public GoEaseType TransitionDialogInEaseType { get; set; }
    public float TransitionDialogInTime { get; set; }
    public float TransitionFadeInTime { get; set; }
    /// <summary>
    /// Off position that the Position and ScalePosition styles start from and that Position,
    /// FadePosition and ScalePosition leave toward.
    /// </summary>
    public Vector2 TransitionOutPosition { get; set; }
    public GoEaseType TransitionDialogOutEaseType { get; set; }
    public float TransitionDialogOutTime { get; set; }
    public float TransitionFadeOutTime { get; set; }

    /// <summary>
    /// True from HandleAddedToStage until HandleRemovedFromStage.
    /// </summary>
    public bool On { get; set; }

    /// <summary>
    /// Compares by reference with the HUD's current top page.
    /// </summary>
    public bool IsTopPage
    {
        get
        {
            return FApp.HUD.TopPage == this;
        }
    }

    public int NumberPopupsOpen
    {
        get
        {
            return mPopups.Count;
        }
    }

    /// <summary>
    /// Number of Darken calls that raised the count and have not been matched by UnDarken; the page
    /// stays tinted while it is above zero.
    /// </summary>
    public int DarkenedCount
    {
        get
        {
            return mDarkenedCount;
        }
    }

    public bool DarkenLowerPages { get; set; }
    public float DarkenDuration { get; set; }
    public float UnDarkenDuration { get; set; }
    public Color DarkenColor { get; set; }

    /// <summary>
    /// When true, HandleResize and CheckLayout pick Portrait or Landscape from the HUD. When false,
    /// the page keeps whatever layout it has.
    /// </summary>
    public bool SlaveLayoutToHUD { get; set; }

    /// <summary>
    /// Set false when the page is staged or a TransitionIn starts, and true only by
    /// OnCompleteTransitionIn.
    /// </summary>
    public bool TransitionInComplete { get; set; }

    /// <summary>
    /// Popups registered through FinishPopup. It is null until Initialize runs.
    /// </summary>
    protected List<IUIPopup> mPopups;

    /// <summary>
    /// Re-entrancy guard. A resize raised while Layout or base.HandleResize is running returns at
    /// once instead of recursing.
    /// </summary>
    protected bool mHandlingResize = false;

    public static Vector2 cHandEnd = new Vector2(-40, 40);
    public static Vector2 cShowTapHotspot = new Vector2(-5, 8);
    public static Vector2 cShowTapSize = new Vector2(96f, 96f);
    public static Vector2 cShowHandSize = new Vector2(96f, 96f);

    /// <summary>
    /// Cap on center messages shown at once; adding one past the cap removes the oldest.
    /// </summary>
    public static int cMaximumCenterMessages = 3;

    /// <summary>
    /// Backing count for DarkenedCount; changed only by Darken and UnDarken.
    /// </summary>
    protected int mDarkenedCount = 0;

    /// <summary>
    /// Both sprite fields may stay null; ShowTapComplete and SwitchTapHand check for null before
    /// using them.
    /// </summary>
    protected FSprite mShowTap;
    protected FSprite mShowHand;

    /// <summary>
    /// Labels in the order they were added, oldest first; CenterScreenMessage stacks them top-down
    /// in this order.
    /// </summary>
    protected List<FLabel> mCenterMessages = new List<FLabel>();

    // Letterbox
    protected FNode mLetterboxTopBar;
    /// <summary>
    /// Both letterbox bars are built once by EnableLetterBoxBars and reused. They are added to and
    /// removed from this page as children, never destroyed.
    /// </summary>
    protected FNode mLetterboxBottomBar;
    /// <summary>
    /// Duration in seconds of each letterbox bar slide, in either direction.
    /// </summary>
    public static float cLetterboxAnimTime = 0.35f;

    /// <summary>
    /// Flyoffs on a parabolic path. HandleUpdate advances each one and drops it once
    /// UpdateParabolicMotion returns true.
    /// </summary>
    private List<FUIVisualText> mResourceFlyoffs = new List<FUIVisualText>();

    public static int cNumberStatusTextPages = 3;

    /// <summary>
    /// Sets defaults only: portrait layout, screen extents, and a Fade transition taking 0.3 s in
    /// and 0.2 s out. The darken tint comes from the hex string. mPopups is not created here, so
    /// Initialize must follow before any popup call.
    /// </summary>
    public FUIPage(string n)
    {
        Name = n;
        On = false;

        LayoutStyle = LayoutStyles.Portrait;

        SetExtentsToScreen();

        TransitionStyle = FUIPage.TransitionStyles.Fade;
        TransitionInPosition = Vector2.zero;
        TransitionDialogInEaseType = GoEaseType.BackOut;
        TransitionOutPosition = Vector2.zero;
        TransitionDialogOutEaseType = GoEaseType.BackIn;
        TransitionDialogInTime = 0.3f;
        TransitionDialogOutTime = 0.2f;
        TransitionFadeInTime = 0.15f;
        TransitionFadeOutTime = 0.1f;

        DarkenLowerPages = false;
        DarkenDuration = 0.2f;
        UnDarkenDuration = 0.1f;

        SlaveLayoutToHUD = true;

        TransitionInComplete = false;

        DarkenColor = FUtil.ColorFromHex("404040");
    }

    #region Layout

    /// <summary>
    /// Creates a fresh popup list. Calling it again drops every registered popup from tracking
    /// without detaching their nodes.
    /// </summary>
    public virtual void Initialize()
    {
        mPopups = new List<IUIPopup>();
    }

    /// <summary>
    /// Records the style and constrains the page to the full screen width and height, centred on
    /// both axes. An override that skips the base call leaves these size constraints unapplied.
    /// </summary>
    public virtual void Layout(LayoutStyles style)
    {
        LayoutStyle = style;

        // set extents to screen
        AddSimpleConstraintX(Futile.Screen.Width, null,
            Sides.CenterX, Sides.CenterX, 0.0f, ScaleControls.ACTUAL);
        AddSimpleConstraintY(Futile.Screen.Height, null,
            Sides.CenterY, Sides.CenterY, 0.0f, ScaleControls.ACTUAL);
    }

    /// <summary>
    /// Empty hook; subclasses can override it together with ScreenShotOff.
    /// </summary>
    public virtual void ScreenShotOn() 
    {

    }

    public virtual void ScreenShotOff()
    {

    }

    /// <summary>
    /// Lays out again only when the HUD orientation differs from LayoutStyle. For example, with the
    /// HUD in landscape and LayoutStyle Portrait, it calls Layout(Landscape). If the HUD reports
    /// neither orientation, nothing happens.
    /// </summary>
    public virtual void CheckLayout()
    {
        if (!SlaveLayoutToHUD)
            return;

        if (FApp.HUD.Portrait && LayoutStyle != LayoutStyles.Portrait)
        {
            Layout(LayoutStyles.Portrait);
        }
        else if (FApp.HUD.Landscape && LayoutStyle != LayoutStyles.Landscape)
        {
            Layout(LayoutStyles.Landscape);
        }
    }

    /// <summary>
    /// Resets the transition flag and subscribes to updates before resizing, so a page that is
    /// staged again starts from a clean transition state.
    /// </summary>
    public override void HandleAddedToStage()
    {
        TransitionInComplete = false;

        // Removing before adding keeps a single subscription even if the page is staged twice
        // without being removed, because removing a delegate that was never added does nothing.
        Futile.Instance.SignalUpdate -= HandleUpdate;
        Futile.Instance.SignalUpdate += HandleUpdate;

        HandleResize();

        base.HandleAddedToStage();

        On = true;

        // Resets the tint to white but leaves mDarkenedCount as it was.
        Color = Color.white;

        // Reports a screen view under the page's Name each time it is staged.
        FApp.TrackScreenView(Name);
    }

    public override void HandleRemovedFromStage()
    {
        // Unsubscribing stops HandleUpdate, and with it the parabolic flyoff motion, while the
        // page is off stage.
        Futile.Instance.SignalUpdate -= HandleUpdate;

        base.HandleRemovedFromStage();

        On = false;
    }

    /// <summary>
    /// Unlike CheckLayout, this always calls Layout when slaved, even if the orientation has not
    /// changed, so every resize reapplies the size constraints before the base resize runs.
    /// </summary>
    public override void HandleResize()
    {
        if (mHandlingResize)
        {
            return;
        }
        mHandlingResize = true;

        if (SlaveLayoutToHUD)
        {
            if (FApp.HUD.Portrait)
            {
                Layout(LayoutStyles.Portrait);
            }
            else if (FApp.HUD.Landscape)
            {
                Layout(LayoutStyles.Landscape);
            }
        }

        base.HandleResize();
        // Cleared only after the base resize has finished, so nested resizes raised by it are
        // ignored.
        mHandlingResize = false;
    }

    #endregion

    /// <summary>
    /// Advances parabolic flyoffs once per frame after the base update.
    /// </summary>
    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        // update visual flying string
        for (int i = 0; i < mResourceFlyoffs.Count; i++)
        {
            if (mResourceFlyoffs[i].UpdateParabolicMotion())
            {
                // Decrementing after RemoveAt keeps the index on the item that shifted into slot
                // i. With [A, B, C], if A finishes at i = 0, it is removed, i returns to 0, and B
                // is checked next.
                mResourceFlyoffs.RemoveAt(i);
                i--;
            }
        }
    }

    #region Android Back Button

    /// <summary>
    /// Base pages return false; overrides supply their own result.
    /// </summary>
    public virtual bool HandleAndroidBackButton()
    {
        return false;
    }

    #endregion

    #region Transitions

    /// <summary>
    /// The result depends only on the style, never on node. Only the three position-based styles
    /// return TransitionInPosition; every other style rests at the origin.
    /// </summary>
    protected Vector2 GetTransitionInPosition(FNode node, TransitionStyles transitionStyle)
    {
        switch (transitionStyle)
        {
            case TransitionStyles.Fade:
                {
                    return Vector2.zero;
                }
            case TransitionStyles.Position:
            case TransitionStyles.FadePosition:
            case TransitionStyles.ScalePosition:
                {
                    return TransitionInPosition;
                }
            case TransitionStyles.Left:
            case TransitionStyles.Right:
            case TransitionStyles.Top:
            case TransitionStyles.Bottom:
            case TransitionStyles.Scale:
                {
                    return Vector2.zero;
                }
            default:
                return Vector2.zero;
        }
    }

    /// <summary>
    /// The slide styles put the node one unit beyond its own extents. For example, with extents 640
    /// by 960, Left gives (-641, 0), Right (641, 0), Top (0, 961) and Bottom (0, -961).
    /// </summary>
    protected Vector2 GetTransitionOutPosition(FNode node, TransitionStyles transitionStyle)
    {
        switch (transitionStyle)
        {
            case TransitionStyles.Fade:
                {
                    return Vector2.zero;
                }
            case TransitionStyles.Position:
            case TransitionStyles.FadePosition:
            case TransitionStyles.ScalePosition:
                {
                    return TransitionOutPosition;
                }
            case TransitionStyles.Left:
            case TransitionStyles.Right:
            case TransitionStyles.Top:
            case TransitionStyles.Bottom:
                {
                    // Without a node there are no extents to measure, so the slide styles fall
                    // back to the origin.
                    if (node == null)
                        return Vector2.zero;

                    Vector2 pos = Vector2.zero;

                    if (transitionStyle == TransitionStyles.Left)
                    {
                        pos.x = -node.Extents.width - 1;
                    }
                    else if (transitionStyle == TransitionStyles.Right)
                    {
                        pos.x = node.Extents.width + 1;
                    }
                    else if (transitionStyle == TransitionStyles.Top)
                    {
                        pos.y = node.Extents.height + 1;
                    }
                    else if (transitionStyle == TransitionStyles.Bottom)
                    {
                        pos.y = -node.Extents.height - 1;
                    }

                    return pos;
                }
            case TransitionStyles.Scale:
                {
                    return Vector2.zero;
                }
            default:
                return Vector2.zero;
        }
    }

    /* Handled by HUD and invoked by screen object when screen object slated for push */
    protected virtual void TransitionIn(FNode dialog)
    {
        // Uses the page's own TransitionStyle, TransitionDialogInTime and TransitionFadeInTime.
        TransitionIn(dialog, TransitionDialogInTime, TransitionFadeInTime, TransitionStyle);
    }

    /// <summary>
    /// Both end points are computed first. Fade and FadePosition place the dialog at the in point
    /// and raise alpha from 0 to 1 with no ease set. The slide styles and Position tween from the
    /// out point to the in point. Scale grows from 0 to 1 at the in point. ScalePosition moves from
    /// the out point and grows from 0.01. Each tween runs for dialogTime and ends in
    /// OnCompleteTransitionIn.
    /// </summary>
    protected virtual void TransitionIn(FNode dialog, float dialogTime, float fadeTime, TransitionStyles transitionStyle)
    {
        // Cleared before the null check, so a null dialog leaves the flag false.
        TransitionInComplete = false;

        Vector2 posIn = GetTransitionInPosition(dialog, transitionStyle);
        Vector2 posOut = GetTransitionOutPosition(dialog, transitionStyle);

        // No tween starts for a null dialog, so OnCompleteTransitionIn never runs and
        // TransitionInComplete stays false.
        if (dialog == null)
            return;

        switch (transitionStyle)
        {
            case TransitionStyles.Fade:
            case TransitionStyles.FadePosition:
                {
                    if (dialog != null)
                    {
                        dialog.Position = posIn;
                        dialog.Alpha = 0.0f;

                        Go.to(dialog, dialogTime, new GoTweenConfig()
                            .floatProp("Alpha", 1.0f, false)
                            .onComplete(OnCompleteTransitionIn));
                    }
                }
                break;
            case TransitionStyles.Left:
            case TransitionStyles.Right:
            case TransitionStyles.Top:
            case TransitionStyles.Bottom:
            case TransitionStyles.Position:
                {
                    if (dialog != null)
                    {
                        dialog.Position = posOut;

                        Go.to(dialog, dialogTime, new GoTweenConfig()
                            .vector2Prop("Position", posIn, false)
                            .setEaseType(TransitionDialogInEaseType)
                            .onComplete(OnCompleteTransitionIn));
                    }
                }
                break;
            case TransitionStyles.Scale:
                {
                    if (dialog != null)
                    {
                        dialog.Position = posIn;
                        dialog.Scale = 0.0f;

                        Go.to(dialog, dialogTime, new GoTweenConfig()
                            .floatProp("Scale", 1.0f, false)
                            .setEaseType(TransitionDialogInEaseType)
                            .onComplete(OnCompleteTransitionIn));
                    }
                }
                break;
            case TransitionStyles.ScalePosition:
                {
                    if (dialog != null)
                    {
                        dialog.Position = posOut;
                        dialog.Scale = 0.01f;

                        Go.to(dialog, dialogTime, new GoTweenConfig()
                            .vector2Prop("Position", posIn, false)
                            .floatProp("Scale", 1.0f, false)
                            .setEaseType(TransitionDialogInEaseType)
                            .onComplete(OnCompleteTransitionIn));
                    }
                }
                break;
        }
    }

    /* Handled by HUD and invoked by screen object when screen object slated for removal */
    public virtual bool TransitionOut()
    {
        // Base pages start no out-transition and report false.
        return false;
    }

    protected void TransitionOut(FNode dialog)
    {
        // Uses the page's own TransitionStyle, TransitionDialogOutTime and TransitionFadeOutTime.
        TransitionOut(dialog, TransitionDialogOutTime, TransitionFadeOutTime, TransitionStyle);
    }

    /// <summary>
    /// Tweens from the dialog's current state toward the out state. Fade and FadePosition only fade
    /// alpha to 0 in place. The slide styles and Position move to the out point. Scale shrinks to 0
    /// in place, and ScalePosition moves and shrinks together. Each completion removes the whole
    /// page from the HUD. A null dialog starts no tween, so the page is not removed this way.
    /// </summary>
    protected void TransitionOut(FNode dialog, float dialogTime, float fadeTime, TransitionStyles transitionStyle)
    {
        Vector2 posOut = GetTransitionOutPosition(dialog, transitionStyle);

        switch (transitionStyle)
        {
            case TransitionStyles.Fade:
            case TransitionStyles.FadePosition:
                {
                    if (dialog != null)
                    {
                        Go.to(dialog, dialogTime, new GoTweenConfig()
                            .floatProp("Alpha", 0.0f, false)
                            .onComplete(OnCompleteTransitionOut));
                    }
                }
                break;
            case TransitionStyles.Left:
            case TransitionStyles.Right:
            case TransitionStyles.Top:
            case TransitionStyles.Bottom:
            case TransitionStyles.Position:
                {                
                    if (dialog != null)
                    {
                        Go.to(dialog, dialogTime, new GoTweenConfig()
                            .vector2Prop("Position", posOut, false)
                            .setEaseType(TransitionDialogOutEaseType)
                            .onComplete(OnCompleteTransitionOut));
                    }
                }
                break;
            case TransitionStyles.Scale:
                {
                    if (dialog != null)
                    {
                        Go.to(dialog, dialogTime, new GoTweenConfig()
                            .floatProp("Scale", 0.0f, false)
                            .setEaseType(TransitionDialogOutEaseType)
                            .onComplete(OnCompleteTransitionOut));
                    }
                }
                break;
            case TransitionStyles.ScalePosition:
                {
                    if (dialog != null)
                    {
                        Go.to(dialog, dialogTime, new GoTweenConfig()
                            .vector2Prop("Position", posOut, false)
                            .floatProp("Scale", 0.0f, false)
                            .setEaseType(TransitionDialogOutEaseType)
                            .onComplete(OnCompleteTransitionOut));
                    }
                }
                break;
        }
    }

    /// <summary>
    /// The flag callers can poll to learn that the in-tween has finished.
    /// </summary>
    protected virtual void OnCompleteTransitionIn(AbstractGoTween tween)
    {
        TransitionInComplete = true;
    }

    /// <summary>
    /// Removes this whole page from the HUD, whichever dialog's tween finished.
    /// </summary>
    protected virtual void OnCompleteTransitionOut(AbstractGoTween tween)
    {
        FApp.HUD.RemovePage(this);
    }

    #endregion

    #region Popups

    /// <summary>
    /// Counts registered popups only. A popup from StartPopup is not counted until FinishPopup
    /// runs.
    /// </summary>
    public virtual bool HasPopups()
    {
        return mPopups.Count > 0;
    }

    /// <summary>
    /// Matches by reference equality on each popup's Squad.
    /// </summary>
    public virtual bool HasPopups(FSquad squad)
    {
        for (int i = 0; i < mPopups.Count; i++)
        {
            if (mPopups[i].Squad == squad)
            {
                return true;
            }
        }
        return false;
    }

    public virtual bool HasPopups(FNode node)
    {
        for (int i = 0; i < mPopups.Count; i++)
        {
            if (mPopups[i].Node == node)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when node is a popup's own node or, according to HasChild, a child of one.
    /// </summary>
    public bool HasPopupsThatContain(FNode node)
    {
        for (int i = 0; i < mPopups.Count; i++)
        {
            if (mPopups[i].Node == node)
                return true;

            if(mPopups[i].Node.HasChild(node))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Creates, initializes and attaches a popup to parent, or to this page when parent is null,
    /// then sizes it. It is not tracked until it is passed to FinishPopup.
    /// </summary>
    public FUIPopup StartPopup(FNode parent = null)
    {
        FUIPopup popup = new FUIPopup();
        popup.Initialize();

        if (parent != null)
        {
            parent.AddChild(popup);
        }
        else
        {
            AddChild(popup);
        }

        popup.HandleResize();

        return popup;
    }

    /// <summary>
    /// Ignores null and popups already listed, so each popup appears once.
    /// </summary>
    public void FinishPopup(IUIPopup popup)
    {
        if (popup == null || mPopups.Contains(popup))
        {
            return;
        }

        mPopups.Add(popup);
    }

    /// <summary>
    /// Returns false and leaves the scene untouched for a popup that is not registered. Otherwise
    /// it drops the popup from the list and detaches its node from whatever container holds it.
    /// </summary>
    public bool RemovePopup(IUIPopup popup)
    {
        if (!mPopups.Contains(popup))
        {
            return false;
        }

        mPopups.Remove(popup);

        FNode n = popup as FNode;
        n.RemoveFromContainer();

        return true;
    }

    /// <summary>
    /// Transitions out a popup when force is set, when it has no DismissNode, or when its
    /// DismissNode matches dismissingNode. The list is then emptied completely, so popups that were
    /// skipped stay in the scene but are no longer tracked. For example, with three popups, one
    /// whose DismissNode is X, ClearPopups() transitions two out and returns 3.
    /// </summary>
    public virtual int ClearPopups(FNode dismissingNode = null, bool force = false)
    {
        int count = mPopups.Count;

        for (int i = 0; i < mPopups.Count; i++)
        {
            if (force || mPopups[i].DismissNode == null || mPopups[i].DismissNode == dismissingNode)
            {
                mPopups[i].TransitionOut();
            }
        }

        mPopups.Clear();

        return count;
    }

    /// <summary>
    /// Returns false for a null squad. The new popup is created before ClearPopups runs, but it is
    /// not yet registered, so the clear cannot dismiss it. It is filled with the squad content and
    /// then registered.
    /// </summary>
    public bool ShowWorldPopup(FSquad squad, string title, string details, bool usePointer)
    {
        if (squad == null)
        {
            return false;
        }

        FUIPopup popup = StartPopup();
        if (popup == null)
        {
            return false;
        }

        ClearPopups();

        popup.SetSquad(squad, title, details, string.Empty, usePointer, false);
        FinishPopup(popup);

        return true;
    }

    #endregion

    #region Dark

    /// <summary>
    /// Stopping earlier Color tweens first keeps a darken and an undarken from running against each
    /// other; the new tween is linear.
    /// </summary>
    public virtual void TweenColor(Color color, float duration)
    {
        StopTweenActionsOfProperty("Color");

        FNodeActionTweenPropertyToColor action = new FNodeActionTweenPropertyToColor(duration,
            "Color", color, GoEaseType.Linear);
        AddAction(action);
    }

    public virtual void Darken()
    {
        Darken(DarkenDuration, true);
    }

    /// <summary>
    /// Only the first darkener starts the tween. For example, two Darken() calls give one tween and
    /// a count of 2. With incrementCount false the page tints but the count stays 0, so the next
    /// UnDarken tweens straight back to white.
    /// </summary>
    public virtual void Darken(float duration, bool incrementCount)
    {
        if (mDarkenedCount == 0)
        {
            TweenColor(DarkenColor, duration);
        }

        if (incrementCount)
            mDarkenedCount++;
    }

    public virtual void UnDarken(bool force = false)
    {
        UnDarken(UnDarkenDuration, force);
    }

    /// <summary>
    /// Lowers the count but never below 0, and tweens to white when the count reaches 0 or force is
    /// set. For example, from a count of 2, one UnDarken leaves the page dark at 1 and a second
    /// returns it to white at 0. Calling it at 0 simply replays the white tween.
    /// </summary>
    public virtual void UnDarken(float duration, bool force = false)
    {
        if (force)
        {
            mDarkenedCount = 0;
        }
        else if (mDarkenedCount > 0)
        {
            mDarkenedCount--;
        }

        if (force || mDarkenedCount == 0)
        {
            TweenColor(Color.white, duration);
        }
    }

    #endregion

    #region Show Tap

    public bool ShowTap(Vector2 point, FNode parent = null, bool fadeOut = true)
    {
        // Not using 'ShowTap' anymore.
        return true;
    }

    /// <summary>
    /// Detaches whichever of the tap sprite and hand sprite exist; the nodes stay in their fields.
    /// </summary>
    protected void ShowTapComplete()
    {
        if (mShowTap != null)
            mShowTap.RemoveFromContainer();

        if (mShowHand != null)
            mShowHand.RemoveFromContainer();
    }

    protected void SwitchTapHand()
    {
        if (mShowHand != null)
        {
            mShowHand.SetSprite("Hand02.png");
        }
    }

    #endregion

    #region Letterbox

    /// <summary>
    /// Each bar is built once as a node holding a collider and a black-tinted white sprite, both
    /// stretched to all four sides of the bar. Every call then re-sizes both bars to the screen
    /// width plus SmallOffset on each side, with height barheight. The top bar is anchored to the
    /// top with a SmallOffset offset and the bottom bar to the bottom with none. The bars are not
    /// added to the page here.
    /// </summary>
    protected void EnableLetterBoxBars(float barheight = FUIPage.cLetterboxBarHeight)
    {
        // Generate once.
        if (mLetterboxTopBar == null)
        {
            mLetterboxTopBar = new FNode();
            FUICollider collider = new FUICollider(string.Empty, false);
            collider.AddConstraint(Sides.Left, null, Sides.Left, 0.0f, ScaleControls.ACTUAL);
            collider.AddConstraint(Sides.Right, null, Sides.Right, 0.0f, ScaleControls.ACTUAL);
            collider.AddConstraint(Sides.Top, null, Sides.Top, 0.0f, ScaleControls.ACTUAL);
            collider.AddConstraint(Sides.Bottom, null, Sides.Bottom, 0.0f, ScaleControls.ACTUAL);
            mLetterboxTopBar.AddChild(collider);

            FSprite whiteBar0 = new FSprite("WhiteSquare.png");
            whiteBar0.Color = Color.black;
            whiteBar0.AddConstraint(Sides.Left, null, Sides.Left, 0.0f, ScaleControls.ACTUAL);
            whiteBar0.AddConstraint(Sides.Right, null, Sides.Right, 0.0f, ScaleControls.ACTUAL);
            whiteBar0.AddConstraint(Sides.Top, null, Sides.Top, 0.0f, ScaleControls.ACTUAL);
            whiteBar0.AddConstraint(Sides.Bottom, null, Sides.Bottom, 0.0f, ScaleControls.ACTUAL);
            mLetterboxTopBar.AddChild(whiteBar0);
        }

        mLetterboxTopBar.AddSimpleConstraintX(Futile.Screen.Width + FApp.SmallOffset * 2, null, Sides.CenterX, Sides.CenterX, 0.0f, ScaleControls.ACTUAL);
        mLetterboxTopBar.AddSimpleConstraintY(barheight, null, Sides.Top, Sides.Top, FApp.SmallOffset, ScaleControls.ACTUAL);

        // Generate once.
        if (mLetterboxBottomBar == null)
        {
            mLetterboxBottomBar = new FNode();
            FUICollider collider = new FUICollider(string.Empty, false);
            collider.AddConstraint(Sides.Left, null, Sides.Left, 0.0f, ScaleControls.ACTUAL);
            collider.AddConstraint(Sides.Right, null, Sides.Right, 0.0f, ScaleControls.ACTUAL);
            collider.AddConstraint(Sides.Top, null, Sides.Top, 0.0f, ScaleControls.ACTUAL);
            collider.AddConstraint(Sides.Bottom, null, Sides.Bottom, 0.0f, ScaleControls.ACTUAL);
            mLetterboxBottomBar.AddChild(collider);

            FSprite whiteBar1 = new FSprite("WhiteSquare.png");
            whiteBar1.Color = Color.black;
            whiteBar1.AddConstraint(Sides.Left, null, Sides.Left, 0.0f, ScaleControls.ACTUAL);
            whiteBar1.AddConstraint(Sides.Right, null, Sides.Right, 0.0f, ScaleControls.ACTUAL);
            whiteBar1.AddConstraint(Sides.Top, null, Sides.Top, 0.0f, ScaleControls.ACTUAL);
            whiteBar1.AddConstraint(Sides.Bottom, null, Sides.Bottom, 0.0f, ScaleControls.ACTUAL);
            mLetterboxBottomBar.AddChild(whiteBar1);
        }

        mLetterboxBottomBar.AddSimpleConstraintX(Futile.Screen.Width + FApp.SmallOffset * 2, null, Sides.CenterX, Sides.CenterX, 0.0f, ScaleControls.ACTUAL);
        mLetterboxBottomBar.AddSimpleConstraintY(barheight, null, Sides.Bottom, Sides.Bottom, 0.0f, ScaleControls.ACTUAL);
    }

    /// <summary>
    /// Builds the bars only if missing, so barHeight is ignored once they exist. It adds them
    /// behind the other children, resolves their constraints with ResizeChildren, then removes them
    /// again, leaving them sized but off the page.
    /// </summary>
    protected void PrepareLetterboxBars(float barHeight = FUIPage.cLetterboxBarHeight)
    {
        if (mLetterboxTopBar == null || mLetterboxBottomBar == null)
        {
            EnableLetterBoxBars(barHeight);
        }

        AddChild(mLetterboxTopBar);
        AddChild(mLetterboxBottomBar);

        mLetterboxTopBar.MoveToBottom();
        mLetterboxBottomBar.MoveToBottom();

        ResizeChildren();
        RemoveLetterboxBars();
    }

    /// <summary>
    /// The page height comes from Extents when HasExtents is true, otherwise from Height. With
    /// height 960, animating in starts the top bar at 522.5 and tweens it to 447.5, and starts the
    /// bottom bar at -517.5 and tweens it to -442.5. Animating out reverses these values and
    /// removes both bars when the top bar's tween ends. Both tweens share cLetterboxAnimTime.
    /// </summary>
    protected virtual void AnimateLetterboxBars(bool animIn)
    {
        if (mLetterboxTopBar == null || mLetterboxBottomBar == null)
        {
            EnableLetterBoxBars(FUIPage.cLetterboxBarHeight);
        }

        #region Tweening with new method

        float padding = 5.0f;

        // Bars are added only when the top bar is off stage, so a repeated animate-in while the
        // bars are showing does nothing.
        if (animIn && !mLetterboxTopBar.OnStage)
        {
            AddChild(mLetterboxTopBar);
            AddChild(mLetterboxBottomBar);

            mLetterboxTopBar.MoveToBottom();
            mLetterboxBottomBar.MoveToBottom();

            float pageHeight = Height;
            if (HasExtents)
                pageHeight = Extents.height;

            float offScreenY = (pageHeight * 0.5f) + FUIPage.cLetterboxBarHeight * 0.5f + padding;
            mLetterboxTopBar.y = offScreenY;
            mLetterboxTopBar.StopAllActions();
            mLetterboxTopBar.AddAction(new FNodeActionTweenPropertyToFloat(cLetterboxAnimTime,
                "y",
                (offScreenY - FUIPage.cLetterboxBarHeight),
                GoEaseType.QuadOut));

            offScreenY = (pageHeight * -0.5f) - FUIPage.cLetterboxBarHeight * 0.5f;
            mLetterboxBottomBar.y = offScreenY;
            mLetterboxBottomBar.StopAllActions();
            mLetterboxBottomBar.AddAction(new FNodeActionTweenPropertyToFloat(cLetterboxAnimTime,
                "y",
                (offScreenY + FUIPage.cLetterboxBarHeight),
                GoEaseType.QuadOut));
        }
        else if (!animIn)
        {
            float pageHeight = Height;
            if (HasExtents)
                pageHeight = Extents.height;

            float offScreenY = (pageHeight * 0.5f) - FUIPage.cLetterboxBarHeight * 0.5f + padding;
            mLetterboxTopBar.StopAllActions();

            FNodeActionSequence topBar = new FNodeActionSequence(
                new FNodeActionTweenPropertyToFloat(cLetterboxAnimTime,
                "y",
                (offScreenY + FUIPage.cLetterboxBarHeight),
                GoEaseType.QuadIn),
                new FNodeActionCallMethod(() =>
                {
                    RemoveLetterboxBars();
                }));

            float offScreenY1 = (pageHeight * -0.5f) + FUIPage.cLetterboxBarHeight * 0.5f;
            mLetterboxBottomBar.StopAllActions();

            // If the bars are not showing, they are snapped to their off-screen positions and
            // removed without animation.
            if (mLetterboxTopBar.OnStage)
            {
                mLetterboxTopBar.y = offScreenY;                
                mLetterboxTopBar.AddAction(topBar);

                mLetterboxBottomBar.y = offScreenY1;
                mLetterboxBottomBar.AddAction(new FNodeActionTweenPropertyToFloat(cLetterboxAnimTime,
                    "y",
                    (offScreenY1 - FUIPage.cLetterboxBarHeight),
                    GoEaseType.QuadIn));
            }
            else
            {
                mLetterboxTopBar.y = offScreenY + FUIPage.cLetterboxBarHeight;
                mLetterboxBottomBar.y = offScreenY1 - FUIPage.cLetterboxBarHeight;
                RemoveLetterboxBars();
            }
        }

        #endregion
    }

    /// <summary>
    /// Keeps the bar nodes so they can be added again; the null checks allow calls before the bars
    /// are built.
    /// </summary>
    protected void RemoveLetterboxBars()
    {
        if (mLetterboxTopBar != null)
            RemoveChild(mLetterboxTopBar);

        if (mLetterboxBottomBar != null)
            RemoveChild(mLetterboxBottomBar);
    }
    #endregion

    #region Center Message

    /// <summary>
    /// Wraps the text to 75% of the screen width and caps the number of messages before restacking.
    /// Each label is pinned at procOffset - 16, and procOffset then drops by its height plus 16.
    /// For two labels 30 and 40 high, the total is 70 and procOffset starts at 35, giving offsets
    /// 19 and -27. Each label pops to scale 1.2, settles at 1, holds for duration, shrinks and
    /// fades, then removes itself.
    /// </summary>
    public void CenterScreenMessage(string msg, Color color, float duration)
    {
        float width = Futile.Screen.Width * 0.75f;
        FLabel label = new FLabel(FHUD.DefaultStrokeTitleFontStyle, msg, 24.0f);
        label.ClipAndWrap(true);
        label.Color = color;
        label.TextParams.ClipWidth = width;
        label.CreateTextQuads();

        AddChild(label);

        mCenterMessages.Add(label);

        // Remove an older message if we have too many msgs.
        if (mCenterMessages.Count > cMaximumCenterMessages)
        {
            // Stopping the oldest label's actions first keeps its queued sequence from running
            // after it is removed.
            mCenterMessages[0].StopAllActions();
            RemoveCenterMessage(mCenterMessages[0]);
        }

        label.AddSimpleConstraintX(width, null, Sides.CenterX, Sides.CenterX, 0.0f, ScaleControls.ACTUAL);

        // We'll go from the top-down so that we don't colide.

        float totalOffset = 0.0f;
        // Runs after trimming, so a removed message takes no space in the stack.
        for (int i = 0; i < mCenterMessages.Count; i++)
        {
            totalOffset += mCenterMessages[i].TextHeight;
        }

        float procOffset = totalOffset / 2;

        for (int i = 0; i < mCenterMessages.Count; i++)
        {
            mCenterMessages[i].AddSimpleConstraintY(mCenterMessages[i].TextHeight, null,
                Sides.CenterY, Sides.Top, (float)(procOffset - 16.0f), ScaleControls.ACTUAL);

            procOffset -= mCenterMessages[i].TextHeight + 16.0f;
        }

        // Tween scale up.
        label.Scale = 0.0f;
        label.Alpha = 0.0f;

        FNodeAction startTweenExpand, startTweenContract;
        startTweenExpand = new FNodeActionSpawn(
            new FNodeActionTweenPropertyToFloat(0.1f, "Scale", 1.2f, GoEaseType.SineInOut),
            new FNodeActionTweenPropertyToFloat(0.1f, "Alpha", 1.0f, GoEaseType.SineInOut));

        startTweenContract = new FNodeActionSpawn(
            new FNodeActionTweenPropertyToFloat(0.1f, "Scale", 0.0f, GoEaseType.SineInOut),
            new FNodeActionTweenPropertyToFloat(0.1f, "Alpha", 0.0f, GoEaseType.SineInOut));

        FNodeAction popupAndRemove = new FNodeActionSequence(
            startTweenExpand,
            new FNodeActionTweenPropertyToFloat(0.15f, "Scale", 1.0f, GoEaseType.SineInOut),
            new FNodeActionDelay(duration),
            startTweenContract,
            new FNodeActionCallMethod(() => RemoveCenterMessage(label)));

        label.AddAction(popupAndRemove);
    }

    /// <summary>
    /// Ignores null. A label not in the list is still detached from its container.
    /// </summary>
    public void RemoveCenterMessage(FLabel message)
    {
        if (message == null)
        {
            return;
        }

        message.RemoveFromContainer();
        mCenterMessages.Remove(message);
    }

    /// <summary>
    /// Pops the label to scale + 0.2 and back to scale, waits delay, then over 0.7 s moves it to
    /// endPosition, fades it out and sets its scale to 0.7 before removing it. With scale 1, that
    /// runs 1.2, 1, then 0.7. The label is not tracked in any list.
    /// </summary>
    public void FlyoffString(string font, string text, Color color, Vector2 startPosition, Vector2 endPosition, float scale = 1.0f, float delay = 0.1f)
    {
        FLabel label = new FLabel(font, text, 24.0f);
        label.Color = color;
        label.Position = startPosition;
        AddChild(label);

        label.Scale = 0;

        FNodeAction popInAndMoveUpward = new FNodeActionSequence(
            new FNodeActionTweenPropertyToFloat(0.1f, "Scale", scale + 0.2f, GoEaseType.SineInOut),
            new FNodeActionTweenPropertyToFloat(0.15f, "Scale", scale, GoEaseType.SineInOut),
            new FNodeActionDelay(delay),
            new FNodeActionSpawn(
                new FNodeActionTweenPropertyToVector2(0.7f, "Position", endPosition, GoEaseType.SineInOut),
                new FNodeActionTweenPropertyToFloat(0.7f, "Alpha", 0, GoEaseType.SineInOut),
                new FNodeActionTweenPropertyToFloat(0.7f, "Scale", 0.7f, GoEaseType.SineInOut)),
            new FNodeActionCallMethod(() => label.RemoveFromContainer()));

        label.AddAction(popInAndMoveUpward);
    }

    /// <summary>
    /// An empty or null spriteName returns before the flyoff is added to the page. The amount badge
    /// goes on the right when moving right, otherwise on the left, and reads the amount followed by
    /// "x". The flyoff starts nearly invisible at startScreenPosition, with sortZ 1000.
    /// </summary>
    public void FlyoffSprite(string spriteName, int amount, Vector2 startScreenPosition, Vector2 endScreenPosition, float delay = 0.0f, bool showAmount = false)
    {
        Vector2 size = new Vector2(72, 72);
        FUIVisualText flyoff = new FUIVisualText("FlyoffResource" + spriteName + amount);
        flyoff.AddConstraints(size.x, size.y, 0, 0);

        if (!String.IsNullOrEmpty(spriteName))
        {
            flyoff.SetVisualAsSprite(spriteName);
        }
        else
        {
            return;
        }

        if (showAmount)
        {
            if (startScreenPosition.x < endScreenPosition.x)
            {
                flyoff.SetTextBackground(48, 40, (float)(FApp.SmallOffset * 3.5f), Sides.Right, Sides.Bottom, (float)(FApp.SmallOffset * 4.0f), (float)-(FApp.SmallOffset * 4.0f), Color.white);
            }
            else
            {
                flyoff.SetTextBackground(48, 40, (float)(FApp.SmallOffset * 3.5f), Sides.Left, Sides.Bottom, (float)(FApp.SmallOffset * 4.0f), (float)-(FApp.SmallOffset * 4.0f), Color.white);
            }

            flyoff.SetText(amount.ToString() + "x", FHUD.DefaultFontStyle, 32.0f);
            flyoff.JustifyText(size.x, size.y, Sides.CenterX, Sides.CenterX, 0, Sides.CenterY, Sides.CenterY, 0);
        }

        AddChild(flyoff);
        flyoff.HandleResize();
        flyoff.Position = startScreenPosition;
        flyoff.Scale = 0.01f;
        flyoff.Alpha = 0.0f;
        flyoff.sortZ = 1000.0f;

        float inTime = 0.25f;
        float moveEaseInTime = 0.25f;
        float scaleInTime = 0.25f;

        float overTime = 0.5f;
        float fadeOutTime = 0.4f;
        float scaleOutTime = 0.4f;
        float parabolicTime = 0.35f;

        flyoff.FlyoffToResourcePanel = false;

        FNodeActionSequence flyoffAction = null;
        // Mathf.Epsilon is the smallest positive float, so this branch in practice needs the two x
        // values to be exactly equal.
        if (Mathf.Abs(startScreenPosition.x - endScreenPosition.x) < Mathf.Epsilon)
        {
            // Straight up
            flyoffAction = new FNodeActionSequence(
                new FNodeActionSpawn(new FNodeActionTweenPropertyToFloat(inTime, "Alpha", 1.0f, GoEaseType.SineIn),
                    new FNodeActionTweenPropertyToFloat(scaleInTime, "Scale", 1.0f, GoEaseType.BackOut),
                    new FNodeActionTweenPropertyToVector2(moveEaseInTime, "Position", endScreenPosition, GoEaseType.SineIn)),

                new FNodeActionDelay(overTime),
                
                new FNodeActionSpawn(new FNodeActionTweenPropertyToFloat(fadeOutTime, "Alpha", 0.0f, GoEaseType.SineOut),
                    new FNodeActionTweenPropertyToFloat(scaleOutTime, "Scale", 0.01f, GoEaseType.BackInOut)),

                new FNodeActionCallMethod(() => flyoff.RemoveFromContainer())
            );
        }
        else
        {
            // Registered right away, before any delay, so HandleUpdate steps this flyoff from now
            // on while the page is on stage. Its sequence starts the parabolic move with
            // startScreenPosition.y + 64 and a duration of 0.35 s, fades and scales in, holds for
            // 0.85 s, then fades, shrinks and removes itself.
            mResourceFlyoffs.Add(flyoff);
            flyoffAction = new FNodeActionSequence(
                    new FNodeActionCallMethod(() => flyoff.StartParabolicMotion(startScreenPosition, endScreenPosition, (float)(startScreenPosition.y + 64.0f), parabolicTime)),
                    new FNodeActionSpawn(new FNodeActionTweenPropertyToFloat(inTime, "Alpha", 1.0f, GoEaseType.SineIn),
                        new FNodeActionTweenPropertyToFloat(scaleInTime, "Scale", 1.0f, GoEaseType.BackOut)),
                    new FNodeActionDelay((parabolicTime + overTime)),
                    new FNodeActionSpawn(new FNodeActionTweenPropertyToFloat(fadeOutTime, "Alpha", 0.0f, GoEaseType.SineOut),
                        new FNodeActionTweenPropertyToFloat(scaleOutTime, "Scale", 0.01f, GoEaseType.BackInOut)),
                    new FNodeActionCallMethod(() => flyoff.RemoveFromContainer())
                );
        }

        // With a positive delay, the flyoff waits at alpha 0 and scale 0.01 before its sequence
        // starts; any other value starts it at once.
        if (delay > 0)
        {
            FNodeActionSequence fullyDelayedAction = new FNodeActionSequence(
                new FNodeActionDelay(delay),
                flyoffAction
            );

            flyoff.AddAction(fullyDelayedAction);
        }
        else
        {
            flyoff.AddAction(flyoffAction);
        }
    }
    #endregion
}
