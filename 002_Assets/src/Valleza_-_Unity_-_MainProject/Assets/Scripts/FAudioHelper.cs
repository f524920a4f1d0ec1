/*
 * Wraps the AudioSource on this object to play a clip at a position, fade it in or out, and, for
 * world sounds, set volume and stereo pan each frame from where the sound sits on screen.
 * PlayAtPoint sets up the source and, with selfDestruct, starts a coroutine that hands the helper
 * back to FApp.SoundManager after the clip ends. SetVolume, FadeIn and FadeOut each stop every
 * running coroutine first, so any earlier fade or pending release is cancelled. OnReleaseObject
 * resets the source so a pooled helper can be reused.
 */
using UnityEngine;
using System.Collections;

[RequireComponent (typeof(AudioSource))]
public class FAudioHelper : MonoBehaviour {

    protected bool mInWorld = false;

    public PositionalExistSoundEntry mPositionalExist;

    protected float mBaseVolume = 1.0f;
    /// <summary>
    /// Screen-space distances used by the world fade, where 1 is the screen edge: full volume up to
    /// mStartFadePct, silent at mEndFadePct.
    /// </summary>
    protected float mStartFadePct = 1f;
    protected float mEndFadePct = 1.5f;
	
    // Use this for initialization
    void Start() {

    }

    /// <summary>
    /// Volume is baseVolume times the remaining fraction of fadeTime passed through
    /// FUtil.smoothstep, so it eases down as time runs out. A fadeTime of zero skips the loop and
    /// stops the source at once.
    /// </summary>
    protected IEnumerator DoFadeOut(float baseVolume, float fadeTime, bool releaseWhenDone){
        float fadeTimeRemaining = fadeTime;
        while(fadeTimeRemaining > 0.0f){
            float ratio = fadeTimeRemaining / fadeTime;
            ratio = FUtil.smoothstep(ratio);

            GetComponent<AudioSource>().volume = ratio * baseVolume;

            fadeTimeRemaining -= Time.deltaTime;

            yield return null;
        }

        // This batch is done.
        GetComponent<AudioSource>().Stop();
            
        if(releaseWhenDone){
            Release();
        }
    }

    /// <summary>
    /// Counts down the delay with frame deltas, then starts playback and raises the volume as (1 -
    /// smoothed remaining fraction) times targetVolume.
    /// </summary>
    protected IEnumerator DoFadeIn(float targetVolume, float fadeTime, float startDelayTime) {

        // Stopping first keeps a delayed fade-in silent during the wait.
        if(startDelayTime > 0) {
            GetComponent<AudioSource>().Stop();
        }

        float delayTimeRemaining = startDelayTime;
        while(delayTimeRemaining > 0.0f){
            delayTimeRemaining -= Time.deltaTime;
            yield return null;
        }
        
        GetComponent<AudioSource>().Play();
        
        float fadeTimeRemaining = fadeTime;
        while(fadeTimeRemaining > 0.0f){
            float ratio = fadeTimeRemaining / fadeTime;
            ratio = FUtil.smoothstep(ratio);
            
            GetComponent<AudioSource>().volume = (1-ratio) * targetVolume;
            
            fadeTimeRemaining -= Time.deltaTime;
            
            yield return null;
        }
    }
        
    // OnReleaseObject lets us clear things when re-using AudioHelpers
    public void OnReleaseObject() {
        GetComponent<AudioSource>().Stop();
        GetComponent<AudioSource>().clip = null;
        GetComponent<AudioSource>().pitch = 1f;
        GetComponent<AudioSource>().volume = 1f;
        GetComponent<AudioSource>().loop = false;

        // Cancels a pending WaitThenRelease or fade from the previous use so it cannot act on the
        // reused helper.
        StopAllCoroutines();
    }

    public void PlayAtPoint(AudioClip clip, Vector3 position, float volume, float pitch, bool looping = false, bool selfDestruct = true, bool inWorld = false,
            float minAttenuateDistance=1f, float maxAttenuateDistance=1.5f) {

        transform.position = position;
        GetComponent<AudioSource>().clip = clip;
        GetComponent<AudioSource>().volume = volume;
        GetComponent<AudioSource>().pitch = pitch;
        GetComponent<AudioSource>().loop = looping;
        GetComponent<AudioSource>().panStereo = 0.0f;
        mBaseVolume = volume;

        mInWorld = inWorld;
        mStartFadePct = minAttenuateDistance;
        mEndFadePct = maxAttenuateDistance;

        // A near-zero volume never starts the clip, but a self-destructing helper is still
        // released after the clip length.
        if(volume > FUtil.Epsilon) {
            ComputeFadePan();
            GetComponent<AudioSource>().Play();
        }

        if(selfDestruct) {
            StartCoroutine(WaitThenRelease());
        }
    }

    public void SetVolume(float volume) {
        // Cancels fades and any pending release, and restarts playback if the source had stopped.
        StopAllCoroutines();
        if(!GetComponent<AudioSource>().isPlaying) {
            GetComponent<AudioSource>().Play();
        }
        GetComponent<AudioSource>().volume = volume;
    }

    public void FadeOut(float fadeTime, bool releaseWhenDone = true) {        
        StopAllCoroutines();
        StartCoroutine(DoFadeOut(GetComponent<AudioSource>().volume, fadeTime, releaseWhenDone));
    }

    public void FadeIn(float fadeTime, float targetVolume, float startDelayTime) {
        StopAllCoroutines();
        if(startDelayTime > 0) {
            GetComponent<AudioSource>().Stop();
        }
        StartCoroutine(DoFadeIn(targetVolume,fadeTime, startDelayTime));
    }

    public void Release() {
        FApp.SoundManager.ReleaseHelper(this);
    }

    protected IEnumerator WaitThenRelease(){
        // Wait for the length of the clip and then release it.
        float waitTime = GetComponent<AudioSource>().clip.length + 0.1f;

        yield return new WaitForSeconds(waitTime);

        Release();
    }

	// Update is called once per frame
	public void Update () {

        if(!GetComponent<AudioSource>().isPlaying){
            return;
        }

        ComputeFadePan();
	
	}
    
    /// <summary>
    /// x and y are the screen position divided by half the screen size, so a position measured from
    /// the screen centre reaches ±1 at the edges. Fade uses the larger axis: with the defaults 1
    /// and 1.5, dist 1.25 gives (1.5-1.25)/0.5 = 0.5. Pan is x times 0.75, so the right edge pans
    /// to 0.75.
    /// </summary>
    protected void ComputeScreenSpaceFadePan(Vector3 pos, out float fade, out float pan, out float distSS) {

        fade = 1f;
        pan = 0f;
        distSS = 0;

        Vector3 p = FApp.World.GetScreenPosition(pos);
        float x = 2.0f*p.x/Futile.Screen.Width;
        float y = 2.0f*p.y/Futile.Screen.Height;
        distSS = Mathf.Sqrt(x*x+y*y);
        
        // Past the edge of the screen?
        float dist = Mathf.Max(Mathf.Abs(x), Mathf.Abs(y));
        fade = Mathf.Clamp((mEndFadePct-dist)/(mEndFadePct-mStartFadePct), 0f,1f);
        pan = x*0.75f;
    }

    /// <summary>
    /// Runs only for in-world helpers while a world exists. With positional-exist positions, fade
    /// and pan are averaged with weights of 1/distance, the distance floored at 0.01: positions at
    /// 0.5 and 1 weigh 2 and 1, so the nearer counts twice. That volume goes to mPositionalExist
    /// rather than this source; otherwise this object's own position is used, scaled by
    /// mBaseVolume.
    /// </summary>
    protected void ComputeFadePan() {
        if(mInWorld && FApp.World != null){
            // Find volume and pan from exists sound if needed
            float totalVol = 0;
            float totalPan = 0;
            
            if(mPositionalExist != null && mPositionalExist.Positions.Count > 0) {
                float totalWeight = 0f;
                
                for(int i = 0; i < mPositionalExist.Positions.Count; i++) {
                    float fade;
                    float pan;
                    float dist = 0.01f;
                    
                    ComputeScreenSpaceFadePan(mPositionalExist.Positions[i], out fade, out pan, out dist);
                    
                    dist = Mathf.Max(dist, 0.01f);
                    float weight = 1f/dist;
                    
                    totalVol += fade*weight;
                    totalPan += pan*weight;
                    totalWeight += weight;
                }
                
                totalVol /= totalWeight;
                totalPan /= totalWeight;
                
                mPositionalExist.SetVolume(totalVol);
                GetComponent<AudioSource>().panStereo = totalPan;
            }else {
                float dist = 0.01f;
                ComputeScreenSpaceFadePan(transform.position, out totalVol, out totalPan, out dist);
                GetComponent<AudioSource>().volume = mBaseVolume*totalVol;
                GetComponent<AudioSource>().panStereo = totalPan;
            }
        }

    }


}
