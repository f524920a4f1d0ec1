/*
 * Builds a touchable UI node from an optional background, a main visual, two foreground sprites, a
 * label with an optional backing block, and a collider. The collider's press, release and cancel
 * signals go to virtual handlers that tween scale and color and then raise the public events, or
 * raise HandleDisabled on a press while disabled. HandleResize recomputes extents, centers the
 * node, resizes background, visual and collider from the stored relative sizes, replays the stored
 * text justification, and then resizes every child. Text setters only act once the three-argument
 * SetText has created the label. StartParabolicMotion precomputes a ballistic path, and
 * UpdateParabolicMotion advances it once per frame.
 */
using UnityEngine;

public class FUIVisualText : FNode
{
	/// <summary>
	/// Factors applied to the measured label size when JustifyText auto-sizes the backing; a label
	/// 200 by 40 gives a backing of 170 by 24 before the border is added.
	/// </summary>
	public const float cTextBackgroundWidthScale = 0.85f;
	public const float cTextBackgroundHeightScale = 0.6f;

	/// <summary>
	/// Copied into the collider's ReleaseActivationDistance when AddCollider creates it.
	/// </summary>
	public const float cDefaultReleaseActivationDistance = 40.0f;

	protected FNode mVisual;
	protected FUICollider mCollider;
	protected FSlicedSprite mBackground;
	protected FSprite mForegroundSprite;
	protected FSlicedSprite mForegroundSprite2;

	protected FLabel mText;
	protected FSlicedSprite mTextBackground;

	/// <summary>
	/// Remembered from the last SetTextBackground so JustifyText can rebuild the backing's
	/// constraints with a new size but the same anchoring.
	/// </summary>
	protected FNode.Sides mTextBackgroundXSide;
	protected FNode.Sides mTextBackgroundYSide;

	protected float mTextBackgroundXOffset;
	protected float mTextBackgroundYOffset;
	protected float mTextBackgroundBorder;

	/// <summary>
	/// Flight state written by StartParabolicMotion and read each frame by UpdateParabolicMotion;
	/// mTime counts elapsed seconds and mMoving marks an active flight.
	/// </summary>
	protected Vector2 mInitialPosition;
	protected Vector2 mInitialVelocity;
	protected Vector2 mFinalPosition;
	protected float mMaxHeight;
	protected float mFlightTime;

	protected float mTime;
	protected float mGravity;
	protected bool mMoving;

	/// <summary>
	/// Negative components mean unset, and HandleResize then sizes the visual to the full extents;
	/// the fractions are used only when both are positive.
	/// </summary>
	protected Vector2 mRelativeVisualSize = new Vector2( -1.0f, -1.0f );
	/// <summary>
	/// Multiplies the visual size to give the background size in SetVisualSize; 1,1 makes the
	/// background match the visual.
	/// </summary>
	protected Vector2 mRelativeBackgroundSize = new Vector2( 1.0f, 1.0f );

	/// <summary>
	/// Text anchoring and size stored by JustifyText and replayed on every HandleResize.
	/// </summary>
	protected FNode.Sides mTextXContainerSide = Sides.Center;
	protected FNode.Sides mTextYContainerSide = Sides.Middle;

	protected FNode.Sides mTextXSide = Sides.Center;
	protected FNode.Sides mTextYSide = Sides.Middle;

	protected Vector2 mTextSize = new Vector2( 1.0f, 1.0f );
	protected Vector2 mTextOffset = Vector2.zero;

	/** Events */	
	public event System.Action<FUIVisualText, FTouch> HandleTap;
	/// <summary>
	/// Each event receives this node and the touch; HandleDisabled fires on a press while Enabled
	/// is false.
	/// </summary>
	public event System.Action<FUIVisualText, FTouch> HandleDisabled;
	public event System.Action<FUIVisualText, FTouch> HandleRelease;
	public event System.Action<FUIVisualText, FTouch> HandleCancel;
	
	/** Data */
	public bool Enabled { get; set; }
	public Color ColorNormal{ get; set; }
	public Color ColorPressed{ get; set; }
	public Color ColorDisabled{ get; set; }
	public float ScaleNormal{ get; set; }
	public float ScalePressed{ get; set; }
	public float TweenTime{ get; set; }

	public int Data { get; set; }

	public bool FlyoffToResourcePanel { get; set; }

	public bool AutoSizeTextBackground { get; set; }

	/// <summary>
	/// Pressing shrinks the node to 95 percent and darkens it to 0.8 grey over 0.05 seconds;
	/// disabling tints it 0.4 grey.
	/// </summary>
	public FUIVisualText(string name = "") : base(name)
	{
		Enabled = true;
		ColorNormal = Color.white;
		ColorPressed = new Color( 0.8f, 0.8f, 0.8f );
		ColorDisabled = new Color( 0.4f, 0.4f, 0.4f );
		ScaleNormal = 1.0f;
		ScalePressed = 0.95f;
		TweenTime = 0.05f;
		Data = 0;
		FlyoffToResourcePanel = false;
		AutoSizeTextBackground = true;
	}

	/// <summary>
	/// Returns at once if a collider already exists. The collider is only sized later by
	/// AddConstraints or SetVisualSize, so call this before those for the collider to receive
	/// constraints.
	/// </summary>
	public void AddCollider()
	{
		if( mCollider != null )
			return;
		mCollider = new FUICollider(Name, false);

		// Removing each handler before adding it keeps exactly one subscription per signal.
		mCollider.SignalPress -= HandleTouchBegin;
		mCollider.SignalPress += HandleTouchBegin;
		mCollider.SignalRelease -= HandleTouchRelease;
		mCollider.SignalRelease += HandleTouchRelease;
		mCollider.SignalCancel -= HandleTouchCancel;
		mCollider.SignalCancel += HandleTouchCancel;

		mCollider.ReleaseActivationDistance = cDefaultReleaseActivationDistance;
		AddChild( mCollider );
	}

	/// <summary>
	/// Centers this node in its container with the given offset; the collider gets the same size
	/// with no offset, but only if AddCollider was called first.
	/// </summary>
	public void AddConstraints( float xSize, float ySize, float xOffset = 0, float yOffset = 0 )
	{
		AddSimpleConstraintX( xSize, null, Sides.Center, Sides.Center, xOffset, ScaleControls.Fit );
		AddSimpleConstraintY( ySize, null, Sides.Middle, Sides.Middle, yOffset, ScaleControls.Fit );

		if( mCollider != null )
		{
			mCollider.AddSimpleConstraintX( xSize, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Fit );
			mCollider.AddSimpleConstraintY( ySize, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Fit );
		}
	}

	/// <summary>
	/// Created on the first call; later calls swap the sprite on the same node, so its constraints
	/// and draw order stay as they were.
	/// </summary>
	public void SetBackground(string sprite)
	{
		if( mBackground == null )
		{
			mBackground = new FSlicedSprite(sprite);
			AddChild(mBackground);
		}
		else
		{
			mBackground.SetSprite(sprite);
		}
	}

	public void FlipBackground(bool x, bool y)
	{
		if(mBackground != null)
		{
			mBackground.FlipSprite(x, y);
		}
	}

	public void SetBackgroundSizeRelative( Vector2 r )
	{
		mRelativeBackgroundSize = r;
	}

	public void SetBackgroundColor( Color c )
	{
		if(mBackground != null)
		{
			mBackground.Color = c;
		}
	}

	/// <summary>
	/// Does nothing when the resource manager has no type for the ID; mini chooses MiniIcon over
	/// Icon.
	/// </summary>
	public void SetSpriteResource( int resourceID, bool mini = false )
	{
		FResourceType rt = FApp.ResourceManager.GetType(resourceID);
		if(rt != null)
		{
			if(!mini)
				SetVisualAsSprite( rt.Icon );
			else
				SetVisualAsSprite( rt.MiniIcon );
		}
	}

	/// <summary>
	/// An existing FSprite visual just has its sprite swapped. Otherwise the old visual is released
	/// and a new FSprite is added. When a previous visual existed, the new one is sent to the
	/// bottom and the background below it, keeping the background behind the visual. A new sprite
	/// has no size constraints until SetVisualSize or HandleResize runs.
	/// </summary>
	public void SetVisualAsSprite(string spriteName)
	{
		bool visibleAfter = false;
		if(mVisual != null)
		{
			visibleAfter = true;
			FSprite mvSprite = mVisual as FSprite;
			//See if we already have a sprite...
			if(mvSprite != null)
			{
				mvSprite.SetSprite( spriteName );
				return;
			}
		}
		
		//Didn't have a sprite so release the old and make a new one.
		FVisualDefinition.ReleaseNode( mVisual );
		mVisual = null;
		if(FUtil.Valid(Name) )
			mVisual = new FSprite( Name + "Sprite", spriteName );
		else
			mVisual = new FSprite( spriteName );
		AddChild( mVisual );

		if(visibleAfter)
		{
			mVisual.MoveToBottom();
			if( mBackground != null )
				mBackground.MoveToBottom();
		}

	}

	/// <summary>
	/// Releases the current visual and adopts the given node as a child; no reordering is applied,
	/// so it is not sent below other children.
	/// </summary>
	public void SetVisual( FNode visual )
	{
		bool visibleAfter = false;
		FVisualDefinition.ReleaseNode( mVisual );
		mVisual = null;
		mVisual = visual;
		AddChild( mVisual );

		if(visibleAfter)
		{
			mVisual.MoveToBottom();
			if( mBackground != null )
				mBackground.MoveToBottom();
		}
	}

	/// <summary>
	/// A null definition leaves everything unchanged. If allocation returns null, the old visual
	/// has already been released and mVisual stays null. The new node is renamed with a Visual
	/// suffix when this node has a name.
	/// </summary>
	public void SetVisual(FVisualDefinition visualDef, float animSpeed = 0)
	{
		if(visualDef == null)
			return;
		
		bool visibleAfter = false;
		if(mVisual != null)
		{
			FVisualDefinition.ReleaseNode(mVisual);
			mVisual = null;
			visibleAfter = true;
		}
		
		mVisual = visualDef.AllocateNode();
		if(mVisual == null)
			return;

		if(FUtil.Valid(Name) )
		{
			mVisual.Name = Name + "Visual";
		}
		
		AddChild(mVisual);
		mVisual.SetAnimSpeed( animSpeed, true );
		
		if(visibleAfter)
		{
			mVisual.MoveToBottom();
			if( mBackground != null )
				mBackground.MoveToBottom();
		}
	}

	/// <summary>
	/// Applies the fractions immediately to the current extents; extents 200 by 100 with r of
	/// 0.5,0.8 give a visual of 100 by 80. HandleResize reapplies them after later layout changes.
	/// </summary>
	public void SetVisualSizeRelative( Vector2 r )
	{
		mRelativeVisualSize = r;
		SetVisualSize( mExtents.width * mRelativeVisualSize.x, mExtents.height * mRelativeVisualSize.y );
	}

	/// <summary>
	/// The background is centered and scaled by mRelativeBackgroundSize, so width 100 with a factor
	/// of 1.2 gives 120. The visual is pinned left edge to left edge rather than centered. The
	/// collider is centered at the given size, and each part is resized immediately.
	/// </summary>
	public void SetVisualSize(float width, float height)
	{
		if( mBackground != null )
		{
			mBackground.AddSimpleConstraintX(width * mRelativeBackgroundSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Fit );
			mBackground.AddSimpleConstraintY(height * mRelativeBackgroundSize.y, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Fit );

			mBackground.HandleResize();
		}

		if( mVisual != null )
		{
			mVisual.AddSimpleConstraintX(width, null, Sides.Left, Sides.Left, 0.0f, ScaleControls.Fit );
			mVisual.AddSimpleConstraintY(height, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Fit );

			mVisual.HandleResize();
		}

		if( mCollider != null )
		{
			mCollider.AddSimpleConstraintX(width, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.Fit );
			mCollider.AddSimpleConstraintY(height, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.Fit );
			
			mCollider.HandleResize();
		}
	}

	public void SetForegroundSprite(string spriteName)
	{
		if( mForegroundSprite == null )
		{
			if(FUtil.Valid(Name) )
				mForegroundSprite = new FSprite( Name + "Foreground", spriteName );
			else
				mForegroundSprite = new FSprite( spriteName );
			AddChild( mForegroundSprite );
		}
		else
		{
			mForegroundSprite.SetSprite( spriteName );
		}
	}

	/// <summary>
	/// Acts only after SetForegroundSprite has created the sprite; the caller picks the anchor pair
	/// on each axis.
	/// </summary>
	public void SetForegroundSpriteSize(float width, float height, FNode.Sides parentXAnchor, FNode.Sides xAnchor, FNode.Sides parentYAnchor, FNode.Sides yAnchor, Vector2 offset = default(Vector2) )
	{
		if( mForegroundSprite != null )
		{
			mForegroundSprite.AddSimpleConstraintX(width, null, parentXAnchor, xAnchor, offset.x, ScaleControls.Fit );
			mForegroundSprite.AddSimpleConstraintY(height, null, parentYAnchor, yAnchor, offset.y, ScaleControls.Fit );
			
			mForegroundSprite.HandleResize();
		}
	}

	public void SetForegroundSpriteColor( Color c )
	{
		if(mForegroundSprite != null)
		{
			mForegroundSprite.Color = c;
		}
	}

	/// <summary>
	/// Shows or hides by attaching or detaching the child; the sprite and its settings are kept for
	/// re-enabling.
	/// </summary>
	public void EnableForegroundSprite( bool v )
	{
		if(mForegroundSprite == null)
			return;

		if(v)
			AddChild( mForegroundSprite );
		else
			RemoveChild( mForegroundSprite );
	}

	public void SetForegroundSprite2(string spriteName)
	{
		if( mForegroundSprite2 == null )
		{
			if(FUtil.Valid(Name) )
				mForegroundSprite2 = new FSlicedSprite( Name + "Foreground2", spriteName );
			else
				mForegroundSprite2 = new FSlicedSprite( spriteName );
			AddChild( mForegroundSprite2 );
		}
		else
		{
			mForegroundSprite2.SetSprite( spriteName );
		}
	}

	public void SetForegroundSprite2Size(Vector2 size, FNode.Sides parentXAnchor, FNode.Sides xAnchor, FNode.Sides parentYAnchor, FNode.Sides yAnchor, Vector2 offset = default(Vector2) )
	{
		if( mForegroundSprite2 != null )
		{
			mForegroundSprite2.AddSimpleConstraintX(size.x, null, parentXAnchor, xAnchor, offset.x, ScaleControls.Fit );
			mForegroundSprite2.AddSimpleConstraintY(size.y, null, parentYAnchor, yAnchor, offset.y, ScaleControls.Fit );
			
			mForegroundSprite2.HandleResize();
		}
	}

	public void EnableForegroundSprite2( bool v )
	{
		if(mForegroundSprite2 == null)
			return;
		
		if(v)
			AddChild( mForegroundSprite2 );
		else
			RemoveChild( mForegroundSprite2 );
	}

	/// <summary>
	/// Forwards to the label only if it exists, with a minimum point size of 8 by default.
	/// </summary>
	public void SetShrinkToFit( bool which, float minPointSize = 8.0f )
	{
		if(mText != null)
		{
			mText.ShrinkToFitContainer(which, minPointSize);
		}
	}

	/// <summary>
	/// Creates a white sliced block once, then re-constrains and tints it on every call. The border
	/// is added to both sizes, so 100 by 20 with border 10 becomes 110 by 30. Using the same side
	/// for container and self pins matching edges. The parameters are stored for JustifyText.
	/// </summary>
	public void SetTextBackground(float width, float height, float border, FNode.Sides jx, FNode.Sides jy, float xOffset, float yOffset, Color color)
	{
		if(mTextBackground == null)
		{
			if(FUtil.Valid(Name) )
				mTextBackground = new FSlicedSprite( Name + "TextBackground", "WhiteBlock.png" );
			else
				mTextBackground = new FSlicedSprite("WhiteBlock.png");
			AddChild( mTextBackground );
		}
		
		mTextBackground.AddSimpleConstraintX(width + border, null, jx, jx, xOffset, ScaleControls.Fit );
		mTextBackground.AddSimpleConstraintY(height + border, null, jy, jy, yOffset, ScaleControls.Fit );
		
		mTextBackground.Color = color;
		
		mTextBackgroundXSide = jx;
		mTextBackgroundYSide = jy;
		mTextBackgroundXOffset = xOffset;
		mTextBackgroundYOffset = yOffset;
		mTextBackgroundBorder = border;
	}

	/// <summary>
	/// Re-adds the backing before the label so the text draws over it, then lifts the second
	/// foreground sprite above both. Disabling detaches but keeps them.
	/// </summary>
	public void EnableText(bool v)
	{
		if(v)
		{
			if( mTextBackground != null )
				AddChild( mTextBackground );
			
			if( mText != null )
				AddChild( mText );
			
			if( mForegroundSprite2 != null )
				mForegroundSprite2.MoveToTop();
		}
		else
		{
			if( mTextBackground != null )
				RemoveChild( mTextBackground );
			
			if( mText != null )
				RemoveChild( mText );
		}
	}

	/// <summary>
	/// Needs the label created by the three-argument SetText first.
	/// </summary>
	public string GetText()
	{
		return mText.Text;
	}

	/// <summary>
	/// Only updates an existing label; it never creates one.
	/// </summary>
	public void SetText(string text)
	{
		if(mText != null)
		{
			mText.Text = text;
		}
	}

	/// <summary>
	/// Same as SetShrinkToFit except the default size of -1 is passed through to the label.
	/// </summary>
	public void SetTextShrinkToFit( bool on, float pointSize = -1.0f )
	{
		if(mText != null)
		{
			mText.ShrinkToFitContainer(on, pointSize);
		}
	}

	/// <summary>
	/// Drops and rebuilds the label when the font name or point size differs; otherwise it reuses
	/// it. An invalid font name falls back to FHUD.DefaultFontStyle.
	/// </summary>
	public void SetText(string text, string fontName, float pointSize)
	{
		if(mText != null)
		{
			if( mText.FontStyleName != fontName || mText.PointSize != pointSize )
			{
				RemoveChild( mText );
				mText = null;
			}
		}
		
		if( mText == null )
		{
			// An unnamed node gives the label an empty name.
			string nodeName = string.Empty;
			if(FUtil.Valid(Name) )
				nodeName = Name + "Text";
			
			if(!FUtil.Valid(fontName))
				mText = new FLabel(nodeName, FHUD.DefaultFontStyle, text, pointSize);
			else
				mText = new FLabel(nodeName, fontName, text, pointSize);

			AddChild( mText );
		}
		
		mText.Text = text;
	}

	public void SetTextColor(Color textColor)
	{
		if(mText != null)
		{
			mText.Color = textColor;
		}
	}

	public void SetTextPointSize(float p)
	{
		if(mText != null)
		{
			mText.PointSize = p;
		}
	}

	public void SetTextClipAndWrap(bool value)
	{
		if(mText != null)
		{
			mText.ClipAndWrap( value );
		}
	}

	/// <summary>
	/// Stores the layout so HandleResize can replay it, and constrains the label against
	/// mTextBackground. The backing is then rebuilt: in auto mode from the measured text size times
	/// 0.85 and 0.6, otherwise from its current size, keeping the stored anchors, border and color.
	/// </summary>
	public void JustifyText(float xSize, float ySize, FNode.Sides containerXAnchor, FNode.Sides xAnchor, float xOffset, FNode.Sides containerYAnchor, FNode.Sides yAnchor, float yOffset)
	{
		if(mText == null)
			return;

		mTextXContainerSide = containerXAnchor;
		mTextYContainerSide = containerYAnchor;
		
		mTextXSide = xAnchor;
		mTextYSide = yAnchor;

		mTextSize = new Vector2( xSize, ySize );
		mTextOffset = new Vector2( xOffset, yOffset );
		
		mText.AddSimpleConstraintX(xSize, mTextBackground, containerXAnchor, xAnchor, xOffset, ScaleControls.Fit );
		mText.AddSimpleConstraintY(ySize, mTextBackground, containerYAnchor, yAnchor, yOffset, ScaleControls.Fit );
		mText.Justify( xAnchor, yAnchor );
		mText.HandleResize();
		
		if( mTextBackground != null )
		{
			if( AutoSizeTextBackground )
			{
				SetTextBackground(mText.TextWidth * cTextBackgroundWidthScale, mText.TextHeight * cTextBackgroundHeightScale, mTextBackgroundBorder, mTextBackgroundXSide, mTextBackgroundYSide,
			                  mTextBackgroundXOffset, mTextBackgroundYOffset, mTextBackground.Color);
			}
			else
			{
				SetTextBackground(mTextBackground.Width, mTextBackground.Height, mTextBackgroundBorder, mTextBackgroundXSide, mTextBackgroundYSide,
				                  mTextBackgroundXOffset, mTextBackgroundYOffset, mTextBackground.Color);
			}
			
			// The backing was re-added by constraint changes, so the second foreground sprite is
			// lifted again to stay on top.
			if( mForegroundSprite2 != null )
				mForegroundSprite2.MoveToTop();
		}
	}

	/// <summary>
	/// Layout runs only when constraints exist and extents compute. Visual, background and collider
	/// sizes follow from the new extents, and text is rejustified after them. Every child is
	/// resized afterwards even when the layout step is skipped.
	/// </summary>
	public override void HandleResize()
	{
		if( HasConstraints() && CalculateExtents() )
		{
			Position = mExtents.center;

			if(mRelativeVisualSize.x > 0 && mRelativeVisualSize.y > 0)
			{
				SetVisualSize( mExtents.width * mRelativeVisualSize.x, mExtents.height * mRelativeVisualSize.y );

			}
			else
				SetVisualSize( mExtents.width, mExtents.height );

			if( mText != null )
			{
				JustifyText( mTextSize.x, mTextSize.y, mTextXContainerSide, mTextXSide, mTextOffset.x, mTextYContainerSide, mTextYSide, mTextOffset.y );
			}
		}

		for( int i = 0; i < mChildNodes.Count; i++ )
		{
			mChildNodes[i].HandleResize();
		}
	}


	/// <summary>
	/// The peak is raised to at least both endpoint heights. Horizontal speed is constant at dx
	/// over the flight time. The vertical launch speed and gravity are chosen so y peaks at
	/// mMaxHeight and reaches the end height exactly at the flight time.
	/// </summary>
	public void StartParabolicMotion(Vector2 startPosition, Vector2 endPosition, float maxHeight, float flightTime)
	{
		// Currently either you need to have the end point directly vertical form the start, or have either point directly
		// under the highest point.
		mInitialPosition = startPosition;
		mFinalPosition = endPosition;
		mMaxHeight = maxHeight;
		mFlightTime = flightTime;
		
		if(mMaxHeight < mFinalPosition.y)
			mMaxHeight = mFinalPosition.y;
		if(mMaxHeight < mInitialPosition.y)
			mMaxHeight = mInitialPosition.y;
		
		if(mFlightTime > 0.001f)
		{
			float xVel = (mFinalPosition.x - mInitialPosition.x) / mFlightTime;
			// Example: start 0,0, end 100,0, height 50, time 2 gives a root of 100 and yVel =
			// -2(-100-100)/4 = 100, with xVel 50.
			float yVel = -2.0f * (-Mathf.Sqrt(-mFlightTime * mFlightTime * (mMaxHeight - mFinalPosition.y) * (mInitialPosition.y - mMaxHeight)) + mInitialPosition.y * mFlightTime - mFlightTime * mMaxHeight) / (mFlightTime * mFlightTime);
			mInitialVelocity = new Vector2(xVel, yVel);
			
			// Work out the gravity to apply.
			float yDistance = mMaxHeight - mInitialPosition.y;
			if(yDistance > 0.001f)
			{
				// Uses v squared equals 2gh; continuing the example, 0.5 times 10000 over 50 gives
				// 100, so y is 50 at t=1 and 0 at t=2.
				mGravity = 0.5f * (yVel*yVel) / yDistance;
			}
			else
			{
				// With no rise, the start is the apex and yVel is 0, so the drop y0 - 0.5gT² must
				// land on the end height.
				mGravity = 2.0f * (mInitialPosition.y - mFinalPosition.y) / (mFlightTime * mFlightTime);
			}
		}
		else
		{
			// With a near-zero flight time, the node is placed at the origin, and the first update
			// snaps it to the end because mTime already exceeds mFlightTime.
			mInitialPosition = Vector2.zero;
			Position = mFinalPosition;
		}
		
		Position = mInitialPosition;
		mTime = 0.0f;
		mMoving = true;
	}

	/// <summary>
	/// Call once per frame. Returns true when idle or finished, snapping exactly to the end point
	/// on the final step, and false while still in flight.
	/// </summary>
	public bool UpdateParabolicMotion()
	{	
		if(mMoving == false)
		{
			return true;
		}
		
		float dt = Time.deltaTime;
		mTime += dt;
		
		if(mTime >= mFlightTime)
		{
			Position = mFinalPosition;
			mMoving = false;
			return true;
		}
		
		// Use the suvat equations to work out the current position,
		// x = x0 + (vt)
		// y = y0 + (v0y * t) - (0.5 * g * t2)
		float newX = mInitialPosition.x + mTime * mInitialVelocity.x;
		float newY = mInitialPosition.y + mTime * mInitialVelocity.y - 0.5f * mGravity * mTime * mTime;
		Vector2 newPosition = new Vector2(newX, newY);
		Position = newPosition;
		return false;
	}

	/// <summary>
	/// Each Check method raises its event only when it has subscribers.
	/// </summary>
	public void CheckHandleTap(FTouch touch)
	{
		if(HandleTap != null)
		{
			HandleTap(this, touch);
		}
	}
	
	public void CheckHandleDisabled(FTouch touch)
	{
		if(HandleDisabled != null)
		{
			HandleDisabled(this, touch);
		}
	}
	
	public void CheckHandleRelease(FTouch touch)
	{
		if(HandleRelease != null)
		{
			HandleRelease(this, touch);
		}
	}
	
	public void CheckHandleCancel(FTouch touch)
	{
		if(HandleCancel != null)
		{
			HandleCancel(this, touch);
		}
	}

	/// <summary>
	/// While disabled, a press raises HandleDisabled without tweening. Otherwise the tap event
	/// fires on press, not on release, after the pressed tween starts.
	/// </summary>
	public virtual void HandleTouchBegin(FUICollider button, FTouch touch)
	{
		if(!Enabled)
		{
			CheckHandleDisabled( touch );
			return;
		}

		TweenToPressed();
		CheckHandleTap( touch );
	}
	
	/// <summary>
	/// While disabled, release and cancel do nothing, including no tween back to the normal scale
	/// and color.
	/// </summary>
	public virtual void HandleTouchRelease(FUICollider button, FTouch touch)
	{
		if(!Enabled)
		{
			return;
		}

		TweenToNormal();
		CheckHandleRelease( touch );
	}
	
	public virtual void HandleTouchCancel(FUICollider button, FTouch touch)
	{
		if(!Enabled)
		{
			return;
		}

		TweenToNormal();
		CheckHandleCancel( touch );
	}
	
	/// <summary>
	/// Skips unchanged states unless force is set; it sets the node's Color but not its scale.
	/// </summary>
	public void Enable(bool v, bool force = false)
	{
		if(!force && Enabled == v)
			return;
		
		Enabled = v;
		if( Enabled )
		{	
			Color = ColorNormal;
		}
		else
		{
			Color = ColorDisabled;
		}
	}

	protected virtual void TweenToPressed()
	{
		// Killing earlier tweens first stops press and release tweens from fighting over Scale and
		// Color. The property names must match this node's members.
		Go.killAllTweensWithTarget(this);
		Go.to(this, TweenTime, new GoTweenConfig().floatProp("Scale", ScalePressed)
		                      .colorProp("Color", ColorPressed));
	}

	protected virtual void TweenToNormal()
	{
		Go.killAllTweensWithTarget(this);
		Go.to(this, TweenTime, new GoTweenConfig().floatProp("Scale", ScaleNormal)
		                       .colorProp("Color", ColorNormal));
	}
}
