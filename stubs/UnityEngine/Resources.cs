// Stand-in for Unity's Resources and TextAsset: the engine is not here. Data comes from the files under
// 001_Assets/Resources; a prefab is a text file "<path>.prefab" naming one component class a line; art is a
// blank placeholder of the asked type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] mBytes;
		internal TextAsset(string name, byte[] bytes) { this.name = name; mBytes = bytes; }
		public byte[] bytes { get { return mBytes; } }
		public string text
		{
			get
			{
				int skip = mBytes.Length >= 3 && mBytes[0] == 0xEF && mBytes[1] == 0xBB && mBytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(mBytes, skip, mBytes.Length - skip);
			}
		}
	}

	public static class Resources
	{
		static string sRoot;
		static readonly string[] sTextExtensions = { ".xml", ".txt", ".bytes" };
		static Dictionary<string, GameObject> sPrefabs = new Dictionary<string, GameObject>();

		// GAME_RESOURCES_DIR, else the first 001_Assets/Resources above the current folder or the program's folder.
		internal static string Root
		{
			get
			{
				if (sRoot == null)
				{
					string env = Environment.GetEnvironmentVariable("GAME_RESOURCES_DIR");
					sRoot = !string.IsNullOrEmpty(env) ? env : (FindUp(Directory.GetCurrentDirectory()) ?? FindUp(AppContext.BaseDirectory) ?? Path.Combine(Directory.GetCurrentDirectory(), "001_Assets", "Resources"));
				}
				return sRoot;
			}
		}
		static string FindUp(string dir)
		{
			for (DirectoryInfo d = new DirectoryInfo(dir); d != null; d = d.Parent)
			{
				string p = Path.Combine(d.FullName, "001_Assets", "Resources");
				if (Directory.Exists(p)) return p;
			}
			return null;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			string file = Path.Combine(Root, path);
			string name = Path.GetFileName(path);
			if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
				foreach (string ext in sTextExtensions)
					if (File.Exists(file + ext)) return new TextAsset(name, File.ReadAllBytes(file + ext));
			// A prefab is loaded once, as in Unity: later loads answer the same template.
			GameObject prefab = null;
			if (systemTypeInstance.IsAssignableFrom(typeof(GameObject)) && !sPrefabs.TryGetValue(path, out prefab) && File.Exists(file + ".prefab"))
				sPrefabs[path] = prefab = LoadPrefab(name, file + ".prefab");
			if (prefab != null) return prefab;
			if (systemTypeInstance == typeof(Object) || systemTypeInstance == typeof(TextAsset) || systemTypeInstance == typeof(GameObject)) return null;
			// Art (textures, materials, sounds, fonts): a blank placeholder.
			Object art = (Object)Activator.CreateInstance(systemTypeInstance == typeof(Texture) ? typeof(Texture2D) : systemTypeInstance, true);
			art.name = name;
			return art;
		}

		static GameObject LoadPrefab(string name, string file)
		{
			GameObject go = new GameObject(name, false);
			go.mTemplate = true;
			go.mActiveSelf = false;
			foreach (string line in File.ReadAllLines(file))
			{
				string typeName = line.Trim();
				if (typeName.Length == 0 || typeName.StartsWith("#")) continue;
				Type t = FindType(typeName);
				if (t == null) throw new TypeLoadException("Prefab " + name + ": no component class " + typeName);
				go.AddComponent(t);
			}
			return go;
		}

		static Type FindType(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(name, false);
				if (t != null && typeof(Component).IsAssignableFrom(t)) return t;
			}
			return null;
		}

		internal static void Reset() { sPrefabs.Clear(); }

		public static void UnloadAsset(Object assetToUnload) { }
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	public class AsyncOperation : YieldInstruction { }
}
