using System;

using UnityEngine;

// Helpers on Unity's value types that the framework's callers use.
public static class FExtensions
{
	public static Color CloneWithMultipliedAlpha (this Color color, float alpha)
	{
		return new Color (color.r, color.g, color.b, color.a * alpha);
	}

	public static Rect CloneAndMultiply (this Rect rect, float multiplier)
	{
		return new Rect (rect.x * multiplier, rect.y * multiplier, rect.width * multiplier, rect.height * multiplier);
	}
}
