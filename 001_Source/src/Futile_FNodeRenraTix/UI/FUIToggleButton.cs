/*
 * Keeps an image name for each state plus the checked flag. Every change to any of them goes
 * through RefreshForeground, which passes the matching name to the base SetForeground. LayoutLabel
 * places the text just outside the button edge named by mTextSide, justified toward the button.
 * For any other side it uses the base layout.
 */
using UnityEngine;

// A button that is checked or not: a tap flips Checked (before HandleRelease) and its foreground shows the matching image
public class FUIToggleButton : FUIButton
{
	protected string mCheckedForegroundName = string.Empty;
	protected string mUncheckedForegroundName = string.Empty;
	protected bool mChecked;
	protected FNode.Sides mTextSide = Sides.None;
	protected float mTextOffset;

	public FUIToggleButton() : base()
	{
	}

	public FUIToggleButton(string name) : base(name)
	{
	}

	public bool Checked
	{
		get { return mChecked; }
		set
		{
			mChecked = value;
			RefreshForeground();
		}
	}

	// the image while checked
	public override void SetForeground(string elementName)
	{
		// Null is stored as an empty string, so RefreshForeground never passes null on.
		mCheckedForegroundName = elementName ?? string.Empty;
		RefreshForeground();
	}

	public void SetForegroundUnchecked(string elementName)
	{
		mUncheckedForegroundName = elementName ?? string.Empty;
		RefreshForeground();
	}

	// the text beside the button, on the given side; offset moves it away from that side (negative) or over it
	public void SetText(string text, string fontName, float pointSize, FNode.Sides side, float offset)
	{
		mTextSide = side;
		mTextOffset = offset;
		SetText(text, fontName, pointSize);
	}

	protected void RefreshForeground()
	{
		// Calling base skips this class's override, which would store the name as the checked
		// image.
		base.SetForeground(mChecked ? mCheckedForegroundName : mUncheckedForegroundName);
	}

	protected override void LayoutLabel(Vector2 size)
	{
		Vector2 direction;
		FNode.Sides justificationX = Sides.CenterX;
		FNode.Sides justificationY = Sides.CenterY;
		switch (mTextSide)
		{
		case Sides.Left:
			direction = new Vector2(-1.0f, 0.0f);
			justificationX = Sides.Right;
			break;
		case Sides.Right:
			direction = new Vector2(1.0f, 0.0f);
			justificationX = Sides.Left;
			break;
		case Sides.Top:
			direction = new Vector2(0.0f, 1.0f);
			justificationY = Sides.Bottom;
			break;
		case Sides.Bottom:
			direction = new Vector2(0.0f, -1.0f);
			justificationY = Sides.Top;
			break;
		default:
			base.LayoutLabel(size);
			return;
		}
		// With size (100,40), side Right and offset 5, direction is (1,0), so the position is
		// (50,0) minus (5,0), which is (45,0).
		Vector2 position = new Vector2(direction.x * size.x, direction.y * size.y) * 0.5f - direction * mTextOffset;
		// Left and right labels get a zero-width box with the button's height, centered on the
		// position. Top and bottom labels get a zero-size box at the position.
		float height = direction.x != 0.0f ? size.y : 0.0f;
		mLabel.Position = position;
		mLabel.SetExtents(position.x, position.y - height * 0.5f, 0.0f, height);
		mLabel.Justify(justificationX, justificationY);
	}

	protected override void HandleColliderRelease(FUICollider collider, FTouch touch)
	{
		if (mEnabled)
		{
			// A disabled button keeps its state but still passes the release on to the base
			// handler.
			Checked = !mChecked;
		}
		base.HandleColliderRelease(collider, touch);
	}
}
