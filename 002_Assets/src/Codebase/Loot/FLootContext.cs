/*
 * Carries the game, opponent, player, player data, squad and trigger state passed down a loot
 * tree; both constructors fill PlayerData from FApp.PlayerData.
 */
using Valleza.Shared.Data;

public class FLootContext
{
	public FLootContext()
	{
		PlayerData = FApp.PlayerData;
	}

    public FLootContext(FPlayer player)
    {
		PlayerData = FApp.PlayerData;
        Player = player;
    }

	public StartedGame Game { get; set; }

	public Opponent Opponent { get; set; }

    public FPlayer Player { get; set; }
	
	public FPlayerData PlayerData { get; set; }

    public FSquad Squad { get; set; }

    public FTriggerManager Triggers { get; set; }
}
