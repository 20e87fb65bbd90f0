// Stand-in for NGUI's tweens: colour, scale and position moved from one value to another over game time.
using AnimationOrTween;
using UnityEngine;

/// <summary>
/// Runs a factor from 0 to 1 (or back, once toggled) over duration seconds, then disables itself.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
	public float duration = 1f;

	[SerializeField] float mFactor = 0f;
	[SerializeField] Direction mDirection = Direction.Forward;

	void Update()
	{
		float step = duration > 0f ? Time.deltaTime / duration : 1f;
		mFactor = Mathf.Clamp01(mFactor + step * (int)mDirection);
		OnUpdate(mFactor);
		bool done = mDirection == Direction.Forward ? mFactor >= 1f : mFactor <= 0f;
		if (done) enabled = false;
	}

	/// <summary>
	/// Applies the value at this factor (0 = from, 1 = to).
	/// </summary>
	protected abstract void OnUpdate(float factor);

	/// <summary>
	/// Plays the tween the other way from where it stands.
	/// </summary>
	public void Toggle()
	{
		mDirection = mDirection == Direction.Forward ? Direction.Reverse : Direction.Forward;
		enabled = true;
	}

	/// <summary>
	/// The tween of type T on go (added if missing), restarted forwards over duration.
	/// </summary>
	protected static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mDirection = Direction.Forward;
		comp.enabled = true;
		return comp;
	}
}

/// <summary>
/// Tweens the colour of the widget on its object (or the first one below it).
/// </summary>
public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	UIWidget mWidget;
	Color mColor = Color.white;

	/// <summary>
	/// The current colour: the widget's, or this tween's own when there is no widget.
	/// </summary>
	public Color color
	{
		get
		{
			UIWidget w = widget;
			return w != null ? w.color : mColor;
		}
		set
		{
			mColor = value;
			UIWidget w = widget;
			if (w != null) w.color = value;
		}
	}

	UIWidget widget
	{
		get
		{
			if (mWidget == null) mWidget = FindWidget(gameObject);
			return mWidget;
		}
	}

	/// <summary>
	/// The widget on go, else the first active one below it.
	/// </summary>
	public static UIWidget FindWidget(GameObject go)
	{
		UIWidget w = go.GetComponent<UIWidget>();
		return w != null ? w : go.GetComponentInChildren<UIWidget>();
	}

	protected override void OnUpdate(float factor) { color = Color.Lerp(from, to, factor); }

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = Begin<TweenColor>(go, duration);
		comp.from = comp.color;
		comp.to = color;
		return comp;
	}
}

/// <summary>
/// Tweens its object's local scale.
/// </summary>
public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 scale
	{
		get { return transform.localScale; }
		set { transform.localScale = value; }
	}

	protected override void OnUpdate(float factor) { scale = Vector3.Lerp(from, to, factor); }

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale comp = Begin<TweenScale>(go, duration);
		comp.from = comp.scale;
		comp.to = scale;
		return comp;
	}
}

/// <summary>
/// Tweens its object's local position.
/// </summary>
public class TweenPosition : UITweener
{
	public Vector3 from = Vector3.zero;
	public Vector3 to = Vector3.zero;

	public Vector3 position
	{
		get { return transform.localPosition; }
		set { transform.localPosition = value; }
	}

	protected override void OnUpdate(float factor) { position = Vector3.Lerp(from, to, factor); }
}
