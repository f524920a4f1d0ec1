/*
 * Static coroutine helpers hosted on the FPluginRelay singleton, so code outside a MonoBehaviour
 * can start coroutines, used to run an action after a delay in seconds or at the end of the
 * current frame.
 */
using System.Collections;
using UnityEngine;
using ValviLix;

public class FGameUtil
{
    public FGameUtil() {}

    public static Coroutine StartCoroutine(IEnumerator routine)
    {
        return FPluginRelay.Instance.StartCoroutine(routine);
    }

    public static void DelayExecute(float delaySeconds, System.Action function)
    {
        StartCoroutine(DoDelayExecute(delaySeconds, function));
    }

    public static IEnumerator DoDelayExecute(float delaySeconds, System.Action function)
    {
        yield return new WaitForSeconds(delaySeconds);
        function();
    }

    public static void ExecuteAtEndOfFrame(System.Action function)
    {
        StartCoroutine(DoExecuteAtEndOfFrame(function));
    }

    public static IEnumerator DoExecuteAtEndOfFrame(System.Action function)
    {
        yield return new WaitForEndOfFrame();
        function();
    }
}
