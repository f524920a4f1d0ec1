/*
 * Holds recipes keyed by name, fills them once from a "Recipes" XML root through CreateFromXmlFile
 * or LoadXml, and then answers lookups by name or by which recipes the human player can use for a
 * given level.
 */
using System;
using System.Collections.Generic;
using System.Xml;


public class FRecipeManager
{
	/// <summary>
	/// Keyed by each recipe's Name; Dictionary.Add in LoadXml throws if two recipes share a name.
	/// </summary>
	protected Dictionary<string, FRecipe> mRecipes = new Dictionary<string,FRecipe>();
    
	public FRecipeManager()
	{
        
	}
    
	/// <summary>
	/// Returns the live dictionary rather than a copy, so any change a caller makes changes the
	/// manager's recipes too.
	/// </summary>
	public Dictionary<string, FRecipe> GetAllRecipes()
	{
		return mRecipes;
	}
    
	public FRecipe GetRecipe(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		FRecipe outRecipe=null; 
		if (mRecipes.TryGetValue(name, out outRecipe))
		{
			return outRecipe;
		}
		return null;
	}
    
	public static FRecipeManager CreateFromXmlFile(string filename)
	{
		FRecipeManager retVal = new FRecipeManager();
		XmlElement root = FUtil.LoadXmlAsset(filename);
		bool result = retVal.LoadXml(root);
		if (result == false) {
			return null;
		}
		return retVal;
	}

	/// <summary>
	/// Each recipe is tested with CheckRequirements against the human player and this level; the
	/// fail message is discarded, and a null levelInfo gives an empty list.
	/// </summary>
	public List<FRecipe> GetRecipesForBuilding(FLevelInfo levelInfo)
	{
		List<FRecipe> validRecipes = new List<FRecipe>();
		if (levelInfo == null)
		{
			return validRecipes;
		}
		string failMessage = string.Empty;

		foreach (KeyValuePair<string, FRecipe> kv in mRecipes)
		{
			if (kv.Value.CheckRequirements(FApp.PlayerData.HumanPlayer, levelInfo, out failMessage))
			{
				validRecipes.Add(kv.Value);
			}
		}
		return validRecipes;
	}
    
	public bool LoadXml(XmlElement root)
	{
		// A root with any other element name loads nothing and returns false; child elements not
		// named Recipe are skipped, and a recipe that fails to parse is left out without failing
		// the load.
		if (string.Equals(root.Name, "Recipes") == false)
		{
			return false;
		}
        
		foreach (XmlNode subNode in root.ChildNodes)
		{
			if (subNode.NodeType != XmlNodeType.Element)
			{
				continue;
			}

			if (string.Equals(subNode.Name, "Recipe") == false)
			{
				continue;
			}

			XmlElement child = subNode as XmlElement;

			FRecipe recipe = FRecipe.CreateFromXmlNode(child);
			if (recipe != null)
			{
				mRecipes.Add(recipe.Name, recipe);
			}

		}
		
		return true;
	}
}
