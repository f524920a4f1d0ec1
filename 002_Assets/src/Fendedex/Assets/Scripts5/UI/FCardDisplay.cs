/*
 * Renders one card as a layered UI tile: a dark frame, a button background holding the portrait,
 * and optional tags, locks, labels and effects on top. Init builds or reuses the base nodes and
 * must run before SetCard or Refresh, which read mBackground, mPortrait and mDragCollider without
 * null checks. Refresh reads the card's state for the current player and the open HUD pages, then
 * calls paired Enable and Disable methods to show or hide each tag. An Enable method creates its
 * node lazily, reapplies its constraints and attaches it to mBaseNode; its Disable removes,
 * disposes and nulls it, so the next Enable builds it again. Touch releases on the drag collider
 * go to the click callback given to Init.
 */
using UnityEngine;
using System;
using Valleza.Server.Data;

public class FCardDisplay : FNode
{
	/// <summary>
	/// Called on touch release with this display; HandleTouchRelease discards both the bool result
	/// and the out position.
	/// </summary>
	protected FCardDisplay.CardClickedFunc mCardClickedFunc = null;
	protected FCardDisplay.CardClickedFunc mCardDoubleClickedFunc = null;
	protected FNode mBaseNode = null;
	protected FSlicedSprite mNodeBG = null;
	protected FUIButton mBackground = null;
	protected FSprite mPortrait = null;
	protected FNode mImage = null;
	protected FUIVisualText mLevel = null;
	protected FUIVisualText mCount = null;
	protected FUIVisualText mManaCost = null;
	protected FLabel mConsumableLabel = null;
	protected FLabel mAmbassadorLabel = null;
	protected FLabel mCardNameLabel = null;
	/// <summary>
	/// Shared by the slot lock and the use lock, so calling DisableSlotLock or DisableUseLock
	/// clears the same sprite, and whichever Enable runs first picks its image.
	/// </summary>
	protected FSprite mUseLock = null;
	protected FSlicedSprite mGlow = null;
	protected FLabel mGameOverLabel = null;
	protected FSlicedSprite mEnergyTimerBG = null;
	protected FLabel mEnergyTimer = null;
	protected FSprite mHourglass = null;
	protected FSprite mRevealNewBG = null;
	protected FLabel mRevealNewLabel = null;
	protected FUIProgressBar mRevealProgress = null;
	protected FUIVisualText mRevealLevel = null;
	protected FSprite mUpgradeIcon = null;
	protected FScrollNode mScrollParent = null;
	/// <summary>
	/// Set by OverrideLock and reapplied at the end of every Refresh that reaches it, so a forced
	/// lock state survives refreshes.
	/// </summary>
	protected bool mOverrideLock = false;
	protected FUICollider mDragCollider = null;
	protected FNode mDragImage = null;
	protected Vector2 mDragTouchOffset = Vector2.zero;
	protected bool mCopyable = true;
	protected FLabel mNewLabel = null;
	protected bool mOverrideState = true;

	/// <summary>
	/// Public mutable defaults; the instance size fields copy these when each display is
	/// constructed, so changing them later only affects displays created afterwards.
	/// </summary>
	public static Vector2 cNodeSize = new Vector2(118.0f, 118.0f);
	public static Vector2 cDisplaySize = new Vector2(108.0f, 108.0f);
	public static Vector2 cPortraitSize = new Vector2(96.0f, 96.0f);

	protected static float cLevelIconSize = 48.0f;
	protected static float cCountIconSize = 30.0f;
	protected static float cUseLockIconSize = 48.0f;
	protected static float cSlotLockIconSize = 64.0f;
	protected static float cLevelFontSize = 30.0f;
	protected static float cDragDistanceToCopy = 15.0f;
	protected static float cDoubleTapTime = 0.25f;
	protected static float cTagOffset = 3.0f;

	public bool IsAmbassador { get; set; }
	public bool DeckDisplay { get; set; }
	public FCard Card { get; set; }
	/// <summary>
	/// Together with mCopyable and the meta map page state, these decide whether a drag copy is
	/// allowed.
	/// </summary>
	protected bool AllowDragCopy { get; set; }
	protected int mIndex = -1;
	public int Index
	{
		get { return mIndex; }
		set { mIndex = value; }
	}
	public FNode DragImage
	{
		get { return mDragImage; }
	}
	protected bool IsCopy { get; set; }
	public bool ShowSelectedBG { get; set; }
	public FPlayer Player { get; set; }
	public bool HideConsumableTag { get; set; }
	public bool HideLevelInfo { get; set; }
	public bool HideNewLabel { get; set; }
	public bool HideUpgradeIcon { get; set; }

	protected bool mDoubleTapAvailable = true;

	public FCardDisplay()
	{
		Player = null;
		IsCopy = false;
		DeckDisplay = false;
		IsAmbassador = false;
		HideConsumableTag = false;
		HideLevelInfo = false;
		HideNewLabel = false;
		// Starts hidden, so the upgrade arrow appears only after a caller sets this to false.
		HideUpgradeIcon = true;
	}

	public FCardDisplay(FPlayer player, bool isCopy = false, bool isAmbassador = false)
	{
		Player = player;
		// A copy gets no drag collider in Init, so it never raises touch events of its own.
		IsCopy = isCopy;
		DeckDisplay = false;
		IsAmbassador = isAmbassador;
		HideConsumableTag = false;
		HideLevelInfo = false;
		HideNewLabel = false;
		HideUpgradeIcon = true;
	}

	protected bool CanCopyCard
	{
		get
		{
			// Copying needs both the Init flag and the meta map page being off stage.
			return mCopyable && !FApp.HUD.PageMetaMap.OnStage;
		}
	}

	public Vector2 mNodeSize = cNodeSize;
	public Vector2 NodeSize
	{
		get { return mNodeSize; }
		set { mNodeSize = value; }
	}

	public Vector2 mDisplaySize = cDisplaySize;
	public Vector2 DisplaySize
	{
		get { return mDisplaySize; }
		set { mDisplaySize = value; }
	}

	public Vector2 mPortraitSize = cPortraitSize;
	public Vector2 PortraitSize
	{
		get { return mPortraitSize; }
		set { mPortraitSize = value; }
	}

	/// <summary>
	/// Can be called again on the same display: each node is created only when its field is null,
	/// but constraints are reapplied and it is re-added every time. DeckDisplay becomes true
	/// exactly when a scroll node is given.
	/// </summary>
	public virtual void Init(CardClickedFunc cardClickedFunc, CardClickedFunc cardDoubleClickedFunc, int index, FCard card, bool locked, bool copyable = true, FScrollNode scrollNode = null)
	{
		mCardClickedFunc = cardClickedFunc;
		mCardDoubleClickedFunc = cardDoubleClickedFunc;
		mIndex = index;
		Card = card;
		mCopyable = copyable;
		mScrollParent = scrollNode;
		DeckDisplay = mScrollParent != null;
		
		// Base Node
		if (mBaseNode == null)
		{
			mBaseNode = new FNode("CardBaseNode");
		}
		// The 108 by 108 display sits centred in the 118 by 118 frame, leaving a 5-unit border on
		// each side.
		mBaseNode.AddSimpleConstraintX(DisplaySize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.None);
		mBaseNode.AddSimpleConstraintY(DisplaySize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.None);
		AddChild(mBaseNode);
		
		// Node BG
		if (mNodeBG == null)
		{
			mNodeBG = new FSlicedSprite("NodeBG", "WhiteBlock.png");
			// Frame colour for a new frame only; a reused frame keeps whatever colour it has.
			mNodeBG.Color = FUtil.FromHex(Color, "252525");	// Default internal color
		}
		mNodeBG.AddSimpleConstraintX(NodeSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.None);
		mNodeBG.AddSimpleConstraintY(NodeSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.None);
		mBaseNode.AddChild(mNodeBG);
		
		// Background
		if (mBackground == null)
		{
			// The button is named after the card when one is given; SetCard renames it later with
			// a "Button" prefix.
			mBackground = new FUIButton((Card != null) ? Card.Name : "CardBG");
			mBackground.SetBackground("PortraitBgWater.png");
		}
		mBackground.AddSimpleConstraintX(DisplaySize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.None);
		mBackground.AddSimpleConstraintY(DisplaySize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.None);
		mBaseNode.AddChild(mBackground);

		// Portrait
		if (mPortrait == null)
		{
			mPortrait = new FSprite("Portrait", "SwordsmanWaterHeroPortrait.png");
		}
		// A 96-unit portrait centred in the 108-unit background leaves 6 units of background on
		// each side.
		mPortrait.AddSimpleConstraintX(PortraitSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.None);
		mPortrait.AddSimpleConstraintY(PortraitSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.None);
		mBackground.AddChild(mPortrait);

		// Copies used as drag images get no collider, so only the original display takes touches.
		if (!IsCopy)
		{
			if (mDragCollider == null)
			{
				if (Card == null)
				{
					mDragCollider = new FUICollider("CardDragCollider", false);
				}
				else
				{
					mDragCollider = new FUICollider("Collider" + Card.Name, false);
				}
				// Unsubscribing before subscribing keeps each handler attached once on this
				// collider.
				mDragCollider.SignalPress -= HandleTouchBegin;
				mDragCollider.SignalPress += HandleTouchBegin;
				mDragCollider.SignalMove -= HandleTouchMove;
				mDragCollider.SignalMove += HandleTouchMove;
				mDragCollider.SignalRelease -= HandleTouchRelease;
				mDragCollider.SignalRelease += HandleTouchRelease;
				mDragCollider.SignalCancel -= HandleTouchCancel;
				mDragCollider.SignalCancel += HandleTouchCancel;
			}
			// The collider size is the display size floored to whole units, 108 by 108 for the
			// defaults.
			mDragCollider.SetSize(Mathf.FloorToInt(DisplaySize.x), Mathf.FloorToInt(DisplaySize.y));
			mDragCollider.AddSimpleConstraintX(DisplaySize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.None);
			mDragCollider.AddSimpleConstraintY(DisplaySize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.None);
			mBaseNode.AddChild(mDragCollider);
		}
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
	}

	/// <summary>
	/// Anchored top-left, just outside by cTagOffset. HideLevelInfo both blocks and removes an
	/// existing tag.
	/// </summary>
	protected void EnableLevel()
	{
		if (HideLevelInfo)
		{
			DisableLevel();
			return;
		}

		if (mLevel == null)
		{
			mLevel = new FUIVisualText("Level");
			mLevel.SetBackground("CardStar.png");
			// Placeholder text; RefreshLevel or SetLevelText writes the real level.
			mLevel.SetText("1", FHUD.DefaultStrokeFontStyle, cLevelFontSize);
			mLevel.SetTextColor(Color.white);
			mLevel.JustifyText(cLevelIconSize, cLevelFontSize + 4, FNode.Sides.Center, FNode.Sides.Center, 1.0f, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
		}
		mLevel.AddSimpleConstraintX(cLevelIconSize, null, FNode.Sides.Left, FNode.Sides.Left, -cTagOffset, FNode.ScaleControls.None);
		mLevel.AddSimpleConstraintY(cLevelIconSize, null, FNode.Sides.Top, FNode.Sides.Top, 0.0f, FNode.ScaleControls.None);
		mBaseNode.AddChild(mLevel);
	}

	protected void DisableLevel()
	{
		if (mLevel == null)
		{
			return;
		}
		mLevel.RemoveFromContainer();
		mLevel.Dispose();
		mLevel = null;
	}

	public void SetLevelScale(float scale)
	{
		if (mLevel != null)
		{
			mLevel.Scale = scale;
		}
	}

	/// <summary>
	/// Replaces the default placement; the x offset is still shifted by cTagOffset, so passing 0,0
	/// gives the same position EnableLevel uses.
	/// </summary>
	public void SetLevelOffset(float xoff, float yoff)
	{
		if (mLevel != null)
		{
			mLevel.AddSimpleConstraintX(cLevelIconSize, null, FNode.Sides.Left, FNode.Sides.Left, xoff - cTagOffset, FNode.ScaleControls.None);
			mLevel.AddSimpleConstraintY(cLevelIconSize, null, FNode.Sides.Top, FNode.Sides.Top, yoff, FNode.ScaleControls.None);
		}
	}

	protected void EnableCount()
	{
		// Consumable counts are hidden on the game over screen, where EnableGameOverLabel shows
		// the gained amount instead.
		if (FApp.HUD.PageGameOver.On || HideConsumableTag)
		{
			DisableCount();
			return;
		}

		if (mCount == null)
		{
			mCount = new FUIVisualText("Count");
			mCount.SetBackground("ConTag00.png");
			mCount.SetTextColor(Color.white);
			mCount.JustifyText(cCountIconSize, cLevelFontSize + 4, FNode.Sides.Center, FNode.Sides.Center, -1.0f, FNode.Sides.Middle, FNode.Sides.Middle, -2.0f);
		}
		mCount.AddSimpleConstraintX(cCountIconSize, null, FNode.Sides.Right, FNode.Sides.Right, -cTagOffset, FNode.ScaleControls.None);
		mCount.AddSimpleConstraintY(cCountIconSize, null, FNode.Sides.Top, FNode.Sides.Top, cTagOffset, FNode.ScaleControls.None);
		mBaseNode.AddChild(mCount);
	}

	protected void DisableCount()
	{
		if (mCount != null)
		{
			mCount.RemoveFromContainer();
			mCount.Dispose();
			mCount = null;
		}
	}
	
	/// <summary>
	/// Anchored bottom-left, below the level tag at top-left.
	/// </summary>
	protected void EnableManaCost()
	{
		if (mManaCost == null)
		{
			mManaCost = new FUIVisualText("Level");
			string iconName = FApp.ResourceManager.GetResourceIcon("Mana", true);
			mManaCost.SetBackground(iconName);
			mManaCost.SetTextColor(Color.white);
			mManaCost.JustifyText(cLevelIconSize, cLevelFontSize + 4, FNode.Sides.Center, FNode.Sides.Center, 1.0f, FNode.Sides.Top, FNode.Sides.Top, 2.0f);
		}
		// Text is reset to "1" on each call; Refresh follows with RefreshManaCost to write the
		// player's actual cost.
		mManaCost.SetText("1", FHUD.DefaultStrokeTitleFontStyle, cLevelFontSize);
		mManaCost.AddSimpleConstraintX(cLevelIconSize, null, FNode.Sides.Left, FNode.Sides.Left, -cTagOffset, FNode.ScaleControls.None);
		mManaCost.AddSimpleConstraintY(cLevelIconSize, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 0.0f, FNode.ScaleControls.None);
		mBaseNode.AddChild(mManaCost);
	}

	protected void DisableManaCost()
	{
		FNode.Cleanup(mManaCost);
		mManaCost = null;
	}

	/// <summary>
	/// Shows "new" text for a first-time card, a consumable's gained count, or the XP gain text for
	/// other cards, then plays a pop-in and throb.
	/// </summary>
	protected void EnableGameOverLabel(bool newCard)
	{
		if (mGameOverLabel == null)
		{
			mGameOverLabel = new FLabel(FHUD.DefaultStrokeFontStyle, "NEW", 24);
		}
		if (newCard)
		{
			mGameOverLabel.Text = FLoc.GetString("GameOverNew");
		}
		else
		{
			if (Card != null && Card.Consumable)
			{
				int count = 1;
				// Because count is an out argument, TryGetValue overwrites the initial 1 even on a
				// miss; a result of zero or below blanks the label.
				FApp.LootTableManager.LastWonCardData.TryGetValue(Card.Name, out count);
				if (count > 0)
				{
					mGameOverLabel.Text = FLoc.Format("GameOver.PlusConsumable", new object[] { count });
				}
				else
				{
					mGameOverLabel.Text = string.Empty;
				}
			}
			else
			{
				mGameOverLabel.Text = FLoc.GetString("GameOver.PlusXP");
			}
		}
		mGameOverLabel.AddSimpleConstraintX(DisplaySize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.None);
		mGameOverLabel.AddSimpleConstraintY(30.0f, null, FNode.Sides.Top, FNode.Sides.Middle, 4.0f, FNode.ScaleControls.None);
		mBaseNode.AddChild(mGameOverLabel);

		// Timing: 0.5 s fade and grow from half scale, then three throbs of 0.3 s up to 1.1 and
		// 0.3 s back to 1.0, so 2.3 s in total.
		float tweenTime = 0.5f;
		mGameOverLabel.Scale = 0.5f;
		mGameOverLabel.Alpha = 0.0f;
		FNodeAction spawnAction = new FNodeActionSpawn(
			new FNodeActionTweenPropertyToFloat(tweenTime, "Alpha", 1.0f, GoEaseType.Linear),
			new FNodeActionTweenPropertyToFloat(tweenTime, "Scale", 1.0f, GoEaseType.Linear)
		);

		float throbTime = 0.3f;
		FNodeActionSequence throbSequence = new FNodeActionSequence(
			new FNodeActionTweenPropertyToFloat(throbTime, "Scale", 1.1f, GoEaseType.Linear),
			new FNodeActionTweenPropertyToFloat(throbTime, "Scale", 1.0f, GoEaseType.Linear)
		);
		FNodeActionSequence throbSequence2 = new FNodeActionSequence(
			spawnAction,
			new FNodeActionRepeat(3, throbSequence)
		);
		mGameOverLabel.AddAction(throbSequence2);
	}

	protected void DisableGameOverLabel()
	{
		FNode.Cleanup(mGameOverLabel);
		mGameOverLabel = null;
	}

	/// <summary>
	/// Placed first among mBaseNode's children rather than appended like the other tags.
	/// </summary>
	public void EnableGlow()
	{
		if (mGlow == null)
		{
			mGlow = new FSlicedSprite("Glow", "PortraitGlow.png");
			mGlow.Color = Color.yellow;
		}
		mGlow.AddSimpleConstraintX(DisplaySize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.None);
		mGlow.AddSimpleConstraintY(DisplaySize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.None);
		mBaseNode.AddChildAtIndex(mGlow, 0);

		float tweenTime = 0.5f;
		mGlow.Scale = 1.0f;
		// After the first pass the glow swings between 1.05 and 1.1 and does not return to 1.0.
		FNodeAction throbSequence = new FNodeActionSequence(
			new FNodeActionTweenPropertyToFloat(tweenTime, "Scale", 1.1f, GoEaseType.Linear),
			new FNodeActionTweenPropertyToFloat(tweenTime, "Scale", 1.05f, GoEaseType.Linear)
		);
		FNodeActionRepeat throbAction = new FNodeActionRepeat(-1, throbSequence);
		mGlow.AddAction(throbAction);
		mBaseNode.ResizeChildren();
	}

	public void DisableGlow()
	{
		FNode.Cleanup(mGlow);
		mGlow = null;
	}
	
	protected void EnableAmbassadorLabel()
	{
		if (mAmbassadorLabel == null)
		{
			mAmbassadorLabel = new FLabel(FHUD.DefaultStrokeFontStyle, FLoc.GetString("Card.Ambassador"), 16);
			mAmbassadorLabel.Color = UnityEngine.Color.grey;
		}
		mAmbassadorLabel.AddSimpleConstraintX(DisplaySize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.None);
		mAmbassadorLabel.AddSimpleConstraintY(32.0f, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 0.0f, FNode.ScaleControls.None);
		mBaseNode.AddChild(mAmbassadorLabel);
	}

	protected void DisableAmbassadorLabel()
	{
		if (mAmbassadorLabel != null)
		{
			mAmbassadorLabel.RemoveFromContainer();
			mAmbassadorLabel.Dispose();
			mAmbassadorLabel = null;
		}
	}

	/// <summary>
	/// Returns without changes when Player is null, but the pause or game over pages remove the
	/// timer outright.
	/// </summary>
	protected void EnableEnergyTimer()
	{
		if (FApp.HUD.PagePause.On || FApp.HUD.PageGameOver.On)
		{
			DisableEnergyTimer();
			return;
		}
		if (Player == null)
		{
			return;
		}
		
		bool changed = false;
		if (mEnergyTimerBG == null)
		{
			mEnergyTimerBG = new FSlicedSprite("EnergyTimerBG", "WhiteBlock.png");
			// The extra two hex digits after the black colour supply its alpha.
			mEnergyTimerBG.Color = FUtil.FromHex(Color, "000000" + "99");
			changed = true;
		}
		
		mEnergyTimerBG.AddSimpleConstraintX(90, null, FNode.Sides.Center, FNode.Sides.Center, 5, FNode.ScaleControls.None);
		mEnergyTimerBG.AddSimpleConstraintY(30, null, FNode.Sides.Bottom, FNode.Sides.Bottom, -5, FNode.ScaleControls.None);
		mBaseNode.AddChild(mEnergyTimerBG);

		if (mEnergyTimer == null)
		{
			mEnergyTimer = new FLabel(FHUD.DefaultFontStyle, "00:00", 16);
			mEnergyTimer.JustificationX = FNode.Sides.Right;
		}
		mEnergyTimer.AddSimpleConstraintX(75, mEnergyTimerBG, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.None);
		mEnergyTimer.AddSimpleConstraintY(35, mEnergyTimerBG, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.None);
		mBaseNode.AddChild(mEnergyTimer);

		float hourglassSize = 48;
		if (mHourglass == null)
		{
			mHourglass = new FSprite("Hourglass", "Timer01.png");
		}
		mHourglass.AddSimpleConstraintX(hourglassSize, mEnergyTimerBG, FNode.Sides.Left, FNode.Sides.Center, 5, FNode.ScaleControls.None);
		mHourglass.AddSimpleConstraintY(hourglassSize, mEnergyTimerBG, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.None);
		mBaseNode.AddChild(mHourglass);

		FPlayerCard card = null;
		FApp.PlayerData.CardsUnlocked.TryGetValue(Card.Name, out card);
		// Children are resized only when the background was just created, not when existing nodes
		// are re-added.
		if (changed)
		{
			mBaseNode.ResizeChildren();
		}
	}

	/// <summary>
	/// Removes the hourglass, label and dark background; Refresh runs only when the label existed.
	/// </summary>
	protected void DisableEnergyTimer()
	{
		FNode.Cleanup(mHourglass);
		mHourglass = null;

		if (mEnergyTimer != null) 
		{
			mEnergyTimer.RemoveFromContainer();
			mEnergyTimer.Dispose();
			mEnergyTimer = null;
			// Refresh as defined here never calls the energy timer methods, so this does not
			// recurse.
			Refresh();
		}

		if (mEnergyTimerBG != null)
		{
			mEnergyTimerBG.RemoveFromContainer();
			mEnergyTimerBG.Dispose();
			mEnergyTimerBG = null;
		}
	}

	/// <summary>
	/// With shouldOverride false only the stored flags change; whatever lock is shown stays until
	/// the next Refresh.
	/// </summary>
	public void OverrideLock(bool shouldOverride, bool showLock)
	{
		mOverrideLock = shouldOverride;
		mOverrideState = showLock;
		if (mOverrideLock)
		{
			if (mOverrideState)
			{
				EnableUseLock();
			}
			else
			{
				DisableUseLock();
			}
		}
	}

	/// <summary>
	/// Large centred lock over a slot the player has not yet unlocked.
	/// </summary>
	protected void EnableSlotLock()
	{
		if (mUseLock == null)
		{
			mUseLock = new FSprite("UseLock", "Lock.png");
		}
		mUseLock.AddSimpleConstraintX(cSlotLockIconSize, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.None);
		mUseLock.AddSimpleConstraintY(cSlotLockIconSize, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.None);
		mBaseNode.AddChild(mUseLock);
	}

	protected void DisableSlotLock()
	{
		if (mUseLock == null)
		{
			return;
		}
		mUseLock.RemoveFromContainer();
		mUseLock.Dispose();
		mUseLock = null;
	}

	/// <summary>
	/// Smaller lock at the top-left corner, pushed 10 units outward.
	/// </summary>
	protected void EnableUseLock()
	{
		if (mUseLock == null)
		{
			mUseLock = new FSprite("UseLock", "MetaMapLock.png");
		}
		mUseLock.AddSimpleConstraintX(cUseLockIconSize, null, FNode.Sides.Left, FNode.Sides.Left, -10, FNode.ScaleControls.None);
		mUseLock.AddSimpleConstraintY(cUseLockIconSize, null, FNode.Sides.Top, FNode.Sides.Top, 0, FNode.ScaleControls.None);
		mBaseNode.AddChild(mUseLock);
	}

	protected void DisableUseLock()
	{
		if (mUseLock == null)
		{
			return;
		}
		mUseLock.RemoveFromContainer();
		mUseLock.Dispose();
		mUseLock = null;
	}

	protected void EnableNewLabel()
	{
		if (HideNewLabel)
		{
			DisableNewLabel();
			return;
		}

		if (mNewLabel == null)
		{
			mNewLabel = new FLabel(FHUD.DefaultStrokeTitleFontStyle, FLoc.GetString("RecruitExclamation"), 16);
		}
		// Sized from the static default display width, not the instance DisplaySize.
		mNewLabel.AddSimpleConstraintX(cDisplaySize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.None);
		mNewLabel.AddSimpleConstraintY(34, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 0.0f, FNode.ScaleControls.None);
		mBaseNode.AddChild(mNewLabel);
	}

	protected void DisableNewLabel()
	{
		if (mNewLabel == null)
		{
			return;
		}
		mNewLabel.RemoveFromContainer();
		mNewLabel.Dispose();
		mNewLabel = null;
	}

	protected void EnableUpgradeIcon()
	{
		if (HideUpgradeIcon)
		{
			DisableUpgradeIcon();
			return;
		}

		if (mUpgradeIcon == null)
		{
			mUpgradeIcon = new FSprite("UpgradeIcon", "MetaMapUpgradeHeroesDropShadow.png");
		}
		// Anchored bottom-right with 8-unit offsets; the width of 43.2 against height 48 sets the
		// icon's aspect.
		mUpgradeIcon.AddSimpleConstraintX(43.2f, null, FNode.Sides.Right, FNode.Sides.Right, 8, FNode.ScaleControls.None);
		mUpgradeIcon.AddSimpleConstraintY(48, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 8, FNode.ScaleControls.None);
		mBaseNode.AddChild(mUpgradeIcon);
	}

	protected void DisableUpgradeIcon()
	{
		if (mUpgradeIcon == null)
		{
			return;
		}
		mUpgradeIcon.RemoveFromContainer();
		mUpgradeIcon.Dispose();
		mUpgradeIcon = null;
	}

	/// <summary>
	/// Requires Init on a non-copy display first, since mDragCollider and mBackground are renamed
	/// here. Collider and button names follow the card so they can be told apart by name.
	/// </summary>
	public void SetCard(FCard card, FPlayer player)
	{
		Card = card;
		Player = player;

		if (Card == null)
		{
			mDragCollider.Name = "CardDragCollider";
		}
		else
		{
			mDragCollider.Name = "Collider" + Card.Name;
		}
		
		// An AI player's empty slot is hidden entirely rather than drawn as an empty tile.
		if (Player != null && Player.IsAI && Card == null)
		{
			this.Visible = false;
			mBackground.Name = "ButtonCardBG";
		}
		else
		{
			this.Visible = true;
			mBackground.Name = "Button" + ((Card != null) ? Card.Name : "CardBG");
		}

		Refresh();
	}

	public override void Refresh()
	{
		// Example: with 6 slots and 4 unlocked, a human player's displays at index 4 and 5 get the
		// slot lock; index 6, equal to NumCardSlots, is treated as the special extra slot and
		// never locked.
		int maxSlots = FApp.PlayerData.NumCardSlots;
		if (Player != null && Player.IsHuman && Index >= FApp.PlayerData.NumCardSlotsUnlocked && Index != maxSlots)
		{
			EnableSlotLock();
		}
		else
		{
			DisableSlotLock();
		}

		// If no player, this card display comes from a map reward
		// If no card, this card display belongs to an ai player
		if (Card == null || Player == null)
		{
			if (Index == maxSlots)
			{
				mBackground.RemoveChild(mPortrait);
				mBackground.SetBackground("ChampionButton02.png");
			}
			else
			{
				mBackground.Visible = false;
			}
			return;
		}

		// Turn it back on so we can serve both fog and hero cards
		mBackground.Visible = true;
		// With no item type, the background and portrait keep their previous images.
		if (Card.ItemType != null)
		{
			string backgroundName = Card.ItemType.GetButtonBackgroundPrefix();
			// ShowSelectedBG picks the "Selected" background variant for a card the player has
			// equipped, e.g. prefix plus "Selected.png".
			if (ShowSelectedBG && Player != null && Player.EquippedCards.ContainsValue(Card))
			{
				backgroundName += "Selected";
			}
			backgroundName += ".png";
			mBackground.SetBackground(backgroundName);
			mPortrait.SetSprite(Card.GetPortrait());
		}

		// The ambassador label appears only for human players whose card matches the card
		// currently offered by the server's ambassador data.
		if (Card != null && Player.IsHuman && Card.Name == Valleza.Server.FServer.Ambassador.CurrentOfferedCardName)
		{
			EnableAmbassadorLabel();
		}
		else
		{
			DisableAmbassadorLabel();
		}

		// Locked cards return early here, so the game over label, glow and OverrideLock are not
		// reapplied on this path.
		if (Card.IsLocked(Player))
		{
			DisableNewLabel();
			DisableCount();
			DisableLevel();
			DisableManaCost();
			DisableUpgradeIcon();
			// Only allow the upgrade lock to appear if the card (not this level since the card didn't really appear) would be able to be upgraded.
			bool canAfford = Card.CanUpgrade(Card.GetLevel(Player), Player);
			if (canAfford)
			{
				int curLevel = Card.GetLevel(Player);
				if (curLevel <= 0)
				{
					EnableNewLabel();
				}
				DisableUseLock();
			}
			else
			{
				EnableUseLock();
			}
			ResizeChildren();
			return;
		}

		// From here the card is usable, so any use lock from a previous state is removed before
		// the override is reapplied below.
		DisableUseLock();
		// Change the label to NEW if this is the first time you got the card at post game
		if (FApp.HUD.PageGameOver.On)
		{
			int xp = Player.GetCardXP(Card.Name);
			// A card with XP of 0 or 1 counts as newly won, e.g. XP 1 shows the "new" text and XP
			// 5 shows the gain text.
			bool newCard = xp <= 1;
			EnableGameOverLabel(newCard);
		}
		else
		{
			DisableGameOverLabel();
		}

		if (Card.Consumable)
		{
			DisableUpgradeIcon();
			DisableLevel();
			DisableManaCost();
			EnableCount();
			// EnableCount may have declined to create the tag on the game over page or when
			// hidden, so the count is only written when the tag exists.
			if (mCount != null)
			{
				int count = Card.GetCount(Player);
				// Account for including the card that we've selected to use at the pre-game
				if (FApp.HUD.PagePreGame.On && Player.EquippedCards.ContainsValue(Card))
				{
					count--;
				}
				// Example: owning 3 and equipping one in pregame shows the tag for 2.
				mCount.SetBackground(FApp.HUD.GetConTagIcon(count));
			}
		}
		else
		{
			DisableCount();
			EnableLevel();
			if (FConfig.UseCardManaCost)
			{
				EnableManaCost();
			}
			RefreshLevel();
			RefreshManaCost();

			// The upgrade arrow needs both the recipe items and the coin check; either alone is
			// not enough, and HideUpgradeIcon can still suppress it.
			bool haveRecipes = Card.HaveRecipesToUpgrade(Player, FApp.PlayerData.Inventory);
			bool haveCoin = Card.CanUpgrade(Card.GetLevel(Player), Player);
			if (haveRecipes && haveCoin)
			{
				EnableUpgradeIcon();
			}
			else
			{
				DisableUpgradeIcon();
			}
		}

		OverrideLock(mOverrideLock, mOverrideState);
		// Any running reveal effects are cleared on every full refresh of an unlocked card.
		DisableRevealAnimation();
		ResizeChildren();
	}

	public void EnableRevealAnimation(int count, int precount)
	{
	}

	public void RefreshLevel()
	{
		if (mLevel != null)
		{
			// Card and Player must be non-null here; Refresh only calls this after checking both.
			int level = Card.GetLevel(Player);
			mLevel.SetText(level.ToString());
		}
	}

	public void SetLevelText(int level)
	{
		if (mLevel != null)
		{
			mLevel.SetText(level.ToString());
		}
	}

	public void RefreshManaCost()
	{
		if (mManaCost != null)
		{
			// Reads the cost from the player rather than the card, so it can differ per player for
			// the same card.
			int cost = Player.GetCardCost(Card.Name);
			mManaCost.SetText(cost.ToString());
		}
	}

	/// <summary>
	/// Plays fireworks, then opens an OK dialog titled with the card's name and new level and adds
	/// a details panel to it.
	/// </summary>
	protected void DoCardUpgradeStuff()
	{
		TriggerLevelFireworks();

		int level = Card.GetLevel(Player);
		FPageOkDialog dialog = FApp.HUD.OpenOkDialog
		(
			FLoc.Format("Card.UpgradeDialog.Title", new object[] { Card.VisibleName, level.ToString() }),
			string.Empty,
			null,
			FPageOkDialog.Styles.Normal,
			FUIPage.TransitionStyles.Top,
			FPageOkDialog.AndroidBackButtonType.Button0
		);
		if (dialog != null && dialog.Dialog != null)
		{
			Vector2 cardDetailsSlotSize = new Vector2(440.0f, 100.0f);
			FCardUpgradeDetailsSlot detailSlot = new FCardUpgradeDetailsSlot();
			// The details panel is built for level - 1, one below the level just read.
			detailSlot.Init(Card, level - 1, cardDetailsSlotSize);
			detailSlot.AddSimpleConstraintX(cardDetailsSlotSize.x, null, Sides.Center, Sides.Center, 0.0f, ScaleControls.None);
			detailSlot.AddSimpleConstraintY(cardDetailsSlotSize.y, null, Sides.Middle, Sides.Middle, 0.0f, ScaleControls.None);
			dialog.Dialog.AddChild(detailSlot);
			dialog.Dialog.ResizeChildren();
		}
	}

	protected void TriggerLevelFireworks()
	{
		FNode fx = null;
		// Picks one of two firework prefabs at random for each burst.
		if (FRandom.Generic.RangeInt(0, 1) == 0)
		{
			fx = new FGameObjectNode("Prefabs/FXUI/FXFireworks01");
		}
		else
		{
			fx = new FGameObjectNode("Prefabs/FXUI/FXFireworks02");
		}
		fx.sortZ = 1000.0f;
		// The first burst uses mRevealLevel's screen translation as its position on the UI stage;
		// a second burst follows at the level tag only when that tag is on stage.
		Vector2 fxPos = new Vector2(mRevealLevel.ScreenConcatenatedMatrix.tx, mRevealLevel.ScreenConcatenatedMatrix.ty);
		fx.Position = fxPos;
		// Each effect removes itself after 1.5 s; sortZ 1000 keeps it sorted above normal UI.
		fx.BeginLifespan(1.5f);
		FApp.HUD.UIStage.AddChild(fx);
		FApp.SoundManager.PlaySoundSet("Firework");
		
		if (mLevel.OnStage)
		{
			FNode fx2 = null;
			if (FRandom.Generic.RangeInt(0, 1) == 0)
			{
				fx2 = new FGameObjectNode("Prefabs/FXUI/FXFireworks01");
			}
			else
			{
				fx2 = new FGameObjectNode("Prefabs/FXUI/FXFireworks02");
			}
			fx2.sortZ = 1000.0f;
			Vector2 fxPos2 = new Vector2(mLevel.ScreenConcatenatedMatrix.tx, mLevel.ScreenConcatenatedMatrix.ty);
			fx2.Position = fxPos2;
			fx2.BeginLifespan(1.5f);
			FApp.HUD.UIStage.AddChild(fx2);
		}
	}

	/// <summary>
	/// Stops actions on mBaseNode and removes each reveal node that exists, so it can be called
	/// repeatedly.
	/// </summary>
	public void DisableRevealAnimation()
	{
		mBaseNode.StopAllActions(false);
		if (mRevealNewBG != null)
		{
			mRevealNewBG.RemoveFromContainer();
			mRevealNewBG.Dispose();
			mRevealNewBG = null;
		}
		if (mRevealNewLabel != null)
		{
			mRevealNewLabel.RemoveFromContainer();
			mRevealNewLabel.Dispose();
			mRevealNewLabel = null;
		}
		if (mRevealProgress != null)
		{
			mRevealProgress.RemoveFromContainer();
			mRevealProgress.Dispose();
			mRevealProgress = null;
		}
		if (mRevealLevel != null)
		{
			mRevealLevel.RemoveFromContainer();
			mRevealLevel.Dispose();
			mRevealLevel = null;
		}
	}

	public void EnableProgressBar()
	{
		// Returns with no change when level info is hidden or there is no card or player, but
		// removes the bar for a locked card.
		if (HideLevelInfo || Card == null || Player == null)
		{
			return;
		}
		if (Card.IsLocked(Player))
		{
			DisableProgressBar();
			return;
		}

		// Example: the default 108-unit display gives an 86.4 by 22 bar, with the fill inset to
		// 78.4 by 14.
		Vector2 progressSize = new Vector2(DisplaySize.x * 0.8f, 22.0f);
		if (mRevealProgress == null)
		{
			mRevealProgress = new FUIProgressBar("RevealProgress");
			mRevealProgress.SetData("HitPointBack3.png", progressSize, "HitPointFront.png", new Vector2(progressSize.x - 8.0f, progressSize.y - 8.0f));
			mRevealProgress.AddMidgroundPoint(1.0f, Color.green);
			mRevealProgress.AddForegroundPoint(1.0f, Color.yellow);
		}
		float percentage = Card.GetProgressToNextLevel(null);
		mRevealProgress.SetPercentage(percentage, true, true);
		mRevealProgress.AddSimpleConstraintX(progressSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 5.0f, FNode.ScaleControls.None);
		mRevealProgress.AddSimpleConstraintY(progressSize.y, null, FNode.Sides.Top, FNode.Sides.Top, 8.0f, FNode.ScaleControls.None);
		mBaseNode.AddChild(mRevealProgress);

		// Also shows the level tag and, on the game over page, the same new or gained label
		// Refresh would show.
		EnableLevel();
		if (FApp.HUD.PageGameOver.On)
		{
			int xp = Player.GetCardXP(Card.Name);
			bool newCard = xp <= 1;
			EnableGameOverLabel(newCard);
		}
	}

	public void DisableProgressBar()
	{
		FNode.Cleanup(mRevealProgress);
		mRevealProgress = null;
	}

	/// <summary>
	/// The returned display is marked as a copy, so Init on it creates no drag collider.
	/// </summary>
	public FCardDisplay CopyForDrag()
	{
		FCardDisplay result = new FCardDisplay(Player, true, false);
		return result;
	}

	public FUICollider GetCollider()
	{
		if (mBackground != null)
		{
			// This is the button's own collider, separate from the drag collider returned by
			// GetDragCollider.
			return mBackground.Collider;
		}
		return null;
	}

	public FUICollider GetDragCollider()
	{
		return mDragCollider;
	}

	/// <summary>
	/// Reuses an existing drag image, attaches it to the HUD's UI stage and moves it to this
	/// display's screen position, so it lies over the original.
	/// </summary>
	protected void CreateCardCopy()
	{
		if (mDragImage == null)
		{
			mDragImage = CopyForDrag();
		}
		mDragImage.AddSimpleConstraintX(DisplaySize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.None);
		mDragImage.AddSimpleConstraintY(DisplaySize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.None);
		
		FNode dragLayer = FApp.HUD.UIStage;
		dragLayer.AddChild(mDragImage);
		mDragImage.HandleResize();
		mDragImage.Position = new Vector2(ScreenConcatenatedMatrix.tx, ScreenConcatenatedMatrix.ty);
	}

	protected void HandleTouchBegin(FUICollider collider, FTouch touch)
	{
		
	}

	protected void HandleTouchMove(FUICollider collider, FTouch touch)
	{

	}

	protected void HandleTouchRelease(FUICollider collider, FTouch touch)
	{
		// Releases while shift is held are ignored and no click is reported.
		if (FApp.HUD.IsShiftDown)
		{
			return;
		}
		if (mCardClickedFunc != null)
		{
			Vector2 localPos;
			mCardClickedFunc(this, out localPos);
		}
	}

	/// <summary>
	/// A cancelled touch only removes any drag image; no click is reported.
	/// </summary>
	protected void HandleTouchCancel(FUICollider collider, FTouch touch)
	{
		CleanupDragImage();
	}

	protected void CleanupDragImage()
	{
		if (mDragImage != null)
		{
			mDragImage.RemoveFromContainer();
			mDragImage.Dispose();
			mDragImage = null;
		}
	}

	public void Flash()
	{
		if (mBackground != null && mBackground.OnStage)
		{
			// Existing tweens on the button are killed first so repeated flashes do not stack.
			Go.killAllTweensWithTarget(mBackground);
			AdditiveTintColor = new Color(0, 0, 0, 0);
			// Four ping-pong iterations of 0.15 s run toward the selection tint and back twice,
			// 0.6 s in total, ending at the starting tint.
			GoTween tween = new GoTween(mBackground, 0.15f, new GoTweenConfig().colorProp("AdditiveTintColor", FWorld.SelectionTint).setIterations(4, GoLoopType.PingPong));
			Go.addTween(tween);
		}
	}

	public void ClearFlash()
	{
		if (mBackground != null)
		{
			// Resets the tint directly; any tween still running on the button is left alone.
			mBackground.AdditiveTintColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
		}
	}

	public void EnableBackground()
	{
		// Only toggles the dark frame's visibility; the node stays attached so Init does not need
		// to run again.
		if (mNodeBG != null)
		{
			mNodeBG.Visible = true;
		}
	}

	public void DisableBackground()
	{
		if (mNodeBG != null)
		{
			mNodeBG.Visible = false;
		}
	}

	public delegate bool CardClickedFunc(FCardDisplay card, out Vector2 outPos);
}
