/*
 * Loads the list of player aggregates from an XML asset, one per named child element; FServer's
 * statistics report walks this list and sends those flagged Leaderboard.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FPlayerAggregate
{
	public string Name { get; set; }
	public string Title { get; set; }
	public bool Leaderboard { get; set; }

	public bool LoadXml(XmlElement root)
	{
		Name = root.GetAttrib("Name", string.Empty);
		if (!Name.Valid())
		{
			return false;
		}
		// Without a Title attribute the key defaults to Aggregate.<Name>.Title, e.g.
		// Aggregate.Gold.Title.
		Title = FLoc.GetString(root.GetAttrib("Title", "Aggregate." + Name + ".Title"));
		Leaderboard = root.GetAttrib("Leaderboard", false);
		return true;
	}
}

namespace Valleza.KnowledgeBase
{
	public class FPlayerAggregateManager
	{
		protected List<FPlayerAggregate> mAggregates = new List<FPlayerAggregate>();

		public static FPlayerAggregateManager CreateFromXmlFile(string filename)
		{
			FPlayerAggregateManager manager = new FPlayerAggregateManager();
			XmlElement root = FUtil.LoadXmlAsset(filename);
			// When the asset cannot be loaded the manager is returned empty, never null.
			if (root != null)
			{
				manager.LoadXml(root);
			}
			return manager;
		}

		public bool LoadXml(XmlElement root)
		{
			bool result = true;
			foreach (XmlNode node in root.ChildNodes)
			{
				XmlElement element = node as XmlElement;
				if (element == null)
				{
					continue;
				}
				FPlayerAggregate aggregate = new FPlayerAggregate();
				// A nameless element is logged and skipped while the rest still load, and the
				// result turns false; duplicate names are all kept.
				if (!aggregate.LoadXml(element))
				{
					Debug.LogWarning("FPlayerAggregateManager: aggregate without a name in " + element.OuterXml);
					result = false;
					continue;
				}
				mAggregates.Add(aggregate);
			}
			return result;
		}

		public List<FPlayerAggregate> GetAggregates()
		{
			return mAggregates;
		}
	}
}
