/*
 * Integer tile coordinates with value equality, distances, and conversion to and from world
 * positions; a null point equals only another null.
 */
using System;
using UnityEngine;

// A grid point (tile coordinates).
public class FPoint2
{
	public int x;
	public int y;

	public FPoint2 () {}

	public FPoint2 (int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public FPoint2 (FPoint2 p)
	{
		x = p.x;
		y = p.y;
	}

	// The tile holding a world position (an item on tile (x, y) stands at (x + 0.5, y + 0.5)).
	public FPoint2 (Vector3 v)
	{
		// FloorToInt rounds toward negative infinity, so (-0.5, 2.7) gives tile (-1, 2), not (0,
		// 2).
		x = Mathf.FloorToInt (v.x);
		y = Mathf.FloorToInt (v.y);
	}

	public Vector3 ToVector3 (float z = 0)
	{
		return new Vector3 (x, y, z);
	}

	public float DistanceTo (FPoint2 p)
	{
		float dx = p.x - x;
		float dy = p.y - y;
		return Mathf.Sqrt (dx * dx + dy * dy);
	}

	public int ManhattanDistanceTo (FPoint2 p)
	{
		return Math.Abs (p.x - x) + Math.Abs (p.y - y);
	}

	public void Invalidate ()
	{
		x = -1;
		y = -1;
	}

	public void Zero ()
	{
		x = 0;
		y = 0;
	}

	public static bool operator == (FPoint2 p, FPoint2 q)
	{
		// The reference check also makes two nulls equal; a null and a point never are.
		if (ReferenceEquals (p, q)) return true;
		if (ReferenceEquals (p, null) || ReferenceEquals (q, null)) return false;
		return p.x == q.x && p.y == q.y;
	}

	public static bool operator != (FPoint2 p, FPoint2 q)
	{
		return !(p == q);
	}

	public override bool Equals (object obj)
	{
		// A null or non-FPoint2 argument becomes null here and so compares unequal.
		return this == (obj as FPoint2);
	}

	public override int GetHashCode ()
	{
		// Equal points always hash alike: (1, 2) gives 7921.
		return x * 7919 + y;
	}

	public override string ToString ()
	{
		return "(" + x + ", " + y + ")";
	}
}
