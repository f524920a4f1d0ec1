using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// One clip, loaded from Resources under "Sounds/" plus its Name. Weight is its share in random
/// selection.
/// </summary>
public class FSoundSetEntry
{
    public AudioClip Clip;
    public FSoundPlaybackInfo PlaybackInfo = new FSoundPlaybackInfo();
    public int Weight = 1;

    public FSoundSetEntry()
    {
    }

    public bool LoadXml(XmlElement xmlRoot)
    {
        string name = xmlRoot.GetAttribute("Name");
        if (name == null)
        {
            return false;
        }

        Clip = Resources.Load("Sounds/" + name) as AudioClip;
        if (Clip == null)
        {
            return false;
        }

        PlaybackInfo.LoadXml(xmlRoot);
        Weight = xmlRoot.GetAttrib("Weight", Weight);

        return true;
    }

    public FAudioHelper PlayAtPoint(Vector3 position, float parentVolume, float parentPitch, bool looping, bool selfDestruct, bool inWorld, float minAttenuateDistance, float maxAttenuateDistance)
    {
        // Entry volume and pitch are randomized again on top of the set's values. Set 0.8 times
        // entry 0.5 times caller 1 gives 0.4, before EffectVolume.
        FAudioHelper helper = FApp.SoundManager.PlayClipAtPoint(
            Clip,
            position,
            PlaybackInfo.GetVolume(parentVolume),
            PlaybackInfo.GetPitch(parentPitch),
            looping,
            selfDestruct,
            inWorld,
            minAttenuateDistance,
            maxAttenuateDistance);

        return helper;
    }
}

/// <summary>
/// A named group of clips. Each play picks one clip by SelectType, and plays are limited by a
/// minimum interval.
/// </summary>
public class FSoundSet
{
    public enum SelectType
    {
        Random,
        Cycle,
        ShuffledCycle,
    }

    public string Name;
    public List<FSoundSetEntry> Entries = new List<FSoundSetEntry>();
    public FSoundPlaybackInfo PlaybackInfo = new FSoundPlaybackInfo();
    public float MinTimeBetweenPlays = 0.01f;

    protected SelectType mSelectType = SelectType.Random;
    protected int mCurrentIndex = 0;
    protected int mTotalWeight = 0;
    /// <summary>
    /// Negative infinity means the first play is never blocked by the cooldown.
    /// </summary>
    protected float mLastTimePlayed = float.NegativeInfinity;

    public FSoundSet()
    {
    }

    public bool LoadXml(XmlElement xmlRoot)
    {
        Name = xmlRoot.GetAttribute("Name");
        FUtil.EnumTryParse<SelectType>(xmlRoot.GetAttribute("SelectType"), ref mSelectType);
        MinTimeBetweenPlays = xmlRoot.GetAttrib("MinTimeBetweenPlays", MinTimeBetweenPlays);

        PlaybackInfo.LoadXml(xmlRoot);

        foreach (XmlNode node in xmlRoot.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            if (node.Name == "Sound")
            {
                FSoundSetEntry entry = new FSoundSetEntry();
                bool success = entry.LoadXml(node as XmlElement);
                if (success)
                {
                    Entries.Add(entry);
                    mTotalWeight += entry.Weight;
                }
            }
        }

        // Special code to setup cycle. Set the current index to the end
        // so that the next time a select happens we have to roll over.
        // (Unless this is a zero sized sound set in which case nothing
        // will ever happen).
        mCurrentIndex = Entries.Count;

        // Succeeds even with no entries. Such a set never plays.
        return true;
    }

    protected FSoundSetEntry SelectRandom()
    {
        // Walks the cumulative weights. With weights 1 and 3, r 0 picks the first and r 1 to 3
        // picks the second.
        int r = FRandom.Generic.RangeInt(0, mTotalWeight - 1);
        int runningTotal = 0;
        foreach (FSoundSetEntry entry in Entries)
        {
            runningTotal += entry.Weight;
            if (r < runningTotal)
            {
                return entry;
            }
        }
        return null;
    }

    protected FSoundSetEntry SelectCycle(bool shuffleOnRollover)
    {
        // Between calls the index points at the entry returned last.
        ++mCurrentIndex;
        if (mCurrentIndex >= Entries.Count)
        {
            // With two entries or fewer, the order is never shuffled, so it cycles in plain order.
            if (shuffleOnRollover && Entries.Count > 2)
            {
                // We will swap the first entry with one other than itself and
                // the last entry
                int otherIndex = (int)FRandom.Generic.RangeUInt(0, (uint)Entries.Count - 2);
                FSoundSetEntry tempEntry = Entries[otherIndex];
                Entries[otherIndex] = Entries[0];
                Entries[0] = tempEntry;

                // Now we shuffle, and exclude the current sound from being first
                // in the list.
                FUtil.Shuffle<FSoundSetEntry>(Entries, 1, -1);
            }
            mCurrentIndex = 0;
        }
        return Entries[mCurrentIndex];
    }

    protected FSoundSetEntry Select()
    {
        switch (mSelectType)
        {
            case SelectType.Random:
                return SelectRandom();
            case SelectType.Cycle:
                return SelectCycle(false);
            case SelectType.ShuffledCycle:
                return SelectCycle(true);
        }
        return null;
    }

    public FAudioHelper PlayAtPoint(Vector3 position, float parentVolume = 1f, float parentPitch = 1f, bool looping = false, bool selfDestruct = true)
    {
        if (Entries.Count == 0)
        {
            // This sound set has no entries, so just ignore it.
            // Returning null is ok here because no one would be able to
            // do anything with the helper anyway.
            return null;
        }

        float timeSinceLastPlayed = Time.time - mLastTimePlayed;
        // The cooldown is per set and shared by every caller. Dropped plays return null, so
        // callers must handle null.
        if (timeSinceLastPlayed < MinTimeBetweenPlays)
        {
            // This sound set is on a cooldown and can't play,
            // so just ignore it.
            return null;
        }

        FSoundSetEntry entry = Select();
        if (entry == null)
        {
            // There's Entries is > 0, this shouldn't be possible.
            // Abort!
            return null;
        }

        FAudioHelper helper = entry.PlayAtPoint(position, PlaybackInfo.GetVolume(parentVolume), PlaybackInfo.GetPitch(parentPitch), looping, selfDestruct, PlaybackInfo.InWorld, PlaybackInfo.MinAttenuateDistance, PlaybackInfo.MaxAttenuateDistance);
        if (helper == null)
        {
            return null;
        }

        // Only a play that really started begins the cooldown, so a failed play does not block the
        // next attempt.
        mLastTimePlayed = Time.time;

        return helper;
    }
}
