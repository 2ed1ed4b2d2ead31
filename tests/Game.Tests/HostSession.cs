using System;
using System.Diagnostics;
using System.IO;
using System.Text;

// The game played move by move, as a player who looks at the screen before each move (the board is random):
// the Host in its own process, with a fresh data folder or a given one (to start again on the same save).
public sealed class HostSession : IDisposable
{
	readonly Process mHost;

	public readonly string DataDir;

	public HostSession (string startMode, string dataDir = null)
	{
		DataDir = dataDir ?? Path.Combine (Path.GetTempPath (), "game-test-" + Guid.NewGuid ().ToString ("N"));
		ProcessStartInfo info = new ProcessStartInfo ("dotnet", "\"" + Path.Combine (AppContext.BaseDirectory, "Host.dll") + "\" " + startMode);
		info.RedirectStandardInput = true;
		info.RedirectStandardOutput = true;
		info.Environment["GAME_DATA_DIR"] = DataDir;
		mHost = Process.Start (info);
		// Reads the start-up output up to the first marker, so each later Do starts at its own
		// command.
		Do (null);
	}

	// Runs one command and returns what it printed (a "frames 0" after it marks where that ends).
	public string Do (string command)
	{
		if (command != null) mHost.StandardInput.WriteLine (command);
		// The host echoes "> frames 0" after the command's output, and that line ends the read.
		mHost.StandardInput.WriteLine ("frames 0");
		StringBuilder output = new StringBuilder ();
		string line;
		while ((line = mHost.StandardOutput.ReadLine ()) != null && line != "> frames 0") output.AppendLine (line);
		return output.ToString ();
	}

	public void Dispose ()
	{
		mHost.StandardInput.WriteLine ("quit");
		// Output is drained before WaitForExit so a full pipe cannot block the host.
		mHost.StandardOutput.ReadToEnd ();
		mHost.WaitForExit ();
		mHost.Dispose ();
	}
}
