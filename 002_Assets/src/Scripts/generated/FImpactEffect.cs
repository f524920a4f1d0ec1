/*
 * Defines one named impact effect: an optional spawned object, an optional sound set and an
 * optional camera shake, all loaded from XML. The Spawn and SpawnNode methods trigger all three
 * parts together, and each part is skipped on its own when absent. The static ProcessSpawnTag
 * routines build the spawned object from either a GO tree or a prefab. They attach it to a target
 * unit's bone when possible, and otherwise add it to the world at a position.
 * ProcessImpactEffectTag lets animation tags fire a registered effect by name through
 * FImpactEffectManager.
 */
using System.Xml;
using UnityEngine;

public class FImpactEffect {

    #region Members
    protected string mName;
    protected string mSoundSet;
    protected FAnimTagSpawn mSpawn;
    protected FCameraShakeParams mCameraShake;
    #endregion

    #region Accessors
    public string Name { get { return mName; } }
    public string SoundSet { get { return mSoundSet; } }
    public FAnimTagSpawn Spawn { get { return mSpawn; } }
    #endregion

    #region Methods
    // static 

    public static FGameObjectWrapper ProcessSpawnTag(FAnimTagSpawn spawn, FUnit target, string overrideAttachBone = null)
    {
        return ProcessSpawnTag(spawn, target, Vector3.zero, Quaternion.identity, overrideAttachBone, false);
    }
    public static FGameObjectWrapper ProcessSpawnTag(FAnimTagSpawn spawn, Vector3 pos, Quaternion rotation)
    {
        return ProcessSpawnTag(spawn, null, pos, rotation, null, false);
    }
    /// <summary>
    /// Returns null when spawn is null, when the spawn is unique and the target already carries its
    /// prefab, or when neither a usable GO tree nor a prefab exists.
    /// </summary>
    protected static FGameObjectWrapper ProcessSpawnTag(FAnimTagSpawn spawn, FUnit target, Vector3 pos, Quaternion rotation, string overrideAttachBone, bool maintainWorldSpaceRotation)
    {
        if (spawn == null)
            return null;

        if (spawn.Unique && target != null && target.HasAttachment(spawn.Prefab))
            return null;

        FGameObjectWrapper go = null;
        // A GO tree is only built for a target. Without a target this falls through to the prefab
        // branch, and returns null if there is no prefab.
        if (spawn.GOTree != null && target != null)
        {
            FGOTreeInstance instance = FGOTreeManager.Build(spawn.GOTree, target);
            go = new FGameObjectWrapper(instance.Base, false, instance.BasePrefab);
            go.GO.name = target.LogName;
            go.Unit = target;
            go.AnimDef = instance.AnimDef;
        }
        else if (spawn.Prefab != null)
        {
            go = new FGameObjectWrapper(spawn.Prefab, true, spawn.Prefab);
            go.Unit = target;
        }

        if (go != null)
        {
            bool attached = false;
            if (target != null)
            {
                go.RemoveOnAnimChange = spawn.RemoveOnAnimChange;
                // An override bone replaces the spawn's SpawnAt bone; maintainWorldSpaceRotation
                // is passed through unchanged.
                if (overrideAttachBone != null)
                {
                    attached = target.AddAttachment(go, overrideAttachBone, maintainWorldSpaceRotation);
                }
                else
                {
                    attached = target.AddAttachment(go, spawn.SpawnAt, maintainWorldSpaceRotation);
                }
            }

            // Reached with no target, or when the target could not attach the object. The object
            // then goes into the world, so it still appears.
            if (!attached)
            {
                if (FApp.World != null)
                {
                    FApp.World.AddAttachment(go);
                }
                if (target != null)
                {
                    // The target's position wins over pos. The target overloads pass Vector3.zero,
                    // so pos only matters without a target.
                    go.SetPosition(target.Position);
                }
                else
                {
                    go.SetPosition(pos);
                }
                go.SetRotation(rotation);
            }
            // A negative lifespan means no timer is started. A lifespan of 0 still starts one.
            if (spawn.Lifespan >= 0f)
            {
                go.BeginLifespan(spawn.Lifespan);
            }
        }
        return go;
    }
    /// <summary>
    /// Ignores null input and effect names that are not registered, so tags pointing at missing
    /// effects fail silently.
    /// </summary>
    public static void ProcessImpactEffectTag(FAnimTagImpactEffect tag, FUnit target)
    {
        if (tag == null || target == null)
        {
            return;
        }
        FImpactEffect effect = FImpactEffectManager.GetImpactEffect(tag.ImpactEffectName);
        if (effect == null)
        {
            return;
        }
        effect.SpawnOnTarget(target);
    }

    // non-static 
    public FGameObjectWrapper SpawnAtPosition(Vector3 pos)
    {
        FGameObjectWrapper go = null;
        if (mSpawn != null)
        {
            go = ProcessSpawnTag(mSpawn, pos, Quaternion.identity);
        }
        if (FUtil.Valid(mSoundSet))
        {
            FApp.SoundManager.PlaySoundSetAtPoint(mSoundSet, pos);
        }
        if (mCameraShake != null)
        {
            mCameraShake.Apply();
        }
        return go;
    }
    /// <summary>
    /// Same as the other overload, except the rotation is applied when the object goes into the
    /// world rather than onto a bone.
    /// </summary>
    public FGameObjectWrapper SpawnAtPosition(Vector3 pos, Quaternion rotation)
    {
        FGameObjectWrapper go = null;
        if (mSpawn != null)
        {
            go = ProcessSpawnTag(mSpawn, pos, rotation);
        }
        if (FUtil.Valid(mSoundSet))
        {
            FApp.SoundManager.PlaySoundSetAtPoint(mSoundSet, pos);
        }
        if (mCameraShake != null)
        {
            mCameraShake.Apply();
        }
        return go;
    }
    /// <summary>
    /// A null target returns null before any sound or shake. The sound plays at the target's
    /// position even when the object attached to a bone.
    /// </summary>
    public FGameObjectWrapper SpawnOnTarget(FUnit target, string overrideAttachBone = null, bool maintainWorldSpaceRotation = false)
    {
        if (target == null)
        {
            return null;
        }
        FGameObjectWrapper go = null;
        if (mSpawn != null)
        {
            go = ProcessSpawnTag(mSpawn, target, Vector3.zero, Quaternion.identity, overrideAttachBone, maintainWorldSpaceRotation);
        }
        if (FUtil.Valid(mSoundSet))
        {
            FApp.SoundManager.PlaySoundSetAtPoint(mSoundSet, target.Position);
        }
        if (mCameraShake != null)
        {
            mCameraShake.Apply();
        }
		return go;
    }
    /// <summary>
    /// Attaches to the squad's first unit but plays the sound at the squad's position. When there
    /// is no unit at index 0, nothing spawns, plays or shakes.
    /// </summary>
    public FGameObjectWrapper SpawnOnTarget(FSquad squad)
    {
        if (squad == null)
        {
            return null;
        }

        FUnit unit = squad.GetUnitByIndex(0);
        if (unit == null)
        {
            return null;
        }
        FGameObjectWrapper go = null;
        if (mSpawn != null)
        {
            // The two-argument overload means no override bone and no world-space rotation.
            go = ProcessSpawnTag(mSpawn, unit);
        }

        if (FUtil.Valid(mSoundSet))
        {
            FApp.SoundManager.PlaySoundSetAtPoint(mSoundSet, squad.Position);
        }
        if (mCameraShake != null)
        {
            mCameraShake.Apply();
        }
        return go;
    }

    /// <summary>
    /// Builds a UI-style FGameObjectNode instead of a unit attachment; the GO tree is built with no
    /// target. A lifespan of 0 or more overrides the spawn's own lifespan, and the default -1
    /// defers to it. The sound plays without a position.
    /// </summary>
    public FNode SpawnNode(FNode node, float lifespan = -1)
    {
        if (mSpawn == null)
        {
            return null;
        }
        FGameObjectNode child = null;
        if (mSpawn.GOTree != null)
        {
            FGOTreeInstance instance = FGOTreeManager.Build(mSpawn.GOTree, null);
            child = new FGameObjectNode(instance.Base, false, instance.BasePrefab);
            child.AnchorX = instance.AnchorOffset.x;
            child.AnchorY = instance.AnchorOffset.y;
            child.CanonicalSizeX = instance.CanonicalSize.x;
            child.CanonicalSizeY = instance.CanonicalSize.y;
            child.CanonicalRotation = instance.CanonicalRotation;
        }
        else if (mSpawn.Prefab != null)
        {
            child = new FGameObjectNode(mSpawn.Prefab, true, mSpawn.Prefab);
        }

        if (child != null)
        {
            if (node != null)
            {
                // Sorts relative to the anchor node: for example, sortZ 10 with ZOffset 2 gives
                // 12.
                child.sortZ = node.sortZ + mSpawn.ZOffset;

                bool doSetPosition = true;
                if (mSpawn.SpawnAt != null)
                {
                    FGameObjectNode basefgo = node.FindNodeOfType<FGameObjectNode>();
                    if (basefgo != null && basefgo.GameObj != null)
                    {
                        GameObject bone = null;
                        // With a base prefab, the bone search is limited to matches from that
                        // prefab.
                        if (basefgo.BasePrefab != null)
                        {
                            bone = basefgo.GameObj.FindFirstRecursiveMatchingPrefab(mSpawn.SpawnAt, basefgo.BasePrefab);
                        }
                        else
                        {
                            bone = basefgo.GameObj.FindFirstRecursive(mSpawn.SpawnAt);
                        }
                        if (bone != null)
                        {
                            // Only x and y of the bone's world position are used.
                            child.Position = new Vector2(bone.transform.position.x, bone.transform.position.y);
                            doSetPosition = false;
                        }
                    }
                }

                // Falls back to the node's own position when there is no SpawnAt bone, no
                // game-object node, or no matching bone.
                if (doSetPosition)
                {
                    child.Position = node.Position;
                }
            }

            if (lifespan >= 0f)
            {
                child.BeginLifespan(lifespan);
            }
            else if (mSpawn.Lifespan >= 0f)
            {
                child.BeginLifespan(mSpawn.Lifespan);
            }
        }

        if (FUtil.Valid(mSoundSet))
        {
            FApp.SoundManager.PlaySoundSet(mSoundSet);
        }
        if (mCameraShake != null)
        {
            mCameraShake.Apply();
        }
        return child;
    }
    /// <summary>
    /// Child elements are matched by name. A repeated element replaces the earlier one, and unknown
    /// elements are ignored. Always returns true.
    /// </summary>
    public bool LoadXml(XmlElement root)
    {
        mName = root.GetAttrib("Name");
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement elem = node as XmlElement;
            if (node.Name == "Spawn")
            {
                mSpawn = new FAnimTagSpawn();
                mSpawn.LoadXml(elem);
            }
            else if (node.Name == "Sound")
            {
                mSoundSet = elem.GetAttrib("Name", string.Empty);
            }
            else if (node.Name == "CameraShake")
            {
                mCameraShake = new FCameraShakeParams();
                mCameraShake.LoadXml(elem);
            }
        }
        return true;
    }
    #endregion
}
