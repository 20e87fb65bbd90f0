using UnityEngine;

/// <summary>
/// Puts the display settings back when the game window gets the focus again, since switching
/// away from a full-screen game can leave the screen in another mode. One object, kept across
/// levels, is made the first time it is asked for.
/// </summary>
public class AltTabHack : MonoBehaviour
{
	private static AltTabHack _instance;

	public static void CreateIfNeeded()
	{
		if (_instance != null)
		{
			return;
		}

		GameObject holder = new GameObject("AltTabHack");
		DontDestroyOnLoad(holder);
		_instance = holder.AddComponent<AltTabHack>();
	}

	void OnApplicationFocus(bool focused)
	{
		if (!focused)
		{
			return;
		}

		HighbornGameOptions options = HighbornGameOptions.CurrentOptions;
		Screen.SetResolution(options.ScreenResolution.width, options.ScreenResolution.height, options.IsFullScreen);
		HighbornGameOptions.ApplyTrickySettings();
	}
}
