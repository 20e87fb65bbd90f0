/*
 * Runs a modal speech box with a speaker name, a portrait and text revealed by a typewriter
 * effect. Awake finds the portrait, labels, both faction backgrounds and the background shade by
 * name, routes clicks on all three backgrounds to one handler and starts hidden. DisplayDialog
 * shows the window and shade and lays out the portrait by faction. A click first completes the
 * typewriter text, and only a later click raises Cleared so the owner can advance or close.
 */
using System;
using System.Linq;
using UnityEngine;
using Bridaro.Common;

public class DialogWindow : MonoBehaviour {

	#region Event Handlers

	public event Action Cleared;
	#endregion

	#region Properties

	GameObject RootWindow {
		get;
		set;
	}

	UITexture _portrait;
	GameObject PortraitObject {
		get;
		set;
	}

	UILabel DialogSpeaker {
		get;
		set;
	}

	UILabel DialogText {
		get;
		set;
	}

    bool _isActive = false;
    GameObject _backgroundShade;
    GameObject _dialogueBackgroundHighborn;
    GameObject _dialogueBackgroundDecay;

	public Action Shown { get; set;}
	public Action Hidden { get; set;}
	#endregion

	#region Methods
	/// <summary>
	/// Raises the awake event.
	/// </summary>
	void Awake() {
		RootWindow = this.gameObject;
						
		// GameObject.Find only returns active objects, so these must be active in the scene when
		// Awake runs.
		PortraitObject = GameObject.Find( "DialogPortraitPic");
		_portrait = PortraitObject.GetComponent<UITexture>();

		DialogText = RootWindow.GetComponentsInChildren<UILabel>().FirstOrDefault(c => c.name == "DialogText");
		DialogSpeaker = RootWindow.GetComponentsInChildren<UILabel>().FirstOrDefault(c => c.name == "DialogSpeaker");
					
		_dialogueBackgroundHighborn = GameObject.Find("DialogBackground_Highborn");
		JSUIEventProxy proxy1 = _dialogueBackgroundHighborn.AddComponent<JSUIEventProxy>();
		proxy1.Click += DialogWindow_Click;
		
		_dialogueBackgroundDecay = GameObject.Find("DialogBackground_Decay");
		JSUIEventProxy proxy2 = _dialogueBackgroundDecay.AddComponent<JSUIEventProxy>();
		proxy2.Click += DialogWindow_Click;

		// Found before being deactivated, since Find would no longer see it afterwards.
		_backgroundShade = GameObject.Find("BackgroundShade");
		_backgroundShade.SetActiveRecursively(false);

		JSUIEventProxy proxy = _backgroundShade.AddComponent<JSUIEventProxy>();
		proxy.Click += DialogWindow_Click;
			
		Hide();
	}

	/// <summary>
	/// The sound plays only when Cleared has subscribers; with none, clicks after the text
	/// completes do nothing.
	/// </summary>
	private void DialogWindow_Click(GameObject obj) {
		if(DialogText.gameObject.GetComponent<JSTypewriterEffect>() != null) {
			DialogText.gameObject.GetComponent<JSTypewriterEffect>().Finish();
		} else {
			if(Cleared != null) {
				AudioManager.Instance.playSound("ui/buttonpress/ui_buttonPress_04", HBAudioType.SFX);
				Cleared();
			}
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="DialogWindow"/> is active.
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

	public void Hide() {
        IsActive = false;
		_backgroundShade.SetActiveRecursively(false);

		if(Hidden != null) {
			Hidden();
		}
    }

    public void DisplayDialog(string speakerName, string dialog, Constants.FactionType faction, string portraitSpriteName, bool isHero) {
		Logger.LogMessage(string.Format("Displaying dialog with portrait: {0}", portraitSpriteName), Logger.LogType.Verbose);

		if(Shown != null) {
			Shown();
		}

		// Only an exactly empty name is replaced; a null name passes through.
		if(speakerName == string.Empty)
			speakerName = "Null Reference";
        
		_portrait.mainTexture = (Texture)Resources.Load(portraitSpriteName, typeof( Texture));
		DialogSpeaker.text = speakerName;
		// A new effect component is added on each call; DialogWindow_Click checks for it to decide
		// whether a click finishes the text or clears the dialog.
		DialogText.gameObject.AddComponent<JSTypewriterEffect>().DialogText = dialog;

        RootWindow.SetActiveRecursively(true);
        _backgroundShade.SetActiveRecursively(true);

		if (faction == Constants.FactionType.Highborn) {
			_dialogueBackgroundHighborn.SetActiveRecursively(true);
			_dialogueBackgroundDecay.SetActiveRecursively(false);
			// Highborn speakers sit left of centre at 512 by 512.
			PortraitObject.transform.localScale = new Vector3(512, 512,0);
			PortraitObject.transform.localPosition = new Vector3(-100,360,0);
		} else if (faction != Constants.FactionType.None) {
			_dialogueBackgroundHighborn.SetActiveRecursively(false);
			_dialogueBackgroundDecay.SetActiveRecursively(true);
            // Negative x scale mirrors the portrait, which is placed right of centre for other
            // factions.
            PortraitObject.transform.localScale = new Vector3(-512, 512, 0);
            PortraitObject.transform.localPosition = new Vector3(100, 360, 0);
		} else // No faction, center it.
		{
			_dialogueBackgroundHighborn.SetActiveRecursively(false);
            _dialogueBackgroundDecay.SetActiveRecursively(false);
		    // With no faction both labels are blanked, and the portrait is widened to 704 by 480
		    // and centred.
		    DialogSpeaker.text = string.Empty;
		    DialogText.text = string.Empty;
		    
            PortraitObject.transform.localScale = new Vector3(704, 480, 0);
            PortraitObject.transform.localPosition = new Vector3(0,360,0);
		}
	}

	public void DisplayDialog(string speakerName, string dialog, Actor actor) {
		DisplayDialog(speakerName, dialog, actor.FactionType, actor.DialoguePortraitSpriteName, actor.IsHero);
	}

    public void DisplayDialog(Actor unitSpeaking, string dialog)
    {
	    if (unitSpeaking == null)
	    {
		    // A null actor still shows the dialog, using the Highborn layout and a placeholder
		    // name.
		    DisplayDialog("NULL ACTOR", dialog, Constants.FactionType.Highborn, string.Empty, false);
	    }
	    else
	    {
            DisplayDialog(unitSpeaking.Name, dialog, unitSpeaking);
	    }
    }

	#endregion
}
