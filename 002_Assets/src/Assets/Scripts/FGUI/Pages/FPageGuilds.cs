/*
 * Runs a modal guild dialog in which the player creates, searches for, joins, waits on or manages
 * a guild. Layout() is the one rebuild path. It builds the shared chrome, which is a full-screen
 * tap catcher, the dialog box and two rotated tabs. It then calls RefreshGuild to choose a tab
 * from FServer.Guild state and the last tapped tab, tears down the other three content sets, and
 * builds the chosen one. While the page is on stage, every subscribed server guild event routes
 * back into Layout. Text entry polls a Unity TouchScreenKeyboard in HandleUpdate and hands the
 * result to one-shot KeyboardDone handlers. The spinner doubles as a busy flag that blocks buttons
 * while a server request runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Valleza.Shared.Data;
using Valleza.Server;
using Valleza.Server.Data;

/// <summary>
/// This is the page that lets the player create, find, join and manage a guild.
/// </summary>
public class FPageGuilds : FUIPage
{
    // Properties ==============================
    public static Vector2 DialogSize = new Vector2(900, 550);
    /// <summary>
    /// Used as the top inset (-ButtonSpacing) for the create, find and my-guild titles.
    /// </summary>
    public static float ButtonSpacing = 8f;
    /// <summary>
    /// Width by height of the tab nodes and the create, join and leave buttons; the rotated tab
    /// buttons use these two values swapped.
    /// </summary>
    public static Vector2 TextButtonSize = new Vector2(250, 72);
    public static Vector2 InputBoxSize = new Vector2(400f, 54f);
    /// <summary>
    /// The find tab's panel is 400 by 350, its results list 350 by 225 with 320 by 64 rows, and the
    /// selected guild's member list 360 by 200 with 320 by 64 rows.
    /// </summary>
    public static Vector2 GuildSearchBGSize = new Vector2(400f, 350f);
    public static Vector2 GuildSearchListSize = new Vector2(350f, 225f);
    public static Vector2 GuildSearchListItemSize = new Vector2(320f, 64f);
    public static Vector2 GuildSearchMemberListSize = new Vector2(360f, 200f);
    public static Vector2 GuildSearchMemberListItemSize = new Vector2(320f, 64f);
    /// <summary>
    /// The my-guild list is 760 by 220 with 750 by 100 rows; each size pair goes to both Initialize
    /// and LayoutVertical of its list.
    /// </summary>
    public static Vector2 GuildMemberListSize = new Vector2(760f, 220f);
    public static Vector2 GuildMemberListItemSize = new Vector2(750f, 100f);
    public static float LabelHeight = 48f;
    /// <summary>
    /// Font size for the input boxes, hints and button captions; cast to int where FLabel takes an
    /// int size.
    /// </summary>
    public static float TextSize = 24f;

    /// <summary>
    /// Gets/sets the guild found by the search operation, if any
    /// </summary>
    public FGuild FoundGuild
    {
        get { return mFoundGuild; }
        set
        {
            // The value is always stored, but it is mirrored into the selected-guild label only
            // while the find tab exists and the name is valid, so assigning null leaves the
            // label's old text in place.
            mFoundGuild = value;
            if (mFoundGuild != null && FUtil.Valid(mFoundGuild.Name))
            {
                if (mGuildSearchCurSelected != null)
                {
                    mGuildSearchCurSelected.Text = mFoundGuild.Name;
                }
            }
        }
    }

    // Types ==================================
    protected enum TabNames { Create, Find, GuildRequestPending, MyGuild };

    // Members =================================
    protected FUICollider mBackground;
    /// <summary>
    /// Sized to the dialog and added after mBackground, so it sits above it over the dialog area;
    /// no release handler is attached to it here.
    /// </summary>
    protected FUICollider mDialogCollider;
    protected FSlicedSprite mDialogBackground;
    protected FSprite mDragon;
    protected FNode mDialog;
    protected FLabel mTitle;
    protected FLabel mDescription;
    /// <summary>
    /// Also serves as the busy flag: SpinnerIsActive is true only while this sprite exists and is
    /// on stage, and most button handlers return early then.
    /// </summary>
    protected FSprite mSpinner;
    protected FNode mTab1Node;
    protected FNode mTab2Node;
    protected FUIButton mTab1;
    protected FUIButton mTab2;
    protected FLabel mTab1Text;
    protected FLabel mTab2Text;
    protected FLabel mGuildNameLabel;
    protected FUIButton mGuildNameButton;
    protected FLabel mGuildCreateHint;
    protected FUIButton mCreateButton;
    /// <summary>
    /// Copied from FServer.Guild.CurrentGuild by RefreshGuild and null while the player has no
    /// guild; EnableMyGuild, RefreshMyGuildInfo and FillGuildMembers read it.
    /// </summary>
    protected FGuild mCurrentGuild;
    /// <summary>
    /// Derived again by RefreshGuild on each Layout; tab taps never set it directly.
    /// </summary>
    protected TabNames mCurrentTab = TabNames.Create;
    /// <summary>
    /// The tab the player last tapped, 1 or 2; RefreshGuild consults it only when the player has
    /// neither a guild nor a pending join request.
    /// </summary>
    protected int mCurrentTabNumber = 1;
    protected FGuild mFoundGuild;

    // Main page
    protected FUIButton mRefreshButton;

    // Guild find member search stuff
    protected FSlicedSprite mGuildSearchBG;
    /// <summary>
    /// A white block that acts as the search text field; it opens the keyboard and then shows the
    /// last search term.
    /// </summary>
    protected FUIButton mGuildSearchButton;
    protected FSprite mGuildSearchIcon;
    protected FLabel mGuildSearchInstructions;
    protected FUIScrollList mGuildSearchGuilds;
    protected FUIScrollList mGuildSearchMembers;
    protected FUIButton mGuildSearchJoin;
    /// <summary>
    /// Shown over the results list when a search returns nothing; it starts hidden.
    /// </summary>
    protected FLabel mGuildSearchNothingToSee;
    /// <summary>
    /// Shows FoundGuild's name; it is written through the FoundGuild setter, so it stays empty
    /// until a guild is assigned.
    /// </summary>
    protected FLabel mGuildSearchCurSelected;
    protected FLabel mGuildSearchHint;

    // Guild member list
    protected FLabel mMyGuildInfo;
    protected FUIScrollList mMyGuildMembers;
    /// <summary>
    /// Shared by two tabs: it is the Leave button in the my-guild tab and the Cancel Request button
    /// in the pending tab, with the handler wired by whichever Enable method built it.
    /// </summary>
    protected FUIButton mMyGuildLeaveButton;

    // Platform keyboard
    protected TouchScreenKeyboard mKeyboard;
    /// <summary>
    /// Handlers subscribe just before a keyboard opens and remove themselves when they run, so each
    /// keyboard result reaches one handler.
    /// </summary>
    protected event Action<string> KeyboardDone;

    // Methods ================================

    public FPageGuilds() : this("Guilds") { }
    /// <summary>
    /// The dialog slides in over 0.5 s with an expo ease and leaves in 0.35 s with a sine ease, and
    /// the fade takes 0.25 s in and 0.2 s out.
    /// </summary>
    public FPageGuilds(string name) : base(name)
    {
        TransitionDialogInEaseType = GoEaseType.ExpoOut;
        TransitionDialogOutEaseType = GoEaseType.SineIn;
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
        TransitionStyle = TransitionStyles.Right;
        // Builds the chrome and, if a server session already exists, the first tab's content.
        Layout();
    }
    /// <summary>
    /// This is called whenever the window changes sizes but we still need to re-do the layout
    /// </summary>
    public void Layout()
    {
        // The chrome is rebuilt or reconstrained on every call, even before a session exists, so
        // the tabs and dialog box are always present.
        Layout(LayoutStyles.WithinParentBounds);

        // If we don't have an active session, then don't bother, user is hitting the guild button before we've
        // established the session with the login server, HUD.cs will turn our page back on as soon as we've made
        // the commection
        if (!FServer.HaveEstablished)
        {
            // A null parent centres the spinner in the dialog; returning here leaves any existing
            // tab content untouched until OnEstablishedSession calls Layout again.
            TurnOnSpinner(null);
            return;
        }

        // Passing false skips the dialog-only resize because ResizeChildren at the end of this
        // method runs anyway.
        TurnOffSpinner(false);

        // Must run before the branch below, because it sets mCurrentTab: a player in a guild gets
        // MyGuild, and one with no guild, no pending request and tab 2 tapped gets Find.
        RefreshGuild();

        // Each branch disables the other three sets, and those Disable methods also null the
        // shared mTitle, mDescription, mMyGuildInfo and mMyGuildLeaveButton. The shared widgets
        // are therefore rebuilt on every Layout with the right text and handler, while widgets
        // unique to the active tab, such as the name box or search list, survive and keep their
        // contents.
        if (mCurrentTab == TabNames.Create)
        {
            DisableGuildFind();
            DisableGuildRequestPending();
            DisableMyGuild();
            EnableGuildCreate();
        }
        else if (mCurrentTab == TabNames.Find)
        {
            DisableGuildCreate();
            DisableGuildRequestPending();
            DisableMyGuild();
            EnableGuildFind();
        }
        else if (mCurrentTab == TabNames.GuildRequestPending)
        {
            DisableGuildCreate();
            DisableGuildFind();
            DisableMyGuild();
            EnableGuildRequestPending();
        }
        else if (mCurrentTab == TabNames.MyGuild)
        {
            DisableGuildCreate();
            DisableGuildFind();
            DisableGuildRequestPending();
            EnableMyGuild();
        }

        // Applies all the constraints set above, for the chrome and for the content just built.
        ResizeChildren();
    }
    /// <summary>
    /// Layouts this instance.
    /// </summary>
    public override void Layout(LayoutStyles style)
    {
        // Each node is created once behind a null check, and only its constraints and parenting
        // are reapplied on later calls, so button handlers are not added twice.
        base.Layout(style);

        // Our background for mouse blocking
        if (mBackground == null)
        {
            mBackground = new FUICollider("Guilds", false);
            // Removing before adding keeps the subscription single, however often this block runs.
            mBackground.SignalRelease -= new Action<FUICollider, FTouch>(HandleBackgroundTap);
            mBackground.SignalRelease += new Action<FUICollider, FTouch>(HandleBackgroundTap);
        }
        // Sizes the collider to the whole screen, rounded down to whole units, so any tap outside
        // the dialog reaches HandleBackgroundTap and closes the page.
        mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.AbsoluteScaled);
        AddChild(mBackground);

        // The dialog background collider
        if (mDialogCollider == null)
        {
            mDialogCollider = new FUICollider("GuildsDialogCollider", false);
        }
        mDialogCollider.SetSize(Mathf.FloorToInt(DialogSize.x), Mathf.FloorToInt(DialogSize.y));
        mDialogCollider.AddSimpleConstraintX(DialogSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        mDialogCollider.AddSimpleConstraintY(DialogSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.AbsoluteScaled);
        AddChild(mDialogCollider);

        // Our main dialog
        if (mDialog == null)
        {
            mDialog = new FNode("DialogGuilds");
        }
        // The dialog node has the same size and centre as the collider beneath it, so the content
        // and the tap-blocking area line up.
        mDialog.AddSimpleConstraintX(DialogSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddSimpleConstraintY(DialogSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.AbsoluteScaled);
        AddChild(mDialog);

        // Our dialog background
        if (mDialogBackground == null)
        {
            mDialogBackground = new FSlicedSprite("VectorBox06.png", -1f);
        }
        mDialogBackground.AddSimpleConstraintX(DialogSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        mDialogBackground.AddSimpleConstraintY(DialogSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mDialogBackground);

        // The dragon
        if (mDragon == null)
        {
            mDragon = new FSprite("Dragon", FHUD.DragonSpriteName);
        }
        // Pinned to the lower right corner of the dialog box, with offsets taken from FHUD so it
        // matches the dragon placement used there.
        mDragon.AddSimpleConstraintX(FHUD.DragonSpriteSize.x, mDialogBackground, FNode.Sides.Right, FNode.Sides.Right, -FHUD.DragonSpriteOffset.x, FNode.ScaleControls.AbsoluteScaled);
        mDragon.AddSimpleConstraintY(FHUD.DragonSpriteSize.y, mDialogBackground, FNode.Sides.Bottom, FNode.Sides.Bottom, FHUD.DragonSpriteOffset.y, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mDragon);

        // Our buttons
        float offsetY = 10;
        // Tab nodes are constrained against mDialogBackground's edges, 16 units in from the left,
        // with offsetY (10) as the vertical offset; tab 2 sits 16 units to the right of tab 1.
        if (mTab1Node == null)
        {
            mTab1Node = new FNode("Tab1Node");
        }
        mTab1Node.AddSimpleConstraintX(TextButtonSize.x, mDialogBackground, FNode.Sides.Left, FNode.Sides.Left, 16, FNode.ScaleControls.AbsoluteScaled);
        mTab1Node.AddSimpleConstraintY(TextButtonSize.y, mDialogBackground, FNode.Sides.Top, FNode.Sides.Bottom, -offsetY, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mTab1Node);

        if (mTab1 == null)
        {
            mTab1 = new FUIButton("Tab1");
            mTab1.SetBackground("VectorBox03Tab.png", false);
            // The tab art is rotated a quarter turn, which is why its constraints below swap the
            // two sizes.
            mTab1.Rotation = 90;
            mTab1.HandleRelease -= new Action<FUIButton, FTouch>(HandleTab1Button);
            mTab1.HandleRelease += new Action<FUIButton, FTouch>(HandleTab1Button);
        }
        // Width uses TextButtonSize.y (72) and height uses TextButtonSize.x (250), so after
        // rotation the button covers a 250 by 72 area like its node.
        mTab1.AddSimpleConstraintX(TextButtonSize.y, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        mTab1.AddSimpleConstraintY(TextButtonSize.x, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.AbsoluteScaled);
        mTab1Node.AddChild(mTab1);

        if (mTab1Text == null)
        {
            mTab1Text = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("Guilds.Create"), 36);
        }
        // The caption box is 20 units smaller than the tab each way, which is 230 by 52.
        mTab1Text.AddSimpleConstraintX(TextButtonSize.x - 20, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        mTab1Text.AddSimpleConstraintY(TextButtonSize.y - 20, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.AbsoluteScaled);
        mTab1Node.AddChild(mTab1Text);

        // Tab2 (Find Guild) is only visible when you don't have a guild, because once you have one
        // you shouldn't be able to search
        if (mTab2Node == null)
        {
            mTab2Node = new FNode("Tab1Node");
        }
        mTab2Node.AddSimpleConstraintX(TextButtonSize.x, mTab1Node, FNode.Sides.Right, FNode.Sides.Left, 16, FNode.ScaleControls.AbsoluteScaled);
        mTab2Node.AddSimpleConstraintY(TextButtonSize.y, mDialogBackground, FNode.Sides.Top, FNode.Sides.Bottom, -offsetY, FNode.ScaleControls.AbsoluteScaled);
        // The constraints are set either way, so RefreshGuild can later add this node back without
        // repositioning it.
        if (mCurrentGuild == null)
        {
            mDialog.AddChild(mTab2Node);
        }
        // Draw order decides which tab looks selected, and tab 2 starts behind tab 1; RefreshGuild
        // reorders both.
        mTab2Node.MoveToBottom();
        if (mTab2 == null)
        {
            mTab2 = new FUIButton("Tab1");
            mTab2.SetBackground("VectorBox03Tab.png", false);
            mTab2.Rotation = 90;
            mTab2.HandleRelease -= new Action<FUIButton, FTouch>(HandleTab2Button);
            mTab2.HandleRelease += new Action<FUIButton, FTouch>(HandleTab2Button);
        }
        mTab2.AddSimpleConstraintX(TextButtonSize.y, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        mTab2.AddSimpleConstraintY(TextButtonSize.x, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.AbsoluteScaled);
        mTab2Node.AddChild(mTab2);

        if (mTab2Text == null)
        {
            mTab2Text = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("Guilds.Find"), 36);
        }
        mTab2Text.AddSimpleConstraintX(TextButtonSize.x - 20, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        mTab2Text.AddSimpleConstraintY(TextButtonSize.y - 20, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.AbsoluteScaled);
        mTab2Node.AddChild(mTab2Text);
    }
    // We currently don't have a guild
    protected void EnableGuildCreate()
    {
        // Title
        if (mTitle == null)
        {
            mTitle = new FLabel(FHUD.DefaultTitleFontStyle, FLoc.GetString("Guilds.Create.Title"), 36);
        }
        // The title is 368 by 72, hanging ButtonSpacing below the dialog's top.
        mTitle.AddSimpleConstraintX(368, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        mTitle.AddSimpleConstraintY(72, null, FNode.Sides.Top, FNode.Sides.Top, -ButtonSpacing, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mTitle);

        // Description
        if (mDescription == null)
        {
            mDescription = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("Guilds.Create.Description"), 24);
            // Long localised descriptions wrap within the 880-wide box (dialog width minus 20)
            // instead of overflowing.
            mDescription.ClipAndWrap(true);
        }
        mDescription.AddSimpleConstraintX(DialogSize.x - 20, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        // The description is 104 high and starts 5 units below the title's bottom, and the label
        // row below is chained to it the same way.
        mDescription.AddSimpleConstraintY(104, mTitle, FNode.Sides.Bottom, FNode.Sides.Top, -5, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mDescription);

        if (mGuildNameLabel == null)
        {
            mGuildNameLabel = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("Guilds.Name"), (int)TextSize);
            mGuildNameLabel.Color = Color.white;
            mGuildNameLabel.Justify(FNode.Sides.Left, FNode.Sides.Middle);
        }
        // The label sits 75 units in from the left edge and the input box 75 units in from the
        // right, and the box is centred on the label's row.
        mGuildNameLabel.AddSimpleConstraintX(300, null, FNode.Sides.Left, FNode.Sides.Left, 75, FNode.ScaleControls.AbsoluteScaled);
        mGuildNameLabel.AddSimpleConstraintY(48, mDescription, FNode.Sides.Bottom, FNode.Sides.Top, -20, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mGuildNameLabel);

        // Guild name entry
        string guildname = "";
        // The box starts empty; because only DisableGuildCreate nulls it, a typed name survives
        // the Layout calls made while the create tab stays active.
        if (mGuildNameButton == null)
        {
            mGuildNameButton = new FUIButton("GuildName");
            mGuildNameButton.SetBackground("WhiteBlock.png", false);
            mGuildNameButton.SetText(guildname, FHUD.DefaultFontStyle, TextSize, 6);
            mGuildNameButton.SetForegroundColor(Color.black);
            mGuildNameButton.HandleRelease -= new Action<FUIButton, FTouch>(HandleGuildNameButton);
            mGuildNameButton.HandleRelease += new Action<FUIButton, FTouch>(HandleGuildNameButton);
        }
        mGuildNameButton.AddSimpleConstraintX(InputBoxSize.x, null, FNode.Sides.Right, FNode.Sides.Right, -75, FNode.ScaleControls.AbsoluteScaled);
        mGuildNameButton.AddSimpleConstraintY(InputBoxSize.y, mGuildNameLabel, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mGuildNameButton);

        // Hint text
        if (mGuildCreateHint == null)
        {
            mGuildCreateHint = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("Guilds.Create.Hint"), TextSize);
            // The hint is drawn in a colour parsed from a hex string, so it reads as placeholder
            // text over the white box.
            mGuildCreateHint.Color = FUtil.FromHex(Color, "70707070");
        }
        mGuildCreateHint.AddSimpleConstraintX(InputBoxSize.x - 20, mGuildNameButton, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        mGuildCreateHint.AddSimpleConstraintY(InputBoxSize.y - 5, mGuildNameButton, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.AbsoluteScaled);
        // The hint acts as a placeholder: it is attached only while the name box is empty, and
        // SetGuildNameButtonText toggles it the same way after typing.
        if (FUtil.Valid(mGuildNameButton.Text()))
        {
            mGuildCreateHint.RemoveFromContainer();
        }
        else
        {
            mDialog.AddChild(mGuildCreateHint);
        }

        // Create button
        if (mCreateButton == null)
        {
            mCreateButton = new FUIButton("Create");
            mCreateButton.SetBackground(FHUD.DefaultButtonBGImage, true);
            mCreateButton.SetText(FLoc.GetString("Guilds.Create"), FHUD.DefaultTitleFontStyle, TextSize, 14);
            mCreateButton.HandleRelease -= new Action<FUIButton, FTouch>(HandleCreateButton);
            mCreateButton.HandleRelease += new Action<FUIButton, FTouch>(HandleCreateButton);
        }
        mCreateButton.AddSimpleConstraintX(TextButtonSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        // The Create button is 250 by 72, anchored near the dialog's bottom with a 7-unit offset.
        mCreateButton.AddSimpleConstraintY(TextButtonSize.y, null, FNode.Sides.Bottom, FNode.Sides.Middle, 7, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mCreateButton);
    }
    // Leaving the create tab, pull this stuff off our dialog
    protected void DisableGuildCreate()
    {
        // Called from every Layout that shows another tab, including when these fields are already
        // null, and nulling them makes the next EnableGuildCreate build fresh widgets.
        FNode.Cleanup(mCreateButton);
        mCreateButton = null;
        FNode.Cleanup(mGuildNameButton);
        mGuildNameButton = null;
        FNode.Cleanup(mGuildNameLabel);
        mGuildNameLabel = null;
        FNode.Cleanup(mGuildCreateHint);
        mGuildCreateHint = null;
        FNode.Cleanup(mDescription);
        mDescription = null;
        FNode.Cleanup(mTitle);
        mTitle = null;
    }
    // Enable guild find
    protected void EnableGuildFind()
    {
        // Title
        if (mTitle == null)
        {
            mTitle = new FLabel(FHUD.DefaultTitleFontStyle, FLoc.GetString("Guilds.Find.Title"), 36);
        }
        mTitle.AddSimpleConstraintX(368, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        mTitle.AddSimpleConstraintY(64, null, FNode.Sides.Top, FNode.Sides.Top, -ButtonSpacing, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mTitle);

        // Description
        if (mDescription == null)
        {
            mDescription = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("Guilds.Find.Description"), 24);
            mDescription.ClipAndWrap(true);
        }
        mDescription.AddSimpleConstraintX(DialogSize.x - 20, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        // The find tab uses a 64-high title and a 72-high description, shorter than the create
        // tab's, to leave room for the search panel.
        mDescription.AddSimpleConstraintY(72, mTitle, FNode.Sides.Bottom, FNode.Sides.Top, -5, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mDescription);

        if (mGuildSearchBG == null)
        {
            mGuildSearchBG = new FSlicedSprite("VectorBox04.png", -1f);
        }
        // The search panel is anchored 40 units in from the dialog's left and bottom, and the
        // search box, instructions and results list are chained beneath its top.
        mGuildSearchBG.AddSimpleConstraintX(GuildSearchBGSize.x, null, FNode.Sides.Left, FNode.Sides.Left, 40, FNode.ScaleControls.AbsoluteScaled);
        mGuildSearchBG.AddSimpleConstraintY(GuildSearchBGSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 40, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mGuildSearchBG);

        // Search button
        if (mGuildSearchButton == null)
        {
            // Tapping opens the keyboard through HandleFindButton; the button's text then holds
            // the submitted search term.
            mGuildSearchButton = new FUIButton("Search");
            mGuildSearchButton.SetBackground("WhiteBlock.png", false);
            mGuildSearchButton.SetText(string.Empty, FHUD.DefaultFontStyle, TextSize, 6);
            mGuildSearchButton.SetForegroundColor(Color.black);
            mGuildSearchButton.HandleRelease -= new Action<FUIButton, FTouch>(HandleFindButton);
            mGuildSearchButton.HandleRelease += new Action<FUIButton, FTouch>(HandleFindButton);
        }
        // The box is 40 narrower than InputBoxSize (360) and hangs 20 units below the panel's top.
        mGuildSearchButton.AddSimpleConstraintX(InputBoxSize.x - 40, mGuildSearchBG, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        mGuildSearchButton.AddSimpleConstraintY(InputBoxSize.y, mGuildSearchBG, FNode.Sides.Top, FNode.Sides.Top, -20, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mGuildSearchButton);

        if (mGuildSearchIcon == null)
        {
            // A 32 by 32 icon inset 5 units from the search box's left edge.
            mGuildSearchIcon = new FSprite("SearchIcon", "MoreInfoButton.png");
        }
        mGuildSearchIcon.AddSimpleConstraintX(32, mGuildSearchButton, FNode.Sides.Left, FNode.Sides.Left, 5, FNode.ScaleControls.AbsoluteScaled);
        mGuildSearchIcon.AddSimpleConstraintY(32, mGuildSearchButton, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mGuildSearchIcon);

        // Search instructions
        if (mGuildSearchInstructions == null)
        {
            mGuildSearchInstructions = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("Guilds.Find.Instructions"), 24);
        }
        mGuildSearchInstructions.AddSimpleConstraintX(InputBoxSize.x, mGuildSearchButton, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        mGuildSearchInstructions.AddSimpleConstraintY(32, mGuildSearchButton, FNode.Sides.Bottom, FNode.Sides.Top, -5, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mGuildSearchInstructions);

        if (mGuildSearchGuilds == null)
        {
            // Initialize runs only on creation, and the list persists across Layout calls while
            // the find tab stays active.
            mGuildSearchGuilds = new FUIScrollList("GuildListForSearch");
            mGuildSearchGuilds.Initialize(GuildSearchListSize, GuildSearchListItemSize);
        }
        mGuildSearchGuilds.AddSimpleConstraintX(GuildSearchListSize.x, mGuildSearchInstructions, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        mGuildSearchGuilds.AddSimpleConstraintY(GuildSearchListSize.y, mGuildSearchInstructions, FNode.Sides.Bottom, FNode.Sides.Top, -3, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mGuildSearchGuilds);
        // These properties are set after the list is attached; scrolling is vertical only and rows
        // outside the list bounds are clipped.
        mGuildSearchGuilds.ClipToExtents = true;
        mGuildSearchGuilds.CanScrollX = false;
        mGuildSearchGuilds.CanScrollY = true;
        // Re-stacks whatever rows the list already holds; FindGuild repeats this after adding
        // results.
        mGuildSearchGuilds.LayoutVertical(GuildSearchListSize, GuildSearchListItemSize);

        // Search result label
        if (mGuildSearchCurSelected == null)
        {
            mGuildSearchCurSelected = new FLabel(FHUD.DefaultTitleFontStyle, string.Empty, 36);
        }
        // The selected-guild label sits on the right half, 40 units from the dialog's right edge
        // and level with the search box.
        mGuildSearchCurSelected.AddSimpleConstraintX(InputBoxSize.x, null, FNode.Sides.Right, FNode.Sides.Right, -40, FNode.ScaleControls.AbsoluteScaled);
        mGuildSearchCurSelected.AddSimpleConstraintY(InputBoxSize.y, mGuildSearchButton, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mGuildSearchCurSelected);

        if (mGuildSearchMembers == null)
        {
            mGuildSearchMembers = new FUIScrollList("GuildListForSearch");
            mGuildSearchMembers.Initialize(GuildSearchMemberListSize, GuildSearchMemberListItemSize);
        }
        mGuildSearchMembers.AddSimpleConstraintX(GuildSearchMemberListSize.x, mGuildSearchCurSelected, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        // The member list sits 10 units under the selected-guild label, and the Join button is
        // centred on this list horizontally.
        mGuildSearchMembers.AddSimpleConstraintY(GuildSearchMemberListSize.y, mGuildSearchCurSelected, FNode.Sides.Bottom, FNode.Sides.Top, -10, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mGuildSearchMembers);
        mGuildSearchMembers.ClipToExtents = true;
        mGuildSearchMembers.CanScrollX = false;
        mGuildSearchMembers.CanScrollY = true;
        mGuildSearchMembers.LayoutVertical(GuildSearchMemberListSize, GuildSearchMemberListItemSize);

        // Hint text
        if (mGuildSearchHint == null)
        {
            mGuildSearchHint = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("Guilds.Find.Hint"), TextSize);
            mGuildSearchHint.Color = FUtil.FromHex(Color, "70707070");
        }
        mGuildSearchHint.AddSimpleConstraintX(InputBoxSize.x - 60, mGuildSearchButton, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        mGuildSearchHint.AddSimpleConstraintY(InputBoxSize.y - 10, mGuildSearchButton, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.AbsoluteScaled);
        // Same placeholder rule as the create tab: the hint shows only while the search box has no
        // valid text.
        if (FUtil.Valid(mGuildSearchButton.Text()))
        {
            mGuildSearchHint.RemoveFromContainer();
        }
        else
        {
            mDialog.AddChild(mGuildSearchHint);
        }

        // Join button
        if (mGuildSearchJoin == null)
        {
            mGuildSearchJoin = new FUIButton("Create");
            mGuildSearchJoin.SetBackground("InnerButtonBlue.png", false);
            mGuildSearchJoin.SetText(FLoc.GetString("Guilds.Join"), FHUD.DefaultTitleFontStyle, TextSize, 14);
            mGuildSearchJoin.HandleRelease -= new Action<FUIButton, FTouch>(HandleJoinButton);
            mGuildSearchJoin.HandleRelease += new Action<FUIButton, FTouch>(HandleJoinButton);
        }
        mGuildSearchJoin.AddSimpleConstraintX(TextButtonSize.x, mGuildSearchMembers, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        // Placed 26 units up from the dialog's bottom, below the member list.
        mGuildSearchJoin.AddSimpleConstraintY(TextButtonSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 26, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mGuildSearchJoin);

        if (mGuildSearchNothingToSee == null)
        {
            // Wraps inside one row's width minus 32 (288) and is centred over the results list,
            // where FindGuild shows it for an empty result.
            mGuildSearchNothingToSee = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("GuildFind.NothingInList"), 36);
            mGuildSearchNothingToSee.ClipAndWrap(true);
            mGuildSearchNothingToSee.Visible = false;
        }
        mGuildSearchNothingToSee.AddSimpleConstraintX(GuildSearchListItemSize.x - 32, mGuildSearchGuilds, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        mGuildSearchNothingToSee.AddSimpleConstraintY(GuildSearchListItemSize.y, mGuildSearchGuilds, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mGuildSearchNothingToSee);
    }
    // Leaving the find tab, pull this stuff off our dialog
    protected void DisableGuildFind()
    {
        // Drops all search widgets, so returning to this tab shows an empty search box and an
        // empty results list.
        FNode.Cleanup(mGuildSearchJoin);
        mGuildSearchJoin = null;
        FNode.Cleanup(mGuildSearchMembers);
        mGuildSearchMembers = null;
        FNode.Cleanup(mGuildSearchGuilds);
        mGuildSearchGuilds = null;
        FNode.Cleanup(mGuildSearchInstructions);
        mGuildSearchInstructions = null;
        FNode.Cleanup(mGuildSearchIcon);
        mGuildSearchIcon = null;
        FNode.Cleanup(mGuildSearchButton);
        mGuildSearchButton = null;
        FNode.Cleanup(mGuildSearchBG);
        mGuildSearchBG = null;
        // With this label nulled, the FoundGuild setter stops writing names, but FoundGuild itself
        // keeps its value.
        FNode.Cleanup(mGuildSearchCurSelected);
        mGuildSearchCurSelected = null;
        FNode.Cleanup(mGuildSearchHint);
        mGuildSearchHint = null;
        FNode.Cleanup(mGuildSearchNothingToSee);
        mGuildSearchNothingToSee = null;
        FNode.Cleanup(mDescription);
        mDescription = null;
        FNode.Cleanup(mTitle);
        mTitle = null;
    }

    /// <summary>
    /// RefreshGuild chooses this tab only when a pending request exists, so the guard matters only
    /// if that state changes between the two checks.
    /// </summary>
    protected void EnableGuildRequestPending()
    {
        if (!FServer.Guild.HavePendingJoinRequest)
        {
            return;
        }
        // Title
        if (mTitle == null)
        {
            // Titled with the guild the request went to, in the regular font rather than the title
            // font.
            mTitle = new FLabel(FHUD.DefaultFontStyle, FServer.Guild.PendingGuildName, 36);
        }
        mTitle.AddSimpleConstraintX(500, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        // Placed 100 units below the top, lower than the other tabs' titles.
        mTitle.AddSimpleConstraintY(64, null, FNode.Sides.Top, FNode.Sides.Top, -100, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mTitle);

        // Description
        if (mMyGuildInfo == null)
        {
            // Reuses the my-guild info label as this tab's body text, which is why both tabs'
            // Disable methods null it.
            mMyGuildInfo = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("Guilds.PendingJoin.Body"), 24);
        }
        mMyGuildInfo.AddSimpleConstraintX(500, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        mMyGuildInfo.AddSimpleConstraintY(32, mTitle, FNode.Sides.Bottom, FNode.Sides.Top, -50, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mMyGuildInfo);

        // Cancel request button
        if (mMyGuildLeaveButton == null)
        {
            // The shared leave-button field is wired to HandleCancelRequestButton here; since
            // Layout always nulls it first, the my-guild Leave handler is never attached alongside
            // it.
            mMyGuildLeaveButton = new FUIButton("LeaveGuild");
            mMyGuildLeaveButton.SetBackground(FHUD.DefaultButtonBGImage, true);
            mMyGuildLeaveButton.SetText(FLoc.GetString("Guilds.PendingJoin.Cancel"), FHUD.DefaultTitleFontStyle, TextSize, 14);
            mMyGuildLeaveButton.HandleRelease -= new Action<FUIButton, FTouch>(HandleCancelRequestButton);
            mMyGuildLeaveButton.HandleRelease += new Action<FUIButton, FTouch>(HandleCancelRequestButton);
        }
        mMyGuildLeaveButton.AddSimpleConstraintX(TextButtonSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        mMyGuildLeaveButton.AddSimpleConstraintY(TextButtonSize.y, null, FNode.Sides.Bottom, FNode.Sides.Middle, 7, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mMyGuildLeaveButton);
    }

    protected void DisableGuildRequestPending()
    {
        // Clears only the three fields this tab builds, and each is also shared with the my-guild
        // tab.
        FNode.Cleanup(mTitle);
        mTitle = null;
        FNode.Cleanup(mMyGuildInfo);
        mMyGuildInfo = null;
        FNode.Cleanup(mMyGuildLeaveButton);
        mMyGuildLeaveButton = null;
    }

    // We are in a guild
    protected void EnableMyGuild()
    {
        // Nothing is built without a cached guild, which RefreshGuild sets whenever it picks this
        // tab.
        if (mCurrentGuild == null)
        {
            return;
        }
        // Title
        if (mTitle == null)
        {
            // The title is always created fresh here, because DisableGuildRequestPending nulls
            // mTitle earlier in the same Layout, so it shows the current guild name.
            mTitle = new FLabel(FHUD.DefaultFontStyle, mCurrentGuild.Name, 36);
        }
        mTitle.AddSimpleConstraintX(368, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        mTitle.AddSimpleConstraintY(64, null, FNode.Sides.Top, FNode.Sides.Top, -ButtonSpacing, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mTitle);

        // Description
        if (mMyGuildInfo == null)
        {
            mMyGuildInfo = new FLabel(FHUD.DefaultFontStyle, FLoc.GetString("Guilds.Members"), 24);
        }
        mMyGuildInfo.AddSimpleConstraintX(368, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        mMyGuildInfo.AddSimpleConstraintY(32, mTitle, FNode.Sides.Bottom, FNode.Sides.Top, -5, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mMyGuildInfo);
        // Must follow the label's creation, since RefreshMyGuildInfo returns early when the label
        // is null.
        RefreshMyGuildInfo();

        if (mMyGuildMembers == null)
        {
            mMyGuildMembers = new FUIScrollList("GuildMembers");
            // Rows are 750 by 100 in a 760 by 220 window, so two full rows show at once and the
            // rest scroll.
            mMyGuildMembers.Initialize(GuildMemberListSize, GuildMemberListItemSize);
        }
        mMyGuildMembers.AddSimpleConstraintX(GuildMemberListSize.x, mMyGuildInfo, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        mMyGuildMembers.AddSimpleConstraintY(GuildMemberListSize.y, mMyGuildInfo, FNode.Sides.Bottom, FNode.Sides.Top, -3, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mMyGuildMembers);
        mMyGuildMembers.ClipToExtents = true;
        mMyGuildMembers.CanScrollX = false;
        mMyGuildMembers.CanScrollY = true;
        mMyGuildMembers.LayoutVertical(GuildMemberListSize, GuildMemberListItemSize);
        // Fills the list on each Layout, so every member or request event shows fresh rows.
        FillGuildMembers();

        // Leave button
        if (mMyGuildLeaveButton == null)
        {
            // In this tab the shared button means leave the guild and is wired to
            // HandleLeaveButton.
            mMyGuildLeaveButton = new FUIButton("LeaveGuild");
            mMyGuildLeaveButton.SetBackground(FHUD.DefaultButtonBGImage, true);
            mMyGuildLeaveButton.SetText(FLoc.GetString("Guilds.Leave"), FHUD.DefaultTitleFontStyle, TextSize, 14);
            mMyGuildLeaveButton.HandleRelease -= new Action<FUIButton, FTouch>(HandleLeaveButton);
            mMyGuildLeaveButton.HandleRelease += new Action<FUIButton, FTouch>(HandleLeaveButton);
        }
        mMyGuildLeaveButton.AddSimpleConstraintX(TextButtonSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        mMyGuildLeaveButton.AddSimpleConstraintY(TextButtonSize.y, null, FNode.Sides.Bottom, FNode.Sides.Middle, 7, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mMyGuildLeaveButton);
    }
    // No longer have a guild, pull this stuff off our dialog
    protected void DisableMyGuild()
    {
        // DisableMyGuild also drops mDescription and mTitle, which the create and find tabs
        // rebuild with their own text.
        FNode.Cleanup(mMyGuildLeaveButton);
        mMyGuildLeaveButton = null;
        FNode.Cleanup(mMyGuildMembers);
        mMyGuildMembers = null;
        FNode.Cleanup(mMyGuildInfo);
        mMyGuildInfo = null;
        FNode.Cleanup(mDescription);
        mDescription = null;
        FNode.Cleanup(mTitle);
        mTitle = null;
    }
    /// <summary>
    /// Every member and join-request event rebuilds the whole layout, which refills the member list
    /// and member count from mCurrentGuild.
    /// </summary>
    protected void OnMemberAdded(FGuildMember member)
    {
        Layout();
    }
    protected void OnMemberRemoved(FGuildMember member)
    {
        Layout();
    }
    protected void OnMemberUpdated(FGuildMember member)
    {
        Layout();
    }
    protected void OnRequestToJoinRemoved(FGuildRequestToJoin request)
    {
        Layout();
    }
    protected void OnRequestToJoinAdded(FGuildRequestToJoin request)
    {
        Layout();
    }
    /// <summary>
    /// Uses mTab1Node, mTab2Node, mTab1Text and mDialog, so the chrome from Layout(LayoutStyles)
    /// must already exist.
    /// </summary>
    protected void RefreshGuild()
    {
        // Without a session nothing changes, and mCurrentTab keeps its previous value.
        if (FServer.HaveEstablished)
        {
            // Membership overrides the tapped tab: the find tab is removed and tab 1 is relabelled
            // as the guild tab.
            if (FServer.Guild.HaveGuild)
            {
                mCurrentGuild = FServer.Guild.CurrentGuild;
                mCurrentTab = TabNames.MyGuild;
                mTab2Node.RemoveFromContainer();
                mTab1Node.MoveToTop();
                mTab1Text.Text = FLoc.GetString("Guilds.Title");
            }
            else
            {
                mCurrentGuild = null;
                // A pending request hides the find tab too, so the player cannot search or create
                // while waiting.
                if (FServer.Guild.HavePendingJoinRequest)
                {
                    mCurrentTab = TabNames.GuildRequestPending;
                    mTab2Node.RemoveFromContainer();
                    mTab1Node.MoveToTop();
                    mTab1Text.Text = FLoc.GetString("Guilds.Title");
                }
                else
                {
                    // Only with neither a guild nor a pending request do both tabs show, with
                    // their create and find captions restored.
                    mDialog.AddChild(mTab2Node);
                    mTab1Text.Text = FLoc.GetString("Guilds.Create");
                    mTab2Text.Text = FLoc.GetString("Guilds.Find");
                    // The tapped tab is brought to the front of the draw order; for example, after
                    // tapping tab 2, mCurrentTabNumber is 2, so Find is chosen and tab 2 is drawn
                    // above tab 1.
                    if (mCurrentTabNumber == 2)
                    {
                        mCurrentTab = TabNames.Find;
                        mTab2Node.MoveToTop();
                        mTab1Node.MoveToBottom();
                    }
                    else
                    {
                        mCurrentTab = TabNames.Create;
                        mTab1Node.MoveToTop();
                        mTab2Node.MoveToBottom();
                    }
                }
            }
        }
    }
    /// <summary>
    /// Public so the count line can be refreshed without a full Layout; it does nothing unless the
    /// info label exists.
    /// </summary>
    public void RefreshMyGuildInfo()
    {
        if (mMyGuildInfo == null)
        {
            return;
        }
        // For example, 5 members and 2 pending requests give the formatted member count, two
        // spaces, then the formatted request count; with 0 requests only the member part is shown.
        string memberInfo = FLoc.Format("Guilds.Members.Count", mCurrentGuild.MemberCount);
        if (mCurrentGuild.PendingRequestCount > 0)
        {
            memberInfo = memberInfo + "  " + FLoc.Format("Guilds.Requests.Count", mCurrentGuild.PendingRequestCount);
        }
        mMyGuildInfo.Text = memberInfo;
    }
    /// <summary>
    /// Fired once the login session exists; Layout then replaces the waiting spinner with real tab
    /// content.
    /// </summary>
    protected void OnEstablishedSession()
    {
        Layout();
    }
    /// <summary>
    /// Joining or leaving changes which tabs exist, so the tab state is refreshed before the layout
    /// is rebuilt.
    /// </summary>
    protected void OnGuildJoined(FGuild guild)
    {
        RefreshGuild();
        Layout();
    }
    protected void OnGuildLeft(FGuild guild)
    {
        RefreshGuild();
        Layout();
    }
    /// <summary>
    /// This page has been added to the stage
    /// </summary>
    public override void HandleAddedToStage()
    {
        // This will cause a server query which is all we need. At the next interval, it will refresher if we don't have an established
        // connection at this point anyway
        FServer.Guild.Refresh(null);

        // The server refresh is requested first so that fresh guild data can arrive while the page
        // sets up.
        base.HandleAddedToStage();
        // Clears the previous visit's selection; because the setter ignores null for the label,
        // this does not blank any label text.
        FoundGuild = null;

        // Each subscription is removed before it is added, so repeated stage entries never double
        // the handlers; HandleRemovedFromStage removes the same set.
        FServer.Guild.GuildJoined -= OnGuildJoined;
        FServer.Guild.GuildJoined += OnGuildJoined;
        FServer.Guild.GuildLeft -= OnGuildLeft;
        FServer.Guild.GuildLeft += OnGuildLeft;
        FServer.Guild.MemberAdded -= OnMemberAdded;
        FServer.Guild.MemberAdded += OnMemberAdded;
        FServer.Guild.MemberRemoved -= OnMemberRemoved;
        FServer.Guild.MemberRemoved += OnMemberRemoved;
        FServer.Guild.MemberUpdated -= OnMemberUpdated;
        FServer.Guild.MemberUpdated += OnMemberUpdated;
        FServer.Guild.RequestToJoinAdded -= OnRequestToJoinAdded;
        FServer.Guild.RequestToJoinAdded += OnRequestToJoinAdded;
        FServer.Guild.RequestToJoinRemoved -= OnRequestToJoinRemoved;
        FServer.Guild.RequestToJoinRemoved += OnRequestToJoinRemoved;
        FServer.EstablishedSession -= OnEstablishedSession;
        FServer.EstablishedSession += OnEstablishedSession;
        // Chooses the tab from current server state before Layout builds it, then the dialog
        // animates in.
        RefreshGuild();
        Layout();
        TransitionIn(mDialog);
    }

    /// <summary>
    /// This page has been removed from the stage
    /// </summary>
    public override void HandleRemovedFromStage()
    {
        // Unsubscribes from the same events HandleAddedToStage subscribed to, so a page off stage
        // no longer rebuilds on server events.
        base.HandleRemovedFromStage();
        FServer.Guild.GuildJoined -= OnGuildJoined;
        FServer.Guild.GuildLeft -= OnGuildLeft;
        FServer.Guild.MemberAdded -= OnMemberAdded;
        FServer.Guild.MemberRemoved -= OnMemberRemoved;
        FServer.Guild.MemberUpdated -= OnMemberUpdated;
        FServer.Guild.RequestToJoinAdded -= OnRequestToJoinAdded;
        FServer.Guild.RequestToJoinRemoved -= OnRequestToJoinRemoved;
        FServer.EstablishedSession -= OnEstablishedSession;
        // An open keyboard is closed and every KeyboardDone listener is removed, so a create or
        // find handler left waiting cannot fire on a later visit.
        if (mKeyboard != null)
        {
            mKeyboard.active = false;
            mKeyboard = null;
            if (KeyboardDone != null)
            {
                // Copies the listeners through GetInvocationList before removing them, because the
                // event's delegate changes with each removal.
                foreach (Action<string> listener in KeyboardDone.GetInvocationList())
                {
                    KeyboardDone -= listener;
                }
            }
        }
        // Requests one more refresh when the page closes, with no callback.
        FServer.Guild.Refresh(null);
    }
    /// <summary>
    /// Platform back button
    /// </summary>
    public override bool HandleAndroidBackButton()
    {
        // Closes the page the same way a background tap does; returning true reports the back
        // press as handled.
        TransitionOut(mDialog);
        return true;
    }
    /// <summary>
    /// Handles our per-frame business
    /// </summary>
    protected override void HandleUpdate()
    {
        // The keyboard is polled here each frame because TouchScreenKeyboard reports completion
        // through its done and wasCanceled flags.
        base.HandleUpdate();

        // If we are processing a keyboard, check it
        if (mKeyboard != null)
        {
            // On submit the typed text goes to the current handler, and mKeyboard is cleared so
            // the same result is not delivered twice.
            if (mKeyboard.done)
            {
                if (KeyboardDone != null)
                {
                    KeyboardDone.Invoke(mKeyboard.text);
                }
                mKeyboard = null;
            }
            else if (mKeyboard.wasCanceled)
            {
                // On cancel, null is delivered so the waiting handler still runs and unsubscribes;
                // OnFindKeyboardDone then skips the search, and OnCreateKeyboardDone passes null
                // on to the name box.
                mKeyboard = null;
                KeyboardDone.Invoke(null);
            }

            // Unity hides the status bar if you open their touch handling keyboard, this just reverts it
            AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            // Through JNI, calls the current Unity activity's no-argument void method
            // enableImmersiveSticky; this runs every frame while a keyboard is tracked, including
            // the frame it closes.
            AndroidJavaObject unityActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
            IntPtr unityMethod = AndroidJNIHelper.GetMethodID(unityActivity.GetRawClass(), "enableImmersiveSticky", "()V");
            AndroidJNI.CallVoidMethod(unityActivity.GetRawObject(), unityMethod, new jvalue[0]);
        }
    }
    /// <summary>
    /// Sets the guild name text
    /// </summary>
    protected void SetGuildNameButtonText(string text)
    {
        // Dereferences mGuildCreateHint and mDialog, so it assumes the create tab's widgets exist.
        mGuildNameButton.SetText(text);

        // Keeps the placeholder rule: the hint comes off when the name is valid and goes back on
        // when it is empty.
        if (FUtil.Valid(mGuildNameButton.Text()))
        {
            mGuildCreateHint.RemoveFromContainer();
        }
        else
        {
            mDialog.AddChild(mGuildCreateHint);
        }
    }
    /// <summary>
    /// Guild name tapped
    /// </summary>
    protected void HandleGuildNameButton(FUIButton button, FTouch touch)
    {
        // Subscribing removes any earlier copy first, so repeated taps leave one create handler.
        FApp.SoundManager.PlaySoundSet("UIButton");
        KeyboardDone -= OnCreateKeyboardDone;
        KeyboardDone += OnCreateKeyboardDone;
        // Opens an ASCII keyboard with empty starting text, and autocorrection, multiline, secure
        // and alert all off.
        mKeyboard = TouchScreenKeyboard.Open("", TouchScreenKeyboardType.ASCIICapable, false, false, false, false, "Guild Name");
    }
    /// <summary>
    /// Create guild button tapped
    /// </summary>
    protected void HandleCreateButton(FUIButton button, FTouch touch)
    {
        // A running create request blocks a second one.
        if (SpinnerIsActive())
        {
            return;
        }
        if (mGuildNameButton == null)
        {
            return;
        }
        // An invalid name only shows a dialog; CreateGuild then returns at its own validity check,
        // so no request is sent.
        if (!FUtil.Valid(mGuildNameButton.Text()))
        {
            FApp.HUD.OpenOkDialog(FLoc.GetString("Guilds.NoName.Title"), FLoc.GetString("Guilds.NoName.Body"), null, FPageOkDialog.Styles.Normal, TransitionStyles.Top, FPageOkDialog.AndroidBackButtonType.Button0);
        }
        CreateGuild(mGuildNameButton.Text());
    }
    /// <summary>
    /// Join guild button tapped
    /// </summary>
    protected void HandleJoinButton(FUIButton button, FTouch touch)
    {
        // The join request needs a selected guild; without one, the player gets an explanatory
        // dialog instead.
        if (SpinnerIsActive())
        {
            return;
        }
        if (FoundGuild == null)
        {
            FApp.HUD.OpenOkDialog(FLoc.GetString("Guilds.Join.Empty.Title"), FLoc.GetString("Guilds.Join.Empty.Body"), null, FPageOkDialog.Styles.Normal, TransitionStyles.Top, FPageOkDialog.AndroidBackButtonType.Button0);
            return;
        }
        // Only a player without a guild may apply; the callback handles only the error case.
        if (!FServer.Guild.HaveGuild)
        {
            // We can open immediately because we don't have a guild
            FServer.Guild.SendApplication(FoundGuild.Id, FoundGuild.Name,
                delegate(string error)
                {
                    if (error != null)
                    {
                        FApp.HUD.OpenOkDialog("Error sending join request", error, null, FPageOkDialog.Styles.Normal, TransitionStyles.Top, FPageOkDialog.AndroidBackButtonType.Button0);
                    }
                });
            // Runs right after sending, without waiting for the callback, so the tab reflects
            // whatever FServer.Guild reports at that moment, and a later event redraws it.
            RefreshGuild();
            Layout();
        }
    }
    protected void OnCreateKeyboardDone(string name)
    {
        // Unsubscribes before updating, so this handler runs once per keyboard session.
        KeyboardDone -= OnCreateKeyboardDone;
        SetGuildNameButtonText(name);
    }

    protected void CreateGuild(string name)
    {
        // Empty or invalid names return without a request or a spinner.
        if (!FUtil.Valid(name))
        {
            return;
        }

        // This could be a profanity but the game as a whole will filter it server side, we just don't want real profanity in our Editor source code, this
        // is the only way to make the game controlled profanity work in the Editor ;-)
        if (Application.isEditor)
        {
            // In the editor every '#' is replaced by one random number drawn once, so "Dragon#"
            // becomes "Dragon" followed by that number.
            name = name.Replace("#", FRandom.Generic.RangeUInt(0, 999999).ToString());
        }

        // A null parent centres the spinner on the dialog, and it blocks other buttons until the
        // callback runs.
        TurnOnSpinner();
        FServer.Guild.Create(name, "",
            delegate(string error)
            {
                // The spinner is removed on both success and failure, so the page never stays
                // locked after a reply.
                TurnOffSpinner();
                if (error == null)
                {
                    // On success, the name box shows the server's guild name, or empty if no guild
                    // is cached, before RefreshGuild switches to the my-guild tab.
                    FGuild guild = FServer.Guild.CurrentGuild;
                    string guildName = guild == null ? string.Empty : guild.Name;
                    if (mGuildNameButton != null)
                    {
                        SetGuildNameButtonText(guildName);
                    }
                    RefreshGuild();
                    Layout();
                }
                else
                {
                    FApp.HUD.OpenOkDialog("Guild create failed", "Error was: " + error, null, FPageOkDialog.Styles.Normal, TransitionStyles.Top, FPageOkDialog.AndroidBackButtonType.Button0);
                }
            });
    }
    /// <summary>
    /// Leave guild button tapped
    /// </summary>
    protected void HandleLeaveButton(FUIButton button, FTouch touch)
    {
        // The busy guard blocks leaving while another request runs, and the next guard needs both
        // a guild and the player's own member entry.
        if (SpinnerIsActive())
        {
            return;
        }
        if (FServer.Guild.CurrentGuild == null || FServer.Guild.CurrentGuild.CurrentMember == null)
        {
            return;
        }
        FApp.SoundManager.PlaySoundSet("UIButton");

        // You are the leader of a guild with other members, so you can't leave
        if (FServer.Guild.CurrentGuild.MemberCount > 1 && FServer.Guild.CurrentGuild.CurrentMember.Role == GuildMemberRole.Leader)
        {
            // A leader with other members is stopped with an OK dialog: with MemberCount 3 and
            // role Leader the leave is refused, while a leader alone (MemberCount 1) may leave.
            FApp.HUD.OpenOkDialog(FLoc.GetString("Guilds.ConfirmLeave.Title"), FLoc.GetString("Guilds.ConfirmLeave.LeaderBody"), null, FPageOkDialog.Styles.Normal, TransitionStyles.Top, FPageOkDialog.AndroidBackButtonType.Button0);
            return;
        }
        // Leaving needs a Yes in the confirmation dialog; No passes a null action and does
        // nothing.
        FApp.HUD.OpenYesNoDialog(FLoc.GetString("Guilds.ConfirmLeave.Title"), FLoc.Format("Guilds.ConfirmLeave.Body", FServer.Guild.CurrentGuild.Name),
            FLoc.GetString("YesButton"),
            delegate
            {
                TurnOnSpinner();
                FServer.Guild.CurrentGuild.Leave(
                    delegate(string result)
                    {
                        TurnOffSpinner();
                        // An empty or invalid result string means the leave succeeded; anything
                        // else is shown as the error text.
                        if (!FUtil.Valid(result))
                        {
                            RefreshGuild();
                            Layout();
                        }
                        else
                        {
                            FApp.HUD.OpenOkDialog(FLoc.GetString("Guilds.CannotLeave"), result, null, FPageOkDialog.Styles.Normal, TransitionStyles.Top, FPageOkDialog.AndroidBackButtonType.Button0);
                        }
                    });
            },
            FLoc.GetString("NoButton"), null, FPageOkDialog.Styles.Normal, TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1, null, true);
    }
    /// <summary>
    /// Withdraws the pending join request after a Yes in a confirmation dialog.
    /// </summary>
    protected void HandleCancelRequestButton(FUIButton button, FTouch touch)
    {
        if (SpinnerIsActive())
        {
            return;
        }
        // With no pending request the tap is ignored.
        if (!FServer.Guild.HavePendingJoinRequest)
        {
            return;
        }
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.OpenYesNoDialog(FLoc.GetString("Guilds.PendingJoin.Cancel"), FLoc.Format("Guilds.PendingJoin.CancelConfirm", FServer.Guild.PendingGuildName),
            FLoc.GetString("YesButton"),
            delegate
            {
                // The callback acts only when a valid error string comes back, refreshing the tab
                // and showing the error.
                FServer.Guild.WithdrawApplication(
                    delegate(string result)
                    {
                        // This can fail if the guild request has been accepted (pending state change along with a message to us)
                        if (FUtil.Valid(result))
                        {
                            RefreshGuild();
                            Layout();
                            FApp.HUD.OpenOkDialog(FLoc.GetString("Guilds.CannotLeave"), result, null, FPageOkDialog.Styles.Normal, TransitionStyles.Top, FPageOkDialog.AndroidBackButtonType.Button0);
                        }
                    });
                // Runs straight after the withdraw call, without waiting for the callback, so the
                // tab shows whatever FServer.Guild reports at that moment.
                RefreshGuild();
                Layout();
            }, FLoc.GetString("NoButton"), null, FPageOkDialog.Styles.Normal, TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1, null, true);
    }
    /// <summary>
    /// Background tapped
    /// </summary>
    protected void HandleBackgroundTap(FUICollider collider, FTouch touch)
    {
        // Any tap outside the dialog closes the page.
        TransitionOut(mDialog);
    }
    /// <summary>
    /// Tab 1 has been tapped
    /// </summary>
    protected void HandleTab1Button(FUIButton button, FTouch touch)
    {
        // A tab tap only records the tab number; Layout then calls RefreshGuild, which ignores the
        // number while the player has a guild or a pending request.
        if (!CanSwapTab())
        {
            return;
        }
        mCurrentTabNumber = 1;
        Layout();
    }
    /// <summary>
    /// Tab 2 has been tapped
    /// </summary>
    protected void HandleTab2Button(FUIButton button, FTouch touch)
    {
        if (!CanSwapTab())
        {
            return;
        }
        mCurrentTabNumber = 2;
        Layout();
    }
    /// <summary>
    /// Determines if we can swap tabs
    /// </summary>
    /// <returns><c>true</c> if this instance can swap tabs; otherwise, <c>false</c>.</returns>
    protected bool CanSwapTab()
    {
        // Don't swap tabs if a keyboard is up
        if (mKeyboard != null && mKeyboard.active)
        {
            // An open keyboard would deliver its text to a tab that has been torn down, so
            // switching waits until it closes.
            return false;
        }
        // Don't allow changing tabs if the spinner is active
        if (SpinnerIsActive())
        {
            // A running request also blocks tab switches.
            return false;
        }
        return true;
    }
    /// <summary>
    /// Refresh button clicked
    /// </summary>
    protected void HandleRefreshButton(FUIButton button, FTouch touch)
    {
        // Shows the spinner until the refresh callback returns and ignores the callback's string.
        if (SpinnerIsActive())
        {
            return;
        }
        FApp.SoundManager.PlaySoundSet("UIButton");
        TurnOnSpinner();
        FServer.Guild.Refresh(delegate(string s)
        {
            TurnOffSpinner();
        });
    }
    /// <summary>
    /// Search button tapped
    /// </summary>
    protected void HandleFindButton(FUIButton button, FTouch touch)
    {
        // Registers the find handler once, then opens the keyboard for a search term.
        FApp.SoundManager.PlaySoundSet("UIButton");
        KeyboardDone -= OnFindKeyboardDone;
        KeyboardDone += OnFindKeyboardDone;
        // Uses the same keyboard settings as the name entry, with its own placeholder text.
        mKeyboard = TouchScreenKeyboard.Open("", TouchScreenKeyboardType.ASCIICapable, false, false, false, false, "Guild Name start");
    }
    /// <summary>
    /// The find dialog is complete
    /// </summary>
    protected void OnFindKeyboardDone(string searchTerm)
    {
        // Unsubscribes first, so each keyboard session triggers one search at most.
        KeyboardDone -= OnFindKeyboardDone;
        // Only a valid term replaces the search box text; on cancel the previous term stays shown.
        if (FUtil.Valid(searchTerm))
        {
            mGuildSearchButton.SetText(searchTerm);
            if (FUtil.Valid(mGuildSearchButton.Text()))
            {
                mGuildSearchHint.RemoveFromContainer();
            }
            else
            {
                mDialog.AddChild(mGuildSearchHint);
            }
        }
        // FindGuild repeats the validity check, so a cancelled or empty entry sends no search.
        FindGuild(searchTerm);
    }
    /// <summary>
    /// Do the find thing
    /// </summary>
    protected void FindGuild(string searchTerm)
    {
        // An empty term leaves the current results in place.
        if (!FUtil.Valid(searchTerm))
        {
            return;
        }
        // The spinner is parented to the search panel, so it spins over the results area rather
        // than the dialog's centre.
        TurnOnSpinner(mGuildSearchBG);
        // Old results are cleared and the empty-result label hidden before the request, so stale
        // rows never mix with new ones.
        mGuildSearchGuilds.RemoveItems(true);
        mGuildSearchNothingToSee.Visible = false;
        FServer.Guild.Find(searchTerm,
            delegate(List<FGuild> guilds)
            {
                TurnOffSpinner();
                // A null list and an empty list are treated alike and both show the empty-result
                // label.
                if (guilds != null && guilds.Count > 0)
                {
                    foreach (FGuild guild in guilds)
                    {
                        // Each result becomes a 320 by 64 row centred in the list.
                        FGuildSearchListItem item = new FGuildSearchListItem();
                        item.Initialize(guild);
                        item.AddSimpleConstraintX(GuildSearchListItemSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
                        item.AddSimpleConstraintY(GuildSearchListItemSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.AbsoluteScaled);
                        mGuildSearchGuilds.AddItem(item);
                    }
                    // After all rows are added they are stacked vertically, and HandleResize is
                    // called on the list.
                    mGuildSearchGuilds.LayoutVertical(GuildSearchListSize, GuildSearchListItemSize);
                    mGuildSearchGuilds.HandleResize();
                    mGuildSearchNothingToSee.Visible = false;
                }
                else
                {
                    mGuildSearchNothingToSee.Visible = true;
                }
                // Applies the new constraints after either outcome.
                ResizeChildren();
            });
    }
    protected void TurnOnSpinner(FNode parentNode = null)
    {
        // The sprite is built only when absent; calling again while it exists just repositions the
        // same sprite.
        if (mSpinner == null)
        {
            mSpinner = new FSprite("UIGear.png");
            // The spin loops forever (-1 repeats), turning 360 degrees every 1.5 s at constant
            // speed.
            mSpinner.AddAction(
                new FNodeActionRepeat(-1,
                    new FNodeActionTweenPropertyByFloat(1.5f, "Rotation", 360, GoEaseType.Linear)));
        }
        // A 64 by 64 spinner centred on parentNode, or on the dialog when it is null.
        mSpinner.AddSimpleConstraintX(64, parentNode, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
        mSpinner.AddSimpleConstraintY(64, parentNode, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.AbsoluteScaled);
        mDialog.AddChild(mSpinner);
        ResizeChildren();
    }
    protected void TurnOffSpinner(bool fromTimeout = false)
    {
        // Safe to call repeatedly; it does nothing once the spinner is gone.
        if (mSpinner == null)
        {
            return;
        }
        // Nulling the field ends the busy state and makes the next TurnOnSpinner build a new
        // sprite with a fresh animation.
        mSpinner.RemoveFromContainer();
        mSpinner = null;
        // Only callers passing true get an immediate dialog resize; Layout passes false and
        // resizes later itself.
        if (fromTimeout)
        {
            mDialog.ResizeChildren();
        }
    }
    protected bool SpinnerIsActive()
    {
        // Both parts are needed: a created spinner counts as busy only while it is on stage.
        return mSpinner != null && mSpinner.OnStage;
    }
    public void FillGuildMembers()
    {
        // Clears the list before the null check, so a missing guild leaves it empty rather than
        // stale.
        mMyGuildMembers.RemoveItems(true);
        // Dereferences mMyGuildMembers, so EnableMyGuild must build the list first.
        if (mCurrentGuild == null)
        {
            return;
        }
        // Pending requests are added first, so they sit at the top of the list: for example, 2
        // requests and 3 members give 5 rows, with the 2 request rows first.
        for (int i = 0; i < mCurrentGuild.PendingRequests.Count; i++)
        {
            FGuildMemberListItem item = new FGuildMemberListItem(mCurrentGuild);
            item.InitializeAsRequest(mCurrentGuild.PendingRequests[i], GuildMemberListItemSize);
            item.AddSimpleConstraintX(GuildMemberListItemSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
            item.AddSimpleConstraintY(GuildMemberListItemSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.AbsoluteScaled);
            mMyGuildMembers.AddItem(item);
        }
        // Members follow the requests in the order of mCurrentGuild.Members.
        for (int i = 0; i < mCurrentGuild.Members.Count; i++)
        {
            FGuildMemberListItem item = new FGuildMemberListItem(mCurrentGuild);
            item.InitializeAsMember(mCurrentGuild.Members[i], GuildMemberListItemSize);
            item.AddSimpleConstraintX(GuildMemberListItemSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.AbsoluteScaled);
            item.AddSimpleConstraintY(GuildMemberListItemSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.AbsoluteScaled);
            mMyGuildMembers.AddItem(item);
        }
        // Stacks all rows and resizes the list once the fill is complete.
        mMyGuildMembers.LayoutVertical(GuildMemberListSize, GuildMemberListItemSize);
        mMyGuildMembers.HandleResize();
    }
}
