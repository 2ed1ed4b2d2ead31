using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;

// Runs the game as a player does: the Host in its own process (the game's statics live once per process),
// with a fresh data folder, the given start mode and commands; returns what it printed.
public static class HostRun
{
	public static string Play (string startMode, params string[] commands)
	{
		// Each run gets a fresh folder, so nothing is carried over from an earlier save.
		return PlayIn (NewDataDir (), startMode, commands);
	}

	public static string NewDataDir ()
	{
		// The "N" format gives 32 hex digits with no hyphens, which makes a unique folder name.
		return Path.Combine (Path.GetTempPath (), "game-test-" + Guid.NewGuid ().ToString ("N"));
	}

	// The same in the data folder given: a second run there finds what the first one saved.
	public static string PlayIn (string dataDir, string startMode, params string[] commands)
	{
		ProcessStartInfo info = new ProcessStartInfo ("dotnet", "\"" + Path.Combine (AppContext.BaseDirectory, "Host.dll") + "\" " + startMode);
		info.RedirectStandardInput = true;
		info.RedirectStandardOutput = true;
		info.Environment["GAME_DATA_DIR"] = dataDir;
		using (Process host = Process.Start (info)) {
			// Every command, then quit, is written before reading. ReadToEnd returns once the host
			// exits.
			host.StandardInput.WriteLine (string.Join ("\n", commands));
			host.StandardInput.WriteLine ("quit");
			string output = host.StandardOutput.ReadToEnd ();
			host.WaitForExit ();
			return output;
		}
	}

	// What each `screen` command printed, in order.
	public static List<string> Screens (string output)
	{
		// The echoed "> screen" prompt starts each screen. Skip(1) drops the text before the first
		// one, and each screen is cut at the next prompt.
		return output.Split (new[] { "> screen\n" }, StringSplitOptions.None).Skip (1)
			.Select (s => s.Split (new[] { "\n> " }, StringSplitOptions.None)[0]).ToList ();
	}

	// The lines of each node of that name and of everything under it.
	public static IEnumerable<string> Nodes (string screen, string name)
	{
		string[] lines = screen.Split ('\n');
		for (int i = 0; i < lines.Length; i++) {
			if (!lines[i].Contains ("\"" + name + "\"")) continue;
			// Depth is the leading whitespace. The lines below that are indented deeper belong to
			// the node.
			int depth = lines[i].Length - lines[i].TrimStart ().Length;
			int end = i + 1;
			while (end < lines.Length && lines[end].Length - lines[end].TrimStart ().Length > depth) end++;
			yield return string.Join ("\n", lines, i, end - i);
		}
	}

	public static string Node (string screen, string name)
	{
		// Returns an empty string when no node of that name exists.
		return Nodes (screen, name).FirstOrDefault () ?? string.Empty;
	}
}
