using System;
using System.Reflection;
using UnityEngine;

// Base of the game's config (FConfig): Key=Value lines set the public static properties and fields of mDerivedType.
public class FConfigCore
{
	public static Type mDerivedType = typeof(FConfigCore);

	// blank lines and lines starting with # or // are skipped; a key without "=" turns a bool setting on, or empties a string
	public static void ProcessString(string text)
	{
		if (text == null)
		{
			return;
		}
		foreach (string rawLine in text.Split('\n'))
		{
			string line = rawLine.Trim();
			if (line.Length == 0 || line.StartsWith("#") || line.StartsWith("//"))
			{
				continue;
			}
			int eq = line.IndexOf('=');
			string key = (eq < 0 ? line : line.Substring(0, eq)).Trim();
			string value = eq < 0 ? null : line.Substring(eq + 1).Trim();
			SetValue(key, value);
		}
	}

	private static void SetValue(string key, string value)
	{
		Type type = mDerivedType ?? typeof(FConfigCore);
		BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy | BindingFlags.IgnoreCase;
		PropertyInfo property = type.GetProperty(key, flags);
		FieldInfo field = property == null ? type.GetField(key, flags) : null;
		Type valueType = property != null ? property.PropertyType : (field != null ? field.FieldType : null);
		if (valueType == null || (property != null && !property.CanWrite) || (field != null && (field.IsInitOnly || field.IsLiteral)))
		{
			Debug.LogWarning("FConfigCore: unknown setting '" + key + "'");
			return;
		}
		if (value == null)
		{
			value = valueType == typeof(bool) ? "true" : string.Empty;
		}
		object parsed;
		if (!FUtil.TryParseValue(value, valueType, out parsed))
		{
			Debug.LogWarning("FConfigCore: bad value '" + value + "' for " + key + " (" + valueType.Name + ")");
			return;
		}
		if (property != null)
		{
			property.SetValue(null, parsed, null);
		}
		else
		{
			field.SetValue(null, parsed);
		}
	}
}
