// Stand-in for Unity's drawing, sound, animation and physics types: the engine is not here. They hold the
// values set on them; nothing is drawn or played, and physics queries hit nothing. Only what the game calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Shader : Object { }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		Color32[] mPixels;
		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width; this.height = height;
			mPixels = new Color32[width * height];
		}
		internal Texture2D() : this(4, 4) { }
		public Color32[] GetPixels32() { return (Color32[])mPixels.Clone(); }
		public void SetPixels32(Color32[] colors) { mPixels = (Color32[])colors.Clone(); }
		// Nothing is on screen to read: the pixels stay as they are.
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		// Not a real PNG: a tiny header with the size, enough for LoadImage to read back.
		public byte[] EncodeToPNG()
		{
			byte[] b = new byte[16];
			new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }.CopyTo(b, 0);
			BitConverter.GetBytes(width).CopyTo(b, 8);
			BitConverter.GetBytes(height).CopyTo(b, 12);
			return b;
		}
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 16 || data[1] != 0x50) return false;
			width = BitConverter.ToInt32(data, 8); height = BitConverter.ToInt32(data, 12);
			if (width < 0 || height < 0 || (long)width * height > 1 << 24) { width = height = 0; return false; }
			mPixels = new Color32[width * height];
			return true;
		}
	}

	public class Material : Object
	{
		internal Material() { color = Color.white; }
		public Color color;
		public Texture mainTexture;
		public int renderQueue = 2000;
		/// <summary>
		/// Only _Color is kept; any other property name is ignored, where Unity stores it on the
		/// material.
		/// </summary>
		public void SetColor(string propertyName, Color color) { if (propertyName == "_Color") this.color = color; }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Color[] colors = new Color[0];
		public Vector4[] tangents = new Vector4[0];
	}

	public class Renderer : Component
	{
		Material[] mMaterials = new Material[] { new Material() };
		/// <summary>
		/// Hands back the stored material itself; Unity's renderer.material first makes a
		/// per-renderer copy of a shared material.
		/// </summary>
		public Material material { get { return mMaterials.Length > 0 ? mMaterials[0] : null; } set { mMaterials = new Material[] { value }; } }
		public Material[] materials { get { return (Material[])mMaterials.Clone(); } set { mMaterials = (Material[])value.Clone(); } }
		public Material[] sharedMaterials { get { return materials; } }
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		public Transform[] bones = new Transform[0];
		public Transform rootBone;
	}

	public class Camera : Behaviour
	{
		// Unity's is the first enabled camera tagged "MainCamera"; nothing here sets tags, so: the first enabled camera.
		public static Camera main
		{
			get
			{
				foreach (GameObject go in EngineLoop.sObjects)
					if (go.activeInHierarchy) { Camera c = go.GetComponent<Camera>(); if (c != null && c.enabled) return c; }
				return null;
			}
		}
		public float orthographicSize = 5f;
		public Rect rect = new Rect(0, 0, 1, 1);
		public Matrix4x4 projectionMatrix = Matrix4x4.identity;
		public void ResetProjectionMatrix() { projectionMatrix = Matrix4x4.identity; }
		// An orthographic view centred on the camera, orthographicSize world units from centre to top edge.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			// The camera's rotation and projectionMatrix are ignored here, unlike Unity.
			float unit = orthographicSize * 2f / Screen.height;
			Vector3 c = transform.position;
			return new Vector3(c.x + (position.x - Screen.width / 2f) * unit, c.y + (position.y - Screen.height / 2f) * unit, c.z + position.z);
		}
	}

	public class AudioClip : Object
	{
		public float length { get { return 0f; } }
	}
	public class AudioListener : Behaviour { }
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool loop;
		public bool isPlaying { get { return false; } }
		public void Play() { }
		public void Stop() { }
	}

	public class AnimationState
	{
		public string name;
		public bool enabled;
		public float length, normalizedTime, speed = 1f, time;
		public WrapMode wrapMode;
	}

	public class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> mStates = new List<AnimationState>();
		public AnimationState this[string name]
		{
			get { foreach (AnimationState s in mStates) if (s.name == name) return s; return null; }
		}
		public bool isPlaying { get { return false; } }
		/// <summary>
		/// No animation states are ever added in this stub, so Play finds none and returns false;
		/// Unity plays the named clip.
		/// </summary>
		public bool Play(string animation) { return this[animation] != null; }
		public void CrossFade(string animation, float fadeLength) { }
		public void Sample() { }
		public IEnumerator GetEnumerator() { return mStates.GetEnumerator(); }
	}

	public class ParticleSystem : Component
	{
		public void Play() { }
	}

	public class Collider : Component
	{
		public bool isTrigger;
	}
	public class CharacterController : Collider
	{
		public Vector3 center;
	}
	public class Rigidbody : Component
	{
		public Vector3 velocity, angularVelocity;
		public bool isKinematic;
		public void Sleep() { }
	}

	public struct RaycastHit
	{
		public Collider collider { get; set; }
		public float distance { get; set; }
	}

	public static class Physics
	{
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layerMask) { return new RaycastHit[0]; }
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float distance, int layerMask) { return new RaycastHit[0]; }
		public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return false; }
	}

	public struct LayerMask
	{
		static readonly string[] sNames = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
		public static int NameToLayer(string layerName) { return Array.IndexOf(sNames, layerName); }
	}

	public static class QualitySettings
	{
		public static int antiAliasing { get; set; }
	}

	public static class SystemInfo
	{
		/// <summary>
		/// A fixed value; Unity reports the machine's memory in megabytes.
		/// </summary>
		public static int systemMemorySize { get { return 1024; } }
	}
}
