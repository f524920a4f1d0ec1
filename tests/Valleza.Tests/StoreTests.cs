/*
 * Drives the running game through xUnit facts that tap store and popup buttons, read the screen
 * dump, and then check resource amounts, analytics records and the top page. One GameServerFixture
 * is shared by every fact in the class, and the tests that need the server call its Online method
 * first. Helpers set a resource to an exact value, open the store on a tab, poll for a condition
 * and tap through the hero celebration. Player data, config and the console are global, so tests
 * save what they change and restore it in finally blocks, and most of them end on Player.Home so
 * the next fact starts from the main menu.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using ValviLix.Analytics;
using Xunit;

// The store (gems through the billing stand-in, gold and crafting packs for gems), the heroes store, restoring purchases.
public class StoreTests : IClassFixture<GameServerFixture>
{
	/// <summary>
	/// xUnit builds this fixture once for the whole class through IClassFixture; tests use it to go
	/// online and to reach its file directory and URI.
	/// </summary>
	readonly GameServerFixture mServer;

	public StoreTests(GameServerFixture server)
	{
		mServer = server;
	}

	static int Amount(string resource)
	{
		return FApp.PlayerData.GetResourceAmount(resource);
	}

	/// <summary>
	/// Spends or earns only the difference, so it works from any starting amount: 80 gems set to 50
	/// spends 30, 20 set to 50 earns 30, and 50 set to 50 does nothing.
	/// </summary>
	static void SetAmount(string resource, int amount)
	{
		int have = Amount(resource);
		if (have > amount)
			FApp.PlayerData.SpendResource(resource, have - amount);
		else if (have < amount)
			FApp.PlayerData.EarnResource(resource, amount - have);
		// Fails right away if spending or earning did not land exactly on the requested value, so
		// every later assert rests on a known amount.
		Assert.Equal(amount, Amount(resource));
	}

	// the store as the game's callers open it (the "not enough gems" dialogs open it on the Gems tab)
	static void OpenStore(string tab)
	{
		// Going Home first means the store is pushed from the main menu rather than over a page an
		// earlier test left open.
		Player.Home();
		FApp.HUD.PageStore.OpenToTab(tab);
		Player.Run("frames 60");
		Assert.Same(FApp.HUD.PageStore, FApp.HUD.TopPage);
	}

	static IAnalyticsRecord LastRecord(string name)
	{
		// FindLast takes the newest record of that name, because earlier facts in the same run
		// leave their records in the shared list.
		IAnalyticsRecord record = AnalyticsService.Records.FindLast(r => r.RecordName == name);
		Assert.True(record != null, "no analytics record " + name);
		return record;
	}

	// the celebration plays on to the stats page, as a user taps through it
	static void TapThroughCelebration()
	{
		// 150 frames let the celebration play, the tap at screen centre moves it on to the stats
		// page, and Ok closes that page.
		Player.Run("frames 150");
		Player.Run("tap 1024 768");
		Player.Run("frames 120");
		Player.Tap("Ok", 60);
	}

	static void RunUntil(Func<bool> condition)
	{
		// Until polls the condition, and on a timeout the failure message carries the whole screen
		// dump.
		Assert.True(GameServerFixture.Until(condition), "timed out:\n" + Player.Screen);
	}

	[Fact]
	public void BuyingGemsWithMoneyEndsInPurchaseFailed()
	{
		OpenStore("Gems");
		Assert.Contains("text=\"$0.99\"", Player.Screen);
		int gems = Amount("Gems");
		// No purchase has been readied, so the billing answers with a failure dialog and no gems
		// are credited.
		Player.Tap("ItemButtonGemsSmall");
		Assert.Contains("text=\"Purchase failed\"", Player.Screen);
		Player.Tap("Button0");
		Assert.Same(FApp.HUD.PageStore, FApp.HUD.TopPage);
		Assert.Equal(gems, Amount("Gems"));

		IAnalyticsRecord attempt = LastRecord("purchase_attempt");
		Assert.Equal("com.dordelin.valleza.gems100", attempt.Data["sku"]);
		// The attempt is still recorded, with its success flag at 0, and it is written to the
		// analytics log file as well.
		Assert.Equal(0, attempt.Data["attempt_did_succeed"]);
		Assert.Contains("purchase_attempt {", File.ReadAllText(AnalyticsService.LogPath));
		Player.Home();
	}

	[Fact]
	public void APaidGemPurchaseIsConsumedAndCredited()
	{
		OpenStore("Gems");
		int gems = Amount("Gems");
		// Readies one successful completion for this sku, and it must happen before the tap that
		// starts the purchase.
		GoogleIAB.TestCompletePurchase("com.dordelin.valleza.gems550");
		// Only one frame is run here; the purchase finishes asynchronously behind a WaitDialog, so
		// RunUntil waits for both the 550 gems and the dialog to go.
		Player.Tap("ItemButtonGemsLarge", 1);
		RunUntil(() => Amount("Gems") == gems + 550 && !Player.Screen.Contains("WaitDialog"));

		IAnalyticsRecord attempt = LastRecord("purchase_attempt");
		Assert.Equal("com.dordelin.valleza.gems550", attempt.Data["sku"]);
		Assert.Equal(1, attempt.Data["attempt_did_succeed"]);
		Assert.Equal(GoogleIAB.cTestSignature, attempt.Data["iap_receipt"]);

		// the store has nothing left to hand out: the next purchase is unpaid again
		Player.Tap("ItemButtonGemsLarge");
		// The completion readied above was used up by the first purchase, so this second tap fails
		// and the gem total stays at gems + 550.
		Assert.Contains("text=\"Purchase failed\"", Player.Screen);
		Assert.Equal(gems + 550, Amount("Gems"));
		Player.Home();
	}

	[Fact]
	public void GoldIsBoughtWithGems()
	{
		int max = FApp.PlayerData.GetResourceMax("Gold");
		// Integer percent of the vault: a max of 1000 gives 250, and the cost comes from the
		// resource manager so it can be matched against the dialog text.
		int quarter = max * 25 / 100;
		int cost = FApp.ResourceManager.GetGemCostForResource(FApp.ResourceManager.ResourceIDs.Gold, quarter);
		// At half the vault a quarter fits: 500 + 250 = 750, which is within 1000; the final gem
		// assert needs cost to be at most 50.
		SetAmount("Gold", max / 2);
		SetAmount("Gems", 50);
		// the Gold tab is reached by a tap on it, where the screen shows it
		OpenStore("Gems");
		Player.Tap("TabGold");
		Player.Tap("ItemButtonGoldQuarter");
		Assert.Contains("text=\"Buy " + quarter + " x Gold for " + cost + " gems?\"", Player.Screen);
		Player.Tap("Button0", 60);
		Assert.Equal(max / 2 + quarter, Amount("Gold"));
		Assert.Equal(50 - cost, Amount("Gems"));
		// A confirmed gold purchase closes the store.
		Assert.False(FApp.HUD.PageStore.On);
		Player.Home();
	}

	[Fact]
	public void GoldIsRefusedWhenTheVaultIsFullOrTooSmallAndShortGemsLeadToTheGemsTab()
	{
		int max = FApp.PlayerData.GetResourceMax("Gold");
		SetAmount("Gems", 50);

		// With the vault full, the fill button is refused outright.
		SetAmount("Gold", max);
		OpenStore("Gold");
		Player.Tap("ItemButtonGoldFill");
		Assert.Contains("text=\"Your Gold vault is full.\"", Player.Screen);

		// One below max leaves room for a single unit, so the quarter is refused as too large, and
		// the refusal appears as text rather than as an OkDialog.
		SetAmount("Gold", max - 1);
		OpenStore("Gold");
		Player.Tap("ItemButtonGoldQuarter");
		Assert.Contains("text=\"Your Gold vault cannot hold that much.\"", Player.Screen);
		Assert.DoesNotContain("OkDialog", Player.Screen);

		// With no gems even the one-unit fill is unaffordable; Button0 then switches the store to
		// the Gems tab, which shows because ItemButtonGemsSmall is on screen.
		SetAmount("Gems", 0);
		Player.Tap("ItemButtonGoldFill");
		Assert.Contains("text=\"Not enough gems\"", Player.Screen);
		Player.Tap("Button0", 60);
		Assert.Same(FApp.HUD.PageStore, FApp.HUD.TopPage);
		Assert.Contains("ItemButtonGemsSmall", Player.Screen);
		Assert.Equal(max - 1, Amount("Gold"));
		Player.Home();
	}

	[Fact]
	public void ACraftingPackIsPaidWithGemsAndOpenedFromTheServersAnswer()
	{
		// The pack's loot is rolled by the server, so the client has to be online before buying
		// it.
		mServer.Online();
		// The pack costs 50 gems, so 60 leaves exactly 10, which is too few for the second
		// purchase further down.
		SetAmount("Gems", 60);
		OpenStore("Crafting");
		Player.Tap("ItemButtonGearPackSmall");
		Assert.Contains("text=\"Buy 1 x Small crafting pack for 50 gems?\"", Player.Screen);
		// Baselines taken before the purchase, so the asserts that follow compare against the
		// change and not absolute values.
		int opened = AnalyticsService.Records.FindAll(r => r.RecordName == "pack_open").Count;
		int ore = FApp.PlayerData.Inventory.Get("IronOre");
		int leather = FApp.PlayerData.Inventory.Get("Leather");
		// A single frame shows that the gems are taken at once, before the server's answer opens
		// the pack page.
		Player.Tap("Button0", 1);
		Assert.Equal(10, Amount("Gems"));
		RunUntil(() => FApp.HUD.PageCraftingPackOpen.On);
		Assert.Equal(opened + 1, AnalyticsService.Records.FindAll(r => r.RecordName == "pack_open").Count);

		// the server rolled the pack's loot table (three of iron ore, leather or a common hero): the page shows the recipes, the inventory has them
		string screen = Player.Screen;
		// Each recipe icon shown matches one unit added: two ore icons and one leather icon mean
		// ore + 2 and leather + 1.
		int oreShown = Regex.Matches(screen, "\"RecipeIconIronOre\"").Count;
		int leatherShown = Regex.Matches(screen, "\"RecipeIconLeather\"").Count;
		Assert.Equal(ore + oreShown, FApp.PlayerData.Inventory.Get("IronOre"));
		Assert.Equal(leather + leatherShown, FApp.PlayerData.Inventory.Get("Leather"));
		Assert.Contains("FGearInfoSlot", screen);
		// a hero drawn is celebrated over the pack: tapped through to its stats and back
		if (FApp.HUD.PageCelebrateHeroUpgrade.On)
			TapThroughCelebration();
		Assert.Same(FApp.HUD.PageCraftingPackOpen, FApp.HUD.TopPage);
		Player.Home();

		// short of gems: asked to get some, which opens the Gems tab
		OpenStore("Crafting");
		Player.Tap("ItemButtonGearPackSmall");
		Assert.Contains("text=\"Not enough gems\"", Player.Screen);
		Player.Tap("Button0", 60);
		Assert.Contains("ItemButtonGemsSmall", Player.Screen);
		Assert.Equal(10, Amount("Gems"));
		Player.Home();
	}

	[Fact]
	public void RestoringPurchasesReportsCompletion()
	{
		Player.Home();
		int completed = 0;
		int canceled = 0;
		// The callbacks only count calls, so the asserts can check that completion fired exactly
		// once and cancel never fired.
		FIAPManager.RestorePurchases(() => completed++, () => canceled++);
		// After one frame the Restore purchases wait dialog is up; 30 more frames bring the
		// completion message.
		Player.Run("frames 1");
		Assert.Contains("text=\"Restore purchases\"", Player.Screen);
		Player.Run("frames 30");
		Assert.Contains("text=\"Your purchases have been restored.\"", Player.Screen);
		Assert.Equal(1, completed);
		Assert.Equal(0, canceled);
		Player.Tap("Button0");
		Assert.DoesNotContain("WaitDialog", Player.Screen);
		Player.Home();
	}
	[Fact]
	public void TheHeroesStoreSellsALockedHeroForGold()
	{
		Player.Home();
		Player.Tap("PlayButton", 60);
		int gold = Amount("Gold");
		try
		{
			// 100 gold is below the archer's price, so the first tap is refused and the card stays
			// locked.
			SetAmount("Gold", 100);
			// as the hero info panel's store button opens it
			FApp.HUD.PageHeroesStore.OpenToTab("Water", string.Empty, null, null);
			Player.Run("frames 60");
			Assert.Contains("FUIButton \"BuyArcher\"", Player.Screen);
			Player.Tap("BuyArcher");
			Assert.Contains("text=\"You do not have enough Gold.\"", Player.Screen);
			Assert.False(FApp.PlayerData.IsCardUnlocked("Archer"));
			Player.Tap("Button0");

			// 500 − 150 = 350 is left after the unlock, and the same 150 appears as gold_cost in
			// the hero_commerce record.
			SetAmount("Gold", 500);
			Player.Tap("BuyArcher");
			Assert.True(FApp.PlayerData.IsCardUnlocked("Archer"));
			Assert.Equal(350, Amount("Gold"));
			Assert.Equal(150, LastRecord("hero_commerce").Data["gold_cost"]);
			TapThroughCelebration();
		}
		finally
		{
			// Runs even if an assert fails midway: it zeroes the archer card's XP and puts the
			// saved gold back.
			var archer = FApp.PlayerData.GetCard("Archer");
			if (archer != null)
				archer.XP = 0;
			SetAmount("Gold", gold);
		}
		Player.Home();
	}

	// a territory won the way a won battle wins it
	static FLevelInfo Own(string levelName)
	{
		// Records the winning attempt and then applies the level's win effects, the same two steps
		// the game over takes for a win.
		FApp.PlayerData.AddLevelAttempt(levelName, FWorld.MapSubtype.None, true);
		FApp.CampaignManager.GetLevel(levelName).ApplyWinEffects(FApp.PlayerData);
		return FApp.PlayerData.GetLevelInfo(levelName);
	}

	// the water temple the hero info panel's Store button asks for: built on a won site, it opens the heroes page;
	// skipping its build with too few gems leads through "Not enough gems" to the Gems tab
	[Fact]
	public void AWaterTempleIsBuiltOnAWonSiteAndShortGemsForItsSkipLeadToTheGemsTab()
	{
		Player.Home();
		try
		{
			// Starts from a fresh profile, so the gold and gem amounts checked below begin from
			// known values.
			FApp.PlayerData.ClearAllExceptPurchases(false);
			Own("Town001");
			FLevelInfo hut = Own("Town002");
			hut.AggregateBuildableType = "VillagerHut";
			hut.UpgradeState = FLevelInfo.LevelUpgradeState.Building;
			FLevelInfo site = Own("Town003");
			Player.Tap("PlayButton", 120);
			Player.Tap("MapTerritoryTown003", 90);
			// A leftward drag across the territory popup before the WaterTemple buy button is
			// tapped.
			Player.Run("drag 1800 680 300 680 30");
			Player.Run("frames 60");
			Player.Tap("BuyBuildable.WaterTemple", 90);
			Assert.Equal("WaterTemple", site.AggregateBuildableType);
			Assert.Equal(FLevelInfo.LevelUpgradeState.UnderConstruction, site.UpgradeState);
			// 100 gold is what remains from the fresh profile once the temple is paid for.
			Assert.Equal(100, Amount("Gold"));
			Assert.Same(site, FApp.PlayerData.FindBuildingOfAggregateType("WaterTemple"));

			// One gem is too few for the build skip, so the skip leads to Not enough gems and then
			// to the store's Gems tab.
			SetAmount("Gems", 1);
			Player.Tap("MapTerritoryTown003", 60);
			Player.Tap("GemSkipButton", 60);
			Player.Tap("gemskip", 60);
			Assert.Contains("text=\"Not enough gems\"", Player.Screen);
			Player.Tap("Button0", 90);
			Assert.Same(FApp.HUD.PageStore, FApp.HUD.TopPage);
			Assert.Contains("ItemButtonGemsSmall", Player.Screen);
			FApp.HUD.PopPage(FApp.HUD.PageStore);
			Player.Run("frames 30");

			SetAmount("Gems", 50);
			Player.Tap("MapTerritoryTown003", 60);
			Player.Tap("GemSkipButton", 60);
			Player.Tap("gemskip", 90);
			// Once the skip succeeds the site moves from UnderConstruction to Building, and its
			// TempleButton then opens the heroes page.
			Assert.Equal(FLevelInfo.LevelUpgradeState.Building, site.UpgradeState);
			Player.Tap("MapTerritoryTown003", 60);
			Player.Tap("TempleButton", 90);
			Assert.Same(FApp.HUD.PageHeroes, FApp.HUD.TopPage);
		}
		finally
		{
			// Resets the profile even on failure, because this test gave territories away
			// directly.
			Player.Home();
			FApp.PlayerData.ClearAllExceptPurchases(false);
			Player.Run("frames 10");
		}
	}

	[Fact]
	public void RateAppPromptHouseAdAndWaitingForAdPagesOpenAndClose()
	{
		mServer.Online();
		// Puts the image into the server's HouseAds directory, where the house ad fetches it from.
		Directory.CreateDirectory(Path.Combine(mServer.Files, "HouseAds"));
		File.Copy(Path.Combine(AppContext.BaseDirectory, "Files", "HouseAds", "HouseAd.png"), Path.Combine(mServer.Files, "HouseAds", "HouseAd.png"), true);
		// the house ad names its files on the game server, which the client now reaches elsewhere than at boot
		FAdManager.LoadDefaultPlacements();
		bool alwaysShowAds = FConfig.AlwaysShowAds;
		int sessions = FApp.PlayerData.NumSessions;
		string rated = FApp.PlayerData.RatedVersion;
		TextWriter console = Console.Out;
		StringWriter opened = new StringWriter();
		try
		{
			// UserConfig's AlwaysShowAds lifts the wait for the session's first ad; from the fourth session the game asks to rate it
			FConfig.AlwaysShowAds = true;
			FApp.PlayerData.NumSessions = 4;
			Player.Home();
			Player.Tap("PlayButton", 60);
			Assert.Same(FApp.HUD.PageRateApp, FApp.HUD.TopPage);
			// OpenURL is written to the console, so capturing Console.Out lets the test read which
			// URL was opened.
			Console.SetOut(opened);
			Player.Tap("YesButton", 60);
			Assert.Contains("OpenURL market://details?id=com.dordelin.valleza", opened.ToString());
			Assert.Same(FApp.HUD.PageMetaMap, FApp.HUD.TopPage);

			// rated: the next visit shows the house ad, its image fetched from the game server
			Player.Tap("BackButton", 60);
			// A one-frame tap catches the house ad page before its image arrives; RunUntil then
			// waits for the fetched image.
			Player.Tap("PlayButton", 1);
			Assert.Same(FApp.HUD.PageHouseAd, FApp.HUD.TopPage);
			RunUntil(() => Player.Screen.Contains("image=HouseAd.png"));
			Player.Tap("AdClickCollider", 60);
			Assert.Contains("OpenURL " + mServer.Uri + "/HouseAds/Valleza.html", opened.ToString());
			Assert.Same(FApp.HUD.PageMetaMap, FApp.HUD.TopPage);

			// a Chartboost interstitial waits on its page until the plug-in reports back
			new FAdPlacementEntryChartboost().Show();
			Player.Run("frames 30");
			Assert.Same(FApp.HUD.PageWaitingForAd, FApp.HUD.TopPage);
			FChartboost.didFailToLoadInterstitialEvent("Default");
			Player.Run("frames 30");
			Assert.Same(FApp.HUD.PageMetaMap, FApp.HUD.TopPage);
		}
		finally
		{
			// Restores the console first, so later output is not lost into the StringWriter.
			Console.SetOut(console);
			FConfig.AlwaysShowAds = alwaysShowAds;
			FApp.PlayerData.NumSessions = sessions;
			FApp.PlayerData.RatedVersion = rated;
		}
		Player.Home();
	}

	[Fact]
	public void TheRatePromptIsNotRepeatedAfterNeverForTheRatedVersionOrWithinADay()
	{
		Player.Boot();
		FPlayerData data = FApp.PlayerData;
		int sessions = data.NumSessions;
		string rated = data.RatedVersion;
		DateTime asked = data.AskedToRateCalendarTime;
		try
		{
			// One session past the threshold, never rated and never asked: asking is allowed.
			data.NumSessions = FAdManager.NumSessionsBeforeRatingRequest + 1;
			data.RatedVersion = "NeverRated";
			data.AskedToRateCalendarTime = DateTime.MinValue;
			Assert.True(FAdManager.CanAskToRate());

			// At exactly the threshold asking is refused, so it needs strictly more sessions.
			data.NumSessions = FAdManager.NumSessionsBeforeRatingRequest;
			Assert.False(FAdManager.CanAskToRate());
			data.NumSessions = FAdManager.NumSessionsBeforeRatingRequest + 1;

			// Asked 23 hours ago is refused and 25 hours ago is allowed, so at least a day must
			// pass between prompts.
			data.AskedToRateCalendarTime = DateTime.UtcNow.AddHours(-23);
			Assert.False(FAdManager.CanAskToRate());
			data.AskedToRateCalendarTime = DateTime.UtcNow.AddHours(-25);
			Assert.True(FAdManager.CanAskToRate());

			// Declining still allows a later ask, while Never turns it off, and so does a rated
			// version equal to the current one.
			FAdManager.UserRateDeclined();
			Assert.True(FAdManager.CanAskToRate());
			FAdManager.UserRateNever();
			Assert.False(FAdManager.CanAskToRate());
			data.RatedVersion = FVersionInfo.GetVersionString();
			Assert.False(FAdManager.CanAskToRate());
		}
		finally
		{
			data.NumSessions = sessions;
			data.RatedVersion = rated;
			data.AskedToRateCalendarTime = asked;
		}
	}

	[Fact]
	public void AnalyticsEventsAreSentForATutorialStep()
	{
		Player.Home();
		Player.Tap("PlayButton", 60);
		FStoryEvent step = new FStoryEvent();
		step.Title = "Welcome";
		step.Text = "Tap a territory to see what it holds.";
		step.TutorialName = "FirstVisit";
		// as the world map shows a level's story events
		FApp.HUD.PageStoryPopup.ShowStoryEvent(new List<FStoryEvent> { step });
		FApp.HUD.PushPage(FApp.HUD.PageStoryPopup);
		Player.Run("frames 120");
		Assert.Contains("text=\"Tap a territory to see what it holds.\"", Player.Screen);
		// The tap finishes the step, which is what sends the tutorial_step_complete record with
		// is_complete set to 1.
		Player.Run("tap 1024 768");
		Player.Run("frames 60");

		IAnalyticsRecord record = LastRecord("tutorial_step_complete");
		Assert.Equal("FirstVisit", record.Data["tutorial_name"]);
		Assert.Equal("Welcome", record.Data["step_name"]);
		Assert.Equal(1, record.Data["is_complete"]);
		Assert.Equal("tutorial_step_complete", record.Data["event_name"]);
		Assert.Contains("tutorial_step_complete {", File.ReadAllText(AnalyticsService.LogPath));
		Player.Home();
	}
}
