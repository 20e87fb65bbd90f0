// Stand-in for the engine's player loop: level objects, script lifecycle, frames, coroutines, copies and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EnginePlayer
	{
		/// <summary>
		/// Unity measures how long each frame takes; here every RunFrame advances game time by
		/// exactly this much, times Time.timeScale, however long the frame really took.
		/// </summary>
		internal const float FrameTime = 1f / 30f;

		static readonly List<GameObject> sObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> sStartQueue = new List<MonoBehaviour>();
		static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> sDestroyQueue = new List<KeyValuePair<Object, float>>();
		static string sPendingLevel;
		static AsyncOperation sPendingOperation;
		static int sFrame;

		/// <summary>Set by the host: builds the named level's root objects.</summary>
		public static Action<string> LevelBuilder;

		public static bool QuitRequested { get; internal set; }

		/// <summary>Root objects in the level, active or not, in creation order.</summary>
		public static IEnumerable<GameObject> RootObjects { get { return RootList(); } }

		/// <summary>Every object in the level, creation order; read-only loops that call no script code.</summary>
		internal static IReadOnlyList<GameObject> LevelObjects { get { return sObjects; } }

		internal static List<GameObject> RootList() { return sObjects.FindAll(go => go.mTransform.mParent == null); }

		internal static int Frame { get { return sFrame; } }

		internal static void Register(GameObject go)
		{
			go.mInLevel = true;
			go.mIsAsset = false;
			sObjects.Add(go);
		}

		internal static void ComponentAdded(Component c)
		{
			GameObject go = c.gameObject;
			if (!go.mInLevel || !(c is MonoBehaviour mb)) return;
			sBehaviours.Add(mb);
			Refresh(mb);
		}

		/// <summary>Brings a script in line with its object's state: Awake once active, OnEnable/OnDisable on changes.</summary>
		internal static void Refresh(MonoBehaviour b)
		{
			GameObject go = b.gameObject;
			if (b.mDestroyed || go == null || !go.mInLevel) return;
			bool objActive = go.activeInHierarchy;
			if (objActive && !b.mAwoken)
			{
				b.mAwoken = true;
				Messages.CallLifecycle(b, "Awake");
				if (b.mDestroyed || !go.activeInHierarchy) return;
			}
			bool live = objActive && b.mEnabled;
			if (live && !b.mLive)
			{
				b.mLive = true;
				if (!b.mStarted && !sStartQueue.Contains(b)) sStartQueue.Add(b);
				Messages.CallLifecycle(b, "OnEnable");
			}
			else if (!live && b.mLive)
			{
				b.mLive = false;
				Messages.CallLifecycle(b, "OnDisable");
			}
			if (!objActive) StopCoroutines(b, c => true);
		}

		/// <summary>Refreshes every script in the subtree after an activation or parent change.</summary>
		internal static void RefreshTree(GameObject root)
		{
			if (!root.mInLevel) return;
			foreach (GameObject go in root.transform.SubtreeObjects())
				foreach (Component c in go.mComponents.ToArray())
					if (c is MonoBehaviour mb) Refresh(mb);
		}

		// ---------------------------------------------------------------- frames

		/// <summary>Starts due, Update, coroutines, LateUpdate, OnGUI, end-of-frame coroutines, destroys, pending level load.</summary>
		public static void RunFrame()
		{
			sFrame++;
			Input.BeginFrame();
			RunStarts();
			Dispatch("Update");
			ResumeCoroutines(false);
			Dispatch("LateUpdate");
			// Here OnGUI is sent once a frame, whereas Unity sends it several times a frame, once
			// per GUI event. This loop also dispatches no FixedUpdate, which Unity calls on its
			// physics step.
			Dispatch("OnGUI");
			ResumeCoroutines(true);
			ProcessDestroyQueue();
			Time.Advance(FrameTime);
			if (sPendingLevel != null) LoadLevelNow(sPendingLevel);
		}

		static void RunStarts()
		{
			while (sStartQueue.Count > 0)
			{
				MonoBehaviour b = sStartQueue[0];
				sStartQueue.RemoveAt(0);
				if (b.mLive && !b.mDestroyed) EnsureStarted(b);
			}
		}

		static void EnsureStarted(MonoBehaviour b)
		{
			if (b.mStarted) return;
			b.mStarted = true;
			sStartQueue.Remove(b);
			object r = Messages.CallLifecycle(b, "Start");
			if (r is IEnumerator e && b.mLive && !b.mDestroyed) StartCoroutine(b, e);
		}

		static void Dispatch(string message)
		{
			foreach (MonoBehaviour b in sBehaviours.ToArray())
			{
				if (!b.mLive || b.mDestroyed || !Messages.Has(b.GetType(), message)) continue;
				EnsureStarted(b);
				if (b.mLive && !b.mDestroyed) Messages.CallLifecycle(b, message);
			}
		}

		// ---------------------------------------------------------------- coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine { mOwner = owner };
			if (routine == null) { co.mDone = true; return co; }
			if (owner.mDestroyed || owner.gameObject == null || !owner.gameObject.mInLevel || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				co.mDone = true;
				return co;
			}
			co.mStack.Push(routine);
			sCoroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in sCoroutines.ToArray())
				if (co.mOwner == (object)owner && match(co)) Finish(co);
		}

		static void Finish(Coroutine co)
		{
			co.mDone = true;
			co.mStack.Clear();
			sCoroutines.Remove(co);
		}

		/// <summary>Runs the coroutine to its next yield and records what it waits for.</summary>
		static void Step(Coroutine co)
		{
			co.mLastFrame = sFrame;
			while (!co.mDone)
			{
				IEnumerator top = co.mStack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(co);
					return;
				}
				if (co.mDone) return;
				if (!more)
				{
					co.mStack.Pop();
					if (co.mStack.Count > 0) continue;
					Finish(co);
					// Whoever waits for this coroutine goes on at once.
					foreach (Coroutine waiter in sCoroutines.ToArray())
						if (waiter.mWait == co && !waiter.mDone) Step(waiter);
					return;
				}
				object y = top.Current;
				co.mWait = y;
				co.mResumeAt = 0f;
				if (y is IEnumerator nested) { co.mStack.Push(nested); continue; }
				if (y is Coroutine inner && inner.mDone) continue;
				if (y is WaitForSeconds ws) co.mResumeAt = Time.time + ws.mSeconds;
				return;
			}
		}

		static bool IsDue(Coroutine co, bool endOfFrame)
		{
			object w = co.mWait;
			if (w is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (co.mLastFrame == sFrame) return false;
			if (w is WaitForSeconds) return Time.time + 1e-4f >= co.mResumeAt;
			if (w is Coroutine inner) return inner.mDone;
			if (w is AsyncOperation op) return op.isDone;
			return true;
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in sCoroutines.ToArray())
			{
				if (co.mDone) continue;
				MonoBehaviour owner = co.mOwner;
				if (owner.mDestroyed || owner.gameObject == null || !owner.gameObject.activeInHierarchy) { Finish(co); continue; }
				if (IsDue(co, endOfFrame)) Step(co);
			}
		}

		// ---------------------------------------------------------------- destruction

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			if (!obj) return;
			sDestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, delay)));
		}

		/// <summary>Destroys what is due; also after a click, which the engine delivers within a frame, so its destroys come at that frame's end.</summary>
		public static void ProcessDestroyQueue()
		{
			foreach (KeyValuePair<Object, float> entry in sDestroyQueue.ToArray())
			{
				if (entry.Value > Time.time + 1e-4f) continue;
				sDestroyQueue.Remove(entry);
				DestroyNow(entry.Key);
			}
		}

		/// <summary>Destroys at once: a GameObject with its children and components, or a single component.</summary>
		internal static void DestroyNow(Object obj)
		{
			if (!obj) return;
			if (obj.mIsAsset)
			{
				Debug.LogError("Destroying assets is not permitted to avoid data loss: " + obj.name);
				return;
			}
			if (obj is GameObject go) DestroyGameObject(go);
			else if (obj is Transform) Debug.LogError("Can't remove Transform component of " + obj.name);
			else if (obj is Component c) DestroyComponent(c);
			else obj.mDestroyed = true;
		}

		static void DestroyGameObject(GameObject root)
		{
			List<GameObject> tree = new List<GameObject>(root.transform.SubtreeObjects());
			foreach (GameObject go in tree)
				foreach (Component c in go.mComponents.ToArray())
					if (c is MonoBehaviour mb && mb.mLive && !mb.mDestroyed) { mb.mLive = false; Messages.CallLifecycle(mb, "OnDisable"); }
			foreach (GameObject go in tree)
				foreach (Component c in go.mComponents.ToArray())
					if (c is MonoBehaviour mb && mb.mAwoken && !mb.mDestroyed) Messages.CallLifecycle(mb, "OnDestroy");
			Transform t = root.transform;
			if (t.mParent != null) { t.mParent.mChildren.Remove(t); t.mParent = null; }
			foreach (GameObject go in tree)
			{
				foreach (Component c in go.mComponents) Forget(c);
				go.mDestroyed = true;
			}
			sObjects.RemoveAll(go => go.mDestroyed);
			sBehaviours.RemoveAll(b => b.mDestroyed);
		}

		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				if (mb.mLive) { mb.mLive = false; Messages.CallLifecycle(mb, "OnDisable"); }
				if (mb.mAwoken && !mb.mDestroyed) Messages.CallLifecycle(mb, "OnDestroy");
			}
			c.gameObject?.mComponents.Remove(c);
			Forget(c);
			if (c is MonoBehaviour) sBehaviours.Remove((MonoBehaviour)c);
		}

		static void Forget(Component c)
		{
			c.mDestroyed = true;
			if (c is MonoBehaviour mb)
			{
				mb.mLive = false;
				sStartQueue.Remove(mb);
				StopCoroutines(mb, co => true);
			}
		}

		// ---------------------------------------------------------------- levels

		internal static void RequestLoad(string name, AsyncOperation op)
		{
			sPendingLevel = name;
			if (op != null) sPendingOperation = op;
		}

		/// <summary>Destroys the roots not kept, names the level, resets level time and asks the host to build it.</summary>
		public static void LoadLevelNow(string name)
		{
			AsyncOperation op = sPendingOperation;
			sPendingLevel = null;
			sPendingOperation = null;
			foreach (GameObject root in RootList())
				if (!root.mKeep && !root.mDestroyed) DestroyNow(root);
			sDestroyQueue.RemoveAll(e => !e.Key);
			Application.loadedLevelName = name;
			Time.timeSinceLevelLoad = 0f;
			// The level's objects come from the host's LevelBuilder callback, not from a scene
			// asset as in Unity. With no builder set, the new level holds only what survived the
			// unload above.
			LevelBuilder?.Invoke(name);
			// Objects destroyed while the level was being built are gone before its first frame.
			ProcessDestroyQueue();
			// The operation finishes in the same RunFrame that loaded the level, so its progress
			// goes from 0 straight to 1, unlike Unity, which reports progress over the load.
			if (op != null) op.Complete();
		}

		/// <summary>Clears everything (kept objects too), time, input, seed, quit and pending load; for tests.</summary>
		public static void Reset(int seed = 0)
		{
			foreach (GameObject root in RootList())
				if (!root.mDestroyed) DestroyNow(root);
			sObjects.Clear();
			sBehaviours.Clear();
			sStartQueue.Clear();
			sCoroutines.Clear();
			sDestroyQueue.Clear();
			sPendingLevel = null;
			sPendingOperation = null;
			sFrame = 0;
			QuitRequested = false;
			Time.Reset();
			Input.Clear();
			Screen.Reset();
			Random.seed = seed;
			Application.loadedLevelName = "";
			Resources.ClearCache();
		}

		// ---------------------------------------------------------------- copies

		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null) return original.CloneObject();
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyTree(source, null, map);
			copy.name = source.name + "(Clone)";
			Func<object, object> remap = o => o != null && map.TryGetValue(o, out object c) ? c : o;
			foreach (KeyValuePair<object, object> pair in map)
			{
				if (pair.Key is Component src)
				{
					Component dst = (Component)pair.Value;
					dst.CopyEngineState(src, remap);
					if (src is Behaviour sb) ((Behaviour)dst).mEnabled = sb.mEnabled;
					if (src is MonoBehaviour) FieldCopier.CopyFields(src, dst, remap);
				}
			}
			if (position.HasValue) copy.transform.position = position.Value;
			if (rotation.HasValue) copy.transform.rotation = rotation.Value;
			foreach (GameObject go in copy.transform.SubtreeObjects())
			{
				Register(go);
				foreach (Component c in go.mComponents)
					if (c is MonoBehaviour mb) sBehaviours.Add(mb);
			}
			RefreshTree(copy);
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(source.name, false);
			go.tag = source.tag;
			go.layer = source.layer;
			go.mActiveSelf = source.mActiveSelf;
			map[source] = go;
			map[source.transform] = go.transform;
			if (parent != null) { go.transform.mParent = parent; parent.mChildren.Add(go.transform); }
			foreach (Component c in source.mComponents)
				if (!(c is Transform)) map[c] = go.AddComponentRaw(c.GetType());
			foreach (Transform child in source.transform.mChildren) CopyTree(child.gameObject, go.transform, map);
			return go;
		}
	}

	public class YieldInstruction { }

	/// <summary>A running coroutine; yielding it waits until it ends.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour mOwner;
		internal readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
		internal object mWait;
		internal float mResumeAt;
		internal int mLastFrame;
		internal bool mDone;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float mSeconds;
		public WaitForSeconds(float seconds) { mSeconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>Finds engine messages by reflection (private and inherited ones too, most-derived first), cached per type.</summary>
	internal static class Messages
	{
		static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> sCache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>Methods of that name declared by the most-derived class that has any.</summary>
		static MethodInfo[] Find(Type type, string name)
		{
			if (!sCache.TryGetValue(type, out Dictionary<string, MethodInfo[]> byName))
				sCache[type] = byName = new Dictionary<string, MethodInfo[]>();
			if (byName.TryGetValue(name, out MethodInfo[] found)) return found;
			found = new MethodInfo[0];
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo[] declared = Array.FindAll(t.GetMethods(Flags), m => m.Name == name && !m.IsGenericMethodDefinition);
				if (declared.Length > 0) { found = declared; break; }
			}
			byName[name] = found;
			return found;
		}

		internal static bool Has(Type type, string name) { return Find(type, name).Length > 0; }

		/// <summary>Calls a parameterless engine message if the script defines one; errors are logged, not thrown.</summary>
		internal static object CallLifecycle(MonoBehaviour target, string name)
		{
			MethodInfo m = Array.Find(Find(target.GetType(), name), x => x.GetParameters().Length == 0);
			return m == null ? null : Invoke(target, m, null);
		}

		/// <summary>Calls the named method with the value if it takes one; false when the script has no such method.</summary>
		internal static bool Send(MonoBehaviour target, string name, object value)
		{
			MethodInfo[] candidates = Find(target.GetType(), name);
			if (candidates.Length == 0) return false;
			MethodInfo one = Array.Find(candidates, m => m.GetParameters().Length == 1 && (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value)));
			MethodInfo none = Array.Find(candidates, m => m.GetParameters().Length == 0);
			if (value != null && one != null) Invoke(target, one, new[] { value });
			else if (none != null) Invoke(target, none, null);
			else if (one != null)
			{
				Type pt = one.GetParameters()[0].ParameterType;
				Invoke(target, one, new[] { pt.IsValueType ? Activator.CreateInstance(pt) : null });
			}
			else return false;
			return true;
		}

		static object Invoke(MonoBehaviour target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}
	}

	/// <summary>Copies what the engine would serialize: public and [SerializeField] fields, remapping object references.</summary>
	internal static class FieldCopier
	{
		static readonly Dictionary<Type, FieldInfo[]> sFields = new Dictionary<Type, FieldInfo[]>();
		const int MaxDepth = 7;

		static FieldInfo[] SerializedFields(Type type)
		{
			if (sFields.TryGetValue(type, out FieldInfo[] fields)) return fields;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					bool wanted = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
					if (wanted && IsSerializable(f.FieldType, 0)) list.Add(f);
				}
			}
			return sFields[type] = list.ToArray();
		}

		static bool IsSerializable(Type t, int depth)
		{
			if (depth > MaxDepth) return false;
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && !IsCollection(t.GetElementType()) && IsSerializable(t.GetElementType(), depth + 1);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return !IsCollection(t.GetGenericArguments()[0]) && IsSerializable(t.GetGenericArguments()[0], depth + 1);
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t)
				&& t.Assembly != typeof(object).Assembly && (t.Namespace == null || !t.Namespace.StartsWith("System"));
		}

		static bool IsCollection(Type t) { return t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)); }

		internal static void CopyFields(object source, object target, Func<object, object> remap)
		{
			foreach (FieldInfo f in SerializedFields(source.GetType()))
				f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, remap, 0));
		}

		static object CopyValue(object v, Type declared, Func<object, object> remap, int depth)
		{
			if (v == null) return null;
			Type t = v.GetType();
			if (v is Object) return remap(v);
			if (t.IsPrimitive || t.IsEnum || v is string || (t.IsValueType && t.Assembly == typeof(Object).Assembly)) return v;
			if (depth > MaxDepth) return null;
			if (v is Array a)
			{
				Type et = t.GetElementType();
				Array copy = Array.CreateInstance(et, a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), et, remap, depth + 1), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type et = t.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)v) list.Add(CopyValue(item, et, remap, depth + 1));
				return list;
			}
			object obj = t.IsValueType ? Activator.CreateInstance(t) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			ConstructorInfo ctor = t.IsValueType ? null : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (ctor != null) ctor.Invoke(obj, null);
			foreach (FieldInfo f in SerializedFields(t))
				f.SetValue(obj, CopyValue(f.GetValue(v), f.FieldType, remap, depth + 1));
			return obj;
		}
	}
}
