/*
 * Holds one resource type's rules for what is taken or lost after a battle, read from an XML
 * element whose Attacker, Defender and Repeller children carry Base values, plus MinOfCapacity
 * values for the attacker. An element with a Use attribute comes back with only Name and Use set,
 * and its child elements are not read. Any value not found in the XML stays at 0.
 */
using System.Xml;

public class FResourceTypeStealing
{
	public FResourceTypeStealing()
	{
        
	}

	// Programmatic name of resource.
	public string Name
	{
		get;
		set;
	}

	// Alias name - copy rules from established resource type.
	public string Use
	{
		get;
		set;
	}

	// Amount stolen.
	public float AttackerVictory
	{
		get;
		set;
	}
	public float AttackerVictoryMinOfCapacity
	{
		get;
		set;
	}

	// Amount removed.
	public float AttackerDefeat
	{
		get;
		set;
	}
	public float AttackerDefeatMinOfCapacity
	{
		get;
		set;
	}

	// Defender resource loss.
	public float DefenderVictory
	{
		get;
		set;
	}
    
	// Repeller resource gain.
	public float RepellerVictory
	{
		get;
		set;
	}


	public static FResourceTypeStealing LoadXml(XmlElement root)
	{
		FResourceTypeStealing rts = new FResourceTypeStealing();
		// Both are null when the attribute is absent.
		rts.Name = root.GetAttrib("Name", (string)null);
		rts.Use = root.GetAttrib("Use", (string)null);
		if (FUtil.Valid(rts.Use))
		{
			// rts.Use is a redirected loot fiend.
			return rts;
		}

		// Normal stealing node.
		foreach (XmlNode subNode in root.ChildNodes)
		{
			if (subNode.NodeType != XmlNodeType.Element)
			{
				continue;
			}

			// Unrecognised child names are skipped, and a repeated child overwrites the values
			// read from the earlier one.
			switch (subNode.Name)
			{
				case "Attacker":
					rts.LoadAttacker(subNode as XmlElement);
					break;
				case "Defender":
					rts.LoadDefender(subNode as XmlElement);
					break;
				case "Repeller":
					rts.LoadRepeller(subNode as XmlElement);
					break;
			}// end switch()
		}


		return rts;
	}


	// <Victory Base="ResourceUnitAttackerVictory" />
	// <Defeat Base="ResourceUnitAttackerDefeat" />
	protected void LoadAttacker(XmlElement root)
	{
		foreach (XmlNode subNode in root.ChildNodes)
		{
			if (subNode.NodeType != XmlNodeType.Element)
			{
				continue;
			}

			XmlElement child = subNode as XmlElement;
            
			// Missing attributes read as 0; a NaN Base skips the child entirely, while a NaN
			// MinOfCapacity sets that field to 0.
			float basevalue = child.GetAttrib("Base", 0f);
			float minOfCapacity = child.GetAttrib("MinOfCapacity", 0f);
            
			if( float.IsNaN( basevalue ) )
			{
				continue;
			}
			// Victory fills AttackerVictory and its MinOfCapacity, Defeat fills AttackerDefeat and
			// its MinOfCapacity, and any other name is ignored.
			switch (child.Name)
			{
				case "Defeat":
					AttackerDefeat = basevalue;
					if( !float.IsNaN(minOfCapacity) )
					{
						AttackerDefeatMinOfCapacity = minOfCapacity;
					}
					else
					{
						AttackerDefeatMinOfCapacity = 0;
					}
					break;
                    
				case "Victory":
					AttackerVictory = basevalue;
					if( !float.IsNaN( minOfCapacity ) )
					{
						AttackerVictoryMinOfCapacity = minOfCapacity;
					}
					else
					{
						AttackerVictoryMinOfCapacity = 0;
					}
					break;
			}
		}
	}

	// <Defeat Base="ResourceUnitDefenderDefeat" />
	protected void LoadDefender(XmlElement root)
	{
		foreach (XmlNode subNode in root.ChildNodes)
		{
			if (subNode.NodeType != XmlNodeType.Element)
			{
				continue;
			}

			XmlElement child = subNode as XmlElement;

			float basevalue = child.GetAttrib("Base", 0f);

			if( float.IsNaN( basevalue ) )
			{
				continue;
			}

			// A Defeat child under Defender is stored in DefenderVictory; no other child name is
			// read here.
			switch (child.Name)
			{
				case "Defeat":
					DefenderVictory = basevalue;
					break;
			}
		}
	}

	// <Victory Base="ResourceUnitDefenderVictory" />
	protected void LoadRepeller(XmlElement root)
	{
		foreach (XmlNode subNode in root.ChildNodes)
		{
			if (subNode.NodeType != XmlNodeType.Element)
			{
				continue;
			}

			XmlElement child = subNode as XmlElement;

			float basevalue = child.GetAttrib("Base", 0f);

			if( float.IsNaN( basevalue ) )
			{
				continue;
			}

			// Only a Victory child is read, and its Base goes into RepellerVictory.
			switch (child.Name)
			{
				case "Victory":
					RepellerVictory = basevalue;
					break;
			}
		}
	}
}
