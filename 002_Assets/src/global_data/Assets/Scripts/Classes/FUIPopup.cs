using System;
using UnityEngine;

/// <summary>
/// 2015 UI GDC Popup
/// 
/// 2015 Popups have to be anchored to a target point
/// Rather than having a button turn into a popup, it can be anchored above or below.
/// 
/// Popups are also backlit with a shade behind them - so that elements on the popup are darker to increase readability.
/// 
/// To use this popup, call SetSquad or SetString and pass it a target object to anchor this to
/// 
/// This popup implements the IUIPopup interface.
/// 
/// </summary>
public class FUIPopup : FNode, IUIPopup
{
	/// <summary>
	/// Tint for hints that use this popup
	/// </summary>
	public static Color HintTint = new Color(0.5f, 0.7f, 0.5f, 0f);

	/// <summary>
	/// Desired size of the popup, in points
	/// All popups are standardized to the same size
	/// </summary>
	public static Vector2 DesiredSize = new Vector2(340f, 98f);
	public static Vector2 DesiredPointerSize = new Vector2(57f, 40F);
	public static Vector2 DesiredButtonSize = new Vector2(128f, 64f);

	/// <summary>
	/// Space in points between the left and RHS edges of the text and the dialog
	/// </summary>
	public static int SideMargin = 16;

	/// <summary>
	/// Space inbetween the title and the dialog's texbox
	/// </summary>
	public static int TitleMargin = 16;

	/// <summary>
	/// Space between the title's bottom edge and the middle of the two lines of text in the dialog
	/// </summary>
	public static int TitleDetailsMargin = 6;

	/// <summary>
	/// Space between the bottom of the main dialog and the middle of the first line of text in the dialog
	/// </summary>
	public static int DetailsMargin = 12;

	/// <summary>
	/// How many points + graphics image should be allowed around the edge of the screen
	/// </summary>
	public static int ScreenBuffer = 4;

	/// <summary>
	/// How many points the pointer is offset from the dots
	/// </summary>
	public static int PointerOffsetBottom = 17;
	public static int PointerOffsetTop = 21;

	public static int StringBufferSize = 48;
	
	public static int ResourceIconSize = 32;
	public static int ResourceIconMargin = 5;

	/// <summary>
	/// Modal popups have to be explicitly dismissed
	/// You can't just tap outside them to dismiss them
	/// </summary>
	protected FUICollider mScreenCollider;

	/// <summary>
	/// The entire dialog - used for transitioning etc
	/// </summary>
	protected FNode mDialog;

	/// <summary>
	/// Collider for the box vs the screen
	/// If the player taps on the darkened  background of the lightbox nothing will happen
	/// They must tap on the dialog box to dismiss it 
	/// </summary>
	protected FUICollider mDialogCollider;

	protected FSlicedSprite mBackground;
	protected FSprite mPointer;
	protected FLabel mTitle;
	protected FLabel mText;
	protected FSprite mResourceIcon;
	protected FLabel mResourceCount;
	protected FUIButton mButton;

	/// <summary>
	/// The squad this pop up is associated with - for screen position
	/// Can also be null
	/// </summary>
	protected FSquad mSquad;

	/// <summary>
	/// Node this popup is associated with - for screen position
	/// Can also be null
	/// </summary>
	protected FNode mNode;

	/// <summary>
	/// Time shown so far, in seconds
	/// </summary>
	protected float mTimer;

	/// <summary>
	/// Set once the timeout has started the transition out
	/// </summary>
	protected bool mTransitioningOut;

	protected float mTimeout = 5f;

	protected Vector2 mPointAtPosition = new Vector2(0f, 0f);

	protected bool mUsePointer = true;

	/// <summary>
	/// Current size of the popup, in points
	/// </summary>
	protected Vector2 mSize = Vector2.zero;

	/// <summary>
	/// Delegate for buttons on the popup
	/// In complex apps, please use something else for callbacks
	/// </summary>
	public event Action ButtonEvent;

	/// <summary>
	/// Gets the squad this popup was created by.
	/// </summary>
	public FSquad Squad { get { return mSquad; } }

	public FNode Node { get { return mNode; } }

	/// <summary>
	/// Number of seconds to show before transitioning out.
	/// </summary>
	public float Timeout
	{
		get { return mTimeout; }
		set { mTimeout = value; }
	}

	/// <summary>
	/// Whether to close automatically after the time is up.
	/// </summary>
	public bool DoTimeout
	{
		get;
		set;
	}

	/// <summary>
	/// Gets or sets a value indicating popup is transitioning in.
	/// </summary>
	public bool TransitioningIn
	{
		get;
		set;
	}

	/// <summary>
	/// Gets or sets a value indicating popup is transitioning out.
	/// </summary>
	public bool TransitioningOut
	{
		get;
		set;
	}

	/// <summary>
	/// If not null, tapping this node will auto dimiss this popup.
	/// </summary>
	public FNode DismissNode
	{
		get;
		set;
	}

	/// <summary>
	/// Force popup to fit on screen.
	/// </summary>
	public bool BoundToScreenOn
	{
		get;
		set;
	}

	/// <summary>
	/// Modal popup - rather than tapping outside of dialog to dismiss, select the button.
	/// </summary>
	public bool Modal
	{
		get;
		set;
	}

	/// <summary>
	/// When the user taps the screen to dismiss the popup, 
	/// it should flash the node its associated with green to let those know what
	/// the user is trying to close
	/// </summary>
	public bool FlashNode
	{
		get;
		set;
	}

	public FUICollider ScreenCollider
	{
		get { return mScreenCollider; }
	}
	
	/// <summary>
	/// Used by the HUD's popup manager to initialize a properly-sized dialog, though that size may be changed after construction.
	/// This should not be called by user code.
	/// </summary>
	public void Initialize()
	{
		Name = "Popup";

		TransitioningIn = false;
		TransitioningOut = false;
		DismissNode = null;
		DoTimeout = true;
		BoundToScreenOn = true;
		Modal = false;
		FlashNode = false;

		// Lays out every part, so the title, text, button and pointer all exist before the first
		// SetString. SetString then lays the popup out again at the size its content needs.
		Layout(DesiredSize.x, DesiredSize.y, 36.0f, 16.0f, true, true, true, true, false);
	}

	protected void Layout(float sizeX, float sizeY, float titleSizeY, float textSizeY, bool useTitle, 
	                      bool useText, bool useButton, bool usePointer, bool useResources)
	{
		mSize = new Vector2(sizeX, sizeY);

		AddSimpleConstraintX(sizeX, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, ScaleControls.Width);
		AddSimpleConstraintY(sizeY, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, ScaleControls.Width);

		// Layout can run more than once: existing children are reused and re-constrained. Parts a
		// call does not want are disposed and set to null, so a later call recreates them.
		if (mScreenCollider == null)
		{
			mScreenCollider = new FUICollider("PopupScreenCollider", false);
			mScreenCollider.SignalPress -= HandleScreenPress;
			mScreenCollider.SignalPress += HandleScreenPress;
		}
		mScreenCollider.SetSize (Mathf.FloorToInt (Futile.Screen.Width), Mathf.FloorToInt (Futile.Screen.Height));
		// Twice the screen size, centred on the popup, so the collider still reaches the far
		// screen edge when the popup sits at one edge.
		mScreenCollider.AddSimpleConstraintX(Futile.Screen.Width*2, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, ScaleControls.Width);
		mScreenCollider.AddSimpleConstraintY(Futile.Screen.Height*2, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, ScaleControls.Width);
		// Modal is read only here; setting it after the last Layout does not add or remove the
		// screen collider.
		if (Modal)
		{
			AddChild(mScreenCollider);
		}
		else
		{
			RemoveChild(mScreenCollider);
		}
		
		if (mDialog == null)
		{ 
			mDialog = new FNode(Name);
		}
		
		mDialog.AddSimpleConstraintX(sizeX, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, ScaleControls.Width);
		mDialog.AddSimpleConstraintY(sizeY, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, ScaleControls.Width);

		AddChild(mDialog);
		
		if (mDialogCollider == null)
		{ 
			mDialogCollider = new FUICollider("Popup", false);
			mDialogCollider.SignalPress -= HandlePress;
			
			mDialogCollider.SignalPress += HandlePress;
		}
		
		mDialogCollider.AddSimpleConstraintX(sizeX, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, ScaleControls.Width);

		if (usePointer)
		{
			// Adds the pointer height above and below the centre, so taps on the pointer count
			// whether it is drawn below or, once flipped, above the box.
			mDialogCollider.AddSimpleConstraintY(sizeY + DesiredPointerSize.y*2.0f, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, ScaleControls.Width);
		}
		else
		{
			mDialogCollider.AddSimpleConstraintY(sizeY, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, ScaleControls.Width);
		}
		mDialog.AddChild(mDialogCollider);
		
		if (mBackground == null)
		{
			mBackground = new FSlicedSprite("VectorBox03.png");
		}
		
		mBackground.AddSimpleConstraintX(sizeX, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, ScaleControls.Width);
		mBackground.AddSimpleConstraintY(sizeY, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, ScaleControls.Width);
		mDialog.AddChild(mBackground);
		
		mUsePointer = usePointer;
		if (mUsePointer)
		{
			if (mPointer == null)
			{
				mPointer = new FSprite("HintArrow.png");
			}

			mPointer.AddSimpleConstraintX(DesiredPointerSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, ScaleControls.Width); 
			SetBottomPointerConstraint();
			mDialog.AddChild(mPointer);
		}
		else if (mPointer != null)
		{
			TurnOffPointer ();
		}
	
		if (useTitle)
		{
			if (mTitle == null)
			{
				mTitle = new FLabel(FHUD.DefaultTitleFontStyle, string.Empty, 24);
				mTitle.Color = Color.white;
			}
			
			mTitle.AddSimpleConstraintX(sizeX, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, ScaleControls.Width);
			mTitle.AddSimpleConstraintY(30f, null, FNode.Sides.Top, FNode.Sides.Top, -8f, ScaleControls.Width);
			mDialog.AddChild(mTitle);
		}
		else if (mTitle != null)
		{
			mDialog.RemoveChild(mTitle);
			mTitle.Dispose();
			mTitle = null;
		}
		
		if (useText)
		{
			if (mText == null)
			{
				mText = new FLabel(FHUD.DefaultFontStyle, string.Empty, 16);
				// The text colour is fixed when the label is created, from the title text present
				// at that moment.
				if (useTitle && mTitle != null && FUtil.Valid(mTitle.Text))
				{
					mText.Color = FUtil.FromHex (Color, "cccccc");
				}
				else
				{
					mText.Color = Color.white;
				}
			}
			
			mText.AddSimpleConstraintX(sizeX, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, ScaleControls.Width);
			if (mTitle != null)
			{
				mText.AddSimpleConstraintY(20f, mTitle, FNode.Sides.Bottom, FNode.Sides.Top, 0, ScaleControls.Width);
			}
			else
			{
				mText.AddSimpleConstraintY(20f, null, FNode.Sides.CenterY, FNode.Sides.CenterY, -8, ScaleControls.Width);
			}
			mDialog.AddChild(mText);
		}
		else if (mText != null)
		{
			mDialog.RemoveChild(mText);
			mText.Dispose();
			mText = null;
		}
		
		if (useButton)
		{
			if (mButton == null)
			{
				mButton = new FUIButton("PopupButton");
				mButton.SetBackground("ButtonInternal.png", false);
				mButton.SetBackgroundColor(FUtil.FromHex (Color,"edd92d"));
				mButton.SetText(string.Empty, FHUD.DefaultStrokeFontStyle, 30, 14f);
				mButton.HandleRelease -= HandleButtonPress;  
				mButton.HandleRelease += HandleButtonPress;
			}
			
			// With text, the button hangs under the text. Without text, it hangs under the title,
			// right-aligned 16 points in.
			if (useText)
			{
				mButton.AddSimpleConstraintX(DesiredButtonSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, ScaleControls.Width);
				mButton.AddSimpleConstraintY(DesiredButtonSize.y, mText, FNode.Sides.Bottom, FNode.Sides.Top, -4, ScaleControls.Width);
			}
			else
			{
				mButton.AddSimpleConstraintX(DesiredButtonSize.x, null, FNode.Sides.Right, FNode.Sides.Right, -16, ScaleControls.Width);
				mButton.AddSimpleConstraintY(DesiredButtonSize.y, mTitle, FNode.Sides.Bottom, FNode.Sides.Top, -4, ScaleControls.Width);
			}
			mDialog.AddChild(mButton);
		}
		else if (mButton != null)
		{
			mDialog.RemoveChild(mButton);
			mButton.Dispose();
			mButton = null;
		}
		
		if (useResources && mSquad != null && mSquad.PVPMine && mSquad.PVPResource != null)
		{
			if (mResourceCount == null)
			{
				mResourceCount = new FLabel(FHUD.DefaultTitleFontStyle, string.Empty, 24);
				mResourceCount.Color = Color.white;
			}
			
			mResourceCount.Text = mSquad.PVPResourceAmount.ToString();
			mResourceCount.CreateTextQuads();
			
			if (mResourceIcon == null)
			{
				string iconName = mSquad.PVPResource.Icon;
				if (!iconName.EndsWith(".png"))  iconName += ".png";  // Sprite names need the .png extension
				mResourceIcon = new FSprite(iconName);
			}
			
			// For example, a count 40 points wide gives offsetX 77, putting the icon centre 38.5
			// points left of the dialog centre, with the count to its right.
			float offsetX = mResourceCount.TextWidth + ResourceIconSize + ResourceIconMargin;
			mResourceIcon.AddSimpleConstraintX((float)ResourceIconSize, null, FNode.Sides.CenterX, FNode.Sides.CenterX, -offsetX/2, ScaleControls.Width);
			mResourceIcon.AddSimpleConstraintY((float)ResourceIconSize, mText, FNode.Sides.Bottom, FNode.Sides.Top, -10, ScaleControls.Width);
			mDialog.AddChild(mResourceIcon);
			
			mResourceCount.AddSimpleConstraintX(mResourceCount.TextWidth, mResourceIcon, FNode.Sides.Right, FNode.Sides.Left, ResourceIconMargin, ScaleControls.Width);
			mResourceCount.AddSimpleConstraintY((float)ResourceIconSize, mResourceIcon, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, ScaleControls.Width);
			mDialog.AddChild(mResourceCount);
		}
		else
		{
			if (mResourceIcon != null)
			{
				mDialog.RemoveChild(mResourceIcon);
				mResourceIcon.Dispose();
			}
			mResourceIcon = null;
			
			if (mResourceCount != null)
			{
				mDialog.RemoveChild(mResourceCount);
				mResourceCount.Dispose();
			}
			mResourceCount = null;
		}
	}
	
	protected void SetBottomPointerConstraint()
	{
		mPointer.AddSimpleConstraintY(DesiredPointerSize.y, mBackground, FNode.Sides.Bottom, FNode.Sides.Top, 11.0f, ScaleControls.Width);
		mPointer.Rotation = 0.0f;
	}
	
	protected void SetTopPointerConstraint()
	{
		// The flipped pointer sits above the box for when the popup is placed below its target.
		mPointer.AddSimpleConstraintY(DesiredPointerSize.y, mBackground, FNode.Sides.Top, FNode.Sides.Bottom, -8, ScaleControls.Width);
		mPointer.Rotation = 180.0f;
	}
	
	protected void TurnOffPointer()
	{
		if (mPointer == null)
			return;
		
		mDialog.RemoveChild(mPointer);
		mPointer.Dispose();
		mPointer = null;
		mUsePointer = false;
	}
	
	protected void BoundToScreen(Vector2 verticalAlternate, bool forceTopPointer = false)
	{
		if (!BoundToScreenOn)
			return;

		// Check bounding to sides
		float minX = mDialog.Position.x - mExtents.width/2;
		float maxX = mDialog.Position.x + mExtents.width/2;
		
		bool changed = false;
		Vector2 position = mDialog.Position;
		if (minX < -Futile.Screen.HalfWidth)
		{
			// For example, with a half width of 160 and minX at -200, the popup moves right by 44
			// points. The pointer moves left by the same amount, so it still points at the target.
			float delta = -Futile.Screen.HalfWidth - minX + ScreenBuffer;
			position.x += delta;
			
			if (mUsePointer)
			{
				mPointer.AddSimpleConstraintX(DesiredPointerSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, -delta, ScaleControls.Width);
			}
			
			changed = true;
		}
		else if (maxX > Futile.Screen.HalfWidth)
		{
			float delta = maxX - Futile.Screen.HalfWidth + ScreenBuffer;
			position.x -= delta;
			
			if (mUsePointer)
			{
				mPointer.AddSimpleConstraintX(DesiredPointerSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, delta, ScaleControls.Width);
			}
			
			changed = true;
		}
		
		// Check bounding to top/bottom
		float maxY = mDialog.Position.y + mExtents.height/2;
		// When the top would leave the screen, or when forced, the popup moves below the target to
		// the alternate height and the pointer flips.
		if (maxY > Futile.Screen.HalfHeight || forceTopPointer)
		{
			position.y = verticalAlternate.y;
			
			if (mUsePointer)
			{
				SetTopPointerConstraint();
			}
			
			changed = true;
		}
		
		if (changed)
		{
			if (mUsePointer)
			{
				mPointer.HandleResize();
			}
			
			mDialog.Position = position;
		}		
	}
	
	
	public override void HandleAddedToStage()
	{ 
		base.HandleAddedToStage();
		
		Futile.Instance.SignalUpdate -= HandleUpdate;
		Futile.Instance.SignalUpdate += HandleUpdate;
		
		// Plays the grow-in every time the popup is added to the stage.
		TransitionIn();
	}

	public override void HandleRemovedFromStage()
	{ 
		base.HandleRemovedFromStage();
		
		Futile.Instance.SignalUpdate -= HandleUpdate;
	}
	
	protected override void HandleUpdate()
	{
		base.HandleUpdate ();
		
		// The timeout runs only while no DismissNode is set and DoTimeout is on. The field stops
		// the timer from calling TransitionOut again on later frames.
		if (!mTransitioningOut && DismissNode == null && DoTimeout)
		{
			mTimer += Time.deltaTime;
			if (mTimer >= mTimeout)
			{
				mTransitioningOut = true;
				TransitionOut();
			}
		}
	}
	
	public void TransitionIn()
	{
		if (mDialog == null)
			return;
		
		// Hide the dialog temporarily
		mDialog.Alpha = 0.0f;
		mDialog.ScaleX = 0.0f;
		
		// Grow/fall into our desired size and shape
		float duration = 0.2f;
		
		FNodeActionSpawn spawn = new FNodeActionSpawn( new FNodeAction[] {
			new FNodeActionTweenPropertyToFloat(duration, "Alpha", 1.0f, GoEaseType.BackOut),
			new FNodeActionTweenPropertyToFloat(duration, "ScaleX", 1.0f, GoEaseType.BackOut)
		});
		
		FNodeActionSequence sequence = new FNodeActionSequence ( new FNodeAction[] { 
			spawn,
			new FNodeActionCallMethod(OnCompleteTransitionIn, true)
		});
		
		mDialog.AddAction(sequence);
		
		TransitioningIn = true;
	}
	
	protected void OnCompleteTransitionIn()
	{
		TransitioningIn = false;
	}
	
	public void TransitionOut()
	{
		if (mDialog == null)
			return;
		
		if (TransitioningOut == true)
			return;
		
		// Stops any Go tweens on the dialog, such as a running Flash, before fading out.
		Go.killAllAbstractTweensWithTarget(mDialog);	
		Go.to (mDialog, 0.1f, new GoTweenConfig()
		       .floatProp("Alpha", 0.0f)
		       .floatProp("ScaleX", 0.0f)
		       .onComplete(OnCompleteTransitionOut)
		       );
		
		TransitioningOut = true;
	}
	
	protected void OnCompleteTransitionOut(AbstractGoTween tween)
	{
		// The popup leaves the HUD list and its container only once the fade-out ends. Leaving the
		// stage then drops the update handler.
		TransitioningOut = false;
		
		FApp.HUD.RemovePopup(this);
		
		RemoveFromContainer();
	}
	
	/// <summary>
	/// Sets the squad - if used squad point will use the center of the top
	/// Squad pass through to auto fill additional data
	/// </summary>
	public bool SetSquad(FSquad squad, string title, string text, string buttonText, bool usePointer, bool forceTopPointer = false)
	{
		// A null squad, or one without a Type, returns false and leaves the popup unchanged.
		if (squad == null || squad.Type == null)
		{
			return false;
		}
		
		mSquad = squad;
		mNode = null;
		 // A squad gives one screen point, so the above and below anchors are the same.
		 return SetString(mSquad.ScreenPosition, mSquad.ScreenPosition, title, text, buttonText, usePointer, forceTopPointer);
	}

	/// <summary>
	/// Sets the string (title:text).
	/// </summary>
	public bool SetString(FNode node, bool allowReposition, Vector2 offset, string title, string text, string buttonText, bool usePointer, bool forceTopPointer = false)
	{
		Vector2 pointAtPos, pointAtPos2;
		// Without a node, the offset is used directly as the position to point at.
		if (node == null)
		{
			pointAtPos = offset;
			pointAtPos2 = offset;
		}
		else if (mContainer == null)
		{
			float height = 0f;
			if (node.HasExtents)
			{
				// Half the node's height, so the popup points at its top edge, and the alternate
				// below position points at its bottom edge.
				height = node.Extents.height/2;
			}
			
			pointAtPos = node.LocalToGlobal(new Vector2(offset.x, offset.y + height));
			pointAtPos2 = node.LocalToGlobal(new Vector2(offset.x, offset.y - height));
		}
		else
		{
			float height = 0f;
			if (node.HasExtents)
			{
				height = node.Extents.height/2;
			}
			
			// Once the popup is in a container, positions are taken in that container's space
			// instead of global space.
			pointAtPos = mContainer.LocalToLocal(node, new Vector2(offset.x, offset.y + height));
			pointAtPos2 = mContainer.LocalToLocal(node, new Vector2(offset.x, offset.y - height));
		}

		mNode = node;

		return SetString(pointAtPos, pointAtPos2, title, text, buttonText, usePointer, forceTopPointer);
	}

	/// <summary>
	/// Sets the string with the given point.
	/// </summary>
	public bool SetString(Vector2 pointAtPosition, Vector2 pointAtPosition2, string title, string text, string buttonText, bool usePointer, bool forceTopPointer = false)
	{
		// Figure out how big the dialog needs to be to fit the text
		float width = 0;
		float titleHeight = 0;
		float textHeight = 0;
		float height = 0;
		
		// Calculate how big/wide everything is going to be
		if (FUtil.Valid(title))
		{
			// Requires mTitle from an earlier Layout that used a title, as Initialize does. The
			// same holds for mText and mButton below.
			mTitle.Text = title;
			mTitle.CreateTextQuads();
			if (mTitle.TextWidth > width)
			{
				width = mTitle.TextWidth;
			}
			
			height += mTitle.TextHeight;
			titleHeight = mTitle.TextHeight;
		}
		
		if (FUtil.Valid(text))
		{
			mText.Text = text;
			mText.CreateTextQuads();
			if (mText.TextWidth > width)
			{
				width = mText.TextWidth;
			}
			
			height += mText.TextHeight;
			textHeight = mText.TextHeight;
		}
		
		if (FUtil.Valid(buttonText))
		{
			mButton.SetText (buttonText);
			
			if (DesiredButtonSize.x > width)
			{
				width = DesiredButtonSize.x;
			}
			
			height += DesiredButtonSize.y;
		}
		
		// Check resource component
		bool hasResources = mSquad != null && mSquad.PVPMine && mSquad.PVPResource != null;
		if(hasResources) 
		{
			// Room for the resource row, which also needs a width of at least 120 points.
			height += 42;
			if(width < 120) width = 120;
		}
		
		// Adjust for side margins
		width += 2 * SideMargin;
		
		if (FUtil.Valid(title))
		{
			// With a title, the vertical margins add 16 + 6 + 12 = 34 points. Without one, they
			// add 24.
			height += TitleMargin + TitleDetailsMargin + DetailsMargin;
		}
		else
		{
			height += 2 * DetailsMargin; // Use 2 * because we need more space if there's no title
		}
		
		Layout(width, height, titleHeight, textHeight, FUtil.Valid(title), FUtil.Valid(text), FUtil.Valid(buttonText), usePointer, hasResources);

		// Refreshes the extents before BoundToScreen reads them.
		HandleResize();
		
		// Place it at the desired location
		mPointAtPosition = pointAtPosition;
		mUsePointer = usePointer;
		
		Vector2 newPos = mPointAtPosition;
		// Puts the box's bottom edge on the target, raised by PointerOffsetBottom when a pointer
		// is shown. For example, a height of 98 puts the centre 49 + 17 points above the target.
		newPos.y += mSize.y/2;

		
		if (usePointer)
		{
			newPos.y += PointerOffsetBottom;
		}
		
		mDialog.Position = newPos;
		
		Vector2 altPos = pointAtPosition2;
		// The fallback position below the second point, used by BoundToScreen when the box does
		// not fit above.
		altPos.y -= mSize.y/2;

		if (usePointer)
		{
			altPos.y -= PointerOffsetTop;
		}
		
		BoundToScreen(altPos, forceTopPointer);

		return true;
	}
	
	protected void HandleScreenPress(FUICollider collider, FTouch touch)
	{
		// The screen collider is a child only when the popup is modal, and modal taps outside only
		// flash.
		if (Modal)
		{
			Flash ();
		}
	}
	
	protected void HandlePress(FUICollider collider, FTouch touch)
	{
		if (Modal)
		{
			Flash ();
		}
		else
		{
			// A non-modal popup closes on a tap on its own box.
			TransitionOut ();
		}
	}

	protected void Flash()
	{
		// don't flash if not initialized or if the popup is closing (mDialog could have been set to null)
		if((mDialog == null) || !mDialog.OnStage)
			return;
		
		// Show something it was rejected
		mDialog.AdditiveTintColor = new Color(0,0,0,0);
		Go.killAllTweensWithTarget(mDialog);		
		GoTween flash = new GoTween(mDialog, 0.15f, new GoTweenConfig()
		                            .colorProp("AdditiveTintColor", FUIPopup.HintTint)
		                            .setIterations(6, GoLoopType.PingPong)
		                            );
		Go.addTween(flash);

		// Also flashes the anchor node, so the user can see which popup they are trying to close.
		if (FlashNode && mNode != null)
		{
			mNode.AdditiveTintColor = new Color(0,0,0,0);
			Go.killAllTweensWithTarget(mNode);	
			GoTween flashObject = new GoTween(mNode, 0.15f, new GoTweenConfig()
		                            .colorProp("AdditiveTintColor", FUIPopup.HintTint)
		                            .setIterations(6, GoLoopType.PingPong)
		                            );
			Go.addTween(flashObject);
		}
	}

	/// <summary>
	/// Handles the button press.
	/// </summary>
	protected void HandleButtonPress(FUIButton button, FTouch touch)
	{
		if (ButtonEvent != null)
		{
			// Listeners run before the fade-out starts, while the popup is still on the HUD.
			ButtonEvent();
		}

		TransitionOut();
	}
}

/// <summary>
/// FUIProgressBar point 
/// Used to specify a marker in the FUIProgressBar
/// </summary>
public class FUIProgressBarPoint
{
	public float Percentage;
	public Color Color;

	public FUIProgressBarPoint()
	{
		Percentage = 0;
		Color = Color.white;
	}

	public FUIProgressBarPoint(float percentage, Color color)
	{
		Percentage = percentage;
		Color = color;
	}
}
