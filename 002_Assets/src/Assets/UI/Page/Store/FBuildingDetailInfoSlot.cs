/*
 * A store slot with a dark square background, an icon in its upper half and a wrapped text label
 * below the icon. Init records the values and calls Layout, and Layout can be called again because
 * each node is created only once and then reused.
 */
using UnityEngine;

public class FBuildingDetailInfoSlot  : FUIScrollListItem 
{
	protected FSlicedSprite mBG;
	protected FSprite mIcon;
	protected FLabel mLabel;
	protected string mIconName = string.Empty;
	protected string mText = string.Empty;
	protected Vector2 mSize = Vector2.zero;
	
	public FBuildingDetailInfoSlot() : base()
	{
	}
	
	/// <summary>
	/// The stored size, icon name and text are kept on the slot, but Layout works from its
	/// arguments rather than from these fields.
	/// </summary>
	public void Init(Vector2 size, string iconName, string text)
	{
		mSize = size;
		mIconName = iconName;
		mText = text;
		Layout(size, iconName, text);
	}
	
	/// <summary>
	/// On the first call Layout creates the background, icon and label, and later calls reuse them,
	/// so constraints and AddChild run again on the same nodes.
	/// </summary>
	public void Layout(Vector2 size, string iconName, string text)
	{
		if(mBG == null)
		{
			mBG = new FSlicedSprite("PortraitBG", "WhiteBlock.png");
			mBG.Color = FUtil.FromHex(Color, "252525");
		}
		
		mBG.AddSimpleConstraintX(size.x, null, FNode.Sides.Center, FNode.Sides.Center, 0f);
		mBG.AddSimpleConstraintY(size.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f);
		
		AddChild(mBG);
		
		// The icon is a square half the slot's width, so a 312.5 x 425 slot gets a 156.25 x 156.25
		// icon.
		float width = size.x * 0.5f;
		
		if(mIcon == null)
		{
			mIcon = new FSprite();
		}
		
		// A bare icon name gets ".png" appended, so "Tower" and "Tower.png" load the same sprite.
		if(!iconName.EndsWith(".png")) iconName += ".png";
		mIcon.SetSprite(iconName);
		mIcon.AddSimpleConstraintX(width, mBG, FNode.Sides.Center, FNode.Sides.Center, 0f);
		// The icon sits 5 units in from the top edge of the background.
		mIcon.AddSimpleConstraintY(width, mBG, FNode.Sides.Top, FNode.Sides.Top, -5f);
	
		AddChild(mIcon);
		
		if(mLabel == null)
		{
			mLabel = new FLabel(FHUD.DefaultFontStyle, text, 26);
			mLabel.ClipAndWrap(true);
		}
		mLabel.Text = text;
		
		mLabel.AddConstraint(FNode.Sides.Left, null, FNode.Sides.Left, 5f);
		mLabel.AddConstraint(FNode.Sides.Right, null, FNode.Sides.Right, -5f);
		// The label takes whatever height is left under the icon. With a 425-high slot and a
		// 156.25 icon, that is 268.75, and the label is anchored to the icon.
		mLabel.AddSimpleConstraintY(size.y - width, mIcon, FNode.Sides.Bottom, FNode.Sides.Top, 0f);
		
		AddChild(mLabel);
	}
}
