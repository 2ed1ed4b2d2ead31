/*
 * Measures text and sprites: the constructor, which xUnit runs again for each test, starts Futile
 * and loads a 40-point test font under FontName. ScreenNode gives a node spanning the screen for
 * constraints to act on.
 */
using UnityEngine;
using Xunit;

// The drawing part of the UI framework: text laid out by the font, sprites sized by their constraints.
[Collection ("Futile")]
public class FrameworkDrawTests
{
	const string FontName = "TestFont";

	public FrameworkDrawTests ()
	{
		// as FApp.Init starts the framework and loads its fonts
		new GameObject ("Futile").AddComponent<Futile> ();
		Futile.Instance.Init (new FutileParams (true, true, true, true));
		FTextParams textParams = new FTextParams ();
		textParams.PointSize = 40;
		Futile.AtlasManager.LoadFont (FontName, "Fonts/TestFont.png", "Fonts/TestFont", textParams, false, -1, 1.0f);
	}

	static FNode ScreenNode ()
	{
		FNode node = new FNode ("Screen");
		node.SetExtentsToScreen ();
		return node;
	}

	[Fact]
	public void LabelTextGivesItsBounds ()
	{
		FLabel shortLabel = new FLabel (FontName, "Play");
		FLabel longLabel = new FLabel (FontName, "Play the next level");
		Assert.True (shortLabel.TextWidth > 0);
		Assert.True (longLabel.TextWidth > shortLabel.TextWidth);
		Assert.Equal (shortLabel.TextHeight, longLabel.TextHeight);

		shortLabel.Text = "Play the next level";
		shortLabel.CreateTextQuads ();
		Assert.Equal (longLabel.TextWidth, shortLabel.TextWidth);

		FLabel twoLines = new FLabel (FontName, "Play\nthe next level");
		// Text height follows the line count: two lines are exactly twice the height of one.
		Assert.Equal (2 * longLabel.TextHeight, twoLines.TextHeight);
	}

	[Fact]
	public void LabelWrapsAtItsClipWidth ()
	{
		const string text = "Match three of a kind to clear them from the board";
		FNode screen = ScreenNode ();
		FLabel oneLine = new FLabel (FontName, text);
		FLabel wrapped = new FLabel (FontName, text);
		// The 300 px clip width comes from the constraint that HandleResize applies; the quads are
		// then rebuilt so the wrap uses that width.
		wrapped.ClipAndWrap (true);
		wrapped.AddSimpleConstraintX (300, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
		wrapped.AddSimpleConstraintY (600, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
		screen.AddChild (wrapped);
		screen.HandleResize ();
		wrapped.CreateTextQuads ();

		Assert.True (wrapped.TextWidth <= 300);
		Assert.True (wrapped.TextWidth < oneLine.TextWidth);
		Assert.True (wrapped.TextHeight >= 3 * oneLine.TextHeight);
	}

	[Fact]
	public void SpriteConstrainedToAnEdgeTakesItsExtents ()
	{
		FNode screen = ScreenNode ();
		FSprite sprite = new FSprite ("IconCurrencyGold.png");
		// Before any constraint is set, the test expects the sprite to report the atlas manager's
		// blank element width.
		Assert.Equal (FAtlasManager.BlankElementSize.x, sprite.Width);

		sprite.AddSimpleConstraintX (100, null, FNode.Sides.Left, FNode.Sides.Left, 10);
		sprite.AddSimpleConstraintY (50, null, FNode.Sides.Top, FNode.Sides.Top);
		FSlicedSprite bar = new FSlicedSprite ("ButtonInternal.png");
		bar.AnchorX = 0;
		bar.AddSimpleConstraintX (200, null, FNode.Sides.Left, FNode.Sides.Left);
		bar.AddSimpleConstraintY (30, null, FNode.Sides.Bottom, FNode.Sides.Bottom);
		screen.AddChild (sprite);
		screen.AddChild (bar);
		screen.HandleResize ();

		Assert.Equal (100, sprite.Width);
		Assert.Equal (50, sprite.Height);
		// With a centred anchor, x is the left edge, -HalfWidth + 10, plus half the 100 width; y
		// is the top edge, HalfHeight, less half the 50 height.
		Assert.Equal (-Futile.Screen.HalfWidth + 10 + 50, sprite.x, 3);
		Assert.Equal (Futile.Screen.HalfHeight - 25, sprite.y, 3);
		Assert.Equal (new Rect (-50, -25, 100, 50), sprite.TextureRect);

		Assert.Equal (200, bar.Width);
		Assert.Equal (-Futile.Screen.HalfWidth, bar.x, 3);
		// AnchorX 0 puts the origin on the left edge, so x is the edge itself and the texture rect
		// starts at 0.
		Assert.Equal (0, bar.TextureRect.xMin);
	}
}
