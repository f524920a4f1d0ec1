using UnityEngine;

/// <summary>
/// A simple scroll list item showing an icon and a count.
/// </summary>
public class FAttackDetailInfoSlot : FUIScrollListItem
{
    protected FSprite mIcon;                        // The icon of the item
    protected FLabel mLabel;                        // The count label
    protected bool mDead;

    protected Vector2 mSize = Vector2.zero;
    protected string mIconName = string.Empty;
    protected string mText = string.Empty;

    /// <summary>
    /// Initialize the instance of this component.
    /// </summary>
    /// <param name="size">The content size</param>
    /// <param name="name">The text to display</param>
    /// <param name="iconName">The icon to display on top of the bg</param>
    /// <param name="count">How many left in this slot</param>
    /// <param name="dead">Tint the icon red if dead</param>
    public void Init(Vector2 size, string name, string iconName, int count, bool dead)
    {
        mSize = size;
        mIconName = iconName;
        // Counts of 1 or less, including 0 and negatives, show no number. For example, 4 shows
        // "4".
        mText = count > 1 ? count.ToString() : string.Empty;
        mDead = dead;
        Layout(size, name, iconName, mText, dead);
    }

    /// <summary>
    /// Lay out the content of the slot.
    /// </summary>
    /// <param name="size">The content size</param>
    /// <param name="name">The text to display</param>
    /// <param name="iconName">The icon to display on top of the bg</param>
    /// <param name="text">How many left in this slot</param>
    /// <param name="dead">Tint the icon red if dead</param>
    public void Layout(Vector2 size, string name, string iconName, string text, bool dead)
    {
        // Square icon with a 5 px margin. A 120x120 slot gives a 110 px icon.
        float iconSize = Mathf.Min(size.x - 10, size.y - 10);
        if (mIcon == null)
        {
            mIcon = new FSprite();
        }
        if (!iconName.Valid())
        {
            iconName = "NoSymbol.png";
        }
        // The check is case-sensitive. "Tower" becomes "Tower.png", but "Tower.PNG" becomes
        // "Tower.PNG.png".
        if (!iconName.EndsWith(".png"))
        {
            iconName += ".png";
        }
        mIcon.SetSprite(iconName);
        mIcon.AddSimpleConstraintX(iconSize, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0.0f,FNode.ScaleControls.NONE);
        mIcon.AddSimpleConstraintY(iconSize, null, FNode.Sides.CENTER_Y, FNode.Sides.CENTER_Y, 0.0f, FNode.ScaleControls.NONE);
        AddChild(mIcon);
        // Reset on every call so a reused slot does not keep an earlier red tint.
        mIcon.Color = dead ? Color.red : Color.white;
        
        if (mLabel == null)
        {
            // text is applied only when the label is first created. Later calls keep the first
            // text.
            mLabel = new FLabel(FHUD.DefaultFontStyle, text, 26f);
            mLabel.JustificationX = FNode.Sides.RIGHT;
            mLabel.JustificationY = FNode.Sides.BOTTOM;
        }
        mLabel.AddSimpleConstraintX(size.x - 10, null, FNode.Sides.RIGHT, FNode.Sides.RIGHT, 0.0f, FNode.ScaleControls.NONE);
        // The label's bottom edge lines up with the icon's bottom edge, right-aligned across the
        // slot.
        mLabel.AddSimpleConstraintY(30, mIcon, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, 0.0f, FNode.ScaleControls.NONE);
        AddChild(mLabel);
    }
}
