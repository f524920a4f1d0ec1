/*
 * Keeps the client's copy of the player's guild and passes guild actions to the server as
 * commands. Most actions build a command, attach an OnExecute handler and send it with
 * Client.Call, reporting through an optional callback where a null string means no error. Kick,
 * promote, demote and join-request handling change the local FGuild and raise their events before
 * the server answers. Create, leave, refresh and context updates go through ApplyGuildData, which
 * replaces mGuild and raises GuildJoined or GuildLeft. PendingGuildName tracks an outstanding join
 * request and is set or restored around the join commands.
 */
using System;
using System.Collections.Generic;
using Valleza.Shared.Data;
using Valleza.Server.Data;

namespace Valleza.Server.Controllers
{
    public class FGuildController : FServerControllerBase
    {
        /// <summary>
        /// The guild the player belongs to, or null. ApplyGuildData sets it; Reset, ClearCurrent
        /// and the pending-request path of OnContextReceived null it.
        /// </summary>
        protected FGuild mGuild;

        public FGuildController(VallezaClient client)
            : base(client)
        {
        }

        /// <summary>
        /// Fires when the given guild has had a request to join added.
        /// </summary>
        public event Action<FGuildRequestToJoin> RequestToJoinAdded;

        /// <summary>
        /// Fires when the given guild has had a request to join removed.
        /// </summary>
        public event Action<FGuildRequestToJoin> RequestToJoinRemoved;

        /// <summary>
        /// Fires when the given guild's member has been removed.
        /// </summary>
        public event Action<FGuildMember> MemberRemoved;

        /// <summary>
        /// Fires when the given guild's member has been added.
        /// </summary>
        public event Action<FGuildMember> MemberAdded;

        /// <summary>
        /// Fires when the given guild's member has been updated.
        /// </summary>
        public event Action<FGuildMember> MemberUpdated;

        /// <summary>
        /// Fires when the currentPlayer has joined the given guild.
        /// </summary>
        public event Action<FGuild> GuildJoined;

        /// <summary>
        /// Fires when the currentPlayer has left the given guild.
        /// </summary>
        public event Action<FGuild> GuildLeft;

        /// <summary>
        /// Gets a value indicating whether the player is currently in a guild.
        /// </summary>
        public bool HaveGuild { get { return !(mGuild == null); } }

        /// <summary>
        /// Gets the guild if the player is currently in one, null otherwise.
        ///</summary>
        public FGuild CurrentGuild { get { return mGuild; } }

        /// <summary>
        /// Gets a value indicating whether the player is currently waiting for the response to some guild join request.
        /// </summary>
        public bool HavePendingJoinRequest { get { return !HaveGuild && FUtil.Valid(PendingGuildName); } }

        /// <summary>
        /// Gets or sets the name of the pending guild
        /// </summary>
        public string PendingGuildName { get; set; }

        /// <summary>
        /// Reset controller state.
        /// </summary>
        public override void Reset()
        {
            // PendingGuildName is not cleared here, and GuildLeft is not raised.
            mGuild = null;
        }

        /// <summary>
        /// Create and join a new (or the default) guild.
        /// </summary>
        public void Create(string name, string description, Action<string> callback)
        {
            // When not connected the callback still gets null, the same value a successful
            // creation reports.
            if (!FServer.HaveEstablished)
            {
                if (callback != null)
                {
                    callback(null);
                }
                return;
            }
            GuildCreateCommand command = new GuildCreateCommand
            {
                GuildName = name,
            };
            // On success the returned guild and roster go through ApplyGuildData, which raises
            // GuildJoined if the player had no guild before. Otherwise the callback gets the
            // failure reason text.
            command.OnExecute((commandResult, validity) =>
            {
                if (validity.IsSuccess)
                {
                    GuildCreateCommandResult result = commandResult as GuildCreateCommandResult;
                    ApplyGuildData(result.Guild, result.Roster);
                    if (callback != null)
                    {
                        callback(null);
                    }
                }
                else if (callback != null)
                {
                     callback(validity.Reason);
                }
            });
            Client.Call(command);
        }

        /// <summary>
        /// Find the guilds matching the given name.
        /// </summary>
        /// <param name="searchName">Name to search for (or partial match for.)</param>
        public void Find(string searchName, Action<List<FGuild>> callback)
        {
            // Not connected gives an empty list, while a failed search gives null, so callers see
            // two different empty outcomes.
            if (!FServer.HaveEstablished)
            {
                if (callback != null)
                {
                    callback(new List<FGuild>());
                }
                return;
            }
            GuildFindCommand command = new GuildFindCommand
            {
                GuildName = searchName
            };
            command.OnExecute((commandResult, validity) =>
                {
                    if (validity.IsSuccess)
                    {
                        GuildFindCommandResult result = commandResult as GuildFindCommandResult;
                        callback(FGuild.CreateList(result.Guilds));
                    }
                    else if (callback != null)
                    {
                        callback(null);
                    }
                });
            Client.Call(command);
        }

        /// <summary>
        /// Request to join the given guild.
        /// </summary>
        public void SendApplication(string guildId, string guildName, Action<string> callback = null)
        {
            if (!FServer.HaveEstablished)
            {
                if (callback != null)
                {
                    callback(null);
                }
                return;
            }
            // The name is recorded before sending, so HavePendingJoinRequest turns true at once;
            // it is cleared again if the server refuses the request.
            PendingGuildName = guildName;
            GuildJoinCommand command = new GuildJoinCommand
            {
                GuildID = guildId,
                CancelRequest = false
            };
            command.OnExecute((commandResult, validity) =>
            {
                if (validity.IsSuccess)
                {
                    // applied next context refresh.
                    if (callback != null)
                    {
                        callback(null);
                    }
                }
                else
                {
                    PendingGuildName = null;
                    if (callback != null)
                    {
                        callback(validity.Reason);
                    }
                }
            });
            Client.Call(command);
        }

        public void WithdrawApplication(Action<string> callback = null)
        {
            if (!FServer.HaveEstablished)
            {
                if (callback != null)
                {
                    callback(null);
                }
                return;
            }
            // The name is cleared before sending, and the saved copy is put back if the server
            // refuses the withdrawal.
            string oldPendingName = PendingGuildName;
            PendingGuildName = null;
            GuildJoinCommand command = new GuildJoinCommand
            {
                CancelRequest = true
            };
            command.OnExecute((commandResult, validity) =>
            {
                if (validity.IsSuccess)
                {
                    // applied next context refresh.
                    if (callback != null)
                    {
                        callback(null);
                    }
                }
                else
                {
                    PendingGuildName = oldPendingName;
                    if (callback != null)
                    {
                        callback(validity.Reason);
                    }
                }
            });
            Client.Call(command);
        }

        public void AcceptJoinRequest(FGuildRequestToJoin request, Action<bool> callback = null)
        {
            // No connection or membership check is made here, so CurrentGuild must be non-null or
            // the calls below throw.
            GuildHandleRequestCommand command = new GuildHandleRequestCommand
            {
                RequestID = request.RequestID,
                Accept = true
            };
            // The requester is added and the request removed locally before the server answers.
            // Only RequestToJoinRemoved is raised, not MemberAdded, and nothing here undoes the
            // local change if the command fails.
            CurrentGuild.AddMember(request);
            CurrentGuild.RemoveRequestToJoin(request);
            if (RequestToJoinRemoved != null)
            {
                RequestToJoinRemoved(request);
            }
            command.OnExecute((commandResult, validity) =>
            {
                // applied next context refresh.
                if (callback != null)
                {
                    callback(validity.IsSuccess);
                }
            });
            Client.Call(command);
        }

        public void RejectJoinRequest(FGuildRequestToJoin request, Action<bool> callback = null)
        {
            GuildHandleRequestCommand command = new GuildHandleRequestCommand
            {
                RequestID = request.RequestID,
                Accept = false
            };
            // Rejecting only removes the request locally and raises RequestToJoinRemoved before
            // sending. As with accepting, CurrentGuild must be set.
            CurrentGuild.RemoveRequestToJoin(request);
            if (RequestToJoinRemoved != null)
            {
                RequestToJoinRemoved(request);
            }
            command.OnExecute((commandResult, validity) =>
            {
                if (callback != null)
                {
                    callback(validity.IsSuccess);
                }
            });
            Client.Call(command);
        }

        /// <summary>
        /// Remove the given member.
        /// </summary>
        public void KickMember(FGuildMember member, Action<bool> callback = null)
        {
            // All three checks must pass: a guild, the member in it, and the current member's
            // permission to kick. If any fails, the callback gets false and nothing is sent or
            // changed. HaveGuild is tested first so CurrentGuild is never read while null.
            if (HaveGuild  &&
                CurrentGuild.HasMember(member) &&
                CurrentGuild.CurrentMember.CanKick(member))
            {
                GuildEditMemberCommand command = new GuildEditMemberCommand
                {
                    Op = GuildEditOperation.Kick,
                    MemberID = member.Player.AccountId
                };
                // The member is removed locally by account id and MemberRemoved is raised before
                // the server replies. A failure is reported only through the callback.
                CurrentGuild.RemoveMember(member.Player.AccountId);
                if (MemberRemoved != null)
                {
                    MemberRemoved(member);
                }
                command.OnExecute((commandResult, validity) =>
                {
                    if (callback != null)
                    {
                        callback(validity.IsSuccess);
                    }
                });
                Client.Call(command);
            }
            else if (callback != null)
            {
                callback(false);
            }
        }

        /// <summary>
        /// Promote the given member.
        /// </summary>
        public void PromoteMember(FGuildMember member, Action<bool> callback = null)
        {
            if (HaveGuild &&
                CurrentGuild.HasMember(member) &&
                CurrentGuild.CurrentMember.CanPromote(member))
            {
                GuildEditMemberCommand command = new GuildEditMemberCommand
                {
                    Op = GuildEditOperation.Promote,
                    MemberID = member.Player.AccountId
                };
                // The member's role is raised one step through HigherRole.
                CurrentGuild.UpdateMemberRole(member.Player.AccountId, GuildMember.HigherRole(member.Role));
                if (MemberUpdated != null)
                {
                    MemberUpdated(member);
                }
                // This is read after the update. If the promoted member now holds Leader and the
                // current player was Leader, the current player drops one step, which hands
                // leadership over locally. MemberUpdated then fires a second time, for the current
                // player.
                if (member.Role == GuildMemberRole.Leader &&
                    CurrentGuild.CurrentMember.Role == GuildMemberRole.Leader)
                {
                    CurrentGuild.UpdateMemberRole(CurrentGuild.CurrentMember.Player.AccountId, GuildMember.LowerRole(CurrentGuild.CurrentMember.Role));
                    if (MemberUpdated != null)
                    {
                        MemberUpdated(CurrentGuild.CurrentMember);
                    }
                }
                command.OnExecute((commandResult, validity) =>
                {
                    if (callback != null)
                    {
                        callback(validity.IsSuccess);
                    }
                });
                Client.Call(command);
            }
            else if (callback != null)
            {
                callback(false);
            }
        }

        /// <summary>
        /// Demote the given member.
        /// </summary>
        public void DemoteMember(FGuildMember member, Action<bool> callback = null)
        {
            if (HaveGuild &&
                CurrentGuild.HasMember(member) &&
                CurrentGuild.CurrentMember.CanDemote(member))
            {
                GuildEditMemberCommand command = new GuildEditMemberCommand
                {
                    Op = GuildEditOperation.Demote,
                    MemberID = member.Player.AccountId
                };
                // The role is lowered one step through LowerRole and MemberUpdated is raised at
                // once. Unlike promotion, no other member's role changes.
                CurrentGuild.UpdateMemberRole(member.Player.AccountId, GuildMember.LowerRole(member.Role));
                if (MemberUpdated != null)
                {
                    MemberUpdated(member);
                }
                command.OnExecute((commandResult, validity) =>
                {
                    if (validity.IsSuccess)
                    {
                        if (callback != null)
                        {
                            callback(true);
                        }
                    }
                    else if (callback != null)
                    {
                        callback(false);
                    }
                });
                Client.Call(command);
            }
            else if (callback != null)
            {
                callback(false);
            }
        }

        /// <summary>
        /// Leave the current guild.
        /// </summary>
        public void Leave(Action<string> callback = null)
        {
            // When not connected the callback gets null, the same value a successful leave
            // reports.
            if (!FServer.HaveEstablished)
            {
                if (callback != null)
                {
                    callback(null);
                }
                return;
            }
            GuildLeaveCommand command = new GuildLeaveCommand();
            command.OnExecute((commandResult, validity) =>
            {
                if (validity.IsSuccess)
                {
                    // Passing null makes ApplyGuildData clear mGuild and raise GuildLeft with the
                    // guild just left.
                    ApplyGuildData(null, null);
                    if (callback != null)
                    {
                        callback(null);
                    }
                }
                else
                {
                    if (callback != null)
                    {
                        callback(validity.Reason);
                    }
                }
            });
            Client.Call(command);
        }

        /// <summary>
        /// Clients use this to receive initial state.
        /// </summary>
        public override void OnContextReceived(PlayerContext context)
        {
            // A null context changes nothing.
            if (context == null)
            {
                return;
            }
            // There are three outcomes. A guild in the context is applied with its roster and
            // requests. No guild, but a pending request with a valid name, keeps that name.
            // Neither clears the guild.
            if (context.Guild == null)
            {
                if (context.Player != null &&
                    context.Player.PendingGuildRequestID != null &&
                    FUtil.Valid(context.Player.PendingGuildName))
                {
                    PendingGuildName = context.Player.PendingGuildName;
                    // mGuild is nulled directly, so the ApplyGuildData call below sees no previous
                    // guild and raises no GuildLeft; with a null guild it leaves mGuild null.
                    mGuild = null;
                }
                else
                {
                    // NOT in a guild AND NO pendingGuildRequest.
                    ApplyGuildData(null, null);
                    // Clearing through ApplyGuildData raises GuildLeft if a guild was held, and
                    // the return skips the second call below.
                    return;
                }
            }
            // Reached when the context has a guild, or after the pending-request branch above.
            ApplyGuildData(context.Guild, context.GuildRoster, context.GuildRequests);
        }

        /// <summary>
        /// Get a fresh copy of the guild data.
        /// </summary>
        public void Refresh(Action<string> callback = null)
        {
            // Sends the refresh without checking for an established connection, since
            // UpdateGuildData makes no such check.
            UpdateGuildData(callback);
        }

        /// <summary>
        /// Tell the server to refresh the guild data and update ourself.
        /// </summary>
        protected void UpdateGuildData(Action<string> callback = null)
        {
            GuildRefreshCommand command = new GuildRefreshCommand();
            command.OnExecute((commandResult, validity) =>
            {
                if (validity.IsSuccess)
                {
                    GuildRefreshResult result = commandResult as GuildRefreshResult;
                    // Unlike Create, this path also applies the pending join requests.
                    ApplyGuildData(result.Guild, result.Roster, result.Requests);
                    if (callback != null)
                    {
                        callback(null);
                    }
                }
                else if (callback != null)
                {
                    callback(validity.Reason);
                }
            });
            Client.Call(command);
        }

        /// <summary>
        /// Called with guild data to keep locally.
        /// </summary>
        protected void ApplyGuildData(Valleza.Shared.Data.Guild guildInfo, List<GuildMember> roster, List<GuildMembershipRequest> joinRequests = null)
        {
            // Old and new guilds are compared only by whether they exist, which gives four cases.
            // None to none does nothing. None to a guild raises GuildJoined. A guild to none
            // raises GuildLeft with the old guild. A guild to a guild just replaces mGuild with no
            // events, even when it is a different guild.
            FGuild current = null;
            if (guildInfo != null)
            {
                // The roster is written into the passed Guild object itself before it is wrapped.
                guildInfo.Members = roster;
                current = new FGuild(guildInfo);
            }
            if (mGuild != null && current == null)
            {
                FGuild prevGuild = CurrentGuild;
                // Cleared before GuildLeft fires, so handlers already see HaveGuild as false.
                ClearCurrent();
                if (GuildLeft != null && prevGuild != null)
                {
                    GuildLeft(prevGuild);
                }
            }
            if (current != null)
            {
                // Gets null when the caller supplies no requests, as Create does.
                current.SetPendingJoins(joinRequests);
            }
            // Must be computed before mGuild is overwritten on the next line, which loses the
            // previous state.
            bool joined = mGuild == null && current != null;
            mGuild = current;
            if (joined && GuildJoined != null)
            {
                GuildJoined(current);
            }
        }

        /// <summary>
        /// Clear current guild
        /// </summary>
        protected void ClearCurrent()
        {
            // Only nulls the field; any event is raised by the caller.
            mGuild = null;
        }
    }

}
