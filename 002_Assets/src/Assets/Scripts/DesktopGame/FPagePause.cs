/*
 * Builds and runs the in-game pause dialog. Layout creates its widgets once and re-applies their
 * constraints on every call, and it picks a compact layout without card panels when the player has
 * fewer than two total wins. Each time the page is added to the stage, Refresh fills in the level
 * title and description, both players' equipped cards and their name plates, then plays the pause
 * music and animates the dialog in. The resume and Android back handlers animate the dialog out
 * and resume the world unless a story panel is showing. Quitting goes through a yes/no dialog and
 * then the loading page, whose completion event pushes the meta map and registers the game as
 * quit.
 */
using System;
using Valleza.Server;
using UnityEngine;

public class FPagePause : FUIPage
{
	/// <summary>
	/// Scaled card size shared by both card lists. Layout recomputes it at the start of every call
	/// from FCardDisplay.cDisplaySize and cItemScale, so it only holds a valid value after Layout
	/// has run.
	/// </summary>
	protected static Vector2 cItemSize;

	protected FUICollider mPauseCollider;
	protected FNode mDialog;
	protected FSlicedSprite mPauseBackground;
	protected FSprite mDragon;
	protected FLabel mPauseText;
	protected FLabel mObjective;
	protected FLabel mLevelName;
	protected FLabel mLevelDescription;
	protected FUIButton mResumeButton;
	protected FUIButton mMainMenuButton;
	protected FUIButton mOptionsButton;
	
	// Cards list
	protected FNode mTitleNode;
	protected FSlicedSprite mTitleBG;
	protected FSprite mTitleItemLeft;
	protected FSprite mTitleItemRight;
	
	// Player cards
	protected FNode mPlayerCardNode;
	protected FNode mAICardNode;
	protected FSlicedSprite mPlayerCardBG;
	protected FSlicedSprite mAICardBG;
	protected FSlicedSprite mPlayerCardTitleBG;
	protected FSlicedSprite mAICardTitleBG;
	protected FLabel mPlayerCardTitle;
	protected FLabel mAICardTitle;
	protected FUIScrollList mPlayerCards;
	protected FUIScrollList mAICards;

	public FPagePause(string name) : base(name)
	{
		DarkenLowerPages = true;

		TransitionStyle = TransitionStyles.Top;
	}
	
	/// <summary>
	/// Background extents: the full size holds both card panels, while the mini size holds only the
	/// title, description and buttons.
	/// </summary>
	protected static Vector2 cBGSize = new Vector2(780, 550);
	protected static Vector2 cBGSizeMini = new Vector2(780, 250);

	protected static Vector2 cTitleItemSize = new Vector2(198, 128);

	/// <summary>
	/// cHeroPanelSize.x is used only to size the name plates. cHeroPanelScrollSize is overwritten
	/// in Layout whenever the full layout is built, so its initial value only applies until then.
	/// </summary>
	protected static Vector2 cHeroPanelSize = new Vector2(300, 220);
	protected static Vector2 cHeroPanelScrollSize = new Vector2(280, 190);
	protected static float cItemScale = 0.75f;

	/// <summary>
	/// Set by every Layout call. Refresh and FillOutCardList check it to skip the card panels,
	/// which Layout does not build in this mode.
	/// </summary>
	protected bool MiniPause
	{
		get;
		set;
	}

	public void SetupPauseDebug()
	{
	}

	public override void Initialize()
	{
		// Base Init
		base.Initialize();
	}

	/// <summary>
	/// Each widget is created only while its field is still null, so repeated Layout calls reuse
	/// the same nodes and just re-apply their constraints and parents.
	/// </summary>
	public override void Layout(LayoutStyles style)
	{
		// base layout
		base.Layout(style);
		
		// debug only
		SetupPauseDebug();

		// Example: a display size of 200x280 would give 150x210 items at the 0.75 scale.
		cItemSize = new Vector2(FCardDisplay.cDisplaySize.x * cItemScale, FCardDisplay.cDisplaySize.y * cItemScale);

		if (mPauseCollider == null)
		{
			mPauseCollider = new FUICollider("Pause");
		}

		// The collider spans the whole screen, rounded down to whole pixels. It is moved to the
		// bottom so the dialog, added after it, stays above it.
		mPauseCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
		mPauseCollider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.WidthAndHeight);
		mPauseCollider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.WidthAndHeight);
		AddChild (mPauseCollider);
		mPauseCollider.MoveToBottom();
		
		if (mDialog == null)
		{
			mDialog = new FNode("DialogPause");
		}
		mDialog.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.WidthAndHeight);
		mDialog.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.WidthAndHeight);
		AddChild(mDialog);
		
		// Players with fewer than two total wins get the mini pause. For example, TotalWins 1
		// gives a 780x250 background with no card panels, while 2 or more gives 780x550 with both
		// panels.
		MiniPause = false;
		Vector2 extents = cBGSize;
		if (FApp.PlayerData.TotalWins < 2)
		{
			MiniPause = true;
			extents = cBGSizeMini;
		}

		// BG
		if (mPauseBackground == null)
		{
			mPauseBackground = new FSlicedSprite("VectorBox06.png");
		}
		mPauseBackground.AddSimpleConstraintX(extents.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.WidthAndHeight);
		mPauseBackground.AddSimpleConstraintY(extents.y, null,FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.WidthAndHeight);
		mDialog.AddChild(mPauseBackground);

		// Dragon
		if (mDragon == null)
		{
			mDragon = new FSprite("Dragon", FHUD.DragonSpriteName);
		}
		// Anchored to the background's bottom-right corner and inset by the HUD's dragon offset.
		mDragon.AddSimpleConstraintX(FHUD.DragonSpriteSize.x, mPauseBackground, FNode.Sides.Right, FNode.Sides.Right, -FHUD.DragonSpriteOffset.x, FNode.ScaleControls.WidthAndHeight);
		mDragon.AddSimpleConstraintY(FHUD.DragonSpriteSize.y, mPauseBackground, FNode.Sides.Bottom, FNode.Sides.Bottom, FHUD.DragonSpriteOffset.y, FNode.ScaleControls.WidthAndHeight);
		mDialog.AddChild(mDragon);

		// Level Name
		if (mLevelName == null)
		{
			mLevelName = new FLabel(FHUD.DefaultTitleFontStyle, "", 48);
		}
		mLevelName.AddSimpleConstraintX(620, mPauseBackground, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.WidthAndHeight);
		mLevelName.AddSimpleConstraintY(54, mPauseBackground, FNode.Sides.Top, FNode.Sides.Top, -10, FNode.ScaleControls.WidthAndHeight);
		mDialog.AddChild(mLevelName);

		// Level Description
		if (mLevelDescription == null)
		{
			mLevelDescription = new FLabel(FHUD.DefaultFontStyle, "", 24);
			// Enabled once at creation, so the description is clipped and wrapped to its 620-wide
			// box.
			mLevelDescription.ClipAndWrap(true);
		}
		mLevelDescription.AddSimpleConstraintX(620, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.WidthAndHeight);
		// Placed directly below the level name: the name's bottom edge is tied to this label's
		// top, offset by -5.
		mLevelDescription.AddSimpleConstraintY(64, mLevelName, FNode.Sides.Bottom, FNode.Sides.Top, -5, FNode.ScaleControls.WidthAndHeight);
		mDialog.AddChild(mLevelDescription);

		if (!MiniPause)
		{
			// Example: each card panel is 780 - 100 = 680 wide and one card display height plus 10
			// tall. cHeroPanelScrollSize takes this size before either scroll list is initialized.
			float scrollWidth = cBGSize.x - 100;
			float scrollHeight = FCardDisplay.cDisplaySize.y + 10;

			cHeroPanelScrollSize = new Vector2(scrollWidth, scrollHeight);
			
			// AI Cards
			if (mAICardNode == null)
			{
				mAICardNode = new FNode("AICards");
			}
			mAICardNode.AddSimpleConstraintX(cBGSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.WidthAndHeight);
			mAICardNode.AddSimpleConstraintY(scrollHeight, null, FNode.Sides.Middle, FNode.Sides.Middle, 10, FNode.ScaleControls.WidthAndHeight);
			mDialog.AddChild(mAICardNode);

			if (mAICardBG == null)
			{
				mAICardBG = new FSlicedSprite("AICardBG", "VectorBox04.png");
			}
			mAICardBG.AddSimpleConstraintX(scrollWidth, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.WidthAndHeight);
			mAICardBG.AddSimpleConstraintY(scrollHeight, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.WidthAndHeight);
			mAICardNode.AddChild(mAICardBG);

			// The AI title plate uses the Corrupted art only when the AI civ is named Corrupted.
			// In every other case, including when there is no world or AI player, it uses the
			// Realm art.
			string sprite = "VSRealm.png";
			if (FApp.World != null && FApp.World.AIPlayer != null && FApp.World.AIPlayer.Civ.Name == "Corrupted")
			{
				sprite = "VSCorrupted.png";
			}
			
			if (mAICardTitleBG == null)
			{
				mAICardTitleBG = new FSlicedSprite("AICardTitleBG", sprite);
			}
			mAICardTitleBG.AddSimpleConstraintX(300, mAICardBG, FNode.Sides.Right, FNode.Sides.Right, -10, FNode.ScaleControls.WidthAndHeight);
			// The plate straddles the panel's top edge: its middle sits 10 units above the panel
			// top, and it hugs the right side, while the player's plate hugs the left.
			mAICardTitleBG.AddSimpleConstraintY(52, mAICardBG, FNode.Sides.Top, FNode.Sides.Middle, 10, FNode.ScaleControls.WidthAndHeight);
			mAICardNode.AddChild(mAICardTitleBG);

			if (mAICardTitle == null)
			{
				mAICardTitle = new FLabel(FHUD.DefaultFontStyle, "", 24);
			}
			mAICardTitle.AddSimpleConstraintX(cHeroPanelSize.x * 0.7f, mAICardTitleBG, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.WidthAndHeight);
			mAICardTitle.AddSimpleConstraintY(42, mAICardTitleBG, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.WidthAndHeight);
			mAICardNode.AddChild(mAICardTitle);

			if (mAICards == null)
			{
				mAICards = new FUIScrollList("CardList");
				// Initialize runs only when the list is first created, using whatever
				// cHeroPanelScrollSize and cItemSize hold at that moment.
				mAICards.Initialize(cHeroPanelScrollSize, cItemSize);
			}
			mAICards.AddSimpleConstraintX(cHeroPanelScrollSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.WidthAndHeight);
			mAICards.AddSimpleConstraintY(cHeroPanelScrollSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, -5, FNode.ScaleControls.WidthAndHeight);
			mAICardBG.AddChild(mAICards);
			mAICards.ClipToExtents = true;
			mAICards.CanScrollX = false;
			mAICards.CanScrollY = true;
			mAICards.LayoutVertical(cHeroPanelScrollSize, cItemSize);

			// Player Cards
			if (mPlayerCardNode == null)
			{
				mPlayerCardNode = new FNode("PlayerCards");
			}
			mPlayerCardNode.AddSimpleConstraintX(scrollWidth, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.WidthAndHeight);
			// The player panel is positioned relative to the AI panel: the AI panel's bottom is
			// tied to this panel's top, offset by -40.
			mPlayerCardNode.AddSimpleConstraintY(scrollHeight, mAICardNode, FNode.Sides.Bottom, FNode.Sides.Top, -40, FNode.ScaleControls.WidthAndHeight);
			mDialog.AddChild(mPlayerCardNode);

			if (mPlayerCardBG == null)
			{
				mPlayerCardBG = new FSlicedSprite("PlayerCardBG", "VectorBox04.png");
			}
			mPlayerCardBG.AddSimpleConstraintX(scrollWidth, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.WidthAndHeight);
			mPlayerCardBG.AddSimpleConstraintY(scrollHeight, null, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.WidthAndHeight);
			mPlayerCardNode.AddChild(mPlayerCardBG);

			sprite = "VSRealm.png";
			if (FApp.World != null && FApp.World.HumanPlayer != null && FApp.World.HumanPlayer.Civ.Name == "Corrupted")
			{
				sprite = "VSCorrupted.png";
			}
			if (mPlayerCardTitleBG == null)
			{
				mPlayerCardTitleBG = new FSlicedSprite("PlayerCardTitleBG", sprite);
			}
			mPlayerCardTitleBG.AddSimpleConstraintX(300, mPlayerCardBG, FNode.Sides.Left, FNode.Sides.Left, 10, FNode.ScaleControls.WidthAndHeight);
			mPlayerCardTitleBG.AddSimpleConstraintY(52, mPlayerCardBG, FNode.Sides.Top, FNode.Sides.Middle, 10, FNode.ScaleControls.WidthAndHeight);
			mPlayerCardNode.AddChild(mPlayerCardTitleBG);

			if (mPlayerCardTitle == null)
			{
				mPlayerCardTitle = new FLabel(FHUD.DefaultFontStyle, "", 24);
			}
			mPlayerCardTitle.AddSimpleConstraintX(cHeroPanelSize.x * 0.7f, mPlayerCardTitleBG, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.WidthAndHeight);
			mPlayerCardTitle.AddSimpleConstraintY(42, mPlayerCardTitleBG, FNode.Sides.Middle, FNode.Sides.Middle, 0, FNode.ScaleControls.WidthAndHeight);
			mPlayerCardNode.AddChild(mPlayerCardTitle);

			if (mPlayerCards == null)
			{
				mPlayerCards = new FUIScrollList("CardList");
				mPlayerCards.Initialize(cHeroPanelScrollSize, cItemSize);
			}
			mPlayerCards.AddSimpleConstraintX(cHeroPanelScrollSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0, FNode.ScaleControls.WidthAndHeight);
			mPlayerCards.AddSimpleConstraintY(cHeroPanelScrollSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, -5, FNode.ScaleControls.WidthAndHeight);
			mPlayerCardBG.AddChild(mPlayerCards);
			mPlayerCards.ClipToExtents = true;
			mPlayerCards.CanScrollX = false;
			mPlayerCards.CanScrollY = true;
			mPlayerCards.LayoutHorizontal(cHeroPanelScrollSize, cItemSize);
		}

		// All three buttons are centered vertically on the background's bottom edge and raised by
		// this offset.
		float buttonOffset = 7;

		// Resume
		if (mResumeButton == null)
		{
			mResumeButton = new FUIButton("Resume");
			mResumeButton.SetBackground(FHUD.DefaultButton1BGImage, true);
			mResumeButton.SetText(FLoc.GetString("Misc.Resume"), FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, 14);
			// Removing the handler before adding it keeps it subscribed only once.
			mResumeButton.HandleRelease -= HandleResumeButton;
			mResumeButton.HandleRelease += HandleResumeButton;
		}
		mResumeButton.AddSimpleConstraintX(250, mPauseBackground, FNode.Sides.Right, FNode.Sides.Right, -60, FNode.ScaleControls.WidthAndHeight);
		mResumeButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, mPauseBackground, FNode.Sides.Bottom, FNode.Sides.Middle, buttonOffset, FNode.ScaleControls.WidthAndHeight);
		mDialog.AddChild(mResumeButton);

		// Main Menu
		float mainMenuSidePos = -125 + (FHUD.DefaultButtonHeight * 0.5f);
		// mainMenuSidePos shifts the quit button left of center. For example, a 60-high button
		// gives -125 + 30 = -95.
		if (mMainMenuButton == null)
		{
			mMainMenuButton = new FUIButton("MainMenu");
			mMainMenuButton.SetBackground(FHUD.DefaultButton2BGImage, true);
			mMainMenuButton.SetText(FLoc.GetString("Misc.Quit"), FHUD.DefaultButtonFontStyle, FHUD.DefaultButtonPtSize, 14);
			mMainMenuButton.HandleRelease -= HandleMainMenuButton;
			mMainMenuButton.HandleRelease += HandleMainMenuButton;
		}
		mMainMenuButton.AddSimpleConstraintX(250, mPauseBackground, FNode.Sides.Center, FNode.Sides.Center, mainMenuSidePos, FNode.ScaleControls.WidthAndHeight);
		mMainMenuButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, mPauseBackground, FNode.Sides.Bottom, FNode.Sides.Middle, buttonOffset, FNode.ScaleControls.WidthAndHeight);
		mDialog.AddChild(mMainMenuButton);

		// Options
		if (mOptionsButton == null)
		{
			mOptionsButton = new FUIButton("Options");
			mOptionsButton.SetBackground(FHUD.DefaultButtonBGImage, true);
			mOptionsButton.SetForeground("UIGear.png", 0.6f);
			mOptionsButton.HandleRelease -= HandleOptionsButton;
			mOptionsButton.HandleRelease += HandleOptionsButton;
		}
		mOptionsButton.AddSimpleConstraintX(FHUD.DefaultButtonHeight, mPauseBackground, FNode.Sides.Left, FNode.Sides.Left, 60, FNode.ScaleControls.WidthAndHeight);
		mOptionsButton.AddSimpleConstraintY(FHUD.DefaultButtonHeight, mPauseBackground, FNode.Sides.Bottom, FNode.Sides.Middle, buttonOffset, FNode.ScaleControls.WidthAndHeight);
		mDialog.AddChild(mOptionsButton);

		ResizeChildren();
	}
	
	/// <summary>
	/// Rebuilds one player's card list. It clears the old items, adds one scaled FCardSlotPanel per
	/// equipped card, and then always appends one more panel for the ambassador. It does nothing in
	/// mini mode, because Layout never builds the lists there.
	/// </summary>
	protected void FillOutCardList(FUIScrollList list, FPlayer player)
	{
		if (MiniPause)
		{
			return;
		}

		if (list != null)
		{
			list.RemoveItems();
		}
		
		//Create a new list.
		foreach (var pair in player.EquippedCards)
		{
			FCardSlotPanel cardD = new FCardSlotPanel();
			cardD.Init(player, CardSelected, null, list);
			if (cardD.Collider != null)
			{
				// Links each panel's collider to the list's collider as its parent container.
				cardD.Collider.SetParentContainerCollider(list.GetCollider());
			}
			cardD.SetCardData(pair.Value, true);
			list.AddItem(cardD);
			cardD.Scale = cItemScale;
		}
		
		// Add an ambassador
		FCardSlotPanel ambassCardD = new FCardSlotPanel();
		ambassCardD.Init(player, CardSelected, null, list);
		if (ambassCardD.Collider != null)
		{
			ambassCardD.Collider.SetParentContainerCollider(list.GetCollider());
		}
		ambassCardD.Scale = cItemScale;
		// The ambassador card comes from the game params for this player's type. It stays null, so
		// the panel gets null card data, when there is no world, no params or no valid ambassador
		// name.
		FCard card = null;
		if (FApp.World != null && FApp.World.GameParams != null)
		{
			FPlayerParams pp = FApp.World.GameParams.GetPlayerParams(player.Type);
			if (pp != null && FUtil.Valid(pp.EquippedAmbassador))
			{
				card = FApp.CardManager.GetCard(pp.EquippedAmbassador);
			}
		}
		ambassCardD.SetCardData(card, true);
		list.AddItem(ambassCardD);

		// Each layout cell adds an 18-unit gap to the scaled card size in both directions; for
		// example, 150x210 cards get 168x228 cells. After the layout, the scroll resets to its
		// minimum X and Y.
		float gapWidth = 18;
		Vector2 itemSize = new Vector2(cItemSize.x + gapWidth, cItemSize.y + gapWidth);
		list.LayoutRows(cHeroPanelScrollSize, itemSize, 1, true);
		list.SetScrollPosition(new Vector2(list.MinScrollX, list.MinScrollY));
	}
	
	/// <summary>
	/// Selection callback passed to every card panel. It accepts every selection and reports a zero
	/// position.
	/// </summary>
	protected bool CardSelected(FCardDisplay card, out Vector2 outPos)
	{
		outPos = Vector2.zero;
		return true;
	}
	
	/// <summary>
	/// Refresh runs every time the page is added, so the names, cards and music match the world at
	/// that moment.
	/// </summary>
	public override void HandleAddedToStage()
	{
		// Base
		base.HandleAddedToStage();

		Refresh();
	}

	/// <summary>
	/// The level comes from the world's CampaignLevel, or else from a campaign lookup by world
	/// name. Without a level, the title shows the world name with a "Not in Campaign.xml" note (or
	/// empty text when there is no world), and the description is cleared.
	/// </summary>
	public override void Refresh()
	{
		FCampaignLevel level = null;
		FWorld.MapSubtype mapSubType = FWorld.MapSubtype.None;
		if (FApp.World != null)
		{
			mapSubType = FApp.World.MapType;
			level = FApp.World.CampaignLevel;
			if (level == null)
			{
				level = FApp.CampaignManager.GetLevel(FApp.World.Name);
			}
		}
		if (level != null)
		{
			string name = "";
			
			mLevelName.Text = name + level.VisibleName(mapSubType);
			mLevelDescription.Text = level.IntroText(mapSubType);
		}
		else
		{
			if (FApp.World != null)
			{
				mLevelName.Text = FLoc.Format("Misc.LevelName", FApp.World.Name + " Not in Campaign.xml");
			}
			else
			{
				mLevelName.Text = "";
			}
			mLevelDescription.Text = "";
		}

		// Card panels are filled only when a world exists and the full layout was built.
		if (FApp.World != null && !MiniPause)
		{
			if (FApp.World.HumanPlayer != null)
			{
				FillOutCardList(mPlayerCards, FApp.World.HumanPlayer);
				
				// Setup card title
				if (FUtil.Valid(FServer.Auth.DisplayName))
				{
					mPlayerCardTitle.Text = FServer.Auth.DisplayName;
				}
				else
				{
					mPlayerCardTitle.Text = FLoc.GetString("Name.NotSet");
				}

				string bgSprite = "VSRealm.png";
				if (FApp.World.HumanPlayer.Civ.Name == "Corrupted")
				{
					bgSprite = "VSCorrupted.png";
				}
				mPlayerCardTitleBG.SetSprite(bgSprite);
			}
			if (FApp.World.AIPlayer != null)
			{
				FillOutCardList(mAICards, FApp.World.AIPlayer);
				
				// Setup card title
				string aiPlayerName = "";
				// first look in the server for game related data
				if (FServer.Game != null && FServer.Game.SelectedOpponent != null && FServer.Game.SelectedOpponent.Player != null && FUtil.Valid(FServer.Game.SelectedOpponent.Player.UserName))
				{
					aiPlayerName = FServer.Game.SelectedOpponent.Player.UserName;
				}
				else if (FApp.World.CampaignLevel != null)
				{
					aiPlayerName = FApp.World.CampaignLevel.GetOpponentName();
				}
				
				if (FUtil.Valid(aiPlayerName))
				{
					mAICardTitle.Text = aiPlayerName;
				}
				else if (FApp.World.AIPlayer.Civ != null)
				{
					mAICardTitle.Text = FLoc.GetString("Unknown"); // last case - no name
				}

				// Re-picked here because Layout only chooses the plate art when it first creates
				// the sprite.
				string bgSprite = "VSRealm.png";
				if (FApp.World.AIPlayer.Civ.Name == "Corrupted")
				{
					bgSprite = "VSCorrupted.png";
				}
				mAICardTitleBG.SetSprite(bgSprite);
			}
		}

		// Play Music
		FApp.SoundManager.PlayMusic("PauseTheme", 1, 0.25f);

		// The dialog animates in only after all of its content has been set.
		TransitionIn(mDialog);
	}

	/// <summary>
	/// Closes the dialog and resumes play, but the world stays paused while the game page's story
	/// panel is visible. Music returns to the game page's background track, or to the world's own
	/// music when there is no game page.
	/// </summary>
	protected void HandleResumeButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		TransitionOut(mDialog);

		if (FApp.HUD.PageGame == null || !FApp.HUD.PageGame.IsStoryPanelVisible())
		{
			FApp.World.ResumeGame();
		}

		//if currently in a game, resume music
		if(FApp.HUD.PageGame != null)
		{
			FApp.HUD.PageGame.ResumeBackgroundMusic();
		}
		else if (FApp.World != null && FUtil.Valid(FApp.World.Music))
		{
			FApp.SoundManager.PlayMusic(FApp.World.Music, 1, 0.25f);
		}
	}
	
	/// <summary>
	/// Follows the same steps as the resume button without the click sound. It adds a menu-theme
	/// fallback for when there is neither a game page nor valid world music.
	/// </summary>
	public override bool HandleAndroidBackButton()
	{
		TransitionOut(mDialog);

		if (FApp.HUD.PageGame == null || !FApp.HUD.PageGame.IsStoryPanelVisible())
		{
			FApp.World.ResumeGame();
		}
		
		//if currently in a game, resume music
		if(FApp.HUD.PageGame != null)
		{
			FApp.HUD.PageGame.ResumeBackgroundMusic();
		}
		else if (FApp.World != null && FUtil.Valid(FApp.World.Music))
		{
			FApp.SoundManager.PlayMusic(FApp.World.Music, 1, 0.25f);
		}
		else
		{
			FApp.SoundManager.PlayMusic("MenuTheme", 1, 0.25f);
		}
		
		return true;
	}

	/// <summary>
	/// The quit prompt warns about losing a life only when a level is found and it RequiresLife;
	/// otherwise it uses the plain quit description. Choosing No does nothing.
	/// </summary>
	protected void HandleMainMenuButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		
		string description = FLoc.GetString("QuitGameDescriptionLifeLoss");
		FCampaignLevel level = null;
		if (FApp.World != null)
		{
			level = FApp.World.CampaignLevel;
			if (level == null)
			{
				level = FApp.CampaignManager.GetLevel(FApp.World.Name);
			}
		}

		if (level == null || !level.RequiresLife)
		{
			description = FLoc.GetString("QuitGameDescription");
		}
		
		FApp.HUD.OpenYesNoDialog(FLoc.GetString("QuitGameTitle"),
						description,
						FLoc.GetString("YesButton"),
						()=>ConfirmMainMenu(-1),
						FLoc.GetString("NoButton"),
						null); // no op
	}

	protected void HandleOptionsButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		FApp.HUD.PushPage(FApp.HUD.PageOptions);
	}

	protected void ConfirmMainMenu(int foo)
	{
		// Unsubscribing before subscribing keeps OnLoadPageFinished registered only once if quit
		// is confirmed repeatedly. The quit continues when the loading page's transition
		// completes.
		FApp.HUD.PageLoading.HandleLoadTransitionComplete -= OnLoadPageFinished;
		FApp.HUD.PageLoading.HandleLoadTransitionComplete += OnLoadPageFinished;

		FApp.HUD.PushPage(FApp.HUD.PageLoading);

	}
	
	/// <summary>
	/// Runs once per confirmed quit. It unsubscribes itself first, waits one frame, pushes the meta
	/// map beneath the loading page and then calls StartQuit.
	/// </summary>
	protected void OnLoadPageFinished()
	{
		FApp.HUD.PageLoading.HandleLoadTransitionComplete -= OnLoadPageFinished;

		// Push the metamap after some delay
		FNodeActionSequence seq = new FNodeActionSequence (
			new FNodeActionDelayFrame(1),
			new FNodeActionCallMethod(()=>{
				FApp.HUD.PushPageUnder(FApp.HUD.PageMetaMap, FApp.HUD.PageLoading);
			}, true),
			new FNodeActionCallMethod (()=>{
				StartQuit();
			}, true)
		);
		this.AddAction(seq);
	}
	
	/// <summary>
	/// Records the game as quit with the world and focuses the meta map on the current level when
	/// one is found. It then closes the dialog and switches to the menu theme.
	/// </summary>
	protected void StartQuit()
	{
		if (FApp.World != null)
		{
			FApp.World.RegisterGame(FWorld.OverStates.Quit);
		}
		
		FCampaignLevel level = null;
		if (FApp.World != null)
		{
			level = FApp.World.CampaignLevel;
			if (level == null)
			{
				level = FApp.CampaignManager.GetLevel(FApp.World.Name);
			}
		}

		if (level != null)
		{
			FApp.HUD.PageMetaMap.FocusOnLevel(level, false, false, 0.45f);
		}

		TransitionOut(mDialog);
		FApp.SoundManager.PlayMusic("MenuTheme", 1, 0.25f);

	}
}
