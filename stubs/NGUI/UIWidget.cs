// Stand-in for the NGUI widgets (sprites, labels, textures): they hold their state and draw nothing.
using UnityEngine;

/// <summary>
/// Base of everything NGUI would draw. The widget's size is its transform's scale times relativeSize.
/// </summary>
public abstract class UIWidget : MonoBehaviour
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	public Color color = Color.white;
	public Pivot pivot = Pivot.Center;

	/// <summary>
	/// Size in the widget's own space (before its transform's scale); one unit by default.
	/// </summary>
	public virtual Vector2 relativeSize { get { return new Vector2(1f, 1f); } }

	/// <summary>
	/// What the screen shows for this widget (text, sprite or texture name).
	/// </summary>
	public abstract string screenText { get; }

	/// <summary>
	/// The widget's rectangle in its own space: x from the pivot's side, y downwards from a top pivot.
	/// </summary>
	public void GetLocalRect(out Vector2 min, out Vector2 max)
	{
		int p = (int)pivot;
		float ax = (p % 3) * 0.5f;
		float ay = (p / 3) * 0.5f;
		Vector2 size = relativeSize;
		min = new Vector2(-ax * size.x, (ay - 1f) * size.y);
		max = new Vector2((1f - ax) * size.x, ay * size.y);
	}

	/// <summary>
	/// Snaps the widget to whole pixels: position, and scale where it is at least one pixel.
	/// </summary>
	public virtual void MakePixelPerfect()
	{
		Vector3 pos = transform.localPosition;
		pos.x = Mathf.RoundToInt(pos.x);
		pos.y = Mathf.RoundToInt(pos.y);
		transform.localPosition = pos;

		Vector3 scale = transform.localScale;
		if (Mathf.Abs(scale.x) >= 1f) scale.x = Mathf.RoundToInt(scale.x);
		if (Mathf.Abs(scale.y) >= 1f) scale.y = Mathf.RoundToInt(scale.y);
		transform.localScale = scale;
	}
}

public class UISprite : UIWidget
{
	public string spriteName;

	public override string screenText { get { return spriteName; } }
}

public class UISlicedSprite : UISprite
{
}

public class UITiledSprite : UISlicedSprite
{
}

public class UIFilledSprite : UISprite
{
	[SerializeField] float mFillAmount = 1f;

	/// <summary>
	/// Visible part of the sprite, 0 to 1.
	/// </summary>
	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); }
	}

	public override string screenText
	{
		get { return string.Format("{0} {1:0.##}", spriteName, mFillAmount); }
	}
}

public class UILabel : UIWidget
{
	public string text = "";

	/// <summary>
	/// Lines by the longest line, a character taking half a line's height.
	/// </summary>
	public override Vector2 relativeSize
	{
		get
		{
			if (string.IsNullOrEmpty(text)) return new Vector2(0f, 0f);
			string[] lines = text.Split('\n');
			int longest = 0;
			foreach (string line in lines) longest = Mathf.Max(longest, line.Length);
			return new Vector2(longest * 0.5f, lines.Length);
		}
	}

	public override string screenText
	{
		get { return text == null ? "" : text.Replace("\r", "").Replace("\n", "\\n"); }
	}
}

public class UITexture : UIWidget
{
	public Texture mainTexture;

	public override string screenText { get { return mainTexture != null ? mainTexture.name : ""; } }
}
