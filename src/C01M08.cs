/*
 * Runs one story mission as a state machine driven by the base scene's callbacks. levelState
 * records which story beat is in progress, and the camera-pan-finished and dialog-queue-empty
 * callbacks read it to advance, so a beat usually goes: pause the turn, pan, play effects or spawn
 * units when the pan ends, queue dialog, then resume when the dialog runs out. Enemy turn numbers
 * schedule waves of Decay units, which CreateUnits adds with a false flag and the story puts in
 * play later. A list of HorrorController objects brings killed horrors and chaos spawns back after
 * a set number of enemy turns. Capturing the four towns toggles matching gate blockers and reveals
 * the Decay castle, whose capture wins, while the death of any hero loses; Serialize and
 * Deserialize carry the story flags across a save.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Bridaro.Common;

public class C01M08 : BaseScene {
	
	/// <summary>
	/// The three overrides hand the base scene the achievement key for finishing, the scene to load
	/// next and this mission's enum name as a string.
	/// </summary>
	protected override string CompletionAchievement {
		get { return "CHEEVO_COMPLETED_C01M08"; }
	}
	
	protected override string NextMission {
		get {return "MainMenu";}
	}
	
	protected override string ThisMission {
		get { return Missions.C01M08.ToString();}
	}
	
	/// <summary>
	/// Player heroes; OnActorDied sets the mission to lost when any one of these three dies.
	/// </summary>
	Actor Archie;
	Actor Enzo;
	Actor Trillian;
	
	/// <summary>
	/// Decay leaders: Floyd starts on the map and leaves near the castle, Scorpia enters on enemy
	/// turn 3 and MinotaurChampion on enemy turn 4.
	/// </summary>
	Actor Floyd;
	Actor MinotaurChampion;
	Actor Scorpia;
	
	/// <summary>
	/// town1 to town4 pair with gate1 to gate4 in OnTownCaptured; decayCastle is added unspawned
	/// and revealed once all four towns are Highborn, and capturing it wins.
	/// </summary>
	Structure highbornCastle;
	Structure decayCastle;
	Structure town1;
	Structure town2;
	Structure town3;
	Structure town4;
	
	/// <summary>
	/// Spawned in three groups of five: 1–5 at the start of enemy turn 1, 6–10 at enemy turn 2, and
	/// 11–15 when a camera pan ends in MidDecayTurn3. Numbers 1, 6 and 11 also start each group's
	/// dialog on their first move.
	/// </summary>
	Actor fleshHorror1;
	Actor fleshHorror2;
	Actor fleshHorror3;
	Actor fleshHorror4;
	Actor fleshHorror5;
	Actor fleshHorror6;
	Actor fleshHorror7;
	Actor fleshHorror8;
	Actor fleshHorror9;
	Actor fleshHorror10;
	Actor fleshHorror11;
	Actor fleshHorror12;
	Actor fleshHorror13;
	Actor fleshHorror14;
	Actor fleshHorror15;
	
	/// <summary>
	/// chaosSpawn1 appears during the intro by setting IsActive; 2 arrives with the third horror
	/// group, 3 and 4 at enemy turn 6, and 5 at enemy turn 12; the wraiths appear when the Decay
	/// castle is revealed.
	/// </summary>
	Actor chaosSpawn1;
	Actor chaosSpawn2;
	Actor chaosSpawn3;
	Actor chaosSpawn4;
	Actor chaosSpawn5;
	Actor wraith1;
	Actor wraith2;
	
	Actor militia;
	
	/// <summary>
	/// Blocker POIs added inactive; a player capture of the matching town sets IsActive true and an
	/// enemy capture sets it false, with the mesh in gateModel1–4 following.
	/// </summary>
	Blocker gate1;
	Blocker gate2;
	Blocker gate3;
	Blocker gate4;
	
	/// <summary>
	/// Scene meshes found by name in Start; each renderer is toggled together with its gate's
	/// IsActive and resynced after loading.
	/// </summary>
	GameObject gateModel1;
	GameObject gateModel2;
	GameObject gateModel3;
	GameObject gateModel4;

	/// <summary>
	/// Story beats. Most values are set just before a pause with a pan or dialog, and are read by
	/// OnCameraPanFinished and OnDialogQueueEmpty to choose the next step; None means no beat is
	/// running, so both handlers fall to their default branches.
	/// </summary>
	enum LevelStates {
		Startup1,
		Startup2,
		Startup3,
		Startup4,
		Startup5,
		Startup6,
		Startup7,
		
		FloydLeaves,
		
		TownCaptured,
		AllTownsCaptured,
		
		Gate01_up,
		Gate01_down,
		
		Gate02_up,
		Gate02_down,
		
		Gate03_up,
		Gate03_down,
		
		Gate04_up,
		Gate04_down,
		
		DecayTurn3,
		MidDecayTurn3,
		DecayTurn4,
		MidDecayTurn4,
		FirstHorrorSpawn,
		SecondHorrorSpawn,
		ThirdHorrorSpawn,
		
		MissionWon,
		MissionLost,
		
		None
	}
	
	/// <summary>
	/// Stays None until OnSceneStart. It is saved in Serialize, and Deserialize expects it back as
	/// the member name, so a save holding a name not in the enum fails to load.
	/// </summary>
	LevelStates levelState = LevelStates.None;
	
	/// <summary>
	/// Each flag is true until its horror group spawns and is set false then; the group's first
	/// move in OnActorMoved sets it true again, so each group's dialog plays once. Starting true
	/// keeps the move checks quiet before the group exists.
	/// </summary>
	bool firstHorrorMove = true;
	bool secondHorrorMove = true;
	bool thirdHorrorMove = true;
	
	/// <summary>
	/// Tracks one respawning unit: the actor's Killed event marks it dead, OnTurnBegan counts
	/// respawnTurnsRemaining down at each enemy turn start, and Respawn puts it back at home.
	/// </summary>
	private class HorrorController {
		public Actor actor;
		public Map.Cell home;
		/// <summary>
		/// Enemy turn starts left before respawn, reloaded from respawnTurns on each death.
		/// Example: with respawnTurns 3, a death during the player turn counts 2, 1, 0 over the
		/// next three enemy turn starts, and the unit respawns on the third.
		/// </summary>
		public int respawnTurnsRemaining;
		
		private int _respawnTurns = 0;
		/// <summary>
		/// Setting the period also resets the countdown, so assigning it after construction
		/// overrides the constructor's default of 2 for both values.
		/// </summary>
		public int respawnTurns {
			get {
				return _respawnTurns;
			}
			set {
				respawnTurnsRemaining = value;
				_respawnTurns = value;
			}
		}
		public bool isDead;
		
		public HorrorController( Actor _actor, Map.Cell _home ) {
			actor = _actor;
			// No unsubscribe is made here, so every later death of the actor, including deaths
			// after a respawn, restarts the countdown.
			actor.Killed += OnActorDied;
			home = _home;
			respawnTurns = 2;
		}
		
		/// <summary>
		/// Records the death and reloads the countdown, so each death waits the full period.
		/// </summary>
		private void OnActorDied( Actor actor ) {
			isDead = true;
			respawnTurnsRemaining = respawnTurns;
		}
		
		/// <summary>
		/// Puts the actor back in play with fresh stats on the map cell at home, or the nearest
		/// open cell when it is taken.
		/// </summary>
		public void Respawn() {
			// isDead is cleared first so OnTurnBegan stops counting this controller down.
			isDead = false;
			actor.ResetStats();
			// Places the actor directly on home.x, home.y; every controller built in Start shares
			// the home cell (13,14).
			actor.SetCellPosition( home.x, home.y );
			actor.IsActive = true;
		}
	}
	
	/// <summary>
	/// Highborn war machine positions, read only when testing is set.
	/// </summary>
	Vector2[] warMachines = new Vector2[]
	{ 
		new Vector2(3,8),
		new Vector2(21,8),
		new Vector2(18,20),
		new Vector2(2,23),
		new Vector2(11,22)
	};
	
	Vector2[] enemyWarMachines = new Vector2[]
	{
		
	};
	
	/// <summary>
	/// Read once when the scene object is made. When true, the opening pan is skipped, the ten
	/// Decay towers are not created, the horror waves and chaos spawns 2–5 do not spawn, and extra
	/// war machines are added.
	/// </summary>
	bool testing = MapPickerFlags.UseTestingUnits;
	
	/// <summary>
	/// Controllers for the fifteen horrors and five chaos spawns, filled in Start and walked in
	/// OnTurnBegan at each enemy turn start.
	/// </summary>
	List<HorrorController> horrors = new List<HorrorController> ();
	
	/// <summary>
	/// Spell casts only log the spell name; no story beat depends on them.
	/// </summary>
	protected override void OnSpellCast (Spell spell, Constants.FactionType castingFaction)
	{
		Logger.LogMessage( "Spell " + spell.Name + " was cast." );
	}
	
	/// <summary>
	/// Gate meshes and the puff effect are fetched before base.Start. After it, the AI radii and
	/// horror controllers are set up on the actors the level fields then hold, and an undo point is
	/// saved last.
	/// </summary>
	protected override void Start () {
		Name = "C01M08";
		
		mapManager = MapManager.instance;
		// The mesh names do not follow the field numbers: gateModel1 is ironGate4, gateModel2 is
		// ironGate1, gateModel3 is ironGate3 and gateModel4 is ironGate2; keep this pairing in
		// step with the gate positions in CreatePOIs.
		gateModel1 = GameObject.Find( "ironGate4" );
		gateModel2 = GameObject.Find( "ironGate1" );
		gateModel3 = GameObject.Find( "ironGate3" );
		gateModel4 = GameObject.Find( "ironGate2" );
		
		// Loaded once and cloned for every teleport puff; each clone is parented to the unit it
		// marks so it moves with that unit.
		_poofPrefab = Resources.Load( "Effects/Poof" ) as GameObject;
		
		base.Start();
		
		//setup AI radii
		foreach( Actor a in mapManager.EnemyFaction.Actors ) {
			// Every Decay actor except Floyd and chaosSpawn1 reacts within radius 15; those two
			// are set to radius 0 when the intro ends in Startup3.
			if( a == Floyd || a == chaosSpawn1 ) {
				//nothing
			} else {
				SetReactionRadius( a, 15 );
			}
		}
		
		// Rebuilt here so the list holds only the controllers created below.
		horrors = new List<HorrorController> ();
		
		// One cell at (13,14) serves as home for all twenty controllers; Floyd also starts on this
		// cell.
		Map.Cell spawnPoint = new Map.Cell();
		spawnPoint.x = 13;
		spawnPoint.y = 14;
		
		HorrorController hc;
		hc = new HorrorController( fleshHorror1, spawnPoint );
		// Horror respawn delays cycle 2, 3, 4 through the fifteen horrors, so five return after
		// two enemy turns, five after three and five after four.
		hc.respawnTurns = 2;
		horrors.Add( hc );
		
		hc = new HorrorController( fleshHorror2, spawnPoint );
		hc.respawnTurns = 3;
		horrors.Add( hc );
		
		hc = new HorrorController( fleshHorror3, spawnPoint );
		hc.respawnTurns = 4;
		horrors.Add( hc );
		
		hc = new HorrorController( fleshHorror4, spawnPoint );
		hc.respawnTurns = 2;
		horrors.Add( hc );
		
		hc = new HorrorController( fleshHorror5, spawnPoint );
		hc.respawnTurns = 3;
		horrors.Add( hc );
		
		hc = new HorrorController( fleshHorror6, spawnPoint );
		hc.respawnTurns = 4;
		horrors.Add( hc );
		
		hc = new HorrorController( fleshHorror7, spawnPoint );
		hc.respawnTurns = 2;
		horrors.Add( hc );
		
		hc = new HorrorController( fleshHorror8, spawnPoint );
		hc.respawnTurns = 3;
		horrors.Add( hc );
		
		hc = new HorrorController( fleshHorror9, spawnPoint );
		hc.respawnTurns = 4;
		horrors.Add( hc );
		
		hc = new HorrorController( fleshHorror10, spawnPoint );
		hc.respawnTurns = 2;
		horrors.Add( hc );
		
		hc = new HorrorController( fleshHorror11, spawnPoint );
		hc.respawnTurns = 3;
		horrors.Add( hc );
		
		hc = new HorrorController( fleshHorror12, spawnPoint );
		hc.respawnTurns = 4;
		horrors.Add( hc );
		
		hc = new HorrorController( fleshHorror13, spawnPoint );
		hc.respawnTurns = 2;
		horrors.Add( hc );
		
		hc = new HorrorController( fleshHorror14, spawnPoint );
		hc.respawnTurns = 3;
		horrors.Add( hc );
		
		hc = new HorrorController( fleshHorror15, spawnPoint );
		hc.respawnTurns = 4;
		horrors.Add( hc );
		
		// Chaos spawns 1 to 5 get delays 1 to 5 in order; chaosSpawn1, with 1, returns at the
		// first enemy turn start after its death.
		hc = new HorrorController( chaosSpawn1, spawnPoint );
		hc.respawnTurns = 1;
		horrors.Add( hc );
		
		hc = new HorrorController( chaosSpawn2, spawnPoint );
		hc.respawnTurns = 2;
		horrors.Add( hc );
		
		hc = new HorrorController( chaosSpawn3, spawnPoint );
		hc.respawnTurns = 3;
		horrors.Add( hc );
		
		hc = new HorrorController( chaosSpawn4, spawnPoint );
		hc.respawnTurns = 4;
		horrors.Add( hc );
		
		hc = new HorrorController( chaosSpawn5, spawnPoint );
		hc.respawnTurns = 5;
		horrors.Add( hc );

		UndoManager.Instance.Save();
	}
	
	GameObject _poofPrefab;
	
	/// <summary>
	/// Outside testing the turn is paused and the camera pans to Floyd; when that pan ends in
	/// Startup1, OnCameraPanFinished opens the first intro dialog.
	/// </summary>
	protected override void OnSceneStart() {
		if( !testing ) {
			PauseTurn();
			PanToActor( Floyd );
		}
		
		levelState = LevelStates.Startup1;
	}
	
	/// <summary>
	/// Runs when the queued dialog runs out. A decided mission ends here; otherwise levelState
	/// picks the next step, which may set a new state and start a pan that OnCameraPanFinished
	/// continues.
	/// </summary>
	protected override void OnDialogQueueEmpty() {
		base.OnDialogQueueEmpty();
		
		// missionState is set to Won by capturing the Decay castle and to Lost by a hero's death,
		// both before their closing dialog is queued, so the mission ends only once that dialog
		// has played.
		if( missionState != MissionStates.Playing ) {
			MissionOver( missionState == MissionStates.Won );
			return;
		}
		
		switch( levelState ) {
		//mission start
		case LevelStates.Startup1:
			// Intro chain: when the Startup1 dialog ends the camera pans to chaosSpawn1, when the
			// Startup2 dialog ends it pans to Trillian, and when the Startup3 dialog ends it pans
			// to Archie and play resumes. The state is advanced before each pan so the pan's
			// finish handler sees the new state.
			levelState = LevelStates.Startup2;
			PanZoomToActor( chaosSpawn1 );
			break;
		case LevelStates.Startup2:
			levelState = LevelStates.Startup3;
			PanZoomToActor( Trillian );
			break;
		case LevelStates.Startup3:
			PanZoomToActor( Archie );
			
			// Floyd is sent to (12,21), beside the Decay castle at (12,22); OnActorMoved removes
			// him once he moves within distance 2 of the castle.
			SetGoal( Floyd, new AIGoalMoveTo( 12, 21 ), 0 );
			
			// Radius 0 for the two actors that Start left out of the radius-15 loop.
			SetReactionRadius( Floyd, 0 );
			SetReactionRadius( chaosSpawn1, 0 );
			
			ResumeTurn();
			
			// None also lets the check at the end of this method resume the turn.
			levelState = LevelStates.None;
			break;
		
		//decay turn 3
		case LevelStates.DecayTurn3:
			// Reached when Scorpia's arrival dialog ends: she is sent to (20,22) with reaction
			// radius 5 and chaosSpawn1 to (12,21). MidDecayTurn3 then waits for the next pan or
			// dialog end.
			SetGoal( Scorpia, new AIGoalMoveTo( 20, 22 ), 1 );
			SetReactionRadius( Scorpia, 5 );
			
			SetGoal( chaosSpawn1, new AIGoalMoveTo( 12, 21 ), 5 );

			levelState = LevelStates.MidDecayTurn3;
			break;
		
		case LevelStates.TownCaptured:
			ResumeTurn();
			levelState = LevelStates.None;
			break;
		
		case LevelStates.AllTownsCaptured:
			// All four towns are Highborn: the turn stays paused, because the check at the end
			// skips this state, while the camera pans to the castle and OnCameraPanFinished
			// reveals it.
			PauseTurn();
			PanZoomToPOI( decayCastle );
			
			break;
		
		case LevelStates.MidDecayTurn3:
			// The state is left as MidDecayTurn3 here, so the third horror wave still fires at the
			// next camera pan end.
			ResumeTurn();
			
			SetGoal( Scorpia, new AIGoalGuard( town2, 5 ) );
			break;
		
		case LevelStates.MidDecayTurn4:
			// Closes the Minotaur beat; the camera returns to the position saved in OnTurnBegan on
			// enemy turn 4.
			levelState = LevelStates.None;
			
			ResumeTurn();
			RestoreCameraPosition();
			break;
		
		case LevelStates.FirstHorrorSpawn:
			// The three horror-group dialogs and Floyd's exit only clear the state and resume
			// play.
			levelState = LevelStates.None;
			ResumeTurn();
			break;
		
		case LevelStates.SecondHorrorSpawn:
			levelState = LevelStates.None;
			ResumeTurn();
			break;
		
		case LevelStates.ThirdHorrorSpawn:
			levelState = LevelStates.None;
			ResumeTurn();
			break;
		
		case LevelStates.FloydLeaves:
			levelState = LevelStates.None;
			
			ResumeTurn();
			break;
		
		case LevelStates.MissionWon:
			break;
			
		case LevelStates.MissionLost:
			break;
			
		default:
			break;
		}
		
		// Every path that does not end the mission reaches this line. The turn resumes after any
		// dialog, except while the startup chain or the castle pan is still running.
		if( levelState != LevelStates.Startup2 && levelState != LevelStates.Startup3 && levelState != LevelStates.AllTownsCaptured ) {
			ResumeTurn();
		}
	}
		
	/// <summary>
	/// Continues whichever beat started the pan. Effects and dialog run through DelayedTrigger at
	/// 0.25 s and 0.75 s, so a unit's puff and sound play and the unit appears before the dialog
	/// opens.
	/// </summary>
	protected override void OnCameraPanFinished() {
		base.OnCameraPanFinished();
		
		switch( levelState ) {
		//mission start
		case LevelStates.Startup1:
			DelayedTrigger.Execute( 0.25f, delegate {				
				QueueDialogText( Floyd, StringTable.GetString("STORY.C01M08.MISSION_START1.FLOYD") );
				QueueDialogText( Archie, StringTable.GetString("STORY.C01M08.MISSION_START2.ARCHIE") );
				DisplayDialog();
			} );
			break;
			
		case LevelStates.Startup2:
			DelayedTrigger.Execute( 0.25f, delegate {				
				// The puff is placed on chaosSpawn1 and parented to it before IsActive puts the
				// unit in play.
				GameObject fx = Instantiate( _poofPrefab ) as GameObject;
				fx.transform.position = chaosSpawn1.GameObject.transform.position;
				fx.transform.parent = chaosSpawn1.GameObject.transform;
				
				AudioManager.Instance.playSound( "map/teleporter/Unit_Appears", HBAudioType.SFX );
			    chaosSpawn1.IsActive = true;
			} );		
			
			DelayedTrigger.Execute( 0.75f, delegate {
				QueueDialogText( chaosSpawn1, StringTable.GetString("STORY.C01M08.MISSION_START3.CHAOS_SPAWN") );
				QueueDialogText( Trillian, StringTable.GetString("STORY.C01M08.MISSION_START4.TRILLIAN") );
				QueueDialogText( Floyd, StringTable.GetString("STORY.C01M08.MISSION_START5.FLOYD") );
				QueueDialogText( chaosSpawn1, StringTable.GetString("STORY.C01M08.MISSION_START6.CHAOS_SPAWN") );
				QueueDialogText( Enzo, StringTable.GetString("STORY.C01M08.MISSION_START7.ENZO") );
				QueueDialogText( Floyd, StringTable.GetString("STORY.C01M08.MISSION_START8.FLOYD") );
				DisplayDialog();
			} );
			break;
		
		case LevelStates.Startup3:
			DelayedTrigger.Execute( 0.25f, delegate {
				QueueDialogText( Archie, StringTable.GetString("STORY.C01M08.MISSION_START9.ARCHIE") );
				QueueDialogText( Trillian, StringTable.GetString("STORY.C01M08.MISSION_START10.TRILLIAN") );
				DisplayDialog();
			} );
			
			break;
		
		case LevelStates.DecayTurn3:
			DelayedTrigger.Execute( 0.25f, delegate {
				// Scorpia is moved to the nearest open cell from her stored cell (12,21) before
				// SpawnActor.
				Scorpia.CellPosition = MapManager.instance.NearestOpenCell( Scorpia, Scorpia.CellPosition );
				
				GameObject fx = Instantiate( _poofPrefab ) as GameObject;
				fx.transform.position = Scorpia.GameObject.transform.position;
				fx.transform.parent = Scorpia.GameObject.transform;
				
				AudioManager.Instance.playSound( "map/teleporter/Unit_Appears", HBAudioType.SFX );
				SpawnActor( Scorpia );
			} );
			
			DelayedTrigger.Execute( 0.75f, delegate {
				QueueDialogText( Scorpia, StringTable.GetString("STORY.C01M08.SCORPIA.SPAWNS.1.SCORPIA") );
				DisplayDialog();
			} );
			break;
		
		case LevelStates.MidDecayTurn3:
			// The state is cleared first so a later pan cannot spawn the third wave again.
			// fleshHorror11–15 and chaosSpawn2 are moved to open cells and each gets a puff, then
			// one sound plays for all and they spawn.
			levelState = LevelStates.None;
			
			if( !testing ) {
				fleshHorror11.CellPosition = MapManager.instance.NearestOpenCell( fleshHorror11, fleshHorror11.CellPosition );
				fleshHorror12.CellPosition = MapManager.instance.NearestOpenCell( fleshHorror12, fleshHorror12.CellPosition );
				fleshHorror13.CellPosition = MapManager.instance.NearestOpenCell( fleshHorror13, fleshHorror13.CellPosition );
				fleshHorror14.CellPosition = MapManager.instance.NearestOpenCell( fleshHorror14, fleshHorror14.CellPosition );
				fleshHorror15.CellPosition = MapManager.instance.NearestOpenCell( fleshHorror15, fleshHorror15.CellPosition );
				
				chaosSpawn2.CellPosition = MapManager.instance.NearestOpenCell( chaosSpawn2, chaosSpawn2.CellPosition );
				
				GameObject fx = Instantiate( _poofPrefab ) as GameObject;
				fx.transform.position = fleshHorror11.GameObject.transform.position;
				fx.transform.parent = fleshHorror11.GameObject.transform;
				
				GameObject fx2 = Instantiate( _poofPrefab ) as GameObject;
				fx2.transform.position = fleshHorror12.GameObject.transform.position;
				fx2.transform.parent = fleshHorror12.GameObject.transform;
				
				GameObject fx3 = Instantiate( _poofPrefab ) as GameObject;
				fx3.transform.position = fleshHorror13.GameObject.transform.position;
				fx3.transform.parent = fleshHorror13.GameObject.transform;
				
				GameObject fx4 = Instantiate( _poofPrefab ) as GameObject;
				fx4.transform.position = fleshHorror14.GameObject.transform.position;
				fx4.transform.parent = fleshHorror14.GameObject.transform;
				
				GameObject fx5 = Instantiate( _poofPrefab ) as GameObject;
				fx5.transform.position = fleshHorror15.GameObject.transform.position;
				fx5.transform.parent = fleshHorror15.GameObject.transform;
				
				GameObject fx6 = Instantiate( _poofPrefab ) as GameObject;
				fx6.transform.position = chaosSpawn2.GameObject.transform.position;
				fx6.transform.parent = chaosSpawn2.GameObject.transform;
			
				AudioManager.Instance.playSound( "map/teleporter/Unit_Appears", HBAudioType.SFX );
				SpawnActor( fleshHorror11 );
				SpawnActor( fleshHorror12 );
				SpawnActor( fleshHorror13 );
				SpawnActor( fleshHorror14 );
				SpawnActor( fleshHorror15 );
				
				SpawnActor( chaosSpawn2 );
			}
			
			// Cleared even in testing, when nothing spawned, so fleshHorror11's first move still
			// plays the third-wave dialog.
			thirdHorrorMove = false;
			
			break;
		
		
		case LevelStates.DecayTurn4:			
			// Runs without delay: the Minotaur appears and the state moves to MidDecayTurn4 before
			// his dialog opens, so the end of that dialog restores the camera saved on enemy turn
			// 4.
			PauseTurn();
			
			MinotaurChampion.CellPosition = MapManager.instance.NearestOpenCell( MinotaurChampion, MinotaurChampion.CellPosition );
			
			GameObject fx7 = Instantiate( _poofPrefab ) as GameObject;
			fx7.transform.position = MinotaurChampion.GameObject.transform.position;
			fx7.transform.parent = MinotaurChampion.GameObject.transform;
			
			AudioManager.Instance.playSound( "map/teleporter/Unit_Appears", HBAudioType.SFX );
			SpawnActor( MinotaurChampion );
			
			levelState = LevelStates.MidDecayTurn4;
			
			SetGoal( MinotaurChampion, new AIGoalGuard( town1, 5 ) );
						
			QueueDialogText( MinotaurChampion, StringTable.GetString("STORY.C01M08.MINOTAUR.SPAWNS.1.MINOTAUR") );
			DisplayDialog();
			
			break;
			
		case LevelStates.Gate01_up:
			// Player took town1: after 0.25 s gate1 is active and its mesh is shown; after 0.75 s
			// Archie speaks and the state becomes AllTownsCaptured if OnTownCaptured found all
			// four towns Highborn, else None. OnDialogQueueEmpty then either pans to the castle or
			// resumes the turn.
			DelayedTrigger.Execute( 0.25f, delegate {
				gate1.IsActive = true;
				gateModel1.GetComponent<MeshRenderer>().renderer.enabled = true;
				AudioManager.Instance.playSound( "poi/gate/Gate01", HBAudioType.SFX );
			} );
			
			DelayedTrigger.Execute( 0.75f, delegate {				
				QueueDialogText( Archie, StringTable.GetString("STORY.C01M08.TOWN01.CAPTURED.HIGHBORN1.ARCHIE") ); 
				DisplayDialog();
				
				if( allTownsCaptured ) {
					levelState = LevelStates.AllTownsCaptured;
				} else {
					levelState = LevelStates.None;
				}
			} );		
			break;
			
		case LevelStates.Gate02_up:
			// Same sequence as Gate01_up, for town2, gate2 and its mesh; the two cases below do
			// the same for gates 3 and 4.
			DelayedTrigger.Execute( 0.25f, delegate {
				gate2.IsActive = true;
				gateModel2.GetComponent<MeshRenderer>().renderer.enabled = true;
				AudioManager.Instance.playSound( "poi/gate/Gate01", HBAudioType.SFX );
			} );
			
			DelayedTrigger.Execute( 0.75f, delegate {				
				QueueDialogText( Archie, StringTable.GetString("STORY.C01M08.TOWN02.CAPTURED.HIGHBORN1.ARCHIE") ); 
				DisplayDialog();	
				
				if( allTownsCaptured ) {
					levelState = LevelStates.AllTownsCaptured;
				} else {
					levelState = LevelStates.None;
				}
			} );		
			break;
			
		case LevelStates.Gate03_up:
			DelayedTrigger.Execute( 0.25f, delegate {
				gate3.IsActive = true;
				gateModel3.GetComponent<MeshRenderer>().renderer.enabled = true;
				AudioManager.Instance.playSound( "poi/gate/Gate01", HBAudioType.SFX );
			} );
			
			DelayedTrigger.Execute( 0.75f, delegate {				
				QueueDialogText( Archie, StringTable.GetString("STORY.C01M08.TOWN03.CAPTURED.HIGHBORN1.ARCHIE") ); 
				DisplayDialog();	
				
				if( allTownsCaptured ) {
					levelState = LevelStates.AllTownsCaptured;
				} else {
					levelState = LevelStates.None;
				}
			} );		
			break;
			
		case LevelStates.Gate04_up:
			DelayedTrigger.Execute( 0.25f, delegate {
				gate4.IsActive = true;
				gateModel4.GetComponent<MeshRenderer>().renderer.enabled = true;
				AudioManager.Instance.playSound( "poi/gate/Gate01", HBAudioType.SFX );
			} );
			
			DelayedTrigger.Execute( 0.75f, delegate {				
				QueueDialogText( Archie, StringTable.GetString("STORY.C01M08.TOWN04.CAPTURED.HIGHBORN1.ARCHIE") ); 
				DisplayDialog();		
				
				if( allTownsCaptured ) {
					levelState = LevelStates.AllTownsCaptured;
				} else {
					levelState = LevelStates.None;
				}
			} );		
			break;
		
		case LevelStates.Gate01_down:
			// An enemy recapture already deactivated the gate and queued dialog in OnTownCaptured,
			// so the pan's end has nothing left to do.
			break;
		case LevelStates.Gate02_down:
			break;
		case LevelStates.Gate03_down:
			break;
		case LevelStates.Gate04_down:
			break;
			
		case LevelStates.AllTownsCaptured:
			// Reveals the castle at 0.25 s, places each wraith on an open cell at 0.5 s and 0.75
			// s, then opens the castle dialog at 1.25 s. The state is set to None at once, so the
			// end of that dialog only resumes the turn.
			DelayedTrigger.Execute( 0.25f, delegate {
				SpawnPOI( decayCastle );
			} );
			
			DelayedTrigger.Execute( 0.5f, delegate {
				wraith1.CellPosition = MapManager.instance.NearestOpenCell( wraith1, wraith1.CellPosition );
				
				GameObject fx = Instantiate( _poofPrefab ) as GameObject;
				fx.transform.position = wraith1.GameObject.transform.position;
				fx.transform.parent = wraith1.GameObject.transform;
				
				AudioManager.Instance.playSound( "map/teleporter/Unit_Appears", HBAudioType.SFX );
				
				SpawnActor( wraith1 );
			} );
			
			DelayedTrigger.Execute( 0.75f, delegate {
				wraith2.CellPosition = MapManager.instance.NearestOpenCell( wraith2, wraith2.CellPosition );
				
				GameObject fx = Instantiate( _poofPrefab ) as GameObject;
				fx.transform.position = wraith2.GameObject.transform.position;
				fx.transform.parent = wraith2.GameObject.transform;
				
				AudioManager.Instance.playSound( "map/teleporter/Unit_Appears", HBAudioType.SFX );
				
				SpawnActor( wraith2 );
			} );
			
			DelayedTrigger.Execute( 1.25f, delegate {
				QueueDialogText( Trillian, StringTable.GetString("STORY.C01M08.DECAY_CASTLE1.TRILLIAN") );
				QueueDialogText( StringTable.GetString("STORY.C01M08.NAME_WRAITH"), StringTable.GetString("STORY.C01M08.DECAY_CASTLE2.WRAITH"), wraith1 );
				QueueDialogText( Enzo, StringTable.GetString("STORY.C01M08.DECAY_CASTLE3.ENZO") );
				QueueDialogText( StringTable.GetString("STORY.C01M08.NAME_WRAITH"), StringTable.GetString("STORY.C01M08.DECAY_CASTLE4.WRAITH"), wraith1 );				
			
				DisplayDialog();
			} );
			
			levelState = LevelStates.None;
			break;
		
		default:
			break;
		}
	}
	
	/// <summary>
	/// The six-towers count is reset at every faction's turn start; the rest applies only to enemy
	/// turns, whose number schedules spawns before the respawn countdowns are ticked.
	/// </summary>
	protected override void OnTurnBegan( Constants.FactionType faction, int turn ) {
		base.OnTurnBegan( faction, turn );
		_sixTowersAchievement_towersCapturedThisTurn = 0;
		
		if( faction == EnemyFaction ) {
			switch( turn ) {
				//decay turn 1
				case 1:
					// Wave 1: each horror is moved to the nearest open cell from its stored
					// (12,14) and given a puff, then all five spawn after one shared sound.
					if( !testing ) {
						fleshHorror1.CellPosition = MapManager.instance.NearestOpenCell( fleshHorror1, fleshHorror1.CellPosition );
						fleshHorror2.CellPosition = MapManager.instance.NearestOpenCell( fleshHorror2, fleshHorror2.CellPosition );
						fleshHorror3.CellPosition = MapManager.instance.NearestOpenCell( fleshHorror3, fleshHorror3.CellPosition );
						fleshHorror4.CellPosition = MapManager.instance.NearestOpenCell( fleshHorror4, fleshHorror4.CellPosition );
						fleshHorror5.CellPosition = MapManager.instance.NearestOpenCell( fleshHorror5, fleshHorror5.CellPosition );
						
						GameObject fx = Instantiate( _poofPrefab ) as GameObject;
						fx.transform.position = fleshHorror1.GameObject.transform.position;
						fx.transform.parent = fleshHorror1.GameObject.transform;
						
						GameObject fx2 = Instantiate( _poofPrefab ) as GameObject;
						fx2.transform.position = fleshHorror2.GameObject.transform.position;
						fx2.transform.parent = fleshHorror2.GameObject.transform;
						
						GameObject fx3 = Instantiate( _poofPrefab ) as GameObject;
						fx3.transform.position = fleshHorror3.GameObject.transform.position;
						fx3.transform.parent = fleshHorror3.GameObject.transform;
						
						GameObject fx4 = Instantiate( _poofPrefab ) as GameObject;
						fx4.transform.position = fleshHorror4.GameObject.transform.position;
						fx4.transform.parent = fleshHorror4.GameObject.transform;
						
						GameObject fx5 = Instantiate( _poofPrefab ) as GameObject;
						fx5.transform.position = fleshHorror5.GameObject.transform.position;
						fx5.transform.parent = fleshHorror5.GameObject.transform;
					
						AudioManager.Instance.playSound( "map/teleporter/Unit_Appears", HBAudioType.SFX );
						SpawnActor( fleshHorror1 );
						SpawnActor( fleshHorror2 );
						SpawnActor( fleshHorror3 );
						SpawnActor( fleshHorror4 );
						SpawnActor( fleshHorror5 );
					}
					
					// Cleared even in testing, when no horror has spawned.
					firstHorrorMove = false;
				break;
				
				//decay turn 2
				case 2:
					if( !testing ) {
						fleshHorror6.CellPosition = MapManager.instance.NearestOpenCell( fleshHorror6, fleshHorror6.CellPosition );
						fleshHorror7.CellPosition = MapManager.instance.NearestOpenCell( fleshHorror7, fleshHorror7.CellPosition );
						fleshHorror8.CellPosition = MapManager.instance.NearestOpenCell( fleshHorror8, fleshHorror8.CellPosition );
						fleshHorror9.CellPosition = MapManager.instance.NearestOpenCell( fleshHorror9, fleshHorror9.CellPosition );
						fleshHorror10.CellPosition = MapManager.instance.NearestOpenCell( fleshHorror10, fleshHorror10.CellPosition );
						
						GameObject fxa = Instantiate( _poofPrefab ) as GameObject;
						fxa.transform.position = fleshHorror6.GameObject.transform.position;
						fxa.transform.parent = fleshHorror6.GameObject.transform;
						
						GameObject fx2a = Instantiate( _poofPrefab ) as GameObject;
						fx2a.transform.position = fleshHorror7.GameObject.transform.position;
						fx2a.transform.parent = fleshHorror7.GameObject.transform;
						
						GameObject fx3a = Instantiate( _poofPrefab ) as GameObject;
						fx3a.transform.position = fleshHorror8.GameObject.transform.position;
						fx3a.transform.parent = fleshHorror8.GameObject.transform;
						
						GameObject fx4a = Instantiate( _poofPrefab ) as GameObject;
						fx4a.transform.position = fleshHorror9.GameObject.transform.position;
						fx4a.transform.parent = fleshHorror9.GameObject.transform;
						
						GameObject fx5a = Instantiate( _poofPrefab ) as GameObject;
						fx5a.transform.position = fleshHorror10.GameObject.transform.position;
						fx5a.transform.parent = fleshHorror10.GameObject.transform;
					
						AudioManager.Instance.playSound( "map/teleporter/Unit_Appears", HBAudioType.SFX );
						SpawnActor( fleshHorror6 );
						SpawnActor( fleshHorror7 );
						SpawnActor( fleshHorror8 );
						SpawnActor( fleshHorror9 );
						SpawnActor( fleshHorror10 );
					}
					
					secondHorrorMove = false;
				break;
				
				//decay turn 3
				case 3:
					// Turn 3 only starts the Scorpia beat; OnCameraPanFinished and
					// OnDialogQueueEmpty carry it on from DecayTurn3.
					PauseTurn();
					PanZoomToActor( Scorpia );
					
					levelState = LevelStates.DecayTurn3;					
				break;
				
				case 4:
					// The camera is saved before panning so MidDecayTurn4 can put it back.
					SaveCameraPosition();
					
					PauseTurn();
					levelState = LevelStates.DecayTurn4;
					PanZoomToActor( MinotaurChampion );
				break;
				
				case 6:
					// Turns 6 and 12 spawn chaos spawns without a pause or dialog.
					if( !testing ) {
						chaosSpawn3.CellPosition = MapManager.instance.NearestOpenCell( chaosSpawn3, chaosSpawn3.CellPosition );
						chaosSpawn4.CellPosition = MapManager.instance.NearestOpenCell( chaosSpawn4, chaosSpawn4.CellPosition );
						
						GameObject fx = Instantiate( _poofPrefab ) as GameObject;
						fx.transform.position = chaosSpawn3.GameObject.transform.position;
						fx.transform.parent = chaosSpawn3.GameObject.transform;
						
						GameObject fx1 = Instantiate( _poofPrefab ) as GameObject;
						fx1.transform.position = chaosSpawn4.GameObject.transform.position;
						fx1.transform.parent = chaosSpawn4.GameObject.transform;
					
						AudioManager.Instance.playSound( "map/teleporter/Unit_Appears", HBAudioType.SFX );
						SpawnActor( chaosSpawn3 );
						SpawnActor( chaosSpawn4 );
					}
				break;
				
				case 12:
					if( !testing ) {
						chaosSpawn5.CellPosition = MapManager.instance.NearestOpenCell( chaosSpawn5, chaosSpawn5.CellPosition );
						
						GameObject fx = Instantiate( _poofPrefab ) as GameObject;
						fx.transform.position = chaosSpawn5.GameObject.transform.position;
						fx.transform.parent = chaosSpawn5.GameObject.transform;
						
						AudioManager.Instance.playSound( "map/teleporter/Unit_Appears", HBAudioType.SFX );
						SpawnActor( chaosSpawn5 );
					}
				break;
				
				default:
				break;
			}
			
			// Runs after the scheduled spawns at every enemy turn start. A dead controller loses
			// one turn of delay; at zero it respawns if decayCastle still belongs to Decay.
			foreach( HorrorController hc in horrors ) {
				if( hc.isDead ) {
					hc.respawnTurnsRemaining -= 1;
					
					if( hc.respawnTurnsRemaining == 0 ) {
						if( decayCastle.FactionType != Constants.FactionType.Decay ) return;
						
						hc.Respawn();
					}
				}
			}
		}
	}

	protected override void OnTurnEnded( Constants.FactionType faction, int turn ) {
	}
	
	protected override void OnTownCaptured( Structure town, Constants.FactionType oldFaction, Constants.FactionType newFaction ) {
		// Number of towns held by Highborn when this runs; CreatePOIs adds exactly four towns, so
		// 4 means all of them. The delayed pans below read this captured value.
		int townsCapturedCount = this.mapManager.POIs.CountOf( Constants.PoiType.Town, Constants.FactionType.Highborn );
		if( town == town1 ) {
			if( newFaction == PlayerFaction ) {
				PauseTurn();
				levelState = LevelStates.Gate01_up;
				
				DelayedTrigger.Execute( 0.5f, delegate {
					// Skipped on the capture that makes four, which leads on to the castle pan.
					if (townsCapturedCount != 4)
						SaveCameraPosition();
					PanZoomToPOI( gate1 );
				} );
			} else if( newFaction == EnemyFaction ) {
				// Decay recapture: the pan, Archie's line and the gate's deactivation all start in
				// this call, and the sound plays at once rather than after the pan.
				PauseTurn();
				levelState = LevelStates.Gate01_down;
				PanZoomToPOI( gate1 );
				
				QueueDialogText( Archie, StringTable.GetString("STORY.C01M08.TOWN01.CAPTURED.DECAY1.ARCHIE") );
				DisplayDialog();
				
				gate1.IsActive = false;
				gateModel1.GetComponent<MeshRenderer>().renderer.enabled = false;
				AudioManager.Instance.playSound( "poi/gate/Gate01", HBAudioType.SFX );
			}
		}
		
		
		if( town == town2 ) {
			if( newFaction == PlayerFaction ) {
				PauseTurn();
				levelState = LevelStates.Gate02_up;

				DelayedTrigger.Execute( 0.5f, delegate {
					if (townsCapturedCount != 4)
						SaveCameraPosition();
					PanZoomToPOI( gate2 );
				} );
			} else if( newFaction == EnemyFaction ) {
				PauseTurn();
				levelState = LevelStates.Gate02_down;
				PanZoomToPOI( gate2 );
				
				QueueDialogText( Archie, StringTable.GetString("STORY.C01M08.TOWN02.CAPTURED.DECAY1.ARCHIE") );
				DisplayDialog();
				
				gate2.IsActive = false;
				gateModel2.GetComponent<MeshRenderer>().renderer.enabled = false;
				AudioManager.Instance.playSound( "poi/gate/Gate01", HBAudioType.SFX );
			}
		}
		
		
		if( town == town3 ) {
			if( newFaction == PlayerFaction ) {
				PauseTurn();
				levelState = LevelStates.Gate03_up;

				DelayedTrigger.Execute( 0.5f, delegate {
					if (townsCapturedCount != 4)
						SaveCameraPosition();
					PanZoomToPOI( gate3 );
				} );
			} else if( newFaction == EnemyFaction ) {
				PauseTurn();
				levelState = LevelStates.Gate03_down;
				PanZoomToPOI( gate3 );
				
				QueueDialogText( Archie, StringTable.GetString("STORY.C01M08.TOWN03.CAPTURED.DECAY1.ARCHIE") );
				DisplayDialog();
				
				gate3.IsActive = false;
				gateModel3.GetComponent<MeshRenderer>().renderer.enabled = false;
				AudioManager.Instance.playSound( "poi/gate/Gate01", HBAudioType.SFX );
			}
		}
		
		
		if( town == town4 ) {
			if( newFaction == PlayerFaction ) {
				PauseTurn();
				levelState = LevelStates.Gate04_up;

				DelayedTrigger.Execute( 0.5f, delegate {
					if (townsCapturedCount != 4)
						SaveCameraPosition();
					PanZoomToPOI( gate4 );
				} );
			} else if( newFaction == EnemyFaction ) {
				PauseTurn();
				levelState = LevelStates.Gate04_down;
				PanZoomToPOI( gate4 );
				
				QueueDialogText( Archie, StringTable.GetString("STORY.C01M08.TOWN04.CAPTURED.DECAY1.ARCHIE") );
				DisplayDialog();
				
				gate4.IsActive = false;
				gateModel4.GetComponent<MeshRenderer>().renderer.enabled = false;
				AudioManager.Instance.playSound( "poi/gate/Gate01", HBAudioType.SFX );
			}
		}
		
		// Set before this method returns, so it is current when the Gate up callbacks read it 0.5
		// s, one pan and 0.75 s later; a Decay recapture sets it back to false.
		if( townsCapturedCount == 4 ) {
			allTownsCaptured = true;
		} else {
			allTownsCaptured = false;
		}
	}
	
	/// <summary>
	/// Set once Floyd has left so the exit beat cannot repeat; saved with the game.
	/// </summary>
	private bool FloydOut = false;
	
	private bool allTownsCaptured = false;
	
	/// <summary>
	/// Towers Highborn has captured since the last turn start of any faction; reset in OnTurnBegan
	/// and saved, so a reload within a turn keeps the count.
	/// </summary>
	private int _sixTowersAchievement_towersCapturedThisTurn = 0;
	
	protected override void OnStructureCaptured( Structure structure, Constants.FactionType oldFaction, Constants.FactionType newFaction) {
		base.OnStructureCaptured( structure, oldFaction, newFaction );
		
		// Tower captures of either type by Highborn are counted. The achievement unlocks when the
		// count reaches exactly 6, so a seventh capture in the same turn does not unlock it again;
		// outside testing the map has ten Decay towers.
		if( newFaction == Constants.FactionType.Highborn ) {
			if( structure.Type == Constants.PoiType.Tower || structure.Type == Constants.PoiType.Tower_night ) {
				_sixTowersAchievement_towersCapturedThisTurn++;
				Logger.LogMessage( "THE_SIX_TOWERS - Towers captured this turn: " + _sixTowersAchievement_towersCapturedThisTurn, Logger.LogType.Achievements );				
				
				if( _sixTowersAchievement_towersCapturedThisTurn == 6 ) {
					PlayerServices.Instance.UnlockAchievment("CHEEVO_THE_SIX_TOWERS");
				}
			}
		}
		
		if( structure == decayCastle ) {
			// Capturing the Decay castle wins: the turn is paused, missionState is set and the
			// closing dialog is queued, and OnDialogQueueEmpty ends the mission as won when that
			// dialog runs out.
			PauseTurn();
			missionState = MissionStates.Won;
			
			AudioManager.Instance.playSound( "music/game/victory/music_game_victory_01", HBAudioType.Music );
			
			QueueDialogText( Archie, StringTable.GetString("STORY.C01M08.DECAY_CASTLE_CAPTURED1.ARCHIE") );
			QueueDialogText( Floyd, StringTable.GetString("STORY.C01M08.DECAY_CASTLE_CAPTURED2.FLOYD") );
			QueueDialogText( Trillian, StringTable.GetString("STORY.C01M08.DECAY_CASTLE_CAPTURED3.TRILLIAN") );
			QueueDialogText( Floyd, StringTable.GetString("STORY.C01M08.DECAY_CASTLE_CAPTURED4.FLOYD") );
			QueueDialogText( Enzo, StringTable.GetString("STORY.C01M08.DECAY_CASTLE_CAPTURED5.ENZO") );
			QueueDialogText( "STORY.C01M02.NAME_GORGON3", "STORY.C01M08.DECAY_CASTLE_CAPTURED6.JESSICA", Constants.FactionType.Decay, "UI/DialogPortraits/C_Gorgon_02x512", false );
			QueueDialogText( Trillian, StringTable.GetString("STORY.C01M08.DECAY_CASTLE_CAPTURED7.TRILLIAN") );
			QueueDialogText( "LEVEL.NAME.COMING_SOON_Chapter2", "LEVEL.NAME.COMING_SOON_Chapter2.BLURB", Constants.FactionType.Decay, "UI/DialogPortraits/c_imp_01_x512", false );
			
			QueueDialogText( string.Empty, string.Empty, Constants.FactionType.None, "UI/DialogPortraits/chapter2_teaser_popup", false);
			
			DisplayDialog();
		}
		
		if( structure == highbornCastle ) {
			QueueDialogText( Archie, StringTable.GetString(string.Empty) );
			DisplayDialog();
		}
	}
	
	protected override void OnActorMoved( Actor actor, Map.Cell cell ) {
		// Moves reported while Loading is set skip the base handler and every check below.
		if( Loading ) return;
		
		base.OnActorMoved( actor, cell );
		int distanceToDecay = Distance( cell, decayCastle );

		// Floyd leaves on his first move that ends within distance 2 of the castle: he is
		// deactivated, FloydOut blocks a repeat, and FloydLeaves makes the end of his line resume
		// the turn.
		if (actor == Floyd && distanceToDecay < 2 && !FloydOut) {
			PauseTurn();
			
			Floyd.IsActive = false;
			FloydOut = true;
			levelState = LevelStates.FloydLeaves;
			
			QueueDialogText( Floyd, StringTable.GetString( "STORY.C01M08.LICH.LEAVES.MAP.1.LICH" ) );
		    
			DisplayDialog();
		}
		
		// The lead horrors 1, 6 and 11 each start their group's dialog on their first move after
		// the group spawns; setting the flag back to true keeps it to once.
		if( actor == fleshHorror1 && !firstHorrorMove ) {
			firstHorrorMove = true;
			PauseTurn();
			levelState = LevelStates.FirstHorrorSpawn;
			
			QueueDialogText( Enzo, StringTable.GetString("STORY.C01M08.FIRST_SPAWN1.ENZO") );
		    QueueDialogText( Archie, StringTable.GetString("STORY.C01M08.FIRST_SPAWN2.TRILLIAN") );
			QueueDialogText( Trillian, StringTable.GetString("STORY.C01M08.FIRST_SPAWN3.ARCHIE") );
			DisplayDialog();
		}
		
		if( actor == fleshHorror6 && !secondHorrorMove ) {
			secondHorrorMove = true;
			PauseTurn();
			levelState = LevelStates.SecondHorrorSpawn;
			
			
			QueueDialogText( Trillian, StringTable.GetString("STORY.C01M08.SECOND_SPAWN1.TRILLIAN") );
			QueueDialogText( Enzo, StringTable.GetString("STORY.C01M08.SECOND_SPAWN2.ENZO") );
			QueueDialogText( Trillian, StringTable.GetString("STORY.C01M08.SECOND_SPAWN3.TRILLIAN") );
			QueueDialogText( Enzo, StringTable.GetString("STORY.C01M08.SECOND_SPAWN4.ENZO") );
			QueueDialogText( Archie, StringTable.GetString("STORY.C01M08.SECOND_SPAWN5.ARCHIE") );

			DisplayDialog();
		}
		
		if( actor == fleshHorror11 && !thirdHorrorMove ) {
			thirdHorrorMove = true;
			PauseTurn();
			levelState = LevelStates.ThirdHorrorSpawn;
			
			QueueDialogText( Enzo, StringTable.GetString("STORY.C01M08.THIRD_SPAWN1.ENZO") );
		    QueueDialogText( Trillian, StringTable.GetString("STORY.C01M08.THIRD_SPAWN2.TRILLIAN") );
			DisplayDialog();
		}
		
	}
	
	protected override void OnActorDied( Actor actor, Actor attacker) {
		// Losing any one of the three heroes loses the mission. The state and loss music are set
		// at once, and MissionOver runs when the hero's last line has been shown.
		base.OnActorDied( actor, attacker );
		
		if( actor == Archie ) {
			PauseTurn();
			missionState = MissionStates.Lost;
			
			AudioManager.Instance.playSound( "music/game/loss/music_game_loss_01", HBAudioType.Music );
			
			levelState = LevelStates.MissionLost;
	
			QueueDialogText( Archie, StringTable.GetString( "STORY.C01M08.ARCHIE.KILLED1.ARCHIE" ) );			
			DisplayDialog();
		}
		
		if( actor == Enzo ) {
			PauseTurn();
			missionState = MissionStates.Lost;
			
			AudioManager.Instance.playSound( "music/game/loss/music_game_loss_01", HBAudioType.Music );
			
			levelState = LevelStates.MissionLost;
	
			QueueDialogText( Enzo, StringTable.GetString( "STORY.C01M08.ENZO.KILLED.1.ENZO" ) );			
			DisplayDialog();
		}
		
		if( actor == Trillian ) {
			PauseTurn();
			missionState = MissionStates.Lost;
			
			AudioManager.Instance.playSound( "music/game/loss/music_game_loss_01", HBAudioType.Music );
			
			levelState = LevelStates.MissionLost;
	
			QueueDialogText( Trillian, StringTable.GetString( "STORY.C01M08.TRILLIAN.KILLED.1.TRILLIAN" ) );			
			DisplayDialog();
		}
	}
	
	protected override void CreateUnits ()
	{
		// Decay units added with a false flag here are the ones the story brings in later, by
		// SpawnActor or, for chaosSpawn1, by setting IsActive; Floyd, the heroes and the Highborn
		// army are added with true.
		Floyd = Hero.CreateInstance( Constants.UnitType.Lich );   
		AddActor( Floyd, Constants.FactionType.Decay, 13, 14, true );
		Floyd.Name = StringTable.GetString("NAME.LICH2");

		MinotaurChampion = Actor.CreateInstance( Constants.UnitType.MinotaurChampion );
		AddActor( MinotaurChampion, Constants.FactionType.Decay, 11, 21, false );
		MinotaurChampion.Tag = "MinotaurChampion";
		
		Scorpia = Hero.CreateInstance( Constants.UnitType.GorgonElderScorpia );
		AddActor( Scorpia, Constants.FactionType.Decay, 12, 21, false );
		
		// chaosSpawn1 sits at (11,14); chaosSpawn2–5 and all fifteen horrors share (12,14) and are
		// moved to an open cell from it just before they spawn.
		chaosSpawn1 = Hero.CreateInstance( Constants.UnitType.ChaosSpawn );   
		AddActor( chaosSpawn1, Constants.FactionType.Decay, 11, 14, false );
		chaosSpawn1.Tag = "chaosSpawn1";
		
		chaosSpawn2 = Hero.CreateInstance( Constants.UnitType.ChaosSpawn );   
		AddActor( chaosSpawn2, Constants.FactionType.Decay, 12, 14, false );
		chaosSpawn2.Tag = "chaosSpawn2";
		
		chaosSpawn3 = Hero.CreateInstance( Constants.UnitType.ChaosSpawn );   
		AddActor( chaosSpawn3, Constants.FactionType.Decay, 12, 14, false );
		chaosSpawn3.Tag = "chaosSpawn3";
		
		chaosSpawn4 = Hero.CreateInstance( Constants.UnitType.ChaosSpawn );   
		AddActor( chaosSpawn4, Constants.FactionType.Decay, 12, 14, false );
		chaosSpawn4.Tag = "chaosSpawn4";
		
		chaosSpawn5 = Hero.CreateInstance( Constants.UnitType.ChaosSpawn );   
		AddActor( chaosSpawn5, Constants.FactionType.Decay, 12, 14, false );
		chaosSpawn5.Tag = "chaosSpawn5";
		
		fleshHorror1 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
		AddActor( fleshHorror1, Constants.FactionType.Decay, 12, 14, false );
		fleshHorror1.Tag = "fleshHorror1";
		
		fleshHorror2 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
		AddActor( fleshHorror2, Constants.FactionType.Decay, 12, 14, false );
		fleshHorror2.Tag = "fleshHorror2";
		
		fleshHorror3 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
		AddActor( fleshHorror3, Constants.FactionType.Decay, 12, 14, false );
		fleshHorror3.Tag = "fleshHorror3";
		
		fleshHorror4 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
		AddActor( fleshHorror4, Constants.FactionType.Decay, 12, 14, false );
		fleshHorror4.Tag = "fleshHorror4";
		
		fleshHorror5 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
		AddActor( fleshHorror5, Constants.FactionType.Decay, 12, 14, false );
		fleshHorror5.Tag = "fleshHorror5";
		
		fleshHorror6 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
		AddActor( fleshHorror6, Constants.FactionType.Decay, 12, 14, false );
		fleshHorror6.Tag = "fleshHorror6";
		
		fleshHorror7 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
		AddActor( fleshHorror7, Constants.FactionType.Decay, 12, 14, false );
		fleshHorror7.Tag = "fleshHorror7";
		
		fleshHorror8 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
		AddActor( fleshHorror8, Constants.FactionType.Decay, 12, 14, false );
		fleshHorror8.Tag = "fleshHorror8";
		
		fleshHorror9 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
		AddActor( fleshHorror9, Constants.FactionType.Decay, 12, 14, false );
		fleshHorror9.Tag = "fleshHorror9";
		
		fleshHorror10 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
		AddActor( fleshHorror10, Constants.FactionType.Decay, 12, 14, false );
		fleshHorror10.Tag = "fleshHorror10";
		
		fleshHorror11 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
		AddActor( fleshHorror11, Constants.FactionType.Decay, 12, 14, false );
		fleshHorror11.Tag = "fleshHorror11";
		
		fleshHorror12 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
		AddActor( fleshHorror12, Constants.FactionType.Decay, 12, 14, false );
		fleshHorror12.Tag = "fleshHorror12";
		
		fleshHorror13 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
		AddActor( fleshHorror13, Constants.FactionType.Decay, 12, 14, false );
		fleshHorror13.Tag = "fleshHorror13";
		
		fleshHorror14 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
		AddActor( fleshHorror14, Constants.FactionType.Decay, 12, 14, false );
		fleshHorror14.Tag = "fleshHorror14";
		
		fleshHorror15 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
		AddActor( fleshHorror15, Constants.FactionType.Decay, 12, 14, false );
		fleshHorror15.Tag = "fleshHorror15";
		
		
		// The wraiths start at (11,21) and (12,21), beside the castle at (12,22), on the same
		// cells as MinotaurChampion and Scorpia.
		wraith1 = Actor.CreateInstance( Constants.UnitType.Wraith );   
		AddActor( wraith1, Constants.FactionType.Decay, 11, 21, false );
		wraith1.Tag = "wraith1";
		
		wraith2 = Actor.CreateInstance( Constants.UnitType.Wraith );   
		AddActor( wraith2, Constants.FactionType.Decay, 12, 21, false );
		wraith2.Tag = "wraith2";
		
		
		Archie = Hero.CreateInstance( Constants.UnitType.Paladin );
		AddActor( Archie, Constants.FactionType.Highborn, 7, 4, true );
		Archie.Rotation = 45.0f;
		
		Enzo = Hero.CreateInstance( Constants.UnitType.Mage );
		AddActor( Enzo, Constants.FactionType.Highborn, 7, 3, true );
		Enzo.Rotation = 45.0f;
		
		Trillian = Hero.CreateInstance( Constants.UnitType.Rogue );
		AddActor( Trillian, Constants.FactionType.Highborn, 17, 4, true );
		Trillian.Rotation = -45.0f;
		
		//highborn units
		Actor unit = Actor.CreateInstance( Constants.UnitType.Archer );
		AddActor( unit, Constants.FactionType.Highborn, 6, 5, true );
		unit.Tag = "archer1";
		unit.Rotation = 45.0f;
		
		unit = Actor.CreateInstance( Constants.UnitType.Catapult );
		AddActor( unit, Constants.FactionType.Highborn, 9, 6, true );
		unit.Tag = "catapult1";
		unit.Rotation = 45.0f;
		
		unit = Actor.CreateInstance( Constants.UnitType.Dwarf );
		AddActor( unit, Constants.FactionType.Highborn, 8, 6, true );
		unit.Tag = "dwarf1";
		unit.Rotation = 45.0f;
		
		unit = Actor.CreateInstance( Constants.UnitType.Dwarf );
		AddActor( unit, Constants.FactionType.Highborn, 8, 5, true );
		unit.Tag = "dwarf2";
		unit.Rotation = 45.0f;
		
		unit = Actor.CreateInstance( Constants.UnitType.Knight );
		AddActor( unit, Constants.FactionType.Highborn, 7, 5, true );
		unit.Tag = "knight1";
		unit.Rotation = 45.0f;
		
		unit = Actor.CreateInstance( Constants.UnitType.Knight );
		AddActor( unit, Constants.FactionType.Highborn, 7, 6, true );
		unit.Tag = "knight2";
		unit.Rotation = 45.0f;
		
		unit = Actor.CreateInstance( Constants.UnitType.Sorceress );
		AddActor( unit, Constants.FactionType.Highborn, 8, 4, true );
		unit.Tag = "sorceress1";
		unit.Rotation = 45.0f;
		
		unit = Actor.CreateInstance( Constants.UnitType.Tesla );
		AddActor( unit, Constants.FactionType.Highborn, 8, 7, true );
		unit.Tag = "tesla1";
		unit.Rotation = 45.0f;
		
		unit = Actor.CreateInstance( Constants.UnitType.WarMachine );
		AddActor( unit, Constants.FactionType.Highborn, 16, 4, true );
		unit.Tag = "warMachine1";
		unit.Rotation = -45.0f;
		
		unit = Actor.CreateInstance( Constants.UnitType.WarMachine );
		AddActor( unit, Constants.FactionType.Highborn, 16, 5, true );
		unit.Tag = "warMachine2";
		unit.Rotation = -45.0f;
		
		// Testing adds one extra Highborn war machine per warMachines entry, five in all, with
		// damage 250–550, tagged testWarMachine1 to testWarMachine5.
		if( testing ) {
			int warMachineCount = 1;
			foreach( Vector2 warMachineCoords in warMachines ) {
				Actor warMachine = Actor.CreateInstance( Constants.UnitType.WarMachine );
				warMachine.MinDamage = 250;
				warMachine.MaxDamage = 550;
				AddActor( warMachine, Constants.FactionType.Highborn, (int)warMachineCoords.x, (int)warMachineCoords.y, true );
				warMachine.Tag = "testWarMachine" + warMachineCount++;
			}
		}
		
		if( testing ) {
			int warMachineCount = 1;
			foreach( Vector2 warMachineCoords in enemyWarMachines ) {
				Actor warMachine = Actor.CreateInstance( Constants.UnitType.WarMachine );
				warMachine.MinDamage = 1000;
				warMachine.MaxDamage = 1000;
				AddActor( warMachine, Constants.FactionType.Decay, (int)warMachineCoords.x, (int)warMachineCoords.y, true );
				warMachine.Tag = "testEnemyWarMachine" + warMachineCount++;
				SetGoal( warMachine, new AIGoalAttack( town1 ) );
			}
		}
	}

	protected override void CreatePOIs ()
	{
		// The Decay castle starts unspawned at (12,22) until all towns fall. Outside testing, ten
		// Decay towers each spawn a unit; towns, gates, the Highborn castle and keep, four
		// monasteries and four monoliths follow in every mode.
		decayCastle = (Structure)Structure.CreateInstance (Constants.PoiType.EvilCastle);
		AddPOI (decayCastle, Constants.FactionType.Decay, 12, 22, false);	
		
		if( !testing ) {
			Structure tower = (Structure)Structure.CreateInstance( Constants.PoiType.Tower );
			AddPOI( tower, Constants.FactionType.Decay, 8, 12, true );
			tower.SpawnUnit();
			tower.Rotation = -45.0f;
			
			tower = (Structure)Structure.CreateInstance( Constants.PoiType.Tower );
			AddPOI( tower, Constants.FactionType.Decay, 16, 12, true );
			tower.SpawnUnit();
			tower.Rotation = 45.0f;
			
			tower = (Structure)Structure.CreateInstance( Constants.PoiType.Tower );
			AddPOI( tower, Constants.FactionType.Decay, 2, 22, true );
			tower.SpawnUnit();
			tower.Rotation = -75.0f;
			
			tower = (Structure)Structure.CreateInstance( Constants.PoiType.Tower );
			AddPOI( tower, Constants.FactionType.Decay, 5, 20, true );
			tower.SpawnUnit();
			tower.Rotation = -25.0f;
			
			tower = (Structure)Structure.CreateInstance( Constants.PoiType.Tower );
			AddPOI( tower, Constants.FactionType.Decay, 22, 22, true );
			tower.SpawnUnit();
			tower.Rotation = 75.0f;
			
			tower = (Structure)Structure.CreateInstance( Constants.PoiType.Tower );
			AddPOI( tower, Constants.FactionType.Decay, 19, 20, true );
			tower.Rotation = 40.0f;
			tower.SpawnUnit();
			
			tower = (Structure)Structure.CreateInstance( Constants.PoiType.Tower );
			AddPOI( tower, Constants.FactionType.Decay, 2, 8, true );
			tower.SpawnUnit();
			tower.Rotation = -20.0f;
			
			tower = (Structure)Structure.CreateInstance( Constants.PoiType.Tower );
			AddPOI( tower, Constants.FactionType.Decay, 0, 5, true );
			tower.Rotation = -90.0f;
			tower.SpawnUnit();
			
			tower = (Structure)Structure.CreateInstance( Constants.PoiType.Tower );
			AddPOI( tower, Constants.FactionType.Decay, 22, 8, true );
			tower.SpawnUnit();
			tower.Rotation = 20.0f;
			
			tower = (Structure)Structure.CreateInstance( Constants.PoiType.Tower );
			AddPOI( tower, Constants.FactionType.Decay, 23, 5, true );
			tower.SpawnUnit();
			tower.Rotation = 90.0f;
		}
		
		
		town1 = (Structure)Structure.CreateInstance( Constants.PoiType.Town );
		AddPOI( town1, Constants.FactionType.Decay, 3, 21, true );
		
		town2 = (Structure)Structure.CreateInstance( Constants.PoiType.Town );
		AddPOI( town2, Constants.FactionType.Decay, 20, 21, true );

		town3 = (Structure)Structure.CreateInstance( Constants.PoiType.Town );
		AddPOI( town3, Constants.FactionType.Decay, 0, 7, true );
		town3.Rotation = -35.0f;
		
		town4 = (Structure)Structure.CreateInstance( Constants.PoiType.Town );
		AddPOI( town4, Constants.FactionType.Decay, 23, 7, true );
		town4.Rotation = 35.0f;


		
		// Gates are added with no faction and inactive; player town captures activate them.
		gate1 = (Blocker)Blocker.CreateInstance( Constants.PoiType.Blocker );
		AddPOI( gate1, Constants.FactionType.None, 8, 17, false );
		
		gate2 = (Blocker)Blocker.CreateInstance( Constants.PoiType.Blocker );
		AddPOI( gate2, Constants.FactionType.None, 15, 17, false );
		
		gate3 = (Blocker)Blocker.CreateInstance( Constants.PoiType.Blocker );
		AddPOI( gate3, Constants.FactionType.None, 10, 10, false );
		
		gate4 = (Blocker)Blocker.CreateInstance( Constants.PoiType.Blocker );
		AddPOI( gate4, Constants.FactionType.None, 14, 10, false );

		highbornCastle = (Structure)Structure.CreateInstance( Constants.PoiType.Castle );
		AddPOI( highbornCastle, Constants.FactionType.Highborn, 12, 2, true );

		PointOfInterest poi = Structure.CreateInstance( Constants.PoiType.Keep );
		AddPOI( poi, Constants.FactionType.Highborn, 12, 6, true );
		// The keep's SpawnUnit result is kept in militia and turned with the keep.
		militia = ((Structure)poi).SpawnUnit();
		militia.Rotation = 45.0f;
		poi.Rotation = 45.0f;
		
		poi = Structure.CreateInstance( Constants.PoiType.Monastery );
		AddPOI( poi, Constants.FactionType.Neutral, 6, 23, true );
		
		poi = Structure.CreateInstance( Constants.PoiType.Monastery );
		AddPOI( poi, Constants.FactionType.Neutral, 17, 23, true );
		
		poi = Structure.CreateInstance( Constants.PoiType.Monastery );
		AddPOI( poi, Constants.FactionType.Neutral, 2, 1, true );
		poi.Rotation = -45.0f;
		
		poi = Structure.CreateInstance( Constants.PoiType.Monastery );
		AddPOI( poi, Constants.FactionType.Neutral, 21, 1, true );
		poi.Rotation = 45.0f;
		
		// Neutral monoliths, each created for one spell type.
		Monolith monolith = (Monolith)Monolith.CreateInstance( SpellType.Lightning );
		AddPOI( monolith, Constants.FactionType.Neutral, 6, 4, true );
		monolith.Rotation = -40.0f;
		
		monolith = (Monolith)Monolith.CreateInstance( SpellType.MeteorStrike );
		AddPOI( monolith, Constants.FactionType.Neutral, 18, 4, true );
		monolith.Rotation = 40.0f;
		
		monolith = (Monolith)Monolith.CreateInstance( SpellType.PhysicalBoost );
		AddPOI( monolith, Constants.FactionType.Neutral, 3, 15, true );
		monolith.Rotation = -30.0f;
		
		monolith = (Monolith)Monolith.CreateInstance( SpellType.MagicalBoost );
		AddPOI( monolith, Constants.FactionType.Neutral, 20, 15, true );
		monolith.Rotation = 25.0f;
		
	}

	protected override void SetAIGoals ()
	{
	}
	
	public override bool Deserialize( Dictionary< string, object > dict ) {
        // Restores the mission fields after the base state. Keys must match Serialize; a missing
        // key or bad value is caught, logged and makes this return false, though the base state
        // and any fields read before the failure stay applied.
        base.Deserialize( dict );

        try {
			FloydOut = System.Convert.ToBoolean( dict[ "FloydOut" ] );
			firstHorrorMove = System.Convert.ToBoolean( dict["firstHorrorMove"] );
			secondHorrorMove = System.Convert.ToBoolean( dict["secondHorrorMove"] );
			thirdHorrorMove = System.Convert.ToBoolean( dict["thirdHorrorMove"] );
			_sixTowersAchievement_towersCapturedThisTurn = System.Convert.ToInt32(dict["sixTowers_towersCapturedThisTurn"]);
			
			// levelState must come back as the member name string: if the stored value is not a
			// string, the as cast gives null and Enum.Parse throws, which the catch turns into a
			// false return.
			string levelStateString = dict[ "levelState" ] as string;
			levelState = (LevelStates)Enum.Parse( typeof(LevelStates), levelStateString );
			
			allTownsCaptured = System.Convert.ToBoolean( dict[ "allTownsCaptured" ] );
        } catch( Exception e ) {
            Logger.LogMessage( "An error occurred deserializing " + Name + ": " + e.Message, Logger.LogType.Warning );
            return false;
        }
		
		// Gate mesh visibility is not stored; it is rebuilt from each gate's IsActive once the
		// frame ends.
		StartCoroutine( PostLoad() );

		return true;
	}
	
	/// <summary>
	/// Each gate mesh's renderer mirrors its Blocker's IsActive, matching what OnTownCaptured and
	/// the Gate up callbacks do during play.
	/// </summary>
	private IEnumerator PostLoad() {
        yield return new WaitForEndOfFrame();
		gateModel1.GetComponent<MeshRenderer>().renderer.enabled = gate1.IsActive;
		gateModel2.GetComponent<MeshRenderer>().renderer.enabled = gate2.IsActive;
		gateModel3.GetComponent<MeshRenderer>().renderer.enabled = gate3.IsActive;
		gateModel4.GetComponent<MeshRenderer>().renderer.enabled = gate4.IsActive;
    }
	
	public override Dictionary< string, object > Serialize() {
        // Adds the mission's flags, story state and tower count to the base dictionary;
        // Dictionary.Add throws if the base already used one of these keys.
        Dictionary< string, object > dict = base.Serialize();
        dict.Add( "FloydOut", FloydOut );
		dict.Add( "firstHorrorMove", firstHorrorMove );
		dict.Add( "secondHorrorMove", secondHorrorMove );
		dict.Add( "thirdHorrorMove", thirdHorrorMove );
		// Stored as the enum value; Deserialize reads it back with an as string cast and
		// Enum.Parse.
		dict.Add( "levelState", levelState );
		dict.Add( "allTownsCaptured", allTownsCaptured);
		dict.Add( "sixTowers_towersCapturedThisTurn", _sixTowersAchievement_towersCapturedThisTurn );

        return dict;
    }
}
