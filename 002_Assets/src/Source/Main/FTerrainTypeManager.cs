/*
 * Loads terrain types and named blend sets from an XML asset, then answers lookups by name, by ID
 * and by nearest map color. Types get sequential IDs that equal their index in mTerrainTypes, so a
 * lookup by ID is a list index. Choosing a blend mask goes from a pair of type IDs to the blend
 * set the upper type chose for the lower one, falling back to the set named "Default", and then to
 * that set's per-tile mask choice.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Xml;

public class FTerrainTypeManager
{
	protected List<FTerrainType> mTerrainTypes;
	protected Dictionary<string, FTerrainType> mTerrainTypesDictionary;
	protected int mNextID;
	protected string mFilename;
	protected int mDefaultTerrainTypeID;
	/// <summary>
	/// Initialized here rather than in LoadXml, so it is not cleared on reload: blend sets loaded
	/// earlier remain, and a later BlendSet with an already-stored name is skipped.
	/// </summary>
	protected Dictionary<string, FTerrainBlendSet> mBlendSets = new Dictionary<string, FTerrainBlendSet>();
	
	public List<FTerrainType> TerrainTypes { get { return mTerrainTypes; } }
	
	public static FTerrainTypeManager CreateFromXmlFile(string filename)
	{
		FTerrainTypeManager ttm = new FTerrainTypeManager();
		ttm.LoadXml(filename);
		return ttm;
	}
	
	public bool LoadXml(string filename)
	{
		mFilename = filename;
		
		XmlElement root = FUtil.LoadXmlAsset(filename);
		if (root == null)
		{
			return false;
		}
		
		return LoadXml(root);
	}
	
	public bool LoadXml(XmlElement root)
	{
		mTerrainTypes = new List<FTerrainType>();
		mTerrainTypesDictionary = new Dictionary<string, FTerrainType>();
		// An ID is used up only by a type that loads successfully, so a failed type leaves no gap
		// in the IDs.
		mNextID = 0;
		mDefaultTerrainTypeID = -1;

		bool returnValue = true;
		
		foreach (XmlElement element in root.Elements())
		{
			if (element.Name == "TerrainType")
			{
				FTerrainType tt = new FTerrainType();
				if (tt == null)
					continue;
				
				tt.ID = mNextID;
				
				bool success = tt.LoadXml(element);
				if (success)
				{
					mTerrainTypes.Add(tt);
					// Dictionary.Add throws on a repeated name, so terrain type names must be
					// unique within the file.
					mTerrainTypesDictionary.Add(tt.Name, tt);
					mNextID += 1;
					
					// If several types are marked Default, the last one loaded wins.
					if (tt.Default)
						mDefaultTerrainTypeID = tt.ID;
				}
				else
				{
					// A failed type is skipped but parsing continues; the false result only
					// reports that something failed.
					returnValue = false;
				}
			}
			else if (element.Name == "BlendSet")
			{
				string blendSetName = element.GetAttrib("Name");
				if (FUtil.Valid(blendSetName) == false)
					continue;
				
				if (mBlendSets.ContainsKey(blendSetName))
					continue;
				
				FTerrainBlendSet blendSet = new FTerrainBlendSet();
				bool success = blendSet.LoadXml(element);
				if (success == false)
					continue;
				
				mBlendSets[blendSetName] = blendSet;
			}
		}
		
		return returnValue;
	}
	
	public int GetTypeID(string name)
	{
		FTerrainType tt = GetType(name);
		if (tt == null)
			return -1;
		return tt.ID;
	}
	
	public FTerrainType GetType(string name)
	{
		FTerrainType tt;
		if (mTerrainTypesDictionary.TryGetValue(name, out tt))
		{
			return tt;
		}
		return null;
	}
	
	public FTerrainType GetType(int id)
	{
		if (id >= 0 && id < mTerrainTypes.Count)
			return mTerrainTypes[id];
		
		return null;
	}
	
	public FTerrainType GetDefaultType()
	{
		if (mDefaultTerrainTypeID != -1)
			return GetType(mDefaultTerrainTypeID);
		
		return null;
	}
	
	public FTerrainType FindTypeByMapValue(Color mapColor)
	{
		FTerrainType closestType = null;
		float closestDist = 100000.0f;
		for (int i = 0; i < mTerrainTypes.Count; i++)
		{
			FTerrainType tt = mTerrainTypes[i];
			if (tt == null)
				continue;
			// Types without a MapColor keep the constructor's alpha of 0 and are never matched.
			if (tt.MapColor.a <= FUtil.Epsilon)
				continue;
			
			// Squared RGB distance, ignoring the query's alpha. For example, query (1,0,0) against
			// types (0.9,0,0) and (0,1,0) gives 0.01 and 2, so the first type wins.
			float dist = (tt.MapColor.r - mapColor.r) * (tt.MapColor.r - mapColor.r) +
				(tt.MapColor.g - mapColor.g) * (tt.MapColor.g - mapColor.g) +
					(tt.MapColor.b - mapColor.b) * (tt.MapColor.b - mapColor.b);
			// Strict less-than means that on a tie the earlier type in the list is kept.
			if (closestType == null || dist < closestDist)
			{
				closestType = tt;
				closestDist = dist;
			}
		}
		return closestType;
	}
	
	public FTerrainBlendSet GetBlendSet(string name)
	{
		return FUtil.Get(mBlendSets, name);
	}
	
	public FTerrainBlendSet GetBlendSetForTypes(int terrainTypeID, int onTopOfTerrainTypeID)
	{
		FTerrainType terrainType = GetType(terrainTypeID);
		if (terrainType != null)
		{
			FTerrainBlendSet blendSet = terrainType.GetBlendSet(onTopOfTerrainTypeID);
			if (blendSet != null)
				return blendSet;
		}
		
		// Requires a blend set named "Default" to have been loaded, because the dictionary indexer
		// throws when the key is missing.
		return mBlendSets["Default"];
	}
	
	public string ChooseTerrainTextureBlendMask(TerrainTextureBlendMasks maskType, int tileX, int tileZ, int terrainTypeID, int onTopOfTerrainTypeID)
	{
		FTerrainBlendSet blendSet = GetBlendSetForTypes(terrainTypeID, onTopOfTerrainTypeID);
		return blendSet.ChooseTerrainTextureBlendMask(maskType, tileX, tileZ);
	}
}
