// Stand-in for NGUI's button reactions: colour and scale changes on hover and press, and the image button.
using UnityEngine;

/// <summary>
/// Tweens the target widget's colour to hover while the pointer is over it and to pressed while held.
/// </summary>
public class UIButtonColor : MonoBehaviour
{
	/// <summary>Object whose widget is coloured; this object when left empty.</summary>
	public GameObject tweenTarget;
	public Color hover = new Color(1f, 0.9f, 0.6f, 1f);
	public Color pressed = new Color(0.8f, 0.7f, 0.5f, 1f);
	public float duration = 0.2f;

	protected Color mColor = Color.white;
	protected bool mInitDone = false;

	/// <summary>
	/// The colour the target has when neither hovered nor pressed.
	/// </summary>
	public Color defaultColor
	{
		get
		{
			if (!mInitDone) Init();
			return mColor;
		}
	}

	void Awake() { if (!mInitDone) Init(); }

	/// <summary>
	/// Picks the target and remembers its colour as the default one.
	/// </summary>
	protected void Init()
	{
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		UIWidget w = TweenColor.FindWidget(tweenTarget);
		if (w != null) mColor = w.color;
	}

	/// <summary>
	/// A re-enabled button takes the colour of its current hover state.
	/// </summary>
	protected virtual void OnEnable()
	{
		if (mInitDone) OnHover(UICamera.hoveredObject == gameObject);
	}

	protected virtual void OnHover(bool isOver)
	{
		if (!enabled) return;
		if (!mInitDone) Init();
		TweenColor.Begin(tweenTarget, duration, isOver ? hover : mColor);
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (!enabled) return;
		if (!mInitDone) Init();
		bool isOver = UICamera.hoveredObject == gameObject;
		TweenColor.Begin(tweenTarget, duration, isPressed ? pressed : (isOver ? hover : mColor));
	}
}

/// <summary>
/// Scales the target up while hovered or pressed; a disabled one stays (and returns) at its own scale.
/// </summary>
public class UIButtonScale : MonoBehaviour
{
	public Transform tweenTarget;
	public Vector3 hover = new Vector3(1.1f, 1.1f, 1.1f);
	public Vector3 pressed = new Vector3(1.05f, 1.05f, 1.05f);
	public float duration = 0.2f;

	Vector3 mScale;
	bool mInitDone = false;

	void Init()
	{
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = transform;
		mScale = tweenTarget.localScale;
	}

	void OnDisable()
	{
		if (mInitDone && tweenTarget != null) TweenScale.Begin(tweenTarget.gameObject, duration, mScale);
	}

	void OnHover(bool isOver)
	{
		if (!enabled) return;
		if (!mInitDone) Init();
		TweenScale.Begin(tweenTarget.gameObject, duration, isOver ? Vector3.Scale(mScale, hover) : mScale);
	}

	void OnPress(bool isPressed)
	{
		if (!enabled) return;
		if (!mInitDone) Init();
		bool isOver = UICamera.hoveredObject == gameObject;
		Vector3 scale = isPressed ? Vector3.Scale(mScale, pressed) : (isOver ? Vector3.Scale(mScale, hover) : mScale);
		TweenScale.Begin(tweenTarget.gameObject, duration, scale);
	}
}

/// <summary>
/// The image button the game switches on and off; no view names its sprites, so it swaps none.
/// </summary>
public class UIImageButton : MonoBehaviour { }
