/*
 * Holds one experiment variation read from XML: its Value attribute and an integer Weight that
 * defaults to 0.
 */
using System.Xml;

public class FExperimentVariation
{
	public string Value { get; set; }
	public int Weight { get; set; }

	public bool LoadXml(XmlElement root)
	{
		Value = root.GetAttrib("Value");
		Weight = root.GetAttrib("Weight", 0);

		return true;
	}
}
