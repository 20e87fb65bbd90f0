using UnityEngine;
using Bridaro.Common;

/// <summary>
/// The health bar over a unit or a structure: a HUD view that follows the model's
/// "HealthBarAnchor" child (or the model itself). The foreground fills to Value; a marker shows
/// while the unit still has an action (a cross for healers), another while it stands in a forest.
/// The bar is shown while LogicallyVisible is set and the model is active.
/// </summary>
public class UnitHealthBar : MonoBehaviour
{
	private const string ActionSpriteName = "HealthBar_Action";
	private const string ActionCrossSpriteName = "HealthBar_ActionCross";

	private static GameObject _prefab;

	private GameObject _model;
	private UISprite _background;
	private UISprite _actionIndicator;
	private UISprite _forestIndicator;
	private float _value = 1f;
	private bool _hasAction;
	private bool _displayCross;
	private bool _logicallyVisible = true;
	private bool _isInForest;
	private bool _shown;

	/// <summary>
	/// Gives the model a bar on the HUD; null when no HUD is up.
	/// </summary>
	public static UnitHealthBar AddUnitHealthBar(GameObject model)
	{
		if (MapModeHudView.HudRoot == null || model == null)
		{
			return null;
		}

		if (_prefab == null)
		{
			_prefab = Resources.Load("UI/UnitHealthBar") as GameObject;
		}
		GameObject barObject = NGUITools.AddChild(MapModeHudView.HudRoot, _prefab);
		UnitHealthBar bar = barObject.GetComponent<UnitHealthBar>();
		bar._model = model;
		bar.HealthForeground = Utility.FindChildObject(barObject, "Foreground").GetComponent<UIFilledSprite>();
		bar._background = Utility.FindChildObject(barObject, "Background").GetComponent<UISprite>();
		bar._actionIndicator = Utility.FindChildObject(barObject, "ActionIndicator").GetComponent<UISprite>();
		bar._forestIndicator = Utility.FindChildObject(barObject, "ForestIndicator").GetComponent<UISprite>();

		GameObject anchor = Utility.FindChildObject(model, "HealthBarAnchor", true);
		UIFollowTargetExt follower = barObject.AddComponent<UIFollowTargetExt>();
		follower.target = (anchor != null ? anchor : model).transform;

		bar.Refresh();
		return bar;
	}

	/// <summary>
	/// The bar's fill; callers set its colour.
	/// </summary>
	public UIFilledSprite HealthForeground { get; private set; }

	/// <summary>
	/// Health as a fraction of the maximum, 0..1.
	/// </summary>
	public float Value
	{
		get { return _value; }
		set
		{
			_value = Mathf.Clamp01(value);
			HealthForeground.fillAmount = _value;
		}
	}

	public bool HasAction
	{
		get { return _hasAction; }
		set { _hasAction = value; Refresh(); }
	}

	/// <summary>
	/// Shows the action marker as a cross, for units whose action is a heal.
	/// </summary>
	public bool DisplayCrossAsActionIndicator
	{
		get { return _displayCross; }
		set { _displayCross = value; Refresh(); }
	}

	/// <summary>
	/// Whether the unit counts as seen; the bar hides while it is not.
	/// </summary>
	public bool LogicallyVisible
	{
		get { return _logicallyVisible; }
		set { _logicallyVisible = value; Refresh(); }
	}

	public bool IsInForest
	{
		get { return _isInForest; }
		set { _isInForest = value; Refresh(); }
	}

	private bool ShouldShow
	{
		get { return _logicallyVisible && _model != null && _model.activeInHierarchy; }
	}

	/// <summary>
	/// Models are hidden and shown without telling the bar, so it checks every frame.
	/// </summary>
	void LateUpdate()
	{
		if (_shown != ShouldShow)
		{
			Refresh();
		}
	}

	private void Refresh()
	{
		_shown = ShouldShow;
		_background.enabled = _shown;
		HealthForeground.enabled = _shown;
		_actionIndicator.enabled = _shown && _hasAction;
		_actionIndicator.spriteName = _displayCross ? ActionCrossSpriteName : ActionSpriteName;
		_forestIndicator.enabled = _shown && _isInForest;
	}
}
