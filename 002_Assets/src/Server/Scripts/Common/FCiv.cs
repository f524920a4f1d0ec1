/*
 * Describes one civilization loaded from XML: scalar settings, plus lists of the items, cards,
 * ages and resources it may use. The item, card and resource entries are resolved through FApp's
 * item type, card and resource managers, so those must be loaded before civs, or the unresolved
 * entries are silently skipped. The validity checks read those lists, and for items and cards an
 * empty list means no restriction. Unlock state is kept in FApp.PlayerData under the civ's Name.
 */
using System.Xml;
using System.Collections.Generic;

public class FCiv
{
    /// <summary>
    /// Keyed by the name given in the Item element; a repeated name throws on Add while loading.
    /// </summary>
    protected Dictionary<string, FItemType> mValidItems;               // Valid items and techs that will be possible to build
    /// <summary>
    /// Same cards as mValidCardDictionary; the list keeps XML order, while the dictionary is used
    /// for lookups by name.
    /// </summary>
    protected List<FCard> mValidCards;                                  // Valid cards that this civ can bring
    protected Dictionary<string, FCard> mValidCardDictionary;           // Valid cards that this civ can bring
    /// <summary>
    /// Each age's ID equals its index here.
    /// </summary>
    protected List<FCivAge> mAges;
    /// <summary>
    /// Unlike items and cards, an empty list here makes IsValidResource reject every name.
    /// </summary>
    protected List<FResourceType> mValidResources;                     // Valid resource types that this civ can collect

    public FCiv()
    {
        mValidResources = new List<FResourceType>();
        mValidItems = new Dictionary<string, FItemType>();
        mValidCards = new List<FCard>();
        mValidCardDictionary = new Dictionary<string, FCard>();
        mAges = new List<FCivAge>();
    }

    public int ID { get; set; }
    public string Name { get; set; }
    public string HitpointBanner { get; set; }
    public bool HumanPlayable { get; set; }
    public string CacheType { get; set; }
    public int InitialPopCap { get; set; }
    public string HitPopCapMessage { get; set; }
    public bool StartsUnlocked { get; set; }

    public List<FCard> ValidCards
    {
        get { return mValidCards; }
    }

    public List<FCivAge> Ages
    {
        get { return mAges; }
    }

    /// <summary>
    /// Fails only when the Name attribute is missing or empty; bad child entries are skipped and
    /// the civ still loads.
    /// </summary>
    public bool LoadXml(XmlElement root)
    {
        Name = root.GetAttrib("Name", string.Empty);
        if (!FUtil.Valid(Name))
        {
            return false;
        }

        // Looked up under "Civ.<Name>.VisibleName".
        VisibleName = FLoc.GetString("Civ." + Name + ".VisibleName", false);
        HitpointBanner = root.GetAttrib("HitpointBanner", string.Empty);
        // Adds the ".png" extension when the banner name lacks it, so "Banner01" becomes
        // "Banner01.png"; an empty value stays empty.
        if (HitpointBanner!=null && HitpointBanner.Length>0 && !HitpointBanner.Contains(".png"))
        {
            HitpointBanner += ".png";
        }
        HumanPlayable = root.GetAttrib("HumanPlayable", false);
        CacheType = root.GetAttrib("CacheType", "Cache");
        InitialPopCap = root.GetAttrib("InitialPopCap", 0);
        HitPopCapMessage = root.GetAttrib("HitPopCapMessage", string.Empty);
        StartsUnlocked = root.GetAttrib("StartsUnlocked", false);

        // Children
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
                continue;

            // Each child is handled by its element name; children with other names are ignored.
            XmlElement el = node as XmlElement;
            if (node.Name == "Item")
            {
                string name = el.GetAttrib("Name", string.Empty);
                if (FUtil.Valid(name))
                {
                    FItemType type = FApp.ItemTypeManager.GetDefaultType(name);
                    if (type != null)
                    {
                        // Item names resolve through GetDefaultType; names with no type are
                        // dropped.
                        mValidItems.Add(name, type);
                    }
                }
            }
            else if( node.Name == "Age" )
            {
                // The age's ID is the current count, so a failed age takes no ID and successful
                // ages are numbered 0, 1, 2 and so on without gaps.
                FCivAge age = new FCivAge(mAges.Count);
                if (age.LoadXml(node as XmlElement, this))
                {
                    mAges.Add(age);
                }
            }
            else if (node.Name == "Card")
            {
                string name = el.GetAttrib("Name", string.Empty);
                if (FUtil.Valid(name))
                {
                    // Cards must already be loaded in FApp.CardManager; an unknown name is
                    // dropped, while a repeated name throws on the dictionary Add after the list
                    // Add has already run.
                    FCard card = FApp.CardManager.GetCard(name);
                    if (card != null)
                    {
                        mValidCards.Add(card);
                        mValidCardDictionary.Add(name, card);
                    }
                }
            }
            else if (node.Name == "Resource")
            {
                string name = el.GetAttrib("Name", string.Empty);
                if (FUtil.Valid(name))
                {
                    FResourceType type = FApp.ResourceManager.GetType(name);
                    if (type != null)
                    {
                        mValidResources.Add(type);
                    }
                }
            }
        }

        return true;
    }

    #region Items

    /// <summary>
    /// An empty item map means every name is valid, including null; otherwise null is rejected
    /// before the lookup, since TryGetValue throws on a null key.
    /// </summary>
    public bool IsValidItem(string itemName)
    {
        if (mValidItems.Count <= 0)
        {
            return true;
        }
        if (itemName == null)
        {
            return false;
        }

        FItemType type;
        return mValidItems.TryGetValue(itemName, out type);
    }

    /// <summary>
    /// Same empty-map rule as the name overload, but found by a linear scan comparing type IDs.
    /// </summary>
    public bool IsValidItem(int itID)
    {
        if (mValidItems.Count <= 0)
        {
            return true;
        }

        foreach (KeyValuePair<string, FItemType> pair in mValidItems)
        {
            FItemType v = pair.Value;
            if (itID == v.ID)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsValidItem(FItemType it)
    {
        if (it == null)
        {
            return false;
        }
        return IsValidItem(it.ID);
    }

    /// <summary>
    /// An empty card map accepts any name; otherwise the name must have been listed in the civ's
    /// Card elements.
    /// </summary>
    public bool IsValidCard(string n)
    {
        if (mValidCardDictionary.Count <= 0)
        {
            return true;
        }
        if (n == null)
        {
            return false;
        }

        FCard card;
        return mValidCardDictionary.TryGetValue(n, out card);
    }
    public bool IsValidCard(FCard c)
    {
        if (c == null)
        {
            return false;
        }

        return IsValidCard(c.Name);
    }

    public FCivAge GetAge(int index)
    {
        if (index < 0 || index >= mAges.Count)
        {
            return null;
        }
        return mAges[index];
    }

    #endregion

    public string VisibleName { get; set; }

    public List<FResourceType> ValidResources
    {
        get { return mValidResources; }
    }

    #region Resources

    /// <summary>
    /// Compares names in order and, unlike the item and card checks, has no empty-list shortcut.
    /// </summary>
    public bool IsValidResource(string n)
    {
        for (int i = 0; i < mValidResources.Count; ++i)
        {
            if (mValidResources[i].Name == n)
            {
                return true;
            }
        }
        return false;
    }

    #endregion

    #region Unlocking

    /// <summary>
    /// Unlock state lives in the player's data, keyed by the civ's Name.
    /// </summary>
    public bool IsUnlocked()
    {
        return FApp.PlayerData.IsCivUnlocked(Name);
    }
    public void Unlock()
    {
        FApp.PlayerData.UnlockCiv(Name);
    }

    #endregion
}
