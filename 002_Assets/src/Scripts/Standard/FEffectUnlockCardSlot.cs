/*
 * Effect that asks the player data to unlock a card slot, passing the SlotCountCheck attribute
 * (default 0), and remembers whether that unlock happened.
 */
using System.Xml;

public class FEffectUnlockCardSlot : FEffect
{
	public int SlotCountCheck { get; set; }
	
	protected bool slotCountUpgraded = false;
	
	public override bool Apply(FPlayerData playerData)
	{
		slotCountUpgraded = playerData.UnlockCardSlot(SlotCountCheck);

		return true;
	}

	public override bool LoadXml(XmlElement root)
	{
		SlotCountCheck = root.GetAttrib("SlotCountCheck", 0);
		slotCountUpgraded = false;

		return true;
	}
	
	public override string GetUnlockString()
	{
		// Text appears only after an Apply call got true from UnlockCardSlot, and LoadXml resets
		// the flag, so Apply must come before this call.
		if (slotCountUpgraded)
		{
			return FLoc.GetString("UnlockCardSlotAnnounce");
		}

		return string.Empty;
	}
}
