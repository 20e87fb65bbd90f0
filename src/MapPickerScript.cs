/*
 * Shows a campaign map whose mission buttons, labels and route sprites start hidden and are
 * revealed in order. MissionsCompleted drives the reveal: Start shows the first entry, and each
 * click on the background map reveals one more, up to all eight. Clicking a mission clears the
 * challenge flag and loads its scene asynchronously, showing progress on a ProgressBar slider when
 * one exists. MapPickerFlags holds static switches shared across scripts; MissionPicker also sets
 * UseChallengeMap.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Bridaro.Common;

public static class MapPickerFlags
{
	public static bool UseTestingUnits = false;
    public static bool UseChallengeMap = false;
}

public class MapPickerScript : MonoBehaviour
{
    /// <summary>
    /// Must match both the count of Route_01 to Route_08 objects and the mission count, since
    /// UpdateUnlockedMissions indexes all three lists with one index.
    /// </summary>
    private const int NumberOfRoutes = 8;
    private List<string> _missions = new List<string> 
    {
        "C01M01", "C01M02", "C01M03", "C01M04", "C01M05", "C01M06", "C01M07", "C01M08"
    };

	/// <summary>
	/// Index of the last revealed mission, not a count: 0 shows one mission and 7 shows all eight.
	/// </summary>
	private int MissionsCompleted;
    private List<UISprite> _routeSprites = new List<UISprite>();
    private List<GameObject> _missionButtons = new List<GameObject>();
    private List<GameObject> _missionLabels = new List<GameObject>();

    #region MonoBehaviour methods

    private void Start()
    {
        // Button_T01 only gets the hover scale effect here; no click handler is attached to it.
        GameObject _button = GameObject.Find("Button_T01");
        _button.AddComponent<ButtonEffects>();

        foreach (string mission in _missions)
        {
            _button = GameObject.Find(string.Format("Button_{0}", mission));
            GameObject _label = GameObject.Find(string.Format("Label_{0}",mission));
            // A per-iteration copy, so each click handler loads its own mission.
            string missionToLoad = mission;
            _button.AddComponent<JSUIEventProxy>().Click += new Action<GameObject>((obj) =>
            {
                AudioManager.Instance.playSound("ui/buttonpress", false, 0, HBAudioType.SFX);
                MapPickerFlags.UseChallengeMap = false;
                LoadLevel(missionToLoad);
            });

            _button.AddComponent<ButtonEffects>();
            _button.gameObject.SetActiveRecursively(false);
            _label.SetActiveRecursively(false);

			_missionButtons.Add(_button);
			_missionLabels.Add(_label);
        }
		
        
        for (int index = 1; index <= NumberOfRoutes; index++)
        {
            // {0:00} pads the index to two digits, giving Route_01 for index 1.
            UISprite route = GameObject.Find(string.Format("Route_{0:00}", index)).GetComponent<UISprite>();
            _routeSprites.Add(route);
            route.gameObject.SetActiveRecursively(false);
        }

        // Intro music plays only in builds, not in the editor.
        if (!Application.isEditor)
        {
            AudioManager.Instance.playSound("music/intro", HBAudioType.Music);
        }
		
		GameObject.Find("BackgroundMap").AddComponent<JSUIEventProxy>().Click += new Action<GameObject>((obj) =>
		{
			// Each click reveals one more mission; the clamp to Count-1 (7) keeps the index valid,
			// so clicks after all eight are shown change nothing.
			MissionsCompleted++;
			if (MissionsCompleted >= _missions.Count)
			{
				MissionsCompleted = _missions.Count-1;
			}
			
			UpdateUnlockedMissions();
   			
        });
		
		UpdateUnlockedMissions();
    }

    private void Awake()
    {
        PlayerServices playerServices = PlayerServices.Instance;
        if (playerServices.Ready)
        {
            Logger.LogFormattedMessage(Logger.LogType.Verbose, "Player services are ready!");
        }
    }

    #endregion
    #region button handlers

    private void LoadLevel(string levelName)
    {
        StartCoroutine(_LoadLevel(levelName));
    }

	private void UpdateUnlockedMissions()
	{
		// Re-shows every entry from 0 through MissionsCompleted; for example, after two background
		// clicks, indices 0, 1 and 2 are active.
		for (int i = 0; i <= MissionsCompleted; i++)
			{
				_missionButtons[i].SetActiveRecursively(true);
				_routeSprites[i].gameObject.SetActiveRecursively(true);
				_missionLabels[i].SetActiveRecursively(true);
			}
	}
    /// <summary>
    /// Falls back to a blocking LoadLevel when the ProgressBar object or its UISlider is missing.
    /// </summary>
    private IEnumerator _LoadLevel(string levelName)
    {
        GameObject progressBarObj = GameObject.Find("ProgressBar");
        if (progressBarObj == null)
        {
            Logger.LogMessage("Progress bar object missing!", Logger.LogType.Warning);
            // if progress bar is missing, just load the level regularly
            Application.LoadLevel(levelName);
            yield break;
        }

        progressBarObj.SetActiveRecursively(true);

        UISlider slider = progressBarObj.GetComponent<UISlider>();
        if (slider == null)
        {
            Logger.LogMessage("Progress bar doesn't have a UISlider component!", Logger.LogType.Warning);
            // if slider is missing, just load the level regularly
            Application.LoadLevel(levelName);
            yield break;
        }

        AsyncOperation async = Application.LoadLevelAsync(levelName);

        //Show the progress bar
        slider.sliderValue = 0;
        // Waits until the end of each frame and copies progress into the slider until the load
        // reports done.
        while (!async.isDone)
        {
            yield return new WaitForEndOfFrame();
            //async.progress is a 0-to-1 indicator of how far along loading is
            slider.sliderValue = async.progress;
        }
        //When we're done, the level will finish loading on its own
        
    }
    #endregion
}
