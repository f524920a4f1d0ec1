/*
 * Holds random volume and pitch ranges and spatial settings read from XML attributes, and draws a
 * value from a range scaled by a parent value.
 */
using UnityEngine;
using System.Xml;

public class FSoundPlaybackInfo
{
    public bool InWorld = false;
    public float MinVolume = 1f;
    public float MaxVolume = 1f;
    public float MinPitch = 1f;
    public float MaxPitch = 1f;
    public float MinAttenuateDistance = 1f;
    public float MaxAttenuateDistance = 1.5f;

    public FSoundPlaybackInfo()
    {
    }

    /// <summary>
    /// A single Volume or Pitch sets both ends of its range; Min and Max attributes then override
    /// either end, and reversed bounds are swapped. For example, Volume=0.5 with MaxVolume=0.3
    /// gives the range 0.3–0.5.
    /// </summary>
    public void LoadXml(XmlElement xmlRoot)
    {
        float value;
        if (FParse.TryFloat(xmlRoot.GetAttribute("Volume"), out value))
        {
            MinVolume = value;
            MaxVolume = value;
        }
        MinVolume = xmlRoot.GetAttrib("MinVolume", MinVolume);
        MaxVolume = xmlRoot.GetAttrib("MaxVolume", MaxVolume);
        if (MinVolume > MaxVolume)
        {
            FUtil.Swap(ref MinVolume, ref MaxVolume);
        }

        if (FParse.TryFloat(xmlRoot.GetAttribute("Pitch"), out value))
        {
            MinPitch = value;
            MaxPitch = value;
        }
        MinPitch = xmlRoot.GetAttrib("MinPitch", MinPitch);
        MaxPitch = xmlRoot.GetAttrib("MaxPitch", MaxPitch);
        if (MinPitch > MaxPitch)
        {
            FUtil.Swap(ref MinPitch, ref MaxPitch);
        }

        InWorld = xmlRoot.GetAttrib("InWorld", InWorld);
        // Unlike the other fields, missing distances reset to 1.5 and 1 instead of keeping their
        // current values, and they are never reordered.
        MaxAttenuateDistance = xmlRoot.GetAttrib("MaxAttenuateDistance", 1.5f);
        MinAttenuateDistance = xmlRoot.GetAttrib("MinAttenuateDistance", 1f);
    }

    /// <summary>
    /// Draws a value between MinVolume and MaxVolume and multiplies it by parentVolume; GetPitch
    /// works the same way with the pitch range.
    /// </summary>
    public float GetVolume(float parentVolume)
    {
        float volume = FRandom.Generic.RangeFloat(MinVolume, MaxVolume);
        volume *= parentVolume;
        return volume;
    }

    public float GetPitch(float parentPitch)
    {
        float pitch = FRandom.Generic.RangeFloat(MinPitch, MaxPitch);
        pitch *= parentPitch;
        return pitch;
    }
}
