/*
 * Scripts one challenge mission as a BaseScene subclass. It places units and points of interest,
 * sets AI guard goals, and then reacts to engine callbacks for moves, captures, deaths, spells,
 * forests, turns and camera pans. Most triggers pause the turn, queue dialog and set a state
 * field. OnDialogQueueEmpty then resumes the turn and runs the follow-up step for the current
 * speechState or dialogState, so multi-step sequences advance one step each time a dialog closes.
 * Town captures set gateState and pan to a gate, and OnCameraPanFinished deactivates that gate's
 * blocker. Win and loss come from setting missionState before a dialog, which OnDialogQueueEmpty
 * turns into MissionOver.
 */
using System.Collections.Generic;
using System;

using Bridaro;
using Bridaro.Common;

public class C01M05Challenge : BaseScene
{
	/// <summary>
	/// Gate whose blocker OnCameraPanFinished deactivates when the next pan ends; None means no
	/// gate is pending.
	/// </summary>
	enum GateStates
	{
		Gate1,
		Gate2,
		Gate3,
		Gate4,
		None
	};
	
	/// <summary>
	/// Steps of the opening speech chain. Each speaking step queues dialog and moves to the next
	/// step, and None stops OnDialogQueueEmpty from calling StartupSpeeches.
	/// </summary>
	enum StartupSpeechState
	{
		Gate,
		Dragon,
		Flyer,
		Enzo,
		None
	};

	/// <summary>
	/// Follow-up step that OnDialogQueueEmpty runs after the current dialog closes;
	/// OnCameraPanFinished also acts on Intermediate1.
	/// </summary>
	enum DialogStates
	{
		FirstTownCaptured,
		SecondTownCaptured,
		Intermediate1,
		Intermediate2,
		ThirdTownCaptured,
		Forest10Dialog,
		Done,
		None
	};


	// Actors
	Actor Enzo;
	Actor sorceress1;
	Actor hbArcher ;
	Actor flyer;
	Actor Dragon;
	Actor flyer1;
	Actor flyer2;
	Actor flyer3;
	Actor flyer4;
	Actor flyer5;
	Actor flyer6;
	Actor archer1;
	Actor archer2;
	Actor catapult1;
	Actor catapult2;
	Actor dwarf1;
	Actor dwarf2;
	Actor dwarf3;
	Actor dwarf4;
	Actor imp1;
	Actor imp2;
	Actor imp3;
	Actor imp4;
	Actor tesla;
	Actor wildworm;
	Actor militia1;
	Actor militia2;
	Actor militia3;
	Actor drake1;
	Actor drake2;
	Actor drake3;
	Actor drake4;
	Actor drake5;
	Actor drake6;
	Actor drake7;
	Actor drake8;
	Actor fleshHorror1;
	Actor fleshHorror2;
	Actor fleshHorror3;
	Actor fleshHorror4;
	Actor fleshHorror5;
	Actor fleshHorror6;
	/// <summary>
	/// Created in CreateUnits only when testBool is true, and only the first four are spawned, in
	/// OnSceneStart.
	/// </summary>
	Actor testWarmachine1;
	Actor testWarmachine2;
	Actor testWarmachine3;
	Actor testWarmachine4;
	Actor testWarmachine5;
	Actor testWarmachine6;
	Actor testWarmachine7;

	// Structures
	Structure town1;
	Structure town2;
	Structure town3;
	Structure town4;
	Structure keep1;
	/// <summary>
	/// Decay blockers placed in CreatePOIs; each is deactivated in OnCameraPanFinished after the
	/// pan that follows its town's capture.
	/// </summary>
	Blocker gate1;
	Blocker gate2;
	Blocker gate3;
	Blocker gate4;
	Port port1;
	Port port2;
	Ruin ruin;
	Structure monastery1;
	Structure monastery2;
	Monolith monolith1;
	Monolith monolith2;
	Monolith monolith3;
	
	// Misc unit variables
	bool testBool = false;

	// Triggers
	bool forest2DialogPlayed = false;
	bool forest3DialogPlayed = false;
	bool forest10DialogPlayed = false;
	bool forest11DialogPlayed = false;
	/// <summary>
	/// Set when the roar dialog is queued on a Decay turn. While it is true, OnDialogQueueEmpty has
	/// the Dragon cast DragonFear, and only that spell's completion callback clears it.
	/// </summary>
	bool castDragonFear = false;
	/// <summary>
	/// Set by a FieryBreath cast from any faction and cleared by OnCombatEnded after its dialog, so
	/// a later cast plays the dialog again.
	/// </summary>
	bool fieryBreathCast = false;
	/// <summary>
	/// Chooses which win dialog in OnActorMoved and which loss dialog in OnActorDied is queued.
	/// </summary>
	bool dragonDefeated = false;
	/// <summary>
	/// Armed by entering forest 3 or a cellSet1 cell, and consumed at the start of the next Decay
	/// turn.
	/// </summary>
	bool prepareToCastDragonFear = false;
	/// <summary>
	/// Makes the council warning in cellSet2 play once; after it is true, any non-Decay actor
	/// entering cellSet2 takes the win branch.
	/// </summary>
	bool councilDialogDone = false;
	
	GateStates gateState = GateStates.None;
	DialogStates dialogState = DialogStates.None;
	StartupSpeechState speechState = StartupSpeechState.None;
	
	/// <summary>
	/// Eight cells; the first entry by a non-Decay actor arms the Dragon Fear sequence, and the set
	/// is then emptied.
	/// </summary>
	HashSet<CellPos>cellSet1;
	/// <summary>
	/// Seven cells with x from 3 to 5 and y from 20 to 22 that lead to the council warning or the
	/// win; emptied when the win dialog is queued.
	/// </summary>
	HashSet<CellPos>cellSet2;
	
	/// <summary>
	/// Counts player captures other than town4. It is set to 99 at the third capture, so the
	/// capture switch matches no case afterwards.
	/// </summary>
	int townCaptureCount = 0;
	/// <summary>
	/// When true, OnSceneStart returns before the test spawns and the opening chain.
	/// </summary>
	bool skipIntro = false;

	/// <summary>
	/// Only records the cast; OnCombatEnded queues the dialog.
	/// </summary>
	protected override void OnSpellCast(Spell spell, Constants.FactionType castingFaction)
	{
		if(spell.Type == SpellType.FieryBreath && !fieryBreathCast)
		{
			fieryBreathCast = true;
		}
	}

	protected override void OnCombatEnded()
	{
		if(fieryBreathCast)
		{
			// Matched by the ResumeTurn in OnDialogQueueEmpty once the three lines close.
			PauseTurn();
				
			QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.FIRST_FIERY_BREATH1.DRAGON"));
			QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.FIRST_FIERY_BREATH2.MAGE"));
			QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.FIRST_FIERY_BREATH3.DRAGON"));
			DisplayDialog();
			
			fieryBreathCast = false;
		}	
	}
	
	protected override void OnDialogQueueEmpty()
	{
		// Checked first. When a win or loss was set before the dialog, closing the last line ends
		// the mission, and none of the follow-up steps below run.
		if(missionState != MissionStates.Playing)
		{
			MissionOver(missionState == MissionStates.Won);
			return;
		}
		
		// Releases the PauseTurn that most dialog triggers in this class issue before
		// DisplayDialog.
		ResumeTurn();
		
		// While the opening chain is active, its next step takes over; the base handler, camera
		// restore and dialogState switch are skipped.
		if(speechState != StartupSpeechState.None)
		{
			this.StartupSpeeches();
			return;
		}

		base.OnDialogQueueEmpty();
		
		RestoreCameraPosition();

		// The roar dialog sets castDragonFear, so the spell is cast only after that dialog has
		// closed. The Dragon targets its own cell, and the callback clears the flag and resumes
		// the turn once the spell finishes.
		if(castDragonFear)
		{
			Logger.LogMessage("Casting Dragon Fear spell.", Logger.LogType.Spells);
			(Dragon as Hero).GetSpell(SpellType.DragonFear).Cast(Dragon, Dragon.CellPosition, 
				delegate() { castDragonFear = false; ResumeTurn(); });
		}
		
		// Example after the second counted capture. Closing a dialog in SecondTownCaptured spawns
		// drake3 to drake5 and pans to drake3, giving Intermediate1. The pan end shows a dialog
		// and gives Intermediate2, and closing that dialog restores the camera and gives None.
		switch(dialogState)
		{
			case DialogStates.FirstTownCaptured:
				RestoreCameraPosition();
			break;
				
			case DialogStates.SecondTownCaptured:
			
				// Saved so that the Intermediate2 step can bring the camera back after the drakes
				// have been shown.
				SaveCameraPosition();
				
				dialogState = DialogStates.Intermediate1;
				
				SpawnActor(drake3);
				SpawnActor(drake4);
				SpawnActor(drake5);
				
				// When this pan ends, OnCameraPanFinished sees Intermediate1 and shows the next
				// dialog.
				PanZoomToActor(drake3);
				
			break;
			
			case DialogStates.Intermediate1:
			
				// If a dialog closes while the state is still Intermediate1, this advances it, so
				// the pan-finished handler no longer shows its dialog.
				dialogState = DialogStates.Intermediate2;
				
			break;
			
			case DialogStates.Intermediate2:
			
				dialogState = DialogStates.None;
				RestoreCameraPosition();
				
			break;
			
			case DialogStates.ThirdTownCaptured:
			
				// Raises the Dragon's reaction radius from the 0 set in CreateUnits.
				SetReactionRadius(Dragon, 4);
			
				SaveCameraPosition();
				
				PanZoomToActor(Dragon);
				
				// The same six flesh horrors are also spawned in case 3 of OnTownCaptured.
				SpawnActor(fleshHorror1);
				SpawnActor(fleshHorror2);
				SpawnActor(fleshHorror3);
				SpawnActor(fleshHorror4);
				SpawnActor(fleshHorror5);
				SpawnActor(fleshHorror6);
				
				PauseTurn();
				QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.3RD_GATE_DRAGON2.DRAGON"));
				QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.3RD_GATE_DRAGON3.MAGE"));
				DisplayDialog();
				
				// With Done, the close of these two lines restores the camera and resets the state
				// to None.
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
	}
	
	/// <summary>
	/// Runs one step of the opening chain per dialog close, in the order Gate, Dragon, Flyer, Enzo,
	/// None. Each speaking step pauses, pans, queues lines and advances speechState before
	/// DisplayDialog, so the next OnDialogQueueEmpty lands on the following step. OnSceneStart
	/// enters the chain at Flyer.
	/// </summary>
	void StartupSpeeches()
	{
		switch(speechState)
		{
			case StartupSpeechState.Gate:
			
				PanZoomToPOI(gate2);
				
				PauseTurn();
				QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.MISSION_START2.MAGE"));
					
				DisplayDialog();
					
				speechState = StartupSpeechState.Dragon;
				
			break;
			
			case StartupSpeechState.Dragon:
			
				PauseTurn();
				
				PanZoomToActor(Dragon);
				
				QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.MISSION_START3.MAGE"));
				QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.MISSION_START4.DRAGON"));
				QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.MISSION_START5.MAGE"));
				QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.MISSION_START6.DRAGON"));
					
				DisplayDialog();
					
				speechState = StartupSpeechState.Flyer;			

			break;
			
			case StartupSpeechState.Flyer:

				PauseTurn();
				
				// Advanced before DisplayDialog, so closing this line reaches the Enzo step.
				speechState = StartupSpeechState.Enzo;
				
				PanZoomToActor(drake2);
				
				QueueDialogText(Enzo, StringTable.GetString("CHALLENGE.C01M05.MISSION_START1.ENZO"));
				 
				DisplayDialog();
				
			break;
			
			case StartupSpeechState.Enzo:
			
				// No dialog is queued in this step, so it ends the chain.
				speechState = StartupSpeechState.None;

				PanToActor(Enzo);

			break;
		
			default:
	
			break;
		}
	}
	
	/// <summary>
	/// Enters the opening chain at Flyer with the turn paused, and shows the dialog queue.
	/// StartupSpeeches takes the chain on from there when OnDialogQueueEmpty runs.
	/// </summary>
	protected override void OnSceneStart()
	{
		if(skipIntro)
		{
			return;
		}

		// The war machines exist only if testBool was also true in CreateUnits.
		if(testBool)
		{
			this.SpawnActor(testWarmachine1);
			this.SpawnActor(testWarmachine2);
			this.SpawnActor(testWarmachine3);
			this.SpawnActor(testWarmachine4);
		}
		
		speechState = StartupSpeechState.Flyer;
		
		PanToActor(Enzo);
		
		PauseTurn();
		
		this.DisplayDialog();
	}
	
	protected override void OnTurnBegan(Constants.FactionType faction, int turn)
	{
		Logger.LogMessage("OnTurnStarted... Faction: " + faction + ", turn: " + turn);

		// On Highborn's second turn the camera position is saved, and the pause is released at
		// once.
		if(faction == Constants.FactionType.Highborn && turn == 2)
		{
			SaveCameraPosition();
			
			PauseTurn();
			ResumeTurn();
		}
		
		// Consumes the flag from forest 3 or cellSet1 at the start of Decay's turn. The spell
		// itself is cast later, in OnDialogQueueEmpty, after this dialog closes.
		if(faction == Constants.FactionType.Decay && prepareToCastDragonFear)
		{
			SaveCameraPosition();
			
			PauseTurn();
			
			PanZoomToActor(Dragon);
			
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
	/// Finishes work that waited for a pan. The gate that the capture handler panned to is
	/// deactivated and gateState is reset, and the Intermediate1 drake reveal shows its dialog.
	/// </summary>
	protected override void OnCameraPanFinished()
	{
		base.OnCameraPanFinished();

		switch(gateState)
		{
			case GateStates.Gate1:
		
				gateState = GateStates.None;
				
				gate1.IsActive = false;
				
				break;
			
			case GateStates.Gate2:
		
				gateState = GateStates.None;
				
				gate2.IsActive = false;

				break;
			
			case GateStates.Gate3:
		
				gateState = GateStates.None;
				
				gate3.IsActive = false;
				
				break;
			
			case GateStates.Gate4:
		
				gateState = GateStates.None;
				
				gate4.IsActive = false;
				
				PauseTurn();
				ResumeTurn();
				
				break;
			
			default:
		
				break;
		}


		if(speechState == StartupSpeechState.Gate)
		{
			SaveCameraPosition();
		}
		
		if(dialogState == DialogStates.Intermediate1)
		{
			// Moved to Intermediate2 before DisplayDialog, so closing this dialog restores the
			// camera in OnDialogQueueEmpty.
			PauseTurn();
			dialogState = DialogStates.Intermediate2;
			
			this.DisplayDialog();
		}
	}
	
	/// <summary>
	/// Reacts only to captures by PlayerFaction. The count picks a story step and the captured town
	/// picks a gate. For example, taking town2 as the second counted town sets dialogState to
	/// SecondTownCaptured, then sets Gate2 and pans to gate2; the pan end deactivates gate2.
	/// </summary>
	protected override void OnTownCaptured(Structure town, Constants.FactionType oldFaction, Constants.FactionType newFaction)
	{
		if(newFaction == PlayerFaction)
		{
			// town4 opens gate4 but never advances the count.
			if(town != town4)
			{
				townCaptureCount++;
			}
			
			switch(townCaptureCount)
			{
				case 1:
					PauseTurn();
					ResumeTurn();
					
				break;
				
				case 2:
					PauseTurn();
					SaveCameraPosition();
					
					// Not acted on here; the next dialog close runs the SecondTownCaptured step.
					dialogState = DialogStates.SecondTownCaptured;
										
					ResumeTurn();
					
				break;
				
				case 3:
					PauseTurn();
					ResumeTurn();
	
					dialogState = DialogStates.ThirdTownCaptured;
					
					// Moves past every case, so later captures change no story state, while the
					// gates below still open.
					townCaptureCount = 99;

					SpawnActor(fleshHorror1);
					SpawnActor(fleshHorror2);
					SpawnActor(fleshHorror3);
					SpawnActor(fleshHorror4);
					SpawnActor(fleshHorror5);
					SpawnActor(fleshHorror6);
					
				break;
			}

			if(town == town1)
			{
				// Set before the pan so that OnCameraPanFinished knows which blocker to
				// deactivate.
				gateState = GateStates.Gate1;
				SaveCameraPosition();
				PanZoomToPOI(gate1);
			}
			
			if(town == town2)
			{
				gateState = GateStates.Gate2;
				SaveCameraPosition();
				PanZoomToPOI(gate2);
			}
			
			if(town == town3)
			{
				gateState = GateStates.Gate3;
				SaveCameraPosition();
				PanZoomToPOI(gate3);
			}
			
			if(town == town4)
			{
				gateState = GateStates.Gate4;
				SaveCameraPosition();
				PanZoomToPOI(gate4);
			}
		}
	}
	
	protected override void OnKeepCaptured(Structure keep, Constants.FactionType oldFaction, Constants.FactionType newFaction)
	{
		// After the base handling, the captured keep spawns a unit.
		base.OnKeepCaptured(keep, oldFaction, newFaction);
		
		keep.SpawnUnit();
	}
	
    protected override void OnMonasteryCaptured(Structure monestary, Constants.FactionType oldFaction, Constants.FactionType newFaction)
	{	  
	  // Unlike OnKeepCaptured, the base handler is not called; the monastery only spawns a unit.
	  monestary.SpawnUnit();
	}

	protected override void OnActorMoved(Actor actor, Map.Cell cell)
	{
		if(Loading) { return; }
		
		base.OnActorMoved(actor, cell);
		
		// Only non-Decay actors can trip the trigger cells.
		if(actor.FactionType == Constants.FactionType.Decay)
			return;
		
		// We need to get the x and y position of this cell (they may not be our plot positions)
		CellPos cellPos = new CellPos();
		cellPos.x = cell.x;
		cellPos.y = cell.y;
		
		// Did the flyers in the sky attack us?
		if(cellSet1.Count > 0 && cellSet1.Contains(cellPos))
		{
			// Cleared so the Dragon Fear sequence is armed once; the Count check above then
			// short-circuits later moves.
			cellSet1.Clear();
			
			prepareToCastDragonFear = true;
		}
		
		// Did someone enter the tower?
		if(cellSet2.Count > 0 && cellSet2.Contains(cellPos))
		{
			// A non-Enzo actor arriving before the warning gets the council line. Enzo at any
			// time, or any non-Decay actor after the warning, ends the mission as a win, and
			// dragonDefeated chooses the dialog.
			if(actor != Enzo && !councilDialogDone)
			{
				councilDialogDone = true;
				
				PauseTurn();
				QueueDialogText(StringTable.GetString("STORY.C01M05.NAME_COUNCIL"), 
					StringTable.GetString("STORY.C01M05.COUNCIL_SOMEBODY_ENTERED1.TOWER"), 
					Constants.FactionType.Highborn, 
					string.Empty, // Empty portrait string means use faction intro
					false); // No voice-over
		
				DisplayDialog();
			}
			else
			{
				// Emptied first, so later moves into these cells cannot queue the win dialog
				// twice.
				cellSet2.Clear();
			
				if(dragonDefeated)
				{
					PauseTurn();
					
					// Set before queuing, so the close of the last line ends the mission through
					// OnDialogQueueEmpty.
					missionState = MissionStates.Won;
					
					QueueDialogText(StringTable.GetString("STORY.C01M05.NAME_COUNCIL"), 
						StringTable.GetString("STORY.C01M05.WIN_&_DRAGON_DEFEATED1.COUNCIL"), 
						Constants.FactionType.Highborn, 
						string.Empty, // Empty portrait string means use faction intro
						false); // No voice-over		
					QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.WIN_&_DRAGON_DEFEATED2.MAGE"));
					QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.WIN_&_DRAGON_DEFEATED3.DRAGON"));
					QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.WIN_&_DRAGON_DEFEATED4.MAGE"));
					QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.WIN_&_DRAGON_DEFEATED5.DRAGON"));
					QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.WIN_&_DRAGON_DEFEATED6.MAGE"));
					QueueDialogText(StringTable.GetString("STORY.C01M05.NAME_COUNCIL"), 
						StringTable.GetString("STORY.C01M05.WIN_&_DRAGON_DEFEATED7.COUNCIL"), 
						Constants.FactionType.Highborn, 
						string.Empty, // Empty portrait string means use faction intro
						false); // No voice-over		
					QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.WIN_&_DRAGON_DEFEATED8.MAGE"));
					DisplayDialog();
				}
				else
				{
					// The mission is won even though the dragon survives; closing the last line
					// calls MissionOver with a win.
					PauseTurn();
					
					missionState = MissionStates.Won;
					
					QueueDialogText(StringTable.GetString("STORY.C01M05.NAME_COUNCIL"), 
						StringTable.GetString("STORY.C01M05.WIN_&_DRAGON_NOT_DEFEATED1.COUNCIL"), 
						Constants.FactionType.Highborn, 
						string.Empty, // Empty portrait string means use faction intro
						false); // No voice-over		
					QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.WIN_&_DRAGON_NOT_DEFEATED2.MAGE"));
					QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.WIN_&_DRAGON_NOT_DEFEATED3.DRAGON"));
					QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.WIN_&_DRAGON_NOT_DEFEATED4.MAGE"));
					QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.WIN_&_DRAGON_NOT_DEFEATED5.DRAGON"));
					QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.WIN_&_DRAGON_NOT_DEFEATED6.MAGE"));
					QueueDialogText(StringTable.GetString("STORY.C01M05.NAME_COUNCIL"), 
						StringTable.GetString("STORY.C01M05.WIN_&_DRAGON_NOT_DEFEATED7.COUNCIL"), 
						Constants.FactionType.Highborn, 
						string.Empty, // Empty portrait string means use faction intro
						false); // No voice-over		
					QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.WIN_&_DRAGON_NOT_DEFEATED8.MAGE"));
					DisplayDialog();
				}
			}
		}
				
	}

	/// <summary>
	/// The Dragon's death only records dragonDefeated and queues a line, and the mission continues.
	/// Enzo's death sets Lost, and dragonDefeated chooses the dialog.
	/// </summary>
	protected override void OnActorDied(Actor actor, Actor attacker)
	{
		base.OnActorDied(actor, attacker);
		
		if(actor == Dragon)
		{
			dragonDefeated = true;
		
			// Dragon got drilled
			QueueDialogText(Dragon, StringTable.GetString("CHALLENGE.C01M05.MISSION.WIN.DRAGON"));
			// Neither PauseTurn nor a missionState change happens here; OnDialogQueueEmpty still
			// calls ResumeTurn when the line closes.
			DisplayDialog();
		}

		
		if(actor == Enzo)
		{
			// Mage got drilled
			if(!dragonDefeated)
			{
				PauseTurn();
				
				// Lost makes the close of these lines call MissionOver with false.
				missionState = MissionStates.Lost;
				
				QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.LOSE_MAGE_DEFEATED1.MAGE"));
				QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.LOSE_MAGE_DEFEATED2.DRAGON"));
				
				DisplayDialog();
				
			}
			else
			{
				PauseTurn();
						
				missionState = MissionStates.Lost;
				
				QueueDialogText(Enzo, StringTable.GetString("STORY.C01M05.LOSE_MAGE_&_DRAGON_DEFEATED1.MAGE"));
				QueueDialogText(Dragon, StringTable.GetString("STORY.C01M05.LOSE_MAGE_&_DRAGON_DEFEATED1.DRAGON"));
				
				DisplayDialog();	
			}
			
			return;
		}
	}

	/// <summary>
	/// Maps forest IDs to one-shot triggers for non-Decay actors. Each trigger has its own flag,
	/// except that forests 11 and 12 share forest11DialogPlayed, so entering either one fires that
	/// trigger once.
	/// </summary>
	protected override void OnActorEnteredForest(Actor actor, Map.Cell cell, int forestID)
	{
		if(actor.FactionType != Constants.FactionType.Decay)
		{	
			switch(forestID)
			{
				case 2:
				
					if(!forest2DialogPlayed)
					{
						PauseTurn();
						// Raises the worm's reaction radius from the 0 it was given in
						// CreateUnits.
						SetReactionRadius(wildworm, Constants.DefaultAIReactionRadius);
						ResumeTurn();
						
						forest2DialogPlayed = true;
					}
				
				break;
				
				case 3:

					if(!forest3DialogPlayed)
					{
						forest3DialogPlayed = true;
						// Only arms the flag; the roar and the spell follow at the start of the
						// next Decay turn.
						prepareToCastDragonFear = true;
					}
				
				break;
					
				case 10:
				
					if(!forest10DialogPlayed)
					{	
						SaveCameraPosition();

						
						// The Forest10Dialog step restores the camera saved above at the next
						// dialog close.
						dialogState = DialogStates.Forest10Dialog;
						
						SpawnActor(drake6);
						SpawnActor(drake7);
						SpawnActor(drake8);
						
						PanZoomToActor(drake6);
						
						PauseTurn();
						
						ResumeTurn();

						forest10DialogPlayed = true;
					}
				
				break;
				
				case 11:
				case 12:
				
					if(!forest11DialogPlayed)
					{
						PauseTurn();
						
						// Both archers start at reaction radius 0 in CreateUnits and are raised to
						// 4 here.
						SetReactionRadius(archer1, 4);
						SetReactionRadius(archer2, 4);
							
						ResumeTurn();

						forest11DialogPlayed = true;
					}
				
				break;
			}
		}
	}
	
	/// <summary>
	/// Places every actor at map coordinates x, y with its faction. The drakes and flesh horrors
	/// added with false as the last argument are the ones that SpawnActor brings in later from
	/// triggers. The Dragon, both Decay archers and the worm start at reaction radius 0, which
	/// later triggers raise.
	/// </summary>
	protected override void CreateUnits()
	{
		Dragon = Hero.CreateInstance(Constants.UnitType.Dragon);
		AddActor(Dragon, Constants.FactionType.Decay, 4, 21, true);
		SetReactionRadius(Dragon, 0);
		
		archer1 = Actor.CreateInstance(Constants.UnitType.Archer);
		AddActor(archer1, Constants.FactionType.Decay, 23, 8, true);
		SetReactionRadius(archer1, 0);
		archer1.Tag = "archer1";
		
		archer2 = Actor.CreateInstance(Constants.UnitType.Archer);
		AddActor(archer2, Constants.FactionType.Decay, 21, 6, true);
		SetReactionRadius(archer2, 0);
		archer2.Tag = "archer2";
		
		catapult1 = Actor.CreateInstance(Constants.UnitType.Catapult);
		AddActor(catapult1, Constants.FactionType.Decay, 14, 3, true);
		catapult1.Tag = "catapult1";
		
		catapult2 = Actor.CreateInstance(Constants.UnitType.Catapult);
		AddActor(catapult2, Constants.FactionType.Decay, 13, 1, true);
		catapult2.Tag = "catapult2";
	
		flyer1 = Actor.CreateInstance(Constants.UnitType.Flyer);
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
		
		dwarf2 = Actor.CreateInstance(Constants.UnitType.Dwarf);
		AddActor(dwarf2, Constants.FactionType.Decay, 15, 0, true);
		dwarf2.Tag = "dwarf2";
		
		dwarf3 = Actor.CreateInstance(Constants.UnitType.Dwarf);
		AddActor(dwarf3, Constants.FactionType.Decay, 14, 11, true);
		dwarf3.Tag = "dwarf3";
		
		dwarf4 = Actor.CreateInstance(Constants.UnitType.Dwarf);
		AddActor(dwarf4, Constants.FactionType.Decay, 20, 8, true);
		dwarf4.Tag = "dwarf4";
		
		imp1 = Actor.CreateInstance(Constants.UnitType.Imp);
		AddActor(imp1, Constants.FactionType.Decay, 16, 14, true);
		imp1.Tag = "imp1";
		
		imp2 = Actor.CreateInstance(Constants.UnitType.Imp);
		AddActor(imp2, Constants.FactionType.Decay, 23, 15, true);
		imp2.Tag = "imp2";
		
		imp3 = Actor.CreateInstance(Constants.UnitType.Imp);
		AddActor(imp3, Constants.FactionType.Decay, 23, 11, true);
		imp3.Tag = "imp3";
		
		imp4 = Actor.CreateInstance(Constants.UnitType.Imp);
		AddActor(imp4, Constants.FactionType.Decay, 0, 12, true);
		imp4.Tag = "imp4";
		
		tesla = Actor.CreateInstance(Constants.UnitType.Tesla);
		AddActor(tesla, Constants.FactionType.Decay, 8, 13, true);
		SetReactionRadius(tesla, 2);
		tesla.Tag = "tesla";
		
		wildworm = Actor.CreateInstance(Constants.UnitType.WildWorm);
		AddActor(wildworm, Constants.FactionType.Decay, 7, 18, true);
		SetReactionRadius(wildworm, 0);
		wildworm.Tag = "wildworm";
		
		drake1 = Actor.CreateInstance(Constants.UnitType.DragonDrake);
		AddActor(drake1, Constants.FactionType.Decay, 22, 21, true);
		drake1.Tag = "drake1";
		
		drake2 = Actor.CreateInstance(Constants.UnitType.DragonDrake);
		AddActor(drake2, Constants.FactionType.Decay, 22, 20, true);
		drake2.Tag = "drake2";
		
		drake3 = Actor.CreateInstance(Constants.UnitType.DragonDrake);
		AddActor(drake3, Constants.FactionType.Decay, 21, 22, false);
		drake3.Tag = "drake3";
		
		drake4 = Actor.CreateInstance(Constants.UnitType.DragonDrake);
		AddActor(drake4, Constants.FactionType.Decay, 20, 24, false);
		drake4.Tag = "drake4";
		
		drake5 = Actor.CreateInstance(Constants.UnitType.DragonDrake);
		AddActor(drake5, Constants.FactionType.Decay, 23, 20, false);
		drake5.Tag = "drake5";
		
		drake6 = Actor.CreateInstance(Constants.UnitType.DragonDrake);
		AddActor(drake6, Constants.FactionType.Decay, 22, 22, false);
		drake6.Tag = "drake6";
		
		drake7 = Actor.CreateInstance(Constants.UnitType.DragonDrake);
		AddActor(drake7, Constants.FactionType.Decay, 24, 21, false);
		drake7.Tag = "drake7";
		
		drake8 = Actor.CreateInstance(Constants.UnitType.DragonDrake);
		AddActor(drake8, Constants.FactionType.Decay, 21, 21, false);
		drake8.Tag = "drake8";
		
		fleshHorror1 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
		AddActor(fleshHorror1, Constants.FactionType.Decay, 4, 20, false);
		fleshHorror1.Tag = "fleshHorror1";
		
		fleshHorror2 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
		AddActor(fleshHorror2, Constants.FactionType.Decay, 4, 21, false);
		fleshHorror2.Tag = "fleshHorror2";
		
		fleshHorror3 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
		AddActor(fleshHorror3, Constants.FactionType.Decay, 4, 22, false);
		fleshHorror3.Tag = "fleshHorror3";
		
		fleshHorror4 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
		AddActor(fleshHorror4, Constants.FactionType.Decay, 5, 22, false);
		fleshHorror4.Tag = "fleshHorror4";
		
		fleshHorror5 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
		AddActor(fleshHorror5, Constants.FactionType.Decay, 6, 21, false);
		fleshHorror5.Tag = "fleshHorror5";
		
		fleshHorror6 = Actor.CreateInstance(Constants.UnitType.FleshHorror);
		AddActor(fleshHorror6, Constants.FactionType.Decay, 5, 20, false);
		fleshHorror6.Tag = "fleshHorror6";
		
		// Reused for Highborn units that nothing else in this class refers to.
		Actor a;
		
		Enzo = Hero.CreateInstance(Constants.UnitType.Mage);
		AddActor(Enzo, Constants.FactionType.Highborn, 2, 5, true);
		
		a = Actor.CreateInstance(Constants.UnitType.Archer);
		AddActor(a, Constants.FactionType.Highborn, 2, 4, true);
		
		hbArcher = Actor.CreateInstance(Constants.UnitType.Archer);
		AddActor(hbArcher, Constants.FactionType.Highborn, 1, 7, true);
		hbArcher.Tag = "hbArcher";
		
		a = Actor.CreateInstance(Constants.UnitType.Catapult);
		AddActor(a, Constants.FactionType.Highborn, 0, 7, true);
		
		a = Actor.CreateInstance(Constants.UnitType.Dwarf);
		AddActor(a, Constants.FactionType.Highborn, 2, 3, true);
		
		a = Actor.CreateInstance(Constants.UnitType.Dwarf);
		AddActor(a, Constants.FactionType.Highborn, 1, 6, true);

		a = Actor.CreateInstance(Constants.UnitType.Knight);
		AddActor(a, Constants.FactionType.Highborn, 1, 3, true);
		
		a = Actor.CreateInstance(Constants.UnitType.Knight);
		AddActor(a, Constants.FactionType.Highborn, 2, 6, true);
		
		sorceress1 = Actor.CreateInstance(Constants.UnitType.Sorceress);
		AddActor(sorceress1, Constants.FactionType.Highborn, 2, 7, true);
		sorceress1.Tag = "sorceress1";
		
		a = Actor.CreateInstance(Constants.UnitType.Sorceress);
		AddActor(a, Constants.FactionType.Highborn, 1, 4, true);
		
		a = Actor.CreateInstance(Constants.UnitType.Tesla);
		AddActor(a, Constants.FactionType.Highborn, 0, 3, true);
		
		if(testBool)
		{
			testWarmachine1 = Actor.CreateInstance(Constants.UnitType.WarMachine);
			AddActor(testWarmachine1, Constants.FactionType.Highborn, 11, 10, true);
			
			testWarmachine2 = Actor.CreateInstance(Constants.UnitType.WarMachine);
			AddActor(testWarmachine2, Constants.FactionType.Highborn, 15, 14, true);
			
			testWarmachine3 = Actor.CreateInstance(Constants.UnitType.WarMachine);	
			AddActor(testWarmachine3, Constants.FactionType.Highborn, 17, 18, true);
			
			testWarmachine4 = Actor.CreateInstance(Constants.UnitType.WarMachine);
			AddActor(testWarmachine4, Constants.FactionType.Highborn, 19, 15, true);
			
			testWarmachine5 = Actor.CreateInstance(Constants.UnitType.WarMachine);	
			AddActor(testWarmachine5, Constants.FactionType.Highborn, 5, 21, true);
			
			testWarmachine6 = Actor.CreateInstance(Constants.UnitType.WarMachine);
			AddActor(testWarmachine6, Constants.FactionType.Highborn, 5, 22, true);
			
			testWarmachine7 = Actor.CreateInstance(Constants.UnitType.WarMachine);	
			AddActor(testWarmachine7, Constants.FactionType.Highborn, 5, 20, true);
		}
	}
	
	/// <summary>
	/// Places gates, keeps, monasteries, towns, ports, a ruin, towers and monoliths. Three keep
	/// spawns are kept as militia1 to militia3 for SetAIGoals, and one Decay tower also spawns a
	/// unit at once.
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

		PointOfInterest p;
		
		// Dragon's stuff
		p = Structure.CreateInstance(Constants.PoiType.Keep);
		AddPOI(p, Constants.FactionType.Decay, 6, 4, true);
		
		p = Structure.CreateInstance(Constants.PoiType.Keep);
		AddPOI(p, Constants.FactionType.Decay, 9, 4, true);
		
		p = Structure.CreateInstance(Constants.PoiType.Keep);
		AddPOI(p, Constants.FactionType.Decay, 21, 14, true);
		militia1 = ((Structure)p).SpawnUnit();
		
		keep1 = (Structure)Structure.CreateInstance(Constants.PoiType.Keep);
		AddPOI(keep1, Constants.FactionType.Decay, 13, 18, true);
		militia2 = keep1.SpawnUnit();
		
		p = Structure.CreateInstance(Constants.PoiType.Keep);
		AddPOI(p, Constants.FactionType.Decay, 11, 15, true);
		militia3 = ((Structure)p).SpawnUnit();
		
		p = Structure.CreateInstance(Constants.PoiType.Monastery);
		AddPOI(p, Constants.FactionType.Decay, 8, 2, true);
		
		p = Structure.CreateInstance(Constants.PoiType.Monastery);
		AddPOI(p, Constants.FactionType.Decay, 13, 7, true);
		
		monastery2 = (Structure)Structure.CreateInstance(Constants.PoiType.Monastery);
		AddPOI(monastery2, Constants.FactionType.Decay, 20, 11, true);
		SetTag(monastery2, "monastery2");
		
		p = Structure.CreateInstance(Constants.PoiType.Tower);
		AddPOI(p, Constants.FactionType.Decay, 15, 21, true);
		((Structure)p).SpawnUnit();
		
		town1 = (Structure)Structure.CreateInstance(Constants.PoiType.Town);
		AddPOI(town1, Constants.FactionType.Decay, 12, 10, true);
		SetTag(town1, "town1");
		
		town2 = (Structure)Structure.CreateInstance(Constants.PoiType.Town);
		AddPOI(town2, Constants.FactionType.Decay, 14, 14, true);
		SetTag(town2, "town2");
		
		town3 = (Structure)Structure.CreateInstance(Constants.PoiType.Town);
		AddPOI(town3, Constants.FactionType.Decay, 16, 18, true);
		SetTag(town3, "town3");
		
		town4 = (Structure)Structure.CreateInstance(Constants.PoiType.Town);
		AddPOI(town4, Constants.FactionType.Decay, 23, 12, true);
		SetTag(town4, "town4");
		
		monastery1 = (Structure)Structure.CreateInstance(Constants.PoiType.Monastery);
		AddPOI(monastery1, Constants.FactionType.Neutral, 13, 12, true);
		SetTag(monastery1, "monastery1");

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

		port2 = (Port)Port.CreateInstance();
		AddPOI(port2, Constants.FactionType.Neutral, 9, 4, false);
		SetTag(port2, "port2");
		
		// The two ports reference each other; port2 is the only point of interest here added with
		// false as the last argument.
		port1.Other = port2;
		port2.Other = port1;	
		
		ruin = (Ruin)Ruin.CreateInstance(Constants.IdolType.Random);
		AddPOI(ruin, Constants.FactionType.None, 0, 14, true);
		SetTag(ruin, "ruin");
		
		p = Structure.CreateInstance(Constants.PoiType.Tower);
		AddPOI(p, Constants.FactionType.Neutral, 2, 21, true);
		
		Monolith m;
		
		m = (Monolith)Monolith.CreateInstance(SpellType.IceStorm);
		AddPOI(m, Constants.FactionType.Neutral, 8, 8, true);
		
		monolith3 = (Monolith)Monolith.CreateInstance(SpellType.PhysicalBoost);
		AddPOI(monolith3, Constants.FactionType.Neutral, 2, 16, true);
		SetTag(monolith3, "monolith3");
		
		monolith1 = (Monolith)Monolith.CreateInstance(SpellType.MagicalWard);
		AddPOI(monolith1, Constants.FactionType.Neutral, 23, 16, true);	
		SetTag(monolith1, "monolith1");
		
		monolith2 = (Monolith)Monolith.CreateInstance(SpellType.Enfeeble);
		AddPOI(monolith2, Constants.FactionType.Neutral, 21, 0, true);	
		SetTag(monolith2, "monolith2");
		
		m = (Monolith)Monolith.CreateInstance(SpellType.Lightning);
		AddPOI(m, Constants.FactionType.Neutral, 16, 24, true);		
	}
	
	/// <summary>
	/// Assigns goals to actors and structures that CreateUnits and CreatePOIs must already have
	/// stored in fields. Each guard's number is passed both to AIGoalGuard and to SetGoal, and
	/// militia3 alone gets an attack goal, on monolith3.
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
		
		// The catapults have no goal of their own; dwarf1 and dwarf2 guard them.
		SetReactionRadius(catapult1, 3);
		SetReactionRadius(catapult2, 3);
	}
	
	/// <summary>
	/// Builds the trigger sets before base.Start. OnActorMoved and Deserialize both dereference
	/// these sets, so they must exist before either runs.
	/// </summary>
	protected override void Start()
	{   
		Name = "C01M05Challenge";
		
		Logger.LogMessage(Name + " challenge mode enabled.");
		
		cellSet1 = new HashSet<CellPos>();
		
		// Row y 16 with x from 8 to 11 and row y 15 with x from 7 to 10 give the eight Dragon Fear
		// cells.
		cellSet1.Add(new CellPos() {x = 8, y = 16});
		cellSet1.Add(new CellPos() {x = 9, y = 16});
		cellSet1.Add(new CellPos() {x = 10, y = 16});
		cellSet1.Add(new CellPos() {x = 11, y = 16});
		
		cellSet1.Add(new CellPos() {x = 7, y = 15});
		cellSet1.Add(new CellPos() {x = 8, y = 15});
		cellSet1.Add(new CellPos() {x = 9, y = 15});
		cellSet1.Add(new CellPos() {x = 10, y = 15});
		
		cellSet2 = new HashSet<CellPos>();
		
		cellSet2.Add(new CellPos() {x = 4, y = 22});
		cellSet2.Add(new CellPos() {x = 5, y = 22});
		
		cellSet2.Add(new CellPos() {x = 3, y = 21});
		cellSet2.Add(new CellPos() {x = 4, y = 21});
		cellSet2.Add(new CellPos() {x = 5, y = 21});
		
		cellSet2.Add(new CellPos() {x = 4, y = 20});
		cellSet2.Add(new CellPos() {x = 5, y = 20});
		
		base.Start();
	}
	
	/// <summary>
	/// Restores what Serialize wrote; speechState is neither saved nor restored. A missing key, a
	/// bad value or an unparsable state name throws, is logged as a warning and returns false, and
	/// any fields read before the failure keep their new values. The result of base.Deserialize is
	/// not checked.
	/// </summary>
	public override bool Deserialize(Dictionary<string, object> dict)
	{
		base.Deserialize(dict);
		
		try
		{
			forest2DialogPlayed = Convert.ToBoolean(dict["forest2DialogPlayed"]);
			forest3DialogPlayed = Convert.ToBoolean(dict["forest3DialogPlayed"]);
			forest10DialogPlayed = Convert.ToBoolean(dict["forest10DialogPlayed"]);
			forest11DialogPlayed = Convert.ToBoolean(dict["forest11DialogPlayed"]);
			
			castDragonFear = Convert.ToBoolean(dict["castDragonFear"]);
			fieryBreathCast = Convert.ToBoolean(dict["fieryBreathCast"]);
			dragonDefeated  = Convert.ToBoolean(dict["dragonDefeated"]);
			prepareToCastDragonFear = Convert.ToBoolean(dict["prepareToCastDragonFear"]);
			councilDialogDone = Convert.ToBoolean(dict["councilDialogDone"]);
			
			townCaptureCount = Convert.ToInt32(dict["townCaptureCount"]);

			// Enum.Parse needs the enum name as a string; a value that is not a string becomes
			// null here and throws.
			string stateString = dict["gateState"] as string;
			gateState = (GateStates)Enum.Parse(typeof(GateStates), stateString);

			stateString = dict["dialogState"] as string;
			dialogState = (DialogStates)Enum.Parse(typeof(DialogStates), stateString);
			
			// The sets are stored only as counts. A saved count of 0 empties the set built in
			// Start, and any other count leaves all of its cells. For example, once the Dragon
			// Fear trigger has fired, cellSet1_Count is 0, so loading clears cellSet1 and the
			// trigger stays spent.
			int count = Convert.ToInt32(dict["cellSet1_Count"]);
			if(count == 0)
				cellSet1.Clear();
			
			count = Convert.ToInt32(dict["cellSet2_Count"]);
			if(count == 0)
				cellSet2.Clear();
		}
		catch(Exception e)
		{
			Logger.LogMessage("An error occurred deserializing " + Name + ": " + e.Message, Logger.LogType.Warning);
			return false;
		}
		
		return true;
	}
	
	public override Dictionary<string, object> Serialize()
	{
		// Add throws if the base dictionary already holds one of these key names.
		Dictionary<string, object> dict = base.Serialize();
		
		dict.Add("forest2DialogPlayed", forest2DialogPlayed);
		dict.Add("forest3DialogPlayed", forest3DialogPlayed);
		dict.Add("forest10DialogPlayed", forest10DialogPlayed);
		dict.Add("forest11DialogPlayed", forest11DialogPlayed);
		
		dict.Add("castDragonFear", castDragonFear);
		dict.Add("fieryBreathCast", fieryBreathCast);
		dict.Add("dragonDefeated", dragonDefeated);
		dict.Add("prepareToCastDragonFear", prepareToCastDragonFear);
		dict.Add("councilDialogDone", councilDialogDone);
		
		dict.Add("townCaptureCount", townCaptureCount);
		
		// Stored as enum values, while Deserialize reads these two keys back as strings.
		dict.Add("gateState", gateState);
		dict.Add("dialogState", dialogState);
		
		// Only the sizes are written; Deserialize uses them just to tell spent sets from full
		// ones.
		dict.Add("cellSet1_Count", cellSet1.Count);
		dict.Add("cellSet2_Count", cellSet2.Count);
		
		return dict;
	}
}
