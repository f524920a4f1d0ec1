/*
 * Shows how much of one resource the player has. Initialize picks the resource and names the node.
 * Layout builds the background button, the icon button and the rolling number once and lays them
 * out again on each call. UpdateResource rolls the number to the amount in PlayerData, and a
 * release on the background or the icon opens a dialog about the resource.
 */
using UnityEngine;

// One resource's amount in a bar, its icon on the bar's left end; a tap tells what the resource is.
public class FResourceBar : FNode
{
    public static Vector2 cBarSize = new Vector2(112.0f, 44.0f);
    public static float cIconSize = 48.0f;
    public static float cTextPtSize = 24.0f;
    /// <summary>
    /// Seconds UpdateResource takes to roll the number to a new amount.
    /// </summary>
    public static float cUpdateTime = 0.2f;

    protected FResourceType mResourceType;
    protected FUIButton mBackground;
    protected FUIButton mIcon;
    protected FUIPinballText mText;

    public FResourceBar() : base("ResourceBar")
    {
    }

    public FResourceType ResourceType
    {
        get { return mResourceType; }
    }

    public FUIButton Icon
    {
        get { return mIcon; }
    }

    public FUIPinballText Text
    {
        get { return mText; }
    }

    /// <summary>
    /// Call this before Layout: the children's names and the icon come from the resource, and a
    /// later call changes neither.
    /// </summary>
    public void Initialize(FResourceType resourceType)
    {
        mResourceType = resourceType;
        if (resourceType != null)
        {
            Name = "ResourceBar" + resourceType.Name;
        }
    }

    public void Layout()
    {
        if (mBackground == null)
        {
            mBackground = new FUIButton(Name + "BG");
            mBackground.SetBackground("BGTrans.png");
            // Removing the handler before adding it leaves at most one subscription from this bar.
            mBackground.HandleRelease -= HandleResourceButton;
            mBackground.HandleRelease += HandleResourceButton;
        }
        mBackground.AddSimpleConstraintX(cBarSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
        mBackground.AddSimpleConstraintY(cBarSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
        AddChild(mBackground);

        if (mIcon == null)
        {
            mIcon = new FUIButton(Name + "Icon");
            string iconName = mResourceType != null ? mResourceType.Icon : null;
            // A resource without a valid icon name shows the gold icon.
            if (!FUtil.Valid(iconName))
            {
                iconName = "IconCurrencyGold.png";
            }
            mIcon.SetBackground(iconName);
            mIcon.HandleRelease -= HandleResourceButton;
            mIcon.HandleRelease += HandleResourceButton;
        }
        // The icon is positioned against the background's left side with no offset.
        // FResourceLevelNode leaves half an icon of room left of its first bar for it.
        mIcon.AddSimpleConstraintX(cIconSize, mBackground, FNode.Sides.Left, FNode.Sides.Center);
        mIcon.AddSimpleConstraintY(cIconSize, mBackground, FNode.Sides.Middle, FNode.Sides.Middle);
        AddChild(mIcon);

        if (mText == null)
        {
            mText = new FUIPinballText(Name + "Text", FHUD.DefaultStrokeTitleFontStyle, "0", cTextPtSize);
            // {0:n0} prints whole numbers with group separators, such as 12,345 for 12345 in an
            // English culture.
            mText.FormatString = "{0:n0}";
            mText.Justify(FNode.Sides.Center, FNode.Sides.Middle);
            // The first amount shows at once. Later updates roll to the new amount over
            // cUpdateTime.
            mText.SetNumber(GetAmount(), 0.0f, true);
        }
        // The number takes 70% of the bar, 78.4 units, and is shifted 5 units off centre.
        mText.AddSimpleConstraintX(cBarSize.x * 0.7f, mBackground, FNode.Sides.Center, FNode.Sides.Center, -5.0f);
        mText.AddSimpleConstraintY(cBarSize.y, mBackground, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
        AddChild(mText);

        ResizeChildren();
    }

    public void UpdateResource()
    {
        if (mText != null)
        {
            mText.SetNumber(GetAmount(), cUpdateTime);
        }
    }

    public void Enable(bool enable = true)
    {
        if (mBackground != null)
        {
            mBackground.Enable(enable);
        }
        if (mIcon != null)
        {
            mIcon.Enable(enable);
        }
    }

    protected int GetAmount()
    {
        // Zero when no resource is set or there is no player data.
        if (mResourceType == null || FApp.PlayerData == null)
        {
            return 0;
        }
        return FApp.PlayerData.GetResourceAmount(mResourceType);
    }

    protected void HandleResourceButton(FUIButton button, FTouch touch)
    {
        if (mResourceType == null)
        {
            return;
        }
        // The title and body come from the MMResources.<name>.Title and .Body strings, and the
        // resource's own sound plays.
        FApp.HUD.OpenOkDialog(FLoc.GetString("MMResources." + mResourceType.Name + ".Title"), FLoc.GetString("MMResources." + mResourceType.Name + ".Body"));
        FApp.SoundManager.PlaySoundSet(mResourceType.SoundFX);
    }
}
