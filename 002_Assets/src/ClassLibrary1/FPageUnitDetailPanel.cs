/*
 * Shows a modal detail panel for one squad: its name, description, portrait with a level star, a
 * row of up to five stat badges, and a two-row scroll list of power, train, research and upgrade
 * entries. Layout creates each widget only while its field is null, but re-applies every
 * constraint and parent on each call, so it can run again when the screen changes. SetUnit fills
 * those widgets from a squad and rebuilds the list contents, so it depends on Layout having run
 * first (Initialize does this). The resume button and the Android back button both close the
 * dialog, resume the world unless a story panel is showing, and restart music.
 */
using ValviLix;
using System;
using System.Collections.Generic;
using UnityEngine;

public class FPageUnitDetailPanel : FUIPage
{
	/// <summary>
	/// Recomputed in Layout as the card display size scaled by cItemScale.
	/// </summary>
	protected static Vector2 cItemSize;

	protected FUICollider mPauseCollider;

	protected FNode mDialog;

	protected FSlicedSprite mPauseBackground;

	protected FSprite mDragon;

	protected FUIButton mResumeButton;

	protected FLabel mUnitName;

	protected FLabel mUnitDescription;

	protected FSlicedSprite mUnitBackground;

	protected FSprite mUnitPortrait;

	protected FUIVisualText mUnitLevel;

	protected FSquad mSquad;

	protected List<FNode> mTrainStats;

	protected List<FSprite> mTrainStatIcons;

	protected List<FLabel> mTrainStatNumbers;

	protected FNode mTrainPopupNode;

	protected FUIScrollList mTrainEntries;

	protected FUIScrollbar mScrollBar;

	/// <summary>
	/// Reusable buffer for AddUpgrades, cleared before each fill so entries from a previous squad
	/// do not carry over.
	/// </summary>
	protected List<FItemType> mUpgradeTypes = new List<FItemType>();

	protected static Vector2 cBGSize = new Vector2(780f, 550f);

	protected static Vector2 cUnitDisplaySize = new Vector2(125f, 125f);

	public static Vector2 cUnitLevelOffset = new Vector2(-10f, 6f);

	protected static float cItemScale = 0.75f;

	protected static float cLevelIconSize = 48f;

	protected static float cLevelFontSize = 30f;

	public static Vector2 cStatMargin = new Vector2(0f, 0f);

	public static Vector2 cStatSpacing = new Vector2(2f, 0f);

	public static Vector2 cStatSize = new Vector2(92f, 32f);

	public static Vector2 cStatIconSize = new Vector2(32f, 32f);

	public static Vector2 cStatNumberSize = new Vector2(55f, 32f);

	public static Vector2 cTrainPopupSize = new Vector2(400f, 54f);

	public static Vector2 cScrollListSize = new Vector2(750f, 300f);

	public static Vector2 cScrollListItemSize = new Vector2(350f, 150f);

	/// <summary>
	/// Passes the page name to the base page, darkens the pages beneath it and makes it transition
	/// in from the top.
	/// </summary>
	public FPageUnitDetailPanel() : base("UnitDetailPanel")
	{
		DarkenLowerPages = true;
		TransitionStyle = FUIPage.TransitionStyles.Top;
	}

	public override void Initialize()
	{
		base.Initialize();
		Layout(FNode.LayoutStyles.CubicInOut);
	}

	public override void Layout(FNode.LayoutStyles style)
	{
		base.Layout(style);
		cItemSize = new Vector2(FCardDisplay.cDisplaySize.x * cItemScale, FCardDisplay.cDisplaySize.y * cItemScale);
		if (mPauseCollider == null)
		{
			mPauseCollider = new FUICollider("Pause");
		}
		// The collider is sized to the whole screen and moved to the bottom of the child order, so
		// the dialog nodes added after it stay above it.
		mPauseCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		mPauseCollider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0f);
		mPauseCollider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f);
		AddChild(mPauseCollider);
		mPauseCollider.MoveToBottom();
		if (mDialog == null)
		{
			mDialog = new FNode("DialogPause");
		}
		mDialog.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0f);
		mDialog.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f);
		AddChild(mDialog);
		if (mPauseBackground == null)
		{
			mPauseBackground = new FSlicedSprite("VectorBox06.png");
		}
		mPauseBackground.AddSimpleConstraintX(cBGSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0f);
		mPauseBackground.AddSimpleConstraintY(cBGSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f);
		mDialog.AddChild(mPauseBackground);
		if (mDragon == null)
		{
			mDragon = new FSprite("Dragon", FHUD.DragonSpriteName);
		}
		// The dragon is pinned to the background's bottom-right corner; the x offset is negated
		// while the y offset is used as given.
		mDragon.AddSimpleConstraintX(FHUD.DragonSpriteSize.x, mPauseBackground, FNode.Sides.Right, FNode.Sides.Right, 0f - FHUD.DragonSpriteOffset.x);
		mDragon.AddSimpleConstraintY(FHUD.DragonSpriteSize.y, mPauseBackground, FNode.Sides.Bottom, FNode.Sides.Bottom, FHUD.DragonSpriteOffset.y);
		mDialog.AddChild(mDragon);
		if (mUnitName == null)
		{
			mUnitName = new FLabel(FHUD.DefaultTitleFontStyle, "Unit Name Goes Here", 48f);
		}
		mUnitName.AddSimpleConstraintX(620f, mPauseBackground, FNode.Sides.Center, FNode.Sides.Center, 0f);
		mUnitName.AddSimpleConstraintY(54f, mPauseBackground, FNode.Sides.Top, FNode.Sides.Top, -10f);
		mDialog.AddChild(mUnitName);
		if (mUnitBackground == null)
		{
			mUnitBackground = new FSlicedSprite("UnitBackground", "PortraitBgWater.png");
		}
		mUnitBackground.AddSimpleConstraintX(cUnitDisplaySize.x, mUnitName, FNode.Sides.Left, FNode.Sides.Left, 0f);
		mUnitBackground.AddSimpleConstraintY(cUnitDisplaySize.y, mUnitName, FNode.Sides.Bottom, FNode.Sides.Top, 0f);
		mDialog.AddChild(mUnitBackground);
		if (mUnitPortrait == null)
		{
			mUnitPortrait = new FSprite("UnitPortrait", "SwordsmanWaterHeroPortrait.png");
		}
		// A 110 px portrait centred in the 125 px background leaves a 7.5 px border on each side,
		// since (125 - 110) / 2 = 7.5.
		mUnitPortrait.AddSimpleConstraintX(110f, null, FNode.Sides.Center, FNode.Sides.Center, 0f);
		mUnitPortrait.AddSimpleConstraintY(110f, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f);
		mUnitBackground.AddChild(mUnitPortrait);
		if (mUnitLevel == null)
		{
			mUnitLevel = new FUIVisualText("UnitLevel");
			mUnitLevel.SetBackground("CardStar.png");
			mUnitLevel.SetText("1", FHUD.DefaultStrokeFontStyle, cLevelFontSize);
			mUnitLevel.SetTextColor(Color.white);
			mUnitLevel.JustifyText(cLevelIconSize, cLevelFontSize + 4f, FNode.Sides.Center, FNode.Sides.Center, 1f, FNode.Sides.Middle, FNode.Sides.Middle, 0f);
		}
		// Offsets (-10, 6) place the star at the portrait background's top-left corner.
		mUnitLevel.AddSimpleConstraintX(cLevelIconSize, null, FNode.Sides.Left, FNode.Sides.Left, cUnitLevelOffset.x);
		mUnitLevel.AddSimpleConstraintY(cLevelIconSize, null, FNode.Sides.Top, FNode.Sides.Top, cUnitLevelOffset.y);
		mUnitBackground.AddChild(mUnitLevel);
		if (mTrainPopupNode == null)
		{
			mTrainPopupNode = new FNode();
		}
		// The stat popup and the description (below) both sit 10 px beside the portrait
		// background, one aligned to its top and the other to its bottom, so they share the column
		// next to the portrait.
		mTrainPopupNode.AddSimpleConstraintX(cTrainPopupSize.x, mUnitBackground, FNode.Sides.Right, FNode.Sides.Left, 10f);
		mTrainPopupNode.AddSimpleConstraintY(cTrainPopupSize.y, mUnitBackground, FNode.Sides.Top, FNode.Sides.Top, 0f);
		mDialog.AddChild(mTrainPopupNode);
		if (mUnitDescription == null)
		{
			mUnitDescription = new FLabel(FHUD.DefaultFontStyle, "Unit Description Goes Here", 24f);
			mUnitDescription.ClipAndWrap(doClipAndWrap: true);
		}
		mUnitDescription.AddSimpleConstraintX(400f, mUnitBackground, FNode.Sides.Right, FNode.Sides.Left, 10f);
		mUnitDescription.AddSimpleConstraintY(64f, mUnitBackground, FNode.Sides.Bottom, FNode.Sides.Bottom, 0f);
		mDialog.AddChild(mUnitDescription);
		if (mTrainEntries == null)
		{
			mTrainEntries = new FUIScrollList("TrainEntriesScrollList");
			mTrainEntries.Initialize(cScrollListSize, cScrollListItemSize);
		}
		mTrainEntries.AddSimpleConstraintX(cScrollListSize.x, mUnitName, FNode.Sides.Center, FNode.Sides.Center, 0f);
		mTrainEntries.AddSimpleConstraintY(cScrollListSize.y, mPauseBackground, FNode.Sides.Bottom, FNode.Sides.Bottom, 50f);
		// Two rows of 150 px items exactly fill the 300 px list height, so further entries extend
		// the list sideways.
		mTrainEntries.LayoutRows(cScrollListSize, cScrollListItemSize, 2, true);
		mTrainEntries.ClipToExtents = true;
		mTrainEntries.KeepScrollPositionOnResize = true;
		mDialog.AddChild(mTrainEntries);
		// The scrollbar matches the 750 px list width and is 10 px tall.
		Vector2 sliderSize = new Vector2(cScrollListSize.x, 10f);
		if (mScrollBar == null)
		{
			mScrollBar = new FUIScrollbar("DetailPanelScrollBar");
			mScrollBar.Initialize(mTrainEntries, sliderSize, new Vector2(0f, 0f), new Vector2(4f, 2f), new Vector2(4f, 2f), 40f, "ScrollArrowUp.png", "ScrollArrowDown.png", "ScrollBar.png", "BlackSquare.png", new Color(1f, 1f, 1f, 0.8f));
		}
		mScrollBar.AddSimpleConstraintX(sliderSize.x, mTrainEntries, FNode.Sides.Center, FNode.Sides.Center, 0f);
		mScrollBar.AddSimpleConstraintY(sliderSize.y, mTrainEntries, FNode.Sides.Bottom, FNode.Sides.Top, 0f);
		mDialog.AddChild(mScrollBar);
		float resumeButtonOffsetY = 7f;
		if (mResumeButton == null)
		{
			mResumeButton = new FUIButton("Resume");
			mResumeButton.SetBackground(FHUD.DefaultButton1BGImage, _cheap: true);
			mResumeButton.SetText(FLoc.GetString("Misc.Resume"), FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, 14f);
			// Removing before adding keeps the release handler subscribed once.
			mResumeButton.HandleRelease -= HandleResumeButton;
			mResumeButton.HandleRelease += HandleResumeButton;
		}
		mResumeButton.AddSimpleConstraintX(250f, mPauseBackground, FNode.Sides.Center, FNode.Sides.Center, 0f);
		mResumeButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, mPauseBackground, FNode.Sides.Bottom, FNode.Sides.Middle, resumeButtonOffsetY);
		mDialog.AddChild(mResumeButton);
		// The five stat slots are built once and reused; SyncTrainStats only changes their icons
		// and text and attaches or detaches them.
		if (mTrainStats == null)
		{
			Vector2 statOffset = cStatMargin;
			mTrainStats = new List<FNode>();
			mTrainStatIcons = new List<FSprite>();
			mTrainStatNumbers = new List<FLabel>();
			// Each slot's left offset grows by 92 + 2 = 94, giving offsets 0, 94, 188, 282 and 376
			// inside the popup node.
			for (int i = 0; i < 5; i++)
			{
				FNode fNode = new FNode("UnitDetailPanelTrainStat" + i);
				fNode.AddSimpleConstraintX(cStatSize.x, null, FNode.Sides.Left, FNode.Sides.Left, statOffset.x);
				fNode.AddSimpleConstraintY(cStatSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, statOffset.y);
				mTrainStats.Add(fNode);
				mTrainPopupNode.AddChild(fNode);
				FSlicedSprite fSlicedSprite = new FSlicedSprite("BGTrans.png");
				fSlicedSprite.AddSimpleConstraint(cStatSize);
				fNode.AddChild(fSlicedSprite);
				FSprite fSprite = new FSprite("WhiteSquare.png");
				fSprite.AddSimpleConstraintX(cStatIconSize.x, null, FNode.Sides.Left, FNode.Sides.Left, 0f);
				fSprite.AddSimpleConstraintY(cStatIconSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f);
				mTrainStatIcons.Add(fSprite);
				fNode.AddChild(fSprite);
				FLabel fLabel = new FLabel(FHUD.DefaultStrokeTitleFontStyle, "X", 16f);
				// The number sits 2 px right of the 32 px icon, so 32 + 2 + 55 = 89 px fits in the
				// 92 px slot.
				fLabel.AddSimpleConstraintX(cStatNumberSize.x, fSprite, FNode.Sides.Right, FNode.Sides.Left, 2f);
				fLabel.AddSimpleConstraintY(cStatNumberSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0f);
				mTrainStatNumbers.Add(fLabel);
				fNode.AddChild(fLabel);
				statOffset.x += cStatSize.x;
				statOffset.x += cStatSpacing.x;
			}
		}
		HandleResize();
	}

	/// <summary>
	/// A null squad is stored but leaves every widget showing its previous content.
	/// </summary>
	public void SetUnit(FSquad unit)
	{
		mSquad = unit;
		if (!(mSquad == null))
		{
			// The card is looked up by the type name; when no card matches, the level star is
			// hidden instead of showing a stale level.
			FCard fCard = FApp.CardManager.FindCard(mSquad.Type.Name);
			if (fCard != null)
			{
				int cardLevel = fCard.GetLevel(mSquad.Player);
				mUnitLevel.SetText(cardLevel.ToString());
				mUnitLevel.Visible = true;
			}
			else
			{
				mUnitLevel.Visible = false;
			}
			mUnitName.Text = mSquad.Type.VisibleName;
			mUnitDescription.Text = mSquad.Type.Details;
			if (mSquad.Type.HasPortrait)
			{
				mUnitPortrait.SetSprite(mSquad.Type.Portrait);
			}
			else
			{
				mUnitPortrait.SetSprite("SwordsmanWaterHeroPortrait.png");
			}
			SyncTrainStats(mSquad.Type);
			// Old entries are removed before power, trains, researches and upgrades are appended
			// in that order, and HandleResize runs once all are added.
			mTrainEntries.RemoveItems(true);
			AddPower();
			AddTrains();
			AddResearches();
			AddUpgrades();
			HandleResize();
		}
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		TransitionIn(mDialog);
		// Each time the page appears, the list scroll is reset to its maximum X and minimum Y.
		mTrainEntries.SetScrollPosition(new Vector2(mTrainEntries.MaxScrollX, mTrainEntries.MinScrollY));
	}

	/// <summary>
	/// While a story panel is visible the world stays paused. Music comes from the game page if
	/// there is one, otherwise from the world's music if it is valid.
	/// </summary>
	protected void HandleResumeButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		TransitionOut(mDialog);
		if (FApp.HUD.PageGame == null || !FApp.HUD.PageGame.IsStoryPanelVisible())
		{
			FApp.World.ResumeGame();
		}
		if (FApp.HUD.PageGame != null)
		{
			FApp.HUD.PageGame.ResumeBackgroundMusic();
		}
		else if (FApp.World != null && FUtil.Valid(FApp.World.Music))
		{
			FApp.SoundManager.PlayMusic(FApp.World.Music);
		}
	}

	/// <summary>
	/// Same steps as the resume button, without the click sound, and falls back to "MenuTheme" when
	/// neither a game page nor valid world music exists; returns true.
	/// </summary>
	public override bool HandleAndroidBackButton()
	{
		TransitionOut(mDialog);
		if (FApp.HUD.PageGame == null || !FApp.HUD.PageGame.IsStoryPanelVisible())
		{
			FApp.World.ResumeGame();
		}
		if (FApp.HUD.PageGame != null)
		{
			FApp.HUD.PageGame.ResumeBackgroundMusic();
		}
		else if (FApp.World != null && FUtil.Valid(FApp.World.Music))
		{
			FApp.SoundManager.PlayMusic(FApp.World.Music);
		}
		else
		{
			FApp.SoundManager.PlayMusic("MenuTheme");
		}
		return true;
	}

	/// <summary>
	/// Slot 0 shows hit points, the next slot shows attack damage, then armors fill slots until all
	/// five are used; any slot not filled is detached from the popup node.
	/// </summary>
	protected void SyncTrainStats(FItemType itemType)
	{
		if (mTrainStats == null || itemType == null)
		{
			return;
		}
		if (!itemType.IsUnit)
		{
			// Hero, villager squad and building types are not units themselves, so their stats
			// come from their first contained item type, which therefore must exist; any other
			// non-unit type hides every badge.
			if (!itemType.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Hero) && !itemType.IsType(FApp.ItemTypeManager.AbstractTypeIDs.VillagerSquad) && !itemType.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building))
			{
				TurnOffTrainStats();
				return;
			}
			itemType = itemType.Items[0];
		}
		int statIndex = 0;
		// Values are floored, so 149.9 hit points shows as "149".
		mTrainStatNumbers[statIndex].Text = Mathf.FloorToInt(itemType.MaximumHitpoints).ToString();
		mTrainStatIcons[statIndex].SetSprite("ResourceIconsHPMini.png");
		// Shown slots are re-added each call because an earlier call may have detached them.
		mTrainPopupNode.AddChild(mTrainStats[statIndex]);
		statIndex++;
		FPowerEntry power = itemType.GetPower("Attack");
		if (power != null && statIndex < mTrainStats.Count)
		{
			// Damage comes from the Attack power's tool type for the control player; with no such
			// power or tool, no damage badge appears and armors start at slot 1.
			FItemType toolType = power.GetToolType(FApp.World.ControlPlayer);
			if (toolType != null)
			{
				if (toolType.DamageType != null)
				{
					mTrainStatIcons[statIndex].SetSprite(toolType.DamageType.Icon);
				}
				else
				{
					mTrainStatIcons[statIndex].SetSprite("DamageIconSlash.png");
				}
				string damageText = Mathf.FloorToInt(toolType.Damage).ToString();
				mTrainStatNumbers[statIndex].Text = damageText;
				mTrainPopupNode.AddChild(mTrainStats[statIndex]);
				statIndex++;
			}
		}
		if (itemType.Armors != null)
		{
			// Armors are read from last to first; with hit points and damage shown, at most three
			// armor badges fit.
			for (int armorIndex = itemType.Armors.Count - 1; armorIndex >= 0; armorIndex--)
			{
				if (statIndex >= mTrainStats.Count)
				{
					break;
				}
				// Armors with no damage type or an amount below epsilon get no badge.
				if (itemType.Armors[armorIndex].DamageType != null && !(itemType.Armors[armorIndex].Amount < FUtil.Epsilon))
				{
					mTrainStatIcons[statIndex].SetSprite(itemType.Armors[armorIndex].DamageType.ArmorIcon);
					string armorText = string.Empty;
					if (itemType.Armors[armorIndex].Absolute)
					{
						armorText = Mathf.FloorToInt(itemType.Armors[armorIndex].Amount).ToString();
					}
					else
					{
						// Non-absolute armor is shown as a floored percentage, so 12.7 becomes
						// "12%".
						armorText = Mathf.FloorToInt(itemType.Armors[armorIndex].Amount) + "%";
					}
					mTrainStatNumbers[statIndex].Text = armorText;
					mTrainPopupNode.AddChild(mTrainStats[statIndex]);
					statIndex++;
				}
			}
		}
		for (; statIndex < mTrainStats.Count; statIndex++)
		{
			mTrainPopupNode.RemoveChild(mTrainStats[statIndex]);
		}
	}

	/// <summary>
	/// Assumes mTrainStats is built; its only caller checks that first.
	/// </summary>
	protected void TurnOffTrainStats()
	{
		for (int i = 0; i < mTrainStats.Count; i++)
		{
			mTrainPopupNode.RemoveChild(mTrainStats[i]);
		}
	}

	/// <summary>
	/// Only the squad's first power gets an entry, in None mode with the power passed as the last
	/// argument.
	/// </summary>
	protected void AddPower()
	{
		FPowerEntry fPowerEntry = null;
		if (mSquad != null && mSquad.Powers != null && mSquad.Powers.Count > 0)
		{
			fPowerEntry = mSquad.Powers[0];
		}
		if (fPowerEntry != null)
		{
			TrainEntriesScrollItem trainEntriesScrollItem = new TrainEntriesScrollItem();
			trainEntriesScrollItem.Initialize(cScrollListItemSize);
			trainEntriesScrollItem.SetData(FUIHeroSelectionPanelTrainEntry.Modes.None, null, null, null, fPowerEntry);
			mTrainEntries.AddItem(trainEntriesScrollItem);
		}
	}

	protected void AddTrains()
	{
		if (FApp.World == null || FApp.World.ControlPlayer == null)
		{
			return;
		}
		if (mSquad == null || mSquad.Type.Trains == null)
		{
			return;
		}
		for (int i = 0; i < mSquad.Type.Trains.Count; i++)
		{
			FItemType fItemType = mSquad.Type.Trains[i];
			// A train type needs to be available to the control player; if its unlock override is
			// set, the override must also be true. So an available type with no override set is
			// listed, while one whose override is set to false is not.
			if (FApp.World.ControlPlayer.IsAvailable(fItemType) && (!fItemType.UnlockOverrideSet || fItemType.UnlockOverride))
			{
				TrainEntriesScrollItem trainEntriesScrollItem = new TrainEntriesScrollItem();
				trainEntriesScrollItem.Initialize(cScrollListItemSize);
				trainEntriesScrollItem.SetData(FUIHeroSelectionPanelTrainEntry.Modes.Train, fItemType, null, null, null);
				mTrainEntries.AddItem(trainEntriesScrollItem);
			}
		}
	}

	/// <summary>
	/// Researches come from the squad's own player, while hero types are resolved through the
	/// control player.
	/// </summary>
	protected void AddResearches()
	{
		if (FApp.World == null || FApp.World.ControlPlayer == null)
		{
			return;
		}
		if (mSquad == null || !mSquad.Type.HasResearches())
		{
			return;
		}
		for (int i = 0; i < mSquad.Type.Researches.Count; i++)
		{
			FResearch research = mSquad.Player.GetResearch(mSquad.Type.Researches[i]);
			if (research == null)
			{
				continue;
			}
			// With mutually exclusive researches, an active research stays listed even when it is
			// no longer available; otherwise only available researches are listed.
			if (mSquad.Type.ResearchesMutuallyExclusive)
			{
				if (!research.Active && !research.Available())
				{
					continue;
				}
			}
			else if (!research.Available())
			{
				continue;
			}
			// A research tied to a hero type is skipped when the squad has a hero type ID other
			// than -1 and the resolved type's ID differs from it; if that type cannot be resolved,
			// the research stays.
			if (!string.IsNullOrEmpty(research.HeroType) && mSquad.HeroTypeID != -1)
			{
				FItemType itemType = FApp.World.ControlPlayer.GetItemType(research.HeroType);
				if (itemType != null && itemType.ID != mSquad.HeroTypeID)
				{
					continue;
				}
			}
			TrainEntriesScrollItem trainEntriesScrollItem = new TrainEntriesScrollItem();
			trainEntriesScrollItem.Initialize(cScrollListItemSize);
			trainEntriesScrollItem.SetData(FUIHeroSelectionPanelTrainEntry.Modes.Research, null, research, null, null);
			mTrainEntries.AddItem(trainEntriesScrollItem);
		}
	}

	protected void AddUpgrades()
	{
		if (FApp.World == null || FApp.World.ControlPlayer == null)
		{
			return;
		}
		if (mSquad == null)
		{
			return;
		}
		mUpgradeTypes.Clear();
		// The control player fills the buffer with item types of the squad's in-game upgrade type,
		// and only those available to that player become Upgrade entries.
		FApp.World.ControlPlayer.GetItemTypes(mSquad.Type.IngameUpgradeType, mUpgradeTypes);
		for (int i = 0; i < mUpgradeTypes.Count; i++)
		{
			if (FApp.World.ControlPlayer.IsAvailable(mUpgradeTypes[i]))
			{
				TrainEntriesScrollItem trainEntriesScrollItem = new TrainEntriesScrollItem();
				trainEntriesScrollItem.Initialize(cScrollListItemSize);
				trainEntriesScrollItem.SetData(FUIHeroSelectionPanelTrainEntry.Modes.Upgrade, mUpgradeTypes[i], null, null, null);
				mTrainEntries.AddItem(trainEntriesScrollItem);
			}
		}
	}
}
