/*
 * Drives the game through the Play host. Each test starts a map, sends it text commands such as
 * cell, rightcell, click and frames, and then checks the manager's state, the Output log and what
 * Play.Shows finds in the UI. Each test calls Play.Start, either directly or through
 * FightTheBogBeast, before doing anything else. Settle runs after every ordered attack so that
 * assertions only see finished fights. FightTheBogBeast builds a one-blow ending to a mission, so
 * the mission-end window can be reached from either side.
 */
using System.Linq;
using Xunit;

/// <summary>
/// Turns, selection, moves, fights and captures on the test maps, the dialog queue and the
/// mission-end window, played with host commands.
/// </summary>
public class TurnTests
{
	/// <summary>
	/// Play.Shows on this bare prefix tells whether the dialog panel is up at all. With a line's
	/// text appended, it tells which line is fully shown.
	/// </summary>
	const string DialogText = "DialogPanel/DialogText: ";

	/// <summary>
	/// C01M03Challenge is won when its bog beast dies and lost when Archie does. The beast is set
	/// beside Archie, the one to fall down to its last hitpoint, and Archie attacks it.
	/// </summary>
	static void FightTheBogBeast(bool archieFalls)
	{
		Play.Start("C01M03Challenge");
		Actor archie = Play.Manager.PlayerFaction.Actors.First(a => a.Type == Constants.UnitType.Paladin);
		Actor beast = Play.Manager.EnemyFaction.Actors.First(a => a.Type == Constants.UnitType.BogBeast);
		// The beast is placed on the first neighbour of Archie's cell that has no entity. The
		// right-click is then on an adjacent unit and not on an occupied or empty cell.
		beast.CellPosition = archie.CellPosition.neighbors.Cast<Map.Cell>().First(cell => cell.Entity == null);
		(archieFalls ? archie : beast).Hitpoints = 1;

		// The cells are read after the beast is moved, so the right-click targets its new position
		// and not its starting one.
		Play.Do("frames 60", "cell " + archie.CellPosition.x + " " + archie.CellPosition.y,
			"rightcell " + beast.CellPosition.x + " " + beast.CellPosition.y);
		Settle();
		Play.ReadDialog();
	}

	/// <summary>
	/// Runs frames until the fights that were asked for are over.
	/// </summary>
	static void Settle()
	{
		// Two frames run before IsFighting is first read. The loop adds 30-frame steps while a
		// fight lasts, capped at 100 steps: at most 2 + 100 × 30 = 3002 frames, so a fight that
		// never ends cannot hang a test.
		Play.Frames(2);
		for (int i = 0; i < 100 && Play.Manager.combatManager.IsFighting; i++)
		{
			Play.Frames(30);
		}
	}

	/// <summary>
	/// The cast throws InvalidCastException if the player faction is not a LocalFaction.
	/// </summary>
	static LocalFactionState PlayerState { get { return ((LocalFaction)Play.Manager.PlayerFaction).CurrentState; } }

	[Fact]
	public void TestMapStartsWithItsUnitsAndPlacesOnThePlayersFirstTurn()
	{
		Play.Start("TestMap");

		Assert.Equal(Constants.UnitType.Archer, Play.UnitAt(1, 21).Type);
		Assert.Equal(Constants.FactionType.Highborn, Play.UnitAt(1, 21).FactionType);
		Assert.Equal(Constants.FactionType.Decay, Play.UnitAt(1, 2).FactionType);
		Assert.Equal(Constants.PoiType.Town, Play.Cell(1, 1).POI.Type);
		Assert.Equal(Constants.FactionType.Neutral, Play.Cell(9, 1).POI.FactionType);
		Assert.Equal(76, Play.Manager.POIs.Count);
		// PoiDefender actors are left out of both unit counts.
		Assert.Equal(56, Play.Manager.PlayerFaction.Actors.Count(a => a.IsActive && a.Type != Constants.UnitType.PoiDefender));
		Assert.Equal(75, Play.Manager.EnemyFaction.Actors.Count(a => a.IsActive && a.Type != Constants.UnitType.PoiDefender));

		Assert.Same(Play.Manager.PlayerFaction, Play.Manager.CurrentFaction);
		Assert.Equal(1, Play.Manager.PlayerFaction.Turn);
		Assert.Equal(LocalFactionState.OurTurn, PlayerState);
		Assert.Contains("Highborn begins turn 1.", Play.Output);
		Assert.True(Play.Shows("TurnIndicatorPanel/TextSprite: ui_hb_turn_text"));
	}

	[Fact]
	public void SelectingUnitsShowsTheirNameAndHealth()
	{
		Play.Start("TestMap");

		Play.Do("cell 1 21");
		Assert.True(Play.Shows("PlayerSelectionPortrait/UnitSelectionNameLabel: Archers"));
		Assert.True(Play.Shows("PlayerSelectionPortrait/UnitSelectionHealthLabel: 60 / 60"));

		Play.Do("cell 13 15");
		Assert.True(Play.Shows("EnemySelectionPortrait/UnitSelectionNameLabel: Gorgon Elder"));
		Assert.True(Play.Shows("EnemySelectionPortrait/UnitSelectionHealthLabel: 175 / 175"));
	}

	[Fact]
	public void NextUnitSelectsAndBringsTheCameraToAUnitOffTheFirstView()
	{
		Play.Start("TestMap");
		Play.Do("cell 15 6");
		// This is the baseline: before ButtonNext, (15, 6) cannot be clicked.
		Assert.Contains("[host] cell 15 6: the cell is off screen", Play.Output);

		Play.Do("click ButtonNext", "frames 40");
		Assert.Same(Play.UnitAt(7, 6), Play.Manager.FriendlySelection);
		// The same command now works, so the camera moved along with the selection.
		Play.Do("cell 15 6");
		Assert.True(Play.Shows("PlayerSelectionPortrait/UnitSelectionNameLabel: Knights"));
	}

	[Fact]
	public void AttacksHurtBothSidesAPausedFightWaitsAndAKillIsScored()
	{
		Play.Start("TestMap");
		Actor rogue = Play.UnitAt(13, 19);
		Actor gorgonElder = Play.UnitAt(13, 15);

		// The rogue moves onto the empty cell (13, 16) beside the elder, gets 60 frames to walk
		// there, and then attacks. Moving and then attacking leaves it with 0 action points.
		Play.Do("cell 13 19", "rightcell 13 16", "frames 60", "rightcell 13 15");
		Settle();
		Assert.True(rogue.Hitpoints < rogue.MaxHitpoints);
		Assert.True(gorgonElder.Hitpoints < gorgonElder.MaxHitpoints);
		Assert.Equal(0, rogue.ActionPointsRemaining);

		// A fight paused at its start, as the missions do while a scripted spell plays out, waits
		// until it is resumed.
		Actor fleshHorror = Play.UnitAt(9, 17);
		// The handler stays subscribed for the rest of the test, so every later fight also pauses
		// at its start until ResumeCombat is called.
		Play.Manager.combatManager.CombatStart += (attacker, target) => Play.Manager.PauseCombat();
		Play.Do("cell 7 17", "rightcell 9 17", "frames 300");
		Assert.True(Play.Manager.combatManager.IsFighting);
		// After 300 frames the horror is untouched, which shows the pause held.
		Assert.Equal(fleshHorror.MaxHitpoints, fleshHorror.Hitpoints);
		Play.Manager.ResumeCombat();
		Settle();
		Assert.False(fleshHorror.IsActive);
		Assert.Null(Play.UnitAt(9, 17));
		Assert.Contains("Decay Flesh Horrors (9, 17) was killed by Highborn Wizards (7, 17).", Play.Output);
		Assert.Equal(1, Play.Manager.Scene.LevelScorecard.UnitsKilled);
		// Score equals the horror's ScoreValue alone. The first fight killed nothing, since
		// UnitsKilled is 1.
		Assert.Equal(fleshHorror.ScoreValue, Play.Manager.Scene.LevelScorecard.Score);
	}

	[Fact]
	public void ANeutralPlaceIsTakenAtOnceAndAnEnemyOneAfterItsDefendersFall()
	{
		Play.Start("TestMap");
		Structure neutralCastle = (Structure)Play.Cell(9, 8).POI;
		Structure decayCastle = (Structure)Play.Cell(7, 8).POI;
		// With one hitpoint left, the defenders are expected to fall to a single attack.
		decayCastle.Defenders.Hitpoints = 1;
		int fightsEnded = 0;
		Play.Manager.combatManager.CombatEnded += () => fightsEnded++;

		Play.Do("cell 8 7", "rightcell 9 8");
		Settle();
		Assert.Equal(Constants.FactionType.Highborn, neutralCastle.FactionType);

		Play.Do("cell 6 7", "rightcell 7 8");
		Settle();
		Assert.Equal(Constants.FactionType.Highborn, decayCastle.FactionType);
		Assert.Equal(2, Play.Manager.Scene.LevelScorecard.BuildingsCaptured);
		// Only the enemy castle needed a fight, so the neutral capture raised no CombatEnded.
		Assert.Equal(1, fightsEnded);
	}

	[Fact]
	public void EndingTheTurnLetsTheDecayFightThenHandsBack()
	{
		Play.Start("TestMap");
		Actor flyer = Play.UnitAt(13, 6);

		// EndTurn returns only after Decay has played its whole turn and control has come back.
		Play.EndTurn();
		Assert.Contains("Decay begins turn 1.", Play.Output);
		Assert.Contains("[Combat] Decay Skeletal Mages (13, 4) attacks Highborn Flyers (13, 6).", Play.Output);
		Assert.False(flyer.IsActive);

		// Each fight is over before the next Decay unit acts, and all of them before the hand-back.
		Assert.True(Play.Output.IndexOf("Flyers (13, 6) died") < Play.Output.IndexOf("Sorceresses interacting with Mage"));
		Assert.True(Play.Output.LastIndexOf("[Combat]") < Play.Output.IndexOf("Decay ends turn 1."));
		Assert.Same(Play.Manager.PlayerFaction, Play.Manager.CurrentFaction);
		Assert.Equal(2, Play.Manager.PlayerFaction.Turn);
		Assert.Equal(LocalFactionState.OurTurn, PlayerState);
	}

	[Fact]
	public void DecayUnitsThatReactMoveToTheirTargets()
	{
		// On TestMap every Decay unit is held still (reaction radius 0); here they react.
		Play.Start("TestMapUnitsOnly");
		Actor bogBeast = Play.UnitAt(3, 2);

		Play.EndTurn();
		Assert.NotSame(Play.Cell(3, 2), bogBeast.CellPosition);
		// The log names the beast by its new cell, which also proves that it moved before
		// attacking.
		Assert.Contains("[Combat] Decay Bog Beast (" + bogBeast.CellPosition.x + ", " + bogBeast.CellPosition.y + ") attacks", Play.Output);
	}

	[Fact]
	public void ADialogQueueIsShownLineByLineThenEmptied()
	{
		Play.Start("C01M01");
		Play.Frames(5);
		// After five frames the opening dialog has paused the game.
		Assert.True(Play.Manager.IsPaused);

		// A click while a line is typed out shows all of it; the next click moves on.
		string first = "STORY.C01M01.MISSION_START1.PALADIN";
		Assert.True(Play.Shows(DialogText) && !Play.Shows(DialogText + first));
		Play.Do("click BackgroundShade");
		Assert.True(Play.Shows(DialogText + first));

		foreach (string line in new[] { "MISSION_START2.MINOTAUR", "MISSION_START3.PALADIN", "MISSION_START4.PALADIN" })
		{
			// Sixty frames let each line finish typing, so a single click per line is enough.
			Play.Do("click BackgroundShade", "frames 60");
			Assert.True(Play.Shows(DialogText + "STORY.C01M01." + line));
			Assert.True(Play.Manager.IsPaused);
		}

		// The click after the fourth line empties the queue. One frame later the panel is gone and
		// the game runs again.
		Play.Do("click BackgroundShade", "frames 1");
		Assert.False(Play.Shows(DialogText));
		Assert.False(Play.Manager.IsPaused);
	}

	[Fact]
	public void TheMissionEndWindowOffersContinueOnAWinAndRestartOnALoss()
	{
		// With false, the beast is left at one hitpoint, so Archie's attack wins the mission.
		FightTheBogBeast(false);
		Assert.True(Play.Shows("MissionEndPanel(Clone)/TextSprite: ui_hb_wins_text"));
		Assert.True(Play.Shows("ContinueButton/Label: Continue"));
		Assert.False(Play.Shows("RestartButton"));
		Play.Do("click ContinueButton", "frames 1");
		Assert.Contains("[host] level MainMenu", Play.Output);

		// With true, Archie is left at one hitpoint, so the beast's answer loses the mission.
		FightTheBogBeast(true);
		Assert.True(Play.Shows("MissionEndPanel(Clone)/TextSprite: ui_d_wins_text"));
		Assert.True(Play.Shows("RestartButton/Label: Restart Mission"));
		Assert.True(Play.Shows("QuitButton/Label: Quit to Main Menu"));
		Assert.False(Play.Shows("ContinueButton"));
		Play.Do("click RestartButton", "frames 1");
		// Splitting on the host's load line and subtracting one counts how often it appears in
		// Output; two loads are expected.
		Assert.Equal(2, Play.Output.Split("[host] level C01M03Challenge").Length - 1);
	}
}
