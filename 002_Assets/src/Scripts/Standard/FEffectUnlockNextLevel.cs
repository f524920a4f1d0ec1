/*
 * Effect that unlocks a campaign level found by its file name rather than by level name, and
 * announces it by visible name. Missing attributes load as an empty filename and false, so LoadXml
 * never rejects the element. An empty filename instead makes Apply return false and the unlock
 * text empty.
 */
using System.Xml;

public class FEffectUnlockNextLevel : FEffect
{
	public string LevelFilename { get; set; }
	public bool UnlockWithFastForwardToLevel { get; set; }

	public override bool Apply(FPlayerData playerData)
	{
		if (!FUtil.Valid(LevelFilename))
			return false;

		FCampaignLevel level = FApp.CampaignManager.GetLevelFromFilename(LevelFilename);
		if (level == null)
		{
			return false;
		}

		// As with name-based unlocks, the level is recorded by its AlternateKey.
		playerData.UnlockLevel(level.AlternateKey, false);

		return true;
	}

	public override bool LoadXml(XmlElement root)
	{
		LevelFilename = root.GetAttrib("LevelFilename", string.Empty);
		UnlockWithFastForwardToLevel = root.GetAttrib("UnlockWithFastForwardToLevel", false);

		return true;
	}

	public override string GetUnlockString()
	{
		if (!FUtil.Valid(LevelFilename))
			return string.Empty;

		FCampaignLevel level = FApp.CampaignManager.GetLevelFromFilename(LevelFilename);
		if (level == null)
		{
			return string.Empty;
		}

		return FLoc.Format("UnlockLevelAnnounce", level.VisibleName(FWorld.MapSubtype.None));
	}
}
