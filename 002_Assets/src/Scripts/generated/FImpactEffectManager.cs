/*
 * Keeps two static name-keyed registries: impact effects, and building impact sets. Init fills
 * them from the "Data/ImpactEffects" XML asset. LoadXml handles entries in document order, and a
 * building set looks up its effects by name while it loads. So an ImpactEffect must appear before
 * any BuildingImpactSet that names it, or that set's slot stays null. The two getters return null
 * for a null name, an unknown name or an out-of-range size.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FImpactEffectManager
{
    #region Members
    protected static Dictionary<string, FImpactEffect> mImpactEffects = new Dictionary<string, FImpactEffect>();
    protected static Dictionary<string, FBuildingImpactEffectSet> mBuildingImpactSets = new Dictionary<string, FBuildingImpactEffectSet>();
    #endregion

    #region Methods
    // static
    public static bool Init()
    {
        XmlElement root = FUtil.LoadXmlAsset("Data/ImpactEffects");
        if(root == null)
        {
            return false;
        }
        // Loading again adds to the same static tables, so existing names collide.
        return LoadXml(root);
    }
    public static bool LoadXml(XmlElement root)
    {
        foreach(XmlNode node in root.ChildNodes)
        {
            if(node.NodeType != XmlNodeType.Element)
            {
                continue;
            }
            if (node.Name == "ImpactEffect")
            {
                FImpactEffect impactEffect = new FImpactEffect();
                bool result = impactEffect.LoadXml(node as XmlElement);
                if (!result)
                {
                    continue;
                }
                // Dictionary.Add throws on a name that is already present, so names must be unique
                // within each table across every load.
                mImpactEffects.Add(impactEffect.Name, impactEffect);
            }
            else if (node.Name == "BuildingImpactSet")
            {
                FBuildingImpactEffectSet set = new FBuildingImpactEffectSet();
                bool result = set.LoadXml(node as XmlElement);
                if (!result)
                {
                    continue;
                }
                mBuildingImpactSets.Add(set.Name, set);
            }
        }
        return true;
    }
    public static FImpactEffect GetImpactEffect(string name)
    {
        if (name == null)
        {
            return null;
        }
        FImpactEffect impact = null;
        if (!mImpactEffects.TryGetValue(name, out impact))
        {
            return null;
        }
        return impact;
    }
    public static FImpactEffect GetBuildingImpactEffect(string buildingSetName, FBuildingImpactEffectSet.BuildingImpactTypes impactType)
    {
        if (buildingSetName == null)
        {
            return null;
        }
        FBuildingImpactEffectSet effectSet = null;
        if (!mBuildingImpactSets.TryGetValue(buildingSetName, out effectSet))
        {
            return null;
        }
        // Two-step lookup: find the set by name, then the effect by size. The result is null when
        // either step misses.
        return effectSet.GetImpactEffect(impactType);
    }
    #endregion
}
