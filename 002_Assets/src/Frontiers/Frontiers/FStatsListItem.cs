/*
 * Builds one row of a stat list. A right-justified name fills the left half, a background strip
 * lies to its right, an icon sits over the strip's left edge, and a left-justified total follows
 * the icon. Initialize must run before the setters: it creates each child only when its field is
 * null, then applies a layout derived from the row size and the icon size. The setters only change
 * the icon sprite and the label texts, and they do nothing on input that fails FUtil.Valid.
 */
using System;
using UnityEngine;

public class FStatsListItem : FUIScrollListItem
{
    public FNode mPanel = null;
    public FSlicedSprite mBackground = null;
    public FSprite mIcon = null;
    public FLabel mName = null;
    public FLabel mBonus = null;
    public FLabel mTotal = null;

    public FStatsListItem()
    {
    }

    public void Initialize(Vector2 size, Vector2 iconSize)
    {
        base.Initialize();

        if (mPanel == null)
        {
            mPanel = new FNode("panel");
        }
        mPanel.AddSimpleConstraintX(size.x, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.Resize);
        mPanel.AddSimpleConstraintY(size.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.Resize);
        AddChild(mPanel);

        if (mName == null)
        {
            mName = new FLabel("statName", FHUD.DefaultFontStyle, "Stat Name", 20f);
            mName.Justify(FNode.Sides.Right, FNode.Sides.Middle);
        }
        // Half the row width goes to the name label.
        float panelX = size.x * 0.5f;
        mName.AddSimpleConstraintX(panelX, mPanel, FNode.Sides.Left, FNode.Sides.Left, 0f, FNode.ScaleControls.Resize);
        mName.AddSimpleConstraintY(size.y, mPanel, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.Resize);
        mPanel.AddChild(mName);

        // Background Panel
        if (mBackground == null)
        {
            mBackground = new FSlicedSprite("statBackground", "BGTrans.png");
        }
        // The strip fills the rest of the row minus half an icon height, and starts that half
        // height past the name. With 380 by 69 rows and 64 by 64 icons this gives a strip 380 -
        // 190 - 32 = 158 wide, 32 from the name, and 64 * 0.6 = 38.4 high.
        float backgroundX = (size.x - panelX - iconSize.y * 0.5f);
        mBackground.AddSimpleConstraintX(backgroundX, mName, FNode.Sides.Right, FNode.Sides.Left, iconSize.y * 0.5f, FNode.ScaleControls.Resize);
        mBackground.AddSimpleConstraintY(iconSize.y * 0.6f, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.Resize);
        mPanel.AddChild(mBackground);

        // Icon
        if (mIcon == null)
        {
            mIcon = new FSprite("statIcon", "SwordsmanWaterIcon.png");
        }
        // The icon is anchored by its centre to the strip's left side with an offset of 5, so it
        // overlaps the strip's start and stands taller than the strip.
        mIcon.AddSimpleConstraintX(iconSize.x, mBackground, FNode.Sides.Left, FNode.Sides.Center, 5f, FNode.ScaleControls.Resize);
        mIcon.AddSimpleConstraintY(iconSize.y, mPanel, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.Resize);
        mPanel.AddChild(mIcon);

        // Total
        if (mTotal == null)
        {
            mTotal = new FLabel("statTotal", FHUD.DefaultFontStyle, "5", 24f);
			mTotal.Justify(FNode.Sides.Left, FNode.Sides.Middle);
        }
		// The total takes the strip width minus the icon width, 158 - 64 = 94 in the example
		// above, starting at the icon's right side.
		mTotal.AddSimpleConstraintX(backgroundX - iconSize.x, mIcon, FNode.Sides.Right, FNode.Sides.Left, 0f, FNode.ScaleControls.Resize);
		mTotal.AddSimpleConstraintY(iconSize.y * 0.6f, mBackground, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.Resize);
        mPanel.AddChild(mTotal);

        ResizeChildren();
    }

    public void SetStatIcon(string icon)
    {
        if (!FUtil.Valid(icon) || mIcon == null)
        {
            return;
        }

        // ".png" is appended only when it is absent, so "Speed" becomes "Speed.png" and
        // "Speed.png" is left unchanged.
        if (!icon.Contains(".png"))
        {
            icon += ".png";
        }

        mIcon.SetSprite(icon);
    }
    
    public void SetStatName(string name)
    {
        if (!FUtil.Valid(name) || mName == null)
        {
            return;
        }

        mName.Text = name;
    }

    public void SetStatTotal(string total)
    {
        if (!FUtil.Valid(total) || mTotal == null)
        {
            return;
        }
        
        mTotal.Text = total;
    }
}
