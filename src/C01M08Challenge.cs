/*
 * Scripts a turn-based mission in which a Highborn party takes six Decay towns and then the Decay
 * castle, while Decay reinforcements arrive on set enemy turns. A single levelState value carries
 * the scripted sequence across the callbacks. Turn, move, capture and death handlers set a state
 * and start a camera pan or a dialog. OnCameraPanFinished and OnDialogQueueEmpty then read that
 * state to take the next step, usually returning it to None. Killed flesh horrors and chaos spawns
 * come back through HorrorController countdowns, which are counted at the start of each enemy
 * turn.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Bridaro.Common;
using System.Collections;

public class C01M08Challenge : BaseScene {

    /// <summary>
    /// Archie, Enzo and Trillian are the Highborn heroes; the death of any one of them loses the
    /// mission in OnActorDied.
    /// </summary>
    private Actor Archie;
    private Actor Enzo;
    private Actor Trillian;

    /// <summary>
    /// Decay leaders: Floyd starts on the map and is removed near decayCastle, while Scorpia and
    /// MinotaurChampion are spawned during enemy turns 3 and 4.
    /// </summary>
    private Actor Floyd;
    private Actor MinotaurChampion;
    private Actor Scorpia;

    /// <summary>
    /// decayCastle is the win target and is revealed by SpawnPOI once all six towns are held; the
    /// towns switch the gates in OnTownCaptured.
    /// </summary>
    private Structure highbornCastle;
    private Structure decayCastle;
    private Structure town1;
    private Structure town2;
    private Structure town3;
    private Structure town4;
    private Structure town5;
    private Structure town6;

    /// <summary>
    /// Flesh horrors come in three waves of five: 1 to 5 on enemy turn 1, 6 to 10 on turn 2, and 11
    /// to 15 after Scorpia's dialog on turn 3. Each one is also tracked by a HorrorController for
    /// respawning.
    /// </summary>
    private Actor fleshHorror1;
    private Actor fleshHorror2;
    private Actor fleshHorror3;
    private Actor fleshHorror4;
    private Actor fleshHorror5;
    private Actor fleshHorror6;
    private Actor fleshHorror7;
    private Actor fleshHorror8;
    private Actor fleshHorror9;
    private Actor fleshHorror10;
    private Actor fleshHorror11;
    private Actor fleshHorror12;
    private Actor fleshHorror13;
    private Actor fleshHorror14;
    private Actor fleshHorror15;
    /// <summary>
    /// chaosSpawn1 is revealed during the opening, chaosSpawn3 spawns on enemy turn 3, chaosSpawn2
    /// with the third horror wave, and chaosSpawn4 and chaosSpawn5 on enemy turn 6.
    /// </summary>
    private Actor chaosSpawn1;
    private Actor chaosSpawn2;
    private Actor chaosSpawn3;
    private Actor chaosSpawn4;
    private Actor chaosSpawn5;
    /// <summary>
    /// Both wraiths appear with decayCastle once all six towns are held; wraith1 is the actor
    /// attached to the wraith lines of the castle dialog.
    /// </summary>
    private Actor wraith1;
    private Actor wraith2;

    /// <summary>
    /// gate1 and gate2 follow town1 and town2 alone. gate3 needs both town3 and town5 held by the
    /// player before it turns on, and gate4 needs both town4 and town6.
    /// </summary>
    private Blocker gate1;
    private Blocker gate2;
    private Blocker gate3;
    private Blocker gate4;

    /// <summary>
    /// Set once Floyd has come within distance 1 of decayCastle, so his removal happens only once;
    /// saved with the scene.
    /// </summary>
    private bool FloydOut = false;
    /// <summary>
    /// Current step of the scripted sequence, read by OnCameraPanFinished and OnDialogQueueEmpty;
    /// None means no step is pending.
    /// </summary>
    private LevelStates levelState = LevelStates.None;
    /// <summary>
    /// Each flag is false only while a spawned wave's lead horror (1, 6 or 11) has not yet moved.
    /// Spawning the wave sets it false, and that horror's first move sets it back to true and
    /// raises a one-off state. Starting true keeps moves made before the spawn from counting.
    /// </summary>
    private bool firstHorrorMove = true;
    private bool secondHorrorMove = true;
    private bool thirdHorrorMove = true;

    /// <summary>
    /// Deserialize restores states by name through Enum.Parse, so renaming a member breaks older
    /// saves; the numeric values are not read in this file.
    /// </summary>
    enum LevelStates {
        Startup1 = 0,
        Startup2 = 1,
        Startup3 = 2,
        Startup4 = 3,
        Startup5 = 4,
        FloydLeaves = 5,
        TownCaptured = 6,
        AllTownsCaptured = 7,
        DecayTurn3 = 8,
        MidDecayTurn3 = 9,
        DecayTurn4 = 10,
        MidDecayTurn4 = 11,
        FirstHorrorSpawn = 12,
        SecondHorrorSpawn = 13,
        ThirdHorrorSpawn = 14,
        MissionWon = 15,
        MissionLost = 16,
        None = 17,
        
    }

    /// <summary>
    /// Tracks one Decay actor that respawns. Its Killed event starts a countdown of respawnTurns,
    /// OnTurnBegan counts it down at each enemy turn start, and Respawn puts the same actor back at
    /// home when it reaches zero.
    /// </summary>
    class HorrorController {
        public Actor actor;
        public Map.Cell home;
        /// <summary>
        /// Delay, in enemy turn starts, between death and respawn; written only through the
        /// respawnTurns property.
        /// </summary>
        private int _respawnTurns;
        /// <summary>
        /// Turns left before respawn; counted down by OnTurnBegan only while isDead is true.
        /// </summary>
        public int respawnTurnsRemaining;
        public bool isDead;

        /// <summary>
        /// Subscribing here means a death is seen only for actors that were wrapped before they
        /// died. The default delay of 2 is replaced by Start for every controller it builds.
        /// </summary>
        public HorrorController(Actor _actor, Map.Cell _home) {
            actor = _actor;
            actor.Killed += OnActorDied;
            home = _home;
            respawnTurns = 2;
        }

		/// <summary>
		/// Copies the full delay into the countdown. For example, with respawnTurns 3 the counter
		/// reads 3, then 2, 1 and 0 over the next three enemy turn starts, and Respawn runs on the
		/// third.
		/// </summary>
		private void OnActorDied(Actor actor) {
			isDead = true;
			respawnTurnsRemaining = respawnTurns;
		}

        /// <summary>
        /// Reuses the same actor object: stats are reset, it is placed on the map cell at home, or
        /// the nearest open cell when it is taken, and it is made active again. It does not go
        /// through SpawnActor.
        /// </summary>
        public void Respawn() {
            isDead = false;
            actor.ResetStats();
            actor.SetCellPosition(home.x, home.y);
            actor.IsActive = true;
        }

        /// <summary>
        /// Setting the delay also resets the running countdown, so assigning it while the actor is
        /// dead restarts the wait.
        /// </summary>
        public int respawnTurns {
            get { return _respawnTurns; }
            set {
                respawnTurnsRemaining = value;
                _respawnTurns = value;
            }
        }

    }

    /// <summary>
    /// One controller per flesh horror and chaos spawn, replaced by a fresh list in Start;
    /// OnTurnBegan walks it in this order.
    /// </summary>
    List<HorrorController> horrors = new List<HorrorController>();

    /// <summary>
    /// Only logs the spell name; spells trigger no scripted reaction.
    /// </summary>
    protected override void OnSpellCast(Spell spell, Constants.FactionType castingFaction) {
        Logger.LogMessage("Spell " + spell.Name + " was cast.");
    }

    /// <summary>
    /// Pauses turns and pans to Archie with levelState Startup1. The end of the pan moves to
    /// Startup2, and the opening then alternates between dialog-empty and pan-finished callbacks
    /// until Startup5 sets the Decay goals.
    /// </summary>
    protected override void OnSceneStart()
    {
        PauseTurn();
        PanToActor(this.Archie);
        levelState = LevelStates.Startup1;
        DisplayDialog();
    }


    /// <summary>
    /// Runs after each dialog finishes. A missionState other than Playing ends the mission here
    /// before anything else, so the MissionWon and MissionLost cases below are reached only while
    /// still Playing, and they do nothing.
    /// </summary>
    protected override void OnDialogQueueEmpty()
    {
        base.OnDialogQueueEmpty();
        if (this.missionState != MissionStates.Playing)
        {
            MissionOver(this.missionState == MissionStates.Won);
            return;
        }
        // Turns are resumed for every Playing case, including states with no case below; several
        // cases call ResumeTurn again.
        this.ResumeTurn();
        switch (this.levelState)
        {
        // Second opening step: after the intro dialog, with state Startup2, pan to chaosSpawn1;
        // the Startup3 case in OnCameraPanFinished reveals it.
        case LevelStates.Startup2:
            this.levelState = LevelStates.Startup3;
            PanZoomToActor(this.chaosSpawn1);
            break;
        // Last opening step: pan back to Archie. The Startup5 case in OnCameraPanFinished then
        // gives Floyd and chaosSpawn1 their guard goals.
        case LevelStates.Startup4:
            PanZoomToActor(Archie);
            this.levelState = LevelStates.Startup5;
            break;
        // A town lost to the enemy raised this state in OnTownCaptured; this case only clears it.
        case LevelStates.TownCaptured:
            ResumeTurn();
            this.levelState = LevelStates.None;
            break;
        // Back from the castle reveal, the camera returns to the position OnTownCaptured saved
        // before panning.
        case LevelStates.AllTownsCaptured:
            RestoreCameraPosition();
            this.levelState = LevelStates.None;
            break;
        // After Scorpia's dialog, levelState stays MidDecayTurn3, so the third wave is spawned by
        // OnCameraPanFinished when a camera pan finishes in this state. Scorpia is set to guard
        // town2 here.
        case LevelStates.MidDecayTurn3:
            RestoreCameraPosition();
            ResumeTurn();
                SetGoal(Scorpia, new AIGoalGuard(town2, 5));
            break;
        // After the minotaur's dialog: clear the state and return the camera to the position saved
        // at the start of enemy turn 4.
        case LevelStates.MidDecayTurn4:
            this.levelState = LevelStates.None;
            ResumeTurn();
            RestoreCameraPosition();
            break;
        // These one-off states, raised in OnActorMoved, only need clearing once a dialog queue has
        // emptied.
        case LevelStates.FirstHorrorSpawn:
            this.levelState = LevelStates.None;
            ResumeTurn();
            break;
        case LevelStates.SecondHorrorSpawn:
            this.levelState = LevelStates.None;
            ResumeTurn();
            break;
        case LevelStates.ThirdHorrorSpawn:
            this.levelState = LevelStates.None;
            ResumeTurn();
            break;
        case LevelStates.FloydLeaves:
            this.levelState = LevelStates.None;
            ResumeTurn();
            break;
        case LevelStates.MissionWon:
            break;
        case LevelStates.MissionLost:
            break;
        default:
            break;
        }
    }

    /// <summary>
    /// Second half of most scripted steps. A pan started elsewhere ends here, and the current
    /// levelState decides what follows, often a spawn plus dialog that leads on to
    /// OnDialogQueueEmpty.
    /// </summary>
    protected override void OnCameraPanFinished()
    {
        base.OnCameraPanFinished();
        switch (this.levelState)
        {
        // The opening pan to Archie has ended; Startup2 waits for the dialog queue to empty.
        case LevelStates.Startup1:
            this.levelState = LevelStates.Startup2;
            break;
        // chaosSpawn1 was added inactive in CreateUnits and is revealed by setting IsActive rather
        // than through SpawnActor; Start also leaves it without a reaction radius.
        case LevelStates.Startup3:
            this.chaosSpawn1.IsActive = true;
            this.levelState = LevelStates.Startup4;
            this.PauseTurn();
            this.ResumeTurn();
            break;
        // Both units guard decayCastle; Floyd's call passes an extra third argument of 0.
        case LevelStates.Startup5:
            SetGoal(Floyd, (AIGoal) new AIGoalGuard(decayCastle, 1), 0);
            SetGoal(chaosSpawn1, new AIGoalGuard(decayCastle, 1));
            this.levelState = LevelStates.None;
            this.ResumeTurn();
            break;
        // The enemy turn 3 pan to Scorpia has ended: spawn her and show her line. The state moves
        // to MidDecayTurn3, so the end of the dialog sets her guard goal.
        case LevelStates.DecayTurn3:
            PauseTurn();
            SpawnActor(Scorpia);
            this.levelState = LevelStates.MidDecayTurn3;
            this.QueueDialogText(this.Scorpia, StringTable.GetString("STORY.C01M08.SCORPIA.SPAWNS.1.SCORPIA"));
            this.DisplayDialog();
            break;
        // Reached with MidDecayTurn3 still set after Scorpia's dialog. Spawns the third wave and
        // arms the thirdHorrorMove trigger.
        case LevelStates.MidDecayTurn3:
            this.levelState = LevelStates.None;
            SpawnActor(fleshHorror11);
            SpawnActor(fleshHorror12);
            SpawnActor(fleshHorror13);
            SpawnActor(fleshHorror14);
            SpawnActor(fleshHorror15);
            SpawnActor(chaosSpawn2);
            thirdHorrorMove = false;
            break;
        // Enemy turn 4: spawn MinotaurChampion, set him to guard town1 and show his line.
        // MidDecayTurn4 is cleared once that dialog ends.
        case LevelStates.DecayTurn4:
            PauseTurn();
            SpawnActor(MinotaurChampion);
            this.levelState = LevelStates.MidDecayTurn4;
            SetGoal(MinotaurChampion, (AIGoal)new AIGoalGuard(town1, 5));
            QueueDialogText(MinotaurChampion, StringTable.GetString("STORY.C01M08.MINOTAUR.SPAWNS.1.MINOTAUR"));
            DisplayDialog();
            break;
        // Triggered by the pan OnTownCaptured starts once all six towns are held. decayCastle is
        // revealed with both wraiths, and a four-line exchange is queued; the wraith lines pass a
        // name string and wraith1 as the actor.
        case LevelStates.AllTownsCaptured:
            PauseTurn();
            SpawnPOI(decayCastle);
            SpawnActor(wraith1);
            SpawnActor(wraith2);
            QueueDialogText(Trillian, StringTable.GetString("STORY.C01M08.DECAY_CASTLE1.TRILLIAN"));
            QueueDialogText(StringTable.GetString("STORY.C01M08.NAME_WRAITH"), StringTable.GetString("STORY.C01M08.DECAY_CASTLE2.WRAITH"), wraith1);
            QueueDialogText(Enzo, StringTable.GetString("STORY.C01M08.DECAY_CASTLE3.ENZO"));
            QueueDialogText(StringTable.GetString("STORY.C01M08.NAME_WRAITH"), StringTable.GetString("STORY.C01M08.DECAY_CASTLE4.WRAITH"), wraith1);
            DisplayDialog();
            break;
        default:
			break;
		}
    }

    /// <summary>
    /// Scripted reinforcements and the respawn countdown both run only at the start of enemy
    /// faction turns; turn 5 and turns after 6 add no scripted units.
    /// </summary>
    protected override void OnTurnBegan(Constants.FactionType faction, int turn) {
        Logger.LogMessage("OnTurnStarted... Faction: " + faction.ToString() + ", turn: " + turn.ToString());
        if (faction == this.EnemyFaction) {
            switch (turn) {
                // Waves one and two spawn directly; clearing the flag lets the lead horror's first
                // move raise its state in OnActorMoved.
                case 1:
                SpawnActor(fleshHorror1);
                SpawnActor(fleshHorror2);
                SpawnActor(fleshHorror3);
                SpawnActor(fleshHorror4);
                SpawnActor(fleshHorror5);
                firstHorrorMove = false;
                break; 
                case 2:
                SpawnActor(fleshHorror6);
                SpawnActor(fleshHorror7);
                SpawnActor(fleshHorror8);
                SpawnActor(fleshHorror9);
                SpawnActor(fleshHorror10);
                secondHorrorMove = false;
                break;
                // Turns 3 and 4 do not spawn their leader yet: they save the camera, pause and
                // pan, and OnCameraPanFinished continues with DecayTurn3 or DecayTurn4.
                // chaosSpawn3 spawns straight away.
                case 3:
                this.SaveCameraPosition();
                this.levelState = LevelStates.DecayTurn3;
                this.PauseTurn();
                PanZoomToActor(this.Scorpia);
                SpawnActor(chaosSpawn3);
                break;
                case 4:
                this.SaveCameraPosition();
                this.PauseTurn();
                this.levelState = LevelStates.DecayTurn4;
                this.PanZoomToActor(this.MinotaurChampion);
                break;
                case 6:
                SpawnActor(chaosSpawn4);
                SpawnActor(chaosSpawn5);
                break;
            }
            // Counts down each dead controller once per enemy turn. When a countdown reaches zero
            // while decayCastle is not held by Decay, the method returns at once: that actor is
            // not respawned, and controllers later in the list are not counted on this turn.
            foreach(HorrorController hc in horrors) {
                if (hc.isDead) {
                    hc.respawnTurnsRemaining--;
                    if (hc.respawnTurnsRemaining == 0) {
                        if (this.decayCastle.FactionType != Constants.FactionType.Decay) {
                            return;
                        }
                        hc.Respawn();
                    }
                }
            }
        }
    }

    protected override void OnTurnEnded(Constants.FactionType faction, int turn) {
        
    }

    /// <summary>
    /// Fires for every town capture, by either side. A player capture may turn a gate on; an enemy
    /// capture turns the matching gate off and raises TownCaptured. Afterwards all six towns are
    /// checked.
    /// </summary>
    protected override void OnTownCaptured(Structure town, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
        if (town == town1) {
            if (newFaction == PlayerFaction) {
                PauseTurn();
                ResumeTurn();
                gate1.IsActive = true;
            } else if (newFaction == EnemyFaction) {
                PauseTurn();
                levelState = LevelStates.TownCaptured;
                ResumeTurn();
                gate1.IsActive = false;
            }
        }
        if (town == town2) {
            if (newFaction == PlayerFaction) {
                PauseTurn();
                ResumeTurn();
                gate2.IsActive = true;
            } else if (newFaction == EnemyFaction) {
                PauseTurn();
                levelState = LevelStates.TownCaptured;
                ResumeTurn();
                gate2.IsActive = false;
            }
        }
        // gate3 turns on only when the second of town3 and town5 is taken. For example, capturing
        // town3 while town5 is still Decay leaves gate3 off, and the later capture of town5 checks
        // town3 and turns it on. Losing either town turns it off.
        if (town == town3) {
            if (newFaction == PlayerFaction && town5.FactionType == PlayerFaction) {
                PauseTurn();
                ResumeTurn();
                gate3.IsActive = true;
            } else if (newFaction == EnemyFaction) {
                PauseTurn();
                levelState = LevelStates.TownCaptured;
                ResumeTurn();
                gate3.IsActive = false;
            }
        }
        if (town == town5) {
            if (newFaction == PlayerFaction && town3.FactionType == PlayerFaction) {
                PauseTurn();
                ResumeTurn();
                gate3.IsActive = true;
            } else if (newFaction == EnemyFaction) {
                PauseTurn();
                levelState = LevelStates.TownCaptured;
                ResumeTurn();
                gate3.IsActive = false;
            }
        }
        // Same pairing for gate4, with town4 and town6.
        if (town == town4) {
            if (newFaction == PlayerFaction && town6.FactionType == PlayerFaction) {
                PauseTurn();
                ResumeTurn();
                gate4.IsActive = true;
            } else if (newFaction == EnemyFaction) {
                PauseTurn();
                levelState = LevelStates.TownCaptured;
                ResumeTurn();
                gate4.IsActive = false;
            }
        }
        if (town == town6) {
            if (newFaction == PlayerFaction && town4.FactionType == PlayerFaction) {
                PauseTurn();
                ResumeTurn();
                gate4.IsActive = true;
            } else if (newFaction == EnemyFaction) {
                PauseTurn();
                levelState = LevelStates.TownCaptured;
                ResumeTurn();
                gate4.IsActive = false;
            }
        }
        
        // Checked after every capture, so the reveal starts on whichever capture completes the
        // set; the end of the pan runs the AllTownsCaptured case in OnCameraPanFinished.
        if (town1.FactionType == PlayerFaction && town2.FactionType == PlayerFaction && town3.FactionType == PlayerFaction && town4.FactionType == PlayerFaction && town5.FactionType == PlayerFaction && town6.FactionType == PlayerFaction) {
            this.levelState = LevelStates.AllTownsCaptured;
            this.SaveCameraPosition();
            this.PanZoomToPOI(this.decayCastle);     
        }
    }

    /// <summary>
    /// Taking decayCastle sets missionState to Won. Showing the empty dialog queue then ends the
    /// mission at once, in OnDialogQueueEmpty.
    /// </summary>
    protected override void OnStructureCaptured(Structure structure, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
        base.OnStructureCaptured(structure, oldFaction, newFaction);
        // Any capture of decayCastle counts here, whatever newFaction is.
        if (structure == decayCastle) {
            PauseTurn();
            this.missionState = MissionStates.Won;
            this.ResumeTurn();
            DisplayDialog();
        }
        if (structure == highbornCastle) {
            QueueDialogText(this.Archie, StringTable.GetString(""));
            DisplayDialog();
        }
    }


    /// <summary>
    /// Moves reported while Loading are ignored entirely, even by the base handler, so restoring
    /// positions from a save raises no triggers.
    /// </summary>
    protected override void OnActorMoved(Actor actor, Map.Cell cell)
    {
        if (Loading)
            return;
        base.OnActorMoved(actor, cell);
        // The distance is computed from the moved-to cell for every actor, though only Floyd's
        // check uses it.
        int distanceToCastle = Distance(cell, decayCastle);
        // Floyd is removed once a move ends at a Distance of 0 or 1 from decayCastle; FloydOut
        // keeps this from repeating. The FloydLeaves state is cleared by the next empty dialog
        // queue.
        if (actor == Floyd && distanceToCastle < 2 && !FloydOut)
        {
            PauseTurn();
            Floyd.IsActive = false;
            FloydOut = true;
            levelState = LevelStates.FloydLeaves;
            ResumeTurn();
        }
        // Each lead horror raises its one-off state only on its first move after its wave spawned.
        if (actor == fleshHorror1 && !firstHorrorMove) {
            firstHorrorMove = true;
            PauseTurn();
            levelState = LevelStates.FirstHorrorSpawn;
            ResumeTurn();
        }
        if (actor == fleshHorror6 && !secondHorrorMove) {
            secondHorrorMove = true;
            PauseTurn();
            levelState = LevelStates.SecondHorrorSpawn;
            ResumeTurn();
        }
        if (actor == fleshHorror11 && !thirdHorrorMove) {
            thirdHorrorMove = true;
            PauseTurn();
            levelState = LevelStates.ThirdHorrorSpawn;
            ResumeTurn();
        }
    }

    /// <summary>
    /// The base handler runs first. Any hero death sets missionState to Lost and queues a death
    /// line; when that dialog queue empties, OnDialogQueueEmpty calls MissionOver with false.
    /// </summary>
    protected override void OnActorDied(Actor actor, Actor attacker) {
        base.OnActorDied(actor, attacker);
        if (actor == Archie) {
            this.missionState = MissionStates.Lost;
            this.PauseTurn();
            this.levelState = LevelStates.MissionLost;
            this.QueueDialogText(Archie, StringTable.GetString("STORY.C01M08.ARCHIE.KILLED1.ARCHIE"));
            this.DisplayDialog();
        }
        if (actor == Enzo) {
            this.missionState = MissionStates.Lost;
            this.PauseTurn();
            this.levelState = LevelStates.MissionLost;
            this.QueueDialogText(Enzo, StringTable.GetString("STORY.C01M08.ENZO.KILLED.1.ENZO"));
            this.DisplayDialog();
        }
        if (actor == Trillian) {
            this.missionState = MissionStates.Lost;
            this.PauseTurn();
            this.levelState = LevelStates.MissionLost;
            this.QueueDialogText(Trillian, StringTable.GetString("STORY.C01M08.TRILLIAN.KILLED.1.TRILLIAN"));
            this.DisplayDialog();
        }
    }

    /// <summary>
    /// Builds every unit at fixed map coordinates. Decay units added with false are brought in
    /// later by SpawnActor or, for chaosSpawn1, by setting IsActive. Most share cell (12,14), next
    /// to Floyd at (13,14).
    /// </summary>
    protected override void CreateUnits()
    {
        this.Floyd = Hero.CreateInstance(Constants.UnitType.Lich);
        this.AddActor(this.Floyd, Constants.FactionType.Decay, 13, 14, true);
        this.Floyd.Name = StringTable.GetString("NAME.LICH2");
        this.MinotaurChampion = Actor.CreateInstance(Constants.UnitType.MinotaurChampion);
        this.AddActor(this.MinotaurChampion, Constants.FactionType.Decay, 11, 21, false);
        this.MinotaurChampion.Tag = "MinotaurChampion";
        this.Scorpia = Hero.CreateInstance(Constants.UnitType.GorgonElderScorpia);
        this.AddActor(this.Scorpia, Constants.FactionType.Decay, 12, 21, false);
        this.chaosSpawn1 = Hero.CreateInstance(Constants.UnitType.ChaosSpawn);
        this.AddActor(this.chaosSpawn1, Constants.FactionType.Decay, 11, 14, false);
        this.chaosSpawn1.Tag = "chaosSpawn1";
        this.chaosSpawn2 = Hero.CreateInstance(Constants.UnitType.ChaosSpawn);
        this.AddActor(this.chaosSpawn2, Constants.FactionType.Decay, 12, 14, false);
        this.chaosSpawn2.Tag = "chaosSpawn2";
        this.chaosSpawn3 = Hero.CreateInstance(Constants.UnitType.ChaosSpawn);
        this.AddActor(this.chaosSpawn3, Constants.FactionType.Decay, 12, 14, false);
        this.chaosSpawn3.Tag = "chaosSpawn3";
        this.chaosSpawn4 = Hero.CreateInstance(Constants.UnitType.ChaosSpawn);
        this.AddActor(this.chaosSpawn4, Constants.FactionType.Decay, 12, 14, false);
        this.chaosSpawn4.Tag = "chaosSpawn4";
        this.chaosSpawn5 = Hero.CreateInstance(Constants.UnitType.ChaosSpawn);
        this.AddActor(this.chaosSpawn5, Constants.FactionType.Decay, 12, 14, false);
        this.chaosSpawn5.Tag = "chaosSpawn5";
        // The fifteen flesh horrors are created in order; OnTurnBegan and OnCameraPanFinished
        // split them into waves by number.
        this.fleshHorror1 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        this.AddActor(this.fleshHorror1, Constants.FactionType.Decay, 12, 14, false);
        this.fleshHorror1.Tag = "fleshHorror1";
        this.fleshHorror2 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        this.AddActor(this.fleshHorror2, Constants.FactionType.Decay, 12, 14, false);
        this.fleshHorror2.Tag = "fleshHorror2";
        this.fleshHorror3 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        this.AddActor(this.fleshHorror3, Constants.FactionType.Decay, 12, 14, false);
        this.fleshHorror3.Tag = "fleshHorror3";
        this.fleshHorror4 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        this.AddActor(this.fleshHorror4, Constants.FactionType.Decay, 12, 14, false);
        this.fleshHorror4.Tag = "fleshHorror4";
        this.fleshHorror5 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        this.AddActor(this.fleshHorror5, Constants.FactionType.Decay, 12, 14, false);
        this.fleshHorror5.Tag = "fleshHorror5";
        this.fleshHorror6 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        this.AddActor(this.fleshHorror6, Constants.FactionType.Decay, 12, 14, false);
        this.fleshHorror6.Tag = "fleshHorror6";
        this.fleshHorror7 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        this.AddActor(this.fleshHorror7, Constants.FactionType.Decay, 12, 14, false);
        this.fleshHorror7.Tag = "fleshHorror7";
        this.fleshHorror8 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        this.AddActor(this.fleshHorror8, Constants.FactionType.Decay, 12, 14, false);
        this.fleshHorror8.Tag = "fleshHorror8";
        this.fleshHorror9 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        this.AddActor(this.fleshHorror9, Constants.FactionType.Decay, 12, 14, false);
        this.fleshHorror9.Tag = "fleshHorror9";
        this.fleshHorror10 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        this.AddActor(this.fleshHorror10, Constants.FactionType.Decay, 12, 14, false);
        this.fleshHorror10.Tag = "fleshHorror10";
        this.fleshHorror11 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        this.AddActor(this.fleshHorror11, Constants.FactionType.Decay, 12, 14, false);
        this.fleshHorror11.Tag = "fleshHorror11";
        this.fleshHorror12 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        this.AddActor(this.fleshHorror12, Constants.FactionType.Decay, 12, 14, false);
        this.fleshHorror12.Tag = "fleshHorror12";
        this.fleshHorror13 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        this.AddActor(this.fleshHorror13, Constants.FactionType.Decay, 12, 14, false);
        this.fleshHorror13.Tag = "fleshHorror13";
        this.fleshHorror14 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        this.AddActor(this.fleshHorror14, Constants.FactionType.Decay, 12, 14, false);
        this.fleshHorror14.Tag = "fleshHorror14";
        this.fleshHorror15 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        this.AddActor(this.fleshHorror15, Constants.FactionType.Decay, 12, 14, false);
        this.fleshHorror15.Tag = "fleshHorror15";
        // The wraiths start on decayCastle's cell (12,22) and spawn along with it.
        this.wraith1 = Actor.CreateInstance(Constants.UnitType.Wraith);
        this.AddActor(this.wraith1, Constants.FactionType.Decay, 12, 22, false);
        this.wraith1.Tag = "wraith1";
        this.wraith2 = Actor.CreateInstance(Constants.UnitType.Wraith);
        this.AddActor(this.wraith2, Constants.FactionType.Decay, 12, 22, false);
        this.wraith2.Tag = "wraith2";

        // The three heroes stand on row 4 near highbornCastle at (12,2); the rest of the Highborn
        // force fills rows 3 to 5.
        this.Archie = Hero.CreateInstance(Constants.UnitType.Paladin);
        this.AddActor(this.Archie, Constants.FactionType.Highborn, 12, 4, true);
        this.Enzo = Hero.CreateInstance(Constants.UnitType.Mage);
        this.AddActor(this.Enzo, Constants.FactionType.Highborn, 11, 4, true);
        this.Trillian = Hero.CreateInstance(Constants.UnitType.Rogue);
        this.AddActor(this.Trillian, Constants.FactionType.Highborn, 13, 4, true);

        // One local variable is reused for each Highborn support unit, which is created, added and
        // then tagged.
        Actor ArcherS = Actor.CreateInstance(Constants.UnitType.Archer);
        this.AddActor(ArcherS, Constants.FactionType.Highborn, 14, 4, true);
        ArcherS.Tag = "archer1";

        ArcherS = Actor.CreateInstance(Constants.UnitType.Catapult);
        this.AddActor(ArcherS, Constants.FactionType.Highborn, 10, 3, true);
        ArcherS.Tag = "catapult1";

        ArcherS = Actor.CreateInstance(Constants.UnitType.Dwarf);
        this.AddActor(ArcherS, Constants.FactionType.Highborn, 9, 5, true);
        ArcherS.Tag = "dwarf1";

        ArcherS = Actor.CreateInstance(Constants.UnitType.Dwarf);
        this.AddActor(ArcherS, Constants.FactionType.Highborn, 10, 5, true);
        ArcherS.Tag = "dwarf2";

        ArcherS = Actor.CreateInstance(Constants.UnitType.Knight);
        this.AddActor(ArcherS, Constants.FactionType.Highborn, 13, 5, true);
        ArcherS.Tag = "knight1";

        ArcherS = Actor.CreateInstance(Constants.UnitType.Knight);
        this.AddActor(ArcherS, Constants.FactionType.Highborn, 14, 5, true);
        ArcherS.Tag = "knight2";

        ArcherS = Actor.CreateInstance(Constants.UnitType.Sorceress);
        this.AddActor(ArcherS, Constants.FactionType.Highborn, 10, 4, true);
        ArcherS.Tag = "sorceress1";

        ArcherS = Actor.CreateInstance(Constants.UnitType.Tesla);
        this.AddActor(ArcherS, Constants.FactionType.Highborn, 13, 3, true);
        ArcherS.Tag = "tesla1";

        // The two war machines are added with false, unlike the other Highborn units.
        ArcherS = Actor.CreateInstance(Constants.UnitType.WarMachine);
        this.AddActor(ArcherS, Constants.FactionType.Highborn, 11, 3, false);
        ArcherS.Tag = "warMachine1";

        ArcherS = Actor.CreateInstance(Constants.UnitType.WarMachine);
        this.AddActor(ArcherS, Constants.FactionType.Highborn, 12, 3, false);
        ArcherS.Tag = "warMachine2";
    }

    /// <summary>
    /// Places every structure, gate and monolith. decayCastle is added with false and revealed by
    /// SpawnPOI in OnCameraPanFinished; each of the ten Decay towers calls SpawnUnit right after it
    /// is added.
    /// </summary>
    protected override void CreatePOIs()
    {
        this.decayCastle = Structure.CreateInstance(Constants.PoiType.EvilCastle);
        this.AddPOI(this.decayCastle, Constants.FactionType.Decay, 12, 22, false);

        // Towers come in left and right pairs on matching rows: 12, 22, 20, 8 and 5.
        Structure structure = Structure.CreateInstance(Constants.PoiType.Tower);
        this.AddPOI(structure, Constants.FactionType.Decay, 8, 12, true);
        structure.SpawnUnit();

        structure = Structure.CreateInstance(Constants.PoiType.Tower);
        this.AddPOI(structure, Constants.FactionType.Decay, 16, 12, true);
        structure.SpawnUnit();

        structure = Structure.CreateInstance(Constants.PoiType.Tower);
        this.AddPOI(structure, Constants.FactionType.Decay, 2, 22, true);
        structure.SpawnUnit();

        structure = Structure.CreateInstance(Constants.PoiType.Tower);
        this.AddPOI(structure, Constants.FactionType.Decay, 5, 20, true);
        structure.SpawnUnit();

        structure = Structure.CreateInstance(Constants.PoiType.Tower);
        this.AddPOI(structure, Constants.FactionType.Decay, 22, 22, true);
        structure.SpawnUnit();

        structure = Structure.CreateInstance(Constants.PoiType.Tower);
        this.AddPOI(structure, Constants.FactionType.Decay, 19, 20, true);
        structure.SpawnUnit();

        structure = Structure.CreateInstance(Constants.PoiType.Tower);
        this.AddPOI(structure, Constants.FactionType.Decay, 2, 8, true);
        structure.SpawnUnit();

        structure = Structure.CreateInstance(Constants.PoiType.Tower);
        this.AddPOI(structure, Constants.FactionType.Decay, 0, 5, true);
        structure.SpawnUnit();

        structure = Structure.CreateInstance(Constants.PoiType.Tower);
        this.AddPOI(structure, Constants.FactionType.Decay, 22, 8, true);
        structure.SpawnUnit();

        structure = Structure.CreateInstance(Constants.PoiType.Tower);
        this.AddPOI(structure, Constants.FactionType.Decay, 23, 5, true);
        structure.SpawnUnit();

        // Towns also come in pairs that OnTownCaptured checks together: town3 (0,7) with town5
        // (1,3), and town4 (23,7) with town6 (22,3).
        town1 = Structure.CreateInstance(Constants.PoiType.Town);
        this.AddPOI(town1, Constants.FactionType.Decay, 3, 21, true);

        town2 = Structure.CreateInstance(Constants.PoiType.Town);
        this.AddPOI(town2, Constants.FactionType.Decay, 20, 21, true);

        town3 = Structure.CreateInstance(Constants.PoiType.Town);
        this.AddPOI(town3, Constants.FactionType.Decay, 0, 7, true);

        town4 = Structure.CreateInstance(Constants.PoiType.Town);
        this.AddPOI(town4, Constants.FactionType.Decay, 23, 7, true);

        town5 = Structure.CreateInstance(Constants.PoiType.Town);
        this.AddPOI(town5, Constants.FactionType.Decay, 1, 3, true);

        town6 = Structure.CreateInstance(Constants.PoiType.Town);
        this.AddPOI(town6, Constants.FactionType.Decay, 22, 3, true);

        // Gates belong to no faction and are added with false; OnTownCaptured sets IsActive when
        // the matching towns change hands.
        this.gate1 = Blocker.CreateInstance(Constants.PoiType.Blocker);
        this.AddPOI(gate1, Constants.FactionType.None, 9, 17, false);

        this.gate2 = Blocker.CreateInstance(Constants.PoiType.Blocker);
        this.AddPOI(gate2, Constants.FactionType.None, 16, 17, false);

        this.gate3 = Blocker.CreateInstance(Constants.PoiType.Blocker);
        this.AddPOI(gate3, Constants.FactionType.None, 10, 10, false);

        this.gate4 = Blocker.CreateInstance(Constants.PoiType.Blocker);
        this.AddPOI(gate4, Constants.FactionType.None, 14, 10, false);

        this.highbornCastle = Structure.CreateInstance(Constants.PoiType.Castle);
        this.AddPOI(this.highbornCastle, Constants.FactionType.Highborn, 12, 2, true);

        PointOfInterest pointOfInterest = Structure.CreateInstance(Constants.PoiType.Keep);
        this.AddPOI(pointOfInterest, Constants.FactionType.Neutral, 12, 6, true);

        pointOfInterest = Structure.CreateInstance(Constants.PoiType.Monastery);
        this.AddPOI(pointOfInterest, Constants.FactionType.Neutral, 6, 23, true);

        pointOfInterest = Structure.CreateInstance(Constants.PoiType.Monastery);
        this.AddPOI(pointOfInterest, Constants.FactionType.Neutral, 17, 23, true);

        pointOfInterest = Structure.CreateInstance(Constants.PoiType.Monastery);
        this.AddPOI(pointOfInterest, Constants.FactionType.Neutral, 2, 1, true);

        pointOfInterest = Structure.CreateInstance(Constants.PoiType.Monastery);
        this.AddPOI(pointOfInterest, Constants.FactionType.Neutral, 21, 1, true);



        // One neutral monolith for each of four spell types, placed as left and right pairs on
        // rows 4 and 15.
        Monolith lightning = ((Monolith) Monolith.CreateInstance(SpellType.Lightning));
        AddPOI(lightning, Constants.FactionType.Neutral, 6, 4, true);

        Monolith ice = ((Monolith) Monolith.CreateInstance(SpellType.IceStorm));
        AddPOI(ice, Constants.FactionType.Neutral, 18, 4, true);

        Monolith physical = ((Monolith) Monolith.CreateInstance(SpellType.PhysicalBoost));
        AddPOI(physical, Constants.FactionType.Neutral, 3, 15, true);

        Monolith magical = ((Monolith) Monolith.CreateInstance(SpellType.MagicalBoost));
        AddPOI(magical, Constants.FactionType.Neutral, 20, 15, true);
    }

    /// <summary>
    /// Goals are set from the event handlers instead: Floyd and chaosSpawn1 in the opening, and
    /// Scorpia and MinotaurChampion when they spawn.
    /// </summary>
    protected override void SetAIGoals()
    {
    }

    /// <summary>
    /// Sets the scene name and mapManager before base.Start; the reaction radii and the
    /// HorrorController list are set up after it.
    /// </summary>
    protected override void Start()
    {
        this.Name = "C01M08Challenge";
        Logger.LogMessage(this.Name + " challenge mode enabled.");
        this.mapManager = MapManager.instance;
        base.Start();
        // Every enemy actor except Floyd and chaosSpawn1 gets a reaction radius of 15.
        foreach (Actor actor in this.mapManager.EnemyFaction.Actors)
        {
            if (actor != this.Floyd && actor != this.chaosSpawn1)
                this.SetReactionRadius(actor, 15);
        }
        horrors = new List<HorrorController>();

        // All controllers share one home cell, (13,14), which is Floyd's starting cell, not the
        // (12,14) cell where the units were added.
        Map.Cell home = new Map.Cell() { x = 13, y = 14 };
        HorrorController hc = new HorrorController(fleshHorror1, home);
        // Delays cycle 2, 3, 4 across the flesh horrors, and chaosSpawn1 to chaosSpawn5 get 1 to
        // 5. Each assignment replaces the constructor's default of 2.
        hc.respawnTurns = 2;
        horrors.Add(hc);
        hc = new HorrorController(fleshHorror2, home);
        hc.respawnTurns = 3;
        horrors.Add(hc);
        hc = new HorrorController(fleshHorror3, home);
        hc.respawnTurns = 4;
        horrors.Add(hc);
        hc = new HorrorController(fleshHorror4, home);
        hc.respawnTurns = 2;
        horrors.Add(hc);
        hc = new HorrorController(fleshHorror5, home);
        hc.respawnTurns = 3;
        horrors.Add(hc);
        hc = new HorrorController(fleshHorror6, home);
        hc.respawnTurns = 4;
        horrors.Add(hc);
        hc = new HorrorController(fleshHorror7, home);
        hc.respawnTurns = 2;
        horrors.Add(hc);
        hc = new HorrorController(fleshHorror8, home);
        hc.respawnTurns = 3;
        horrors.Add(hc);
        hc = new HorrorController(fleshHorror9, home);
        hc.respawnTurns = 4;
        horrors.Add(hc);
        hc = new HorrorController(fleshHorror10, home);
        hc.respawnTurns = 2;
        horrors.Add(hc);
        hc = new HorrorController(fleshHorror11, home);
        hc.respawnTurns = 3;
        horrors.Add(hc);
        hc = new HorrorController(fleshHorror12, home);
        hc.respawnTurns = 4;
        horrors.Add(hc);
        hc = new HorrorController(fleshHorror13, home);
        hc.respawnTurns = 2;
        horrors.Add(hc);
        hc = new HorrorController(fleshHorror14, home);
        hc.respawnTurns = 3;
        horrors.Add(hc);
        hc = new HorrorController(fleshHorror15, home);
        hc.respawnTurns = 4;
        horrors.Add(hc);
        // chaosSpawn1 is tracked too. Once killed, it respawns at the home cell after one enemy
        // turn start, provided decayCastle is still held by Decay.
        hc = new HorrorController(chaosSpawn1, home);
        hc.respawnTurns = 1;
        horrors.Add(hc);
        hc = new HorrorController(chaosSpawn2, home);
        hc.respawnTurns = 2;
        horrors.Add(hc);
        hc = new HorrorController(chaosSpawn3, home);
        hc.respawnTurns = 3;
        horrors.Add(hc);
        hc = new HorrorController(chaosSpawn4, home);
        hc.respawnTurns = 4;
        horrors.Add(hc);
        hc = new HorrorController(chaosSpawn5, home);
        hc.respawnTurns = 5;
        horrors.Add(hc);
    }

    /// <summary>
    /// Restores the five values written by Serialize after the base state; the result of the base
    /// call is not checked. A missing key or bad value logs a warning and returns false, and fields
    /// read before the failure keep their new values.
    /// </summary>
    public override bool Deserialize(Dictionary<string, object> dict)
    {
        base.Deserialize(dict);
        try {
            this.FloydOut = Convert.ToBoolean(dict["FloydOut"]);
            this.firstHorrorMove = Convert.ToBoolean(dict["firstHorrorMove"]);
            this.secondHorrorMove = Convert.ToBoolean(dict["secondHorrorMove"]);
            this.thirdHorrorMove = Convert.ToBoolean(dict["thirdHorrorMove"]);
            // The as cast gives null for anything that is not a string, and Enum.Parse then
            // throws, so levelState must come back as the member's name.
            string str = dict["levelState"] as string;
            this.levelState = (LevelStates)System.Enum.Parse(typeof(LevelStates), str);
        } catch (System.Exception ex) {
            Logger.LogMessage("An error occurred deserializing " + this.Name + ": " + ex.Message, Logger.LogType.Warning);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Adds five entries to the base dictionary under the keys Deserialize reads; Dictionary.Add
    /// throws if the base already used one of these keys. levelState is stored as the enum value
    /// itself.
    /// </summary>
    public override Dictionary<string, object> Serialize()
    {
        Dictionary<string, object> dictionary = base.Serialize();
        dictionary.Add("FloydOut", this.FloydOut);
        dictionary.Add("firstHorrorMove", this.firstHorrorMove);
        dictionary.Add("secondHorrorMove", this.secondHorrorMove);
        dictionary.Add("thirdHorrorMove", this.thirdHorrorMove);
        dictionary.Add("levelState", this.levelState);
        return dictionary;
    }
}
