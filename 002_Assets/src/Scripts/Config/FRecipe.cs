/*
 * Holds one crafting recipe read from configuration XML: attributes give its name, value, icon,
 * work time and rarity; Item children give the ingredient counts; Require children become loot
 * requirements. HaveRequiredItems checks the ingredients against an inventory, and
 * CheckRequirements checks the requirements against a player and one building's level info,
 * collecting the fail messages. Display name and description are looked up in localization by the
 * recipe name.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a crafting recipe as defined in configuration
/// </summary>
public class FRecipe
{
	/// <summary>
	/// The order matters because Border numbers its sprite from the ordinal plus one.
	/// </summary>
	public enum RecipeRarity
	{
		Common,
		Rare,
		Epic,
		Legendary,
		Mythic
	}

	public string Name { get; set; }
	public int GoodsValue { get; set; }
	public RecipeRarity Rarity { get; set; }
	public int WorkTime { get; set; }
	protected string mIcon = string.Empty;
	/// <summary>
	/// Maps each ingredient name to the count the recipe needs.
	/// </summary>
	protected Dictionary<string, int> mItems = new Dictionary<string, int>();
	public Dictionary<string, int> Items
	{
		get
		{
			return mItems;
		}
	}
	public int ItemsCount { get { return mItems.Count; } }

	protected List<FLootRequirement> mRequirements = new List<FLootRequirement>();
	
	/// <summary>
	/// The display name of the recipe, from loc
	/// </summary>
	public string DisplayName
	{ 
		get
		{
			return FLoc.GetString("Recipe." + Name + ".DisplayName", false);
		} 
	}

	/// <summary>
	/// Icon to use for the item
	/// </summary>
	public string Icon
	{
		get
		{
			// Adds ".png" only when the stored name contains it nowhere, so "Gem" becomes
			// "Gem.png" and "Gem.png" stays as it is.
			if(mIcon.Contains(".png") == false)
			{
				return mIcon + ".png";
			}
			else
			{
				return mIcon;
			}
		}
		set
		{
			mIcon = value;
		}
	}
	
	/// <summary>
	/// Border to use for the item
	/// </summary>
	public string Border 
	{ 
		get
		{
			// For example, Rare has ordinal 1, so it gives "CraftBorder02.png", and Mythic gives
			// "CraftBorder05.png".
			return "CraftBorder" + ((int)Rarity + 1).ToString("D2") + ".png";
		} 
	}
	
	/// <summary>
	/// Description from loc
	/// </summary>
	public string Description 
	{ 
		get
		{
			return FLoc.GetString("Recipe." + Name + ".Description", false);
		} 
	}
	
	public FRecipe()
	{
	}

    /// <summary>
    /// Every ingredient must be in the inventory with at least the needed count. For example,
    /// needing Iron 3 while holding Iron 2 returns false, and so does an ingredient missing from
    /// the inventory. A recipe with no items always returns true.
    /// </summary>
    public bool HaveRequiredItems(Dictionary<string, int> inventory)
    {
        foreach(KeyValuePair<string, int> requiredItems in mItems)
        {
            int numCurrentlyOwned = 0;
            if(inventory.TryGetValue(requiredItems.Key, out numCurrentlyOwned))
            {
                if(requiredItems.Value > numCurrentlyOwned)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        
        return true;
    }

    protected void AddRequirement (FLootRequirement requirement)
	{
		if (mRequirements == null) {
			mRequirements = new List<FLootRequirement> ();
		}
		mRequirements.Add (requirement);
	}
	
	/// <summary>
	/// A null player or level info returns false with an empty fail string. Every requirement is
	/// evaluated, so messages from all failures pile up, each ending in a newline. A recipe with no
	/// requirements always fails with the "CollectFromFactory" message.
	/// </summary>
	public bool CheckRequirements ( FPlayer player, FLevelInfo levelInfo, out string failString )
	{
		// Default fail string, just in case we have a poorly formed file or no requirements
		failString = string.Empty;
		bool retVal = true;
		
		if ( levelInfo == null || player == null )
		{
			return false;
		}
		
		int requirementCount = mRequirements.Count;
		if ( requirementCount <= 0 )
		{
			failString += FLoc.GetString( "CollectFromFactory", false );
			retVal = false;
		}
		for ( int i = 0; i < requirementCount; ++i )
		{
			bool success = mRequirements[ i ].Evaluate( new FLootContext( player ) );
			if ( !success )
			{
				failString += mRequirements[ i ].GetFailString() + "\n";
				retVal = false;
			}
			
			// The building check runs only while nothing has failed yet. It needs a matching
			// buildable type and a BuildableLevel of at least Level - 1, so a required Level 3
			// passes at BuildableLevel 2 and fails at 1.
			if ( retVal && ( mRequirements[ i ] is FLootRequirementBuildingLevel ) )
			{
				FLootRequirementBuildingLevel reqBuildingLevel = ( mRequirements[ i ] as FLootRequirementBuildingLevel );

                if(!levelInfo.AggregateBuildableType.Equals(reqBuildingLevel.AggregateBuildableType))
                {
                    failString += mRequirements[ i ].GetFailString() + "\n";
                    retVal = false;
                }
                else if(levelInfo.BuildableLevel < reqBuildingLevel.Level - 1)
                {
                    failString += mRequirements[ i ].GetFailString() + "\n";
                    retVal = false;
                }
			}
		}
		return retVal;
	}

    /// <summary>
    /// Returns the Level of the first building-level requirement in list order, or 0 when the
    /// recipe has none.
    /// </summary>
    public int GetRequiredBuildingLevel()
    {
        int requiredBuildingLevel = 0;
        foreach(FLootRequirement requirement in mRequirements)
        {
            if(requirement is FLootRequirementBuildingLevel)
            {    
                FLootRequirementBuildingLevel buildingLevelRequirement = requirement as FLootRequirementBuildingLevel;
                if(buildingLevelRequirement != null)
                {
                    return buildingLevelRequirement.Level;
                }
            }
        }
        return requiredBuildingLevel;
    }

	/// <summary>
	/// Creates an instance of a crafting recipe from a configuration file
	/// </summary>
	/// <param name="root">
	/// Element containing all of the recipe's data
	/// <see cref="XmlElement"/>
	/// </param>
	/// <returns>
	/// Instance of the crafting recipe
	/// <see cref="FRecipe"/>
	/// </returns>
	public static FRecipe CreateFromXmlNode( XmlElement root )
	{
		FRecipe newRecipe = new FRecipe();

		// Set up all the values from the root node attribs
		newRecipe.Name 			= root.GetAttrib("Name", string.Empty);
		newRecipe.GoodsValue 	= root.GetAttrib("GoodsValue", 1);
		newRecipe.Icon			= root.GetAttrib("Icon", string.Empty);
        newRecipe.WorkTime 		= root.GetAttrib("WorkTimeInSeconds", 0);
		// Enum.Parse is case-sensitive and throws on a name that is not in RecipeRarity.
		newRecipe.Rarity 		= (RecipeRarity)Enum.Parse(typeof(RecipeRarity), root.GetAttrib("Rarity", "Common"));

		// Need to set up items 
		foreach(XmlNode curChild in root.ChildNodes)
		{
			// Only support XmlElements
			if(curChild.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			
			XmlElement curElement = curChild as XmlElement;

            if(string.Equals(curElement.Name, "Item"))
            {
                string recipeName = curElement.GetAttrib("Name", string.Empty);  
                int itemCount = curElement.GetAttrib("Count", 0);
                // Dictionary.Add throws on a second Item with the same name, and an Item without a
                // Name is stored under an empty key.
                newRecipe.mItems.Add(recipeName, itemCount);
            }
            
            // Every child element is passed on, including Item elements, because
            // ParseRequirementsNodes itself ignores anything not named "Require".
            ParseRequirementsNodes(curElement, newRecipe);
		}
		
		return newRecipe;
	}
	
	protected static void ParseRequirementsNodes ( XmlElement root, FRecipe recipe )
	{
		if(root == null)
		{
			return;
		}

		if(string.Equals(root.Name, "Require"))
		{
			// A requirement that CreateFromXml returns as null is dropped without any message.
			FLootRequirement req = FLootRequirement.CreateFromXml(root);
		
			if ( req != null )
			{
				recipe.AddRequirement(req);
			}
		}
	}
}
