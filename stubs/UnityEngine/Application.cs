// Stand-in for Unity's Application: the engine is not here; only what the game calls.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		static string sDataDir;

		// GAME_DATA_DIR if set, else one fresh temporary folder for the whole process.
		public static string persistentDataPath
		{
			get
			{
				if (sDataDir == null)
				{
					string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
					if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "game-data-" + Guid.NewGuid().ToString("N").Substring(0, 8));
					Directory.CreateDirectory(dir);
					sDataDir = dir;
				}
				return sDataDir;
			}
		}
		// The game's Assets folder: the folder holding Resources.
		public static string dataPath { get { return Path.GetDirectoryName(Resources.Root); } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		// The kind of network the device is on (as Unity answers), not whether the internet answers: a local network here.
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static int targetFrameRate { get; set; }
		public static void OpenURL(string url) { }
		public static void Quit() { EngineLoop.QuitRequested = true; }
	}
}
