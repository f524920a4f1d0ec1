// Stand-in for the Valleza game server: answers each command batch the client posts with a success and the objects the command names, keeping only what clients sent it (no game rules), rolling a bought store item's loot table from the game's data files and handing out a new GUID for a level built on or collected from.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml;

public static class Program
{
	public const int cDefaultPort = 5817;

	// GameServer [port] [folder served to GET requests, e.g. News/News.xml]
	public static int Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : cDefaultPort;
		string files = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "Files"));
		GameServer server = new GameServer();
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Console.WriteLine("GameServer listening on http://127.0.0.1:" + port + "/");
		while (listener.IsListening)
		{
			HttpListenerContext context = listener.GetContext();
			try
			{
				Serve(server, files, context);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				context.Response.StatusCode = 500;
			}
			finally
			{
				context.Response.Close();
			}
		}
		return 0;
	}

	private static void Serve(GameServer server, string files, HttpListenerContext context)
	{
		string path = context.Request.Url.AbsolutePath.TrimStart('/');
		byte[] answer = null;
		if (context.Request.HttpMethod == "POST" && path == "Commands")
		{
			using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
			{
				answer = Encoding.UTF8.GetBytes(server.HandleBatch(reader.ReadToEnd()));
			}
			context.Response.ContentType = "application/json";
		}
		else if (context.Request.HttpMethod == "GET")
		{
			string file = Path.GetFullPath(Path.Combine(files, path));
			if (file.StartsWith(files + Path.DirectorySeparatorChar) && File.Exists(file))
			{
				answer = File.ReadAllBytes(file);
			}
		}
		if (answer == null)
		{
			context.Response.StatusCode = 404;
			return;
		}
		context.Response.ContentLength64 = answer.Length;
		context.Response.OutputStream.Write(answer, 0, answer.Length);
	}
}

public class GameServer
{
	private class Account
	{
		public string Id;
		public string Name;
		public string Civ;
		public string LastLevel;
		public JsonObject Ambassador;
		public string GuildId;
		public string PendingRequestId;
		public string PendingGuildName;
		public Dictionary<string, JsonArray> Battlegrounds = new Dictionary<string, JsonArray>();
		public Dictionary<string, JsonObject> Buildings = new Dictionary<string, JsonObject>();
		public Dictionary<int, JsonObject> Opponents = new Dictionary<int, JsonObject>();
		public JsonArray NewAttacks = new JsonArray();
		public JsonArray RecentAttacks = new JsonArray();

		public JsonObject Info()
		{
			return new JsonObject { ["PlayFabId"] = Id, ["Username"] = Name };
		}
	}

	private class Guild
	{
		public string Id;
		public string Name;
		public List<JsonObject> Members = new List<JsonObject>();
		public List<JsonObject> Requests = new List<JsonObject>();
	}

	private class Candidate
	{
		public string AccountId;
		public JsonObject Opponent;
	}

	private class Game
	{
		public string AttackerId;
		public string MapType;
		public Candidate Opponent;
		public DateTime StartUtc;
		public List<string> Cards;
	}

	private Dictionary<string, Account> mAccounts = new Dictionary<string, Account>();
	private Dictionary<string, Guild> mGuilds = new Dictionary<string, Guild>();
	private Dictionary<string, Candidate> mCandidates = new Dictionary<string, Candidate>();
	private Dictionary<string, Game> mGames = new Dictionary<string, Game>();
	private int mOpponentTurn;
	private Random mRandom = new Random();
	// the game's own data files, copied beside the build: Resources/Data/StoreItems.xml and Loot.xml
	private XmlDocument mStoreItems = LoadData("StoreItems.xml");
	private XmlDocument mLoot = LoadData("Loot.xml");

	public string HandleBatch(string body)
	{
		JsonObject batch = JsonNode.Parse(body).AsObject();
		Account account = GetAccount((string)batch["AccountId"] ?? "anonymous");
		JsonArray results = new JsonArray();
		foreach (JsonNode entry in batch["Commands"].AsArray())
		{
			string type = (string)entry["Type"];
			JsonObject command = entry["Body"] as JsonObject ?? new JsonObject();
			Console.WriteLine(account.Id + " " + type + " " + command.ToJsonString());
			JsonObject result = new JsonObject { ["WasSuccessful"] = true };
			string resultType = Execute(account, type, command, result);
			results.Add(new JsonObject { ["Type"] = resultType, ["Body"] = result });
		}
		return new JsonObject { ["Results"] = results }.ToJsonString();
	}

	private string Execute(Account account, string type, JsonObject command, JsonObject result)
	{
		switch (type)
		{
			case "LoginCommand":
				account.Name = Valid((string)command["DisplayName"]) ? (string)command["DisplayName"] : account.Name;
				result["DisplayName"] = account.Name;
				result["Context"] = Context(account);
				account.RecentAttacks = Concat(account.RecentAttacks, account.NewAttacks);
				account.NewAttacks = new JsonArray();
				return "LoginCommandResult";
			case "ClearProgressCommand":
				LeaveGuild(account);
				CancelRequest(account);
				mAccounts[account.Id] = new Account { Id = account.Id, Name = account.Name };
				return "CommandResult";
			case "AmbassadorMakeAvailableCommand":
				account.Ambassador = new JsonObject { ["CardName"] = command["CardName"]?.DeepClone(), ["XP"] = command["XP"]?.DeepClone() };
				return "CommandResult";
			case "AmbassadorGetAvailableCommand":
				result["Ambassadors"] = new JsonArray(Others(account).Append(account).Where(a => a.Ambassador != null).Select(a => (JsonNode)new JsonObject
				{
					["AccountId"] = a.Id, ["UserName"] = a.Name, ["CardName"] = a.Ambassador["CardName"]?.DeepClone(), ["XP"] = a.Ambassador["XP"]?.DeepClone()
				}).ToArray());
				return "AmbassadorGetAvailableCommandResult";
			case "BattlegroundSaveCommand":
				account.Battlegrounds[(string)command["LevelName"]] = (command["Placements"] as JsonArray ?? new JsonArray()).DeepClone().AsArray();
				account.LastLevel = (string)command["LevelName"];
				return "CommandResult";
			case "BuildingConstructCommand":
				JsonObject building;
				string buildable = (string)command["AggregateBuildableType"];
				if (!account.Buildings.TryGetValue((string)command["LevelName"], out building) || (string)building["AggregateBuildableType"] != buildable)
				{
					building = new JsonObject { ["AggregateBuildableType"] = buildable, ["BuildableLevel"] = 0 };
					account.Buildings[(string)command["LevelName"]] = building;
				}
				building["BuildableLevel"] = (int)building["BuildableLevel"] + 1;
				NewLevelGuid(command, result);
				return "CommandResult";
			case "BuildingCollectCommand":
				NewLevelGuid(command, result);
				return "CommandResult";
			case "BuildingSellCommand":
				account.Buildings.Remove((string)command["LevelName"]);
				return "CommandResult";
			case "BuildingStartWorkCommand":
				result["Timer"] = DateTime.UtcNow;
				return "BuildingStartWorkCommandResult";
			case "PurchaseStoreItemCommand":
				result["PurchasedItems"] = RollStoreItem((string)command["ItemIdentifier"], command["Amount"]?.GetValue<int>() ?? 1);
				return "PurchaseStoreItemCommandResult";
			case "FindOpponentsCommand":
				account.LastLevel = (string)command["LevelName"];
				JsonObject opponents = new JsonObject();
				foreach (Account owner in Others(account).Append(account).Take(3))
				{
					JsonObject opponent = MakeOpponent(owner, account.LastLevel);
					opponents[(string)opponent["OpponentId"]] = opponent;
				}
				result["Opponents"] = opponents;
				return "FindOpponentsCommandResult";
			case "NewOpponentCommand":
				ReplaceOpponent(account, command["Slot"]?.GetValue<int>() ?? 0, result);
				return "CommandResult";
			case "StartGameCommand":
				StartGame(account, command, result);
				return "StartGameCommandResult";
			case "FinishGameCommand":
				FinishGame(account, command);
				return "CommandResult";
			case "GuildCreateCommand":
				LeaveGuild(account);
				CancelRequest(account);
				Guild created = new Guild { Id = Guid.NewGuid().ToString(), Name = (string)command["GuildName"] };
				created.Members.Add(new JsonObject { ["Player"] = account.Info(), ["Role"] = "Leader" });
				mGuilds[created.Id] = created;
				account.GuildId = created.Id;
				result["Guild"] = GuildInfo(created, false);
				result["Roster"] = Clone(created.Members);
				return "GuildCreateCommandResult";
			case "GuildFindCommand":
				string search = (string)command["GuildName"] ?? string.Empty;
				result["Guilds"] = new JsonArray(mGuilds.Values.Where(g => g.Name != null && g.Name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
					.Select(g => (JsonNode)GuildInfo(g, true)).ToArray());
				return "GuildFindCommandResult";
			case "GuildJoinCommand":
				CancelRequest(account);
				Guild joined;
				if (command["CancelRequest"]?.GetValue<bool>() != true && mGuilds.TryGetValue((string)command["GuildID"] ?? string.Empty, out joined) && account.GuildId == null)
				{
					JsonObject request = new JsonObject
					{
						["TypeVersion"] = 1, ["RequestID"] = Guid.NewGuid().ToString(), ["GuildID"] = joined.Id,
						["RequestingPlayer"] = account.Info(), ["SentUtc"] = DateTime.UtcNow
					};
					joined.Requests.Add(request);
					account.PendingRequestId = (string)request["RequestID"];
					account.PendingGuildName = joined.Name;
				}
				return "CommandResult";
			case "GuildHandleRequestCommand":
				HandleRequest((string)command["RequestID"], command["Accept"]?.GetValue<bool>() == true);
				return "CommandResult";
			case "GuildEditMemberCommand":
				EditMember(account, (string)command["Op"], (string)command["MemberID"]);
				return "CommandResult";
			case "GuildLeaveCommand":
				LeaveGuild(account);
				return "CommandResult";
			case "GuildRefreshCommand":
				Guild mine = MyGuild(account);
				result["Guild"] = mine != null ? GuildInfo(mine, false) : null;
				result["Roster"] = mine != null ? Clone(mine.Members) : null;
				result["Requests"] = mine != null ? Clone(mine.Requests) : null;
				return "GuildRefreshResult";
			default:
				return "CommandResult";
		}
	}

	private Account GetAccount(string id)
	{
		Account account;
		if (!mAccounts.TryGetValue(id, out account))
		{
			account = new Account { Id = id };
			mAccounts[id] = account;
		}
		return account;
	}

	private IEnumerable<Account> Others(Account account)
	{
		return mAccounts.Values.Where(a => a != account);
	}

	private JsonObject Context(Account account)
	{
		Guild guild = MyGuild(account);
		JsonArray slots = new JsonArray();
		int slotCount = account.Opponents.Count == 0 ? 0 : account.Opponents.Keys.Max() + 1;
		for (int i = 0; i < slotCount; i++)
		{
			slots.Add(account.Opponents.ContainsKey(i) ? account.Opponents[i].DeepClone() : null);
		}
		return new JsonObject
		{
			["Player"] = new JsonObject
			{
				["GuildID"] = account.GuildId, ["GuildName"] = guild != null ? guild.Name : null,
				["PendingGuildRequestID"] = account.PendingRequestId, ["PendingGuildName"] = account.PendingGuildName,
				["NewAttacks"] = account.NewAttacks.DeepClone(), ["RecentAttacks"] = account.RecentAttacks.DeepClone(), ["Opponents"] = slots
			},
			["Guild"] = guild != null ? GuildInfo(guild, false) : null,
			["GuildRoster"] = guild != null ? Clone(guild.Members) : null,
			["GuildRequests"] = guild != null ? Clone(guild.Requests) : null,
			["Ambassador"] = account.Ambassador != null ? account.Ambassador.DeepClone() : null
		};
	}

	private JsonObject MakeOpponent(Account owner, string level)
	{
		JsonObject deck = new JsonObject();
		JsonObject levels = new JsonObject();
		foreach (string name in owner.Battlegrounds.Keys.Union(owner.Buildings.Keys))
		{
			JsonArray defenses = new JsonArray();
			JsonArray placements;
			if (owner.Battlegrounds.TryGetValue(name, out placements))
			{
				foreach (JsonNode placement in placements)
				{
					if (Valid((string)placement["HeroName"]))
					{
						deck[(string)placement["HeroName"]] = new JsonObject
						{
							["XP"] = 1, ["BattlegroundDeployment"] = name, ["BattlegroundX"] = placement["X"]?.DeepClone(), ["BattlegroundZ"] = placement["Z"]?.DeepClone()
						};
					}
					else
					{
						defenses.Add(placement.DeepClone());
					}
				}
			}
			JsonObject building;
			owner.Buildings.TryGetValue(name, out building);
			levels[name] = new JsonObject
			{
				["AggregateBuildableType"] = building != null ? building["AggregateBuildableType"]?.DeepClone() : null,
				["BuildableLevel"] = building != null ? building["BuildableLevel"]?.DeepClone() : 0,
				["UpgradeState"] = "None", ["Defenses"] = defenses
			};
		}
		JsonObject opponent = new JsonObject
		{
			["OpponentId"] = Guid.NewGuid().ToString(), ["Level"] = level, ["Player"] = owner.Info(), ["Civ"] = owner.Civ,
			["Deck"] = deck, ["Levels"] = levels, ["AmbassadorCard"] = owner.Ambassador != null ? owner.Ambassador["CardName"]?.DeepClone() : null,
			["AmbassadorXP"] = owner.Ambassador != null ? owner.Ambassador["XP"]?.DeepClone() : 0,
			["WinLoot"] = new JsonArray(), ["LossLoot"] = new JsonArray(), ["Resources"] = new JsonArray(), ["CreatedUtc"] = DateTime.UtcNow
		};
		mCandidates[(string)opponent["OpponentId"]] = new Candidate { AccountId = owner.Id, Opponent = opponent };
		return (JsonObject)opponent.DeepClone();
	}

	private void ReplaceOpponent(Account account, int slot, JsonObject result)
	{
		JsonObject previous;
		string level = account.Opponents.TryGetValue(slot, out previous) ? (string)previous["Level"] : account.LastLevel;
		level = level ?? mAccounts.Values.SelectMany(a => a.Battlegrounds.Keys).FirstOrDefault();
		if (level == null)
		{
			return;
		}
		List<Account> owners = Others(account).ToList();
		Account owner = owners.Count > 0 ? owners[mOpponentTurn++ % owners.Count] : account;
		JsonObject opponent = MakeOpponent(owner, level);
		account.Opponents[slot] = opponent;
		result["Delta"] = new JsonObject { ["ReplacementOpponents"] = new JsonObject { [slot.ToString()] = opponent.DeepClone() } };
	}

	// the client seeds a building's loot with its level's GUID and clears it on collecting: each build or collect gets a new one
	private void NewLevelGuid(JsonObject command, JsonObject result)
	{
		result["Delta"] = new JsonObject { ["NewLevelGuids"] = new JsonObject { [(string)command["LevelName"]] = Guid.NewGuid().ToString() } };
	}

	// what the store item's LootTable rolls, once for each one bought, as name and count pairs (e.g. Recipe.IronOre, Card.Rarity.Common)
	private JsonArray RollStoreItem(string name, int amount)
	{
		List<string> items = new List<string>();
		XmlElement item = mStoreItems.GetElementsByTagName("StoreItem").OfType<XmlElement>().FirstOrDefault(e => e.GetAttribute("Name") == name);
		XmlElement table = item != null ? LootTable(item.GetAttribute("LootTable")) : null;
		for (int i = 0; table != null && i < amount; i++)
		{
			Roll(table, items);
		}
		return new JsonArray(items.GroupBy(n => n).Select(g => (JsonNode)new JsonObject { ["Key"] = g.Key, ["Value"] = g.Count() }).ToArray());
	}

	private XmlElement LootTable(string name)
	{
		return mLoot.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(t => t.GetAttribute("Name") == name);
	}

	// Loot.xml as the client's loot nodes read it: Count or MinCount..MaxCount times, a String gives its name, an Or one of its
	// entries by Weight, an Include the named table, a table or an And each of its entries
	private void Roll(XmlElement node, List<string> items)
	{
		int count = Number(node, "Count", -1);
		int min = count >= 0 ? count : Number(node, "MinCount", -1);
		int max = count >= 0 ? count : Number(node, "MaxCount", -1);
		min = min >= 0 ? min : (max >= 0 ? max : 1);
		max = max >= 0 ? max : min;
		List<XmlElement> entries = node.ChildNodes.OfType<XmlElement>().Where(e => e.Name != "Require").ToList();
		XmlElement included = node.Name == "Include" ? LootTable(node.GetAttribute("Name")) : null;
		for (int times = mRandom.Next(Math.Min(min, max), Math.Max(min, max) + 1); times > 0; times--)
		{
			if (node.Name == "String")
			{
				items.Add(node.GetAttribute("Name"));
			}
			else if (included != null)
			{
				Roll(included, items);
			}
			else if (node.Name == "Or")
			{
				int pick = mRandom.Next(entries.Sum(e => Number(e, "Weight", 1)));
				XmlElement entry = entries.FirstOrDefault(e => (pick -= Number(e, "Weight", 1)) < 0);
				if (entry != null)
				{
					Roll(entry, items);
				}
			}
			else if (node.Name == "LootTable" || node.Name == "And")
			{
				entries.ForEach(e => Roll(e, items));
			}
		}
	}

	private static int Number(XmlElement element, string attribute, int otherwise)
	{
		int value;
		return int.TryParse(element.GetAttribute(attribute), out value) ? value : otherwise;
	}

	private static XmlDocument LoadData(string file)
	{
		XmlDocument document = new XmlDocument();
		document.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "Data", file));
		return document;
	}

	private void StartGame(Account account, JsonObject command, JsonObject result)
	{
		string gameId = Valid((string)command["GameId"]) ? (string)command["GameId"] : Guid.NewGuid().ToString();
		Candidate candidate;
		mCandidates.TryGetValue(gameId, out candidate);
		account.Civ = (string)command["CivName"] ?? account.Civ;
		JsonObject cards = command["CardsEquipped"] as JsonObject;
		mGames[gameId] = new Game
		{
			AttackerId = account.Id, MapType = (string)command["MapType"], Opponent = candidate, StartUtc = DateTime.UtcNow,
			Cards = cards != null ? cards.Select(kvp => kvp.Key).ToList() : new List<string>()
		};
		result["StartedGame"] = new JsonObject
		{
			["GameId"] = gameId, ["MapType"] = command["MapType"]?.DeepClone(), ["Opponent"] = candidate != null ? candidate.Opponent.DeepClone() : null
		};
	}

	// An FVP attack on another player's battleground goes into the defender's attack log.
	private void FinishGame(Account account, JsonObject command)
	{
		Game game;
		if (!mGames.TryGetValue((string)command["Id"] ?? string.Empty, out game))
		{
			return;
		}
		mGames.Remove((string)command["Id"]);
		if (game.MapType != "FVP" || game.Opponent == null)
		{
			return;
		}
		Account defender = GetAccount(game.Opponent.AccountId);
		string level = (string)game.Opponent.Opponent["Level"];
		List<string> deadAttackers = Strings(command["DeadAttackers"]);
		List<string> deadBuildings = Strings(command["DeadBuildingGuids"]);
		JsonObject attackers = new JsonObject();
		foreach (string card in game.Cards)
		{
			attackers[card] = !deadAttackers.Contains(card);
		}
		JsonObject buildings = new JsonObject();
		JsonArray placements;
		if (level != null && defender.Battlegrounds.TryGetValue(level, out placements))
		{
			foreach (JsonNode placement in placements.Where(p => deadBuildings.Contains((string)p["GUID"]) && Valid((string)p["DefenseName"])))
			{
				string name = (string)placement["DefenseName"];
				buildings[name] = (buildings[name] != null ? (int)buildings[name] : 0) + 1;
			}
		}
		defender.NewAttacks.Add(new JsonObject
		{
			["AccountId"] = account.Id, ["UserName"] = account.Name, ["LevelName"] = level, ["AttackerWon"] = command["Win"]?.DeepClone(),
			["StartUtc"] = game.StartUtc, ["EndUtc"] = DateTime.UtcNow, ["Attackers"] = attackers,
			["DeadDefenders"] = new JsonArray(Strings(command["DeadDefenders"]).Select(s => (JsonNode)s).ToArray()), ["DeadBuildings"] = buildings
		});
	}

	private Guild MyGuild(Account account)
	{
		Guild guild = null;
		if (account.GuildId != null && !mGuilds.TryGetValue(account.GuildId, out guild))
		{
			account.GuildId = null;
		}
		return guild;
	}

	private JsonObject GuildInfo(Guild guild, bool withMembers)
	{
		JsonObject info = new JsonObject { ["GuildID"] = guild.Id, ["GuildName"] = guild.Name };
		if (withMembers)
		{
			info["Members"] = Clone(guild.Members);
		}
		return info;
	}

	private JsonObject Member(Guild guild, string accountId)
	{
		return guild.Members.FirstOrDefault(m => (string)m["Player"]["PlayFabId"] == accountId);
	}

	private void LeaveGuild(Account account)
	{
		Guild guild = MyGuild(account);
		account.GuildId = null;
		if (guild == null)
		{
			return;
		}
		guild.Members.Remove(Member(guild, account.Id));
		if (guild.Members.Count == 0)
		{
			mGuilds.Remove(guild.Id);
			foreach (JsonObject request in guild.Requests.ToList())
			{
				HandleRequest((string)request["RequestID"], false);
			}
		}
	}

	private void CancelRequest(Account account)
	{
		foreach (Guild guild in mGuilds.Values)
		{
			guild.Requests.RemoveAll(r => (string)r["RequestID"] == account.PendingRequestId);
		}
		account.PendingRequestId = null;
		account.PendingGuildName = null;
	}

	private void HandleRequest(string requestId, bool accept)
	{
		foreach (Guild guild in mGuilds.Values.ToList())
		{
			JsonObject request = guild.Requests.FirstOrDefault(r => (string)r["RequestID"] == requestId);
			if (request == null)
			{
				continue;
			}
			guild.Requests.Remove(request);
			Account requester = GetAccount((string)request["RequestingPlayer"]["PlayFabId"]);
			requester.PendingRequestId = null;
			requester.PendingGuildName = null;
			if (accept && requester.GuildId == null)
			{
				guild.Members.Add(new JsonObject { ["Player"] = requester.Info(), ["Role"] = "Member" });
				requester.GuildId = guild.Id;
			}
		}
	}

	// Roles as the client moves them: Member, Officer, Leader; a promotion to Leader makes the old leader an Officer.
	private void EditMember(Account account, string op, string memberId)
	{
		Guild guild = MyGuild(account);
		JsonObject member = guild != null ? Member(guild, memberId) : null;
		if (member == null)
		{
			return;
		}
		string[] roles = { "Member", "Officer", "Leader" };
		int rank = Math.Max(Array.IndexOf(roles, (string)member["Role"]), 0);
		if (op == "Kick")
		{
			guild.Members.Remove(member);
			GetAccount(memberId).GuildId = null;
		}
		else if (op == "Promote")
		{
			member["Role"] = roles[Math.Min(rank + 1, 2)];
			JsonObject self = Member(guild, account.Id);
			if ((string)member["Role"] == "Leader" && self != null && self != member && (string)self["Role"] == "Leader")
			{
				self["Role"] = "Officer";
			}
		}
		else if (op == "Demote")
		{
			member["Role"] = roles[Math.Max(rank - 1, 0)];
		}
	}

	private static JsonArray Clone(List<JsonObject> list)
	{
		return new JsonArray(list.Select(o => o.DeepClone()).ToArray());
	}

	private static JsonArray Concat(JsonArray a, JsonArray b)
	{
		return new JsonArray(a.Concat(b).Select(n => n.DeepClone()).ToArray());
	}

	private static List<string> Strings(JsonNode node)
	{
		JsonArray array = node as JsonArray;
		return array != null ? array.Select(n => (string)n).ToList() : new List<string>();
	}

	private static bool Valid(string s)
	{
		return !string.IsNullOrEmpty(s);
	}
}
