/*
 * Runs a challenge-mode mission scene on top of BaseScene: it places heroes, Decay units and map
 * features, then answers engine callbacks to drive dialog, traps, respawns and win or loss.
 * Movement arms firespouts through a flood fill, sends actors on quicksand cells to a paired cell,
 * and fires one-shot dialogs when a non-enemy actor enters a trigger cell set. At the start of
 * each Decay turn, armed firespouts ignite and dead units count down to respawn. Each dialog
 * pauses the turn, and OnDialogQueueEmpty either resumes it or ends the mission once missionState
 * has left Playing. Flags, trigger sets, ruin state and respawn controllers are saved by Serialize
 * and restored by Deserialize, which clears the sets Start builds, so they must already exist.
 */
using System.Collections.Generic;
using System.Text;

using Bridaro;
using Bridaro.Common;


#region C01M03Challenge
public class C01M03Challenge : BaseScene {
    #region Private Variables
    // units
    private Actor Archie;
    private Actor Icky;
    private Actor Trillian;
    private Actor dwarf01;
    private Actor dwarf02;
    private Actor skeleton01;
    private Actor skeleton02;
    private Actor skeletalMage01;
    private Actor skeletalMage02;
    private Actor wildWorm01;
    private Actor wildWorm02;
    private Actor wildWorm03;
    private Actor wildWorm04;
    private Actor wildWorm05;
    private Actor fleshHorror01;
    private Actor fleshHorror02;
    private Actor fleshHorror03;
    private Actor fleshHorror04;
    private Actor fleshHorror05;

    // structures
    private PointOfInterest firespout1;
    private PointOfInterest firespout2;
    private PointOfInterest firespout3;
    private PointOfInterest firespout4;
    private PointOfInterest firespout5;
    private PointOfInterest firespout6;
    private PointOfInterest firespout7;
    private PointOfInterest firespout8;
    private PointOfInterest firespout9;
    private PointOfInterest firespout10;
    private PointOfInterest firespout11;
    private PointOfInterest firespout12;
    private PointOfInterest firespout13;
    private PointOfInterest ruin1;
    private PointOfInterest ruin2;
    private PointOfInterest ruin3;
    private Structure monastery1;
    private Structure monastery2;
    private Monolith monolith1;
    private Monolith monolith2;
    private Monolith monolith3;
    private Monolith monolith4;
    private Port port1;
    private Port port2;
    private PointOfInterest town1;

    // state 
    private bool firstQuicksandPlayed;
    /// <summary>
    /// Keeps the port dialog to a single showing: OnActorDied stops raising portAreaActorsDead once
    /// it is true, and OnCombatEnded checks it before playing the dialog.
    /// </summary>
    private bool portDialogPlayed;
    /// <summary>
    /// Raised by OnActorDied once the three port-area guards are all inactive, then consumed and
    /// cleared by OnCombatEnded, so the dialog waits until the fight is over.
    /// </summary>
    private bool portAreaActorsDead;

    #endregion

    #region Defines
    /// <summary>
    /// OnRuinIdolAwarded casts the idol effect type straight into this enum, and an explicit enum
    /// cast maps by number: by declaration order Attack is 0, Defense 1, Movement 2 and None 3.
    /// Reordering members changes which dialog a captured idol plays.
    /// </summary>
    private enum RuinCaptureStates {
        Attack,
        Defense,
        Movement,
        None
    }
    #endregion
    #region Private Variables
    /// <summary>
    /// Trigger regions for one-shot dialogs. Each set is emptied when it fires, so a Count of zero
    /// also records that the dialog has played, and Serialize saves only that count.
    /// </summary>
    private HashSet<CellPos> cellSet1;
    private HashSet<CellPos> cellSet2;
    private HashSet<CellPos> cellSet3;
    /// <summary>
    /// Written when an idol is awarded and read, then reset, when the spell window clears. None
    /// means no idol dialog is pending.
    /// </summary>
    private RuinCaptureStates ruinCaptureState = RuinCaptureStates.None;
    /// <summary>
    /// One controller per respawning Decay unit. Start fills it with defaults, and Deserialize
    /// replaces it with the saved controllers.
    /// </summary>
    List<RespawnController> respawnController=new List<RespawnController>();
    /// <summary>
    /// Set by Deserialize so that Start does not add its default controllers on top of the loaded
    /// ones.
    /// </summary>
    bool respawnControllerLoaded;
    /// <summary>
    /// Source-cell to destination-cell pairs, checked after every move.
    /// </summary>
    private QuicksandCells quicksandCells;
    #endregion

    #region Event Handling & Overrides
    /// <summary>
    /// Waits until the spell window closes after an idol capture, then plays the one dialog that
    /// matches the recorded idol. It resets the state to None so the dialog does not repeat; None
    /// causes no pause and no dialog.
    /// </summary>
    protected override void OnSpellWindowCleared() {
        base.OnSpellWindowCleared();

        switch (ruinCaptureState) {
            case RuinCaptureStates.Attack:
                // Each dialog pauses the turn first; OnDialogQueueEmpty resumes it once the queue
                // drains.
                PauseTurn();
                QueueDialogText("Missing Text Speaker", "Missing text for ATTACK idol.", Constants.FactionType.Highborn, string.Empty, false);
                DisplayDialog();
                ruinCaptureState = RuinCaptureStates.None;
                break;

            case RuinCaptureStates.Defense:
                PauseTurn();
                QueueDialogText("Missing Text Speaker", "Missing text for DEFENSE idol.", Constants.FactionType.Highborn, string.Empty, false);
                DisplayDialog();
                ruinCaptureState = RuinCaptureStates.None;
                break;

            case RuinCaptureStates.Movement:
                PauseTurn();
                QueueDialogText("Missing Text Speaker", "Missing text for MOVEMENT idol.", Constants.FactionType.Highborn, string.Empty, false);
                DisplayDialog();
                ruinCaptureState = RuinCaptureStates.None;
                break;
        }
    }

    /// <summary>
    /// Every dialog in this scene finishes here. If OnActorDied has set Won or Lost, the mission
    /// ends with MissionOver(true) or MissionOver(false) instead of resuming. For example, Icky's
    /// death sets Won, the four lines play, and then MissionOver(true) runs.
    /// </summary>
    protected override void OnDialogQueueEmpty() {
        base.OnDialogQueueEmpty();
        
        if (missionState != MissionStates.Playing) {
            MissionOver(missionState == MissionStates.Won);
        }
        else {
            ResumeTurn();
        }
    }

    /// <summary>
    /// Plays the port hint only after combat ends, so it never interrupts a fight. The pending flag
    /// is cleared and portDialogPlayed is set, so this can happen only once.
    /// </summary>
    protected override void OnCombatEnded() {
        base.OnCombatEnded();

        if (portAreaActorsDead && !portDialogPlayed) {
            portAreaActorsDead = false;
            PauseTurn();
            QueueDialogText("Missing Text Speaker", "There's a port over there. Let's see where it goes.", Constants.FactionType.Highborn, string.Empty, false);
            DisplayDialog();
            portDialogPlayed = true;
        }
    }

    protected override void OnSceneStart() {
        PanToActor(Archie);
    }

    /// <summary>
    /// Only Decay turn starts are handled here: armed firespouts ignite, then the respawn timers of
    /// dead units tick down.
    /// </summary>
    protected override void OnTurnBegan( Constants.FactionType faction, int turn ) {
        if( faction == Constants.FactionType.Decay ) {
            // keep firespouts armed
            foreach( PointOfInterest poi in mapManager.POIs ) {
                Firespout firespout = poi as Firespout;
                // Armed is set by the flood fill in OnActorMoved, so a firespout only fires after
                // something has moved next to it.
                if( firespout != null && firespout.Armed ) {
                    firespout.Ignite();
                }
            }

            // respawn dead units
            foreach( RespawnController unit in respawnController ) {
                // Timers tick only while a unit is dead, and the unit returns on the turn its
                // count reaches exactly zero. For example, respawnTurns 2 becomes 1 on the next
                // Decay turn start and 0 on the one after, when Respawn runs.
                if( unit.isDead ) {
                    unit.respawnTurns--;
                    if( unit.respawnTurns == 0 ) {
                        unit.Respawn();
                        // A respawned unit gets a fresh attack goal by type: WildWorms go for
                        // Archie and FleshHorrors for Trillian. Any other type comes back with no
                        // goal, since SetAIGoals assigns none.
                        if( unit.actor.Type == Constants.UnitType.WildWorm ) {
                            SetGoal( unit.actor, new AIGoalAttack( Archie ) );
                        }
                        if( unit.actor.Type == Constants.UnitType.FleshHorror ) {
                            SetGoal( unit.actor, new AIGoalAttack( Trillian ) );
                        }
                    }
                }
            }

        }
    }

    protected override void OnTurnEnded( Constants.FactionType faction, int turn ) {
        // save the map at the end of turn 2
        if( faction == 0 && turn == 2 ) {
            Serialize();
        }
    }

    /// <summary>
    /// Only a capture of town1 by the player faction counts. It turns the two dwarves, placed on
    /// Decay beside the town, to the player's side through ConvertActor.
    /// </summary>
    protected override void OnTownCaptured( Structure town, Constants.FactionType oldFaction, Constants.FactionType newFaction ) {
        if( town == town1 && newFaction == PlayerFaction ) {
            PauseTurn();
            QueueDialogText("Missing Text Speaker", "Dwarf town liberated.", Constants.FactionType.Highborn, string.Empty, false);
            DisplayDialog();
            ConvertActor( dwarf01 );
            ConvertActor( dwarf02 );
        }
    }

    /// <summary>
    /// Archie's or Trillian's death sets Lost and Icky's death sets Won. The state is set before
    /// the dialog is queued, so OnDialogQueueEmpty ends the mission after the last line.
    /// </summary>
    protected override void OnActorDied(Actor actor, Actor attacker) {
        base.OnActorDied(actor, attacker);

        if (actor == Archie) {
            missionState = MissionStates.Lost;
            PauseTurn();
            QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.MISSION.LOSS.ARCHIE.KILLED1.ARCHIE"));
            DisplayDialog();
        }

        if (actor == Trillian) {
            missionState = MissionStates.Lost;
            PauseTurn();
            QueueDialogText(Trillian, StringTable.GetString("STORY.C01M03.MISSION.LOSS.TRILLIAN.KILLED1.TRILLIAN"));
            DisplayDialog();
        }

        if (actor == Icky) {
            missionState = MissionStates.Won;
            PauseTurn();
            QueueDialogText(Icky, StringTable.GetString("STORY.C01M03.MISSION.WIN.BOGBEAST.KILLED1.BOG_BEAST"));
            QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.MISSION.WIN.BOGBEAST.KILLED2.ARCHIE"));
            QueueDialogText(Icky, StringTable.GetString("STORY.C01M03.MISSION.WIN.BOGBEAST.KILLED3.BOG_BEAST"));
            QueueDialogText(Archie, StringTable.GetString("STORY.C01M03.MISSION.WIN.BOGBEAST.KILLED4.ARCHIE"));
            DisplayDialog();
        }

        // Checked on every death, not only deaths of the guards. It raises the flag once
        // skeleton02 and both skeletal mages are inactive and the port dialog has not played;
        // OnCombatEnded then shows it.
        if( !skeleton02.IsActive && !skeletalMage01.IsActive && !skeletalMage02.IsActive && !portDialogPlayed ) {
            portAreaActorsDead = true;
        }
    }

    /// <summary>
    /// Flood-fill callback: every cell may be entered.
    /// </summary>
    private bool CanPassThrough(Map.Cell cell) {
        return true;
    }

    /// <summary>
    /// Flood-fill callback: each step costs 1.
    /// </summary>
    private int NodeCost(Map.Cell cell) {
        return 1;
    }

    /// <summary>
    /// Flood-fill callback: a cell counts only if its point of interest is a Firespout. Subclasses
    /// can override this to arm other cells.
    /// </summary>
    virtual protected bool CellIsAffected(Map.Cell cell) {
        return ( cell.POI != null && cell.POI.Type == Constants.PoiType.Firespout );
    }
    
    /// <summary>
    /// Skipped while Loading, so restoring saved positions does not arm firespouts, send actors
    /// through quicksand or fire dialogs. The steps run in order: arm nearby firespouts, log stats,
    /// handle quicksand (which returns early), stop for enemy actors, then check the trigger
    /// regions.
    /// </summary>
    protected override void OnActorMoved(Actor actor, Map.Cell cell) {
        if( Loading ) {
            return;
        }

        base.OnActorMoved( actor, cell );

        // flood fill firespouts
        List<Map.Cell> cells = Map.instance.pathfinder.FloodOutwards( 
                cell,
                0, 1, 
                CanPassThrough,
                CellIsAffected,
                NodeCost 
            );
        // Any firespout among the cells the flood returns is armed, and it ignites at the next
        // Decay turn start.
        foreach( Map.Cell affectedCell in cells ) {
            Firespout firespout = affectedCell.POI as Firespout;
            if( firespout != null ) {
                firespout.Armed = true;
            }
        }

        Logger.LogMessage(
            actor.ToString() 
            + " movement rate is " + actor.MovementRate 
            + ", PD is " + actor.PhysicalDefense
            + ", MD is " + actor.MagicalDefense
        );

        // trigger quicksand
        PortCell quicksand = this.quicksandCells.FindByCell( cell );
        // Quicksand applies to actors of every faction. After sending the actor on, the method
        // returns, so trigger regions are never checked for the cell it stepped on. For example,
        // moving onto (12,6) places the actor at the open cell nearest (10,4).
        if (quicksand != null) {
            if( !firstQuicksandPlayed ) {
                firstQuicksandPlayed = true;
            }
            Logger.LogMessage( "Quicksand porting " + actor.Name + " to " + quicksand.ToCell.x + ", " + quicksand.ToCell.y );
            quicksand.PortActor( actor );
            return;
        }
        else {
            // Enemy-faction actors stop here, so only non-enemy actors can fire the trigger
            // dialogs below.
            if (actor.FactionType == EnemyFaction)
                return;
        }

        // trigger dwarf visibility
        CellPos p;
        // Builds a key from the cell's coordinates for lookup in the trigger sets.
        p = new CellPos();
        p.x = cell.x;
        p.y = cell.y;

        // Clearing the set makes this one-shot, and the Count test skips the lookup once the set
        // has fired.
        if (cellSet1.Count > 0 && cellSet1.Contains(p)) {
            cellSet1.Clear();
            PauseTurn();
            QueueDialogText("Missing Text Speaker", 
                "I smell dwarves! Maybe we should check out that quicksand over there.", 
                Constants.FactionType.Highborn, string.Empty, false);
            DisplayDialog();
        }

        // trigger port visibility
        if (cellSet2.Count > 0 && cellSet2.Contains(p)) {
            cellSet2.Clear();
            PauseTurn();
            QueueDialogText("Missing Text Speaker", "I wonder where this goes...", Constants.FactionType.Highborn, string.Empty, false);
            DisplayDialog();
        }

        // trigger death dialog
        if (cellSet3.Count > 0 && cellSet3.Contains(p)) {
            cellSet3.Clear();
            PauseTurn();
            QueueDialogText(Trillian, StringTable.GetString("STORY.C01M04.STEALTH_SKILL2.TRILLIAN"));
            DisplayDialog();
        }
    }

    /// <summary>
    /// Only records which idol was won. The dialog is deferred to OnSpellWindowCleared, so it shows
    /// after the spell window closes.
    /// </summary>
    protected override void OnRuinIdolAwarded(IdolEffect effect) {
        base.OnRuinIdolAwarded(effect);

        ruinCaptureState = (RuinCaptureStates)effect.Type;
    }

    /// <summary>
    /// The three units given a reaction radius of 0 in CreateUnits wake up with a radius of 4 when
    /// any actor enters their forest. Forest IDs other than 0, 1 and 3 have no effect.
    /// </summary>
    protected override void OnActorEnteredForest(Actor actor, Map.Cell cell, int forestID) {
        if( forestID == 0 ) {
            SetReactionRadius( skeleton01, 4 );
        }

        if( forestID == 1 ) {
            SetReactionRadius( wildWorm03, 4 );
        }

        if( forestID == 3 ) {
            SetReactionRadius( fleshHorror03, 4 );
        }
    }

    #endregion

    #region Object Lifecycle

    /// <summary>
    /// Places every unit with a faction and an (x, y) cell, sets its reaction radius, and tags it
    /// by name. Units with radius 0 stay passive until OnActorEnteredForest raises it.
    /// </summary>
    protected override void CreateUnits() {
        // Hero Units
        #region Bog Beast
        // decay hero
        Icky = Hero.CreateInstance( Constants.UnitType.BogBeast );
        AddActor( Icky, Constants.FactionType.Decay, 23, 5 );
        SetReactionRadius( Icky, 5 );
        #endregion

        // Other Units
        #region Skeleton
        skeleton01 = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor( skeleton01, Constants.FactionType.Decay, 1, 5 );
        // Dormant until forest 0 is entered.
        SetReactionRadius( skeleton01, 0 );
        skeleton01.Tag = "skeleton01";

        skeleton02 = Actor.CreateInstance(Constants.UnitType.Skeleton);
        AddActor( skeleton02, Constants.FactionType.Decay, 14, 1 );
        SetReactionRadius( skeleton02, 3 );
        skeleton02.Tag = "skeleton02";
        #endregion

        #region Skeletal Mage
        skeletalMage01 = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
        AddActor( skeletalMage01, Constants.FactionType.Decay, 14, 0 );
        SetReactionRadius( skeletalMage01, 3 );
        skeletalMage01.Tag = "skeletalMage01";

        skeletalMage02 = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
        AddActor( skeletalMage02, Constants.FactionType.Decay, 15, 1 );
        SetReactionRadius( skeletalMage02, 3 );
        skeletalMage02.Tag = "skeletalMage02";
        #endregion

        #region Dwarf
        dwarf01 = Actor.CreateInstance(Constants.UnitType.Dwarf);
        // The dwarves start on Decay next to town1 (16,10), and OnTownCaptured converts them when
        // the player takes the town.
        AddActor( dwarf01, Constants.FactionType.Decay, 16, 9 );
        SetReactionRadius( dwarf01, 3 );
        dwarf01.Tag = "dwarf01";

        dwarf02 = Actor.CreateInstance(Constants.UnitType.Dwarf);
        AddActor( dwarf02, Constants.FactionType.Decay, 15, 10 );
        SetReactionRadius( dwarf02, 3 );
        dwarf02.Tag = "dwarf02";
        #endregion

        #region WildWorm
        wildWorm01 = Actor.CreateInstance( Constants.UnitType.WildWorm );
        AddActor( wildWorm01, Constants.FactionType.Decay, 2, 1 );
        SetReactionRadius( wildWorm01, 5 );
        wildWorm01.Tag = "wildWorm01";

        wildWorm02 = Actor.CreateInstance( Constants.UnitType.WildWorm );
        AddActor( wildWorm02, Constants.FactionType.Decay, 3, 0 );
        SetReactionRadius( wildWorm02, 5 );
        wildWorm02.Tag = "wildWorm02";

        wildWorm03 = Actor.CreateInstance( Constants.UnitType.WildWorm );
        AddActor( wildWorm03, Constants.FactionType.Decay, 7, 2 );
        SetReactionRadius( wildWorm03, 0 );
        wildWorm03.Tag = "wildWorm03";

        wildWorm04 = Actor.CreateInstance( Constants.UnitType.WildWorm );
        AddActor( wildWorm04, Constants.FactionType.Decay, 23, 7 );
        SetReactionRadius( wildWorm04, 5 );
        wildWorm04.Tag = "wildWorm04";

        wildWorm05 = Actor.CreateInstance( Constants.UnitType.WildWorm );
        AddActor( wildWorm05, Constants.FactionType.Decay, 21, 2 );
        SetReactionRadius( wildWorm05, 5 );
        wildWorm05.Tag = "wildWorm05";
        #endregion

        #region FleshHorror
        fleshHorror01 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
        AddActor( fleshHorror01, Constants.FactionType.Decay, 8, 10 );
        SetReactionRadius( fleshHorror01, 5 );
        fleshHorror01.Tag = "fleshHorror01";

        fleshHorror02 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
        AddActor( fleshHorror02, Constants.FactionType.Decay, 10, 9 );
        SetReactionRadius( fleshHorror02, 5 );
        fleshHorror02.Tag = "fleshHorror02";

        fleshHorror03 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
        AddActor( fleshHorror03, Constants.FactionType.Decay, 12, 9 );
        SetReactionRadius( fleshHorror03, 0 );
        fleshHorror03.Tag = "fleshHorror03";

        fleshHorror04 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
        AddActor( fleshHorror04, Constants.FactionType.Decay, 23, 2 );
        SetReactionRadius( fleshHorror04, 5 );
        fleshHorror04.Tag = "fleshHorror04";

        fleshHorror05 = Actor.CreateInstance( Constants.UnitType.FleshHorror );
        AddActor( fleshHorror05, Constants.FactionType.Decay, 23, 0 );
        SetReactionRadius( fleshHorror05, 5 );
        fleshHorror05.Tag = "fleshHorror05";
        #endregion

        #region Human
        // The two heroes are added last and keep their default reaction radius. Either one dying
        // loses the mission.
        Archie = Hero.CreateInstance( Constants.UnitType.Paladin );
        AddActor( Archie, Constants.FactionType.Highborn, 2, 10 );

        Trillian = Hero.CreateInstance( Constants.UnitType.Rogue );
        AddActor( Trillian, Constants.FactionType.Highborn, 1, 9 );
        #endregion
    }

    /// <summary>
    /// Places the town, monasteries, ruins, linked ports, firespout fences and monoliths, each with
    /// a faction, a cell and a name tag.
    /// </summary>
    protected override void CreatePOIs() {
        #region Town
        town1 = Structure.CreateInstance( Constants.PoiType.Town );
        AddPOI( town1, Constants.FactionType.Decay, 16, 10 );
        town1.Rotation = 45f;
        SetTag(town1, "town1");
        #endregion

        #region Monastery
        monastery1 = (Structure)Structure.CreateInstance( Constants.PoiType.Monastery );
        AddPOI( monastery1, Constants.FactionType.Highborn, 1, 11 );
        // The player's monastery spawns a unit immediately at scene setup.
        monastery1.SpawnUnit();
        SetTag(monastery1, "monastery1");

        monastery2 = (Structure)Structure.CreateInstance( Constants.PoiType.Monastery );
        AddPOI( monastery2, Constants.FactionType.Neutral, 5, 0 );
        SetTag(monastery2, "monastery2");
        #endregion

        #region Ruins
        // capture for dialog
        ruin1 = Ruin.CreateInstance( Constants.IdolType.Defense );
        AddPOI( ruin1, Constants.FactionType.None, 0, 7 );
        SetTag(ruin1, "ruin1");

        // capture for firespout dialog
        ruin2 = Ruin.CreateInstance( Constants.IdolType.Movement );
        AddPOI( ruin2, Constants.FactionType.None, 11, 4 );
        SetTag(ruin2, "ruin2");

        // capture for death dialog
        ruin3 = Ruin.CreateInstance( Constants.IdolType.Attack );
        AddPOI( ruin3, Constants.FactionType.None, 23, 10 );
        SetTag(ruin3, "ruin3");
        #endregion

        #region Port
        // port route
        port1 = (Port)Port.CreateInstance();
        AddPOI( port1, Constants.FactionType.Neutral, 16, 0 );
        port1.Rotation = 90f;
        port1.AddWaypoint( -11.7f, 0f, 10.3f );
        port1.AddWaypoint( -14.7f, 0f, 8.3f );
        port1.AddWaypoint( -17.7f, 0f, 10.3f );
        SetTag(port1, "port1");

        port2 = (Port)Port.CreateInstance();
        AddPOI( port2, Constants.FactionType.Neutral, 20, 0 );
        port2.Rotation = 270f;
        SetTag(port2, "port2");

        port1.Link( port2 );
        #endregion

        #region Box Fence
        // Firespouts start idle and only ignite at a Decay turn start after a move has armed them.
        firespout1 = Firespout.CreateInstance( Constants.PoiType.Firespout );
        AddPOI( firespout1, Constants.FactionType.Neutral, 4, 5 );
        SetTag( firespout1, "firespout1" );

        firespout2 = Firespout.CreateInstance( Constants.PoiType.Firespout );
        AddPOI( firespout2, Constants.FactionType.Neutral, 7, 7 );
        SetTag( firespout2, "firespout2" );

        firespout3 = Firespout.CreateInstance( Constants.PoiType.Firespout );
        AddPOI( firespout3, Constants.FactionType.Neutral, 6, 3 );
        SetTag( firespout3, "firespout3" );
        #endregion
        
        #region Lake Fence
        firespout4 = Firespout.CreateInstance( Constants.PoiType.Firespout );
        AddPOI( firespout4, Constants.FactionType.None, 8, 11 );
        SetTag( firespout4, "firespout4" );

        firespout5 = Firespout.CreateInstance( Constants.PoiType.Firespout );
        AddPOI( firespout5, Constants.FactionType.None, 8, 5 );
        SetTag( firespout5, "firespout5" );
        #endregion

        #region Port Lake Fence
        firespout6 = Firespout.CreateInstance( Constants.PoiType.Firespout );
        AddPOI( firespout6, Constants.FactionType.None, 10, 8 );
        SetTag( firespout6, "firespout6" );

        firespout7 = Firespout.CreateInstance( Constants.PoiType.Firespout );
        AddPOI( firespout7, Constants.FactionType.None, 9, 6 );
        SetTag( firespout7, "firespout7" );

        firespout8 = Firespout.CreateInstance( Constants.PoiType.Firespout );
        AddPOI( firespout8, Constants.FactionType.None, 9, 3 );
        SetTag( firespout8, "firespout8" );

        firespout9 = Firespout.CreateInstance( Constants.PoiType.Firespout );
        AddPOI( firespout9, Constants.FactionType.None, 10, 1 );
        SetTag( firespout9, "firespout9" );
        #endregion

        #region NE Island Fence
        firespout10 = Firespout.CreateInstance( Constants.PoiType.Firespout );
        AddPOI( firespout10, Constants.FactionType.None, 20, 8 );
        SetTag( firespout10, "firespout10" );

        firespout11 = Firespout.CreateInstance( Constants.PoiType.Firespout );
        AddPOI( firespout11, Constants.FactionType.None, 20, 6 );
        SetTag( firespout11, "firespout11" );

        firespout12 = Firespout.CreateInstance( Constants.PoiType.Firespout );
        AddPOI( firespout12, Constants.FactionType.None, 23, 7 );
        SetTag( firespout12, "firespout12" );

        firespout13 = Firespout.CreateInstance( Constants.PoiType.Firespout );
        AddPOI( firespout13, Constants.FactionType.None, 22, 5 );
        SetTag( firespout13, "firespout13" );
        #endregion

        #region Monoliths
        monolith1 = (Monolith)Monolith.CreateInstance( SpellType.Lightning );
        AddPOI( monolith1, Constants.FactionType.Neutral, 0, 1 );
        monolith1.Rotation = 135f;
        SetTag(monolith1, "monolith1");

        monolith2 = (Monolith)Monolith.CreateInstance( SpellType.MagicalBoost );
        AddPOI( monolith2, Constants.FactionType.Decay, 13, 11 );
        // This Decay monolith is placed with its spell disabled.
        monolith2.CanUseSpell = false;
        monolith2.Rotation = 135f;
        SetTag(monolith2, "monolith2");

        monolith3 = (Monolith)Monolith.CreateInstance( SpellType.MagicalWard );
        AddPOI( monolith3, Constants.FactionType.Decay, 12, 0 );
        monolith3.Rotation = 135f;
        SetTag(monolith3, "monolith3");

        monolith4 = (Monolith)Monolith.CreateInstance( SpellType.PhysicalWard );
        AddPOI( monolith4, Constants.FactionType.Decay, 14, 10 );
        monolith4.Rotation = 135f;
        SetTag(monolith4, "monolith4");
        #endregion
    }

    /// <summary>
    /// Decay units start without goals and rely on their reaction radii. Goals are assigned only to
    /// units that respawn.
    /// </summary>
    protected override void SetAIGoals() {
        // no goals needed
    }

    /// <summary>
    /// mapManager is set before base.Start, and OnTurnBegan later reads its POIs. The trigger sets,
    /// quicksand pairs and default respawn controllers are built after the base scene has started.
    /// </summary>
    protected override void Start() {
        this.Name = "C01M03Challenge";
        Logger.LogMessage(this.Name + " challenge mode enabled.");

        this.mapManager = MapManager.instance;

        base.Start();

        cellSet1 = new HashSet<CellPos>();
        // Entering any of (14,5), (15,5) or (16,5) plays the dwarf hint once.
        cellSet1.Add( new CellPos { x = 14, y = 5 } );
        cellSet1.Add( new CellPos { x = 15, y = 5 } );
        cellSet1.Add( new CellPos { x = 16, y = 5 } );

        cellSet2 = new HashSet<CellPos>();
        cellSet2.Add( new CellPos { x = 15, y = 3 } );
        cellSet2.Add( new CellPos { x = 13, y = 2 } );
        cellSet2.Add( new CellPos { x = 14, y = 2 } );
        cellSet2.Add( new CellPos { x = 15, y = 2 } );
        cellSet2.Add( new CellPos { x = 16, y = 1 } );
        cellSet2.Add( new CellPos { x = 13, y = 1 } );

        cellSet3 = new HashSet<CellPos>();
        cellSet3.Add( new CellPos { x = 14, y = 9 } );
        cellSet3.Add( new CellPos { x = 15, y = 9 } );
        cellSet3.Add( new CellPos { x = 16, y = 9 } );
        cellSet3.Add( new CellPos { x = 17, y = 9 } );
        cellSet3.Add( new CellPos { x = 14, y = 8 } );
        cellSet3.Add( new CellPos { x = 16, y = 8 } );
        cellSet3.Add( new CellPos { x = 17, y = 10 } );

        quicksandCells = new QuicksandCells();
        // The first two pairs send actors back and forth between (4,10) and (6,10), and the last
        // two do the same between (15,6) and (15,8). Both (12,6) and (13,6) lead to (10,4).
        quicksandCells.Add( new PortCell ( GetCell( 4, 10 ), GetCell( 6, 10 ) ) );
        quicksandCells.Add( new PortCell ( GetCell( 6, 10 ), GetCell( 4, 10 ) ) );
        quicksandCells.Add( new PortCell ( GetCell( 12, 6 ), GetCell( 10, 4 ) ) );
        quicksandCells.Add( new PortCell ( GetCell( 13, 6 ), GetCell( 10, 4 ) ) );
        quicksandCells.Add( new PortCell ( GetCell( 15, 6 ), GetCell( 15, 8 ) ) );
        quicksandCells.Add( new PortCell ( GetCell( 15, 8 ), GetCell( 15, 6 ) ) );

        // respawn actors
        if( !respawnControllerLoaded ) {
        respawnController.Add( new RespawnController( wildWorm01, Icky ) );
        respawnController.Add( new RespawnController( wildWorm02, Icky ) );
        respawnController.Add( new RespawnController( fleshHorror01, Icky ) );
        respawnController.Add( new RespawnController( fleshHorror02, Icky ) );
        }
    }

    /// <summary>
    /// Restores base state first, then the scene fields. A missing key or bad cast is caught,
    /// logged as a warning and reported as false; fields assigned before the failure keep their new
    /// values.
    /// </summary>
    public override bool Deserialize( Dictionary<string, object> dict ) {
        // deserialize base state
        base.Deserialize( dict );

        // deserialize scene state
        try {
            firstQuicksandPlayed = System.Convert.ToBoolean( dict["firstQuicksandPlayed"] );
            portDialogPlayed = System.Convert.ToBoolean( dict["portDialogPlayed"] );
            portAreaActorsDead = System.Convert.ToBoolean( dict["portAreaActorsDead"] );
            string state = dict["ruinCaptureState"] as string;
            // Parsed by member name, such as "Movement", into the enum.
            ruinCaptureState = (RuinCaptureStates)System.Enum.Parse( typeof( RuinCaptureStates ), state );
            int cellCount = System.Convert.ToInt32(dict["cellSet1_Count"]);
            // Only counts were saved. Zero means the dialog already played, so the set is cleared;
            // any other count leaves the full set Start built. For example, a saved count of 6
            // keeps all six cells of cellSet2 armed.
            if (0 == cellCount) {
                // do not display dwarf dialog
                cellSet1.Clear();
            }
            cellCount = System.Convert.ToInt32(dict["cellSet2_Count"]);
            if (0 == cellCount) {
                // do not display port dialog
                cellSet2.Clear();
            }
            cellCount = System.Convert.ToInt32(dict["cellSet3_Count"]);
            if (0 == cellCount) {
                // do not display death dialog
                cellSet3.Clear();
            }

            // Replaces the default controllers with the saved ones and sets the flag that stops
            // Start from adding defaults. Key names are ignored; only the values are read.
            Dictionary<string, object> childDict = (Dictionary<string, object>)dict["respawnController"];
            respawnController.Clear();
            respawnControllerLoaded = true;
            foreach (KeyValuePair<string, object> kvp in childDict) {
                Dictionary<string, object> value = (Dictionary<string, object>)kvp.Value;
                RespawnController rc = new RespawnController();
                rc.Deserialize( value );
                respawnController.Add( rc );
            }
        }
        catch (System.Exception e) {
            Logger.LogMessage("An error occurred deserializing " + this.Name + ": " + e.Message, Logger.LogType.Warning);

            return false;
        }

        return true;
    }

    /// <summary>
    /// Adds the scene keys to the base dictionary, and the names must match the ones Deserialize
    /// reads. Dictionary.Add throws if the base state already used one of them.
    /// </summary>
    public override Dictionary<string, object> Serialize() {
        Dictionary<string, object> dict = base.Serialize();

        Logger.LogMessage( "Saving scene-specific data.", Logger.LogType.Serialization );
        dict.Add("firstQuicksandPlayed", firstQuicksandPlayed);
        dict.Add("portDialogPlayed", portDialogPlayed);
        dict.Add("portAreaActorsDead", portAreaActorsDead);
        dict.Add("ruinCaptureState", ruinCaptureState);
        dict.Add("cellSet1_Count", cellSet1.Count);
        dict.Add("cellSet2_Count", cellSet2.Count);
        dict.Add("cellSet3_Count", cellSet3.Count);

        Dictionary<string, object> childDict = new Dictionary<string, object>();
        int i = 0;
        foreach (RespawnController rc in respawnController) {
            // Keys run respawnController0, respawnController1 and so on, in list order.
            childDict.Add( "respawnController" + i, rc.Serialize() );
            i++;
        }
        dict.Add( "respawnController", childDict );

        return dict;
    }
    #endregion

    #region PortCell Class
    /// <summary>
    /// A one-way link from a source cell to a destination cell. A pair of these with swapped cells
    /// makes a two-way passage.
    /// </summary>
    class PortCell {
        public Map.Cell FromCell;
        public Map.Cell ToCell;

        public PortCell( Map.Cell from, Map.Cell to ) {
            FromCell = from;
            ToCell = to;
        }

        public bool Contains( Map.Cell cell ) {
            return FromCell == cell;
        }

        public void PortActor( Actor actor ) {
            // The actor lands on the open cell nearest ToCell, which may not be ToCell itself if
            // it is occupied.
            actor.CellPosition = BaseScene.NearestOpenCell( actor, this.ToCell, false );
        }
    }
    #endregion

    #region QuicksandCells Class
    class QuicksandCells : List<PortCell> {
        public QuicksandCells() {
        }

        /// <summary>
        /// Linear scan that returns the first pair whose FromCell == cell, or null when none
        /// matches. If two pairs share a source, only the first added takes effect.
        /// </summary>
        public PortCell FindByCell( Map.Cell cell ) {
            PortCell result = null;
            foreach( PortCell pc in this ) {
                if( pc.FromCell == cell ) {
                    result = pc;
                    break;
                }
            }
            return result;
        }
    }
    #endregion
}
#endregion
