/*
 * Drives the world map as a player would: static helpers reset the player, grant territories and
 * buildings directly in PlayerData and open the map from the main menu, then Player taps named
 * nodes and the tests check Player.Screen text, the top page and the numbers in PlayerData. Player
 * state is shared between tests, so every test but the first ends with Reset in finally. The gold
 * and gem figures rest on the fresh player Reset leaves: 500 gold, as asserted, and 50 gems, as
 * spends of 1 and 20 leaving 49 and 30 show.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The world map: territories and their buildings, tapped as a player taps them.
public class WorldMapTests
{
	// a territory won the way a won battle wins it; with a building, the building stands at level 1
	static FLevelInfo Own(string levelName, string building = null)
	{
		FApp.PlayerData.AddLevelAttempt(levelName, FWorld.MapSubtype.None, true);
		FApp.CampaignManager.GetLevel(levelName).ApplyWinEffects(FApp.PlayerData);
		FLevelInfo info = FApp.PlayerData.GetLevelInfo(levelName);
		if (building != null)
		{
			info.AggregateBuildableType = building;
			// BuildableLevel counts from 0 and is shown as level 1: after one upgrade it is 1 and
			// the screen reads "level 2".
			info.BuildableLevel = 0;
			// Building is the finished state: a gem skip turns UnderConstruction into it, and a
			// hut in this state supplies the free architect that other tests need.
			info.UpgradeState = FLevelInfo.LevelUpgradeState.Building;
			info.UpgradeTimer = FApp.UtcNow;
		}
		return info;
	}

	// the castle on Town001, a villager hut on Town002 and Town003 won, with the given building on it
	static FLevelInfo OwnKingdom(string buildingOnTown003)
	{
		// OwnKingdom resets first, so callers need no Reset of their own.
		Reset();
		Own("Town001");
		Own("Town002", "VillagerHut");
		return Own("Town003", buildingOnTown003);
	}

	static void OpenMap()
	{
		Player.Tap("PlayButton", 120);
		// Fails here when the tap did not reach the map.
		Assert.Same(FApp.HUD.PageMetaMap, FApp.HUD.TopPage);
	}

	// a fresh player back at the main menu, as the debug options' reset leaves one
	static void Reset()
	{
		Player.Home();
		FApp.PlayerData.ClearAllExceptPurchases(false);
		Player.Run("frames 10");
	}

	static void AssertOnScreen(string text)
	{
		// Player.Screen lists nodes with their names, positions and text attributes, so checks
		// look for text="..." fragments.
		Assert.Contains(text, Player.Screen);
	}

	[Fact]
	public void TheMapShowsRegionsTerritoriesResourcesAndTheCastleAndMedalsDialogs()
	{
		Reset();
		OpenMap();
		string screen = Player.Screen;
		// The region node must appear exactly once.
		Assert.Single(Regex.Matches(screen, "FMapRegion \"MapRegionValley\""));
		Assert.Contains("FMapTerritory \"MapTerritoryTown001\"", screen);
		Assert.Contains("FMapTerritory \"MapTerritoryTown003\"", screen);
		// [^\n]* keeps the match on the gold label's own line.
		Assert.Matches("ResourceBarGoldText\" at [^\\n]* text=\"" + FApp.PlayerData.Gold + "\"", screen);
		Player.Tap("Level", 60);
		AssertOnScreen("text=\"Castle level 1\"");
		// Button0 closes the dialog.
		Player.Tap("Button0", 60);
		Player.Tap("MedalsBG", 60);
		AssertOnScreen("text=\"You have " + FApp.PlayerData.GetResourceAmount("Medals") + " medals. Win battles to earn more.\"");
		Player.Tap("Button0", 60);
		Assert.Same(FApp.HUD.PageMetaMap, FApp.HUD.TopPage);
		Player.Tap("BackButton", 60);
		Assert.Same(FApp.HUD.PageMainMenu, FApp.HUD.TopPage);
	}

	[Fact]
	public void TappingABuildingOpensItsOptionsAndItsDetailPage()
	{
		try
		{
			Reset();
			Own("Town001");
			OpenMap();
			Player.Tap("MapTerritoryTown001", 60);
			AssertOnScreen("text=\"Castle, level 1\"");
			Player.Tap("InfoButton", 60);
			Assert.Same(FApp.HUD.PageBuildingDetail, FApp.HUD.TopPage);
			AssertOnScreen("text=\"The heart of your kingdom.\"");
			// A tap at 100,100, away from the page content, closes the detail page and the map is
			// on top again.
			Player.Run("tap 100 100");
			Player.Run("frames 60");
			Assert.Same(FApp.HUD.PageMetaMap, FApp.HUD.TopPage);
		}
		finally
		{
			Reset();
		}
	}

	[Fact]
	public void AnEmptySiteBuildsAHutForGoldButNothingElseWithoutAFreeArchitect()
	{
		try
		{
			Reset();
			Own("Town001");
			FLevelInfo site = Own("Town002");
			OpenMap();
			Player.Tap("MapTerritoryTown002", 90);
			Assert.Same(FApp.HUD.PageBuilderStore, FApp.HUD.TopPage);
			// No hut is owned yet, so no architect is free: the gold mine is refused and gold
			// stays at 500.
			Player.Tap("BuyBuildable.GoldMine", 60);
			AssertOnScreen("text=\"All architects are busy: build a villager hut or finish a building first.\"");
			Assert.Equal(500, FApp.PlayerData.Gold);
			// A hut needs no free architect and costs 100 gold: 500 becomes 400.
			Player.Tap("BuyBuildable.VillagerHut", 90);
			Assert.Same(FApp.HUD.PageMetaMap, FApp.HUD.TopPage);
			Assert.Equal(400, FApp.PlayerData.Gold);
			Assert.Equal("VillagerHut", site.AggregateBuildableType);
			Assert.Equal(FLevelInfo.LevelUpgradeState.UnderConstruction, site.UpgradeState);
			AssertOnScreen("text=\"30s\"");
		}
		finally
		{
			Reset();
		}
	}

	[Fact]
	public void WithTooLittleGoldTheJITDialogPaysTheRestInGems()
	{
		try
		{
			FLevelInfo site = OwnKingdom(null);
			// 500 - 350 leaves 150; the mine costs 200, hence "50 more Gold", which 1 gem pays
			// for: gold goes to 0 and gems from 50 to 49.
			FApp.PlayerData.SpendResource("Gold", 350);
			OpenMap();
			// The finished hut on Town002 frees an architect, which the empty-site test lacked.
			Player.Tap("MapTerritoryTown003", 90);
			Player.Tap("BuyBuildable.GoldMine", 60);
			AssertOnScreen("text=\"You need 50 more Gold. Pay for it with gems?\"");
			Player.Tap("Button0", 60);
			Assert.Equal(0, FApp.PlayerData.Gold);
			Assert.Equal(49, FApp.PlayerData.Gems);
			Assert.Equal("GoldMine", site.AggregateBuildableType);
			Assert.Equal(FLevelInfo.LevelUpgradeState.UnderConstruction, site.UpgradeState);
		}
		finally
		{
			Reset();
		}
	}

	[Fact]
	public void AHutIsUpgradedFromItsUpgradePage()
	{
		try
		{
			Reset();
			Own("Town001");
			FLevelInfo hut = Own("Town002", "VillagerHut");
			OpenMap();
			Player.Tap("MapTerritoryTown002", 60);
			Player.Tap("UpgradeButton", 60);
			Assert.Same(FApp.HUD.PageBuildingUpgrade, FApp.HUD.TopPage);
			AssertOnScreen("text=\"Upgrade to level 2\"");
			// 500 becomes 200, so level 2 costs 300 gold.
			Player.Tap("buy", 60);
			Assert.Equal(200, FApp.PlayerData.Gold);
			Assert.Equal(1, hut.BuildableLevel);
			Assert.Equal(FLevelInfo.LevelUpgradeState.UnderConstruction, hut.UpgradeState);
			AssertOnScreen("text=\"Villager hut, level 2\"");
		}
		finally
		{
			Reset();
		}
	}

	[Fact]
	public void AnUpgradeWhoseRequirementsAreNotMetIsRefused()
	{
		try
		{
			Reset();
			FLevelInfo castle = Own("Town001");
			Own("Town002", "VillagerHut");
			OpenMap();
			Player.Tap("MapTerritoryTown001", 60);
			Player.Tap("UpgradeButton", 60);
			// The refusal leaves the map on top, the castle at level 0 in Building and gold at
			// 500.
			Assert.Same(FApp.HUD.PageMetaMap, FApp.HUD.TopPage);
			AssertOnScreen("text=\"Requirements not met\"");
			AssertOnScreen("Requires player level 2.");
			Assert.Equal(0, castle.BuildableLevel);
			Assert.Equal(FLevelInfo.LevelUpgradeState.Building, castle.UpgradeState);
			Assert.Equal(500, FApp.PlayerData.Gold);
		}
		finally
		{
			Reset();
		}
	}

	[Fact]
	public void GemsSkipABuildTimerAndTheHutGivesAnArchitect()
	{
		try
		{
			Reset();
			Own("Town001");
			FLevelInfo site = Own("Town002");
			OpenMap();
			// With no hut there is no architects counter yet.
			Assert.DoesNotContain("ArchitectsBG", Player.Screen);
			Player.Tap("MapTerritoryTown002", 90);
			Player.Tap("BuyBuildable.VillagerHut", 90);
			Player.Tap("GemSkipButton", 60);
			// Skipping this timer costs 1 gem.
			Assert.Matches("\"gemskip\" at [^\\n]* text=\"1\"", Player.Screen);
			Player.Tap("gemskip", 60);
			Assert.Equal(49, FApp.PlayerData.Gems);
			Assert.Equal(FLevelInfo.LevelUpgradeState.Building, site.UpgradeState);
			// The finished hut shows as 0 busy of 1 architect.
			Assert.Matches("\"ArchitectsBG\" at [^\\n]* text=\"0 / 1\"", Player.Screen);
			Player.Tap("ArchitectsBG", 60);
			AssertOnScreen("text=\"Free architects: 1. Busy architects: 0. Each villager hut houses one architect.\"");
			Player.Tap("Button0", 60);
		}
		finally
		{
			Reset();
		}
	}

	[Fact]
	public void GemsSendTheBoatOutBeforeItHasRecharged()
	{
		try
		{
			Reset();
			OpenMap();
			FLevelInfo boat = FApp.PlayerData.GetLevelInfo("Town021");
			// Ten minutes back, short of the recharge time, so the gem offer appears instead of
			// the boat leaving.
			boat.UpgradeTimer = FApp.UtcNow.AddMinutes(-10);
			Player.Tap("MapTerritoryTown021", 60);
			AssertOnScreen("text=\"Your boat is still on its way back. Send it out now for 20 gems?\"");
			Player.Tap("Button0", 60);
			Assert.Equal(30, FApp.PlayerData.Gems);
			// Paying sets the timer back by at least the recharge time and takes 20 gems: 50
			// becomes 30.
			Assert.True((FApp.UtcNow - boat.UpgradeTimer).TotalSeconds >= FApp.PlayerVariables.FVPBoatRechargeTime);
		}
		finally
		{
			Reset();
		}
	}

	[Fact]
	public void AGoldMineIsCollectedUpToItsCapacity()
	{
		try
		{
			OwnKingdom("GoldMine");
			FApp.PlayerData.FastForwardByTime(new TimeSpan(1, 0, 0));
			OpenMap();
			Player.Tap("MapTerritoryTown003", 60);
			Player.Tap("CollectButton", 60);
			// An hour of output adds 100: 500 becomes 600.
			Assert.Equal(600, FApp.PlayerData.Gold);

			// a day's gold is more than the mine holds: a tap on the full mine collects its capacity
			FApp.PlayerData.SpendResource("Gold", 600);
			FApp.PlayerData.FastForwardByTime(new TimeSpan(1, 0, 0, 0));
			Player.Tap("MapTerritoryTown003", 60);
			// From 0 the tap brings gold to 500, the mine's capacity; a full mine collects on the
			// tap alone, with no CollectButton.
			Assert.Equal(500, FApp.PlayerData.Gold);
		}
		finally
		{
			Reset();
		}
	}

	[Fact]
	public void AFullBlacksmithIsCollectedByTappingIt()
	{
		try
		{
			// the smith's loot is drawn from the territory's seed, which a loaded save or the server gives it
			OwnKingdom("InventoryFactory").GUID = Guid.NewGuid().ToString();
			FApp.PlayerData.FastForwardByTime(new TimeSpan(1, 0, 0));
			OpenMap();
			Player.Tap("MapTerritoryTown003", 60);
			int recipes = FApp.PlayerData.Inventory.Values.Sum();
			Assert.InRange(recipes, 5, 10);
			// The full smith collects on the tap rather than opening its options popup.
			Assert.DoesNotContain("FMiniOptionsPopup", Player.Screen);
		}
		finally
		{
			Reset();
		}
	}

	[Fact]
	public void ABlacksmithSellsForHalfItsCostButTheLastHutDoesNot()
	{
		try
		{
			FLevelInfo smith = OwnKingdom("InventoryFactory");
			OpenMap();
			Player.Tap("MapTerritoryTown002", 60);
			Player.Tap("SellButton", 60);
			// Town002 holds the only hut, so it cannot be sold and stays a VillagerHut.
			AssertOnScreen("text=\"You cannot sell this Villager hut.\"");
			Player.Tap("Button0", 60);
			Assert.Equal("VillagerHut", FApp.PlayerData.GetLevelInfo("Town002").AggregateBuildableType);
			Player.Tap("MapTerritoryTown003", 60);
			Player.Tap("SellButton", 60);
			AssertOnScreen("text=\"Sell Blacksmith, level 1 for 150 gold?\"");
			Player.Tap("Button0", 60);
			// 500 + 150 = 650, half of a 300 gold cost.
			Assert.Equal(650, FApp.PlayerData.Gold);
			Assert.Equal(string.Empty, smith.AggregateBuildableType);
			// Selling empties the site: no type and state None.
			Assert.Equal(FLevelInfo.LevelUpgradeState.None, smith.UpgradeState);
		}
		finally
		{
			Reset();
		}
	}

	[Fact]
	public void AFoundryStartsAWorkOrderOnlyWithItsIngredients()
	{
		try
		{
			FLevelInfo foundry = OwnKingdom("InventoryRefinery");
			FApp.PlayerData.HandleGainRecipe("IronOre", 1);
			OpenMap();
			Player.Tap("MapTerritoryTown003", 60);
			Player.Tap("RefineryButton", 60);
			Assert.Same(FApp.HUD.PageWorkOrderStore, FApp.HUD.TopPage);
			AssertOnScreen("text=\"Steel bar\"");
			Player.Tap("Craft", 60);
			// One IronOre is not enough, so no work order starts.
			Assert.Equal(0, foundry.GetWorkOrderCount());
			FApp.PlayerData.HandleGainRecipe("IronOre", 1);
			Player.Tap("Craft", 60);
			Assert.Equal(1, foundry.GetWorkOrderCount());
			// The second ore makes the craft work, and both are used, so the key leaves the
			// inventory.
			Assert.False(FApp.PlayerData.Inventory.ContainsKey("IronOre"));
			Assert.Same(FApp.HUD.PageMetaMap, FApp.HUD.TopPage);
			// The new work order shows a 1m timer.
			AssertOnScreen("text=\"1m\"");
		}
		finally
		{
			Reset();
		}
	}
}
