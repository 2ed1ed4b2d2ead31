// Stand-in for Unity's object model (Object, GameObject, Component, Behaviour, MonoBehaviour, Transform):
// the engine is not here; only what the game calls. The frame loop that drives it is in Loop.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int sNextID = 1;
		internal int mID = sNextID++;
		internal bool mDestroyed;
		internal bool mDestroyQueued;
		string mName = "";

		public virtual string name { get { return mName; } set { mName = value; } }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && mDestroyed); }
		public override int GetHashCode() { return mID; }

		// Unity's "fake null": a destroyed object compares equal to null.
		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.mDestroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static void Destroy(Object obj) { if (!IsNull(obj)) EngineLoop.QueueDestroy(obj); }
		public static void DestroyObject(Object obj) { Destroy(obj); }
		public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) obj.DestroyNow(); }
		/// <summary>
		/// Does nothing in this stub; Unity keeps the target alive across scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		internal virtual void DestroyNow() { mDestroyed = true; }

		public static Object Instantiate(Object original) { return Clone(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, position, rotation); }

		static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (go == null && comp == null) { Object o = (Object)original.MemberwiseClone(); o.mID = sNextID++; o.name = original.name + "(Clone)"; return o; }
			GameObject src = go ?? comp.gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(src, null, map);
			copy.name = src.name + "(Clone)";
			if (position.HasValue) copy.transform.position = position.Value;
			if (rotation.HasValue) copy.transform.rotation = rotation.Value;
			// Point references between the copied objects at the copies, as Unity does.
			foreach (Object o in map.Values)
			{
				if (!(o is MonoBehaviour)) continue;
				for (Type t = o.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						Object v = f.GetValue(o) as Object;
						Object nv;
						if (!ReferenceEquals(v, null) && map.TryGetValue(v, out nv)) f.SetValue(o, nv);
					}
			}
			copy.Activate();
			return go != null ? (Object)copy : map[comp];
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(src.name, false);
			// A clone of a prefab template comes out active even though the template itself is
			// inactive; Unity gives a clone the original's own active state.
			copy.mActiveSelf = src.mActiveSelf || src.mTemplate;
			copy.layer = src.layer;
			map[src] = copy;
			Transform st = src.transform, ct = copy.transform;
			map[st] = ct;
			ct.mLocalPosition = st.mLocalPosition; ct.mLocalRotation = st.mLocalRotation; ct.mLocalScale = st.mLocalScale;
			if (parent != null) ct.SetParentRaw(parent);
			foreach (Component c in src.mComponents)
			{
				if (c is Transform) continue;
				Component cc = c.CloneComponent(copy);
				map[c] = cc;
				copy.mComponents.Add(cc);
			}
			foreach (Transform child in st.mChildren.ToArray())
				CopyTree(child.gameObject, ct, map);
			return copy;
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> mComponents = new List<Component>();
		internal bool mActiveSelf = true;
		internal bool mTemplate;  // a prefab loaded by Resources: not live, its behaviours never wake
		internal bool mLive;
		Transform mTransform;

		/// <summary>
		/// A plain field with no range check; Unity's layer property refuses values outside 0 to 31
		/// with an error.
		/// </summary>
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool live)
		{
			this.name = name;
			mTransform = new Transform();
			mTransform.mGameObject = this;
			mComponents.Add(mTransform);
			if (live) EngineLoop.Register(this);
		}

		public Transform transform { get { return mTransform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return mActiveSelf; } }
		internal bool activeInHierarchy { get { return mLive && mActiveSelf && (mTransform.parent == null || mTransform.parent.gameObject.activeInHierarchy); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }

		/// <summary>
		/// Deactivating here only stops the coroutines of the tree's behaviours; Unity also sends
		/// them OnDisable.
		/// </summary>
		public void SetActive(bool value)
		{
			if (mActiveSelf == value) return;
			mActiveSelf = value;
			if (value) AwakeTree();
			else StopTree();
		}

		// Makes a freshly built (cloned) tree live, then wakes it.
		internal void Activate()
		{
			Register();
			AwakeTree();
		}
		void Register()
		{
			foreach (Transform t in mTransform.mChildren) t.gameObject.Register();
			if (!mLive) EngineLoop.Register(this);
		}

		void AwakeTree()
		{
			if (!activeInHierarchy) return;
			foreach (Component c in mComponents.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.mDestroyed) mb.Wake();
			}
			foreach (Transform t in mTransform.mChildren.ToArray()) t.gameObject.AwakeTree();
		}

		void StopTree()
		{
			foreach (Component c in mComponents)
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) mb.StopAllCoroutines();
			}
			foreach (Transform t in mTransform.mChildren) t.gameObject.StopTree();
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.mGameObject = this;
			mComponents.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && activeInHierarchy) mb.Wake();
			return c;
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in mComponents)
				if (type.IsInstanceOfType(c) && !c.mDestroyed) return c;
			return null;
		}
		public T[] GetComponents<T>() where T : Component
		{
			List<T> list = new List<T>();
			foreach (Component c in mComponents)
				if (c is T && !c.mDestroyed) list.Add((T)c);
			return list.ToArray();
		}
		public T GetComponentInChildren<T>() where T : Component { return (T)GetComponentInChildren(typeof(T)); }
		public Component GetComponentInChildren(Type type)
		{
			// A prefab template, which is not live, is searched even though it is inactive; Unity
			// returns a component only from an active object.
			if (!activeInHierarchy && mLive) return null;
			Component c = GetComponent(type);
			if (c != null) return c;
			foreach (Transform t in mTransform.mChildren)
			{
				c = t.gameObject.GetComponentInChildren(type);
				if (c != null) return c;
			}
			return null;
		}

		/// <summary>
		/// Matches whole names only; Unity's Find also takes a '/' path through the hierarchy.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject go in EngineLoop.sObjects)
				if (go.name == name && !go.mDestroyed && go.activeInHierarchy) return go;
			return null;
		}

		internal void RemoveComponent(Component c) { mComponents.Remove(c); }

		internal override void DestroyNow()
		{
			if (mDestroyed) return;
			foreach (Transform t in mTransform.mChildren.ToArray()) t.gameObject.DestroyNow();
			foreach (Component c in mComponents.ToArray()) if (c != mTransform) c.DestroyNow();
			mTransform.SetParentRaw(null);
			mTransform.mDestroyed = true;
			mDestroyed = true;
			EngineLoop.Unregister(this);
		}
	}

	public class Component : Object
	{
		internal GameObject mGameObject;
		public GameObject gameObject { get { return mGameObject; } }
		public Transform transform { get { return mGameObject == null ? null : mGameObject.transform; } }
		public override string name { get { return mGameObject == null ? base.name : mGameObject.name; } set { if (mGameObject != null) mGameObject.name = value; else base.name = value; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		public T GetComponent<T>() where T : Component { return mGameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return mGameObject.GetComponent(type); }
		public T[] GetComponents<T>() where T : Component { return mGameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() where T : Component { return mGameObject.GetComponentInChildren<T>(); }

		internal virtual Component CloneComponent(GameObject owner)
		{
			Component c = (Component)MemberwiseClone();
			c.mID = EngineLoop.NextID();
			c.mGameObject = owner;
			c.mDestroyed = false;
			c.mDestroyQueued = false;
			return c;
		}

		internal override void DestroyNow()
		{
			if (mDestroyed) return;
			// Destroying a Transform here destroys its whole GameObject; Unity refuses to destroy
			// a Transform and logs an error.
			if (this is Transform) { mGameObject.DestroyNow(); return; }
			mDestroyed = true;
			if (mGameObject != null) mGameObject.RemoveComponent(this);
		}
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// A plain field, so setting it sends no OnEnable or OnDisable, as Unity's enabled property
		/// does.
		/// </summary>
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool mAwoken, mStarted;
		internal List<Coroutine> mCoroutines = new List<Coroutine>();

		internal override Component CloneComponent(GameObject owner)
		{
			MonoBehaviour mb = (MonoBehaviour)base.CloneComponent(owner);
			mb.mAwoken = mb.mStarted = false;
			mb.mCoroutines = new List<Coroutine>();
			return mb;
		}

		// Awake at once, Start before this behaviour's first Update.
		internal void Wake()
		{
			if (mAwoken) return;
			mAwoken = true;
			EngineLoop.SendMessage(this, "Awake");
			if (!mDestroyed) EngineLoop.QueueStart(this);
		}

		internal override void DestroyNow()
		{
			if (mDestroyed) return;
			StopAllCoroutines();
			if (mAwoken) EngineLoop.SendMessage(this, "OnDestroy");
			base.DestroyNow();
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new ArgumentNullException("routine");
			Coroutine c = new Coroutine(this, routine);
			mCoroutines.Add(c);
			c.Advance();
			return c;
		}
		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in mCoroutines.ToArray()) if (c.mRoot == routine) c.Stop();
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
		public void StopAllCoroutines()
		{
			foreach (Coroutine c in mCoroutines.ToArray()) c.Stop();
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform mParent;
		internal List<Transform> mChildren = new List<Transform>();
		internal Vector3 mLocalPosition = Vector3.zero;
		internal Quaternion mLocalRotation = Quaternion.identity;
		internal Vector3 mLocalScale = Vector3.one;

		internal Transform() { }

		public Transform parent
		{
			get { return mParent; }
			set
			{
				// The world position and rotation stay, as in Unity.
				Vector3 pos = position; Quaternion rot = rotation;
				// The local scale is left unchanged, while Unity also adjusts it to keep the world
				// scale.
				SetParentRaw(value);
				position = pos; rotation = rot;
			}
		}
		internal void SetParentRaw(Transform p)
		{
			if (mParent != null) mParent.mChildren.Remove(this);
			mParent = p;
			if (p != null) p.mChildren.Add(this);
		}

		public int childCount { get { return mChildren.Count; } }
		public Transform GetChild(int index) { return mChildren[index]; }
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform found = null;
				foreach (Transform c in t.mChildren) if (c.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}
		public IEnumerator GetEnumerator() { return mChildren.ToArray().GetEnumerator(); }

		public Vector3 localPosition { get { return mLocalPosition; } set { mLocalPosition = value; } }
		public Quaternion localRotation { get { return mLocalRotation; } set { mLocalRotation = value; } }
		public Vector3 localScale { get { return mLocalScale; } set { mLocalScale = value; } }

		public Vector3 position
		{
			get { return mParent == null ? mLocalPosition : mParent.TransformPoint(mLocalPosition); }
			set { mLocalPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
			set { mLocalRotation = mParent == null ? value : Inverse(mParent.rotation) * value; }
		}

		internal Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = mLocalPosition + mLocalRotation * new Vector3(p.x * mLocalScale.x, p.y * mLocalScale.y, p.z * mLocalScale.z);
			return mParent == null ? local : mParent.TransformPoint(local);
		}
		internal Vector3 InverseTransformPoint(Vector3 p)
		{
			if (mParent != null) p = mParent.InverseTransformPoint(p);
			Vector3 v = Inverse(mLocalRotation) * (p - mLocalPosition);
			return new Vector3(Div(v.x, mLocalScale.x), Div(v.y, mLocalScale.y), Div(v.z, mLocalScale.z));
		}
		static float Div(float a, float b) { return b == 0 ? 0 : a / b; }
		static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }
	}

	public class Coroutine : YieldInstruction
	{
		internal MonoBehaviour mOwner;
		internal IEnumerator mRoot;
		internal Stack<IEnumerator> mStack = new Stack<IEnumerator>();
		internal float mResumeTime;
		internal int mYieldFrame;
		internal bool mEndOfFrame;
		internal Coroutine mWaitFor;
		internal WWW mWaitWWW;
		internal bool mDone;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			mOwner = owner;
			mRoot = routine;
			mStack.Push(routine);
		}

		internal bool IsWaiting(bool endOfFramePhase)
		{
			if (mDone) return true;
			if (mEndOfFrame) return !endOfFramePhase;
			if (endOfFramePhase) return true;
			if (mWaitFor != null && !mWaitFor.mDone) return true;
			if (mWaitWWW != null && !mWaitWWW.isDone) return true;
			return Time.frameCount == mYieldFrame || Time.time < mResumeTime;
		}

		// Runs the routine up to its next yield.
		internal void Advance()
		{
			mEndOfFrame = false; mWaitFor = null; mWaitWWW = null; mResumeTime = 0; mYieldFrame = Time.frameCount;
			while (!mDone && mStack.Count > 0)
			{
				IEnumerator e = mStack.Peek();
				bool more;
				// As in Unity, an exception ends the coroutine and is logged.
				try { more = e.MoveNext(); }
				catch (Exception ex) { Debug.LogException(ex); break; }
				if (mDone) return;
				if (!more)
				{
					mStack.Pop();
					continue;
				}
				object y = e.Current;
				if (y is IEnumerator) { mStack.Push((IEnumerator)y); continue; }
				if (y is WaitForSeconds) mResumeTime = Time.time + ((WaitForSeconds)y).mSeconds;
				else if (y is WaitForEndOfFrame) mEndOfFrame = true;
				else if (y is Coroutine) mWaitFor = (Coroutine)y;
				else if (y is WWW) mWaitWWW = (WWW)y;
				// Any other yielded value, an AsyncOperation included, resumes on a later frame
				// here; Unity holds the coroutine until an AsyncOperation is done.
				return;
			}
			Finish();
		}

		internal void Stop() { Finish(); }
		void Finish()
		{
			mDone = true;
			mStack.Clear();
			if (mOwner != null) mOwner.mCoroutines.Remove(this);
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float mSeconds;
		public WaitForSeconds(float seconds) { mSeconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
}
