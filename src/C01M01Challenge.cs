/*
 * Runs a challenge version of a forest mission: the Highborn hero Archie and his escort start at
 * the south edge against Decay knights and skeletons, and three Decay keeps stand in the way.
 * CreateUnits and CreatePOIs place every actor and structure. Some are placed with a false flag
 * and appear later through SpawnActor or SpawnPOI. Dialog always follows the same pattern:
 * PauseTurn, then queued lines, then DisplayDialog, and OnDialogQueueEmpty ends the mission or
 * resumes play. Killing the minotaur wins the mission and losing the paladin loses it;
 * missionState carries that result from OnActorDied to OnDialogQueueEmpty.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Bridaro.Common;

/// <summary>
/// Conquest 1, Mission 1.
/// Decay has a forest path with a hero, decendants and patrols with fighters.
/// Highborn must save Villagers and not be smote by boss.
/// 
/// Version: Challenge Mode v1
/// 
/// </summary>
public class C01M01Challenge : BaseScene
{

    #region Actors
    private Actor archie; //made not final
    private Actor minotaur;
    private Actor minoKnights;
    private Actor enemyKnights1;
    private Actor enemyKnights2;
    private Actor enemyKnights3;
    private Actor skeleton1;
    private Actor skeleton2;
    private Actor monk;
    private Actor wizard1;
    private Actor sorc1;
    private Actor knights1;
    private Actor warmachine1;
    private Actor warmachine2;
    private Actor warmachine3;
    //testing actors
    private Actor testWarmachine1;
    private Actor testWarmachine2;
    private Actor testWarmachine3;
    #endregion

    #region Structures
    private Structure decayCastle;
    private Structure town1;
    private Structure town2;
    private Structure town3;
    private Structure keep1;
    private Structure keep2;
    private Structure keep3;

    private Structure monolithLightning;
    private Structure monolithEnfeeble;
    private Structure monastery;
    private Actor archer1;
    private Actor knight1;
    #endregion

    #region Spells
    /// <summary>
    /// Stored and restored only through Serialize and Deserialize, under the key "divineLightUsed".
    /// </summary>
    private bool divineLightUsed;
    #endregion

    #region testing variables
    private bool testMode = false; // used to control whether or not to enable testing stuff
    #endregion


    private bool firstTimeInForest = true; // This variable is used to track whether or not it is the Highborn players first time in the forest.


    /// <summary>
    /// Runs when the queued dialog has finished. Once missionState has left Playing, it reports the
    /// result to MissionOver. ResumeTurn then undoes the PauseTurn that came before each
    /// DisplayDialog.
    /// </summary>
    protected override void OnDialogQueueEmpty()
    {
        base.OnDialogQueueEmpty();

        // Fail 
        if (missionState != MissionStates.Playing)
        {
            MissionOver(missionState == MissionStates.Won);
        }

        ResumeTurn();

    }

    protected override void OnSceneStart()
    {
        // Moves the camera to the hero first, then pauses the turn for the opening line; the turn
        // resumes only when that dialog ends.
        PanToActor(archie);
        //make test warmachines HB
        if (testMode == true)
        {
            testWarmachine1 = Actor.CreateInstance(Constants.UnitType.WarMachine);
            AddActor(testWarmachine1, Constants.FactionType.Highborn, 3, 11, true);
            testWarmachine1.Rotation = 180f;

            testWarmachine2 = Actor.CreateInstance(Constants.UnitType.WarMachine);
            AddActor(testWarmachine2, Constants.FactionType.Highborn, 7, 7, true);
            testWarmachine2.Rotation = 180f;

            testWarmachine3 = Actor.CreateInstance(Constants.UnitType.WarMachine);
            AddActor(testWarmachine3, Constants.FactionType.Highborn, 10, 5, true);
            testWarmachine3.Rotation = 180f;
        }

        PauseTurn();

        // Archie
        QueueDialogText(archie, StringTable.GetString("CHALLENGE.C01M01.MISSION_START1.ARCHIE"));
        DisplayDialog();
    }

    protected override void OnKeepCaptured(Structure keep, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
        // Counts keeps held by Highborn after the capture. All three keeps start as Decay, so the
        // count goes 1, 2, 3 as the player takes them, for example keep1, then keep2, then keep3.
        int keepsRemaining = mapManager.POIs.CountOf(Constants.PoiType.Keep, Constants.FactionType.Highborn);

        // Captured correct keep, reveal castle
        if (newFaction == PlayerFaction)
        {
            // Counts 1 and 2 have no case, so only the last keep reveals the castle, and only once.
            switch (keepsRemaining)
            {
                // Reveal castle
                case 3:
                    // The minotaur is placed inactive in CreateUnits. Once SpawnActor has made it
                    // active, any later capture that still counts three leaves here without
                    // replaying the reveal.
                    if (minotaur.IsActive)
                        break;

                    PauseTurn();

                    // The camera moves before the spawn calls. The first minotaur line is queued
                    // before its units, the castle and the two war machines become visible, and
                    // DisplayDialog shows all three queued lines after the spawns.
                    PanZoomToActor(minotaur);
                    QueueDialogText(minotaur, StringTable.GetString("STORY.C01M01.DECAY_HERO_SPAWN1.MINOTAUR"));

                    // Display poi's & units
                    SpawnActor(minotaur);
                    SpawnActor(minoKnights);
                    SpawnPOI(decayCastle);

                    SpawnActor(warmachine1);
                    SpawnActor(warmachine2);

                    QueueDialogText(archie, StringTable.GetString("STORY.C01M01.DECAY_HERO_SPAWN2.PALADIN"));
                    QueueDialogText(minotaur, StringTable.GetString("STORY.C01M01.DECAY_HERO_SPAWN3.MINOTAUR"));

                    DisplayDialog();

                    break;

            }
        }
    }

    protected override void OnActorDied(Actor actor, Actor attacker)
    {
        base.OnActorDied(actor, attacker);

        // Highborn boss killed
        if (actor.Type == Constants.UnitType.MinotaurChampion)
        {
            // The lich is created only as a speaker for dialog lines; it is not passed to AddActor
            // here, so it is not placed on the map.
            Actor lich = Hero.CreateInstance(Constants.UnitType.Lich);
            lich.FactionType = Constants.FactionType.Decay;

            PauseTurn();
            // Set before the dialog so that OnDialogQueueEmpty reports a win once the lines finish.
            missionState = MissionStates.Won;

            QueueDialogText(minotaur, StringTable.GetString("STORY.C01M01.DECAY_HERO_KILLED.WIN1.MINOTAUR"));
            QueueDialogText(archie, StringTable.GetString("STORY.C01M01.DECAY_HERO_KILLED.WIN2.PALADIN"));
            QueueDialogText(lich, StringTable.GetString("STORY.C01M01.DECAY_HERO_KILLED.WIN3.LICH"));
            QueueDialogText(archie, StringTable.GetString("STORY.C01M01.DECAY_HERO_KILLED.WIN4.PALADIN"));
            QueueDialogText(lich, StringTable.GetString("STORY.C01M01.DECAY_HERO_KILLED.WIN5.LICH"));
            QueueDialogText(archie, StringTable.GetString("STORY.C01M01.DECAY_HERO_KILLED.WIN6.PALADIN"));
            QueueDialogText(lich, StringTable.GetString("STORY.C01M01.DECAY_HERO_KILLED.WIN7.LICH"));

            DisplayDialog();
        }

        // Highborn killed
        if (actor.Type == Constants.UnitType.Paladin)
        {
            // Matches on unit type rather than on the archie field; archie is the only Paladin
            // created in this scene. Setting Lost makes OnDialogQueueEmpty call MissionOver(false)
            // after the two lines.
            PauseTurn();
            missionState = MissionStates.Lost;

            QueueDialogText(minotaur, StringTable.GetString("STORY.C01M01.HIGHBORN_HERO_KILLED.LOSE1.MINOTAUR"));
            QueueDialogText(archie, StringTable.GetString("STORY.C01M01.HIGHBORN_HERO_KILLED.LOSE2.PALADIN"));

            DisplayDialog();
        }
    }


    #region Setup

    protected override void CreateUnits()
    {
        //INITIALIZE UNITS OF THE CHALLENGE HERE
        enemyKnights1 = Actor.CreateInstance(Constants.UnitType.Knight);
        // Grid coordinates come as column then row. Actors added without the trailing flag are on
        // the map from the start.
        AddActor(enemyKnights1, Constants.FactionType.Decay, 4, 9);
        enemyKnights1.Tag = "enemyKnights1";

        enemyKnights2 = Actor.CreateInstance(Constants.UnitType.Knight);
        AddActor(enemyKnights2, Constants.FactionType.Decay, 7, 8);
        enemyKnights2.Tag = "enemyKnights2";

        enemyKnights3 = Actor.CreateInstance(Constants.UnitType.Knight);
        AddActor(enemyKnights3, Constants.FactionType.Decay, 3, 12);
        enemyKnights3.Tag = "enemyKnights3";

        minoKnights = Actor.CreateInstance(Constants.UnitType.Knight);
        // Passing false keeps this guard off the board until OnKeepCaptured spawns it together
        // with the minotaur.
        AddActor(minoKnights, Constants.FactionType.Decay, 9, 12, false);
        minoKnights.Tag = "minoKnights";

        skeleton1 = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor(skeleton1, Constants.FactionType.Decay, 7, 6);
        skeleton1.Tag = "skeleton1";

        skeleton2 = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor(skeleton2, Constants.FactionType.Decay, 10, 9);
        skeleton2.Tag = "skeleton2";

        minotaur = Actor.CreateInstance(Constants.UnitType.MinotaurChampion);
        AddActor(minotaur, Constants.FactionType.Decay, 10, 12, false);
        // Trample is registered against the minotaur's faction, not against the actor.
        AddSpell(minotaur.FactionType, SpellType.Trample);
        minotaur.Tag = "minotaur";

        // active warmachines to start
        warmachine1 = Actor.CreateInstance(Constants.UnitType.WarMachine);
        // Both war machines start hidden, despite the comment above, and appear only through
        // SpawnActor in OnKeepCaptured.
        AddActor(warmachine1, Constants.FactionType.Decay, 10, 11, false);

        warmachine2 = Actor.CreateInstance(Constants.UnitType.WarMachine);
        AddActor(warmachine2, Constants.FactionType.Decay, 11, 11, false);

        // archer along river
        archer1 = Actor.CreateInstance(Constants.UnitType.Archer);
        AddActor(archer1, Constants.FactionType.Highborn, 5, 1);
        archer1.Tag = "archer1";
        archer1.Rotation = 180f;

        // knight along river
        knight1 = Actor.CreateInstance(Constants.UnitType.Knight);
        AddActor(knight1, Constants.FactionType.Highborn, 5, 2);
        knight1.Tag = "knight1";
        knight1.Rotation = 180f;

        // Archie (The player's main character)
        archie = Hero.CreateInstance(Constants.UnitType.Paladin);
        // The hero is created through Hero rather than Actor, and OnActorDied watches for the
        // Paladin type to end the mission as lost.
        AddActor(archie, Constants.FactionType.Highborn, 4, 3);
        archie.Rotation = 180f;

        // sorceress w Entangle
        sorc1 = Actor.CreateInstance(Constants.UnitType.Sorceress);
        AddActor(sorc1, Constants.FactionType.Highborn, 2, 3);
        sorc1.Rotation = 180f;

        // wizard w Sacrifice
        wizard1 = Actor.CreateInstance(Constants.UnitType.Wizard);
        AddActor(wizard1, Constants.FactionType.Highborn, 3, 2);
        wizard1.Rotation = 180f;

        // monk neutral
        monk = Actor.CreateInstance(Constants.UnitType.Monk);
        // The neutral monk is added with false, so it is not shown at start.
        AddActor(monk, Constants.FactionType.Neutral, 11, 2, false);

    }

    protected override void CreatePOIs()
    {
        // Highborn Starting Keep. Rename keeps for ease of scripting
        keep1 = (Structure)Structure.CreateInstance(Constants.PoiType.Keep);
        // All three keeps start under Decay, which is why the Highborn keep count in
        // OnKeepCaptured starts at zero.
        AddPOI(keep1, Constants.FactionType.Decay, 4, 12);
        keep1.Rotation = 90f;
        SetTag(keep1, "keep1");
        
        keep2 = (Structure)Structure.CreateInstance(Constants.PoiType.Keep);
        AddPOI(keep2, Constants.FactionType.Decay, 7, 7);
        keep2.Rotation = 45f;
        SetTag(keep2, "keep2");
        
        keep3 = (Structure)Structure.CreateInstance(Constants.PoiType.Keep);
        AddPOI(keep3, Constants.FactionType.Decay, 12, 5);
        keep3.Rotation = 0f;
        SetTag(keep3, "keep3");

        decayCastle = (Structure)Structure.CreateInstance(Constants.PoiType.Castle);
        // The castle is added hidden and is only shown by SpawnPOI when the third keep falls.
        AddPOI(decayCastle, Constants.FactionType.Decay, 11, 12, false);
        
        decayCastle.Rotation = 0f;

        monastery = (Structure)Structure.CreateInstance(Constants.PoiType.Monastery);
        AddPOI(monastery, Constants.FactionType.Neutral, 11, 2);
        monastery.Rotation = 45f;
        SetTag(monastery, "monastery");

        // Monolith instances are stored in Structure fields, so Monolith is a kind of Structure;
        // the cast only narrows the value CreateInstance returns.
        monolithLightning = (Monolith)Monolith.CreateInstance(SpellType.Lightning);
        AddPOI(monolithLightning, Constants.FactionType.Neutral, 1, 6);
        monolithLightning.Rotation = 135f;
        SetTag(monolithLightning, "monolithLightning");

        monolithEnfeeble = (Monolith)Monolith.CreateInstance(SpellType.Enfeeble);
        AddPOI(monolithEnfeeble, Constants.FactionType.Neutral, 7, 11);
        monolithEnfeeble.Rotation = 45f;
        SetTag(monolithEnfeeble, "monolithEnfeeble");

    }

    protected override void SetAIGoals()
    {
        // The goals below read minotaur, decayCastle and monolithEnfeeble, so those fields must
        // already be filled by CreateUnits and CreatePOIs. The guard radius is 3 cells each time.
        Debug.Log("Section 1");

        #region Decay AI Goals

        // defend from archer
        SetGoal(enemyKnights2, new AIGoalGuard(monolithEnfeeble, 3));

        // defend dominant boss, temporary while boss  battle scripted
        SetGoal(minoKnights, new AIGoalGuard(minotaur, 3));

        // defend castle
        SetGoal(minotaur, new AIGoalGuard(decayCastle, 3));

        // have minotaur focus on hero then on his own guys (actors have default 0 attack range)
        SetReactionRadius(minotaur, 3);

        // keep skelies stationary (actors have default 0 attack range)
        SetReactionRadius(skeleton1, 0);
        // The two Debug.Log calls mark the start and end of goal setup in the log.
        SetReactionRadius(skeleton2, 0);

        Debug.Log("Section 2");

        #endregion Decay AI Goals
    }

    #endregion Setup

    protected override void Start()
    {
        // Forest game, force sceneName
        Name = "C01M01Challenge";
        // Name is forced before base.Start, and mapManager is taken from the MapManager singleton.
        // OnKeepCaptured later reads mapManager.POIs.
        Logger.LogMessage(Name + " challenge mode enabled.");
        mapManager = MapManager.instance;
        base.Start();
    }

    // state variables
    public override bool Deserialize(Dictionary<String, object> dict)
    {
        // The result of base.Deserialize is not checked. Only the two keys read below decide the
        // return value.
        base.Deserialize(dict);
        try
        {
            // Both keys must be present. A missing key raises an exception, which the catch turns
            // into a false return. Keys must match the names written by Serialize.
            divineLightUsed = Convert.ToBoolean(dict["divineLightUsed"]);
            firstTimeInForest = Convert.ToBoolean(dict["firstTimeInForest"]);
        }
        catch
        {
            Logger.LogMessage("An error occurred deserializing Actor.", Logger.LogType.Verbose);
            return false;
        }
        return true;
    }
    public override Dictionary<String, object> Serialize()
    {
        Dictionary<String, object> dict = base.Serialize();
        //write to dictionary here
        dict.Add("divineLightUsed", divineLightUsed);
        // Dictionary.Add throws if the base dictionary already holds either key, so these names
        // must stay distinct from the base class's keys.
        dict.Add("firstTimeInForest", firstTimeInForest);
        return dict;
    }
}//end class 
