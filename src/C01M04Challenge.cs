/*
 * Scripts one challenge mission as a set of overrides on BaseScene. CreatePOIs, CreateUnits and
 * SetAIGoals lay out the structures, the actors and their starting AI goals. The event overrides
 * react to captures, deaths, movement and turn starts by spawning hidden actors, retargeting AI
 * and queuing dialog. Cutscenes are chained through ddState: each step starts a camera pan or a
 * dialog, and OnCameraPanFinished, OnDialogQueueEmpty or Update advances the state once it
 * finishes. Serialize and Deserialize carry the flags, ddState and trigger-set counts across a
 * save, while Start rebuilds the trigger cells.
 */
using UnityEngine;
using System.Collections.Generic;


public class C01M04Challenge : BaseScene
{
	/// <summary>
	/// Steps of the two drawbridge cutscenes. Entering cellSet2 sets PanToDrawbridge. When that pan
	/// ends, the drawbridge closes and the state becomes BeforePanToWizard. Update then pans to
	/// wizard1 under PanToWizard. When that pan ends, the wizard line is shown under WizardDialog.
	/// When the dialog ends, the camera pans to Trillian under TrillianDialog, and the end of that
	/// pan shows her line and returns to Idle. Capturing tower1 sets TowerDefeated; the end of its
	/// dialog pans to the drawbridge under DrawbridgeDown, and that pan's end returns to Idle.
	/// </summary>
	private enum DrawbridgeDialogStates
	{
		PanToDrawbridge,
		BeforePanToWizard,
		PanToWizard,
		WizardDialog,
		PanToTrillian,
		TrillianDialog,
		TowerDefeated,
		DrawbridgeDown,
		Idle
	}
	
	/// <summary>
	/// Every actor here is assigned in CreateUnits except wizard1 and militia1, which are the units
	/// spawned by tower1 and keep2 in CreatePOIs.
	/// </summary>
	Actor Trillian, Enzo, sorceress1, sorceress2, flyer1, flyer2, knight, Foglio, tesla, militia1, wizard1;
	Actor warMachine1, warMachine2, warMachine3, skeletalMages1, skeletalMages2, skeleton1;
	Actor patrol1Gorgon1, patrol1Gorgon2, patrol1FleshHorror;
	Actor patrol2Gorgon1, patrol2Gorgon2, patrol2FleshHorror;
	/// <summary>
	/// Each attack group is a Gorgon leader plus followers; wherever goals are set, the followers
	/// guard their Gorgon within radius 1, so the group moves with it.
	/// </summary>
	Actor attack1Gorgon1, attack1FleshHorror1, attack1FleshHorror2, attack1Imp;
	Actor attack2Gorgon1, attack2FleshHorror1, attack2FleshHorror2, attack2Imp;
	Actor attack3Gorgon1, attack3FleshHorror1, attack3FleshHorror2, attack3Imp;
	
	Structure decayCastle, tower1;
	Blocker gate, drawbridge;
	Port port1, port2;
	Ruin ruin;
	/// <summary>
	/// Compared by reference in the capture handlers. keep1 is both the cellSet1 patrol's attack
	/// target and the capture that sends that patrol to town1.
	/// </summary>
	Structure monastery1, town1, town2, town3, keep1, keep2, keep3, keep4;
	Monolith monolith1, monolith2, monolith3, monolith4, monolith5;
	
	/// <summary>
	/// Trigger regions filled in Start; an empty set counts as spent. cellSet1 spawns the patrol in
	/// OnActorMoved, cellSet2 starts the drawbridge cutscene in OnActorMoving, and cellSet3 sends
	/// attack groups 2 and 3 in OnActorMoved. Each set is cleared when it fires, and cellSet2 is
	/// also cleared when town2 is taken.
	/// </summary>
	HashSet<CellPos> cellSet1, cellSet2, cellSet3;
	
	/// <summary>
	/// The town flags are set by OnTownCaptured and consumed at the next Decay turn start.
	/// finalTurnFlag carries the tesla reveal to the Decay turn after that. patrolDialogFlag marks
	/// that the current dialog should restore the saved camera when it ends. tower1Captured limits
	/// the tower dialog to the first capture.
	/// </summary>
	bool town1Captured, town2Captured, town3Captured, finalTurnFlag, patrolDialogFlag, drawbridgeDialogPlayed, tower1Captured;
	/// <summary>
	/// True until the first camera pan finishes, which saves that position as the camera to
	/// restore.
	/// </summary>
	bool startup = true;
	DrawbridgeDialogStates ddState = DrawbridgeDialogStates.Idle;
	
	/// <summary>
	/// Logs the spell name and does nothing more.
	/// </summary>
	protected override void OnSpellCast( Spell spell, Constants.FactionType castingFaction )
	{
		Bridaro.Common.Logger.LogMessage( "Spell " + spell.Name + " was cast." );
	}
	
	/// <summary>
	/// The drawbridge starts open; the cellSet2 cutscene closes it and capturing tower1 reopens it.
	/// The end of this pan to Trillian is the position OnCameraPanFinished saves as the startup
	/// camera.
	/// </summary>
	protected override void OnSceneStart()
	{
		drawbridge.Open();
		PauseTurn();
		
		PanToActor( Trillian );
		
		ResumeTurn();
	}
	
	/// <summary>
	/// Starts the pan to wizard1 on the Update after the PanToDrawbridge pan has finished, rather
	/// than from inside OnCameraPanFinished. The state is advanced first, so the pan is requested
	/// only once.
	/// </summary>
	protected override void Update()
	{
		base.Update();
		
		if ( ddState == DrawbridgeDialogStates.BeforePanToWizard )
		{
			ddState = DrawbridgeDialogStates.PanToWizard;
			PanToActor( wizard1 );
		}
	}
	
	/// <summary>
	/// Runs when queued dialog finishes. If a death set missionState, MissionOver is called here,
	/// passing true only for Won, so the result follows the death line. ResumeTurn then runs in
	/// every case and undoes the PauseTurn calls made before dialogs.
	/// </summary>
	protected override void OnDialogQueueEmpty()
	{
		base.OnDialogQueueEmpty();
		
		if (missionState != MissionStates.Playing)
		{
			MissionOver(missionState == MissionStates.Won);
		}
		
		ResumeTurn();
		
		// Advances whichever cutscene was waiting on dialog: after the wizard's line the camera
		// pans to Trillian, and after the tower dialog it pans to the drawbridge.
		switch ( ddState )
		{
		case DrawbridgeDialogStates.WizardDialog:
			ddState = DrawbridgeDialogStates.TrillianDialog;
			PanZoomToActor( Trillian );
			break;
		case DrawbridgeDialogStates.PanToWizard:
			ddState = DrawbridgeDialogStates.PanToTrillian;
			break;
		case DrawbridgeDialogStates.TowerDefeated:
			ddState = DrawbridgeDialogStates.DrawbridgeDown;
			PanZoomToPOI( drawbridge );
			break;
		}
		
		// Set only by the cellSet1 trigger, which saved the camera before panning to the Gorgon;
		// restoring it here undoes that pan once the patrol's line ends.
		if ( patrolDialogFlag )
		{
			patrolDialogFlag = false;
			RestoreCameraPosition();
		}
	}
	
	protected override void OnCameraPanFinished()
	{
		base.OnCameraPanFinished();
		
		// Saves the camera once, at the end of the opening pan to Trillian.
		if ( startup )
		{
			startup = false;
			SaveCameraPosition();
		}
		
		// Each case sets the next state and starts the next pan or dialog. Idle and the states
		// that wait on dialog pass through untouched. The PanToDrawbridge case starts no pan
		// itself; Update does that.
		switch ( ddState )
		{
		case DrawbridgeDialogStates.PanToDrawbridge:
			drawbridge.Close();
			ddState = DrawbridgeDialogStates.BeforePanToWizard;
			break;
		case DrawbridgeDialogStates.PanToWizard:
			ddState = DrawbridgeDialogStates.WizardDialog;
			QueueDialogText( wizard1, StringTable.GetString( "STORY.C01M04.DRAWBRIDGE1.WIZARD" ) );
			DisplayDialog();
			break;
		case DrawbridgeDialogStates.TrillianDialog:
			ddState = DrawbridgeDialogStates.Idle;
			QueueDialogText( Trillian, StringTable.GetString( "STORY.C01M04.DRAWBRIDGE1.TRILLIAN" ) );
			DisplayDialog();
			break;
		case DrawbridgeDialogStates.DrawbridgeDown:
			ddState = DrawbridgeDialogStates.Idle;
			break;
		}
	}
	
	protected override void OnTurnBegan( Constants.FactionType faction, int turn )
	{
		Bridaro.Common.Logger.LogMessage( "OnTurnStarted... Faction: " + faction.ToString() + ", turn: " + turn.ToString() );
		
		// Only Decay turn starts apply the effects of earlier town captures. Each capture flag
		// pauses the turn once and is reset, so it acts only at the first Decay turn after the
		// capture.
		if ( faction == Constants.FactionType.Decay )
		{
			if ( town1Captured )
			{
				PauseTurn();
				town1Captured = false;
			}
			
			if ( town2Captured )
			{
				PauseTurn();
				town2Captured = false;
			}
			
			// Spawns Foglio, sends him at Trillian and turns the gate off both as a visual and as
			// a blocker, then arms finalTurnFlag. Because of the else-if, tesla waits a turn: if
			// town3 falls before Decay's turn N, Foglio appears at the start of turn N and tesla
			// at the start of Decay's following turn.
			if ( town3Captured )
			{
				PauseTurn();
				town3Captured = false;
				
				SpawnActor( Foglio );
				
				SetGoal( Foglio, new AIGoalAttack( Trillian ) );
				
				gate.VisibleState = Constants.VisibleStates.Inactive;
				gate.IsActive = false;
				
				finalTurnFlag = true;
			}
			else if ( finalTurnFlag )
			{
				// The camera is sent toward tesla before the spawn, then Foglio's line is shown;
				// OnDialogQueueEmpty resumes the paused turn when it ends.
				PauseTurn();
				
				PanZoomToActor( tesla );
				SpawnActor( tesla );
				QueueDialogText( Foglio, StringTable.GetString( "STORY.C01M04.INTRODUCE.TESLA.FOGLIO" ) );
				DisplayDialog();
				
				finalTurnFlag = false;
			}
		}
	}

	/// <summary>
	/// Only Highborn captures count. Town1 and town2 each bring in two hidden Highborn units placed
	/// on the town's own cell, (20,17) and (2,16), and send that town's attack group at it. Town3
	/// pulls the active enemy actors back to Foglio.
	/// </summary>
	protected override void OnTownCaptured( Structure town, Constants.FactionType oldFaction, Constants.FactionType newFaction )
	{
		if ( newFaction == Constants.FactionType.Highborn )
		{
			if ( town == town1 )
			{
				PauseTurn();
				
				SpawnActor( sorceress1 );
				SpawnActor( sorceress2 );
				
				town1Captured = true;
				
				SetGoal( attack1Gorgon1, new AIGoalAttack( town1 ) );
				SetGoal( attack1FleshHorror1, new AIGoalGuard( attack1Gorgon1, 1 ) );
				SetGoal( attack1FleshHorror2, new AIGoalGuard( attack1Gorgon1, 1 ) );
				SetGoal( attack1Imp, new AIGoalGuard( attack1Gorgon1, 1 ) );
			}
			
			if ( town == town2 )
			{
				PauseTurn();
				
				SpawnActor( flyer1 );
				SpawnActor( flyer2 );
				
				town2Captured = true;
				
				SetGoal( attack2Gorgon1, new AIGoalAttack( town2 ) );
				SetGoal( attack2FleshHorror1, new AIGoalGuard( attack2Gorgon1, 1 ) );
				SetGoal( attack2FleshHorror2, new AIGoalGuard( attack2Gorgon1, 1 ) );
				SetGoal( attack2Imp, new AIGoalGuard( attack2Gorgon1, 1 ) );
				// Taking town2 also empties the drawbridge trigger, so that cutscene cannot start
				// afterwards.
				cellSet2.Clear();
			}
			
			if ( town == town3 )
			{
				PauseTurn();
				
				town3Captured = true;
				
				// Only actors whose IsActive is true are retargeted: each guards Foglio within 4
				// cells and gets reaction radius 36.
				foreach ( Actor a in mapManager.EnemyFaction.Actors )
				{
					if ( a.IsActive )
					{
						SetGoal( a, new AIGoalGuard( Foglio, 4 ) );
						SetReactionRadius( a, 36 );
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Both outcomes only set missionState and queue a line by Trillian; MissionOver is called
	/// later, from OnDialogQueueEmpty.
	/// </summary>
	protected override void OnActorDied( Actor actor, Actor attacker )
	{
		base.OnActorDied( actor, attacker );
		
		if ( actor == Trillian )
		{
			missionState = BaseScene.MissionStates.Lost;
			
			QueueDialogText( Trillian, StringTable.GetString( "STORY.C01M04.HIGHBORN.HERO.KILLED.LOSE.TRILLIAN" ) );
			DisplayDialog();
		}
		
		if ( actor == Foglio )
		{
			missionState = BaseScene.MissionStates.Won;
			
			QueueDialogText( Trillian, StringTable.GetString( "STORY.C01M04.DECAY.HERO.KILLED.WIN.TRILLIAN" ) );
			DisplayDialog();
		}
	}
	
	/// <summary>
	/// Capturing decayCastle as the player spawns Enzo, who was added inactive at (12,14), beside
	/// the castle at (12,13).
	/// </summary>
	protected override void OnStructureCaptured( Structure structure, Constants.FactionType oldFaction, Constants.FactionType newFaction )
	{
		base.OnStructureCaptured( structure, oldFaction, newFaction );
		
		if ( structure == decayCastle && newFaction == PlayerFaction )
		{
			PauseTurn();
			
			SpawnActor( Enzo );
			
			ResumeTurn();
		}
	}
	
	/// <summary>
	/// There is no faction check: every capture of monastery1 pauses the turn and spawns a unit
	/// from it, and the returned unit is discarded.
	/// </summary>
	protected override void OnMonasteryCaptured( Structure monestary, Constants.FactionType oldFaction, Constants.FactionType newFaction )
	{
		if ( monestary == monastery1 )
		{
			PauseTurn();
			
			monestary.SpawnUnit();
		}
	}
	
	/// <summary>
	/// When Decay takes keep1, which the cellSet1 patrol leader was sent to attack, the leader
	/// switches to guarding town1 within 3 cells. Its followers still guard the leader and so go
	/// with it.
	/// </summary>
	protected override void OnKeepCaptured( Structure keep, Constants.FactionType oldFaction, Constants.FactionType newFaction )
	{
		base.OnKeepCaptured( keep, oldFaction, newFaction );
		
		if ( newFaction == Constants.FactionType.Decay && keep == keep1 )
		{
			SetGoal( patrol1Gorgon1, new AIGoalGuard( town1, 3 ) );
		}
	}
	
	protected override void OnTowerCaptured( Structure tower, Constants.FactionType oldFaction, Constants.FactionType newFaction )
	{
		base.OnTowerCaptured( tower, oldFaction, newFaction );
		
		// tower1Captured limits this to the first player capture, even if the tower changes hands
		// again. The handler opens the drawbridge, queues the wizard's line and then Trillian's,
		// and sets TowerDefeated so OnDialogQueueEmpty pans to the drawbridge afterwards.
		if ( tower == tower1 && newFaction == PlayerFaction && !tower1Captured )
		{
			tower1Captured = true;
			
			drawbridge.Open();
			
			ddState = DrawbridgeDialogStates.TowerDefeated;
			QueueDialogText( wizard1, StringTable.GetString( "STORY.C01M04.DRAWBRIDGE2.WIZARD" ) );
			QueueDialogText( Trillian, StringTable.GetString( "STORY.C01M04.DRAWBRIDGE2.TRILLIAN" ) );
			DisplayDialog();
		}
	}
	
	/// <summary>
	/// Checked on each step of a player move, unlike the OnActorMoved triggers that wait for the
	/// move to end, so the actor can be stopped on the trigger cell. The first pan of this cutscene
	/// targets wizard1.
	/// </summary>
	protected override void OnActorMoving( Actor actor, Map.Cell cell )
	{
		base.OnActorMoving( actor, cell );
		
		if ( actor.FactionType == PlayerFaction )
		{
			// Rebuilt from the cell's x and y so it can be looked up in the HashSet; a match
			// depends on CellPos equality over those fields.
			CellPos cp = new CellPos();
			
			cp.x = cell.x;
			cp.y = cell.y;
			
			if ( cellSet2.Count > 0 && cellSet2.Contains( cp ) && !drawbridgeDialogPlayed )
			{
				actor.Controller.StopMoving();
				cellSet2.Clear();
				drawbridgeDialogPlayed = true;
				ddState = DrawbridgeDialogStates.PanToDrawbridge;
				PauseTurn();
				PanZoomToActor( wizard1 );
			}
		}
	}
	
	protected override void OnActorMoved( Actor actor, Map.Cell cell )
	{
		// Skipped while Loading. Any actor not of the Decay faction can fire cellSet1 or cellSet3
		// when its move ends.
		if ( Loading ) return;
		
		base.OnActorMoved( actor, cell );
		
		if ( actor.FactionType == Constants.FactionType.Decay )
		{
			return;
		}
		
		CellPos cp = new CellPos();
		
		cp.x = cell.x;
		cp.y = cell.y;
		
		// Spawns the three hidden patrol units at (20,9), (19,8) and (19,7) and sends the Gorgon
		// at keep1. It saves the camera, pans to the Gorgon and shows a line under a Gorgon
		// speaker name; patrolDialogFlag makes OnDialogQueueEmpty restore the camera afterwards.
		if ( cellSet1.Count > 0 && cellSet1.Contains( cp ) )
		{
			cellSet1.Clear();
			
			SpawnActor( patrol1Gorgon1 );
			SpawnActor( patrol1Gorgon2 );
			SpawnActor( patrol1FleshHorror );
			
			SetGoal( patrol1Gorgon1, new AIGoalAttack( keep1 ), 4 );
			SetGoal( patrol1Gorgon2, new AIGoalGuard( patrol1Gorgon1, 1 ), 3 );
			SetGoal( patrol1FleshHorror, new AIGoalGuard( patrol1Gorgon1, 1 ), 3 );
			
			SaveCameraPosition();
			PanZoomToActor( patrol1Gorgon1 );
			patrolDialogFlag = true;
			PauseTurn();
			
			QueueDialogText( StringTable.GetString( "STORY.C01M04.NAME_GORGON1" ), StringTable.GetString( "STORY.C01M04.SPOOKY_FOREST1.SUE" ), patrol1Gorgon1 );
			
			DisplayDialog();
		}
		
		// No spawn or dialog here. Attack group 2 is sent at town2, and group 3 gets the same
		// town3 guard goals as in SetAIGoals but without the trailing argument.
		if ( cellSet3.Count > 0 && cellSet3.Contains( cp ) )
		{
			cellSet3.Clear();
			
			SetGoal( attack2Gorgon1, new AIGoalAttack( town2 ) );
			SetGoal( attack2FleshHorror1, new AIGoalGuard( attack2Gorgon1, 1 ) );
			SetGoal( attack2FleshHorror2, new AIGoalGuard( attack2Gorgon1, 1 ) );
			SetGoal( attack2Imp, new AIGoalGuard( attack2Gorgon1, 1 ) );
			
			SetGoal( attack3Gorgon1, new AIGoalGuard( town3, 3 ) );
			SetGoal( attack3FleshHorror1, new AIGoalGuard( attack3Gorgon1, 1 ) );
			SetGoal( attack3FleshHorror2, new AIGoalGuard( attack3Gorgon1, 1 ) );
			SetGoal( attack3Imp, new AIGoalGuard( attack3Gorgon1, 1 ) );
		}
	}
	
	/// <summary>
	/// Places every actor. The last AddActor argument is false for exactly the actors that a
	/// SpawnActor call later brings in: Foglio, tesla, the cellSet1 patrol, Enzo, the sorceresses
	/// and the flyers. It is true for all the rest.
	/// </summary>
	protected override void CreateUnits()
	{
		Foglio = Hero.CreateInstance( Constants.UnitType.Alchemist );
		AddActor( Foglio, EnemyFaction, 11, 13, false );
		
		tesla = Actor.CreateInstance( Constants.UnitType.Tesla );
		AddActor( tesla, Constants.FactionType.Decay, 11, 12, false );
		
		// decay1 is reused for three unnamed Decay units that get a reaction radius but no goal.
		Actor decay1 = Actor.CreateInstance( Constants.UnitType.Flyer );
		AddActor( decay1, Constants.FactionType.Decay, 1, 16, true );
		SetReactionRadius( decay1, 3 );
		
		decay1 = Actor.CreateInstance( Constants.UnitType.Sorceress );
		AddActor( decay1, Constants.FactionType.Decay, 21, 18, true );
		SetReactionRadius( decay1, 4 );
		
		decay1 = Actor.CreateInstance( Constants.UnitType.Skeleton );
		AddActor( decay1, Constants.FactionType.Decay, 22, 10, true );
		SetReactionRadius( decay1, 2 );
		
		patrol1Gorgon1 = Actor.CreateInstance( Constants.UnitType.Gorgon );
		AddActor( patrol1Gorgon1, Constants.FactionType.Decay, 20, 9, false );
		SetReactionRadius( patrol1Gorgon1, 4 );
		
		patrol1Gorgon2 = Actor.CreateInstance( Constants.UnitType.Gorgon );
		AddActor( patrol1Gorgon2, Constants.FactionType.Decay, 19, 8, false );
		
		patrol1FleshHorror = Actor.CreateInstance( Constants.UnitType.FleshHorror );
		AddActor( patrol1FleshHorror, Constants.FactionType.Decay, 19, 7, false );
		
		patrol2Gorgon1 = Actor.CreateInstance( Constants.UnitType.Gorgon );
		AddActor( patrol2Gorgon1, Constants.FactionType.Decay, 5, 19, true );
		
		patrol2Gorgon2 = Actor.CreateInstance( Constants.UnitType.Gorgon );
		AddActor( patrol2Gorgon2, Constants.FactionType.Decay, 4, 18, true );
		
		patrol2FleshHorror = Actor.CreateInstance( Constants.UnitType.FleshHorror );
		AddActor( patrol2FleshHorror, Constants.FactionType.Decay, 5, 18, true );
		
		// Attack groups 1 and 2 get reaction radius 0 and no goal from SetAIGoals; their goals
		// come from a town capture or from cellSet3.
		attack1Gorgon1 = Actor.CreateInstance( Constants.UnitType.Gorgon );
		AddActor( attack1Gorgon1, Constants.FactionType.Decay, 8, 6, true );
		SetReactionRadius( attack1Gorgon1, 0 );
		
		attack1FleshHorror1 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
		AddActor( attack1FleshHorror1, Constants.FactionType.Decay, 9, 5, true );
		SetReactionRadius( attack1FleshHorror1, 0 );
		
		attack1FleshHorror2 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
		AddActor( attack1FleshHorror2, Constants.FactionType.Decay, 8, 5, true );
		SetReactionRadius( attack1FleshHorror2, 0 );
		
		attack1Imp = Actor.CreateInstance( Constants.UnitType.Imp );
		AddActor( attack1Imp, Constants.FactionType.Decay, 8, 4, true );
		SetReactionRadius( attack1Imp, 0 );
		
		attack2Gorgon1 = Actor.CreateInstance( Constants.UnitType.Gorgon );
		AddActor( attack2Gorgon1, Constants.FactionType.Decay, 5, 7, true );
		SetReactionRadius( attack2Gorgon1, 0 );
		
		attack2FleshHorror1 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
		AddActor( attack2FleshHorror1, Constants.FactionType.Decay, 6, 7, true );
		SetReactionRadius( attack2FleshHorror1, 0 );
		
		attack2FleshHorror2 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
		AddActor( attack2FleshHorror2, Constants.FactionType.Decay, 6, 6, true );
		SetReactionRadius( attack2FleshHorror2, 0 );
		
		attack2Imp = Actor.CreateInstance( Constants.UnitType.Imp );
		AddActor( attack2Imp, Constants.FactionType.Decay, 5, 6, true );
		SetReactionRadius( attack2Imp, 0 );
		
		attack3Gorgon1 = Actor.CreateInstance( Constants.UnitType.Gorgon );
		AddActor( attack3Gorgon1, Constants.FactionType.Decay, 7, 6, true );
		
		attack3FleshHorror1 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
		AddActor( attack3FleshHorror1, Constants.FactionType.Decay, 6, 5, true );
		
		attack3FleshHorror2 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
		AddActor( attack3FleshHorror2, Constants.FactionType.Decay, 7, 4, true );
		
		attack3Imp = Actor.CreateInstance( Constants.UnitType.Imp );
		AddActor( attack3Imp, Constants.FactionType.Decay, 6, 4, true );
		
		warMachine1 = Actor.CreateInstance( Constants.UnitType.WarMachine );
		AddActor( warMachine1, Constants.FactionType.Decay, 22, 14, true );
		
		warMachine2 = Actor.CreateInstance( Constants.UnitType.WarMachine );
		AddActor( warMachine2, Constants.FactionType.Decay, 6, 12, true );
		
		warMachine3 = Actor.CreateInstance( Constants.UnitType.WarMachine );
		AddActor( warMachine3, Constants.FactionType.Decay, 9, 4, true );
		
		skeletalMages1 = Actor.CreateInstance( Constants.UnitType.SkeletalMage );
		AddActor( skeletalMages1, Constants.FactionType.Decay, 7, 21, true );
		
		skeletalMages2 = Actor.CreateInstance( Constants.UnitType.SkeletalMage );
		AddActor( skeletalMages2, Constants.FactionType.Decay, 4, 17, true );
		
		skeleton1 = Actor.CreateInstance( Constants.UnitType.Skeleton );
		AddActor( skeleton1, Constants.FactionType.Decay, 6, 16, true );
		
		Trillian = Hero.CreateInstance( Constants.UnitType.Rogue );
		AddActor( Trillian, PlayerFaction, 20, 4, true );
		
		Enzo = Hero.CreateInstance( Constants.UnitType.Mage );
		AddActor( Enzo, PlayerFaction, 12, 14, false );
		
		knight = Actor.CreateInstance( Constants.UnitType.Knight );
		AddActor( knight, Constants.FactionType.Highborn, 21, 4, true );
		
		sorceress1 = Actor.CreateInstance( Constants.UnitType.Sorceress );
		AddActor( sorceress1, Constants.FactionType.Highborn, 20, 17, false );
		
		sorceress2 = Actor.CreateInstance( Constants.UnitType.Sorceress );
		AddActor( sorceress2, Constants.FactionType.Highborn, 20, 17, false );
		
		flyer1 = Actor.CreateInstance( Constants.UnitType.Flyer );
		AddActor( flyer1, Constants.FactionType.Highborn, 2, 16, false );
		
		flyer2 = Actor.CreateInstance( Constants.UnitType.Flyer );
		AddActor( flyer2, Constants.FactionType.Highborn, 2, 16, false );
	}
	
	/// <summary>
	/// Places and tags the structures. keep2 and tower1 spawn militia1 and wizard1 here, which
	/// SetAIGoals then sets to guard.
	/// </summary>
	protected override void CreatePOIs()
	{
		decayCastle = Structure.CreateInstance( Constants.PoiType.EvilCastle );
		AddPOI( decayCastle, EnemyFaction, 12, 13 );
		SetTag( decayCastle, "decayCastle" );
		
		gate = Blocker.CreateInstance( Constants.PoiType.Blocker );
		AddPOI( gate, Constants.FactionType.Decay, 10, 9, true );
		SetTag( gate, "gate" );
		
		keep2 = Structure.CreateInstance( Constants.PoiType.Keep );
		AddPOI( keep2, Constants.FactionType.Decay, 2, 20 );
		militia1 = keep2.SpawnUnit();
		SetTag( keep2, "keep2" );
		
		keep3 = Structure.CreateInstance( Constants.PoiType.Keep );
		AddPOI( keep3, Constants.FactionType.Decay, 1, 2 );
		SetTag( keep3, "keep3" );
		
		keep4 = Structure.CreateInstance( Constants.PoiType.Keep );
		AddPOI( keep4, Constants.FactionType.Decay, 11, 11 );
		keep4.SpawnUnit();
		SetTag( keep4, "keep4" );
		
		PointOfInterest monastery0 = Structure.CreateInstance( Constants.PoiType.Monastery );
		AddPOI( monastery0, Constants.FactionType.Neutral, 6, 22 );
		
		tower1 = Structure.CreateInstance( Constants.PoiType.Tower );
		AddPOI( tower1, Constants.FactionType.Decay, 18, 12 );
		wizard1 = tower1.SpawnUnit();
		SetTag( tower1, "tower1" );
		
		PointOfInterest tower2 = Structure.CreateInstance( Constants.PoiType.Tower );
		AddPOI( tower2, Constants.FactionType.Decay, 1, 7 );
		
		town1 = Structure.CreateInstance( Constants.PoiType.Town );
		AddPOI( town1, Constants.FactionType.Decay, 20, 17 );
		town1.Rotation = 45f;
		SetTag( town1, "town1" );
		
		town2 = Structure.CreateInstance( Constants.PoiType.Town );
		AddPOI( town2, Constants.FactionType.Decay, 2, 16 );
		SetTag( town2, "town2" );
		
		town3 = Structure.CreateInstance( Constants.PoiType.Town );
		AddPOI( town3, Constants.FactionType.Decay, 7, 5 );
		SetTag( decayCastle, "decayCastle" );
		keep1 = Structure.CreateInstance( Constants.PoiType.Keep );
		AddPOI( keep1, Constants.FactionType.Neutral, 14, 21 );
		SetTag( town3, "town3" );
		

		monastery1 = Structure.CreateInstance( Constants.PoiType.Monastery );
		AddPOI( monastery1, Constants.FactionType.Neutral, 23, 2 );
		monastery1.Rotation = 45f;
		SetTag( monastery1, "monastery1" );
		
		// port1 gets three waypoints and is linked to port2, which is given no waypoints.
		port1 = Port.CreateInstance();
		AddPOI( port1, Constants.FactionType.Neutral, 16, 16 );
		port1.Rotation = 270f;
		port1.AddWaypoint( -6.75f, 0f, -8.25f );
		port1.AddWaypoint( -3f, 0f, -12f );
		port1.AddWaypoint( 2.5f, 0f, -15.5f );
		SetTag( port1, "port1" );
		
		port2 = Port.CreateInstance();
		AddPOI( port2, Constants.FactionType.Neutral, 10, 20 );
		port2.Rotation = 90f;
		SetTag( port2, "port2" );
		
		port1.Link( port2 );
		
		ruin = Ruin.CreateInstance( Constants.IdolType.Random );
		AddPOI( ruin, Constants.FactionType.None, 15, 24 );
		SetTag( ruin, "ruin" );
		
		// Added with a trailing false; OnSceneStart opens it.
		drawbridge = Blocker.CreateInstance( Constants.PoiType.Drawbridge );
		AddPOI( drawbridge, Constants.FactionType.None, 11, 4, false );
		SetTag( drawbridge, "drawbridge" );
		
		monolith1 = Monolith.CreateInstance( SpellType.MagicalBoost );
		AddPOI( monolith1, Constants.FactionType.Neutral, 13, 1 );
		monolith1.Rotation = 315f;
		SetTag( monolith1, "monolith1" );
		
		monolith2 = Monolith.CreateInstance( SpellType.Lightning );
		AddPOI( monolith2, Constants.FactionType.Neutral, 23, 23 );
		SetTag( monolith2, "monolith2" );
		
		monolith3 = Monolith.CreateInstance( SpellType.MagicalWard );
		AddPOI( monolith3, Constants.FactionType.Neutral, 6, 19 );
		SetTag( monolith3, "monolith3" );
		
		monolith4 = Monolith.CreateInstance( SpellType.IceStorm );
		AddPOI( monolith4, Constants.FactionType.Decay, 8, 12 );
		SetTag( monolith4, "monolith4" );
		
		// CanUseSpell is turned off only for monolith5.
		monolith5 = Monolith.CreateInstance( SpellType.PhysicalBoost );
		AddPOI( monolith5, Constants.FactionType.Decay, 24, 14 );
		monolith5.CanUseSpell = false;
		SetTag( monolith5, "monolith5" );
	}
	
	/// <summary>
	/// Patrol 2 walks between the cells of keep3 and monolith3, with its two followers guarding the
	/// leader. Attack group 3 holds within 3 cells of town3, and wizard1 and militia1 guard the
	/// structures that spawned them.
	/// </summary>
	protected override void SetAIGoals()
	{
		SetGoal( patrol2Gorgon1, new AIGoalPatrol( new Map.Cell[] { keep3.CellPosition, monolith3.CellPosition } ), 4 );
		SetGoal( patrol2FleshHorror, new AIGoalGuard( patrol2Gorgon1, 1 ), 3 );
		SetGoal( patrol2Gorgon2, new AIGoalGuard( patrol2Gorgon1, 1 ), 3 );
		
		SetGoal( attack3Gorgon1, new AIGoalGuard( town3, 3 ), 3 );
		SetGoal( attack3FleshHorror1, new AIGoalGuard( attack3Gorgon1, 1 ), 3 );
		SetGoal( attack3FleshHorror2, new AIGoalGuard( attack3Gorgon1, 1 ), 3 );
		SetGoal( attack3Imp, new AIGoalGuard( attack3Gorgon1, 1 ), 3 );
		
		SetGoal( wizard1, new AIGoalGuard( tower1, 5 ), 5 );
		SetGoal( militia1, new AIGoalGuard( keep2, 2 ), 2 );
	}
	
	/// <summary>
	/// Fills the trigger sets before calling base.Start; Deserialize only clears them, so it relies
	/// on their contents being built here.
	/// </summary>
	protected override void Start() 
	{
		Name = "C01M04Challenge";
		
		Bridaro.Common.Logger.LogMessage( Name + " challenge mode enabled." );
		mapManager = MapManager.instance;
		
		// The regions lie in bands west of Trillian's start at (20,4): cellSet1 spans x 16 to 18,
		// cellSet2 spans x 12 to 14 next to the drawbridge at (11,4), and cellSet3 spans x 8 to
		// 10, all within y 2 to 4.
		cellSet1 = new HashSet<CellPos>();
		cellSet2 = new HashSet<CellPos>();
		cellSet3 = new HashSet<CellPos>();
		
		CellPos cp;
		
		cp = new CellPos(); cp.x = 18; cp.y = 3; cellSet1.Add( cp );
		cp = new CellPos(); cp.x = 18; cp.y = 2; cellSet1.Add( cp );
		cp = new CellPos(); cp.x = 17; cp.y = 3; cellSet1.Add( cp );
		cp = new CellPos(); cp.x = 17; cp.y = 2; cellSet1.Add( cp );
		cp = new CellPos(); cp.x = 17; cp.y = 4; cellSet1.Add( cp );
		cp = new CellPos(); cp.x = 16; cp.y = 3; cellSet1.Add( cp );
		cp = new CellPos(); cp.x = 16; cp.y = 2; cellSet1.Add( cp );
		
		cp = new CellPos(); cp.x = 13; cp.y = 4; cellSet2.Add( cp );
		cp = new CellPos(); cp.x = 12; cp.y = 4; cellSet2.Add( cp );
		cp = new CellPos(); cp.x = 13; cp.y = 2; cellSet2.Add( cp );
		cp = new CellPos(); cp.x = 14; cp.y = 2; cellSet2.Add( cp );
		cp = new CellPos(); cp.x = 14; cp.y = 3; cellSet2.Add( cp );
		cp = new CellPos(); cp.x = 14; cp.y = 4; cellSet2.Add( cp );
		
		cp = new CellPos(); cp.x = 9; cp.y = 2; cellSet3.Add( cp );
		cp = new CellPos(); cp.x = 10; cp.y = 4; cellSet3.Add( cp );
		cp = new CellPos(); cp.x = 9; cp.y = 3; cellSet3.Add( cp );
		cp = new CellPos(); cp.x = 8; cp.y = 4; cellSet3.Add( cp );
		cp = new CellPos(); cp.x = 9; cp.y = 4; cellSet3.Add( cp );
		cp = new CellPos(); cp.x = 9; cp.y = 2; cellSet3.Add( cp );
		
		base.Start();
	}
	
	/// <summary>
	/// The base result is not used. A missing key or an unconvertible value throws, logs a warning
	/// and returns false; fields read before the failure keep their new values.
	/// </summary>
	public override bool Deserialize( Dictionary<string, object> dict )
	{
		base.Deserialize( dict );
		
		try
		{
			town1Captured = System.Convert.ToBoolean( dict[ "town1Captured" ] );
			town2Captured = System.Convert.ToBoolean( dict[ "town2Captured" ] );
			town3Captured = System.Convert.ToBoolean( dict[ "town3Captured" ] );
			finalTurnFlag = System.Convert.ToBoolean( dict[ "finalTurnFlag" ] );
			patrolDialogFlag = System.Convert.ToBoolean( dict[ "patrolDialogFlag" ] );
			drawbridgeDialogPlayed = System.Convert.ToBoolean( dict[ "drawbridgeDialogPlayed" ] );
			startup = System.Convert.ToBoolean( dict[ "startup" ] );
			
			// ddState is read as a string and parsed by name into the enum.
			string ddString = dict[ "ddState" ] as string;
			
			ddState = (DrawbridgeDialogStates) System.Enum.Parse( typeof(DrawbridgeDialogStates), ddString );
			
			// Trigger sets are only emptied, never refilled: a saved count of 0 clears the set
			// built in Start, and any other count leaves it whole. For example, a save made after
			// the patrol spawned stores cellSet1_Count 0, so the ambush cannot fire again after
			// loading.
			int attenders1 = System.Convert.ToInt32( dict[ "cellSet1_Count" ] );
			
			if ( attenders1 == 0 )
			{
				cellSet1.Clear();
			}
			
			int attenders2 = System.Convert.ToInt32( dict[ "cellSet2_Count" ] );
			
			if ( attenders2 == 0 )
			{
				cellSet2.Clear();
			}
			
			int attenders3 = System.Convert.ToInt32( dict[ "cellSet3_Count" ] );
			
			if ( attenders3 == 0 )
			{
				cellSet3.Clear();
			}
		}
		catch ( System.Exception e )
		{
			Bridaro.Common.Logger.LogMessage( "An error occurred deserializing " + Name + ": " + e.Message, Bridaro.Common.Logger.LogType.Warning );
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Only the counts of the trigger sets are stored, which is all Deserialize reads from them;
	/// ddState is added as the enum value.
	/// </summary>
	public override Dictionary<string, object> Serialize()
	{
		Dictionary<string, object> dict = base.Serialize();
		
		dict.Add( "town1Captured", town1Captured );
		dict.Add( "town2Captured", town2Captured );
		dict.Add( "town3Captured", town3Captured );
		dict.Add( "finalTurnFlag", finalTurnFlag );
		dict.Add( "patrolDialogFlag", patrolDialogFlag );
		dict.Add( "drawbridgeDialogPlayed", drawbridgeDialogPlayed );
		dict.Add( "startup", startup );
		dict.Add( "ddState", ddState );
		dict.Add( "cellSet1_Count", cellSet1.Count );
		dict.Add( "cellSet2_Count", cellSet2.Count );
		dict.Add( "cellSet3_Count", cellSet3.Count );
		
		return dict;
	}
}
