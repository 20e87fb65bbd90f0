// Stand-in for NGUI's helper functions: adding UI children, immediate destruction and widget bounds.
using UnityEngine;

public static class NGUITools
{
	/// <summary>
	/// Instantiates the prefab under parent, at the parent's origin with unit scale, on the parent's layer.
	/// </summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	/// <summary>
	/// Destroys the object at once rather than at the end of the frame.
	/// </summary>
	public static void DestroyImmediate(Object obj)
	{
		if (obj != null) Object.DestroyImmediate(obj);
	}

	/// <summary>
	/// First component of type T on go or one of its parents.
	/// </summary>
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	/// <summary>
	/// Bounds of the enabled widgets on active objects under content, in relativeTo's space
	/// (rotation ignored, as UI is laid out flat). Without a widget: false, and content's origin.
	/// </summary>
	public static bool CalculateBounds(Transform relativeTo, Transform content, out Vector3 min, out Vector3 max)
	{
		// offset + scale * p maps a point p of content's space into relativeTo's space.
		Vector3 offset = Vector3.zero;
		Vector3 scale = Vector3.one;
		for (Transform t = content; t != null && t != relativeTo; t = t.parent)
		{
			offset = t.localPosition + Vector3.Scale(t.localScale, offset);
			scale = Vector3.Scale(t.localScale, scale);
		}
		min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		bool found = AddBounds(content, offset, scale, ref min, ref max);
		if (!found) { min = offset; max = offset; }
		return found;
	}

	static bool AddBounds(Transform t, Vector3 offset, Vector3 scale, ref Vector3 min, ref Vector3 max)
	{
		if (!t.gameObject.activeSelf) return false;
		bool found = false;
		UIWidget w = t.GetComponent<UIWidget>();
		if (w != null && w.enabled)
		{
			Vector2 rmin, rmax;
			w.GetLocalRect(out rmin, out rmax);
			Vector3 a = offset + Vector3.Scale(scale, new Vector3(rmin.x, rmin.y, 0f));
			Vector3 b = offset + Vector3.Scale(scale, new Vector3(rmax.x, rmax.y, 0f));
			min = Vector3.Min(min, Vector3.Min(a, b));
			max = Vector3.Max(max, Vector3.Max(a, b));
			found = true;
		}
		for (int i = 0; i < t.GetChildCount(); ++i)
		{
			Transform c = t.GetChild(i);
			found |= AddBounds(c, offset + Vector3.Scale(scale, c.localPosition), Vector3.Scale(scale, c.localScale), ref min, ref max);
		}
		return found;
	}
}
