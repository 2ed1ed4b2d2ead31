/*
 * Tracks the Unity screen size in pixels and in points, recomputing both and raising resize and
 * orientation events whenever the pixel size changes between frames.
 */
using System;

using UnityEngine;

// The screen in points (pixels / display scale), origin at the centre.
public class FScreen
{
	public float Width;
	public float Height;
	public float HalfWidth;
	public float HalfHeight;
	public float PixelWidth;
	public float PixelHeight;
	public float DisplayScale = 1;

	public event Action SignalOrientationChange;
	public event Action SignalResize;

	protected bool mWasLandscape;

	public FScreen (float displayScale)
	{
		DisplayScale = displayScale;
		Read ();
		// Recording the starting orientation keeps the first resize from reporting a change that
		// did not happen.
		mWasLandscape = IsLandscape;
	}

	public bool IsLandscape {
		get { return Width > Height; }
	}

	public bool IsPortrait {
		get { return !IsLandscape; }
	}

	// Longer than 3:2.
	public bool IsWidescreen ()
	{
		float shortSide = Mathf.Min (Width, Height);
		// 1136x640 gives 1.775, so widescreen; 960x640 is exactly 1.5, so not; a zero side gives
		// false.
		return shortSide > 0 && Mathf.Max (Width, Height) / shortSide > 1.5f;
	}

	protected void Read ()
	{
		PixelWidth = UnityEngine.Screen.width;
		PixelHeight = UnityEngine.Screen.height;
		// With DisplayScale 2, 1136 pixels become 568 points, half width 284.
		Width = PixelWidth / DisplayScale;
		Height = PixelHeight / DisplayScale;
		HalfWidth = Width * 0.5f;
		HalfHeight = Height * 0.5f;
	}

	// Called every frame by Futile; true when the size changed.
	public bool Update ()
	{
		if (UnityEngine.Screen.width == PixelWidth && UnityEngine.Screen.height == PixelHeight) return false;
		Read ();
		if (SignalResize != null) SignalResize ();
		// Resize fires on every size change, orientation only when landscape and portrait swap.
		if (IsLandscape != mWasLandscape) {
			mWasLandscape = IsLandscape;
			if (SignalOrientationChange != null) SignalOrientationChange ();
		}
		return true;
	}
}
