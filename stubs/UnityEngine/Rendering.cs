// Stand-in for the engine's cameras, renderers, materials, textures, lights and GUI: they hold state and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Perspective or orthographic projection through the camera's transform onto its screen rect.</summary>
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		/// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
		public static Camera main
		{
			get
			{
				foreach (GameObject go in EnginePlayer.LevelObjects)
				{
					if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
					Camera c = go.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}

		public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }
		public float aspect { get { Rect p = pixelRect; return p.height > 0f ? p.width / p.height : 1f; } }

		float HalfHeightAt(float distance)
		{
			return orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * distance;
		}

		/// <summary>x, y in 0..1 over the camera rect, z the distance in front of the camera.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
			float h = HalfHeightAt(local.z);
			if (Math.Abs(h) < 1e-8f) h = 1e-8f;
			return new Vector3(local.x / (h * aspect) * 0.5f + 0.5f, local.y / h * 0.5f + 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float h = HalfHeightAt(position.z);
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, position.z);
			Transform t = transform;
			return t.position + t.rotation * local;
		}

		public Vector3 ViewportToScreenPoint(Vector3 p)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 p)
		{
			Rect r = pixelRect;
			return new Vector3(r.width != 0f ? (p.x - r.x) / r.width : 0f, r.height != 0f ? (p.y - r.y) / r.height : 0f, p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

		/// <summary>Ray from the near plane through the viewport point.</summary>
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 dir = orthographic ? transform.forward : near - transform.position;
			return new Ray(near, dir);
		}

		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> sShaders = new Dictionary<string, Shader>();

		/// <summary>Every shader name exists: nothing is drawn.</summary>
		public static Shader Find(string name)
		{
			if (name == null) return null;
			if (!sShaders.TryGetValue(name, out Shader s)) sShaders[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Material : Object
	{
		Dictionary<string, Color> mColors = new Dictionary<string, Color>();
		Dictionary<string, float> mFloats = new Dictionary<string, float>();

		public Shader shader;

		public Material() { }
		public Material(Material source) { CopyPropertiesFromMaterial(source); shader = source.shader; name = source.name; }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public void SetColor(string propertyName, Color color) { mColors[propertyName] = color; }
		public Color GetColor(string propertyName) { return mColors.TryGetValue(propertyName, out Color c) ? c : Color.white; }
		public void SetFloat(string propertyName, float value) { mFloats[propertyName] = value; }

		public void CopyPropertiesFromMaterial(Material source)
		{
			mColors = new Dictionary<string, Color>(source.mColors);
			mFloats = new Dictionary<string, float>(source.mFloats);
		}

		internal override Object CloneObject()
		{
			Material m = (Material)base.CloneObject();
			m.CopyPropertiesFromMaterial(this);
			return m;
		}
	}

	/// <summary>Holds its material(s) and enabled flag; draws nothing.</summary>
	public class Renderer : Component
	{
		// Blank art: a renderer starts with a blank material of its own.
		Material[] mMaterials = { new Material() };
		bool mInstanced;

		public bool enabled = true;
		public bool castShadows = true;
		public bool receiveShadows = true;

		public Material sharedMaterial
		{
			get { return mMaterials.Length > 0 ? mMaterials[0] : null; }
		}

		/// <summary>This renderer's own copy of its material, made on first use, as the engine does.</summary>
		public Material material
		{
			get
			{
				Material shared = sharedMaterial;
				if (shared != null && !mInstanced)
				{
					Material copy = new Material(shared) { name = shared.name + " (Instance)" };
					mMaterials[0] = copy;
					mInstanced = true;
				}
				return sharedMaterial;
			}
			set { mMaterials = new[] { value }; mInstanced = false; }
		}

		/// <summary>A copy shares the materials until it asks for its own.</summary>
		internal override void CopyEngineState(Component source, Func<object, object> remap)
		{
			base.CopyEngineState(source, remap);
			mMaterials = (Material[])((Renderer)source).mMaterials.Clone();
			mInstanced = false;
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer { }

	public class ParticleSystemRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		Vector3[] mPositions = new Vector3[0];

		public float startWidth = 1f;
		public float endWidth = 1f;
		public Color startColor = Color.white;
		public Color endColor = Color.white;

		public void SetVertexCount(int count) { Array.Resize(ref mPositions, Math.Max(0, count)); }
		public void SetPosition(int index, Vector3 position) { mPositions[index] = position; }
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }

		internal override void CopyEngineState(Component source, Func<object, object> remap)
		{
			base.CopyEngineState(source, remap);
			mPositions = (Vector3[])((LineRenderer)source).mPositions.Clone();
		}
	}

	public class ParticleSystem : Component { }

	public class Projector : Behaviour
	{
		// Blank art: a projector starts with a blank material, as a renderer does.
		public Material material = new Material();
		/// <summary>Size of the orthographic projection.</summary>
		public float orthographicSize = 10f;
	}

	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

	public class Light : Behaviour
	{
		public LightShadows shadows;
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture { }

	/// <summary>A movie that plays for its duration in game time; a blank one has length 0 and never plays.</summary>
	public class MovieTexture : Texture
	{
		float mPlayStart = -1f;

		public float duration;
		public bool loop;
		public AudioClip audioClip = new AudioClip();

		public bool isReadyToPlay { get { return true; } }
		public bool isPlaying { get { return mPlayStart >= 0f && duration > 0f && (loop || Time.time - mPlayStart < duration); } }

		public void Play() { mPlayStart = Time.time; }
	}

	public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }

	/// <summary>Immediate-mode GUI calls draw nothing.</summary>
	public static class GUI
	{
		public static void DrawTexture(Rect position, Texture image) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
	}
}
