/*
 * Loads civs from XML, taken either from an asset file or from a string, and keeps them in two
 * forms: a list indexed by ID and a dictionary keyed by name. A civ gets the next ID only when it
 * loads, so IDs match list positions, which lookup by ID depends on. Each reload replaces both
 * collections and restarts the ID count at zero.
 */
using System.Xml;
using System.Collections.Generic;

public class FCivManager
{
    protected List<FCiv> mCivs;
    protected Dictionary<string, FCiv> mCivDictionary;
    /// <summary>
    /// Counts only civs that loaded, so it also equals mCivs.Count.
    /// </summary>
    protected int mNextID;

    /// <summary>
    /// Remembered even when the file then fails to load.
    /// </summary>
    protected string mFilename;    // Only needed for editor save operations

    public FCivManager()
    {
    }

    public List<FCiv> Civs
    {
        get { return mCivs; }
    }

    /// <summary>
    /// Returns the manager even if loading fails; when the asset cannot be read, the collections
    /// are never created and Civs is null.
    /// </summary>
    public static FCivManager CreateFromXmlFile(string filename)
    {
        FCivManager ret = new FCivManager();
        ret.LoadXml(filename);
        return ret;
    }

    public bool LoadXml(string filename)
    {
        mFilename = filename;

        XmlElement root = FUtil.LoadXmlAsset(filename);
        if (root == null)
        {
            return false;
        }

        if (!LoadXml(root))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Parses an XML string and loads civs from its document element; the result of LoadXml is not
    /// checked here.
    /// </summary>
    [DataDeserializationHandler()]
    public static FCivManager CreateFromXml(string xml)
    {
        FCivManager ret = new FCivManager();
        XmlDocument doc = new XmlDocument();
        // With no resolver, XmlDocument does not fetch external resources such as DTDs or entities
        // named in the document.
        doc.XmlResolver = null;
        doc.LoadXml(xml);
        ret.LoadXml(doc.DocumentElement);
        return ret;
    }

    /// <summary>
    /// Each element child of the root is read as a civ, whatever its element name. A civ that fails
    /// is skipped and the method returns false, but loading goes on with the rest.
    /// </summary>
    public bool LoadXml(XmlElement root)
    {
        mCivs = new List<FCiv>();
        mCivDictionary = new Dictionary<string, FCiv>();
        mNextID = 0;
        bool success = true;

        // ITems
        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            FCiv c = new FCiv();
            // The ID is assigned before loading so the civ carries it, and it is consumed only on
            // success.
            c.ID = mNextID;
            bool newSuccess = c.LoadXml(child as XmlElement);
            if (newSuccess)
            {
                mCivs.Add(c);
                // A repeated civ name throws here, after the civ has already been added to the
                // list.
                mCivDictionary.Add(c.Name, c);
                mNextID++;
            }
            else
            {
                success = false;
            }
        }

        return success;
    }

    public int GetNumberCivs()
    {
        return mCivs.Count;
    }

    /// <summary>
    /// Null is handled up front because the dictionary lookup would throw on a null key.
    /// </summary>
    public FCiv GetCiv(string name)
    {
        if (name == null)
        {
            return null;
        }

        FCiv c;
        if (mCivDictionary.TryGetValue(name, out c))
        {
            return c;
        }

        return null;
    }
    /// <summary>
    /// Works as an index into the list, valid because IDs are assigned in list order with no gaps.
    /// </summary>
    public FCiv GetCiv(int id)
    {
        if (id >= 0 && id < mCivs.Count)
        {
            return mCivs[id];
        }
        return null;
    }
}
