/*
 * Loads named sets of sound clips from XML and plays one entry of a set at a world position. Each
 * set picks an entry by weighted random choice, by fixed cycle, or by a cycle reshuffled on every
 * pass. It then plays the entry through FApp.SoundManager, with volume and pitch randomised at two
 * levels. The first level is the set's own range and the second is the chosen entry's range. A set
 * also ignores play requests that come closer together than MinTimeBetweenPlays.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FSoundPlaybackInfo {
    public float MinVolume = 1f;
    public float MaxVolume = 1f;
    public float MinPitch = 1f;
    public float MaxPitch = 1f;

    public FSoundPlaybackInfo() { }

    /// <summary>
    /// A single Volume or Pitch attribute sets both ends of its range, and MinX and MaxX can then
    /// override either end. An inverted pair is swapped, so Min never exceeds Max.
    /// </summary>
    public void LoadXml(XmlElement xmlRoot) {
        float v;
        if (FParse.TryFloat(xmlRoot.GetAttribute("Volume"), out v, 0f)) {
            this.MinVolume = v;
            this.MaxVolume = v;
        }
        this.MinVolume = xmlRoot.GetAttrib("MinVolume", this.MinVolume);
        this.MaxVolume = xmlRoot.GetAttrib("MaxVolume", this.MaxVolume);
        if (this.MinVolume > this.MaxVolume) {
            FUtil.Swap(ref this.MinVolume, ref this.MaxVolume);
        }

        float p;
        if (FParse.TryFloat(xmlRoot.GetAttribute("Pitch"), out p, 0f)) {
            this.MinPitch = p;
            this.MaxPitch = p;
        }
        this.MinPitch = xmlRoot.GetAttrib("MinPitch", this.MinPitch);
        this.MaxPitch = xmlRoot.GetAttrib("MaxPitch", this.MaxPitch);
        if (this.MinPitch > this.MaxPitch) {
            FUtil.Swap(ref this.MinPitch, ref this.MaxPitch);
        }
    }

    /// <summary>
    /// The random factor scales the parent value. For example, a range of 0.5 to 0.5 with a parent
    /// of 0.8 gives 0.4.
    /// </summary>
    public float GetVolume(float parentVolume) {
        float childVol = FRandom.Generic.RangeFloat(this.MinVolume, this.MaxVolume);
        return childVol * parentVolume;
    }

    public float GetPitch(float parentPitch) {
        float childPitch = FRandom.Generic.RangeFloat(this.MinPitch, this.MaxPitch);
        return childPitch * parentPitch;
    }
}

public class FSoundSetEntry {
    public AudioClip Clip;
    public FSoundPlaybackInfo PlaybackInfo = new FSoundPlaybackInfo();
    public int Weight = 1;

    public FSoundSetEntry() { }

    public bool LoadXml(XmlElement xmlRoot) {
        string clipName = xmlRoot.GetAttribute("Name");
        if (clipName == null) {
            return false;
        }
        // Clips are looked up under the Sounds folder of Unity's Resources. A missing clip makes
        // LoadXml return false, and the set then leaves this entry out.
        this.Clip = Resources.Load("Sounds/" + clipName) as AudioClip;
        if (this.Clip == null) {
            return false;
        }
        this.PlaybackInfo.LoadXml(xmlRoot);
        this.Weight = xmlRoot.GetAttrib("Weight", this.Weight);
        return true;
    }

    public FAudioHelper PlayAtPoint(Vector3 position, float parentVolume, float parentPitch, bool looping, bool selfDestruct) {
        FAudioHelper helper = FApp.SoundManager.PlayClipAtPoint(this.Clip, position, this.PlaybackInfo.GetVolume(parentVolume), this.PlaybackInfo.GetPitch(parentPitch), looping, selfDestruct);
        return helper;
    }
}

public class FSoundSet {
    public enum SelectType {
        Random,
        Cycle,
        ShuffledCycle,
    }

    public string Name;
    public List<FSoundSetEntry> Entries = new List<FSoundSetEntry>();
    public FSoundPlaybackInfo PlaybackInfo = new FSoundPlaybackInfo();
    public float MinTimeBetweenPlays = 0.01f;

    /// <summary>
    /// Starts as Random, the enum's first value, and stays so unless SelectType parses.
    /// </summary>
    protected SelectType mSelectType;
    protected int mCurrentIndex;
    protected int mTotalWeight;
    protected float mLastTimePlayed = float.NegativeInfinity;

    public FSoundSet() { }

    public bool LoadXml(XmlElement xmlRoot) {
        this.Name = xmlRoot.GetAttribute("Name");
        FUtil.EnumTryParse<SelectType>(xmlRoot.GetAttribute("SelectType"), ref this.mSelectType);
        this.MinTimeBetweenPlays = xmlRoot.GetAttrib("MinTimeBetweenPlays", this.MinTimeBetweenPlays);
        this.PlaybackInfo.LoadXml(xmlRoot);
        foreach (XmlNode child in xmlRoot.ChildNodes) {
            if (child.NodeType != XmlNodeType.Element) continue;

            if (child.Name == "Sound") {
                FSoundSetEntry entry = new FSoundSetEntry();
                bool loaded = entry.LoadXml(child as XmlElement);
                if (loaded) {
                    this.Entries.Add(entry);
                    // Only entries that loaded add weight, so the total matches the Entries list
                    // used by SelectRandom.
                    this.mTotalWeight += entry.Weight;
                }
            }
        }
        // Placing the index past the end makes the first SelectCycle call roll over to 0, so a
        // shuffled cycle is also shuffled before its first play.
        this.mCurrentIndex = this.Entries.Count;
        return true;
    }

    protected FSoundSetEntry SelectRandom() {
        // The running sum finds the first entry whose cumulative weight exceeds the draw. For
        // weights 1 and 3, a draw of 0 picks the first entry, and draws of 1 to 3 pick the second.
        int randomNumber = FRandom.Generic.RangeInt(0, this.mTotalWeight - 1);
        int totalSoFarFar = 0;
        foreach (FSoundSetEntry entry in this.Entries) {
            totalSoFarFar += entry.Weight;
            if (randomNumber < totalSoFarFar) {
                return entry;
            }
        }
        return null;
    }

    protected FSoundSetEntry SelectCycle(bool shuffleOnRollover) {
        this.mCurrentIndex += 1;
        if (this.mCurrentIndex >= this.Entries.Count) {
            if (shuffleOnRollover && this.Entries.Count > 2) {
                // So that we don't accidentally play the same two sounds in a row at the end of the sequence
                int swapIndex = (int)FRandom.Generic.RangeUInt(0, (uint)(Entries.Count - 2));
                FSoundSetEntry temp = this.Entries[swapIndex];
                this.Entries[swapIndex] = this.Entries[0];
                this.Entries[0] = temp;
                FUtil.Shuffle(this.Entries, 1);
            }
            this.mCurrentIndex = 0;
        }
        return this.Entries[this.mCurrentIndex];
    }

    protected FSoundSetEntry Select() {
        switch (this.mSelectType) {
        case SelectType.Random: return this.SelectRandom();
        case SelectType.Cycle: return this.SelectCycle(false);
        case SelectType.ShuffledCycle: return this.SelectCycle(true);
        }
        return null;
    }

    public FAudioHelper PlayAtPoint(Vector3 position, float parentVolume = 1f, float parentPitch = 1f, bool looping = false, bool selfDestruct = true) {
        if (this.Entries.Count <= 0) {
            return null;
        }

        float timeSinceLastPlay = Time.time - this.mLastTimePlayed;
        if (timeSinceLastPlay < this.MinTimeBetweenPlays) {
            return null;
        }

        FSoundSetEntry entry = this.Select();
        if (entry == null) {
            return null;
        }

        // Volume and pitch are randomised twice: once by the set's range, and again by the entry's
        // range on top of that result.
        FAudioHelper helper = entry.PlayAtPoint(position, this.PlaybackInfo.GetVolume(parentVolume), this.PlaybackInfo.GetPitch(parentPitch), looping, selfDestruct);
        if (helper == null) {
            return null;
        }

        // The throttle clock only moves when a sound actually started. mLastTimePlayed begins at
        // negative infinity, so the very first request always passes the time check.
        this.mLastTimePlayed = Time.time;

        return helper;
    }
}
