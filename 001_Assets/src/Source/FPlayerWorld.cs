using UnityEngine;
using System;

public class FPlayerWorld : FPlayer
{
  #region Enums
  public enum WorldStates
  {
    None,
    Objectives,
    Done,
  }
  #endregion Enums

  #region Fields
  /// <summary>
  /// Drives Update: Objectives runs one objective check, then Done ends the turn.
  /// </summary>
  protected  WorldStates  mState;
  #endregion Fields

  #region Core
  public override void Initialize()
  {
    base.Initialize();
    Type = Types.World;
    mState = WorldStates.None;
  }

  public override void StartTurn()
  {
    base.StartTurn();

    // With no objectives or none active, the turn ends during StartTurn, so the check never runs.
    if (FApp.World.Objectives.Count > 0 
    && FApp.World.GetObjectivesActive() == true)
    {
      SetState(WorldStates.Objectives);
    }
    else
    {
      SetState(WorldStates.Done);
    }
  }

  protected void SetState(WorldStates newState)
  {
    switch (newState)
    {
      case WorldStates.Objectives:
        break;
      case WorldStates.Done:
        // Clearing OnTurn stops Update from acting; the world flag hands the turn onward.
        OnTurn = false;
        FApp.World.IncrementTurnPlayer = true;
        break;
    }

    mState = newState;
  }

  public override void Update(float deltaTime)
  {
    base.Update(deltaTime);

    if (OnTurn == false)
    {
      return;
    }

    // The objective check waits until the inherited delay timer, reduced by frame time, runs out.
    UpdateDelayTimer -= deltaTime;
    if (UpdateDelayTimer > 0.0f)
    {
      return;
    }

    switch (mState)
    {
      case WorldStates.Objectives:
        FApp.World.CheckObjectives(false, false, false);
        // Moving to Done after one check keeps it from repeating next frame.
        SetState(WorldStates.Done);
        break;
      case WorldStates.Done:
        break;
    }
  }
  #endregion Core
}
