/*
 * Lays out one slot within a given size: a bordered icon at the top and a text band along the
 * bottom. The sprites and the label are created once, then re-pointed with SetSprite and new text,
 * so a slot can be filled again.
 */
using UnityEngine;

// One thing a building's level brings: its icon in a border and a line of text under it.
// A recipe's slot shows the recipe's rarity border and its name (text is then the recipe's name).
public class FLevelUpItemSlot : FUIScrollListItem
{
    public static float cTextHeightFraction = 0.3f;
    public static float cBorder = 6.0f;
    public static float cTextPtSize = 20.0f;

    protected FSlicedSprite mBorder;
    protected FSprite mIcon;
    protected FLabel mText;

    public FLevelUpItemSlot()
    {
        Name = "LevelUpItemSlot";
    }

    public void Init(string icon, string text, bool isRecipe, Vector2 size)
    {
        string border = "BGTrans.png";
        if (isRecipe && FApp.RecipeManager != null)
        {
            // For recipes, the text is used as the recipe's lookup name. If no recipe is found,
            // the default border and the given text stay.
            FRecipe recipe = FApp.RecipeManager.GetRecipe(text);
            if (recipe != null)
            {
                border = recipe.Border;
                if (FUtil.Valid(recipe.DisplayName))
                {
                    text = recipe.DisplayName;
                }
            }
        }

        float textHeight = size.y * cTextHeightFraction;
        // The icon fits the space above the text band, minus the border on both sides. For
        // example, size (120, 150) gives a text band of 45, an icon of min(120, 105) - 12 = 93,
        // and a border box of 105.
        float iconSize = Mathf.Min(size.x, size.y - textHeight) - cBorder * 2.0f;

        if (mBorder == null)
        {
            mBorder = new FSlicedSprite("LevelUpItemBorder", border);
        }
        else
        {
            mBorder.SetSprite(border);
        }
        mBorder.AddSimpleConstraintX(iconSize + cBorder * 2.0f, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
        mBorder.AddSimpleConstraintY(iconSize + cBorder * 2.0f, null, FNode.Sides.Top, FNode.Sides.Top, 0.0f);
        AddChild(mBorder);

        if (mIcon == null)
        {
            mIcon = new FSprite("LevelUpItemIcon", icon);
        }
        else
        {
            mIcon.SetSprite(icon);
        }
        mIcon.AddSimpleConstraintX(iconSize, mBorder, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
        mIcon.AddSimpleConstraintY(iconSize, mBorder, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
        AddChild(mIcon);

        if (mText == null)
        {
            mText = new FLabel("LevelUpItemText", FHUD.DefaultFontStyle, string.Empty, cTextPtSize);
            // Long names wrap and are clipped to the band.
            mText.ClipAndWrap(true);
        }
        mText.Text = text;
        mText.AddSimpleConstraintX(size.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
        mText.AddSimpleConstraintY(textHeight, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 0.0f);
        AddChild(mText);
    }
}
