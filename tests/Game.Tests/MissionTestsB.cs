/*
 * Plays missions C01M05 to C01M08, their challenge maps and the test levels through host commands,
 * and checks what their scripts do: opening dialog, gates raised or lowered, castles appearing,
 * the boss and the win panel. Each test starts a fresh run with Play.Start, then calls Talk to
 * clear the opening dialog and camera pans before it acts. Take and Order put a unit straight onto
 * a cell and then issue the same select and right-click commands a player would, so the outcome
 * comes from the game's own combat and triggers. Unit and Place look things up in the MapManager
 * that the run builds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The missions C01M05 to C01M08 with their challenges, the test levels and the HUD development
/// level, started through the host's builder and played with host commands.
/// </summary>
public class MissionTestsB
{
	/// <summary>
	/// Dialog counts as up while a BackgroundShade object exists; Talk clicks that same object to
	/// move the dialog on.
	/// </summary>
	static bool DialogShown { get { return GameObject.Find("BackgroundShade") != null; } }

	/// <summary>
	/// Clicks through the dialog lines and waits out the scripted pans until the player's turn is
	/// free; returns the dialog texts shown meanwhile.
	/// </summary>
	static List<string> Talk()
	{
		// Holds the dialog lines in the order they were read.
		List<string> shown = new List<string>();
		// Counts consecutive 20-frame rounds with no dialog and no pause; ten such rounds end the
		// wait.
		int calm = 0;
		// The wait stops after ten calm rounds in a row, or after 200 rounds (4000 frames) at
		// most. For example, a dialog seen in round 3 resets the count, so the earliest exit is
		// round 13.
		for (int i = 0; i < 200 && calm < 10; i++)
		{
			Play.Frames(20);
			if (DialogShown)
			{
				// The lines are read before the click, because the click moves on to the next
				// line.
				shown.AddRange(Play.Screen().Where(line => line.Contains("/DialogText: ")));
				Play.Do("click BackgroundShade");
				calm = 0;
			}
			else
			{
				// A paused manager resets the count just as a dialog does, so Talk waits until
				// play is free again and not merely until no dialog is showing.
				calm = Play.Manager.IsPaused ? 0 : calm + 1;
			}
		}
		return shown;
	}

	static Actor Unit(Constants.UnitType type)
	{
		// Returns the first active actor of that type in list order. Tests that need a second unit
		// of the same type use Last instead.
		return Play.Manager.PlayerFaction.Actors.First(a => a.IsActive && a.Type == type);
	}

	static T Place<T>(int x, int y) where T : PointOfInterest
	{
		// First throws if no point of interest stands on the cell, and the cast throws if the one
		// found is not a T.
		return (T)Play.Manager.POIs.First(p => p.CellPosition.x == x && p.CellPosition.y == y);
	}

	/// <summary>
	/// Set-up: the place's defenders have one hitpoint left and the unit stands on a free cell
	/// beside it. Then the player selects the unit and attacks the place, which falls.
	/// </summary>
	static void Take(Actor unit, Structure place)
	{
		// Scans the cells row by row: index i maps to x = i % width and y = i / width, so with
		// width 30, i = 65 gives (5, 2). It takes the first empty plains cell at distance 1 and
		// throws if there is none.
		Map.Cell beside = Enumerable.Range(0, Map.instance.width * Map.instance.height)
			.Select(i => Play.Cell(i % Map.instance.width, i / Map.instance.width))
			.First(c => Map.instance.Distance(c, place.CellPosition) == 1 && c.Entity == null && c._terrainType == Map.TerrainType.Plains);
		// Lowers the defenders to one hitpoint so the attack can finish them. A place whose
		// Defenders is null is attacked as it is.
		if (place.Defenders != null)
		{
			place.Defenders.Hitpoints = 1;
		}
		// 300 frames give the move, the fight and the capture time to play out before the faction
		// is checked.
		Order(unit, beside, place.CellPosition, 300);
		// The place counts as taken once its faction is Highborn.
		Assert.Equal(Constants.FactionType.Highborn, place.FactionType);
	}

	/// <summary>
	/// Set-up: the unit stands on the free cell and the camera shows the target. Then the player
	/// selects the unit and right-clicks the target cell: a move, or an attack on what is there.
	/// </summary>
	static void Order(Actor unit, Map.Cell from, Map.Cell target, int frames)
	{
		// The unit is moved by setting CellPosition, so the cell must be empty first.
		Assert.Null(from.Entity);
		unit.CellPosition = from;
		// The ten frames after focusing give the camera time to move before cells are clicked.
		Play.Manager.GetMapCamera().FocusOn(target, 0.1f, null);
		Play.Frames(10);

		// "cell" selects the unit at its cell, "rightcell" gives the order, and the frames let it
		// play out.
		Play.Do("cell " + from.x + " " + from.y, "rightcell " + target.x + " " + target.y, "frames " + frames);
	}

	/// <summary>
	/// A null opening skips the dialog check. C01M07Challenge expects the same opening line as
	/// C01M07.
	/// </summary>
	[Theory]
	[InlineData("C01M05", "STORY.C01M05.MISSION_START1.MAGE")]
	[InlineData("C01M05Challenge", "CHALLENGE.C01M05.MISSION_START1.ENZO")]
	[InlineData("C01M06", "STORY.C01M06.MISSION.START1.CABUS")]
	[InlineData("C01M06Challenge", "CHALLENGE.C01M06.MISSION_START1.CABUS")]
	[InlineData("C01M07", "STORY.C01M07.MISSION.START1.WRAITH_LORD")]
	[InlineData("C01M07Challenge", "STORY.C01M07.MISSION.START1.WRAITH_LORD")]
	[InlineData("C01M08", "STORY.C01M08.MISSION_START1.FLOYD")]
	[InlineData("C01M08Challenge", null)]
	[InlineData("TestMapUnitsOnly", null)]
	[InlineData("CombatTest", null)]
	public void EachLevelStartsWithItsUnitsAndPlacesShowsItsOpeningAndPlaysBothSides(string level, string opening)
	{
		Play.Start(level);
		// Each level runs under a scene class whose type name is the level's name.
		Assert.Equal(level, Play.Manager.Scene.GetType().Name);
		Assert.Contains(Play.Manager.PlayerFaction.Actors, a => a.IsActive && a.CellPosition != null);
		Assert.Contains(Play.Manager.EnemyFaction.Actors, a => a.IsActive && a.CellPosition != null);
		// TestMapUnitsOnly is the one level allowed to have no active point of interest.
		Assert.True(level == "TestMapUnitsOnly" || Play.Manager.POIs.Any(p => p.IsActive));

		List<string> dialog = Talk();
		if (opening != null)
		{
			Assert.Contains(dialog, line => line.EndsWith("/DialogText: " + opening));
		}

		// EndTurn runs the whole Decay turn, so afterwards the player is current again and on turn
		// 2.
		Play.EndTurn();
		Assert.Contains("Decay begins turn 1.", Play.Output);
		Assert.Contains("Decay ends turn 1.", Play.Output);
		Assert.Same(Play.Manager.PlayerFaction, Play.Manager.CurrentFaction);
		Assert.Equal(2, Play.Manager.PlayerFaction.Turn);
		Assert.DoesNotContain("Error:", Play.Output);
		Assert.DoesNotContain("has no ambient sounds", Play.Output);
	}

	[Fact]
	public void TheHudDevelopmentLevelDrivesItsOwnHud()
	{
		Play.Start("HudDevelopmentScene");
		// Two frames let the HUD fill in before its labels are read.
		Play.Frames(2);
		Assert.True(Play.Shows("PlayerSelectionPortrait/UnitSelectionNameLabel: Paladin"));
		Assert.True(Play.Shows("EnemySelectionPortrait/UnitSelectionNameLabel: Skeletons"));
		Assert.True(Play.Shows("SpellGrid/Spell12/Background: UI_Floyd_LifeTap_01"));

		// ButtonNext changes both portraits.
		Play.Do("click ButtonNext");
		Assert.True(Play.Shows("PlayerSelectionPortrait/UnitSelectionNameLabel: Archers"));
		Assert.True(Play.Shows("EnemySelectionPortrait/UnitSelectionNameLabel: Mage"));

		// A click on a typed line shows the next one; a click while it types finishes it.
		Play.Do("frames 60");
		Assert.True(Play.Shows("DialogText: STORY.C01M01.MISSION_START1.PALADIN"));
		// After 60 frames the first line is fully typed. The first click starts the next line, and
		// the second click finishes typing it.
		Play.Do("click BackgroundShade", "click BackgroundShade");
		Assert.True(Play.Shows("DialogText: STORY.C01M01.MISSION_START2.MINOTAUR"));

		Play.Do("click MenuButton");
		Assert.True(Play.Shows("OptionsWindow(Clone)/OptionsCloseButton/Label: Close"));

		// The level's script is the HUD's model: no mission turn runs over it.
		Assert.DoesNotContain("begins turn", Play.Output);
		Assert.DoesNotContain("Error:", Play.Output);
	}

	[Fact]
	public void CombatTestPairsEachFightInTheFirstDecayTurn()
	{
		Play.Start("CombatTest");
		Play.EndTurn();
		// Cuts the output at the start of the first Decay turn, so only its fights are matched.
		// Substring throws if that line is missing.
		string decayTurn = Play.Output.Substring(Play.Output.IndexOf("Decay begins turn 1."));
		Assert.Contains("[Combat] Decay Knights (0, 0) attacks Highborn Knights (1, 0).", decayTurn);
		Assert.Contains("[Combat] Decay Keep (6, 0) fires Arrows at (7, 1).", decayTurn);
		Assert.Contains("[Combat] Highborn Keep (6, 2) fires Arrows at (6, 1).", decayTurn);
		// Only the side being attacked is checked here, not which unit attacks.
		Assert.Contains("attacks Highborn Militia (11, 1).", decayTurn);
		Assert.Contains("attacks Highborn Knights (17, 0).", decayTurn);
		Assert.Contains("attacks Highborn Mage (23, 1).", decayTurn);
		Assert.Contains("attacks Highborn Wizards (29, 0).", decayTurn);
	}

	[Fact]
	public void C01M06StepInFrontOfTheRaisedGateStartsTheGateDialogThenPansToTrillian()
	{
		Play.Start("C01M06");
		Talk();
		// The gate at (20, 9) is up before the step.
		Assert.True(Place<Blocker>(20, 9).IsActive);

		// Moves the unit from (20, 5) to (20, 7), the cell in front of the gate.
		Play.Do("cell 20 5", "rightcell 20 7", "frames 60");
		Assert.True(DialogShown);
		List<string> dialog = Talk();
		Assert.Contains(dialog, line => line.EndsWith("DialogText: STORY.C01M06.GATE_CLOSED1.CABUS"));
		Assert.Contains(dialog, line => line.EndsWith("DialogText: STORY.C01M06.GATE_CLOSED4.TRILLIAN"));

		// Once only: stepping there again starts nothing.
		Play.Do("cell 20 7", "rightcell 21 7", "frames 60");
		Assert.False(DialogShown);
	}

	[Fact]
	public void C01M05TakingTheFirstTownOpensItsGate()
	{
		Play.Start("C01M05");
		Talk();
		// The gate's point of interest is found by its tag and its model by its object name, and
		// the test checks both.
		Blocker gate1 = (Blocker)Play.Manager.FindPoiByTag("gate1");
		MeshRenderer gateModel = GameObject.Find("ironGate1").GetComponent<MeshRenderer>();
		Assert.True(gate1.IsActive);

		Take(Unit(Constants.UnitType.Knight), Place<Structure>(12, 10));
		List<string> dialog = Talk();
		Assert.False(gate1.IsActive);
		Assert.False(gateModel.enabled);
		// Only the first gate opens; gate2 stays up.
		Assert.True(((Blocker)Play.Manager.FindPoiByTag("gate2")).IsActive);
		Assert.Contains(dialog, line => line.EndsWith("DialogText: STORY.C01M05.1ST_GATE1.MAGE"));
	}

	[Fact]
	public void C01M05ChallengeTheTowerGreetsTheFirstUnitAndTheNextOneWins()
	{
		Play.Start("C01M05Challenge");
		Talk();

		Actor knight = Unit(Constants.UnitType.Knight);
		Order(knight, Play.Cell(7, 21), Play.Cell(5, 21), 60);
		// The move has reached the tower cell before the greeting is checked.
		Assert.Same(Play.Cell(5, 21), knight.CellPosition);
		List<string> dialog = Talk();
		Assert.Contains(dialog, line => line.EndsWith("DialogText: STORY.C01M05.COUNCIL_SOMEBODY_ENTERED1.TOWER"));

		// The next unit in the tower wins the mission, with the dragon alive too.
		Order(Unit(Constants.UnitType.Dwarf), Play.Cell(7, 20), Play.Cell(5, 20), 60);
		dialog = Talk();
		Assert.Contains(dialog, line => line.EndsWith("DialogText: STORY.C01M05.WIN_&_DRAGON_NOT_DEFEATED1.COUNCIL"));
		Assert.True(Play.Shows("TextSprite: ui_hb_wins_text"));
	}

	[Fact]
	public void C01M06ChallengeTakingTheTownLowersTheGate()
	{
		Play.Start("C01M06Challenge");
		Talk();
		Blocker gate = Place<Blocker>(21, 9);
		Assert.True(gate.IsActive);

		Take(Unit(Constants.UnitType.Paladin), Place<Structure>(20, 11));
		Assert.False(gate.IsActive);
	}

	[Fact]
	public void C01M07TakingTheIslandTownTurnsTheGhostCastlesIntoDecayCastles()
	{
		Play.Start("C01M07");
		Talk();
		Structure castle1 = Place<Structure>(12, 22);
		Structure castle2 = Place<Structure>(23, 16);
		Assert.False(castle1.IsActive);
		Assert.False(castle2.IsActive);

		Take(Unit(Constants.UnitType.Knight), Place<Structure>(17, 6));
		List<string> dialog = Talk();
		Assert.Contains(dialog, line => line.EndsWith("DialogText: STORY.C01M07.ISLAND.TOWN1.PALADIN"));
		Assert.Null(GameObject.Find("GhostCastle2"));
		Assert.Null(GameObject.Find("GhostCastle3"));
		Assert.NotNull(GameObject.Find("GhostCastle1"));
		Assert.True(castle1.IsActive);
		Assert.True(castle2.IsActive);
		Assert.Contains(dialog, line => line.EndsWith("DialogText: STORY.C01M07.ISLAND.TOWN5.WISE_OLD_MAN"));
	}

	[Fact]
	public void C01M07ChallengeBothHighbornCastlesBringTheBossOnceAndTakingHisCastleAfterHisDeathWins()
	{
		Play.Start("C01M07Challenge");
		Talk();

		Take(Unit(Constants.UnitType.Knight), Place<Structure>(12, 22));
		List<string> dialog = Talk();
		Assert.Contains(dialog, line => line.EndsWith("DialogText: STORY.C01M07.CAPTURE_CASTLE01_HIGHBORN1.WRAITHS"));
		Assert.DoesNotContain(dialog, line => line.Contains("SPAWN_BOSS_AND_DECAY_CASTLE"));

		// Last picks a knight other than the one Unit returned for the first capture.
		Take(Play.Manager.PlayerFaction.Actors.Last(a => a.IsActive && a.Type == Constants.UnitType.Knight), Place<Structure>(23, 16));
		dialog = Talk();
		Assert.Contains(dialog, line => line.EndsWith("DialogText: STORY.C01M07.SPAWN_BOSS_AND_DECAY_CASTLE1.WRAITH_LORD"));

		// The predicate does not check IsActive, so the lord is found whatever his state.
		Actor lord = Play.Manager.EnemyFaction.Actors.First(a => a.Type == Constants.UnitType.WraithLord);
		lord.Hitpoints = 1;
		// The paladin attacks from the first empty plains cell next to the lord, who has one
		// hitpoint left.
		Order(Unit(Constants.UnitType.Paladin), lord.CellPosition.neighbors.Cast<Map.Cell>().First(c => c.Entity == null && c._terrainType == Map.TerrainType.Plains), lord.CellPosition, 300);
		Assert.False(lord.IsActive);
		// A later capture does not bring him back.
		Take(Unit(Constants.UnitType.Sorceress), Place<Structure>(12, 8));
		Assert.DoesNotContain(Talk(), line => line.Contains("SPAWN_BOSS_AND_DECAY_CASTLE"));
		Assert.False(lord.IsActive);
		Take(Unit(Constants.UnitType.Mage), Place<Structure>(17, 14));
		// ReadDialog clicks through the lines that follow the last capture; after that the win
		// panel should show.
		Play.ReadDialog();
		Assert.True(Play.Shows("TextSprite: ui_hb_wins_text"));
	}

	[Fact]
	public void C01M08TakingATownRaisesItsGate()
	{
		Play.Start("C01M08");
		Talk();
		Blocker gate3 = Place<Blocker>(10, 10);
		MeshRenderer gateModel = GameObject.Find("ironGate3").GetComponent<MeshRenderer>();
		// This gate starts lowered; a capture raises it and turns its model on.
		Assert.False(gate3.IsActive);

		Take(Unit(Constants.UnitType.Knight), Place<Structure>(0, 7));
		List<string> dialog = Talk();
		Assert.True(gate3.IsActive);
		Assert.True(gateModel.enabled);
		Assert.Contains(dialog, line => line.EndsWith("DialogText: STORY.C01M08.TOWN03.CAPTURED.HIGHBORN1.ARCHIE"));
	}

	[Fact]
	public void C01M08ChallengeTheThirdGateRisesOnlyWithBothItsTowns()
	{
		Play.Start("C01M08Challenge");
		Talk();
		Blocker gate3 = Place<Blocker>(10, 10);

		Take(Unit(Constants.UnitType.Knight), Place<Structure>(1, 3));
		Talk();
		// One of the gate's two towns is not enough to raise it.
		Assert.False(gate3.IsActive);

		Take(Play.Manager.PlayerFaction.Actors.Last(a => a.IsActive && a.Type == Constants.UnitType.Knight), Place<Structure>(0, 7));
		Talk();
		Assert.True(gate3.IsActive);
	}

	[Fact]
	public void C01M08ChallengeTakingTheDecayCastleOpensTheWinWindow()
	{
		Play.Start("C01M08Challenge");
		Talk();
		// Set-up: the castle shows, as once all six towns are taken.
		Structure castle = Place<Structure>(12, 22);
		// Forcing the castle active stands in for the six captures that would otherwise make it
		// appear.
		castle.IsActive = true;

		Take(Unit(Constants.UnitType.Knight), castle);
		Assert.True(Play.Shows("TextSprite: ui_hb_wins_text"));
	}
}
