/*
 * Loads damage types from an XML asset whose child elements each describe one type, and answers
 * lookups by name or by numeric ID. The manager's LoadXml builds a new list and a name dictionary
 * that hold the same objects. It hands out IDs in load order, so each ID equals the type's index
 * in the list, and then caches the IDs of four commonly used types. FDamageType.LoadXml reads one
 * element, gets its localized names through FLoc and normalizes its two icon file names.
 */
using System.Collections.Generic;
using System.Xml;

public class FDamageType
{
	public int ID { get; set; }
	public string Name { get; set; }
	public string VisibleName { get; set; }
	public string VisibleNameShort { get; set; }
	public string Icon { get; set; }
	public string ArmorIcon { get; set; }

	public bool LoadXml(XmlElement root)
	{
		Name = root.GetAttribute("Name");
		// A nameless element is rejected, and the manager then skips it without using up an ID.
		if (string.IsNullOrEmpty(Name)) return false;

		VisibleName = FLoc.GetString("DamageType." + Name + ".VisibleName", true);
		VisibleNameShort = FLoc.GetString("DamageType." + Name + ".VisibleName.Short", true);

		Icon = root.GetAttribute("Icon");
		// Example: Icon="Fire" passes this test and becomes "Fire.png".
		if (FUtil.Valid(Icon) && !Icon.Contains( ".png"))
		{
			Icon += ".png";
		}
		else
		{
			Icon = "WhiteSquare.png";
		}

		ArmorIcon = root.GetAttribute("ArmorIcon");
		if (FUtil.Valid(ArmorIcon) && !ArmorIcon.Contains(".png"))
		{
			ArmorIcon += ".png";
		}
		else
		{
			ArmorIcon = "WhiteSquare.png";
		}

		return true;
	}
}

public class FDamageTypeManager
{
	protected List<FDamageType> mDamageTypes; // a copy of the list of damage type objects
	protected Dictionary<string, FDamageType> mDamageTypesDictionary; // a copy of mDamageTypes that maps from name to their object
	protected int mNextID;
	protected string mFilename;

	// id's of frequently referenced damage types
	public int SlashDamageTypeID = -1;
	public int BluntDamageTypeID = -1;
	public int PierceDamageTypeID = -1;
	public int SmashDamageTypeID = -1;

	public int NumberDamageTypes { get { return mDamageTypes.Count; } }
	public List<FDamageType> DamageTypes { get { return mDamageTypes; } }

	public static FDamageTypeManager CreateFromXmlFile(string filename)
	{
		var man = new FDamageTypeManager();
		// The result of LoadXml is ignored, so the manager is returned whether or not loading
		// succeeded.
		man.LoadXml(filename);
		return man;
	}

	public bool LoadXml(string filename)
	{
		mFilename = filename;

		var root = FUtil.LoadXmlAsset(filename);
		if (root == null) return false;
		return LoadXml(root);
	}

	public bool LoadXml(XmlElement root)
	{
		mDamageTypes = new List<FDamageType>();
		mDamageTypesDictionary = new Dictionary<string, FDamageType>();

		mNextID = 0;

		bool retVal = true;

		foreach (XmlNode n in root.ChildNodes)
		{
			if (n.NodeType != XmlNodeType.Element) continue;

			var type = new FDamageType();
			if (type == null)
				continue;

			// The ID is set before loading, but mNextID only advances on success. Accepted types
			// therefore get consecutive IDs 0, 1, 2 and so on, matching their list positions,
			// which GetType(int) relies on.
			type.ID = mNextID;
			var result = type.LoadXml(n as XmlElement);
			if (result)
			{
				mDamageTypes.Add(type);
				// A second element with a Name already in use makes Dictionary.Add throw.
				mDamageTypesDictionary.Add(type.Name, type);
				mNextID++;
			}
			else if (type != null)
			{
				retVal = false;
			}
		}

		// Each of these stays -1 when the file has no type of that name.
		SlashDamageTypeID = GetID("Slash");
		BluntDamageTypeID = GetID("Blunt");
		PierceDamageTypeID = GetID("Pierce");
		SmashDamageTypeID = GetID("Smash");

		return retVal;
	}

	public FDamageType GetType(string name)
	{
		FDamageType r;
		if (mDamageTypesDictionary.TryGetValue(name, out r))
		{
			return r;
		}

		return null;
	}

	public FDamageType GetType(int id)
	{
		if (id >= 0 && id < mDamageTypes.Count)
		{
			return mDamageTypes[id];
		}

		return null;
	}

	public int GetID(string name)
	{
		FDamageType r;
		if (mDamageTypesDictionary.TryGetValue(name, out r))
		{
			return r.ID;
		}

		return -1;
	}
}
