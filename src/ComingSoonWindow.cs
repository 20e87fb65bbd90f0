using System;
using UnityEngine;
using Bridaro.Common;

/// <summary>
/// Modal "coming soon" window. A click on the background shade completes the typed text, and only a
/// click with no typing effect present raises Cleared.
/// </summary>
public class ComingSoonWindow : MonoBehaviour {

	#region Event Handlers

	public event Action Cleared;
	#endregion

	#region Properties

	GameObject RootWindow {
		get;
		set;
	}

	UILabel DialogText {
		get;
		set;
	}

    
    bool _isActive = false;
    GameObject BackgroundShade;

	public Action Shown { get; set;}
	public Action Hidden { get; set;}

	#endregion

	#region Methods
	/// <summary>
	/// Raises the awake event.
	/// </summary>
	void Awake() {
		RootWindow = this.gameObject;
		DialogText = GetComponentInChildren<UILabel>();

		// GameObject.Find returns only active objects, so BackgroundShade must be active in the
		// scene when Awake runs.
		BackgroundShade = GameObject.Find("BackgroundShade");
		BackgroundShade.SetActiveRecursively(false);

		IsActive = false;
	}

	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="ComingSoonWindow"/> is active.
	/// </summary>
	/// <value>
	/// <c>true</c> if is active; otherwise, <c>false</c>.
	/// </value>
	public bool IsActive {
		get {
			return _isActive;
		}
		set {
			_isActive = value;            
				
			RootWindow.SetActiveRecursively(value);
		}
	}

	private void ComingSoonWindow_Click(GameObject obj) {
		JSTypewriterEffect effect = DialogText.gameObject.GetComponent<JSTypewriterEffect>();
		if(effect != null) {
			// While the typewriter component is attached, a click only finishes it and Cleared is
			// not raised.
			effect.Finish();
		} else {
			if(Cleared != null) {
				AudioManager.Instance.playSound("ui/buttonpress/ui_buttonPress_04", HBAudioType.SFX);
				Cleared();
			}
		}
    }

    public void Hide() {
        IsActive = false;
		if(Hidden != null) {
			Hidden();
		}
    }

    public void Display(string dialog) {
		if(Shown != null) {
			Shown();
		}
		DialogText.text = dialog;
		DialogText.gameObject.AddComponent<JSTypewriterEffect>();

        RootWindow.SetActiveRecursively(true);
        BackgroundShade.SetActiveRecursively(true);
		
		JSUIEventProxy proxy = BackgroundShade.GetComponent<JSUIEventProxy>();
		if(proxy == null) {
			proxy = BackgroundShade.AddComponent<JSUIEventProxy>();
		}
		proxy.Click -= ComingSoonWindow_Click;
		proxy.Click += ComingSoonWindow_Click;		
	}
	#endregion
}
