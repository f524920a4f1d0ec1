/*
 * Lays out three resource bars in a row: gold, then gems, then goods. Each bar after the first is
 * tied to the right of the one before it, with cSpacing between them. Layout creates missing bars
 * and re-applies the constraints. The getters expose the icons and numbers, and only gold has an
 * update method here.
 */
using UnityEngine;

// The player's gold, gems and goods side by side, as resource bars.
public class FResourceLevelNode : FNode
{
    public static Vector2 cResourceBGSize = FResourceBar.cBarSize;
    public static float cSpacing = 28.0f;
    /// <summary>
    /// The width is half an icon plus three bars and two gaps, 24 + 3 x 112 + 2 x 28 = 416, and the
    /// height is one icon, 48.
    /// </summary>
    public static Vector2 NodeSize = new Vector2(FResourceBar.cIconSize * 0.5f + cResourceBGSize.x * 3.0f + cSpacing * 2.0f, FResourceBar.cIconSize);

    protected FResourceBar mGold;
    protected FResourceBar mGems;
    protected FResourceBar mGoods;

    public FResourceLevelNode() : base("ResourceLevelNode")
    {
    }

    public FNode GemsIcon
    {
        get { return mGems != null ? mGems.Icon : null; }
    }

    public FUIPinballText GemsText
    {
        get { return mGems != null ? mGems.Text : null; }
    }

    public FUIPinballText GoodsText
    {
        get { return mGoods != null ? mGoods.Text : null; }
    }

    public void Layout()
    {
        mGold = LayoutBar(mGold, FApp.ResourceManager.ResourceIDs.Gold, null);
        mGems = LayoutBar(mGems, FApp.ResourceManager.ResourceIDs.Gems, mGold);
        mGoods = LayoutBar(mGoods, FApp.ResourceManager.ResourceIDs.Goods, mGems);
        ResizeChildren();
    }

    protected FResourceBar LayoutBar(FResourceBar bar, int resourceID, FNode leftOf)
    {
        // A bar is created, given its resource and laid out only once. Later calls just position
        // it again.
        if (bar == null)
        {
            bar = new FResourceBar();
            bar.Initialize(FApp.ResourceManager.GetType(resourceID));
            bar.Layout();
        }
        if (leftOf == null)
        {
            // The first bar starts half an icon in from the left, and the others start cSpacing
            // past the right side of the bar before them.
            bar.AddSimpleConstraintX(cResourceBGSize.x, null, FNode.Sides.Left, FNode.Sides.Left, FResourceBar.cIconSize * 0.5f);
        }
        else
        {
            bar.AddSimpleConstraintX(cResourceBGSize.x, leftOf, FNode.Sides.Right, FNode.Sides.Left, cSpacing);
        }
        bar.AddSimpleConstraintY(cResourceBGSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
        AddChild(bar);
        return bar;
    }

    public void UpdateGold()
    {
        if (mGold != null)
        {
            mGold.UpdateResource();
        }
    }

    // the icon and the number of the named resource, both null when it is not shown here
    public void GetResourceNodes(string resourceName, out FNode resourceIcon, out FNode resourceText)
    {
        resourceIcon = null;
        resourceText = null;
        // Bars are matched by resource type name. The first match wins, and nothing is found
        // before Layout.
        foreach (FResourceBar bar in new FResourceBar[] { mGold, mGems, mGoods })
        {
            if (bar != null && bar.ResourceType != null && bar.ResourceType.Name == resourceName)
            {
                resourceIcon = bar.Icon;
                resourceText = bar.Text;
                return;
            }
        }
    }

    public void Enable(bool enable = true)
    {
        foreach (FResourceBar bar in new FResourceBar[] { mGold, mGems, mGoods })
        {
            if (bar != null)
            {
                bar.Enable(enable);
            }
        }
    }
}
