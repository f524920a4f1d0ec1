/*
 * The collider is always the first child. Background, foreground and foreground2 are each inserted
 * right after the part before them, so that child order holds whenever parts are added or
 * replaced. Every setter stores its settings and calls Layout, which sizes and centres each
 * unconstrained part from Size. Collider signals become the button's events only while it is
 * enabled. A press scales the button by ScalePressed until release or cancel.
 */
using System;
using UnityEngine;

// A button: a collider, an optional background, two foreground images and a text label; a tap on it signals HandleRelease. Parts that a caller constrains keep their constraints.
public class FUIButton : FNode
{
	/// <summary>
	/// When the button is disabled, this tint is multiplied into the part colors.
	/// </summary>
	public static readonly Color cColorDisabled = new Color(0.4f, 0.4f, 0.4f, 1.0f);

	protected FUICollider mCollider;
	protected FSlicedSprite mBackground;
	protected FSlicedSprite mForeground;
	protected FSlicedSprite mForeground2;
	protected FLabel mLabel;

	/// <summary>
	/// An empty name means that part does not exist.
	/// </summary>
	protected string mBackgroundName = string.Empty;
	protected string mPressedBackgroundName = string.Empty;
	protected string mForegroundName = string.Empty;
	protected string mForeground2Name = string.Empty;

	/// <summary>
	/// Set by Width, Height or constraints. When both axes are 0 or less, Size falls back to
	/// mBackgroundSize.
	/// </summary>
	protected Vector2 mSize;
	protected Vector2 mBackgroundSize;
	protected Vector2 mForegroundSize;
	protected float mForegroundScale = 1.0f;
	protected bool mForegroundSquare;
	protected Vector2 mForeground2Size;
	/// <summary>
	/// Used whenever the button has a positive width and height; otherwise mForeground2Size
	/// applies.
	/// </summary>
	protected Vector2 mForeground2RelativeSize = Vector2.one;
	protected Vector2 mColliderSizeScale = Vector2.one;
	protected float mTextBorder;
	protected FNode.Sides mTextJustificationX = Sides.CenterX;
	protected FNode.Sides mTextJustificationY = Sides.CenterY;

	protected Color mBackgroundColor = Color.white;
	protected Color mForegroundColor = Color.white;
	protected bool mEnabled = true;
	protected bool mPressed;
	/// <summary>
	/// The scale from before the press, restored by SetPressed(false).
	/// </summary>
	protected float mScaleBeforePress = 1.0f;

	public event Action<FUIButton, FTouch> HandleTap;
	public event Action<FUIButton, FTouch> HandleMove;
	public event Action<FUIButton, FTouch> HandleRelease;
	public event Action<FUIButton, FTouch> HandleCancel;

	public FUIButton() : this(string.Empty)
	{
	}

	public FUIButton(string name) : base(name)
	{
		ScalePressed = 0.95f;

		mCollider = new FUICollider(name + "Collider");
		mCollider.SignalPress += HandleColliderPress;
		mCollider.SignalMove += HandleColliderMove;
		mCollider.SignalRelease += HandleColliderRelease;
		mCollider.SignalCancel += HandleColliderCancel;
		// Added first, so the collider sits at index 0 and is the anchor the other parts are
		// inserted after.
		AddChild(mCollider);
	}

	public FUICollider Collider
	{
		get { return mCollider; }
	}

	public FLabel Label
	{
		get { return mLabel; }
	}

	public int Data { get; set; }

	// the scale factor while pressed
	public float ScalePressed { get; set; }

	public float ColliderHeightScale
	{
		get { return mColliderSizeScale.y; }
		set
		{
			mColliderSizeScale.y = value;
			Layout();
		}
	}

	protected Vector2 Size
	{
		get
		{
			// One positive axis is enough: mSize (0, 40) is returned as it is, not the background
			// size.
			if (mSize.x > 0.0f || mSize.y > 0.0f)
			{
				return mSize;
			}
			return mBackgroundSize;
		}
	}

	public override float Width
	{
		get { return Size.x; }
		set
		{
			mSize.x = value;
			Layout();
		}
	}

	public override float Height
	{
		get { return Size.y; }
		set
		{
			mSize.y = value;
			Layout();
		}
	}

	public void Enable(bool enable = true, bool force = false)
	{
		// force applies the state again even when it has not changed.
		if (!force && mEnabled == enable)
		{
			return;
		}
		mEnabled = enable;
		mCollider.Enabled = enable;
		if (!enable)
		{
			// Disabling releases a held press, so the scale and background image return to normal.
			SetPressed(false);
		}
		RefreshColors();
	}

	public void SetBackground(string elementName, bool _cheap = false)
	{
		// A cheap background gets slice border 0, so no slicing; otherwise -1, the element's
		// default quarter.
		SetBackgroundSprite(elementName, _cheap ? 0.0f : -1.0f);
		// A zero background size makes the background follow Size.
		mBackgroundSize = Vector2.zero;
		// This overload has no pressed image, so any earlier one is cleared.
		mPressedBackgroundName = string.Empty;
		Layout();
	}

	// width/height: the background's own size; pressedElementName: the image while pressed; sliceBorder: see FSlicedSprite
	public void SetBackground(string elementName, float width, float height, string pressedElementName = "", float sliceBorder = -1.0f, bool _cheap = false)
	{
		SetBackgroundSprite(elementName, _cheap ? 0.0f : sliceBorder);
		mBackgroundSize = new Vector2(width, height);
		mPressedBackgroundName = pressedElementName ?? string.Empty;
		Layout();
	}

	protected void SetBackgroundSprite(string elementName, float sliceBorder)
	{
		mBackgroundName = elementName ?? string.Empty;
		if (!FUtil.Valid(mBackgroundName))
		{
			// An empty or invalid name removes the background.
			RemovePart(mBackground);
			mBackground = null;
			return;
		}
		if (mBackground == null)
		{
			mBackground = new FSlicedSprite(Name + "Background", mBackgroundName, sliceBorder);
			AddPartAfter(mBackground, mCollider);
		}
		else
		{
			mBackground.SetSprite(mBackgroundName);
			// A reused sprite gets the new image and border in place and keeps its spot in the
			// child order.
			mBackground.SliceBorder = sliceBorder;
		}
		RefreshColors();
	}

	public string GetBackgroundName()
	{
		return mBackgroundName;
	}

	public void SetBackgroundColor(Color color)
	{
		mBackgroundColor = color;
		RefreshColors();
	}

	// the foreground fills the button
	public virtual void SetForeground(string elementName)
	{
		SetForegroundSprite(elementName);
		mForegroundSize = Vector2.zero;
		mForegroundScale = 1.0f;
		mForegroundSquare = false;
		Layout();
	}

	// a square foreground, scale times the button's smaller side
	public void SetForeground(string elementName, float scale)
	{
		SetForegroundSprite(elementName);
		mForegroundSize = Vector2.zero;
		mForegroundScale = scale;
		mForegroundSquare = true;
		Layout();
	}

	public void SetForeground(string elementName, float width, float height, float scale)
	{
		SetForegroundSprite(elementName);
		mForegroundSize = new Vector2(width, height);
		mForegroundScale = scale;
		mForegroundSquare = false;
		Layout();
	}

	protected void SetForegroundSprite(string elementName)
	{
		mForegroundName = elementName ?? string.Empty;
		if (!FUtil.Valid(mForegroundName))
		{
			RemovePart(mForeground);
			mForeground = null;
			return;
		}
		if (mForeground == null)
		{
			mForeground = new FSlicedSprite(Name + "Foreground", mForegroundName, 0.0f);
			// The foreground goes after the background if there is one, otherwise after the
			// collider.
			AddPartAfter(mForeground, mBackground != null ? mBackground : (FNode)mCollider);
		}
		else
		{
			mForeground.SetSprite(mForegroundName);
		}
		RefreshColors();
	}

	public FSlicedSprite GetForeground()
	{
		return mForeground;
	}

	public string GetForegroundName()
	{
		return mForegroundName;
	}

	public void SetForegroundColor(Color color)
	{
		mForegroundColor = color;
		RefreshColors();
	}

	public void SetForeground2(string elementName)
	{
		SetForeground2(elementName, 0.0f, 0.0f, Vector2.one);
	}

	// width/height: the size while the button has none; relativeSize: the size as a fraction of the button's
	public void SetForeground2(string elementName, float width, float height, Vector2 relativeSize)
	{
		mForeground2Name = elementName ?? string.Empty;
		mForeground2Size = new Vector2(width, height);
		mForeground2RelativeSize = relativeSize;
		if (!FUtil.Valid(mForeground2Name))
		{
			RemovePart(mForeground2);
			mForeground2 = null;
			return;
		}
		if (mForeground2 == null)
		{
			mForeground2 = new FSlicedSprite(Name + "Foreground2", mForeground2Name, 0.0f);
			// The nearest existing earlier part is the anchor, keeping the order collider,
			// background, foreground, foreground2.
			FNode previous = mForeground != null ? mForeground : (mBackground != null ? mBackground : (FNode)mCollider);
			AddPartAfter(mForeground2, previous);
		}
		else
		{
			mForeground2.SetSprite(mForeground2Name);
		}
		RefreshColors();
		Layout();
	}

	public FSlicedSprite GetForeground2()
	{
		return mForeground2;
	}

	public string GetForeground2Name()
	{
		return mForeground2Name;
	}

	// the text in the button's label (made with the default button font if there is none yet)
	public void SetText(string text)
	{
		if (mLabel == null)
		{
			SetText(text, FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize);
			return;
		}
		mLabel.Text = text;
		Layout();
	}

	// border: the margin between the text and the button's left and right sides
	public void SetText(string text, string fontName, float pointSize, float border = 0.0f)
	{
		if (!FUtil.Valid(fontName))
		{
			fontName = FHUD.DefaultButtonFontStyle;
		}
		// A label cannot switch fonts here, so a different font replaces the label.
		if (mLabel != null && mLabel.FontStyleName != fontName)
		{
			RemovePart(mLabel);
			mLabel = null;
		}
		if (mLabel == null)
		{
			mLabel = new FLabel(Name + "Text", fontName, text, pointSize);
			// The label is appended at the end, after all image parts.
			AddChild(mLabel);
		}
		mLabel.Text = text;
		mLabel.PointSize = pointSize;
		mTextBorder = border;
		Layout();
	}

	public string Text()
	{
		return mLabel != null ? mLabel.Text : string.Empty;
	}

	public void JustifyText(FNode.Sides justificationX, FNode.Sides justificationY)
	{
		mTextJustificationX = justificationX;
		mTextJustificationY = justificationY;
		Layout();
	}

	// the collider's size as a multiple of the button's
	public void SetColliderSizeScale(float widthScale, float heightScale)
	{
		mColliderSizeScale = new Vector2(widthScale, heightScale);
		Layout();
	}

	public override void HandleResize()
	{
		if (HasConstraints())
		{
			// The size is taken only when CalculateExtents succeeds, but the position always moves
			// to the extents' center.
			if (CalculateExtents())
			{
				mSize = new Vector2(mExtents.width, mExtents.height);
			}
			Position = mExtents.center;
		}
		Layout();
		// Children are resized after Layout, so their constraints see the button's new extents.
		ResizeChildren();
	}

	// sizes the parts to the button; without constraints the button's extents are its own rectangle, for the parts' constraints
	protected void Layout()
	{
		Vector2 size = Size;
		// Without constraints the extents are the rectangle centred on the position: position
		// (100, 50) with size (80, 40) gives x 60, y 30, 80x40.
		if (!HasConstraints() && (size.x > 0.0f || size.y > 0.0f))
		{
			SetExtents(mPosition.x - size.x * 0.5f, mPosition.y - size.y * 0.5f, size.x, size.y);
		}

		if (!mCollider.HasConstraints())
		{
			// A size of 80x40 with a scale of (1, 1.5) gives the collider 80x60.
			mCollider.SetSize(size.x * mColliderSizeScale.x, size.y * mColliderSizeScale.y);
		}

		if (mBackground != null)
		{
			Vector2 backgroundSize = mBackgroundSize.x > 0.0f || mBackgroundSize.y > 0.0f ? mBackgroundSize : size;
			PlacePart(mBackground, backgroundSize);
		}

		if (mForeground != null)
		{
			Vector2 foregroundSize = mForegroundSize.x > 0.0f || mForegroundSize.y > 0.0f ? mForegroundSize : size;
			if (mForegroundSquare)
			{
				// 80x40 with a scale of 0.5 becomes a 40 side and then 20x20.
				float side = Mathf.Min(foregroundSize.x, foregroundSize.y);
				foregroundSize = new Vector2(side, side);
			}
			PlacePart(mForeground, foregroundSize * mForegroundScale);
		}

		if (mForeground2 != null)
		{
			// Both sides must be positive; otherwise the fixed size given to SetForeground2
			// applies.
			Vector2 foreground2Size = size.x > 0.0f && size.y > 0.0f ? new Vector2(size.x * mForeground2RelativeSize.x, size.y * mForeground2RelativeSize.y) : mForeground2Size;
			PlacePart(mForeground2, foreground2Size);
		}

		if (mLabel != null && !mLabel.HasConstraints())
		{
			LayoutLabel(size);
		}
	}

	protected virtual void LayoutLabel(Vector2 size)
	{
		// A width of 100 with a border of 10 leaves 80; the width never goes below 0.
		float width = Mathf.Max(0.0f, size.x - mTextBorder * 2.0f);
		mLabel.Position = Vector2.zero;
		// The label sits at the button's origin, and its extents are the text box centred there.
		mLabel.SetExtents(-width * 0.5f, -size.y * 0.5f, width, size.y);
		mLabel.Justify(mTextJustificationX, mTextJustificationY);
	}

	protected void PlacePart(FSlicedSprite part, Vector2 size)
	{
		// A part that a caller constrained keeps its own size and place.
		if (part.HasConstraints())
		{
			return;
		}
		part.SetSize(size);
		part.Position = Vector2.zero;
	}

	protected void AddPartAfter(FNode part, FNode previous)
	{
		// If previous is not a child, IndexOf gives -1 and the part goes in at index 0.
		AddChildAtIndex(part, mChildNodes.IndexOf(previous) + 1);
	}

	protected void RemovePart(FNode part)
	{
		if (part != null)
		{
			RemoveChild(part);
		}
	}

	protected void RefreshColors()
	{
		Color tint = mEnabled ? Color.white : cColorDisabled;
		if (mBackground != null)
		{
			mBackground.Color = mBackgroundColor * tint;
		}
		if (mForeground != null)
		{
			mForeground.Color = mForegroundColor * tint;
		}
		if (mForeground2 != null)
		{
			// Foreground2 has no color of its own; it only takes the enabled or disabled tint.
			mForeground2.Color = tint;
		}
	}

	protected void SetPressed(bool pressed)
	{
		if (mPressed == pressed)
		{
			return;
		}
		mPressed = pressed;
		if (pressed)
		{
			// A scale of 1 becomes 0.95 with the default ScalePressed.
			mScaleBeforePress = Scale;
			Scale = mScaleBeforePress * ScalePressed;
		}
		else
		{
			Scale = mScaleBeforePress;
		}
		// The image is swapped only when a pressed image was set.
		if (mBackground != null && FUtil.Valid(mPressedBackgroundName))
		{
			mBackground.SetSprite(pressed ? mPressedBackgroundName : mBackgroundName);
		}
	}

	protected virtual void HandleColliderPress(FUICollider collider, FTouch touch)
	{
		// A disabled button neither shows a press nor raises HandleTap.
		if (!mEnabled)
		{
			return;
		}
		SetPressed(true);
		if (HandleTap != null)
		{
			HandleTap(this, touch);
		}
	}

	protected virtual void HandleColliderMove(FUICollider collider, FTouch touch)
	{
		if (mEnabled && HandleMove != null)
		{
			HandleMove(this, touch);
		}
	}

	protected virtual void HandleColliderRelease(FUICollider collider, FTouch touch)
	{
		// The press is undone even when disabled, so the scale is always restored.
		SetPressed(false);
		if (mEnabled && HandleRelease != null)
		{
			HandleRelease(this, touch);
		}
	}

	protected virtual void HandleColliderCancel(FUICollider collider, FTouch touch)
	{
		SetPressed(false);
		if (mEnabled && HandleCancel != null)
		{
			HandleCancel(this, touch);
		}
	}
}
