/*
 * An object pool for Unity prefabs, keyed by name. Awake registers the single manager on FApp,
 * keeps it across scene loads and fills the pools from the ObjectPool XML asset. AddPrefab creates
 * instances and releases each one at once, so every pooled object starts out idle. GetObject takes
 * the most recently released instance, and ReleaseObject returns it. Pools marked KeepActive leave
 * objects active, park them far from the scene and freeze their rigidbodies. Other pools
 * deactivate their objects instead. FObjectManagerEventHandler components anywhere in an object's
 * hierarchy are told about each get and each release.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

/// <summary>
/// One pool: the prefab it copies, the idle instances, and the release and get behaviour shared by
/// all of them.
/// </summary>
public class FObjectList
{
    public GameObject Prefab;
    public bool KeepActive = false;
    public bool IsKinematic = false;
    public List<GameObject> Objects = new List<GameObject> ();
    public bool Reparent = true;

    public FObjectList(GameObject templateObject, bool keepActive, bool kinematic, bool reparent)
    {
        Prefab = templateObject;
        KeepActive = keepActive;
        IsKinematic = kinematic;
        Reparent = reparent;
    }
}

public class FObjectManager : MonoBehaviour
{
    /// <summary>
    /// PrefabIndexNames maps a name to an index in this list, and PrefabIndices maps each instance
    /// back to the same index. The two must stay in step.
    /// </summary>
    protected List<FObjectList> ObjectLists = new List<FObjectList> ();

    protected Dictionary<string, int> PrefabIndexNames = new Dictionary<string, int>();// for data load/access
    protected Dictionary<GameObject, int> PrefabIndices = new Dictionary<GameObject, int>();// for GameObject release lookup

    void Awake()
    {
        FApp.ObjectManager = this;
        // Other classes reach the pool through static methods that read FApp.ObjectManager, so
        // this must run before any of them.
        DontDestroyOnLoad(gameObject);

        XmlElement root = FUtil.LoadXmlAsset("ObjectPool");
        if (root == null) { return; }

        LoadXml(root);
    }

    public bool LoadXml(XmlElement root)
    {
        bool success = true;
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element) { continue; }

            XmlElement elem = node as XmlElement;

            string name = elem.GetAttribute("name");
            if ((name == null) || (name.Length == 0)) { continue; }

            int count = 0;
            // Entries without a name, with a count that does not parse, or with no prefab under
            // Resources/Prefabs are skipped.
            if (!FParse.TryInt(elem.GetAttribute("count"), out count, 0)) { continue; }

            GameObject templateObject = Resources.Load("Prefabs/" + name) as GameObject;
            if (templateObject == null) { continue; }

            // strip off the path part
            int lastSlashIndex = name.LastIndexOf('/');
            // Only the last path segment is used as the pool name. For example, "Fx/Spark" is
            // registered as "Spark". A name with a leading slash and no other slash keeps its
            // slash.
            if (lastSlashIndex > 0)
            {
                name = name.Substring(lastSlashIndex + 1);
            }

            bool keepActive = elem.GetAttrib("KeepActive", false);
            bool reparent = elem.GetAttrib("Reparent", true);
            AddPrefab(name, templateObject, count, keepActive, reparent);

            int autoMagnetCount = elem.GetAttrib("AutoMagnetCount", 0);
            if (autoMagnetCount > 0)
            {
                // create the auto-magnet item variation
                GameObject prefab = CreateAutoMagnetVariation(templateObject);

                // add it the same way the original variation was added
                if (prefab != null)
                {
                    // A variation is pooled under its own prefab name, and only when one is
                    // returned.
                    AddPrefab(prefab.name, prefab, autoMagnetCount, keepActive, reparent);
                }
            }
        }
        return success;
    }

    // ------------------------------------------------------------------------
    public static GameObject CreateAutoMagnetVariation(GameObject originalPrefab)
    {
        return null;
    }

    // Adds a prefab to the managed pool set...returns the index but really the name can be used to
    // do lookups as well with name being case sensitive
    // ------------------------------------------------------------------------
    public static int AddPrefab(string name, GameObject templateObject, int count, bool keepActive, bool reparent)
    {
        int index = -1;
        // A name that is already registered reuses its index and only adds more instances. The
        // prefab, KeepActive and Reparent settings from the first registration stay in place.
        if (!FApp.ObjectManager.PrefabIndexNames.TryGetValue(name, out index))
        {
            index = FApp.ObjectManager.ObjectLists.Count;
            FApp.ObjectManager.PrefabIndexNames.Add(name, index);

            bool kinematic = false;
            Rigidbody rigidbody = templateObject.transform.GetComponent<Rigidbody>();
            if(rigidbody != null && rigidbody.isKinematic)
            {
                kinematic = true;
            }
            
            FApp.ObjectManager.ObjectLists.Add(new FObjectList(templateObject, keepActive, kinematic, reparent));
        }

        for (int i = 0; i < count; ++i)
        {
            GameObject obj = GameObject.Instantiate(templateObject) as GameObject;
            // Each instance is recorded before it is released, because ReleaseObject rejects
            // objects it cannot find in PrefabIndices.
            FApp.ObjectManager.PrefabIndices.Add(obj, index);
            
            // place it in the scene so the initialization code is called
            obj.transform.parent = FApp.ObjectManager.transform;
            ReleaseObject(obj);
        }

        return index;
    }

    // ------------------------------------------------------------------------
    public static GameObject GetObject(string name, bool growPoolIfNeeded = false, Vector3? position = null)
    {
        int index = -1;
        if (FApp.ObjectManager == null || !FApp.ObjectManager.PrefabIndexNames.TryGetValue(name, out index))
        {
            return null;
        }

        FObjectList olist = FApp.ObjectManager.ObjectLists[index];
        // The last idle object is taken, so the most recently released one comes back first. When
        // the pool is empty and growth is allowed, one instance is added; it is then the only
        // entry, at index 0.
        int olCount = olist.Objects.Count - 1;
        if (olCount < 0)
        {
            if (!growPoolIfNeeded)
            {
                return null;
            }
            AddPrefab(name, FApp.ObjectManager.ObjectLists[index].Prefab, 1, olist.KeepActive, olist.Reparent);
            olCount = 0;
        }

        GameObject obj = FApp.ObjectManager.ObjectLists[index].Objects[olCount];
        FApp.ObjectManager.ObjectLists[index].Objects.RemoveAt(olCount);
        if (!olist.KeepActive)
        {
            if (olist.Reparent)
            {
                obj.transform.parent = null;// make sure this isn't parented and sitting at 0,0,0
            }
            if (position.HasValue)
            {
                obj.transform.position = position.Value;
            }
            // Objects from non-KeepActive pools are inactive while idle, so they are activated on
            // the way out.
            obj.SetActive(true);
        }
        else
        {
            if (olist.Reparent)
            {
                obj.transform.parent = null;// make sure this isn't parented and sitting at 0,0,0
            }
            if (position.HasValue)
            {
                obj.transform.position = position.Value;
            }
            Rigidbody rigidbody = obj.transform.GetComponent<Rigidbody>();
            if(rigidbody != null)
            {
                // KeepActive objects are frozen while idle, so physics is turned back on here.
                rigidbody.isKinematic = false;
            }
        }
        RecursiveNotifyGet(obj);
        return obj;
    }

    // ------------------------------------------------------------------------
    public static bool ReleaseObject(GameObject o)
    {
        int index = -1;
        // Objects that the pool did not create are refused and returned as false.
        if (FApp.ObjectManager == null || !FApp.ObjectManager.PrefabIndices.TryGetValue(o, out index))
        {
            return false;
        }
        // Handlers are told before the object is deactivated or moved.
        RecursiveNotifyRelease(o);

        FObjectList olist = FApp.ObjectManager.ObjectLists[index];

        if (!olist.KeepActive)
        {
            o.SetActive(false);
            if (olist.Reparent)
            {
                // get it out of the scene graph if it's not going to be reused immediately
                o.transform.parent = FApp.ObjectManager.transform;
            }
        }
        else
        {
            // off into the ether...we'll find it later...
            o.transform.position = new Vector3(-1000 + (2 * index), -1000 + (2 * olist.Objects.Count), 0);

            Rigidbody rigidbody = o.transform.GetComponent<Rigidbody>();
            if ((rigidbody != null) && !rigidbody.isKinematic)
            {
                rigidbody.velocity = Vector3.zero;
                rigidbody.angularVelocity = Vector3.zero;
                // The rigidbody is frozen and put to sleep so the parked object does not drift or
                // collide while idle.
                rigidbody.isKinematic = true;
                rigidbody.Sleep();
            }
            if (olist.Reparent)
            {
                // get it out of the scene graph if it's not going to be reused immediately
                o.transform.parent = FApp.ObjectManager.transform;
            }
        }

        // Reset materials
        o.ResetMaterialsRecursive(olist.Prefab);

        // put it back in the pool
        olist.Objects.Add(o);
        return true;
    }

    // ------------------------------------------------------------------------
    public static void RecursiveNotifyGet(GameObject o)
    {
        // Handlers are notified on this object first and then on each child, going down the
        // hierarchy.
        FObjectManagerEventHandler oe = o.GetComponent<FObjectManagerEventHandler>();
        if (oe != null)
        {
            oe.OnGetObject();
        }
        foreach (Transform child in o.transform)
        {
            RecursiveNotifyGet(child.gameObject);
        }
    }

    // ------------------------------------------------------------------------
    public static void RecursiveNotifyRelease(GameObject o)
    {
        FObjectManagerEventHandler oe = o.GetComponent<FObjectManagerEventHandler>();
        if (oe != null)
        {
            oe.OnReleaseObject();
        }
        foreach (Transform child in o.transform)
        {
            RecursiveNotifyRelease(child.gameObject);
        }
    }

    // This just ensures that an object you're attempting to observe Get/Release on as a component at hand
    public static FObjectManagerEventHandler GetEventHandler(GameObject target)
    {
        // Returns the existing handler, or adds one, so callers can subscribe to get and release
        // events without checking first.
        FObjectManagerEventHandler oe = target.GetComponent<FObjectManagerEventHandler>();
        if (oe != null)
        {
            return oe;
        }

        oe = target.AddComponent<FObjectManagerEventHandler>();
        return oe;
    }

    public static GameObject Spawn(
        string name,
        Vector3 position,
        bool playParticles = true,
        string soundSet = null)
    {
        // The pool is not grown here, so this returns null when no idle object is left.
        GameObject obj = GetObject(name);

        if(obj == null)
        {
            return null;
        }

        obj.transform.position = position;

        // Play FX on new object not the one in manager
        if(playParticles)
        {
            obj.PlayParticleSystemsAndTrailsRecursive();
        }

        FApp.SoundManager.PlaySoundSetAtPoint(soundSet, position, 1, 1, false, true);

        return obj;
    }
}
