using System;
using Bridaro.Common;
using UnityEngine;

/// <summary>
/// Window showing a mission's scorecard: the score, units killed and lost, buildings captured and
/// lost. Its Done button destroys the window and calls the action given when it was shown.
/// </summary>
public class ScoreWindow : MonoBehaviour
{
    private static GameObject _prefab = null;

    private Action _onClosed;

    private void SetValue(string labelName, int value)
    {
        Utility.FindChildObject(gameObject, labelName, true).GetComponent<UILabel>().text = value.ToString();
    }

    private void Show(Scorecard scorecard, Action onClosed)
    {
        _onClosed = onClosed;

        SetValue("ScoreLabel", scorecard.Score);
        SetValue("UnitsKilledLabel", scorecard.UnitsKilled);
        SetValue("UnitsLostLabel", scorecard.UnitsLost);
        SetValue("BuildingsCapturedLabel", scorecard.BuildingsCaptured);
        SetValue("BuildingsLostLabel", scorecard.BuildingsLost);

        Utility.FindChildObject(gameObject, "DoneButton", true).AddComponent<JSUIEventProxy>().Click += obj =>
        {
            AudioManager.Instance.playSound("ui/buttonpress/ui_buttonPress_04", HBAudioType.SFX);
            Destroy(gameObject);
            if (_onClosed != null)
            {
                _onClosed();
            }
        };
    }

    /// <summary>
    /// Adds a score window under root for the scorecard; onClosed is called when it is closed.
    /// </summary>
    public static void ShowScoreWindow(GameObject root, Scorecard scorecard, Action onClosed)
    {
        if (_prefab == null)
        {
            _prefab = Resources.Load("UI/Windows/ScoreWindow") as GameObject;
        }

        GameObject go = NGUITools.AddChild(root, _prefab);
        go.GetComponent<ScoreWindow>().Show(scorecard, onClosed);
    }
}
