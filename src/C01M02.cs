/*
 * Drives one mission scene on a cell grid. It builds the units and points of interest and gives
 * the enemy its opening AI goals, then answers engine callbacks with dialog, camera moves, delayed
 * spawns and the win or loss decision. The levelState field carries events from one callback to
 * the next: OnActorDied records what died, and OnCombatEnded acts on it. Alice's death starts a
 * reveal chain that alternates between OnDialogQueueEmpty, which advances the state and pans to
 * the next hidden gorgon, and OnCameraPanFinished, which spawns her and queues her line. A win or
 * loss is set in missionState alongside a queued dialog, and OnDialogQueueEmpty ends the mission
 * once that dialog closes. Flags, counters and the state are written by Serialize and restored by
 * Deserialize, which also re-syncs the gate mesh one frame later.
 */
using System.Linq;
using System;
using Bridaro.Common;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//Scripting for Level 1 Mission 2
public class C01M02 : BaseScene
{
    //enum to track mission states
    enum LevelStates
    {
        /// <summary>
        /// Order matters: OnActorDied casts the running count of dead sisters straight to this
        /// enum, so the values 1 through 4 must stay FirstGorgonDeath through FourthGorgonDeath,
        /// right after None.
        /// </summary>
        None, FirstGorgonDeath, SecondGorgonDeath, ThirdGorgonDeath, FourthGorgonDeath, AliceDeath, ScorpiaDialog, AgnesDialog, JessicaDialog, VanessaDialog,
        BettyDialog, ArchiePan, ScorpiaAppears, ScorpiaDeath, ArchieDeath, TrillianDeath
    };

    /// <summary>
    /// Achievement key handed to the base scene for finishing this mission.
    /// </summary>
    protected override string CompletionAchievement { get { return "CHEEVO_COMPLETED_C01M02"; } }

    /// <summary>
    /// Mission names come from ToString on the Missions enum, so they follow that enum's member
    /// names.
    /// </summary>
    protected override string NextMission { get { return Missions.C01M03.ToString(); } }

    protected override string ThisMission { get { return Missions.C01M02.ToString(); } }

    //bools used in various events
    bool gateFirstTime = true;
    /// <summary>
    /// gateWarningShown and roughTerrainWarning start false and flip once their tutorial dialog has
    /// shown; gateFirstTime and firstTimeCast start true and flip the other way. All of them are
    /// saved by Serialize, so a reload does not replay them.
    /// </summary>
    bool gateWarningShown = false;
    bool roughTerrainWarning = false;
    bool dwarvesFreed = false;
    /// <summary>
    /// Set when specter1 first moves. The capture of gateControlTown waits until a dialog queue
    /// empties, and gateTownCaptureDone then stops it from running a second time.
    /// </summary>
    bool captureGateTown = false;
    bool gateTownCaptureDone = false;
    bool firstTimeCast = true;

    //store game object for gate model
    GameObject gateModel;
    /// <summary>
    /// Loaded in Start. Each reveal instantiates it at an actor's position and parents it under
    /// that actor's GameObject.
    /// </summary>
    GameObject _poofPrefab;

    //array of cell positions for the 2-cell units
    Vector2[] warMachines = new Vector2[7] {
        new Vector2(4, 4),
        new Vector2(14, 4),
        new Vector2(19, 6),
        new Vector2(16, 11),
        new Vector2(9, 11),
        new Vector2(3, 8),
        new Vector2(2, 6)
    };

    /// <summary>
    /// Count of sisters killed so far. OnActorDied casts it to LevelStates, so a count of 1 selects
    /// FirstGorgonDeath and 4 selects FourthGorgonDeath, whichever sister fell.
    /// </summary>
    int gorgonDeaths = 0;
    /// <summary>
    /// Display name of the last sister killed, resolved in OnActorDied and used as the speaker name
    /// in the FirstGorgonDeath dialog.
    /// </summary>
    string gorgonName = string.Empty;
    /// <summary>
    /// Pending story step shared by the callbacks. Handlers either advance it to the next step or
    /// set it back to None once a step is finished, so a later combat end or pan does not replay
    /// it.
    /// </summary>
    LevelStates levelState = LevelStates.None;

    /// <summary>
    /// Starts at 1 and gains one at each Highborn turn start while the mission is playing. The
    /// efficiency achievement needs it to be 10 or less.
    /// </summary>
    int playerTurns = 1;

    /// <summary>
    /// Read from MapPickerFlags when the scene object is created. When true, CreateUnits adds the
    /// seven war machines listed above.
    /// </summary>
    bool testing = MapPickerFlags.UseTestingUnits;

    Actor Archie;
    Actor Trillian;
    Actor Scorpia;
    Actor gorgon1;
    Actor gorgon2;
    Actor gorgon3;

    /// <summary>
    /// The four sisters other than Alice start off the map and appear after Alice dies.
    /// </summary>
    Actor Alice;
	Actor Agnes;
	Actor Jessica;
	Actor Vanessa;
	Actor Betty;

    /// <summary>
    /// castle and highbornCastle share cell (3,9) and replace each other on capture.
    /// </summary>
    Structure castle;
    Structure highbornCastle;
    Structure gateControlTown;
    Structure dwarfTown;
    Structure monastery1;
    Structure monastery2;
    Structure monolith1;
    Structure monolith2;
    Structure monolith3;

    Actor knight;
    /// <summary>
    /// Blocker at (8,8) that is spawned only when Decay captures gateControlTown.
    /// </summary>
    Blocker gate;

    Actor specter1;
    Actor specter2;
    Actor specter3;
    Actor specter4;
    Actor archer1;
    Actor archer2;
    Structure tower1;
    Structure tower2;
    Structure tower3;

    Actor skeleton1;
    Actor skeleton2;
    Actor skeleton4;
    Actor skeleton5;

    /// <summary>
    /// When true, the opening, tower and gate dialogs are skipped, and Alice's death spawns all
    /// four sisters at once instead of running the pan-and-dialog chain.
    /// </summary>
    bool skipDialogs = false;

    /// <summary>
    /// Logs every spell cast. The first Petrifying Gaze cast by either faction also triggers a
    /// one-time tutorial exchange.
    /// </summary>
    protected override void OnSpellCast(Spell spell, Constants.FactionType castingFaction)
    {
        Logger.LogMessage("Spell " + spell.Name + " was cast.");

        //show tutorial for petrifying gaze
        if(spell.Type == SpellType.PetrifyingGaze && firstTimeCast)
        {
            // Cleared before the delayed dialog, so a second cast inside the half-second delay
            // cannot queue the tutorial twice.
            firstTimeCast = false;
            // PauseTurn runs inside the delayed delegate, so the turn keeps going for that half
            // second.
            DelayedTrigger.Execute(.5f, delegate {
                PauseTurn();
                QueueDialogText(knight, StringTable.GetString("STORY.C01M02.PETRIFYING.GAZE1.KNIGHT"));
                QueueDialogText(Scorpia, StringTable.GetString("STORY.C01M02.PETRIFYING.GAZE2.SCORPIA"));
                DisplayDialog();
            });
        }
    }

    /// <summary>
    /// Prepares scene-level references before base.Start builds the level, then records an undo
    /// snapshot.
    /// </summary>
    protected override void Start()
    {
        mapManager = MapManager.instance;
        Name = "C01M02";

        _poofPrefab = Resources.Load("Effects/Poof") as GameObject;

        // Found by its scene object name. Its MeshRenderer is toggled to show or hide the gate.
        gateModel = GameObject.Find("ironGate1");

        //create all the levle units, pois, etc
        base.Start();

        // Called after base.Start, so the snapshot is taken once the level objects exist.
        UndoManager.Instance.Save();
    }

    /// <summary>
    /// Centres the camera on Archie. Unless dialogs are skipped, it also pauses the turn for the
    /// opening three-line exchange, and OnDialogQueueEmpty resumes play afterwards.
    /// </summary>
    protected override void OnSceneStart()
    {
        PanToActor(Archie);
        if(!skipDialogs)
        {
            PauseTurn();
            QueueDialogText(Archie, StringTable.GetString("STORY.C01M02.MISSION.START1.ARCHIE"));
            QueueDialogText(Scorpia, StringTable.GetString("STORY.C01M02.MISSION.START2.SCORPIA"));
            QueueDialogText(knight, StringTable.GetString("STORY.C01M02.MISSION.START3.KNIGHT"));
            DisplayDialog();
        }
    }

    //handle first gorgon death
    protected override void OnCombatEnded()
    {
        // levelState was set by OnActorDied during the combat that just ended; each branch plays
        // the matching story beat.
        switch(levelState)
        {
            case LevelStates.FirstGorgonDeath:

                PauseTurn();

                // The speaker name is the sister resolved in OnActorDied, while the portrait comes
                // from Agnes, whichever sister died.
                QueueDialogText(gorgonName, "STORY.C01M02.SECONDGORGON.KILLED1.AGNES", Agnes);
                QueueDialogText(Archie, "STORY.C01M02.SECONDGORGON.KILLED2.PALADIN");
                QueueDialogText(Scorpia, "STORY.C01M02.SECONDGORGON.KILLED3.SCORPIA");

                DisplayDialog();

                // Cleared so that the next combat end does nothing unless another death sets a new
                // state.
                levelState = LevelStates.None;

                break;

            //handle second gorgon death
            case LevelStates.SecondGorgonDeath:

                PauseTurn();

                QueueDialogText(Scorpia, "STORY.C01M02.THIRDGORGON.KILLED1.SCORPIA");
                QueueDialogText(Archie, "STORY.C01M02.THIRDGORGON.KILLED2.ARCHIE");

                DisplayDialog();

                levelState = LevelStates.None;

                break;

            //handle third gorgon death
            case LevelStates.ThirdGorgonDeath:

                PauseTurn();

                QueueDialogText(Archie, "STORY.C01M02.FORTHGORGON.KILLED1.ARCHIE");
                QueueDialogText(Scorpia, "STORY.C01M02.FORTHGORGON.KILLED2.SCORPIA");

                DisplayDialog();

                levelState = LevelStates.None;

                break;
            //handle fourth gorgon death
            case LevelStates.FourthGorgonDeath:

                // Pan to Scorpia Then deploy.
                PauseTurn();
                // No dialog is queued here. When the pan completes, OnCameraPanFinished sees
                // ScorpiaAppears and spawns Scorpia together with three gorgons.
                PanZoomToActor(Scorpia);

                levelState = LevelStates.ScorpiaAppears;

                break;

            //handle Alice (first gorgon) death
            case LevelStates.AliceDeath:

                // With dialogs on, Alice's death starts the reveal chain. ScorpiaDialog is set,
                // and once its three lines finish, OnDialogQueueEmpty pans to Agnes, then to
                // Jessica, Vanessa and Betty in turn.
                if(!skipDialogs)
                {
                    PauseTurn();
                    levelState = LevelStates.ScorpiaDialog;
                    QueueDialogText(Scorpia, "STORY.C01M02.FIRSTGORGON.KILLED1.SCORPIA");
                    QueueDialogText(Archie, "STORY.C01M02.FIRSTGORGON.KILLED2.ARCHIE");
                    QueueDialogText(Scorpia, "STORY.C01M02.FIRSTGORGON.KILLED3.SCORPIA");
                    DisplayDialog();
                }
                else
                {
                	// Skip path: each of the four sisters is moved to the nearest open cell to her
                	// preset position, given a poof effect and spawned at once, with the same
                	// goals and radii the dialog chain gives them.
                	Agnes.CellPosition = MapManager.instance.NearestOpenCell(Agnes, Agnes.CellPosition);

					var goAgnes = Instantiate(_poofPrefab) as GameObject;
					goAgnes.transform.position = Agnes.GameObject.transform.position;
					goAgnes.transform.parent = Agnes.GameObject.transform;

					SpawnActor(Agnes);

					Actor agnesActor = Agnes;
					var vs = agnesActor.VisibleState;
					// Agnes is forced to Visible here, as she is in the AgnesDialog step.
					agnesActor.VisibleState = Constants.VisibleStates.Visible;

                	SetReactionRadius(Agnes, 5);
                	// specter4 switches to guarding Agnes within 5 cells.
                	SetGoal(specter4, new AIGoalGuard(Agnes, 5));

					// Jessica

					Jessica.CellPosition = MapManager.instance.NearestOpenCell(Jessica, Jessica.CellPosition);

					var goJessica = Instantiate(_poofPrefab) as GameObject;
					goJessica.transform.position = Jessica.GameObject.transform.position;
					goJessica.transform.parent = Jessica.GameObject.transform;

					SpawnActor(Jessica);
					SetGoal(Jessica, new AIGoalGuard(dwarfTown, 5));

					// Vanessa

					Vanessa.CellPosition = MapManager.instance.NearestOpenCell(Vanessa, Vanessa.CellPosition);

					var goVanessa = Instantiate(_poofPrefab) as GameObject;
					goVanessa.transform.position = Vanessa.GameObject.transform.position;
					goVanessa.transform.parent = Vanessa.GameObject.transform;

					SpawnActor(Vanessa);
					SetReactionRadius(Vanessa, 5);

					// Betty

					Betty.CellPosition = MapManager.instance.NearestOpenCell(Betty, Betty.CellPosition);

					var goBetty = Instantiate(_poofPrefab) as GameObject;
					goBetty.transform.position = Betty.GameObject.transform.position;
					goBetty.transform.parent = Betty.GameObject.transform;

					SpawnActor(Betty);
					SetReactionRadius(Betty, 3);
                }

                break;
            // The reveal-chain states are left untouched when a combat ends, so the chain driven
            // by dialogs and pans carries on.
            case LevelStates.ScorpiaDialog:

                break;
            case LevelStates.AgnesDialog:

                break;
            case LevelStates.JessicaDialog:

                break;
            case LevelStates.VanessaDialog:

                break;
            case LevelStates.BettyDialog:

                break;

            //handle Scorpia's death
            case LevelStates.ScorpiaDeath:

                PauseTurn();

                QueueDialogText(Scorpia, "STORY.C01M02.SCORPIA.KILLED1.SCORPIA");
                // Trillian is spawned only when the castle is captured. If she is not active yet,
                // Scorpia's death does not win; the rescue still has to happen, and it then wins
                // in OnStructureCaptured.
                if (!Trillian.IsActive)
                {
                    QueueDialogText(Archie, "STORY.C01M02.SCORPIA.KILLED2.ARCHIE");
                }
                else
                {
                    PauseTurn();
                    // Setting Won does not end the mission here. OnDialogQueueEmpty calls
                    // MissionOver once this dialog closes.
                    missionState = MissionStates.Won;

                    AudioManager.Instance.playSound("music/game/victory/music_game_victory_01", HBAudioType.Music);
                    QueueDialogText(Archie, "STORY.C01M02.MISSION.WIN1.ARCHIE");

                    //unlock achievement if beat in under 10 turns
                    if(playerTurns <= 10)
                    {
                        PlayerServices.Instance.UnlockAchievment("CHEEVO_EFFICIENT_GORGON_SLAYER");
                    }
                }
            
                DisplayDialog();

                levelState = LevelStates.None;

                break;

            //handle Archie's death
            case LevelStates.ArchieDeath:
                
                PauseTurn();

                levelState = LevelStates.None;
                // A loss goes through the same path: the dialog plays, then OnDialogQueueEmpty
                // ends the mission as not won.
                missionState = MissionStates.Lost;
                        
                AudioManager.Instance.playSound("music/game/loss/music_game_loss_01", HBAudioType.Music);
                QueueDialogText(Trillian, "STORY.C01M02.MISSION.LOSS.ARCHIE.KILLED1.TRILLIAN");
                
                DisplayDialog();

                break;

            //handle Trillian's death
            case LevelStates.TrillianDeath:

                PauseTurn();

                levelState = LevelStates.None;
                missionState = MissionStates.Lost;
                    
                AudioManager.Instance.playSound("music/game/loss/music_game_loss_01", HBAudioType.Music);
                QueueDialogText(Archie, "STORY.C01M02.MISSION.LOSS.TRILLIAN.KILLED1.ARCHIE");

                DisplayDialog();

                break;
        }
    }

    // Special Events between deaths
    // Start Dialog at the back end of Event.
    protected override void OnCameraPanFinished()
    {
        base.OnCameraPanFinished();

        // Each dialog state reveals one sister. She is placed on the nearest open cell, gets a
        // poof and the appear sound, and is spawned with her AI settings; her line is queued half
        // a second later. Closing that line lets OnDialogQueueEmpty pan to the next sister.
        switch (levelState)
        {
            case LevelStates.AgnesDialog:

				// Her cell is settled before the poof is created, so the effect is placed where
				// she will stand.
				Agnes.CellPosition = MapManager.instance.NearestOpenCell(Agnes, Agnes.CellPosition);

				var goAgnes = Instantiate(_poofPrefab) as GameObject;
				goAgnes.transform.position = Agnes.GameObject.transform.position;
				goAgnes.transform.parent = Agnes.GameObject.transform;

				AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);

				SpawnActor(Agnes);

				Actor agnesActor = Agnes;
				var vs = agnesActor.VisibleState;
				agnesActor.VisibleState = Constants.VisibleStates.Visible;

                SetReactionRadius(Agnes, 5);
                SetGoal(specter4, new AIGoalGuard(Agnes, 5));

				DelayedTrigger.Execute(0.5f, delegate()
				{
	                // This uses the overload that takes a name key, the Decay faction and an
	                // explicit portrait path, rather than an actor.
	                QueueDialogText("STORY.C01M02.NAME_GORGON2", "STORY.C01M02.FIRSTGORGON.KILLED4.AGNES", Constants.FactionType.Decay, "UI/DialogPortraits/C_Gorgon_01x512", false);
	                DisplayDialog();
				});

                break;

            case LevelStates.JessicaDialog:

				Jessica.CellPosition = MapManager.instance.NearestOpenCell(Jessica, Jessica.CellPosition);

				var goJessica = Instantiate(_poofPrefab) as GameObject;
				goJessica.transform.position = Jessica.GameObject.transform.position;
				goJessica.transform.parent = Jessica.GameObject.transform;

				AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);

				SpawnActor(Jessica);
				// Jessica guards dwarfTown within 5 cells.
				SetGoal(Jessica, new AIGoalGuard(dwarfTown, 5));

	            DelayedTrigger.Execute(0.5f, delegate()
	            {
	                QueueDialogText("STORY.C01M02.NAME_GORGON3", "STORY.C01M02.FIRSTGORGON.KILLED5.JESSICA", Constants.FactionType.Decay, "UI/DialogPortraits/C_Gorgon_02x512", false);
	                DisplayDialog();
	            });

                break;

            case LevelStates.VanessaDialog:

				Vanessa.CellPosition = MapManager.instance.NearestOpenCell(Vanessa, Vanessa.CellPosition);

				var goVanessa = Instantiate(_poofPrefab) as GameObject;
				goVanessa.transform.position = Vanessa.GameObject.transform.position;
				goVanessa.transform.parent = Vanessa.GameObject.transform;

				AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);

				SpawnActor(Vanessa);
				SetReactionRadius(Vanessa, 5);

                DelayedTrigger.Execute(0.5f, delegate()
                {
                    QueueDialogText("STORY.C01M02.NAME_GORGON4", "STORY.C01M02.FIRSTGORGON.KILLED6.VANESSA", Constants.FactionType.Decay, "UI/DialogPortraits/C_Gorgon_03x512", false);
                    DisplayDialog();
                });
                break;

            case LevelStates.BettyDialog:

				Betty.CellPosition = MapManager.instance.NearestOpenCell(Betty, Betty.CellPosition);

				var goBetty = Instantiate(_poofPrefab) as GameObject;
				goBetty.transform.position = Betty.GameObject.transform.position;
				goBetty.transform.parent = Betty.GameObject.transform;

				AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);

				SpawnActor(Betty);
				// Betty reacts within 3 cells, while Vanessa above reacts within 5.
				SetReactionRadius(Betty, 3);

                DelayedTrigger.Execute(0.5f, delegate()
                {
                    QueueDialogText("STORY.C01M02.NAME_GORGON5", "STORY.C01M02.FIRSTGORGON.KILLED7.BETTY", Constants.FactionType.Decay, "UI/DialogPortraits/C_Gorgon_04x512", false);

                    DisplayDialog();
                });
                break;

            // Nothing happens after the pan back to Archie, because BettyDialog already set the
            // state to None.
            case LevelStates.ArchiePan:
	            break;
	        case LevelStates.ScorpiaAppears:
	        	// Scorpia's group appears after a quarter second and the dialog after half a
	        	// second, so the units are on the map before the lines show. The state is cleared
	        	// only inside the delayed dialog.
	        	DelayedTrigger.Execute(0.25f, () => ScorpiaCombineAppear());
	        	DelayedTrigger.Execute(0.5f, delegate()
                {
                    QueueDialogText(Scorpia, "STORY.C01M02.LASTGORGON.KILLED1.SCORPIA");
                    QueueDialogText(Archie, "STORY.C01M02.LASTGORGON.KILLED2.ARCHIE");
                    QueueDialogText(Scorpia, "STORY.C01M02.LASTGORGON.KILLED3.SCORPIA");
                    DisplayDialog();
                    levelState = LevelStates.None;
                });
            	break;
        }
    }

    /// <summary>
    /// Brings Scorpia and three gorgons out of their hidden start cells near the castle. Each is
    /// moved to its nearest open cell, given a poof and spawned, and one appear sound covers all of
    /// them. Scorpia is then sent against monastery1.
    /// </summary>
    void ScorpiaCombineAppear()
    {
    	Scorpia.CellPosition = MapManager.instance.NearestOpenCell(Scorpia, Scorpia.CellPosition);
    	gorgon1.CellPosition = MapManager.instance.NearestOpenCell(gorgon1, gorgon1.CellPosition);
    	gorgon2.CellPosition = MapManager.instance.NearestOpenCell(gorgon2, gorgon2.CellPosition);
    	gorgon3.CellPosition = MapManager.instance.NearestOpenCell(gorgon3, gorgon3.CellPosition);

		var goScorpia = Instantiate(_poofPrefab) as GameObject;
		goScorpia.transform.position = Scorpia.GameObject.transform.position;
		goScorpia.transform.parent = Scorpia.GameObject.transform;

		var goGorgon1 = Instantiate(_poofPrefab) as GameObject;
		goGorgon1.transform.position = gorgon1.GameObject.transform.position;
		goGorgon1.transform.parent = gorgon1.GameObject.transform;

		var goGorgon2 = Instantiate(_poofPrefab) as GameObject;
		goGorgon2.transform.position = gorgon2.GameObject.transform.position;
		goGorgon2.transform.parent = gorgon2.GameObject.transform;

		var goGorgon3 = Instantiate(_poofPrefab) as GameObject;
		goGorgon3.transform.position = gorgon3.GameObject.transform.position;
		goGorgon3.transform.parent = gorgon3.GameObject.transform;

		AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);

		SpawnActor(Scorpia);
		SetGoal(Scorpia, new AIGoalAttack(monastery1));
		SpawnActor(gorgon1);
		SpawnActor(gorgon2);
		SpawnActor(gorgon3);
        // Spawning the evil castle makes it capturable, and OnStructureCaptured handles Trillian's
        // rescue when it is taken.
        SpawnPOI(castle);
    }

    //handle dialog events and level processing
    protected override void OnDialogQueueEmpty()
    {
        // Runs when all queued dialog has been shown. If a win or loss was recorded, it ends the
        // mission; otherwise it resumes play, advances the reveal chain and performs a pending
        // gate-town capture.
        base.OnDialogQueueEmpty();

        if(missionState != MissionStates.Playing)
        {
            MissionOver(missionState == MissionStates.Won);
        }
        else
        {
            ResumeTurn();

            //new death event
            switch (levelState)
            {
                // Each step pans to the next sister. When the pan completes, OnCameraPanFinished
                // spawns her and queues her line, and closing that line brings control back here.
                case LevelStates.ScorpiaDialog:
                    levelState = LevelStates.AgnesDialog;
                    PanZoomToActor(Agnes);
                    break;
                case LevelStates.AgnesDialog:
                    levelState = LevelStates.JessicaDialog;
                    PanZoomToActor(Jessica);
                    break;
                case LevelStates.JessicaDialog:
                    levelState = LevelStates.VanessaDialog;
                    PanZoomToActor(Vanessa);
                    break;
                case LevelStates.VanessaDialog:
                    levelState = LevelStates.BettyDialog;
                    PanZoomToActor(Betty);
                    break;
                // End of the chain: the camera returns to Archie, and play continues with no
                // pending state.
                case LevelStates.BettyDialog:
                    levelState = LevelStates.None;
                    PanZoomToActor(Archie);
                    ResumeTurn();
                    break;
            }

            //do gate capture
            //check to see if we have to trigger the capture by the AI in a different function, else do it now
            if (captureGateTown && !gateTownCaptureDone)
            //if there is no actor to start the gate capture, start it here
            {
                specter1.Capture(gateControlTown);
                SetReactionRadius(specter1, Constants.DefaultAIReactionRadius);
                SetGoal(specter1, new AIGoalGuard(tower2, 3));
                gateTownCaptureDone = true;
            }
        }
    }

    /// <summary>
    /// Handler for Scorpia's scripted cast. It unsubscribes itself, so each subscription made in
    /// OnTurnBegan fires once, and it resumes the combat paused there.
    /// </summary>
    void OnEnemyHeroSpellFinished(Spell unused)
    {
        SpellCastController.Instance.SpellCastFinished -= OnEnemyHeroSpellFinished;
        MapManager.instance.ResumeCombat();
    }

    /// <summary>
    /// Does nothing once the mission is won or lost, not even the base handling.
    /// </summary>
    protected override void OnTurnBegan(Constants.FactionType faction, int turn)
    {
        if(missionState != MissionStates.Playing)
        {
            return;
        }

        base.OnTurnBegan(faction, turn);

        //increment number of player turns
        if (faction == Constants.FactionType.Highborn)
        {
            playerTurns++;

            //this would only display on a player turn
            //show warning of tower special on second turn
            if (turn == 2 && !skipDialogs)
            {
                SaveCameraPosition();
                PanZoomToPOI(tower1);
                QueueDialogText(Archie, "STORY.C01M02.WARNING.WIZARD.TOWER1.ARCHIE");
                DisplayDialog();
            }
        }
        else if (faction == Constants.FactionType.Decay)
        {
            // On Decay's first turn, skeleton1 is aimed at Archie and Scorpia casts Petrifying
            // Gaze from her own cell. Turn 5 repeats the cast.
            if (turn == 1)
            {
                //fixed a bug where skeletons warder toward the monastery instead of immediately engaging when Archie is in LOS
                SetGoal(skeleton1, new AIGoalAttack(Archie));
                

                Logger.LogMessage("Casting Petrifying Gaze spell.", Logger.LogType.Spells);
                // The handler is subscribed before the cast, and combat is paused here until
                // OnEnemyHeroSpellFinished resumes it.
                SpellCastController.Instance.SpellCastFinished += OnEnemyHeroSpellFinished;
                PanToActor(Archie);
                (Scorpia as Hero).GetSpell(SpellType.PetrifyingGaze).Cast(Scorpia, Scorpia.CellPosition, delegate { return; });
                MapManager.instance.PauseCombat();
            }
            else if (turn == 5)
            {
                Logger.LogMessage("Casting Petrifying Gaze spell.", Logger.LogType.Spells);
                SpellCastController.Instance.SpellCastFinished += OnEnemyHeroSpellFinished;
                PanToActor(Archie);
                (Scorpia as Hero).GetSpell(SpellType.PetrifyingGaze).Cast(Scorpia, Scorpia.CellPosition, delegate { return; });
                MapManager.instance.PauseCombat();
            }
        }
    }

    /// <summary>
    /// After Decay's first turn, skeleton1's reaction radius goes from the 0 given in CreateUnits
    /// to 4.
    /// </summary>
    protected override void OnTurnEnded(Constants.FactionType faction, int turn)
    {
        if (faction == Constants.FactionType.Decay && turn == 1)
        {
            SetReactionRadius(skeleton1, 4);
        }
    }

    //handle death events
    protected override void OnActorDied(Actor actor, Actor attacker)
    {
        // Only records what happened; the dialog for it plays in OnCombatEnded once the fight
        // ends.
        base.OnActorDied(actor, attacker);
        
        if(actor == Alice)
        {
            levelState = LevelStates.AliceDeath;
        }

        //If any one of the 4 gorgon sisters dies, increment the number of gorgon deaths and set the appropriate dialog
        if(actor == Agnes)
        {
            gorgonDeaths++;
            // The cast goes by count, not by sister. If Betty dies first, gorgonDeaths is 1 and
            // the state is FirstGorgonDeath; the fourth death of any order gives
            // FourthGorgonDeath.
            levelState = (LevelStates)gorgonDeaths;
            gorgonName = StringTable.GetString("STORY.C01M02.NAME_GORGON2");
        }
        else if(actor == Jessica)
        {
            gorgonDeaths++;
            levelState = (LevelStates)gorgonDeaths;
            gorgonName = StringTable.GetString("STORY.C01M02.NAME_GORGON3");
        }
        else if(actor == Vanessa)
        {
            gorgonDeaths++;
            levelState = (LevelStates)gorgonDeaths;
            gorgonName = StringTable.GetString("STORY.C01M02.NAME_GORGON4");
        }
        else if(actor == Betty)
        {
            gorgonDeaths++;
            levelState = (LevelStates)gorgonDeaths;
            gorgonName = StringTable.GetString("STORY.C01M02.NAME_GORGON5");
        }

        if(actor == Scorpia)
        {
            // A killing blow from Trillian also unlocks the sneak-attack achievement.
            if(attacker == Trillian)
            {
                PlayerServices.Instance.UnlockAchievment("CHEEVO_SNEAK_ATTACK");
            }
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
        // Move-triggered events are skipped while Loading is set.
        if (Loading)
            return;

        //show warning about gate being locked
        if(actor.FactionType == Constants.FactionType.Highborn && gate.IsActive && !gateWarningShown)
        {
            // A Highborn unit stepping onto (8,7) or (9,7) while the gate is active shows the
            // locked-gate warning once.
            if((cell.y == 7) && ((cell.x == 8) || (cell.x == 9)))
            {
                PauseTurn();
                QueueDialogText(specter1, "STORY.C01M02.WARNING.GATE.LOCKED1.SPECTERS");
                QueueDialogText(Archie, "STORY.C01M02.WARNING.GATE.LOCKED2.ARCHIE");
                DisplayDialog();
                gateWarningShown = true;
            }
        }

        //show tutorial message of rough terrain
        if(actor.FactionType == Constants.FactionType.Highborn && cell._terrainType == Map.TerrainType.Rough && !roughTerrainWarning)
        {
            // The first time any Highborn unit enters rough terrain, the tutorial plays; the flag
            // keeps it from repeating.
            PauseTurn();
            QueueDialogText(Archie, "STORY.C01M02.ROUGHTERRAIN1.ARCHIE");
            DisplayDialog();
            roughTerrainWarning = true;
        }
     
        //see if specter1 has moved, if so, capture gateControlTown on next turn transition
        if (actor == specter1 && !captureGateTown)
        {
            // specter1's first move pans to the gate and plays its dialog. The capture itself is
            // deferred to OnDialogQueueEmpty through captureGateTown.
            PanZoomToPOI(gate);
            PauseTurn();
            captureGateTown = true;
            QueueDialogText(specter1, "STORY.C01M02.DECAY.LOWERS.GATE1.SPECTER");
            DisplayDialog();
        }
    }

    //handle tower, town, and structure capture events
    protected override void OnTownCaptured(Structure town, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
        ///if gateControlTown is captured
        if(town == gateControlTown)
        {
            // The new owner of gateControlTown decides whether the gate goes up or down.
            Logger.LogMessage("Gate control town captured");

            //if is captured by AI, bring up gate
            if(newFaction == Constants.FactionType.Decay)
            {
                Logger.LogMessage("Gate is going up.");
                // A Decay capture shows the gate mesh and spawns the blocker, which also enables
                // the locked-gate warning in OnActorMoved.
                gateModel.GetComponent<MeshRenderer>().renderer.enabled = true;
                
                AudioManager.Instance.playSound("poi/gate/Gate01", HBAudioType.SFX);
                SpawnPOI(gate);
            }

            //if is captured by player, take down the gate
            if(newFaction == Constants.FactionType.Highborn)
            {
                // A Highborn capture deactivates the blocker and hides the mesh. The tutorial line
                // plays only on the first such capture.
                gate.IsActive = false;
                gateModel.GetComponent<MeshRenderer>().renderer.enabled = false;
                AudioManager.Instance.playSound("poi/gate/Gate01", HBAudioType.SFX);

                //tutorial message to snd town select
                if (gateFirstTime && !skipDialogs)
                {
                    QueueDialogText(Archie, StringTable.GetString("STORY.C01M02.CAPTURED.GATE.CITY1.ARCHIE"));
                    gateFirstTime = false;
                    DisplayDialog();
                }
            }
        }

        //spawn dwarf when dwarves are freed
        if(town == dwarfTown && newFaction == PlayerFaction && !dwarvesFreed)
        {
            //spawn dwarf
            Actor dwarf = Actor.CreateInstance(Constants.UnitType.Dwarf);
            // The first player capture of dwarfTown adds a Highborn dwarf at the town's cell minus
            // one on each axis, e.g. (19,4) for the town at (20,5). The dwarf is then moved to the
            // nearest open cell to the town itself.
            AddActor(dwarf, Constants.FactionType.Highborn, dwarfTown.CellPosition.x - 1, dwarfTown.CellPosition.y - 1, true);
            dwarf.CellPosition = MapManager.instance.NearestOpenCell(dwarf, dwarfTown.CellPosition);

            var goDwarf = Instantiate(_poofPrefab) as GameObject;
            goDwarf.transform.position = dwarf.GameObject.transform.position;
            goDwarf.transform.parent = dwarf.GameObject.transform;
            
            AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);

            DelayedTrigger.Execute(.5f, delegate(){
                QueueDialogText(Archie, StringTable.GetString("STORY.C01M02.CAPTURED.REINFORCEMENT.TOWN1.ARCHIE"));
                QueueDialogText(dwarf, StringTable.GetString("STORY.C01M02.CAPTURED.REINFORCEMENT.TOWN2.DWARF"));
                DisplayDialog();
                // dwarvesFreed is set only when the delayed dialog runs, half a second after the
                // capture.
                dwarvesFreed = true;
            });
        }
    }

    protected override void OnTowerCaptured(Structure tower, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
        // Every tower capture, by either side, spawns the tower's unit. Only tower1 taken by
        // Highborn adds dialog, in which that unit speaks.
        Actor wizard = tower.SpawnUnit();
        
        //quest line for player captures tower 1
        if(tower == tower1 && newFaction == Constants.FactionType.Highborn)
        {
            QueueDialogText(Archie, "STORY.C01M02.CAPTURED.WIZARD.TOWER1.ARCHIE");
            QueueDialogText(wizard, "STORY.C01M02.CAPTURED.WIZARD.TOWER2.MAD_WIZARD");
            DisplayDialog();
        }
    }

    //handle rescue
    protected override void OnStructureCaptured(Structure structure, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
        // Base handling runs first, then the castle rescue and the castle swap.
        base.OnStructureCaptured(structure, oldFaction, newFaction);

        if(structure == castle)
        {
            // Any capture of the evil castle plays a portal effect and spawns Trillian at the
            // nearest open cell to her start.
            GameObject portal = Instantiate(Resources.Load("Effects/genericSpellEffect")) as GameObject;
            portal.transform.position = structure.GameObject.transform.position;

            //unfreeze Trillian
            Trillian.CellPosition = MapManager.instance.NearestOpenCell(Trillian, Trillian.CellPosition);
            var goTrillian = Instantiate(_poofPrefab) as GameObject;
            goTrillian.transform.position = Trillian.GameObject.transform.position;
            goTrillian.transform.parent = Trillian.GameObject.transform;

            AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);

            SpawnActor(Trillian);

            if(newFaction == Constants.FactionType.Highborn)
            {
                // When Highborn takes it, the evil castle is deactivated and the Highborn castle
                // on the same cell is spawned in its place. The block below swaps them back if
                // Decay retakes it.
                structure.IsActive = false;
                SpawnPOI(highbornCastle);
            }

            //if Scorpia is still alive, this rescue just leads to another battle
            if (Scorpia.IsActive)
            {
                // While Scorpia is still active, the rescue is only a story line. Otherwise it
                // wins the mission, matching the ScorpiaDeath branch of OnCombatEnded.
                QueueDialogText(Trillian, "STORY.C01M02.TRILLIAN.RESCUED1.TRILLIAN");
            }
            else
            {
                PauseTurn();
                missionState = MissionStates.Won;

                AudioManager.Instance.playSound("music/game/victory/music_game_victory_01", HBAudioType.Music);
                QueueDialogText(Archie, "STORY.C01M02.MISSION.WIN1.ARCHIE");

                if(playerTurns <= 10)
                {
                    PlayerServices.Instance.UnlockAchievment("CHEEVO_EFFICIENT_GORGON_SLAYER");
                }
            }

            DisplayDialog();
        }
        
        if (structure == highbornCastle && newFaction == Constants.FactionType.Decay)
        {
            structure.IsActive = false;
            SpawnPOI(castle);
        }
    }

    /// <summary>
    /// Places every unit at fixed grid cells. The last argument of AddActor is false for units kept
    /// off the map until SpawnActor brings them in during the story.
    /// </summary>
    protected override void CreateUnits()
    {
        skeleton1 = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor(skeleton1, Constants.FactionType.Decay, 8, 10, true);
        // Radius 0 keeps skeleton1 from reacting until OnTurnEnded widens it after Decay's first
        // turn.
        SetReactionRadius(skeleton1, 0);
        skeleton1.Tag = "skeleton1";

        skeleton2 = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor(skeleton2, Constants.FactionType.Decay, 23, 10, true);
        SetReactionRadius(skeleton2, 3);
        skeleton2.Tag = "skeleton2";

        skeleton4 = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor(skeleton4, Constants.FactionType.Decay, 19, 3, true);
        SetReactionRadius(skeleton4, 5);
        skeleton4.Rotation = 135;
        skeleton4.Tag = "skeleton4";

        skeleton5 = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor(skeleton5, Constants.FactionType.Decay, 13, 8, true);
        SetReactionRadius(skeleton5, 2);
        skeleton5.Tag = "skeleton5";

        Alice = Actor.CreateInstance(Constants.UnitType.Gorgon);
        AddActor(Alice, Constants.FactionType.Decay, 5, 3, true);
        Alice.Rotation = 135;
        Alice.Tag = "Alice";

        specter1 = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
        AddActor(specter1, Constants.FactionType.Decay, 9, 7, true);
        specter1.Rotation = 45;
        specter1.Tag = "specter1";

        specter2 = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
        AddActor(specter2, Constants.FactionType.Decay, 22, 5, true);
        specter2.Rotation = 45;
        specter2.Tag = "specter2";

        specter3 = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
        AddActor(specter3, Constants.FactionType.Decay, 21, 10, true);
        SetReactionRadius(specter3, 5);
        specter3.Tag = "specter3";

        specter4 = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
        AddActor(specter4, Constants.FactionType.Decay, 16, 2, true);
        SetReactionRadius(specter4, 3);
        specter4.Tag = "specter4";

        // Scorpia and gorgon1 to gorgon3 start hidden near the castle and appear together in
        // ScorpiaCombineAppear. The gaze spell is registered for her faction so that she can cast
        // it in OnTurnBegan.
        Scorpia = Hero.CreateInstance(Constants.UnitType.GorgonElderScorpia);
        AddActor(Scorpia, Constants.FactionType.Decay, 3, 6, false);
        AddSpell(Scorpia.FactionType, SpellType.PetrifyingGaze);

        gorgon1 = Actor.CreateInstance(Constants.UnitType.Gorgon);
        AddActor(gorgon1, Constants.FactionType.Decay, 2, 8, false);
        gorgon1.Tag = "gorgon1";

        gorgon2 = Actor.CreateInstance(Constants.UnitType.Gorgon);
        AddActor(gorgon2, Constants.FactionType.Decay, 2, 9, false);
        gorgon2.Tag = "gorgon2";

        gorgon3 = Actor.CreateInstance(Constants.UnitType.Gorgon);
        AddActor(gorgon3, Constants.FactionType.Decay, 4, 8, false);
        gorgon3.Tag = "gorgon3";

        // Gorgon Sisters.
        // Set Active == false .

        Agnes = Actor.CreateInstance(Constants.UnitType.Gorgon);
        AddActor(Agnes, Constants.FactionType.Decay, 15, 3, false);
        SetReactionRadius(Agnes, 5);
        Agnes.Rotation = 90;

        Agnes.Tag = "Agnes";
        // The GameObject is activated first because GetComponentsInChildren without arguments
        // skips inactive children. The recoloured material then goes on the child
        // SkinnedMeshRenderer named Gorgon_Rig:gorgon.
        Agnes.GameObject.SetActiveRecursively(true);
        (Agnes.GameObject.GetComponentsInChildren<SkinnedMeshRenderer>().FirstOrDefault(mesh => mesh.gameObject.name == "Gorgon_Rig:gorgon") as Renderer).material = Resources.Load("Materials/GorgonsYellow") as Material;
        

        Jessica = Actor.CreateInstance(Constants.UnitType.Gorgon);
        AddActor(Jessica, Constants.FactionType.Decay, 19, 6, false);
        Jessica.Rotation = 45;
        SetReactionRadius(Jessica, 3);
        Jessica.Tag = "Jessica";
        Jessica.GameObject.SetActiveRecursively(true);
        (Jessica.GameObject.GetComponentsInChildren<SkinnedMeshRenderer>().FirstOrDefault(mesh => mesh.gameObject.name == "Gorgon_Rig:gorgon") as Renderer).material = Resources.Load("Materials/GorgonsRed") as Material;

        Vanessa = Actor.CreateInstance(Constants.UnitType.Gorgon);
        AddActor(Vanessa, Constants.FactionType.Decay, 16, 10, false);
        Vanessa.Rotation = 45;
        Vanessa.Tag = "Vanessa";

        Betty = Actor.CreateInstance(Constants.UnitType.Gorgon);
        AddActor(Betty, Constants.FactionType.Decay, 10, 11, false);
        Betty.Rotation = 325;
        Betty.Tag = "Betty";
        Betty.GameObject.SetActiveRecursively(true);
        (Betty.GameObject.GetComponentsInChildren<SkinnedMeshRenderer>().FirstOrDefault(mesh => mesh.gameObject.name == "Gorgon_Rig:gorgon") as Renderer).material = Resources.Load("Materials/GorgonsPink") as Material;

        // Player side: Archie with two archers and a knight near the western edge. Trillian starts
        // hidden at (2,10) until the castle is captured.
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

        // Testing adds seven war machines, tagged testWarMachine1 to testWarMachine7, with damage
        // set to 250–550.
        if (testing)
        {
            int i = 1;

            //add new units to test multi-cell units
            foreach (Vector2 cell in warMachines)
            {
                Actor warMachine = Actor.CreateInstance(Constants.UnitType.WarMachine);
                warMachine.MinDamage = 250.0f;
                warMachine.MaxDamage = 550.0f;
                AddActor(warMachine, Constants.FactionType.Highborn, (int)cell.x, (int)cell.y, true);
                
                        warMachine.Tag = "testWarMachine" + i;

                i++;
            }
        }
        
        // tower1 and tower3 each spawn their wizard now. tower2 starts without one and spawns its
        // unit only when it is captured.
        tower1 = Structure.CreateInstance(Constants.PoiType.Tower_night);
        AddPOI(tower1, Constants.FactionType.Decay, 9, 5, true);
        tower1.Rotation = 45;
        Actor tower1WizardUnit = tower1.SpawnUnit();
            tower1WizardUnit.Rotation = 90;
            SetTag(tower1, "tower1");

        tower2 = Structure.CreateInstance(Constants.PoiType.Tower_night);
        AddPOI(tower2, Constants.FactionType.Decay, 22, 6, true);
        tower2.Rotation = -45;
            SetTag(tower2, "tower2");


        tower3 = Structure.CreateInstance(Constants.PoiType.Tower_night);
        AddPOI(tower3, Constants.FactionType.Decay, 6, 10, true);
        tower3.Rotation = -45;
        Actor tower3WizardUnit = tower3.SpawnUnit();
            SetReactionRadius(tower3WizardUnit, 5);
            tower3WizardUnit.Rotation = 320;
            SetTag(tower3, "tower3");
    }

    /// <summary>
    /// castle, highbornCastle and gate are added inactive and appear only through SpawnPOI calls in
    /// the story handlers.
    /// </summary>
    protected override void CreatePOIs()
    {
        monastery1 = Structure.CreateInstance(Constants.PoiType.Monastery_night);
        AddPOI(monastery1, Constants.FactionType.Decay, 5, 2, true);
        monastery1.Rotation = -45;
        Actor skeletalKnight = monastery1.SpawnUnit();
        skeletalKnight.Rotation = 135;
        SetTag(monastery1, "monestary1");

        dwarfTown = Structure.CreateInstance(Constants.PoiType.Town_night);
        AddPOI(dwarfTown, Constants.FactionType.Decay, 20, 5, true);
        dwarfTown.Rotation = 45;
        SetTag(dwarfTown, "dwarfTown");

        castle = Structure.CreateInstance(Constants.PoiType.EvilCastle);   
        // The evil castle and the Highborn castle share cell (3,9) and the same rotation.
        AddPOI(castle, Constants.FactionType.Decay, 3, 9, false);
        SetTag(castle, "castle");
        castle.Rotation = -30;

        gate = Blocker.CreateInstance(Constants.PoiType.Blocker);
        // Sits just south of the warning cells (8,7) and (9,7) checked in OnActorMoved.
        AddPOI(gate, Constants.FactionType.Decay, 8, 8, false);
        SetTag(gate, "gate");

        highbornCastle = Structure.CreateInstance(Constants.PoiType.Castle);
        AddPOI(highbornCastle, Constants.FactionType.Highborn, 3, 9, false);
        highbornCastle.Rotation = -30;

        monastery2 = Structure.CreateInstance(Constants.PoiType.Monastery_night);
        AddPOI(monastery2, Constants.FactionType.Neutral, 23, 2, true);
        SetTag(monastery2, "monastery2");
        monastery2.Rotation = 90;

        // Neutral town whose owner decides whether the gate is up.
        gateControlTown = Structure.CreateInstance(Constants.PoiType.Town_night);
        AddPOI(gateControlTown, Constants.FactionType.Neutral, 10, 9, true);
        gateControlTown.Rotation = 135;
        SetTag(gateControlTown, "gateControlTown");

        // Each monolith is created for a spell type. monolith1 is held by Decay and guarded by
        // skeleton2 and specter3, as set in SetAIGoals.
        monolith1 = Monolith.CreateInstance(SpellType.MeteorStrike);
        AddPOI(monolith1, Constants.FactionType.Decay, 22, 10, true);
        SetTag(monolith1, "monolith1");
        monolith1.Rotation = 30;

        monolith2 = Monolith.CreateInstance(SpellType.Lightning);
        AddPOI(monolith2, Constants.FactionType.Neutral, 10, 1, true);
        monolith2.Rotation = 325;
        SetTag(monolith2, "monolith2");
        monolith3 = Monolith.CreateInstance(SpellType.PhysicalBoost);
        AddPOI(monolith3, Constants.FactionType.Neutral, 20, 1, true);
        monolith3.Rotation = 315;
        SetTag(monolith3, "monolith3");

    }
    
    //create all the ai goals for start of map
    protected override void SetAIGoals()
    {
        //Alice and specter2 to attack Archie

        SetGoal(Alice, new AIGoalAttack(Archie));
        SetGoal(specter2, new AIGoalAttack(Archie));
        DisableInterrupts(specter2);

        //specter1 will do nothing until Archie moves close to tower2
        SetReactionRadius(specter1, 0);
        // With radius 0, specter1 just walks toward gateControlTown. Its first move fires
        // OnActorMoved, which schedules the capture.
        SetGoal(specter1, new AIGoalMoveTo(gateControlTown.CellPosition));

        //skeleton2 will guard the monolith from the summoning circle
        SetGoal(skeleton2, new AIGoalGuard(monolith1, 3));
        // specter3 shares the guard goal on monolith1 with the same 3-cell range.
        SetGoal(specter3, new AIGoalGuard(monolith1, 3));
    }

    //deserialize mission-specific stuffies
    public override bool Deserialize(Dictionary<string, object> dict)
    {
        // Base state is restored first. This class then reads its own keys, which must match those
        // written in Serialize.
        base.Deserialize(dict);

        // Any missing key or value that cannot be converted lands in the catch, logs a warning and
        // returns false before PostLoad is started. Fields read before the failure keep their new
        // values.
        try
        {
            gateFirstTime = Convert.ToBoolean(dict["gateFirstTime"]);
            gateWarningShown = Convert.ToBoolean(dict["gateWarningShown"]);
            roughTerrainWarning = Convert.ToBoolean(dict["roughTerrainWarning"]);
            dwarvesFreed = Convert.ToBoolean(dict["dwarvesFreed"]);
            captureGateTown = Convert.ToBoolean(dict["captureGateTown"]);
            gateTownCaptureDone = Convert.ToBoolean(dict["gateTownCaptureDone"]);
            firstTimeCast = Convert.ToBoolean(dict["firstTimeCast"]);

            gorgonDeaths = Convert.ToInt32(dict["gorgonDeaths"]);
            string state = dict["levelState"] as string;
            // levelState is parsed by member name, so renaming a LevelStates member breaks saves
            // written under the old name.
            levelState = (LevelStates)Enum.Parse(typeof(LevelStates), state);
            // gateModel is looked up again here for PostLoad to use.
            gateModel = GameObject.Find("ironGate1");
            playerTurns = Convert.ToInt32(dict["playerTurns"]);

        }
        catch (Exception ex)
        {
            Logger.LogMessage("An error occurred deserializing " + Name + ": " + ex.Message, Logger.LogType.Warning);
            return false;
        }

        StartCoroutine(PostLoad());

        return true;
    }

    //delay mesh active since it could be null on deserialization
    IEnumerator PostLoad()
    {
        // Waits until the end of the frame, then shows the gate mesh only if the blocker is
        // active.
        yield return new WaitForEndOfFrame();
        gateModel.GetComponent<MeshRenderer>().renderer.enabled = gate.IsActive;
    }

    //serialize stuffies
    public override Dictionary<string, object> Serialize()
    {
        // Keys written here must match the reads in Deserialize. Dictionary.Add throws if
        // base.Serialize already used the same key.
        Dictionary<string, object> dict = base.Serialize();

        dict.Add("gateFirstTime", gateFirstTime);
        dict.Add("gateWarningShown", gateWarningShown);
        dict.Add("roughTerrainWarning", roughTerrainWarning);
        dict.Add("dwarvesFreed", dwarvesFreed);
        dict.Add("captureGateTown", captureGateTown);
        dict.Add("gateTownCaptureDone", gateTownCaptureDone);
        dict.Add("firstTimeCast", firstTimeCast);
        dict.Add("gorgonDeaths", gorgonDeaths);
        // Stored as the enum value and read back through its name in Deserialize.
        dict.Add("levelState", levelState);
        dict.Add("playerTurns", playerTurns);

        return dict;        
    }
}
