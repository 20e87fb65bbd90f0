/*
 * Stands in for both the faction model and the HUD model in a HUD test scene, so the map-mode HUD
 * view and its development controller can run without a real map. Start builds a fixed list of
 * seven actors and creates the view and controller around this object. It then queues four story
 * dialog lines that advance each time the dialog window is cleared, and fills a spell table from
 * twelve monolith points of interest. Update ticks the view every frame.
 */
using System;
using System.Collections.Generic;
using Bridaro.Common;
using UnityEngine;
using Logger = Bridaro.Common.Logger;

public class HudDevelopmentSceneScript : MonoBehaviour, IFactionModel, IMapModeHudModel
{
    MapModeHudView _hud;
    List<Actor> _units;
    private List<DialogInfo> _dialogQueue;

    public event Action<Actor> ActorAdded;
    public event Action<Actor, Map.Cell, Map.Cell> CheckForestLanding;
    public event Action<MapEntity> EnemySelectionChanged;
    public event Action<MapEntity> FriendlySelectionChanged;
    public event Action POISpellsChanged;
    public MapEntity EnemySelection { get; set; }
    public MapEntity FriendlySelection { get; set; }
    public Dictionary<int, bool> Forests { get; set; }
    public Faction PlayerFaction { get; set; }
    public Faction EnemyFaction { get; set;}
    public void OnActorEnteredForest(Actor actor, Map.Cell cell, int forestID)
    {
        
    }

    /// <summary>
    /// Null until Start runs; the controller reads this list in its constructor, so it must be
    /// filled first.
    /// </summary>
    public List<Actor> Actors {
        get { return _units; }
        private set { _units = value; }
    }
    public Dictionary<PointOfInterest, Spell> POISpells { get; set;}

    private HudDevController Controller { get; set; }

    void Awake()
    {

    }

    void Start()
    {
        // The actors are added before the controller is built so its first selection finds them:
        // the friendly Paladin at index 0 and the enemy Skeleton at index 6.
        _units = new List<Actor>();

        _units.Add(Hero.CreateInstance(Constants.UnitType.Paladin));
        _units.Add(Actor.CreateInstance(Constants.UnitType.Archer));
        _units.Add(Actor.CreateInstance(Constants.UnitType.Knight));
        _units.Add(Hero.CreateInstance(Constants.UnitType.DragonMonty));
        _units.Add(Hero.CreateInstance(Constants.UnitType.Rogue));
        _units.Add(Hero.CreateInstance(Constants.UnitType.Mage));
        _units.Add(Actor.CreateInstance(Constants.UnitType.Skeleton));


        // This object is passed as both models.
        _hud = new MapModeHudView(this, this, false);
        Controller = new HudDevController(_hud, this, this);

        // Any exception during dialog setup is swallowed so the spell table below is still filled.
        // The first line is shown before the Cleared handler is attached; each later clear pulls
        // the next line.
        try {
            ResetDialogTest();
            _hud.DialogWindow.Cleared += DisplayNextDialog;
        }
        catch(Exception) {

        }

        POISpells = new Dictionary<PointOfInterest, Spell>();
        var poiNames = new List<SpellType>() { SpellType.Lightning, SpellType.MagicalBoost, SpellType.Freeze, SpellType.Enfeeble,
                                               SpellType.ChillOut, SpellType.Chaos, SpellType.MindControl, SpellType.PhysicalBoost, 
                                               SpellType.PhysicalWard, SpellType.VictoryBalloons, SpellType.Trample, SpellType.LifeTap};
        // Each Monolith.CreateInstance call returns a new key object, so the twelve entries never
        // collide; the cast expects each instance to be a Monolith.
        foreach(var poiName in poiNames)
        {
            PointOfInterest poi = Monolith.CreateInstance(poiName);
            POISpells.Add(poi, ((Monolith)poi).Spell);
        }

        _hud.IsDirty = true;
    }

    void PreventWarnings()
    {
        ActorAdded(null);
        CheckForestLanding(null, null, null);
        EnemySelectionChanged(null);
        FriendlySelectionChanged(null);
        POISpellsChanged();

    }
    private struct DialogInfo
    {
        public Actor actor;
        public string stringTableKey;
    };

    /// <summary>
    /// Replaces any remaining queue with the four lines and shows the first one at once.
    /// </summary>
    private void ResetDialogTest()
    {
        _dialogQueue = new List<DialogInfo>();
        _dialogQueue.Add(new DialogInfo() { actor = Hero.CreateInstance(Constants.UnitType.Paladin),
                                            stringTableKey = "STORY.C01M01.MISSION_START1.PALADIN" });
        _dialogQueue.Add(new DialogInfo() { actor = Hero.CreateInstance(Constants.UnitType.MinotaurChampion),
                                            stringTableKey = "STORY.C01M01.MISSION_START2.MINOTAUR" });
        _dialogQueue.Add(new DialogInfo() { actor = Hero.CreateInstance(Constants.UnitType.Paladin),
                                            stringTableKey = "STORY.C01M01.MISSION_START3.PALADIN" });
        _dialogQueue.Add(new DialogInfo() { actor = Hero.CreateInstance(Constants.UnitType.Paladin),
                                            stringTableKey = "STORY.C01M01.MISSION_START4.PALADIN" });

        DisplayNextDialog();
    }

    /// <summary>
    /// Takes lines from the front so they appear in queue order, and once the queue is empty the
    /// next clear hides the window. A failed string lookup or display is ignored, and that line is
    /// skipped.
    /// </summary>
    private void DisplayNextDialog()
    {
        if (_dialogQueue.Count > 0)
        {
            DialogInfo info = _dialogQueue[0];
            _dialogQueue.RemoveAt(0);
            try {
                _hud.DialogWindow.DisplayDialog(info.actor, StringTable.GetString(info.stringTableKey));
            }
            catch(Exception){    
            }
        }
        else
        {
            _hud.DialogWindow.Hide();
        }
    }

    public void Update()
    {
        _hud.Tick();
    }
}
