/*
 * Builds the mission-end panel from the UI/MissionEndPanel prefab as a child of the HudCamera
 * object, shapes it to the given faction, and routes its button clicks to callbacks the caller
 * supplies. The constructor does all setup: it stores four callbacks, finds each button, attaches
 * a JSUIEventProxy and subscribes a handler that forwards the click. The faction decides which
 * buttons stay visible and which background and text sprites are shown. Destroy removes the panel
 * the constructor created.
 */
using System;
using UnityEngine;
using System.Linq;


public class MissionEndWindow
{
    public const string HighbornWinsTextSprite = "ui_hb_wins_text";
    public const string DecayWinsTextSprite = "ui_d_wins_text";
    public const string TurnIndicatorSpriteHighborn = "ui_faction_hb_x512";
    public const string TurnIndicatorSpriteDecay = "ui_faction_d_x512";

    /// <summary>
    /// Set once by the constructor; any of them may be null, and the matching click then does
    /// nothing.
    /// </summary>
    private Action _restartAction = null;
    private Action _quitAction = null;
    private Action _loadAction = null;
    private Action _continueAction = null;

    public MissionEndWindow(
        Constants.FactionType faction,
        Action restartAction,
        Action quitAction,
        Action loadAction,
        Action continueAction)
    {
        GameObject hudCameraGameObject = GameObject.Find("HudCamera");
        GameObject messageWindowRes = Resources.Load("UI/MissionEndPanel") as GameObject;
        this.Window = NGUITools.AddChild(hudCameraGameObject, messageWindowRes);

        this._restartAction = restartAction;
        this._quitAction = quitAction;
        this._loadAction = loadAction;
        this._continueAction = continueAction;

        // Restart, Quit and Load sit under this group so one call can hide all three, while
        // Continue is found directly under the window.
        GameObject buttonBase = Bridaro.Common.Utility.FindChildObject(this.Window, "DecayButtonBase");

        this.RestartButton = Bridaro.Common.Utility.FindChildObject(buttonBase, "RestartButton");       
        this.RestartButton.AddComponent<JSUIEventProxy>().Click += new Action<GameObject>(this.RestartClick);

        this.QuitButton = Bridaro.Common.Utility.FindChildObject(buttonBase, "QuitButton");
        this.QuitButton.AddComponent<JSUIEventProxy>().Click += new Action<GameObject>(this.QuitClick);

        this.LoadButton = Bridaro.Common.Utility.FindChildObject(buttonBase, "LoadButton");
        this.LoadButton.AddComponent<JSUIEventProxy>().Click += new Action<GameObject>(this.LoadClick);

        this.ContinueButton = Bridaro.Common.Utility.FindChildObject(this.Window, "ContinueButton");
        this.ContinueButton.AddComponent<JSUIEventProxy>().Click += new Action<GameObject>(this.ContinueClick);

        // Highborne is left with only Continue; any other faction gets Restart, Quit and Load but
        // no Continue.
        if (faction == Constants.FactionType.Highborne)
        {
            buttonBase.SetActiveRecursively(false);
        }
        else
        {
            this.ContinueButton.SetActiveRecursively(false);
        }

        // Both sprite lookups search this one array by object name, and FirstOrDefault yields null
        // when a name is missing, so the assignment after it would throw.
        var allSprites = this.Window.GetComponentsInChildren<UISprite>();

        UISprite background = allSprites.FirstOrDefault(s => s.name == "Background");
        background.spriteName = faction == Constants.FactionType.Highborne ?
            TurnIndicatorSpriteHighborn : TurnIndicatorSpriteDecay;

        UISprite sprite = allSprites.FirstOrDefault(s => s.name == "TextSprite");
        sprite.spriteName = faction == Constants.FactionType.Highborne ?
            HighbornWinsTextSprite : DecayWinsTextSprite;

        //This will set correct sprite size
        sprite.MakePixelPerfect();
    }

    private GameObject Window
    {
        get;
        set;
    }

    private GameObject RestartButton
    {
        get;
        set;
    }

    private GameObject QuitButton
    {
        get;
        set;
    }

    private GameObject LoadButton
    {
        get;
        set;
    }

    private GameObject ContinueButton
    {
        get;
        set;
    }

    /// <summary>
    /// Removes the instantiated panel together with its child buttons and their proxies.
    /// </summary>
    public void Destroy()
    {
        GameObject.Destroy(this.Window);
    }

    /// <summary>
    /// Each click handler ignores the clicked GameObject and only invokes its stored callback when
    /// one was given.
    /// </summary>
    private void RestartClick(GameObject go)
    {
        if (this._restartAction != null)
            this._restartAction();
    }

    private void QuitClick(GameObject go)
    {
        if (this._quitAction != null)
            this._quitAction();
    }

    private void LoadClick(GameObject go)
    {
        if (this._loadAction != null)
            this._loadAction();
    }

    private void ContinueClick(GameObject go)
    {
        if (this._continueAction != null)
            this._continueAction();
    }
}
