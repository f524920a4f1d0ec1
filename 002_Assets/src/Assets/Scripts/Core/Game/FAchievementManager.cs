/*
 * Loads achievement definitions once from the "Achievements" text resource and keeps them in
 * static dictionaries keyed by ID. Init parses each element through
 * FAchievement.AllocateNodeForXmlNode, LoadXml and PostLoad, then adds it by ID. The sync methods
 * ask achievements to ReportProgress, and each one calls back into the static ReportProgress with
 * its fraction. All state is static and shared by every caller. Lookups and syncs find nothing
 * until Init has succeeded. If the user signed in before loading finished, Init runs the full sync
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FAchievementManager
{
    /// <summary>
    /// Keyed by the XML ID attribute. A duplicate ID makes Dictionary.Add throw; the catch in Init
    /// logs it, and entries added before that point stay in the dictionary.
    /// </summary>
    protected static Dictionary<string, FAchievement> mAchievements = new Dictionary<string, FAchievement>();
    /// <summary>
    /// Maps a stat ID to the achievements that depend on it; read by SyncForStat and
    /// StatHasAchievements.
    /// </summary>
    protected static Dictionary<string, List<FAchievement>> mAchievementsForStat = new Dictionary<string, List<FAchievement>>();
    protected static Dictionary<string, List<FAchievement>> mAchievementsForQuest = new Dictionary<string, List<FAchievement>>();

    /// <summary>
    /// Set only after a load that throws nothing, so Init skips reloading on later calls.
    /// </summary>
    protected static bool mInitialized = false;

    public static bool Initialized
    {
        get { return mInitialized; }
    }

    // Maps internal achievement IDs to platform-specific IDs
    protected static Dictionary<string, string> mIdMap = new Dictionary<string, string>();

    /// <summary>
    /// A missing root or an exception returns before mInitialized is set, so a later call parses
    /// again.
    /// </summary>
    public static void Init()
    {
        if (mInitialized)
        {
            return;
        }

        XmlDocument doc = new XmlDocument();
        // With a null resolver the parser does not fetch external resources such as DTDs
        // referenced by the XML.
        doc.XmlResolver = null;
        try
        {
            // If the resource is missing, Load returns null and reading .text throws; the catch
            // below logs it.
            TextAsset achievementXmlAsset = (TextAsset)Resources.Load("Achievements", typeof(TextAsset));

            doc.LoadXml(achievementXmlAsset.text);

            XmlElement root = doc.DocumentElement;
            if (root == null)
            {
                Debug.LogError("Failed to load/parse achievement file");
                return;
            }

            foreach (XmlNode childNode in root.ChildNodes)
            {
                // Comments, whitespace and text nodes are skipped, so only elements become
                // achievements.
                if (childNode.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                FAchievement a = FAchievement.AllocateNodeForXmlNode(childNode);
                // Unknown element names are logged and skipped rather than aborting the whole
                // load.
                if (a == null)
                {
                    Debug.Log("unknown achievement type: " + childNode.Name);
                    continue;
                }

                bool ok = a.LoadXml(childNode as XmlElement);
                if (!ok)
                {
                    continue;
                }

                // PostLoad runs before the achievement is added by ID, so subclass registration
                // such as the stat index happens first.
                a.PostLoad();

                mAchievements.Add(a.ID, a);
            }

        }
        catch (Exception e)
        {
            Debug.LogError("Failed to load/parse achievement file: " + e.ToString());
            return;
        }

        mInitialized = true;

        // the user may have been authenticated before achievements loaded
        if (Social.localUser != null && Social.localUser.authenticated == true)
        {
            Authenticated();
        }
    }

    public static void AddAchievementForStat(FAchievementStat achievement, string statID)
    {
    }

    public static void ShowAchievementsUI()
    {
        return;
    }

    /// <summary>
    /// Reports every loaded achievement, whether or not its value changed.
    /// </summary>
    public static void SyncAchievements()
    {
        foreach (KeyValuePair<string, FAchievement> pair in mAchievements)
        {
            FAchievement a = pair.Value;

            // force sync for all achievements
            a.ReportProgress();
        }
    }

    /// <summary>
    /// A stat with no entry in the index reports nothing.
    /// </summary>
    public static void SyncForStat(string statID)
    {
        List<FAchievement> achievesForStat = null;
        mAchievementsForStat.TryGetValue(statID, out achievesForStat);
        if (achievesForStat == null)
        {
            return;
        }

        foreach (FAchievement a in achievesForStat)
        {
            a.ReportProgress();
        }
    }

    /// <summary>
    /// A missing key and an empty list both give false.
    /// </summary>
    public static bool StatHasAchievements(string statID)
    {
        // does this stat have any associated achievements?
        List<FAchievement> achievesForStat = null;
        mAchievementsForStat.TryGetValue(statID, out achievesForStat);
        if (achievesForStat == null)
        {
            return false;
        }

        if (achievesForStat.Count <= 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Exact, case-sensitive match on the achievement ID; null when absent.
    /// </summary>
    public static FAchievement GetByName(string achievementName)
    {
        FAchievement achieve = null;
        mAchievements.TryGetValue(achievementName, out achieve);
        return achieve;
    }

    public static void SyncByName(string achievementName)
    {
        FAchievement achieve = GetByName(achievementName);
        if (achieve == null)
        {
            return;
        }

        achieve.ReportProgress();
    }

    // Fraction is between 0 and 1
    // scaled to 0 to 100 here
    public static void ReportProgress(string achievementID, float fractionComplete)
    {
        if (FProfileManager.ActiveProfile.IsDefault == false)
        {
            // not tracking progress or unlocking achievements for a non-default profile
            return;
        }

        float percentScaled = 100.0f * fractionComplete;

        // is there a platform-specific achievement ID we need to use?
        string platformID = string.Empty;
        if (mIdMap.TryGetValue(achievementID, out platformID))
        {
        }
    }

    /// <summary>
    /// Called from Init when already signed in; before Init the dictionary is empty, so nothing is
    /// reported.
    /// </summary>
    public static void Authenticated()
    {
        // we know at this point that we are authenticated
        // (for platforms that require login for achievements)
        SyncAchievements();
    }

    public static void ResetAchievements()
    {
    }
}
