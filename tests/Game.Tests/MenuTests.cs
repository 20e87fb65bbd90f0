using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The menus from the start: main menu, mission picker, loading screen, credits, options, quit, and
/// the map picker and options dev levels.
/// </summary>
public class MenuTests
{
	static int MenuButtons()
	{
		return Play.Screen().Count(line => line.Contains("/ButtonGrid/") && line.Contains("/Label:"));
	}

	static int MaskedRows()
	{
		return Play.Screen().Count(line => line.Contains("MissionPicker(Clone)/") && line.Contains("/Mask:"));
	}

	/// <summary>
	/// What the loading screen's texture of that name shows.
	/// </summary>
	static string Picture(string name)
	{
		return Play.Screen().First(line => line.StartsWith("LoadingScene(Clone)/" + name + ":")).Split(':')[1].Trim();
	}

	/// <summary>
	/// Types the letters as keys in the main menu; a digit is its top-row key.
	/// </summary>
	static void Type(string text)
	{
		foreach (char c in text)
			Play.Do(char.IsDigit(c) ? "key Alpha" + c : "key " + c);
	}

	static void OpenFirstMission()
	{
		Play.Do("frames 5", "click 2.buttonNewCampaign", "frames 2", "click C01M01", "frames 1");
	}

	/// <summary>
	/// A save folder after a run that went to the first mission and quick saved there.
	/// </summary>
	static string FolderWithQuickSave()
	{
		Play.Start("Intro");
		OpenFirstMission();
		Play.Do("frames 125", "button QuickSave", "frames 2");
		return Constants.WriteablePath;
	}

	/// <summary>
	/// A save folder whose options, saved by an earlier run, hold the first mission won and the
	/// second unlocked.
	/// </summary>
	static string FolderWithFirstMissionWon()
	{
		string folder = Play.NewFolder();
		Play.Restart(folder);
		HighbornGameOptions.CurrentOptions.MissionWins["C01M01"] = true;
		HighbornGameOptions.CurrentOptions.MissionUnlocks["C01M02"] = true;
		HighbornGameOptions.Apply(false);
		return folder;
	}

	[Fact]
	public void MainMenuShowsFourButtonsWithoutASaveAndSixWithOne()
	{
		Play.Start("Intro");
		Play.Frames(1);
		Assert.Equal(4, MenuButtons());
		Assert.False(Play.Shows("Continue"));

		Play.Start("Intro", FolderWithQuickSave());
		Play.Frames(1);
		Assert.Equal(6, MenuButtons());
		Assert.True(Play.Shows("1.buttonContinue/Label: Continue"));
		Assert.True(Play.Shows("3.buttonLoad/Label: Load Game"));
	}

	[Fact]
	public void NewCampaignLoadsTheFirstMissionThroughTheLoadingScreen()
	{
		Play.Start("Intro");
		Play.Do("frames 5", "click 2.buttonNewCampaign", "frames 2");
		Assert.Equal(7, MaskedRows());
		Assert.False(Play.Shows("C01M01/Mask"));

		Play.Do("click C01M01", "frames 1");
		Assert.Equal("LoadingScene", Application.loadedLevelName);
		Assert.Equal("loading_C01M01_title", Picture("LevelPanel"));
		Play.Frames(100);
		Assert.Equal("LoadingScene", Application.loadedLevelName);
		Play.Frames(25);
		Assert.Equal("C01M01", Application.loadedLevelName);
		Assert.NotNull(Play.Manager);
	}

	[Fact]
	public void PickerChecksWonMissionsAndRefusesLockedOnes()
	{
		Play.Start("Intro", FolderWithFirstMissionWon());
		Play.Do("frames 5", "click 2.buttonNewCampaign", "frames 2");
		Assert.True(Play.Shows("C01M01/Check"));
		Assert.False(Play.Shows("C01M02/Check"));
		Assert.False(Play.Shows("C01M02/Mask"));
		Assert.Equal(6, MaskedRows());

		Play.Do("click C01M03", "frames 5");
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Assert.DoesNotContain("[host] level LoadingScene", Play.Output);
	}

	[Fact]
	public void TypedSequencesUnlockAndRelockEveryMissionAndAreSaved()
	{
		string folder = FolderWithFirstMissionWon();
		Play.Start("Intro", folder);
		Play.Frames(5);
		// B is not in either sequence: it sends both back to their start.
		Type("armsbtrongmode");
		Assert.False(HighbornGameOptions.CurrentOptions.MissionUnlocks["C01M08"]);
		Type("armstrongmode");

		Play.Start("Intro", folder);
		Play.Do("frames 5", "click 2.buttonNewCampaign", "frames 2");
		Assert.Equal(0, MaskedRows());
		Assert.True(Play.Shows("C01M01/Check"));
		Play.Do("click CloseButton");
		Type("fatal1tymode");

		Play.Start("Intro", folder);
		Play.Do("frames 5", "click 2.buttonNewCampaign", "frames 2");
		Assert.Equal(7, MaskedRows());
		Assert.False(Play.Shows("/Check"));
	}

	[Fact]
	public void ContinueLoadsTheNewestSave()
	{
		string folder = FolderWithQuickSave();
		string newest = Directory.GetFiles(folder, "*" + Constants.SaveGameFileExtension).Single();
		string older = Path.Combine(folder, "C01M02.1.Quick Save" + Constants.SaveGameFileExtension);
		File.Copy(newest, older);
		File.SetLastWriteTime(older, File.GetLastWriteTime(newest).AddDays(-1));

		Play.Start("Intro", folder);
		Play.Do("frames 5", "click 1.buttonContinue", "frames 1");
		Assert.Equal("loading_C01M01_title", Picture("LevelPanel"));
		Play.Frames(125);
		Assert.Equal("C01M01", Application.loadedLevelName);
		Assert.Contains("Loading " + folder + "/" + Path.GetFileName(newest), Play.Output);
	}

	[Fact]
	public void LoadingScreenPicturesDifferFromTheLastOnes()
	{
		// With this seed the second loading screen's first draws repeat the first screen's
		// background and tip, so they are drawn again.
		Play.Start("Intro", null, 124);
		OpenFirstMission();
		string background = Picture("Background"), tip = Picture("Tip");
		Play.Do("frames 125", "click MenuButton", "frames 2", "click MainMenuButton", "frames 3");
		OpenFirstMission();
		Assert.NotEqual(background, Picture("Background"));
		Assert.NotEqual(tip, Picture("Tip"));

		// With this seed the first draw is tip 3, which the first mission does not show.
		Play.Start("Intro", null, 52);
		OpenFirstMission();
		Assert.NotEqual("tip_random_3", Picture("Tip"));
	}

	[Fact]
	public void LoadingScreenWithoutPersistentDataGoesToTheMainMenu()
	{
		Play.Start("LoadingScene");
		Assert.False(Play.Shows("LevelPanel"));
		Play.Frames(125);
		Assert.Equal("MainMenu", Application.loadedLevelName);
	}

	[Fact]
	public void CreditsOpenAndClose()
	{
		Play.Start("Intro");
		Play.Do("frames 5", "click 5.buttonCredits");
		Assert.True(Play.Shows("CreditsWindow(Clone)/Title: Credits"));
		Play.Do("click CloseButton");
		Assert.False(Play.Shows("CreditsWindow"));
		Assert.True(Play.Shows("New Campaign"));
	}

	[Fact]
	public void OptionsOpenFromTheMenuWithoutMissionButtonsAndClose()
	{
		Play.Start("Intro");
		Play.Do("frames 5", "click 4.buttonOptions");
		Assert.True(Play.Shows("VSync: On"));
		Assert.False(Play.Shows("Main Menu"));
		Assert.False(Play.Shows("Restart Mission"));
		Play.Do("click OptionsCloseButton");
		Assert.False(Play.Shows("OptionsWindow"));
		Assert.True(Play.Shows("New Campaign"));
	}

	[Fact]
	public void QuitEndsTheRun()
	{
		Play.Start("Intro");
		Play.Do("frames 5", "click 6.buttonQuit");
		Assert.True(EnginePlayer.QuitRequested);
	}

	[Fact]
	public void MapPickerRevealsAMissionPerClickAndLoadsIt()
	{
		Play.Start("MapPicker");
		Assert.True(Play.Shows("Label_C01M01: Mission 1"));
		Assert.False(Play.Shows("Mission 2"));

		// The eighth click finds all eight shown and keeps them so.
		for (int i = 0; i < 8; i++)
			Play.Do("click BackgroundMap");
		Assert.Equal(8, Play.Screen().Count(line => line.Contains("/Label_C01M0")));
		Assert.DoesNotContain("[host] click", Play.Output);

		Play.Do("click Button_C01M02", "frames 3");
		Assert.Equal("C01M02", Application.loadedLevelName);
	}

	[Fact]
	public void OptionsDevLevelOpensTheOptionsWindowAndKeepsItOpen()
	{
		Play.Start("OptionMenuDevScene");
		Assert.True(Play.Shows("Main Menu"));
		Play.Do("click VSyncButton");
		Assert.True(Play.Shows("VSync: Off"));
		Play.Do("click OptionsCloseButton");
		Assert.True(Play.Shows("VSync: Off"));
	}

	[Fact]
	public void ShiftClickOnAMissionLoadsItsChallengeMap()
	{
		Play.Start("Intro");
		Play.Do("frames 5", "click 2.buttonNewCampaign", "frames 2", "hold Shift Modifier", "click C01M01", "release Shift Modifier", "frames 125");
		Assert.Equal("C01M01Challenge", Application.loadedLevelName);
	}
}
