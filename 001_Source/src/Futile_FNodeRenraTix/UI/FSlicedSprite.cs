using UnityEngine;

// A 9-slice sprite: the element's corners keep their size (the slice border) and its edges and middle stretch to the sprite's size
public class FSlicedSprite : FSprite
{
	public const float cDefaultSliceBorderFraction = 0.25f;

	protected float mSliceBorder;
	protected float mAnchorX = 0.5f;
	protected float mAnchorY = 0.5f;

	public FSlicedSprite(string elementName) : this(elementName, -1.0f)
	{
	}

	// sliceBorder: the corners' size in points; negative: a quarter of the element, 0: no slicing
	public FSlicedSprite(string elementName, float sliceBorder) : base(elementName)
	{
		mSliceBorder = sliceBorder;
	}

	public FSlicedSprite(string name, string elementName) : this(name, elementName, -1.0f)
	{
	}

	public FSlicedSprite(string name, string elementName, float sliceBorder) : base(name, elementName)
	{
		mSliceBorder = sliceBorder;
	}

	// constraints size the sprite; without them SetSize (or Width/Height) does, else the element's size
	public override float Width
	{
		get { return HasConstraints() && HasExtents ? mExtents.width : base.Width; }
		set { base.Width = value; }
	}

	public override float Height
	{
		get { return HasConstraints() && HasExtents ? mExtents.height : base.Height; }
		set { base.Height = value; }
	}

	public float SliceBorder
	{
		get
		{
			if (mSliceBorder >= 0.0f)
			{
				return mSliceBorder;
			}
			return mElement != null ? Mathf.Min(mElement.sourceSize.x, mElement.sourceSize.y) * cDefaultSliceBorderFraction : 0.0f;
		}
		set { mSliceBorder = value; }
	}

	// the point of the sprite at its position, as a fraction of its size from the left (0) to the right (1)
	public float AnchorX
	{
		get { return mAnchorX; }
		set { mAnchorX = value; }
	}

	public float AnchorY
	{
		get { return mAnchorY; }
		set { mAnchorY = value; }
	}

	// the sprite's rectangle in its own coordinates
	public Rect LocalRect
	{
		get
		{
			float width = Width;
			float height = Height;
			return new Rect(-mAnchorX * width, -mAnchorY * height, width, height);
		}
	}

	public void SetSize(float width, float height)
	{
		Width = width;
		Height = height;
	}

	public void SetSize(Vector2 size)
	{
		SetSize(size.x, size.y);
	}
}
