/*
 * Effect that unlocks the item type named by its Name attribute and reports the matching
 * achievement progress. Every query resolves the name again through FApp.ItemTypeManager, so a
 * name with no default type gives false, empty text or null.
 */
using System.Xml;

public class FEffectUnlockUnit : FEffect
{
	public string UnitName { get; set; }

	public override bool Apply(FPlayerData playerData)
	{
		FItemType itemType = FApp.ItemTypeManager.GetDefaultType(UnitName);
		if (itemType == null)
		{
			return false;
		}

		itemType.Unlock();
		
		{
			// The achievement name is "Unlock" plus the unit name, so unit "Archer" reports
			// "UnlockArcher" at 1.0 progress.
			string achievementName = "Unlock" + UnitName;
			FAchievementManager.ReportProgress(achievementName, 1.0f);
		}

		return true;
	}

	public override bool LoadXml(XmlElement root)
	{
		UnitName = root.GetAttrib("Name");
		if (UnitName == null)
		{
			return false;
		}

		return true;
	}
	
	public override string GetUnlockString()
	{
		FItemType itemType = FApp.ItemTypeManager.GetDefaultType(UnitName);
		if (itemType == null)
		{
			return string.Empty;
		}
		
		return FLoc.Format("UnlockUnitAnnounce", itemType.VisibleName);
	}
	
	public override FItemType GetUnlockItemType()
	{
		return FApp.ItemTypeManager.GetDefaultType(UnitName);
	}
	
	public override FNode GetUnlockVisual()
	{
		FItemType itemType = FApp.ItemTypeManager.GetDefaultType(UnitName);
		if (itemType != null)
		{
			// A new visual is built on each call.
			return itemType.CreateVisual(null, FWorld.cDefaultTileSize);
		}
		
		return null;
	}
}
