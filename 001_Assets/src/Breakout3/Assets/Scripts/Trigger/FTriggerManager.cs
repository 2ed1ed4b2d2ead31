/*
 * Loads triggers from XML and moves each one between three lists as it runs: waiting to be
 * invoked, active, and complete. Update first updates the active triggers and files each by its
 * new state, then tries to invoke waiting ones. It does this only while the world is active and
 * the controlling player is on turn. A still-active Exclusive trigger blocks any new invocation,
 * and one that becomes active stops the scan. Initialize must run before anything else because the
 * lists are only created there.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FTriggerManager
{
    protected int mNextTriggerID;
    protected List<FTrigger> mTriggers;
    protected List<FTrigger> mActiveTriggers;
    protected List<FTrigger> mCompleteTriggers;

    public static FTriggerManager CreateFromXml(XmlElement root)
    {
        FTriggerManager m = new FTriggerManager();

        m.Initialize();

        bool success = m.LoadXml(root);
        if (!success)
        {
            return null;
        }

        return m;
    }

    public void Initialize()
    {
        mNextTriggerID = 0;
        mTriggers = new List<FTrigger>();
        mActiveTriggers = new List<FTrigger>();
        mCompleteTriggers = new List<FTrigger>();
    }

    public bool LoadXml(XmlElement root)
    {
        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            // The ID counts every element child, including ones that fail to build, so IDs follow
            // element order in the XML.
            FTrigger t = FTrigger.CreateFromXmlNode(child as XmlElement, mNextTriggerID);
            mNextTriggerID++;

            if (t == null)
            {
                continue;
            }

            mTriggers.Add(t);
        }

        return true;
    }

    /// <summary>
    /// Searches waiting, then active, then complete triggers and returns the first with that name,
    /// or null.
    /// </summary>
    public FTrigger GetTrigger(string name)
    {
        for (int x = 0; x < mTriggers.Count; x++)
        {
            if (mTriggers[x].Name == name)
            {
                return mTriggers[x];
            }
        }

        for (int x = 0; x < mActiveTriggers.Count; x++)
        {
            if (mActiveTriggers[x].Name == name)
            {
                return mActiveTriggers[x];
            }
        }

        for (int x = 0; x < mCompleteTriggers.Count; x++)
        {
            if (mCompleteTriggers[x].Name == name)
            {
                return mCompleteTriggers[x];
            }
        }
        return null;
    }

    public bool AddTrigger(FTrigger t)
    {
        // Only the waiting list is checked for a duplicate, and an added trigger always starts
        // there.
        if (mTriggers.Contains(t))
        {
            return false;
        }
        mTriggers.Add(t);
        return true;
    }

    public void Update(float deltaTime)
    {
        if (FApp.World == null || !FApp.World.Active)
        {
            return;
        }

        if (!FApp.World.ControlPlayer.OnTurn)
        {
            return;
        }

        for (int x = 0; x < mActiveTriggers.Count; x++)
        {
            mActiveTriggers[x].Update();
        }

        bool exclusiveActive = false;

        for (int x = 0; x < mActiveTriggers.Count; x++)
        {
            FTrigger t = mActiveTriggers[x];

            // RemoveAt followed by x-- keeps the loop on the element that slid into slot x.
            if (t.Complete)
            {
                mActiveTriggers.RemoveAt(x);
                x--;
                mCompleteTriggers.Add(t);
            }
            else if (!t.Active)
            {
                // An active trigger that went inactive returns to the waiting list and can be
                // invoked again later in this same call.
                mActiveTriggers.RemoveAt(x);
                x--;
                mTriggers.Add(t);
            }
            else if (t.Exclusive)
            {
                exclusiveActive = true;
            }
        }

        // don't allow any unique triggers to activate if there is already a unique one going
        if (exclusiveActive)
        {
            return;
        }

        for (int x = 0; x < mTriggers.Count; x++)
        {
            FTrigger t = mTriggers[x];

            if (!t.CanInvoke())
            {
                continue;
            }

            if (!t.Invoke())
            {
                continue;
            }

            // A trigger that invokes but ends neither complete nor active stays in the waiting
            // list.
            if (t.Complete)
            {
                mTriggers.RemoveAt(x);
                x--;
                mCompleteTriggers.Add(t);
            }
            else if (t.Active)
            {
                mTriggers.RemoveAt(x);
                x--;
                mActiveTriggers.Add(t);
                // immediately jump out if a unique one is activated
                if (t.Exclusive)
                {
                    break;
                }
            }
        }
    }
}
