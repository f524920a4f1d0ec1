/*
 * Signs the player in to PlayFab with a custom ID, then sends a LoginCommand and stores the
 * account ID and the display name the server returns. The callback receives the player context on
 * success and null when either step fails.
 */
using System;
using PlayFab;
using UnityEngine;
using Valleza.Server.Data;

namespace Valleza.Server.Controllers
{
    public class FAuthController : FServerControllerBase
    {
        public FAuthController(VallezaClient client)
            : base(client)
        {
        }

        public string AccountId { get; protected set; }
        public string DisplayName { get; protected set; }

        public override void Reset()
        {
        }
        public void Login(Action<PlayerContext> callback)
        {
            // Uses the saved player GUID when it is present and non-empty, otherwise the device
            // identifier. CreateAccount turns an unknown ID into a new account.
            string customId = FApp.PlayerData != null && FApp.PlayerData.PlayerGuid != Guid.Empty ? FApp.PlayerData.PlayerGuid.ToString() : SystemInfo.deviceUniqueIdentifier;
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = customId, CreateAccount = true },
                (loginResult) =>
                {
                    AccountId = loginResult.PlayFabId;
                    // The client gets the account ID before the LoginCommand is sent through it.
                    Client.AccountId = AccountId;
                    // The name sent is the one already held if FUtil.Valid accepts it, otherwise
                    // the device name.
                    LoginCommand command = new LoginCommand
                    {
                        DisplayName = FUtil.Valid(DisplayName) ? DisplayName : SystemInfo.deviceName
                    };
                    command.OnExecute((commandResult, validity) =>
                    {
                        LoginCommandResult result = commandResult as LoginCommandResult;
                        if (validity.IsSuccess && result != null)
                        {
                            DisplayName = result.DisplayName;
                            // The server's name is pushed to PlayFab as the title display name,
                            // with no result handlers.
                            PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = DisplayName }, null, null);
                            // A success without a context still yields an empty PlayerContext, so
                            // a null argument means failure only.
                            callback(result.Context ?? new PlayerContext());
                        }
                        else
                        {
                            callback(null);
                        }
                    });
                    Client.Call(command);
                },
                (error) =>
                {
                    Debug.LogWarning("FAuthController: PlayFab login failed: " + error.ErrorMessage);
                    callback(null);
                });
        }
    }
}
