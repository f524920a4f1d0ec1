/*
 * Implements a touch-driven scroll and pinch-zoom viewport around one child node: that node's
 * Position is the scroll offset and its Scale is the zoom. An FUICollider created in Initialize
 * raises press, move, release, cancel and extra-finger signals, which feed HandleTapStart,
 * HandleTapMove, HandleTapEnd and HandleAdditionalTouch. Until movement passes DragThreshold, the
 * touch stays with the child that received it; after that, the node drags the content itself, with
 * rubber-band tension past the scroll limits. Drag samples collected during moves become a
 * weighted release velocity. HandleUpdate, hooked to the Futile update signal only while the node
 * is on stage, then glides the content with friction and eases position and zoom back inside their
 * limits, driven by the mOutOfBounds and mZoomOutOfBounds flags that are set whenever position or
 * scale is written.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;


public class FScrollNode : FNode
{
    /// <summary>
    /// Distance in touch units the finger must move from the press before a touch stops being a tap
    /// for a child and becomes a drag of the content; Initialize copies it into DragThreshold.
    /// </summary>
    public const float cDefaultDragThreshold = 15.0f;
    /// <summary>
    /// An overshoot of one full view width or height past a limit scales each further drag step by
    /// exp(-8), roughly 0.0003, so the content barely moves further out.
    /// </summary>
    public const float cTensionExponent = 8.0f;
    /// <summary>
    /// These two set the per-second rate at which HandleUpdate pulls content back inside its
    /// limits. Because 1 - exp(-x) stays below 1, the floor of 6 is the rate that applies, which
    /// closes about a tenth of the gap per frame at 60 fps.
    /// </summary>
    public const float cRestoreExponent = 1.5f;
    public const float cMinRestoreFactor = 6.0f;
    public const float cGlideDrag = 3.5f; // a larger numbe causes you to lose velocity faster
    /// <summary>
    /// Each velocity component is capped at plus or minus this many units per second while gliding.
    /// </summary>
    public const float cMaxGlideSpeed = 5000.0f;
    /// <summary>
    /// Age limit in seconds for drag velocity samples: older samples are dropped, and younger ones
    /// are weighted by how recent they are.
    /// </summary>
    public const float cGlideSetWindow = 0.25f;
    /// <summary>
    /// Floor for the distance between two fingers, so pinch ratios never divide by a tiny or zero
    /// distance.
    /// </summary>
    public const float cMinZoomDistance = 5.0f;
    /// <summary>
    /// Zoom counterparts of the tension and restore constants: scale overshoot is measured against
    /// cZoomTensionDistance, and the restore rate is floored at 12 per second.
    /// </summary>
    public const float cZoomTensionExponent = 10.0f;
    public const float cZoomRestoreExponent = 5.5f;
    public const float cMinZoomRestoreFactor = 12.0f;
    public const float cZoomTensionDistance = 2.0f;
    /// <summary>
    /// Content must be at least this much larger than the view on an axis for drags on that axis to
    /// count when scrolling-while-it-fits is off.
    /// </summary>
    public const float cMatchedSizeEpsilon = 0.75f;
    /// <summary>
    /// Glide speed, in units per second, above which a new touch grabs the content immediately
    /// instead of being offered to a child.
    /// </summary>
    public const float cGlideCutoffSpeed = 30.0f;

    /// <summary>
    /// Axis whose movement, when alternate dragging is set up, hands the gesture to the touched
    /// child instead of scrolling; only DragX and DragY are compared against the threshold.
    /// </summary>
    public enum DragDirections
    {
        DragAny = 0,
        DragX,
        DragY
    }

    // Internal components
    protected FUICollider mCollider;

    // The limits of our view
    protected float mWidth;
    protected float mHeight;

    // Stores the child node that started the touch if it is also a touch receiver
    protected FSingleTouchableInterface mTouchStartChildNode;

    // Used to keep track of where we started
    protected Vector2 mDragStartScrollPos;
    /// <summary>
    /// Set by HandleTapStart. HandleTapEnd only clears zoom state unless this is set, so a release
    /// without a matching press has no other effect.
    /// </summary>
    protected bool mTouchStarted;
    /// <summary>
    /// True once the gesture owns the touch. It blocks child dispatch, suspends the glide and
    /// restore work in HandleUpdate, and selects the glide path on release.
    /// </summary>
    protected bool mDragging;
    /// <summary>
    /// Recomputed on each position or scale write; HandleUpdate eases the content back while it is
    /// true.
    /// </summary>
    protected bool mOutOfBounds;

    // Track the last drag update
    protected Vector2 mLastDragUpdatePos;
    protected float mLastDragUpdateTime;
    protected List<FVelocityEntry> mVelocityEntries = new List<FVelocityEntry>(); // used for computing release velocity
    /// <summary>
    /// Timestamp of the previous HandleUpdate, used to derive per-frame elapsed time from real
    /// time.
    /// </summary>
    protected float mLastUpdateTime;

    // Node to scroll
    protected FNode mNodeToScroll;

    // Additional touch stuff
    protected bool mSecondTouch;
    /// <summary>
    /// Screen-side position of the second finger. The Local fields hold each finger's point in the
    /// scrolled node's own coordinates and serve as pinch anchors.
    /// </summary>
    protected Vector2 mSecondTouchPos;
    protected Vector2 mSecondTouchLocalPos;
    protected Vector2 mFirstTouchLocalPos;
    /// <summary>
    /// Finger separation at the previous zoom step; the ratio of the new separation to this one
    /// gives the scale change.
    /// </summary>
    protected float mLastSecondTouchDistance;
    protected bool mZoomOutOfBounds;

    // Gliding
    protected Vector2 mVelocity;
    /// <summary>
    /// HandleUpdate moves the content by mVelocity only while this is true.
    /// </summary>
    protected bool mGliding;
    /// <summary>
    /// Set by ProcessZoom so that the release after a pinch does not glide; cleared at the end of
    /// every HandleTapEnd.
    /// </summary>
    protected bool mWasZooming;

    // Alternate dragging
    protected bool mAlternateDrag;
    /// <summary>
    /// mAlternateDrag is set once movement along this direction reaches DragThreshold. From then
    /// on, moves go to the child until AlternateDraggingDone clears it.
    /// </summary>
    protected DragDirections mAlternateDragDirection;

    /// <summary>
    /// Enables the alternate-drag test in HandleTapMove; set through SetupForAlternateDrag.
    /// </summary>
    protected bool mCheckForAlternateDrag;

    protected bool mCanScrollX = true;
    protected bool mCanScrollY = true;
    protected float mMinZoomScale = 0.5f;
    protected float mMaxZoomScale = 2.0f;
    /// <summary>
    /// SetZoomScale enforces the hard zoom limits outright. The -1 default, or any value not above
    /// zero, disables them, unlike the soft Min/MaxZoomScale, which only trigger spring-back.
    /// </summary>
    protected float mHardMinZoomScale = -1.0f;
    protected float mHardMaxZoomScale = -1.0f;
    public bool mCanZoom = true;

    // Keep scroll position
    protected bool mKeepScrollPositionOnResize;

    public FScrollNode():base()
    {
        Initialize();
    }
    
    public FScrollNode( string name ) : base( name )
    {
        Initialize();
    }
    
    /// <summary>
    /// Initialize runs first because it nulls mNodeToScroll; the given node is then stored and
    /// parented under this node.
    /// </summary>
    public FScrollNode( string name, FNode nodeToScroll ) : base( name )
    {
        Initialize();

        mNodeToScroll = nodeToScroll;

        AddChild( mNodeToScroll );
    }

   
    public FScrollNode( FNode nodeToScroll )
    {
        Initialize();

        mNodeToScroll = nodeToScroll;

        AddChild( mNodeToScroll );
    }
    
    public FUICollider GetCollider()
    {
        return mCollider;
    }

    public override float Width
    {
        get { return mWidth; }
        set
        {
            // Remember!  Don't re-size anything inside or you'll have feedback problems.
            mWidth = value;
        }
    }

    public override float Height
    {
        get { return mHeight; }
        set
        {
            // Remember!  Don't re-size anything inside or you'll have feedback problems.
            mHeight = value;
        }
    }
    
    /// <summary>
    /// Movement needed before a drag begins, and also the threshold for alternate drags; Initialize
    /// sets it to 15.
    /// </summary>
    public float DragThreshold
    {
        get;
        set;
    }
    
    public FUICollider Collider
    {
        get
        {
            return mCollider;
        }
    }
    
    /// <summary>
    /// Returns the node behind the touchable child that received the current press, or null when no
    /// child did.
    /// </summary>
    public FNode TouchStartChildNode
    {
        get
        {
            if( mTouchStartChildNode != null )
            {
                return mTouchStartChildNode.SingleTouchableNode;
            }
         
            return null;
        }
    }


    public bool CanScrollX
    {
        get { return mCanScrollX; }
        set { mCanScrollX = value; }
    }

    public bool CanScrollY
    {
        get { return mCanScrollY; }
        set { mCanScrollY = value; }
    }

    /// <summary>
    /// Scroll limits treat the content as centered on its Position. Content 800 wide at scale 1 in
    /// a 400-wide view gives MinScrollX -200 and MaxScrollX 200. When content fits, for example 300
    /// in 400, the range is 0..0 unless CanScrollWhenWidthFits is set, which gives -50..50 so the
    /// content can slide within the empty space.
    /// </summary>
    public float MinScrollX
    {
        get 
        {
            if( ! CanScrollX )
                return 0;

            if( mNodeToScroll == null )
                return 0;

            float totalWidth = mNodeToScroll.Width * mNodeToScroll.Scale;
            if (totalWidth > Width)
            {
                return 0.5f * (Width-totalWidth);
            }
            else
            {
                // If we can scroll even when the thing fits in the container, allow this shit.
                if (CanScrollWhenWidthFits)
                {
                    return 0.5f * (totalWidth - Width);
                }
                else
                {
                    return 0.0f;
                }
            }
        }
    }
    
    public float MaxScrollX
    {
        get 
        {
            if( ! CanScrollX )
                return 0;
    
            if( mNodeToScroll == null )
                return 0;
            
            float totalWidth = mNodeToScroll.Width * mNodeToScroll.Scale;
            if (totalWidth > Width)
            {
                return 0.5f * (totalWidth - Width);
            }
            else
            {
                // If we can scroll even when the thing fits in the container, allow this shit.
                if (CanScrollWhenWidthFits)
                {
                    return 0.5f * (Width - totalWidth);
                }
                else
                {
                    return 0.0f;
                }
            }
        }
    }
    
    /// <summary>
    /// Same rule as the X limits, using heights; turning off CanScrollY or having no content
    /// collapses the range to zero.
    /// </summary>
    public float MinScrollY
    {
        get 
        {
            if( ! CanScrollY )
                return 0;
    
            if( mNodeToScroll == null )
                return 0;

            float totalHeight = mNodeToScroll.Height * mNodeToScroll.Scale;
            if (totalHeight > Height)
            {
                return 0.5f * (Height - totalHeight);
            }
            else
            {
                // If we can scroll even when the thing fits in the container, allow this shit.
                if (CanScrollWhenHeightFits)
                {
                    return 0.5f * (totalHeight - Height);
                }
                else
                {
                    return 0.0f;
                }
            }
        }
    }
    
    public float MaxScrollY
    {
        get 
        {
            if( ! CanScrollY )
                return 0;
    
            if( mNodeToScroll == null )
                return 0;

            float totalHeight = mNodeToScroll.Height * mNodeToScroll.Scale;
            if (totalHeight > Height)
            {
                return 0.5f * (totalHeight - Height);
            }
            else
            {
                // If we can scroll even when the thing fits in the container, allow this shit.
                if (CanScrollWhenHeightFits)
                {
                    return 0.5f * (Height - totalHeight);
                }
                else
                {
                    return 0.0f;
                }
            }
        }
    }
    
    /// <summary>
    /// True only when the scaled content is taller than the view, regardless of
    /// CanScrollWhenHeightFits.
    /// </summary>
    public bool ScrollableInHeight
    {
        get
        {
            float totalHeight = mNodeToScroll.Height * mNodeToScroll.Scale;
            return ( totalHeight > Height );
        }
    }

    public float ScrollNodeHeight
    {
        get
        {
            return mNodeToScroll.Height * mNodeToScroll.Scale;
        }
    }

    public float ScrollNodeWidth
    {
        get
        {
            return mNodeToScroll.Width * mNodeToScroll.Scale;
        }
    }
    
    public float MinZoomScale
    {
        get { return mMinZoomScale; }
        set { mMinZoomScale = value; }
    }
    
    public float MaxZoomScale
    {
        get { return mMaxZoomScale; }
        set { mMaxZoomScale = value; }
    }
    
    public float HardMinZoomScale
    {
        get { return mHardMinZoomScale; }
        set { mHardMinZoomScale = value; }
    }
    
    public float HardMaxZoomScale
    {
        get { return mHardMaxZoomScale; }
        set { mHardMaxZoomScale = value; }
    }
    
    public bool CanZoom
    {
        get { return mCanZoom; }
        set { mCanZoom = value; }
    }
    
    /// <summary>
    /// When true, content smaller than the view can still be dragged and slides within the spare
    /// space; the limit properties and HandleTapMove both read it.
    /// </summary>
    public bool CanScrollWhenWidthFits
    {
        get;
        set;
    }
    
    public bool CanScrollWhenHeightFits
    {
        get;
        set;
    }
    
    public Vector2 ScrollPosition
    {
        get { if( mNodeToScroll == null ) { return Vector2.zero; } else { return mNodeToScroll.Position; } }
        set { SetScrollPosition( value ); }
    }
    
    /// <summary>
    /// Scaled content size; returns (1,1) rather than zero when there is no content.
    /// </summary>
    public Vector2 NodeToScrollSize
    {
        get 
        {
            if( mNodeToScroll == null ) { return Vector2.one; } 
            return new Vector2( mNodeToScroll.Width * mNodeToScroll.Scale, mNodeToScroll.Height * mNodeToScroll.Scale );
        }
    }
    
    public float NodeToScrollScale
    {
        get { if( mNodeToScroll == null ) { return 0.0f; } return mNodeToScroll.Scale; }
    }
    
    /// <summary>
    /// Zoom is the content node's Scale, so this always equals NodeToScrollScale.
    /// </summary>
    public float ZoomScale
    {
        get { if( mNodeToScroll == null ) { return 0.0f; } return mNodeToScroll.Scale; }
    }

    #region Properties

    public bool KeepScrollPositionOnResize
    {
        get { return mKeepScrollPositionOnResize; }
        set { mKeepScrollPositionOnResize = value; }
    }   
    
    // Gets whether we're out of bounds at the moment
    public bool OutOfBounds
    {
        get { return mOutOfBounds; }
    }

    #endregion

    /// <summary>
    /// Resets the content to null, so constructors that take a node assign it afterwards. Each
    /// handler is removed before being added, so repeated calls leave one subscription per signal;
    /// cancel and release share HandleTapEnd.
    /// </summary>
    public void Initialize()
    {
        mNodeToScroll = null;
        
        DragThreshold = cDefaultDragThreshold;
        
        mCollider = new FUICollider(Name + "Collider", true);
        mCollider.SignalPress -= HandleTapStart;
        mCollider.SignalPress += HandleTapStart;
        mCollider.SignalMove -= HandleTapMove;
        mCollider.SignalMove += HandleTapMove;
        mCollider.SignalRelease -= HandleTapEnd;
        mCollider.SignalRelease += HandleTapEnd;
        mCollider.SignalCancel -= HandleTapEnd;
        mCollider.SignalCancel += HandleTapEnd;        
        mCollider.SignalAdditionalTouch -= HandleAdditionalTouch;
        mCollider.SignalAdditionalTouch += HandleAdditionalTouch;
    }

    /// <summary>
    /// Order matters. The constraints set this node's size first, the collider is then constrained
    /// to the new Width and Height, and the children resize after that. The scroll position is
    /// captured at the start so it can be written back when KeepScrollPositionOnResize is on.
    /// </summary>
    public override void HandleResize()
    {
        Vector2 previousScrollPos = mNodeToScroll.Position;

        if( HasConstraints() && CalculateExtents() )
        {
            Position = mExtents.center;
            Width = mExtents.width;
            Height = mExtents.height;
        }
        
        mCollider.AddSimpleConstraintX( Width, this, Sides.CenterX, Sides.CenterX, 0.0f, ScaleControls.ScaleRelativeXY );
        mCollider.AddSimpleConstraintY( Height, this, Sides.CenterY, Sides.CenterY, 0.0f, ScaleControls.ScaleRelativeXY );
        
        AddChild( mCollider );
        
        for( int i = 0; i < mChildNodes.Count; i++ )
        {
            mChildNodes[i].HandleResize();
        }

        if( mKeepScrollPositionOnResize )
        {
            mNodeToScroll.Position = previousScrollPos;
        }
    }

    /// <summary>
    /// Width and Height are required integer attributes. If base parsing fails or either attribute
    /// is missing, the method returns false before assigning either size.
    /// </summary>
    protected override bool ParseXmlAttributes( FNode parent, XmlElement xmlNode )
    {
        bool initialReturnValue = base.ParseXmlAttributes( parent, xmlNode );
        if( !initialReturnValue )
        {
            return false;
        }

        int width = 0;
        if( ! xmlNode.GetAttrib( "Width", ref width ) )
        {
            return false;
        }
        
        int height = 0;
        if( ! xmlNode.GetAttrib( "Height", ref height ) )
        {
            return false;
        }
        
        Width = width;
        Height = height;
        
        return true;
    }

    #region Toggle methods
    /// <summary>
    /// With on set, HandleTapMove hands the gesture to the child as soon as the first movement
    /// along dir reaches DragThreshold.
    /// </summary>
    public void SetupForAlternateDrag( bool on, DragDirections dir )
    {
        mCheckForAlternateDrag = on;
        mAlternateDragDirection = dir;        
    }
    #endregion

    #region Accessors
    /// <summary>
    /// Each edge test allows one unit of slack, so content within a unit of a limit counts as being
    /// at that edge; top here is the low-Y limit.
    /// </summary>
    public bool IsAtTop()
    {
        return ScrollPosition.y - 1.0f < MinScrollY;
    }
    
    public bool IsAtBottom()
    {
        return ScrollPosition.y + 1.0f > MaxScrollY;
    }
    
    public bool IsAtLeft()
    {
        return ScrollPosition.x - 1.0f < MinScrollX;
    }
    
    public bool IsAtRight()
    {
        return ScrollPosition.x + 1.0f > MaxScrollX;
    }
    
    /// <summary>
    /// Does not clamp. Out-of-range positions are applied as given and set mOutOfBounds, so
    /// HandleUpdate springs the content back when not dragging.
    /// </summary>
    public void SetScrollPosition( Vector2 scrollPos )
    {
        if( scrollPos.x < MinScrollX || scrollPos.x > MaxScrollX || scrollPos.y < MinScrollY || scrollPos.y > MaxScrollY )
        {
            mOutOfBounds = true;
        }
        else
        {
            mOutOfBounds = false;
        }

        mNodeToScroll.Position = scrollPos;
    }

    /// <summary>
    /// The bounds flag reflects the target immediately, before the linear tween moves the content
    /// over duration seconds.
    /// </summary>
    public void AnimateToScrollPosition( Vector2 scrollPos, float duration = 0.2f )
    {
        if( scrollPos.x < MinScrollX || scrollPos.x > MaxScrollX || scrollPos.y < MinScrollY || scrollPos.y > MaxScrollY )
        {
            mOutOfBounds = true;
        }
        else
        {
            mOutOfBounds = false;
        }

        mNodeToScroll.AddAction( new FNodeActionTweenPropertyToVector2( duration, "Position", scrollPos, GoEaseType.Linear ) );
    }
    
    /// <summary>
    /// Top and bottom both use MinScrollX for x, so these also move the content to the low-X limit.
    /// </summary>
    public void ScrollToTop()
    {
        SetScrollPosition( new Vector2( MinScrollX, MinScrollY ) );
    }
    
    public void ScrollToBottom()
    {
        SetScrollPosition( new Vector2( MinScrollX, MaxScrollY ) );
    }
    
    /// <summary>
    /// Subtracts amount from y, and x is reset to MinScrollX rather than kept. With boundToMin the
    /// result stops at MinScrollY; otherwise it may overshoot and spring back.
    /// </summary>
    public void ScrollUp( float amount, bool boundToMin = false )
    {
        if( mNodeToScroll == null )
        {
            return;
        }
        
        float newYPos = mNodeToScroll.Position.y - amount;
        if( boundToMin )
        {
            if( newYPos < MinScrollY )
                newYPos = MinScrollY;
        }

        SetScrollPosition( new Vector2( MinScrollX, newYPos ) );
    }
    
    /// <summary>
    /// Adds amount to y; as with ScrollUp, x becomes MinScrollX, and boundToMax caps y at
    /// MaxScrollY.
    /// </summary>
    public void ScrollDown( float amount, bool boundToMax = false )
    {
        if( mNodeToScroll == null )
        {
            return;
        }
    
        float newYPos = mNodeToScroll.Position.y + amount;
        if ( boundToMax )
        {
            if ( newYPos > MaxScrollY )
                newYPos = MaxScrollY;
        }
        
        SetScrollPosition( new Vector2( MinScrollX, newYPos ) );
    }
    
    /// <summary>
    /// Horizontal counterparts: y is set to MinScrollY, and only the bound on the moving side is
    /// applied when requested.
    /// </summary>
    public void ScrollLeft( float amount, bool boundToMin = false )
    {
        if( mNodeToScroll == null )
        {
            return;
        }
        
        float newXPos = mNodeToScroll.Position.x - amount;
        if( boundToMin )
        {
            if( newXPos < MinScrollX )
                newXPos = MinScrollX;
        }
        
        SetScrollPosition( new Vector2( newXPos, MinScrollY ) );
    }
    
    public void ScrollRight( float amount, bool boundToMax = false )
    {
        if( mNodeToScroll == null )
        {
            return;
        }
        
        float newXPos = mNodeToScroll.Position.x + amount;
        if ( boundToMax )
        {
            if ( newXPos > MaxScrollX )
                newXPos = MaxScrollX;
        }
        
        SetScrollPosition( new Vector2( newXPos, MinScrollY ) );
    }
    #endregion

    #region Touch Events
    // Look for our main collider to get pressed (and NOT the UI item collider under it), then use that to start processing the scroll receiver.
    protected virtual void HandleTapStart( FUICollider collider, FTouch touch )
    {
        if( mNodeToScroll == null )
        {
            return;
        }

        // The content position and the finger's position and time recorded here are the baselines
        // that HandleTapMove measures deltas and velocities from.
        mTouchStarted = true;

        mDragStartScrollPos = mNodeToScroll.Position;
        mLastDragUpdatePos = touch.Position;
        mLastDragUpdateTime = Time.realtimeSinceStartup;
        mVelocityEntries.Clear(); // Clear out any velocity entries

        // Reset the overall velocity if gliding, to set it to zero
        if( mGliding )
        {
           // if the velocity is too high, we will allow dragging to start immediately
           // otherwise we will consider this some sort of accidental drag and ignore it
           if( mVelocity.sqrMagnitude > cGlideCutoffSpeed * cGlideCutoffSpeed ) 
                mDragging = true;
            
            // Any press during a glide zeroes velocity and ends the glide; only a fast glide,
            // compared on squared magnitude, also skips the child and drags at once.
            mVelocity = Vector2.zero;
            HandleGlideStop();
        }
        
        if(!mDragging)
        {
            // Offer the press to whatever touchable lies under it and remember that child, so a
            // tap or forwarded move can later go to the same child.
            mTouchStartChildNode = Futile.TouchManager.ProcessSingleTouch( touch, mCollider, this, false );
        }
    }

    /// <summary>
    /// Tension only damps movement further past a limit. Overshoot is measured as a fraction of the
    /// view size, and the delta is scaled by exp(-fraction * 8). For example, with Width 400 and a
    /// new x 40 beyond MinScrollX while moving left, the fraction is 0.1 and the step is scaled by
    /// about 0.45. Movement back toward the range is never damped.
    /// </summary>
    protected Vector2 ComputeTensionedNewPos(Vector2 delta)
    {
        if( mNodeToScroll == null )
        {
            return Vector2.zero;
        }
        
        Vector2 newPos = mNodeToScroll.Position + delta;

        float xTension = 0.0f;
        float yTension = 0.0f;
        
        // Add in tension
        float minScrollX = MinScrollX;
        float maxScrollX = MaxScrollX;
        if( newPos.x < minScrollX && delta.x < 0.0f )
        {
            xTension = ( minScrollX - newPos.x ) / Width;
        }
        else if( newPos.x > maxScrollX && delta.x > 0.0f )
        {
            xTension = ( newPos.x - maxScrollX ) / Width;
        }
        
        float minScrollY = MinScrollY;
        float maxScrollY = MaxScrollY;
        if( newPos.y < minScrollY  && delta.y < 0.0f )
        {
            yTension = ( minScrollY - newPos.y ) / Height;
        }
        else if( newPos.y > maxScrollY && delta.y > 0.0f )
        {
            yTension = ( newPos.y - maxScrollY ) / Height;
        }

        delta.x *= Mathf.Exp( -xTension * cTensionExponent );                    
        delta.y *= Mathf.Exp( -yTension * cTensionExponent );                    

        newPos = mNodeToScroll.Position + delta;
    
        return newPos;
    }
    
    protected virtual void HandleTapMove(FUICollider collider, FTouch touch)
    {
        if( mNodeToScroll == null )
        {
            return;
        }
        
        // pass up/down higher up in the list
        if( mAlternateDrag )
        {
            // Hand the touch manager back to the child and forward the move so it can handle the
            // gesture; scrolling stays frozen until AlternateDraggingDone.
            Futile.TouchManager.TheSingleTouchable = mTouchStartChildNode;
            Futile.TouchManager.ProcessSingleTouch( touch, mCollider, this, true );
            
            return;
        }

        float originalDeltaX = 0.0f;
        float originalDeltaY = 0.0f;
        
        Vector2 delta = touch.Position - mLastDragUpdatePos;
        // Raw deltas are kept before the axis locks zero them, so the alternate-drag test can see
        // movement on an axis this node cannot scroll.
        if( mCheckForAlternateDrag )        
        {
            originalDeltaX = delta.x;
            originalDeltaY = delta.y;
        }
        
        // Scrolling on X?
        if( ! CanScrollX )
        {
            delta.x = 0.0f;
        }
        else if( ! CanScrollWhenWidthFits )
        {
            float totalWidth = mNodeToScroll.Width * mNodeToScroll.Scale;
            // Content narrower than the view, or less than 0.75 units wider, discards horizontal
            // movement entirely.
            if( totalWidth - Width < cMatchedSizeEpsilon )
            {
                delta.x = 0.0f;
            }
        }
        
        // Scrolling on Y?
        if( ! CanScrollY )
        {
            delta.y = 0.0f;
        }
        else if( ! CanScrollWhenHeightFits )
        {
            float totalHeight = mNodeToScroll.Height * mNodeToScroll.Scale;
            if( totalHeight - Height < cMatchedSizeEpsilon )
            {
                delta.y = 0.0f;
            }
        }
        
        // Check for start of drag
        if( ! mDragging ) 
        {
            if( mCheckForAlternateDrag )
            {
                if( ( mAlternateDragDirection == DragDirections.DragX && Mathf.Abs( originalDeltaX ) >= DragThreshold ) ||
                    ( mAlternateDragDirection == DragDirections.DragY && Mathf.Abs( originalDeltaY ) >= DragThreshold ) )
                {   
                    // set up a drag/move to the inner UI node here
                    mDragging = true;
                    mAlternateDrag = true;
                    
                    return;
                }
            }

            // Compute distance to see if want to start dragging
            if( delta.magnitude < DragThreshold )
            {
                return;
            }

            // send a cancel to the child
            FTouch newTouch = touch;
            // The child gets a Canceled copy of the touch so it drops any pressed state. The
            // collider is then made the single touchable again so later phases come back here.
            newTouch.Phase = TouchPhase.Canceled;
            
            Futile.TouchManager.TheSingleTouchable = mTouchStartChildNode;
            Futile.TouchManager.ProcessSingleTouch( newTouch, mCollider, this, true );
            
            // Reset the top item
            Futile.TouchManager.TheSingleTouchable = mCollider;
        
            mDragging = true;
        }
        
        // Now we're dragging, follow the touch!
        float currentTime = Time.realtimeSinceStartup;
        
        // With two fingers down, moves of the first finger pan and zoom through ProcessZoom
        // instead of adding velocity samples.
        if( mSecondTouch )
        {
            // Do the zoom, compute and apply the new velocity and new position
            ProcessZoom( touch.Position, true );
            mLastDragUpdatePos = touch.Position;
            mFirstTouchLocalPos = mNodeToScroll.LocalToLocal( this, mLastDragUpdatePos );
            
            mLastDragUpdateTime = currentTime;
            return;
        }
        
        // Add in tension, etc. for scrolling
        Vector2 newPos = ComputeTensionedNewPos( delta );
        // The delta has already had its locked axes zeroed, so a locked axis never changes here.
        SetScrollPosition( newPos );

        // Compute and apply the new velocity and new position
        float elapsedTime = currentTime - mLastDragUpdateTime;
        if( elapsedTime > FUtil.Epsilon ) // 0 divided by 0 equals NaN!  We had a case where this check was needed
        {
            // Velocity is in touch units per second; for example, a 12-unit move over 0.016 s
            // gives 750.
            Vector2 velocity = delta / elapsedTime;  // Now we have a velocity
         
            // Add in the velocity entry
            FVelocityEntry velocityEntry = new FVelocityEntry();
            velocityEntry.Time = currentTime;
            velocityEntry.Velocity = velocity;
            
            mVelocityEntries.Add( velocityEntry );
        }

        // Pruning after each move keeps only the last 0.25 s of samples for the release
        // calculation.
        RemoveOldVelocityEntries();
        mLastDragUpdateTime = currentTime;
        mLastDragUpdatePos = touch.Position;
    }

    protected virtual void HandleTapEnd( FUICollider collider, FTouch touch )
    {
        // Releasing the first finger also ends any pinch.
        mSecondTouch = false;

        if( !mTouchStarted )
        {
            mWasZooming = false;
            
            return;
        }

        // A touch that never became a drag is delivered to the child that got the press,
        // completing a tap.
        if( !mDragging ) 
        {
            // Handle a single tap
            Futile.TouchManager.TheSingleTouchable = mTouchStartChildNode;
            Futile.TouchManager.ProcessSingleTouch( touch, mCollider, this, true );
        }
        else
        {
            // Set or compute our release velocity here
            mVelocity = Vector2.zero;
            
            // Releasing after a pinch never glides; the velocity stays zero.
            if( mWasZooming )
            {
                mVelocityEntries.Clear();
                HandleGlideStop();
            }
            else
            {
                // Grab last position for current move
                HandleTapMove( collider, touch );

                // Send glide start event
                HandleGlideStart();
                
                // Then start processing the gliding in the update method.
                if( mVelocityEntries.Count > 0 )
                {
                    // Weighted average of the samples: weight = lerp(0.1, 1, (1 - age/0.25)^2). A
                    // sample taken now weighs 1, one 0.1 s old gives 0.6 squared = 0.36 and weighs
                    // 0.424, and one at the window edge weighs 0.1. Dividing by weightSum keeps
                    // the result a velocity rather than a sum.
                    float currentTime = Time.realtimeSinceStartup;
                    float weightSum = 0.0f;
                    for( int i = 0; i < mVelocityEntries.Count; i++ )
                    {                                        
                        // Linearly add weights recent to old
                        float weightY = 1.0f - ( currentTime - mVelocityEntries[ i ].Time ) / cGlideSetWindow;
                        weightY *= weightY;                    
                        float weight = Mathf.Lerp( 0.1f, 1.0f, weightY ); // At a minimum, each sample needs to have at least 1/10th of the weight
                        weightSum += weight;
                        mVelocity += weight * mVelocityEntries[ i ].Velocity;
                    }
                
                    mVelocity /= weightSum;
                }
            }
        }
        
        // Reset for the next gesture. HandleGlideStart has already set mGliding, so HandleUpdate
        // starts gliding with mVelocity on the next frame.
        mDragging = false;
        mTouchStarted = false;
        mWasZooming = false;
        mVelocityEntries.Clear();
    }
    
    /// <summary>
    /// The child calls this to return control after an alternate drag. With stopDragging false,
    /// mDragging stays true, so later moves scroll the content directly.
    /// </summary>
    public void AlternateDraggingDone( bool stopDragging = true )
    {
        if( stopDragging )
        {
            mDragging = false;
        }

        mAlternateDrag = false;
    }

    #endregion

    #region Lifetime
    /// <summary>
    /// Removing before adding keeps a single update subscription even if the node is added to the
    /// stage more than once.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // hook me into the update loop
        Futile.Instance.SignalUpdate -= HandleUpdate;
        Futile.Instance.SignalUpdate += HandleUpdate;
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        // unhook me from the update loop
        Futile.Instance.SignalUpdate -= HandleUpdate;
    }
    
    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        // Compute an elapsed time
        // Get the current time, subtract time from last update, update last update time
        // The reason we can't use deltaTime is because FPS may not be 30 all of the time
        float currentTime = Time.realtimeSinceStartup;
        // mLastUpdateTime is updated before the dragging early-out, so the first frame after a
        // drag does not see a long gap.
        float elapsedTime = currentTime - mLastUpdateTime;
        mLastUpdateTime = currentTime;
        
        // To prevent big forces from being applied when an app returns, max out the elapsedTime
        if( elapsedTime > 0.1f ) elapsedTime = 0.1f; // 10 fps

        // While dragging, the finger owns position and zoom, so restore and glide wait;
        // mOutOfBounds stays set for after release.
        if( mDragging )
        {
            return;
        }
        
        if( mNodeToScroll == null )
        {
            return;
        }

        // Spring-back: delta is the gap to the nearest limit on each axis, and each axis closes
        // rate * elapsed of it per frame. The rate always ends at the floor of 6, so content 100
        // units out at 1/60 s moves 10 units this frame.
        if( mOutOfBounds )
        {
            float restoreFactor = 0.0f;
            float deltaXRestore = 0.0f;
            float deltaYRestore = 0.0f;

            Vector2 currentPos = mNodeToScroll.Position;
            Vector2 delta = Vector2.zero;

            // Are we out of X bounds?
            float minScrollX = MinScrollX;
            float maxScrollX = MaxScrollX;
            if( currentPos.x < minScrollX )
            {
                delta.x = minScrollX - currentPos.x;
            }
            else if( currentPos.x > maxScrollX )
            {
                delta.x = maxScrollX - currentPos.x;
            }
            // Same for Y
            float minScrollY = MinScrollY;
            float maxScrollY = MaxScrollY;
            if( currentPos.y < minScrollY )
            {
                delta.y = minScrollY - currentPos.y;
            }
            else if( currentPos.y > maxScrollY )
            {
                delta.y = maxScrollY - currentPos.y;
            }
 
            restoreFactor = Mathf.Abs( delta.x ) / Width;
            restoreFactor = 1.0f - Mathf.Exp( -restoreFactor * cRestoreExponent );
                
            if( restoreFactor < cMinRestoreFactor )
            {
                restoreFactor = cMinRestoreFactor;
            }
        
	        deltaXRestore = restoreFactor;
            
            restoreFactor = Mathf.Abs( delta.y ) / Height;
            restoreFactor = 1.0f - Mathf.Exp( -restoreFactor * cRestoreExponent );

            if( restoreFactor < cMinRestoreFactor )
            {
                restoreFactor = cMinRestoreFactor;
            }

	        deltaYRestore = restoreFactor;
            
        	delta.x *= elapsedTime * deltaXRestore;
	        delta.y *= elapsedTime * deltaYRestore;

            // In addition maniuplate the xy velocity to help it out
            if( mGliding )
            {
                // During a glide, the restore movement expressed as a velocity is added to a
                // velocity component that points away from the range, stopping at zero rather than
                // reversing it. The branches form one else-if chain, so at most one component is
                // adjusted per frame, X first.
                Vector2 additionalVelocity = ( 1.0f / elapsedTime * delta );

                if( mVelocity.x < 0.0f && additionalVelocity.x > 0.0f )
                {
                    mVelocity.x += additionalVelocity.x;

                    if( mVelocity.x > 0.0f )
                    {
                        mVelocity.x = 0.0f;
                    }
                }
                else if( mVelocity.x > 0.0f && additionalVelocity.x < 0.0f )
                {
                    mVelocity.x += additionalVelocity.x;

                    if( mVelocity.x < 0.0f )
                    {
                        mVelocity.x = 0.0f;
                    }
                }
                else if( mVelocity.y < 0.0f && additionalVelocity.y > 0.0f )
                {
                    mVelocity.y += additionalVelocity.y;

                    if( mVelocity.y > 0.0f )
                    {
                        mVelocity.y = 0.0f;
                    }
                }
                else if( mVelocity.y > 0.0f && additionalVelocity.y < 0.0f )
                {
                    mVelocity.y += additionalVelocity.y;

                    if( mVelocity.y < 0.0f )
                    {
                        mVelocity.y = 0.0f;
                    }
                }
            }
                        
            // SetScrollPosition clears the flag once the position is back within limits.
            SetScrollPosition( mNodeToScroll.Position + delta );
        }
        
        // Zoom spring-back works the same way on Scale. It measures the gap against 2.0 and uses
        // the floor of 12 per second, about a fifth of the gap per frame at 60 fps.
        if( mZoomOutOfBounds )
        {
            float restoreFactor = 0.0f;
            float deltaRestore = 0.0f;
            
            float scale = mNodeToScroll.Scale;
            float delta = 0.0f;
            if( scale < MinZoomScale )
            {
                delta = MinZoomScale - scale;
            }
            else if ( scale > MaxZoomScale )
            {
                delta = MaxZoomScale - scale;
            }
            
            restoreFactor = Mathf.Abs( delta ) / 2.0f;
            restoreFactor = 1.0f - Mathf.Exp( -restoreFactor * cZoomRestoreExponent );
            
            if( restoreFactor < cMinZoomRestoreFactor )
            {
                restoreFactor = cMinZoomRestoreFactor;
            }
            
            deltaRestore = restoreFactor;
            
            delta *= elapsedTime * deltaRestore;
        
            // SetZoomScale also re-evaluates the scroll bounds, since the limits depend on the new
            // scale.
            SetZoomScale( mNodeToScroll.Scale + delta );
        }

        // Glide applies velocity over time to the scroll offset
        // Glide will animate out the scrolling until it slows to a stop
        if( mGliding )
        {
            // Position advances by velocity * elapsed, and friction then removes elapsed * 3.5 of
            // the velocity, about 5.8 percent per frame at 60 fps. A 1000 unit/s release therefore
            // drops below 0.1 unit/s after roughly 150 frames.
            Vector2 currentPos = mNodeToScroll.Position;
            
            // Add in the current position
            currentPos += elapsedTime * mVelocity;
            
            // For friction, lose some velocity as we glide along
            Vector2 reducedVelocity = elapsedTime * cGlideDrag * mVelocity;
            mVelocity -= reducedVelocity;

            // If the change in velocity was to low, we'd never get to zero, so check our signs, too
            if( reducedVelocity.x > 0.0f && mVelocity.x < 0.0f )
            {
                mVelocity.x = 0.0f;
            }
            if( reducedVelocity.x < 0.0f && mVelocity.x > 0.0f )
            {
                mVelocity.x = 0.0f;
            }
            if( reducedVelocity.y > 0.0f && mVelocity.y < 0.0f )
            {
                mVelocity.y = 0.0f;
            }
            if( reducedVelocity.y < 0.0f && mVelocity.y > 0.0f )
            {
                mVelocity.y = 0.0f;
            }

            // Max out the velocity
            if( mVelocity.x > cMaxGlideSpeed )
            {
                mVelocity.x = cMaxGlideSpeed;
            }
            if( mVelocity.x < -cMaxGlideSpeed )
            {
                mVelocity.x = -cMaxGlideSpeed;
            }
            if( mVelocity.y > cMaxGlideSpeed )
            {
                mVelocity.y = cMaxGlideSpeed;
            }
            if( mVelocity.y < -cMaxGlideSpeed )
            {
                mVelocity.y = -cMaxGlideSpeed;
            }            
            
            // Gliding past a limit sets mOutOfBounds, so on following frames the spring-back and
            // its velocity damping act on the glide.
            SetScrollPosition( currentPos );
            
            // When the velocity drops below a certain amount, stop the glide
            if( mVelocity.magnitude < 0.1f )
            {
                HandleGlideStop();
            }
        }

        // Update our matrix because we make changes during scroll calculations
        mNodeToScroll.UpdateMatrix();
        // Refresh each finger's local anchor after this frame's movement, so the next pinch step
        // measures from where those screen points now fall on the content.
        mSecondTouchLocalPos = mNodeToScroll.LocalToLocal( this, mSecondTouchPos );
        mFirstTouchLocalPos = mNodeToScroll.LocalToLocal( this, mLastDragUpdatePos );
    }

    #endregion Lifetime
    
    // Remove old velocity entries from the array
    protected void RemoveOldVelocityEntries()
    {
        float currentTime = Time.realtimeSinceStartup;
        // Iterating backward lets RemoveAt drop entries without skipping the one that shifts into
        // the removed slot.
        for( int i = mVelocityEntries.Count-1; i >= 0; i-- )
        {
            if( currentTime - mVelocityEntries[ i ].Time > cGlideSetWindow )
            {   // It's old enough, let's remove it
                mVelocityEntries.RemoveAt( i );
            }   
        }
    }

    #region Additional Touch
    // Support pinch zooming    
    protected void HandleAdditionalTouch( FUICollider collider, FTouch touch )
    {
        if( !CanZoom )
        {
            return;
        }

        if( touch.FingerId != 1 ) // only do things with the 2nd finger
        {
            return;
        }
        
        // On Began, take over the gesture, set the baseline finger separation (at least 5 units),
        // and record each finger's point in content coordinates as a zoom anchor. UpdateMatrix
        // runs first so the conversion uses the current position and scale.
        if( touch.Phase == TouchPhase.Began )
        {
            mSecondTouch = true;
            mDragging = true;
            mSecondTouchPos = touch.Position;
            mLastSecondTouchDistance = Vector2.Distance( mSecondTouchPos, mLastDragUpdatePos );
            if( mLastSecondTouchDistance < cMinZoomDistance )
            {
                mLastSecondTouchDistance = cMinZoomDistance;
            }
            

            mNodeToScroll.UpdateMatrix();
            mFirstTouchLocalPos = mNodeToScroll.LocalToLocal( this, mLastDragUpdatePos );
            mSecondTouchLocalPos = mNodeToScroll.LocalToLocal( this, mSecondTouchPos );
        }
        else if( touch.Phase == TouchPhase.Moved )
        {
            ProcessZoom( touch.Position, false );
            mSecondTouchPos = touch.Position;
        }
        else if( touch.Phase == TouchPhase.Ended || touch.Phase == TouchPhase.Canceled )
        {
            // Lifting the second finger returns to one-finger dragging. mWasZooming stays set, so
            // the eventual release still skips the glide.
            mSecondTouch = false;
        }
    }

    /// <summary>
    /// Pinch step for whichever finger moved. The scale changes by the ratio of the new finger
    /// separation to the previous one, so going from 100 to 150 takes scale 1 to 1.5. The position
    /// then shifts so that the moving finger's earlier content point, startPos, follows that
    /// finger.
    /// </summary>
    protected void ProcessZoom( Vector2 pos, bool firstFinger )
    {
        if( !mSecondTouch )
        {
            return;
        }

        if( !mCanZoom )
        {
            return;
        }
        
        if( mNodeToScroll == null )
        {
            return;
        }

        mWasZooming = true;

        float distanceNow;
        Vector2 startPos;
        if( firstFinger )
        {
            startPos = mFirstTouchLocalPos;
            distanceNow = Vector2.Distance( pos, mSecondTouchPos );
        }
        else
        {
            startPos = mSecondTouchLocalPos;
            distanceNow = Vector2.Distance( pos, mLastDragUpdatePos );
        }
        
        if( distanceNow < cMinZoomDistance )
        {
            distanceNow = cMinZoomDistance;
        }

        // See if we have a significician distance from the last zoom event
        if( mLastSecondTouchDistance > 0.1f )
        {
            // Compute the scale change
            float percentage = distanceNow / mLastSecondTouchDistance;
            float newScale = percentage * mNodeToScroll.Scale;
            
            // Compute a tension factor if we're over the min or max zoom scale
            float scaleDelta = newScale - mNodeToScroll.Scale;
            // Past a soft limit the scale step is damped like drag tension. With MaxZoomScale 2
            // and a requested 2.5, tension is 0.5 / 2 = 0.25, and the step is scaled by exp(-2.5),
            // about 0.08.
            float tension = 0.0f;
            if( newScale < MinZoomScale && scaleDelta < 0.0f )
            {
                tension = ( MinZoomScale - newScale ) / cZoomTensionDistance;
            }
            else if( newScale > MaxZoomScale && scaleDelta > 0.0f )
            {
                tension = ( newScale - MaxZoomScale ) / cZoomTensionDistance;
            }

	        scaleDelta *= Mathf.Exp( -tension * cZoomTensionExponent );
            
            // Apply the new scale
            SetZoomScale( mNodeToScroll.Scale + scaleDelta );
            // The matrix is rebuilt so the following LocalToLocal sees the new scale.
            mNodeToScroll.UpdateMatrix();
        }
        
        // Compute the world pos of the zoom pos, and use that to compute the change in pos
        Vector2 localPos = mNodeToScroll.LocalToLocal( this, pos );
        // changeInPos is in content units; multiplying by Scale converts it to this node's units
        // before the tension pass.
        Vector2 changeInPos = localPos - startPos;
        
        // Apply a tension factor
        Vector2 newPos = ComputeTensionedNewPos( mNodeToScroll.Scale * changeInPos );

        // Apply the new pos, and then we need to update the matrix which we changed
        SetScrollPosition( newPos );
        mNodeToScroll.UpdateMatrix();

        // Store off the changed positions and distances for next time
        if( firstFinger )
        {
            mFirstTouchLocalPos = localPos;
            mSecondTouchLocalPos = mNodeToScroll.LocalToLocal( this, mSecondTouchPos );
        }
        else
        {
            mSecondTouchLocalPos = localPos;
            mFirstTouchLocalPos = mNodeToScroll.LocalToLocal( this, mLastDragUpdatePos );
        }
        
        // The next step's ratio is taken from this clamped separation.
        mLastSecondTouchDistance = distanceNow;
    }
    
    /// <summary>
    /// Hard limits clamp the value before it is applied, while soft limits only set
    /// mZoomOutOfBounds for HandleUpdate. Because the scroll limits depend on Scale, the position
    /// bounds flag is recomputed here too, without moving the content.
    /// </summary>
    public void SetZoomScale( float scale )
    {
        if( mNodeToScroll == null )
        {
            return;
        }

        // Zoom scale restrictions!
        if( mHardMinZoomScale > 0 && scale < mHardMinZoomScale )
        {
            scale = mHardMinZoomScale;
        }
        if( mHardMaxZoomScale > 0 && scale > mHardMaxZoomScale )
        {
            scale = mHardMaxZoomScale;
        }
        
        mNodeToScroll.Scale = scale;
        
        // Handle out of zoom bounds
        if( scale < MinZoomScale || scale > MaxZoomScale )
        {
            mZoomOutOfBounds = true;
        }
        else
        {
            mZoomOutOfBounds = false;
        }

        // Also compute being out of scroll bounds here
        Vector2 currentPos = mNodeToScroll.Position;
        
        float minScrollX = MinScrollX;
        float maxScrollX = MaxScrollX;
        float minScrollY = MinScrollY;
        float maxScrollY = MaxScrollY;

        if( currentPos.x < minScrollX || currentPos.x > maxScrollX || currentPos.y < minScrollY || currentPos.y > maxScrollY )
        {
            mOutOfBounds = true;
        }
        else
        {
            mOutOfBounds = false;
        }
    }
    
    #endregion

    // Utility method to clamp the scroll pos to appropriate X and Y ranges
    public Vector2 ClampScrollPos( Vector2 scrollPos )
    {
    	// Clamps each axis into [Min, Max]. The max is read only when the value is not below the
    	// min, so a value under the min always ends at the min.
    	float minScrollX = MinScrollX;

        if( scrollPos.x < minScrollX )
        {
            scrollPos.x = minScrollX;
        }
        else
        {
	        float maxScrollX = MaxScrollX;
		
            if( scrollPos.x > maxScrollX )
            {
                scrollPos.x = maxScrollX;
            }
        }

        // Now check Y
        float minScrollY = MinScrollY;

        if( scrollPos.y < minScrollY )
        {
            scrollPos.y = minScrollY;
        }
        else
        {
	        float maxScrollY = MaxScrollY;
		
            if( scrollPos.y > maxScrollY )
            {
                scrollPos.y = maxScrollY;
            }
        }
        
        return scrollPos;
    }

    // --
    // Given a position in local coordinates, return the scroll position needed
    // to pu that pos in the center of the view
    // --
    public Vector2 GetScrollPositionForCentering( Vector2 pos, bool allowOutOfBounds, bool oppositeScale = false )
    {
        // Content at scale s shows content point p at Position + s * p, so a position of -s * p
        // brings p to this node's origin; for example, p (10, 20) at scale 2 gives (-20, -40).
        // oppositeScale flips the sign, and without allowOutOfBounds the result is clamped to the
        // scroll limits.
        if( mNodeToScroll == null )
        {
            return Vector2.zero;
        }
        
        // Scale!
        Vector2 scrollPos = -mNodeToScroll.Scale * pos;
        if( oppositeScale )
        {
            scrollPos *= -1.0f;
        }

        // If out of bounds isn't allowed, clamp to min and max scroll positions
        if( !allowOutOfBounds )
        {
            scrollPos = ClampScrollPos( scrollPos );
        }

        return scrollPos;
    }
    
    /// <summary>
    /// Subclass hooks. HandleUpdate reads mGliding to run or end the glide, so an override that
    /// skips these assignments leaves that flag unchanged.
    /// </summary>
    protected virtual void HandleGlideStart()
    {
        mGliding = true;
    }
    
    protected virtual void HandleGlideStop()
    {
        mGliding = false;
    }
}
