/*
 * A scroll-list row that shows one entry (an item type, research, squad or power) as a square tile
 * on the left, with a name, up to two stat chips and a wrapped description to its right.
 * Initialize builds the node tree, creating each child only if it is still null, and must run
 * before SetData, which uses mContainer, mName, mDescription and the stat lists without null
 * checks. SetData fills the row from the first non-null argument in the order itemType, research,
 * squad, power, then calls SyncTrainStats, SyncPowerStats or TurnOffTrainStats. Stat chips are
 * built once and then shown or hidden by adding them to or removing them from mStatsContainer.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrainEntriesScrollItem : FUIScrollListItem
{
    /// <summary>
    /// Stretched to the row's bounds; every other visual is parented here or inside it.
    /// </summary>
    protected FNode mContainer;
    protected FSlicedSprite mBackground;

    /// <summary>
    /// Tile for item, research and squad entries; Initialize turns off its collider and resource
    /// text colour.
    /// </summary>
    protected FUIHeroSelectionPanelTrainEntry mTrainEntry;
    /// <summary>
    /// Gets the same size and position as mTrainEntry, so it covers that tile. SetData attaches it
    /// to the container only for power entries.
    /// </summary>
    protected FUIButton mPowerButton;
    protected FSprite mPowerButtonForeground;
    protected FLabel mPowerName;

    // Okay, let's make a lot of gui items to display the train data.
    protected FLabel mName;
    protected FLabel mDescription;
    protected FNode mStatsContainer;

    // Stat items (so we can subclass this with configurable stats).
    protected List<FNode> mStats;
    protected List<FSprite> mIcons;
    protected List<FLabel> mNumbers;

    /// <summary>
    /// Chip layout constants, read only while the chips are first built.
    /// </summary>
    public static Vector2 cStatMargin = new Vector2(0, 0);
    public static Vector2 cStatSpacing = new Vector2(5, 0);
    /// <summary>
    /// A 92-wide chip holds the 32-wide icon, the 2-unit gap and the 55-wide number (89 in total).
    /// </summary>
    public static Vector2 cStatSize = new Vector2(92, 32);
    public static Vector2 cStatIconSize = new Vector2(32, 32);
    public static Vector2 cStatNumberSize = new Vector2(55, 32);
    public static Vector2 cTrainPopupSize = new Vector2(400, 54);

    public void Initialize(Vector2 itemSize)
    {
        // Kept so the scroll list knows this row's size.
        mItemSize = itemSize;

        // Lay out the cotnainer and constraint it to the parent.
        if (mContainer == null) mContainer = new FNode("TrainEntriesScrollItemContainer");
        // Pins all four sides to the row with zero offset, so the container always fills the item.
        mContainer.AddConstraint(FNode.Sides.LEFT, null, FNode.Sides.LEFT, 0, FNode.ScaleControls.BOTH);
        mContainer.AddConstraint(FNode.Sides.RIGHT, null, FNode.Sides.RIGHT, 0, FNode.ScaleControls.BOTH);
        mContainer.AddConstraint(FNode.Sides.TOP, null, FNode.Sides.TOP, 0, FNode.ScaleControls.BOTH);
        mContainer.AddConstraint(FNode.Sides.BOTTOM, null, FNode.Sides.BOTTOM, 0, FNode.ScaleControls.BOTH);
        this.AddChild(mContainer);

        // Draw a background in the container.
        if (mBackground == null) mBackground = new FSlicedSprite("TrainEntryBackground", "BGTrans.png");
        mBackground.AddConstraint(FNode.Sides.LEFT, null, FNode.Sides.LEFT, 0, FNode.ScaleControls.BOTH);
        mBackground.AddConstraint(FNode.Sides.RIGHT, null, FNode.Sides.RIGHT, 0, FNode.ScaleControls.BOTH);
        mBackground.AddConstraint(FNode.Sides.TOP, null, FNode.Sides.TOP, 0, FNode.ScaleControls.BOTH);
        mBackground.AddConstraint(FNode.Sides.BOTTOM, null, FNode.Sides.BOTTOM, 0, FNode.ScaleControls.BOTH);
        mContainer.AddChild(mBackground);

        // Setup the train entry.
        if (mTrainEntry == null)
        {
            // Created only once. Later calls reuse it and just re-apply its constraints.
            mTrainEntry = new FUIHeroSelectionPanelTrainEntry(null);
            mTrainEntry.Initialize();
            mTrainEntry.EnableCollider(false);
            mTrainEntry.EnableResourceTextColor(false);
        }

        mTrainEntry.AddSimpleConstraintX(FUIHeroSelectionPanelTrainEntry.cSize.x, null, FNode.Sides.LEFT, FNode.Sides.LEFT, 5, FNode.ScaleControls.BOTH);
        mTrainEntry.AddSimpleConstraintY(FUIHeroSelectionPanelTrainEntry.cSize.y, null, FNode.Sides.TOP, FNode.Sides.TOP, -5, FNode.ScaleControls.BOTH);
        mContainer.AddChild(mTrainEntry);

        // Create a fake train button for power entries.
        if (mPowerButton == null)
        {
            mPowerButton = new FUIButton("UnitPowerButton");
            mPowerButton.SetBackground("VectorBoxPowerAll.png", false);
        }

        mPowerButton.AddSimpleConstraintX(FUIHeroSelectionPanelTrainEntry.cSize.x, null, FNode.Sides.LEFT, FNode.Sides.LEFT, 5, FNode.ScaleControls.BOTH);
        mPowerButton.AddSimpleConstraintY(FUIHeroSelectionPanelTrainEntry.cSize.y, null, FNode.Sides.TOP, FNode.Sides.TOP, -5, FNode.ScaleControls.BOTH);
        mContainer.AddChild(mPowerButton);

        if (mPowerButtonForeground == null)
        {
            mPowerButtonForeground = new FSprite("SwordsmanPowerIcon.png");
        }

        // Icon is centred in the button, using the tile's visual size and offset so it lines up
        // with regular train entries.
        mPowerButtonForeground.AddSimpleConstraintX(FUIHeroSelectionPanelTrainEntry.cVisualSize.x, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, FUIHeroSelectionPanelTrainEntry.cVisualOffset.x, FNode.ScaleControls.BOTH);
        mPowerButtonForeground.AddSimpleConstraintY(FUIHeroSelectionPanelTrainEntry.cVisualSize.y, null, FNode.Sides.CENTER, FNode.Sides.CENTER, FUIHeroSelectionPanelTrainEntry.cVisualOffset.y, FNode.ScaleControls.BOTH);
        mPowerButton.AddChild(mPowerButtonForeground);

        if (mPowerName == null)
        {
            mPowerName = new FLabel(FHUD.DefaultCleanFontStyle, string.Empty);
            mPowerName.Color = FUtil.FromHex(Color, "686868");
        }

        mPowerName.AddSimpleConstraintX(FUIHeroSelectionPanelTrainEntry.cSize.x, null, FNode.Sides.CENTER_X, FNode.Sides.CENTER_X, 0, FNode.ScaleControls.BOTH);
        // Sits along the button's bottom edge, 2 units lower than the tile's single cost line.
        mPowerName.AddSimpleConstraintY(FUIHeroSelectionPanelTrainEntry.cCostIconSize.y, null, FNode.Sides.BOTTOM, FNode.Sides.BOTTOM, FUIHeroSelectionPanelTrainEntry.cCostSingleOffset.y - 2.0f, FNode.ScaleControls.BOTH);
        mPowerButton.AddChild(mPowerName);

        // Setup the line items.
        float baseSpaceX = itemSize.x - FUIHeroSelectionPanelTrainEntry.cSize.x - 20.0f;

        if (mName == null)
        {
            mName = new FLabel("UnitEntryName", FHUD.DefaultFontStyle, "Name", 24f);
            mName.Justify(FNode.Sides.LEFT, FNode.Sides.CENTER);
        }
        // Starts 5 units right of the tile, top-aligned with it, 32 tall.
        mName.AddSimpleConstraintX(baseSpaceX, mTrainEntry, FNode.Sides.RIGHT, FNode.Sides.LEFT, 5, FNode.ScaleControls.BOTH);
        mName.AddSimpleConstraintY(32, mTrainEntry, FNode.Sides.TOP, FNode.Sides.TOP, 0.0f, FNode.ScaleControls.BOTH);
        mContainer.AddChild(mName);

        if (mStatsContainer == null) mStatsContainer = new FNode("StatsContainer");
        mStatsContainer.AddSimpleConstraintX(baseSpaceX, mName, FNode.Sides.LEFT, FNode.Sides.LEFT, 0, FNode.ScaleControls.BOTH);
        // A 42-tall band directly under the name, sharing its left edge and width.
        mStatsContainer.AddSimpleConstraintY(42, mName, FNode.Sides.BOTTOM, FNode.Sides.TOP, 0.0f, FNode.ScaleControls.BOTH);
        mContainer.AddChild(mStatsContainer);

        // Setup some default stats that can be abused by the subclass.
        if (mStats == null)
        {
            mStats = new List<FNode>();
            mIcons = new List<FSprite>();
            mNumbers = new List<FLabel>();
            Vector2 statStart = cStatMargin;
            // Two chips: slot 0 for hitpoints or power damage, slot 1 for attack damage.
            int maxStats = 2;
            for (int i = 0; i < maxStats; i++)
            {
                FNode stat = new FNode("UnitTrainStatScrollItem" + i);
                stat.AddSimpleConstraintX(cStatSize.x, null, FNode.Sides.LEFT, FNode.Sides.LEFT, statStart.x, FNode.ScaleControls.BOTH);
                stat.AddSimpleConstraintY(cStatSize.y, null, FNode.Sides.CENTER, FNode.Sides.CENTER, statStart.y, FNode.ScaleControls.BOTH);
                mStats.Add(stat);
                mStatsContainer.AddChild(stat);

                FSlicedSprite background = new FSlicedSprite("BGTrans.png");
                background.AddSimpleConstraint(cStatSize);
                stat.AddChild(background);

                FSprite icon = new FSprite("WhiteSquare.png");
                icon.AddSimpleConstraintX(cStatIconSize.x, null, FNode.Sides.LEFT, FNode.Sides.LEFT, 0, FNode.ScaleControls.BOTH);
                icon.AddSimpleConstraintY(cStatIconSize.y, null, FNode.Sides.CENTER, FNode.Sides.CENTER, 0, FNode.ScaleControls.BOTH);
                mIcons.Add(icon);
                stat.AddChild(icon);

                FLabel number = new FLabel(FHUD.DefaultStrokeTitleFontStyle, "X");
                number.AddSimpleConstraintX(cStatNumberSize.x, icon, FNode.Sides.RIGHT, FNode.Sides.LEFT, 2.0f, FNode.ScaleControls.BOTH);
                number.AddSimpleConstraintY(cStatNumberSize.y, icon, FNode.Sides.CENTER, FNode.Sides.CENTER, 0.0f, FNode.ScaleControls.BOTH);
                mNumbers.Add(number);
                stat.AddChild(number);

                // Moves the next chip right by width plus spacing, so chip 0 starts at x 0 and
                // chip 1 at 92 + 5 = 97.
                statStart.x += cStatSize.x;
                statStart.x += cStatSpacing.x;
            }
        }

        // Description
        if (mDescription == null)
        {
            mDescription = new FLabel("UnitEntryDescription", FHUD.DefaultFontStyle, "Description", 20f);
            mDescription.Justify(FNode.Sides.LEFT, FNode.Sides.CENTER);
            mDescription.ClipAndWrap(true);
        }
        mDescription.AddSimpleConstraintX(baseSpaceX, mName, FNode.Sides.LEFT, FNode.Sides.LEFT, 0, FNode.ScaleControls.BOTH);
        // Chained under the stats band, which keeps its 42-unit height even when chips are hidden,
        // so the description never shifts.
        mDescription.AddSimpleConstraintY(65, mStatsContainer, FNode.Sides.BOTTOM, FNode.Sides.TOP, 0.0f, FNode.ScaleControls.BOTH);
        mContainer.AddChild(mDescription);
    }

    /// <summary>
    /// The lazy creation below lets it run before Initialize for the tile, but the labels and stat
    /// lists still need Initialize.
    /// </summary>
    public void SetData(FUIHeroSelectionPanelTrainEntry.Modes mode, FItemType itemType, FResearch research, FSquad squad, FPowerEntry power)
    {
        // Setup the train entry which takes a 3 ui items.
        if (power == null)
        {
            // A tile made here skips the collider and colour settings from Initialize and is not
            // added to the container.
            if (mTrainEntry == null)
            {
                mTrainEntry = new FUIHeroSelectionPanelTrainEntry(null);
                mTrainEntry.Initialize();
            }
            // Every non-power entry, including the unknown-entry fallback, refreshes the tile and
            // detaches the power button.
            mTrainEntry.SetData(mode, itemType, research, squad);

            mContainer.RemoveChild(mPowerButton);
        }

        // Now show the modern stat changes.
        if (itemType != null)
        {
            mName.Text = itemType.VisibleName;
            mDescription.Text = itemType.Details;
            SyncTrainStats(itemType);
        }
        else if (research != null)
        {
            mName.Text = research.VisibleName;
            mDescription.Text = research.Details;
            TurnOffTrainStats();
        }
        else if (squad != null)
        {
            // Squads display their type's name, details and stats.
            mName.Text = squad.Type.VisibleName;
            mDescription.Text = squad.Type.Details;
            SyncTrainStats(squad.Type);
        }
        else if (power != null)
        {
            mContainer.AddChild(mPowerButton);
            // Falls back to the swordsman icon when the power has no icon name.
            string iconName = string.IsNullOrEmpty(power.Icon) ? "SwordsmanPowerIcon" : power.Icon;
            mPowerButtonForeground.SetSprite(iconName + ".png");
            mDescription.Text = power.Instructions;

            // On phones the name is blanked, and mPowerName copies the same text, so both stay
            // empty.
            mName.Text = FHUD.isPhone() ? string.Empty : power.VisibleName;
            mPowerName.Text = mName.Text;
            SyncPowerStats(power);
        }
        else
        {
            // No stat method is called here, so the chips keep whatever the previous SetData left
            // attached.
            mName.Text = "Unknown Unit";
            mDescription.Text = "Unknown Description";
        }
    }

    protected void SyncPowerStats(FPowerEntry power)
    {
        // Ensure we can do this.
        if (mStats == null) return;
        if (power == null) return;
        // Damage comes from the tool type the power gives the controlling player.
        FItemType itToDisplay = power.GetToolType(FApp.World.ControlPlayer);
        if (itToDisplay == null) return;

        int itemIndex = 0;
        // Shown only if damage exceeds epsilon and a damage type exists; the value is floored, so
        // 12.7 displays as 12.
        if (itToDisplay.Damage > FUtil.Epsilon)
        {
            FDamageType damageType = itToDisplay.DamageType;
            if (damageType != null)
            {
                mNumbers[0].Text = Mathf.FloorToInt(itToDisplay.Damage).ToString();
                mIcons[0].SetSprite(damageType.Icon);
                mStatsContainer.AddChild(mStats[itemIndex]);
                itemIndex++;
            }
        }

        // Okay, hide whatever was next (if anything).
        for (; itemIndex < mStats.Count; itemIndex++)
        {
            mStatsContainer.RemoveChild(mStats[itemIndex]);
        }
    }

    /// <summary>
    /// Shows hitpoints in slot 0 and, when available, attack damage in slot 1, then hides the rest.
    /// </summary>
    protected void SyncTrainStats(FItemType it)
    {
        // Ensure we can do this.
        if (mStats == null) return;
        if (it == null) return;
        FItemType itToDisplay = it;

        // For a non-unit type that is a hero, villager squad or building, the stats of its first
        // entry in Items are shown instead. This assumes Items has at least one element.
        if (!itToDisplay.IsUnit)
        {
            // Hero, VillagerSquad, and Buildings may show baseline stats.
            if (!itToDisplay.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Hero)
                && !itToDisplay.IsType(FApp.ItemTypeManager.AbstractTypeIDs.VillagerSquad)
                && !itToDisplay.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building))
            {
                TurnOffTrainStats();
                return;
            }

            itToDisplay = itToDisplay.Items[0];
        }

        // Show HP always.
        int itemIndex = 0;
        // Hitpoints are floored and always occupy slot 0 once a displayable type is found.
        mNumbers[itemIndex].Text = Mathf.FloorToInt(itToDisplay.MaximumHitpoints).ToString();
        mIcons[itemIndex].SetSprite("ResourceIconsHPMini.png");
        mStatsContainer.AddChild(mStats[itemIndex]);
        itemIndex++;

        // Now show the attack power if we can.
        FPowerEntry attackPower = itToDisplay.GetPower("Attack");
        // Needs an "Attack" power that yields a tool type for the controlling player.
        if (attackPower != null && itemIndex < mStats.Count)
        {
            FItemType tool = attackPower.GetToolType(FApp.World.ControlPlayer);
            if (tool != null)
            {
                // Uses the slash icon when the tool has no damage type.
                if (tool.DamageType != null)
                    mIcons[itemIndex].SetSprite(tool.DamageType.Icon);
                else
                    mIcons[itemIndex].SetSprite("DamageIconSlash.png");

                string attackString = Mathf.FloorToInt(tool.Damage).ToString();
                mNumbers[itemIndex].Text = attackString;
                mStatsContainer.AddChild(mStats[itemIndex]);
                itemIndex++;
            }
        }

        // Okay, hide whatever was next (if anything).
        for (; itemIndex < mStats.Count; itemIndex++)
        {
            mStatsContainer.RemoveChild(mStats[itemIndex]);
        }
    }

    protected void TurnOffTrainStats()
    {
        // Unlike the sync methods, there is no null check on mStats, so Initialize must have run.
        for (int i = 0; i < mStats.Count; i++) // Hide all stat containers.
        {
            mStatsContainer.RemoveChild(mStats[i]);
        }
    }
}
