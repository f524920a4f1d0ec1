/*
 * Holds a list of mask texture names for each TerrainTextureBlendMasks value, read from XML. It
 * picks one mask per tile from a hash of the tile coordinates, so the same tile always gets the
 * same mask.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Xml;

public class FTerrainBlendSet
{
	/// <summary>
	/// Indexed by the enum's integer value; the constructor fills every slot, so no list is null.
	/// </summary>
	protected List<string>[] mTerrainTextureBlendMasks = new List<string>[Enum.GetNames(typeof(TerrainTextureBlendMasks)).Length];
	
	public FTerrainBlendSet()
	{
		for (int i = 0; i < Enum.GetNames(typeof(TerrainTextureBlendMasks)).Length; i++)
			mTerrainTextureBlendMasks[i] = new List<string>();
	}
	
	// Format:
	// <BlendSet Name="Default">
	//		<MaskType Type="Top">
	//			<Mask>BlendTopSquare.png</Mask>
	//			<Mask>BlendTopCorner.png</Mask>
	//			<Mask>BlendTopPoint.png</Mask>
	//		</MaskType>
	// </BlendSet>
	public bool LoadXml(XmlElement root)
	{
        foreach (XmlNode node in root)
		{
			if (node.NodeType != XmlNodeType.Element)
				continue;
			
			XmlElement element = node as XmlElement;
			if (element.Name != "MaskType")
				continue;
			
			string maskType = element.GetAttribute("Type");
			if (string.IsNullOrEmpty(maskType))
				continue;
			
			// Type must match an enum member name; an unknown name skips the whole MaskType block.
			// Any child element counts as a mask, using its text.
			if (Enum.IsDefined(typeof(TerrainTextureBlendMasks), maskType) == false)
				continue;
			
			int index = (int)Enum.Parse(typeof(TerrainTextureBlendMasks), maskType);
			if (index < 0 || index >= mTerrainTextureBlendMasks.Length)
				continue;
			
			foreach (XmlNode maskNode in element)
			{
				if (maskNode.NodeType != XmlNodeType.Element)
					continue;
				
				XmlElement maskElement = maskNode as XmlElement;
				string maskTexture = maskElement.InnerText;
				
				if (string.IsNullOrEmpty(maskTexture))
					continue;
				
				mTerrainTextureBlendMasks[index].Add(maskTexture);
			}
		}
		
		return true;
	}

	protected int GetRandForTile(int tileX, int tileZ)
	{
		// A linear congruential step seeded from the tile: uint arithmetic wraps mod 2^32, and
		// bits 16 to 30 give 0..32767. For tile (0,1), the seed 1 gives next 1103527590, and
		// 1103527590 / 65536 = 16838, which picks index 2 when there are 3 masks.
		uint next = (uint)(tileX * 100000 + tileZ);
		next = next * 1103515245 + 12345;
		return (int)((next / 65536) % 32768);
	}
	
	public string ChooseTerrainTextureBlendMask(TerrainTextureBlendMasks maskType, int tileX, int tileZ)
	{
		int maskIndex = (int)maskType;
		
		if (mTerrainTextureBlendMasks == null || maskIndex < 0 || maskIndex >= mTerrainTextureBlendMasks.Length || mTerrainTextureBlendMasks[maskIndex] == null)
			return string.Empty;
		
		// A single mask needs no hash; an empty list yields an empty string.
		if (mTerrainTextureBlendMasks[maskIndex].Count == 1)
			return mTerrainTextureBlendMasks[maskIndex][0];
		
		if (mTerrainTextureBlendMasks[maskIndex].Count > 1)
		{
			int rand = GetRandForTile(tileX, tileZ);
			rand %= mTerrainTextureBlendMasks[maskIndex].Count;
			return mTerrainTextureBlendMasks[maskIndex][rand];
		}
		
		return string.Empty;
	}
}
