/*
 * Reference-counts one looping sound by world position. The first AddRefAtPos starts playback at
 * its position, and later calls only record theirs. ReleaseRefAtPos drops the nearest recorded
 * position and fades the sound out once none are left. While the sound plays, the helper points
 * back at this entry, and its volume is the fade times the set's maximum times the effect volume.
 */
using System.Collections.Generic;
using UnityEngine;

// A looping sound set that plays while anything at some world position asks for it; its audio helper
// sets the volume from how far on screen those positions are (FAudioHelper.ComputeFadePan).
public class PositionalExistSoundEntry
{
    public static float cFadeOutTime = 0.25f;

    protected string mSoundSetName;
    protected List<Vector3> mPositions = new List<Vector3>();
    protected FAudioHelper mHelper;
    protected float mSoundSetVolume = 1f;
    protected float mFade = 1f;

    public PositionalExistSoundEntry(string soundSetName)
    {
        mSoundSetName = soundSetName;
    }

    public List<Vector3> Positions
    {
        get { return mPositions; }
    }

    public void AddRefAtPos(Vector3 position)
    {
        mPositions.Add(position);
        if (mHelper == null)
        {
            // If the sound set is missing or no helper comes back, mHelper stays null and the next
            // add tries again.
            Play(position);
        }
    }

    public void ReleaseRefAtPos(Vector3 position)
    {
        int closest = -1;
        float closestDistance = 0f;
        for (int i = 0; i < mPositions.Count; i++)
        {
            float distance = (mPositions[i] - position).sqrMagnitude;
            // The closest stored position is removed, so the caller's position need not match
            // exactly. With an empty list nothing changes.
            if (closest < 0 || distance < closestDistance)
            {
                closest = i;
                closestDistance = distance;
            }
        }
        if (closest < 0)
        {
            return;
        }

        mPositions.RemoveAt(closest);
        if (mPositions.Count == 0 && mHelper != null)
        {
            mHelper.mPositionalExist = null;
            mHelper.FadeOut(cFadeOutTime, true);
            mHelper = null;
        }
    }

    public void SetVolume(float fade)
    {
        mFade = fade;
        if (mHelper != null)
        {
            // For example, a fade of 0.5, a set maximum of 0.8 and an effect volume of 1 give 0.4.
            mHelper.GetComponent<AudioSource>().volume = mFade * mSoundSetVolume * FApp.SoundManager.EffectVolume;
        }
    }

    public void VolumeChange()
    {
        // Reapplies the stored fade so that a changed effect volume takes hold.
        SetVolume(mFade);
    }

    protected void Play(Vector3 position)
    {
        FSoundSet set = FApp.SoundManager.GetSoundSet(mSoundSetName);
        if (set == null)
        {
            return;
        }

        mSoundSetVolume = set.PlaybackInfo.MaxVolume;
        mHelper = FApp.SoundManager.PlaySoundSetAtPoint(mSoundSetName, position, 0f, 1f, true, false);
        if (mHelper != null)
        {
            mHelper.mPositionalExist = this;
            mHelper.SetVolume(mFade * mSoundSetVolume * FApp.SoundManager.EffectVolume);
        }
    }
}
