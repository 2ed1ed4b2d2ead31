/*
 * Feeds mouse input through the engine loop, one step per sample, and checks what the touch
 * handling delivers. Each test gets a fresh Futile and a "UI" stage from the constructor, and the
 * nodes are placed with centred constraints. Presses go to what lies under the pointer on the
 * topmost page, long drags cancel buttons, and a scroll node clamps its scroll.
 */
using UnityEngine;
using Xunit;

// The interactive part of the UI framework: the mouse, read each frame, reaching buttons, colliders and scroll nodes.
[Collection ("Futile")]
public class FrameworkTouchTests
{
	readonly FStage mStage;

	public FrameworkTouchTests ()
	{
		// as FApp.Init starts the framework and FHUD takes the "UI" stage
		EngineLoop.Reset ();
		new GameObject ("Futile").AddComponent<Futile> ();
		Futile.Instance.Init (new FutileParams (true, true, true, true));
		mStage = new FStage ("UI");
		Futile.AddStage (mStage);
	}

	// The mouse at a stage point (origin at the screen centre), pressed or not, for one frame.
	static void Mouse (float x, float y, bool down)
	{
		// Maps a stage point to pixels: x / Width + 0.5 is the fraction across the screen, so 0
		// lands on the centre pixel and Width / 2 lands on the right edge.
		Vector3 pixels = new Vector3 ((x / Futile.Screen.Width + 0.5f) * Screen.width, (y / Futile.Screen.Height + 0.5f) * Screen.height, 0);
		Input.SetMouse (pixels, down);
		EngineLoop.Step ();
	}

	static void Tap (float x, float y)
	{
		Mouse (x, y, true);
		Mouse (x, y, false);
	}

	static FUIButton Button (FNode parent, string name, float x, float y)
	{
		FUIButton button = new FUIButton (name);
		button.SetBackground ("ButtonConfirm.png");
		button.AddSimpleConstraintX (200, null, FNode.Sides.CenterX, FNode.Sides.CenterX, x);
		button.AddSimpleConstraintY (100, null, FNode.Sides.CenterY, FNode.Sides.CenterY, y);
		parent.AddChild (button);
		return button;
	}

	[Fact]
	public void TapReachesTheButtonUnderIt ()
	{
		FUIButton play = Button (mStage, "Play", -150, 0);
		FUIButton quit = Button (mStage, "Quit", 150, 0);
		mStage.HandleResize ();
		string released = null;
		FTouch releasedTouch = null;
		play.HandleRelease += (b, t) => released = b.Name;
		quit.HandleRelease += (b, t) => { released = b.Name; releasedTouch = t; };

		// Quit's 200 by 100 box spans x 50 to 250 and y -50 to 50, so (160, 20) hits it; the touch
		// carries the stage position.
		Tap (160, 20);
		Assert.Equal ("Quit", released);
		Assert.Equal (new Vector2 (160, 20), releasedTouch.Position);

		released = null;
		// The two buttons leave a gap from -50 to 50, so a tap at the centre reaches neither one.
		Tap (0, 0);
		Assert.Null (released);

		bool disabled = false;
		play.HandleDisabled += (b, t) => disabled = true;
		play.Enable (false);
		// A disabled button raises HandleDisabled instead of HandleRelease.
		Tap (-150, 0);
		Assert.True (disabled);
		Assert.Null (released);
	}

	[Fact]
	public void FullScreenColliderOnAHigherPageBlocksTheButtonUnderIt ()
	{
		FNode lowerPage = new FNode ("Map");
		mStage.AddChild (lowerPage);
		FUIButton play = Button (lowerPage, "Play", 0, 0);
		int plays = 0;
		play.HandleRelease += (b, t) => plays++;

		// as PagePause covers the screen
		FNode pausePage = new FNode ("Pause");
		FUICollider blocker = new FUICollider ("Pause", false);
		blocker.SetSize (Futile.Screen.Width, Futile.Screen.Height);
		blocker.AddSimpleConstraintX (Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
		blocker.AddSimpleConstraintY (Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
		pausePage.AddChild (blocker);
		// Added after the map page, the pause page is drawn above it and gets the press first.
		mStage.AddChild (pausePage);
		mStage.HandleResize ();
		int blocked = 0;
		blocker.SignalPress += (c, t) => blocked++;

		Tap (0, 0);
		Assert.Equal (0, plays);
		Assert.Equal (1, blocked);

		pausePage.RemoveFromContainer ();
		Tap (0, 0);
		Assert.Equal (1, plays);
		Assert.Equal (1, blocked);
	}

	[Fact]
	public void DragFurtherThanTheActivationDistanceCancels ()
	{
		FUIButton play = Button (mStage, "Play", 0, 0);
		mStage.HandleResize ();
		int releases = 0, cancels = 0;
		play.HandleRelease += (b, t) => releases++;
		play.HandleCancel += (b, t) => cancels++;

		// An 80 px move cancels, while the (10, 5) move below, about 11 px, does not, so the
		// threshold lies between the two.
		Mouse (0, 0, true);
		Mouse (80, 0, true);
		Mouse (80, 0, false);
		Assert.Equal (0, releases);
		Assert.Equal (1, cancels);

		Mouse (0, 0, true);
		Mouse (10, 5, true);
		Mouse (10, 5, false);
		Assert.Equal (1, releases);
		Assert.Equal (1, cancels);
	}

	[Fact]
	public void ScrollNodeScrollsWithinItsLimits ()
	{
		// as FPageMetaMap scrolls its map: a tall map in a screen-sized view
		FDimNode map = new FDimNode ("Map");
		map.Width = 768;
		map.Height = 3000;
		FScrollNode scroll = new FScrollNode ("MetaMapScroll", map);
		scroll.AddSimpleConstraintX (768, null, FNode.Sides.CenterX, FNode.Sides.CenterX);
		scroll.AddSimpleConstraintY (1024, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
		mStage.AddChild (scroll);
		mStage.HandleResize ();
		// Content 3000 tall in a 1024 view can scroll (3000 - 1024) / 2 = 988 each way; the widths
		// match, so there is no scroll across.
		Assert.Equal (988, scroll.MaxScrollY);
		Assert.Equal (-988, scroll.MinScrollY);
		Assert.Equal (0, scroll.MaxScrollX);

		Mouse (0, -200, true);
		Mouse (50, 100, true);
		Mouse (50, 100, false);
		// The drag rose 300 px; its 50 px across is dropped because MaxScrollX is 0. A further 900
		// px would reach 1200, which is clamped to 988.
		Assert.Equal (new Vector2 (0, 300), scroll.ScrollPosition);

		Mouse (0, -450, true);
		Mouse (0, 450, true);
		Mouse (0, 450, false);
		Assert.Equal (new Vector2 (0, 988), scroll.ScrollPosition);

		// a drag that starts on a button of the map cancels the button and scrolls the map
		FUIButton level = new FUIButton ("Level1");
		level.SetBackground ("TotemOpen.png", 98, 132);
		// At scroll 988 the map has moved up 988, so this button sits at the stage centre, under
		// the press below.
		level.Position = new Vector2 (0, -988);
		map.AddChild (level);
		int releases = 0, cancels = 0;
		level.HandleRelease += (b, t) => releases++;
		level.HandleCancel += (b, t) => cancels++;

		Mouse (0, 0, true);
		Mouse (0, -100, true);
		Mouse (0, -400, true);
		Mouse (0, -400, false);
		Assert.Equal (0, releases);
		Assert.Equal (1, cancels);
		// 688 is 988 less the 300 px between the second and third samples, not the full 400: the
		// first move goes to cancelling the button.
		Assert.Equal (new Vector2 (0, 688), scroll.ScrollPosition);
	}
}
