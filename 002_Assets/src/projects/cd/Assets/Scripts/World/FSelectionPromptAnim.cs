/*
 * InitScale starts a size pulse, and Update drives it every frame through the Projector on the
 * same object. Cleanup stops the pulse and leaves the last size in place.
 */
using UnityEngine;

// Pulses the selection prompt projector on a squad between a small and a large size until cleaned up.
public class FSelectionPromptAnim : MonoBehaviour
{
    public static float cPulseDuration = 0.8f;

    protected float mMinSize = 1f;
    protected float mMaxSize = 1f;
    protected float mTimer = 0;
    protected bool mRunning = false;

    public void InitScale(float minSize, float maxSize)
    {
        mMinSize = minSize;
        mMaxSize = maxSize;
        mTimer = 0;
        mRunning = true;
        ApplySize(mMinSize);
    }

    public void Cleanup()
    {
        mRunning = false;
        mTimer = 0;
    }

    void Update()
    {
        if (!mRunning)
            return;

        mTimer += Time.deltaTime;
        // Makes a triangle wave: t climbs from 0 to 1 over 0.8 s and falls back over the next 0.8
        // s. At 1.2 s, 1.5 % 2 = 1.5 and t is 2 - 1.5 = 0.5.
        float t = (mTimer / cPulseDuration) % 2f;
        if (t > 1f)
            t = 2f - t;
        ApplySize(Mathf.Lerp(mMinSize, mMaxSize, t));
    }

    protected void ApplySize(float size)
    {
        Projector projector = GetComponent<Projector>();
        if (projector != null)
            projector.orthographicSize = size;
    }
}
