/*
 * Claims a touch only when it starts inside both this rectangle and the optional parent container,
 * then remembers that finger. Later Moved, Ended and Canceled calls from that finger report its
 * phases. While that finger is held, any other finger's event goes to SignalAdditionalTouch
 * instead. mTouching and mTouchFingerId are the shared state that tells the held finger from the
 * others. An end becomes SignalRelease or SignalCancel depending on the enabled state, the bounds
 * and the release distance.
 */
using System;
using UnityEngine;

// A touchable rectangle centered on the node: it takes the touches that begin inside it and signals their phases
public class FUICollider : FNode, FSingleTouchableInterface
{
	protected float mWidth;
	protected float mHeight;
	protected bool mEnabled = true;
	protected bool mAcceptsAdditionalTouches;
	protected FUICollider mParentContainerCollider;
	protected bool mTouching;
	/// <summary>
	/// Starts at -1 and keeps the old finger after a release; it is only compared while mTouching
	/// is true, so a stale value is harmless.
	/// </summary>
	protected int mTouchFingerId = -1;
	protected Vector2 mPressPosition;
	protected float mReleaseActivationDistance = -1.0f;

	public event Action<FUICollider, FTouch> SignalPress;
	public event Action<FUICollider, FTouch> SignalMove;
	public event Action<FUICollider, FTouch> SignalRelease;
	public event Action<FUICollider, FTouch> SignalCancel;
	public event Action<FUICollider, FTouch> SignalAdditionalTouch;

	public FUICollider(string name) : this(name, false)
	{
	}

	// acceptsAdditionalTouches: touches of other fingers during a touch go to SignalAdditionalTouch
	public FUICollider(string name, bool acceptsAdditionalTouches) : base(name)
	{
		mAcceptsAdditionalTouches = acceptsAdditionalTouches;
	}

	public override float Width
	{
		get { return mWidth; }
		set { mWidth = value; }
	}

	public override float Height
	{
		get { return mHeight; }
		set { mHeight = value; }
	}

	public bool Enabled
	{
		get { return mEnabled; }
		set
		{
			mEnabled = value;
			// With mTouching cleared, other fingers stop counting as additional. A later Ended
			// from the held finger reports SignalCancel, because activation needs mEnabled.
			if (!mEnabled)
			{
				mTouching = false;
			}
		}
	}

	// a release farther than this from the press cancels instead (negative: any distance)
	public float ReleaseActivationDistance
	{
		get { return mReleaseActivationDistance; }
		set { mReleaseActivationDistance = value; }
	}

	public FNode SingleTouchableNode
	{
		get { return this; }
	}

	public void SetSize(float width, float height)
	{
		mWidth = width;
		mHeight = height;
	}

	// touches outside the parent (e.g. the part of a scroll list's item scrolled out of view) do not reach this collider
	public void SetParentContainerCollider(FUICollider parentCollider)
	{
		mParentContainerCollider = parentCollider;
	}

	// point in touch coordinates (FTouch.Position)
	public bool ContainsPoint(Vector2 point)
	{
		Vector2 local = GlobalToLocal(point);
		// Half extents in local space make the node's position the center, and edges count as
		// inside: with width 100, local x from -50 to 50 hits.
		return Mathf.Abs(local.x) <= mWidth * 0.5f && Mathf.Abs(local.y) <= mHeight * 0.5f;
	}

	public override void HandleResize()
	{
		// Only a constrained collider takes its size from its computed extents; otherwise the size
		// set by SetSize or Width/Height stays. Position follows the extents center even when
		// CalculateExtents returns false.
		if (HasConstraints())
		{
			if (CalculateExtents())
			{
				mWidth = mExtents.width;
				mHeight = mExtents.height;
			}
			Position = mExtents.center;
		}
		ResizeChildren();
	}

	protected bool IsAdditionalTouch(FTouch touch)
	{
		return mTouching && touch.FingerId != mTouchFingerId;
	}

	protected void SignalAdditional(FTouch touch)
	{
		if (mAcceptsAdditionalTouches && SignalAdditionalTouch != null)
		{
			SignalAdditionalTouch(this, touch);
		}
	}

	public bool HandleSingleTouchBegan(FTouch touch)
	{
		if (IsAdditionalTouch(touch))
		{
			SignalAdditional(touch);
			// The held touch's state is untouched; returning mAcceptsAdditionalTouches claims the
			// extra finger only when this collider wants such touches.
			return mAcceptsAdditionalTouches;
		}
		if (!mEnabled || !mOnStage || !ContainsPoint(touch.Position))
		{
			return false;
		}
		// This stops presses on the part of the collider that lies outside its container.
		if (mParentContainerCollider != null && !mParentContainerCollider.ContainsPoint(touch.Position))
		{
			return false;
		}

		mTouching = true;
		mTouchFingerId = touch.FingerId;
		// Kept for the ReleaseActivationDistance test in HandleSingleTouchEnded.
		mPressPosition = touch.Position;
		if (SignalPress != null)
		{
			SignalPress(this, touch);
		}
		return true;
	}

	public void HandleSingleTouchMoved(FTouch touch)
	{
		if (IsAdditionalTouch(touch))
		{
			SignalAdditional(touch);
			return;
		}
		if (SignalMove != null)
		{
			SignalMove(this, touch);
		}
	}

	public void HandleSingleTouchEnded(FTouch touch)
	{
		if (IsAdditionalTouch(touch))
		{
			SignalAdditional(touch);
			return;
		}
		// Cleared before the signals, so handlers see the collider as no longer touched.
		mTouching = false;

		bool activate = mEnabled && ContainsPoint(touch.Position);
		if (activate && mReleaseActivationDistance >= 0.0f)
		{
			// With a distance of 20 and a press at (0,0), a release at (12,16) is 20 away and
			// releases, while (15,16) is about 21.9 away and cancels.
			activate = Vector2.Distance(mPressPosition, touch.Position) <= mReleaseActivationDistance;
		}
		if (activate)
		{
			if (SignalRelease != null)
			{
				SignalRelease(this, touch);
			}
		}
		else if (SignalCancel != null)
		{
			SignalCancel(this, touch);
		}
	}

	public void HandleSingleTouchCanceled(FTouch touch)
	{
		if (IsAdditionalTouch(touch))
		{
			SignalAdditional(touch);
			return;
		}
		mTouching = false;
		if (SignalCancel != null)
		{
			SignalCancel(this, touch);
		}
	}
}
