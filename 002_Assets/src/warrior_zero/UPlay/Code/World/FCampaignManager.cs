/*
 * Loads the whole campaign from one XML asset and looks levels up in it. LoadXml(string) parses
 * the asset, reads shared upgrade defaults from GenericData and builds each Region. PostLoad then
 * calls every region's PostLoad, with this manager, before any region's SetupLevelLinks, so a link
 * can point into a region later in the list. The lookups scan regions in list order and return the
 * first match. The FVP and battleground name lists are built on first read and cached.
 */
using System.Collections.Generic;
using System.Xml;

public class FCampaignManager
{
    /// <summary>
    /// Reports the static mNextID, which LoadXml resets to 0. Being static, it is shared by every
    /// manager instance.
    /// </summary>
    public int NumberLevels
    {
        get
        {
            return mNextID;
        }
    }

    public List<FRegion> Regions
    {
        get
        {
            return mRegions;
        }
    }

    public int DefaultUpgradeBuildTimeSeconds
    {
        get;
        set;
    }

    public int DefaultUpgradeSecondsPerGold
    {
        get;
        set;
    }

    public int DefaultUpgradeMaxGold
    {
        get;
        set;
    }

    public int DefaultSmithSeconds
    {
        get;
        set;
    }

    public string DefaultSmithLoot
    {
        get;
        set;
    }

    public int DefaultUpgradeCost
    {
        get;
        set;
    }

    protected List<string> mFVPLevelNames;

    /// <summary>
    /// Collects the AlternateKey of each level with an FVP win level, in region and level order.
    /// The list is built on the first read and kept; LoadXml does not clear it.
    /// </summary>
    public List<string> FVPLevelNames
    {
        get
        {
            if (mFVPLevelNames == null)
            {
                mFVPLevelNames = new List<string>();
                for (int i = 0; i < mRegions.Count; i++)
                {
                    FRegion region = mRegions[i];
                    for (int j = 0; j < region.Levels.Count; ++j)
                    {
                        FCampaignLevel level = region.Levels[j];
                        if (level.HasFVPWinLevel)
                        {
                            mFVPLevelNames.Add(region.Levels[j].AlternateKey);
                        }
                    }
                }
            }

            return mFVPLevelNames;
        }
    }

    protected List<string> mBattlegroundLevelNames;

    /// <summary>
    /// Built the same way as FVPLevelNames, but from levels whose IsBattlegroundLevel is true. It
    /// is also kept across later loads.
    /// </summary>
    public List<string> BattlegroundLevelNames
    {
        get
        {
            if (mBattlegroundLevelNames == null)
            {
                mBattlegroundLevelNames = new List<string>();
                for (int i = 0; i < mRegions.Count; i++)
                {
                    FRegion region = mRegions[i];
                    for (int j = 0; j < region.Levels.Count; ++j)
                    {
                        FCampaignLevel level = region.Levels[j];
                        if (level.IsBattlegroundLevel)
                        {
                            mBattlegroundLevelNames.Add(region.Levels[j].AlternateKey);
                        }
                    }
                }
            }
            return mBattlegroundLevelNames;
        }
    }

    protected List<FRegion> mRegions;

    /// <summary>
    /// Returns the manager whether or not loading succeeded.
    /// </summary>
    public static FCampaignManager CreateFromXmlFile(string filename)
    {
        FCampaignManager world = new FCampaignManager();
        world.LoadXml(filename);
        return world;
    }

    public static int mNextID = 0;

    protected string mFilename;

    /// <summary>
    /// Returns false when the asset cannot be loaded or the element parse reports a failure.
    /// PostLoad runs only after a successful parse.
    /// </summary>
    public bool LoadXml(string filename)
    {
        mFilename = filename;
        XmlElement element = FUtil.LoadXmlAsset(filename);
        if (element == null)
        {
            return false;
        }
        else
        {
            if (!LoadXml(element))
            {
                return false;
            }

            PostLoad();
        }

        return true;
    }

    protected void PostLoad()
    {
        // Each region's PostLoad receives this manager after LoadXml has set its upgrade defaults.
        // Linking waits until the second loop so levels in every region can already be found.
        for (int i = 0; i < mRegions.Count; i++)
        {
            mRegions[i].PostLoad(this);
        }

        // Set up links after all levels loaded in to allow for links to other regions
        for (int i = 0; i < mRegions.Count; i++)
        {
            mRegions[i].SetupLevelLinks(this);
        }
    }

    /// <summary>
    /// Replaces mRegions and resets mNextID on every call. Defaults are set before the loop so they
    /// hold when GenericData is absent, and a later GenericData overrides an earlier one. A failed
    /// region sets the result to false, but the remaining children are still read.
    /// </summary>
    public bool LoadXml(XmlElement root)
    {
        mRegions = new List<FRegion>();
        mNextID = 0;

        DefaultUpgradeBuildTimeSeconds = 30;
        DefaultUpgradeSecondsPerGold = 5;
        DefaultUpgradeMaxGold = 100;
        DefaultSmithSeconds = 3600; // 1 hour
        DefaultSmithLoot = string.Empty;
        DefaultUpgradeCost = 3000;

        bool success = true;
        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement element = child as XmlElement;
            if (element.Name == "GenericData")
            {
                DefaultUpgradeBuildTimeSeconds = element.GetAttrib("DefaultUpgradeBuildTimeSeconds", 30);
                DefaultUpgradeSecondsPerGold = element.GetAttrib("DefaultUpgradeSecondsPerGold", 5);
                DefaultUpgradeMaxGold = element.GetAttrib("DefaultUpgradeMaxGold", 100);
                DefaultSmithSeconds = element.GetAttrib("DefaultSmithSeconds", 3600);
                DefaultSmithLoot = element.GetAttrib("DefaultSmithLoot", string.Empty);
                DefaultUpgradeCost = element.GetAttrib("DefaultUpgradeCost", 3000);
            }
            else if (element.Name == "Region")
            {
                FRegion region = LoadRegionXml(element);
                if (region == null)
                {
                    success = false;
                }
            }
        }

        return success;
    }

    /// <summary>
    /// Adds the region to mRegions only when its LoadXml succeeds, but returns the region object in
    /// both cases.
    /// </summary>
    public FRegion LoadRegionXml(XmlElement child)
    {
        FRegion region = new FRegion();
        if (region == null)
        {
            return null;
        }
        bool success = region.LoadXml(child);
        if (success)
        {
            mRegions.Add(region);
        }
        return region;
    }

    /// <summary>
    /// Returns null for a name FUtil.Valid rejects; otherwise returns the first region's non-null
    /// answer.
    /// </summary>
    public FCampaignLevel GetLevelFromFilename(string name)
    {
        if (!FUtil.Valid(name))
        {
            return null;
        }
        for (int i = 0; i < mRegions.Count; i++)
        {
            FCampaignLevel level = mRegions[i].GetLevelFromFilename(name);
            if (level != null)
            {
                return level;
            }
        }
        return null;
    }

    public FCampaignLevel GetLevel(string name)
    {
        if (!FUtil.Valid(name))
        {
            return null;
        }
        for (int i = 0; i < mRegions.Count; i++)
        {
            FCampaignLevel level = mRegions[i].GetLevel(name);
            if (level != null)
            {
                return level;
            }
        }
        return null;
    }

    /// <summary>
    /// Matches a level by its AlternateKey, then by its FVP win level's Filename, then by any win
    /// level's Filename. It returns the first matching level in region order.
    /// </summary>
    public FCampaignLevel FindBootLevelWithName(string name)
    {
        if (!FUtil.Valid(name))
        {
            return null;
        }
        for (int i = 0; i < mRegions.Count; ++i)
        {
            for (int j = 0, size = mRegions[i].Levels.Count; j < size; ++j)
            {
                FCampaignLevel campaignLevel = mRegions[i].Levels[j];
                if (campaignLevel.AlternateKey == name)
                {
                    return campaignLevel;
                }
                if (campaignLevel.mFVPWinLevelData != null && campaignLevel.mFVPWinLevelData.Filename == name)
                {
                    return campaignLevel;
                }
                for (int k = 0; k < campaignLevel.WinLevelData.Count; ++k)
                {
                    if (campaignLevel.WinLevelData[k].Filename == name)
                    {
                        return campaignLevel;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Asks each region in turn and returns the first level found, or null.
    /// </summary>
    public FCampaignLevel GetLevel(int id)
    {
        for (int i = 0; i < mRegions.Count; i++)
        {
            FCampaignLevel level = mRegions[i].GetLevel(id);
            if (level != null)
            {
                return level;
            }
        }
        return null;
    }

    /// <summary>
    /// Asks each region for the level at this story number and returns the first one found, or
    /// null.
    /// </summary>
    public FCampaignLevel GetStoryLevel(int storyLevel)
    {
        for (int i = 0; i < mRegions.Count; i++)
        {
            FCampaignLevel level = mRegions[i].GetStoryLevel(storyLevel);
            if (level != null)
            {
                return level;
            }
        }
        return null;
    }
}
