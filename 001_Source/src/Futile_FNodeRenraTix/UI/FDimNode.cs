// A node with dimensions: its size is its constraints' extents, or one set (Width/Height, e.g. from its XML)
public class FDimNode : FNode
{
	protected float mWidth;
	protected float mHeight;

	public FDimNode() : base()
	{
	}

	public FDimNode(string name) : base(name)
	{
	}

	public override float Width
	{
		get { return HasConstraints() && HasExtents ? mExtents.width : mWidth; }
		set { mWidth = value; }
	}

	public override float Height
	{
		get { return HasConstraints() && HasExtents ? mExtents.height : mHeight; }
		set { mHeight = value; }
	}
}
