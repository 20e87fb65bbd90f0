/*
 * Plays each campaign mission, its challenge and the arena level from the start, driving them only
 * through host commands and reading the screen as lines of text. Until is the wait used
 * everywhere. It steps the game a second at a time, clicks through every dialog line that shows up
 * and records each line in _read, which the asserts later search for story keys. Attack, Move,
 * EndTurn and TakeTown build player actions on two helpers: Look scrolls the camera so the clicked
 * cell is on screen, and Until with PlayerMayAct waits for what the action set off. Since xUnit
 * makes a new instance for each test, each test starts with an empty _read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>
/// The first campaign missions, their challenges and the arena level, each started through the
/// host's level builder and played with host commands.
/// </summary>
public class MissionTestsA
{
	/// <summary>
	/// Screen lines read as "path: text", so this prefix both tells whether a dialog is up and
	/// marks where its text starts.
	/// </summary>
	const string DialogText = "DialogPanel/DialogText: ";

	/// <summary>
	/// The dialog lines read so far, in order.
	/// </summary>
	readonly List<string> _read = new List<string>();

	/// <summary>
	/// Runs whole seconds of frames, reading every dialog line that comes up as a player would,
	/// until the condition holds or the time is out; true if it holds.
	/// </summary>
	bool Until(Func<bool> done, int seconds = 300)
	{
		// The condition is checked before each second of frames, so a condition that already holds
		// runs no frames at all.
		for (int i = 0; i < seconds && !done(); i++)
		{
			Play.Frames(30);
			// At most 20 clicks a second, so a dialog that keeps coming back cannot hold the loop
			// for longer than that.
			for (int clicks = 0; clicks < 20 && Play.Shows(DialogText); clicks++)
			{
				string line = Play.Screen().First(text => text.Contains(DialogText));
				// This keeps only what follows the prefix: "DialogPanel/DialogText: STORY.X" gives
				// "STORY.X". The dialog shows text keys, so that is what _read holds.
				line = line.Substring(line.IndexOf(DialogText) + DialogText.Length);
				// The line types out; what has shown of it so far is replaced.
				if (_read.Count > 0 && line.StartsWith(_read[_read.Count - 1]))
				{
					// If "STORY.C01" was read and "STORY.C01M01.X" shows a second later, the
					// partial entry is overwritten instead of adding a second entry.
					_read[_read.Count - 1] = line;
				}
				else
				{
					_read.Add(line);
				}
				// Clicking the shade advances the dialog, which is what a player does to read on.
				Play.Do("click BackgroundShade");
			}
		}
		// The condition is checked once more after the loop, so a condition first met in the final
		// second still counts as met.
		return done();
	}

	/// <summary>
	/// True once the player may act: the player's turn, no dialog up, nothing paused, fighting or
	/// on its way.
	/// </summary>
	static bool PlayerMayAct()
	{
		// The cast throws if the player faction is not a LocalFaction. WaitingForAction counts as
		// busy because an ordered action has not played out yet.
		return Play.Manager.CurrentFaction == Play.Manager.PlayerFaction && !Play.Manager.IsPaused &&
			!Play.Manager.combatManager.IsFighting && !Play.Shows(DialogText) &&
			((LocalFaction)Play.Manager.PlayerFaction).CurrentState != LocalFactionState.WaitingForAction;
	}

	static Actor Unit(Constants.UnitType type)
	{
		// Player actors come before enemy ones, so if both sides have the type, the player's unit
		// wins. First throws when neither side has one.
		return Play.Manager.PlayerFaction.Actors.Concat(Play.Manager.EnemyFaction.Actors).First(actor => actor.Type == type);
	}

	static Structure Place(string tag)
	{
		// A tag of a point that is not a Structure makes the cast throw.
		return (Structure)Play.Manager.FindPoiByTag(tag);
	}

	/// <summary>
	/// Scrolls the map with the arrow axes, as a player does, until the cell is in the middle half
	/// of the screen.
	/// </summary>
	static void Look(Map.Cell cell)
	{
		// The loop gives up silently after 600 steps, so a cell that never gets centred is not
		// reported here. It would show up as a failed click later.
		for (int i = 0; i < 600; i++)
		{
			UnityEngine.Vector3 point = UnityEngine.Camera.main.WorldToScreenPoint(cell._worldPosition);
			// These are integer quarters of the screen. With a width of 1024, x below 256 scrolls
			// -1 and x above 768 scrolls +1.
			int x = point.x < UnityEngine.Screen.width / 4 ? -1 : point.x > UnityEngine.Screen.width * 3 / 4 ? 1 : 0;
			int y = point.y < UnityEngine.Screen.height / 4 ? -1 : point.y > UnityEngine.Screen.height * 3 / 4 ? 1 : 0;
			if (x == 0 && y == 0)
			{
				return;
			}
			// Only one axis moves per step, and horizontal goes first. Vertical scrolling starts
			// only once x is inside the middle half.
			Play.Do(x != 0 ? "axis Horizontal " + x : "axis Vertical " + y);
		}
	}

	/// <summary>
	/// Sets a unit on a free cell beside its target with its point back, then, as the player,
	/// selects it and orders the attack by mouse.
	/// </summary>
	static void Attack(Actor attacker, MapEntity target)
	{
		// A cell already held by the attacker counts as free, so an attacker that is already
		// beside the target stays put. If every neighbour is taken by another unit, First throws.
		Map.Cell beside = target.CellPosition.neighbors.Cast<Map.Cell>().First(cell => cell.Entity == null || cell.Entity == attacker);
		// The unit is set in place rather than ordered to move there. That leaves the mouse orders
		// below as the only player actions.
		attacker.CellPosition = beside;
		// Exactly one action point is given back, so the attack can go ahead even after the unit
		// has acted this turn.
		attacker.ActionPointsRemaining = 1;
		Look(target.CellPosition);
		// A left click on the attacker's cell selects it, and a right click on the target orders
		// the attack.
		Play.Do("cell " + beside.x + " " + beside.y, "rightcell " + target.CellPosition.x + " " + target.CellPosition.y);
	}

	/// <summary>
	/// Selects the unit and orders it, by mouse, to the cell; waits until the move and what it
	/// set off are over.
	/// </summary>
	void Move(Actor actor, int x, int y)
	{
		Look(Play.Cell(x, y));
		// The unit is selected from its cell at the time of the call, before any move.
		Play.Do("cell " + actor.CellPosition.x + " " + actor.CellPosition.y, "rightcell " + x + " " + y);
		Assert.True(Until(PlayerMayAct));
	}

	void EndTurn()
	{
		int turn = Play.Manager.PlayerFaction.Turn;
		Play.Do("click EndTurnButton");
		// The turn counter only goes up after the enemy turn, so this waits through Decay's whole
		// turn and any dialog it raises.
		Assert.True(Until(() => Play.Manager.PlayerFaction.Turn == turn + 1 && PlayerMayAct()));
	}

	/// <summary>
	/// Takes a town whose defenders are down to their last hitpoint.
	/// </summary>
	void TakeTown(Actor attacker, string tag)
	{
		Structure town = Place(tag);
		// A town without defenders is attacked as it is.
		if (town.Defenders != null)
		{
			// With one hitpoint left, the single attack below is enough to take the town.
			town.Defenders.Hitpoints = 1;
		}
		Attack(attacker, town);
		Assert.True(Until(PlayerMayAct));
		Assert.Equal(Constants.FactionType.Highborn, town.FactionType);
	}

	[Theory]
	[InlineData("C01M01", "STORY.C01M01.MISSION_START1.PALADIN")]
	[InlineData("C01M01Challenge", "CHALLENGE.C01M01.MISSION_START1.ARCHIE")]
	[InlineData("C01M01FENMENIX", null)]
	[InlineData("C01M02", "STORY.C01M02.MISSION.START1.ARCHIE")]
	[InlineData("C01M02Challenge", "STORY.C01M02.MISSION.START1.ARCHIE")]
	[InlineData("C01M03", "STORY.C01M03.MISSION.START1.ARCHIE")]
	[InlineData("C01M03Challenge", null)]
	[InlineData("C01M04", "STORY.C01M04.MISSION.START1.ENZO")]
	[InlineData("C01M04Challenge", null)]
	public void LevelBuildsShowsItsOpeningAndBothSidesTakeTurns(string level, string opening)
	{
		Play.Start(level);

		Assert.Equal(level, Play.Manager.Scene.Name);
		Assert.Contains(Play.Manager.PlayerFaction.Actors, actor => actor.IsActive);
		Assert.Contains(Play.Manager.EnemyFaction.Actors, actor => actor.IsActive);
		Assert.NotEmpty(Play.Manager.POIs);
		// The start's undo snapshot holds every unit under its own tag.
		Assert.DoesNotContain("Duplicate key", Play.Output);
		if (opening != null)
		{
			// This polls up to ten times every 10 frames, because the opening line may appear a
			// little after the level starts.
			for (int i = 0; i < 10 && !Play.Shows(DialogText + opening); i++)
			{
				Play.Frames(10);
			}
			Assert.True(Play.Shows(DialogText + opening));
		}

		// The opening dialog is read away here, so the end of turn that follows is a real player
		// action.
		Assert.True(Until(PlayerMayAct));
		EndTurn();
		// The log line proves that the Decay faction took its own turn 1 and ended it.
		Assert.Contains("Decay ends turn 1.", Play.Output);
	}

	[Fact]
	public void C01M01ThirdTownBringsTheMinotaurWhoseDeathWinsAndUnlocksTheNextMission()
	{
		Play.Start("C01M01");
		Assert.True(Until(PlayerMayAct));
		Actor knight = Unit(Constants.UnitType.Knight);
		Actor minotaur = Play.Manager.FindActorByTag("minotaur");

		TakeTown(knight, "town1");
		Assert.Contains("STORY.C01M01.FIRST_TOWN_CAPTURED1.PALADIN", _read);
		TakeTown(knight, "town2");
		Assert.False(minotaur.IsActive);
		TakeTown(knight, "town3");
		Assert.True(minotaur.IsActive);
		Assert.Contains("STORY.C01M01.DECAY_HERO_SPAWN1.MINOTAUR", _read);

		// One hitpoint lets the knight's single attack kill the Minotaur and set off the win.
		minotaur.Hitpoints = 1;
		Attack(knight, minotaur);
		Assert.True(Until(() => Play.Shows("ContinueButton/Label: Continue")));
		Assert.Contains("STORY.C01M01.DECAY_HERO_KILLED.WIN7.LICH", _read);
		Assert.True(HighbornGameOptions.CurrentOptions.MissionUnlocks["C01M02"]);
	}

	[Fact]
	public void C01M01PaladinFallingLosesWithoutUnlockingTheNextMission()
	{
		Play.Start("C01M01");
		Assert.True(Until(PlayerMayAct));
		Actor paladin = Unit(Constants.UnitType.Paladin);

		// With one hitpoint, the fight the Paladin starts leaves him dead, and the asserts below
		// check for that.
		paladin.Hitpoints = 1;
		Attack(paladin, Play.Manager.FindActorByTag("enemyKnights1"));

		Assert.True(Until(() => Play.Shows("RestartButton/Label: Restart Mission")));
		Assert.False(paladin.IsActive);
		// The lose line must be the last one read, so no dialog comes after the loss.
		Assert.Equal("STORY.C01M01.HIGHBORN_HERO_KILLED.LOSE2.PALADIN", _read.Last());
		Assert.False(Play.Shows("ContinueButton"));
		Assert.False(HighbornGameOptions.CurrentOptions.MissionUnlocks["C01M02"]);
	}

	[Fact]
	public void C01M01FirstForestEnteredIsToldOfAndWakesItsSkeleton()
	{
		Play.Start("C01M01");
		Assert.True(Until(PlayerMayAct));
		Actor knight = Play.Manager.FindActorByTag("knight1");

		// (5, 6) is the first forest cell the knight enters here, and the asserted story key is
		// tied to that.
		Move(knight, 5, 6);
		Assert.Equal("STORY.C01M01.FIRST_ENTER_FOREST1.PALADIN", _read.Last());
		EndTurn();
		// This searches the whole log, so any Skeletons unit attacking the knight at (5, 6)
		// matches.
		Assert.Matches(@"Decay Skeletons \(\d+, \d+\) attacks Highborn Knights \(5, 6\)", Play.Output);
	}

	[Fact]
	public void C01M01ChallengeThirdKeepRevealsTheCastleAndTheMinotaurWhoseDeathWins()
	{
		Play.Start("C01M01Challenge");
		Assert.True(Until(PlayerMayAct));
		Actor knight = Unit(Constants.UnitType.Knight);
		Actor minotaur = Play.Manager.FindActorByTag("minotaur");

		TakeTown(knight, "keep1");
		TakeTown(knight, "keep2");
		Assert.False(minotaur.IsActive);
		TakeTown(knight, "keep3");
		Assert.True(minotaur.IsActive);
		Assert.Contains(Play.Manager.POIs, poi => poi.Type == Constants.PoiType.Castle && poi.IsActive);
		Assert.Equal("STORY.C01M01.DECAY_HERO_SPAWN3.MINOTAUR", _read.Last());

		minotaur.Hitpoints = 1;
		Attack(knight, minotaur);
		Assert.True(Until(() => Play.Shows("TextSprite: ui_hb_wins_text")));
		Assert.Contains("STORY.C01M01.DECAY_HERO_KILLED.WIN7.LICH", _read);
	}

	[Fact]
	public void C01M02TakingTheGateTownTakesTheGateDown()
	{
		Play.Start("C01M02");
		Assert.True(Until(PlayerMayAct));
		UnityEngine.MeshRenderer gateModel = UnityEngine.GameObject.Find("ironGate1").GetComponent<UnityEngine.MeshRenderer>();
		Assert.True(gateModel.enabled);

		TakeTown(Play.Manager.FindActorByTag("knight"), "gateControlTown");
		Assert.False(gateModel.enabled);
		Assert.False(Play.Manager.FindPoiByTag("gate").IsActive);
		Assert.Equal("STORY.C01M02.CAPTURED.GATE.CITY1.ARCHIE", _read.Last());
	}

	[Fact]
	public void C01M02ChallengeFreedDwarfTownSendsADwarf()
	{
		Play.Start("C01M02Challenge");
		Assert.True(Until(PlayerMayAct));
		Assert.DoesNotContain(Play.Manager.PlayerFaction.Actors, actor => actor.Type == Constants.UnitType.Dwarf);

		TakeTown(Play.Manager.FindActorByTag("knight"), "dwarfTown");
		Assert.Contains(Play.Manager.PlayerFaction.Actors, actor => actor.Type == Constants.UnitType.Dwarf && actor.IsActive);
		Assert.Equal("STORY.C01M02.CAPTURED.REINFORCEMENT.TOWN2.DWARF", _read.Last());
	}

	[Fact]
	public void C01M03QuicksandCarriesAUnitAcross()
	{
		Play.Start("C01M03");
		Assert.True(Until(PlayerMayAct));
		Actor paladin = Unit(Constants.UnitType.Paladin);
		// The Paladin is set straight onto (12, 8) so that the single move to (12, 6) reaches the
		// quicksand.
		paladin.CellPosition = Play.Cell(12, 8);

		Move(paladin, 12, 6);
		// The quicksand carries the unit away from (12, 6), and it ends beside (10, 4).
		Assert.Equal(1, Map.instance.Distance(Play.Cell(10, 4), paladin.CellPosition));
		Assert.Equal("STORY.C01M03.QUICKSAND.ARCHIE", _read.Last());
	}

	[Fact]
	public void C01M03CrossingTheRiverRevealsEachHiddenUnitAcrossIt()
	{
		Play.Start("C01M03");
		Assert.True(Until(PlayerMayAct));
		// The swamp's warning stops the Paladin on its edge first.
		Move(Unit(Constants.UnitType.Paladin), 4, 10);
		Move(Unit(Constants.UnitType.Paladin), 4, 10);

		Assert.Equal("STORY.C01M03.CROSSED_RIVER5.TRILLIAN", _read.Last());
		Assert.All(new[] { "wildWorm01", "wildWorm02", "fleshHorror01", "fleshHorror02", "fleshHorror03" },
			tag => Assert.True(Play.Manager.FindActorByTag(tag).IsActive, tag));
	}

	[Fact]
	public void C01M03AQuickLoadKeepsTheSavedRespawnsOnly()
	{
		// The list is read from the scene's non-public respawnController field by reflection. If
		// the field is renamed, GetField returns null and the call throws.
		Func<int> respawns = () => ((System.Collections.IList)typeof(C01M03).GetField("respawnController",
			System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Play.Manager.Scene)).Count;
		Play.Start("C01M03");
		Assert.True(Until(PlayerMayAct));
		int saved = respawns();
		// The quick load rebuilds the scene, so respawns() reads the new scene's list.
		Play.Do("button QuickSave", "frames 5", "button QuickLoad");
		Assert.True(Until(PlayerMayAct));

		Assert.Equal(saved, respawns());
	}

	[Fact]
	public void C01M03ChallengeLiberatedTownTurnsItsDwarves()
	{
		Play.Start("C01M03Challenge");
		Assert.True(Until(PlayerMayAct));
		Actor dwarf = Play.Manager.FindActorByTag("dwarf01");
		Assert.Equal(Constants.FactionType.Decay, dwarf.FactionType);

		TakeTown(Unit(Constants.UnitType.Paladin), "town1");
		Assert.Equal(Constants.FactionType.Highborn, dwarf.FactionType);
		Assert.Contains(dwarf, Play.Manager.PlayerFaction.Actors);
		Assert.Equal("Dwarf town liberated.", _read.Last());
	}

	[Fact]
	public void C01M03ChallengeLostRestartsItself()
	{
		Play.Start("C01M03Challenge");
		Assert.True(Until(PlayerMayAct));
		Actor paladin = Unit(Constants.UnitType.Paladin);

		paladin.Hitpoints = 1;
		Attack(paladin, Play.Manager.FindActorByTag("wildWorm01"));
		Assert.True(Until(() => Play.Shows("RestartButton/Label: Restart Mission")));
		// The asserts below run on the reloaded level, found again through Unit, because the
		// Paladin reference held above belongs to the lost game.
		Play.Do("click RestartButton", "frames 2");

		Assert.Equal("C01M03Challenge", UnityEngine.Application.loadedLevelName);
		Assert.True(Unit(Constants.UnitType.Paladin).IsActive);
	}

	[Fact]
	public void C01M04ThirdTownOpensTheGateOnTheDecayTurn()
	{
		Play.Start("C01M04");
		Assert.True(Until(PlayerMayAct));
		PointOfInterest gate = Play.Manager.FindPoiByTag("gate");
		UnityEngine.MeshRenderer gateModel = UnityEngine.GameObject.Find("ironGate1").GetComponent<UnityEngine.MeshRenderer>();

		TakeTown(Unit(Constants.UnitType.Knight), "town3");
		Assert.True(gate.IsActive);
		EndTurn();
		// The gate stays up right after the capture and only opens during the Decay turn that
		// EndTurn waits through.
		Assert.False(gate.IsActive);
		Assert.False(gateModel.enabled);
		Assert.Contains("STORY.C01M04.GUARDREPORT3_4.FOGLIO", _read);
	}

	[Fact]
	public void C01M04ChallengeForestPathRevealsThePatrol()
	{
		Play.Start("C01M04Challenge");
		Assert.True(Until(PlayerMayAct));
		// The leader is found by its starting cell, so this must run before any turn moves it.
		Actor leader = Play.Manager.EnemyFaction.Actors.First(actor => actor.CellPosition == Play.Cell(20, 9));
		Assert.False(leader.IsActive);

		Move(Unit(Constants.UnitType.Rogue), 18, 3);
		Assert.True(leader.IsActive);
		Assert.Equal("STORY.C01M04.SPOOKY_FOREST1.SUE", _read.Last());
	}

	[Fact]
	public void C01M01FenmenixPaladinCrossesTheArenaInOneMove()
	{
		Play.Start("C01M01FENMENIX");
		Assert.True(Until(PlayerMayAct));
		Actor paladin = Unit(Constants.UnitType.Paladin);

		Move(paladin, 12, 12);
		Assert.Equal(Play.Cell(12, 12), paladin.CellPosition);
	}
}
