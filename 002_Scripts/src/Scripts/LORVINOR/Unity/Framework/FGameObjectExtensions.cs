using UnityEngine;
using System.Collections.Generic;

// extensions for fGameObjects
public static class FGameObjectExtensions
{
    /// <summary>
    /// Gets the GO of the transform parent of this transform (if any)
    /// </summary>
    /// <param name="obj">Object to get the parent for.</param>
    /// <returns> The parent game object.</returns>
    public static GameObject GetParentGameObject(this GameObject obj)
    {
        if (obj.transform.parent == null)
        {
            return null;
        }

        return obj.transform.parent.gameObject;
    }

    /// <summary>
    /// Determines if he object has the specified ancestor in the game object hierarchy.
    /// </summary>
    /// <param name="obj">Object to test.</param>
    /// <param name="ancestor">Hypothetical anestor.</param>
    /// <returns> Whether or not the hypothetical ancestor is an ancestor of the game object.</returns>
    public static bool HasAncestor(this GameObject obj, GameObject ancestor)
    {
        // The walk starts at the parent, so an object is never its own ancestor. A null ancestor
        // always gives false because the loop stops at a null parent.
        for (GameObject parent = obj.GetParentGameObject(); parent != null; parent = parent.GetParentGameObject())
        {
            if (parent == ancestor)
            {
                return true;
            }
        }

        return false;
    }

    public static void PlayParticleSystemsAndTrailsRecursive(this GameObject obj)
    {

    }

    public static void StopParticleSystemsAndTrailsRecursive(this GameObject obj)
    {

    }

    /// <summary>
    /// Determines if the animation with the supplied name has completed on the current game object.
    /// </summary>
    /// <param name="obj">Object with a potentially completed animation.</param>
    /// <param name="animName">Name of the animation.</param>
    /// <param name="endTolerance">What percent at the end of the animation still counts as the animation being finished.</param>
    /// <returns></returns>
    public static bool HasAnimEnded(this GameObject obj, string animName, float endTolerance = 0.01f)
    {
        // A missing Animation component, an unknown clip and a disabled state all count as ended,
        // so a polling wait finishes at once in those cases.
        if (obj.animation == null)
        {
            return true;
        }

        AnimationState anim = obj.animation[animName];
        if (anim == null)
        {
            return true;
        }

        if (!anim.enabled)
        {
            return true;
        }

		// With the default tolerance of 0.01, a normalizedTime of 0.99 already counts as ended.
		if (anim.normalizedTime + endTolerance >= 1.0f)
		{
			return true;
		}

        return false;
    }

    /// <summary>
    /// Plays the specified animation on the game object and its children, returns the longest anim length of all animations played.
    /// </summary>
    /// <param name="obj">Object to play the animation on.</param>
    /// <param name="animName">Animation name.</param>
    /// <param name="speed">The speed to play the animation.</param>
    /// <param name="crossFade">Crossfade value.</param>
    /// <returns></returns>
    public static float PlayAnimRecursive(this GameObject gameObj, string animName, float speed = 1.0f, bool crossfade = true)
    {
        // Plays on this object first, then on each child subtree. Returns the longest speed-scaled
        // length, or 0 if nothing in the hierarchy has the clip. Example: 2s on the parent and a
        // 3s child clip at speed 1.5 gives 2 and 2, so the result is 2.
        float animLength = PlayAnim(gameObj, animName, speed, crossfade);
        for (int i = 0; i < gameObj.transform.childCount; i++)
        {
            GameObject child = gameObj.transform.GetChild(i).gameObject;

            float childAnimLength = PlayAnimRecursive(child, animName, speed, crossfade);
            if (childAnimLength > animLength)
            {
                animLength = childAnimLength;
            }
        }

        return animLength;
    }

    /// <summary>
    /// Plays the specified animation on the game object.
    /// </summary>
    /// <param name="gameObj">Object to play the animation on.</param>
    /// <param name="animName">Animation name.</param>
    /// <param name="speed">The speed to play the animation.</param>
    /// <param name="crossFade">Crossfade value.</param>
    /// <returns></returns>
    public static float PlayAnim(this GameObject gameObj, string animName, float speed = 1.0f, bool crossfade = true)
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

        // default crossfade duration to 0.2 seconds
        float crossfadeDelta = 0.2f;

        AnimationState animState = anim[animName];
        if (animState == null)
        {
            return 0;
        }

        // if the animation wasn't already playing, start at the beginning
        //  unless it's a loop or pingpong, where we'll keep current state if enabled
        if (animState.enabled &&
            animState.wrapMode != WrapMode.Loop &&
            animState.wrapMode != WrapMode.PingPong)
        {
            // As written, the time is reset only when the state is already enabled and not Loop or
            // PingPong. Re-triggering a one-shot clip therefore restarts it, while looping states
            // keep their time.
            animState.time = 0.0f;
        }

        // scale the animation length based on the playback speed
        //  add 0.2 seconds to the crossfade of the new one, scaled by playback speed
        float animLength = animState.length / speed;

        // Cross-fades only when this component is already playing something. Otherwise Play starts
        // the clip straight away.
        if (crossfade && anim.isPlaying)
        {
            // The fade is the smaller of 0.2s and half the scaled clip length, e.g. a 0.3s clip at
            // speed 1 fades over 0.15s and a 2s clip over 0.2s.
            float crossfadeNewAnim = 0.5f * animState.length / speed;
            if (crossfadeNewAnim < crossfadeDelta)
            {
                crossfadeDelta = crossfadeNewAnim;
            }
            anim.CrossFade(animName, crossfadeDelta);
        }
        else
        {
            anim.Play(animName);
        }
        // The speed is written after playback starts and stays on the state, so later plays keep
        // it until a different speed is passed.
        if (Mathf.Abs(speed - animState.speed) >FUtil.Epsilon)
        {
            animState.speed = speed;
        }

        return animLength;
    }

    /// <summary>
    /// Gets the animation length of the specified animation on the game object, scaled by the specified speed.
    /// </summary>
    /// <param name="gameObj">Object with the animation.</param>
    /// <param name="animName">Name of the animation.</param>
    /// <param name="speed">Speed the animation would be played at.</param>
    /// <returns></returns>
    public static float GetAnimLength(this GameObject gameObj, string animName, float speed = 1.0f)
    {
        // Uses the same lookups and scaling as PlayAnim without playing anything. Returns 0 for a
        // missing object, name, component or clip.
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

        // scale the animation length based on the playback speed
        float animLength = animState.length / speed;

        return animLength;
    }

    /// <summary>
    /// Sets the speed of all animations on the game object.
    /// </summary>
    /// <param name="gameObj">Object to set the animation speed on.</param>
    /// <param name="speed">Animation speed to set.</param>
    public static void SetAnimSpeed(this GameObject gameObj, float speed)
    {
        if (gameObj.animation != null)
        {
            // Covers every state on the component, including ones not playing, so later plays
            // inherit this speed unless PlayAnim passes another.
            foreach (AnimationState animState in gameObj.animation)
            {
                animState.speed = speed;
            }
        }
    }

    /// <summary>
    /// Primes the animation of the supplied game object.  This will force the object into its 0 animation state if it has an animation (but doesn't play it).
    /// </summary>
    /// <param name="gameObj">Object with the animation.</param>
    public static void PrimeAnimation(this GameObject gameObj)
    {
        // Only the Animation components on this object are sampled, not those on its children.
        foreach (Animation anim in gameObj.GetComponents<Animation>())
        {
            anim.Sample();
        }
    }

    /// <summary>
    /// Finds a direct child game object by name.
    /// </summary>
    /// <param name="parent">Object to search.</param>
    /// <param name="name">Name of the game object to search for.</param>
    /// <returns></returns>
    public static GameObject FindFirstChild(this GameObject parent, string name)
    {
        // Checks direct children only. A name containing '/' is treated by Transform.Find as a
        // path.
        Transform child = parent.transform.Find(name);
        if (child == null)
        {
            return null;
        }

        return child.gameObject;
    }

    /// <summary>
    /// Finds a child game object by name recursively in the game object hierarchy.
    /// </summary>
    /// <param name="parent">Object to search.</param>
    /// <param name="name">Name of the game object to search for.</param>
    /// <returns></returns>
    public static GameObject FindFirstRecursive(this GameObject parent, string name)
    {
        // Depth-first in child order, and the object itself is not checked. Only the first of
        // several same-named descendants is returned.
        for (int i = 0; i < parent.transform.childCount; i++)
        {
            GameObject child = parent.transform.GetChild(i).gameObject;
            if (child.name == name)
            {
                return child;
            }

            GameObject recursiveChild = child.FindFirstRecursive(name);
            if (recursiveChild != null)
            {
                return recursiveChild;
            }
        }

        return null;
    }

    /// <summary>
    /// Finds a child game object by name in the game object hierarchy.  The game object will be found only if it has a matching parent heirarchy in the specified prefab.
    /// </summary>
    /// <param name="parent">Object to search.</param>
    /// <param name="name">Name of the game object to search for.</param>
    /// <param name="prefab">Prefab that defines which child heirarchy to traverse when recursing.</param>
    /// <returns></returns>
    public static GameObject FindFirstRecursiveMatchingPrefab(this GameObject parent, string name, GameObject prefab)
    {
        // Only descends into children whose name also exists as a direct child of the matching
        // prefab node. Same-named objects in subtrees the prefab lacks, such as attachments added
        // later by AddAttachment, are skipped.
        for (int i = 0; i < parent.transform.childCount; i++)
        {
            GameObject child = parent.transform.GetChild(i).gameObject;

            // Pairing is by name, so if the prefab has repeated names the first such child is
            // used.
            GameObject child2 = prefab.FindFirstChild(child.name);
            if (child2 == null)
            {
                continue;
            }

            if (child.name == name)
            {
                return child;
            }

            GameObject recursiveChild = child.FindFirstRecursiveMatchingPrefab(name, child2);
            if (recursiveChild != null)
            {
                return recursiveChild;
            }
        }

        return null;
    }

    /// <summary>
    /// Resets the object's and all children's materials to the specified prefab's object's and children's materials.
    /// </summary>
    /// <param name="obj">Object with incorrect materials.</param>
    /// <param name="prefab">Prefab with the desired materials..</param>
    public static void ResetMaterialsRecursive(this GameObject obj, GameObject prefab)
    {
        if (prefab == null)
        {
            return;
        }

        Renderer renderer = obj.renderer;
        if (renderer != null)
        {
            // The prefab node must have a renderer wherever obj has one. Assigning materials gives
            // this renderer its own instances of the prefab's shared materials.
            renderer.materials = prefab.renderer.sharedMaterials;
        }

        // Children are paired by index, not by name. Extra children on either side are left
        // untouched, and reordered children receive the other child's materials.
        for (int i = 0; i < obj.transform.childCount && i < prefab.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            GameObject prefabChild = prefab.transform.GetChild(i).gameObject;
            child.ResetMaterialsRecursive(prefabChild);
        }
    }

    /// <summary>
    /// Sets the object's and all children's materials to the specified render queue and layer.
    /// </summary>
    /// <param name="obj">The object to be changed.</param>
    /// <param name="renderQueue">The render queue to set.</param>
    /// <param name="newLayer">The layer to set.</param>
    public static void SetMaterialRenderQueueRecursive(this GameObject obj, int renderQueue, int newLayer = -1)
    {
        if (newLayer >= 0)
        {
            obj.layer = newLayer;
        }

        Renderer renderer = obj.renderer;
        if (renderer != null)
        {
            // Reading renderer.materials instantiates this renderer's materials, so the edits
            // below touch this renderer only and not the shared assets.
            Material[] mats = renderer.materials;
            for (int i = 0; i < mats.Length; i++)
            {
                mats[i].renderQueue = renderQueue;
            }
        }

        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetMaterialRenderQueueRecursive(renderQueue, newLayer);
        }
    }

    /// <summary>
    /// Fill in a list of objects and materials for this object and children
    /// </summary>
    /// <param name="obj">The object to search</param>
    /// <param name="outObjects">The objects list to fill</param>
    /// <param name="outMaterials">The materials list to fill</param>
    public static void GetObjectsAndMaterialsRecursive(this GameObject obj, ref List<GameObject> outObjects, ref List<Material> outMaterials)
    {
        // Pre-order: each object comes before its children. Both lists are appended to, not
        // cleared, and every renderer visited has its materials instantiated.
        outObjects.Add(obj);

        Renderer renderer = obj.renderer;
        if (renderer != null)
        {
            Material[] mats = renderer.materials;
            outMaterials.AddRange(mats);
        }

        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.GetObjectsAndMaterialsRecursive(ref outObjects, ref outMaterials);
        }
    }

    /// <summary>
    /// Sets the object's and all childrens' materials to the specified render queue, color, tint color, and layer.
    /// </summary>
    /// <param name="obj">The object.</param>
    /// <param name="renderQueue">Render queue to set.</param>
    /// <param name="color">Color to set.</param>
    /// <param name="tintColor">Tint color to set.</param>
    /// <param name="newLayer">Layer to set.</param>
    public static void SetMaterialMiscRecursive(this GameObject obj, int renderQueue, Color color, Color tintColor, int newLayer = -1)
    {
        if (newLayer >= 0)
        {
            obj.layer = newLayer;
        }

        Renderer renderer = obj.renderer;
        if (renderer != null)
        {
            Material[] mats = renderer.materials;
            for (int i = 0; i < mats.Length; i++)
            {
                mats[i].renderQueue = renderQueue;
                mats[i].color = color;
                mats[i].SetColor("_AdditiveTintColor", tintColor);
            }
        }

        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetMaterialMiscRecursive(renderQueue, color, tintColor, newLayer);
        }
    }

    /// <summary>
    /// Replaces specified textures via name with a different resource by name over the object and children.
    /// </summary>
    /// <param name="obj">The object.</param>
    /// <param name="oldTexture">Old texture name to replace.</param>
    /// <param name="newTexture">New texture name to replace with.</param>
    public static void ReplaceTextureRecursive(this GameObject obj, string oldTexture, string newTexture)
    {
        // The name is a Resources path. If it fails to load, nothing in the hierarchy changes.
        Texture newTex = (Texture)Resources.Load(newTexture, typeof(Texture));
        if (newTex == null)
        {
            return;
        }

        obj.ReplaceTextureRecursive(oldTexture, newTex);
    }

    /// <summary>
    /// Replaces specified textures via name with a different resource over the object and children.
    /// </summary>
    /// <param name="oldTexture">Old texture name to replace.</param>
    /// <param name="newTexture">New texture reference to replace with.</param>
    public static void ReplaceTextureRecursive(this GameObject obj, string oldTexture, Texture newTexture)
    {
        Renderer renderer = obj.renderer;
        if (renderer != null)
        {
            Material[] mats = renderer.materials;
            for (int i = 0; i < mats.Length; i++)
            {
                // Only the mainTexture slot is checked, matched by texture name.
                if (mats[i].mainTexture != null && mats[i].mainTexture.name == oldTexture)
                {
                    mats[i].mainTexture = newTexture;
                }
            }
        }

        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.ReplaceTextureRecursive(oldTexture, newTexture);
        }
    }

    /// <summary>
    /// Replaces the specified material via name with the material by name recursively over the object and children.
    /// </summary>
    /// <param name="obj">Object to replace a material on.</param>
    /// <param name="oldMaterial">Old material name </param>
    /// <param name="newMaterial">New material name</param>
    public static void ReplaceMaterialRecursive(this GameObject obj, string oldMaterial, string newMaterial)
    {
        Material newMat = (Material)Resources.Load(newMaterial, typeof(Material));
        if (newMat == null)
        {
            return;
        }

        obj.ReplaceMaterialRecursive(oldMaterial, newMat);
    }

    /// <summary>
    /// Replaces the specified material via name with different material instance recursively over the object and children.
    /// </summary>
    /// <param name="oldMaterial">Old material name </param>
    /// <param name="newMaterial">New material instance</param>
    public static void ReplaceMaterialRecursive(this GameObject obj, string oldMaterial, Material newMaterial)
    {
        Renderer renderer = obj.renderer;
        if (renderer != null)
        {
            Material[] mats = renderer.materials;
            // only reset the materials if we needed to replace one
            bool replace = false;
            for (int i = 0; i < mats.Length; i++)
            {
                string matName = mats[i].name;
                // Unity suffixes instanced material names with " (Instance)". Stripping it lets
                // both shared and instanced materials match oldMaterial.
                int instanceNdx = matName.IndexOf(" (Instance)");
                if (instanceNdx >= 0)
                {
                    matName = matName.Remove(instanceNdx);
                }

                if (matName == oldMaterial)
                {
                    mats[i] = newMaterial;
                    replace = true;
                }
            }

            // Only a match writes the array back, though the read above has already instanced this
            // renderer's materials either way.
            if (replace)
            {
                renderer.materials = mats;
            }
        }

        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.ReplaceMaterialRecursive(oldMaterial, newMaterial);
        }
    }

    /// <summary>
    /// Adds the attachment to the object.
    /// </summary>
    /// <param name="obj">Object to add the attachment to.</param>
    /// <param name="attachmentName">Attachment to be attached..</param>
    public static void AddAttachment(this GameObject obj, GameObject attachment)
    {
        // cache off these values, the will be overwritten once the attachment is reparented
        Vector3 localPos = attachment.transform.localPosition;
        Vector3 localScale = attachment.transform.localScale;
        Quaternion localRot = attachment.transform.localRotation;

        // Assigning parent keeps the world pose, which alters the local values. The lines below
        // restore the attachment's earlier offsets, now relative to obj.
        attachment.transform.parent = obj.transform;

        attachment.transform.localPosition = localPos;
        attachment.transform.localScale = localScale;
        attachment.transform.localRotation = localRot;
    }

    /// <summary>
    /// Adds the skinned attachment instance (skeletal mesh) to an existing skinned attachment instance (skeletal mesh).
    /// </summary>
    /// <param name="obj">Game object with the existing skeletal mesh attachment.</param>
    /// <param name="attachmentPrefab">Skinned (skeletal) attachment prefab.</param>
    /// <returns></returns>
    public static GameObject AddSkinnedAttachment(this GameObject obj, GameObject attachmentPrefab, string attachToMeshName = null)
    {
        // Only descendants are searched, so a SkinnedMeshRenderer on the prefab root itself is not
        // found.
        SkinnedMeshRenderer attachRenderer = attachmentPrefab.GetComponentInChildrenWithInactive<SkinnedMeshRenderer>();
        if (attachRenderer == null)
        {
            return null;
        }

        // A null attachToMeshName takes the first skinned renderer found depth-first.
        SkinnedMeshRenderer baseRenderer = obj.GetComponentInChildrenWithInactive<SkinnedMeshRenderer>(attachToMeshName);
        if (baseRenderer == null)
        {
            return null;
        }

        // The clone is created only after both lookups succeed, so a failed lookup leaves nothing
        // behind.
        GameObject attachment = attachmentPrefab.Clone();
        obj.AddAttachment(attachment);
        // Relies on the clone having the prefab's hierarchy, so the renderer found here
        // corresponds to attachRenderer.
        SkinnedMeshRenderer attachRendererCloned = attachment.GetComponentInChildrenWithInactive<SkinnedMeshRenderer>();
        // Rebinds the cloned renderer to the base skeleton. The remapped mesh is registered for
        // cleanup, so it is destroyed with the attachment.
        FSkeletonRemapInfo remapInfo = FSkeletonRemap.CreateSkeletonRemap(attachRendererCloned, baseRenderer);
        attachRendererCloned.rootBone = remapInfo.RootBone;
        attachRendererCloned.bones = remapInfo.BoneList;
        attachRendererCloned.sharedMesh = remapInfo.RemapMesh;
        attachment.AddCleanupObject(remapInfo.RemapMesh);

        return attachment;
    }

    /// <summary>
    /// Adds the attachment instance (static mesh) to an existing child of the object.
    /// </summary>
    /// <param name="obj">Game object with the child to recieve the attachment.</param>
    /// <param name="attachToChildName">Name of the child that will recieve the attachment.</param>
    /// <param name="attachment">Attachment instance to attach.</param>
    /// <returns></returns>
    public static GameObject AddAttachment(this GameObject obj, string attachToChildName, GameObject attachment)
    {
        GameObject child = obj.FindFirstRecursive(attachToChildName);
        if (child == null)
        {
            return null;
        }

        child.AddAttachment(attachment);
        // Returns the child that received the attachment, not the attachment, unlike
        // AddSkinnedAttachment.
        return child;
    }

    /// <summary>
    /// Adds the attachment (prefab) to an existing child of the object.
    /// </summary>
    /// <param name="obj">Game object with the child to recieve the attachment.</param>
    /// <param name="attachToChildName">Name of the child that will recieve the attachment.</param>
    /// <param name="attachmentPrefabName">Name of the prefab of the attachment (skinned or static).</param>
    /// <param name="basePrefab">Base object's prefab. This will try and find the child that match prefab equivalent if supplied (meaning the child will have the same hierarchy as supplied in the prefab).</param>
    /// <returns></returns>
    public static GameObject AddAttachment(this GameObject obj, string attachToChildName, string attachmentPrefabName, GameObject basePrefab = null)
    {
        GameObject attachmentPrefab = FUtil.ClonePrefab(attachmentPrefabName);
        if (attachmentPrefab == null)
        {
            return null;
        }

        GameObject child;
        // With a basePrefab, only children whose hierarchy path also exists in that prefab are
        // considered.
        if (basePrefab != null)
        {
            child = obj.FindFirstRecursiveMatchingPrefab(attachToChildName, basePrefab);
        }
        else
        {
            child = obj.FindFirstRecursive(attachToChildName);
        }

        // all or nothing - should this happen here or up at the top? (not sure whether it's equivalent) could add a flag to indicate which order we do this?
        if (child == null)
        {
            return null;
        }

        child.AddAttachment(attachmentPrefab);
        return child;
    }

    /// <summary>
    /// Adds the skinned attachment instance (skeletal mesh) to an existing skinned attachment instance (skeletal mesh).
    /// </summary>
    /// <param name="obj">Game object with the existing skeletal mesh attachment.</param>
    /// <param name="attachmentName">Skinned (skeletal) attachment name.</param>
    /// <returns></returns>
    public static GameObject AddSkinnedAttachment(this GameObject obj, string attachmentPrefabName, string attachToMeshName = null)
    {
        // Loaded here, not cloned, because the overload called below makes its own clone.
        GameObject attachmentPrefab = FUtil.LoadPrefab(attachmentPrefabName);
        if (attachmentPrefab == null)
        {
            return null;
        }

        return obj.AddSkinnedAttachment(attachmentPrefab, attachToMeshName);
    }

    /// <summary>
    /// Clones this instance of the game object and returns a new instance.
    /// </summary>
    /// <param name="obj">Object to clone.</param>
    /// <returns></returns>
    public static GameObject Clone(this GameObject obj)
    {
        // Instantiate copies the whole hierarchy, and the copy has no parent.
        return UnityEngine.Object.Instantiate(obj) as GameObject;
    }

    /// <summary>
    /// Gets  a component in the game object hierarchy.  Optionally with the matching name, regardless of active status.
    /// </summary>
    /// <typeparam name="T">The type of component.</typeparam>
    /// <param name="parent">Object to search.</param>
    /// <param name="name">Optional name of the child with the component.</param>
    /// <returns></returns>
    public static T GetComponentInChildrenWithInactive<T>(this GameObject parent, string name = null) where T : Component
    {
        // The object itself is never checked, only its descendants. Inactive children are included
        // because the walk goes through transforms. A component on a child whose name does not
        // match does not stop the search below that child.
        for (int i = 0; i < parent.transform.childCount; i++)
        {
            GameObject child = parent.transform.GetChild(i).gameObject;
            T t = child.GetComponent<T>();
            if (t != null)
            {
                if (name == null || (name == child.name))
                {
                    return t;
                }
            }

            T tChild = child.GetComponentInChildrenWithInactive<T>(name);
            if (tChild != null)
            {
                return tChild;
            }
        }

        return null;
    }

    /// <summary>
    /// Sets the animation alpha value (transparency) recursively across the object and children.
    /// </summary>
    /// <param name="obj">Object to modify</param>
    /// <param name="alpha">Animation alpha value.</param>
    public static void SetAlphaRecursive(this GameObject obj, float alpha)
    {
        // Children are handled before the object itself. renderer.material instantiates and
        // changes only the first material, and other slots keep their alpha.
        for (int i = 0; i < obj.transform.childCount;i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetAlphaRecursive(alpha);
        }

        Renderer renderer = obj.renderer;
        if (renderer != null)
        {
            // Color is a struct, so it is read, changed and then assigned back.
            Color color = renderer.material.color;
            color.a = alpha;
            renderer.material.color = color;
        }
    }

    /// <summary>
    /// Sets the animation color recursively across the object and children.
    /// </summary>
    /// <param name="obj">Object to modify</param>
    /// <param name="color">Animation color value.</param>
    public static void SetColorRecursive(this GameObject obj, Color color)
    {
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetColorRecursive(color);
        }

        Renderer renderer = obj.renderer;
        if (renderer != null)
        {
            renderer.material.color = color;
        }
    }

    /// <summary>
    /// Sets a material property color recursively across the object and children.
    /// </summary>
    /// <param name="obj">Object to modify</param>
    /// <param name="color">Animation color value.</param>
    public static void SetMaterialColorRecursive(this GameObject obj, string name, Color color)
    {
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetMaterialColorRecursive(name, color);
        }

        Renderer renderer = obj.renderer;
        if (renderer != null)
        {
            // Only the renderer's first material gets the property.
            renderer.material.SetColor(name, color);
        }
    }

    /// <summary>
    /// Reuses an existing helper, so an object never gets a second FCleanupHelper.
    /// </summary>
    public static void AddCleanupObject(this GameObject obj, UnityEngine.Object cleanupObj)
    {
        FCleanupHelper helper = obj.GetComponent<FCleanupHelper>();
        if (helper == null)
        {
            helper = obj.AddComponent<FCleanupHelper>();
        }
        helper.AddCleanupObject(cleanupObj);
    }
}
