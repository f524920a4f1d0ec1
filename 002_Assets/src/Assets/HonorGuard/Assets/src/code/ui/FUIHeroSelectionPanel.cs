/*
 * Drives the selected-squad panel at the bottom-left of the game HUD: portrait, health bar, level
 * star, name tab, power button, a row of train, research and upgrade entries, a production queue,
 * a sell button and a details popup for the selected entry. Initialize builds the child nodes and
 * Layout gives them their fixed constraints. SetHero then decides which children are attached and
 * places entries left to right, advancing mFarRight; SyncBackground stretches the panel to that
 * width. Once on stage, HandleUpdate runs Sync every frame to refresh health, power state and the
 * queue. Successful train, research, upgrade and cancel actions re-run SetHero so the layout
 * matches the new state.
 */
using UnityEngine;
using System.Collections.Generic;

#pragma warning disable 0429
#pragma warning disable 0162

public class FUIHeroSelectionPanel : FNode, IHeroSquadEntryResponder {

	/// <summary>
	/// Set first thing in Initialize; until then Layout returns false without touching any
	/// constraint.
	/// </summary>
	protected bool mInitialized = false;

	/// <summary>
	/// Gap kept between the panel and its parent's left and bottom sides in Layout and
	/// SyncBackground.
	/// </summary>
	public static Vector2 cEdgeMargin = new Vector2(2, 2);
	public static Vector2 cInteriorSpacing = new Vector2(6, 6);
	/// <summary>
	/// Only the height of 182 lasts; SyncBackground replaces the width with mFarRight each time the
	/// content changes.
	/// </summary>
	public static Vector2 cSize = new Vector2(446, 182);

	public Vector2 Offset {
		get {
			return mOffset;
		}
		set {
			mOffset = value;
		}
	}

	protected Vector2 mOffset = Vector2.zero;

	protected FUICollider mBackgroundCollider;
	protected FSlicedSprite mBackground;
	/// <summary>
	/// Same as cSize; the width is likewise replaced by mFarRight in SyncBackground.
	/// </summary>
	public static Vector2 cBackgroundSize = new Vector2(446, 182);

	protected FNode mHeroNode;
	public static Vector2 cHeroNodeSize = new Vector2(108, 106);

	protected FSlicedSprite mHeroBackground;
	public static Vector2 cHeroBackgroundSize = new Vector2(108, 106);
	public static Vector2 cHeroBackgroundOffset = new Vector2(0, 0);

	protected FSprite mHeroIcon;
	public static Vector2 cHeroIconSize = new Vector2(96, 96);
	public static Vector2 cHeroIconOffset = new Vector2(6, -6);

	protected FUIProgressBar mHeroHitpointBar;
	public static Vector2 cHeroHitpointBarSize = new Vector2(96, 8);
	/// <summary>
	/// Four units narrower and shorter than the bar itself, so the fill stays inside the black
	/// backing square.
	/// </summary>
	public static Vector2 cHeroHitpointBarForegroundSize = new Vector2(92, 4);
	public static Vector2 cHeroHitpointBarOffset = new Vector2(0, 0);

	protected FNode mHeroNameNode;
	protected FSlicedSprite mHeroNameBackground;
	public static Vector2 cHeroNameBackgroundSize = new Vector2(446, 40);

	protected FLabel mHeroName;
	public static Vector2 cHeroNameSize = new Vector2(150, 28);
	public static Vector2 cHeroNameOffset = new Vector2(0, 0);
	public static Vector2 cHeroNameNodeOffset = new Vector2(0, -4);
	public static Vector2 cHeroNameWithPlayerNameOffset = new Vector2(0, 14);

	protected FLabel mPlayerName;
	public static Vector2 cPlayerNameSize = new Vector2(110, 16);
	public static Vector2 cPlayerNameOffset = new Vector2(0, 2);

	protected FUIButton mDeselectButton;
	public static Vector2 cDeselectButtonSize = new Vector2(36, 36);
	public static Vector2 cDeselectButtonOffset = new Vector2(1, -1);

	protected FUIVisualText mHeroLevel;
	public static Vector2 cHeroLevelOffset = new Vector2(-10, 6);
	/// <summary>
	/// Square side of the level star; JustifyText gives the digit a box 4 units taller than the
	/// font size, 34 for the current values.
	/// </summary>
	protected static float cLevelIconSize = 48;
	protected static float cLevelFontSize = 30;

	protected FUIButton mPowerButton;
	protected FSprite mPowerButtonForeground;
	protected FRadialWipeSprite mPowerTimer;
	public static Vector2 cPowerButtonBackgroundOffset = new Vector2(38, 32);
	/// <summary>
	/// Null whenever nothing valid is shown; SetHero stores null for a dying or dead squad, so a
	/// non-null value was alive when it was set.
	/// </summary>
	protected FSquad mHero = null;
	/// <summary>
	/// First entry of the hero's Powers. SetHero only sets it for a hero of the controlling player,
	/// while SyncHeroPower sets it for any owner.
	/// </summary>
	protected FPowerEntry mHeroPower = null;
	protected FLabel mPowerName;
	protected FLabel mPowerInstructions;
	public static Vector2 cPowerInstructionsOffset = new Vector2(300, 8);

	protected FUIButton mSellButton;
	public static Vector2 cSellButtonSize = new Vector2(72, 96);
	public static Vector2 cSellButtonIconSize = new Vector2(82, 82);
	public static Vector2 cSellButtonOffset = new Vector2(10, 0);
	
	protected FNode mQueueNode;
	public static Vector2 cQueueNodeOffset = new Vector2(6, 6);
	public static Vector2 cQueueNodeSize = new Vector2(240, 48);

	/// <summary>
	/// Pool of eight entries built once in Initialize and reused for every hero; mCurrentTrainIndex
	/// counts how many the current hero uses.
	/// </summary>
	protected List<FUIHeroSelectionPanelTrainEntry> mTrainEntries = new List<FUIHeroSelectionPanelTrainEntry>();
	public static Vector2 cTrainEntryOffset = new Vector2(8, 32);

	/// <summary>
	/// The four queue lists are parallel: index i in each refers to the same one of the five slots,
	/// so they must stay equal in length.
	/// </summary>
	protected List<FUIButton> mQueueButtons = new List<FUIButton>();
	protected List<FSlicedSprite> mQueueSlotBackgrounds = new List<FSlicedSprite>();
	protected List<FSlicedSprite> mQueueSlotForegrounds = new List<FSlicedSprite>();
	protected List<FRadialWipeSprite> mQueueButtonTimers = new List<FRadialWipeSprite>();
	public static Vector2 cQueueButtonSize = new Vector2(48, 48);
	public static Vector2 cQueueTimerSize = new Vector2(44, 44);
	public static Vector2 cQueueSlotForegroundSize = new Vector2(36, 36);
	/// <summary>
	/// Set by CalculateQueueSize. SyncQueue shows mQueueSizeLimit - 1 slots because unit 0 of the
	/// squad is skipped; a limit of 4 gives three slots.
	/// </summary>
	protected int mQueueSizeLimit = 1; // 1 is always available...

	protected FUIButton mHeroInfoButton;
	public static Vector2 cHeroInfoButtonOffset = new Vector2(6, 6);

	protected FNode mTrainPopupNode;
	protected FUICollider mTrainPopupCollider;
	protected FSlicedSprite mTrainPopupBackground1;
	protected FSprite mTrainPopupArrow;
	protected FSlicedSprite mTrainPopupBackground2;
	protected FLabel mTrainPopupTitle;
	protected FLabel mTrainInstructions;
	protected FUIButton mTrainButton;
	public static Vector2 cTrainPopupSize = new Vector2(400, 100);
	/// <summary>
	/// Used when the text half of the popup is hidden: only the 100 by 100 square holding the train
	/// button remains.
	/// </summary>
	public static Vector2 cTrainPopupSizePhone = new Vector2(100, 100);
	public static Vector2 cTrainPopupArrowSize = new Vector2(31, 19);
	public static Vector2 cTrainButtonSize = new Vector2(80, 80);
	public static Vector2 cTrainButtonForegroundSize = new Vector2(64, 64);
	public static Vector2 cTrainTitleSize = new Vector2(290, 36);
	public static Vector2 cTrainInstructionSize = new Vector2(290, 32);
	/// <summary>
	/// Five stat badges, parallel with the icon and number lists, shown in the text half of the
	/// popup by SyncTrainStats.
	/// </summary>
	protected List<FNode> mTrainStats;
	protected List<FSprite> mTrainStatIcons;
	protected List<FLabel> mTrainStatNumbers;
	/// <summary>
	/// Offsets are measured from the right side; each badge steps left by 64 + 2, so the five
	/// badges sit at -6, -72, -138, -204 and -270.
	/// </summary>
	public static Vector2 cStatMargin = new Vector2(-6, 5);
	public static Vector2 cStatSpacing = new Vector2(2, 0);
	public static Vector2 cStatSize = new Vector2(64, 32);
	public static Vector2 cStatIconSize = new Vector2(32, 32);
	public static Vector2 cStatNumberSize = new Vector2(40, 32);

	/// <summary>
	/// Created lazily only for PVP resource holders and dropped again by RemoveResourceListing.
	/// </summary>
	protected FSprite mResourceIcon;
	protected FLabel mResourceCount;

	protected int mLastSquadEntryCount = 0;

	protected List<FUIHeroSelectionPanelSquadEntry> mSquadEntries = new List<FUIHeroSelectionPanelSquadEntry>();
	public static Vector2 cSquadEntrySize = new Vector2(24, 24);
	public static Vector2 cSquadEntryOffset = new Vector2(-4, 8);

	/// <summary>
	/// Running left offset of the next free horizontal space. SetHero restarts it at 120 and each
	/// added part pushes it right; SyncBackground uses it as the panel width.
	/// </summary>
	protected float mFarRight = 0.0f;
	/// <summary>
	/// Index of the next unused entry in mTrainEntries; the Add methods stop once it reaches the
	/// pool size of eight.
	/// </summary>
	protected int mCurrentTrainIndex = 0;

	/// <summary>
	/// Scratch list cleared and refilled on every AddUpgrades call.
	/// </summary>
	protected List<FItemType> mUpgradeTypes = new List<FItemType>();

	/// <summary>
	/// Kept so the sell confirmation can be closed when the squad dies or the panel leaves the
	/// stage.
	/// </summary>
	protected FPageOkDialog mSellDialog;

	/// <summary>
	/// Only names the node; no child exists until Initialize runs.
	/// </summary>
	public FUIHeroSelectionPanel() : base("UIHeroSelectionPanel") {
	}

	public FSquad Hero {
		get {
			return mHero;
		}
	}

	public List<FUIHeroSelectionPanelTrainEntry> TrainEntries {
		get {
			return mTrainEntries;
		}
	}

	public FUIButton TrainButton {
		get {
			return mTrainButton;
		}
	}

	public FUIButton PowerButton {
		get {
			return mPowerButton;
		}
	}

	/// <summary>
	/// Must run once before the panel is used. Most children are created only when their field is
	/// still null and are then attached to their parent, so the hierarchy is rebuilt from existing
	/// nodes. Ends by running Layout, clearing the hero and resizing, leaving an empty panel.
	/// </summary>
	public void Initialize() {
		mInitialized = true;
		if(mBackgroundCollider == null) {
			mBackgroundCollider = new FUICollider("HeroSelectionPanelBackgroundCollider");
			// Each handler is removed before it is added so that it can never be subscribed twice.
			mBackgroundCollider.SignalPress -= HandlePress;
			mBackgroundCollider.SignalPress += HandlePress;
			mBackgroundCollider.SignalRelease -= HandleRelease;
			mBackgroundCollider.SignalRelease += HandleRelease;
			mBackgroundCollider.SignalCancel -= HandleCancel;
			mBackgroundCollider.SignalCancel += HandleCancel;
			// Set alt release distance
			mBackgroundCollider.ReleaseActivationDistance = 40;
		}
		AddChild(mBackgroundCollider);

		if(mBackground == null) {
			mBackground = new FSlicedSprite("BGTrans.png");
		}
		AddChild(mBackground);

		if(mHeroNode == null) {
			mHeroNode = new FNode("HeroNode");
		}
		AddChild(mHeroNode);

		if(mHeroBackground == null) {
			mHeroBackground = new FSlicedSprite("BGTrans.png");
		}
		mHeroNode.AddChild(mHeroBackground);

		if(mHeroIcon == null) {
			mHeroIcon = new FSprite("HeroNodeIcon", "SwordsmanWaterHeroPortrait.png");
		}
		mHeroNode.AddChild(mHeroIcon);

		if(mHeroHitpointBar == null) {
			// Built with an empty name and named afterwards; the bar uses a black backing and
			// white fills tinted by the colour points below.
			mHeroHitpointBar = new FUIProgressBar(string.Empty);
			mHeroHitpointBar.Name = "HeroNodeHitpointBar";
			mHeroHitpointBar.SetData("BlackSquare.png", cHeroHitpointBarSize, "WhiteSquare.png", cHeroHitpointBarForegroundSize, "WhiteSquare.png", cHeroHitpointBarForegroundSize,
				null);
			// Foreground colour points sit at 30 percent and 100 percent of health; the midground
			// has one point at full.
			mHeroHitpointBar.AddMidgroundPoint(1.0f, Color.yellow);
			mHeroHitpointBar.AddForegroundPoint(0.3f, Color.red);
			mHeroHitpointBar.AddForegroundPoint(1.0f, Color.green);
			// Starts full; SetHero and Sync set the real health later.
			mHeroHitpointBar.SetPercentage(1.0f, true, false);
		}
		mHeroNode.AddChild(mHeroHitpointBar);

		if(mPlayerName == null) {
			mPlayerName = new FLabel(FHUD.DefaultFontStyle, "PlayerName", 12.0f);
			mPlayerName.Justify(FNode.Sides.Left, FNode.Sides.Middle);
		}
		mHeroNode.AddChild(mPlayerName);

		if(mHeroLevel == null) {
			mHeroLevel = new FUIVisualText("HeroLevel");
			mHeroLevel.SetBackground("CardStar.png");
			mHeroLevel.SetText("1", FHUD.DefaultStrokeFontStyle, cLevelFontSize);
			mHeroLevel.SetTextColor(Color.white);
			mHeroLevel.JustifyText(cLevelIconSize, cLevelFontSize + 4, FNode.Sides.Center, FNode.Sides.Center, 1.0f, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
		}
		mHeroNode.AddChild(mHeroLevel);

		if(mHeroInfoButton == null) {
			mHeroInfoButton = new FUIButton("HeroInfo");
			mHeroInfoButton.SetBackground("InnerButtonBlue.png");
			mHeroInfoButton.SetForeground("MoreInfoButton.png", 0.6f);
			mHeroInfoButton.HandleRelease -= HandleInfoButton;
			mHeroInfoButton.HandleRelease += HandleInfoButton;
		}
		AddChild(mHeroInfoButton);

		if(mPowerButton == null) {
			mPowerButton = new FUIButton("HeroBadgePowerButton");
			mPowerButton.SetBackground("VectorBoxPowerAll.png");
			mPowerButton.HandleRelease -= this.HandlePowerButton;
			mPowerButton.HandleRelease += this.HandlePowerButton;
			// Created inside the same null check as the button, so the button and its icon always
			// exist together.
			mPowerButtonForeground = new FSprite("SwordsmanPowerIcon.png");
			mPowerButton.AddChild(mPowerButtonForeground);
		}
		AddChild(mPowerButton);

		if(mPowerTimer == null) {
			// Half-transparent black wipe over the power button that Sync uses to show the
			// cooldown.
			mPowerTimer = new FRadialWipeSprite("BlackSquare.png", false, 0.0f, 1.0f);
			mPowerTimer.Alpha = 0.5f;
		}
		// Attached here, but Sync detaches it again whenever the power is ready.
		mPowerButton.AddChild(mPowerTimer);

		if(mPowerName == null) {
			mPowerName = new FLabel(FHUD.DefaultCleanFontStyle, string.Empty, 16.0f);
			mPowerName.Color = FUtil.FromHex(this.Color, "686868");
		}
		mPowerButton.AddChild(mPowerName);

		if(mPowerInstructions == null) {
			mPowerInstructions = new FLabel(FHUD.DefaultStrokeTitleFontStyle, "Power Usage", 24.0f);
			mPowerInstructions.Color = Color.white;
		}
		AddChild(mPowerInstructions);

		if(mTrainPopupNode == null) {
			mTrainPopupNode = new FNode();
		}
		// Attached now only so the hierarchy is complete; SetHero(null) at the end of Initialize
		// removes it until an entry is selected.
		AddChild(mTrainPopupNode);

		if(mTrainPopupCollider == null) {
			mTrainPopupCollider = new FUICollider("HeroSelectionPanelTrainPopupCollider");
			mTrainPopupCollider.SignalPress -= HandleTrainPopupPress;
			mTrainPopupCollider.SignalPress += HandleTrainPopupPress;
		}
		mTrainPopupNode.AddChild(mTrainPopupCollider);

		if(mTrainPopupBackground1 == null) {
			mTrainPopupBackground1 = new FSlicedSprite("VectorBoxPowerAll.png");
		}
		mTrainPopupNode.AddChild(mTrainPopupBackground1);

		if(mTrainPopupArrow == null) {
			mTrainPopupArrow = new FSprite("VectorBoxPowerAllArrow.png");
		}
		// A child of the square half, so the arrow moves with the train button rather than with
		// the text half.
		mTrainPopupBackground1.AddChild(mTrainPopupArrow);
		
		if(mTrainPopupBackground2 == null) {
			mTrainPopupBackground2 = new FSlicedSprite("VectorBoxPowerAll.png");
		}
		mTrainPopupNode.AddChild(mTrainPopupBackground2);

		if(mTrainButton == null) {
			mTrainButton = new FUIButton("HeroSelectionPanelTrainButton");
			mTrainButton.SetBackground("InnerButtonBlue.png");
			mTrainButton.SetForeground2("UISummon.png", cTrainButtonForegroundSize.x, cTrainButtonForegroundSize.y, new Vector2(cTrainButtonForegroundSize.x / cTrainButtonSize.x, cTrainButtonForegroundSize.y / cTrainButtonSize.y));
			mTrainButton.HandleRelease -= HandleTrainButton;
			mTrainButton.HandleRelease += HandleTrainButton;
		}
		// The train button lives in the square half, which stays visible on phones when the text
		// half is removed.
		mTrainPopupBackground1.AddChild(mTrainButton);

		if(mTrainPopupTitle == null) {
			mTrainPopupTitle = new FLabel(FHUD.DefaultTitleFontStyle, "Title", 24.0f);
			mTrainPopupTitle.Color = FUtil.FromHex(this.Color, "686868");
		}
		mTrainPopupBackground2.AddChild(mTrainPopupTitle);

		if(mTrainInstructions == null) {
			mTrainInstructions = new FLabel(FHUD.DefaultFontStyle, "Instructions", 16.0f);
			mTrainInstructions.Wrap = true;
			mTrainInstructions.Color = FUtil.FromHex(this.Color, "686868");
		}
		mTrainPopupBackground2.AddChild(mTrainInstructions);

		// Eight entries caps how many trains, researches and upgrades one hero can list; each
		// entry is given this panel at construction.
		for(int i = 0; i < 8; i++) {
			FUIHeroSelectionPanelTrainEntry tEntry = new FUIHeroSelectionPanelTrainEntry(this);
			mTrainEntries.Add(tEntry);
			tEntry.Name = "HeroBadgeTrainEntry" + i;
			tEntry.Initialize();
			AddChild(tEntry);
		}

		if(mSellButton == null) {
			mSellButton = new FUIButton("HeroSelectionPanelSellButton");
			mSellButton.SetBackground("VectorBoxPowerAll.png");
			mSellButton.SetForeground2("IconSell.png", cSellButtonIconSize.x, cSellButtonIconSize.y, new Vector2(cSellButtonIconSize.x / cSellButtonSize.x, cSellButtonIconSize.y / cSellButtonSize.y));
			mSellButton.HandleRelease -= HandleSellButton;
			mSellButton.HandleRelease += HandleSellButton;
		}
		AddChild(mSellButton);

		// Not attached here; SetHero attaches it only for heroes of the controlling player.
		if(mQueueNode == null) {
			mQueueNode = new FNode();
		}

		// Five slots; the count check stops a second Initialize from duplicating them. Data starts
		// as the slot index but SyncQueue later overwrites it with a train-action index.
		if(mQueueButtons.Count <= 0) {
			for(int i = 0; i < 5; i++) {
				FUIButton b = new FUIButton("HeroBadgeQueueButton");
				b.SetBackground("VectorBoxPowerAll.png");
				// The foreground uses the entries' visual size and its ratio to their visual
				// background size, so queued icons match the size of the entry icons.
				b.SetForeground2("WhiteSquare.png", FUIHeroSelectionPanelTrainEntry.cVisualSize.x, FUIHeroSelectionPanelTrainEntry.cVisualSize.y, new Vector2(FUIHeroSelectionPanelTrainEntry.cVisualSize.x / FUIHeroSelectionPanelTrainEntry.cVisualBackgroundSize.x, FUIHeroSelectionPanelTrainEntry.cVisualSize.y / FUIHeroSelectionPanelTrainEntry.cVisualBackgroundSize.y));
				b.Data = i;
				b.HandleRelease -= HandleQueueButton;
				b.HandleRelease += HandleQueueButton;
				mQueueButtons.Add(b);
				mQueueNode.AddChild(b);

				FRadialWipeSprite rs = new FRadialWipeSprite("BlackSquare.png", false, 0.0f, 1.0f);
				rs.Alpha = 0.5f;
				mQueueButtonTimers.Add(rs);
				b.AddChild(rs);

				// Each slot background shares its button's rectangle in Layout; SyncQueue shows
				// either the button for a queued action or the background for a unit or an empty
				// slot.
				FSlicedSprite ss = new FSlicedSprite("BGSolid2.png");
				mQueueSlotBackgrounds.Add(ss);
				mQueueNode.AddChild(ss);

				FSlicedSprite sForeground = new FSlicedSprite("WhiteSquare.png");
				mQueueSlotForegrounds.Add(sForeground);
				ss.AddChild(sForeground);
			}
		}

		// create train stats
		if(mTrainStats == null) {
			mTrainStats = new List<FNode>();
			mTrainStatIcons = new List<FSprite>();
			mTrainStatNumbers = new List<FLabel>();
			// Running offset for the stat badges, starting at the stat margin.
			Vector2 cur = cStatMargin;
			for(int i = 0; i < 5; i++) {
				FNode tStat = new FNode("HeroSelectionPanelTrainStat" + i);
				// Anchored right to right, so growing negative offsets move later badges further
				// to the left.
				tStat.AddSimpleConstraintX( cStatSize.x, null, FNode.Sides.Right, FNode.Sides.Right, cur.x, FNode.ScaleControls.Full );
				tStat.AddSimpleConstraintY( cStatSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, cur.y, FNode.ScaleControls.Full );
				mTrainStats.Add(tStat);
				mTrainPopupBackground2.AddChild(tStat);

				FSlicedSprite tBackground = new FSlicedSprite("BGTrans.png");
				tBackground.AddSimpleConstraint(cStatSize);
				tStat.AddChild(tBackground);

				FSprite iIcon = new FSprite("WhiteSquare.png");
				// The icon takes the right end of the badge, 2 units in, and the number label the
				// left end.
				iIcon.AddSimpleConstraintX( cStatIconSize.x, null, FNode.Sides.Right, FNode.Sides.Right, -2.0f, FNode.ScaleControls.Full );
				iIcon.AddSimpleConstraintY( cStatIconSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Full );
				mTrainStatIcons.Add(iIcon);
				tStat.AddChild(iIcon);

				FLabel lNumber = new FLabel(FHUD.DefaultStrokeTitleFontStyle, "X", 16.0f);
				lNumber.AddSimpleConstraintX( cStatNumberSize.x, null, FNode.Sides.Left, FNode.Sides.Left, 0.0f, FNode.ScaleControls.Full );
				lNumber.AddSimpleConstraintY( cStatNumberSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Full );
				mTrainStatNumbers.Add(lNumber);
				tStat.AddChild(lNumber);

				// Steps one badge width plus spacing, 66 units, leftward for the next badge.
				cur.x -= cStatSize.x;
				cur.x -= cStatSpacing.x;
			}
		}
		
		if(mHeroNameNode == null) {
			mHeroNameNode = new FNode("HeroNameNode");
		}
		AddChild(mHeroNameNode);

		if(mHeroNameBackground == null) {
			mHeroNameBackground = new FSlicedSprite("HeroNameBackground", "BGTrans.png");
		}
		mHeroNameNode.AddChild(mHeroNameBackground);

		if(mDeselectButton == null) {
			mDeselectButton = new FUIButton("HeroSelectionPanelDeselectButton");
			mDeselectButton.SetBackground("CloseTab.png");
			mDeselectButton.SetColliderSizeScale(1.5f, 1.5f);
			mDeselectButton.HandleRelease -= HandleDeselectButton;
			mDeselectButton.HandleRelease += HandleDeselectButton;
		}
		mHeroNameNode.AddChild(mDeselectButton);

		if(mHeroName == null) {
			mHeroName = new FLabel(FHUD.DefaultCleanFontStyle, "Hero Name", 24.0f);
			mHeroName.Justify(FNode.Sides.Left, FNode.Sides.Middle);
		}
		mHeroNameNode.AddChild(mHeroName);

		// Layout needs mInitialized, which was set at the top, and the children built above;
		// SetHero(null) then detaches everything hero-specific before the resize is applied.
		Layout();

		SetHero(null);

		HandleResize();
	}

	/**
	 * These methods add and remove the train desciption
	 * popup dialog from hero badge for phones. The display
	 * itself stays the same but this will add and remove
	 * text to make it a little more user friendly for a
	 * phone
	 **/
	public void ShowTrainText() {
		// Reattaches the text half and restores the full 400-unit popup width; the hierarchy check
		// makes repeated calls do nothing.
		if(!mTrainPopupBackground2.HasParentInHierarchy(mTrainPopupNode)) {
			mTrainPopupNode.AddChild(mTrainPopupBackground2);
			mTrainPopupNode.AddSimpleConstraintX(cTrainPopupSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Full);
			mTrainPopupNode.AddSimpleConstraintY(cTrainPopupSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Full);
		}
	}
	/// <summary>
	/// Removes the text half and shrinks the popup to the 100-unit phone square; does nothing if
	/// the text half is already detached.
	/// </summary>
	public void HideTrainText() {
		if(mTrainPopupBackground2.HasParentInHierarchy(mTrainPopupNode)) {
			mTrainPopupNode.RemoveChild(mTrainPopupBackground2);
			mTrainPopupNode.AddSimpleConstraintX(cTrainPopupSizePhone.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Full);
			mTrainPopupNode.AddSimpleConstraintY(cTrainPopupSizePhone.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Full);
		}
	}

	/// <summary>
	/// Sets the default constraints of every child. SetHero later overrides several of them (power
	/// button, train entries, sell button, name tab width), so changing a default here may not show
	/// for a selected hero.
	/// </summary>
	public bool Layout() {
		if(!mInitialized) {
			return false;
		}

		// Provisional width; SyncBackground replaces it with mFarRight.
		AddSimpleConstraintX(cSize.x, null, FNode.Sides.Left, FNode.Sides.Left, cEdgeMargin.x, FNode.ScaleControls.Full);
		AddSimpleConstraintY(cSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, cEdgeMargin.y, FNode.ScaleControls.Full);
		
		if(mBackgroundCollider != null) {
			mBackgroundCollider.AddSimpleConstraint(cSize);
		}

		if(mBackground != null) {
			mBackground.AddSimpleConstraint(cBackgroundSize);
		}

		if(mDeselectButton != null) {
			mDeselectButton.AddSimpleConstraintX(cDeselectButtonSize.x, null, FNode.Sides.Left, FNode.Sides.Left, cDeselectButtonOffset.x, FNode.ScaleControls.Full);
			mDeselectButton.AddSimpleConstraintY(cDeselectButtonSize.y, null, FNode.Sides.Top, FNode.Sides.Top, cDeselectButtonOffset.y, FNode.ScaleControls.Full);
		}

		if(mHeroNode != null) {
			mHeroNode.AddSimpleConstraintX(cHeroNodeSize.x, null, FNode.Sides.Left, FNode.Sides.Left, cInteriorSpacing.x, FNode.ScaleControls.Full);
			// The hero node hangs 12 units below the panel top and keeps a 6-unit gap on the left.
			mHeroNode.AddSimpleConstraintY(cHeroNodeSize.y, null, FNode.Sides.Top, FNode.Sides.Top, -12, FNode.ScaleControls.Full);
		}

		if(mHeroBackground != null) {
			mHeroBackground.AddSimpleConstraint(cHeroBackgroundSize, cHeroBackgroundOffset);
		}

		if(mHeroIcon != null) {
			mHeroIcon.AddSimpleConstraintX(cHeroIconSize.x, mHeroNode, FNode.Sides.Left, FNode.Sides.Left, cHeroIconOffset.x, FNode.ScaleControls.Full);
			mHeroIcon.AddSimpleConstraintY(cHeroIconSize.y, mHeroNode, FNode.Sides.Top, FNode.Sides.Top, cHeroIconOffset.y, FNode.ScaleControls.Full);
		}

		if(mHeroHitpointBar != null) {
			mHeroHitpointBar.AddSimpleConstraintX(cHeroHitpointBarSize.x, mHeroIcon, FNode.Sides.Center, FNode.Sides.Center, cHeroHitpointBarOffset.x, FNode.ScaleControls.Full);
			mHeroHitpointBar.AddSimpleConstraintY(cHeroHitpointBarSize.y, mHeroIcon, FNode.Sides.Bottom, FNode.Sides.Bottom, cHeroHitpointBarOffset.y, FNode.ScaleControls.Full);
		}

		if(mPlayerName != null) {
			// Centred horizontally on the hero name label but aligned vertically with the bottom
			// of the hero node, 2 units in.
			mPlayerName.AddSimpleConstraintX(cPlayerNameSize.x, mHeroName, FNode.Sides.Center, FNode.Sides.Center, cPlayerNameOffset.x, FNode.ScaleControls.Full);
			mPlayerName.AddSimpleConstraintY(cPlayerNameSize.y, mHeroNode, FNode.Sides.Bottom, FNode.Sides.Bottom, cPlayerNameOffset.y, FNode.ScaleControls.Full);
		}

		if(mHeroLevel != null) {
			mHeroLevel.AddSimpleConstraintX(cLevelIconSize, null, FNode.Sides.Left, FNode.Sides.Left, cHeroLevelOffset.x, FNode.ScaleControls.Full);
			mHeroLevel.AddSimpleConstraintY(cLevelIconSize, null, FNode.Sides.Top, FNode.Sides.Top, cHeroLevelOffset.y, FNode.ScaleControls.Full);
		}

		if(mHeroInfoButton != null) {
			mHeroInfoButton.AddSimpleConstraintX(cQueueButtonSize.x, null, FNode.Sides.Left, FNode.Sides.Left, cHeroInfoButtonOffset.x, FNode.ScaleControls.Full);
			mHeroInfoButton.AddSimpleConstraintY(cQueueButtonSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, cHeroInfoButtonOffset.x, FNode.ScaleControls.Full);
		}

		if(mPowerButton != null) {
			// Default spot beside the hero node; SetHero moves it onto the queue node when the
			// power is shown.
			mPowerButton.AddSimpleConstraintX(FUIHeroSelectionPanelTrainEntry.cSize.x, mHeroNode, FNode.Sides.Right, FNode.Sides.Left, cPowerButtonBackgroundOffset.x, FNode.ScaleControls.Full);
			mPowerButton.AddSimpleConstraintY(FUIHeroSelectionPanelTrainEntry.cSize.y, mHeroNode, FNode.Sides.Top, FNode.Sides.Top, cPowerButtonBackgroundOffset.y, FNode.ScaleControls.Full);
		}

		if(mPowerButtonForeground != null) {
			mPowerButtonForeground.AddSimpleConstraintX(FUIHeroSelectionPanelTrainEntry.cVisualSize.x, null, FNode.Sides.Center, FNode.Sides.Center, FUIHeroSelectionPanelTrainEntry.cVisualOffset.x, FNode.ScaleControls.Full);
			mPowerButtonForeground.AddSimpleConstraintY(FUIHeroSelectionPanelTrainEntry.cVisualSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, FUIHeroSelectionPanelTrainEntry.cVisualOffset.y, FNode.ScaleControls.Full);
		}

		if(mPowerName != null) {
			mPowerName.AddSimpleConstraintX(FUIHeroSelectionPanelTrainEntry.cSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Full);
			// Sits at the cost position of a train entry, 2 units lower, so the power name lines
			// up with entry costs.
			mPowerName.AddSimpleConstraintY(FUIHeroSelectionPanelTrainEntry.cCostIconSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, FUIHeroSelectionPanelTrainEntry.cCostSingleOffset.y - 2.0f, FNode.ScaleControls.Full);
		}

		if(mPowerTimer != null) {
			mPowerTimer.AddSimpleConstraint(FUIHeroSelectionPanelTrainEntry.cSize);
		}

		if(mPowerInstructions != null) {
			// A 700-wide label placed from the power button's top, 8 units off and shifted 300
			// right; Sync attaches it only while the power is selected.
			mPowerInstructions.AddSimpleConstraintX(700.0f, null, FNode.Sides.Center, FNode.Sides.Center, cPowerInstructionsOffset.x, FNode.ScaleControls.Full);
			mPowerInstructions.AddSimpleConstraintY(40.0f, mPowerButton, FNode.Sides.Top, FNode.Sides.Bottom, cPowerInstructionsOffset.y, FNode.ScaleControls.Full);
		}

		if(mTrainPopupNode != null) {
			// Centred default; UnselectOtherTrainEntries re-anchors the popup to the selected
			// entry each time it is shown.
			mTrainPopupNode.AddSimpleConstraintX(cTrainPopupSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Full);
			mTrainPopupNode.AddSimpleConstraintY(cTrainPopupSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Full);
		}
		
		if(mTrainPopupCollider != null) {
			// The collider takes the phone square on phones so touches on the area freed by the
			// missing text half pass through.
			if(FHUD.isPhone()) {
				mTrainPopupCollider.AddSimpleConstraint(cTrainPopupSizePhone);
			} else {
				mTrainPopupCollider.AddSimpleConstraint(cTrainPopupSize);
			}
		}

		if(mTrainPopupBackground1 != null) {
			// Both dimensions take the popup height, making a 100 by 100 square for the train
			// button.
			mTrainPopupBackground1.AddSimpleConstraintX(cTrainPopupSize.y, null, FNode.Sides.Left, FNode.Sides.Left, 0.0f, FNode.ScaleControls.Full);
			mTrainPopupBackground1.AddSimpleConstraintY(cTrainPopupSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Full);
		}

		if(mTrainPopupArrow != null) {
			mTrainPopupArrow.AddSimpleConstraintX(cTrainPopupArrowSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Full);
			mTrainPopupArrow.AddSimpleConstraintY(cTrainPopupArrowSize.y, null, FNode.Sides.Bottom, FNode.Sides.Top, 5.0f, FNode.ScaleControls.Full);
		}

		if(mTrainPopupBackground2 != null) {
			// The text half takes the remaining 400 - 100 = 300 units, attached to the square's
			// right side with an offset of -8.
			mTrainPopupBackground2.AddSimpleConstraintX(cTrainPopupSize.x - cTrainPopupSize.y, mTrainPopupBackground1, FNode.Sides.Right, FNode.Sides.Left, -8.0f, FNode.ScaleControls.Full);
			mTrainPopupBackground2.AddSimpleConstraintY(cTrainPopupSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Full);
		}

		if(mTrainButton != null) {
			mTrainButton.AddSimpleConstraintX(cTrainButtonSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Full);
			mTrainButton.AddSimpleConstraintY(cTrainButtonSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Full);
		}

		if(mTrainPopupTitle != null) {
			mTrainPopupTitle.AddSimpleConstraintX(cTrainTitleSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Full);
			mTrainPopupTitle.AddSimpleConstraintY(cTrainTitleSize.y, null, FNode.Sides.Top, FNode.Sides.Top, -2.0f, FNode.ScaleControls.Full);
		}

		if(mTrainInstructions != null) {
			mTrainInstructions.AddSimpleConstraintX(cTrainInstructionSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Full);
			// Placed from the bottom of the title label with a 4-unit offset so the wrapped text
			// follows the title.
			mTrainInstructions.AddSimpleConstraintY(cTrainInstructionSize.y, mTrainPopupTitle, FNode.Sides.Bottom, FNode.Sides.Top, 4.0f, FNode.ScaleControls.Full);
		}

		// The first entry follows the power button and each later one follows its predecessor with
		// an 8-unit gap; AddTrainEntry replaces these with absolute mFarRight offsets.
		for(int i = 0; i < mTrainEntries.Count; i++) {
			FUIHeroSelectionPanelTrainEntry tTrainEntry = mTrainEntries[i];
			if(i == 0) {
				tTrainEntry.AddSimpleConstraintX(FUIHeroSelectionPanelTrainEntry.cSize.x, mPowerButton, FNode.Sides.Right, FNode.Sides.Left, cTrainEntryOffset.x, FNode.ScaleControls.Full);
				tTrainEntry.AddSimpleConstraintY(FUIHeroSelectionPanelTrainEntry.cSize.y, mHeroNode, FNode.Sides.Top, FNode.Sides.Top, cTrainEntryOffset.y, FNode.ScaleControls.Full);
			} else {
				tTrainEntry.AddSimpleConstraintX(FUIHeroSelectionPanelTrainEntry.cSize.x, mTrainEntries[i - 1], FNode.Sides.Right, FNode.Sides.Left, cTrainEntryOffset.x, FNode.ScaleControls.Full);
				tTrainEntry.AddSimpleConstraintY(FUIHeroSelectionPanelTrainEntry.cSize.y, mTrainEntries[i - 1], FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Full);
			}
		}

		if(mSellButton != null) {
			mSellButton.AddSimpleConstraintX(cSellButtonSize.x, mHeroNode, FNode.Sides.Right, FNode.Sides.Left, cSellButtonOffset.x, FNode.ScaleControls.Full);
			mSellButton.AddSimpleConstraintY(cSellButtonSize.y, mHeroNode, FNode.Sides.Middle, FNode.Sides.Middle, cSellButtonOffset.y, FNode.ScaleControls.Full);
		}

		if(mQueueNode != null) {
			mQueueNode.AddSimpleConstraintX(cQueueNodeSize.x, mHeroNode, FNode.Sides.Right, FNode.Sides.Left, cQueueNodeOffset.x, FNode.ScaleControls.Full);
			mQueueNode.AddSimpleConstraintY(cQueueNodeSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, cQueueNodeOffset.y, FNode.ScaleControls.Full);
		}

		for(int i = 0; i < mQueueButtons.Count; i++) {
			// Slots sit at i times 48: 0, 48, 96, 144 and 192, so five slots fill the 240-unit
			// queue node.
			mQueueButtons[i].AddSimpleConstraintX(cQueueButtonSize.x, mQueueNode, FNode.Sides.Left, FNode.Sides.Left, i * cQueueButtonSize.x, FNode.ScaleControls.Full);
			mQueueButtons[i].AddSimpleConstraintY(cQueueButtonSize.y, mQueueNode, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Full);

			mQueueButtonTimers[i].AddSimpleConstraintX(cQueueTimerSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Full);
			mQueueButtonTimers[i].AddSimpleConstraintY(cQueueTimerSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Full);
			
			mQueueSlotBackgrounds[i].AddSimpleConstraintX(cQueueButtonSize.x, mQueueNode, FNode.Sides.Left, FNode.Sides.Left, i * cQueueButtonSize.x, FNode.ScaleControls.Full);
			mQueueSlotBackgrounds[i].AddSimpleConstraintY(cQueueButtonSize.y, mQueueNode, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Full);

			mQueueSlotForegrounds[i].AddSimpleConstraintX(cQueueSlotForegroundSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.Full);
			mQueueSlotForegrounds[i].AddSimpleConstraintY(cQueueSlotForegroundSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Full);
		}

		if(mHeroNameNode != null) {
			mHeroNameNode.AddSimpleConstraintX(cHeroNameBackgroundSize.x, null, FNode.Sides.Left, FNode.Sides.Left, cHeroNameNodeOffset.x, FNode.ScaleControls.Full);
			// The name tab is placed from the panel's top edge with a -4 offset; its width is
			// recomputed from the text in SetHero.
			mHeroNameNode.AddSimpleConstraintY(cHeroNameBackgroundSize.y, null, FNode.Sides.Top, FNode.Sides.Bottom, cHeroNameNodeOffset.y, FNode.ScaleControls.Full);
		}
		
		if(mHeroNameBackground != null) {
			mHeroNameBackground.AddSimpleConstraint(cHeroNameBackgroundSize);
		}

		if(mHeroName != null) {
			mHeroName.AddSimpleConstraintX(cHeroNameSize.x, mDeselectButton, FNode.Sides.Right, FNode.Sides.Left, cHeroNameOffset.x, FNode.ScaleControls.Full);
			mHeroName.AddSimpleConstraintY(cHeroNameSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, cHeroNameOffset.y, FNode.ScaleControls.Full);
		}

		return true;
	}

	/// <summary>
	/// Main refresh. A dying or dead squad is treated as null, which strips the panel to its
	/// background. Otherwise children are attached or removed by ownership, and the entries, power
	/// button and sell button are placed in order while mFarRight grows. removeTrainPopup false
	/// keeps the details popup open, as TrainSquad does after queuing a unit.
	/// </summary>
	public void SetHero(FSquad hero, bool removeTrainPopup = true) {
		if(hero != null) {
			if(hero.Dying || !hero.Alive) {
				hero = null;
			}
		}

		// Compared after the dead-hero check, so a dead squad replacing a shown one counts as a
		// change.
		bool sameHero = (hero == mHero);

		// Without a world nothing can be looked up, so this case is handled like having no hero.
		if(hero == null || FApp.World == null) {
			mHero = null;
			if(mHeroNode != null) {
				RemoveChild(mHeroNode);
			}

			if(mPowerButton != null) {
				RemoveChild(mPowerButton);
			}

			if(mPowerInstructions != null) {
				RemoveChild(mPowerInstructions);
			}

			RemoveTrainEntries();

			if(mTrainPopupNode != null) {
				RemoveChild(mTrainPopupNode);
			}

			if(mSellButton != null) {
				RemoveChild(mSellButton);
			}

			if(mQueueNode != null) {
				RemoveChild(mQueueNode);
			}

			RemoveResourceListing();

			SyncBackground();
			
			HandleResize();

			return;
		}
		
		mHero = hero;

		// The power is only taken for the controlling player's own hero; others get no power
		// button.
		if(mHero != null && mHero.Powers != null && mHero.Powers.Count > 0 && mHero.Player == FApp.World.ControlPlayer) {
			mHeroPower = mHero.Powers[0];
		} else {
			mHeroPower = null;
		}
		// Any power selected for the previous squad is cancelled when the selection refreshes.
		FApp.World.SelectedPowerName = string.Empty;

		if(mHeroNode != null) {
			AddChild(mHeroNode);

			if(mHeroIcon != null) {
				// Uses the portrait when valid and falls back to the smaller icon.
				if(FUtil.Valid(mHero.Type.Portrait)) {
					mHeroIcon.SetSprite(mHero.Type.Portrait);
				} else {
					mHeroIcon.SetSprite(mHero.Type.Icon);
				}
			}
		}

		if(mHeroName != null) {
			// Phones hide the name text; the name tab then collapses to the deselect button width
			// plus padding below.
			mHeroName.Text = FHUD.isPhone() ? string.Empty : mHero.Type.VisibleName;
			mHeroName.AddSimpleConstraintX(cHeroNameSize.x, mDeselectButton, FNode.Sides.Right, FNode.Sides.Left, cHeroNameOffset.x, FNode.ScaleControls.Full);
			mHeroName.AddSimpleConstraintY(cHeroNameSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, cHeroNameOffset.y, FNode.ScaleControls.Full);
		}
		
		// If the hero isn't mine, show the player name.
		if(mPlayerName != null) {
			mPlayerName.Text = FHUD.isPhone() ? string.Empty : mHero.Player.VisibleName;
			if(mHero.Player != FApp.World.ControlPlayer) {
				mHeroNode.AddChild(mPlayerName);
			} else {
				mHeroNode.RemoveChild(mPlayerName);
			}
		}

		// Both flags are true here and false in the per-frame Sync, so a new selection sets the
		// bar differently from routine updates.
		if(mHeroHitpointBar != null) {
			mHeroHitpointBar.SetPercentage(mHero.GetHeroHealth(), true, true);
		}

		if(mHeroLevel != null) {
			// The level comes from the owner's card XP for a card named after the squad type;
			// without such a card the star is hidden.
			FCard c = FApp.CardManager.FindCard(mHero.Type.Name);
			if(c != null) {
				int xp = mHero.Player.GetCardXP(c.Name);
				int level = c.GetLevelForXP(xp);
				mHeroLevel.SetText(level.ToString());
				mHeroLevel.Visible = true;
			} else {
				mHeroLevel.Visible = false;
			}
		}

		// get the far right thing that exists based upon current layout
		mFarRight = cInteriorSpacing.x + cHeroNodeSize.x + cInteriorSpacing.x;

		// Resource-holding PVP squads show only their resource icon and count: the queue, power,
		// entries and sell button steps below are skipped by the early return.
		if(hero.PVPMine && hero.PVPResource != null) {
			if(mResourceIcon == null) {
				string iconName = hero.PVPResource.Icon;
				// Resource icons may be stored without an extension, so ".png" is appended only
				// when missing.
				if(!iconName.EndsWith(".png")) {
					iconName += ".png";
				}

				mResourceIcon = new FSprite(iconName);
			}
			mResourceIcon.AddSimpleConstraintX(32.0f, mHeroIcon, FNode.Sides.Right, FNode.Sides.Left, 20.0f, FNode.ScaleControls.Full);
			mResourceIcon.AddSimpleConstraintY(32.0f, mBackground, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Full);
			AddChild(mResourceIcon);

			if(mResourceCount == null) {
				mResourceCount = new FLabel(FHUD.DefaultCleanFontStyle, "Resource Count", 26.0f);
			}
			mResourceCount.AddSimpleConstraintX(100.0f, mResourceIcon, FNode.Sides.Right, FNode.Sides.Left, 10.0f, FNode.ScaleControls.Full);
			mResourceCount.AddSimpleConstraintY(32.0f, mResourceIcon, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Full);
			AddChild(mResourceCount);

			mResourceCount.Text = hero.PVPResourceAmount.ToString();

			// Reserves 150 units for the icon and count, giving a width of 270 from the 120 base.
			mFarRight += 150.0f;

			SyncBackground();

			mDeselectButton.MoveToTop();

			HandleResize();

			return;
		}

		// Must run before SyncBackground and AddSellButton, which both read mQueueSizeLimit.
		CalculateQueueSize();

		if(mQueueNode != null) {
			if(mHero.Player == FApp.World.ControlPlayer) {
				AddChild(mQueueNode);
			} else {
				RemoveChild(mQueueNode);
			}
		}

		if(mPowerButton != null) {
			// Data indexes the hero's Powers list in HandlePowerButton; only the first power is
			// ever shown.
			mPowerButton.Data = 0;
			bool heroAlwaysHasPowers = false;
			// The button is hidden when there is no power or the owner's tool type has not
			// unlocked it.
			if(mHeroPower == null || (!mHeroPower.GetToolType(mHero.Player).SquadPowerUnlocked && !heroAlwaysHasPowers)) {
				RemoveChild(mPowerButton);
				mPowerInstructions.Text = string.Empty;
			} else {
				mPowerButton.AddSimpleConstraintX(FUIHeroSelectionPanelTrainEntry.cSize.x, mQueueNode, FNode.Sides.Left, FNode.Sides.Left, 0.0f, FNode.ScaleControls.Full);
				mPowerButton.AddSimpleConstraintY(FUIHeroSelectionPanelTrainEntry.cSize.y, mQueueNode, FNode.Sides.Top, FNode.Sides.Bottom, cInteriorSpacing.y, FNode.ScaleControls.Full);
				AddChild(mPowerButton);

				// An empty power icon falls back to the default swordsman icon.
				string powerIcon = string.IsNullOrEmpty(mHeroPower.Icon) ? "SwordsmanPowerIcon" : mHeroPower.Icon;
				mPowerButtonForeground.SetSprite(powerIcon + ".png");

				// Adds one entry width plus 6 units of spacing for the power button.
				mFarRight += FUIHeroSelectionPanelTrainEntry.cSize.x + cInteriorSpacing.x;
				mPowerInstructions.Text = mHeroPower.Instructions;
				mPowerName.Text = FHUD.isPhone() ? string.Empty : mHeroPower.VisibleName;
			}
		}

		// Always detached here; Sync reattaches it while the power is the selected one.
		RemoveChild(mPowerInstructions);

		mCurrentTrainIndex = 0;
		// Only the owner can train, research, upgrade or sell, so other players' heroes show no
		// entries and no queue.
		if(mHero.Player == FApp.World.ControlPlayer) {
			AddTrains();
			AddResearches();
			AddUpgrades();
			AddSellButton();
		} else {
			if(mSellButton != null) {
				RemoveChild(mSellButton);
			}

			if(mQueueNode != null) {
				RemoveChild(mQueueNode);
			}
		}

		// World-owned squads still list the controlling player's upgrades for their type.
		if(mHero.Player.IsWorld == true) {
			AddUpgrades();
		}

		// anything afterwards just means to stop displaying
		while(mCurrentTrainIndex < mTrainEntries.Count) {
			if(mTrainEntries[mCurrentTrainIndex].OnStage) {
				RemoveChild(mTrainEntries[mCurrentTrainIndex]);
			}

			mCurrentTrainIndex++;
		}

		if(mTrainPopupNode != null && removeTrainPopup) {
			RemoveChild(mTrainPopupNode);
		}

		// Selection is only cleared when the squad changed, so refreshing after training keeps the
		// chosen entry selected.
		if(sameHero == false) {
			UnselectOtherTrainEntries(null, true);
		}

		// The tab fits its text: a 100-unit name gives 100 + 36 + 20 = 156 units.
		float requiredBackgroundWidth = mHeroName.TextWidth + FUIHeroSelectionPanel.cDeselectButtonSize.x + 20.0f;
		mHeroNameNode.AddSimpleConstraintX(requiredBackgroundWidth, null, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.Full);
		mHeroNameBackground.AddSimpleConstraintX(requiredBackgroundWidth, null, FNode.Sides.Left, FNode.Sides.Left, 0, FNode.ScaleControls.Full);

		SyncBackground();

		// Keeps the deselect button drawn above the name background that was resized just before.
		mDeselectButton.MoveToTop();

		// Necessary
		HandleResize();
	}

	/// <summary>
	/// Upgrading reserves a limit of 2, which SyncQueue turns into one slot; otherwise the limit is
	/// the squad type's maximum size.
	/// </summary>
	protected void CalculateQueueSize() {
		if(mHero == null) {
			return;
		}

		if(mHero.AI.IsUpgrading) {
			mQueueSizeLimit = 2;
		} else {
			mQueueSizeLimit = mHero.Type.MaximumSquadSize;
		}
	}

	/// <summary>
	/// Computes the minimum width, 6 + 108 + 6 = 120, plus room for the owner's queue slots. With a
	/// limit of 4 that is 120 + 3 times 48 + 6 = 270. mFarRight is only ever raised to this
	/// minimum, never lowered, and then sizes the collider, background and panel.
	/// </summary>
	protected void SyncBackground() {

		float num = cInteriorSpacing.x + cHeroNodeSize.x + cInteriorSpacing.x;
		if(mHero != null && mHero.Player == FApp.World.ControlPlayer) {
			num += ((mQueueSizeLimit - 1) * cQueueButtonSize.x) + cInteriorSpacing.x;
		}

		if(mFarRight < num) {
			mFarRight = num;
		}

		if(mBackgroundCollider != null) {
			mBackgroundCollider.AddSimpleConstraintX(mFarRight, null, FNode.Sides.Left, FNode.Sides.Left, 0.0f, FNode.ScaleControls.Full);
		}
		if(mBackground != null) {
			mBackground.AddSimpleConstraintX(mFarRight, null, FNode.Sides.Left, FNode.Sides.Left, 0.0f, FNode.ScaleControls.Full);
		}
		AddSimpleConstraintX(mFarRight, null, FNode.Sides.Left, FNode.Sides.Left, cEdgeMargin.x, FNode.ScaleControls.Full);
	}

	/// <summary>
	/// Places one pooled entry at the current mFarRight and advances it by an entry width plus 6.
	/// Null entries and a full pool are ignored without advancing the index.
	/// </summary>
	protected void AddTrainEntry(FUIHeroSelectionPanelTrainEntry e) {

		if(e == null) {
			return;
		}

		if(mCurrentTrainIndex >= mTrainEntries.Count) {
			return;
		}

		AddChild(e);

		e.AddSimpleConstraintX(FUIHeroSelectionPanelTrainEntry.cSize.x, null, FNode.Sides.Left, FNode.Sides.Left, mFarRight, FNode.ScaleControls.Full);
		// Every entry shares one row, placed from the queue node's top with a 6-unit offset.
		e.AddSimpleConstraintY(FUIHeroSelectionPanelTrainEntry.cSize.y, mQueueNode, FNode.Sides.Top, FNode.Sides.Bottom, cInteriorSpacing.y, FNode.ScaleControls.Full);

		mCurrentTrainIndex++;

		mFarRight += FUIHeroSelectionPanelTrainEntry.cSize.x + cInteriorSpacing.x;
	}

	/// <summary>
	/// Detaches the entire pool; entry data is kept for the next hero.
	/// </summary>
	protected void RemoveTrainEntries() {
		for(int i = 0; i < mTrainEntries.Count; i++) {
			RemoveChild(mTrainEntries[i]);
		}
	}

	/// <summary>
	/// Lists the hero's trainable types that the controlling player has available, skipping types
	/// whose unlock override is set to locked.
	/// </summary>
	protected void AddTrains() {
		if(FApp.World == null || FApp.World.ControlPlayer == null) {
			return;
		}
		if(mHero == null || mHero.Type.Trains == null) {
			return;
		}

		for(int i = 0; (i < mHero.Type.Trains.Count && mCurrentTrainIndex < mTrainEntries.Count); i++) {
			FItemType trainType = mHero.Type.Trains[i];
			if(!FApp.World.ControlPlayer.IsAvailable(trainType)) {
				continue;
			}
			if((trainType.UnlockOverrideSet == true) && (trainType.UnlockOverride == false)) {
				continue;
			}

			// 1) we can handle this reusing construct space
			// 2) if it is not the same item type, pass it forth
			FUIHeroSelectionPanelTrainEntry te = mTrainEntries[mCurrentTrainIndex];
			// An entry already showing this type is not reset, so its selection and state survive
			// a refresh.
			if(te.ItemType != trainType) {
				te.SetData(FUIHeroSelectionPanelTrainEntry.Modes.Train, trainType, null);
			}

			AddTrainEntry(te);
		}
	}

	/// <summary>
	/// Fills entries with the controlling player's item types of the hero's in-game upgrade type,
	/// skipping unavailable ones; every used entry is reset.
	/// </summary>
	protected void AddUpgrades() {
		if(FApp.World == null || FApp.World.ControlPlayer == null) {
			return;
		}
		if(mHero == null) {
			return;
		}

		mUpgradeTypes.Clear();
		FApp.World.ControlPlayer.GetItemTypes(mHero.Type.IngameUpgradeType, mUpgradeTypes);

		for(int i = 0; (i < mUpgradeTypes.Count && mCurrentTrainIndex < mTrainEntries.Count); i++) {
			if(!FApp.World.ControlPlayer.IsAvailable(mUpgradeTypes[i])) {
				continue;
			}

			// 1) we can handle this reusing construct space
			// 2) pass it forth
			FUIHeroSelectionPanelTrainEntry te = mTrainEntries[mCurrentTrainIndex];
			te.SetData(FUIHeroSelectionPanelTrainEntry.Modes.Upgrade, mUpgradeTypes[i], null);

			AddTrainEntry(te);
		}
	}

	/// <summary>
	/// Lists the hero's researches as the hero owner sees them. Unknown researches are skipped.
	/// </summary>
	protected void AddResearches() {
		if(FApp.World == null || FApp.World.ControlPlayer == null) {
			return;
		}
		if(mHero == null) {
			return;
		}

		if(!mHero.Type.HasResearches()) {
			return;
		}

		for(int i = 0; (i < mHero.Type.Researches.Count && mCurrentTrainIndex < mTrainEntries.Count); i++) {
			FResearch r = mHero.Player.GetResearch(mHero.Type.Researches[i]);
			if(r == null) {
				continue;
			}
			// With mutually exclusive researches an active one stays listed even if no longer
			// available; otherwise only available researches show.
			if(mHero.Type.ResearchesMutuallyExclusive == true) {
				if(r.Active == false && r.Available() == false) {
					continue;
				}
			} else {
				if(r.Available() == false) {
					continue;
				}
			}
			// A research tied to a hero type is only shown when it matches this squad's hero type;
			// squads with HeroTypeID -1 skip the check.
			if(!string.IsNullOrEmpty(r.HeroType) && mHero.HeroTypeID != -1) {
				FItemType heroType = FApp.World.ControlPlayer.GetItemType(r.HeroType);
				if(heroType != null && heroType.ID != mHero.HeroTypeID) {
					continue;
				}
			}

			// 1) we can handle this reusing construct space
			// 2) pass it forth
			FUIHeroSelectionPanelTrainEntry te = mTrainEntries[mCurrentTrainIndex];
			te.SetData(FUIHeroSelectionPanelTrainEntry.Modes.Research, null, r);

			AddTrainEntry(te);
		}
	}

	/// <summary>
	/// Placed after the queue area at mFarRight. With a limit of 4 and no entries, requiredWidth is
	/// 270, the button sits at 270 and mFarRight becomes 270 + 72 + 6 = 348.
	/// </summary>
	protected void AddSellButton() {
		if(FApp.World == null) {
			return;
		}

		// The required width would be all the space it takes for the squad node,
		// plus the maximum queue size
		if(mHero == null) {
			return;
		}

		// Types that cannot be sold lose the button and reserve no space.
		if(!mHero.Type.CanSell) {
			RemoveChild(mSellButton);
			return;
		}

		float requiredWidth = cInteriorSpacing.x + cHeroNodeSize.x + cInteriorSpacing.x + ((mQueueSizeLimit - 1) * cQueueButtonSize.x) + cInteriorSpacing.x;

		if(mFarRight < requiredWidth) {
			mFarRight = requiredWidth;
		}

		AddChild(mSellButton);
		mSellButton.AddSimpleConstraintX(cSellButtonSize.x, null, FNode.Sides.Left, FNode.Sides.Left, mFarRight, FNode.ScaleControls.Full);
		mSellButton.AddSimpleConstraintY(cSellButtonSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.Full);
		mFarRight += cSellButtonSize.x + cInteriorSpacing.x;
	}

	/// <summary>
	/// Fields are nulled as well as detached because the icon sprite is only chosen when it is
	/// created, so the next resource holder needs a new one.
	/// </summary>
	protected void RemoveResourceListing() {
		if(mResourceIcon != null) {
			RemoveChild(mResourceIcon);
		}
		mResourceIcon = null;

		if(mResourceCount != null) {
			RemoveChild(mResourceCount);
		}
		mResourceCount = null;
	}

	/// <summary>
	/// Per-frame refresh. With no live hero it only closes a pending sell dialog. Otherwise it
	/// updates health, the power button state (cooldown, stunned, selected or idle) and then the
	/// queue.
	/// </summary>
	public void Sync() {

		if(mHero == null || !mHero.Alive || mHero.Dying) {
			if(mSellDialog != null) {
				mSellDialog.Close();
				mSellDialog = null;
			}

			return;
		}

		if(mHeroHitpointBar != null) {
			mHeroHitpointBar.SetPercentage(mHero.GetHeroHealth(), false, false);
		}

		if(mHeroPower != null && mPowerButton != null && mPowerTimer != null && mPowerButton.OnStage) {
			// During cooldown the selection is dropped, the wipe shows the remaining cooldown and
			// the instructions are hidden.
			if(mHero.PowerAvailable == false) {
				UnselectPower();
				if(!mPowerTimer.OnStage) {
					mPowerButton.AddChild(mPowerTimer);
				}
				mPowerTimer.percentage = mHero.CooldownPercentage;
				mPowerButton.Color = Color.white;
				if(mPowerInstructions.OnStage) {
					RemoveChild(mPowerInstructions);
				}
			} else if(mHero.Stunned) {
				UnselectPower();
				// A stunned hero cannot use the power, so the button is greyed and any selection
				// dropped.
				mPowerButton.Color = Color.grey;
				if(mPowerInstructions.OnStage) {
					RemoveChild(mPowerInstructions);
				}
			} else {
				if(mPowerTimer.OnStage) {
					mPowerButton.RemoveChild(mPowerTimer);
				}

				if(FApp.World.SelectedPowerName == mHeroPower.Name) {
					if(!mPowerInstructions.OnStage) {
						AddChild(mPowerInstructions);
						// Lays out the instructions label after it is attached so it appears at
						// its constrained position.
						ResizeChildren();
					}
					mPowerButton.Color = Color.green;
				} else {
					if(mPowerInstructions.OnStage) {
						RemoveChild(mPowerInstructions);
					}
					mPowerButton.Color = Color.white;
				}
			}
		}

		SyncQueue();
	}

	/// <summary>
	/// Fills the mQueueSizeLimit - 1 visible slots. Squad units from index 1 on come first as
	/// static icons, then the hero's train actions as cancellable buttons with a timer, then empty
	/// backgrounds. Example: a limit of 4, two units and one train action gives a unit icon, a
	/// train button and one empty slot. Slots past the limit are hidden.
	/// </summary>
	protected void SyncQueue() {
		CalculateQueueSize();

		bool resize = false;
		int qi = 0;
		int ti = 0;
		int ui = 1;
		while(qi<(mQueueSizeLimit-1) && qi < mQueueButtons.Count) {
			// Units[0] is skipped by starting ui at 1; missing units end the unit phase.
			if(ui < mHero.Units.Count && mHero.Units[ui].Unit != null) {
				if(mQueueButtons[qi].OnStage) {
					mQueueNode.RemoveChild(mQueueButtons[qi]);
				}
				if(!mQueueSlotBackgrounds[qi].OnStage) {
					mQueueNode.AddChild(mQueueSlotBackgrounds[qi]);
					resize = true;
				}
				if(!mQueueSlotForegrounds[qi].OnStage) {
					mQueueSlotBackgrounds[qi].AddChild(mQueueSlotForegrounds[qi]);
					resize = true;
				}
				mQueueSlotForegrounds[qi].SetSprite(mHero.Units[ui].Unit.Type.Icon);
				ui++;
				qi++;
			} else {
				if(mHero.Player == FApp.World.ControlPlayer) {
					// ti counts train actions independently of qi so each action appears once, in
					// queue order.
					FSquadActionTrain tAction = mHero.AI.GetActionByType(FSquadAction.Types.Train, ti, true) as FSquadActionTrain;
					if(tAction != null) {
						// Actions with nothing to train and no research are skipped and fall
						// through to an empty slot.
						if((tAction.TrainTypes != null && tAction.TrainTypes.Count > 0) || tAction.GetCurrentResearchType() != null) {
							if(!mQueueButtons[qi].OnStage) {
								mQueueNode.AddChild(mQueueButtons[qi]);
								resize = true;
							}
							mQueueNode.RemoveChild(mQueueSlotBackgrounds[qi]);
							string icon = "WhiteSquare.png";
							if(tAction.GetCurrentTrainType() != null) {
								icon = tAction.GetCurrentTrainType().Icon;
							} else if(tAction.GetCurrentResearchType() != null) {
								icon = tAction.GetCurrentResearchType().Icon;
							}
							mQueueButtons[qi].SetForeground2(icon);
							// Data holds the action index, which HandleQueueButton passes to
							// RemoveTrainAction to cancel that action.
							mQueueButtons[qi].Data = ti;
							if(!mQueueButtonTimers[qi].OnStage) {
								mQueueButtons[qi].AddChild(mQueueButtonTimers[qi]);
								resize = true;
							}
							// Inverted so the dark wipe shrinks as training advances; progress
							// 0.25 leaves 0.75 covered.
							mQueueButtonTimers[qi].percentage = 1.0f - tAction.GetCurrentTrainProgress();
							ti++;
							qi++;
							continue;
						}
					}

				}
				// If we still can't get something, show an empty slot
				// at this index
				mQueueNode.RemoveChild(mQueueButtons[qi]);
				mQueueSlotBackgrounds[qi].RemoveChild(mQueueSlotForegrounds[qi]);

				if(!mQueueSlotBackgrounds[qi].OnStage) {
					mQueueNode.AddChild(mQueueSlotBackgrounds[qi]);
					resize = true;
				}
				qi++;
			}
		}
		for(; qi < mQueueButtons.Count; qi++) {
			mQueueNode.RemoveChild(mQueueButtons[qi]);
			mQueueNode.RemoveChild(mQueueSlotBackgrounds[qi]);
		}

		// Relayout only happens when something was newly attached, not on every frame.
		if(resize) {
			SyncBackground();
			HandleResize();
		}
	}

	/// <summary>
	/// Picks up a change of the hero's first power without a full SetHero; returns at once when the
	/// power is unchanged.
	/// </summary>
	public void SyncHeroPower() {
		FPowerEntry tPower = null;
		if(mHero != null && mHero.Powers != null && mHero.Powers.Count > 0) {
			tPower = mHero.Powers[0];
		}

		if(tPower == mHeroPower) {
			return;
		}

		mHeroPower = tPower;
		if(mPowerButton != null) {
			mPowerButton.Data = 0;
			bool heroAlwaysHasPowers = false;
			if(mHeroPower == null || (!mHeroPower.GetToolType(mHero.Player).SquadPowerUnlocked && !heroAlwaysHasPowers)) {
				if(mPowerButton.OnStage) {
					RemoveChild(mPowerButton);
				}
				mPowerInstructions.Text = string.Empty;
			} else {
				string powerIcon = string.IsNullOrEmpty(mHeroPower.Icon) ? "SwordsmanPowerIcon" : mHeroPower.Icon;
				mPowerButtonForeground.SetSprite(powerIcon + ".png");
				mPowerInstructions.Text = mHeroPower.Instructions;
			}
		}

		// Detached like in SetHero; Sync brings the instructions back when the power is selected.
		RemoveChild(mPowerInstructions);
	}

	/// <summary>
	/// Subscribes to the per-frame update while on stage, removing first so the handler is never
	/// doubled, then syncs immediately so the first frame is current.
	/// </summary>
	public override void HandleAddedToStage() {
		base.HandleAddedToStage();

		Futile.instance.SignalUpdate -= HandleUpdate;
		Futile.instance.SignalUpdate += HandleUpdate;

		// Only the reference is dropped here; a dialog left open for a live hero is no longer
		// tracked after re-adding.
		mSellDialog = null;

		Sync();
	}

	public override void HandleRemovedFromStage() {
		
		if(mSellDialog != null) {
			// A dialog for a live hero is left open when the panel leaves the stage.
			if(mHero == null || !mHero.Alive || mHero.Dying) {
				mSellDialog.Close();
				mSellDialog = null;
			}
		}

		base.HandleRemovedFromStage();

		Futile.instance.SignalUpdate -= HandleUpdate;
	}

	protected override void HandleUpdate() {
		base.HandleUpdate();

		Sync();
	}

	/// <summary>
	/// True only for a live, non-dying hero, the same test SetHero and Sync apply.
	/// </summary>
	public bool ShouldDisplay() {
		if(mHero == null) {
			return false;
		}

		return mHero.Alive && !mHero.Dying;
	}

	/// <summary>
	/// Fills the stat badges for a unit type. A hero or villager squad type is replaced by its
	/// first contained item type; other non-unit types hide all stats. Armours are listed from last
	/// to first, then the attack, up to five badges.
	/// </summary>
	protected void SyncTrainStats(FItemType it) {
		if(mTrainStats == null) {
			return;
		}

		if(it == null) {
			return;
		}

		FItemType t = it;
		if(t.IsUnit == false) {
			if(t.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Hero) == false && t.IsType(FApp.ItemTypeManager.AbstractTypeIDs.VillagerSquad) == false) {
				TurnOffTrainStats();
				return;
			}
			t = t.Items[0];
		}

		int index = 0;
		if(t.Armors != null) {
			for(int i = t.Armors.Count - 1; i >= 0 && index < mTrainStats.Count; i--) {
				if(t.Armors[i].DamageType == null) {
					continue;
				}
				// Armours without a damage type or with near-zero amount are not shown.
				if(t.Armors[i].Amount < FUtil.Epsilon) {
					continue;
				}
				mTrainStatIcons[index].SetSprite(t.Armors[i].DamageType.ArmorIcon);
				mTrainStatIcons[index].Color = Color.green;
				string number = string.Empty;
				// Absolute armour shows the floored value; relative armour shows a percent, so
				// 12.7 becomes "12%".
				if(t.Armors[i].Absolute == true) {
					number = Mathf.FloorToInt(t.Armors[i].Amount).ToString();
				} else {
					number = Mathf.FloorToInt(t.Armors[i].Amount) + "%";
				}
				mTrainStatNumbers[index].Text = number;
				mTrainPopupBackground2.AddChild(mTrainStats[index]);
				index++;
			}
		}
		// add attack as the next stat
		FPowerEntry eAttack = t.GetPower("Attack");
		if(eAttack != null && index < mTrainStats.Count) {
			// Damage is read from the attack's tool type as seen by the controlling player; a
			// missing damage type uses the slash icon.
			FItemType tTool = eAttack.GetToolType(FApp.World.ControlPlayer);
			if(tTool != null) {
				if(tTool.DamageType != null) {
					mTrainStatIcons[index].SetSprite(tTool.DamageType.Icon);
				} else {
					mTrainStatIcons[index].SetSprite("DamageIconSlash.png");
				}
				mTrainStatIcons[index].Color = Color.red;
				string number = Mathf.FloorToInt(tTool.Damage).ToString();
				mTrainStatNumbers[index].Text = number;
				mTrainPopupBackground2.AddChild(mTrainStats[index]);
				index++;
			}
		}

		// Detaches badges that received no stat this time so old values do not linger.
		for(; index < mTrainStats.Count; index++) {
			mTrainPopupBackground2.RemoveChild(mTrainStats[index]);
		}
	}

	protected void TurnOffTrainStats() {
		for(int i = 0; i < mTrainStats.Count; i++) {
			mTrainPopupBackground2.RemoveChild(mTrainStats[i]);
		}
	}

	public void UnselectPower() {
		if(FApp.World != null) {
			FApp.World.SelectedPowerName = string.Empty;
		}
	}

	/// <summary>
	/// Deselects every entry except e. With e null it also hides the popup; otherwise it fills the
	/// popup from e's item type or research and anchors it to e with a 2-unit offset from e's top.
	/// </summary>
	public void UnselectOtherTrainEntries(FUIHeroSelectionPanelTrainEntry e, bool instant) {
		for(int i = 0; i < mTrainEntries.Count; i++) {
			if(mTrainEntries[i] == e) {
				continue;
			}
			mTrainEntries[i].Unselect(false, instant);
		}

		if(mTrainPopupNode != null) {
			if(e != null) {
				if(e.ItemType != null) {
					mTrainPopupTitle.Text = e.ItemType.VisibleName.ToUpper();
					string details = e.ItemType.Details;
					// A missing prerequisite item type is reported first; the age requirement is
					// only checked when that prerequisite is met.
					if(FUtil.Valid(e.ItemType.PrereqItemType) && mHero.Player.GetAbstractItemActiveCount(e.ItemType.PrereqItemType) < e.ItemType.PrereqItemTypeCount) {
						FItemType failAbst = mHero.Player.GetItemType(e.ItemType.PrereqFailItemType);
						if(failAbst != null) {
							details += " (" + FLoc.Format("Train.ItemTypePrereqNotMet", failAbst.VisibleName) + ")";
						} else {
							details += " (" + FLoc.Format("Train.ItemTypePrereqNotMet", e.ItemType.PrereqFailItemType) + ")";
						}
					} else if(e.ItemType.PrereqAge >= 0 && FApp.World.ControlPlayer.Age < e.ItemType.PrereqAge) {
						// Age 1 and any higher age use separate localised messages.
						if(e.ItemType.PrereqAge == 1) {
							details += " (" + FLoc.Format("Train.AgePrereqNotMet1") + ")";
						} else {
							details += " (" + FLoc.Format("Train.AgePrereqNotMet2") + ")";
						}
					}
					mTrainInstructions.Text = details;
					SyncTrainStats(e.ItemType);
					if(mTrainButton != null) {
						if(e.ItemType.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building)) {
							mTrainButton.SetForeground2("UIBuild.png");
						} else {
							mTrainButton.SetForeground2("UISummon.png");
						}
					}

					// if it is not a building and it is on the phone... let's not show the description because it causes too many problems
					if(!e.ItemType.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building) && FHUD.isPhone()) {
						this.HideTrainText();
					}
				} else if(e.Research != null) {
					mTrainPopupTitle.Text = e.Research.VisibleName.ToUpper();
					mTrainInstructions.Text = e.Research.Details;
					TurnOffTrainStats();
					if(mTrainButton != null) {
						mTrainButton.SetForeground2("UIUpgrade.png");
					}
					// Researches always restore the text half, even after a phone had hidden it.
					this.ShowTrainText();
				}
				mTrainPopupNode.AddSimpleConstraintX(cTrainPopupSize.x, e, FNode.Sides.Left, FNode.Sides.Left, 0.0f, FNode.ScaleControls.Full);
				mTrainPopupNode.AddSimpleConstraintY(cTrainPopupSize.y, e, FNode.Sides.Top, FNode.Sides.Bottom, 2.0f, FNode.ScaleControls.Full);
				AddChild(mTrainPopupNode);
				// Lays out the popup after it is attached so its new anchor to e takes effect.
				ResizeChildren();
			} else {
				RemoveChild(mTrainPopupNode);
			}
		}
	}

	/// <summary>
	/// Converts panel-local positions to the game page by adding the panel's Position before
	/// starting the flyoff.
	/// </summary>
	public void FlyoffString(string font, string text, Color color, Vector2 startPosition, Vector2 endPosition) {
		FApp.HUD.PageGame.FlyoffString(font, text, color, startPosition + Position, endPosition + Position, 1.0f, 0.1f);
	}

	/// <summary>
	/// Checks the hero's owner with this hero as the trainer; the failure reason is discarded.
	/// </summary>
	public bool CanTrain(FItemType it) {
		if(mHero == null || mHero.Player == null || mHero.Dying || !mHero.Alive) {
			return false;
		}
		string reason;
		if(mHero.Player.CanTrain(it, mHero, null, false, -1, out reason) == false) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Unlike CanTrain this checks the controlling player without a trainer squad.
	/// </summary>
	public bool CanUpgrade(FItemType it) {
		if(FApp.World == null || FApp.World.ControlPlayer == null) {
			return false;
		}

		string reason;
		if(FApp.World.ControlPlayer.CanTrain(it, null, null, false, -1, out reason) == false) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// A missing, dying or dead hero counts as full, so nothing can be queued for it.
	/// </summary>
	public bool IsFull() {
		if(mHero == null || mHero.Player == null || mHero.Dying || !mHero.Alive) {
			return true;
		}

		if(mHero.GetNumberAvailableSlots() <= 0) {
			return true;
		}
		
		return false;
	}

	public bool IsStunned() {
		if(mHero == null) {
			return false;
		}

		return mHero.Stunned;
	}

	/// <summary>
	/// Queues a unit on the hero. A failed ownership or resource check shows the reason; a failed
	/// queue flashes the entry. On success the panel refreshes with the popup kept and, as the hero
	/// is unchanged, the selection kept too.
	/// </summary>
	public bool TrainSquad(FItemType it, FUIHeroSelectionPanelTrainEntry entry) {
		if(mHero == null || mHero.Dying || !mHero.Alive || mHero.AI == null || it == null || entry == null) {
			return false;
		}

		if(FApp.World.ControlPlayer == null) {
			return false;
		}

		string reason;
		if(FApp.World.ControlPlayer.CanTrain(it, mHero, null, false, -1, out reason) == false) {
			FApp.HUD.PageGame.CenterScreenMessage(reason, FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
			FApp.SoundManager.PlaySoundSet("UIFail");
			return false;
		}

		if(mHero.AI.DoTrain(it, mHero) == false) {
			FApp.SoundManager.PlaySoundSet("UIFail");

			// Flash it as invalid!
			entry.FlashInvalid();

			return false;
		}

		FApp.SoundManager.PlaySoundSet("UI_Build_Unit");

		SetHero(mHero, false);

		return true;
	}

	/// <summary>
	/// The index selects which train action to inspect; progress is inverted for the entry's wipe
	/// and stays 0 on any false result.
	/// </summary>
	public bool IsTraining(FItemType it, int index, out float progress) {
		progress = 0.0f;
		if(mHero == null || mHero.AI == null || it == null) {
			return false;
		}

		if(mHero.AI.IsTraining == false) {
			return false;
		}

		FSquadActionTrain train = mHero.AI.GetActionByType(FSquadAction.Types.Train, index, true) as FSquadActionTrain;

		if(train == null) {
			return false;
		}

		if(train.GetCurrentTrainType() != it) {
			return false;
		}

		progress = 1.0f - train.GetCurrentTrainProgress();

		return true;
	}

	/// <summary>
	/// Rejects an already active research when researches are exclusive, then tries the purchase;
	/// on success clears selections and refreshes with the popup removed.
	/// </summary>
	public bool Research(FResearch r, FNode entry) {
		if(mHero == null || mHero.Dying || !mHero.Alive || r == null) {
			return false;
		}

		if(mHero.Type.ResearchesMutuallyExclusive == true && r.Active == true) {
			return false;
		}

		string reason;
		if(r.Purchase(mHero, out reason) == false) {
			FApp.HUD.PageGame.CenterScreenMessage(reason, FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
			FApp.SoundManager.PlaySoundSet("UIFail");
			return false;
		}

		FApp.SoundManager.PlaySoundSet("UIBuildMenuConfirm");

		this.UnselectOtherTrainEntries(null, true);
		this.UnselectPower();

		SetHero(mHero, true);

		return true;
	}

	/// <summary>
	/// While the hero trains, only its indexed train action counts; otherwise the owner's
	/// player-level research is checked. Both progress values are inverted for the wipe.
	/// </summary>
	public bool IsResearching(FResearch rt, int index, out float progress) {
		progress = 0.0f;
		if(mHero == null || rt == null) {
			return false;
		}

		if(mHero.AI.IsTraining) {
			FSquadActionTrain train = mHero.AI.GetActionByType(FSquadAction.Types.Train, index, true) as FSquadActionTrain;
			if(train == null) {
				return false;
			}

			if(train.GetCurrentResearchType() != rt) {
				return false;
			}

			progress = 1.0f - train.GetCurrentTrainProgress();
			return true;
		} else {
			if(mHero.Player != null && mHero.Player.IsResearching(rt, out progress)) {
				progress = 1.0f - progress;
				return true;
			}
		}

		return false;
	}

	public bool UpgradeSquad(FItemType newItemType, FNode entry) {
		if(mHero == null || newItemType == null) {
			return false;
		}

		string reason;
		// The check returns the type actually used for the upgrade, or null with a reason to
		// display.
		FItemType trainCheck = FApp.World.CanUpgradeSquad(mHero, newItemType, FApp.World.ControlPlayer, out reason);
		if(trainCheck == null) {
			FApp.HUD.PageGame.CenterScreenMessage(reason, FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
			FApp.SoundManager.PlaySoundSet("UIFail");
			return false;
		}

		if(mHero.AI.DoUpgrade(trainCheck, FApp.World.ControlPlayer) == false) {
			FApp.SoundManager.PlaySoundSet("UIFail");
			return false;
		}

		FApp.SoundManager.PlaySoundSet("UIBuildMenuConfirm");

		this.UnselectOtherTrainEntries(null, true);
		this.UnselectPower();

		SetHero(mHero, true);

		return true;
	}

	/// <summary>
	/// Only records the selection; Sync colours the button and shows instructions from it.
	/// </summary>
	public bool DoPower(FPowerEntry power) {
		if(power == null || mHero == null || mHero.Dying || !mHero.Alive) {
			return false;
		}

		FApp.World.SelectedPowerName = power.Name;

		return true;
	}

	/// <summary>
	/// A press on the panel background cancels entry and power selection.
	/// </summary>
	protected void HandlePress(FUICollider collider, FTouch touch) {
		if(FApp.World == null || mHero == null) {
			return;
		}

		UnselectOtherTrainEntries(null, true);
		UnselectPower();
	}

	protected void HandleRelease(FUICollider collider, FTouch touch) {
		UnselectOtherTrainEntries(null, true);
		UnselectPower();
	}

	protected void HandleCancel(FUICollider collider, FTouch touch) {
		UnselectOtherTrainEntries(null, true);
		UnselectPower();
	}

	protected void HandlePowerButton(FUIButton button, FTouch touch) {

		if(FApp.World == null) {
			return;
		}
		if(mHero == null) {
			return;
		}
		if(mHero.Powers == null) {
			return;
		}
		// Data is the index into Powers set in SetHero; out-of-range values are ignored.
		if(button.Data < 0 || button.Data >= mHero.Powers.Count) {
			return;
		}
		if(mHero.PowerAvailable == false) {
			return;
		}

		// Other entries are unselected without the instant flag here, unlike the other handlers.
		UnselectOtherTrainEntries(null, false);

		// Pressing the selected power again deselects it; otherwise it becomes the selected power.
		if(FApp.World.SelectedPowerName == mHero.Powers[button.Data].Name) {
			FApp.World.SelectedPowerName = string.Empty;
			FApp.SoundManager.PlaySoundSet("UI_SpecialAbility_Deactivate");
		} else {
			FApp.World.SelectedPowerName = mHero.Powers[button.Data].Name;
			FApp.SoundManager.PlaySoundSet("UI_SpecialAbility_Activate");
		}
	}

	/// <summary>
	/// Cancels the train action whose index SyncQueue stored in Data, reporting a failure.
	/// </summary>
	protected void HandleQueueButton(FUIButton button, FTouch touch) {
		if(FApp.World == null) {
			return;
		}
		if(mHero == null) {
			return;
		}
		if(button == null) {
			return;
		}
		if(mHero.AI.RemoveTrainAction(button.Data, true) == false) {
			FApp.HUD.PageGame.CenterScreenMessage(FLoc.GetString("Train.CancelFailed"), FHUD.DefaultErrorMessageColor, FHUD.DefaultErrorMessageDuration);
			FApp.SoundManager.PlaySoundSet("UIFail");

			return;
		}

		// A squad of the constructing type is queued for destroy once its action is cancelled.
		if(mHero.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Constructing)) {
			FApp.World.QueueForDestroy(mHero, true);
		}

		FApp.SoundManager.PlaySoundSet("UISellBuilding");

		UnselectOtherTrainEntries(null, true);
		UnselectPower();

		SetHero(mHero, true);
	}

	protected void HandleSellButton(FUIButton button, FTouch touch) {
		if(FApp.World == null) {
			return;
		}
		if(mHero == null) {
			return;
		}

		FApp.SoundManager.PlaySoundSet("UIMenuUp");

		// The Yes and No callbacks pass -1, an argument the handlers do not read.
		mSellDialog = FApp.HUD.OpenYesNoDialog(
			FLoc.Format("SellBuildingTitle", mHero.Type.VisibleName), 
			FLoc.GetString("SellBuildingDetails"), 
			FLoc.GetString("YesButton"), () => {
				ConfirmSell(-1);
			}, 
			FLoc.GetString("NoButton"), () => {
				CancelSell(-1);
			}, 
			FPageOkDialog.Styles.Normal, 
			FUIPage.TransitionStyles.Top, 
			FPageOkDialog.AndroidBackButtonType.Button1);
	}

	/// <summary>
	/// Trains through the first selected entry; if none is selected nothing happens.
	/// </summary>
	protected void HandleTrainButton(FUIButton button, FTouch touch) {
		if(FApp.World == null) {
			return;
		}
		if(mHero == null) {
			return;
		}

		// find the selected thing and then train it
		for(int i = 0; i < mTrainEntries.Count; i++) {
			if(mTrainEntries[i].Selected) {
				mTrainEntries[i].DoTrain();
				break;
			}
		}
	}

	protected void ConfirmSell(int foo) {
		if(mHero == null) {
			return;
		}
		
		FApp.SoundManager.PlaySoundSet("UISellBuilding");
		// Sells the squad and clears all selection rather than refreshing this panel.
		FApp.World.SellSquad(mHero);

		FApp.World.ClearAllSelection(true);
	}

	protected void CancelSell(int foo) {
		FApp.SoundManager.PlaySoundSet("UIMenuDown");
	}

	/// <summary>
	/// Unselects the squad in the world, then empties the panel with the popup removed.
	/// </summary>
	protected void HandleDeselectButton(FUIButton button, FTouch touch) {

		if(FApp.World == null) {
			return;
		}
		if(mHero == null) {
			return;
		}

		FApp.World.UnselectSquad(mHero);

		FApp.SoundManager.PlaySoundSet("UIBuildMenuClose");

		SetHero(null, true);
	}

	/// <summary>
	/// Pressing the popup's collider area clears entry and power selection, which also hides the
	/// popup.
	/// </summary>
	protected void HandleTrainPopupPress(FUICollider collider, FTouch touch) {
		if(FApp.World == null) {
			return;
		}
		if(mHero == null) {
			return;
		}

		UnselectOtherTrainEntries(null, true);
		UnselectPower();
	}

	/// <summary>
	/// Toggles the background and popup colliders, the deselect and power buttons and every train
	/// entry.
	/// </summary>
	public void EnableColliders(bool enable) {
		if(mBackgroundCollider != null) {
			mBackgroundCollider.Enabled = enable;
		}

		if(mDeselectButton != null) {
			mDeselectButton.Enable(enable);
		}

		if(mPowerButton != null) {
			mPowerButton.Enable(enable);
		}

		if(mTrainPopupCollider != null) {
			mTrainPopupCollider.Enabled = enable;
		}

		if(mTrainEntries != null) {
			for(int i = 0; i < mTrainEntries.Count; ++i) {
				FUIHeroSelectionPanelTrainEntry t = mTrainEntries[i];
				if(t != null) {
					t.EnableCollider(enable);
				}
			}
		}
	}
	/// <summary>
	/// Pauses the game, points the detail page at the current hero and pushes the page only if it
	/// is not already showing.
	/// </summary>
	public void HandleInfoButton(FUIButton button, FTouch touch) {
		if(FApp.World != null) {
			FApp.World.PauseGame();
		}
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PageUnitDetailPanel.SetUnit(mHero);
		if(!FApp.HUD.PageUnitDetailPanel.On) {
			FApp.HUD.PushPage(FApp.HUD.PageUnitDetailPanel);
		}
	}
}
