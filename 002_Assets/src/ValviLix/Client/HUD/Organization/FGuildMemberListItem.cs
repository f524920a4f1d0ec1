/*
 * Builds one row of a guild's member list in one of two forms. A pending join request gets accept
 * and reject buttons. An existing member gets name and role labels plus whichever kick, promote
 * and demote buttons the viewing member's permissions allow. The owning list calls one of the two
 * InitializeAs methods with the row size. Each creates its widgets only when missing, pins them to
 * the background with constraints and ends with HandleResize. The button handlers act on the
 * stored request or member, the member actions only after a yes/no dialog, and a successful
 * promote or demote rewrites the role label and lays out the guild page again.
 */
using Valleza.Server.Data;
using UnityEngine;

/**
 * FGuildMemberListItem, Represents zero or all possible placements someone can have in a guild.
 */
public class FGuildMemberListItem : FUIScrollListItem
{
    /// <summary>
    /// Sized to the entry size passed in, and used as the anchor that the name, role and rightmost
    /// button are constrained to.
    /// </summary>
    protected FSlicedSprite mBackground;

    /** The item is very hitable. */
    protected FUICollider mCollider;

    /** The name of the selected player.*/
    protected FLabel mName;

    /** Accepts request. */
    protected FUIButton mAcceptButton;

    /** Rejects request. */
    protected FUIButton mRejectButton;

    /** Kicks a member out of the guild. */
    protected FUIButton mKickButton;

    /** Promotes the member one rank. */
    protected FUIButton mPromoteButton;

    /** Demotes the member one rank. */
    protected FUIButton mDemoteButton;

    /** Role of the player. */
    protected FLabel mRole;

    /** The guild. */
    protected FGuild mGuild;

    /** The request. */
    protected FGuildRequestToJoin mRequest;

    /** The member. */
    protected FGuildMember mMember;

    /** Ctor. Basic. */
    public FGuildMemberListItem(FGuild guild)
    {
        // The guild supplies CurrentMember, whose CanKick, CanPromote and CanDemote answers decide
        // which member buttons InitializeAsMember adds.
        mGuild = guild;
    }

    /** The width of the text buttons. */
    protected static float sTextButtonWidth = 150f;

    /** The size of the name label. */
    protected static Vector2 sNameSize = new Vector2(150f, 42f);

    /** The size of the role label. */
    protected static Vector2 sRoleSize = new Vector2(150f, 42f);

    /** Default gap between items. */
    protected static float sGap = 6f;

    /** The background of each slot. */
    protected static string sSlotBG = "VectorBox04.png";

    /** Initializes the basic components all entries have. */
    public override void Initialize()
    {
        base.Initialize();
    }

    /** Initializes this item with the content of a request. */
    public void InitializeAsRequest(FGuildRequestToJoin request, Vector2 entrySize)
    {
        // prepare the base
        Initialize();

        // Stored for HandleAcceptButton and HandleRejectButton, which call Accept or Reject on it.
        mRequest = request;

        // background
        if (mBackground == null)
        {
            // Each widget is created only while its field is null, so a reused item keeps its
            // existing instances and just receives new constraints and is added again.
            mBackground = new FSlicedSprite(sSlotBG);
        }
        // A null target centres the background on the item itself, with the width and height the
        // list passed in as entrySize.
        mBackground.AddSimpleConstraintX(entrySize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f, FNode.ScaleControls.WidthAndHeight);
        mBackground.AddSimpleConstraintY(entrySize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.WidthAndHeight);
        AddChild(mBackground);

        // validate name
        if (mName == null)
        {
            mName = new FLabel(FHUD.DefaultFontStyle, request.Player.UserName, 24f);
            mName.Justify(FNode.Sides.Left, FNode.Sides.CenterY);
        }
        // The name label sits 10 units in from the background's left edge and is centred
        // vertically on it.
        mName.AddSimpleConstraintX(sNameSize.x, mBackground, FNode.Sides.Left, FNode.Sides.Left, 10f, FNode.ScaleControls.WidthAndHeight);
        mName.AddSimpleConstraintY(sNameSize.y, mBackground, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.WidthAndHeight);
        AddChild(mName);

        // reject button
        if (mRejectButton == null)
        {
            mRejectButton = new FUIButton("RejectButton");
            mRejectButton.SetBackground("InnerButtonRed.png");
            mRejectButton.SetText(FLoc.GetString("Guilds.Request.Reject"), FHUD.DefaultTitleFontStyle, FHUD.DefaultButtonPtSize, 14);
            // The handler is attached only when the button is created, so reinitializing the item
            // does not subscribe it a second time.
            mRejectButton.HandleRelease += HandleRejectButton;
        }
        // Reject is pinned 10 units inside the background's right edge; accept is then chained to
        // reject's left side.
        mRejectButton.AddSimpleConstraintX(sTextButtonWidth, mBackground, FNode.Sides.Right, FNode.Sides.Right, -10, FNode.ScaleControls.WidthAndHeight);
        mRejectButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, mBackground, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.WidthAndHeight);
        AddChild(mRejectButton);

        // accept button
        if (mAcceptButton == null)
        {
            mAcceptButton = new FUIButton("AcceptButton");
            mAcceptButton.SetBackground("InnerButtonGreen.png");
            mAcceptButton.SetText(FLoc.GetString("Guilds.Request.Accept"), FHUD.DefaultTitleFontStyle, FHUD.DefaultButtonPtSize, 14);
            mAcceptButton.HandleRelease += HandleAcceptButton;
        }
        // Aligning accept's right side to reject's left side with -sGap leaves a 6-unit gap:
        // reject spans right-160 to right-10, so accept ends at right-166 and starts at right-316.
        mAcceptButton.AddSimpleConstraintX(sTextButtonWidth, mRejectButton, FNode.Sides.Left, FNode.Sides.Right, -sGap, FNode.ScaleControls.WidthAndHeight);
        mAcceptButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, mRejectButton, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.WidthAndHeight);
        AddChild(mAcceptButton);

        // update size and placements
        HandleResize();
    }

    /** Initializes this item with the content of a member. */
    public void InitializeAsMember(FGuildMember member, Vector2 entrySize)
    {
        // prepare the base
        Initialize();

        // Stored before the null check, so a null member leaves mMember null, which
        // HandleKickButton guards against.
        mMember = member;
        FGuildMember currentMember = mGuild.CurrentMember;
        // Without the member or the viewing member the row gets no widgets and HandleResize is not
        // reached; the viewing member is needed to choose the action buttons.
        if (member == null || currentMember == null) return;

        // background
        if (mBackground == null)
        {
            mBackground = new FSlicedSprite(sSlotBG);
        }
        mBackground.AddSimpleConstraintX(entrySize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f, FNode.ScaleControls.WidthAndHeight);
        mBackground.AddSimpleConstraintY(entrySize.y, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.WidthAndHeight);
        AddChild(mBackground);

        // validate name
        if (mName == null)
        {
            mName = new FLabel(FHUD.DefaultFontStyle, member.Player.UserName, 24f);
            mName.Justify(FNode.Sides.Left, FNode.Sides.CenterY);
        }
        mName.AddSimpleConstraintX(sNameSize.x, mBackground, FNode.Sides.Left, FNode.Sides.Left, 10f, FNode.ScaleControls.WidthAndHeight);
        mName.AddSimpleConstraintY(sNameSize.y, mBackground, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.WidthAndHeight);
        AddChild(mName);

        // role
        if (mRole == null)
        {
            mRole = new FLabel(FHUD.DefaultFontStyle, member.LocalizedRole, 24f);
            mRole.Justify(FNode.Sides.Left, FNode.Sides.CenterY);
        }
        // The role label starts sGap to the right of the name label's right edge, so it follows
        // the name's fixed 150-unit width.
        mRole.AddSimpleConstraintX(sRoleSize.x, mName, FNode.Sides.Right, FNode.Sides.Left, sGap, FNode.ScaleControls.WidthAndHeight);
        mRole.AddSimpleConstraintY(sRoleSize.y, mBackground, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.WidthAndHeight);
        AddChild(mRole);

        // buttons for acting on them
        if (!member.IsSameAccount(currentMember))
        {
            // anchor
            float gap = -10f;
            // Anchor, side and gap track the leftmost button placed so far, so the allowed buttons
            // stack right to left without holes whatever subset is shown.
            FNode anchor = mBackground;
            FNode.Sides anchorSides = FNode.Sides.Right;

            // kick button
            if (currentMember.CanKick(member))
            {
                if (mKickButton == null)
                {
                    mKickButton = new FUIButton("KickButton");
                    mKickButton.SetBackground("InnerButtonRed.png");
                    mKickButton.SetText(FLoc.GetString("GuildMembers.Kick"), FHUD.DefaultTitleFontStyle, FHUD.DefaultButtonPtSize, 14);
                    mKickButton.HandleRelease += HandleKickButton;
                }
                // Kick, when allowed, always takes the rightmost slot, 10 units from the
                // background's right edge.
                mKickButton.AddSimpleConstraintX(sTextButtonWidth, mBackground, FNode.Sides.Right, FNode.Sides.Right, gap, FNode.ScaleControls.WidthAndHeight);
                mKickButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, mBackground, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.WidthAndHeight);
                AddChild(mKickButton);

                // update anchor
                gap = -sGap;
                // Buttons placed after kick attach to its left edge with a 6-unit gap instead of
                // to the background.
                anchor = mKickButton;
                anchorSides = FNode.Sides.Left;
            }

            // promote button
            if (currentMember.CanPromote(member))
            {
                if (mPromoteButton == null)
                {
                    mPromoteButton = new FUIButton("PromoteButton");
                    mPromoteButton.SetBackground("InnerButtonGreen.png");
                    mPromoteButton.SetText(FLoc.GetString("GuildMembers.Promote"), FHUD.DefaultTitleFontStyle, FHUD.DefaultButtonPtSize, 14);
                    mPromoteButton.HandleRelease += HandlePromoteButton;
                }
                // Without kick, promote's right side meets the background's right edge at -10;
                // with kick, it meets kick's left edge at -6.
                mPromoteButton.AddSimpleConstraintX(sTextButtonWidth, anchor, anchorSides, FNode.Sides.Right, gap, FNode.ScaleControls.WidthAndHeight);
                mPromoteButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, mBackground, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.WidthAndHeight);
                AddChild(mPromoteButton);

                // update anchor
                gap = -sGap;
                anchor = mPromoteButton;
                anchorSides = FNode.Sides.Left;
            }

            // demote button
            if (currentMember.CanDemote(member))
            {
                if (mDemoteButton == null)
                {
                    mDemoteButton = new FUIButton("PromoteButton");
                    mDemoteButton.SetBackground("InnerButtonBlue.png");
                    mDemoteButton.SetText(FLoc.GetString("GuildMembers.Demote"), FHUD.DefaultTitleFontStyle, FHUD.DefaultButtonPtSize, 14);
                    mDemoteButton.HandleRelease += HandleDemoteButton;
                }
                // Demote goes left of whichever of promote, kick or the background was placed
                // last, using the gap that matches that anchor.
                mDemoteButton.AddSimpleConstraintX(sTextButtonWidth, anchor, anchorSides, FNode.Sides.Right, gap, FNode.ScaleControls.WidthAndHeight);
                mDemoteButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, mBackground, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.WidthAndHeight);
                AddChild(mDemoteButton);
            }
        }

        // update size and placements
        HandleResize();
    }

    /** Accepts the join request. */
    protected void HandleAcceptButton(FUIButton button, FTouch touch)
    {
        // The Accept result is ignored; this row is not updated here.
        mRequest.Accept(delegate(bool result) { });
    }

    /** Rejects the join request. */
    protected void HandleRejectButton(FUIButton button, FTouch touch)
    {
        mRequest.Reject(delegate(bool result) { });
    }

    /** Kicks the member out of the guild. */
    protected void HandleKickButton(FUIButton button, FTouch touch)
    {
        if (mMember == null) return;
        // The body text is formatted with the member's user name; the No button has no callback,
        // so declining does nothing.
        FApp.HUD.OpenYesNoDialog(FLoc.GetString("GuildMembers.ConfirmKick.Title"), FLoc.Format("GuildMembers.ConfirmKick.Body", mMember.Player.UserName), FLoc.GetString("YesButton"), delegate()
        {
            // Kick runs only after the user confirms, and its result is ignored.
            mMember.Kick(delegate(bool kickResult) { });
        }, FLoc.GetString("NoButton"), null, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1);
    }

    /** Promotes the member one rank up. */
    protected void HandlePromoteButton(FUIButton button, FTouch touch)
    {
        // The body names the rank the member would reach, read from LocalizedHigherRole before the
        // change is made.
        FApp.HUD.OpenYesNoDialog(FLoc.GetString("GuildMembers.ConfirmPromote.Title"), 
            FLoc.Format("GuildMembers.ConfirmPromote.Body", mMember.Player.UserName, mMember.LocalizedHigherRole), 
            FLoc.GetString("YesButton"), delegate()
        {
            mMember.Promote(delegate(bool wasPromoted)
            {
                // The label is rewritten only on success, because LocalizedRole is read again
                // after the server call.
                if (wasPromoted)
                {
                    if (mRole != null)
                    {
                        // update how it looks on the list
                        mRole.Text = mMember.LocalizedRole;
                        // The guild page lays itself out again so the new role text shows in the
                        // list.
                        FApp.HUD.PageGuilds.Layout();
                    }
                }
            });
        }, FLoc.GetString("NoButton"), null, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1);
    }

    /** Demotes the member one rank down. */
    protected void HandleDemoteButton(FUIButton button, FTouch touch)
    {
        // The body names the lower rank from LocalizedLowerRole, read before the demotion happens.
        FApp.HUD.OpenYesNoDialog(FLoc.GetString("GuildMembers.ConfirmDemote.Title"),
            FLoc.Format("GuildMembers.ConfirmDemote.Body", mMember.Player.UserName, mMember.LocalizedLowerRole),
            FLoc.GetString("YesButton"), delegate()
        {
            mMember.Demote(delegate(bool wasDemoted)
            {
                // A failed demotion leaves the role label showing the old rank.
                if (wasDemoted)
                {
                    if (mRole != null)
                    {
                        // update how it looks on the list
                        mRole.Text = mMember.LocalizedRole;
                        // The guild page lays itself out again so the new role text shows in the
                        // list.
                        FApp.HUD.PageGuilds.Layout();
                    }
                }
            });
        }, FLoc.GetString("NoButton"), null, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType.Button1);
    }

} // class FGuildMemberListItem
