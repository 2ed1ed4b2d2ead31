/*
 * Tracks atlases in a list looked up by name and every element in one dictionary keyed by element
 * name, so element names are shared across all atlases and a later element of the same name takes
 * over the lookup. LoadAtlas and LoadImage do nothing for a name already present, while
 * LoadAtlasFromTexture unloads that name first. A single-image atlas gets one element covering the
 * whole texture. Names that no atlas has are given blank elements on a shared atlas that is never
 * in the atlas list.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class FAtlasElement
{
	public string Name;
	public FAtlas atlas;
	public Vector2 sourceSize;
	public Rect uvRect;
	public Vector2 uvTopLeft;
	public Vector2 uvTopRight;
	public Vector2 uvBottomRight;
	public Vector2 uvBottomLeft;

	public FAtlasElement (string name, FAtlas atlas, Vector2 sourceSize, Rect uvRect)
	{
		Name = name;
		this.atlas = atlas;
		this.sourceSize = sourceSize;
		this.uvRect = uvRect;
		// Corners come from the rect's edges, with the top using yMax: for uvRect (0,0,1,1),
		// top-left is (0,1) and bottom-right is (1,0).
		uvTopLeft = new Vector2 (uvRect.xMin, uvRect.yMax);
		uvTopRight = new Vector2 (uvRect.xMax, uvRect.yMax);
		uvBottomRight = new Vector2 (uvRect.xMax, uvRect.yMin);
		uvBottomLeft = new Vector2 (uvRect.xMin, uvRect.yMin);
	}
}

public class FAtlas
{
	public string Name;
	public Texture texture;
	public List<FAtlasElement> elements = new List<FAtlasElement> ();

	public FAtlas (string name, Texture texture)
	{
		Name = name;
		this.texture = texture;
	}
}

/// <summary>
/// Keeps the loaded atlases, their elements and the fonts. Atlas textures and their data files are art and
/// are not here: an element asked for by a name no atlas has is served blank (a default size, the whole
/// texture) and remembered.
/// </summary>
public class FAtlasManager
{
	public static readonly Vector2 BlankElementSize = new Vector2 (64, 64);

	protected List<FAtlas> mAtlases = new List<FAtlas> ();
	protected Dictionary<string, FAtlasElement> mElementsByName = new Dictionary<string, FAtlasElement> ();
	protected Dictionary<string, FFont> mFontsByName = new Dictionary<string, FFont> ();
	protected FAtlas mBlankAtlas = new FAtlas ("Blank", null);

	#region Atlases

	public FAtlas GetAtlasWithName (string name)
	{
		return mAtlases.Find (a => a.Name == name);
	}

	public void LoadAtlas (string atlasPath)
	{
		if (GetAtlasWithName (atlasPath) != null) return;
		// The atlas is registered with the loaded texture and an empty element list.
		mAtlases.Add (new FAtlas (atlasPath, Resources.Load<Texture> (atlasPath + Futile.ResourceSuffix)));
	}

	public void LoadImage (string imagePath)
	{
		if (GetAtlasWithName (imagePath) != null) return;
		AddSingleImageAtlas (imagePath, Resources.Load<Texture> (imagePath + Futile.ResourceSuffix));
	}

	public void LoadAtlasFromTexture (string name, Texture texture)
	{
		UnloadAtlas (name);
		AddSingleImageAtlas (name, texture);
	}

	protected void AddSingleImageAtlas (string name, Texture texture)
	{
		FAtlas atlas = new FAtlas (name, texture);
		// Point size is pixel size divided by ResourceScale, so a 256x128 texture at scale 2 gives
		// 128x64; a null or zero-sized texture gets BlankElementSize.
		Vector2 size = (texture != null && texture.width > 0 && texture.height > 0) ? new Vector2 (texture.width, texture.height) / Futile.ResourceScale : BlankElementSize;
		AddElement (atlas, new FAtlasElement (name, atlas, size, new Rect (0, 0, 1, 1)));
		mAtlases.Add (atlas);
	}

	protected void AddElement (FAtlas atlas, FAtlasElement element)
	{
		atlas.elements.Add (element);
		// The indexer overwrites, so a same-named element that another atlas registered earlier
		// stops being returned.
		mElementsByName [element.Name] = element;
	}

	public void UnloadAtlas (string name)
	{
		FAtlas atlas = GetAtlasWithName (name);
		if (atlas == null) return;
		foreach (FAtlasElement element in atlas.elements) {
			// Removal is by name, so it also drops a same-named element that another atlas
			// registered later.
			mElementsByName.Remove (element.Name);
		}
		mAtlases.Remove (atlas);
	}

	public FAtlasElement GetElementWithName (string elementName, bool shouldComplain = true)
	{
		// Null is turned away here because the dictionary lookup would throw on a null key.
		if (elementName == null) return null;

		FAtlasElement element;
		if (!mElementsByName.TryGetValue (elementName, out element)) {
			// The blank element is stored, so repeated requests return the same object until a
			// real element with that name replaces it.
			element = new FAtlasElement (elementName, mBlankAtlas, BlankElementSize, new Rect (0, 0, 1, 1));
			AddElement (mBlankAtlas, element);
		}
		return element;
	}

	#endregion

	#region Fonts

	public void LoadFont (string name, string elementName, string configPath, FTextParams textParams, bool useSDF, int pointSize, float glyphScale)
	{
		mFontsByName [name] = new FFont (name, GetElementWithName (elementName), configPath, textParams, useSDF, pointSize, glyphScale);
	}

	public FFont GetFontWithName (string name)
	{
		FFont font;
		mFontsByName.TryGetValue (name, out font);
		return font;
	}

	#endregion
}
