/*
 * Builds and fills one row of a scroll list that shows a buff as an icon, a name, a total and a
 * bonus label inside a single panel. Initialize must run first: it creates each child only when
 * its field is still null, attaches it, and chains the horizontal placement icon, name, total,
 * bonus, each anchored to the right side of the one before it. The setters then only change what
 * the children show, and each does nothing when its input fails FUtil.Valid or its child has not
 * been created.
 */
using System;
using UnityEngine;

public class FBuffsListItem : FUIScrollListItem
{
    public FNode mPanel = null;
    public FSprite mIcon = null;
    public FLabel mName = null;
    public FLabel mBonus = null;
    public FLabel mTotal = null;
    

    public FBuffsListItem()
    {       
    }
    
    /// <summary>
    /// The size is the row size. The panel takes all of it, and size.y also gives both sides of the
    /// square icon, so a 300 by 40 row gets a 40 by 40 icon placed 5 from the panel's left edge.
    /// Name, total and bonus keep fixed widths of 162, 50 and 50 whatever the row width.
    /// </summary>
    public void Initialize(Vector2 size)
    {
        base.Initialize();

        if (mPanel == null)
        {
            mPanel = new FNode("panel");
        }
        mPanel.AddSimpleConstraintX(size.x, null, FNode.Sides.Center, FNode.Sides.Center, 0f, FNode.ScaleControls.Resize);
        mPanel.AddSimpleConstraintY(size.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.Resize);
        AddChild(mPanel);

        if (mIcon == null)
        {
            mIcon = new FSprite("buffIcon", "SwordsmanWaterIcon.png");
        }
        mIcon.AddSimpleConstraintX(size.y, mPanel, FNode.Sides.Left, FNode.Sides.Left, 5f, FNode.ScaleControls.Resize);
        mIcon.AddSimpleConstraintY(size.y, mPanel, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.Resize);
        mPanel.AddChild(mIcon);

        if (mName == null)
        {
            mName = new FLabel("BuffName", FHUD.DefaultFontStyle, "Buff Name", 16f);
        }
        mName.AddSimpleConstraintX(162f, mIcon, FNode.Sides.Right, FNode.Sides.Left, 0f, FNode.ScaleControls.Resize);
        mName.AddSimpleConstraintY(size.y, mPanel, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.Resize);
        mPanel.AddChild(mName);
        
        if (mTotal == null)
        {
            mTotal = new FLabel("TotalBonus", FHUD.DefaultFontStyle, "5", 16f);
        }
        mTotal.AddSimpleConstraintX(50f, mName, FNode.Sides.Right, FNode.Sides.Left, 0f, FNode.ScaleControls.Resize);
        mTotal.AddSimpleConstraintY(size.y, mPanel, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.Resize);
        mPanel.AddChild(mTotal);
        
        if (mBonus == null)
        {
            mBonus = new FLabel("BuffBonus", FHUD.DefaultFontStyle, "+3", 16f);
        }
        mBonus.AddSimpleConstraintX(50f, mTotal, FNode.Sides.Right, FNode.Sides.Left, 0f, FNode.ScaleControls.Resize);
        mBonus.AddSimpleConstraintY(size.y, mPanel, FNode.Sides.Middle, FNode.Sides.Middle, 0f, FNode.ScaleControls.Resize);
        mPanel.AddChild(mBonus);

        ResizeChildren();
    }

    public void SetBuffIcon(string icon)
    {
        if (!FUtil.Valid(icon) || mIcon == null)
        {
            return;
        }

        // The extension is appended only when the text lacks ".png" anywhere, so "Fire" becomes
        // "Fire.png" while "Fire.png" stays as is.
        if (!icon.Contains(".png"))
        {
            icon += ".png";
        }

        mIcon.SetSprite(icon);
    }

    public void SetBuffName(string name)
    {
        if (!FUtil.Valid(name) || mName == null)
        {
            return;
        }

        mName.Text = name;
    }

    public void SetBuffBonus(string bonus)
    {
        if (!FUtil.Valid(bonus) || mBonus == null)
        {
            return;
        }
        
        // The label is cleared first, so a zero, negative or unparsable bonus leaves it blank
        // instead of keeping an earlier value.
        mBonus.Text = string.Empty;

        try
        {
            // Convert.ToSingle throws on text that is not a number, and the empty catch swallows
            // that. Only values above FUtil.Epsilon are shown, so "3" is formatted through the
            // localization key while "0" or "-2" show nothing.
            if (Convert.ToSingle(bonus) > FUtil.Epsilon)
            {
                mBonus.Text = FLoc.Format("HeroInfoPanel.PlusBonus", bonus);
            }
        }
        catch
        {
        }
    }

    public void SetBuffTotal(string total)
    {
        if (!FUtil.Valid(total) || mTotal == null)
        {
            return;
        }

        mTotal.Text = total;
    }
}
