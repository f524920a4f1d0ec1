// the kind of game a world runs (FWorld.Style)
public class FGameStyle
{
	public enum Types
	{
		Campaign,
	}
}
