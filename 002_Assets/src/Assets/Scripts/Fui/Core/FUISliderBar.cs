/*
 * A horizontal slider made of a sliced bar sprite and a draggable button whose x position encodes
 * a value from 0 to 1. SetSliderBar and SetSliderButton create or restyle the two children, and
 * the button's tap, move, release and cancel handlers drive the drag. UpdateSliderButtonPos turns
 * the stored value into a position. HandleButtonMove does the reverse while dragging and raises
 * HandleSliderValueChanged. HandleResize fits the bar to the node's constraints and places the
 * button again.
 */
using System;
using UnityEngine;

//------------------------------------------------------------------------------
// Public Class FUISliderBar : FNode
//------------------------------------------------------------------------------
public class FUISliderBar : FNode
{
	//----------------------------------
	// Protected Fields
	//----------------------------------
	protected FSlicedSprite mSliderBarSprite;
	protected FUIButton mSliderButton;
	protected Color mSliderBarColor; // default white
	protected Color mSliderButtonColor; // default white
	protected float mValue; // Required range: [0,1]
	protected bool mDragging;
	/// <summary>
	/// Point on the button where the drag began; each move subtracts it so the button does not jump
	/// under the finger.
	/// </summary>
	protected Vector2 mButtonDragOffset = new Vector2(0f, 0f);

	//----------------------------------
	// Public Setters/Getters
	//----------------------------------
	public float GetSliderValue()
	{
		return mValue;
	}
	
	public void SetSliderValue(float value)
	{
		// The value is clamped and the button moved; HandleSliderValueChanged is not raised from
		// here.
		mValue = Mathf.Clamp(value, 0f, 1f);
		UpdateSliderButtonPos();
	}
	
	public override float Width
	{
		// The node's size is the bar sprite's size, or 0 before SetSliderBar has run.
		get { return (mSliderBarSprite != null) ? mSliderBarSprite.Width : 0f; }
		set { if(mSliderBarSprite != null) { mSliderBarSprite.Width = value; } }
	}
	
	public override float Height
	{
		get { return (mSliderBarSprite != null) ? mSliderBarSprite.Height : 0f; }
		set { if(mSliderBarSprite != null) { mSliderBarSprite.Height = value; } }
	}
	
	public Color SliderBarColor
	{
		get { return mSliderBarColor; }
		set { mSliderBarColor = value; if(mSliderBarSprite != null) { mSliderBarSprite.Color = value; } }
	}

	public Color SliderButtonColor
	{
		get { return mSliderButtonColor; }
		set { mSliderButtonColor = value; if(mSliderButton != null) { mSliderButton.Color = value; } }
	}

	//----------------------------------
	// Constructor / Destructor
	//----------------------------------
	public FUISliderBar(string name)
	{
		// The name is set, with a SliderBar prefix, only when one is given.
		if (!(string.IsNullOrEmpty(name))) Name = ("SliderBar" + name);
		mSliderBarColor = Color.white;
		mSliderButtonColor = Color.white;
		mValue = 0f;
	}

	//----------------------------------
	// Public Methods
	//----------------------------------
	public event Action<FUISliderBar, float> HandleSliderValueChanged;

	public void SetSliderBar(string barSpriteName, float width = 1f, float height = 1f)
	{
		if (!(string.IsNullOrEmpty(barSpriteName)))
		{
			// A second call swaps the sprite image instead of adding another child; width, height
			// and colour are applied again either way.
			bool addAsChild = true;
			if (mSliderBarSprite == null)
			{
				mSliderBarSprite = new FSlicedSprite(barSpriteName);
			}
			else
			{
				mSliderBarSprite.SetSprite(barSpriteName);
				addAsChild = false;
			}
			
			mSliderBarSprite.Width = width;
			mSliderBarSprite.Height = height;
			mSliderBarSprite.Color = mSliderBarColor;
			if (addAsChild) AddChild(mSliderBarSprite);
		}
	}

	public void SetSliderBarSize(float width, float height)
	{
		if (mSliderBarSprite != null)
		{
			mSliderBarSprite.Width = width;
			mSliderBarSprite.Height = height;
		}
	}

	public void SetSliderButton(string buttonBackground, float width = 1f, float height = 1f)
	{
		if (!(string.IsNullOrEmpty(buttonBackground)))
		{
			bool addAsChild = true;
			if (mSliderButton == null)
			{
				mSliderButton = new FUIButton(Name + "Button");
				// Handlers are attached only when the button is first created; later calls just
				// restyle it.
				mSliderButton.HandleTap -= HandleButtonTap;
				mSliderButton.HandleTap += HandleButtonTap;
				mSliderButton.HandleMove -= HandleButtonMove;
				mSliderButton.HandleMove += HandleButtonMove;
				mSliderButton.HandleRelease -= HandleButtonRelease;
				mSliderButton.HandleRelease += HandleButtonRelease;
				mSliderButton.HandleCancel -= HandleButtonCancel;
				mSliderButton.HandleCancel += HandleButtonCancel;
			}
			else
			{
				addAsChild = false;
			}

			mSliderButton.SetBackground(buttonBackground, width, height, string.Empty, -1f, false);
			mSliderButton.Color = mSliderButtonColor;
			if (addAsChild) AddChild(mSliderButton);
		}
	}

	public void SetSliderButtonSize(float width, float height)
	{
		if (mSliderButton != null)
		{
			mSliderButton.Width = width;
			mSliderButton.Height = height;
		}
	}
	
	public void SetSliderButtonColliderSizeScale(float widthScale, float heightScale)
	{
		if (mSliderButton != null) mSliderButton.SetColliderSizeScale(widthScale, heightScale);
	}

	public override void HandleResize()
	{
		if(HasConstraints() && CalculateExtents())
		{
			// When the constraints resolve, the node is centred on them and the bar is stretched
			// to their size. Then the children resize and the button is placed for the current
			// value.
			Position = mExtents.center;
			SetSliderBarSize(mExtents.width, mExtents.height);
		}
		
		for(int a = 0; a < mChildNodes.Count; a++)
		{
			mChildNodes[a].HandleResize();
		}
		
		UpdateSliderButtonPos();
	}

	protected void UpdateSliderButtonPos()
	{
		if (mSliderBarSprite == null) return;
		if (mSliderButton == null) return;
		
		// The button travels between plus and minus half the leftover width: a bar of 200 and a
		// button of 40 give -80 to 80, so a value of 0.25 puts it at -40.
		float halfWidthDiff = (mSliderBarSprite.Width - mSliderButton.Width) * 0.5f;
		float xMin = halfWidthDiff * -1f;
		float xMax = halfWidthDiff;
		float buttonPosX = Mathf.Lerp(xMin, xMax, mValue);
		mSliderButton.Position = new Vector3(buttonPosX, 0f);
	}

	protected void HandleButtonTap(FUIButton button, FTouch touch)
	{
		if (mSliderButton == null) return;
		
		// Records where on the button the touch landed and starts the drag.
		mButtonDragOffset = mSliderButton.GlobalToLocal(touch.Position);
		mDragging = true;
	}

	protected void HandleButtonMove(FUIButton button, FTouch touch)
	{
		if (mSliderBarSprite == null) return;
		if (mSliderButton == null) return;

		if (mDragging)
		{
			// The touch is brought into this node's space and the grab offset removed, then
			// clamped to the travel range and kept on the centre line.
			Vector2 globalTouchLocal = GlobalToLocal(touch.Position);
			Vector2 posWithDragOffsetRemoved = globalTouchLocal - mButtonDragOffset;
			
			float halfWidthDiff = (mSliderBarSprite.Width - mSliderButton.Width) * 0.5f;
			float xMin = halfWidthDiff * -1f;
			float xMax = halfWidthDiff;
			posWithDragOffsetRemoved.x = Mathf.Clamp(posWithDragOffsetRemoved.x, xMin, xMax);
			posWithDragOffsetRemoved.y = 0f;
			
			mSliderButton.Position = posWithDragOffsetRemoved;
			
			if (Mathf.Abs(xMax - xMin) > FUtil.Epsilon) // Guard against divide by 0
			{
				// Reverses the mapping: with a range of -80 to 80, a button at -40 gives (-40 +
				// 80) / 160 = 0.25. When bar and button are the same width the range is empty, so
				// the value and event are left unchanged.
				mValue = ((posWithDragOffsetRemoved.x) - xMin) / (xMax - xMin);
				if (HandleSliderValueChanged != null) HandleSliderValueChanged(this, mValue);
			}
		}
	}

	protected void HandleButtonRelease(FUIButton button, FTouch touch)
	{
		// Release or cancel ends the drag; the value keeps the last setting computed while moving.
		mDragging = false;
	}

	protected void HandleButtonCancel(FUIButton button, FTouch touch)
	{
		mDragging = false;
	}
} // End of file
