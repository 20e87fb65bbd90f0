/*
 * Scripts one campaign mission on top of BaseScene. CreateUnits and CreatePOIs place both sides'
 * units, structures, linked ports and monoliths, SetAIGoals gives the enemy its first orders, and
 * Start builds two trigger cell sets and hides the gate model. The base scene's event overrides
 * (combat, turn start, captures, deaths, moves, boat arrivals) read and set one-shot boolean
 * flags. Those flags queue dialog, respawn or spawn enemy groups, re-target AI goals and set
 * missionState to Won or Lost. OnDialogQueueEmpty ends the mission once missionState leaves
 * Playing, and otherwise steps a small levelState camera sequence together with
 * OnCameraPanFinished. Serialize and Deserialize carry every flag, levelState, the trigger-set
 * counts and the gate, so a reload does not replay spent events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class C01M06: BaseScene 
{
	/// <summary>
	/// Mission identity handed to BaseScene: the completion achievement key, plus this and the next
	/// mission's names taken from the Missions enum by ToString.
	/// </summary>
	protected override string CompletionAchievement { get { return "CHEEVO_COMPLETED_C01M06"; } }
	protected override string NextMission { get { return Missions.C01M07.ToString(); } }
	protected override string ThisMission { get { return Missions.C01M06.ToString(); } }

	/// <summary>
	/// Actors set in CreateUnits or CreatePOIs. The event handlers below compare them by reference
	/// to decide which trigger an event belongs to.
	/// </summary>
	private Actor Archie;
	private Actor Trillian;
	private Actor Cabus;
	private Actor sorceress2;
	private Actor flyer;
	private Actor imp1;
	private Actor imp2;
	/// <summary>
	/// Three enemy groups of three. Groups 1 and 2 are added with false as the last AddActor
	/// argument and get SpawnActor only in OnTurnBegan, after a keep falls. Group 3 is added with
	/// true and starts on the map.
	/// </summary>
	private Actor group1FleshHorror;
	private Actor group1Gorgon;
	private Actor group1Imp;
	private Actor group2FleshHorror;
	private Actor group2Gorgon;
	private Actor group2Imp;
	private Actor group3FleshHorror;
	private Actor group3Gorgon;
	private Actor group3Imp;
	/// <summary>
	/// warMachine1 and warMachine2 can each come back once after dying, through the respawn flags
	/// below. warMachine3 only rides boats with group 3, and warMachine4 guards Cabus.
	/// </summary>
	private Actor warMachine1;
	private Actor warMachine2;
	private Actor warMachine3;
	private Actor warMachine4;
	/// <summary>
	/// The militia fields are replaced whenever the matching keep spawns a unit
	/// (OnStructureSpawnedUnit), so they always point at the latest one.
	/// </summary>
	private Actor militia1;
	private Actor militia2;
	private Actor militia3;
	private Actor monk1;
	private Actor wizard1;
	private Actor catapult1;
	private Actor fleshHorror1;
	private Actor skeletalMage1;
	private Actor skeleton1;
	private Actor flyer1;
	private Actor flyer2;
	private Actor tesla1;
	private Actor tesla2;
	private Actor tesla3;
	private Actor tesla4;
    /// <summary>
    /// Grid cells (x, y) where testing mode adds seven extra Highborn war machines. CreateUnits
    /// casts each component to int, so the values must stay whole numbers.
    /// </summary>
    private Vector2[] warMachines = new Vector2[]
    {
        new Vector2(19, 11),
        new Vector2(6, 19),
        new Vector2(2, 13),
        new Vector2(5, 3),
        new Vector2(12, 7),
        new Vector2(15, 4),
        new Vector2(13, 2)
    };
    /// <summary>
    /// Read once, when the scene object is built. It moves both heroes to test start cells and adds
    /// the test war machines.
    /// </summary>
    private bool testing = MapPickerFlags.UseTestingUnits;

	/// <summary>
	/// While gate.IsActive is true the gate blocks the path. Every change to it is mirrored by
	/// enabling or disabling gateModel's renderer, and PostLoad repeats that sync after a load.
	/// </summary>
	private Blocker gate;
	/// <summary>
	/// CreatePOIs links the ports in pairs: 1 with 2, 3 with 4, 5 with 6, 7 with 8. Enemy units
	/// board at port8 and port6 in OnActorMoved, and OnBoatArrived handles arrivals at port7 and
	/// port5.
	/// </summary>
	private Port port1;
	private Port port2;
	private Port port3;
	private Port port4;
	private Port port5;
	private Port port6;
	private Port port7;
	private Port port8;
	private Ruin ruin;
	private Ruin ruin2;
	private Structure decayCastle;
	private Structure monastery1;
	private Structure tower1;
	private Structure town1;
	private Structure town2;
	private Structure keep1;
	private Structure keep2;
	private Structure keep3;
	/// <summary>
	/// Found by name in Start. Only its MeshRenderer is used, to show or hide the gate.
	/// </summary>
	private GameObject gateModel;
    /// <summary>
    /// Loaded once in Start and instantiated as a puff effect each time a unit respawns or a group
    /// spawns.
    /// </summary>
    private GameObject _poofPrefab;

	/// <summary>
	/// When true, OnSceneStart returns before the opening dialog. It stays false unless it is
	/// assigned elsewhere.
	/// </summary>
	private bool skipIntro;

	/// <summary>
	/// One-shot dialog flags. Each is set when its dialog first plays and is never cleared, so that
	/// dialog cannot play again.
	/// </summary>
	private bool gateDownDialogPlayed;
	private bool keep1DialogPlayed;
	private bool libraryDialogPlayed;
    /// <summary>
    /// Pending spawns. OnKeepCaptured sets them, and the next Decay turn start consumes and clears
    /// them.
    /// </summary>
    private bool spawnGroup1;
    private bool spawnGroup2;
    /// <summary>
    /// Starts true and is cleared only by the Frenzy cast's completion callback. Until the cast
    /// completes, each combat Cabus starts tries the cast again.
    /// </summary>
    private bool firstCabusCombat = true;
    /// <summary>
    /// The Respawned flags make each war machine's respawn a one-time event. The do flags mark a
    /// respawn waiting for the next Decay turn.
    /// </summary>
    private bool warMachine1Respawned;
    private bool warMachine2Respawned;
    private bool doWarMachine1Respawn;
    private bool doWarMachine2Respawn;
    /// <summary>
    /// Follows town2's owner: true after a Highborn capture, false after a Decay capture. The
    /// victory check in OnActorMoved reads it.
    /// </summary>
    private bool libraryCaptured;
    /// <summary>
    /// Set when Cabus dies. The dialog waits until OnCombatEnded so it does not run mid-combat.
    /// </summary>
    private bool hunterDied;
	/// <summary>
	/// One flag for each goal-area dialog: both heroes there, only Archie, or only Trillian, each
	/// with the library captured or not.
	/// </summary>
	private bool dockDialog1Played;
	private bool dockDialog2Played;
	private bool dockDialog3Played;
	private bool dockDialog4Played;
	private bool dockDialog5Played;
	private bool dockDialog6Played;

	/// <summary>
	/// Camera and dialog steps. The default, Startup, makes the first empty dialog queue (the
	/// intro) raise the gate. TrillianPan is set when the gate-closed dialog starts. Its end pans
	/// to Trillian, the pan's end queues her line and moves to PanBackToArchie, and that dialog's
	/// end pans back and rests at None.
	/// </summary>
	private enum LevelStates
	{
		Startup,
		TrillianPan,
		PanBackToArchie,
		None
	}
	private LevelStates levelState;

	/// <summary>
	/// Builds the two trigger cell sets before base.Start, hides the gate model, and saves an undo
	/// point once the base start-up has run. cellSet1 holds nine cells just below the gate at (20,
	/// 9); a non-Decay unit entering one, for example (20, 8), while the gate is up plays the
	/// gate-closed dialog. cellSet2 holds five cells, (11,2) to (11,4) and (12,2) to (13,2), that
	/// serve as the heroes' goal area.
	/// </summary>
	protected override void Start()
	{
		Name = "C01M06";
		mapManager = MapManager.instance;
		cellSet1 = new HashSet<CellPos>();
		cellSet1.Add(new CellPos(){x = 20, y = 8});
		cellSet1.Add(new CellPos(){x = 21, y = 8});
		cellSet1.Add(new CellPos(){x = 19, y = 7});
		cellSet1.Add(new CellPos(){x = 20, y = 7});
		cellSet1.Add(new CellPos(){x = 21, y = 7});
		cellSet1.Add(new CellPos(){x = 19, y = 6});
		cellSet1.Add(new CellPos(){x = 20, y = 6});
		cellSet1.Add(new CellPos(){x = 21, y = 6});
		cellSet1.Add(new CellPos(){x = 22, y = 6});
		
		cellSet2 = new HashSet<CellPos>();
		cellSet2.Add(new CellPos(){x = 11, y = 2});
		cellSet2.Add(new CellPos(){x = 11, y = 3});
		cellSet2.Add(new CellPos(){x = 11, y = 4});
		cellSet2.Add(new CellPos(){x = 12, y = 2});
		cellSet2.Add(new CellPos(){x = 13, y = 2});

        // The cast leaves null if the resource is missing or is not a GameObject, and every
        // Instantiate call on it would then fail.
        _poofPrefab = Resources.Load("Effects/Poof") as GameObject;

		gateModel = GameObject.Find("ironGate1");
		// Hidden at start to match OnSceneStart, which lowers the gate until the intro finishes.
		gateModel.GetComponent<MeshRenderer>().renderer.enabled = false;

		base.Start();
		UndoManager.Instance.Save();
	}

	protected override void OnSceneStart()
	{
		// The gate stays down during the intro. The Startup step in OnDialogQueueEmpty raises it
		// two seconds after the intro ends.
		gate.IsActive = false;
        // Subscribed once per scene start. OnCombatStart relies on it to pick Cabus's form and
        // cast the opening Frenzy.
        mapManager.combatManager.CombatStart += OnCombatStart;
		if(skipIntro)
			return;
		
		// Pausing the turn here is matched by ResumeTurn in OnDialogQueueEmpty once the queued
		// lines are dismissed.
		PauseTurn();
		PanToActor(Cabus);
		QueueDialogText(Cabus, StringTable.GetString("STORY.C01M06.MISSION.START1.CABUS"));
		QueueDialogText(Trillian, StringTable.GetString("STORY.C01M06.MISSION.START2.TRILLIAN"));
		QueueDialogText(Cabus, StringTable.GetString("STORY.C01M06.MISSION.START3.CABUS"));
		QueueDialogText(Trillian, StringTable.GetString("STORY.C01M06.MISSION.START4.ARCHIE"));
		QueueDialogText(Cabus, StringTable.GetString("STORY.C01M06.MISSION.START5.CABUS"));
		DisplayDialog();
	}

    /// <summary>
    /// Picks Cabus's form for each fight: true when he attacks a living target, false when he
    /// defends, with the attacker passed in. On a combat Cabus starts while firstCabusCombat holds,
    /// he casts Frenzy on his own cell and combat is paused until SpellCastController reports the
    /// cast finished.
    /// </summary>
    private void OnCombatStart(Actor attacker, MapEntity defender)
    {
        // The Hitpoints check skips the form change for an attacker that is already dead.
        if(attacker == Cabus && attacker.Hitpoints > 0)
        {
            (Cabus as Cabus).ChooseForm(defender as Actor, true);
        }
        
        if (defender == Cabus)
        {
            (Cabus as Cabus).ChooseForm(attacker, false);
        }

        if (attacker == Cabus && firstCabusCombat)
        {
            Bridaro.Common.Logger.LogMessage("Casting Frenzy spell.", Bridaro.Common.Logger.LogType.Spells);
            // Subscribed before Cast so a cast that finishes right away still reaches the handler
            // that resumes combat.
            SpellCastController.Instance.SpellCastFinished += OnEnemyHeroSpellFinished;
            (Cabus as Hero).GetSpell(SpellType.Frenzy).Cast(Cabus, Cabus.CellPosition, delegate
            {
                firstCabusCombat = false;
            });
            // Combat stays paused until OnEnemyHeroSpellFinished runs.
            MapManager.instance.PauseCombat();
        }
    }

    private void OnEnemyHeroSpellFinished(Spell unused)
    {
        // Unsubscribes first, so the handler runs for this one cast only and later spells do not
        // resume combat.
        SpellCastController.Instance.SpellCastFinished -= OnEnemyHeroSpellFinished;
        MapManager.instance.ResumeCombat();
    }

    /// <summary>
    /// Plays the Cabus-defeated dialog after the fight that killed him has fully ended. Clearing
    /// hunterDied afterward means it plays once for each death.
    /// </summary>
    protected override void OnCombatEnded()
    {
        base.OnCombatEnded();
        if(hunterDied)
        {
            PauseTurn();
            QueueDialogText(Cabus, StringTable.GetString("STORY.C01M06.CABUS_DEFEATED1.CABUS"));
            QueueDialogText(Archie, StringTable.GetString("STORY.C01M06.CABUS_DEFEATED2.ARCHIE"));
            QueueDialogText(Cabus, StringTable.GetString("STORY.C01M06.CABUS_DEFEATED3.CABUS"));
            QueueDialogText(Trillian, StringTable.GetString("STORY.C01M06.CABUS_DEFEATED4.TRILLIAN"));
            DisplayDialog();
            hunterDied = false;
        }
    }

	/// <summary>
	/// Runs when the player has dismissed every queued line. If missionState is Won or Lost, it
	/// ends the mission with that result and skips ResumeTurn. Otherwise it advances levelState and
	/// resumes the turn.
	/// </summary>
	protected override void OnDialogQueueEmpty()
	{
		base.OnDialogQueueEmpty();
		if(missionState != MissionStates.Playing)
		{
			MissionOver(missionState == MissionStates.Won);
			return;
		}
		switch(levelState)
		{
			// State is set to None first, so the delayed gate raise happens only once. Input stays
			// disabled for the two seconds until the delegate restores the gate, its model and
			// input together.
			case LevelStates.Startup:
				levelState = LevelStates.None;
				PanZoomToActor(Archie);
				MapManager.instance.DisableInput = true;
				DelayedTrigger.Execute(2, delegate()
				{
					gate.IsActive = true;
					gateModel.GetComponent<MeshRenderer>().renderer.enabled = true;
					AudioManager.Instance.playSound("poi/gate/Gate01", HBAudioType.SFX);
					MapManager.instance.DisableInput = false;
				});
				break;
			// levelState stays TrillianPan here so that OnCameraPanFinished, which runs when this
			// pan ends, knows to queue Trillian's line.
			case LevelStates.TrillianPan:
				PanZoomToActor(Trillian);
				break;

			// Returns the camera to Archie after Trillian's line and ends the sequence at None.
			case LevelStates.PanBackToArchie:
				PanZoomToActor(Archie);
				levelState = LevelStates.None;
				break;
		}
		ResumeTurn();
	}

	/// <summary>
	/// Only the TrillianPan step reacts to a finished pan. Other pans, such as the Startup pan to
	/// Archie, fall through with no effect. Moving to PanBackToArchie makes the end of this new
	/// dialog pan the camera back.
	/// </summary>
	protected override void OnCameraPanFinished()
	{
		base.OnCameraPanFinished();
		switch(levelState)
		{
            case LevelStates.TrillianPan:
                QueueDialogText(Trillian, StringTable.GetString("STORY.C01M06.GATE_CLOSED4.TRILLIAN"));
                DisplayDialog();
                levelState = LevelStates.PanBackToArchie;
                break;
		}
	}

	/// <summary>
	/// Carries out work queued during the player's turn, at the start of each Decay turn only. It
	/// first handles a pending war machine respawn, placing the unit in the nearest open cell to
	/// the castle cell stored at death. It then spawns any pending group at its start cells, adds a
	/// puff and a sound, and sends the group toward a port.
	/// </summary>
	protected override void OnTurnBegan(Constants.FactionType faction, int turn)
	{
		base.OnTurnBegan(faction, turn);
        if (faction == Constants.FactionType.Decay)
        {
            if(doWarMachine1Respawn)
            {
                doWarMachine1Respawn = false;
                // NearestOpenCell moves the unit off an occupied cell. For example, warMachine1
                // stored at the castle's (11, 7) goes to the closest free cell around it.
                warMachine1.CellPosition = mapManager.NearestOpenCell(warMachine1, warMachine1.CellPosition);
                GameObject o = Instantiate(_poofPrefab) as GameObject;
                o.transform.position = warMachine1.GameObject.transform.position;
                // Parenting the effect to the unit keeps the puff on the unit's transform.
                o.transform.parent = warMachine1.GameObject.transform;
                AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);
                warMachine1.IsActive = true;
            }

            if(doWarMachine2Respawn)
            {
                doWarMachine2Respawn = false;
                warMachine2.CellPosition = mapManager.NearestOpenCell(warMachine2, warMachine2.CellPosition);
                GameObject o = Instantiate(_poofPrefab) as GameObject;
                o.transform.position = warMachine2.GameObject.transform.position;
                o.transform.parent = warMachine2.GameObject.transform;
                AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);
                warMachine2.IsActive = true;
            }

            if (spawnGroup1)
            {
                spawnGroup1 = false;
                group1FleshHorror.CellPosition = mapManager.NearestOpenCell(group1FleshHorror, group1FleshHorror.CellPosition);
                group1Gorgon.CellPosition = mapManager.NearestOpenCell(group1Gorgon, group1Gorgon.CellPosition);
                group1Imp.CellPosition = mapManager.NearestOpenCell(group1Imp, group1Imp.CellPosition);

                GameObject o = Instantiate(_poofPrefab) as GameObject;
                o.transform.position = group1FleshHorror.GameObject.transform.position;
                o.transform.parent = group1FleshHorror.GameObject.transform;
                GameObject o1 = Instantiate(_poofPrefab) as GameObject;
                o1.transform.position = group1Gorgon.GameObject.transform.position;
                o1.transform.parent = group1Gorgon.GameObject.transform;
                GameObject o2 = Instantiate(_poofPrefab) as GameObject;
                o2.transform.position = group1Imp.GameObject.transform.position;
                o2.transform.parent = group1Imp.GameObject.transform;
                AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);

                SpawnActor(group1FleshHorror);
                SpawnActor(group1Gorgon);
                SpawnActor(group1Imp);

                // Group 1 heads for port8, where OnActorMoved boards it and OnBoatArrived at port7
                // has it guard keep3.
                MoveGroupToPort(1, port8);
            }

            if(spawnGroup2)
            {
                spawnGroup2 = false;
                group2FleshHorror.CellPosition = mapManager.NearestOpenCell(group2FleshHorror, group2FleshHorror.CellPosition);
                group2Gorgon.CellPosition = mapManager.NearestOpenCell(group2Gorgon, group2Gorgon.CellPosition);
                group2Imp.CellPosition = mapManager.NearestOpenCell(group2Imp, group2Imp.CellPosition);

                GameObject o = Instantiate(_poofPrefab) as GameObject;
                o.transform.position = group2FleshHorror.GameObject.transform.position;
                o.transform.parent = group2FleshHorror.GameObject.transform;
                GameObject o1 = Instantiate(_poofPrefab) as GameObject;
                o1.transform.position = group2Gorgon.GameObject.transform.position;
                o1.transform.parent = group2Gorgon.GameObject.transform;
                GameObject o2 = Instantiate(_poofPrefab) as GameObject;
                o2.transform.position = group2Imp.GameObject.transform.position;
                o2.transform.parent = group2Imp.GameObject.transform;
                AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);
                
                SpawnActor(group2FleshHorror);
                SpawnActor(group2Gorgon);
                SpawnActor(group2Imp);

                // Group 2 heads for port6. Group 3 gets orders to guard keep1 within 3 cells, the
                // same orders OnKeepCaptured gives when keep2 falls.
                MoveGroupToPort(2, port6);
                SetGoal(group3FleshHorror, new AIGoalGuard(keep1,3));
                SetGoal(group3Gorgon, new AIGoalGuard(keep1,3));
                SetGoal(group3Imp, new AIGoalGuard(keep1,3));
            }
        }
	}

	/// <summary>
	/// Taking town1 for the player lowers the gate, with its dialog after a short delay the first
	/// time. If Decay takes it back, the gate rises again. The dialog flag stays set, so a later
	/// player capture lowers the gate again without the dialog.
	/// </summary>
	protected override void OnTownCaptured(Structure town, Constants.FactionType oldFaction, Constants.FactionType newFaction)
	{
		if(town == town1)
		{
			if(newFaction == Constants.FactionType.Highborn)
			{
				gate.IsActive = false;
				gateModel.GetComponent<MeshRenderer>().renderer.enabled = false;
				AudioManager.Instance.playSound("poi/gate/Gate01", HBAudioType.SFX);
				// The flag is set now, not inside the delayed delegate, so a second capture during
				// the 0.25 second delay cannot queue the dialog twice.
				bool playGateDialog = !gateDownDialogPlayed;
				gateDownDialogPlayed = true;
				if(playGateDialog)
				DelayedTrigger.Execute(.25f, delegate()
				{
					PauseTurn();
					QueueDialogText(Cabus, StringTable.GetString("STORY.C01M06.GATE_OPENED1.CABUS"));
					QueueDialogText(Archie, StringTable.GetString("STORY.C01M06.GATE_OPENED2.ARCHIE"));
					QueueDialogText(Cabus, StringTable.GetString("STORY.C01M06.GATE_OPENED3.CABUS"));
					DisplayDialog();
				});
			}
			
			else if(newFaction == Constants.FactionType.Decay)
			{
				gate.IsActive = true;
				gateModel.GetComponent<MeshRenderer>().renderer.enabled = true;
			}
		}

		// First Highborn capture of town2, the library, plays the librarian dialog. The librarian
		// has no actor and is queued by name, faction and portrait path.
		if(town == town2 && newFaction == Constants.FactionType.Highborn && !libraryDialogPlayed)
		{
            libraryDialogPlayed = true;
            libraryCaptured = true;
            PauseTurn();
            QueueDialogText(Trillian, StringTable.GetString("STORY.C01M06.LIBRARY1.TRILLIAN"));
			QueueDialogText(StringTable.GetString("STORY.C01M06.NAME_LIBRARIAN"), StringTable.GetString("STORY.C01M06.LIBRARY2.LIBRARIAN"), Constants.FactionType.Highborn, "UI/DialogPortraits/C_Peasant_03_x512", false);
			QueueDialogText(Archie, StringTable.GetString("STORY.C01M06.LIBRARY3.ARCHIE"));
			QueueDialogText(StringTable.GetString("STORY.C01M06.NAME_LIBRARIAN"), StringTable.GetString("STORY.C01M06.LIBRARY4.LIBRARIAN"), Constants.FactionType.Highborn, "UI/DialogPortraits/C_Peasant_03_x512", false);
			QueueDialogText(Trillian, StringTable.GetString("STORY.C01M06.LIBRARY5.TRILLIAN"));
			QueueDialogText(StringTable.GetString("STORY.C01M06.NAME_LIBRARIAN"), StringTable.GetString("STORY.C01M06.LIBRARY6.LIBRARIAN"), Constants.FactionType.Highborn, "UI/DialogPortraits/C_Peasant_03_x512", false);
			QueueDialogText(Trillian, StringTable.GetString("STORY.C01M06.LIBRARY7.TRILLIAN"));
			DisplayDialog();
		}

        // Keeps libraryCaptured in step with town2's owner on every capture after the first. A
        // capture by any other faction leaves it unchanged.
        if (town == town2 && newFaction == Constants.FactionType.Decay)
            libraryCaptured = false;
        else if (town == town2 && newFaction == Constants.FactionType.Highborn)
            libraryCaptured = true;
	}

	/// <summary>
	/// keep1 reacts in two ways. Its first Highborn capture plays a dialog once. Each Decay
	/// recapture sends the two war machines and militia2 and militia3 to guard it within 3 cells
	/// and queues group 1 for the next Decay turn. keep2 falling to Decay sends warMachine2 to
	/// attack keep1, queues group 2 and orders group 3 to guard keep1.
	/// </summary>
	protected override void OnKeepCaptured(Structure keep, Constants.FactionType oldFaction, Constants.FactionType newFaction)
	{
		base.OnKeepCaptured(keep, oldFaction, newFaction);
		if(keep == keep1 && newFaction == Constants.FactionType.Highborn && !keep1DialogPlayed)
		{
			PauseTurn();
			keep1DialogPlayed = true;
			QueueDialogText(Cabus, StringTable.GetString("STORY.C01M06.KEEP_CAPTURE1.CABUS"));
            QueueDialogText(Trillian, StringTable.GetString("STORY.C01M06.KEEP_CAPTURE2.TRILLIAN"));
            QueueDialogText(Cabus, StringTable.GetString("STORY.C01M06.KEEP_CAPTURE3.CABUS"));
			QueueDialogText(Archie, StringTable.GetString("STORY.C01M06.KEEP_CAPTURE4.ARCHIE"));
			DisplayDialog();
		}

		if(keep == keep1 && newFaction == Constants.FactionType.Decay)
		{
			SetGoal(warMachine2, new AIGoalGuard(keep1, 3));
			SetGoal(warMachine1, new AIGoalGuard(keep1, 3));
            SetGoal(militia2, new AIGoalGuard(keep1, 3));
            SetGoal(militia3, new AIGoalGuard(keep1, 3));
            spawnGroup1 = true;
		}

        if (keep == keep2 && newFaction == Constants.FactionType.Decay)
        {
            SetGoal(warMachine2, new AIGoalAttack(keep1));
            spawnGroup2 = true;
            SetGoal(group3FleshHorror, new AIGoalGuard(keep1, 3));
            SetGoal(group3Gorgon, new AIGoalGuard(keep1, 3));
            SetGoal(group3Imp, new AIGoalGuard(keep1, 3));
        }
	}

	/// <summary>
	/// A hero's death sets the mission to Lost, plays the loss music and the matching dialog, and
	/// OnDialogQueueEmpty then calls MissionOver(false). Cabus's death only sets hunterDied for
	/// OnCombatEnded.
	/// </summary>
	protected override void OnActorDied(Actor actor, Actor attacker)
	{
		base.OnActorDied(actor, attacker);
        if(actor == Cabus)
        {
            hunterDied = true;
        }

		if(actor == Archie)
		{
			PauseTurn();
			missionState = MissionStates.Lost;
			AudioManager.Instance.playSound("music/game/loss/music_game_loss_01", HBAudioType.Music);
			QueueDialogText(Archie, StringTable.GetString("STORY.C01M06.ARCHIE_KILLED_LOSE1.ARCHIE"));
			QueueDialogText(Cabus, StringTable.GetString("STORY.C01M06.ARCHIE_KILLED_LOSE2.CABUS"));
			QueueDialogText(Archie, StringTable.GetString("STORY.C01M06.ARCHIE_KILLED_LOSE3.ARCHIE"));
			DisplayDialog();
		}

		if(actor == Trillian)
		{
			PauseTurn();
			missionState = MissionStates.Lost;
			AudioManager.Instance.playSound("music/game/loss/music_game_loss_01", HBAudioType.Music);
			QueueDialogText(Trillian, StringTable.GetString("STORY.C01M06.TRILLIAN_KILLED_LOSE1.TRILLIAN"));
			QueueDialogText(Cabus, StringTable.GetString("STORY.C01M06.TRILLIAN_KILLED_LOSE2.CABUS"));
			QueueDialogText(Trillian, StringTable.GetString("STORY.C01M06.TRILLIAN_KILLED_LOSE3.TRILLIAN"));
			DisplayDialog();
		}

        // A war machine gets one respawn, and only while decayCastle is still Decay-owned. Its
        // stats are reset and it is moved to the castle cell now. The next Decay turn start moves
        // it to an open cell and sets IsActive. Once its Respawned flag is set, a second death is
        // final.
        if (actor == warMachine1 && !warMachine1Respawned && decayCastle.FactionType == Constants.FactionType.Decay)
        {
            warMachine1Respawned = true;
            doWarMachine1Respawn = true;
            warMachine1.ResetStats();
            warMachine1.CellPosition = decayCastle.CellPosition;
        }

        if (actor == warMachine2 && !warMachine2Respawned && decayCastle.FactionType == Constants.FactionType.Decay)
        {
            warMachine2Respawned = true;
            doWarMachine2Respawn = true;
            warMachine2.ResetStats();
            warMachine2.CellPosition = decayCastle.CellPosition;
        }
    }

    /// <summary>
    /// cellSet1 is emptied after the gate-closed dialog so it can fire only once. Serialize saves
    /// the counts, and Deserialize clears a set whose saved count was zero.
    /// </summary>
    private HashSet<CellPos> cellSet1;
	private HashSet<CellPos> cellSet2;
	/// <summary>
	/// Skipped while loading, so restoring positions fires no triggers. Enemy units that move to
	/// within 1 cell of port8 or port6 board the boat. The port6 list includes every unit
	/// MoveGroupToPort sends there. Every other Decay move stops at the faction check. Moves by
	/// other factions test the gate trigger and then the goal area.
	/// </summary>
	protected override void OnActorMoved(Actor actor, Map.Cell cell)
	{
        if(Loading)
            return;
        base.OnActorMoved(actor, cell);
		int distance = Distance(actor, port8);
		if(distance == 1)
		{
			if(actor == warMachine1 || actor == imp1 || actor == imp2 || actor == group1FleshHorror || actor == group1Gorgon || actor == group1Imp)
			{	
				// Returning after boarding skips the trigger checks below for this move.
				port8.BoardUnit(actor);
				return;
			}
		}

		distance = Distance(actor, port6);
		if(distance == 1)
		{
			if(actor == warMachine2 || actor == warMachine3 || actor == group3FleshHorror || actor == group3Gorgon || actor == group3Imp || actor == group2FleshHorror || actor == group2Gorgon || actor == group2Imp)
			{
				port6.BoardUnit(actor);
				return;
			}
		}

        // The gate and goal triggers apply only to non-Decay units.
        if (actor.FactionType == Constants.FactionType.Decay)
            return;

		CellPos pos = new CellPos();

		pos.x = cell.x;
		pos.y = cell.y;
		// Fires only while the gate is up and the set has not been emptied. Entering the set with
		// the gate down, after town1 was taken, leaves the trigger armed.
		if(cellSet1.Count > 0 && cellSet1.Contains(pos) && gate.IsActive)
		{
			cellSet1.Clear();
			PauseTurn();
			QueueDialogText(Cabus, StringTable.GetString("STORY.C01M06.GATE_CLOSED1.CABUS"));
			QueueDialogText(Archie, StringTable.GetString("STORY.C01M06.GATE_CLOSED2.ARCHIE"));
			QueueDialogText(Cabus, StringTable.GetString("STORY.C01M06.GATE_CLOSED3.CABUS"));
			levelState = LevelStates.TrillianPan;
			DisplayDialog();
		}


		// The goal checks use both heroes' current cells, not the cell just entered. Any non-Decay
		// move, a flyer's included, re-tests whether the heroes stand in cellSet2.
		CellPos pos1 = new CellPos();
		pos1.x = Archie.CellPosition.x;
 		pos1.y = Archie.CellPosition.y;		
 		CellPos pos2 = new CellPos();
 		pos2.x = Trillian.CellPosition.x;
 		pos2.y = Trillian.CellPosition.y;
 		if(cellSet2.Contains(pos1) && cellSet2.Contains(pos2))
 		{
			// Both heroes in the goal area with the library held is the win condition. A Mage hero
			// is created only to speak in the victory dialog, and missionState Won makes
			// OnDialogQueueEmpty call MissionOver(true).
			if(libraryCaptured && !dockDialog1Played)
			{
				dockDialog1Played = true;
				Actor enzo = Hero.CreateInstance(Constants.UnitType.Mage);
				enzo.FactionType = Constants.FactionType.Highborn;
				PauseTurn();
				missionState = MissionStates.Won;
				AudioManager.Instance.playSound("music/game/victory/music_game_victory_01", HBAudioType.Music);
				QueueDialogText(Archie, StringTable.GetString("STORY.C01M06.ON_BOAT1.ARCHIE"));
				QueueDialogText(enzo, StringTable.GetString("STORY.C01M06.ON_BOAT2.ENZO"));
				QueueDialogText(Trillian, StringTable.GetString("STORY.C01M06.ON_BOAT3.TRILLIAN"));
				QueueDialogText(enzo, StringTable.GetString("STORY.C01M06.ON_BOAT4.ENZO"));
				QueueDialogText(Archie, StringTable.GetString("STORY.C01M06.ON_BOAT5.ARCHIE"));
				QueueDialogText(enzo, StringTable.GetString("STORY.C01M06.ON_BOAT6.ENZO"));
				DisplayDialog();
			}

			// Without the library, both heroes at the goal get a one-time reminder and the mission
			// goes on.
			if(!libraryCaptured && !dockDialog2Played)	
			{
				PauseTurn();
				dockDialog2Played = true;
				QueueDialogText(Archie, StringTable.GetString("STORY.C01M06.BOTH_AT_DOCK_NO_LIBRARY1.ARCHIE"));
				QueueDialogText(Trillian, StringTable.GetString("STORY.C01M06.BOTH_AT_DOCK_NO_LIBRARY2.TRILLIAN"));
				DisplayDialog();
			}
			
			return;
 		}

		// Only Archie is in the goal area: one hint line if the library is held, or a two-line
		// reminder if not, each shown once.
		if(cellSet2.Contains(pos1) && !cellSet2.Contains(pos2))
		{
			if(libraryCaptured && !dockDialog3Played)
			{
				dockDialog3Played = true;
				PauseTurn();
				QueueDialogText(Archie, StringTable.GetString("STORY.C01M06.ARCHIE.AT.GOAL.ARCHIE"));
				DisplayDialog();
			}

			if(!libraryCaptured && !dockDialog4Played)
			{
				dockDialog4Played = true;
				PauseTurn();
				QueueDialogText(Archie, StringTable.GetString("STORY.C01M06.LIBRARY_NOT_CAPTURED_ARCHIE1.ARCHIE"));
				QueueDialogText(Trillian, StringTable.GetString("STORY.C01M06.LIBRARY_NOT_CAPTURED_ARCHIE2.TRILLIAN"));
				DisplayDialog();
			}

			return;
		}

		// The same as above, with only Trillian in the goal area.
		if(cellSet2.Contains(pos2) && !cellSet2.Contains(pos1))
		{
			if(libraryCaptured && !dockDialog5Played)
			{
				dockDialog5Played = true;
				PauseTurn();
				QueueDialogText(Trillian, StringTable.GetString("STORY.C01M06.TRILLIAN.AT.GOAL.TRILLIAN"));
				DisplayDialog();
			}

			if(!libraryCaptured && !dockDialog6Played)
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

	/// <summary>
	/// Tracks the unit each keep most recently spawned, so later guard orders go to the live
	/// militia. A unit spawned by keep1 while Decay owns it is ordered to guard keep1 within 3
	/// cells.
	/// </summary>
	protected override void OnStructureSpawnedUnit (Structure structure, Actor actor)
	{
		base.OnStructureSpawnedUnit (structure, actor);
		if(structure == keep1)
		{
			militia1 = actor;
			if(structure.FactionType == Constants.FactionType.Decay)
			{
				SetGoal(militia1, new AIGoalGuard(keep1, 3));
			}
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

	/// <summary>
	/// Handles enemy landings. At port7, warMachine1's landing starts the next wave: group 3 with
	/// warMachine2 and warMachine3 head for port6, the two imps head for port8, and warMachine1
	/// guards keep3. The imps and group 1 guard keep3 when they land. At port5, warMachine2 attacks
	/// keep2, group 3 escorts it within 5 cells, and group 2 and warMachine3 guard keep2.
	/// </summary>
	protected override void OnBoatArrived(Port destination, Actor passenger)
	{
		base.OnBoatArrived(destination, passenger);
		Bridaro.Common.Logger.LogMessage(passenger.ToString() + " arrived at " + destination.ToString());
		if(destination == port7) 
		{
			if(passenger == warMachine1)
			{
				MoveGroupToPort(3, port6);
				SetGoal(passenger, new AIGoalGuard(keep3, 3));
 				MoveGroupToPort(0, port8);
			}

			if(passenger == imp1 || passenger == imp2 || passenger == group1FleshHorror || passenger == group1Gorgon || passenger == group1Imp)
			{
				SetGoal(passenger, new AIGoalGuard(keep3, 3));
			}
		}

		if(destination == port5) 
		{
			if(passenger == warMachine2)
			{
				SetGoal(warMachine2, new AIGoalAttack(keep2));
			}
			
			if(passenger == group3FleshHorror || passenger == group3Gorgon || passenger == group3Imp)
			{
				SetGoal(passenger, new AIGoalGuard(warMachine2, 5));
			}

			if(passenger == group2FleshHorror || passenger == group2Gorgon || passenger == group2Imp || passenger == warMachine3)
			{
				SetGoal(passenger, new AIGoalGuard(keep2, 3));
			}

		}
	}

	/// <summary>
	/// Gives every unit in a numbered group a move-to goal for the port. Group 0 is the two imps,
	/// groups 1 to 3 are the named trios, and group 3 also takes warMachine2 and warMachine3. Any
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

	/// <summary>
	/// Places every unit at a fixed grid cell for its faction. The last AddActor argument is false
	/// only for groups 1 and 2, which OnTurnBegan spawns later. Tags name units for lookup, and
	/// reaction radii of 3 or 5 are set for some enemy units.
	/// </summary>
	protected override void CreateUnits()
	{
		Cabus = new Cabus();
		// Cabus starts at (12, 2), one of the cellSet2 goal cells, so the heroes must deal with
		// him to stand there.
		AddActor(Cabus, Constants.FactionType.Decay, 12, 2, true);
        SetReactionRadius(Cabus, 5);
        Cabus.Rotation = 45;
        
		catapult1 = Actor.CreateInstance(Constants.UnitType.Catapult); 
		AddActor(catapult1, Constants.FactionType.Decay, 17, 12, true);
		catapult1.Tag = "catapult1";
        SetReactionRadius(catapult1, 3);
        catapult1.Rotation = -45;
        
		fleshHorror1 = Actor.CreateInstance(Constants.UnitType.FleshHorror); 
		AddActor(fleshHorror1, Constants.FactionType.Decay, 22, 14, true);
		fleshHorror1.Tag = "fleshHorror1";
        SetReactionRadius(fleshHorror1, 3);
        fleshHorror1.Rotation = 45;

		imp1 = Actor.CreateInstance(Constants.UnitType.Imp); 
		AddActor(imp1, Constants.FactionType.Decay, 14, 7, true);
		imp1.Tag = "imp1";
        imp1.Rotation = 45;
        
		imp2 = Actor.CreateInstance(Constants.UnitType.Imp);
		AddActor(imp2, Constants.FactionType.Decay, 13, 7, true);
		imp2.Tag = "imp2";
        imp2.Rotation = 45;
        
        group1FleshHorror = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        AddActor(group1FleshHorror, Constants.FactionType.Decay, 10, 10, false);
        group1FleshHorror.Tag = "group1FleshHorror";
        group1FleshHorror.Rotation = 45;
        
        group1Gorgon = Actor.CreateInstance(Constants.UnitType.Gorgon);
        AddActor(group1Gorgon, Constants.FactionType.Decay, 10, 9, false);
        group1Gorgon.Tag = "group1Gorgon";
        group1Gorgon.Rotation = 45;
        
        group1Imp = Actor.CreateInstance(Constants.UnitType.Imp);
        AddActor(group1Imp, Constants.FactionType.Decay, 10, 8, false);
        group1Imp.Tag = "group1Imp";
        group1Imp.Rotation = 45;
        
		group2FleshHorror = Actor.CreateInstance(Constants.UnitType.FleshHorror);
		AddActor(group2FleshHorror, Constants.FactionType.Decay, 3, 3, false);
		group2FleshHorror.Tag = "group2FleshHorror";
        group2FleshHorror.Rotation = -45;

		group2Gorgon = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(group2Gorgon, Constants.FactionType.Decay, 4, 4, false);
		group2Gorgon.Tag = "group2Gorgon";
        group2Gorgon.Rotation = -45;
        
		group2Imp = Actor.CreateInstance(Constants.UnitType.Imp);
		AddActor(group2Imp, Constants.FactionType.Decay, 5, 3, false);
		group2Imp.Tag = "group2Imp";
        group2Imp.Rotation = -45;
        
		group3FleshHorror = Actor.CreateInstance(Constants.UnitType.FleshHorror);
        AddActor(group3FleshHorror, Constants.FactionType.Decay, 4, 3, true);
		group3FleshHorror.Tag = "group3FleshHorror";
        group3FleshHorror.Rotation = -45;
        
		group3Gorgon = Actor.CreateInstance(Constants.UnitType.Gorgon);
        AddActor(group3Gorgon, Constants.FactionType.Decay, 4, 2, true);
		group3Gorgon.Tag = "group3Gorgon";
        group3Gorgon.Rotation = -45;
        
		group3Imp = Actor.CreateInstance(Constants.UnitType.Imp);
        AddActor(group3Imp, Constants.FactionType.Decay, 3, 2, true);
		group3Imp.Tag = "group3Imp";
        group3Imp.Rotation = -45;
        
		skeletalMage1 = Actor.CreateInstance(Constants.UnitType.SkeletalMage); 
		AddActor(skeletalMage1, Constants.FactionType.Decay, 19, 13, true);
		skeletalMage1.Tag = "skeletalMage1";
        SetReactionRadius(skeletalMage1, 3);
        skeletalMage1.Rotation = 45;
        
		skeleton1 = Actor.CreateInstance(Constants.UnitType.Skeleton); 
		AddActor(skeleton1, Constants.FactionType.Decay, 21, 10, true);
		skeleton1.Tag = "skeleton1";
        SetReactionRadius(skeleton1, 3);
        skeleton1.Rotation = 45;
        
		warMachine1 = Actor.CreateInstance(Constants.UnitType.WarMachine);
		AddActor(warMachine1, Constants.FactionType.Decay, 13, 8, true);
		warMachine1.Tag = "warMachine1";
        warMachine1.Rotation = 45;
        
		SetGoal(imp1, new AIGoalMoveTo(warMachine1));
		SetGoal(imp2, new AIGoalMoveTo(warMachine1));
        
		warMachine2 = Actor.CreateInstance(Constants.UnitType.WarMachine);
		AddActor(warMachine2, Constants.FactionType.Decay, 3, 4, true);
		warMachine2.Tag = "warMachine2";
        SetReactionRadius(warMachine2, 5);
        warMachine2.Rotation = -45;
        
		warMachine3 = Actor.CreateInstance(Constants.UnitType.WarMachine);
		AddActor(warMachine3, Constants.FactionType.Decay, 5, 4, true);
		warMachine3.Tag = "warMachine3";
        SetReactionRadius(warMachine3, 5);
        warMachine3.Rotation = -45;
        
		warMachine4 = Actor.CreateInstance(Constants.UnitType.WarMachine);
		AddActor(warMachine4, Constants.FactionType.Decay, 12, 3, true);
		warMachine4.Tag = "warMachine4";
        warMachine4.Rotation = 45;
        

		// Normal starts put Archie at (20, 5) near the gate and Trillian far off at (20, 21).
		// Testing starts them side by side at (10, 5) and (10, 6).
		if(!testing)
		{
			Archie = Hero.CreateInstance(Constants.UnitType.Paladin);
			AddActor(Archie, Constants.FactionType.Highborn, 20, 5, true);
			Archie.Rotation = 135;
			Trillian = Hero.CreateInstance(Constants.UnitType.Rogue);
			AddActor(Trillian, Constants.FactionType.Highborn, 20, 21, true);
			Trillian.Rotation = 45;
		}

		else
		{
            Archie = Hero.CreateInstance(Constants.UnitType.Paladin);
			AddActor(Archie, Constants.FactionType.Highborn, 10, 5, true);
			Archie.Rotation = 135;
			Trillian = Hero.CreateInstance(Constants.UnitType.Rogue);
			AddActor(Trillian, Constants.FactionType.Highborn, 10, 6, true);
			Trillian.Rotation = 45;
		}


        flyer1 = Actor.CreateInstance(Constants.UnitType.Flyer);
		AddActor(flyer1, Constants.FactionType.Highborn, 21, 22, true);
		flyer1.Tag = "flyer1";
        
        flyer2 = Actor.CreateInstance(Constants.UnitType.Flyer);
		AddActor(flyer2, Constants.FactionType.Highborn, 21, 21, true);
		flyer2.Tag = "flyer2";
        
        tesla1 = Actor.CreateInstance(Constants.UnitType.Tesla);
		AddActor(tesla1, Constants.FactionType.Highborn, 21, 4, true);
		tesla1.Tag = "tesla1";
        tesla1.Rotation = 45;
        
        tesla2 = Actor.CreateInstance(Constants.UnitType.Tesla);
		AddActor(tesla2, Constants.FactionType.Highborn, 20, 4, true);
		tesla2.Tag = "tesla2";
        tesla2.Rotation = 45;

        tesla3 = Actor.CreateInstance(Constants.UnitType.Tesla);
		AddActor(tesla3, Constants.FactionType.Highborn, 21, 5, true);
		tesla3.Tag = "tesla3";
        tesla3.Rotation = 45;

        tesla4 = Actor.CreateInstance(Constants.UnitType.Tesla);
		AddActor(tesla4, Constants.FactionType.Highborn, 19, 5, true);
		tesla4.Tag = "tesla4";
        tesla4.Rotation = 45;

        // Testing only: adds one strong Highborn war machine, dealing 250 to 550 damage, at each
        // warMachines cell. They are tagged testWarMachine1 to testWarMachine7.
        if (testing)
        {
            int testWarMachineIndex = 1;
            foreach (Vector2 position in warMachines)
            {
                Actor testWarMachine = Actor.CreateInstance(Constants.UnitType.WarMachine);
                testWarMachine.MinDamage = 250.0f;
                testWarMachine.MaxDamage = 550.0f;
                AddActor(testWarMachine, Constants.FactionType.Highborn, (int)position.x, (int)position.y, true);
                testWarMachine.Tag = string.Format("testWarMachine{0}", testWarMachineIndex++);
            }
        }
	}

	/// <summary>
	/// Places the gate, structures, ports, ruins and monoliths. Structures that start with a unit
	/// hand it back from SpawnUnit: monk1, militia3 and wizard1. Ports are added in pairs, and one
	/// port of each pair gets waypoints. The Tag strings decayCastle, monastery1, town2 and
	/// monolithMagicalWard are the names the backdoor achievement handlers compare against.
	/// </summary>
	protected override void CreatePOIs()
	{
		gate = Blocker.CreateInstance(Constants.PoiType.Blocker);
		AddPOI(gate, Constants.FactionType.Decay, 20, 9, true);
		decayCastle = Structure.CreateInstance(Constants.PoiType.EvilCastle) as Structure;
		AddPOI(decayCastle, Constants.FactionType.Decay, 11, 7, true);
        decayCastle.Rotation = 300;
		decayCastle.Tag = "decayCastle";
		monastery1 = Structure.CreateInstance(Constants.PoiType.Monastery) as Structure;
		AddPOI(monastery1, Constants.FactionType.Decay, 15, 6, true);
		// SpawnUnit is called after AddPOI, once the structure is placed and owned by Decay.
		monk1 = monastery1.SpawnUnit();
        monastery1.Rotation = 30;
		monastery1.Tag = "monastery1";
		keep3 = Structure.CreateInstance(Constants.PoiType.Keep) as Structure;
		AddPOI(keep3, Constants.FactionType.Decay, 4, 3, true);
		militia3 = keep3.SpawnUnit();
        keep3.Rotation = -5;
        militia3.Rotation = -45;
		tower1 = Structure.CreateInstance(Constants.PoiType.Tower) as Structure;
		AddPOI(tower1, Constants.FactionType.Decay, 17, 16, true);
        tower1.Rotation = -15;
        wizard1 = tower1.SpawnUnit();
        SetReactionRadius(wizard1, 3);
		town1 = Structure.CreateInstance(Constants.PoiType.Town) as Structure;
		AddPOI(town1, Constants.FactionType.Decay, 20, 11, true);
        town1.Rotation = 45;
		town2 = Structure.CreateInstance(Constants.PoiType.Town) as Structure;
		AddPOI(town2, Constants.FactionType.Decay, 14, 4, true);
        town2.Rotation = 15;
		town2.Tag = "town2";
		PointOfInterest monastery2 = Structure.CreateInstance(Constants.PoiType.Monastery);
		AddPOI(monastery2, Constants.FactionType.Neutral, 1, 17, true);
		keep1 = Structure.CreateInstance(Constants.PoiType.Keep) as Structure;
		AddPOI(keep1, Constants.FactionType.Neutral, 6, 18, true);
        keep1.Rotation = -25;
		keep2 = Structure.CreateInstance(Constants.PoiType.Keep) as Structure;
		AddPOI(keep2, Constants.FactionType.Neutral, 2, 12, true);
        keep2.Rotation = -20;
		port1 = Port.CreateInstance() as Port;
		AddPOI(port1, Constants.FactionType.Neutral, 15, 14, true);
        port1.Rotation = 75;
        port1.AddWaypoint(-5, 0, -4);
        port1.AddWaypoint(-3, 0, -4);
        port1.AddWaypoint(-1, 0, -6);
		port2 = Port.CreateInstance() as Port;
		AddPOI(port2, Constants.FactionType.Neutral, 12, 15, true);
        port2.Rotation = -30;
		// Each Link joins two ports. A unit boarding one is carried to the other, which is how
		// port8 leads to port7 and port6 to port5.
		port1.Link(port2);
		port3 = Port.CreateInstance() as Port;
		AddPOI(port3, Constants.FactionType.Neutral, 10, 21, true);
        port3.Rotation = 30;
        port3.AddWaypoint(3, 0, -18);
        port3.AddWaypoint(5, 0, -16);
        port3.AddWaypoint(5, 0, -14);
		port4 = Port.CreateInstance() as Port;
		AddPOI(port4, Constants.FactionType.Neutral, 9, 19, true);
		port3.Link(port4);
        port4.Rotation = 190;
		port5 = Port.CreateInstance() as Port;
		AddPOI(port5, Constants.FactionType.Neutral, 3, 9, true);
        port5.Rotation = -40;
        port5.AddWaypoint(17, 0, 6);
        port5.AddWaypoint(16, 0, 8);
        port5.AddWaypoint(16, 0, 12);
		port6 = Port.CreateInstance() as Port;
		AddPOI(port6, Constants.FactionType.Neutral, 4, 6, true);
		port5.Link(port6);
        port6.Rotation = 160;
		port7 = Port.CreateInstance() as Port;
		AddPOI(port7, Constants.FactionType.Neutral, 6, 3, true);
        port7.Rotation = -135;
        port7.AddWaypoint(10, 0, 18);
        port7.AddWaypoint(8, 0, 14);
        port7.AddWaypoint(10, 0, 10);
        port7.AddWaypoint(9, 0, 6);
		port8 = Port.CreateInstance() as Port;
		AddPOI(port8, Constants.FactionType.Neutral, 7, 9, true);
        port8.Rotation = 30;
		port7.Link(port8);
		ruin = Ruin.CreateInstance(Constants.IdolType.Movement) as Ruin;
		AddPOI(ruin, Constants.FactionType.None, 2, 22, true);
        ruin.Rotation = -15;
        ruin2 = Ruin.CreateInstance(Constants.IdolType.Defense) as Ruin;
		AddPOI(ruin2, Constants.FactionType.None, 9, 15, true);
        ruin2.Rotation = 15;
        Monolith mono = Monolith.CreateInstance(SpellType.PhysicalBoost) as Monolith;
        AddPOI(mono, Constants.FactionType.Neutral, 10, 24, true);
        mono.Rotation = 20;
        mono = Monolith.CreateInstance(SpellType.PhysicalWard) as Monolith;
        AddPOI(mono, Constants.FactionType.Neutral, 23, 2, true);
        mono.Rotation = 30;
        mono = Monolith.CreateInstance(SpellType.MeteorStrike) as Monolith;
        AddPOI(mono, Constants.FactionType.Neutral, 22, 15, true);
        mono.Rotation = 20;
        mono = Monolith.CreateInstance(SpellType.MagicalWard) as Monolith;
        // The only monolith owned by Decay, and the only one tagged, which makes it a target for
        // the backdoor achievement.
        AddPOI(mono, Constants.FactionType.Decay, 9, 6, true);
        mono.Rotation = 20;
        mono.Tag = "monolithMagicalWard";
        mono = Monolith.CreateInstance(SpellType.MagicalBoost) as Monolith;
        AddPOI(mono, Constants.FactionType.Neutral, 19, 19, true);
        mono.Rotation = 15;
        mono = Monolith.CreateInstance(SpellType.Lightning) as Monolith;
        AddPOI(mono, Constants.FactionType.Neutral, 0, 4, true);
        mono.Rotation = -15;
    }

	/// <summary>
	/// Opening enemy orders. warMachine1 heads for port8, and boarding there starts the boat chain
	/// in OnActorMoved and OnBoatArrived. The imps stay within 1 cell of it.
	/// </summary>
	protected override void SetAIGoals()
	{
		SetGoal(warMachine4, new AIGoalGuard(Cabus, 2));
		SetGoal(monk1, new AIGoalGuard(Cabus, 5));
		SetGoal(militia3, new AIGoalGuard(keep3, 3));
		SetGoal(wizard1, new AIGoalGuard(tower1, 3));
		SetGoal(warMachine1, new AIGoalMoveTo(port8));
		SetGoal(imp1, new AIGoalGuard(warMachine1,1));
		SetGoal(imp2, new AIGoalGuard(warMachine1,1));
	}

    /// <summary>
    /// True only when the player's current selection is an Actor of type Flyer. A null selection,
    /// or one that is not an Actor, gives false.
    /// </summary>
    private bool IsFriendlySelectionAFlyer
    {
        get
        {
            Actor playerActor = MapManager.instance.FriendlySelection as Actor;
            if (playerActor != null && playerActor.Type == Constants.UnitType.Flyer)
            {
                return true;
            }
            return false;
        }
    }

    private string[] _backdoorAchievementPOIs = new string[] { "decayCastle", "monastery1", "monolithMagicalWard", "town2" };

    private bool _backdoor_decayCastleCaptured = false;
    private bool _backdoor_monastery1Captured = false;
    private bool _backdoor_monolithMagicalWardCaptured = false;
    private bool _backdoor_town2Captured = false;

    /// <summary>
    /// Unlocks the achievement only when all four captures were made by a flyer. It runs after each
    /// one, so the last capture, in any order, triggers the unlock.
    /// </summary>
    private void CheckForBackdoorAchievementCompletion()
    {
        
        if (_backdoor_decayCastleCaptured && _backdoor_monastery1Captured && _backdoor_monolithMagicalWardCaptured && _backdoor_town2Captured)
        {
            PlayerServices.Instance.UnlockAchievment("CHEEVO_BACKDOOR");
        }
    }

    /// <summary>
    /// Records the backdoor credit before the base handler runs, and only for a Highborn award of
    /// the tagged monolith while a flyer is selected.
    /// </summary>
    protected override void OnMonolithSpellAwarded(Monolith source, Spell spell, Constants.FactionType newFaction, Constants.FactionType oldFaction)
    {
        if (newFaction == Constants.FactionType.Highborn && source.Tag == "monolithMagicalWard" && IsFriendlySelectionAFlyer)
        {
            Bridaro.Common.Logger.LogMessage("BACKDOOR - monolith magical ward captured.", Bridaro.Common.Logger.LogType.Achievements);
            _backdoor_monolithMagicalWardCaptured = true;
            CheckForBackdoorAchievementCompletion();
        }
        base.OnMonolithSpellAwarded(source, spell, newFaction, oldFaction);
    }

    /// <summary>
    /// Each tagged target counts toward the achievement when it is captured for Highborn while a
    /// flyer is selected. A flag stays set even if Decay later retakes the structure.
    /// </summary>
    protected override void OnStructureCaptured(Structure structure, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
        base.OnStructureCaptured(structure, oldFaction, newFaction);
        if (newFaction == Constants.FactionType.Highborn && IsFriendlySelectionAFlyer)
        {
            if (structure.Tag == "decayCastle")
            {
                Bridaro.Common.Logger.LogMessage("BACKDOOR - decay castle captured.", Bridaro.Common.Logger.LogType.Achievements);
                _backdoor_decayCastleCaptured = true;
                CheckForBackdoorAchievementCompletion();
            }

            if (structure.Tag == "monastery1")
            {
                Bridaro.Common.Logger.LogMessage("BACKDOOR - monastery1 captured.", Bridaro.Common.Logger.LogType.Achievements);
                _backdoor_monastery1Captured = true;
                CheckForBackdoorAchievementCompletion();
            }

            if (structure.Tag == "town2")
            {
                Bridaro.Common.Logger.LogMessage("BACKDOOR - town2 captured.", Bridaro.Common.Logger.LogType.Achievements);
                _backdoor_town2Captured = true;
                CheckForBackdoorAchievementCompletion();
            }
        }
    }

	/// <summary>
	/// Saves every scene flag under its own key, with levelState as its enum value. The trigger
	/// sets are saved only as counts, since Start rebuilds their contents, and the gate's own state
	/// is saved as a nested dictionary.
	/// </summary>
	public override System.Collections.Generic.Dictionary<string, object> Serialize ()
	{
		Dictionary<string, object> dict = base.Serialize ();
		dict.Add("gateDownDialogPlayed", gateDownDialogPlayed);
		dict.Add("keep1DialogPlayed", keep1DialogPlayed);
		dict.Add("libraryDialogPlayed", libraryDialogPlayed);
        dict.Add("spawnGroup1", spawnGroup1);
        dict.Add("spawnGroup2", spawnGroup2);
        dict.Add("warMachine1Respawned", warMachine1Respawned);
        dict.Add("warMachine2Respawned", warMachine2Respawned);
        dict.Add("doWarMachine1Respawn", doWarMachine1Respawn);
        dict.Add("doWarMachine2Respawn", doWarMachine2Respawn);
        dict.Add("firstCabusCombat", firstCabusCombat);
        dict.Add("libraryCaptured", libraryCaptured);
        dict.Add("hunterDied", hunterDied);
		dict.Add("dockDialog1Played", dockDialog1Played);
		dict.Add("dockDialog2Played", dockDialog2Played);
		dict.Add("dockDialog3Played", dockDialog3Played);
		dict.Add("dockDialog4Played", dockDialog4Played);
		dict.Add("dockDialog5Played", dockDialog5Played);
		dict.Add("dockDialog6Played", dockDialog6Played);

        dict.Add("backdoor_decayCastleCaptured", _backdoor_decayCastleCaptured);
        dict.Add("backdoor_monastery1Captured", _backdoor_monastery1Captured);
        dict.Add("backdoor_monolithMagicalWardCaptured", _backdoor_monolithMagicalWardCaptured);
        dict.Add("backdoor_town2Captured", _backdoor_town2Captured);

		dict.Add("levelState", levelState);
        dict.Add("cellSet1_Count", cellSet1.Count);
        dict.Add("cellSet2_Count", cellSet2.Count);
        dict.Add("gate", gate.Serialize());
		return dict;
	}

	/// <summary>
	/// Restores the flags saved by Serialize after the base state. Any missing key or bad value
	/// throws, logs a warning and returns false without starting PostLoad, and fields read before
	/// the failing key keep their new values.
	/// </summary>
	public override bool Deserialize (System.Collections.Generic.Dictionary<string, object> dict)
	{
		base.Deserialize (dict);

		try
		{
			gateDownDialogPlayed = Convert.ToBoolean(dict["gateDownDialogPlayed"]);
			keep1DialogPlayed = Convert.ToBoolean(dict["keep1DialogPlayed"]);
			libraryDialogPlayed = Convert.ToBoolean(dict["libraryDialogPlayed"]);
            spawnGroup1 = Convert.ToBoolean(dict["spawnGroup1"]);
            spawnGroup2 = Convert.ToBoolean(dict["spawnGroup2"]);
            firstCabusCombat = Convert.ToBoolean(dict["firstCabusCombat"]);
            warMachine1Respawned = Convert.ToBoolean(dict["warMachine1Respawned"]);
            warMachine2Respawned = Convert.ToBoolean(dict["warMachine2Respawned"]);
            doWarMachine1Respawn = Convert.ToBoolean(dict["doWarMachine1Respawn"]);
            doWarMachine2Respawn = Convert.ToBoolean(dict["doWarMachine2Respawn"]);
            libraryCaptured = Convert.ToBoolean(dict["libraryCaptured"]);
            hunterDied = Convert.ToBoolean(dict["hunterDied"]);
			dockDialog1Played = Convert.ToBoolean(dict["dockDialog1Played"]);
			dockDialog2Played = Convert.ToBoolean(dict["dockDialog2Played"]);
			dockDialog3Played = Convert.ToBoolean(dict["dockDialog3Played"]);
			dockDialog4Played = Convert.ToBoolean(dict["dockDialog4Played"]);
			dockDialog5Played = Convert.ToBoolean(dict["dockDialog5Played"]);
			dockDialog6Played = Convert.ToBoolean(dict["dockDialog6Played"]);

            _backdoor_decayCastleCaptured = Convert.ToBoolean(dict["backdoor_decayCastleCaptured"]);
            _backdoor_monastery1Captured = Convert.ToBoolean(dict["backdoor_monastery1Captured"]);
            _backdoor_monolithMagicalWardCaptured = Convert.ToBoolean(dict["backdoor_monolithMagicalWardCaptured"]);
            _backdoor_town2Captured = Convert.ToBoolean(dict["backdoor_town2Captured"]);

			// Expects levelState as its name string and parses it back into the enum by name.
			string state = dict["levelState"] as string;
			levelState = (LevelStates)Enum.Parse(typeof(LevelStates), state);
			// Start always rebuilds the full sets, so only a saved count of zero, a spent trigger,
			// needs undoing here by clearing the set.
			int count = Convert.ToInt32(dict["cellSet1_Count"]);
			if(count == 0)
			{
				cellSet1.Clear();
			}
			count = Convert.ToInt32(dict["cellSet2_Count"]);
			if(count == 0)
			{
				cellSet2.Clear();
			}
			// The gate entry is optional, so dictionaries without it still load and the gate keeps
			// its current state.
			if(dict.ContainsKey("gate"))
			{
				gate.Deserialize((Dictionary<string,object>)dict["gate"]);
			}
		}
		catch(Exception e)
		{
			Bridaro.Common.Logger.LogMessage("An error occurred deserializing " + Name + ": " + e.Message, Bridaro.Common.Logger.LogType.Warning);
			return false;
		}

		// Defers the gate model sync to PostLoad instead of doing it inline.
		StartCoroutine(PostLoad());

		return true;
	}

	/// <summary>
	/// Waits until the end of the frame, then shows the gate model only if the restored gate is
	/// active.
	/// </summary>
	private IEnumerator PostLoad()
	{
		yield return new WaitForEndOfFrame();
		gateModel.GetComponent<MeshRenderer>().renderer.enabled = gate.IsActive;
	}
}
