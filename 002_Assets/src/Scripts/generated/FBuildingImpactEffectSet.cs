/*
 * Holds one impact effect for each building impact size (Small, Medium, Large), read from one XML
 * element and returned by size. LoadXml looks up each size's effect name in FImpactEffectManager
 * while loading. A name that has not been registered there yet leaves that slot null.
 */
using System;
using System.Xml;
using UnityEngine;

public class FBuildingImpactEffectSet {
    public enum BuildingImpactTypes {
        Small,
        Medium,
        Large,
        NumTypes
    }

    #region Members
    protected string mName;
    protected FImpactEffect[] mImpactEffects = new FImpactEffect[(int)BuildingImpactTypes.NumTypes];
    #endregion

    #region Accessors
    public string Name { get { return mName; } }
    #endregion

    #region Methods
    public bool LoadXml(XmlElement root)
    {
        mName = root.GetAttrib("Name");

        for (int i = 0; i < (int)BuildingImpactTypes.NumTypes; ++i)
        {
            // The attribute name is the enum member's name: for example, i = 1 reads the "Medium"
            // attribute.
            mImpactEffects[i] = FImpactEffectManager.GetImpactEffect(root.GetAttrib(Enum.GetName(typeof(BuildingImpactTypes), i)));
        }
        return true;
    }
    public FImpactEffect GetImpactEffect(BuildingImpactTypes impactType)
    {
        if (mImpactEffects == null)
        {
            return null;
        }

        // NumTypes is only the count of sizes, so it and larger values return null instead of
        // indexing past the three slots.
        if (impactType >= BuildingImpactTypes.NumTypes)
        {
            return null;
        }

        return mImpactEffects[(int)impactType];
    }
    #endregion
}
