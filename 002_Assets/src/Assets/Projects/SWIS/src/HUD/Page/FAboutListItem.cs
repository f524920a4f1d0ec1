/*
 * Builds one entry of the About list from a title and a body text, and reuses its two labels when
 * SetData runs again. SetData places the title along the top and the wrapped text under it.
 * RefreshSize then measures the text and sets ItemSize to the title row, the border, the text
 * height and the spacing to the next item.
 */
using System;
using UnityEngine;

// One entry of the About page: a title and the text under it, the item as tall as its text.
public class FAboutListItem : FUIScrollListItem
{
    protected FLabel mTitleLabel;
    protected FLabel mTextLabel;
    protected float mBetweenItemSpacing;
    /// <summary>
    /// Title row height and the left insets of title and text. Each inset is also taken off both
    /// sides of that label's width.
    /// </summary>
    protected float cTitleHeight = 52;
    protected float cTitleBorder = 15;
    protected float cTextBorder = 40;

    public FAboutListItem()
        :
        base()
    {
    }

    /// <summary>
    /// Only size.x is used and the height is derived. For size.x 600 the title is 570 wide at x 15,
    /// and the text is 520 wide at x 40, wrapping at 520.
    /// </summary>
    public void SetData(Vector2 size, string title, string text, float betweenItemSpacing)
    {
        mBetweenItemSpacing = betweenItemSpacing;

        if (mTitleLabel == null)
        {
            mTitleLabel = new FLabel("AboutTitle", FHUD.DefaultFontStyle, string.Empty, 48);
            mTitleLabel.Color = Color.white;
            mTitleLabel.JustificationX = FNode.Sides.Left;
        }
        mTitleLabel.Text = title ?? string.Empty;
        mTitleLabel.AddSimpleConstraintX(size.x - cTitleBorder * 2, null, FNode.Sides.Left, FNode.Sides.Left,
            cTitleBorder, FNode.ScaleControls.MaintainBoundedAR);
        mTitleLabel.AddSimpleConstraintY(cTitleHeight, null, FNode.Sides.Top, FNode.Sides.Top,
            0, FNode.ScaleControls.MaintainBoundedAR);
        AddChild(mTitleLabel);

        if (mTextLabel == null)
        {
            mTextLabel = new FLabel("AboutText", FHUD.DefaultFontStyle, string.Empty, 36);
            mTextLabel.JustificationX = FNode.Sides.Left;
            mTextLabel.JustificationY = FNode.Sides.Top;
            mTextLabel.ClipAndWrap(true);
        }
        mTextLabel.Text = text ?? string.Empty;
        mTextLabel.TextParams.ClipWidth = size.x - cTextBorder * 2;
        mTextLabel.AddSimpleConstraintX(size.x - cTextBorder * 2, null, FNode.Sides.Left, FNode.Sides.Left,
            cTextBorder, FNode.ScaleControls.MaintainBoundedAR);
        AddChild(mTextLabel);

        // The height starts at zero until RefreshSize replaces it with the measured total.
        ItemSize = new Vector2(size.x, 0);
        RefreshSize();
    }

    // fits the item's height to its text
    public void RefreshSize()
    {
        if (mTextLabel == null)
        {
            return;
        }

        float h = 0;
        if (!String.IsNullOrEmpty(mTextLabel.Text))
        {
            // Quads are built first so TextHeight reflects the wrapped lines. An empty text keeps
            // h at zero.
            mTextLabel.CreateTextQuads();
            h = mTextLabel.TextHeight;
        }

        // The text's top hangs from the title's bottom, 15 lower.
        mTextLabel.AddSimpleConstraintY(h, mTitleLabel, FNode.Sides.Bottom, FNode.Sides.Top,
            -cTitleBorder, FNode.ScaleControls.MaintainBoundedAR);

        // Example: text height 120 and spacing 10 give 52 + 15 + 120 + 10 = 197.
        ItemSize = new Vector2(ItemSize.x, cTitleHeight + cTitleBorder + h + mBetweenItemSpacing);
    }
}
