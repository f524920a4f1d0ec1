/*
 * Achievement types built from XML elements. The factory picks a subclass from the element name,
 * and the base class reads the required ID and reports its progress fraction through
 * FAchievementManager. The stat variant also requires a StatID and registers itself with the
 * manager in PostLoad.
 */
using System.Xml;
using UnityEngine;

// Base class for an achievement
public class FAchievement
{
    public string ID;

    public FAchievement()
    {
    }

    public virtual float GetProgressFraction()
    {
        return 0.0f;
    }

    public virtual void ReportProgress()
    {
        FAchievementManager.ReportProgress(ID, GetProgressFraction());
    }

    /// <summary>
    /// GetAttribute returns an empty string for a missing attribute, so both a missing and an empty
    /// ID return false, and the manager skips the element.
    /// </summary>
    public virtual bool LoadXml(XmlElement root)
    {
        ID = root.GetAttribute("ID");
        if (string.IsNullOrEmpty(ID))
        {
            Debug.LogError("missing achievement ID");
            return false;
        }

        return true;
    }

    // called after all dependencies are loaded and configured
    public virtual void PostLoad()
    {

    }

    /// <summary>
    /// Only the element name "CompleteTutorial" creates an achievement; any other name returns
    /// null, and the manager logs it and skips it.
    /// </summary>
    public static FAchievement AllocateNodeForXmlNode(XmlNode xmlNode)
    {
        if (xmlNode.Name == "CompleteTutorial")
        {
            return new FAchievementCompleteTutorial();
        }

        return null;
    }
}

// Achievement based on a stat
// example: Unlock something after collecting 100 wood
public class FAchievementStat : FAchievement
{
    public string StatID;

    public FAchievementStat()
    {
    }

    /// <summary>
    /// The base check runs first so that ID is already set for the StatID error message.
    /// </summary>
    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        StatID = root.GetAttribute("StatID");
        if (string.IsNullOrEmpty(StatID))
        {
            Debug.LogError("missing stat ID in achievement: " + ID);
            return false;
        }

        return true;
    }

    public override void PostLoad()
    {
        FAchievementManager.AddAchievementForStat(this, StatID);
    }

}

// achievement for completing the tutorial (any difficulty)
public class FAchievementCompleteTutorial : FAchievement
{
    public FAchievementCompleteTutorial()
    {
    }

    public override float GetProgressFraction()
    {
        return 0.0f;
    }
}
