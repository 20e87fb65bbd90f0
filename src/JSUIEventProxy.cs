/*
 * Turns UI input messages on a GameObject into C# events that pass the object along, and lets one
 * static validator veto interaction for every proxy at once.
 */
using System;
using UnityEngine;

public class JSUIEventProxy : MonoBehaviour {
	public event Action<GameObject> Click;
	public event Action<GameObject> MouseUp;
	public event Action<GameObject, bool> Tooltip;
	public event Action<GameObject, bool> Hover;
	public event Action<GameObject>	DoubleClick;

	/// <summary>
	/// Shared by all proxies; null means every interaction is allowed.
	/// </summary>
	public static Func<GameObject, bool> GlobalInteractionValidator {
		get;
		set;
	}

	private bool IsInteractionAllowed(GameObject go) {
		if(GlobalInteractionValidator != null) {
			return GlobalInteractionValidator(go);
		} else {
			return true;
		}
	}

	void OnMouseUp() {
        // Handlers run only when someone has subscribed and the validator allows this object.
        if (MouseUp != null && IsInteractionAllowed(gameObject))
           MouseUp(gameObject);
	}

	void OnClick() {
		if(Click != null && IsInteractionAllowed(gameObject)) {
			Click(gameObject);
		}
	}

	void OnDoubleClick() {
		if(DoubleClick != null && IsInteractionAllowed(gameObject)) {
			DoubleClick(gameObject);
		}
	}

	void OnTooltip(bool show) {
		if(Tooltip != null && IsInteractionAllowed(gameObject)) {
			Tooltip(gameObject, show);
		}
	}

	void OnHover(bool isOver) {
		if(Hover != null && IsInteractionAllowed(gameObject)) {
			Hover(gameObject, isOver);
		}
	}

	/// <summary>
	/// Only Click handlers are removed; the other events keep theirs.
	/// </summary>
	public void ClearEventHandlers() {
		if(Click != null) {
			foreach (Delegate d in Click.GetInvocationList()) {
				Click -= (Action<GameObject>)d;
			}
		}
	}

	/// <summary>
	/// Clears the validator so all proxies accept input again.
	/// </summary>
	public static void ForceInterationAllowance() {
		GlobalInteractionValidator = null;
	}
}
