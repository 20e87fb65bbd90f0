using System.Linq;
using UnityEngine;
using Xunit;

public class SavingTests
{
	static string[] Saves() { return JSSerializationManager.Instance.SaveGameFiles.Keys.ToArray(); }

	[Fact]
	public void OptionsChangedInTheWindowSurviveARestart()
	{
		string folder = Play.NewFolder();
		Play.Start("MainMenu", folder);
		Play.Do("click 4.buttonOptions");
		Assert.True(Play.Shows("Shadows: On"));
		Play.Do("click ShadowsButton", "click ScrollingTextButton", "click OptionsCloseButton");

		Play.Start("MainMenu", folder);
		Play.Do("click 4.buttonOptions");
		Assert.True(Play.Shows("Shadows: Off"));
		Assert.True(Play.Shows("Scrolling Text: Off"));
		Assert.False(HighbornGameOptions.CurrentOptions.AreShadowsEnabled);
	}

	[Fact]
	public void AQuicksaveRefusedMidMoveIsLoadedByQuickloadAndByContinueOnTheSameTurn()
	{
		string folder = Play.NewFolder();
		Play.Start("TestMap", folder);
		Play.Do("frames 30", "cell 17 21", "rightcell 17 20", "frames 60", "button QuickSave");
		Play.Do("rightcell 16 20", "button QuickSave");
		Assert.Contains("Quick save refused now.", Play.Output);
		Assert.Single(Saves());

		Play.Do("frames 60");
		Assert.Equal(Constants.UnitType.Knight, Play.UnitAt(16, 20).Type);
		Play.Do("button QuickLoad", "frames 30");
		Assert.Equal(Constants.UnitType.Knight, Play.UnitAt(17, 20).Type);
		Assert.Null(Play.UnitAt(16, 20));

		Play.Start("MainMenu", folder);
		Play.Do("click 1.buttonContinue", "frames 300");
		Assert.Equal("TestMap", Application.loadedLevelName);
		Assert.Equal(Constants.UnitType.Knight, Play.UnitAt(17, 20).Type);
		Assert.Null(Play.UnitAt(17, 21));
		Assert.Equal(4, Play.UnitAt(17, 20).MovementPointsRemaining);
		Assert.Same(Play.Manager.PlayerFaction, Play.Manager.CurrentFaction);
		Assert.Equal(1, Play.Manager.PlayerFaction.Turn);
	}

	[Fact]
	public void ASaveDeletedFromTheWindowIsGoneFromTheList()
	{
		string folder = Play.NewFolder();
		Play.Start("C01M01", folder);
		Play.Do("frames 30", "button LoadSave", "click SaveButton", "frames 2", "button LoadSave");
		// Newest first: the new slot (dated now) above the save.
		var rows = Play.Screen().Where(line => line.Contains("DescriptionLabel")).ToList();
		Assert.Equal(2, rows.Count);
		Assert.EndsWith("ItemGrid/New Save 2/DescriptionLabel: Mission 1 - New Save 2", rows[0]);
		Assert.EndsWith("ItemGrid/Save 1/DescriptionLabel: Mission 1 - Save 1", rows[1]);

		// Saving over a save asks first, then keeps its one file.
		Play.Do("click Save 1", "click SaveButton");
		Assert.True(Play.Shows("Message: Overwrite save file \"Save 1\"?"));
		Play.Do("click YesButton", "frames 2", "button LoadSave", "click CloseButton", "frames 2");
		Assert.Single(Saves());
		Assert.DoesNotContain("Exception", Play.Output);

		// In the main menu nothing is selected: Delete and Load wait for a row, and so they do again
		// once the selected save is deleted.
		Play.Start("MainMenu", folder);
		Play.Do("frames 5", "click 3.buttonLoad", "click DeleteButton");
		Assert.False(Play.Shows("Message: "));
		Play.Do("click Save 1", "click DeleteButton", "click YesButton", "click LoadButton", "frames 5");
		Assert.False(Play.Shows("ItemGrid/Save 1"));
		Assert.Empty(Saves());
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Assert.DoesNotContain("Exception", Play.Output);
	}

	[Fact]
	public void UndoPutsTheLastMovedUnitBackOnceAndNotIntoTheLastTurn()
	{
		Play.Start("TestMap");
		Play.Do("frames 30", "cell 17 21", "rightcell 17 20", "frames 60", "cell 1 19", "rightcell 1 18", "frames 60");
		Play.Do("button UndoButton");
		Assert.Equal(Constants.UnitType.Militia, Play.UnitAt(1, 19).Type);
		Assert.Equal(5, Play.UnitAt(1, 19).MovementPointsRemaining);
		Assert.Equal(Constants.UnitType.Knight, Play.UnitAt(17, 20).Type);

		// One undo until the next move, and none back into the turn before.
		Play.Do("button UndoButton");
		Assert.Equal(Constants.UnitType.Militia, Play.UnitAt(1, 19).Type);
		Play.Do("cell 1 19", "rightcell 1 18", "frames 60");
		Play.EndTurn();
		Play.Do("button UndoButton");
		Assert.Equal(2, Play.Manager.PlayerFaction.Turn);
	}

	/// <summary>
	/// The level's testing units (the map picker's flag) put a war machine by each town and two by
	/// the Minotaur's spawn, so three captures and one kill win C01M01. Continuing saves the next
	/// mission before its first turn; that save goes on with the first turn.
	/// </summary>
	[Fact]
	public void WinningAMissionRecordsTheWinUnlocksTheNextAsksForItsAchievementAndContinues()
	{
		string folder = Play.NewFolder();
		MapPickerFlags.UseTestingUnits = true;
		try
		{
			Play.Start("MainMenu", folder);
			Play.Do("frames 5", "click 2.buttonNewCampaign", "frames 1", "click C01M01", "frames 140");
			Play.ReadDialog();
			Play.Do("cell 4 11", "rightcell 4 12", "frames 300");
			Play.ReadDialog();
			Play.Do("cell 8 7", "rightcell 7 7", "frames 300");
			Play.ReadDialog();
			Play.Do("cell 11 5", "rightcell 12 5", "frames 600");
			Play.ReadDialog();
			Play.Do("cell 11 10", "rightcell 11 11", "frames 60", "rightcell 11 12", "frames 300");
			Play.ReadDialog();
		}
		finally
		{
			MapPickerFlags.UseTestingUnits = false;
		}

		Assert.True(Play.Shows("MissionEndPanel(Clone)/TextSprite: ui_hb_wins_text"));
		Assert.Contains("Achievement CHEEVO_COMPLETED_C01M01 unlocked", Play.Output);
		Assert.IsType<PlayerServices_Steam>(PlayerServices.Instance);
		Play.Do("click ContinueButton", "frames 140");
		Assert.Equal("C01M02", Application.loadedLevelName);

		Play.Restart(folder);
		Assert.True(HighbornGameOptions.CurrentOptions.MissionWins["C01M01"]);
		Assert.True(HighbornGameOptions.CurrentOptions.MissionUnlocks["C01M02"]);
		Assert.False(HighbornGameOptions.CurrentOptions.MissionUnlocks["C01M03"]);

		Play.Start("MainMenu", folder);
		Play.Do("frames 5", "click 1.buttonContinue", "frames 300");
		Assert.Equal("C01M02", Application.loadedLevelName);
		Assert.Equal(1, Play.Manager.PlayerFaction.Turn);
	}
}
