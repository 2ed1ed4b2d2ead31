/*
 * Plain data record pairing an FItem and FPoint2 with amount, score and matched flag.
 */
using UnityEngine;

public class FRCGE
{
	public FItem Item;
	public FPoint2 Point;
	public int Amount;
	public int Score;
	public bool Matched;
}
