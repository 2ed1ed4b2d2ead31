/*
 * Holds one player's units as a group that stays joined by distance. AddUnit takes only units with
 * the army's PlayerID that are not already in the list, and by default only if they lie within
 * distance 1 of some member. DistanceToUnit finds the nearest member's distance.
 * ConnectedWithoutUnit checks whether the other members would still form one chain if a given unit
 * were gone. Init must run before any other call, because it creates the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class FArmy
{
    /// <summary>
    /// Stays null until Init runs; Units hands out this live list itself.
    /// </summary>
    protected List<FUnit> mUnits;

    public int ID
    {
        get;
        set;
    }

    public int PlayerID
    {
        get;
        set;
    }

    public List<FUnit> Units
    {
        get
        {
            return mUnits;
        }
    }

    public void Init(int id)
    {
        ID = id;
        mUnits = new List<FUnit>();
    }

    public bool AddUnit(FUnit unit, bool checkContiguous=true)
    {
        if(unit == null || unit.PlayerID != PlayerID)
        {
            return false;
        }
        if(mUnits.Contains(unit))
        {
            return false;
        }
        // The first unit starts the army without a distance test.
        if(mUnits.Count <= 0)
        {
            mUnits.Add(unit);
            return true;
        }
        if(checkContiguous)
        {
            int distanceToUnit = DistanceToUnit(unit);
            // A distance of 0 or 1 passes. For example, if the nearest member is at distance 2,
            // the unit is rejected.
            if(distanceToUnit > 1)
            {
                return false;
            }
        }
        mUnits.Add(unit);
        return true;
    }

    public bool RemoveUnit(FUnit unit)
    {
        if (unit == null)
        {
            return false;
        }
        if(!mUnits.Contains(unit))
        {
            return false;
        }
        mUnits.Remove(unit);
        return true;
    }

    public void RemoveUnits()
    {
        mUnits.Clear();
    }

    public int DistanceToUnit(FUnit unit)
    {
        int mDistance = 0;
        for(int i = 0; i < mUnits.Count; ++i)
        {
            int distance = mUnits[i].DistanceToItem(unit);
            // The i == 0 test seeds the minimum with the first unit's distance, so the starting 0
            // never wins by default. For distances 3, 1, 2 the result goes 3, then 1, and ends at
            // 1. An empty army returns 0.
            if(distance < mDistance || i == 0)
            {
                mDistance = distance;
            }
        }
        return mDistance;
    }
    
    public void Update(float deltaTime)
    {

    }

    /// <summary>
    /// Does a breadth-first fill from the first remaining member. It returns false if no other
    /// members exist, including when the army is empty.
    /// </summary>
    public bool ConnectedWithoutUnit(FUnit unit)
    {
        List<FUnit> workingUnits = new List<FUnit>();
        List<FUnit> newUnits = new List<FUnit>();

        //  grab the contiguous units
        for(int i = 0; i < mUnits.Count; ++i)
        {
            if(mUnits[i] != unit)
            {
                workingUnits.Add(mUnits[i]);
            }
        }

        if(workingUnits.Count <= 0)
        {
            return false;
        }

        //  use newItems as a queue, pull one off and scan for matched, add them to the list
        newUnits.Add(workingUnits[0]);
        workingUnits.RemoveAt(0);

        int curIndex = 0;
        while(true)
        {
            for(int i = 0; i < workingUnits.Count; ++i)
            {
                // Only an exact distance of 1 links two units here, so units at distance 0 do not
                // connect.
                int distanceToUnits = newUnits[curIndex].DistanceToItem(workingUnits[i]);
                if(distanceToUnits == 1)
                {
                    newUnits.Add(workingUnits[i]);
                    workingUnits.RemoveAt(i);
                    // RemoveAt moves the next unit into slot i, so the index steps back to avoid
                    // skipping it.
                    --i;
                }
            }
            ++curIndex;
            if(curIndex >= newUnits.Count)
            {
                break;
            }
        }   

        //  if there are still units not yet flagged in the working unit list
        if(workingUnits.Count > 0)
        {
            // For a chain A-B-C with B removed, C is 2 away from A, stays unreached, and gives
            // false.
            return false;
        }
      
        //  everything is flagged, yippy
        return true;
    }
}
