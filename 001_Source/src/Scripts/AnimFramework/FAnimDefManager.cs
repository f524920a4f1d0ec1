/*
 * Keeps a process-wide registry. Type names map to IDs handed out in order of first sight, and the
 * AnimTypes names are registered first. Init reloads the anim defs by name from the XML asset.
 * Type IDs are never removed or cleared, so an ID stays the same across Init calls.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

// anim type names <-> IDs, and the anim defs of Data/AnimDefs by name
public static class FAnimDefManager
{
	private const string cFilename = "Data/AnimDefs";

	private static List<string> mAnimTypeNames = new List<string>();
	private static Dictionary<string, int> mAnimTypeIDs = new Dictionary<string, int>();
	private static Dictionary<string, FAnimDef> mAnimDefs = new Dictionary<string, FAnimDef>();
	private static HashSet<string> mMissingWarned = new HashSet<string>();

	static FAnimDefManager()
	{
		// This runs once, before any member is used, so (int)AnimTypes.Idle is 0.
		foreach (string name in Enum.GetNames(typeof(AnimTypes)))
		{
			GetOrCreateAnimTypeID(name);
		}
	}

	public static void Init()
	{
		// Only the defs and warnings are reset; type IDs survive.
		mAnimDefs.Clear();
		mMissingWarned.Clear();

		XmlElement root = FUtil.LoadXmlAsset(cFilename);
		if (root == null)
		{
			return;
		}
		foreach (XmlNode node in root.ChildNodes)
		{
			XmlElement element = node as XmlElement;
			if (element == null)
			{
				continue;
			}
			FAnimDef animDef = new FAnimDef();
			// With a repeated name, the first def stays and each later one is skipped with a
			// warning.
			if (!animDef.LoadXml(element) || mAnimDefs.ContainsKey(animDef.Name))
			{
				Debug.LogWarning("FAnimDefManager: bad or repeated anim def in " + cFilename + ": " + animDef.Name);
				continue;
			}
			mAnimDefs.Add(animDef.Name, animDef);
		}
	}

	public static FAnimDef GetAnimDef(string name)
	{
		if (!name.Valid())
		{
			return null;
		}
		FAnimDef animDef;
		// Each missing name is warned about once until the next Init.
		if (!mAnimDefs.TryGetValue(name, out animDef) && mMissingWarned.Add(name))
		{
			Debug.LogWarning("FAnimDefManager: no anim def '" + name + "'");
		}
		return animDef;
	}

	public static int GetAnimTypeID(string name)
	{
		int id;
		if (name == null || !mAnimTypeIDs.TryGetValue(name, out id))
		{
			return -1;
		}
		return id;
	}

	public static int GetOrCreateAnimTypeID(string name)
	{
		int id = GetAnimTypeID(name);
		// An invalid name returns -1 without being registered. A new name takes the next index, so
		// after Idle at 0, a new "Run" gets 1.
		if (id < 0 && name.Valid())
		{
			id = mAnimTypeNames.Count;
			mAnimTypeNames.Add(name);
			mAnimTypeIDs.Add(name, id);
		}
		return id;
	}

	public static string GetAnimTypeByID(int id)
	{
		if (id < 0 || id >= mAnimTypeNames.Count)
		{
			return string.Empty;
		}
		return mAnimTypeNames[id];
	}
}
