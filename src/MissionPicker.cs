/*
 * A mission selection window that ShowMissionPicker instantiates from a prefab under the NGUI
 * root. On Start it finds one row object per mission, named after its Missions enum value. Each
 * row shows a check for won missions and a mask for locked ones, and only unlocked rows get click
 * and hover handlers. A click loads TestMapUnitsOnly if Ctrl was pressed earlier; otherwise it
 * sends the mission, or its Challenge variant while Shift Modifier is held, through PersistentData
 * and LoadingScene.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Bridaro.Common;

public class MissionPicker : MonoBehaviour
{
    /// <summary>
    /// Filled in Awake so that Start can iterate it; each name must match a row object in the
    /// prefab.
    /// </summary>
    private List<Missions> MissionRowGameObjects { get; set; }

    private bool _ctrlDown;

    private readonly Color HoverColor = new Color(0f, 0f, 255f, 30 / 255f);

    private readonly Color NormalColor = new Color(0f, 0f, 0f, 0f);

    private readonly Color DisabledColor = new Color(0f, 0f, 0f, 50 / 255f);

    private void Awake()
    {
        MissionRowGameObjects =
            new List<Missions>()
            {
                Missions.C01M01,
                Missions.C01M02,
                Missions.C01M03,
                Missions.C01M04,
                Missions.C01M05,
                Missions.C01M06,
                Missions.C01M07,
                Missions.C01M08
            };
    }

    private void Start()
    {
        foreach (var mission in MissionRowGameObjects.Select(m => m.ToString()))
        {
            GameObject missionObj = GameObject.Find(mission);

            UISlicedSprite background = missionObj.FindChildObject("Background").GetComponent<UISlicedSprite>();
            UISlicedSprite mask = missionObj.GetComponentsInChildren<UISlicedSprite>().FirstOrDefault(s => s.name == "Mask");
            UISprite winSprite = missionObj.GetComponentsInChildren<UISprite>().FirstOrDefault(s => s.name == "Check");

            JSUIEventProxy proxy = missionObj.AddComponent<JSUIEventProxy>();

            if (HighbornGameOptions.CurrentOptions.MissionUnlocks[mission])
            {
                string missionToLoad = mission;
                // Locked rows get no handlers, so clicking them does nothing.
                proxy.Click += (obj) =>
                {
					// _ctrlDown is only ever set and never cleared, so after one Ctrl press every
					// click in this window opens the test map.
					if (_ctrlDown) {
						Application.LoadLevel("TestMapUnitsOnly");
						return;
					}
						
                    MapPickerFlags.UseChallengeMap = Input.GetButton("Shift Modifier");

                    PersistentData persistedData = GameObject.Find("PersistentData").GetComponent<PersistentData>();
                    if (persistedData != null)
                    {
                        // For example, C01M03 becomes C01M03Challenge while Shift Modifier is
                        // held.
                        persistedData.LevelToLoad = MapPickerFlags.UseChallengeMap ? missionToLoad + "Challenge" : missionToLoad;
                        Application.LoadLevel("LoadingScene");
                    }
                    else
                    {
                        Application.LoadLevel(missionToLoad);
                    }
                };

                proxy.Hover += (obj, isOver) =>
                {
                    background.color = isOver ? HoverColor : NormalColor;
                };

                mask.enabled = false;
            }
            else
            {
                mask.enabled = true;
            }

            // The check shows for won missions whether or not the row is locked.
            winSprite.enabled = HighbornGameOptions.CurrentOptions.MissionWins[mission];
        }

        GameObject btnClose = gameObject.FindChildObject("CloseButton", true);
        btnClose.AddComponent<JSUIEventProxy>().Click += (obj) =>
        {
            // Destroys the whole picker window, not just the button.
            Destroy(gameObject);
        };
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl))
		{
			_ctrlDown = true;
		}
    }

    #region static methods

    /// <summary>
    /// Cached after the first Resources.Load, so later openings reuse it.
    /// </summary>
    private static GameObject _prefab = null;
    public static void ShowMissionPicker(GameObject nguiRoot)
    {
        if (_prefab == null)
        {
            _prefab = Resources.Load("UI/MissionPicker") as GameObject;
        }

        GameObject gObj = NGUITools.AddChild(nguiRoot, _prefab);

        Logger.Spam("MissionPicker.ShowMissionPicker() compiler warning hack {0}", gObj.name);

    }
    #endregion
}
