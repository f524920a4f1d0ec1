/*
 * Builds and runs a settings page with a full-screen collider and a dialog node. The dialog holds
 * a title, three on/off toggles (hitpoint bars, music, effects), About, Credits and Privacy
 * buttons, and a version label. Layout creates each widget once and reapplies its constraints on
 * every call, chaining them vertically so each control hangs below the one before it. The toggle
 * handlers write the new setting to the sound manager or world and to player data, and the data is
 * saved when the page finishes transitioning out. SyncSettings refreshes the toggle states from
 * the current values.
 */
using UnityEngine;
using System;
using ValviLix;

public class FPageOptions : FUIPage
{
    /// <summary>
    /// Sets the transition timings: the dialog eases in over 0.5 s and out over 0.35 s, while the
    /// fade is slightly shorter in both directions (0.25 s in, 0.2 s out).
    /// </summary>
    public FPageOptions( string name ) : base( name ) 
    {
        TransitionDialogInEaseType = GoEaseType.ExpoOut;
        TransitionDialogOutEaseType = GoEaseType.SineIn;
        TransitionDialogInTime = 0.5f;
        TransitionDialogOutTime = 0.35f;
        TransitionFadeInTime = 0.25f;
        TransitionFadeOutTime = 0.2f;
    }

    /// <summary>
    /// Layout constants in screen units, read on every Layout call; because they are mutable
    /// statics, changing one moves the matching widget for every instance the next time it lays
    /// out.
    /// </summary>
    public static Vector2 cTitleSize = new Vector2(512, 84);
    public static Vector2 cTitleOffset = new Vector2(0, -16);

    /// <summary>
    /// Toggles sit 180 units right of centre, with their labels pulled 20 units toward the left
    /// side.
    /// </summary>
    public static float cToggleButtonOffset = 180.0f;
    public static float cToggleButtonTextOffset = -20.0f;
    /// <summary>
    /// Vertical gaps for the chain. The first toggle's top sits 28 units below the title's bottom,
    /// each later toggle 40 below the previous one, About 48 below the last toggle, and each text
    /// button after that 47 below its predecessor.
    /// </summary>
    public static float cTitleToToggleButtonSpacing = 28.0f;
    public static float cToggleButtonSpacing = 40.0f;
    public static float cToggleButtonToButtonSpacing = 48.0f;
    public static float cButtonSpacing = 47.0f;
    public static Vector2 cToggleButtonSize = new Vector2(36.0f, 36.0f);
    public static Vector2 cDebugButtonOffset = new Vector2(-16.0f, 16.0f);
    public static Vector2 cTextButtonSize = new Vector2(450, FHUD.DefaultButtonHeight);
    public static Vector2 cRateAppButtonSize = new Vector2(250, FHUD.DefaultButtonHeight);
    public static Vector2 cRateAppButtonOffset = new Vector2(16.0f, 16.0f);
    public static float cToggleTextSize = 36;

    /// <summary>
    /// Full-screen collider sized to the floored screen dimensions; it is also the anchor the
    /// dragon sprite is pinned to.
    /// </summary>
    protected FUICollider mBackground;
    /// <summary>
    /// Parent of every visible control, and the node passed to TransitionIn and TransitionOut, so
    /// the whole dialog animates as one.
    /// </summary>
    protected FNode mDialog;
    protected FLabel mTitle;
    protected FLabel mVersionLabel;
    protected FSlicedSprite mDialogBackground;
    protected FUIButton mBackButton;
    /// <summary>
    /// The three toggles hold cached widgets, but their Checked state is re-read from live settings
    /// in Layout and SyncSettings.
    /// </summary>
    protected FUIToggleButton mHPBarButton;
    protected FUIToggleButton mMusicVolumeButton;
    protected FUIToggleButton mFXVolumeButton;
    protected FUIButton mAboutButton;
    protected FUIButton mCreditsButton;
    protected FUIButton mDebugButton;
    protected FUIButton mRestorePurchasesButton;
    protected FUIIconAndTextButton mFacebookButton;
    protected FSprite mDragon;

    protected FUIButton mPrivacyPolicy;

    /// <summary>
    /// Forces a landscape layout right after base initialisation, so every widget exists before the
    /// page is first shown.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        this.TransitionStyle = FUIPage.TransitionStyles.Right;
        this.Layout(FNode.LayoutStyles.Landscape);
    }

	/// <summary>
	/// Safe to call repeatedly: each widget is created only when its field is still null, but its
	/// constraints are reapplied on every pass. Order matters, because each control's vertical
	/// constraint references the control above it (title, HP toggle, music, effects, About,
	/// Credits). That predecessor therefore has to be created first.
	/// </summary>
	public override void Layout( FNode.LayoutStyles style )
	{
		base.Layout( style );

        if (mBackground == null)
        {
            mBackground = new FUICollider("OptionsCollider", false);
        }
        // Flooring means a 1024.6-wide screen gives a 1024-wide collider.
        mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
        mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
        AddChild(mBackground);

        if (mDialog == null)
        {
            mDialog = new FNode("DialogOptions");
        }
        mDialog.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
        mDialog.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
		AddChild( mDialog );

        if (mDialogBackground == null)
        {
            mDialogBackground = new FSlicedSprite("BGSolid.png");
        }
        // Sized to 1.2 times the screen, so on a 1024 × 768 screen the background is 1228.8 ×
        // 921.6 and overhangs every edge while centred.
        mDialogBackground.AddSimpleConstraintX(Futile.Screen.Width * 1.2f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
        mDialogBackground.AddSimpleConstraintY(Futile.Screen.Height * 1.2f, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
        mDialog.AddChild(mDialogBackground);

        if (mDragon == null)
        {
            mDragon = new FSprite("Dragon", FHUD.DragonSpriteName);
        }
        // Anchored right-to-right and bottom-to-bottom against mBackground, so the dragon sits
        // flush in the screen's bottom-right corner.
        mDragon.AddSimpleConstraintX(FHUD.DragonSpriteSize.x, mBackground, FNode.Sides.Right, FNode.Sides.Right, 0.0f);
        mDragon.AddSimpleConstraintY(FHUD.DragonSpriteSize.y, mBackground, FNode.Sides.Bottom, FNode.Sides.Bottom, 0.0f);
        mDialog.AddChild(mDragon);

        if( mTitle == null )
		{
            mTitle = new FLabel(FHUD.DefaultTitleFontStyle, FLoc.GetString("Options"), 72);
		}
        mTitle.AddSimpleConstraintX(cTitleSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, cTitleOffset.x);
        mTitle.AddSimpleConstraintY(cTitleSize.y, null, FNode.Sides.Top, FNode.Sides.Top, cTitleOffset.y);
		mDialog.AddChild( mTitle );

        if (mBackButton == null)
        {
            mBackButton = new FUIButton("BackButton");
            mBackButton.SetColliderSizeScale(1.7f, 1.7f);
            mBackButton.SetBackground(FHUD.DefaultButtonBGImage);
            mBackButton.SetForeground("UIHome.png", 0.6f);
            // Removing the handler before adding it keeps exactly one subscription even if this
            // block runs again. The same pattern is used for each button below.
            mBackButton.HandleRelease -= HandleBackButton;
            mBackButton.HandleRelease += HandleBackButton;
        }
        mBackButton.AddSimpleConstraintX(FHUD.DefaultButtonHeight, null, FNode.Sides.Left, FNode.Sides.Left, 20.0f);
        mBackButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, null, FNode.Sides.Top, FNode.Sides.Top, -10.0f);
        mDialog.AddChild(mBackButton);

        if (mHPBarButton == null)
        {
            mHPBarButton = new FUIToggleButton("ToggleHPBars");
            mHPBarButton.SetForeground("ButtonOnSmall.png");
            mHPBarButton.SetForegroundUnchecked("ButtonOffSmall.png");
            mHPBarButton.SetText(FLoc.GetString("HitpointOption"), FHUD.DefaultFontStyle, cToggleTextSize, FNode.Sides.Left, cToggleButtonTextOffset);
            mHPBarButton.HandleRelease -= HandleToggleHPBarsButton;
            mHPBarButton.HandleRelease += HandleToggleHPBarsButton;
        }
        // Re-read on every layout so the toggle reflects the stored preference, not whatever state
        // the widget last had.
        mHPBarButton.Checked = FApp.PlayerData.HitpointBarsAlwaysOn;
        mHPBarButton.AddSimpleConstraintX(cToggleButtonSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, cToggleButtonOffset);
        mHPBarButton.AddSimpleConstraintY(cToggleButtonSize.y, mTitle, FNode.Sides.Bottom, FNode.Sides.Top, -cTitleToToggleButtonSpacing);
        mDialog.AddChild(mHPBarButton);
			
        if (mMusicVolumeButton == null)
        {
            mMusicVolumeButton = new FUIToggleButton("MusicVolume");
            mMusicVolumeButton.SetForeground("ButtonOnSmall.png");
            mMusicVolumeButton.SetForegroundUnchecked("ButtonOffSmall.png");
            mMusicVolumeButton.SetText(FLoc.GetString("MusicVolume"), FHUD.DefaultFontStyle, cToggleTextSize, FNode.Sides.Left, cToggleButtonTextOffset);
            mMusicVolumeButton.HandleRelease -= HandleMusicVolumeButton;
            mMusicVolumeButton.HandleRelease += HandleMusicVolumeButton;
        }
        // A toggle shows on for any music volume above zero, matching the handler, which only
        // switches between zero and the default.
        mMusicVolumeButton.Checked = FApp.SoundManager.MusicVolume > 0;
        mMusicVolumeButton.AddSimpleConstraintX(cToggleButtonSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, cToggleButtonOffset);
        mMusicVolumeButton.AddSimpleConstraintY(cToggleButtonSize.y, mHPBarButton, FNode.Sides.Bottom, FNode.Sides.Top, -cToggleButtonSpacing);
        mDialog.AddChild(mMusicVolumeButton);

        if (mFXVolumeButton == null)
        {
            mFXVolumeButton = new FUIToggleButton("FXVolume");
            mFXVolumeButton.SetForeground("ButtonOnSmall.png");
            mFXVolumeButton.SetForegroundUnchecked("ButtonOffSmall.png");
            mFXVolumeButton.SetText(FLoc.GetString("FXVolume"), FHUD.DefaultFontStyle, cToggleTextSize, FNode.Sides.Left, cToggleButtonTextOffset);
            mFXVolumeButton.HandleRelease -= HandleFXVolumeButton;
            mFXVolumeButton.HandleRelease += HandleFXVolumeButton;
        }
        mFXVolumeButton.Checked = FApp.SoundManager.EffectVolume > 0;
        mFXVolumeButton.AddSimpleConstraintX(cToggleButtonSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, cToggleButtonOffset);
        mFXVolumeButton.AddSimpleConstraintY(cToggleButtonSize.y, mMusicVolumeButton, FNode.Sides.Bottom, FNode.Sides.Top, -cToggleButtonSpacing);
        mDialog.AddChild(mFXVolumeButton);

        // About is chained below whatever node this variable holds, so another control can be
        // inserted above About by reassigning it.
        FNode lBelowButton = mFXVolumeButton;
 
        if (mAboutButton == null)
        {
            mAboutButton = new FUIButton("About");
            mAboutButton.SetBackground(FHUD.DefaultButtonBGImage);
            mAboutButton.SetText(FLoc.GetString("About"), FHUD.DefaultButtonFontStyle, cToggleTextSize, 14);
            mAboutButton.HandleRelease -= HandleAboutButton;
            mAboutButton.HandleRelease += HandleAboutButton;
        }
        mAboutButton.AddSimpleConstraintX(cTextButtonSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0);
        mAboutButton.AddSimpleConstraintY(cTextButtonSize.y, lBelowButton, FNode.Sides.Bottom, FNode.Sides.Top, -cToggleButtonToButtonSpacing);
        mDialog.AddChild(mAboutButton);

        if (mCreditsButton == null)
        {
            mCreditsButton = new FUIButton("Credits");
            mCreditsButton.SetBackground(FHUD.DefaultButtonBGImage);
            mCreditsButton.SetText(FLoc.GetString("Credits"), FHUD.DefaultButtonFontStyle, cToggleTextSize, 14);
            mCreditsButton.HandleRelease -= HandleCreditsButton;
            mCreditsButton.HandleRelease += HandleCreditsButton;
        }
        mCreditsButton.AddSimpleConstraintX(cTextButtonSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0);
        mCreditsButton.AddSimpleConstraintY(cTextButtonSize.y, mAboutButton, FNode.Sides.Bottom, FNode.Sides.Top, -cButtonSpacing);
        mDialog.AddChild(mCreditsButton);

        if (mPrivacyPolicy == null)
        {
            mPrivacyPolicy = new FUIButton("Privacy Policy");
            mPrivacyPolicy.SetBackground(FHUD.DefaultButtonBGImage);
            mPrivacyPolicy.SetText(FLoc.GetString("PrivacyPolicy"), FHUD.DefaultButtonFontStyle, cToggleTextSize, 14);
            mPrivacyPolicy.HandleRelease -= HandlePrivacyPolicyButton;
            mPrivacyPolicy.HandleRelease += HandlePrivacyPolicyButton;
        }
        mPrivacyPolicy.AddSimpleConstraintX(cTextButtonSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0);
        mPrivacyPolicy.AddSimpleConstraintY(cTextButtonSize.y, mCreditsButton, FNode.Sides.Bottom, FNode.Sides.Top, -cButtonSpacing);
        mDialog.AddChild(mPrivacyPolicy);

        if (mVersionLabel == null)
        {
            // The version text is built here once, and HandleAddedToStage rebuilds it on every
            // appearance.
            mVersionLabel = new FLabel(FHUD.DefaultFontStyle, FLoc.Format("Version", FVersionInfo.GetVersionString() ), 24);
            mVersionLabel.Color = FUtil.FromHex(this.Color, "bf7313");
            mVersionLabel.Justify(FNode.Sides.Right, FNode.Sides.CenterY);
        }
        // Pinned 16 units in from the right and bottom edges, using the same offset vector as the
        // mirrored corner position.
        mVersionLabel.AddSimpleConstraintX(300, null, FNode.Sides.Right, FNode.Sides.Right, cDebugButtonOffset.x);
        mVersionLabel.AddSimpleConstraintY(48, null, FNode.Sides.Bottom, FNode.Sides.Bottom, cDebugButtonOffset.y);
        mDialog.AddChild(mVersionLabel);

        // Runs after every child has its constraints, so the constraint pass sees the complete
        // layout.
        ResizeChildren();
	}

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Refreshes the version string each time the page is shown, not only when the label is
        // first created.
        mVersionLabel.Text = FLoc.Format("Version", FVersionInfo.GetVersionString());

        this.TransitionIn(mDialog);
    }

    /// <summary>
    /// Flips the stored flag, then pushes it to the live world if one exists. With no world, only
    /// the stored flag changes.
    /// </summary>
    protected void HandleToggleHPBarsButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.PlayerData.HitpointBarsAlwaysOn = !FApp.PlayerData.HitpointBarsAlwaysOn;
        if (FApp.World != null)
        {
            if (FApp.PlayerData.HitpointBarsAlwaysOn)
            {
                FApp.World.TurnOnHitpointBars();
            }
            else
            {
                FApp.World.TurnOffHitpointBars();
            }
        }
    }

    protected void HandleBackButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        this.TransitionOut(mDialog);
    }

    /// <summary>
    /// Starts the same exit transition as the on-screen back button, but without the click sound,
    /// and returns true.
    /// </summary>
    public override bool HandleAndroidBackButton()
    {
        this.TransitionOut(mDialog);
        return true;
    }

    /// <summary>
    /// Toggles between zero and the default music volume. For example, a current volume of 0
    /// becomes the default, and any positive volume, even one below the default, becomes 0. The new
    /// value goes to both the sound manager and player data, and player data is written to storage
    /// when the page closes.
    /// </summary>
    protected void HandleMusicVolumeButton(FUIButton button, FTouch touch)
    {
        float lNewVolume = FSoundManager.DefaultMusicVolume;
        if (FApp.SoundManager.MusicVolume > 0)
        {
            lNewVolume = 0;
        }
        FApp.SoundManager.MusicVolume = lNewVolume;
        FApp.PlayerData.MusicVolume = lNewVolume;
        FApp.SoundManager.PlaySoundSet("UIButton");
    }

    /// <summary>
    /// Works the same way for effect volume. The click sound is played only after the new volume is
    /// applied.
    /// </summary>
    protected void HandleFXVolumeButton(FUIButton button, FTouch touch)
    {
        float lNewVolume = FSoundManager.DefaultEffectVolume;
        if (FApp.SoundManager.EffectVolume > 0)
        {
            lNewVolume = 0;
        }
        FApp.SoundManager.EffectVolume = lNewVolume;
        FApp.PlayerData.EffectVolume = lNewVolume;
        FApp.SoundManager.PlaySoundSet("UIButton");
    }

    /// <summary>
    /// Pushes the About page onto the HUD's page stack.
    /// </summary>
    protected void HandleAboutButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageAbout);
    }

    protected void HandleCreditsButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageCredits);
    }

    protected void HandleAchievementsButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FAchievementManager.ShowAchievementsUI();
    }

    protected void HandleDebugButton(FUIButton button, FTouch touch)
    {
    }

    protected void HandleRestorePurchasesButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FIAPManager.RestorePurchases(null, null);
    }

    /// <summary>
    /// Persists all settings changed on this page before the base class finishes the exit, so every
    /// change made here is saved once per close, not once per tap.
    /// </summary>
    protected override void OnCompleteTransitionOut(AbstractGoTween tween)
    {
        FApp.PlayerData.Save(true, null);
        base.OnCompleteTransitionOut(tween);
    }

    /// <summary>
    /// Updates the toggle states from the current player data and sound volumes. The null checks
    /// let it run before Layout has created the toggles, in which case it does nothing.
    /// </summary>
    public void SyncSettings()
    {
        if (mHPBarButton != null)
        {
            mHPBarButton.Checked = FApp.PlayerData.HitpointBarsAlwaysOn;
        }
        if (mMusicVolumeButton != null)
        {
            mMusicVolumeButton.Checked = FApp.SoundManager.MusicVolume > 0;
        }
        if (mFXVolumeButton != null)
        {
            mFXVolumeButton.Checked = FApp.SoundManager.EffectVolume > 0;
        }
    }

    /// <summary>
    /// Opens the external privacy page through the plugin relay's custom URL handler.
    /// </summary>
    public void HandlePrivacyPolicyButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        ValviLix.FPluginRelay.Instance.HandleCustomURL("http://studio.example/privacy/");
    }
}
