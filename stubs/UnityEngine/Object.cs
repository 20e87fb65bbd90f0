// Stand-in for the engine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's object model. Object gives identity and makes destroyed objects compare
	/// equal to null, and GameObject holds a component list and answers hierarchy queries.
	/// Instantiation, destruction and the script lifecycle are handed to EnginePlayer.
	/// </summary>
	public class Object
	{
		static int sNextId;

		internal bool mDestroyed;
		internal bool mIsAsset;
		int mId = ++sNextId;
		string mName = "";

		public virtual string name { get { return mName; } set { mName = value; } }

		static bool IsNull(Object o) { return (object)o == null || o.mDestroyed; }

		/// <summary>A destroyed object compares equal to null and converts to false, as in the engine.</summary>
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public override bool Equals(object other)
		{
			if (other == null) return IsNull(this);
			return other is Object o && this == o;
		}

		public override int GetHashCode() { return mId; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		/// <summary>Copy used by Instantiate for objects that are not GameObjects or components.</summary>
		internal virtual Object CloneObject()
		{
			Object copy = (Object)MemberwiseClone();
			copy.mDestroyed = false;
			copy.mIsAsset = false;
			copy.mId = ++sNextId;
			return copy;
		}

		public static Object Instantiate(Object original) { return EnginePlayer.Instantiate(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return EnginePlayer.Instantiate(original, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)EnginePlayer.Instantiate(original, null, null); }

		/// <summary>Destroys at the end of the frame (or t seconds of game time later).</summary>
		public static void Destroy(Object obj) { EnginePlayer.ScheduleDestroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { EnginePlayer.ScheduleDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { EnginePlayer.DestroyNow(obj); }

		/// <summary>Keeps the object's root across LoadLevel.</summary>
		public static void DontDestroyOnLoad(Object target)
		{
			// Whatever object is passed, its whole root is kept; Unity acts only on root objects
			// and warns when given a child.
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.mKeep = true;
		}
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public enum Space { World = 0, Self = 1 }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		/// <summary>
		/// The menu name is dropped here; Unity keeps it in its componentMenu property.
		/// </summary>
		public AddComponentMenu(string menuName) { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;

		/// <summary>
		/// Only the one-type form exists here; Unity also has constructors taking two or three
		/// types, kept in m_Type1 and m_Type2.
		/// </summary>
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	public class GameObject : Object
	{
		internal readonly List<Component> mComponents = new List<Component>();
		internal Transform mTransform;
		internal bool mActiveSelf = true;
		internal bool mInLevel;
		internal bool mKeep;

		/// <summary>
		/// Any string is accepted as a tag here; Unity throws when a tag not defined in the project
		/// is assigned.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }

		/// <summary>A new object is an active root in the level.</summary>
		public GameObject(string name) : this(name, false) { EnginePlayer.Register(this); }

		/// <summary>Object outside the level (a loaded asset, or a copy under construction).</summary>
		internal GameObject(string name, bool asset)
		{
			this.name = name;
			mIsAsset = asset;
			mTransform = (Transform)AddComponentRaw(typeof(Transform));
		}

		public Transform transform { get { return mTransform; } }
		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return mActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = mTransform; t != null; t = t.parent)
					if (!t.gameObject.mActiveSelf) return false;
				return true;
			}
		}

		/// <summary>Old name: reads activeInHierarchy, sets like SetActive.</summary>
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		public void SetActive(bool value)
		{
			if (mActiveSelf == value) return;
			mActiveSelf = value;
			EnginePlayer.RefreshTree(this);
		}

		/// <summary>Sets this object and all its descendants active or inactive.</summary>
		public void SetActiveRecursively(bool state)
		{
			foreach (GameObject go in mTransform.SubtreeObjects()) go.mActiveSelf = state;
			EnginePlayer.RefreshTree(this);
		}

		public bool CompareTag(string tag) { return this.tag == tag; }

		internal Component AddComponentRaw(Type type)
		{
			Component c = Component.Create(type, this);
			mComponents.Add(c);
			return c;
		}

		/// <summary>Adds the component after those its [RequireComponent] names; notify runs the script lifecycle.</summary>
		internal Component AddWithRequirements(Type componentType, bool notify)
		{
			if (componentType == typeof(Transform)) return mTransform;
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				Type t = req.m_Type0;
				if (t != null && !t.IsAbstract && GetComponent(t) == null) AddWithRequirements(t, notify);
			}
			Component c = AddComponentRaw(componentType);
			if (notify) EnginePlayer.ComponentAdded(c);
			return c;
		}

		public Component AddComponent(Type componentType) { return AddWithRequirements(componentType, true); }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in mComponents) if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			foreach (Component c in mComponents) if (c is T t) found.Add(t);
			return found.ToArray();
		}

		/// <summary>Depth-first from this object; objects not active in the hierarchy are skipped unless includeInactive.</summary>
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			if (includeInactive || activeInHierarchy) mTransform.CollectComponents(type, includeInactive, found);
			return found.ToArray();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)(object)c);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public Component GetComponentInChildren(Type type)
		{
			Component[] all = GetComponentsInChildren(type, false);
			return all.Length > 0 ? all[0] : null;
		}

		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }

		/// <summary>Calls the named method on every script of this object (private ones too) if the object is active.</summary>
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			if (activeInHierarchy)
			{
				foreach (Component c in mComponents.ToArray())
					if (c is MonoBehaviour mb && !mb.mDestroyed && Messages.Send(mb, methodName, value)) received = true;
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		/// <summary>First active object of that name in the level; "A/B" walks a path of names.</summary>
		public static GameObject Find(string name)
		{
			if (name == null) return null;
			string[] path = name.Trim('/').Split('/');
			bool fromRoot = name.StartsWith("/");
			foreach (GameObject root in EnginePlayer.RootList())
			{
				if (!root.mActiveSelf) continue;
				foreach (GameObject go in root.mTransform.SubtreeObjects(activeOnly: true))
					if (go.name == path[path.Length - 1] && MatchesPath(go, path, fromRoot)) return go;
			}
			return null;
		}

		static bool MatchesPath(GameObject go, string[] path, bool fromRoot)
		{
			Transform t = go.transform;
			for (int i = path.Length - 1; i >= 0; i--, t = t.parent)
				if (t == null || t.name != path[i]) return false;
			return !fromRoot || t == null;
		}
	}

	public class Component : Object
	{
		[ThreadStatic] static GameObject sConstructingFor;

		internal GameObject mGameObject;

		/// <summary>The owner is known while the constructor runs, as the engine arranges it.</summary>
		public Component() { mGameObject = sConstructingFor; }

		internal static Component Create(Type type, GameObject owner)
		{
			GameObject previous = sConstructingFor;
			sConstructingFor = owner;
			try
			{
				Component c = (Component)Activator.CreateInstance(type, true);
				c.mGameObject = owner;
				c.mIsAsset = owner.mIsAsset;
				return c;
			}
			finally { sConstructingFor = previous; }
		}

		public GameObject gameObject { get { return mGameObject; } }
		public Transform transform { get { return mGameObject != null ? mGameObject.mTransform : null; } }

		public override string name
		{
			get { return mGameObject != null ? mGameObject.name : base.name; }
			set { if (mGameObject != null) mGameObject.name = value; else base.name = value; }
		}

		public Renderer renderer { get { return mGameObject.renderer; } }
		public Collider collider { get { return mGameObject.collider; } }
		public Camera camera { get { return mGameObject.camera; } }
		public Animation animation { get { return mGameObject.animation; } }

		public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return mGameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return mGameObject.GetComponentsInChildren<T>(); }

		/// <summary>Copies an engine component's own fields into a fresh copy (Instantiate), remapping object references;
		/// scripts are copied field by field elsewhere.</summary>
		internal virtual void CopyEngineState(Component source, Func<object, object> remap)
		{
			if (GetType().Assembly != typeof(Component).Assembly) return;
			for (Type t = source.GetType(); t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly) f.SetValue(this, remap(f.GetValue(source)));
			}
		}
	}

	public class Behaviour : Component
	{
		internal bool mEnabled = true;

		/// <summary>Enabled behaviours get updates; scripts get OnEnable/OnDisable when this changes.</summary>
		public bool enabled
		{
			get { return mEnabled; }
			set
			{
				if (mEnabled == value) return;
				mEnabled = value;
				if (this is MonoBehaviour mb) EnginePlayer.Refresh(mb);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool mAwoken;
		internal bool mLive;
		internal bool mStarted;

		public Coroutine StartCoroutine(IEnumerator routine) { return EnginePlayer.StartCoroutine(this, routine); }
	}
}
