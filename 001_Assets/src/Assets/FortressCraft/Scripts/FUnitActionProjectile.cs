/*
 * Flies a projectile sprite in a straight line across the x/y plane from a start point to a goal,
 * working on items it passes over, then shrinks the sprite away and records success. After
 * Initialize, a caller uses StartSingle or StartMultiple. Both go through CommonStart, which sets
 * the endpoints, tool type and visual and enters the Move state. Update then steps the position
 * every frame, and each time the projectile enters a new tile, WorkOnTile either runs a tile match
 * or asks the unit to do power work on the item there. Reaching the goal enters Finish, and
 * IsComplete only turns true once the shrink tween's completion callback runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Derivative of FUnitAction that provides a projectile action
/// </summary>
public class FUnitActionProjectile : FUnitAction
{
	public FUnitActionProjectile ()
	{
	}
	
	public enum States
	{
		None,
		
		Move,
		Finish
	}
	
	protected FPowerEntry mPE;
	
	protected Vector3 mStart = Vector3.zero;
	protected Vector3 mGoal = Vector3.zero;
	protected Vector3 mPosition = Vector3.zero;
	
	protected FNode mVisual;
	
	protected States mState;
	
	protected FItemType mToolType;

	// Controls the item that should be targetted +++
	protected List<FItem> mTargets = new List<FItem>();
	public FItemType TargetItemType { get; set; }

	/// <summary>
	/// When true, which is the default after Initialize, entering Finish calls the unit's
	/// StopWorldWait.
	/// </summary>
	public bool ClearWait { get; set; }
	/// <summary>
	/// An item that WorkOnTile skips even when it would otherwise be worked on; null after
	/// Initialize.
	/// </summary>
	public FItem InvalidTarget { get; set; }

    // Controls the item that should be targetted ---
	
	public override void Initialize(FUnit unit)
	{
		base.Initialize(unit);
		mName = "Projectile";
		mType = Types.Projectile;
		TargetItemType = null;
		ClearWait = true;
		InvalidTarget = null;
	}
	
	public void SetState(States newState)
	{
		switch(newState)
		{
			case States.Move:
				break;
				
			case States.Finish:
			{
				// Shrinks the visual's Scale to 0 over 0.1 seconds; OnCompleteFinish then disposes
				// the visual and sets Success.
				GoTween t = new GoTween(mVisual, 0.1f, new GoTweenConfig()
		           .floatProp("Scale", 0.0f, false) 
		           .onComplete(OnCompleteFinish));
 
		        GoTweenChain ch = new GoTweenChain();
		        ch.append(t);
		        ch.play();

		        if(ClearWait)
		        {
		        	// We have finished working and can idle again.
		        	mUnit.StopWorldWait("Projectile action finish");
		        }
			}
			break;
		}
		mState = newState;
	}
	
	public bool StartSingle(FPowerEntry pe, Vector3 start, Vector3 goal, FItem target)
	{
		CommonStart(pe, start, goal);
		
		// Drops targets from any earlier start. A null target leaves the list empty, so a
		// non-impaling shot then works on no item.
		mTargets.Clear();
		
		if(target != null)
		{
			mTargets.Add(target);
		}
		
		return true;
	}
	
	public bool StartMultiple(FPowerEntry pe, Vector3 start, Vector3 goal, List<FItem> targets)
	{
		CommonStart(pe, start, goal);

		mTargets.Clear();
		
		for(int i = 0; i < targets.Count; i++)
		{
			mTargets.Add(targets[i]);
		}

		return true;
	}
	
	protected void CommonStart(FPowerEntry pe, Vector3 start, Vector3 goal)
	{
		mPE = pe;
		mActive = true;
		
		mStart = start;
		// All movement math runs in the x/y plane, so z is flattened on both endpoints.
		mStart.z = 0.0f;
		
		mPosition = mStart;
		
		mGoal = goal;
		mGoal.z = 0.0f;
		
		mToolType = pe.GetToolType(mUnit);
		
		// For impaling powers, the goal moves out to MaximumRange along the aim direction. For
		// example, a start of (0,0) aimed at (3,4) with range 10 gives a goal of (6,8).
		if(mPE.Impale)
		{
			// Make the projectile go out until it's range is expire
			Vector3 Dir = mGoal - mStart;
			Dir.Normalize();
			Dir *= mToolType.MaximumRange;
			mGoal = mStart + Dir;
		}
		
		mVisual = pe.ProjectileVD.AllocateNode();
		
		FSprite sprite = mVisual as FSprite;
		
		if(sprite != null)
		{
			// Special smiuke/bubble effects use different sized sprites.
			sprite.Width = FApp.World.TileSize.x;
			sprite.Height = FApp.World.TileSize.y;
		}
		
		// Sorts the projectile 50 past the firing unit's ZDepth.
		mVisual.sortZ = mUnit.Type.ZDepth + 50.0f;
		mVisual.Position = FApp.World.GetVisualPosition(mStart);
		FApp.World.RenderStage.AddChild(mVisual);
		
		AlignSprite();
		
		SetState(States.Move);
	}
	
	protected void AlignSprite()
	{
		Vector3 toWaypoint = mGoal - mPosition;
		toWaypoint.z = 0.0f;
		toWaypoint.Normalize();
		
		Vector3 spritePointing = new Vector3(0,1,0);

		// Signed angle from the sprite's up axis (0,1) to the travel direction, taken as atan2 of
		// the 2D cross and dot products. For example, travel (1,0) gives atan2(1, 0) = 90 degrees.
		float angle = Mathf.Atan2(
		    toWaypoint.x * spritePointing.y - toWaypoint.y * spritePointing.x, 
		    toWaypoint.x * spritePointing.x + toWaypoint.y * spritePointing.y);

		angle *= Mathf.Rad2Deg;
		
		mVisual.Rotation = angle;
	}

	public override void Update(float deltaTime)
	{
		switch(mState)
		{
			case States.Move:
			{
				// The step length is speed times deltaTime. The tile under the position before the
				// step is kept so a tile change can be detected afterwards.
				float distCanTravel = mPE.ProjectileSpeed * deltaTime;
				
				Vector3 toWaypointBefore = mGoal - mPosition;
				toWaypointBefore.z = 0.0f;
				float distBefore = toWaypointBefore.magnitude;

		        FTile current = FApp.World.GetTileFromPoint(mPosition);
		        
				toWaypointBefore.Normalize();
				
				Vector3 movement = toWaypointBefore * distCanTravel;
				
				Vector3 toWaypointAfter = mGoal - (mPosition + movement);
				toWaypointAfter.z = 0.0f;
				float distAfter = toWaypointAfter.magnitude;
				
				// Finishes when a full step would leave the projectile farther from the goal, or
				// when it is already within 0.1. For example, being 0.3 away with a 0.7 step would
				// end 0.4 beyond, which is farther, so the position snaps to the goal.
				if((distAfter > distBefore) || (distBefore < 0.1f))
				{
					// We went past the goal or we were close enough to it before
					// that we shouldn't take another step. 
					mPosition = mGoal;
					
					mVisual.Position = FApp.World.GetVisualPosition(mPosition);
					
					SetState(States.Finish);
				}
				else
				{
					mPosition = mPosition + movement;
					
					mVisual.Position = FApp.World.GetVisualPosition(mPosition);
					
					if(mPE.RotateSprite)
					{
						// Spins the sprite 1000 degrees per second while it is moving.
						mVisual.Rotation += 1000 * deltaTime;
					}

					FTile m = FApp.World.GetTileFromPoint(mPosition);
					
					// Work only happens when the step crosses into a different tile; the start
					// tile and the final snapping step do no work.
					if (m != current) {
					   // The projectile has moved to a new tile.
					   WorkOnTile();
					}
				}
			}
		    break;
		    
		    case States.Finish:
		    break;
		}
	}

	
	protected void WorkOnTile() {
	   // The item is looked up at the floored integer tile coordinates of the position.
	   FItem item = FApp.World.GetItemOnTile(Mathf.FloorToInt(mPosition.x), Mathf.FloorToInt(mPosition.y));
	   if (item == null) {
	       // No item on this tile so don't do any work, but still need to process tile match.
	       FTile current = FApp.World.GetTileFromPoint(mPosition);
	       if (current != null) {
	           current.DoTileMatch(mUnit.Player, mUnit, mToolType);
	       }
	       return;
	   } else if (!mPE.Impale && !mTargets.Contains(item)) {
           // Projectiles without impale only do work on their target but still process tile match.
           if ((mToolType != null) && mToolType.DoTileMatchWhenUsed && (item.CurrentTile != null)) {
               item.CurrentTile.DoTileMatch(mUnit.Player, mUnit, mToolType);
           }
           return;
	   } 
	   
	   // This check runs after the impale and target filter, so it also stops impaling projectiles
	   // from working the excluded item.
	   if (item == InvalidTarget) {
	       return;
	   }
	   
	   // The end sound plays only when DoPowerWork reports success.
	   if (mUnit.DoPowerWork(item, mToolType, mPE.Action, mPE))
	   {
	       FApp.SoundManager.PlaySoundSet(mPE.EndSoundSet);
	   }
	}
	
	protected virtual void OnCompleteFinish(AbstractGoTween tween)
	{
		if(mVisual != null)
		{
			FApp.World.RenderStage.RemoveChild(mVisual);
			mVisual.Dispose();
			mVisual = null;
		}
		
		mResult = Results.Success;
	}
	
	/// <summary>
	/// Removes the visual if the tween has not already done so; unlike OnCompleteFinish, it leaves
	/// mResult unchanged.
	/// </summary>
	public override void Release()
	{
		if(mVisual != null)
		{
			FApp.World.RenderStage.RemoveChild(mVisual);
			mVisual.Dispose();
			mVisual = null;
		}
	}
}
