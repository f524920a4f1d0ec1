/*
 * Loads an XML file of defense definitions into a dictionary keyed by defense name and answers
 * lookups by that name.
 */
using System;
using System.Collections.Generic;
using System.Xml;

public class FDefenseManager
{
	protected Dictionary<string, FDefense> mDefenses = new Dictionary<string, FDefense>();

	public static FDefenseManager CreateFromXmlFile(string filename)
	{
		FDefenseManager result = new FDefenseManager();

		XmlElement root = FUtil.LoadXmlAsset(filename);
		bool loaded = result.LoadXml(root);
		if (!loaded)
		{
			return null;
		}
		
		return result;
	}

	public bool LoadXml(XmlElement root)
	{
		foreach (XmlNode childNode in root.ChildNodes)
		{
			if (childNode.NodeType != XmlNodeType.Element)
				continue;
			
			XmlElement childElement = childNode as XmlElement;
			FDefense defense = FDefense.CreateFromXmlNode(childElement);

			// A repeated name makes Add throw; the exception is swallowed, so the first definition
			// with that name is kept.
			try
			{
				mDefenses.Add(defense.Name, defense);
			}
			catch (System.ArgumentException)
			{
			}
		}

		return true;
	}

	public bool GetDefense(string name, out FDefense defense)
	{
		defense = null;
		// Invalid names and names that were never loaded both give false, with defense left null.
		if (!FUtil.Valid(name))
			return false;

		if (!mDefenses.TryGetValue(name, out defense))
			return false;

		if (defense == null)
			return false;

		return true;
	}
}
