/*
 * Drives inventory, crafting, hero recruiting and levelling, consumable hero cards and the pregame
 * deck by tapping through the screens, as a user would, through the Player helper. Every test runs
 * inside AsNewPlayer, which starts at the main menu on a throwaway profile and always goes back to
 * Default. The helpers Give and WinBattle set up state directly instead of playing for it. Each
 * test then checks two things: the printed screen, read by Shows, ShowsText and X, and the player
 * data (inventory, gold, gems, card levels and slots).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

// Inventory, crafting, heroes, consumable hero cards and the deck. Each test plays a new player of its own.
public class HeroesAndCraftingTests
{
	/// <summary>
	/// Home runs before switching profiles and again in the finally, so pages are popped while that
	/// profile is active. The finally makes the cleanup run even when an assertion inside job
	/// throws, so the next AddProfile("HeroesTest") never finds a leftover profile and Default is
	/// active again.
	/// </summary>
	static void AsNewPlayer(Action job)
	{
		Player.Home();
		FProfileManager.AddProfile("HeroesTest");
		FProfileManager.ActiveProfile = FProfileManager.Profiles["HeroesTest"];
		try
		{
			job();
		}
		finally
		{
			Player.Home();
			FProfileManager.ActiveProfile = FProfileManager.Profiles["Default"];
			FProfileManager.DeleteProfile("HeroesTest");
		}
	}

	static void Give(string recipe, int count)
	{
		// Goes through the same ApplyMatchLoot path as a battle's loot, passing only the recipe
		// dictionary; the first argument and the card dictionary are null.
		FApp.PlayerData.ApplyMatchLoot(new FMatchLootCollection(null, new Dictionary<string, int> { { recipe, count } }, null));
	}

	static int Count(string recipe)
	{
		return FApp.PlayerData.Inventory.Get(recipe);
	}

	// what FWorld.RegisterGame does with a won battle, then the world map's campaign check
	static void WinBattle(string levelName)
	{
		// DetermineResult works out the win loot into matchLoot, and ApplyResult then applies
		// both, so they must use the same context and matchLoot in this order.
		// CheckCampaignRequirements comes last so the campaign state that follows the win is
		// updated before the test goes on.
		FCampaignLevel level = FApp.CampaignManager.GetLevel(levelName);
		FLootContext context = new FLootContext(FApp.PlayerData.HumanPlayer);
		FMatchLootCollection matchLoot = new FMatchLootCollection();
		Dictionary<string, int> winLoot = FGameResultResolver.DetermineResult(context, level, FWorld.MapSubtype.Town, true, false, 1, null, matchLoot);
		FGameResultResolver.ApplyResult(context, level, FWorld.MapSubtype.Town, true, false, null, matchLoot, winLoot);
		FApp.PlayerData.CheckCampaignRequirements();
	}

	// a node of that name shows that text (the screen prints a new line as \n)
	static void Shows(string nodeName, string text)
	{
		// Both parts are regex-escaped. A real new line in the expected text becomes the two
		// characters backslash and n, because that is how the screen prints it. [^\n]* keeps the
		// match on the node's own line. Example: Shows("HeroAbility", "+20 hitpoints\n+2
		// damage\n") matches text="+20 hitpoints\n+2 damage\n" with literal backslashes.
		Assert.Matches("\"" + Regex.Escape(nodeName) + "\" at [^\n]* text=\"" + Regex.Escape(text.Replace("\n", "\\n")) + "\"", Player.Screen);
	}

	static void ShowsText(string text)
	{
		// A plain substring check: any node with exactly this text passes. No escaping is needed
		// because no regex is involved.
		Assert.Contains("text=\"" + text.Replace("\n", "\\n") + "\"", Player.Screen);
	}

	static float X(string nodeName)
	{
		// Reads the first coordinate of the first line for that node. Invariant culture parses the
		// dot the screen prints, whatever the machine's locale is.
		Match match = Regex.Match(Player.Screen, "\"" + nodeName + "\" at \\((-?[0-9.]+),");
		Assert.True(match.Success, "no node " + nodeName);
		return float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
	}

	static void ToPregame()
	{
		Player.Tap("PlayButton", 60);
		Player.Tap("MapTerritoryTown001", 60);
		// The larger frame count after LevelPopupAction gives the pregame page time to open before
		// the assertion.
		Player.Tap("LevelPopupAction", 300);
		Assert.Same(FApp.HUD.PagePreGame, FApp.HUD.TopPage);
	}

	// Ok on the stats page; a celebration still queued (by an earlier run that left it unfinished) plays on after it
	static void CloseStats()
	{
		Player.Tap("Ok", 60);
		// Each extra round taps the middle of the screen to move past the celebration, waits 120
		// frames, then presses Ok on the stats page that follows. Five rounds at most, so the
		// helper can't loop forever.
		for (int i = 0; i < 5 && FApp.HUD.TopPage == FApp.HUD.PageCelebrateHeroUpgrade; i++)
		{
			Player.Run("tap 1024 768");
			Player.Run("frames 120");
			Player.Tap("Ok", 60);
		}
	}

	static FCard Slot(int slot)
	{
		// Null means the slot is empty; DeckEquipsHeroesIntoOpenSlots relies on this.
		return FApp.HUD.PagePreGame.HumanPlayer.GetCardInSlot(slot);
	}

	[Fact]
	public void InventoryListsSortsAndSellsRecipes()
	{
		AsNewPlayer(() =>
		{
			// The win comes first, because selling only opens at the sell level (see the next
			// test).
			WinBattle("Town001");
			Give("IronOre", 1);
			Give("Leather", 4);
			int leather = Count("Leather");
			int gold = FApp.PlayerData.Gold;
			Player.Tap("PlayButton", 60);
			Player.Tap("Inventory", 60);
			// In the default order IronOre sits left of Leather; after sorting by count, Leather,
			// which has more, moves left.
			Assert.True(X("RecipeIconIronOre") < X("RecipeIconLeather"));
			Player.Tap("SortCountButton");
			Assert.True(X("RecipeIconLeather") < X("RecipeIconIronOre"));

			Player.Tap("RecipeIconLeather", 60);
			Assert.Same(FApp.HUD.PageRecipeDetails, FApp.HUD.TopPage);
			ShowsText("Tanned hide for straps and grips.");
			// One tap sells one Leather for one gold, and the count shown on the page follows.
			Player.Tap("SellButton");
			Assert.Equal(leather - 1, Count("Leather"));
			Assert.Equal(gold + 1, FApp.PlayerData.Gold);
			Shows("RecipeCount", (leather - 1).ToString());
		});
	}

	// selling waits for the level set in PlayerVariables, and ends when the last one is sold
	[Fact]
	public void SellingWaitsForTheSellLevelAndStopsWhenNoneAreLeft()
	{
		AsNewPlayer(() =>
		{
			Give("IronOre", 1);
			int gold = FApp.PlayerData.Gold;
			Player.Tap("PlayButton", 60);
			Player.Tap("Inventory", 60);
			Player.Tap("RecipeIconIronOre", 60);
			Player.Tap("SellButton");
			// Before any win the sell level isn't reached: the player sees Sell.CantYet, and both
			// the ore and the gold stay the same.
			ShowsText(FLoc.GetString("Sell.CantYet"));
			Assert.Equal(1, Count("IronOre"));
			Assert.Equal(gold, FApp.PlayerData.Gold);

			WinBattle("Town001");
			Player.Run("frames 200");
			gold = FApp.PlayerData.Gold;
			// The ore count is read after the win, since the win's loot can add ore. Then exactly
			// that many sells follow.
			int ore = Count("IronOre");
			for (int i = 0; i < ore; i++)
				Player.Tap("SellButton");
			// After the last sale the key is gone from the inventory, not just zero.
			Assert.False(FApp.PlayerData.Inventory.ContainsKey("IronOre"));
			Assert.Equal(gold + ore, FApp.PlayerData.Gold);
			// One more tap with none left shows Sell.NoneLeft and leaves the gold at gold + ore.
			Player.Tap("SellButton");
			ShowsText(FLoc.GetString("Sell.NoneLeft"));
			Assert.Equal(gold + ore, FApp.PlayerData.Gold);
		});
	}

	[Fact]
	public void CraftingMakesARecipeFromItsIngredients()
	{
		AsNewPlayer(() =>
		{
			// Exactly what one Sword takes: the asserts below show two IronOre and one Leather
			// used up.
			Give("IronOre", 2);
			Give("Leather", 1);
			Player.Tap("PlayButton", 60);
			Player.Tap("Inventory", 60);
			Player.Tap("RecipeIconIronOre", 60);
			Player.Tap("CraftingButton", 60);
			Assert.Same(FApp.HUD.PageCrafting, FApp.HUD.TopPage);
			Player.Tap("CraftSword");
			Assert.Equal(1, Count("Sword"));
			Assert.Equal(0, Count("IronOre"));
			Assert.Equal(0, Count("Leather"));
		});
	}

	// the page shows what uses the recipe picked in the inventory, and every ingredient is needed
	[Fact]
	public void CraftingListsWhatUsesTheRecipeAndNeedsEveryIngredient()
	{
		AsNewPlayer(() =>
		{
			Give("IronOre", 2);
			Player.Tap("PlayButton", 60);
			Player.Tap("Inventory", 60);
			Player.Tap("RecipeIconIronOre", 60);
			Player.Tap("CraftingButton", 60);
			// The title uses the recipe's visible name, "Iron ore", not its id.
			ShowsText(FLoc.Format("CraftingPage.RecipeTitle", "Iron ore"));
			string screen = Player.Screen;
			Assert.Contains("\"CraftSword\"", screen);
			// Only recipes that use the picked ingredient are listed, so Bow is absent.
			Assert.DoesNotContain("\"CraftBow\"", screen);

			Player.Tap("CraftSword");
			// With Leather missing the craft is refused, and nothing is consumed or made.
			ShowsText(FLoc.Format("CraftingPage.MissingIngredient", "Leather", "Sword"));
			Assert.Equal(2, Count("IronOre"));
			Assert.Equal(0, Count("Sword"));
		});
	}

	// a pack bought in the store is applied to the player, then FStoreListItem opens it
	[Fact]
	public void OpeningACraftingPackShowsItsContentsAndCelebratesANewHero()
	{
		AsNewPlayer(() =>
		{
			Player.Tap("PlayButton", 60);
			FMatchLootCollection pack = new FMatchLootCollection(null, new Dictionary<string, int> { { "IronOre", 2 }, { "Leather", 1 } },
				new Dictionary<FCard, int> { { FApp.CardManager.GetCard("Archer"), 1 } });
			// The pack is applied first; OpenPack only shows its contents.
			FApp.PlayerData.ApplyMatchLoot(pack);
			FApp.HUD.PageCraftingPackOpen.OpenPack(pack);
			Player.Run("frames 150");
			// The new hero's celebration is pushed above the pack page and has to be cleared
			// first.
			Assert.Same(FApp.HUD.PageCelebrateHeroUpgrade, FApp.HUD.TopPage);
			ShowsText(FLoc.GetString("YouveRecruited"));
			Player.Run("tap 1024 768");
			Player.Run("frames 120");
			CloseStats();

			Assert.Same(FApp.HUD.PageCraftingPackOpen, FApp.HUD.TopPage);
			string screen = Player.Screen;
			// Each unit gets its own icon, so two IronOre give two icons.
			Assert.Equal(2, Regex.Matches(screen, "\"RecipeIconIronOre\"").Count);
			Assert.Single(Regex.Matches(screen, "\"RecipeIconLeather\""));
			Assert.Contains("\"ButtonArcher\"", screen);
			Assert.True(FApp.PlayerData.IsCardUnlocked("Archer"));
			// A tap low on the screen closes the pack page and returns to the world map.
			Player.Run("tap 1024 1400");
			Player.Run("frames 60");
			Assert.Same(FApp.HUD.PageMetaMap, FApp.HUD.TopPage);
		});
	}

	[Fact]
	public void HeroesPageRecruitsAHeroWithGoldThenShowsItsStats()
	{
		AsNewPlayer(() =>
		{
			int gold = FApp.PlayerData.Gold;
			Player.Tap("PlayButton", 60);
			Player.Tap("DeckButton", 60);
			Assert.Same(FApp.HUD.PageHeroes, FApp.HUD.TopPage);
			Player.Tap("ButtonArcher");
			ShowsText("A sharp-eyed bowman who strikes from afar.");
			// Recruiting the Archer costs 150 gold, and the wait covers the celebration page that
			// follows.
			Player.Tap("HeroUpgradeButton", 150);
			Assert.True(FApp.PlayerData.IsCardUnlocked("Archer"));
			Assert.Equal(gold - 150, FApp.PlayerData.Gold);
			Assert.Same(FApp.HUD.PageCelebrateHeroUpgrade, FApp.HUD.TopPage);
			Shows("Description", "Archer");

			Player.Run("tap 1024 768");
			Player.Run("frames 120");
			Assert.Same(FApp.HUD.PageShowHeroStats, FApp.HUD.TopPage);
			ShowsText(FLoc.Format("LevelDescription", "1", "Archers who rain arrows from a distance."));
			CloseStats();
			Assert.Same(FApp.HUD.PageHeroes, FApp.HUD.TopPage);
		});
	}

	// recruiting needs the gold, levelling up an owned hero needs its recipes, and the last level is the end
	[Fact]
	public void RecruitingNeedsGoldAndLevellingUpNeedsRecipes()
	{
		AsNewPlayer(() =>
		{
			// Leaves exactly 100 gold, below the 150 the Archer costs in the previous test.
			FApp.PlayerData.SpendResource("Gold", FApp.PlayerData.Gold - 100);
			Player.Tap("PlayButton", 60);
			Player.Tap("DeckButton", 60);
			Player.Tap("ButtonArcher");
			Player.Tap("HeroUpgradeButton");
			ShowsText(FLoc.Format("StorePurchase.NotEnoughResource", FApp.ResourceManager.GetType(FApp.ResourceManager.ResourceIDs.Gold).VisibleName));
			Assert.False(FApp.PlayerData.IsCardUnlocked("Archer"));
			Assert.Equal(100, FApp.PlayerData.Gold);
			// Button0 dismisses the not-enough-gold dialog.
			Player.Tap("Button0");

			FCard swordsman = FApp.CardManager.GetCard("Swordsman");
			Player.Tap("ButtonSwordsman");
			// The Swordsman is already owned at level 1, so the page shows what level 2 adds.
			Shows("NextLevel", FLoc.Format("HeroesPage.NextLevelInfo", 2, "+20 hitpoints\n+2 damage\n"));
			Player.Tap("HeroUpgradeButton");
			ShowsText(FLoc.Format("HeroesPage.MissingIngredient", "Sword", "Swordsman"));
			Assert.Equal(1, swordsman.GetLevel(FApp.PlayerData.HumanPlayer));

			Give("Sword", 1);
			// Levelling uses up the Sword; the gold stays at 100.
			Player.Tap("HeroUpgradeButton", 150);
			Assert.Equal(2, swordsman.GetLevel(FApp.PlayerData.HumanPlayer));
			Assert.Equal(0, Count("Sword"));
			Assert.Equal(100, FApp.PlayerData.Gold);
			ShowsText(FLoc.Format("CardIsNow", "Swordsman"));
			Player.Run("tap 1024 768");
			Player.Run("frames 120");
			Shows("HeroAbility", "+20 hitpoints\n+2 damage\n");
			CloseStats();
			// Level 2 is the last. Another tap with a Sword in hand changes neither the level nor
			// the Sword count.
			Shows("NextLevel", FLoc.GetString("MaxLevel"));
			Give("Sword", 1);
			Player.Tap("HeroUpgradeButton", 60);
			Assert.Equal(2, swordsman.GetLevel(FApp.PlayerData.HumanPlayer));
			Assert.Equal(1, Count("Sword"));
		});
	}

	[Fact]
	public void BuyingAConsumableHeroCardSpendsGems()
	{
		AsNewPlayer(() =>
		{
			int gems = FApp.PlayerData.Gems;
			ToPregame();
			Player.Tap("ButtonMilitia");
			Player.Tap("BuyConsumable");
			// The Militia card costs 10 gems.
			ShowsText(FLoc.Format("BuyConsumableCard.Body", "Militia", 10));
			Player.Tap("Button0");
			Assert.Equal(gems - 10, FApp.PlayerData.Gems);
			// After the purchase, GetCardXP reads 2 for Militia.
			Assert.Equal(2, FApp.PlayerData.GetCardXP("Militia"));
			Player.Tap("BackButton", 120);
		});
	}

	// with none left, picking the card offers to buy one; the gems have to be there
	[Fact]
	public void AConsumableCardWithNoneLeftIsBoughtWhenPickedIfTheGemsAreThere()
	{
		AsNewPlayer(() =>
		{
			FCard militia = FApp.CardManager.GetCard("Militia");
			// Militia is equipped for Town001 while the player holds none, so entering the pregame
			// has to deal with an empty consumable.
			FApp.PlayerData.GetLevelInfo("Town001").SetEquippedCards("Realm", new Dictionary<int, FCard> { { 0, militia } });
			Assert.Equal(0, FApp.PlayerData.GetCardXP("Militia"));
			// Leaves 5 gems, below the price of 10.
			FApp.PlayerData.SpendResource("Gems", FApp.PlayerData.Gems - 5);
			ToPregame();

			Player.Tap("ButtonMilitia");
			// Button0 accepts the offer to buy. With 5 gems the purchase fails, so the gems and
			// count are unchanged and slot 0 stays empty.
			Player.Tap("Button0");
			Assert.Equal(5, FApp.PlayerData.Gems);
			Assert.Equal(0, FApp.PlayerData.GetCardXP("Militia"));
			Assert.Null(Slot(0));
			Player.Tap("BuyConsumable");
			ShowsText("Not Enough Gems");
			Player.Tap("Button0");

			// 5 + 20 = 25 gems; buying when picked takes 10, leaving 15. The card then lands in
			// slot 0 with a count of 1.
			FApp.PlayerData.EarnResource("Gems", 20);
			Player.Tap("ButtonMilitia");
			Player.Tap("Button0");
			Assert.Equal(15, FApp.PlayerData.Gems);
			Assert.Equal(1, FApp.PlayerData.GetCardXP("Militia"));
			Assert.Same(militia, Slot(0));
			Player.Tap("BackButton", 120);
		});
	}

	// heroes go into the open slots of the pregame deck and come out when their slot is tapped
	[Fact]
	public void DeckEquipsHeroesIntoOpenSlots()
	{
		AsNewPlayer(() =>
		{
			ToPregame();
			Assert.Equal("Realm", FApp.HUD.PagePreGame.GetHumanCiv().Name);
			// Only one slot is unlocked, so a second hero has nowhere to go and slot 1 stays
			// empty.
			Assert.Equal(1, FApp.PlayerData.NumCardSlotsUnlocked);
			Player.Tap("ButtonSwordsman");
			Assert.Same(FApp.CardManager.GetCard("Swordsman"), Slot(0));
			Player.Tap("ButtonMilitia");
			Assert.Same(FApp.CardManager.GetCard("Swordsman"), Slot(0));
			Assert.Null(Slot(1));

			// These screen coordinates are where slot 0 is drawn; tapping the filled slot takes
			// its hero out.
			Player.Run("tap 626 1204");
			Player.Run("frames 30");
			Assert.Null(Slot(0));
			Player.Tap("ButtonMilitia");
			Assert.Same(FApp.CardManager.GetCard("Militia"), Slot(0));
			Player.Tap("BackButton", 120);
		});
	}
}
