/*
 * xUnit tests that drive the node framework through a started engine. They check layout numbers,
 * child order and stage membership, coordinate conversion, alpha cascading, XML building and
 * action timing. Each test calls StartFutile first to get a portrait 768x1024 screen with a stage
 * named UI, and Frames advances the engine loop. The Futile collection keeps these tests from
 * running in parallel with one another.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Xunit;

// The UI framework's core (Futile fork): node tree, layout by constraints, coordinates, XML building, actions.
[Collection ("Futile")]
public class FrameworkCoreTests
{
	// Shows what the framework computes for its subclasses.
	class ProbeNode : FNode
	{
		/// <summary>
		/// Counts RedrawInternal calls, which Redraw only makes for visible nodes it reaches.
		/// </summary>
		public int Redraws;
		public ProbeNode () : base () {}
		/// <summary>
		/// Exposes the protected product of the ancestors' alpha.
		/// </summary>
		public float ConcatenatedAlpha { get { return mConcatenatedAlpha; } }
		public override void RedrawInternal (bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty) { Redraws++; }
	}

	static FStage StartFutile ()
	{
		EngineLoop.Reset ();
		new GameObject ("Futile").AddComponent<Futile> ();
		FutileParams futileParams = new FutileParams (true, true, true, true);
		futileParams.AddResolutionLevel (768.0f, 1.0f, 1.0f, "HD");
		futileParams.AddResolutionLevel (1536.0f, 2.0f, 2.0f, "HD2");
		Futile.Instance.Init (futileParams);
		// TreeKeepsDrawOrderAndStageMembership looks this stage up by its name.
		FStage stage = new FStage ("UI");
		Futile.AddStage (stage);
		return stage;
	}

	static void Frames (int count)
	{
		for (int i = 0; i < count; ++i) EngineLoop.Step ();
	}

	[Fact]
	public void ConstraintsPlaceNodesAgainstTheScreenAndSiblings ()
	{
		FStage stage = StartFutile ();
		Assert.Equal (768f, Futile.Screen.Width);
		Assert.Equal (1024f, Futile.Screen.Height);

		FNode page = new FNode ("Page");
		// The page takes the screen size as fixed numbers, so these constraints must be re-added
		// when the screen changes.
		page.AddSimpleConstraintX (Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f, FNode.ScaleControls.Both);
		page.AddSimpleConstraintY (Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f, FNode.ScaleControls.Both);

		// 10 px in from the left edge, 20 px down from the top
		FNode upgrade = new FNode ("Upgrade");
		upgrade.AddSimpleConstraintX (100, null, FNode.Sides.Left, FNode.Sides.Left, 10);
		upgrade.AddSimpleConstraintY (50, null, FNode.Sides.Top, FNode.Sides.Top, -20);
		// the relative node's side comes first: store's left 10 px right of upgrade's right
		FNode store = new FNode ("Store");
		store.AddSimpleConstraintX (120, upgrade, FNode.Sides.Right, FNode.Sides.Left, 10);
		store.AddSimpleConstraintY (50, upgrade, FNode.Sides.Middle, FNode.Sides.Center);
		// text under the title: its top 2 px below the title's bottom
		FNode text = new FNode ("Text");
		text.AddSimpleConstraintX (200, FNode.Sides.CenterX, FNode.Sides.CenterX);
		text.AddSimpleConstraintY (30, upgrade, FNode.Sides.Bottom, FNode.Sides.Top, -2);
		// two opposite sides stretch; own side first
		FNode bar = new FNode ("Bar");
		bar.AddConstraint (FConst.CONST_LEFT, null, FConst.CONST_LEFT, 35f, FNode.ScaleControls.NONE);
		bar.AddConstraint (FNode.Sides.RIGHT, null, FNode.Sides.RIGHT, -35f, FNode.ScaleControls.NONE);
		bar.AddSimpleConstraintY (40, null, FNode.Sides.Bottom, FNode.Sides.Bottom, 8);

		page.AddChild (upgrade);
		page.AddChild (store);
		page.AddChild (text);
		page.AddChild (bar);
		stage.AddChild (page);
		// One call lays out the page and then its children in the order added, so upgrade is
		// placed before store and text read it.
		page.HandleResize ();

		Assert.Equal (new Vector2 (0, 0), page.Position);
		// The page's local rect is (-384,-512,768,1024): left -384+10 = -374, and the top edge
		// 512-20 = 492 minus height 50 gives y 442.
		Assert.Equal (new Rect (-374, 442, 100, 50), upgrade.Extents);
		Assert.Equal (new Vector2 (-324, 467), upgrade.Position);
		// Upgrade's right edge -274 plus 10.
		Assert.Equal (-264f, store.Extents.xMin);
		Assert.Equal (467f, store.y);
		// Upgrade's bottom edge 442 minus 2 becomes text's top.
		Assert.Equal (440f, text.Extents.yMax);
		Assert.Equal (0f, text.x);
		// Stretches from -384+35 to 384-35, a width of 698; the bottom edge is -512+8.
		Assert.Equal (new Rect (-349, -504, 698, 40), bar.Extents);

		// re-adding a constraint replaces the earlier one; a size change relays out on resize
		upgrade.AddSimpleConstraintX (100, null, FNode.Sides.Right, FNode.Sides.Right, 0);
		Screen.SetResolution (1024, 768, true);
		Frames (1);
		Assert.True (Futile.Screen.IsLandscape);
		page.AddSimpleConstraintX (Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0f);
		page.AddSimpleConstraintY (Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0f);
		page.HandleResize ();
		// The landscape page rect is (-512,-384,1024,768): right edge 512 gives x 412, and
		// 384-20-50 gives y 314.
		Assert.Equal (new Rect (412, 314, 100, 50), upgrade.Extents);
		// 412+100+10.
		Assert.Equal (522f, store.Extents.xMin);
		Assert.Equal (new Rect (-477, -376, 954, 40), bar.Extents);
	}

	[Fact]
	public void TreeKeepsDrawOrderAndStageMembership ()
	{
		FStage stage = StartFutile ();
		FNode parent = new FNode ("Parent");
		FNode a = new FNode ("A"), b = new FNode ("B"), c = new FNode ("C");
		parent.AddChild (a);
		parent.AddChild (b);
		parent.AddChild (c);
		parent.AddChild (a); // re-adding moves to the top
		Assert.Equal (new[] { "B", "C", "A" }, Names (parent));
		parent.AddChildBefore (a, b);
		Assert.Equal (new[] { "A", "B", "C" }, Names (parent));
		c.MoveToBottom ();
		Assert.Equal (new[] { "C", "A", "B" }, Names (parent));
		parent.RemoveChild (new FNode ("Stranger"));
		Assert.Equal (3, parent.ChildCount);

		Assert.False (a.OnStage);
		stage.AddChild (parent);
		Assert.True (a.OnStage);
		FNode other = new FNode ("Other");
		stage.AddChild (other);
		// Moving between two parents that are both on stage keeps the node on stage throughout.
		other.AddChild (a); // reparents
		Assert.Same (other, a.Container);
		Assert.False (parent.HasChild (a));
		Assert.True (a.OnStage);
		// Detaching other takes its whole subtree, including a, off the stage.
		other.RemoveFromContainer ();
		Assert.False (a.OnStage);
		Assert.Same (stage, Futile.GetStage ("UI"));
		Assert.Null (Futile.GetStage ("World"));
	}

	static string[] Names (FNode node)
	{
		string[] names = new string[node.ChildCount];
		for (int i = 0; i < names.Length; ++i) names[i] = node.GetChildAt (i).Name;
		return names;
	}

	[Fact]
	public void CoordinatesConvertBetweenNestedNodes ()
	{
		FStage stage = StartFutile ();
		FNode outer = new FNode ("Outer");
		outer.Position = new Vector2 (100, 50);
		outer.Scale = 2;
		FNode inner = new FNode ("Inner");
		inner.Position = new Vector2 (10, 0);
		inner.Rotation = 90; // clockwise
		outer.AddChild (inner);
		FNode side = new FNode ("Side");
		side.Position = new Vector2 (-100, -100);
		stage.AddChild (outer);
		stage.AddChild (side);

		// Inner's origin: (10,0) doubled by outer's scale, plus (100,50).
		AssertNear (new Vector2 (120, 50), inner.LocalToGlobal (Vector2.zero));
		// (10,0) turned 90 degrees clockwise is (0,-10), doubled to (0,-20), then offset to
		// (120,50).
		AssertNear (new Vector2 (120, 30), inner.LocalToGlobal (new Vector2 (10, 0)));
		AssertNear (new Vector2 (10, 0), inner.GlobalToLocal (new Vector2 (120, 30)));
		// Side has scale 1, so the result is (120,30) minus (-100,-100).
		AssertNear (new Vector2 (220, 130), side.LocalToLocal (inner, new Vector2 (10, 0)));
		stage.Position = new Vector2 (5, 5);
		// LocalToStage ignores the stage offset, but LocalToGlobal and ConcatenatedMatrix include
		// it.
		AssertNear (new Vector2 (120, 30), inner.LocalToStage (new Vector2 (10, 0)));
		AssertNear (new Vector2 (125, 35), inner.LocalToGlobal (new Vector2 (10, 0)));
		Assert.Equal (125f, inner.ConcatenatedMatrix.tx, 3);
	}

	static void AssertNear (Vector2 expected, Vector2 actual)
	{
		Assert.Equal (expected.x, actual.x, 3);
		Assert.Equal (expected.y, actual.y, 3);
	}

	[Fact]
	public void AlphaColourAndVisibilityCascadeOnRedraw ()
	{
		FStage stage = StartFutile ();
		ProbeNode parent = new ProbeNode ();
		ProbeNode child = new ProbeNode ();
		parent.AddChild (child);
		stage.AddChild (parent);
		parent.Alpha = 0.5f;
		child.Alpha = 0.5f;
		Frames (1);
		// 0.5 × 0.5.
		Assert.Equal (0.25f, child.ConcatenatedAlpha, 4);
		int redraws = child.Redraws;
		parent.Visible = false;
		Frames (2);
		// A hidden parent skips its children in Redraw.
		Assert.Equal (redraws, child.Redraws);
		parent.Visible = true;
		Frames (1);
		// Becoming visible leaves the parent dirty, which forces the child to redraw.
		Assert.True (child.Redraws > redraws);
	}

	[Fact]
	public void XmlBuildsRegisteredNodesWithTheirConstraints ()
	{
		FStage stage = StartFutile ();
		// The registry is static, so these names stay registered for later tests.
		FNode.AddConstructorInfo ("Panel", typeof(FDimNode));
		FNode.AddConstructorInfo ("Item", typeof(FNode));
		XmlDocument doc = new XmlDocument ();
		doc.LoadXml ("<Panel Name='Root' Width='400' Height='300'>" +
			"<Constraint Side='Left' RelativeSide='Left' Offset='0' Size='400'/>" +
			"<Item Name='First' Width='40' Height='40'><Constraint Side='Left' Offset='10' Size='40'/><Constraint Side='Top' Offset='-10' Size='40'/></Item>" +
			"<Unknown/>" +
			"<Item Name='Second'><Constraint Side='Left' Offset='10' Size='40'/><Constraint Side='CenterY' Offset='5' Size='20'/></Item>" +
			"</Panel>");
		FDimNode root = new FDimNode ();
		// stage is passed as parent, but root is not added to it until AddChild below.
		Assert.True (root.LoadXml (stage, doc.DocumentElement));
		Assert.Equal ("Root", root.Name);
		Assert.Equal (400f, root.Width);
		Assert.Equal (new[] { "First", "Second" }, Names (root));

		stage.AddChild (root);
		root.HandleResize ();
		// The screen's left edge -384 plus half of 400.
		Assert.Equal (-184f, root.x); // left edge on the screen's left edge
		FNode first = root.GetChildAt (0);
		// Root's local rect is (-200,-150,400,300): left -200+10 = -190, and top 150-10 minus 40
		// gives 100.
		Assert.Equal (new Rect (-190, 100, 40, 40), first.Extents);
		// Centre 0+5 with size 20 gives -5..15.
		Assert.Equal (new Rect (-190, -5, 40, 20), root.GetChildAt (1).Extents); // vertically centred, 5 up
	}

	[Fact]
	public void ActionsRunInOrderOverFrames ()
	{
		FStage stage = StartFutile ();
		FNode node = new FNode ("Mover");
		stage.AddChild (node);
		List<string> log = new List<string> ();
		node.AddAction (new FNodeActionSequence (
			new FNodeActionCallMethod (() => log.Add ("start")),
			new FNodeActionSpawn (
				new FNodeActionTweenPropertyToFloat (0.5f, "x", 100f, GoEaseType.Linear),
				new FNodeActionTweenPropertyToFloat (0.25f, "Alpha", 0f, GoEaseType.QuadInOut)),
			new FNodeActionCallMethod (() => log.Add ("moved")),
			new FNodeActionDelayFrame (2),
			new FNodeActionTweenPropertyByVector2 (0.25f, "Position", new Vector2 (0, 60)),
			new FNodeActionCallMethod (() => log.Add ("done"))));
		Assert.Single (node.Actions);

		Frames (15); // a quarter second
		Assert.Equal (new[] { "start" }, log);
		Assert.InRange (node.x, 45f, 55f);
		// The QuadInOut tween over 0.25 s has finished by now.
		Assert.InRange (node.Alpha, 0f, 0.01f);

		// 31 frames in total: the 0.5 s spawn ends and "moved" is logged.
		Frames (16);
		Assert.Equal (new[] { "start", "moved" }, log);
		Assert.Equal (100f, node.x);

		Frames (20);
		Assert.Equal (new[] { "start", "moved", "done" }, log);
		Assert.Equal (new Vector2 (100, 60), node.Position);
		// Finished actions leave the list.
		Assert.Empty (node.Actions);

		// repeat, and stopping: a stopped sequence still makes the calls marked to survive it
		int ticks = 0;
		// Ticks every 0.1 s, giving 4 or 5 ticks over 31 frames.
		node.AddAction (new FNodeActionRepeat (-1, new FNodeActionSequence (new FNodeActionDelay (0.1f), new FNodeActionCallMethod (() => ticks++))));
		node.AddAction (new FNodeActionSequence (new FNodeActionDelay (10), new FNodeActionCallMethod (() => log.Add ("cleanup"), true)));
		Frames (31);
		Assert.InRange (ticks, 4, 5);
		// Stops both actions, so the repeat ticks no more.
		node.StopAllActions ();
		Frames (10);
		Assert.InRange (ticks, 4, 5);
		Assert.Equal ("cleanup", log[log.Count - 1]);

		node.BeginLifespan (0.5f);
		// 35 frames pass the 0.5 s lifespan, so the node has been removed and disposed.
		Frames (35);
		Assert.False (stage.HasChild (node));
	}
}
