/*
 * Plays sounds from named sound sets loaded from XML. Each sound is carried by one of a pool of 64
 * helper objects, which LoadXml creates, keeps across scene loads and parks on a free list. A
 * one-shot request goes from PlaySoundSetAtPoint to FSoundSet.PlayAtPoint, then to the chosen
 * entry, then to PlayClipAtPoint, which takes a helper from GetAudioHelper and applies
 * EffectVolume; ReleaseHelper puts the helper back in the pool. Music and the ambient bed are each
 * a LoopingSoundCategory that holds at most one looping helper and fades between sets when the
 * name changes. Exist sounds are reference-counted entries keyed by set name. Until LoadXml has
 * filled the pool, GetAudioHelper returns null and nothing can play.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

/// <summary>
/// Holds at most one looping helper for a category; mCurrentSoundSetName is non-null only while a
/// helper from a successful Play is assigned.
/// </summary>
public class LoopingSoundCategory
{
    protected FAudioHelper mCurrentAudioHelper;
    protected string mCurrentSoundSetName;
    /// <summary>
    /// MaxVolume of the current set's own playback range, used as a fixed multiplier on the
    /// category volume.
    /// </summary>
    protected float mSoundSetVolume = 1f;

    public LoopingSoundCategory()
    {
    }

    /// <summary>
    /// Switches the category to soundsetName unless that set is already current. Any helper still
    /// assigned is faded out first, and if there was one (crossFading) the new sound always fades
    /// in; otherwise fadeIfNotCrossFading chooses between a fade-in and an instant volume. The
    /// target level is volume times the set's MaxVolume, e.g. 0.5 × 0.8 = 0.4.
    /// </summary>
    public void Play(string soundsetName, float volume, float fadeOutTime, float fadeInTime, bool fadeIfNotCrossFading, float fadeInStartDelay)
    {
        if (soundsetName == mCurrentSoundSetName)
        {
            // Already playing this sound set.
            return;
        }

        // The fade-out happens before the lookup, so an unknown set name still silences the old
        // sound and leaves the category empty.
        bool crossFading = FadeOut(fadeOutTime);
        FSoundSet set = FApp.SoundManager.GetSoundSet(soundsetName);
        if (set == null)
        {
            return;
        }

        mSoundSetVolume = set.PlaybackInfo.MaxVolume;
        // Starts at parent volume 0, looping and not self-destructing, so the loop is silent until
        // the FadeIn or SetVolume below sets its level. This returns null if the set is empty,
        // still on cooldown, or no pooled helper is free.
        mCurrentAudioHelper = set.PlayAtPoint(Vector3.zero, 0f, 1f, true, false);
        if (mCurrentAudioHelper == null)
        {
            // The name is not recorded on this path, so a later Play with the same name tries
            // again instead of being ignored.
            return;
        }

        if (crossFading || fadeIfNotCrossFading)
        {
            mCurrentAudioHelper.FadeIn(fadeInTime, volume * mSoundSetVolume, fadeInStartDelay);
        }
        else
        {
            mCurrentAudioHelper.SetVolume(volume * mSoundSetVolume);
        }
        mCurrentSoundSetName = soundsetName;
    }

    /// <summary>
    /// Tells the current helper to fade out, then forgets both the helper and its name, so the next
    /// Play of any name starts fresh. Returns false when no helper was assigned.
    /// </summary>
    public bool FadeOut(float fadeOutTime)
    {
        if (mCurrentAudioHelper == null)
        {
            return false;
        }

        mCurrentAudioHelper.FadeOut(fadeOutTime, true);
        mCurrentAudioHelper = null;
        mCurrentSoundSetName = null;
        return true;
    }

    public bool IsPlaying()
    {
        if (mCurrentAudioHelper == null)
        {
            return false;
        }
        return mCurrentAudioHelper.GetComponent<AudioSource>().isPlaying;
    }

    /// <summary>
    /// Rescales the live helper to the set's MaxVolume times volume and does nothing when idle. The
    /// next Play takes its level from its own volume argument.
    /// </summary>
    public void SetVolume(float volume)
    {
        if (mCurrentAudioHelper != null)
        {
            mCurrentAudioHelper.SetVolume(mSoundSetVolume * volume);
        }
    }
}

public class FSoundManager
{
    public static float DefaultMusicVolume = 0.5f;
    public static float DefaultEffectVolume = 1f;

    protected float mMusicVolume = 0.5f;
    protected float mEffectVolume = 1f;

    // Sound sets which were added from XML
    public Dictionary<string, FSoundSet> SoundSets = new Dictionary<string, FSoundSet>();

    // Free audio helpers
    protected List<FAudioHelper> mFreeHelpers = new List<FAudioHelper>();

    // Ambient beds and the sound of music
    protected LoopingSoundCategory mMusic = new LoopingSoundCategory();
    protected LoopingSoundCategory mAmbientBed = new LoopingSoundCategory();

    // Sounds which exist only while something else occurs
    // Uses sound sets but also uses a reference count to play the sound
    // if it is not already playing and continue to play it until all requests
    // are finished.
    protected Dictionary<string, ExistSoundEntry> mExistSoundEntries = new Dictionary<string, ExistSoundEntry>();
    protected Dictionary<string, PositionalExistSoundEntry> mPositionalExistSoundEntries = new Dictionary<string, PositionalExistSoundEntry>();

    public float MusicVolume
    {
        get
        {
            return mMusicVolume;
        }

        // Only the music loop is rescaled here; a new track picks up the value when PlayMusic
        // passes MusicVolume.
        set
        {
            mMusicVolume = value;
            mMusic.SetVolume(mMusicVolume);
        }
    }

    public float EffectVolume
    {
        get
        {
            return mEffectVolume;
        }

        // Rescales the ambient bed and every exist-sound entry through VolumeChange; this setter
        // touches no other helper that is already playing.
        set
        {
            mEffectVolume = value;
            mAmbientBed.SetVolume(mEffectVolume);
            foreach (var kv in mExistSoundEntries)
            {
                kv.Value.VolumeChange();
            }
            foreach (var kv in mPositionalExistSoundEntries)
            {
                kv.Value.VolumeChange();
            }
        }
    }

    /// <summary>
    /// Always returns a manager. If the asset yields no root element, the manager has no sets and
    /// an empty helper pool, so every play request returns null.
    /// </summary>
    public static FSoundManager CreateFromXmlFile(string filename)
    {
        FSoundManager sounds = new FSoundManager();
        XmlElement root = FUtil.LoadXmlAsset(filename);
        if (root != null)
        {
            sounds.LoadXml(root);
        }
        return sounds;
    }

    /// <summary>
    /// Each element child becomes an FSoundSet keyed by its Name. The first set with a given name
    /// wins and later duplicates are skipped. A set that fails to parse makes the result false but
    /// does not stop the loop. Afterwards the method adds up to 64 new pooled helpers, so each call
    /// that gets past the prefab check grows the pool again.
    /// </summary>
    public bool LoadXml(XmlElement root)
    {
        if (!Application.isPlaying)
        {
            // We don't have any resources to load if there's no game
            // running, so we won't load the xml at all.
            return true;
        }

        bool res = true;

        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            FSoundSet soundset = new FSoundSet();
            bool success = soundset.LoadXml(node as XmlElement);
            if (success)
            {
                if (SoundSets.ContainsKey(soundset.Name))
                {
                    // Already have loaded a set with the same name. Can't
                    // have duplicate keys.
                    continue;
                }

                SoundSets.Add(soundset.Name, soundset);
            }
            else
            {
                res = false;
            }
        }

        if (Application.isPlaying)
        {
            // I'm not destroying the AudioHelpers anywhere so we know we stay at
            // 64 simultaneous sounds. This is ok since there's no way we can use
            // more than 64 hardware sound sources.
            GameObject helperPrefab = FApp.PrefabPool.GetPrefab("AudioHelper");
            // Returning here leaves the sets loaded but adds no helpers, so nothing can play
            // unless an earlier call filled the pool.
            if (helperPrefab == null)
            {
                // Prefab not found. Abort.
                return false;
            }
            GameObject root_helper = new GameObject("zzzzzzAudioHelpers");
            // The parent and each child helper are marked DontDestroyOnLoad, so the pool survives
            // scene changes.
            Object.DontDestroyOnLoad(root_helper);
            for (int i = 0; i < 64; ++i)
            {
                GameObject obj = (GameObject)Object.Instantiate(helperPrefab);
                obj.transform.parent = root_helper.transform;
                Object.DontDestroyOnLoad(obj);

                FAudioHelper helper = obj.GetComponent<FAudioHelper>();
                // Helpers already released into the pool by earlier iterations stay there when
                // this aborts.
                if (helper == null)
                {
                    // Something went wrong. Abort.
                    return false;
                }

                // Releasing each new helper deactivates it and adds it to the free list, the same
                // path callers use to hand a helper back.
                ReleaseHelper(helper);
            }
        }

        return res;
    }

    /// <summary>
    /// Returns null for an unknown name. A null name would make Dictionary.TryGetValue throw, and
    /// PlaySoundSetAtPoint rejects null before it calls here.
    /// </summary>
    public FSoundSet GetSoundSet(string name)
    {
        FSoundSet set = null;
        if (SoundSets.TryGetValue(name, out set))
        {
            return set;
        }
        return null;
    }

    public FAudioHelper PlaySoundSet(string soundSetName)
    {
        return PlaySoundSetAtPoint(soundSetName, Vector3.zero, 1f, 1f, false, true);
    }

    public FAudioHelper PlaySoundSet(string soundSetName, float volume, float pitch, bool looping = false, bool selfDestruct = true)
    {
        return PlaySoundSetAtPoint(soundSetName, Vector3.zero, volume, pitch, looping, selfDestruct);
    }

    /// <summary>
    /// Returns null when sound effects are off, the name is null or unknown, or the set declines to
    /// play (no entries, still within MinTimeBetweenPlays, or no free helper). Volume compounds:
    /// the argument × a random value from the set's range × a random value from the chosen entry's
    /// range × EffectVolume, e.g. 1 × 0.5 × 0.8 × 0.5 = 0.2.
    /// </summary>
    public FAudioHelper PlaySoundSetAtPoint(string soundSetName, Vector3 position, float volume = 1f, float pitch = 1f, bool looping = false, bool selfDestruct = true)
    {
        if (!FConfig.SoundFX)
        {
            // Sound Effects turned off.
            return null;
        }

        if (soundSetName == null)
        {
            return null;
        }

        FSoundSet set = GetSoundSet(soundSetName);
        if (set == null)
        {
            return null;
        }
        
        FAudioHelper helper = set.PlayAtPoint(position, volume, pitch, looping, selfDestruct);
        return helper;
    }
    
    /// <summary>
    /// Takes the most recently released helper (last in, first out) and activates it; the caller
    /// holds it until it goes back through ReleaseHelper. Returns null once every pooled helper is
    /// out.
    /// </summary>
    public FAudioHelper GetAudioHelper()
    {
        int last_index = mFreeHelpers.Count - 1;
        if (last_index < 0)
        {
            // No available helpers.
            return null;
        }

        FAudioHelper helper = mFreeHelpers[last_index];
        if (!helper.gameObject.activeInHierarchy && helper.GetComponent<AudioSource>().clip != null)
        {
            // The audio helper wasn't released nicely.
        }
        helper.gameObject.SetActive(true);
        mFreeHelpers.RemoveAt(last_index);

        return helper;
    }
    
    /// <summary>
    /// EffectVolume is applied here, at start time, to every sound routed through this method. That
    /// includes music and ambient loops, which LoopingSoundCategory starts at volume 0 and then
    /// sets to its own level.
    /// </summary>
    public FAudioHelper PlayClipAtPoint(AudioClip clip, Vector3 position, float volume, float pitch, bool looping, bool selfDestruct, bool inWorld, float minAttenuateDistance, float maxAttenuateDistance)
    {
        FAudioHelper helper = GetAudioHelper();
        if (helper == null)
        {
            // No audio helpers!
            return null;
        }

        helper.PlayAtPoint(clip, position, volume * EffectVolume, pitch, looping, selfDestruct, inWorld, minAttenuateDistance, maxAttenuateDistance);

        return helper;
    }
    
    /// <summary>
    /// Calls OnReleaseObject, then deactivates the helper and appends it to the free list, which
    /// makes it the next one GetAudioHelper hands out.
    /// </summary>
    public void ReleaseHelper(FAudioHelper helper)
    {
        helper.OnReleaseObject();
        helper.gameObject.SetActive(false);
        mFreeHelpers.Add(helper);
    }

    /// <summary>
    /// When music is off the call is ignored and any current track keeps playing. By default the
    /// old track fades out over 1 s, and the new one fades in over 0.25 s after a 1 s delay, but
    /// only if something was playing or fadeIfNotCrossFading is true.
    /// </summary>
    public void PlayMusic(string soundsetName, float fadeOutTime = 1f, float fadeInTime = 0.25f, bool fadeIfNotCrossFading = false, float fadeInStartDelay = 1f)
    {
        if (!FConfig.Music)
        {
            // Music turned off.
            return;
        }

        mMusic.Play(soundsetName, MusicVolume, fadeOutTime, fadeInTime, fadeIfNotCrossFading, fadeInStartDelay);
    }

    public bool FadeOutMusic(float fadeTime)
    {
        return mMusic.FadeOut(fadeTime);
    }

    public bool IsMusicPlaying()
    {
        return mMusic.IsPlaying();
    }

    /// <summary>
    /// Gated by the music setting rather than the sound-effects one, and scaled by EffectVolume. By
    /// default both fades take 0.25 s with no delay.
    /// </summary>
    public void PlayAmbientBed(string soundsetName, float fadeOutTime = 0.25f, float fadeInTime = 0.25f, bool fadeIfNotCrossFading = false, float fadeInStartDelay = 0f)
    {
        if (!FConfig.Music)
        {
            // Music turned off.
            return;
        }

        mAmbientBed.Play(soundsetName, EffectVolume, fadeOutTime, fadeInTime, fadeIfNotCrossFading, fadeInStartDelay);
    }

    public bool FadeOutAmbientBed(float fadeTime)
    {
        return mAmbientBed.FadeOut(fadeTime);
    }

    /// <summary>
    /// Creates the entry on the first request for a name and raises its reference count. Entries
    /// stay in the dictionary after they stop, so later requests and EffectVolume changes reuse
    /// them.
    /// </summary>
    public void PlayExistSound(string soundSetName)
    {
        ExistSoundEntry entry;
        if (!mExistSoundEntries.TryGetValue(soundSetName, out entry))
        {
            entry = new ExistSoundEntry(soundSetName);
            mExistSoundEntries.Add(soundSetName, entry);
        }

        entry.AddRef();
    }

    /// <summary>
    /// Stopping a name that was never played does nothing; otherwise one reference is released, so
    /// each PlayExistSound needs a matching stop.
    /// </summary>
    public void StopExistSound(string soundSetName)
    {
        ExistSoundEntry entry;
        mExistSoundEntries.TryGetValue(soundSetName, out entry);

        if (entry == null)
        {
            // Entry doesn't exist, and should never be created in the first place,
            // so don't try to release a sound.
            return;
        }

        entry.ReleaseRef();
    }

    /// <summary>
    /// Entries are keyed by set name only and the position is passed to the entry, so one entry
    /// handles every position for that set.
    /// </summary>
    public void PlayExistSoundAtPoint(string soundSetName, Vector3 position)
    {
        PositionalExistSoundEntry entry;
        if (!mPositionalExistSoundEntries.TryGetValue(soundSetName, out entry))
        {
            entry = new PositionalExistSoundEntry(soundSetName);
            mPositionalExistSoundEntries.Add(soundSetName, entry);
        }

        entry.AddRefAtPos(position);
    }

    public void StopExistSoundAtPoint(string soundSetName, Vector3 position)
    {
        PositionalExistSoundEntry entry;
        mPositionalExistSoundEntries.TryGetValue(soundSetName, out entry);

        if (entry == null)
        {
            // Entry doesn't exist, and should never be created in the first place,
            // so don't try to release a sound.
            return;
        }

        entry.ReleaseRefAtPos(position);
    }
}
