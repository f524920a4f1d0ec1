/*
 * Base type for data-driven effects applied to player data. A static table maps an XML element
 * name to the parameterless constructor of an effect subclass. CreateFromXmlNode allocates the
 * subclass named by the element and lets it read its own attributes through LoadXml. The virtual
 * defaults succeed without doing anything and report no unlock text, item type, upgrade or visual,
 * so subclasses override only what they provide.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

public class FEffect
{
	static FEffect()
	{
		mEffectConstructors = new Dictionary<string, ConstructorInfo>();

		AddConstructorInfo("UnlockLevel", typeof(FEffectUnlockLevel));
		AddConstructorInfo("UnlockNextLevel", typeof(FEffectUnlockNextLevel));
		AddConstructorInfo("UnlockCard", typeof(FEffectUnlockCard));
		AddConstructorInfo("UnlockUnit", typeof(FEffectUnlockUnit));
		AddConstructorInfo("UnlockUpgrade", typeof(FEffectUnlockUpgrade));
		AddConstructorInfo("UnlockCardSlot", typeof(FEffectUnlockCardSlot));
		AddConstructorInfo("UnlockCiv", typeof(FEffectUnlockCiv));
		AddConstructorInfo("UnlockAmbassadorSlot", typeof(FEffectUnlockAmbassadorSlot));
	}

	public static FEffect AllocateForXmlNode(XmlElement root)
	{
		// The element name itself is the lookup key, so an UnlockCard element maps to
		// FEffectUnlockCard; unknown names return null.
		string name = root.Name;

		if (name == null)
		{
			return null;
		}

		ConstructorInfo constructor;
		if (!mEffectConstructors.TryGetValue(name, out constructor))
		{
			return null;
		}

		FEffect result = constructor.Invoke(null) as FEffect;

		return result;
	}

	public static void AddConstructorInfo(string name, Type type)
	{
		// Only a public parameterless constructor is found, and a type without one is skipped
		// silently; registering the same name twice makes Add throw.
		ConstructorInfo constructor = type.GetConstructor(System.Type.EmptyTypes);
		if (constructor == null)
		{
			return;
		}

		mEffectConstructors.Add(name, constructor);
	}

	public static FEffect CreateFromXmlNode(XmlElement root)
	{
		FEffect result = AllocateForXmlNode(root);
		if (result == null)
		{
			return null;
		}

		// A subclass that rejects its attributes makes the whole element yield null.
		bool loaded = result.LoadXml(root);
		if (!loaded)
		{
			return null;
		}

		return result;
	}

	public virtual bool Apply(FPlayerData playerData)
	{
		return true;
	}

	public virtual bool LoadXml(XmlElement root)
	{
		return true;
	}

	public virtual string GetUnlockString()
	{
		return string.Empty;
	}

	public virtual FItemType GetUnlockItemType()
	{
		return null;
	}

	public virtual FUpgrade GetUnlockUpgrade()
	{
		return null;
	}

	public virtual FNode GetUnlockVisual()
	{
		return null;
	}

	protected static Dictionary<string, ConstructorInfo> mEffectConstructors;
}
