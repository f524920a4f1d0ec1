/*
 * Keeps one static list of tips loaded from "Data/Tips" and hands them out at random or in
 * rotating order. The rotation position is stored in FApp.PlayerData, so it carries over between
 * sessions. Init must run before the getters.
 */
using System;
using System.Collections.Generic;
using System.Xml;

public class FTipManager
{
	protected static List<FTip> mTips = new List<FTip>();
	protected static int mCurrentIndex = 0;

	public static bool Init()
	{
		mCurrentIndex = FApp.PlayerData.TipIndex;
		
	    XmlElement root = FUtil.LoadXmlAsset("Data/Tips");
        if (root == null)
        {
			// NOTE: This is okay. It just means there are no tips in the game.
            return false;
        }
        bool success = LoadXml(root);
        if (!success)
        {
            return false;
        }
        
        return true;
	}
	
	public static bool LoadXml(XmlElement root)
    {
        foreach (XmlNode section in root.ChildNodes)
		{
			if (section.NodeType != XmlNodeType.Element)
				continue;
			
            if (section.Name == "Tip")
            {
                // A tip's ID is its position in mTips; tips that fail to read are not added and
                // take no ID.
                FTip tip = new FTip(mTips.Count);
                // The "Tip" root makes FTip look up localized text under keys like
                // "Tip.Welcome.Title".
                bool success = tip.ReadXml(section as XmlElement, "Tip");
                if (success)
                {
                    mTips.Add(tip);
                }
            }
		}
        
        return true;
    }
	
	public static FTip GetNextTip()
	{
		if (mTips.Count == 0)
		{
			return null;
		}
		
		// Advances before reading, so the stored index is the tip shown last; with 3 tips and a
		// stored index of 2, this returns tip 0.
		++mCurrentIndex;
		if (mCurrentIndex >= mTips.Count)
		{
			mCurrentIndex = 0;
		}
		
		FApp.PlayerData.TipIndex = mCurrentIndex;
		
		return mTips[mCurrentIndex];
	}
	
	public static FTip GetRandomTip()
	{
		if (mTips.Count == 0)
		{
			return null;
		}
		
		int rIndex = FRandom.Generic.RangeIntExclusive(0, mTips.Count);
		return mTips[rIndex];
	}
}
