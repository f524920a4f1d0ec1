/*
 * A scroll-list row that lays out a panel with an icon sprite on its left and a name label beside
 * it, then lets callers set the icon, name and bonus text. Initialize creates each child only when
 * its field is null, so a second call reuses them while re-applying constraints, and it ends with
 * ResizeChildren to lay them out. Each setter returns unchanged on a string FUtil.Valid rejects or
 * on a missing child.
 */
using System;
using UnityEngine;

public class FUpgradePanelListItem : FUIScrollListItem
{
	public FNode mPanel;
	public FSprite mIcon;
	public FLabel mName;
	public FLabel mIncrease;

	/// <summary>
	/// Initializes a new instance of the <see cref="FUpgradePanelListItem"/> class.
	/// </summary>
	public FUpgradePanelListItem() : base()
	{
	}

	/// <summary>
	/// Initializes the specified size.
	/// </summary>
	/// <param name="size">Size.</param>
	public void Initialize(Vector2 size, Vector2 iconSize)
	{
		base.Initialize();
		
		if (mPanel == null)
		{
			mPanel = new FNode("panel");
		}
		mPanel.AddSimpleConstraintX(size.x, null, Sides.CENTER, Sides.CENTER, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mPanel.AddSimpleConstraintY(size.y, null, Sides.MIDDLE, Sides.MIDDLE, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		AddChild(mPanel);
		
		if (mIcon == null)
		{
			mIcon = new FSprite("buffIcon", "SwordsmanWaterIcon.png");
		}
		mIcon.AddSimpleConstraintX(iconSize.x, mPanel, Sides.LEFT, Sides.LEFT, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mIcon.AddSimpleConstraintY(iconSize.y, mPanel, Sides.MIDDLE, Sides.MIDDLE, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mPanel.AddChild (mIcon);
		
		if (mName == null)
		{
			mName = new FLabel("BuffName", FHUD.DefaultFontStyle, "Buff Name", 24f);
			mName.Justify(Sides.LEFT, Sides.MIDDLE);
		}
		// The name takes the width the icon leaves: a 400-wide row with a 32-wide icon gives a
		// 368-wide label.
		mName.AddSimpleConstraintX(size.x - iconSize.x, mIcon, Sides.RIGHT, Sides.LEFT, 0f, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mName.AddSimpleConstraintY(size.y, mPanel, Sides.MIDDLE, Sides.MIDDLE, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mPanel.AddChild(mName);
		
		ResizeChildren();
	}

	/// <summary>
	/// Sets the icon.
	/// </summary>
	/// <param name="icon">Icon.</param>
	public void SetBuffIcon (string icon)
	{
		if (!FUtil.Valid(icon) || mIcon == null) { return; }
		// Appends the extension only when absent: "Bolt" becomes "Bolt.png", while "Bolt.png" is
		// kept as is.
		if (!icon.Contains (".png"))
			icon = icon + ".png";
		mIcon.SetSprite (icon);
	}

	/// <summary>
	/// Sets the name.
	/// </summary>
	/// <param name="name">Name.</param>
	public void SetBuffName (string name)
	{
		if (!FUtil.Valid(name) || mName == null) { return; }
		mName.Text = name;
	}

	/// <summary>
	/// Sets the incease.
	/// </summary>
	/// <param name="bonus">Bonus.</param>
	public void SetBuffIncrease (string bonus)
	{
		if (!FUtil.Valid(bonus) || mIncrease == null) { return; }
		// Cleared first, so a bonus of zero or below, or one that fails to parse and is swallowed
		// by the empty catch, leaves the text empty; "5" shows the formatted plus bonus.
		mIncrease.Text = string.Empty;
		try
		{
			if (Convert.ToSingle(bonus) > FUtil.Epsilon){
				mIncrease.Text = FLoc.Format ("HeroInfoPanel.PlusBonus", bonus);
			}
		}
		catch
		{
		}
	}
}
