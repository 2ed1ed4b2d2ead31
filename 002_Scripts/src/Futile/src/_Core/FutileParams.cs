/*
 * Resolution levels kept sorted by maximum length, and the choice of one for a screen size;
 * Futile.Init takes display scale, resource scale and suffix from the chosen level.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class FResolutionLevel
{
	public float maxLength;
	public float displayScale;
	public float resourceScale;
	public string resourceSuffix;
}

public class FutileParams
{
	public List<FResolutionLevel> resLevels = new List<FResolutionLevel> ();
	public Vector2 Origin = new Vector2 (0.5f, 0.5f);

	public bool supportsLandscapeLeft;
	public bool supportsLandscapeRight;
	public bool supportsPortrait;
	public bool needsOpenGLZTest;

	public FutileParams (bool supportsLandscapeLeft, bool supportsLandscapeRight, bool supportsPortrait, bool needsOpenGLZTest)
	{
		this.supportsLandscapeLeft = supportsLandscapeLeft;
		this.supportsLandscapeRight = supportsLandscapeRight;
		this.supportsPortrait = supportsPortrait;
		this.needsOpenGLZTest = needsOpenGLZTest;
	}

	public FResolutionLevel AddResolutionLevel (float maxLength, float displayScale, float resourceScale, string resourceSuffix)
	{
		FResolutionLevel level = new FResolutionLevel ();
		level.maxLength = maxLength;
		level.displayScale = displayScale;
		level.resourceScale = resourceScale;
		level.resourceSuffix = resourceSuffix;
		resLevels.Add (level);
		// Sorting on every add keeps the list ascending, which ChooseLevel's first match relies
		// on, so levels may be added in any order.
		resLevels.Sort ((l1, l2) => l1.maxLength.CompareTo (l2.maxLength));
		return level;
	}

	// The first level long enough for the screen's short side, else the largest.
	public FResolutionLevel ChooseLevel (float pixelWidth, float pixelHeight)
	{
		// Example: levels 480 and 960 with a 1136x640 screen: short side 640, 480 is too small,
		// 960 is chosen; a 2048x1536 screen also gets 960, the largest.
		float length = Mathf.Min (pixelWidth, pixelHeight);
		for (int i = 0; i < resLevels.Count; ++i) {
			if (resLevels[i].maxLength >= length) return resLevels[i];
		}
		// Null when no level was added.
		return resLevels.Count > 0 ? resLevels[resLevels.Count - 1] : null;
	}
}
