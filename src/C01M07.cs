/*
 * Scripts one campaign mission as a BaseScene subclass: it places the mission's units and
 * structures, then drives story beats from the base class's game callbacks. Dialog, camera and
 * turn events all read and advance one levelState value. Most beats run as a chain: a handler
 * queues dialog or starts a camera pan and records the next state, and the following
 * OnDialogQueueEmpty or OnCameraPanFinished call reads that state to run the next step, often
 * through timed DelayedTrigger callbacks. Captures, deaths and turn starts set the win, loss,
 * respawn and achievement flags, and Serialize and Deserialize carry those flags and the respawn
 * timers across saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Bridaro.Common;

public class C01M07 : BaseScene 
{
    #region Enums

    /// <summary>
    /// Steps of the scripted sequence. The dialog-empty and pan-finished handlers branch on the
    /// current value, and None means no step is pending, so neither handler acts. Town1Captured
    /// follows the capture of town2, and Town2Captured1 follows the capture of town1.
    /// </summary>
    private enum LevelStates
    {
        OpeningPan = 0,
        Startup1,
        Startup2,
        Startup3,
        Town1Captured,
        Town2Captured1,
        Town2Captured2,
        Town2Captured3,
        Town2Captured4,
        PlayerTurn2,
        PlayerTurn4,
        FirstWraithRespawn,
        HighbornCastlesCaptured,
        WraithLordRespawn,
        None
    }

    #endregion

    #region Protected - Properties

    /// <summary>
    /// Achievement id given to the base class for finishing the mission; the separate swift-justice
    /// achievement is unlocked in PlayWinDialog.
    /// </summary>
    protected override string CompletionAchievement { get { return "CHEEVO_COMPLETED_C01M07"; } }
    protected override string NextMission { get { return Missions.C01M08.ToString(); } }
    protected override string ThisMission { get { return Missions.C01M07.ToString(); } }

    #endregion

    #region Protected - Functions

    /// <summary>
    /// Only logs the spell name; spell casts trigger no scripted beat in this mission.
    /// </summary>
    protected override void OnSpellCast(Spell spell, Constants.FactionType castingFaction)
    {
        Logger.LogMessage("Spell " + spell.Name + " was cast.");
    }

    /// <summary>
    /// The effect prefab is loaded before base.Start(), so it is ready for every later appear and
    /// vanish effect in the spawn and capture handlers.
    /// </summary>
    protected override void Start()
    {
        Name = "C01M07";
        mapManager = MapManager.instance;

        _poofPrefab = Resources.Load("Effects/Poof") as GameObject;

        base.Start();

        // Default respawn timers are built only when Deserialize has not already restored them.
        // The check sits after base.Start(), so a restore that has run by then keeps its saved
        // timers. Each controller pairs a unit with a castle: wraith1 and wraith2 with
        // decayCastle1, wraith3 and wraith4 with decayCastle2, and the Wraith Lord with
        // decayCastle.
        if (!respawnControllerLoaded) {
        respawnController.Add(new RespawnController(wraith1, decayCastle1));
        respawnController.Add(new RespawnController(wraith2, decayCastle1));
        respawnController.Add(new RespawnController(wraith3, decayCastle2));
        respawnController.Add(new RespawnController(wraith4, decayCastle2));
        RespawnController wl = new RespawnController(WraithLord, decayCastle);
        // With respawnTurns at 1, a dead Wraith Lord counts down from 1 to 0 at the start of the
        // next Decay turn in OnTurnBegan and respawns then, provided decayCastle is still Decay.
        wl.respawnTurns = 1;
        respawnController.Add(wl);
        }



        // Records an undo point once units, structures and respawn controllers all exist.
        UndoManager.Instance.Save();
    }

    /// <summary>
    /// Opens with the turn paused and a pan to Archie. Because levelState is still OpeningPan, the
    /// end of that pan starts the opening dialog in OnCameraPanFinished.
    /// </summary>
    protected override void OnSceneStart()
    {
        PauseTurn();
        PanToActor(Archie);
    }

    /// <summary>
    /// Second half of the story chain; it runs whenever the queued dialog has been shown in full. A
    /// Won or Lost state, set by PlayWinDialog or by a hero's death, ends the mission here once the
    /// closing lines have played. Otherwise the turn is resumed before any branch runs, and each
    /// branch moves to the next state, pans the camera, or both.
    /// </summary>
    protected override void OnDialogQueueEmpty()
    {
        base.OnDialogQueueEmpty();

        if(missionState != MissionStates.Playing)
        {
            MissionOver(missionState == MissionStates.Won);
            return;
        } 

        ResumeTurn();

        switch (levelState)
		{
			// Dialog ending while still in OpeningPan has no follow-up, because this state
			// advances only from OnCameraPanFinished.
			case LevelStates.OpeningPan:

				break;
            // Opening dialog is done. Switching to Startup2 before the pan means the end of the
            // pan to town2 plays the next line in OnCameraPanFinished.
            case LevelStates.Startup1:
                levelState = LevelStates.Startup2;
                PanZoomToPOI(town2);
                break;
            // After the town2 line, waits half a second, returns the camera to Archie and clears
            // the state, so the end of that pan triggers nothing more.
            case LevelStates.Startup3:
                DelayedTrigger.Execute(0.5f, delegate
                                               {
                                                   PanZoomToActor(Archie);
                                                   levelState = LevelStates.None;
                                                   ResumeTurn();
                                               });
                break;
            // Clearing the state first means neither delayed step below leads anywhere else. At
            // 0.25 s, warMachine1 (added with its trailing flag false in CreateUnits) is moved
            // through NearestOpenCell from its stored cell, marked with the effect and sound, and
            // spawned. At 0.75 s the camera shows port1, which OnTownCaptured has just activated.
            case LevelStates.Town1Captured:
                levelState = LevelStates.None;
                DelayedTrigger.Execute(0.25f, delegate
                {
                    warMachine1.CellPosition = MapManager.instance.NearestOpenCell(warMachine1, warMachine1.CellPosition);

                    GameObject obj = Instantiate(_poofPrefab) as GameObject;
                    obj.transform.position = warMachine1.GameObject.transform.position;
                    obj.transform.parent = warMachine1.GameObject.transform;

                    AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);

                    SpawnActor(warMachine1);
                });

                DelayedTrigger.Execute(0.75f, delegate
                {
                    PanZoomToPOI(port1);
                });
                break;
            // Leaves the state at Town2Captured1, so the end of the pan to fakePOI1 runs the
            // decayCastle2 reveal in OnCameraPanFinished.
            case LevelStates.Town2Captured1:
                DelayedTrigger.Execute(0.25f, delegate
                                                {
                                                    PanZoomToPOI(fakePOI1);
                                                });
                break;
            // Last step of the town1 sequence: clears the state and returns the camera to town1.
            case LevelStates.Town2Captured3:
                levelState = LevelStates.None;
                PanZoomToPOI(town1);
                break;
            // After the turn-2 wraith dialog, waits half a second, pans back to Archie and clears
            // the state, so the end of that pan is ignored.
            case LevelStates.PlayerTurn2:
                DelayedTrigger.Execute(0.5f, delegate
                {
                    PanZoomToActor(Archie);
                    levelState = LevelStates.None;
                });
                break;
            // Same return to Archie after the turn-4 wraith dialog.
            case LevelStates.PlayerTurn4:
                DelayedTrigger.Execute(0.5f, delegate
                {
                    PanZoomToActor(Archie);
                    levelState = LevelStates.None;
                });
                break;
            // Both respawn states only clear the state and resume the turn that OnTurnBegan paused
            // while the respawn lines played.
            case LevelStates.FirstWraithRespawn:
                levelState = LevelStates.None;
                ResumeTurn();
                break;
            case LevelStates.WraithLordRespawn:
                levelState = LevelStates.None;
                ResumeTurn();
                break;
            // Reached when the castle-capture dialog from OnStructureCaptured ends with the state
            // already set to HighbornCastlesCaptured. The pan to decayCastle then starts the boss
            // reveal in OnCameraPanFinished.
            case LevelStates.HighbornCastlesCaptured:
                DelayedTrigger.Execute(0.25f, delegate
                                                {
                                                    PanToPOI(decayCastle);
                                                    
                                                });
                break;

			default:
				break;
		}
    }

    /// <summary>
    /// First half of the story chain; it runs when a camera pan completes and plays a timed reveal
    /// for the listed states. Delays within a branch are offsets from the same moment, so 0.25, 0.5
    /// and 0.75 s run in that order. The state is usually advanced inside the last delayed step, so
    /// only that step's pan or dialog leads on.
    /// </summary>
    protected override void OnCameraPanFinished()
    {
        base.OnCameraPanFinished();

        switch (levelState)
		{
			// The opening dialog plays a quarter second after the pan to Archie ends. Startup1 is
			// set in the same callback as DisplayDialog, so the end of those five lines is handled
			// as Startup1.
			case LevelStates.OpeningPan: 
                DelayedTrigger.Execute(0.25f, delegate
                                                    {
                                                        QueueDialogText(WraithLord, StringTable.GetString("STORY.C01M07.MISSION.START1.WRAITH_LORD"));
                                                        QueueDialogText(Enzo, StringTable.GetString("STORY.C01M07.MISSION.START2.MAGE"));
                                                        QueueDialogText(WraithLord, StringTable.GetString("STORY.C01M07.MISSION.START3.WRAITH_LORD"));
                                                        QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.MISSION.START4.PALADIN"));
                                                        QueueDialogText(Enzo, StringTable.GetString("STORY.C01M07.MISSION.START5.MAGE"));
                                                        DisplayDialog();

                                                        levelState = LevelStates.Startup1;
                                                    });
			    break;
            // The state moves to Startup3 at once, ahead of the delayed line. The end of that line
            // then returns the camera to Archie.
            case LevelStates.Startup2:
                PauseTurn();

                DelayedTrigger.Execute(0.25f, delegate
                                                    {
                                                        QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.MISSION.START6.PALADIN"));
                                                        DisplayDialog();
                                                    });
                levelState = LevelStates.Startup3;
                break;
            // Reveal of decayCastle2. At 0.25 s the scene object GhostCastle2 is deactivated, and
            // at 0.5 s the castle, added with its trailing flag false in CreatePOIs, is spawned.
            // At 1.5 s the camera moves to fakePOI2 and the state advances, so the end of that pan
            // reveals decayCastle1.
            case LevelStates.Town2Captured1:
                DelayedTrigger.Execute(0.25f, delegate
                {
                    // GameObject.Find searches active scene objects by name and returns null when
                    // none matches, so this step needs an active GhostCastle2 in the loaded scene.
                    GameObject.Find("GhostCastle2").SetActiveRecursively(false);
                });

                DelayedTrigger.Execute(0.5f, delegate
                {
                    SpawnPOI(decayCastle2);

                });

                DelayedTrigger.Execute(1.5f, delegate
                {
                    PanZoomToPOI(fakePOI2);
                    levelState = LevelStates.Town2Captured2;
                });
                break;
            // Same pattern for decayCastle1 through GhostCastle3, followed at 0.75 s by the
            // elder's line. Town2Captured3 makes the end of that line return the camera to town1.
            case LevelStates.Town2Captured2:
                DelayedTrigger.Execute(0.25f, delegate
                {
                    GameObject.Find("GhostCastle3").SetActiveRecursively(false);
                });

                DelayedTrigger.Execute(0.5f, delegate
                {
                    SpawnPOI(decayCastle1);
                });

                DelayedTrigger.Execute(0.75f, delegate
                {
                    // This QueueDialogText overload takes a speaker name, text, faction and
                    // portrait resource path instead of an Actor; no Actor field stands for this
                    // speaker.
                    QueueDialogText(StringTable.GetString("STORY.C01M07.NAME_OLD_MAN2"), StringTable.GetString("STORY.C01M07.ISLAND.TOWN5.WISE_OLD_MAN"), Constants.FactionType.Highborn, "UI/DialogPortraits/C_Peasant_02_x512", false);

                    DisplayDialog();

                    levelState = LevelStates.Town2Captured3;
                });
                break;
            // Turn-2 ambush. wraith1 appears at 0.25 s and wraith2 at 0.5 s. Each is moved through
            // NearestOpenCell, marked with the effect and sound, and spawned with a second
            // argument (Enzo and Archie respectively). The dialog at 0.75 s then ends through the
            // PlayerTurn2 branch of OnDialogQueueEmpty.
            case LevelStates.PlayerTurn2:
                DelayedTrigger.Execute(0.25f, delegate
                {
                    wraith1.CellPosition = MapManager.instance.NearestOpenCell(wraith1, wraith1.CellPosition);

                    GameObject obj = Instantiate(_poofPrefab) as GameObject;
                    obj.transform.position = wraith1.GameObject.transform.position;
                    obj.transform.parent = wraith1.GameObject.transform;

                    AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);

                    SpawnActor(wraith1, Enzo);
                });

                DelayedTrigger.Execute(0.5f, delegate
                {
                    wraith2.CellPosition = MapManager.instance.NearestOpenCell(wraith2, wraith2.CellPosition);

                    GameObject obj = Instantiate(_poofPrefab) as GameObject;
                    obj.transform.position = wraith2.GameObject.transform.position;
                    obj.transform.parent = wraith2.GameObject.transform;

                    AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);

                    SpawnActor(wraith2, Archie);
                });

                DelayedTrigger.Execute(0.75f, delegate
                {
                    QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.WRAITHS_SPAWN1-1.PALADIN"));
                    QueueDialogText(wraith1, StringTable.GetString("STORY.C01M07.WRAITHS_SPAWN1-2.WRAITHS"));
                    QueueDialogText(Enzo, StringTable.GetString("STORY.C01M07.WRAITHS_SPAWN1-3.MAGE"));
                    DisplayDialog();
                });
                break;
            // Turn-4 ambush after the pan to fakePOI1. wraith3 and wraith4 appear the same way but
            // are spawned without a second argument.
            case LevelStates.PlayerTurn4:
                DelayedTrigger.Execute(0.25f, delegate
                {
                    wraith3.CellPosition = MapManager.instance.NearestOpenCell(wraith3, wraith3.CellPosition);

                    GameObject obj = Instantiate(_poofPrefab) as GameObject;
                    obj.transform.position = wraith3.GameObject.transform.position;
                    obj.transform.parent = wraith3.GameObject.transform;

                    AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);

                    SpawnActor(wraith3);
                });

                DelayedTrigger.Execute(0.5f, delegate
                {
                    wraith4.CellPosition = MapManager.instance.NearestOpenCell(wraith4, wraith4.CellPosition);

                    GameObject obj = Instantiate(_poofPrefab) as GameObject;
                    obj.transform.position = wraith4.GameObject.transform.position;
                    obj.transform.parent = wraith4.GameObject.transform;

                    AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);

                    SpawnActor(wraith4);
                });

                DelayedTrigger.Execute(0.75f, delegate
                {
                    QueueDialogText(wraith1, StringTable.GetString("STORY.C01M07.WRAITHS_SPAWN2-2.WRAITHS"));
                    QueueDialogText(Enzo, StringTable.GetString("STORY.C01M07.WRAITHS_SPAWN2-1.MAGE"));
                    QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.WRAITHS_SPAWN2-3.PALADIN"));
                    DisplayDialog();
                });
                break;
            // Boss reveal, entered once because wraithSpawnDialog guards the switch to this state.
            // GhostCastle1 is hidden at 0.25 s, decayCastle is spawned at 0.5 s, wraith5 at 0.75 s
            // and the Wraith Lord at 1 s. The callback at 1.5 s clears the state before the boss
            // dialog, so the end of that dialog triggers no further step.
            case LevelStates.HighbornCastlesCaptured:
                DelayedTrigger.Execute(0.25f, delegate
                {
                    GameObject.Find("GhostCastle1").SetActiveRecursively(false);
                });

                // DecayCastle must be spawned before wraith5.
                DelayedTrigger.Execute(0.5f, delegate
                {
                    SpawnPOI(decayCastle);
                });
                

                DelayedTrigger.Execute(0.75f, delegate
                {
                    wraith5.CellPosition = MapManager.instance.NearestOpenCell(wraith5, wraith5.CellPosition);

                    GameObject obj = Instantiate(_poofPrefab) as GameObject;
                    obj.transform.position = wraith5.GameObject.transform.position;
                    obj.transform.parent = wraith5.GameObject.transform;

                    AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);

                    SpawnActor(wraith5);
                });

                DelayedTrigger.Execute(1, delegate
                {
                    // When the testing flag from MapPickerFlags is set, every enemy-faction actor
                    // except the Wraith Lord is killed with Kill(true) before the boss appears.
                    // Nine extra Highborn war machines are then added after the boss spawns.
                    if (testing)
                    {
                        foreach (Actor actor in MapManager.instance.EnemyFaction.Actors)
                        {
                            if (actor.Type != Constants.UnitType.WraithLord)
                                actor.Kill(true);
                        }
                    }
                
                    WraithLord.CellPosition = MapManager.instance.NearestOpenCell(WraithLord, WraithLord.CellPosition);

                    GameObject obj = Instantiate(_poofPrefab) as GameObject;
                    obj.transform.position = WraithLord.GameObject.transform.position;
                    obj.transform.parent = WraithLord.GameObject.transform;

                    AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);

                    SpawnActor(WraithLord, Enzo);

                    // Marks the boss as present, so the next Decay turn start in OnTurnBegan casts
                    // ExploitDefense.
                    wraithLordSpawned = true;

                    if (testing)
                    {
                        // Testing-only Highborn war machines on fixed cells around decayCastle at
                        // 17,14.
                        AddActor(Actor.CreateInstance(Constants.UnitType.WarMachine), Constants.FactionType.Highborn, 15, 15);
                        AddActor(Actor.CreateInstance(Constants.UnitType.WarMachine), Constants.FactionType.Highborn, 14, 15);
                        AddActor(Actor.CreateInstance(Constants.UnitType.WarMachine), Constants.FactionType.Highborn, 13, 16);
                        AddActor(Actor.CreateInstance(Constants.UnitType.WarMachine), Constants.FactionType.Highborn, 13, 15);
                        AddActor(Actor.CreateInstance(Constants.UnitType.WarMachine), Constants.FactionType.Highborn, 15, 19);
                        AddActor(Actor.CreateInstance(Constants.UnitType.WarMachine), Constants.FactionType.Highborn, 15, 17);
                        AddActor(Actor.CreateInstance(Constants.UnitType.WarMachine), Constants.FactionType.Highborn, 18, 14);
                        AddActor(Actor.CreateInstance(Constants.UnitType.WarMachine), Constants.FactionType.Highborn, 17, 14);
                        AddActor(Actor.CreateInstance(Constants.UnitType.WarMachine), Constants.FactionType.Highborn, 16, 13);
                    }

                });


                
                DelayedTrigger.Execute(1.5f, delegate
                {
                    levelState = LevelStates.None;
                    QueueDialogText(WraithLord, StringTable.GetString("STORY.C01M07.SPAWN_BOSS_AND_DECAY_CASTLE1.WRAITH_LORD"));
                    QueueDialogText(Enzo, StringTable.GetString("STORY.C01M07.SPAWN_BOSS_AND_DECAY_CASTLE2.MAGE"));
                    QueueDialogText(WraithLord, StringTable.GetString("STORY.C01M07.SPAWN_BOSS_AND_DECAY_CASTLE3.WRAITH_LORD"));
                    QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.SPAWN_BOSS_AND_DECAY_CASTLE4.PALADIN"));
                    DisplayDialog();
                });
                break;
			default:
				break;
		}
    }

    /// <summary>
    /// Runs at the start of each faction's turn. On Highborn turns 2 and 4 it pauses play and pans
    /// to a fake keep to set up the wraith ambushes. On Decay turns it clears the swift-justice
    /// flag, lets a newly revealed Wraith Lord cast, and advances the respawn countdowns.
    /// </summary>
    protected override void OnTurnBegan(Constants.FactionType faction, int turn)
    {
        base.OnTurnBegan(faction, turn);
        if (faction == Constants.FactionType.Highborn)
        {
            switch (turn)
            {
                // PlayerTurn2 is set right after the pan call; the end of this pan spawns wraith1
                // and wraith2.
                case 2:
                    PauseTurn();
                    PanZoomToPOI(fakePOI2);
                    levelState = LevelStates.PlayerTurn2;
                    break;
                // Turn 4 repeats the pattern with fakePOI1, leading to wraith3 and wraith4.
                case 4:
                    PauseTurn();
                    PanZoomToPOI(fakePOI1);
                    levelState = LevelStates.PlayerTurn4;
                    break;
            }
        }
        else if (faction == Constants.FactionType.Decay)
        {
            //Reset for SWIFT_JUSTICE cheevo
            swiftJusticeAchieved = false;
            // The flag is set only when town1 falls to Highborn and is cleared here. The
            // achievement therefore needs the win in PlayWinDialog to come before the next Decay
            // turn after that capture.
            Logger.LogMessage("swiftJusticeAchieved = false;");

            if (wraithLordSpawned)
            {
                // The handler is subscribed before Cast; it detaches itself on the first spell
                // finish and resumes the combat that PauseCombat halts below. The callback passed
                // to Cast clears wraithLordSpawned, so once it has run the cast is not repeated on
                // later Decay turns.
                Logger.LogMessage("Casting Exploit Defenses spell.", Logger.LogType.Spells);

                // the Wraith Lord will Exploit defense after the cut scene
                SpellCastController.Instance.SpellCastFinished += OnEnemyHeroSpellFinished;
                ((Hero)WraithLord).GetSpell(SpellType.ExploitDefense).Cast(WraithLord, WraithLord.CellPosition, delegate { wraithLordSpawned = false; });

                MapManager.instance.PauseCombat();
            }

            // Each dead controller loses one turn from its countdown at every Decay turn start,
            // and the unit returns when the count reaches zero. For example, the Wraith Lord's
            // respawnTurns of 1 becomes 0 on the first Decay turn after it dies.
            foreach (RespawnController respawnController in this.respawnController)
            {
                if (respawnController.isDead) 
                {
                    respawnController.respawnTurns--;

                    // Once any countdown reaches zero while decayCastle is no longer Decay, the
                    // return leaves OnTurnBegan entirely, so later controllers in the list are not
                    // counted down this turn.
                    if (respawnController.respawnTurns == 0)
                    {                        

                        //if decay castle has been captured then dont respawn
                        if (decayCastle.FactionType != Constants.FactionType.Decay)
                            return;

                        // A Wraith Lord respawn pauses play for its own line and clears
                        // wraithLordDead, so capturing decayCastle does not win until the boss is
                        // killed again.
                        if (respawnController.actor.Type == Constants.UnitType.WraithLord)
                        {
                            PauseTurn();
                            levelState = LevelStates.WraithLordRespawn;
                            QueueDialogText(WraithLord, StringTable.GetString("STORY.C01M07.RESPAWN_WRAITH_LORD1.WRAITH_LORD"));
                            DisplayDialog();

                            wraithLordDead = false;
                        }

                        respawnController.Respawn();

                        // The first respawn of any controller also plays a three-line exchange.
                        // wraithRespawnDialog is serialized, so the exchange stays played after a
                        // reload. If the Wraith Lord is that first respawn, both exchanges are
                        // queued and levelState ends as FirstWraithRespawn; the dialog-empty
                        // handler treats both states the same way.
                        if (!wraithRespawnDialog)
                        {
                            wraithRespawnDialog = true;

                            levelState = LevelStates.FirstWraithRespawn;
                            PauseTurn();
                            QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.WRAITH_FIRST_RESPAWN1.PALADIN"));
                            QueueDialogText(wraith1, StringTable.GetString("STORY.C01M07.WRAITH_FIRST_RESPAWN2.WRAITHS"));
                            QueueDialogText(Enzo, StringTable.GetString("STORY.C01M07.WRAITH_FIRST_RESPAWN3.MAGE"));
                            DisplayDialog();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// One-shot handler for the Wraith Lord's ExploitDefense. It removes itself from
    /// SpellCastFinished, so a later spell finish does not resume combat again, then lets combat
    /// continue.
    /// </summary>
    private void OnEnemyHeroSpellFinished(Spell unused)
    {
        SpellCastController.Instance.SpellCastFinished -= OnEnemyHeroSpellFinished;
        MapManager.instance.ResumeCombat();
    }

    /// <summary>
    /// Turn ends need no scripting in this mission.
    /// </summary>
    protected override void OnTurnEnded(Constants.FactionType faction, int turn)
    {
        
    }

    /// <summary>
    /// town2 taken by Highborn opens the port route: port1 and port2, inactive since CreatePOIs,
    /// are activated, and the elder's dialog runs with the state set to Town1Captured. town1 taken
    /// by Highborn sets the swift-justice flag and starts the Town2Captured1 reveal chain. Captures
    /// by other factions, and of other towns, do nothing here.
    /// </summary>
    protected override void OnTownCaptured(Structure town, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
        if (town == town2 && newFaction == Constants.FactionType.Highborn)
        {
            port1.IsActive = true;
            port2.IsActive = true;
            levelState = LevelStates.Town1Captured;
            PauseTurn();
            QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.NORTH.TOWN1.PALADIN"));
            QueueDialogText(StringTable.GetString("STORY.C01M07.NAME_OLD_MAN1"), StringTable.GetString("STORY.C01M07.NORTH.TOWN2.WISE_OLD_MAN"), Constants.FactionType.Highborn, "UI/DialogPortraits/C_Peasant_02_x512", false);
            QueueDialogText(Enzo, StringTable.GetString("STORY.C01M07.NORTH.TOWN3.MAGE"));
            QueueDialogText(StringTable.GetString("STORY.C01M07.NAME_OLD_MAN1"), StringTable.GetString("STORY.C01M07.NORTH.TOWN4.WISE_OLD_MAN"), Constants.FactionType.Highborn, "UI/DialogPortraits/C_Peasant_02_x512", false);
            DisplayDialog();
        }

        if (town == town1 && newFaction == Constants.FactionType.Highborn)
        {
            swiftJusticeAchieved = true;
            Logger.LogMessage("swiftJusticeAchieved = true;");

            PauseTurn();

            QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.ISLAND.TOWN1.PALADIN"));
            QueueDialogText(StringTable.GetString("STORY.C01M07.NAME_OLD_MAN2"), StringTable.GetString("STORY.C01M07.ISLAND.TOWN2.WISE_OLD_MAN"), Constants.FactionType.Highborn, "UI/DialogPortraits/C_Peasant_02_x512", false);
            QueueDialogText(Enzo, StringTable.GetString("STORY.C01M07.ISLAND.TOWN3.MAGE"));
            QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.ISLAND.TOWN4.PALADIN"));
            levelState = LevelStates.Town2Captured1;
            DisplayDialog();
        }
    }            

    /// <summary>
    /// Calls the base handler first, then scripts the three decay castles. decayCastle1 and
    /// decayCastle2 each govern a wraith pair that vanishes when Highborn takes the castle and
    /// reappears, active, when Decay retakes it.
    /// </summary>
    protected override void OnStructureCaptured(Structure structure, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
        base.OnStructureCaptured(structure, oldFaction, newFaction);

        if (structure == decayCastle1)
        {
                // The wraiths are deactivated rather than killed, so setting IsActive back to true
                // on a Decay recapture brings the same units back.
                if (newFaction == Constants.FactionType.Highborn)
                {
                    PauseTurn();

                    GameObject obj = Instantiate(_poofPrefab) as GameObject;
                    obj.transform.position = wraith1.GameObject.transform.position;
                    obj.transform.parent = wraith1.GameObject.transform;

                    GameObject obj2 = Instantiate(_poofPrefab) as GameObject;
                    obj2.transform.position = wraith2.GameObject.transform.position;
                    obj2.transform.parent = wraith2.GameObject.transform;

                    AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);

                    wraith1.IsActive = false;
                    wraith2.IsActive = false;

                    QueueDialogText(wraith1, StringTable.GetString("STORY.C01M07.CAPTURE_CASTLE01_HIGHBORN1.WRAITHS"));
                    DisplayDialog();
                }
                else if(newFaction == Constants.FactionType.Decay)
                {
                    // On a Decay recapture, the pair is moved through NearestOpenCell from their
                    // stored cells before the effect is placed on them.
                    PauseTurn();

                    wraith1.CellPosition = MapManager.instance.NearestOpenCell(wraith1, wraith1.CellPosition);
                    wraith2.CellPosition = MapManager.instance.NearestOpenCell(wraith2, wraith2.CellPosition);

                    GameObject obj = Instantiate(_poofPrefab) as GameObject;
                    obj.transform.position = wraith1.GameObject.transform.position;
                    obj.transform.parent = wraith1.GameObject.transform;

                    GameObject obj2 = Instantiate(_poofPrefab) as GameObject;
                    obj2.transform.position = wraith2.GameObject.transform.position;
                    obj2.transform.parent = wraith2.GameObject.transform;

                    AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);

                    wraith1.IsActive = true;
                    wraith2.IsActive = true;
                    
                    QueueDialogText(wraith1, StringTable.GetString("STORY.C01M07.CAPTURE_CASTLE01_DECAY1.WRAITHS"));
                    DisplayDialog();
                }
        }

        if (structure == decayCastle2)
        {
                if (newFaction == Constants.FactionType.Highborn)
                {
                    PauseTurn();

                    GameObject obj = Instantiate(_poofPrefab) as GameObject;
                    obj.transform.position = wraith3.GameObject.transform.position;
                    obj.transform.parent = wraith3.GameObject.transform;

                    GameObject obj2 = Instantiate(_poofPrefab) as GameObject;
                    obj2.transform.position = wraith4.GameObject.transform.position;
                    obj2.transform.parent = wraith4.GameObject.transform;

                    AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);

                    wraith3.IsActive = false;
                    wraith4.IsActive = false;

                    QueueDialogText(wraith1, StringTable.GetString("STORY.C01M07.CAPTURE_CASTLE02_HIGHBORN1.WRAITHS"));
                    DisplayDialog();
                }
                else if (newFaction == Constants.FactionType.Decay)
                {
                    PauseTurn();

                    wraith3.CellPosition = MapManager.instance.NearestOpenCell(wraith3, wraith3.CellPosition);
                    wraith4.CellPosition = MapManager.instance.NearestOpenCell(wraith4, wraith4.CellPosition);

                    GameObject obj = Instantiate(_poofPrefab) as GameObject;
                    obj.transform.position = wraith3.GameObject.transform.position;
                    obj.transform.parent = wraith3.GameObject.transform;

                    GameObject obj2 = Instantiate(_poofPrefab) as GameObject;
                    obj2.transform.position = wraith4.GameObject.transform.position;
                    obj2.transform.parent = wraith4.GameObject.transform;

                    AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);

                    wraith3.IsActive = true;
                    wraith4.IsActive = true;
                    QueueDialogText(wraith1, StringTable.GetString("STORY.C01M07.CAPTURE_CASTLE02_DECAY1.WRAITHS"));
                    DisplayDialog();
                }
        }

        // Checked after every structure capture. When both outer castles are Highborn and
        // decayCastle is still Decay, the state switches once to HighbornCastlesCaptured. Nothing
        // starts here. When the condition is met by capturing decayCastle1 or decayCastle2, the
        // dialog queued above ends in OnDialogQueueEmpty, which pans to decayCastle and begins the
        // boss reveal.
        if(decayCastle1.FactionType == Constants.FactionType.Highborn 
            && decayCastle2.FactionType == Constants.FactionType.Highborn 
                && decayCastle.FactionType == Constants.FactionType.Decay 
                    && !wraithSpawnDialog)
        {
            wraithSpawnDialog = true;
            levelState = LevelStates.HighbornCastlesCaptured;
        }

        // One of two win paths: taking decayCastle after the Wraith Lord has died. OnActorDied
        // covers the reverse order.
        if (structure == decayCastle && newFaction == Constants.FactionType.Highborn && wraithLordDead)
        {
            PlayWinDialog();
        }

    }

    /// <summary>
    /// Ends the mission as won. Setting missionState before the closing lines makes
    /// OnDialogQueueEmpty call MissionOver(true) once they finish. The swift-justice achievement is
    /// unlocked only if the flag set by capturing town1 has not since been cleared by a Decay turn
    /// start.
    /// </summary>
    void PlayWinDialog()
    {
        PauseTurn();
        missionState = MissionStates.Won;
        AudioManager.Instance.playSound("music/game/victory/music_game_victory_01", HBAudioType.Music);


        QueueDialogText(WraithLord, StringTable.GetString("STORY.C01M07.WIN_HIGHBORN1.WRAITH_LORD"));
        QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.WIN_HIGHBORN2.PALADIN"));
        QueueDialogText(WraithLord, StringTable.GetString("STORY.C01M07.WIN_HIGHBORN3.WRAITH_LORD"));
        QueueDialogText(Enzo, StringTable.GetString("STORY.C01M07.WIN_HIGHBORN4.MAGE"));
        QueueDialogText(WraithLord, StringTable.GetString("STORY.C01M07.WIN_HIGHBORN5.WRAITH_LORD"));
        QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.WIN_HIGHBORN6.PALADIN"));
        DisplayDialog();

        if (swiftJusticeAchieved)
        {
            PlayerServices.Instance.UnlockAchievment("CHEEVO_SWIFT_JUSTICE");
        }
    }

    /// <summary>
    /// The Wraith Lord's death wins only if decayCastle is already Highborn. Otherwise
    /// wraithLordDead waits for that capture in OnStructureCaptured, or is cleared if the boss
    /// respawns first. Losing Enzo or Archie sets Lost, so OnDialogQueueEmpty calls
    /// MissionOver(false) after the defeat lines.
    /// </summary>
    protected override void OnActorDied(Actor actor, Actor attacker)
    {
        base.OnActorDied(actor, attacker);

        if (actor == WraithLord)
        {
            wraithLordDead = true;

            if(decayCastle.FactionType == Constants.FactionType.Highborn)
                PlayWinDialog();
        }

        if (actor == Enzo)
        {
            PauseTurn();
            missionState = MissionStates.Lost;
            AudioManager.Instance.playSound("music/game/loss/music_game_loss_01", HBAudioType.Music);
            QueueDialogText(Enzo, StringTable.GetString("STORY.C01M07.LOSE_MAGE_KILLED1.MAGE"));
            QueueDialogText(WraithLord, StringTable.GetString("STORY.C01M07.LOSE_MAGE_KILLED2.WRAITH_LORD"));
            QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.LOSE_MAGE_KILLED3.PALADIN"));
            DisplayDialog();
        }
        if (actor == Archie)
        {
            PauseTurn();
            missionState = MissionStates.Lost;
            AudioManager.Instance.playSound("music/game/loss/music_game_loss_01", HBAudioType.Music);
            QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.LOSE_PALADIN_KILLED1.PALADIN"));
            QueueDialogText(WraithLord, StringTable.GetString("STORY.C01M07.LOSE_PALADIN_KILLED2.WRAITH_LORD"));
            QueueDialogText(Enzo, StringTable.GetString("STORY.C01M07.LOSE_PALADIN_KILLED3.MAGE"));
            DisplayDialog();
        }
    }

    /// <summary>
    /// Every keep capture spawns a unit from that keep, whichever faction takes it. Capturing keep2
    /// also sends skeleton2 to attack knight.
    /// </summary>
    protected override void OnKeepCaptured(Structure keep, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
        keep.SpawnUnit();
        if (keep == keep2) 
        {
            SetGoal(skeleton2, new AIGoalAttack(knight));
        }
    }

    /// <summary>
    /// Places every unit on fixed cells and sets its Tag and Rotation where needed. The units later
    /// brought in by SpawnActor (the Wraith Lord, wraith1 to wraith5 and warMachine1) are added
    /// with the trailing flag false. testing_boss moves the heroes, archer and dwarf to cells
    /// around 15,14, close to the Wraith Lord's start at 16,14.
    /// </summary>
    protected override void CreateUnits()
    {
        WraithLord = Hero.CreateInstance(Constants.UnitType.WraithLord);
        AddActor(WraithLord, Constants.FactionType.Decay, 16, 14, false);
        
        Actor temp = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
        AddActor(temp, Constants.FactionType.Decay, 21, 23);
        temp.Tag = "SkeletalMage1";
        temp.Rotation = 45.0f;
        
        temp = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
        AddActor(temp, Constants.FactionType.Decay, 9, 22);
        temp.Tag = "SkeletalMag2";
        temp.Rotation = -45.0f;

        skeleton1 = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor(skeleton1, Constants.FactionType.Decay, 16, 15);
        skeleton1.Tag = "skeleton1";
        skeleton1.Rotation = 45.0f;

        skeleton2 = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor(skeleton2, Constants.FactionType.Decay, 21, 10);
        skeleton2.Tag = "skeleton2";
        skeleton2.Rotation = 45.0f;

        skeleton3 = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor(skeleton3, Constants.FactionType.Decay, 6, 11, true);
        // skeleton3 is the only unit given a reaction radius, set to 24.
        SetReactionRadius(skeleton3, 24);
        skeleton3.Tag = "skeleton3";
        skeleton3.Rotation = -45.0f;

        skeleton4 = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor(skeleton4, Constants.FactionType.Decay, 19, 5);
        skeleton4.Tag = "skeleton4";
        skeleton4.Rotation = -45.0f;

        skeleton5 = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor(skeleton5, Constants.FactionType.Decay, 14, 20);
        skeleton5.Tag = "skeleton5";
        skeleton5.Rotation = 45.0f;

        skeleton6 = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor(skeleton6, Constants.FactionType.Decay, 17, 23);
        skeleton6.Tag = "skeleton6";
        skeleton6.Rotation = -45.0f;

        wraith1 = Actor.CreateInstance(Constants.UnitType.Wraith);
        AddActor(wraith1, Constants.FactionType.Decay, 11, 21, false);
        wraith1.Tag = "wraith1";

        wraith2 = Actor.CreateInstance(Constants.UnitType.Wraith);
        AddActor(wraith2, Constants.FactionType.Decay, 12, 21, false);
        wraith2.Tag = "wraith2";

        wraith3 = Actor.CreateInstance(Constants.UnitType.Wraith);
        AddActor(wraith3, Constants.FactionType.Decay, 23, 15, false);
        wraith3.Tag = "wraith3";

        wraith4 = Actor.CreateInstance(Constants.UnitType.Wraith);
        AddActor(wraith4, Constants.FactionType.Decay, 22, 15, false);
        wraith4.Tag = "wraith4";

        wraith5 = Actor.CreateInstance(Constants.UnitType.Wraith);
        // wraith5 shares cell 16,15 with skeleton1, so the boss reveal moves it through
        // NearestOpenCell before spawning it.
        AddActor(wraith5, Constants.FactionType.Decay, 16, 15, false);
        wraith5.Tag = "wraith5";

        if (testing_boss)
        {
            Archie = Hero.CreateInstance(Constants.UnitType.Paladin);
            AddActor(Archie, Constants.FactionType.Highborn, 14, 14, true);
            Archie.Rotation = -135;

            Enzo = Hero.CreateInstance(Constants.UnitType.Mage);
            AddActor(Enzo, Constants.FactionType.Highborn, 15, 14, true);
            Enzo.Rotation = -135;

            archer = Actor.CreateInstance(Constants.UnitType.Archer);
            AddActor(archer, Constants.FactionType.Highborn, 16, 14, true);
            archer.Rotation = -135;
            archer.Tag = "archer";

            dwarf = Actor.CreateInstance(Constants.UnitType.Dwarf);
            AddActor(dwarf, Constants.FactionType.Highborn, 16, 15, true);
            dwarf.Rotation = -135;
            dwarf.Tag = "dwarf";
        }
        else
        {
            Archie = Hero.CreateInstance(Constants.UnitType.Paladin);
            AddActor(Archie, Constants.FactionType.Highborn, 9, 7, true);
            Archie.Rotation = -135;

            Enzo = Hero.CreateInstance(Constants.UnitType.Mage);
            AddActor(Enzo, Constants.FactionType.Highborn, 8, 7, true);
            Enzo.Rotation = -135;
           

            archer = Actor.CreateInstance(Constants.UnitType.Archer);
            AddActor(archer, Constants.FactionType.Highborn, 10, 6, true);
            archer.Rotation = -135;
            archer.Tag = "archer";

            dwarf = Actor.CreateInstance(Constants.UnitType.Dwarf);
            AddActor(dwarf, Constants.FactionType.Highborn, 8, 6, true);
            dwarf.Rotation = -135;
            dwarf.Tag = "dwarf";
        }

        knight = Actor.CreateInstance(Constants.UnitType.Knight);
        AddActor(knight, Constants.FactionType.Highborn, 10, 7, true);
        knight.Rotation = -135;
        knight.Tag = "knight";

        temp = Actor.CreateInstance(Constants.UnitType.Knight);
        AddActor(temp, Constants.FactionType.Highborn, 11, 6, true);
        temp.Rotation = -135;
        temp.Tag = "knight2";

        sorceress1 = Actor.CreateInstance(Constants.UnitType.Sorceress);
        AddActor(sorceress1, Constants.FactionType.Highborn, 7, 6, true);
        sorceress1.Rotation = -135;
        sorceress1.Tag = "sorceress1";

        sorceress2 = Actor.CreateInstance(Constants.UnitType.Sorceress);
        AddActor(sorceress2, Constants.FactionType.Highborn, 7, 7, true);
        sorceress2.Rotation = -135;
        sorceress2.Tag = "sorceress2";

        warMachine1 = Actor.CreateInstance(Constants.UnitType.WarMachine);
        AddActor(warMachine1, Constants.FactionType.Highborn, 8, 19, false);
        warMachine1.Tag = "warMachine1";

        teslaTank = Actor.CreateInstance(Constants.UnitType.Tesla);
        AddActor(teslaTank, Constants.FactionType.Highborn, 9, 6, true);
        teslaTank.Rotation = -135;
        teslaTank.Tag = "teslaTank";



        // One test war machine per warMachines cell, with damage raised to 250 to 550. The
        // post-increment gives tags testWarMachine1 to testWarMachine4.
        if (testing)
        {
            int i = 1;
            foreach (Vector2 position in warMachines)
            {
                Actor actor = Actor.CreateInstance(Constants.UnitType.WarMachine);
                actor.MinDamage = 250;
                actor.MaxDamage = 550;
                AddActor(actor, Constants.FactionType.Highborn, (int)position.x, (int)position.y);
                actor.Tag = "testWarMachine" + i++;
            }
        }
    }

    /// <summary>
    /// Places every structure. The three decay castles and the two fakePOI keeps are added with the
    /// trailing flag false. The castles are brought in later by SpawnPOI, and within this class the
    /// fake keeps are used only as pan targets.
    /// </summary>
    protected override void CreatePOIs()
    {
        decayCastle = (Structure)Structure.CreateInstance(Constants.PoiType.EvilCastle);
        AddPOI(decayCastle, Constants.FactionType.Decay, 17, 14, false);

        decayCastle1 = (Structure)Structure.CreateInstance(Constants.PoiType.EvilCastle);
        AddPOI(decayCastle1, Constants.FactionType.Decay, 12, 22, false);

        decayCastle2 = (Structure)Structure.CreateInstance(Constants.PoiType.EvilCastle);
        AddPOI(decayCastle2, Constants.FactionType.Decay, 23, 16, false);


        keep5 = (Structure)Structure.CreateInstance(Constants.PoiType.Keep);
        AddPOI(keep5, Constants.FactionType.Decay, 4, 21, true);
        keep5.Rotation = 45.0f;
        // militia1 is kept so SetAIGoals can give it its attack goal against sorceress1.
        militia1 = keep5.SpawnUnit();


        keep6 = (Structure)Structure.CreateInstance(Constants.PoiType.Keep);
        AddPOI(keep6, Constants.FactionType.Decay, 19, 15,true);
        keep6.Rotation = -45.0f;

        PointOfInterest newPoint = Structure.CreateInstance(Constants.PoiType.Tower);
        AddPOI(newPoint, Constants.FactionType.Decay, 16, 17);
        newPoint.Rotation = 45.0f;

        newPoint = Structure.CreateInstance(Constants.PoiType.Tower);
        AddPOI(newPoint, Constants.FactionType.Decay, 22, 24);
        newPoint.Rotation = 45.0f;

        newPoint = Structure.CreateInstance(Constants.PoiType.Tower);
        AddPOI(newPoint, Constants.FactionType.Decay, 18, 8);
        newPoint.Rotation = -45.0f;

        town1 = (Structure)Structure.CreateInstance(Constants.PoiType.Town);
        AddPOI(town1, Constants.FactionType.Decay, 17, 6, true);
        town1.Rotation = 45.0f;

        town2 = (Structure)Structure.CreateInstance(Constants.PoiType.Town);
        AddPOI(town2, Constants.FactionType.Decay, 8, 19, true);
        town2.Rotation = 135.0f;


        keep2 = (Structure)Structure.CreateInstance(Constants.PoiType.Keep);
        AddPOI(keep2, Constants.FactionType.Neutral, 12, 8, true);
        keep2.Rotation = 45.0f;

        keep3 = (Structure)Structure.CreateInstance(Constants.PoiType.Keep);
        AddPOI(keep3, Constants.FactionType.Neutral, 7, 16, true);

        keep4 = (Structure)Structure.CreateInstance(Constants.PoiType.Keep);
        AddPOI(keep4, Constants.FactionType.Neutral, 1, 15, true);


        // Fake keeps at 21,16 and 12,20, next to decayCastle2 at 23,16 and decayCastle1 at 12,22.
        fakePOI1 = (Structure)Structure.CreateInstance(Constants.PoiType.Keep);
        AddPOI(fakePOI1, Constants.FactionType.Neutral, 21, 16, false);

        fakePOI2 = (Structure)Structure.CreateInstance(Constants.PoiType.Keep);
        AddPOI(fakePOI2, Constants.FactionType.Neutral, 12, 20, false);


        newPoint = Structure.CreateInstance(Constants.PoiType.Monastery);
        AddPOI(newPoint, Constants.FactionType.Neutral, 9, 4, true);
        newPoint.Rotation = 45.0f;

        newPoint = Structure.CreateInstance(Constants.PoiType.Monastery);
        AddPOI(newPoint, Constants.FactionType.Neutral, 22, 23, true);
        newPoint.Rotation = 45.0f;

        // port1 gets five waypoints, each given as three floats with 1.3 as the middle value.
        // port2 gets none and is linked from port1. Both stay inactive until town2 is captured.
        port1 = (Port)Port.CreateInstance();
        AddPOI(port1, Constants.FactionType.Neutral, 12, 6);
        port1.Rotation = 315.0f;
        port1.AddWaypoint(0f, 1.3f, 12f);
        port1.AddWaypoint(-4f, 1.3f, 18f);
        port1.AddWaypoint(-8f, 1.3f, 22f);
        port1.AddWaypoint(-18f, 1.3f, 23f);
        port1.AddWaypoint(-18f, 1.3f, 20f);


        port2 = (Port)Port.CreateInstance();
        AddPOI(port2, Constants.FactionType.Neutral, 21, 2);
        port2.Rotation = -25.0f;

        port1.Link(port2);
        port1.IsActive = false;
        port2.IsActive = false;

        ruin1 = (Ruin)Ruin.CreateInstance(Constants.IdolType.Defense);
        AddPOI(ruin1, Constants.FactionType.None, 5, 10);
        ruin1.Rotation = -30.0f;

        ruin2 = (Ruin)Ruin.CreateInstance(Constants.IdolType.Attack);
        AddPOI(ruin2, Constants.FactionType.None, 15, 22);

        ruin3 = (Ruin)Ruin.CreateInstance(Constants.IdolType.Defense);
        AddPOI(ruin3, Constants.FactionType.None, 3, 24);
        ruin3.Rotation = -15.0f;

        ruin4 = (Ruin)Ruin.CreateInstance(Constants.IdolType.Movement);
        AddPOI(ruin4, Constants.FactionType.None, 9, 1);
        ruin4.Rotation = 45.0f;

        ruin5 = (Ruin)Ruin.CreateInstance(Constants.IdolType.Movement);
        AddPOI(ruin5, Constants.FactionType.None, 15, 0);
        ruin5.Rotation = -90.0f;

        ruin6 = (Ruin)Ruin.CreateInstance(Constants.IdolType.Movement);
        AddPOI(ruin6, Constants.FactionType.None, 13 ,2);


        // Each monolith is neutral and bound to one SpellType; only monolith1 is kept in a field.
        Monolith newMonolith = (Monolith)Monolith.CreateInstance(SpellType.Lightning);
        AddPOI(newMonolith, Constants.FactionType.Neutral, 2, 10, true);
        newMonolith.Rotation = -25.0f;

        newMonolith = (Monolith)Monolith.CreateInstance(SpellType.MagicalWard);
        AddPOI(newMonolith, Constants.FactionType.Neutral, 2, 19, true);
        newMonolith.Rotation = -45.0f;

        newMonolith = (Monolith)Monolith.CreateInstance(SpellType.PhysicalWard);
        AddPOI(newMonolith, Constants.FactionType.Neutral, 18, 21, true);
        newMonolith.Rotation = 0.0f;

        monolith1 = (Monolith)Monolith.CreateInstance(SpellType.MeteorStrike);
        AddPOI(monolith1, Constants.FactionType.Neutral, 13, 12, true);
        monolith1.Rotation = -45.0f;

        newMonolith = (Monolith)Monolith.CreateInstance(SpellType.MagicalBoost);
        AddPOI(newMonolith, Constants.FactionType.Neutral, 23, 8, true);
        newMonolith.Rotation = 20.0f;

        newMonolith = (Monolith)Monolith.CreateInstance(SpellType.PhysicalBoost);
        AddPOI(newMonolith, Constants.FactionType.Neutral, 18, 2, true);
        newMonolith.Rotation = -15.0f;
    }

    /// <summary>
    /// Only militia1 gets an initial goal; skeleton2 gets its goal when keep2 is captured.
    /// </summary>
    protected override void SetAIGoals()
    {
        SetGoal(militia1, new AIGoalAttack(sorceress1));
    }

    #endregion

    #region Public - Functions
      
    /// <summary>
    /// Restores the base state first, then this mission's flags, state and respawn timers.
    /// levelState is read as a string and parsed by enum name. Any missing key or failed cast is
    /// caught, logged as a warning, and makes the method return false; fields assigned before the
    /// failing read keep their new values. Setting respawnControllerLoaded stops Start from adding
    /// the default controllers.
    /// </summary>
    public override bool Deserialize(Dictionary<string, object> dict)
    {
        base.Deserialize(dict);
        try
        {
            this.wraithRespawnDialog = Convert.ToBoolean(dict["wraithRespawnDialog"]);
            this.wraithLordDead = Convert.ToBoolean(dict["wraithLordDead"]);
            this.swiftJusticeAchieved = Convert.ToBoolean(dict["swiftJusticeAchieved"]);
            this.wraithLordSpawned = Convert.ToBoolean(dict["wraithLordSpawned"]);

            string state = dict["levelState"] as string;
            this.levelState = (LevelStates)Enum.Parse(typeof(LevelStates), state);

            // Each child dictionary rebuilds one controller. The list follows the order in which
            // respRoot enumerates its entries, not the numeric suffix in their keys.
            Dictionary<string, object> respRoot = (Dictionary<string, object>)dict["respawnController"];
            this.respawnController.Clear();
            this.respawnControllerLoaded = true;
            foreach (KeyValuePair<string, object> kvp in respRoot)
            {
                Dictionary<string, object> respChild = (Dictionary<string, object>)kvp.Value;
                RespawnController controller = new RespawnController();
                controller.Deserialize(respChild);
                this.respawnController.Add(controller);
            }
        }
        catch (Exception e)
        {
            Logger.LogMessage("An error occurred deserializing " + Name + ": " + e.Message, Logger.LogType.Warning);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Extends the base dictionary with the four flags, levelState and the respawn timers.
    /// levelState is stored as the enum value itself. The controllers go into a nested dictionary
    /// under keys respawnController0, respawnController1 and so on, in list order; Deserialize
    /// reads them back by value.
    /// </summary>
    public override Dictionary<string, object> Serialize()
    {
        Dictionary<string, object> result = base.Serialize();
        result.Add("wraithRespawnDialog", this.wraithRespawnDialog);
        result.Add("wraithLordDead", this.wraithLordDead);
        result.Add("swiftJusticeAchieved", this.swiftJusticeAchieved);
        result.Add("wraithLordSpawned", this.wraithLordSpawned);
        result.Add("levelState", this.levelState);            

        Dictionary<string, object> respRoot = new Dictionary<string, object>();
        int respCount = 0;
        foreach (RespawnController controller in this.respawnController)
        {
            respRoot.Add("respawnController" + respCount, controller.Serialize());
            ++respCount;
        }
        result.Add("respawnController", respRoot);

        return result;
    }

    #endregion

    #region Private - Variables

    /// <summary>
    /// Current step of the scripted sequence, starting at OpeningPan. Both callbacks read it, and
    /// most steps set the next value.
    /// </summary>
    private LevelStates levelState = LevelStates.OpeningPan;

    //units
    private Actor Archie;
    private Actor Enzo;
    private Actor warMachine1;
    private Actor dwarf;
    private Actor knight;
    private Actor archer;
    private Actor sorceress1;
    private Actor sorceress2;
    
    private Actor teslaTank;

    private Actor WraithLord;
    
    private Actor wraith1;
    private Actor wraith2;
    private Actor wraith3;
    private Actor wraith4;
    private Actor wraith5;
    private Actor skeleton1;
    private Actor skeleton2; 
    private Actor skeleton3; 
    private Actor skeleton4; 
    private Actor skeleton5; 
    private Actor skeleton6; 
    private Actor militia1;
   

    //POI
    private Port port1;
    private Port port2;

    private Ruin ruin1;
    private Ruin ruin2;
    private Ruin ruin3;
    private Ruin ruin4;
    private Ruin ruin5;
    private Ruin ruin6;

    private Structure decayCastle1;
    private Structure decayCastle2;

    private Structure highbornCastle;
    private Structure highbornCastle1;
    private Structure highbornCastle2;

    private Structure decayCastle;

    private Structure town1;
    private Structure town2;

    private Structure keep2;
    private Structure keep3;
    private Structure keep4;
    private Structure keep5;
    private Structure keep6;

    private Structure fakePOI1;
    private Structure fakePOI2;

    private Structure monolith1;

    /// <summary>
    /// Cells for the testing war machines in CreateUnits; read only when testing is true.
    /// </summary>
    readonly Vector2[] warMachines = { new Vector2(17, 6), new Vector2(13, 22), new Vector2(24, 16), new Vector2(7, 19) };
    
    /// <summary>
    /// Read once at construction from MapPickerFlags. It enables the extra war machines and the
    /// enemy cull during the boss reveal.
    /// </summary>
    private Boolean testing = MapPickerFlags.UseTestingUnits;

    /// <summary>
    /// One controller per respawning unit, built in Start or restored by Deserialize and counted
    /// down in OnTurnBegan.
    /// </summary>
    List<RespawnController> respawnController = new List<RespawnController>();
    /// <summary>
    /// Set by Deserialize so that Start keeps the restored controllers.
    /// </summary>
    bool respawnControllerLoaded;

    /// <summary>
    /// Guards the one-time switch to HighbornCastlesCaptured.
    /// </summary>
    private bool wraithSpawnDialog = false;
    /// <summary>
    /// Set on the first respawn of any controller so the first-respawn exchange plays once.
    /// </summary>
    private bool wraithRespawnDialog = false;

    /// <summary>
    /// True while the Wraith Lord is dead; together with decayCastle being Highborn, it decides the
    /// win.
    /// </summary>
    private bool wraithLordDead;
    /// <summary>
    /// True from the boss reveal until the ExploitDefense callback clears it.
    /// </summary>
    private bool wraithLordSpawned;
    /// <summary>
    /// Set on the Highborn capture of town1, cleared at each Decay turn start, and checked in
    /// PlayWinDialog.
    /// </summary>
    private bool swiftJusticeAchieved;

    /// <summary>
    /// Effect prefab loaded in Start and instantiated at each scripted appearance or vanishing.
    /// </summary>
    private GameObject _poofPrefab;

    /// <summary>
    /// Selects the alternate player start cells in CreateUnits.
    /// </summary>
    private bool testing_boss;
    #endregion
}
