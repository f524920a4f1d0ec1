using System.Xml;

public class FEffectUnlockCard : FEffect
{
	public string CardName { get; set; }
	public int XP { get; set; }

	public override bool Apply(FPlayerData playerData)
	{
		if (!FUtil.Valid(CardName))
			return false;

		// only unlock
		if (!playerData.IsCardUnlocked(CardName))
		{
			// add it to the world's unlocked cards list so we can display it the next time the player clicks the cards button to select a new card
			if (FApp.World != null)
			{
				FApp.World.AddUnlockedCard(CardName);
			}

			// This runs only on the first unlock, so a repeated Apply passes XP nothing more.
			playerData.UnlockCard(CardName, XP, null);
		}

		return true;
	}

	public override bool LoadXml(XmlElement root)
	{
		CardName = root.GetAttrib("Name");
		// A missing or invalid Name fails the load, so the list drops this effect.
		if (!FUtil.Valid(CardName))
			return false;

		// XP defaults to 1 when the attribute is absent.
		XP = root.GetAttrib("XP", 1);

		return true;
	}

	public override string GetUnlockString()
	{
		if (!FUtil.Valid(CardName))
			return string.Empty;

		return FLoc.Format("UnlockCardAnnounce", FLoc.GetString("Card." + CardName + ".VisibleName"));
	}
}
