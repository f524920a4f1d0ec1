/*
 * Parses one anim def element into sets keyed by global anim type IDs. Each Anim child's Type name
 * gets its ID from FAnimDefManager, and the Anim's child elements load as FAnimEntry objects into
 * that set. Later lookups go by ID.
 */
using System.Collections.Generic;
using System.Xml;

// the anims of one model: <AnimDef Name="FVPBoat"><Anim Type="Idle"><Entry .../></Anim>...</AnimDef>
public class FAnimDef
{
	protected Dictionary<int, FAnimSet> mAnimSets = new Dictionary<int, FAnimSet>();

	public string Name { get; set; }

	public bool LoadXml(XmlElement root)
	{
		Name = root.GetAttrib("Name", string.Empty);
		if (!Name.Valid())
		{
			return false;
		}
		foreach (XmlNode node in root.ChildNodes)
		{
			XmlElement element = node as XmlElement;
			if (element == null || element.Name != "Anim")
			{
				continue;
			}
			string typeName = element.GetAttrib("Type", string.Empty);
			if (!typeName.Valid())
			{
				UnityEngine.Debug.LogWarning("FAnimDef " + Name + ": Anim without a Type");
				continue;
			}
			int typeID = FAnimDefManager.GetOrCreateAnimTypeID(typeName);
			FAnimSet set;
			// Repeated Anim elements with one Type merge into a single set.
			if (!mAnimSets.TryGetValue(typeID, out set))
			{
				set = new FAnimSet();
				set.AnimTypeID = typeID;
				mAnimSets.Add(typeID, set);
			}
			foreach (XmlNode entryNode in element.ChildNodes)
			{
				XmlElement entryElement = entryNode as XmlElement;
				if (entryElement == null)
				{
					continue;
				}
				FAnimEntry entry = new FAnimEntry();
				// Any child element is tried as an entry, whatever its name; entries without a
				// Name are dropped.
				if (entry.LoadXml(entryElement))
				{
					set.Entries.Add(entry);
				}
			}
		}
		return true;
	}

	public FAnimSet GetAnimSet(int animTypeID)
	{
		FAnimSet set;
		mAnimSets.TryGetValue(animTypeID, out set);
		return set;
	}

	public bool HasAnim(int animTypeID)
	{
		FAnimSet set = GetAnimSet(animTypeID);
		// A type whose set loaded no entries counts as missing.
		return set != null && set.Entries.Count > 0;
	}

	public FAnimEntry SelectForType(AnimTypes animType)
	{
		// The cast matches because the manager gives the AnimTypes values the first IDs in enum
		// order.
		FAnimSet set = GetAnimSet((int)animType);
		return set != null ? set.Select() : null;
	}
}
