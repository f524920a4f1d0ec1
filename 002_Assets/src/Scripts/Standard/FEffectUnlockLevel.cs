/*
 * Effect that unlocks the campaign level named by its Name attribute and announces that level by
 * its visible name.
 */
using System.Xml;

public class FEffectUnlockLevel : FEffect
{
	public string LevelName { get; set; }

	public override bool Apply(FPlayerData playerData)
	{
		FCampaignLevel level = FApp.CampaignManager.GetLevel(LevelName);
		if (level == null)
		{
			return false;
		}

		// Unlocking goes by the level's AlternateKey, not by LevelName.
		playerData.UnlockLevel(level.AlternateKey, false);

		return true;
	}

	public override bool LoadXml(XmlElement root)
	{
		LevelName = root.GetAttrib("Name");
		// Only a null from GetAttrib rejects the element.
		if (LevelName == null)
		{
			return false;
		}

		return true;
	}

	public override string GetUnlockString()
	{
		FCampaignLevel level = FApp.CampaignManager.GetLevel(LevelName);
		if (level == null)
		{
			return string.Empty;
		}

		return FLoc.Format("UnlockLevelAnnounce", level.VisibleName(FWorld.MapSubtype.None));
	}
}
