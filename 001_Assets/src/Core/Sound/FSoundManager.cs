/*
 * Plays sounds from a name-keyed table of FSoundSet definitions that LoadXml fills from XML, and
 * in play mode LoadXml also builds a pool of up to 64 reusable FAudioHelper objects that
 * PlayClipAtPoint draws from. Playback looks up a set by name and scales the caller's volume by
 * EffectVolume. Music and the ambient bed are each a LoopingSoundCategory, which holds at most one
 * looping helper and fades the old one out when a different set is requested. ExistSoundEntry
 * reference-counts a looping sound so it starts on the first request and fades out when the last
 * holder stops it. Setting MusicVolume or EffectVolume pushes the new level into whatever these
 * channels are currently playing.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// One shared looping sound per sound set name: the first AddRef starts it, and it fades out once
/// ReleaseRef brings the count to zero or below.
/// </summary>
public class ExistSoundEntry
{
    /// <summary>
    /// Number of AddRef calls not yet matched by ReleaseRef.
    /// </summary>
    protected int mRefCount;
    protected string mSoundSetName;
    protected FAudioHelper mCurrentAudioHelper;
    /// <summary>
    /// The set's MaxVolume, which is multiplied by the current EffectVolume whenever the level is
    /// applied.
    /// </summary>
    protected float mVolume = 1.0f;

    public ExistSoundEntry(string soundSetName)
    {
        mSoundSetName = soundSetName;

        // Requires the name to be registered, since PlaybackInfo is read from the lookup result
        // without a null check.
        var soundSet = FApp.SoundManager.GetSoundSet(mSoundSetName);
        mVolume = soundSet.PlaybackInfo.MaxVolume;
    }

    public void AddRef()
    {
        if (mCurrentAudioHelper == null)
        {
            // Playback starts only when no helper is held, so repeated AddRef calls share one
            // looping sound; it starts at volume 0 so FadeIn can ramp it up over 0.25 seconds to
            // EffectVolume times the set volume.
            mCurrentAudioHelper = FApp.SoundManager.PlaySoundSet(mSoundSetName, 0, 1, true, false);

            if (mCurrentAudioHelper != null)
            {
                mCurrentAudioHelper.FadeIn(0.25f, FApp.SoundManager.EffectVolume * mVolume, 0);
            }
        }
        // The count rises even if PlaySoundSet returned null, and the next AddRef will try to
        // start playback again.
        mRefCount++;
    }

    public void ReleaseRef()
    {
        mRefCount--;

        // Example: two AddRef calls and then one ReleaseRef leave a count of 1, so the sound keeps
        // playing; the second ReleaseRef brings the count to 0 and the sound fades out.
        if (mRefCount > 0)
        {
            return;
        }
        else if (mRefCount < 0)
        {
            // The count is not clamped, so it stays negative until enough AddRef calls bring it
            // back up.
            Debug.LogWarning("Too many sounds were released");
        }

        if (mCurrentAudioHelper == null)
        {
            return;
        }

        mCurrentAudioHelper.FadeOut(0.25f, true);
        // Clearing the reference makes the next AddRef start a fresh helper rather than reuse the
        // one that is fading out.
        mCurrentAudioHelper = null;
    }

    public void VolumeChange()
    {
        if (mCurrentAudioHelper != null)
        {
            // Called by the EffectVolume setter; the new level applies at once, without a fade.
            mCurrentAudioHelper.SetVolume(mVolume * FApp.SoundManager.EffectVolume);
        }
    }
}

/// <summary>
/// A single channel, such as music or ambient, that plays at most one looping sound set at a time
/// and fades the old one out before starting a new one.
/// </summary>
public class LoopingSoundCategory
{
    protected FAudioHelper mCurrentAudioHelper;
    protected string mCurrentSoundSetName;
    /// <summary>
    /// MaxVolume of the current set; both Play and SetVolume multiply the channel volume by it.
    /// </summary>
    protected float mSoundSetVolume = 1.0f;

    public LoopingSoundCategory()
    {
    }

    public void Play(string soundsetName, float volume, float fadeOutTime, float fadeInTime, bool fadeIfNotCrossFading, float fadeInStartDelay)
    {
        // Asking for the set that is already playing does nothing, so the track does not restart.
        // FadeOut clears the name, so the same set can be played again after a fade-out.
        if (soundsetName == mCurrentSoundSetName)
        {
            return;
        }

        // FadeOut returns true only if something was playing, and that result decides whether the
        // new sound fades in or starts at its full level.
        var crossfading = this.FadeOut(fadeOutTime);

        var soundSet = FApp.SoundManager.GetSoundSet(soundsetName);
        // Same precondition as ExistSoundEntry: the name must exist in SoundSets.
        mSoundSetVolume = soundSet.PlaybackInfo.MaxVolume;

        mCurrentAudioHelper = FApp.SoundManager.PlaySoundSet(soundsetName, 0, 1, true, false);
        // On failure the name stays null, so a later Play with the same name tries again.
        if (mCurrentAudioHelper == null)
        {
            return;
        }

        // Example: switching from one track to another fades the new one in over fadeInTime after
        // fadeInStartDelay, while starting from silence sets the volume at once unless
        // fadeIfNotCrossFading is true.
        if (crossfading || fadeIfNotCrossFading)
        {
            mCurrentAudioHelper.FadeIn(fadeInTime, volume * mSoundSetVolume, fadeInStartDelay);
        }
        else
        {
            mCurrentAudioHelper.SetVolume(volume * mSoundSetVolume);
        }

        // The name is set only after a helper exists, so it is non-null exactly while a helper is
        // held.
        mCurrentSoundSetName = soundsetName;
    }

    /// <summary>
    /// Returns whether a sound was playing, and drops the helper at once so the fading sound can no
    /// longer be changed through this channel.
    /// </summary>
    public bool FadeOut(float fadeOutTime)
    {
        if (mCurrentAudioHelper == null)
        {
            return false;
        }

        mCurrentAudioHelper.FadeOut(fadeOutTime, true);
        mCurrentAudioHelper = null;
        mCurrentSoundSetName = null;
        return true;
    }

    public bool IsPlaying()
    {
        if (mCurrentAudioHelper == null)
        {
            return false;
        }
        // Reads isPlaying from the helper's audio component.
        return mCurrentAudioHelper.audio.isPlaying;
    }
    
    public void SetVolume(float volume)
    {
        if (mCurrentAudioHelper != null)
        {
            // Uses the same scaling as Play, so the channel volume stays relative to the set's
            // MaxVolume.
            mCurrentAudioHelper.SetVolume(mSoundSetVolume * volume);
        }
    }
}

public class FSoundManager
{
    public static float DefaultMusicVolume = 0.5f;
    public static float DefaultEffectVolume = 1.0f;
    public Dictionary<string, FSoundSet> SoundSets = new Dictionary<string, FSoundSet>();

    protected float mMusicVolume = 0.5f;
    protected float mEffectVolume = 1.0f;
    /// <summary>
    /// Idle helpers: GetAudioHelper takes one from the end of the list and ReleaseHelper appends
    /// one.
    /// </summary>
    protected List<FAudioHelper> mFreeHelpers = new List<FAudioHelper>();
    protected LoopingSoundCategory mMusic = new LoopingSoundCategory();
    protected LoopingSoundCategory mAmbientBed = new LoopingSoundCategory();

    /// <summary>
    /// Keyed by sound set name. An entry is created by the first PlayExistSound for that name and
    /// is never removed, so its count carries over between stops.
    /// </summary>
    protected Dictionary<string, ExistSoundEntry> mExistSoundEntries = new Dictionary<string, ExistSoundEntry>();

    public FSoundManager()
    {
    }
    
    public float MusicVolume
    {
        get
        {
            return mMusicVolume;
        }

        set
        {
            mMusicVolume = value;
            // This setter changes only the music channel.
            mMusic.SetVolume(mMusicVolume);
        }
    }
    
    public float EffectVolume
    {
        get
        {
            return mEffectVolume;
        }

        set
        {
            mEffectVolume = value;
            // Effect volume reaches the ambient bed and every ExistSoundEntry; sounds already
            // started by the PlaySoundSet overloads are not updated here.
            mAmbientBed.SetVolume(mEffectVolume);

            foreach (var entry in mExistSoundEntries)
            {
                entry.Value.VolumeChange();
            }
        }
    }
    
    public static FSoundManager CreateFromXmlFile(string filename)
    {
        FSoundManager result = new FSoundManager();

        // If LoadXmlAsset returns null, the manager is returned with no sound sets and no helper
        // pool.
        XmlElement root = FUtil.LoadXmlAsset(filename);
        if (root != null)
        {
            result.LoadXml(root);
        }

        return result;
    }

    public bool LoadXml(XmlElement root)
    {
        // Outside play mode nothing is loaded and the method reports success.
        if (!Application.isPlaying)
        {
            return true;
        }

        bool allValid = true;

        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            // Each element child is parsed as one sound set. An invalid one makes the result
            // false, but loading continues with the rest.
            FSoundSet sndSet = new FSoundSet();
            bool valid = sndSet.LoadXml(node as XmlElement);

            if (valid)
            {
                // The first definition of a name wins, and later duplicates are skipped without
                // making the result false.
                if (SoundSets.ContainsKey(sndSet.Name))
                    continue;
                SoundSets.Add(sndSet.Name, sndSet);
            }
            else
            {
                allValid = false;
            }
        }

        if (Application.isPlaying)
        {
            GameObject prefab = FApp.PrefabPool.GetPrefab("AudioHelper");
            if (prefab == null)
            {
                // A missing prefab returns false even if every set was valid, and leaves the pool
                // empty, so PlayClipAtPoint returns null.
                return false;
            }

            GameObject mEffectPoolParent = new GameObject("zzzzzzAudioHelpers");
            // The parent object is kept across scene loads so the pooled helpers survive them.
            GameObject.DontDestroyOnLoad(mEffectPoolParent);

            // After this loop, PlayClipAtPoint returns null whenever all pooled helpers are in
            // use.
            for (int i = 0; i < 64; i++)
            {
                GameObject go = Object.Instantiate(prefab) as GameObject;
                go.transform.parent = mEffectPoolParent.transform;

                GameObject.DontDestroyOnLoad(go);

                FAudioHelper helper = go.GetComponent<FAudioHelper>();
                if (helper == null)
                {
                    // Stops partway through; helpers created before this point stay in the pool.
                    return false;
                }

                // New helpers go through ReleaseHelper so they get the same OnReleaseObject reset
                // as helpers being returned.
                this.ReleaseHelper(helper);
            }
        }

        return allValid;
    }

    public FSoundSet GetSoundSet(string name)
    {
        FSoundSet result = null;
        if (SoundSets.TryGetValue(name, out result))
        {
            return result;
        }

        return null;
    }

    public FAudioHelper PlaySoundSet(string soundSetName)
    {
        // Non-looping playback at the origin with volume and pitch 1 and self-destruct on.
        return PlaySoundSetAtPoint(soundSetName, Vector3.zero, 1, 1, false, true);
    }

    public FAudioHelper PlaySoundSet(string soundSetName, float volume, float pitch, bool looping = false, bool selfDestruct = true)
    {
        return PlaySoundSetAtPoint(soundSetName, Vector3.zero, volume, pitch, looping, selfDestruct);
    }

    public FAudioHelper PlaySoundSetAtPoint(string soundSetName, Vector3 position, float volume = 1, float pitch = 1, bool looping = false, bool selfDestruct = true)
    {
		if (soundSetName == null)
			return null;
        FSoundSet soundSet = GetSoundSet(soundSetName);

        if (soundSet == null)
        {
            return null;
        }

        // The caller's volume is a multiplier: volume 0.5 with EffectVolume 0.8 passes 0.4. The
        // looping classes pass 0 and set the real level afterwards.
        var result = soundSet.PlayAtPoint(position, volume * EffectVolume, pitch, looping, selfDestruct);

        return result;
    }

    public FAudioHelper GetAudioHelper()
    {
        // Takes the last free helper so removal is cheap; an empty pool gives null.
        var i = mFreeHelpers.Count - 1;
        if (i < 0)
            return null;
        var helper = mFreeHelpers[i];
        mFreeHelpers.RemoveAt(i);
        return helper;
    }

    public FAudioHelper PlayClipAtPoint(AudioClip clip, Vector3 position, float volume, float pitch, bool looping, bool selfDestruct)
    {
        FAudioHelper helper = GetAudioHelper();

        if (helper == null)
        {
            return null;
        }

        helper.PlayAtPoint(clip, position, volume * EffectVolume, pitch, looping, selfDestruct);

        return helper;
    }

    public void ReleaseHelper(FAudioHelper helper)
    {
        // Resets the helper before pooling. There is no duplicate check, so each helper must be
        // released only once.
        helper.OnReleaseObject();
        mFreeHelpers.Add(helper);
    }


    public void PlayMusic(string soundsetName, float fadeOutTime = 1.0f, float fadeInTime = 0.25f, bool fadeIfNotCrossFading = false, float fadeInStartDelay = 1.0f)
    {
        // When FConfig.Music is off the request is ignored and any current music is left as it is.
        if (!FConfig.Music)
        {
            return;
        }

        mMusic.Play(soundsetName, MusicVolume, fadeOutTime, fadeInTime, fadeIfNotCrossFading, fadeInStartDelay);
    }

    public bool FadeOutMusic(float fadeTime)
    {
        return mMusic.FadeOut(fadeTime);
    }

    public bool IsMusicPlaying()
    {
        return mMusic.IsPlaying();
    }

    public void PlayAmbientBed(string soundsetName, float fadeOutTime = 0.25f, float fadeInTime = 0.25f, bool fadeIfNotCrossFading = false, float fadeInStartDelay = 0.0f)
    {
        // The ambient bed uses EffectVolume rather than MusicVolume and is not gated by
        // FConfig.Music.
        mAmbientBed.Play(soundsetName, EffectVolume, fadeOutTime, fadeInTime, fadeIfNotCrossFading, fadeInStartDelay);
    }

    public bool FadeOutAmbientBed(float fadeTime)
    {
        return mAmbientBed.FadeOut(fadeTime);
    }
	/// <summary>
	/// Callers share one looping sound per name, and each call must be paired with a
	/// StopExistSound.
	/// </summary>
	public void PlayExistSound(string soundSetName)
    {
        ExistSoundEntry existSoundEntry;
        if (!mExistSoundEntries.TryGetValue(soundSetName, out existSoundEntry))
        {
            existSoundEntry = new ExistSoundEntry(soundSetName);
            mExistSoundEntries.Add(soundSetName, existSoundEntry);
        }

        existSoundEntry.AddRef();
    }
	public void StopExistSound(string soundSetName)
    {
        ExistSoundEntry existSoundEntry = null;
        // Stopping a name that was never played does nothing.
        mExistSoundEntries.TryGetValue(soundSetName, out existSoundEntry);

        if (existSoundEntry == null)
        {
            return;
        }

        existSoundEntry.ReleaseRef();
    }
}
