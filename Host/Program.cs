// The start: does Unity's part for the game. It sets the screen, creates the first scene's objects
// (FAppInit, and FBootstrap with its StartMode), then runs frames and reads one command a line
// from standard input or from the file named on the command line:
//   frames N | tap NAME | tap X Y | drag X1 Y1 X2 Y2 | back | screen | quit
// Positions are stage coordinates, as `screen` prints them: origin at the screen centre, y up; a sprite's line ends with its image.
// Usage: dotnet run --project Host [MainMenu|MetaMap|Game MAPFILE] [COMMANDFILE]
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	const int cSettleFrames = 60;

	public static int Main (string[] args)
	{
		FBootstrap.StartModes mode = FBootstrap.StartModes.MainMenu;
		string map = string.Empty;
		TextReader commands = Console.In;
		for (int i = 0; i < args.Length; i++) {
			FBootstrap.StartModes parsed;
			if (Enum.TryParse (args[i], true, out parsed)) {
				mode = parsed;
				if (mode == FBootstrap.StartModes.Game && i + 1 < args.Length) map = args[++i];
			} else {
				commands = File.OpenText (args[i]);
			}
		}

		Start (mode, map);
		string line;
		while ((line = commands.ReadLine ()) != null) {
			if (line.Trim ().Length == 0) continue;
			Console.WriteLine ("> " + line.Trim ());
			if (!Run (line) || EngineLoop.QuitRequested) break;
		}
		return 0;
	}

	// What Unity does with the first scene: the screen, the scene's two objects, then frames.
	public static void Start (FBootstrap.StartModes mode, string map)
	{
		Screen.SetResolution (768, 1024, false);
		new GameObject ("AppInit").AddComponent<FAppInit> ();
		FBootstrap bootstrap = new GameObject ("Bootstrap").AddComponent<FBootstrap> ();
		bootstrap.StartMode = mode;
		bootstrap.MapFilename = map;
		Frames (cSettleFrames);
	}

	// Runs one command; false once it is quit.
	public static bool Run (string line)
	{
		string[] words = line.Trim ().Split (new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		switch (words[0]) {
		case "frames": Frames (int.Parse (words[1])); break;
		case "tap": Tap (words); break;
		case "drag": Drag (Float (words[1]), Float (words[2]), Float (words[3]), Float (words[4])); break;
		case "back": Input.SetKeyUp (KeyCode.Escape); Frames (cSettleFrames); break;
		case "screen": PrintScreen (); break;
		case "quit": EngineLoop.Pause (true); EngineLoop.Quit (); return false;
		default: Console.WriteLine ("unknown command: " + words[0]); break;
		}
		return true;
	}

	static float Float (string s)
	{
		return float.Parse (s, System.Globalization.CultureInfo.InvariantCulture);
	}

	static void Frames (int count)
	{
		for (int i = 0; i < count; i++) EngineLoop.Step ();
	}

	static void Tap (string[] words)
	{
		Vector2 at;
		float x, y;
		System.Globalization.CultureInfo invariant = System.Globalization.CultureInfo.InvariantCulture;
		if (words.Length == 3 && float.TryParse (words[1], System.Globalization.NumberStyles.Float, invariant, out x)
		    && float.TryParse (words[2], System.Globalization.NumberStyles.Float, invariant, out y)) {
			at = new Vector2 (x, y);
		} else {
			string name = string.Join (" ", words, 1, words.Length - 1);
			FNode node = Find (name);
			if (node == null) {
				Console.WriteLine ("nothing named " + name + " on screen");
				return;
			}
			at = node.LocalToStage (Vector2.zero);
		}
		Press (at, true);
		Press (at, false);
		Frames (cSettleFrames);
	}

	static void Drag (float x1, float y1, float x2, float y2)
	{
		Press (new Vector2 (x1, y1), true);
		for (int i = 1; i <= 10; i++) Press (Vector2.Lerp (new Vector2 (x1, y1), new Vector2 (x2, y2), i / 10f), true);
		Press (new Vector2 (x2, y2), false);
		Frames (cSettleFrames);
	}

	// One frame with the mouse at a stage position, held down or released.
	static void Press (Vector2 stagePosition, bool down)
	{
		Vector3 pixels = new Vector3 ((stagePosition.x / Futile.Screen.Width + 0.5f) * Screen.width,
		                              (stagePosition.y / Futile.Screen.Height + 0.5f) * Screen.height, 0);
		Input.SetMouse (pixels, down);
		EngineLoop.Step ();
	}

	static readonly string[] sStageNames = { "World", "UI", "Debug" };

	// The visible node of that name, or the button whose label shows that text; the topmost one wins.
	public static FNode Find (string name)
	{
		FNode found = null;
		foreach (string stageName in sStageNames) {
			FStage stage = Futile.GetStage (stageName);
			if (stage != null) found = Find (stage, name) ?? found;
		}
		return found;
	}

	static FNode Find (FNode node, string name)
	{
		if (!node.Visible) return null;
		FNode found = null;
		FLabel label = node as FLabel;
		if (node.Name == name || (label != null && label.Text == name)) found = label != null && label.Container is FUIButton ? label.Container : node;
		for (int i = 0; i < node.ChildCount; i++) found = Find (node.GetChildAt (i), name) ?? found;
		return found;
	}

	// The board's item visuals are unnamed nodes: the screen names them by their item's type and tile.
	static readonly System.Collections.Generic.Dictionary<FNode, FItem> sItemNodes = new System.Collections.Generic.Dictionary<FNode, FItem> ();

	static void PrintScreen ()
	{
		sItemNodes.Clear ();
		if (FApp.World != null && FApp.World.Items != null) {
			foreach (FItem item in FApp.World.Items) if (item.Node != null) sItemNodes[item.Node] = item;
		}
		foreach (string stageName in sStageNames) {
			FStage stage = Futile.GetStage (stageName);
			if (stage != null) Print (stage, 0);
		}
	}

	static void Print (FNode node, int depth)
	{
		if (!node.Visible) return;
		Vector2 at = node.LocalToStage (Vector2.zero);
		FLabel label = node as FLabel;
		FSprite sprite = node as FSprite;
		FItem item;
		string text = label != null ? " '" + label.Text + "'" : "";
		if (sItemNodes.TryGetValue (node, out item)) text = " item " + item.Type.Name + " at " + item.GetPositionAsPoint ().x + "," + item.GetPositionAsPoint ().y;
		Console.WriteLine ("{0}{1} \"{2}\"{3} ({4:0}, {5:0}){6}", new string (' ', depth * 2), node.GetType ().Name, node.Name,
		                   text, at.x, at.y, sprite != null && sprite.Element != null ? " " + sprite.Element.Name : "");
		for (int i = 0; i < node.ChildCount; i++) Print (node.GetChildAt (i), depth + 1);
	}
}
