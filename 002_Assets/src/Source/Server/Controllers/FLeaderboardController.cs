using System;
using System.Collections.Generic;
using PlayFab;
using Valleza.Shared.Data;
using Valleza.Server.Data;

namespace Valleza.Server.Controllers
{
    /// <summary>
    /// Reads PlayFab statistics leaderboards for the signed-in player.
    /// </summary>
    public class FLeaderboardController : FServerControllerBase
    {
        public FLeaderboardController(VallezaClient client)
            : base(client)
        {
        }

        /// <summary>
        /// Reset controller state.
        /// </summary>
        public override void Reset()
        {
        }

        /// <summary>
        /// Call <paramref name="callback"/> with the list of clients aggregate leaderboard entries.
        /// </summary>
        /// <param name="aggregateName">Name of leaderboard to pull from.</param>
        public void GetAggregateLevelEntries(string aggregateName, Action<List<FLeaderboardPlayer>> callback)
        {
            GetEntries(GetAggregateLeaderboardName(aggregateName), callback);
        }

        /// <summary>
        /// The aggregate name is used unchanged as the PlayFab statistic name.
        /// </summary>
        public string GetAggregateLeaderboardName(string aggregateName)
        {
            return aggregateName;
        }

        /// <summary>
        /// Call <paramref name="callback"/> with the list of clients entries in the given <paramref name="leaderboard"/>.
        /// </summary>
        /// <param name="leaderboard">Name of leaderboard to pull from.</param>
        protected void GetEntries(string leaderboard, Action<List<FLeaderboardPlayer>> callback)
        {
            // Offline gives an empty list, the same as a PlayFab error, so callers cannot tell the
            // two apart.
            if (!FServer.HaveEstablished)
            {
                callback(new List<FLeaderboardPlayer>());
                return;
            }
            // Ten entries per side, so MaxResultsCount is 20 entries around the current user.
            int resultCount = 10;
            GetLeaderboardAroundCurrentUserRequest request = new GetLeaderboardAroundCurrentUserRequest
            {
                MaxResultsCount = resultCount * 2,
                StatisticName = leaderboard
            };
            PlayFabClientAPI.GetLeaderboardAroundCurrentUser(request,
                (result) =>
                {
                    List<FLeaderboardPlayer> leaderboardPlayers = new List<FLeaderboardPlayer>();
                    result.Leaderboard.ForEach((entry) => leaderboardPlayers.Add(new FLeaderboardPlayer(entry)));
                    callback(leaderboardPlayers);
                },
                (error) =>
                {
                    // Errors are not passed on and are reported as an empty list.
                    callback(new List<FLeaderboardPlayer>());
                });
        }
    }
}
