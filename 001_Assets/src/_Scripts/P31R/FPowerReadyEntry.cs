/*
 * Tracks per-turn readiness for a single power: ready and primed flags, the candidate targets and
 * the chosen target. For recharging powers it also keeps a resource bucket that starts as a deep
 * copy of the power's cost and acts as the stored charge. The resource methods do nothing, or
 * return false, when the power does not recharge.
 */
using UnityEngine;
using System.Collections.Generic;


public class FPowerReadyEntry  
{
	protected FPowerEntry mPower = null;
	protected FResourceBucket mResources = null;		//Only set if the power has a recharge cost
	
	
	public FPowerReadyEntry (FPowerEntry pe)
	{
		mPower = pe;
		
		if (pe.Recharge)
		{
			mResources = pe.Cost.DeepCopy();
		}
	}		
	
	
	public FPowerEntry Power
	{
		get
		{
			return mPower;
		}
	}
	
	public bool Ready
	{
		get;
		set;
	}
	
	public bool Primed
	{
		get;
		set;
	}
	
	public List<FItem> Targets
	{
		get;
		set;
	}
	
	public FItemType TargetItemType
	{
		get;
		set;
	}
	
	public FItem SelectedTarget
	{
		get;
		set;
	}
	
	
	public FResourceBucket Resources
	{
		get
		{
			return mResources;
		}
		set
		{
			mResources = value;
		}
	}
	
	/// <summary>
	/// Reuses the existing target list instead of allocating a new one. Pass clearResources to
	/// empty the charge bucket as well.
	/// </summary>
	public void Reset (bool clearResources)
	{
		Ready = false;
		Primed = false;
		
		if (Targets == null)
		{
			Targets = new List<FItem>();	
		}
		else
		{
			Targets.Clear();
		}
		
		SelectedTarget = null;
		TargetItemType = null;
		
		if (clearResources && mResources != null)
		{
			mResources.ClearAmounts();
		}
	}
	
	
	public void AdjustResourceAmount (int id, int amount)
	{
		if (mResources != null)
		{
			mResources.AdjustAmount(id, amount);
		}	
	}
	
	public bool CanPayResourceAmount (FResourceBucket b)
	{
		if (mResources == null)
		{
			return false;
		}
		else
		{
			return mResources.CanPayAmount(b);
		}
	}
	
	public bool PayResourceAmount (FResourceBucket b)
	{
		if (mResources == null) 
		{
			return false;
		}
		else
		{
			return mResources.PayAmount(b);
		}
	}
	
	/// <summary>
	/// Sets each slot of the charge bucket back to the power's full cost.
	/// </summary>
	public void FullyRecharge ()
	{
		if (mResources != null)
		{
			for (int i = 0; i < mResources.NumberResources; ++i)
			{
				mResources.SetAmount(i, mPower.Cost.GetAmount(i));		
			}		
		}
	}
	
	/// <summary>
	/// Counts only the resource slots the power actually costs. For example, cost [3,0,2] and held
	/// [1,5,2] give 3/5, which is 60 percent. A zero total cost returns 0 instead of dividing.
	/// </summary>
	public int GetCharge ()
	{
		float res = 0;
		float cost = 0;
		
		for (int i = 0; i < mResources.NumberResources; ++i)
		{
			if (mPower.Cost.GetAmount(i) > 0)
			{
				cost += mPower.Cost.GetAmount(i);
				res += mResources.GetAmount(i);
			}
		}
		
		if (cost <= float.Epsilon)
		{
			return 0;
		}
		
		int percentage = Mathf.FloorToInt((res/cost)*100);
		
		return percentage;	
	}
	
	public bool ContainsTarget (FItem item)
	{
		if (Targets == null) 
		{
			return false;
		}
		
		for (int i = 0; i < Targets.Count; ++i)
		{
			if (Targets[i] == item)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// The first target seeds the minimum and only a strictly shorter distance replaces it, so ties
	/// keep the earlier target. An empty list returns null.
	/// </summary>
	public FItem GetClosestTarget (FItem referenceItem)
	{
		if (referenceItem == null)
		{
			return null;
		}
		
		float minDist = 0;
		FItem result = null;
		
		for (int i = 0; i < Targets.Count; ++i)
		{
			float dist = referenceItem.DistanceToItemFloat(Targets[i]);
			
			if (result == null || dist < minDist)
			{
				result = Targets[i];
				minDist = dist;
			}
		}
		
		return result;
	}
	
}
