/// <summary>
/// Base for statistics that keep running totals and maxima of a value of type T at three scopes
/// (lifetime, session and level), plus counts of how many levels and sessions have started. The
/// base class only tracks the level and session counts; subclasses hold the arithmetic for T in
/// Add, Clear and the two Internal hooks. LevelStart and SessionStart bump their counts before
/// calling the matching hook, so a hook already sees the updated counts.
/// </summary>
public abstract class FStatItemCounter<T> : FStatItem {
    protected T mLifetimeTotal;
    protected T mLifetimeLevelMax;
    protected T mLifetimeSessionMax;
    protected T mSessionTotal;
    protected T mSessionLevelMax;
    protected T mCurrent;
    protected int mLifetimeLevelCount;
    protected int mLifetimeSessionCount;
    protected int mSessionLevelCount;

    public abstract void Add(T amount);
    public abstract void Clear();
    public abstract void InternalLevelStart();
    public abstract void InternalSessionStart();

    protected FStatItemCounter() : base() { }

    public T LifetimeTotal { get { return this.mLifetimeTotal; } }
    public T LifetimeLevelMax { get { return this.mLifetimeLevelMax; } }
    public T LifetimeSessionMax { get { return this.mLifetimeSessionMax; } }
    public T SessionTotal { get { return this.mSessionTotal; } }
    public T SessionLevelMax { get { return this.mSessionLevelMax; } }
    public T Current { get { return this.mCurrent; } }
    public int LifetimeLevelCount { get { return this.mLifetimeLevelCount; } }
    public int LifetimeSessionCount { get { return this.mLifetimeSessionCount; } }
    public int SessionLevelCount { get { return this.mSessionLevelCount; } }

    public override void LevelStart() {
        this.mLifetimeLevelCount += 1;
        this.mSessionLevelCount += 1;
        this.InternalLevelStart();
    }

    public override void SessionStart() {
        this.mLifetimeSessionCount += 1;
        this.InternalSessionStart();
    }
}
