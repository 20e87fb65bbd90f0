using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bridaro.Common;

/// <summary>
/// Runs a mission on the map: it creates the factions, the HUD, the camera control and the map
/// input, turns map clicks into cell events, runs the turns, knows every unit and place on the
/// map, starts fights, queues dialog, and saves and loads the scene. It is the HUD's model.
/// </summary>
public class MapManager : MonoBehaviour, IMapModeHudModel, IInputDelegate
{
    private const float PanTime = 1.0f;
    private const float TurnIndicatorTime = 2.0f;
    private const string QuickSaveName = "Quick Save";
    private const string PlayerFactionKey = "PlayerFaction";
    private const string EnemyFactionKey = "EnemyFaction";

    private static MapManager _instance;

    private MapCamera _mapCamera;
    private MapModeHudController _hudController;
    private readonly List<Faction> _factions = new List<Faction>();
    private bool _turnInProgress;
    private int _turnIndicatorCount;

    // Every unit added to the map, for the units of no side.
    private readonly List<Actor> _actors = new List<Actor>();
    // The unit standing on each cell; an earlier occupant keeps its cell.
    private Dictionary<Map.Cell, Actor> _occupants = new Dictionary<Map.Cell, Actor>();
    private bool _occupantsDirty = true;
    private int _occupantsFrame = -1;
    private bool _isLoadingScene;

    private readonly List<object[]> _dialogQueue = new List<object[]>();
    private bool _isShowingDialog;

    private readonly HashSet<Spell> _watchedSpells = new HashSet<Spell>();
    private Constants.FactionType _lastRuinCaptor;

    private MapEntity _friendlySelection;
    private MapEntity _enemySelection;

    #region Events
    public event Action<Constants.FactionType, int> TurnBegan;
    public event Action<Constants.FactionType, int> TurnEnded;
    public event Action<Spell, Constants.FactionType> SpellCast;
    public event Action<Actor, Map.Cell, int> ActorEnteredForest;
    public event Action<Actor, Map.Cell> ActorMoved;
    public event Action DialogQueueEmpty;
    public event Action CameraPanFinished;
    public event Action SpellWindowCleared;
    public event Action<Actor, Actor> UnitRevealed;

    public event Action<Map.Cell> CellLeftClicked;
    public event Action<Map.Cell> CellRightClicked;
    public event Action<Map.Cell> CellHovered;
    public event Action<Map.Cell> CellQueried;

    public event Action<Actor, Map.Cell, Map.Cell> CheckForestLanding;
    public event Action<Actor> ActorAdded;
    public event Action<MapEntity> EnemySelectionChanged;
    public event Action<MapEntity> FriendlySelectionChanged;
    public event Action POISpellsChanged;
    #endregion

    #region Properties
    public static MapManager instance { get { return _instance; } }

    /// <summary>
    /// The mission being played; null outside a map.
    /// </summary>
    public BaseScene Scene { get; set; }
    public CombatManager combatManager { get; private set; }
    public MapModeHudView hudView { get; private set; }

    public Faction PlayerFaction { get; set; }
    public Faction EnemyFaction { get; set; }
    /// <summary>
    /// The side whose turn it is.
    /// </summary>
    public Faction CurrentFaction { get; private set; }
    public IEnumerable<Faction> Factions { get { return _factions; } }

    public POIList POIs { get; private set; }
    /// <summary>
    /// The spells the sides hold at sites, by spell type name; Spell.CreateInstance hands these out
    /// again.
    /// </summary>
    public Dictionary<string, Spell> Spells { get; private set; }
    /// <summary>
    /// Keyed by forest id; true while a player unit stands in that forest.
    /// </summary>
    public Dictionary<int, bool> Forests { get; set; }

    /// <summary>
    /// Setting another entity raises FriendlySelectionChanged.
    /// </summary>
    public MapEntity FriendlySelection
    {
        get { return _friendlySelection; }
        set
        {
            if (_friendlySelection == value)
            {
                return;
            }
            _friendlySelection = value;
            if (FriendlySelectionChanged != null)
            {
                FriendlySelectionChanged(value);
            }
        }
    }

    public MapEntity EnemySelection
    {
        get { return _enemySelection; }
        set
        {
            if (_enemySelection == value)
            {
                return;
            }
            _enemySelection = value;
            if (EnemySelectionChanged != null)
            {
                EnemySelectionChanged(value);
            }
        }
    }

    /// <summary>
    /// While paused the computer side does not act, the camera does not pan by keys and map clicks
    /// are ignored.
    /// </summary>
    public bool IsPaused { get; private set; }
    public bool InCombatView { get { return combatManager != null && combatManager.InCombatView; } }
    /// <summary>
    /// Set during cut-scenes: map clicks are ignored.
    /// </summary>
    public bool DisableInput { get; set; }
    public bool IsShowingChatDialog { get; set; }
    /// <summary>
    /// False while a unit moves; quick saves and loads are refused then.
    /// </summary>
    public bool CanQuicksave { get; set; }
    #endregion

    #region MonoBehaviour
    /// <summary>
    /// The map is built first; the level script comes after, so everything it needs exists here.
    /// </summary>
    void Awake()
    {
        _instance = this;
        POIs = new POIList();
        Spells = new Dictionary<string, Spell>();
        CanQuicksave = true;

        SpellCastController.ClearInstance();
        CombatManager.ClearInstance();
        combatManager = CombatManager.Instance;

        gameObject.AddComponent<InputManager>();
        _mapCamera = Camera.main.GetComponent<MapCamera>();
        if (_mapCamera == null)
        {
            _mapCamera = Camera.main.gameObject.AddComponent<MapCamera>();
        }

        LocalFaction player = new LocalFaction();
        player.FactionType = Constants.FactionType.Highborn;
        PlayerFaction = player;
        EnemyFaction = new AIFaction();
        EnemyFaction.FactionType = Constants.FactionType.Decay;
        _factions.Add(PlayerFaction);
        _factions.Add(EnemyFaction);
        CurrentFaction = PlayerFaction;

        Forests = new Dictionary<int, bool>();
        for (int forest = 0; forest < Map.instance.ForestCount; forest++)
        {
            Forests[forest] = false;
        }

        InputManager.Instance.AddDelegate(this);

        // A level that holds its own HUD (the HUD development level) has its script for the HUD's
        // model: no mission runs there, and the camera, which pans by the mission HUD's hotkey
        // state, stays where it is.
        if (GameObject.Find("PlayerSelectionPanel") != null)
        {
            _mapCamera.enabled = false;
            return;
        }

        hudView = new MapModeHudView(this, player, true);
        hudView.DialogWindow.Cleared += OnDialogCleared;
        _hudController = new MapModeHudController(this, hudView, player, player);
        // A fight changes the health the HUD shows.
        combatManager.CombatEnded += () => hudView.IsDirty = true;
    }

    /// <summary>
    /// The first turn begins on the first frame, after the level script has built the level and
    /// subscribed; a loaded game goes on with the turn it saved.
    /// </summary>
    void Update()
    {
        if (hudView == null)
        {
            return;
        }

        if (!_turnInProgress)
        {
            _turnInProgress = true;
            BeginTurn(CurrentFaction);
        }

        // A running or paused fight holds the sides' actions: the computer's next unit waits for
        // the fight its last unit started, and its turn does not end before that fight does.
        if (!combatManager.IsPaused && !combatManager.IsFighting)
        {
            CurrentFaction.Tick();
        }

        SpellCastController.Instance.Update();
    }

    /// <summary>
    /// The HUD shows the frame as it is drawn: after every script's Update, the clicks of this
    /// frame included.
    /// </summary>
    void LateUpdate()
    {
        if (hudView != null)
        {
            hudView.Tick();
        }
    }

    void OnDestroy()
    {
        if (ReferenceEquals(_instance, this))
        {
            _instance = null;
        }
    }
    #endregion

    #region Turns
    public Faction GetFaction(Constants.FactionType factionType)
    {
        foreach (Faction faction in _factions)
        {
            if (faction.FactionType == factionType)
            {
                return faction;
            }
        }

        return null;
    }

    /// <summary>
    /// Hands the turn to the next side.
    /// </summary>
    public void EndTurn()
    {
        Faction ending = CurrentFaction;
        Logger.LogMessage(ending.FactionType + " ends turn " + ending.Turn + ".", Logger.LogType.Info);

        // The camera may still follow the last unit the computer moved.
        if (ending != PlayerFaction)
        {
            _mapCamera.StopFollowing();
        }

        if (TurnEnded != null)
        {
            TurnEnded(ending.FactionType, ending.Turn);
        }

        LocalFaction local = ending as LocalFaction;
        if (local != null)
        {
            local.OnTurnEnded(ending.FactionType, ending.Turn);
        }

        BeginTurn(_factions[(_factions.IndexOf(ending) + 1) % _factions.Count]);
    }

    /// <summary>
    /// Counts down the side's timers, then its turn begins: points are reset, the HUD shows the
    /// turn and TurnBegan is raised with the side's turn number.
    /// </summary>
    private void BeginTurn(Faction faction)
    {
        CurrentFaction = faction;
        CountDownTimers(faction);

        faction.OnTurnBegan();
        Logger.LogMessage(faction.FactionType + " begins turn " + faction.Turn + ".", Logger.LogType.Info);

        _hudController.BeginTurn(faction.FactionType);
        hudView.DisplayTurnIndicator(faction.FactionType);
        StartCoroutine(HideTurnIndicator(++_turnIndicatorCount));

        if (TurnBegan != null)
        {
            TurnBegan(faction.FactionType, faction.Turn);
        }

        // The player's turn starts the undo history again from its state: no undo reaches back
        // into the previous turn.
        if (faction == PlayerFaction && Scene != null)
        {
            UndoManager.Instance.Clear();
            UndoManager.Instance.Save();
        }
    }

    private IEnumerator HideTurnIndicator(int indicator)
    {
        yield return new WaitForSeconds(TurnIndicatorTime);
        if (indicator == _turnIndicatorCount)
        {
            hudView.HideTurnIndicator();
        }
    }

    /// <summary>
    /// Spells count down when a turn of their caster's side begins, before its points are reset,
    /// so an effect lasts through the other side's turn; effects counted in half turns count down
    /// at every turn. The side's structures count down to their next unit.
    /// </summary>
    private void CountDownTimers(Faction faction)
    {
        HashSet<Spell> spells = new HashSet<Spell>(Spells.Values);
        foreach (Faction side in _factions)
        {
            spells.UnionWith(side.Spells);
        }

        foreach (Spell spell in spells)
        {
            if (spell.Caster == null)
            {
                continue;
            }

            bool casterTurn = spell.Caster.FactionType == faction.FactionType;
            IParalyzingSpell paralyzing = spell as IParalyzingSpell;
            if (casterTurn || (paralyzing != null && paralyzing.IsDurationInHalfTurns))
            {
                spell.DurationRemaining--;
            }
            if (casterTurn)
            {
                spell.CooldownTimeRemaining--;
            }
        }

        foreach (PointOfInterest poi in POIs.ToArray())
        {
            Structure structure = poi as Structure;
            if (structure != null && structure.FactionType == faction.FactionType && structure.RespawnTimeRemaining > 0)
            {
                structure.RespawnTimeRemaining--;
            }
        }
    }

    /// <summary>
    /// A flag, not a count: one Resume undoes any number of Pause calls.
    /// </summary>
    public void Pause()
    {
        IsPaused = true;
    }

    public void Resume()
    {
        IsPaused = false;
    }

    /// <summary>
    /// Holds the running fight, and the sides' actions, until ResumeCombat.
    /// </summary>
    public void PauseCombat()
    {
        combatManager.IsPaused = true;
    }

    public void ResumeCombat()
    {
        combatManager.IsPaused = false;
    }
    #endregion

    #region Combat
    public bool CanInitiateCombat(Actor attacker, Actor defender)
    {
        return combatManager.CanFight(attacker, defender);
    }

    public bool CanInitiateCombat(Actor attacker, Structure structure)
    {
        return combatManager.CanFight(attacker, structure);
    }

    /// <summary>
    /// True when a fight starts. False when there is nothing to fight (a structure that is taken
    /// outright is taken now). CombatEnded follows in a later frame either way.
    /// </summary>
    public bool InitiateCombat(Actor attacker, Actor defender)
    {
        return combatManager.Fight(attacker, defender);
    }

    public bool InitiateCombat(Actor attacker, Structure structure)
    {
        return combatManager.Fight(attacker, structure);
    }

    /// <summary>
    /// The active structures whose support range covers the cell, of any side.
    /// </summary>
    public List<Structure> GetSupportInRange(Map.Cell cell)
    {
        List<Structure> structures = new List<Structure>();
        foreach (PointOfInterest poi in POIs)
        {
            Structure structure = poi as Structure;
            if (structure != null && structure.IsActive && structure.SupportRange > 0 &&
                Map.instance.Distance(structure.CellPosition, cell) <= structure.SupportRange)
            {
                structures.Add(structure);
            }
        }

        return structures;
    }
    #endregion

    #region Units and places
    /// <summary>
    /// Registers a unit placed, spawned or turned on the map and raises ActorAdded; calling it
    /// again for the same unit does no harm. The unit gets its side's idol effects.
    /// </summary>
    public void OnActorAdded(Actor actor)
    {
        if (actor == null)
        {
            return;
        }

        if (!_actors.Contains(actor))
        {
            _actors.Add(actor);
        }
        _occupantsDirty = true;

        Faction faction = GetFaction(actor.FactionType);
        if (faction != null && faction.Actors.Contains(actor))
        {
            foreach (IdolEffect effect in faction.IdolEffects)
            {
                effect.Apply(actor);
            }
        }

        if (ActorAdded != null)
        {
            ActorAdded(actor);
        }
    }

    /// <summary>
    /// oldCell is null when the unit has just been placed. A unit put back by a load does not
    /// count as moving, but the HUD still checks the forest it lands in.
    /// </summary>
    public void OnActorMoved(Actor actor, Map.Cell oldCell, Map.Cell newCell)
    {
        _occupantsDirty = true;
        if (newCell == null)
        {
            return;
        }

        if (ActorMoved != null && !_isLoadingScene)
        {
            ActorMoved(actor, newCell);
        }
        if (CheckForestLanding != null)
        {
            CheckForestLanding(actor, oldCell, newCell);
        }

        // A unit sets its cell once, where its move ends: an undo point. UndoManager keeps only
        // the player's, outside loading.
        if (Scene != null)
        {
            UndoManager.Instance.Save();
        }
    }

    public void OnActorEnteredForest(Actor actor, Map.Cell cell, int forestID)
    {
        if (ActorEnteredForest != null && !_isLoadingScene)
        {
            ActorEnteredForest(actor, cell, forestID);
        }
    }

    public void OnUnitRevealed(Actor revealed, Actor revealer)
    {
        if (UnitRevealed != null)
        {
            UnitRevealed(revealed, revealer);
        }
    }

    /// <summary>
    /// An enemy unit joins the player's side, with the player's controller.
    /// </summary>
    public void ConvertActor(Actor actor)
    {
        actor.FactionType = PlayerFaction.FactionType;
        OnActorAdded(actor);
    }

    /// <summary>
    /// The unit boards the boat at the port, which takes it to the partner port.
    /// </summary>
    public void DoBoatRide(Actor actor, Port port)
    {
        port.BoardUnit(actor);
    }

    /// <summary>
    /// Registers a place; its structures' spells and idols go to the side that wins them.
    /// </summary>
    public void AddPOI(PointOfInterest poi)
    {
        if (POIs.Contains(poi))
        {
            return;
        }
        POIs.Add(poi);

        Monolith monolith = poi as Monolith;
        if (monolith != null)
        {
            RegisterSpell(monolith.Spell);
            monolith.AwardSpell += OnMonolithSpellAwarded;
        }

        Ruin ruin = poi as Ruin;
        if (ruin != null)
        {
            ruin.Captured += (structure, oldFaction, newFaction) => _lastRuinCaptor = newFaction;
            ruin.AwardIdol += OnRuinIdolAwarded;
        }
    }

    /// <summary>
    /// The spell becomes one of the side's spells, held for it by an unplaced monolith.
    /// </summary>
    public void AddSpell(Constants.FactionType factionType, SpellType spellType)
    {
        Faction faction = GetFaction(factionType);
        Monolith holder = Monolith.CreateInstance(spellType);
        if (faction == null || holder.Spell == null || faction.POISpells.ContainsValue(holder.Spell))
        {
            return;
        }

        faction.POISpells[holder] = holder.Spell;
        RegisterSpell(holder.Spell);
        if (POISpellsChanged != null)
        {
            POISpellsChanged();
        }
    }

    private void RegisterSpell(Spell spell)
    {
        if (spell == null)
        {
            return;
        }

        if (!Spells.ContainsKey(spell.Type.ToString()))
        {
            Spells[spell.Type.ToString()] = spell;
        }
        WatchSpellCast(spell);
    }

    /// <summary>
    /// SpellCast is raised when the spell's effect is done.
    /// </summary>
    internal void WatchSpellCast(Spell spell)
    {
        if (spell != null && _watchedSpells.Add(spell))
        {
            spell.Register(Spell.CastState.PostHit, OnSpellCast);
        }
    }

    private void OnSpellCast(Spell spell, Constants.FactionType castingFaction)
    {
        if (SpellCast != null)
        {
            SpellCast(spell, castingFaction);
        }
    }

    /// <summary>
    /// The monolith has already moved its spell to the winner's spells. A player's award is shown
    /// in the spell window; closing it raises SpellWindowCleared.
    /// </summary>
    private void OnMonolithSpellAwarded(Monolith source, Spell spell, Constants.FactionType newFaction, Constants.FactionType oldFaction)
    {
        RegisterSpell(spell);
        if (POISpellsChanged != null)
        {
            POISpellsChanged();
        }

        if (newFaction == PlayerFaction.FactionType)
        {
            hudView.ShowSpellPopup(spell);
        }
    }

    /// <summary>
    /// The side that found the idol keeps it, and each of its units gets the bonus.
    /// </summary>
    private void OnRuinIdolAwarded(IdolEffect effect)
    {
        Faction faction = GetFaction(_lastRuinCaptor);
        if (faction != null)
        {
            faction.IdolEffects.Add(effect);
            foreach (Actor actor in faction.Actors)
            {
                effect.Apply(actor);
            }
        }

        OnSpellWindowCleared();
    }

    /// <summary>
    /// Called when the spell window is closed.
    /// </summary>
    public void OnSpellWindowCleared()
    {
        if (SpellWindowCleared != null)
        {
            SpellWindowCleared();
        }
    }

    public Actor GetActorOnCell(Map.Cell cell)
    {
        if (cell == null || _isLoadingScene)
        {
            return null;
        }

        Actor actor;
        if (_occupants.TryGetValue(cell, out actor) && (!actor.IsActive || actor.CellPosition != cell))
        {
            _occupantsDirty = true;
        }
        RefreshOccupants();

        return _occupants.TryGetValue(cell, out actor) ? actor : null;
    }

    public PointOfInterest GetPOIOnCell(Map.Cell cell)
    {
        if (cell == null || _isLoadingScene)
        {
            return null;
        }

        foreach (PointOfInterest poi in POIs)
        {
            if (poi.CellPosition == cell && poi.IsActive)
            {
                return poi;
            }
        }

        return null;
    }

    /// <summary>
    /// Rebuilt once a frame, or after a unit moved or was added: the active units of the sides,
    /// and those of no side, on their cells. A unit already holding a cell keeps it, so a unit
    /// that comes onto an occupied cell is the one moved away.
    /// </summary>
    private void RefreshOccupants()
    {
        if (!_occupantsDirty && _occupantsFrame == Time.frameCount)
        {
            return;
        }

        List<Actor> onMap = new List<Actor>();
        foreach (Faction faction in _factions)
        {
            onMap.AddRange(faction.Actors);
        }
        foreach (Actor actor in _actors)
        {
            if (GetFaction(actor.FactionType) == null)
            {
                onMap.Add(actor);
            }
        }

        HashSet<Actor> registered = new HashSet<Actor>(onMap);
        Dictionary<Map.Cell, Actor> occupants = new Dictionary<Map.Cell, Actor>();
        foreach (KeyValuePair<Map.Cell, Actor> occupant in _occupants)
        {
            if (registered.Contains(occupant.Value) && occupant.Value.IsActive && occupant.Value.CellPosition == occupant.Key)
            {
                occupants[occupant.Key] = occupant.Value;
            }
        }
        foreach (Actor actor in onMap)
        {
            if (actor.IsActive && !occupants.ContainsKey(actor.CellPosition))
            {
                occupants[actor.CellPosition] = actor;
            }
        }

        _occupants = occupants;
        _occupantsDirty = false;
        _occupantsFrame = Time.frameCount;
    }

    /// <summary>
    /// The open cell nearest to the given one where the entity can stand, the cell itself when it
    /// is open; null when there is none.
    /// </summary>
    public Map.Cell NearestOpenCell(MapEntity entity, Map.Cell cell)
    {
        if (cell == null || _isLoadingScene)
        {
            return cell;
        }

        Actor actor = entity as Actor;
        Func<Map.Cell, bool> canLandOn;
        if (actor != null && actor.Controller != null)
        {
            canLandOn = actor.Controller.CanLandOn;
        }
        else
        {
            canLandOn = node => node._terrainType != Map.TerrainType.Impassible &&
                (actor == null || node._terrainType != Map.TerrainType.Water || actor.MovementType == Constants.MovementType.Flying) &&
                (node.Entity == null || !node.Entity.IsActive || node.Entity == entity);
        }

        return Map.instance.pathfinder.NearestOpenCell(cell, canLandOn, true);
    }

    /// <summary>
    /// Any unit known to the map, active or not, including the defenders and spawned units of
    /// structures; null when there is none.
    /// </summary>
    public Actor FindActorByTag(string tag)
    {
        foreach (Faction faction in _factions)
        {
            foreach (Actor actor in faction.Actors)
            {
                if (actor.Tag == tag)
                {
                    return actor;
                }
            }
        }
        foreach (Actor actor in _actors)
        {
            if (actor.Tag == tag)
            {
                return actor;
            }
        }
        foreach (PointOfInterest poi in POIs)
        {
            Structure structure = poi as Structure;
            if (structure == null)
            {
                continue;
            }
            if (structure.Defenders != null && structure.Defenders.Tag == tag)
            {
                return structure.Defenders;
            }
            if (structure.AssociatedActor != null && structure.AssociatedActor.Tag == tag)
            {
                return structure.AssociatedActor;
            }
        }

        return null;
    }

    /// <summary>
    /// The defenders of the structure with the given tag.
    /// </summary>
    public Actor FindDefenderByTag(string structureTag)
    {
        return FindActorByTag(structureTag + "_Defenders_" + Constants.UnitType.PoiDefender);
    }

    public PointOfInterest FindPoiByTag(string tag)
    {
        foreach (PointOfInterest poi in POIs)
        {
            if (poi.Tag == tag)
            {
                return poi;
            }
        }

        return null;
    }
    #endregion

    #region Camera and input
    public MapCamera GetMapCamera()
    {
        return _mapCamera;
    }

    /// <summary>
    /// CameraPanFinished is raised when the camera arrives.
    /// </summary>
    public void PanToActor(Actor actor)
    {
        if (actor != null && actor.CellPosition != null)
        {
            _mapCamera.FocusOn(actor.CellPosition, PanTime, OnCameraPanFinished);
        }
    }

    public void PanToPOI(PointOfInterest poi)
    {
        if (poi != null && poi.CellPosition != null)
        {
            _mapCamera.FocusOn(poi.CellPosition, PanTime, OnCameraPanFinished);
        }
    }

    /// <summary>
    /// Moves the camera itself to the position.
    /// </summary>
    public void PanToPosition(Vector3 position)
    {
        _mapCamera.FocusOn(position, PanTime, OnCameraPanFinished);
    }

    private void OnCameraPanFinished()
    {
        if (CameraPanFinished != null)
        {
            CameraPanFinished();
        }
    }

    /// <summary>
    /// The point of the ground under the mouse: where the ray from the main camera meets the
    /// terrain, or the ground plane when there is no terrain to hit.
    /// </summary>
    public Vector3 CursorToWorldPosition()
    {
        Vector3 position;
        ScreenToGround(Input.mousePosition, out position);
        return position;
    }

    /// <summary>
    /// The cell under the mouse, or null when the mouse is not over the map.
    /// </summary>
    public Map.Cell CursorToCellPosition()
    {
        return ScreenToCell(Input.mousePosition);
    }

    private static bool ScreenToGround(Vector3 screenPosition, out Vector3 position)
    {
        Ray ray = Camera.main.ScreenPointToRay(screenPosition);
        RaycastHit hit;
        position = Vector3.zero;
        if (Physics.Raycast(ray, out hit, 1000f, 1 << 9))
        {
            position = hit.point;
            return true;
        }
        if (ray.direction.y >= 0f)
        {
            return false;
        }

        position = ray.origin + ray.direction * (-ray.origin.y / ray.direction.y);
        return true;
    }

    private static Map.Cell ScreenToCell(Vector3 screenPosition)
    {
        Vector3 position;
        if (!ScreenToGround(screenPosition, out position))
        {
            return null;
        }

        // Points off the map come back as the nearest edge cell, which is then too far away.
        Map.Cell cell = Map.instance.WorldToCellPosition(position);
        Vector3 offset = cell._worldPosition - position;
        offset.y = 0f;
        return offset.magnitude <= Map.CellWidth ? cell : null;
    }

    private bool IsMapInputAllowed { get { return !DisableInput && !IsPaused; } }

    // Asked after the camera, which keeps the release that ends a drag.
    int IInputDelegate.InputPriority
    {
        get { return 3; }
    }

    bool IInputDelegate.OnMouseDown(int button, Vector2 pos)
    {
        return false;
    }

    bool IInputDelegate.OnMouseUp(int button, Vector2 pos)
    {
        Map.Cell cell = ScreenToCell(pos);
        if (cell == null || !IsMapInputAllowed)
        {
            return false;
        }

        Logger.LogMessage("Cell " + cell + " clicked with button " + button + ".", Logger.LogType.Input);
        if (button == 0 && CellLeftClicked != null)
        {
            CellLeftClicked(cell);
        }
        else if (button == 1 && CellRightClicked != null)
        {
            CellRightClicked(cell);
        }

        return true;
    }

    bool IInputDelegate.OnMouseHover(Vector2 pos)
    {
        Map.Cell cell = ScreenToCell(pos);
        if (cell == null || !IsMapInputAllowed)
        {
            return false;
        }

        if (CellHovered != null)
        {
            CellHovered(cell);
        }
        return true;
    }

    bool IInputDelegate.OnMouseTooltip(Vector2 pos)
    {
        Map.Cell cell = ScreenToCell(pos);
        if (cell == null || !IsMapInputAllowed)
        {
            return false;
        }

        if (CellQueried != null)
        {
            CellQueried(cell);
        }
        return true;
    }

    bool IInputDelegate.OnDrag(Vector2 delta)
    {
        return false;
    }

    bool IInputDelegate.OnScroll(float delta)
    {
        return false;
    }
    #endregion

    #region Dialog
    public void QueueDialogText(Actor actor, string text)
    {
        _dialogQueue.Add(new object[] { actor, text });
    }

    public void QueueDialogText(string speakerNameID, string text, Actor actor)
    {
        _dialogQueue.Add(new object[] { speakerNameID, text, actor });
    }

    public void QueueDialogText(string speakerName, string text, Constants.FactionType faction, string portraitSpriteName, bool isHero)
    {
        _dialogQueue.Add(new object[] { speakerName, text, faction, portraitSpriteName, isHero });
    }

    /// <summary>
    /// Shows the queued lines one after another, each until the dialog window is cleared; then
    /// hides the window and raises DialogQueueEmpty, at once when nothing is queued. Lines queued
    /// while the window shows follow the current ones.
    /// </summary>
    public void ShowDialog()
    {
        if (_isShowingDialog)
        {
            return;
        }

        if (_dialogQueue.Count == 0)
        {
            OnDialogQueueEmpty();
            return;
        }

        _isShowingDialog = true;
        IsShowingChatDialog = true;
        ShowNextDialog();
    }

    private void ShowNextDialog()
    {
        object[] line = _dialogQueue[0];
        _dialogQueue.RemoveAt(0);

        // Lines may be given as string keys or as text; a key is looked up, text comes back as is.
        DialogWindow window = hudView.DialogWindow;
        switch (line.Length)
        {
            case 2:
                window.DisplayDialog((Actor)line[0], StringTable.GetString((string)line[1]));
                break;
            case 3:
                window.DisplayDialog(StringTable.GetString((string)line[0]), StringTable.GetString((string)line[1]), (Actor)line[2]);
                break;
            default:
                window.DisplayDialog(StringTable.GetString((string)line[0]), StringTable.GetString((string)line[1]),
                    (Constants.FactionType)line[2], (string)line[3], (bool)line[4]);
                break;
        }
    }

    private void OnDialogCleared()
    {
        if (!_isShowingDialog)
        {
            return;
        }

        if (_dialogQueue.Count > 0)
        {
            ShowNextDialog();
            return;
        }

        _isShowingDialog = false;
        IsShowingChatDialog = false;
        hudView.DialogWindow.Hide();
        OnDialogQueueEmpty();
    }

    private void OnDialogQueueEmpty()
    {
        if (DialogQueueEmpty != null)
        {
            DialogQueueEmpty();
        }
    }
    #endregion

    #region Saving
    /// <summary>
    /// The whole scene as a save: the sides with their units, the places, the spells, the mission
    /// and the camera, in the form a saved file is read back as (enums by name).
    /// </summary>
    public Dictionary<string, object> SaveScene()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict["CurrentFaction"] = CurrentFaction == PlayerFaction ? PlayerFactionKey : EnemyFactionKey;

        Dictionary<string, object> factions = new Dictionary<string, object>();
        Dictionary<string, object> spells = new Dictionary<string, object>();
        foreach (Faction faction in _factions)
        {
            string key = FactionKey(faction);
            factions[key] = faction.Serialize();

            Dictionary<string, object> factionSpells = new Dictionary<string, object>();
            foreach (Spell spell in faction.Spells)
            {
                try
                {
                    if (!factionSpells.ContainsKey(spell.Type.ToString()))
                    {
                        factionSpells[spell.Type.ToString()] = spell.Serialize();
                    }
                }
                catch (Exception exception)
                {
                    Logger.LogMessage("Could not save spell " + spell.Name + ": " + exception.Message, Logger.LogType.Serialization);
                }
            }
            spells[key] = factionSpells;
        }
        dict["Factions"] = factions;
        dict["Spells"] = spells;

        Dictionary<string, object> pois = new Dictionary<string, object>();
        foreach (PointOfInterest poi in POIs)
        {
            if (pois.ContainsKey(poi.Tag))
            {
                Logger.LogMessage("Duplicate tag saving " + poi + ": " + poi.Tag, Logger.LogType.Serialization);
                continue;
            }
            pois[poi.Tag] = poi.Serialize();
        }
        dict["POIs"] = pois;

        if (Scene != null)
        {
            dict["Scene"] = Scene.Serialize();
        }
        dict["Camera"] = _mapCamera.Serialize();

        return (Dictionary<string, object>)Normalize(dict);
    }

    public void SaveScene(string path)
    {
        JSSerializationManager.Instance.Save(path, SaveScene());
    }

    /// <summary>
    /// Puts a saved scene over the level: the sides' first pass (turns, units), the places, the
    /// spells, the sides' second pass (effects, computer goals), the mission and the camera; the
    /// saved side's turn goes on. Units go to their saved cells whoever stands there meanwhile.
    /// </summary>
    public void LoadScene(Dictionary<string, object> dict)
    {
        if (dict == null)
        {
            Logger.LogMessage("No scene to load.", Logger.LogType.Warning);
            return;
        }

        bool sceneWasLoading = Scene != null && Scene.Loading;
        if (Scene != null)
        {
            Scene.Loading = true;
        }
        _isLoadingScene = true;

        try
        {
            Dictionary<string, object> factions = (Dictionary<string, object>)dict["Factions"];
            foreach (Faction faction in _factions)
            {
                // The saved idols and effects replace the current ones.
                faction.IdolEffects.Clear();
                foreach (Actor actor in faction.Actors)
                {
                    actor.IdolEffects.Clear();
                    actor.SpellEffects.Clear();
                }
                faction.DeserializationPass = DeserializationPass.First;
                faction.Deserialize((Dictionary<string, object>)factions[FactionKey(faction)]);
            }

            Dictionary<string, object> pois = (Dictionary<string, object>)dict["POIs"];
            foreach (PointOfInterest poi in POIs.ToArray())
            {
                if (poi.Tag != null && pois.ContainsKey(poi.Tag))
                {
                    poi.Deserialize((Dictionary<string, object>)pois[poi.Tag]);
                }
            }

            Dictionary<string, object> spells = (Dictionary<string, object>)dict["Spells"];
            foreach (Faction faction in _factions)
            {
                Dictionary<string, object> factionSpells = (Dictionary<string, object>)spells[FactionKey(faction)];
                foreach (Spell spell in faction.Spells)
                {
                    if (factionSpells.ContainsKey(spell.Type.ToString()))
                    {
                        spell.Deserialize((Dictionary<string, object>)factionSpells[spell.Type.ToString()]);
                    }
                }
            }

            foreach (Faction faction in _factions)
            {
                faction.DeserializationPass = DeserializationPass.Second;
                faction.Deserialize((Dictionary<string, object>)factions[FactionKey(faction)]);
                AIFaction computer = faction as AIFaction;
                if (computer != null)
                {
                    computer.Reset();
                }
            }

            if (Scene != null && dict.ContainsKey("Scene"))
            {
                Scene.Deserialize((Dictionary<string, object>)dict["Scene"]);
            }
            _mapCamera.Deserialize((Dictionary<string, object>)dict["Camera"]);

            ResumeLoadedTurn((string)dict["CurrentFaction"] == PlayerFactionKey ? PlayerFaction : EnemyFaction);
        }
        catch (Exception exception)
        {
            Logger.LogMessage("An error occurred loading the scene: " + exception.Message, Logger.LogType.Warning);
        }
        finally
        {
            _isLoadingScene = false;
            _occupantsDirty = true;
            if (Scene != null)
            {
                Scene.Loading = sceneWasLoading;
            }
        }

        foreach (Faction faction in _factions)
        {
            faction.UpdateForestVisibility();
        }
        hudView.IsDirty = true;
        if (POISpellsChanged != null)
        {
            POISpellsChanged();
        }
    }

    public void LoadScene(string path)
    {
        LoadScene(JSSerializationManager.Instance.Load(path));
    }

    /// <summary>
    /// The saved side's turn goes on where it was: no new turn begins and no points are reset. A
    /// save taken before the first turn began (a continued mission's) begins it, as a fresh start.
    /// </summary>
    private void ResumeLoadedTurn(Faction current)
    {
        _turnInProgress = current.Turn > 0;
        CurrentFaction = current;

        FriendlySelection = null;
        EnemySelection = null;
        hudView.ClearRangeSprites();

        LocalFaction local = PlayerFaction as LocalFaction;
        local.CurrentState = current == PlayerFaction ? LocalFactionState.OurTurn : LocalFactionState.EnemyTurn;
        _hudController.BeginTurn(current.FactionType);
    }

    /// <summary>
    /// Saves the scene as the level's quick save, unless a unit is moving or a fight runs.
    /// Automatic saves (a mission continued from the previous one) show no notice.
    /// </summary>
    public void Quicksave()
    {
        Quicksave(false);
    }

    public void Quicksave(bool automatic)
    {
        if (!CanQuicksave || combatManager.IsFighting || Scene == null)
        {
            Logger.LogMessage("Quick save refused now.", Logger.LogType.Serialization);
            return;
        }

        string file = Application.loadedLevelName + "." + DateTime.Now.Ticks + "." + QuickSaveName + Constants.SaveGameFileExtension;
        SaveScene(Constants.WriteablePath + "/" + file);

        if (!automatic)
        {
            hudView.ShowGameSavedFloater();
        }
    }

    /// <summary>
    /// Plays the level again from its latest quick save.
    /// </summary>
    public void Quickload()
    {
        if (!CanQuicksave || combatManager.IsFighting)
        {
            Logger.LogMessage("Quick load refused now.", Logger.LogType.Serialization);
            return;
        }

        string level = Application.loadedLevelName;
        string latest = null;
        DateTime latestTime = DateTime.MinValue;
        foreach (KeyValuePair<string, DateTime> save in JSSerializationManager.Instance.SaveGameFiles)
        {
            if (save.Key.StartsWith(level + ".") && save.Key.Contains("." + QuickSaveName) && save.Value >= latestTime)
            {
                latest = save.Key;
                latestTime = save.Value;
            }
        }

        if (latest == null)
        {
            Logger.LogMessage("No quick save of " + level + " to load.", Logger.LogType.Serialization);
            return;
        }

        LoadSave.PendingItem = latest;
        GameObject persist = GameObject.Find("PersistentData");
        if (persist != null)
        {
            persist.GetComponent<PersistentData>().LevelToLoad = level;
            Application.LoadLevel("LoadingScene");
        }
        else
        {
            Application.LoadLevel(level);
        }
    }

    private string FactionKey(Faction faction)
    {
        return faction == PlayerFaction ? PlayerFactionKey : EnemyFactionKey;
    }

    /// <summary>
    /// A copy in the form a saved file is read back as: dictionaries with string keys, lists,
    /// enums by name; other values as they are.
    /// </summary>
    private static object Normalize(object value)
    {
        if (value is Enum)
        {
            return value.ToString();
        }
        if (value is string || value == null)
        {
            return value;
        }

        IDictionary dictionary = value as IDictionary;
        if (dictionary != null)
        {
            Dictionary<string, object> copy = new Dictionary<string, object>();
            foreach (DictionaryEntry entry in dictionary)
            {
                copy[entry.Key.ToString()] = Normalize(entry.Value);
            }
            return copy;
        }

        IEnumerable list = value as IEnumerable;
        if (list != null)
        {
            List<object> copy = new List<object>();
            foreach (object item in list)
            {
                copy.Add(Normalize(item));
            }
            return copy;
        }

        return value;
    }
    #endregion
}
