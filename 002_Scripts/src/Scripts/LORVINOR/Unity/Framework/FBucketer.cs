using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

// info for a bucket - threshold values
public class FBucketInfo
{
    public List<float> Thresholds = new List<float>();

    public FBucketInfo()
    {
    }

    /// <summary>
    /// Reads "Threshold" children (one Value each) and "Thresholds" children (a Start/End/Increment
    /// range), ignoring any other element. Values are appended, so a second call adds to the first.
    /// Returns false only when the list is still empty.
    /// </summary>
    public bool LoadXml(XmlElement root)
    {
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement child = node as XmlElement;
            if (child == null)
            {
                continue;
            }

            if (child.Name == "Threshold")
            {
                float val;
                // The invariant culture makes "1.5" parse the same on every device locale, and
                // AllowThousands also accepts "1,000".
                if (!float.TryParse(child.GetAttribute("Value"), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val))
                {
                    Debug.LogError("invalid bucket threshold value");
                    continue;
                }

                Thresholds.Add(val);
            }
            else if (child.Name == "Thresholds")
            {
                // two different ways to do this

                // start, end, inc
                float start;
                // A missing or unparsable Start, End or Increment skips the whole range without
                // logging, unlike a bad single Threshold.
                if (!float.TryParse(child.GetAttribute("Start"), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out start))
                {
                    continue;
                }
                float end;
                if (!float.TryParse(child.GetAttribute("End"), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out end))
                {
                    continue;
                }
                float inc;
                if (!float.TryParse(child.GetAttribute("Increment"), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out inc))
                {
                    continue;
                }
                // End is included when the accumulated value lands on it exactly, e.g. Start 0,
                // End 10, Increment 5 adds 0, 5 and 10.
                for (float val = start; val <= end; val += inc)
                {
                    Thresholds.Add(val);
                }
            }
        }

        if (Thresholds.Count <= 0)
        {
            return false;
        }

        // The sort is required: IndexOfFirstAbove scans in order, and Bucket reads neighbouring
        // entries as lower and upper bounds. Duplicates are kept.
        Thresholds.Sort();
        return true;
    }

    // return the 'bucket index' of the first threshold value above the specified value
    public int IndexOfFirstAbove(float val)
    {
        // Needs at least one threshold, which LoadXml guarantees for stored entries. With
        // {10,20,30}: 5 gives 0, 10 gives 1, 25 and 30 give 2, 31 gives 3. The last bucket
        // includes its upper bound.
        int numThresholds = Thresholds.Count;

        // [0,t0) [t0,t1)..[t4,t5) [t5,...)
        for (int i = 0; i < numThresholds - 1; i++)
        {
            if (val < Thresholds[i])
            {
                return i;
            }
        }

        if (val <= Thresholds[numThresholds - 1])
        {
            return numThresholds - 1;
        }

        return numThresholds;
    }

    // return a string describing the bucket the specified value fits in
    public string Bucket(float val)
    {
        // With {10,20,30}: 5 gives "< 10", 15 gives "10-20", 30 gives "20-30", 31 gives "> 30".
        // With the single threshold {10}, 10 itself gives "< 10".
        int ndx = IndexOfFirstAbove(val);
        if (ndx == 0)
        {
            return "< " + Thresholds[0];
        }
        if (ndx >= Thresholds.Count)
        {
            return "> " + Thresholds[Thresholds.Count - 1];
        }

        return Thresholds[ndx - 1].ToString() + "-" + Thresholds[ndx];
    }
}

// support for arbitrary key => value 'bucketing'
// the idea here is to allow us to track, by characters say, instead of
//  by particular character level.  Then, for example, we could send a
//  json telemetry event saying character level - character 'bucket'.
// we seem to want to minimize json/xml stuff (elsewhere) from the main gameplay project
//  so, create a custom bucket file format here.
//
// NOTE: is it possible that we don't care about buckets at other levels?
//       if we can assert this, we can simplify a bit
public class FBucketer
{
    /// <summary>
    /// Shared by every caller. Calling Init again with another file adds to the entries already
    /// here.
    /// </summary>
    protected static Dictionary<string, FBucketInfo> mBucketInfos = new Dictionary<string, FBucketInfo>();

    public static void Init(string filename)
    {
        XmlElement root = FUtil.LoadXmlAsset(filename);
        if (root == null)
        {
            return;
        }

        foreach(XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement child = node as XmlElement;
            if (child == null)
            {
                continue;
            }

            string name = child.GetAttribute("Name");
            if (name == null)
            {
                continue;
            }

            FBucketInfo bucketInfo = new FBucketInfo();
            // An element that yields no thresholds is dropped, and any entry already stored under
            // that name is kept.
            bool ok = bucketInfo.LoadXml(child);
            if (!ok)
            {
                continue;
            }

            // OK to overwrite existing info
            mBucketInfos[name] = bucketInfo;
        }
    }

    // NOTE: only supports float values right now - more could be added of course
    public static string Bucket(string bucketInfoName, float val)
    {
        FBucketInfo bucketInfo;
        // An unknown name gives an empty string, not an error.
        if (!mBucketInfos.TryGetValue(bucketInfoName, out bucketInfo))
        {
            return String.Empty;
        }

        return bucketInfo.Bucket(val);
    }
}
