/*
 * Effect that unlocks the upgrade named by its Name attribute and, when the Own attribute is true,
 * also makes the player own it. Each query looks the upgrade up again through FApp.UpgradeManager.
 */
using System.Xml;

public class FEffectUnlockUpgrade : FEffect
{
	public string UpgradeName { get; set; }
	public bool OwnUpgrade { get; set; }

	public override bool Apply(FPlayerData playerData)
	{
		FUpgrade upgrade = FApp.UpgradeManager.GetUpgrade(UpgradeName);
		if (upgrade == null)
		{
			return false;
		}

		upgrade.Unlock(playerData);
		// Ownership is granted only after the unlock, and only when Own was set; Own defaults to
		// false.
		if (OwnUpgrade)
		{
			upgrade.MakeOwned(playerData);
		}

		return true;
	}

	public override bool LoadXml(XmlElement root)
	{
		UpgradeName = root.GetAttrib("Name");
		OwnUpgrade = root.GetAttrib("Own", false);
		// Own is read before this check, but a null name still rejects the whole element.
		if (UpgradeName == null)
		{
			return false;
		}

		return true;
	}

	public override string GetUnlockString()
	{
		FUpgrade upgrade = FApp.UpgradeManager.GetUpgrade(UpgradeName);
		if (upgrade == null)
		{
			return string.Empty;
		}

		return FLoc.Format("UnlockUpgradeAnnounce", upgrade.VisibleName);
	}

	public override FUpgrade GetUnlockUpgrade()
	{
		return FApp.UpgradeManager.GetUpgrade(UpgradeName);
	}

	public override FNode GetUnlockVisual()
	{
		FUpgrade upgrade = FApp.UpgradeManager.GetUpgrade(UpgradeName);
		if (upgrade != null)
		{
			// Allocates a fresh node from the upgrade's visual definition on every call.
			return upgrade.VisualDefinition.AllocateNode();
		}

		return null;
	}
}
