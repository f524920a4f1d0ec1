/*
 * Guild data in which each member pairs a player with a role string, plus helpers that move a role
 * one step along the Member, Officer, Leader order.
 */
using System;
using System.Collections.Generic;

namespace Valleza.Shared.Data {
    public class Guild {
        public Guild() { }

        public string GuildID { get; set; }
        public string GuildName { get; set; }
        public List<GuildMember> Members { get; set; }
    }

    public class GuildMember {
        public GuildMember() { }

        public PlayerInfo Player { get; set; }
        public string Role { get; set; }

        public static string HigherRole(string role) {
            int rank = GuildMemberRole.Rank(role);
            // Clamped at the top, so HigherRole of Leader stays Leader.
            return GuildMemberRole.cOrder[Math.Min(rank + 1, GuildMemberRole.cOrder.Length - 1)];
        }

        public static string LowerRole(string role) {
            int rank = GuildMemberRole.Rank(role);
            // Clamped at the bottom, so LowerRole of Member stays Member.
            return GuildMemberRole.cOrder[Math.Max(rank - 1, 0)];
        }
    }

    public static class GuildMemberRole {
        public const string Member = "Member";
        public const string Officer = "Officer";
        public const string Leader = "Leader";

        public static readonly string[] cOrder = { Member, Officer, Leader };

        public static int Rank(string role) {
            // An unknown role gives IndexOf -1, which becomes 0, so "x" ranks as Member and
            // HigherRole("x") returns Officer.
            return Math.Max(Array.IndexOf(cOrder, role), 0);
        }
    }
}
