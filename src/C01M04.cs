/*
 * Runs one scripted mission on a grid map: it places both factions' units and points of interest,
 * gives the enemy AI its first goals, and then reacts to base-scene events to play dialog, bring
 * in hidden units and retarget enemy groups. Many event handlers do not show their dialog
 * directly. They set ddState and pan the camera, and OnCameraPanFinished runs the chosen sequence
 * after a short delay. OnDialogQueueEmpty resumes the paused turn or ends the mission. The class
 * sets the mission to won once Foglio is dead and the enemy castle is captured, in either order.
 * Losing Trillian or Enzo sets it to lost. Boolean progress flags and trigger-cell counts go
 * through Serialize and Deserialize so that a reload resumes the same script.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Bridaro.Common;

public class C01M04 : BaseScene
{
    /// <summary>
    /// Chooses which sequence OnCameraPanFinished runs when the current pan ends. Every handled
    /// case sets the value back to Idle, so each sequence plays once for each pan that requested
    /// it.
    /// </summary>
    private enum DrawbridgeDialogStates
    {
        FirstGorgonDialog = 0,
        TrillianDialog,
        FoglioDialog_Town01,
        FoglioDialog_Town02,
        FoglioDialog_Town03,
        SpawningTesla,
        Idle
    }

    /// <summary>
    /// Achievement key the base scene is given for completing this mission.
    /// </summary>
    protected override string CompletionAchievement
    {
        get
        {
            return "CHEEVO_COMPLETED_C01M04";
        }
    }

    /// <summary>
    /// Builds the mission name from the Missions enum member name, so it matches that member
    /// exactly.
    /// </summary>
    protected override string NextMission
    {
        get
        {
            return Missions.C01M05.ToString();
        }
    }

    protected override string ThisMission
    {
        get
        {
            return Missions.C01M04.ToString();
        }
    }
    
    /// <summary>
    /// Logs the spell's name and nothing else. Foglio's scripted cast is driven by
    /// OnDialogQueueEmpty, not by this hook.
    /// </summary>
    protected override void OnSpellCast(Spell spell, Constants.FactionType castingFaction)
    {
        Bridaro.Common.Logger.LogMessage("Spell " + spell.Name + " was cast.");
    }

    /// <summary>
    /// True until the first camera pan finishes. That pan's position is saved as the view
    /// RestoreCameraPosition returns to after the patrol reveal.
    /// </summary>
    private bool startup = true;

    /// <summary>
    /// Starts true. It is cleared when the player takes town1 or town2 before town3 has been
    /// captured. It is checked when Foglio dies to decide the CHEEVO_OVER_THE_BRIDGE unlock.
    /// </summary>
    private bool overTheBridgeAchieved = true;

    /// <summary>
    /// Player hero. Its death sets the mission to lost.
    /// </summary>
    private Actor Trillian;

    /// <summary>
    /// Second player hero. It is added hidden beside the castle, spawned when the castle is
    /// captured, and its death also loses the mission.
    /// </summary>
    private Actor Enzo;

    /// <summary>
    /// Highborn reinforcement. It is added hidden and spawned with sorceress2 when the player
    /// captures town1.
    /// </summary>
    private Actor sorceress1;

    private Actor sorceress2;

    /// <summary>
    /// Highborn reinforcement. It is added hidden and spawned with flyer2 when the player captures
    /// town2.
    /// </summary>
    private Actor flyer1;

    private Actor flyer2;

    private Actor knight;

    /// <summary>
    /// Enemy hero. Its goal moves from holding still, to guarding the castle, to guarding the
    /// tesla, to attacking Trillian. Its death is one half of the win condition.
    /// </summary>
    private Actor Foglio;

    /// <summary>
    /// Enemy unit added hidden next to Foglio. It appears on the Decay turn after the one that
    /// opens the gate. Its death while Foglio lives sends Foglio after Trillian.
    /// </summary>
    private Actor tesla;

    /// <summary>
    /// Spawned by keep2 when the POIs are created and set to guard that keep.
    /// </summary>
    private Actor militia1;

    /// <summary>
    /// Spawned by keep4. It is left out, like tesla, when reaction radii are reset after town3 is
    /// captured.
    /// </summary>
    private Actor militia4;

    /// <summary>
    /// Spawned by tower1 and set to guard it.
    /// </summary>
    private Actor wizard1;

    /// <summary>
    /// First patrol group, led by this gorgon. It is sent toward keep1 on the first Decay turn, and
    /// the survivors regroup if the leader dies or the keep falls.
    /// </summary>
    private Actor patrol1Gorgon1;

    private Actor patrol1Gorgon2;

    private Actor patrol1FleshHorror;

    /// <summary>
    /// Second patrol group, led by this gorgon. It is sent toward keep3 once the enemy takes
    /// monastery2.
    /// </summary>
    private Actor patrol2Gorgon1;

    private Actor patrol2Gorgon2;

    private Actor patrol2FleshHorror;

    /// <summary>
    /// First attack group. It starts with reaction radius 0 and no goal, and is sent at town1 when
    /// the player captures it.
    /// </summary>
    private Actor attack1Gorgon1;

    private Actor attack1FleshHorror1;

    private Actor attack1FleshHorror2;

    private Actor attack1Imp;

    /// <summary>
    /// Second attack group. It is sent at town2 when the player captures town2 or when a non-Decay
    /// unit ends a move on a cellSet3 cell.
    /// </summary>
    private Actor attack2Gorgon1;

    private Actor attack2FleshHorror1;

    private Actor attack2FleshHorror2;

    private Actor attack2Imp;

    /// <summary>
    /// Third attack group. It guards town3 from the start and is given those goals again by the
    /// cellSet3 trigger.
    /// </summary>
    private Actor attack3Gorgon1;

    private Actor attack3FleshHorror1;

    private Actor attack3FleshHorror2;

    private Actor attack3Imp;

    /// <summary>
    /// Grid cells for the nine test war machines that CreateUnits adds only when testing is set.
    /// Each Vector2 is read as (x, y) and truncated to int.
    /// </summary>
    private UnityEngine.Vector2[] warMachines = new UnityEngine.Vector2[]
    {
        new UnityEngine.Vector2(21f, 19f),
        new UnityEngine.Vector2(2f, 16f),
        new UnityEngine.Vector2(7f, 6f),
        new UnityEngine.Vector2(8f, 7f),
        new UnityEngine.Vector2(7f, 7f),
        new UnityEngine.Vector2(9f, 6f),
        new UnityEngine.Vector2(8f, 6f),
        new UnityEngine.Vector2(6f, 7f),
        new UnityEngine.Vector2(18f, 11f)
    };

    /// <summary>
    /// When set, the opening dialog is skipped, all twelve attack-group units start inactive and
    /// extra Highborn test units are placed.
    /// </summary>
    private bool testing = MapPickerFlags.UseTestingUnits;

    /// <summary>
    /// Starts at Idle so that the opening pan to Trillian runs no scripted sequence.
    /// </summary>
    private C01M04.DrawbridgeDialogStates ddState = C01M04.DrawbridgeDialogStates.Idle;

    private Structure decayCastle;

    private Structure tower1;

    /// <summary>
    /// Map blocker at (9, 9). It is switched off, with its model hidden, on the Decay turn after
    /// the player captures town3.
    /// </summary>
    private Blocker gate;

    private Port port1;

    private Port port2;

    private Ruin ruin;

    /// <summary>
    /// Scene object whose MeshRenderer shows the gate. Its visibility is set by hand whenever the
    /// blocker is opened or reloaded.
    /// </summary>
    private GameObject gateModel;

    /// <summary>
    /// Effect prefab loaded in Start. A copy is instantiated at each scripted spawn and parented to
    /// the spawned actor so it moves with it.
    /// </summary>
    private GameObject _poofPrefab;

    private PointOfInterest monastery1;

    private PointOfInterest monastery2;

    private PointOfInterest town1;

    private PointOfInterest town2;

    private PointOfInterest town3;

    private PointOfInterest keep1;

    private PointOfInterest keep2;

    private PointOfInterest keep3;

    private PointOfInterest keep4;

    private Monolith monolith1;

    private Monolith monolith2;

    private Monolith monolith3;

    private Monolith monolith4;

    private Monolith monolith5;

    /// <summary>
    /// Cells whose entry by a moving player unit stops the move and plays the wrong-way line once.
    /// The set is emptied after that, or when town2 is captured, which disables the check.
    /// </summary>
    private HashSet<BaseScene.CellPos> cellSet2;

    /// <summary>
    /// Cells where any non-Decay unit ending a move releases the second attack group and regroups
    /// the third. The set is emptied on first use, so the trigger fires once.
    /// </summary>
    private HashSet<BaseScene.CellPos> cellSet3;

    /// <summary>
    /// One-shot flags set when the player captures the matching town. The next Decay turn start
    /// reads and clears each one to run the matching Foglio dialog.
    /// </summary>
    private bool town1Captured;

    private bool town2Captured;

    private bool town3Captured;

    /// <summary>
    /// Set together with opening the gate. The Decay turn after that one consumes it to spawn the
    /// tesla.
    /// </summary>
    private bool finalTurnFlag;

    /// <summary>
    /// Marks that the camera was moved to the first patrol, so the saved view is restored once that
    /// dialog is dismissed.
    /// </summary>
    private bool patrolDialogFlag;

    /// <summary>
    /// Keeps the wrong-way dialog from playing more than once, including after a reload.
    /// </summary>
    private bool drawbridgeDialogPlayed;

    /// <summary>
    /// Makes the patrol reveal happen on the first Decay turn only.
    /// </summary>
    private bool gorgonPatrolRevealed = false;

    /// <summary>
    /// Win condition halves. Whichever of Foglio's death or the castle capture happens second sets
    /// the mission to won.
    /// </summary>
    private bool foglioKilled;

    private bool enzoRescued;

    /// <summary>
    /// Set when town3 is captured. A later capture of town1 or town2 then no longer clears
    /// overTheBridgeAchieved.
    /// </summary>
    private bool bridgeTownCaptured;

    /// <summary>
    /// Makes patrol2 receive its keep3 orders only the first time the enemy takes monastery2.
    /// </summary>
    private bool monastery2Captured;

    /// <summary>
    /// Set when Decay holds the keep. While set, the death of a patrol leader no longer sends the
    /// survivors to attack that keep.
    /// </summary>
    private bool keep3_captured;

    private bool keep1_captured;

    /// <summary>
    /// When true, the gorgons in the patrol and attack groups get their field names as actor names.
    /// </summary>
    private bool stupidDebugNames = false;

    /// <summary>
    /// Set after the tesla introduction is queued. The next time the dialog queue empties, Foglio
    /// casts Augmentation on his own cell, and the cast's completion callback clears the flag.
    /// </summary>
    private bool FoglioCastsSpell = false;
    
    /// <summary>
    /// Fills the trigger cell sets, loads the poof effect and finds the gate model before
    /// base.Start runs, then calls Save on the undo manager once base start-up has finished.
    /// </summary>
    protected override void Start()
    {
        Name = "C01M04";
        mapManager = MapManager.instance;
        cellSet2 = new HashSet<BaseScene.CellPos>();
        cellSet3 = new HashSet<BaseScene.CellPos>();
        cellSet2.Add(new BaseScene.CellPos
        {
            x = 13,
            y = 4
        });
        cellSet2.Add(new BaseScene.CellPos
        {
            x = 12,
            y = 4
        });
        cellSet2.Add(new BaseScene.CellPos
        {
            x = 13,
            y = 3
        });
        // The first and last entries both add (9, 2). The HashSet keeps one of them, so cellSet3
        // holds five distinct cells.
        cellSet3.Add(new BaseScene.CellPos
        {
            x = 9,
            y = 2
        });
        cellSet3.Add(new BaseScene.CellPos
        {
            x = 10,
            y = 4
        });
        cellSet3.Add(new BaseScene.CellPos
        {
            x = 9,
            y = 3
        });
        cellSet3.Add(new BaseScene.CellPos
        {
            x = 8,
            y = 4
        });
        cellSet3.Add(new BaseScene.CellPos
        {
            x = 9,
            y = 4
        });
        cellSet3.Add(new BaseScene.CellPos
        {
            x = 9,
            y = 2
        });
        // The as-cast yields null if the loaded asset is missing or is not a GameObject.
        _poofPrefab = (Resources.Load("Effects/Poof") as GameObject);
        // GameObject.Find matches only active objects, so ironGate1 has to be active in the scene
        // when Start runs.
        gateModel = GameObject.Find("ironGate1");
        base.Start();
        UndoManager.Instance.Save();
    }

    /// <summary>
    /// Pans to Trillian. The end of that pan also records the camera position because startup is
    /// still true. Outside testing, the turn is paused for five opening lines and resumes when the
    /// player finishes them in OnDialogQueueEmpty.
    /// </summary>
    protected override void OnSceneStart()
    {
        PanToActor(Trillian);
        if (!testing)
        {
            PauseTurn();
            QueueDialogText(Enzo, StringTable.GetString("STORY.C01M04.MISSION.START1.ENZO"));
            QueueDialogText(Trillian, StringTable.GetString("STORY.C01M04.MISSION.START4.TRILLIAN"));
            QueueDialogText(Enzo, StringTable.GetString("STORY.C01M04.MISSION.START5.ENZO"));
            QueueDialogText(Foglio, StringTable.GetString("STORY.C01M04.MISSION.START6.FOGLIO"));
            QueueDialogText(Enzo, StringTable.GetString("STORY.C01M04.MISSION.START7.ENZO"));
            DisplayDialog();
        }
    }

    protected override void Update()
    {
        base.Update();
    }

    /// <summary>
    /// Runs once per enemy hero cast. It unsubscribes itself first, so later spell completions do
    /// not resume combat, and then resumes the combat paused when the cast began.
    /// </summary>
    private void OnEnemyHeroSpellFinished(Spell unused)
    {
        SpellCastController.Instance.SpellCastFinished -= OnEnemyHeroSpellFinished;
        MapManager.instance.ResumeCombat();
    }

    /// <summary>
    /// Single continuation point after every dialog. A won or lost mission ends here and returns
    /// before ResumeTurn. Otherwise a pending Foglio cast starts, the turn resumes and any
    /// patrol-reveal camera move is undone.
    /// </summary>
    protected override void OnDialogQueueEmpty()
    {
        base.OnDialogQueueEmpty();
        if (missionState != MissionStates.Playing)
        {

            // The result passed is true only for Won, so a Lost state ends the mission as a
            // defeat.
            MissionOver(missionState == MissionStates.Won); return;

        }
        // The completion handler is attached before the cast starts so its finish event is caught.
        // Combat is then paused until OnEnemyHeroSpellFinished resumes it.
        if (FoglioCastsSpell)
        {
            Bridaro.Common.Logger.LogMessage("Casting Augmentation spell.", Bridaro.Common.Logger.LogType.Spells);
            SpellCastController.Instance.SpellCastFinished += OnEnemyHeroSpellFinished;
            ((Hero)Foglio).GetSpell(SpellType.Augmentation).Cast(Foglio, Foglio.CellPosition, delegate()
            {
                FoglioCastsSpell = false;
            });
            MapManager.instance.PauseCombat();
        }
        ResumeTurn();
        // Returns the camera to the view saved after the first pan, since OnTurnBegan zoomed to
        // the patrol leader.
        if (patrolDialogFlag)
        {
            patrolDialogFlag = false;
            RestoreCameraPosition();
        }
    }

    /// <summary>
    /// Dispatches the sequence named by ddState once the camera reaches its target. Each sequence
    /// waits 0.25 s first. Trillian's opening pan also records the camera position here, because
    /// startup is still true then.
    /// </summary>
    protected override void OnCameraPanFinished()
    {
        base.OnCameraPanFinished();
        if (startup)
        {
            startup = false;
            SaveCameraPosition();
        }
        switch (ddState)
        {
            case C01M04.DrawbridgeDialogStates.FirstGorgonDialog:
                // The turn is already paused by OnTurnBegan, and pausing again keeps it held until
                // this dialog is dismissed.
                DelayedTrigger.Execute(0.25f, delegate
                    {
                        PauseTurn();
                        QueueDialogText(StringTable.GetString("STORY.C01M04.NAME_GORGON1"), StringTable.GetString("STORY.C01M04.SPOOKY_FOREST1.SUE"), patrol1Gorgon1);
                        DisplayDialog();
                        ddState = C01M04.DrawbridgeDialogStates.Idle;
                    }
                );
                break;
            // The unnamed villager speaks with a Highborn peasant portrait and a looked-up display
            // name instead of an actor. The turn was paused by OnTurnBegan before the pan.
            case C01M04.DrawbridgeDialogStates.FoglioDialog_Town01:
                DelayedTrigger.Execute(0.25f, delegate
                    {
                        QueueDialogText(attack1Gorgon1, StringTable.GetString("STORY.C01M04.GUARDREPORT1_1.GORGON"));
                        QueueDialogText(Foglio, StringTable.GetString("STORY.C01M04.GUARDREPORT1_2.FOGLIO"));
                        QueueDialogText(StringTable.GetString("STORY.C01M04.NAME_VILLAGER1"), StringTable.GetString("STORY.C01M04.GUARDREPORT1_3.FRED"),
                                        Constants.FactionType.Highborn, "UI/DialogPortraits/C_Peasant_01_x512", false);
                        DisplayDialog();
                        ddState = C01M04.DrawbridgeDialogStates.Idle;
                    }
                );
                break;
            case C01M04.DrawbridgeDialogStates.FoglioDialog_Town02:
                DelayedTrigger.Execute(0.25f, delegate
                    {
                        QueueDialogText(attack1Gorgon1, StringTable.GetString("STORY.C01M04.GUARDREPORT2_1.GORGON"));
                        QueueDialogText(Foglio, StringTable.GetString("STORY.C01M04.GUARDREPORT2_2.FOGLIO"));
                        QueueDialogText(StringTable.GetString("SQUAD.NAME.VILLAGERS1"), StringTable.GetString("STORY.C01M04.GUARDREPORT2_3.TOWNSFOLK"),
                                        Constants.FactionType.Highborn, "UI/DialogPortraits/C_Peasant_02_x512", false);
                        QueueDialogText(Foglio, StringTable.GetString("STORY.C01M04.GUARDREPORT2_4.FOGLIO"));
                        QueueDialogText(StringTable.GetString("SQUAD.NAME.VILLAGERS1"), StringTable.GetString("STORY.C01M04.GUARDREPORT2_5.TOWNSFOLK"),
                                        Constants.FactionType.Highborn, "UI/DialogPortraits/C_Peasant_02_x512", false);
                        QueueDialogText(Foglio, StringTable.GetString("STORY.C01M04.GUARDREPORT2_6.FOGLIO"));
                        DisplayDialog();
                        ddState = C01M04.DrawbridgeDialogStates.Idle;
                    }
                );
                break;
            case C01M04.DrawbridgeDialogStates.FoglioDialog_Town03:
                DelayedTrigger.Execute(0.25f, delegate
                    {
                        QueueDialogText(attack1Gorgon1, StringTable.GetString("STORY.C01M04.GUARDREPORT3_1.GORGON"));
                        QueueDialogText(Foglio, StringTable.GetString("STORY.C01M04.GUARDREPORT3_2.FOGLIO"));
                        QueueDialogText(StringTable.GetString("SQUAD.NAME.VILLAGERS1"), StringTable.GetString("STORY.C01M04.GUARDREPORT3_3.TOWNSFOLK"),
                                        Constants.FactionType.Highborn, "UI/DialogPortraits/C_Peasant_03_x512", false);
                        QueueDialogText(Foglio, StringTable.GetString("STORY.C01M04.GUARDREPORT3_4.FOGLIO"));
                        DisplayDialog();
                        ddState = C01M04.DrawbridgeDialogStates.Idle;
                    }
                );
                break;
            // The tesla was added hidden at (11, 12). NearestOpenCell moves it off that cell if it
            // is now taken, before the poof and spawn. Foglio then guards it within 2 cells and
            // reacts out to 5.
            case C01M04.DrawbridgeDialogStates.SpawningTesla:
                DelayedTrigger.Execute(0.25f, delegate
                    {
                        tesla.CellPosition = MapManager.instance.NearestOpenCell(tesla, tesla.CellPosition);
                        GameObject poof = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
                        poof.transform.position = tesla.GameObject.transform.position;
                        poof.transform.parent = tesla.GameObject.transform;
                        AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);
                        SpawnActor(tesla);
                        SetGoal(Foglio, new AIGoalGuard(tesla, 2));
                        SetReactionRadius(Foglio, 5);
                    }
                );
                // Runs after the spawn delegate. The introduction is queued and FoglioCastsSpell
                // is raised, so dismissing this dialog makes Foglio cast in OnDialogQueueEmpty.
                DelayedTrigger.Execute(0.50f, delegate
                    {
                        QueueDialogText(Foglio, StringTable.GetString("STORY.C01M04.INTRODUCE.TESLA.FOGLIO"));
                        DisplayDialog();
                        this.FoglioCastsSpell = true;
                    }
                );
                // Reset immediately rather than inside the delegates, which do not read ddState.
                ddState = C01M04.DrawbridgeDialogStates.Idle;
                break;
        }
    }

    /// <summary>
    /// Reacts only to Decay turns. Each pending event pauses the turn, sets ddState and pans. If
    /// two are pending at once, ddState keeps the last value assigned: town1 and town3 both pending
    /// leaves FoglioDialog_Town03.
    /// </summary>
    protected override void OnTurnBegan(Constants.FactionType faction, int turn)
    {
        base.OnTurnBegan(faction, turn);
        if (faction == Constants.FactionType.Decay)
        {
            // The first Decay turn zooms to the first patrol. It sends the leader at keep1 and has
            // the other two guard the leader within 1 cell.
            if (!gorgonPatrolRevealed)
            {
                PauseTurn();
                gorgonPatrolRevealed = true;
                patrolDialogFlag = true;
                ddState = C01M04.DrawbridgeDialogStates.FirstGorgonDialog;
                PanZoomToActor(patrol1Gorgon1);
                SetGoal(patrol1Gorgon1, new AIGoalAttack((Structure)keep1), 4);
                SetGoal(patrol1Gorgon2, new AIGoalGuard(patrol1Gorgon1, 1), 3);
                SetGoal(patrol1FleshHorror, new AIGoalGuard(patrol1Gorgon1, 1), 3);
            }
            if (town1Captured)
            {
                PauseTurn();
                town1Captured = false;
                ddState = C01M04.DrawbridgeDialogStates.FoglioDialog_Town01;
                PanZoomToActor(Foglio);
            }
            if (town2Captured)
            {
                PauseTurn();
                town2Captured = false;
                ddState = C01M04.DrawbridgeDialogStates.FoglioDialog_Town02;
                PanZoomToActor(Foglio);
            }
            // Town3 sends Foglio to guard the castle with reaction radius 0 and opens the gate.
            // The else-if below keeps the tesla spawn from running in this same turn. It happens
            // on the next Decay turn, where finalTurnFlag is still set.
            if (town3Captured)
            {
                PauseTurn();
                town3Captured = false;
                SetGoal(Foglio, new AIGoalGuard(decayCastle, 1));
                SetReactionRadius(Foglio, 0);
                finalTurnFlag = true;
                ddState = C01M04.DrawbridgeDialogStates.FoglioDialog_Town03;
                PanZoomToActor(Foglio);
                // Deactivating the blocker and hiding the model happen together. PostLoad
                // reapplies the model's visibility from gate.IsActive after a reload.
                gate.VisibleState = Constants.VisibleStates.Inactive;
                gate.IsActive = false;
                gateModel.GetComponent<MeshRenderer>().renderer.enabled = false;
                AudioManager.Instance.playSound("poi/gate/Gate01", HBAudioType.SFX);
            }
            else if (finalTurnFlag)
            {
                PauseTurn();
                ddState = C01M04.DrawbridgeDialogStates.SpawningTesla;
                PanZoomToActor(tesla);
                finalTurnFlag = false;
            }
        }
    }

    /// <summary>
    /// Handles only captures made by Highborn. The town1 and town2 branches spawn reinforcements
    /// after 0.5 s and queue dialog after 1.5 s. Each also leaves a flag that the next Decay turn
    /// uses for Foglio's reply and sends one attack group at the captured town.
    /// </summary>
    protected override void OnTownCaptured(Structure town, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
        if (newFaction == Constants.FactionType.Highborn)
        {
            if (town == town1)
            {
                PauseTurn();
                DelayedTrigger.Execute(0.50f, delegate
                {
                    PanZoomToActor(sorceress1);
                    // Both sorceresses were added at (20, 17), the town's own cell.
                    // NearestOpenCell gives each a free cell before they are spawned.
                    sorceress1.CellPosition = MapManager.instance.NearestOpenCell(sorceress1, sorceress1.CellPosition);
                    sorceress2.CellPosition = MapManager.instance.NearestOpenCell(sorceress2, sorceress2.CellPosition);
                    GameObject poof = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
                    poof.transform.position = sorceress1.GameObject.transform.position;
                    poof.transform.parent = sorceress1.GameObject.transform;
                    GameObject poof2 = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
                    poof2.transform.position = sorceress2.GameObject.transform.position;
                    poof2.transform.parent = sorceress2.GameObject.transform;
                    AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);
                    SpawnActor(sorceress1);
                    SpawnActor(sorceress2);
                });
                DelayedTrigger.Execute(1.50f, delegate
                    {
                        QueueDialogText(Trillian, StringTable.GetString("STORY.C01M04.TOWN01_RESCUE1.TRILLIAN"));
                        QueueDialogText(StringTable.GetString("STORY.C01M04.NAME_VILLAGER1"), StringTable.GetString("STORY.C01M04.TOWN01_RESCUE3.FRED"), Constants.FactionType.Highborn, "UI/DialogPortraits/C_Peasant_01_x512", false);
                        DisplayDialog();
                    }
                );
                town1Captured = true;
                // Taking town1 while town3 is still enemy-held clears the achievement. Taking
                // town3 first sets bridgeTownCaptured, and then this branch leaves the flag alone.
                if (!bridgeTownCaptured)
                {
                    overTheBridgeAchieved = false;
                }
                SetGoal(attack1Gorgon1, new AIGoalAttack((Structure)town1));
                SetGoal(attack1FleshHorror1, new AIGoalGuard(attack1Gorgon1, 1));
                SetGoal(attack1FleshHorror2, new AIGoalGuard(attack1Gorgon1, 1));
                SetGoal(attack1Imp, new AIGoalGuard(attack1Gorgon1, 1));
            }
            if (town == town2)
            {
                PauseTurn();
                DelayedTrigger.Execute(0.50f, delegate
                    {
                        PanZoomToActor(flyer1);
                        flyer1.CellPosition = MapManager.instance.NearestOpenCell(flyer1, flyer1.CellPosition);
                        flyer2.CellPosition = MapManager.instance.NearestOpenCell(flyer2, flyer2.CellPosition);
                        GameObject poof = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
                        poof.transform.position = flyer1.GameObject.transform.position;
                        poof.transform.parent = flyer1.GameObject.transform;
                        GameObject poof2 = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
                        poof2.transform.position = flyer2.GameObject.transform.position;
                        poof2.transform.parent = flyer2.GameObject.transform;
                        AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);
                        SpawnActor(flyer1);
                        SpawnActor(flyer2);
                    });
                DelayedTrigger.Execute(1.50f, delegate
                    {
                        QueueDialogText(Trillian, StringTable.GetString("STORY.C01M04.TOWN02_RESCUE1.TRILLIAN"));
                        QueueDialogText(StringTable.GetString("SQUAD.NAME.VILLAGERS1"), StringTable.GetString("STORY.C01M04.TOWN02_RESCUE2.TOWNSFOLK"), Constants.FactionType.Highborn, "UI/DialogPortraits/C_Peasant_02_x512", false);
                        QueueDialogText(Trillian, StringTable.GetString("STORY.C01M04.TOWN02_RESCUE3.TRILLIAN"));
                        QueueDialogText(StringTable.GetString("STORY.C01M04.NAME_VILLAGER1"), StringTable.GetString("STORY.C01M04.TOWN02_RESCUE4.TOWNSFOLK"), Constants.FactionType.Highborn, "UI/DialogPortraits/C_Peasant_02_x512", false);
                        DisplayDialog();
                    }
                );
                town2Captured = true;
                if (!bridgeTownCaptured)
                {
                    overTheBridgeAchieved = false;
                }
                SetGoal(attack2Gorgon1, new AIGoalAttack((Structure)town2));
                SetGoal(attack2FleshHorror1, new AIGoalGuard(attack2Gorgon1, 1));
                SetGoal(attack2FleshHorror2, new AIGoalGuard(attack2Gorgon1, 1));
                SetGoal(attack2Imp, new AIGoalGuard(attack2Gorgon1, 1));
                // Disables the wrong-way trigger. OnActorMoving skips its check as soon as the set
                // is empty.
                cellSet2.Clear();
            }
            // Town3's dialog is queued at once, without the delays used for the other towns. The
            // loop then turns enemy units toward Foglio.
            if (town == town3)
            {
                PauseTurn();
                QueueDialogText(Trillian, StringTable.GetString("STORY.C01M04.TOWN03_RESCUE1.TRILLIAN"));
                QueueDialogText(StringTable.GetString("SQUAD.NAME.VILLAGERS1"), StringTable.GetString("STORY.C01M04.TOWN03_RESCUE2.TOWNSFOLK"), Constants.FactionType.Highborn, "UI/DialogPortraits/C_Peasant_03_x512", false);
                QueueDialogText(Trillian, StringTable.GetString("STORY.C01M04.TOWN03_RESCUE3.TRILLIAN"));
                QueueDialogText(StringTable.GetString("SQUAD.NAME.VILLAGERS1"), StringTable.GetString("STORY.C01M04.TOWN03_RESCUE4.TOWNSFOLK"), Constants.FactionType.Highborn, "UI/DialogPortraits/C_Peasant_03_x512", false);
                QueueDialogText(Trillian, StringTable.GetString("STORY.C01M04.TOWN03_RESCUE5.TRILLIAN"));
                DisplayDialog();
                town3Captured = true;
                bridgeTownCaptured = true;
                // Outside testing, each active enemy guards Foglio within 4 and reacts out to 36.
                // Inactive ones, or all of them when testing, get radius 1, except tesla and
                // militia4. The still-hidden tesla is inactive and so keeps its radius.
                foreach (Actor actor in mapManager.EnemyFaction.Actors)
                {
                    if (!testing && actor.IsActive)
                    {
                        SetGoal(actor, new AIGoalGuard(Foglio, 4));
                        SetReactionRadius(actor, 36);
                    }
                    else if (actor != tesla && actor != militia4)
                    {
                        SetReactionRadius(actor, 1);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Applies loss, Foglio and patrol-regroup rules after base handling. A loss only sets the
    /// state and queues a line; the mission actually ends when that dialog is dismissed.
    /// </summary>
    protected override void OnActorDied(Actor actor, Actor attacker)
    {
        base.OnActorDied(actor, attacker);
        if (actor == Trillian)
        {
            PauseTurn();
            missionState = MissionStates.Lost;
            AudioManager.Instance.playSound("music/game/loss/music_game_loss_01", HBAudioType.Music);
            QueueDialogText(Trillian, StringTable.GetString("STORY.C01M04.HIGHBORN.HERO.KILLED.LOSE.TRILLIAN"));
            DisplayDialog();
        }
        if (actor == Enzo)
        {
            PauseTurn();
            missionState = MissionStates.Lost;
            AudioManager.Instance.playSound("music/game/loss/music_game_loss_01", HBAudioType.Music);
            QueueDialogText(Enzo, StringTable.GetString("STORY.C01M04.HIGHBORN.HERO.KILLED.LOSE.ENZO"));
            DisplayDialog();
        }
        // If the tesla dies first, Foglio leaves his guard goal and hunts Trillian with reaction
        // radius 36.
        if (actor == tesla && !foglioKilled)
        {
            SetGoal(Foglio, new AIGoalAttack(Trillian));
            SetReactionRadius(Foglio, 36);
        }
        // The victory line plays even if Enzo is not yet rescued. The achievement check runs on
        // Foglio's death whether or not the mission is won at that moment.
        if (actor == Foglio)
        {
            foglioKilled = true;
            if (enzoRescued)
            {
                PauseTurn();
                missionState = MissionStates.Won;
                AudioManager.Instance.playSound("music/game/victory/music_game_victory_01", HBAudioType.Music);
            }
            QueueDialogText(Trillian, StringTable.GetString("STORY.C01M04.DECAY.HERO.KILLED.WIN.TRILLIAN"));
            DisplayDialog();
            if (overTheBridgeAchieved)
            {
                PlayerServices.Instance.UnlockAchievment("CHEEVO_OVER_THE_BRIDGE");
            }
        }
        // When the patrol leader dies, each surviving member is sent to attack keep3 on its own
        // with reaction radius 4, unless Decay already holds that keep.
        if (actor == patrol2Gorgon1)
        {
            if (patrol2FleshHorror.IsActive && !keep3_captured)
            {
                SetGoal(patrol2FleshHorror, new AIGoalAttack((Structure)keep3), 4);
                SetReactionRadius(patrol2FleshHorror, 4);
            }
            if (patrol2Gorgon2.IsActive && !keep3_captured)
            {
                SetGoal(patrol2Gorgon2, new AIGoalAttack((Structure)keep3), 4);
                SetReactionRadius(patrol2Gorgon2, 4);
            }
        }
        if (actor == patrol1Gorgon1)
        {
            if (patrol1FleshHorror.IsActive && !keep1_captured)
            {
                SetGoal(patrol1FleshHorror, new AIGoalAttack((Structure)keep1), 4);
                SetReactionRadius(patrol1FleshHorror, 4);
            }
            if (patrol1Gorgon2.IsActive && !keep1_captured)
            {
                SetGoal(patrol1Gorgon2, new AIGoalAttack((Structure)keep1), 4);
                SetReactionRadius(patrol1Gorgon2, 4);
            }
        }
    }

    /// <summary>
    /// A player capture of the enemy castle releases Enzo and completes the win if Foglio is
    /// already dead. The first capture of monastery2 by the enemy sets the second patrol moving.
    /// </summary>
    protected override void OnStructureCaptured(Structure structure, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
        base.OnStructureCaptured(structure, oldFaction, newFaction);
        if (structure == keep1 && newFaction == EnemyFaction)
        {
        }
        if (structure == decayCastle && newFaction == PlayerFaction)
        {
            PauseTurn();
            // Enzo was added hidden at (12, 14) beside the castle at (12, 13). He is moved to the
            // nearest free cell before appearing.
            Enzo.CellPosition = MapManager.instance.NearestOpenCell(Enzo, Enzo.CellPosition);
            GameObject poof = UnityEngine.Object.Instantiate(_poofPrefab) as GameObject;
            poof.transform.position = Enzo.GameObject.transform.position;
            poof.transform.parent = Enzo.GameObject.transform;
            SpawnActor(Enzo);
            enzoRescued = true;
            if (foglioKilled)
            {
                PauseTurn();
                missionState = MissionStates.Won;
                AudioManager.Instance.playSound("music/game/victory/music_game_victory_01", HBAudioType.Music);
            }
            QueueDialogText(Enzo, StringTable.GetString("STORY.C01M04.MISSION_COMPLETE1.ENZO"));
            QueueDialogText(Trillian, StringTable.GetString("STORY.C01M04.MISSION_COMPLETE2.TRILLIAN"));
            QueueDialogText(Enzo, StringTable.GetString("STORY.C01M04.MISSION_COMPLETE3.ENZO"));
            QueueDialogText(Trillian, StringTable.GetString("STORY.C01M04.MISSION_COMPLETE4.TRILLIAN"));
            QueueDialogText(Enzo, StringTable.GetString("STORY.C01M04.MISSION_COMPLETE5.ENZO"));
            QueueDialogText(Trillian, StringTable.GetString("STORY.C01M04.MISSION_COMPLETE6.TRILLIAN"));
            QueueDialogText(Enzo, StringTable.GetString("STORY.C01M04.MISSION_COMPLETE7.ENZO"));
            DisplayDialog();
        }
        // Patrol2's leader attacks keep3 and the other two guard it within 1 cell.
        // monastery2Captured keeps a later enemy recapture from reissuing these goals.
        if (structure == monastery2 && newFaction == EnemyFaction && !monastery2Captured)
        {
            monastery2Captured = true;
            SetGoal(patrol2Gorgon1, new AIGoalAttack((Structure)keep3));
            SetGoal(patrol2FleshHorror, new AIGoalGuard(patrol2Gorgon1, 1), 3);
            SetGoal(patrol2Gorgon2, new AIGoalGuard(patrol2Gorgon1, 1), 3);
        }
    }

    /// <summary>
    /// Only a Highborn capture of monastery1 does anything: the monastery spawns a unit, and a
    /// short exchange plays while the turn is paused.
    /// </summary>
    protected override void OnMonasteryCaptured(Structure monestary, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
        if (monestary == monastery1 && newFaction == Constants.FactionType.Highborn)
        {
            PauseTurn();
            Actor actor = monestary.SpawnUnit();
            Logger.Spam("C01M04.OnMonasteryCaptured() compiler warning hack {0}", actor.Name);
            QueueDialogText(Trillian, StringTable.GetString("STORY.C01M04.MONASTERY_CAPTURE1.TRILLIAN"));
            QueueDialogText("SQUAD.NAME.MONK", "STORY.C01M04.MONASTERY_CAPTURE4.MONK", Constants.FactionType.Highborn, "UI/DialogPortraits/c_monk", false);
            DisplayDialog();
        }
    }

    /// <summary>
    /// When Decay takes keep1 or keep3, the matching patrol's surviving members switch to guarding
    /// a nearby target within 3 cells. The keep flags stop the leader-death handler from sending
    /// them back at a keep Decay now holds.
    /// </summary>
    protected override void OnKeepCaptured(Structure keep, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
        base.OnKeepCaptured(keep, oldFaction, newFaction);
        // Patrol1 falls back to guard town1. The leader keeps its reaction radius of 4 from
        // CreateUnits, while the other two are set to 4 here.
        if (newFaction == Constants.FactionType.Decay && keep == keep1)
        {
            keep1_captured = true;
            if (patrol1Gorgon1.IsActive)
            {
                SetGoal(patrol1Gorgon1, new AIGoalGuard((Structure)town1, 3));
            }
            if (patrol1Gorgon2.IsActive)
            {
                SetGoal(patrol1Gorgon2, new AIGoalGuard((Structure)town1, 3));
                SetReactionRadius(patrol1Gorgon2, 4);
            }
            if (patrol1FleshHorror.IsActive)
            {
                SetGoal(patrol1FleshHorror, new AIGoalGuard((Structure)town1, 3));
                SetReactionRadius(patrol1FleshHorror, 4);
            }
        }
        if (newFaction == Constants.FactionType.Decay && keep == keep3)
        {
            keep3_captured = true;
            if (patrol2Gorgon1.IsActive)
            {
                SetGoal(patrol2Gorgon1, new AIGoalGuard((Structure)keep3, 3));
            }
            if (patrol2Gorgon2.IsActive)
            {
                SetGoal(patrol2Gorgon2, new AIGoalGuard((Structure)keep3, 3));
            }
            if (patrol2FleshHorror.IsActive)
            {
                SetGoal(patrol2FleshHorror, new AIGoalGuard((Structure)keep3, 3));
            }
        }
    }

    /// <summary>
    /// Checks each cell reported during a player unit's move against cellSet2. A hit halts the
    /// unit, empties the set and plays the wrong-way line once.
    /// </summary>
    protected override void OnActorMoving(Actor actor, Map.Cell cell)
    {
        base.OnActorMoving(actor, cell);
        if (actor.FactionType == PlayerFaction && cellSet2.Count > 0)
        {
            BaseScene.CellPos item = default(BaseScene.CellPos);
            item.x = cell.x;
            item.y = cell.y;
            if (cellSet2.Count > 0 && cellSet2.Contains(item) && !drawbridgeDialogPlayed)
            {
                actor.Controller.StopMoving();
                cellSet2.Clear();
                drawbridgeDialogPlayed = true;
                PauseTurn();
                QueueDialogText(Trillian, StringTable.GetString("STORY.C01M04.WRONGWAY.TRILLIAN"));
                DisplayDialog();
            }
        }
    }

    /// <summary>
    /// Skipped while Loading so that restoring unit positions cannot fire the cellSet3 trigger. Any
    /// non-Decay unit, not just the player's, can fire it.
    /// </summary>
    protected override void OnActorMoved(Actor actor, Map.Cell cell)
    {
        if (Loading)
        {
            return;
        }
        base.OnActorMoved(actor, cell);
        if (actor.FactionType != Constants.FactionType.Decay)
        {
            BaseScene.CellPos item = default(BaseScene.CellPos);
            item.x = cell.x;
            item.y = cell.y;
            // Emptying the set first makes this one-shot. It gives the second group the same
            // orders as a town2 capture and gives the third group its starting orders again,
            // without the extra argument that SetAIGoals passes.
            if (cellSet3.Count > 0 && cellSet3.Contains(item))
            {
                cellSet3.Clear();
                SetGoal(attack2Gorgon1, new AIGoalAttack((Structure)town2));
                SetGoal(attack2FleshHorror1, new AIGoalGuard(attack2Gorgon1, 1));
                SetGoal(attack2FleshHorror2, new AIGoalGuard(attack2Gorgon1, 1));
                SetGoal(attack2Imp, new AIGoalGuard(attack2Gorgon1, 1));
                SetGoal(attack3Gorgon1, new AIGoalGuard((Structure)town3, 3));
                SetGoal(attack3FleshHorror1, new AIGoalGuard(attack3Gorgon1, 1));
                SetGoal(attack3FleshHorror2, new AIGoalGuard(attack3Gorgon1, 1));
                SetGoal(attack3Imp, new AIGoalGuard(attack3Gorgon1, 1));
            }
        }
    }

    /// <summary>
    /// Places every unit at (x, y) grid cells. Units added with the last argument false (Foglio's
    /// tesla, Enzo, both sorceresses and both flyers) stay hidden until a scripted SpawnActor call.
    /// </summary>
    protected override void CreateUnits()
    {
        Foglio = (Hero)Hero.CreateInstance(Constants.UnitType.Alchemist);
        AddActor(Foglio, EnemyFaction, 11, 13, true);
        // Radius 0 keeps Foglio from reacting to nearby units until town3 or the tesla's death
        // changes his orders.
        SetReactionRadius(Foglio, 0);
        tesla = Actor.CreateInstance(Constants.UnitType.Tesla);
        AddActor(tesla, Constants.FactionType.Decay, 11, 12, false);
        // Three stand-alone Decay units share this local and are not kept in fields, so no script
        // handler refers to them again.
        Actor actor = Actor.CreateInstance(Constants.UnitType.Flyer);
        AddActor(actor, Constants.FactionType.Decay, 1, 16, true);
        SetReactionRadius(actor, 3);
        actor = Actor.CreateInstance(Constants.UnitType.Sorceress);
        AddActor(actor, Constants.FactionType.Decay, 21, 17, true);
        SetReactionRadius(actor, 4);
        actor = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor(actor, Constants.FactionType.Decay, 22, 10, true);
        SetReactionRadius(actor, 2);
        patrol1Gorgon1 = Actor.CreateInstance(Constants.UnitType.Gorgon);
        if (stupidDebugNames)
            patrol1Gorgon1.Name = "patrol1Gorgon1";
        AddActor(patrol1Gorgon1, Constants.FactionType.Decay, 20, 9, true);
        SetReactionRadius(patrol1Gorgon1, 4);
        patrol1Gorgon1.Rotation = 225f;
        patrol1Gorgon2 = Actor.CreateInstance(Constants.UnitType.Gorgon);
        if (stupidDebugNames)
            patrol1Gorgon2.Name = "patrol1Gorgon2";
        AddActor(patrol1Gorgon2, Constants.FactionType.Decay, 19, 8, true);
        patrol1Gorgon2.Rotation = 225f;
        patrol1FleshHorror = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        AddActor(patrol1FleshHorror, Constants.FactionType.Decay, 19, 7, true);
        patrol1FleshHorror.Rotation = 225f;
        patrol2Gorgon1 = Actor.CreateInstance(Constants.UnitType.Gorgon);
        if (stupidDebugNames)
            patrol2Gorgon1.Name = "patrol2Gorgon1";
        AddActor(patrol2Gorgon1, Constants.FactionType.Decay, 5, 20, true);
        patrol2Gorgon2 = Actor.CreateInstance(Constants.UnitType.Gorgon);
        if (stupidDebugNames)
            patrol2Gorgon2.Name = "patrol2Gorgon2";
        AddActor(patrol2Gorgon2, Constants.FactionType.Decay, 4, 19, true);
        patrol2FleshHorror = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        AddActor(patrol2FleshHorror, Constants.FactionType.Decay, 5, 21, true);
        attack1Gorgon1 = Actor.CreateInstance(Constants.UnitType.Gorgon);
        if (stupidDebugNames)
            attack1Gorgon1.Name = "attack1Gorgon1";
        AddActor(attack1Gorgon1, Constants.FactionType.Decay, 8, 6, true);
        // The attack groups start with radius 0 and, for groups one and two, no goal, so they do
        // not engage until their scripted trigger.
        SetReactionRadius(attack1Gorgon1, 0);
        attack1FleshHorror1 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        AddActor(attack1FleshHorror1, Constants.FactionType.Decay, 9, 4, true);
        SetReactionRadius(attack1FleshHorror1, 0);
        attack1FleshHorror2 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        AddActor(attack1FleshHorror2, Constants.FactionType.Decay, 8, 5, true);
        SetReactionRadius(attack1FleshHorror2, 0);
        attack1Imp = Actor.CreateInstance(Constants.UnitType.Imp);
        AddActor(attack1Imp, Constants.FactionType.Decay, 8, 4, true);
        SetReactionRadius(attack1Imp, 0);
        attack2Gorgon1 = Actor.CreateInstance(Constants.UnitType.Gorgon);
        if (stupidDebugNames)
            attack2Gorgon1.Name = "attack2Gorgon1";
        AddActor(attack2Gorgon1, Constants.FactionType.Decay, 5, 7, true);
        SetReactionRadius(attack2Gorgon1, 0);
        attack2FleshHorror1 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        AddActor(attack2FleshHorror1, Constants.FactionType.Decay, 6, 7, true);
        SetReactionRadius(attack2FleshHorror1, 0);
        attack2FleshHorror2 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        AddActor(attack2FleshHorror2, Constants.FactionType.Decay, 6, 6, true);
        SetReactionRadius(attack2FleshHorror2, 0);
        attack2Imp = Actor.CreateInstance(Constants.UnitType.Imp);
        AddActor(attack2Imp, Constants.FactionType.Decay, 5, 6, true);
        SetReactionRadius(attack2Imp, 0);
        attack3Gorgon1 = Actor.CreateInstance(Constants.UnitType.Gorgon);
        if (stupidDebugNames)
            attack3Gorgon1.Name = "attack3Gorgon1";
        AddActor(attack3Gorgon1, Constants.FactionType.Decay, 7, 6, true);
        attack3FleshHorror1 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        AddActor(attack3FleshHorror1, Constants.FactionType.Decay, 5, 5, true);
        attack3FleshHorror2 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        AddActor(attack3FleshHorror2, Constants.FactionType.Decay, 7, 4, true);
        attack3Imp = Actor.CreateInstance(Constants.UnitType.Imp);
        AddActor(attack3Imp, Constants.FactionType.Decay, 6, 4, true);
        // All twelve attack-group units are deactivated, so testing runs without the town
        // assaults.
        if (testing)
        {
            attack1Gorgon1.IsActive = false;
            attack1FleshHorror1.IsActive = false;
            attack1FleshHorror2.IsActive = false;
            attack1Imp.IsActive = false;
            attack2Gorgon1.IsActive = false;
            attack2FleshHorror1.IsActive = false;
            attack2FleshHorror2.IsActive = false;
            attack2Imp.IsActive = false;
            attack3Gorgon1.IsActive = false;
            attack3FleshHorror1.IsActive = false;
            attack3FleshHorror2.IsActive = false;
            attack3Imp.IsActive = false;
        }
        Trillian = (Hero)Hero.CreateInstance(Constants.UnitType.Rogue);
        AddActor(Trillian, PlayerFaction, 21, 4, true);
        Trillian.Rotation = 45f;
        Enzo = (Hero)Hero.CreateInstance(Constants.UnitType.Mage);
        AddActor(Enzo, PlayerFaction, 12, 14, false);
        knight = Actor.CreateInstance(Constants.UnitType.Knight);
        AddActor(knight, Constants.FactionType.Highborn, 22, 4, true);
        knight.Rotation = 45f;
        sorceress1 = Actor.CreateInstance(Constants.UnitType.Sorceress);
        AddActor(sorceress1, Constants.FactionType.Highborn, 20, 17, false);
        sorceress1.Tag = "sorceress1";
        sorceress2 = Actor.CreateInstance(Constants.UnitType.Sorceress);
        // Shares sorceress1's cell, which is also town1's cell. The spawn code separates them with
        // NearestOpenCell.
        AddActor(sorceress2, Constants.FactionType.Highborn, 20, 17, false);
        sorceress2.Tag = "sorceress2";
        flyer1 = Actor.CreateInstance(Constants.UnitType.Flyer);
        AddActor(flyer1, Constants.FactionType.Highborn, 3, 16, false);
        flyer2 = Actor.CreateInstance(Constants.UnitType.Flyer);
        AddActor(flyer2, Constants.FactionType.Highborn, 2, 17, false);
        // The post-increment tags the machines testWarMachine1 through testWarMachine9, in
        // warMachines order, each with raised damage.
        if (testing)
        {
            int testWarMachineNumber = 1;
            foreach (UnityEngine.Vector2 position in warMachines)
            {
                Actor testWarMachine = Actor.CreateInstance(Constants.UnitType.WarMachine);
                testWarMachine.MinDamage = 250f;
                testWarMachine.MaxDamage = 550f;
                AddActor(testWarMachine, Constants.FactionType.Highborn, (int)position.x, (int)position.y, true);
                testWarMachine.Tag = "testWarMachine" + testWarMachineNumber++;
            }
            Actor testWizard = Actor.CreateInstance(Constants.UnitType.Wizard);
            AddActor(testWizard, Constants.FactionType.Highborn, 20, 19, true);
            testWizard.MinDamage = 69f;
            testWizard.MaxDamage = 69f;
            Actor testKnight = Actor.CreateInstance(Constants.UnitType.Knight);
            AddActor(testKnight, Constants.FactionType.Highborn, 14, 2, true);
        }
    }

    /// <summary>
    /// Places all points of interest at (x, y) grid cells. Keeps, towers and the castle are added
    /// before their units are spawned. The two ports are linked after both are placed.
    /// </summary>
    protected override void CreatePOIs()
    {
        decayCastle = (Structure)Structure.CreateInstance(Constants.PoiType.EvilCastle);
        AddPOI(decayCastle, EnemyFaction, 12, 13, true);
        SetTag(decayCastle, "decayCastle");
        decayCastle.Rotation = 30f;
        gate = (Blocker)Blocker.CreateInstance(Constants.PoiType.Blocker);
        AddPOI(gate, Constants.FactionType.Decay, 9, 9, true);
        SetTag(gate, "gate");
        keep2 = Structure.CreateInstance(Constants.PoiType.Keep);
        AddPOI(keep2, Constants.FactionType.Decay, 2, 20, true);
        // SpawnUnit is called after AddPOI, so the keep is already on the map when its unit is
        // created.
        militia1 = ((Structure)keep2).SpawnUnit();
        SetTag(keep2, "keep2");
        keep4 = Structure.CreateInstance(Constants.PoiType.Keep);
        AddPOI(keep4, Constants.FactionType.Decay, 10, 11, true);
        militia4 = ((Structure)keep4).SpawnUnit();
        SetTag(keep4, "keep4");
        monastery2 = Structure.CreateInstance(Constants.PoiType.Monastery);
        AddPOI(monastery2, Constants.FactionType.Neutral, 6, 22, true);
        tower1 = (Structure)Structure.CreateInstance(Constants.PoiType.Tower);
        AddPOI(tower1, Constants.FactionType.Decay, 18, 12, true);
        wizard1 = tower1.SpawnUnit();
        SetTag(tower1, "tower1");
        // A second Decay tower is placed without a field or tag, and no script handler uses it.
        PointOfInterest pointOfInterest = Structure.CreateInstance(Constants.PoiType.Tower);
        AddPOI(pointOfInterest, Constants.FactionType.Decay, 2, 8, true);
        town1 = Structure.CreateInstance(Constants.PoiType.Town);
        AddPOI(town1, Constants.FactionType.Decay, 20, 17, true);
        town1.Rotation = 60f;
        SetTag(town1, "town1");
        town2 = Structure.CreateInstance(Constants.PoiType.Town);
        AddPOI(town2, Constants.FactionType.Decay, 2, 16, true);
        SetTag(town2, "town2");
        town2.Rotation = 240f;
        town3 = Structure.CreateInstance(Constants.PoiType.Town);
        AddPOI(town3, Constants.FactionType.Decay, 6, 5, true);
        SetTag(town3, "town3");
        town3.Rotation = 25f;
        keep1 = Structure.CreateInstance(Constants.PoiType.Keep);
        AddPOI(keep1, Constants.FactionType.Neutral, 14, 21, true);
        SetTag(keep1, "keep1");
        keep3 = (Structure)Structure.CreateInstance(Constants.PoiType.Keep);
        AddPOI(keep3, Constants.FactionType.Neutral, 1, 2, true);
        SetTag(keep3, "keep3");
        monastery1 = Structure.CreateInstance(Constants.PoiType.Monastery);
        AddPOI(monastery1, Constants.FactionType.Neutral, 23, 2, true);
        monastery1.Rotation = 45f;
        SetTag(monastery1, "monastery1");
        // Three waypoints are added to port1 only, and then port1 is linked to port2.
        port1 = (Port)Port.CreateInstance();
        AddPOI(port1, Constants.FactionType.Neutral, 16, 16, true);
        port1.Rotation = 270f;
        port1.AddWaypoint(-6.75f, 0f, -8.25f);
        port1.AddWaypoint(-3f, 0f, -12f);
        port1.AddWaypoint(2.5f, 0f, -15.5f);
        SetTag(port1, "port1");
        port2 = (Port)Port.CreateInstance();
        AddPOI(port2, Constants.FactionType.Neutral, 10, 20, true);
        port2.Rotation = 90f;
        SetTag(port2, "port2");
        port1.Link(port2);
        ruin = (Ruin)Ruin.CreateInstance(Constants.IdolType.Random);
        AddPOI(ruin, Constants.FactionType.None, 15, 24, true);
        SetTag(ruin, "ruin");
        ruin.Rotation = 315f;
        monolith1 = (Monolith)Monolith.CreateInstance(SpellType.MagicalBoost);
        AddPOI(monolith1, Constants.FactionType.Neutral, 13, 1, true);
        monolith1.Rotation = 225f;
        SetTag(monolith1, "monolith1");
        monolith2 = (Monolith)Monolith.CreateInstance(SpellType.Lightning);
        AddPOI(monolith2, Constants.FactionType.Neutral, 23, 23, true);
        SetTag(monolith2, "monolith2");
        monolith2.Rotation = 35f;
        monolith3 = (Monolith)Monolith.CreateInstance(SpellType.MagicalWard);
        AddPOI(monolith3, Constants.FactionType.Neutral, 5, 19, true);
        SetTag(monolith3, "monolith3");
        monolith3.Rotation = 45f;
        monolith4 = (Monolith)Monolith.CreateInstance(SpellType.MeteorStrike);
        AddPOI(monolith4, Constants.FactionType.Decay, 8, 12, true);
        SetTag(monolith4, "monolith4");
        monolith4.Rotation = 60f;
        monolith5 = (Monolith)Monolith.CreateInstance(SpellType.PhysicalBoost);
        AddPOI(monolith5, Constants.FactionType.Decay, 24, 14, true);
        // This monolith is placed but cannot give its spell.
        monolith5.CanUseSpell = false;
        SetTag(monolith5, "monolith5");
        monolith5.Rotation = 45f;
    }

    /// <summary>
    /// Starting goals for units active from turn one. The patrols and the first two attack groups
    /// get their goals later from event handlers.
    /// </summary>
    protected override void SetAIGoals()
    {
        SetGoal(attack3Gorgon1, new AIGoalGuard((Structure)town3, 3), 3);
        SetGoal(attack3FleshHorror1, new AIGoalGuard(attack3Gorgon1, 1), 3);
        SetGoal(attack3FleshHorror2, new AIGoalGuard(attack3Gorgon1, 1), 3);
        SetGoal(attack3Imp, new AIGoalGuard(attack3Gorgon1, 1), 3);
        SetGoal(wizard1, new AIGoalGuard(tower1, 5), 5);
        SetGoal(militia1, new AIGoalGuard((Structure)keep2, 2), 2);
    }

    /// <summary>
    /// Restores base state, then each saved flag. A missing key or an unconvertible value throws,
    /// the catch logs a warning and the result is false. Any fields assigned before the failure
    /// keep their new values, and PostLoad is not started.
    /// </summary>
    public override bool Deserialize(Dictionary<string, object> dict)
    {
        base.Deserialize(dict);
        try
        {
            town1Captured = Convert.ToBoolean(dict["town1Captured"]);
            town2Captured = Convert.ToBoolean(dict["town2Captured"]);
            town3Captured = Convert.ToBoolean(dict["town3Captured"]);
            finalTurnFlag = Convert.ToBoolean(dict["finalTurnFlag"]);
            patrolDialogFlag = Convert.ToBoolean(dict["patrolDialogFlag"]);
            foglioKilled = Convert.ToBoolean(dict["foglioKilled"]);
            enzoRescued = Convert.ToBoolean(dict["enzoRescued"]);
            FoglioCastsSpell = Convert.ToBoolean(dict["FoglioCastsSpell"]);
            gorgonPatrolRevealed = Convert.ToBoolean(dict["gorgonPatrolRevealed"]);
            monastery2Captured = Convert.ToBoolean(dict["monastery2Captured"]);
            bridgeTownCaptured = Convert.ToBoolean(dict["bridgeTownCaptured"]);
            overTheBridgeAchieved = Convert.ToBoolean(dict["overTheBridgeAchieved"]);
            keep3_captured = Convert.ToBoolean(dict["keep3_captured"]);
            keep1_captured = Convert.ToBoolean(dict["keep1_captured"]);
            drawbridgeDialogPlayed = Convert.ToBoolean(dict["drawbridgeDialogPlayed"]);
            startup = Convert.ToBoolean(dict["startup"]);
            // Reads these two keys a second time, with the same result as above.
            bridgeTownCaptured = Convert.ToBoolean(dict["bridgeTownCaptured"]);
            overTheBridgeAchieved = Convert.ToBoolean(dict["overTheBridgeAchieved"]);
            // Expects the state's member name as a string. A null or unknown name makes Enum.Parse
            // throw, and the catch handles it.
            string value = dict["ddState"] as string;
            ddState = (C01M04.DrawbridgeDialogStates)Enum.Parse(typeof(C01M04.DrawbridgeDialogStates), value);
            // Only counts are saved, and the code only ever shrinks these sets by clearing them. A
            // count of 0 restores the cleared state; any other count keeps the cells filled in
            // Start.
            int cellCount = Convert.ToInt32(dict["cellSet2_Count"]);
            if (cellCount == 0)
            {
                cellSet2.Clear();
            }
            cellCount = Convert.ToInt32(dict["cellSet3_Count"]);
            if (cellCount == 0)
            {
                cellSet3.Clear();
            }
        }
        catch (Exception ex)
        {
            Logger.LogMessage("An error occurred deserializing " + Name + ": " + ex.Message, Logger.LogType.Warning);
            return false;
        }

        StartCoroutine(this.PostLoad());
        return true;
    }

    /// <summary>
    /// Waits for the end of the current frame, then shows or hides the gate model to match the
    /// restored blocker.
    /// </summary>
    private IEnumerator PostLoad()
    {
        yield return new WaitForEndOfFrame();
        gateModel.GetComponent<MeshRenderer>().renderer.enabled = gate.IsActive;
    }

    /// <summary>
    /// Adds this mission's keys to the base dictionary. Dictionary.Add throws if the base already
    /// used any of these key names. Deserialize reads back the same names.
    /// </summary>
    public override Dictionary<string, object> Serialize()
    {
        Dictionary<string, object> dictionary = base.Serialize();
        dictionary.Add("town1Captured", town1Captured);
        dictionary.Add("town2Captured", town2Captured);
        dictionary.Add("town3Captured", town3Captured);
        dictionary.Add("finalTurnFlag", finalTurnFlag);
        dictionary.Add("patrolDialogFlag", patrolDialogFlag);
        dictionary.Add("foglioKilled", foglioKilled);
        dictionary.Add("enzoRescued", enzoRescued);
        dictionary.Add("FoglioCastsSpell", FoglioCastsSpell);
        dictionary.Add("gorgonPatrolRevealed", gorgonPatrolRevealed);
        dictionary.Add("monastery2Captured", monastery2Captured);
        dictionary.Add("drawbridgeDialogPlayed", drawbridgeDialogPlayed);
        dictionary.Add("startup", startup);
        dictionary.Add("bridgeTownCaptured", bridgeTownCaptured);
        dictionary.Add("keep3_captured", keep3_captured);
        dictionary.Add("keep1_captured", keep1_captured);
        dictionary.Add("overTheBridgeAchieved", overTheBridgeAchieved);
        dictionary.Add("ddState", ddState);
        dictionary.Add("cellSet2_Count", cellSet2.Count);
        dictionary.Add("cellSet3_Count", cellSet3.Count);
        return dictionary;
    }
}
