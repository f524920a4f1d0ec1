
/// <summary>
/// Effect that unlocks an ambassador slot on the player data and announces it with the localized
/// UnlockAmbassadorAnnounce text.
/// </summary>
public class FEffectUnlockAmbassadorSlot : FEffect
{
	public override bool Apply(FPlayerData playerData)
	{
		playerData.UnlockAmbassadorSlot();

		return true;
	}

	public override string GetUnlockString()
	{
		return FLoc.GetString("UnlockAmbassadorAnnounce");
	}
}
