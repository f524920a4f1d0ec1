/*
 * Shows a full-screen loading overlay: a black background slightly larger than the screen and a
 * spinner in the bottom-right corner, faded in when the page reaches the stage. Two events report
 * when the fade-in and the fade-out finish. Callers advance the spinner through UpdateSpinner.
 */
using System;
using System.Collections.Generic;

public class FPageLoading : FUIPage
{
    protected FUICollider mCollider;
    protected FNode mDialog;
    protected FSlicedSprite mBackground;
    protected FSprite mLogo;
    protected FUISpinner mSpinner;

    protected List<FSprite> mDragons = new List<FSprite>();

    public FPageLoading() : base("Loading")
    {
    }

    public override void Initialize()
    {
        // The page fades in over 0.25 seconds and out over 0.1 seconds, and these settings are
        // assigned before base.Initialize runs.
        DarkenLowerPages = true;
        TransitionDialogInTime = 0.25f;
        TransitionDialogOutTime = 0.1f;
        TransitionStyle = TransitionStyles.Fade;

        base.Initialize();

        // create collider and menu
        {
            mCollider = new FUICollider("LoadingCollider", false);
            // The collider takes whole-number sizes, so fractional screen sizes are floored, for
            // example 1136.5 to 1136.
            mCollider.SetSize((int)Math.Floor(Futile.Screen.Width), (int)Math.Floor(Futile.Screen.Height));
            mCollider.AddSimpleConstraintX(Futile.Screen.Width);
            mCollider.AddSimpleConstraintY(Futile.Screen.Height);
            AddChild(mCollider);

            mDialog = new FNode("LoadingDialog");
            mDialog.AddSimpleConstraintX(Futile.Screen.Width);
            mDialog.AddSimpleConstraintY(Futile.Screen.Height);
            AddChild(mDialog);
        }

        {
            mBackground = new FSlicedSprite("Background", "BlackSquare.png");
            // The background is 10% larger than the screen on each axis, for example 2112x1188 on
            // a 1920x1080 screen.
            mBackground.AddSimpleConstraintX(Futile.Screen.Width * 1.1f);
            mBackground.AddSimpleConstraintY(Futile.Screen.Height * 1.1f);
            mDialog.AddChild(mBackground);


            mSpinner = new FUISpinner();
            // A 57-unit spinner placed 32 units in from the right and bottom edges.
            mSpinner.AddSimpleConstraintX(57, null, Sides.Right, Sides.Right, -32);
            mSpinner.AddSimpleConstraintY(57, null, Sides.Bottom, Sides.Bottom, 32);
            mDialog.AddChild(mSpinner);
        }

        HandleResize();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        TransitionIn(mDialog);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
    }

    protected override void OnCompleteTransitionIn(AbstractGoTween tween)
    {
        base.OnCompleteTransitionIn(tween);
        // Raised after the base handling finishes; with no subscribers nothing happens.
        if (HandleLoadTransitionComplete != null)
            HandleLoadTransitionComplete();
    }

    /// <summary>
    /// The overload with no arguments moves the dialog out and returns true.
    /// </summary>
    public override bool TransitionOut()
    {
        TransitionOut(mDialog);
        return true;
    }

    protected override void OnCompleteTransitionOut(AbstractGoTween tween)
    {
        base.OnCompleteTransitionOut(tween);
        if (HandleTransitionOutComplete != null)
            HandleTransitionOutComplete();
    }

    /// <summary>
    /// Passes on the result of PokeSpinner.
    /// </summary>
    public bool UpdateSpinner()
    {
        return mSpinner.PokeSpinner();
    }

    public event Action HandleLoadTransitionComplete;
    public event Action HandleTransitionOutComplete;
}
