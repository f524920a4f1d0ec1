/*
 * Holds one age of a civ: a numeric ID fixed at construction, an internal name, a localized
 * display name and an optional visual definition, all read by LoadXml from an Age element.
 */
using System.Xml;

public class FCivAge
{
    public FCivAge(int id)
    {
        ID = id;
    }

    public int ID { get; set; }
    public string Name { get; set; }
    public string VisibleName { get; set; }
    public FVisualDefinition VisualDefinition { get; set; }

    /// <summary>
    /// Fails without a civ or without a Name attribute. The display name is looked up under
    /// "Civ.&lt;civ name&gt;.Age&lt;ID&gt;", so the ID must be set before loading, and if there are
    /// several Visual children the last one wins.
    /// </summary>
    public bool LoadXml(XmlElement root, FCiv civ)
    {
        if (civ == null)
        {
            return false;
        }

        Name = root.GetAttrib("Name", string.Empty);
        if (!FUtil.Valid(Name))
        {
            return false;
        }

        VisibleName = FLoc.GetString("Civ." + civ.Name + ".Age" + ID, false);

        // Children
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
                continue;

            XmlElement el = node as XmlElement;

            if (node.Name == "Visual")
            {
                VisualDefinition = FVisualDefinition.CreateFromXmlNode(el);
            }
        }

        return true;
    }
}
