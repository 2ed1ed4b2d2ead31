using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

public class FTextParams
{
	public bool Wrap;
	public float ClipWidth;
	public float ClipHeight;
	public float PointSize;
	public float lineHeightOffset;
}

/// <summary>
/// One glyph's quad: its box in the line (rect) and, after CalculateVectors, its corners in the label's space.
/// </summary>
public class FLetterQuad
{
	public Rect rect;
	public Vector2 topLeft;
	public Vector2 topRight;
	public Vector2 bottomRight;
	public Vector2 bottomLeft;
	public Vector2 uvTopLeft;
	public Vector2 uvTopRight;
	public Vector2 uvBottomRight;
	public Vector2 uvBottomLeft;

	/// <summary>Places the quad at the line's offset, its corner on a whole pixel at the given scale.</summary>
	public void CalculateVectors (float offsetX, float offsetY, float scale)
	{
		float x = rect.x + offsetX;
		float y = rect.y + offsetY;
		if (scale > 0) {
			x = Mathf.Round (x * scale) / scale;
			y = Mathf.Round (y * scale) / scale;
		}
		topLeft = new Vector2 (x, y + rect.height);
		topRight = new Vector2 (x + rect.width, y + rect.height);
		bottomRight = new Vector2 (x + rect.width, y);
		bottomLeft = new Vector2 (x, y);
	}
}

public class FLetterQuadLine
{
	public Rect bounds;
	public List<FLetterQuad> quads = new List<FLetterQuad> ();
}

/// <summary>
/// A font drawn from one atlas element. The glyph metrics file is art that is not here: every glyph is as wide
/// as the others (0.6 of the point size) and a line is the point size high, so text still lays out. Control
/// characters other than the newline have no glyph.
/// </summary>
public class FFont
{
	public const float GlyphAdvance = 0.6f;

	protected string mName;
	protected FAtlasElement mElement;
	protected bool mUseSDF;
	protected float mPointSize;
	protected float mAdvance;
	protected float mLineHeight;
	protected float mVerticalCenteringOffset;

	public FFont (string name, FAtlasElement element, string configPath, FTextParams textParams, bool useSDF, int pointSize, float glyphScale)
	{
		mName = name;
		mElement = element;
		mUseSDF = useSDF;
		mPointSize = pointSize > 0 ? pointSize : textParams.PointSize;
		mAdvance = mPointSize * GlyphAdvance * glyphScale;
		mLineHeight = mPointSize * glyphScale + textParams.lineHeightOffset;
	}

	public FAtlasElement element {
		get { return mElement; }
	}

	public bool UseSDF {
		get { return mUseSDF; }
	}

	public float PointSize {
		get { return mPointSize; }
	}

	/// <summary>How far the glyphs' visual centre sits above their line's centre: the glyphs fill their lines.</summary>
	public float VerticalCenteringOffset {
		get { return mVerticalCenteringOffset; }
	}

	protected bool HasGlyph (char c)
	{
		return !char.IsControl (c);
	}

	public bool HasAllGlyphsForText (string text)
	{
		foreach (char c in text) {
			if (c != '\n' && !HasGlyph (c)) return false;
		}
		return true;
	}

	/// <summary>
	/// Lays the text out in lines from the top (y = 0) down. With Wrap and a ClipWidth, lines break between words
	/// before they grow wider than ClipWidth; when shrinking, that width grows by 1/shrinkMultiplier, as the text
	/// is drawn that much smaller. Missing glyphs are skipped, or left blank when blankMissing.
	/// </summary>
	public List<FLetterQuadLine> GetQuadInfoForText (string text, FTextParams textParams, bool shrink, float shrinkMultiplier, bool blankMissing)
	{
		float clipWidth = (textParams.Wrap && textParams.ClipWidth > 0) ? textParams.ClipWidth : float.MaxValue;
		if (shrink && shrinkMultiplier > 0) clipWidth /= shrinkMultiplier;
		float lineHeight = mLineHeight + textParams.lineHeightOffset;

		List<FLetterQuadLine> lines = new List<FLetterQuadLine> ();
		foreach (string paragraph in (text ?? String.Empty).Split ('\n')) {
			StringBuilder line = new StringBuilder ();
			foreach (string word in paragraph.Split (' ')) {
				int lineLength = line.Length;
				if (lineLength > 0) line.Append (' ');
				line.Append (word);
				if (lineLength > 0 && TextWidth (line.ToString (), blankMissing) > clipWidth) {
					AddLine (lines, line.ToString (0, lineLength), lineHeight, blankMissing);
					line.Remove (0, lineLength + 1);
				}
			}
			AddLine (lines, line.ToString (), lineHeight, blankMissing);
		}
		return lines;
	}

	protected float TextWidth (string text, bool blankMissing)
	{
		float width = 0;
		foreach (char c in text) {
			if (blankMissing || HasGlyph (c)) width += mAdvance;
		}
		return width;
	}

	protected void AddLine (List<FLetterQuadLine> lines, string text, float lineHeight, bool blankMissing)
	{
		FLetterQuadLine line = new FLetterQuadLine ();
		float top = -lines.Count * lineHeight;
		float x = 0;
		foreach (char c in text) {
			bool hasGlyph = HasGlyph (c);
			if (hasGlyph && c != ' ') {
				FLetterQuad quad = new FLetterQuad ();
				quad.rect = new Rect (x, top - mLineHeight, mAdvance, mLineHeight);
				quad.uvTopLeft = mElement.uvTopLeft;
				quad.uvTopRight = mElement.uvTopRight;
				quad.uvBottomRight = mElement.uvBottomRight;
				quad.uvBottomLeft = mElement.uvBottomLeft;
				line.quads.Add (quad);
			}
			if (hasGlyph || blankMissing) x += mAdvance;
		}
		line.bounds = new Rect (0, top - lineHeight, x, lineHeight);
		lines.Add (line);
	}
}
