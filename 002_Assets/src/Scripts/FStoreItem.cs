using System.Xml;

public class FStoreItem
{
    protected string mResource = string.Empty;

    public string Name { get; set; }        // unloc'd name
    public string IAPName { get; set; }     // the unloc'd IAP name
    public int Count { get; set; }          // how many supplies/gems
    public int Cost { get; set; }           // supply/gem cost
    public string Icon { get; set; }        // the asset name of the image to show for the item
    public int Percent { get; set; }        // the percent off to advertise
    public bool Fill { get; set; }          // a boolean indicating if this is a one-time fill up item
    public string LootTable { get; set; }   // a string indicating the loot table to draw from
    public string SpendResource { get; set; }   // which resource does this cost

    /// <summary>
    /// An item counts as real-money IAP only when FUtil.Valid accepts its IAP name.
    /// </summary>
    public bool IsIAP
    {
        get { return FUtil.Valid(IAPName); }
    }

    public bool IsCraftingPack
    {
        get { return FUtil.Valid(LootTable); }
    }

    public string Resource
    {
        // Crafting packs always report "Inventory". The stored value is kept and returned again
        // once LootTable no longer passes FUtil.Valid.
        get { return IsCraftingPack ? "Inventory" : mResource; }
        set { mResource = value; }
    }
    
    public static FStoreItem CreateFromXmlNode(XmlElement root)
    {
        FStoreItem item = new FStoreItem();

        item.Name = root.GetAttrib("Name", string.Empty);
        item.IAPName = root.GetAttrib("IAPName", string.Empty);
        item.Count = root.GetAttrib("Count", 0);
        item.Cost = root.GetAttrib("Cost", 0);
        item.Icon = root.GetAttrib("Icon", string.Empty);
        item.Percent = root.GetAttrib("Percent", 0);
        item.Fill = root.GetAttrib("Fill", false);
        item.Resource = root.GetAttrib("Resource", string.Empty);
        item.LootTable = root.GetAttrib("LootTable", string.Empty);
        // Missing attributes default to empty strings, zero or false. SpendResource alone defaults
        // to "Gems".
        item.SpendResource = root.GetAttrib("SpendResource", "Gems"); // default to gems

        return item;
    }
}
