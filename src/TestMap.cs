/*
 * Builds a fixed test scene by overriding three setup hooks: one lays out structures on a grid,
 * one spawns units for the Highborn and Decay factions, and one leaves AI goals empty. Nothing in
 * this class calls these overrides, so the order in which they run is set outside it. Each
 * placement follows the same steps. A factory creates the object, AddPOI or AddActor registers it
 * with a faction and an x, y cell, and then the same reference is adjusted: structures get a
 * Rotation, and Decay units get a reaction radius of zero. The four Port fields keep references to
 * the ports after CreatePOIs returns.
 */
using UnityEngine;

public class TestMap : BaseScene
{
	#region Variables
	
	private Actor Alchemist;
	private Actor ArcherHighborn;
	private Actor ArcherDelay;
	private Actor BogBeast;
	private Actor CatapultHighborn;
	private Actor CatapultDecay;
	private Actor ChaosSpawn;
	private Actor Dragon;
	private Actor DwarfHighborn;
	private Actor DwarfDecay;
	private Actor FleshHorror;
	private Actor FlyerHighborn;
	private Actor FlyerDecay;
	private Actor Gorgon;
	private Actor GorgonElderScorpia;
	private Actor Hunter;
	private Actor Imp;
	private Actor KnightHighborn;
	private Actor KnightDecay;
	private Actor Lich;
	private Actor Mage;
	private Actor MilitiaHighborn;
	private Actor MilitiaDecay;
	private Actor MinotaurChampion;
	private Actor MonkHighborn;
	private Actor MonkDecay;
	private Actor Paladin;
	private Actor Rogue;
	private Actor SkeletalMage;
	private Actor Skeleton;
	private Actor SorceressHighborn;
	private Actor SorceressDecay;
	private Actor TeslaHighborn;
	private Actor TeslaDecay;
	private Actor WarMachineHighborn;
	private Actor WarMachineDecay;
	private Actor WildWorm;
	private Actor WizardHighborn;
	private Actor WizardDecay;
	private Actor Wraith;
	private Actor WraithLord;
	/// <summary>
	/// These fields are assigned in CreatePOIs rather than through the shared local variable, so
	/// after that method runs they hold the four Neutral ports placed on row 16.
	/// </summary>
	private Port port1;
	private Port port2;
	private Port port3;
	private Port port4;
	
	#endregion
	
	#region Initialization
	
	/// <summary>
	/// Places structures in bands by type. Towns and keeps share rows 1 and 3, castles and
	/// monasteries share rows 5 and 8, towers sit on row 10, monoliths on row 23 and ports on row
	/// 16. For each structure type, each faction gets four cells. The four objects of a group
	/// receive rotations 45, 135, 225 and 315 in creation order, so each angle appears once per
	/// group. One local variable is reused for every structure except the ports.
	/// </summary>
	protected override void CreatePOIs()
	{
		// Writes a fixed text to the Unity console each time this method runs; it has no part in
		// placing anything.
		Debug.Log("sup dawg");

		// The factory receives only the structure type. The faction and the x, y cell come from
		// the AddPOI call that follows.
		PointOfInterest poi = Structure.CreateInstance(Constants.PoiType.Town);
		// The arguments after the faction are x, then y. This Highborn town group covers x 1 and 3
		// by y 1 and 3. Every AddPOI call in this method passes true as its last argument.
		AddPOI(poi, Constants.FactionType.Highborn, 1, 1, true);
		// Rotation is set on the same reference after AddPOI, not before. Across the four Highborn
		// towns the order is (1,1)=45, (1,3)=135, (3,1)=225, (3,3)=315: x is held while y steps,
		// and then x advances.
		poi.Rotation = 45;
		
		poi = Structure.CreateInstance(Constants.PoiType.Town);
		AddPOI(poi, Constants.FactionType.Highborn, 1, 3, true);
		poi.Rotation = 135;
		
		poi = Structure.CreateInstance(Constants.PoiType.Town);
		AddPOI(poi, Constants.FactionType.Highborn, 3, 1, true);
		poi.Rotation = 225;
		
		poi = Structure.CreateInstance(Constants.PoiType.Town);
		AddPOI(poi, Constants.FactionType.Highborn, 3, 3, true);
		poi.Rotation = 315;
		
		// Decay towns reuse the Highborn pattern shifted by 4 in x: cells (5,1), (5,3), (7,1) and
		// (7,3), with rotations 45, 135, 225 and 315 in that order.
		poi = Structure.CreateInstance(Constants.PoiType.Town);
		AddPOI(poi, Constants.FactionType.Decay, 5, 1, true);
		poi.Rotation = 45;
		
		poi = Structure.CreateInstance(Constants.PoiType.Town);
		AddPOI(poi, Constants.FactionType.Decay, 5, 3, true);
		poi.Rotation = 135;
		
		poi = Structure.CreateInstance(Constants.PoiType.Town);
		AddPOI(poi, Constants.FactionType.Decay, 7, 1, true);
		poi.Rotation = 225;
		
		poi = Structure.CreateInstance(Constants.PoiType.Town);
		AddPOI(poi, Constants.FactionType.Decay, 7, 3, true);
		poi.Rotation = 315;
		
		// Neutral towns complete the town band at x 9 and 11. The three factions therefore fill x
		// 1 to 11 on rows 1 and 3, in the order Highborn, Decay, Neutral.
		poi = Structure.CreateInstance(Constants.PoiType.Town);
		AddPOI(poi, Constants.FactionType.Neutral, 9, 1, true);
		poi.Rotation = 45;
		
		poi = Structure.CreateInstance(Constants.PoiType.Town);
		AddPOI(poi, Constants.FactionType.Neutral, 9, 3, true);
		poi.Rotation = 135;
		
		poi = Structure.CreateInstance(Constants.PoiType.Town);
		AddPOI(poi, Constants.FactionType.Neutral, 11, 1, true);
		poi.Rotation = 225;
		
		poi = Structure.CreateInstance(Constants.PoiType.Town);
		AddPOI(poi, Constants.FactionType.Neutral, 11, 3, true);
		poi.Rotation = 315;
		
		// Keeps repeat the town layout 12 cells to the right, on the same rows and in the same
		// rotation order. For example, the keep at (13,1) rotated 45 lines up with the town at
		// (1,1) rotated 45, and the Decay keep at (17,3) lines up with the town at (5,3).
		poi = Structure.CreateInstance(Constants.PoiType.Keep);
		AddPOI(poi, Constants.FactionType.Highborn, 13, 1, true);
		poi.Rotation = 45;
		
		poi = Structure.CreateInstance(Constants.PoiType.Keep);
		AddPOI(poi, Constants.FactionType.Highborn, 13, 3, true);
		poi.Rotation = 135;
		
		poi = Structure.CreateInstance(Constants.PoiType.Keep);
		AddPOI(poi, Constants.FactionType.Highborn, 15, 1, true);
		poi.Rotation = 225;
		
		poi = Structure.CreateInstance(Constants.PoiType.Keep);
		AddPOI(poi, Constants.FactionType.Highborn, 15, 3, true);
		poi.Rotation = 315;
		
		// Decay keeps take x 17 and 19, which is the Decay town x values 5 and 7 plus 12.
		poi = Structure.CreateInstance(Constants.PoiType.Keep);
		AddPOI(poi, Constants.FactionType.Decay, 17, 1, true);
		poi.Rotation = 45;
		
		poi = Structure.CreateInstance(Constants.PoiType.Keep);
		AddPOI(poi, Constants.FactionType.Decay, 17, 3, true);
		poi.Rotation = 135;
		
		poi = Structure.CreateInstance(Constants.PoiType.Keep);
		AddPOI(poi, Constants.FactionType.Decay, 19, 1, true);
		poi.Rotation = 225;
		
		poi = Structure.CreateInstance(Constants.PoiType.Keep);
		AddPOI(poi, Constants.FactionType.Decay, 19, 3, true);
		poi.Rotation = 315;
		
		// Neutral keeps at x 21 and 23 end rows 1 and 3. Across towns and keeps, every x in these
		// rows is odd.
		poi = Structure.CreateInstance(Constants.PoiType.Keep);
		AddPOI(poi, Constants.FactionType.Neutral, 21, 1, true);
		poi.Rotation = 45;
		
		poi = Structure.CreateInstance(Constants.PoiType.Keep);
		AddPOI(poi, Constants.FactionType.Neutral, 21, 3, true);
		poi.Rotation = 135;
		
		poi = Structure.CreateInstance(Constants.PoiType.Keep);
		AddPOI(poi, Constants.FactionType.Neutral, 23, 1, true);
		poi.Rotation = 225;
		
		poi = Structure.CreateInstance(Constants.PoiType.Keep);
		AddPOI(poi, Constants.FactionType.Neutral, 23, 3, true);
		poi.Rotation = 315;
		
		// Castles use rows 5 and 8 and walk their group in a different order: (1,5)=45, (3,5)=135,
		// (1,8)=225, (3,8)=315. Here y is held while x steps, the reverse of the town and keep
		// sequence.
		poi = Structure.CreateInstance(Constants.PoiType.Castle);
		AddPOI(poi, Constants.FactionType.Highborn, 1, 5, true);
		poi.Rotation = 45;
		
		poi = Structure.CreateInstance(Constants.PoiType.Castle);
		AddPOI(poi, Constants.FactionType.Highborn, 3, 5, true);
		poi.Rotation = 135;
		
		poi = Structure.CreateInstance(Constants.PoiType.Castle);
		AddPOI(poi, Constants.FactionType.Highborn, 1, 8, true);
		poi.Rotation = 225;
		
		poi = Structure.CreateInstance(Constants.PoiType.Castle);
		AddPOI(poi, Constants.FactionType.Highborn, 3, 8, true);
		poi.Rotation = 315;
		
		// Decay castles sit at x 5 and 7, and Neutral castles follow at x 9 and 11, keeping the
		// Highborn, Decay, Neutral order used for towns.
		poi = Structure.CreateInstance(Constants.PoiType.Castle);
		AddPOI(poi, Constants.FactionType.Decay, 5, 5, true);
		poi.Rotation = 45;
		
		poi = Structure.CreateInstance(Constants.PoiType.Castle);
		AddPOI(poi, Constants.FactionType.Decay, 7, 5, true);
		poi.Rotation = 135;
		
		poi = Structure.CreateInstance(Constants.PoiType.Castle);
		AddPOI(poi, Constants.FactionType.Decay, 5, 8, true);
		poi.Rotation = 225;
		
		poi = Structure.CreateInstance(Constants.PoiType.Castle);
		AddPOI(poi, Constants.FactionType.Decay, 7, 8, true);
		poi.Rotation = 315;
		
		poi = Structure.CreateInstance(Constants.PoiType.Castle);
		AddPOI(poi, Constants.FactionType.Neutral, 9, 5, true);
		poi.Rotation = 45;
		
		poi = Structure.CreateInstance(Constants.PoiType.Castle);
		AddPOI(poi, Constants.FactionType.Neutral, 11, 5, true);
		poi.Rotation = 135;
		
		poi = Structure.CreateInstance(Constants.PoiType.Castle);
		AddPOI(poi, Constants.FactionType.Neutral, 9, 8, true);
		poi.Rotation = 225;
		
		poi = Structure.CreateInstance(Constants.PoiType.Castle);
		AddPOI(poi, Constants.FactionType.Neutral, 11, 8, true);
		poi.Rotation = 315;
		
		// Monasteries copy the castle layout shifted 12 in x, the same relationship keeps have to
		// towns. For example, the castle at (3,8) rotated 315 pairs with the monastery at (15,8)
		// rotated 315.
		poi = Structure.CreateInstance(Constants.PoiType.Monastery);
		AddPOI(poi, Constants.FactionType.Highborn, 13, 5, true);
		poi.Rotation = 45;
		
		poi = Structure.CreateInstance(Constants.PoiType.Monastery);
		AddPOI(poi, Constants.FactionType.Highborn, 15, 5, true);
		poi.Rotation = 135;
		
		poi = Structure.CreateInstance(Constants.PoiType.Monastery);
		AddPOI(poi, Constants.FactionType.Highborn, 13, 8, true);
		poi.Rotation = 225;
		
		poi = Structure.CreateInstance(Constants.PoiType.Monastery);
		AddPOI(poi, Constants.FactionType.Highborn, 15, 8, true);
		poi.Rotation = 315;
		
		// Decay monasteries take x 17 and 19 on rows 5 and 8, again following the y-held, x-steps
		// rotation order.
		poi = Structure.CreateInstance(Constants.PoiType.Monastery);
		AddPOI(poi, Constants.FactionType.Decay, 17, 5, true);
		poi.Rotation = 45;
		
		poi = Structure.CreateInstance(Constants.PoiType.Monastery);
		AddPOI(poi, Constants.FactionType.Decay, 19, 5, true);
		poi.Rotation = 135;
		
		poi = Structure.CreateInstance(Constants.PoiType.Monastery);
		AddPOI(poi, Constants.FactionType.Decay, 17, 8, true);
		poi.Rotation = 225;
		
		poi = Structure.CreateInstance(Constants.PoiType.Monastery);
		AddPOI(poi, Constants.FactionType.Decay, 19, 8, true);
		poi.Rotation = 315;
		
		poi = Structure.CreateInstance(Constants.PoiType.Monastery);
		AddPOI(poi, Constants.FactionType.Neutral, 21, 5, true);
		poi.Rotation = 45;
		
		poi = Structure.CreateInstance(Constants.PoiType.Monastery);
		AddPOI(poi, Constants.FactionType.Neutral, 23, 5, true);
		poi.Rotation = 135;
		
		poi = Structure.CreateInstance(Constants.PoiType.Monastery);
		AddPOI(poi, Constants.FactionType.Neutral, 21, 8, true);
		poi.Rotation = 225;
		
		poi = Structure.CreateInstance(Constants.PoiType.Monastery);
		AddPOI(poi, Constants.FactionType.Neutral, 23, 8, true);
		poi.Rotation = 315;
		
		// Towers form a single row at y 10 instead of 2 by 2 groups. Each faction takes four
		// consecutive odd x values (Highborn 1 to 7, Decay 9 to 15, Neutral 17 to 23), and
		// rotation rises with x inside each group.
		poi = Structure.CreateInstance(Constants.PoiType.Tower);
		AddPOI(poi, Constants.FactionType.Highborn, 1, 10, true);
		poi.Rotation = 45;
		
		poi = Structure.CreateInstance(Constants.PoiType.Tower);
		AddPOI(poi, Constants.FactionType.Highborn, 3, 10, true);
		poi.Rotation = 135;
		
		poi = Structure.CreateInstance(Constants.PoiType.Tower);
		AddPOI(poi, Constants.FactionType.Highborn, 5, 10, true);
		poi.Rotation = 225;
		
		poi = Structure.CreateInstance(Constants.PoiType.Tower);
		AddPOI(poi, Constants.FactionType.Highborn, 7, 10, true);
		poi.Rotation = 315;
		
		// The Decay towers start at x 9, right after the last Highborn tower at x 7. The rotation
		// cycle restarts at 45 here.
		poi = Structure.CreateInstance(Constants.PoiType.Tower);
		AddPOI(poi, Constants.FactionType.Decay, 9, 10, true);
		poi.Rotation = 45;
		
		poi = Structure.CreateInstance(Constants.PoiType.Tower);
		AddPOI(poi, Constants.FactionType.Decay, 11, 10, true);
		poi.Rotation = 135;
		
		poi = Structure.CreateInstance(Constants.PoiType.Tower);
		AddPOI(poi, Constants.FactionType.Decay, 13, 10, true);
		poi.Rotation = 225;
		
		poi = Structure.CreateInstance(Constants.PoiType.Tower);
		AddPOI(poi, Constants.FactionType.Decay, 15, 10, true);
		poi.Rotation = 315;
		
		// The Neutral towers finish row 10 at x 17 to 23, so the row is filled at every odd x from
		// 1 to 23.
		poi = Structure.CreateInstance(Constants.PoiType.Tower);
		AddPOI(poi, Constants.FactionType.Neutral, 17, 10, true);
		poi.Rotation = 45;

		poi = Structure.CreateInstance(Constants.PoiType.Tower);
		AddPOI(poi, Constants.FactionType.Neutral, 19, 10, true);
		poi.Rotation = 135;

		poi = Structure.CreateInstance(Constants.PoiType.Tower);
		AddPOI(poi, Constants.FactionType.Neutral, 21, 10, true);
		poi.Rotation = 225;

		poi = Structure.CreateInstance(Constants.PoiType.Tower);
		AddPOI(poi, Constants.FactionType.Neutral, 23, 10, true);
		poi.Rotation = 315;
		
		// Monoliths

		poi = (Monolith)Monolith.CreateInstance(SpellType.Lightning);
		// The monolith created above is made from a SpellType value, Lightning for all twelve. The
		// cast result is stored in the PointOfInterest variable, so a Monolith must be assignable
		// to it. It is then placed with AddPOI like any other structure.
		AddPOI(poi, Constants.FactionType.Neutral, 1, 23, true);
		poi.Rotation = 45;
		
		poi = (Monolith)Monolith.CreateInstance(SpellType.Lightning);
		AddPOI(poi, Constants.FactionType.Neutral, 3, 23, true);
		poi.Rotation = 135;

		poi = (Monolith)Monolith.CreateInstance(SpellType.Lightning);
		AddPOI(poi, Constants.FactionType.Neutral, 5, 23, true);
		poi.Rotation = 225;

		poi = (Monolith)Monolith.CreateInstance(SpellType.Lightning);
		AddPOI(poi, Constants.FactionType.Neutral, 7, 23, true);
		poi.Rotation = 315;
		
		poi = (Monolith)Monolith.CreateInstance(SpellType.Lightning);
		// The monolith row uses a different faction order. Neutral holds x 1 to 7, Highborn x 9 to
		// 15 and Decay x 17 to 23, whereas the towers on row 10 run Highborn, Decay, Neutral.
		AddPOI(poi, Constants.FactionType.Highborn, 9, 23, true);
		poi.Rotation = 45;
		
		poi = (Monolith)Monolith.CreateInstance(SpellType.Lightning);
		AddPOI(poi, Constants.FactionType.Highborn, 11, 23, true);
		poi.Rotation = 135;

		poi = (Monolith)Monolith.CreateInstance(SpellType.Lightning);
		AddPOI(poi, Constants.FactionType.Highborn, 13, 23, true);
		poi.Rotation = 225;

		poi = (Monolith)Monolith.CreateInstance(SpellType.Lightning);
		AddPOI(poi, Constants.FactionType.Highborn, 15, 23, true);
		poi.Rotation = 315;
		
		poi = (Monolith)Monolith.CreateInstance(SpellType.Lightning);
		// Decay monoliths close row 23 at x 17 to 23, with rotations again cycling 45, 135, 225
		// and 315 from left to right.
		AddPOI(poi, Constants.FactionType.Decay, 17, 23, true);
		poi.Rotation = 45;
		
		poi = (Monolith)Monolith.CreateInstance(SpellType.Lightning);
		AddPOI(poi, Constants.FactionType.Decay, 19, 23, true);
		poi.Rotation = 135;

		poi = (Monolith)Monolith.CreateInstance(SpellType.Lightning);
		AddPOI(poi, Constants.FactionType.Decay, 21, 23, true);
		poi.Rotation = 225;

		poi = (Monolith)Monolith.CreateInstance(SpellType.Lightning);
		AddPOI(poi, Constants.FactionType.Decay, 23, 23, true);
		poi.Rotation = 315;

        // ports
		port1 = (Port)Port.CreateInstance();
		// Ports are created with no arguments and kept in fields rather than the shared local, so
		// the references stay reachable after this method returns. All four are Neutral on row 16
		// at even x values 8 to 14. Every other structure in this method uses an odd x.
		AddPOI(port1, Constants.FactionType.Neutral, 8, 16, true);
		// The rotation is set through the field itself. Like the other groups of four, the ports
		// take 45, 135, 225 and 315 as x rises.
		port1.Rotation = 45;

		// The second port is at x 10 with rotation 135. Each port sits two cells right of the
		// previous one, and its rotation is 90 degrees higher.
		port2 = (Port)Port.CreateInstance();
		AddPOI(port2, Constants.FactionType.Neutral, 10, 16, true);
		port2.Rotation = 135;

		port3 = (Port)Port.CreateInstance();
		AddPOI(port3, Constants.FactionType.Neutral, 12, 16, true);
		port3.Rotation = 225;

		// The last port takes rotation 315 at x 14, completing the cycle. Port fields are not
		// reassigned after this.
		port4 = (Port)Port.CreateInstance();
		AddPOI(port4, Constants.FactionType.Neutral, 14, 16, true);
		port4.Rotation = 315;
	}

	/// <summary>
	/// Spawns units in two layouts. The first part places one unit of each type in rows: Decay
	/// fills y 2 and 4 and the start of y 6, then Highborn takes the rest of y 6 and the start of y
	/// 8. The second part places three units of a type side by side on consecutive x values.
	/// Highborn uses y 21, y 19 and the left of y 17; Decay uses the rest of y 17 plus y 15 and y
	/// 13.
	/// </summary>
	protected override void CreateUnits()
	{
		// One Actor variable is reused for every unit, and Hero.CreateInstance results are stored
		// in it too, so they are assignable to Actor. Each unit type goes through the same factory
		// everywhere in this method: Alchemist is always created via Hero, and Archer always via
		// Actor.
		Actor newActor = Hero.CreateInstance(Constants.UnitType.Alchemist);
		// AddActor takes the faction, then x, then y, then a flag that is true on every call in
		// this method. This first unit lands at (1,2).
		AddActor(newActor, Constants.FactionType.Decay, 1, 2, true);
		// Zero is passed as the reaction radius, right after AddActor. Each Decay unit in this
		// method gets this same pair of calls, so a new Decay unit added here would need both
		// calls to match the rest.
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.Archer);
		AddActor(newActor, Constants.FactionType.Decay, 3, 2, true);
		SetReactionRadius(newActor, 0);

		newActor = Hero.CreateInstance(Constants.UnitType.BogBeast);
		AddActor(newActor, Constants.FactionType.Decay, 5, 2, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.Catapult);
		AddActor(newActor, Constants.FactionType.Decay, 7, 2, true);
		SetReactionRadius(newActor, 0);

		newActor = Hero.CreateInstance(Constants.UnitType.ChaosSpawn);
		AddActor(newActor, Constants.FactionType.Decay, 9, 2, true);
		SetReactionRadius(newActor, 0);

		newActor = Hero.CreateInstance(Constants.UnitType.Dragon);
		AddActor(newActor, Constants.FactionType.Decay, 11, 2, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.Dwarf);
		AddActor(newActor, Constants.FactionType.Decay, 13, 2, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.FleshHorror);
		AddActor(newActor, Constants.FactionType.Decay, 15, 2, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.Flyer);
		AddActor(newActor, Constants.FactionType.Decay, 17, 2, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(newActor, Constants.FactionType.Decay, 19, 2, true);
		SetReactionRadius(newActor, 0);

		newActor = Hero.CreateInstance(Constants.UnitType.GorgonElderScorpia);
		AddActor(newActor, Constants.FactionType.Decay, 21, 2, true);
		SetReactionRadius(newActor, 0);

		// Cabus is built with its constructor rather than a factory and takes no UnitType
		// argument. It still fills the last odd x slot, 23, of row 2.
		newActor = new Cabus();
		AddActor(newActor, Constants.FactionType.Decay, 23, 2, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.Imp);
		// Row 4 restarts at x 1 and continues the one-of-each Decay sequence on odd x values up to
		// 23. Like row 2, it holds twelve units.
		AddActor(newActor, Constants.FactionType.Decay, 1, 4, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.Knight);
		AddActor(newActor, Constants.FactionType.Decay, 3, 4, true);
		SetReactionRadius(newActor, 0);

		newActor = Hero.CreateInstance(Constants.UnitType.Lich);
		AddActor(newActor, Constants.FactionType.Decay, 5, 4, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.Militia);
		AddActor(newActor, Constants.FactionType.Decay, 7, 4, true);
		SetReactionRadius(newActor, 0);

		newActor = Hero.CreateInstance(Constants.UnitType.MinotaurChampion);
		AddActor(newActor, Constants.FactionType.Decay, 9, 4, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.Monk);
		AddActor(newActor, Constants.FactionType.Decay, 11, 4, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
		AddActor(newActor, Constants.FactionType.Decay, 13, 4, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.Skeleton);
		AddActor(newActor, Constants.FactionType.Decay, 15, 4, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.Sorceress);
		AddActor(newActor, Constants.FactionType.Decay, 17, 4, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.Tesla);
		AddActor(newActor, Constants.FactionType.Decay, 19, 4, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.WarMachine);
		AddActor(newActor, Constants.FactionType.Decay, 21, 4, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.WildWorm);
		AddActor(newActor, Constants.FactionType.Decay, 23, 4, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.Wizard);
		// Only three Decay singles spill onto row 6, at x 1, 3 and 5. The Highborn units that
		// follow start at x 7 on the same row.
		AddActor(newActor, Constants.FactionType.Decay, 1, 6, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.Wraith);
		AddActor(newActor, Constants.FactionType.Decay, 3, 6, true);
		SetReactionRadius(newActor, 0);

		newActor = Hero.CreateInstance(Constants.UnitType.WraithLord);
		AddActor(newActor, Constants.FactionType.Decay, 5, 6, true);
		SetReactionRadius(newActor, 0);
		
		// Highborn placement begins here. These calls end at AddActor, so no Highborn unit is
		// passed through SetReactionRadius anywhere in this method.
		newActor = Actor.CreateInstance(Constants.UnitType.Archer);
		AddActor(newActor, Constants.FactionType.Highborn, 7, 6, true);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Catapult);
		AddActor(newActor, Constants.FactionType.Highborn, 9, 6, true);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Dwarf);
		AddActor(newActor, Constants.FactionType.Highborn, 11, 6, true);

		newActor = Actor.CreateInstance(Constants.UnitType.Flyer);
		AddActor(newActor, Constants.FactionType.Highborn, 13, 6, true);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Knight);
		AddActor(newActor, Constants.FactionType.Highborn, 15, 6, true);

		// Mage is the first Highborn type created through Hero.CreateInstance. Paladin and Rogue
		// follow the same route.
		newActor = Hero.CreateInstance(Constants.UnitType.Mage);
		AddActor(newActor, Constants.FactionType.Highborn, 17, 6, true);

		newActor = Actor.CreateInstance(Constants.UnitType.Militia);
		AddActor(newActor, Constants.FactionType.Highborn, 19, 6, true);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Monk);
		AddActor(newActor, Constants.FactionType.Highborn, 21, 6, true);

		newActor = Hero.CreateInstance(Constants.UnitType.Paladin);
		AddActor(newActor, Constants.FactionType.Highborn, 23, 6, true);

		// The Highborn singles wrap to row 8 at x 1 after reaching x 23 on row 6. They end with
		// the Wizard at (9,8).
		newActor = Hero.CreateInstance(Constants.UnitType.Rogue);
		AddActor(newActor, Constants.FactionType.Highborn, 1, 8, true);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Sorceress);
		AddActor(newActor, Constants.FactionType.Highborn, 3, 8, true);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Tesla);
		AddActor(newActor, Constants.FactionType.Highborn, 5, 8, true);

		newActor = Actor.CreateInstance(Constants.UnitType.WarMachine);
		AddActor(newActor, Constants.FactionType.Highborn, 7, 8, true);

		newActor = Actor.CreateInstance(Constants.UnitType.Wizard);
		AddActor(newActor, Constants.FactionType.Highborn, 9, 8, true);

		// The triplet layout starts here. Each type fills three adjacent x values and then skips
		// one, such as Archers at 1, 2, 3 and Catapults at 5, 6, 7. Each full row therefore holds
		// six types across x 1 to 23, with empty columns at 4, 8, 12, 16 and 20.
		newActor = Actor.CreateInstance(Constants.UnitType.Archer);
		AddActor(newActor, Constants.FactionType.Highborn, 1, 21, true);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Archer);
		AddActor(newActor, Constants.FactionType.Highborn, 2, 21, true);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Archer);
		AddActor(newActor, Constants.FactionType.Highborn, 3, 21, true);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Catapult);
		AddActor(newActor, Constants.FactionType.Highborn, 5, 21, true);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Catapult);
		AddActor(newActor, Constants.FactionType.Highborn, 6, 21, true);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Catapult);
		AddActor(newActor, Constants.FactionType.Highborn, 7, 21, true);

		newActor = Actor.CreateInstance(Constants.UnitType.Dwarf);
		AddActor(newActor, Constants.FactionType.Highborn, 9, 21, true);

		newActor = Actor.CreateInstance(Constants.UnitType.Dwarf);
		AddActor(newActor, Constants.FactionType.Highborn, 10, 21, true);

		newActor = Actor.CreateInstance(Constants.UnitType.Dwarf);
		AddActor(newActor, Constants.FactionType.Highborn, 11, 21, true);

		newActor = Actor.CreateInstance(Constants.UnitType.Flyer);
		AddActor(newActor, Constants.FactionType.Highborn, 13, 21, true);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Flyer);
		AddActor(newActor, Constants.FactionType.Highborn, 14, 21, true);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Flyer);
		AddActor(newActor, Constants.FactionType.Highborn, 15, 21, true);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Knight);
		AddActor(newActor, Constants.FactionType.Highborn, 17, 21, true);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Knight);
		AddActor(newActor, Constants.FactionType.Highborn, 18, 21, true);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Knight);
		AddActor(newActor, Constants.FactionType.Highborn, 19, 21, true);

		// The Mage triplet goes through Hero.CreateInstance, like the single Mage earlier, and
		// closes row 21 at x 21 to 23.
		newActor = Hero.CreateInstance(Constants.UnitType.Mage);
		AddActor(newActor, Constants.FactionType.Highborn, 21, 21, true);

		newActor = Hero.CreateInstance(Constants.UnitType.Mage);
		AddActor(newActor, Constants.FactionType.Highborn, 22, 21, true);
		
		newActor = Hero.CreateInstance(Constants.UnitType.Mage);
		AddActor(newActor, Constants.FactionType.Highborn, 23, 21, true);

		// The Highborn triplets continue on y 19 with the same six x groups: Militia, Monk,
		// Paladin, Rogue, Sorceress and Tesla.
		newActor = Actor.CreateInstance(Constants.UnitType.Militia);
		AddActor(newActor, Constants.FactionType.Highborn, 1, 19, true);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Militia);
		AddActor(newActor, Constants.FactionType.Highborn, 2, 19, true);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Militia);
		AddActor(newActor, Constants.FactionType.Highborn, 3, 19, true);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Monk);
		AddActor(newActor, Constants.FactionType.Highborn, 5, 19, true);

		newActor = Actor.CreateInstance(Constants.UnitType.Monk);
		AddActor(newActor, Constants.FactionType.Highborn, 6, 19, true);

		newActor = Actor.CreateInstance(Constants.UnitType.Monk);
		AddActor(newActor, Constants.FactionType.Highborn, 7, 19, true);

		newActor = Hero.CreateInstance(Constants.UnitType.Paladin);
		AddActor(newActor, Constants.FactionType.Highborn, 9, 19, true);

		newActor = Hero.CreateInstance(Constants.UnitType.Paladin);
		AddActor(newActor, Constants.FactionType.Highborn, 10, 19, true);

		newActor = Hero.CreateInstance(Constants.UnitType.Paladin);
		AddActor(newActor, Constants.FactionType.Highborn, 11, 19, true);

		newActor = Hero.CreateInstance(Constants.UnitType.Rogue);
		AddActor(newActor, Constants.FactionType.Highborn, 13, 19, true);
		
		newActor = Hero.CreateInstance(Constants.UnitType.Rogue);
		AddActor(newActor, Constants.FactionType.Highborn, 14, 19, true);
		
		newActor = Hero.CreateInstance(Constants.UnitType.Rogue);
		AddActor(newActor, Constants.FactionType.Highborn, 15, 19, true);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Sorceress);
		AddActor(newActor, Constants.FactionType.Highborn, 17, 19, true);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Sorceress);
		AddActor(newActor, Constants.FactionType.Highborn, 18, 19, true);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Sorceress);
		AddActor(newActor, Constants.FactionType.Highborn, 19, 19, true);

		newActor = Actor.CreateInstance(Constants.UnitType.Tesla);
		AddActor(newActor, Constants.FactionType.Highborn, 21, 19, true);

		newActor = Actor.CreateInstance(Constants.UnitType.Tesla);
		AddActor(newActor, Constants.FactionType.Highborn, 22, 19, true);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Tesla);
		AddActor(newActor, Constants.FactionType.Highborn, 23, 19, true);

		// Row 17 is split between factions. Highborn WarMachine and Wizard triplets take x 1 to 7,
		// and Decay triplets take x 9 to 23, starting with FleshHorror.
		newActor = Actor.CreateInstance(Constants.UnitType.WarMachine);
		AddActor(newActor, Constants.FactionType.Highborn, 1, 17, true);

		newActor = Actor.CreateInstance(Constants.UnitType.WarMachine);
		AddActor(newActor, Constants.FactionType.Highborn, 2, 17, true);

		newActor = Actor.CreateInstance(Constants.UnitType.WarMachine);
		AddActor(newActor, Constants.FactionType.Highborn, 3, 17, true);

		newActor = Actor.CreateInstance(Constants.UnitType.Wizard);
		AddActor(newActor, Constants.FactionType.Highborn, 5, 17, true);

		newActor = Actor.CreateInstance(Constants.UnitType.Wizard);
		AddActor(newActor, Constants.FactionType.Highborn, 6, 17, true);

		newActor = Actor.CreateInstance(Constants.UnitType.Wizard);
		AddActor(newActor, Constants.FactionType.Highborn, 7, 17, true);

		// The Decay triplets bring back the zero reaction radius after every AddActor, as with the
		// Decay singles at the top of the method.
		newActor = Actor.CreateInstance(Constants.UnitType.FleshHorror);
		AddActor(newActor, Constants.FactionType.Decay, 9, 17, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.FleshHorror);
		AddActor(newActor, Constants.FactionType.Decay, 10, 17, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Actor.CreateInstance(Constants.UnitType.FleshHorror);
		AddActor(newActor, Constants.FactionType.Decay, 11, 17, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(newActor, Constants.FactionType.Decay, 13, 17, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(newActor, Constants.FactionType.Decay, 14, 17, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.Gorgon);
		AddActor(newActor, Constants.FactionType.Decay, 15, 17, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.Imp);
		AddActor(newActor, Constants.FactionType.Decay, 17, 17, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.Imp);
		AddActor(newActor, Constants.FactionType.Decay, 18, 17, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.Imp);
		AddActor(newActor, Constants.FactionType.Decay, 19, 17, true);
		SetReactionRadius(newActor, 0);

		newActor = Actor.CreateInstance(Constants.UnitType.Skeleton);
		AddActor(newActor, Constants.FactionType.Decay, 21, 17, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Skeleton);
		AddActor(newActor, Constants.FactionType.Decay, 22, 17, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Skeleton);
		AddActor(newActor, Constants.FactionType.Decay, 23, 17, true);
		SetReactionRadius(newActor, 0);
		
		// Row 15 holds only Decay triplets, six types across the standard x groups: SkeletalMage,
		// WildWorm, MinotaurChampion, GorgonElderScorpia, BogBeast and Alchemist.
		newActor = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
		AddActor(newActor, Constants.FactionType.Decay, 1, 15, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
		AddActor(newActor, Constants.FactionType.Decay, 2, 15, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Actor.CreateInstance(Constants.UnitType.SkeletalMage);
		AddActor(newActor, Constants.FactionType.Decay, 3, 15, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Actor.CreateInstance(Constants.UnitType.WildWorm);
		AddActor(newActor, Constants.FactionType.Decay, 5, 15, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Actor.CreateInstance(Constants.UnitType.WildWorm);
		AddActor(newActor, Constants.FactionType.Decay, 6, 15, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Actor.CreateInstance(Constants.UnitType.WildWorm);
		AddActor(newActor, Constants.FactionType.Decay, 7, 15, true);
		SetReactionRadius(newActor, 0);

		// Within a triplet the factory, type, faction and y stay the same while x moves by one.
		// For example, the MinotaurChampion triplet sits at (9,15), (10,15) and (11,15).
		newActor = Hero.CreateInstance(Constants.UnitType.MinotaurChampion);
		AddActor(newActor, Constants.FactionType.Decay, 9, 15, true);
		SetReactionRadius(newActor, 0);

		newActor = Hero.CreateInstance(Constants.UnitType.MinotaurChampion);
		AddActor(newActor, Constants.FactionType.Decay, 10, 15, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Hero.CreateInstance(Constants.UnitType.MinotaurChampion);
		AddActor(newActor, Constants.FactionType.Decay, 11, 15, true);
		SetReactionRadius(newActor, 0);

		newActor = Hero.CreateInstance(Constants.UnitType.GorgonElderScorpia);
		AddActor(newActor, Constants.FactionType.Decay, 13, 15, true);
		SetReactionRadius(newActor, 0);

		newActor = Hero.CreateInstance(Constants.UnitType.GorgonElderScorpia);
		AddActor(newActor, Constants.FactionType.Decay, 14, 15, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Hero.CreateInstance(Constants.UnitType.GorgonElderScorpia);
		AddActor(newActor, Constants.FactionType.Decay, 15, 15, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Hero.CreateInstance(Constants.UnitType.BogBeast);
		AddActor(newActor, Constants.FactionType.Decay, 17, 15, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Hero.CreateInstance(Constants.UnitType.BogBeast);
		AddActor(newActor, Constants.FactionType.Decay, 18, 15, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Hero.CreateInstance(Constants.UnitType.BogBeast);
		AddActor(newActor, Constants.FactionType.Decay, 19, 15, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Hero.CreateInstance(Constants.UnitType.Alchemist);
		AddActor(newActor, Constants.FactionType.Decay, 21, 15, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Hero.CreateInstance(Constants.UnitType.Alchemist);
		AddActor(newActor, Constants.FactionType.Decay, 22, 15, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Hero.CreateInstance(Constants.UnitType.Alchemist);
		AddActor(newActor, Constants.FactionType.Decay, 23, 15, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Hero.CreateInstance(Constants.UnitType.Dragon);
		AddActor(newActor, Constants.FactionType.Decay, 1, 13, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Hero.CreateInstance(Constants.UnitType.Dragon);
		AddActor(newActor, Constants.FactionType.Decay, 2, 13, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Hero.CreateInstance(Constants.UnitType.Dragon);
		AddActor(newActor, Constants.FactionType.Decay, 3, 13, true);
		SetReactionRadius(newActor, 0);
		
		// Each Cabus in this triplet is a separate new instance assigned to the variable before
		// its own AddActor call. The three are placed at x 5, 6 and 7 on row 13.
		newActor = new Cabus();
		AddActor(newActor, Constants.FactionType.Decay, 5, 13, true);
		SetReactionRadius(newActor, 0);
		
		newActor = new Cabus();
		AddActor(newActor, Constants.FactionType.Decay, 6, 13, true);
		SetReactionRadius(newActor, 0);
		
		newActor = new Cabus();
		AddActor(newActor, Constants.FactionType.Decay, 7, 13, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Hero.CreateInstance(Constants.UnitType.WraithLord);
		AddActor(newActor, Constants.FactionType.Decay, 9, 13, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Hero.CreateInstance(Constants.UnitType.WraithLord);
		AddActor(newActor, Constants.FactionType.Decay, 10, 13, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Hero.CreateInstance(Constants.UnitType.WraithLord);
		AddActor(newActor, Constants.FactionType.Decay, 11, 13, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Hero.CreateInstance(Constants.UnitType.ChaosSpawn);
		AddActor(newActor, Constants.FactionType.Decay, 13, 13, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Hero.CreateInstance(Constants.UnitType.ChaosSpawn);
		AddActor(newActor, Constants.FactionType.Decay, 14, 13, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Hero.CreateInstance(Constants.UnitType.ChaosSpawn);
		AddActor(newActor, Constants.FactionType.Decay, 15, 13, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Hero.CreateInstance(Constants.UnitType.Lich);
		AddActor(newActor, Constants.FactionType.Decay, 17, 13, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Hero.CreateInstance(Constants.UnitType.Lich);
		AddActor(newActor, Constants.FactionType.Decay, 18, 13, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Hero.CreateInstance(Constants.UnitType.Lich);
		AddActor(newActor, Constants.FactionType.Decay, 19, 13, true);
		SetReactionRadius(newActor, 0);
		
		// The Wraith triplet ends row 13 and the method at (21,13) to (23,13). Row 13 holds the
		// last Decay triplets, just as row 21 holds the first Highborn triplets.
		newActor = Actor.CreateInstance(Constants.UnitType.Wraith);
		AddActor(newActor, Constants.FactionType.Decay, 21, 13, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Wraith);
		AddActor(newActor, Constants.FactionType.Decay, 22, 13, true);
		SetReactionRadius(newActor, 0);
		
		newActor = Actor.CreateInstance(Constants.UnitType.Wraith);
		AddActor(newActor, Constants.FactionType.Decay, 23, 13, true);
		SetReactionRadius(newActor, 0);
	}
	
	/// <summary>
	/// Overrides the base hook with an empty body and no call to base.SetAIGoals. This scene
	/// therefore sets no AI goals, and whatever the base version does is not run for this scene.
	/// </summary>
	protected override void SetAIGoals()
	{
	}
	
	#endregion
}
