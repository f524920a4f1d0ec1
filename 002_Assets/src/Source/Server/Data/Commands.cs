/*
 * Request and reply shapes for each server operation. A subclass of Command holds the fields sent.
 * Where a reply carries data, a matching subclass of CommandResult holds it, and callbacks obtain
 * it by casting the result passed to their OnExecute handler. Commands with no fields, such as
 * ClearProgressCommand, GuildLeaveCommand and GuildRefreshCommand, still carry their callback
 * through the base class.
 */
using System;
using System.Collections.Generic;
using Valleza.Shared.Data;

namespace Valleza.Server.Data
{
    /// <summary>
    /// FAuthController sends here the name it holds, or the device name.
    /// </summary>
    public class LoginCommand : Command
    {
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// FAuthController reads DisplayName and Context after a successful reply, replacing a null
    /// Context with an empty one.
    /// </summary>
    public class LoginCommandResult : CommandResult
    {
        public string DisplayName { get; set; }
        public PlayerContext Context { get; set; }
    }

    public class ClearProgressCommand : Command
    {
    }

    /// <summary>
    /// FAmbassadorController.MakeAvailable fills both fields and runs its callback on any reply.
    /// </summary>
    public class AmbassadorMakeAvailableCommand : Command
    {
        public string CardName { get; set; }
        public int XP { get; set; }
    }

    /// <summary>
    /// FAmbassadorController.GetAvailable sends Limit and applies it again to the list it hands
    /// back.
    /// </summary>
    public class AmbassadorGetAvailableCommand : Command
    {
        public int Limit { get; set; }
    }

    /// <summary>
    /// The caller treats a null list as no ambassadors.
    /// </summary>
    public class AmbassadorGetAvailableCommandResult : CommandResult
    {
        public List<AvailableAmbassador> Ambassadors { get; set; }
    }

    /// <summary>
    /// Placements use the server format that FBattlegroundPlacement.ToServerFormat produces.
    /// </summary>
    public class BattlegroundSaveCommand : Command
    {
        public string LevelName { get; set; }
        public List<BattlegroundPlacement> Placements { get; set; }
        public int GemAllowance { get; set; }
    }

    public class BuildingCollectCommand : Command
    {
        public string LevelName { get; set; }
        public int GemCost { get; set; }
    }

    public class BuildingConstructCommand : Command
    {
        public string LevelName { get; set; }
        public string AggregateBuildableType { get; set; }
        public int GemAllowance { get; set; }
    }

    public class BuildingSellCommand : Command
    {
        public string LevelName { get; set; }
    }

    public class BuildingStartWorkCommand : Command
    {
        public string LevelName { get; set; }
        public string WorkOrderName { get; set; }
    }

    public class BuildingStartWorkCommandResult : CommandResult
    {
        public DateTime Timer { get; set; }
    }

    public class CheatCommand : Command
    {
        /// <summary>
        /// Holds a single category.
        /// </summary>
        public enum Categories
        {
            ToggleLevelState
        }

        public Categories Category { get; set; }
        public string Item { get; set; }
        public int Count { get; set; }
    }

    public class CraftRecipeCommand : Command
    {
        public string RecipeName { get; set; }
    }

    public class SellRecipeCommand : Command
    {
        public string RecipeName { get; set; }
    }

    public class FVPBoatRechargeCommand : Command
    {
        public int Slot { get; set; }
        public int GemAllowance { get; set; }
    }

    public class FindOpponentsCommand : Command
    {
        public string LevelName { get; set; }
    }

    /// <summary>
    /// Keyed by string, while PlayerDelta.ReplacementOpponents is keyed by int slot.
    /// </summary>
    public class FindOpponentsCommandResult : CommandResult
    {
        public Dictionary<string, HumanOpponent> Opponents { get; set; }
    }

    public class NewOpponentCommand : Command
    {
        public int Slot { get; set; }
    }

    public class StartGameCommand : Command
    {
        public string GameId { get; set; }
        public string CivName { get; set; }
        public Dictionary<string, int> CardsEquipped { get; set; }
        public StartedGame.MapSubtype MapType { get; set; }
        /// <summary>
        /// The same AvailableAmbassador type that FAvailableAmbassador wraps and returns through
        /// GetServerAvailableAmbassador.
        /// </summary>
        public AvailableAmbassador AmbassadorUsed { get; set; }
    }

    public class StartGameCommandResult : CommandResult
    {
        public StartedGame StartedGame { get; set; }
    }

    public class FinishGameCommand : Command
    {
        public string Id { get; set; }
        public bool Win { get; set; }
        public bool Loss { get; set; }
        public int Boost { get; set; }
        public List<int> DestroyedResourceBuildings { get; set; }
        public List<string> DeadBuildingGuids { get; set; }
        public List<string> DeadAttackers { get; set; }
        public List<string> DeadDefenders { get; set; }
    }

    public class GuildCreateCommand : Command
    {
        public string GuildName { get; set; }
    }

    public class GuildCreateCommandResult : CommandResult
    {
        /// <summary>
        /// Creation returns the roster alongside the guild, as GuildRefreshResult does.
        /// </summary>
        public Guild Guild { get; set; }
        public List<GuildMember> Roster { get; set; }
    }

    public class GuildFindCommand : Command
    {
        public string GuildName { get; set; }
    }

    public class GuildFindCommandResult : CommandResult
    {
        public List<Guild> Guilds { get; set; }
    }

    public class GuildJoinCommand : Command
    {
        public string GuildID { get; set; }
        public bool CancelRequest { get; set; }
    }

    public class GuildHandleRequestCommand : Command
    {
        public string RequestID { get; set; }
        public bool Accept { get; set; }
    }

    public class GuildEditMemberCommand : Command
    {
        /// <summary>
        /// One command covers kick, promote and demote, selected through Op.
        /// </summary>
        public GuildEditOperation Op { get; set; }
        public string MemberID { get; set; }
    }

    public class GuildLeaveCommand : Command
    {
    }

    public class GuildRefreshCommand : Command
    {
    }

    /// <summary>
    /// Carries the guild with its roster and pending requests, the same three pieces PlayerContext
    /// carries.
    /// </summary>
    public class GuildRefreshResult : CommandResult
    {
        public Guild Guild { get; set; }
        public List<GuildMember> Roster { get; set; }
        public List<GuildMembershipRequest> Requests { get; set; }
    }

    public class PayRansomCommand : Command
    {
        public string LevelName { get; set; }
    }

    public class PurchaseGemsCommand : Command
    {
        public string TransactionID { get; set; }
        public string Base64EncodedTransactionReceipt { get; set; }
        public int Quantity { get; set; }
    }

    public class PurchaseStoreItemCommand : Command
    {
        public StoreItemCategory Category { get; set; }
        public string ItemIdentifier { get; set; }
        public int Amount { get; set; }
        public int GemAllowance { get; set; }
    }

    public class PurchaseStoreItemCommandResult : CommandResult
    {
        public List<KeyValuePair<string, int>> PurchasedItems { get; set; }
    }

    public class TributeCollectCommand : Command
    {
        public string LevelName { get; set; }
    }

    public class UnlockHeroCommand : Command
    {
        public string CardName { get; set; }
    }

    public class UpgradeHeroCommand : Command
    {
        public string CardName { get; set; }
    }
}
