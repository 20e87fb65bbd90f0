/*
 * Connects the map HUD view, the player's faction view and the HUD model, turning clicks and
 * button presses into selection changes, unit movement, spell casting and turn ending. The
 * constructor subscribes handlers to the view, the faction view, the model and several singletons,
 * so after construction all behaviour is driven by those events. Selection state lives in
 * Model.FriendlySelection and Model.EnemySelection and passes through SelectEntity, which also
 * draws range sprites. Spell targeting is a small state machine: SpellCast stores _spellToCast and
 * switches the faction view into SpellAOESelection, hover updates record _lastCell, a left click
 * casts, and OnSpellFinished or OnCancelSpellcast restores the state saved in
 * _stateBeforeSpellcast. Setting IsDirty to true pushes turn-dependent button states to the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Bridaro.Common;

/// <summary>
/// Glue class that ties the passive <c>MapModeHudView</c> to its <c>IMapModeHudModel</c>.
/// </summary>
public class MapModeHudController : IDisposable
{
    /// <summary>
    /// Needs a scene GameObject named "HudCamera" with a UICamera component. GameObject.Find
    /// returns null when there is none, so GetComponent would then throw and construction would
    /// fail.
    /// </summary>
    public MapModeHudController(IMapModeHudModel model, MapModeHudView view, IFactionModel factionModel, IFactionView playerFactionView)
    {

        this.View                    = view;
        this.Model                   = model;
        this.PlayerFactionView       = playerFactionView;
        this.FactionModel            = factionModel;

        // CurrentFaction still holds its default value here, so the IsDirty assignment below
        // recomputes ContextButtonEnabled from that default and replaces this value.
        this.View.ContextButtonEnabled      = true;
        // The IsDirty setter reads View, Model and FactionModel, so it must run after the
        // assignments above.
        this.IsDirty                        = true;

        this.PlayerFactionView = playerFactionView;

        view.AttackOrdered          += OnAttackOrdered;
        view.ContextButtonPressed   += OnContextButtonPressed;
        view.MoveOrdered            += OnMoveOrdered;
        view.NextUnitSelected       += SelectNextUnit;
        view.PauseButtonPressed     += OnPauseButtonPressed;
        view.PreviousUnitSelected   += SelectPreviousUnit;
        view.UndoButtonPressed      += UndoButtonPressed;
        view.IsCellInteresting      += OnInterestingnessChecked;
        view.ActorFriendlinessHandler += IsActorFriendly;
        view.SpellClicked           += SpellCast;

        PlayerFactionView.CellLeftClicked_OurTurn               += OnCellLeftClicked_OurTurn;
        PlayerFactionView.CellLeftClicked_ShowingMoveRange      += OnCellLeftClicked_ShowingMoveRange;
        PlayerFactionView.CellLeftClicked_SpellAOESelection     += OnCellLeftClicked_SpellAOESelection;
        PlayerFactionView.SpellAOESelectionEntered              += OnSpellAOESelectionEntered;
        PlayerFactionView.SpellAOESelectionUpdated              += OnSpellAOESelectionUpdated;
        PlayerFactionView.CellRightClicked_ShowingMoveRange     += OnCellRightClicked_ShowingMoveRange;
        PlayerFactionView.CellRightClicked_SpellAOESelection    += OnCancelSpellcast;
        PlayerFactionView.CellHovered                           += OnCellHovered;
        PlayerFactionView.CellQueried                           += OnCellQueried;
        PlayerFactionView.OurTurnEntered                        += OnOurTurnEntered;
        
        model.ActorAdded                += OnActorAdded;
        model.CheckForestLanding        += OnCheckForestLanding;
        model.EnemySelectionChanged     += OnEnemySelectionChanged;
        model.FriendlySelectionChanged  += OnFriendlySelectionChanged;
        model.POISpellsChanged += this.OnPOISpellsChanged;

        HudCamera                       = GameObject.Find("HudCamera").GetComponent<UICamera>();
        this.OptionsWindow = new OptionsWindow(HudCamera.gameObject);
        this.OptionsWindow.OptionsWindowHid += this.OnOptionsWindowHid;
        // The static event is checked by handler method name so that building several controllers
        // does not stack handlers. Because the test goes only by name, a handler from any earlier
        // instance keeps this instance from subscribing.
        if (EventManager.DebugSquaresToggleEvent == null
            || EventManager.DebugSquaresToggleEvent.GetInvocationList().Select(d => d.Method.Name).Contains("OnDebugSquaresToggleEvent") == false)
        {
            EventManager.DebugSquaresToggleEvent += this.OnDebugSquaresToggleEvent;
        }
        
        // Handlers on the SpellCastController singleton; these two are the ones Dispose detaches.
        SpellCastController.Instance.SpellCastStarted += this.SpellCastStartedHandler;
        SpellCastController.Instance.SpellCastFinished += this.SpellCastFinishedHandler;
        // ======================  P R O D   S E C T I O N  ==========================
        this.View.RangeSpritesCleared += this.OnRangeSpritesCleared;
        // After combat, OnCombatEnded re-runs SelectEntity so the selected unit's range sprites
        // are drawn again.
        CombatManager.Instance.CombatEnded += this.OnCombatEnded;
        // ==========================================================================
    }

    /// <summary>
    /// Explicit interface implementation, so it can be called only through an IDisposable
    /// reference. It removes this instance's handlers from the SpellCastController singleton.
    /// </summary>
    void IDisposable.Dispose()
    {
        SpellCastController.Instance.SpellCastStarted -= this.SpellCastStartedHandler;
        SpellCastController.Instance.SpellCastFinished -= this.SpellCastFinishedHandler;
    }

    #region Model & Associated Properties
    private IMapModeHudModel Model { get; set; }
    private MapModeHudView View { get; set; }
    private IFactionModel FactionModel { get; set; }
    /// <summary>
    ///  the faction which the model is given
    /// </summary>
    private IFactionView PlayerFactionView { get; set; }
    private OptionsWindow OptionsWindow { get; set; }
    private UICamera HudCamera { get; set; }
    #endregion

    /// <summary>
    /// Starts true so the first frame refreshes the view.
    /// </summary>
    private bool _isDirty = true;

    /// <summary>
    /// Indicates if we need to update the view during the frame.
    /// </summary>
    private bool IsDirty
    {
        get { return _isDirty; }
        // Assigning true flags the view dirty and recomputes button states; assigning false only
        // stores the flag. Next is disabled when the selection is the last entry of
        // FactionModel.Actors and Previous when it is the first, whether or not that entry is
        // displayable. For example, with actors [A, B] and B selected on the Highborn turn, Next
        // is off and Previous is on.
        set
        {
            _isDirty = value;

            if (value)
            {
                View.IsDirty                    = true;
                View.ContextButtonEnabled       = CurrentFaction == Constants.FactionType.Highborn;
                View.UndoButtonEnabled          = CurrentFaction == Constants.FactionType.Highborn;
                View.NextButtonEnabled          = CurrentFaction == Constants.FactionType.Highborn && Model.FriendlySelection != FactionModel.Actors.LastOrDefault();
                View.PreviousButtonEnabled      = CurrentFaction == Constants.FactionType.Highborn && Model.FriendlySelection != FactionModel.Actors.FirstOrDefault();
            }
        }
    }

    /// <summary>
    /// Whether or not an actor can be displayed.
    /// </summary>
    /// <param name="actor"></param>
    /// <returns></returns>
    bool CanDisplay(Actor actor)
    {
        // Used by the unit-cycling loops to skip PoiDefender units and inactive actors.
        return actor.Type != Constants.UnitType.PoiDefender &&
               actor.IsActive;
    }

    /// <summary>
    /// Event handler for <c>MapModeHudView.NextUnitSelected</c>.
    /// </summary>
    private void SelectNextUnit()
    {
        MapEntity unitToSelect = null;
        if (Model.FriendlySelection == null)
        {
            // With nothing selected, the first actor that is not a PoiDefender and is active
            // becomes the next unit.
            unitToSelect = this.FactionModel.Actors.Where(a => a.Type != Constants.UnitType.PoiDefender)
                                                   .Where(a2 => a2.IsActive)
                                                   .FirstOrDefault();
        }
        else
        {
            // IndexOf returns -1 when the selection is not in the list or is not an Actor, so the
            // walk then starts at index 0.
            int i = FactionModel.Actors.IndexOf(Model.FriendlySelection as Actor);
            Actor unitCandidate = null;
            // Walks forward and skips undisplayable actors, wrapping to the first displayable one
            // past the end. Example: with [A, B inactive, C] and A selected, i=1 skips B and i=2
            // picks C; with C selected, i=3 wraps to A.
            while (unitCandidate == null)
            {
                if (++i > FactionModel.Actors.Count - 1)
                {
                    unitCandidate = this.FactionModel.Actors.Where(a => a.Type != Constants.UnitType.PoiDefender)
                                                            .Where(a2 => a2.IsActive)
                                                            .FirstOrDefault();
                    // The wrap can still give null when no actor is displayable, and the loop
                    // condition would then never end, so the loop is left here.
                    break;
                }
                if (!CanDisplay(FactionModel.Actors[i]))
                {
                    continue;
                }
                else
                {
                    unitCandidate = FactionModel.Actors[i];
                }
            }
            // A null result reaches SelectEntity(null) below, which clears both selections.
            unitToSelect = unitCandidate;
        }

        // start pan action to actor 
        MapManager.instance.PanToActor(unitToSelect as Actor);

        SelectEntity(unitToSelect as Actor);
    }

    /// <summary>
    /// Event handler for <c>MapModeHudView.PreviousUnitSelected</c>.
    /// </summary>
    private void SelectPreviousUnit()
    {
        MapEntity unitToSelect = null;
        if (Model.FriendlySelection == null)
        {
            // With nothing selected, this takes the last list entry directly, without the
            // PoiDefender and IsActive filter used elsewhere.
            unitToSelect = FactionModel.Actors.LastOrDefault();
        }
        else
        {
            int i = FactionModel.Actors.IndexOf(Model.FriendlySelection as Actor);
            Actor unitCandidate = null;
            while (unitCandidate == null)
            {
                // Mirrors SelectNextUnit, walking backwards and wrapping to the last displayable
                // actor once it passes index 0.
                if (--i < 0)
                {
                    unitCandidate = this.FactionModel.Actors.Where(a => a.Type != Constants.UnitType.PoiDefender)
                                                            .Where(a2 => a2.IsActive)
                                                            .LastOrDefault();
                    break;
                }
                if (!CanDisplay(FactionModel.Actors[i]))
                {
                    continue;
                }
                else
                {
                    unitCandidate = FactionModel.Actors[i];
                }
            }
            unitToSelect = unitCandidate;
        }

        // start pan action to actor 
        MapManager.instance.PanToActor(unitToSelect as Actor);
        
        SelectEntity(unitToSelect as Actor);
    }


    private void OnContextButtonPressed()
    {
        // The turn ends only while MapManager reports the player's faction as the current one.
        if (MapManager.instance.CurrentFaction == MapManager.instance.PlayerFaction)
        {
            OnTurnEnded();
        }
    }


    /// <summary>
    /// Set by BeginTurn. It drives the button states in the IsDirty setter and the move-range
    /// colouring in SelectEntity.
    /// </summary>
    private Constants.FactionType CurrentFaction { get; set; }

    /// <summary>
    /// The explicit button values are overwritten at once by the IsDirty setter, which runs after
    /// CurrentFaction is updated. For example, a Highborn turn with no selection and a non-empty
    /// actor list ends with Undo, Next and Previous all enabled.
    /// </summary>
    public void BeginTurn(Constants.FactionType faction)
    {
        View.UndoButtonEnabled      = false;
        View.NextButtonEnabled      = true;
        View.PreviousButtonEnabled  = false;
        CurrentFaction              = faction;

        IsDirty     = true;
    }

    /// <summary>
    /// Event handler for <c>Model.FriendlySelectionChanged</c>.
    /// </summary>
    /// <param name="selection">The model's new selection.</param>
    private void OnFriendlySelectionChanged(MapEntity selection)
    {
        IsDirty = true;

        var actor = selection as Actor;
        // Attack range is only drawn for an actor that still has action points.
        if (actor != null && actor.ActionPointsRemaining > 0)
        {
            View.ShowAttackRange(actor);
        }
    }

    /// <summary>
    /// Event handler for <c>Model.EnemySelectionChanged</c>
    /// </summary>
    /// <param name="selection"></param>
    private void OnEnemySelectionChanged(MapEntity selection)
    {
        IsDirty = true;
    }

    /// <summary>
    /// Event handler for <c>MapModeHudView.UndoButtonPressed</c>.
    /// </summary>
    private void UndoButtonPressed()
    {
        // Undoing is delegated entirely to the UndoManager singleton.
        Logger.LogMessage("Undo button pressed.", Logger.LogType.Serialization);
        UndoManager.Instance.Undo();
    }

    /// <summary>
    /// Event handler for <c>MapModeHudView.PauseButtonPressed</c>
    /// </summary>
    private void OnPauseButtonPressed()
    {
        // Toggles the options window. While it is shown, only the Escape hotkey stays active.
        if (IsShowingOptions)
        {
            OptionsWindow.Hide();
            IsShowingOptions = false;
        }
        else
        {
            OptionsWindow.Show();
            IsShowingOptions = true;
        }
        View.AreHotkeysOtherThanEscapeAllowed = !IsShowingOptions;
    }

    /// <summary>
    /// Leaves IsShowingOptions unchanged; OnOptionsWindowHid clears that flag when the window
    /// reports it has hidden.
    /// </summary>
    public void HideOptionsScreen()
    {
        OptionsWindow.Hide();
        View.AreHotkeysOtherThanEscapeAllowed = true;
    }

    public void ShowScoreWindow(Scorecard score, Action callback)
    {
        ScoreWindow.ShowScoreWindow(HudCamera.gameObject, score, callback);
    }

    /// <summary>
    /// Event handler for <c>MapModeHudView.SpellClicked</c>
    /// </summary>
    /// <param name="spell"></param>
    private void SpellCast(Spell spell)
    {
        // A spell can only start from the OurTurn or ShowingMoveRange state; in any other state
        // only the dirty flag is set.
        if (PlayerFactionView.CurrentState == LocalFactionState.OurTurn || PlayerFactionView.CurrentState == LocalFactionState.ShowingMoveRange)
        {
            _spellToCast = spell;
            // _spellToCast is already replaced when the spell is on cooldown, and this return also
            // skips the IsDirty refresh at the end.
            if (_spellToCast.CooldownTimeRemaining > 0) { return; }

            // Non-instant AOE spells are checked first and enter cell selection with an indicator
            // sized to the spell radius.
            if (_spellToCast is AOESpell && !((AOESpell)_spellToCast).IsInstant)
            {
                PlayerFactionView.SetupSpellAOEIndicator(((AOESpell)_spellToCast).Radius);
                PlayerFactionView.CurrentState = LocalFactionState.SpellAOESelection;
            }
            else if ((_spellToCast is InstantSpell || (_spellToCast is AOESpell && ((AOESpell)_spellToCast).IsInstant))
                     && Model.FriendlySelection != null)
            {
                // Instant spells need a friendly selection and are cast on the caster's own cell.
                // WaitingForAction holds until OnSpellFinished restores the saved state.
                PlayerFactionView.CurrentState = LocalFactionState.WaitingForAction;
                _spellToCast.Cast(Model.FriendlySelection, Model.FriendlySelection.CellPosition, OnSpellFinished);
            }
            else if (_spellToCast is TargetedSpell)
            {
                // Targeted spells reuse the AOE selection state with a zero-radius indicator.
                PlayerFactionView.SetupSpellAOEIndicator(0);
                PlayerFactionView.CurrentState = LocalFactionState.SpellAOESelection;
            }
        }
        IsDirty = true;
    }

    private void OnAttackOrdered()
    {
        IsDirty = true;
        Logger.LogFormattedMessage(Logger.LogType.Info, "MapModeHudController.OnAttackOrdered() no attack order mapped yet");
    }

    private void OnMoveOrdered()
    {
        IsDirty = true;
        Logger.LogFormattedMessage(Logger.LogType.Info, "MapModeHudController.OnMoveOrdered() no move order mapped yet");
    }

    private void OnTurnEnded()
    {
        // Order: dirty refresh, deselect, clear range sprites, then hand the turn to MapManager.
        IsDirty = true;

        SelectEntity(null);
        View.ClearRangeSprites();
        MapManager.instance.EndTurn();
    }

    
    // ======================  P R O D   S E C T I O N  ==========================
    /// <summary>
    /// OnCombatEnded, ensure the correct unit is selected
    /// </summary>
    private void OnCombatEnded()
    {
        // Reselecting an entity that is already selected skips the selection block in SelectEntity
        // but still redraws ranges when MoveRangeSquareOwner was reset by a sprite clear.
        if (MapManager.instance.CurrentFaction.FactionType == Constants.FactionType.Highborn
            && Model.FriendlySelection != null 
            && Model.FriendlySelection.IsActive)
        {
            this.SelectEntity(Model.FriendlySelection);
        }
    }
    // ==============================================================================

    /// <summary>
    /// Selects an entity on the map. This can be done programmatically or by clicking on a visible MapEntity.
    /// </summary>
    /// <param name="entity">Entity to select. Pass <c>null</c> to deselect a selection.</param>
    private void SelectEntity(MapEntity entity)
    {
        // Deselection notifies both selected entities before clearing the slots. It does not touch
        // IsDirty or the range sprites.
        if (entity == null)
        {
            if (Model.FriendlySelection != null) { Model.FriendlySelection.OnDeselected(); }
            if (Model.EnemySelection    != null) { Model.EnemySelection.OnDeselected();    }
            Model.FriendlySelection = null;
            Model.EnemySelection    = null;

            return;
        }

        // Highborn entities use the friendly slot and every other faction uses the enemy slot, so
        // "already selected" is checked against the matching slot.
        bool isAlreadySelected = (entity.FactionType == Constants.FactionType.Highborn && entity == Model.FriendlySelection) ||
                                 (entity.FactionType != Constants.FactionType.Highborn && entity == Model.EnemySelection);

        if (!isAlreadySelected)
        {
            IsDirty = true;

            // Sprites are kept when a Neutral or None entity is picked while a friendly is
            // selected. For example, clicking a neutral point of interest keeps the actor's ranges
            // and adds its support range.
            if (Model.FriendlySelection == null ||
                (entity != null && entity.FactionType != Constants.FactionType.Neutral && entity.FactionType != Constants.FactionType.None))
            {
                View.ClearRangeSprites();
            }

            // Recorded on every new selection, so a later spell cast or cancel returns to the
            // state the view was in at that moment.
            _stateBeforeSpellcast = PlayerFactionView.CurrentState;

            if (entity.FactionType == Constants.FactionType.Highborn)
            {
                if (Model.FriendlySelection != entity)
                {
                    if (Model.FriendlySelection != null) { Model.FriendlySelection.OnDeselected(); }
                    Model.FriendlySelection = entity;
                }
            }
            else
            {
                if (Model.EnemySelection != entity)
                {
                    if (Model.EnemySelection != null) { Model.EnemySelection.OnDeselected(); }
                    Model.EnemySelection = entity;
                }
            }

            // OnSelected fires only for a newly selected entity, never again for the current one.
            entity.OnSelected();
        }

        var newActor = entity as Actor;
        if (newActor != null)
        {
            // Ranges are redrawn only when a different actor owns the drawn squares.
            // OnRangeSpritesCleared resets the owner so the next selection draws them again.
            if (MoveRangeSquareOwner != newActor)
            {
                View.ShowMoveRange(newActor, CurrentFaction);
                if (newActor.ActionPointsRemaining > 0)
                {
                    View.ShowAttackRange(newActor);
                }
                MoveRangeSquareOwner = newActor;
            }
        }
        else
        {
            var poi = entity as PointOfInterest;
            if (poi != null)
            {
                View.ShowSupportRange(poi);
            }
        }
    }

    /// <summary>
    /// Actor whose move range is currently drawn; null after the view reports its range sprites
    /// were cleared.
    /// </summary>
    private Actor MoveRangeSquareOwner { get; set; }
    private void OnRangeSpritesCleared()
    {
        MoveRangeSquareOwner = null;
    }

    /// <summary>
    /// A _forest value of -1 means the cell is not in a forest. The check fires when the forest id
    /// changes between cells, or when an actor is placed with no old cell onto a forest cell.
    /// Moving from forest 2 to a plain cell runs CheckForest but does not report an entry.
    /// </summary>
    private void OnCheckForestLanding(Actor actor, Map.Cell oldCell, Map.Cell newCell)
    {
        if (
                (newCell != null && oldCell != null && oldCell._forest != newCell._forest) ||
                (oldCell == null && newCell._forest != -1)
            )
        {
            CheckForest(actor);
            if (newCell._forest != -1)
            {
                Model.OnActorEnteredForest(actor, newCell, newCell._forest);
            }
        }
    }

    /// <summary>
    /// Callback for Controller.Move. It redraws the selected actor's ranges at its new cell and
    /// returns the view to ShowingMoveRange.
    /// </summary>
    private void OnActorMoveFinished()
    {
        View.ClearRangeSprites();
        IsDirty = true;
        View.ShowMoveRange(Model.FriendlySelection as Actor, CurrentFaction);
        View.ShowAttackRange(Model.FriendlySelection as Actor);
        PlayerFactionView.CurrentState = LocalFactionState.ShowingMoveRange;
    }

    private void OnCellLeftClicked_OurTurn(Map.Cell cell)
    {
        var actor = cell.Entity as Actor;
        // Non-actor entities are always selectable, but actors only when the player's faction sees
        // them; a click on anything else deselects.
        if (cell.Entity != null && (actor == null || Model.PlayerFaction.VisibilityOf(actor) == Constants.VisibleStates.Visible))
        {
            SelectEntity(cell.Entity);
            PlayerFactionView.CurrentState = LocalFactionState.ShowingMoveRange;
        }
        else
        {
            SelectEntity(null);
        }
    }

    private void OnCellLeftClicked_ShowingMoveRange(Map.Cell cell)
    {
        // A click on an empty or unseen cell leaves move-range mode; otherwise the clicked entity
        // is selected.
        if (cell.Entity == null || Model.PlayerFaction.VisibilityOf(cell.Entity) != Constants.VisibleStates.Visible)
        {
            PlayerFactionView.CurrentState = LocalFactionState.OurTurn;
            View.ClearRangeSprites();
            SelectEntity(null);
        }
        else
        {
            SelectEntity(cell.Entity);
        }
    }

    private void OnCellLeftClicked_SpellAOESelection(Map.Cell cell)
    {
        // _lastCell is null until the first hover update after entering selection, so a click
        // before any hover does nothing.
        if (_lastCell == null || Model.FriendlySelection == null)
        {
            return;
        }

        int range = _spellToCast.Range;
        if (_spellToCast is CombatSpell)
        {
            // Combat spells use the caster's MaxAttackRange instead of the spell's own range.
            range = (Model.FriendlySelection as Actor).MaxAttackRange;
        }

        // Distance is measured from the last hovered cell, not from the clicked cell. For example,
        // with range 3 and distance 4 the out-of-range text appears even if the target is valid.
        int distance = Map.instance.Distance(_lastCell, Model.FriendlySelection.CellPosition);
        bool hasValidTarget = SpellHasValidTarget(cell);

        if (distance <= range && hasValidTarget)
        {
            // The caster is taken from MapManager's friendly selection, while range and target
            // checks use the model's selection.
            _spellToCast.Cast(MapManager.instance.FriendlySelection, cell, OnSpellFinished);
            PlayerFactionView.CurrentState = LocalFactionState.WaitingForAction;
        }
        else if (distance > range)
        {
            // Out of range is reported before an invalid target when both apply.
            View.FloatSomeText(StringTable.GetString("UI.OUT_OF_RANGE"));
        }
        else if (!hasValidTarget)
        {
            View.FloatSomeText(StringTable.GetString("UI.NO_VALID_TARGET"));
        }
    }

    private void OnSpellFinished()
    {
        // Returns the faction view to the state saved before the spell began.
        PlayerFactionView.CurrentState = _stateBeforeSpellcast;
        IsDirty = true;
    }

    private void OnSpellAOESelectionEntered(LocalFactionState previousState)
    {
        // Saves the state to return to and clears _lastCell, so a click is ignored until a hover
        // update has recorded a cell.
        _stateBeforeSpellcast = previousState;

        _lastCell = null;
    }

    /// <summary>
    /// Checks to see if an AOE spell targeting <paramref name="cell"/> would have any valid targets.
    /// Non-AOE spells always return <c>true</c>.
    /// </summary>
    /// <param name="cell">The cell the user is pointing to.</param>
    /// <returns><c>true</c> if the spell would hit at least one MapEntity.</returns>
    private bool SpellHasValidTarget(Map.Cell cell)
    {
        // Non-AOE spells that are not enemy-targeted combat spells keep the default of true.
        bool hasValidTarget = true;

        AOESpell asAoe = _spellToCast as AOESpell;
        if (asAoe != null)
        {
            hasValidTarget = false;

            // Sets Caster and Cell on the spell instance itself before counting affected entities,
            // so this check changes the spell's state.
            asAoe.Caster = Model.FriendlySelection;
            asAoe.Cell = cell;
            hasValidTarget = (asAoe.GetAffectedEntities().Count > 0);
        }

        CombatSpell asCombat = _spellToCast as CombatSpell;
        // Enemy-targeted combat spells replace any AOE result: they are valid only when the cell
        // holds a Decay entity.
        if (asCombat != null && asCombat.IntendedTarget == Spell.TargetType.Enemy)
        {
            hasValidTarget = false;
            if (cell.Entity != null && cell.Entity.FactionType == Constants.FactionType.Decay)
            {
                hasValidTarget = true;
            }
        }

        return hasValidTarget;
    }

    private void OnSpellAOESelectionUpdated()
    {
        Map.Cell cell = MapManager.instance.CursorToCellPosition();
        Vector3 pos = MapManager.instance.CursorToWorldPosition();

        if (cell != null)
        {
            // Hover uses GetRange, while the click handler uses Range or MaxAttackRange.
            int range = _spellToCast.GetRange(Model.FriendlySelection);

            Map.Cell selectedCell = cell;
            // Without a friendly selection, distance is measured from the hovered cell to itself,
            // which gives 0.
            if (Model.FriendlySelection != null)
            {
                selectedCell = Model.FriendlySelection.CellPosition;
            }

            int distance = Map.instance.Distance(cell, selectedCell);
            PlayerFactionView.IsSpellInRange = distance <= range && SpellHasValidTarget(cell);

            // Recorded for the click handler's distance check.
            _lastCell = cell;
        }

        // The indicator follows the cursor even when it is over no cell, lifted one unit above the
        // world position.
        PlayerFactionView.UpdateSpellAOEIndicator(pos + Vector3.up);
    }

    /// <summary>
    /// Event handler for <c>PlayerFactionView.CellRightClicked_ShowingMoveRange</c>.
    /// Right-clicking while showing movement options interacts with the clicked entity or moves the selected actor there, but only when an actor is selected.
    /// </summary>
    /// <param name="cell"></param>
    private void OnCellRightClicked_ShowingMoveRange(Map.Cell cell)
    {
        var currentSelection = Model.FriendlySelection as Actor;
        // Right clicks are ignored without a selected actor or while the combat view is open.
        if (currentSelection != null && !MapManager.instance.InCombatView)
        {
            // The same visibility rule as in OnInterestingnessChecked: any entity that is not an
            // actor, or a visible actor.
            bool isCellInteresting = cell.Entity != null && (cell.Actor == null || PlayerFactionView.Faction.VisibilityOf(cell.Actor) == Constants.VisibleStates.Visible);
            if (isCellInteresting)
            {
                // An entity of another faction becomes the enemy selection directly, without
                // OnSelected or the range drawing in SelectEntity.
                if (cell.Entity.FactionType != this.CurrentFaction)
                {
                    this.Model.EnemySelection = cell.Entity;
                }
                if (currentSelection.CanInteractWith(cell.Entity))
                {
                    currentSelection.Interact(cell.Entity);
                    // Interacting may clear the friendly selection, and the view state then falls
                    // back to OurTurn.
                    if (Model.FriendlySelection == null)
                    {
                        PlayerFactionView.CurrentState = LocalFactionState.OurTurn;
                    }
                    else
                    {
                        PlayerFactionView.CurrentState = LocalFactionState.ShowingMoveRange;
                    }
                }
            }
            else
            {
                List<Map.Cell> path = Map.instance.pathfinder.FindPath(currentSelection.Controller, currentSelection.CellPosition, cell, true);
                // The move is made only if the path reaches exactly the clicked cell; partial
                // paths are ignored.
                if (path != null && path.Last() == cell)
                {
                    currentSelection.Controller.Move(path, OnActorMoveFinished);
                    PlayerFactionView.CurrentState = LocalFactionState.WaitingForAction;
                }
            }
        }
    }

    /// <summary>
    /// Event handler for <c>PlayerFactionView.CellHovered</c>.
    /// </summary>
    /// <param name="cell"></param>
    private void OnCellHovered(Map.Cell cell)
    {
    }

    /// <summary>
    /// Event handler for <c>PlayerFactionView.CellQueried</c>.
    /// </summary>
    /// <param name="cell"></param>
    private void OnCellQueried(Map.Cell cell)
    {
    }

    private void OnActorAdded(Actor actor)
    {
        // An actor added inside a forest triggers a full forest recompute.
        if (actor.CellPosition._forest > -1)
        {
            CheckForest(actor);
        }
    }

    /// <summary>
    /// Rebuilds Model.Forests from scratch: a forest flag is true only while an active,
    /// non-PoiDefender player actor stands in it. Then both factions refresh forest visibility, the
    /// view updates its fades, and newly visible enemies are reported.
    /// </summary>
    private void CheckForest(Actor trigger)
    {
        // turn everything off
        for (int i = 0; i < Model.Forests.Count; ++i)
        {
            Model.Forests[i] = false;
        }

        // find out where highborn are
        foreach (Actor unit in Model.PlayerFaction.Actors)
        {
            if (!unit.IsActive || unit.Type == Constants.UnitType.PoiDefender)
            {
                continue;
            }
            if (unit.CellPosition._forest > -1)
            {
                // The forest id indexes Model.Forests directly, so every id must be below
                // Forests.Count.
                Model.Forests[unit.CellPosition._forest] = true;
            }
        }

        // update the visibility
        Model.PlayerFaction.UpdateForestVisibility();
        Model.EnemyFaction.UpdateForestVisibility();

        View.SetForestFades();
        UpdateVisibilityForThePlayer(trigger);
    }

    private void UpdateVisibilityForThePlayer(Actor trigger)
    {
        // tell the world what the player adjusted
        foreach (Actor enemy in Model.EnemyFaction.Actors)
        {
            // The previous state is compared with the recomputed one to spot enemies that have
            // just become visible.
            bool was = enemy.VisibleState == Constants.VisibleStates.Visible;
            enemy.VisibleState = Model.PlayerFaction.VisibilityOf(enemy);

            // if enemy was not visible but is now, the unit has been revealed
            if (!was && enemy.VisibleState == Constants.VisibleStates.Visible)
            {
                // Reports the reveal together with the actor whose movement caused it.
                MapManager.instance.OnUnitRevealed(enemy, trigger);
            }
        }
    }

    private void OnCancelSpellcast()
    {
        // Right-click cancel during AOE selection restores the state saved before casting.
        PlayerFactionView.CurrentState = _stateBeforeSpellcast;
        IsDirty = true;
    }

    private void OnOurTurnEntered()
    {
    }

    private void ResetSelections()
    {
        // Clears both slots without calling OnDeselected, unlike SelectEntity(null).
        Model.EnemySelection = null;
        Model.FriendlySelection = null;
        IsDirty = true;
    }

    /// <summary>
    /// Called by the view for hover feedback. A cell is interesting only when an actor is selected
    /// and can interact with a visible entity there.
    /// </summary>
    private bool OnInterestingnessChecked(Map.Cell cell)
    {
        var currentSelection = Model.FriendlySelection as Actor;
        if (currentSelection == null)
        {
            return false;
        }

        PointOfInterest poi = cell.Entity as PointOfInterest;
        if (poi != null)
        {
            // Blockers, drawbridges and firespouts are never interesting, whatever the selection.
            if (poi.Type == Constants.PoiType.Blocker || poi.Type == Constants.PoiType.Drawbridge || poi.Type == Constants.PoiType.Firespout)
            {
                return false;
            }
        }

        var isCellInteresting = cell.Entity != null && (cell.Actor == null || MapManager.instance.PlayerFaction.VisibilityOf(cell.Actor) == Constants.VisibleStates.Visible);
        return isCellInteresting && currentSelection.CanInteractWith(cell.Entity);
    }

    private bool IsActorFriendly(Actor actor)
    {
        // Friendliness means membership in this controller's FactionModel actor list.
        return FactionModel.Actors.Contains(actor);
    }

    public void OnPOISpellsChanged()
    {
        IsDirty = true;
    }

    public void OnOptionsWindowHid()
    {
        // Clears the flag and re-enables hotkeys whenever the options window reports it has
        // hidden.
        IsShowingOptions = false;
        View.AreHotkeysOtherThanEscapeAllowed = true;
    }

    #region Old fields
    private bool IsShowingOptions;
    private Map.Cell _lastCell;
    private Spell _spellToCast;
    private LocalFactionState _stateBeforeSpellcast;
    #endregion

    #region DEBUG
    public bool IsGridSquareDebugEnabled { get; private set; }

    private void OnDebugSquaresToggleEvent(bool toggledOn)
    {
        // Stores the toggle and shows or hides the view's grid debug squares to match.
        Logger.Spam("MapModeHudController.OnDebugSquaresToggleEvent() toggled {0}", toggledOn ? "ON" : "OFF");
        this.IsGridSquareDebugEnabled = toggledOn;
        if (this.IsGridSquareDebugEnabled)
        {
            this.View.ShowGridDebugSquares();
        }
        else
        {
            this.View.HideGridDebugSquares();
        }
    }
    private void SpellCastStartedHandler(Spell spell)
    {
        Logger.Spam("MapModeHudController.SpellCastStartedHandler({0}) started", spell.Name);
        // The flag tells the view whether the caster is Highborn; spell.Caster must be set when
        // the cast starts.
        this.View.ShowCastedSpellInfo(spell, spell.Caster.FactionType == Constants.FactionType.Highborn);
    }
    private void SpellCastFinishedHandler(Spell spell)
    {
        // Only logs; nothing in the view changes when a cast finishes.
        Logger.Spam("MapModeHudController.SpellCastFinishedHandler({0}) finished", spell.Name);
    }
    #endregion
}
