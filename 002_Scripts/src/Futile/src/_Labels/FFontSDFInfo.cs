using System;

using UnityEngine;

/// <summary>The outline and shadow of a label drawn with a signed-distance-field font.</summary>
public class FFontSDFInfo
{
	public float OutlineCenter;
	public Color OutlineColor = Color.black;
	public float OutlineEnd;
	public Color ShadowColor = Color.black;
	public bool ShadowEnabled;
	public float ShadowOffsetX;
	public float ShadowOffsetY;
	public float SmoothingFactor;
}

/// <summary>
/// Would share one shader among the labels with the same SDF settings; no font here is an SDF font, so labels
/// all draw with FShader.DefaultShader and there is no shared shader to release.
/// </summary>
public static class FFontMaterialManager
{
	public static void ReleaseFutileShader (FShader shader, FFontSDFInfo sdfInfo)
	{
	}
}
