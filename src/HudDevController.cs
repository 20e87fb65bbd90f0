/*
 * Drives a development HUD. It listens to the view's button and spell events, logs most of them,
 * and steps a mirrored friendly/enemy unit selection through the faction's actor list. The pause
 * button toggles an options window attached to the HUD camera, and the window's hide event keeps
 * the toggle flag in step. Marking the controller dirty re-enables the HUD buttons and tells the
 * view to redraw.
 */
using Bridaro.Common;
using UnityEngine;
using Logger = Bridaro.Common.Logger;

public class HudDevController
{
    bool IsShowingOptions=false;
    private int _currentUnitIndex = -1;
    private bool _isDirty = true;

    /// <summary>
    /// The properties are assigned before SelectNextUnit runs, because the IsDirty setter uses View
    /// and selection reads FactionModel and Model. The first SelectNextUnit moves the index from -1
    /// to 0.
    /// </summary>
    public HudDevController(IMapModeHudView view, IMapModeHudModel model, IFactionModel fmodel)
    {
        View = view;
        Model = model;
        FactionModel = fmodel;
        IsDirty = true;

        view.AttackOrdered += OnAttackOrdered;
        view.ContextButtonPressed += OnContextButtonPressed;
        view.MoveOrdered += OnMoveOrdered;
        view.NextUnitSelected += SelectNextUnit;
        view.PauseButtonPressed += OnPauseButtonPressed;
        view.PreviousUnitSelected += SelectPreviousUnit;
        view.UndoButtonPressed += UndoButtonPressed;
        view.SpellClicked += SpellCast;

        SelectNextUnit();

        HudCamera = GameObject.Find("HudCamera").GetComponent<UICamera>();
        OptionsWindow = new OptionsWindow(HudCamera.gameObject);
        OptionsWindow.OptionsWindowHid += OnOptionsWindowHid;

    }

    private IMapModeHudModel Model { get; set; }
    private IMapModeHudView View { get; set; }

    private IFactionView PlayerFactionView { get; set; }
    private IFactionModel FactionModel { get; set; }
    
    private OptionsWindow OptionsWindow { get; set; }
    private UICamera HudCamera {get; set;}

    private void OnAttackOrdered()
    {
        Logger.LogFormattedMessage(Logger.LogType.Info, "Attack button handler");
    }

    /// <summary>
    /// Setting false only records the flag; setting true enables the four navigation buttons and
    /// marks the view dirty.
    /// </summary>
    private bool IsDirty
    {
        get {
            return _isDirty;
        }
        set {
            _isDirty = value;
            if (value) {
                View.ContextButtonEnabled = true;
                View.UndoButtonEnabled = true;
                View.NextButtonEnabled = true;
                View.PreviousButtonEnabled = true;
                View.IsDirty = true;
            }
        }
    }

    private void OnMoveOrdered()
    {
        Logger.LogFormattedMessage(Logger.LogType.Info, "Move button handler");
    }

    void OnTurnBegan(Constants.FactionType faction)
    {
        Logger.LogFormattedMessage(Logger.LogType.Info, "HUD Controller: turn began");
        IsDirty = true;
    }

    void OnPauseButtonPressed()
    {
        // The flag flips on every press; OnOptionsWindowHid resets it when the window hides
        // itself, so the next press shows the window again.
        if(IsShowingOptions)
            OptionsWindow.Hide();
        else
            OptionsWindow.Show();
        IsShowingOptions=!IsShowingOptions;
        IsDirty = true;
    }
    void SelectNextUnit()
    {
        // Selection mirrors across the list. With 7 actors, index 0 picks actor 0 as friendly and
        // actor 6 as enemy, and index 2 picks actors 2 and 4. With no actors the guard fails and
        // nothing is selected.
        if (_currentUnitIndex < FactionModel.Actors.Count - 1) {
            _currentUnitIndex ++;
            Model.EnemySelection  = FactionModel.Actors[FactionModel.Actors.Count - _currentUnitIndex - 1];
            Model.FriendlySelection = FactionModel.Actors[_currentUnitIndex];
            IsDirty = true;
        }
    }
    void SelectPreviousUnit()
    {
        // Stops at index 0, so stepping back never wraps to the end of the list.
        if (_currentUnitIndex > 0) {
            _currentUnitIndex --;
            Model.EnemySelection = FactionModel.Actors[FactionModel.Actors.Count - _currentUnitIndex - 1];
            Model.FriendlySelection = FactionModel.Actors[_currentUnitIndex];
            IsDirty = true;
        }
    }
    void SpellCast(Spell spell)
    {
        Logger.LogFormattedMessage(Logger.LogType.Info, "Casting spell: {0}", spell.Name);
    }

    void UndoButtonPressed()
    {
        Logger.LogFormattedMessage(Logger.LogType.Info, "HudDevelopmentSceneScript.UndoButtonPressed() screen size: {0}w x {1}h", Screen.width, Screen.height);

    }

    void SelectEntity(MapEntity entity)
    {
        IsDirty = true;
    }
    void OnContextButtonPressed()
    {
        Logger.LogFormattedMessage(Logger.LogType.Verbose, "CONTEXT BUTTON PRESSED");
    }

    public void OnOptionsWindowHid()
    {
        IsShowingOptions = false;
    }
}
