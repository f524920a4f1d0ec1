/*
 * Static extension methods on GameObject that act on a whole hierarchy: particle systems, lights,
 * legacy Animation clips, renderer materials, layers, attachments and name lookups. Most methods
 * handle the object they are called on and then recurse through transform.GetChild for each child,
 * so the effect reaches every descendant, active or not. The recursion runs either parent-first or
 * children-first depending on the method, which decides which object a search returns. The only
 * state shared between calls is the static particle buffer. The attachment helpers combine the
 * name searches below with cloning and skeleton remapping.
 */
using UnityEngine;
using System.Collections.Generic;

public static class FGameObjectExtensions
{
    /// <summary>
    /// Sets the size of the shared particle buffer, so one capping pass in
    /// StopParticleSystemsAndTrailsRecursive can read back and rewrite at most this many particles
    /// per system.
    /// </summary>
    public const int cParticleLifetimeMaxCount = 500;
    /// <summary>
    /// One static buffer reused by every call, so nothing is allocated per stop. Its contents are
    /// only meaningful between the GetParticles and SetParticles calls of a single system.
    /// </summary>
    public static ParticleSystem.Particle[] sParticleTemp = new ParticleSystem.Particle[cParticleLifetimeMaxCount];

    public static GameObject GetParentGameObject(this GameObject obj)
    {
        // A root object has no parent transform, so null is returned instead of dereferencing it.
        if (obj.transform.parent == null)
        {
            return null;
        }
        return obj.transform.parent.gameObject;
    }

    public static bool HasAncestor(this GameObject obj, GameObject ancestor)
    {
        // The walk starts at the parent, so an object is never its own ancestor. HasAncestor(x, x)
        // is false unless x somehow appears higher in its own chain.
        GameObject objParent = obj.GetParentGameObject();
        // Climbs one level per pass until GetParentGameObject returns null at the root. The cost
        // is therefore the depth of the object.
        while (objParent != null)
        {
            if (objParent == ancestor)
            {
                return true;
            }
            objParent = objParent.GetParentGameObject();
        }
        return false;
    }

    public static void PlayParticleSystemsAndTrailsRecursive(this GameObject obj)
    {
        ParticleSystem particleSystem = obj.GetComponent<ParticleSystem>();
        if (particleSystem != null)
        {
            particleSystem.Simulate(0.005f, true); // Send a very small dt, because 0 is interpreted as end-of-time.
            // Play(true) also plays child systems. Because the recursion below visits those
            // children too, a nested system can be started more than once, but it ends up playing
            // either way.
            particleSystem.Play(true);
        }
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            PlayParticleSystemsAndTrailsRecursive(child);
        }
    }

    /// <summary>
    /// A negative capParticleLifetime, which is the default, only stops emission and leaves live
    /// particles untouched. Zero or more also rewrites the lifetime of every particle already
    /// alive.
    /// </summary>
    public static void StopParticleSystemsAndTrailsRecursive(this GameObject obj, float capParticleLifetime = -1f)
    {
        ParticleSystem particleSystem = obj.GetComponent<ParticleSystem>();
        if (particleSystem != null)
        {
            particleSystem.Stop();
            // The particleCount check skips the read-back for systems that are already empty.
            if (capParticleLifetime >= 0f && particleSystem.particleCount > 0)
            {
                // GetParticles fills at most the buffer length, 500, and returns the count it
                // wrote. Only that many particles are rewritten and written back.
                int numParticles = particleSystem.GetParticles(sParticleTemp);
                for (int i = 0; i < numParticles; i++)
                {
                    // This is an assignment, not a clamp. A cap of 2 on a particle whose value is
                    // 0.5 raises it to 2, so the cap only shortens particles whose value is above
                    // it.
                    sParticleTemp[i].lifetime = capParticleLifetime;
                }
                particleSystem.SetParticles(sParticleTemp, numParticles);
            }
        }
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            // The same cap is passed down, so every system in the subtree is stopped and capped
            // the same way.
            StopParticleSystemsAndTrailsRecursive(child, capParticleLifetime);
        }
    }
    
    public static void ResetParticleSystemsRecursive(this GameObject obj)
    {
        // Unlike the play and stop helpers, this one tolerates a null root.
        if (obj == null) return;
        ParticleSystem particleSystem = obj.GetComponent<ParticleSystem>();
        // Only systems that are already playing are restarted. Stopped systems stay stopped rather
        // than being started by a reset.
        if (particleSystem && particleSystem.isPlaying)
        {
            particleSystem.Stop();
            particleSystem.Play(true);
        }
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            ResetParticleSystemsRecursive(child);
        }
    }

    public static void FadeParticleSystems(this GameObject obj, float duration)
    {
        // If a fader is already present, the call does nothing at all, so the first fade's
        // duration wins. Calling again with a new duration does not update it.
        if (obj == null || obj.GetComponent<FParticleFader>() != null) return;
        FParticleFader fader = obj.AddComponent<FParticleFader>();
        fader.Duration = duration;
    }
    
    #region Light Extensions.
    public static void StopLightAnimationsRecursive(this GameObject obj)
    {
        // The Animation is stopped only on objects that also carry a Light. Animations on objects
        // without a Light are left running.
        Light light = obj.GetComponent<Light>();
        if (light != null)
        {
            Animation anim = obj.GetComponent<Animation>();
            if (anim != null)
            {
                anim.Stop();
            }
        }
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            StopLightAnimationsRecursive(child);
        }
    }

    public static void FadeLightRecursive(this GameObject obj, float ratio)
    {
        Light light = obj.GetComponent<Light>();
        if (light != null)
        {
            // The scaling multiplies, so repeated calls compound. Two calls with ratio 0.5 leave
            // 0.25 of the starting intensity, and a ratio of 0 cannot be undone by a later call.
            light.intensity *= ratio;
        }
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            FadeLightRecursive(child, ratio);
        }
    }
    #endregion

    #region Animation Extensions.
    /// <summary>
    /// Returns true when there is nothing to wait for: no Animation component, no clip of that
    /// name, or a disabled state. Callers polling this to wait on a clip therefore stop waiting at
    /// once if the clip is missing.
    /// </summary>
    public static bool HasAnimEnded(this GameObject obj, string animName, float endTolerance = 0.01f)
    {
        if (obj.GetComponent<Animation>() == null)
        {
            return true;
        }
        AnimationState animState = obj.GetComponent<Animation>()[animName];
        if (animState == null)
        {
            return true;
        }
        if (!animState.enabled)
        {
            return true;
        }
        // The tolerance lets the end be detected a little early. With the default 0.01, a
        // normalizedTime of 0.995 gives 1.005, which counts as ended.
        if (animState.normalizedTime + endTolerance >= 1f)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the longest scaled clip length in the subtree, so a caller can wait for every part
    /// to finish. The out value comes from the root object alone; each child's value is read into a
    /// local and dropped.
    /// </summary>
    public static float PlayAnimRecursive(this GameObject gameObj, string animName, out float lastAnimTime, float speed = 1f, bool crossfade = true)
    {
        // Top-down: Parent first, then children.
        float animLength = gameObj.PlayAnim(animName, out lastAnimTime, speed, crossfade);
        for (int i = 0; i < gameObj.transform.childCount; i++)
        {
            GameObject child = gameObj.transform.GetChild(i).gameObject;
            float childLastAnimTime = 0;
            float childAnimLength = child.PlayAnimRecursive(animName, out childLastAnimTime, speed, crossfade);
            // This takes the maximum rather than a sum, since all objects play at once. A parent
            // of 1.0s with children of 0.5s and 1.5s returns 1.5.
            if (childAnimLength > animLength)
            {
                animLength = childAnimLength;
            }
        }
        return animLength;
    }

    /// <summary>
    /// Returns the clip length divided by speed, or 0 when any piece is missing (object, name,
    /// component or state). A return of 0 therefore means either nothing played or a clip of zero
    /// length. A speed of 0 gives infinity rather than an exception.
    /// </summary>
    public static float PlayAnim(this GameObject gameObj, string animName, out float lastUpdateAnimTime, float speed = 1f, bool crossfade = true)
    {
        lastUpdateAnimTime = 0f;
        if (gameObj == null)
        {
            return 0;
        }
        if (animName == null || animName.Length <= 0)
        {
            return 0;
        }
        Animation anim = gameObj.GetComponent<Animation>();
        if (anim == null)
        {
            return 0;
        }
        float fadeTime = 0.2f; // Blend animations: Seek this with the next animation to look seamless; NOT ALWAYS THE CASE!
        AnimationState animState = anim[animName];
        if (animState == null)
        {
            return 0;
        }

        // Prepare for the animation.
        if (animState.enabled)
        {
            // A state that is already enabled is rewound to 0 so the clip restarts, unless it
            // loops or ping-pongs.
            if ((animState.wrapMode != WrapMode.Loop) && (animState.wrapMode != WrapMode.PingPong)) // Loop/PingPong should not be restarted, so the next animation is colinear in time to this.
            {
                animState.time = 0;
            }
        }
        // This is read after any rewind, so a restarted clip reports 0. A looping clip at time 5.5
        // with length 2 reports 1.5.
        lastUpdateAnimTime = animState.time % animState.length;
        float animLength = animState.length / speed;
        // A crossfade is only used when something is already playing; otherwise there is nothing
        // to blend from, so Play starts the clip directly.
        if (crossfade && anim.isPlaying)
        {
            // The fade is capped at half the scaled clip length, so a short clip is not spent
            // entirely in the blend. A 2s clip at speed 2 keeps the 0.2s fade (cap 0.5). A 0.3s
            // clip at speed 1 caps it at 0.15.
            float maxFadeTime = 0.5f * animState.length / speed;
            if (maxFadeTime < fadeTime)
            {
                fadeTime = maxFadeTime;
            }
            anim.CrossFade(animName, fadeTime);
        }
        else
        {
            anim.Play(animName);
        }
        // The speed is written only when it differs from the current one by more than
        // FUtil.Epsilon. It is applied after Play or CrossFade, so it affects the clip from this
        // frame on.
        if (Mathf.Abs(speed - animState.speed) > FUtil.Epsilon)
        {
            animState.speed = speed;
        }

        return animLength;
    }

    public static float GetAnimLength(this GameObject gameObj, string animName, float speed = 1f)
    {
        if (gameObj == null)
        {
            return 0;
        }
        if (animName == null || animName.Length <= 0)
        {
            return 0;
        }
        Animation anim = gameObj.GetComponent<Animation>();
        if (anim == null)
        {
            return 0;
        }
        AnimationState animState = anim[animName];
        if (animState == null)
        {
            return 0;
        }
        // This uses the same scaling as PlayAnim, so a caller can predict a duration without
        // starting the clip. For example, a 3s clip at speed 1.5 gives 2.
        float animLength = animState.length / speed;
        return animLength;
    }

    /// <summary>
    /// Sets speed parent-first down the subtree. With updateUVAnims, each SetAnimSpeed call already
    /// walks its own whole subtree, so descendants receive the same UV speed once per ancestor; the
    /// final value is the same.
    /// </summary>
    public static void SetAnimSpeedRecursive(this GameObject gameObj, float speed, bool updateUVAnims = false)
    {
        gameObj.SetAnimSpeed(speed, updateUVAnims);
        for (int i = 0; i < gameObj.transform.childCount; i++)
        {
            GameObject child = gameObj.transform.GetChild(i).gameObject;
            child.SetAnimSpeedRecursive(speed, updateUVAnims);
        }
    }

    public static void SetAnimSpeed(this GameObject gameObj, float speed, bool updateUVAnims = false)
    {
        if (gameObj.GetComponent<Animation>() != null)
        {
            // Every state in the component is changed, not just the one playing, so clips started
            // later also run at this speed.
            foreach (AnimationState state in gameObj.GetComponent<Animation>()) // Iterating over all animations within this particular Animation Component.
            {
                state.speed = speed;
            }
        }
        if (updateUVAnims)
        {
            // The UV animators are reached through ApplyFunctionRecursive, so this covers all
            // descendants even when called from the non-recursive SetAnimSpeed.
            gameObj.ApplyFunctionRecursive(go =>
            {
                FAnimateUVOffset anim = go.GetComponent<FAnimateUVOffset>();
                if (anim != null)
                {
                    anim.AnimSpeed = speed;
                }
            });
        }
    }

    public static void SetAnimNormalizedTime(this GameObject gameObj, string animName, float normalizedAnimTime)
    {
        if (gameObj == null)
        {
            return;
        }
        if (animName == null || animName.Length <= 0)
        {
            return;
        }
        Animation anim = gameObj.GetComponent<Animation>();
        if (anim == null)
        {
            return;
        }
        AnimationState animState = anim[animName];
        if (animState == null)
        {
            return;
        }
        // The normalized time is set without playing or sampling. The pose only changes once the
        // animation updates, or after PrimeAnimation samples it.
        animState.normalizedTime = normalizedAnimTime;
    }

    public static void PrimeAnimation(this GameObject gameObj)
    {
        // GetComponents covers the case of several Animation components on one object. Only this
        // object is handled, not its children.
        foreach (Animation anim in gameObj.GetComponents<Animation>())
        {
            anim.Sample();
        }
    }
    #endregion

    #region Find Child GameObject Extensions.
    public static GameObject FindFirstChild(this GameObject parent, string name)
    {
        // Transform.Find matches direct children by name, or a slash-separated path below this
        // object. It does not search deeper descendants by bare name.
        Transform t = parent.transform.Find(name);
        if (t == null)
        {
            return null;
        }
        else
        {
            return t.gameObject;
        }
    }

    /// <summary>
    /// This is a depth-first search that never tests the root itself. Each child is checked before
    /// its subtree, but a whole earlier subtree is searched before a later sibling. If child A
    /// contains X and a later sibling is also named X, the X under A is returned.
    /// </summary>
    public static GameObject FindFirstRecursive(this GameObject parent, string name)
    {
        for (int i = 0; i < parent.transform.childCount; ++i)
        {
            GameObject child = parent.transform.GetChild(i).gameObject;
            if (child.name == name)
            {
                return child;
            }
            GameObject result = child.FindFirstRecursive(name);
            if (result != null)
            {
                return result;
            }
        }
        return null;
    }

    public static GameObject FindFirstRecursiveMatchingPrefab(this GameObject parent, string name, GameObject prefab)
    {
        for (int i = 0; i < parent.transform.childCount; ++i)
        {
            GameObject child = parent.transform.GetChild(i).gameObject;
            // The prefab is walked alongside the instance. A child is considered only if the
            // matching prefab node has a direct child of the same name, so objects added at
            // runtime, and everything under them, are skipped.
            GameObject childPrefab = prefab.FindFirstChild(child.name);
            if (childPrefab == null)
            {
                continue;
            }
            if (child.name == name)
            {
                return child;
            }
            GameObject result = child.FindFirstRecursiveMatchingPrefab(name, childPrefab);
            if (result != null)
            {
                return result;
            }
        }
        return null;
    }
    #endregion

    #region Material Extensions.
    /// <summary>
    /// The prefab must mirror the instance's child indices at every level. It also needs a Renderer
    /// wherever the instance has one, because GetChild(i) and prefabRenderer are used without
    /// checks.
    /// </summary>
    public static void ResetMaterialsRecursive(this GameObject obj, GameObject prefab)
    {
        Renderer renderer = obj.GetComponent<Renderer>();
        if (renderer != null)
        {
            Renderer prefabRenderer = prefab.GetComponent<Renderer>();
            // The prefab's shared materials are assigned to the instance's materials, which
            // discards any per-instance edits made through the helpers below.
            renderer.materials = prefabRenderer.sharedMaterials;
        }
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            GameObject prefabChild = prefab.transform.GetChild(i).gameObject;
            child.ResetMaterialsRecursive(prefabChild);
        }
    }

    // NOTE: Warning: This is "in-place"! Each Material is actually changed, not replaced with a new Material.
    // Convenient for glow that doesn't influence objects behind it (the new objects will never Pass an existing fragment (which already Passed the depth test), so they will never actually render).
    // The only caveat is that other mesh renderers that share any of the changed materials are accidentally affected, too.
    public static void SetMaterialRenderQueueRecursive(this GameObject obj, int renderQueue, int newLayer = -1)
    {
        if (newLayer >= 0)
        {
            obj.layer = newLayer;
        }
        Renderer renderer = obj.GetComponent<Renderer>();
        if (renderer != null)
        {
            foreach (Material mat in renderer.materials)
            {
                mat.renderQueue = renderQueue;
            }
        }
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetMaterialRenderQueueRecursive(renderQueue, newLayer);
        }
    }

    // See above.
    public static void SetMaterialMiscRecursive(this GameObject obj, Color color, Color tintColor, int newRenderQueue = -1, int newLayer = -1)
    {
        if (newLayer >= 0)
        {
            obj.layer = newLayer;
        }
        Renderer renderer = obj.GetComponent<Renderer>();
        if (renderer != null)
        {
            foreach (Material mat in renderer.materials)
            {
                // A negative newRenderQueue keeps each material's current queue, while color and
                // tint are always written.
                if (newRenderQueue >= 0)
                {
                    mat.renderQueue = newRenderQueue;
                }
                mat.color = color;
                // The tint is written without checking that the shader has the property.
                mat.SetColor("_AdditiveTintColor", tintColor);
            }
        }
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetMaterialMiscRecursive(color, tintColor, newRenderQueue, newLayer);
        }
    }

    // See above.
    public static void SetMaterialTintColorRecursive(this GameObject obj, Color tintColor)
    {
        Renderer renderer = obj.GetComponent<Renderer>();
        if (renderer != null)
        {
            foreach (Material mat in renderer.materials)
            {
                mat.SetColor("_AdditiveTintColor", tintColor);
            }
        }
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetMaterialTintColorRecursive(tintColor);
        }
    }
    
    public static void ReplaceTextureRecursive(this GameObject obj, string oldTexture, string newTexture)
    {
        // The texture is loaded by Resources path; if it is missing, nothing in the hierarchy is
        // touched.
        Texture newTextureObj = Resources.Load(newTexture, typeof(Texture)) as Texture;
        if (newTextureObj == null)
        {
            return;
        }
        obj.ReplaceTextureRecursive(oldTexture, newTextureObj);
    }

    public static void ReplaceTextureRecursive(this GameObject obj, string oldTexture, Texture newTexture)
    {
        Renderer renderer = obj.GetComponent<Renderer>();
        if (renderer != null)
        {
            // The materials array is not reassigned afterwards. The change is made on the material
            // objects themselves, which the renderer already uses.
            Material[] materials = renderer.materials;
            for (int i = 0; i < materials.Length; ++i)
            {
                // The match is by the texture's name, not its path, and slots with no main texture
                // are skipped.
                if (materials[i].mainTexture != null && materials[i].mainTexture.name == oldTexture)
                {
                    materials[i].mainTexture = newTexture;
                }
            }
        }
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.ReplaceTextureRecursive(oldTexture, newTexture);
        }
    }

    public static void ReplaceMaterialRecursive(this GameObject obj, string oldMaterial, string newMaterial)
    {
        // If the material does not load, the walk is skipped entirely rather than clearing
        // matching slots.
        Material newMaterialObj = Resources.Load(newMaterial, typeof(Material)) as Material;
        if (newMaterialObj == null)
        {
            return;
        }
        obj.ReplaceMaterialRecursive(oldMaterial, newMaterialObj);
    }

    public static void ReplaceMaterialRecursive(this GameObject obj, string oldMaterial, Material newMaterial)
    {
        Renderer renderer = obj.GetComponent<Renderer>();
        if (renderer != null)
        {
            Material[] materials = renderer.materials;
            bool changed = false;
            for (int i = 0; i < materials.Length; ++i)
            {
                string materialName = materials[i].name;
                // Unity appends " (Instance)" to the names of per-renderer material copies. That
                // suffix is cut so "Rock (Instance)" compares equal to "Rock".
                int instanceIdx = materialName.IndexOf(" (Instance)");
                if (instanceIdx >= 0)
                {
                    materialName = materialName.Remove(instanceIdx);
                }
                if (materialName == oldMaterial)
                {
                    materials[i] = newMaterial;
                    changed = true;
                }
            }
            // The array returned by renderer.materials is a copy, so replaced slots only take
            // effect once it is assigned back. That assignment happens only when something
            // matched.
            if (changed)
            {
                renderer.materials = materials;
            }
        }
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.ReplaceMaterialRecursive(oldMaterial, newMaterial);
        }
    }
    #endregion

    #region Attachment Extensions
    public static void AddAttachment(this GameObject obj, GameObject attachment, bool maintainWorldSpaceRotation = false)
    {
        obj.transform.AddAttachment(attachment.transform, maintainWorldSpaceRotation);
    }

    public static void AddAttachment(this GameObject obj, Transform attachment, bool maintainWorldSpaceRotation = false)
    {
        obj.transform.AddAttachment(attachment, maintainWorldSpaceRotation);
    }

    public static GameObject AddSkinnedAttachment(this GameObject obj, GameObject attachmentPrefab, string attachToMeshName = null)
    {
        // The source renderer is searched among the prefab's descendants only, inactive ones
        // included. A prefab whose skinned renderer sits on its root object returns null here.
        SkinnedMeshRenderer attachedSkinnedRenderer = attachmentPrefab.GetComponentInChildrenWithInactive<SkinnedMeshRenderer>();
        if (attachedSkinnedRenderer == null)
        {
            return null;
        }
        // If attachToMeshName is null, the first skinned renderer in a depth-first walk is used.
        SkinnedMeshRenderer skinnedRenderer = obj.GetComponentInChildrenWithInactive<SkinnedMeshRenderer>(attachToMeshName); // Attach to the first SkinnedMeshRenderer found (even if inactive) that has the given name.
        if (skinnedRenderer == null)
        {
            return null;
        }
        // The work is done on a clone, so the prefab's own renderer and mesh are never modified.
        GameObject attachment = attachmentPrefab.Clone();
        obj.AddAttachment(attachment);
        SkinnedMeshRenderer attachedRenderer2 = attachment.GetComponentInChildren<SkinnedMeshRenderer>();
        // The clone's renderer receives its root bone, bone list and mesh from the remap computed
        // against the target renderer.
        FSkeletonRemapInfo remapInfo = FSkeletonRemap.CreateSkeletonRemap(attachedRenderer2, skinnedRenderer);
        attachedRenderer2.rootBone = remapInfo.RootBone;
        attachedRenderer2.bones = remapInfo.BoneList;
        attachedRenderer2.sharedMesh = remapInfo.RemapMesh;
        // The remapped mesh is registered with the clone's FCleanupHelper, tying it to that clone
        // rather than to the target.
        attachment.AddCleanupObject(remapInfo.RemapMesh);
        return attachment;
    }

    /// <summary>
    /// Returns the object that received the attachment, not the attachment itself. It returns null
    /// when no descendant has that name, in which case nothing is attached.
    /// </summary>
    public static GameObject AddAttachment(this GameObject obj, string attachToChildName, GameObject attachment)
    {
        GameObject attachTo = obj.FindFirstRecursive(attachToChildName);
        if (attachTo == null)
        {
            return null;
        }
        attachTo.AddAttachment(attachment);
        return attachTo;
    }

    public static GameObject AddAttachment(this GameObject obj, string attachToChildName, string attachmentPrefabName, GameObject basePrefab = null)
    {
        // The clone is made before the target is looked up, so a failed lookup returns null after
        // the clone already exists.
        GameObject attachment = FUtil.ClonePrefab(attachmentPrefabName);
        if (attachment == null)
        {
            return null;
        }
        GameObject attachTo;
        // A base prefab switches to the prefab-guided search, which ignores runtime-added
        // branches.
        if (basePrefab != null)
        {
            attachTo = obj.FindFirstRecursiveMatchingPrefab(attachToChildName, basePrefab);
        }
        else
        {
            attachTo = obj.FindFirstRecursive(attachToChildName);
        }
        if (attachTo == null)
        {
            return null;
        }
        attachTo.AddAttachment(attachment);
        return attachTo;
    }

    public static GameObject AddSkinnedAttachment(this GameObject obj, string attachmentPrefabName, string attachToMeshName = null)
    {
        // Loading is done through FUtil.LoadPrefab. A null there stops the call before any search
        // or clone.
        GameObject attachmentPrefab = FUtil.LoadPrefab(attachmentPrefabName);
        if (attachmentPrefab == null)
        {
            return null;
        }
        return obj.AddSkinnedAttachment(attachmentPrefab, attachToMeshName);
    }
    #endregion

    #region Component and Renderer Extensions.
    public static GameObject Clone(this GameObject obj)
    {
        return GameObject.Instantiate(obj) as GameObject;
    }
    
    /// <summary>
    /// This is a depth-first walk over descendants only, using GetComponent, which also finds
    /// components on inactive objects. The name filter applies to the object holding the component.
    /// A matching type with the wrong name is passed over, but its subtree is still searched.
    /// </summary>
    public static T GetComponentInChildrenWithInactive<T>(this GameObject parent, string name = null) where T : Component
    {
        for (int i = 0; i < parent.transform.childCount; i++)
        {
            GameObject child = parent.transform.GetChild(i).gameObject;
            T childComponent = child.GetComponent<T>();
            if (childComponent != null)
            {
                if (name == null || name == child.name)
                {
                    return childComponent;
                }
            }
            T descendentComponent = child.GetComponentInChildrenWithInactive<T>(name);
            if (descendentComponent != null)
            {
                return descendentComponent;
            }
        }
        // For a Component type, default(T) is null, meaning nothing matched.
        return default(T);
    }

    public static void SetAlphaRecursive(this GameObject obj, float alpha, bool affectParticles = true)
    {
        // Children are handled before the object itself, so an object without a Renderer still
        // passes the alpha down.
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetAlphaRecursive(alpha, affectParticles);
        }
        Renderer renderer = obj.GetComponent<Renderer>();
        if (renderer == null)
        {
            return;
        }
        // With affectParticles false, an object that has a ParticleSystem keeps its material
        // alpha.
        if (!affectParticles)
        {
            ParticleSystem particleSystem = obj.GetComponent<ParticleSystem>();
            if (particleSystem != null)
            {
                return;
            }
        }
        Material[] materials = renderer.materials;
        for (int i = 0; i < materials.Length; ++i)
        {
            // Materials whose shader has no _Color property, which Material.color maps to, are
            // skipped instead of being written blindly.
            if (!materials[i].HasProperty("_Color"))
            {
                continue;
            }
            Color color = materials[i].color;
            // Only alpha is replaced; RGB keeps each material's own value.
            color.a = alpha;
            materials[i].color = color;
        }
    }

    public static void SetColorRecursive(this GameObject obj, Color color)
    {
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetColorRecursive(color);
        }
        Renderer renderer = obj.GetComponent<Renderer>();
        if (renderer == null)
        {
            return;
        }
        Material[] materials = renderer.materials;
        for (int i = 0; i < materials.Length; ++i)
        {
            if (!materials[i].HasProperty("_Color"))
            {
                continue;
            }
            // Unlike SetAlphaRecursive, this replaces all four channels, alpha included.
            materials[i].color = color;
        }
    }

    public static void SetMaterialColorRecursive(this GameObject obj, string name, Color color)
    {
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetMaterialColorRecursive(name, color);
        }
        Renderer renderer = obj.GetComponent<Renderer>();
        if (renderer != null)
        {
            Material[] materials = renderer.materials;
            for (int i = 0; i < materials.Length; ++i)
            {
                // Only materials whose shader declares the named property are written, so mixed
                // shaders in one renderer are handled.
                if (!materials[i].HasProperty(name))
                {
                    continue;
                }
                materials[i].SetColor(name, color);
            }
        }
    }

    /// <summary>
    /// The object is checked before its children, and the first material declaring the property
    /// wins. A null result means no material anywhere in the subtree has it.
    /// </summary>
    public static Color? GetMaterialColorRecursive(this GameObject obj, string name)
    {
        Renderer renderer = obj.GetComponent<Renderer>();
        if (renderer != null)
        {
            Material[] materials = renderer.materials;
            for (int i = 0; i < materials.Length; ++i)
            {
                if (!materials[i].HasProperty(name))
                {
                    continue;
                }
                return materials[i].GetColor(name);
            }
        }
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            Color? color = child.GetMaterialColorRecursive(name);
            if (color != null)
            {
                return color;
            }
        }
        return null;
    }

    public static void SetMaterialFloatRecursive(this GameObject obj, string name, float value)
    {
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetMaterialFloatRecursive(name, value);
        }
        Renderer renderer = obj.GetComponent<Renderer>();
        if (renderer != null)
        {
            // Only renderer.material, the first slot, is written, and no HasProperty check is
            // made.
            renderer.material.SetFloat(name, value);
        }
    }
    
    public static void AddCleanupObject(this GameObject obj, Object cleanupObj)
    {
        // The helper is added lazily and reused, so repeated calls gather all objects on one
        // helper per GameObject.
        FCleanupHelper helper = obj.GetComponent<FCleanupHelper>();
        if (helper == null)
        {
            helper = obj.AddComponent<FCleanupHelper>();
        }
        helper.AddCleanupObject(cleanupObj);
    }

    public static void SetRendererEnabledRecursive(this GameObject obj, bool enable)
    {
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetRendererEnabledRecursive(enable);
        }
        Renderer renderer = obj.GetComponent<Renderer>();
        if (renderer != null)
        {
            renderer.enabled = enable;
        }
    }
    #endregion

    #region Misc Extensions.
    /// <summary>
    /// Both lists must be non-null and are appended to, not cleared. Objects come in parent-first
    /// order, and a renderer's materials are added in slot order.
    /// </summary>
    public static void GetObjectsAndMaterialsRecursive(this GameObject obj, ref List<GameObject> outObjects, ref List<Material> outMaterials)
    {
        outObjects.Add(obj);
        Renderer renderer = obj.GetComponent<Renderer>();
        if (renderer != null)
        {
            Material[] materials = renderer.materials;
            outMaterials.AddRange(materials);
        }
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.GetObjectsAndMaterialsRecursive(ref outObjects, ref outMaterials);
        }
    }

    // NOTE: Warning: This is "in-place"! Each Material is actually changed, not replaced with a new Material.
    // Convenient for glow that doesn't influence objects behind it (the new objects will never Pass an existing fragment (which already Passed the depth test), so they will never actually render).
    // The only caveat is that other mesh renderers that share any of the changed materials are accidentally affected, too.
    public static void SetMaterialMiscRecursive(this GameObject obj, int renderQueue, Color color, Color tintColor, int newLayer = -1)
    {
        if (newLayer >= 0)
        {
            obj.layer = newLayer;
        }
        Renderer renderer = obj.GetComponent<Renderer>();
        if (renderer != null)
        {
            foreach (Material mat in renderer.materials)
            {
                mat.renderQueue = renderQueue;
                mat.color = color;
                mat.SetColor("_AdditiveTintColor", tintColor);
            }
        }
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetMaterialMiscRecursive(renderQueue, color, tintColor, newLayer);
        }
    }

    public static void SetLayerRecursive(this GameObject obj, int newLayer)
    {
        // A negative layer leaves every object's layer unchanged, though the walk still visits
        // them all.
        if (newLayer >= 0)
        {
            obj.layer = newLayer;
        }
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetLayerRecursive(newLayer);
        }
    }

    /// <summary>
    /// This is a post-order walk: every descendant gets the function before its parent, and the
    /// root is called last. For a root R with child C that has child D, the order is D, C, R.
    /// </summary>
    public static void ApplyFunctionRecursive(this GameObject obj, System.Action<GameObject> function)
    {
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.ApplyFunctionRecursive(function);
        }
        function(obj);
    }

    public static Transform FindBoneRecursive(this GameObject obj, string name)
    {
        // The arguments are passed in the opposite order, with the name first and this object's
        // transform as the search root.
        return FUtil.FindBoneRecursive(name, obj.transform);
    }
    #endregion
}
