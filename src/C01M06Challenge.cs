/*
 * Scripts one challenge mission on top of BaseScene. It builds the units and points of interest,
 * gives the Decay side its AI goals, and reacts to engine callbacks for turns, captures, deaths,
 * moves and boat arrivals. Story beats follow one pattern: PauseTurn, queue dialog lines,
 * DisplayDialog. OnDialogQueueEmpty then either resumes play or ends the mission if missionState
 * has left Playing. Captures and deaths set flags that OnTurnBegan consumes at the start of the
 * next Decay turn, while Decay groups are sent to ports where OnActorMoved boards them and
 * OnBoatArrived hands out new goals. The mission is won when Archie and Trillian both stand on the
 * dock cells while town2 is held, and lost when either of them dies.
 */
using UnityEngine;
using System.Collections.Generic;
using Bridaro.Common;
using System;

public class C01M06Challenge : BaseScene 
{	
	// Actors...
	
	Actor Archie;
	Actor Trillian;
	Actor Hunter;
	Actor sorceress2;
	Actor flyer;
	Actor Dragon;
	Actor imp1;
	Actor imp2;
	Actor group1FleshHorror;
	Actor group1Gorgon;
	Actor group1Imp;
	Actor group2FleshHorror;
	Actor group2Gorgon;
	Actor group2Imp;
	Actor group3FleshHorror;
	Actor group3Gorgon;
	Actor group3Imp;
	Actor warMachine1;
	Actor warMachine2;
	Actor warMachine3;
	Actor warMachine4;
	Actor militia1;
	Actor militia2;
	Actor militia3;
	Actor monk1;
	Actor wizard1;
	Actor catapult1;
	Actor fleshHorror1;
	Actor skeletalMage1;
	Actor skeleton1;
	Actor flyer1;
	Actor flyer2;
	Actor flyer3;
	Actor tesla1;
	Actor tesla2;
	Actor tesla3;
	Actor tesla4;
	
	// POIs...
	
	Blocker gate;
	/// <summary>
	/// Ports are linked in pairs in CreatePOIs (1-2, 3-4, 5-6, 7-8); only port5 through port8 take
	/// part in the mission's boarding and arrival logic.
	/// </summary>
	Port port1;
	Port port2;
	Port port3;
	Port port4;
	Port port5;
	Port port6;
	Port port7;
	Port port8;
	Ruin  ruin;
	Monolith monolith1;
	Structure  decayCastle;
	Structure  monastery1;
	Structure  tower1;
	Structure  town1;
	Structure  town2;
	Structure  keep1;
	Structure  keep2;
	Structure  keep3;
	Structure  ship;
	
	// Scene...
	
	bool skipIntro = false;
	
	// Mission-specific...
	
	enum LevelStates {Startup, None}
	bool gateDownDialogPlayed = false;
	bool keep1DialogPlayed = false;
	bool libraryDialogPlayed = false;
	/// <summary>
	/// Set by a Decay keep capture in OnKeepCaptured and reset at the start of the next Decay turn,
	/// so each request spawns its group once.
	/// </summary>
	bool spawnGroup1 = false;
	bool spawnGroup2 = false;
	/// <summary>
	/// The Respawned flags allow each war machine one respawn; the doRespawn flags mark a respawn
	/// waiting for the next Decay turn start, when the flag is cleared and the unit set active.
	/// </summary>
	bool warMachine1Respawned = false;
	bool warMachine2Respawned = false;
	bool doWarMachine1Respawn = false;
	bool doWarMachine2Respawn = false;
	bool libraryCaptured = false;
	/// <summary>
	/// Set when Hunter dies and cleared once OnCombatEnded has queued the defeat lines, so those
	/// lines are queued when combat ends and not in OnActorDied.
	/// </summary>
	bool hunterDied = false;
	/// <summary>
	/// One flag per dock dialog; each of the six dialogs in OnActorMoved plays at most once.
	/// </summary>
	bool dockDialog1Played = false;
	bool dockDialog2Played = false;
	bool dockDialog3Played = false;
	bool dockDialog4Played = false;
	bool dockDialog5Played = false;
	bool dockDialog6Played = false;
	
	/// <summary>
	/// Cells that trigger the one-time exit check for Highborn units while the gate stands; the set
	/// is emptied on the first hit, and an empty set disables the check.
	/// </summary>
	HashSet<CellPos> cellSet1;
	/// <summary>
	/// Dock cells. The win and the dock dialogs test Archie's and Trillian's cells against this
	/// set, which nothing changes after Start.
	/// </summary>
	HashSet<CellPos> cellSet2;
	
	/// <summary>
	/// Startup until the intro dialog is read; OnDialogQueueEmpty then moves it to None once, so
	/// the pan to Archie follows the opening line.
	/// </summary>
	LevelStates levelState = LevelStates.Startup;
	
	protected override void OnSceneStart()
	{
		// With skipIntro set, no dialog is queued and the turn isn't paused, so levelState stays
		// Startup until some later dialog empties the queue and triggers the pan then.
		if(skipIntro == true)
			return;
		
		// The turn stays held while the dialog is shown; OnDialogQueueEmpty resumes it.
		PauseTurn();
		
		PanToActor(Hunter);
		QueueDialogText(Hunter, StringTable.GetString("CHALLENGE.C01M06.MISSION_START1.CABUS"));
		DisplayDialog();
	}
	
	protected override void OnCombatEnded()
	{
		base.OnCombatEnded();
		
		// The defeat lines wait for combat to end, and clearing the flag afterwards makes them
		// play once per death.
		if(hunterDied == true)
		{
			PauseTurn();

			QueueDialogText(Hunter, StringTable.GetString("STORY.C01M06.CABUS_DEFEATED1.CABUS"));
			QueueDialogText(Archie, StringTable.GetString("STORY.C01M06.CABUS_DEFEATED2.ARCHIE"));
			QueueDialogText(Hunter, StringTable.GetString("STORY.C01M06.CABUS_DEFEATED3.CABUS"));
			QueueDialogText(Trillian, StringTable.GetString("STORY.C01M06.CABUS_DEFEATED4.TRILLIAN"));
			
			DisplayDialog();
			
			hunterDied = false;
		}
	}
	
	//======================================================================================
	#region Override methods...
			
	protected override void OnDialogQueueEmpty()
	{
		base.OnDialogQueueEmpty();
		
		// A win or loss set elsewhere (dock arrival, hero death) takes effect only here, after its
		// dialog is read, and the turn is not resumed in that case; MissionOver gets true only for
		// Won.
		if(missionState != MissionStates.Playing)
		{
			MissionOver(missionState == MissionStates.Won ? true : false);
			return;
		}
		
		ResumeTurn();
		
		switch(levelState)
		{
		case LevelStates.Startup:
			levelState = LevelStates.None;
			PanZoomToActor(Archie);
			break;
		}
	}

	protected override void OnCameraPanFinished() //===================================
	{
		base.OnCameraPanFinished();
		
	}
	
	protected override void OnTurnBegan(Constants.FactionType faction, int turn)//===================================
	{
		Logger.LogMessage("OnTurnStarted... Faction: "+faction.ToString()+", turn: "+turn.ToString());
		
		// Deferred work from deaths and keep captures runs at the start of Decay's own turn, not
		// inside the callbacks that requested it.
		if(faction == Constants.FactionType.Decay)
		{
			if(doWarMachine1Respawn == true)
			{
				doWarMachine1Respawn = false;
				// The war machine was already reset and moved to decayCastle's cell in
				// OnActorDied; setting it active here brings it back into play.
				warMachine1.IsActive = true;
			}
			
			if(doWarMachine2Respawn == true)
			{
				doWarMachine2Respawn = false;
				warMachine2.IsActive = true;
			}
			
			if(spawnGroup1 == true)
			{
				spawnGroup1 = false;
				SpawnActor(group1FleshHorror);
				SpawnActor(group1Gorgon);
				SpawnActor(group1Imp);	
				// Group1 heads for port8, where OnActorMoved boards each member once it ends a
				// move one cell away.
				MoveGroupToPort(1,port8);	
			}
			
			if(spawnGroup2 == true)
			{
				spawnGroup2 = false;
				SpawnActor(group2FleshHorror);
				SpawnActor(group2Gorgon);
				SpawnActor(group2Imp);
				MoveGroupToPort(2,port6);
				// Group3 gets the same guard goal on keep1 here and again in OnKeepCaptured when
				// keep2 falls.
				SetGoal(group3FleshHorror, new AIGoalGuard(keep1,3));
				SetGoal(group3Gorgon,new AIGoalGuard(keep1,3));
				SetGoal(group3Imp, new AIGoalGuard(keep1,3));
			}
		}
		else if(faction == Constants.FactionType.Highborn)
		{
			// At each Highborn turn start these Decay units are restored to full hitpoints, so
			// damage that doesn't kill one before the next Highborn turn begins is lost. skeleton1
			// and the units spawned by structures are not in this list.
			warMachine1.Hitpoints = warMachine1.MaxHitpoints;
			warMachine2.Hitpoints = warMachine2.MaxHitpoints;
			warMachine3.Hitpoints = warMachine3.MaxHitpoints;
			warMachine4.Hitpoints = warMachine4.MaxHitpoints;
			Hunter.Hitpoints = Hunter.MaxHitpoints;
			imp1.Hitpoints = imp1.MaxHitpoints;
			imp2.Hitpoints = imp2.MaxHitpoints;
			group1FleshHorror.Hitpoints = group1FleshHorror.MaxHitpoints;
			group2FleshHorror.Hitpoints = group2FleshHorror.MaxHitpoints;
			group3FleshHorror.Hitpoints = group3FleshHorror.MaxHitpoints;
			group1Gorgon.Hitpoints = group1Gorgon.MaxHitpoints;
			group2Gorgon.Hitpoints = group2Gorgon.MaxHitpoints;
			group3Gorgon.Hitpoints = group3Gorgon.MaxHitpoints;
			group1Imp.Hitpoints = group1Imp.MaxHitpoints;
			group2Imp.Hitpoints = group2Imp.MaxHitpoints;
			group3Imp.Hitpoints = group3Imp.MaxHitpoints;
			catapult1.Hitpoints = catapult1.MaxHitpoints;
			skeletalMage1.Hitpoints = skeletalMage1.MaxHitpoints;
			fleshHorror1.Hitpoints = fleshHorror1.MaxHitpoints;
		}
	}
	
	protected override void OnTownCaptured(Structure town, Constants.FactionType oldFaction, Constants.FactionType newFaction)//===================================
	{
		if (town == town1)
		{
			// Each Highborn capture of town1 lowers the gate. A Decay capture raises it again.
			if(newFaction == Constants.FactionType.Highborn) 
			{
				// Deactivating the blocker opens the gate, and OnActorMoved's exit check needs
				// gate.IsActive, so that check stops firing while town1 is Highborn's.
				gate.IsActive = false;
				gateDownDialogPlayed = true;
				PauseTurn();
				ResumeTurn();
				
			}
			else if(newFaction == Constants.FactionType.Decay)
				gate.IsActive = true;
		}
		
		if(town == town2)
		{
			// Only the first Highborn capture sets libraryDialogPlayed; later Highborn captures
			// just set libraryCaptured again.
			if(newFaction == Constants.FactionType.Highborn && libraryDialogPlayed == false) 
			{
				libraryDialogPlayed = true;
				// libraryCaptured follows who holds town2. A Decay recapture clears it, which
				// blocks the win at the dock.
				libraryCaptured = true;
				PauseTurn();
				ResumeTurn();
			}
			else if(newFaction == Constants.FactionType.Highborn)
				libraryCaptured = true;
			else if(newFaction == Constants.FactionType.Decay)
				libraryCaptured = false;
		}
	}
	
	protected override void OnKeepCaptured(Structure keep, Constants.FactionType oldFaction, Constants.FactionType newFaction)//===================================
	{
		base.OnKeepCaptured(keep,oldFaction,newFaction);
		
		if(keep == keep1)
		{
			// The first Highborn capture of keep1 only records keep1DialogPlayed; later Highborn
			// captures fall through with no effect.
			if(newFaction == Constants.FactionType.Highborn && keep1DialogPlayed == false) 
			{
				PauseTurn();
				keep1DialogPlayed = true;
				ResumeTurn();
				
			}
			else if(newFaction == Constants.FactionType.Decay)
			{
				// When Decay retakes keep1, war machines and militia switch to guard goals and
				// group1 is queued to spawn at the next Decay turn start.
				SetGoal(warMachine2, new AIGoalGuard(keep1,3));
				SetGoal(warMachine1, new AIGoalGuard(monolith1,3));
				SetGoal(militia2, new AIGoalGuard(monolith1,3));
				SetGoal(militia3, new AIGoalGuard(monolith1,3));
				spawnGroup1 = true;
			}
		}
		
		if(keep == keep2)
		{
			if(newFaction == Constants.FactionType.Decay)
			{
				// Losing keep2 to Decay sends warMachine2 against keep1, queues group2's spawn,
				// and sets group3 to guard keep1.
				SetGoal(warMachine2, new AIGoalAttack(keep1));
				spawnGroup2 = true;
				SetGoal(group3FleshHorror, new AIGoalGuard(keep1,3));
				SetGoal(group3Gorgon,new AIGoalGuard(keep1,3));
				SetGoal(group3Imp, new AIGoalGuard(keep1,3));
			}
		}
	}
	
	protected override void OnActorDied(Actor actor, Actor attacker) //===================================
	{
		base.OnActorDied(actor,attacker);
		
		if(actor == Hunter)
		{
			hunterDied = true;
		}
		
		if(actor == Archie)
		{
			// Setting Lost makes OnDialogQueueEmpty call MissionOver(false) once these lines have
			// been read.
			missionState = MissionStates.Lost;
			
			PauseTurn();

			QueueDialogText(Archie, StringTable.GetString("STORY.C01M06.ARCHIE_KILLED_LOSE1.ARCHIE"));
			QueueDialogText(Hunter, StringTable.GetString("STORY.C01M06.ARCHIE_KILLED_LOSE2.CABUS"));
			QueueDialogText(Archie, StringTable.GetString("STORY.C01M06.ARCHIE_KILLED_LOSE3.ARCHIE"));
			
			DisplayDialog();
		}
		
		if(actor == Trillian)
		{
			missionState = MissionStates.Lost;
			
			PauseTurn();

			QueueDialogText(Trillian, StringTable.GetString("STORY.C01M06.TRILLIAN_KILLED_LOSE1.TRILLIAN"));
			QueueDialogText(Hunter, StringTable.GetString("STORY.C01M06.TRILLIAN_KILLED_LOSE2.CABUS"));
			QueueDialogText(Trillian, StringTable.GetString("STORY.C01M06.TRILLIAN_KILLED_LOSE3.TRILLIAN"));
			
			DisplayDialog();
		}

		// Each war machine respawns at most once and only while decayCastle belongs to Decay.
		// ResetStats and the move to the castle cell happen now; the unit returns to play at the
		// next Decay turn start.
		if(actor == warMachine1 && warMachine1Respawned == false && decayCastle.FactionType == Constants.FactionType.Decay)
		{
			warMachine1Respawned = true;
			doWarMachine1Respawn = true;
			warMachine1.ResetStats();
			warMachine1.CellPosition = decayCastle.CellPosition;
		}
		
		// Same rule as warMachine1, with its own pair of flags.
		if(actor == warMachine2 && warMachine2Respawned == false && decayCastle.FactionType == Constants.FactionType.Decay)
		{
			warMachine2Respawned = true;
			doWarMachine2Respawn = true;
			warMachine2.ResetStats();
			warMachine2.CellPosition = decayCastle.CellPosition;
		}
	}
	
	
	protected override void OnActorMoved(Actor actor, Map.Cell cell) //===================================
	{
		// While Loading is set, the method returns before base handling, so no boarding, exit
		// check or dock check runs.
		if (Loading) return;
		
		base.OnActorMoved(actor,cell);
		
		// Listed Decay units that end a move one cell from port8 are put on board and the rest of
		// the method is skipped; port8 is linked to port7.
		int distance = Distance(actor, port8);
		
		if(distance == 1)
		{
			if(actor == warMachine1 || actor == imp1 || actor == imp2 || actor == group1FleshHorror || actor == group1Gorgon
			   || actor == group1Imp)
			{
				port8.BoardUnit(actor);
				return;
			}
		}
		
		// Same for port6, linked to port5, with groups 2 and 3 and war machines 2 and 3.
		distance = Distance(actor, port6);
		
		if(distance == 1)
		{
			if(actor == warMachine2 || actor == warMachine3 || actor == group3FleshHorror || actor == group3Gorgon
			   || actor == group3Imp || actor == group2FleshHorror || actor == group2Gorgon
			   || actor == group2Imp)
			{
				port6.BoardUnit(actor);
				return;
			}
		}
		
		// Everything below reacts only to moves by non-Decay units.
		if(actor.FactionType == Constants.FactionType.Decay)
			return;
		
		// Change mission to Won...
		
		CellPos iter = new CellPos();
		
		iter.x = cell.x;
		iter.y = cell.y;
		
		// Count > 0 makes this check fire once: the first matching move while the gate is still
		// active empties the set.
		if(cellSet1.Count > 0 && cellSet1.Contains(iter) && gate.IsActive == true) // exit castle
		{
			cellSet1.Clear();
			
			PauseTurn();
			ResumeTurn();
		}
		
		// The dock test reads Archie's and Trillian's current cells, not the moved actor's, so any
		// Highborn move re-evaluates it; for example, if the library is taken while both already
		// stand on the dock, the next Highborn move wins.
		CellPos cellIter1 = new CellPos();
		CellPos cellIter2 = new CellPos();
		
		cellIter1.x = Archie.CellPosition.x;
		cellIter1.y = Archie.CellPosition.y;
		
		cellIter2.x = Trillian.CellPosition.x;
		cellIter2.y = Trillian.CellPosition.y;
		
		if(cellSet2.Contains(cellIter1) && cellSet2.Contains(cellIter2)) // both at dock
		{
			// Win path: a Mage hero is created only to speak the passenger lines and isn't added
			// to the map here. With missionState Won, OnDialogQueueEmpty ends the mission as won
			// after the dialog.
			if(libraryCaptured == true && dockDialog1Played == false)
			{
				dockDialog1Played = true;
				
				Actor passenger = Hero.CreateInstance(Constants.UnitType.Mage);
				missionState = MissionStates.Won;
				
				PauseTurn();
				
				QueueDialogText(Archie, StringTable.GetString("STORY.C01M06.ON_BOAT1.ARCHIE"));
				QueueDialogText(passenger, StringTable.GetString("STORY.C01M06.ON_BOAT2.ENZO"));
				QueueDialogText(Trillian, StringTable.GetString("STORY.C01M06.ON_BOAT3.TRILLIAN"));
				QueueDialogText(passenger, StringTable.GetString("STORY.C01M06.ON_BOAT4.ENZO"));
				QueueDialogText(Archie, StringTable.GetString("STORY.C01M06.ON_BOAT5.ARCHIE"));
				QueueDialogText(passenger, StringTable.GetString("STORY.C01M06.ON_BOAT6.ENZO"));
				
				DisplayDialog();
			}
			
			// This dialog plays once, and the win stays reachable later because dockDialog1Played
			// is a separate flag.
			if(libraryCaptured == false && dockDialog2Played == false)
			{
				PauseTurn();
				dockDialog2Played = true;
			
				QueueDialogText(Archie, StringTable.GetString("STORY.C01M06.BOTH_AT_DOCK_NO_LIBRARY1.ARCHIE"));
				QueueDialogText(Trillian, StringTable.GetString("STORY.C01M06.BOTH_AT_DOCK_NO_LIBRARY2.TRILLIAN"));
				
				DisplayDialog();
			}
			
			return;
		}
		
		// Only Archie on the dock: each of the two variants plays once, chosen by libraryCaptured
		// at the time of the move.
		if(cellSet2.Contains(cellIter1) && !cellSet2.Contains(cellIter2)) // archie at dock
		{
			if(libraryCaptured == true && dockDialog3Played == false)
			{
				dockDialog3Played = true;
				PauseTurn();
				
				QueueDialogText(Archie, StringTable.GetString("STORY.C01M06.ARCHIE.AT.GOAL.ARCHIE"));
				
				DisplayDialog();
			}
			
			if(libraryCaptured == false && dockDialog4Played == false)
			{
				dockDialog4Played = true;
				PauseTurn();
			
				QueueDialogText(Archie, StringTable.GetString("STORY.C01M06.LIBRARY_NOT_CAPTURED_ARCHIE1.ARCHIE"));
				QueueDialogText(Trillian, StringTable.GetString("STORY.C01M06.LIBRARY_NOT_CAPTURED_ARCHIE2.TRILLIAN"));
				
				DisplayDialog();
			}
			
			return;
		}	
		
		// Mirror of the Archie case, for Trillian alone on the dock.
		if(cellSet2.Contains(cellIter2) && !cellSet2.Contains(cellIter1)) // trillian at dock
		{
			if(libraryCaptured == true && dockDialog5Played == false)
			{
				dockDialog5Played = true;
				PauseTurn();
				
				QueueDialogText(Trillian, StringTable.GetString("STORY.C01M06.TRILLIAN.AT.GOAL.TRILLIAN"));
				DisplayDialog();
			}
			
			if(libraryCaptured == false && dockDialog6Played == false)
			{
				dockDialog6Played = true;
				PauseTurn();
			
				QueueDialogText(Trillian, StringTable.GetString("STORY.C01M06.LIBRARY_NOT_CAPTURED_TRILLIAN1.TRILLIAN"));
				QueueDialogText(Archie, StringTable.GetString("STORY.C01M06.LIBRARY_NOT_CAPTURED_TRILLIAN2.ARCHIE"));
				
				DisplayDialog();
			}
			
			return;
		}
	}
	
	protected override void OnMonasteryCaptured(Structure monestary, Constants.FactionType oldFaction, Constants.FactionType newFaction) //===================================
	{
		// Any capture, by whichever faction, makes the monastery spawn a unit; base handling isn't
		// called.
		monestary.SpawnUnit();
	}
	
	protected override void OnStructureSpawnedUnit(Structure structure, Actor actor)
	{
		base.OnStructureSpawnedUnit(structure, actor);
		// The militia fields follow the newest unit each keep spawned, so later SetGoal calls in
		// OnKeepCaptured target that unit; only keep1's spawn gets a goal here.
		if(structure == keep1)
		{
			militia1 = actor;
			SetGoal(militia1, new AIGoalGuard(monolith1,3));
		}
		else if(structure == keep2)
		{
			militia2 = actor;
		}
		else if(structure == keep3)
		{
			militia3 = actor;
		}
	}
	
	protected override void OnBoatArrived(Port destination, Actor passenger)
	{
		base.OnBoatArrived(destination, passenger);
		
		Bridaro.Common.Logger.LogMessage(passenger.ToString()+" arrived at "+destination.ToString());
		
		// Arrivals at port7, the partner of port8. warMachine1's arrival chains the next moves:
		// group3 and war machines 2 and 3 head for port6, and the imp pair heads for port8.
		if(destination == port7)
		{
			if(passenger == warMachine1)
			{
				MoveGroupToPort(3,port6);
				
				SetGoal(passenger, new AIGoalGuard(keep3,3));
				
				// Group 0 is imp1 and imp2, which guarded warMachine1 until now.
				MoveGroupToPort(0,port8);
			}
			
			if(passenger == imp1 || passenger == imp2 || passenger == group1FleshHorror || passenger == group1Gorgon
			   || passenger == group1Imp)
			{
				SetGoal(passenger, new AIGoalGuard(keep3,3));
			}
		}
		// At port5, warMachine2 goes after keep2, group3 guards warMachine2, and group2 with
		// warMachine3 guard keep2.
		if(destination == port5)
		{
			if(passenger == warMachine2)
			{
				SetGoal(warMachine2, new AIGoalAttack(keep2));
			}
			if(passenger == group3FleshHorror || passenger == group3Gorgon || passenger == group3Imp)
			{
				SetGoal(passenger, new AIGoalGuard(warMachine2,5));
			}
			if(passenger == group2FleshHorror || passenger == group2Gorgon || passenger == group2Imp
			   || passenger == warMachine3)
			{
				SetGoal(passenger, new AIGoalGuard(keep2,3));
			}
		}
	}
	
	/// <summary>
	/// Maps a group number to its members and gives each an AIGoalMoveTo the port: 0 is imp1 and
	/// imp2, 1 to 3 are the named groups, and 3 also includes warMachine2 and warMachine3. Any
	/// other number does nothing.
	/// </summary>
	private void MoveGroupToPort(int group, Port port)
	{
		switch(group)
		{
		case 0:
			SetGoal(imp1, new AIGoalMoveTo(port));
			SetGoal(imp2, new AIGoalMoveTo(port));
			break;
		case 1:
			SetGoal(group1FleshHorror, new AIGoalMoveTo(port));
			SetGoal(group1Gorgon, new AIGoalMoveTo(port));
			SetGoal(group1Imp, new AIGoalMoveTo(port));
			break;
		case 2:
			SetGoal(group2FleshHorror, new AIGoalMoveTo(port));
			SetGoal(group2Gorgon, new AIGoalMoveTo(port));
			SetGoal(group2Imp, new AIGoalMoveTo(port));
			break;
		case 3:
			SetGoal(group3FleshHorror, new AIGoalMoveTo(port));
			SetGoal(group3Gorgon, new AIGoalMoveTo(port));
			SetGoal(group3Imp, new AIGoalMoveTo(port));
			SetGoal(warMachine3, new AIGoalMoveTo(port));
			SetGoal(warMachine2, new AIGoalMoveTo(port));
			break;
		}
	}
	
	#endregion
	//======================================================================================
	#region Mission asset creation...
	
	protected override void CreateUnits()//===================================
	{		
		Hunter = new Cabus();
		// Arguments after the faction are the x and y cell. The last argument is true for every
		// unit except group1 and group2, which OnTurnBegan later brings in with SpawnActor.
		AddActor(Hunter, Constants.FactionType.Decay, 12,2, true);
		SetReactionRadius(Hunter, 5);
		
		catapult1 = Actor.CreateInstance(Constants.UnitType.Catapult);
		AddActor(catapult1, Constants.FactionType.Decay, 17,12, true);
		// The generic units each get a Tag; Hunter, Archie and Trillian get none.
		catapult1.Tag = "catapult1";
		SetReactionRadius(catapult1, 3);
		
		fleshHorror1 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
		AddActor(fleshHorror1, Constants.FactionType.Decay, 22,14, true);
		fleshHorror1.Tag = "fleshHorror1";
		SetReactionRadius(fleshHorror1, 5);
		
		imp1 = Actor.CreateInstance(Constants.UnitType.Imp);
		AddActor(imp1, Constants.FactionType.Decay, 15,7, true);
		imp1.Tag = "imp1";
		
		imp2 = Actor.CreateInstance(Constants.UnitType.Imp);
		AddActor(imp2, Constants.FactionType.Decay, 13,7, true);
		imp2.Tag = "imp2";
		
		group1FleshHorror = Actor.CreateInstance(Constants.UnitType.FleshHorror);
		AddActor(group1FleshHorror, Constants.FactionType.Decay, 10,10,false);
		group1FleshHorror.Tag = "group1FleshHorror";
		
		group1Gorgon = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(group1Gorgon, Constants.FactionType.Decay, 10,9,false);
		group1Gorgon.Tag = "group1Gorgon";
		
		group1Imp = Actor.CreateInstance(Constants.UnitType.Imp);
		AddActor(group1Imp, Constants.FactionType.Decay, 10,8,false);
		group1Imp.Tag = "group1Imp";
		
		group2FleshHorror = Actor.CreateInstance(Constants.UnitType.FleshHorror);
		AddActor(group2FleshHorror, Constants.FactionType.Decay, 3,3,false);
		group2FleshHorror.Tag = "group2FleshHorror";
		
		group2Gorgon = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(group2Gorgon, Constants.FactionType.Decay, 4,4,false);
		group2Gorgon.Tag = "group2Gorgon";
		
		group2Imp = Actor.CreateInstance(Constants.UnitType.Imp);
		AddActor(group2Imp, Constants.FactionType.Decay, 5,3,false);
		group2Imp.Tag = "group2Imp";
		
		group3FleshHorror = Actor.CreateInstance(Constants.UnitType.FleshHorror);
		AddActor(group3FleshHorror, Constants.FactionType.Decay, 4,3,true);
		group3FleshHorror.Tag = "group3FleshHorror";
		
		group3Gorgon = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(group3Gorgon, Constants.FactionType.Decay, 4,2,true);
		group3Gorgon.Tag = "group3Gorgon";
		
		group3Imp = Actor.CreateInstance(Constants.UnitType.Imp);
		AddActor(group3Imp, Constants.FactionType.Decay, 3,2,true);
		group3Imp.Tag = "group3Imp";
		
		skeletalMage1 = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
		AddActor(skeletalMage1, Constants.FactionType.Decay, 19,13,true);
		skeletalMage1.Tag = "skeletalMage1";
		SetReactionRadius(skeletalMage1, 3);
		
		skeleton1 = Actor.CreateInstance(Constants.UnitType.Skeleton);
		AddActor(skeleton1, Constants.FactionType.Decay, 21,10,true);
		skeleton1.Tag = "skeleton1";
		SetReactionRadius(skeleton1, 3);
		
		// warMachine1 leads the first convoy: SetAIGoals sends it to port8 with imp1 and imp2
		// guarding it.
		warMachine1 = Actor.CreateInstance(Constants.UnitType.WarMachine);
		AddActor(warMachine1, Constants.FactionType.Decay, 13,8,true);
		warMachine1.Tag = "warMachine1";
		
		warMachine2 = Actor.CreateInstance(Constants.UnitType.WarMachine);
		AddActor(warMachine2, Constants.FactionType.Decay, 3,4,true);
		warMachine2.Tag = "warMachine2";
		SetReactionRadius(warMachine2, 2);
		
		warMachine3 = Actor.CreateInstance(Constants.UnitType.WarMachine);
		AddActor(warMachine3, Constants.FactionType.Decay, 5,4,true);
		warMachine3.Tag = "warMachine3";
		SetReactionRadius(warMachine3, 2);
		
		warMachine4 = Actor.CreateInstance(Constants.UnitType.WarMachine);
		AddActor(warMachine4, Constants.FactionType.Decay, 12,3,true);
		warMachine4.Tag = "warMachine4";
		
		// Both heroes are Highborn. The death of either loses the mission, and their cells decide
		// the win.
		Archie = Hero.CreateInstance(Constants.UnitType.Paladin);
		AddActor(Archie, Constants.FactionType.Highborn, 20,5,true);
		
		Trillian = Hero.CreateInstance(Constants.UnitType.Rogue);
		AddActor(Trillian, Constants.FactionType.Highborn, 20,21,true);
		
		flyer1 = Actor.CreateInstance(Constants.UnitType.Flyer);
		AddActor(flyer1, Constants.FactionType.Highborn, 21,22,true);
		flyer1.Tag = "flyer1";
		
		flyer2 = Actor.CreateInstance(Constants.UnitType.Flyer);
		AddActor(flyer2, Constants.FactionType.Highborn, 21,21,true);
		flyer2.Tag = "flyer2";
		
		tesla1 = Actor.CreateInstance(Constants.UnitType.Tesla);
		AddActor(tesla1, Constants.FactionType.Highborn, 21,4,true);
		tesla1.Tag = "tesla1";
		
		tesla2 = Actor.CreateInstance(Constants.UnitType.Tesla);
		AddActor(tesla2, Constants.FactionType.Highborn, 20,4,true);
		tesla2.Tag = "tesla2";
		
		tesla3 = Actor.CreateInstance(Constants.UnitType.Tesla);
		AddActor(tesla3, Constants.FactionType.Highborn, 21,5,true);
		tesla3.Tag = "tesla3";
		
		tesla4 = Actor.CreateInstance(Constants.UnitType.Tesla);
		AddActor(tesla4, Constants.FactionType.Highborn, 19,5,true);
		tesla4.Tag = "tesla4";
	}
	
	protected override void CreatePOIs() //===================================
	{
		// The gate starts active and Decay-owned; town1's owner switches it in OnTownCaptured.
		gate = Blocker.CreateInstance(Constants.PoiType.Blocker);
		AddPOI(gate,Constants.FactionType.Decay, 21,9,true);
		
		decayCastle = (Structure)Structure.CreateInstance(Constants.PoiType.EvilCastle);
		AddPOI(decayCastle,Constants.FactionType.Decay, 11,7,true);
		
		monastery1 = (Structure)Structure.CreateInstance(Constants.PoiType.Monastery);
		AddPOI(monastery1,Constants.FactionType.Decay, 15,6,true);
		// SpawnUnit's return value is kept so SetAIGoals can give monk1, militia3 and wizard1
		// their goals, and these assignments must happen before SetAIGoals runs.
		monk1 = monastery1.SpawnUnit();
		
		keep3 = (Structure)Structure.CreateInstance(Constants.PoiType.Keep);
		AddPOI(keep3,Constants.FactionType.Decay, 4,3,true);
		militia3 = keep3.SpawnUnit();
		
		tower1 = (Structure)Structure.CreateInstance(Constants.PoiType.Tower);
		AddPOI(tower1,Constants.FactionType.Decay, 17,16,true);
		wizard1 = tower1.SpawnUnit();
		
		town1 = (Structure)Structure.CreateInstance(Constants.PoiType.Town);
		AddPOI(town1,Constants.FactionType.Decay, 20,11,true);
		
		town2 = (Structure)Structure.CreateInstance(Constants.PoiType.Town);
		AddPOI(town2,Constants.FactionType.Decay, 14,4,true);
		
		ship = (Structure)Structure.CreateInstance(Constants.PoiType.Ship);
		AddPOI(ship,Constants.FactionType.Neutral, 10,3,true);
		ship.Rotation = 90;
		
		// This second monastery is kept in no field, yet OnMonasteryCaptured still handles it
		// because it acts on its argument.
		PointOfInterest poi = Structure.CreateInstance(Constants.PoiType.Monastery);
		AddPOI(poi,Constants.FactionType.Neutral, 1,17,true);
		
		keep1 = (Structure)Structure.CreateInstance(Constants.PoiType.Keep);
		AddPOI(keep1,Constants.FactionType.Neutral, 6,18,true);
		
		keep2 = (Structure)Structure.CreateInstance(Constants.PoiType.Keep);
		AddPOI(keep2,Constants.FactionType.Neutral, 2,12,true);
		
		// Each pair is made by calling Link on the port that received the waypoints: port1 with
		// port2, port3 with port4, port5 with port6, port7 with port8.
		port1 = (Port)Port.CreateInstance();
		AddPOI(port1,Constants.FactionType.Neutral,15,14,true);
		port1.Rotation = 270;
		port1.AddWaypoint(-5,0,-4);
		port1.AddWaypoint(-3,0,-4);
		port1.AddWaypoint(-1,0,-6);
		
		port2 = (Port)Port.CreateInstance();
		AddPOI(port2,Constants.FactionType.Neutral,12,15,true);
		port2.Rotation = 90;
		port1.Link(port2);
		
		port3 = (Port)Port.CreateInstance();
		AddPOI(port3,Constants.FactionType.Neutral,10,21,true);
		port3.Rotation = 215;
		port3.AddWaypoint(3,0,-16);
		port3.AddWaypoint(7,0,-16);
		port3.AddWaypoint(3,0,-14);

		port4 = (Port)Port.CreateInstance();
		AddPOI(port4,Constants.FactionType.Neutral,9,19,true);
		port3.Link(port4);
		
		port5 = (Port)Port.CreateInstance();
		AddPOI(port5,Constants.FactionType.Neutral,3,9,true);
		port5.Rotation = 90;
		port5.AddWaypoint(16,0,6);
		port5.AddWaypoint(17,0,10);
		port5.AddWaypoint(15,0,12);
		
		port6 = (Port)Port.CreateInstance();
		AddPOI(port6,Constants.FactionType.Neutral,4,6,true);
		port5.Link(port6);
		
		port7 = (Port)Port.CreateInstance();
		AddPOI(port7,Constants.FactionType.Neutral,6,3,true);
		port7.Rotation = 90;
		port7.AddWaypoint(10,0,18);
		port7.AddWaypoint(8,0,14);
		port7.AddWaypoint(10,0,10);
		port7.AddWaypoint(9,0,6);
		
		port8 = (Port)Port.CreateInstance();
		AddPOI(port8,Constants.FactionType.Neutral,7,9,true);
		port8.Rotation = 270;
		port7.Link(port8);

		ruin = (Ruin)Ruin.CreateInstance(Constants.IdolType.Random);
		AddPOI(ruin,Constants.FactionType.None,2,22,true);
		
		// Only monolith1 is kept as a field because guard goals use it as a target; the other
		// monoliths are locals.
		monolith1 = (Monolith)Monolith.CreateInstance(SpellType.Enfeeble);
		AddPOI(monolith1,Constants.FactionType.Decay,9,15,true);
		
		Monolith monolith2 = (Monolith)Monolith.CreateInstance(SpellType.PhysicalBoost);
		AddPOI(monolith2,Constants.FactionType.Neutral,10,24,true);
		
		Monolith monolith3 = (Monolith)Monolith.CreateInstance(SpellType.PhysicalWard);
		AddPOI(monolith3,Constants.FactionType.Neutral,23,2,true);
		
		Monolith monolith4 = (Monolith)Monolith.CreateInstance(SpellType.IceStorm);
		AddPOI(monolith4,Constants.FactionType.Neutral,22,15,true);
		
		Monolith monolith5 = (Monolith)Monolith.CreateInstance(SpellType.MagicalWard);
		AddPOI(monolith5,Constants.FactionType.Decay,9,6,true);
		
		Monolith monolith6 = (Monolith)Monolith.CreateInstance(SpellType.MagicalBoost);
		AddPOI(monolith6,Constants.FactionType.Neutral,19,19,true);
		
		Monolith monolith7 = (Monolith)Monolith.CreateInstance(SpellType.Lightning);
		AddPOI(monolith7,Constants.FactionType.Neutral,0,4,true);
	}
		
	#endregion
	//======================================================================================
	#region AI Goals...
	
	protected override void SetAIGoals() //===================================
	{
		// Initial Decay goals. Convoy and imps start moving at once, while the rest guard Hunter,
		// keep3 or tower1.
		SetGoal(warMachine4, new AIGoalGuard(Hunter,2));
		SetGoal(monk1, new AIGoalGuard(Hunter,5));
		SetGoal(militia3, new AIGoalGuard(keep3,3));
		SetGoal(wizard1, new AIGoalGuard(tower1,3));
		SetGoal(warMachine1, new AIGoalMoveTo(port8));
		SetGoal(imp1, new AIGoalGuard(warMachine1,1));
		SetGoal(imp2, new AIGoalGuard(warMachine1,1));
	}

	#endregion
	
	protected override void Start() //===================================
	{
		// Name is set before logging and before base.Start so both see the mission name.
		Name = "C01M06Challenge";

		Logger.LogMessage(Name + " challenge mode enabled.");
		
		mapManager = MapManager.instance;
		
		base.Start();
		
		// The cell sets are built after base.Start. Deserialize can only empty them, so restored
		// games depend on these contents.
		cellSet1 = new HashSet<CellPos>();
		
		cellSet1.Add(new CellPos{x=20,y=8});
		cellSet1.Add(new CellPos{x=21,y=7});
		
		cellSet1.Add(new CellPos{x=19,y=7});
		cellSet1.Add(new CellPos{x=20,y=7});
		cellSet1.Add(new CellPos{x=21,y=7});
		
		cellSet1.Add(new CellPos{x=19,y=6});
		cellSet1.Add(new CellPos{x=20,y=6});
		cellSet1.Add(new CellPos{x=21,y=6});
		cellSet1.Add(new CellPos{x=22,y=6});
		
		cellSet2  = new HashSet<CellPos>();
		
		// The dock is three cells in row y=2, x 11 to 13, near the ship at (10,3).
		cellSet2.Add(new CellPos{x=11,y=2});
		cellSet2.Add(new CellPos{x=12,y=2});
		cellSet2.Add(new CellPos{x=13,y=2});
	}
	
	//======================================================================================
	#region Serialization...
	
	public override bool Deserialize(Dictionary<string, object> dict)//===================================
	{
		// The base result isn't checked; only the mission keys below decide the return value.
		base.Deserialize(dict);
		
		// A missing key or a bad value throws. The warning is logged and false returned, and
		// fields read before the failure keep their new values.
		try 
		{
			gateDownDialogPlayed =  System.Convert.ToBoolean(dict["gateDownDialogPlayed"]);
			keep1DialogPlayed =  System.Convert.ToBoolean(dict["keep1DialogPlayed"]);
			libraryDialogPlayed =  System.Convert.ToBoolean(dict["libraryDialogPlayed"]);
			spawnGroup1 =  System.Convert.ToBoolean(dict["spawnGroup1"]);
			spawnGroup2 =  System.Convert.ToBoolean(dict["spawnGroup2"]);
			warMachine1Respawned =  System.Convert.ToBoolean(dict["warMachine1Respawned"]);
			warMachine2Respawned =  System.Convert.ToBoolean(dict["warMachine2Respawned"]);
			doWarMachine1Respawn =  System.Convert.ToBoolean(dict["doWarMachine1Respawn"]);
			doWarMachine2Respawn =  System.Convert.ToBoolean(dict["doWarMachine2Respawn"]);
			libraryCaptured =  System.Convert.ToBoolean(dict["libraryCaptured"]);
			hunterDied =  System.Convert.ToBoolean(dict["hunterDied"]);
			dockDialog1Played =  System.Convert.ToBoolean(dict["dockDialog1Played"]);
			dockDialog2Played =  System.Convert.ToBoolean(dict["dockDialog2Played"]);
			dockDialog3Played =  System.Convert.ToBoolean(dict["dockDialog3Played"]);
			dockDialog4Played =  System.Convert.ToBoolean(dict["dockDialog4Played"]);
			dockDialog5Played =  System.Convert.ToBoolean(dict["dockDialog5Played"]);
			dockDialog6Played =  System.Convert.ToBoolean(dict["dockDialog6Played"]);
			// levelState must arrive as the enum's name, for example "None", for Enum.Parse to
			// turn it back into the value.
			string levelStateString = dict["levelState"] as string;
			levelState = (LevelStates)(int)Enum.Parse(typeof(LevelStates),levelStateString);
			
			// Only counts are saved. cellSet1 is either still full from Start or emptied by the
			// exit check, so a count of 0 is enough to restore it, and a nonzero count keeps the
			// Start contents.
			int numItems = System.Convert.ToInt32(dict["cellSet1_Count"]);
			
			if(numItems == 0)
			{
				cellSet1.Clear();
			}
			
			numItems = System.Convert.ToInt32(dict["cellSet2_Count"]);
			
			if(numItems == 0)
			{
				cellSet2.Clear();
			}
		}
		catch (Exception e) 
		{
			Logger.LogMessage("An error occurred deserializing "+Name+": "+e.Message,Logger.LogType.Warning);
			return false;
		}
		
		return true;
	}
	
	public override Dictionary<string, object> Serialize() //===================================
	{
		// Keys here must match those Deserialize reads; levelState goes in as the enum value and
		// the cell sets only as counts.
		Dictionary<string, object> dict = base.Serialize();
		
		// Mission-specific...
		
		dict.Add("gateDownDialogPlayed",gateDownDialogPlayed);
		dict.Add("keep1DialogPlayed",keep1DialogPlayed);
		dict.Add("libraryDialogPlayed",libraryDialogPlayed);
		dict.Add("spawnGroup1",spawnGroup1);
		dict.Add("spawnGroup2",spawnGroup2);
		dict.Add("warMachine1Respawned",warMachine1Respawned);
		dict.Add("warMachine2Respawned",warMachine2Respawned);
		dict.Add("doWarMachine1Respawn",doWarMachine1Respawn);
		dict.Add("doWarMachine2Respawn",doWarMachine2Respawn);
		dict.Add("libraryCaptured",libraryCaptured);
		dict.Add("hunterDied",hunterDied);
		dict.Add("dockDialog1Played",dockDialog1Played);
		dict.Add("dockDialog2Played",dockDialog2Played);
		dict.Add("dockDialog3Played",dockDialog3Played);
		dict.Add("dockDialog4Played",dockDialog4Played);
		dict.Add("dockDialog5Played",dockDialog5Played);
		dict.Add("dockDialog6Played",dockDialog6Played);
		dict.Add("levelState",levelState);
		
		dict.Add("cellSet1_Count",cellSet1.Count);
		dict.Add("cellSet2_Count",cellSet2.Count);
		
		return dict;
	}
	#endregion
}
