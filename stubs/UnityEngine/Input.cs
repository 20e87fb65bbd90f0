// Stand-in for the engine's input: a device the host presses keys, buttons and axes on, read by the game's polling.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's Input. The host queues keys, buttons, mouse buttons and axis values through
	/// the Press and Hold calls, and the internal BeginFrame moves them into the sets the Get
	/// methods read.
	/// </summary>
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2
	}

	/// <summary>Each press is down during the next frame and up during the frame after it; an axis holds for one frame.</summary>
	public static class Input
	{
		sealed class Channel<T>
		{
			readonly HashSet<T> mQueued = new HashSet<T>();
			readonly HashSet<T> mDown = new HashSet<T>();
			readonly HashSet<T> mUp = new HashSet<T>();
			readonly HashSet<T> mHeld = new HashSet<T>();

			public void Press(T item) { mQueued.Add(item); }
			public void Hold(T item, bool held) { if (held) mHeld.Add(item); else mHeld.Remove(item); }

			public void BeginFrame()
			{
				mUp.Clear();
				mUp.UnionWith(mDown);
				mDown.Clear();
				mDown.UnionWith(mQueued);
				mQueued.Clear();
				mUp.ExceptWith(mDown);
			}

			public bool Held(T item) { return mDown.Contains(item) || mHeld.Contains(item); }
			public bool Down(T item) { return mDown.Contains(item); }
			public bool Up(T item) { return mUp.Contains(item); }
			public void Clear() { mQueued.Clear(); mDown.Clear(); mUp.Clear(); mHeld.Clear(); }
		}

		static readonly Channel<KeyCode> sKeys = new Channel<KeyCode>();
		static readonly Channel<string> sButtons = new Channel<string>();
		static readonly Channel<int> sMouse = new Channel<int>();
		static readonly Dictionary<string, float> sQueuedAxes = new Dictionary<string, float>();
		static readonly Dictionary<string, float> sAxes = new Dictionary<string, float>();

		/// <summary>Set by the host.</summary>
		public static Vector3 mousePosition { get; set; }

		public static void PressKey(KeyCode key) { sKeys.Press(key); }
		public static void PressButton(string name) { sButtons.Press(name); }
		/// <summary>A held button reads true from GetButton until it is let go.</summary>
		public static void HoldButton(string name, bool held) { sButtons.Hold(name, held); }
		public static void PressMouseButton(int button) { sMouse.Press(button); }
		public static void HoldAxis(string name, float value) { sQueuedAxes[name] = value; }

		internal static void BeginFrame()
		{
			sKeys.BeginFrame();
			sButtons.BeginFrame();
			sMouse.BeginFrame();
			sAxes.Clear();
			foreach (KeyValuePair<string, float> a in sQueuedAxes) sAxes[a.Key] = a.Value;
			sQueuedAxes.Clear();
		}

		internal static void Clear()
		{
			sKeys.Clear();
			sButtons.Clear();
			sMouse.Clear();
			sAxes.Clear();
			sQueuedAxes.Clear();
			mousePosition = Vector3.zero;
		}

		public static bool GetKeyDown(KeyCode key) { return sKeys.Down(key) || (key >= KeyCode.Mouse0 && sMouse.Down(key - KeyCode.Mouse0)); }

		/// <summary>Unknown button names read false.</summary>
		public static bool GetButton(string buttonName) { return sButtons.Held(buttonName); }
		public static bool GetButtonDown(string buttonName) { return sButtons.Down(buttonName); }

		/// <summary>
		/// An unknown axis reads 0 and a held value is returned unchanged, unlike Unity, which
		/// throws for an axis that is not set up and moves keyboard axes gradually.
		/// </summary>
		public static float GetAxis(string axisName) { return sAxes.TryGetValue(axisName, out float v) ? v : 0f; }

		public static bool GetMouseButtonDown(int button) { return sMouse.Down(button); }
		public static bool GetMouseButtonUp(int button) { return sMouse.Up(button); }
	}
}
