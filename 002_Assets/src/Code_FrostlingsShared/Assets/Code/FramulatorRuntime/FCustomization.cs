/*
 * Keeps static customization data: definitions loaded from the Data/Customizations asset, and the
 * player's chosen option for each item type and category. Each FCustomization holds categories,
 * and each FCustomizationCategory holds a set of option names, with the first one as its default.
 * FCustomizationSelections maps category to chosen option for one item type.
 * GetCustomizationChoice checks the player's choice first and falls back to the default in the
 * item type's own customization. SavePlayerData and LoadPlayerData write and read the selections
 * through a Customizations element in the player data XML.
 */
using System.Collections.Generic;
using System.Xml;

public class FCustomizationSelections
{
	protected Dictionary<string, string> mChoices = new Dictionary<string, string>();

	public string GetChoice(string category)
	{
		if (category == null) return null;
		string c = null;
		mChoices.TryGetValue(category, out c);
		return c;
	}

	public void SetChoice(string category, string choice)
	{
		mChoices[category] = choice;
	}

	public void SavePlayerData(XmlElement root)
	{
		foreach (var pair in mChoices)
		{
			// Writes one Choice child per category with Name and Value pairs, which LoadPlayerData
			// reads back as attributes.
			root.AddChild("Choice", null, "Name", pair.Key, "Value", pair.Value);
		}
	}

	public void LoadPlayerData(XmlElement root)
	{
		foreach (XmlNode n in root.ChildNodes)
		{
			if (n.NodeType != XmlNodeType.Element) continue;
			var e = n as XmlElement;
			var name = e.GetAttrib("Name");
			// Entries missing either attribute are skipped, and a later entry with the same name
			// overwrites an earlier one.
			if (name == null) continue;
			var val = e.GetAttrib("Value");
			if (val == null) continue;
			mChoices[name] = val;
		}
	}
}

public class FCustomizationCategory
{
	protected string mName;
	protected string mDefaultOption;
	protected HashSet<string> mOptions = new HashSet<string>();

	public string Name { get { return mName; } }
	public HashSet<string> Options { get { return mOptions; } }
	public string DefaultOption { get { return mDefaultOption; } }

	public static FCustomizationCategory CreateFromXml(XmlElement root)
	{
		var category = new FCustomizationCategory();
		var result = category.LoadXml(root);
		if (!result) return null;
		return category;
	}

	public bool LoadXml(XmlElement root)
	{
		mName = root.GetAttrib("Name");
		if (mName == null) return false;

		foreach (XmlNode n in root.ChildNodes)
		{
			if (n.NodeType != XmlNodeType.Element) continue;
			var e = n as XmlElement;

			var name = e.GetAttrib("Name");
			if (name == null) continue;

			// The first child element that has a Name becomes the default, so options A, B, C give
			// default A; the HashSet ignores repeated names.
			if (mDefaultOption == null)
				mDefaultOption = name;

			mOptions.Add(name);
		}

		return true;
	}
}

public class FCustomization
{
	protected string mName;
	protected Dictionary<string, FCustomizationCategory> mCategories = new Dictionary<string, FCustomizationCategory>();

	public string Name { get { return mName; } }

	public static FCustomization CreateFromXml(XmlElement root)
	{
		var customization = new FCustomization();
		var result = customization.LoadXml(root);
		if (!result) return null;
		return customization;
	}

	public bool LoadXml(XmlElement root)
	{
		mName = root.GetAttrib("Name");
		if (mName == null) return false;

		foreach (XmlNode n in root.ChildNodes)
		{
			if (n.NodeType != XmlNodeType.Element) continue;

			var cat = FCustomizationCategory.CreateFromXml(n as XmlElement);
			if (cat == null) continue;
			// Categories that fail to load are dropped, and a later category with the same name
			// replaces an earlier one.
			mCategories[cat.Name] = cat;
		}

		return true;
	}

	public FCustomizationCategory GetCategory(string categoryName)
	{
		if (categoryName == null) return null;
		FCustomizationCategory c = null;
		mCategories.TryGetValue(categoryName, out c);
		return c;
	}
}

public class FCustomizationManager
{
	/// <summary>
	/// Player selections are keyed by item type name. SetCustomizationChoice must be given the same
	/// name string that GetCustomizationChoice later reads from itemType.Name, or the choice is not
	/// found.
	/// </summary>
	protected static Dictionary<string, FCustomizationSelections> mCustomizationSelections = new Dictionary<string, FCustomizationSelections>();
	protected static Dictionary<string, FCustomization> mCustomizations = new Dictionary<string, FCustomization>();

	public static bool Init()
	{
		var root = FUtil.LoadXmlAsset("Data/Customizations");
		if (root == null) return false;
		// Definitions are merged into the existing dictionary rather than replacing it, so calling
		// Init again overwrites entries with the same name and keeps the rest.
		return LoadXml(root);
	}

	public static bool LoadXml(XmlElement root)
	{
		foreach (XmlNode n in root.ChildNodes)
		{
			if (n.NodeType != XmlNodeType.Element) continue;

			var cust = FCustomization.CreateFromXml(n as XmlElement);
			if (cust == null) continue;
			mCustomizations[cust.Name] = cust;
		}

		// Returns true even when no element produced a customization.
		return true;
	}

	public static FCustomization GetCustomization(string customizationName)
	{
		if (customizationName == null) return null;
		FCustomization c = null;
		mCustomizations.TryGetValue(customizationName, out c);
		return c;
	}

	public static string GetCustomizationChoice(string itemTypeName, string category, bool defaultIfNoChoice)
	{
		var itemType = FApp.ItemTypeManager.GetDefaultType(itemTypeName);
		return GetCustomizationChoice(itemType, category, defaultIfNoChoice);
	}

	public static string GetCustomizationChoice(FItemType itemType, string category, bool defaultIfNoChoice)
	{
		if (itemType == null || itemType.Name == null)
			return null;

		FCustomizationSelections selections = null;
		mCustomizationSelections.TryGetValue(itemType.Name, out selections);

		string choice = null;
		if (selections != null)
		{
			choice = selections.GetChoice(category);
			if (choice != null) return choice;
		}

		// Example: with no stored choice, passing true returns the default option of that category
		// in the item type's customization, while passing false returns null.
		if (defaultIfNoChoice == false) return null;
		if (itemType.Customization == null) return null;
		var cat = itemType.Customization.GetCategory(category);
		if (cat == null) return null;

		return cat.DefaultOption;
	}

	public static void SetCustomizationChoice(string itemType, string category, string choice)
	{
		FCustomizationSelections selections = null;
		mCustomizationSelections.TryGetValue(itemType, out selections);
		if (selections == null)
		{
			selections = new FCustomizationSelections();
			mCustomizationSelections[itemType] = selections;
		}

		selections.SetChoice(category, choice);
	}

	public static void SavePlayerData(XmlElement root)
	{
		root = root.AddChild("Customizations");
		foreach (var pair in mCustomizationSelections)
		{
			var e = root.AddChild("Customization", null, "ItemType", pair.Key);
			pair.Value.SavePlayerData(e);
		}
	}

	public static void LoadPlayerData(XmlElement root)
	{
		// Loading replaces rather than merges: earlier selections are cleared even when the data
		// has no Customizations element.
		ResetPlayerData();
		root = root.GetChild("Customizations") as XmlElement;
		if (root == null) return;

		foreach (XmlNode n in root.ChildNodes)
		{
			if (n.NodeType != XmlNodeType.Element) continue;
			var e = n as XmlElement;

			var itemType = e.GetAttrib("ItemType");
			if (itemType == null) continue;

			FCustomizationSelections selections = null;
			mCustomizationSelections.TryGetValue(itemType, out selections);
			if (selections == null)
			{
				selections = new FCustomizationSelections();
				mCustomizationSelections[itemType] = selections;
			}

			selections.LoadPlayerData(e);
		}
	}

	public static void ResetPlayerData()
	{
		mCustomizationSelections.Clear();
	}
}
