// Stand-in for Unity's WWW: the engine is not here. file:// URLs are read from disk; any other URL answers
// with an error, as a phone offline would.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		byte[] mBytes = new byte[0];
		public WWW(string url)
		{
			this.url = url;
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				string path = Uri.UnescapeDataString(url.Substring(7));
				if (File.Exists(path)) mBytes = File.ReadAllBytes(path);
				else error = "Couldn't open file " + path;
			}
			else error = "offline";
		}
		public string url { get; private set; }
		public string error { get; private set; }
		public bool isDone { get { return true; } }
		public byte[] bytes { get { return mBytes; } }
		public string text { get { return Encoding.UTF8.GetString(mBytes); } }
		public Texture2D textureNonReadable { get { Texture2D t = new Texture2D(4, 4); t.name = url; t.LoadImage(mBytes); return t; } }
		public void Dispose() { }
	}
}
