/*
 * Finds grid paths with an A* search over FTileMap tiles, and reuses the same lists for a flood
 * fill that gathers matching items touching a given item. Search nodes come from a pool of
 * reusable FPatherPoint objects, and CleanUp returns every open, closed and passable node to it. A
 * search leaves its lists filled and mClean false, and the next FindPath cleans up first. So once
 * a search has run, call CleanUp before AddPassablePoint, or that cleanup discards the added
 * points. Results go into a caller-supplied FPath.
 */
using UnityEngine;
using System.Collections.Generic;
using FastLinkedList;

public class FPatherPoint
{
	// 2D node but in 3D space; x,y are used, z is up.

	public FPoint2						Point;

	public FPatherPoint					PrevPoint;

	public float						Cost;							// travel cost, from first node to this one (not count this node)
	public float						Estimate;						// travel cost estimate, from this one to the goal
	
	public FPatherPoint()
	{
		
	}

	/// <summary>
	/// Only for new nodes, because Point must exist before Init can invalidate it; pooled nodes are
	/// reset with Init.
	/// </summary>
	public void	AllocateInit()
	{
		Point = new FPoint2(0, 0);
		PrevPoint = null;
		Cost = 0.0f;
		Estimate = 0.0f;
	}

	public void	Init()
	{
		Point.Invalidate();
		PrevPoint = null;
		Cost = 0.0f;
		Estimate = 0.0f;
	}
}


public class FPather
{
	public enum PathResult
	{
		None,
		Fail,
		Partial,
		Complete,
		InRangeAtStart
	}

	protected List<FPatherPoint>		mClosedPoints;
	protected List<FPatherPoint>		mOpenPoints;
	
	/// <summary>
	/// Free nodes; 100 are created up front, and more are made on demand when the pool runs dry.
	/// </summary>
	protected List<FPatherPoint>		mUnusedPoints;
	
	protected List<FPatherPoint>		mPassablePoints;
	
	/// <summary>
	/// Node with the smallest estimate to the goal seen so far; the returned path ends here whether
	/// or not the goal was reached.
	/// </summary>
	protected FPatherPoint				mBest;
	protected float						mBestEstimate;
	
	protected FPoint2					mGoal;

	/// <summary>
	/// False once a search has used the lists, so the next FindPath knows to return their nodes to
	/// the pool.
	/// </summary>
	protected bool						mClean;
	
	public FPather()
	{
		mClosedPoints = new List<FPatherPoint>();
		mOpenPoints = new List<FPatherPoint>();
		mUnusedPoints = new List<FPatherPoint>();
		mPassablePoints = new List<FPatherPoint>();
		
		const int kMaxSize = 100;
		for (int i = 0; i < kMaxSize; ++i)
		{
			FPatherPoint	p = new FPatherPoint();
			p.AllocateInit();
			mUnusedPoints.Add(p);
		}
	
		mGoal = new FPoint2(-1, -1);
		CleanUp();
	}

	public void		CleanUp()
	{
		for (int i = 0; i < mClosedPoints.Count; ++i)
		{
			mUnusedPoints.Add(mClosedPoints[i]);
		}
		mClosedPoints.Clear();
	
		for (int i = 0; i < mOpenPoints.Count; ++i)
		{
			mUnusedPoints.Add(mOpenPoints[i]);
		}
		mOpenPoints.Clear();
		
		for (int i = 0; i < mPassablePoints.Count; ++i)
		{
			mUnusedPoints.Add(mPassablePoints[i]);
		}
		mPassablePoints.Clear();

		mBest = null;
		mBestEstimate = -1.0f;
		mGoal.Invalidate();
		
		mClean = true;
	}

	/// <summary>
	/// Lets an obstructed tile be crossed by the next FindPath; every CleanUp empties this list.
	/// </summary>
	public void	AddPassablePoint(FPoint2 p)
	{
		// get node from pool
		FPatherPoint	node;
		if (mUnusedPoints.Count > 0)
		{
			node = mUnusedPoints[mUnusedPoints.Count-1];
			mUnusedPoints.RemoveAt(mUnusedPoints.Count-1);
			node.Init();
		}
		else
		{
			node = new FPatherPoint();
			node.AllocateInit();
		}

		node.Point.x = p.x;
		node.Point.y = p.y;
		
		mPassablePoints.Add(node);
	}

	public PathResult	FindPath(FTileMap tiles, UnityEngine.Vector3 start, UnityEngine.Vector3 goal, FPath path, int range)
	{
		return FindPath(tiles, new FPoint2(start), new FPoint2(goal), path, range);
	}

	/// <summary>
	/// Pass an empty path: waypoints are prepended to whatever it already holds, and the
	/// tile-centre offset shifts all of them.
	/// </summary>
	public PathResult	FindPath(FTileMap tiles, FPoint2 start, FPoint2 goal, FPath path, int range)
	{
		if (!mClean)
			CleanUp();
		
		mClean = false;

		// setup
		mGoal = new FPoint2(goal);

		int		dist = start.ManhattanDistanceTo(mGoal);
		// Already within range, so nothing is searched and path is left untouched.
		if (dist <= range)
			return PathResult.InRangeAtStart;

		AddOpenNode(start, null, tiles);
		
		bool			reachedGoal = false;
		int				loops = 0;
		FPatherPoint	curPoint;
		FPoint2			temp = new FPoint2(-1, -1);
		
		int		windCheckCount = 8;
		if (!FApp.World.AllowDiagonals)
			windCheckCount = 4;
		
		// The 1000-iteration cap bounds the work; hitting it falls back to a partial path toward
		// mBest.
		while (mOpenPoints.Count > 0 && loops < 1000)
		{
			loops++;
			
			// get most likely node
			curPoint = GetBestOpenNode();
			
			// The goal test only runs when a node improves the best estimate. A node within range
			// always does, because a best node already within range would have ended the search.
			if (curPoint.Estimate < mBestEstimate || mBest == null)
			{
				mBest = curPoint;
				mBestEstimate = curPoint.Estimate;

				// see if we're done
				int	distToGoal = curPoint.Point.ManhattanDistanceTo(mGoal);
				if (distToGoal <= range || curPoint.Point == mGoal)
				{
					reachedGoal	= true;
					break;
				}
			}
		
			// for each neighbor of current node
			int		curx = curPoint.Point.x;
			int		cury = curPoint.Point.y;
			for (int i = 0; i < windCheckCount; ++i)
			{
				// Cases 0-3 are the four edge neighbours and 4-7 the diagonals, so a
				// windCheckCount of 4 limits the search to edge moves.
				switch (i)
				{
					case 0:
						temp.x = curx;
						temp.y = cury-1;
						break;
						
					case 1:
						temp.x = curx+1;
						temp.y = cury;
						break;
						
					case 2:
						temp.x = curx;
						temp.y = cury+1;
						break;
						
					case 3:
						temp.x = curx-1;
						temp.y = cury;
						break;
						
					case 4:
						temp.x = curx-1;
						temp.y = cury-1;
						break;
						
					case 5:
						temp.x = curx+1;
						temp.y = cury-1;
						break;
						
					case 6:
						temp.x = curx+1;
						temp.y = cury+1;
						break;
						
					case 7:
						temp.x = curx-1;
						temp.y = cury+1;
						break;
				}
				
				FTile	t = tiles.GetTile(temp);
				if (t == null)
					continue;
				
				// Obstructed tiles may still be entered if they were added through
				// AddPassablePoint; ObstructedUnlessGoal tiles may be entered only when they are
				// the goal.
				if (t.Obstructed && !InPassablePoints(temp))
					continue;

				if (t.ObstructedUnlessGoal && temp != mGoal)
					continue;

				// A tile that is already open or closed keeps the parent and cost it was first
				// given.
				if (InOpenPoints(temp))
					continue;

				if (InClosedPoints(temp))
					continue;

				// we're cleared to add this point
				AddOpenNode(temp, curPoint, tiles);				
			}
			
			// we've examined every node around out current point so move it to the closed list
			mClosedPoints.Add(curPoint);
		}

		if (mBest == null) return PathResult.Fail;
		
		// setup path
		// reconstruct the path
		BuildPath(mBest, path);

		// offset each point to middle of the tile
		path.Offset(new Vector3(0.5f, 0.5f, -1.0f));

		// Complete when a node within range was reached. Otherwise a path with more than the start
		// tile is Partial, and a best node that is the start itself gives Fail.
		if (reachedGoal)
			return PathResult.Complete;
		
		if (path.Waypoints.Count > 1)
			return PathResult.Partial;
		
		return PathResult.Fail;
	}

	/// <summary>
	/// Follows the PrevPoint links back from end, prepending each point so the finished path runs
	/// from start to end.
	/// </summary>
	protected void	BuildPath(FPatherPoint end, FPath path)
	{
		path.AddWaypointAtStart(end.Point.ToVector3());
		
		FPatherPoint	cur = end;
		
		while (cur.PrevPoint != null)
		{
			cur = cur.PrevPoint;
			path.AddWaypointAtStart(cur.Point.ToVector3());
		}
	}
	
	protected bool	InClosedPoints(FPoint2 temp)
	{
		for (int i = 0; i < mClosedPoints.Count; ++i)
		{
			if (temp == mClosedPoints[i].Point)
				return true;
		}
		
		return false;
	}
	
	protected bool	InOpenPoints(FPoint2 temp)
	{
		for (int i = 0; i < mOpenPoints.Count; ++i)
		{
			if (temp == mOpenPoints[i].Point)
				return true;
		}
		return false;
	}
	
	protected bool	InPassablePoints(FPoint2 temp)
	{
		for (int i = 0; i < mPassablePoints.Count; ++i)
		{
			if (temp == mPassablePoints[i].Point)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Takes a pooled node, gives it a cost one step beyond its parent and a Manhattan estimate to
	/// the goal, then inserts it so mOpenPoints stays sorted by cost plus estimate, smallest first.
	/// </summary>
	protected void	AddOpenNode(FPoint2 p, FPatherPoint prev, FTileMap tiles)
	{
		// get a node from the pool
		FPatherPoint	node;
		if (mUnusedPoints.Count > 0)
		{
			node = mUnusedPoints[mUnusedPoints.Count-1];
			mUnusedPoints.RemoveAt(mUnusedPoints.Count-1);
			node.Init();
		}
		else
		{
			node = new FPatherPoint();
			node.AllocateInit();
		}

		node.Point.x = p.x;
		node.Point.y = p.y;
		
		node.PrevPoint = prev;
		if (prev != null)
			node.Cost = prev.Cost + 1;	// assuming all traversable tiles have same cost
		else
			node.Cost = 0.0f;
		
		node.Estimate = p.ManhattanDistanceTo(mGoal);
		
		for (int i = 0; i < mOpenPoints.Count; ++i)
		{
			// A new node goes before the first strictly larger total, so ties keep arrival order.
			// Example: with totals 3, 5, 5, a new 5 is appended and a new 4 lands at index 1.
			if ((mOpenPoints[i].Cost + mOpenPoints[i].Estimate) > (node.Cost + node.Estimate))
			{
				mOpenPoints.Insert(i, node);
				return;
			}
		}

		mOpenPoints.Add(node);
	}
	
	/// <summary>
	/// Returns null on an empty list; both callers only call it while nodes remain.
	/// </summary>
	protected FPatherPoint	GetBestOpenNode()
	{
		if (mOpenPoints.Count > 0)
		{
			// assuming list is sorted, remove first in list
			FPatherPoint	temp = mOpenPoints[0];
			mOpenPoints.RemoveAt(0);

			return temp;
		}

		return null;
	}

	/// <summary>
	/// Flood fill from item's tile over unobstructed neighbours whose tile yields an item with the
	/// same match key, appending each found item to returnItems. The starting item itself is not
	/// added. The same 1000-iteration cap limits how far the fill spreads, and the cleanup at the
	/// start also drops any passable points.
	/// </summary>
	public void		FindContinguousItems(FTileMap tiles, FItem item, List<FItem> returnItems)
	{
		if (item == null || !item.CanMatch)
			return;

		CleanUp();
		mClean = false;
		
		// setup
		FPoint2	p = new FPoint2(item.Position);

		AddOpenNode(p, null, tiles);
		
		int				loops = 0;
		FPatherPoint	curPoint;
		FPoint2			temp = new FPoint2(-1, -1);
		
		int		windCheckCount = 8;
		if (!FApp.World.AllowDiagonals)
			windCheckCount = 4;

		while (mOpenPoints.Count > 0 && loops < 1000)
		{
			loops++;

			// get most likely node
			curPoint = GetBestOpenNode();

			// for each neighbor of current node
			int		curx = curPoint.Point.x;
			int		cury = curPoint.Point.y;
			for (int i = 0; i < windCheckCount; ++i)
			{
				switch (i)
				{
					case 0:
						temp.x = curx;
						temp.y = cury-1;
						break;
						
					case 1:
						temp.x = curx+1;
						temp.y = cury;
						break;
						
					case 2:
						temp.x = curx;
						temp.y = cury+1;
						break;
						
					case 3:
						temp.x = curx-1;
						temp.y = cury;
						break;
						
					case 4:
						temp.x = curx-1;
						temp.y = cury-1;
						break;
						
					case 5:
						temp.x = curx+1;
						temp.y = cury-1;
						break;
						
					case 6:
						temp.x = curx+1;
						temp.y = cury+1;
						break;
						
					case 7:
						temp.x = curx-1;
						temp.y = cury+1;
						break;
				}
				
				FTile	t = tiles.GetTile(temp);
				if (t == null)
					continue;
				
				if (t.Obstructed)
					continue;

				if (InOpenPoints(temp))
					continue;

				if (InClosedPoints(temp))
					continue;
				
				// A tile without a matching item is neither added nor expanded, so the fill stops
				// at it.
				FItem	pickupItem = t.GetMatchKey(item.Type.MatchKey, true);
				if (pickupItem == null)
					continue;

				// we're cleared to add this point
				AddOpenNode(temp, curPoint, tiles);				

				returnItems.Add(pickupItem);
			}
			
			// we've examined every node around out current point so move it to the closed list
			mClosedPoints.Add(curPoint);
		}
		
		// all done
	}

}
