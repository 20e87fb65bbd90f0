/*
 * Scripts one campaign mission on top of BaseScene. It places the Highborn and Decay units and the
 * map structures, gives Decay units AI goals, and then runs story dialog, camera pans, gate
 * openings, flyer spawns and a dragon spell from the engine's event overrides. A handler typically
 * pauses the turn and either queues dialog or starts a pan. OnDialogQueueEmpty and
 * OnCameraPanFinished then advance one of three state enums and choose the next pan or dialog, so
 * each step waits for the one before it. The mission is won when the dragon is dead and the hero
 * stands on a platform cell, and lost when the hero dies. One-shot flags and counters go through
 * Serialize and Deserialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bridaro.Common;

/// <summary>
/// Holds the actors and POIs built in CreateUnits and CreatePOIs in fields, so the event handlers
/// can compare their actor, town or cell arguments against them by reference.
/// </summary>
public class C01M05 : BaseScene
{
  // Identifiers
  private Actor Enzo;

  /// <summary>
  /// Speaks the middle line of the Highborn turn-2 dialog.
  /// </summary>
  private Actor sorceress1;

  /// <summary>
  /// Carries the tag "hbArcher2", one of the units that breaks the CANNON_FODDER achievement if it
  /// dies.
  /// </summary>
  private Actor hbArcher;

  private Actor flyer;
  /// <summary>
  /// Decay hero. Its death sets dragonDefeated, which is half of the win condition. It is also the
  /// caster of DragonFear.
  /// </summary>
  private Actor Dragon;
  /// <summary>
  /// Flyers one to six are added with the last AddActor argument set to false. They appear only
  /// later, in pairs, when SpawnActor is called from the scripted pan sequences.
  /// </summary>
  private Actor flyer1;
  private Actor flyer2;
  private Actor flyer3;
  private Actor flyer4;
  private Actor flyer5;
  private Actor flyer6;
  private Actor archer1;
  private Actor archer2;
  private Actor catapult1;
  private Actor catapult2;
  private Actor dwarf1;
  private Actor dwarf2;
  private Actor dwarf3;
  private Actor dwarf4;
  private Actor imp1;
  private Actor imp2;
  private Actor imp3;
  private Actor imp4;
  private Actor tesla;
  private Actor wildworm;
  private Actor militia1;
  private Actor militia2;
  private Actor militia3;
  /// <summary>
  /// Capturing town1, town2 or town3 opens the gate of the same number. town4 opens gate4 and does
  /// not count toward townCaptureCount.
  /// </summary>
  private Structure town1;
  private Structure town2;
  private Structure town3;
  private Structure town4;
  private Structure keep1;
  /// <summary>
  /// These three structures are added with the last AddPOI argument set to false. They are only
  /// used as camera targets for PanZoomToPOI.
  /// </summary>
  private Structure fakePOI;
  private Structure fakePOI2;
  private Structure fakePOI3;
  /// <summary>
  /// Blockers owned by Decay. OnCameraPanFinished sets IsActive to false to open one, and hides the
  /// matching gate model at the same time.
  /// </summary>
  private Blocker gate1;
  private Blocker gate2;
  private Blocker gate3;
  private Blocker gate4;
  /// <summary>
  /// The two ports are linked to each other through their Other fields in CreatePOIs.
  /// </summary>
  private Port port1;
  private Port port2;
  private Ruin ruin;
  private Structure monastery1;
  private Structure monastery2;
  private Monolith monolith1;
  private Monolith monolith2;
  private Monolith monolith3;
  /// <summary>
  /// Cells for the extra war machines, which are created only when testing is true. Nine entries
  /// give tags testWarMachine1 through testWarMachine9.
  /// </summary>
  private Vector2[] warMachines = { new Vector2(20, 0), new Vector2(11, 10), new Vector2(15, 14), new Vector2(17, 18), new Vector2(23, 13), new Vector2(4, 22), new Vector2(5, 22), new Vector2(6, 22), new Vector2(7, 22) };
  /// <summary>
  /// When true, the hero starts near the platform at (8,22) instead of (0,5), and the war machines
  /// are added.
  /// </summary>
  private bool testing = MapPickerFlags.UseTestingUnits;
  /// <summary>
  /// Effect spawned over each flyer as it appears. It is parented to the flyer's transform so the
  /// two move together.
  /// </summary>
  private GameObject _poofPrefab;

  /// <summary>
  /// The gate to open when the next camera pan finishes. OnCameraPanFinished resets it to None
  /// before acting, so a later pan cannot open the same gate again.
  /// </summary>
  private enum GateStates
  {
    Gate1,
    Gate2,
    Gate3,
    Gate4,
    None
  }

  /// <summary>
  /// The step reached in the mid-mission sequences. It changes from OnTownCaptured,
  /// OnActorEnteredForest, OnDialogQueueEmpty and OnCameraPanFinished; for example
  /// SecondTownCaptured goes to Intermediate1, then Intermediate2, then None.
  /// </summary>
  private enum DialogStates
  {
    FirstTownCaptured,
    SecondTownCaptured,
    Intermediate1,
    Intermediate2,
    ThirdTownCaptured,
    Forest10Dialog,
    Done,
    None
  }

  /// <summary>
  /// The opening tour runs Enzo1, Gate, Dragon, Flyer, Enzo and then None. Each dialog end pans the
  /// camera to the next target, and each pan end plays that target's speech.
  /// </summary>
  private enum StartupSpeechState
  {
    Enzo1,
    Gate,
    Dragon,
    Flyer,
    Enzo,
    None
  }

  // Locals
  private GateStates gateState = GateStates.None;
  /// <summary>
  /// Starts as None, so neither switch over it does anything until an event sets a step.
  /// </summary>
  private DialogStates dialogState = DialogStates.None;
  private StartupSpeechState speechState = StartupSpeechState.None;
  private bool forest2DialogPlayed = false;
  private bool forest3DialogPlayed = false;
  private bool forest10DialogPlayed = false;
  private bool forest11DialogPlayed = false;
  /// <summary>
  /// Set at the start of a Decay turn after the roar dialog is queued. The spell is actually cast
  /// in OnDialogQueueEmpty once that dialog closes, and the cast's completion callback clears the
  /// flag.
  /// </summary>
  private bool castDragonFear = false;
  /// <summary>
  /// Set by the first FieryBreath cast and cleared once OnCombatEnded has played its dialog.
  /// </summary>
  private bool fieryBreathCast = false;
  private bool dragonDefeated = false;
  /// <summary>
  /// Armed when a non-Decay unit first enters a cellSet1 cell or forest 3. It is consumed at the
  /// start of the next Decay turn.
  /// </summary>
  private bool prepareToCastDragonFear = false;
  private bool councilDialogDone = false;
  /// <summary>
  /// Refreshed each time CheckFinishMission runs, from the hero's current cell.
  /// </summary>
  private bool enzoReachedPlatform = false;
  /// <summary>
  /// Keeps the second flyer pair from spawning more than once while dialogState stays
  /// Intermediate1.
  /// </summary>
  private bool secondSpawn = false;
  /// <summary>
  /// Counts player captures of towns other than town4. After the third capture it is set to 99, so
  /// later captures match no case.
  /// </summary>
  private int townCaptureCount = 0;
  /// <summary>
  /// Trigger cells for the dragon roar. The set is cleared on first entry, so it fires once. An
  /// empty set is saved as a count of 0 so the trigger stays spent after a load.
  /// </summary>
  private HashSet<CellPos> cellSet1;
  /// <summary>
  /// Platform cells where the hero must stand to win. The set includes (4,21), the dragon's
  /// starting cell.
  /// </summary>
  private HashSet<CellPos> cellSet2;
  /// <summary>
  /// Becomes true as soon as any unit listed below dies, and stays true.
  /// </summary>
  private bool _failedAchievementCannonFodder = false;
  /// <summary>
  /// Compared against Actor.Tag in OnActorDied. The entries match the tags given to the player's
  /// starting units in CreateUnits.
  /// </summary>
  private string[] _achievementCannonFodderUnits = {
    "enzo",
    "hbArcher1",
    "hbArcher2",
    "catapult3",
    "dwarf5",
    "dwarf6",
    "knight1",
    "knight2",
    "sorceress1",
    "sorceress2",
    "tesla1"
  };

    protected override string CompletionAchievement { get { return "CHEEVO_COMPLETED_C01M05"; } }
    /// <summary>
    /// Mission names come from the Missions enum, through ToString.
    /// </summary>
    protected override string NextMission { get { return Missions.C01M06.ToString(); } }
    protected override string ThisMission { get { return Missions.C01M05.ToString(); } }
    /// <summary>
    /// Only records the first FieryBreath cast, whatever faction cast it. The dialog waits for
    /// OnCombatEnded so it does not interrupt combat.
    /// </summary>
    protected override void OnSpellCast(Spell spell, Constants.FactionType castingFaction)
  {
    if (spell.Type == SpellType.FieryBreath && !fieryBreathCast)
    {
      fieryBreathCast = true;
    }
  }
  /// <summary>
  /// Clearing the flag after the dialog lets a later FieryBreath cast set it again, and play the
  /// dialog again after that combat.
  /// </summary>
  protected override void OnCombatEnded()
  {
    if (fieryBreathCast)
    {
      PauseTurn();
      QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.FIRST_FIERY_BREATH1.DRAGON"));
      QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.FIRST_FIERY_BREATH2.MAGE"));
      QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.FIRST_FIERY_BREATH3.DRAGON"));
      DisplayDialog();
      fieryBreathCast = false;
    }
  }
  /// <summary>
  /// Scene objects looked up by name in Start. Their MeshRenderer is turned off when the matching
  /// gate opens, and PostLoad syncs it back to the gate's state.
  /// </summary>
  private GameObject gateModel1;
  private GameObject gateModel2;
  private GameObject gateModel3;
  private GameObject gateModel4;

  // Methods
  protected override void Start()
  {
    // The name set here is also used by Deserialize in its error message.
    Name = "C01M05";
    // Eight trigger cells across rows 15 and 16. A non-Decay unit entering any of them arms
    // DragonFear.
    cellSet1 = new HashSet<CellPos>();
    cellSet1.Add(new CellPos() { x = 8, y = 16 });
    cellSet1.Add(new CellPos() { x = 9, y = 16 });
    cellSet1.Add(new CellPos() { x = 10, y = 16 });
    cellSet1.Add(new CellPos() { x = 11, y = 16 });
    cellSet1.Add(new CellPos() { x = 7, y = 15 });
    cellSet1.Add(new CellPos() { x = 8, y = 15 });
    cellSet1.Add(new CellPos() { x = 9, y = 15 });
    cellSet1.Add(new CellPos() { x = 10, y = 15 });
    // Seven platform cells across rows 20 to 22.
    cellSet2 = new HashSet<CellPos>();
    cellSet2.Add(new CellPos() { x = 4, y = 22 });
    cellSet2.Add(new CellPos() { x = 5, y = 22 });
    cellSet2.Add(new CellPos() { x = 3, y = 21 });
    cellSet2.Add(new CellPos() { x = 4, y = 21 });
    cellSet2.Add(new CellPos() { x = 5, y = 21 });
    cellSet2.Add(new CellPos() { x = 4, y = 20 });
    cellSet2.Add(new CellPos() { x = 5, y = 20 });
    // Loaded once here and instantiated for every flyer spawn.
    _poofPrefab = (Resources.Load("Effects/Poof") as GameObject);
    // The gate models must be found before any gate can open or PostLoad can run, because both
    // dereference these fields without checks.
    gateModel1 = GameObject.Find("ironGate1");
    gateModel2 = GameObject.Find("ironGate2");
    gateModel3 = GameObject.Find("ironGate3");
    gateModel4 = GameObject.Find("ironGate4");
    base.Start();
    // Saves an undo point after base setup has run.
    UndoManager.Instance.Save();
  }
  /// <summary>
  /// Starts the opening tour. Turn play stays paused until OnCameraPanFinished reaches the Enzo
  /// state and resumes it.
  /// </summary>
  protected override void OnSceneStart()
  {
    PauseTurn();
    PanZoomToPOI(fakePOI);
    speechState = StartupSpeechState.Enzo1;
  }

  protected override void OnTurnBegan(Constants.FactionType faction, int turn)
  {
    base.OnTurnBegan(faction, turn);
    // Runs on turn 2 only for the Highborn faction. The camera position is saved so
    // OnDialogQueueEmpty can restore it.
    if (faction == Constants.FactionType.Highborn && turn == 2)
    {
      SaveCameraPosition();
      PauseTurn();
      QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.TURN2_DIALOG1.MAGE"));
      QueueDialogText(sorceress1, StringTable.GetString("STORY.C01M05.TURN2_DIALOG2.SORCERESSES"));
      QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.TURN2_DIALOG3.MAGE"));
      DisplayDialog();
    }
    // The first Decay turn after a trigger plays the roar dialog. Setting castDragonFear makes
    // OnDialogQueueEmpty cast the spell once the dialog closes, and clearing
    // prepareToCastDragonFear keeps this to one turn per arming.
    if (faction == Constants.FactionType.Decay &&
      prepareToCastDragonFear)
    {
      PauseTurn();
      PanZoomToActor(Enzo);
      QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.DRAGON_ROAR_21.DRAGON"));
      QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.DRAGON_ROAR_22.MAGE"));
      QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.DRAGON_ROAR_23.DRAGON"));
      DisplayDialog();
      castDragonFear = true;
      prepareToCastDragonFear = false;
    }
  }
  protected override void OnTurnEnded(Constants.FactionType faction, int turn)
  {
  }
  /// <summary>
  /// Completion handler for the single DragonFear cast. It removes itself, so it does not run for
  /// other spell casts, and then resumes the combat paused at the cast.
  /// </summary>
  private void OnDragonFearFinished(Spell unused)
  {
    // Unregister.
    SpellCastController.Instance.SpellCastFinished -= OnDragonFearFinished;
    // Resume combat.
    MapManager.instance.ResumeCombat();
  }

  /// <summary>
  /// Runs after every dialog sequence and advances whichever scripted sequence is active. Several
  /// switches can act in one call, because dialogState and speechState are independent.
  /// </summary>
  protected override void OnDialogQueueEmpty()
  {
    base.OnDialogQueueEmpty();
    // The win or loss dialog has now finished, so the mission is ended with the result recorded in
    // missionState.
    if (missionState != MissionStates.Playing)
    {
      MissionOver(missionState == MissionStates.Won);
    }
    else
    {
      // Once the dragon is dead, every dialog end checks the win again. This covers a hero who is
      // already standing on the platform when the dragon dies.
      if (dragonDefeated)
      {
        CheckFinishMission();
      }

      ResumeTurn();

      RestoreCameraPosition();
      // The handler is subscribed before the cast so the finish event is not missed. Combat is
      // paused after the cast starts and resumed by OnDragonFearFinished.
      if (castDragonFear)
      {
        Logger.LogMessage("Casting Dragon Fear spell.", Logger.LogType.Spells);
        // Register
        SpellCastController.Instance.SpellCastFinished += OnDragonFearFinished;
        // The Dragon was created with Hero.CreateInstance, so this cast is expected to succeed.
        Hero h = Dragon as Hero;
        h.GetSpell(SpellType.DragonFear).Cast(Dragon, Dragon.CellPosition, delegate
        {
          castDragonFear = false;
        });
        MapManager.instance.PauseCombat();
      }
      switch (dialogState)
      {
        case DialogStates.FirstTownCaptured:
          RestoreCameraPosition();
          break;

        // Moves on to Intermediate1 and pans to the flyer area. When the pan finishes, the second
        // flyer pair spawns.
        case DialogStates.SecondTownCaptured:
          dialogState = DialogStates.Intermediate1;
          PanZoomToPOI(fakePOI3);
          break;

        case DialogStates.Intermediate2:
          dialogState = DialogStates.None;
          RestoreCameraPosition();
          break;

        // The dragon's reaction radius goes from 0 to 6 here, so it starts reacting to nearby
        // units. This is followed by a further dialog, whose end lands in the Done case.
        case DialogStates.ThirdTownCaptured:
          SetReactionRadius(Dragon, 6);
          SaveCameraPosition();
          PanZoomToActor(Dragon);
          PauseTurn();
          QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.3RD_GATE_DRAGON2.DRAGON"));
          QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.3RD_GATE_DRAGON3.MAGE"));
          DisplayDialog();
          dialogState = DialogStates.Done;
          break;

        case DialogStates.Forest10Dialog:
          RestoreCameraPosition();
          break;

        case DialogStates.Done:
          RestoreCameraPosition();
          dialogState = DialogStates.None;
          break;
      }
      // A speechState of Enzo is left unchanged here. The tour ends in OnCameraPanFinished once
      // the pan to fakePOI completes.
      switch (speechState)
      {
        case StartupSpeechState.Enzo1:
          speechState = StartupSpeechState.Gate;
          PanZoomToPOI(gate2);
          break;

        case StartupSpeechState.Gate:
          speechState = StartupSpeechState.Dragon;
          PanZoomToPOI(fakePOI2);
          break;

        case StartupSpeechState.Dragon:
          speechState = StartupSpeechState.Flyer;
          PanZoomToPOI(fakePOI3);
          break;

        case StartupSpeechState.Flyer:
          speechState = StartupSpeechState.Enzo;
          PanZoomToPOI(fakePOI);
          break;

        default:
          break;
      }
    }
  }
  protected override void OnCameraPanFinished()
  {
    base.OnCameraPanFinished();

    // Gate cases are set by OnTownCaptured just before it pans to that gate. The gate therefore
    // opens visibly once the camera arrives.
    switch (gateState)
    {
      case GateStates.Gate1:
        gateState = GateStates.None;
        gate1.IsActive = false;
        gateModel1.GetComponent<MeshRenderer>().renderer.enabled = false;
        AudioManager.Instance.playSound("poi/gate/Gate01", HBAudioType.SFX);
        break;

      case GateStates.Gate2:
        gateState = GateStates.None;
        gate2.IsActive = false;
        gateModel2.GetComponent<MeshRenderer>().renderer.enabled = false;
        AudioManager.Instance.playSound("poi/gate/Gate01", HBAudioType.SFX);
        break;

      case GateStates.Gate3:
        gateState = GateStates.None;
        gate3.IsActive = false;
        gateModel3.GetComponent<MeshRenderer>().renderer.enabled = false;
        AudioManager.Instance.playSound("poi/gate/Gate01", HBAudioType.SFX);
        break;

      // Gate4 opens like the others and also starts a dialog half a second later.
      case GateStates.Gate4:
        gateState = GateStates.None;
        gate4.IsActive = false;
        gateModel4.GetComponent<MeshRenderer>().renderer.enabled = false;
        AudioManager.Instance.playSound("poi/gate/Gate01", HBAudioType.SFX);

        DelayedTrigger.Execute(0.5f, delegate
        {
          PauseTurn();
          QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.GATE041.MAGE"));
          QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.GATE042.DRAGON"));
          QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.GATE043.MAGE"));
          QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.GATE044.DRAGON"));
          DisplayDialog();
        });
        break;
    }

    // Speeches are delayed slightly after the pan, so the camera settles before the dialog box
    // appears.
    switch (speechState)
    {
      case StartupSpeechState.Enzo1:
        DelayedTrigger.Execute(0.25f, delegate
      {
        QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.MISSION_START1.MAGE"));
        DisplayDialog();
      });
        break;

      case StartupSpeechState.Gate:
        DelayedTrigger.Execute(0.5f, delegate
      {
        QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.MISSION_START2.MAGE"));
        DisplayDialog();
      });
        break;

      case StartupSpeechState.Dragon:
        DelayedTrigger.Execute(0.5f, delegate
      {
        QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.MISSION_START3.MAGE"));
        QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.MISSION_START4.DRAGON"));
        QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.MISSION_START5.MAGE"));
        QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.MISSION_START6.DRAGON"));
        DisplayDialog();
      });
        break;

      // Each flyer is moved to the nearest open cell first, in case its placed cell is taken. The
      // spawn runs at 0.25 s and the dialog at 0.5 s, so the units appear before Enzo speaks.
      case StartupSpeechState.Flyer:
        {
          DelayedTrigger.Execute(0.25f, delegate
          {
            flyer1.CellPosition = MapManager.instance.NearestOpenCell(flyer1, flyer1.CellPosition);
            flyer2.CellPosition = MapManager.instance.NearestOpenCell(flyer2, flyer2.CellPosition);
            GameObject go1 = Instantiate(_poofPrefab) as GameObject;
            go1.transform.position = flyer1.GameObject.transform.position;
            go1.transform.parent = flyer1.GameObject.transform;

            GameObject go2 = Instantiate(_poofPrefab) as GameObject;
            go2.transform.position = flyer2.GameObject.transform.position;
            go2.transform.parent = flyer2.GameObject.transform;

            AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);
            
            SpawnActor(flyer1);
            SpawnActor(flyer2);
          });
          DelayedTrigger.Execute(0.5f, delegate
          {
            QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.MISSION_START7.MAGE"));
            DisplayDialog();
          });
        }
        break;

      // Last step of the tour: turn play, paused in OnSceneStart, resumes here.
      case StartupSpeechState.Enzo:
        speechState = StartupSpeechState.None;
        ResumeTurn();
        break;

      default:
        break;
    }

    switch (dialogState)
    {
      // The flyers spawn at 2.25 s and the dialog starts at 2.5 s. The dialog callback sets
      // Intermediate2 before it is shown, so the dialog end restores the camera and clears the
      // state.
      case DialogStates.Intermediate1:
        if (!secondSpawn)
        {
          secondSpawn = true;

          DelayedTrigger.Execute(2.25f, delegate
          {
            flyer3.CellPosition = MapManager.instance.NearestOpenCell(flyer3, flyer3.CellPosition);
            flyer4.CellPosition = MapManager.instance.NearestOpenCell(flyer4, flyer4.CellPosition);
            GameObject go1 = Instantiate(_poofPrefab) as GameObject;
            go1.transform.position = flyer3.GameObject.transform.position;
            go1.transform.parent = flyer3.GameObject.transform;

            GameObject go2 = Instantiate(_poofPrefab) as GameObject;
            go2.transform.position = flyer4.GameObject.transform.position;
            go2.transform.parent = flyer4.GameObject.transform;

            AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);

            SpawnActor(flyer3);
            SpawnActor(flyer4);
          });

          DelayedTrigger.Execute(2.5f, delegate
          {
            dialogState = DialogStates.Intermediate2;
            QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.2ND_GATE3.MAGE"));
            DisplayDialog();
          });
        }
        break;

      // The state is cleared at once, so no later pan repeats this spawn. The third flyer pair
      // appears at 0.25 s and the dialog starts at 0.5 s.
      case DialogStates.Forest10Dialog:
        dialogState = DialogStates.None;

        DelayedTrigger.Execute(0.25f, delegate
        {
          flyer5.CellPosition = MapManager.instance.NearestOpenCell(flyer5, flyer5.CellPosition);
          flyer6.CellPosition = MapManager.instance.NearestOpenCell(flyer6, flyer6.CellPosition);
          GameObject go1 = Instantiate(_poofPrefab) as GameObject;
          go1.transform.position = flyer5.GameObject.transform.position;
          go1.transform.parent = flyer5.GameObject.transform;

          GameObject go2 = Instantiate(_poofPrefab) as GameObject;
          go2.transform.position = flyer6.GameObject.transform.position;
          go2.transform.parent = flyer6.GameObject.transform;

          AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);

          SpawnActor(flyer5);
          SpawnActor(flyer6);
        });
        DelayedTrigger.Execute(0.5f, delegate
        {
          QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.FOREST_FLIERS1.MAGE"));
          QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.FOREST_FLIERS2.DRAGON"));
          QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.FOREST_FLIERS3.MAGE"));
          DisplayDialog();
        });
        break;
    }
  }
  protected override void OnTownCaptured(Structure town, Constants.FactionType oldFaction, Constants.FactionType newFaction)
  {
    // Only captures by the player's faction drive gates and dialog.
    if (newFaction == PlayerFaction)
    {
      if (town == town4)
      {
        gateState = GateStates.Gate4;
        DelayedTrigger.Execute(0.5f, delegate
        {
          SaveCameraPosition();
          PanZoomToPOI(gate4);
        });
      }
      else
      {
        // The dialog depends on capture order, not on which town was taken. For example, capturing
        // town3 first plays the 1ST_GATE lines and opens gate3. The gate pan starts at 0.5 s and
        // the dialog at 2 s, so the gate opens first.
        townCaptureCount++;
        switch (townCaptureCount)
        {
          case 1:
            DelayedTrigger.Execute(2f, delegate
              {
                PauseTurn();
                QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.1ST_GATE1.MAGE"));
                QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.1ST_GATE2.DRAGON"));
                QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.1ST_GATE3.MAGE"));
                DisplayDialog();
              });
            break;

          case 2:
            DelayedTrigger.Execute(2f, delegate
              {
                PauseTurn();
                QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.2ND_GATE1.MAGE"));
                QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.2ND_GATE2.DRAGON"));
                DisplayDialog();
                // ThirdTownCaptured is set only after its dialog is queued. OnDialogQueueEmpty
                // reacts to it when that dialog closes.
                dialogState = DialogStates.SecondTownCaptured;
              });
            break;

          case 3:
            DelayedTrigger.Execute(2f, delegate
              {
                PauseTurn();
                QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.3RD_GATE_DRAGON1.MAGE"));
                DisplayDialog();
                dialogState = DialogStates.ThirdTownCaptured;
                townCaptureCount = 99;
              });
            break;
        }
        if (town == town1)
        {
          gateState = GateStates.Gate1;
          DelayedTrigger.Execute(0.5f, delegate
          {
            SaveCameraPosition();
            PanZoomToPOI(gate1);
          });
        }
        if (town == town2)
        {
          gateState = GateStates.Gate2;
          DelayedTrigger.Execute(0.5f, delegate
          {
            SaveCameraPosition();
            PanZoomToPOI(gate2);
          });
        }
        if (town == town3)
        {
          gateState = GateStates.Gate3;
          DelayedTrigger.Execute(0.5f, delegate
          {
            SaveCameraPosition();
            PanZoomToPOI(gate3);
          });
        }
      }
    }
  }
  /// <summary>
  /// Called from OnDialogQueueEmpty after the dragon dies and from OnActorMoved when the hero steps
  /// onto a platform cell. Both conditions are checked again each time, so either order of events
  /// can win.
  /// </summary>
  private void CheckFinishMission()
  {
    // Builds a new CellPos from the hero's coordinates for the set lookup.
    CellPos cellPos = new CellPos { x = Enzo.CellPosition.x, y = Enzo.CellPosition.y };
    enzoReachedPlatform = cellSet2.Contains(cellPos);

    if (enzoReachedPlatform && dragonDefeated)
    {
      // Setting Won means the next OnDialogQueueEmpty, after this dialog, calls MissionOver(true).
      missionState = MissionStates.Won;
      PauseTurn();
      AudioManager.Instance.playSound("music/game/victory/music_game_victory_01", HBAudioType.Music);

      QueueDialogText(StringTable.GetString("STORY.C01M05.NAME_COUNCIL"), StringTable.GetString("STORY.C01M05.WIN_&_DRAGON_DEFEATED1.COUNCIL"), Constants.FactionType.Highborn, "UI/DialogPortraits/c_wizard_fringe", false);
      QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.WIN_&_DRAGON_DEFEATED2.MAGE"));
      QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.WIN_&_DRAGON_DEFEATED3.DRAGON"));
      QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.WIN_&_DRAGON_DEFEATED4.MAGE"));
      QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.WIN_&_DRAGON_DEFEATED5.DRAGON"));
      QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.WIN_&_DRAGON_DEFEATED6.MAGE"));
      QueueDialogText(StringTable.GetString("STORY.C01M05.NAME_COUNCIL"), StringTable.GetString("STORY.C01M05.WIN_&_DRAGON_DEFEATED7.COUNCIL"), Constants.FactionType.Highborn, "UI/DialogPortraits/c_wizard_fringe", false);
      QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.WIN_&_DRAGON_DEFEATED8.MAGE"));
      DisplayDialog();

      // The achievement unlocks only if none of the listed starting units died during the mission.
      if (!_failedAchievementCannonFodder)
      {
        PlayerServices.Instance.UnlockAchievment("CHEEVO_CANNON_FODDER");
      }

      // Stops OnActorMoved from playing the council dialog or checking the win again once the
      // mission is won.
      _missionEndTriggered = true; // Win!
    }
  }
  protected override void OnActorMoved(Actor actor, Map.Cell cell)
  {
    // Skips all movement triggers while a save is being restored.
    if (Loading)
    {
      return;
    }

    base.OnActorMoved(actor, cell);
    // Only non-Decay units trip the cell triggers.
    if (actor.FactionType != Constants.FactionType.Decay)
    {
      CellPos cellPos = new CellPos { x = cell.x, y = cell.y };
      // The set is cleared on first entry, so this fires once and arms the roar for the next Decay
      // turn.
      if (cellSet1.Count > 0
        && cellSet1.Contains(cellPos))
      {
        cellSet1.Clear();
        prepareToCastDragonFear = true;
      }
      if (cellSet2.Count > 0
        && cellSet2.Contains(cellPos)
        && !_missionEndTriggered)
      {
        // A unit other than the hero reaching the platform gets the council dialog, once. This
        // does not end the mission.
        if (actor != Enzo
          && !councilDialogDone)
        {
          councilDialogDone = true;
          PauseTurn();
          QueueDialogText(StringTable.GetString("STORY.C01M05.NAME_COUNCIL"), StringTable.GetString("STORY.C01M05.COUNCIL_NOT_MAGE1.TOWER"), Constants.FactionType.Highborn, "UI/DialogPortraits/C_Peasant_01_x512", false);
          QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.COUNCIL_NOT_MAGE2.MAGE"));
          DisplayDialog();
        }
        if (actor == Enzo)
        {
          // Completion trigger.
          CheckFinishMission();
        }
      }
    }
  }
  /// <summary>
  /// Checks every death for the achievement first, then the two story deaths.
  /// </summary>
  protected override void OnActorDied(Actor actor, Actor attacker)
  {
    base.OnActorDied(actor, attacker);

    // Check for any failure of the CANNON_FODDER achievement.
    for (int i = 0; i < _achievementCannonFodderUnits.Length; i++)
    {
      // Tags are compared as strings, so any actor carrying a listed tag counts, including through
      // the tags set in CreateUnits.
      if (actor.Tag == _achievementCannonFodderUnits[i])
      {
        Logger.LogMessage("CANNON_FODDER - Failed because original unit \"" + actor.Tag + "\" died.", Logger.LogType.Achievements);
        _failedAchievementCannonFodder = true;
        break;
      }
    }

    // The dragon's death dialog closes through OnDialogQueueEmpty, which then calls
    // CheckFinishMission.
    if (actor == Dragon)
    {
      dragonDefeated = true;
      PauseTurn();
      QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.DRAGON_DEFEATED1.MAGE"));
      QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.DRAGON_DEFEATED2.DRAGON"));
      QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.DRAGON_DEFEATED3.MAGE"));
      DisplayDialog();
    }
    // The hero's death always loses, even after the dragon is dead. The two branches differ only
    // in the dialog lines.
    if (actor == Enzo)
    {
      if (!dragonDefeated)
      {
        PauseTurn();
        missionState = MissionStates.Lost;
        AudioManager.Instance.playSound("music/game/loss/music_game_loss_01", HBAudioType.Music);
        QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.LOSE_MAGE_DEFEATED1.MAGE"));
        QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.LOSE_MAGE_DEFEATED2.DRAGON"));
        DisplayDialog();
      }
      else
      {
        PauseTurn();
        missionState = MissionStates.Lost;
        AudioManager.Instance.playSound("music/game/loss/music_game_loss_01", HBAudioType.Music);
        QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.LOSE_MAGE_&_DRAGON_DEFEATED1.MAGE"));
        QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.LOSE_MAGE_&_DRAGON_DEFEATED1.DRAGON"));
        DisplayDialog();
      }
    }
  }

  protected override void OnActorEnteredForest(Actor actor, Map.Cell cell, int forestID)
  {
    // Forest events fire only for non-Decay units. Each is guarded by its own flag, so it happens
    // at most once.
    if (actor.FactionType != Constants.FactionType.Decay)
    {
      switch (forestID)
      {
        case 2:
          // The worm starts with reaction radius 0 and gets the default radius here.
          if (!forest2DialogPlayed)
          {
            PauseTurn();
            // Remove the No attack area now that we've found it
            SetReactionRadius(wildworm, Constants.DefaultAIReactionRadius);
            QueueDialogText("SQUAD.NAME.WILD_WORMS", "STORY.C01M05.FOREST_WORM1.WORM", Constants.FactionType.Decay, "UI/DialogPortraits/c_worm", false);
            QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.FOREST_WORM2.MAGE"));
            DisplayDialog();
            forest2DialogPlayed = true;
          }
          break;

        case 3:
          // Forest 3 arms the dragon roar with no dialog of its own.
          if (!forest3DialogPlayed)
          {
            forest3DialogPlayed = true;
            prepareToCastDragonFear = true;
          }
          break;

        case 10:
          // The camera pans first. The flyer spawn and the dialog follow from OnCameraPanFinished
          // in the Forest10Dialog case.
          if (!forest10DialogPlayed)
          {
            forest10DialogPlayed = true;
            PauseTurn();
            SaveCameraPosition();
            dialogState = DialogStates.Forest10Dialog;
            PanZoomToPOI(fakePOI3);
          }
          break;

        // Forests 11 and 12 share one flag, so whichever is entered first plays the dialog. Both
        // archers go from radius 0 to 4.
        case 11:
        case 12:
          if (!forest11DialogPlayed)
          {
            PauseTurn();

            // Remove the No attack area now that we've found it
            SetReactionRadius(archer1, 4);  
            SetReactionRadius(archer2, 4);

            QueueDialogText(StringTable.GetString("SQUAD.NAME.ARCHERS"), StringTable.GetString("STORY.C01M05.FOREST_ARCHERS1.ARCHERS"), Constants.FactionType.Decay, "UI/DialogPortraits/c_archer_01r_x512", false);
            QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.FOREST_ARCHERS2.MAGE"));
            QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.FOREST_ARCHERS3.DRAGON"));
            DisplayDialog();
            forest11DialogPlayed = true;
          }
          break;
      }
    }
  }

  /// <summary>
  /// Set only by CheckFinishMission on a win.
  /// </summary>
  private bool _missionEndTriggered = false;
  /// <summary>
  /// Decay units are created first, then the player's. Reaction radius 0 keeps the dragon, archers
  /// and worm idle until events raise it.
  /// </summary>
  protected override void CreateUnits()
  {
    Dragon = Hero.CreateInstance(Constants.UnitType.Dragon);
    AddActor(Dragon, Constants.FactionType.Decay, 4, 21, true);
    SetReactionRadius(Dragon, 0);
    Dragon.Rotation = -45;
    archer1 = Actor.CreateInstance(Constants.UnitType.Archer);
    AddActor(archer1, Constants.FactionType.Decay, 23, 8, true);
    SetReactionRadius(archer1, 0);
    archer1.Tag = "archer1";
    archer1.Rotation = 45;
    archer2 = Actor.CreateInstance(Constants.UnitType.Archer);
    AddActor(archer2, Constants.FactionType.Decay, 21, 6, true);
    SetReactionRadius(archer2, 0);
    archer2.Tag = "archer2";
    archer2.Rotation = 45;
    catapult1 = Actor.CreateInstance(Constants.UnitType.Catapult);
    AddActor(catapult1, Constants.FactionType.Decay, 14, 3, true);
    catapult1.Tag = "catapult1";
    catapult1.Rotation = 45;
    catapult2 = Actor.CreateInstance(Constants.UnitType.Catapult);
    AddActor(catapult2, Constants.FactionType.Decay, 13, 1, true);
    catapult2.Tag = "catapult2";
    catapult2.Rotation = 45;
    flyer1 = Actor.CreateInstance(Constants.UnitType.Flyer);
    // The last argument set to false keeps the flyer off the map until SpawnActor is called.
    AddActor(flyer1, Constants.FactionType.Decay, 22, 20, false);
    flyer1.Tag = "flyer1";
    flyer2 = Actor.CreateInstance(Constants.UnitType.Flyer);
    AddActor(flyer2, Constants.FactionType.Decay, 22, 21, false);
    flyer2.Tag = "flyer2";
    flyer3 = Actor.CreateInstance(Constants.UnitType.Flyer);
    AddActor(flyer3, Constants.FactionType.Decay, 23, 21, false);
    flyer3.Tag = "flyer3";
    flyer4 = Actor.CreateInstance(Constants.UnitType.Flyer);
    AddActor(flyer4, Constants.FactionType.Decay, 19, 23, false);
    flyer4.Tag = "flyer4";
    flyer5 = Actor.CreateInstance(Constants.UnitType.Flyer);
    AddActor(flyer5, Constants.FactionType.Decay, 21, 22, false);
    flyer5.Tag = "flyer5";
    flyer6 = Actor.CreateInstance(Constants.UnitType.Flyer);
    AddActor(flyer6, Constants.FactionType.Decay, 21, 21, false);
    flyer6.Tag = "flyer6";
    dwarf1 = Actor.CreateInstance(Constants.UnitType.Dwarf);
    AddActor(dwarf1, Constants.FactionType.Decay, 17, 6, true);
    dwarf1.Tag = "dwarf1";
    dwarf1.Rotation = 45;
    dwarf2 = Actor.CreateInstance(Constants.UnitType.Dwarf);
    AddActor(dwarf2, Constants.FactionType.Decay, 15, 0, true);
    dwarf2.Tag = "dwarf2";
    dwarf2.Rotation = 45;
    dwarf3 = Actor.CreateInstance(Constants.UnitType.Dwarf);
    AddActor(dwarf3, Constants.FactionType.Decay, 15, 15, true);
    dwarf3.Tag = "dwarf3";
    dwarf3.Rotation = 45;
    dwarf4 = Actor.CreateInstance(Constants.UnitType.Dwarf);
    AddActor(dwarf4, Constants.FactionType.Decay, 20, 8, true);
    dwarf4.Tag = "dwarf4";
    dwarf4.Rotation = 45;
    imp1 = Actor.CreateInstance(Constants.UnitType.Imp);
    AddActor(imp1, Constants.FactionType.Decay, 17, 14, true);
    imp1.Tag = "imp1";
    imp1.Rotation = 45;
    imp2 = Actor.CreateInstance(Constants.UnitType.Imp);
    AddActor(imp2, Constants.FactionType.Decay, 23, 17, true);
    imp2.Tag = "imp2";
    imp2.Rotation = 45;
    imp3 = Actor.CreateInstance(Constants.UnitType.Imp);
    AddActor(imp3, Constants.FactionType.Decay, 22, 11, true);
    imp3.Tag = "imp3";
    imp3.Rotation = 45;
    imp4 = Actor.CreateInstance(Constants.UnitType.Imp);
    AddActor(imp4, Constants.FactionType.Decay, 0, 12, true);
    imp4.Tag = "imp4";
    imp4.Rotation = 45;
    tesla = Actor.CreateInstance(Constants.UnitType.Tesla);
    AddActor(tesla, Constants.FactionType.Decay, 8, 13, true);
    SetReactionRadius(tesla, 2);
    tesla.Tag = "tesla";
    tesla.Rotation = -45;
    wildworm = Actor.CreateInstance(Constants.UnitType.WildWorm);
    AddActor(wildworm, Constants.FactionType.Decay, 7, 18, true);
    SetReactionRadius(wildworm, 0);
    wildworm.Tag = "wildworm";
    wildworm.Rotation = -45;
    Enzo = Hero.CreateInstance(Constants.UnitType.Mage);
    // Testing moves the hero's start from (0,5) to (8,22), next to the platform cells.
    if (testing)
    {
      AddActor(Enzo, Constants.FactionType.Highborn, 8, 22, true);
    }
    else
    {
      AddActor(Enzo, Constants.FactionType.Highborn, 0, 5, true);
    }
    Enzo.Rotation = -135;
    Enzo.Tag = "enzo";
    // Each player unit gets a tag from the achievement list, so its death can be matched in
    // OnActorDied.
    Actor highbornArcher1 = Actor.CreateInstance(Constants.UnitType.Archer);
    AddActor(highbornArcher1, Constants.FactionType.Highborn, 2, 4, true);
    highbornArcher1.Tag = "hbArcher1";
    highbornArcher1.Rotation = -45;
    hbArcher = Actor.CreateInstance(Constants.UnitType.Archer);
    AddActor(hbArcher, Constants.FactionType.Highborn, 1, 7, true);
    hbArcher.Tag = "hbArcher2";
    hbArcher.Rotation = 225;
    Actor catapult3 = Actor.CreateInstance(Constants.UnitType.Catapult);
    AddActor(catapult3, Constants.FactionType.Highborn, 0, 7, true);
    catapult3.Tag = "catapult3";
    catapult3.Rotation = 225;
    Actor dwarfUnit1 = Actor.CreateInstance(Constants.UnitType.Dwarf);
    AddActor(dwarfUnit1, Constants.FactionType.Highborn, 2, 3, true);
    dwarfUnit1.Tag = "dwarf5";
    dwarfUnit1.Rotation = -45;
    Actor dwarfUnit2 = Actor.CreateInstance(Constants.UnitType.Dwarf);
    AddActor(dwarfUnit2, Constants.FactionType.Highborn, 1, 6, true);
    dwarfUnit2.Tag = "dwarf6";
    dwarfUnit2.Rotation = 225;
    Actor knight1 = Actor.CreateInstance(Constants.UnitType.Knight);
    AddActor(knight1, Constants.FactionType.Highborn, 1, 3, true);
    knight1.Tag = "knight1";
    knight1.Rotation = -45;
    Actor knight2 = Actor.CreateInstance(Constants.UnitType.Knight);
    AddActor(knight2, Constants.FactionType.Highborn, 2, 6, true);
    knight2.Tag = "knight2";
    knight2.Rotation = 225;
    sorceress1 = Actor.CreateInstance(Constants.UnitType.Sorceress);
    AddActor(sorceress1, Constants.FactionType.Highborn, 2, 7, true);
    sorceress1.Tag = "sorceress1";
    sorceress1.Rotation = 225;
    Actor sorceress2 = Actor.CreateInstance(Constants.UnitType.Sorceress);
    AddActor(sorceress2, Constants.FactionType.Highborn, 1, 4, true);
    sorceress2.Tag = "sorceress2";
    sorceress2.Rotation = -45;
    Actor tesla1 = Actor.CreateInstance(Constants.UnitType.Tesla);
    AddActor(tesla1, Constants.FactionType.Highborn, 0, 3, true);
    tesla1.Tag = "tesla1";
    tesla1.Rotation = -45;

    // Nine war machines with damage between 250 and 550, one per entry in warMachines, numbered
    // from 1.
    if (testing)
    {
      Actor warMachine;
      int n = 1;
      foreach (var position in warMachines)
      {
        warMachine = Actor.CreateInstance(Constants.UnitType.WarMachine);
        warMachine.MinDamage = 250;
        warMachine.MaxDamage = 550;
        AddActor(warMachine, Constants.FactionType.Highborn, (int)position.x, (int)position.y, true);
        warMachine.Tag = "testWarMachine" + (n++);
      }
    }
  }

  /// <summary>
  /// Places the gates, keeps, monasteries, towns, ports, ruin and monoliths. Only the POIs that
  /// later code looks up by identity are stored in fields.
  /// </summary>
  protected override void CreatePOIs()
  {
    gate1 = Blocker.CreateInstance(Constants.PoiType.Blocker);
    AddPOI(gate1, Constants.FactionType.Decay, 9, 14, true);
    SetTag(gate1, "gate1");
    gate2 = Blocker.CreateInstance(Constants.PoiType.Blocker);
    AddPOI(gate2, Constants.FactionType.Decay, 10, 17, true);
    SetTag(gate2, "gate2");
    gate3 = Blocker.CreateInstance(Constants.PoiType.Blocker);
    AddPOI(gate3, Constants.FactionType.Decay, 12, 20, true);
    SetTag(gate3, "gate3");
    gate4 = Blocker.CreateInstance(Constants.PoiType.Blocker);
    AddPOI(gate4, Constants.FactionType.Decay, 18, 20, true);
    SetTag(gate4, "gate4");
    PointOfInterest pointOfInterest = Structure.CreateInstance(Constants.PoiType.Keep_night);
    AddPOI(pointOfInterest, Constants.FactionType.Decay, 6, 4, true);
    pointOfInterest.Rotation = -45;
    pointOfInterest = Structure.CreateInstance(Constants.PoiType.Keep_night);
    AddPOI(pointOfInterest, Constants.FactionType.Decay, 9, 4, true);
    pointOfInterest.Rotation = 45;
    pointOfInterest = Structure.CreateInstance(Constants.PoiType.Keep_night);
    AddPOI(pointOfInterest, Constants.FactionType.Decay, 21, 14, true);
    // SpawnUnit creates the keep's militia, and the militia is kept in a field so SetAIGoals can
    // give it a goal.
    militia1 = (pointOfInterest as Structure).SpawnUnit();
    pointOfInterest.Rotation = 45;
    militia1.Rotation = 45;
    keep1 = Structure.CreateInstance(Constants.PoiType.Keep_night);
    AddPOI(keep1, Constants.FactionType.Decay, 13, 18, true);
    militia2 = keep1.SpawnUnit();
    keep1.Rotation = -135;
    militia2.Rotation = 45;
    // Camera targets at (2,5), (4,20) and (21,20). The false last argument matches how the hidden
    // flyers are added.
    fakePOI = Structure.CreateInstance(Constants.PoiType.Keep_night);
    AddPOI(fakePOI, Constants.FactionType.Decay, 2, 5, false);
    fakePOI2 = Structure.CreateInstance(Constants.PoiType.Keep_night);
    AddPOI(fakePOI2, Constants.FactionType.Decay, 4, 20, false);
    fakePOI3 = Structure.CreateInstance(Constants.PoiType.Keep_night);
    AddPOI(fakePOI3, Constants.FactionType.Decay, 21, 20, false);
    pointOfInterest = Structure.CreateInstance(Constants.PoiType.Keep_night);
    AddPOI(pointOfInterest, Constants.FactionType.Decay, 11, 15, true);
    militia3 = (pointOfInterest as Structure).SpawnUnit();
    pointOfInterest.Rotation = 90;
    militia3.Rotation = 45;
    pointOfInterest = Structure.CreateInstance(Constants.PoiType.Monastery_night);
    AddPOI(pointOfInterest, Constants.FactionType.Decay, 8, 2, true);
    pointOfInterest.Rotation = 25;
    pointOfInterest = Structure.CreateInstance(Constants.PoiType.Monastery_night);
    AddPOI(pointOfInterest, Constants.FactionType.Decay, 12, 7, true);
    pointOfInterest.Rotation = 45;
    monastery2 = Structure.CreateInstance(Constants.PoiType.Monastery_night);
    AddPOI(monastery2, Constants.FactionType.Decay, 19, 11, true);
    SetTag(monastery2, "monastery2");
    monastery2.Rotation = 45;
    pointOfInterest = Structure.CreateInstance(Constants.PoiType.Tower_night);
    AddPOI(pointOfInterest, Constants.FactionType.Decay, 14, 21, true);
    (pointOfInterest as Structure).SpawnUnit();
    pointOfInterest.Rotation = -45;
    town1 = Structure.CreateInstance(Constants.PoiType.Town_night);
    AddPOI(town1, Constants.FactionType.Decay, 12, 10, true);
    SetTag(town1, "town1");
    town1.Rotation = 75;
    town2 = Structure.CreateInstance(Constants.PoiType.Town_night);
    AddPOI(town2, Constants.FactionType.Decay, 14, 14, true);
    SetTag(town2, "town2");
    town2.Rotation = -45;
    town3 = Structure.CreateInstance(Constants.PoiType.Town_night);
    AddPOI(town3, Constants.FactionType.Decay, 16, 18, true);
    SetTag(town3, "town3");
    town3.Rotation = 45;
    town4 = Structure.CreateInstance(Constants.PoiType.Town_night);
    AddPOI(town4, Constants.FactionType.Decay, 23, 12, true);
    SetTag(town4, "town4");
    town4.Rotation = 45;
    monastery1 = Structure.CreateInstance(Constants.PoiType.Monastery_night);
    AddPOI(monastery1, Constants.FactionType.Neutral, 13, 12, true);
    SetTag(monastery1, "monastery1");
    monastery1.Rotation = -45;
    port1 = (Port)Port.CreateInstance();
    AddPOI(port1, Constants.FactionType.Neutral, 16, 17, true);
    port1.Rotation = 215;
    SetTag(port1, "port1");
    port1.AddWaypoint(-9, 0, -8);
    port1.AddWaypoint(-12, 0, -6);
    port1.AddWaypoint(-12, 0, -2);
    port1.AddWaypoint(-10, 0, 2);
    port1.AddWaypoint(-14, 0, 16);
    port1.AddWaypoint(-13, 0, 20);
    port1.AddWaypoint(-1, 0, 20);
    port1.AddWaypoint(4, 0, 18);
    // port2 is added with the last argument set to false. The two ports point at each other
    // through Other.
    port2 = (Port)Port.CreateInstance();
    AddPOI(port2, Constants.FactionType.Neutral, 9, 4, false);
    SetTag(port2, "port2");
    port1.Other = port2;
    port2.Other = port1;
    ruin = (Ruin)Ruin.CreateInstance(Constants.IdolType.Movement);
    AddPOI(ruin, Constants.FactionType.None, 0, 13, true);
    SetTag(ruin, "ruin");
    ruin.Rotation = -45;
    Monolith monolith = (Monolith)Monolith.CreateInstance(SpellType.MeteorStrike);
    AddPOI(monolith, Constants.FactionType.Neutral, 8, 8, true);
    monolith.Rotation = 45;
    monolith3 = (Monolith)Monolith.CreateInstance(SpellType.PhysicalBoost);
    AddPOI(monolith3, Constants.FactionType.Neutral, 2, 16, true);
    SetTag(monolith3, "monolith3");
    monolith3.Rotation = -45;
    monolith1 = (Monolith)Monolith.CreateInstance(SpellType.MagicalBoost);
    AddPOI(monolith1, Constants.FactionType.Neutral, 23, 16, true);
    SetTag(monolith1, "monolith1");
    monolith1.Rotation = 45;
    monolith2 = (Monolith)Monolith.CreateInstance(SpellType.PhysicalWard);
    AddPOI(monolith2, Constants.FactionType.Neutral, 21, 0, true);
    SetTag(monolith2, "monolith2");
    monolith2.Rotation = -45;
    monolith = (Monolith)Monolith.CreateInstance(SpellType.Lightning);
    AddPOI(monolith, Constants.FactionType.Neutral, 16, 24, true);
    monolith.Rotation = 325;
  }
  /// <summary>
  /// Most guard goals pass the same radius twice. militia3 instead attacks monolith3 with reaction
  /// radius 3.
  /// </summary>
  protected override void SetAIGoals()
  {
    SetGoal(imp1, new AIGoalGuard(town2, 2), 2);
    SetGoal(imp2, new AIGoalGuard(monolith1, 8), 8);
    SetGoal(imp3, new AIGoalGuard(town4, 5), 5);
    SetGoal(imp4, new AIGoalGuard(ruin, 2), 2);
    SetGoal(dwarf1, new AIGoalGuard(catapult1, 3), 3);
    SetGoal(dwarf2, new AIGoalGuard(catapult2, 3), 3);
    SetGoal(dwarf3, new AIGoalGuard(monastery1, 3), 3);
    SetGoal(dwarf4, new AIGoalGuard(monolith2, 8), 8);
    SetGoal(militia1, new AIGoalGuard(monastery2, 3), 3);
    SetGoal(militia2, new AIGoalGuard(keep1, 3), 3);
    SetGoal(militia3, new AIGoalAttack(monolith3));
    SetReactionRadius(militia3, 3);
    SetReactionRadius(catapult1, 3);
    SetReactionRadius(catapult2, 3);
  }
  public override bool Deserialize(Dictionary<string, object> dict)
  {
    // Base state is restored first. Any missing key below throws, which the catch logs before
    // returning false without running PostLoad.
    base.Deserialize(dict);
    try
    {
      forest2DialogPlayed = Convert.ToBoolean(dict["forest2DialogPlayed"]);
      forest3DialogPlayed = Convert.ToBoolean(dict["forest3DialogPlayed"]);
      forest10DialogPlayed = Convert.ToBoolean(dict["forest10DialogPlayed"]);
      forest11DialogPlayed = Convert.ToBoolean(dict["forest11DialogPlayed"]);
      secondSpawn = Convert.ToBoolean(dict["secondSpawn"]);
      castDragonFear = Convert.ToBoolean(dict["castDragonFear"]);
      fieryBreathCast = Convert.ToBoolean(dict["fieryBreathCast"]);
      dragonDefeated = Convert.ToBoolean(dict["dragonDefeated"]);
      prepareToCastDragonFear = Convert.ToBoolean(dict["prepareToCastDragonFear"]);
      councilDialogDone = Convert.ToBoolean(dict["councilDialogDone"]);
      enzoReachedPlatform = Convert.ToBoolean(dict["enzoReachedPlatform"]);
      secondSpawn = Convert.ToBoolean(dict["secondSpawn"]);
      townCaptureCount = Convert.ToInt32(dict["townCaptureCount"]);
      _failedAchievementCannonFodder = Convert.ToBoolean(dict["failedAchievementCannonFodder"]);
      do
      {
        // gateState and dialogState are parsed by enum name, while speechState below is read as an
        // integer.
        String sval = dict["gateState"] as String;
        gateState = (GateStates)Enum.Parse(typeof(GateStates), sval);
        sval = dict["dialogState"] as String;
        dialogState = (DialogStates)Enum.Parse(typeof(DialogStates), sval);
      } while (false);

      speechState = (StartupSpeechState)Convert.ToInt32(dict["speechState"]);

      //cellSet1
      int cnt = Convert.ToInt32(dict["cellSet1_Count"]);
      if (cnt == 0)
      {
        cellSet1.Clear();
      }
      cnt = Convert.ToInt32(dict["cellSet2_Count"]);
      if (cnt == 0)
      {
        cellSet2.Clear();
      }
    }
    catch (Exception ex)
    {
      Logger.LogMessage("An error occurred deserializing " + Name + ": " + ex.Message, Logger.LogType.Warning);
      return (false);
    }
    // Gate meshes are synced one frame later, in PostLoad.
    StartCoroutine(PostLoad());
    return (true);
  }

  /// <summary>
  /// Waits until the end of the frame, then shows each gate model only if its blocker is still
  /// active. Gates opened before the save therefore load open.
  /// </summary>
  IEnumerator PostLoad()
  {
    yield return new WaitForEndOfFrame();

    gateModel1.GetComponent<MeshRenderer>().renderer.enabled = gate1.IsActive;
    gateModel2.GetComponent<MeshRenderer>().renderer.enabled = gate2.IsActive;
    gateModel3.GetComponent<MeshRenderer>().renderer.enabled = gate3.IsActive;
    gateModel4.GetComponent<MeshRenderer>().renderer.enabled = gate4.IsActive;
  }

  public override Dictionary<string, object> Serialize()
  {
    // The keys here must match the ones Deserialize reads. The cell sets are saved only as counts,
    // which is enough to restore their spent or unspent state.
    Dictionary<string, object> dict = base.Serialize();
    //forest2DialogPlayed
    dict.Add("forest2DialogPlayed", forest2DialogPlayed); //bool
    //forest3DialogPlayed
    dict.Add("forest3DialogPlayed", forest3DialogPlayed); //bool
    //forest10DialogPlayed
    dict.Add("forest10DialogPlayed", forest10DialogPlayed); //bool
    //forest11DialogPlayed
    dict.Add("forest11DialogPlayed", forest11DialogPlayed); //bool
    //secondSpawn
    dict.Add("secondSpawn", secondSpawn); //bool
    //castDragonFear
    dict.Add("castDragonFear", castDragonFear); //bool
    //fieryBreathCast
    dict.Add("fieryBreathCast", fieryBreathCast); //bool
    //dragonDefeated
    dict.Add("dragonDefeated", dragonDefeated); //bool
    //prepareToCastDragonFear
    dict.Add("prepareToCastDragonFear", prepareToCastDragonFear); //bool
    //councilDialogDone
    dict.Add("councilDialogDone", councilDialogDone); //bool
    //enzoReachedPlatform
    dict.Add("enzoReachedPlatform", enzoReachedPlatform); //bool
    //townCaptureCount
    dict.Add("townCaptureCount", townCaptureCount); //int
    //gateState
    dict.Add("gateState", gateState);
    //dialogState
    dict.Add("dialogState", dialogState);
    //speechState
    dict.Add("speechState", (int)speechState);
    //failedAchievementCannonFodder
    dict.Add("failedAchievementCannonFodder", _failedAchievementCannonFodder); //bool
    //cellSet1
    dict.Add("cellSet1_Count", cellSet1.Count); //int
    //cellSet2
    dict.Add("cellSet2_Count", cellSet2.Count); //int
    return (dict);
  }
}
