using UnityEngine;
using System.Collections.Generic;
using System;
using System.Threading;

// a 'queue' that will handle destroying objects on the main thread after they're done being worked on in a thread.
//  similar to manual garbage collection
public class FDelayedDestroyQueue : MonoBehaviour
{
    protected static bool mInitialized = false;
    protected static List<GameObject> mQueue = new List<GameObject>();
    protected static List<IDelayedDispose> mDisposeQueue = new List<IDelayedDispose>();
    protected static int mMainThreadID;

    public static void Init()
    {
        if (Application.isPlaying)
        {
            GameObject obj = new GameObject("zDelayedDestroyQueue");
            GameObject.DontDestroyOnLoad(obj);
            obj.AddComponent<FDelayedDestroyQueue>();
        }
	}

    public void Awake()
    {
        mMainThreadID = Thread.CurrentThread.ManagedThreadId;

        mInitialized = true;
    }

    public void Update()
    {
        lock(mQueue)
        {
            foreach (GameObject obj in mQueue)
            {
                Destroy(obj);
            }
            mQueue.Clear();
        }

        lock (mDisposeQueue)
        {
            foreach (IDelayedDispose obj in mDisposeQueue)
            {
                obj.DelayedDispose();
            }
            mDisposeQueue.Clear();
        }
    }

    public static bool IsMainThread()
    {
        if (!mInitialized)
        {
            throw new InvalidOperationException("FDelayedDestroyQueue not yet initialized");
        }

        if (Thread.CurrentThread.ManagedThreadId == mMainThreadID)
        {
            return true;
        }

        return false;
    }

    // queues the object to be destroyed on the main thread during the next update
    public static void RequestDestroy(GameObject obj, bool alwaysDelay = false)
    {
        lock(mQueue)
        {
            mQueue.Add(obj);
        }
    }

    // queues the object to have DelayedDispose invoked on the main thread during the next update
    public static void RequestDelayedDispose(IDelayedDispose obj, bool alwaysDelay = false)
    {
        lock(mDisposeQueue)
        {
            mDisposeQueue.Add(obj);
        }
    }
}
