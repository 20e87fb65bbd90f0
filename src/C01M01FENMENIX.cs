/*
 * Sets up a small Conquest 1 Mission 1 scene. It places three Decay knights in a row facing three
 * Highborn knights, three Highborn archers to the east, a Tesla and a Paladin with a fixed
 * movement rate, plus three Decay towns and a physical-boost monolith. Most event callbacks only
 * forward to BaseScene. The scene adds no AI goals and saves no state of its own. Start records an
 * undo save after the base setup.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

using Bridaro.Common;

/// <summary>
/// Conquest 1, Mission 1
/// </summary>
public class C01M01FENMENIX : BaseScene
{
    #region Actors

    private Actor archie;				// paladin
    private Actor zapper;				// tesla

    #endregion Actors

    #region Structures

    private Structure town1;
    private Structure town2;
    private Structure town3;

    private Structure monolithPB1;		// physical boost

    #endregion Structures

    /// <summary>
    /// Sets how many knights each side and how many archers CreateUnits makes: with 3, there are
    /// nine actors from the loop.
    /// </summary>
    private int fighters = 3;
    private List<Actor> baddies = new List<Actor>();
    private List<Actor> goodies = new List<Actor>();
    private List<Actor> archers = new List<Actor>();

    #region Generic

    protected override string CompletionAchievement
    {
        get { return String.Empty; }
    }

    protected override string NextMission
    {
        // Names the following mission by converting the Missions enum member to its string.
        get { return Missions.C01M02.ToString(); }
    }

    protected override string ThisMission
    {
        // Matches the Name set in Start.
        get { return "C01M01FENMENIX"; }
    }

    #endregion Generic

    #region Event Callbacks

    protected override void OnDialogQueueEmpty()
    {
        base.OnDialogQueueEmpty();

        // Fail or win
        if (missionState != MissionStates.Playing)
        {
            // Returning here skips ResumeTurn once the mission is decided; otherwise play resumes
            // after each dialog.
            MissionOver(missionState == MissionStates.Won);
            return;
        }

        ResumeTurn();
    }

    protected override void OnSpellCast(Spell spell, Constants.FactionType castingFaction)
    {
        base.OnSpellCast(spell, castingFaction);
    }

    protected override void Start()
    {
        Name = "C01M01FENMENIX";
        mapManager = MapManager.instance;
        base.Start();
        // Saves through UndoManager after base.Start has returned, so the saved point follows the
        // base scene setup.
        UndoManager.Instance.Save();
    }

    protected override void OnSceneStart()
    {
    }

    protected override void OnTurnBegan(Constants.FactionType faction, int turn)
    {
        base.OnTurnBegan(faction, turn);
    }

    protected override void OnTownCaptured(Structure town, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
        base.OnTownCaptured(town, oldFaction, newFaction);
    }

    protected override void OnCameraPanFinished()
    {
        base.OnCameraPanFinished();
    }

    protected override void OnActorDied(Actor actor, Actor attacker)
    {
        base.OnActorDied(actor, attacker);
    }

    protected override void OnActorEnteredForest(Actor actor, Map.Cell cell, int forestID)
    {
    }

    #endregion Event Callbacks

    #region Setup

    protected override void CreateUnits()
    {
        // Goodies
        for (int i = 0; i < fighters; i++)
        {
            baddies.Add(Actor.CreateInstance(Constants.UnitType.Knight));
            // Last() returns the actor just added. For i = 0, 1, 2, baddies go to (1,3), (2,3) and
            // (3,3), and goodies to the row below at (1,2) to (3,2).
            AddActor(baddies.Last(), Constants.FactionType.Decay, i + 1, 3);
            // Sets the Unity GameObject name, so the actors appear as baddie0, goodie0, archer0
            // and so on.
            baddies.Last().GameObject.name = String.Format("baddie{0}", i);

            goodies.Add(Actor.CreateInstance(Constants.UnitType.Knight));
            AddActor(goodies.Last(), Constants.FactionType.Highborn, i + 1, 2);
            goodies.Last().GameObject.name = String.Format("goodie{0}", i);

            archers.Add(Actor.CreateInstance(Constants.UnitType.Archer));
            // Archers sit apart at (10,6), (11,6) and (12,6).
            AddActor(archers.Last(), Constants.FactionType.Highborn, i + 10, 6);
            archers.Last().GameObject.name = String.Format("archer{0}", i);
        }

        // Zapper
        zapper = Actor.CreateInstance(Constants.UnitType.Tesla);
        // The Tesla takes (4,2), the cell just past the last goodie at (3,2).
        AddActor(zapper, Constants.FactionType.Highborn, 4, 2);

        // Paladeen
        archie = Hero.CreateInstance(Constants.UnitType.Paladin);
        AddActor(archie, Constants.FactionType.Highborn, 4, 1);
        archie.Rotation = 180f;
        // Replaces the hero's movement rate with a fixed value of 100.
        archie.MovementRateAccessor = new AdjustableProperty(100f);
    }

    protected override void CreatePOIs()
    {
        town1 = (Structure)Structure.CreateInstance(Constants.PoiType.Town);
        AddPOI(town1, Constants.FactionType.Decay, 4, 12);
        town1.Rotation = 115f;
        SetTag(town1, "town1");

        town2 = (Structure)Structure.CreateInstance(Constants.PoiType.Town);
        AddPOI(town2, Constants.FactionType.Decay, 7, 7);
        town2.Rotation = 45f;
        SetTag(town2, "town2");

        town3 = (Structure)Structure.CreateInstance(Constants.PoiType.Town);
        AddPOI(town3, Constants.FactionType.Decay, 12, 5);
        town3.Rotation = 70f;
        SetTag(town3, "town3");

        // The physical-boost monolith is named with its Name property, not with SetTag like the
        // towns.
        monolithPB1 = (Monolith)Monolith.CreateInstance(SpellType.PhysicalBoost);
        AddPOI(monolithPB1, Constants.FactionType.Neutral, 2, 1);
        monolithPB1.Rotation = 135f;
        monolithPB1.Name = "monolithPB1";
    }

    protected override void SetAIGoals()
    {
    }

    #endregion Setup

    #region Serialization

    public override bool Deserialize(Dictionary<string, object> dict)
    {
        // Ignores the base result and always reports success, because this scene keeps no state of
        // its own.
        base.Deserialize(dict);
        return true;
    }

    public override Dictionary<string, object> Serialize()
    {
        Dictionary<string, object> dict = base.Serialize();

        return dict;
    }

    #endregion
}//end class
