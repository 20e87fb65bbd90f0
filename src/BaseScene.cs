/*
 * Sets up the scenes of a turn-based map game. Scorecard keeps a running score from unit deaths
 * and building captures. BaseScene is an abstract MonoBehaviour: Awake creates the scorecard and
 * listens for combat deaths. Start builds the level through the abstract CreatePOIs, CreateUnits
 * and SetAIGoals with Loading set, then subscribes the virtual hooks to MapManager events, and
 * then either loads a pending save or fires OnSceneStart. MissionOver records the result and
 * offers restart, quit, load or continue. RespawnController ties one actor to a home cell for
 * revival, and every class saves to and loads from string-keyed dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Bridaro.Common;

/// <summary>
/// Holds a score and four counters that change only through UnitKilled and BuildingCaptured, or are
/// overwritten by Deserialize.
/// </summary>
public class Scorecard : UnityEngine.Object
{
    /// <summary>
    /// Can go negative, because lost units and buildings subtract their ScoreValue.
    /// </summary>
    private int _score;
    private int _unitsKilled;
    private int _unitsLost;
    private int _buildingsCaptured;
    private int _buildingsLost;

    public Scorecard()
    {
    }

    public int Score { get { return _score; } }
    public int UnitsKilled { get { return _unitsKilled; } }
    public int UnitsLost { get { return _unitsLost; } }
    public int BuildingsCaptured { get { return _buildingsCaptured; } }
    public int BuildingsLost { get { return _buildingsLost; } }

    // Keep track of actors that we have killed and lost.
    public void UnitKilled(Actor actor)
    {
        // Only Decay and Human actors count, and a death of any other faction changes nothing.
        // Example: killing a Decay actor worth 50 when the score is 100 makes it 150 and adds one
        // to UnitsKilled.
        if (actor.FactionType == Constants.FactionType.Decay)
        {
            _unitsKilled++;
            _score += actor.ScoreValue;
        }
        else if (actor.FactionType == Constants.FactionType.Human)
        {
            _unitsLost++;
            _score -= actor.ScoreValue;
        }
    }

    // Keem track of captured and lost structures.
    public void BuildingCaptured(PointOfInterest poi, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
        // A loss is counted only when Decay takes a building from a non-Neutral owner, so Decay
        // taking a neutral site costs nothing. Any capture by Human scores, including from
        // Neutral. Example: a POI worth 30 going from Human to Decay adds one to BuildingsLost and
        // takes 30 off the score.
        if (newFaction == Constants.FactionType.Decay && oldFaction != Constants.FactionType.Neutral)
        {
            _buildingsLost++;
            _score -= poi.ScoreValue;
        }
        else if (newFaction == Constants.FactionType.Human)
        {
            _buildingsCaptured++;
            _score += poi.ScoreValue;
        }
    }

    // Store the score in a form to be saved/loaded.
    public Dictionary<string, object> Serialize()
    {
        // These keys must match the ones Deserialize reads, or saved scores will not load.
        var dict = new Dictionary<string, object>();

        dict.Add("score", _score);
        dict.Add("unitsKilled", _unitsKilled);
        dict.Add("unitsLost", _unitsLost);
        dict.Add("buildingsCaptured", _buildingsCaptured);
        dict.Add("buildingsLost", _buildingsLost);

        return dict;
    }

    // Restore the score from it's saved form, discard corruped data.
    public bool Deserialize(Dictionary<string, object> dict)
    {
        // Fields are assigned in order, so a missing or bad later key leaves the earlier fields
        // already overwritten and the rest unchanged, and only false reaches the caller.
        // Convert.ToInt32 accepts any boxed numeric type or numeric string, so values boxed as
        // long or double still load. A missing key, a bad format, an overflow or a null dict all
        // end up in the catch.
        try
        {
            _score = Convert.ToInt32(dict["score"]);
            _unitsKilled = Convert.ToInt32(dict["unitsKilled"]);
            _unitsLost = Convert.ToInt32(dict["unitsLost"]);
            _buildingsCaptured = Convert.ToInt32(dict["buildingsCaptured"]);
            _buildingsLost = Convert.ToInt32(dict["buildingsLost"]);
        }
        catch (Exception)
        {
            Debug.LogError("Failed to deserialize the score...");
            return false;
        }

        return true;
    }
}

/// <summary>
/// The base versions load nothing and report success, and save an empty dictionary. Subclasses
/// replace both virtual methods to carry real state.
/// </summary>
public class Achievement : IJSSerializable
{
    // Must Override
    public Achievement()
    {

    }

    // Must Override
    public virtual bool Deserialize(Dictionary<string, object> dict)
    {

        return true;
    }

    // Must override
    public virtual Dictionary<string, object> Serialize()
    {
        var dict = new Dictionary<string, object>();
        return dict;
    }
}

// The parent scene class for all gameplay scenes.
public abstract class BaseScene : MonoBehaviour, IJSSerializable
{
    /// <summary>
    /// Stays Startup until Start has built the level and wired its events, then becomes Playing.
    /// Deserialize restores it by parsing a member name, so renaming a member breaks saves that
    /// hold the old name.
    /// </summary>
    protected enum MissionStates
    {
        Startup,
        Playing,
        Won,
        Lost,
    }
    /// <summary>
    /// Raised once per frame from OnUpdate, so subscribers run inside this scene's Update.
    /// </summary>
    public event Action DoUpdate;
    
    protected struct CellPos
    {
        public int x;
        public int y;
    }
    /// <summary>
    /// Saved under the "missionState" key and restored in Deserialize.
    /// </summary>
    protected MissionStates missionState = MissionStates.Startup;
    /// <summary>
    /// Only ever increases, so each actor added through AddActor gets a distinct number in its tag.
    /// </summary>
    private int _actorCount;
    /// <summary>
    /// Meaningful only while _resetCamera is true. SaveCameraPosition sets both fields and
    /// RestoreCameraPosition consumes them.
    /// </summary>
    private Vector3 _cameraPosition;

    public Scorecard LevelScorecard { get; set; }

    protected MapManager mapManager;
    protected CombatManager _combatManager;
    private bool _resetCamera;

    private GlobalAchievements _globalAchievements;

    /// <summary>
    /// Both read through mapManager, which is assigned in Start, so they cannot be used during
    /// Awake.
    /// </summary>
    protected Constants.FactionType PlayerFaction { get { return mapManager.PlayerFaction.FactionType; } }
    protected Constants.FactionType EnemyFaction { get { return mapManager.EnemyFaction.FactionType;  } }
    public string Name { get; protected set; }
    /// <summary>
    /// True while Start builds the level and while a save file loads, so other code can tell set-up
    /// changes apart from play.
    /// </summary>
    public bool Loading { get; set; }

    // Allow derrived scenes to hook themselves up to
    // port events.
    protected virtual void OnBoatBoarded(Port port, Actor passenger)
    {
        // Boarding pauses the turn, and OnBoatArrived resumes it. Overrides should call the base
        // method so each pause stays paired with a resume.
        PauseTurn();
    }

    protected virtual void OnBoatArrived(Port port, Actor passenger)
    {
        mapManager.GetMapCamera().StopFollowing();
        ResumeTurn();

    }

    // Allow derrived scenes to hook into the camera movement events.
    protected virtual void OnCameraPanFinished()
    {

    }

    // Allow derrived scenes to hook into the combat ended event.
    protected virtual void OnCombatEnded()
    {
    }

    // Allow a level to declare player or AI behavior on clickable interactables.
    protected virtual void OnInteractableClicked(Interactable interactable, Actor actor, bool enabled)
    {

    }

    // Allow a level to declare custom keep capture rules.
    protected virtual void OnKeepCaptured(Structure keep, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
    }

    // Allow a level to declare custom monastery capture rules.
    protected virtual void OnMonasteryCaptured(Structure monestary, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
    }

    // Allow a level to declare custom monolith capture rules.
    protected virtual void OnMonolithCaptured(Structure monolith, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
    }

    // Allow a level to declare custom tower capture rules.
    protected virtual void OnTowerCaptured(Structure tower, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
    }

    // Allow a level to declare custom town capture rules.
    protected virtual void OnTownCaptured(Structure town, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
    }

    /// <summary>
    /// Passed to the unlock call when the mission is won. The empty default means no particular
    /// achievement.
    /// </summary>
    protected virtual string CompletionAchievement
    {
        get{ return string.Empty; }
    }

    /// <summary>
    /// "MainMenu" works as a sentinel. A win then unlocks no further mission, and continuing loads
    /// the main menu directly instead of going through LoadingScene.
    /// </summary>
    protected virtual string NextMission
    {
        get{ return "MainMenu"; }
    }

    /// <summary>
    /// The key under which a win is recorded in MissionWins.
    /// </summary>
    protected virtual string ThisMission
    {
        get { return "MainMenu"; }
    }

    // All Structures call this when they are captured.
    protected virtual void OnStructureCaptured(Structure structure, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
        // The scorecard is updated before the per-type hook runs, so overrides already see the new
        // score. Monolith has no night variant here, and types not listed, such as Ruin or Port,
        // get no hook.
        LevelScorecard.BuildingCaptured(structure, oldFaction, newFaction);

        switch (structure.Type)
        {
            case Constants.PoiType.Keep:
            case Constants.PoiType.Keep_night:
                OnKeepCaptured(structure, oldFaction, newFaction);
                break;
            case Constants.PoiType.Monastery:
            case Constants.PoiType.Monastery_night:
                OnMonasteryCaptured(structure, oldFaction, newFaction);
                break;
            case Constants.PoiType.Monolith:
                OnMonolithCaptured(structure, oldFaction, newFaction);
                break;
            case Constants.PoiType.Tower:
            case Constants.PoiType.Tower_night:
                OnTowerCaptured(structure, oldFaction, newFaction);
                break;
            case Constants.PoiType.Town:
            case Constants.PoiType.Town_night:
                OnTownCaptured(structure, oldFaction, newFaction);
                break;
        }
    }

    // Allow derrived scenes to hook into the turn began event.
    protected virtual void OnTurnBegan(Constants.FactionType faction, int turn)
    {
        // At the start of each Decay turn, every Decay-owned structure with defenders heals them
        // by a fifth of their maximum. Example: defenders with 200 MaxHitpoints receive Heal(40).
        // This happens whichever faction the player controls.
        if (faction == Constants.FactionType.Decay)
        {
            foreach (PointOfInterest poi in mapManager.POIs)
            {
                var structure = poi as Structure;

                if (structure != null && structure.FactionType == Constants.FactionType.Decay && structure.Defenders != null)
                {
                    structure.Defenders.Heal(structure.Defenders.MaxHitpoints * 0.2f);
                }
            }
        }
    }

    // Allow derrived scenes to hook into the turn ended event.
    protected virtual void OnTurnEnded(Constants.FactionType faction, int turn)
    {

    }

    // Allow scenes to define what happens when the scene starts.
    protected virtual void OnSceneStart()
    {

    }

    // Allow a derived level to declare behavior when a spell is cast.
    protected virtual void OnSpellCast(Spell spell, Constants.FactionType castingFaction)
    {

    }

    // Track dead actors so that we can display them on the game over screen.
    protected virtual void OnActorDied(Actor actor, Actor attacker)
    {
        // Reached both from CombatantDied, subscribed in Awake, and from out-of-combat deaths, so
        // an override changes scoring for both paths.
        LevelScorecard.UnitKilled(actor);
    }

    // If an actor dies outside of combat, still count that actor.
    protected virtual void OnActorDiedOutOfCombat(Actor actor)
    {
        OnActorDied(actor, null);
    }

    // Hook into ActorEnteredForest to detect when an enemy unit enters our forest.
    protected virtual void OnActorEnteredForest(Actor actor, Map.Cell cell, int forestID)
    {

    }

    // Allow a level to implement custom onActorMoved functions.
    protected virtual void OnActorMoved(Actor actor, Map.Cell cell)
    {

    }

    // Allow a level to implement custom onActorMoving functions.
    protected virtual void OnActorMoving(Actor actor, Map.Cell cell)
    {

    }

    // Allow a level to hook into the end of the dialog system.
    protected virtual void OnDialogQueueEmpty()
    {
        // Returns the camera to the spot stored by SaveCameraPosition once all queued dialog has
        // been shown.
        if (_resetCamera)
        {
            RestoreCameraPosition();
        }
    }

    // Allow a scene to declare behaviors to be exhibited when the player captures an Idol.
    protected virtual void OnMonolithSpellAwarded(Monolith source, Spell spell, Constants.FactionType newFaction,
                                                  Constants.FactionType oldFaction)
    {
        // Only cares about player idol awards.
        if (newFaction == PlayerFaction)
        {
            // The pause is meant to end when OnSpellWindowCleared calls ResumeTurn.
            PauseTurn();
        }
    }

    // Allow a scene to declare behaviors to be exhibited when the player captures an idol.
    protected virtual void OnRuinIdolAwarded(IdolEffect effect)
    {
        PauseTurn();
    }

    // Allow a scene to delcare behavior to be exhibited when the spell window clears.
    protected virtual void OnSpellWindowCleared()
    {
        ResumeTurn();
    }

    // Allow derrived scenes to hook themselves up to the ActorSpawned events.
    protected virtual void OnKeepSpawnedUnit(Structure structure, Actor actor)
    {
    }

    protected virtual void OnTowerSpawnedUnit(Structure structure, Actor actor)
    {
    }

    protected virtual void OnMonasterySpawnedUnit(Structure structure, Actor actor)
    {
    }

    protected virtual void OnStructureSpawnedUnit(Structure structure, Actor actor)
    {
        // The spawn jingle plays only for Human structures. Monolith and Town have no spawn hook
        // in the switch below.
        if (structure.FactionType == Constants.FactionType.Human)
        {
            AudioManager.Instance.playSound("music/special/unit/spawn/music_special_unit_spawn_01",
                                            HBAudioType.Music);
        }

        switch (structure.Type)
        {
            case Constants.PoiType.Keep:
            case Constants.PoiType.Keep_night:
                OnKeepSpawnedUnit(structure, actor);
                break;
            case Constants.PoiType.Monastery:
            case Constants.PoiType.Monastery_night:
                OnMonasterySpawnedUnit(structure, actor);
                break;
            case Constants.PoiType.Tower:
            case Constants.PoiType.Tower_night:
                OnTowerSpawnedUnit(structure, actor);
                break;
        }
    }

    /// <summary>
    /// Called in Start in this order (POIs, then units, then AI goals) while Loading is true, and
    /// before the map event handlers are attached.
    /// </summary>
    protected abstract void CreateUnits( );

    protected abstract void CreatePOIs( );
    protected abstract void SetAIGoals( );

    // Triggers the OnActorMoving function declared in the derrived class.
    public void HookUpEvents(Actor actor)
    {
        // Each call adds the handlers again, so calling it twice for one actor makes each event
        // fire the hook twice.
        actor.Moving += new Action<Actor, Map.Cell>(OnActorMoving);
        actor.KilledOutOfCombat += new Action<Actor>(OnActorDiedOutOfCombat);
    }

    // Adds and registers an actor of a particular faction with the scene.
    public void AddActor(Actor actor, Constants.FactionType faction, int x, int y, bool active = true)
    {
        if (actor == null)
        {
            Bridaro.Common.Logger.LogMessage("Null reference passed to AddActor.", Bridaro.Common.Logger.LogType.Error);
            return;
        }

        // The actor may end up on a different cell from the requested (x, y), because the position
        // goes through NearestOpenCell.
        actor.Scene = this;
        actor.CellPosition = NearestOpenCell(actor, GetCell(x, y));
        _actorCount++;
        // The tag is the type plus the running count. Example: if the third actor added is of type
        // Knight, its tag is "Knight_3". Saves find actors again by tag, so a reloaded scene must
        // add actors in the same order to get the same tags.
        actor.Tag = actor.Type + "_" + _actorCount;
        actor.FactionType = faction;
        HookUpEvents(actor);
        actor.IsActive = active;
        MapManager.instance.OnActorAdded(actor);

        var hero = actor as Hero;
        
        if (hero != null)
        {
            // A hero's tag is replaced by its name, so two heroes with the same name share one
            // tag.
            hero.Tag = hero.Name;
            foreach (var spell in hero.Spells)
            {
                // Only spells the hero has at this moment are registered, at the PostHit stage, to
                // reach OnSpellCast.
                spell.Register(Spell.CastState.PostHit, OnSpellCast);
            }
        }
    }

    // Adds and registers a structure of a particular faction with the scene.
    public void AddPOI(PointOfInterest poi, Constants.FactionType faction, int x, int y, bool active = true)
    {
        if (poi == null)
        {
            Bridaro.Common.Logger.LogMessage("Null reference passed to AddPOI.", Bridaro.Common.Logger.LogType.Error);
            return;
        }
        poi.Scene = this;
        // Unlike actors, a POI is not moved to an open cell and sits exactly at (x, y).
        poi.CellPosition = GetCell(x, y);
        poi.Tag = Utility.GenerateTag(poi.Name, poi.CellPosition);
        poi.FactionType = faction;

        // An active POI has its visibility set to Visible, which drops any other flags. An
        // inactive one keeps its flags and gains Inactive.
        if (active)
        {
            poi.VisibleState = Constants.VisibleStates.Visible;
        }
        else
        {
            poi.VisibleState |= Constants.VisibleStates.Inactive;
        }
        
        poi.IsActive = active;

        // Catch structures.
        var structure = poi as Structure;
        if (structure != null)
        {
            // Every Structure sends captures and spawns through this scene, which is how scoring
            // and the per-type hooks are reached.
            structure.Captured += OnStructureCaptured;
            structure.SpawnedUnit += OnStructureSpawnedUnit;
        }

        // Clicks on interactables reach OnInteractableClicked through this handler.
        if (poi is Interactable)
        {
            (poi as Interactable).Interacting += OnInteractableClicked;
        }

        // Catch ruins.
        if (poi.Type == Constants.PoiType.Ruin)
        {
            ((Ruin)poi).AwardIdol += OnRuinIdolAwarded;
        }

        // Catch monoliths.
        if (poi.Type == Constants.PoiType.Monolith)
        {
            ((Monolith)poi).AwardSpell += OnMonolithSpellAwarded;
        }

        if (poi.Type == Constants.PoiType.Port)
        {
            ((Port)poi).Boarded += OnBoatBoarded;
            ((Port)poi).Arrived += OnBoatArrived;
        }

        // Used when GenerateTag gave no tag. A GUID suffix keeps the tag unique, but it is
        // different on every run.
        if (poi.Tag == null || poi.Tag == string.Empty)
        {
            SetTag(poi, poi.Type + System.Guid.NewGuid().ToString());
        }

        // Uses the mapManager field, which is set only in Start, so AddPOI works from CreatePOIs
        // onward but not before.
        mapManager.AddPOI(poi);
    }
    public void SetTag(Actor actor, string tag) { actor.Tag = tag; }
    public void SetTag(PointOfInterest poi, string tag) { poi.Tag = tag; }

    /// <summary>
    /// Forwards the faction's new spell type to the map manager.
    /// </summary>
    public void AddSpell(Constants.FactionType faction, SpellType spellType)
    {
        mapManager.AddSpell(faction, spellType);
    }

    // Get the cell at the scpecified (X, Y) position.
    public Map.Cell GetCell(int x, int y)
    {
        // All three Distance overloads and GetCell go to the Map singleton. The entity versions
        // use the entity's CellPosition.
        return Map.instance.GetCell(x, y);
    }

    // Find the distance between two cells.
    public int Distance(Map.Cell cell1, Map.Cell cell2)
    {
        return Map.instance.Distance(cell1, cell2);
    }

    // Find distance between cell and mapEntity
    public int Distance(Map.Cell cell1, MapEntity entity)
    {
        return Map.instance.Distance(cell1, entity.CellPosition);
    }

    // Find distance between two entities.
    public int Distance(MapEntity first, MapEntity second)
    {
        // Entity-to-entity distance reuses the cell-to-cell overload.
        return Distance(first.CellPosition, second.CellPosition);
    }

    /// <summary>
    /// Pauses the turn and, on a win, records the win, unlocks the completion achievement and the
    /// next mission, and applies the options. It then shows the end window with four actions.
    /// </summary>
    public virtual void MissionOver(bool wonMission)
    {
        PauseTurn();

        if (wonMission)
        {
            // Indexer assignment adds the key or overwrites it, so winning the same mission twice
            // does no harm.
            HighbornGameOptions.CurrentOptions.MissionWins[ThisMission] = true;
            PlayerServices.Instance.UnlockAchievment(CompletionAchievement);
            if (NextMission != "MainMenu")
            {
                HighbornGameOptions.CurrentOptions.MissionUnlocks[NextMission] = true;
            }
            HighbornGameOptions.Apply(false);
        }

        JSUIEventProxy.ForceInterationAllowance();

        // Reloads this scene by Name, which derived scenes set.
        System.Action restartAction = () =>
                {
                    mapManager.hudView.HideMissionEndWindow();
                    Application.LoadLevel(Name);
                };

        System.Action quitAction = () =>
                {
                    mapManager.hudView.HideMissionEndWindow();
                    Application.LoadLevel("MainMenu");
                };

        // For a real next mission with PersistentData present, the action stores the target and
        // loads LoadingScene. Without PersistentData it loads the mission directly.
        System.Action continueAction = () =>
                {
                    mapManager.hudView.HideMissionEndWindow();
                    if (NextMission == "MainMenu")
                    {
                        Application.LoadLevel(NextMission);
                        return;
                    }

                    GameObject persist = GameObject.Find("PersistentData");
                    if (persist != null)
                    {
                        PersistentData data = persist.GetComponent<PersistentData>();
                        data.LevelToLoad = NextMission;
                        Application.LoadLevel("LoadingScene");
                        // Application.LoadLevel does not switch scenes until the frame ends, so
                        // setting the flag after the call still reaches the next scene's Start,
                        // which then quicksaves.
                        data.Continuing = true;
                    }
                    else
                    {
                        Application.LoadLevel(NextMission);
                    }
                };

        // Declared as null first so that the lambda can refer to itself. When the load window
        // closes, the end window reappears with the same four actions, including this one.
        System.Action loadAction = null;
        loadAction = () =>
                {
                    mapManager.hudView.HideMissionEndWindow();
                    LoadSave.RegisterHandlers(null, () =>
                                                    mapManager.hudView.ShowMissionEndWindow(wonMission ? PlayerFaction : EnemyFaction, restartAction, quitAction, loadAction, continueAction), null);
                    LoadSave.ShowLoadSaveWindow(false);
                };

        // The player's faction is shown as the winner on a win, and the enemy's otherwise.
        mapManager.hudView.ShowMissionEndWindow(wonMission ? PlayerFaction : EnemyFaction,
                                                restartAction, quitAction, loadAction, continueAction);
    }

    public Map.Cell NearestOpenCell(MapEntity entity, Map.Cell cell)
    {
        // Delegates the choice to the map manager.
        return mapManager.NearestOpenCell(entity, cell);
    }

    /// <summary>
    /// Searches with the actor controller's CanLandOn rule. It returns null for any entity that is
    /// not an Actor or has no controller.
    /// </summary>
    public static Map.Cell NearestOpenCell(MapEntity entity, Map.Cell cell, bool includeTargetCell)
    {
        var actor = entity as Actor;

        return actor != null && actor.Controller != null ? Map.instance.pathfinder.NearestOpenCell(cell, actor.Controller.CanLandOn, false) : null;
    }

    public void SaveCameraPosition()
    {

        // Only one position is remembered, so a second save before a restore overwrites the first.
        _resetCamera = true;
        _cameraPosition = mapManager.GetMapCamera().transform.position;
    }

    public void RestoreCameraPosition()
    {
        // A restore with nothing saved does nothing, and a restore clears the flag, so a second
        // restore also does nothing.
        if (!_resetCamera)
        {
            return;
        }

        PanToPosition(_cameraPosition);
        _resetCamera = false;
    }

    /// <summary>
    /// Logs a warning and leaves the actor unchanged if it is null, has no AIAgent controller, or
    /// belongs to the player's faction.
    /// </summary>
    public void SetGoal(Actor actor, AIGoal goal)
    {

        if (actor == null)
        {
            Bridaro.Common.Logger.LogMessage("Null actor passed to SetGoal.", Bridaro.Common.Logger.LogType.Warning);
            return;
        }

        AIAgent ai = actor.Controller as AIAgent;

        if (ai == null || actor == null || actor.FactionType == PlayerFaction)
        {
            Bridaro.Common.Logger.LogMessage("Attempted to set the goal of a non AI unit.", Bridaro.Common.Logger.LogType.Warning);
            return;
        }

        ai.PrimaryGoal = goal;
    }

    public void SetGoal(Actor actor, AIGoal goal, int reactionRadius)
    {
        // The radius is set before SetGoal's checks run, so a non-AI actor fails with an
        // InvalidCastException here instead of getting SetGoal's warning.
        SetReactionRadius(actor, reactionRadius);
        SetGoal(actor, goal);
    }

    /// <summary>
    /// Replaces all interrupts with one nearby-enemy check and one nearby-structure check, both
    /// using the same range. The hard cast throws if the controller is not an AIAgent.
    /// </summary>
    public void SetReactionRadius(Actor actor, int range)
    {
        var controller = (AIAgent)actor.Controller;
        controller.Interrupts.Clear();
        controller.Interrupts.Add(new AIInterruptNearbyEnemy(range));
        controller.Interrupts.Add(new AIInterruptNearbyStructure(range));
    }

    public void DisableInterrupts(Actor actor)
    {
        // Also sets InterruptResist to 100, alongside clearing the list.
        var controller = (AIAgent)actor.Controller;
        controller.Interrupts.Clear();
        controller.InterruptResist = 100;
    }

    public void ConvertActor(Actor actor)
    {
        mapManager.ConvertActor(actor);
    }

    /// <summary>
    /// Only this overload notifies MapManager.OnActorAdded. The goal-taking overloads just activate
    /// the actor and give it an attack goal.
    /// </summary>
    public void SpawnActor(Actor actor)
    {
        actor.IsActive = true;
        MapManager.instance.OnActorAdded(actor);
    }

    public void SpawnActor(Actor actor, Actor aiGoal)
    {
        actor.IsActive = true;
        SetGoal(actor, new AIGoalAttack(aiGoal));
    }

    public void SpawnActor(Actor actor, Structure poiGoal)
    {
        actor.IsActive = true;
        SetGoal(actor, new AIGoalAttack(poiGoal));
    }

    public void SpawnPOI(PointOfInterest poi)
    {
        poi.IsActive = true;
    }

    public void DisplayDialog()
    {
        mapManager.ShowDialog();
    }

    public void PanToPosition(Vector3 position)
    {
        mapManager.PanToPosition(position);
    }

    public void PanToActor(Actor actor)
    {
        mapManager.PanToActor(actor);
    }

    /// <summary>
    /// Identical to PanToActor, and PanZoomToPOI likewise matches PanToPOI.
    /// </summary>
    public void PanZoomToActor(Actor actor)
    {
        PanToActor(actor);
    }

    public void PanToPOI(PointOfInterest poi)
    {
        mapManager.PanToPOI(poi);
    }

    public void PanZoomToPOI(PointOfInterest poi)
    {
        PanToPOI(poi);
    }

    public void PauseTurn()
    {
        mapManager.Pause();
    }

    public void ResumeTurn()
    {
        mapManager.Resume();
    }

    public void QueueDialogText(Actor actor, string text)
    {
        mapManager.QueueDialogText(actor, text);
    }

    public void QueueDialogText(string speakerNameID, string dialog, Actor actor)
    {
        mapManager.QueueDialogText(speakerNameID, dialog, actor);
    }

    public void QueueDialogText(string speakerName, string text, Constants.FactionType faction, string portraitSpriteName, bool isHero)
    {
        mapManager.QueueDialogText(speakerName, text, faction, portraitSpriteName, isHero);
    }

    protected virtual void Awake()
    {
        // Runs before Start, so combat deaths are scored from the first frame, and the scorecard
        // exists before CreateUnits adds anything.
        _combatManager = CombatManager.Instance;
        _combatManager.CombatantDied += OnActorDied;

        LevelScorecard = new Scorecard();
    }

    // Construct the level
    protected virtual void Start()
    {
        // Everything that uses the mapManager field, such as AddPOI, the Pan methods and
        // PlayerFaction, works only after this assignment.
        mapManager = MapManager.instance;
        mapManager.Scene = this;
        _globalAchievements = new GlobalAchievements();

        UndoManager.Instance.Clear();

        // Add all actors and POIs to the game.
        Loading = true;
        CreatePOIs();
        CreateUnits();
        SetAIGoals();
        Loading = false;

        // Register event handlers.
        mapManager.TurnBegan += OnTurnBegan;
        mapManager.TurnEnded += OnTurnEnded;
        mapManager.SpellCast += OnSpellCast;
        mapManager.ActorEnteredForest += OnActorEnteredForest;
        mapManager.ActorMoved += OnActorMoved;
        mapManager.DialogQueueEmpty += OnDialogQueueEmpty;
        mapManager.combatManager.CombatEnded += OnCombatEnded;
        mapManager.CameraPanFinished += OnCameraPanFinished;
        mapManager.SpellWindowCleared += OnSpellWindowCleared;

        missionState = MissionStates.Playing;

        GameObject ambiantGO = GameObject.Find("AmbientSounds");
        if (ambiantGO == null)
        {
            Bridaro.Common.Logger.LogMessage("Level " + Name + " has no ambient sounds.", Bridaro.Common.Logger.LogType.Warning);
        }
        else
        {
            AudioManager.Instance.playSound("music/chapter/music_chapter_01", HBAudioType.Music);
            AudioSource[] sources = ambiantGO.GetComponentsInChildren<AudioSource>();
            foreach (AudioSource src in sources)
            {
                // Scales each ambient source by master times SFX. Example: a source at 0.8 with
                // master 1.0 and SFX 0.5 ends at 0.4. The chapter music also plays only when the
                // AmbientSounds object exists.
                src.volume *= AudioManager.Instance.AudioLevels[HBAudioType.Master] * AudioManager.Instance.AudioLevels[HBAudioType.SFX];
            }
        }

        // If we specified a file to load from, load from that file.
        if (LoadSave.PendingItem != string.Empty)
        {
            Loading = true;
            MapManager.instance.LoadScene(Constants.WriteablePath + "/" + LoadSave.PendingItem);
            LoadSave.PendingItem = string.Empty;
            Loading = false;
        }
        else
        {
            GameObject persist = GameObject.Find("PersistentData");

            // Check if we are continuing from a previous level.
            if (persist != null)
            {
                PersistentData data = persist.GetComponent<PersistentData>();

                // The flag set by MissionOver's continue action is cleared here, and a quicksave
                // is made at the start of the new mission.
                if (data.Continuing)
                {
                    data.Continuing = false;
                    MapManager.instance.Quicksave(true);
                }
            }

            // Fire the on scene start
            OnSceneStart();
        }

        // Update the fog of war.
        foreach (Faction f in MapManager.instance.Factions)
        {
            // Runs on both the load and new-game paths, so every faction's forest visibility
            // matches the final state.
            f.UpdateForestVisibility();
        }
    }

    protected virtual void Update()
    {
        OnUpdate();
    }
    protected virtual void OnUpdate()
    {
        // The null check covers the case where DoUpdate has no subscribers.
        if (DoUpdate != null)
            DoUpdate();
    }

    public virtual bool Deserialize(Dictionary<string, object> dict)
    {
        try
        {
            var loadedState = dict["missionState"] as string;

            // Enum.Parse throws on a null or unknown name, which ends up in the catch.
            missionState = (MissionStates)Enum.Parse(typeof (MissionStates), loadedState);

            var score = (Dictionary<string, object>) dict["Score"];
            // The return value is ignored, and Scorecard.Deserialize reports failure without
            // throwing, so a bad score block does not fail the scene load.
            LevelScorecard.Deserialize(score);

            // _globalAchievements is created in Start, so a scene can only be deserialized after
            // Start has run.
            _globalAchievements.Deserialize((Dictionary<string, object>)dict["globalAchievements"]);
        }
        catch (Exception exception)
        {
            Bridaro.Common.Logger.LogMessage("An error occurred deserializing " + Name + ": " + exception.Message, Bridaro.Common.Logger.LogType.Warning);
            return false;
        }
        return true;
    }

    // Save the scene to a Dictionary.
    public virtual Dictionary<string, object> Serialize()
    {
        var dict = new Dictionary<string, object>();
        // These keys must match the ones Deserialize reads, including the capital S in "Score".
        dict.Add("missionState", missionState);
        dict.Add("Score", LevelScorecard.Serialize());
        dict.Add("globalAchievements", _globalAchievements.Serialize());

        return dict;
    }
}

/// <summary>
/// Ties one actor to a home cell. A kill marks it dead and resets the countdown to respawnTurns,
/// and Respawn brings it back at full stats. The parameterless constructor is for loading, where
/// Deserialize supplies the actor and subscribes again.
/// </summary>
public class RespawnController : IJSSerializable {
    public Actor actor;
    public Map.Cell respawnCell;
    private int _respawnTurns;
    public int respawnTurnsRemaining;
    public bool isDead;

    public RespawnController(Actor _actor, MapEntity _home)
    {
        actor = _actor;
        actor.Killed += OnActorDied;
        respawnCell = _home.CellPosition;
        // Goes through the property, so the remaining count also starts at 2.
        respawnTurns = 2;
    }

    public RespawnController()
    {

    }

    private void OnActorDied(Actor actor) {
        isDead = true;
        // Example: with respawnTurns at 2, each death sets the remaining count back to 2.
        respawnTurnsRemaining = respawnTurns;
    }

    public void Respawn() {
        isDead = false;

        // Stats are reset before the actor is moved home and reactivated.
        actor.ResetStats();

        actor.CellPosition = respawnCell;
        actor.IsActive = true;
    }

    public int respawnTurns {
        get { return _respawnTurns; }

        // Setting the total also resets the remaining count, so any assignment order must set the
        // total first.
        set { respawnTurnsRemaining = value; _respawnTurns = value; }
    }

    public virtual bool Deserialize(Dictionary<string, object> dict)
    {
        try
        {
            string actorTag = dict["actor"] as string;
            // If no actor has the saved tag, the subscription on the next line throws and the load
            // returns false. Each successful call adds the Killed handler again.
            actor = MapManager.instance.FindActorByTag(actorTag);
            actor.Killed += OnActorDied;

            var respawnCellX = Convert.ToInt32(dict["respawnCellX"]);
            var respawnCellY = Convert.ToInt32(dict["respawnCellY"]);
            respawnCell = Map.instance.GetCell(respawnCellX, respawnCellY);

            respawnTurns = Convert.ToInt32(dict["respawnTurns"]);
            // Read after respawnTurns because that setter overwrites the remaining count.
            respawnTurnsRemaining = Convert.ToInt32(dict["respawnTurnsRemaining"]);
        }
        catch (Exception exception)
        {
            Bridaro.Common.Logger.LogMessage("An error occurred deserializing RespawnController: " + exception.Message, Bridaro.Common.Logger.LogType.Warning);
            return false;
        }

        return true;
    }

    public virtual Dictionary<string, object> Serialize()
    {
        var dict = new Dictionary<string, object>();
        // The actor is saved only by Tag, so loading depends on the rebuilt scene producing the
        // same tag.
        dict.Add("actor", actor.Tag);
        dict.Add("respawnCellX", respawnCell.x);
        dict.Add("respawnCellY", respawnCell.y);
        dict.Add("respawnTurns", respawnTurns);
        dict.Add("respawnTurnsRemaining", respawnTurnsRemaining);

        return dict;
    }
}
