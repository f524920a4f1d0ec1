/*
 * Defers GameObject destruction and IDelayedDispose calls to the Unity main thread: the static
 * Request methods may be called from any thread and append under a lock, and the single
 * component's Update drains both lists each frame. Init creates that component on a persistent
 * object only in play mode; its Awake records the main thread id used by IsMainThread.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Threading;

public class FDelayedDestroyQueue : MonoBehaviour
{
    protected static bool mInitialized = false;
	protected static int mMainThreadID;

    protected static List<GameObject> mQueue = new List<GameObject>();
    protected static List<IDelayedDispose> mDisposeQueue = new List<IDelayedDispose>();

    public FDelayedDestroyQueue()
    {
    }

    public static void Init()
    {
        if (Application.isPlaying)
        {
            GameObject DelayedDestroyQueueGO = new GameObject("zDelayedDestroyQueue");

            DontDestroyOnLoad(DelayedDestroyQueueGO);
            DelayedDestroyQueueGO.AddComponent<FDelayedDestroyQueue>();
        }
    }

    public void Awake()
    {
		mMainThreadID = Thread.CurrentThread.ManagedThreadId;
		mInitialized = true;
    }

    /// <summary>
    /// Each list is destroyed or disposed in request order, then cleared while still locked, so
    /// adds made meanwhile wait for the lock and are handled next frame.
    /// </summary>
    public void Update()
    {
        lock (mQueue)
        {
            for (int i = 0; i < mQueue.Count; ++i)
            {
                UnityEngine.Object.Destroy(mQueue[i]);
            }

            mQueue.Clear();
        }

        lock (mDisposeQueue)
        {
            for (int i = 0; i < mDisposeQueue.Count; ++i)
            {
                mDisposeQueue[i].DelayedDispose();
            }

            mDisposeQueue.Clear();
        }
    }

	/// <summary>
	/// Throws until Awake has run, since the main thread id is unknown before then.
	/// </summary>
	public static bool IsMainThread()
	{
		if (!mInitialized)
		{
			throw new System.InvalidOperationException("FDelayedDestroyQueue not yet initialized");
		}

		if (Thread.CurrentThread.ManagedThreadId == mMainThreadID)
		{
			return true;
		}

		return false;
	}
	
    public static void RequestDestroy(GameObject obj, bool alwaysDelay = false)
    {
        lock (mQueue)
        {
            mQueue.Add(obj);
        }
    }

    public static void RequestDelayedDispose(IDelayedDispose obj, bool alwaysDelay = false)
    {
        lock (mDisposeQueue)
        {
            mDisposeQueue.Add(obj);
        }
    }
}
