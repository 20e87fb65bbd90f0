// Stand-in for the engine's global services: Time, Screen, Application, QualitySettings, Debug.
using System;

namespace UnityEngine
{
	/// <summary>Fixed 1/30 s frames, summed in double so that 30 frames make a whole second.</summary>
	public static class Time
	{
		static double sTime, sSinceLoad;

		public static float time { get { return (float)sTime; } }
		public static float timeSinceLevelLoad { get { return (float)sSinceLoad; } internal set { sSinceLoad = value; } }
		public static int frameCount { get { return EnginePlayer.Frame; } }
		public static float timeScale { get; set; } = 1f;
		/// <summary>
		/// Each frame here lasts a fixed 1/30 s, scaled by timeScale, unlike Unity, where deltaTime
		/// is the measured length of the last frame.
		/// </summary>
		public static float deltaTime { get { return EnginePlayer.FrameTime * timeScale; } }

		internal static void Advance(float frameTime)
		{
			sTime += frameTime * timeScale;
			sSinceLoad += frameTime * timeScale;
		}

		internal static void Reset()
		{
			sTime = 0;
			sSinceLoad = 0;
			timeScale = 1f;
		}
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	/// <summary>A 1920x1080 screen.</summary>
	public static class Screen
	{
		static readonly int[,] Sizes = { { 1024, 768 }, { 1280, 720 }, { 1280, 800 }, { 1366, 768 }, { 1600, 900 }, { 1920, 1080 } };

		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static bool lockCursor { get; set; }

		public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }

		/// <summary>Common sizes, smallest first, ending with 1920x1080.</summary>
		public static Resolution[] resolutions
		{
			get
			{
				Resolution[] list = new Resolution[Sizes.GetLength(0)];
				for (int i = 0; i < list.Length; i++) list[i] = new Resolution { width = Sizes[i, 0], height = Sizes[i, 1] };
				return list;
			}
		}

		/// <summary>
		/// The fullscreen argument is ignored here.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}

		internal static void Reset()
		{
			width = 1920;
			height = 1080;
			lockCursor = false;
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
		WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
	}

	/// <summary>Finished once the level load it stands for has run.</summary>
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; private set; }
		/// <summary>
		/// Only 0 or 1 here, unlike Unity, which reports progress while the load is under way.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }

		internal void Complete() { isDone = true; }
	}

	public static class Application
	{
		public static string loadedLevelName { get; internal set; } = "";
		public static bool isEditor { get { return false; } }
		/// <summary>
		/// These are fixed answers here: always a Linux player, and never the editor.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

		/// <summary>Loads at the end of the current frame.</summary>
		public static void LoadLevel(string name) { EnginePlayer.RequestLoad(name, null); }

		public static AsyncOperation LoadLevelAsync(string name)
		{
			AsyncOperation op = new AsyncOperation();
			EnginePlayer.RequestLoad(name, op);
			return op;
		}

		public static void Quit() { EnginePlayer.QuitRequested = true; }
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
		public static int antiAliasing { get; set; }
		public static int masterTextureLimit { get; set; }
	}

	/// <summary>One line a message on standard output.</summary>
	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		/// <summary>Message and stack, without the stand-in's reflection frames.</summary>
		public static void LogException(Exception exception)
		{
			string[] frames = (exception.StackTrace ?? "").Split('\n');
			string stack = string.Join("\n", Array.FindAll(frames, f => !f.TrimStart().StartsWith("at System.Reflection.")));
			LogError(exception.GetType().Name + ": " + exception.Message + "\n" + stack.TrimEnd());
		}
	}
}
