/*
 * Drives the in-battle HUD for whatever world FApp.World holds. HandleUpdate notices a new
 * initialized world and calls StartGame, which tears down the previous battle's flyoffs, arrows,
 * taps and objective entries and rebuilds the minimap, resource entries and hero badges. Layout
 * places the fixed controls and can run again at any time over the same nodes. Each frame
 * HandleUpdate ticks flyoffs and teach taps and syncs the hero panel and badges. Resources, score
 * and objectives are redrawn only when their Update flags are set. Amounts still flying to the
 * resource panel are held back from its labels through mBlockedResources until they land.
 */
using System.Collections.Generic;
using UnityEngine;

// The battle page: resources, pause button, minimap, hero badges and the selected squad's hero panel,
// objectives and tips, flyoffs, off-screen arrows and tutorial teach taps over the running FWorld.
public class FPageGame : FUIPage
{
	/// <summary>
	/// A resource amount flying towards the panel. TimeLeft counts down to when it lands and stops
	/// being held back.
	/// </summary>
	protected class ResourceFlyoff
	{
		public int ResourceID;
		public float Amount;
		public float TimeLeft;
	}

	protected static Vector2 cResourceEntrySize = new Vector2(120.0f, 48.0f);
	protected static Vector2 cResourceIconSize = new Vector2(40.0f, 40.0f);
	protected static Vector2 cPauseButtonSize = new Vector2(72.0f, 72.0f);
	protected static Vector2 cMinimapSize = new Vector2(200.0f, 200.0f);
	protected static Vector2 cObjectiveEntrySize = new Vector2(484.0f, 42.0f);
	protected static Vector2 cOffScreenArrowSize = new Vector2(64.0f, 64.0f);
	protected static Vector2 cTeachTapSize = new Vector2(96.0f, 96.0f);
	protected static float cEdgeMargin = 10.0f;
	/// <summary>
	/// Inset from the screen edge: inside it a position counts as on screen, and off-screen arrows
	/// are pinned onto it.
	/// </summary>
	protected static float cOffScreenMargin = 48.0f;
	/// <summary>
	/// Teach taps replay every 1.5 seconds. A resource flyoff lasts 1.4 seconds plus 0.15 for each
	/// earlier flyoff queued in the same frame.
	/// </summary>
	protected static float cTeachTapInterval = 1.5f;
	protected static float cFlyoffTime = 1.4f;
	protected static float cFlyoffStagger = 0.15f;

	protected FNode mResourcePanel;
	protected List<FResourceType> mResourceTypes = new List<FResourceType>();
	protected List<FLabel> mResourceLabels = new List<FLabel>();
	protected FLabel mPopLabel;
	protected FLabel mScoreLabel;
	protected FUIButton mPauseButton;
	protected FUIHeroSelectionPanel mHeroSelectionPanel;
	protected FMinimap mMinimap;
	protected FNode mObjectivesHUD;
	protected FObjectiveHUDTipPanel mTipPanel;
	protected List<FObjectiveHUDEntry> mObjectiveEntries = new List<FObjectiveHUDEntry>();
	protected List<FUIHeroBadge> mHeroBadges = new List<FUIHeroBadge>();
	protected List<FWorldFlyoffString> mWorldFlyoffs = new List<FWorldFlyoffString>();
	protected Dictionary<string, FOffScreenArrowData> mOffScreenArrows = new Dictionary<string, FOffScreenArrowData>();
	protected Dictionary<string, FNode> mTeachTaps = new Dictionary<string, FNode>();
	protected Dictionary<string, FSprite> mTeachTapHands = new Dictionary<string, FSprite>();
	protected List<ResourceFlyoff> mResourceFlyoffsInFlight = new List<ResourceFlyoff>();
	/// <summary>
	/// Resource ID to the amount currently in flight. SyncResources subtracts it from the player's
	/// amount, and AdjustBlocked drops entries at or below epsilon.
	/// </summary>
	protected Dictionary<int, float> mBlockedResources = new Dictionary<int, float>();
	protected FWorld mWorld;
	/// <summary>
	/// Only ever incremented, so arrow names stay unique for the page's lifetime.
	/// </summary>
	protected int mNextArrowID;
	protected float mTeachTapTimer;
	/// <summary>
	/// Stagger for the next queued flyoff. It is reset to zero at the start of each HandleUpdate.
	/// </summary>
	protected float mQueuedFlyoffDelay;
	/// <summary>
	/// False until the first update with the current world has dismissed loading and resumed play.
	/// </summary>
	protected bool mLoadingDismissed;
	/// <summary>
	/// Set while a letterboxed camera move plays. It hides the controls, the hero panel, the badges
	/// and the arrows.
	/// </summary>
	protected bool mCinematic;

	public FPageGame(string name) : base(name)
	{
		TransitionStyle = TransitionStyles.Fade;
		DarkenLowerPages = false;
	}

	public bool UpdateResources { get; set; }
	public bool UpdateScore { get; set; }
	public bool UpdateObjectives { get; set; }
	public FUIHeroSelectionPanel HeroSelectionPanel { get { return mHeroSelectionPanel; } }
	public FMinimap Minimap { get { return mMinimap; } }
	public FNode ObjectivesHUD { get { return mObjectivesHUD; } }
	public FNode ResourcePanel { get { return mResourcePanel; } }

	/// <summary>
	/// Just left of the pause button. With a 72-wide button and a margin of 10, x is HalfWidth -
	/// 128 and y is HalfHeight - 46.
	/// </summary>
	public Vector2 DebugButtonPosition
	{
		get { return new Vector2(Futile.Screen.HalfWidth - cPauseButtonSize.x * 1.5f - cEdgeMargin * 2.0f, Futile.Screen.HalfHeight - cPauseButtonSize.y * 0.5f - cEdgeMargin); }
	}

	public override void Initialize()
	{
		base.Initialize();
		// The minimap exists before any Layout call so that call can constrain it. StartGame
		// replaces it when a world has terrain.
		mMinimap = new FMinimap(cMinimapSize);
	}

	/// <summary>
	/// Each control is created once and then kept. Every call re-applies its constraints and
	/// re-adds it, so repeated layouts reuse the same nodes.
	/// </summary>
	public override void Layout(LayoutStyles style)
	{
		base.Layout(style);

		if (mResourcePanel == null)
		{
			mResourcePanel = new FNode("ResourcePanel");
		}
		// Room for four 120-wide resource entries, 480 in all, in the top-left corner.
		mResourcePanel.AddSimpleConstraintX(cResourceEntrySize.x * 4.0f, null, FNode.Sides.Left, FNode.Sides.Left, cEdgeMargin, FNode.ScaleControls.WidthAndHeight);
		mResourcePanel.AddSimpleConstraintY(cResourceEntrySize.y, null, FNode.Sides.Top, FNode.Sides.Top, -cEdgeMargin, FNode.ScaleControls.WidthAndHeight);
		AddChild(mResourcePanel);

		if (mScoreLabel == null)
		{
			mScoreLabel = new FLabel(FHUD.DefaultStrokeFontStyle, string.Empty, 24.0f);
		}
		mScoreLabel.AddSimpleConstraintX(200.0f, mResourcePanel, FNode.Sides.Left, FNode.Sides.Left, 0.0f, FNode.ScaleControls.WidthAndHeight);
		// The score sits 4 below the resource panel's bottom edge, aligned to its left.
		mScoreLabel.AddSimpleConstraintY(32.0f, mResourcePanel, FNode.Sides.Bottom, FNode.Sides.Top, -4.0f, FNode.ScaleControls.WidthAndHeight);
		AddChild(mScoreLabel);

		if (mPauseButton == null)
		{
			mPauseButton = new FUIButton("PauseButton");
			mPauseButton.SetBackground(FHUD.DefaultButtonBGImage, true);
			mPauseButton.SetForeground("UIPause.png", 0.6f);
			mPauseButton.HandleRelease -= HandlePauseButton;
			mPauseButton.HandleRelease += HandlePauseButton;
		}
		mPauseButton.AddSimpleConstraintX(cPauseButtonSize.x, null, FNode.Sides.Right, FNode.Sides.Right, -cEdgeMargin, FNode.ScaleControls.WidthAndHeight);
		mPauseButton.AddSimpleConstraintY(cPauseButtonSize.y, null, FNode.Sides.Top, FNode.Sides.Top, -cEdgeMargin, FNode.ScaleControls.WidthAndHeight);
		AddChild(mPauseButton);

		mMinimap.AddSimpleConstraintX(cMinimapSize.x, null, FNode.Sides.Right, FNode.Sides.Right, -cEdgeMargin, FNode.ScaleControls.WidthAndHeight);
		mMinimap.AddSimpleConstraintY(cMinimapSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, cEdgeMargin, FNode.ScaleControls.WidthAndHeight);
		AddChild(mMinimap);

		if (mObjectivesHUD == null)
		{
			mObjectivesHUD = new FNode("ObjectivesHUD");
			mTipPanel = new FObjectiveHUDTipPanel();
			mTipPanel.Layout();
			mObjectivesHUD.AddChild(mTipPanel);
		}
		mObjectivesHUD.AddSimpleConstraintX(FObjectiveHUDTipPanel.cSize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.WidthAndHeight);
		mObjectivesHUD.AddSimpleConstraintY(FObjectiveHUDTipPanel.cSize.y, null, FNode.Sides.Top, FNode.Sides.Top, -cEdgeMargin, FNode.ScaleControls.WidthAndHeight);
		AddChild(mObjectivesHUD);

		if (mHeroSelectionPanel == null)
		{
			mHeroSelectionPanel = new FUIHeroSelectionPanel();
			mHeroSelectionPanel.Initialize();
		}
		mHeroSelectionPanel.Layout();

		LayoutHeroBadges();
		LayoutObjectiveEntries();
		ResizeChildren();
		// Re-applies the cinematic state to controls that were just laid out.
		SetControlsVisible(!mCinematic);
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// Only a world this page hasn't started yet triggers StartGame. Coming back on stage over
		// the same world keeps the page's state.
		if (FApp.World != null && FApp.World.mIsInitialized && mWorld != FApp.World)
		{
			StartGame();
		}
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		// Arrow and tap names handed out earlier are no longer valid once the page leaves the
		// stage.
		ClearOffScreenArrows();
		ClearTeachTaps();
	}

	/// <summary>
	/// The press is reported handled even when OpenPause does nothing.
	/// </summary>
	public override bool HandleAndroidBackButton()
	{
		OpenPause();
		return true;
	}

	// the world is loaded: set the page up for its battle
	public void StartGame()
	{
		FWorld world = FApp.World;
		if (world == null || !world.mIsInitialized)
		{
			return;
		}
		mWorld = world;
		mLoadingDismissed = false;
		mCinematic = false;
		// Leftovers from the previous world are torn down before the new world's UI is built.
		for (int i = 0; i < mWorldFlyoffs.Count; i++)
		{
			mWorldFlyoffs[i].MainNode.RemoveFromContainer();
		}
		mWorldFlyoffs.Clear();
		mResourceFlyoffsInFlight.Clear();
		mBlockedResources.Clear();
		ClearOffScreenArrows();
		ClearTeachTaps();

		// The minimap is rebuilt only for a world with terrain, and every squad then registers its
		// icon on the new map.
		if (world.Terrain != null)
		{
			mMinimap.RemoveFromContainer();
			mMinimap = new FMinimap(cMinimapSize);
			mMinimap.Init(world.Terrain);
			for (int i = 0; i < world.Squads.Count; i++)
			{
				world.Squads[i].AddMinimapIcon(false);
			}
		}
		if (mTipPanel != null)
		{
			mTipPanel.StartGame();
		}
		for (int i = 0; i < mObjectiveEntries.Count; i++)
		{
			mObjectiveEntries[i].RemoveFromContainer();
		}
		mObjectiveEntries.Clear();
		// One entry per objective trigger, paired by index. SyncObjectives fills the entries in
		// later.
		for (int i = 0; i < world.ObjectiveTriggers.Count; i++)
		{
			FObjectiveHUDEntry entry = new FObjectiveHUDEntry();
			entry.Init(cObjectiveEntrySize);
			mObjectiveEntries.Add(entry);
		}
		if (mHeroSelectionPanel != null)
		{
			mHeroSelectionPanel.SetHero(null, true);
		}
		CreateResourceEntries();
		RefreshHeroBadges();
		// All three flags are set so the next HandleUpdate redraws resources, score and
		// objectives.
		UpdateResources = true;
		UpdateScore = true;
		UpdateObjectives = true;
		if (OnStage)
		{
			HandleResize();
		}
		ResumeBackgroundMusic();
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		FWorld world = FApp.World;
		if (world == null || !world.mIsInitialized)
		{
			return;
		}
		// A world swap is noticed here, so nothing outside has to call StartGame.
		if (mWorld != world)
		{
			StartGame();
		}
		// Runs once per started world.
		if (!mLoadingDismissed)
		{
			mLoadingDismissed = true;
			if (FApp.HUD.PageLoading.On)
			{
				FApp.HUD.PageLoading.TransitionOut();
			}
			// after the pregame's Play the world waits paused for this page: the battle starts here
			FApp.HUD.RemovePagesUnder(this);
			// A battleground being edited stays paused, and so does a world whose pause page is
			// open.
			if (world.Paused && world.MapType != FWorld.MapSubtype.BattlegroundEdit && !FApp.HUD.PagePause.On)
			{
				world.ResumeGame();
			}
		}
		float deltaTime = Time.deltaTime;
		// Flyoffs queued from here on stagger from zero.
		mQueuedFlyoffDelay = 0.0f;

		SyncSelection();
		SyncHeroBadges();

		// Removing while iterating steps i back so the next element isn't skipped. The loop below
		// does the same.
		for (int i = 0; i < mWorldFlyoffs.Count; i++)
		{
			mWorldFlyoffs[i].Update();
			if (mWorldFlyoffs[i].Complete)
			{
				mWorldFlyoffs[i].MainNode.RemoveFromContainer();
				mWorldFlyoffs.RemoveAt(i);
				i--;
			}
		}

		for (int i = 0; i < mResourceFlyoffsInFlight.Count; i++)
		{
			ResourceFlyoff flyoff = mResourceFlyoffsInFlight[i];
			flyoff.TimeLeft -= deltaTime;
			// A landed flyoff releases its held-back amount and asks for a resource redraw.
			if (flyoff.TimeLeft <= 0.0f)
			{
				AdjustBlocked(flyoff.ResourceID, -flyoff.Amount);
				mResourceFlyoffsInFlight.RemoveAt(i);
				i--;
				UpdateResources = true;
			}
		}

		// All registered taps replay together each interval. One tap animation lasts 1.1 seconds,
		// so it ends before the next replay.
		mTeachTapTimer -= deltaTime;
		if (mTeachTapTimer <= 0.0f)
		{
			mTeachTapTimer = cTeachTapInterval;
			foreach (KeyValuePair<string, FNode> pair in mTeachTaps)
			{
				ShowTeachTap(pair.Key, pair.Value);
			}
		}

		if (mTipPanel != null)
		{
			mTipPanel.Update();
		}
		// Each Sync method clears its own flag, so each request causes one redraw.
		if (UpdateResources)
		{
			SyncResources();
		}
		if (UpdateScore)
		{
			SyncScore();
		}
		if (UpdateObjectives)
		{
			SyncObjectives();
		}
	}

	#region resources and score
	/// <summary>
	/// Rebuilds the panel from the control player's civ resources, left to right, and puts the
	/// population label after the last one. Without a player or civ the panel is left empty.
	/// </summary>
	protected void CreateResourceEntries()
	{
		if (mResourcePanel == null)
		{
			mResourcePanel = new FNode("ResourcePanel");
		}
		mResourcePanel.RemoveChildren();
		mResourceTypes.Clear();
		mResourceLabels.Clear();
		FPlayer player = mWorld != null ? mWorld.ControlPlayer : null;
		if (player == null || player.Civ == null)
		{
			return;
		}
		float x = 0.0f;
		for (int i = 0; i < player.Civ.ValidResources.Count; i++)
		{
			FResourceType type = player.Civ.ValidResources[i];
			if (type == null)
			{
				// A null type is skipped and leaves no gap, because x only advances for entries
				// that are added.
				continue;
			}
			FSprite icon = new FSprite("ResourceIcon" + type.Name, type.Icon);
			// Each icon is 40 square at x, and its label is 80 wide, 4 right of the icon.
			icon.AddSimpleConstraintX(cResourceIconSize.x, null, FNode.Sides.Left, FNode.Sides.Left, x, FNode.ScaleControls.WidthAndHeight);
			icon.AddSimpleConstraintY(cResourceIconSize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.WidthAndHeight);
			mResourcePanel.AddChild(icon);
			FLabel label = new FLabel("ResourceAmount" + type.Name, FHUD.DefaultStrokeFontStyle, "0", 24.0f);
			label.AddSimpleConstraintX(cResourceEntrySize.x - cResourceIconSize.x, icon, FNode.Sides.Right, FNode.Sides.Left, 4.0f, FNode.ScaleControls.WidthAndHeight);
			label.AddSimpleConstraintY(cResourceEntrySize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.WidthAndHeight);
			mResourcePanel.AddChild(label);
			// Types and labels stay index-aligned: mResourceLabels[i] shows mResourceTypes[i].
			mResourceTypes.Add(type);
			mResourceLabels.Add(label);
			x += cResourceEntrySize.x;
		}
		mPopLabel = new FLabel("PopCount", FHUD.DefaultStrokeFontStyle, string.Empty, 24.0f);
		mPopLabel.AddSimpleConstraintX(cResourceEntrySize.x, null, FNode.Sides.Left, FNode.Sides.Left, x, FNode.ScaleControls.WidthAndHeight);
		mPopLabel.AddSimpleConstraintY(cResourceEntrySize.y, null, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f, FNode.ScaleControls.WidthAndHeight);
		mResourcePanel.AddChild(mPopLabel);
		mResourcePanel.ResizeChildren();
	}

	protected void SyncResources()
	{
		UpdateResources = false;
		FPlayer player = mWorld != null ? mWorld.ControlPlayer : null;
		if (player == null)
		{
			return;
		}
		for (int i = 0; i < mResourceTypes.Count; i++)
		{
			float blocked;
			mBlockedResources.TryGetValue(mResourceTypes[i].ID, out blocked);
			// Example: 250 held with 30 still in flight shows 220. A negative result shows 0.
			int amount = Mathf.FloorToInt(player.GetResourceAmount(mResourceTypes[i].ID) - blocked);
			mResourceLabels[i].Text = Mathf.Max(0, amount).ToString();
		}
		if (mPopLabel != null)
		{
			// Population shows as count over cap, such as 12/20.
			mPopLabel.Text = player.PopCount + "/" + player.PopCap;
		}
	}

	protected void SyncScore()
	{
		UpdateScore = false;
		if (mScoreLabel != null && mWorld != null && mWorld.ControlPlayer != null)
		{
			mScoreLabel.Text = mWorld.ControlPlayer.Score.ToString();
		}
	}

	protected void AdjustBlocked(int resourceID, float amount)
	{
		float blocked;
		mBlockedResources.TryGetValue(resourceID, out blocked);
		blocked += amount;
		// Totals at or below epsilon drop the entry, so a landing never leaves a negative hold.
		if (blocked <= FUtil.Epsilon)
		{
			mBlockedResources.Remove(resourceID);
		}
		else
		{
			mBlockedResources[resourceID] = blocked;
		}
	}

	// a payment shows at once: amounts still flying to the panel stop being held back for the paid resources
	public void UnblockResourceSync(FResourceBucket cost)
	{
		if (cost != null)
		{
			for (int i = 0; i < cost.GetNumberNonZeroResources(); i++)
			{
				int resourceID;
				float amount;
				if (cost.GetNonZeroResource(i, out resourceID, out amount))
				{
					// Dropping the in-flight entries too keeps their later landing from
					// subtracting from a hold queued after the payment.
					mBlockedResources.Remove(resourceID);
					mResourceFlyoffsInFlight.RemoveAll(f => f.ResourceID == resourceID);
				}
			}
		}
		UpdateResources = true;
	}

	// a resource icon flies from the screen position; the panel shows the amount once it has landed
	public void QueueFlyoffResource(int resourceID, int itemTypeID, int amount, Vector2 startPosition, Vector2 endPosition, bool showAmount, Vector3 worldPosition)
	{
		FResourceType type = FApp.ResourceManager.GetType(resourceID);
		if (type == null || amount == 0)
		{
			return;
		}
		// Within one frame the first flyoff has delay 0 and lands at 1.4. The second has 0.15 and
		// lands at 1.55, and the third has 0.3 and lands at 1.7.
		float delay = mQueuedFlyoffDelay;
		mQueuedFlyoffDelay += cFlyoffStagger;
		ResourceFlyoff flyoff = new ResourceFlyoff();
		flyoff.ResourceID = resourceID;
		flyoff.Amount = amount;
		flyoff.TimeLeft = cFlyoffTime + delay;
		mResourceFlyoffsInFlight.Add(flyoff);
		// The amount is held back at once, so the label doesn't jump before the icon arrives.
		AdjustBlocked(resourceID, amount);
		// A count is shown when showAmount asks for it or when more than one unit flies.
		FlyoffSprite(type.Icon, amount, startPosition, endPosition, delay, showAmount || amount > 1);
		UpdateResources = true;
	}

	public void TextCelebration(string text, FVisualDefinition visual, int amount, Vector2 startPosition, Vector2 endPosition, Color color)
	{
		FNode node = new FNode("TextCelebration");
		// With amount 3 the label reads the text followed by " x3". With zero or less it shows the
		// text alone.
		FLabel label = new FLabel(FHUD.DefaultStrokeTitleFontStyle, amount > 0 ? text + " x" + amount : text, 36.0f);
		label.Color = color;
		node.AddChild(label);
		FNode visualNode = visual != null ? visual.AllocateNode() : null;
		if (visualNode != null)
		{
			visualNode.Position = new Vector2(0.0f, 64.0f);
			node.AddChild(visualNode);
		}
		node.Position = startPosition;
		node.Scale = 0.0f;
		AddChild(node);
		// The node grows from 0 to 1.2 and back to 1 in 0.35 s and holds for 1.5 s. It then moves
		// to endPosition while fading for 0.6 s, about 2.45 s in all, before removing itself.
		node.AddAction(new FNodeActionSequence(
			new FNodeActionTweenPropertyToFloat(0.2f, "Scale", 1.2f, GoEaseType.SineInOut),
			new FNodeActionTweenPropertyToFloat(0.15f, "Scale", 1.0f, GoEaseType.SineInOut),
			new FNodeActionDelay(1.5f),
			new FNodeActionSpawn(
				new FNodeActionTweenPropertyToVector2(0.6f, "Position", endPosition, GoEaseType.SineInOut),
				new FNodeActionTweenPropertyToFloat(0.6f, "Alpha", 0.0f, GoEaseType.SineInOut)),
			new FNodeActionCallMethod(() =>
			{
				node.RemoveFromContainer();
				if (visualNode != null)
				{
					// The visual node goes back through ReleaseNode, pairing the AllocateNode
					// above.
					FVisualDefinition.ReleaseNode(visualNode);
				}
			})));
	}

	public void AddWorldFlyoffString(Vector3 worldPosition, string font, float fontSize, float fontScale, string text, Color color, Vector2 startOffset, Vector2 endOffset, string icon, Color iconColor)
	{
		FWorldFlyoffString flyoff = new FWorldFlyoffString();
		flyoff.Create(worldPosition, font, fontSize, fontScale, text, color, startOffset, endOffset, icon, iconColor);
		AddChild(flyoff.MainNode);
		// The flyoff is placed once now, then updated each frame in HandleUpdate until Complete.
		flyoff.Update();
		mWorldFlyoffs.Add(flyoff);
	}
	#endregion

	#region hero panel and badges
	protected void SyncSelection()
	{
		if (mHeroSelectionPanel == null || mWorld == null)
		{
			return;
		}
		FSquad selected = null;
		// Picks the first living selected squad. A squad of the control player replaces a pick
		// owned by another player, and after that the first controlled one is kept.
		for (int i = 0; i < mWorld.SelectedSquads.Count; i++)
		{
			FSquad squad = mWorld.SelectedSquads[i];
			if (!squad.Alive || squad.Dying)
			{
				continue;
			}
			if (selected == null || (squad.Player == mWorld.ControlPlayer && selected.Player != mWorld.ControlPlayer))
			{
				selected = squad;
			}
		}
		// The panel is also reset when its stage state disagrees with the pick, such as after a
		// cinematic kept it off stage.
		if (selected != mHeroSelectionPanel.Hero || (selected == null && mHeroSelectionPanel.OnStage) || (selected != null && !mHeroSelectionPanel.OnStage))
		{
			mHeroSelectionPanel.SetHero(selected, true);
			// During a cinematic the hero is set but the panel stays off stage.
			if (selected != null && !mCinematic)
			{
				AddChild(mHeroSelectionPanel);
				mHeroSelectionPanel.HandleResize();
			}
			else
			{
				RemoveChild(mHeroSelectionPanel);
			}
		}
	}

	// the panel's train entries are rebuilt (after a research or upgrade finished)
	public void ForceHeroSelectionPanelReset(FResearch research)
	{
		if (mHeroSelectionPanel != null && mHeroSelectionPanel.Hero != null)
		{
			mHeroSelectionPanel.SetHero(mHeroSelectionPanel.Hero, false);
		}
	}

	// true while a letterboxed camera move plays: the controls are hidden until it ends
	public void ShowSquadPowerUI(bool show)
	{
		mCinematic = show;
		SetControlsVisible(!show);
		// Bars animate only while the page is on stage. Hiding them runs only when the top bar is
		// showing.
		if (OnStage)
		{
			if (show)
			{
				PrepareLetterboxBars();
				AnimateLetterboxBars(true);
			}
			else if (mLetterboxTopBar != null && mLetterboxTopBar.OnStage)
			{
				AnimateLetterboxBars(false);
			}
		}
	}

	protected void SetControlsVisible(bool visible)
	{
		if (mResourcePanel != null)
		{
			mResourcePanel.Visible = visible;
		}
		if (mPauseButton != null)
		{
			mPauseButton.Visible = visible;
			// Buttons and colliders are disabled as well as hidden, so nothing responds to taps
			// during a cinematic.
			mPauseButton.Enable(visible);
		}
		if (mMinimap != null)
		{
			mMinimap.Visible = visible;
		}
		if (mHeroSelectionPanel != null)
		{
			mHeroSelectionPanel.EnableColliders(visible);
			mHeroSelectionPanel.Visible = visible;
		}
		for (int i = 0; i < mHeroBadges.Count; i++)
		{
			mHeroBadges[i].Visible = visible;
			mHeroBadges[i].EnableColliders(visible);
		}
	}

	// one badge per hero card of the control player, bottom-left upwards
	public void RefreshHeroBadges()
	{
		for (int i = 0; i < mHeroBadges.Count; i++)
		{
			mHeroBadges[i].RemoveFromContainer();
		}
		mHeroBadges.Clear();
		FPlayer player = mWorld != null ? mWorld.ControlPlayer : null;
		if (player == null)
		{
			return;
		}
		// Badges follow HeroRespawns order. Each shows the living squad with its badge ID, or its
		// respawn when no such squad is alive.
		for (int i = 0; i < player.HeroRespawns.Count; i++)
		{
			FHeroRespawn respawn = player.HeroRespawns[i];
			FUIHeroBadge badge = new FUIHeroBadge();
			badge.Initialize(respawn.SpawnOrder);
			FSquad hero = FindBadgedHero(player, respawn.SpawnOrder);
			badge.SetHero(hero, hero == null ? respawn : null, hero != null && hero.Selected);
			mHeroBadges.Add(badge);
		}
		// Clearing the flag stops SyncHeroBadges from rebuilding again on the next frame.
		player.BadgedSquadsChanged = false;
		LayoutHeroBadges();
	}

	protected void LayoutHeroBadges()
	{
		// Badges stack upward from above the hero panel's height. Each one sits cSize.y plus
		// cEdgeSpacing.y above the last.
		float y = FUIHeroBadge.cEdgeMargin.y + FUIHeroSelectionPanel.cSize.y;
		for (int i = 0; i < mHeroBadges.Count; i++)
		{
			FUIHeroBadge badge = mHeroBadges[i];
			badge.Offset = new Vector2(FUIHeroBadge.cEdgeMargin.x, y);
			AddChild(badge);
			badge.Layout();
			badge.Visible = !mCinematic;
			y += FUIHeroBadge.cSize.y + FUIHeroBadge.cEdgeSpacing.y;
		}
	}

	protected FSquad FindBadgedHero(FPlayer player, int badgeID)
	{
		for (int i = 0; i < player.BadgedSquads.Count; i++)
		{
			FSquad squad = player.BadgedSquads[i];
			// Dead or dying squads don't match, so a badge falls back to its respawn while its
			// hero dies.
			if (squad.BadgeID == badgeID && squad.Alive && !squad.Dying)
			{
				return squad;
			}
		}
		return null;
	}

	protected void SyncHeroBadges()
	{
		FPlayer player = mWorld.ControlPlayer;
		if (player == null)
		{
			return;
		}
		// A changed roster rebuilds every badge. Otherwise only badges whose hero changed are set
		// again.
		if (player.BadgedSquadsChanged || mHeroBadges.Count != player.HeroRespawns.Count)
		{
			RefreshHeroBadges();
			return;
		}
		for (int i = 0; i < mHeroBadges.Count; i++)
		{
			FUIHeroBadge badge = mHeroBadges[i];
			FSquad hero = FindBadgedHero(player, badge.ID);
			if (hero != badge.Hero)
			{
				badge.SetHero(hero, hero == null ? player.GetHeroRespawnByBadgeID(badge.ID) : null, hero != null && hero.Selected);
			}
		}
	}

	public void UpdateHeroBadgePower(FSquad squad)
	{
		for (int i = 0; i < mHeroBadges.Count; i++)
		{
			if (mHeroBadges[i].Hero == squad)
			{
				mHeroBadges[i].Sync();
			}
		}
		if (mHeroSelectionPanel != null && mHeroSelectionPanel.Hero == squad)
		{
			mHeroSelectionPanel.SyncHeroPower();
		}
	}
	#endregion

	#region objectives and tips
	protected void SyncObjectives()
	{
		UpdateObjectives = false;
		if (mWorld == null)
		{
			return;
		}
		// Entries and triggers pair by index, and the shorter list bounds the loop.
		for (int i = 0; i < mObjectiveEntries.Count && i < mWorld.ObjectiveTriggers.Count; i++)
		{
			FTrigger trigger = mWorld.ObjectiveTriggers[i];
			FObjectiveHUDEntry entry = mObjectiveEntries[i];
			// An inactive trigger's entry is taken off the HUD, and LayoutObjectiveEntries skips
			// it too.
			if (trigger.Inactive)
			{
				entry.RemoveFromContainer();
				continue;
			}
			entry.SetData(trigger);
		}
		LayoutObjectiveEntries();
	}

	protected void LayoutObjectiveEntries()
	{
		if (mObjectivesHUD == null)
		{
			return;
		}
		// Entries stack below the tip panel, 42 apart: the first top edge is at -cSize.y, the next
		// 42 lower.
		float y = -FObjectiveHUDTipPanel.cSize.y;
		for (int i = 0; i < mObjectiveEntries.Count; i++)
		{
			FObjectiveHUDEntry entry = mObjectiveEntries[i];
			if (entry.ObjectiveTrigger == null || entry.ObjectiveTrigger.Inactive)
			{
				continue;
			}
			entry.AddSimpleConstraintX(cObjectiveEntrySize.x, null, FNode.Sides.Center, FNode.Sides.Center, 0.0f, FNode.ScaleControls.WidthAndHeight);
			entry.AddSimpleConstraintY(cObjectiveEntrySize.y, null, FNode.Sides.Top, FNode.Sides.Top, y, FNode.ScaleControls.WidthAndHeight);
			mObjectivesHUD.AddChild(entry);
			y -= cObjectiveEntrySize.y;
		}
		mObjectivesHUD.ResizeChildren();
	}

	public void ShowObjectiveHighPriorityTip(FObjectiveTip tip)
	{
		if (mTipPanel != null)
		{
			mTipPanel.ShowHighPriorityTip(tip);
		}
	}

	public bool IsStoryPanelVisible()
	{
		return FApp.HUD.PageStoryPopup != null && FApp.HUD.PageStoryPopup.On;
	}

	public void ResumeBackgroundMusic()
	{
		// Falls back to BattleTheme when the world has no valid music.
		string music = mWorld != null && FUtil.Valid(mWorld.Music) ? mWorld.Music : "BattleTheme";
		FApp.SoundManager.PlayMusic(music, 1.0f, 0.25f);
	}
	#endregion

	#region off-screen arrows and teach taps
	public bool IsPosOnScreen(Vector2 screenPosition)
	{
		// Positions are relative to the screen center, and on screen means inside the margin-inset
		// rectangle. With half sizes 640 by 360 that is |x| ≤ 592 and |y| ≤ 312.
		return Mathf.Abs(screenPosition.x) <= Futile.Screen.HalfWidth - cOffScreenMargin && Mathf.Abs(screenPosition.y) <= Futile.Screen.HalfHeight - cOffScreenMargin;
	}

	// an arrow at the screen edge pointing at something off screen; returns its name for the updates
	public string CreateOffScreenArrow(FSquad squad, Vector3 focusPosition, bool friendly, bool useColor, Color color)
	{
		FOffScreenArrowData data = new FOffScreenArrowData();
		data.ID = mNextArrowID++;
		data.Name = "OffScreenArrow" + data.ID;
		data.SquadID = squad != null ? squad.ID : -1;
		data.FocusPosition = focusPosition;
		data.MainNode = new FNode(data.Name);
		data.RotationNode = new FNode("ArrowRotation");
		FSprite arrow = new FSprite(friendly ? "OffScreenArrowFriendly.png" : "OffScreenArrowEnemy.png");
		arrow.Width = cOffScreenArrowSize.x;
		arrow.Height = cOffScreenArrowSize.y;
		arrow.Color = useColor ? color : Color.white;
		data.RotationNode.AddChild(arrow);
		data.MainNode.AddChild(data.RotationNode);
		// This node is never rotated, so the squad icon stays upright while the arrow turns.
		data.InverseRotationNode = new FNode("ArrowIcon");
		if (squad != null && FUtil.Valid(squad.Type.Icon))
		{
			FSprite icon = new FSprite(squad.Type.Icon);
			icon.Width = cOffScreenArrowSize.x * 0.6f;
			icon.Height = cOffScreenArrowSize.y * 0.6f;
			data.InverseRotationNode.AddChild(icon);
		}
		data.MainNode.AddChild(data.InverseRotationNode);
		// The arrow stays hidden until a position update finds its target off screen.
		data.MainNode.Visible = false;
		AddChild(data.MainNode);
		mOffScreenArrows[data.Name] = data;
		return data.Name;
	}

	public void UpdateOffScreenArrowPosition(string name, Vector2 screenPosition, Vector3 trackedPosition)
	{
		FOffScreenArrowData data;
		if (name == null || !mOffScreenArrows.TryGetValue(name, out data))
		{
			return;
		}
		data.FocusPosition = trackedPosition;
		if (IsPosOnScreen(screenPosition))
		{
			data.MainNode.Visible = false;
			return;
		}
		Vector2 direction = screenPosition;
		if (direction.sqrMagnitude < FUtil.Epsilon)
		{
			direction = new Vector2(0.0f, 1.0f);
		}
		float halfWidth = Futile.Screen.HalfWidth - cOffScreenMargin;
		float halfHeight = Futile.Screen.HalfHeight - cOffScreenMargin;
		float scaleX = Mathf.Abs(direction.x) > FUtil.Epsilon ? halfWidth / Mathf.Abs(direction.x) : float.MaxValue;
		float scaleY = Mathf.Abs(direction.y) > FUtil.Epsilon ? halfHeight / Mathf.Abs(direction.y) : float.MaxValue;
		// Scales the direction down onto the inset rectangle's edge. With bounds 592 by 312,
		// (1000, 200) gives scales 0.592 and 1.56, so the arrow sits at (592, 118.4).
		data.MainNode.Position = direction * Mathf.Min(1.0f, Mathf.Min(scaleX, scaleY));
		// 90 minus the direction's angle in degrees: (1, 0) gives 90, (0, 1) gives 0, and (1000,
		// 200) gives about 78.7.
		data.RotationNode.Rotation = 90.0f - Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
		// The arrow stays hidden during a cinematic even when its target is off screen.
		data.MainNode.Visible = !mCinematic;
	}

	public void RemoveOffScreenArrow(string name)
	{
		FOffScreenArrowData data;
		if (name != null && mOffScreenArrows.TryGetValue(name, out data))
		{
			data.MainNode.RemoveFromContainer();
			mOffScreenArrows.Remove(name);
		}
	}

	protected void ClearOffScreenArrows()
	{
		foreach (FOffScreenArrowData data in mOffScreenArrows.Values)
		{
			data.MainNode.RemoveFromContainer();
		}
		mOffScreenArrows.Clear();
	}

	// a hand taps on the node over and over until removed
	public void AddRepeatingTeachTap(string name, FNode target)
	{
		if (!FUtil.Valid(name) || target == null)
		{
			return;
		}
		// Re-adding a name retargets it and replays the tap at once.
		mTeachTaps[name] = target;
		ShowTeachTap(name, target);
	}

	public void RemoveRepeatingTeachTap(string name)
	{
		if (name == null)
		{
			return;
		}
		mTeachTaps.Remove(name);
		FSprite hand;
		// Only the hand needs removing, since the name has left mTeachTaps and no replay will
		// bring it back.
		if (mTeachTapHands.TryGetValue(name, out hand))
		{
			hand.RemoveFromContainer();
			mTeachTapHands.Remove(name);
		}
	}

	protected void ShowTeachTap(string name, FNode target)
	{
		// A target not on stage is skipped this round and tried again at the next interval.
		if (target == null || !target.OnStage)
		{
			return;
		}
		FSprite hand;
		if (!mTeachTapHands.TryGetValue(name, out hand))
		{
			hand = new FSprite("TeachTap" + name, "Hand01.png");
			hand.Width = cTeachTapSize.x;
			hand.Height = cTeachTapSize.y;
			mTeachTapHands[name] = hand;
		}
		// The hand is reused per name, so its running animation is stopped before the replay
		// restarts it.
		hand.StopAllActions();
		// The hand is placed at the target's origin in this page's space, shifted by cHandEnd.
		hand.Position = LocalToLocal(target, Vector2.zero) + cHandEnd;
		hand.Scale = 1.3f;
		hand.Alpha = 0.0f;
		AddChild(hand);
		hand.AddAction(new FNodeActionSequence(
			new FNodeActionSpawn(
				new FNodeActionTweenPropertyToFloat(0.2f, "Alpha", 1.0f, GoEaseType.SineIn),
				new FNodeActionTweenPropertyToFloat(0.3f, "Scale", 1.0f, GoEaseType.BackOut)),
			new FNodeActionDelay(0.5f),
			new FNodeActionTweenPropertyToFloat(0.3f, "Alpha", 0.0f, GoEaseType.SineOut)));
	}

	protected void ClearTeachTaps()
	{
		foreach (FSprite hand in mTeachTapHands.Values)
		{
			hand.RemoveFromContainer();
		}
		mTeachTapHands.Clear();
		// Both maps are cleared, so no interval replay brings a hand back.
		mTeachTaps.Clear();
	}
	#endregion

	#region pause
	protected void HandlePauseButton(FUIButton button, FTouch touch)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		OpenPause();
	}

	protected void OpenPause()
	{
		// No pause once the battle is over or ending, and no second push while the pause page is
		// already up.
		if (FApp.World == null || FApp.World.Over || FApp.World.PendingOver || FApp.HUD.PagePause.On)
		{
			return;
		}
		// The world is paused before the pause page is pushed.
		FApp.World.PauseGame();
		FApp.HUD.PushPage(FApp.HUD.PagePause);
	}
	#endregion
}
