/*
 * Reference-counts a looping sound set. The first AddRef starts it, the last ReleaseRef fades it
 * out over cFadeOutTime, and VolumeChange rescales the playing loop to the set's max volume times
 * the effect volume.
 */
using UnityEngine;

// A looping sound set that plays while anything asks for it (reference counted by FSoundManager.PlayExistSound / StopExistSound).
public class ExistSoundEntry
{
    public static float cFadeOutTime = 0.25f;

    protected string mSoundSetName;
    protected int mRefCount = 0;
    protected FAudioHelper mHelper;
    protected float mSoundSetVolume = 1f;

    public ExistSoundEntry(string soundSetName)
    {
        mSoundSetName = soundSetName;
    }

    public void AddRef()
    {
        mRefCount++;
        // Later AddRef calls only raise the count. Playback is tried again only while no helper
        // exists, for example when the sound set was not found on an earlier try.
        if (mHelper == null)
        {
            Play();
        }
    }

    public void ReleaseRef()
    {
        // Surplus releases are ignored, so the count never goes below zero.
        if (mRefCount <= 0)
        {
            return;
        }

        mRefCount--;
        if (mRefCount == 0 && mHelper != null)
        {
            mHelper.FadeOut(cFadeOutTime, true);
            mHelper = null;
        }
    }

    public void VolumeChange()
    {
        if (mHelper != null)
        {
            mHelper.SetVolume(mSoundSetVolume * FApp.SoundManager.EffectVolume);
        }
    }

    protected void Play()
    {
        FSoundSet set = FApp.SoundManager.GetSoundSet(mSoundSetName);
        if (set == null)
        {
            return;
        }

        mSoundSetVolume = set.PlaybackInfo.MaxVolume;
        mHelper = FApp.SoundManager.PlaySoundSet(mSoundSetName, 0f, 1f, true, false);
        VolumeChange();
    }
}
