using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Valleza.Server;
using Valleza.Server.Data;
using Xunit;

// Runs the game server stand-in (stubs/GameServer, built beside the tests) on a free port and points the booted game at it.
public class GameServerFixture : IDisposable
{
	/// <summary>
	/// Account id used for the other player that Post acts as.
	/// </summary>
	public const string cRival = "RIVAL1";

	static readonly HttpClient sHttp = new HttpClient();

	/// <summary>
	/// Null when no server process is running; Start and Stop both check it.
	/// </summary>
	Process mServer;
	readonly string mWasServer;
	readonly bool mWasEnabled;

	public int Port { get; private set; }
	public string Files { get; private set; }

	public string Uri
	{
		get { return "http://127.0.0.1:" + Port; }
	}

	public GameServerFixture()
	{
		Player.Boot();
		mWasServer = FConfig.VallezaServerString;
		mWasEnabled = FServer.EnableServer;
		// Kills the server if the test host exits without Dispose being called.
		AppDomain.CurrentDomain.ProcessExit += (sender, e) => Stop();
		Files = Directory.CreateTempSubdirectory("valleza-server").FullName;
		Directory.CreateDirectory(Path.Combine(Files, "News"));
		// The news test expects item 2 to be listed before item 1.
		File.WriteAllText(Path.Combine(Files, "News", "News.xml"),
			"<Root><News><Item ID=\"1\" Title=\"Welcome to Valleza\" Description=\"The valley awaits.\"/>" +
			"<Item ID=\"2\" Title=\"Guilds are open\" Description=\"Found one with friends.\"/></News></Root>");
	}

	public static int FreePort()
	{
		// Binding to port 0 makes the OS choose a free port; the listener is stopped right away so
		// the server process can bind that port.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	public void Start()
	{
		// A running process is kept, so its port and data stay the same.
		if (mServer != null && !mServer.HasExited)
			return;
		Port = FreePort();
		// Uses the dotnet host that runs the tests when DOTNET_HOST_PATH is set, otherwise dotnet
		// from the path. The arguments are the server dll, the port and the files folder.
		ProcessStartInfo info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
		{
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			UseShellExecute = false
		};
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "GameServer.dll"));
		info.ArgumentList.Add(Port.ToString());
		info.ArgumentList.Add(Files);
		ManualResetEventSlim listening = new ManualResetEventSlim();
		mServer = new Process { StartInfo = info };
		mServer.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("listening")) listening.Set(); };
		// Standard error is read and discarded so the redirected pipe never fills and blocks the
		// server.
		mServer.ErrorDataReceived += (s, e) => { };
		mServer.Start();
		mServer.BeginOutputReadLine();
		mServer.BeginErrorReadLine();
		// Ready once a stdout line contains "listening"; the wait gives up after 20 seconds.
		Assert.True(listening.Wait(20000), "the game server stand-in did not start");
	}

	public void Stop()
	{
		if (mServer != null && !mServer.HasExited)
		{
			// Waits up to 5 seconds for exit. Clearing mServer lets the next Start launch a new
			// process on a new port.
			mServer.Kill();
			mServer.WaitForExit(5000);
		}
		mServer = null;
	}

	// points the client at the stand-in at run time, as the game's debug options do, and logs in
	public void Online()
	{
		Start();
		// Reconnects only without a session or when the URI has changed, for example after Stop
		// and Start picked a new port.
		if (!FServer.HaveEstablished || FServer.Client.ServerUri != Uri)
			Connect("4f6f;" + Uri + "/");
		Assert.True(FServer.HaveEstablished, "no session with the game server stand-in");
	}

	public static void Connect(string setting)
	{
		FConfig.VallezaServerString = setting;
		FServer.EnableServer = true;
		FServer.StartClient();
		FServer.Startup();
		// Also returns when the client turns the server off after failing, so the caller's
		// assertion decides.
		Until(() => FServer.HaveEstablished || !FServer.EnableServer);
	}

	// runs frames until the condition holds (answers come back on other threads)
	public static bool Until(Func<bool> condition, int milliseconds = 10000)
	{
		// Returns false after the timeout (10000 ms by default) instead of throwing. Each pass
		// runs one frame and sleeps 2 ms so the answer threads can run.
		Stopwatch watch = Stopwatch.StartNew();
		while (!condition())
		{
			if (watch.ElapsedMilliseconds > milliseconds)
				return false;
			Player.Run("frames 1");
			Thread.Sleep(2);
		}
		return true;
	}

	// another player's client: one batch of commands for that account, answered with its results' bodies
	public JsonArray Post(string accountId, params (string type, JsonObject body)[] commands)
	{
		JsonArray list = new JsonArray();
		foreach ((string type, JsonObject body) in commands)
			list.Add(new JsonObject { ["Type"] = type, ["Body"] = body });
		// The request body is {"AccountId":..., "Commands":[{"Type":..., "Body":...}]}, posted
		// synchronously to /Commands.
		string request = new JsonObject { ["AccountId"] = accountId, ["Commands"] = list }.ToJsonString();
		HttpResponseMessage response = sHttp.PostAsync(Uri + "/Commands", new StringContent(request, Encoding.UTF8, "application/json")).Result;
		response.EnsureSuccessStatusCode();
		// Each result's Body comes back in command order, so index 0 answers the first command.
		// DeepClone is needed because a JsonNode can belong to only one parent.
		return new JsonArray(JsonNode.Parse(response.Content.ReadAsStringAsync().Result)["Results"].AsArray().Select(r => r["Body"].DeepClone()).ToArray());
	}

	public void Dispose()
	{
		Stop();
		FConfig.VallezaServerString = mWasServer;
		FServer.EnableServer = mWasEnabled;
		// Restarts the client on the settings found at boot, and only starts it up again if it was
		// enabled then.
		FServer.StartClient();
		if (mWasEnabled)
			FServer.Startup();
		Directory.Delete(Files, true);
	}
}

// FNewsManager downloads the news once per app session; a test that finds the game already booted starts a new session.
public class NewsSession : FNewsManager
{
	public static void Begin()
	{
		// mIsDownloading is cleared before calling DidBecomeActive so the download starts again.
		mIsDownloading = false;
		DidBecomeActive();
	}
}

public class ServerTests : IClassFixture<GameServerFixture>
{
	readonly GameServerFixture mServer;

	public ServerTests(GameServerFixture server)
	{
		mServer = server;
	}

	// taps the first node showing that text, on the screen or from the named node on
	static void TapText(string text, int frames = 30, string from = null)
	{
		string screen = Player.Screen;
		// When from is on the screen, the search starts at its first occurrence, so a matching
		// text earlier on the screen is skipped.
		screen = from != null && screen.Contains(from) ? screen.Substring(screen.IndexOf(from)) : screen;
		// The coordinates and the text must sit on the same printed line.
		Match match = Regex.Match(screen, "at \\((-?[0-9.]+),(-?[0-9.]+)\\)[^\\n]* text=\"" + Regex.Escape(text) + "\"");
		Assert.True(match.Success, "no text \"" + text + "\" on the screen:\n" + Player.Screen);
		Player.Run("tap " + match.Groups[1].Value + " " + match.Groups[2].Value);
		Player.Run("frames " + frames);
	}

	static void OpenMap()
	{
		Player.Home();
		Player.Tap("PlayButton", 60);
	}

	[Fact]
	public void LeaderboardsPageShowsThePlayersReportedRank()
	{
		mServer.Online();
		OpenMap();
		Player.Tap("Leaderboards", 60);
		Assert.Same(FApp.HUD.PageLeaderboards, FApp.HUD.TopPage);
		// Takes the FUILeaderboardEntry line and the indented lines under it that start with F.
		// The checks below then look only inside that first entry: rank 1, the display name and
		// the medal count.
		string entry = Regex.Match(Player.Screen, "FUILeaderboardEntry[^\\n]*\\n(\\s+F[^\\n]*\\n)+").Value;
		Assert.Contains("text=\"1\"", entry);
		Assert.Contains("text=\"" + FServer.Auth.DisplayName + "\"", entry);
		Assert.Contains("text=\"" + FApp.PlayerData.GetResourceAmount("Medals") + "\"", entry);
		Assert.Contains("text=\"Castle level\"", Player.Screen);
		Player.Home();
	}

	[Fact]
	public void GuildsAreCreatedRefreshedLeftAndAskedToJoinAndCancelled()
	{
		mServer.Online();
		OpenMap();
		Player.Tap("Guilds", 60);
		// Taps the Create that follows the Dragon text on the screen.
		TapText("Create", 30, "Dragon");
		Player.Tap("GuildName", 5);
		Player.Run("type Knights");
		Player.Tap("Create", 60);
		// each step waits for the server's answer
		Assert.True(GameServerFixture.Until(() => Player.Screen.Contains("text=\"Members: 1\"")), Player.Screen);
		Assert.Equal("Knights", FServer.Guild.CurrentGuild.Name);
		Assert.Contains("text=\"Leader\"", Player.Screen);

		// a rival asks to join; closing and reopening the page refreshes the members
		string guildId = (string)mServer.Post(GameServerFixture.cRival, ("GuildFindCommand", new JsonObject { ["GuildName"] = "Knig" }))[0]["Guilds"][0]["GuildID"];
		mServer.Post(GameServerFixture.cRival, ("LoginCommand", new JsonObject { ["DisplayName"] = "Rival" }), ("GuildJoinCommand", new JsonObject { ["GuildID"] = guildId }));
		// The tap at the top left closes the page; reopening it refreshes the members and
		// requests.
		Player.Run("tap 40 40");
		Player.Run("frames 60");
		Player.Tap("Guilds", 60);
		Assert.True(GameServerFixture.Until(() => Player.Screen.Contains("text=\"Members: 1  Join requests: 1\"")), Player.Screen);
		Assert.Contains("text=\"Rival\"", Player.Screen);

		Player.Tap("LeaveGuild", 60);
		// Button0 confirms leaving.
		Player.Tap("Button0", 60);
		Assert.True(GameServerFixture.Until(() => FServer.Guild.CurrentGuild == null));
		Assert.Contains("text=\"Find\"", Player.Screen);

		// find the rival's guild, ask to join it, then cancel the request
		mServer.Post(GameServerFixture.cRival, ("GuildCreateCommand", new JsonObject { ["GuildName"] = "Rivals" }));
		TapText("Find");
		// each tab takes its own parts away when another opens
		Assert.DoesNotContain("text=\"Tap to enter a name\"", Player.Screen);
		Player.Tap("Search", 5);
		Player.Run("type Riv");
		Assert.True(GameServerFixture.Until(() => Player.Screen.Contains("text=\"Rivals\"")), Player.Screen);
		TapText("Rivals");
		TapText("Join", 60);
		Assert.True(GameServerFixture.Until(() => FServer.Guild.HavePendingJoinRequest));
		Assert.Contains("text=\"Your request to join is waiting for an answer.\"", Player.Screen);
		Assert.DoesNotContain("image=VectorBox04.png", Player.Screen);
		// The rival's guild sees exactly one request, this player's.
		Assert.Single(mServer.Post(GameServerFixture.cRival, ("GuildRefreshCommand", new JsonObject()))[0]["Requests"].AsArray());

		// While the request is pending, LeaveGuild cancels the request; the rival side is polled
		// until the list is empty.
		Player.Tap("LeaveGuild", 60);
		Player.Tap("Button0", 60);
		Assert.True(GameServerFixture.Until(() => mServer.Post(GameServerFixture.cRival, ("GuildRefreshCommand", new JsonObject()))[0]["Requests"].AsArray().Count == 0));
		Assert.False(FServer.Guild.HavePendingJoinRequest);

		// let in, then put out while away: the next session's context takes the guild away
		JsonObject rivals = mServer.Post(GameServerFixture.cRival, ("GuildRefreshCommand", new JsonObject()))[0].AsObject();
		// The join is posted under this player's own account, then the rival accepts the request
		// as its leader.
		mServer.Post(FServer.Auth.AccountId, ("GuildJoinCommand", new JsonObject { ["GuildID"] = (string)rivals["Guild"]["GuildID"] }));
		string request = (string)mServer.Post(GameServerFixture.cRival, ("GuildRefreshCommand", new JsonObject()))[0]["Requests"][0]["RequestID"];
		mServer.Post(GameServerFixture.cRival, ("GuildHandleRequestCommand", new JsonObject { ["RequestID"] = request, ["Accept"] = true }));
		Player.Run("tap 40 40");
		Player.Run("frames 60");
		Player.Tap("Guilds", 60);
		Assert.True(GameServerFixture.Until(() => Player.Screen.Contains("text=\"Members: 2\"")), Player.Screen);
		// The kick happens while the client isn't looking. Resume starts a new session whose login
		// context no longer holds the guild, and the open page falls back to Find.
		mServer.Post(GameServerFixture.cRival, ("GuildEditMemberCommand", new JsonObject { ["Op"] = "Kick", ["MemberID"] = FServer.Auth.AccountId }));
		FServer.Resume();
		Assert.True(GameServerFixture.Until(() => FServer.Guild.CurrentGuild == null));
		Assert.True(GameServerFixture.Until(() => Player.Screen.Contains("text=\"Find\"")), Player.Screen);
		// The rival leaves so no guild is carried into other tests.
		mServer.Post(GameServerFixture.cRival, ("GuildLeaveCommand", new JsonObject()));
		Player.Home();
	}

	[Fact]
	public void AttackLogListsARivalsAttackAndItsDetails()
	{
		mServer.Online();
		// Result 1 answers FindOpponentsCommand. The entry whose player is this client's account
		// gives the game id to attack.
		JsonObject opponents = mServer.Post(GameServerFixture.cRival, ("LoginCommand", new JsonObject { ["DisplayName"] = "Rival" }),
			("FindOpponentsCommand", new JsonObject { ["LevelName"] = "Town021" }))[1]["Opponents"].AsObject();
		string candidate = opponents.First(o => (string)o.Value["Player"]["PlayFabId"] == FServer.Auth.AccountId).Key;
		string game = (string)mServer.Post(GameServerFixture.cRival, ("StartGameCommand", new JsonObject
		{
			["GameId"] = candidate, ["CivName"] = "Realm", ["MapType"] = "FVP", ["CardsEquipped"] = new JsonObject { ["Swordsman"] = 0, ["Archer"] = 1 }
		}))[0]["StartedGame"]["GameId"];
		// A won attack in which the rival lost an Archer and this player lost a Swordsman.
		mServer.Post(GameServerFixture.cRival, ("FinishGameCommand", new JsonObject
		{
			["Id"] = game, ["Win"] = true, ["DeadAttackers"] = new JsonArray("Archer"), ["DeadDefenders"] = new JsonArray("Swordsman")
		}));

		// Resume makes the client fetch again, so the new attack is seen.
		FServer.Resume();
		Assert.True(GameServerFixture.Until(() => FServer.Player.HaveNewAttacks));
		OpenMap();
		Player.Tap("Attacks", 60);
		Assert.Same(FApp.HUD.PageEvents, FApp.HUD.TopPage);
		Assert.Contains("text=\"Rival broke through your defences at Rival Harbor.\"", Player.Screen);
		// Opening the events page clears the new-attacks flag.
		Assert.False(FServer.Player.HaveNewAttacks);

		TapText("Details", 60);
		Assert.Same(FApp.HUD.PageAttackDetails, FApp.HUD.TopPage);
		// Searches from the Attacker heading on, so the icons found belong to that section or
		// below it.
		string attackers = Player.Screen.Substring(Player.Screen.IndexOf("text=\"Attacker\""));
		Assert.Contains("image=IconSwordsman.png", attackers);
		Assert.Contains("image=IconArcher.png", attackers);
		Player.Home();
	}

	[Fact]
	public void NewsPageShowsTheNewsDownloadedFromTheServer()
	{
		mServer.Online();
		// Required because the game may have booted earlier in the run and already downloaded
		// once.
		NewsSession.Begin();
		Assert.True(GameServerFixture.Until(() => FNewsManager.GetNumNewsItems() == 2));
		Player.Home();
		Player.Tap("NewsButton", 60);
		Assert.Same(FApp.HUD.PageNews, FApp.HUD.TopPage);
		string screen = Player.Screen;
		Assert.True(screen.IndexOf("text=\"Guilds are open\"") < screen.IndexOf("text=\"Welcome to Valleza\""), "newest first:\n" + screen);
		// Viewing the page records the highest item id seen.
		Assert.Equal(2, FApp.PlayerData.LastNewsItemSeen);
		Player.Tap("Resume", 60);
		Assert.Same(FApp.HUD.PageMainMenu, FApp.HUD.TopPage);
	}

	[Fact]
	public void HeroIsSetAsAmbassadorAndThePregamePickerListsOtherPlayersAmbassadors()
	{
		mServer.Online();
		mServer.Post(GameServerFixture.cRival, ("LoginCommand", new JsonObject { ["DisplayName"] = "Rival" }),
			("AmbassadorMakeAvailableCommand", new JsonObject { ["CardName"] = "Archer", ["XP"] = 5 }));
		// Town002 won, as the game over applies a win: its win effects unlock the ambassador slot
		FApp.CampaignManager.GetLevel("Town002").ApplyWinEffects(FApp.PlayerData);
		OpenMap();
		// Calls the territory's play button directly, then waits for the pregame page to open with
		// its human player.
		FApp.HUD.PageMetaMap.GetTerritory(FApp.CampaignManager.GetLevel("Town001")).HandlePlayButton(null, new FTouch());
		Assert.True(GameServerFixture.Until(() => FApp.HUD.TopPage == FApp.HUD.PagePreGame && FApp.HUD.PagePreGame.HumanPlayer != null), "no pregame: " + FApp.HUD.TopPage);
		Player.Run("frames 60");

		// the hero panel of the pregame offers the hero to other players
		Player.Tap("ButtonSwordsman", 60);
		Player.Tap("SetAmbassador", 60);
		Assert.Contains(" is now your ambassador.\"", Player.Screen);
		// Polls the rival's view until this account's Swordsman is listed as available.
		Assert.True(GameServerFixture.Until(() => mServer.Post(GameServerFixture.cRival, ("AmbassadorGetAvailableCommand", new JsonObject { ["Limit"] = 10 }))[0]["Ambassadors"]
			.AsArray().Any(a => (string)a["AccountId"] == FServer.Auth.AccountId && (string)a["CardName"] == "Swordsman")));
		Player.Tap("Button0", 60);
		Player.Tap("SetAmbassador", 60);
		// Setting the same hero again only reports that it is already the ambassador.
		Assert.Contains(" is already your ambassador.\"", Player.Screen);
		Player.Tap("Button0", 60);

		// the unlocked ambassador slot opens the picker of what other players offer
		Player.Tap("ButtonCardBG", 5);
		// The picker is ready once its slots show and the gear image, which the offline guilds
		// page also shows, is gone.
		Assert.True(GameServerFixture.Until(() => Player.Screen.Contains("FAmbassadorSlot") && !Player.Screen.Contains("UIGear.png")), Player.Screen);
		Assert.Same(FApp.HUD.PagePickAmbassador, FApp.HUD.TopPage);
		Player.Run("frames 60");
		// Searches from FPagePickAmbassador on, so the Rival entry tapped is the picker's own.
		TapText("Rival", 60, "FPagePickAmbassador");
		Assert.True(FApp.HUD.PagePreGame == FApp.HUD.TopPage, Player.Screen);
		FAvailableAmbassador picked = FServer.Ambassador.UseSelected();
		Assert.Equal("Archer", picked.CardName);
		Assert.Equal("Rival", picked.Player.UserName);

		Player.Tap("BackButton", 10);
		Assert.True(GameServerFixture.Until(() => FApp.World == null && FApp.HUD.TopPage == FApp.HUD.PageMetaMap));
		// the pregame only showed the battle: backing out started no game on the server
		Assert.Null(FServer.Game.CurrentGame);
		Player.Home();
		// Resets the player data changed by the win effects and the ambassador setup.
		FApp.PlayerData.ClearAllExceptPurchases(false);
	}

	[Fact]
	public void FindOpponentsAndReplaceAnFVPOpponentFromOtherPlayersBattlegrounds()
	{
		mServer.Online();
		// The rival saves a battleground with one tower, so it has levels for the search to
		// return.
		mServer.Post(GameServerFixture.cRival, ("LoginCommand", new JsonObject { ["DisplayName"] = "Rival" }), ("BattlegroundSaveCommand", new JsonObject
		{
			["LevelName"] = "Battleground01", ["Placements"] = new JsonArray(new JsonObject { ["DefenseName"] = "ArcherTower", ["X"] = 10, ["Z"] = 12, ["GUID"] = "tower1" })
		}));

		Dictionary<string, FCandidateOpponent> found = null;
		FServer.Game.FindOpponents(3, "Town021", (opponents) => found = opponents);
		Assert.True(GameServerFixture.Until(() => found != null));
		FCandidateOpponent rival = found.Values.First(o => o.Player.UserName == "Rival");
		Assert.Equal("Town021", rival.Level);
		Assert.True(rival.Levels.ContainsKey("Battleground01"));
		// An opponent from the search is accepted, and CancelGame then drops it.
		FServer.Game.SelectedOpponent = rival;
		Assert.Same(rival, FServer.Game.SelectedOpponent);
		FServer.Game.CancelGame();
		// an opponent from no slot nor search is not selected
		FServer.Game.SelectedOpponent = FCandidateOpponent.Create(new Valleza.Shared.Data.HumanOpponent { OpponentId = "nobody" });
		Assert.Null(FServer.Game.SelectedOpponent);

		// the FVP pregame's "different opponent" asks the server for a new one in its slot
		OpenMap();
		int gold = FApp.PlayerData.Gold;
		// The level name has to be set before the page is shown.
		FApp.HUD.PageFVPPreGame.LevelName = "Town021";
		Player.Show(FApp.HUD.PageFVPPreGame);
		Player.Tap("DiffOpponentsButton", 5);
		Assert.True(GameServerFixture.Until(() => FServer.Player.GetOpponent(0) != null && Player.Screen.Contains("FOpponent")));
		FCandidateOpponent other = FServer.Player.GetOpponent(0);
		Assert.NotEqual(FServer.Auth.AccountId, other.Player.AccountId);
		Assert.Contains("text=\"" + other.Player.UserName + "\"", Player.Screen);
		// Asking for a different opponent costs NewOpponentCost gold; the next line gives it back
		// so later tests see the same gold.
		Assert.Equal(gold - FApp.PlayerVariables.NewOpponentCost, FApp.PlayerData.Gold);
		FApp.PlayerData.EarnResource("Gold", FApp.PlayerVariables.NewOpponentCost);
		Player.Home();
	}

	[Fact]
	public void AmbassadorsOfferedAreFilteredByTheCivAndTheLimit()
	{
		mServer.Online();
		// A second account offers a Brute, which must not be listed for Realm.
		mServer.Post("RIVAL2", ("LoginCommand", new JsonObject { ["DisplayName"] = "Brutus" }),
			("AmbassadorMakeAvailableCommand", new JsonObject { ["CardName"] = "Brute", ["XP"] = 3 }));
		mServer.Post(GameServerFixture.cRival, ("LoginCommand", new JsonObject { ["DisplayName"] = "Rival" }),
			("AmbassadorMakeAvailableCommand", new JsonObject { ["CardName"] = "Archer", ["XP"] = 5 }));

		List<FAvailableAmbassador> realm = null;
		FServer.Ambassador.GetAvailable("Realm", 10, (list) => realm = list);
		Assert.True(GameServerFixture.Until(() => realm != null));
		Assert.Contains(realm, a => a.CardName == "Archer" && a.Player.UserName == "Rival");
		Assert.DoesNotContain(realm, a => a.CardName == "Brute");

		List<FAvailableAmbassador> one = null;
		FServer.Ambassador.GetAvailable("Realm", 1, (list) => one = list);
		Assert.True(GameServerFixture.Until(() => one != null));
		// A limit of 1 returns a single ambassador even though more are available.
		Assert.Single(one);
	}

	[Fact]
	public void WithTheServerStoppedTheGamePlaysOffline()
	{
		mServer.Online();
		mServer.Stop();
		// The refresh finds the server gone, and the client then turns the server off.
		FServer.Guild.Refresh();
		Assert.True(GameServerFixture.Until(() => !FServer.EnableServer));
		Assert.False(FServer.HaveEstablished);

		// With the server off, a refresh leaves no batch waiting to be sent.
		FServer.Guild.Refresh();
		Assert.False(FServer.Client.HasOutstandingBatch());

		OpenMap();
		Player.Tap("Guilds", 60);
		Assert.Same(FApp.HUD.PageGuilds, FApp.HUD.TopPage);
		// Offline, the guilds page shows the gear image instead of its name field.
		Assert.Contains("image=UIGear.png", Player.Screen);
		Assert.DoesNotContain("\"GuildName\"", Player.Screen);
		Player.Home();

		// the command that finds the server gone still answers the page that waits for it
		mServer.Online();
		OpenMap();
		Player.Tap("Guilds", 60);
		TapText("Create", 30, "Dragon");
		Player.Tap("GuildName", 5);
		Player.Run("type Knights");
		// The server is stopped between typing and Create, so the create command is the one that
		// finds it gone.
		mServer.Stop();
		Player.Tap("Create", 60);
		Assert.True(GameServerFixture.Until(() => Player.Screen.Contains("text=\"Guild create failed\"")), Player.Screen);
		Assert.False(FServer.EnableServer);
		Player.Home();
	}

	// a scripted server: the context of a login and the delta of a result update the player data; a refused command restarts the session
	[Fact]
	public void ContextAndDeltaUpdateThePlayerAndAnOutOfSyncCommandRestartsTheSession()
	{
		Player.Home();
		int gold = FApp.PlayerData.Gold;
		// Moves the gold by 77 in a direction that can't go below zero: 50 becomes 127, 200
		// becomes 123.
		int change = gold >= 77 ? -77 : 77;
		int wins = FApp.PlayerData.TotalWins;
		FLevelInfo town = FApp.PlayerData.GetLevelInfo("Town001", true);
		string guid = town.GUID;
		JsonObject resources = new JsonObject();
		foreach (KeyValuePair<string, float> kvp in FApp.PlayerData.Resources)
			resources[kvp.Key] = kvp.Key == "Gold" ? kvp.Value + change : kvp.Value;
		JsonObject recipes = new JsonObject();
		foreach (KeyValuePair<string, int> kvp in FApp.PlayerData.Inventory)
			recipes[kvp.Key] = kvp.Value;
		// The login context holds the current resources with gold shifted by change, the recipes
		// and a few player fields, so only the gold visibly differs.
		JsonObject context = new JsonObject
		{
			["Player"] = new JsonObject
			{
				["Resources"] = resources, ["Recipes"] = recipes, ["LastCivPlayed"] = FApp.PlayerData.LastCivPlayed,
				["CurrentStoryLevel"] = FApp.PlayerData.CurrentStoryLevel, ["ConsecutiveDaysPlayed"] = FApp.PlayerData.ConsecutiveDaysPlayed
			}
		};
		List<string> received = new List<string>();
		int port = GameServerFixture.FreePort();
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Thread serving = new Thread(() =>
		{
			while (listener.IsListening)
			{
				HttpListenerContext http;
				// GetContext throws once the listener is stopped in the finally, which ends this
				// thread.
				try { http = listener.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
				JsonArray results = new JsonArray();
				foreach (JsonNode command in JsonNode.Parse(new StreamReader(http.Request.InputStream).ReadToEnd())["Commands"].AsArray())
				{
					string type = (string)command["Type"];
					lock (received) received.Add(type);
					// Every command succeeds except BuildingCollectCommand, which fails with the
					// reason OutOfSync.
					JsonObject body = new JsonObject { ["WasSuccessful"] = type != "BuildingCollectCommand", ["Reason"] = "OutOfSync" };
					if (type == "LoginCommand")
						body = new JsonObject { ["WasSuccessful"] = true, ["DisplayName"] = "Synced", ["Context"] = context.DeepClone() };
					else if (type == "GuildRefreshCommand")
						body["Delta"] = new JsonObject { ["NewLevelGuids"] = new JsonObject { ["Town001"] = "guid-from-server" } };
					results.Add(new JsonObject { ["Type"] = type == "LoginCommand" ? "LoginCommandResult" : type == "GuildRefreshCommand" ? "GuildRefreshResult" : "CommandResult", ["Body"] = body });
				}
				byte[] answer = Encoding.UTF8.GetBytes(new JsonObject { ["Results"] = results }.ToJsonString());
				http.Response.OutputStream.Write(answer, 0, answer.Length);
				http.Response.Close();
			}
		});
		serving.Start();
		try
		{
			GameServerFixture.Connect("4f6f;http://127.0.0.1:" + port + "/");
			Assert.True(FServer.HaveEstablished);
			// The login context is applied to the player data, so the gold is now gold + change.
			Assert.Equal(gold + change, FApp.PlayerData.Gold);

			FServer.Guild.Refresh();
			// Checks both the level info kept from before and a fresh lookup for the GUID from the
			// delta.
			Assert.True(GameServerFixture.Until(() => town.GUID == "guid-from-server" || FApp.PlayerData.GetLevelInfo("Town001", false).GUID == "guid-from-server"));

			FServer.Player.CollectFromBuilding("Town001", 0);
			// The refused collect restarts the session, so a second LoginCommand arrives and a
			// session is then established again.
			Assert.True(GameServerFixture.Until(() => { lock (received) return received.Count(t => t == "LoginCommand") == 2; }));
			Assert.True(GameServerFixture.Until(() => FServer.HaveEstablished));
		}
		finally
		{
			listener.Stop();
			listener.Close();
			FApp.PlayerData.GetLevelInfo("Town001", true).GUID = guid;
			FApp.PlayerData.EarnResource("Gold", gold - FApp.PlayerData.Gold);
			FApp.PlayerData.TotalWins = wins;
			mServer.Online();
		}
	}
}
