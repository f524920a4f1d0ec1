/*
 * SetLocaleAndLanguage is the one loader. It sets the culture used for number formatting and loads
 * the first string table found among the full language, its short form and English. It then
 * derives UILanguage, UILanguageShort and UICulture from the table that was found. Lookups call
 * EnsureLoaded first, so a lookup made before any explicit call loads the tables for the system
 * locale and language. Format looks up the key and then formats with the locale culture, not
 * UICulture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// The game's localization: Key=Text string tables at Resources/Loc/<language>.txt, the locale and UI language.
public static class FLoc
{
	private const string cDefaultLanguage = "en";
	private const string cTablePath = "Loc/";

	private static Dictionary<string, string> mStrings;
	/// <summary>
	/// Invariant until SetLocaleAndLanguage runs or when the locale is not recognized.
	/// </summary>
	private static CultureInfo mLocaleCulture = CultureInfo.InvariantCulture;

	public static string CurrentCountryCode { get; set; }
	public static string DesiredLanguage { get; private set; }
	public static string UILanguage { get; private set; }
	public static string UILanguageShort { get; private set; }
	public static CultureInfo UICulture { get; private set; }

	public static string SystemLocale
	{
		get
		{
			string name = CultureInfo.CurrentCulture.Name;
			// An empty culture name, as with the invariant culture, gives "en-US".
			return name.Valid() ? name : "en-US";
		}
	}

	public static string SystemLanguage
	{
		get
		{
			CultureInfo culture = CultureInfo.CurrentUICulture;
			return culture.Name.Valid() ? culture.TwoLetterISOLanguageName : cDefaultLanguage;
		}
	}

	// locale (e.g. "en-US") formats numbers; language (e.g. "de-DE" or "de") picks the string table, falling back to English
	public static void SetLocaleAndLanguage(string locale, string language)
	{
		mLocaleCulture = GetCulture(locale) ?? CultureInfo.InvariantCulture;
		DesiredLanguage = language;
		UILanguage = null;

		List<string> candidates = new List<string>();
		if (language.Valid())
		{
			// "de_DE" tries "de-DE", then "de", then "en".
			candidates.Add(language.Replace('_', '-'));
			candidates.Add(ShortLanguage(language));
		}
		candidates.Add(cDefaultLanguage);

		// A fresh table is made before loading, so old strings are dropped even when no table is
		// found.
		mStrings = new Dictionary<string, string>();
		foreach (string candidate in candidates)
		{
			TextAsset table = Resources.Load(cTablePath + candidate, typeof(TextAsset)) as TextAsset;
			if (table != null)
			{
				UILanguage = candidate;
				ParseTable(table.text);
				// Only the first table found is loaded; its missing keys do not fall back to the
				// English table.
				break;
			}
		}
		if (UILanguage == null)
		{
			Debug.LogWarning("FLoc: no string table for '" + language + "'");
			// UILanguage still reads "en" although the string table stays empty.
			UILanguage = cDefaultLanguage;
		}
		UILanguageShort = ShortLanguage(UILanguage);
		UICulture = GetCulture(UILanguage) ?? CultureInfo.InvariantCulture;
	}

	public static string GetStringOrNull(string key)
	{
		EnsureLoaded();
		string text;
		if (key == null || !mStrings.TryGetValue(key, out text))
		{
			return null;
		}
		return text;
	}

	// a missing key gives the key itself, or an empty string when returnKeyIfMissing is false
	public static string GetString(string key, bool returnKeyIfMissing = true)
	{
		string text = GetStringOrNull(key);
		if (text != null)
		{
			return text;
		}
		return returnKeyIfMissing && key != null ? key : string.Empty;
	}

	public static string Format(string key, params object[] args)
	{
		return FormatRaw(GetString(key), args);
	}

	public static string FormatRaw(string format, params object[] args)
	{
		// Without args the text is returned unchanged, so braces in plain strings cannot throw.
		if (format == null || args == null || args.Length == 0)
		{
			return format;
		}
		try
		{
			return string.Format(mLocaleCulture, format, args);
		}
		catch (FormatException)
		{
			// A malformed format gives back the unformatted text instead of an exception.
			Debug.LogWarning("FLoc: bad format string '" + format + "'");
			return format;
		}
	}

	// an optional "<key>.FontColor=RRGGBB" entry of the table overrides the default color
	public static Color GetFontColor(string key, Color defaultColor)
	{
		string hex = GetStringOrNull(key + ".FontColor");
		return hex.Valid() ? FUtil.FromHex(defaultColor, hex) : defaultColor;
	}

	private static void EnsureLoaded()
	{
		if (mStrings == null)
		{
			SetLocaleAndLanguage(SystemLocale, SystemLanguage);
		}
	}

	private static void ParseTable(string text)
	{
		string[] lines = text.Split('\n');
		foreach (string rawLine in lines)
		{
			string line = rawLine.TrimEnd('\r');
			int eq = line.IndexOf('=');
			// Lines with no '=' or with '=' first are skipped, as are lines starting with '#'.
			if (eq <= 0 || line.StartsWith("#"))
			{
				continue;
			}
			// Only the key is trimmed, so the value keeps spaces after '='. A literal \n becomes a
			// newline, and a later duplicate key overwrites an earlier one.
			mStrings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", "\n");
		}
	}

	private static string ShortLanguage(string language)
	{
		int sep = language.IndexOfAny(new char[] { '-', '_' });
		// "pt-BR" gives "pt"; a separator at index 0 leaves the name unchanged.
		return sep > 0 ? language.Substring(0, sep) : language;
	}

	private static CultureInfo GetCulture(string name)
	{
		if (!name.Valid())
		{
			return null;
		}
		try
		{
			// Unknown names give null, and callers fall back to the invariant culture.
			return CultureInfo.GetCultureInfo(name.Replace('_', '-'));
		}
		catch (CultureNotFoundException)
		{
			return null;
		}
	}
}
