using System;
using UnityEngine;

// If this component is attached to any recursive object managed by FObjectManager,
// then it raises an event when you get the parent object from it
// or when it's released via ReleaseObject
public class FObjectManagerEventHandler : MonoBehaviour
{
    /// <summary>
    /// Raised by FObjectManager for every object in a pooled hierarchy that carries this component,
    /// not only the root.
    /// </summary>
    public delegate void EventHandler ();

    public event EventHandler GetObject;
    public event EventHandler ReleaseObject;

    public void OnGetObject()
    {
        if (GetObject != null)
        {
            GetObject();
        }
    }

    public void OnReleaseObject()
    {
        if (ReleaseObject != null)
        {
            ReleaseObject();
        }
    }
}
