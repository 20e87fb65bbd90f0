/*
 * A searchable structure that grants its idol effect once, on its first valid capture. Capture
 * rejects the Decay faction and ruins already captured. Otherwise it records the new controller,
 * raises the capture and idol events, and then sets the captured flag. Setting that flag to true
 * plays the crumble animation and destroys every child object that has a mesh renderer. The flag
 * is saved under "_captured", and loading true replays the crumble through the same setter.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Bridaro.Common;

public class Ruin : Structure {
	// Events
	public event Action<IdolEffect> AwardIdol;
	
	// Fields
	private bool _captured;
	
	// Properties
	private IdolEffect Effect { get; set; }
	public bool HasBeenCaptured { 
		get { 
			return _captured; 
		}
		set {
			_captured = value;
			if(value) {
				Model.gameObject.animation["Crumble"].speed = 2;
				// While the scene is loading, the animation runs at speed 400 so restored ruins
				// appear crumbled almost at once.
				if(MapManager.instance.Scene.Loading)
					Model.gameObject.animation["Crumble"].speed = 400;
				Model.gameObject.animation.Play("Crumble");
				// GetComponentsInChildren also returns a renderer on Model itself, so that object
				// can be destroyed too.
				MeshRenderer[] meshes = Model.GetComponentsInChildren<MeshRenderer>();
				foreach(MeshRenderer mesh in meshes) {
					GameObject.Destroy(mesh.gameObject);
				}
			}
		}
	}
	private Constants.FactionType ControllingFaction { get; set; }
	private Constants.IdolType IdolType { get; set; }
	
	// Constructors
	protected Ruin(Constants.IdolType idolType) : base(Constants.PoiType.Ruin) {
		IdolType = idolType;
		Effect = new IdolEffect(idolType);
	}
	
	// Event Handlers
	protected virtual void OnAwardIdol(IdolEffect effect) {
		// The music plays on every award, but the crumble sound plays only when an AwardIdol
		// handler is attached.
		AudioManager.Instance.playSound("music/explore/ruin/music_explore_ruin_01", HBAudioType.SFX);
		if(AwardIdol != null) {
			AwardIdol(effect);
			AudioManager.Instance.playSound("map/ruin/crumble/map_ruin_crumble_01", HBAudioType.SFX);
		}
	}

	// Methods
	public override void Capture(Constants.FactionType newFaction) {
		Constants.FactionType oldFaction = FactionType;
		if(newFaction == Constants.FactionType.Decay) {
			Logger.LogMessage("AI attempted to capture " + this.ToString() + ".", Logger.LogType.Error);
			return;
		}

		// This guard makes the idol award happen at most once per ruin.
		if(HasBeenCaptured)
			return;
		
		Logger.LogMessage(this.ToString() + " (" + IdolType.ToString() + ") captured by " + newFaction.ToString() + ".", Logger.LogType.Verbose);
		ControllingFaction = newFaction;
		OnCaptured(oldFaction, newFaction);
		OnAwardIdol(Effect);
		// The flag is set after both events, so handlers still see HasBeenCaptured as false.
		HasBeenCaptured = true;
	}
	
	public override void OnSelected() {
		base.OnSelected();
		AudioManager.Instance.playSound("map/ruin/crumble/map_ruin_crumble_01", HBAudioType.SFX);
	}
	
	// Factory Method
	public static Ruin CreateInstance(Constants.IdolType idolType) {
		var ruin = new Ruin(idolType) {
			ActionType = Constants.PoiActionType.Searchable,
			Name = StringTable.GetString("POI.NAME.RUIN"),
			CombatSupport = null,
			Defenders = null,
			SpawnUnitType = Constants.UnitType.None,
			DialoguePortraitSpriteName = "RUIN",
			HUDPortraitSpriteName = "c_p_e_statue_1_y",
			DISPortraitSpriteName = "dis_pc_ruin_x300",
			NormalTokenSpriteName = "POI_RUIN_SELECTED",
			SelectedTokenSpriteName = "POI_RUIN_SELECTED",
			ScoreValue = 1000
		};
		
		return ruin;
	}
	
	public override bool Deserialize(Dictionary<string, object> dict) {
		base.Deserialize(dict);
		
		try {
			// A missing key or an unconvertible value logs a warning and returns false. The result
			// of the base call is not checked.
			HasBeenCaptured = Convert.ToBoolean(dict["_captured"]);
		} catch {
			Logger.LogMessage("An error occurred deserializing Ruin.", Logger.LogType.Warning);
			return false;
		}
		
		return true;
	}
	
	public override Dictionary<string, object> Serialize() {
		var dict = base.Serialize();
		
		dict.Add("_captured", HasBeenCaptured);
		
		return dict;
	}
}
