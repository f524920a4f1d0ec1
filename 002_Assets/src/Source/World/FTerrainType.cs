/*
 * Describes one terrain type read from a TerrainType element. It covers the type's sprites and how
 * GetSprite picks among them, its passability and placement, and an optional map color used to
 * match pixels of a map image. It also records which blend set to use when this type lies on
 * another type. Blend sets come from FApp.TerrainTypeManager, with this type's default blend set
 * as the fallback.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Xml;

[Serializable]
public class FTerrainType
{
	public FTerrainType()
	{
		// Alpha 0 marks "no map color"; LoadXml sets alpha 1 only when MapColor is parsed, and the
		// nearest-color lookup skips alpha-0 types.
		MapColor = new Color(0, 0, 0, 0);
		Default = false;
	}
	
	public int ID { get; set; }
	public string Name { get; set; }
	public string VisibleName { get; set; }
	public string PassableForType { get; set; }
	public int PassableForTypeID { get; set; }
	public bool Impassable { get; set; }
	public bool RandomSprites { get; set; }
	public bool CheckerboardSprites { get; set; }
	public bool AllowPlacement { get; set; }
	public Color MapColor { get; set; }
	public bool Default { get; set; }
	
	protected List<string> mSprites;
	protected FTerrainBlendSet mDefaultBlendSet;
	protected Dictionary<int, FTerrainBlendSet> mBlendSetsByTerrainType = new Dictionary<int, FTerrainBlendSet>();
	
	public string GetSprite(int x, int y)
	{
		if (mSprites == null || mSprites.Count <= 0)
			return string.Empty;
		
		int index = 0;
		// RandomSprites wins over CheckerboardSprites and draws from the world random, so it is
		// not stable per tile. Checkerboard picks by coordinate sum, e.g. two sprites at (3,4)
		// give 7 % 2 = 1. Otherwise the first sprite is used.
		if (RandomSprites)
			index = FApp.World.Random.RangeIntExclusive(0, mSprites.Count);
		else if (CheckerboardSprites)
			index = (x + y) % mSprites.Count;
		
		return mSprites[index];
	}
	
	// 	<TerrainType Name="Grass" Sprite="Placeholder" RandomSprites="true" PassableForType="Walk">
	//		<Terrain Sprite="TerrainPlaceholderStone.png"/>
	//		<Terrain Sprite="TerrainPlaceholderGrass.png"/>
	//		<Blends Default="Default">
	//			<Blend Onto="Sand" With="GrassOnSand"/>
	//		</Blends>
	//	</TerrainType>	
	public bool LoadXml(XmlElement root)
	{
		Name = root.GetAttribute("Name");
		// Name is the only required attribute; without it the element is rejected.
		if (string.IsNullOrEmpty(Name))
			return false;
		
		VisibleName = root.GetAttribute("VisibleName");
		if (string.IsNullOrEmpty(VisibleName))
			VisibleName = Name;
		
		mSprites = new List<string>();
		
		string sprite = root.GetAttribute("Sprite");
		if (string.IsNullOrEmpty(sprite) == false)
		{
			if (sprite.Contains(".png") == false)
				sprite = sprite + ".png";
			mSprites.Add(sprite);
		}
		
		CheckerboardSprites = root.GetAttrib("CheckerboardSprites", false);
		RandomSprites = root.GetAttrib("RandomSprites", false);
		
		PassableForType = root.GetAttribute("PassableForType");
		PassableForTypeID = FApp.ItemTypeManager.GetAbstractTypeID(PassableForType);
		
		// Only the exact value "None" makes the type impassable.
		Impassable = PassableForType == "None";
		AllowPlacement = root.GetAttrib("AllowPlacement", true);
		Default = root.GetAttrib("Default", false);
		
		string color = root.GetAttrib("MapColor");
		if (string.IsNullOrEmpty(color) == false)
		{
			string[] splitColor = color.Split(' ');
			if (splitColor.Length >= 3)
			{
				// Expects space-separated 0-255 integers, e.g. "255 128 0" gives (1, 0.502, 0, 1).
				// Fewer than three parts leave the map color unset, and int.Parse throws on
				// non-numbers.
				float r = int.Parse(splitColor[0]) / 255.0f;
				float g = int.Parse(splitColor[1]) / 255.0f;
				float b = int.Parse(splitColor[2]) / 255.0f;
				MapColor = new Color(r, g, b, 1.0f);
			}
		}
		
        foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType != XmlNodeType.Element)
				continue;
			
			XmlElement element = node as XmlElement;
			if (element.Name == "Terrain")
			{
				sprite = element.GetAttrib("Sprite", string.Empty);
				if (string.IsNullOrEmpty(sprite) == false)
				{
					// The ".png" suffix is added to child sprites only when no map color was set.
					if (MapColor.a <= FUtil.Epsilon)
					{
						if (sprite.Contains(".png") == false)
							sprite = sprite + ".png";
					}
					mSprites.Add(sprite);
				}
			}
			else if (element.Name == "Blends")
			{
				ParseBlends(element);
			}
		}
		
		return true;
	}
	
//	<Blends Default="Grass">
//		<Blend Onto="Grass" With="Sand"></Blend>
//	</Blends>
	public void ParseBlends(XmlElement root)
	{
		// Setup Default Blend
		string defaultBlend = root.GetAttrib("Default");
		// mDefaultBlendSet can stay null, in which case GetBlendSet may return null and the
		// manager then falls back to its "Default" set.
		if (defaultBlend != null)
		{
			mDefaultBlendSet = FApp.TerrainTypeManager.GetBlendSet(defaultBlend);
		}
		
		// Get all the blend sets that we want to use in this terrain type (populates mBlendSetsByTerrainType)
		foreach (XmlElement blendElement in root.Elements())
		{
			// Onto and With name a terrain type and a blend set that FApp.TerrainTypeManager must
			// already know when this runs. Entries naming unknown ones are skipped, and a later
			// entry for the same Onto type replaces an earlier one.
			string onTopOfTerrainType = blendElement.GetAttrib("Onto");
			if (FUtil.Valid(onTopOfTerrainType) == false)
				continue;
			
			int onTopOfTerrainTypeID = FApp.TerrainTypeManager.GetTypeID(onTopOfTerrainType);
			if (onTopOfTerrainTypeID < 0)
				continue;
			
			string blendSetName = blendElement.GetAttrib("With");
			if (FUtil.Valid(blendSetName) == false)
				continue;
			
			FTerrainBlendSet blendSet = FApp.TerrainTypeManager.GetBlendSet(blendSetName);
			if (blendSet == null)
				continue;

			mBlendSetsByTerrainType[onTopOfTerrainTypeID] = blendSet;
		}
	}
	
	public FTerrainBlendSet GetBlendSet(int onTopOfTerrainTypeID)
	{
		// Tries the blend set for the specific lower type first, then this type's default.
		FTerrainBlendSet blendSet = FUtil.Get(mBlendSetsByTerrainType, onTopOfTerrainTypeID);
		if (blendSet != null)
			return blendSet;
		
		return mDefaultBlendSet;
	}
}
