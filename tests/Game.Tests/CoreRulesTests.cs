using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The core rules under the map, the spells and the AI: path finding, the cast state machine,
/// timers, points of interest, idols and AI interrupts, each through the game's own callers.
/// </summary>
public class CoreRulesTests
{
	/// <summary>
	/// C01M03 with its opening dialog clicked through.
	/// </summary>
	static void StartSwampMission()
	{
		Play.Start("C01M03");
		Play.Frames(60);
		for (int i = 0; i < 30; i++)
			Play.Do("click BackgroundShade", "frames 30");
	}

	/// <summary>
	/// What the log gained while the action ran.
	/// </summary>
	static string LogOf(System.Action action)
	{
		int start = Play.Output.Length;
		action();
		return Play.Output.Substring(start);
	}

	static void Wall(params (int x, int y)[] cells)
	{
		foreach (var cell in cells)
			Play.Cell(cell.x, cell.y)._terrainType = Map.TerrainType.Impassible;
	}

	// Every other row is shifted half a cell and is one cell shorter on the right: a row's cells
	// are those reached from its first one by right neighbours.
	[Fact]
	public void CellsOnTheRightEdgeNeighbourTheSameCellsThatNeighbourThem()
	{
		Play.Start("TestMap");
		Map map = Map.instance;
		HashSet<int> cells = new HashSet<int>();
		for (int y = 0; y < map.height; y++)
			for (int index = y * map.width; cells.Add(index) && map.GetNeighborIndices(index).Contains(index + 1); index++) { }

		foreach (int index in cells)
			foreach (int neighbour in map.GetNeighborIndices(index))
			{
				Assert.Contains(neighbour, cells);
				Assert.Contains(index, map.GetNeighborIndices(neighbour));
			}
	}

	// TestMap: Highborn knights stand at (17..19, 21), nothing on (16, 21..23) or (17, 22).
	[Fact]
	public void MoveGoesAroundAnImpassableCellAndNotOntoItFarOrIntoAWalledInOne()
	{
		Play.Start("TestMap");
		Play.Frames(30);
		Actor knight = Play.UnitAt(17, 21);
		Wall((17, 22));

		List<Map.Cell> path = Map.instance.pathfinder.FindPath(knight.Controller, knight.CellPosition, Play.Cell(16, 23));
		Assert.Equal(new[] { "(17, 21)", "(16, 21)", "(16, 22)", "(16, 23)" }, path.Select(c => c.ToString()));
		// Onto the wall or too far: no move.
		Play.Do("cell 17 21", "rightcell 17 22", "frames 30", "rightcell 24 24", "frames 30");
		Assert.Same(Play.Cell(17, 21), knight.CellPosition);
		Assert.Equal(knight.MovementRate, knight.MovementPointsRemaining);
		Play.Do("rightcell 16 23", "frames 90");
		Assert.Same(Play.Cell(16, 23), knight.CellPosition);
		Assert.Equal(knight.MovementRate - 3, knight.MovementPointsRemaining);

		// Walled in: every neighbour of (16, 21) impassable or taken.
		Wall((16, 20), (15, 21), (17, 20), (17, 21), (16, 22));
		Assert.Null(Map.instance.pathfinder.FindPath(knight.Controller, knight.CellPosition, Play.Cell(16, 21)));
		int points = knight.MovementPointsRemaining;
		Play.Do("cell 16 23", "rightcell 16 21", "frames 60");
		Assert.Same(Play.Cell(16, 23), knight.CellPosition);
		Assert.Equal(points, knight.MovementPointsRemaining);
	}

	// The HUD's move range (MoveSquare sprites, from FloodOutwards with the unit as agent): in a
	// forest at 2 points a cell, the knight's 5 points reach the free cells 2 steps away.
	[Fact]
	public void MoveRangeCountsTheUnitsTerrainCosts()
	{
		Play.Start("TestMap");
		Play.Frames(30);
		foreach (Map.Cell cell in Map.instance.Cells)
			cell._terrainType = Map.TerrainType.Forest;
		Actor knight = Play.UnitAt(17, 21);
		Assert.Equal(5, knight.MovementPointsRemaining);

		Play.Do("cell 17 21", "frames 30");
		var shown = EnginePlayer.RootObjects.Where(o => o.name.StartsWith("MoveSquare") && o.activeInHierarchy)
			.Select(o => Map.instance.WorldToCellPosition(o.transform.position)).ToList();
		var expected = Map.instance.Cells.Where(c => c != knight.CellPosition && Map.instance.Distance(knight.CellPosition, c) <= 2 && c.Entity == null);
		Assert.Equal(expected.OrderBy(c => c.ToString()), shown.OrderBy(c => c.ToString()));
	}

	// A step into a swamp costs a fifth of the unit's hitpoints, down to a tenth of its maximum; a
	// unit already below that loses nothing and gains nothing.
	[Fact]
	public void SwampDamageStopsAtATenthOfTheHitpointsAndNeverHeals()
	{
		Play.Start("TestMap");
		Play.Frames(30);
		Play.Cell(16, 21)._terrainType = Map.TerrainType.Swamp;
		Play.Cell(16, 22)._terrainType = Map.TerrainType.Swamp;
		Actor knight = Play.UnitAt(17, 21);

		Play.Do("cell 17 21", "rightcell 16 21", "frames 90");
		Assert.Same(Play.Cell(16, 21), knight.CellPosition);
		Assert.Equal(knight.MaxHitpoints * 0.8f, knight.Hitpoints, 4);
		knight.Hitpoints = knight.MaxHitpoints * 0.05f;
		Play.Do("rightcell 16 22", "frames 90");
		Assert.Same(Play.Cell(16, 22), knight.CellPosition);
		Assert.Equal(knight.MaxHitpoints * 0.05f, knight.Hitpoints, 4);
	}

	// Setting a unit onto a taken cell puts it on the nearest open one (MapManager.NearestOpenCell):
	// around (18, 21) the walls and the knights at (17, 21) and (19, 21) leave only (19, 22).
	[Fact]
	public void UnitPutOnATakenCellLandsOnTheNearestOpenOne()
	{
		Play.Start("TestMap");
		Play.Frames(30);
		Wall((18, 20), (18, 22), (19, 20));
		Actor mage = Play.UnitAt(21, 21);

		mage.CellPosition = Play.Cell(18, 21);
		Assert.Same(Play.Cell(19, 22), mage.CellPosition);
		Assert.Same(mage, Play.UnitAt(19, 22));
	}

	// The Paladin's blessing from the HUD: its cast machine goes through every state once, and
	// Finished is updated once more (FinishSpellCast) before the machine rests in Idle again.
	[Fact]
	public void SpellCastRunsEachStateOnceAndFinishes()
	{
		Play.Start("TestMap");
		Play.Frames(30);
		Hero paladin = (Hero)Play.UnitAt(9, 19);
		Spell blessing = paladin.Spells[0];
		var states = new List<Spell.CastState>();
		foreach (Spell.CastState state in new[] { Spell.CastState.Charge, Spell.CastState.Release, Spell.CastState.Travel, Spell.CastState.Hit, Spell.CastState.PostHit, Spell.CastState.Finished })
			blessing.Register(state, (spell, faction) => states.Add(state));
		int finished = 0;
		SpellCastController.Instance.SpellCastFinished += spell => finished++;

		Play.Do("cell 9 19", "frames 5", "click HeroSpell1", "frames 200");
		Assert.Equal(new[] { Spell.CastState.Charge, Spell.CastState.Release, Spell.CastState.Travel, Spell.CastState.Hit, Spell.CastState.PostHit, Spell.CastState.Finished }, states);
		Assert.Equal(1, finished);
		Assert.Equal(Spell.CastState.Idle, blessing.CastingStateMachine.CurrentState);
		Assert.Contains(blessing, Play.UnitAt(10, 19).SpellEffects);
	}

	// Game time runs 1/30 s a frame: actions run once their delay has passed, equal delays in the
	// order they were asked for, and one asked for from inside another, already due, in the same frame.
	[Fact]
	public void DelayedActionsRunInOrderOfDueTime()
	{
		Play.Start("TestMap");
		var ran = new List<string>();
		DelayedTrigger.Execute(1f, () => ran.Add("a"));
		DelayedTrigger.Execute(0.5f, () => ran.Add("b"));
		DelayedTrigger.Execute(1f, () => ran.Add("c"));
		DelayedTrigger.Execute(0f, () => { ran.Add("d"); DelayedTrigger.Execute(0f, () => ran.Add("e")); });

		Play.Frames(1);
		Assert.Equal(new[] { "d", "e" }, ran);
		Play.Frames(20);
		Assert.Equal(new[] { "d", "e", "b" }, ran);
		Play.Frames(20);
		Assert.Equal(new[] { "d", "e", "b", "a", "c" }, ran);
		Play.Frames(60);
		Assert.Equal(5, ran.Count);
	}

	// A knight next to the Decay monolith at (17, 23) takes it: its spell moves to the Highborn.
	[Fact]
	public void CapturedMonolithGivesItsSpellToTheCaptor()
	{
		Play.Start("TestMap");
		Play.Frames(30);
		Monolith monolith = (Monolith)Play.Cell(17, 23).POI;
		Faction highborn = Play.Manager.GetFaction(Constants.FactionType.Highborn);
		Faction decay = Play.Manager.GetFaction(Constants.FactionType.Decay);
		Assert.Same(monolith.Spell, decay.POISpells[monolith]);
		Assert.Equal(4, highborn.POISpells.Count);

		Play.Do("cell 17 21", "rightcell 17 22", "frames 60", "rightcell 17 23", "frames 30");
		Assert.Equal(Constants.FactionType.Highborn, monolith.FactionType);
		Assert.Same(monolith.Spell, highborn.POISpells[monolith]);
		Assert.False(decay.POISpells.ContainsKey(monolith));
		Assert.Contains("awarded Lightning to Highborn", Play.Output);
		Assert.True(Play.Shows("Spell05/Background: Icon_Spell_Lightning"));
	}

	// C01M03: the Paladin set next to the spout at (6, 8) arms it; at the start of each turn after
	// (Decay's, then Highborn's second) it burns him, and only him.
	[Fact]
	public void ArmedFirespoutBurnsTheUnitsAroundIt()
	{
		StartSwampMission();
		Actor archie = Play.UnitAt(2, 10), trillian = Play.UnitAt(2, 9);
		Firespout spout = (Firespout)Play.Cell(6, 8).POI;
		Assert.False(spout.Armed);

		archie.CellPosition = Play.Cell(5, 8);
		Assert.True(spout.Armed);
		Play.Do("click EndTurnButton", "frames 300");
		Assert.Contains("Highborn begins turn 2", Play.Output);
		Assert.Contains("Firespout did 25 damage to Highborn Paladin (5, 8)", Play.Output);
		Assert.Equal(archie.MaxHitpoints - 50, archie.Hitpoints);
		Assert.Equal(trillian.MaxHitpoints, trillian.Hitpoints);
	}

	// C01M03: the Rogue searches the Defense ruin at (0, 7); the Highborn keep its idol, the
	// Paladin takes a quarter less physical damage, and both survive a quick save and load.
	[Fact]
	public void IdolRaisesAStatAndSurvivesASavedGame()
	{
		StartSwampMission();
		Actor archie = Play.UnitAt(2, 10);
		float defense = archie.PhysicalDefense;
		Play.UnitAt(2, 9).CellPosition = Play.Cell(1, 7);

		Play.Do("cell 1 7", "frames 5", "rightcell 0 7", "frames 60");
		Faction highborn = Play.Manager.GetFaction(Constants.FactionType.Highborn);
		Assert.Equal(Constants.IdolType.Defense, Assert.Single(highborn.IdolEffects).Type);
		Assert.Equal(defense * 0.75f, archie.PhysicalDefense, 4);

		for (int i = 0; i < 10; i++)
			Play.Do("click BackgroundShade", "frames 30");
		Play.Do("button QuickSave", "frames 5", "button QuickLoad", "frames 120");
		Actor loaded = Play.Manager.FindActorByTag(archie.Tag);
		Assert.NotSame(archie, loaded);
		Assert.Equal(Constants.IdolType.Defense, Assert.Single(Play.Manager.GetFaction(Constants.FactionType.Highborn).IdolEffects).Type);
		Assert.Equal(defense * 0.75f, loaded.PhysicalDefense, 4);
	}

	// TestMap's Decay units react to nothing (radius 0). Within 2 cells the Skeleton at (15, 4)
	// sees the Knights 2 cells off at (15, 6) and a Highborn keep next to it, and goes for the
	// nearer keep; the Monk at (11, 4) heals the Minotaur at (9, 4) once it is wounded.
	[Fact]
	public void EachAIInterruptFiresOnItsCondition()
	{
		Play.Start("TestMap");
		Play.Frames(30);
		Faction decay = Play.Manager.GetFaction(Constants.FactionType.Decay);
		Actor skeleton = Play.UnitAt(15, 4), monk = Play.UnitAt(11, 4), minotaur = Play.UnitAt(9, 4);
		AIAgent skeletonAI = (AIAgent)skeleton.Controller, monkAI = (AIAgent)monk.Controller;

		Assert.DoesNotContain("Considering interruption", LogOf(() => skeletonAI.Think(decay)));
		Play.Manager.Scene.SetReactionRadius(skeleton, 2);
		string log = LogOf(() => skeletonAI.Think(decay));
		Assert.Contains("Considering interruption Attack Knights", log);
		Assert.Contains("Considering interruption Attack Keep", log);
		Assert.Contains("Carrying out goal Attack Keep", log);

		monkAI.Interrupts.Add(AIInterrupt.CreateInstance(AIInterruptType.WoundedComrade, 1000));
		Assert.DoesNotContain("Considering interruption", LogOf(() => monkAI.Think(decay)));
		minotaur.TakeDamage(30, Constants.DamageType.Physical, true);
		Assert.Contains("Carrying out goal Heal Minotaur", LogOf(() => monkAI.Think(decay)));
	}

	// The missions set Decay units to guard their structures as well as their heroes.
	[Fact]
	public void AGoalToGuardAStructureIsCarriedOut()
	{
		Play.Start("TestMap");
		Play.Frames(30);
		Actor skeleton = Play.UnitAt(15, 4);
		Structure keep = Play.Manager.POIs.OfType<Structure>().First(p => p.FactionType == Constants.FactionType.Decay);
		Play.Manager.Scene.SetGoal(skeleton, new AIGoalGuard(keep, 3));

		Assert.Contains("Carrying out goal Guard " + keep.Name,
			LogOf(() => ((AIAgent)skeleton.Controller).Think(Play.Manager.GetFaction(Constants.FactionType.Decay))));
	}
}
