// Stand-in for NGUI's panels and anchors: they hold their clip, bounds and side and draw nothing.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	/// <summary>Clip area: centre x, y, then width (z) and height (w).</summary>
	public Vector4 clipRange = Vector4.zero;
}

/// <summary>
/// A scrolling panel: its bounds are those of the widgets it holds, worked out again on request.
/// </summary>
public class UIDraggablePanel : MonoBehaviour
{
	Bounds mBounds;
	bool mCalculatedBounds = false;
	Vector3 mStartPosition;
	bool mStarted = false;

	void Start()
	{
		mStartPosition = transform.localPosition;
		mStarted = true;
	}

	/// <summary>
	/// Bounds of the content in the panel's space, as last calculated.
	/// </summary>
	public Bounds bounds
	{
		get
		{
			if (!mCalculatedBounds)
			{
				mCalculatedBounds = true;
				Vector3 min, max;
				NGUITools.CalculateBounds(transform, transform, out min, out max);
				mBounds = new Bounds((min + max) * 0.5f, max - min);
			}
			return mBounds;
		}
	}

	/// <summary>
	/// Brings the scroll state up to date with the content; recalculateBounds re-measures it first.
	/// </summary>
	public void UpdateScrollbars(bool recalculateBounds)
	{
		if (recalculateBounds) mCalculatedBounds = false;
		mBounds = bounds;
	}

	/// <summary>
	/// Scrolls back to the start and re-measures the content.
	/// </summary>
	public void ResetPosition()
	{
		if (mStarted) transform.localPosition = mStartPosition;
		mCalculatedBounds = false;
	}
}

/// <summary>
/// Keeps its object at one side of the screen; the side is held, as nothing is drawn here.
/// </summary>
public class UIAnchor : MonoBehaviour
{
	public enum Side
	{
		BottomLeft,
		Left,
		TopLeft,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		Center,
	}

	public Side side = Side.Center;
}
