/*
 * Plays a sound set while a particle system's live particle count rises, and fades it out when the
 * count falls; the counts are compared once per frame. The component disables itself in Awake if
 * it has no particle system or the sound set cannot be found.
 */
using UnityEngine;

public class ParticleSoundEffect : MonoBehaviour
{
    public ParticleSystem particles;
    public string soundSet;

    protected int mCurrentParticleCount;
    protected FAudioHelper mAudioHelper;

    void Awake ()
    {
        if(particles == null)
        {
            particles = GetComponent<ParticleSystem>();
        }

        if(particles == null || FApp.SoundManager.GetSoundSet(soundSet) == null)
        {
            this.enabled = false;
        }
    }

    void Update ()
    {
        // A new sound starts only when none is playing, so further growth keeps the current sound
        // going.
        if(particles.particleCount > mCurrentParticleCount && mAudioHelper == null)
        {
            mAudioHelper = FApp.SoundManager.PlaySoundSet(soundSet, 1f, 1f, false, false);
        }
        else if(particles.particleCount < mCurrentParticleCount)
        {
            if(mAudioHelper != null)
            {
                // The helper reference is dropped so the next rise in the count starts a fresh
                // sound.
                mAudioHelper.FadeOut(0.75f, true);
            }
            mAudioHelper = null;
        }

        mCurrentParticleCount = particles.particleCount;
    }

    void OnDestroy()
    {
        if(mAudioHelper != null)
        {
            // The volume is set to zero before Release, so a sound that is still playing stops at
            // once instead of fading.
            mAudioHelper.GetComponent<AudioSource>().volume = 0f;
            mAudioHelper.Release();
        }
        mAudioHelper = null;
    }
}
