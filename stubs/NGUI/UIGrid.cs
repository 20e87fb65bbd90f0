// Stand-in for NGUI's layout containers (grid and table): they place their children by cell sizes.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places its children on fixed-size cells, left to right and top to bottom.
/// </summary>
public class UIGrid : MonoBehaviour
{
	/// <summary>Cells on a line before the next one starts; 0 keeps them all on one line.</summary>
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool sorted = false;
	public bool hideInactive = true;
	/// <summary>Set to lay the children out on the next Update.</summary>
	public bool repositionNow = false;

	void Start() { Reposition(); }

	void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	public void Reposition()
	{
		List<Transform> list = UITable.CollectChildren(transform, sorted, hideInactive);
		for (int i = 0; i < list.Count; ++i)
		{
			int y = maxPerLine > 0 ? i / maxPerLine : 0;
			int x = maxPerLine > 0 ? i % maxPerLine : i;
			Transform t = list[i];
			t.localPosition = new Vector3(cellWidth * x, -cellHeight * y, t.localPosition.z);
		}
	}
}

/// <summary>
/// Places its children one under another (or in columns), each taking the size of its widgets.
/// </summary>
public class UITable : MonoBehaviour
{
	/// <summary>Children on a row; 0 stacks them in one column.</summary>
	public int columns = 0;
	public Vector2 padding = Vector2.zero;
	public bool sorted = false;
	public bool hideInactive = true;
	/// <summary>Set to lay the children out on the next Update.</summary>
	public bool repositionNow = false;

	List<Transform> mChildren = new List<Transform>();

	/// <summary>
	/// The laid-out child transforms, sorted by name when sorted is set; gathered again when empty.
	/// </summary>
	public List<Transform> children
	{
		get
		{
			if (mChildren.Count == 0) mChildren = CollectChildren(transform, sorted, hideInactive);
			return mChildren;
		}
	}

	void Start() { Reposition(); }

	void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	public void Reposition()
	{
		mChildren = CollectChildren(transform, sorted, hideInactive);
		int perRow = columns > 0 ? columns : 1;
		int rows = (mChildren.Count + perRow - 1) / perRow;

		// Each child's bounds in the table's space; columns take their widest child, rows their tallest.
		Vector3[] mins = new Vector3[mChildren.Count];
		Vector3[] maxs = new Vector3[mChildren.Count];
		float[] widths = new float[perRow];
		float[] heights = new float[rows];
		for (int i = 0; i < mChildren.Count; ++i)
		{
			NGUITools.CalculateBounds(transform, mChildren[i], out mins[i], out maxs[i]);
			widths[i % perRow] = Mathf.Max(widths[i % perRow], maxs[i].x - mins[i].x);
			heights[i / perRow] = Mathf.Max(heights[i / perRow], maxs[i].y - mins[i].y);
		}

		float y = 0f;
		for (int row = 0; row < rows; ++row)
		{
			float x = 0f;
			for (int col = 0; col < perRow; ++col)
			{
				int i = row * perRow + col;
				if (i >= mChildren.Count) break;
				// Moves the child so that its bounds' top-left corner sits on the cell's.
				Transform t = mChildren[i];
				Vector3 pos = t.localPosition;
				pos.x += x + padding.x - mins[i].x;
				pos.y += -y - padding.y - maxs[i].y;
				t.localPosition = pos;
				x += widths[col] + padding.x * 2f;
			}
			y += heights[row] + padding.y * 2f;
		}
	}

	/// <summary>
	/// The children of parent, without inactive ones when hideInactive, sorted by name when sorted.
	/// </summary>
	public static List<Transform> CollectChildren(Transform parent, bool sorted, bool hideInactive)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < parent.GetChildCount(); ++i)
		{
			Transform t = parent.GetChild(i);
			if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
		}
		if (sorted) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		return list;
	}
}
