// A button with an icon at its left and its text label beside it; the icon may carry a label of its own (IconLabel)
public class FUIIconAndTextButton : FUIButton
{
	protected FSprite mIcon;
	protected FLabel mIconLabel;
	protected float mIconSize;

	public FUIIconAndTextButton() : base()
	{
	}

	public FUIIconAndTextButton(string name) : base(name)
	{
	}

	public FSprite Icon
	{
		get { return mIcon; }
	}

	public FLabel IconLabel
	{
		get { return mIconLabel; }
	}

	public FLabel ButtonLabel
	{
		get { return mLabel; }
	}

	public string ButtonText
	{
		get { return Text(); }
		set { SetText(value); }
	}

	// iconOffsetX: the icon's left side from the button's; border: the margin around the text, from the icon and from the button's right side
	public void AddIconAndLabel(string iconName, string text, float iconSize, string fontName, float pointSize, float iconOffsetX, float border)
	{
		SetText(text, fontName, pointSize, border);
		mIconSize = iconSize;
		if (mIcon == null)
		{
			mIcon = new FSprite(Name + "Icon", iconName);
			AddChild(mIcon);
		}
		else
		{
			mIcon.SetSprite(iconName);
		}
		mIcon.AddSimpleConstraintX(iconSize, null, Sides.Left, Sides.Left, iconOffsetX);
		mIcon.AddSimpleConstraintY(iconSize, null, Sides.CenterY, Sides.CenterY, 0.0f);

		mLabel.AddConstraint(Sides.Left, mIcon, Sides.Right, border);
		mLabel.AddConstraint(Sides.Right, null, Sides.Right, -border);
		mLabel.AddConstraint(Sides.Bottom, null, Sides.Bottom, 0.0f);
		mLabel.AddConstraint(Sides.Top, null, Sides.Top, 0.0f);
		mLabel.Justify(mTextJustificationX, mTextJustificationY);
		if (HasExtents)
		{
			mIcon.HandleResize();
			mLabel.HandleResize();
		}
	}

	// a label over the icon, as large as it
	public void AddIconLabel(string text, string fontName, float pointSize)
	{
		if (mIcon == null)
		{
			return;
		}
		if (mIconLabel != null && mIconLabel.FontStyleName != fontName)
		{
			mIcon.RemoveChild(mIconLabel);
			mIconLabel = null;
		}
		if (mIconLabel == null)
		{
			mIconLabel = new FLabel(Name + "IconText", fontName, text, pointSize);
			mIconLabel.AddSimpleConstraintX(mIconSize, null, Sides.CenterX, Sides.CenterX, 0.0f);
			mIconLabel.AddSimpleConstraintY(mIconSize, null, Sides.CenterY, Sides.CenterY, 0.0f);
			mIcon.AddChild(mIconLabel);
		}
		mIconLabel.Text = text;
		mIconLabel.PointSize = pointSize;
		mIconLabel.HandleResize();
	}

	public void JustifyLabel(FNode.Sides justificationX, FNode.Sides justificationY)
	{
		JustifyText(justificationX, justificationY);
		if (mLabel != null)
		{
			mLabel.Justify(justificationX, justificationY);
		}
	}

	// the text's constraints use the icon's place: the label is placed again once the icon is
	public override void HandleResize()
	{
		base.HandleResize();
		if (mIcon != null && mLabel != null)
		{
			mLabel.HandleResize();
		}
	}
}
