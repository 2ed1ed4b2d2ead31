/*
 * Plays a clip from an AudioSource at a world position and fades its volume in or out over frames
 * with coroutines, using a smoothstep-shaped curve. When playback ends it hands itself back
 * through FApp.SoundManager.ReleaseHelper. Each public volume control first stops every running
 * coroutine, so only one fade or timed release is active at a time.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class FAudioHelper : MonoBehaviour
{
    public FAudioHelper()
    {
    }
    
    protected void Start()
    {
        
    }
    
    /// <summary>
    /// Volume falls as the time left shrinks; with fadeTime 2 and 1 second left, ratio is 0.5
    /// before smoothing. A zero fadeTime skips the loop and stops at once.
    /// </summary>
    protected IEnumerator DoFadeOut(float baseVolume, float fadeTime, bool releaseWhenDone)
    {
        float fadeTimeRemaining = fadeTime;
        while (fadeTimeRemaining > 0)
        {
            float ratio = fadeTimeRemaining / fadeTime;
            ratio = FUtil.smoothstep(ratio);
            audio.volume = ratio * baseVolume;
            fadeTimeRemaining -= Time.deltaTime;
            yield return null;
        }
        audio.Stop();
        
        if (releaseWhenDone)
        {
            Release();
        }
    }
    
    /// <summary>
    /// Waits out the delay frame by frame, then starts playback and raises volume with 1 - ratio,
    /// mirroring the fade-out.
    /// </summary>
    protected IEnumerator DoFadeIn(float targetVolume, float fadeTime, float startDelayTime)
    {
        if (startDelayTime > 0)
        {
            audio.Stop();
        }
        
        float delayTimeRemaining = startDelayTime;
        while (delayTimeRemaining > 0)
        {
            delayTimeRemaining -= Time.deltaTime;
            yield return null;
        }
        
        audio.Play();
        
        float fadeTimeRemaining = fadeTime;
        while (fadeTimeRemaining > 0)
        {
            float ratio = fadeTimeRemaining / fadeTime;
            ratio = FUtil.smoothstep(ratio);
            audio.volume = (1 - ratio) * targetVolume;
            fadeTimeRemaining -= Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Restores default clip, pitch, volume and looping and cancels coroutines so the next use
    /// starts from a known state.
    /// </summary>
    public void OnReleaseObject()
    {
        audio.Stop();
        audio.clip = null;
        audio.pitch = 1.0f;
        audio.volume = 1.0f;
        audio.loop = false;

        StopAllCoroutines();
    }

    public void PlayAtPoint(AudioClip clip, Vector3 position, float volume, float pitch,
                            bool looping = false, bool selfDestruct = true)
    {
        transform.position = position;
        audio.clip = clip;
        audio.volume = volume;
        audio.pitch = pitch;
        audio.loop = looping;

        // At or below FUtil.Epsilon the clip is set but not started, though the release timer
        // below still runs.
        if (volume > FUtil.Epsilon)
        {
            audio.Play();
        }

        if (selfDestruct)
        {
            StartCoroutine(WaitThenRelease());
        }

    }

    public void SetVolume(float volume)
    {
        // Also cancels a pending WaitThenRelease, so the helper is no longer released
        // automatically.
        StopAllCoroutines();
        if (!audio.isPlaying)
        {
            audio.Play();
        }
        audio.volume = volume;
    }
    
    public void FadeOut(float fadeTime, bool releaseWhenDone)
    {
        StopAllCoroutines();
        StartCoroutine(DoFadeOut(audio.volume, fadeTime, releaseWhenDone));
    }
    
    public void FadeIn(float fadeTime, float targetVolume, float startDelayTime)
    {
        StopAllCoroutines();
        if (startDelayTime > 0)
        {
            audio.Stop();
        }
        StartCoroutine(DoFadeIn(targetVolume, fadeTime, startDelayTime));
    }

    public void Release()
    {
        FApp.SoundManager.ReleaseHelper(this);
    }

    protected IEnumerator WaitThenRelease()
    {
        // The 0.1 second margin lets the clip finish; a 2.0 second clip is released after 2.1
        // seconds.
        float waitTime = audio.clip.length + 0.1f;
        yield return new WaitForSeconds(waitTime);
        Release();
    }
}
