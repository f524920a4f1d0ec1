/*
 * Loads store items from an XML asset into lists grouped by tab name. Each Tab child of the root
 * becomes one list of items built from its StoreItem children, and DefaultData children are handed
 * to ReadDefaultData.
 */
using System.Collections.Generic;
using System.Xml;

public class FStoreManager
{
    protected Dictionary<string, List<FStoreItem>> mStoreItems = new Dictionary<string, List<FStoreItem>>();

    public Dictionary<string, List<FStoreItem>> StoreItems
    {
        get { return mStoreItems; }
    }

    // Creates a store manager off of an XML doc

    public static FStoreManager CreateFromXmlFile(string filename)
    {
        // When the asset loader returns null, the manager is returned with no tabs instead of
        // null.
        FStoreManager manager = new FStoreManager();
        XmlElement root = FUtil.LoadXmlAsset(filename);
        if (root != null)
        {
            manager.LoadXml(root);
        }
        return manager;
    }

    // Loads store items

    public bool LoadXml(XmlElement root)
    {
        // Non-element nodes such as comments and whitespace are skipped, and element names other
        // than Tab and DefaultData are ignored.
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }
            XmlElement element = node as XmlElement;
            if (element == null)
            {
                continue;
            }

            if (node.Name == "Tab")
            {
                string nodeName = element.GetAttrib("Name", string.Empty);
                if (FUtil.Valid(nodeName))
                {
                    List<FStoreItem> storeItems = LoadStoreItemsForTab(element);
                    // Tabs with no StoreItem children get a null list and are left out, so every
                    // stored list has at least one item.
                    if (storeItems != null && storeItems.Count > 0)
                    {
                        // Dictionary.Add throws ArgumentException if two Tab elements share a
                        // name.
                        mStoreItems.Add(nodeName, storeItems);
                    }
                }
            }
            else if (node.Name == "DefaultData")
            {
                ReadDefaultData(element);
            }
        }

        return true;
    }

    /// <summary>
    /// Returns null instead of an empty list when the tab has no StoreItem elements; LoadXml checks
    /// for this.
    /// </summary>
    protected List<FStoreItem> LoadStoreItemsForTab(XmlElement root)
    {
        List<FStoreItem> storeItems = null;

        foreach (XmlNode itemRoot in root.ChildNodes)
        {
            if (itemRoot.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement element = itemRoot as XmlElement;
            if (element == null)
            {
                continue;
            }

            if (itemRoot.Name == "StoreItem")
            {
                FStoreItem storeItem = FStoreItem.CreateFromXmlNode(itemRoot as XmlElement);
                if (storeItem != null)
                {
                    if (storeItems == null)
                    {
                        storeItems = new List<FStoreItem>();
                    }
                    storeItems.Add(storeItem);
                }
            }
        }

        return storeItems;
    }

    protected static void ReadDefaultData(XmlElement root)
    {
    }
}
