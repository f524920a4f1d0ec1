/*
 * A scrolling-list row that other panels build on: Init records the row size, ShowIcon and
 * ShowDivider add or remove an optional icon sprite and a thin divider line, and
 * CalculateTextHeight sizes a label for layout. Each sprite is created on first use and reused
 * afterwards. Showing a sprite attaches it with layout constraints relative to the row, and hiding
 * it removes the child while keeping the sprite object for the next call.
 */
using System;
using UnityEngine;

public class FObjectiveEventPanel : FUIScrollListItem
{
    protected const float cPanelBorderY = 10.0f;
    protected const float cIconLeftOffset = 10.0f;

    protected FSprite mIcon;
    protected FSprite mDivider;
    
    /// <summary>
    /// Size handed to Init, stored for subclasses that lay out their content; it stays zero until
    /// Init runs.
    /// </summary>
    protected Vector2 mPanelSize = Vector2.zero;
    
    public FObjectiveEventPanel()
    {
    }
    
    // ------------------------------------------------------------------------
    public virtual void Init(Vector2 panelSize)
    {
        mPanelSize = panelSize;
    }
    
    // ------------------------------------------------------------------------
    public void ShowIcon(bool show,
                         string iconTextureName,
                         Vector2 iconSize,
                         float offsetY,
                         Color color)
    {
        if(show)
        {
            // The sprite is created only on the first show; later calls swap its texture so the
            // same node is reused.
            if(mIcon == null)
            {
                mIcon = new FSprite(iconTextureName);
            }
            else
            {
                mIcon.SetSprite(iconTextureName);
            }
            
            mIcon.Color = color;
            // The icon is iconSize.x wide, and its left edge sits cIconLeftOffset (10) units in
            // from the row's left edge.
            mIcon.AddSimpleConstraintX(iconSize.x,
                                       FNode.Sides.LEFT,
                                       FNode.Sides.LEFT,
                                       cIconLeftOffset,
                                       FNode.ScaleControls.WIDTH);
            // The icon is iconSize.y tall and centred vertically, then moved by offsetY; both axes
            // scale with the row width.
            mIcon.AddSimpleConstraintY(iconSize.y,
                                       FNode.Sides.VCENTER,
                                       FNode.Sides.VCENTER,
                                       offsetY,
                                       FNode.ScaleControls.WIDTH);
            AddChild(mIcon);
        }
        else if(mIcon != null)
        {
            // Hiding detaches the sprite but keeps the reference, so a later ShowIcon(true) reuses
            // it.
            RemoveChild(mIcon);
        }
    }

    // ------------------------------------------------------------------------
    public void ShowDivider(bool show)
    {
        if(show)
        {
            if(mDivider == null)
            {
                mDivider = new FSprite("WhiteSquare.png");
            }
            // The divider spans the row from 5 units inside the left edge to 15 units inside the
            // right edge.
            mDivider.AddConstraint(FNode.Sides.LEFT, null, FNode.Sides.LEFT, 5, FNode.ScaleControls.WIDTH);
            mDivider.AddConstraint(FNode.Sides.RIGHT, null, FNode.Sides.RIGHT, -15, FNode.ScaleControls.WIDTH);
            // The divider is a 2-unit-high strip pinned to the top edge of the row.
            mDivider.AddSimpleConstraintY(2.0f, null, FNode.Sides.TOP, FNode.Sides.TOP, 0.0f, FNode.ScaleControls.WIDTH);
            AddChild(mDivider);
        }
        else if(mDivider != null)
        {
            RemoveChild(mDivider);
        }
    }

    // ------------------------------------------------------------------------
    protected float CalculateTextHeight(FLabel label, float clipWidth, float fontSize)
    {
        // A missing label or empty text counts as zero height, so callers can add the result
        // without checks.
        if(label == null || String.IsNullOrEmpty(label.Text))
        {
            return 0.0f;
        }
        // The clip width is converted into the label's local units. For example, a 300-wide area
        // and an x scale of 1.5 give a wrap width of 200. The division is skipped when the scale
        // is at or below Epsilon, to avoid dividing by zero.
        if(label.LocalScale.x > FUtil.Epsilon)
        {
            clipWidth = clipWidth / label.LocalScale.x;
        }
        // Font size and wrap width must be set before CreateTextQuads, because TextHeight is read
        // from the quads built there.
        label.PointSize = fontSize;
        label.ClipAndWrap(true);    // wire up to widget
        label.TextParams.ClipWidth = clipWidth;
        label.CreateTextQuads();    // recalibrate height
        return label.TextHeight;
    }

}
