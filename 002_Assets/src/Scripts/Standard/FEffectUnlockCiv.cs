/*
 * Effect that unlocks the civ named by its Name attribute, looked up through FApp.CivManager.
 */
using System.Xml;

public class FEffectUnlockCiv : FEffect
{
	public string CivName { get; set; }

	public override bool Apply(FPlayerData playerData)
	{
		FCiv civ = GetCiv();
		
		if (civ != null)
		{
			civ.Unlock();
		}

		// Success is reported even when no civ matched, in which case nothing was unlocked.
		return true;
	}

	public override bool LoadXml(XmlElement root)
	{
		CivName = root.GetAttrib("Name", string.Empty);

		return true;
	}
	
	public override string GetUnlockString()
	{
		FCiv civ = GetCiv();
		
		if (civ == null)
		{
			return string.Empty;
		}
		
		return FLoc.Format("UnlockCivAnnounce", civ.VisibleName);
	}
	
	protected FCiv GetCiv()
	{
		// With no civ manager the lookup gives null, and Apply and GetUnlockString then do
		// nothing.
		if (FApp.CivManager == null)
		{
			return null;
		}

		return FApp.CivManager.GetCiv(CivName);
	}
}
