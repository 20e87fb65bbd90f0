/*
 * Gives a map object a floating damage label. On Start it adds an anchor child a quarter unit
 * above the object, creates the label under the HUD root and makes it follow that anchor without
 * depth scaling. DisplayDamageText then pushes text into that label.
 */
using UnityEngine;

public class CombatText : MonoBehaviour {
	static GameObject _prefab = null;

	// Use this for initialization
	void Start () {
		// Static, so the prefab is loaded once and shared by every instance.
		if (_prefab == null) {
			_prefab = Resources.Load("UI/DamageText") as GameObject;
		}
		GameObject anchor = new GameObject();
		anchor.transform.parent = transform;
		anchor.name = "CombatTextAnchor";
		Vector3 pos =  Vector3.zero;
		pos.y += 0.25f;
		anchor.transform.localPosition = pos;
		anchor.transform.localRotation = Quaternion.Euler(Vector3.zero);
		anchor.transform.localScale = Vector3.one;

		GameObject throbberObject = NGUITools.AddChild( MapModeHudView.HudRoot, _prefab);
		_text = throbberObject.GetComponentInChildren<HUDText>();
			
		UIFollowTargetExt follower = throbberObject.AddComponent<UIFollowTargetExt>();
		follower.target = anchor.transform;
		follower.ScaleWithZ = false;
	}

	public HUDText _text;
	
	public void DisplayDamageText(string value) {
		DisplayDamageText(value, Color.red, 1.0f);
	}

	public void DisplayDamageText(string value, Color color, float scale) {
		if (!HighbornGameOptions.CurrentOptions.IsScrollingTextEnabled) {
			return;
		}
		// Stays null before Start has run, or if the prefab has no HUDText child.
		if (_text == null) {
			return;
		}
		
		_text.Add( value, color, 1.0f);
		_text.gameObject.transform.localScale = new Vector2(scale, scale);
	}
}
