using UnityEngine;
using System;
using System.Collections.Generic;

// use this for gameObjects to cleanup object that may not be automatically cleaned up by unity.
//  (like materials, meshes, etc)
public class FCleanupHelper : MonoBehaviour
{
    /// <summary>
    /// A set, so adding the same object twice queues it only once.
    /// </summary>
    protected HashSet<UnityEngine.Object> mCleanupObjects = new HashSet<UnityEngine.Object>();

    public void AddCleanupObject(UnityEngine.Object obj)
    {
        mCleanupObjects.Add(obj);
    }

    public void RemoveCleanupObject(UnityEngine.Object obj)
    {
        mCleanupObjects.Remove(obj);
    }

    /// <summary>
    /// Everything registered is destroyed along with this component. Remove an object first if it
    /// must outlive the GameObject.
    /// </summary>
    public void OnDestroy()
    {
        foreach (UnityEngine.Object obj in mCleanupObjects)
        {
            UnityEngine.Object.Destroy(obj);
        }
        mCleanupObjects.Clear();
    }
}
