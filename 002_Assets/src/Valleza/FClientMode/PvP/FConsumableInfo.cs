/*
 * Holds two consumable counts, Amount and FreeAmount, and writes or reads them as XML attributes
 * of the same names.
 */
using System.Xml;

public class FConsumableInfo
{
    public FConsumableInfo ()
    {
    }

    public int Amount { get; set; }
    public int FreeAmount { get; set; }

    public void Save(XmlElement root)
    {
        root.AddAttribute("Amount", Amount);
        root.AddAttribute("FreeAmount", FreeAmount);
    }

    public void Load(XmlElement root)
    {
        Amount = root.GetAttrib("Amount", Amount);
        FreeAmount = root.GetAttrib("FreeAmount", FreeAmount);
    }
}
