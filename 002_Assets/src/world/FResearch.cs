/*
 * Describes one research upgrade loaded from XML. Once bound to a player, it decides whether that
 * player may buy it, starts it on a squad or applies it at once, and turns its effects on or off.
 * Purchase runs the squad checks, then Available, then the cost check. With a squad, the work is
 * handed to the squad's AI through DoResearch; without one, Apply runs immediately. Prerequisites
 * are looked up by name through Player.GetResearch, so Player must be assigned after loading,
 * because LoadXml leaves it null.
 */
using System.Collections.Generic;
using System.Xml;


/// <summary>
/// FResearch represents a research upgrade that can be purchased at the town
/// hall by the player.
/// </summary>
public class FResearch
{
	/// <summary>
	/// Effects built from Effect child elements; Apply and Unapply run them in list order against
	/// Player.
	/// </summary>
	protected List<FUpgradeEffect> mEffects = new List<FUpgradeEffect>();

	// Owning player.
	public FPlayer Player
	{
		get;
		set;
	}
    
	// Owning civ type.
	public FCiv Civ
	{
		get;
		set;
	}
    
	// Programmatic name for research - also used to perform CSV lookups.
	public string Name
	{
		get;
		set;
	}
    
	/// <summary>
	/// What should be seen in the UI.
	/// </summary>
	public string VisibleName
	{
		get;
		set;
	}
    
	public string Details
	{
		get;
		set;
	}
    
	// Prereq upgrade.
	public string Prereq
	{
		get;
		set;
	}

	// Exclusive pre-req upgrade.
	public string ExclusivePrereq
	{
		get;
		set;
	}
    
	// Resource cost for upgrade purchase.
	public FResourceBucket Cost
	{
		get;
		set;
	}
    
	// Icon name.
	public string Icon
	{
		get
		{
			// Null when no Visual element was loaded.
			if(VisualDefinition == null)
			{
				return null;
			}
			return VisualDefinition.Sprite;
		}
	}

	public FVisualDefinition VisualDefinition
	{
		get;
		set;
	}
    
	// Whether or not this upgrade has been activated.
	public bool Active
	{
		get;
		set;
	}
    
	public int Rank
	{
		get;
		set;
	}
    
	public int MaximumRank
	{
		get;
		set;
	}
    
	public string HeroType
	{
		get;
		set;
	}
    
	public float TrainTime
	{
		get;
		set;
	}
    
	public bool AllowQueues
	{
		get;
		set;
	}

	public virtual bool LoadXml(XmlElement root)
	{
		// The localized text keys are built as "Research.<Name>.VisibleName" and
		// "Research.<Name>.Details".
		Name = root.GetAttrib("Name", string.Empty);
		Civ = null;
		string civName = root.GetAttrib("Civ", string.Empty);
		if (FUtil.Valid(civName))
		{
			// Civ stays null when the attribute is absent, and Available treats a null Civ as open
			// to every civ.
			Civ = FApp.CivManager.GetCiv(civName);
		}

		VisibleName = FLoc.GetString("Research." + Name + ".VisibleName", true);
		Details = FLoc.GetString("Research." + Name + ".Details", true);
        
		if (FUtil.Valid(Name) == false)
		{
			return false;
		}
        
		Prereq = root.GetAttrib("Prereq", string.Empty);
		ExclusivePrereq = root.GetAttrib("ExclusivePrereq", string.Empty);
        
		HeroType = root.GetAttrib("HeroType", string.Empty);
		// Defaults when the attributes are missing: no hero type, a train time of zero, and queues
		// allowed.
		TrainTime = root.GetAttrib("TrainTime", 0.0f);
		AllowQueues = root.GetAttrib("AllowQueues", true);

		foreach (XmlNode subNode in root.ChildNodes)
		{
			if (subNode.NodeType != XmlNodeType.Element)
			{
				continue;
			}

			XmlElement child = subNode as XmlElement;

			// A later Cost or Visual element replaces an earlier one, while every Effect element
			// that parses is appended.
			if (subNode.Name == "Cost")
			{
				Cost = FResourceBucket.ParseXML(child);
			}
			else if (subNode.Name == "Effect")
			{
				FUpgradeEffect effect = FUpgradeEffect.CreateFromXmlNode(child);
				if (effect != null)
				{
					mEffects.Add(effect);
				}
			}
			else if (subNode.Name == "Visual")
			{
				VisualDefinition = FVisualDefinition.CreateFromXmlNode(child);
			}
		}
        
		// Loading leaves the research unowned and inactive with rank 0; Player, Rank and
		// MaximumRank are set afterwards, the ranks by CalculateRank.
		Player = null;
		Active = false;
		Rank = 0;
		MaximumRank = 0;
        
		return true;
	}

	public bool IsPrereqActive()
	{
		// Returns false both when no prerequisite is named and when the named one is missing or
		// inactive.
		if (FUtil.Valid(Prereq) == false)
		{
			return false;
		}
		FResearch prereqResearch = Player.GetResearch(Prereq);
		if (prereqResearch == null)
		{
			return false;
		}
		return prereqResearch.Active;
	}
    
	/// <summary>
	/// The checks run in this order: not already active, has an owner, matching civ when one is
	/// set, named prerequisite active, and exclusive prerequisite not active. An exclusive
	/// prerequisite the player does not have counts as inactive, so it does not block.
	/// </summary>
	public bool Available()
	{
		if (Active)
		{
			return false;
		}
        
		if (Player == null)
		{
			return false;
		}
        
		if (Civ != null && Player.Civ != Civ)
		{
			return false;
		}
        
		if (FUtil.Valid(Prereq))
		{
			FResearch prereqResearch = Player.GetResearch(Prereq);
			if (prereqResearch == null || prereqResearch.Active == false)
			{
				return false;
			}
		}

		if (FUtil.Valid(ExclusivePrereq))
		{
			FResearch exclusivePrereqResearch = Player.GetResearch(ExclusivePrereq);
			if (exclusivePrereqResearch != null && exclusivePrereqResearch.Active)
			{
				return false;
			}
		}
        
		return true;
	}
    
	public bool CanAfford()
	{
		if (Player == null)
		{
			return false;
		}
		return Player.CanPayResourceAmount(Cost);
	}
    
	public bool Purchase(FSquad squad, out string failMessage)
	{
		// Squad passed in is null for a war table upgrade.
		failMessage = string.Empty;

		// Busy squads are rejected first: a type that disallows queued trains while a Train action
		// is pending, a squad that is upgrading, or a squad researching something that disallows
		// queues. Each of these plays the UIFail sound set.
		if (squad != null)
		{
			if (!squad.Type.AllowQueuedTrains &&
				squad.AI.GetActionCountByType(FSquadAction.Types.Train) > 0)
			{
				FApp.SoundManager.PlaySoundSet("UIFail");
				return false;
			}
			if (squad.AI != null && squad.AI.IsUpgrading)
			{
				FResearch activeResearch = squad.AI.GetFirstActiveResearch();
				if (activeResearch != null)
				{
					failMessage = FLoc.Format("Research.SquadIsResearching", new object[] { squad.Type.VisibleName, activeResearch.VisibleName });
				}
				else
				{
					failMessage = FLoc.Format("Research.SquadIsUpgrading", new object[] { squad.Type.VisibleName });
				}
				FApp.SoundManager.PlaySoundSet("UIFail");
				return false;
			}

			// It's ok to purchase a researched upgrade.  Just could be that the member is upgrading.
			if (squad.AI != null && squad.AI.IsResearching)
			{
				FResearch activeResearch = squad.AI.GetFirstActiveResearch();
				if (activeResearch != null && !activeResearch.AllowQueues)
				{
					failMessage = FLoc.Format("Research.SquadIsResearching", new object[] { squad.Type.VisibleName, activeResearch.VisibleName });
					FApp.SoundManager.PlaySoundSet("UIFail");
					return false;
				}
			}

			// We check for squad full condition AFTER we check for in progress research, as purchasing a "serial" research
			// (one that does not allow queues) will always result in our squad being full.
			if (squad.IsFull() || squad.GetNumberAvailableSlots(-1) <= 0)
			{
				if (squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building))
				{
					failMessage = FLoc.Format("Train.BuildingIsFull", new object[] { squad.Type.VisibleName });
				}
				else
				{
					failMessage = FLoc.Format("Train.HeroIsFull", new object[] { squad.Type.VisibleName });
				}
				return false;
			} //endif squad.IsFull()
		} //endif squad passed in non-null


		// Availability is tested only after the squad checks, so a busy squad gets the squad
		// message rather than NotAvailable.
		if (Available() == false)
		{
			failMessage = FLoc.Format("Research.NotAvailable", new object[] { VisibleName });
			return false;
		}

		if (squad != null)
		{
			float timeLeft;
			// Blocks a second purchase of this same research while the squad's player already has
			// it running.
			if (squad.Player.IsResearching(this, out timeLeft))
			{
				failMessage = FLoc.Format("Research.AlreadyResearching", new object[] { VisibleName });
				return false;
			}
		}

		if (squad != null)
		{
			// The cost is only compared here and is not deducted in this method; success then
			// depends on DoResearch accepting the research.
			if (Player.CanPayResourceAmount(Cost) == false)
			{
				failMessage = FLoc.Format("Research.CannotAfford", new object[] { VisibleName });
				return false;
			}
            
			if (squad.AI.DoResearch(this) == false)
			{
				return false;
			}
		}
		else
		{
			// Without a squad, Apply runs with no cost check in this method.
			Apply();
		}
        
		return true;
	}

	public void Apply()
	{
		// The Active flag turns repeated Apply or Unapply calls into no-ops, so effects are not
		// applied or removed twice in a row.
		if (Active)
		{
			return;
		}
        
		for (int i=0; i<mEffects.Count; i++)
		{
			mEffects[i].ApplyPlayer(Player);
		}
        
		Active = true;
	}


	public void Unapply()
	{
		if (Active == false)
		{
			return;
		}
        
		for (int i=0; i<mEffects.Count; i++)
		{
			mEffects[i].UnapplyPlayer(Player);
		}
        
		Active = false;
	}
    
	/// <summary>
	/// Rank is one more than the prerequisite's Rank, or 0 with no prerequisite, so prerequisites
	/// need their rank computed first. MaximumRank adds one for each step down the chain found by
	/// FindChildResearch. For example, in a chain A, B, C where A has Rank 0, B gets Rank 1, and
	/// because C has no child, B's MaximumRank is 2.
	/// </summary>
	public void CalculateRank()
	{
		if (Player == null)
		{
			return;
		}
        
		if (FUtil.Valid(Prereq) == false)
		{
			Rank = 0;
		}
		else
		{
			FResearch prereqResearch = Player.GetResearch(Prereq);
			if (prereqResearch == null)
			{
				Rank = 0;
			}
			else
			{
				Rank = prereqResearch.Rank + 1;
			}
		}

		FResearch lastResearch = this;
		MaximumRank = Rank;
		while (true)
		{
			FResearch childResearch = Player.FindChildResearch(lastResearch);
			if (childResearch == null)
			{
				break;
			}
			++MaximumRank;
			lastResearch = childResearch;
		}
	}
    
	// Workaround - <sigh>.
	public string GetButtonBackgroundPrefix()
	{
		// Returns the same prefix for every research.
		return "PortraitBgWater";
	}

}
