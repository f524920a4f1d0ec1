/*
 * Client-side guild model built from server data: the guild and its members, each member's role
 * and what it may do to another member, and requests to join. Local edits such as AddMember,
 * RemoveMember, UpdateMemberRole and SetPendingJoins only change these lists. Leave, Kick,
 * Promote, Demote, Accept and Reject hand the request to FServer.Guild. Members are matched by
 * account ID throughout.
 */
using System;
using System.Collections.Generic;
using Valleza.Shared.Data;

namespace Valleza.Server.Data
{
    public class FGuild
    {
        public FGuild(Guild guild)
        {
            Id = guild.GuildID;
            Name = guild.GuildName;
            Members = new List<FGuildMember>();
            if (guild.Members != null)
            {
                foreach (GuildMember member in guild.Members)
                {
                    Members.Add(new FGuildMember(member));
                }
            }
            // Starts empty; SetPendingJoins fills it.
            PendingRequests = new List<FGuildRequestToJoin>();
        }

        public string Id { get; protected set; }
        public string Name { get; protected set; }
        public List<FGuildMember> Members { get; protected set; }
        public List<FGuildRequestToJoin> PendingRequests { get; protected set; }

        public int MemberCount
        {
            get { return Members.Count; }
        }

        public int PendingRequestCount
        {
            get { return PendingRequests.Count; }
        }

        public FGuildMember CurrentMember
        {
            // Null when the signed-in account, as held by FServer.Auth, is not in Members.
            get { return GetMember(FServer.Auth.AccountId); }
        }

        public static List<FGuild> CreateList(List<Guild> guilds)
        {
            List<FGuild> list = new List<FGuild>();
            // A null source list gives an empty list.
            if (guilds != null)
            {
                foreach (Guild guild in guilds)
                {
                    list.Add(new FGuild(guild));
                }
            }
            return list;
        }

        public FGuildMember GetMember(string accountId)
        {
            // Returns the first match by account ID, or null.
            return Members.Find(member => member.Player.AccountId == accountId);
        }

        public bool HasMember(FGuildMember member)
        {
            return member != null && GetMember(member.Player.AccountId) != null;
        }

        public void AddMember(FGuildRequestToJoin request)
        {
            // Adding someone already present is a no-op, so handling the same request twice leaves
            // one member. New members start with the Member role.
            if (GetMember(request.Player.AccountId) == null)
            {
                Members.Add(new FGuildMember(request.Player, GuildMemberRole.Member));
            }
        }

        public void RemoveMember(string accountId)
        {
            // Removes every entry with that account ID.
            Members.RemoveAll(member => member.Player.AccountId == accountId);
        }

        public void UpdateMemberRole(string accountId, string role)
        {
            FGuildMember member = GetMember(accountId);
            // Unknown accounts are ignored.
            if (member != null)
            {
                member.Role = role;
            }
        }

        public void SetPendingJoins(List<GuildMembershipRequest> requests)
        {
            // Replaces the list outright; a null argument leaves it empty.
            PendingRequests = new List<FGuildRequestToJoin>();
            if (requests != null)
            {
                foreach (GuildMembershipRequest request in requests)
                {
                    PendingRequests.Add(new FGuildRequestToJoin(request));
                }
            }
        }

        public void RemoveRequestToJoin(FGuildRequestToJoin request)
        {
            // Matches by RequestID, so a different object for the same request is removed too.
            PendingRequests.RemoveAll(pending => pending.RequestID == request.RequestID);
        }

        public void Leave(Action<string> callback)
        {
            FServer.Guild.Leave(callback);
        }
    }

    public class FGuildMember
    {
        public FGuildMember(GuildMember member)
        {
            PlayerInfo info = member.Player ?? new PlayerInfo();
            Player = new FNamedPlayer(info.PlayFabId, info.Username);
            // A member without a role is treated as a plain Member.
            Role = member.Role ?? GuildMemberRole.Member;
        }

        public FGuildMember(FNamedPlayer player, string role)
        {
            Player = player;
            Role = role;
        }

        public FNamedPlayer Player { get; protected set; }
        public string Role { get; set; }

        public string LocalizedRole
        {
            get { return Localize(Role); }
        }

        public string LocalizedHigherRole
        {
            get { return Localize(GuildMember.HigherRole(Role)); }
        }

        public string LocalizedLowerRole
        {
            get { return Localize(GuildMember.LowerRole(Role)); }
        }

        public bool IsSameAccount(FGuildMember other)
        {
            return other != null && other.Player.AccountId == Player.AccountId;
        }

        public bool CanKick(FGuildMember other)
        {
            // Requires a strictly higher rank, so members of equal rank cannot act on each other.
            return other != null && GuildMemberRole.Rank(Role) > GuildMemberRole.Rank(other.Role);
        }

        public bool CanPromote(FGuildMember other)
        {
            // The role the target would receive must rank no higher than the actor's own, so an
            // actor can raise others at most to their own rank.
            return CanKick(other) && GuildMemberRole.Rank(GuildMember.HigherRole(other.Role)) <= GuildMemberRole.Rank(Role);
        }

        public bool CanDemote(FGuildMember other)
        {
            // When LowerRole gives back the target's current role, demotion is refused.
            return CanKick(other) && GuildMember.LowerRole(other.Role) != other.Role;
        }

        public void Kick(Action<bool> callback)
        {
            FServer.Guild.KickMember(this, callback);
        }

        public void Promote(Action<bool> callback)
        {
            FServer.Guild.PromoteMember(this, callback);
        }

        public void Demote(Action<bool> callback)
        {
            FServer.Guild.DemoteMember(this, callback);
        }

        protected static string Localize(string role)
        {
            // Localization keys are "Guilds.Role." followed by the raw role string.
            return FLoc.GetString("Guilds.Role." + role);
        }
    }

    public class FGuildRequestToJoin
    {
        public FGuildRequestToJoin(GuildMembershipRequest request)
        {
            // A missing requesting player becomes a PlayerInfo with default fields.
            PlayerInfo info = request.RequestingPlayer ?? new PlayerInfo();
            RequestID = request.RequestID;
            Player = new FNamedPlayer(info.PlayFabId, info.Username);
        }

        public string RequestID { get; set; }
        public FNamedPlayer Player { get; protected set; }

        public void Accept(Action<bool> callback)
        {
            FServer.Guild.AcceptJoinRequest(this, callback);
        }

        public void Reject(Action<bool> callback)
        {
            FServer.Guild.RejectJoinRequest(this, callback);
        }
    }
}
