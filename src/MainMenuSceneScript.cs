/*
 * Drives the main menu scene. Awake applies display options, checks for save files and
 * instantiates the HUD prefab. Start then finds the six menu buttons by name, hooks their clicks
 * through JSUIEventProxy and lays the grid out for four or six buttons. The button handlers hand
 * off to other windows; Continue instead picks the newest save and routes it through LoadingScene,
 * using a PersistentData object that Start finds or creates. Every frame, Update matches typed
 * keys against two key sequences: completing the first unlocks every mission, while completing the
 * second locks all but the first and clears wins.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Bridaro.Common;

public class MainMenuSceneScript : MonoBehaviour
{
    private UIGrid _buttonGrid;
    private UIButton _buttonContinue;
    private UIButton _buttonNewCampaign;
    private UIButton _buttonLoad;
    private UIButton _buttonOptions;
    private UIButton _buttonCredits;
    private UIButton _buttonQuit;
    /// <summary>
    /// Grid positions for the six-button layout used when saves exist and the four-button layout,
    /// which sits 116 units lower.
    /// </summary>
    private Vector3 _grid6Position = new Vector3(-256.0f, 290.0f, 0.0f);
    private Vector3 _grid4Position = new Vector3(-256.0f, 174.0f, 0.0f);
    private GameObject _persistentData;
    private UILabel VersionLabel { get; set; }
    private UICamera _camera;
    /// <summary>
    /// Defaults to true but is overwritten in Awake from the save file count, which Start then uses
    /// to choose the layout.
    /// </summary>
    private bool _hasSavedGame = true;
    private OptionsWindow OptionsWindow { get; set; }
    private GameObject MainMenuHUD { get; set; }
	/// <summary>
	/// Key sequences typed in the menu: this one (13 characters) unlocks all missions, and
	/// revertCheating (12 characters) undoes it.
	/// </summary>
	const string cheatersHaveNoBalls = "armstrongmode";
	const string revertCheating = "fatal1tymode";

    #region MonoBehaviour methods

    private void Awake()
    {
        HighbornGameOptions.DidScreenResolutionChange = true;
        HighbornGameOptions.Apply(true);
        //Check for save games
        _hasSavedGame = JSSerializationManager.Instance.SaveGameFiles.Count() > 0 ? true : false;
        //setup player services
        PlayerServices playerServices = PlayerServices.Instance;
        if (playerServices.Ready)
        {
            Logger.LogFormattedMessage(Logger.LogType.Verbose, "Player services are ready!");
        }



        //setup NGUI

        GameObject mainMenuHUDPrefab = Resources.Load("UI/MainMenuHUD") as GameObject;
        MainMenuHUD = Instantiate(mainMenuHUDPrefab) as GameObject;
        UIAnchor uiAnchor = MainMenuHUD.GetComponentInChildren<UIAnchor>();
        // On screens taller than 1080 pixels the HUD anchor is centred instead of keeping its
        // prefab side.
        if (Screen.height > 1080)
        {
            uiAnchor.side = UIAnchor.Side.Center;
        }
    }

    private void Start()
    {
        AudioManager.Instance.playSound("music/intro", HBAudioType.Music);
        // The null check covers a Background object without a UIAnchor; the Background object
        // itself must exist.
        UIAnchor uiAnchor = GameObject.Find("Background").GetComponent<UIAnchor>();
        if (uiAnchor != null)
        {
            uiAnchor.side = UIAnchor.Side.Bottom;
        }

        VersionLabel = GameObject.Find("VersionLabel").GetComponent<UILabel>();

        VersionLabel.text = string.Format("v {0}", BuildConfig.VersionString);
        _buttonContinue = GameObject.Find("1.buttonContinue").GetComponent<UIButton>();
        _buttonNewCampaign = GameObject.Find("2.buttonNewCampaign").GetComponent<UIButton>();
        _buttonLoad = GameObject.Find("3.buttonLoad").GetComponent<UIButton>();
        _buttonOptions = GameObject.Find("4.buttonOptions").GetComponent<UIButton>();
        _buttonCredits = GameObject.Find("5.buttonCredits").GetComponent<UIButton>();
        _buttonQuit = GameObject.Find("6.buttonQuit").GetComponent<UIButton>();
        // Each button gets its own new JSUIEventProxy, whose Click event is routed to the matching
        // handler below.
        _buttonContinue.gameObject.AddComponent<JSUIEventProxy>().Click += new Action<GameObject>(buttonContinue_Click);
        _buttonNewCampaign.gameObject.AddComponent<JSUIEventProxy>().Click += new Action<GameObject>(buttonNewCampaign_Click);
        _buttonLoad.gameObject.AddComponent<JSUIEventProxy>().Click += new Action<GameObject>(buttonLoad_Click);
        _buttonOptions.gameObject.AddComponent<JSUIEventProxy>().Click += new Action<GameObject>(buttonOptions_Click);
        _buttonCredits.gameObject.AddComponent<JSUIEventProxy>().Click += new Action<GameObject>(buttonCredits_Click);
        _buttonQuit.gameObject.AddComponent<JSUIEventProxy>().Click += new Action<GameObject>(buttonQuit_Click);


        _buttonGrid = GameObject.Find("ButtonGrid").GetComponent<UIGrid>();
        // sorted makes UIGrid order its children by name, so the 1. to 6. prefixes fix the
        // top-to-bottom button order.
        _buttonGrid.sorted = true;
        _buttonGrid.Reposition();

        _camera = GameObject.Find("Camera").GetComponent<UICamera>();

        // Built once here and reused by every Options click.
        OptionsWindow = new OptionsWindow(_camera.gameObject);

        // Continue and Load are shown only when Awake found at least one save, and the grid moves
        // to the preset position for that button count.
        if (_hasSavedGame)
        {
            _buttonContinue.gameObject.SetActiveRecursively(true);
            _buttonLoad.gameObject.SetActiveRecursively(true);
            _buttonGrid.transform.localPosition = _grid6Position;
        }
        else
        {
            _buttonContinue.gameObject.SetActiveRecursively(false);
            _buttonLoad.gameObject.SetActiveRecursively(false);
            _buttonGrid.transform.localPosition = _grid4Position;
        }
        // Laid out again after the buttons were shown or hidden and the grid was moved.
        _buttonGrid.Reposition();

        // Created only if no earlier scene left one; PersistentData's Start marks it
        // DontDestroyOnLoad, so LevelToLoad survives into LoadingScene.
        _persistentData = GameObject.Find("PersistentData");
        if (_persistentData == null)
        {
            _persistentData = new GameObject("PersistentData");
            _persistentData.AddComponent<PersistentData>();
        }
		// Both key-sequence positions start from the first character each time the menu starts.
		revertIndex = 0;
		cheatIndex = 0;
    }

    private void KeyclickHandler(string key)
    {
    }

    #endregion

    #region Button handlers

    /// <summary>
    /// Re-reads the save list on each click rather than relying on the Awake result; with no saves
    /// left it disables the button and stops.
    /// </summary>
    private void buttonContinue_Click(GameObject obj)
    {
        Dictionary<string, DateTime> saveGamesExist = JSSerializationManager.Instance.SaveGameFiles;

        if (saveGamesExist.Count == 0)
        {
            _buttonContinue.enabled = false;
            return;
        }
        else
        {
            _buttonContinue.enabled = true;
        }

        // Linear scan for the newest timestamp, starting from the first entry; because the test is
        // strict, ties keep the entry seen first.
        string latestSaveGameFile = saveGamesExist.First().Key;
        DateTime latestSaveGameTime = saveGamesExist[latestSaveGameFile];

        foreach (var saveGame in saveGamesExist)
        {
            if (saveGame.Value > latestSaveGameTime)
            {
                latestSaveGameTime = saveGame.Value;
                latestSaveGameFile = saveGame.Key;
            }
        }
        if (latestSaveGameFile == string.Empty)
        {
            Logger.LogMessage("Failed to find latest save file when continuing game from Main Menu.",
                              Logger.LogType.Warning);
            return;
        }
        // The full file name goes to LoadSave.PendingItem, while the level name is only the text
        // before the first dot.
        LoadSave.PendingItem = latestSaveGameFile;

        var temp = latestSaveGameFile.Split('.');
        if (temp.Length == 0)
        {
            Logger.LogMessage("Failed to find latest save file when continuing game from Main Menu.",
                              Logger.LogType.Warning);
            return;
        }

        // With a file such as C01M02.sav, C01M02 is stored as LevelToLoad, and LoadingScene is
        // loaded rather than the level itself.
        PersistentData pd = _persistentData.GetComponent<PersistentData>();
        pd.LevelToLoad = temp[0];
        Application.LoadLevel("LoadingScene");
    }

    private void buttonNewCampaign_Click(GameObject obj)
    {
        MissionPicker.ShowMissionPicker(_camera.gameObject);
    }

    private void buttonLoad_Click(GameObject obj)
    {
        LoadSave.ShowLoadSaveWindow(false);
    }

    private void buttonOptions_Click(GameObject obj)
    {
        OptionsWindow.Show();
        // Show runs first; the return-to-menu and restart-mission buttons are then hidden for this
        // main-menu opening.
        OptionsWindow.HideMainMenuButton();
        OptionsWindow.HideRestartMissionButton();
    }

    private void buttonCredits_Click(GameObject obj)
    {
        CreditsWindow.ShowCreditsWindow(_camera.gameObject);
    }

    private void buttonQuit_Click(GameObject obj)
    {
        // The PlayerServices object is destroyed first; Application.Quit is then called at once
        // and again after 1, 2, 3 and 5 seconds through DelayedTrigger.
        Destroy(PlayerServices.Instance.gameObject);
        DelayedTrigger.Execute(1f, () => { Application.Quit(); });
        DelayedTrigger.Execute(2f, () => { Application.Quit(); });
        DelayedTrigger.Execute(3f, () => { Application.Quit(); });
        DelayedTrigger.Execute(5f, () => { Application.Quit(); });
        Application.Quit();
    }
    #endregion

    #region Cheatcode polling

	/// <summary>
	/// Index of the next expected character in each key sequence; both return to 0 when a sequence
	/// completes or a reset key is pressed.
	/// </summary>
	int cheatIndex {get;set;}
	int revertIndex {get;set;}
	
	private void Update()
	{
		PollKeys();
	}
	
	/// <summary>
	/// Only the first matching key in the if-else chain counts in a frame. A key advances an index
	/// only when it equals that sequence's next character, and a handled letter that doesn't match
	/// leaves the index unchanged. For example, typing a, r, m from the start raises cheatIndex to
	/// 3, while revertIndex stays 0 because fatal1tymode expects f first.
	/// </summary>
	private void PollKeys()
	{
		//This code is very bad. I feel dirty.
		if ( Input.GetKeyDown (KeyCode.A))
		{
			if (cheatersHaveNoBalls[cheatIndex] == 'a')
			{
				cheatIndex++;
			}
			if (revertCheating[revertIndex] == 'a')
			{
				revertIndex++;
			}
		}
		else if ( Input.GetKeyDown (KeyCode.R))
		{
			// Keys used by only one sequence, such as R here, move only that sequence's index.
			if (cheatersHaveNoBalls[cheatIndex] == 'r')
			{
				cheatIndex++;
			}
		}
		else if ( Input.GetKeyDown (KeyCode.M))
		{
			if (cheatersHaveNoBalls[cheatIndex] == 'm')
			{
				cheatIndex++;
			}
			if (revertCheating[revertIndex] == 'm')
			{
				revertIndex++;
			}
		}
		else if ( Input.GetKeyDown (KeyCode.S))
		{
			if (cheatersHaveNoBalls[cheatIndex] == 's')
			{
				cheatIndex++;
			}
		}
		else if ( Input.GetKeyDown (KeyCode.T))
		{
			if (cheatersHaveNoBalls[cheatIndex] == 't')
			{
				cheatIndex++;
			}
			if (revertCheating[revertIndex] == 't')
			{
				revertIndex++;
			}
		}
		else if ( Input.GetKeyDown (KeyCode.O))
		{
			if (cheatersHaveNoBalls[cheatIndex] == 'o')
			{
				cheatIndex++;
			}
			if (revertCheating[revertIndex] == 'o')
			{
				revertIndex++;
			}
		}
		else if ( Input.GetKeyDown (KeyCode.N))
		{
			if (cheatersHaveNoBalls[cheatIndex] == 'n')
			{
				cheatIndex++;
			}
		}
		else if ( Input.GetKeyDown (KeyCode.G))
		{
			if (cheatersHaveNoBalls[cheatIndex] == 'g')
			{
				cheatIndex++;
			}
		}
		else if ( Input.GetKeyDown (KeyCode.D))
		{
			if (cheatersHaveNoBalls[cheatIndex] == 'd')
			{
				cheatIndex++;
			}
			if (revertCheating[revertIndex] == 'd')
			{
				revertIndex++;
			}
		}
		else if ( Input.GetKeyDown (KeyCode.E))
		{
			if (cheatersHaveNoBalls[cheatIndex] == 'e')
			{
				cheatIndex++;
			}
			if (revertCheating[revertIndex] == 'e')
			{
				revertIndex++;
			}
		}
		else if ( Input.GetKeyDown (KeyCode.F))
		{
			// F, L, 1 and Y appear only in the revert sequence.
			if (revertCheating[revertIndex] == 'f')
			{
				revertIndex++;
			}
		}
		else if ( Input.GetKeyDown (KeyCode.L))
		{
			if (revertCheating[revertIndex] == 'l')
			{
				revertIndex++;
			}
		}
		else if ( Input.GetKeyDown (KeyCode.Alpha1))
		{
			if (revertCheating[revertIndex] == '1')
			{
				revertIndex++;
			}
		}
		else if ( Input.GetKeyDown (KeyCode.Y))
		{
			if (revertCheating[revertIndex] == 'y')
			{
				revertIndex++;
			}
		}
		
		//super janky but resets both cheatcode indexes if any other key (except for duplicate a's and e's) are pressed
		List<KeyCode> keysToCheck = new List<KeyCode>{KeyCode.B, KeyCode.C, KeyCode.H, KeyCode.I, KeyCode.J, KeyCode.K, KeyCode.P, KeyCode.Q,
			KeyCode.U, KeyCode.V, KeyCode.W, KeyCode.X, KeyCode.Z, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4,
			KeyCode.Alpha5, KeyCode.Alpha6, KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9, KeyCode.Alpha0};
		// Every listed key appears in neither sequence and resets both indexes; letters from
		// either sequence never reset anything.
		foreach (KeyCode k in keysToCheck)
		{
			if (Input.GetKeyDown(k))
			{
				cheatIndex = 0;
				revertIndex = 0;
			}
		}

		// Both sequences end in mode, so both can complete on the same frame; the cheat check
		// comes first, so only Cheat runs then. Each method resets both indexes, so the next
		// frame's lookups stay inside the strings.
		if (cheatIndex == cheatersHaveNoBalls.Length)
		{
			Cheat();
		}
		else if (revertIndex == revertCheating.Length)
		{
			Uncheat();
		}
	}
	
	private void Cheat()
	{
		cheatIndex = 0;
		revertIndex = 0;
		// Every name in the Missions enum is marked unlocked in the current options.
		foreach(String s in System.Enum.GetNames(typeof(Missions)))
		{
			HighbornGameOptions.CurrentOptions.MissionUnlocks[s] = true;
		}
		AudioManager.Instance.playSound("hero/foozle/selection/hero_foozle_selection_02", HBAudioType.SFX);
		//We have to hit the force button to turn this on
		HighbornGameOptions.Apply(false);
	}
	
	private void Uncheat()
	{
		cheatIndex = 0;
		revertIndex = 0;
		foreach(String s in System.Enum.GetNames(typeof(Missions)))
		{	
			// C01M01 keeps its unlock state while every other mission is locked; wins are cleared
			// for all missions, C01M01 included.
			if (s != "C01M01")
			{
				HighbornGameOptions.CurrentOptions.MissionUnlocks[s] = false;
			}
			HighbornGameOptions.CurrentOptions.MissionWins[s] = false;
		}
		AudioManager.Instance.playSound("spell/foozle/balloon/spell_foozle_balloon_01", HBAudioType.SFX);
		//We have to hit the force button to turn this off
		HighbornGameOptions.Apply(false);
	}
    #endregion
}
