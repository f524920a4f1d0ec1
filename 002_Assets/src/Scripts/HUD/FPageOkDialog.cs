/*
 * Builds and runs a popup page with a title, an optional visual (an icon with text, an allocated
 * model or a game-object node), wrapped body text, an optional spinner, up to two buttons and an
 * optional close tab. While modal, it sits over a full-screen collider. Callers configure it with
 * the Setup methods and then call SetupFinalize. From then on, every change and every Layout
 * reruns LayoutDialog, which recomputes the height and rebuilds all constraints from the current
 * fields. A button press plays a sound, starts Close and then calls the stored callback, and
 * mClosing turns later presses into no-ops until the page is added to the stage again.
 */
using System;
using UnityEngine;

public class FPageOkDialog : FUIPage
{
	public enum Styles
	{
		Normal,
		Fancy
	}

	public enum AndroidBackButtonType
	{
		None,
		Button0,
		Button1
	}

	/// <summary>
	/// Layout sizes shared by all dialogs. These are mutable statics, so a change affects every
	/// later layout of every instance.
	/// </summary>
	public static Vector2 cDialogSize = new Vector2(668.0f, 360.0f);
	public static Vector2 cGONodeSize = new Vector2(160.0f, 160.0f);
	public static Vector2 cButtonSize = new Vector2(220.0f, FHUD.DefaultButtonHeight);
	public static Vector2 cCloseButtonSize = new Vector2(56.0f, 56.0f);
	public static float cTitleHeight = 78.0f;
	public static float cTitleOffset = 24.0f;
	public static float cTitlePtSize = 48.0f;
	public static float cBodyPtSize = 36.0f;
	public static float cBodyMinHeight = 48.0f;
	public static float cIconSize = 96.0f;
	public static float cSpinnerSize = 64.0f;
	public static float cBorder = 30.0f;
	public static float cSpacing = 12.0f;
	/// <summary>
	/// Extra height reserved at the bottom when any button exists, because buttons are centred at
	/// an offset of 7 from the background's bottom edge.
	/// </summary>
	public static float cButtonClearance = 50.0f;

	protected FUICollider mCollider;
	protected FNode mDialog;
	protected FSlicedSprite mBackground;
	protected FSlicedSprite mTitleBackground;
	protected FSprite mDragon;
	protected FLabel mTitleLabel;
	protected FLabel mBodyLabel;
	protected FNode mVisual;
	/// <summary>
	/// Space LayoutDialog reserves for mVisual; SetVisual always sets it together with mVisual.
	/// </summary>
	protected Vector2 mVisualSize;
	protected FUIButton mButton0;
	protected FUIButton mButton1;
	protected FUIButton mCloseButton;
	protected FSprite mSpinner;

	/// <summary>
	/// Each callback runs after the dialog has started closing; null means the button only closes
	/// the dialog.
	/// </summary>
	protected Action mButton0Press;
	protected Action mButton1Press;
	protected Styles mStyle = Styles.Normal;
	/// <summary>
	/// Only SetupWarn clears this. While it is true, LayoutDialog stretches mCollider over the
	/// whole screen.
	/// </summary>
	protected bool mModal = true;
	/// <summary>
	/// Set by SetupFinalize. Before that, setup calls only store state and no layout runs.
	/// </summary>
	protected bool mFinalized;
	/// <summary>
	/// Close sets this and HandleAddedToStage clears it, so a closed page that is shown again
	/// responds to presses.
	/// </summary>
	protected bool mClosing;

	public FPageOkDialog(string name) : base(name)
	{
		// By default, a back press acts as Button0.
		AndroidBackButton = AndroidBackButtonType.Button0;

		mCollider = new FUICollider(name + "Collider", false);
		mDialog = new FNode(name + "Dialog");
		mBackground = new FSlicedSprite(name + "Background", "VectorBox06.png");
		mTitleLabel = new FLabel(name + "Title", FHUD.DefaultTitleFontStyle, string.Empty, cTitlePtSize);
		mBodyLabel = new FLabel(name + "Body", FHUD.DefaultFontStyle, string.Empty, cBodyPtSize);
		// The body wraps at the clip width LayoutDialog sets, and top justification makes extra
		// lines grow downward from below the title or visual.
		mBodyLabel.ClipAndWrap(true);
		mBodyLabel.JustificationY = FNode.Sides.Top;

		Initialize();
	}

	public AndroidBackButtonType AndroidBackButton { get; set; }

	public FNode Dialog
	{
		get { return mDialog; }
	}

	public FSlicedSprite Background
	{
		get { return mBackground; }
	}

	public override void Initialize()
	{
		base.Initialize();
		DarkenLowerPages = true;
	}

	public void SetupStyle(Styles style)
	{
		mStyle = style;
	}

	public void SetupText(string titleText, string bodyText)
	{
		mTitleLabel.Text = titleText;
		mBodyLabel.Text = bodyText;
	}

	public void SetupVisualTextAndTitle(string titleText, string bodyText, string bodyIcon, string iconText)
	{
		SetupText(titleText, bodyText);

		// The icon and caption share one node of 608 by 96 (dialog width minus both borders, by
		// icon height). The icon's right side and the 304-wide label's left side are each anchored
		// cSpacing away from the node's centre.
		FNode visual = new FNode(Name + "Visual");
		FSprite icon = new FSprite(Name + "VisualIcon", bodyIcon);
		icon.AddSimpleConstraintX(cIconSize, null, FNode.Sides.Center, FNode.Sides.Right, -cSpacing);
		icon.AddSimpleConstraintY(cIconSize, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
		visual.AddChild(icon);

		FLabel iconLabel = new FLabel(Name + "VisualText", FHUD.DefaultStrokeTitleFontStyle, iconText, cTitlePtSize);
		iconLabel.JustificationX = FNode.Sides.Left;
		iconLabel.AddSimpleConstraintX(cDialogSize.x * 0.5f - cBorder, null, FNode.Sides.Center, FNode.Sides.Left, cSpacing);
		iconLabel.AddSimpleConstraintY(cIconSize, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
		visual.AddChild(iconLabel);

		SetVisual(visual, new Vector2(cDialogSize.x - cBorder * 2.0f, cIconSize));
	}

	public void SetupModel(FVisualDefinition vd, string animName)
	{
		// When vd is null or allocates no node, the current visual is left untouched.
		if (vd == null)
		{
			return;
		}
		FNode node = vd.AllocateNode();
		if (node == null)
		{
			return;
		}
		SetVisual(node, cGONodeSize);
		if (FUtil.Valid(animName))
		{
			node.PlayAnim(animName, true);
		}
	}

	public void SetupGONode(FGameObjectNode node, string animName)
	{
		if (node == null)
		{
			return;
		}
		SetVisual(node, cGONodeSize);
		if (FUtil.Valid(animName))
		{
			node.PlayAnim(animName, true);
		}
	}

	public void SetupSingleButton(string buttonText, Action press)
	{
		// CreateButton reuses an existing Button0 and only relabels it. Any second button is
		// removed so that layout centres this one.
		mButton0 = CreateButton(mButton0, "Button0", FHUD.DefaultButton1BGImage, buttonText, HandleButton0Release);
		mButton0Press = press;
		RemoveButton(ref mButton1);
		mButton1Press = null;
	}

	public void SetupDoubleButton(string buttonText0, Action press0, string buttonText1, Action press1)
	{
		// Both buttons are reused when present, so a dialog can go from one button to two without
		// rebuilding Button0.
		mButton0 = CreateButton(mButton0, "Button0", FHUD.DefaultButton1BGImage, buttonText0, HandleButton0Release);
		mButton0Press = press0;
		mButton1 = CreateButton(mButton1, "Button1", FHUD.DefaultButton2BGImage, buttonText1, HandleButton1Release);
		mButton1Press = press1;
	}

	public void SetupVisualButton(string buttonText, string buttonIcon, Action press)
	{
		// CreateIconButton always builds a new button, so the old Button0 must be detached first
		// or it would stay in the dialog.
		RemoveButton(ref mButton0);
		mButton0 = CreateIconButton("Button0", FHUD.DefaultButton1BGImage, buttonText, buttonIcon, HandleButton0Release);
		mButton0Press = press;
		RemoveButton(ref mButton1);
		mButton1Press = null;
	}

	public void SetupJITButtons(string buttonText0, string buttonIcon0, Action press0, string buttonText1, Action press1)
	{
		RemoveButton(ref mButton0);
		mButton0 = CreateIconButton("Button0", FHUD.DefaultButton1BGImage, buttonText0, buttonIcon0, HandleButton0Release);
		mButton0Press = press0;
		mButton1 = CreateButton(mButton1, "Button1", FHUD.DefaultButton2BGImage, buttonText1, HandleButton1Release);
		mButton1Press = press1;
	}

	public void SetupCloseButton()
	{
		if (mCloseButton == null)
		{
			mCloseButton = new FUIButton("CloseButton");
			// The touch area is 1.5 times the tab size in each direction.
			mCloseButton.SetColliderSizeScale(1.5f, 1.5f);
			mCloseButton.SetBackground("CloseTab.png");
			mCloseButton.HandleRelease += HandleCloseButtonRelease;
		}
		// Before finalizing, the tab is only created, and LayoutDialog places it later.
		if (mFinalized)
		{
			LayoutDialog();
		}
	}

	// a warning closes itself after duration seconds, has no buttons and lets taps through to the pages under it
	public void SetupWarn(float duration)
	{
		RemoveButton(ref mButton0);
		RemoveButton(ref mButton1);
		mButton0Press = null;
		mButton1Press = null;
		mModal = false;
		// The collider has to be removed here because LayoutDialog only adds it while mModal is
		// true.
		mCollider.RemoveFromContainer();
		// After duration seconds Close runs, and Close ignores any call made while mClosing is
		// set.
		AddAction(new FNodeActionSequence(new FNodeActionDelay(duration), new FNodeActionCallMethod(Close)));
		if (mFinalized)
		{
			LayoutDialog();
		}
	}

	public void SetupFinalize()
	{
		mFinalized = true;
		LayoutDialog();
	}

	public override void Layout(FNode.LayoutStyles style)
	{
		// Reruns the dialog layout after the page's own layout, so the collider and the dialog
		// follow a new screen size.
		base.Layout(style);
		if (mFinalized)
		{
			LayoutDialog();
		}
	}

	protected void LayoutDialog()
	{
		float screenWidth = Futile.Screen.Width;
		float screenHeight = Futile.Screen.Height;
		// Usable width inside the border for the title, body and visual: 668 - 2*30 = 608.
		float innerWidth = cDialogSize.x - cBorder * 2.0f;

		if (mModal)
		{
			// The collider covers the whole screen, centred, with its size floored to whole units.
			mCollider.SetSize(Mathf.FloorToInt(screenWidth), Mathf.FloorToInt(screenHeight));
			mCollider.AddSimpleConstraintX(screenWidth, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
			mCollider.AddSimpleConstraintY(screenHeight, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
			AddChild(mCollider);
		}

		// The clip width must be set and the quads rebuilt before TextHeight is read; otherwise
		// the height would reflect the previous text or wrap width.
		mBodyLabel.TextParams.ClipWidth = innerWidth;
		mBodyLabel.CreateTextQuads();
		float bodyHeight = FUtil.Valid(mBodyLabel.Text) ? Mathf.Max(mBodyLabel.TextHeight, cBodyMinHeight) : 0.0f;

		// Height stacks the title, visual, body, spinner and button space. With no visual or
		// spinner, a body 100 high and one button: 24+78+12 = 114, +100+12 = 226, +50 = 276. With
		// an empty body and a button: 114+0+12+50 = 176, which is raised to 180 below.
		float height = cTitleOffset + cTitleHeight + cSpacing;
		if (mVisual != null)
		{
			height += mVisualSize.y + cSpacing;
		}
		height += bodyHeight + cSpacing;
		if (mSpinner != null)
		{
			height += cSpinnerSize + cSpacing;
		}
		if (mButton0 != null || mButton1 != null)
		{
			height += cButtonClearance;
		}
		// The dialog is never shorter than half the base dialog height, which is 180.
		height = Mathf.Max(height, cDialogSize.y * 0.5f);

		mDialog.AddSimpleConstraintX(cDialogSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
		mDialog.AddSimpleConstraintY(height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
		AddChild(mDialog);

		mBackground.AddSimpleConstraintX(cDialogSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
		mBackground.AddSimpleConstraintY(height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
		mDialog.AddChild(mBackground);

		// The Fancy sprites are created once and then kept for later layouts.
		if (mStyle == Styles.Fancy)
		{
			if (mTitleBackground == null)
			{
				mTitleBackground = new FSlicedSprite(Name + "TitleBackground", "VectorBox04.png");
			}
			mTitleBackground.AddSimpleConstraintX(innerWidth, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
			// The title background and the title label share the same slot, cTitleOffset below the
			// background's top.
			mTitleBackground.AddSimpleConstraintY(cTitleHeight, mBackground, FNode.Sides.Top, FNode.Sides.Top, -cTitleOffset);
			mDialog.AddChild(mTitleBackground);

			if (mDragon == null)
			{
				mDragon = new FSprite("Dragon", FHUD.DragonSpriteName);
			}
			mDragon.AddSimpleConstraintX(FHUD.DragonSpriteSize.x, mBackground, FNode.Sides.Right, FNode.Sides.Right, -FHUD.DragonSpriteOffset.x);
			mDragon.AddSimpleConstraintY(FHUD.DragonSpriteSize.y, mBackground, FNode.Sides.Bottom, FNode.Sides.Bottom, FHUD.DragonSpriteOffset.y);
			mDialog.AddChild(mDragon);
		}

		mTitleLabel.AddSimpleConstraintX(innerWidth, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
		mTitleLabel.AddSimpleConstraintY(cTitleHeight, mBackground, FNode.Sides.Top, FNode.Sides.Top, -cTitleOffset);
		mDialog.AddChild(mTitleLabel);

		// Each element hangs cSpacing below the bottom of the one above it: the title, then the
		// visual if any, then the body.
		FNode above = mTitleLabel;
		if (mVisual != null)
		{
			mVisual.AddSimpleConstraintX(mVisualSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
			mVisual.AddSimpleConstraintY(mVisualSize.y, above, FNode.Sides.Bottom, FNode.Sides.Top, -cSpacing);
			mDialog.AddChild(mVisual);
			above = mVisual;
		}

		mBodyLabel.AddSimpleConstraintX(innerWidth, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
		// An empty body still gets a label 1 unit tall, and the spinner is anchored below that
		// label.
		mBodyLabel.AddSimpleConstraintY(Mathf.Max(bodyHeight, 1.0f), above, FNode.Sides.Bottom, FNode.Sides.Top, -cSpacing);
		mDialog.AddChild(mBodyLabel);

		if (mSpinner != null)
		{
			mSpinner.AddSimpleConstraintX(cSpinnerSize, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
			mSpinner.AddSimpleConstraintY(cSpinnerSize, mBodyLabel, FNode.Sides.Bottom, FNode.Sides.Top, -cSpacing);
			mDialog.AddChild(mSpinner);
		}

		// Two buttons sit on either side of the centre with a 60-unit gap (cBorder on each side),
		// Button0 on the left and Button1 on the right. A lone button is centred.
		if (mButton0 != null && mButton1 != null)
		{
			mButton0.AddSimpleConstraintX(cButtonSize.x, null, FNode.Sides.Center, FNode.Sides.Right, -cBorder);
			mButton1.AddSimpleConstraintX(cButtonSize.x, null, FNode.Sides.Center, FNode.Sides.Left, cBorder);
		}
		else if (mButton0 != null)
		{
			mButton0.AddSimpleConstraintX(cButtonSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
		}
		else if (mButton1 != null)
		{
			mButton1.AddSimpleConstraintX(cButtonSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f);
		}
		if (mButton0 != null)
		{
			mButton0.AddSimpleConstraintY(cButtonSize.y, mBackground, FNode.Sides.Bottom, FNode.Sides.Middle, 7.0f);
			mDialog.AddChild(mButton0);
		}
		if (mButton1 != null)
		{
			mButton1.AddSimpleConstraintY(cButtonSize.y, mBackground, FNode.Sides.Bottom, FNode.Sides.Middle, 7.0f);
			mDialog.AddChild(mButton1);
		}

		if (mCloseButton != null)
		{
			// The close tab is centred near the background's top-right corner, cSpacing in from
			// each edge.
			mCloseButton.AddSimpleConstraintX(cCloseButtonSize.x, mBackground, FNode.Sides.Right, FNode.Sides.Center, -cSpacing);
			mCloseButton.AddSimpleConstraintY(cCloseButtonSize.y, mBackground, FNode.Sides.Top, FNode.Sides.Middle, -cSpacing);
			mDialog.AddChild(mCloseButton);
		}

		ResizeChildren();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		mClosing = false;
		TransitionIn(mDialog);
	}

	public void EnableButton1(bool enable)
	{
		if (mButton1 != null)
		{
			mButton1.Enable(enable);
		}
	}

	public void SetButton0Visible(bool visible)
	{
		if (mButton0 != null)
		{
			mButton0.Visible = visible;
			// The collider is disabled as well so that a hidden button takes no taps. The back
			// button then closes the dialog instead of pressing Button0.
			mButton0.Collider.Enabled = visible;
		}
	}

	public void SetButton0Text(string text)
	{
		if (mButton0 != null)
		{
			mButton0.SetText(text);
		}
	}

	public void SetBodyText(string text)
	{
		mBodyLabel.Text = text;
		if (mFinalized)
		{
			LayoutDialog();
		}
	}

	public Vector2 GetButton0Position()
	{
		if (mButton0 == null)
		{
			// Returns zero when there is no Button0, which cannot be told apart from a button at
			// the origin.
			return Vector2.zero;
		}
		// The button is a child of mDialog, so the dialog's own position is added.
		return mDialog.Position + mButton0.Position;
	}

	public void TurnOnSpinner()
	{
		if (mSpinner == null)
		{
			mSpinner = new FSprite(Name + "Spinner", "UIGear.png");
			// The spinner repeats a tween that adds 360 to Rotation over 1.5.
			mSpinner.AddAction(new FNodeActionRepeat(-1, new FNodeActionTweenPropertyByFloat(1.5f, "Rotation", 360.0f)));
		}
		if (mFinalized)
		{
			LayoutDialog();
		}
	}

	public void TurnOffSpinner()
	{
		if (mSpinner == null)
		{
			return;
		}
		// Actions are stopped before the spinner is detached. The field is then cleared so that
		// TurnOnSpinner builds a fresh spinner and LayoutDialog drops its height.
		mSpinner.StopAllActions();
		mSpinner.RemoveFromContainer();
		mSpinner = null;
		if (mFinalized)
		{
			LayoutDialog();
		}
	}

	public void Close()
	{
		if (mClosing)
		{
			return;
		}
		mClosing = true;
		// A page that is not on has nothing to transition, so it is removed from the HUD at once.
		if (!On)
		{
			FApp.HUD.RemovePage(this);
			return;
		}
		TransitionOut(mDialog);
	}

	public override bool HandleAndroidBackButton()
	{
		switch (AndroidBackButton)
		{
			case AndroidBackButtonType.Button0:
				// Back presses Button0 only when it exists and is visible; otherwise the dialog
				// closes without a callback. Either way, the back press is consumed.
				if (mButton0 != null && mButton0.Visible)
				{
					PressButton0();
				}
				else
				{
					Close();
				}
				return true;
			case AndroidBackButtonType.Button1:
				// A present Button1 with a disabled collider swallows the back press without
				// acting. Only a missing Button1 falls back to Close.
				if (mButton1 != null)
				{
					if (mButton1.Collider.Enabled)
					{
						PressButton1();
					}
				}
				else
				{
					Close();
				}
				return true;
		}
		// With None, the back press is left unhandled for others.
		return false;
	}

	protected void SetVisual(FNode visual, Vector2 size)
	{
		// Setting the same node again keeps it attached, while a different previous visual is
		// detached.
		if (mVisual != null && mVisual != visual)
		{
			mVisual.RemoveFromContainer();
		}
		mVisual = visual;
		mVisualSize = size;
		if (mFinalized)
		{
			LayoutDialog();
		}
	}

	protected FUIButton CreateButton(FUIButton button, string name, string background, string text, Action<FUIButton, FTouch> release)
	{
		// The release handler is attached only when the button is built, so reusing a button never
		// subscribes it twice.
		if (button == null)
		{
			button = new FUIButton(name);
			button.SetBackground(background, true);
			button.HandleRelease += release;
		}
		button.SetText(text, FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, 14.0f);
		return button;
	}

	protected FUIButton CreateIconButton(string name, string background, string text, string icon, Action<FUIButton, FTouch> release)
	{
		FUIIconAndTextButton button = new FUIIconAndTextButton(name);
		button.SetBackground(background, true);
		// The icon is 60% of the button height.
		button.AddIconAndLabel(icon, text, cButtonSize.y * 0.6f, FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, 14.0f, 8.0f);
		button.HandleRelease += release;
		return button;
	}

	protected void RemoveButton(ref FUIButton button)
	{
		if (button != null)
		{
			// Passing by ref lets the caller's field be nulled, which LayoutDialog reads as no
			// button.
			button.RemoveFromContainer();
			button = null;
		}
	}

	protected void PressButton0()
	{
		if (mClosing)
		{
			return;
		}
		FApp.SoundManager.PlaySoundSet("UIButton");
		// The callback is read before Close and invoked after it. It therefore runs while the
		// dialog is already closing, and a second press is ignored.
		Action press = mButton0Press;
		Close();
		if (press != null)
		{
			press();
		}
	}

	protected void PressButton1()
	{
		if (mClosing)
		{
			return;
		}
		FApp.SoundManager.PlaySoundSet("UIButton");
		Action press = mButton1Press;
		Close();
		if (press != null)
		{
			press();
		}
	}

	protected void HandleButton0Release(FUIButton button, FTouch touch)
	{
		PressButton0();
	}

	protected void HandleButton1Release(FUIButton button, FTouch touch)
	{
		PressButton1();
	}

	protected void HandleCloseButtonRelease(FUIButton button, FTouch touch)
	{
		// The close tab closes the dialog without invoking either button callback.
		if (mClosing)
		{
			return;
		}
		FApp.SoundManager.PlaySoundSet("UIButton");
		Close();
	}
}
