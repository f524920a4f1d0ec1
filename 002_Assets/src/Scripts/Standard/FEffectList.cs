/*
 * Parses every child element of an XML node into an effect, in document order, then applies or
 * queries the whole list. Children that FEffect.CreateFromXmlNode rejects, such as unknown element
 * names, are skipped rather than failing the load. The unlock queries return the first non-null
 * answer in list order.
 */
using System.Collections.Generic;
using System.Xml;

public class FEffectList
{
	public bool Apply(FPlayerData playerData)
	{
		foreach (FEffect effect in mEffects)
		{
			// Each effect's return value is ignored, so the list reports success even if some
			// effects fail.
			effect.Apply(playerData);
		}
		
		return true;
	}
	
	public int GetNumEffects()
	{
		return mEffects.Count;
	}
	
	public FEffect GetEffect(int index)
	{
		// There is no bounds check here; indices outside 0 to GetNumEffects()-1 throw from the
		// list indexer.
		return mEffects[index];
	}
	
	public bool LoadXml(XmlElement root)
	{
		foreach (XmlNode childNode in root.ChildNodes)
		{
			if (childNode.NodeType != XmlNodeType.Element)
				continue;
			
			XmlElement childElement = childNode as XmlElement;
			FEffect effect = FEffect.CreateFromXmlNode(childElement);
			if (effect == null)
			{
				continue;
			}
			
			mEffects.Add(effect);
		}
		
		return true;
	}
	
	public static FEffectList CreateFromXml(XmlElement root)
	{
		FEffectList result = new FEffectList();
		bool loaded = result.LoadXml(root);
		if (!loaded)
		{
			return null;
		}
		return result;
	}
	
	/// <summary>
	/// Appends to the caller's list without clearing it, leaving out effects that give null or
	/// empty text.
	/// </summary>
	public void GetUnlockStrings(List<string> r)
	{
		foreach (FEffect effect in mEffects)
		{
			string s = effect.GetUnlockString();
			if (!string.IsNullOrEmpty(s))
			{
				r.Add(s);
			}
		}
	}
	
	public FItemType GetUnlockItemType()
	{
		FItemType item = null;
		
		for (int i = 0; i < mEffects.Count; ++i)
		{
			item = mEffects[i].GetUnlockItemType();
			if (item != null)
			{
				return item;
			}
		}
		
		return null;
	}
	
	public FUpgrade GetUnlockUpgrade()
	{
		FUpgrade upgrade = null;
		for (int i = 0; i < mEffects.Count; ++i)
		{
			upgrade = mEffects[i].GetUnlockUpgrade();
			if (upgrade != null)
			{
				return upgrade;
			}
		}
		
		return null;
	}
	
	public FNode GetUnlockVisual()
	{
		FNode visual = null;
		for (int i = 0; i < mEffects.Count; ++i)
		{
			visual = mEffects[i].GetUnlockVisual();
			if (visual != null)
			{
				return visual;
			}
		}
		
		return null;
	}
	
	protected List<FEffect> mEffects = new List<FEffect>();
}
