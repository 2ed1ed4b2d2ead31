/*
 * Holds a percentage paired with a color, defaulting to zero and white when constructed empty.
 */
using UnityEngine;

public class FUIProgressBarPoint
{
	public float Percentage;
	public Color Color;

	public FUIProgressBarPoint()
	{
		Percentage = 0;
		Color = Color.white;		
	}

	public FUIProgressBarPoint( float percentage, Color color )
	{
		Percentage = percentage;
		Color = color;
	}
}
