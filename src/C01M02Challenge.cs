/*
 * Scripts one mission: it places units and points of interest, gives the enemy AI goals, and
 * reacts to the base scene's event hooks with dialog, spawns and win or loss. The levelState field
 * works as a small state machine. OnActorDied only records which key actor fell, OnCombatEnded
 * acts on that record once the fight resolves, and OnDialogQueueEmpty moves through a chain of
 * gorgon introductions, one per emptied dialog queue. Boolean flags keep warnings and rewards to a
 * single showing. missionState is set when the mission is decided, but MissionOver runs only after
 * the closing dialog has been read. Serialize and Deserialize carry the flags and state across a
 * save.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


using Bridaro.Common;

public class C01M02Challenge : BaseScene
{
	/// <summary>
	/// Steps of the mission script. The Death values are set by OnActorDied and handled in
	/// OnCombatEnded. The Dialog values and ArchiePan are a chain that OnDialogQueueEmpty advances
	/// one step each time a dialog queue runs dry. None means nothing is pending.
	/// </summary>
	private enum LevelStates
	{
		None,
		AliceDeath,
		ScorpiaDialog,
		AgnesDialog,
		JessicaDialog,
		VanessaDialog,
		BettyDialog,
		ArchiePan,
		AgnesDeath,
		JessicaDeath,
		VanessaDeath,
		BettyDeath,
		ScorpiaDeath,
		ArchieDeath,
		TrillianDeath
	}
	
	private Actor Archie;
	private Actor Trillian;
	private Actor Scorpia;
	private Actor gorgon1helper;
	private Actor gorgon2helper;
	private Actor gorgon3helper;
	private Actor Alice;
	private Actor Agnes;
	private Actor Jessica;
	private Actor Vanessa;
	private Actor Betty;
	private Actor Alexis;
	private Actor Beatrice;
	private Actor Sarah;
	private Actor Larissa;
	private Actor Melissa;
	private Actor Elizabeth;
	private Actor Anisa;
	private Actor Stacey;
	private Actor Cindy;
	private Actor Addyson;
	private Actor warMachine;
	private Actor knights1;
	private Actor knights2;
	
	private Structure castle;
	private Structure gateControlTown;
	private Structure dwarfTown;
	private Structure monastery1;
	private Structure monastery2;
	private Structure monolith1;
	private Structure monolith2;
	private Structure monolith3;

	private Actor knight;
	private Actor wizard;

	private Blocker gate;

	private Actor specter1;
	private Actor specter2;
	private Actor specter3;
	private Actor specter4;
	private Actor archer1;
	private Actor archer2;
	private Structure tower1;
	private Structure tower2;
	private Structure tower3;
	private Actor skeleton1;
	private Actor skeleton2;
	private Actor skeleton3;

	/// <summary>
	/// Each flag starts false except gateFirstTime and is switched once, so its dialog or reward
	/// happens only once. All of them are saved and restored by Serialize and Deserialize.
	/// </summary>
	private bool gateFirstTime = true;
	private bool gateWarningShown = false;
	private bool roughTerrainWarning = false;
	private bool dwarvesFreed = false;
	/// <summary>
	/// Set when specter1 first moves. gateTownCaptureDone then makes sure the deferred capture in
	/// OnDialogQueueEmpty runs only once.
	/// </summary>
	private bool captureGateTown = false;
	private bool gateTownCaptureDone = false;
	
	/// <summary>
	/// Only one pending step is held at a time. A second death recorded before combat ends
	/// overwrites the first.
	/// </summary>
	private LevelStates levelState = LevelStates.None;

	/// <summary>
	/// The petrifying gaze is only granted to Scorpia's faction (see CreateUnits). The exchange
	/// plays on every cast, not just the first.
	/// </summary>
	protected override void OnSpellCast(Spell spell, Constants.FactionType castingFaction)
	{
		Bridaro.Common.Logger.LogMessage("Spell " + spell.Name + " was cast.");
		
		if (spell.Type == SpellType.PetrifyingGaze)
		{
			PauseTurn();
			QueueDialogText(knight, StringTable.GetString("STORY.C01M02.PETRIFYING.GAZE1.KNIGHT"));
			QueueDialogText(Scorpia, StringTable.GetString("STORY.C01M02.PETRIFYING.GAZE2.SCORPIA"));
			QueueDialogText(Archie, StringTable.GetString("STORY.C01M02.PETRIFYING.GAZE3.ARCHIE"));
			DisplayDialog();
		}
	}

	/// <summary>
	/// The turn stays paused until OnDialogQueueEmpty calls ResumeTurn after the opening lines.
	/// </summary>
	protected override void OnSceneStart()
	{
		PauseTurn();

		PanToActor(Archie);
		
		QueueDialogText(Archie, StringTable.GetString("STORY.C01M02.MISSION.START1.ARCHIE"));
		QueueDialogText(Scorpia, StringTable.GetString("STORY.C01M02.MISSION.START2.SCORPIA"));
		QueueDialogText(knight, StringTable.GetString("STORY.C01M02.MISSION.START3.KNIGHT"));
		DisplayDialog();
	}
	
	/// <summary>
	/// Acts on the death recorded by OnActorDied once combat has resolved, so spawns and dialog
	/// don't interrupt the fight. Each handled death resets levelState to None, except Alice's,
	/// which starts the dialog chain.
	/// </summary>
	protected override void OnCombatEnded()
	{
		switch (levelState)
		{
			// Alice's death reveals the four gorgons and their guards, then hands off to
			// OnDialogQueueEmpty through ScorpiaDialog.
			case LevelStates.AliceDeath:
				PauseTurn();
				
				SpawnActor(Agnes);
				
				Agnes.VisibleState = Constants.VisibleStates.Visible;
				SetReactionRadius(Agnes, 5);
				SetGoal(specter4, new AIGoalGuard(Agnes, 5));
				
				SpawnActor(Jessica);

				SetGoal(Jessica, new AIGoalGuard(dwarfTown, 5));
				
				SpawnActor(Vanessa);

				SetReactionRadius(Vanessa, 5);

				SpawnActor(Betty);

				SetReactionRadius(Betty, 3);
				
				// Saves the view before the chain of pans to each gorgon.
				SaveCameraPosition();

				levelState = LevelStates.ScorpiaDialog;

				QueueDialogText(Scorpia, "STORY.C01M02.FIRSTGORGON.KILLED1.SCORPIA");
				QueueDialogText(Archie, "STORY.C01M02.FIRSTGORGON.KILLED2.ARCHIE");
				QueueDialogText(Scorpia, "STORY.C01M02.FIRSTGORGON.KILLED3.SCORPIA");
				DisplayDialog();
				
				break;
				
			// While the introduction chain is running, a combat ending leaves levelState alone so
			// the chain can continue.
			case LevelStates.AgnesDialog:
				break;
				
			case LevelStates.JessicaDialog:
				break;
				
			case LevelStates.VanessaDialog:
				break;
				
			case LevelStates.BettyDialog:
				break;
				
			case LevelStates.AgnesDeath:
				PauseTurn();

				QueueDialogText("STORY.C01M02.NAME_GORGON2", "STORY.C01M02.SECONDGORGON.KILLED1.AGNES", Agnes);
				QueueDialogText(Archie, "STORY.C01M02.SECONDGORGON.KILLED2.PALADIN");
				QueueDialogText(Scorpia, "STORY.C01M02.SECONDGORGON.KILLED3.SCORPIA");
				DisplayDialog();
				
				levelState = LevelStates.None;				
				break;
				
			case LevelStates.JessicaDeath:
				PauseTurn();
				QueueDialogText(Scorpia, "STORY.C01M02.THIRDGORGON.KILLED1.SCORPIA");
				QueueDialogText(Archie, "STORY.C01M02.THIRDGORGON.KILLED2.ARCHIE");
				DisplayDialog();

				levelState = LevelStates.None;				
				break;
				
			case LevelStates.VanessaDeath:
				PauseTurn();
				QueueDialogText(Archie, "STORY.C01M02.FORTHGORGON.KILLED1.ARCHIE");
				QueueDialogText(Scorpia, "STORY.C01M02.FORTHGORGON.KILLED2.SCORPIA");
				DisplayDialog();
				
				levelState = LevelStates.None;
				break;
				
			// Betty's death brings in Scorpia with her three helpers and reveals the castle, which
			// opens the way to the endgame.
			case LevelStates.BettyDeath:
				PauseTurn();
				
				SpawnActor(Scorpia);
				SetGoal(Scorpia, new AIGoalAttack(monastery1));
				SpawnActor(gorgon1helper);
				SpawnActor(gorgon2helper);
				SpawnActor(gorgon3helper);
				SpawnPOI(castle);
				
				PanZoomToActor(Scorpia);
				QueueDialogText(Scorpia, "STORY.C01M02.LASTGORGON.KILLED1.SCORPIA");
				QueueDialogText(Archie, "STORY.C01M02.LASTGORGON.KILLED2.ARCHIE");
				QueueDialogText(Scorpia, "STORY.C01M02.LASTGORGON.KILLED3.SCORPIA");
				DisplayDialog();

				levelState = LevelStates.None;				
				break;

			// Winning needs both Scorpia dead and the castle captured, in either order. This
			// branch and OnStructureCaptured each check for the other condition.
			case LevelStates.ScorpiaDeath:
				PauseTurn();
				
				QueueDialogText(Scorpia, "STORY.C01M02.SCORPIA.KILLED1.SCORPIA");
				
				// Trillian is spawned only when the castle is captured, so this test tells whether
				// the castle has already fallen.
				if (!Trillian.IsActive)
				{
					QueueDialogText(Archie, "STORY.C01M02.SCORPIA.KILLED2.ARCHIE");
				}
				else
				{
					QueueDialogText(Archie, "STORY.C01M02.MISSION.WIN1.ARCHIE");
					missionState = MissionStates.Won;
				}
				
				DisplayDialog();

				levelState = LevelStates.None;
				break;
				
			// Losing either hero ends the mission as lost. MissionOver itself waits for the dialog
			// to be dismissed.
			case LevelStates.ArchieDeath:
				PauseTurn();

				levelState = LevelStates.None;
				missionState = MissionStates.Lost;
				QueueDialogText(Trillian, "STORY.C01M02.MISSION.LOSS.ARCHIE.KILLED1.TRILLIAN");
				DisplayDialog();
				break;
				
			case LevelStates.TrillianDeath:
				PauseTurn();
				
				levelState = LevelStates.None;
				missionState = MissionStates.Lost;
				QueueDialogText(Archie, "STORY.C01M02.MISSION.LOSS.TRILLIAN.KILLED1.ARCHIE");
				DisplayDialog();
				break;
		}
	}
	
	/// <summary>
	/// Runs each time the dialog queue empties. It ends the mission if it has been decided, resumes
	/// play, advances the gorgon introduction chain, and runs the gate-town capture that
	/// OnActorMoved deferred.
	/// </summary>
	protected override void OnDialogQueueEmpty()
	{
		// missionState is set by the win and loss branches before their final dialog, so the
		// mission ends only after that dialog has been read.
		if (missionState != MissionStates.Playing)
		{
			MissionOver(missionState == MissionStates.Won);
		}

		ResumeTurn();

		switch (levelState)
		{
			// This step queues no dialog of its own. It advances to AgnesDialog and recurses at
			// once, so Agnes's line follows straight after Scorpia's. The recursive call also runs
			// the capture block below, and gateTownCaptureDone keeps the outer call from repeating
			// it.
			case LevelStates.ScorpiaDialog:
				PanZoomToActor(Agnes);
				
				levelState = LevelStates.AgnesDialog;
				OnDialogQueueEmpty(); // Chains gorgons
				break;
				
			case LevelStates.AgnesDialog:
				QueueDialogText("STORY.C01M02.NAME_GORGON2", "STORY.C01M02.FIRSTGORGON.KILLED4.AGNES", Agnes);
				DisplayDialog();
				
				levelState = LevelStates.JessicaDialog;
				break;
				
			// Each step pauses play again, shows one gorgon's line and moves the state forward.
			// The next empty queue then shows the next gorgon: Jessica, then Vanessa, then Betty,
			// then the pan back to Archie.
			case LevelStates.JessicaDialog:
				PauseTurn();
				
				PanZoomToActor(Jessica);
				QueueDialogText("STORY.C01M02.NAME_GORGON3", "STORY.C01M02.FIRSTGORGON.KILLED5.JESSICA", Jessica);
				DisplayDialog();
				
				levelState = LevelStates.VanessaDialog;
				break;
				
			case LevelStates.VanessaDialog:
				PauseTurn();
				
				PanZoomToActor(Vanessa);
				QueueDialogText("STORY.C01M02.NAME_GORGON4", "STORY.C01M02.FIRSTGORGON.KILLED6.VANESSA", Vanessa);
				DisplayDialog();
				
				levelState = LevelStates.BettyDialog;
				break;
				
			case LevelStates.BettyDialog:
				PauseTurn();
				
				PanZoomToActor(Betty);
				
				levelState = LevelStates.ArchiePan;
				QueueDialogText("STORY.C01M02.NAME_GORGON5", "STORY.C01M02.FIRSTGORGON.KILLED7.BETTY", Betty);
				DisplayDialog();
				break;
				
			// The final step shows no dialog. It returns the camera to Archie and clears the
			// chain.
			case LevelStates.ArchiePan:
				PanZoomToActor(Archie);
				
				levelState = LevelStates.None;
				ResumeTurn();
				break;
		}
		
		// Deferred until after specter1's offer dialog is dismissed. specter1 then takes the gate
		// town, and its own guard goal and reaction radius replace the value of 4 set in
		// SetAIGoals.
		if (captureGateTown && !gateTownCaptureDone)
		{
			specter1.Capture(gateControlTown);
			
			SetReactionRadius(specter1, Constants.DefaultAIReactionRadius);
			SetGoal(specter1, new AIGoalGuard(tower2, 3));
			
			// Returns to the view saved in OnActorMoved before the pan to specter1.
			RestoreCameraPosition();
			
			gateTownCaptureDone = true;
		}
	}
	
	/// <summary>
	/// On Highborn turn 2 the camera pans to the first tower with a warning. Decay turn 1 sends
	/// skeleton1 after Archie. The other turn cases do nothing.
	/// </summary>
	protected override void OnTurnBegan(Constants.FactionType faction, int turn)
	{
		Bridaro.Common.Logger.LogMessage("OnTurnStarted... Faction: " + faction.ToString() + ", turn: " + turn.ToString());
		
		if (faction == Constants.FactionType.Highborn)
		{
			switch (turn)
			{
				case 1:
				{
					break;
				}
				
				case 2:
				{
					SaveCameraPosition();
					PanZoomToPOI(tower1);
					QueueDialogText(Archie, "STORY.C01M02.WARNING.WIZARD.TOWER1.ARCHIE");
					
					DisplayDialog();
					break;
				}
				
				case 3:
				{
					break;
				}
				
				case 4:
				{
					break;
				}
				
				default:
				{
					break;
				}
			}
		}
		else if (faction == Constants.FactionType.Decay)
		{
			if (turn == 1)
			{
				// skeleton1 is created with reaction radius 0. It gets this goal at the start of
				// Decay's first turn, and OnTurnEnded widens its radius to 4 afterwards.
				SetGoal(skeleton1, new AIGoalAttack(Archie));
			}
		}
	}
	
	protected override void OnTurnEnded(Constants.FactionType faction, int turn)
	{
		if (faction == Constants.FactionType.Decay)
		{
			if (turn == 1)
			{
				SetReactionRadius(skeleton1, 4);
			}
		}
	}
	
	/// <summary>
	/// Only records the death. The response waits for OnCombatEnded. Deaths of unlisted actors
	/// leave levelState unchanged.
	/// </summary>
	protected override void OnActorDied(Actor actor, Actor attacker)
	{
		base.OnActorDied(actor, attacker);
		
		if (actor == Alice)
		{
			levelState = LevelStates.AliceDeath;
		}
		
		if (actor == Agnes)
		{
			levelState = LevelStates.AgnesDeath;
		}
		
		if (actor == Jessica)
		{
			levelState = LevelStates.JessicaDeath;
		}
		
		if (actor == Vanessa)
		{
			levelState = LevelStates.VanessaDeath;
		}
		
		if (actor == Betty)
		{
			levelState = LevelStates.BettyDeath;
		}
		
		if (actor == Scorpia)
		{
			levelState = LevelStates.ScorpiaDeath;
		}
		
		if (actor == Archie)
		{
			levelState = LevelStates.ArchieDeath;
		}
		
		if (actor == Trillian)
		{
			levelState = LevelStates.TrillianDeath;
		}
	}
	
	protected override void OnActorMoved(Actor actor, Map.Cell cell)
	{
		// Don't do this when loading a scenario.
		if (Loading)
		{
			// Moves replayed while a save is restored would otherwise show the warnings again.
			return;
		}

		// Is a Highborn unit approaching the locked gate?
		if (actor.FactionType == Constants.FactionType.Highborn &&
			!gateWarningShown &&
			cell.y == 7)
		{
			// The gate sits at (8, 8), so this fires when a Highborn unit reaches (8, 7) or (9,
			// 7), just before it.
			if (cell.x == 8 || cell.x == 9)
			{
				PauseTurn();
				QueueDialogText(specter1, "STORY.C01M02.WARNING.GATE.LOCKED1.SPECTERS");
				QueueDialogText(Archie, "STORY.C01M02.WARNING.GATE.LOCKED2.ARCHIE");
				DisplayDialog();
				
				gateWarningShown = true;
			}
		}
		
		// What about rough terrain?
		if (actor.FactionType == Constants.FactionType.Highborn &&
			cell._terrainType == Map.TerrainType.Rough &&
			!roughTerrainWarning)
		{
			PauseTurn();
			QueueDialogText(Archie, "STORY.C01M02.ROUGHTERRAIN1.ARCHIE");
			DisplayDialog();
			
			roughTerrainWarning = true;
		}
		
		// What about specter1 offering to capture his city?
		if (actor == specter1 && !captureGateTown)
		{
			PauseTurn();

			captureGateTown = true;
			
			SaveCameraPosition();
			PanZoomToActor(specter1);
			QueueDialogText(specter1, "STORY.C01M02.DECAY.LOWERS.GATE1.SPECTER");
			DisplayDialog();
		}
	}
	
	/// <summary>
	/// When the gate town changes hands, the gate follows. If Decay takes the town the hidden gate
	/// appears; if Highborn takes it the gate is switched off, and the first such capture also
	/// plays Archie's line.
	/// </summary>
	protected override void OnTownCaptured(Structure town, Constants.FactionType oldFaction, Constants.FactionType newFaction)
	{		
		if (town == gateControlTown)
		{
			Bridaro.Common.Logger.LogMessage("Gate control town captured");

			if (newFaction == Constants.FactionType.Decay)
			{
				Bridaro.Common.Logger.LogMessage("Gate is going up.");
				SpawnPOI(gate);
			}
			
			if (newFaction == Constants.FactionType.Highborn)
			{
				gate.IsActive = false;
				
				if (gateFirstTime)
				{
					QueueDialogText(Archie, StringTable.GetString("STORY.C01M02.CAPTURED.GATE.CITY1.ARCHIE"));
					gateFirstTime = false;
					
					DisplayDialog();
				}
			}
		}

		// Freeing the dwarf town gives one dwarf, placed diagonally below-left of the town. The
		// town is at (20, 5), so the dwarf goes to (19, 4). dwarvesFreed stops a recapture from
		// adding another.
		if (town == dwarfTown &&
			newFaction == PlayerFaction &&
			!dwarvesFreed)
		{
			Actor dwarf = Actor.CreateInstance(Constants.UnitType.Dwarf);
			
			AddActor(dwarf, Constants.FactionType.Highborn, dwarfTown.CellPosition.x - 1, dwarfTown.CellPosition.y - 1, true);
			QueueDialogText(Archie, StringTable.GetString("STORY.C01M02.CAPTURED.REINFORCEMENT.TOWN1.ARCHIE"));
			QueueDialogText(dwarf, StringTable.GetString("STORY.C01M02.CAPTURED.REINFORCEMENT.TOWN2.DWARF"));
			DisplayDialog();
			
			dwarvesFreed = true;
		}
	}
	
	/// <summary>
	/// A unit is spawned on every tower capture, whatever the new faction. Only the player's
	/// capture of tower1 plays dialog, and the spawned unit speaks the second line.
	/// </summary>
	protected override void OnTowerCaptured(Structure tower, Constants.FactionType oldFaction, Constants.FactionType newFaction)
	{
		Actor unit = tower.SpawnUnit();
		
		if (tower == tower1 && newFaction == Constants.FactionType.Highborn)
		{
			QueueDialogText(Archie, "STORY.C01M02.CAPTURED.WIZARD.TOWER1.ARCHIE");
			QueueDialogText(unit, "STORY.C01M02.CAPTURED.WIZARD.TOWER2.MAD_WIZARD");
			DisplayDialog();
		}
	}
	
	protected override void OnStructureCaptured(Structure structure, Constants.FactionType oldFaction, Constants.FactionType newFaction)
	{
		base.OnStructureCaptured(structure, oldFaction, newFaction);

		// Taking the castle spawns Trillian. If Scorpia is still active the mission continues;
		// otherwise this capture is the last win condition and the mission is marked won.
		if (structure == castle)
		{
			SpawnActor(Trillian);

			if (Scorpia.IsActive)
			{
				QueueDialogText(Archie, "STORY.C01M02.TRILLIAN.RESCUED1.TRILLIAN");
			}
			else
			{
				QueueDialogText(Archie, "STORY.C01M02.MISSION.WIN1.ARCHIE");
				missionState = MissionStates.Won;
			}
			
			DisplayDialog();
		}
	}
	
	/// <summary>
	/// The last argument of AddActor separates units that start on the map (true) from those held
	/// back until SpawnActor reveals them (false). Scorpia, her helpers, the four named gorgons and
	/// Trillian are held back. Coordinates are map cells given as x, y.
	/// </summary>
	protected override void CreateUnits()
	{
		skeleton1 = Actor.CreateInstance(Constants.UnitType.Skeleton);
		AddActor(skeleton1, Constants.FactionType.Decay, 10, 11, true);
		// Radius 0 keeps skeleton1 from reacting until OnTurnBegan and OnTurnEnded activate it on
		// Decay's first turn.
		SetReactionRadius(skeleton1, 0);
		
		skeleton2 = Actor.CreateInstance(Constants.UnitType.Skeleton);
		AddActor(skeleton2, Constants.FactionType.Decay, 23, 10, true);
		SetReactionRadius(skeleton2, 3);
		skeleton2.Tag = "skeleton2";
		
		skeleton3 = Actor.CreateInstance(Constants.UnitType.Skeleton);
		AddActor(skeleton3, Constants.FactionType.Decay, 13, 8, true);
		SetReactionRadius(skeleton3, 2);
		
		Alice = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(Alice, Constants.FactionType.Decay, 5, 3, true);
		Alice.Rotation = 135;
		Alice.Tag = "Alice";
		
		specter1 = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
		AddActor(specter1, Constants.FactionType.Decay, 9, 6, true);
		specter1.Rotation = 45;
		specter1.Tag = "specter1";
		
		specter2 = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
		AddActor(specter2, Constants.FactionType.Decay, 22, 5, true);
		specter2.Rotation = 45;
		specter2.Tag = "specter2";
		
		specter3 = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
		AddActor(specter3, Constants.FactionType.Decay, 21, 10, true);
		specter3.Tag = "specter3";

		specter4 = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
		AddActor(specter4, Constants.FactionType.Decay, 13, 1, true);
		specter4.Tag = "specter4";
		
		Scorpia = Hero.CreateInstance(Constants.UnitType.GorgonElderScorpia);
		AddActor(Scorpia, Constants.FactionType.Decay, 3, 6, false);
		// The spell is granted to Decay here, before Scorpia appears, and OnSpellCast plays dialog
		// on each cast.
		AddSpell(Scorpia.FactionType, SpellType.PetrifyingGaze);
		
		gorgon1helper = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(gorgon1helper, Constants.FactionType.Decay, 2, 8, false);
		gorgon1helper.Tag = "gorgon1helper";
		
		gorgon2helper = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(gorgon2helper, Constants.FactionType.Decay, 2, 9, false);
		gorgon2helper.Tag = "gorgon2helper";
		
		gorgon3helper = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(gorgon3helper, Constants.FactionType.Decay, 4, 8, false);
		gorgon3helper.Tag = "gorgon3helper";
		
		Agnes = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(Agnes, Constants.FactionType.Decay, 14, 0, false);
		SetReactionRadius(Agnes, 5);
		Agnes.Rotation = 90;
		Agnes.Tag = "Agnes";
		
		Jessica = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(Jessica, Constants.FactionType.Decay, 19, 6, false);
		Jessica.Rotation = 45;
		Jessica.Tag = "Jessica";
		
		Vanessa = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(Vanessa, Constants.FactionType.Decay, 16, 10, false);
		Vanessa.Rotation = 45;
		Vanessa.Tag = "Vanessa";

		Betty = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(Betty, Constants.FactionType.Decay, 10, 11, false);
		Betty.Rotation = 325;
		Betty.Tag = "Betty";

		Alexis = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(Alexis, Constants.FactionType.Decay, 11, 2, true);
		Alexis.Rotation = 90;
		Alexis.Tag = "Alexis";

		Beatrice = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(Beatrice, Constants.FactionType.Decay, 14, 4, true);
		Beatrice.Rotation = 90;
		Beatrice.Tag = "Beatrice";

		Addyson = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(Addyson, Constants.FactionType.Decay, 17, 2, true);
		Addyson.Rotation = 90;
		Addyson.Tag = "Addyson";

		Sarah = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(Sarah, Constants.FactionType.Decay, 20, 4, true);
		Sarah.Rotation = 90;
		Sarah.Tag = "Sarah";

		Larissa = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(Larissa, Constants.FactionType.Decay, 19, 7, true);
		Larissa.Rotation = 90;
		Larissa.Tag = "Larissa";

		Melissa = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(Melissa, Constants.FactionType.Decay, 16, 7, true);
		Melissa.Rotation = 90;
		Melissa.Tag = "Melissa";

		Elizabeth = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(Elizabeth, Constants.FactionType.Decay, 14, 8, true);
		Elizabeth.Rotation = 90;
		Elizabeth.Tag = "Elizabeth";

		Anisa = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(Anisa, Constants.FactionType.Decay, 15, 11, true);
		Anisa.Rotation = 90;
		Anisa.Tag = "Anisa";

		Cindy = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(Cindy, Constants.FactionType.Decay, 11, 11, true);
		Cindy.Rotation = 90;
		Cindy.Tag = "Cindy";

		Stacey = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(Stacey, Constants.FactionType.Decay, 8, 6, true);
		Stacey.Rotation = 90;
		Stacey.Tag = "Stacey";

		warMachine = Actor.CreateInstance(Constants.UnitType.WarMachine);
		AddActor(warMachine, Constants.FactionType.Decay, 10, 10, true);
		warMachine.Tag = "warMachine";

		knights1 = Actor.CreateInstance(Constants.UnitType.Knight);
		AddActor(knights1, Constants.FactionType.Decay, 15, 6, true);
		knights1.Tag = "knights1";

		knights2 = Actor.CreateInstance(Constants.UnitType.Knight);
		AddActor(knights2, Constants.FactionType.Decay, 17, 3, true);
		knights2.Tag = "knights2";

		Archie = Hero.CreateInstance(Constants.UnitType.Paladin);
		AddActor(Archie, Constants.FactionType.Highborn, 2, 5, true);
		Archie.Rotation = 285;
		
		archer1 = Actor.CreateInstance(Constants.UnitType.Archer);
		AddActor(archer1, Constants.FactionType.Highborn, 1, 5, true);
		archer1.Rotation = 285;
		archer1.Tag = "archer1";
		
		archer2 = Actor.CreateInstance(Constants.UnitType.Archer);
		AddActor(archer2, Constants.FactionType.Highborn, 0, 6, true);
		archer2.Rotation = 285;
		archer2.Tag = "archer2";
		
		knight = Actor.CreateInstance(Constants.UnitType.Knight);
		AddActor(knight, Constants.FactionType.Highborn, 1, 6, true);
		knight.Rotation = 285;
		knight.Tag = "knight";
			
		Trillian = Hero.CreateInstance(Constants.UnitType.Rogue);
		AddActor(Trillian, Constants.FactionType.Highborn, 2, 10, false);
		
		tower1 = Structure.CreateInstance(Constants.PoiType.Tower) as Structure;
		AddPOI(tower1, Constants.FactionType.Decay, 9, 5, true);
		tower1.Rotation = 135;
		SetTag(tower1, "tower1");
		
		tower2 = Structure.CreateInstance(Constants.PoiType.Tower) as Structure;
		AddPOI(tower2, Constants.FactionType.Decay, 22, 6, true);
		tower2.Rotation = 135;
		SetTag(tower2, "tower2");
		
		tower3 = Structure.CreateInstance(Constants.PoiType.Tower) as Structure;
		AddPOI(tower3, Constants.FactionType.Decay, 6, 10, true);
		tower3.Rotation = 45;
		SetTag(tower3, "tower3");
	}

	/// <summary>
	/// The castle and the gate are added hidden. SpawnPOI reveals the castle when Betty dies and
	/// the gate when Decay takes the gate town. The gate town and two monoliths start neutral.
	/// </summary>
	protected override void CreatePOIs()
	{
		// Create the point of interest objects
		monastery1 = Structure.CreateInstance(Constants.PoiType.Monastery) as Structure;
		AddPOI(monastery1, Constants.FactionType.Decay, 5, 2, true);
		monastery1.Rotation = 45;
		Actor wizard = monastery1.SpawnUnit();
		wizard.Rotation = 135;	// Face him away from his monastery
		SetTag(monastery1, "monestary1");
		
		dwarfTown = Structure.CreateInstance(Constants.PoiType.Town) as Structure;
		AddPOI(dwarfTown, Constants.FactionType.Decay, 20, 5, true);
		dwarfTown.Rotation = 45;
		SetTag(dwarfTown, "dwarfTown");

		castle = Structure.CreateInstance(Constants.PoiType.Town) as Structure;
		AddPOI(castle, Constants.FactionType.Decay, 3, 8, false);
		SetTag(castle, "castle");
		
		gate = Blocker.CreateInstance(Constants.PoiType.Blocker) as Blocker;
        AddPOI(gate, Constants.FactionType.Decay, 8, 8, false);
		SetTag(gate, "gate");
		
		monastery2 = Structure.CreateInstance(Constants.PoiType.Monastery) as Structure;
		AddPOI(monastery2, Constants.FactionType.Neutral, 23, 2, true);
		SetTag(monastery2, "monastery2");
		
		gateControlTown = Structure.CreateInstance(Constants.PoiType.Town) as Structure;
		AddPOI(gateControlTown, Constants.FactionType.Neutral, 10, 9, true);
		SetTag(gateControlTown, "gateControlTown");

		monolith1 = Monolith.CreateInstance(SpellType.IceStorm) as Monolith;
		AddPOI(monolith1, Constants.FactionType.Decay, 22, 10, true);
		SetTag(monolith1, "monolith1");

		monolith2 = Monolith.CreateInstance(SpellType.Lightning) as Monolith;
		AddPOI(monolith2, Constants.FactionType.Neutral, 10, 0, true);
		monolith2.Rotation = 135;
		SetTag(monolith2, "monolith2");

		monolith3 = Monolith.CreateInstance(SpellType.PhysicalBoost) as Monolith;
		AddPOI(monolith3, Constants.FactionType.Neutral, 20, 1, true);
		monolith3.Rotation = 45;
		SetTag(monolith3, "monolith3");
	}

	/// <summary>
	/// These gorgons only react within 4 cells instead of pursuing. Cindy, Stacey and the war
	/// machine also have interrupts disabled.
	/// </summary>
	protected override void SetAIGoals()
	{
		SetGoal(Alice, new AIGoalAttack(Archie));
		
		SetGoal(specter2, new AIGoalAttack(Archie));
		
		SetReactionRadius(specter1, 4);
		
		SetGoal(skeleton2, new AIGoalGuard(monolith1, 3));
		SetGoal(specter3, new AIGoalGuard(monolith1, 3));
		
		SetReactionRadius(Alexis, 4);
		SetReactionRadius(Beatrice, 4);
		SetReactionRadius(Addyson, 4);
		SetReactionRadius(Sarah, 4);
		SetReactionRadius(Larissa, 4);
		SetReactionRadius(Melissa, 4);
		SetReactionRadius(Elizabeth, 4);
		SetReactionRadius(Anisa, 4);
		
		SetReactionRadius(Cindy, 4);
		DisableInterrupts(Cindy);
		SetReactionRadius(Stacey, 4);
		DisableInterrupts(Stacey);
		
		DisableInterrupts(warMachine);
	}

	#region MonoBehaviour implementation
	/// <summary>
	/// The map manager and Name are set before base.Start runs.
	/// </summary>
	protected override void Start()
	{
		mapManager = MapManager.instance;
		
		Name = "C01M02Challenge";
		
		Bridaro.Common.Logger.LogMessage(Name + " challenge mode enabled.");
		
		base.Start();
	}
	#endregion

	#region ISerializable implementation
	/// <summary>
	/// Restores the base scene first, then this mission's flags and step. A missing key or
	/// unreadable value logs a warning and returns false. Fields read before the failure keep their
	/// new values, and the base call's result is not checked.
	/// </summary>
	public override bool Deserialize(Dictionary<string, object> dict)
	{
		base.Deserialize(dict);
		
		try
		{
			gateFirstTime = Convert.ToBoolean(dict["gateFirstTime"]);
			gateWarningShown = Convert.ToBoolean(dict["gateWarningShown"]);
			roughTerrainWarning = Convert.ToBoolean(dict["roughTerrainWarning"]);
			dwarvesFreed = Convert.ToBoolean(dict["dwarvesFreed"]);
			captureGateTown = Convert.ToBoolean(dict["captureGateTown"]);
			gateTownCaptureDone = Convert.ToBoolean(dict["gateTownCaptureDone"]);
			
			string levelStateString = dict["levelState"] as string;
			// Enum.Parse needs the stored text to match a LevelStates name exactly.
			levelState = (LevelStates)System.Enum.Parse(typeof(LevelStates), levelStateString);
		}
		catch (Exception ex)
		{
			Bridaro.Common.Logger.LogMessage("An error occurred deserializing " + Name + ": " + ex.Message, Bridaro.Common.Logger.LogType.Warning);
			return false;
		}

		return true;
	}

	/// <summary>
	/// Adds this mission's fields to the base scene's dictionary under fixed keys that Deserialize
	/// reads back. Dictionary.Add throws if the base has already used one of these keys.
	/// </summary>
	public override Dictionary<string, object> Serialize()
	{
		Dictionary<string, object> dict = base.Serialize();

		dict.Add("gateFirstTime", gateFirstTime);
		dict.Add("gateWarningShown", gateWarningShown);
		dict.Add("roughTerrainWarning", roughTerrainWarning);
		dict.Add("dwarvesFreed", dwarvesFreed);
		dict.Add("captureGateTown", captureGateTown);
		dict.Add("gateTownCaptureDone", gateTownCaptureDone);
		dict.Add("levelState", levelState);
		
		return dict;
	}
	#endregion
}
