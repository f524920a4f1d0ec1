/*
 * Reads a camera shake's duration, frequency and magnitude from XML, and replays them on the
 * current world. Each field's current value is passed as the attribute default, so frequency
 * starts at 1 and the others at 0.
 */
using System.Xml;
using UnityEngine;

public class FCameraShakeParams {

    #region Members
    protected float mDuration;
    protected float mMagnitude;
    protected float mFrequency = 1f;
    #endregion

    #region Methods
    public bool LoadXml(XmlElement root)
    {
        mDuration = root.GetAttrib("Duration", mDuration);
        mFrequency = root.GetAttrib("Frequency", mFrequency);
        mMagnitude = root.GetAttrib("Magnitude", mMagnitude);
        return true;
    }
    public void Apply()
    {
        if (FApp.World == null)
        {
            return;
        }
        // Does nothing when no world exists, so effects can fire safely outside gameplay.
        FApp.World.ShakeCamera(mDuration, mFrequency, mMagnitude);
    }
    #endregion
}
