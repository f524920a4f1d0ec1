/*
 * Client side of the ambassador feature: offering one of the player's cards as an ambassador,
 * fetching ambassadors others have offered, and holding the one the player picked until it is
 * consumed. Each request is a command sent through Client, with the callback attached through
 * OnExecute. When FServer.HaveEstablished is false, both requests answer at once without a server
 * call.
 */
using System;
using System.Collections.Generic;
using Valleza.Server.Data;

namespace Valleza.Server.Controllers
{
    public class FAmbassadorController : FServerControllerBase
    {
        public FAmbassadorController(VallezaClient client)
            : base(client)
        {
        }
        /// <summary>
        /// Set locally by MakeAvailable before any reply, and refreshed from each received
        /// PlayerContext that carries an ambassador.
        /// </summary>
        public string CurrentOfferedCardName { get; protected set; }
        public FAvailableAmbassador Selected { get; set; }

        /// <summary>
        /// Clears only the pick; the offered card name survives.
        /// </summary>
        public override void Reset()
        {
            Selected = null;
        }

        public override void OnContextReceived(PlayerContext context)
        {
            if (context != null && context.Ambassador != null)
            {
                CurrentOfferedCardName = context.Ambassador.CardName;
            }
        }
        public void MakeAvailable(string cardName, int xp, Action callback)
        {
            CurrentOfferedCardName = cardName;
            // Offline, the callback still runs, so callers continue as if the offer had gone
            // through.
            if (!FServer.HaveEstablished)
            {
                if (callback != null)
                {
                    callback();
                }
                return;
            }
            AmbassadorMakeAvailableCommand command = new AmbassadorMakeAvailableCommand
            {
                CardName = cardName,
                XP = xp
            };
            // The callback runs whatever the validity, so it signals completion, not success.
            command.OnExecute((commandResult, validity) =>
            {
                if (callback != null)
                {
                    callback();
                }
            });
            Client.Call(command);
        }
        public void GetAvailable(string civName, int limit, Action<List<FAvailableAmbassador>> callback)
        {
            if (!FServer.HaveEstablished)
            {
                // Offline, and on any failed or empty reply, the callback receives an empty list
                // rather than null.
                callback(new List<FAvailableAmbassador>());
                return;
            }
            AmbassadorGetAvailableCommand command = new AmbassadorGetAvailableCommand
            {
                Limit = limit
            };
            command.OnExecute((commandResult, validity) =>
            {
                List<FAvailableAmbassador> ambassadors = new List<FAvailableAmbassador>();
                AmbassadorGetAvailableCommandResult result = commandResult as AmbassadorGetAvailableCommandResult;
                if (validity.IsSuccess && result != null && result.Ambassadors != null)
                {
                    FCiv civ = FApp.CivManager.GetCiv(civName);
                    foreach (AvailableAmbassador ambassador in result.Ambassadors)
                    {
                        FCard card = FApp.CardManager.GetCard(ambassador.CardName);
                        // Entries whose card is unknown to CardManager are dropped, and a null civ
                        // disables the civ filter. The list is capped at limit even if the server
                        // returns more.
                        if (card != null && (civ == null || civ.IsValidCard(card)) && ambassadors.Count < limit)
                        {
                            ambassadors.Add(new FAvailableAmbassador(ambassador));
                        }
                    }
                }
                callback(ambassadors);
            });
            Client.Call(command);
        }
        /// <summary>
        /// Hands the pick over once; a second call returns null until Selected is set again.
        /// </summary>
        public FAvailableAmbassador UseSelected()
        {
            FAvailableAmbassador used = Selected;
            Selected = null;
            return used;
        }
    }
}
