/*
 * Holds two static lists of tips loaded from the Data/Tips XML asset: ordinary tips, handed out in
 * rotation by GetNextTip, and fail tips, looked up by name. Init must run first. It restores the
 * rotation position from player data before loading, and GetNextTip writes each new position back
 * so the rotation carries on from where the player left it.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FTipManager
{
    protected static List<FTip> mTips = new List<FTip>();
    protected static List<FTip> mFailTips = new List<FTip>();

    /// <summary>
    /// Position of the last tip returned. GetNextTip advances it before reading, so the stored
    /// value names the tip already shown.
    /// </summary>
    protected static int mCurrentIndex = 0;

    public static bool Init()
    {
        mCurrentIndex = FApp.PlayerData.TipIndex;

        XmlElement root = FUtil.LoadXmlAsset("Data/Tips");
        if (root == null)
        {
            return false;
        }

        bool success = LoadXml(root);
        if (!success)
        {
            return false;
        }

        return true;
    }

    public static bool LoadXml(XmlElement root)
    {
        // Entries are appended to whatever the static lists already hold.
        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            if (child.Name == "Tip")
            {
                // Each tip's ID is the list count before the add, so a tip that fails to read
                // leaves no gap in the IDs.
                FTip t = new FTip(mTips.Count);
                bool s = t.ReadXml(child as XmlElement, "Tip");
                if (s)
                {
                    mTips.Add(t);
                }
            }
            else if (child.Name == "FailTip")
            {
                FTip t = new FTip(mFailTips.Count);
                bool s = t.ReadXml(child as XmlElement, "Tip");
                if (s)
                {
                    mFailTips.Add(t);
                }
            }
        }

        return true;
    }

    public static FTip GetNextTip()
    {
        if (mTips.Count == 0)
        {
            return null;
        }

        // Makes at most one full lap. With 3 tips and index 2 it checks 0, 1, then 2, skipping
        // tips unlocked at a level above the player's current one. If all are skipped it returns
        // null, and the index ends back where it began.
        for (int x = 0; x < mTips.Count; x++)
        {
            mCurrentIndex++;
            if (mCurrentIndex >= mTips.Count)
            {
                mCurrentIndex = 0;
            }

            if (mTips[mCurrentIndex].FirstValidLevel > FApp.PlayerData.CurrentLevel)
            {
                continue;
            }

            FApp.PlayerData.TipIndex = mCurrentIndex;
            return mTips[mCurrentIndex];
        }

        return null;
    }

    public static FTip GetFailTip(string name)
    {
        for (int x = 0; x < mFailTips.Count; x++)
        {
            if (mFailTips[x].Name == name)
            {
                return mFailTips[x];
            }
        }

        return null;
    }
}
