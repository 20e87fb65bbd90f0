/*
 * Runs one scripted mission: it places both sides' units and structures, gives the enemy AI its
 * goals, and answers game events with queued dialogue, win or loss, and two achievement checks.
 * Most event handlers pause the turn, queue speaker lines and show them; OnDialogQueueEmpty later
 * resumes play or ends the mission, depending on missionState. The boss's arrival takes two steps:
 * OnTownCaptured sets spawningMinotaur and starts a camera pan, and OnCameraPanFinished uses that
 * flag to place and spawn the boss. The progress flags pass through Serialize and Deserialize so a
 * loaded game does not replay dialogue or reset achievement tracking.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Bridaro.Common;

public class C01M01 : BaseScene
{
    protected override string CompletionAchievement
    {
        get { return "CHEEVO_COMPLETED_C01M01"; }
    }

    protected override string NextMission
    {
        get { return Missions.C01M02.ToString(); }
    }

    protected override string ThisMission
    {
        get { return Missions.C01M01.ToString(); }
    }

    /// <summary>
    /// archie is the player's Paladin hero and minotaur is the enemy MinotaurChampion; their deaths
    /// decide loss and victory in OnActorDied.
    /// </summary>
    private Actor archie, minotaur, minoKnights, enemyKnights1, enemyKnights2, enemyKnights3, skeleton1, skeleton2;
    private Structure town1, town2, town3, monolithLightning, monolithPhysicalBoost, monastery;
    private Actor archer1, archer2, knight1, knight2;

    private bool divineLightUsed;
    private bool firstTimeInForest = true;
    private bool spawningMinotaur;

    /// <summary>
    /// Set when the Highborn side captures any monastery or monolith; while it stays false, killing
    /// the MinotaurChampion unlocks CHEEVO_SEEING_RED.
    /// </summary>
    private bool _failedAchievementSeeingRed = false;
    /// <summary>
    /// Stays -1 until the first town capture of any faction, which sets it to 3; each later capture
    /// and the boss's death take one off. Trace: three captures give 3, 2, 1, and the kill gives 0,
    /// which unlocks the achievement. Any Highborn turn that begins while it is above 0 fails the
    /// achievement, so everything must happen within the turn of the first capture.
    /// </summary>
    private float _stuffToDoThisTurnForAchievementSeeingBlue = -1;
    private bool _failedAchievementSeeingBlue = false;

    /// <summary>
    /// Loaded in Start and instantiated over the boss and its escort when they appear.
    /// </summary>
    private GameObject _poofPrefab;

    /// <summary>
    /// Cells for the testing war machines, read as (x, y) by CreateUnits only when testing is true.
    /// </summary>
    private Vector2[] warMachines = new Vector2[] { new Vector2(4, 11),
                                                    new Vector2(8, 7),
                                                    new Vector2(11, 5),
                                                    new Vector2(10, 10),
                                                    new Vector2(11, 10)};

    private bool trampleDialogPlayed;

    /// <summary>
    /// Read from MapPickerFlags when the scene object is constructed, not at Start.
    /// </summary>
    private bool testing = MapPickerFlags.UseTestingUnits;
    private bool firstTownDialogPlayed;
    private bool secondTownDialogPlayed;

    /// <summary>
    /// This runs after every dialogue batch. Each event handler sets missionState before it shows
    /// its last lines, so a win or loss ends the mission once the player has read them. Otherwise
    /// the turn paused by the handler resumes.
    /// </summary>
    protected override void OnDialogQueueEmpty()
    {
        base.OnDialogQueueEmpty();

        if (missionState != MissionStates.Playing)
        {
            MissionOver(missionState == MissionStates.Won);
        }
        else
        {
            ResumeTurn();
        }
    }

    /// <summary>
    /// divineLightUsed suppresses the turn-2 hint. trampleDialogPlayed limits the boss's Trample
    /// reaction to the first cast, whichever faction casts it.
    /// </summary>
    protected override void OnSpellCast(Spell spell, Constants.FactionType castingFaction)
    {
        base.OnSpellCast(spell, castingFaction);

        if (spell.Type == SpellType.DivineLight)
            divineLightUsed = true;

        if (spell.Type == SpellType.Trample && !trampleDialogPlayed)
        {
            trampleDialogPlayed = true;
            PauseTurn();
            QueueDialogText(minotaur, StringTable.GetString("STORY.C01M01.FIRST_TRAMPLE_SPELL1.MINOTAUR"));
            DisplayDialog();
        }
    }

    /// <summary>
    /// Name, the map manager and the poof prefab are set before base.Start runs. The undo snapshot
    /// is taken only after it returns.
    /// </summary>
    protected override void Start()
    {
        Name = "C01M01";
        mapManager = MapManager.instance;

        _poofPrefab = Resources.Load("Effects/Poof") as GameObject;

        base.Start();
        UndoManager.Instance.Save();
    }

    /// <summary>
    /// The four opening lines play while the turn is paused; OnDialogQueueEmpty resumes it once the
    /// player has read them.
    /// </summary>
    protected override void OnSceneStart()
    {
        PanToActor(archie);
        PauseTurn();
        
        QueueDialogText(archie, StringTable.GetString("STORY.C01M01.MISSION_START1.PALADIN"));
        QueueDialogText(minotaur, StringTable.GetString("STORY.C01M01.MISSION_START2.MINOTAUR"));
        QueueDialogText(archie, StringTable.GetString("STORY.C01M01.MISSION_START3.PALADIN"));
        QueueDialogText(archie, StringTable.GetString("STORY.C01M01.MISSION_START4.PALADIN"));
       
        DisplayDialog();
    }

    /// <summary>
    /// Each Highborn turn start is also the checkpoint for the SeeingBlue counter.
    /// </summary>
    protected override void OnTurnBegan(Constants.FactionType faction, int turn)
    {
        base.OnTurnBegan(faction, turn);

        if (faction == Constants.FactionType.Highborn)
        {
            // The map spell hint appears on turn 2 only if Divine Light has not been cast by then.
            if (turn == 2 && !divineLightUsed)
            {
                PauseTurn();
                
                QueueDialogText(archie, StringTable.GetString("STORY.C01M01.MAP_SPELL_MENTION1.PALADIN"));
                QueueDialogText(archie, StringTable.GetString("STORY.C01M01.MAP_SPELL_MENTION1.PALADIN2"));                
                DisplayDialog();
            }

            // A positive value means towns or the boss remain when a new Highborn turn starts, so
            // the achievement is lost for good.
            if(_stuffToDoThisTurnForAchievementSeeingBlue > 0)
                _failedAchievementSeeingBlue = true;
        }
    }

    /// <summary>
    /// These overrides do not call the base handler and only record the capture for the SeeingRed
    /// achievement.
    /// </summary>
    protected override void OnMonasteryCaptured(Structure monestary, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
        if (newFaction == Constants.FactionType.Highborn) _failedAchievementSeeingRed = true;
    }

    protected override void OnMonolithCaptured(Structure monolith, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
        if (newFaction == Constants.FactionType.Highborn) _failedAchievementSeeingRed = true;
    }

    /// <summary>
    /// The counter changes before any faction check, so captures by either side move it.
    /// </summary>
    protected override void OnTownCaptured(Structure town, Constants.FactionType oldFaction, Constants.FactionType newFaction)
    {
        if (_stuffToDoThisTurnForAchievementSeeingBlue == -1)
        {
            _stuffToDoThisTurnForAchievementSeeingBlue = 3;
        }
        else
        {
            _stuffToDoThisTurnForAchievementSeeingBlue--;
        }

        base.OnTownCaptured(town, oldFaction, newFaction);

        // Highborn towns are counted after the base handler runs. The count picks the story beat
        // below, and there are three towns in all.
        int highBornTowns = mapManager.POIs.CountOf(Constants.PoiType.Town, Constants.FactionType.Highborn);

        if (newFaction == PlayerFaction)
        {
            // Only captures by the player's faction reach this switch.
            switch (highBornTowns)
            {
                case 1:

                    // The flags stop a town lost and retaken from replaying its beat.
                    if (!firstTownDialogPlayed)
                    {
                        firstTownDialogPlayed = true;
                        PauseTurn();
                        QueueDialogText(archie, StringTable.GetString("STORY.C01M01.FIRST_TOWN_CAPTURED1.PALADIN"));
                        QueueDialogText(minotaur, StringTable.GetString("STORY.C01M01.FIRST_TOWN_CAPTURED2.MINOTAUR"));
                        DisplayDialog();
                    }
                break;
                case 2:

                    if (!secondTownDialogPlayed)
                    {
                        secondTownDialogPlayed = true;

                        // The dialogue branch depends on whether any enemy units are still alive.
                        if (mapManager.EnemyFaction.LivingActorCount == 0)
                        {
                            PauseTurn();
                            QueueDialogText(minotaur, StringTable.GetString("STORY.C01M01.NEXT_TO_LAST_TOWN_CAPTURED.UNITS_DEAD1.MINOTAUR"));
                            QueueDialogText(minotaur, StringTable.GetString("STORY.C01M01.NEXT_TO_LAST_TOWN_CAPTURED.UNITS_DEAD2.MINOTAUR"));
                            QueueDialogText(archie, StringTable.GetString("STORY.C01M01.NEXT_TO_LAST_TOWN_CAPTURED.UNITS_DEAD3.PALADIN"));
                            DisplayDialog();
                        }
                        else
                        {
                            PauseTurn();
                            QueueDialogText(minotaur, StringTable.GetString("STORY.C01M01.NEXT_TO_LAST_TOWN_CAPTURED.UNITS_ALIVE1.MINOTAUR"));
                            QueueDialogText(minotaur, StringTable.GetString("STORY.C01M01.NEXT_TO_LAST_TOWN_CAPTURED.UNITS_ALIVE2.MINOTAUR"));
                            QueueDialogText(archie, StringTable.GetString("STORY.C01M01.NEXT_TO_LAST_TOWN_CAPTURED.UNITS_ALIVE3.PALADIN"));                            
                            DisplayDialog();
                        }
                    }
                    break;
                case 3:
                    // With all three towns taken, the boss spawns only if it is not already
                    // active. The camera pan starts half a second later, and OnCameraPanFinished
                    // does the spawning once it sees spawningMinotaur.
                    if (minotaur.IsActive)
                        break;
                    PauseTurn();
                    DelayedTrigger.Execute(0.5f, () => PanZoomToActor(minotaur));
                    spawningMinotaur = true;                    
                    break;
            }
        }
    }   

    protected override void OnCameraPanFinished()
    {
        base.OnCameraPanFinished();

        // The flag is cleared first so that later camera pans do not spawn the boss again.
        if (spawningMinotaur)
        {
            spawningMinotaur = false;

            // Minion is sometimes spawning in a bad spot
            minotaur.CellPosition = MapManager.instance.NearestOpenCell(minotaur, minotaur.CellPosition);
            // Both units are moved to the nearest open cell to their preset position before they
            // are shown.
            minoKnights.CellPosition = MapManager.instance.NearestOpenCell(minoKnights, minoKnights.CellPosition);
            
            GameObject o1 = Instantiate(_poofPrefab) as GameObject;
            o1.transform.position = minotaur.GameObject.transform.position;
            // Each effect is parented to its unit, so it follows that unit's transform.
            o1.transform.parent = minotaur.GameObject.transform;
            AudioManager.Instance.playSound("map/teleporter/Unit_Appears", HBAudioType.SFX);
            
            GameObject o2 = Instantiate(_poofPrefab) as GameObject;
            o2.transform.position = minoKnights.GameObject.transform.position;
            o2.transform.parent = minoKnights.GameObject.transform;
            
            SpawnActor(minotaur);
            // The boss's attack goal on the Paladin is given again when it spawns.
            SetGoal(minotaur, new AIGoalAttack(archie));

            SpawnActor(minoKnights);

            // The turn stays paused from OnTownCaptured; the lines start after a short delay and
            // resume play when they finish.
            DelayedTrigger.Execute(0.5f, () =>
            {
                QueueDialogText(minotaur, StringTable.GetString("STORY.C01M01.DECAY_HERO_SPAWN1.MINOTAUR"));
                QueueDialogText(archie, StringTable.GetString("STORY.C01M01.DECAY_HERO_SPAWN2.PALADIN"));
                QueueDialogText(minotaur, StringTable.GetString("STORY.C01M01.DECAY_HERO_SPAWN3.MINOTAUR"));
                DisplayDialog();
            });
        }
    }

    protected override void OnActorDied(Actor actor, Actor attacker)
    {
        base.OnActorDied(actor, attacker);

        if (actor.Type == Constants.UnitType.MinotaurChampion)
        {
            // The Lich is created only as a dialogue speaker with the Decay faction; it is never
            // added to the map.
            Actor lich = Hero.CreateInstance(Constants.UnitType.Lich);
            lich.FactionType = Constants.FactionType.Decay;

            PauseTurn();
            // Setting Won before the dialogue makes OnDialogQueueEmpty call MissionOver(true)
            // after the last line.
            missionState = MissionStates.Won;

            AudioManager.Instance.playSound("music/game/victory/music_game_victory_01", HBAudioType.Music);

            QueueDialogText(minotaur, StringTable.GetString("STORY.C01M01.DECAY_HERO_KILLED.WIN1.MINOTAUR"));
            QueueDialogText(archie, StringTable.GetString("STORY.C01M01.DECAY_HERO_KILLED.WIN2.PALADIN"));
            QueueDialogText(lich, StringTable.GetString("STORY.C01M01.DECAY_HERO_KILLED.WIN3.LICH"));
            QueueDialogText(archie, StringTable.GetString("STORY.C01M01.DECAY_HERO_KILLED.WIN4.PALADIN"));
            QueueDialogText(lich, StringTable.GetString("STORY.C01M01.DECAY_HERO_KILLED.WIN5.LICH"));
            QueueDialogText(archie, StringTable.GetString("STORY.C01M01.DECAY_HERO_KILLED.WIN6.PALADIN"));
            QueueDialogText(lich, StringTable.GetString("STORY.C01M01.DECAY_HERO_KILLED.WIN7.LICH"));

            DisplayDialog();

            if (!_failedAchievementSeeingRed) PlayerServices.Instance.UnlockAchievment("CHEEVO_SEEING_RED");

            // This is the final decrement: after three town captures the counter reaches 0 here,
            // and the unlock also needs no failed turn check.
            _stuffToDoThisTurnForAchievementSeeingBlue--;

            if (!_failedAchievementSeeingBlue && _stuffToDoThisTurnForAchievementSeeingBlue == 0)
                PlayerServices.Instance.UnlockAchievment("CHEEVO_SEEING_BLUE");
        }

        if (actor.Type == Constants.UnitType.Paladin)
        {
            PauseTurn();

            // Lost makes OnDialogQueueEmpty call MissionOver(false) once these two lines have
            // played.
            missionState = MissionStates.Lost;

            AudioManager.Instance.playSound("music/game/loss/music_game_loss_01", HBAudioType.Music);

            QueueDialogText(minotaur, StringTable.GetString("STORY.C01M01.HIGHBORN_HERO_KILLED.LOSE1.MINOTAUR"));
            QueueDialogText(archie, StringTable.GetString("STORY.C01M01.HIGHBORN_HERO_KILLED.LOSE2.PALADIN"));
            DisplayDialog();
        }
    }

    /// <summary>
    /// The hint plays on the first forest entry by any player unit. Entering forest 0 or 1 gives
    /// the matching skeleton the default reaction radius, so it stops ignoring the player.
    /// </summary>
    protected override void OnActorEnteredForest(Actor actor, Map.Cell cell, int forestID)
    {
        if (firstTimeInForest && actor.FactionType == PlayerFaction)
        {
            PauseTurn();
            QueueDialogText(archie, StringTable.GetString("STORY.C01M01.FIRST_ENTER_FOREST1.PALADIN"));
            DisplayDialog();
            firstTimeInForest = false;
        }

        if (forestID == 0 && actor.FactionType == PlayerFaction)
        {
            SetReactionRadius(skeleton1, Constants.DefaultAIReactionRadius);
        }

        if (forestID == 1 && actor.FactionType == PlayerFaction)
        {
            SetReactionRadius(skeleton2, Constants.DefaultAIReactionRadius);
        }
    }

    /// <summary>
    /// Enemy units belong to Decay and player units to Highborn; player units are turned 180
    /// degrees.
    /// </summary>
    protected override void CreateUnits()
    {
        enemyKnights1 = Actor.CreateInstance(Constants.UnitType.Knight);
        AddActor(enemyKnights1, Constants.FactionType.Decay, 4, 9);
        enemyKnights1.Tag = "enemyKnights1";

        enemyKnights2 = Actor.CreateInstance(Constants.UnitType.Knight);
        AddActor(enemyKnights2, Constants.FactionType.Decay, 7, 8);
        enemyKnights2.Tag = "enemyKnights2";

        enemyKnights3 = Actor.CreateInstance(Constants.UnitType.Knight);
        AddActor(enemyKnights3, Constants.FactionType.Decay, 3, 12);
        enemyKnights3.Tag = "enemyKnights3";

        minoKnights = Actor.CreateInstance(Constants.UnitType.Knight);
        // Created with false and kept off the field until OnCameraPanFinished spawns it together
        // with the boss.
        AddActor(minoKnights, Constants.FactionType.Decay, 10, 12, false);
        minoKnights.Tag = "minoKnights";

        skeleton1 = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor(skeleton1, Constants.FactionType.Decay, 6, 6);
        skeleton1.Tag = "skeleton1";

        skeleton2 = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor(skeleton2, Constants.FactionType.Decay, 10, 9);
        skeleton2.Tag = "skeleton2";

        minotaur = Hero.CreateInstance(Constants.UnitType.MinotaurChampion);
        // Like minoKnights, the boss waits until all three towns are captured before it is
        // spawned.
        AddActor(minotaur, Constants.FactionType.Decay, 11, 12, false);
        minotaur.Tag = "minotaur";

        archer1 = Actor.CreateInstance(Constants.UnitType.Archer);
        AddActor(archer1, Constants.FactionType.Highborn, 5, 1);
        archer1.Tag = "archer1";
        archer1.Rotation = 180;

        archer2 = Actor.CreateInstance(Constants.UnitType.Archer);
        AddActor(archer2, Constants.FactionType.Highborn, 1, 2);
        archer2.Tag = "archer2";
        archer2.Rotation = 180;

        knight1 = Actor.CreateInstance(Constants.UnitType.Knight);
        AddActor(knight1, Constants.FactionType.Highborn, 5, 2);
        knight1.Tag = "knight1";
        knight1.Rotation = 180;

        knight2 = Actor.CreateInstance(Constants.UnitType.Knight);
        AddActor(knight2, Constants.FactionType.Highborn, 2, 3);
        knight2.Tag = "knight2";
        knight2.Rotation = 180;

        // The Paladin gets no Tag, unlike the other units placed here.
        archie = Hero.CreateInstance(Constants.UnitType.Paladin);
        AddActor(archie, Constants.FactionType.Highborn, 4, 3);
        archie.Rotation = 180;

        // In testing mode, five extra Highborn war machines with damage 250 to 550 are placed and
        // tagged testWarMachine1 to testWarMachine5.
        if (testing)
        {
            int warMCounter = 1;
            foreach (Vector2 loc in warMachines)
            {
                Actor wm = Actor.CreateInstance(Constants.UnitType.WarMachine);
                wm.MinDamage = 250;
                wm.MaxDamage = 550;
                AddActor(wm, Constants.FactionType.Highborn, (int)loc.x, (int)loc.y);
                wm.Tag = "testWarMachine" + warMCounter++;
            }
        }
    }

    /// <summary>
    /// All three towns start as Decay, which is why OnTownCaptured treats a count of 3 as the
    /// trigger for the boss. The monastery and both monoliths are Neutral; capturing any of them as
    /// Highborn fails SeeingRed.
    /// </summary>
    protected override void CreatePOIs()
    {
        town1 = (Structure)Structure.CreateInstance(Constants.PoiType.Town);
        AddPOI(town1, Constants.FactionType.Decay, 4, 12);
        town1.Rotation = 115;
        SetTag(town1, "town1");

        town2 = (Structure)Structure.CreateInstance(Constants.PoiType.Town);
        AddPOI(town2, Constants.FactionType.Decay, 7, 7);
        town2.Rotation = 45;
        SetTag(town2, "town2");

        town3 = (Structure)Structure.CreateInstance(Constants.PoiType.Town);
        AddPOI(town3, Constants.FactionType.Decay, 12, 5);
        town3.Rotation = 70;
        SetTag(town3, "town3");

        monastery = (Structure)Structure.CreateInstance(Constants.PoiType.Monastery);
        AddPOI(monastery, Constants.FactionType.Neutral, 11, 2);
        monastery.Rotation = 45;
        SetTag(monastery, "monastery");

        monolithLightning = (Monolith)Monolith.CreateInstance(SpellType.Lightning);
        AddPOI(monolithLightning, Constants.FactionType.Neutral, 1, 6);
        monolithLightning.Rotation = 135;
        SetTag(monolithLightning, "monolithLightning");

        monolithPhysicalBoost = (Monolith)Monolith.CreateInstance(SpellType.PhysicalBoost);
        AddPOI(monolithPhysicalBoost, Constants.FactionType.Neutral, 7, 11);
        monolithPhysicalBoost.Rotation = 315;
        SetTag(monolithPhysicalBoost, "monolithPhysicalBoost");
    }

    /// <summary>
    /// The boss attacks the Paladin from the start, and its escort guards it. Both skeletons get
    /// reaction radius 0 here until a player unit enters their forest.
    /// </summary>
    protected override void SetAIGoals()
    {
        SetGoal(enemyKnights2, new AIGoalGuard(monolithPhysicalBoost, 3));

        SetGoal(minoKnights, new AIGoalGuard(minotaur, 3));

        SetGoal(minotaur, new AIGoalAttack(archie));

        SetReactionRadius(skeleton1, 0);
        SetReactionRadius(skeleton2, 0);
    }

    /// <summary>
    /// Each key must match one written by Serialize. A missing key or failed conversion jumps to
    /// the catch block and returns false, and the fields read before the failure keep their new
    /// values.
    /// </summary>
    public override bool Deserialize(Dictionary<string, object> dict)
    {
        base.Deserialize(dict);

        try
        {
            divineLightUsed = Convert.ToBoolean(dict["divineLightUsed"]);
            firstTimeInForest = Convert.ToBoolean(dict["firstTimeInForest"]);
            spawningMinotaur = Convert.ToBoolean(dict["spawningMinotaur"]);
            _failedAchievementSeeingRed = Convert.ToBoolean(dict["failedAchievementSeeingRed"]);
            // The counter is stored as a float but restored as an integer; its values are always
            // whole numbers.
            _stuffToDoThisTurnForAchievementSeeingBlue = Convert.ToInt32(dict["stuffToDoThisTurnForAchievementSeeingBlue"]);
            _failedAchievementSeeingBlue = Convert.ToBoolean(dict["failedAchievementSeeingBlue"]);
            trampleDialogPlayed = Convert.ToBoolean(dict["trampleDialogPlayed"]);
            firstTownDialogPlayed = Convert.ToBoolean(dict["firstTownDialogPlayed"]);
            secondTownDialogPlayed = Convert.ToBoolean(dict["secondTownDialogPlayed"]);
        }
        catch
        {
            Logger.LogMessage("An error occurred deserializing Actor.", Logger.LogType.Verbose);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Adds the mission's progress flags to the base dictionary, using key names without the
    /// underscore prefix.
    /// </summary>
    public override Dictionary<string, object> Serialize()
    {
        Dictionary<string, object> dict = base.Serialize();

        dict.Add("divineLightUsed", divineLightUsed);
        dict.Add("firstTimeInForest", firstTimeInForest);
        dict.Add("spawningMinotaur", spawningMinotaur);
        dict.Add("failedAchievementSeeingRed", _failedAchievementSeeingRed);
        dict.Add("stuffToDoThisTurnForAchievementSeeingBlue", _stuffToDoThisTurnForAchievementSeeingBlue);
        dict.Add("failedAchievementSeeingBlue", _failedAchievementSeeingBlue);
        dict.Add("trampleDialogPlayed", trampleDialogPlayed);
        dict.Add("firstTownDialogPlayed", firstTownDialogPlayed);
        dict.Add("secondTownDialogPlayed", secondTownDialogPlayed);

        return dict;
    }   
}
