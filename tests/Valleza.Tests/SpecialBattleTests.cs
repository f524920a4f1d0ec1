using System;
using Valleza.Shared.Data;
using Xunit;

// FVP against another player's battleground, repel or ransom an occupier, the battleground editor,
// story popups and the comic before a level.
public class SpecialBattleTests
{
	// a fresh profile (the debug page's reset keeping purchases), then the world map
	static void StartOnWorldMap()
	{
		Player.Home();
		FApp.PlayerData.ClearAllExceptPurchases(false);
		Player.Tap("PlayButton", 90);
		Assert.Same(FApp.HUD.PageMetaMap, FApp.HUD.TopPage);
	}

	// back to the main menu, the profile fresh again for the tests that follow
	static void Finish()
	{
		Player.Home();
		FApp.PlayerData.ClearAllExceptPurchases(false);
	}

	// pause -> quit -> yes: back on the world map with no battle
	static void QuitBattle()
	{
		Player.Tap("PauseButton");
		Player.Tap("MainMenu");
		Player.Tap("Button0", 120);
		Assert.Same(FApp.HUD.PageMetaMap, FApp.HUD.TopPage);
		Assert.Null(FApp.World);
	}

	/// <summary>
	/// from the pre-game page into the battle; the game page must be on top afterwards
	/// </summary>
	static void PlayFromPreGame()
	{
		Assert.Same(FApp.HUD.PagePreGame, FApp.HUD.TopPage);
		// with no valid card equipped the swordsman is equipped first, so the battle starts with
		// at least one hero
		if (FApp.HUD.PagePreGame.HumanPlayer.GetNumValidEquippedCards() == 0)
		{
			Player.Tap("ButtonSwordsman");
		}
		Player.Tap("PlayButton", 120);
		Assert.Same(FApp.HUD.PageGame, FApp.HUD.TopPage);
	}

	[Fact]
	public void FvpBoatOffersAnOpponentAndStartsAnFvpBattle()
	{
		StartOnWorldMap();
		Player.Tap("MapTerritoryTown021");
		Assert.Contains("text=\"You must be online to sail against a rival.\"", Player.Screen);
		Assert.Same(FApp.HUD.PageMetaMap, FApp.HUD.TopPage);

		// offline the picker (as the boat pushes it online) offers a training opponent; a new one costs gold
		FApp.HUD.PageFVPPreGame.LevelName = "Town021";
		Player.Show(FApp.HUD.PageFVPPreGame);
		Assert.Contains("FFakeOpponent", Player.Screen);
		int gold = FApp.PlayerData.Gold;
		Player.Tap("DiffOpponentsButton");
		// a new opponent costs exactly NewOpponentCost and still shows the training opponent
		Assert.Equal(gold - FApp.PlayerVariables.NewOpponentCost, FApp.PlayerData.Gold);
		Assert.Contains("FFakeOpponent", Player.Screen);

		Player.Tap("PlayButton", 150);
		Assert.Equal(FWorld.MapSubtype.FVP, FApp.World.MapType);
		Assert.Equal("Town021", FApp.PlayerData.BoatFVPLevel);
		PlayFromPreGame();
		Assert.Contains("ArcherTowerTop", Player.Screen);
		QuitBattle();
		Finish();
	}

	[Fact]
	public void NewOpponentNeedsGoldAndFvpResultsCountApartFromOwnership()
	{
		StartOnWorldMap();
		// all gold spent leaves 0, and the refusal below must leave it at 0
		FApp.PlayerData.SpendResource("Gold", FApp.PlayerData.Gold);
		FApp.HUD.PageFVPPreGame.LevelName = "Town021";
		Player.Show(FApp.HUD.PageFVPPreGame);
		Player.Tap("DiffOpponentsButton");
		Assert.Contains("text=\"You do not have enough gold to find a new opponent.\"", Player.Screen);
		Assert.Equal(0, FApp.PlayerData.Gold);
		// the picker is popped so the level attempts below run with the world map on top
		FApp.HUD.PopPage(FApp.HUD.PageFVPPreGame);

		// an FVP win counts apart and owns nothing; a repel, won or lost, gives the battleground back: its destroyed
		// towers stay placed, destroyed placements that are no tower (mercenaries, unknown defenses) are gone
		FLevelInfo boat = FApp.PlayerData.GetLevelInfo("Town021");
		FApp.PlayerData.AddLevelAttempt("Town021", FWorld.MapSubtype.FVP, true);
		Assert.Equal(1, boat.FVPWins);
		Assert.Equal(0, boat.Wins);
		Assert.False(boat.Owned);

		FLevelInfo battleground = FApp.PlayerData.GetLevelInfo("Battleground01");
		// the next territory state must come out occupied, otherwise a repel has nothing to give
		// back
		Assert.True(FApp.PlayerData.TestNextTerritoryState(FApp.CampaignManager.GetLevel("Battleground01")));
		Assert.True(battleground.Occupied);
		BattlegroundPlacement tower = new BattlegroundPlacement { GUID = "t1", DefenseName = "ArcherTower" };
		BattlegroundPlacement merc = new BattlegroundPlacement { GUID = "m1", DefenseName = "NoSuchDefense" };
		battleground.Defenses.Add(tower);
		battleground.Defenses.Add(merc);
		// both placements are in Defenses and in DestroyedDefenses; after the repel only the
		// tower's "t1" remains
		battleground.DestroyedDefenses.Add(tower);
		battleground.DestroyedDefenses.Add(merc);
		// a lost repel (false) still makes the battleground owned
		FApp.PlayerData.AddLevelAttempt("Battleground01", FWorld.MapSubtype.Repel, false);
		Assert.True(battleground.Owned);
		Assert.Equal(new[] { "t1" }, battleground.Defenses.ConvertAll(d => d.GUID));
		Finish();
	}

	// the player comes back to the world map some days later
	static void DaysLaterOnTheWorldMap(int days)
	{
		Player.Home();
		// days count from the real clock, not from the last call, so a later call with 2 is one
		// day past a call with 1
		FApp.UtcNow = DateTime.UtcNow.AddDays(days);
		Player.Tap("PlayButton", 90);
		Assert.Same(FApp.HUD.PageMetaMap, FApp.HUD.TopPage);
	}

	[Fact]
	public void OccupiedBattlegroundIsRepelledOrRansomed()
	{
		StartOnWorldMap();
		FLevelInfo info = FApp.PlayerData.GetLevelInfo("Battleground01");
		// a 10 second gap between occupations makes a day's jump occupy the battleground; the
		// finally sets int.MaxValue again for the tests that follow
		FPlayerData.DefaultSecondsBetweenOccupations = 10;
		try
		{
			DaysLaterOnTheWorldMap(1);
			Assert.True(info.Occupied);
			Player.Tap("MapTerritoryBattleground01");
			Assert.Contains("\"Ransom\"", Player.Screen);
			// the popup's action starts a repel battle even while Ransom is offered
			Player.Tap("LevelPopupAction", 240);
			Assert.Equal(FWorld.MapSubtype.Repel, FApp.World.MapType);
			PlayFromPreGame();
			QuitBattle();
			// quitting the repel still gives the battleground back
			Assert.True(info.Owned);

			DaysLaterOnTheWorldMap(2);
			Assert.True(info.Occupied);
			Player.Tap("MapTerritoryBattleground01");
			// ransom owns it without a battle and the Ransom button goes away
			Player.Tap("Ransom");
			Assert.True(info.Owned);
			Assert.DoesNotContain("\"Ransom\"", Player.Screen);
		}
		finally
		{
			FPlayerData.DefaultSecondsBetweenOccupations = int.MaxValue;
			FApp.UtcNow = DateTime.UtcNow;
		}
		Finish();
	}

	[Fact]
	public void BattlegroundEditorPlacesUpgradesSellsAndSaves()
	{
		StartOnWorldMap();
		FLevelInfo info = FApp.PlayerData.GetLevelInfo("Battleground01");
		Player.Tap("MapTerritoryBattleground01");
		Player.Tap("Edit", 240);
		Assert.Same(FApp.HUD.PageBattlegroundEditor, FApp.HUD.TopPage);
		Assert.Equal(FWorld.MapSubtype.BattlegroundEdit, FApp.World.MapType);

		// a tower from the store: placed, then confirmed for its gold and saved
		int gold = FApp.PlayerData.Gold;
		Player.Tap("BattlegroundStoreButton");
		Player.Tap("TabTowers");
		Player.Tap("BuyArcher Tower", 60);
		Player.Tap("ConfirmButton");
		// the gold leaves only at confirm, 200 for the archer tower
		Assert.Equal(gold - 200, FApp.PlayerData.Gold);
		Assert.Single(info.Defenses);

		// still being built: the upgrade button offers to finish it for gems
		int gems = FApp.PlayerData.Gems;
		// a placement's node is its squad's LogName followed by "UINode"
		Player.Tap(FApp.World.BattlegroundPlacements[0].Squad.LogName + "UINode");
		Player.Tap("UpgradeButton");
		Player.Tap("Button0", 60);
		Assert.True(FApp.PlayerData.Gems < gems);
		Assert.False(FApp.World.BattlegroundPlacements[0].IsUnderConstruction);

		// the tower sold, then a hero from the store; leaving saves
		Player.Tap(FApp.World.BattlegroundPlacements[0].Squad.LogName + "UINode");
		Player.Tap("SellButton");
		Assert.DoesNotContain("ArcherTowerTop", Player.Screen);
		Player.Tap("BattlegroundStoreButton");
		Player.Tap("TabHeroes");
		Player.Tap("BuySwordsman", 60);
		Player.Tap("ConfirmButton");
		Assert.Contains("1 of 1 heroes placed", Player.Screen);
		Player.Tap("BackButton", 240);
		Assert.Same(FApp.HUD.PageMetaMap, FApp.HUD.TopPage);
		// the sold tower left Defenses; the hero is kept on its card as BattlegroundDeployment
		// instead
		Assert.Empty(info.Defenses);
		Assert.Equal("Battleground01", FApp.PlayerData.GetCard("Swordsman").BattlegroundDeployment);

		// the saved hero is there again, and sold it leaves the battleground
		Player.Tap("MapTerritoryBattleground01");
		Player.Tap("Edit", 240);
		Assert.Contains("1 of 1 heroes placed", Player.Screen);
		Player.Tap(FApp.World.BattlegroundPlacements[0].Squad.LogName + "UINode");
		Player.Tap("SellButton");
		Player.Tap("BackButton", 240);
		// selling the hero and leaving clears the card's deployment
		Assert.Null(FApp.PlayerData.GetCard("Swordsman").BattlegroundDeployment);
		Finish();
	}

	[Fact]
	public void EditorConfirmWithoutGoldOffersGemsAndCancelRemovesThePlacement()
	{
		StartOnWorldMap();
		Player.Tap("MapTerritoryBattleground01");
		Player.Tap("Edit", 240);
		FApp.PlayerData.SpendResource("Gold", FApp.PlayerData.Gold);
		Player.Tap("BattlegroundStoreButton");
		Player.Tap("TabTowers");
		Player.Tap("BuyArcher Tower", 60);
		Player.Tap("ConfirmButton");
		Assert.Contains("FPageOkDialog", Player.Screen);
		// Button1 declines the gems, which takes the unpaid placement off the world and the saved
		// defenses
		Player.Tap("Button1");
		Assert.Empty(FApp.World.BattlegroundPlacements);
		Assert.Empty(FApp.PlayerData.GetLevelInfo("Battleground01").Defenses);
		Player.Tap("BackButton", 240);
		Finish();
	}

	[Fact]
	public void StoryPopupThenComicBeforeTheLevel()
	{
		Player.Home();
		FApp.PlayerData.ClearAllExceptPurchases(false);
		// Town001 won, as the game over applies a win: the story level opens and wants its story told
		FApp.PlayerData.AddLevelAttempt("Town001", FWorld.MapSubtype.None, true);
		// the attempt alone does not open the story level; the win effects must be applied too
		FApp.CampaignManager.GetLevel("Town001").ApplyWinEffects(FApp.PlayerData);
		Player.Tap("PlayButton", 90);
		Player.Tap("MapTerritoryStory001", 60);
		Assert.Same(FApp.HUD.PageStoryPopup, FApp.HUD.TopPage);
		Assert.Contains("Raiders have camped on the old road", Player.Screen);
		// a tap at this point moves the popup on; the frames let the next text appear
		Player.Run("tap 1024 400");
		Player.Run("frames 60");
		Assert.Contains("Break their camp", Player.Screen);
		Player.Run("tap 1024 400");
		Player.Run("frames 90");
		Assert.False(FApp.HUD.PageStoryPopup.On);

		Player.Tap("MapTerritoryStory001");
		Player.Tap("LevelPopupAction", 240);
		// the comic comes before the game page
		Assert.Same(FApp.HUD.PageComic, FApp.HUD.TopPage);
		Assert.Contains("ComicStory001.png", Player.Screen);
		Player.Tap("ComicCloseButton", 240);
		Assert.Same(FApp.HUD.PageGame, FApp.HUD.TopPage);
		Assert.Equal("Story001", FApp.World.CampaignLevel.AlternateKey);
		QuitBattle();
		Finish();
	}
}
