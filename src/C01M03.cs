/*
 * Scripts one campaign mission on a grid map. It places the units and points of interest, then
 * reacts to engine callbacks (scene start, turn start, movement, combat, deaths, town and ruin
 * captures, camera pans and dialog ends) to play story dialog, bring in ambush waves, set off
 * traps and decide the outcome. A private LevelStates value chains camera pans and dialog:
 * handlers set the next state, and OnDialogQueueEmpty and OnCameraPanFinished advance it, often
 * through DelayedTrigger callbacks. One-shot story triggers are hash sets of cells that are
 * cleared as a whole when first entered, so an empty set doubles as the saved "already played"
 * mark. Firespouts are armed by nearby movement and ignite at turn starts, quicksand cells move
 * units elsewhere, and RespawnController entries revive slain ambushers on Decay turns; Serialize
 * and Deserialize persist the flags, trigger counts and respawn list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class C01M03 : BaseScene {
  /// <summary>
  /// Highborn Paladin hero. Its death loses the mission in OnActorDied, respawned wild worms are
  /// given an attack goal on it, and it speaks most of the story lines.
  /// </summary>
  private Actor Archie;
  /// <summary>
  /// Decay BogBeast hero. Killing it wins the mission, and it casts RootsOfEvil on its first combat
  /// attack and once more after the port guards fall.
  /// </summary>
  private Actor Icky;
  /// <summary>
  /// Highborn Rogue hero. Its death loses the mission, respawned flesh horrors are given an attack
  /// goal on it, and a Rogue next to an armed firespout sets off the first-explosion cutscene in
  /// OnTurnBegan.
  /// </summary>
  private Actor Trillian;
  
  /// <summary>
  /// dwarf01 and dwarf02 start on the Decay side beside town1 and are converted when the player
  /// captures town1; dwarf03 starts on the Highborn side and is activated when the player captures
  /// town2.
  /// </summary>
  private Actor dwarf01;
  private Actor dwarf02;
  private Actor dwarf03;
  
  /// <summary>
  /// The three port guards; OnActorDied raises portAreaActorsDead once all three report IsActive as
  /// false.
  /// </summary>
  private Actor skeleton02;
  private Actor skeletalMage01;
  private Actor skeletalMage02;    
  
  /// <summary>
  /// Ambush worms; wildWorm01 to wildWorm07 are brought in by SpawnActor during the swamp camera
  /// chain, and four of them are also in the respawn list built in Start.
  /// </summary>
  private Actor wildWorm01;
  private Actor wildWorm02;
  private Actor wildWorm03;
  private Actor wildWorm04;
  private Actor wildWorm05;
  private Actor wildWorm06;
  private Actor wildWorm07;
  
  /// <summary>
  /// Ambush flesh horrors; most join one of the three swamp waves, and fleshHorror01, 02, 07 and 09
  /// are also in the respawn list.
  /// </summary>
  private Actor fleshHorror01;        
  private Actor fleshHorror02;        
  private Actor fleshHorror03;        
  private Actor fleshHorror04;        
  private Actor fleshHorror05;
  private Actor fleshHorror06;
  private Actor fleshHorror07;        
  private Actor fleshHorror08;        
  private Actor fleshHorror09;  
  
  
  /// <summary>
  /// Firespout fields are assigned in CreatePOIs, but the arming and igniting logic reaches the
  /// spouts through mapManager.POIs and cell POIs, not through these fields.
  /// </summary>
  private PointOfInterest firespout1;
  private PointOfInterest firespout2;
  private PointOfInterest firespout3;        
  private PointOfInterest firespout4;        
  private PointOfInterest firespout5;        
  private PointOfInterest firespout6;                

  private PointOfInterest firespout7;        
  private PointOfInterest firespout9;        
  private PointOfInterest firespout10;        
  private PointOfInterest firespout11;        
  private PointOfInterest firespout12;        
  private PointOfInterest firespout13;                

  private PointOfInterest firespout14;        
  private PointOfInterest firespout15;        
  private PointOfInterest firespout16;        
  private PointOfInterest firespout17;        
  private PointOfInterest firespout18;        
  private PointOfInterest firespout19;        

  private PointOfInterest firespout20;        
  private PointOfInterest firespout21;        
  private PointOfInterest firespout22;        
  private PointOfInterest firespout23;        
  private PointOfInterest firespout24;      
  
  /// <summary>
  /// Idol ruins; ruin3 is also the location passed to every RespawnController built in Start.
  /// </summary>
  private PointOfInterest ruin1;
  private PointOfInterest ruin2;
  private PointOfInterest ruin3;
  
  private PointOfInterest keep1;
  
  /// <summary>
  /// Monoliths added with a false final argument and used only as camera targets in the pan chain:
  /// fakePOI (3,1), fakePOI2 (3,7), fakePOI3 (6,10), fakePOI4 (3,10) and fakePOI5 (21,4).
  /// </summary>
  private PointOfInterest fakePOI;
  private PointOfInterest fakePOI2;
  private PointOfInterest fakePOI3;
  private PointOfInterest fakePOI4;
  private PointOfInterest fakePOI5;
  
  private Structure monastery1;
  private Structure monastery2;
  private Monolith monolith1;
  private Monolith monolith2;
  private Monolith monolith3;
  private Monolith monolith4;
  private Port port1;
  private Port port2;
  
  /// <summary>
  /// Capturing town2 at (2,5) activates dwarf03 and sets firstDwarfTownSaved; capturing town1 at
  /// (16,10) converts dwarf01 and dwarf02 and sets secondDwarfTownSaved.
  /// </summary>
  PointOfInterest town1;
  PointOfInterest town2;
  
  /// <summary>
  /// Grid cells for the seven WarMachine units that CreateUnits adds only when testing is true; x
  /// and y are truncated to int when passed to AddActor.
  /// </summary>
  Vector2[] warMachines = new Vector2[] {
    new Vector2(16, 11),
    new Vector2(0,  8),
    new Vector2(10, 4),
    new Vector2(24, 11),
    new Vector2(13, 0),
    new Vector2(14, 0),
    new Vector2(15, 0)
  };
  
  /// <summary>
  /// Current step of the scripted camera and dialog chain, read and advanced by OnCameraPanFinished
  /// and OnDialogQueueEmpty. Serialize saves it as its int value.
  /// </summary>
  LevelStates levelState;
  
  /// <summary>
  /// One-shot story flags, each set once its dialog or event has happened; all of them are saved so
  /// a reloaded game does not replay them.
  /// </summary>
  bool firstQuicksandPlayed;
  bool portDialogPlayed;
  bool portAreaActorsDead;
  bool idolCollected;
  bool secondIdolCollected;
  bool firstDwarfTownSaved;
  bool secondDwarfTownSaved;
  bool swampWarningDialog;
  bool firstFireSpoutExploded;
  bool playerEnteredSwampofGoodTidings;
  /// <summary>
  /// Set only when the swamp was entered through the second trigger cell (4,10); it picks fakePOI3
  /// over fakePOI for the last pan and suppresses the first quicksand dialog in OnActorMoved.
  /// </summary>
  bool playerEnteredSwampofGoodTidings2;
  /// <summary>
  /// ickyAttacked is set in the spell's completion callback, so only Icky's first combat attack
  /// triggers the scripted cast; ickyClearedforAttack asks for one extra cast at the next Decay
  /// turn start and is reset when that cast starts.
  /// </summary>
  bool ickyAttacked;
  bool ickyClearedforAttack;
  /// <summary>
  /// When true, OnSceneStart leaves levelState at None, so the pan to Archie ends without the
  /// opening dialog.
  /// </summary>
  bool skipStartingDialog;
  
  /// <summary>
  /// Loaded from Resources in Start; every spawn, respawn, quicksand move and dwarf activation
  /// instantiates a copy and parents it to the affected actor so the effect follows that actor.
  /// </summary>
  GameObject _poofPrefab;
  
#region Miscellaneous Declarations
  /// <summary>
  /// One-shot trigger regions. Start fills each set, and the handler that first sees a matching
  /// player cell clears the whole set, so an empty set means the trigger has fired; Serialize
  /// stores only the counts.
  /// </summary>
  HashSet<CellPos> cellEntry_dwarfCave = new System.Collections.Generic.HashSet<CellPos>();               
  HashSet<CellPos> cellEntry_ickySwamp = new System.Collections.Generic.HashSet<CellPos>();
  HashSet<CellPos> cellEntry_dwarfFortress = new System.Collections.Generic.HashSet<CellPos>();
  HashSet<CellPos> cellEntry_swampGoodTidings = new System.Collections.Generic.HashSet<CellPos>();
  HashSet<CellPos> cellEntry_swampGoodTidings2 = new System.Collections.Generic.HashSet<CellPos>();
  HashSet<CellPos> cellEntry_theLongWay = new System.Collections.Generic.HashSet<CellPos>();
  HashSet<CellPos> cellEntry_swampWarning = new System.Collections.Generic.HashSet<CellPos>();
  
  /// <summary>
  /// Quicksand pairs, filled in Start; OnActorMoved looks up the cell a mover stopped on.
  /// </summary>
  QuicksandCells quicksandCells;    
  
  /// <summary>
  /// checkFirespoutsWhileMoving arms spouts on every step in OnActorMoving; checkFirespoutsForDecay
  /// lets Decay movers arm them as well as Highborn ones, in both OnActorMoving and OnActorMoved.
  /// </summary>
  bool checkFirespoutsWhileMoving;
  bool checkFirespoutsForDecay;    
#endregion

  /// <summary>
  /// Latches to true once any Ignite call returns true; if still false when Icky dies, the extra
  /// achievement is unlocked.
  /// </summary>
  bool _tookFirespoutDamage = false;
#region Fields
  /// <summary>
  /// Copied from MapPickerFlags when the scene object is created; in CreateUnits it moves the
  /// heroes and adds war machines and allied dwarves.
  /// </summary>
  bool testing = MapPickerFlags.UseTestingUnits;  
  
#region Statistic Overrides
  /// <summary>
  /// Entries that count down and revive slain ambush units on Decay turns. respawnControllerLoaded
  /// is set by Deserialize so Start does not add fresh entries on top of a loaded list.
  /// </summary>
  List<RespawnController> respawnController = new List<RespawnController>();
  bool respawnControllerLoaded;
#endregion
#endregion
  
#region Overrides
  /// <summary>
  /// Achievement key handed to BaseScene for completing this mission.
  /// </summary>
  protected override string CompletionAchievement {
    get {
      return "CHEEVO_COMPLETED_C01M03";
    }
  }
  
  /// <summary>
  /// Mission that follows this one, given as the enum member's name string.
  /// </summary>
  protected override string NextMission {
    get {
      return Missions.C01M04.ToString();
    }
  }
  
  protected override string ThisMission {
    get {
      return Missions.C01M03.ToString();
    }
  }
  
  /// <summary>
  /// Idol type from the latest ruin capture, held until the spell window closes so
  /// OnSpellWindowCleared can play the matching lines, then reset to None.
  /// </summary>
  RuinCaptureStates ruinCaptureState = RuinCaptureStates.None;

  /// <summary>
  /// Arms firespouts around the cell where a Highborn unit, or a Decay unit when
  /// checkFirespoutsForDecay is set, finishes a move; starts true.
  /// </summary>
  bool checkFirespoutsAfterMoved = true;
  
  /// <summary>
  /// Plays the idol dialog once the spell window closes. Each case pauses the turn and queues two
  /// lines; the first capture only sets idolCollected, the second also adds the stacking line and
  /// sets secondIdolCollected, and later captures add nothing. With None the switch does nothing,
  /// and the turn resumes in OnDialogQueueEmpty when the lines are read.
  /// </summary>
  protected override void OnSpellWindowCleared() {
    base.OnSpellWindowCleared ();
    
    switch (ruinCaptureState) {
      case RuinCaptureStates.Attack:
        PauseTurn();

        QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.IDOL.CAPTURED.ATTACK1.ARCHIE"));
        QueueDialogText(Trillian, StringTable.GetString("STORY.C01M03.IDOL.CAPTURED.ATTACK2.TRILLIAN")); 
        
        if (idolCollected == false) {
          idolCollected = true;
        } else if (secondIdolCollected == false) {
          QueueDialogText(Trillian, StringTable.GetString("STORY.C01M03.IDOL.CAPTURED.STACKING.TRILLIAN"));
          secondIdolCollected = true;
        }
        
        DisplayDialog();
        // Resetting to None stops a later window close from replaying this dialog.
        ruinCaptureState = RuinCaptureStates.None;
      break;
      
      case RuinCaptureStates.Defense:
        PauseTurn();
        
        QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.IDOL.CAPTURED.DEFENSE1.ARCHIE"));
        QueueDialogText(Trillian, StringTable.GetString("STORY.C01M03.IDOL.CAPTURED.DEFENSE2.TRILLIAN"));
        
        if (idolCollected == false) {
          idolCollected = true;
        } else if (secondIdolCollected == false) {
          QueueDialogText(Trillian, StringTable.GetString("STORY.C01M03.IDOL.CAPTURED.STACKING.TRILLIAN"));
          secondIdolCollected = true;
        }
        DisplayDialog();
        ruinCaptureState = RuinCaptureStates.None;
      break;
      
      case RuinCaptureStates.Movement:
        PauseTurn();

        QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.IDOL.CAPTURED.MOVEMENT1.ARCHIE"));
        QueueDialogText(Trillian, StringTable.GetString("STORY.C01M03.IDOL.CAPTURED.MOVEMENT2.TRILLIAN")); 
        
        if (idolCollected == false) {
          idolCollected = true;
        } else if (secondIdolCollected == false) {
          QueueDialogText(Trillian, StringTable.GetString("STORY.C01M03.IDOL.CAPTURED.STACKING.TRILLIAN"));
          secondIdolCollected = true;
        }
        DisplayDialog();
        ruinCaptureState = RuinCaptureStates.None;
      break;
    }
  }
  
  /// <summary>
  /// Runs whenever the dialog queue drains, and is also called directly from delayed callbacks in
  /// OnCameraPanFinished to move the camera chain on. A finished mission goes to MissionOver
  /// instead; otherwise the turn resumes and, depending on levelState, the next camera move starts,
  /// whose end is handled in OnCameraPanFinished.
  /// </summary>
  protected override void OnDialogQueueEmpty() {
    base.OnDialogQueueEmpty();
    
    // OnActorDied sets missionState to Won or Lost before queuing the ending lines, so MissionOver
    // is reached only after those lines have been read.
    if (missionState != MissionStates.Playing) {
      MissionOver(missionState == MissionStates.Won);
      return;
    }
    
    ResumeTurn();
    
    switch (levelState) {
      // Pans to the first statue at (3,7) without changing state; OnCameraPanFinished handles the
      // same state and queues the statue line.
      case LevelStates.CameraPan_FirstStatue:
        PanZoomToPOI(fakePOI2);
      break;
      
      // After the statue line the camera moves to (3,10), next to the starting heroes, and the
      // chain stops at None.
      case LevelStates.CameraPan_ArchiePostStatue:
        PanZoomToPOI(fakePOI4);
        levelState = LevelStates.None;
      break;
      
      // Start of the ambush sequence set up by the swamp-entry dialog: the camera zooms to
      // fleshHorror01 and the pan end spawns the first wave.
      case LevelStates.CameraPan_Worm01:
        PanZoomToActor(fleshHorror01);
        break;
      
      case LevelStates.CameraPan_Worm02:
        PanZoomToPOI(fakePOI5);
        break;
      
      case LevelStates.CameraPan_Worm03:
        PanZoomToActor(wildWorm03);   
        break;
      
      // If the swamp was entered via (4,10), the camera goes to fakePOI3 at (6,10), the quicksand
      // destination of that cell; otherwise it goes to fakePOI at (3,1), the other trigger cell.
      // The pan end plays the last crossing line.
      case LevelStates.CameraPan_ArchiePostWorm03:
        if (playerEnteredSwampofGoodTidings2 == true) {
          PanToPOI(fakePOI3);
        } else {
          PanToPOI(fakePOI);
          break;
        }
      break;
    }
  }

  /// <summary>
  /// Second half of the chain: each pan end plays what belongs to the current state and sets the
  /// next one. The worm states spawn a wave 0.25 s in, then at 1 s set the next state and call
  /// OnDialogQueueEmpty to start the next pan, so waves Worm01, Worm02 and Worm03 follow each other
  /// without dialog in between.
  /// </summary>
  protected override void OnCameraPanFinished() {
    base.OnCameraPanFinished();
    
    switch (levelState) {
      // Opening dialog of four lines after a short delay. The state moves to FirstStatue at once,
      // so when those lines are read OnDialogQueueEmpty pans to the statue.
      case LevelStates.CameraPan_MissionStart:
        PauseTurn();
        DelayedTrigger.Execute(0.25f, () => {
          QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.MISSION.START1.ARCHIE"));
          QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.MISSION.START2.ARCHIE"));
          QueueDialogText(Trillian, StringTable.GetString("STORY.C01M03.MISSION.START3.TRILLIAN")); 
          QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.MISSION.START4.ARCHIE"));
          DisplayDialog();   
        });
        
      levelState = LevelStates.CameraPan_FirstStatue;
      break;
                      
      case LevelStates.CameraPan_FirstStatue:
        // levelState changes inside the callback, after the line is queued; when that line is
        // read, OnDialogQueueEmpty sees ArchiePostStatue and pans back.
        DelayedTrigger.Execute(0.25f, () => {
          QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.PROX.FIRST.STATUE.ARCHIE"));
          DisplayDialog();   
          
          levelState = LevelStates.CameraPan_ArchiePostStatue;
          
        });
        break;
      
      case LevelStates.CameraPan_Worm01:
        // First wave: a poof is attached to each of five units, one teleport sound plays for the
        // group, then SpawnActor brings the five in.
        DelayedTrigger.Execute(0.25f, () => {
           
           GameObject fhPoof = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
           fhPoof.transform.position = fleshHorror01.GameObject.transform.position;
           fhPoof.transform.parent = fleshHorror01.GameObject.transform;
           
           GameObject wwPoof = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
           wwPoof.transform.position = wildWorm02.GameObject.transform.position;
           wwPoof.transform.parent = wildWorm02.GameObject.transform;                
           
           GameObject wwPoof2 = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
           wwPoof2.transform.position = wildWorm01.GameObject.transform.position;
           wwPoof2.transform.parent = wildWorm01.GameObject.transform;                
           
           GameObject fhPoof2 = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
           fhPoof2.transform.position = fleshHorror02.GameObject.transform.position;
           fhPoof2.transform.parent = fleshHorror02.GameObject.transform;                
           
           GameObject fhPoof3 = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
           fhPoof3.transform.position = fleshHorror03.GameObject.transform.position;
           fhPoof3.transform.parent = fleshHorror03.GameObject.transform;                
           
           AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);
           
           // Each unit spawned here matches one of the poofs placed above.
           SpawnActor(fleshHorror01);
           SpawnActor(wildWorm02);
           SpawnActor(wildWorm01);
           SpawnActor(fleshHorror02);
           SpawnActor(fleshHorror03);                                      
        });
        
        // Fires 0.75 s after the spawn callback; calling OnDialogQueueEmpty directly resumes the
        // turn and pans to fakePOI5 for the second wave.
        DelayedTrigger.Execute(1.0f, () => {
          levelState = LevelStates.CameraPan_Worm02;
          OnDialogQueueEmpty();
          });                
        break;
      
      // Second wave of seven units around fakePOI5 at (21,4), spawned the same way as the first.
      case LevelStates.CameraPan_Worm02:
        DelayedTrigger.Execute(0.25f, () => {
           
           GameObject wwPoof = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
           wwPoof.transform.position = wildWorm04.GameObject.transform.position;
           wwPoof.transform.parent = wildWorm04.GameObject.transform;                
           
           GameObject wwPoof2 = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
           wwPoof2.transform.position = wildWorm05.GameObject.transform.position;
           wwPoof2.transform.parent = wildWorm05.GameObject.transform;                
           
           GameObject fhPoof3 = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
           fhPoof3.transform.position = fleshHorror04.GameObject.transform.position;
           fhPoof3.transform.parent = fleshHorror04.GameObject.transform;                
           
           GameObject fhPoof4 = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
           fhPoof4.transform.position = fleshHorror05.GameObject.transform.position;
           fhPoof4.transform.parent = fleshHorror05.GameObject.transform;                
           
           GameObject fhPoof5 = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
           fhPoof5.transform.position = fleshHorror07.GameObject.transform.position;
           fhPoof5.transform.parent = fleshHorror07.GameObject.transform;                
           
           GameObject wwPoof3 = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
           wwPoof3.transform.position = wildWorm06.GameObject.transform.position;
           wwPoof3.transform.parent = wildWorm06.GameObject.transform;
           
           GameObject fhPoof6 = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
           fhPoof6.transform.position = fleshHorror08.GameObject.transform.position;
           fhPoof6.transform.parent = fleshHorror08.GameObject.transform;
           
           AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);
           
           SpawnActor(wildWorm04);
           SpawnActor(wildWorm05);
           SpawnActor(wildWorm06);
           SpawnActor(fleshHorror04);
           SpawnActor(fleshHorror05);
           SpawnActor(fleshHorror07);                                      
           SpawnActor(fleshHorror08);
        });
        
        // Moves on to the third wave, whose camera target is wildWorm03.
        DelayedTrigger.Execute(1.0f, () => {
          levelState = LevelStates.CameraPan_Worm03;
          OnDialogQueueEmpty();
          });                
        break;

      // Third wave of three units; the next state makes OnDialogQueueEmpty pan back to the swamp
      // entrance.
      case LevelStates.CameraPan_Worm03:
        DelayedTrigger.Execute(0.25f, () => {
           GameObject wwPoof = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
           wwPoof.transform.position = wildWorm03.GameObject.transform.position;
           wwPoof.transform.parent = wildWorm03.GameObject.transform;                
           
           GameObject fhPoof = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
           fhPoof.transform.position = fleshHorror09.GameObject.transform.position;
           fhPoof.transform.parent = fleshHorror09.GameObject.transform;                
           
           GameObject wwPoof2 = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
           wwPoof2.transform.position = wildWorm07.GameObject.transform.position;
           wwPoof2.transform.parent = wildWorm07.GameObject.transform;                
           
           AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);
           
           SpawnActor(wildWorm03);
           SpawnActor(fleshHorror09);                                      
           SpawnActor(wildWorm07);
        });
        
        DelayedTrigger.Execute(1.0f, () => {
          levelState = LevelStates.CameraPan_ArchiePostWorm03;
          OnDialogQueueEmpty();
          });                
        break;
        
      // Closing line of the swamp sequence; setting None ends the chain, so later pans fall
      // through this switch.
      case LevelStates.CameraPan_ArchiePostWorm03:
          PauseTurn();   
          QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.CROSSED_RIVER6.ARCHIE"));
          DisplayDialog();   
          levelState = LevelStates.None;
        break;
    }
  }
  
  /// <summary>
  /// portAreaActorsDead is raised in OnActorDied, which can happen mid-combat, so the dialog waits
  /// here for combat to end. It plays once, and ickyClearedforAttack then has Icky cast at Archie
  /// at the next Decay turn start.
  /// </summary>
  protected override void OnCombatEnded() {
    base.OnCombatEnded ();
    
    if (portAreaActorsDead == true && portDialogPlayed == false) {
      portAreaActorsDead = false;
      PauseTurn();
      QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.SKELETONS.DEFEATED1.ARCHIE"));
      DisplayDialog();
      
      portDialogPlayed = true;
      ickyClearedforAttack = true;
    }
  }
#endregion
  
  /// <summary>
  /// Builds the trigger regions, runs BaseScene startup, takes an undo snapshot, then builds the
  /// quicksand pairs with GetCell and the respawn list from the actor fields and ruin3.
  /// </summary>
  protected override void Start() {
    Name = "C01M03";
    
    mapManager = MapManager.instance;
    _poofPrefab = Resources.Load("Effects/Poof") as GameObject;
    
#region Create Cell Entry HashSets
    // Each set is rebuilt here in full; Deserialize later empties only the ones whose saved count
    // is 0, which matches how every trigger clears its whole set.
    cellEntry_dwarfCave = new HashSet<CellPos>();
    cellEntry_dwarfCave.Add(new CellPos { x = 14, y = 5 });
    cellEntry_dwarfCave.Add(new CellPos { x = 15, y = 5 });        
    cellEntry_dwarfCave.Add(new CellPos { x = 16, y = 5 });        
    cellEntry_dwarfCave.Add(new CellPos { x = 14, y = 4 });        
    cellEntry_dwarfCave.Add(new CellPos { x = 16, y = 4 });        

    
    cellEntry_ickySwamp = new HashSet<CellPos>();
    // Entries that set only x leave y at its default value.
    cellEntry_ickySwamp.Add(new CellPos { x = 20 });
    cellEntry_ickySwamp.Add(new CellPos { x = 21 });
    cellEntry_ickySwamp.Add(new CellPos { x = 21, y = 1 });
    cellEntry_ickySwamp.Add(new CellPos { x = 21, y = 5 });        
    cellEntry_ickySwamp.Add(new CellPos { x = 22, y = 5 });        
    cellEntry_ickySwamp.Add(new CellPos { x = 23, y = 5 });        
    cellEntry_ickySwamp.Add(new CellPos { x = 24, y = 5 });        
    cellEntry_ickySwamp.Add(new CellPos { x = 21, y = 4 });        
    cellEntry_ickySwamp.Add(new CellPos { x = 22, y = 4 });        
    cellEntry_ickySwamp.Add(new CellPos { x = 23, y = 4 });        
    cellEntry_ickySwamp.Add(new CellPos { x = 22, y = 3 });        
    cellEntry_ickySwamp.Add(new CellPos { x = 23, y = 3 });        
    cellEntry_ickySwamp.Add(new CellPos { x = 24, y = 3 });        
    cellEntry_ickySwamp.Add(new CellPos { x = 21, y = 2 });        
    cellEntry_ickySwamp.Add(new CellPos { x = 22, y = 2 });        
    cellEntry_ickySwamp.Add(new CellPos { x = 23, y = 2 });        
    

    // Ring of cells around the swamp areas; the first player unit to step on any of them is
    // stopped and hears the warning once.
    cellEntry_swampWarning = new HashSet<CellPos>();
    cellEntry_swampWarning.Add(new CellPos { x = 4, y = 11 });
    cellEntry_swampWarning.Add(new CellPos { x = 3, y = 10 });
    cellEntry_swampWarning.Add(new CellPos { x = 3, y = 9 });        
    cellEntry_swampWarning.Add(new CellPos { x = 3, y = 8 });        
    cellEntry_swampWarning.Add(new CellPos { x = 3, y = 7 });        
    cellEntry_swampWarning.Add(new CellPos { x = 3, y = 6 });        
    cellEntry_swampWarning.Add(new CellPos { x = 4, y = 5 });        
    cellEntry_swampWarning.Add(new CellPos { x = 3, y = 4 });        
    cellEntry_swampWarning.Add(new CellPos { x = 0, y = 3 });        
    cellEntry_swampWarning.Add(new CellPos { x = 1, y = 3 });        
    cellEntry_swampWarning.Add(new CellPos { x = 2, y = 1 });        
    cellEntry_swampWarning.Add(new CellPos { x = 2, y = 0 });        
    cellEntry_swampWarning.Add(new CellPos { x = 3, y = 0 });        
    cellEntry_swampWarning.Add(new CellPos { x = 6, y = 3 });
    cellEntry_swampWarning.Add(new CellPos { x = 6, y = 4 });
    cellEntry_swampWarning.Add(new CellPos { x = 7, y = 5 });        
    cellEntry_swampWarning.Add(new CellPos { x = 6, y = 6 });        
    cellEntry_swampWarning.Add(new CellPos { x = 6, y = 7 });        
    cellEntry_swampWarning.Add(new CellPos { x = 6, y = 8 });        
    cellEntry_swampWarning.Add(new CellPos { x = 7, y = 7 });        
    cellEntry_swampWarning.Add(new CellPos { x = 7, y = 6 });        
    cellEntry_swampWarning.Add(new CellPos { x = 8, y = 5 });        
    cellEntry_swampWarning.Add(new CellPos { x = 7, y = 4 });        
    cellEntry_swampWarning.Add(new CellPos { x = 9, y = 4 });        
    cellEntry_swampWarning.Add(new CellPos { x = 10, y = 5 });        
    cellEntry_swampWarning.Add(new CellPos { x = 9, y = 6 });        
    cellEntry_swampWarning.Add(new CellPos { x = 10, y = 7 });        
    cellEntry_swampWarning.Add(new CellPos { x = 10, y = 8 });        
    cellEntry_swampWarning.Add(new CellPos { x = 11, y = 8 });        
    cellEntry_swampWarning.Add(new CellPos { x = 11, y = 7 });        
    cellEntry_swampWarning.Add(new CellPos { x = 10, y = 6 });        
    cellEntry_swampWarning.Add(new CellPos { x = 11, y = 3 });        
    cellEntry_swampWarning.Add(new CellPos { x = 10, y = 2 });        
    cellEntry_swampWarning.Add(new CellPos { x = 11, y = 2 });        
    cellEntry_swampWarning.Add(new CellPos { x = 10, y = 1 });        
    cellEntry_swampWarning.Add(new CellPos { x = 7, y = 11 });        
    cellEntry_swampWarning.Add(new CellPos { x = 8, y = 11 });        
    cellEntry_swampWarning.Add(new CellPos { x = 19, y = 6 });        
    cellEntry_swampWarning.Add(new CellPos { x = 20, y = 6 });        
    cellEntry_swampWarning.Add(new CellPos { x = 19, y = 7 });        
    cellEntry_swampWarning.Add(new CellPos { x = 19, y = 8 });        
    cellEntry_swampWarning.Add(new CellPos { x = 20, y = 9 });        
    cellEntry_swampWarning.Add(new CellPos { x = 20, y = 10 });        
    cellEntry_swampWarning.Add(new CellPos { x = 20, y = 8 });        
    cellEntry_swampWarning.Add(new CellPos { x = 21, y = 7 });        
    cellEntry_swampWarning.Add(new CellPos { x = 20, y = 6 });        
    cellEntry_swampWarning.Add(new CellPos { x = 23, y = 8 });        
    cellEntry_swampWarning.Add(new CellPos { x = 23, y = 7 });        
    cellEntry_swampWarning.Add(new CellPos { x = 22, y = 6 });        
    cellEntry_swampWarning.Add(new CellPos { x = 22, y = 5 });        
    cellEntry_swampWarning.Add(new CellPos { x = 22, y = 4 });        
    cellEntry_swampWarning.Add(new CellPos { x = 23, y = 3 });        
    cellEntry_swampWarning.Add(new CellPos { x = 21, y = 2 });        
    cellEntry_swampWarning.Add(new CellPos { x = 22, y = 1 });        
    cellEntry_swampWarning.Add(new CellPos { x = 22, y = 0 });
    
    // Entering the fortress region only clears the set in OnActorMoved; no dialog is tied to it.
    cellEntry_dwarfFortress = new HashSet<CellPos>();
    cellEntry_dwarfFortress.Add(new CellPos { x = 14, y = 9 });
    cellEntry_dwarfFortress.Add(new CellPos { x = 15, y = 9 });        
    cellEntry_dwarfFortress.Add(new CellPos { x = 16, y = 9 });        
    cellEntry_dwarfFortress.Add(new CellPos { x = 17, y = 9 });        
    cellEntry_dwarfFortress.Add(new CellPos { x = 14, y = 8 });        
    cellEntry_dwarfFortress.Add(new CellPos { x = 16, y = 8 });                
    cellEntry_dwarfFortress.Add(new CellPos { x = 17, y = 10 });
    
    // The two swamp triggers, (3,1) and (4,10), each clear both sets when entered, so only the
    // first one reached plays the crossing dialog.
    cellEntry_swampGoodTidings = new HashSet<CellPos>();
    cellEntry_swampGoodTidings.Add(new CellPos { x = 3, y = 1 });             
    
    cellEntry_swampGoodTidings2 = new HashSet<CellPos>();
    cellEntry_swampGoodTidings2.Add(new CellPos { x = 4, y = 10 });          
    
    // Reaching any of these cells plays a dwarf line that depends on which town has been freed.
    cellEntry_theLongWay = new HashSet<CellPos>();
    cellEntry_theLongWay.Add(new CellPos { x = 18, y = 7 });
    cellEntry_theLongWay.Add(new CellPos { x = 18, y = 8 });
    cellEntry_theLongWay.Add(new CellPos { x = 19, y = 9 });
    cellEntry_theLongWay.Add(new CellPos { x = 19, y = 10 });
    cellEntry_theLongWay.Add(new CellPos { x = 20, y = 11 });
    
#endregion
    
    base.Start();
    UndoManager.Instance.Save();
    
    // Each PortCell sends a mover that stops on its first cell to the open cell nearest the
    // second. (4,10) and (6,10) lead to each other, as do (15,6) and (15,8), while (12,6) and
    // (13,6) both lead one way to (10,4).
    quicksandCells = new QuicksandCells();
    quicksandCells.Add(new PortCell( GetCell(  4, 10 ), GetCell(  6, 10 ) ) );
    quicksandCells.Add(new PortCell( GetCell(  6, 10 ), GetCell(  4, 10 ) ) );
    quicksandCells.Add(new PortCell( GetCell( 12,  6 ), GetCell( 10,  4 ) ) );        
    quicksandCells.Add(new PortCell( GetCell( 13,  6 ), GetCell( 10,  4 ) ) );        
    quicksandCells.Add(new PortCell( GetCell( 15,  6 ), GetCell( 15,  8 ) ) );        
    quicksandCells.Add(new PortCell( GetCell( 15,  8 ), GetCell( 15,  6 ) ) );                

    // Skipped when Deserialize has already set respawnControllerLoaded and rebuilt the list from
    // the save.
    if (!respawnControllerLoaded) {
    respawnController.Add(new RespawnController(wildWorm01, ruin3));
    respawnController.Add(new RespawnController(wildWorm02, ruin3));
    respawnController.Add(new RespawnController(fleshHorror01, ruin3));
    respawnController.Add(new RespawnController(fleshHorror02, ruin3));
    respawnController.Add(new RespawnController(wildWorm06, ruin3));
    respawnController.Add(new RespawnController(fleshHorror07, ruin3));
    respawnController.Add(new RespawnController(fleshHorror09, ruin3));
    respawnController.Add(new RespawnController(wildWorm07, ruin3));
    }
  }
  
  /// <summary>
  /// Pans to Archie; the pan's end in OnCameraPanFinished starts the opening dialog unless
  /// skipStartingDialog left levelState at None. Also subscribes OnCombatStart to the combat
  /// manager.
  /// </summary>
  protected override void OnSceneStart() {    
    PanToActor(Archie);
    if (skipStartingDialog) {
        levelState = LevelStates.None;
    } else {
        levelState = LevelStates.CameraPan_MissionStart;
    }
    
    MapManager.instance.combatManager.CombatStart += OnCombatStart;
  }
  
  /// <summary>
  /// On Icky's first attack, RootsOfEvil is cast at the defender's cell and combat is paused. The
  /// finish handler is subscribed before Cast so the finish event cannot be missed, and
  /// OnEnemyHeroSpellFinished resumes combat; ickyAttacked is only set in the cast's callback.
  /// </summary>
  void OnCombatStart(Actor attacker, MapEntity defender) {
    if (attacker == Icky && !ickyAttacked) {
      Bridaro.Common.Logger.LogMessage("Casting Roots of eveil spell.", Bridaro.Common.Logger.LogType.Spells);

      // Finally, start the spell, and link a handler that will restart combat when the spell is done
      SpellCastController.Instance.SpellCastFinished += OnEnemyHeroSpellFinished; 
      (Icky as Hero).GetSpell(SpellType.RootsOfEvil).Cast(Icky, defender.CellPosition, () => {     
        ickyAttacked = true;     
      });

      MapManager.instance.PauseCombat ();
    }
  }
  
  /// <summary>
  /// Unsubscribes itself first, so one cast resumes combat once and later spell finishes do not
  /// resume it again.
  /// </summary>
  void OnEnemyHeroSpellFinished(Spell unused) {
    SpellCastController.Instance.SpellCastFinished -= OnEnemyHeroSpellFinished;
    MapManager.instance.ResumeCombat ();
  }
  
  /// <summary>
  /// On every turn start each armed firespout ignites. The first spout with a Rogue in the cells
  /// from FloodOutwards(position, 1, 1) gets a cutscene: the camera zooms in, ignition waits 2.75 s
  /// and the burn dialog 5 s; every other armed spout ignites at once. On Decay turns, respawn
  /// counters then tick and Icky may cast its queued spell.
  /// </summary>
  protected override void OnTurnBegan(Constants.FactionType faction, int turn) {
    base.OnTurnBegan(faction, turn);
    
    PauseTurn();
    
    foreach (var poi in mapManager.POIs) {
      Firespout firespout = poi as Firespout;
      // Armed is set by CheckAndArmFirespouts when a unit moves near the spout.
      if (firespout != null && firespout.Armed == true) {
        bool affectedUnit = false;
        foreach (Map.Cell cell in Map.instance.pathfinder.FloodOutwards(firespout.CellPosition, 1, 1)) {
          // Entity and Actor are both checked before reading the type; any Rogue in range marks
          // the spout, and the loop carries on after a hit.
          if (cell.Entity != null && cell.Actor != null && cell.Actor.Type == Constants.UnitType.Rogue) {
            affectedUnit = true;
          }
        }
        
        // firstFireSpoutExploded latches on the first spout with a Rogue near it; spouts without a
        // Rogue ignite at once even before that.
        if (firstFireSpoutExploded == false && affectedUnit == true) {
          PanZoomToPOI(firespout);
          
          firstFireSpoutExploded = true;
          DelayedTrigger.Execute(2.75f, () => {        
            // Ignite sits left of || so it always runs, and the flag keeps any earlier true; e.g.
            // Ignite returning false with the flag already true leaves it true.
            _tookFirespoutDamage = firespout.Ignite () || _tookFirespoutDamage;
          });
          
          DelayedTrigger.Execute(5.0f, () => {          
            QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.TRLLIAN.BURNED1.ARCHIE"));
            QueueDialogText(Trillian, StringTable.GetString("STORY.C01M03.TRLLIAN.BURNED2.TRILLIAN"));
            DisplayDialog(); 
          });
        
        } else {
          _tookFirespoutDamage = firespout.Ignite ()|| _tookFirespoutDamage;
        }
      }
    }
    
    // The turn resumes right after the loop; the delayed ignition and dialog of the first
    // explosion run later on their own timers.
    ResumeTurn();
 
    // Respawn counters tick only at Decay turn starts. An entry with isDead true loses one from
    // respawnTurns, and reaching exactly 0 revives the unit with a poof; e.g. a count of 2 revives
    // it at the second Decay turn start after its death.
    if (faction == Constants.FactionType.Decay) {      
      foreach (RespawnController c in respawnController) {
        if (c.isDead == true) {
          c.respawnTurns--;                
          if (c.respawnTurns == 0) {
            GameObject rPoof = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
            rPoof.transform.position = c.actor.GameObject.transform.position;
            rPoof.transform.parent = c.actor.GameObject.transform;
            
            c.Respawn();
            
            // Respawned worms get an attack goal on Archie and respawned flesh horrors on
            // Trillian, both with reaction radius 25.
            if (c.actor.Type == Constants.UnitType.WildWorm) {
              SetGoal(c.actor, new AIGoalAttack(Archie));     
              SetReactionRadius(c.actor, 25);
            }
            
            if (c.actor.Type == Constants.UnitType.FleshHorror) {
              SetGoal(c.actor, new AIGoalAttack(Trillian));              
              SetReactionRadius(c.actor, 25);
            }
            
          }
        }
      }
      
      // Set by OnCombatEnded after the port guards die. The cast targets Archie's current cell and
      // uses the same pause and resume handshake as OnCombatStart, with an empty callback so
      // ickyAttacked is left as it was.
      if (ickyClearedforAttack == true) {
        ickyClearedforAttack = false;
        Bridaro.Common.Logger.LogMessage("Casting Roots of eveil spell.", Bridaro.Common.Logger.LogType.Spells);

        // Finally, start the spell, and link a handler that will restart combat when the spell is done
        SpellCastController.Instance.SpellCastFinished += OnEnemyHeroSpellFinished; 
        (Icky as Hero).GetSpell(SpellType.RootsOfEvil).Cast(Icky, Archie.CellPosition, () => { });

        MapManager.instance.PauseCombat ();
      }
    }
  }
  
  protected override void OnTurnEnded(Constants.FactionType faction, int turn) {}

  
  /// <summary>
  /// Reacts only to captures by the player's faction; town2 and town1 have separate sequences.
  /// </summary>
  protected override void OnTownCaptured(Structure town, Constants.FactionType oldFaction, Constants.FactionType newFaction) {
    if (town == town2 && newFaction == PlayerFaction) {
      
      PauseTurn();
      // The turn is paused and the camera moves to dwarf03; 0.25 s later dwarf03 is moved to the
      // nearest open cell to its position and activated with a poof, and the four dialog lines
      // follow at 0.75 s.
      PanZoomToActor(dwarf03);
      
      firstDwarfTownSaved = true;
      
      DelayedTrigger.Execute(0.25f, () => {
        dwarf03.CellPosition = MapManager.instance.NearestOpenCell(dwarf03, dwarf03.CellPosition);
        
        GameObject poof = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
        poof.transform.position = dwarf03.GameObject.transform.position;
        poof.transform.parent = dwarf03.GameObject.transform;
        
        AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);
        dwarf03.IsActive = true;
      });     
      
      DelayedTrigger.Execute(0.75f, () => {        
        QueueDialogText("STORY.C01M03.NAME_DWARF3", "STORY.C01M03.MIDGETOWN.LIBERATED1.DWARF", Constants.FactionType.Highborn, "UI/DialogPortraits/c_dwarf_01", false);        
        QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.MIDGETOWN.LIBERATED2.ARCHIE"));
        QueueDialogText("STORY.C01M03.NAME_DWARF3", "STORY.C01M03.MIDGETOWN.LIBERATED3.DWARF", Constants.FactionType.Highborn, "UI/DialogPortraits/c_dwarf_01", false);  
        QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.MIDGETOWN.LIBERATED4.ARCHIE"));
           
        DisplayDialog();        
      });
    }
    
    // Capturing town1 moves dwarf01 and dwarf02 to open cells and passes both to ConvertActor
    // after 0.25 s; the dialog is queued on the same 0.25 s delay.
    if (town == town1 && newFaction == PlayerFaction) {
      PauseTurn();
      
        DelayedTrigger.Execute(0.25f, () => {          
        dwarf01.CellPosition 	= MapManager.instance.NearestOpenCell(dwarf01, dwarf01.CellPosition);
        dwarf02.CellPosition 	= MapManager.instance.NearestOpenCell(dwarf02, dwarf02.CellPosition);
        
        GameObject poof1 = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
        poof1.transform.position = dwarf01.GameObject.transform.position;
        poof1.transform.parent = dwarf01.GameObject.transform;
        
        GameObject poof2 = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
        poof2.transform.position = dwarf02.GameObject.transform.position;
        poof2.transform.parent = dwarf02.GameObject.transform;
        
        AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);
        ConvertActor(dwarf01);
        ConvertActor(dwarf02);      
      });
      
      DelayedTrigger.Execute(0.25f, () => {       
        QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.DWARFTOWN1.ARCHIE"));
        QueueDialogText("STORY.C01M03.NAME_DWARF1", "STORY.C01M03.DWARFTOWN2.BIFUR", Constants.FactionType.Highborn, "UI/DialogPortraits/c_dwarf_01", false);      
        QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.DWARFTOWN3.ARCHIE"));
        QueueDialogText(Trillian, StringTable.GetString("STORY.C01M03.DWARFTOWN4.TRILLIAN"));
        QueueDialogText("STORY.C01M03.NAME_DWARF2", "STORY.C01M03.DWARFTOWN5.BOFUR", Constants.FactionType.Highborn, "UI/DialogPortraits/c_dwarf_01", false);
        QueueDialogText("STORY.C01M03.NAME_DWARF1", "STORY.C01M03.DWARFTOWN6.BIFUR", Constants.FactionType.Highborn, "UI/DialogPortraits/c_dwarf_01", false);
        DisplayDialog();       
      });
      
      // Set right away, unlike the actor changes above; the long-way region checks this flag
      // before firstDwarfTownSaved.
      secondDwarfTownSaved = true;
    }
  }
  
  /// <summary>
  /// Decides the outcome: Archie's or Trillian's death loses and Icky's death wins. Each case sets
  /// missionState, plays music and queues lines, and OnDialogQueueEmpty ends the mission once they
  /// are read. Every death also checks whether the three port guards are all gone.
  /// </summary>
  protected override void OnActorDied(Actor actor, Actor attacker) {    
    base.OnActorDied(actor, attacker);
    
    if (actor == Archie) {
      PauseTurn();
      missionState = MissionStates.Lost;
      AudioManager.Instance.playSound("music/game/loss/music_game_loss_01", HBAudioType.Music);
      QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.MISSION.LOSS.ARCHIE.KILLED1.ARCHIE"));
      DisplayDialog();
    }
    
    if (actor == Trillian) {
      PauseTurn();
      missionState = MissionStates.Lost;
      AudioManager.Instance.playSound("music/game/loss/music_game_loss_01", HBAudioType.Music);
      QueueDialogText(Trillian, StringTable.GetString("STORY.C01M03.MISSION.LOSS.TRILLIAN.KILLED1.TRILLIAN"));
      DisplayDialog();
    }
    
    if (actor == Icky) {
      PauseTurn();
      missionState = MissionStates.Won;
      AudioManager.Instance.playSound("music/game/victory/music_game_victory_01", HBAudioType.Music);
      QueueDialogText(Icky, StringTable.GetString("STORY.C01M03.MISSION.WIN.BOGBEAST.KILLED1.BOG_BEAST"));
      QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.MISSION.WIN.BOGBEAST.KILLED2.ARCHIE"));       
      QueueDialogText(Icky, StringTable.GetString("STORY.C01M03.MISSION.WIN.BOGBEAST.KILLED3.BOG_BEAST"));
      QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.MISSION.WIN.BOGBEAST.KILLED4.ARCHIE"));
      DisplayDialog();
      // The achievement needs _tookFirespoutDamage to have stayed false through every Ignite call
      // so far.
      if (_tookFirespoutDamage == false) {
        PlayerServices.Instance.UnlockAchievment("CHEEVO_INCONCEIVABLE");
      }
    }
    
    // Checked on every death, so the flag rises on the death that leaves the last of the three
    // guards inactive; OnCombatEnded then plays the dialog.
    if (skeleton02.IsActive == false &&
        skeletalMage01.IsActive == false &&
        skeletalMage02.IsActive == false && 
        portDialogPlayed == false) {
       portAreaActorsDead = true; 
    } 
  }
  
  /// <summary>
  /// Delegates for FloodOutwards in CheckAndArmFirespouts: every cell is passable and each costs 1.
  /// </summary>
  bool CanPassThrough( Map.Cell cell ) {
    return true;
  }
  
  int NodeCost( Map.Cell cell ) {
    
    return 1;
  }

  /// <summary>
  /// Counts a cell only when it holds a Firespout POI; virtual so a subclass can change the test.
  /// </summary>
  protected virtual bool CellIsAffected( Map.Cell cell ) {
    return cell.POI != null && cell.POI.Type == Constants.PoiType.Firespout;
  }

  /// <summary>
  /// Per-step hook while a unit moves: optional firespout arming, then, for player units, the swamp
  /// warning and the two swamp-entry triggers. Each trigger stops the mover on its cell so the
  /// dialog plays before the rest of the path.
  /// </summary>
  protected override void OnActorMoving(Actor actor, Map.Cell cell) {
    base.OnActorMoving(actor, cell);
    
    if (checkFirespoutsWhileMoving) {
      if ((actor.FactionType == Constants.FactionType.Decay && checkFirespoutsForDecay) || actor.FactionType == Constants.FactionType.Highborn) {
        CheckAndArmFirespouts(cell);
      }
    }

    // The outer Count check skips building the CellPos once the warning has played; clearing the
    // set makes it one-shot and is what the save records.
    if (actor.FactionType == PlayerFaction && cellEntry_swampWarning.Count > 0) {
      CellPos swampWarningCell =new CellPos();
      swampWarningCell.x = cell.x;
      swampWarningCell.y = cell.y;
      
        if (cellEntry_swampWarning.Count > 0 && cellEntry_swampWarning.Contains (swampWarningCell) && swampWarningDialog == false) {
          actor.Controller.StopMoving();
          cellEntry_swampWarning.Clear();
          swampWarningDialog = true;
          PanZoomToActor(actor);          
          PauseTurn();
          QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.WARNING.SWAMP1.ARCHIE"));
          QueueDialogText("SQUAD.NAME.MONK", "STORY.C01M03.WARNING.SWAMP2.MONK", Constants.FactionType.Highborn, "UI/DialogPortraits/c_monk", false);  
          DisplayDialog();
        }              
    }
    
    // First swamp entry at (3,1). The dialog is queued 0.25 s later, and levelState moves to
    // CameraPan_Worm01 before DisplayDialog, so the ambush camera chain starts when those lines
    // are read.
    if (actor.FactionType == PlayerFaction && cellEntry_swampGoodTidings.Count > 0) {
      CellPos swampGTcell =new CellPos();
      swampGTcell.x = cell.x;
      swampGTcell.y = cell.y;
      
      if (cellEntry_swampGoodTidings.Count > 0 && cellEntry_swampGoodTidings.Contains (swampGTcell) && playerEnteredSwampofGoodTidings == false) {
        playerEnteredSwampofGoodTidings = true;
        actor.Controller.StopMoving();
        cellEntry_swampGoodTidings.Clear();
        cellEntry_swampGoodTidings2.Clear();
        
        PauseTurn();        

        DelayedTrigger.Execute(0.25f, () => {                
          QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.CROSSED_RIVER1.ARCHIE"));
          QueueDialogText(Trillian, StringTable.GetString("STORY.C01M03.CROSSED_RIVER2.TRILLIAN"));
          QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.CROSSED_RIVER3.ARCHIE"));
          QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.CROSSED_RIVER4.ARCHIE"));
          QueueDialogText(Trillian, StringTable.GetString("STORY.C01M03.CROSSED_RIVER5.TRILLIAN"));
          levelState = LevelStates.CameraPan_Worm01;  
          DisplayDialog();             
        });       
      }            
    }
    
    // Second swamp entry at (4,10), handled like the first but also setting
    // playerEnteredSwampofGoodTidings2. The check reads playerEnteredSwampofGoodTidings, so
    // whichever trigger fires first blocks the other.
    if (actor.FactionType == PlayerFaction && cellEntry_swampGoodTidings2.Count > 0) {
      CellPos swampGTcell =new CellPos();
      swampGTcell.x = cell.x;
      swampGTcell.y = cell.y;
      
      if (cellEntry_swampGoodTidings2.Count > 0 && cellEntry_swampGoodTidings2.Contains (swampGTcell) && playerEnteredSwampofGoodTidings == false) {
        playerEnteredSwampofGoodTidings = true;
        playerEnteredSwampofGoodTidings2 = true;
        actor.Controller.StopMoving();
        cellEntry_swampGoodTidings.Clear();
        cellEntry_swampGoodTidings2.Clear();
        
        PauseTurn();        

        DelayedTrigger.Execute(0.25f, () => {                
          QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.CROSSED_RIVER1.ARCHIE"));
          QueueDialogText(Trillian, StringTable.GetString("STORY.C01M03.CROSSED_RIVER2.TRILLIAN"));
          QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.CROSSED_RIVER3.ARCHIE"));
          QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.CROSSED_RIVER4.ARCHIE"));
          QueueDialogText(Trillian, StringTable.GetString("STORY.C01M03.CROSSED_RIVER5.TRILLIAN"));
          levelState = LevelStates.CameraPan_Worm01;  
          DisplayDialog();             
        });       
      }            
    }        
  }

  /// <summary>
  /// Arms every Firespout among the cells the pathfinder returns around cell, using the three
  /// delegates above. Arming only sets the flag; the spout goes off at the next turn start in
  /// OnTurnBegan.
  /// </summary>
  void CheckAndArmFirespouts(Map.Cell cell) {
    List<Map.Cell> affectedCells = Map.instance.pathfinder.FloodOutwards(cell, 0, 1, CanPassThrough, CellIsAffected, NodeCost);
    foreach (Map.Cell affectedCell in affectedCells) {
      Firespout firespout = affectedCell.POI as Firespout;
      if (firespout != null) {
        firespout.Armed = true;
      }
    }
  }
  
  /// <summary>
  /// Hook for a finished move. While a save is loading nothing runs, not even the base handler.
  /// Otherwise firespouts may be armed, then the end cell is checked for quicksand, and only a
  /// non-quicksand cell goes on to the one-shot story regions.
  /// </summary>
  protected override void OnActorMoved(Actor actor, Map.Cell cell) {
    if (Loading == true) {
      return;
    }
    base.OnActorMoved(actor, cell);

    if (checkFirespoutsAfterMoved) {
      if ((actor.FactionType == Constants.FactionType.Decay && checkFirespoutsForDecay) || actor.FactionType == Constants.FactionType.Highborn) {
        CheckAndArmFirespouts(cell);
      }
    }
    
    // FindByCell returns null for a cell that is not a quicksand source, which sends control to
    // the story regions below.
    PortCell portCell = quicksandCells.FindByCell(cell);
    if (portCell != null) {
      Bridaro.Common.Logger.LogMessage("Quicksand porting " + actor.Name + " to " + portCell.ToCell.x + ", " + portCell.ToCell.y);
      // Units of any faction are moved; the poof is created after the move, so it appears at the
      // actor's new position.
      portCell.PortActor(actor);
      
      AudioManager.Instance.playSound("poi/teleporting_sand/Swamp_Teleporter", HBAudioType.SFX);
      
      GameObject poof = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
      poof.transform.position = actor.GameObject.transform.position;
      poof.transform.parent = actor.GameObject.transform;
      
      // The quicksand explanation plays at the first move by quicksand; while
      // playerEnteredSwampofGoodTidings2 is true the method returns without playing it or setting
      // firstQuicksandPlayed.
      if (firstQuicksandPlayed == false) {
        if (playerEnteredSwampofGoodTidings2 == true) {
          return;
        } else {          
          PauseTurn();   
          QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.QUICKSAND.ARCHIE"));
          DisplayDialog();      
          firstQuicksandPlayed = true;
        }       
      } 
    } else {
      // Enemy-faction movers trigger none of the story regions.
      if (actor.FactionType == EnemyFaction) {
        return;
      }
      
      CellPos cp = new CellPos();
      cp.x = cell.x;
      cp.y = cell.y;

      // One line on approaching the dwarf cave; the cleared set keeps it from repeating.
      if (cellEntry_dwarfCave.Count > 0 && cellEntry_dwarfCave.Contains (cp)) {
        cellEntry_dwarfCave.Clear ();
        PauseTurn();   
        QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.APPROACHING.DWARFTOWN1.ARCHIE"));
        DisplayDialog();      
      }
      
      // Entering Icky's swamp region plays its four-line introduction once.
      if (cellEntry_ickySwamp.Count > 0 && cellEntry_ickySwamp.Contains (cp)) {
        cellEntry_ickySwamp.Clear();
        PauseTurn();
        QueueDialogText(Icky, StringTable.GetString("STORY.C01M03.BOG_BEAST_APPEARS1.BOG_BEAST"));
        QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.BOG_BEAST_APPEARS2.PALADIN"));
        QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.BOG_BEAST_APPEARS3.PALADIN"));
        QueueDialogText(Icky, StringTable.GetString("STORY.C01M03.BOG_BEAST_APPEARS4.BOG_BEAST"));
        DisplayDialog();    
      }
      
      // Only emptied, with no dialog; its saved count still records that the region was reached.
      if (cellEntry_dwarfFortress.Count > 0 && cellEntry_dwarfFortress.Contains (cp)) {
        cellEntry_dwarfFortress.Clear ();
      }
      
      if (cellEntry_theLongWay.Count > 0 && cellEntry_theLongWay.Contains (cp)) {
        cellEntry_theLongWay.Clear ();
        
        // secondDwarfTownSaved, set by town1, takes precedence when both towns are freed; with
        // neither freed the region is still used up, so no line plays later.
        if (secondDwarfTownSaved == true) {
            PauseTurn();
            QueueDialogText("STORY.C01M03.NAME_DWARF2", "STORY.C01M03.LONGWAYHOME1.BOFUR", Constants.FactionType.Highborn, "UI/DialogPortraits/c_dwarf_01", false); 
            DisplayDialog();  
        } else if (firstDwarfTownSaved == true){
            PauseTurn();
            QueueDialogText("STORY.C01M03.NAME_DWARF3", "STORY.C01M03.LONGWAYHOME1.BOFUR", Constants.FactionType.Highborn, "UI/DialogPortraits/c_dwarf_01", false); 
            DisplayDialog();  
        }
      }      
    }
  }

  /// <summary>
  /// Stores the idol type for OnSpellWindowCleared. The enum cast maps by numeric value, so the
  /// order Attack, Defense, Movement in RuinCaptureStates must match the values of effect.Type.
  /// </summary>
  protected override void OnRuinIdolAwarded(IdolEffect effect) {
    base.OnRuinIdolAwarded(effect);

    ruinCaptureState = (RuinCaptureStates) effect.Type;
  }
  
  /// <summary>
  /// Member order is tied to effect.Type by the cast in OnRuinIdolAwarded; None means no idol
  /// dialog is pending.
  /// </summary>
  enum RuinCaptureStates {
    Attack,
    Defense,
    Movement,
    None
  }
  
  /// <summary>
  /// Forest hooks: a Highborn unit entering forest 4 empties the respawn list, so no later respawns
  /// happen and an empty list is saved. Any unit entering forest 1 or 3 raises wildWorm03's or
  /// fleshHorror03's reaction radius from 0 to 4.
  /// </summary>
  protected override void OnActorEnteredForest(Actor actor, Map.Cell cell, int forestID) {
    if (actor.FactionType == Constants.FactionType.Highborn && forestID == 4) {
      respawnController.Clear();
    }
    
    if (forestID == 1) {
      SetReactionRadius(wildWorm03, 4);
    }

    if (forestID == 3) {
      SetReactionRadius(fleshHorror03, 4);
    }

  }
  
  /// <summary>
  /// Creates every unit with its faction, cell, reaction radius, facing and tag. Units brought in
  /// later by SpawnActor during the swamp chain are among those added with a false final argument.
  /// </summary>
  protected override void CreateUnits() {              
    Icky = Hero.CreateInstance(Constants.UnitType.BogBeast);
    AddActor(Icky, Constants.FactionType.Decay, 23, 1, true);
    SetReactionRadius(Icky, 5);

    // Decay Skeletons
    skeleton02 = Actor.CreateInstance(Constants.UnitType.Skeleton);
    AddActor(skeleton02, Constants.FactionType.Decay, 14, 1, true);
    SetReactionRadius(skeleton02, 3);
    skeleton02.Tag = "skeleton02";
    
    skeletalMage01 = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
    AddActor(skeletalMage01, Constants.FactionType.Decay, 14, 0, true);
    SetReactionRadius(skeletalMage01, 3);
    skeletalMage01.Tag = "skeletalMage01";

    skeletalMage02 = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
    AddActor(skeletalMage02, Constants.FactionType.Decay, 15, 1, false);
    SetReactionRadius(skeletalMage02, 3);
    skeletalMage02.Tag = "skeletalMage02";
    
    dwarf01 = Actor.CreateInstance(Constants.UnitType.Dwarf);
    AddActor(dwarf01, Constants.FactionType.Decay, 16, 9, true);
    SetReactionRadius(dwarf01, 3);
    dwarf01.Tag = "dwarf01";    
    
    dwarf02 = Actor.CreateInstance(Constants.UnitType.Dwarf);
    AddActor(dwarf02, Constants.FactionType.Decay, 15, 10, false);
    SetReactionRadius(dwarf02, 3);
    dwarf02.Tag = "dwarf02";    
    
    wildWorm01 = Actor.CreateInstance(Constants.UnitType.WildWorm);
    AddActor(wildWorm01, Constants.FactionType.Decay, 10, 4, false);
    wildWorm01.Rotation = -135;
    SetReactionRadius(wildWorm01, 5);
    wildWorm01.Tag = "wildWorm01";
    
    wildWorm02 = Actor.CreateInstance(Constants.UnitType.WildWorm);
    AddActor(wildWorm02, Constants.FactionType.Decay, 8, 7, false);
    wildWorm02.Rotation = 135;
    SetReactionRadius(wildWorm02, 5);
    wildWorm02.Tag = "wildWorm02";
    
    fleshHorror01 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
    AddActor(fleshHorror01, Constants.FactionType.Decay, 8, 10, false);
    SetReactionRadius(fleshHorror01, 5);

    fleshHorror01.Tag = "fleshHorror01";

    fleshHorror02 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
    AddActor(fleshHorror02, Constants.FactionType.Decay, 10, 9, false);
    SetReactionRadius(fleshHorror02, 5);
    
    fleshHorror02.Tag = "fleshHorror02";
    
    fleshHorror03 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
    AddActor(fleshHorror03, Constants.FactionType.Decay, 12, 9, false);
    // Radius 0 until a unit enters forest 3.
    SetReactionRadius(fleshHorror03, 0);
    fleshHorror03.Tag = "fleshHorror03";
    
    wildWorm03 = Actor.CreateInstance(Constants.UnitType.WildWorm);
    AddActor(wildWorm03, Constants.FactionType.Decay, 9, 2, false);
    // Radius 0 until a unit enters forest 1.
    SetReactionRadius(wildWorm03, 0);
    wildWorm03.Rotation = 35;
    wildWorm03.Tag = "wildWorm03";

    fleshHorror09 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
    AddActor(fleshHorror09, Constants.FactionType.Decay, 8, 4, false);
    SetReactionRadius(fleshHorror09, 5);
    fleshHorror09.Rotation = -35;
    fleshHorror09.Tag = "fleshHorror09";

    wildWorm07 = Actor.CreateInstance(Constants.UnitType.WildWorm);
    AddActor(wildWorm07, Constants.FactionType.Decay, 5, 2, false);
    SetReactionRadius(wildWorm07, 0);
    wildWorm07.Rotation = 35;
    wildWorm07.Tag = "wildWorm07";
    
    wildWorm04 = Actor.CreateInstance(Constants.UnitType.WildWorm);
    AddActor(wildWorm04, Constants.FactionType.Decay, 22, 7, false);
    SetReactionRadius(wildWorm04, 5);
    wildWorm04.Rotation = -135;
    wildWorm04.Tag = "wildWorm04";
    
    wildWorm05 = Actor.CreateInstance(Constants.UnitType.WildWorm);
    AddActor(wildWorm05, Constants.FactionType.Decay, 22, 4, false);
    SetReactionRadius(wildWorm05, 5);
    wildWorm05.Rotation = -35;
    wildWorm05.Tag = "wildWorm05";
    
    wildWorm06 = Actor.CreateInstance(Constants.UnitType.WildWorm);
    AddActor(wildWorm06, Constants.FactionType.Decay, 18, 6, false);
    // Radius 25, the same value respawned units get; wildWorm06 and fleshHorror07 are both in the
    // respawn list.
    SetReactionRadius(wildWorm06, 25);
    wildWorm06.Rotation = -35;
    wildWorm06.Tag = "wildWorm06";

    fleshHorror04 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
    AddActor(fleshHorror04, Constants.FactionType.Decay, 24, 3, false);
    SetReactionRadius(fleshHorror04, 5);
    fleshHorror04.Rotation = 35;
    fleshHorror04.Tag = "fleshHorror04";
    
    fleshHorror05 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
    AddActor(fleshHorror05, Constants.FactionType.Decay, 23, 6, false);
    SetReactionRadius(fleshHorror05, 5);
    fleshHorror05.Rotation = -35;
    fleshHorror05.Tag = "fleshHorror05";

    fleshHorror07 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
    AddActor(fleshHorror07, Constants.FactionType.Decay, 19, 8, false);
    SetReactionRadius(fleshHorror07, 25);
    fleshHorror07.Rotation = -35;
    fleshHorror07.Tag = "fleshHorror07";

    fleshHorror08 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
    AddActor(fleshHorror08, Constants.FactionType.Decay, 23, 10, false);
    SetReactionRadius(fleshHorror08, 5);
    fleshHorror08.Rotation = -35;
    fleshHorror08.Tag = "fleshHorror08";

    fleshHorror06 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
    AddActor(fleshHorror06, Constants.FactionType.Decay, 7, 2, false);
    SetReactionRadius(fleshHorror06, 5);
    fleshHorror06.Rotation = -35;
    fleshHorror06.Tag = "fleshHorror06";
    
    // Testing places the heroes at (15,1) and (14,2), among the port guards, with Trillian's base
    // movement rate set to 100; otherwise they start at (2,9) and (2,10) beside monastery1.
    if (testing) {
      Trillian = Hero.CreateInstance(Constants.UnitType.Rogue);  
      Trillian.MovementRateAccessor.BaseValue = 100;
      AddActor(Trillian, Constants.FactionType.Highborn, 15, 1, true);
      
      Archie = Hero.CreateInstance(Constants.UnitType.Paladin);
      AddActor(Archie, Constants.FactionType.Highborn, 14, 2, true);
      Archie.Rotation = -45;
    } else {
      Trillian = Hero.CreateInstance(Constants.UnitType.Rogue);
      
      AddActor(Trillian, Constants.FactionType.Highborn, 2, 9, true);
            
      Archie = Hero.CreateInstance(Constants.UnitType.Paladin);
      AddActor(Archie, Constants.FactionType.Highborn, 2, 10, true);
      Archie.Rotation = -45;
    }
    
    // Added on the Highborn side at (2,4), next to town2, with a false final argument;
    // OnTownCaptured later moves it to an open cell and sets IsActive.
    dwarf03 = Actor.CreateInstance(Constants.UnitType.Dwarf);
    AddActor(dwarf03, Constants.FactionType.Highborn, 2, 4, false);
    dwarf03.Tag = "dwarf03";  
    
    // Each war machine gets damage 250 to 550 and a tag from testWarMachine1 to testWarMachine7,
    // taken from the post-incremented index.
    if (testing) {            
      int index = 1;
      foreach (Vector2 vec in warMachines) {
        Actor warMachineActor = Actor.CreateInstance(Constants.UnitType.WarMachine);
        warMachineActor.MinDamage = 250;
        warMachineActor.MaxDamage = 550;
        AddActor(warMachineActor , Constants.FactionType.Highborn, (int)vec.x, (int)vec.y, true);
        warMachineActor.Tag = "testWarMachine" + (index++);
      }
      // Allied dwarves
      AddActor(Actor.CreateInstance(Constants.UnitType.Dwarf), Constants.FactionType.Highborn, 16, 1, true);
      AddActor(Actor.CreateInstance(Constants.UnitType.Dwarf), Constants.FactionType.Highborn, 16, 2, true);
      AddActor(Actor.CreateInstance(Constants.UnitType.Dwarf), Constants.FactionType.Highborn, 19, 9, true);
      AddActor(Actor.CreateInstance(Constants.UnitType.Dwarf), Constants.FactionType.Highborn, 18, 7, true);
      AddActor(Actor.CreateInstance(Constants.UnitType.Dwarf), Constants.FactionType.Highborn, 22, 8, true);
      AddActor(Actor.CreateInstance(Constants.UnitType.Dwarf), Constants.FactionType.Highborn, 23, 5, true);
      AddActor(Actor.CreateInstance(Constants.UnitType.Dwarf), Constants.FactionType.Highborn, 22, 2, true);
      AddActor(Actor.CreateInstance(Constants.UnitType.Dwarf), Constants.FactionType.Highborn, 18, 5, true);
      AddActor(Actor.CreateInstance(Constants.UnitType.Dwarf), Constants.FactionType.Highborn, 15, 10, true);
    }
  }
  
  /// <summary>
  /// Places towns, monasteries, the keep, three idol ruins, two linked ports, the firespouts, four
  /// monoliths and the five camera-target POIs, each tagged by name.
  /// </summary>
  protected override void CreatePOIs() {
    town1 = Structure.CreateInstance(Constants.PoiType.Town);
    AddPOI(town1, Constants.FactionType.Decay, 16, 10, true);

    town1.Rotation = 45;
    SetTag(town1, "town1");
    
    town2 = Structure.CreateInstance(Constants.PoiType.Town);
    AddPOI(town2, Constants.FactionType.Decay, 2, 5, true);
    town2.Rotation = 45;
    SetTag(town2, "town2");
    
    monastery1 = (Structure)Structure.CreateInstance(Constants.PoiType.Monastery);
    AddPOI(monastery1, Constants.FactionType.Highborn, 1, 11, true);
    monastery1.Rotation = -45;
    // Only monastery1, which starts Highborn, has SpawnUnit called here.
    monastery1.SpawnUnit ();
    SetTag(monastery1, "monastery1");
    
    monastery2 = (Structure)Structure.CreateInstance(Constants.PoiType.Monastery);
    AddPOI(monastery2, Constants.FactionType.Neutral, 6, 0, true);
    monastery2.Rotation = -135;
    SetTag(monastery2, "monastery2");
                                          
    keep1 = Structure.CreateInstance(Constants.PoiType.Keep);
    AddPOI(keep1, Constants.FactionType.Decay, 1, 3, true);
    keep1.Rotation = -45;
    SetTag(keep1, "keep1");
    
    // Each ruin awards one idol type: Defense at (0,7), Movement at (11,4) and Attack at (23,10).
    ruin1 = Ruin.CreateInstance(Constants.IdolType.Defense);
    AddPOI(ruin1, Constants.FactionType.None, 0, 7, true);
    ruin1.Rotation = -45;
    SetTag(ruin1, "ruin1");    
    
    ruin2 = Ruin.CreateInstance(Constants.IdolType.Movement);
    AddPOI(ruin2, Constants.FactionType.None, 11, 4, true);
    ruin2.Rotation = 90;
    // Shifts the model 0.2 units down along its own y axis after placement; the map cell stays the
    // same.
    ruin2.GameObject.transform.Translate(0.0f, -0.2f, 0.0f);                
    SetTag(ruin2, "ruin2");          
    
    ruin3 = Ruin.CreateInstance(Constants.IdolType.Attack);
    AddPOI(ruin3, Constants.FactionType.None, 23, 10, true);                                    
    ruin3.Rotation = 45;
    SetTag(ruin3, "ruin3");              
    
    port1 = Port.CreateInstance();
    AddPOI(port1, Constants.FactionType.Neutral, 16, 0, true);                                    
    port1.Rotation = 270;
    // Three waypoints are added to port1 only, before the two ports are linked.
    port1.AddWaypoint(-9f, 0f, 11f);
    port1.AddWaypoint(-13f, 0f, 13f);
    port1.AddWaypoint(-17f, 0f, 11f);        
    SetTag(port1, "port1");      
    
    port2 = Port.CreateInstance();
    AddPOI(port2, Constants.FactionType.Neutral, 20, 0, true);   
    port2.Rotation = 90;            
    SetTag(port2, "port2");      
    
    port1.Link(port2);

    // Initial fire spouts..
    firespout1 = Firespout.CreateInstance(Constants.PoiType.Firespout);
    AddPOI(firespout1, Constants.FactionType.Neutral, 4, 5, true);      
    SetTag(firespout1, "firespout1");

    firespout2 = Firespout.CreateInstance(Constants.PoiType.Firespout);
    AddPOI(firespout2, Constants.FactionType.Neutral, 6, 8, true);      
    SetTag(firespout2, "firespout2");

    firespout3 = Firespout.CreateInstance(Constants.PoiType.Firespout);
    AddPOI(firespout3, Constants.FactionType.Neutral, 6, 3, true);      
    SetTag(firespout3, "firespout3");

    firespout4 = Firespout.CreateInstance(Constants.PoiType.Firespout);
    AddPOI(firespout4, Constants.FactionType.None, 8, 11, true);      
    SetTag(firespout4, "firespout4");
    
    firespout5 = Firespout.CreateInstance(Constants.PoiType.Firespout);
    AddPOI(firespout5, Constants.FactionType.None, 7, 6, true);      
    SetTag(firespout5, "firespout5");

    firespout6 = Firespout.CreateInstance(Constants.PoiType.Firespout);
    AddPOI(firespout6, Constants.FactionType.None, 10, 8, true);      
    SetTag(firespout6, "firespout6");
    
    firespout7 = Firespout.CreateInstance(Constants.PoiType.Firespout);
    AddPOI(firespout7, Constants.FactionType.None, 9, 6, true);      
    SetTag(firespout7, "firespout7");
    
    firespout9 = Firespout.CreateInstance(Constants.PoiType.Firespout);
    AddPOI(firespout9, Constants.FactionType.None, 10, 1, true);      
    SetTag(firespout9, "firespout9");
    
    firespout10 = Firespout.CreateInstance(Constants.PoiType.Firespout);
    AddPOI(firespout10, Constants.FactionType.None, 20, 8, true);      
    SetTag(firespout10, "firespout10");
    
    firespout11 = Firespout.CreateInstance(Constants.PoiType.Firespout);
    AddPOI(firespout11, Constants.FactionType.None, 20, 6, true);      
    SetTag(firespout11, "firespout11");
    
    firespout12 = Firespout.CreateInstance(Constants.PoiType.Firespout);
    AddPOI(firespout12, Constants.FactionType.None, 23, 7, true);      
    SetTag(firespout12, "firespout12");
    
    firespout13 = Firespout.CreateInstance(Constants.PoiType.Firespout);
    AddPOI(firespout13, Constants.FactionType.None, 22, 5, true);      
    SetTag(firespout13, "firespout13");

    firespout14 = Firespout.CreateInstance(Constants.PoiType.Firespout);
    AddPOI(firespout14, Constants.FactionType.None, 22, 1, true);      
    SetTag(firespout14, "firespout14");
    
    firespout15 = Firespout.CreateInstance(Constants.PoiType.Firespout);
    AddPOI(firespout15, Constants.FactionType.None, 23, 3, true);      
    SetTag(firespout15, "firespout15");
    
    firespout16 = Firespout.CreateInstance(Constants.PoiType.Firespout);
    AddPOI(firespout16, Constants.FactionType.None, 21, 2, true);      
    SetTag(firespout16, "firespout16");

    firespout17 = Firespout.CreateInstance(Constants.PoiType.Firespout);
    AddPOI(firespout17, Constants.FactionType.None, 23, 4, true);      
    SetTag(firespout17, "firespout17");

    firespout18 = Firespout.CreateInstance(Constants.PoiType.Firespout);
    AddPOI(firespout18, Constants.FactionType.None, 23, 0, true);      
    SetTag(firespout18, "firespout18");
    
    firespout19 = Firespout.CreateInstance(Constants.PoiType.Firespout);
    AddPOI(firespout19, Constants.FactionType.None, 19, 7, true);      
    SetTag(firespout19, "firespout19");
    
    firespout20 = Firespout.CreateInstance(Constants.PoiType.Firespout);
    AddPOI(firespout20, Constants.FactionType.None, 20, 10, true);      
    SetTag(firespout20, "firespout20");
    
    firespout21 = Firespout.CreateInstance(Constants.PoiType.Firespout);
    AddPOI(firespout21, Constants.FactionType.None, 10, 5, true);      
    SetTag(firespout21, "firespout21");
    
    firespout22 = Firespout.CreateInstance(Constants.PoiType.Firespout);
    AddPOI(firespout22, Constants.FactionType.None, 7, 5, true);      
    SetTag(firespout22, "firespout22");

    firespout23 = Firespout.CreateInstance(Constants.PoiType.Firespout);
    AddPOI(firespout23, Constants.FactionType.None, 11, 3, true);      
    SetTag(firespout23, "firespout23");

    firespout24 = Firespout.CreateInstance(Constants.PoiType.Firespout);
    AddPOI(firespout24, Constants.FactionType.None, 2, 0, true);      
    SetTag(firespout24, "firespout24");                                
    
    monolith1 = Monolith.CreateInstance( SpellType.Lightning );
    AddPOI(monolith1, Constants.FactionType.Neutral, 0, 1, true);    
    monolith1.Rotation = 135; 
    SetTag(monolith1, "monolith1");

    monolith2 = Monolith.CreateInstance( SpellType.MeteorStrike );
    AddPOI(monolith2, Constants.FactionType.Decay, 13, 11, true);    
    // monolith2 starts on the Decay side with its spell turned off.
    monolith2.CanUseSpell = false;        
    monolith2.Rotation = 45;        
    SetTag(monolith2, "monolith2");
    
    monolith3 = Monolith.CreateInstance( SpellType.MagicalWard );
    AddPOI(monolith3, Constants.FactionType.Decay, 12, 0, true);    
    monolith3.Rotation = 135;        
    SetTag(monolith3, "monolith3");
    
    monolith4 = Monolith.CreateInstance( SpellType.PhysicalWard );
    AddPOI(monolith4, Constants.FactionType.Decay, 14, 10, true);    
    monolith4.Rotation = 135;        
    SetTag(monolith4, "monolith4");
    
      // Added with a false final argument, unlike the visible POIs, and used only by PanToPOI and
      // PanZoomToPOI in the camera chain.
      fakePOI = Monolith.CreateInstance( SpellType.PhysicalWard );
      AddPOI(fakePOI, Constants.FactionType.Decay, 3, 1, false);          

      fakePOI2 = Monolith.CreateInstance( SpellType.PhysicalWard );
      AddPOI(fakePOI2, Constants.FactionType.Decay, 3, 7, false);          
      
      fakePOI3 = Monolith.CreateInstance( SpellType.PhysicalWard );
      AddPOI(fakePOI3, Constants.FactionType.Decay, 6, 10, false);          
      
      fakePOI4 = Monolith.CreateInstance( SpellType.PhysicalWard );
      AddPOI(fakePOI4, Constants.FactionType.Decay, 3, 10, false);

      fakePOI5 = Monolith.CreateInstance( SpellType.PhysicalWard );
      AddPOI(fakePOI5, Constants.FactionType.Decay, 21, 4, false);    
  }
  
  protected override void SetAIGoals() {    
  }
  
  /// <summary>
  /// Steps of the camera and dialog chain. Saved by int value, so reordering members would change
  /// which step a save loads into.
  /// </summary>
  enum LevelStates {
    None,
    CameraPan_MissionStart,
    CameraPan_FirstStatue,
    CameraPan_ArchiePostStatue,
    CameraPan_Worm01,
    CameraPan_Worm02,
    CameraPan_Worm03,
    CameraPan_ArchiePostWorm03
  }
  #region State Serialization
  /// <summary>
  /// Restores the fields written by Serialize. A missing key or wrong type throws; the catch logs a
  /// warning and returns false, and fields read before the failure keep their new values.
  /// </summary>
  public override bool Deserialize(Dictionary<string, object> dict) {
    base.Deserialize(dict);

    try {
      levelState                    = (C01M03.LevelStates)            Convert.ToInt32(dict["levelState"]);
      firstQuicksandPlayed          = (bool)                          Convert.ToBoolean(dict["firstQuicksandPlayed"]);
      portDialogPlayed              = (bool)                          Convert.ToBoolean(dict["portDialogPlayed"]);
      portAreaActorsDead            = (bool)                          Convert.ToBoolean(dict["portAreaActorsDead"]);
      idolCollected                 = (bool)                          Convert.ToBoolean(dict["idolCollected"]);
      secondIdolCollected           = (bool)                          Convert.ToBoolean(dict["secondIdolCollected"]);
      firstDwarfTownSaved           = (bool)                          Convert.ToBoolean(dict["firstDwarfTownSaved"]);
      secondDwarfTownSaved          = (bool)                          Convert.ToBoolean(dict["secondDwarfTownSaved"]);
      swampWarningDialog            = (bool)                          Convert.ToBoolean(dict["swampWarningDialog"]);      
      firstFireSpoutExploded        = (bool)                          Convert.ToBoolean(dict["firstFireSpoutExploded"]);                  
      playerEnteredSwampofGoodTidings = (bool)                        Convert.ToBoolean(dict["playerEnteredSwampofGoodTidings"]);                        
      playerEnteredSwampofGoodTidings2 = (bool)                       Convert.ToBoolean(dict["playerEnteredSwampofGoodTidings2"]);                        
      ickyAttacked                  = (bool)                          Convert.ToBoolean(dict["ickyAttacked"]);
      ickyClearedforAttack          = (bool)                          Convert.ToBoolean(dict["ickyClearedforAttack"]);
      _tookFirespoutDamage          = (bool)                          Convert.ToBoolean(dict["tookFirespoutDamage"]);

      // Read back as a string and parsed by member name, e.g. "Attack"; Serialize adds the enum
      // value itself, so this depends on the save format storing it as its name.
      string cap = (string)                                          dict["ruinCaptureState"];
      ruinCaptureState              = (RuinCaptureStates)             Enum.Parse(typeof(C01M03.RuinCaptureStates), cap);
      
      // Sets are not restored cell by cell: Start has already filled them, and a saved count of 0
      // empties the set again, marking that trigger as fired.
      int count = (int)                                               Convert.ToInt32(dict["cellEntry_dwarfCave_Count"]);
                                      if (count == 0) { cellEntry_dwarfCave.Clear(); }                      
      count = (int)                                                   Convert.ToInt32(dict["cellEntry_ickySwamp_Count"]);
                                      if (count == 0) { cellEntry_ickySwamp.Clear(); }
      count = (int)                                                   Convert.ToInt32(dict["cellEntry_dwarfFortress_Count"]);
                                      if (count == 0) { cellEntry_dwarfFortress.Clear(); }      
      count = (int)                                                   Convert.ToInt32(dict["cellEntry_swampGoodTidings_Count"]);
                                      if (count == 0) { cellEntry_swampGoodTidings.Clear(); }            
      count = (int)                                                   Convert.ToInt32(dict["cellEntry_swampGoodTidings2_Count"]);
                                      if (count == 0) { cellEntry_swampGoodTidings2.Clear(); }
      count = (int)                                                   Convert.ToInt32(dict["cellEntry_swampWarning_Count"]);
                                      if (count == 0) { cellEntry_swampWarning.Clear(); }
      // Replaces the list built in Start with the saved entries, each rebuilt by
      // RespawnController.Deserialize; respawnControllerLoaded stops Start from adding fresh ones.
      Dictionary<string, object> _workList = (Dictionary<string, object>)  dict["respawnController"];
                                      respawnController.Clear();
                                      respawnControllerLoaded = true;
      foreach (KeyValuePair<string, object> entry in _workList) {
        Dictionary<string, object> entryContent = (Dictionary<string, object>) entry.Value;
        RespawnController _rsp = new RespawnController();      
        _rsp.Deserialize(entryContent);
        respawnController.Add(_rsp);
      }
    } catch (Exception e) {
      Bridaro.Common.Logger.LogMessage("An error occurred deserializing " + Name + ": " + e.Message, Bridaro.Common.Logger.LogType.Warning);
      return false;
    }
    
    return true;
  }
  
  /// <summary>
  /// Adds scene state on top of BaseScene's dictionary: flags as bools, levelState as int, trigger
  /// sets as counts only, and respawn entries nested under keys respawnController0,
  /// respawnController1 and so on.
  /// </summary>
  public override Dictionary<string, object> Serialize() {
    Dictionary<string, object> dict = base.Serialize();
    Bridaro.Common.Logger.LogMessage("Saving scene-specific data.", Bridaro.Common.Logger.LogType.Serialization);
    
    dict.Add("levelState",                        (int)levelState);
    dict.Add("firstQuicksandPlayed",              firstQuicksandPlayed);            
    dict.Add("portDialogPlayed",                  portDialogPlayed);
    dict.Add("portAreaActorsDead",                portAreaActorsDead);
    dict.Add("ruinCaptureState",                  ruinCaptureState);
    dict.Add("idolCollected",                     idolCollected);
    dict.Add("secondIdolCollected",               secondIdolCollected);  
    dict.Add("firstDwarfTownSaved",               firstDwarfTownSaved);
    dict.Add("secondDwarfTownSaved",              secondDwarfTownSaved);
    dict.Add("swampWarningDialog",                swampWarningDialog);
    dict.Add("firstFireSpoutExploded",            firstFireSpoutExploded);
    dict.Add("playerEnteredSwampofGoodTidings",   playerEnteredSwampofGoodTidings);            
    dict.Add("playerEnteredSwampofGoodTidings2",  playerEnteredSwampofGoodTidings2);                        
    dict.Add("cellEntry_dwarfCave_Count",         cellEntry_dwarfCave.Count);            
    dict.Add("cellEntry_ickySwamp_Count",         cellEntry_ickySwamp.Count);
    dict.Add("cellEntry_dwarfFortress_Count",     cellEntry_dwarfFortress.Count);
    dict.Add("cellEntry_swampGoodTidings_Count",  cellEntry_swampGoodTidings.Count);
    dict.Add("cellEntry_swampGoodTidings2_Count", cellEntry_swampGoodTidings2.Count);
    dict.Add("cellEntry_swampWarning_Count",      cellEntry_swampWarning.Count);
    dict.Add("ickyAttacked",                      ickyAttacked);            
    dict.Add("ickyClearedforAttack",              ickyClearedforAttack);
    dict.Add("tookFirespoutDamage",               _tookFirespoutDamage);
    
    Dictionary<string, object> _workList =        new Dictionary<string, object>();
    int _loopCount =                              0;
    
    foreach (RespawnController _rsp in respawnController) {
      // Keys only need to be unique; Deserialize walks the entries without reading the keys.
      _workList.Add(   "respawnController" + _loopCount,    _rsp.Serialize() );   
      _loopCount =                                          _loopCount + 1;
    }        
    dict.Add("respawnController",                 _workList);              
    return dict;
  }
  #endregion
  
  // This is used to handle the Quicksand teleporter locations.
  private class PortCell {   
    /// <summary>
    /// A one-way link: a mover that stops on FromCell is sent to ToCell.
    /// </summary>
    public Map.Cell FromCell;
    public Map.Cell ToCell;

    public PortCell( Map.Cell from, Map.Cell to ) {
      FromCell = from;
      ToCell = to;
    }

    public bool Contains( Map.Cell cell ) { return FromCell == cell; }

    /// <summary>
    /// Moves the actor to the open cell nearest ToCell, so an occupied destination does not stop
    /// the move.
    /// </summary>
    public void PortActor( Actor actor ) {
      actor.CellPosition = NearestOpenCell( actor, ToCell, false );
    }
  }
  
  /// <summary>
  /// Ordered list of quicksand links; FindByCell returns the first PortCell whose FromCell equals
  /// the given cell, or null when none does.
  /// </summary>
  private class QuicksandCells : List<PortCell> {
    public PortCell FindByCell( Map.Cell cell ) {
      PortCell foundCell = null;

      foreach ( PortCell pc in this ) {
        if ( pc.FromCell == cell ) {
          foundCell = pc;
          break;
        }
      }

      return foundCell;
    }
  }
}
