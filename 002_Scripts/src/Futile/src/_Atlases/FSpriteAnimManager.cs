using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Loads the sprite animation files. The files are art that is not here: a missing file loads nothing.
/// </summary>
public class FSpriteAnimManager
{
	protected Dictionary<string, string> mAnimFiles = new Dictionary<string, string> ();

	public void LoadAnimFile (string path)
	{
		TextAsset asset = Resources.Load (path) as TextAsset;
		if (asset == null) return;
		mAnimFiles [path] = asset.text;
	}
}
