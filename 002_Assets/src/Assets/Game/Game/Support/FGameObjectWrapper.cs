/*
 * Wraps a Unity GameObject, used as given or cloned, together with its animation definition and
 * the unit or world it is attached to. Teardown is deferred: Dispose, or the finalizer if Dispose
 * was never called, queues the wrapper on FDelayedDestroyQueue, and DelayedDispose does the actual
 * detach and destroy. Animation playback goes through an FAnimRunner component added on first use,
 * while Animator parameters are set on every Animator in the object's hierarchy. BeginLifespan
 * schedules Dispose after a delay through the shared coroutine host.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FGameObjectWrapper : IDelayedDispose
{
    #region Constructors

    public FGameObjectWrapper() {}

    public FGameObjectWrapper(string prefabName) : this()
    {
        // Resources.Load returns null when nothing exists at that path, and the cast gives null
        // for a non-GameObject asset; the wrapped object is always a fresh clone of the loaded
        // prefab.
        mBasePrefab = Resources.Load(prefabName) as GameObject;
        SetGameObject(mBasePrefab, true);
    }

    // useful when we already have a game object created
    public FGameObjectWrapper(GameObject gameObj, bool clone = false, GameObject basePrefab = null) : this()
    {
        // basePrefab is only stored for reference; the wrapped object comes from gameObj, cloned
        // only when clone is true.
        SetGameObject(gameObj, clone);
        // for references purposes if we created the game object by cloning a prefab
        mBasePrefab = basePrefab;
    }

    #endregion

    #region Properties

    public FAnimDef AnimDef { get { return mAnimDef; } set { mAnimDef = value; } }
    public GameObject GO { get { return mGameObject; } }
    public GameObject BasePrefab { get { return mBasePrefab; } }
    public FUnit Unit { get { return mUnit; } set { mUnit = value; } }
    public bool AttachedToWorld { get { return mAttachedToWorld; } set { mAttachedToWorld = value; } }
    public bool RemoveOnAnimChange { get { return mRemoveOnAnimChange; } set { mRemoveOnAnimChange = value; } }

    #endregion

    #region Protected Variables

    protected GameObject mGameObject;
    protected GameObject mBasePrefab;
    protected FAnimDef mAnimDef;
    protected FUnit mUnit;
    protected bool mAttachedToWorld;
    protected bool mRemoveOnAnimChange = true;

    #endregion

    #region Destructor - Dispose Pattern

    /// <summary>
    /// Safety net for wrappers never disposed: it queues the same deferred teardown that Dispose
    /// does.
    /// </summary>
    ~FGameObjectWrapper()
    {
        InternalDispose();
    }

    public void SetGameObject(GameObject gameObj, bool clone = false)
    {
        if (clone)
        {
            mGameObject = GameObject.Instantiate(gameObj);
        }
        else
        {
            mGameObject = gameObj;
        }
    }

    public void Dispose()
    {
        InternalDispose();
        // Suppressing finalization after queueing keeps the finalizer from queueing the wrapper a
        // second time.
        System.GC.SuppressFinalize(this);
    }

    protected void InternalDispose()
    {
        FDelayedDestroyQueue.RequestDelayedDispose(this);
    }

    public virtual void DelayedDispose()
    {
        // A wrapper is detached from the world when flagged as attached to it, otherwise from its
        // unit, never both; the GameObject is destroyed and the field cleared either way, so
        // GetStringDetails then returns an empty string.
        if (AttachedToWorld && FApp.World != null)
        {
            FApp.World.RemoveAttachment(this);
        }
        else if (Unit != null)
        {
            Unit.RemoveAttachment(this, false);
        }
        GameObject.Destroy(mGameObject);
        mGameObject = null;
    }

    #endregion

    #region Animation

    public float GetAnimLength(string name, bool recursive)
    {
        return mGameObject.GetAnimLength(name);
    }

    public void SetAnimSpeed(float speed, bool recursive)
    {
        mGameObject.SetAnimSpeed(speed);
    }

    public FAnimState PlayAnimType(int animType, int optionalAnimEntryIndex, float animSpeed, int actionID, bool recursive, IAnimTagResponder responder)
    {
        // Returns null when no animation definition is set.
        if (mAnimDef == null)
        {
            return null;
        }
        FAnimRunner animRun = mGameObject.GetComponent<FAnimRunner>();
        // The runner is added once and takes the AnimDef only at that moment, so a later AnimDef
        // change does not reach an existing runner; the tag responder, by contrast, is replaced on
        // every call.
        if (animRun == null)
        {
            animRun = mGameObject.AddComponent<FAnimRunner>();
            animRun.AnimDef = mAnimDef;
        }
        animRun.TagResponder = responder;
        return animRun.PlayAnim(animType, optionalAnimEntryIndex, animSpeed, actionID, recursive);
    }

    public void SetAnimatorBool(string paramName, bool paramValue, bool recursive = true)
    {
        // GetComponentsInChildren includes the object itself and, by default, only active
        // children, so inactive Animators keep their old values.
        Animator[] animators = mGameObject.GetComponentsInChildren<Animator>();
        for (int i = 0; i < animators.Length; i++)
        {
            animators[i].SetBool(paramName, paramValue);
        }
    }

    public void SetAnimatorFloat(string paramName, float paramValue, bool recursive = true)
    {
        Animator[] animators = mGameObject.GetComponentsInChildren<Animator>();
        for (int i = 0; i < animators.Length; i++)
        {
            animators[i].SetFloat(paramName, paramValue);
        }
    }

    public void SetAnimatorInt(string paramName, int paramValue, bool recursive = true)
    {
        Animator[] animators = mGameObject.GetComponentsInChildren<Animator>();
        for (int i = 0; i < animators.Length; i++)
        {
            animators[i].SetInteger(paramName, paramValue);
        }
    }

    #endregion

    #region Transform

    public void SetPosition(Vector3 p)
    {
        mGameObject.transform.position = p;
    }

    public void SetRotation(Quaternion q)
    {
        mGameObject.transform.rotation = q;
    }

    public bool SetChildRotation(Quaternion q, string childPath)
    {
        // Find takes a slash-separated path relative to this object's transform, and the rotation
        // set is in world space.
        Transform child = mGameObject.transform.Find(childPath);
        if (child == null)
        {
            return false;
        }
        child.rotation = q;
        return true;
    }

    #endregion

    #region Accessors

    public string GetStringDetails()
    {
        if (mGameObject == null)
        {
            return string.Empty;
        }
        return mGameObject.name;
    }

    public int GetCurrentAnimTypeID()
    {
        // PlayAnimType adds the runner on first use, so before that this returns -1.
        FAnimRunner animRun = mGameObject.GetComponent<FAnimRunner>();
        if (animRun == null)
        {
            return -1;
        }
        return animRun.GetCurrentAnimTypeID();
    }

    public int GetCurrentAnimActionID()
    {
        FAnimRunner animRun = mGameObject.GetComponent<FAnimRunner>();
        if (animRun == null)
        {
            return -1;
        }
        return animRun.GetCurrentAnimActionID();
    }

    public void SetCurrentAnimActionID(int actionID)
    {
        FAnimRunner animRun = mGameObject.GetComponent<FAnimRunner>();
        if (animRun != null)
        {
            animRun.SetCurrentAnimActionID(actionID);
        }
    }

    public float GetCurrentAnimaitonDuration()
    {
        FAnimRunner animRun = mGameObject.GetComponent<FAnimRunner>();
        // Reports zero duration when no runner exists.
        if (animRun == null)
        {
            return 0f;
        }
        return animRun.GetCurrentAnimDuration();
    }

    #endregion

    #region Lifespan Functions

    public void BeginLifespan(float timeInSeconds)
    {
        // Negative times leave the object alive; zero or more waits that many seconds on the
        // shared coroutine host, then calls Dispose.
        if (timeInSeconds < 0f)
        {
            return;
        }
        FGameUtil.StartCoroutine(DoLifespan(timeInSeconds));
    }

    protected IEnumerator DoLifespan(float timeInSeconds)
    {
        yield return new WaitForSeconds(timeInSeconds);
        Dispose();
    }

    public void FadeParticleSystems(float duration)
    {
        if (mGameObject == null)
        {
            return;
        }
        mGameObject.FadeParticleSystems(duration);
    }
    #endregion
}
