// Stand-in for the engine's colliders and ray casts, animation and audio: they hold state and play nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;

		/// <summary>World-space axis-aligned box.</summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if (!bounds.IntersectRay(ray, out float d) || d > maxDistance) return false;
			hitInfo = new RaycastHit { point = ray.GetPoint(d), distance = d, collider = this };
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		/// <summary>The box's eight corners through the transform, enclosed in an axis-aligned box.</summary>
		public override Bounds bounds
		{
			get
			{
				Transform t = transform;
				Vector3 half = size * 0.5f;
				Bounds b = new Bounds(t.TransformPoint(center - half), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) != 0 ? half.x : -half.x, (i & 2) != 0 ? half.y : -half.y, (i & 4) != 0 ? half.z : -half.z);
					b.Encapsulate(t.TransformPoint(center + corner));
				}
				return b;
			}
		}
	}

	/// <summary>Ray casts over the enabled colliders of active level objects.</summary>
	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		public static RaycastHit[] RaycastAll(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (GameObject go in EnginePlayer.LevelObjects)
			{
				if ((layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy) continue;
				foreach (Component c in go.mComponents)
					if (c is Collider col && col.enabled && col.Raycast(ray, out RaycastHit hit, distance)) hits.Add(hit);
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit[] hits = RaycastAll(ray, distance, layerMask);
			hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}
	}

	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public class AnimationClip : Object
	{
		public float length;
		public WrapMode wrapMode;
	}

	/// <summary>Plays for its clip's length (scaled by speed) in game time, or forever when looping a clip with length.</summary>
	public class AnimationState
	{
		float mTime;
		float mSince = -1f;
		float mSpeed = 1f;

		public string name { get; set; }
		public AnimationClip clip { get; set; }
		public bool enabled { get; set; }
		public int layer { get; set; }
		public WrapMode wrapMode { get; set; }

		public float length { get { return clip != null ? clip.length : 0f; } }

		public float speed
		{
			get { return mSpeed; }
			set { float t = time; mSpeed = value; time = t; }
		}

		/// <summary>Seconds into the clip; advances with game time while the state plays.</summary>
		public float time
		{
			get { return enabled && mSince >= 0f ? mTime + (Time.time - mSince) * mSpeed : mTime; }
			set { mTime = value; mSince = enabled ? Time.time : -1f; }
		}

		internal bool playing { get { return enabled && length > 0f && (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || time < length); } }

		internal void Start() { enabled = true; mTime = 0f; mSince = Time.time; }
		internal void Stop() { mTime = time; enabled = false; mSince = -1f; }

		internal AnimationState Copy() { return (AnimationState)MemberwiseClone(); }
	}

	/// <summary>Named states for clips; a name with no clip gets a blank one (length 0), as missing art.</summary>
	public class Animation : Behaviour, IEnumerable
	{
		Dictionary<string, AnimationState> mStates = new Dictionary<string, AnimationState>();

		public AnimationClip clip;
		public WrapMode wrapMode;

		public AnimationState this[string name] { get { return State(name); } }

		AnimationState State(string name)
		{
			if (!mStates.TryGetValue(name, out AnimationState s))
			{
				AnimationClip c = clip != null && clip.name == name ? clip : new AnimationClip { name = name };
				mStates[name] = s = new AnimationState { name = name, clip = c, wrapMode = c.wrapMode != WrapMode.Default ? c.wrapMode : wrapMode };
			}
			return s;
		}

		public bool isPlaying { get { foreach (AnimationState s in mStates.Values) if (s.playing) return true; return false; } }

		public bool IsPlaying(string name) { return mStates.TryGetValue(name, out AnimationState s) && s.playing; }

		public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
		{
			AnimationState target = State(animation);
			foreach (AnimationState s in mStates.Values)
				if (s != target && (mode == PlayMode.StopAll || s.layer == target.layer)) s.Stop();
			target.Start();
			return true;
		}

		public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) { Play(animation, mode); }

		public void Stop() { foreach (AnimationState s in mStates.Values) s.Stop(); }

		public IEnumerator GetEnumerator() { return new List<AnimationState>(mStates.Values).GetEnumerator(); }

		internal override void CopyEngineState(Component source, Func<object, object> remap)
		{
			base.CopyEngineState(source, remap);
			mStates = new Dictionary<string, AnimationState>();
			foreach (KeyValuePair<string, AnimationState> s in ((Animation)source).mStates) mStates[s.Key] = s.Value.Copy();
		}
	}

	public class AudioClip : Object
	{
		public float length;
	}

	/// <summary>Plays for the clip's length in game time (or forever when looping); a blank clip never plays.</summary>
	public class AudioSource : Behaviour
	{
		float mPlayStart = -1f;

		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public float minDistance = 1f;

		public bool isPlaying
		{
			get
			{
				if (mPlayStart < 0f || clip == null || clip.length <= 0f) return false;
				return loop || (Time.time - mPlayStart) * Math.Abs(pitch) < clip.length;
			}
		}

		public void Play() { mPlayStart = Time.time; }

		/// <summary>A one-shot sound does not change what the source itself plays.</summary>
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }

		/// <summary>Plays from a temporary object that is removed when the clip has run.</summary>
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
		{
			GameObject go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource source = go.AddComponent<AudioSource>();
			source.clip = clip;
			source.volume = volume;
			source.Play();
			Object.Destroy(go, clip != null ? clip.length : 0f);
		}
	}
}
