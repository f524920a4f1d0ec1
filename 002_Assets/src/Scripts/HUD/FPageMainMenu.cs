/*
 * Builds and runs the title menu page. Layout creates each node once and re-applies size
 * constraints from the current screen every time it runs, placing the play, options and news
 * buttons around the screen middle. While the page is on stage it listens to the static
 * FNewsManager.NewsUpdated event, which refreshes the news button and badge and can open the news
 * page on its own; the listener is removed when the page leaves the stage. Play replaces this page
 * with the meta map, while options and news are pushed on top of it.
 */
using UnityEngine;
using System;

public class FPageMainMenu : FUIPage
{
    public FPageMainMenu(string name) : base(name)
    {
        // The dialog eases in over 0.5 s and out over 0.35 s; the fades take 0.25 s and 0.2 s.
        TransitionDialogInEaseType = GoEaseType.ExpoOut;
        TransitionDialogOutEaseType = GoEaseType.SineIn;
        TransitionDialogInTime = 0.5f;
        TransitionDialogOutTime = 0.35f;
        TransitionFadeInTime = 0.25f;
        TransitionFadeOutTime = 0.2f;
    }

    public static Vector2 cTitleSize = new Vector2(500, 72);
    public static Vector2 cTitleOffset = new Vector2(0, -16);
    public static Vector2 cButtonSize = new Vector2(450, FHUD.DefaultButtonHeight);
    public static float cButtonsOffset = -40.0f;
    public static float cButtonSpacing = 20.0f;
    public static float cButtonTextSize = 36;
    public static float cBadgeSize = 40.0f;
    public static Vector2 cVersionOffset = new Vector2(-16.0f, 16.0f);

    protected FUICollider mBackground;
    protected FNode mDialog;
    protected FSlicedSprite mDialogBackground;
    protected FSprite mDragon;
    protected FLabel mTitle;
    protected FUIButton mPlayButton;
    protected FUIButton mOptionsButton;
    protected FUIButton mNewsButton;
    protected FUIVisualText mNewsBadge;
    protected FLabel mVersionLabel;

    public override void Initialize()
    {
        base.Initialize();
        this.TransitionStyle = FUIPage.TransitionStyles.Fade;
        // Layout runs here so that the nodes exist before the page is shown. HandleAddedToStage
        // reads mVersionLabel without a null check, so it needs this to have run.
        this.Layout(FNode.LayoutStyles.Landscape);
    }

    public override void Layout(FNode.LayoutStyles style)
    {
        base.Layout(style);

        if (mBackground == null)
        {
            mBackground = new FUICollider("MainMenuCollider", false);
        }
        // The full-screen collider is sized in whole pixels, rounded down.
        mBackground.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mBackground.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
        mBackground.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
        AddChild(mBackground);

        if (mDialog == null)
        {
            mDialog = new FNode("DialogMainMenu");
        }
        mDialog.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
        mDialog.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
        AddChild(mDialog);

        if (mDialogBackground == null)
        {
            mDialogBackground = new FSlicedSprite("BGSolid.png");
        }
        // The backdrop is 1.2 times the screen in each direction, so it reaches past every screen
        // edge.
        mDialogBackground.AddSimpleConstraintX(Futile.Screen.Width * 1.2f, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f);
        mDialogBackground.AddSimpleConstraintY(Futile.Screen.Height * 1.2f, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f);
        mDialog.AddChild(mDialogBackground);

        if (mDragon == null)
        {
            mDragon = new FSprite("Dragon", FHUD.DragonSpriteName);
        }
        // The dragon is tied to the right and bottom sides of the full-screen collider.
        mDragon.AddSimpleConstraintX(FHUD.DragonSpriteSize.x, mBackground, FNode.Sides.Right, FNode.Sides.Right, 0.0f);
        mDragon.AddSimpleConstraintY(FHUD.DragonSpriteSize.y, mBackground, FNode.Sides.Bottom, FNode.Sides.Bottom, 0.0f);
        mDialog.AddChild(mDragon);

        if (mTitle == null)
        {
            mTitle = new FLabel("MainMenuTitle", FHUD.DefaultTitleFontStyle, FLoc.GetString("MainMenu.Title"), 72);
        }
        mTitle.AddSimpleConstraintX(cTitleSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, cTitleOffset.x);
        mTitle.AddSimpleConstraintY(cTitleSize.y, null, FNode.Sides.Top, FNode.Sides.Top, cTitleOffset.y);
        mDialog.AddChild(mTitle);

        if (mOptionsButton == null)
        {
            mOptionsButton = new FUIButton("OptionsButton");
            mOptionsButton.SetBackground(FHUD.DefaultButtonBGImage);
            mOptionsButton.SetText(FLoc.GetString("Options"), FHUD.DefaultButtonFontStyle, cButtonTextSize, 14);
            // Removing the handler before adding it keeps a single subscription even if this runs
            // twice.
            mOptionsButton.HandleRelease -= HandleOptionsButton;
            mOptionsButton.HandleRelease += HandleOptionsButton;
        }
        mOptionsButton.AddSimpleConstraintX(cButtonSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0);
        // Options is the anchor, centred and offset by cButtonsOffset from the middle. Play and
        // news are placed on opposite sides of it, each cButtonSpacing away.
        mOptionsButton.AddSimpleConstraintY(cButtonSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, cButtonsOffset);
        mDialog.AddChild(mOptionsButton);

        if (mPlayButton == null)
        {
            mPlayButton = new FUIButton("PlayButton");
            mPlayButton.SetBackground(FHUD.DefaultButton1BGImage);
            mPlayButton.SetText(FLoc.GetString("PlayButton"), FHUD.DefaultButtonFontStyle, cButtonTextSize, 14);
            mPlayButton.HandleRelease -= HandlePlayButton;
            mPlayButton.HandleRelease += HandlePlayButton;
        }
        mPlayButton.AddSimpleConstraintX(cButtonSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0);
        mPlayButton.AddSimpleConstraintY(cButtonSize.y, mOptionsButton, FNode.Sides.Top, FNode.Sides.Bottom, cButtonSpacing);
        mDialog.AddChild(mPlayButton);

        if (mNewsButton == null)
        {
            mNewsButton = new FUIButton("NewsButton");
            mNewsButton.SetBackground(FHUD.DefaultButtonBGImage);
            mNewsButton.SetText(FLoc.GetString("MainMenu.News"), FHUD.DefaultButtonFontStyle, cButtonTextSize, 14);
            mNewsButton.HandleRelease -= HandleNewsButton;
            mNewsButton.HandleRelease += HandleNewsButton;
        }
        mNewsButton.AddSimpleConstraintX(cButtonSize.x, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0);
        mNewsButton.AddSimpleConstraintY(cButtonSize.y, mOptionsButton, FNode.Sides.Bottom, FNode.Sides.Top, -cButtonSpacing);
        mDialog.AddChild(mNewsButton);

        if (mNewsBadge == null)
        {
            mNewsBadge = new FUIVisualText("NewsBadge");
            mNewsBadge.SetBackground("ButtonInternal.png");
            mNewsBadge.SetBackgroundColor(FUtil.ColorFromHex("C61C32"));
            mNewsBadge.SetText("0", FHUD.DefaultFontStyle, 32.0f);
            mNewsBadge.JustifyText(cBadgeSize, cBadgeSize, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
        }
        // The badge is tied to the news button's right and top sides with a -7 offset on each
        // axis.
        mNewsBadge.AddSimpleConstraintX(cBadgeSize, mNewsButton, FNode.Sides.Right, FNode.Sides.Center, -7);
        mNewsBadge.AddSimpleConstraintY(cBadgeSize, mNewsButton, FNode.Sides.Top, FNode.Sides.Middle, -7);
        mDialog.AddChild(mNewsBadge);

        if (mVersionLabel == null)
        {
            // The version text is built here and refreshed every time the page is added to the
            // stage.
            mVersionLabel = new FLabel("MainMenuVersion", FHUD.DefaultFontStyle, FLoc.Format("Version", FVersionInfo.GetVersionString()), 24);
            mVersionLabel.Color = FUtil.FromHex(this.Color, "bf7313");
            mVersionLabel.Justify(FNode.Sides.Right, FNode.Sides.CenterY);
        }
        mVersionLabel.AddSimpleConstraintX(300, null, FNode.Sides.Right, FNode.Sides.Right, cVersionOffset.x);
        mVersionLabel.AddSimpleConstraintY(48, null, FNode.Sides.Bottom, FNode.Sides.Bottom, cVersionOffset.y);
        mDialog.AddChild(mVersionLabel);

        // Syncs the news button and the badge with the news data after each layout.
        UpdateButtonState();
        ResizeChildren();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Unsubscribing before subscribing keeps one listener across repeated stage additions.
        // HandleRemovedFromStage undoes it, so the static event no longer reaches this page while
        // it is off stage.
        FNewsManager.NewsUpdated -= HandleNewsUpdated;
        FNewsManager.NewsUpdated += HandleNewsUpdated;

        mVersionLabel.Text = FLoc.Format("Version", FVersionInfo.GetVersionString());
        UpdateButtonState();

        this.TransitionIn(mDialog);
    }

    public override void HandleRemovedFromStage()
    {
        FNewsManager.NewsUpdated -= HandleNewsUpdated;
        base.HandleRemovedFromStage();
    }

    // the play text, and the news button: enabled when there is news, with a badge counting the news not seen yet
    public void UpdateButtonState()
    {
        // Does nothing before Layout has created the buttons.
        if (mPlayButton == null)
        {
            return;
        }

        // The play text is read again from localization each time.
        mPlayButton.SetText(FLoc.GetString("PlayButton"));

        int unseenCount = 0;
        bool unseenPopup = false;
        // Without player data, -1 is passed as the last item seen.
        int lastSeen = FApp.PlayerData != null ? FApp.PlayerData.LastNewsItemSeen : -1;
        FNewsManager.GetUnseenNewsItemData(lastSeen, out unseenCount, out unseenPopup);

        // The button is enabled whenever any news exists, even if all of it has been seen; the
        // badge hides at a count of zero.
        mNewsButton.Enable(FNewsManager.GetNumNewsItems() > 0);
        mNewsBadge.Visible = unseenCount > 0;
        mNewsBadge.SetText(unseenCount.ToString());
    }

    protected void HandleNewsUpdated()
    {
        UpdateButtonState();
        ShowNewsPopupIfNeeded();
    }

    // news marked Popup opens by itself once, while the menu is the top page
    protected void ShowNewsPopupIfNeeded()
    {
        // Show requests must not be queued, and player data must exist.
        if (!IsTopPage || FApp.QueueShowRequests || FApp.PlayerData == null)
        {
            return;
        }
        int unseenCount = 0;
        bool unseenPopup = false;
        FNewsManager.GetUnseenNewsItemData(FApp.PlayerData.LastNewsItemSeen, out unseenCount, out unseenPopup);
        if (unseenPopup)
        {
            FApp.HUD.PushPage(FApp.HUD.PageNews);
            // Refreshes the badge after the news page is opened.
            UpdateButtonState();
        }
    }

    protected override void OnCompleteTransitionIn(AbstractGoTween tween)
    {
        base.OnCompleteTransitionIn(tween);
        // Checked here as well as on news updates, so news that arrived during the transition can
        // still pop up once the menu is shown.
        ShowNewsPopupIfNeeded();
    }

    protected void HandlePlayButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        // The menu is popped before the meta map is pushed, so it is replaced rather than left
        // underneath; the options and news handlers push over it instead.
        FApp.HUD.PopPage(this);
        FApp.HUD.PushPage(FApp.HUD.PageMetaMap);
    }

    protected void HandleOptionsButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageOptions);
    }

    protected void HandleNewsButton(FUIButton button, FTouch touch)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");
        FApp.HUD.PushPage(FApp.HUD.PageNews);
        // Refreshes the badge after opening the news page, as ShowNewsPopupIfNeeded does.
        UpdateButtonState();
    }
}
