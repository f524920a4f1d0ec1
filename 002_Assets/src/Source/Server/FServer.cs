/*
 * Static entry point to the game server. Init builds the client once, creates one controller of
 * each kind over it and a persistent pump object whose Update drives Client.Update every frame.
 * Startup then logs in and, on success, hands the player context to every controller before
 * raising ContextReceived and EstablishedSession. Command results flow from the client through
 * OnResultReceived to the controllers and then to DeltaReceived. Shared static flags track whether
 * a session exists, whether the server is used at all, and a connection-lost message waiting for
 * the HUD.
 */
using System;
using System.Collections.Generic;
using PlayFab;
using UnityEngine;
using Valleza.Server.Controllers;
using Valleza.Server.Data;

namespace Valleza.Server
{
    public static class FServer
    {
        public enum ConnectionLostReason
        {
            OutOfSync
        }

        // Drives the client from the player loop: sends each frame's commands and hands out the answers.
        private class Pump : MonoBehaviour
        {
            private void Update()
            {
                if (Client != null)
                {
                    Client.Update();
                }
            }
        }

        private static List<FServerControllerBase> mControllers = new List<FServerControllerBase>();
        private static GameObject mPump;
        private static bool mHUDAvailable;
        private static ConnectionLostReason? mUnshownReason;
        private static bool mEstablished;

        /// <summary>
        /// Cleared by OnConnectionFailed; while it is false, Startup and Resume return at once and
        /// HaveEstablished reads false.
        /// </summary>
        public static bool EnableServer = true;

        public static bool HaveEstablished
        {
            // Both flags are required, so a session recorded before going offline does not count.
            get { return EnableServer && mEstablished; }
        }

        public static VallezaClient Client { get; private set; }
        public static FAuthController Auth { get; private set; }
        public static FAmbassadorController Ambassador { get; private set; }
        public static FPlayerController Player { get; private set; }
        public static FGuildController Guild { get; private set; }
        public static FGameController Game { get; private set; }
        public static FLeaderboardController Leaderboard { get; private set; }

        public static event Action<PlayerContext> ContextReceived;
        public static event Action<PlayerDelta, Command> DeltaReceived;
        public static event Action EstablishedSession;

        public static void Init()
        {
            if (Client == null)
            {
                Client = new VallezaClient(VallezaClient.ConfiguredServerUri);
                Client.ResultReceived += OnResultReceived;
                Client.ConnectionFailed += OnConnectionFailed;
                Auth = new FAuthController(Client);
                Ambassador = new FAmbassadorController(Client);
                Player = new FPlayerController(Client);
                Guild = new FGuildController(Client);
                Game = new FGameController(Client);
                Leaderboard = new FLeaderboardController(Client);
                // Registered only once, inside the Client check; this order is the order in which
                // every reset, context and delta reaches the controllers.
                mControllers.AddRange(new FServerControllerBase[] { Auth, Ambassador, Player, Guild, Game, Leaderboard });
            }
            if (mPump == null)
            {
                mPump = new GameObject("FServer");
                // Kept across scene loads so the client keeps being updated; it is created only
                // once.
                UnityEngine.Object.DontDestroyOnLoad(mPump);
                mPump.AddComponent<Pump>();
            }
            // Runs on every Init, so a repeated Init resets the connection even when the client
            // already exists.
            StartClient();
        }

        public static void StartClient()
        {
            string setting = FConfig.VallezaServerString ?? string.Empty;
            // The title id is the trimmed text before the first semicolon, e.g. "T1 ;rest" gives
            // "T1"; a null setting or one with no semicolon sets it to null.
            Valleza.PlayFab.PlayFabSettings.TitleId = setting.IndexOf(';') >= 0 ? setting.Substring(0, setting.IndexOf(';')).Trim() : null;
            Client.Reset(VallezaClient.ConfiguredServerUri);
            // A reset connection has no session until the next successful login.
            mEstablished = false;
        }

        public static void Startup()
        {
            if (!EnableServer || Client == null)
            {
                return;
            }
            // A null context leaves the session unestablished; the flag is set before ApplyContext
            // so that handlers already see HaveEstablished as true.
            Auth.Login((context) =>
            {
                if (context == null)
                {
                    Debug.LogWarning("FServer: no session with " + Client.ServerUri);
                    return;
                }
                mEstablished = true;
                ApplyContext(context);
                ReportStatistics();
                if (EstablishedSession != null)
                {
                    EstablishedSession();
                }
            });
        }

        public static void Resume()
        {
            if (!EnableServer || Client == null)
            {
                return;
            }
            // Without a session this is a full Startup, which raises EstablishedSession; with one,
            // only the context and the statistics are refreshed.
            if (!HaveEstablished)
            {
                Startup();
                return;
            }
            Auth.Login((context) =>
            {
                if (context != null)
                {
                    ApplyContext(context);
                    ReportStatistics();
                }
            });
        }

        public static void HUDAvailable()
        {
            mHUDAvailable = true;
            if (mUnshownReason.HasValue)
            {
                ShowConnectionLost(mUnshownReason.Value);
            }
        }

        public static void RestartGame(ConnectionLostReason reason, bool showMessage)
        {
            Debug.LogWarning("FServer: restarting the session (" + reason + ")");
            foreach (FServerControllerBase controller in mControllers)
            {
                // Controllers are cleared before the new login so their stale state is not mixed
                // with the fresh context.
                controller.Reset();
            }
            mEstablished = false;
            if (showMessage)
            {
                ShowConnectionLost(reason);
            }
            // Startup does nothing if a connection failure has disabled the server.
            Startup();
        }

        public static void ClearProgress(Action<string> failedCallback, Action callback)
        {
            // With no session the callback runs at once and nothing is sent to the server.
            if (!HaveEstablished)
            {
                if (callback != null)
                {
                    callback();
                }
                return;
            }
            ClearProgressCommand command = new ClearProgressCommand();
            command.OnExecute((commandResult, validity) =>
            {
                if (validity.IsSuccess)
                {
                    // On success the controllers are reset, the caller is told, and Resume logs in
                    // again to load the cleared progress; a failure passes only the reason string.
                    foreach (FServerControllerBase controller in mControllers)
                    {
                        controller.Reset();
                    }
                    if (callback != null)
                    {
                        callback();
                    }
                    Resume();
                }
                else if (failedCallback != null)
                {
                    failedCallback(validity.Reason);
                }
            });
            Client.Call(command);
        }

        // The player's progress is handed to the game only when the server holds it (a Player with resources).
        private static void ApplyContext(PlayerContext context)
        {
            // Every controller gets each context, even one without a player.
            foreach (FServerControllerBase controller in mControllers)
            {
                controller.OnContextReceived(context);
            }
            if (context.Player != null && context.Player.Resources != null && ContextReceived != null)
            {
                ContextReceived(context);
            }
        }

        private static void OnResultReceived(Command command, CommandResult result)
        {
            // Controllers update from the delta before outside DeltaReceived handlers run; a
            // result without a delta skips both.
            if (result.Delta != null)
            {
                foreach (FServerControllerBase controller in mControllers)
                {
                    controller.OnDeltaReceived(result.Delta, command);
                }
                if (DeltaReceived != null)
                {
                    DeltaReceived(result.Delta, command);
                }
            }
            if (command is FinishGameCommand && result.WasSuccessful)
            {
                // Only a successful finished game triggers a new statistics report.
                ReportStatistics();
            }
        }

        private static void OnConnectionFailed(string error)
        {
            Debug.LogWarning("FServer: cannot reach " + Client.ServerUri + " (" + error + "), playing offline");
            // The client then plays offline; nothing here sets EnableServer back to true.
            EnableServer = false;
            mEstablished = false;
        }

        private static void ShowConnectionLost(ConnectionLostReason reason)
        {
            if (!mHUDAvailable || FApp.HUD == null)
            {
                // Only the latest reason is kept until HUDAvailable; an earlier unshown reason is
                // overwritten.
                mUnshownReason = reason;
                return;
            }
            mUnshownReason = null;
            FApp.HUD.OpenOkDialog(FLoc.GetString("Server.ConnectionLost.Title"), FLoc.GetString("Server.ConnectionLost." + reason));
        }

        // Reports this player's leaderboard statistics (the aggregates marked Leaderboard) to PlayFab.
        private static void ReportStatistics()
        {
            if (FApp.PlayerData == null || FApp.PlayerAggregateManager == null)
            {
                return;
            }
            List<StatisticUpdate> statistics = new List<StatisticUpdate>();
            foreach (FPlayerAggregate aggregate in FApp.PlayerAggregateManager.GetAggregates())
            {
                if (aggregate.Leaderboard)
                {
                    FLevelInfo castle;
                    // CastleLevel is the only aggregate taken from the castle level, and the
                    // castle info it outputs is discarded; every other leaderboard aggregate
                    // reports the resource amount of the same name.
                    int value = aggregate.Name == "CastleLevel" ? FApp.PlayerData.GetCastleLevel(out castle) : FApp.PlayerData.GetResourceAmount(aggregate.Name);
                    statistics.Add(new StatisticUpdate { StatisticName = aggregate.Name, Value = value });
                }
            }
            // Sent with no result or error callbacks, so the outcome is ignored.
            PlayFabClientAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest { Statistics = statistics }, null, null);
        }
    }
}
