// Stand-in for NGUI's event camera: delivers the host's clicks to UI objects and lists what the screen shows.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on a camera. Nothing is ray-cast here: the host names the object a click lands on.
/// </summary>
public class UICamera : MonoBehaviour
{
	/// <summary>Layers this camera sends events to.</summary>
	public LayerMask eventReceiverMask = -1;

	/// <summary>Receives the events that no UI object takes.</summary>
	public static GameObject fallThrough;
	/// <summary>The UI collider the current click hit; empty outside a click.</summary>
	public static RaycastHit lastHit;
	public static Vector2 lastTouchPosition = Vector2.zero;
	/// <summary>The object the pointer is over.</summary>
	public static GameObject hoveredObject;

	static List<UICamera> mList = new List<UICamera>();

	/// <summary>The UI cameras that exist, enabled or not.</summary>
	internal static List<UICamera> cameras
	{
		get
		{
			mList.RemoveAll(c => c == null);
			return mList;
		}
	}

	void Awake() { mList.Add(this); }

	void Update()
	{
		// The first live camera handles the pointer once a frame for all of them.
		UICamera first = cameras.Find(c => c.enabled && c.gameObject.activeInHierarchy);
		if (first != this) return;

		// A moved pointer has left the object it was over.
		Vector2 pos = Input.mousePosition;
		if (pos != lastTouchPosition && hoveredObject != null)
		{
			Send(hoveredObject, "OnHover", false);
			hoveredObject = null;
		}
		lastTouchPosition = pos;

		float scroll = Input.GetAxis("Mouse ScrollWheel");
		if (scroll != 0f) Send(hoveredObject != null ? hoveredObject : fallThrough, "OnScroll", scroll);
	}

	/// <summary>
	/// Delivers a click on go: the object the pointer leaves gets OnHover(false), then go gets OnHover(true),
	/// OnPress(true), OnPress(false), OnClick and the engine's OnMouseUp. An object that is inactive or has
	/// no enabled collider takes no click: fallThrough gets it instead.
	/// </summary>
	public static void Click(GameObject go)
	{
		Collider col = go != null && go.activeInHierarchy ? go.GetComponent<Collider>() : null;
		bool hit = col != null && col.enabled;
		GameObject target = hit ? go : fallThrough;

		if (hoveredObject != null && hoveredObject != target) Send(hoveredObject, "OnHover", false);
		hoveredObject = hit ? go : null;
		if (target == null) return;

		lastHit = hit ? new RaycastHit { collider = col } : new RaycastHit();
		try
		{
			Send(target, "OnHover", true);
			Send(target, "OnPress", true);
			Send(target, "OnPress", false);
			Send(target, "OnClick", null);
			if (hit) Send(target, "OnMouseUp", null);
		}
		finally
		{
			lastHit = new RaycastHit();
			EnginePlayer.ProcessDestroyQueue();
		}
	}

	static void Send(GameObject go, string message, object value)
	{
		if (go != null) go.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// "Root/Child/Widget: text" for every enabled widget on an active object, in hierarchy order.
	/// </summary>
	public static IEnumerable<string> ScreenLines()
	{
		List<string> lines = new List<string>();
		foreach (GameObject root in EnginePlayer.RootObjects) AddLines(root.transform, root.name, lines);
		return lines;
	}

	static void AddLines(Transform t, string path, List<string> lines)
	{
		if (!t.gameObject.activeSelf) return;
		UIWidget w = t.GetComponent<UIWidget>();
		if (w != null && w.enabled) lines.Add(path + ": " + w.screenText);
		for (int i = 0; i < t.GetChildCount(); ++i)
		{
			Transform c = t.GetChild(i);
			AddLines(c, path + "/" + c.name, lines);
		}
	}
}
