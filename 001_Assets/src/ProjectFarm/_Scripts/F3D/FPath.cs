/*
 * Holds an ordered list of waypoints, each of which may own a marker GameObject taken from the
 * shared prefab pool. The pather fills it by prepending points from the end of a route back to its
 * start and then shifts every point with Offset.
 */
using UnityEngine;
using System.Collections.Generic;
using FastLinkedList;

public class FPathWaypoint
{
	
	public Vector3		Waypoint;

	protected GameObject						mMarker;

	
	public FPathWaypoint()
	{
		Waypoint = Vector3.zero;
	}

	public FPathWaypoint(Vector3 wp)
	{
		Waypoint = wp;
	}
	
	public GameObject	Marker
	{ get { return mMarker; } }
	
	/// <summary>
	/// Replacing a marker first returns the old one to the pool, so a waypoint never holds on to
	/// two.
	/// </summary>
	public void	SetMarker(GameObject m)
	{
		if (mMarker != null)
			FApp.PrefabPool.ReleaseObject(mMarker);

		mMarker = m;
	}

	public void	RemoveMarker()
	{
		if (mMarker != null)
		{
			FApp.PrefabPool.ReleaseObject(mMarker);
			mMarker = null;
		}
	}
}


public class FPath
{
	protected List<FPathWaypoint>	mWaypoints;

	public FPath()
	{
		mWaypoints = new List<FPathWaypoint>();
	}

	public List<FPathWaypoint>	Waypoints
	{ get { return mWaypoints; } }

	/// <summary>
	/// Counts the segments between waypoints, not the waypoints: 3 points give 2, and an empty or
	/// one-point path gives 0.
	/// </summary>
	public int	Length
	{
		get
		{ 
			if (mWaypoints.Count < 1) return 0;
			
			return mWaypoints.Count - 1;
		}
	}

	public FPathWaypoint	FirstWaypoint
	{
		get
		{
			if (mWaypoints.Count <= 0)
				return null;

			return mWaypoints[0];
		}
	}

	public FPathWaypoint	LastWaypoint
	{
		get
		{
			if (mWaypoints.Count <= 0)
				return null;

			return mWaypoints[mWaypoints.Count-1];
		}
	}

	public void		AddWaypoint(Vector3 newWaypoint)
	{
		mWaypoints.Add(new FPathWaypoint(newWaypoint));
	}
	
	public void		AddWaypointAtStart(Vector3 newWaypoint)
	{
		mWaypoints.Insert(0, new FPathWaypoint(newWaypoint));
	}

	public void		Offset(Vector3 offset)
	{
		for (int i = 0; i < mWaypoints.Count; ++i)
		{
			mWaypoints[i].Waypoint += offset;
		}
	}

	public void		Clear()
	{
		mWaypoints.Clear();
	}

}
