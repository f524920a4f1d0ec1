/*
 * Component that destroys every object registered with it when it is itself destroyed; the HashSet
 * ignores repeat adds, and RemoveCleanupObject spares an object from that.
 */
using System.Collections.Generic;
using UnityEngine;

public class FCleanupHelper : MonoBehaviour
{
    protected HashSet<Object> mCleanupObjects = new HashSet<Object>();

    public FCleanupHelper()
    {
    }

    public void AddCleanupObject(Object obj)
    {
        mCleanupObjects.Add(obj);
    }

    public void RemoveCleanupObject(Object obj)
    {
        mCleanupObjects.Remove(obj);
    }

    public void OnDestroy()
    {
        foreach (Object obj in mCleanupObjects)
        {
            Object.Destroy(obj);
        }

        mCleanupObjects.Clear();
    }
}
