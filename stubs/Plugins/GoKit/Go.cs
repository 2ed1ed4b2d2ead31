// Replacement for GoKit, the tweening plug-in (not shipped with the game): Go keeps the running tweens and
// advances them each frame from a behaviour on a hidden GameObject it creates on first use. Only what the game calls.
using System.Collections.Generic;
using UnityEngine;

public class Go : MonoBehaviour
{
	static Go sInstance;
	static List<AbstractGoTween> sTweens = new List<AbstractGoTween>();

	public static GoTween to(object target, float duration, GoTweenConfig config)
	{
		GoTween tween = new GoTween(target, duration, config);
		addTween(tween);
		return tween;
	}

	// Starts the tween (once); it runs until it completes or is destroyed.
	public static void addTween(AbstractGoTween tween)
	{
		if (sInstance == null)
		{
			GameObject go = new GameObject("GoKit");
			DontDestroyOnLoad(go);
			sInstance = go.AddComponent<Go>();
		}
		if (!tween.mKilled && !sTweens.Contains(tween)) sTweens.Add(tween);
	}

	// Destroys the running GoTweens whose target is this object.
	public static void killAllTweensWithTarget(object target)
	{
		foreach (AbstractGoTween tween in sTweens.ToArray())
			if (tween is GoTween && ReferenceEquals(((GoTween)tween).target, target)) tween.destroy();
	}

	// Destroys every running tween, chains and flows included, that moves this object.
	public static void killAllAbstractTweensWithTarget(object target)
	{
		foreach (AbstractGoTween tween in sTweens.ToArray())
			if (tween.HasTarget(target)) tween.destroy();
	}

	internal static void removeTween(AbstractGoTween tween)
	{
		sTweens.Remove(tween);
	}

	void Update()
	{
		// Every tween moves by Time.deltaTime in Update here; GoKit also honours a tween's
		// timeScale and update type.
		float dt = Time.deltaTime;
		foreach (AbstractGoTween tween in sTweens.ToArray())
		{
			if (!tween.mKilled) tween.GoTo(tween.mElapsed + dt);
			if (tween.mKilled || tween.mFinished) sTweens.Remove(tween);
		}
	}

	// The scene was torn down: its tweens go with it.
	void OnDestroy()
	{
		if (ReferenceEquals(sInstance, this))
		{
			sInstance = null;
			sTweens.Clear();
		}
	}
}
