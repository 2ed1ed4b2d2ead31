using System;
using System.Collections.Generic;
using Diagnostics = System.Diagnostics;
using System.Collections;
using UnityEngine;

public class FPerfInterval {
  public int MaxFrameCount;
  public int FrameCount;

  public long TotalTicks;
  public long TotalCalls;
  public long MaxTicks;

  public long TotalFrameLengthTicks;

  public FPerfInterval(int maxFrameCount) {
    MaxFrameCount = maxFrameCount;
  }

  public float AverageTicks {
    get {
      return (float)TotalTicks / TotalCalls;
    }
  }

  public float AverageMS {
    get {
      return FPerf.cMSPerTick * AverageTicks;
    }
  }

  public float MaxMS {
    get {
      return FPerf.cMSPerTick * MaxTicks;
    }
  }

  public float AverageCallsPerFrame {
    get {
      return (float)TotalCalls / FrameCount;
    }
  }

  public float AverageTicksPerFrame {
    get {
      return (float)TotalTicks / FrameCount;
    }
  }

  public float AverageMSPerFrame {
    get {
      return FPerf.cMSPerTick * AverageTicksPerFrame;
    }
  }
}

public class FPerfEntry {
  public const int cFrameHistory = 1000;
  protected CircularBuffer<long> mFrameTicks;
  protected CircularBuffer<long> mFrameCalls;
  protected CircularBuffer<long> mFrameMaxTicks;
  protected CircularBuffer<long> mFrameLengths;

  protected List<FPerfInterval> mIntervals;

  public FPerfEntry() {
    mFrameTicks = new CircularBuffer<long>(cFrameHistory, true);
    mFrameCalls = new CircularBuffer<long>(cFrameHistory, true);
    mFrameMaxTicks = new CircularBuffer<long>(cFrameHistory, true);
    mFrameLengths = new CircularBuffer<long>(cFrameHistory, true);

    mIntervals = new List<FPerfInterval>() {
      new FPerfInterval(100), new FPerfInterval(cFrameHistory)
    };
  }

  public string Name {
    get; set;
  }

  public bool InEvent {
    get; set;
  }

  // Tick count for all time under the set
  public long TotalTicks {
    get; set;
  }

  // Tick count for the current frame
  public long CurrentFrameTicks {
    get; set;
  }

  // Max ticks for a single event under a set.  Does not accumulate across
  // a frame.
  public long OverallMaxTicks {
    get; set;
  }

  // Max ticks for all events under a set in the current frame.  We want
  // this because sometimes a single frame can consist of multiple events
  // under the same set name.  A single frame might consist of lots of
  // small one offs that add up to noticible time.
  public long CurrentFrameMaxTicks {
    get; set;
  }

  // Total calls for all time under a set
  public int TotalCalls {
    get; set;
  }

  // Total calls for the current frame under a set
  public int CurrentFrameCalls {
    get; set;
  }

  public List<FPerfInterval> Intervals {
    get {
      return mIntervals;
    }
  }

  public void AddElapsed(long elapsedTicks) {
    TotalTicks += elapsedTicks;
    CurrentFrameTicks += elapsedTicks;
    OverallMaxTicks = Math.Max(OverallMaxTicks, elapsedTicks);
    CurrentFrameMaxTicks = Math.Max(CurrentFrameMaxTicks, elapsedTicks);
    TotalCalls++;
    CurrentFrameCalls++;
  }

  public void FrameEnd(long frameTicks) {
    foreach (FPerfInterval interval in mIntervals) {
      int maxFrameCount = interval.MaxFrameCount;
      if (interval.FrameCount < maxFrameCount) {
        interval.FrameCount++;
      }

      // Remove the oldest frame beyond the age we want to track for this interval.
      if (mFrameTicks.Size >= maxFrameCount) {
        interval.TotalFrameLengthTicks -= mFrameLengths.Peek(maxFrameCount);

        // Take the removed frame out of the totals and recalculate the max.
        interval.TotalTicks -= mFrameTicks.Peek(maxFrameCount);
        interval.TotalCalls -= mFrameCalls.Peek(maxFrameCount);
        if (interval.MaxTicks == mFrameMaxTicks.Peek(maxFrameCount)) {
          // Recalculate the max tick count

          // Initialize to the newest frame.  Fixes the case where maxFrameCount is 1
          // to prevent re-adding stale data.
          interval.MaxTicks = CurrentFrameMaxTicks;

          // Go to 1 because we index from 1, not from 0
          for (int i = maxFrameCount - 1; i >= 1; --i) {
            interval.MaxTicks = Math.Max(interval.MaxTicks, mFrameMaxTicks.Peek(i));
          }
        }
      }

      // Add the new frame to the totals, and aggregate any state up until the
      // end of the frame including calculating the average.
      interval.TotalFrameLengthTicks += frameTicks;
      interval.TotalCalls += CurrentFrameCalls;
      interval.TotalTicks += CurrentFrameTicks;
      interval.MaxTicks = Math.Max(interval.MaxTicks, CurrentFrameMaxTicks);
    }

    // Store in circular buffer
    mFrameLengths.Put(frameTicks);
    mFrameTicks.Put(CurrentFrameTicks);
    mFrameCalls.Put(CurrentFrameCalls);
    mFrameMaxTicks.Put(CurrentFrameMaxTicks);

    // Reset frame trackings
    CurrentFrameTicks = 0;
    CurrentFrameCalls = 0;
    CurrentFrameMaxTicks = 0;
  }

  public void Log() {
    foreach(FPerfInterval interval in Intervals) {
    }
  }
}

public class FPerfEvent {
  public FPerfEvent(string name) {
    Name = name;
    Timer = Diagnostics.Stopwatch.StartNew();
  }

  public string Name {
    get; set;
  }

  public Diagnostics.Stopwatch Timer {
    get; set;
  }

  // returns the tick count for the event
  public long Stop() {
    Timer.Stop();
    return Timer.ElapsedTicks;
  }
}

public class FPerf  {
  protected static List<FPerfEvent> mEventStack = new List<FPerfEvent>();
  protected static Dictionary<string, FPerfEntry> mEntries = new Dictionary<string, FPerfEntry>();
  public static float cMSPerTick = 1000f / global::System.Diagnostics.Stopwatch.Frequency;

  protected static MonoBehaviour mHelperBehaviour;
  protected static Diagnostics.Stopwatch FrameTimer {
    get; set;
  }

  [Diagnostics.Conditional("FALSE")]
  public static void Init(MonoBehaviour helperBehaviour) {
    mHelperBehaviour = helperBehaviour;
    mHelperBehaviour.StartCoroutine(FrameMonitor());
    FrameTimer = Diagnostics.Stopwatch.StartNew();
  }

  protected static IEnumerator FrameMonitor() {
    while(true) {
      yield return new WaitForEndOfFrame();
    }
  }

  [Diagnostics.Conditional("FALSE")]
  public static void Begin(string name) {
    FPerfEntry entry = mEntries.Get(name);
    if (entry == null) {
      entry = new FPerfEntry();
      entry.Name = name;
      mEntries[name] = entry;
    }
    else {
      // Guards against some code doing multi-threaded stuff where we would
      // otherwise track multiple begins and ends under the same set/stackframe.
      if (entry.InEvent) {
        return;
      }
    }

    entry.InEvent = true;
    mEventStack.Add(new FPerfEvent(name));
  }

  [Diagnostics.Conditional("FALSE")]
  public static void End(string name) {
    int lastIdx = mEventStack.Count - 1;
    if (lastIdx < 0) {
      return;
    }

    FPerfEvent evt = mEventStack[lastIdx];
    if (evt.Name != name) {
      return;
    }

    long elapsed = evt.Stop();

    // Remove our event from the stack
    mEventStack.RemoveAt(lastIdx);

    FPerfEntry entry = mEntries.Get(name);
    if (entry == null) { return; }
    entry.AddElapsed(elapsed);

    entry.InEvent = false;
  }

  [Diagnostics.Conditional("FALSE")]
  public static void FrameEnd() {
    FrameTimer.Stop();

    long frameTicks = FrameTimer.ElapsedTicks;
    FrameTimer = Diagnostics.Stopwatch.StartNew();

    foreach (KeyValuePair<string, FPerfEntry> kvp in mEntries) {
      var set = kvp.Value;
      set.FrameEnd(frameTicks);
    }
  }

  [Diagnostics.Conditional("FALSE")]
  public static void LogAll() {
    foreach(KeyValuePair<string, FPerfEntry> kvp in mEntries) {
      var set = kvp.Value;
      set.Log();
    }
  }
}
