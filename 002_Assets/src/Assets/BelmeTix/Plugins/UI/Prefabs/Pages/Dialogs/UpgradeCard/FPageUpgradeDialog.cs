/// <summary>
/// Modal card-upgrade dialog with a title, the card's upgrade details, body text, the player's
/// balance of one resource and two buttons with caller-supplied actions. Setup builds or reuses
/// every child and lays it out in a column under the title, with a full-screen collider behind the
/// dialog. Setup must run before the page is shown and before the Set*Text methods, because it
/// creates the nodes they use. Each button plays a sound, runs its action and then transitions the
/// dialog out. Tapping the resource widget opens an information dialog about that resource.
/// </summary>
public class FPageUpgradeDialog : FUIPage
{
	protected FNode mDialog;
	protected FUICollider mUpgradeCollider;
	protected FSlicedSprite mBackground;
	protected FUIButton mButton0;
	protected FUIButton mButton1;
	protected FLabel mTitleLabel;
	protected FLabel mBodyLabel;
	protected FCardUpgradeDetailsSlot mUpgradeInfo;
	
	protected FLabel mResourceLabel;
	protected FUIButton mResourceBG;
	protected FUIButton mResourceIcon;
	protected FUIPinballText mResourceText;
	protected FResourceType mRType;
	
	public FPageUpgradeDialog (string name) : base(name)
	{
	}

	protected static UnityEngine.Vector2 cDialogDimensions = new UnityEngine.Vector2(668.0f, 568.0f);
	protected static UnityEngine.Vector2 cBodyDimensions = new UnityEngine.Vector2(608.0f, 150.0f);
	protected static UnityEngine.Vector2 cUpgradeDetailsSlotSize = new UnityEngine.Vector2(440.0f, 100.0f);

	/// <summary>
	/// Hold the actions run by the two buttons. Setup replaces them only when it is given a
	/// non-null action.
	/// </summary>
	protected event System.Action mButton0Press;
	protected event System.Action mButton1Press;

	public override void Initialize()
	{
		base.Initialize();
		
		TransitionStyle = FUIPage.TransitionStyles.Left;
		DarkenLowerPages = true;
	}

	public void Setup(FResourceType rType, FCard card, string titleText, string bodyText, string buttonText0, System.Action press0, string buttonText1, System.Action press1)
	{
		mRType = rType;
		
		if (mUpgradeCollider == null)
		{
			// The collider is sized to the whole screen, floored to whole pixels, and is added
			// before the dialog so it sits behind it.
			mUpgradeCollider = new FUICollider("UpgradeCollider", false);
		}

		mUpgradeCollider.SetSize(UnityEngine.Mathf.FloorToInt(Futile.Screen.Width), UnityEngine.Mathf.FloorToInt(Futile.Screen.Height));
		mUpgradeCollider.AddSimpleConstraintX(Futile.Screen.Width, null, Sides.CENTER_X, Sides.CENTER_X, 0.0f, ScaleControls.BOTH_SIDES);
		mUpgradeCollider.AddSimpleConstraintY(Futile.Screen.Height, null, Sides.CENTER_Y, Sides.CENTER_Y, 0.0f, ScaleControls.BOTH_SIDES);
		AddChild(mUpgradeCollider);

		if (mDialog == null)
		{
			mDialog = new FNode("UpgradeDialog");
		}
		
		mDialog.AddSimpleConstraintX(cDialogDimensions.x, null, Sides.CENTER_X, Sides.CENTER_X, 0.0f, ScaleControls.BOTH_SIDES);
		mDialog.AddSimpleConstraintY(cDialogDimensions.y, null, Sides.CENTER_Y, Sides.CENTER_Y, 0.0f, ScaleControls.BOTH_SIDES);
		AddChild(mDialog);
		
		if (mBackground == null)
		{
			mBackground = new FSlicedSprite("VectorBox06.png");
		}

		mBackground.AddSimpleConstraintX(cDialogDimensions.x, null, Sides.CENTER_X, Sides.CENTER_X, 0.0f, ScaleControls.BOTH_SIDES);
		mBackground.AddSimpleConstraintY(cDialogDimensions.y, null, Sides.CENTER_Y, Sides.CENTER_Y, 0.0f, ScaleControls.BOTH_SIDES);
		mDialog.AddChild(mBackground);
		
		if (mTitleLabel == null)
		{
			// Each control is created only on the first Setup call; later calls update its text
			// and re-add constraints on the same instance.
			mTitleLabel = new FLabel(FHUD.DefaultTitleFontStyle, titleText, 48.0f);
		}

		mTitleLabel.Text = titleText;
		mTitleLabel.AddSimpleConstraintX(608.0f, null, Sides.CENTER_X, Sides.CENTER_X, 0.0f, ScaleControls.BOTH_SIDES);
		mTitleLabel.AddSimpleConstraintY(78.0f, null, Sides.TOP, Sides.TOP, -24.0f, ScaleControls.BOTH_SIDES);
		mDialog.AddChild(mTitleLabel);
		
		// The upgrade details are built from the card's current level for the human player.
		int curLevel = card.GetLevel(FApp.PlayerData.HumanPlayer);

		if (mUpgradeInfo == null)
		{
			mUpgradeInfo = new FCardUpgradeDetailsSlot();
		}

		mUpgradeInfo.Init(card, curLevel, cUpgradeDetailsSlotSize);
		mUpgradeInfo.AddSimpleConstraintX(cUpgradeDetailsSlotSize.x, null, Sides.CENTER_X, Sides.CENTER_X, 0.0f, ScaleControls.BOTH_SIDES);
		mUpgradeInfo.AddSimpleConstraintY(cUpgradeDetailsSlotSize.y, mTitleLabel, Sides.BOTTOM, Sides.TOP, -50.0f, ScaleControls.BOTH_SIDES);
		mDialog.AddChild(mUpgradeInfo);
		
		if (mBodyLabel == null)
		{
			mBodyLabel = new FLabel(FHUD.DefaultFontStyle, bodyText, 36.0f);
			mBodyLabel.ClipAndWrap(true);
			mBodyLabel.JustificationY = FNode.Sides.TOP;
		}
		
		mBodyLabel.Text = bodyText;
		mBodyLabel.AddSimpleConstraintX(cBodyDimensions.x, Sides.CENTER_X, Sides.CENTER_X, 0.0f, ScaleControls.BOTH_SIDES);
		mBodyLabel.AddSimpleConstraintY(cBodyDimensions.y, mUpgradeInfo, Sides.BOTTOM, Sides.TOP, -30.0f, ScaleControls.BOTH_SIDES);
		mDialog.AddChild(mBodyLabel);

		if (mResourceLabel == null)
		{
			// This label's text is formatted from rType only when the label is first created.
			mResourceLabel = new FLabel(FHUD.DefaultFontStyle, FLoc.Format("UnlockCard.ResourceLabel", rType.VisibleName), 24.0f);
			mResourceLabel.JustificationX = Sides.RIGHT;
		}
		
		mResourceLabel.AddSimpleConstraintX(200f, null, Sides.CENTER_X, Sides.RIGHT, -25.0f, ScaleControls.BOTH_SIDES);
		mResourceLabel.AddSimpleConstraintY(FResourceLevelNode.cResourceBGSize.y, mBodyLabel, Sides.BOTTOM, Sides.TOP, -10.0f, ScaleControls.BOTH_SIDES);
		mDialog.AddChild(mResourceLabel);
		
		if (mResourceBG == null)
		{
			mResourceBG = new FUIButton("ResourceBG");
			mResourceBG.SetBackground("BGTrans.png", false);
			// The handler is removed before it is added, which prevents a duplicate subscription
			// if this line runs again.
			mResourceBG.HandleRelease -= HandleResourceButton;
			mResourceBG.HandleRelease += HandleResourceButton;
		}
		
		mResourceBG.AddSimpleConstraintX(FResourceLevelNode.cResourceBGSize.x, null, Sides.CENTER_X, Sides.LEFT, 25.0f, ScaleControls.BOTH_SIDES);
		mResourceBG.AddSimpleConstraintY(FResourceLevelNode.cResourceBGSize.y, mBodyLabel, Sides.BOTTOM, Sides.TOP, -10.0f, ScaleControls.BOTH_SIDES);
		mDialog.AddChild(mResourceBG);
		
		float iconSize = 32.0f;
		string strokeStyle = FHUD.DefaultStrokeTitleFontStyle;
		float ptSize = 24.0f;
		
		if (mResourceIcon == null)
		{
			mResourceIcon = new FUIButton("ResourceImage");
			mResourceIcon.HandleRelease -= HandleResourceButton;
			mResourceIcon.HandleRelease += HandleResourceButton;
		}
		
		// A resource type with no valid mini icon falls back to the gold icon.
		string iconName = rType.MiniIcon;
		
		if (!FUtil.Valid(iconName))
		{
			iconName = "IconCurrencyGoldMini.png";
		}
		
		mResourceIcon.SetBackground(iconName, false);
		mResourceIcon.AddSimpleConstraintX(iconSize, mResourceBG, Sides.LEFT, Sides.CENTER_X, 0.0f, ScaleControls.BOTH_SIDES);
		mResourceIcon.AddSimpleConstraintY(iconSize, mResourceBG, Sides.CENTER_Y, Sides.CENTER_Y, 0.0f, ScaleControls.BOTH_SIDES);
		mDialog.AddChild(mResourceIcon);
		
		if (mResourceText == null)
		{
			mResourceText = new FUIPinballText(strokeStyle, "0", ptSize);
			// The "{0:n0}" format shows the balance with group separators and no decimals, for
			// example 12345 as "12,345" in an English culture.
			mResourceText.FormatString = "{0:n0}";
			mResourceText.Justify(Sides.CENTER_X, Sides.CENTER_Y);
		}

		mResourceText.SetNumber(FApp.PlayerData.GetResourceAmount(rType), 0.1f, true, string.Empty);
		mResourceText.AddSimpleConstraintX(FResourceLevelNode.cResourceBGSize.x * 0.7f, mResourceBG, Sides.CENTER_X, Sides.CENTER_X, -5.0f, ScaleControls.BOTH_SIDES);
		mResourceText.AddSimpleConstraintY(FResourceLevelNode.cResourceBGSize.y, mResourceBG, Sides.CENTER_Y, Sides.CENTER_Y, 0.0f, ScaleControls.BOTH_SIDES);
		mDialog.AddChild(mResourceText);
		
		if (mButton0 == null)
		{
			mButton0 = new FUIButton("Button0");
			mButton0.SetBackground(FHUD.DefaultButton1BGImage, true);
			mButton0.SetText(buttonText0, FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, 14.0f);
			mButton0.HandleRelease -= HandleButton0Release;
			mButton0.HandleRelease += HandleButton0Release;
		}
		
		mButton0.SetText(buttonText0);
		mButton0.AddSimpleConstraintX(200, null, Sides.CENTER_X, Sides.LEFT, 40.0f, ScaleControls.BOTH_SIDES);
		mButton0.AddSimpleConstraintY(FHUD.DefaultButtonHeight, null, Sides.BOTTOM, Sides.CENTER_Y, 7.0f, ScaleControls.BOTH_SIDES);
		mDialog.AddChild(mButton0);
		
		// A null action leaves any action set by an earlier Setup call in place.
		if (press0 != null)
		{
			mButton0Press = press0;
		}
		
		if (mButton1 == null)
		{
			mButton1 = new FUIButton("Button1");
			mButton1.SetBackground(FHUD.DefaultButton2BGImage, true);
			mButton1.SetText(buttonText1, FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, 14.0f);
			mButton1.HandleRelease -= HandleButton1Release;
			mButton1.HandleRelease += HandleButton1Release;
		}
		
		mButton1.SetText(buttonText1);
		mButton1.AddSimpleConstraintX(200, null, Sides.CENTER_X, Sides.RIGHT, -40.0f, ScaleControls.BOTH_SIDES);
		mButton1.AddSimpleConstraintY(FHUD.DefaultButtonHeight, null, Sides.BOTTOM, Sides.CENTER_Y, 7.0f, ScaleControls.BOTH_SIDES);
		mDialog.AddChild(mButton1);
		
		if (press1 != null)
		{
			mButton1Press = press1;
		}
		
		// Runs after every child has been added, so all of the new constraints are applied
		// together.
		ResizeChildren();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		TransitionIn(mDialog);
	}

	protected void HandleResourceButton(FUIButton button, FTouch touch)
	{
		if (mRType == null)
		{
			return;
		}
		
		// The title and body are looked up under localization keys built from the resource's Name.
		FApp.HUD.OpenOkDialog(FLoc.GetString("MMResources." + mRType.Name + ".Title"), FLoc.GetString("MMResources." + mRType.Name + ".Body"));
		FApp.SoundManager.PlaySoundSet(mRType.SoundFX);
	}

	protected void HandleButton0Release(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		if (mButton0Press != null)
		{
			// The action runs before the dialog starts closing.
			mButton0Press();
		}
		
		TransitionOut(mDialog);
	}
	
	protected void HandleButton1Release(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		if (mButton1Press != null)
		{
			mButton1Press();
		}
		
		TransitionOut(mDialog);
	}
	
	public override bool HandleAndroidBackButton()
	{
		// The back button closes the dialog without running either button action.
		TransitionOut(mDialog);
		return true;
	}
	
	public void SetButton0Text(string text)
	{
		mButton0.SetText(text);
	}
	
	public void SetBodyText(string text)
	{
		mBodyLabel.Text = text;
	}
	
	public void SetTitleText(string text)
	{
		mTitleLabel.Text = text;
	}
}
