/*
 * Waits for the end of the frame, then, if the target still exists and its Animation component is
 * missing or idle, plays the named animation once through PlayAnimRecursive.
 */
using System.Collections;
using UnityEngine;

public partial class FGOTreeManager
{
    #region Awesome Animation Coro

    IEnumerator KeepPlayingAnimationUntilClosed(GameObject target, string anim)
    {
        yield return new WaitForEndOfFrame();
        if (target != null)
        {
            Animation baseAnim = target.GetComponent<Animation>();
            if (baseAnim == null || !baseAnim.isPlaying)
            {
                float startTime = 0f;
                target.PlayAnimRecursive(anim, out startTime);
            }
        }
    }
    #endregion
}
