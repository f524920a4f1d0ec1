/*
 * Plain server-side records: FNamedPlayer pairs an account id with a user name, FLeaderboardPlayer
 * copies one PlayFab leaderboard entry, and CreateFromAttack fills an FAttackReport field by field
 * from a shared attack record. Duration and ResourcesWereStolen are computed from the stored
 * fields on every read.
 */
using System;
using System.Collections.Generic;
using PlayFab;
using Valleza.Shared.Data;

namespace Valleza.Server.Data
{
    public class FNamedPlayer
    {
        public FNamedPlayer(string accountId, string userName)
        {
            AccountId = accountId;
            UserName = userName;
        }

        public string AccountId { get; protected set; }
        public string UserName { get; protected set; }
    }

    public class FLeaderboardPlayer
    {
        public FLeaderboardPlayer(PlayerLeaderboardEntry entry)
        {
            Player = new FNamedPlayer(entry.PlayFabId, entry.DisplayName);
            // Rank is the entry's Position copied unchanged.
            Rank = entry.Position;
            // The integer StatValue widens to a double.
            Value = entry.StatValue;
        }

        public FNamedPlayer Player { get; protected set; }
        public int Rank { get; protected set; }
        public double Value { get; protected set; }
    }

    public class FAttackReport
    {
        public FNamedPlayer Player { get; set; }
        public string LevelName { get; set; }
        public bool AttackerWon { get; set; }
        public DateTime StartUtc { get; set; }
        public DateTime EndUtc { get; set; }
        public Dictionary<string, int> ResourcesStolen { get; set; }
        public string StolenRecipe { get; set; }
        public Dictionary<string, bool> Attackers { get; set; }
        public List<string> DeadDefenders { get; set; }
        public Dictionary<string, int> DeadBuildings { get; set; }

        public TimeSpan Duration
        {
            // Computed on each read: a start of 10:00:00 and an end of 10:03:30 give 3 min 30 s,
            // and an EndUtc earlier than StartUtc gives a negative span.
            get { return EndUtc - StartUtc; }
        }

        public bool ResourcesWereStolen
        {
            // True for a non-empty resource dictionary or a non-empty recipe name; a null or empty
            // dictionary with a null recipe gives false.
            get { return (ResourcesStolen != null && ResourcesStolen.Count > 0) || !string.IsNullOrEmpty(StolenRecipe); }
        }

        public static FAttackReport CreateFromAttack(Valleza.Shared.Data.Player.NamedFVPAttack attack)
        {
            if (attack == null)
            {
                // A null attack yields a null report rather than an empty one, so callers must
                // check.
                return null;
            }

            FAttackReport report = new FAttackReport();
            report.Player = new FNamedPlayer(attack.AccountId, attack.UserName);
            report.LevelName = attack.LevelName;
            report.AttackerWon = attack.AttackerWon;
            report.StartUtc = attack.StartUtc;
            report.EndUtc = attack.EndUtc;
            // The dictionaries and lists are assigned, not copied, so the report and the attack
            // share the same collection instances.
            report.ResourcesStolen = attack.ResourcesStolen;
            report.StolenRecipe = attack.StolenRecipe;
            report.Attackers = attack.Attackers;
            report.DeadDefenders = attack.DeadDefenders;
            report.DeadBuildings = attack.DeadBuildings;
            return report;
        }
    }
}
