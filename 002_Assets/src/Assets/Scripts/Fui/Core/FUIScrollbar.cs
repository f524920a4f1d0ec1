/*
 * Draws a scrollbar for an FUIScrollList: a gutter sprite, two step buttons at its ends and a
 * thumb button whose size and offset follow the list. Initialize builds and constrains the
 * children. For a fade bar it also subscribes to the list's tap and glide signals. While on stage
 * the node listens to the Futile update signal. Each frame HandleUpdate runs the vertical or
 * horizontal pass and then resizes the children. A pass rebuilds the buttons and thumb only when
 * the scroll position or content size moved, or when mUpdateButtons asks for it. The fade logic
 * reads the Pressed and Gliding flags that the list signals set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//------------------------------------------------------------------------------
// Public Class FUIScrollbar : FNode
//------------------------------------------------------------------------------
public class FUIScrollbar : FNode
{
	//----------------------------------
	// Protected Enums
	//----------------------------------
	protected enum FadeStates
	{
		/// <summary>
		/// None means no fade has been started yet; HandleFadeUpdate lets it start either a fade in
		/// or a fade out.
		/// </summary>
		None,
		FadeIn,
		FadeOut
	}
	
	/// <summary>
	/// Flags so a press and a glide can be active at once; the tap and glide handlers set and clear
	/// each bit on its own.
	/// </summary>
	[System.Flags]
	protected enum ScrollStates
	{
		None	= 0,
		Pressed	= (1 << 0),
		Gliding	= (1 << 1)
	}
	
	protected FadeStates mFadeStatus = FadeStates.None;
	protected ScrollStates mScrollStatus = ScrollStates.None;
	
	//----------------------------------
	// Protected Fields
	//----------------------------------
	protected Vector2 mSize          = Vector2.zero;
	protected Vector2 mButtonSize    = Vector2.zero;
	protected Vector2 mThumbMargin   = Vector2.zero;
	/// <summary>
	/// Space between the two buttons less the thumb margins, computed in Initialize; the thumb's
	/// length is a fraction of it.
	/// </summary>
	protected Vector2 mGutterSize    = Vector2.zero;
	protected Vector2 mThumbSize     = Vector2.zero;
	/// <summary>
	/// Floor for the thumb length while the list is pulled past an end, so the rubber band squeeze
	/// never shrinks it below 5 units.
	/// </summary>
	protected Vector2 mThumbMinSize  = new Vector2(5f, 5f);
	protected Vector2 mButtonColliderScale = Vector2.zero;
	
	/// <summary>
	/// Distance passed to the list's scroll calls on each step button release.
	/// </summary>
	protected float mButtonScrollAmount  = 40f;
	
	protected FUIScrollList mList;
	
	protected FUIButton mButtonUp;
	protected FUIButton mButtonDown;
	protected FUIButton mThumb;
	protected FSlicedSprite mGutter;
	
	/// <summary>
	/// Forces the next update pass to refresh button colours and thumb even when nothing moved; set
	/// when added to stage and after a button scroll, cleared by the pass.
	/// </summary>
	protected bool mUpdateButtons  = false;
	protected bool mFadeBar        = false;

	//
	// Disabled Button Styling
	//
	protected Color mButtonDisabledColor = new Color(0.3f, 0.3f, 0.3f);
	
	//----------------------------------
	protected Vector2 mLastScrollPosition = Vector2.zero;
	/// <summary>
	/// Scroll position and content size seen at the last refresh, compared each frame to detect
	/// movement; the vertical pass writes only y of the size and the horizontal pass only x.
	/// </summary>
	protected Vector2 mLastScrollNodeSize = Vector2.zero;
	
	//----------------------------------
	// Protected Setters/Getters
	//----------------------------------
	protected bool IsHorizontal { get; set; }

	protected bool IsFadeBar
	{
		get { return mFadeBar; }
	}
	
	public FUIScrollList List
	{
		get { return mList; }
	}
	
	public Color ButtonDisabledColor
	{
		set { mButtonDisabledColor = value; }
		get { return mButtonDisabledColor; }
	}
	

	
    //----------------------------------
    // Constructor / Desructor
    //----------------------------------
    public FUIScrollbar(string name) : base(name)
	{
	}
	

	//----------------------------------
	// Public Methods
	//----------------------------------
	
	//----------------------------------
	public virtual void Initialize(FUIScrollList list, Vector2 size, Vector2 buttonSize, Vector2 buttonColliderScale, Vector2 thumbMargin, float buttonScrollAmount,
								   string buttonUp, string buttonDown, string thumb, string gutter, Color gutterColor, bool fadeBar = false, bool isHorizontal = false)
	{
		IsHorizontal          = isHorizontal;
		mList                 = list;
		mSize                 = size;
		mButtonSize           = buttonSize;
		mButtonColliderScale  = buttonColliderScale;
		mThumbMargin          = thumbMargin;
		// The gutter takes the width less both side margins and the height less both buttons and
		// both margins; size (20,200), buttons (20,20) and margin (2,4) give 16 by 152.
		mGutterSize           = new Vector2(mSize.x - mThumbMargin.x * 2f, mSize.y - mButtonSize.y * 2f - mThumbMargin.y * 2f);
		// The thumb starts as large as the whole gutter; the update passes shrink it once the
		// content size is known.
		mThumbSize            = new Vector2(mGutterSize.x, mGutterSize.y);
		mButtonScrollAmount   = buttonScrollAmount;
		

		//--------------------------------------------------
		// Gutter
		//--------------------------------------------------
		if(mGutter == null)
		{
			// Children are created only on the first call; later calls reuse them but still
			// reapply constraints and add them again, so Initialize can be rerun with new sizes.
			mGutter             = new FSlicedSprite(gutter);
			mGutter.Color       = gutterColor;
		}
		mGutter.AddSimpleConstraint(mGutterSize);
		AddChild(mGutter);
		
		//--------------------------------------------------
		// Up Button
		//--------------------------------------------------
		if(mButtonUp == null)
		{
			mButtonUp = new FUIButton(Name + "ButtonUp");
			mButtonUp.SetBackground(buttonUp, mButtonSize.x, mButtonSize.y, string.Empty, 1f, false);
			// Removing before adding keeps the handler from being attached twice if this block
			// runs again.
			mButtonUp.HandleRelease -= HandleButtonUp;
			mButtonUp.HandleRelease += HandleButtonUp;
			
			mButtonUp.SetColliderSizeScale(mButtonColliderScale.x, mButtonColliderScale.y);
		}

		// The up button is centred across this node and pinned to its top edge.
		mButtonUp.AddSimpleConstraintX(mButtonSize.x,
									   null, FNode.Sides.Center, FNode.Sides.Center,
									   0f, FNode.ScaleControls.ParentIfBigger);
		
		mButtonUp.AddSimpleConstraintY(mButtonSize.y,
									   null, FNode.Sides.Top, FNode.Sides.Top,
									   0f, FNode.ScaleControls.ParentIfBigger);
		AddChild(mButtonUp);
		
		//--------------------------------------------------
		// Down Button
		//--------------------------------------------------
		if(mButtonDown == null)
		{
			mButtonDown = new FUIButton(Name + "ButtonDown");
			mButtonDown.SetBackground(buttonDown, mButtonSize.x, mButtonSize.y, string.Empty, 1f, false);
			mButtonDown.HandleRelease -= HandleButtonDown;
			mButtonDown.HandleRelease += HandleButtonDown;
			
			mButtonDown.SetColliderSizeScale(mButtonColliderScale.x, mButtonColliderScale.y);
		}

		mButtonDown.AddSimpleConstraintX(mButtonSize.x,
									   null, FNode.Sides.Center, FNode.Sides.Center,
									   0f, FNode.ScaleControls.ParentIfBigger);
		
		// The down button is pinned to the bottom edge of this node.
		mButtonDown.AddSimpleConstraintY(mButtonSize.y,
									   null, FNode.Sides.Bottom, FNode.Sides.Bottom,
									   0f, FNode.ScaleControls.ParentIfBigger);
		AddChild(mButtonDown);
		
		//--------------------------------------------------
		// Thumb
		//--------------------------------------------------
		if(mThumb == null)
		{
			mThumb = new FUIButton(Name + "Thumb");
			mThumb.SetBackground(thumb, mThumbSize.x, mThumbSize.y, string.Empty, 1f, false);
			mThumb.HandleRelease -= HandleThumb;
			mThumb.HandleRelease += HandleThumb;
			
			mThumb.SnapPosition = false;
		}
		
		// The thumb is placed against the gutter, not this node; the update passes later replace
		// its constraint along the scroll axis.
		mThumb.AddSimpleConstraintX(mThumbSize.x, mGutter,
									FNode.Sides.Center, FNode.Sides.Center, 0f,
									FNode.ScaleControls.ParentIfBigger);
		
		mThumb.AddSimpleConstraintY(mThumbSize.y, mGutter,
									FNode.Sides.Middle, FNode.Sides.Middle, 0f,
									FNode.ScaleControls.ParentIfBigger);

		AddChild(mThumb);
		
		//--------------------------------------------------
		// Fade Bar
		//--------------------------------------------------
		mFadeBar = fadeBar;

		// A fade bar drives its Pressed and Gliding flags from the list's signals and starts fully
		// transparent until HandleFadeUpdate fades it in.
		if(IsFadeBar)
		{
			mList.SignalTapStart  -= HandleTapStart;
			mList.SignalTapStart  += HandleTapStart;
			
			mList.SignalTapEnd    -= HandleTapEnd;
			mList.SignalTapEnd    += HandleTapEnd;
			
			mList.SignalGlideStart  -= HandleGlideStart;
			mList.SignalGlideStart  += HandleGlideStart;
			
			mList.SignalGlideStop  -= HandleGlideStop;
			mList.SignalGlideStop  += HandleGlideStop;
			
			Alpha = 0f;
		}
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		// Per-frame updates run only while on stage; setting the flag makes the first frame lay
		// out buttons and thumb even if the list has not moved.
		Futile.Instance.SignalUpdate -= HandleUpdate;
		Futile.Instance.SignalUpdate += HandleUpdate;
		
		mUpdateButtons = true;
	}
	
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		
		Futile.Instance.SignalUpdate -= HandleUpdate;
		
		//----------------------------------
		// Abort fade state
		//----------------------------------
		if(IsFadeBar)
		{
			// Stops any running fade and hides the bar at once; the FadeOut state lets the next
			// press or glide fade it back in from zero.
			Go.killAllTweensWithTarget(this);
			Alpha        = 0f;
			mFadeStatus  = FadeStates.FadeOut;
		}
	}
	
	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		
		// Without a list there is nothing to measure, and the children are not resized either.
		if(mList == null)
		{
			return;
		}
		
		if(IsHorizontal)
		{
			HandleHorizontalUpdate();
		}
		else
		{
			HandleVerticalUpdate();
		}
		
		ResizeChildren();
	}
	
	protected void HandleVerticalUpdate()
	{
		float thumbSizeRatio = 0f;
		
		//
		// Scroll Node might change, that affects the thumb size
		//
		if(mThumb != null && mList.ScrollNodeHeight > 0f)
		{
			// Visible fraction of the content: a list 100 high over content 400 high gives 0.25.
			// It stays 0 when the content height is 0 or there is no thumb, and 1 or more means
			// everything fits.
			thumbSizeRatio = mList.Height / mList.ScrollNodeHeight;
		}
		
		// True when the scroll position or content height moved by Mathf.Epsilon or more since the
		// last refresh.
		bool hasPosChanged = !(Mathf.Abs(mLastScrollPosition.y - mList.ScrollPosition.y) < Mathf.Epsilon &&
							   Mathf.Abs(mLastScrollNodeSize.y - mList.ScrollNodeHeight) < Mathf.Epsilon);
		
		//
		// Only show if it has scrolling
		//
		if(IsFadeBar && thumbSizeRatio < 1f)
		{
			// Fading is driven only when the content overflows; a bar whose content fits keeps
			// whatever alpha it has.
			HandleFadeUpdate(hasPosChanged);
		}
		
		//
		// Update Buttons and thumb
		//
		if(!mUpdateButtons && !hasPosChanged)
		{
			// Nothing moved and no refresh was forced, so the buttons and thumb keep their last
			// layout.
			return;
		}
		
		// Caches the values checked above; the whole position vector is stored, but only y is
		// compared in this pass.
		mLastScrollPosition   = mList.ScrollPosition;
		mLastScrollNodeSize.y = mList.ScrollNodeHeight;
		mUpdateButtons        = false;
		
		//
		// Buttons
		//
		if(mButtonUp != null)
		{
			// The up button is dimmed with mButtonDisabledColor at the top of the list and set
			// back to white otherwise; the down button does the same at the bottom.
			if(mList.IsAtTop())
			{
				mButtonUp.Color = mButtonDisabledColor;
			}
			else
			{
				mButtonUp.Color = Color.white;
			}
		}
		
		if(mButtonDown != null)
		{
			if(mList.IsAtBottom())
			{
				mButtonDown.Color = mButtonDisabledColor;
			}
			else
			{
				mButtonDown.Color = Color.white;
			}
		}

		//----------------------------------
		// Thumb
		//----------------------------------
		if(mThumb != null && mList.ScrollNodeHeight > 0f)
		{
			//
			// No Scrolling, just set size and bail
			//
			if(thumbSizeRatio >= 1f)
			{
				// The content fits, so the thumb fills the gutter and is centred on this node.
				mThumbSize.y = mGutterSize.y;
				mThumb.AddSimpleConstraintY(mThumbSize.y,
											null, FNode.Sides.Middle, FNode.Sides.Middle,
											0f, FNode.ScaleControls.ParentIfBigger);
			}
			else
			{
				//
				// Resize Thumb
				//
				mThumbSize.y = thumbSizeRatio * mGutterSize.y;
				
				//
				// Rubber Band Scrolling? Custom the size too
				//
				if(mList.OutOfBounds)
				{
					// Below MinScrollY the thumb shrinks by half the overshoot and is pinned to
					// the gutter top. A 40 high thumb pulled 20 past becomes 30; pulled 80 past it
					// reaches 0 and is raised to the minimum of 5.
					if(mList.ScrollPosition.y < mList.MinScrollY)
					{
						float diff = mList.MinScrollY - mList.ScrollPosition.y;
						
						mThumbSize.y -= diff * 0.5f;
						
						if(mThumbSize.y < mThumbMinSize.y)
						{
							mThumbSize.y = mThumbMinSize.y;
						}
						
						mThumb.AddSimpleConstraintY(mThumbSize.y,
													mGutter,
													FNode.Sides.Top, FNode.Sides.Top,
													0f, FNode.ScaleControls.ParentIfBigger);

					} //------- Top Out -----------------------------
					else if(mList.ScrollPosition.y > mList.MaxScrollY)
					{
						// Past MaxScrollY the same squeeze applies, but the thumb is pinned to the
						// gutter bottom.
						float diff = mList.ScrollPosition.y - mList.MaxScrollY;
						
						mThumbSize.y -= diff * 0.5f;
						
						if(mThumbSize.y < mThumbMinSize.y)
						{
							mThumbSize.y = mThumbMinSize.y;
						}
						
						mThumb.AddSimpleConstraintY(mThumbSize.y,
													mGutter,
													FNode.Sides.Bottom, FNode.Sides.Bottom,
													0f, FNode.ScaleControls.ParentIfBigger);
					}
				} //------- In Bounds Check -----------------
				else
				{
					// Maps the scroll position to an offset from the gutter top. With a view 100
					// high over content 400 high, minScrollPos is -150: position -150 gives offset
					// 0. Position 150 gives 300/400 = 0.75 of the gutter, and with the 0.25 thumb
					// that reaches the gutter bottom.
					float minScrollPos    = -(mList.ScrollNodeHeight - mList.Height) * 0.5f;
					float relScrollPos    = (mList.ScrollPosition.y - minScrollPos) / mList.ScrollNodeHeight;
					float scaledScrollPos = relScrollPos * mGutterSize.y;
					
					mThumb.AddSimpleConstraintY(mThumbSize.y,
												mGutter,
												FNode.Sides.Top, FNode.Sides.Top,
												-scaledScrollPos, FNode.ScaleControls.ParentIfBigger);
				}
			}
		}
	}
	
	/// <summary>
	/// Same steps as the vertical pass but along x, with the list's left and right ends in place of
	/// top and bottom.
	/// </summary>
	protected void HandleHorizontalUpdate()
	{
		float thumbSizeRatio = 0f;
		
		//
		// Scroll Node might change, that affects the thumb size
		//
		if(mThumb != null && mList.ScrollNodeWidth > 0f)
		{
			thumbSizeRatio = mList.Width / mList.ScrollNodeWidth;
		}
		
		bool hasPosChanged = !(Mathf.Abs(mLastScrollPosition.x - mList.ScrollPosition.x) < Mathf.Epsilon &&
							   Mathf.Abs(mLastScrollNodeSize.x - mList.ScrollNodeWidth) < Mathf.Epsilon);
		
		//
		// Only show if it has scrolling
		//
		if(IsFadeBar && thumbSizeRatio < 1f)
		{
			HandleFadeUpdate(hasPosChanged);
		}
		
		//
		// Update Buttons and thumb
		//
		if(!mUpdateButtons && !hasPosChanged)
		{
			return;
		}
		
		mLastScrollPosition   = mList.ScrollPosition;
		mLastScrollNodeSize.x = mList.ScrollNodeWidth;
		mUpdateButtons        = false;
		
		//
		// Buttons
		//
		if(mButtonUp != null)
		{
			// In this pass the up button serves as the left button and the down button as the
			// right one.
			if(mList.IsAtLeft())
			{
				mButtonUp.Color = mButtonDisabledColor;
			}
			else
			{
				mButtonUp.Color = Color.white;
			}
		}
		
		if(mButtonDown != null)
		{
			if(mList.IsAtRight())
			{
				mButtonDown.Color = mButtonDisabledColor;
			}
			else
			{
				mButtonDown.Color = Color.white;
			}
		}

		//----------------------------------
		// Thumb
		//----------------------------------
		if(mThumb != null && mList.ScrollNodeWidth > 0f)
		{
			//
			// No Scrolling, just set size and bail
			//
			if(thumbSizeRatio >= 1f)
			{
				mThumbSize.x = mGutterSize.x;
				mThumb.AddSimpleConstraintX(mThumbSize.x,
											null, FNode.Sides.Center, FNode.Sides.Center,
											0f, FNode.ScaleControls.ParentIfBigger);
			}
			else
			{
				//
				// Resize Thumb
				//
				mThumbSize.x = thumbSizeRatio * mGutterSize.x;
				
				//
				// Rubber Band Scrolling? Custom the size too
				//
				if(mList.OutOfBounds)
				{
					// Before MinScrollX the squeezed thumb is pinned to the gutter's right side;
					// past MaxScrollX it is pinned to the left side.
					if(mList.ScrollPosition.x < mList.MinScrollX)
					{
						float diff = mList.MinScrollX - mList.ScrollPosition.x;
						
						mThumbSize.x -= diff * 0.5f;
						
						if(mThumbSize.x < mThumbMinSize.x)
						{
							mThumbSize.x = mThumbMinSize.x;
						}
						
						mThumb.AddSimpleConstraintX(mThumbSize.x,
													mGutter,
													FNode.Sides.Right, FNode.Sides.Right,
													0f, FNode.ScaleControls.ParentIfBigger);

					} //------- Top Out -----------------------------
					else if(mList.ScrollPosition.x > mList.MaxScrollX)
					{
						float diff = mList.ScrollPosition.x - mList.MaxScrollX;
						
						mThumbSize.x -= diff * 0.5f;
						
						if(mThumbSize.x < mThumbMinSize.x)
						{
							mThumbSize.x = mThumbMinSize.x;
						}
						
						mThumb.AddSimpleConstraintX(mThumbSize.x,
													mGutter,
													FNode.Sides.Left, FNode.Sides.Left,
													0f, FNode.ScaleControls.ParentIfBigger);
					}
				} //------- In Bounds Check -----------------
				else
				{
					// Here minScrollPos is positive: with a view 100 wide over content 400 wide it
					// is 150. Position 150 gives offset 0 from the gutter's left, and position
					// -150 gives relScrollPos -0.75, an offset of +0.75 of the gutter width.
					float minScrollPos    = (mList.ScrollNodeWidth - mList.Width) * 0.5f;
					float relScrollPos    = (mList.ScrollPosition.x - minScrollPos) / mList.ScrollNodeWidth;
					float scaledScrollPos = relScrollPos * mGutterSize.x;
					
					mThumb.AddSimpleConstraintX(mThumbSize.x,
											    mGutter,
											    FNode.Sides.Left, FNode.Sides.Left,
											    -scaledScrollPos, FNode.ScaleControls.ParentIfBigger);
				}
			}
		}
	}
	
	//----------------------------------
	protected void HandleFadeUpdate(bool hasPosChanged)
	{
		// Pressed and Gliding mirror the list's tap and glide signals, received through the
		// handlers below.
		bool pressed = FlagsHelper.IsSet(mScrollStatus, ScrollStates.Pressed);
		bool gliding = FlagsHelper.IsSet(mScrollStatus, ScrollStates.Gliding);
		
		if(pressed || gliding)
		{
			//----------------------------------
			// Glide can only start itself, no need to watch for position change
			//----------------------------------
			if(gliding)
			{
				// A glide fades the bar in over 0.25 s unless it is already fading in; tweens on
				// this node are cleared first so an earlier fade does not compete with the new
				// one.
				if(mFadeStatus == FadeStates.None || mFadeStatus == FadeStates.FadeOut)
				{
					Go.killAllTweensWithTarget(this);
					AddAction(new FNodeActionTweenPropertyToFloat(0.25f, "Alpha", 1f, GoEaseType.Linear));
					mFadeStatus = FadeStates.FadeIn;
				}
			}
			//----------------------------------
			// Tapping, watch for position change
			//----------------------------------
			else if(hasPosChanged)
			{
				// A press alone shows the bar only once the list actually moves, so a tap without
				// dragging leaves it hidden.
				if(mFadeStatus == FadeStates.None || mFadeStatus == FadeStates.FadeOut)
				{
					Go.killAllTweensWithTarget(this);
					AddAction(new FNodeActionTweenPropertyToFloat(0.25f, "Alpha", 1f, GoEaseType.Linear));
					mFadeStatus = FadeStates.FadeIn;
				}
			}
		}
		//----------------------------------
		// Fade out if we're not already 8)
		// We don't want to fade out if just the rubber band is restoring
		//----------------------------------
		else if(mFadeStatus == FadeStates.None || mFadeStatus == FadeStates.FadeIn)
		{
			// With no press or glide the bar fades out only after the position settles, so it
			// stays visible while the list springs back from a rubber band pull.
			if(!hasPosChanged)
			{
				Go.killAllTweensWithTarget(this);
				AddAction(new FNodeActionTweenPropertyToFloat(0.25f, "Alpha", 0f, GoEaseType.Linear));
				mFadeStatus = FadeStates.FadeOut;
			}
		}
	}
	
	//----------------------------------
	protected void HandleButtonUp(FUIButton button, FTouch touch)
	{
		if(mList == null)
		{
			return;
		}
		
		// In horizontal mode this button scrolls left. At the list's end nothing happens and no
		// sound plays.
		if(IsHorizontal)
		{
			if(!mList.IsAtLeft())
			{
				FApp.SoundManager.PlaySoundSet("UIButton");
				mList.ScrollLeft(mButtonScrollAmount, true);
				// Makes the next update pass recolour the buttons and move the thumb.
				mUpdateButtons = true;
			}
		}
		else
		{
			if(!mList.IsAtTop())
			{
				FApp.SoundManager.PlaySoundSet("UIButton");
				mList.ScrollUp(mButtonScrollAmount, true);
				mUpdateButtons = true;
			}
		}
	}
	
	protected void HandleButtonDown(FUIButton button, FTouch touch)
	{
		if(mList == null)
		{
			return;
		}
		
		// Mirror of HandleButtonUp: scrolls right in horizontal mode and down otherwise.
		if(IsHorizontal)
		{
			if(!mList.IsAtRight())
			{
				FApp.SoundManager.PlaySoundSet("UIButton");
				mList.ScrollRight(mButtonScrollAmount, true);
				mUpdateButtons = true;
			}
		}
		else
		{
			if(!mList.IsAtBottom())
			{
				FApp.SoundManager.PlaySoundSet("UIButton");
				mList.ScrollDown(mButtonScrollAmount, true);
				mUpdateButtons = true;
			}
		}
	}
	
	//----------------------------------
	protected void HandleThumb(FUIButton button, FTouch touch)
	{
		if(mList == null)
		{
			return;
		}
	}
	
	//----------------------------------
	protected void HandleTapStart()
	{
		// Bits are set and cleared separately, so a glide ending does not clear a press still in
		// progress.
		FlagsHelper.Set(ref mScrollStatus, ScrollStates.Pressed);
	}
	
	protected void HandleTapEnd()
	{
		FlagsHelper.Unset(ref mScrollStatus, ScrollStates.Pressed);
	}
	
	//----------------------------------
	protected void HandleGlideStart()
	{
		FlagsHelper.Set(ref mScrollStatus, ScrollStates.Gliding);
	}
	
	protected void HandleGlideStop()
	{
		FlagsHelper.Unset(ref mScrollStatus, ScrollStates.Gliding);
	}
	
	//----------------------------------
	public void ForceHideScrollBar()
	{
		// Hides the bar immediately and cancels any fade; the FadeOut state lets a later press or
		// glide fade it back in.
		Go.killAllTweensWithTarget(this);
		mFadeStatus = FadeStates.FadeOut;
		Alpha            = 0f;
	}

} // End of file
