// Stand-in for the PlayFab client SDK: login, display name, statistics and the leaderboard around the current user, holding only this machine's player (PlayFab.json under persistentDataPath).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace PlayFab
{
	public class PlayFabError
	{
		public string ErrorMessage { get; set; }
	}

	public class LoginWithCustomIDRequest
	{
		public string CustomId { get; set; }
		public bool CreateAccount { get; set; }
	}

	public class LoginResult
	{
		public string PlayFabId { get; set; }
	}

	public class UpdateUserTitleDisplayNameRequest
	{
		public string DisplayName { get; set; }
	}

	public class UpdateUserTitleDisplayNameResult
	{
		public string DisplayName { get; set; }
	}

	public class StatisticUpdate
	{
		public string StatisticName { get; set; }
		public int Value { get; set; }
	}

	public class UpdatePlayerStatisticsRequest
	{
		public List<StatisticUpdate> Statistics { get; set; }
	}

	public class UpdatePlayerStatisticsResult
	{
	}

	public class GetLeaderboardAroundCurrentUserRequest
	{
		public string StatisticName { get; set; }
		public int? MaxResultsCount { get; set; }
	}

	public class PlayerLeaderboardEntry
	{
		public string PlayFabId { get; set; }
		public string DisplayName { get; set; }
		public int StatValue { get; set; }
		public int Position { get; set; }
	}

	public class GetLeaderboardAroundCurrentUserResult
	{
		public List<PlayerLeaderboardEntry> Leaderboard { get; set; }
	}

	public static class PlayFabClientAPI
	{
		private class LocalPlayer
		{
			public string PlayFabId { get; set; }
			public string DisplayName { get; set; }
			public Dictionary<string, int> Statistics { get; set; }
		}

		private static LocalPlayer sPlayer;
		private static bool sLoggedIn;

		private static string FilePath
		{
			get { return Path.Combine(UnityEngine.Application.persistentDataPath, "PlayFab.json"); }
		}

		/// <summary>
		/// Unlike the SDK, which answers over the network after the call returns, every method here
		/// runs its callback before returning. CreateAccount is ignored: an unknown id always gets
		/// a new account, where PlayFab reports an error.
		/// </summary>
		public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			if (request == null || string.IsNullOrEmpty(request.CustomId))
			{
				Fail(errorCallback, "CustomId is required");
				return;
			}
			byte[] hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(request.CustomId));
			string playFabId = Convert.ToHexString(hash).Substring(0, 16);
			LocalPlayer player = Load();
			// Only one player is kept, so logging in with another id replaces the saved player and
			// its statistics.
			if (player.PlayFabId != playFabId)
			{
				player = new LocalPlayer { PlayFabId = playFabId, Statistics = new Dictionary<string, int>() };
				Save(player);
			}
			sLoggedIn = true;
			if (resultCallback != null)
			{
				resultCallback(new LoginResult { PlayFabId = playFabId });
			}
		}

		public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			if (!sLoggedIn)
			{
				Fail(errorCallback, "Not logged in");
				return;
			}
			LocalPlayer player = Load();
			player.DisplayName = request.DisplayName;
			Save(player);
			if (resultCallback != null)
			{
				resultCallback(new UpdateUserTitleDisplayNameResult { DisplayName = player.DisplayName });
			}
		}

		public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			if (!sLoggedIn)
			{
				Fail(errorCallback, "Not logged in");
				return;
			}
			LocalPlayer player = Load();
			if (request.Statistics != null)
			{
				foreach (StatisticUpdate update in request.Statistics)
				{
					player.Statistics[update.StatisticName] = update.Value;
				}
			}
			Save(player);
			if (resultCallback != null)
			{
				resultCallback(new UpdatePlayerStatisticsResult());
			}
		}

		public static void GetLeaderboardAroundCurrentUser(GetLeaderboardAroundCurrentUserRequest request, Action<GetLeaderboardAroundCurrentUserResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			if (!sLoggedIn)
			{
				Fail(errorCallback, "Not logged in");
				return;
			}
			LocalPlayer player = Load();
			List<PlayerLeaderboardEntry> entries = new List<PlayerLeaderboardEntry>();
			int value;
			// The board holds at most the local player, at position 0. PlayFab would also list
			// other players.
			if (request.MaxResultsCount.GetValueOrDefault(10) > 0 && player.Statistics.TryGetValue(request.StatisticName ?? string.Empty, out value))
			{
				entries.Add(new PlayerLeaderboardEntry { PlayFabId = player.PlayFabId, DisplayName = player.DisplayName, StatValue = value, Position = 0 });
			}
			if (resultCallback != null)
			{
				resultCallback(new GetLeaderboardAroundCurrentUserResult { Leaderboard = entries });
			}
		}

		private static void Fail(Action<PlayFabError> errorCallback, string message)
		{
			if (errorCallback != null)
			{
				errorCallback(new PlayFabError { ErrorMessage = message });
			}
		}

		private static LocalPlayer Load()
		{
			if (sPlayer == null)
			{
				if (File.Exists(FilePath))
				{
					sPlayer = JsonSerializer.Deserialize<LocalPlayer>(File.ReadAllText(FilePath));
				}
				sPlayer = sPlayer ?? new LocalPlayer();
				sPlayer.Statistics = sPlayer.Statistics ?? new Dictionary<string, int>();
			}
			return sPlayer;
		}

		private static void Save(LocalPlayer player)
		{
			sPlayer = player;
			File.WriteAllText(FilePath, JsonSerializer.Serialize(player));
		}
	}
}
