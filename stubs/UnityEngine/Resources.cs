// Stand-in for the engine's asset loading: views (*.prefab) become object trees, *.txt text assets, other assets blank art.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text { get; internal set; } = "";
		public override string ToString() { return text; }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> sCache = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> sComponentTypes = new Dictionary<string, Type>();

		/// <summary>A missing asset's type when the call does not ask for one, by top folder; anything else is a model or effect.</summary>
		static readonly Dictionary<string, Type> ArtFolders = new Dictionary<string, Type>
		{
			{ "Materials", typeof(Material) }, { "LoadingScene", typeof(Texture2D) }, { "Audio", typeof(AudioClip) },
		};

		/// <summary>Folder holding the assets.</summary>
		public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

		internal static void ClearCache() { sCache.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		/// <summary>A view or text asset if the file exists; a missing text asset is null; any other missing asset is a
		/// blank placeholder of the asked type named after the path.</summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) return null;
			path = path.Replace('\\', '/').Trim('/');
			Type type = systemTypeInstance ?? typeof(Object);
			string key = path + "|" + type.FullName;
			if (sCache.TryGetValue(key, out Object cached)) return cached;
			Object asset = null;
			string file = Path.Combine(Root, path);
			// Apart from text assets, a path with no matching file gives a blank placeholder in
			// this stub, unlike Unity, whose Resources.Load returns null when no asset is found.
			if (type.IsAssignableFrom(typeof(GameObject)) && File.Exists(file + ".prefab"))
				asset = ParseView(Path.GetFileName(path), File.ReadAllText(file + ".prefab"));
			else if (type.IsAssignableFrom(typeof(TextAsset)) && File.Exists(file + ".txt"))
				asset = new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file + ".txt"), mIsAsset = true };
			else if (type != typeof(TextAsset))
				asset = Blank(path, type);
			if (asset != null) sCache[key] = asset;
			return asset;
		}

		static Object Blank(string path, Type type)
		{
			if (type == typeof(Object))
			{
				int slash = path.IndexOf('/');
				if (slash < 0 || !ArtFolders.TryGetValue(path.Substring(0, slash), out type)) type = typeof(GameObject);
			}
			if (type == typeof(Texture)) type = typeof(Texture2D);
			string name = Path.GetFileName(path);
			Object blank = type == typeof(GameObject) ? new GameObject(name, true) : (Object)Activator.CreateInstance(type);
			blank.name = name;
			blank.mIsAsset = true;
			return blank;
		}

		/// <summary>The views and text assets in that folder and below (blank art has none); a file path loads that file.</summary>
		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

		/// <summary>
		/// This stub returns only view and text files, while Unity's LoadAll also returns the other
		/// kinds of asset stored under the path.
		/// </summary>
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> found = new List<Object>();
			path = (path ?? "").Replace('\\', '/').Trim('/');
			string dir = Path.Combine(Root, path);
			List<string> files = new List<string>();
			if (Directory.Exists(dir)) files.AddRange(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
			foreach (string ext in new[] { ".prefab", ".txt" })
				if (File.Exists(dir + ext)) files.Add(dir + ext);
			files.Sort(StringComparer.Ordinal);
			foreach (string f in files)
			{
				string ext = Path.GetExtension(f);
				if (ext != ".prefab" && ext != ".txt") continue;
				string rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
				Object o = Load(rel.Substring(0, rel.Length - ext.Length), ext == ".txt" ? typeof(TextAsset) : typeof(GameObject));
				if (o != null && systemTypeInstance.IsInstanceOfType(o)) found.Add(o);
			}
			return found.ToArray();
		}

		/// <summary>
		/// Does nothing in this stub, unlike Unity, which unloads the asset from memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }

		// ---------------------------------------------------------------- views

		/// <summary>Parses view text into an asset object tree (outside the level, no Awake).</summary>
		public static GameObject ParseView(string name, string text)
		{
			GameObject root = null;
			List<GameObject> stack = new List<GameObject>();
			List<Action> references = new List<Action>();
			string[] lines = text.Replace("\r", "").Split('\n');
			for (int n = 0; n < lines.Length; n++)
			{
				string line = lines[n];
				string trimmed = line.Trim();
				if (trimmed.Length == 0 || trimmed.StartsWith("#")) continue;
				int depth = (line.Length - line.TrimStart(' ').Length) / 2;
				string objName = trimmed, components = null;
				int colon = trimmed.IndexOf(": ", StringComparison.Ordinal);
				if (colon >= 0) { objName = trimmed.Substring(0, colon); components = trimmed.Substring(colon + 2); }
				else if (trimmed.EndsWith(":")) objName = trimmed.Substring(0, trimmed.Length - 1);
				objName = objName.Trim();

				GameObject go = new GameObject(objName, true);
				if (root == null)
				{
					root = go;
					stack.Add(go);
				}
				else
				{
					if (depth < 1)
					{
						Debug.LogError("View " + name + " line " + (n + 1) + ": a second root object (" + objName + ") is ignored");
						continue;
					}
					depth = Math.Min(depth, stack.Count);
					stack.RemoveRange(depth, stack.Count - depth);
					go.transform.mParent = stack[depth - 1].transform;
					stack[depth - 1].transform.mChildren.Add(go.transform);
					stack.Add(go);
				}
				if (components != null)
					foreach (string spec in SplitTopLevel(components, ','))
						AddViewComponent(go, spec.Trim(), name, n + 1, references, () => root);
			}
			foreach (Action resolve in references) resolve();
			if (root != null) root.mIsAsset = true;
			return root;
		}

		static void AddViewComponent(GameObject go, string spec, string view, int line, List<Action> references, Func<GameObject> root)
		{
			if (spec.Length == 0) return;
			string typeName = spec, args = null;
			int open = spec.IndexOf('(');
			if (open >= 0 && spec.EndsWith(")"))
			{
				typeName = spec.Substring(0, open).Trim();
				args = spec.Substring(open + 1, spec.Length - open - 2);
			}
			object target;
			if (typeName == "GameObject") target = go;
			else
			{
				Type type = FindComponentType(typeName);
				if (type == null)
				{
					Debug.LogError("View " + view + " line " + line + ": unknown component " + typeName);
					return;
				}
				target = go.GetComponent(type) is Component existing && existing.GetType() == type ? existing : go.AddWithRequirements(type, false);
			}
			if (args == null) return;
			foreach (string assignment in SplitArguments(args))
			{
				int eq = assignment.IndexOf('=');
				if (eq < 0)
				{
					Debug.LogError("View " + view + " line " + line + ": expected field=value in " + assignment);
					continue;
				}
				string field = assignment.Substring(0, eq).Trim();
				string value = assignment.Substring(eq + 1).Trim();
				SetMember(target, field, value, view, line, references, root);
			}
		}

		/// <summary>Component type by simple (or full) name in every loaded assembly.</summary>
		static Type FindComponentType(string name)
		{
			if (sComponentTypes.TryGetValue(name, out Type found)) return found;
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = asm.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
				foreach (Type t in types)
				{
					if (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract || (t.Name != name && t.FullName != name)) continue;
					if (found == null || (found.Namespace != null && t.Namespace == null)) found = t;
				}
			}
			sComponentTypes[name] = found;
			return found;
		}

		static void SetMember(object target, string member, string value, string view, int line, List<Action> references, Func<GameObject> root)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			FieldInfo field = null;
			PropertyInfo prop = null;
			for (Type t = target.GetType(); t != null && field == null && prop == null; t = t.BaseType)
			{
				field = t.GetField(member, flags | BindingFlags.DeclaredOnly);
				if (field == null) prop = t.GetProperty(member, flags | BindingFlags.DeclaredOnly);
				if (prop != null && !prop.CanWrite) prop = null;
			}
			if (field == null && prop == null)
			{
				Debug.LogError("View " + view + " line " + line + ": " + target.GetType().Name + " has no member " + member);
				return;
			}
			Type type = field != null ? field.FieldType : prop.PropertyType;
			Action<object> set = v => { if (field != null) field.SetValue(target, v); else prop.SetValue(target, v); };
			if (target is GameObject go && member == "active") { go.mActiveSelf = bool.Parse(value); return; }
			if (typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type))
			{
				references.Add(() =>
				{
					GameObject named = null;
					foreach (GameObject o in root().transform.SubtreeObjects()) if (o.name == value) { named = o; break; }
					object r = named == null ? null : type == typeof(GameObject) ? named : (object)named.GetComponent(type);
					if (r == null) Debug.LogError("View " + view + " line " + line + ": no " + type.Name + " named " + value);
					else set(r);
				});
				return;
			}
			try { set(ConvertValue(value, type)); }
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
			{
				Debug.LogError("View " + view + " line " + line + ": bad value " + value + " for " + member + " (" + e.Message + ")");
			}
		}

		static object ConvertValue(string value, Type type)
		{
			CultureInfo inv = CultureInfo.InvariantCulture;
			if (type == typeof(string)) return value;
			if (type == typeof(bool)) return bool.Parse(value);
			if (type == typeof(int)) return int.Parse(value, inv);
			if (type == typeof(float)) return float.Parse(value, inv);
			if (type == typeof(double)) return double.Parse(value, inv);
			if (type.IsEnum) return Enum.Parse(type, value, true);
			if (type == typeof(Color) || type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4))
			{
				string[] parts = value.Split(';');
				float[] f = new float[4];
				f[3] = 1f;
				for (int i = 0; i < parts.Length && i < 4; i++) f[i] = float.Parse(parts[i].Trim(), inv);
				if (type == typeof(Color)) return new Color(f[0], f[1], f[2], f[3]);
				if (type == typeof(Vector2)) return new Vector2(f[0], f[1]);
				if (type == typeof(Vector3)) return new Vector3(f[0], f[1], f[2]);
				return new Vector4(f[0], f[1], f[2], parts.Length > 3 ? f[3] : 0f);
			}
			if (type == typeof(string[])) return value.Split(';');
			if (type == typeof(List<string>)) return new List<string>(value.Split(';'));
			throw new ArgumentException("unsupported type " + type.Name);
		}

		/// <summary>Splits at separators outside parentheses.</summary>
		static List<string> SplitTopLevel(string s, char separator)
		{
			List<string> parts = new List<string>();
			int depth = 0, start = 0;
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '(') depth++;
				else if (s[i] == ')') depth--;
				else if (s[i] == separator && depth == 0) { parts.Add(s.Substring(start, i - start)); start = i + 1; }
			}
			parts.Add(s.Substring(start));
			return parts;
		}

		/// <summary>Splits "a=1, text=Hello, world" only before "name=", so values may hold commas.</summary>
		static List<string> SplitArguments(string args)
		{
			List<string> parts = new List<string>();
			foreach (string piece in SplitTopLevel(args, ','))
			{
				int eq = piece.IndexOf('=');
				bool startsAssignment = eq > 0 && IsIdentifier(piece.Substring(0, eq).Trim());
				if (startsAssignment || parts.Count == 0) parts.Add(piece);
				else parts[parts.Count - 1] += "," + piece;
			}
			return parts;
		}

		static bool IsIdentifier(string s)
		{
			if (s.Length == 0 || !(char.IsLetter(s[0]) || s[0] == '_')) return false;
			foreach (char c in s) if (!(char.IsLetterOrDigit(c) || c == '_')) return false;
			return true;
		}
	}
}
