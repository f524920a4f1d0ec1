// the older name of a player's standing towards another one: FPlayerStatus.PlayerAlliance.X is FPlayer.Alliances.X
public static class FPlayerStatus
{
	public static class PlayerAlliance
	{
		public const FPlayer.Alliances None = FPlayer.Alliances.None;
	}
}
