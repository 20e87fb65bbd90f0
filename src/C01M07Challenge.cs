/*
 * Scripts one mission scene on top of BaseScene: it places both factions' units and the map's
 * points of interest, then reacts to engine callbacks (turn start, captures, deaths, camera pans,
 * end of dialog) to play story dialog, reveal castles and units, and decide a win or a loss.
 * Multi-step sequences are chained through levelState: an event handler sets a state, pauses the
 * turn and shows dialog or starts a camera pan, and OnDialogQueueEmpty or OnCameraPanFinished
 * reads that state to take the next step. A list of RespawnController objects, built in Start or
 * restored by Deserialize, brings dead wraiths and the WraithLord back at Decay turn starts while
 * decayCastle stays Decay-owned. Winning needs the WraithLord dead and decayCastle taken by
 * Highborn, in either order; losing either hero ends the mission, and MissionOver is called once
 * the final dialog finishes.
 */
using Bridaro.Common;
using System;
using System.Collections.Generic;

public class C01M07Challenge : BaseScene
{
    #region Actors

    // Highborn Units
    private Actor Archie;
    /// <summary>
    /// Enzo and Archie are the two heroes whose deaths lose the mission; both are created as Hero
    /// instances in CreateUnits.
    /// </summary>
    private Actor Enzo;
    /// <summary>
    /// Created in CreateUnits, but SpawnActor is only called for it when the dialog started by
    /// Highborn taking town2 ends in the Town1Captured state.
    /// </summary>
    private Actor warMachine1;
    private Actor dwarf;
    private Actor knight;
    private Actor archer;
    private Actor sorceress1;
    private Actor sorceress2;

    // Decay Units
    private Actor WraithLord;
    /// <summary>
    /// wraith1 to wraith4 each get a RespawnController tied to one of the Highborn castles, and
    /// captures of that castle switch their IsActive; wraith1 is also the speaker for every wraith
    /// line of dialog.
    /// </summary>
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
    /// <summary>
    /// Set from the unit that keep5 spawns in CreatePOIs rather than in CreateUnits; SetAIGoals
    /// reads it.
    /// </summary>
    private Actor militia1;
    /// <summary>
    /// Only assigned when testing is on; each of the eight test war machines overwrites it, so it
    /// ends up holding the one tagged testWarMachine8.
    /// </summary>
    private Actor testWarmahine;
    private Actor warMachineDecay1;
    private Actor newSkeletalMages1;
    private Actor newSkeletalMages2;
    private Actor newSkeletalMages3;
    private Actor newSkeleton;

    #endregion

    #region POIs

    /// <summary>
    /// Linked to port2 in CreatePOIs; both ports are switched on together when Highborn takes
    /// town2.
    /// </summary>
    private Port port1;
    private Port port2;
    private Ruin ruin1;
    private Ruin ruin2;
    /// <summary>
    /// Both castles named for Highborn start Decay-owned; they are revealed with SpawnPOI during
    /// the sequence that follows the town1 capture, and their owners drive wraith activity and the
    /// boss reveal.
    /// </summary>
    private Structure highbornCastle1;
    private Structure highbornCastle2;
    /// <summary>
    /// Its owner decides whether respawns happen at all and, together with wraithLordDead, whether
    /// capturing it wins.
    /// </summary>
    private Structure decayCastle;
    /// <summary>
    /// Capturing town1 sets swiftJusticeAchieved and starts the Town2Captured chain; capturing
    /// town2 opens the ports and leads to the Town1Captured step.
    /// </summary>
    private Structure town1;
    private Structure town2;
    private Structure keep1;
    private Structure keep2;
    private Structure keep3;
    private Structure keep4;
    private Structure keep5;
    private Structure keep6;
    private Structure monolith1;

    #endregion

    /// <summary>
    /// Only OnDialogQueueEmpty and OnCameraPanFinished branch on these values. Startup1 is the
    /// value 0, so it is what levelState holds before anything assigns it.
    /// </summary>
    private enum LevelStates
    {
        Startup1,
        Startup2,
        Startup3,
        Town1Captured,
        Town2Captured1,
        Town2Captured2,
        Town2Captured3,
        Town2Captured4,
        /// <summary>
        /// MidPlayerTurn2 and MidPlayerTurn4 stay in place after their dialog ends, so any later
        /// dialog that ends while one is still set repeats its camera step.
        /// </summary>
        PlayerTurn2,
        MidPlayerTurn2,
        PlayerTurn4,
        MidPlayerTurn4,
        FirstWraithRespawn,
        HighbornCastlesCaptured,
        WraithLordRespawn,
        /// <summary>
        /// None sends both callbacks to their default branch, apart from the ResumeTurn that
        /// OnDialogQueueEmpty does whenever the mission is still playing.
        /// </summary>
        None
    }

    /// <summary>
    /// Event handlers set this just before they display dialog or start a pan, so the matching
    /// callback knows which step comes next.
    /// </summary>
    private LevelStates levelState;
    /// <summary>
    /// Guards the boss reveal in OnStructureCaptured so it runs once.
    /// </summary>
    private bool wraithSpawnDialog = false;
    /// <summary>
    /// Becomes true at the first respawn of any controller, so the first-respawn dialog plays once.
    /// </summary>
    private bool wraithRespawnDialog = false;
    /// <summary>
    /// Set when WraithLord dies and cleared when its controller respawns it; one half of both win
    /// checks.
    /// </summary>
    private bool wraithLordDead = false;
    /// <summary>
    /// Read once when the scene object is constructed; when true, CreateUnits adds the test war
    /// machines.
    /// </summary>
    private bool testing = MapPickerFlags.UseTestingUnits;
    /// <summary>
    /// True from a Highborn capture of town1 until the next Decay turn begins; PlayWinDialog
    /// unlocks the achievement only while it is true, so no Decay turn may start between that
    /// capture and the win.
    /// </summary>
    private bool swiftJusticeAchieved = false;

    /// <summary>
    /// One controller each for wraith1 to wraith4 and WraithLord; list order matters for the early
    /// return in OnTurnBegan and for the numbered save keys.
    /// </summary>
    private List<RespawnController> respawnController = new List<RespawnController>();
    /// <summary>
    /// Set by Deserialize so Start does not append the default controllers on top of the loaded
    /// ones.
    /// </summary>
    private bool respawnControllerLoaded;

    public C01M07Challenge()
    {
    }

    /// <summary>
    /// Only logs the spell name; casting has no scripted effect in this mission.
    /// </summary>
    protected override void OnSpellCast(Spell spell, Constants.FactionType castingFaction)
    {
        Logger.LogMessage("Spell " + spell.Name + " was cast.");
    }

    /// <summary>
    /// levelState is still Startup1 here, so the end of this dialog starts the intro pan to town2.
    /// A pan that finishes while the state is Startup1 falls to the default branch of
    /// OnCameraPanFinished.
    /// </summary>
    protected override void OnSceneStart()
    {
        PauseTurn();
        PanToActor(Archie);
        QueueDialogText(WraithLord, StringTable.GetString("STORY.C01M07.MISSION.START1.WRAITH_LORD"));
        QueueDialogText(Enzo, StringTable.GetString("STORY.C01M07.MISSION.START2.MAGE"));
        QueueDialogText(WraithLord, StringTable.GetString("STORY.C01M07.MISSION.START3.WRAITH_LORD"));
        QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.MISSION.START4.PALADIN"));
        QueueDialogText(Enzo, StringTable.GetString("STORY.C01M07.MISSION.START5.MAGE"));
        DisplayDialog();
    }

    /// <summary>
    /// Advances each multi-step sequence once the queued dialog runs out. A finished mission goes
    /// to MissionOver instead, which is why every win and loss path sets missionState before
    /// showing its dialog.
    /// </summary>
    protected override void OnDialogQueueEmpty()
    {
        base.OnDialogQueueEmpty();
        // Any state other than Playing ends the mission here, and MissionOver gets true only for
        // Won.
        if (missionState != BaseScene.MissionStates.Playing)
        {
            MissionOver(missionState == MissionStates.Won);
        }
        else
        {
            // Resuming before the switch means each step pauses again only if it needs to; a step
            // whose pan leads to more dialog pauses again in OnCameraPanFinished.
            ResumeTurn();
            switch (levelState)
            {
                // Saves the camera so the Startup3 step can return to it after the look at town2.
                case LevelStates.Startup1:
                    SaveCameraPosition();
                    levelState = LevelStates.Startup2;
                    PanZoomToPOI(town2);
                    break;

                case LevelStates.Startup3:
                    RestoreCameraPosition();
                    levelState = LevelStates.None;
                    ResumeTurn();
                    break;

                // Cleared so a later dialog does not spawn the war machine again.
                case LevelStates.Town1Captured:
                    levelState = LevelStates.None;
                    SpawnActor(warMachine1);
                    break;

                // Reveals highbornCastle2 but leaves the state unchanged; the end of this pan
                // moves it on to Town2Captured2.
                case LevelStates.Town2Captured1:
                    SpawnPOI(highbornCastle2);
                    PanZoomToPOI(highbornCastle2);
                    break;

                // Second castle reveal: the pan to highbornCastle1 ends under Town2Captured3,
                // which plays the old man's line.
                case LevelStates.Town2Captured2:
                    levelState = LevelStates.Town2Captured3;
                    SpawnPOI(highbornCastle1);
                    PanZoomToPOI(highbornCastle1);
                    break;

                // Last step of the town1 chain; the pan back to town1 ends with the state at None,
                // so nothing follows it.
                case LevelStates.Town2Captured4:
                    levelState = LevelStates.None;
                    PanZoomToPOI(town1);
                    break;

                // Shows highbornCastle1 before the wraiths appear, with the camera saved so the
                // MidPlayerTurn2 step can restore it.
                case LevelStates.PlayerTurn2:
                    SaveCameraPosition();
                    PanZoomToPOI(highbornCastle1);
                    break;

                case LevelStates.MidPlayerTurn2:
                    RestoreCameraPosition();
                    break;

                // Unlike turn 2 the camera is not saved here; the MidPlayerTurn4 step pans to
                // Archie instead of restoring.
                case LevelStates.PlayerTurn4:
                    PanZoomToPOI(highbornCastle2);
                    break;

                case LevelStates.MidPlayerTurn4:
                    PanZoomToActor(Archie);
                    break;

                // Both respawn states only clear the state; the turn was already resumed above the
                // switch.
                case LevelStates.FirstWraithRespawn:
                    levelState = LevelStates.None;
                    ResumeTurn();
                    break;

                case LevelStates.WraithLordRespawn:
                    levelState = LevelStates.None;
                    ResumeTurn();
                    break;

                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Second half of each pan-driven step: it pauses the turn again, spawns or reveals what the
    /// pan showed, and queues the dialog whose end OnDialogQueueEmpty picks up.
    /// </summary>
    protected override void OnCameraPanFinished()
    {
        base.OnCameraPanFinished();
        switch (levelState)
        {
            // Startup3 is set before the dialog so its end restores the camera and clears the
            // state.
            case LevelStates.Startup2:
                PauseTurn();
                levelState = LevelStates.Startup3;
                QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.MISSION.START6.PALADIN"));
                DisplayDialog();
                break;

            case LevelStates.Town2Captured1:
                levelState = LevelStates.Town2Captured2;
                PauseTurn();
                QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.ISLAND.TOWN4.PALADIN"));
                DisplayDialog();
                break;

            // The speaker here is given as a name string and faction instead of an Actor, the same
            // form used for the other old man lines.
            case LevelStates.Town2Captured3:
                levelState = LevelStates.Town2Captured4;
                PauseTurn();

                QueueDialogText(StringTable.GetString("STORY.C01M07.NAME_OLD_MAN2"), StringTable.GetString("STORY.C01M07.ISLAND.TOWN5.WISE_OLD_MAN"), Constants.FactionType.Highborn, String.Empty, false);
                DisplayDialog();
                break;

            // wraith1 and wraith2 are spawned with Enzo and Archie passed as the second argument;
            // the dialog's end under MidPlayerTurn2 restores the camera.
            case LevelStates.PlayerTurn2:
                PauseTurn();
                SpawnActor(wraith1, Enzo);
                SpawnActor(wraith2, Archie);
                levelState = LevelStates.MidPlayerTurn2;
                QueueDialogText(wraith1, StringTable.GetString("STORY.C01M07.WRAITHS_SPAWN1-2.WRAITHS"));
                QueueDialogText(Enzo, StringTable.GetString("STORY.C01M07.WRAITHS_SPAWN1-3.MAGE"));
                DisplayDialog();
                break;

            case LevelStates.PlayerTurn4:
                PauseTurn();
                SpawnActor(wraith3);
                SpawnActor(wraith4);
                levelState = LevelStates.MidPlayerTurn4;
                QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.WRAITHS_SPAWN2-3.PALADIN"));
                DisplayDialog();
                break;

            // Reached after OnStructureCaptured pans to decayCastle; the castle, WraithLord and
            // wraith5 are spawned only now, and the state goes to None so the dialog's end only
            // resumes the turn.
            case LevelStates.HighbornCastlesCaptured:
                PauseTurn();
                SpawnPOI(decayCastle);                
                SpawnActor(WraithLord, Enzo);
                SpawnActor(wraith5);
                levelState = LevelStates.None;                
                QueueDialogText(WraithLord, StringTable.GetString("STORY.C01M07.SPAWN_BOSS_AND_DECAY_CASTLE1.WRAITH_LORD"));
                QueueDialogText(Enzo, StringTable.GetString("STORY.C01M07.SPAWN_BOSS_AND_DECAY_CASTLE2.MAGE"));
                QueueDialogText(WraithLord, StringTable.GetString("STORY.C01M07.SPAWN_BOSS_AND_DECAY_CASTLE3.WRAITH_LORD"));
                QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.SPAWN_BOSS_AND_DECAY_CASTLE4.PALADIN"));
                DisplayDialog();                
                break;


            default:
                break;
        }
    }

    /// <summary>
    /// Highborn turns 2 and 4 start the two wraith intro sequences; every Decay turn start clears
    /// swiftJusticeAchieved and counts down the respawn timers of dead units.
    /// </summary>
    protected override void OnTurnBegan(Constants.FactionType faction, int turn)
    {
        Logger.LogMessage("OnTurnStarted... Faction: " + faction.ToString() + ", turn: " + turn.ToString());
        switch (faction)
        {
            case Constants.FactionType.Highborn:
                // Only turn numbers 2 and 4 act; other Highborn turns do nothing here.
                switch (turn)
                {
                    case 2:
                        PauseTurn();                        
                        levelState = LevelStates.PlayerTurn2;
                        QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.WRAITHS_SPAWN1-1.PALADIN"));
                        DisplayDialog();
                        break;
                    case 4:
                        PauseTurn();                        
                        levelState = LevelStates.PlayerTurn4;

                        QueueDialogText(wraith1, StringTable.GetString("STORY.C01M07.WRAITHS_SPAWN2-2.WRAITHS"));                        
                        QueueDialogText(Enzo, StringTable.GetString("STORY.C01M07.WRAITHS_SPAWN2-1.MAGE"));
                        DisplayDialog();
                        break;
                }
                
                break;

            case Constants.FactionType.Decay:
                // For example, if town1 is taken on one Highborn turn and the win comes on the
                // next, the Decay turn between them clears the flag and the achievement is not
                // unlocked.
                swiftJusticeAchieved = false;
                Logger.LogMessage("swiftJusticeAchieved = false;");
                // Each dead controller loses one turn per Decay turn start and respawns on the
                // start where its count reaches exactly 0.
                foreach (RespawnController rc in respawnController)
                {
                    if (rc.isDead)
                    {
                        // The WraithLord controller starts at 1, so it reaches 0 on the first
                        // Decay turn start that finds it dead.
                        rc.respawnTurns--;
                        if (rc.respawnTurns == 0)
                        {
                            // When decayCastle is not Decay-owned, return leaves the whole method:
                            // this controller stays at 0, and controllers later in the list are
                            // not counted down this turn.
                            if(decayCastle.FactionType != Constants.FactionType.Decay)
                            {
                                return;
                            }

                            // The boss gets its own dialog and clears wraithLordDead, so it has to
                            // be killed again before a capture of decayCastle can win.
                            if(rc.actor.Type == Constants.UnitType.WraithLord)
                            {
                                PauseTurn();                        
                                levelState = LevelStates.WraithLordRespawn;
                                QueueDialogText(WraithLord, StringTable.GetString("STORY.C01M07.RESPAWN_WRAITH_LORD1.WRAITH_LORD"));
                                DisplayDialog();
                                
                                wraithLordDead = false;

                            }
                            
                            // Respawn runs for every controller that reaches 0, the WraithLord
                            // included, after any boss dialog has been queued.
                            rc.Respawn();
                            // If the WraithLord is the first to respawn, this dialog is queued
                            // after its own and levelState ends up as FirstWraithRespawn; both
                            // states end the same way.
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
                break;
        }
    }

    protected override void OnTurnEnded(Constants.FactionType faction, int turn)
    {        
    }

    /// <summary>
    /// The town2 and town1 checks test only the new owner, so a town recaptured by Highborn plays
    /// its sequence again.
    /// </summary>
    protected override void OnTownCaptured(Structure town, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
        if (town == town2 && newFaction == Constants.FactionType.Highborn)
        {
            // Activate ports
            port1.IsActive = true;
            port2.IsActive = true;            
            // Town1Captured makes the end of this dialog spawn warMachine1.
            levelState = LevelStates.Town1Captured;            
            PauseTurn();            
            QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.NORTH.TOWN1.PALADIN"));
            QueueDialogText(StringTable.GetString("STORY.C01M07.NAME_OLD_MAN1"), StringTable.GetString("STORY.C01M07.NORTH.TOWN2.WISE_OLD_MAN"), Constants.FactionType.Highborn, String.Empty, false);
            QueueDialogText(Enzo, StringTable.GetString("STORY.C01M07.NORTH.TOWN3.MAGE"));
            QueueDialogText(StringTable.GetString("STORY.C01M07.NAME_OLD_MAN1"), StringTable.GetString("STORY.C01M07.NORTH.TOWN4.WISE_OLD_MAN"), Constants.FactionType.Highborn, String.Empty, false);
            DisplayDialog();
        }

        // Sets swiftJusticeAchieved and starts the Town2Captured chain, which reveals both
        // Highborn castles in turn.
        if (town == town1 && newFaction == Constants.FactionType.Highborn)
        {
            swiftJusticeAchieved = true;
            Logger.LogMessage("swiftJusticeAchieved = true;");
            PauseTurn();            
            QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.ISLAND.TOWN1.PALADIN"));
            QueueDialogText(StringTable.GetString("STORY.C01M07.NAME_OLD_MAN2"), StringTable.GetString("STORY.C01M07.ISLAND.TOWN2.WISE_OLD_MAN"), Constants.FactionType.Highborn, String.Empty, false);
            QueueDialogText(Enzo, StringTable.GetString("STORY.C01M07.ISLAND.TOWN3.MAGE"));
            // Set before DisplayDialog so the state is in place when the dialog ends.
            levelState = LevelStates.Town2Captured1;
            DisplayDialog();
        }        
    }

    /// <summary>
    /// Reacts to any structure capture: each Highborn castle switches its wraith pair off or on,
    /// the boss reveal fires once, and decayCastle can complete the win.
    /// </summary>
    protected override void OnStructureCaptured(Structure structure, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
        base.OnStructureCaptured(structure, oldFaction, newFaction);

        if (structure == highbornCastle1)
        {
            if (newFaction == Constants.FactionType.Highborn)
            {
                PauseTurn();                
                // A Highborn capture of highbornCastle1 deactivates wraith1 and wraith2; a Decay
                // recapture reactivates them in the branch below.
                wraith1.IsActive = false;
                wraith2.IsActive = false;

                QueueDialogText(wraith1, StringTable.GetString("STORY.C01M07.CAPTURE_CASTLE01_HIGHBORN1.WRAITHS"));
                DisplayDialog();
            }
            else if (newFaction == Constants.FactionType.Decay)
            {
                PauseTurn();                
                wraith1.IsActive = true;
                wraith2.IsActive = true;

                QueueDialogText(wraith1, StringTable.GetString("STORY.C01M07.CAPTURE_CASTLE01_DECAY1.WRAITHS"));
                DisplayDialog();                
            }
        }

        if (structure == highbornCastle2)
        {
            if (newFaction == Constants.FactionType.Highborn)
            {
                PauseTurn();                
                // Same pattern for highbornCastle2 with wraith3 and wraith4, although wraith1
                // still speaks the line.
                wraith3.IsActive = false;
                wraith4.IsActive = false;

                QueueDialogText(wraith1, StringTable.GetString("STORY.C01M07.CAPTURE_CASTLE02_HIGHBORN1.WRAITHS"));
                DisplayDialog();
            }
            else if (newFaction == Constants.FactionType.Decay)
            {
                PauseTurn();                
                wraith3.IsActive = true;
                wraith4.IsActive = true;

                QueueDialogText(wraith1, StringTable.GetString("STORY.C01M07.CAPTURE_CASTLE02_DECAY1.WRAITHS"));
                DisplayDialog();
            }
        }

        // This is checked on every capture, not only castle captures. It fires while decayCastle
        // is still Decay-owned, so the boss reveal happens before that castle falls, and
        // wraithSpawnDialog makes it happen only once.
        if (highbornCastle1.FactionType == Constants.FactionType.Highborn && highbornCastle2.FactionType == Constants.FactionType.Highborn &&
            decayCastle.FactionType == Constants.FactionType.Decay && !wraithSpawnDialog)
        {
            // Set before the pan, so a capture made while the camera moves cannot start a second
            // reveal.
            wraithSpawnDialog = true;
            levelState = LevelStates.HighbornCastlesCaptured;            
            PanToPOI(decayCastle);
        }

        // Win path when the castle falls after the WraithLord: wraithLordDead must still be true,
        // so no respawn may have happened since the kill.
        if (structure == decayCastle && newFaction == Constants.FactionType.Highborn && wraithLordDead)
        {
            missionState = MissionStates.Won;
            PlayWinDialog();
        }
    }

    /// <summary>
    /// Callers set missionState to Won first, so the end of this dialog makes OnDialogQueueEmpty
    /// call MissionOver(true). The achievement unlock happens at once and does not wait for the
    /// dialog.
    /// </summary>
    private void PlayWinDialog()
    {
        PauseTurn();
        QueueDialogText(WraithLord, StringTable.GetString("STORY.C01M07.WIN_HIGHBORN1.WRAITH_LORD"));
        QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.WIN_HIGHBORN2.PALADIN"));
        QueueDialogText(WraithLord, StringTable.GetString("STORY.C01M07.WIN_HIGHBORN3.WRAITH_LORD"));
        QueueDialogText(Enzo, StringTable.GetString("STORY.C01M07.WIN_HIGHBORN4.MAGE"));
        QueueDialogText(WraithLord, StringTable.GetString("STORY.C01M07.WIN_HIGHBORN5.WRAITH_LORD"));
        QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.WIN_HIGHBORN6.PALADIN"));
        DisplayDialog();

        if(swiftJusticeAchieved)
        {
            PlayerServices.Instance.UnlockAchievment("CHEEVO_SWIFT_JUSTICE");
        }
    }

    /// <summary>
    /// Checks WraithLord, then Enzo, then Archie; each branch returns, so at most one applies per
    /// death, and deaths of other actors only reach the base handler.
    /// </summary>
    protected override void OnActorDied(Actor actor, Actor attacker)
    {
        base.OnActorDied(actor, attacker);
        if (actor == WraithLord)
        {
            wraithLordDead = true;
            // Win path when the castle fell first; otherwise the flag waits for the decayCastle
            // check in OnStructureCaptured.
            if (decayCastle.FactionType == Constants.FactionType.Highborn)
            {
                missionState = MissionStates.Won;
                PlayWinDialog();
            }

            return;
        }

        if (actor == Enzo)
        {
            // Set before the dialog so its end calls MissionOver(false).
            missionState = MissionStates.Lost;

            PauseTurn();
            QueueDialogText(Enzo, StringTable.GetString("STORY.C01M07.LOSE_MAGE_KILLED1.MAGE"));
            QueueDialogText(WraithLord, StringTable.GetString("STORY.C01M07.LOSE_MAGE_KILLED2.WRAITH_LORD"));
            QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.LOSE_MAGE_KILLED3.PALADIN"));
            DisplayDialog();
            return;
        }

        if (actor == Archie)
        {
            missionState = MissionStates.Lost;

            PauseTurn();           

            QueueDialogText(Archie, StringTable.GetString("STORY.C01M07.LOSE_PALADIN_KILLED1.PALADIN"));
            QueueDialogText(WraithLord, StringTable.GetString("STORY.C01M07.LOSE_PALADIN_KILLED2.WRAITH_LORD"));
            QueueDialogText(Enzo, StringTable.GetString("STORY.C01M07.LOSE_PALADIN_KILLED3.MAGE"));
            DisplayDialog();
            return;
        }
    }

    /// <summary>
    /// Every keep capture, whatever the new owner, makes the keep spawn a unit; a capture of keep2
    /// also sets skeleton2 to attack knight.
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
    /// Creates and places each unit with its faction and grid coordinates; fields set here are read
    /// by Start, SetAIGoals and the event handlers.
    /// </summary>
    protected override void CreateUnits()
    {
        // Decay Forward
        WraithLord = Hero.CreateInstance(Constants.UnitType.WraithLord);
        // WraithLord is added now, but SpawnActor is only called for it in the
        // HighbornCastlesCaptured step.
        AddActor(WraithLord, Constants.FactionType.Decay, 16, 14);

        // Units held only in locals, like this one, are not referred to anywhere else in the
        // script.
        Actor skeletalMage1 = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
        AddActor(skeletalMage1, Constants.FactionType.Decay, 21, 23, true);
        skeletalMage1.Tag = "SkeletalMage1";

        Actor skeletalMage2 = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
        AddActor(skeletalMage2, Constants.FactionType.Decay, 9, 22, true);
        skeletalMage2.Tag = "SkeletalMag2";

        skeleton1 = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor(skeleton1, Constants.FactionType.Decay, 16, 15, true);
        skeleton1.Tag = "skeleton1";

        skeleton2 = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor(skeleton2, Constants.FactionType.Decay, 21, 10, true);
        skeleton2.Tag = "skeleton2";

        skeleton3 = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor(skeleton3, Constants.FactionType.Decay, 6, 11, true);
        // skeleton3 is the only unit given a reaction radius, set to 24.
        SetReactionRadius(skeleton3, 24);
        skeleton3.Tag = "skeleton3";

        skeleton4 = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor(skeleton4, Constants.FactionType.Decay, 19, 5, true);
        skeleton4.Tag = "skeleton4";

        skeleton5 = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor(skeleton5, Constants.FactionType.Decay, 14, 20, true);
        skeleton5.Tag = "skeleton5";

        skeleton6 = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor(skeleton6, Constants.FactionType.Decay, 17, 23, true);
        skeleton6.Tag = "skeleton6";

        // Several positions match POIs: wraith1 uses highbornCastle1's 12,22, wraith3 uses
        // highbornCastle2's 23,16, and WraithLord sits at 16,14 next to decayCastle at 17,14.
        wraith1 = Actor.CreateInstance(Constants.UnitType.Wraith);
        AddActor(wraith1, Constants.FactionType.Decay, 12, 22);
        wraith1.Tag = "wraith1";

        wraith2 = Actor.CreateInstance(Constants.UnitType.Wraith);
        AddActor(wraith2, Constants.FactionType.Decay, 12, 21);
        wraith2.Tag = "wraith2";

        wraith3 = Actor.CreateInstance(Constants.UnitType.Wraith);
        AddActor(wraith3, Constants.FactionType.Decay, 23, 16);
        wraith3.Tag = "wraith3";

        wraith4 = Actor.CreateInstance(Constants.UnitType.Wraith);
        AddActor(wraith4, Constants.FactionType.Decay, 23, 17);
        wraith4.Tag = "wraith4";

        wraith5 = Actor.CreateInstance(Constants.UnitType.Wraith);
        AddActor(wraith5, Constants.FactionType.Decay, 16, 15);
        wraith5.Tag = "wraith5";        

        warMachineDecay1 = Actor.CreateInstance(Constants.UnitType.WarMachine);
        AddActor(warMachineDecay1, Constants.FactionType.Decay, 20, 12, true);
        warMachineDecay1.Tag = "warMachineDecay1";

        this.newSkeletalMages1 = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
        AddActor(newSkeletalMages1, Constants.FactionType.Decay, 4, 18, true);
        newSkeletalMages1.Tag = "newSkeletalMages1";

        newSkeletalMages2 = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
        AddActor(newSkeletalMages2, Constants.FactionType.Decay, 4, 12, true);
        newSkeletalMages2.Tag = "newSkeletalMages2";

        newSkeletalMages3 = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
        AddActor(newSkeletalMages3, Constants.FactionType.Decay, 1, 18, true);
        newSkeletalMages3.Tag = "newSkeletalMages3";

        this.newSkeleton = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor(newSkeleton, Constants.FactionType.Decay, 20, 16, true);
        newSkeleton.Tag = "newSkeleton";

        // Highborn - Forward
        Archie = Hero.CreateInstance(Constants.UnitType.Paladin);
        AddActor(Archie, Constants.FactionType.Highborn, 6, 4, true);

        Enzo = Hero.CreateInstance(Constants.UnitType.Mage);
        AddActor(Enzo, Constants.FactionType.Highborn, 3, 5, true);

        archer = Actor.CreateInstance(Constants.UnitType.Archer);
        AddActor(archer, Constants.FactionType.Highborn, 4, 3);
        archer.Tag = "archer";

        Actor catapult = Actor.CreateInstance(Constants.UnitType.Catapult);
        AddActor(catapult, Constants.FactionType.Highborn, 5, 2, true);
        catapult.Tag = "catapult";

        dwarf = Actor.CreateInstance(Constants.UnitType.Dwarf);
        AddActor(dwarf, Constants.FactionType.Highborn, 2, 4);
        dwarf.Tag = "dwarf";

        knight = Actor.CreateInstance(Constants.UnitType.Knight);
        AddActor(knight, Constants.FactionType.Highborn, 5, 4, true);
        knight.Tag = "knight";

        Actor knight2 = Actor.CreateInstance(Constants.UnitType.Knight);
        AddActor(knight2, Constants.FactionType.Highborn, 5, 3);
        knight2.Tag = "knight2";

        sorceress1 = Actor.CreateInstance(Constants.UnitType.Sorceress);
        AddActor(sorceress1, Constants.FactionType.Highborn, 2, 5, true);
        sorceress1.Tag = "sorceress1";

        sorceress2 = Actor.CreateInstance(Constants.UnitType.Sorceress);
        AddActor(sorceress2, Constants.FactionType.Highborn, 3, 4);
        sorceress2.Tag = "sorceress2";

        Actor tesla = Actor.CreateInstance(Constants.UnitType.Tesla);
        AddActor(tesla, Constants.FactionType.Highborn, 2, 3, true);
        tesla.Tag = "Tesla";

        warMachine1 = Actor.CreateInstance(Constants.UnitType.WarMachine);
        AddActor(warMachine1, Constants.FactionType.Highborn, 8, 19);
        warMachine1.Tag = "warMachine1";        

        // Adds eight Highborn war machines, four of them sharing 17,14, only when
        // MapPickerFlags.UseTestingUnits was set at construction.
        if (testing)
        {
            testWarmahine = Actor.CreateInstance(Constants.UnitType.WarMachine);
            AddActor(testWarmahine, Constants.FactionType.Highborn, 17, 6, true);
            testWarmahine.Tag = "testWarMachine1";

            testWarmahine = Actor.CreateInstance(Constants.UnitType.WarMachine);
            AddActor(testWarmahine, Constants.FactionType.Highborn, 17, 14, true);
            testWarmahine.Tag = "testWarMachine2";

            testWarmahine = Actor.CreateInstance(Constants.UnitType.WarMachine);
            AddActor(testWarmahine, Constants.FactionType.Highborn, 17, 14, true);
            testWarmahine.Tag = "testWarMachine3";

            testWarmahine = Actor.CreateInstance(Constants.UnitType.WarMachine);
            AddActor(testWarmahine, Constants.FactionType.Highborn, 17, 14, true);
            testWarmahine.Tag = "testWarMachine4";

            testWarmahine = Actor.CreateInstance(Constants.UnitType.WarMachine);
            AddActor(testWarmahine, Constants.FactionType.Highborn, 17, 14, true);
            testWarmahine.Tag = "testWarMachine5";

            testWarmahine = Actor.CreateInstance(Constants.UnitType.WarMachine);
            AddActor(testWarmahine, Constants.FactionType.Highborn, 12, 22, true);
            testWarmahine.Tag = "testWarMachine6";

            testWarmahine = Actor.CreateInstance(Constants.UnitType.WarMachine);
            AddActor(testWarmahine, Constants.FactionType.Highborn, 23, 16, true);
            testWarmahine.Tag = "testWarMachine7";

            testWarmahine = Actor.CreateInstance(Constants.UnitType.WarMachine);
            AddActor(testWarmahine, Constants.FactionType.Highborn, 9, 19, true);
            testWarmahine.Tag = "testWarMachine8"; 
        }
    }

    /// <summary>
    /// Creates each point of interest with its owner and position; decayCastle and both Highborn
    /// castles start Decay-owned and are revealed later through SpawnPOI.
    /// </summary>
    protected override void CreatePOIs()
    {
        // Decay-owned POIs
        decayCastle = Structure.CreateInstance(Constants.PoiType.EvilCastle);
        AddPOI(decayCastle, Constants.FactionType.Decay, 17, 14);

        highbornCastle1 = Structure.CreateInstance(Constants.PoiType.Castle);
        AddPOI(highbornCastle1, Constants.FactionType.Decay, 12, 22);

        highbornCastle2 = Structure.CreateInstance(Constants.PoiType.Castle);
        AddPOI(highbornCastle2, Constants.FactionType.Decay, 23, 16);

        keep5 = Structure.CreateInstance(Constants.PoiType.Keep);
        AddPOI(keep5, Constants.FactionType.Decay, 4, 21, true);
        // keep5 spawns its unit right away so militia1 exists when SetAIGoals runs.
        militia1 = keep5.SpawnUnit();

        keep6 = Structure.CreateInstance(Constants.PoiType.Keep);
        AddPOI(keep6, Constants.FactionType.Decay, 19, 15, true);

        // tower is reused for each unnamed tower and monastery; only POIs kept in fields are
        // referred to later.
        PointOfInterest tower = Structure.CreateInstance(Constants.PoiType.Tower);
        AddPOI(tower, Constants.FactionType.Decay, 16, 17, true);

        tower = Structure.CreateInstance(Constants.PoiType.Tower);
        AddPOI(tower, Constants.FactionType.Decay, 22, 24, true);

        tower = Structure.CreateInstance(Constants.PoiType.Tower);
        AddPOI(tower, Constants.FactionType.Decay, 18, 8, true);

        town1 = Structure.CreateInstance(Constants.PoiType.Town);
        AddPOI(town1, Constants.FactionType.Decay, 17, 6, true);

        town2 = Structure.CreateInstance(Constants.PoiType.Town);
        AddPOI(town2, Constants.FactionType.Decay, 8, 19, true);

        // Neutral-owned POIs (Forward)
        keep1 = Structure.CreateInstance(Constants.PoiType.Keep);
        AddPOI(keep1, Constants.FactionType.Neutral, 9, 1, true);

        keep2 = Structure.CreateInstance(Constants.PoiType.Keep);
        AddPOI(keep2, Constants.FactionType.Neutral, 12, 8, true);

        keep3 = Structure.CreateInstance(Constants.PoiType.Keep);
        AddPOI(keep3, Constants.FactionType.Neutral, 7, 16, true);

        keep4 = Structure.CreateInstance(Constants.PoiType.Keep);
        AddPOI(keep4, Constants.FactionType.Neutral, 1, 15, true);

        tower = Structure.CreateInstance(Constants.PoiType.Monastery);
        AddPOI(tower, Constants.FactionType.Neutral, 9, 4, true);

        tower = Structure.CreateInstance(Constants.PoiType.Monastery);
        AddPOI(tower, Constants.FactionType.Neutral, 22, 23, true);

        // port1 gets five waypoints and is linked to port2; both start Neutral and are made active
        // when Highborn takes town2.
        port1 = Port.CreateInstance();
        AddPOI(port1, Constants.FactionType.Neutral, 12, 6);
        port1.Rotation = 135.0f;
        port1.AddWaypoint(-1.5f, 0.0f, 13);
        port1.AddWaypoint(-4, 0.0f, 18);
        port1.AddWaypoint(-8, 0.0f, 22);
        port1.AddWaypoint(-15, 0.0f, 24);
        port1.AddWaypoint(-20, 0.0f, 22);

        port2 = Port.CreateInstance();
        AddPOI(port2, Constants.FactionType.Neutral, 21, 2);
        port2.Rotation = 135.0f;

        port1.Link(port2);

        // Idols
        ruin1 = Ruin.CreateInstance(Constants.IdolType.Random);
        AddPOI(ruin1, Constants.FactionType.None, 5, 10, true);

        ruin2 = Ruin.CreateInstance(Constants.IdolType.Random);
        AddPOI(ruin2, Constants.FactionType.None, 15, 22, true);

        // Monoliths
        Monolith monolith = Monolith.CreateInstance(SpellType.Lightning);
        AddPOI(monolith, Constants.FactionType.Neutral, 2, 10, true);

        monolith = Monolith.CreateInstance(SpellType.MagicalWard);
        AddPOI(monolith, Constants.FactionType.Neutral, 3, 24, true);

        monolith = Monolith.CreateInstance(SpellType.Enfeeble);
        AddPOI(monolith, Constants.FactionType.Neutral, 2, 19, true);

        monolith = Monolith.CreateInstance(SpellType.Lightning);
        AddPOI(monolith, Constants.FactionType.Neutral, 18, 21, true);

        // monolith1 is the only monolith kept in a field.
        monolith1 = Monolith.CreateInstance(SpellType.IceStorm);
        AddPOI(monolith1, Constants.FactionType.Neutral, 13, 12, true);

        monolith = Monolith.CreateInstance(SpellType.MagicalBoost);
        AddPOI(monolith, Constants.FactionType.Neutral, 23, 8, true);

        monolith = Monolith.CreateInstance(SpellType.PhysicalBoost);
        AddPOI(monolith, Constants.FactionType.Neutral, 18, 2, true);

        monolith = Monolith.CreateInstance(SpellType.PhysicalWard);
        AddPOI(monolith, Constants.FactionType.Neutral, 14, 19, true);        
    }

    /// <summary>
    /// Needs militia1 from CreatePOIs and sorceress1 from CreateUnits to be assigned already.
    /// </summary>
    protected override void SetAIGoals()
    {
        // Decay Island
        SetGoal(militia1, new AIGoalAttack(sorceress1));
    }

    /// <summary>
    /// Sets Name and mapManager before base.Start, then builds the default respawn controllers
    /// unless a loaded game supplied them.
    /// </summary>
    protected override void Start()
    {
        Name = "C01M07Challenge";
        Logger.LogMessage(Name + " challenge mode enabled.");

        mapManager = MapManager.instance;
        base.Start();

        // These controllers read actor and castle fields, so base.Start() must have run
        // CreateUnits and CreatePOIs before this point. Otherwise they would hold nulls. A loaded
        // game has already restored its saved controllers.
        if (!respawnControllerLoaded) {
        respawnController.Add(new RespawnController(wraith1, highbornCastle1));
        respawnController.Add(new RespawnController(wraith2, highbornCastle1));
        respawnController.Add(new RespawnController(wraith3, highbornCastle2));
        respawnController.Add(new RespawnController(wraith4, highbornCastle2));        
        RespawnController wlRespawnController = new RespawnController(WraithLord, decayCastle);
        // The WraithLord comes back after a single Decay turn start; the wraith controllers keep
        // whatever count RespawnController gives them by default.
        wlRespawnController.respawnTurns = 1;
        respawnController.Add(wlRespawnController);
        }
    }


    /// <summary>
    /// Restores the flags, levelState and the respawn list; a missing key or bad value is caught,
    /// logged as a warning and reported as false.
    /// </summary>
    public override bool Deserialize(Dictionary<string, object> dict)
    {
        base.Deserialize(dict);
        try
        {
            wraithRespawnDialog = Convert.ToBoolean(dict["wraithRespawnDialog"]);
            wraithLordDead = Convert.ToBoolean(dict["wraithLordDead"]);
            swiftJusticeAchieved = Convert.ToBoolean(dict["swiftJusticeAchieved"]);
            // levelState has to arrive as its name string, such as "PlayerTurn4"; a value of any
            // other type makes the as-cast null, so Enum.Parse throws and the method returns
            // false.
            string enumString = dict["levelState"] as string;
            levelState = (LevelStates)Enum.Parse(typeof(LevelStates), enumString);
            
            Dictionary<string, object> respawnDict = (Dictionary<string, object>)dict["respawnController"];
            // The list is cleared and the flag set before the loop, so if an entry fails part way
            // the list holds only the entries read so far and Start still skips the defaults.
            respawnController.Clear();
            respawnControllerLoaded = true;
            foreach (KeyValuePair<string, object> kvp in respawnDict)
            {
                Dictionary<string, object> rcDict = (Dictionary<string, object>)kvp.Value;
                // Each controller is rebuilt from its own sub-dictionary; the entry keys
                // themselves are not used.
                RespawnController rc = new RespawnController();
                rc.Deserialize(rcDict);
                respawnController.Add(rc);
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
    /// Adds this scene's flags, levelState and one sub-dictionary per respawn controller to the
    /// base data.
    /// </summary>
    public override Dictionary<string, object> Serialize()
    {
        Dictionary<string, object> dict = base.Serialize();
        dict.Add("wraithRespawnDialog", wraithRespawnDialog);
        dict.Add("wraithLordDead", wraithLordDead);
        dict.Add("swiftJusticeAchieved", swiftJusticeAchieved);
        // Stored as the enum value itself; Deserialize accepts it only if it comes back as the
        // name string.
        dict.Add("levelState", levelState);

        Dictionary<string, object> respawnDict = new Dictionary<string, object>();
        // Keys are numbered in list order, so the five controllers built by Start are saved as
        // respawnController0 to respawnController4.
        int i = 0;
        foreach (RespawnController rc in respawnController) 
        {
            respawnDict.Add("respawnController" + i.ToString(), rc.Serialize());
            i++;
        }

        dict.Add("respawnController", respawnDict);

        return dict;
    }
}
