/*
 * Effect holding a resource type ID and an amount, whose Apply and LoadXml return true without
 * reading or changing anything.
 */
using System.Xml;

public class FEffectGrantResource : FEffect
{
	public int ResourceTypeID { get; set; }
	public int Amount { get; set; }

	public override bool Apply(FPlayerData playerData)
	{
		return true;
	}

	public override bool LoadXml(XmlElement root)
	{
		return true;
	}
}
