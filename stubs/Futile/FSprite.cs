// Stand-in for Futile's FSprite: a node showing one atlas element; its size is the element's (a 64x64 placeholder), its extents' or one set by the caller.
using UnityEngine;

public class FSprite : FFacetElementNode
{
	protected float mWidth = -1;
	protected float mHeight = -1;
	protected Vector2 mFlipScale = Vector2.one;

	public FSprite() : base()
	{
	}

	public FSprite(string elementName) : base()
	{
		SetSprite(elementName);
	}

	public FSprite(string name, string elementName) : base(name)
	{
		SetSprite(elementName);
	}

	public string ElementName
	{
		get { return mElement != null ? mElement.Name : null; }
	}

	/// <summary>
	/// In Futile, width is the element's width times scaleX and setting it changes scaleX; this
	/// stub ignores scale, and a width that is set replaces the size outright.
	/// </summary>
	public override float Width
	{
		get
		{
			if (mWidth >= 0)
			{
				return mWidth;
			}
			if (HasExtents)
			{
				return mExtents.width;
			}
			return mElement != null ? mElement.sourceSize.x : 0;
		}
		set { mWidth = value; }
	}

	public override float Height
	{
		get
		{
			if (mHeight >= 0)
			{
				return mHeight;
			}
			if (HasExtents)
			{
				return mExtents.height;
			}
			return mElement != null ? mElement.sourceSize.y : 0;
		}
		set { mHeight = value; }
	}

	public void SetSprite(string elementName)
	{
		FAtlasElement element = string.IsNullOrEmpty(elementName) ? null : Futile.AtlasManager.GetElementWithName(elementName);
		Init(FFacetType.Quad, element, element != null ? 1 : 0);
	}

	public void SetFlipScale(float flipX, float flipY)
	{
		mFlipScale = new Vector2(flipX, flipY);
	}

	public void FlipSprite(bool flipX, bool flipY)
	{
		SetFlipScale(flipX ? -1.0f : 1.0f, flipY ? -1.0f : 1.0f);
	}
}
