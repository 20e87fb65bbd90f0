using System.Linq;
using UnityEngine;
using Bridaro.Common;

/// <summary>
/// Window that shows a spell the player has just been awarded: its icon, name and description.
/// The OK button hides it and tells the map manager the spell window has cleared.
/// </summary>
public class SpellPopup : MonoBehaviour {

	#region Properties

	GameObject RootWindow {
		get;
		set;
	}

	UISprite SpellIcon {
		get;
		set;
	}

	UILabel SpellName {
		get;
		set;
	}

	UILabel SpellDescription {
		get;
		set;
	}

	GameObject OkButton {
		get;
		set;
	}
	#endregion

	#region Methods
	/// <summary>
	/// Finds the window's parts while they are active, then hides the window.
	/// </summary>
	void Awake() {
		RootWindow = this.gameObject;

		SpellIcon = RootWindow.GetComponentsInChildren<UISprite>().FirstOrDefault(s => s.name == "SpellIcon");
		SpellName = RootWindow.GetComponentsInChildren<UILabel>().FirstOrDefault(l => l.name == "SpellNameLabel");
		SpellDescription = RootWindow.GetComponentsInChildren<UILabel>().FirstOrDefault(l => l.name == "SpellDescriptionLabel");

		OkButton = Utility.FindChildObject(RootWindow, "OkButton", true);
		OkButton.AddComponent<JSUIEventProxy>().Click += OkButton_Click;

		Hide();
	}

	private void OkButton_Click(GameObject obj) {
		AudioManager.Instance.playSound("ui/buttonpress/ui_buttonPress_04", HBAudioType.SFX);
		Hide();

		MapManager.instance.OnSpellWindowCleared();
	}

	void Hide() {
		RootWindow.SetActiveRecursively(false);
	}

	/// <summary>
	/// Shows the awarded spell until the player closes the window.
	/// </summary>
	public void DisplaySpellPopup(Spell spell) {
		Logger.LogMessage(string.Format("Displaying spell popup for {0}", spell.Name), Logger.LogType.Verbose);

		RootWindow.SetActiveRecursively(true);

		SpellIcon.spriteName = spell.IconImage;
		SpellName.text = spell.Name;
		SpellDescription.text = spell.Description;
	}
	#endregion
}
