/*
 * Base types for server requests and replies. A Command carries one callback, and Execute reports
 * a result and a Validity to it. CommandResult carries outcome data and a PlayerDelta.
 * PlayerContext bundles the player, guild and offered ambassador that controllers read on login.
 */
using System;
using System.Collections.Generic;
using Valleza.Shared.Data;

namespace Valleza.Server.Data
{
    public abstract class Command
    {
        protected Action<CommandResult, Validity> mOnExecute;

        public void OnExecute(Action<CommandResult, Validity> callback)
        {
            // Replaces any earlier callback; only one is kept.
            mOnExecute = callback;
        }

        public void Execute(CommandResult result, Validity validity)
        {
            // Without a callback, executing is a no-op.
            if (mOnExecute != null)
            {
                mOnExecute(result, validity);
            }
        }
    }

    public class CommandResult
    {
        public bool WasSuccessful { get; set; }
        public string Reason { get; set; }
        public PlayerDelta Delta { get; set; }
    }

    public class Validity
    {
        /// <summary>
        /// Shared instance with a null reason.
        /// </summary>
        public static readonly Validity Success = new Validity(true, null);

        /// <summary>
        /// Protected, so outside code gets instances through Success or Failure.
        /// </summary>
        protected Validity(bool isSuccess, string reason)
        {
            IsSuccess = isSuccess;
            Reason = reason;
        }

        public bool IsSuccess { get; protected set; }
        public string Reason { get; protected set; }

        public static Validity Failure(string reason)
        {
            // A null or empty reason becomes "Failed", so a failure built here carries a reason.
            return new Validity(false, string.IsNullOrEmpty(reason) ? "Failed" : reason);
        }
    }

    public class PlayerContext
    {
        public Player Player { get; set; }
        public Guild Guild { get; set; }
        public List<GuildMember> GuildRoster { get; set; }
        public List<GuildMembershipRequest> GuildRequests { get; set; }
        public AvailableAmbassador Ambassador { get; set; }
    }

    public class PlayerDelta
    {
        public Dictionary<string, string> NewLevelGuids { get; set; }
        public Dictionary<int, HumanOpponent> ReplacementOpponents { get; set; }

        public bool HasReplacementOpponent(int slot)
        {
            // False for a missing dictionary, a missing slot or a null entry.
            return ReplacementOpponents != null && ReplacementOpponents.ContainsKey(slot) && ReplacementOpponents[slot] != null;
        }
    }

    public class AvailableAmbassador
    {
        public string AccountId { get; set; }
        public string UserName { get; set; }
        public string CardName { get; set; }
        public int XP { get; set; }
    }

    public enum GuildEditOperation
    {
        Kick,
        Promote,
        Demote
    }
}
