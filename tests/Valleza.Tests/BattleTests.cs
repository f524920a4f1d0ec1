using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// A campaign level from the world map through the pregame, the battle and the game over page;
// commanding squads by taps and drags; the hero selection panel; the AI opponent; pause.
public class BattleTests
{
	const string cToSpire = "drag 1500 1100 700 500 20";
	const string cFromSpire = "drag 700 500 1500 1100 20";

	// a fresh profile (the debug page's reset keeping purchases), the world map, Town001's popup Play, then the pregame
	static void OpenTown001PreGame()
	{
		Player.Home();
		FApp.PlayerData.ClearAllExceptPurchases(false);
		Player.Tap("PlayButton", 90);
		Player.Tap("MapTerritoryTown001");
		Player.Tap("LevelPopupAction");
		RunUntil(() => FApp.HUD.TopPage == FApp.HUD.PagePreGame && FApp.World != null && FApp.World.mIsInitialized, 600);
	}

	// the pregame's Play with the Swordsman hero: the battle runs once the loading page is gone
	internal static FWorld Fight()
	{
		if (FApp.HUD.PagePreGame.HumanPlayer.GetNumValidEquippedCards() == 0)
		{
			Player.Tap("ButtonSwordsman");
		}
		Player.Tap("PlayButton");
		RunUntil(() => FApp.HUD.TopPage == FApp.HUD.PageGame && FApp.World != null && FApp.World.Active && !FApp.World.Paused, 600);
		return FApp.World;
	}

	// a drag pans the camera; it glides on a moment after the release
	static void Pan(string drag)
	{
		Player.Run(drag);
		RunUntil(() => !FApp.World.TouchInterface.IsGliding(), 600);
	}

	internal static void RunUntil(Func<bool> done, int maxFrames)
	{
		for (int i = 0; i < maxFrames && !done(); i += 10)
		{
			Player.Run("frames 10");
		}
		Assert.True(done(), "not reached in " + maxFrames + " frames; top page " + FApp.HUD.TopPage + "\n" + Player.Screen);
	}

	// taps the squad where the screen shows it
	static void TapSquad(FSquad squad, int frames = 10)
	{
		Player.Tap(squad.LogName + "UINode", frames);
	}

	static FSquad FindSquad(FPlayer player, string typeName)
	{
		return player.Squads.Find(s => s.Alive && !s.Dying && s.Type.Name == typeName);
	}

	static int Gold(FWorld world)
	{
		return Mathf.RoundToInt(world.HumanPlayer.GetResourceAmount("Gold"));
	}

	// the game over page once its rewards have come in and its Continue button has settled
	static string GameOverPage()
	{
		RunUntil(() => Player.Screen.Contains("GameOverContinue") && Player.Screen.Contains("FWinItemSlot"), 900);
		Player.Run("frames 60");
		return Player.Screen;
	}

	// pause -> quit -> yes: the world map with no battle, then the main menu
	static void QuitBattle()
	{
		Player.Tap("PauseButton");
		Player.Tap("MainMenu");
		Player.Tap("Button0");
		RunUntil(() => FApp.HUD.TopPage == FApp.HUD.PageMetaMap && FApp.World == null, 600);
		Player.Home();
	}

	[Fact]
	public void Town001GoesFromThePregameThroughAWonBattleToItsRewardsAndBackToTheMap()
	{
		OpenTown001PreGame();
		string screen = Player.Screen;
		Assert.Contains("Greenfield\\nThe Corrupted have raised a spire at Greenfield. Destroy it.", screen);
		Assert.Contains("ButtonBrute", screen);
		Assert.Contains("AISlotAge1", screen);
		Assert.Contains("\"PlayerSlotAge1\"", screen);

		// the hero slots start empty: Play waits for a hero, the deck's Swordsman fills a slot
		Player.Tap("PlayButton");
		Assert.Contains("Some of your hero slots are still empty.", Player.Screen);
		Assert.Same(FApp.HUD.PagePreGame, FApp.HUD.TopPage);
		Player.Tap("ButtonSwordsman");
		Assert.Equal(1, FApp.HUD.PagePreGame.HumanPlayer.GetNumValidEquippedCards());
		Assert.Contains("ColliderSwordsman\" at (626,1204)", Player.Screen);

		FWorld world = Fight();
		Assert.Equal("Town001", world.CampaignLevel.AlternateKey);
		FSquad spire = FindSquad(world.AIPlayer, "CorruptedSpire");
		Assert.Equal(3, world.HumanPlayer.Squads.FindAll(s => s.Type.Name == "SwordsmanSquad").Count);

		// every swordsman squad, the castle's hero among them, is sent at the spire
		foreach (FSquad squad in world.HumanPlayer.Squads.FindAll(s => s.Type.Name == "SwordsmanSquad"))
		{
			TapSquad(squad);
			Assert.Equal(new[] { squad }, world.SelectedSquads);
			Pan(cToSpire);
			TapSquad(spire);
			Assert.Same(spire, squad.AI.GetControlAction().TargetSquad);
			Pan(cFromSpire);
		}
		RunUntil(() => world.Over, 3000);
		Assert.Equal(FWorld.OverStates.Win, world.GameFinishState);

		screen = GameOverPage();
		Assert.Contains("text=\"Victory\"", screen);
		Assert.Contains("Greenfield is free of the Corrupted!", screen);
		Assert.Contains("+50 Gold", screen);
		Assert.Equal(1, FApp.PlayerData.GetLevelInfo("Town001").Wins);

		Player.Tap("GameOverContinue");
		RunUntil(() => FApp.HUD.TopPage == FApp.HUD.PageMetaMap && FApp.World == null, 600);
		Assert.True(FApp.PlayerData.GetLevelInfo("Town002").Unlocked);
		Assert.Contains("MapTerritoryTown002", Player.Screen);
		Player.Home();
	}

	[Fact]
	public void TapsSelectMoveAndAttackWhileADragOnlyPansTheCamera()
	{
		OpenTown001PreGame();
		FApp.PlayerData.UnlockCard("Swordsman", 1);
		FWorld world = Fight();
		FSquad squad = world.GetSquadByTriggerName("HumanSquad1");
		FSquad brute = world.GetSquadByTriggerName("EnemySquad1");

		// with nothing selected a tap on the ground commands nobody
		Player.Run("tap 1400 1100");
		Player.Run("frames 30");
		Assert.Empty(world.SelectedSquads);
		Assert.IsType<FSquadActionIdle>(squad.AI.GetControlAction());

		TapSquad(squad);
		Assert.Equal(new[] { squad }, world.SelectedSquads);
		Assert.Contains("text=\"Swordsmen\"", Player.Screen);

		// the info panel pauses the battle and shows the hero's level: 2 experience is still level 1
		Player.Tap("HeroInfo");
		Assert.Matches("\"UnitLevelText\" at [^\n]* text=\"1\"", Player.Screen);
		Player.Tap("Resume");
		Assert.False(world.Paused);

		// a tap on the ground moves the selected squad there
		Vector3 target;
		Assert.True(world.RaycastScreenPosToTerrain(new Vector3(1400, 1100, 0), out target));
		float before = Vector3.Distance(squad.Position, target);
		Player.Run("tap 1400 1100");
		Player.Run("frames 90");
		Assert.True(Vector3.Distance(squad.Position, target) < before - 3.0f, "the squad did not move to the tap");

		// a drag moves the camera and commands nobody
		Vector3 camera = world.Camera.transform.position;
		Pan(cToSpire);
		Assert.True(Vector3.Distance(camera, world.Camera.transform.position) > 10.0f);
		Assert.Equal(new[] { squad }, world.SelectedSquads);

		// a tap on an enemy squad sends the selected squad to attack it
		TapSquad(brute);
		Assert.Same(brute, squad.AI.GetControlAction().TargetSquad);
		float hitpoints = brute.Units[0].Unit.Hitpoints;
		RunUntil(() => !brute.Alive || brute.Units.Count == 0 || brute.Units[0].Unit.Hitpoints < hitpoints, 1200);

		// the panel's deselect button empties the selection
		Player.Tap("HeroSelectionPanelDeselectButton");
		Assert.Empty(world.SelectedSquads);
		Assert.DoesNotContain("UIHeroSelectionPanel", Player.Screen);
		QuitBattle();
	}

	[Fact]
	public void TheHeroPanelResearchesTrainsUpgradesOnceAndUsesAPower()
	{
		OpenTown001PreGame();
		FWorld world = Fight();
		FSquad castle = FindSquad(world.HumanPlayer, "RealmCastle");
		FSquad squad = world.GetSquadByTriggerName("HumanSquad1");
		FResearch sharpBlades = world.HumanPlayer.GetResearch("SharpBlades");
		Assert.Equal(200, Gold(world));

		// the castle researches Sharp Blades: +5 damage for the swordsmen's swords
		TapSquad(castle);
		string screen = Player.Screen;
		Assert.Contains("ButtonTrainSwordsmanSquad", screen);
		Assert.Contains("ButtonTrainArcherSquad", screen);
		Player.Tap("ButtonResearch");
		Assert.Equal(100, Gold(world));

		// the squad trains a second swordsman, then upgrades to veterans: each is paid once
		TapSquad(squad);
		Player.Tap("ButtonTrainSwordsman");
		Assert.Equal(80, Gold(world));
		RunUntil(() => squad.Units.Count == 2, 600);
		Player.Tap("ButtonUpgradeVeteranSwordsmanSquad");
		Assert.Equal(0, Gold(world));
		RunUntil(() => FindSquad(world.HumanPlayer, "VeteranSwordsmanSquad") != null, 600);
		Assert.False(squad.Alive && world.Squads.Contains(squad));
		Assert.Equal(0, Gold(world));
		RunUntil(() => sharpBlades.Active, 900);
		Assert.Equal(15.0f, world.HumanPlayer.GetItemType("SwordsmanSword").Damage);

		// nothing left to pay with: the castle's train is refused
		TapSquad(castle);
		Player.Tap("ButtonTrainSwordsmanSquad");
		Assert.Contains("You cannot afford Swordsmen.", Player.Screen);
		Assert.Equal(0, castle.AI.GetActionCountByType(FSquadAction.Types.Train));

		// the veterans' Cleave: the power button, then a tap on an enemy squad
		FSquad veterans = FindSquad(world.HumanPlayer, "VeteranSwordsmanSquad");
		FSquad brute = world.GetSquadByTriggerName("EnemySquad1");
		TapSquad(veterans);
		Player.Tap("HeroBadgePowerButton");
		Assert.Equal("Cleave", world.SelectedPowerName);
		Pan(cToSpire);
		TapSquad(brute);
		Assert.Equal(string.Empty, world.SelectedPowerName);
		Assert.Same(brute, veterans.AI.GetControlAction().TargetSquad);
		RunUntil(() => !veterans.PowerAvailable, 1200);
		QuitBattle();
	}

	[Fact]
	public void TheAiTrainsFromItsSpireAndItsArmiesTakeAnIdleHumansCastle()
	{
		OpenTown001PreGame();
		FWorld world = Fight();
		FSquad castle = FindSquad(world.HumanPlayer, "RealmCastle");
		int brutes = world.AIPlayer.Squads.FindAll(s => s.Type.Name == "BruteSquad").Count;
		bool trained = false;
		bool attacked = false;
		for (int i = 0; i < 4000 && !world.Over; i += 30)
		{
			Player.Run("frames 30");
			trained |= world.AIPlayer.Squads.FindAll(s => s.Type.Name == "BruteSquad").Count > brutes;
			attacked |= world.AIPlayer.Squads.Exists(s => s.AI.GetControlAction() != null && s.AI.GetControlAction().TargetSquad == castle);
		}
		Assert.True(trained, "the spire trained no brutes");
		Assert.True(attacked, "no army went for the castle");
		Assert.Equal(FWorld.OverStates.Lose, world.GameFinishState);

		string screen = GameOverPage();
		Assert.Contains("text=\"Defeat\"", screen);
		Assert.Contains("The Corrupted hold Greenfield. Regroup and try again.", screen);
		Assert.Equal(0, FApp.PlayerData.GetLevelInfo("Town001").Wins);
		Assert.Equal(1, FApp.PlayerData.GetLevelInfo("Town001").Attempts);
		Player.Tap("GameOverContinue");
		RunUntil(() => FApp.HUD.TopPage == FApp.HUD.PageMetaMap && FApp.World == null, 600);
		Player.Home();
	}

	[Fact]
	public void PauseFreezesTheBattleOpensOptionsResumesAndQuitsToTheMap()
	{
		OpenTown001PreGame();
		FWorld world = Fight();
		Player.Tap("PauseButton");
		Assert.Same(FApp.HUD.PagePause, FApp.HUD.TopPage);
		Assert.True(world.Paused);
		float time = world.GameTime;
		Player.Run("frames 120");
		Assert.Equal(time, world.GameTime);

		Player.Tap("Options");
		Assert.Same(FApp.HUD.PageOptions, FApp.HUD.TopPage);
		Player.Tap("BackButton");
		Assert.Same(FApp.HUD.PagePause, FApp.HUD.TopPage);
		Assert.True(world.Paused);

		Player.Tap("Resume");
		Player.Run("frames 60");
		Assert.False(world.Paused);
		Assert.True(world.GameTime > time);

		// quit: no, then yes: the attempt counts as no win and the world is gone
		Player.Tap("PauseButton");
		Player.Tap("MainMenu");
		Player.Tap("Button1");
		Assert.Same(FApp.HUD.PagePause, FApp.HUD.TopPage);
		Assert.NotNull(FApp.World);
		Player.Tap("MainMenu");
		Player.Tap("Button0");
		RunUntil(() => FApp.HUD.TopPage == FApp.HUD.PageMetaMap && FApp.World == null, 600);
		Assert.Equal(FWorld.OverStates.Quit, world.GameFinishState);
		Assert.Equal(1, FApp.PlayerData.GetLevelInfo("Town001").Attempts);
		Assert.Equal(0, FApp.PlayerData.GetLevelInfo("Town001").Wins);
		Player.Home();
	}
}
