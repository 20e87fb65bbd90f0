using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Bridaro.Common;
using Logger = Bridaro.Common.Logger;
using Resolution = UnityEngine.Resolution;
using Utility = Bridaro.Common.Utility;

/// <summary>
/// Options window built from the UI/Windows/OptionsWindow view under an NGUI root. Each button
/// changes one of HighbornGameOptions.CurrentOptions and applies it at once; the volume sliders
/// are read when the window closes. It starts hidden.
/// </summary>
public class OptionsWindow
{
	private static readonly int[] AntiAliasingLevels = { 0, 2, 4, 8 };
	private static readonly string[] TextureQualityNames = { "Full", "Half", "Quarter", "Eighth" };
	private static GameObject _prefab = null;

	public event Action OptionsWindowHid;

	public OptionsWindow(GameObject nguiRoot) : this(nguiRoot, false)
	{
	}

	/// <summary>
	/// A window made for a development scene (dev) is all that scene shows, and nothing there could
	/// show it again, so its close button applies the options and leaves it open.
	/// </summary>
	public OptionsWindow(GameObject nguiRoot, bool dev)
	{
		IsDevelopmentWindow = dev;

		if (_prefab == null)
		{
			_prefab = Resources.Load("UI/Windows/OptionsWindow") as GameObject;
		}
		Window = NGUITools.AddChild(nguiRoot, _prefab);

		ResolutionButton = AddButton("ResolutionButton", OnResolutionClick);
		DisplayModeButton = AddButton("DisplayModeButton", OnDisplayModeClick);
		VSyncButton = AddButton("VSyncButton", OnVSyncClick);
		AntiAliasingButton = AddButton("AntiAliasingButton", OnAntiAliasingClick);
		ShadowsButton = AddButton("ShadowsButton", OnShadowsClick);
		TextureQualityButton = AddButton("TextureQualityButton", OnTextureQualityClick);
		ScrollingTextButton = AddButton("ScrollingTextButton", OnScrollingTextClick);

		MasterVolumeSlider = Utility.FindChildObject(Window, "MasterVolumeSlider", true).GetComponent<UISlider>();
		MusicVolumeSlider = Utility.FindChildObject(Window, "MusicVolumeSlider", true).GetComponent<UISlider>();
		SfxVolumeSlider = Utility.FindChildObject(Window, "SfxVolumeSlider", true).GetComponent<UISlider>();

		MainMenuButton = AddButton("MainMenuButton", OnMainMenuClick);
		RestartMissionButton = AddButton("RestartMissionButton", OnRestartMissionClick);
		AddButton("OptionsCloseButton", OnCloseClick);

		Window.SetActiveRecursively(false);
	}

	#region Properties
	private bool IsDevelopmentWindow { get; set; }
	private GameObject Window { get; set; }
	private GameObject ResolutionButton { get; set; }
	private GameObject DisplayModeButton { get; set; }
	private GameObject VSyncButton { get; set; }
	private GameObject AntiAliasingButton { get; set; }
	private GameObject ShadowsButton { get; set; }
	private GameObject TextureQualityButton { get; set; }
	private GameObject ScrollingTextButton { get; set; }
	private UISlider MasterVolumeSlider { get; set; }
	private UISlider MusicVolumeSlider { get; set; }
	private UISlider SfxVolumeSlider { get; set; }
	private GameObject MainMenuButton { get; set; }
	private GameObject RestartMissionButton { get; set; }

	private static HighbornGameOptions Options
	{
		get { return HighbornGameOptions.CurrentOptions; }
	}

	/// <summary>
	/// The resolutions offered, the same ones LoadOptions accepts from the options file.
	/// </summary>
	private static List<Resolution> Resolutions
	{
		get { return Screen.resolutions.Where(r => r.width >= 1280 && r.height >= 768).ToList(); }
	}
	#endregion

	/// <summary>
	/// Shows every control with the current options. Buttons hidden by HideMainMenuButton or
	/// HideRestartMissionButton show again, so callers hide them after each Show.
	/// </summary>
	public void Show()
	{
		Window.SetActiveRecursively(true);
		UpdateControls();
	}

	/// <summary>
	/// Takes the volume levels from the sliders and applies them, then hides the window and raises
	/// OptionsWindowHid.
	/// </summary>
	public void Hide()
	{
		if (Window.active)
		{
			ApplySliders();
		}
		Window.SetActiveRecursively(false);

		if (OptionsWindowHid != null)
		{
			OptionsWindowHid();
		}
	}

	public void HideMainMenuButton()
	{
		MainMenuButton.SetActiveRecursively(false);
	}

	public void HideRestartMissionButton()
	{
		RestartMissionButton.SetActiveRecursively(false);
	}

	#region Controls
	private GameObject AddButton(string name, Action<GameObject> handler)
	{
		GameObject button = Utility.FindChildObject(Window, name, true);
		button.AddComponent<JSUIEventProxy>().Click += handler;
		return button;
	}

	private static void SetLabel(GameObject button, string text)
	{
		Utility.FindChildObject(button, "Label").GetComponent<UILabel>().text = text;
	}

	private static string OnOff(bool value)
	{
		return value ? "On" : "Off";
	}

	private void UpdateControls()
	{
		SetLabel(ResolutionButton, string.Format("Resolution: {0} x {1}", Options.ScreenResolution.width, Options.ScreenResolution.height));
		SetLabel(DisplayModeButton, "Display Mode: " + (Options.IsFullScreen ? "Fullscreen" : "Windowed"));
		SetLabel(VSyncButton, "VSync: " + OnOff(Options.IsVsyncEnabled));
		SetLabel(AntiAliasingButton, "Anti-Aliasing: " + (Options.AntiAliasing == 0 ? "Off" : Options.AntiAliasing + "x"));
		SetLabel(ShadowsButton, "Shadows: " + OnOff(Options.AreShadowsEnabled));
		SetLabel(TextureQualityButton, "Texture Quality: " + TextureQualityNames[Mathf.Clamp(Options.TextureQuality, 0, TextureQualityNames.Length - 1)]);
		SetLabel(ScrollingTextButton, "Scrolling Text: " + OnOff(Options.IsScrollingTextEnabled));

		ShowVolume(MasterVolumeSlider, "Master Volume", Options.MasterVolumeLevel);
		ShowVolume(MusicVolumeSlider, "Music Volume", Options.MusicVolumeLevel);
		ShowVolume(SfxVolumeSlider, "Effects Volume", Options.SfxVolumeLevel);
	}

	private static void ShowVolume(UISlider slider, string name, float level)
	{
		slider.sliderValue = level;
		SetLabel(slider.gameObject, string.Format("{0}: {1}%", name, Mathf.RoundToInt(level * 100)));
	}

	/// <summary>
	/// Applies the changed options (saving them) and shows the new values.
	/// </summary>
	private void ApplyOptions(bool includeDangerousOptions)
	{
		AudioManager.Instance.playSound("ui/buttonpress/ui_buttonPress_04", HBAudioType.SFX);
		HighbornGameOptions.Apply(includeDangerousOptions);
		UpdateControls();
	}

	private void ApplySliders()
	{
		Options.MasterVolumeLevel = MasterVolumeSlider.sliderValue;
		Options.MusicVolumeLevel = MusicVolumeSlider.sliderValue;
		Options.SfxVolumeLevel = SfxVolumeSlider.sliderValue;
		HighbornGameOptions.Apply(false);
	}
	#endregion

	#region Handlers
	/// <summary>
	/// Moves to the next offered resolution, after the last back to the first.
	/// </summary>
	private void OnResolutionClick(GameObject go)
	{
		List<Resolution> resolutions = Resolutions;
		if (resolutions.Count == 0)
		{
			return;
		}
		int index = resolutions.FindIndex(r => r.width == Options.ScreenResolution.width && r.height == Options.ScreenResolution.height);
		Options.ScreenResolution = resolutions[(index + 1) % resolutions.Count];
		HighbornGameOptions.DidScreenResolutionChange = true;
		Logger.LogFormattedMessage(Logger.LogType.Verbose, "Options: resolution {0} x {1}", Options.ScreenResolution.width, Options.ScreenResolution.height);
		ApplyOptions(false);
	}

	private void OnDisplayModeClick(GameObject go)
	{
		Options.IsFullScreen = !Options.IsFullScreen;
		HighbornGameOptions.DidDisplayModeChange = true;
		ApplyOptions(false);
	}

	private void OnVSyncClick(GameObject go)
	{
		Options.IsVsyncEnabled = !Options.IsVsyncEnabled;
		ApplyOptions(false);
	}

	/// <summary>
	/// Anti-aliasing is one of the options Apply sets only when asked for the dangerous ones.
	/// </summary>
	private void OnAntiAliasingClick(GameObject go)
	{
		int index = Array.IndexOf(AntiAliasingLevels, Options.AntiAliasing);
		Options.AntiAliasing = AntiAliasingLevels[(index + 1) % AntiAliasingLevels.Length];
		ApplyOptions(true);
	}

	private void OnShadowsClick(GameObject go)
	{
		Options.AreShadowsEnabled = !Options.AreShadowsEnabled;
		ApplyOptions(false);
	}

	/// <summary>
	/// The quality is Unity's master texture limit: 0 full size, each step halves the textures.
	/// </summary>
	private void OnTextureQualityClick(GameObject go)
	{
		Options.TextureQuality = (Options.TextureQuality + 1) % TextureQualityNames.Length;
		ApplyOptions(false);
	}

	private void OnScrollingTextClick(GameObject go)
	{
		Options.IsScrollingTextEnabled = !Options.IsScrollingTextEnabled;
		ApplyOptions(false);
	}

	private void OnMainMenuClick(GameObject go)
	{
		AudioManager.Instance.playSound("ui/buttonpress/ui_buttonPress_04", HBAudioType.SFX);
		Hide();
		Application.LoadLevel("MainMenu");
	}

	/// <summary>
	/// Loads the level that is running again, as the mission end window's restart does.
	/// </summary>
	private void OnRestartMissionClick(GameObject go)
	{
		AudioManager.Instance.playSound("ui/buttonpress/ui_buttonPress_04", HBAudioType.SFX);
		Hide();
		Application.LoadLevel(Application.loadedLevelName);
	}

	private void OnCloseClick(GameObject go)
	{
		AudioManager.Instance.playSound("ui/buttonpress/ui_buttonPress_04", HBAudioType.SFX);
		if (IsDevelopmentWindow)
		{
			ApplySliders();
			UpdateControls();
		}
		else
		{
			Hide();
		}
	}
	#endregion
}
