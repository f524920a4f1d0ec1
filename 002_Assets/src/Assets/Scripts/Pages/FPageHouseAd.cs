/*
 * Shows a modal ad page: a dialog with a black backing, a tap area, a close button and a frame,
 * plus a spinning gear until an image arrives. Setup stores the placement entry that is told about
 * taps and dismissals. SetMainTexture turns a Texture2D into an atlas and a sprite scaled to fit
 * the dialog. RemoveMainTexture unloads them when the page leaves the stage or a new image
 * replaces them. A tap on the ad, the close button or the Android back button reports to the
 * entry, slides the dialog out and clears the entry.
 */
using UnityEngine;

public class FPageHouseAd : FUIPage
{
    /// <summary>
    /// Inset between the dialog edge and its content; the sprite fit subtracts 34, twice this
    /// value.
    /// </summary>
    protected const float cBorderSize = 17;
    protected const float cAdWidth = 560;
    protected const float cAdHeight = 750;
    protected const float cPortraitWidth = 594;
    protected const float cPortraitHeight = 784;

    protected FUICollider mBackground;

    protected FNode mDialog;
    protected FSprite mDialogBackground;
    protected FSprite mAdSprite;
    protected FUIButton mCancelButton;
    protected FSlicedSprite mDialogFrame;
    protected FUICollider mAdClickCollider;
    protected FSprite mSpinner;

    /// <summary>
    /// Pixel size of the current ad texture; zero until SetMainTexture, and SetAdSpriteConstraints
    /// does nothing while it is zero.
    /// </summary>
    protected Vector2 mTextureSize = new Vector2(0, 0);

    protected string mAdAtlasName;

    /// <summary>
    /// Set by Setup and cleared by Cleanup; while null, taps and closes report to nothing.
    /// </summary>
    private FAdPlacementEntryIXTENOR mAdPlacementEntry;

    public FPageHouseAd()
        : base("HouseAd")
    {
    }

    public override void Initialize()
    {
        base.Initialize();

        TransitionStyle = TransitionStyles.Scale;
        DarkenLowerPages = true;

        // Called with AspectFill, so the portrait 594 x 784 size is used; only Landscape swaps
        // width and height.
        Layout(FNode.LayoutStyles.AspectFill);
    }

    public override void Layout(FNode.LayoutStyles style)
    {
        base.Layout(style);

        float dialogWidth = cPortraitWidth;
        float dialogHeight = cPortraitHeight;
        if (style == FNode.LayoutStyles.Landscape)
        {
            float temp = dialogWidth;
            dialogWidth = dialogHeight;
            dialogHeight = temp;
        }

        if (null == mBackground)
        {
            mBackground = new FUICollider("HouseAdCollider");
        }

        mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Scale);
        mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Scale);

        AddChild(mBackground);

        if (null == mDialog)
        {
            mDialog = new FNode("HouseAdDialog");
        }

        mDialog.AddSimpleConstraintX(dialogWidth, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Scale);
        mDialog.AddSimpleConstraintY(dialogHeight, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Scale);

        // pin dialog
        AddChild(mDialog);

        if (null == mDialogBackground)
        {
            mDialogBackground = new FSprite("WhiteSquare.png");
        }
        mDialogBackground.Color = Color.black;
        // Backing and tap area are inset by cBorderSize: 594 - 17 = 577 by 784 - 17 = 767 in
        // portrait.
        mDialogBackground.AddSimpleConstraintX(dialogWidth - cBorderSize,
            null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Scale);
        mDialogBackground.AddSimpleConstraintY(dialogHeight - cBorderSize, null,
            FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Scale);

        // pin
        mDialog.AddChild(mDialogBackground);

        if (null == mAdClickCollider)
        {
            mAdClickCollider = new FUICollider("AdClickCollider");

            // destroy
            mAdClickCollider.SignalPress -= HandleAdClick;
            // Subscribed only when the collider is first created, so repeated Layout calls never
            // add a second handler.
            mAdClickCollider.SignalPress += HandleAdClick;
        }

        mAdClickCollider.SetSize(Mathf.FloorToInt(dialogWidth - cBorderSize),
            Mathf.FloorToInt(dialogHeight - cBorderSize));
        mAdClickCollider.AddSimpleConstraintX(dialogWidth - cBorderSize, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Scale);
        mAdClickCollider.AddSimpleConstraintY(dialogHeight - cBorderSize, null,
            FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Scale);
        // pin
        mDialog.AddChild(mAdClickCollider);

        // On a later Layout an existing ad is re-added and the spinner removed; without an ad the
        // gear shows until SetMainTexture.
        if (null != mAdSprite)
        {
            // pin
            mDialog.AddChild(mAdSprite);

            TurnOffSpinner();
        }
        else
        {
            TurnOnSpinner();
        }

        if (null == mCancelButton)
        {
            mCancelButton = new FUIButton("HouseAdCancelButton");
        }

        // Scales the button's collider by 2 in each direction relative to the button art.
        mCancelButton.SetColliderSizeScale(2.0f, 2.0f);
        mCancelButton.SetBackground("Crossmark.png", false);
       
        // add handler
        mCancelButton.HandleRelease -= HandleCancelButton;
        mCancelButton.HandleRelease += HandleCancelButton;

        // add constraints
        mCancelButton.AddSimpleConstraintX(56, null, FNode.Sides.Right, FNode.Sides.Right, -21, FNode.ScaleControls.Scale);
        mCancelButton.AddSimpleConstraintY(56, null, FNode.Sides.Top, FNode.Sides.Top, -21, FNode.ScaleControls.Scale);

        // pin
        mDialog.AddChild(mCancelButton);

        
        if (null == mDialogFrame)
        {
            mDialogFrame = new FSlicedSprite("VectorBox05.png");
        }
        
        mDialogFrame.AddSimpleConstraintX(dialogWidth, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Scale);
        mDialogFrame.AddSimpleConstraintY(dialogHeight, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Scale);
        mDialog.AddChild(mDialogFrame);


        // resize children
        ResizeChildren();

        // The sprite's constraints depend on mDialog.Extents, so they are re-applied after
        // ResizeChildren has sized the dialog.
        if (null != mAdSprite)
        {
            SetAdSpriteConstraints();
            mAdSprite.HandleResize();
        }
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        TransitionIn(mDialog);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        // Leaving the stage releases the ad sprite and its atlas, so a later showing needs
        // SetMainTexture again.
        RemoveMainTexture();
    }

    public void Setup(FAdPlacementEntryIXTENOR adPlacementEntry)
    {
        mAdPlacementEntry = adPlacementEntry;
    }

    protected void Cleanup()
    {
        mAdPlacementEntry = null;
    }

    public void TurnOff()
    {
        TransitionOut(mDialog);
        Cleanup();
    }

    public void SetMainTexture(string textureName, Texture2D texture)
    {
        // Any earlier ad and atlas are released first; with a null texture, or before Layout has
        // created the dialog, nothing new is loaded.
        RemoveMainTexture();
        if (null != texture && null != mDialog)
        {
            mAdAtlasName = textureName;
            Futile.AtlasManager.LoadAtlasFromTexture(textureName, texture);
            mTextureSize.x = texture.width;
            mTextureSize.y = texture.height;

            mAdSprite = new FSprite(textureName);
            SetAdSpriteConstraints();

            // pin
            mDialog.AddChild(mAdSprite);


            // Re-adding the close button and frame after the sprite keeps them drawn above it.
            if (null != mCancelButton)
            {
                mDialog.AddChild(mCancelButton);
            }
            if (null != mDialogFrame)
            {
                mDialog.AddChild(mDialogFrame);
            }

            TurnOffSpinner();

            mAdSprite.HandleResize();
        }
    }
    public void RemoveMainTexture()
    {
        if (null != mAdSprite)
        {
            if (null != mDialog)
            {
                // unpin
                mDialog.RemoveChild(mAdSprite);
            }

            mAdSprite = null;
        }

        // Skips unloading when no atlas name was recorded; the name is cleared so a second call
        // does nothing.
        if (null != mAdAtlasName && mAdAtlasName.Length > 0)
        {
            Futile.AtlasManager.UnloadAtlas(mAdAtlasName);
            mAdAtlasName = null;
        }
    }

    protected void SetAdSpriteConstraints()
    {
        if (null == mAdSprite)
        {
            return;
        }

        if (null == mDialog)
        {
            return;
        }

        // Without a texture size the ratios below would divide by zero, so nothing is constrained.
        if (mTextureSize.x <= FUtil.Epsilon ||
            mTextureSize.y <= FUtil.Epsilon)
        {
            return;
        }

        float desiredWidth = mDialog.Extents.width-34;
        float desiredHeight = mDialog.Extents.height-34;

        // The smaller ratio fits the whole image inside the dialog minus 34. For a 594 x 784
        // dialog and a 1120 x 1500 texture, both ratios are 0.5, giving 560 x 750 and gaps of 17;
        // a 560 x 560 texture gives ratio 1 and gaps of 17 and 112.
        float widthRatio = desiredWidth / mTextureSize.x;
        float heightRatio = desiredHeight / mTextureSize.y;

        float resizeFactor = Mathf.Min(widthRatio, heightRatio);

        desiredWidth = mTextureSize.x * resizeFactor;
        desiredHeight = mTextureSize.y * resizeFactor;

        float widthGap = (mDialog.Extents.width - desiredWidth) * 0.5f;
        float heightGap = (mDialog.Extents.height - desiredHeight) * 0.5f;

        // Each edge is pinned inward by its gap, centring the sprite; the right and top offsets
        // are negated to point inward.
        mAdSprite.AddConstraint(FNode.Sides.Left, mDialog, FNode.Sides.Left, widthGap, FNode.ScaleControls.Scale);
        mAdSprite.AddConstraint(FNode.Sides.Right, mDialog, FNode.Sides.Right, (-1.0f * widthGap), FNode.ScaleControls.Scale);
        mAdSprite.AddConstraint(FNode.Sides.Top, mDialog, FNode.Sides.Top, (-1.0f * heightGap), FNode.ScaleControls.Scale);
        mAdSprite.AddConstraint(FNode.Sides.Bottom, mDialog, FNode.Sides.Bottom, heightGap, FNode.ScaleControls.Scale);

    }

    protected void TurnOnSpinner()
    {
        // The endless rotation is added only when the gear is created, so repeated calls do not
        // stack actions.
        if (null == mSpinner)
        {
            mSpinner = new FSprite("UIGear.png");
            mSpinner.AddAction(new FNodeActionRepeat(-1, new FNodeActionTweenPropertyByFloat(1.5f, "Rotation", 360.0f)));
        }
        mSpinner.AddSimpleConstraintX(64, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0, FNode.ScaleControls.Scale);
        mSpinner.AddSimpleConstraintY(64, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0, FNode.ScaleControls.Scale);

        mDialog.AddChild(mSpinner);
    }

    protected void TurnOffSpinner()
    {
        if (null == mSpinner)
        {
            return;
        }

        // Removing and nulling means the next TurnOnSpinner builds a new gear.
        mSpinner.RemoveFromContainer();
        mSpinner = null;
    }

    protected void HandleCancelButton(FUIButton button, FTouch touch)
    {
        // Dismissal is reported only when Setup supplied an entry; Cleanup then clears it, so
        // later presses report nothing.
        if (mAdPlacementEntry != null)
        {
            mAdPlacementEntry.AdPanelDismiss();
        }
        
        FApp.SoundManager.PlaySoundSet("UIButton");
        TransitionOut(mDialog);
        Cleanup();

    }

    public override bool HandleAndroidBackButton()
    {
        if (mAdPlacementEntry != null)
        {
            mAdPlacementEntry.AdPanelDismiss();
        }
        
        TransitionOut(mDialog);
        Cleanup();
        return true;
    }

    protected void HandleAdClick(FUICollider collider, FTouch touch)
    {
        if (mAdPlacementEntry != null)
        {
            // A press on the ad area reports a tap rather than a dismissal, then closes the page
            // as the close button does.
            mAdPlacementEntry.AdPanelTap();
        }
        
        FApp.SoundManager.PlaySoundSet("UIButton");
        TransitionOut(mDialog);
        Cleanup();
    }
}
