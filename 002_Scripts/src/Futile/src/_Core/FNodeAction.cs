/*
 * Node actions form a tree: leaves such as delays, method calls and property tweens, and
 * composites that run sequences, parallel groups and repeats. Only top-level actions sit in the
 * static running list, which UpdateAll ticks each frame; children are begun and advanced by their
 * parent. Each Advance returns the time left over once the action is done (>= 0) or -1 while it
 * runs, and composites pass that leftover on so several steps can finish within one frame. When an
 * action finishes or is stopped, it is removed from the running list and from its node's Actions.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;

// Something a node does over time: node.AddAction(action) starts it, Futile's Update ticks it until it is done.
public class FNodeAction
{
	/// <summary>
	/// Top-level actions only; children are reached through their parent's Advance.
	/// </summary>
	protected static List<FNodeAction> sRunning = new List<FNodeAction> ();

	protected FNode mNode;
	/// <summary>
	/// Set by a composite's AddAction; a non-null parent keeps the action out of sRunning and makes
	/// Detach do nothing.
	/// </summary>
	protected internal FNodeAction mParent;
	/// <summary>
	/// Composites clear this on a child when it completes, so Stop and UpdateAll can tell whether a
	/// run is still under way.
	/// </summary>
	protected internal bool mIsRunning;

	public bool IgnoreStopOnDamage { get; set; }

	public virtual FNode Node {
		get { return mNode; }
		set { mNode = value; }
	}

	// Ticks every running action; called once a frame by Futile.
	public static void UpdateAll (float deltaTime)
	{
		if (sRunning.Count == 0) return;
		// A copy, so actions that finish, stop or start during this loop do not disturb the
		// iteration.
		List<FNodeAction> running = new List<FNodeAction> (sRunning);
		for (int i = 0; i < running.Count; ++i) {
			FNodeAction action = running[i];
			// An action stopped earlier in this same pass may still be in the copy; it is skipped.
			if (!action.mIsRunning) continue;
			// A leftover of zero also counts as done; only a negative result keeps it running.
			if (action.Advance (deltaTime) >= 0) action.Finish ();
		}
	}

	// (Re)starts the action from the beginning.
	public void Start ()
	{
		Begin ();
		// Calling Start on a running action resets it through Begin without adding it twice.
		if (mParent == null && !sRunning.Contains (this)) sRunning.Add (this);
	}

	// Stops the action where it is.
	public virtual void Stop ()
	{
		// HandleStopped runs only if the action was mid-run, so stopping a finished action does
		// not fire stop handlers.
		if (mIsRunning) {
			mIsRunning = false;
			HandleStopped ();
		}
		// Always detaches, so Stop also clears an action that never started from the lists.
		Detach ();
	}

	protected void Finish ()
	{
		// Unlike Stop, a normal finish calls no HandleStopped.
		mIsRunning = false;
		Detach ();
	}

	protected void Detach ()
	{
		// A child is owned by its parent, so only the top-level action leaves the lists.
		if (mParent != null) return;
		sRunning.Remove (this);
		if (mNode != null) mNode.Actions.Remove (this);
	}

	// Prepares a run; composites begin their children here.
	protected internal virtual void Begin ()
	{
		mIsRunning = true;
	}

	// Moves the action on by deltaTime: the time left over once it is done (>= 0), or -1 while it still runs.
	protected internal virtual float Advance (float deltaTime)
	{
		// The base action does nothing and completes on its first tick, with all the frame's time
		// left over.
		return deltaTime;
	}

	// The action was stopped before it finished.
	protected internal virtual void HandleStopped () {}

	/// <summary>
	/// Lets a caller check whether an action, or any child of a composite, drives the named
	/// property.
	/// </summary>
	public virtual bool TweensProperty (string propertyName)
	{
		return false;
	}
}

// Runs its actions one after another.
public class FNodeActionSequence : FNodeAction
{
	protected List<FNodeAction> mActions = new List<FNodeAction> ();
	protected int mIndex;

	public FNodeActionSequence () {}

	public FNodeActionSequence (params FNodeAction[] actions)
	{
		for (int i = 0; i < actions.Length; ++i) AddAction (actions[i]);
	}

	public void AddAction (FNodeAction action)
	{
		// Children share the composite's node and are marked as owned, so they are never ticked on
		// their own.
		action.Node = mNode;
		action.mParent = this;
		mActions.Add (action);
	}

	public override FNode Node {
		get { return mNode; }
		set {
			mNode = value;
			// Setting the node later, for example when the sequence is added to a node, passes it
			// down to every child.
			for (int i = 0; i < mActions.Count; ++i) mActions[i].Node = value;
		}
	}

	protected internal override void Begin ()
	{
		base.Begin ();
		mIndex = 0;
		// Only the first child begins now; each later one begins when its predecessor completes.
		if (mActions.Count > 0) mActions[0].Begin ();
	}

	protected internal override float Advance (float deltaTime)
	{
		while (mIndex < mActions.Count) {
			// The leftover carries into the next child in the same frame: Delay(0.5) then
			// Delay(0.3) with deltaTime 0.6 finishes the first with 0.1 left, begins the second
			// and advances it by 0.1, which returns -1.
			float left = mActions[mIndex].Advance (deltaTime);
			if (left < 0) return -1;
			mActions[mIndex].mIsRunning = false;
			++mIndex;
			if (mIndex < mActions.Count) mActions[mIndex].Begin ();
			deltaTime = left;
		}
		// An empty sequence finishes at once with the whole deltaTime.
		return deltaTime;
	}

	protected internal override void HandleStopped ()
	{
		// Stops the current child and every child not yet begun, so their stop handlers run too.
		for (int i = mIndex; i < mActions.Count; ++i) mActions[i].HandleStopped ();
	}

	public override bool TweensProperty (string propertyName)
	{
		for (int i = 0; i < mActions.Count; ++i) {
			if (mActions[i].TweensProperty (propertyName)) return true;
		}
		return false;
	}
}

// Runs its actions side by side; done when all are.
public class FNodeActionSpawn : FNodeActionSequence
{
	protected List<bool> mDone = new List<bool> ();

	public FNodeActionSpawn () {}

	public FNodeActionSpawn (params FNodeAction[] actions) : base (actions) {}

	protected internal override void Begin ()
	{
		// Does not call the sequence's Begin, which would begin only the first child.
		mIsRunning = true;
		mDone.Clear ();
		for (int i = 0; i < mActions.Count; ++i) {
			mActions[i].Begin ();
			mDone.Add (false);
		}
	}

	protected internal override float Advance (float deltaTime)
	{
		float leftOver = deltaTime;
		bool allDone = true;
		// Children added after Begin are begun here and given a done flag, so mDone matches
		// mActions in count.
		while (mDone.Count < mActions.Count) {
			mActions[mDone.Count].Begin ();
			mDone.Add (false);
		}
		for (int i = 0; i < mActions.Count; ++i) {
			if (mDone[i]) continue;
			float left = mActions[i].Advance (deltaTime);
			if (left < 0) {
				allDone = false;
			} else {
				mDone[i] = true;
				mActions[i].mIsRunning = false;
				// The spawn's leftover is the smallest leftover among children finishing this
				// frame: leftovers 0.2 and 0.05 give 0.05.
				leftOver = Mathf.Min (leftOver, left);
			}
		}
		// Cleared so the next Begin or HandleStopped sees no stale flags.
		if (allDone) mDone.Clear ();
		return allDone ? leftOver : -1;
	}

	// Also when stopped before it began (inside a sequence that had not reached it): what was not done is stopped.
	protected internal override void HandleStopped ()
	{
		for (int i = 0; i < mActions.Count; ++i) {
			if (i >= mDone.Count || !mDone[i]) mActions[i].HandleStopped ();
		}
	}
}

// Runs an action count times (-1: forever).
public class FNodeActionRepeat : FNodeActionSequence
{
	protected int mCount;
	protected int mDoneCount;

	public FNodeActionRepeat (int count, FNodeAction action) : base (action)
	{
		mCount = count;
	}

	protected internal override void Begin ()
	{
		mIsRunning = true;
		mDoneCount = 0;
		// A count of zero never begins the child, and Advance finishes at once.
		if (mCount != 0) mActions[0].Begin ();
	}

	protected internal override float Advance (float deltaTime)
	{
		if (mCount == 0) return deltaTime;
		while (true) {
			float left = mActions[0].Advance (deltaTime);
			if (left < 0) return -1;
			++mDoneCount;
			// A negative count never reaches this return, so it repeats until stopped.
			if (mCount > 0 && mDoneCount >= mCount) return left;
			// Delay(0.25) repeated 3 times with deltaTime 0.6: runs end with 0.35 and 0.1 left,
			// then the third run takes 0.1 and returns -1.
			mActions[0].Begin ();
			// a run that took no time waits for the next frame
			if (left >= deltaTime) return -1;
			deltaTime = left;
		}
	}

	protected internal override void HandleStopped ()
	{
		mActions[0].HandleStopped ();
	}
}

public class FNodeActionDelay : FNodeAction
{
	protected float mDuration;
	protected float mElapsed;

	public FNodeActionDelay (float seconds)
	{
		mDuration = seconds;
	}

	protected internal override void Begin ()
	{
		base.Begin ();
		mElapsed = 0;
	}

	protected internal override float Advance (float deltaTime)
	{
		mElapsed += deltaTime;
		// A 1-second delay ticked by 0.4 three times returns -1, -1, then 0.2.
		return mElapsed >= mDuration ? mElapsed - mDuration : -1;
	}
}

public class FNodeActionDelayFrame : FNodeAction
{
	protected int mFrames;
	protected int mFramesLeft;

	public FNodeActionDelayFrame (int frames)
	{
		mFrames = frames;
	}

	protected internal override void Begin ()
	{
		base.Begin ();
		mFramesLeft = mFrames;
	}

	protected internal override float Advance (float deltaTime)
	{
		// With frames = 2 the first two ticks return -1 and the third finishes; with 0 it finishes
		// on its first tick.
		if (mFramesLeft-- > 0) return -1;
		return deltaTime;
	}
}

// Calls a method; callOnStop: also called if the action is stopped before it got there.
public class FNodeActionCallMethod : FNodeAction
{
	protected Action mMethod;
	protected bool mCallOnStop;

	public FNodeActionCallMethod (Action method, bool callOnStop = false)
	{
		mMethod = method;
		mCallOnStop = callOnStop;
	}

	protected internal override float Advance (float deltaTime)
	{
		// Marked done before the call, so a direct Stop of this action from inside the method does
		// not run HandleStopped.
		mIsRunning = false;
		if (mMethod != null) mMethod ();
		return deltaTime;
	}

	protected internal override void HandleStopped ()
	{
		if (mCallOnStop && mMethod != null) mMethod ();
	}
}

// Moves a public property of the node, named as GoKit names them, over time with an ease curve.
public abstract class FNodeActionTweenProperty<T> : FNodeAction
{
	protected float mDuration;
	protected string mPropertyName;
	protected T mValue;
	protected bool mIsRelative;
	protected GoEaseType mEaseType;
	protected PropertyInfo mProperty;
	protected T mStart;
	protected T mEnd;
	protected float mElapsed;

	protected FNodeActionTweenProperty (float duration, string propertyName, T value, GoEaseType easeType, bool isRelative)
	{
		mDuration = duration;
		mPropertyName = propertyName;
		mValue = value;
		mEaseType = easeType;
		mIsRelative = isRelative;
	}

	protected abstract T Lerp (T from, T to, float t);
	protected abstract T Add (T a, T b);

	protected internal override void Begin ()
	{
		base.Begin ();
		mElapsed = 0;
		// Looked up on the node's runtime type at each Begin, so mNode must be set first;
		// FindProperty throws if no writable property has the name.
		mProperty = FindProperty (mNode.GetType (), mPropertyName);
		mStart = (T)mProperty.GetValue (mNode, null);
		// A relative tween's target is taken from the value at Begin, so restarting it moves by
		// the delta again.
		mEnd = mIsRelative ? Add (mStart, mValue) : mValue;
	}

	// The most derived public property of that name (a subclass may hide a base one with 'new').
	public static PropertyInfo FindProperty (Type type, string name)
	{
		for (Type t = type; t != null; t = t.BaseType) {
			PropertyInfo p = t.GetProperty (name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			if (p != null && p.CanWrite) return p;
		}
		throw new ArgumentException ("No property " + name + " on " + type.Name);
	}

	protected internal override float Advance (float deltaTime)
	{
		mElapsed += deltaTime;
		// A zero or negative duration snaps straight to the end on the first tick.
		float t = mDuration > 0 ? Mathf.Clamp01 (mElapsed / mDuration) : 1;
		// The final step writes mEnd itself rather than an eased value, so the property lands
		// exactly on it.
		mProperty.SetValue (mNode, t >= 1 ? mEnd : Lerp (mStart, mEnd, FEase.Apply (mEaseType, t)), null);
		// Duration 0.5 with 0.6 elapsed sets the end and returns 0.1.
		return t >= 1 ? Mathf.Max (0, mElapsed - mDuration) : -1;
	}

	public override bool TweensProperty (string propertyName)
	{
		return mPropertyName == propertyName;
	}
}

public class FNodeActionTweenPropertyToFloat : FNodeActionTweenProperty<float>
{
	public FNodeActionTweenPropertyToFloat (float duration, string propertyName, float value, GoEaseType easeType = GoEaseType.Linear)
		: base (duration, propertyName, value, easeType, false) {}

	protected override float Lerp (float from, float to, float t) { return from + (to - from) * t; }
	protected override float Add (float a, float b) { return a + b; }
}

public class FNodeActionTweenPropertyByFloat : FNodeActionTweenPropertyToFloat
{
	public FNodeActionTweenPropertyByFloat (float duration, string propertyName, float delta, GoEaseType easeType = GoEaseType.Linear)
		: base (duration, propertyName, delta, easeType)
	{
		// The base constructor passes false, so the flag is set afterwards to make the value a
		// delta.
		mIsRelative = true;
	}
}

public class FNodeActionTweenPropertyToVector2 : FNodeActionTweenProperty<Vector2>
{
	public FNodeActionTweenPropertyToVector2 (float duration, string propertyName, Vector2 value, GoEaseType easeType = GoEaseType.Linear)
		: base (duration, propertyName, value, easeType, false) {}

	protected override Vector2 Lerp (Vector2 from, Vector2 to, float t) { return from + (to - from) * t; }
	protected override Vector2 Add (Vector2 a, Vector2 b) { return a + b; }
}

public class FNodeActionTweenPropertyByVector2 : FNodeActionTweenPropertyToVector2
{
	public FNodeActionTweenPropertyByVector2 (float duration, string propertyName, Vector2 delta, GoEaseType easeType = GoEaseType.Linear)
		: base (duration, propertyName, delta, easeType)
	{
		mIsRelative = true;
	}
}

public class FNodeActionTweenPropertyToColor : FNodeActionTweenProperty<Color>
{
	public FNodeActionTweenPropertyToColor (float duration, string propertyName, Color value, GoEaseType easeType = GoEaseType.Linear)
		: base (duration, propertyName, value, easeType, false) {}

	protected override Color Lerp (Color from, Color to, float t) { return from + (to - from) * t; }
	protected override Color Add (Color a, Color b) { return a + b; }
}

public class FNodeActionTweenPropertyByColor : FNodeActionTweenPropertyToColor
{
	public FNodeActionTweenPropertyByColor (float duration, string propertyName, Color delta, GoEaseType easeType = GoEaseType.Linear)
		: base (duration, propertyName, delta, easeType)
	{
		mIsRelative = true;
	}
}

// The ease curves of GoKit's GoEaseType, read from the type's name (family, then In / Out / InOut).
public static class FEase
{
	public static float Apply (GoEaseType easeType, float t)
	{
		// The curve is chosen by splitting the enum's name into a family and a direction suffix.
		string name = easeType.ToString ().Replace ("Ease", "");
		// Checked before Out, since a name ending in InOut also ends in Out.
		if (name.EndsWith ("InOut")) {
			string family = name.Substring (0, name.Length - 5);
			// QuadInOut at t = 0.25 gives EaseIn("Quad", 0.5) * 0.5 = 0.125; the second half
			// mirrors the first about (0.5, 0.5).
			return t < 0.5f ? EaseIn (family, t * 2) * 0.5f : 1 - EaseIn (family, (1 - t) * 2) * 0.5f;
		}
		if (name.EndsWith ("Out")) return 1 - EaseIn (name.Substring (0, name.Length - 3), 1 - t);
		if (name.EndsWith ("In")) return EaseIn (name.Substring (0, name.Length - 2), t);
		// A name with no known suffix, or an unknown family below, gives a linear curve.
		return t;
	}

	static float EaseIn (string family, float t)
	{
		switch (family) {
		case "Quad": return t * t;
		case "Cubic": return t * t * t;
		case "Quart": return t * t * t * t;
		case "Quint": return t * t * t * t * t;
		case "Sine": return 1 - Mathf.Cos (t * Mathf.PI * 0.5f);
		// Without the t <= 0 case the curve would start at 2^-10 (about 0.001) instead of 0.
		case "Expo": return t <= 0 ? 0 : Mathf.Pow (2, 10 * (t - 1));
		case "Circ": return 1 - Mathf.Sqrt (1 - t * t);
		// Dips below zero early: at t = 0.5 it gives 0.25 * (1.35079 - 1.70158), about -0.088.
		case "Back": return t * t * (2.70158f * t - 1.70158f);
		// The endpoints return t itself, so the curve starts at exactly 0 and ends at exactly 1.
		case "Elastic": return t <= 0 || t >= 1 ? t : -Mathf.Pow (2, 10 * (t - 1)) * Mathf.Sin ((t - 1.075f) * 2 * Mathf.PI / 0.3f);
		case "Bounce": return 1 - BounceOut (1 - t);
		default: return t;
		}
	}

	static float BounceOut (float t)
	{
		if (t < 1 / 2.75f) return 7.5625f * t * t;
		if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
		if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
		t -= 2.625f / 2.75f;
		// At t = 1 the last segment gives 7.5625 * (0.125 / 2.75)^2 + 0.984375 = 1.
		return 7.5625f * t * t + 0.984375f;
	}
}
