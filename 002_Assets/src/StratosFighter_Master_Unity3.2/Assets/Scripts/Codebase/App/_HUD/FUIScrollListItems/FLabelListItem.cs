using UnityEngine;

public class FLabelListItem : FUIScrollListItem
{
	public FLabel mLabel;

	/// <summary>
	/// Initializes a new instance of the <see cref="FLabelListItem"/> class.
	/// </summary>
	public FLabelListItem() : base()
	{
	}

	/// <summary>
	/// Initializes the specified size.
	/// </summary>
	/// <param name="size">Size.</param>
	public void Initialize(Vector2 size)
	{
		base.Initialize();
		
		// The label is built only once, so calling Initialize again reuses it and only reapplies
		// its size constraints.
		if (mLabel == null)
		{
			mLabel = new FLabel("Label", FHUD.DefaultFontStyle, "Label", 24f);
			mLabel.ClipAndWrap(true);
			mLabel.Justify(Sides.LEFT, Sides.MIDDLE);
		}
		mLabel.AddSimpleConstraintX(size.x, null, Sides.CENTER, Sides.CENTER, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		mLabel.AddSimpleConstraintY(size.y, null, Sides.MIDDLE, Sides.MIDDLE, 0, ScaleControls.SWITCHING_TO_WORLD_BASIS);
		AddChild(mLabel);
	}

	/// <summary>
	/// Sets the label.
	/// </summary>
	/// <param name="text">Text.</param>
	public void SetLabel(string text)
	{
		// Does nothing until Initialize has created the label.
		if (mLabel == null) { return; }
		mLabel.Text = text;
	}
}
