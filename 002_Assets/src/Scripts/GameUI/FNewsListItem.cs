/*
 * Builds one news row for a scroll list: a left-aligned title, a "more info" button that is shown
 * only when the entry has a URL, and a wrapping description below them. SetData creates the three
 * children on its first call and reuses them on later calls, then sets their constraints and a
 * provisional row height that uses a fixed 400-unit description. AdjustSize runs after the list
 * has been laid out and swaps that 400 for the description's measured text height. Pressing the
 * button plays a UI sound and passes the URL to the plugin relay.
 */
using System;
using System.Text;
using UnityEngine;
using ValviLix;

public class FNewsListItem : FUIScrollListItem
{
    protected FLabel mTitleLabel;
    protected FLabel mDescriptionLabel;
    protected FUIButton mMoreInfoButton;
    /// <summary>
    /// URL the button opens. A null or empty value hides the button, and presses then do nothing.
    /// </summary>
    protected string mURL;
    /// <summary>
    /// Horizontal margin for the title and the button, and the vertical gap between the button row
    /// and the description.
    /// </summary>
    protected float cTitleBorder = 15;
    /// <summary>
    /// Left and right margin of the description, wider than the title's margin.
    /// </summary>
    protected float cTextBorder = 40;
    protected float cMoreInfoButtonHeight = 80;

    public FNewsListItem()
        :
        base()
    {
    }

    public void SetData(FUIScrollList scrollList, Vector2 size, string title, string description, string url,
        float betweenItemSpacing)
    {
        mURL = url;

        bool linkable = !String.IsNullOrEmpty(mURL);

        // Created only once, so calling SetData again on the same row does not build a second
        // button.
        if (mMoreInfoButton == null)
        {
            mMoreInfoButton = new FUIButton("MoreInfoButton");

            if (mMoreInfoButton.Collider != null)
                mMoreInfoButton.Collider.SetParentContainerCollider(scrollList.GetCollider());

            mMoreInfoButton.SetBackground("ButtonInternal.png", false);
            mMoreInfoButton.SetText(FLoc.GetString("NewsDialog.MoreInfoButton"), FHUD.DefaultFontStyle,
                48, 14);
            // Removing the handler before adding it keeps exactly one subscription.
            mMoreInfoButton.HandleRelease -= HandleMoreInfoButton;
            mMoreInfoButton.HandleRelease += HandleMoreInfoButton;
        }

        float buttonWidth = 250;

        mMoreInfoButton.AddSimpleConstraintX(buttonWidth, null, FNode.Sides.Right, FNode.Sides.Right,
            -cTitleBorder, FNode.ScaleControls.MaintainBoundedAR);

        mMoreInfoButton.AddSimpleConstraintY(cMoreInfoButtonHeight, null, FNode.Sides.Top, FNode.Sides.Top,
            0, FNode.ScaleControls.MaintainBoundedAR);

        AddChild(mMoreInfoButton);
        // The button is still added and constrained when there is no link, only hidden, because
        // the title is centred vertically on it.
        mMoreInfoButton.Visible = linkable;

        if (mTitleLabel == null)
        {
            mTitleLabel = new FLabel(FHUD.DefaultFontStyle, "", 48);
            mTitleLabel.Color = Color.white;
            mTitleLabel.JustificationX = FNode.Sides.Left;
        }

        mTitleLabel.Text = title;

        // With a link, the title shrinks by the button's width. For size.x 660 that gives 660 - 30
        // - 250 = 380 with a link and 630 without.
        if (linkable)
        {
            mTitleLabel.AddSimpleConstraintX(size.x - cTitleBorder * 2 - buttonWidth, null,
                FNode.Sides.Left, FNode.Sides.Left, cTitleBorder, FNode.ScaleControls.MaintainBoundedAR);
        }
        else
        {
            mTitleLabel.AddSimpleConstraintX(size.x - cTitleBorder * 2, null, FNode.Sides.Left, FNode.Sides.Left,
                cTitleBorder, FNode.ScaleControls.MaintainBoundedAR);
        }

        mTitleLabel.AddSimpleConstraintY(52, mMoreInfoButton, FNode.Sides.Middle, FNode.Sides.Middle,
            0, FNode.ScaleControls.MaintainBoundedAR);

        AddChild(mTitleLabel);

        if (mDescriptionLabel == null)
        {
            mDescriptionLabel = new FLabel("NewsDescription", FHUD.DefaultFontStyle, "", 36);
            mDescriptionLabel.JustificationX = FNode.Sides.Left;
            mDescriptionLabel.JustificationY = FNode.Sides.Top;
            mDescriptionLabel.ClipAndWrap(true);
        }

        mDescriptionLabel.AddSimpleConstraintX(size.x - cTextBorder * 2, null, FNode.Sides.Left, FNode.Sides.Left,
            cTextBorder, FNode.ScaleControls.MaintainBoundedAR);
        // The description is placed from the button's bottom edge with a cTitleBorder offset,
        // using a provisional height of 400.
        mDescriptionLabel.AddSimpleConstraintY(400, mMoreInfoButton, FNode.Sides.Bottom, FNode.Sides.Top,
            -cTitleBorder, FNode.ScaleControls.MaintainBoundedAR);
        AddChild(mDescriptionLabel);

        mDescriptionLabel.Text = description;

        float h = 0;
        
        h = 400;

        // Provisional row height. With the page's spacing of 60, this is 80 + 15 + 400 + 60 = 555.
        ItemSize = new Vector2(size.x, cMoreInfoButtonHeight + cTitleBorder + h + betweenItemSpacing);
    }

    protected void HandleMoreInfoButton(FUIButton button, FTouch touch)
    {
        if (!String.IsNullOrEmpty(mURL))
        {
            FApp.SoundManager.PlaySoundSet("UIButton");
            FPluginRelay.Instance.HandleCustomURL(mURL);
        }
    }

    /// <summary>
    /// Call after the list layout has resized the description, so TextHeight reflects the wrapped
    /// text. Empty text collapses the description to 0. For a TextHeight of 120 the row becomes 80
    /// + 15 + 120 + 60 = 275 high, and the width is kept.
    /// </summary>
    public void AdjustSize()
    {
        if (mDescriptionLabel == null)
            return;

        float h = 0;

        if (!String.IsNullOrEmpty(mDescriptionLabel.Text))
            h = mDescriptionLabel.TextHeight;

        mDescriptionLabel.AddSimpleConstraintY(h, mMoreInfoButton,
            FNode.Sides.Bottom, FNode.Sides.Top, -cTitleBorder, FNode.ScaleControls.MaintainBoundedAR);

        ItemSize = new Vector2(ItemSize.x, cMoreInfoButtonHeight + cTitleBorder + h + 60);
    }
}
