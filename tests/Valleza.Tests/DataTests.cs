/*
 * checks the data layer both against its own files and against the running game. A module
 * initializer hooks Unity's log before any test runs, so the boot test can see problems raised
 * while FApp.Init loads data, and HoldsEachEntry re-reads each XML asset to check that its manager
 * kept every keyed entry. The save and profile tests share SaveAndWait, which forces the pending
 * write and waits for the writer thread, and AsNewPlayer, which runs a job in a throwaway
 * "DataTest" profile. WinBattle drives the same result resolver a finished battle does, so the
 * loot, lives and unlock tests can advance a profile without playing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml;
using UnityEngine;
using Xunit;

// The data layer: what FApp.Init loads, and the features that rest on it (loot, saves and profiles, lives,
// upgrades, achievements, stats and experiments).
public class DataTests
{
	/// <summary>
	/// the problems the log handler records; the boot test expects it empty. It is static and
	/// shared by the whole process, and it grows only until the HUD shows a page.
	/// </summary>
	static readonly List<string> sBootProblems = new List<string>();

	// what the boot logs: any error, and any warning while FApp.Init loads the data (before it takes the HUD)
	[ModuleInitializer]
	internal static void RecordBootLog()
	{
		// the handler stays subscribed for the life of the process: ModuleInitializer runs it once
		// when the test assembly loads, which is before any test calls Player.Boot.
		Application.logMessageReceived += (text, trace, type) =>
		{
			// once the HUD is up and showing a page, boot is over, so messages logged by later
			// play never fail the boot test.
			if (FApp.HUD != null && FApp.HUD.Initialized && FApp.HUD.TopPage != null)
				return;
			// plain Log messages never count, and errors, asserts and exceptions always do. A
			// warning counts only while FApp.HUD is still null. Example: a warning logged after
			// the HUD exists but before it has a top page passes the check above and is still
			// dropped here.
			if (type != LogType.Log && (type != LogType.Warning || FApp.HUD == null))
				sBootProblems.Add(type + ": " + text);
		};
	}

	// every entry of a data file is held by its manager, looked up by its key attribute
	static void HoldsEachEntry(string file, Func<string, object> lookup, string key = "Name")
	{
		// the file is read again straight from its asset, so the check does not rest on what the
		// manager kept; a missing asset fails here rather than with a null reference in the loop.
		XmlElement root = FUtil.LoadXmlAsset(file);
		Assert.NotNull(root);
		foreach (XmlElement element in root.Elements())
		{
			// entries without the key attribute are skipped, so a file may hold keyless elements
			// without failing the check.
			if (element.HasAttribute(key))
				Assert.True(lookup(element.GetAttribute(key)) != null, file + " lost " + element.OuterXml);
		}
	}

	/// <summary>
	/// counts every element matching the path anywhere in the file through an XPath descendant
	/// query; "Region/Level" counts only Level elements directly under a Region. It is used where a
	/// manager exposes a count rather than a lookup by name.
	/// </summary>
	static int CountEntries(string file, string name)
	{
		return FUtil.LoadXmlAsset(file).SelectNodes("//" + name).Count;
	}

	[Fact]
	public void BootLoadsEveryDataFileWithNoError()
	{
		// booting inside the test means the log handler sees the whole data load; each manager is
		// then checked against the file it loaded.
		Player.Boot();
		Assert.Empty(sBootProblems);

		HoldsEachEntry("Data/Resources", name => FApp.ResourceManager.GetType(name));
		// the Gems ID cached in ResourceIDs must match the one looked up by name, so code using
		// the field and code using the name agree.
		Assert.Equal(FApp.ResourceManager.GetID("Gems"), FApp.ResourceManager.ResourceIDs.Gems);
		HoldsEachEntry("Data/DamageTypes", name => FApp.DamageTypeManager.GetType(name));
		HoldsEachEntry("Data/SoundSets", name => FApp.SoundManager.GetSoundSet(name));
		HoldsEachEntry("Data/StoreItems", name => FApp.StoreManager.StoreItems.Get(name));
		HoldsEachEntry("Data/ItemTypes", name => FApp.ItemTypeManager.GetDefaultType(name));
		Assert.NotNull(FApp.ItemTypeManager.WildcardItemType);
		// the aggregate manager gives only a list, so the entry is searched for by name.
		HoldsEachEntry("Data/Aggregates", name => FApp.PlayerAggregateManager.GetAggregates().Find(a => a.Name == name));
		HoldsEachEntry("Data/Cards", name => FApp.CardManager.GetCard(name));
		// a TerrainTypes entry may be either a terrain type or a blend set, so both lookups are
		// tried; the cast to object lets ?? join the two unrelated return types.
		HoldsEachEntry("Data/TerrainTypes", name => FApp.TerrainTypeManager.GetType(name) ?? (object)FApp.TerrainTypeManager.GetBlendSet(name));
		HoldsEachEntry("Data/Loot", name => FApp.LootTableManager.GetLootTable(name));
		Assert.Equal(CountEntries("Data/Campaign", "Region"), FApp.CampaignManager.Regions.Count);
		Assert.Equal(CountEntries("Data/Campaign", "Region/Level"), FApp.CampaignManager.NumberLevels);
		HoldsEachEntry("Data/Consumables", name => FApp.ConsumableManager.GetConsumableProto(name));
		Assert.NotNull(FApp.ShaderReplacementManager);
		// MaxLevel must equal the number of Level entries under PlayerLevels: ten such elements
		// give a MaxLevel of 10.
		Assert.Equal(CountEntries("Data/PlayerVariables", "PlayerLevels/Level"), FApp.PlayerVariables.MaxLevel);
		HoldsEachEntry("Data/Upgrades", name => FApp.UpgradeManager.GetUpgrade(name) ?? (object)FApp.UpgradeManager.GetUpgradeCategory(name));
		HoldsEachEntry("Data/Civs", name => FApp.CivManager.GetCiv(name));
		// GetDefense hands back its result through an out parameter, so the lambda unpacks it; a
		// null defense fails the entry.
		HoldsEachEntry("Data/Defenses", name => { FDefense defense; FApp.DefenseManager.GetDefense(name, out defense); return defense; });
		Assert.Equal(CountEntries("Data/Buildables", "Buildable"), FApp.BuildManager.Buildables.Count);
		HoldsEachEntry("Data/Recipes", name => FApp.RecipeManager.GetRecipe(name));
		HoldsEachEntry("Data/PrefabPool", name => FApp.PrefabPool.GetPrefab(name));
		HoldsEachEntry("Data/AnimDefs", name => FAnimDefManager.GetAnimDef(name));
		// the fallback is null, and the experiment test shows that an unknown name returns the
		// fallback, so only a loaded experiment passes.
		HoldsEachEntry("Data/Experiments", name => FExperimentManager.GetExperimentValue(name, null));
		HoldsEachEntry("Data/Customizations", name => FCustomizationManager.GetCustomization(name));
		HoldsEachEntry("Data/ImpactEffects", name => FImpactEffectManager.GetImpactEffect(name));
		HoldsEachEntry("Data/IAPPacks", name => FIAPManager.GetPack(name));
		HoldsEachEntry("Data/AdPlacements", name => FAdManager.GetAdPlacement(name));
		Assert.True(FApp.PlayerData.HasLoaded);
	}

	// PlayerData.Save only marks the data: the next frame writes it, on a thread of its own
	static void SaveAndWait()
	{
		// Save only raises NeedSave; the frame run next does the write, and the assert checks that
		// this frame took up the request.
		FApp.PlayerData.Save();
		Player.Run("frames 1");
		Assert.False(FApp.PlayerData.NeedSave);
		// the writer is private, so reflection fetches it to poll SaveInProgess. A reload or
		// profile switch made before the thread finishes could read the file early. The wait is at
		// most 400 sleeps of 5 ms, about two seconds, and then the test carries on either way.
		FSaveFile file = (FSaveFile)typeof(FPlayerData).GetField("mSaveFile", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(FApp.PlayerData);
		for (int i = 0; i < 400 && file.SaveInProgess; i++)
			Thread.Sleep(5);
	}

	static void SwitchProfile(string name)
	{
		// assigning ActiveProfile is what switches the player data; the assert checks that the
		// named profile is now the active one.
		FProfileManager.ActiveProfile = FProfileManager.Profiles[name];
		Assert.Equal(name, FProfileManager.ActiveProfile.Name);
	}

	[Fact]
	public void SavedPlayerDataReloadsAndEachProfileKeepsItsOwn()
	{
		Player.Home();
		// the first save and reload set a baseline from disk, so the gems counted next are what a
		// reload returns and not only what memory holds. Example: 40 gems saved, 7 earned, saved
		// and reloaded gives 47.
		SaveAndWait();
		FApp.ReloadPlayerData();
		int gems = FApp.PlayerData.Gems;
		FApp.PlayerData.EarnResource("Gems", 7);
		SaveAndWait();
		FApp.ReloadPlayerData();
		Assert.Equal(gems + 7, FApp.PlayerData.Gems);

		FProfileManager.AddProfile("DataTest");
		SwitchProfile("DataTest");
		// a new profile starts with the new-player gems from PlayerVariables, not with the Default
		// profile's count.
		int newPlayerGems = (int)FApp.PlayerVariables.PlayerResources.GetAmount("Gems");
		Assert.Equal(newPlayerGems, FApp.PlayerData.Gems);
		FApp.PlayerData.EarnResource("Gems", 3);
		// saved before the switch, so the 3 gems are on disk when DataTest is loaded again below.
		SaveAndWait();
		SwitchProfile("Default");
		Assert.Equal(gems + 7, FApp.PlayerData.Gems);
		SwitchProfile("DataTest");
		Assert.Equal(newPlayerGems + 3, FApp.PlayerData.Gems);
		SwitchProfile("Default");
		// the delete must also remove the profile's save files, which the directory check after it
		// looks for.
		FProfileManager.DeleteProfile("DataTest");
		Assert.False(FProfileManager.Profiles.ContainsKey("DataTest"));
		Assert.Empty(Directory.GetFiles(FSaveFile.PersistentDataPath, "PlayerData_DataTest*"));

		// spends the 7 gems earned above and saves, so Default ends with the gem count it started
		// with.
		FApp.PlayerData.SpendResource("Gems", 7);
		SaveAndWait();
	}

	// a profile list cut short on disk: a new start of the player plays on the default profile
	[Fact]
	public void ACorruptProfileListStartsOnTheDefaultProfile()
	{
		// the real save path is kept and restored in finally, so the corrupt file goes only into a
		// temporary directory and later tests go on using the game's saves.
		string gameSaves = FSaveFile.PersistentDataPath;
		string dir = Directory.CreateTempSubdirectory("valleza").FullName;
		try
		{
			FSaveFile.PersistentDataPath = dir;
			FSaveFile profiles = new FSaveFile("PlayerProfiles.xml");
			// the profile list is cut off partway through an element, so it cannot be parsed as
			// XML.
			profiles.Save("<ComboProfiles Active=\"Default\"><Profile Name=\"Def");
			while (profiles.SaveInProgess)
				Thread.Sleep(5);
		}
		finally
		{
			FSaveFile.PersistentDataPath = gameSaves;
		}
		// a separate process starts the player from nothing, so it reads the corrupt list the way
		// a fresh launch does; the in-process app has already loaded its profiles.
		// DOTNET_HOST_PATH, when it is set, names the dotnet host running the tests; otherwise
		// "dotnet" is looked up on the PATH.
		System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
		};
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "UnityPlayer.dll"));
		// the child process finds its saves through this variable, so it looks in the temporary
		// directory that holds the corrupt list.
		info.Environment["UNITY_PERSISTENT_DATA_PATH"] = dir;
		using (System.Diagnostics.Process player = System.Diagnostics.Process.Start(info))
		{
			// the script goes in on standard input: run 300 frames, print the screen, quit.
			// Closing the input ends it, and the printed screen comes back on standard output.
			player.StandardInput.Write("frames 300\nprint\nquit\n");
			player.StandardInput.Close();
			string screen = player.StandardOutput.ReadToEnd();
			player.WaitForExit();
			// the main menu's Play button on screen shows that the player got through startup
			// despite the corrupt list.
			Assert.Contains("\"PlayButton\"", screen);
		}
	}

	// runs a job as a new player, in a profile of its own that is deleted afterwards
	static void AsNewPlayer(Action job)
	{
		// the switch is made from the home page both ways, away from any map or battle.
		Player.Home();
		FProfileManager.AddProfile("DataTest");
		SwitchProfile("DataTest");
		try
		{
			job();
		}
		finally
		{
			Player.Home();
			SwitchProfile("Default");
			FProfileManager.DeleteProfile("DataTest");
		}
	}

	// what FWorld.RegisterGame does with a won battle
	static Dictionary<string, int> WinBattle(string levelName)
	{
		FCampaignLevel level = FApp.CampaignManager.GetLevel(levelName);
		FLootContext context = new FLootContext(FApp.PlayerData.HumanPlayer);
		FMatchLootCollection matchLoot = new FMatchLootCollection();
		// DetermineResult rolls the win loot into winLoot and matchLoot, and ApplyResult gives
		// that same roll to the player; both calls take the same flags. The returned dictionary
		// maps loot keys such as "Resource.Gold" to counts.
		Dictionary<string, int> winLoot = FGameResultResolver.DetermineResult(context, level, FWorld.MapSubtype.Town, true, false, 1, null, matchLoot);
		FGameResultResolver.ApplyResult(context, level, FWorld.MapSubtype.Town, true, false, null, matchLoot, winLoot);
		return winLoot;
	}

	[Fact]
	public void WinLootIsRolledAndGivenToThePlayer()
	{
		AsNewPlayer(() =>
		{
			FPlayerData data = FApp.PlayerData;
			int gold = data.Gold;
			// Town001's win gives 50 gold, 1 medal and exactly one of iron ore or leather;
			// Town002's win gives 5 gems and unlocks the Archer card.
			Dictionary<string, int> loot = WinBattle("Town001");
			Assert.Equal(50, loot["Resource.Gold"]);
			Assert.Equal(gold + 50, data.Gold);
			Assert.Equal(1, data.GetResourceAmount("Medals"));
			Assert.Equal(1, data.Inventory.Get("IronOre") + data.Inventory.Get("Leather"));
			data.CheckCampaignRequirements(); // as the world map does when it is entered
			Assert.True(data.IsLevelUnlocked("Town002"));

			int gems = data.Gems;
			Assert.False(data.IsCardUnlocked("Archer"));
			WinBattle("Town002");
			Assert.Equal(gems + 5, data.Gems);
			Assert.True(data.IsCardUnlocked("Archer"));
			data.CheckCampaignRequirements();
			Assert.True(data.IsLevelUnlocked("Town003"));
		});
	}

	// a start of Town004 from the world map takes one life, through its pregame's Play; with none left the
	// start is refused and the map stays usable; lives come back one by one as the clock runs
	[Fact]
	public void StartingALevelTakesALifeAndLivesComeBack()
	{
		AsNewPlayer(() =>
		{
			FPlayerData data = FApp.PlayerData;
			WinBattle("Town001");
			WinBattle("Town002");
			WinBattle("Town003");
			// three wins and a level-up bring the new player to Town004; clearing PlayerLeveledUp
			// afterwards leaves only the raised level.
			data.LevelUpPlayer();
			data.PlayerLeveledUp = false;
			data.CheckCampaignRequirements();
			// uses every life but one: with a MaximumLives of 5, four are used here, so the
			// Town004 start has exactly one life left to take.
			for (int i = 1; i < data.MaximumLives; i++)
				data.UseLife(false);
			Player.Tap("PlayButton", 90);
			// the map shows where it was last left: Town004 lies down and left of the first towns
			for (int i = 0; i < 6 && !Player.Screen.Contains("\"MapTerritoryTown004\""); i++)
				Player.Run("drag 600 500 1200 800 30");
			Player.Run("frames 60");
			Player.Tap("MapTerritoryTown004");
			Player.Tap("LevelPopupAction");
			BattleTests.RunUntil(() => FApp.HUD.TopPage == FApp.HUD.PagePreGame && FApp.World != null && FApp.World.mIsInitialized, 600);
			// by the time the pregame is open the last life is already gone, and Fight takes no
			// further one.
			Assert.Equal(0, data.Lives);
			BattleTests.Fight();
			Assert.Equal(0, data.Lives);
			Player.Tap("PauseButton");
			Player.Tap("MainMenu");
			Player.Tap("Button0");
			// the map plays its return from the battle before it takes taps again
			BattleTests.RunUntil(() => FApp.HUD.TopPage == FApp.HUD.PageMetaMap && FApp.World == null, 600);
			// these 300 frames give that return time to finish.
			Player.Run("frames 300");

			Player.Tap("MapTerritoryTown004");
			// with no lives left, the popup's action is refused: no loading page and no world, and
			// the popup closes, while tapping the territory again still opens it.
			Player.Tap("LevelPopupAction", 300);
			Assert.Same(FApp.HUD.PageMetaMap, FApp.HUD.TopPage);
			Assert.Null(FApp.World);
			Assert.DoesNotContain("FPageLoading", Player.Screen);
			Assert.DoesNotContain("\"LevelPopupAction\"", Player.Screen);
			Player.Tap("MapTerritoryTown004");
			Assert.Contains("\"LevelPopupAction\"", Player.Screen);

			// the clock is moved ahead rather than waited on; finally sets it back to the system
			// time so later tests see real time.
			DateTime now = FApp.UtcNow;
			try
			{
				// two full lives plus ten seconds pass from 0 lives. With a SecondsPerLife of 600
				// the clock moves 1210 s, giving 2 lives and 590 s to the third.
				FApp.UtcNow = now.AddSeconds(data.SecondsPerLife * 2 + 10);
				Player.Home();
				// lives are checked once the map has opened under the moved clock.
				Player.Tap("PlayButton", 90);
				Assert.Equal(2, data.Lives);
				Assert.Equal(data.SecondsPerLife - 10, data.SecondsToNextLife());
				// 99 lives' worth of time is capped at MaximumLives, and then no next life is
				// pending.
				FApp.UtcNow = now.AddSeconds(data.SecondsPerLife * 99);
				data.UpdateLives();
				Assert.Equal(data.MaximumLives, data.Lives);
				Assert.Equal(0, data.SecondsToNextLife());
			}
			finally
			{
				FApp.UtcNow = DateTime.UtcNow;
			}
		});
	}

	static FItemType Sword()
	{
		return FApp.ItemTypeManager.GetDefaultType("SwordsmanSword");
	}

	// a bought upgrade changes its item type at once; a profile switch resets the item types and applies
	// the owned upgrades of the new player
	[Fact]
	public void UpgradesAreBoughtAppliedAndResetWithTheProfile()
	{
		// the sword's damage is read on the Default profile before the new player exists, as the
		// baseline every step below is measured against.
		float damage = Sword().Damage;
		AsNewPlayer(() =>
		{
			FPlayerData data = FApp.PlayerData;
			FUpgrade sharp1 = FApp.UpgradeManager.GetUpgrade("SharpSwords1");
			FUpgrade sharp2 = FApp.UpgradeManager.GetUpgrade("SharpSwords2");
			// SharpSwords2 is refused while SharpSwords1 is not owned.
			Assert.False(sharp2.Purchase(data));
			int gold = data.Gold;
			Assert.True(sharp1.Purchase(data));
			Assert.Equal(gold - 200, data.Gold);
			Assert.Equal(damage + 2, Sword().Damage);
			// an upgrade already owned cannot be bought a second time.
			Assert.False(sharp1.Purchase(data));
			// leaves exactly 499 gold, one short of SharpSwords2's price, so this refusal is for
			// cost alone; one more gold makes 500, and the purchase spends it all.
			data.SpendResource("Gold", data.Gold - 499);
			Assert.False(sharp2.Purchase(data));
			data.EarnResource("Gold", 1);
			Assert.True(sharp2.Purchase(data));
			Assert.Equal(0, data.Gold);
			Assert.Equal(damage + 5, Sword().Damage);
			SaveAndWait();

			// switching profiles resets the item types to their defaults; switching back reapplies
			// the two upgrades owned in the saved data.
			SwitchProfile("Default");
			Assert.Equal(damage, Sword().Damage);
			SwitchProfile("DataTest");
			Assert.Equal(damage + 5, Sword().Damage);
			Assert.Equal(2, FApp.PlayerData.GetUpgradesOwnedCount());
		});
		// back on Default after AsNewPlayer, the sword has its baseline damage again.
		Assert.Equal(damage, Sword().Damage);
	}

	// what a session counts goes out in its summary when the next session starts
	[Fact]
	public void TheNextSessionSendsTheSummaryOfTheLastOne()
	{
		AsNewPlayer(() =>
		{
			FPlayerData data = FApp.PlayerData;
			// 2 potions added and 1 spent, so the session counts 1 used and 1 still in the
			// inventory.
			data.AddConsumable("ManaPotion", 2, true);
			data.SpendConsumable("ManaPotion", 1);
			// events sent before this point are skipped, so only a summary sent by the resume
			// below can pass.
			int events = FMixpanel.Events.Count;

			Player.Run("pause");
			// moving the multitask-out time back by cTimeMultitaskedOutForStatSession makes the
			// absence long enough for the resume to start a new stat session.
			FApp.TimeUserMultitaskedOut = FApp.TimeUserMultitaskedOut.AddSeconds(-FApp.cTimeMultitaskedOutForStatSession);
			Player.Run("resume");
			FMixpanel.Event summary = FMixpanel.Events.FindLast(e => e.Name == "session_summary");
			Assert.True(FMixpanel.Events.IndexOf(summary) >= events);
			Assert.Equal(1, summary.Properties["consumable_ManaPotion"]);
			Assert.Equal(1, summary.Properties["consumable_ManaPotion_inv"]);
			Assert.True((int)summary.Properties["session_duration"] >= 0);
			// once the summary has been sent, the session's use count is back at 0.
			Assert.Equal(0, FApp.ConsumableManager.GetConsumableProto("ManaPotion").UseStat.SessionTotal);
		});
	}

	// experiments: each player always gets the same variation, and players split by the weights
	[Fact]
	public void ExperimentsGiveEachPlayerAFixedVariationByWeight()
	{
		AsNewPlayer(() =>
		{
			FPlayerData data = FApp.PlayerData;
			Dictionary<string, int> counts = new Dictionary<string, int>();
			for (int i = 0; i < 400; i++)
			{
				// 400 players that differ only in the Guid's first field; asking twice for each
				// one checks that its variation stays fixed.
				data.PlayerGuid = new Guid(i, 7, 9, 1, 2, 3, 4, 5, 6, 7, 8);
				string value = FExperimentManager.GetExperimentValue("StartingGems", null);
				Assert.Equal(value, FExperimentManager.GetExperimentValue("StartingGems", null));
				counts[value] = counts.Get(value) + 1;
			}
			Assert.Equal(2, counts.Count);
			// the bounds allow 62.5% to 87.5% of the 400 players onto the "50" variation.
			Assert.InRange(counts["50"], 250, 350);
			// an unknown experiment returns the fallback given.
			Assert.Equal("none", FExperimentManager.GetExperimentValue("NoSuchExperiment", "none"));
		});
	}

	static List<string> Roll(string tableXml, int seed)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(tableXml);
		FLootTable table = new FLootTable();
		Assert.True(table.LoadXml(doc.DocumentElement));
		List<string> loot = new List<string>();
		// a seeded FRandom makes the roll repeatable: the same table and seed give the same loot,
		// which the last assert of the loot test relies on.
		table.Evaluate(new FLootContext(FApp.PlayerData.HumanPlayer), loot, new FRandom(seed));
		return loot;
	}

	// counts, weights, included tables and requirements of loot nodes
	[Fact]
	public void LootNodesRollTheirCountsWeightsAndRequirements()
	{
		Player.Home();
		// A always yields 2; B, whose MinCount is above its MaxCount, must still yield 1 to 3. The
		// Or picks 60 times: Never has weight 0 and Locked fails its requirement, so only C and D
		// come out. Including SmithLoot twice gives two Recipe.Sword. A PlayerLevel 99 requirement
		// fails with GTE and holds with "<", and the Faction requirement does not hold back this
		// roll, made outside any battle. Empty adds nothing.
		const string cTable = @"<LootTable Name=""Test"">
			<String Name=""A"" Count=""2""/>
			<String Name=""B"" MinCount=""3"" MaxCount=""1""/>
			<Or Count=""60"">
				<String Name=""C"" Weight=""3""/>
				<String Name=""D""/>
				<String Name=""Never"" Weight=""0""/>
				<String Name=""Locked"" Weight=""50""><Require Type=""PlayerLevel"" Level=""99""/></String>
			</Or>
			<Include Name=""SmithLoot"" Count=""2""/>
			<String Name=""HighLevel""><Require Type=""PlayerLevel"" Level=""99"" Op=""GTE""/></String>
			<String Name=""LowLevel""><Require Type=""PlayerLevel"" Level=""99"" Op=""&lt;""/></String>
			<String Name=""InBattleOnly""><Require Type=""Faction"" Faction=""Fire""/></String>
			<Empty Count=""5""/>
		</LootTable>";
		List<string> loot = Roll(cTable, 11);
		Assert.Equal(2, loot.FindAll(l => l == "A").Count);
		Assert.InRange(loot.FindAll(l => l == "B").Count, 1, 3);
		int c = loot.FindAll(l => l == "C").Count;
		int d = loot.FindAll(l => l == "D").Count;
		Assert.Equal(60, c + d);
		// C, weighted 3, must take between 35 and 55 of the 60 picks.
		Assert.InRange(c, 35, 55);
		Assert.DoesNotContain("Never", loot);
		Assert.DoesNotContain("Locked", loot);
		Assert.Equal(2, loot.FindAll(l => l == "Recipe.Sword").Count);
		Assert.DoesNotContain("HighLevel", loot);
		Assert.Contains("LowLevel", loot);
		Assert.Contains("InBattleOnly", loot);
		Assert.Equal(loot, Roll(cTable, 11));
	}

	static XmlElement Xml(string xml)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(xml);
		return doc.DocumentElement;
	}

	// a requirement's Op by name or symbol, here on a trigger variable of 5; a variable that is not there holds nothing back
	[Fact]
	public void RequirementOperatorsCompareAsNamed()
	{
		Player.Home();
		FTriggerManager triggers = new FTriggerManager();
		// passing true lets the variable be created in this empty manager.
		triggers.GetVariable("V", true).Value = 5;
		Func<string, bool> holds = attributes =>
			FLootRequirement.CreateFromXml(Xml("<Require Type=\"TriggerVariable\" " + attributes + "/>")).Evaluate(new FLootContext { Triggers = triggers });

		// with no Op, a value of 5 holds against the variable's 5.
		Assert.True(holds("Name=\"V\" Value=\"5\""));
		Assert.False(holds("Name=\"V\" Value=\"6\" Op=\"&gt;=\""));
		Assert.False(holds("Name=\"V\" Value=\"5\" Op=\"GT\""));
		Assert.True(holds("Name=\"V\" Value=\"4\" Op=\"&gt;\""));
		Assert.True(holds("Name=\"V\" Value=\"6\" Op=\"LT\""));
		Assert.False(holds("Name=\"V\" Value=\"5\" Op=\"&lt;\""));
		Assert.True(holds("Name=\"V\" Value=\"5\" Op=\"LTE\""));
		Assert.False(holds("Name=\"V\" Value=\"4\" Op=\"&lt;=\""));
		Assert.True(holds("Name=\"V\" Value=\"5\" Op=\"EQ\""));
		Assert.False(holds("Name=\"V\" Value=\"4\" Op=\"==\""));
		Assert.True(holds("Name=\"V\" Value=\"4\" Op=\"NEQ\""));
		Assert.False(holds("Name=\"V\" Value=\"5\" Op=\"!=\""));
		// Between holds for 5 with bounds 3 and 5, so the upper bound counts as inside.
		Assert.True(holds("Name=\"V\" Value=\"3\" Value2=\"5\" Op=\"Between\""));
		Assert.False(holds("Name=\"V\" Value=\"6\" Value2=\"9\" Op=\"Between\""));
		Assert.True(holds("Name=\"Missing\" Value=\"100\""));
		// an operator name that is not recognised reads as GTE.
		Assert.Equal(MathOperator.GTE, FLootRequirement.GetMathOperator("about"));
		Assert.Equal("Requires player level 3.", FLootRequirement.CreateFromXml(Xml("<Require Type=\"PlayerLevel\" Level=\"3\"/>")).GetFailString());
		Assert.Equal("Requires player level below 3.", FLootRequirement.CreateFromXml(Xml("<Require Type=\"PlayerLevel\" Level=\"3\" Op=\"LT\"/>")).GetFailString());
		Assert.Equal("Requires a level 2 Castle.", FLootRequirement.CreateFromXml(Xml("<Require Type=\"BuildingLevel\" AggregateBuildableType=\"PlayerCastle\" Level=\"2\"/>")).GetFailString());

		// an element named after the requirement type needs no Type attribute.
		Assert.IsType<FLootRequirementPlayerLevel>(FLootRequirement.CreateFromXml(Xml("<PlayerLevel Level=\"2\"/>")));
		Assert.Null(FLootRequirement.CreateFromXml(Xml("<Require Type=\"NoSuchThing\"/>")));
		// a known type without its needed attributes gives null, just as an unknown type does.
		Assert.Null(FLootRequirement.CreateFromXml(Xml("<Require Type=\"CardUnlocked\"/>")));
	}

	// triggers fire when their requirements hold, up to their invoke limit; effects may wait; timers run unless paused
	[Fact]
	public void TriggersFireOnTheirVariablesAndApplyEffectsInTime()
	{
		Player.Home();
		FTriggerManager triggers = FTriggerManager.CreateFromXml("Test", Xml(@"<Triggers>
			<Variable Name=""Kills"" Value=""0""/>
			<Timer Name=""Wave"" Duration=""10"" Running=""true""/>
			<Trigger Name=""ThreeKills"">
				<Require Type=""TriggerVariable"" Name=""Kills"" Value=""3""/>
				<Effect Type=""AdjustVariable"" Name=""Score"" Value=""10"" Delay=""2""/>
				<Effect Type=""TriggerActivate"" Name=""Bonus""/>
			</Trigger>
			<Trigger Name=""Bonus"" Active=""false"" InvokeLimit=""2"">
				<StartEffect Type=""StopTimer"" Name=""Wave""/>
				<Effect Type=""AdjustVariable"" Name=""Score"" Value=""1""/>
			</Trigger>
		</Triggers>"), "Test");
		FPlayer player = FApp.PlayerData.HumanPlayer;
		FTriggerTimer wave = triggers.GetTimer("Wave", false);

		// first second: ThreeKills is waiting on Kills, Bonus is inactive, and the running timer
		// reaches 1.
		triggers.Update(1f, player, false);
		Assert.True(triggers.GetTrigger("ThreeKills").Active);
		Assert.True(triggers.GetTrigger("Bonus").Inactive);
		Assert.Equal(1f, wave.Elapsed);

		triggers.GetVariable("Kills", false).Value = 3;
		// Kills at 3 completes ThreeKills. Its +10 waits 2 s, while TriggerActivate starts Bonus
		// at once, and Bonus's +1 makes Score 1.
		triggers.Update(1f, player, false);
		Assert.True(triggers.GetTrigger("ThreeKills").Complete);
		Assert.Equal(1, triggers.GetVariable("Score", false).Value);
		// Bonus fires again, which reaches its InvokeLimit of 2 and makes Score 2; its start
		// effect stopped Wave, which stays at 2.
		triggers.Update(1f, player, false);
		Assert.Equal(2, triggers.GetVariable("Score", false).Value);
		Assert.True(triggers.GetTrigger("Bonus").Complete);
		Assert.Equal(2f, wave.Elapsed);

		// a paused update of 5 s moves nothing, so the delayed +10 keeps waiting; the next second
		// completes its 2 s delay, making Score 2 + 10 = 12.
		triggers.Update(5f, player, true);
		Assert.Equal(2, triggers.GetVariable("Score", false).Value);
		triggers.Update(1f, player, false);
		Assert.Equal(12, triggers.GetVariable("Score", false).Value);
	}
}
