// Replacement for GoKit's tweens (the plug-in is not shipped with the game): a GoTween moves named public
// properties of its target (float, Vector2, Color) from their value at its start to the end values along an
// ease curve; chains and flows run tweens one after another or at set times. Only what the game calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Only the ease types the game uses; GoKit defines many more, such as Cubic, Elastic and Bounce.
/// </summary>
public enum GoEaseType { Linear, SineIn, SineOut, SineInOut, SineEaseIn, QuadIn, QuadOut, QuadInOut, QuintInOut, ExpoOut, BackIn, BackOut, BackEaseIn, BackEaseOut }

public enum GoLoopType { RestartFromBeginning, PingPong }

public abstract class AbstractGoTween
{
	internal float mElapsed;
	internal bool mStarted, mFinished, mKilled, mOwned;
	internal List<Action<AbstractGoTween>> mOnStart = new List<Action<AbstractGoTween>>();
	internal List<Action<AbstractGoTween>> mOnComplete = new List<Action<AbstractGoTween>>();

	internal abstract float TotalDuration { get; }
	internal abstract bool HasTarget(object target);
	protected virtual void Begin() { }
	protected abstract void Apply(float time);

	// Sets the tween to this time since its start: it begins on the first call and completes at its end.
	internal void GoTo(float time)
	{
		if (mKilled || mFinished) return;
		if (!mStarted)
		{
			mStarted = true;
			Begin();
			Fire(mOnStart);
		}
		float total = TotalDuration;
		mElapsed = Math.Min(time, total);
		Apply(mElapsed);
		if (time >= total)
		{
			mFinished = true;
			Fire(mOnComplete);
		}
	}

	void Fire(List<Action<AbstractGoTween>> handlers)
	{
		foreach (Action<AbstractGoTween> handler in handlers.ToArray()) handler(this);
	}

	// Runs the tween, unless a chain or flow runs it.
	public void play()
	{
		if (!mOwned) Go.addTween(this);
	}

	// Stops the tween where it is, without completing it.
	public void destroy()
	{
		mKilled = true;
		Go.removeTween(this);
	}

	public void setOnCompleteHandler(Action<AbstractGoTween> onComplete)
	{
		mOnComplete.Clear();
		mOnComplete.Add(onComplete);
	}
}

public class GoTween : AbstractGoTween
{
	internal readonly object target;
	float mDuration;
	GoTweenConfig mConfig;
	PropertyInfo[] mProperties;
	object[] mStart, mEnd;

	public GoTween(object target, float duration, GoTweenConfig config, Action<AbstractGoTween> onComplete = null)
	{
		this.target = target;
		mDuration = duration;
		mConfig = config;
		mOnStart.AddRange(config.mOnStart);
		mOnComplete.AddRange(config.mOnComplete);
		if (onComplete != null) mOnComplete.Add(onComplete);
	}

	internal override float TotalDuration
	{
		get { return mConfig.mIterations < 0 ? float.PositiveInfinity : mDuration * mConfig.mIterations; }
	}

	internal override bool HasTarget(object t) { return ReferenceEquals(target, t); }

	// Reads the start values now, so a tween queued behind another starts where that one left off.
	protected override void Begin()
	{
		int n = mConfig.mProps.Count;
		mProperties = new PropertyInfo[n];
		mStart = new object[n];
		mEnd = new object[n];
		for (int i = 0; i < n; i++)
		{
			GoTweenConfig.Prop p = mConfig.mProps[i];
			PropertyInfo info = FindProperty(target.GetType(), p.Name);
			if (info == null || info.PropertyType != p.Value.GetType())
			{
				Debug.LogError("GoTween: " + target.GetType().Name + " has no read/write " + p.Value.GetType().Name + " property " + p.Name);
				continue;
			}
			mProperties[i] = info;
			mStart[i] = info.GetValue(target, null);
			mEnd[i] = p.Relative ? Add(mStart[i], p.Value) : p.Value;
		}
	}

	protected override void Apply(float time)
	{
		float f = 1f;
		if (mDuration > 0f)
		{
			int iterations = mConfig.mIterations;
			int iteration = (int)(time / mDuration);
			float local = time - iteration * mDuration;
			if (iterations >= 0 && iteration >= iterations)
			{
				iteration = iterations - 1;
				local = mDuration;
			}
			f = local / mDuration;
			if (mConfig.mLoopType == GoLoopType.PingPong && (iteration & 1) == 1) f = 1f - f;
		}
		float e = f >= 1f ? 1f : (f <= 0f ? 0f : Ease(mConfig.mEaseType, f));
		for (int i = 0; i < mProperties.Length; i++)
		{
			if (mProperties[i] == null) continue;
			object value = e == 1f ? mEnd[i] : (e == 0f ? mStart[i] : Lerp(mStart[i], mEnd[i], e));
			mProperties[i].SetValue(target, value, null);
		}
	}

	// The most derived public read/write property of that name (a subclass may hide a base one with 'new').
	static PropertyInfo FindProperty(Type type, string name)
	{
		for (Type t = type; t != null; t = t.BaseType)
		{
			PropertyInfo p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			if (p != null && p.CanRead && p.CanWrite) return p;
		}
		return null;
	}

	static object Add(object a, object b)
	{
		if (a is float) return (float)a + (float)b;
		if (a is Vector2) return (Vector2)a + (Vector2)b;
		return (Color)a + (Color)b;
	}

	// Not clamped: Back curves overshoot.
	static object Lerp(object a, object b, float t)
	{
		if (a is float) return (float)a + ((float)b - (float)a) * t;
		if (a is Vector2) return (Vector2)a + ((Vector2)b - (Vector2)a) * t;
		return (Color)a + ((Color)b - (Color)a) * t;
	}

	// The ease curves, t from 0 to 1.
	static float Ease(GoEaseType type, float t)
	{
		const float s = 1.70158f;
		switch (type)
		{
			case GoEaseType.SineIn:
			case GoEaseType.SineEaseIn: return 1f - (float)Math.Cos(t * Math.PI / 2);
			case GoEaseType.SineOut: return (float)Math.Sin(t * Math.PI / 2);
			case GoEaseType.SineInOut: return (1f - (float)Math.Cos(t * Math.PI)) / 2f;
			case GoEaseType.QuadIn: return t * t;
			case GoEaseType.QuadOut: return t * (2f - t);
			case GoEaseType.QuadInOut: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
			case GoEaseType.QuintInOut: return t < 0.5f ? 16f * t * t * t * t * t : 1f - 16f * (float)Math.Pow(1f - t, 5);
			case GoEaseType.ExpoOut: return 1f - (float)Math.Pow(2, -10 * t);
			case GoEaseType.BackIn:
			case GoEaseType.BackEaseIn: return t * t * ((s + 1f) * t - s);
			case GoEaseType.BackOut:
			case GoEaseType.BackEaseOut: { float u = t - 1f; return 1f + u * u * ((s + 1f) * u + s); }
			default: return t;
		}
	}
}

// What a tween moves and how; one config may serve several tweens.
public class GoTweenConfig
{
	internal struct Prop
	{
		public string Name;
		public object Value;
		public bool Relative;
	}

	internal List<Prop> mProps = new List<Prop>();
	internal GoEaseType mEaseType = GoEaseType.Linear;
	internal int mIterations = 1;
	internal GoLoopType mLoopType = GoLoopType.RestartFromBeginning;
	internal List<Action<AbstractGoTween>> mOnStart = new List<Action<AbstractGoTween>>();
	internal List<Action<AbstractGoTween>> mOnComplete = new List<Action<AbstractGoTween>>();

	GoTweenConfig AddProp(string name, object value, bool isRelative)
	{
		mProps.Add(new Prop { Name = name, Value = value, Relative = isRelative });
		return this;
	}

	public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false) { return AddProp(propertyName, endValue, isRelative); }
	public GoTweenConfig vector2Prop(string propertyName, Vector2 endValue, bool isRelative = false) { return AddProp(propertyName, endValue, isRelative); }
	public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false) { return AddProp(propertyName, endValue, isRelative); }

	public GoTweenConfig setEaseType(GoEaseType easeType)
	{
		mEaseType = easeType;
		return this;
	}

	// -1 repeats for ever.
	public GoTweenConfig setIterations(int iterations, GoLoopType loopType = GoLoopType.RestartFromBeginning)
	{
		mIterations = iterations;
		mLoopType = loopType;
		return this;
	}

	public GoTweenConfig onStart(Action<AbstractGoTween> onStart)
	{
		mOnStart.Add(onStart);
		return this;
	}

	public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
	{
		mOnComplete.Add(onComplete);
		return this;
	}

	// The game also hands over plain methods, such as a node's RemoveFromContainer.
	public GoTweenConfig onComplete(Action onComplete)
	{
		mOnComplete.Add(tween => onComplete());
		return this;
	}
}

// Tweens placed on one timeline, each started at its own time.
public abstract class AbstractGoTweenCollection : AbstractGoTween
{
	List<float> mStarts = new List<float>();
	List<AbstractGoTween> mItems = new List<AbstractGoTween>();
	protected float mTotal;

	protected void Place(float startTime, AbstractGoTween tween)
	{
		tween.mOwned = true;
		int i = mItems.Count;
		while (i > 0 && mStarts[i - 1] > startTime) i--;
		mStarts.Insert(i, startTime);
		mItems.Insert(i, tween);
		mTotal = Math.Max(mTotal, startTime + tween.TotalDuration);
	}

	internal override float TotalDuration { get { return mTotal; } }

	internal override bool HasTarget(object target)
	{
		foreach (AbstractGoTween tween in mItems)
			if (tween.HasTarget(target)) return true;
		return false;
	}

	protected override void Apply(float time)
	{
		for (int i = 0; i < mItems.Count; i++)
			if (time >= mStarts[i]) mItems[i].GoTo(time - mStarts[i]);
	}
}

// Tweens and pauses one after another.
public class GoTweenChain : AbstractGoTweenCollection
{
	public GoTweenChain append(AbstractGoTween tween)
	{
		Place(mTotal, tween);
		return this;
	}

	public GoTweenChain appendDelay(float delay)
	{
		mTotal += delay;
		return this;
	}
}

// Tweens each started at a given time from the flow's start.
public class GoTweenFlow : AbstractGoTweenCollection
{
	public GoTweenFlow insert(float startTime, AbstractGoTween tween)
	{
		Place(startTime, tween);
		return this;
	}
}
