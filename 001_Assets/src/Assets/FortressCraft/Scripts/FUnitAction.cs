/*
 * Base class for a unit's action. Each instance holds its owning unit, a kind from Types, a
 * Results value and active and paused flags. The completion properties read only from mResult.
 * Derived classes set mName and mType after calling Initialize, then override the virtual Update,
 * Release and animation hooks to drive their own state machines.
 */
using System;
using UnityEngine;

/// <summary>
/// Base class for (state-machine based) unit actions. A unit might go 
/// to a location to do something and need to respond to animation events
/// and other effects. This class provides a core state machine implementation.
/// </summary>
public class FUnitAction
{
    public FUnitAction ()
    {
    }

    public enum Types
    {
        None,
        Idle,
        Move,
        Work,
        Projectile
    }
    
    public enum Results
    {
        None,
        Success,
        Fail
    }
    
    protected string mName;
    public string Name
    {
        get { return mName; }
    }
    
    /// <summary>
    /// Shared by all actions. Initialize takes the current value as mID and then increments it, so
    /// IDs run 0, 1, 2 in call order, and re-initializing an action gives it a new ID.
    /// </summary>
    protected static int mNextID = 0;
    protected int mID;
    public int ID
    {
        get { return mID; }
    }
    
    protected Types mType;
    public Types Type
    {
        get { return mType; }
    }
    
    protected Results mResult;
    
    protected FUnit mUnit;
    public FUnit Unit
    {
        get { return mUnit; }
    }
    
    /// <summary>
    /// An action is complete once mResult leaves None, whether it ended in Success or Fail;
    /// IsSuccess and IsFail tell the two apart.
    /// </summary>
    public bool IsComplete
    {
        get { return mResult != Results.None; }
    }

    public bool IsSuccess
    {
        get { return mResult == Results.Success; }
    }
    
    public bool IsFail
    {
        get { return mResult == Results.Fail; }
    }

    protected bool mActive;
    public bool IsActive
    {
        get { return mActive; }
    }
    
    protected bool mPaused;
    public bool IsPaused
    {
        get { return mPaused; }
    }

    public bool TurnAction { get; set; }
    
    /// <summary>
    /// Puts every field back to a neutral default and binds the unit. Overrides call this first and
    /// then overwrite mName and mType.
    /// </summary>
    public virtual void Initialize(FUnit unit)
    {
        mName = "None";
        mID = mNextID++;
        mType = Types.None;
        mResult = Results.None;
        mActive = false;
        mPaused = false;
        TurnAction = false;
        mUnit = unit;
    }
    
    public virtual void Update(float deltaTime)
    {
    }

    public virtual void Release()
    {
    }

    public virtual void DumpState()
    {
    }

    public void Log(string text)
    {
    }
    
    public virtual void AnimationEvent(string eventTag, int eventInt, float eventFloat)
    {
    }
    
    public virtual void AnimationComplete()
    {
    }
}
