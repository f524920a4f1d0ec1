/*
 * Builds a pressable bubble node: a background button with up to two foreground icons and an
 * optional title label placed under it, all laid out by simple constraints. Init creates the
 * button and label once and reuses them on later calls. SetActionBubble changes only the parts
 * whose names, action or title differ, and redoes the layout only then. Adding the node to the
 * stage hides it and starts a pop-in tween, and pressing it runs the stored action. GetData and
 * SetActionBubble use the button and label without null checks, so Init must run first.
 */
using System;
using UnityEngine;

/// <summary>
/// A point on the map that the player can press to initiate an action.
/// </summary>
public class FActionBubble : FNode
{
	/// <summary>
	/// Width and height given to the background button's constraints in both Init and
	/// SetActionBubble.
	/// </summary>
	public static Vector2 cBubbleSize = new Vector2( 54.0f, 60.0f );
	public static Vector2 cBubblePointerSize = new Vector2( 64.0f, 64.0f );
	protected static Vector2 cBubbleButtonSize = new Vector2( 125.0f, 75.0f );

    protected FUIButton mBubbleBG = null;
    protected FLabel mBubbleTitle = null;

    public FActionBubble()
    {
    }

    public object GetData()
    {
        return mBubbleBG.mData;
    }

    public FUIButton GetBubbleButton()
    {
        return mBubbleBG;
    }

    /// <summary>
    /// Holds one delegate; Init assigns it and SetActionBubble replaces it rather than adding to
    /// it.
    /// </summary>
    protected event System.Action PressAction;
	
    public void Init( string icon, string icon2, System.Action press, string background, string titleText, object data)
    {
        PressAction = press;
        if( mBubbleBG == null )
        {
            mBubbleBG = new FUIButton("ActionBubbleBG");
            mBubbleBG.Collider.TouchPriority = -100001;

            mBubbleBG.SetBackground(background);

            if( string.IsNullOrEmpty(icon) == false )
            {
                mBubbleBG.SetForeground(icon );
                FSlicedSprite foreground = mBubbleBG.GetForeground();
                // Each icon keeps its own sprite size, left-aligned, with its top offset by -8.
                foreground.AddSimpleConstraintX(foreground.Width, null, Sides.Left, Sides.Left, 0);
                foreground.AddSimpleConstraintY(foreground.Height, null, Sides.Top, Sides.Top, -8.0f);
            }
            if( string.IsNullOrEmpty(icon2) == false )
            {
                mBubbleBG.SetForeground2(icon2);
                FSprite foreground = mBubbleBG.GetForeground2();
                foreground.AddSimpleConstraintX(foreground.Width, null, Sides.Left, Sides.Left, 0);
                foreground.AddSimpleConstraintY(foreground.Height, null, Sides.Top, Sides.Top, -8.0f);
            }

            // Removing before adding leaves exactly one subscription of HandleBubblePress.
            mBubbleBG.HandleRelease -= HandleBubblePress;
            mBubbleBG.HandleRelease += HandleBubblePress;
        }
        // Data and the background constraints are reapplied on every Init, even when the button is
        // reused.
        mBubbleBG.mData = data;
        mBubbleBG.AddSimpleConstraintX(cBubbleSize.x, null, Sides.Left, Sides.Left, 0);
        mBubbleBG.AddSimpleConstraintY(cBubbleSize.y, null, Sides.Middle, Sides.Middle, 0);
		AddChild( mBubbleBG );

        if( mBubbleTitle == null )
        {
            mBubbleTitle = new FLabel("BubbleTitle", FHUD.DefaultStrokeTitleFontStyle, titleText, 24f);
			mBubbleTitle.Color = Color.red;
			mBubbleTitle.OutlineColor = Color.black;
            mBubbleTitle.Wrap = false;
            // The label is created only on the first Init, so a later Init's titleText is not
            // applied; SetActionBubble updates the text. A null title hides it.
            mBubbleTitle.Visible = (titleText != null);
            mBubbleTitle.AddSimpleConstraintX(mBubbleTitle.TextWidth, mBubbleBG, Sides.Left, Sides.Left, 0);
            // The title's top edge is tied to the background's bottom, offset by its own height.
            mBubbleTitle.AddSimpleConstraintY(mBubbleTitle.TextHeight, mBubbleBG, Sides.Top, Sides.Bottom, -mBubbleTitle.TextHeight);
            
        }
        AddChild(mBubbleTitle);

        ResizeChildren();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // Hiding first keeps the bubble from drawing at full size before the tween; DoAnimation
        // then starts it from scale 0.2 and alpha 0.
        Hide();
        DoAnimation( 0.0f );
    }

    public void DoAnimation( float delay = 0.0f )
    {
        // Stopping running actions first keeps a restart from fighting a tween still in progress.
        StopAllActions(false);
        Scale = 0.2f;
        Alpha = 0.0f;
        float scaleTime = 0.06f;
        // Scale and alpha rise together over 0.06 s after the delay; with delay 0.1 the bubble
        // appears at 0.1 s and is full at 0.16 s.
        FNodeActionSpawn spawnActions = new FNodeActionSpawn(new FNodeAction[] {
            new FNodeActionTweenPropertyToFloat( scaleTime, "Scale", 1.0f, GoEaseType.QuadInOut ),
            new FNodeActionTweenPropertyToFloat( scaleTime, "Alpha", 1.0f, GoEaseType.Linear )
        });

        FNodeActionSequence sequence = new FNodeActionSequence(
            new FNodeAction[] {
            new FNodeActionDelay(delay),
            spawnActions,
        });
       AddAction(sequence);
    }

    public void Hide()
    {
        // Hidden by scale and alpha, not a visibility flag, so DoAnimation can bring it back.
        Scale = 0.0f;
        Alpha = 0.0f;
    }

    public void SetActionBubble(string imageName, string image2Name, System.Action press, string backgroundName, string titleText)
    {
        // Records whether anything changed; only then are the background constraints reapplied and
        // ResizeChildren called.
        bool attachChildren = false;
        // A null or empty name keeps the current icon, so icons cannot be removed through this
        // method.
        if (!string.IsNullOrEmpty(imageName) && !string.Equals(mBubbleBG.GetForegroundName(), imageName))
        {
            mBubbleBG.SetForeground(imageName);
            FSlicedSprite foreground = mBubbleBG.GetForeground();
            foreground.AddSimpleConstraintX(foreground.Width, null, Sides.Left, Sides.Left, 0);
            foreground.AddSimpleConstraintY(foreground.Height, null, Sides.Top, Sides.Top, -10.0f);
            attachChildren = true;
        }
        if (!string.IsNullOrEmpty(image2Name) && !string.Equals(mBubbleBG.GetForeground2Name(), image2Name))
        {
            mBubbleBG.SetForeground2(image2Name);
            FSprite foreground2 = mBubbleBG.GetForeground2();
            foreground2.AddSimpleConstraintX(foreground2.Width, null, Sides.Left, Sides.Left, 0);
            foreground2.AddSimpleConstraintY(foreground2.Height, null, Sides.Top, Sides.Top, -10.0f);
            attachChildren = true;
        }
        if (!string.IsNullOrEmpty(backgroundName) && !string.Equals(mBubbleBG.GetBackgroundName(), backgroundName))
        {
            mBubbleBG.SetBackground(backgroundName);
            attachChildren = true;
        }
        // A null action keeps the current one.
        if (press != null && PressAction != press)
        {
            PressAction = press;
            attachChildren = true;
        }

        // string.Equals handles null, so passing null hides the title and passing new text shows
        // it.
        if (string.Equals(titleText, mBubbleTitle.Text) == false)
        {
            mBubbleTitle.Text = titleText;
            mBubbleTitle.Visible = (titleText != null);
            // Old constraints are removed because the width and height come from the new text.
            mBubbleTitle.RemoveConstraints();
            mBubbleTitle.AddSimpleConstraintX(mBubbleTitle.TextWidth, mBubbleBG, Sides.Left, Sides.Left, 0);
            mBubbleTitle.AddSimpleConstraintY(mBubbleTitle.TextHeight, mBubbleBG, Sides.Top, Sides.Bottom, -mBubbleTitle.TextHeight);
            AddChild(mBubbleTitle);
            attachChildren = true;
        }
        if (attachChildren)
        {
            mBubbleBG.AddSimpleConstraintX(cBubbleSize.x, null, Sides.Left, Sides.Left, 0);
            mBubbleBG.AddSimpleConstraintY(cBubbleSize.y, null, Sides.Middle, Sides.Middle, 0);
            AddChild(mBubbleBG);
            ResizeChildren();
        }
    }

    public void SetGameObject(GameObject go )
    {
    }

    public void EnableOccupied()
    {
    }
    public void DisableOccupied()
    {
        // Resets the background tint to white.
        SetBubbleColor(Color.white);
    }

    public void SetBubbleColor( string hexColor )
    {
        Color c = FUtil.FromHex(Color, hexColor);
        SetBubbleColor(c);
    }
    public void SetBubbleColor( Color color )
    {
        if( mBubbleBG != null )
            mBubbleBG.Color = color;
    }

    protected void HandleBubblePress(FUIButton button, FTouch touch)
    {
		// A press does nothing when no action is stored.
		if( PressAction != null )
			PressAction();
    }
}
