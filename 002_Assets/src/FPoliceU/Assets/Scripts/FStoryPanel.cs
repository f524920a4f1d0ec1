/*
 * Drives a queue of story events through one of two sliding layouts: a speech layout with a side
 * portrait, name label and a speech bubble sized to the text, or a picture layout with a framed
 * image and text. Callers queue events, and the front of the queue is the one on screen. It
 * advances when its duration runs out in the per-frame update, or when a tap on the background
 * collider passes the dismissal checks. Each advance moves the front event into a completed
 * history, then shows the next event or reports completion through the registered callback. Init
 * must run before the show and animation methods, because they use the child nodes it creates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is a generalized story panel.  It handles the speech bubbles used in storyboard tutorials as well as the
/// pictures used in comic book panels.
/// </summary>
public class FStoryPanel : FNode
{
   /// <summary>
   /// Tracks which slide tween is running. Both panels' sequences write this one value, and
   /// CanDismissStory refuses taps while it is AnimOut.
   /// </summary>
   public enum AnimStates : int
   {
      None = 0,
      AnimIn,
      AnimOut
   };

   /// <summary>
   /// Called by EndCurrentDisplay once the queue empties. The handler chooses whether the panel
   /// slides out, or instead stays put and has its main panel snapped closed after the given delay.
   /// When no handler is registered, the defaults are slide out and a zero delay.
   /// </summary>
   public delegate void StoryEventsCompleteFunc( out bool needStoryPanelAnimOut, out float hideStoryPanelDelayTime );
   /// <summary>
   /// Invoked from AnimOutComplete at the end of the main panel's slide-out sequence in
   /// StartAnimOut. It does not fire for the layout swaps between main and picture panels.
   /// </summary>
   public delegate void StoryPanelAnimOutCompleteFunc();

   #region Private Properties

   // Layout
   protected const string cBackgroundSpriteName = "WhiteSquare.png";
   protected const string cTitleBackgroundSpriteName = "StoryPanel_NarrationBubble.png";
   /// <summary>
   /// Pixel sizes and offsets for the layout constraints. The Left/Right pairs are chosen by the
   /// story event's character side.
   /// </summary>
   protected Vector2 cTitleBackgroundSize = new Vector2( 202.0f, 28.0f );
   protected Vector2 cHeroPortraitContainerSize = new Vector2( 256.0f, 512.0f );
   protected Vector2 cHeroPortraitSize = new Vector2( 256.0f, 512.0f );
   /// <summary>
   /// The container is 256 wide and sits 28 in from the left, so a left-side portrait spans x 28 to
   /// 284. The default text inset for that side (320) starts just past it.
   /// </summary>
   protected Vector2 cHeroPortraitContainerLeftOffset = new Vector2( 28.0f, 10.0f );
   protected Vector2 cHeroPortraitContainerRightOffset = new Vector2( -28.0f, 10.0f );
   protected Vector2 cCharacterNameSize = new Vector2( 160.0f, 28.0f );
   protected Vector2 cCharacterNameLeftOffset = new Vector2( 0.0f, -10.0f );
   protected Vector2 cCharacterNameRightOffset = new Vector2( 0.0f, -10.0f );
   protected Vector2 cSpeechBubbleBorderSize = new Vector2( 64.0f, 30.0f );
   protected Vector2 cSpeechBubbleLeftOffset = new Vector2( -20.0f, -15.0f );
   protected Vector2 cSpeechBubbleRightOffset = new Vector2( -35.0f, -15.0f );
   /// <summary>
   /// Insets for the speech text when the character stands on the right. Here x is the gap from the
   /// left edge and y is the offset from the right edge, negative meaning inward. A 1024-wide panel
   /// leaves 1024 - 35 - 280 = 709 for text.
   /// </summary>
   protected static Vector2 cDefaultSpeechTextLeftHorizOffsets = new Vector2( 35.0f, -280.0f );
   /// <summary>
   /// Insets used when the character stands on the left, which puts the text to the right of the
   /// portrait. A 1024-wide panel leaves 1024 - 320 - 34 = 670.
   /// </summary>
   protected static Vector2 cDefaultSpeechTextRightHorizOffsets = new Vector2( 320.0f, -34.0f );
   public static float cStoryPanelHeight = 530.0f;
   protected const float cTitleFontSize = 16.0f;
   protected const float cSpeechTextVertOffset = 40.0f;
   /// <summary>
   /// These working copies start from the static defaults. AdjustTextBorders widens them and
   /// ResetTextBorders restores them. Vector2 is a struct, so editing these never changes the
   /// defaults.
   /// </summary>
   protected Vector2 mSpeechTextLeftHorizOffsets = cDefaultSpeechTextLeftHorizOffsets;
   protected Vector2 mSpeechTextRightHorizOffsets = cDefaultSpeechTextRightHorizOffsets;
   protected const float cSpeechFontSize = 24.0f;
   protected string cSpeechFontName = FHUD.DefaultFontStyle;
   protected const float cTapAnywhereOffsetY = 10.0f;
   protected Vector2 cTapAnywhereTextSize = new Vector2( 290.0f, 20.0f );
   protected const float cTapAnywhereFontSize = 14.0f;
   protected Vector2 cMaxPictureSize = new Vector2( 495.0f, 495.0f );
   /// <summary>
   /// Vertical offset of the comic picture from the picture speech label.
   /// </summary>
   protected static float cPictureYOffset = -5.0f;

   // Animation
   protected const float cAnimTime = 0.4f;

   // Main Panel (With Speech)
   protected FNode mMainPanel = null;
   /// <summary>
   /// Black sprite and collider spanning the whole parent. Taps on the collider go to HandlePress,
   /// which is the only way a user dismisses a story here.
   /// </summary>
   protected FSprite mBackground = null;
   protected FUICollider mBackgroundCollider = null;
   /// <summary>
   /// Clips its portrait to its own extents. It is moved between mMainPanel and mPictureBackground
   /// depending on which layout is showing.
   /// </summary>
   protected FNode mHeroPortraitContainer = null;
   protected FSprite mHeroPortrait = null;
   protected FLabel mCharacterNameText = null;
   /// <summary>
   /// Sliced sprite that ShowPanelNormal resizes to the measured text plus cSpeechBubbleBorderSize
   /// on each show. It is flipped horizontally for left-side characters.
   /// </summary>
   protected FSlicedSprite mSpeechBubble = null;
   protected FLabel mSpeechText = null;
   protected FLabel mTapAnywhereText = null;

   // Picture Panel
   protected FNode mPicturePanel = null;
   protected FSlicedSprite mPictureBackground = null;
   protected FLabel mPictureTitle = null;
   protected FSprite mPictureHeroPortrait = null;
   protected FLabel mPictureSpeechText = null;
   protected FSprite mPicture = null;
   protected FSlicedSprite mPictureBorder = null;

   // Next button to the picture panel
   protected FUIButton mNextButton = null;

   // Dismiss by user prompt
   protected const float   cDefaultVisibleDuration  = 0.0f;
   /// <summary>
   /// Taps are ignored until an event has been visible for this many seconds, as checked in
   /// IsShownMinimumTime.
   /// </summary>
   protected const float   cMinimumTimeToShowStory  = 0.5f;
   /// <summary>
   /// While true, HandleUpdate adds frame time to mVisibilityTimer. The show and anim-in methods
   /// restart it, and the slide-out methods stop it.
   /// </summary>
   protected    bool       mCheckVisibilityTimer    = false;
   protected    float      mVisibilityTimer         = 0.0f;
   /// <summary>
   /// Seconds an event stays before it advances on its own. A value of zero, or anything not above
   /// FUtil.Epsilon, means the event waits for a tap.
   /// </summary>
   protected    float      mVisibilityDuration      = 0.0f;
   /// <summary>
   /// Set true only when a tap dismissed the current event. The timer and programmatic completion
   /// paths set it false.
   /// </summary>
   protected    bool       mLastStoryDismissedByUser = false;

   // Data
   protected List<FStoryEvent> mQueuedEvents = new List<FStoryEvent>();
   /// <summary>
   /// History in completion order. CompletedEventsCount and IsStoryEventComplete read it, and only
   /// ClearStoryEventHistory empties it.
   /// </summary>
   protected List<FStoryEvent> mCompletedEvents = new List<FStoryEvent>();

   // Callbacks
   protected StoryEventsCompleteFunc mStoryEventsCompleteFunc = null;
   protected StoryPanelAnimOutCompleteFunc mStoryPanelAnimOutCompleteFunc = null;

   #endregion

   #region Properties

   /// <summary>
   /// Set to AnimIn or AnimOut by the first step of each tween sequence and back to None by the
   /// step after the tween. RemoveAnimActions also forces it to None.
   /// </summary>
   public AnimStates AnimState { get; set; }

   /// <summary>
   /// Retrieves the number of completed story events.  We use this to look at which parts of the Tutorial we've completed.
   /// </summary>
   public int CompletedEventsCount
   {
      get
      {
         // After TryToDismissStoryByUser advances, Count - 1 is the index of the event just
         // dismissed.
         return mCompletedEvents.Count;
      }
   }

   #endregion

   public FStoryPanel()
   {
      // No tween is running until Init and a queued event start one.
      AnimState = AnimStates.None;
   }

   #region Interface

   /// <summary>
   /// Initialize the panel with the callback function to be invoked when the 
   /// story events are completed.
   /// </summary>
   public void Init( StoryEventsCompleteFunc storyEventsCompleteFunc, StoryPanelAnimOutCompleteFunc animCompleteFunc )
   {
      // Register callback.
      mStoryEventsCompleteFunc = storyEventsCompleteFunc;
      // Each child node is created only the first time Init runs. The constraint, AddChild and
      // InitPos calls run on every call, so repeat calls reuse the same nodes.
      mStoryPanelAnimOutCompleteFunc = animCompleteFunc;

      // Create the main story panel and constraints.
      if ( mMainPanel == null )
      {
         mMainPanel = new FNode( "MainStoryPanel" );
      }
      // The main panel is added before the picture panel, so it comes first in this node's child
      // order.
      AddChild( mMainPanel );

      // Background panel.
      if ( mBackground == null )
      {
         mBackground = new FSprite( cBackgroundSpriteName );
         mBackground.Color = Color.black;          // Make it solid black (Sprite is grayscale).
      }
      // Zero insets on all four sides with no relative node stretch the background to its parent's
      // full extents.
      mBackground.AddConstraint( Sides.Left, null, Sides.Left, 0.0f, ScaleControls.DownOnly );
      mBackground.AddConstraint( Sides.Right, null, Sides.Right, 0.0f, ScaleControls.DownOnly );
      mBackground.AddConstraint( Sides.Top, null, Sides.Top, 0.0f, ScaleControls.DownOnly );
      mBackground.AddConstraint( Sides.Bottom, null, Sides.Bottom, 0.0f, ScaleControls.DownOnly );

      // Create the background collider so the HUD catches and eats the touches here.
      // This is important because for touch order priority missile launch is last which means it will get
      // a chance for all the missile buttons to grab a touch FIRST. This eats it by grabbing it first because 
      // it enables on top of the missile launch HUD which thinks it's the owner of the touch afterwards.
      if ( mBackgroundCollider == null )
      {
         mBackgroundCollider = new FUICollider( "StoryPanelBackgroundCollider", false );
         // Removing the handler before adding it keeps a single subscription if this block ever
         // runs again on the same collider.
         mBackgroundCollider.SignalPress -= new Action<FUICollider,FTouch>( HandlePress );
         mBackgroundCollider.SignalPress += new Action<FUICollider,FTouch>( HandlePress );
      }
      mBackgroundCollider.AddConstraint( Sides.Left, null, Sides.Left, 0.0f, ScaleControls.DownOnly );
      mBackgroundCollider.AddConstraint( Sides.Right, null, Sides.Right, 0.0f, ScaleControls.DownOnly );
      mBackgroundCollider.AddConstraint( Sides.Top, null, Sides.Top, 0.0f, ScaleControls.DownOnly );
      mBackgroundCollider.AddConstraint( Sides.Bottom, null, Sides.Bottom, 0.0f, ScaleControls.DownOnly );
      mBackground.AddChild( mBackgroundCollider );

      // Hero portrait.
      if ( mHeroPortraitContainer == null )
      {
         mHeroPortraitContainer = new FNode( "HeroPortraitContainer" );
         // Clipping trims the 256x512 portrait to the container's bounds.
         mHeroPortraitContainer.ClipToExtents = true;
      }
      mHeroPortraitContainer.AddSimpleConstraintX(
               cHeroPortraitContainerSize.x, Sides.Left, Sides.Left, cHeroPortraitContainerLeftOffset.x, ScaleControls.DownOnly );
      mHeroPortraitContainer.AddSimpleConstraintY(
               cHeroPortraitContainerSize.y, Sides.Bottom, Sides.Bottom, cHeroPortraitContainerLeftOffset.y, ScaleControls.DownOnly );
      mMainPanel.AddChild( mHeroPortraitContainer );
      
      if ( mHeroPortrait == null )
      {
         // Starts with the fallback portrait. ShowPanelWithPicture and ShowPanelNormal swap in the
         // event's character sprite.
         mHeroPortrait = new FSprite( GetCharacterPortraitName( string.Empty ) );
      }
      // Default placement of the portrait inside its container. ShowPanelNormal later re-anchors
      // it to the container's left or right edge depending on the character side.
      mHeroPortrait.AddSimpleConstraintX( cHeroPortraitSize.x, Sides.Left, Sides.Left, 0.0f, ScaleControls.DownOnly );
      mHeroPortrait.AddSimpleConstraintY( cHeroPortraitSize.y, Sides.Top, Sides.Top, 0.0f, ScaleControls.DownOnly );
      mHeroPortraitContainer.AddChild( mHeroPortrait );

      // Character name
      if ( mCharacterNameText == null )
      {
         mCharacterNameText = new FLabel( cSpeechFontName, string.Empty, cSpeechFontSize );
         mCharacterNameText.JustificationX = Sides.Center;
         mCharacterNameText.JustificationY = Sides.Top;
         mCharacterNameText.Color = Color.white;
         mCharacterNameText.Wrap = true;
      }
      mCharacterNameText.AddSimpleConstraintX( cCharacterNameSize.x, null,
                                               Sides.Left, Sides.Left, cCharacterNameLeftOffset.x, ScaleControls.DownOnly);
      mCharacterNameText.AddSimpleConstraintY( cCharacterNameSize.y, null,
                                               Sides.Top, Sides.Top, cCharacterNameLeftOffset.y, ScaleControls.DownOnly);

      // Speech bubble
      if ( mSpeechBubble == null )
      {
         mSpeechBubble = new FSlicedSprite( "ObjPanelTextBubble02.png", -1.0f );
      }
      // Placeholder 100x100 bubble at the left-character position: x = 320 - 35 = 285 and y = 40 -
      // 15 = 25. ShowPanelNormal replaces both size and position once real text is known.
      mSpeechBubble.AddSimpleConstraintX(
               100.0f, null, Sides.Left, Sides.Left, mSpeechTextRightHorizOffsets.x + cSpeechBubbleRightOffset.x,
               ScaleControls.DownOnly );
      mSpeechBubble.AddSimpleConstraintY(
               100.0f, null, Sides.Bottom, Sides.Bottom, cSpeechTextVertOffset + cSpeechBubbleRightOffset.y, ScaleControls.DownOnly );
      mMainPanel.AddChild( mSpeechBubble );

      // Create the picture panel and constraints.
      if ( mPicturePanel == null )
      {
         mPicturePanel = new FNode( "PicturePanel" );
      }
      AddChild( mPicturePanel );

      // Main background rectangle so you can see the silhouette of the panel.
      if ( mPictureBackground == null )
      {
         mPictureBackground = new FSlicedSprite( "PictureBackground", "VectorBox06.png", -1.0f );
      }
      // The frame takes 94% of the screen in each direction, centred horizontally and raised by
      // cTapAnywhereOffsetY (10).
      mPictureBackground.AddSimpleConstraintX(
               Futile.Screen.Width * 0.94f, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.DownOnly );
      mPictureBackground.AddSimpleConstraintY(
               Futile.Screen.Height * 0.94f, null, Sides.Middle, Sides.Middle, cTapAnywhereOffsetY, ScaleControls.DownOnly );
      mPicturePanel.AddChild( mPictureBackground );

      // Title text.
      if ( mPictureTitle == null )
      {
         mPictureTitle = new FLabel( "PictureTitle",
                                     FHUD.DefaultTitleFontStyle,
                                     FLoc.GetString( "Tutorial" ),
                                     36.0f );
      }
      mPictureTitle.AddConstraint( Sides.Left, null, Sides.Left, 20.0f, ScaleControls.DownOnly );
      mPictureTitle.AddConstraint( Sides.Right, null, Sides.Right, -20.0f, ScaleControls.DownOnly );
      // A 46-high title band, 20 below the frame's top and inset 20 from each side.
      mPictureTitle.AddSimpleConstraintY( 46.0f, null, Sides.Top, Sides.Top, -20.0f, ScaleControls.DownOnly );
      mPictureBackground.AddChild( mPictureTitle );

      // Speech text.
      if ( mPictureSpeechText == null )
      {
         mPictureSpeechText = new FLabel( cSpeechFontName, "Speech goes here", cSpeechFontSize );
         mPictureSpeechText.ClipAndWrap( true );
      }
      mPictureSpeechText.AddConstraint( Sides.Left, null, Sides.Left, cSpeechTextVertOffset, ScaleControls.DownOnly );
      mPictureSpeechText.AddConstraint( Sides.Right, null, Sides.Right, -40.0f, ScaleControls.DownOnly );
      // The speech label is placed relative to the title label, so text sits under the title.
      mPictureSpeechText.AddSimpleConstraintY( 100.0f, mPictureTitle, Sides.Bottom, Sides.Top, -5.0f, ScaleControls.DownOnly );
      mPictureBackground.AddChild( mPictureSpeechText );

      // Comic Panel Picture
      if ( mPicture == null )
      {
         mPicture = new FSprite( "StoryPanelPicture", "BruteFireHeroPortrait.png" );
      }
      // The picture is at most 495 square, aligned against the speech label's right edge less 60,
      // and placed vertically against that label.
      mPicture.AddSimpleConstraintX( cMaxPictureSize.x, mPictureSpeechText, Sides.Right, Sides.Right, -60.0f, ScaleControls.DownOnly );
      mPicture.AddSimpleConstraintY( cMaxPictureSize.y, mPictureSpeechText,
                                     Sides.Bottom, Sides.Top, cPictureYOffset, ScaleControls.DownOnly );
      mPictureBackground.AddChild( mPicture );

      // Comic Panel Picture Border
      if ( mPictureBorder == null )
      {
         mPictureBorder = new FSlicedSprite( "PictureBorder", "BorderGold1.png", -1.0f );
      }
      // The border is 5 larger than the maximum picture size and centred on the picture, so it
      // frames it whatever sprite is set.
      mPictureBorder.AddSimpleConstraintX( cMaxPictureSize.x + 5.0f, mPicture, Sides.Center, Sides.Center, 0.0f, ScaleControls.DownOnly );
      mPictureBorder.AddSimpleConstraintY( cMaxPictureSize.y + 5.0f, mPicture, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.DownOnly );
      mPictureBackground.AddChild( mPictureBorder );

      // Next button
      if ( mNextButton == null )
      {
         mNextButton = new FUIButton( "TutorialNextDummy" );
         mNextButton.SetBackground( FHUD.DefaultButtonBGImage, true );
         mNextButton.SetText( FLoc.GetString( "NextButton" ),
                              FHUD.DefaultButtonFontStyle, cSpeechFontSize, cTapAnywhereFontSize );
      
         // Don't actually need any colliders because we use the background from closing the panel now.
         mNextButton.Collider.Enabled = false;
      }
      mNextButton.AddSimpleConstraintX( 200.0f, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.DownOnly );
      // A 200x72 button anchored near the frame's vertical middle.
      mNextButton.AddSimpleConstraintY( 72.0f, null, Sides.Bottom, Sides.Middle, 5.0f, ScaleControls.DownOnly );
      mPictureBackground.AddChild( mNextButton );
      
      // Speech text (must get created after hero and bubble images so that it's on top)
      if ( mSpeechText == null )
      {
         // Created after the portrait container and bubble were added to mMainPanel. Adding it to
         // the panel after them keeps the text drawn above the bubble.
         mSpeechText = new FLabel( cSpeechFontName, string.Empty, cSpeechFontSize );
         mSpeechText.JustificationX = Sides.Left;
         mSpeechText.JustificationY = Sides.Bottom;
         mSpeechText.Color = FUtil.FromHex( Color, "352110" );
         mSpeechText.Wrap = true;
      }
      // Initial insets for a left-side character. ShowPanelNormal re-applies the insets for the
      // actual side on every show.
      mSpeechText.AddConstraint( Sides.Left, null, Sides.Left, mSpeechTextRightHorizOffsets.x, ScaleControls.DownOnly );
      mSpeechText.AddConstraint( Sides.Right, null, Sides.Right, mSpeechTextRightHorizOffsets.y, ScaleControls.DownOnly );
      mSpeechText.AddSimpleConstraintY( 100.0f, null, Sides.Bottom, Sides.Bottom, cSpeechTextVertOffset, ScaleControls.DownOnly );
      mMainPanel.AddChild( mSpeechText );
      
      // Tap wherever to close text.
      if ( mTapAnywhereText == null )
      {
         mTapAnywhereText = new FLabel( FHUD.DefaultFontStyle,
                                        FLoc.GetString( "StoryPanel.TapAnywhere" ),
                                        cTapAnywhereFontSize );
         mTapAnywhereText.JustificationX = Sides.Center;
         mTapAnywhereText.JustificationY = Sides.Middle;
         mTapAnywhereText.Color = Color.white;
         mTapAnywhereText.Wrap = false;
      }
      mTapAnywhereText.AddSimpleConstraintX( cTapAnywhereTextSize.x, null,
                                             Sides.Center, Sides.Center, 0.0f, ScaleControls.DownOnly );
      mTapAnywhereText.AddSimpleConstraintY( cTapAnywhereTextSize.y, null,
                                             Sides.Bottom, Sides.Bottom, cTapAnywhereOffsetY, ScaleControls.DownOnly );

      // Sizes and places both panels at the closed position and stops any tween, so a
      // re-initialised panel starts hidden below its area.
      InitPos();

      // No event is showing yet, so the visibility timer starts stopped.
      mCheckVisibilityTimer = false;
      mVisibilityTimer = 0.0f;
   }

   /// <summary>
   /// Initialize the position of the panel.
   /// </summary>
   public void InitPos()
   {
      // Runs only after Init has created both panels. Calls made before that do nothing.
      if ( mMainPanel == null || mPicturePanel == null )
      {
         return;
      }

      // Purge whatever action we're on.
      mMainPanel.StopAllActions( false );
      // Stopping tweens first keeps a running slide from moving the panels after they are snapped
      // closed below.
      mPicturePanel.StopAllActions( false );

      // Get the extents of this node.
      float lWidth = Width;
      float lHeight = Height;
      if ( HasExtents )
      {
         // Explicit extents take priority over Width and Height when this node has them.
         lWidth = Extents.width;
         lHeight = Extents.height;
      }
      Vector2 rNewSize = new Vector2( lWidth, lHeight );

      // Get the position for this node.
      Vector2 lPos = CalculatePanelPos( false );

      bool resizeChildren = false;
      // Children are re-laid out only when a panel had no extents or its size changed. For
      // example, a repeat call with the same 1024x530 size skips ResizeChildren.
      if ( mMainPanel.HasExtents == false
          || mMainPanel.Extents.width != rNewSize.x || mMainPanel.Extents.height != rNewSize.y )
      {
         resizeChildren = true;
      }
      // Both panels share this node's size and start at the closed position, (0, -height).
      mMainPanel.SetExtents( lPos.x, lPos.y, rNewSize.x, rNewSize.y );
      mMainPanel.Position = lPos;

      if ( mPicturePanel.HasExtents == false
          || mPicturePanel.Extents.width != rNewSize.x || mPicturePanel.Extents.height != rNewSize.y )
      {
         resizeChildren = true;
      }
      mPicturePanel.SetExtents( lPos.x, lPos.y, rNewSize.x, rNewSize.y );
      mPicturePanel.Position = lPos;
      
		// Update all the children.
		if (resizeChildren) {
		ResizeChildren ();
		}
   }

   public void ResetTextBorders()
   {
      // Restores the default text insets for both sides. This takes effect at the next
      // ShowPanelNormal.
      mSpeechTextRightHorizOffsets = cDefaultSpeechTextRightHorizOffsets;
      mSpeechTextLeftHorizOffsets = cDefaultSpeechTextLeftHorizOffsets;
   }

   /// <summary>
   /// Only the inset set for the given character side changes. Each inset can only grow beyond its
   /// default. For example, a Left side with borders (300, 60) gives x = max(300, 320) = 320 and y
   /// = -max(60, 34) = -60.
   /// </summary>
   public void AdjustTextBorders( FStoryEvent.CharacterSides characterSide, float leftBorder, float rightBorder )
   {
      if ( characterSide == FStoryEvent.CharacterSides.Left )
      {
         // Left-side characters use the Right offsets, because their text sits to the right of the
         // portrait.
         mSpeechTextRightHorizOffsets.x = Mathf.Max( leftBorder, cDefaultSpeechTextRightHorizOffsets.x );
         // The right inset is stored negative, so the stored y is the larger of the requested
         // border and the default's magnitude, negated.
         mSpeechTextRightHorizOffsets.y = Mathf.Max( rightBorder, Mathf.Abs( cDefaultSpeechTextRightHorizOffsets.y ) ) * -1.0f;
      }
      else
      {
         mSpeechTextLeftHorizOffsets.x = Mathf.Max( leftBorder, cDefaultSpeechTextLeftHorizOffsets.x );
         mSpeechTextLeftHorizOffsets.y = Mathf.Max( rightBorder, Mathf.Abs( cDefaultSpeechTextLeftHorizOffsets.y ) ) * -1.0f;
      }
   }

   /// <summary>
   /// Check if Story is currently visible to user.
   /// </summary>
   public bool IsStoryVisible()
   {
      // True for the whole time any event is queued, including while the panel is still sliding
      // in.
      return mQueuedEvents.Count > 0;
   }

   public void QueueStoryEvents( List<FStoryEvent> storyLines, bool popToOpenPosition )
   {
      // A null or empty list returns without queuing anything or changing the display.
      if ( storyLines == null || storyLines.Count <= 0 )
      {
         return;
      }

      // The count before appending decides whether a display is already running.
      int queuedEvents = mQueuedEvents.Count;

      // Add all of the story events to the list.
      for ( int i = 0; i < storyLines.Count; i++ )
      {
         mQueuedEvents.Add( storyLines[i] );
      }

      // Only a previously empty queue starts a display. Events appended while one is showing wait
      // until EndCurrentDisplay reaches them. For example, adding 3 events to a queue of 2 gives 5
      // with no change on screen.
      if ( queuedEvents <= 0 )
      {
         // Switches layouts immediately without the swap tween, because the panel is not yet on
         // screen.
         ShowPanel( storyLines[0], false );
         mLastStoryDismissedByUser = false;
         if ( popToOpenPosition )
         {
            // Snaps both panels to (0, 0) with no slide. Any running tween is removed first so it
            // cannot pull them back down.
            RemoveAnimActions();

            // Move it to its open pos quickly.
            Vector2 lOpenPos = CalculatePanelPos( true );
            mMainPanel.x = lOpenPos.x;
            mMainPanel.y = lOpenPos.y;
            mPicturePanel.x = lOpenPos.x;
            mPicturePanel.y = lOpenPos.y;
         }
         else
         {
            // Slides both panels from wherever they are to (0, 0).
            StartAnimIn();
         }
      }
   }

   public void CompleteStoryEvents( bool completeAll )
   {
      // An empty queue returns without invoking the completion callback or sliding out.
      if ( mQueuedEvents.Count <= 0 )
      {
         return;
      }

      // Fade out all queued events and move them to the completed list for history reference.
      if ( completeAll )
      {
         // Every queued event, including the one on screen, has its particle systems faded and is
         // recorded as completed. Each is added once, in queue order.
         for ( int i = 0; i < mQueuedEvents.Count; ++i )
         {
            mQueuedEvents[i].FadeParticleSystems();
            mCompletedEvents.Add( mQueuedEvents[i] );
         }

         mQueuedEvents.Clear();
      }

      mLastStoryDismissedByUser = false;
      // With completeAll true, the queue is already empty, so this goes straight to the completion
      // callback or slide-out. With completeAll false, it advances exactly one event. For example,
      // queue [A, B, C] leaves A completed and shows B.
      EndCurrentDisplay();
   }

   /// <summary>
   /// Flushes all story event data including completed data.  Only called when restarting the tutorial.
   /// </summary>
   public void ClearStoryEventHistory()
   {
      // Empties both lists without touching panel visibility or running tweens.
      mQueuedEvents.Clear();
      mCompletedEvents.Clear();
   }

   /// <summary>
   /// Linear search of the history by EventName. It returns true if any completed event carries
   /// that name.
   /// </summary>
   public bool IsStoryEventComplete( string eventName )
   {
      for ( int i = 0; i < mCompletedEvents.Count; ++i )
      {
         if ( mCompletedEvents[i].EventName == eventName )
         {
            return true;
         }
      }

      return false;
   }

   #endregion

   #region Internal Methods

   protected void ShowPanel( FStoryEvent storyEvent, bool doAnimation )
   {
      // Start the story event visibility timer.
      mCheckVisibilityTimer = true;
      mVisibilityTimer = 0.0f;
      // A negative duration is clamped to 0, which makes the event wait for a tap.
      mVisibilityDuration = Mathf.Max( storyEvent.Duration, 0.0f );

      // Events whose PictureName passes FUtil.Valid use the picture layout, and all others use the
      // speech layout.
      if ( FUtil.Valid( storyEvent.PictureName ) )
      {
         ShowPanelWithPicture( storyEvent, doAnimation );
      }
      else
      {
         ShowPanelNormal( storyEvent, doAnimation );
      }
   }

   protected void ShowPanelWithPicture( FStoryEvent storyEvent, bool doAnimation )
   {
      // Show the picture panel without worrying about the lateral position of dialogue.
      if ( doAnimation && mMainPanel.Visible )
      {
         AnimOutMainPanel();
      }
      else
      {
         mMainPanel.Visible = false;
         mPicturePanel.Visible = true;

         // Move the hero portrait container if it's not already in the picture panel heirarchy.
         if ( mHeroPortraitContainer.HasParentInHierarchy( mPicturePanel ) == false )
         {
            mMainPanel.RemoveChild( mHeroPortraitContainer );
            mPictureBackground.AddChild( mHeroPortraitContainer );
         }
      }
      if ( mHeroPortraitContainer != null && mHeroPortrait != null )
      {
         string imageName = GetCharacterPortraitName( storyEvent.CharacterName );
         mHeroPortrait.SetSprite( imageName );
         
         // In the picture layout the portrait always sits at the left and is never flipped,
         // whatever side the event names.
         mHeroPortraitContainer.AddSimpleConstraintX(
               cHeroPortraitContainerSize.x, Sides.Left, Sides.Left, cHeroPortraitContainerLeftOffset.x, ScaleControls.DownOnly );
         mHeroPortrait.AddSimpleConstraintX( cHeroPortraitSize.x, Sides.Right, Sides.Right, 0.0f, ScaleControls.DownOnly );
         mHeroPortrait.SetFlipScale( 1.0f, 1.0f );
      }
      // The picture and text are set at once, even while the speech layout is still sliding out.
      // They become visible when the picture panel comes in.
      mPicture.SetSprite( storyEvent.PictureName );
      mPictureSpeechText.Text = storyEvent.Text;

      // Update all the children.
      ResizeChildren();
   }

   protected void ShowPanelNormal( FStoryEvent storyEvent, bool doAnimation )
   {
      // Show the main panel because we're choosing the normal panel.
      if ( doAnimation && mPicturePanel.Visible )
      {
         AnimOutPicturePanel();
      }
      else
      {
         mMainPanel.Visible = true;
         mPicturePanel.Visible = false;

         // Move the hero portrait container if it's not already in the main panel heirarchy.
         if ( mHeroPortraitContainer.HasParentInHierarchy( mMainPanel ) == false )
         {
            mPictureBackground.RemoveChild( mHeroPortraitContainer );
            mMainPanel.AddChild( mHeroPortraitContainer );
         }
      }

      if ( mHeroPortraitContainer != null && mHeroPortrait != null )
      {
         string imageName = GetCharacterPortraitName( storyEvent.CharacterName );
         mHeroPortrait.SetSprite( imageName );

         // A left-side character anchors the container to the left edge with offset 28. A
         // right-side character anchors it to the right edge with offset -28 and mirrors the
         // portrait horizontally with a -1 x scale.
         if ( storyEvent.CharacterSide == FStoryEvent.CharacterSides.Left )
         {
            mHeroPortraitContainer.AddSimpleConstraintX(
                  cHeroPortraitContainerSize.x, Sides.Left, Sides.Left, cHeroPortraitContainerLeftOffset.x, ScaleControls.DownOnly );
            mHeroPortrait.AddSimpleConstraintX( cHeroPortraitSize.x, Sides.Right, Sides.Right, 0.0f, ScaleControls.DownOnly );
            mHeroPortrait.SetFlipScale( 1.0f, 1.0f );
         }
         else
         {
            mHeroPortraitContainer.AddSimpleConstraintX(
                  cHeroPortraitContainerSize.x, Sides.Right, Sides.Right, cHeroPortraitContainerRightOffset.x, ScaleControls.DownOnly );
            mHeroPortrait.AddSimpleConstraintX( cHeroPortraitSize.x, Sides.Left, Sides.Left, 0.0f, ScaleControls.DownOnly );
            mHeroPortrait.SetFlipScale( -1.0f, 1.0f );
         }
      }

      if ( mCharacterNameText != null && mSpeechText != null && mSpeechBubble != null )
      {
         // Get the width of the panel.
         float panelWidth = Width;
         // The panel width sets how much room the text has to wrap in.
         if ( HasExtents )
         {
            panelWidth = Extents.width;
         }

         float speechTextMaxwidth = 0.0f;
         // Resets the text to its default 100 height before measuring. The measured height
         // replaces it further down.
         mSpeechText.AddSimpleConstraintY(
            100.0f, null, Sides.Bottom, Sides.Bottom, cSpeechTextVertOffset, ScaleControls.DownOnly );

         Vector2 speechBubbleLowerLeft = Vector2.zero;
         if ( storyEvent.CharacterSide == FStoryEvent.CharacterSides.Left )
         {
            mCharacterNameText.AddSimpleConstraintX(
               cCharacterNameSize.x, null,
               Sides.Left, Sides.Left, cCharacterNameLeftOffset.x, ScaleControls.DownOnly);
            mSpeechText.AddConstraint( Sides.Left, null, Sides.Left, mSpeechTextRightHorizOffsets.x, ScaleControls.DownOnly );
            mSpeechText.AddConstraint( Sides.Right, null, Sides.Right, mSpeechTextRightHorizOffsets.y, ScaleControls.DownOnly );
            // For a left-side character with default insets, the bubble's lower-left is (320 - 35,
            // 40 - 15) = (285, 25) and the text may be 1024 - 320 - 34 = 670 wide on a 1024 panel.
            speechBubbleLowerLeft = new Vector2(
               mSpeechTextRightHorizOffsets.x + cSpeechBubbleRightOffset.x, cSpeechTextVertOffset + cSpeechBubbleRightOffset.y );
            mSpeechBubble.FlipSprite( flipX: true, flipY: false );
            speechTextMaxwidth = panelWidth - mSpeechTextRightHorizOffsets.x + mSpeechTextRightHorizOffsets.y;
         }
         else
         {
            mCharacterNameText.AddSimpleConstraintX(
               cCharacterNameSize.x, null,
               Sides.Right, Sides.Right, cCharacterNameRightOffset.x, ScaleControls.DownOnly);
            mSpeechText.AddConstraint( Sides.Left, null, Sides.Left, mSpeechTextLeftHorizOffsets.x, ScaleControls.DownOnly );
            mSpeechText.AddConstraint( Sides.Right, null, Sides.Right, mSpeechTextLeftHorizOffsets.y, ScaleControls.DownOnly );
            // For a right-side character with default insets, the lower-left is (35 - 20, 40 - 15)
            // = (15, 25) and the text may be 1024 - 35 - 280 = 709 wide.
            speechBubbleLowerLeft = new Vector2(
               mSpeechTextLeftHorizOffsets.x + cSpeechBubbleLeftOffset.x, cSpeechTextVertOffset + cSpeechBubbleLeftOffset.y );
            mSpeechBubble.FlipSprite( flipX: false, flipY: false );
            speechTextMaxwidth = panelWidth - mSpeechTextLeftHorizOffsets.x + mSpeechTextLeftHorizOffsets.y;
         }

         // Set the story text.
         mCharacterNameText.Text = storyEvent.CharacterVisibleName;
         mCharacterNameText.Color = storyEvent.CharacterColor;
         mSpeechText.Text = storyEvent.Text;

         // Set the constraints on the speech bubble.
         // To get the width of the text, we need to first match the scale 
         if ( mSpeechText.LocalScale.x > FUtil.Epsilon )
         {
             // ClipWidth is in the label's unscaled units, so the screen width is divided by its
             // scale. For example, 670 at scale 0.5 becomes 1340. A scale at or below
             // FUtil.Epsilon skips the division.
             speechTextMaxwidth /= mSpeechText.LocalScale.x;
         }
         // The point size and clip width are set before CreateTextQuads, so TextWidth and
         // TextHeight reflect the wrapped text at this size.
         mSpeechText.PointSize = cSpeechFontSize;
         mSpeechText.TextParams.ClipWidth = speechTextMaxwidth;
         mSpeechText.CreateTextQuads();
         float textWidth = mSpeechText.TextWidth;
         float textHeight = mSpeechText.TextHeight;

         // Then, if we're on the right side, we need to adjust left horizontal position so that the text fits within the
         // the available width. Otherwise the text doesn't fit in the bubble nicely.
         float textLeftOffsetAdjustment = 0.0f;
         if ( storyEvent.CharacterSide == FStoryEvent.CharacterSides.Right )
         {
             float rightHorizOffsetX = panelWidth - mSpeechTextLeftHorizOffsets.x + mSpeechTextLeftHorizOffsets.y;
             // Shifts short right-side text toward the portrait so it ends at the same place
             // full-width text would. For example, 709 available and a 400-wide line give an
             // adjustment of 309, so the left inset becomes 35 + 309 = 344 and the right inset
             // -280 + 309 = 29. Longer text gets no shift.
             textLeftOffsetAdjustment = Mathf.Max( 0.0f, rightHorizOffsetX - textWidth );
             mSpeechText.AddConstraint( Sides.Left, null, Sides.Left,
                                        mSpeechTextLeftHorizOffsets.x + textLeftOffsetAdjustment,
                                        ScaleControls.DownOnly );
             mSpeechText.AddConstraint( Sides.Right, null, Sides.Right,
                                        mSpeechTextLeftHorizOffsets.y + textLeftOffsetAdjustment,
                                        ScaleControls.DownOnly );
         }
         // The text's height now matches its measured lines, with its bottom kept 40 above the
         // panel bottom.
         mSpeechText.AddSimpleConstraintY(
            textHeight, null, Sides.Bottom, Sides.Bottom, cSpeechTextVertOffset, ScaleControls.DownOnly );

         // Now finish the speech bubble size and position.
         mSpeechBubble.AddSimpleConstraintX(
               textWidth + cSpeechBubbleBorderSize.x, null,
               Sides.Left, Sides.Left, speechBubbleLowerLeft.x + textLeftOffsetAdjustment, ScaleControls.DownOnly );
         mSpeechBubble.AddSimpleConstraintY(
               textHeight + cSpeechBubbleBorderSize.y, Sides.Bottom,
               Sides.Bottom, speechBubbleLowerLeft.y, ScaleControls.DownOnly );
      }

      // Set the tap-to-close state.
      if ( mTapAnywhereText != null )
      {
         // The tap prompt shows unless the event hides its next button. Its actions are stopped so
         // no earlier tween on it keeps running.
         mTapAnywhereText.Visible = ( storyEvent.HideNextButton == false );
         mTapAnywhereText.StopAllActions( false );
      }

      // Create the impact effects if any.
      if ( storyEvent.mImpactEffectDataList != null )
      {
         // Each effect entry needs both a known effect name and a GameObject found by name in the
         // scene. An entry missing either is skipped without error.
         for ( int i = 0; i < storyEvent.mImpactEffectDataList.Count; i++ )
         {
            // check if all valid.
            FImpactEffect impactEffect;
            impactEffect = FImpactEffectManager.GetImpactEffect( storyEvent.mImpactEffectDataList[i].EffectName );
            if ( impactEffect == null )
               continue;

            GameObject target = GameObject.Find( storyEvent.mImpactEffectDataList[i].TargetName );
            if ( target == null )
               continue;

            // Spawns at the target's world position with the effect prefab's own rotation. The
            // event keeps a reference to the spawned effect.
            FGameObjectWrapper newEffect = impactEffect.SpawnAtPosition( target.transform.position, impactEffect.Spawn.Prefab.transform.rotation );
            storyEvent.AddImpactEffect( newEffect );
         }
      }

      // Update all the children.
      ResizeChildren();
   }

   protected void EndCurrentDisplay()
   {
      // The event on screen is faded, recorded as completed and dropped from the front of the
      // queue before anything else happens.
      if ( mQueuedEvents.Count > 0 )
      {
         // Fade out the last event and move it to the completed list.
         mQueuedEvents[0].FadeParticleSystems();
         mCompletedEvents.Add( mQueuedEvents[0] );
         mQueuedEvents.RemoveAt( 0 );
      }

      // Events left in the queue are shown with animation, so a change of layout slides one panel
      // out and the other in.
      if ( mQueuedEvents.Count > 0 )
      {
         ShowPanel( mQueuedEvents[0], true );
      }
      else
      {
         bool needStoryPanelAnimOut = true;
         float hideStoryPanelDelayTime = 0.0f;
         if ( mStoryEventsCompleteFunc != null )
         {
            // The handler may override the defaults, which are to slide out with no delay.
            mStoryEventsCompleteFunc( out needStoryPanelAnimOut, out hideStoryPanelDelayTime );
         }

         if ( needStoryPanelAnimOut )
         {
            StartAnimOut();
         }
         else
         {
            // Without a slide-out, only the main panel is moved, to the closed position, after the
            // handler's delay.
            Vector2 pos = CalculatePanelPos( false );
            FNodeActionSequence seq = 
               new FNodeActionSequence( 
                  new FNodeActionDelay( hideStoryPanelDelayTime ),
                  new FNodeActionCallMethod( () => { mMainPanel.x = pos.x; mMainPanel.y = pos.y; }, true ) );
            mMainPanel.AddAction( seq );
         }
      }
   }

   protected void StartAnimIn()
   {
      // Get the destination open position
      Vector2 rOpenPos = CalculatePanelPos( true );

      // Cancels any slide still running on either panel, so two tweens never drive the same y.
      RemoveAnimActions();

      // Not waiting for anim to complete to start showing dialogue.
      mCheckVisibilityTimer = true;
      mVisibilityTimer = 0.0f;

      // Both panels tween y over cAnimTime with the same easing, so they move together and only
      // the visible one is seen.
      FNodeActionSequence lIn = new FNodeActionSequence(
            new FNodeActionCallMethod( () => { AnimState = AnimStates.AnimIn; } ),
            new FNodeActionTweenPropertyToFloat( cAnimTime, "y", rOpenPos.y, GoEaseType.QuadOut ),
            new FNodeActionCallMethod( () => { AnimState = AnimStates.None; } )
            );
      mMainPanel.AddAction( lIn );
      
      FNodeActionSequence lSecond = new FNodeActionSequence(
         new FNodeActionCallMethod( () => { AnimState = AnimStates.AnimIn; } ),
         new FNodeActionTweenPropertyToFloat( cAnimTime, "y", rOpenPos.y, GoEaseType.QuadOut ),
         new FNodeActionCallMethod( () => { AnimState = AnimStates.None; } )
         );
      mPicturePanel.AddAction( lSecond );

      FApp.SoundManager.PlaySoundSet( "UI_VO_Slide_In" );
   }
   
   protected void AnimInPicturePanel()
   {
      // Get the destination open position
      Vector2 rClosedPos = CalculatePanelPos( false );
      // Snaps the picture panel to the closed position first, so it always rises from below its
      // full height.
      mPicturePanel.x = rClosedPos.x;
      mPicturePanel.y = rClosedPos.y;
      
      Vector2 rOpenPos = CalculatePanelPos( true );

      // Also clears actions on the main panel, including the sequence that called this method from
      // AnimOutMainPanel.
      RemoveAnimActions();

      // Not waiting for anim to complete to start showing dialogue.
      mCheckVisibilityTimer = true;
      mVisibilityTimer = 0.0f;

      FNodeActionSequence lIn = new FNodeActionSequence(
         new FNodeActionCallMethod( () => { AnimState = AnimStates.AnimIn; } ),
         new FNodeActionTweenPropertyToFloat( cAnimTime, "y", rOpenPos.y, GoEaseType.QuadOut ),
         new FNodeActionCallMethod( () => { AnimState = AnimStates.None; } )
      );
      mPicturePanel.AddAction( lIn );

      FApp.SoundManager.PlaySoundSet( "UI_VO_Slide_In" );
   }
   
   protected void AnimInMainPanel()
   {
      // Get the destination open position
      Vector2 rClosedPos = CalculatePanelPos( false );
      // The same rise-from-closed sequence as AnimInPicturePanel, applied to the main panel.
      mMainPanel.x = rClosedPos.x;
      mMainPanel.y = rClosedPos.y;
      
      Vector2 rOpenPos = CalculatePanelPos( true );

      RemoveAnimActions();

      // Not waiting for anim to complete to start showing dialogue.
      mCheckVisibilityTimer = true;
      mVisibilityTimer = 0.0f;

      FNodeActionSequence lIn = new FNodeActionSequence(
         new FNodeActionCallMethod( () => { AnimState = AnimStates.AnimIn; } ),
         new FNodeActionTweenPropertyToFloat( cAnimTime, "y", rOpenPos.y, GoEaseType.QuadOut ),
         new FNodeActionCallMethod( () => { AnimState = AnimStates.None; } )
      );
      mMainPanel.AddAction( lIn );

      FApp.SoundManager.PlaySoundSet( "UI_VO_Slide_In" );
   }

   protected void StartAnimOut()
   {
      // Stops the timer, so HandleUpdate cannot advance again during the slide and
      // IsShownMinimumTime no longer blocks taps.
      mCheckVisibilityTimer = false;
      // Get the open position
      Vector2 rClosedPos = CalculatePanelPos( false );

      RemoveAnimActions();

      // Only the main panel's sequence ends by calling AnimOutComplete, so the outer callback
      // fires once per slide-out.
      FNodeActionSequence lOut = new FNodeActionSequence(
            new FNodeActionCallMethod( () => { AnimState = AnimStates.AnimOut; } ),
            new FNodeActionTweenPropertyToFloat( cAnimTime, "y", rClosedPos.y, GoEaseType.QuadIn ),
            new FNodeActionCallMethod( () => { AnimState = AnimStates.None; } ),
            new FNodeActionCallMethod( () => { AnimOutComplete(); }, true )
            );
      mMainPanel.AddAction( lOut );

      FNodeActionSequence lSecond = new FNodeActionSequence(
            new FNodeActionCallMethod( () => { AnimState = AnimStates.AnimOut; } ),
            new FNodeActionTweenPropertyToFloat( cAnimTime, "y", rClosedPos.y, GoEaseType.QuadIn ),
            new FNodeActionCallMethod( () => { AnimState = AnimStates.None; } )
            );
      mPicturePanel.AddAction( lSecond );
      
      FApp.SoundManager.PlaySoundSet( "UI_VO_Slide_Out" );
   }

   protected Vector2 CalculatePanelPos( bool panelVisible )
   {
      // Get the open position.
      float panelHeight = Height;
      // The open and closed positions use the same height source as InitPos.
      if ( HasExtents )
      {
         panelHeight = Extents.height;
      }

      Vector2 lOpenPos = Vector2.zero;
      if ( panelVisible == false )
      {
         // Closed means moved down by the full height. For example, a 530-high area closes at (0,
         // -530) and opens at (0, 0).
         lOpenPos.y = panelHeight * -1.0f;
      }

      return lOpenPos;
   }

   protected void AnimOutMainPanel()
   {
      // Stops the timer for the slide, because AnimInPicturePanel restarts it when the picture
      // panel begins to rise.
      mCheckVisibilityTimer = false;

      // Get the open position
      Vector2 rClosedPos = CalculatePanelPos( false );

      RemoveAnimActions();

      // The final step, passed with invokeOnCanceled set, raises the picture panel, flips
      // visibility and moves the portrait into the picture frame.
      FNodeActionSequence lOut = new FNodeActionSequence(
         new FNodeActionCallMethod( () => { AnimState = AnimStates.AnimOut; } ),
         new FNodeActionTweenPropertyToFloat( cAnimTime, "y", rClosedPos.y, GoEaseType.QuadIn ),
         new FNodeActionCallMethod( () => { AnimState = AnimStates.None; } ),
         new FNodeActionCallMethod( () => {
            AnimInPicturePanel();
            mMainPanel.Visible = false;
            mPicturePanel.Visible = true;
            // In anim coming in from model left now.
            if ( mHeroPortraitContainer.HasParentInHierarchy( mPicturePanel ) == false )
            {
               mMainPanel.RemoveChild( mHeroPortraitContainer );
               mPictureBackground.AddChild( mHeroPortraitContainer );
            }
            ResizeChildren();
         }, invokeOnCanceled: true )
         );
      mMainPanel.AddAction( lOut );
      
      FApp.SoundManager.PlaySoundSet( "UI_VO_Slide_Out" );
   }

   protected void AnimOutPicturePanel()
   {
      // The reverse of AnimOutMainPanel: slides the picture panel down, then raises the main panel
      // and moves the portrait back into it.
      mCheckVisibilityTimer = false;

      // Get the open position
      Vector2 rClosedPos = CalculatePanelPos( false );

      RemoveAnimActions();

      FNodeActionSequence lOut = new FNodeActionSequence(
         new FNodeActionCallMethod( () => { AnimState = AnimStates.AnimOut; } ),
         new FNodeActionTweenPropertyToFloat( cAnimTime, "y", rClosedPos.y, GoEaseType.QuadIn ),
         new FNodeActionCallMethod( () => { AnimState = AnimStates.None; } ),
         new FNodeActionCallMethod( () => {
            AnimInMainPanel();
            mMainPanel.Visible = true;
            mPicturePanel.Visible = false;
            // In anim coming in from model right now.
            if ( mHeroPortraitContainer.HasParentInHierarchy( mMainPanel ) == false )
            {
               mPictureBackground.RemoveChild( mHeroPortraitContainer );
               mMainPanel.AddChild( mHeroPortraitContainer );
            }
            ResizeChildren();
         }, invokeOnCanceled: true )
         );
      mPicturePanel.AddAction( lOut );
      
      FApp.SoundManager.PlaySoundSet( "UI_VO_Slide_Out" );
   }

   protected void AnimOutComplete()
   {
      // Invoke the callback.
      if ( mStoryPanelAnimOutCompleteFunc != null )
      {
         mStoryPanelAnimOutCompleteFunc();
      }
   }

   protected void RemoveAnimActions()
   {
      // Resets the state, because removed sequences never reach the step that sets None.
      AnimState = AnimStates.None;

      // Remove any pre-existing anim action on the panel.
      if ( mMainPanel.Actions.Count > 0 )
      {
         // Walks the list from the end, so that if RemoveAction shrinks Actions, no index is
         // skipped.
         for ( int i = mMainPanel.Actions.Count - 1; i >= 0; --i )
         {
            mMainPanel.RemoveAction( mMainPanel.Actions[i] );
         }
      }
      if ( mPicturePanel.Actions.Count > 0 )
      {
         for ( int i = mPicturePanel.Actions.Count - 1; i >= 0; --i )
         {
            mPicturePanel.RemoveAction( mPicturePanel.Actions[i] );
         }
      }
   }

   #endregion

   #region Presenter Methods

   public override void HandleAddedToStage()
   {
      base.HandleAddedToStage();

      // Make sure this isn't subscribed twice.
      Futile.Instance.SignalUpdate -= HandleUpdate;
      // Removing before adding keeps HandleUpdate subscribed once even if the node is added to the
      // stage again.
      Futile.Instance.SignalUpdate += HandleUpdate;
   }

   public override void HandleRemovedFromStage()
   {
      base.HandleRemovedFromStage();

      // Make sure the story events are marked complete.
      CompleteStoryEvents( true );

      Futile.Instance.SignalUpdate -= HandleUpdate;
   }

   protected override void HandleUpdate()
   {
      base.HandleUpdate();

      if ( mCheckVisibilityTimer == true )
      {
         // Accumulates real frame time while an event is showing. Once the time passes a positive
         // duration, the event advances as if completed automatically. For example, with a 3
         // second duration, it advances on the first frame after 3 seconds.
         mVisibilityTimer += Time.deltaTime;
         if ( mVisibilityTimer > mVisibilityDuration && mVisibilityDuration > FUtil.Epsilon )
         {
            // Time expired for visible duration.  Show the next story event.
            mCheckVisibilityTimer = false;
            mLastStoryDismissedByUser = false;
            EndCurrentDisplay();
         }
      }
   }

   protected void HandlePress( FUICollider collider, FTouch touch )
   {
      // Reuse the logic here.
      TryToDismissStoryByUser();
   }

   /// <summary>
   /// Called either when the user taps the map or the user hits the Hide and Seek's Okay button.
   /// Perform the logic for dismissing the story event and adding the Analytics data if applicable.
   /// </summary>
   public bool TryToDismissStoryByUser()
   {
      if ( CanDismissStory() == false )
      {
         return false;
      }

      // This is the event that's available right about now.
      FStoryEvent currentEvent = GetCurrentStory();

      // We're going to move onto the next event. Yay!
      mLastStoryDismissedByUser = true;
      EndCurrentDisplay();

      // Record it for the Analytics data.
      if ( currentEvent != null && FUtil.Valid( currentEvent.Title ) && FUtil.Valid( currentEvent.TutorialName ) )
      {
         Valleza.Analytics.Events.TutorialStepCompleteEvent curEvent = new Valleza.Analytics.Events.TutorialStepCompleteEvent();
         curEvent.SetData(
            currentEvent.TutorialName,
            currentEvent.Title,
            CompletedEventsCount - 1,
            GetCurrentStory() == null, /* Tutorial is finished because there is no next event */
            true );

         curEvent.Send();
      }

      return true;
   }

   public bool CanDismissStory()
   {
      // Some people were accidentally hitting two buttons really fast (skipping story events)
      // Prevent these problems by only dismissing the story when they can actually see it.
      if ( AnimState == AnimStates.AnimOut || !IsShownMinimumTime() )
      {
         return false;
      }

      return true;
   }

   protected bool IsShownMinimumTime()
   {
      // When the timer is not running, as after a slide-out begins, there is no minimum to wait
      // for and this returns true.
      if ( mCheckVisibilityTimer && mVisibilityTimer < cMinimumTimeToShowStory )
      {
         return false;
      }

      return true;
   }


   public static string GetCharacterPortraitName( string characterName )
   {
      // A fixed set of character keys maps to portrait sprite paths. Null, empty and unrecognised
      // names keep this fallback, which the first key also uses.
      string spriteName = "Comics/QuinnFullBody";
      if ( string.IsNullOrEmpty( characterName ) == false )
      {
         if ( characterName == "Character.Quinn" ) { spriteName = "Comics/QuinnFullBody"; }
         else if ( characterName == "Character.Roderick" ) { spriteName = "Comics/QuinnFullBody"; }
         else if ( characterName == "Character.Hector" ) { spriteName = "Comics/HectorFullBody"; }
         else if ( characterName == "Character.Kauldron" ) { spriteName = "Comics/KauldronFullBody"; }
         else if ( characterName == "Character.Lita" ) { spriteName = "Comics/LitaFullBody"; }
      }

      return spriteName;
   }

   public FStoryEvent GetCurrentStory()
   {
       // Returns the front of the queue, which is the event on screen, or null once the queue is
       // empty.
       if ( mQueuedEvents.Count > 0 )
       {
           return mQueuedEvents[ 0 ];
       }
       else
       {
           return null;
       }
   }

   #endregion
}
