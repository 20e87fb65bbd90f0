/*
 * Builds a fixed combat test map of six attacker-versus-defender setups laid out in columns along
 * x, each pairing a Decay attacker with a Highborn defender and, in some setups, a Keep beside
 * them. CreateUnits does all the placement, including the structures, two Highborn Monks and a
 * tower that spawns a unit, while the other BaseScene overrides stay empty. Each attacker gets an
 * attack goal aimed at its own defender and a reaction radius of zero.
 */
using static Constants;
using UnityEngine;
using Bridaro.Common;

public class CombatTest : BaseScene
{
    private Actor attacker1;
    private Actor defender1;

    private Actor attacker2;
    private Actor defender2;
    private Structure attackerSupport2;
    private Structure defenderSupport2;

    private Actor attacker3;
    private Actor defender3;

    private Actor attacker4;
    private Actor defender4;
    private Structure defenderSupport4;

    private Actor attacker5;
    private Actor defender5; // this guy is a hero

    private Actor attacker6;
    private Actor defender6;
    private Structure attackerSupport6;

    private PointOfInterest tower1;

    protected override void OnTurnBegan(FactionType faction, int turn)
    {
    }
	
    protected override void CreateUnits()
    {	
		// set up a medic to heal sick actors
		Actor unit = Actor.CreateInstance(UnitType.Monk);
        AddActor(unit, FactionType.Highborn, 0, 5);
		
		// set up a medic to heal sick actors
		unit = Actor.CreateInstance(UnitType.Monk);
        AddActor(unit, FactionType.Highborn, 22, 5);
		
        // Setup 1: two Knights on adjacent tiles at x 0 and 1, with no structures nearby.
        attacker1 = Actor.CreateInstance(UnitType.Knight);
        AddActor(attacker1, FactionType.Decay, 0, 0);

        defender1 = Actor.CreateInstance(UnitType.Knight);
        AddActor(defender1, FactionType.Highborn, 1, 0);

        SetGoal(attacker1, new AIGoalAttack(defender1));
        SetReactionRadius(attacker1, 0);

        // Setup 2 repeats the Knight duel at x 6 to 7, with each side's Keep placed one row above
        // (Decay, y 0) or below (Highborn, y 2) the fighters.
        attacker2 = Actor.CreateInstance(UnitType.Knight);
        AddActor(attacker2, FactionType.Decay, 6, 1);
        defender2 = Actor.CreateInstance(UnitType.Knight);
        AddActor(defender2, FactionType.Highborn, 7, 1);
        // The as cast yields null rather than throwing if CreateInstance returns something other
        // than a Structure.
        attackerSupport2 = Structure.CreateInstance(PoiType.Keep) as Structure;
        AddPOI(attackerSupport2, FactionType.Decay, 6, 0);
        defenderSupport2 = Structure.CreateInstance(PoiType.Keep) as Structure;
        AddPOI(defenderSupport2, FactionType.Highborn, 6, 2);

        SetGoal(attacker2, new AIGoalAttack(defender2));
        SetReactionRadius(attacker2, 0);

        // Setup 3: a Wizard at (11,0) against Militia directly beside it at (11,1).
        attacker3 = Actor.CreateInstance(UnitType.Wizard);
        AddActor(attacker3, FactionType.Decay, 11, 0);
        defender3 = Actor.CreateInstance(UnitType.Militia);
        AddActor(defender3, FactionType.Highborn, 11, 1);

        SetGoal(attacker3, new AIGoalAttack(defender3));
        SetReactionRadius(attacker3, 0);

        // Setup 4 puts a Highborn Keep at (17,1), between the Wizard at y 2 and the Knight it
        // targets at y 0.
        attacker4 = Actor.CreateInstance(UnitType.Wizard);
        AddActor(attacker4, FactionType.Decay, 17, 2);
        defender4 = Actor.CreateInstance(UnitType.Knight);
        AddActor(defender4, FactionType.Highborn, 17, 0);
        defenderSupport4 = Structure.CreateInstance(PoiType.Keep) as Structure;
        AddPOI(defenderSupport4, FactionType.Highborn, 17, 1);

        SetGoal(attacker4, new AIGoalAttack(defender4));
        SetReactionRadius(attacker4, 0);

        // Setup 5 pits a Wizard against a Mage created through Hero.CreateInstance rather than
        // Actor.CreateInstance.
        attacker5 = Actor.CreateInstance(UnitType.Wizard);
        AddActor(attacker5, FactionType.Decay, 23, 0);
        defender5 = Hero.CreateInstance(UnitType.Mage);
        AddActor(defender5, FactionType.Highborn, 23, 1);

        SetGoal(attacker5, new AIGoalAttack(defender5));
        SetReactionRadius(attacker5, 0);

        // Setup 6 mirrors setup 4: the Keep at (29,1) again sits between the two units, but here
        // it belongs to the attacking Decay side.
        attacker6 = Actor.CreateInstance(UnitType.Knight);
        AddActor(attacker6, FactionType.Decay, 29, 2);
        defender6 = Actor.CreateInstance(UnitType.Wizard);
        AddActor(defender6, FactionType.Highborn, 29, 0);
        attackerSupport6 = Structure.CreateInstance(PoiType.Keep) as Structure;
        AddPOI(attackerSupport6, FactionType.Decay, 29, 1);

        SetGoal(attacker6, new AIGoalAttack(defender6));
        SetReactionRadius(attacker6, 0);

        // A Decay Tower in setup 4's column at (17,5); it is held as a PointOfInterest and cast
        // back to Structure to spawn from.
        tower1 = Structure.CreateInstance(PoiType.Tower);
        AddPOI(tower1, FactionType.Decay, 17, 5);

        // The direct cast throws if the tower is not a Structure; the spawned unit reuses the unit
        // variable and, unlike the attackers, gets reaction radius 1 and no goal.
        unit = ((Structure)tower1).SpawnUnit();
        SetReactionRadius(unit, 1);
    }

    /// <summary>
    /// Structures are added inside CreateUnits alongside their units, so this override adds
    /// nothing.
    /// </summary>
    protected override void CreatePOIs()
    {
    }

    protected override void SetAIGoals()
    {
    }

    /// <summary>
    /// mapManager is assigned before base.Start runs, so it is already set when the base setup
    /// executes.
    /// </summary>
    protected override void Start()
    {
        mapManager = MapManager.instance;
        base.Start();
    }
}
