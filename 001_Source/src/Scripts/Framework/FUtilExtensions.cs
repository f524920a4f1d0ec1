/*
 * Reads and writes game data and save files through XmlElement extension methods. Typed values go
 * out through FUtil.ToXmlText and come back through FUtil.TryParseValue, so what AddAttribute,
 * AddChild and the AddChildDict methods write is what GetAttrib, GetChildValue and the
 * GetChildDict readers parse. Readers fall back to a default or an empty result when an attribute,
 * child or entry is missing or unparseable. Writers need an element that belongs to a document,
 * such as the root from FUtil.CreateXmlDoc.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

// The game's XmlElement helpers for data files and save files: typed attributes, child values and dictionaries.
public static class FUtilExtensions
{
	// attribute text, null when missing
	public static string GetAttrib(this XmlElement element, string name)
	{
		// HasAttribute separates a missing attribute (null) from one that is present but empty
		// (""); the typed overloads rely on this, since null never parses while "" still reads as
		// an empty string.
		if (element == null || !element.HasAttribute(name))
		{
			return null;
		}
		return element.GetAttribute(name);
	}

	public static T GetAttrib<T>(this XmlElement element, string name)
	{
		// Missing and unparseable attributes both give default(T), for example 0 for int, so the
		// two cannot be told apart here.
		return element.GetAttrib(name, default(T));
	}

	public static T GetAttrib<T>(this XmlElement element, string name, T defaultVal)
	{
		object value;
		if (!FUtil.TryParseValue(element.GetAttrib(name), typeof(T), out value))
		{
			return defaultVal;
		}
		return (T)value;
	}

	// sets val and returns true only when the attribute is there and parses
	public static bool GetAttrib<T>(this XmlElement element, string name, ref T val)
	{
		// Unlike the overloads above, this one leaves val as it was on failure, so a preset value
		// survives a missing attribute.
		object value;
		if (!FUtil.TryParseValue(element.GetAttrib(name), typeof(T), out value))
		{
			return false;
		}
		val = (T)value;
		return true;
	}

	public static void AddAttribute(this XmlElement element, string name, object value)
	{
		// A null value becomes an empty attribute; floats, doubles and DateTimes use ToXmlText's
		// round-trip formats.
		element.SetAttribute(name, FUtil.ToXmlText(value) ?? string.Empty);
	}

	public static XmlElement GetChild(this XmlElement element, string name)
	{
		if (element == null)
		{
			return null;
		}
		// Only direct children are searched, by exact name, and the first match wins.
		foreach (XmlNode node in element.ChildNodes)
		{
			if (node.NodeType == XmlNodeType.Element && node.Name == name)
			{
				return (XmlElement)node;
			}
		}
		return null;
	}

	public static IEnumerable<XmlElement> Elements(this XmlElement element)
	{
		// Yields direct child elements only, lazily as the caller iterates; text and comment nodes
		// are skipped.
		foreach (XmlNode node in element.ChildNodes)
		{
			if (node.NodeType == XmlNodeType.Element)
			{
				yield return (XmlElement)node;
			}
		}
	}

	// AddChild(name[, value][, attribName, attribValue, ...]): an odd count of arguments after the name starts with the value
	public static XmlElement AddChild(this XmlElement element, string name, params object[] valueAndAttributes)
	{
		XmlElement child = element.OwnerDocument.CreateElement(name);
		element.AppendChild(child);
		if (valueAndAttributes == null)
		{
			return child;
		}
		int first = 0;
		// AddChild("Entry", 5, "id", "a") has three extra arguments, so 5 becomes the text: <Entry
		// id="a">5</Entry>; AddChild("Entry", "id", "a") has two and sets only the attribute.
		if (valueAndAttributes.Length % 2 == 1)
		{
			string text = FUtil.ToXmlText(valueAndAttributes[0]);
			// A null value leaves the child's text unset rather than writing an empty string.
			if (text != null)
			{
				child.InnerText = text;
			}
			first = 1;
		}
		// A trailing name without a value is ignored.
		for (int i = first; i + 1 < valueAndAttributes.Length; i += 2)
		{
			child.AddAttribute(valueAndAttributes[i] as string, valueAndAttributes[i + 1]);
		}
		return child;
	}

	public static string GetChildValue(this XmlElement element, string name, string defaultVal)
	{
		XmlElement child = element.GetChild(name);
		// InnerText joins the text of the child and all its descendants; an existing but empty
		// child gives "", not defaultVal.
		return child == null ? defaultVal : child.InnerText;
	}

	public static T GetChildValue<T>(this XmlElement element, string name, T defaultVal)
	{
		XmlElement child = element.GetChild(name);
		object value;
		if (child == null || !FUtil.TryParseValue(child.InnerText, typeof(T), out value))
		{
			return defaultVal;
		}
		return (T)value;
	}

	// <name><entryName keyAttrib="key" valueAttrib="value"/>...</name>
	public static XmlElement AddChildDict<T>(this XmlElement element, string name, Dictionary<string, T> dict, string keyAttrib, string valueAttrib, string entryName)
	{
		XmlElement node = element.AddChild(name);
		if (dict != null)
		{
			foreach (KeyValuePair<string, T> kvp in dict)
			{
				node.AddChild(entryName, keyAttrib, kvp.Key, valueAttrib, kvp.Value);
			}
		}
		return node;
	}

	public static XmlElement AddChildDictDateTimeTicks(this XmlElement element, string name, Dictionary<string, DateTime> dict, string keyAttrib, string valueAttrib, string entryName)
	{
		XmlElement node = element.AddChild(name);
		if (dict != null)
		{
			foreach (KeyValuePair<string, DateTime> kvp in dict)
			{
				// Each DateTime is stored as its Ticks count (a long), so its Kind is not saved;
				// GetChildDictDateTimeTicks reads the values back as UTC.
				node.AddChild(entryName, keyAttrib, kvp.Key, valueAttrib, kvp.Value.Ticks);
			}
		}
		return node;
	}

	// a missing child gives an empty dictionary, or null with nullIfMissing
	public static Dictionary<string, bool> GetChildDictBool(this XmlElement element, string name, string keyAttrib, string valueAttrib, bool nullIfMissing = false)
	{
		return GetChildDict<bool>(element, name, keyAttrib, valueAttrib, nullIfMissing);
	}

	public static Dictionary<string, int> GetChildDictInt(this XmlElement element, string name, string keyAttrib, string valueAttrib, bool nullIfMissing = false)
	{
		return GetChildDict<int>(element, name, keyAttrib, valueAttrib, nullIfMissing);
	}

	public static Dictionary<string, string> GetChildDictString(this XmlElement element, string name, string keyAttrib, string valueAttrib)
	{
		return GetChildDict<string>(element, name, keyAttrib, valueAttrib, false);
	}

	public static Dictionary<string, DateTime> GetChildDictDateTimeTicks(this XmlElement element, string name, string keyAttrib, string valueAttrib)
	{
		Dictionary<string, long> ticks = GetChildDict<long>(element, name, keyAttrib, valueAttrib, false);
		Dictionary<string, DateTime> result = new Dictionary<string, DateTime>();
		foreach (KeyValuePair<string, long> kvp in ticks)
		{
			// Tick values outside DateTime's range are dropped instead of making the constructor
			// throw.
			if (kvp.Value >= DateTime.MinValue.Ticks && kvp.Value <= DateTime.MaxValue.Ticks)
			{
				result[kvp.Key] = new DateTime(kvp.Value, DateTimeKind.Utc);
			}
		}
		return result;
	}

	private static Dictionary<string, T> GetChildDict<T>(XmlElement element, string name, string keyAttrib, string valueAttrib, bool nullIfMissing)
	{
		XmlElement node = element.GetChild(name);
		if (node == null)
		{
			// Only the int and bool wrappers can ask for null; the string and DateTime wrappers
			// get an empty dictionary.
			return nullIfMissing ? null : new Dictionary<string, T>();
		}
		Dictionary<string, T> result = new Dictionary<string, T>();
		foreach (XmlElement entry in node.Elements())
		{
			string key = entry.GetAttrib(keyAttrib);
			object value;
			// Entries without the key attribute, or with a value that does not parse, are skipped;
			// a repeated key keeps the last value.
			if (key != null && FUtil.TryParseValue(entry.GetAttrib(valueAttrib), typeof(T), out value))
			{
				result[key] = (T)value;
			}
		}
		return result;
	}

	public static string ConvertDocToString(this XmlElement element)
	{
		// Writes the whole owner document, not only this element, indented and without the <?xml?>
		// declaration.
		XmlDocument doc = element.OwnerDocument;
		XmlWriterSettings settings = new XmlWriterSettings();
		settings.Indent = true;
		settings.OmitXmlDeclaration = true;
		using (StringWriter sw = new StringWriter())
		{
			using (XmlWriter writer = XmlWriter.Create(sw, settings))
			{
				doc.Save(writer);
			}
			return sw.ToString();
		}
	}
}
